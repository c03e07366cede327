/*
 * Interprets a message string in which plain characters are drawn as text and '%' sequences are
 * embedded commands. Plain characters collect in put_str and are handed to code_string_draw, while
 * each command either changes how the text is drawn (colour, centring, position, font) or changes
 * game state (flags, variables, items, jumps, effects, sound, character movement, warps). put_cnt
 * sets the mode: 65534 runs commands without drawing, 65535 draws everything and runs commands,
 * and a lower value draws only that many plain characters, with most state-changing commands
 * skipped. Number parsing goes through str_num_get and msg_cmd_get, which share the
 * app.str_num_idx cursor; after each parse args2 is set to str_num_idx - 1 so the loop's increment
 * lands on the next unread character. Many one-shot commands mark themselves done in a bit mask on
 * app, indexed by a counter, so a second pass over the same message does not apply them again.
 */
using System.Text;
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Walks menustr from index start, one character or one whole command per iteration, for at
	/// most len iterations, drawing from (x, y). put_flg packs three things: a centring flag in the
	/// low byte, a colour attribute in bits 8 to 11, and bit 15. Returns 1 if an 'E', 'e' or 'T'
	/// command was seen. Otherwise it returns -1 when the read position reached the end of the
	/// string, and 0 when it stopped early because of len or the put_cnt character limit.
	/// </summary>
	private int _code_drawString(GameLib app, string menustr, int start, int len, int x, int y, int put_flg, int put_cnt)
	{
		// Read position in menustr. The 'j' and 'c' handlers also use it as a scratch loop
		// counter, so each of them resets it from app.str_num_idx before leaving.
		int args2 = 0;
		// Counts loop iterations for the len limit. A multi-character command counts as one.
		int num = 0;
		// Holds the character after a command letter, less KEY_DIR_SHARP, and is then often
		// overwritten with the first number the command parses.
		int krhen = 0;
		int clrd = 0;
		int x_con;
		char str_end_cod_e;
		int v17;
		int v36;
		int v37;
		int v38;
		int v39;
		int v40;
		int v41;
		int v42;
		int v45;
		int v46;
		int pos_x;
		int colIdLoc;
		int lineFlgLoc;
		int code_8_atr;
		int keta;
		int stat_mask;
		// Number of plain characters appended so far. The bottom of the loop compares it with
		// put_cnt to reveal text a character at a time.
		int no = 0;
		
		// Set to 1 by the 'E', 'e' and 'T' commands. It takes priority over the -1 and 0 results
		// at the end.
		int lavel_set_flg = 0;
		
		char s_etm;
		int s_eln;
		int s_ev_map;
		int s_ev_pos_x;
		int s_ev_pos_y;
		int s_chk_pos_x;
		int s_chk_pos_y;
		int s_put_cnt;
		bool loop0;
		bool loop1;
		
		string put_str = null;
		string one_char_str_work = null;
		
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		// A len of 0 means no caller-given limit, and SYS_KEY_BUTTON_OFF is used as the iteration
		// cap instead.
		if (len == 0)
		{
			len = SYS_KEY_BUTTON_OFF;
		}

		x_con = 0;
		// Keeps the caller's x before any centring shift, so a newline returns to the original
		// left edge and not to the shifted one.
		pos_x = x;
		colIdLoc = 0;
		// Unpacking example: put_flg 0x8301 gives lineFlgLoc 1 and code_8_atr 3, and leaves
		// put_flg as 0x8000. Only bit 15 survives, so later tests on put_flg are just "set or
		// not".
		lineFlgLoc = put_flg & 0x00ff;
		code_8_atr = (put_flg & 0x0f00) >> 8;
		put_flg = (int)(put_flg & 0x8000);
		
		put_str = string.Empty;
		one_char_str_work = string.Empty;
		keta = 0;
		
		
		// With bit 15 and the centring byte both set, x moves left by half of what get_str_width
		// returns for the whole menustr, so the text is centred on the given x.
		if (put_flg > 0 && lineFlgLoc != 0)
		{
			x = x - (get_str_width(menustr) >> 1);
		}

		s_put_cnt = menustr.Length;
		// Each pass handles one plain character or one complete '%' command. Handlers move args2
		// to the last character they consumed so the increment skips past the arguments.
		for (args2 = start, num = 0; args2 < s_put_cnt && num < len; args2++, num++)
		{
			var buff = menustr[args2];
			switch (buff)
			{
				// A newline flushes the pending text, except in the no-draw mode 65534. It then
				// moves down one font height and goes back to the starting column.
				case '\n':
					if (put_cnt != 65534)
					{
						if (put_str.Length > 0)
						{
							code_string_draw(app, put_str, x, y, code_8_atr, lineFlgLoc, colIdLoc);
						}
					}

					y = y + app.fontHeight;
					
					x = pos_x;
					put_str = string.Empty;
					break;
				
				// A '%' is followed by a command letter. If the character after that letter is a
				// decimal digit, krhen becomes that character less KEY_DIR_SHARP; otherwise krhen
				// is 0.
				case '%':
					buff = menustr[++args2];
					if (menustr.Length > args2+1 && menustr[args2+1] >= '0' && menustr[args2+1] <= '9')
					{
						krhen = menustr[args2 + 1] - KEY_DIR_SHARP;
					}
					else
					{
						krhen = 0;
					}

					// args2 now points at the first character after the command letter.
					// Single-digit commands such as 'W', 'C' and 'B' leave it there, so the loop
					// increment consumes the digit.
					args2++;
					switch (buff)
					{
						// '@' records the screen position of a selectable entry and takes no
						// argument. Entries are stored two per row of uin_posi: for uin_cnt 3, row
						// 1 gets x in column 2 and y in column 3.
						case '@':
							if (put_cnt != 65534)
							{
								x_con = 0;
								int tmp = (app.uin_cnt & 1) * 2;
								app.uin_posi[ app.uin_cnt / 2][tmp + 0] = (short)(get_str_width(put_str) + x);
								app.uin_posi[ app.uin_cnt / 2][tmp + 1] = (short)y;
								// Only an even uin_cnt is checked, so the highlight colour index 2
								// applies when that pair's row number equals sel_idx.
								if (app.uin_cnt % 2 == 0 && (int)app.sel_idx == app.uin_cnt / 2)
								{
									colIdLoc = 2;
								}

								app.uin_cnt++;
								// Inside the != 65534 guard, this test holds only for the
								// character-limited modes. It marks the message as fully shown and
								// raises the character limit to 990.
								if (put_cnt < 65535)
								{
									app.scr_msg_put_cnt = app.scr_msg_cnt_max;
									put_cnt = 990;
								}
							}

							// Steps back so that the character after '@' is read as normal text
							// and not taken as an argument.
							args2--;
							break;
						
						// Together with the loop increment, this skips the three characters after
						// '~'.
						case '~':
							args2 += 2;
							break;
						
						// Flag commands in the forms %D(n), %U(n), %F(n,v) and %f(n,v). D sets
						// flag n to 0 because v17 stays 0, U sets it to 1, F sets it to v, and f
						// adds v to its current value. For example, %f(12,3) with flag 12 at 1
						// leaves 4.
						case 'D':
						case 'F':
						case 'U':
						case 'f':
							// str_num_get reads from this shared cursor and advances it.
							// Successive calls therefore return successive numbers.
							app.str_num_idx = args2 + 1;
							v17 = 0;
							if (buff != 'F' && buff != 'f')
							{
								krhen = str_num_get(app, menustr, app.str_num_idx, ")");
							}
							else
							{
								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								v17 = str_num_get(app, menustr, app.str_num_idx, ",)");
							}

							args2 = app.str_num_idx - 1;
							// Applied only in a command-running mode, and only if the bit for the
							// current mes_flg_cnt is still clear. The nth flag command in a
							// message sets bit n, so a pass that finds the bit set skips the
							// change.
							if (put_cnt >= 65534 && (app.mes_flg_bit & (1 << app.mes_flg_cnt)) == 0)
							{
								if (buff == 'U')
								{
									v17 = 1;
								}
								else if (buff == 'f')
								{
									v17 += app.scr_flg[krhen];
								}

								scr_flg_set(app, krhen, v17);
								app.chrMakChk = true;
								app.mes_flg_bit |= 1 << (app.mes_flg_cnt & KEY_DIR_19);
								app.mes_flg_cnt++;
							}

							break;
						
						// Variable commands %H(n,v) and %A(n,v): H stores v into scr_hensu n
						// through scr_hensu_set, and A adds v to the current value first. They are
						// guarded once per occurrence by mes_hen_bit and mes_hen_cnt, in the same
						// way as the flag commands.
						case 'A':
						case 'H':
							app.str_num_idx = args2 + 1;
							krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
							v17 = str_num_get(app, menustr, app.str_num_idx, ",)");
							args2 = app.str_num_idx - 1;
							if (put_cnt >= 65534 && ((int)app.mes_hen_bit & (1 << (int)app.mes_hen_cnt)) == 0)
							{
								if (buff == 'A')
								{
									v17 += app.scr_hensu[krhen];
								}

								scr_hensu_set(app, krhen, v17);
								app.chrMakChk = true;
								app.mes_hen_bit |= 1 << (app.mes_hen_cnt & KEY_DIR_19);
								app.mes_hen_cnt++;
							}

							break;
						
						// Inserts the number held in code_put_work[krhen], formatted by NumKeta
						// with keta, which this method leaves at 0, into the pending text.
						case 'W':
							sb.Append(put_str);
							sb.Append(NumKeta(app, app.code_put_work[krhen], keta));
							put_str = sb.ToString();
							sb.Length = 0;
							break;
						
						// Inserts the string held in code_put_work_str. A krhen of 2 or more
						// selects entry krhen - 2 and skips the half-width shift of x; below 2, x
						// moves left by half the width of the pending text so far.
						case 'w':
							clrd = 0;
							if (krhen >= 2)
							{
								krhen -= 2;
								clrd = 1;
							}
							sb.Append(put_str);
							sb.Append(StrKeta(app, app.code_put_work_str[krhen], keta));
							put_str = sb.ToString();
							sb.Length = 0;
							if (clrd == 0)
							{
								x = x - (get_str_width(put_str) >> 1);
							}

							// When scr_hensu[318] is nonzero and drawing is on, an item icon is
							// drawn left of the text. x then moves right by KEY_DIR_31, and the
							// item colour becomes current.
							if (app.scr_hensu[318] != 0 && put_cnt != 65534)
							{
								draw_ptn(app, app.item_col_idx2, x - 8, y + x_con - KEY_DIR_13 + 10);
								code_8_atr = app.item_col_idx;
								x = x + KEY_DIR_31;
							}

							break;
						
						// Colour change. Text gathered under the old colour is drawn first so it
						// keeps that colour. In centred mode, x becomes 480 minus half of
						// cur_msg_len and centring ends.
						case 'C':
							if (put_cnt != 65534 && put_flg == 0 && put_str.Length > 0)
							{
								if (lineFlgLoc != 0)
								{
									x = 480 - app.cur_msg_len / 2;
									if (app.scr_msg_disp_up_flg == 0 && app.scr_msg_wait == 2)
									{
										x = 480 - app.cur_msg_len / 2;
									}

									app.cur_msg_len = 0;
									lineFlgLoc = 0;
								}

								// Draws the pending text, advances x past it and clears the
								// buffer, so later characters follow on in the new colour.
								code_string_draw(app, put_str, x, y + x_con, code_8_atr, lineFlgLoc, colIdLoc);
								x = x + get_str_width(put_str);
								put_str = string.Empty;
							}
							else if (lineFlgLoc != 0)
							{
								lineFlgLoc = 0;
								x = 480 - app.cur_msg_len / 2;
								if (app.scr_msg_disp_up_flg == 0 && app.scr_msg_wait == 2)
								{
									x = 480 - app.cur_msg_len / 2;
								}

								app.cur_msg_len = 0;
							}

							// A krhen of 7 selects the item colour set by an 'i' or 'I' command.
							// When scr_hensu[318] is 0 and an item icon is known, the icon is
							// drawn and x moves right by KEY_DIR_31.
							if (krhen == 7)
							{
								
								if (app.scr_hensu[318] == 0 && put_cnt != 65534 && app.item_col_idx2 != -1)
								{
									draw_ptn(
										app,
										app.item_col_idx2,
										x - 8, y + x_con - KEY_DIR_3 + 10); x = x + KEY_DIR_31;
								}

								code_8_atr = app.item_col_idx;
							}
							else
							{
								code_8_atr = krhen;
							}

							// Setting bit 15 turns on per-character drawing at the bottom of the
							// loop for the rest of the string.
							put_flg = 32768;
							break;
						
						// Starts centred mode at x 480. With put_flg 0 and lineFlgLoc 1, the
						// drawing test at the bottom of the loop fails, so text is only buffered
						// until a 'C', a newline or the end of the string draws it.
						case 'G':
							x = 480;
							if (app.scr_msg_disp_up_flg == 0 && app.scr_msg_wait == 2)
							{
								x = 480;
							}

							put_flg = 0;
							lineFlgLoc = 1;
							app.cur_center_flg = 1;
							if (put_cnt < 65534)
							{
								app.scr_msg_put_cnt = app.scr_msg_cnt_max;
							}

							break;
						
						// Flushes pending text and then switches the colour index passed to
						// code_string_draw to krhen. Bit 15 is set so drawing continues per
						// character.
						case 'B':
							if (put_cnt != 65534)
							{
								if (put_flg == 0 && put_str.Length > 0)
								{
									code_string_draw(app, put_str, x, y + x_con, code_8_atr, lineFlgLoc, colIdLoc);
									x = x + get_str_width(put_str);
									put_str = string.Empty;
								}
							}

							colIdLoc = krhen;
							put_flg = 32768;
							break;
						
						// %K(n) adds n to scr_hensu[255], clamped to 0 through 9999; for example
						// 9990 plus 20 becomes 9999. A negative n also adds its magnitude to the
						// wide value at 1007, capped at 99999999. mes_medal_flg lets this apply
						// once.
						case 'K':
							str_end_cod_e = menustr[args2];
							
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								args2 = app.str_num_idx - 1;

								if (put_cnt >= 65534)
								{
									if (app.mes_medal_flg == 0)
									{
										app.scr_hensu[255] = (short)(app.scr_hensu[255] + krhen);
										if (app.scr_hensu[255] >= 9999)
										{
											app.scr_hensu[255] = 9999;
										}
										else if (app.scr_hensu[255] < 0)
										{
											app.scr_hensu[255] = 0;
										}

										if (krhen < 0)
										{
											sint_add(app, app.scr_hensu, 1007, krhen * -1);
											if (sint_get(app, app.scr_hensu, 1007) > 99999999)
											{
												sint_set(app, app.scr_hensu, 1007, 99999999);
											}
										}

										app.mes_medal_flg = 1;
									}
								}
							}

							break;
						
						// %h followed by three digits: a slot digit and a two-digit number for
						// bup_set. A slot digit above 3 sets tere_type and subtracts 4, so %h512
						// gives slot 1 and number 12 with tere_type 1.
						case 'h':
							// The face, mouth and tere types are reset even in drawing-only modes,
							// before the mode check.
							app.face_type = app.mouth_type = app.tere_type = 0;
							if (put_cnt >= 65534)
							{
								krhen = int.Parse(menustr.Substring(args2, 1));
								v17 = int.Parse(menustr.Substring(args2 + 1, 2));
								if (krhen > 3)
								{
									app.tere_type = 1;
									krhen = krhen - 4;
								}

								// Slot 3 always calls bup_set. Other slots call it only when the
								// number differs from bupOldNum; otherwise they just set bits in
								// cptDrw.
								if (krhen == 3 || app.bupOldNum[krhen] != v17)
								{
									bup_set(app, v17, krhen);
								}
								else
								{
									app.cptDrw |= 513;
								}
							}

							// Together with the loop increment, this consumes the three digits.
							args2 += 2;
							break;

						////		キャラの変更	
						case 'l':
							if (put_cnt >= 65534)
							{
								app.face_type = app.mouth_type = app.tere_type = 0;
								krhen = int.Parse(menustr.Substring(args2, 1));
								v17 = int.Parse(menustr.Substring(args2 + 1, 2));
								app.face_type = (sbyte)int.Parse(menustr.Substring(args2 + 3, 2));
								app.mouth_type = (sbyte)int.Parse(menustr.Substring(args2 + 5, 2));
								if (krhen > 3)
								{
									app.tere_type = 1;
									krhen = krhen - 4;
								}

								if (krhen == 3 || app.bupOldNum[krhen] != v17)
								{
									bup_set(app, v17, krhen);
								}
								else
								{
									app.cptDrw |= 513;
								}
							}

							args2 += 6;
							break;
						
						// Effect command, either %E(a,b,c,d,e) or nine fixed digits. The arguments
						// go to efe_set only while no effect is drawing, that is while
						// efe_draw_flg is 0.
						case 'E':	////		エフェクト
							lavel_set_flg = 1;
							
							str_end_cod_e = menustr[args2];
							
							if (app.efe_draw_flg == 0)
							{
								if (str_end_cod_e == '(')
								{
									app.str_num_idx = args2 + 1;
									v37 = str_num_get(app, menustr, app.str_num_idx, ",)");
									krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
									v38 = str_num_get(app, menustr, app.str_num_idx, ",)");
									v39 = str_num_get(app, menustr, app.str_num_idx, ",)");
									v40 = str_num_get(app, menustr, app.str_num_idx, ",)");
									args2 = app.str_num_idx - 1;
									if (put_cnt >= 65534)
									{
										efe_set(app, v37, krhen, v38, v39, v40);
									}
								}
								else
								{
									if (put_cnt >= 65534)
									{
										// Fixed-width form: one digit then four two-digit fields.
										// %E112233445 calls efe_set(1,12,23,34,45).
										krhen = int.Parse(menustr.Substring(args2, 1));
										efe_set(app, krhen, int.Parse(menustr.Substring(args2 + 1, 2)), int.Parse(menustr.Substring(args2 + 3, 2)), int.Parse(menustr.Substring(args2 + 5, 2)), int.Parse(menustr.Substring(args2 + 7, 2)));
									}

									args2 = (int)(args2 + 8);
								}

								if (put_cnt >= 65534)
								{
									// After a request, efe_draw_next_bg 99 becomes 0 and 9 is
									// replaced by scr_hensu[1090].
									if (app.efe_draw_next_bg == 99)
									{
										app.efe_draw_next_bg = 0;
									}
									else if (app.efe_draw_next_bg == 9)
									{
										app.efe_draw_next_bg = app.scr_hensu[1090];
									}
								}
							}
							else
							{
								// While an effect is already drawing, the command steps it with
								// disp_efe_ctrl until bit 128 of efe_draw_flg appears. If that bit
								// appears and a key wait is pending, the wait becomes 2.
								if (put_cnt >= 65534 && (app.efe_draw_flg & 128) == 0)
								{
									disp_efe_ctrl(app);
									if ((app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait != 0)
									{
										app.efe_draw_key_wait = 2;
									}
								}

								// The arguments are still skipped so that reading carries on after
								// the command.
								if (str_end_cod_e == '(')
								{
									app.str_num_idx = args2 + 1;
									str_num_get(app, menustr, app.str_num_idx, ")");
									args2 = app.str_num_idx - 1;
								}
								else
								{
									args2 = (int)(args2 + 8);
								}
							}

							break;
						
						// %M followed by a digit and two digits requests a sound. Channel 0 is
						// limited to one request per scr_bgm_req_flg and any other channel to one
						// per scr_snd_req_flg.
						case 'M':
							if (put_cnt >= 65534)
							{
								krhen = int.Parse(menustr.Substring(args2, 1));
								v17 = int.Parse(menustr.Substring(args2 + 1, 2));
								if (krhen == 0)
								{
									if (app.scr_bgm_req_flg == 0)
									{
										scr_snd_req(app, krhen, v17);
										app.scr_bgm_req_flg = 1;
									}
								}
								else if (app.scr_snd_req_flg == 0)
								{
									scr_snd_req(app, krhen, v17);
									app.scr_snd_req_flg = 1;
								}
							}

							args2 = (int)(args2 + 2);
							break;
						
						// %N followed by two digits sets the name window code. 99 makes
						// bup_active_num -1, codes below 10 copy into it, and any other code uses
						// KEY_DIR_1. The work is done only when the code changes.
						case 'N':
							if (put_cnt >= 65534)
							{
								krhen = int.Parse(menustr.Substring(args2, 2));
								if (app.name_win_cod != krhen)
								{
									app.name_win_cod = (sbyte)krhen;
									if (app.name_win_cod != 99)
									{
										app.name_win_idx = app.name_win_cod;
										if (app.name_win_cod < 10)
										{
											app.bup_active_num = app.name_win_cod;
										}
										else
										{
											app.bup_active_num = KEY_DIR_1;
										}
									}
									else
									{
										app.bup_active_num = -1;
									}
								}
							}

							args2 = (int)(args2 + 1);
							break;
						
						// Item command %i(category,index[,count]) or %iNN. The item id is
						// item_base_tbl[category] plus index, and the count defaults to 1 when the
						// closing ')' follows the index. The result of item_chk with mode 1 is
						// stored in scr_flg[1].
						case 'i':
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								v40 = str_num_get(app, menustr, app.str_num_idx, ",)");
								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								v17 = 1;
								// str_end_cod is taken here as the delimiter that stopped the
								// previous read, so a ',' means a count follows.
								if (app.str_end_cod != ')')
								{
									v17 = str_num_get(app, menustr, app.str_num_idx, ",)");
								}

								args2 = app.str_num_idx - 1;
								if (put_cnt >= 65534 && (app.item_set_flg & (1 << app.item_set_cnt)) == 0)
								{
									// Remembers the item's icon and its colour index, 10 plus the
									// category, for later 'C7' and 'w' commands.
									app.item_col_idx2 = item_icon_ptn_get(app, item_base_tbl[v40] + krhen);
									app.item_col_idx = 10 + v40;
									app.item_chk_cnt = v17;
									app.scr_flg[1] = (sbyte)item_chk(app, item_base_tbl[v40] + krhen, 1);
									app.item_set_flg |= 1 << (app.item_set_cnt & KEY_DIR_19);
									app.item_set_cnt++;
								}
							}
							else
							{
								// The two-digit form uses the digits directly as the item id. It
								// is once-only per occurrence via item_set_flg.
								if (put_cnt >= 65534 && (app.item_set_flg & (1 << app.item_set_cnt)) == 0)
								{
									krhen = int.Parse(menustr.Substring(args2, 2));
									app.scr_flg[1] = (sbyte)item_chk(app, krhen, 1);
									app.item_set_flg |= 1 << (app.item_set_cnt & KEY_DIR_19);
									app.item_set_cnt++;
								}

								args2++;
							}

							break;
						
						// Same layout as 'i', but it calls item_chk with mode 0 and tracks
						// occurrences in item_clr_flg and item_clr_cnt.
						case 'I':
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								v40 = str_num_get(app, menustr, app.str_num_idx, ",)");
								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								v17 = 1;
								if (app.str_end_cod != ')')
								{
									v17 = str_num_get(app, menustr, app.str_num_idx, ",)");
								}

								args2 = app.str_num_idx - 1;
								if (put_cnt >= 65534 && (app.item_clr_flg & (1 << app.item_clr_cnt)) == 0)
								{
									app.item_col_idx2 = item_icon_ptn_get(app, item_base_tbl[v40] + krhen);
									app.item_col_idx = 10 + v40;
									app.item_chk_cnt = v17;
									app.scr_flg[1] = (sbyte)item_chk(app, item_base_tbl[v40] + krhen, 0);
									app.item_clr_flg |= 1 << (app.item_clr_cnt & KEY_DIR_19);
									app.item_clr_cnt++;
								}
							}
							else
							{
								if (put_cnt >= 65534)
								{
									krhen = int.Parse(menustr.Substring(args2, 2));
									if ((app.item_clr_flg & (1 << app.item_clr_cnt)) == 0)
									{
										app.scr_flg[1] = (sbyte)item_chk(app, krhen, 0);
										app.item_clr_flg |= 1 << (app.item_clr_cnt & KEY_DIR_19);
										app.item_clr_cnt++;
									}
								}

								args2++;
							}

							break;
						
						////	条件文(jmp)
						case 'j':
							app.str_num_idx = args2 + 1;
							app.str_end_cod = '\0';
							// v42 becomes 1 as soon as any condition fails. v17 switches from
							// condition reading (0) to label reading (1).
							v42 = 0;
							v41 = v42;
							v36 = v42;
							v17 = v42;
							if (put_cnt >= 65534 && app.msg_if_jyoken == -1)
							{
								app.msg_if_jmp_cnt = 0;
								while (app.str_end_cod != ')')
								{
									if (v17 == 0)
									{
										// msg_cmd_get fills msg_cmd_str with a command name and
										// msg_num with its numbers, stopping at '&', ':', ',' or
										// ')'.
										msg_cmd_get(app, menustr, app.str_num_idx, "&:,)");
										if (app.msg_num_cnt > 0)
										{
											s_ev_pos_x = app.msg_num[0];
											// FON needs bit 0 of the flag set and FOF needs it
											// clear. FEQ needs equality, FDE needs the flag to be
											// at least the value, and FSE needs it to be at most
											// the value.
											if (app.msg_cmd_str == "FON")
											{
												if ((app.scr_flg[s_ev_pos_x] & 1) == 0)
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "FOF")
											{
												if ((app.scr_flg[s_ev_pos_x] & 1) != 0)
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "FEQ")
											{
												if (app.scr_flg[s_ev_pos_x] != app.msg_num[1])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "FDE")
											{
												if (app.scr_flg[s_ev_pos_x] < app.msg_num[1])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "FSE")
											{
												if (app.scr_flg[s_ev_pos_x] > app.msg_num[1])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "HEQ")
											{
												// The H tests first call hen_calc_chk for the
												// variable. HEQ and HNE compare through
												// hensu_chk_data_get; HDE and HSE compare scr_hensu
												// directly in the same at-least and at-most sense.
												hen_calc_chk(app, s_ev_pos_x);
												if (hensu_chk_data_get(app, s_ev_pos_x, app.msg_num[1]) != app.msg_num[1])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "HNE")
											{
												hen_calc_chk(app, s_ev_pos_x);
												if (hensu_chk_data_get(app, s_ev_pos_x, app.msg_num[1]) == app.msg_num[1])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "HDE")
											{
												hen_calc_chk(app, s_ev_pos_x);
												if (app.scr_hensu[s_ev_pos_x] < app.msg_num[1])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "HSE")
											{
												hen_calc_chk(app, s_ev_pos_x);
												if (app.scr_hensu[s_ev_pos_x] > app.msg_num[1])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "HBIT")
											{
												hen_calc_chk(app, s_ev_pos_x);
												if (sint_bit_get(
													app,
													app.scr_hensu,
													s_ev_pos_x,
													app.msg_num[1],
													app.msg_num[2] + 1) == 0)
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "IEQ")
											{
												// An item's count is read from scr_flg. Ids below
												// 302 map to 590 plus the id and others to 530 plus
												// the id minus 302, so id 10 reads scr_flg[600] and
												// id 305 reads scr_flg[533]. Only the low 8 bits are
												// compared.
												args2 = app.msg_num[0];
												if (item_base_tbl[args2] + app.msg_num[1] < 302)
												{
													v39 = 590 + item_base_tbl[args2] + app.msg_num[1];
												}
												else
												{
													v39 = 530 + item_base_tbl[args2] + app.msg_num[1] - 302;
												}

												if ((app.scr_flg[v39] & 255) != app.msg_num[2])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "IDE")
											{
												args2 = app.msg_num[0];
												if (item_base_tbl[args2] + app.msg_num[1] < 302)
												{
													v39 = 590 + item_base_tbl[args2] + app.msg_num[1];
												}
												else
												{
													v39 = 530 + item_base_tbl[args2] + app.msg_num[1] - 302;
												}

												if ((app.scr_flg[v39] & 255) < app.msg_num[2])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "ISE")
											{
												args2 = app.msg_num[0];
												if (item_base_tbl[args2] + app.msg_num[1] < 302)
												{
													v39 = 590 + item_base_tbl[args2] + app.msg_num[1];
												}
												else
												{
													v39 = 530 + item_base_tbl[args2] + app.msg_num[1] - 302;
												}

												if ((app.scr_flg[v39] & 255) > app.msg_num[2])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "GEQ")
											{
												// G tests compare the wide value stored at scr_hensu
												// 308 with the first number.
												if (sint_get(app, app.scr_hensu, 308) != app.msg_num[0])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "GDE")
											{
												if (sint_get(app, app.scr_hensu, 308) < app.msg_num[0])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "GSE")
											{
												if (sint_get(app, app.scr_hensu, 308) > app.msg_num[0])
												{
													v42 = 1;
												}
											}
											else if (app.msg_cmd_str == "SKLCHK")
											{
												// SKLCHK needs a bit in the KEY_DIR_3-wide block at
												// 602 plus n times KEY_DIR_3.
												if (sint_bit_get(
													app,
													app.scr_hensu,
													602 + app.msg_num[0] * KEY_DIR_3,
													KEY_DIR_3,
													app.msg_num[1] + 1) == 0)
												{
													v42 = 1;
												}
											}

											// A ':' ends the condition list; what follows is read
											// as labels.
											if (app.str_end_cod == ':')
											{
												v17 = 1;
											}
										}
									}
									else
									{
										// Each label entry is either a bare label, which uses the
										// current map from scr_hensu[299], or
										// map,x,y,direction,label. A leading quote marks the entry
										// in msg_if_jmp_lavel_adr. Entries are stored in order at
										// msg_if_jmp_cnt.
										app.msg_if_jmp_lavel_adr[app.msg_if_jmp_cnt] = 0;
										if (menustr[app.str_num_idx] == '\'')
										{
											app.msg_if_jmp_lavel_adr[app.msg_if_jmp_cnt] = 1;
										}

										v36 = app.scr_hensu[299];
										v41 = str_num_get(app, menustr, app.str_num_idx, "#:,)");
										int v53 = -1;
										v37 = v53;
										v38 = v53;
										v40 = v53;
										if (app.str_end_cod == ',')
										{
											v36 = v41;
											v37 = str_num_get(app, menustr, app.str_num_idx, ",)");
											v38 = str_num_get(app, menustr, app.str_num_idx, ",)");
											v40 = str_num_get(app, menustr, app.str_num_idx, ",)");
											v41 = str_num_get(app, menustr, app.str_num_idx, "#:,)");
										}

										app.msg_if_jmp_map[app.msg_if_jmp_cnt] = v36;
										app.msg_if_jmp_lavel[app.msg_if_jmp_cnt] = v41;
										app.msg_if_jmp_x[app.msg_if_jmp_cnt] = v37;
										app.msg_if_jmp_y[app.msg_if_jmp_cnt] = v38;
										app.msg_if_jmp_muki[app.msg_if_jmp_cnt] = v40;
										app.msg_if_jmp_cnt++;
										// A '#' ends one clause. If every condition held and the
										// first label is nonzero, the rest is skipped to ')' and
										// only that label is kept. Otherwise all state is cleared
										// so the next clause is read from its conditions.
										if (app.str_end_cod == '#')
										{
											if (v42 == 0)
											{
												if (app.msg_if_jmp_lavel[v42] != 0)
												{
													str_num_get(app, menustr, app.str_num_idx, ")");
													app.msg_if_jmp_cnt = 1;
												}
												else
												{
													int v54 = 0;
													v41 = v54;
													v36 = v54;
													v42 = v54;
													v17 = v54;
													app.msg_if_jmp_cnt = 0;
												}
											}
											else
											{
												int v55 = 0;
												v41 = v55;
												v36 = v55;
												v42 = v55;
												v17 = v55;
												app.msg_if_jmp_cnt = 0;
											}
										}
									}
								}

								// The failure flag picks the label index: 0 when all conditions
								// held, 1 when one failed. For example, %j(FON5:10,20) gives label
								// 10 if flag 5 has bit 0 set and label 20 if not. A missing or
								// zero label clears the list, and no branch is chosen.
								if (v42 < app.msg_if_jmp_cnt)
								{
									if (app.msg_if_jmp_lavel[v42] != 0)
									{
										app.msg_if_jyoken = v42;
									}
									else
									{
										app.msg_if_jmp_cnt = 0;
									}
								}
							}
							else
							{
								// In drawing modes, or once a branch is chosen, the command is
								// only skipped.
								str_num_get(app, menustr, app.str_num_idx, ")");
							}
							
							args2 = app.str_num_idx - 1;
							break;
						
						// Unconditional jump %J or %R, with either a bare label or
						// map,x,y,direction,label. The map defaults to scr_hensu[299] and x, y and
						// direction to -1.
						case 'J':
						case 'R':
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								s_eln = 0;
								app.str_num_idx = args2 + 1;
								v17 = app.scr_hensu[299];
								
								if (menustr[app.str_num_idx] == '\'')
								{
									s_eln = 1;
								}

								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								int v56 = -1;
								v38 = v56;
								v39 = v56;
								v40 = v56;
								if (app.str_end_cod == ',')
								{
									v17 = krhen;
									v38 = str_num_get(app, menustr, app.str_num_idx, ",)");
									v39 = str_num_get(app, menustr, app.str_num_idx, ",)");
									v40 = str_num_get(app, menustr, app.str_num_idx, ",)");
									krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								}

								args2 = app.str_num_idx - 1;
								// Only the first jump in a pass takes effect. msg_jmp_flg records
								// its kind: 3 for a quoted label, 2 for 'R' and 1 for 'J'.
								if (put_cnt >= 65534 && app.msg_jmp_flg == 0)
								{
									if (s_eln != 0)
									{
										app.msg_jmp_flg = 3;
									}
									else if (buff == 'R')
									{
										app.msg_jmp_flg = 2;
									}
									else
									{
										app.msg_jmp_flg = 1;
									}

									app.msg_jmp_lavel = krhen;
									app.msg_jmp_map = v17;
									app.msg_jmp_x = v38;
									app.msg_jmp_y = v39;
									app.msg_jmp_muki = v40;
								}
							}

							break;
						
						// Named system commands %c(NAME,n,...). Each entry is read with
						// msg_cmd_get, and the loop runs to ')' in every mode so the text is
						// always skipped correctly. The commands themselves run only in command
						// modes and only when they have at least one number.
						case 'c':
							app.str_num_idx = args2 + 1;
							app.str_end_cod = '\0';
							while (app.str_end_cod != ')')
							{
								msg_cmd_get(app, menustr, app.str_num_idx, ",)");
								if (put_cnt >= 65534 && app.msg_num_cnt > 0)
								{
									s_chk_pos_x = app.msg_num[0];
									// YAD recomputes the entries for party members listed in
									// scr_hensu[269] to [274]; negative slots are empty. Entry 394
									// plus the member becomes the sum of entries 402, 546 and 722,
									// and entry 410 plus the member the sum of 418, 554 and 730.
									// It runs once per scr_yad_flg.
									if (app.msg_cmd_str == "YAD")
									{
										if (app.scr_yad_flg == 0)
										{
											// With one number every party member is updated. With
											// more, only members whose id matches one of
											// msg_num[1] and onward are updated.
											if (app.msg_num_cnt == 1)
											{
												args2 = 0;
												while (args2 < 6)
												{
													v39 = app.scr_hensu[269 + args2];
													if (v39 >= 0)
													{
														app.scr_hensu[394 + v39] = (short)(app.scr_hensu[402 + v39] + app.scr_hensu[546 + v39] + app.scr_hensu[722 + v39]);
														app.scr_hensu[410 + v39] = (short)(app.scr_hensu[418 + v39] + app.scr_hensu[554 + v39] + app.scr_hensu[730 + v39]);
														app.scr_hensu[864 + v39] &= (sbyte)(stat_mask = 32768);
													}

													args2++;
												}
											}
											else
											{
												for (v38 = 1; v38 < app.msg_num_cnt; v38++)
												{
													args2 = 0;
													while (args2 < 6)
													{
														v39 = app.scr_hensu[269 + args2];
														if (v39 >= 0 && v39 == app.msg_num[v38])
														{
															app.scr_hensu[394 + v39] = (short)(app.scr_hensu[402 + v39] + app.scr_hensu[546 + v39] + app.scr_hensu[722 + v39]);
															app.scr_hensu[410 + v39] = (short)(app.scr_hensu[418 + v39] + app.scr_hensu[554 + v39] + app.scr_hensu[730 + v39]);
															app.scr_hensu[864 + v39] &= (sbyte)(stat_mask = 32768);
														}

														args2++;
													}
												}
											}

											app.scr_yad_flg = 1;
										}
									}
									else if (app.msg_cmd_str == "COF")
									{
										// COF removes the member from the party list: the later
										// slots shift down one and the last slot becomes -1.
										for (args2 = 0; args2 < 6; args2++)
										{
											if (app.scr_hensu[269 + args2] == s_chk_pos_x)
											{
												break;
											}
										}

										if (args2 < 6)
										{
											for (v39 = args2; v39 < 5; v39++)
											{
												app.scr_hensu[269 + v39] = app.scr_hensu[269 + v39 + 1];
											}

											app.scr_hensu[269 + v39] = -1;
											v39 = 0;
											// The leading members, up to four, are counted while
											// checking how many have entry 394 at or below 0. If
											// all of them do, the first member's entry is set to
											// 1. For example, party [3,5] with both at 0 sets
											// scr_hensu[397] to 1.
											for (args2 = 0; args2 < 4; args2++)
											{
												if (app.scr_hensu[269 + args2] < 0)
												{
													break;
												}

												if (app.scr_hensu[394 + app.scr_hensu[269 + args2]] <= 0)
												{
													v39++;
												}
											}

											if (args2 == v39)
											{
												app.scr_hensu[394 + app.scr_hensu[269 + 0]] = 1;
											}
										}
									}
									else if (app.msg_cmd_str == "CON")
									{
										// CON looks for the id or the first empty slot. If the id
										// is already present, args2 is forced to 6 so nothing is
										// added.
										for (args2 = 0; args2 < 6; args2++)
										{
											if (app.scr_hensu[269 + args2] == s_chk_pos_x)
											{
												args2 = 6;
												break;
											}
											else if (app.scr_hensu[269 + args2] < 0)
											{
												break;
											}
										}

										if (args2 < 6)
										{
											// After adding, each of the three per-character
											// entries at 514, 522 and 530 that holds an item id is
											// checked with get_have_item_num, and item_chk with
											// mode 0 runs when the result is above 99.
											int[] rac_hpos = new int[] { 514, 522, 530 };
											app.scr_hensu[269 + args2] = (short)s_chk_pos_x;
											for (args2 = 0; args2 < 3; args2++)
											{
												if (app.scr_hensu[rac_hpos[args2] + s_chk_pos_x] >= 0)
												{
													if (get_have_item_num(
														app,
														app.scr_hensu[rac_hpos[args2] + s_chk_pos_x],
														0) > 99)
													{
														item_chk(app, app.scr_hensu[rac_hpos[args2] + s_chk_pos_x], 0);
													}
												}
											}
										}
									}
									else if (app.msg_cmd_str == "PSAV")
									{
										// PSAV 0 copies the six party slots and each member's
										// entry 538 into scr_flg, and scr_hensu[1000] into 1073.
										// PSAV 1 copies them back.
										if (app.msg_num[0] == 0)
										{
											for (args2 = 0; args2 < 6; args2++)
											{
												app.scr_flg[KEY_DIR_29 + args2] = (sbyte)app.scr_hensu[269 + args2];
												if (app.scr_hensu[269 + args2] >= 0)
												{
													app.scr_flg[KEY_DIR_ASTER + args2] = (sbyte)app.scr_hensu[538 + app.scr_hensu[269 + args2]];
												}
											}

											app.scr_hensu[1073] = app.scr_hensu[1000];
										}
										else if (app.msg_num[0] == 1)
										{
											for (args2 = 0; args2 < 6; args2++)
											{
												app.scr_hensu[269 + args2] = app.scr_flg[KEY_DIR_29 + args2];
												if (app.scr_hensu[269 + args2] >= 0)
												{
													app.scr_hensu[538 + app.scr_hensu[269 + args2]] = app.scr_flg[KEY_DIR_ASTER + args2];
												}
											}

											app.scr_hensu[1000] = app.scr_hensu[1073];
										}
									}
									else if (app.msg_cmd_str == "CSET")
									{
										// CSET sets player image pattern 1 from the given
										// character id when it is below 8, or from the party
										// leader otherwise.
										if (app.msg_num[0] < 8)
										{
											app.image_ptn[1] = get_ply_ptn(app, app.msg_num[0]);
										}
										else
										{
											app.image_ptn[1] = get_ply_ptn(app, app.scr_hensu[269]);
										}
									}
									else if (app.msg_cmd_str == "VLOCK")
									{
										// VLOCK acts only when scr_flg[KEY_DIR_1] differs from the
										// argument. It then toggles the flag, and when turning it
										// on it snaps the view and its target to the current
										// scroll position.
										if (app.scr_flg[KEY_DIR_1] != (sbyte)s_chk_pos_x)
										{
											if (app.scr_flg[KEY_DIR_1] == 0)
											{
												app.scr_flg[KEY_DIR_1] = 1;
												app.view_x = (app.view_object_x = app.scr_x);
												app.view_y = (app.view_object_y = app.scr_y);
											}
											else
											{
												app.scr_flg[KEY_DIR_1] = 0;
											}
										}
									}
									else if (app.msg_cmd_str == "VCHAR")
									{
										// VCHAR points view slot v45 (default 0) at a character.
										// It computes the scroll for that character's position and
										// stores it in the v2 arrays, then sets the scroll limits.
										// Nothing happens if the slot already follows that
										// character.
										v45 = 0;
										if (app.msg_num_cnt >= 2)
										{
											v45 = app.msg_num[1];
										}

										if (app.scr_hensu[291 + v45] != (short)app.msg_num[0])
										{
											int bd = app.msg_num[0];
											map_stop_set(app, app.gchr_x[bd], app.gchr_y[bd]);
											scroll_base_pos_get(app, app.gchr_x[bd], app.gchr_y[bd]);
											app.v2_scr_x[v45] = app.scr_x;
											app.v2_scr_y[v45] = app.scr_y;
											app.v2_mini_scr_x[v45] = app.mini_scr_x;
											app.v2_mini_scr_y[v45] = app.mini_scr_y;
											app.scr_hensu[291 + v45] = (short)bd;
											v2_scr_stop_set(app, 0, app.scr_min_x, app.scr_min_y, app.scr_max_x, app.scr_max_y);
										}
									}
									else if (app.msg_cmd_str == "LSET")
									{
										// LSET changes entry 738 of character msg_num[0]. The new
										// value becomes -1, meaning no change, whenever it would
										// not be greater than, or in modes 1 and 2 at least equal
										// to, the current one.
										if (app.msg_num[0] < 8)
										{
											args2 = app.msg_num[2];
											if (app.msg_num[1] == 0)
											{
												// Mode 0 takes the highest value among party
												// members. Only if that exceeds the character's own
												// value is the offset added and the result capped at
												// 98. For example, own 10 and party best 15 with
												// offset -2 gives 13.
												v39 = app.scr_hensu[738 + app.msg_num[0]];
												for (v38 = 0; v38 < 6; v38++)
												{
													if (app.scr_hensu[269 + v38] >= 0)
													{
														if (v39 < app.scr_hensu[738 + app.scr_hensu[269 + v38]])
														{
															v39 = app.scr_hensu[738 + app.scr_hensu[269 + v38]];
														}
													}
												}

												if (v39 > app.scr_hensu[738 + app.msg_num[0]])
												{
													v39 = v39 + args2;
													if (v39 <= app.scr_hensu[738 + app.msg_num[0]])
													{
														v39 = -1;
													}
													else if (v39 >= 98)
													{
														v39 = 98;
													}

													args2 = v39;
												}
												else
												{
													args2 = -1;
												}
											}
											else if (app.msg_num[1] == 1)
											{
												// Mode 1 copies the value of the character given in
												// msg_num[2].
												args2 = app.scr_hensu[738 + args2];
												if (args2 < app.scr_hensu[738 + app.msg_num[0]])
												{
													args2 = -1;
												}
											}
											else
											{
												// Any other mode uses msg_num[2] minus 1 directly;
												// for example 12 sets 11 when the current value is
												// 10.
												args2 = args2 - 1;
												if (args2 < app.scr_hensu[738 + app.msg_num[0]])
												{
													args2 = -1;
												}
											}

											if (args2 >= 0)
											{
												app.scr_hensu[738 + app.msg_num[0]] = (short)args2;
												lvup_dat_set(app, app.msg_num[0], 2);
												// The party slot of the character is passed to
												// magic_master_chk. It is 6 when the character is
												// not in the party.
												for (args2 = 0; args2 < 6; args2++)
												{
													if (app.scr_hensu[269 + args2] == app.msg_num[0])
													{
														break;
													}
												}

												magic_master_chk(app, args2, 0);
											}
										}
									}
									else if (app.msg_cmd_str == "YDPLT")
									{
										app.yad_plate_flg = (sbyte)app.msg_num[0];
									}
									else if (app.msg_cmd_str == "MWIN")
									{
										if (app.scr_msg_disp_up_flg != app.msg_num[0])
										{
											app.scr_msg_disp_up_flg = (sbyte)app.msg_num[0];
										}
									}
									else if (app.msg_cmd_str == "MBIT")
									{
										// MBIT sets one bit in the 3-wide block at 312, chosen by
										// the argument.
										sint_bit_set(
											app,
											app.scr_hensu,
											312,
											3,
											0 + app.msg_num[0],
											1);
									}
									else if (app.msg_cmd_str == "CLRSAV")
									{
										// CLRSAV copies all 2000 flags and variables into the mem
										// arrays, then overrides selected entries there. It runs
										// once per mes_clear_save_flg.
										if (app.mes_clear_save_flg == 0)
										{
											for (args2 = 0; args2 < 2000; args2++)
											{
												app.mem_flg[args2] = app.scr_flg[args2];
											}

											for (args2 = 0; args2 < 2000; args2++)
											{
												app.mem_hensu[args2] = app.scr_hensu[args2];
											}

											// The first four characters' derived entries 394 and
											// 410 are rebuilt in the copy from their three parts,
											// as YAD does for the live values.
											for (args2 = 0; args2 < 4; args2++)
											{
												app.mem_hensu[394 + args2] = (short)(app.mem_hensu[402 + args2] + app.mem_hensu[546 + args2] + app.mem_hensu[722 + args2]);
												app.mem_hensu[410 + args2] = (short)(app.mem_hensu[418 + args2] + app.mem_hensu[554 + args2] + app.mem_hensu[730 + args2]);
												app.mem_hensu[864 + args2] &= (sbyte)(stat_mask = 32768);
											}

											app.mem_hensu[3] = (app.mem_hensu[0] = (app.mem_hensu[2] = 0));
											app.mem_flg[KEY_DIR_24] = 0;
											app.mem_hensu[10] = (app.mem_hensu[11] = 200);
											app.mem_hensu[7] = 1;
											app.mem_hensu[294] = 6000;
											app.mem_hensu[295] = 3780;
											app.mem_hensu[1110] = 1;
											app.mem_hensu[90] = 1;
											app.mes_clear_save_flg = 1;
										}
									}
									else if (app.msg_cmd_str == "TKSAV")
									{
										// TKSAV makes the same copy as CLRSAV without rebuilding
										// those entries, and writes different values into entries
										// 294, 295 and 1110. It shares mes_clear_save_flg with
										// CLRSAV, so only one of them applies per pass.
										if (app.mes_clear_save_flg == 0)
										{
											for (args2 = 0; args2 < 2000; args2++)
											{
												app.mem_flg[args2] = app.scr_flg[args2];
											}

											for (args2 = 0; args2 < 2000; args2++)
											{
												app.mem_hensu[args2] = app.scr_hensu[args2];
											}

											app.mem_hensu[3] = (app.mem_hensu[0] = (app.mem_hensu[2] = 0));
											app.mem_flg[KEY_DIR_24] = 0;
											app.mem_hensu[10] = (app.mem_hensu[11] = 200);
											app.mem_hensu[7] = 1;
											app.mem_hensu[294] = 1620;
											app.mem_hensu[295] = 1380;
											app.mem_hensu[1110] = 0;
											app.mes_clear_save_flg = 1;
										}
									}
									else if (app.msg_cmd_str == "SKLSET")
									{
										// SKLSET sets the same skill bit that the SKLCHK condition
										// tests, but only if it is still clear.
										if (sint_bit_get(
											app,
											app.scr_hensu,
											602 + app.msg_num[0] * KEY_DIR_3,
											KEY_DIR_3,
											app.msg_num[1] + 1) == 0)
										{
											sint_bit_set(
												app,
												app.scr_hensu,
												602 + app.msg_num[0] * KEY_DIR_3,
												KEY_DIR_3,
												app.msg_num[1] + 1,
												1);
										}
									}
									else if (app.msg_cmd_str == "EQU_SET")
									{
										// EQU_SET calls item_soubi for character msg_num[0] (below
										// 8). Type 1, 2, 3 or 8 picks slot 0 to 3, with type 8
										// using the base table entry of type 3. A value of 9999 is
										// passed as is with -1 for the item; any other value
										// becomes item_base_tbl plus the value.
										args2 = app.msg_num[0];
										if (args2 < 8)
										{
											int[] r_cbpMc = new int[] { 0, 70, 190, 250 };
											int adnp = app.msg_num[2];
											int item_type = app.msg_num[1];
											int bel = -1;

											if (item_type == 1)
											{
												bel = 0;
											}
											else if (item_type == 2)
											{
												bel = 1;
											}
											else if (item_type == 3)
											{
												bel = 2;
											}
											else if (item_type == 8)
											{
												bel = 3;
												item_type = 3;
											}

											if (bel != -1)
											{
												if (adnp != 9999)
												{
													adnp = item_base_tbl[item_type] + app.msg_num[2];
													item_soubi(app, bel, -1, args2, adnp, 0);
												}
												else
												{
													item_soubi(app, bel, adnp, args2, -1, 0);
												}
											}
										}
									}
									else if (app.msg_cmd_str == "MSG_UP")
									{
										app.scr_msg_up_flg = 1;
									}
									else if (app.msg_cmd_str == "HALF")
									{
										// HALF updates when the mode differs, or when the mode is
										// 1 or more and the wide value at 262 differs from the
										// argument. && binds before ||, so the second test applies
										// only in that case.
										if (app.scr_flg[KEY_DIR_MAX] != app.msg_num[0]
											|| app.msg_num[0] >= 1
											&& sint_cmp(
												app,
												app.scr_hensu,
												262,
												app.msg_num[1]) != 0)
										{
											app.scr_flg[KEY_DIR_MAX] = (sbyte)app.msg_num[0];
											if (app.scr_flg[KEY_DIR_MAX] != 0)
											{
												sint_set(app, app.scr_hensu, 262, app.msg_num[1]);
											}
										}
									}
									else if (app.msg_cmd_str == "WIN_PUT")
									{
										if (app.scr_msg_win_put_flg != app.msg_num[0])
										{
											app.scr_msg_win_put_flg = (sbyte)app.msg_num[0];
										}
									}
									else if (app.msg_cmd_str == "SH_MSG")
									{
										// SH_MSG: when the flag turns on, not_flip_cnt is set to
										// 2. While it stays on, every pass marks the message as
										// fully shown.
										if (app.scr_msg_shop_msg_flg != (sbyte)app.msg_num[0])
										{
											app.scr_msg_shop_msg_flg = (sbyte)app.msg_num[0];
											if (app.scr_msg_shop_msg_flg != 0)
											{
												shared_data.not_flip_cnt = 2;
											}
										}

										if (app.scr_msg_shop_msg_flg != 0)
										{
											app.scr_msg_put_cnt = app.scr_msg_cnt_max;
										}
									}
									else if (app.msg_cmd_str == "ENC_LOK")
									{
										if (app.scr_hensu[1088] != app.msg_num[0])
										{
											app.scr_hensu[1088] = (short)app.msg_num[0];
										}
									}
									else if (app.msg_cmd_str == "TRE_LOK")
									{
										if (app.scr_hensu[1089] != app.msg_num[0])
										{
											app.scr_hensu[1089] = (short)app.msg_num[0];
										}
									}
									else if (app.msg_cmd_str == "ESCNUM")
									{
										if (app.scr_hensu[268] != app.msg_num[0])
										{
											app.scr_hensu[268] = (short)app.msg_num[0];
										}
									}
									else if (app.msg_cmd_str == "B_OFF")
									{
										// B_OFF runs only while scr_flg[KEY_DIR_25] is set. It
										// clears that flag, stores the player position in
										// scr_hensu 95 and 96, and refreshes the player image from
										// the party leader.
										if (app.scr_flg[KEY_DIR_25] != 0)
										{
											app.scr_flg[KEY_DIR_25] = 0;
											app.scr_flg[65] = 1;
											app.scr_hensu[95] = app.gchr_x[app.plyIdx];
											app.scr_hensu[96] = app.gchr_y[app.plyIdx];
											app.scr_flg[KEY_DIR_19] = 2;
											app.image_ptn[1] = get_ply_ptn(app, app.scr_hensu[269]);
											app.chrMakChk = true;
										}
									}
									else if (app.msg_cmd_str == "FUKI")
									{
										// FUKI is once-only per occurrence through mes_fuki_bit.
										// Characters with index 115 or above are not written, but
										// the occurrence is still marked done.
										if ((app.mes_fuki_bit & (1 << app.mes_fuki_cnt)) == 0)
										{
											args2 = app.msg_num[0];
											if (args2 < 115)
											{
												app.gchr_fuk[args2] = (sbyte)app.msg_num[1];
												app.gchr_fuk_mode[args2] = (sbyte)app.msg_num[2];
												app.gchr_fuk_move_cnt[args2] = KEY_DIR_0;
											}

											app.mes_fuki_bit |= 1 << (app.mes_fuki_cnt & KEY_DIR_19);
											app.mes_fuki_cnt++;
										}
									}
									else if (app.msg_cmd_str == "MCKL")
									{
										// MCKL stops a character's scripted movement if it has
										// one. It clears move_aft_eve if it pointed at that
										// character, snaps its target position to its current one
										// and resets any height.
										if (app.move_chr_cnt > 0
											&& move_chr_chk(
												app,
												app.msg_num[0]) != -1)
										{
											if (app.move_aft_eve == app.msg_num[0])
											{
												app.move_aft_eve = -1;
											}

											move_chr_kill(app, app.msg_num[0]);
											if (app.gchr_object_x[app.msg_num[0]] != app.gchr_x[app.msg_num[0]])
											{
												app.gchr_object_x[app.msg_num[0]] = app.gchr_x[app.msg_num[0]];
											}

											if (app.gchr_object_y[app.msg_num[0]] != app.gchr_y[app.msg_num[0]])
											{
												app.gchr_object_y[app.msg_num[0]] = app.gchr_y[app.msg_num[0]];
											}

											if (app.gchr_old_z[app.msg_num[0]] != 0)
											{
												app.gchr_old_z[app.msg_num[0]] = 0;
												app.gchr_z[app.msg_num[0]] = 0;
												app.gchr_object_z[app.msg_num[0]] = app.gchr_make_z[app.msg_num[0]];
											}
										}
									}
									else if (app.msg_cmd_str == "MYCS")
									{
										// MYCS adds the character to mov_yuka control only when it
										// is not already there; MYCC removes it only when it is.
										if (mov_yuka_ctrl_idx_get(app, app.msg_num[0]) == -1)
										{
											mov_yuka_ctrl_chr_set(app, app.msg_num[0]);
										}
									}
									else if (app.msg_cmd_str == "MYCC")
									{
										if (mov_yuka_ctrl_idx_get(app, app.msg_num[0]) != -1)
										{
											mov_yuka_ctrl_chr_clr(
												app,
												app.msg_num[0]);
										}
									}
									else if (app.msg_cmd_str == "MSG_F_POS")
									{
										// MSG_F_POS: a value above 240 cancels the balloon
										// position, and any other value is stored as its x.
										if (app.msg_num[0] > 240)
										{
											app.scr_msg_fuki_cancel_flg = 1;
										}
										else
										{
											app.scr_msg_fuki_cancel_flg = 0;
											app.scr_msg_fuki_pos_x = (short)app.msg_num[0];
										}
									}
									else if (app.msg_cmd_str == "PTRST")
									{
										// PTRST copies the pattern counter of the second character
										// into the first.
										app.gchr_ptn_cnt[app.msg_num[0]] = app.gchr_ptn_cnt[app.msg_num[1]];
									}
									else if (app.msg_cmd_str == "ICH")
									{
										args2 = app.msg_num[0];
										int w2 = app.msg_num[1];
										if (app.gchr_image_num[args2] != w2)
										{
											app.gchr_image_num[args2] = (sbyte)w2;
										}
									}
									else if (app.msg_cmd_str == "KP_ADD")
									{
										// KP_ADD adds to the wide value at kakin_hensu 0, capped
										// at 99999, and marks it for saving, once per
										// mes_kakin_point_flg.
										if (app.mes_kakin_point_flg == 0)
										{
											sint_add(
												app,
												app.kakin_hensu,
												0,
												app.msg_num[0]);
											if (sint_get(app, app.kakin_hensu, 0) >= 99999)
											{
												sint_set(
													app,
													app.kakin_hensu,
													0,
													99999);
											}

											app.kakin_save_flg = 1;
											app.mes_kakin_point_flg = 1;
										}
									}
								}
							}

							// msg_cmd_get has advanced the shared cursor past ')', and args2 is
							// resynced from it after the scratch use above.
							args2 = app.str_num_idx - 1;
							break;
						
						// %V followed by two digits starts a vibration once per mes_vib_flg. The
						// digits are skipped in every mode.
						case 'V':
							if (put_cnt >= 65534)
							{
								krhen = int.Parse(menustr.Substring(args2, 2));
								if (app.mes_vib_flg == 0)
								{
									vib_time_set(app, krhen);
									app.mes_vib_flg = 1;
								}
							}

							args2++;
							break;
						
						// %X followed by a digit, with optional (a,b). Digit 0 sets up two views
						// following characters a and b (defaults 0 and 1); any other digit sets up
						// one view following a (default 0). Setup happens only when the current
						// view mode or characters differ.
						case 'X':
							krhen = int.Parse(menustr.Substring(args2, 1));
							str_end_cod_e = menustr[args2 + 1];
							if (krhen == 0)
							{
								int[] scr_chr_tbl = new int[2];
								scr_chr_tbl[0] = 0;
								scr_chr_tbl[1] = 1;
								if (str_end_cod_e == '(')
								{
									app.str_num_idx = args2 + 2;
									scr_chr_tbl[0] = str_num_get(app, menustr, app.str_num_idx, ",)");
									scr_chr_tbl[1] = str_num_get(app, menustr, app.str_num_idx, ",)");
									args2 = (int)(app.str_num_idx - 1);
								}

								if (app.scr_hensu[290] == 0 || app.scr_hensu[291] != scr_chr_tbl[0] || app.scr_hensu[292] != scr_chr_tbl[1])
								{
									v2_scr_cnt_set(app, 1);
									// Each half view is half the screen width in 60-pixel tiles,
									// rounded up. A screen width of 960 gives (1019/60 + 1)/2 = 8
									// tiles, and a height of 540 gives 599/60 = 9 tiles. The
									// second view starts at offset 140.
									v2_scr_data_set(
										app,
										0,
										scr_chr_tbl[0],
										0,
										0,
										(short)((screen_width + 59) / 60 + 1) / 2,
										(short)((screen_height + 59) / 60));
									v2_scr_data_set(
										app,
										1,
										scr_chr_tbl[1],
										140,
										0,
										(short)((screen_width + 59) / 60 + 1) / 2,
										(short)((screen_height + 59) / 60));
									char_view_change(app, scr_chr_tbl[0]);
									char_view_change(app, scr_chr_tbl[1]);
									app.scr_flg[KEY_DIR_1] = 0;
									app.map_rewrite_flg = 1;
								}
							}
							else
							{
								int scr_chr = 0;
								if (str_end_cod_e == '(')
								{
									app.str_num_idx = args2 + 2;
									scr_chr = str_num_get(app, menustr, app.str_num_idx, ",)");
									args2 = (int)(app.str_num_idx - 1);
								}

								if (app.scr_hensu[290] != 0 || app.scr_hensu[291] != scr_chr)
								{
									v2_scr_cnt_set(app, 0);
									// A single view spans the full tile width, 16 for a width of
									// 960.
									v2_scr_data_set(
										app,
										0,
										scr_chr,
										0,
										0,
										(short)((screen_width + 59) / 60),
										(short)((screen_height + 59) / 60));
									char_view_change(app, scr_chr);
									app.map_rewrite_flg = 1;
								}
							}

							break;
						
						// %e(id,x,y,d,lock) requests a screen effect. An x or y of -1 falls back
						// to scr_hensu[265] or [266].
						case 'e':	////		全画面エフェクト
							lavel_set_flg = 1;
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								v17 = str_num_get(app, menustr, app.str_num_idx, ",)");
								v37 = str_num_get(app, menustr, app.str_num_idx, ",)");
								v39 = str_num_get(app, menustr, app.str_num_idx, ",)");
								v40 = str_num_get(app, menustr, app.str_num_idx, ",)");
								v41 = str_num_get(app, menustr, app.str_num_idx, ",)");
								args2 = app.str_num_idx - 1;
								if (v37 == -1)
								{
									v37 = app.scr_hensu[265];
								}

								if (v39 == -1)
								{
									v39 = app.scr_hensu[266];
								}

								// Once-only per occurrence through tefe_set_flg and tefe_set_cnt.
								if (put_cnt >= 65534 && (app.tefe_set_flg & (1 << app.tefe_set_cnt)) == 0)
								{
									// An id of 9999 kills the effect held in lock slot lock-1.
									// Otherwise effect id is requested at (x, y) and a lock
									// above 0 records its slot in that lock slot.
									if (v17 == 9999)
									{
										if (app.tefe_lock_tbl[v41 - 1] >= 0)
										{
											efe_kill(app.tefe_lock_tbl[v41 - 1]);
											shared_data.back_shake = 0;
											app.tefe_lock_tbl[v41 - 1] = -1;
											app.tefe_lock_cnt--;
										}
									}
									else
									{
										app.battle_efe_idx = (short)effect_request(v17, v37, v39, 0, 0, 0, 1, Vector3.zero, Vector3.zero);
										if (v41 > 0)
										{
											app.tefe_lock_tbl[v41 - 1] = app.battle_efe_idx;
											app.tefe_lock_cnt++;
										}
									}

									app.tefe_set_flg |= 1 << (app.tefe_set_cnt & KEY_DIR_19);
									app.tefe_set_cnt++;
								}
							}

							break;
						
						// Warp %t(...). It defaults to map 207 and the player's tile and facing. X
						// and Y give tile coordinates, and R, U, L and D set facing 0 to 3 and
						// consume the following delimiter.
						case 't':
							app.str_num_idx = args2 + 1;
							v37 = 207;
							s_ev_map = app.gchr_x[app.plyIdx] / 60;
							s_ev_pos_x = app.gchr_y[app.plyIdx] / 60;
							s_ev_pos_y = app.gchr_muki[app.plyIdx];
							v38 = 0;
							v40 = (v41 = -1);
							v42 = 3;
							app.str_end_cod = '\0';
							while (app.str_end_cod != ')')
							{
								app.str_end_cod = menustr[app.str_num_idx];
								app.str_num_idx++;
								switch (app.str_end_cod)
								{
									// A '0' followed by 'x' sets the map from str_num_get, which
									// reads from the '0' itself. A '0' followed by anything else
									// is read and discarded.
									case '0':
										s_etm = menustr[app.str_num_idx];
										v46 = str_num_get(app, menustr, app.str_num_idx - 1, ",)");
										if (s_etm == 'x')
										{
											v37 = v46;
										}
										break;
									
									case 'X':
										s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
										v38 = 1;
										break;
									
									case 'Y':
										s_ev_pos_x = str_num_get(app, menustr, app.str_num_idx, ",)");
										v38 = 1;
										break;
									
									case 'R':
										s_ev_pos_y = 0;
										app.str_end_cod = menustr[app.str_num_idx];
										app.str_num_idx++;
										v38 = 1;
										break;
									
									case 'U':
										s_ev_pos_y = 1;
										app.str_end_cod = menustr[app.str_num_idx];
										app.str_num_idx++;
										v38 = 1;
										break;
									
									case 'L':
										s_ev_pos_y = 2;
										app.str_end_cod = menustr[app.str_num_idx];
										app.str_num_idx++;
										v38 = 1;
										break;
									
									case 'D':
										s_ev_pos_y = 3;
										app.str_end_cod = menustr[app.str_num_idx];
										app.str_num_idx++;
										v38 = 1;
										break;
								}
							}

							args2 = app.str_num_idx - 1;
							// The warp is requested once per mes_worp_flg. Tile coordinates become
							// pixels at 60 per tile, and worpFlg 2 marks the request.
							if (put_cnt >= 65534 && app.mes_worp_flg == 0)
							{
								app.worpPosX = s_ev_map * 60;
								app.worpPosY = s_ev_pos_x * 60;
								app.worpMuki = (sbyte)s_ev_pos_y;
								app.worpMap = v37;
								app.worpFlg = 2;
								app.mes_worp_flg = 1;
								// When scr_flg[KEY_DIR_ANA_ALL4] is 1, the destination comes from
								// map_escape_tbl indexed by scr_hensu[260] and overrides the
								// parsed one. The flag then becomes 2.
								if (app.scr_flg[KEY_DIR_ANA_ALL4] == 1)
								{
									// A first column of 9999 means the row lists extension
									// entries: column 1 is where they start and column 2 is how
									// many there are. The one whose index plus 1 equals
									// scr_hensu[268] is used.
									if (map_escape_tbl[(int)(app.scr_hensu[260])][0] == 9999)
									{
										s_chk_pos_y = map_escape_tbl[(int)(app.scr_hensu[260])][1];
										v38 = 0;
										while (v38 < map_escape_tbl[(int)(app.scr_hensu[260])][2])
										{
											if (map_escape_ex_idx_tbl[s_chk_pos_y + v38] + 1 == app.scr_hensu[268])
											{
												break;
											}

											v38++;
										}

										if (v38 < map_escape_tbl[(int)(app.scr_hensu[260])][2])
										{
											// The extension entry gives the map, shifted left by
											// 2, and the tile position. A non-negative fourth
											// column replaces scr_hensu[260], and such a value,
											// when nonzero and at most KEY_DIR_0, is also copied
											// to 1114.
											app.worpMap = map_escape_ex_tbl[s_chk_pos_y + v38][0] << 2;
											app.worpPosX = map_escape_ex_tbl[s_chk_pos_y + v38][1] * 60;
											app.worpPosY = map_escape_ex_tbl[s_chk_pos_y + v38][2] * 60;
											if (map_escape_ex_tbl[s_chk_pos_y + v38][3] >= 0)
											{
												app.scr_hensu[260] = map_escape_ex_tbl[s_chk_pos_y + v38][3];
												if (app.scr_hensu[260] <= KEY_DIR_0 && app.scr_hensu[260] != 0)
												{
													app.scr_hensu[1114] = app.scr_hensu[260];
												}
											}
										}
										else
										{
											// With no matching extension entry, the warp keeps the
											// player where they stand on the current map.
											app.worpPosX = app.gchr_x[app.plyIdx];
											app.worpPosY = app.gchr_y[app.plyIdx];
											app.worpMuki = app.gchr_muki[app.plyIdx];
											app.worpMap = app.scr_hensu[299] << 2;
										}
									}
									else
									{
										app.worpMap = map_escape_tbl[(int)(app.scr_hensu[260])][0] << 2;
										app.worpPosX = map_escape_tbl[(int)(app.scr_hensu[260])][1] * 60;
										app.worpPosY = map_escape_tbl[(int)(app.scr_hensu[260])][2] * 60;
										if (map_escape_tbl[(int)(app.scr_hensu[260])][3] >= 0)
										{
											app.scr_hensu[260] = map_escape_tbl[(int)(app.scr_hensu[260])][3];
											if (app.scr_hensu[260] <= KEY_DIR_0 && app.scr_hensu[260] != 0)
											{
												app.scr_hensu[1114] = app.scr_hensu[260];
											}
										}
									}

									app.scr_flg[KEY_DIR_ANA_ALL4] = 2;
								}
								else if (app.scr_flg[62] != 0)
								{
									app.worpPosX = app.scr_hensu[265];
									app.worpPosY = app.scr_hensu[266];
									app.worpMuki = (sbyte)app.scr_hensu[267];
									app.scr_flg[KEY_DIR_ANA_ALL4] = 3;
								}

								// A scr_hensu[275] other than 9999 is passed on to flg_eve_sys_set
								// with every warp.
								if (app.scr_hensu[275] != 9999)
								{
									flg_eve_sys_set(app, app.scr_hensu[275]);
								}
							}
							break;
						
						//// キャラ移動
						case 'm':
							int r_stck = 0;
							int[] r_scrChr = new int[2];
							int adeln = 0;
							int x_conn = 0;
							int s_chk_flg1 = 0;
							int s_chk_flg2 = 0;
							int s_chk_flg3_ = 0;
							
							app.str_num_idx = args2;
							int v60 = 0;
							// Reads the target number up to '('. The 'X', 'Y' and header tests
							// treat 115 and above as non-map targets.
							s_ev_pos_x = str_num_get(app, menustr, app.str_num_idx, "(");
							loop0 = true;
							while (loop0)
							{
								if (s_chk_flg2 == 0)
								{
									// Targets 210 to 223 are battle positions: 210 to 219 go
									// through btl_narabi_idx_get and 220 to 223 index directly.
									// The first waypoint starts at that battle centre with speed
									// 8.
									if (s_ev_pos_x >= 210 && s_ev_pos_x <= 223)
									{
										if (s_ev_pos_x < 220)
										{
											r_stck = btl_narabi_idx_get(
												app,
												s_ev_pos_x - 210);
										}
										else
										{
											r_stck = s_ev_pos_x - 220;
										}

										app.wk_move_pos_x[s_chk_flg2] = shared_data.btl_chr_cen_x[r_stck];
										app.wk_move_pos_y[s_chk_flg2] = shared_data.btl_chr_cen_y[r_stck];
										app.wk_move_spd[s_chk_flg2] = 8;
									}
									else if (s_ev_pos_x == 200 || s_ev_pos_x == 201)
									{
										GameLib bz = app;
										GameLib ca = app;
										short cn = (app.wk_move_pos_x[s_chk_flg2] = (short)app.v2_scr_x[0]);
										int cx = cn;
										ca.view_object_x = cn;
										bz.view_x = cx;
										GameLib cb = app;
										GameLib cc = app;
										short cn_ = (app.wk_move_pos_y[s_chk_flg2] = (short)app.v2_scr_y[0]);
										int cx_ = cn_;
										cc.view_object_y = cn_;
										cb.view_y = cx_;
										app.wk_move_spd[s_chk_flg2] = KEY_DIR_3;
									}
									else
									{
										app.wk_move_pos_x[s_chk_flg2] = app.gchr_x[s_ev_pos_x];
										app.wk_move_pos_y[s_chk_flg2] = app.gchr_y[s_ev_pos_x];
										app.wk_move_spd[s_chk_flg2] = app.gchr_bas_spd[s_ev_pos_x];
									}
								}
								else
								{
									app.wk_move_pos_x[s_chk_flg2] = app.wk_move_pos_x[s_chk_flg2 - 1];
									app.wk_move_pos_y[s_chk_flg2] = app.wk_move_pos_y[s_chk_flg2 - 1];
									app.wk_move_spd[s_chk_flg2] = app.wk_move_spd[s_chk_flg2 - 1];
								}
								// Per-waypoint defaults: facing 127, no wait, jump, flags, alpha
								// change (-1) or pattern (-1), and sound parameter 99.
								app.wk_move_muki[s_chk_flg2] = 127;
								app.wk_move_ang[s_chk_flg2] = 0;
								app.wk_move_wait[s_chk_flg2] = 0;
								app.wk_move_jmp[s_chk_flg2] = 0;
								app.wk_move_flg_set[s_chk_flg2] = (app.wk_move_flg_clr[s_chk_flg2] = 0);
								app.wk_move_pyon_cnt[s_chk_flg2] = 0;
								app.wk_move_pyon_rot[s_chk_flg2] = 0;
								app.wk_move_ang_cnt[s_chk_flg2] = 0;
								app.wk_move_pru_cnt[s_chk_flg2] = 0;
								app.wk_move_efe_para[s_chk_flg2][0] = 0;
								app.wk_move_snd_para[s_chk_flg2][0] = 99;
								app.wk_move_alpha[s_chk_flg2] = -1;
								app.wk_move_alpha_time[s_chk_flg2] = 0;
								
								v37 = 0;
								while (v37 < 1)
								{
									app.wk_move_fset_para[s_chk_flg2][v37][0] = -1;
									app.wk_move_hset_para[s_chk_flg2][v37][0] = -1;
									v37++;
								}
								
								v37 = 0;
								while (v37 < 2)
								{
									r_scrChr[v37] = 0;
									v37++;
								}
								
								v37 = 0;
								while (v37 < 1)
								{
									app.wk_move_cmd_para[s_chk_flg2][v37][0] = 0;
									v37++;
								}

								v39 = 0;
								app.wk_move_ptn_num[s_chk_flg2] = -1;
								// A 'PC' in the previous group adds one more waypoint with
								// position 0,0 and the jump flag. str_end_cod is not reset there,
								// so any parameters after 'PC' in that group are read into this
								// extra waypoint.
								if (s_chk_flg1 != 0)
								{
									s_chk_flg1 = 0;
									app.wk_move_pos_x[s_chk_flg2] = (app.wk_move_pos_y[s_chk_flg2] = 0);
									app.wk_move_jmp[s_chk_flg2] = 1;
								}
								else
								{
									app.str_end_cod = '\0';
								}

								while (app.str_end_cod != ')')
								{
									str_end_cod_e = menustr[app.str_num_idx];
									app.str_num_idx++;
									switch (str_end_cod_e)
									{
										// V followed by a direction and n places the waypoint n
										// tiles past a screen edge. R and D are measured from the
										// far edge (scroll plus the displayed size), U and L from
										// one tile before the near edge.
										case 'V':
											str_end_cod_e = menustr[app.str_num_idx];
											app.str_num_idx++;
											x_conn = str_num_get(app, menustr, app.str_num_idx, ",)");
											switch (str_end_cod_e)
											{
												case 'R':
													app.wk_move_pos_x[s_chk_flg2] = (short)(app.scr_x + app.scr_put_dot_size_x);
													app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] + x_conn * 60);
													// The value str_num_get leaves in str_num_dec, times
													// 60 and divided by str_num_car, is added on top of
													// the whole tiles. The same scaling appears wherever
													// tiles are read below.
													app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] + app.str_num_dec * 60 / app.str_num_car);
													break;
												
												case 'U':
													app.wk_move_pos_y[s_chk_flg2] = (short)(app.scr_y - 60);
													app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] - x_conn * 60);
													app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] - app.str_num_dec * 60 / app.str_num_car);
													break;
												
												case 'L':
													app.wk_move_pos_x[s_chk_flg2] = (short)(app.scr_x - 60);
													app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] - x_conn * 60);
													app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] - app.str_num_dec * 60 / app.str_num_car);
													break;
												
												case 'D':
													app.wk_move_pos_y[s_chk_flg2] = (short)(app.scr_y + app.scr_put_dot_size_y);
													app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] + x_conn * 60);
													app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] + app.str_num_dec * 60 / app.str_num_car);
													break;
											}

											break;
										
										// G sets the move angle (U 0, R 1, D 2, L 3) with an
										// optional count. Without a count, the delimiter is
										// consumed here.
										case 'G':
											str_end_cod_e = menustr[app.str_num_idx];
											app.str_num_idx++;
											switch (str_end_cod_e)
											{
												case 'R':
													app.wk_move_ang[s_chk_flg2] = 1;
													break;
												
												case 'U':
													app.wk_move_ang[s_chk_flg2] = 0;
													break;
												
												case 'L':
													app.wk_move_ang[s_chk_flg2] = 3;
													break;
												
												case 'D':
													app.wk_move_ang[s_chk_flg2] = 2;
													break;
											}

											if (menustr[app.str_num_idx] != ',' && menustr[app.str_num_idx] != ')')
											{
												app.wk_move_ang_cnt[s_chk_flg2] = (sbyte)str_num_get(app, menustr, app.str_num_idx, ",)");
											}
											else
											{
												app.str_end_cod = menustr[app.str_num_idx];
												app.str_num_idx++;
											}

											break;
										
										// X and Y are tile coordinates for map targets and raw
										// pixels for battle targets. 255 means the player's
										// position, or the battle centre for battle targets.
										case 'X':
											s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
											if (s_ev_pos_x >= 210 && s_ev_pos_x <= 223)
											{
												if (s_ev_map != 255)
												{
													app.wk_move_pos_x[s_chk_flg2] = (short)s_ev_map;
												}
												else
												{
													app.wk_move_pos_x[s_chk_flg2] = shared_data.btl_chr_cen_x[r_stck];
												}
											}
											else if (s_ev_map != 255)
											{
												app.wk_move_pos_x[s_chk_flg2] = (short)(s_ev_map * 60);
												app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] + app.str_num_dec * 60 / app.str_num_car);
											}
											else
											{
												app.wk_move_pos_x[s_chk_flg2] = app.gchr_x[app.plyIdx];
											}

											break;
										
										case 'Y':
											s_ev_pos_y = str_num_get(app, menustr, app.str_num_idx, ",)");
											if (s_ev_pos_x >= 210 && s_ev_pos_x <= 223)
											{
												if (s_ev_pos_y != 255)
												{
													app.wk_move_pos_y[s_chk_flg2] = (short)s_ev_pos_y;
												}
												else
												{
													app.wk_move_pos_y[s_chk_flg2] = shared_data.btl_chr_cen_y[r_stck];
												}
											}
											else if (s_ev_pos_y != 255)
											{
												app.wk_move_pos_y[s_chk_flg2] = (short)(s_ev_pos_y * 60);
												app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] + app.str_num_dec * 60 / app.str_num_car);
											}
											else
											{
												app.wk_move_pos_y[s_chk_flg2] = app.gchr_y[app.plyIdx];
											}

											break;
										
										// S and W set the waypoint's speed and wait directly.
										case 'S':
											app.wk_move_spd[s_chk_flg2] = (short)str_num_get(app, menustr, app.str_num_idx, ",)");
											break;
										
										case 'W':
											app.wk_move_wait[s_chk_flg2] = (short)str_num_get(app, menustr, app.str_num_idx, ",)");
											break;
										
										// R, U, L and D with a number move the waypoint relative
										// to its current value by that many tiles, after a
										// view_in_hosei_get correction. Without a number they only
										// set facing: R 0, U 1, L 2, D 3. This differs from the G
										// angle codes.
										case 'R':
											if (menustr[app.str_num_idx] != ',' && menustr[app.str_num_idx] != ')')
											{
												app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] + view_in_hosei_get(app, app.wk_move_pos_x[s_chk_flg2], 0));
												s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
												app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] + s_ev_map * 60);
												app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] + app.str_num_dec * 60 / app.str_num_car);
											}
											else
											{
												app.wk_move_muki[s_chk_flg2] = 0;
												app.str_end_cod = menustr[app.str_num_idx];
												app.str_num_idx++;
											}

											break;
										
										case 'U':
											if (menustr[app.str_num_idx] != ',' && menustr[app.str_num_idx] != ')')
											{
												app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] - view_in_hosei_get(app, app.wk_move_pos_y[s_chk_flg2], 1));
												s_ev_pos_y = str_num_get(app, menustr, app.str_num_idx, ",)");
												app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] - s_ev_pos_y * 60);
												app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] - app.str_num_dec * 60 / app.str_num_car);
											}
											else
											{
												app.wk_move_muki[s_chk_flg2] = 1;
												app.str_end_cod = menustr[app.str_num_idx];
												app.str_num_idx++;
											}

											break;
										
										case 'L':
											if (menustr[app.str_num_idx] != ',' && menustr[app.str_num_idx] != ')')
											{
												app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] - view_in_hosei_get(app, app.wk_move_pos_x[s_chk_flg2], 2));
												s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
												app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] - s_ev_map * 60);
												app.wk_move_pos_x[s_chk_flg2] = (short)(app.wk_move_pos_x[s_chk_flg2] - app.str_num_dec * 60 / app.str_num_car);
											}
											else
											{
												app.wk_move_muki[s_chk_flg2] = 2;
												app.str_end_cod = menustr[app.str_num_idx];
												app.str_num_idx++;
											}

											break;
										
										case 'D':
											if (menustr[app.str_num_idx] != ',' && menustr[app.str_num_idx] != ')')
											{
												app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] + view_in_hosei_get(app, app.wk_move_pos_y[s_chk_flg2], 3));
												s_ev_pos_y = str_num_get(app, menustr, app.str_num_idx, ",)");
												app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] + s_ev_pos_y * 60);
												app.wk_move_pos_y[s_chk_flg2] = (short)(app.wk_move_pos_y[s_chk_flg2] + app.str_num_dec * 60 / app.str_num_car);
											}
											else
											{
												app.wk_move_muki[s_chk_flg2] = 3;
												app.str_end_cod = menustr[app.str_num_idx];
												app.str_num_idx++;
											}

											break;
										
										// F returns to the position and facing stored in scr_hensu
										// 1111, 1112 and 316 with a jump. F and J both set
										// quick_save_flg to 2.
										case 'F':
											app.wk_move_pos_x[s_chk_flg2] = app.scr_hensu[1111];
											app.wk_move_pos_y[s_chk_flg2] = app.scr_hensu[1112];
											app.wk_move_muki[s_chk_flg2] = (sbyte)app.scr_hensu[316];
											app.wk_move_jmp[s_chk_flg2] = 1;
											app.str_end_cod = menustr[app.str_num_idx];
											app.str_num_idx++;
											app.quick_save_flg = 2;
											break;
										
										case 'J':
											app.wk_move_jmp[s_chk_flg2] = 1;
											app.str_end_cod = menustr[app.str_num_idx];
											app.str_num_idx++;
											app.quick_save_flg = 2;
											break;
										
										// T, Q, C and H take 1 to add a bit to the waypoint's set
										// mask and any other value to add it to the clear mask.
										// Each letter uses its own bit.
										case 'T':
											s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
											if (s_ev_map == 1)
											{
												app.wk_move_flg_set[s_chk_flg2] |= SYS_KEY_BUTTON_ON;
											}
											else
											{
												app.wk_move_flg_clr[s_chk_flg2] |= SYS_KEY_BUTTON_ON;
											}

											break;
										
										// P variants: PT sets the pattern number, PC and PO jump
										// to the player's position (PC also adds the extra
										// waypoint), PR sets the pru count, and a bare P followed
										// by a number sets the pyon count.
										case 'P':
											str_end_cod_e = menustr[app.str_num_idx];
											if (str_end_cod_e == 'T')
											{
												app.str_num_idx++;
												app.wk_move_ptn_num[s_chk_flg2] = (short)str_num_get(app, menustr, app.str_num_idx, ",)");
											}
											else if (str_end_cod_e == 'C')
											{
												s_chk_flg1 = 1;
												app.wk_move_pos_x[s_chk_flg2] = app.gchr_x[app.plyIdx];
												app.wk_move_pos_y[s_chk_flg2] = app.gchr_y[app.plyIdx];
												app.str_num_idx++;
												app.str_end_cod = menustr[app.str_num_idx];
												app.str_num_idx++;
											}
											else if (str_end_cod_e == 'O')
											{
												app.wk_move_pos_x[s_chk_flg2] = app.gchr_x[app.plyIdx];
												app.wk_move_pos_y[s_chk_flg2] = app.gchr_y[app.plyIdx];
												app.wk_move_jmp[s_chk_flg2] = 1;
												app.str_num_idx++;
												app.str_end_cod = menustr[app.str_num_idx];
												app.str_num_idx++;
											}
											else if (str_end_cod_e == 'R')
											{
												app.str_num_idx++;
												app.wk_move_pru_cnt[s_chk_flg2] = (sbyte)str_num_get(app, menustr, app.str_num_idx, ",)");
											}
											else
											{
												app.wk_move_pyon_cnt[s_chk_flg2] = (sbyte)str_num_get(app, menustr, app.str_num_idx, ",)");
											}

											break;
										
										case 'K':
											app.wk_move_pyon_rot[s_chk_flg2] = (sbyte)str_num_get(app, menustr, app.str_num_idx, ",)");
											break;
										
										case 'Q':
											s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
											if (s_ev_map == 1)
											{
												app.wk_move_flg_set[s_chk_flg2] |= USER_KEY_BUTTON_MAX;
											}
											else
											{
												app.wk_move_flg_clr[s_chk_flg2] |= USER_KEY_BUTTON_MAX;
											}

											break;
										
										case 'C':
											s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
											if (s_ev_map == 1)
											{
												app.wk_move_flg_set[s_chk_flg2] |= KEY_DIR_20;
											}
											else
											{
												app.wk_move_flg_clr[s_chk_flg2] |= KEY_DIR_20;
											}

											break;
										
										// AL sets alpha clamped to 0 to 100. AS sets the alpha
										// time, with negatives raised to 0.
										case 'A':
											str_end_cod_e = menustr[app.str_num_idx];
											if (str_end_cod_e == 'L')
											{
												app.str_num_idx++;
												s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
												if (s_ev_map > 100)
												{
													s_ev_map = 100;
												}
												else if (s_ev_map < 0)
												{
													s_ev_map = 0;
												}

												app.wk_move_alpha[s_chk_flg2] = (sbyte)s_ev_map;
											}
											else if (str_end_cod_e == 'S')
											{
												app.str_num_idx++;
												s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
												if (s_ev_map < 0)
												{
													s_ev_map = 0;
												}

												app.wk_move_alpha_time[s_chk_flg2] = (sbyte)s_ev_map;
											}

											break;
										
										case 'H':
											s_ev_map = str_num_get(app, menustr, app.str_num_idx, ",)");
											if (s_ev_map == 1)
											{
												app.wk_move_flg_set[s_chk_flg2] |= 1073741824;
											}
											else
											{
												app.wk_move_flg_clr[s_chk_flg2] |= 1073741824;
											}

											break;
										
										// '*' sub-parameters. E, D, U, F and H go to
										// scr_eve_move_para_set; D, U and F share one running
										// index and H has its own. V appends to the command
										// parameters.
										case '*':
											str_end_cod_e = menustr[app.str_num_idx];
											app.str_num_idx++;
											switch (str_end_cod_e)
											{
												case 'E':
													scr_eve_move_para_set(
														app,
														menustr,
														menustr,
														str_end_cod_e,
														s_chk_flg2,
														0,
														5);
													break;
												
												case 'M':
													s_ev_map = str_num_get(
														app,
														menustr,
														app.str_num_idx,
														",)");
													// M splits the number into hundreds and remainder:
													// 1203 gives 12 and 3.
													app.wk_move_snd_para[s_chk_flg2][0] = (sbyte)(s_ev_map / 100 & 255);
													app.wk_move_snd_para[s_chk_flg2][1] = (sbyte)(s_ev_map % 100 & 255);
													break;
												
												case 'D':
												case 'U':
													scr_eve_move_para_set(
														app,
														menustr,
														menustr,
														str_end_cod_e,
														s_chk_flg2,
														r_scrChr[0],
														1);
													r_scrChr[0] += 1;
													break;
												
												case 'F':
													scr_eve_move_para_set(
														app,
														menustr,
														menustr,
														str_end_cod_e,
														s_chk_flg2,
														r_scrChr[0],
														2);
													r_scrChr[0] += 1;
													break;
												
												case 'H':
													scr_eve_move_para_set(
														app,
														menustr,
														menustr,
														str_end_cod_e,
														s_chk_flg2,
														r_scrChr[1],
														2);
													r_scrChr[1]++;
													break;
												
												case 'V':
													s_ev_map = str_num_get(
														app,
														menustr,
														app.str_num_idx,
														",)");
													app.wk_move_cmd_para[s_chk_flg2][v39][0] = (short)str_end_cod_e;
													app.wk_move_cmd_para[s_chk_flg2][v39][1] = (short)s_ev_map;
													v39++;
													break;
											}

											break;
									}
								}

								// A map target whose waypoint differs from its current position
								// but has speed 0 gets speed KEY_DIR_3, so it moves.
								if (s_ev_pos_x < 115)
								{
									if (app.wk_move_pos_x[s_chk_flg2] != app.gchr_x[s_ev_pos_x]
										|| app.wk_move_pos_y[s_chk_flg2] != app.gchr_y[s_ev_pos_x])
									{
										if (app.wk_move_spd[s_chk_flg2] == 0)
										{
											app.wk_move_spd[s_chk_flg2] = KEY_DIR_3;
										}
									}
								}

								s_chk_flg2++;
								loop1 = true;
								// After a group, '+(' starts another waypoint. '+E', '+A' and '+L'
								// skip four characters and set the after-event, action and loop
								// options before looking again. Any other character, or the end of
								// the string, ends the script.
								while (loop1)
								{
									if (s_chk_flg1 != 0)
									{
										loop1 = false;
										continue;
									}
									else if (app.str_num_idx >= s_put_cnt)
									{
										loop0 = (loop1 = false);
										break;
									}
									else
									{
										str_end_cod_e = menustr[app.str_num_idx];
										if (str_end_cod_e == '+')
										{
											str_end_cod_e = menustr[app.str_num_idx + 1];
											switch (str_end_cod_e)
											{
												case '(':
													app.str_num_idx += 2;
													loop1 = false;
													break;
												
												case 'E':
													s_chk_flg3_ = 1;
													app.str_num_idx = app.str_num_idx + 4;
													adeln = 1;
													break;
												
												case 'A':
													app.str_num_idx = app.str_num_idx + 4;
													adeln = 1;
													break;
												
												case 'L':
													app.str_num_idx = app.str_num_idx + 4;
													v60 = 1;
													break;
											}
										}
										else
										{
											loop0 = (loop1 = false);
											break;
										}
									}
								}
							}

							// This reduces to str_num_idx - 1, so the loop continues after the
							// script.
							args2 = args2 + app.str_num_idx - args2 - 1;
							if (put_cnt >= 65534)
							{
								// A negative slot from move_chr_make_idx_get drops the script.
								// Otherwise every built waypoint is copied, and move_pos_cnt holds
								// the waypoint count.
								x_conn = move_chr_make_idx_get(app, s_ev_pos_x);
								if (x_conn >= 0)
								{
									if (s_chk_flg3_ != 0)
									{
										app.move_aft_eve = s_ev_pos_x;
									}

									app.move_act_flg |= adeln;
									app.move_lop_flg[x_conn] = v60;
									if (v60 != 0)
									{
										app.move_lop_chr = s_ev_pos_x;
									}

									app.move_wait_time[x_conn] = 0;
									app.move_pos_idx[x_conn] = 0;
									app.move_pos_cnt[x_conn] = s_chk_flg2;
									// Map characters keep their current speed in move_chr_spd_mem.
									// Camera targets set scr_flg[KEY_DIR_1].
									if (s_ev_pos_x < 115)
									{
										app.move_chr_spd_mem[x_conn] = app.gchr_spd[s_ev_pos_x];
									}
									else if (s_ev_pos_x == 200 || s_ev_pos_x == 201)
									{
										app.scr_flg[KEY_DIR_1] = 1;
									}

									v37 = 0;
									while (v37 < s_chk_flg2)
									{
										app.move_pos_x[x_conn][v37] = app.wk_move_pos_x[v37];
										app.move_pos_y[x_conn][v37] = app.wk_move_pos_y[v37];
										app.move_spd[x_conn][v37] = app.wk_move_spd[v37];
										app.move_ang[x_conn][v37] = app.wk_move_ang[v37];
										app.move_ang_cnt[x_conn][v37] = app.wk_move_ang_cnt[v37];
										app.move_muki[x_conn][v37] = app.wk_move_muki[v37];
										app.move_wait[x_conn][v37] = app.wk_move_wait[v37];
										app.move_jmp[x_conn][v37] = app.wk_move_jmp[v37];
										app.move_flg_set[x_conn][v37] = app.wk_move_flg_set[v37];
										app.move_flg_clr[x_conn][v37] = app.wk_move_flg_clr[v37];
										app.move_pyon_cnt[x_conn][v37] = app.wk_move_pyon_cnt[v37];
										app.move_pyon_rot[x_conn][v37] = app.wk_move_pyon_rot[v37];
										app.move_pru_cnt[x_conn][v37] = app.wk_move_pru_cnt[v37];
										app.move_ptn_num[x_conn][v37] = app.wk_move_ptn_num[v37];
										app.move_alpha[x_conn][v37] = app.wk_move_alpha[v37];
										app.move_alpha_time[x_conn][v37] = app.wk_move_alpha_time[v37];
										v45 = 0;
										while (v45 < 7)
										{
											app.move_efe_para[x_conn][v37][v45] = app.wk_move_efe_para[v37][v45];
											v45++;
										}

										v45 = 0;
										while (v45 < 2)
										{
											app.move_snd_para[x_conn][v37][v45] = app.wk_move_snd_para[v37][v45];
											v45++;
										}

										v46 = 0;
										while (v46 < 1)
										{
											v45 = 0;
											while (v45 < 2)
											{
												app.move_fset_para[x_conn][v37][v46][v45] = app.wk_move_fset_para[v37][v46][v45];
												v45++;
											}

											v45 = 0;
											while (v45 < 2)
											{
												app.move_hset_para[x_conn][v37][v46][v45] = app.wk_move_hset_para[v37][v46][v45];
												v45++;
											}

											v46++;
										}

										v46 = 0;
										while (v46 < 1)
										{
											v45 = 0;
											while (v45 < 2)
											{
												app.move_cmd_para[x_conn][v37][v46][v45] = app.wk_move_cmd_para[v37][v46][v45];
												v45++;
											}

											v46++;
										}

										v37++;
									}

								}
							}
							break;
						
						// %y(n) passes n to hen_gold_add, once per mes_gold_flg.
						case 'y':
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								args2 = app.str_num_idx - 1;
								if (put_cnt >= 65534 && app.mes_gold_flg == 0)
								{
									hen_gold_add(app, krhen);
									app.mes_gold_flg = 1;
								}
							}
							break;
						
						////	ウエメッセージタイトル
						case 'T':
							// Top title %T(a,b,c,d,e,f,g) with seven numbers. The third is read
							// but not stored. Slot column 2 holds the slot's own index, and
							// columns 6 and 7 both receive the last number.
							lavel_set_flg = 1;
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								v36 = str_num_get(app, menustr, app.str_num_idx, ",)");
								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								v37 = str_num_get(app, menustr, app.str_num_idx, ",)");
								v39 = str_num_get(app, menustr, app.str_num_idx, ",)");
								v40 = str_num_get(app, menustr, app.str_num_idx, ",)");
								adeln = str_num_get(app, menustr, app.str_num_idx, ",)");
								x_conn = str_num_get(app, menustr, app.str_num_idx, ",)");
								args2 = app.str_num_idx - 1;
								// Once-only per occurrence through top_msg_set_flg. Nothing is
								// stored when get_top_msg_idx finds no free slot.
								if (put_cnt >= 65534 && (app.top_msg_set_flg & (1 << app.top_msg_set_cnt)) == 0)
								{
									r_stck = get_top_msg_idx(app);
									if (r_stck >= 0)
									{
										app.top_msg_tbl[r_stck][0] = (short)v36;
										app.top_msg_tbl[r_stck][1] = (short)krhen;
										app.top_msg_tbl[r_stck][2] = (short)r_stck;
										app.top_msg_tbl[r_stck][3] = (short)v39;
										app.top_msg_tbl[r_stck][4] = (short)v40;
										app.top_msg_tbl[r_stck][5] = (short)adeln;
										app.top_msg_tbl[r_stck][6] = (app.top_msg_tbl[r_stck][7] = (short)x_conn);
										app.top_msg_tbl_cnt++;
										app.top_msg_set_flg |= 1 << (app.top_msg_set_cnt & KEY_DIR_19);
										app.top_msg_set_cnt++;
									}
								}
							}
							break;
						
						// Sets shared_data.gamPha to 5 in every mode, with no argument.
						case 'd':
							int bam = 5;
							shared_data.gamPha = bam;
							break;
						
						// %O(n) calls setFont(0, n) whenever drawing is on.
						case 'O':
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								krhen = str_num_get(app, menustr, app.str_num_idx, ",)");
								if (put_cnt != 65534)
								{
									setFont(0, krhen);
								}

								args2 = app.str_num_idx - 1;
							}
							break;
						
						// %p(x,y) moves the text origin to x and 458 plus y, and stores x and y in
						// scr_msg_user_x and scr_msg_user_y. This happens only in command modes,
						// so a drawing pass at 65535 uses it and the character-limited passes do
						// not.
						case 'p':
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								v37 = str_num_get(app, menustr, app.str_num_idx, ",)");
								v39 = str_num_get(app, menustr, app.str_num_idx, ",)");
								if (put_cnt >= 65534)
								{
									app.scr_msg_user_x = v37;
									app.scr_msg_user_y = v39;
									x = 0 + v37;
									y = 458 + v39;
								}

								args2 = app.str_num_idx - 1;
							}
							break;
						
						// %o(n) requests voice n from the "evoi" set, once per scr_voice_req_flg.
						case 'o':
							str_end_cod_e = menustr[args2];
							if (str_end_cod_e == '(')
							{
								app.str_num_idx = args2 + 1;
								v37 = str_num_get(app, menustr, app.str_num_idx, ",)");
								if (put_cnt >= 65534 && app.scr_voice_req_flg == 0)
								{
									voice_req_trans("evoi", v37);
									app.scr_voice_req_flg = 1;
								}

								args2 = app.str_num_idx - 1;
							}
							break;
					}
					break;
				
				// A plain character is appended to the pending text and counted in no.
				default:
					sb.Append(put_str);
					sb.Append(buff);
					put_str = sb.ToString();
					sb.Length = 0;
					no++;
					break;
			}

			// Per-character drawing applies outside centred mode when bit 15 is set or a character
			// limit is active. In centred mode, text waits for a flush.
			if (put_flg > 0 && lineFlgLoc == 0 || put_cnt < 65534 && lineFlgLoc == 0)
			{
				if (put_cnt != 65534 && put_str.Length > 0)
				{
					// For example, with put_cnt 3 on "abcd", a, b and c are each drawn as they
					// arrive, and the loop stops after c. Commands after that point are not
					// reached.
					if (put_cnt == 65535 || no <= put_cnt)
					{
						one_char_str_work += put_str;
						code_string_draw(
							app,
							put_str,
							x,
							y + x_con,
							code_8_atr,
							lineFlgLoc,
							colIdLoc);
						x = x + get_str_width(put_str);
						put_str = string.Empty;
						if (put_cnt != 65535 && no == put_cnt)
						{
							break;
						}
					}
					else if (no > put_cnt)
					{
						put_str = string.Empty;
						break;
					}
				}
			}
		}

		// Draws whatever is still buffered, such as centred text with no closing 'C', or the whole
		// text when no per-character drawing applied.
		if (put_cnt != 65534 && put_str.Length > 0)
		{
			code_string_draw(app, put_str, x, y + x_con, code_8_atr, lineFlgLoc, colIdLoc);
		}

		if (lavel_set_flg != 0)
		{
			return lavel_set_flg;
		}

		// Reaching the end of menustr returns -1. Stopping early on len or the character limit
		// returns 0.
		if (args2 >= s_put_cnt)
		{
			return -1;
		}

		return 0;
	}
}
