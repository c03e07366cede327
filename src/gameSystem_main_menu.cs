/*
 * Runs several in-game menu screens, each as a group of init, ctrl, draw and ret methods: the init
 * sets GameLib state and pushes its ctrl, draw and ret delegates with add_menu, and the ret
 * restores titles and flags before kill_menu pops the screen. The memo screen picks one of three
 * icons and hands off to the quest list (story or quest mode, chosen through selSys) or to the
 * trophy screen. The quest screen browses have_item_list, skipping entries whose scr_flg status is
 * zero. The skill screen lists a chosen character's skills and starts item-use mode outside battle
 * or a battle phase inside it. The formation screen swaps party slots and sub-positions stored in
 * scr_hensu.
 */
using UnityEngine;

public partial class gameSystem
{
	////////////////////////////////////////////////////////////////
	// メニュー メモ
	////////////////////////////////////////////////////////////////
	private void menu_memo_ctrl(GameLib app)
	{
		// iconIdx becomes 1 when a touch should confirm at once: tapping the icon that is already
		// selected, or tapping a new one while touch_mode is nonzero.
		int i, iconIdx = 0;

		// Icon taps are taken only while none of the 0x4c9 bits are held in joyCnt; the three bits
		// of 0x7000 are turned into an icon index by get_sc_key_idx.
		if( (app.joyCnt & 0x4c9L) == 0 && (shared_data.joyTrg & 0x7000L) != 0 ) {
			i = get_sc_key_idx( shared_data.joyTrg & 0x7000L );
			if( i != app.selSys ) {
				app.selSys = i;
				// Re-seeds the selection controller at the new selSys with a count of 3, matching
				// the three icons drawn by menu_memo_draw.
				sel_ctrl_sub_init( app, 1, app.selSys, 3, 1, 1 );
				if( touch_mode == 0 ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
				} else {
					iconIdx = 1;
				}
			} else {
				iconIdx = 1;
			}
		}
		if( (shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || iconIdx != 0 ) {
			// The table is indexed by selSys, so its entries line up with the icons; indexes 0 and
			// 1 both open menu_quest_init, which copies selSys into show_quest to choose story (0)
			// or quest (1) mode.
			Delegate[] proc_sys_tbl = { new Delegate(menu_quest_init), new Delegate(menu_quest_init), new Delegate(menu_rireki_init) };
			app.sub_cock_draw_cancel_flg = 1;
			proc_sys_tbl[app.selSys].Invoke( app );
		} else {
			// With no confirmation this frame, sel_ctrl handles cursor movement and returns the
			// new index.
			app.selSys = sel_ctrl( app );
		}
	}

	private void menu_memo_draw( GameLib app )
	{
		int i, col, x, y;
		int[] sysmnu_str = { 244, 245, 246 };

		for( i=0; i<3; i++ ) {
			// Icons sit 180 px apart from x = 225, so indexes 0, 1 and 2 land at x = 225, 405 and
			// 585.
			x = 225 + i*180;
			y = 205+1;
			col = 100;
			// The selected icon gets the colour from icade_col_par_get only while
			// sys_save[KEY_DIR_19] is nonzero; every other icon uses 100.
			if( i == app.selSys && shared_data.sys_save[KEY_DIR_19] != 0 ) {
				col = icade_col_par_get();
			}
			draw_menu_icon_button( app, sysmnu_str[i], x, y, 100, KEY_DIR_0+i, col, 0, 0, 0, 0 );
		}
	}

	private void menu_memo_ret( GameLib app )
	{
		// Restores the selection controller to the main menu's selMnu over 10 entries, so closing
		// this screen leaves the cursor where the main menu had it.
		sel_ctrl_sub_init( app, 2, app.selMnu, 10, 5, 1 );
		app.menu_title_mode = 0;
		if( japan ) {
			app.menu_title = "MENU";
		} else {
			app.menu_title = "Menu";
		}
		kill_menu();
	}

	
	////////////////////////////////////////////////////////////////
	// クエスト
	////////////////////////////////////////////////////////////////
	private void menu_quest_init( GameLib app )
	{
		// show_quest keeps the mode for ctrl and draw: 0 is story, 1 is quest; set_quest_list
		// fills have_item_list and have_item_list_max for that mode.
		app.show_quest = (sbyte)app.selSys;
		app.sftKeyChg = 3;
		app.sftKeyChg2 = 0;
		app.selCurPos = -1;
		set_quest_list( app, app.selSys );
		app.itemIdxSta = 0;
		// A negative result from get_top_quest_no is clamped to 0. Otherwise itemIdxSta follows
		// itemIdx: with 5 entries and itemIdx 4 it becomes 4, with itemIdx 2 it becomes 2, with
		// itemIdx 0 it stays 0.
		app.itemIdx = get_top_quest_no( app );
		if( app.itemIdx < 0 ) {
			app.itemIdx = 0;
		} else {
			if( app.have_item_list_max > 1 && app.itemIdx >= app.have_item_list_max-1 ) {
				app.itemIdxSta = app.have_item_list_max-1;
			} else {
				if( app.itemIdx >= 1 ) {
					app.itemIdxSta = app.itemIdx;
				}
			}
		}
		app.genCnt = 0;
		app.menu_title_mode = 0;
		if( japan ) {
			app.menu_title = "STORY";
		} else {
			app.menu_title = "Story";
		}

		// In quest mode genCnt counts entries whose status flag is exactly 1; ctrl and draw use it
		// to decide whether the jump button works and is shown.
		if( app.show_quest == 1 ) {
			for( int i=0; i<app.have_item_list_max; i++ ) {
				if( app.scr_flg[400+app.have_item_list[i]] == 1 ) {
					app.genCnt++;
				}
			}
			app.menu_title_mode = 0;
			if( japan ) {
				app.menu_title = "QUEST";
			} else {
				app.menu_title = "Quest";
			}
		}
		// The flag set here is cleared again by menu_quest_ret.
		app.sub_cock_draw_cancel_flg = 1;
		add_menu( new Delegate(menu_quest_ctrl), new Delegate(menu_quest_draw), new Delegate(menu_quest_ret) );
	}

	private void menu_quest_ctrl( GameLib app )
	{
		int uv;

		int no = app.show_quest;
		int repeat = 0;
		// The on-screen button KEY_DIR_0 acts like select through repeat, and arrow taps are
		// rewritten into the 0x80 and 0x40 bits of shared_data.joyTrg so the stepping code below
		// handles taps and keys alike.
		if( (app.joyCnt & 0x4c9L) == 0 ) {
			if( (shared_data.joyTrg & _KEY_DIR_0) != 0 ) {
				repeat = 1;
			} else if( (shared_data.joyTrg & _KEY_DIR_SC_UP) != 0 ) {
				shared_data.joyTrg |= 0x80L;
			} else if( (shared_data.joyTrg & _KEY_DIR_SC_DN) != 0 ) {
				shared_data.joyTrg |= 0x40L;
			}
		}
		if( (shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || repeat != 0 ) {
			// Jumping is allowed in story mode unless the cursor is on the last entry, and in
			// quest mode when two or more entries have status 1, or exactly one does and the
			// cursor is not on it.
			if( (no == 0 && app.itemIdx != app.have_item_list_max-1) ||
				(no == 1 && (app.genCnt >= 2 || (app.genCnt == 1 && app.scr_flg[400+app.have_item_list[app.itemIdx]] != 1))) ) {
				// get_quest_no_end_num returns the index to jump to, or a negative value when
				// there is none, in which case nothing changes and no sound plays.
				uv = get_quest_no_end_num( app, 0, app.itemIdx, 1 );
				if( uv >= 0 ) {
					snd_req_sub( app, KEY_DIR_4, 1 );
					app.itemIdx = uv;
					// After a jump itemIdxSta is moved to the new itemIdx in either direction, so
					// the anchor keeps matching the cursor.
					if( app.have_item_list_max > 1 ) {
						if( app.itemIdx > app.itemIdxSta ) {
							app.itemIdxSta = app.itemIdx;
						} else if( app.itemIdx < app.itemIdxSta ) {
							if( app.itemIdx < 1 ) {
								app.itemIdxSta = 0;
							} else {
								app.itemIdxSta = app.itemIdx;
							}
						}
					}
				}
			}
		} else if( app.have_item_list_max > 1 ) {
			if( (shared_data.joyTrg & 0x80L) != 0 ) {
				// Steps backward with wraparound and keeps going until an entry with a nonzero
				// status flag is reached; for example, with 4 entries, index 0 goes to -1 and
				// wraps to 3.
				do {
					app.itemIdx--;
					if( app.itemIdx < 0 ) {
						app.itemIdx += (int)app.have_item_list_max;
					}
				} while( app.scr_flg[400+app.have_item_list[app.itemIdx]] == 0 );
				snd_req_sub( app, KEY_DIR_3, 1 );
			} else if( (shared_data.joyTrg & 0x40L) != 0 ) {
				// Same as above going forward: past the last entry the index wraps to 0.
				do {
					app.itemIdx++;
					if( app.itemIdx >= app.have_item_list_max ) {
						app.itemIdx = 0;
					}
				} while( app.scr_flg[400+app.have_item_list[app.itemIdx]] == 0 );
				snd_req_sub( app, KEY_DIR_3, 1 );
			}
		}
	}

	private void menu_quest_draw( GameLib app )
	{
		int i, ptn, offset, no, up, uv, w;
		int i2, g;

		int no3 = app.show_quest;
		window_draw3( app, 160, 100, 640, 500, 8 );
		if( app.have_item_list_max > 0 ) {
			int idx = app.itemIdx;
			no = app.have_item_list[idx];
			if( japan ) {
				// w is the number of description lines for this quest; quest mode uses it to bound
				// the condition lines it draws.
				w = quest_setumei_tbl[no].Length;
			} else {
				w = e_quest_setumei_tbl[no].Length;
			}
			setFont( 0, KEY_DIR_24 );
			__setColor(app,0xffffff);
			setHutiColor( app, 0x000000 );
			// The quest name and text are drawn only when its status flag is nonzero; in quest
			// mode status 2 adds a resolved label and status 3 a re-acceptable label.
			if( app.scr_flg[400+no] != 0 ) {
				if( japan ) {
					drawString_sub( app, get_pname_chg( app, quest_name_tbl[no] ), 480, 140, 5 );
				} else {
					drawString_sub( app, get_pname_chg( app, e_quest_name_tbl[no] ), 480, 140, 5 );
				}
				if( no3 == 1 ) {
					if( app.scr_flg[400+no] == 2 ) {
						__setColor(app,0xff0000);
						setHutiColor( app, 0xffffff );
						if( japan ) {
							drawString_sub( app, "解決済み", 480, 540, 5 );
						} else {
							drawString_sub(app, "Resolved", 480, 540, 5);
						}
						__setColor(app,0xffffff);
					} else if( app.scr_flg[400+no] == 3 ) {
						__setColor(app,0x0000ff);
						setHutiColor( app, 0xffffff );
						if( japan ) {
							drawString_sub( app, "再受付可能", 480, 540, 5 );
						} else {
							drawString_sub(app, "Available", 480, 540, 5);
						}
						__setColor(app,0xffffff);
					}
				}
				setFont( 0, KEY_DIR_12 );
				if( no3 == 0 ) {
					for( i=0; i<5; i++ ) {
						if( japan ) {
							_drawString( get_quest_setumei_chg( app, quest_setumei_tbl[no][i] ), 264, (int)(206+(float)i*KEY_DIR_18) );
						} else {
							_drawString( get_quest_setumei_chg( app, e_quest_setumei_tbl[no][i] ), 264, (int)(206+(float)i*KEY_DIR_18) );
						}
					}
				} else {
					__setColor(app,0x47ecff);
					if( japan ) {
						_drawString( "■依頼主："+quest_setumei_tbl[no][0], 264, 206 );
						_drawString( "■場所　："+quest_setumei_tbl[no][1], 264, 236 );
					} else {
						_drawString( "■Client:"+e_quest_setumei_tbl[no][0], 264, 206 );
						_drawString( "■Location:"+e_quest_setumei_tbl[no][1], 264, 236 );
					}
					__setColor(app,0xfff726);
					if( japan ) {
						_drawString( "■クリア条件", 264, 386 );
					} else {
						_drawString( "■Conditions:", 264, 386 );
					}
					for( i=0; i<5; i++ ) {
						if( 5+i >= w ) {
							break;
						}
						if( japan ) {
							_drawString( get_quest_setumei_chg( app, quest_setumei_tbl[no][5+i] ), 264, (int)(206+(7.0f+(float)i)*KEY_DIR_18) );
						}else {
							_drawString( get_quest_setumei_chg( app, e_quest_setumei_tbl[no][5+i] ), 264, (int)(206+(7.0f+(float)i)*KEY_DIR_18) );
						}
					}
					__setColor(app,0xffffff);
					for( i=0; i<3; i++ ) {
						if( japan ) {
							_drawString( get_quest_setumei_chg( app, quest_setumei_tbl[no][2+i] ), 264, (int)(206+(3.0f+(float)i)*KEY_DIR_18) );
						} else {
							_drawString( get_quest_setumei_chg( app, e_quest_setumei_tbl[no][2+i] ), 264, (int)(206+(3.0f+(float)i)*KEY_DIR_18) );
						}
					}
				}

				// Each sub_quest_mon_cnt row holds a quest number, a flag index that must be above
				// 0, a target count and a flag index holding progress; the first matching row
				// shows target minus progress, for example 10 - 3 = 7.
				for( i2=0; i2<sub_quest_mon_cnt.GetLength(0); i2++ ) {
					if( no == sub_quest_mon_cnt[i2,0] &&
						app.scr_flg[sub_quest_mon_cnt[i2,1]] > 0 ) {
						g = sub_quest_mon_cnt[i2,2];
						offset = app.scr_flg[sub_quest_mon_cnt[i2,3]];
						if( japan ) {
							_drawString("残り討伐数: "+(g-offset), 264, 476);
						} else {
							_drawString("Left to kill: "+(g-offset), 264, 476);
						}
						break;
					}
				}
			}

			// Arrows appear only with more than one entry; each touch area uses the same position
			// as its drawn pattern and the pattern's size, so taps match what is shown.
			if( app.have_item_list_max > 1 ) {
				ptn = 189;
				up = get_ptn_width( app, ptn );
				uv = get_ptn_height( app, ptn );
				draw_ptn( app, ptn, -disp_size_ofs, 200+13 );
				sys_key_req( KEY_DIR_SC_UP, -disp_size_ofs, 200+13, up, uv, 1, 2 );
				
				draw_ptn( app, ptn+1, 960-86+disp_size_ofs, 200+13 );
				sys_key_req( KEY_DIR_SC_DN, 960-86+disp_size_ofs, 200+13, up, uv, 1, 2 );
				setFont( 0, KEY_DIR_24 );
				__setColor(app,0xffffff);
				setHutiColor( app, 0x000000 );
				// The jump button reuses the enable rule from menu_quest_ctrl; in story mode it
				// also needs scr_flg[504] to be below 2, and it sends KEY_DIR_0, which ctrl treats
				// as select.
				if( no3 == 0 && app.itemIdx != app.have_item_list_max-1 ) {
					if( app.scr_flg[504] < 2 ) {
						window_draw3( app, 818, 530, 130, 70, 0x2040 );
						if( japan ) {
							drawString_sub( app, "進行中", 818+65, 530+17, 5 );
						} else {
							drawString_sub( app, "Current", 818+65, 530+17, 5 );
						}
						sys_key_req( KEY_DIR_0, 818, 530, 130, 70, 1, 2 );
					}
				} else {
					if( no3 == 1 ) {
						if( app.genCnt >= 2 || (app.genCnt == 1 && app.scr_flg[400+no] != 1) ) {
							window_draw3( app, 818, 530, 130, 70, 0x2040 );
							if( japan ) {
								drawString_sub( app, "未解決", 818+65, 530+17, 5 );
							} else {
								// The English label gets a smaller font and sits 5 px lower to fit
								// the 130 px wide button.
								setFont(0,KEY_DIR_12);
								drawString_sub(app, "Unresolved", 818+65, 530+17+5, 5);
							}
							sys_key_req( KEY_DIR_0, 818, 530, 130, 70, 1, 2 );
						}
					}
				}
				setFont( 0, KEY_DIR_12 );
			}
		} else {
			__setColor(app,0xffffff);
			if( japan ) {
				drawStringCenter( "受注しているクエストがありません", 480, 326 );
			} else {
				drawStringCenter( "No quests available.", 480, 326 );
			}
		}
	}

	private void menu_quest_ret( GameLib app )
	{
		// Resets the soft-key state that init set and clears sub_cock_draw_cancel_flg, which init
		// raised while the list was open.
		app.sftKeyChg = 3;
		app.sftKeyChg2 = 0;
		app.sub_cock_draw_cancel_flg = 0;
		app.menu_title_mode = 0;
		if( japan ) {
			app.menu_title = "MENU";
		} else {
			app.menu_title = "Menu";
		}
		kill_menu();
	}

	
	////////////////////////////////////////////////////////////////
	// 履歴
	////////////////////////////////////////////////////////////////
	private void menu_rireki_init( GameLib app )
	{
		// The trophy screen has an empty ctrl, so while it is open it only draws and takes no
		// input here.
		app.menu_title_mode = 0;
		if( japan ) {
			app.menu_title = "TROPHY";
		} else {
			app.menu_title = "Trophy";
		}
		app.sub_cock_draw_cancel_flg = 1;
		add_menu( new Delegate(menu_rireki_ctrl), new Delegate(menu_rireki_draw), new Delegate(menu_rireki_ret) );
	}

	private void menu_rireki_ctrl( GameLib app )
	{
		
	}

	private void menu_rireki_draw( GameLib app )
	{
		int i, no, num;
		// Each row pairs a scr_hensu index with a read mode: 0 reads that single entry directly, 1
		// reads the value through sint_get.
		int[][] param = {
			new int[]{ 1097, 1 }, new int[]{ 1099, 1 }, new int[]{ 1101, 1 },
			new int[]{ 1085, 1 }, new int[]{ 1003, 1 }, new int[]{ 1103, 1 },
			new int[]{ 1010, 1 }, new int[]{ 1012, 0 }, new int[]{ 1009, 0 },
			new int[]{ 1005, 1 }, new int[]{ 1007, 1 }, new int[]{ 1105, 0 } };

		window_draw3( app, 60, 100, 840, 500, 8 );

		if( japan ) {
			// The row count comes from the string table for the current language, and row i also
			// picks param[i].
			num = rireki_str_tbl.Length;
		} else {
			num = e_rireki_str_tbl.Length;
		}
		__setColor(app,0xffffff);
		for( i=0; i<num; i++ ) {
			if( japan ) {
				_drawString( rireki_str_tbl[i], 170, 140+i*KEY_DIR_24 );
			} else {
				_drawString( e_rireki_str_tbl[i], 170, 140+i*KEY_DIR_24 );
			}
			if( param[i][1] == 0 ) {
				no = app.scr_hensu[param[i][0]];
			} else {
				no = sint_get(app, app.scr_hensu, param[i][0]);
			}
			// Values are drawn at x = 740 on the same row as their label, rows being KEY_DIR_24
			// apart from y = 140.
			draw_kazu_img( app, no, 1, 740, 140+i*KEY_DIR_24, 0, 1 );
		}
	}

	private void menu_rireki_ret( GameLib app )
	{
		app.sub_cock_draw_cancel_flg = 0;
		app.menu_title_mode = 0;
		if( japan ) {
			// Titles the screen System on return, unlike the Menu title the other ret methods set.
			app.menu_title = "SYSTEM";
		} else {
			app.menu_title = "System";
		}
		kill_menu();
	}


	////////////////////////////////////////////////////////////////
	// メニュー 戦術
	////////////////////////////////////////////////////////////////
	private void menu_senjyutu_init( GameLib app )
	{
		app.selSys = app.selMnu;
		app.sftKeyChg2 = 0;
		app.itemIdx = 0;
		app.itemIdxSta = 0;
		app.sftKeyChg2 = 0;
		// Picks the first party slot whose character entry at scr_hensu[269 + slot] is 0 or 4; if
		// none matches, show_chr keeps its old value.
		for( int i=0; i<player_num_get(app); i++ ) {
			if( app.scr_hensu[269+i] == 0 || app.scr_hensu[269+i] == 4 ) {
				app.show_chr = (sbyte)i;
				break;
			}
		}
		// Builds the skill list with mask 1<<2 for the character in slot show_chr; no screen is
		// pushed here.
		use_skill_list_set( app, 1<<2, app.scr_hensu[269+app.show_chr], 3 );
	}

	////////////////////////////////////////////////////////////////
	// メニュー アビリティ
	////////////////////////////////////////////////////////////////
	private void menu_skill_init( GameLib app )
	{
		// Works in two stages: the first call (show_chr_sel 0) starts character selection; a later
		// call opens the skill list for the chosen show_chr.
		if( app.show_chr_sel == 0 ) {
			app.sftKeyChg = 3;
			app.sftKeyChg2 = 0;
			app.show_chr_sel = 1;
			shared_data.mnuFlg &= ~0x0010;
			sel_ctrl_sub_init( app, 1, app.show_chr, app.player_max, 1, 1 );
		} else {
			// A character can open the list only when scr_hensu[394 + character] is above 0 and
			// neither bit of 0x040400 is set in scr_hensu[864 + character]; otherwise a dialog is
			// shown instead.
			if( app.scr_hensu[394+app.scr_hensu[269+app.show_chr]] > 0 && (app.scr_hensu[864+app.scr_hensu[269+app.show_chr]]&0x040400)==0 ) {
				int tbl, cnt;
				tbl = app.scr_hensu[269+app.show_chr];
				app.selPos = 0;
				app.selGrp = 0;
				app.itemIdx = 0;
				app.itemIdxSta = 0;
				app.selSubMnu = 0;
				app.sftKeyChg2 = 0;
				// Builds a bit mask from up to three entries at 872 + character*3; -1 marks an
				// empty entry and & 0x1f keeps each shift within 0 to 31. Entries 2, -1 and 5 give
				// 4 | 32 = 36.
				cnt = 1<<app.scr_hensu[872+tbl*3];
				if( app.scr_hensu[873+tbl*3] != -1 ) {
					cnt |= 1<<(app.scr_hensu[873+tbl*3]&0x1f);
				}
				if( app.scr_hensu[874+tbl*3] != -1 ) {
					cnt |= 1<<(app.scr_hensu[874+tbl*3]&0x1f);
				}
				use_skill_list_set( app, cnt, tbl, 0 );
				// Loads an image into slot KEY_DIR_22, which menu_skill_ret frees with
				// image_delete.
				image_ptn_set_name_png( app, "set", KEY_DIR_22, null, -1, 9, KEY_ALL_WORK_IDX );
				app.menu_title_mode = 0;
				if( japan ) {
					app.menu_title = "ENERGI";
				} else {
					app.menu_title = "Energi";
				}
				add_menu( new Delegate(menu_skill_ctrl), new Delegate(menu_skill_draw), new Delegate(menu_skill_ret) );
			} else {
				shared_data.mnuFlg &= ~0x0010;
				shared_data.dialogFlg = 2;
				if( japan ) {
					dialog(app,"使用できる状態ではありません！");
				} else {
					dialog(app,"Cannot use!");
				}
			}
		}
	}

	private void menu_skill_ctrl( GameLib app )
	{
		int i, tmp, chrno, flg, repeat = 0;

		if( (app.joyCnt & 0x4c9L) == 0 ) {
			if( (shared_data.joyTrg & 0x1fffff000L) != 0 ) {
				// List taps are offset by itemIdxSta, so they pick rows on the visible page;
				// tapping the row already selected confirms it through repeat.
				tmp = app.itemIdxSta + get_sc_key_idx(shared_data.joyTrg & 0x1fffff000L);
				if( app.itemIdx != tmp ) {
					app.itemIdx = tmp;
					snd_req_sub( app, KEY_DIR_3, 1 );
				} else {
					repeat = 1;
				}
			} else if( (shared_data.joyTrg & 0x3f000L) != 0 ) {
				// The old show_chr is kept in tmp so it can be restored when the new character
				// cannot use skills.
				tmp = app.show_chr;
				app.show_chr = (sbyte)get_sc_key_idx(shared_data.joyTrg & 0x3f000L);
				shared_data.joy_wait = 2;
				if( app.scr_hensu[394+app.scr_hensu[269+app.show_chr]] > 0 && (app.scr_hensu[864+app.scr_hensu[269+app.show_chr]]&0x040400)==0 ) {
					snd_req_sub( app, KEY_DIR_4, 1 );
					chrno = app.scr_hensu[269+app.show_chr];
					app.selPos = 0;
					app.selGrp = 0;
					app.itemIdx = 0;
					app.itemIdxSta = 0;
					app.selSubMnu = 0;
					// Rebuilds the skill mask for the new character with the same rule as
					// menu_skill_init.
					flg = 1<<app.scr_hensu[872+chrno*3];
					if( app.scr_hensu[873+chrno*3] != -1 ) {
						flg |= 1<<(app.scr_hensu[873+chrno*3]&0x1f);
					}
					if( app.scr_hensu[874+chrno*3] != -1 ) {
						flg |= 1<<(app.scr_hensu[874+chrno*3]&0x1f);
					}
					use_skill_list_set( app, flg, chrno, 0 );
					repeat = 2;
				} else {
					app.show_chr = (sbyte)tmp;
					shared_data.dialogFlg = 2;
					if( japan ) {
						dialog(app,"使用できる状態ではありません！");
					} else {
						dialog(app,"Cannot use!");
					}
				}
			} else if( (shared_data.joyTrg & _KEY_DIR_SC_UP) != 0 ) {
				snd_req_sub( app, KEY_DIR_3, 1 );
				// Page moves step by KEY_DIR_9 rows, bounded by have_item_list_max.
				menu_page_up( ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, KEY_DIR_9 );
			} else if( (shared_data.joyTrg & _KEY_DIR_SC_DN) != 0 ) {
				snd_req_sub( app, KEY_DIR_3, 1 );
				menu_page_down( ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, KEY_DIR_9 );
			}
		}
		// Selection and cursor input are ignored while a dialog is open.
		if( shared_data.dialogFlg == 0 ) {
			if( (shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || repeat != 0 ) {
				if( app.have_item_list_max > 0 ) {
					if( ! app.battle_flg ) {
						// Outside battle skill_use_chk must return 0; a skill whose data columns 2
						// and 3 are 9 and 0 uses mode 5 with character targeting, and any other
						// skill uses mode 6.
						if( skill_use_chk( app, app.scr_hensu[269+app.show_chr], app.have_item_list[app.itemIdx],
							app.scr_hensu[410+app.scr_hensu[269+app.show_chr]], 0 ) == 0 ) {
							snd_req_sub( app, KEY_DIR_4, 1 );
							shared_data.joy_wait = 2;
							if( skill_data_tbl[app.have_item_list[app.itemIdx]][2] == 9 && skill_data_tbl[app.have_item_list[app.itemIdx]][3] == 0 ) {
								app.item_use_mode = 5;
								sel_ctrl_sub_init(app, 1, app.selUse, app.player_max, 1, 1);
							} else {
								app.item_use_mode = 6;
								sel_ctrl_init(app, 1, app.selUse, 1);
							}
							// The chosen skill and caster are stored for the item-use code, and
							// mnuFlg bit 0x2000 marks that mode as active.
							app.use_item_num = (short)app.have_item_list[app.itemIdx];
							app.use_item_chr = app.scr_hensu[269+app.show_chr];
							shared_data.mnuFlg |= 0x2000;
							app.sftKeyChg2 = 0;
							app.show_chr_sel = 0;
							sel_ctrl_sub_init( app, 1, app.selUse, app.player_max, 1, 1 );
							shared_data.not_flip_cnt = 1;
						}
					} else {
						// In battle a skill whose column 8 is 20 or 92 is refused only while every
						// player character is alive, as counted by living_chr_get.
						if( (skill_data_tbl[app.have_item_list[app.itemIdx]][8] != 20 && skill_data_tbl[app.have_item_list[app.itemIdx]][8] != 92) ||
							living_chr_get(app,0) != shared_data.btl_ply_max ) {
							// The current phase is pushed onto ret_btl_pha first; if skill_use_chk
							// then fails it is popped back, leaving btl_pha as it was.
							app.ret_btl_pha[app.ret_btl_pha_idx++] = app.btl_pha;
							app.selUse = 0;
							app.btl_com_dat = 2;
							// The caster is the character at the head of btl_act_que_tbl, and its
							// SP comes from btl_chr_sp.
							i = app.scr_hensu[269+shared_data.btl_act_que_tbl[0]];
							app.skillIdxSta = app.have_item_list[app.itemIdx];
							if( skill_use_chk( app, i, app.skillIdxSta, app.btl_chr_sp[shared_data.btl_act_que_tbl[0]], 1 ) == 0 ) {
								snd_req_sub( app, KEY_DIR_4, 1 );
								app.btl_chr_flg[shared_data.btl_act_que_tbl[0]] |= 0x04;
								app.btl_chr_skill[shared_data.btl_act_que_tbl[0]] = (short)app.skillIdxSta;
								shared_data.not_flip_cnt = 1;
								app.sftKeyChg2 = 0;
								app.tag_set_flg = false;
								// Skills of type 9 or 10 go to phase 6 with fast_tag_set(app, 0);
								// all others reset area_check and go to phase 7 with
								// fast_tag_set(app, 1).
								if( skill_data_tbl[app.skillIdxSta][2] == 9 ||
									skill_data_tbl[app.skillIdxSta][2] == 10 ) {
									app.btl_pha = 6;
									fast_tag_set( app, 0 );
								} else {
									app.btl_pha = 7;
									app.area_check = 0;
									fast_tag_set( app, 1 );
								}
							} else {
								app.ret_btl_pha_idx--;
								app.btl_pha = app.ret_btl_pha[app.ret_btl_pha_idx];
							}
						}
					}
					// After a confirm with a non-empty list, cursor handling is skipped for this
					// frame.
					return;
				}
			}
			tmp = app.itemIdxSta;
			item_csr_ctrl2( app, 3, app.have_item_list_max, 7 );
		}
	}

	private void menu_skill_draw( GameLib app )
	{
		// Nothing is drawn while mnuFlg bit 0x100000 is set.
		if( (shared_data.mnuFlg & 0x0100000) == 0 ) {
			chr_skill_draw( app, 0 );
		}
	}

	private void menu_skill_ret( GameLib app )
	{
		app.sftKeyChg2 = 0;
		// Goes back to the character-selection stage with show_chr_sel = 1, so the next
		// menu_skill_init call opens the list again instead of starting over.
		app.show_chr_sel = 1;
		sel_ctrl_sub_init( app, 1, app.show_chr, app.player_max, 1, 1 );
		image_delete( app, KEY_DIR_22 );
		app.menu_title_mode = 0;
		if( japan ) {
			app.menu_title = "MENU";
		} else {
			app.menu_title = "Menu";
		}
		kill_menu();
	}


	////////////////////////////////////////////////////////////////
	// メニュー 入替え
	////////////////////////////////////////////////////////////////
	private void menu_narabi_init( GameLib app )
	{
		app.sftKeyChg = 3;
		// selCurPos -1 means no slot has been picked yet; a swap takes two confirms, first the
		// source slot and then the target.
		app.selCurPos = -1;
		app.selPos = 0;
		narabi_chk( app );
		sel_ctrl_sub_init( app, 2, 0, app.player_max, 1, 0 );
		// selSubPos holds the sub-position value scr_hensu[538 + character] of the character in
		// the highlighted slot.
		app.selSubPos = (short)app.scr_hensu[538+app.scr_hensu[269+app.selPos]];
		// jinkei_sel is only kept when there are more than four members.
		if( app.player_max > 4 ) {
			app.jinkei_sel = (short)get_now_yell( app );
		}
		app.menu_title_mode = 0;
		if( japan ) {
			app.menu_title = "FORMATION";
		} else {
			app.menu_title = "Formation";
		}
		add_menu( new Delegate(menu_narabi_ctrl), new Delegate(menu_narabi_draw), new Delegate(menu_narabi_ret) );
	}

	private void menu_narabi_ctrl( GameLib app )
	{
		int i, num;
		int repeat = 0;

		if( (app.joyCnt & 0x4c9L) == 0 ) {
			if( (shared_data.joyTrg & 0x3ff000L) != 0 ) {
				if( app.selCurPos < 0 ) {
					// In the first stage indexes below 8 come in pairs per front slot (0-7 map to
					// slots 0-3), and indexes from 8 map to slot i - 4, so 8 and 9 give slots 4
					// and 5.
					i = get_sc_key_idx( shared_data.joyTrg & 0x3ff000L );
					if( i < 8 ) {
						i /= 2;
					}
					if( i >= 8 ) {
						i -= 4;
					}
					if( i == app.selPos ) {
						repeat = 1;
					} else {
						app.selPos = (short)i;
						app.selSubPos = (short)app.scr_hensu[538+app.scr_hensu[269+app.selPos]];
						if( touch_mode == 0 ) {
							snd_req_sub( app, KEY_DIR_3, 1 );
						} else {
							repeat = 1;
						}
					}
				} else {
					// In the second stage i names slot*2 + sub-position; for i from 8, (i + 1) &
					// 0xe gives 8 for 8 and 10 for 9, so a back-row tap picks slot 4 or 5 with
					// sub-position 0.
					i = get_sc_key_idx( shared_data.joyTrg & 0x3ff000L );
					num = app.selPos*2+app.selSubPos;
					if( i >= 8 ) {
						i = ((i+1)&0x000e);
						num = app.selPos*2;
					}
					if( i == num ) {
						repeat = 1;
					} else {
						app.selPos = (short)(i/2);
						app.selSubPos = (short)(i&0x000001);
						if( touch_mode == 0 ) {
							snd_req_sub( app, KEY_DIR_3, 1 );
						} else {
							repeat = 1;
						}
					}
				}
			}
		}
		if( (shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || repeat != 0 ) {
			snd_req_sub( app, KEY_DIR_4, 1 );
			// The first confirm records the picked slot and its current sub-position in selCurPos
			// and selCurSubPos.
			if( app.selCurPos < 0 ) {
				app.selCurPos = app.selPos;
				app.selCurSubPos = (short)app.scr_hensu[538+app.scr_hensu[269+app.selCurPos]];
			} else {
				// If the target already has the chosen sub-position, or is a back slot, the two
				// characters trade sub-position values; otherwise the picked character takes
				// selSubPos. The character numbers in the two slots are swapped afterwards.
				if( app.scr_hensu[538+app.scr_hensu[269+app.selPos]] == app.selSubPos || app.selPos >= 4 ) {
					i = app.scr_hensu[538+app.scr_hensu[269+app.selCurPos]];
					app.scr_hensu[538+app.scr_hensu[269+app.selCurPos]] = app.scr_hensu[538+app.scr_hensu[269+app.selPos]];
					app.scr_hensu[538+app.scr_hensu[269+app.selPos]] = (short)i;
				} else {
					app.scr_hensu[538+app.scr_hensu[269+app.selCurPos]] = app.selSubPos;
				}
				i = app.scr_hensu[269+app.selCurPos];
				app.scr_hensu[269+app.selCurPos] = app.scr_hensu[269+app.selPos];
				app.scr_hensu[269+app.selPos] = (short)i;
				app.selCurPos = -1;
				if( app.player_max > 4 ) {
					app.jinkei_sel = (short)get_now_yell( app );
				}
			}
		} else if( (app.joyCnt & 0x0001) != 0 ) {
			// This joyCnt bit moves selPos down within front slots 0-3, stopping at 0; from a back
			// slot it goes to slot 4.
			num = app.selPos;
			if( app.selPos < 4 ) {
				app.selPos--;
				i = 4;
				if( i > app.player_max ) {
					i = app.player_max;
				}
				if( app.selPos < 0 ) {
					app.selPos = 0;
				}
			} else {
				app.selPos = 4;
			}
			if( app.selCurPos < 0 ) {
				app.selSubPos = (short)app.scr_hensu[538+app.scr_hensu[269+app.selPos]];
			}
			if( num != app.selPos ) {
				snd_req_sub( app, KEY_DIR_3, 1 );
			}
		} else if( (app.joyCnt & 0x0008) != 0 ) {
			// This bit moves selPos up within the front row, capped at min(4, player_max) - 1;
			// with player_max 3 the cap is slot 2. From a back slot it goes to the last slot,
			// player_max - 1.
			num = app.selPos;
			if( app.selPos < 4 ) {
				app.selPos++;
				i = 4;
				if( i > app.player_max ) {
					i = app.player_max;
				}
				if( app.selPos >= i ) {
					app.selPos = (short)(i-1);
				}
			} else {
				app.selPos = (short)(app.player_max-1);
			}
			if( app.selCurPos < 0 ) {
				app.selSubPos = (short)app.scr_hensu[538+app.scr_hensu[269+app.selPos]];
			}
			if( num != app.selPos ) {
				snd_req_sub( app, KEY_DIR_3, 1 );
			}
		} else if( (app.joyCnt & 0x00c0) != 0 ) {
			// With nothing picked, bit 0x40 moves from slots 0-1 to slot 4 and from slots 2-3 to
			// slot 5 when there are six or more members (slot 4 otherwise), while bit 0x80 moves
			// from slot 4 or 5 to slot 1 or 2.
			if( app.selCurPos < 0 && app.player_max > 4 ) {
				i = app.selPos;
				if( (app.joyCnt & 0x0040) != 0 ) {
					if( app.selPos < 2 ) {
						app.selPos = 4;
					} else if( app.selPos < 4 ) {
						if( app.player_max < 6 ) {
							app.selPos = 4;
						} else {
							app.selPos = 5;
						}
					}
				} else {
					if( app.selPos >= 4 ) {
						app.selPos -= 3;
						app.selSubPos = (short)app.scr_hensu[538+app.scr_hensu[269+app.selPos]];
					}
				}
				if( i != app.selPos ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
				}
			} else if( app.selCurPos >= 0 ) {
				i = app.selPos;
				num = app.selSubPos;
				// While a slot is picked, bit 0x40 raises selSubPos to 1 and, from there, moves to
				// the back row when there are more than four members; bit 0x80 lowers it to 0.
				// From a back slot, bit 0x80 goes to the front slot three below with sub-position
				// 1.
				if( app.selPos < 4 ) {
					if( (app.joyCnt & 0x0040) != 0 ) {
						app.selSubPos++;
						if( app.selSubPos >= 2 ) {
							app.selSubPos = 1;
							if( app.player_max > 4 ) {
								if( app.selPos < 2 ) {
									app.selPos = 4;
								} else if( app.player_max < 6 ) {
									app.selPos = 4;
								} else {
									app.selPos = 5;
								}
							}
						}
					} else if( (app.joyCnt & 0x0080) != 0 ) {
						app.selSubPos--;
						if( app.selSubPos < 0 ) {
							app.selSubPos = 0;
						}
					}
				} else {
					if( (app.joyCnt & 0x0080) != 0 ) {
						app.selPos -= 3;
						app.selSubPos = 1;
					}
				}
				if( i != app.selPos || num != app.selSubPos ) {
					snd_req_sub( app, KEY_DIR_3, 1 );
				}
			}
		}
	}
}
