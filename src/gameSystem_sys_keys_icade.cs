/*
 * Builds a keypad-navigable grid from the on-screen buttons in sys_button_key and turns button and
 * key input into the shared joystick bitmasks. check_dim_key_get sorts active buttons into the
 * rows of a ten-column table, check_key_dim_tbl. dim_key_csr_move walks a cursor over that table,
 * wrapping at edges, and raises edge bits in shared_data when tag_typ_flg allows. sys_key_resize
 * and sys_key_chk grow button hit areas into free space and turn pointer positions into joy bits,
 * while sys_key_time_chk expires buttons whose lifetime runs out. The icade_ methods map physical
 * buttons to joy bits, cursor moves and option-screen key swaps, using the button assignment
 * stored in sys_save slots 102 to 108.
 */
using UnityEngine;

public partial class gameSystem {

	/**
	@param	addx	移動方向x
	@param	addy	移動方向y
	*/
	private void dim_key_csr_move(int addx, int addy) {
		// Does nothing until check_dim_key_get has built at least one row. h and h2 keep the
		// starting cell, so the selection is updated only when the cursor really lands somewhere
		// new.
		if (check_key_dim_y > 0) {
			if (addx != 0 || addy != 0) {
				int i, j, h = check_dim_key_csr_x, h2 = check_dim_key_csr_y;
				check_dim_key_csr_x += addx;
				check_dim_key_csr_y += addy;
				// Vertical wrap: moving up from row 0 lands on the last row, and moving down past
				// the last row lands on row 0.
				while (check_dim_key_csr_y < 0) {
					check_dim_key_csr_y += check_key_dim_y;
			}
				while (check_dim_key_csr_y >= check_key_dim_y) {
					check_dim_key_csr_y = 0;
				}
				// Moving left from column 0 goes to column 9, the last table column, and the skip
				// loop below walks back to the row's last filled cell. Example: in a row of three
				// buttons, a left move from x 0 gives x 9; cells 9 to 3 hold -1, so x steps down
				// to 2 and i ends at -1.
				while (check_dim_key_csr_x < 0) {
					check_dim_key_csr_x += 10;
				}
				// i and j record whether the skip loop wrapped or stepped horizontally or
				// vertically. They stay 0 when the target cell already holds a button.
				i = j = 0;
				// Skips empty cells (-1). Moving right onto an empty cell wraps to column 0.
				// Moving left, or any move when icade_cur_loop_typ is 0, steps left until a filled
				// cell, so a vertical move into a shorter row lands on its last button. With
				// icade_cur_loop_typ 1, vertical moves also wrap down to row 0 or step up. The x
				// and y checks end the lookup once a step goes below zero.
				while ( check_dim_key_csr_x >= 0 && check_dim_key_csr_y >= 0 && check_key_dim_tbl[check_dim_key_csr_x][check_dim_key_csr_y] == (-1)) {
					if (addx > 0) {
						check_dim_key_csr_x = 0;
						i = 1;
					} else if (addx < 0 || icade_cur_loop_typ == 0) {
						check_dim_key_csr_x --;
						i = (-1);
					}
					if (icade_cur_loop_typ == 1) {
						if (addy > 0) {
							check_dim_key_csr_y = 0;
							j = 1;
						}else if (addy < 0) {
							check_dim_key_csr_y--;
							j = (-1);
						}
					}
				}
				// A step below zero is clamped back to the first column or row.
				if (check_dim_key_csr_x < 0) {
					check_dim_key_csr_x = 0;
				}
				if (check_dim_key_csr_y < 0) {
					check_dim_key_csr_y = 0;
				}
				// Defaults to the move sound in icade_cur_snd_ok; it is cleared below when the
				// move raises edge bits instead.
				int snd = icade_cur_snd_ok;
				if (i != 0 || j != 0) {
					// Builds edge bits only for directions enabled in tag_typ_flg. A right wrap
					// (positive i) gives 64 when flag 8192 is set, a negative i gives 128 with
					// 16384, a downward wrap gives 8 with 32768, and an upward step gives 1 with
					// 65536.
					long key = 0;
					if (i > 0 && (tag_typ_flg & 8192) > 0) {
						key |= 64;
					}else if (i < 0 && (tag_typ_flg & 16384) > 0) {
						key |= 128;
					}
					if (j>0 && (tag_typ_flg & 32768) > 0) {
						key |= 8;
					}else if (j<0 && (tag_typ_flg & 65536) > 0) {
						key |= 1;
					}
					// Edge bits go into both trigger masks and icade_joy_mem, and the cell reached
					// is kept in icade_page_over_x and icade_page_over_y.
					if (key != 0) {
						shared_data.joyTrg |= key;
						shared_data.joyAddTrg |= key;
						icade_joy_mem |= key;
						icade_page_over = 1;
						icade_page_over_x = check_dim_key_csr_x;
						icade_page_over_y = check_dim_key_csr_y;
						snd = 0;
					}
				}
				// A changed cell updates the selection only when dim_key_flg is on, which a tag-1
				// request in sys_key_req_num_tag sets.
				if (h != check_dim_key_csr_x || h2 != check_dim_key_csr_y) {
					if (dim_key_flg != 0) {
						icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y,snd);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilds check_key_dim_tbl from the active buttons on every call. chk_dim_near_idx returns
	/// the buttons in order of quantized y, then x, and a new row starts whenever a button's
	/// quantized y exceeds the previous one's. The x and y max fields end up holding the widest row
	/// and the row count. Example: buttons at (0,0), (40,0) and (0,40) quantize to (0,0), (10,0)
	/// and (0,10), giving row 0 with two cells and row 1 with one.
	/// </summary>
	private void check_dim_key_get() {
		int f = 0, h = 0, h2 = 0, h3;
		check_key_dim_min_idx = -1;
		check_key_dim_x = check_key_dim_y = 0;
		check_key_dim_x_max = check_key_dim_y_max = 0;
		while (f == 0) {
			h3 = chk_dim_near_idx(check_key_dim_min_idx);
			// The first button found starts cell (0,0) without a row check.
			if (check_key_dim_min_idx == -1 && h3 != -1) {
				check_key_dim_sx = 0;
				check_key_dim_sy = 0;
				check_key_dim_min_idx = h3;
			} else if (h3 != -1) {
				h = (int) sys_button_key[h3, 0] / 4;
				h2 = (int) sys_button_key[h3, 1] / 4;
				// A quantized y larger than the previous button's closes the current row, filling
				// its unused columns with -1.
				if (h2 > check_key_dim_min_y) {
					for (int j2 = check_key_dim_x; j2 < 10; j2++) {
						check_key_dim_tbl[j2][check_key_dim_y] = -1;
					}
					check_key_dim_y++;
					check_key_dim_y_max = check_key_dim_y;
					if (check_key_dim_x_max < check_key_dim_x) {
						check_key_dim_x_max = check_key_dim_x;
					}
					check_key_dim_x = 0;
				}
				check_key_dim_min_idx = h3;
			} else {
				f = 1;
			}
			// Stores the button index in the current cell and remembers its quantized position for
			// the next row check.
			if (f == 0 && check_key_dim_min_idx != -1) {
				check_key_dim_tbl[check_key_dim_x][check_key_dim_y] = check_key_dim_min_idx;
				check_key_dim_min_x = (int)sys_button_key[check_key_dim_min_idx, 0] / 4;
				check_key_dim_min_y = (int)sys_button_key[check_key_dim_min_idx, 1] / 4;
				check_key_dim_x++;
			}
		}
		// Closes the last row, which is still open; with no buttons at all the row count stays 0.
		if (check_key_dim_x > 0) {
			for (int i2 = check_key_dim_x; i2 < 10; i2++) {
				check_key_dim_tbl[i2][check_key_dim_y] = -1;
			}
			check_key_dim_y++;
			check_key_dim_y_max = check_key_dim_y;
			if (check_key_dim_x_max < check_key_dim_x) {
					check_key_dim_x_max = check_key_dim_x;
				}
		}
		// A pending cursor number in check_dim_key_csr_num is placed on the grid once
		// check_dim_key_csr_num_chg_wait reaches 0. A negative wait becomes 0 as soon as the grid
		// is non-empty, and a positive wait counts down by one per call.
		if(check_dim_key_csr_num != -1) {
			if (check_dim_key_csr_num_chg_wait < 0 && check_key_dim_x_max > 0 && check_key_dim_y_max > 0) {
				check_dim_key_csr_num_chg_wait = 0;
			}
			if (check_dim_key_csr_num_chg_wait == 0) {
				if (check_key_dim_x_max > 0 && check_key_dim_y_max > 0) {
					int j3, k2;
					int f2 = 0;
					j3 = k2 = 0;
					h2 = 0;
					// Searches row by row for the cell whose button carries the wanted number in
					// column KEY_DIR_0; if nothing matches, the cursor goes to (0,0).
					for (; h2 < check_key_dim_y_max; h2++) {
						h = 0;
						for (; h < check_key_dim_x_max; h++) {
							check_key_dim_min_idx = check_key_dim_tbl[h][h2];
							if (check_key_dim_min_idx != -1) {
								int i3;
								i3 = (int)sys_button_key[check_key_dim_min_idx, KEY_DIR_0];
								if (i3 == check_dim_key_csr_num) {
									j3 = h;
									k2 = h2;
									f2 = 1;
									break;
								}
							}
						}
						if (f2 != 0) {
							break;
						}
					}
					check_dim_key_csr_x = j3;
					check_dim_key_csr_y = k2;
				} else {
					check_dim_key_csr_x = check_dim_key_csr_y = 0;
				}
				// The request is consumed whether or not a match was found.
				check_dim_key_csr_num = -1;
			} else if (check_dim_key_csr_num_chg_wait > 0) {
				check_dim_key_csr_num_chg_wait--;
			}
		}
	}
	
	/**
	 * @param	idx	基準idx
	 * @return	次のidx -1:なし
	 */
	private int chk_dim_near_idx(int idx) {
		// Returns the active button with the smallest scan key greater than the reference
		// button's, where scan key = (y/4) * SYS_KEY_BUTTON_MOVE_END + x/4. With idx -1 the
		// reference key is -1, so the first button in scan order is returned. Only the button
		// types listed in column 11 take part. When two buttons share a scan key, the lower index
		// is returned, and the other is never returned afterwards because the next search needs a
		// strictly larger key.
		int i,key;
		int max = 9999999,kx=0,ky=0;
		int  ret_idx = -1;
		if (idx != -1) {
			kx = (int)sys_button_key[idx, 0] / 4;
			ky = (int)sys_button_key[idx, 1] / 4;
			// idx is reused to hold the reference scan key.
			idx = (ky * SYS_KEY_BUTTON_MOVE_END) + kx;
		}
		for (i=0;i<KEY_ALL_WORK_IDX;i++) {
			if (sys_button_key[i, KEY_DIR_0] != -1) {
				int key_typ = (int)sys_button_key[ i,11];
				switch (key_typ) {
				case 10:
				case 12:
				case 13:
				case 14:
				case 15:
				case 16:
				case 17:
				case 18:
				case 19:
				case 20:
				case 21:
				case 22:
				case 23:
				case 24:
				case 25:
				case 26:
				case 27:
				case 28:
				case 29:
				case 30:
				case 31:
				case 32:
				case 33:
				case 34:
				case 35:
				case 36:
				case 37:
				case 38:
				case 39:
				case 40:
				case 41:
				case 42:
					kx = (int)sys_button_key[i, 0]/4;		//x
					ky = (int)sys_button_key[i, 1]/4;		//y
					key = (ky * SYS_KEY_BUTTON_MOVE_END) + kx;
					if (key < max && key > idx) {
						max = key;
						ret_idx = i;
					}
					break;
				}
			}
		}
		return ret_idx;
	}
	
	/**@brief サイズ見直し*/
	private void sys_key_resize() {
		// Recomputes each active button's hit rectangle (columns 0 to 3: x, y, width, height) from
		// its base rectangle in columns 4 to 7, then grows it.
		int i=0;
		int j,kk,k;
		for (;i<KEY_ALL_WORK_IDX;i++) {
			int key_dir = (int)sys_button_key[ i,KEY_DIR_0];
			if (key_dir != -1) {
				sys_button_key[ i,0] = sys_button_key[i,4];
				sys_button_key[ i,1] = sys_button_key[i,5];
				sys_button_key[ i,2] = sys_button_key[i,6];
				sys_button_key[ i,3] = sys_button_key[i,7];
			}
		}
		// Runs KEY_DIR_3 passes. In each pass every button tries to grow one unit on each side,
		// and a side's growth is kept only if the grown rectangle overlaps no other active button
		// whose KEY_DIR_1 tag is not 5. Lower indices grow first within a pass, so they take
		// contested space first. Example: with a right edge at 30 and a neighbour starting at 35,
		// the strict overlap test lets edges touch, so the edge reaches 35 after five passes.
		for (kk=0;kk<KEY_DIR_3;kk++) {
			i = 0;
			for (;i<KEY_ALL_WORK_IDX;i++) {
				int key_dir = (int)sys_button_key[ i, KEY_DIR_0];
				if (key_dir != -1) {
					//各方向チェック
					for (k=0;k<4;k++) {
						// Coordinates are read again for each side, so growth from an earlier side
						// in the same pass is kept.
						int x = (int)sys_button_key[ i, 0];
						int y = (int)sys_button_key[ i, 1];
						int x2 = (int)sys_button_key[ i, 0] + (int)sys_button_key[i, 2];
						int y2 = (int)sys_button_key[ i, 1] + (int)sys_button_key[i, 3];
						bool chk = false;
						switch (k) {
						case 0:
							x = x - 1;		//左
							break;
						case 1:
							y = y - 1;		//上
							break;
						case 2:
							x2 = x2 + 1;		//右
							break;
						case 3:
							y2 = y2 + 1;		//下
							break;
						}
						//全方向チェック
						for (j = 0; j < KEY_ALL_WORK_IDX; j++) {
							int key_dir2 = (int)sys_button_key[j, KEY_DIR_0];
							int key_typ2 = (int)sys_button_key[j, KEY_DIR_1];
							if (key_dir2 != -1 && i != j && key_typ2 != 5) {
								int x1g = (int)sys_button_key[j, 0];
								int y1g = (int)sys_button_key[j, 1];
								int x2g = (int)sys_button_key[j, 0] + (int)sys_button_key[j, 2];
								int y2g = (int)sys_button_key[j, 1] + (int)sys_button_key[j, 3];
								if (x < x2g && x2 > x1g && y < y2g && y2 > y1g) {
									chk = true;
									break;
								}
							}
						}
						if (chk == false) {
							sys_button_key[ i, 0] = x;
							sys_button_key[ i, 1] = y;
							sys_button_key[ i, 2] = x2 - x;
							sys_button_key[ i, 3] = y2 - y;
						}
					}
				}
			}
		}
	}

	/** @brief 	システムキー判定*/
	private void sys_key_chk(int x, int y, int action) {
		// Only actions 1, 2 and 3 are handled. Action 2 just recomputes hit areas, while actions 1
		// and 3 also fire the buttons under the point.
		int i;
		int wait = 0;
		GameLib l_gs = gameLibWork;

		switch (action) {
		case 1:
		case 3:	
		case 2:	
			break;
		default:
			return;
		}
		// Hit areas are rebuilt before testing, so the grown rectangles decide what the point
		// hits.
		sys_key_resize();
		for (i=0;i<KEY_ALL_WORK_IDX;i++) {
			int key_x = (int)sys_button_key[ i, KEY_DIR_0];
			// A point inside several overlapping buttons fires each of them in index order,
			// subject to the tag-5 rule below.
			if (key_x != -1 && x >= sys_button_key[ i, 0] && x < sys_button_key[ i, 0] + sys_button_key[ i, 2]
				&& y >= sys_button_key[ i, 1] && y < sys_button_key[ i, 1] + sys_button_key[ i, 3]) {
				//--選択
				if (action == 1 || action == 3) {
					bool ok = false;
					long key;
					// Tag 1 also moves the selection to the button's cursor number.
					int key_tag = (int)sys_button_key[ i,KEY_DIR_1];
					switch (key_tag) {
					case 1:
						l_gs.selNum = shared_data._selNum = key_x;
						ok = true;
						break;
					default:
						ok = true;
						break;
					}
					// Once a button has already produced input, a tag-5 button ends the whole
					// scan.
					if (wait > 0) {
	    		    	//二つ目からcsr選択キーは効かない
	                	if (sys_button_key[ i,KEY_DIR_1] == 5) {
							break;
	                   	}
	                }
					if (ok &&  icade_not_flip_flg == 0) {
	                	// The joy bit is 1 shifted left by column 11. Held state (joy, joyAdd) is
	                	// set only while icade_btn_on_cnt is positive, and trigger bits are set
	                	// only for action 1. icade_joy_mem gets the bit in every case that reaches
	                	// here.
	                	key = 1L << (int)sys_button_key[ i, 11];
	                	if (icade_btn_on_cnt > 0) {
		                   	shared_data.joy |= key;
		                  	shared_data.joyAdd |= key;
		    	          	if (action == 1) {
			                	shared_data.joyTrg |= key;
			                 	shared_data.joyAddTrg |= key;
								shared_data.menu_select_flg=1;
							}
		                   	wait++;
	                	}
	                	icade_joy_mem |= key;
					}
				}
			}
		}
	}

	/**@brief	時間切れチェック*/
	private void sys_key_time_chk() {
		// Column 14 is each button's remaining lifetime and drops by one per call. At 0 or below
		// the slot is freed by setting KEY_DIR_0 to -1, so a button vanishes unless column 14 is
		// refilled.
		int i;
		for (i=0;i<KEY_ALL_WORK_IDX;i++) {
			int key_dir = (int)sys_button_key[ i, KEY_DIR_0];
			if (key_dir != -1) {
				sys_button_key[ i,14]--;
				if (sys_button_key[ i,14]<=0) {
					sys_button_key[ i,KEY_DIR_0] = -1;
				}
			}
		}
	}

	/**
	 * @param	num	選択中
	 * @param	tag		選択タグ
	 */
	private void sys_key_req_num_tag(int num, int tag) {
		// Tag 0 leaves the flags alone. Any other tag adds a bit to tag_typ_flg, which
		// dim_key_csr_move reads for its edge bits and which is never cleared here; tag 1 also
		// turns on dim_key_flg.
		if (tag != 0) {
			int tmp = tag;
			switch (tmp) {
			case 1:
				dim_key_flg = 1;
				break;
			}
			tag_typ_flg |= (1 << (tag & KEY_DIR_19));
		}
		sys_key_req_num = num;
		sys_key_req_tag = tag;
	}
	
	//===============以下iCade対応========================
	private void icade_btn_data_init() {
		// Writes the default button assignment into sys_save slots 102 to 108, one slot per entry,
		// stopping at the -1 terminator.
		int i;
		GameLib l_gs = gameLibWork;
		short[] dat= new short[]{9, 11, 4, 8, 10, 7, 5, -1};
		for (i=0;dat[i]!=-1;i++) {
			shared_data.sys_save[102+i] = (sbyte)dat[i];
		}
	}

	/// <summary>
	/// Reports that defaults are needed when any of slots 102 to 108 holds 0.
	/// </summary>
	private bool icade_btn_data_init_chk() {
		bool ret = false;
		if (shared_data.sys_save[102] == 0) {
			ret = true;
		}else{
			for (int i=102;i<=108;i++) {
				if (shared_data.sys_save[i] == 0) {
					ret = true;
					break;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// The grid must be rebuilt before the cursor logic runs, so that the move reads the current
	/// button layout.
	/// </summary>
	private void icade_key_ctrl() {
		check_dim_key_get();
		dim_key_move_ctrl();
	}
	/// <summary>
	/// Clears every pending per-button action request.
	/// </summary>
	private void icase_joy_act_clr() {
		int i;
		for (i=0;i<KEY_DIR_0;i++) {
			icade_joy_act[i]=(sbyte)0;
		}
	}
	/// <summary>
	/// Maps a key code to its table row, the row to a button index, and queues the action for that
	/// button; unknown key codes are ignored.
	/// </summary>
	private void xplay_btn_act_req(int keyCode, int type) {
		int tbl_idx = icade_key_code_tbl_idx_get(keyCode);
		if(tbl_idx != -1) {
			int use_idx = icade_key_code_idx_get(tbl_idx);
			icase_joy_act_req_set(use_idx,type);
		}
	}
	/// <summary>
	/// idx is a sys_save slot from 102 to 108, and the button stored in that slot receives the
	/// action.
	/// </summary>
	private void icase_joy_act_req(int idx, int type) {
		if (idx >= 102 && idx <= 108) {
			int use_idx = shared_data.sys_save[idx];
			icase_joy_act_req_set(use_idx,type);
		}
	}
	/// <summary>
	/// Only buttons from 4 up that allow overrides (icade_joy_act_chk non-zero) accept requests.
	/// type is stored plus one, so 0 keeps meaning no request.
	/// </summary>
	private void icase_joy_act_req_set(int idx, int type) {
		if (idx >= 4 && idx < KEY_DIR_0 && icade_joy_act_chk[idx] != (sbyte)0) {
			icade_joy_act[idx]=(sbyte)(type + 1);
		}
	}
	/// <summary>
	/// Returns the joy bits for button idx from row icade_joy_data_idx[idx] of icade_joy_tbl.
	/// Buttons without overrides always read column 0. Override buttons read column t-1 only while
	/// action t is queued and return 0 otherwise; for example, a queued action 2 reads column 1.
	/// </summary>
	private long icase_joy_act_chk(int idx) {
		int idx_def;
		long key = 0;
		idx_def = icade_joy_data_idx[idx];
		/**@var icade_joy_act
		0:通常出力
		1:AッタチでＹに変更
		2:Yにu_typ_bit0
		*/
		if (icade_joy_act_chk[idx] != (sbyte)0) {
			int t = (int)icade_joy_act[idx];
			if (t>0) {
				key = icade_joy_tbl[idx_def][t-1];
			}
		}else {
			key = icade_joy_tbl[idx_def][0];
		}
		return key;
	}
	/// <summary>
	/// Rebuilds the lookup used by icase_joy_act_chk from the saved assignment. Buttons 0 to 3 map
	/// to rows 0 to 3 without overrides. Each button from 4 up that is found in slots 102 to 108
	/// maps to row 4 plus its slot offset, with overrides allowed only for slots 105 to 108.
	/// Example: sys_save[105] = 7 gives button 7 row 7 with overrides on. Buttons not found keep
	/// their previous entries, and pending actions are cleared at the end.
	/// </summary>
	private void icade_joy_data_work_set() {
		int i,j,idx,d_idx;
		GameLib l_gs;
		sbyte[] tbl = new sbyte[]{0,0,0, 1,1,1,1};
		l_gs = gameLibWork;
		icade_joy_data_idx[0] = (sbyte)0;
		icade_joy_data_idx[1] = (sbyte)1;
		icade_joy_data_idx[2] = (sbyte)2;
		icade_joy_data_idx[3] = (sbyte)3;
		icade_joy_act_chk[0] = (sbyte)0;
		icade_joy_act_chk[1] = (sbyte)0;
		icade_joy_act_chk[2] = (sbyte)0;
		icade_joy_act_chk[3] = (sbyte)0;
		for (i=4;i<KEY_DIR_0;i++) {
			idx = -1;
			for (j=102;j<=108;j++) {
				if (shared_data.sys_save[j] == i) {
					idx = j;
					break;
				}
			}
			if (idx != -1) {
				d_idx = (int)(idx - 102);
				icade_joy_data_idx[i] = (sbyte) (4 + d_idx);
				icade_joy_act_chk[i] = (sbyte) tbl[d_idx];
			}
		}
		icase_joy_act_clr();
	}

	/**
	 * @param[in] btnNum	キー番号
	 * @return	入力キー
	 */
	private long icade_joy_data_get(int btnNum) {
		// Returns the OR of the joy bits of the pressed buttons in the mask. The mask is one
		// button when btnNum is below KEY_DIR_0, otherwise bits 0 to 11. The escape and menu flags
		// are reset first and set when a button's entry is -2 or -3; those values are not added to
		// the bits. A negative btnNum or a set icade_not_flip_flg returns 0.
		int i,k;
		long key = 0;
		code_escape_on = code_menu_on = false;
		if (btnNum < 0 || icade_not_flip_flg != 0) {
			return 0;
		}
		if (btnNum >= KEY_DIR_0) {
			k = 4095;
		}else {
			k = (1 << btnNum);
		}
		for (i=0;i<KEY_DIR_0;i++) {
			if ((k&(1<<i)) != 0 && icade_button_selected[i]) {
				long key_tst = icase_joy_act_chk(i);
				if (key_tst == -2) {
					code_escape_on = true;
				}else if (key_tst == -3) {
					code_menu_on = true;
				}else if (key_tst != 0) {
					key |= key_tst;
				}
			}
		}
		return key;
	}
	/**
	 * @param[in] typ	タイプ
	 * @param[in] dat	値
	 * @return	見つからない場合-1
	 */
	private int sys_button_key_idx_get(int typ, int dat) {
		// Returns the first active slot whose column typ equals dat, or -1.
		int i;
		int ret = -1;
		for (i=0;i<KEY_ALL_WORK_IDX;i++) {
			if (sys_button_key[ i, KEY_DIR_0] != -1 && sys_button_key[ i, typ] == dat) {
				ret = i;
				break;
			}
		}
		return ret;
	}
	/// <summary>
	/// Returns the joy bit (1 shifted left by column 11) of the first active button with this
	/// KEY_DIR_1 tag. It returns 0 for tag 0, for no matching button, or for a column-11 value of
	/// 0.
	/// </summary>
	private long dim_key_tag_joy_get(int tag) {
		long key = 0;
		if (tag != 0) {
			int idx = sys_button_key_idx_get(KEY_DIR_1, tag);
			if (idx != -1) {
				int joy_typ = (int)sys_button_key[ idx, 11];
				if (joy_typ != 0) {
					key = 1L << joy_typ;
				}
			}
		}
		return key;
	}
	/**
	 * @param[in] tag_flg	タグ
	 * @return	ボタン
	 */
	private long dim_key_tag_dir_btn_get(int tag_flg) {
		// Picks at most one button per axis: button 0 with tag bit 7 wins over button 2 with bit
		// 9, and button 3 with bit 10 wins over button 1 with bit 8. Each chosen tag is turned
		// into its button's joy bit.
		long key=0;
		int typ = 0;
		if ((tag_flg&(1 << 7)) != 0 && icade_button_selected[0]) {
			typ = 7;
		}else if ((tag_flg&(1 << 9)) != 0 && icade_button_selected[2]) {
			typ = 9;
		}
		key |= dim_key_tag_joy_get(typ);
		typ = 0;
		if ((tag_flg&(1 << 10)) != 0 && icade_button_selected[3]) {
			typ = 10;
		}else if ((tag_flg&(1 << 8)) != 0 && icade_button_selected[1]) {
			typ = 8;
		}
		key |= dim_key_tag_joy_get(typ);
		return key;
	}
	/**@param[in]	x
	@param[in]	y
	@return	csr_num -1:NOT*/
	private int icade_pos_num_get(int x, int y) {
		// Returns the cursor number of the button in grid cell (x, y), or -1 for an empty cell.
		int idx;
		int csr_num;
		GameLib l_gs = gameLibWork;
		idx = check_key_dim_tbl[x][y];
		csr_num = -1;
		if (idx != -1) {
			csr_num = (int)sys_button_key[idx, KEY_DIR_0];
		}
		return csr_num;
	}
	/**@param[in]	x
	@param[in]	y*/
	private void icade_csr_move_num_set(int x, int y, int snd) {
		// Sets the selection only for a non-empty cell with a non-negative number, and plays the
		// sound only when snd is non-zero.
		int csr_num;
		GameLib l_gs = gameLibWork;
		csr_num = icade_pos_num_get(x, y);
		if (csr_num >= 0) {
			l_gs.selNum = shared_data._selNum = csr_num;
			if (snd != 0) {
				snd_req_sub(l_gs, KEY_DIR_3, 1);
			}
		}
	}
	
		/**
		 * @param	idx_cnt_tbl	行間の項目数(0になるまで処理)
		 * @param	syssave_idx_tbl	行ごとのsys_save_idx
		 * @param	typ_tbl	行ごとのタイプ
		 */
	private void icade_opt_chk(sbyte[] idx_cnt_tbl, sbyte[] syssave_idx_tbl, sbyte[] typ_tbl) {
		// Handles the cursor on a screen laid out as rows of options. idx_cnt_tbl gives each row's
		// option count, syssave_idx_tbl the sys_save slot holding each row's value, and typ_tbl
		// each row's kind. A pending icade_btn_num_trg is handled once and then set back to -1.
		int idx;
		int chg_idx;
		GameLib l_gs;
		int k2,chk_idx,n,chg_syssave_idx,chg_syssave_idx_num,i2;
		if (icade_btn_num_trg != -1) {
			if (icade_btn_num_trg == 1) {
				// Trigger 1 at column 0 wraps to the row's last option without changing the
				// selection; anywhere else it silently syncs the selection to the current cell.
				// Trigger 3 does the same at the row's last column.
				if (check_dim_key_csr_x == 0) {			//左端から
					check_dim_key_csr_x = idx_cnt_tbl[check_dim_key_csr_y] - 1;
				}else {
					icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y, 0);
				}
			}else if (icade_btn_num_trg == 3) {
				if (check_dim_key_csr_x == idx_cnt_tbl[check_dim_key_csr_y] - 1) {			//右端から
					check_dim_key_csr_x = 0;
				}else {
					icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y, 0);
				}
			}
			// Triggers 0 and 2 put the cursor on the row's stored value from sys_save, or on
			// column 0 for type-1 rows, and select it.
			if (icade_btn_num_trg == 0 || icade_btn_num_trg == 2) {
				l_gs = gameLibWork;
				int typ = 0;
				if (typ_tbl != null) {
					typ = (int)typ_tbl[check_dim_key_csr_y];
				}
				long i = syssave_idx_tbl[check_dim_key_csr_y];
				switch (typ) {
				case 1:
					check_dim_key_csr_x = 0;
					break;
				default:
					check_dim_key_csr_x = (int)shared_data.sys_save[i];
					break;
				}
				icade_csr_move_num_set(check_dim_key_csr_x, check_dim_key_csr_y, 0);
			}
			icade_btn_num_trg = -1;
		}
		// Key swap: finds the row holding option icade_opt_chg_num by summing row counts. Example:
		// with counts {3, 4, ...} and option 5, 5 >= 3 moves on with k2 = 3, and 5 < 7 stops at
		// row 1. The counts must sum past icade_opt_chg_num for the loop to stop inside the table.
		if (icade_opt_chg_btn != -1 && typ_tbl != null) {			//キーコンフィグ入替
			l_gs = gameLibWork;
			idx = 0;
			k2 = n = 0;
			for (;;) {
				n = (int)idx_cnt_tbl[idx];
				if (icade_opt_chg_num >= k2 + n) {
					k2 += n;
					idx++;
					continue;
				}
				break;
			}
			chg_idx = idx;
			chg_syssave_idx = (int)syssave_idx_tbl[chg_idx];
			chg_syssave_idx_num = (int)shared_data.sys_save[chg_syssave_idx];
			// If that row does not already hold the requested button, the other type-1 row holding
			// it gets this row's button and this row gets the requested one, so each button stays
			// on one row. The scan stops at a zero slot number. Each swap plays a sound, saves
			// sys_save and rebuilds the button mapping.
			if (chg_syssave_idx_num != icade_opt_chg_btn) {
				idx = 0;
				for (; syssave_idx_tbl[idx] != (sbyte)0; idx++) {
					if (chg_idx != idx && typ_tbl[idx] == 1) {
						chk_idx = (int)syssave_idx_tbl[idx];
						i2 = (int)shared_data.sys_save[chk_idx];
						if (i2 == icade_opt_chg_btn) {
							shared_data.sys_save[chk_idx] = (sbyte)chg_syssave_idx_num;
							shared_data.sys_save[chg_syssave_idx] = (sbyte)icade_opt_chg_btn;
							snd_req_sub(l_gs,KEY_DIR_4,1);
							data_idx_save(l_gs, shared_data.sys_save, 0, 0, 256);
							icade_joy_data_work_set();		//view&入力キー作成
						}
					}
				}
			}
		}
	}

	//--２色点滅アイコン
	private int icade_csr_zoom_get() {
		// Returns a value that rises from 100 to 105 and falls back over twelve steps of sysTim.
		// The count comes from scanning to the -1 terminator; for example, sysTim 14 gives index 2
		// and value 102.
		int i;
		int[] zoom_tbl=new int[]{100,101,102,103,104,105,105,104,103,102,101,100,-1};
		GameLib l_gs = gameLibWork;
		i=0;
		for (;zoom_tbl[i]!=-1;i++) {
		}
		i = zoom_tbl[l_gs.sysTim % i];
		return i;
	}
	/// <summary>
	/// Uses the same cycling scheme over ten entries, falling from 100 to 50 and rising back.
	/// </summary>
	private int icade_col_par_get() {
		int i;
		int[] tbl=new int[]{100,87,75,62,50,50,62,75,87,100,-1};
		GameLib l_gs = gameLibWork;
		i=0;
		for (;tbl[i]!=-1;i++) {
		}
		i = tbl[l_gs.sysTim % i];
		return i;
	}
	/// <summary>
	/// Uses a ten-step cycle of grey RGB values from 0xffffff down to 0x808080 and back, indexed by
	/// sysTim.
	/// </summary>
	private int icade_fnt_col_get() {
		int i;
		int[] tbl=new int[]{0xffffff,0xe0e0e0,0xc0c0c0,0xa0a0a0,0x808080,0x808080,0xa0a0a0,0xc0c0c0,0xe0e0e0,0xffffff,-1};
		GameLib l_gs = gameLibWork;
		i=0;
		for (;tbl[i]!=-1;i++) {
		}
		i = tbl[l_gs.sysTim % i];
		return i;
	}

	/// <summary>
	/// Returns true when any of buttons 0 to 3, the directions in icade_setState, is pressed.
	/// </summary>
	private bool icade_move_key_on() {
		bool flg = false;
		for (int i= 0;i <= 3; i++) {
			if (icade_button_selected[i]) {
				flg = true;
				break;
			}
		}
		return flg;
	}
	/// <summary>
	/// -1 marks that no cursor has been chosen yet.
	/// </summary>
	private void icade_key_csr_init() {
		shared_data._selNum=-1;
	}
	/// <summary>
	/// Adopts csr only when no cursor is set, so later calls keep the current selection.
	/// </summary>
	private int icade_key_csr_get(int csr) {
		if (shared_data._selNum == -1) {
			icade_key_csr_set(csr);
		}
		return shared_data._selNum;
	}
	private void icade_key_csr_set(int csr) {
		shared_data._selNum = csr;
		check_dem_key_csr_pos_set(csr,-1);
	}
	/// <summary>
	/// Releases all buttons, clears their recorded types, the escape and menu flags and the
	/// remembered joy bits, and calls dim_key_reset.
	/// </summary>
	private void icade_init() {
		for (int i = 0; i < KEY_DIR_0; i++) {
			icade_button_selected[i] = false;
			icade_button_type[i] = 0;
		}
		dim_key_reset();
		code_escape_on = code_menu_on = false;
		icade_button_type_now = -1;
		icade_btn_on_cnt = 0;
		icade_joy_mem = 0;
	}
	
	/// <summary>
	/// Maps button bit values 1, 2, 4, 8, 512 and 2048 to indices 0, 1, 2, 3, 9 and 11; for
	/// example, 512 gives index 9. Other values are ignored, and so is every call while
	/// icade_active is off.
	/// </summary>
	private void icade_setState(bool state, int button) {
		int idx = -1;
		switch (button) {
		case 1:
			idx = 0;
			break;
		case 2:
			idx = 1;
			break;
		case 4:
			idx = 2;
			break;
		case 8:
			idx = 3;
			break;
		case 512:
			idx = 9;
			break;
		case 2048:
			idx = 11;
			break;
		}
		if (idx >= 0 && icade_active) {
			// While icade_button_type_now is set, a press adds its bit to the button's type mask
			// and a release clears the mask.
			if (icade_button_type_now != -1) {
				if (state) {
					icade_button_type[idx] |= (short)(1 << icade_button_type_now);
				}else {
					icade_button_type[idx] = 0;
				}
			}
			// Only changes of state act. A press while sys_key_flg is 0 starts an event with
			// sys_key_wait 8 and records the button. It then sets the cursor direction for buttons
			// 0 to 3, or marks select for a higher button stored in slot 102. A press during an
			// event only updates the pressed state.
			if (icade_button_selected[idx] != state) {
				icade_button_selected[idx] = state;
				if (state && sys_key_flg == 0) {
					sys_key_flg = 1;
					sys_key_wait = 8;
					icade_btn_num = idx;
					if (idx >= 4) {
						GameLib l_gs = gameLibWork;
						if (idx == shared_data.sys_save[102]) {
							sys_menu_csr_select = 1;
						}
					} else {
						switch (idx) {
						case 0:		//UP
							sys_menu_csr_add_x = 0;
							sys_menu_csr_add_y = -1;
							break;
						case 2:		//DOWN
							sys_menu_csr_add_x = 0;
							sys_menu_csr_add_y = 1;
							break;
						case 3:		//LEFT
							sys_menu_csr_add_x = -1;
							sys_menu_csr_add_y = 0;
							break;
						case 1:		//RIGHT
							sys_menu_csr_add_x = 1;
							sys_menu_csr_add_y = 0;
							break;
						}
					}
				} else {
					// A release moves an active event to state 3. Releasing any button from 4 up
					// ends the select state, giving -1 when it was 2 and 0 otherwise.
					if (sys_key_flg != 0) {
						sys_key_flg = 3;
					}
					if (idx >= 4) {
						if (sys_menu_csr_select == 2) {
							sys_menu_csr_select = -1;
						}else {
							sys_menu_csr_select = 0;
						}
					}
				}
			}
		}
	}
	
	private void icade_buttonDown(int button) {
		icade_setState(true,button);
	}
	
	private void icade_buttonUp(int button) {
		icade_setState(false,button);
	}
	
	//=======================================
	
	/**
	 * @param	キーコード
	 * @return	table_idx  -1:なし
	 */
	private int icade_key_code_tbl_idx_get(int keyCode) {
		// Searches icade_key_code_tbl in order until a row whose first column is -1, and returns
		// the row of keyCode or -1.
		int i;
		int ret = -1;
		for (i=0;icade_key_code_tbl[i][0] != -1;i++) {
			if (icade_key_code_tbl[i][0] == keyCode) {
				ret = i;
				break;
			}
		}
		return ret;
	}
	
	
	/// <summary>
	/// Maps codes 0 to 39 to keyboard and joystick keys, and any other code returns false.
	/// Input.GetKeyDown is true only in the frame the key went down.
	/// </summary>
	private bool key_code_event_down_chk(int code) {
		bool ret = false;
		switch (code) {
		case 0:
			ret = Input.GetKeyDown(KeyCode.W);
			break;
		case 1:
			ret = Input.GetKeyDown(KeyCode.D);
			break;
		case 2:
			ret = Input.GetKeyDown(KeyCode.X);
			break;
		case 3:
			ret = Input.GetKeyDown(KeyCode.A);
			break;
		case 4:
			ret = Input.GetKeyDown(KeyCode.Y);
			break;
		case 5:
			ret = Input.GetKeyDown(KeyCode.H);
			break;
		case 6:
			ret = Input.GetKeyDown(KeyCode.U);
			break;
		case 7:
			ret = Input.GetKeyDown(KeyCode.J);
			break;
		case 8:
			ret = Input.GetKeyDown(KeyCode.I);
			break;
		case 9:
			ret = Input.GetKeyDown(KeyCode.K);
			break;
		case 10:
			ret = Input.GetKeyDown(KeyCode.O);
			break;
		case 11:
			ret = Input.GetKeyDown(KeyCode.L);
			break;
		case 12:
			ret = Input.GetKeyDown(KeyCode.E);
			break;
		case 13:
			ret = Input.GetKeyDown(KeyCode.C);
			break;
		case 14:
			ret = Input.GetKeyDown(KeyCode.Z);
			break;
		case 15:
			ret = Input.GetKeyDown(KeyCode.Q);
			break;
		case 16:
			ret = Input.GetKeyDown(KeyCode.T);
			break;
		case 17:
			ret = Input.GetKeyDown(KeyCode.R);
			break;
		case 18:
			ret = Input.GetKeyDown(KeyCode.F);
			break;
		case 19:
			ret = Input.GetKeyDown(KeyCode.N);
			break;
		case 20:
			ret = Input.GetKeyDown(KeyCode.M);
			break;
		case 21:
			ret = Input.GetKeyDown(KeyCode.P);
			break;
		case 22:
			ret = Input.GetKeyDown(KeyCode.G);
			break;
		case 23:
			ret = Input.GetKeyDown(KeyCode.V);
			break;
		case 24:
			ret = Input.GetKeyDown(KeyCode.UpArrow);
			break;
		case 25:
			ret = Input.GetKeyDown(KeyCode.RightArrow);
			break;
		case 26:
			ret = Input.GetKeyDown(KeyCode.DownArrow);
			break;
		case 27:
			ret = Input.GetKeyDown(KeyCode.LeftArrow);
			break;
		case 28:
			ret = Input.GetKeyDown(KeyCode.JoystickButton0);
			break;
		case 29:
			ret = Input.GetKeyDown(KeyCode.JoystickButton1);
			break;
		case 30:
			ret = Input.GetKeyDown(KeyCode.JoystickButton2);
			break;
		case 31:
			ret = Input.GetKeyDown(KeyCode.JoystickButton3);
			break;
		case 32:
			ret = Input.GetKeyDown(KeyCode.LeftShift);
			break;
		case 33:
			ret = Input.GetKeyDown(KeyCode.RightShift);
			break;
		case 34:
			ret = Input.GetKeyDown(KeyCode.Return);
			break;
		case 35:
			ret = Input.GetKeyDown(KeyCode.F1);
			break;
		case 36:
			ret = Input.GetKeyDown(KeyCode.F2);
			break;
		case 37:
			ret = Input.GetKeyDown(KeyCode.F3);
			break;
		case 38:
			ret = Input.GetKeyDown(KeyCode.F4);
			break;
		case 39:
			ret = Input.GetKeyDown(KeyCode.F5);
			break;
		}
		return ret;
	}
}
