/*
 * Runs the help viewer and the item and key item menus, and sets up the item warp map. Each screen
 * is registered with add_menu as a control, draw and return trio that share state through GameLib
 * fields and shared_data flags. The init methods reset the selection fields, build the item list
 * and load two icon sheets into image slots KEY_DIR_22 and 8; the return methods free those slots
 * and bring back the main menu. Using an item either hands it to battle targeting or opens a
 * target selector marked by mnuFlg bit 128. Bit 1048576 makes menu_item_draw overlay the warp map.
 */
using UnityEngine;
public partial class gameSystem
{
	private void menu_help_draw(gameSystem.GameLib app)
	{
	// x0 is the left margin of help text and is reused as the button x in the topic list; y0 is
	// the top text line and moves down one step per drawn line.
	int x0 = 467;
	int x;
	int y0 = 164;
	int y = 0;
	// Palette picked by the digit after an '@' in a help line: "@2" sets 0x5DEAA9.
	int[] col = new int[]{
		0xFFD800, 0xFFC864, 0x5DEAA9, 0x4BECFF
	};
	int i, idx, col_num, ptn, sx, h, max, disp_max;
	// Line count of the chosen topic; it caps the drawn lines and sets the scroll bar length.
	if (japan)
	max = help[app.help_sub_idx].Length;
	else
	max = e_help[app.help_sub_idx].Length;

		snd_on_off_chk(app);
		// Phase 0 lists eight topics in two columns of four: i=5 gives x0 = 10+480 = 490 and y =
		// 115+2*130 = 375.
		if(app.sys_menu_pha == 0) {
			for(i = 0; i < 8; i++) {
				x0 = 10+(i%2)*480;
				y = 115+(i/2)*130;
				ptn = KEY_DIR_20;
				col_num = 1;
				__setColor(app, 0xFFFFFF);
				// The current topic is highlighted only while sys_save[KEY_DIR_19] is nonzero;
				// col_num bit 4 passes that to drawString_sub.
				if(i == app.help_sub_idx && shared_data.sys_save[KEY_DIR_19] != 0) {
					ptn = 8256;
					__setColor(app, 0xFFFF00);
					setHutiColor(app, 0);
					col_num |= 4;
				}
				draw_win_cur_area(app, x0, y, 460, 84, ptn, KEY_DIR_0+i);
				if (japan)
				drawString_sub(app, help_head[i], x0+230, y+KEY_DIR_14+2, col_num);
				else
				drawString_sub(app, e_help_head[i], x0+230, y+KEY_DIR_14+2, col_num);
			}
		} else {
			fillRectRGB(4, 134, 952, 482, unchecked((int)0xB2000000), 0, 1);
			// help_idx_sta is the scroll position: the quotient by KEY_DIR_12 is the first line
			// shown and the remainder is the sub-line offset subtracted from every y.
			x = app.help_idx_sta/KEY_DIR_12;
			y = app.help_idx_sta%KEY_DIR_12;
			sys_key_req(KEY_DIR_ANA_ALL2, 4, KEY_ALL_WORK_IDX, 863, 516, 1, 2);
			disp_max = 14;
			// A partly scrolled page shows part of one more line at the bottom, so one extra line
			// is drawn.
			if(y != 0)
				disp_max++;
			for(i = 0; i < disp_max; i++) {
				if (i >= max)break;
				sx = x0;
				col_num = 0;
				int len;
				if (japan)
					len = help[app.help_sub_idx][i+x].Length;
				else
					len = e_help[app.help_sub_idx][i+x].Length;
				// Markup at the start of a line is read in fixed order ('#' pictures, '$' indent,
				// '@' color, '*' centering), and col_num is the read cursor past each one.
				if(len > 0) {
					char ch;
					if (japan)
						ch = help[app.help_sub_idx][i+x][col_num];
					else
						ch = e_help[app.help_sub_idx][i+x][col_num];
					__setColor(app, 0xFFFFFF);
					// Each "#NNN" is a three-digit help_ptn_tbl index drawn at the table position
					// shifted by y0-y, so pictures scroll with the text; "#012#034Hi" draws two
					// pictures and leaves col_num at 8.
					if(ch == '#') {
						while(ch == '#') {
						if (japan)
							idx = int.Parse(help[app.help_sub_idx][i+x].Substring(col_num+1, 3));
						else
							idx = int.Parse(e_help[app.help_sub_idx][i+x].Substring(col_num+1, 3));
							if(help_ptn_tbl[idx][0] >= 0)
								draw_ptn(app, help_ptn_tbl[idx][0], help_ptn_tbl[idx][1], y0+help_ptn_tbl[idx][2]-y);
							col_num += 4;
							if (japan)
								ch = help[app.help_sub_idx][i+x][col_num];
							else
								ch = e_help[app.help_sub_idx][i+x][col_num];
						}
					}
					if (japan)
						ch = help[app.help_sub_idx][i+x][col_num];
					else
						ch = e_help[app.help_sub_idx][i+x][col_num];
					// "$N$" adds N pixels of indent: for "$40$Hi" the scan ends with h=3,
					// Substring(1,2) is "40", sx becomes x0+40 and col_num becomes 4, at 'H'.
					if(ch == '$') {
						h = 1;
						if (japan)
							ch = help[app.help_sub_idx][i+x][col_num+h];
						else
							ch = e_help[app.help_sub_idx][i+x][col_num+h];
						while(ch != '$') {
							h++;
							// Without a closing '$' the scan stops at the end of the line.
							if (col_num+h >= len)
								break;
							if (japan)
								ch = help[app.help_sub_idx][i+x][col_num+h];
							else
								ch = e_help[app.help_sub_idx][i+x][col_num+h];
						}
						if (japan)
							idx = int.Parse(help[app.help_sub_idx][i+x].Substring(col_num+1, h-1));
						else
							idx = int.Parse(e_help[app.help_sub_idx][i+x].Substring(col_num+1, h-1));
						sx += idx;
						col_num += h+1;
					}
					if (japan)
						ch = help[app.help_sub_idx][i+x][col_num];
					else
						ch = e_help[app.help_sub_idx][i+x][col_num];
					// A single digit follows '@'; the color lasts for this line only, because each
					// line starts from white.
					if(ch == '@') {
					if (japan)
						idx = int.Parse(help[app.help_sub_idx][i+x].Substring(col_num+1, 1));
					else
						idx = int.Parse(e_help[app.help_sub_idx][i+x].Substring(col_num+1, 1));
						__setColor(app, col[idx]);
						col_num += 2;
					}
				if (japan)
					ch = help[app.help_sub_idx][i+x][col_num];
				else
					ch = e_help[app.help_sub_idx][i+x][col_num];
					// '*' centres the rest of the line at x 450 and ignores any '$' indent.
					if(ch == '*') {
					if (japan)
						drawStringCenter(help[app.help_sub_idx][i+x].Substring(col_num+1), 450, y0-y);
					else
						drawStringCenter(e_help[app.help_sub_idx][i+x].Substring(col_num+1), 450, y0-y);
					} else {
					if (japan)
						_drawString(help[app.help_sub_idx][i+x].Substring(col_num), sx, y0-y);
					else
						_drawString(e_help[app.help_sub_idx][i+x].Substring(col_num), sx, y0-y);
					}
				}
				y0 += KEY_DIR_18;
			}
			// Black bands and gradients above and below the text window cover lines drawn past its
			// edges.
			__setColor(app, 0x000000);
			_fillRect(4, 134, 952, 30);
			_fillRect(4, 593, 952, 30);
			fillRectGradationRGB(4, 164, 952, 24, 0, 0, 0x64, 0, 0);
			fillRectGradationRGB(4, 569, 952, 24, 0, 0, 0, 0x64, 0);
			// The bar's total length, max*KEY_DIR_12, is in the same units as help_idx_sta.
			draw_item_bar_analog(app, 914, 184, 382, max*KEY_DIR_12, 336, app.help_idx_sta);
			__setColor(app, 0xFFFFFF);
			setHutiColor(app, 0);
			if (japan)
				drawString_sub(app, help_head[app.help_sub_idx], 480, 92, 5);
			else
				drawString_sub(app, e_help_head[app.help_sub_idx], 480, 92, 5);
		}
	}
	/// <summary>
	/// Backing out of a topic page frees its image slot and returns to the list. Backing out of the
	/// list restores the main menu selection and closes the help menu.
	/// </summary>
	private void menu_help_ret(gameSystem.GameLib app)
	{
		if(app.sys_menu_pha == 0) {
			sel_ctrl_sub_init(app, 2, app.selMnu, KEY_DIR_0-2, 5, 1);
			app.sub_cock_draw_cancel_flg = 0;
			app.genCnt = 0;
			app.menu_title_mode = 0;
			if (japan)
				app.menu_title = "MENU";
			else
				app.menu_title = "Menu";
			kill_menu();
		} else {
			image_delete(app, KEY_DIR_28);
			app.sys_menu_pha = 0;
		}
	}
	/// <summary>
	/// Same as menu_item_init except for list kind 4 and selGrp 3. The control code needs selGrp 0
	/// to use an item, so key items can only be viewed. selSys keeps selMnu so the return restores
	/// the main menu cursor.
	/// </summary>
	private void menu_key_item_init(gameSystem.GameLib app)
	{
		app.sftKeyChg = 3;
		app.have_item_list_max = 0;
		app.show_item_sel = 0;
		app.selGrp = 3;
		app.selSys = app.selMnu;
		app.itemIdx = 0;
		app.itemIdxSta = 0;
		app.player_max = (sbyte)player_num_get(app);
		item_list_make(app, 4);
		// Icon patterns below 196 come from slot KEY_DIR_22 and the rest from slot 8.
		image_ptn_set_name_png(app, "set", KEY_DIR_22, null, -1, 8, KEY_ALL_WORK_IDX);
		image_ptn_set_name_png(app, "set", 8, null, -1, KEY_DIR_3, KEY_ALL_WORK_IDX);
		app.menu_title_mode = 0;
		if (japan)
			app.menu_title = "KEYITEM";
		else
			app.menu_title = "Key Item";
		add_menu(this.menu_item_ctrl, menu_item_draw, this.menu_item_ret);
	}
	/// <summary>
	/// selSys 0 makes the return put the main menu cursor on the first entry.
	/// </summary>
	private void menu_item_init(gameSystem.GameLib app)
	{
		app.sftKeyChg = 3;
		app.have_item_list_max = 0;
		app.show_item_sel = 0;
		app.selGrp = 0;
		app.selSys = 0;
		app.itemIdx = 0;
		app.itemIdxSta = 0;
		app.player_max = (sbyte)player_num_get(app);
		item_list_make(app, 0);
		image_ptn_set_name_png(app, "set", KEY_DIR_22, null, -1, 8, KEY_ALL_WORK_IDX);
		image_ptn_set_name_png(app, "set", 8, null, -1, KEY_DIR_3, KEY_ALL_WORK_IDX);
		GSYS.res_unload_req_flg = 1;
		app.menu_title_mode = 0;
		if (japan)
			app.menu_title = "ITEM";
		else
			app.menu_title = "Item";
		add_menu(this.menu_item_ctrl, menu_item_draw, this.menu_item_ret);
	}
	private void menu_item_ctrl(gameSystem.GameLib app)
	{
		int idx, i;
		int zensensyoku = 0;
		// Input is ignored while the target selector (mnuFlg 128) is open or item_chg_flg is set.
		if((shared_data.mnuFlg & 128) == 0 && app.item_chg_flg == 0) {
			if((app.joyCnt & 1225) == 0) {
				if((shared_data.joyTrg & 0x1FFFFF000L) != 0) {
					// A touched slot's key bit becomes an index relative to the first visible
					// item. Touching the item that is already selected counts as a confirm.
					idx = app.itemIdxSta+get_sc_key_idx(shared_data.joyTrg & 0x1FFFFF000L);
					if(app.itemIdx != idx) {
						snd_req_sub(app, KEY_DIR_3, 1);
						app.itemIdx = idx;
					} else if(app.have_item_list_max > 0 && app.selGrp == 0) {
						zensensyoku = 1;
					}
				} else if((shared_data.joyTrg & _KEY_DIR_SC_UP) != 0) {
					snd_req_sub(app, KEY_DIR_3, 1);
					// Paging moves by KEY_DIR_9, the number of icons one page holds.
					menu_page_up(ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, KEY_DIR_9);
				} else if((shared_data.joyTrg & _KEY_DIR_SC_DN) != 0) {
					snd_req_sub(app, KEY_DIR_3, 1);
					menu_page_down(ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, KEY_DIR_9);
				}
			}
			if((shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || zensensyoku != 0) {
				if(app.have_item_list_max > 0 && app.selGrp == 0) {
					shared_data.joy_wait = 2;
					// In battle an item is silently refused under the same conditions that make
					// menu_item_draw dim it. Otherwise battle moves to phase 6, or to phase 7 for
					// category KEY_DIR_15 with skillIdxSta from the effect table, and targeting
					// starts.
					if(app.battle_flg) {
						if((KEY_DIR_13 == item_dat_tbl[app.have_item_list[app.itemIdx]][2] ||
						KEY_DIR_14 == item_dat_tbl[app.have_item_list[app.itemIdx]][2] ) &&
						living_chr_get(app, 0) == shared_data.btl_ply_max) {
						} else if((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & 2048) != 0 &&
						(app.scr_hensu[317] == 89 || app.scr_hensu[317] == 92 || app.scr_hensu[317] == 90 || app.scr_hensu[317] == 78 || app.scr_flg[137] != 0)) {
						} else {
							int old = app.btl_pha;
							app.btl_pha = 6;
							app.btl_com_dat = 3;
							app.tag_set_flg = false;
							shared_data.not_flip_cnt = 1;
							if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_15) {
								app.area_check = 0;
								app.btl_pha = 7;
								app.skillIdxSta = item_effect_no_tbl[app.have_item_list[app.itemIdx]][4];
								fast_tag_set_sub(app, 1, 0, item_effect_no_tbl[app.have_item_list[app.itemIdx]][1]);
							} else {
								fast_tag_set_sub(app, 0, 0, item_effect_no_tbl[app.have_item_list[app.itemIdx]][1]);
							}
							snd_req_sub(app, KEY_DIR_4, 1);
							// The previous battle phase is pushed on ret_btl_pha so battle can
							// return to it after targeting.
							app.ret_btl_pha[app.ret_btl_pha_idx++] = old;
						}
					} else {
						// Counts live in scr_flg: items below 302 at 590+number, the rest at
						// 530+(number-302), so item 305 is read from scr_flg[533]. Use needs a
						// nonzero count and bit KEY_DIR_4 of item_dat_tbl[..][0].
						int key = 590;
						int item_no =  app.have_item_list[app.itemIdx];
						if ( app.have_item_list[app.itemIdx] >= 302 ) {
							key = 530;
							item_no = app.have_item_list[app.itemIdx] - 302;
						}
						if ( app.scr_flg[key + item_no] != 0
						&& (item_dat_tbl[app.have_item_list[app.itemIdx]][0] & KEY_DIR_4) != 0 ) {
							snd_req_sub(app, KEY_DIR_4, 1);
							// Categories in this list open a selector with one choice (mode 2).
							// KEY_DIR_29 opens the warp map. All others open a selector over
							// player_max party members (mode 1).
							if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_24 ||
							item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_26 ||
							item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_27 ||
							(item_dat_tbl[app.have_item_list[app.itemIdx]][2] >= 6 && item_dat_tbl[app.have_item_list[app.itemIdx]][2] <= 8 ||
							item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_ANA_ALL3 ||
							item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_ANA_ALL4)) {
								app.item_use_mode = 2;
								sel_ctrl_init(app, 1, app.selUse, 1);
								shared_data.mnuFlg |= 128;
							} else if(item_dat_tbl[app.have_item_list[app.itemIdx]][2] == KEY_DIR_29) {
								// Warping is allowed only when scr_hensu 1087 and 299 are both
								// zero; otherwise a "cannot use" dialog appears.
								if(app.scr_hensu[1087] == 0&&app.scr_hensu[299] == 0) {
									shared_data.mnuFlg |= 1048576;
									menu_item_warp_init(app);
								} else {
									app.sftKeyChg = 0;
									shared_data.dialogFlg = 2;
									if (japan)
										dialog(app, "使用出来ませんでした｡");
									else
										dialog(app, "Cannot use!");
								}
							} else {
								app.item_use_mode = 1;
								sel_ctrl_init(app, 1, app.selUse, app.player_max);
								shared_data.mnuFlg |= 128;
							}
							// The chosen item number is kept apart from the list so the selector
							// and the description can still show it after the list changes.
							app.use_item_num = app.have_item_list[app.itemIdx];
							app.use_item_wait_cnt = 0;
							app.sftKeyChg2 = 0;
							app.last_cur_col = app.cur_col;
						}
					}
				}
			} else {
				i = app.itemIdxSta;
				// Without a confirm, grid cursor movement is handled by item_csr_ctrl2 with 7, the
				// icon count per row in menu_item_draw.
				item_csr_ctrl2(app, 3, app.have_item_list_max, 7);
			}
		}
	}
	private void menu_item_draw(gameSystem.GameLib app)
	{
		int w, h, kazu, cnt2, ptn, goosei, alfa_ritu, itemNum, sx, sy, i, x0, y0, x1, y1, idx;
		// A translucent strip at y 422 holds the name and a two-line description.
		fillRectRGB(-screen_ofx, 422, screen_width, 80, unchecked((int)0x80000000), 0, 1);
		itemNum = -1;
		if(app.have_item_list_max > 0) {
			// Text appears only when the selected item's count is nonzero. While the selector is
			// open it describes use_item_num, and with an empty list it still describes the last
			// item used.
			if((app.have_item_list[app.itemIdx] < 302) && app.scr_flg[590 + app.have_item_list[app.itemIdx]] != 0 ||
			app.have_item_list[app.itemIdx] >= 302 && app.scr_flg[530 + app.have_item_list[app.itemIdx]-302] != 0		){
				if((shared_data.mnuFlg & 128) == 0) {
					itemNum = app.have_item_list[app.itemIdx];
				} else {
					itemNum = app.use_item_num;
				}
			}
		} else if(app.use_item_num >= 0) {
			itemNum = app.use_item_num;
		}
		if(itemNum >= 0 && itemNum < 334) {
			setFont(0, KEY_DIR_12);
			__setColor(app, 0xFFFE00);
			if (japan)
			drawStringCenter(item_nam_tbl[itemNum], 480, 422);
			else
			drawStringCenter(e_item_nam_tbl[itemNum], 480, 422);
			__setColor(app, 0xFFFFFF);
			for( cnt2 = 0 ; cnt2 < 2; cnt2++ ) {
				// Descriptions take two entries per item: item n uses 2n and 2n+1.
				if (japan)
				_code_drawString2(app, item_setumei_tbl[(itemNum<<1)+cnt2], 480, 448+cnt2*KEY_DIR_12, 0, 1);
				else
				_code_drawString2(app, e_item_setumei_tbl[(itemNum<<1)+cnt2], 480, 448+cnt2*KEY_DIR_12, 0, 1);
			}
		}
		setFont(0, KEY_DIR_12);
		__setColor(app, 0xB77A00);
		idx = app.itemIdxSta;
		// Up to KEY_DIR_9 icons, 7 per row at 110-pixel pitch; slot 8 lands at x 223, y 213.
		for(kazu = 0; kazu < KEY_DIR_9; kazu++) {
			if (idx >= app.have_item_list_max)break;

			sx = x1 = 113+(kazu%7)*110;
			sy = y1 = 103+(kazu/7)*110;
			ptn = item_icon_tbl[app.have_item_list[idx]];

			goosei = 100;
			alfa_ritu = 100;
			w = 72;
			h = 72;
			// The selected icon is drawn at scale 130 and moved 11 pixels up and left to stay
			// roughly centred.
			if(idx == app.itemIdx) {
				goosei = 130;
				x1 -= 11;
				y1 -= 11;
				w += KEY_DIR_10;
				h += KEY_DIR_10;

				alfa_ritu = 100;
				if(shared_data.sys_save[KEY_DIR_19] != 0) {
					alfa_ritu = icade_col_par_get();
				}
				// Blinking stops while the selector or the warp map is open.
				if((shared_data.mnuFlg & 1048704) != 0) {
					alfa_ritu = 100;
				}
			}
			// Icons are drawn at half alpha when the item cannot be used here, by the same tests
			// as menu_item_ctrl.
			if(((item_dat_tbl[app.have_item_list[idx]][0] & KEY_DIR_4) == 0) && app.selGrp == 0
			&&   app.battle_flg == false) {
				alfa_ritu = 50;
			}
			if(app.battle_flg) {
				if((KEY_DIR_13 == item_dat_tbl[app.have_item_list[idx]][2] ||
					KEY_DIR_14 == item_dat_tbl[app.have_item_list[idx]][2] ) &&
					living_chr_get(app, 0) == shared_data.btl_ply_max) {
					alfa_ritu = 50;
				} else if((item_effect_no_tbl[app.have_item_list[idx]][2] & 2048) != 0 &&
				(app.scr_hensu[317] == 89 || app.scr_hensu[317] == 92 || app.scr_hensu[317] == 90 || app.scr_hensu[317] == 78 || app.scr_flg[137] != 0)) {
					alfa_ritu = 50;
				}
			}
			// Each sheet holds 14 icons per row at a 73-pixel pitch; pattern 200 becomes 4 on
			// sheet 8, source x 292, y 0.
			if(ptn < 196) {
				SprReqSub( shared_data.all_img[KEY_DIR_22], x1, y1, (ptn%14)*73, (ptn/14)*73, 72, 72, 0, 0, goosei, goosei, 0, -1, 0, 100, alfa_ritu);
			} else {
				ptn -= 196;
				SprReqSub( shared_data.all_img[8], x1, y1, (ptn%14)*73, (ptn/14)*73, 72, 72, 0, 0, goosei, goosei, 0, -1, 0, 100, alfa_ritu);
			}
			if (app.have_item_list[idx] < 302 ) {
				draw_kazu(app, app.scr_flg[590 + app.have_item_list[idx]], 1, sx + KEY_DIR_MAX, sy + KEY_DIR_ANA_ALL);
			} else {
				draw_kazu(app, app.scr_flg[530 + app.have_item_list[idx]-302], 1, sx + KEY_DIR_MAX, sy + KEY_DIR_ANA_ALL);
			}
			// Touch areas are keyed by slot number, matching get_sc_key_idx in the control code.
			// They are only registered while no overlay or dialog is up.
			if((shared_data.mnuFlg & 1056896) == 0 && shared_data.dialogFlg == 0) {
				sys_key_req(kazu+KEY_DIR_0, x1, y1, w, h, 1, 2);
			}
			idx++;
		}
		if(app.have_item_list_max == 0) {
			__setColor(app, 0xFFFFFF);
			if (japan)
			drawStringCenter("何も持っていません", 480, 240);
			else
			drawStringCenter("No inventory!", 480, 240);
		} else if(app.have_item_list_max > KEY_DIR_9) {
			// Page arrows appear only when the list exceeds one page.
			w = get_ptn_width(app, 189);
			h = get_ptn_height(app, 189);
			draw_ptn(app, 189, 0-disp_size_ofs, 213);
			draw_ptn(app, 190, 874+disp_size_ofs, 213);
			if((shared_data.mnuFlg & 1056896) == 0) {
				sys_key_req(KEY_DIR_SC_DN, 874+disp_size_ofs, 213, w, h, 1, 2);
				sys_key_req(KEY_DIR_SC_UP, 0-disp_size_ofs, 213, w, h, 1, 2);
			}
		}
		if((shared_data.mnuFlg & 1048576) != 0) {
			setFont(0, 36);
			__setColor(app, 0xFFFFFF);
			drawStringCenter(app.menu_title, 480, 45);
			setFont(0, KEY_DIR_12);
			if(shared_data.sys_save[KEY_DIR_17] == 0) {
			setFont(0, KEY_DIR_6);
			draw_ptn(app, 194, 764+disp_size_ofs, KEY_DIR_MOVE);
			if (japan){
			_drawString("を下にフリックで", 815+disp_size_ofs, KEY_DIR_ASTER);
			_drawString("メニューを閉じます", 815+disp_size_ofs, 67);
			} else {
			_drawString("Flick down to", 815+disp_size_ofs, KEY_DIR_ASTER);
			_drawString("close menu.", 815+disp_size_ofs, 67);
			}
			setFont(0, KEY_DIR_12);
			}
			draw_ptn_sub2(app, 194, 452, KEY_DIR_4, 100, 80, 0, 100, icade_col_par_get(), 0, 0, 0, 0, 0, 0);
			// Fade-in while genCnt counts down: at 2, map alpha is 30 and the backdrop 76; at 1,
			// 60 and 153; at 0, full map over a fixed 178 backdrop.
			if(app.genCnt < 3) {
				itemNum = (3-app.genCnt)*30;
				kazu = 255*itemNum/100;
				if(app.genCnt == 0) {
					kazu = 178;
					itemNum = 100;
				}
				fillRectRGB(0, 0, 960, 640, (int)(kazu&255)<<24, 0, 1);
				SprReqSubF(shared_data.all_img[1], 160, 0, -1, -1, -1, -1, 0, 0, app.map_scale_f, app.map_scale_f, 0, -1, 0, itemNum, 100);
				setFont(0, KEY_DIR_12);
				__setColor(app, 0xFFFFFF);
				setHutiColor(app, 0);
				// Marker touch areas are registered with sys_key_req_hosei_flg cleared, and the
				// flag is set again after the loop.
				shared_data.sys_key_req_hosei_flg = 0;
				cnt2 = 0;
				kazu = world_point_tbl.Length;
				for(idx = 0; idx < kazu; idx++) {
					// A world point is shown when its bit in scr_hensu 312 is set, its coordinates
					// are non-negative and a warp list entry maps to it. cnt2 counts drawn markers
					// and gives each one key KEY_DIR_0+cnt2, with a touch area twice the marker
					// size.
					if(sint_bit_get(app, app.scr_hensu, 312, 3, idx+1) != 0 && world_point_tbl[idx][0] >= 0 && world_point_tbl[idx][1] >= 0) {
						for(i = cnt2; i < app.mnuMax; i++) {
							if(idx == mini_map_town_point[app.shop_item_list[i]]) {
								x0 = (int)(0+world_point_tbl[idx][0]*app.map_scale_f)+160;
								y0 = (int)(0+world_point_tbl[idx][1]*app.map_scale_f);
								itemNum = 100;
								if(idx == mini_map_town_point[app.shop_item_list[app.selOpt]] &&
								shared_data.sys_save[KEY_DIR_19] != 0) {
									itemNum = icade_col_par_get();
								}
								draw_ptn_sub2(app, point_col_tb[world_point_tbl[idx][2]],
									x0-(get_ptn_width(app, point_col_tb[world_point_tbl[idx][2]]))/2,
									y0-(get_ptn_height(app, point_col_tb[world_point_tbl[idx][2]]))/2, 100, 100, 0, 100, itemNum, 0, 0, 0, 0, 0, 0);
								if(world_point_tbl[idx][3] != 0) {
									if (japan)
									drawString_sub(app, mini_map_str[idx], x0+world_point_str_pos_tbl[idx,0], y0+world_point_str_pos_tbl[idx,1], 5);
									else
									drawString_sub(app, e_mini_map_str[idx], x0+e_world_point_str_pos_tbl[idx,0], y0+e_world_point_str_pos_tbl[idx,1], 5);
								}
								sys_key_req(KEY_DIR_0+cnt2,
									x0-(get_ptn_width(app, point_col_tb[world_point_tbl[idx][2]])), y0-(get_ptn_height(app, point_col_tb[world_point_tbl[idx][2]])),
									get_ptn_width(app, point_col_tb[world_point_tbl[idx][2]])*2, get_ptn_height(app, point_col_tb[world_point_tbl[idx][2]])*2, 1, 2);
								cnt2++;
								break;
							}
						}
					}
				}
				shared_data.sys_key_req_hosei_flg = 1;
				setFont(0, KEY_DIR_12);
				// Location marks cycle through patterns 212 to 214, one step every 3 ticks of
				// sysTim.
				if(app.scr_hensu[258] >= 0 && app.scr_hensu[258] < kazu) {
					x0 = (int)(world_point_tbl[app.scr_hensu[258]][0]*app.map_scale_f)+160;
					y0 = (int)(world_point_tbl[app.scr_hensu[258]][1]*app.map_scale_f);
					idx = 212+(app.sysTim/3)%3;
					draw_ptn( app, idx, 0+x0-(get_ptn_width(app, idx)/2), 0+y0-(get_ptn_height(app, idx)/2));
				}
				if(app.scr_hensu[KEY_DIR_21] != 0) {
					x0 = (int)(world_point_tbl[KEY_DIR_19][0]*app.map_scale_f)+160;
					y0 = (int)(world_point_tbl[KEY_DIR_19][1]*app.map_scale_f);
					idx = 212+(app.sysTim/3)%3;
					draw_ptn( app, idx, 0+x0-(get_ptn_width(app, idx)/2), 0+y0-(get_ptn_height(app, idx)/2));
				}
				if(app.scr_hensu[KEY_DIR_22] != 0) {
					x0 = (int)(world_point_tbl[KEY_DIR_20][0]*app.map_scale_f)+160;
					y0 = (int)(world_point_tbl[KEY_DIR_20][1]*app.map_scale_f);
					idx = 212+(app.sysTim/3)%3;
					draw_ptn( app, idx, 0+x0-(get_ptn_width(app, idx)/2), 0+y0-(get_ptn_height(app, idx)/2));
				}
				// The player marker comes from scr_hensu 251 and 252, less 600 and scaled by
				// map_scale_f2.
				x0 = (short)(0+(app.scr_hensu[251]-600)*app.map_scale_f2)+160;
				y0 = (short)(0+(app.scr_hensu[252]-600)*app.map_scale_f2);
				draw_ptn( app, 210, x0-(get_ptn_width(app, 210)/2), y0-(get_ptn_height(app, 210)/2));
				fillRectGradationRGB(-screen_ofx, 0, screen_width, 30, 0, 0, 100, 0, 0);
				if (japan)
				drawString_sub(app, "移動したい場所のマークをタップしてください。", 480, 8, 5);
				else
				drawString_sub(app, "Tap a position marker to move there.", 480, 8, 5);
				setFont(0, KEY_DIR_12);
				// genFlg opens a yes/no box naming the chosen destination; selAsk picks which
				// button blinks.
				if(app.genFlg != 0) {
					window_draw3( app, 80, 160, 800, 240, 8 );
					__setColor(app, 0xFFFFFF);
					if (japan)
					drawStringCenter(mini_map_str[mini_map_town_point[app.shop_item_list[app.selOpt]]]+"へ移動しますか？", 480, 188);
					else
					drawStringCenter(e_mini_map_str[mini_map_town_point[app.shop_item_list[app.selOpt]]]+" is the destination?", 480, 188);
					for(cnt2 = 0; cnt2 < 2; cnt2++) {
						itemNum = 100;
						if(cnt2 == app.selAsk && shared_data.sys_save[KEY_DIR_19] != 0) {
							itemNum = icade_col_par_get();
						}
						draw_menu_icon_button(app, 198+cnt2, 280+cnt2*300, 260, 100, KEY_DIR_0+cnt2, itemNum, 0, 0, 0, 0);
					}
				}
			}
			if(app.efe_draw_flg != 0) {
				efe_draw( app );
			}
		}
	}
	private void menu_item_ret(gameSystem.GameLib app)
	{
		// Restores the main menu cursor from selSys and frees both icon sheets before closing.
		app.selMnu = app.selSys;
		sel_ctrl_sub_init(app, 2, app.selMnu, KEY_DIR_0-2, 5, 1);
		app.sftKeyChg2 = 0;
		app.menu_title_mode = 0;
		if (japan)
		app.menu_title = "MENU";
		else
		app.menu_title = "Menu";
		image_delete(app, KEY_DIR_22);
		image_delete(app, 8);
		GSYS.res_unload_req_flg = 1;
		kill_menu();
	}
	/// <summary>
	/// Loads the map image into slot 1 and sets genCnt 3 to start the fade. It also lists into
	/// shop_item_list every map_bit_tbl row with either of its two bits set, with the count kept in
	/// mnuMax. The registered draw step is menu_item_draw, which shows the map while mnuFlg 1048576
	/// is set.
	/// </summary>
	private void menu_item_warp_init(gameSystem.GameLib app)
	{
	int idx, cnt;
		image_ptn_set_name(app, "set", 1, null, -1, 11, KEY_ALL_WORK_IDX);
		app.map_scale_f = 1;
		app.map_scale_f2 = 0.052287582f;
		app.genCnt = 3;
		app.genFlg = 0;
		app.selOpt = 0;
		app.mnuMax = 0;
		for(cnt = 0; cnt < map_bit_tbl.Length; cnt++) {
			for(idx = 0; idx < 2; idx++) {
				if(map_bit_tbl[cnt][idx] >= 0 &&
					sint_bit_get(app, app.scr_hensu, 312, 3, map_bit_tbl[cnt][idx]+1) != 0) {
					// The break lists a row only once even when both of its bits are set.
					app.shop_item_list[app.mnuMax++] = (short)cnt;
					break;
				}
			}
		}
		sel_ctrl_init(app, 1, app.selOpt, app.mnuMax);
		add_menu(this.menu_item_warp_ctrl, menu_item_draw, this.menu_item_warp_ret);
	}
}
