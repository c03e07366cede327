/*
 * Evaluates and runs event script byte code, finds numbered message labels, parses battle-setup
 * commands embedded in message text, and checks battle wait conditions and message jumps.
 * scr_action_chk_sub walks fixed-size entry headers, each followed by condition and action
 * opcodes, and clears a pass flag when a condition fails. The opcodes read and write the shared
 * scr_flg, scr_hensu and gchr arrays on GameLib. msg_game_set calls cmd_dat_get in a loop to fill
 * the scr_btl_wait slots, and btl_wait_jyoken_chk later tests those slots against battle triggers.
 * msg_jmp_chk resolves a pending jump and uses chk_scr_msg, which uses chk_scr_dat, to find the
 * target label.
 */
using UnityEngine;
using System.Text;

public partial class gameSystem
{
	/// <summary>
	/// Compares scr_flg[flg_no] with num using the operator chosen by mode (0xf5 &gt;=, 0xf4 &lt;=,
	/// 0xf3 &gt;, 0xf2 &lt;, 0xf1 ==, 0xf0 !=). It returns 1 when the comparison holds and 0
	/// otherwise.
	/// </summary>
	int chk_flg(GameLib app, int flg_no, int num, int mode)
	{
		int tgt_flg = app.scr_flg[flg_no];
		switch (mode) {
		case 0xf5:
			if (tgt_flg >= num) return 1;
			break;
		case 0xf4:
			if (tgt_flg <= num) return 1;
			break;
		case 0xf3:
			if (tgt_flg >  num) return 1;
			break;
		case 0xf2:
			if (tgt_flg <  num) return 1;
			break;
		case 0xf1:
			if (tgt_flg == num) return 1;
			break;
		case 0xf0:
			if (tgt_flg != num) return 1;
			break;
		}
		// A mode outside 0xf0 to 0xf5 reaches here and counts as a failed comparison.
		return 0;
	}

	int scr_action_chk(GameLib app, int start_idx, int base_size, int makFlg)
	{
		// chk_mode 0 lets the action opcodes (0xec, 0xeb, 0xea, 0xe9, 0xe8) take effect; a nonzero
		// chk_mode only evaluates conditions.
		return scr_action_chk_sub(app, start_idx, base_size, makFlg, 0);
	}

	/// <summary>
	/// Returns the header offset of the first entry whose conditions all pass, or -1. With makFlg 1
	/// it instead records every entry into the mak* index tables and returns 0 at the list end.
	/// With makFlg 2 it tests one entry from the saved offset in scr_hensu[2] and saves where the
	/// next one starts.
	/// </summary>
	int scr_action_chk_sub(GameLib app, int start_idx, int base_size, int makFlg, int chk_mode)
	{
		int flg_cnt;
		int have, chk, chk2, chk_no, prechk, sk_bit;
		short objCnt;
		bool chk_f = false, dir_chk_f, hit_f;
		int fadm;
		int chk_i = 0;
		int flg_no, flg_dat, itm_no, itm_val, sys_no, m_val, p_val, p_val2, pos_x, pos_y;
		int comp_no;
		int chk_cnt;
		int chkIdx;
		int objLink;
		int dir;

		// Offsets are 16-bit unsigned; for example, offset 40000 stored in a short becomes -25536,
		// and the mask restores 40000.
		start_idx &= 0xffff;
        app.set_par_flg = 0;
		app.makFlgCnt = 0;
		app.makWorpCnt = 0;
		app.makObjCnt = 0;
		app.makMstCnt = 0;
		app.makMedalCnt = 0;

		if (makFlg == 2){
			start_idx = app.scr_hensu[2] & 0xffff;
			app.scr_hensu[3] = 0; // symbol process flag

			// When scr_hensu[11] is neither plyIdx nor 200, chk_i makes an entry fail at its
			// terminator unless it ran a 0xee check or a CHR type 0 action.
			if (app.scr_hensu[11] != app.plyIdx &&
				app.scr_hensu[11] != 200){
				chk_i = 1;
			} else {
				chk_i = 0;
			}
		}

		objLink = 0;
		objCnt = 0;
		prechk = start_idx;
		// The first header byte is the entry type: 0xe6 marks a symbol entry, 0xfe marks the end
		// of the list, and other values are ordinary entries.
		have = get_byte_code(app, start_idx); // event & worp & symbol
		if (makFlg == 2 && have == 0xfe){
			app.scr_hensu[2] = 0;
			return -1;
		}
		chk = 1;
		dir_chk_f = false;
		// dir_chk_f suppresses the write actions of this entry, although its conditions are still
		// evaluated.
		if (get_byte_code(app, start_idx+1) == KEY_DIR_1 && app.scr_flg[2] != 0){
			dir_chk_f = true;
		}
		start_idx += base_size; // object
		for (;;){
			objLink = get_byte_code(app, start_idx);
			// A terminator byte is also the first byte of the next entry's header, so prechk and
			// have are taken from this same position.
			if (objLink == 0xff || objLink == 0xfe || objLink == 0xe6){
				if (chk == 1 && chk_i == 1 && chk_f == false){
					chk = 0;
				}
				chk_f = false;
				// A failed entry followed by another entry is skipped. A failed entry before 0xfe
				// falls through and returns -1.
				if (makFlg == 1 || (chk == 0 && objLink != 0xfe)){ // (non event) or (event flg none)
					if (makFlg == 1){ // auto symbol make
						if (have == 0xe6){
							// The high nibble of the fourth header byte picks the table the symbol
							// is recorded in.
							dir = get_byte_code(app, prechk+3);
							dir >>= 4;
							if (objCnt != 0 || dir == KEY_DIR_1 || dir == 0x0e){
								switch(dir){
								case KEY_DIR_1:
									// Each table slot holds the header offset when the entry's
									// conditions passed, or 0 when they failed, so slot order
									// follows entry order.
									app.makWorpIdx[app.makWorpCnt] = (chk == 1) ? prechk : 0;
									app.makWorpCnt++;
									break;
								case 0x01:
									app.makMstIdx[app.makMstCnt] = (chk == 1) ? prechk : 0;
									app.makMstCnt++;
									break;
								case 0x0e:
									app.makMedalIdx[app.makMedalCnt] = (chk == 1) ? prechk : 0;
									app.makMedalCnt++;
									break;
								default:
									app.makObjIdx[app.makObjCnt] = (chk == 1) ? prechk : 0;
									app.makObjCnt++;
									break;
								}
							}
						} else {
							// Caps makFlgIdx at 0x73 (115) entries; extra entries are not
							// recorded.
							if (app.makFlgCnt < 0x73) {
								app.makFlgIdx[app.makFlgCnt++] = (chk == 1) ? prechk : 0;
							}
						}

						if (objLink == 0xfe){ // ret None  condition
							return 0;
						}
					}
					chk = 1;
					dir_chk_f = false;
					if (get_byte_code(app, start_idx+1) == KEY_DIR_1 && app.scr_flg[2] != 0){
						dir_chk_f = true;
					}
					// Starts the next entry: its header begins at the terminator just read, and
					// its opcodes begin base_size bytes later.
					prechk = start_idx;
					start_idx += base_size;
					have = objLink;
					objCnt = 0;
				} else if (makFlg == 2){ // symbol chk cont
					// Saves the start of the next entry so the next makFlg 2 call resumes there;
					// at 0xfe that call resets scr_hensu[2] and returns -1.
					app.scr_hensu[2] = (short)start_idx;
					if (chk != 0){ // condition OK
						return prechk;
					}
					return -1;
				} else {
					if (chk != 0){ // condition OK
						return prechk;
					}
					return -1;
				}
				continue;
			}

			sk_bit = 0;
			flg_cnt = 0;
			switch (objLink) {
			// Lists flag numbers until a byte of 0xe6 or higher. 0xfc needs each listed flag to be
			// 0, and 0xfd needs each to be 1. For example, fd 03 05 needs scr_flg[3] and
			// scr_flg[5] both to equal 1, and consumes 3 bytes.
			case 0xfd:
				sk_bit = 1;
				goto case 0xfc;
			case 0xfc:
				if (objLink == 0xfc) {
					sk_bit = 0;
				}
				chk_no = -1;
				flg_cnt = 1;
				for(;;){
					if(chk_no != -1){
						if(sk_bit != 0){
							// For 0xfd, flags 6 to 9 act as bit sets: the expected value is the
							// flag with bit scr_flg[0x0a] set, so the test passes only when that
							// bit is already set.
							if(chk_no >= 6 && chk_no <= 9){
								sk_bit = (int)app.scr_flg[chk_no] | (1<<app.scr_flg[0x0a]);
							}
							else {
								sk_bit = 1;
							}
						}
						if(app.scr_flg[chk_no] != sk_bit){
							chk = 0;
						}
					}
					objLink = get_byte_code(app,start_idx+flg_cnt);
					if(objLink < 0xe6){
						chk_no = (int)get_byte_code(app,start_idx+flg_cnt);
						flg_cnt++;
					}
					else {
						break;
					}
				}
			break;
			case 0xf0:
			case 0xf1:
			case 0xf2:
			case 0xf3:
			case 0xf4:
			case 0xf5:
				m_val = (int)objLink;
				flg_no = get_byte_code(app,start_idx+1);
				flg_dat = get_byte_code(app,start_idx+2);
				if(chk_flg(app,flg_no,flg_dat,m_val) == 0){
					chk = 0;
				}
				flg_cnt = 3;
				break;
			case 0xf6:
			case 0xf7:
			case 0xf8:
			case 0xf9:
			case 0xfa:
			case 0xfb:
                chk2 = 1;
				m_val = (int)objLink;
				itm_no = get_byte_code(app,start_idx+1);
				itm_val = get_byte_code(app,start_idx+2);
				// Before comparing variable 307 with 0xf7, refreshes scr_hensu[307] from
				// chk_event, or sets it to 9999 when scr_flg[230+itm_val] is nonzero.
				if(itm_no == 307 && m_val == 0xf7){
					if(app.scr_flg[230+itm_val] == 0){
						app.scr_hensu[307] = (short)chk_event(app,4,app.scr_hensu[299]);
					}
					else {
						app.scr_hensu[307] = 9999;
					}
				}
				if(chk2 == 1){
					if(chk_hensu(app,itm_no,itm_val,m_val) == 0){
						chk = 0;
					}
				}

				flg_cnt = 3;
			break;
			// Compares data at item_base_tbl[comp_no]+m_val with p_val through chk_data. An
			// optional fifth byte below 0xe6 gives the count (default 1) and extends the opcode to
			// 5 bytes.
			case 0xef:
				chk_cnt = 1;
				comp_no   = get_byte_code(app,start_idx+1);
				m_val = get_byte_code(app,start_idx+2);
				p_val = get_byte_code(app,start_idx+3);
				flg_cnt = 4;
				p_val2 = get_byte_code(app,start_idx+4);
				if(p_val2 < 0xe6){
					chk_cnt = p_val2;
					flg_cnt++;
				}
				if(chk_data(app,item_base_tbl[comp_no]+m_val,p_val,chk_cnt) == 0){
					chk = 0;
				}
				break;
			case 0xee:
				chk_f = true;
				goto case 0xed;
			case 0xed:
				// chkIdx is 0 for 0xed and 1 for 0xee, so the opcode matches scr_hensu[0x0a] or
				// scr_hensu[0x0b] against the listed values.
				chkIdx = objLink - 0xed;
				flg_cnt = 1;
				fadm = 0;
				app.chkChrHit = -1;
				for(;;){
					m_val = get_byte_code(app,start_idx+flg_cnt);
					if(m_val < 0xe6){
						if(app.scr_hensu[0x0a+chkIdx] == (short)m_val){
							fadm = 1;
							// Records the 0-based list position of the last match; for ed 04 07
							// with scr_hensu[0x0a] equal to 7, chkChrHit is 1.
							app.chkChrHit = flg_cnt-1;
						}
					}else {
						// Passes if any listed value matched, but never turns an already failed
						// entry back into a pass.
						if (chk != 0){
							chk = fadm;
						}
						break;
					}
					flg_cnt++;
				}
				break;
			case 0xe7: // xy
				m_val = get_byte_code(app,start_idx+1);
				hit_f = false;
				flg_cnt = 4;
				// Tile coordinates are scaled by 60 to match the units in scr_hensu[0x126] and
				// scr_hensu[0x127].
				p_val =   get_byte_code(app,start_idx+2)*60;
				p_val2 =  get_byte_code(app,start_idx+3)*60;
				// When masking m_val with KEY_DIR_3 gives 1, two more bytes give a width and
				// height and the test becomes an inclusive rectangle. For example, tile 3,2 with
				// size 1,1 accepts x 180 to 240 and y 120 to 180.
				if((m_val&KEY_DIR_3) == 1){
					flg_cnt = 6;
					pos_x = get_byte_code(app,start_idx+4)*60;
					pos_y = get_byte_code(app,start_idx+5)*60;
					if(app.scr_hensu[0x126] >= p_val &&
						app.scr_hensu[0x126] <= (p_val+pos_x) &&
						app.scr_hensu[0x127] >= p_val2 &&
						app.scr_hensu[0x127] <= (p_val2+pos_y)){
						hit_f = true;
					}
				}
				else {
					// Otherwise the position must match exactly; tile 3,2 needs x 180 and y 120.
					if(app.scr_hensu[0x126] == p_val &&
						app.scr_hensu[0x127] == p_val2){
						hit_f = true;
					}
				}
				if(hit_f == false){
                    chk = 0;
				}
				break;
			case 0xec: // +
				// Actions read chk at the moment they are reached, so only conditions placed
				// earlier in the entry guard them. A later failing condition still makes the entry
				// fail but cannot undo the action.
				if(chk != 0){
					app.makParCnt = 0;
					app.set_par_flg = 1;
				}
				flg_cnt = 1;
				for(;;){
					objLink = get_byte_code(app,start_idx+flg_cnt);
					if(objLink < 0xe6){
						if(chk_mode == 0){
							if(chk != 0){
								app.makParDat[app.makParCnt++] = (sbyte)objLink;
							}
						}
					}
					else {
						break;
					}
					flg_cnt++;
				}
				break;
			case 0xeb: // FLG- | FLG+
					if(chk_mode == 0 && chk != 0){
						if(dir_chk_f == false){
							flg_no   = get_byte_code(app,start_idx+1);
							flg_dat = get_byte_code(app,start_idx+2);
							// Flags 6 to 9 are bit sets: a nonzero flg_dat sets bit scr_flg[0x0a]
							// and zero clears it, leaving the other bits unchanged. Other flags
							// are overwritten with flg_dat.
							if(flg_no>=6 && flg_no<=9){
								if(flg_dat != 0){
									flg_dat = (int)app.scr_flg[flg_no] | (1<<app.scr_flg[0x0a]);
								}
								else {
									flg_dat = (int)app.scr_flg[flg_no] & (~(1<<app.scr_flg[0x0a]));
								}
							}
							app.scr_flg[flg_no] = (sbyte)flg_dat;
							app.chrMakChk = true;
						}
					}
				flg_cnt = 3;
				break;
			case 0xea: // HENSUU
					if(chk_mode == 0 && chk != 0){
						if(dir_chk_f == false){
							flg_no   = get_byte_code(app,start_idx+1);
							flg_dat = get_byte_code(app,start_idx+2);
							app.scr_hensu[flg_no] = (short)flg_dat;
							app.chrMakChk = true;
						}
					}
				flg_cnt = 3;
				break;
			case 0xe9: // ITEM
					if(chk_mode == 0 && chk != 0){
						if(dir_chk_f == false){
							flg_no   = get_byte_code(app,start_idx+1);
							flg_dat = get_byte_code(app,start_idx+2);
							item_chk(app,flg_no,flg_dat);
						}
					}
				flg_cnt = 3;
				break;
			case 0xe8: // CHR
				// The byte after 0xe8 selects the action (0, 1 or 2), and the following bytes up
				// to one of 0xe6 or higher list gchr indices.
				objLink   = get_byte_code(app,start_idx+1);
				flg_cnt = 2;
				for(;;){
					flg_no   = get_byte_code(app,start_idx+flg_cnt);
					if(flg_no < 0xe6){
							if(chk_mode == 0 && chk != 0){
								if(dir_chk_f == false){
									// Type 0 clears bit 0x10, resets the character and requests a
									// map redraw. Type 1 sets bits 0xc2, and type 2 clears bits
									// 0xc3.
									if(objLink == 0){
										app.gchr_flg[flg_no] &= ~0x10;
										gchr_Reset(app,flg_no);
										sys_no = chr_idx_search(app,flg_no,app.gchr_x[flg_no],app.gchr_y[flg_no],1);
										app.map_rewrite_flg = 1;
										// Marks the entry so that the chk_i rule at the terminator
										// does not fail it.
										chk_f = true;
									}
									else if(objLink == 1){
										app.gchr_flg[flg_no] |= 0xc2;
									}
									else if(objLink == 2){
										app.gchr_flg[flg_no] &= ~0xc3;
									}
								}
							}
						flg_cnt++;
					}else {
						break;
					}
				}
				break;
			}
			// flg_cnt covers the opcode and all of its operand bytes, so start_idx lands on the
			// next opcode.
			start_idx += flg_cnt; // events
		}
	}

	/// <summary>
	/// Scans forward from start_idx for the code chk_dat&amp;0xff and returns its index. It returns
	/// -1 when it reaches a 0xff followed by a raw 0xfc byte, and that end test is made before the
	/// match test.
	/// </summary>
	int chk_scr_dat(GameLib app, int start_idx, int chk_dat)
	{
		int w;
		int chk = chk_dat&0xff;
		for(;;){
			w = get_scr_code(app,start_idx,0);
			if(w == 0xff && (app.scr_data[start_idx+1]&0xff) == 0xfc){
				return -1;
			}
			if(w == chk){
				return start_idx;
			}
			start_idx++;
		}
	}

	/// <summary>
	/// Finds a label written as a backslash, decimal digits and a 0 code whose number equals chknum
	/// or 9999. It returns the index after the 0 and stores the number in scr_now_chk_msg, or
	/// returns -1.
	/// </summary>
	int chk_scr_msg(GameLib app, int start, int chknum)
	{
		int i;
		int ret = -1, code, num_flg;
		StringBuilder num_str = new StringBuilder();

		app.scr_now_chk_msg = -1;
		// Maps a sign-extended short offset back into the 0 to 65535 range.
		if(start < 0){
			start &= 0xffff;
		}
		do
		{
			start = chk_scr_dat(app,start,0x5c); // '\'
			if(start >= 0){
				i = 1;
				num_flg = 0;
				num_str.Length = 0;
				do {
					code = get_scr_code(app,start+i,0);
					// Codes from KEY_DIR_SHARP to 57 are collected as digits; the first other code
					// ends the number.
					if(code >= KEY_DIR_SHARP && code <= 57){ // '0' - '9'
						num_str.Append((char)code);
						i++;
					}
					else {
						num_flg = 1;
					}
				}while(num_flg == 0);

				// Only a number ended by code 0 is a label. An empty or unparsable digit string
				// becomes 0 through the catch.
				if(code == 0){ // '\0'
					try{
						code = int.Parse(num_str.ToString());
					}
					catch(System.Exception)
					{
						code = 0;
                    }
					num_str.Length = 0;
					if(code == chknum || code == 9999){
						// For example, a backslash at 100, digits at 101 and 102, and 0 at 103
						// give i = 3, so the result is 104.
						ret = start + i + 1;
						app.scr_now_chk_msg = code;
					}
				}
				// Moves past this backslash so the next search cannot find it again.
				start++;
			}
		}while(ret == -1 && start >= 0);
	
		return ret;
	}

	/// <summary>
	/// Parses one command of the form name=value. The name starts after KEY_DIR_28 or KEY_DIR_SC_UP
	/// and ends at '='. It stores the name in get_cmd, the parsed value in get_dat, and the resume
	/// index in str_num_idx. It returns 0 when another command follows and 1 when a backslash ends
	/// the list.
	/// </summary>
	int cmd_dat_get(GameLib app, sbyte[] str, int idx)
	{
		string nstr=string.Empty;
		int sta_i, type;
		sbyte code;

		app.str_num_idx = sta_i = idx;
		app.str_end_cod = (char)0;
		type = 0;
		int ret_val = 1;
		while(type < 4){
			code = str[idx];
			switch(type){
			case 0:
				if(code == KEY_DIR_28 || code == KEY_DIR_SC_UP){
					sta_i = idx;
					type = 1;
				}
				sta_i++;
				break;
			case 1:
				if(code == '='){
					app.get_cmd = sjis_to_unicode(str, sta_i, idx - sta_i);
					sta_i = idx + 1;
					type = 2;
				}
				break;
			case 2:
				if(code == KEY_DIR_SC_UP || code == KEY_DIR_29){
					// The value text includes its terminator, so str_num_get can stop at ',' or
					// ')'.
					nstr = sjis_to_unicode(str,sta_i,idx-sta_i+1);
					app.get_dat = str_num_get(app,nstr,0,",)");
					// A KEY_DIR_SC_UP terminator also starts the next command, so str_num_idx
					// points at it and the next call picks it up in state 0.
					if(code == KEY_DIR_SC_UP){
						app.str_num_idx = idx;
						ret_val = 0;
						type = 4;
						break;
					}
					type = 3;
				}
				break;
			case 3:
				// After a closed group, a backslash ends the list (returns 1), while KEY_DIR_28
				// opens another group (returns 0).
				if(code == 0x5c){ // '\'
					app.str_num_idx = idx;
					type = 4;
				}
				else if(code == KEY_DIR_28){
					app.str_num_idx = idx;
					type = 4;
					ret_val = 0;
				}
				break;
			}
			idx++;
		}
		return ret_val;
	}

	/// <summary>
	/// Clears the battle event locks and flags and resets the initial queue positions.
	/// </summary>
	void btl_eve_work_init(GameLib app)
	{
		app.btl_tut_flg = app.btl_last_flg = 0;
		app.scr_btl_sakusen_lock = 0;
		app.unipar_tenmetu_flg=app.unipar_tenmetu_cnt=0;
		app.gpst_disp_flg = 0;
		btl_que_chr_pos_ini_init(app);
		app.efe_tame_lock = app.que_irekae_lock = 0;
	}

	/// <summary>
	/// Empties all wait conditions, with scr_btl_wait_idx at -1 meaning none, and resets the battle
	/// command restrictions set by msg_game_set, including 12 entries per toki table.
	/// </summary>
	void btl_wait_jyoken_reset(GameLib app)
	{
		int i;
		
		app.scr_btl_wait_idx = -1;
		for(i = 0;i < 4;i++){
			app.scr_btl_wait[i] = 0;
			app.scr_btl_wait_chr[i] = 0;
			app.scr_btl_wait_dat[i] = 0;
			app.scr_btl_wait_label[i] = -1;
		}
		app.btl_act_ring_ico = 0;
		app.btl_skl_use_select = -1;
		app.btl_chr_no_death = app.btl_chr_one_death = 0;
		app.btl_end_chr = app.btl_eve_target = -1;
		app.btl_menu_sel_chr = 0;
		app.btl_toki_end_ok = 0;
		app.btl_skl_exe_sel = 0;
		for(i = 0;i < 12;i++){
			app.toki_btl_act_ring_ico[i] = 0;
			app.toki_btl_skl_use_select[i] = -1;
		}
	}

	/// <summary>
	/// Tests the wait slots 0 to scr_btl_wait_idx against trigger trg and returns 1 when they are
	/// met. When they are met it stores the jump label, marks any character kept alive, and clears
	/// all slots so they fire once.
	/// </summary>
	int btl_wait_jyoken_chk(GameLib app, int trg)
	{
		int i, j;
		int hp;
		int max;
		int hp_chk = 0;
		int ret = 0;

		int target,tval;
		int take;
		int label = -1;

		if(app.scr_btl_wait_idx >= 0){
			ret = 1;
			take = -1;
			for(i = 0;i <= app.scr_btl_wait_idx;i++){
				target = app.scr_btl_wait_chr[i];
				tval   = app.scr_btl_wait_dat[i];
				label  = app.scr_btl_wait_label[i];			
				hp     = app.btl_chr_hp[target];
				max    = app.btl_chr_hp_max[target];
				switch(app.scr_btl_wait[i]){
				case 1: // turn tri
					if(trg != 0){
						ret = 0;
					}
				break;
				case 2: // attack	
					// The attack and skill waits need the target to be the current actor,
					// btl_act_que_tbl[0], on turn tval.
					if(trg != 1 || target != shared_data.btl_act_que_tbl[0]||
						app.btl_chr_turn[target] != tval){
						ret = 0;
					}
				break;
				case 3: // skill	
					if(trg != 2 || target != shared_data.btl_act_que_tbl[0]||
						app.btl_chr_turn[target] != tval){
						ret = 0;
					}
				break;
				case 13: // skill non 	
					if(trg != 2 || target != shared_data.btl_act_que_tbl[0]||
						app.btl_chr_turn[target] != tval ||
						(app.btl_chr_flg[target]&4) != 0){
						ret = 0;
					}
				break;
				case 4: // damege up
					hp_chk = tval;
					goto case 5;
				case 5: // damege down
					if(app.scr_btl_wait[i] == 5){
						// For type 5, tval is a percentage: max 800 and tval 25 give a threshold
						// of 200 HP. Type 4 uses tval directly as HP.
						hp_chk = max*tval/100;
					}
					if(hp <= hp_chk){
						// A target at 0 HP fails on trigger 3. On trigger 2 by the acting target,
						// the pass is kept and the target is saved to be revived at 1 HP.
						if(hp <= 0){
							if(trg == 3){
								ret = 0;
							}
							else if(trg == 2 && target == shared_data.btl_act_que_tbl[0]){
								take = target;
							}
						}
					}
					else {
						ret = 0;
					}
				break;
				case 6: // chr down
					if(hp > 0 || trg != 3){
						ret = 0;
					}
				break;
				case 8: // ply chr alive
					if(trg == 3){
						// Passes only on trigger 3 when every character from btl_ply_max up to
						// btl_chr_max has HP 0 or less.
						for(j = shared_data.btl_ply_max;j < app.btl_chr_max;j++){
							if(app.btl_chr_hp[j] > 0){
								ret = 0;
								break;
							}
						}
					} else {
						ret = 0;
					}
				break;
				case 7: // all down
					if(trg != 3){
						// Same HP test as type 8, but it must not be trigger 3; on trigger 2 by
						// the acting target it also saves that target for revival.
						for(j = shared_data.btl_ply_max;j < app.btl_chr_max;j++){
							if(app.btl_chr_hp[j] > 0){
								ret = 0;
								break;
							}
						}
						if(ret != 0 && trg == 2 && target == shared_data.btl_act_que_tbl[0]){											
							take = target;
						}
					}else {
						ret = 0;
					}
				break;
				case 9: // all eemy alive
					if(trg == 3){
						for(j = 0;j < shared_data.btl_ply_max;j++){
							if(app.btl_chr_hp[j] > 0){
								ret = 0;
								break;
							}
						}
					} else {
						ret = 0;
					}
				break;
				case 0x0c: // bet end
					if(trg != 0x06){
						ret = 0;
					}
				break;
				case 0x0e: // bingo start
					if(trg != 7){
						ret = 0;
					}
				break;
				case 0x0f: // toki chr ring off
					if(trg == 8){
						for(j = 0;j < 12;j++){
							if(app.toki_btl_act_ring_ico[j] != 0){
								ret = 0;
							}
						}
					}
					else {
						ret = 0;
					}
				break;
				case 0x10: // kettei
					if(trg != 9){
						ret = 0;
					}
				break;
				}
				// A slot with a positive label closes a group: unlabelled slots before it must
				// pass together with it. A passing group stops the scan with its label, and a
				// failing group resets ret so the next group is tested, unless this was the last
				// slot.
				if(label > 0){
					if(ret != 0){
						break;
					}
					if(i + 1 <= app.scr_btl_wait_idx){
						ret = 1;
					}
				}
			}		
			if(ret != 0){
				app.btl_eve_jmp_label = label;
				app.btl_dth_chr = -1;
				if(take != -1){
					app.btl_dth_chr = (short)take;
					// Leaves the saved character at 1 HP, and btl_dth_chr names that character.
					app.btl_chr_hp[app.btl_dth_chr] = 1;
				}
				btl_wait_jyoken_reset(app);
			}
		}
		return ret;
	}

	/// <summary>
	/// Maps a script character code to a battle slot index. Codes of 220 and above count from the
	/// first negative entry in scr_hensu[0x10d] to scr_hensu[0x110]. Codes 210 to 219 search those
	/// entries for the code minus 210. Any other code, or a failed search, gives 0.
	/// </summary>
	int btl_chr_idx_get(GameLib app, int num)
	{
		int i;
		int idx = 0;
		if(num >= 220){
			for(i = 0;i < 4;i++){
				if(app.scr_hensu[0x10d+i] < 0){
					break;
				}
			}
			// For example, entries 3, 5, -1, -1 give i = 2, so code 221 becomes 3.
			idx = i+(num-220);
		}
		else if(num >= 210){
			num -= 210;
			for(i = 0;i < 4;i++){
				// With entries 3, 5, -1, -1, code 215 looks for 5 and returns slot 1.
				if(app.scr_hensu[0x10d+i] == num){
					idx = (short)i;
					break;
				}
			}
			if(idx >= 4){
				idx = 0;
			}
		}
		return idx;
	}

	/// <summary>
	/// Type 210 gives one bit for each player slot, starting at bit 0. Any other type gives one bit
	/// for each enemy, placed above the player bits. For example, 4 players and 3 enemies give 0x0f
	/// and 0x70.
	/// </summary>
	int btl_chr_bit_mask_get(GameLib app, int typ)
	{
		int p_bit;
		int i;

		if(typ == 210){
			p_bit = 0;
			for(i = 0;i < shared_data.btl_ply_max;i++){
				p_bit <<= 1;
				p_bit |= 1;
			}
		}
		else {
			p_bit = 0;
			for(i = 0;i < app.btl_emy_max;i++){
				p_bit <<= 1;
				p_bit |= 1;
			}
			p_bit <<= shared_data.btl_ply_max;
		}
		return p_bit;
	}

	/// <summary>
	/// Returns the lowest set bit below btl_chr_max, for example 4 for 0x30, or -1 when none is
	/// set.
	/// </summary>
	int btl_chr_bit_num_get(GameLib app, int pbit)
	{
		int i;
		int ret = -1;
		for(i = 0;i < app.btl_chr_max;i++){
			if(((pbit>>i)&1) != 0){
				ret = i;
				break;
			}
		}
		return ret;
	}


	void msg_game_set(GameLib app)
	{
		int i;
		short objLink;
		int cmd_ret;
		int btlNum;
		int chr;
		btl_wait_jyoken_reset(app);
		// Steps past the current character so cmd_dat_get starts scanning from the next one.
		app.scr_msg_idx++;
		app.scr_hensu[0x114] = 2;
		for(;;){
			cmd_ret = cmd_dat_get(app,app.scr_data,app.scr_msg_idx);
			if(app.get_cmd == "G"){
				app.scr_hensu[277] = (short)app.get_dat;
			}
			else if(app.get_cmd == "P"){
				app.scr_hensu[0x13d] = (short)app.get_dat;
			}
			else if(app.get_cmd == "F"){
				app.scr_btl_field = (short)app.get_dat;
			}
			else if(app.get_cmd == "W"){
				// W opens a new slot, and the D, C and L commands that follow fill that same slot,
				// so W must come first. The reset allows at most 4 slots.
				app.scr_btl_wait_idx++;
				app.scr_btl_wait[app.scr_btl_wait_idx] = (short)app.get_dat;
			}
			else if(app.get_cmd == "D"){
				app.scr_btl_wait_dat[app.scr_btl_wait_idx] = app.get_dat;
			}
			else if(app.get_cmd == "C"){
				app.scr_btl_wait_chr[app.scr_btl_wait_idx] = (short)btl_chr_idx_get(app,app.get_dat);
			}
			else if(app.get_cmd == "L"){
				app.scr_btl_wait_label[app.scr_btl_wait_idx] = app.get_dat;
			}
			else if(app.get_cmd == "I"){
				app.btl_act_ring_ico |= (short)(1<<app.get_dat);
				// Selects the lowest allowed command among bits 0 to 6, even when the bit just
				// added is higher.
				for(i = 0;i <= 6;i++){
					if((1<<i&app.btl_act_ring_ico) != 0){
						app.selBtl = app.selBtlBk = (short)i;
						sel_ctrl_init(app,1,app.selBtl,3);
						break;
					}
				}
			}
			else if(app.get_cmd == "K" ||
					app.get_cmd == "TOP" ||
					app.get_cmd == "NXT"
				   ){
				// Only codes 210 to 223 are accepted. NXT writes to the second queue position, and
				// phase 5 moves both commands one position later.
				if(app.get_dat >= 210 && app.get_dat <= 223){
					chr = btl_chr_idx_get(app,app.get_dat);
					int dir = 0;
					if(app.get_cmd == "NXT"){
						dir = 1;
					}
					if(app.btl_pha == 5){
						dir++;
					}
					app.btl_que_chr_pos_ini[dir] = chr;
					btl_que_chr_pos_set(app,chr, dir);
				}
			}
			else if(app.get_cmd == "KS"){
				
			}
			else if(app.get_cmd == "COM"){
				// 4 enables the tutorial flag and then locks; 9 disables it and then unlocks. 2
				// and 3 only lock or unlock.
				switch(app.get_dat){
				case 0x04:
					app.btl_tut_flg = 1;
					goto case 2;
				case 0x02:
					app.scr_btl_sakusen_lock = 1;
					break;
				case 0x09:
					app.btl_tut_flg = 0;
					goto case 3;
				case 0x03:
					app.scr_btl_sakusen_lock = 0;
					break;
				case 0x05:
				case 0x06:
					app.btl_last_flg = (short)app.get_dat;
					break;
				case 7:
					app.que_irekae_lock = 1;
					break;
				}
			}
			else if(app.get_cmd == "US"){
				app.btl_skl_use_select = (short)app.get_dat;
			}
			else if(app.get_cmd == "ND"){
				btlNum = btl_chr_idx_get(app,app.get_dat);
				// Masking with 0x1f keeps the shift below 32 bits.
				app.btl_chr_no_death |= (1<<(btlNum&0x1f));
			}
			else if(app.get_cmd == "OD"){
				btlNum = btl_chr_idx_get(app,app.get_dat);
				app.btl_chr_one_death |= (1<<(btlNum&0x1f));
			}
			else if(app.get_cmd == "EC"){
				btlNum = btl_chr_idx_get(app,app.get_dat);
				app.btl_end_chr = btlNum;
			}
			else if(app.get_cmd == "TGT"){
				btlNum = btl_chr_idx_get(app,app.get_dat);
				app.btl_eve_target = (short)btlNum;
			}
			else if(app.get_cmd == "SC"){
				btlNum = btl_chr_idx_get(app,app.get_dat);
				app.btl_menu_sel_chr |= (1<<(btlNum&0x1f));
			}
			else if(app.get_cmd == "EX"){
				app.btl_skl_exe_sel |= (short)(1<<app.get_dat);
			}
			else if(app.get_cmd == "TK0I"){
				app.toki_btl_act_ring_ico[0] |= (short)((1<<app.get_dat)|SYS_KEY_BUTTON_MOVE_END);
			}
			else if(app.get_cmd == "TK1I"){
				app.toki_btl_act_ring_ico[1] |= (short)((1<<app.get_dat)|SYS_KEY_BUTTON_MOVE_END);
			}
			else if(app.get_cmd == "TK0US"){
				app.toki_btl_skl_use_select[0] = (short)app.get_dat;
			}
			else if(app.get_cmd == "TK1US"){
				app.toki_btl_skl_use_select[1] = (short)app.get_dat;
			}
			// Continues from where the parser stopped. A return of 1 means a backslash ended the
			// command list.
			app.scr_msg_idx = app.str_num_idx;
			if(cmd_ret != 0){
				break;
			}
		}
		// After the closing backslash, 'K' skips two bytes. 'E' pauses message reading and saves
		// the index in scr_msg_idx_mem, which msg_jmp_chk restores on a same-map jump.
		objLink = (short)(app.scr_data[app.scr_msg_idx+1]&0xff);
		if(objLink == 'K'){ // K
			app.scr_msg_idx += 2;
		}
		else if(objLink == 'E'){ // E
			app.scr_msg_idx_mem = app.scr_msg_idx;
			app.scr_msg_idx = -1;
		}

		// name_win_cod is set to 99 unless command G set scr_hensu[277] to 5.
		if(app.scr_hensu[277] != 5){
			app.name_win_cod = 99;
		}
		bup_set(app,0,3);
		app.sftKeyChg = app.sftKeyChg2 = 0;
	}

	/// <summary>
	/// Returns the lowest allowed command bit among bits 0 to 15, or 0 when none is set, which
	/// looks the same as bit 0.
	/// </summary>
	int btl_cmd_sel_get(GameLib app)
	{
		int i;
		int sel = 0;
		if(app.btl_act_ring_ico != 0){
			for(i = 0;i < 16;i++){
				if((app.btl_act_ring_ico&(1<<i)) != 0){
					sel = i;
					break;
				}
			}
		}
		return sel;
	}

	void btl_cmd_sel_set(GameLib app, int sel)
	{
		// Commands of 8 or higher leave the selection unchanged.
		if (sel<0x08){
			sel_ctrl_init(app,1,sel,8);
		}
	}

	/// <summary>
	/// Turns a finished choice into a pending jump, then performs any pending jump. A jump within
	/// the current map moves the message index and may warp the character. A jump to another map
	/// fills the worp fields for a map change.
	/// </summary>
	void msg_jmp_chk(GameLib app)
	{
		int map_jmp;
		
		if(app.msg_if_jyoken != -1){
			// Only choices 0 and 1 that are below msg_if_jmp_cnt and have a positive label jump;
			// the choice is cleared in every case.
			if(app.msg_if_jyoken >= 0 && app.msg_if_jyoken <= 1 &&
				app.msg_if_jyoken < app.msg_if_jmp_cnt &&
				app.msg_if_jmp_lavel[app.msg_if_jyoken] > 0){
				// A nonzero address flag makes the label a direct script offset (mode 3) rather
				// than a label number to search for (mode 1).
				if(app.msg_if_jmp_lavel_adr[app.msg_if_jyoken] != 0){
					app.msg_jmp_flg = 3;
				}
				else {
					app.msg_jmp_flg = 1;
				}
				app.msg_jmp_lavel = app.msg_if_jmp_lavel[app.msg_if_jyoken];
				app.msg_jmp_map = app.msg_if_jmp_map[app.msg_if_jyoken];
				app.msg_jmp_x = app.msg_if_jmp_x[app.msg_if_jyoken];
				app.msg_jmp_y = app.msg_if_jmp_y[app.msg_if_jyoken];
				app.msg_jmp_muki = app.msg_if_jmp_muki[app.msg_if_jyoken];
			}
			app.msg_if_jyoken = -1;
			app.uin_sindo = app.sel_idx = app.uin_cnt = app.uin_cnt_max = 0;
		}

		if(app.msg_jmp_flg != 0){
			// Labels from 10000 to 10169 also switch the map message event; for example, 10005
			// selects event 5 after flg_eve_sys_set runs for the old event.
			map_jmp = app.msg_jmp_lavel-10000;
			if(map_jmp >= 0 && map_jmp < 170){
				flg_eve_sys_set(app,app.scr_hensu[275]); // event sys set flg
				app.map_msg_eve = app.scr_hensu[275] = (short)map_jmp; // map jump msg_eve
			}
			app.scr_hensu[293] = (short)app.msg_jmp_lavel; // msg no.jump
			if (app.msg_jmp_map == app.scr_hensu[299]){
				// Restores the index saved when an 'E' ended a command block.
				if(app.scr_msg_idx == -1){
					app.scr_msg_idx = app.scr_msg_idx_mem; // msg back
				}
				if(app.msg_jmp_flg == 3){
					app.scr_msg_idx = app.msg_jmp_lavel;
				}
				else if(app.msg_jmp_flg == 2){ // add jump
					// Mode 2 searches from the offset in scr_hensu[306], while mode 1 searches
					// from the current index; a label that is not found leaves scr_msg_idx at -1.
					app.scr_msg_idx = chk_scr_msg(app,app.scr_hensu[306],app.msg_jmp_lavel);
				}
				else {
					app.scr_msg_idx = chk_scr_msg(app,app.scr_msg_idx,app.msg_jmp_lavel);
				}
				// Coordinates are tile units scaled by 60, and a negative x means no warp. x is
				// reset to -1 so the warp happens only once.
				if(app.msg_jmp_x >= 0){
					// gpc jump position set
					chara_worp(app,(short)(app.msg_jmp_x*60),(short)(app.msg_jmp_y*60),
								   (sbyte)app.msg_jmp_muki);
					app.msg_jmp_x = -1;
				}
				app.scr_hensu[293] = 9999;
			}
			else {
				// A different map is handled by the warp system: worpFlg 2 and mes_worp_flg 1 mark
				// it as a message-driven warp to the target tile.
				app.scr_hensu[6] = 6;
				app.worpPosX = app.msg_jmp_x*60;
				app.worpPosY = app.msg_jmp_y*60;
				app.worpMuki = (sbyte)app.msg_jmp_muki;
				app.worpMap = app.msg_jmp_map;
				app.worpFlg = 2;
				app.mes_worp_flg = 1;
			}
			app.msg_jmp_flg = 0;
			app.uin_sindo = app.sel_idx = app.uin_cnt = app.uin_cnt_max = 0;
		}
	}


}
