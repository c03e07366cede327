public partial class gameSystem
{
    /// <summary>
    /// Advances the game's script engine by one call. When a message is open or a wait state is
    /// pending, it decodes message bytes into the line buffers scr_msg and a_msg, running inline
    /// control codes and command spans as it goes. Then, in mode 0, it handles choice confirmation,
    /// the wait states and key presses that reveal or advance the text. Otherwise it runs bytecode
    /// commands from scr_idx until one opens a message or stops. Mode 1 keeps decoding regardless
    /// of text speed and skips the input handling. Returns 0 for the bytecode path, 1 for the
    /// message path and 2 when a choice is confirmed.
    /// </summary>
    private int scr_go_proc(gameSystem.GameLib app, int mode)
    {
		int result;
		int keepLine;
		int jumpOnly;
		int noText;
		int hasCommand;
		int textProcessed;
		int plyActDone;
		int topMsgState;
		int code;
		int nextCode;
		int charCount;
		int msgStart;
		int depthCode;
		int lineCount;
		int idx;
		int commandEnd;
		int canAct;
		int actChr;
		int actNum;
		int repeat;
		int buttonMask;
		bool cancelled;
		long keyInput;
		string text;
		// Shared scratch buffer that grows a command span one character at a time; it is emptied
		// after each use so later spans start blank.
		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		System.Text.StringBuilder cleanBuilder;
		int stop;
		int command;
		int arg1;
		int arg2;
		int arg3;
		int arg4;
		int arg5;
		int match;
		int tableAddr;
		int indexAddr;
		int tableIdx;
		int labelIdx;
		int makeBase;
		int actionIdx;
		int retPos;
		int chrIdx;
		int posX;
		int posY;
		int packed;
		int flagOk;
		int itemNum;
		int itemType;
		int itemSub;
		int itemCount;
		int gold;
		int chrNum;
		int mapItemNum;
		int mapItemCnt;
		int itemSlot;
		int bgmNo;
		// keepLine is set by a control code followed by a byte in the digit range, and is cleared
		// again by the next line terminator, so it affects only one terminator.
		keepLine = 0;
		result = 0;
		// The message path runs while a message pointer is live or a wait value is still pending;
		// only when both are clear does the bytecode interpreter below run.
		if (app.scr_msg_idx != -1 || app.scr_msg_wait != 0)
		{
			spc_key_set(app, 0L, 0, 2);
			result = 1;
			// The outer loop repeats only when a page ends in wait state 6; the next message is
			// then set up and decoded in this same call.
			do
			{
				// Per-pass flags: noText stays 1 until a visible character is seen, hasCommand
				// marks any command span, and jumpOnly stays 1 while every span starts with byte
				// 106. Together they pick the wait state chosen by control codes 75 and 69.
				jumpOnly = 1;
				noText = 1;
				hasCommand = 0;
				textProcessed = 0;
				plyActDone = 0;
				topMsgState = 0;
				do
				{
					if (app.scr_msg_idx != -1)
					{
						// The byte is masked to 0..255 so the range tests below work on its
						// unsigned value.
						code = app.scr_data[app.scr_msg_idx] & 255;
						// A 255 followed by a byte of 252 or more ends the message. The position
						// is kept in scr_msg_idx_mem and the pointer cleared, which ends the inner
						// loop. The key wait is set only when old_scr_msg_wait is 0.
						if (code == 255 && (app.scr_data[app.scr_msg_idx + 1] & 255) >= 252)
						{
							if (app.old_scr_msg_wait == 0)
							{
								app.scr_msg_wait = 1;
							}
							app.scr_msg_idx_mem = app.scr_msg_idx;
							app.scr_msg_idx = -1;
						}
						if (app.scr_msg_idx != -1 && app.scr_msg_wait == 0)
						{
							textProcessed = 1;
							app.mes_hen_bit = 0;
							app.mes_flg_bit = 0;
							app.msg_qsv_set = 0;
							app.scr_bgm_req_flg = 0;
							app.scr_snd_req_flg = 0;
							// At most once per pass, when the masked bits of scr_hensu[1394] equal
							// 4 or 8, player action 9 starts. If bit 8 is set and an action
							// character exists, that character must have char type 1 or move type
							// KEY_DIR_6.
							if (plyActDone == 0 && ((app.scr_hensu[1394] & KEY_DIR_1) == 4 || (app.scr_hensu[1394] & KEY_DIR_1) == 8))
							{
								canAct = 1;
								if ((app.scr_hensu[1394] & 8) != 0 && app.ply_act_num != -1)
								{
									actChr = app.ply_act_num;
									if (app.gchr_char_type[actChr] != 1 && app.gchr_move_type[actChr] != KEY_DIR_6)
									{
										canAct = 0;
									}
								}
								if (canAct != 0)
								{
									ply_act_init(app, app.plyIdx, 9);
									plyActDone = 1;
								}
							}
							// The wait counter drops by one for each byte decoded here; while it
							// is nonzero the inner loop stops after one step in mode 0.
							if (app.scr_msg_wait_cnt != 0)
							{
								app.scr_msg_wait_cnt -= 1;
							}
							// Byte 0 ends a line. The line index moves down while it is below 3; a
							// terminator read when the index is already 3 means the page is full
							// and sets the key wait. With old_scr_msg_wait set, the terminator is
							// consumed without either effect.
							if (code == 0)
							{
								if (app.old_scr_msg_wait == 0)
								{
									if (app.scr_msg_line < 3)
									{
										if (keepLine == 0)
										{
											app.scr_msg_line += 1;
										}
										else
										{
											app.scr_msg[app.scr_msg_line] = string.Empty;
											app.a_msg[app.scr_msg_line].Length = 0;
											if (app.scr_msg_line == 0)
											{
												noText = 1;
												hasCommand = 0;
												textProcessed = 0;
												jumpOnly = 1;
											}
										}
									}
									else
									{
										app.scr_msg_wait = 1;
									}
								}
								app.scr_msg_idx += 1;
								keepLine = 0;
							}
							else
							{
								charCount = 0;
								// msgStart is kept so that a pending top message can rewind
								// decoding to this character.
								msgStart = app.scr_msg_idx;
								text = string.Empty;
								app.scr_msg_idx += 1;
								nextCode = app.scr_data[app.scr_msg_idx] & 255;
								// A byte from 128 to 159, or 224 and up, is the first of a
								// two-byte Shift_JIS character: both bytes are converted together
								// and count as one displayed character.
								if (code >= 128 && (code < 160 || code >= 224))
								{
									text = sjis_to_unicode(app.scr_data, app.scr_msg_idx - 1, 2);
									app.scr_msg_idx += 1;
									noText = 0;
									app.msg_null_flg = 0;
									charCount = 1;
									app.a_msg[app.scr_msg_line].Append(text);
								}
								else if (code == 92)
								{
									if (nextCode == 80)
									{
										// Code 80 puts a choice marker into the line, counts it in
										// sel_cnt and widens rnd_line_sta..rnd_line_end to cover
										// this line, giving code 82 its range to shuffle.
										text = "%@";
										app.scr_msg_idx += 1;
										app.sel_cnt++;
										if (app.rnd_line_sta > app.scr_msg_line)
										{
											app.rnd_line_sta = app.scr_msg_line;
										}
										if (app.rnd_line_end < app.scr_msg_line)
										{
											app.rnd_line_end = app.scr_msg_line;
										}
									}
									else if (nextCode == 85)
									{
										// Code 85 opens a choice wait (state 2). An optional
										// digit-range byte gives a depth offset, and uin_sindo
										// ends as that offset plus 1, or 1 without one. For
										// example, an offset of 2 gives 3, which adds 20 to the
										// jump key chosen later.
										depthCode = app.scr_data[app.scr_msg_idx + 1] & 255;
										app.uin_sindo = 0;
										if (depthCode >= KEY_DIR_SHARP && depthCode <= 57)
										{
											app.uin_sindo = (short)(depthCode - KEY_DIR_SHARP);
											app.scr_msg_idx += 1;
										}
										app.uin_sindo += 1;
										app.scr_msg_wait = 2;
										app.scr_msg_idx += 1;
										// not_flip_cnt is set to 1 here; while it is nonzero, the
										// reveal counter below does not advance.
										this.shared_data.not_flip_cnt = 1;
									}
									else if (nextCode == 67)
									{
										// Code 67 reads one character as a number into can_idx,
										// the choice taken when the selection is cancelled.
										app.can_idx = int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1));
										app.scr_msg_idx += 2;
									}
									else if (nextCode == 82)
									{
										lineCount = app.rnd_line_end - app.rnd_line_sta + 1;
										idx = 0;
										while (idx < lineCount)
										{
											app.rnd_msg_tmp[idx] = app.scr_msg[app.rnd_line_sta + idx];
											idx++;
										}
										if (lineCount == 2)
										{
											app.rnd_idx = srnd(app) & 1;
										}
										else
										{
											app.rnd_idx = srnd(app) & 7;
										}
										idx = 0;
										while (idx < lineCount)
										{
											// Row rnd_idx maps each output position to the source
											// line placed there.
											app.scr_msg[app.rnd_line_sta + idx] = app.rnd_msg_tmp[rnd_sel_tbl[app.rnd_idx][idx]];
											idx++;
										}
										app.scr_msg_idx += 1;
									}
									else if (nextCode == 84)
									{
										app.kaiwa_sel_flg = 1;
										app.kaiwa_time = 0;
										// Code 84 reads three characters as a number: the ones
										// digit becomes kaiwa_add_idx and the rest becomes
										// kaiwa_time_add, capped at KEY_DIR_18. For example, 125
										// gives 5 and 12 before the cap. The code byte plus three
										// digits are skipped.
										arg1 = int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 3));
										app.kaiwa_add_idx = (sbyte)(arg1 % 10);
										app.kaiwa_time_add = (sbyte)(arg1 / 10);
										if (app.kaiwa_time_add > KEY_DIR_18)
										{
											app.kaiwa_time_add = KEY_DIR_18;
										}
										app.scr_msg_idx += 4;
									}
									else if (nextCode == 83)
									{
										// Code 83 reads one digit as the active choice, clears
										// entry 2 of its uin_posi row and resets _selNum.
										app.sel_idx = (sbyte)int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1));
										app.scr_msg_idx += 2;
										app.uin_posi[(int)app.sel_idx][2] = 0;
										this.shared_data._selNum = -1;
										app.scr_sel_idx = app.sel_idx;
									}
									else if (nextCode == 75)
									{
										// Code 75 ends a page. A normal page waits for a key
										// (state 1). A page with commands but no text
										// auto-advances (state 4), or uses state 6 when every span
										// started with 106, which the outer loop handles at once.
										// A top message is instead stripped of codes and merged
										// into the line above.
										app.scr_msg_idx += 1;
										if (app.top_msg_flg == 0)
										{
											app.scr_msg_wait = 1;
											if (noText != 0 && hasCommand != 0)
											{
												app.scr_msg_wait = 4;
												if (jumpOnly == 1)
												{
													app.scr_msg_wait = 6;
												}
												app.msg_next_lock = 0;
											}
										}
										else
										{
											cleanBuilder = new System.Text.StringBuilder();
											del_msg_com(app, app.scr_msg[app.scr_msg_line]);
											del_msg_str(app, cleanBuilder, app.scr_msg[app.scr_msg_line]);
											app.scr_msg[app.scr_msg_line] = cleanBuilder.ToString();
											if (app.scr_msg_line > 0)
											{
												app.scr_msg[app.scr_msg_line - 1] += app.scr_msg[app.scr_msg_line];
												app.scr_msg[app.scr_msg_line] = string.Empty;
												app.scr_msg_line = 0;
											}
											app.top_msg_flg = 2;
											topMsgState = 0;
										}
										// In key wait, joy and joyOld both hold the select bit, so
										// a button still held from before is not read as a new
										// press; joyTrg is cleared too.
										if (app.scr_msg_wait == 1)
										{
											this.shared_data.joy = _KEY_DIR_SELECT;
											this.shared_data.joyOld = _KEY_DIR_SELECT;
											this.shared_data.joyTrg = 0L;
										}
										// Both branches clear joy_wait; the only difference is
										// that a pending scr_unlock is consumed.
										if (app.scr_unlock != 0)
										{
											app.scr_unlock = 0;
											this.shared_data.joy_wait = 0L;
										}
										else
										{
											this.shared_data.joy_wait = 0L;
										}
										app.joyCnt_cnt /= 2;
									}
									else if (nextCode == 87)
									{
										// Code 87 is a timed pause: the wait counter is set to
										// KEY_DIR_18 together with a key wait.
										app.scr_msg_wait_cnt = KEY_DIR_18;
										app.scr_msg_wait = 1;
										app.scr_msg_idx += 1;
									}
									else if (nextCode == 77)
									{
										// Code 77 reads one digit as uin_cnt_max.
										app.uin_cnt_max = (sbyte)int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1));
										app.scr_msg_idx += 2;
									}
									else if (nextCode == 69)
									{
										// Code 69 closes the message like the 255 terminator and
										// picks the wait state as code 75 does, but never chooses
										// state 6 and has no top-message handling.
										app.scr_msg_idx_mem = app.scr_msg_idx;
										app.scr_msg_idx = -1;
										if (app.old_scr_msg_wait == 0)
										{
											app.scr_msg_wait = 1;
										}
										if (noText != 0 && hasCommand != 0)
										{
											app.scr_msg_wait = 4;
											app.msg_next_lock = 0;
										}
										if (app.scr_msg_wait == 1)
										{
											this.shared_data.joy = _KEY_DIR_SELECT;
											this.shared_data.joyOld = _KEY_DIR_SELECT;
											this.shared_data.joyTrg = 0L;
										}
										if (app.scr_unlock != 0)
										{
											app.scr_unlock = 0;
											this.shared_data.joy_wait = 0L;
										}
										else
										{
											this.shared_data.joy_wait = 0L;
										}
										app.joyCnt_cnt /= 2;
									}
									else if (nextCode >= KEY_DIR_SHARP && nextCode <= 57)
									{
										keepLine = 1;
									}
								}
								else
								{
									// Any other single byte is converted as one character.
									text = sjis_to_unicode(app.scr_data, app.scr_msg_idx - 1, 1);
									// KEY_DIR_25 opens a command span. Its bytes are gathered into
									// text until another KEY_DIR_25, a 0 or a 255. The closing
									// KEY_DIR_25 is consumed, but 0 and 255 are left for the loop
									// to read as terminators.
									if (code == KEY_DIR_25)
									{
										commandEnd = 0;
										code = app.scr_data[app.scr_msg_idx] & 255;
										hasCommand = 1;
										if (code != 106)
										{
											jumpOnly = 0;
										}
										// Byte 84 marks a top message; topMsgState 1 keeps the
										// rewind check below from firing for this same span.
										if (code == 84)
										{
											app.top_msg_flg = 1;
											topMsgState = 1;
										}
										else if (code == 87 || code == 119)
										{
											charCount = 1;
										}
										do
										{
											code = app.scr_data[app.scr_msg_idx] & 255;
											if (code != 0 && code != 255)
											{
												if (code != KEY_DIR_25)
												{
													builder.Append(text);
													builder.Append(sjis_to_unicode(app.scr_data, app.scr_msg_idx, 1));
													text = builder.ToString();
													builder.Length = 0;
												}
												else
												{
													commandEnd = 1;
												}
												app.scr_msg_idx += 1;
											}
											else
											{
												commandEnd = 1;
											}
										}
										while (commandEnd == 0);
									}
									else
									{
										noText = 0;
										app.msg_null_flg = 0;
										charCount = 1;
										app.a_msg[app.scr_msg_line].Append(text);
									}
									// If a top message was flagged by an earlier character in this
									// pass, decoding rewinds to this character's start with
									// auto-advance wait 4. topMsgState 2 keeps the character out
									// of the line, so it is read again after the top message is
									// shown.
									if (app.top_msg_flg != 0 && topMsgState == 0)
									{
										app.top_msg_flg = 0;
										app.scr_msg_wait = 4;
										topMsgState = 2;
										app.scr_msg_idx = msgStart;
									}
								}
								// Clearing old_scr_msg_wait means later terminators and page
								// breaks apply their waits normally.
								app.old_scr_msg_wait = 0;
								if (app.top_msg_flg != 2 && topMsgState != 2 && app.scr_msg_line < 3)
								{
									app.scr_msg[app.scr_msg_line] += text;
									app.scr_msg_cnt[app.scr_msg_line] += charCount;
									app.scr_msg_cnt_max += charCount * 10;
								}
							}
						}
					}
				}
				while (app.scr_msg_idx != -1 && (mode == 1 || (app.scr_msg_spd == 0 && app.scr_msg_wait == 0 && app.scr_msg_wait_cnt == 0)));
				// In mode 0 the inner loop above runs once per call unless text speed is 0 and no
				// wait or counter is active, which gives character-by-character reveal.
				repeat = 0;
				// Wait 6 means the page held only jump commands, so the next message is prepared
				// and decoded again without showing this page.
				if (app.scr_msg_wait == 6)
				{
					scr_msg_code_set(app);
					next_msg_set(app, 0);
					repeat = 1;
				}
			}
			while (repeat != 0);
			// Wait 5 keeps the soft-key state; all other states reset it.
			if (app.scr_msg_wait != 5)
			{
				app.sftKeyChg = 0;
				app.sftKeyChg2 = 0;
			}
			app.cptDrw |= app.msgFlg;
			// The choice wait is resolved only in mode 0.
			if (mode == 0 && app.scr_msg_wait == 2)
			{
				cancelled = false;
				// Cancelling is allowed when the menu flag bit is set or scr_hensu[3] holds one of
				// the listed values. Without a can_idx, 4 or more markers pick sel_cnt / 2 - 1 (6
				// markers give 2), and fewer pick 0.
				if ((this.shared_data.mnuFlg & KEY_DIR_4) != 0 || app.scr_hensu[3] == KEY_DIR_ANA_ALL4 || app.scr_hensu[3] == KEY_DIR_11 || app.scr_hensu[3] == KEY_SENSOR_INIT || app.scr_hensu[3] == KEY_DIR_12)
				{
					app.sftKeyChg = 3;
					buttonMask = SYS_KEY_BUTTON_ON;
					if ((this.shared_data.joyTrg & buttonMask) != 0L)
					{
						snd_req_sub(app, KEY_DIR_3, 1);
						if (app.can_idx == -1)
						{
							if (app.sel_cnt >= 4)
							{
								app.sel_idx = (short)(app.sel_cnt / 2 - 1);
							}
							else
							{
								app.sel_idx = 0;
							}
						}
						else
						{
							app.sel_idx = (short)app.can_idx;
						}
						cancelled = true;
					}
				}
				// A choice is confirmed by a cancel, a menu selection, or a conversation timer of
				// 270 or more.
				if (cancelled || this.shared_data.menu_select_flg != 0 || (app.kaiwa_sel_flg != 0 && app.kaiwa_time >= 270))
				{
					if (this.shared_data.menu_select_flg != 0)
					{
						snd_req_sub(app, KEY_DIR_4, 1);
					}
					// With yes_no_flg 2 the index is flipped between 0 and 1 before it is stored
					// and used for the jump, then flipped back at the end of this block. For
					// example, 0 is stored as 1 and returns to 0.
					if (app.yes_no_flg == 2)
					{
						app.scr_sel_idx = (short)(app.scr_sel_idx + 1 & 1);
					}
					result = 2;
					app.scr_msg_wait = 0;
					// A shuffled choice is mapped back to its source position through the same
					// rnd_sel_tbl row; a cancel skips this mapping.
					if (!cancelled && app.rnd_idx != -1)
					{
						app.scr_sel_idx = (short)rnd_sel_tbl[app.rnd_idx][(int)app.scr_sel_idx];
					}
					app.scr_hensu[4] = app.scr_sel_idx;
					// The jump key is 40000 + choice + (uin_sindo - 1) * 10. For example, choice 1
					// at depth 1 gives 40001, and at depth 3 gives 40021.
					app.scr_msg_idx = chk_scr_msg(app, app.scr_msg_idx, 40000 + app.scr_sel_idx + (app.uin_sindo - 1) * 10);
					scr_msg_clr(app);
					app.scr_bgm_req_flg = 0;
					app.scr_snd_req_flg = 0;
					app.mes_medal_flg = 0;
					app.mes_gold_flg = 0;
					app.mes_vib_flg = 0;
					app.mes_befe_bit = 0;
					app.mes_hen_bit = 0;
					app.mes_flg_bit = 0;
					app.item_clr_flg = 0;
					app.item_set_flg = 0;
					app.mes_fuki_bit = 0;
					app.top_msg_set_flg = 0;
					app.tefe_set_flg = 0;
					app.mes_kakin_point_flg = 0;
					app.kakin_save_flg = 0;
					// Clears bit value 8 of cptDrw along with the per-message flags above.
					app.cptDrw &= -9;
					if (app.scr_hensu[7] == 0)
					{
						app.map_rewrite_flg = 1;
					}
					app.name_win_cod = 99;
					bup_set(app, 0, 3);
					this.shared_data.not_flip_cnt = 3;
					// When the menu flag tested here is set, bit value 64 is cleared in both
					// mnuFlg and cptDrw, and the saved cursor colour is restored.
					if ((this.shared_data.mnuFlg & USER_KEY_BUTTON_MAX) != 0)
					{
						this.shared_data.mnuFlg &= -65;
						app.cptDrw &= -65;
						app.cur_col = app.last_cur_col;
						app.map_rewrite_flg = 1;
					}
					this.shared_data.menu_select_flg = 0;
					this.shared_data._selNum = -1;
					this.shared_data.joy = 0L;
					this.shared_data.joyTrg = 0L;
					if (app.yes_no_flg == 2)
					{
						app.scr_sel_idx = (short)(app.scr_sel_idx + 1 & 1);
					}
				}
			}
			// uin_cnt is handed off to put_uin_num and restarted on every message-path call.
			app.put_uin_num = app.uin_cnt;
			app.uin_cnt = 0;
			// After scr_msg_wait_ctrl, the wait state picks exactly one action per call.
			if (mode == 0 && app.scr_msg_wait != 2)
			{
				scr_msg_wait_ctrl(app);
				if (app.scr_msg_wait == 7)
				{
					app.cptDrw &= ~app.msgFlg;
				}
				else if (app.scr_msg_wait <= 0 && app.map_name_pha != 0)
				{
					app.cptDrw &= ~app.msgFlg;
					app.map_rewrite_flg = 1;
				}
				else if (app.ply_act_flg > 0)
				{
					actNum = 1;
					if ((app.scr_hensu[1394] & 8) != 0 && app.ply_act_num != -1)
					{
						actNum = app.ply_act_num;
					}
					ply_act_go(app, actNum);
					app.cptDrw &= ~app.msgFlg;
					app.map_rewrite_flg = 1;
				}
				else if (app.scr_msg_wait == 4)
				{
					scr_msg_code_set(app);
					app.cptDrw &= ~app.msgFlg;
					app.cptDrw |= 2;
					app.old_scr_msg_wait = 1;
					scr_msg_clr(app);
					app.scr_msg_wait = 3;
					mes_chr_make_chk(app);
					app.name_win_cod = 99;
					// The bust image is reset only when bupImg[0] is below 67.
					if (app.bupImg[0] < 67)
					{
						bup_set(app, 0, 3);
					}
				}
				else if (app.scr_msg_wait == 3)
				{
					if (app.efe_draw_flg != 0)
					{
						if ((app.efe_draw_flg & 128) == 0)
						{
							disp_efe_ctrl(app);
						}
						else
						{
							app.efe_draw_flg = 0;
						}
					}
					else
					{
						if (app.scr_msg_bom_tim == 0 && app.scr_msg_efeAge_act == 0 && app.scr_mag_act == 0 && (app.move_chr_cnt == 0 || (app.move_aft_eve != -1 && app.move_chr_cnt == 1)))
						{
							next_msg_set(app, 0);
						}
						else if (app.scr_flg[59] != 0)
						{
							sys_key_req(10, 0, 0, 960, 640, 1, 2);
						}
					}
					app.cptDrw &= ~app.msgFlg;
				}
				else
				{
					// While text is still being decoded or an effect is running, the reveal
					// counter advances by scr_msg_cnt_add unless not_flip_cnt is nonzero;
					// sys_save[6] == 2 shows everything at once.
					if (textProcessed != 0 || app.scr_msg_bom_tim != 0 || app.scr_msg_efeAge_act != 0 || app.scr_mag_act != 0 || (app.efe_draw_flg != 0 && (app.efe_draw_flg & 128) == 0))
					{
						if (app.efe_draw_flg != 0)
						{
							if ((app.efe_draw_flg & 128) == 0)
							{
								disp_efe_ctrl(app);
							}
							else
							{
								app.efe_draw_flg = 0;
							}
						}
						if (this.shared_data.not_flip_cnt == 0)
						{
							app.scr_msg_put_cnt += app.scr_msg_cnt_add;
						}
						if (app.scr_msg_put_cnt > app.scr_msg_cnt_max || this.shared_data.sys_save[6] == 2)
						{
							app.scr_msg_put_cnt = app.scr_msg_cnt_max;
						}
					}
					else
					{
						// After at least one advance, held input (joyCnt) is read while the
						// message is open; otherwise only fresh presses (joyTrg) count.
						if (app.scr_msg_next_cnt > 0 && app.scr_msg_idx != -1)
						{
							keyInput = app.joyCnt;
						}
						else
						{
							keyInput = this.shared_data.joyTrg;
						}
						// msg_next_lock discards input until the reveal reaches scr_msg_cnt_max,
						// and then releases itself.
						if (app.msg_next_lock != 0)
						{
							if (app.scr_msg_put_cnt < app.scr_msg_cnt_max)
							{
								keyInput = 0L;
							}
							else
							{
								app.msg_next_lock = 0;
							}
						}
						// A select press first completes the reveal and advances on the next
						// press. A message with msg_null_flg 1 advances without a key once its
						// effect is finished and not waiting for input.
						if ((app.msg_null_flg == 0 && (keyInput & _KEY_DIR_SELECT) != 0L) || (app.msg_null_flg == 1 && (app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait == 0))
						{
							if ((keyInput & _KEY_DIR_SELECT) != 0L)
							{
								app.scr_msg_next_cnt++;
							}
							if ((app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait == 0)
							{
								app.scr_msg_put_cnt = app.scr_msg_cnt_max;
							}
							if (app.scr_msg_put_cnt < app.scr_msg_cnt_max)
							{
								app.scr_msg_put_cnt = app.scr_msg_cnt_max;
							}
							else
							{
								next_msg_set(app, 1);
							}
						}
						else
						{
							if (this.shared_data.not_flip_cnt == 0)
							{
								app.scr_msg_put_cnt += app.scr_msg_cnt_add;
							}
							if (app.scr_msg_put_cnt > app.scr_msg_cnt_max || this.shared_data.sys_save[6] == 2)
							{
								app.scr_msg_put_cnt = app.scr_msg_cnt_max;
							}
						}
					}
				}
				// A bust image from 67 to 166 sets the SYS_KEY_BUTTON_OFF bit in cptDrw.
				if (app.bupImg[0] >= 67 && app.bupImg[0] < 167 && (app.cptDrw & SYS_KEY_BUTTON_OFF) == 0)
				{
					app.cptDrw |= SYS_KEY_BUTTON_OFF;
				}
			}
		}
		else
		{
			// The bytecode interpreter: each command reads its operands through get_scr_code, in
			// 2-byte slots, and moves scr_idx past them. The loop ends when a command opens a
			// message or sets stop.
			app.uin_sindo = 0;
			stop = 0;
			do
			{
				command = get_scr_code(app, app.scr_idx++, 0);
				switch (command)
				{
				case 0:
					// End of script. If a flag or variable changed and scr_hensu[1] is set, the
					// label is checked against make table 0 before stopping.
					if (app.chrMakChk && app.scr_hensu[1] != 0)
					{
						if (scr_action_chk(app, app.scr_label[(int)app.scr_hensu[1]], tbl_make_base[0], tbl_make_makFlg[0]) >= 0)
						{
							char_make_ctrl(app);
						}
						app.chrMakChk = false;
					}
					stop = 1;
					break;
				case 1:
					app.scr_idx = get_scr_code(app, app.scr_idx, 2);
					break;
				case 2:
					this.shared_data.joy_wait = 2L;
					// Opens a message at the operand address; this ends the loop through
					// scr_msg_idx.
					app.scr_msg_idx = get_scr_code(app, app.scr_idx, 2);
					app.scr_idx += 2;
					scr_msg_clr(app);
					break;
				case 3:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					if (arg1 == 0)
					{
						// A value of 0 is stored as 1.
						arg1 = 1;
					}
					arg2 = get_scr_code(app, app.scr_idx + 2, 2);
					if (arg2 >= 0)
					{
						set_scr_work(app, arg2, arg1);
					}
					app.scr_idx += 4;
					break;
				case 4:
					// Jump table: the target is read from tableAddr + index * 2. For example,
					// index 3 reads the entry 6 bytes in.
					tableAddr = get_scr_code(app, app.scr_idx, 2);
					indexAddr = get_scr_code(app, app.scr_idx + 2, 2);
					tableIdx = get_scr_code(app, indexAddr, 1);
					tableAddr += tableIdx * 2;
					app.scr_idx = get_scr_code(app, tableAddr, 2);
					break;
				case 6:
				case 7:
				case 8:
					labelIdx = get_scr_code(app, app.scr_idx, 2);
					app.scr_idx += 2;
					// Commands 6 to 8 share one check against tbl_make_base[command - 6]. On a
					// match, 6 runs character making, 7 loads scr_hensu[3] and may make characters
					// and stop, and 8 opens the message found there.
					makeBase = tbl_make_base[command - 6];
					actionIdx = scr_action_chk(app, labelIdx, makeBase, tbl_make_makFlg[command - 6]);
					if (actionIdx >= 0)
					{
						actionIdx++;
						if (command == 6)
						{
							char_make_ctrl(app);
						}
						else if (command == 7)
						{
							app.scr_hensu[3] = (short)get_byte_code(app, actionIdx);
							if ((app.gchr_flg[app.plyIdx] & 1) == 0 && (app.scr_hensu[3] == 4 || app.scr_hensu[3] == KEY_DIR_10))
							{
								char_make_ctrl(app);
								stop = 1;
							}
						}
						else if (command == 8)
						{
							app.scr_msg_idx = get_scr_code(app, actionIdx, 2);
						}
					}
					break;
				case 9:
					// Commands 9 to 14 compare two values and jump to the third operand when the
					// test holds (==, !=, <, >, <=, >=); otherwise they skip 6 bytes.
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					if (arg1 == arg2)
					{
						app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
					}
					else
					{
						app.scr_idx += 6;
					}
					break;
				case 10:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					if (arg1 != arg2)
					{
						app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
					}
					else
					{
						app.scr_idx += 6;
					}
					break;
				case 11:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					if (arg1 < arg2)
					{
						app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
					}
					else
					{
						app.scr_idx += 6;
					}
					break;
				case 12:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					if (arg1 > arg2)
					{
						app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
					}
					else
					{
						app.scr_idx += 6;
					}
					break;
				case 13:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					if (arg1 <= arg2)
					{
						app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
					}
					else
					{
						app.scr_idx += 6;
					}
					break;
				case 14:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					if (arg1 >= arg2)
					{
						app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
					}
					else
					{
						app.scr_idx += 6;
					}
					break;
				case 15:
				case 16:
				case 17:
				case 18:
				case 19:
					// Commands 15 to 19 apply +, -, *, / or % and write the result to the first
					// operand read as a destination. Division or modulo by zero gives 0. For
					// example, 7 / 2 stores 3 and 7 % 2 stores 1.
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg3 = get_scr_code(app, app.scr_idx, 2);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					switch (command)
					{
					case 15:
						arg1 += arg2;
						break;
					case 16:
						arg1 -= arg2;
						break;
					case 17:
						arg1 *= arg2;
						break;
					case 18:
						if (arg2 == 0)
						{
							arg1 = 0;
						}
						else
						{
							arg1 /= arg2;
						}
						break;
					case 19:
						if (arg2 == 0)
						{
							arg1 = 0;
						}
						else
						{
							arg1 %= arg2;
						}
						break;
					}
					set_scr_work(app, arg3, arg1);
					app.scr_idx += 4;
					break;
				case 21:
				case 32:
					// The width of the source value depends on whether the command equals
					// KEY_DIR_9.
					arg2 = get_scr_code(app, app.scr_idx + 2, (command == KEY_DIR_9) ? 1 : 2);
					arg1 = get_scr_code(app, app.scr_idx, 2);
					set_scr_work(app, arg1, arg2);
					app.scr_idx += 4;
					break;
				case 22:
				case 37:
					this.shared_data.joy_wait = 2L;
					// The message is found by label plus a key; the message buffers are cleared
					// only when a message is found.
					arg1 = get_scr_code(app, app.scr_idx, (command == KEY_DIR_10) ? 4 : 1);
					arg1 = app.scr_label[arg1];
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					app.scr_msg_idx = chk_scr_msg(app, arg1, arg2);
					if (app.scr_msg_idx != -1)
					{
						scr_msg_clr(app);
					}
					app.scr_idx += 4;
					break;
				case 23:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					flg_set(app, arg1, arg2);
					app.scr_idx += 4;
					if (arg1 != KEY_DIR_24)
					{
						// Setting any flag except KEY_DIR_24 asks for the make check at script
						// end.
						app.chrMakChk = true;
					}
					break;
				case 24:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					// Variable 1654 stores a trophy number and 1655 is discarded. For KEY_DIR_0,
					// value 3 becomes a random number up to scr_hensu[298], 14 becomes 30000 +
					// makParDat[0], and anything else becomes 0.
					if (arg1 == 1654)
					{
						this.code_trophy_num = arg2;
						arg1 = -1;
					}
					else if (arg1 == 1655)
					{
						arg1 = -1;
					}
					else if (arg1 == KEY_DIR_0)
					{
						if (arg2 == 3)
						{
							arg2 = srnd(app) % (app.scr_hensu[298] + 1);
						}
						else if (arg2 == 14)
						{
							arg2 = 30000 + app.makParDat[0];
						}
						else
						{
							arg2 = 0;
						}
					}
					if (arg1 >= 0)
					{
						app.scr_hensu[arg1] = (short)arg2;
						// Writing variable 278 triggers an event-message check: 0 resets
						// scr_hensu[275] and may set the map event flag 230 + map_msg_eve, 1 runs
						// the full check, and 2 rechecks the stored value.
						if (arg1 == 278)
						{
							if (arg2 == 0)
							{
								arg3 = 9999;
								app.scr_hensu[275] = (short)arg3;
								eve_msg_go_chk_sub(app, (short)arg3);
								if (arg3 == 9999)
								{
									arg4 = 230 + app.map_msg_eve;
									if (arg4 < 2000 && this.flg_eve_sys_set_chk(app, arg4 - 230))
									{
										app.scr_flg[arg4] = 1;
									}
								}
							}
							else if (arg2 == 1)
							{
								eve_msg_go_chk(app);
							}
							else if (arg2 == 2)
							{
								eve_msg_go_chk_sub(app, app.scr_hensu[275]);
							}
						}
					}
					app.scr_idx += 4;
					app.chrMakChk = true;
					break;
				case 25:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					arg3 = get_scr_code(app, app.scr_idx + 4, 2);
					// For flag 2, the item under the checked character is registered before the
					// flag is read.
					if (arg1 == 2 && app.chkChrHit >= 0)
					{
						item_chk(app, app.makParDat[app.chkChrHit] & 255, 2);
					}
					if (flg_get(app, arg1) == arg2)
					{
						app.scr_idx = arg3;
					}
					else
					{
						app.scr_idx += 6;
					}
					break;
				case 26:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					arg3 = get_scr_code(app, app.scr_idx + 4, 1);
					arg4 = get_scr_code(app, app.scr_idx + 6, 2);
					match = 0;
					// For variable 1394, 247 tests whether bit arg3 is set and 246 whether it is
					// clear. Test 246 also matches bit value 4 when scr_hensu[3] is 14 and fewer
					// than 4 parameters are given.
					if (arg2 == 1394)
					{
						if (arg1 == 247)
						{
							if ((app.scr_hensu[1394] & 1 << arg3) != 0)
							{
								match = 1;
							}
						}
						else if (arg1 == 246)
						{
							if ((app.scr_hensu[1394] & 1 << arg3) == 0)
							{
								match = 1;
							}
							if (app.scr_hensu[3] == 14 && 1 << arg3 == 4 && app.makParCnt < 4)
							{
								match = 1;
							}
						}
					}
					else
					{
						match = chk_hensu(app, arg2, arg3, arg1);
					}
					if (match != 0)
					{
						app.scr_idx = arg4;
					}
					else
					{
						app.scr_idx += 8;
					}
					break;
				case 27:
				case 28:
					arg1 = get_scr_code(app, app.scr_idx, 2);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					if (command == KEY_DIR_15)
					{
						arg2 = flg_get(app, arg2);
					}
					else
					{
						arg2 = app.scr_hensu[arg2];
					}
					set_scr_work(app, arg1, arg2);
					app.scr_idx += 4;
					break;
				case 29:
				case 30:
					// Calls push a return address past the operand, up to 7 levels; at 7, no entry
					// is pushed and no jump is made.
					if (app.ret_cnt < 7)
					{
						retPos = app.ret_cnt;
						app.ret_cnt = retPos + 1;
						app.ret_idx[retPos] = app.scr_idx + 2;
						app.scr_idx = get_scr_code(app, app.scr_idx, (command == KEY_DIR_17) ? 2 : 1);
					}
					break;
				case 31:
					// A return with an empty stack does nothing.
					if (app.ret_cnt > 0)
					{
						app.ret_cnt = app.ret_cnt - 1;
						app.scr_idx = app.ret_idx[app.ret_cnt];
					}
					break;
				case 33:
					if (app.scr_hensu[299] == 1 || app.worp_on_flg != 0)
					{
						app.worp_on_flg = 0;
						worp_chr_clr(app);
						// When bit 128 of scr_hensu[1394] is set, bits 64 and 128 are cleared and
						// scrolling is reset to the screen, in 60-pixel cells rounded up: 960 by
						// 640 gives 16 by 11.
						if ((app.scr_hensu[1394] & 128) != 0)
						{
							app.scr_hensu[1394] &= -193;
							v2_scr_cnt_set(app, 0);
							gctrl_v2_scr_data_set(app, 0, 0, 0, 0, (short)((screen_width + 59) / 60), (short)((screen_height + 59) / 60), screen_width, screen_height);
							gctrl_v2_scr_stop_set(app, 0, app.scr_min_x, app.scr_min_y, app.scr_max_x, app.scr_max_y);
						}
						// A player with 0 HP is not warped; parameters are dropped and the operand
						// skipped.
						if (app.gchr_hp[app.plyIdx] == 0)
						{
							app.makParCnt = 0;
							app.scr_idx += 2;
						}
						else
						{
							arg1 = get_scr_code(app, app.scr_idx, 1);
							app.worpPosX = 250;
							if (arg1 == 99 || arg1 == 98)
							{
								app.worpFlg = 1;
							}
							else
							{
								app.worpFlg = 2;
							}
							// Parameter count picks the target: 1 changes only the map, more than
							// 3 give position, facing and map (makParDat[3] << 2 | makParDat[4]),
							// 3 warp within the current map, and 0 use preset parameters.
							if (app.makParCnt == 1)
							{
								app.worpMap = app.makParDat[0];
								app.scr_hensu[6] = 6;
							}
							else if (app.makParCnt > 3)
							{
								app.worpPosX = app.makParDat[0];
								app.worpPosY = app.makParDat[1];
								app.worpMuki = (sbyte)app.makParDat[2];
								app.worpMap = app.makParDat[3] << 2 | app.makParDat[4];
								app.scr_hensu[6] = 6;
							}
							else if (app.makParCnt == 3)
							{
								app.worpPosX = app.makParDat[0];
								app.worpPosY = app.makParDat[1];
								app.worpMuki = (sbyte)app.makParDat[2];
								app.worpMap = app.scr_hensu[1424 + app.ply_sub_num];
								app.scr_hensu[6] = 6;
								app.local_map_jmp = 1;
							}
							else if (app.makParCnt == 0)
							{
								worp_pos_para_set(app, (int)app.scr_hensu[1395]);
							}
							chrIdx = app.scr_hensu[11];
							// The target character is moved only when scr_hensu[11] differs from
							// scr_hensu[1395].
							if (app.scr_hensu[1395] != chrIdx)
							{
								app.scr_hensu[6] = 0;
								if (app.draw_fall_line != 0)
								{
									app.draw_chr_zoom = 100;
									app.draw_fall_line = 0;
									app.chr_eve_fal_siz = -1;
									app.chr_eve_num_sub = -1;
									app.chr_eve_num = -1;
									app.draw_chr_zoom_fall[0] = 100;
									app.draw_fall_line_fall[0] = 0;
									app.draw_chr_zoom_fall[1] = 100;
									app.draw_fall_line_fall[1] = 0;
								}
								posX = app.worpPosX;
								posY = app.worpPosY;
								if (app.gchr_char_type[chrIdx] == 0)
								{
									app.scr_hensu[1408 + app.ply_sub_num] = (short)posX;
									app.scr_hensu[1410 + app.ply_sub_num] = (short)posY;
									if (app.scr_hensu[1424 + app.ply_sub_num] != (short)app.worpMap)
									{
										flg_clr(app, app.ply_sub_num);
									}
									app.scr_hensu[1424 + app.ply_sub_num] = (short)app.worpMap;
								}
								app.gchr_old_x[chrIdx] = (short)posX;
								app.gchr_object_x[chrIdx] = (short)posX;
								app.gchr_x[chrIdx] = (short)posX;
								app.gchr_old_y[chrIdx] = (short)posY;
								app.gchr_object_y[chrIdx] = (short)posY;
								app.gchr_y[chrIdx] = (short)posY;
								app.gchr_muki[chrIdx] = app.worpMuki;
								if (chrIdx < 2)
								{
									// Characters 0 and 1 also keep fixed-point positions, scaled
									// by 65536.
									app.ply_fmov_x[chrIdx] = app.gchr_x[chrIdx] * 65536;
									app.ply_fmov_y[chrIdx] = app.gchr_y[chrIdx] * 65536;
									app.ply_fmov_muki[chrIdx] = app.gchr_muki[chrIdx];
								}
								if (app.mapNum != app.worpMap)
								{
									app.gchr_flg[chrIdx] = 0;
								}
							}
							app.makParCnt = 0;
							app.scr_idx += 2;
						}
					}
					else
					{
						app.makParCnt = 0;
						app.scr_idx += 2;
					}
					break;
				case 34:
					arg1 = get_scr_code(app, app.scr_idx, 2);
					// When the move is not finished, scr_idx steps back onto this command and the
					// loop stops, so the move is retried on the next call.
					if (chr_mov_ctrl(app, arg1))
					{
						app.scr_idx += 2;
					}
					else
					{
						app.scr_idx--;
						stop = 1;
					}
					break;
				case 35:
					if (app.ret_cnt < 7)
					{
						tableAddr = get_scr_code(app, app.scr_idx, 2);
						indexAddr = get_scr_code(app, app.scr_idx + 2, 2);
						tableIdx = get_scr_code(app, indexAddr, 1);
						tableAddr += tableIdx * 2;
						retPos = app.ret_cnt;
						app.ret_cnt = retPos + 1;
						app.ret_idx[retPos] = app.scr_idx + 4;
						app.scr_idx = get_scr_code(app, tableAddr, 2);
					}
					break;
				case 36:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					arg2 = get_scr_code(app, app.scr_idx + 2, 1);
					app.item_chk_cnt = get_scr_code(app, app.scr_idx + 4, 1);
					if (arg1 != 65535)
					{
						app.scr_flg[1] = (sbyte)item_chk(app, arg1, arg2);
					}
					app.scr_idx += 6;
					break;
				case 38:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					if (arg1 == 6666)
					{
						// 6666 packs scr_hensu[288] as 20000 + high byte * 1000 + low byte; for
						// example, 0x0305 gives 23005.
						packed = app.scr_hensu[288];
						arg1 = get_scr_code(app, app.scr_idx, 2);
						arg2 = 20000 + (packed >> 8 & 255) * 1000 + (packed & 255);
						set_scr_work(app, arg1, arg2);
						app.makParCnt = 0;
						app.scr_idx += 2;
					}
					else if (arg1 == 7777)
					{
						arg1 = get_scr_code(app, app.scr_idx, 2);
						// 7777 takes a pair from makParDat chosen by scr_hensu[1405] modulo
						// KEY_DIR_20, times two.
						tableIdx = app.scr_hensu[1405] % KEY_DIR_20 * 2;
						arg2 = app.makParDat[tableIdx + 1] % 1000 + app.makParDat[tableIdx] * 1000;
						set_scr_work(app, arg1, arg2);
						app.makParCnt = 0;
						app.scr_idx += 2;
					}
					else
					{
						arg1 = get_scr_code(app, app.scr_idx, 2);
						arg2 = app.scr_hensu[10];
						if (arg2 == 200)
						{
							arg2 = 0;
						}
						flagOk = 1;
						// With 4 or more parameters, a flag test can reject the result and store
						// 8888 instead.
						if (app.makParCnt >= 4)
						{
							if (app.makParDat[3] == 0)
							{
								if (flg_get(app, app.makParDat[2]) != 0)
								{
									flagOk = 0;
								}
							}
							else if (flg_get(app, app.makParDat[2]) != 1 && flg_get(app, app.makParDat[2]) != 2 && flg_get(app, app.makParDat[2]) != 4)
							{
								flagOk = 0;
							}
						}
						if (flagOk == 0)
						{
							arg2 = 8888;
						}
						else
						{
							// With parameters [4, 1234], the result is 1234 % 1000 + 4 * 1000 =
							// 4234.
							if (app.makParCnt >= 2)
							{
								arg2 = app.makParDat[1];
							}
							arg2 %= 1000;
							if (app.makParCnt >= 1)
							{
								arg2 += app.makParDat[0] * 1000;
							}
						}
						set_scr_work(app, arg1, arg2);
						app.makParCnt = 0;
						app.scr_idx += 2;
					}
					break;
				case 39:
					arg1 = get_scr_code(app, app.scr_idx, 2);
					if (app.chkChrHit >= 0)
					{
						itemNum = -1;
						itemType = app.makParDat[app.chkChrHit * 3] & 255;
						itemSub = app.makParDat[app.chkChrHit * 3 + 1] & 255;
						itemCount = app.makParDat[app.chkChrHit * 3 + 2] & 255;
						app.scr_flg[1214] = 0;
						// Type 5 adds sub * count gold, capped at 99999999; an overflow leaves
						// gold unchanged and sets scr_flg[2] to 2. Type 7 starts a monster drop.
						// Any other type gives item item_base_tbl[type] + sub.
						if (itemType == 5)
						{
							itemCount *= itemSub;
							gold = sint_get(app, app.scr_hensu, 308);
							gold += itemCount;
							if (gold <= 99999999)
							{
								sint_set(app, app.scr_hensu, 308, gold);
								app.scr_flg[2] = 1;
								if (japan)
								{
									app.code_put_work_str[1] = "手に入れた！";
								}
								else
								{
									app.code_put_work_str[1] = " found!";
								}
							}
							else
							{
								app.scr_flg[2] = 2;
								if (japan)
								{
									app.code_put_work_str[1] = "入っていましたが、これ以上持てません。";
								}
								else
								{
									app.code_put_work_str[1] = " found, but cannot carry anymore.";
								}
							}
							if (japan)
							{
								app.code_put_work_str[0] = string.Empty + itemCount + " GOLD";
							}
							else
							{
								app.code_put_work_str[0] = string.Empty + itemCount + " Gold";
							}
							app.code_put_work[0] = 1;
						}
						else if (itemType == 7)
						{
							app.scr_flg[1214] = 1;
							chrNum = app.eve_chr_num;
							app.gchr_weight[chrNum] = 90;
							mon_item_drop_set(app, chrNum);
						}
						else
						{
							itemNum = item_base_tbl[itemType] + itemSub;
							item_chk(app, itemNum, 2);
							if (japan)
							{
								app.code_put_work_str[0] = item_nam_tbl[itemNum];
							}
							else
							{
								app.code_put_work_str[0] = e_item_nam_tbl[itemNum];
							}
							app.code_put_work[0] = itemCount;
						}
						app.scr_hensu[318] = (short)app.code_put_work[0];
						if (app.eve_chr_num > 2)
						{
							switch (app.gchr_image_num[app.eve_chr_num])
							{
							case 58:
							case 59:
								bgmNo = this.shared_data.bgm_no;
								this.shared_data.bgm_wait = 80;
								this.shared_data.bgm_no = bgmNo;
								snd_req_sub(app, KEY_DIR_4, 3);
								break;
							case 56:
							case 57:
								if (app.gchr_str[app.eve_chr_num] >= 1)
								{
									bgmNo = this.shared_data.bgm_no;
									this.shared_data.bgm_wait = 80;
									this.shared_data.bgm_no = bgmNo;
									snd_req_sub(app, KEY_DIR_4, 3);
								}
								else
								{
									bgmNo = this.shared_data.bgm_no;
									this.shared_data.bgm_wait = KEY_DIR_SC_DN;
									this.shared_data.bgm_no = bgmNo;
									snd_req_sub(app, KEY_DIR_4, 3);
								}
								break;
							default:
								snd_req_sub(app, 11, 3);
								break;
							}
						}
						else
						{
							snd_req_sub(app, 11, 3);
						}
						// The opened-box bit is recorded only for gold or monster results that did
						// not overflow and fit within the map's item slots.
						if (app.scr_flg[2] != 2 && itemNum == -1)
						{
							chrNum = app.eve_chr_num;
							mapItemNum = get_map_item_num(app, app.scr_hensu[299], app.scr_hensu[300]);
							itemSlot = chrNum - app.tboxIdx + mapItemNum;
							mapItemCnt = get_map_item_cnt(app, app.scr_hensu[299], app.scr_hensu[300]);
							if (itemSlot < KEY_DIR_20 && chrNum - app.tboxIdx < mapItemCnt)
							{
								if (itemType == 7)
								{
									app.gchr_think_cnt[chrNum] = 10;
								}
								else
								{
									sint_bit_set(app, app.scr_hensu, 319 + app.scr_hensu[299] * 2, 2, itemSlot + 1, 1);
								}
								tbx_open_set(app, chrNum);
							}
						}
						app.map_rewrite_flg = 1;
						arg2 = itemNum;
						// The item number is stored, or -1 for gold and monster results.
						set_scr_work(app, arg1, arg2);
					}
					app.scr_idx += 2;
					break;
				case 40:
					arg1 = get_scr_code(app, app.scr_idx, 2);
					tableAddr = get_scr_code(app, app.scr_idx + 2, 2);
					indexAddr = get_scr_code(app, app.scr_idx + 4, 2);
					tableIdx = get_scr_code(app, indexAddr, 1);
					tableAddr += tableIdx * 2;
					// Table lookup like command 4, but it stores the table value instead of
					// jumping.
					arg2 = get_scr_code(app, tableAddr, 4);
					set_scr_work(app, arg1, arg2);
					app.scr_idx += 6;
					break;
				case 41:
					arg2 = get_scr_code(app, app.scr_idx, 1);
					// Parameter arg2 is copied only when that many parameters exist.
					if (app.makParCnt > arg2)
					{
						arg1 = get_scr_code(app, app.scr_idx + 2, 2);
						set_scr_work(app, arg1, app.makParDat[arg2]);
					}
					app.scr_idx += 4;
					break;
				case 42:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					// Command 42 starts an effect and steps back onto itself; later calls poll
					// disp_efe_ctrl, and once it returns true the 10 operand bytes are skipped.
					if (app.efe_draw_flg == 0)
					{
						arg2 = get_scr_code(app, app.scr_idx + 2, 1);
						arg3 = get_scr_code(app, app.scr_idx + 4, 1);
						arg4 = get_scr_code(app, app.scr_idx + 6, 1);
						arg5 = get_scr_code(app, app.scr_idx + 8, 1);
						efe_set(app, arg1, arg2, arg3, arg4, arg5);
						app.scr_idx--;
						stop = 1;
					}
					else if (disp_efe_ctrl(app))
					{
						app.scr_idx += 10;
						app.efe_draw_flg = 0;
					}
					else
					{
						app.scr_idx--;
						stop = 1;
					}
					break;
				case 43:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					// 9999 stops the sound instead of requesting music.
					if (arg1 == 9999)
					{
						snd_stop(app, 0);
						app.snd_wait_cnt = -1;
					}
					else
					{
						bgm_req(app, arg1);
						app.snd_wait_cnt = 0;
					}
					app.scr_idx += 2;
					break;
				case 44:
					arg1 = get_scr_code(app, app.scr_idx, 1);
					app.scr_idx += 2;
					break;
				// Byte 255 is skipped along with its 2-byte slot.
				case 255:
					app.scr_idx += 2;
					break;
				}
			}
			while (app.scr_msg_idx == -1 && stop == 0);
			// scr_flg[KEY_DIR_23] is cleared after each interpreter run.
			app.scr_flg[KEY_DIR_23] = 0;
		}
		return result;
    }
}
