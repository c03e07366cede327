/*
 * Runs the in-game save menu and sets up the load menu. A two-part frame (a clipped gradient
 * background, then a sliding title bar) is shared with the title screen, and a bust drawer
 * composes a body pattern with face patterns. menu_save_init backs up the selection state and
 * either registers the save control/draw/return callbacks or, from the title, switches the game
 * phase. menu_save_ctrl_sub then steps app.sys_menu_pha through four phases: slot list
 * (KEY_DIR_13), confirm (KEY_DIR_14), failure (KEY_DIR_16) and success (any other value).
 * menu_save_draw renders whichever phase is current, and menu_save_ret restores the backed-up
 * selection when the menu closes.
 */
using UnityEngine;
using System;

public partial class gameSystem : MonoBehaviour {
	
	//gameSystem_1
	
	private void menu_bup_draw(GameLib app, int x, int y, int chr, int alpha){
		int[] ptn = new int[]{
			560,590 ,662,692,722,752,810
		};
		
		//顔の場所
		int[,] face_tbl = new int[,] {
			{ 2,2 },
			{ 0,1 },{ 0,0 },{ 0,0 },{ 2,2 },{0,2},{ 0,0 }
		};
		
		int face1=-1;
		int face2=-1;
		
		// Skips the whole bust, faces included, while the body pattern's image slot still holds
		// -1.
		if (shared_data.all_img[app.all_idx[ptn[chr]]] == -1) return;
		
		draw_ptn_sub2(app, ptn[chr],x,y,100,100,0, alpha, 100,  0,0,0,0,0,0);
		if (face_tbl[chr,0] != 0) {
			face1 = ptn[chr]+4+(face_tbl[chr,0]-1)*3;
		}
		if (face_tbl[chr,1] != 0) {
			face2 = ptn[chr]+18+(face_tbl[chr,1]-1)*3;
		}
		if (face1 >= 0) {
			// Pattern numbers in these two ranges are drawn as several side-by-side pieces instead
			// of one pattern. Example: face1 597 gives cs = 3%3 = 0 and base 626+1*9 = 635, so
			// patterns 635, 638 and 641 are drawn at x offsets 0, 47 and 92.
			if (592 <= face1 && face1 <= 605) {
				int cs;
				int step;
				int	RCT_FACE03_01;
				
				if (face1 >= 594) {
					cs = (face1 - 594) % 3;
					step = 3;
					RCT_FACE03_01 = 626 + (face1 - 594) / 3 * 9;
				} else {
					// Numbers 592 and 593 use a fixed base of 620 and a step of 2, so 593 draws
					// 621, 623 and 625.
					cs = face1 - 592;
					step = 2;
					RCT_FACE03_01 = 620;
				}
				draw_ptn_sub2(app, RCT_FACE03_01+cs,x+face_pos_tbl[chr][0],y+face_pos_tbl[chr][1],100,100,0, alpha, 100,  0,0,0,0,0,0);
				draw_ptn_sub2(app, RCT_FACE03_01+step+cs,x+face_pos_tbl[chr][0]+47,y+face_pos_tbl[chr][1],100,100,0, alpha, 100,  0,0,0,0,0,0);
				draw_ptn_sub2(app, RCT_FACE03_01+step*2+cs,x+face_pos_tbl[chr][0]+13+74+5,y+face_pos_tbl[chr][1],100,100,0, alpha, 100,  0,0,0,0,0,0);
			}
			else if (754 <= face1 && face1 <= 767) {
				int cs;
				int step;
				int	RCT_FACE059_001;
				
				if (face1 >= 756) {
					cs = (face1 - 756) % 3;
					step = 3;
					RCT_FACE059_001 = 786 + (face1 - 756) / 3 * 6;
				} else {
					cs = face1 - 754;
					step = 2;
					RCT_FACE059_001 = 782;
				}
				draw_ptn_sub2(app, RCT_FACE059_001+cs,x+face_pos_tbl[chr][0],y+face_pos_tbl[chr][1],100,100,0, alpha, 100,  0,0,0,0,0,0);
				draw_ptn_sub2(app, RCT_FACE059_001+step+cs,x+face_pos_tbl[chr][0]+24,y+face_pos_tbl[chr][1],100,100,0, alpha, 100,  0,0,0,0,0,0);
			}
			else {
				draw_ptn_sub2(app, face1,x+face_pos_tbl[chr][0],y+face_pos_tbl[chr][1],100,100,0, alpha, 100,  0,0,0,0,0,0);
			}
		}
		if (face2 >= 0) {
			draw_ptn_sub2(app, face2,x+face_pos_tbl[chr][2],y+face_pos_tbl[chr][3],100,100,0, alpha, 100,  0,0,0,0,0,0);
		}
	}
	
	/// <summary>
	/// Advances the menu slide animation by one frame and clips the background to the part that has
	/// been revealed. A negative menu_act_time counts up to 0 while opening, and a positive one
	/// counts down while closing. The clip pushed here is popped in title_menu_back_end, so both
	/// must run in the same frame with nothing changing menu_act_time between them.
	/// </summary>
	private void title_menu_back(GameLib app){
		if (app.menu_act_time < 0) {
			app.menu_act_time++;
			if (app.title_jump != 0) {
				// When the opening slide finishes from the title, sftKeyChg is set on the frame
				// where the counter reaches 0.
				if (app.menu_act_time == 0) app.sftKeyChg = 3;
			}
		} else if (app.menu_act_time > 0) {
			app.menu_act_time--;
		}

		// Clip top is 13+119*|t|+28. At t = -5 the top is 636 and only 4 rows show. At t = -1 the
		// top is 160 and the height is 480.
		if (app.menu_act_time < 0) {
			setClipPush();
			setClip(-(screen_ofx), (8+5) + 119 * app.menu_act_time*-1+28,
					screen_width,640-((8+5) + 119 * app.menu_act_time*-1+28));
		} else if (app.menu_act_time > 0) {
			setClipPush();
			// While closing, the offset uses 5-t. At t = 5 the top is 41 (almost full height), and
			// at t = 1 it is 517.
			setClip(-(screen_ofx), (8+5) + 119 * (5-app.menu_act_time)+28,
					screen_width, 640-((8+5) + 119*(5 - app.menu_act_time)+28));
		}
		if (app.menu_act_time != 0 || app.title_menu_end_flg == 0) {
			fillRectGradationRGB(-(screen_ofx), 40,screen_width,600, 0x7f, 0x00,0x46,0x46,0x00);
		}
	}
	/// <summary>
	/// Draws the title bar, shifted down by the same 119-per-frame offset used for the clip, then
	/// pops that clip. It also draws the menu title, the flick hint and the page counter.
	/// </summary>
	private void title_menu_back_end(GameLib app){
		// mnuy starts at the bar's resting text y and gets the slide offset added, so the text
		// moves with the bar.
		int mnuy = KEY_DIR_SC_DN;

			
		if (app.menu_act_time != 0) {
			setClipPop();
		}

		if (app.menu_act_time < 0) {
			int DTY = 119 * app.menu_act_time*-1;
			// Stretch percentages are the fill width divided by 3, times 100, with 0.009 added
			// before truncation. With screen_ofx 0 this gives (7.333+0.009)*100 = 734.
			draw_ptn_sub(app, 226 ,-(screen_ofx),8+5+DTY,(int)(((22 + screen_ofx)/3f+0.009)*100),100,0);
			draw_ptn_sub(app, 227 ,938,8+5+DTY,(int)(((screen_width-938)/3f+0.009)*100),100,0);
			draw_ptn(app, 225, 22,8+5+DTY);
			draw_ptn(app, 146 ,365+17,8+5+DTY);

			mnuy+= DTY;
		} else if (app.menu_act_time > 0) {
			int DTY = 119 * (5 - app.menu_act_time);
			draw_ptn_sub(app, 226 ,-(screen_ofx),8+5+DTY,(int)(((22 + screen_ofx)/3f+0.009)*100),100,0);
			draw_ptn_sub(app, 227 ,938,8+5+DTY,(int)(((screen_width-938)/3f+0.009)*100),100,0);
			draw_ptn(app, 225, 22,8+5+DTY);
			draw_ptn(app, 146 ,365+17,8+5+DTY);
			
			mnuy+=DTY;
		} else if (app.title_menu_end_flg == 0) {
			draw_ptn_sub(app, 226 ,-(screen_ofx),8+5,(int)(((22 + screen_ofx)/3f+0.009)*100),100,0);
			draw_ptn_sub(app, 227 ,938,8+5,(int)(((screen_width-938)/3f+0.009)*100),100,0);
			draw_ptn(app, 225 ,22,8+5);
			draw_ptn(app, 146 ,365+17,8+5);
		}
		
		setFont(0, KEY_DIR_24);
		__setColor(app, 0x00ffffff);
		if (app.menu_act_time != 0 || app.title_menu_end_flg == 0) {
			drawStringCenter(app.menu_title, 480, mnuy);
			
			setFont(0, KEY_DIR_12);
		
			if (shared_data.gamPha != KEY_DIR_13) {
				// The flick hint is shown only while sys_save[KEY_DIR_17] is 0.
				if (shared_data.sys_save[KEY_DIR_17] == 0) {
					setFont(0, 18);
					draw_ptn(app, 194,767-3+disp_size_ofs,mnuy+4);
					if (japan) {
						_drawString("を下にフリックで",818-3+disp_size_ofs,mnuy+2);
						_drawString("メニューを閉じます",818-3+disp_size_ofs,mnuy+22);
					} else {
						_drawString("Flick down to",818-3+disp_size_ofs,mnuy+2);
						_drawString("close menu.",818-3+disp_size_ofs,mnuy+22);
					}
					setFont(0, 24);
				}
				draw_ptn_sub2(app, 194, 452, mnuy-29, 100,80, 0, 0x64, icade_col_par_get(), 0,0,0,0,0,0);
				if (shared_data.gamPha == KEY_DIR_7) {
					// Page indicator: selOptSta 0..5 shows "1/2" and 6..11 shows "2/2".
					drawStringCenter("" + (app.selOptSta / 6 + 1) + "/" + 2 , 660,mnuy+5);
				}
			}
		}
		setFont(0, KEY_DIR_12);
	}

	/// <summary>
	/// Must run before the save callbacks. The bk_sel* copies made here are written back by
	/// menu_save_ret and by the title-return path in menu_save_ctrl_sub.
	/// </summary>
	private void menu_save_init(GameLib app){
		app.sftKeyChg=3;
		app.bk_selNum=app.selNum;
		app.bk_selVec=app.selVec;
		app.bk_selMax=app.selMax;
		app.bk_selXlen=app.selXlen;
		app.bk_selLoopMode=app.selLoopMode;
		// The cursor starts on the slot index stored in sys_save[4].
		app.menu_csr=shared_data.sys_save[4];
		app.menu_idx_start = 0;
		save_item_make(app);
		
		// Callbacks are registered only in normal play. From the title, the game phase is switched
		// instead.
		if (app.title_jump == 0) {
			add_menu(new Delegate(menu_save_ctrl), new Delegate(menu_save_draw), new Delegate(menu_save_ret));
			app.sub_cock_draw_cancel_flg = 1;
		} else {
			app.sftKeyChg2 = 0;
			shared_data.gamPha = KEY_DIR_13;
		}
		
		// Both the clr and taiken save modes force sftKeyChg to 9. This override is repeated after
		// every later sftKeyChg assignment in this menu.
		if (app.clr_save_flg != 0) {
			app.sftKeyChg = 9;
			app.sftKeyChg2 = 0;
		}
		if (app.taiken_save_flg != 0) {
			app.sftKeyChg = 9;
			app.sftKeyChg2 = 0;
		}
		app.genCnt=0;
		app.genFlg=0;
		app.selGrp=1;
		app.menu_title_mode=0;
		if (japan) {
			app.menu_title="SAVE";
		} else {
			app.menu_title="Save";
		}
		app.sys_menu_pha = KEY_DIR_13;
	}
	private void menu_save_ctrl(GameLib app){
		menu_save_ctrl_sub(app);
	}
	/// <summary>
	/// Handles input only once the slide has finished and the menu is not ending. The final block,
	/// run outside that gate, handles the back key when the menu was opened from the title.
	/// </summary>
	private void menu_save_ctrl_sub(GameLib app){
		int i;
		long game_time,game_time2;
		int flg2=0;
		int end_flg=0;
		
		if (app.clr_save_flg != 0) {
			clear_save_button = 1;
		}
		
		if (app.kakin_shop_flg == 2 || app.kakin_shop_flg == 3) {
			app.cptDrw |= (0x04000000);
		}
		if (app.menu_act_time == 0 && app.title_menu_end_flg == 0) {
			if (app.sys_menu_pha == KEY_DIR_13) {
				// While the return-to-title dialog is open (genCnt non-zero), the slot list gets
				// no input and menu_sel is -1.
				if (app.genCnt == 0 && (app.selGrp != 0 || app.title_jump != 0)) {
					app.menu_sel=menu_proc(app, app.menu_one_page_data,3,3, -1, -1,95,0,-1,app.cur_col, -1, 64, 3);
				} else {
					app.menu_sel=-1;
				}
				if (app.selGrp != 0 || app.title_jump != 0 || app.clr_save_flg != 0 || app.taiken_save_flg != 0 || app.genCnt != 0) {
					// A picked slot opens the confirm phase with "yes" (selAsk 0) preselected.
					if (app.menu_sel != -1 && (shared_data.joyTrg & (0x200|_KEY_DIR_SOFT1)) == 0 && app.genCnt == 0) {
						shared_data.not_flip_cnt = 2;
						app.selAsk=1;
						sel_ctrl_init(app, 1,app.selAsk,2);
						app.sys_menu_pha=KEY_DIR_14;
						app.sftKeyChg=3;
						app.sftKeyChg2=0;
						st_select_key=0;
					} else if (app.genCnt != 0){
						// Touch on one of the two dialog buttons: get_sc_key_idx minus 4 gives the
						// button, 0 or 1. Touching a different button selects it, or confirms at
						// once when touch_mode is non-zero. Touching the already selected button
						// confirms.
						if (((app.joyCnt & 0x4c9) == 0) &&((shared_data.joyTrg & (0x10000|0x20000)) != 0)) {
							if (app.genFlg != (sbyte)(get_sc_key_idx(shared_data.joyTrg & (0x10000|0x20000))-4)) {
								app.genFlg = (sbyte)(get_sc_key_idx(shared_data.joyTrg & (0x10000|0x20000))-4);
								
								if (touch_mode == 0) {
									snd_req_sub(app, KEY_DIR_3, 1);
								} else {
									flg2 = 1;
								}
							} else {
								flg2 = 1;
							}
						}
						
						if ((shared_data.joyTrg & (_KEY_DIR_SOFT1|_KEY_DIR_SELECT)) != 0 || flg2 != 0) {
							st_select_key = 0;
							
							if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || flg2 != 0) {
								snd_req_sub(app, KEY_DIR_4, 1);
								// Confirming the first button in the first-level dialog sets
								// gamPha to 5. Any other confirm, or a cancel, backs out one
								// level, and genCnt is clamped at 0.
								if (app.genCnt == 1 && app.genFlg == 0) {
									shared_data.gamPha=5;
								}else {
									if (app.clr_save_flg == 0) {
										app.sftKeyChg=3;
									}else {
										app.sftKeyChg = 9;
										app.sftKeyChg2=0;
									}
									if (app.taiken_save_flg != 0) {
										app.sftKeyChg = 9;
										app.sftKeyChg2=0;
									}
									app.genCnt--;
									if (app.genCnt<0) {
										app.genCnt = 0;
									}
								}
							} else {
								st_select_key = 0;
								
								snd_req_sub(app, KEY_DIR_3, 1);
								if (app.clr_save_flg == 0) {
									app.sftKeyChg=3;
								}else {
									app.sftKeyChg = 9;
									app.sftKeyChg2=0;
								}
								if (app.taiken_save_flg != 0) {
									app.sftKeyChg = 9;
									app.sftKeyChg2=0;
								}
								app.genCnt--;
								if (app.genCnt<0) {
									app.genCnt = 0;
								}
							}
						} else if ((app.joyCnt & (0x40|0x80)) != 0) {
							st_select_key = 0;
							if (app.genCnt <= 2) {
								// Left/right toggles the choice: (0+1)&1 = 1 and (1+1)&1 = 0.
								app.genFlg = (sbyte)((app.genFlg + 1) & 1);
								snd_req_sub(app, KEY_DIR_3, 1);
							}
						}
						// Levels other than 1 stop here. At level 1, control reaches the
						// title-back check below, which requires genCnt 0.
						if (app.genCnt != 1) {
							return;
						}
					}
				}
			} else if (app.sys_menu_pha == KEY_DIR_14) {
				// The play time is sampled before anything else in this frame, so the value saved
				// is the one from the moment of confirmation.
				game_time = game_time2=now_get_game_time(app);
				if ((shared_data.joyTrg & (0x10000|0x20000)) != 0) {
					// Touch handling follows the same select-or-confirm rule as the
					// return-to-title dialog.
					if (app.selAsk != get_sc_key_idx(shared_data.joyTrg & (0x10000|0x20000))-4) {
						app.selAsk = get_sc_key_idx(shared_data.joyTrg & (0x10000|0x20000))-4;
						sel_ctrl_init(app, 1,app.selAsk,2);
						if (touch_mode == 0) {
							snd_req_sub(app, KEY_DIR_3, 1);
						} else {
							flg2 = 1;
						}
					} else {
						flg2 = 1;
					}
				} else {
					app.selAsk=sel_ctrl(app);
				}
				
				// Cancel returns to the slot list, and end_flg keeps the title-back check below
				// from reacting to the same key press.
				if ((shared_data.joyTrg & _KEY_DIR_SOFT1) != 0) {
					snd_req_sub(app, KEY_DIR_3, 1);
					app.sys_menu_pha = KEY_DIR_13;
					end_flg = 1;
					if (app.clr_save_flg != 0) {
						app.sftKeyChg = 9;
					}
					app.sftKeyChg2=0;
				} else if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || flg2 != 0) {
					app.sys_menu_pha = KEY_DIR_13;
					end_flg = 1;
					
					snd_req_sub(app, KEY_DIR_4, 1);
					
					if (app.clr_save_flg != 0 || app.taiken_save_flg != 0) {
						app.sftKeyChg = 9;
					}
					// "Yes" saves. Any other choice just returns to the list.
					if (app.selAsk == 0) {
						if (app.kakin_jump_flg != 0 || app.review_flg != 0) {
							// scr_hensu 7, 276 and 277 are overwritten only for the save call and
							// afterwards restored from keep_msg_game, so the written data holds
							// the overwritten values.
							if (app.kakin_shop_flg == 0) {
								app.scr_hensu[7] = 1;
								app.scr_hensu[276] = 0;
								app.scr_hensu[277] = 0;
							}
						}
						
						app.startGameTime = currentTimeMillis();
						
						// The chosen slot is written first and its result decides success or
						// failure. A second write to index 3 follows, and its result is ignored.
						i=game_save(app, game_time, app.menu_sel);
						
						game_save(app, game_time, 3);
						app.sftKeyChg=0;
						// Slot summaries are rebuilt so the list and the gold/time line show the
						// new data.
						save_item_make(app);
						if (i>0){
							app.sys_menu_pha = KEY_DIR_15;
						}else {
							app.sys_menu_pha = KEY_DIR_16;
						}
						if (app.kakin_jump_flg != 0 || app.review_flg != 0) {
							if (app.kakin_shop_flg == 0) {
								app.scr_hensu[276] = app.keep_msg_game[0];
								app.scr_hensu[277] = app.keep_msg_game[1];
								app.scr_hensu[7] = app.keep_msg_game[2];
							}else {
								app.kakin_shop_flg = 3;
							}
						}
					}else {
					}
				}
			} else if (app.sys_menu_pha == KEY_DIR_16) {
				// The failure message closes on select or 0x1000 and goes back to the list. A
				// non-zero kakin_shop_flg becomes 2, which menu_save_ret handles later.
				if ((shared_data.joyTrg & (_KEY_DIR_SELECT|0x1000)) != 0) {

					snd_req_sub(app, KEY_DIR_4, 1);
					if (app.clr_save_flg == 0) {
						app.sftKeyChg=3;
					}else {
						app.sftKeyChg=9;
					}
					if (app.taiken_save_flg != 0) {
						app.sftKeyChg=9;
					}
					app.genCnt=0;
					app.sftKeyChg2=0;
					app.sys_menu_pha = KEY_DIR_13;
					
					if (app.kakin_jump_flg != 0 || app.review_flg != 0) {
						if (app.kakin_shop_flg != 0) {
							app.kakin_shop_flg = 2;
						}
					}
				}
			} else {
				// Success phase: dismissing the message returns to the list. When the menu was
				// entered by jump or review, it is also closed through menu_save_ret, which sees
				// sys_menu_pha already set back to KEY_DIR_13.
				if ((shared_data.joyTrg & (_KEY_DIR_SELECT|0x1000)) != 0) {
					snd_req_sub(app, KEY_DIR_4, 1);
					if (app.clr_save_flg == 0) {
						app.sftKeyChg = 3;
					} else {
						app.sftKeyChg = 9;
					}

					if (app.taiken_save_flg != 0) {
						app.sftKeyChg = 9;
					}
					app.genCnt = 0;
					app.sftKeyChg2 = 0;
					app.sys_menu_pha = KEY_DIR_13;
					if (app.kakin_jump_flg != 0 || app.review_flg != 0) {
						menu_save_ret(app);
						
						// kakin_req_flg is set to the jump value plus 5, except for review and for
						// jump value 3.
						if (app.review_flg == 0 && app.kakin_jump_flg != 3) {
							kakin_req_flg = app.kakin_jump_flg + 5;
							back_draw_cnt = 3;
						}
						
						app.selSys = 0;
						app.selGrp = 0;
						app.kakin_jump_flg = 0;
						if (app.kakin_shop_flg == 0) {
							shared_data.mnuFlg = 0;
							app.cptDrw &= ~0x20;
							
							app.scr_hensu[7] = 0;
						}else {
							app.kakin_shop_flg = 1;
						}
						app.sftKeyChg=3;
						app.sftKeyChg2=0;
						
						if (app.review_flg != 0) {
							// Opens an external page, clears the review flag and saves
							// app.kakin_hensu through data_idx_save_short.
							Application.OpenURL ("market://details?id=com.example.rpggame");
				
							app.review_flg = 0;
							back_draw_cnt = 3;
				
							data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
							if (app.scr_hensu[277] == 9) {
								app.scr_hensu[276] = 1;
								app.scr_hensu[277] = 0;
							}
							app.cptDrw &= ~(0x04000000);	//No_75 filter画像分削除
						}

						// crack_flg selects a four-item or three-item selection for the following
						// sel_ctrl_init.
						if (shared_data.crack_flg == 0) {
							sel_ctrl_init(app, 0,app.selGrp,4);
						}else {
							sel_ctrl_init(app, 0,app.selGrp,3);
						}
					}
				}
			}
		}
		
		if (app.title_jump != 0 && app.menu_act_time == 0 && end_flg == 0 && app.sys_menu_pha == KEY_DIR_13 && app.genCnt == 0) {
			if ((shared_data.joyTrg & _KEY_DIR_SOFT1) != 0) {
				snd_req_sub(app, KEY_DIR_3, 1);
				// Back on the slot list after a title jump: in the normal case the backed-up
				// selection, game phase and BGM are restored and title_jump is cleared. In clr or
				// taiken save mode, the return-to-title dialog opens instead, with the second
				// button preselected.
				if (app.clr_save_flg == 0 && app.taiken_save_flg == 0) {
					
					app.selNum=app.bk_selNum;
					app.selVec=app.bk_selVec;
					app.selMax=app.bk_selMax;
					app.selXlen=app.bk_selXlen;
					app.selLoopMode=app.bk_selLoopMode;
					shared_data.gamPha=app.bk_gamPha;
					bgm_req(app, app.bk_bgm);
					app.sftKeyChg=3;
					app.sftKeyChg2=0;
					if (app.title_jump != 0) {
						app.sftKeyChg2 = KEY_DIR_8;
						app.sync_time =  KEY_DIR_ALL;
						shared_data.mnuFlg &= ~0x30;
						app.map_rewrite_flg = 1;
						app.scr_hensu[7] = 0;
					}
					sel_ctrl_sub_init(app, 1,app.selSys,5,1,1);
					app.title_jump = 0;
				} else {
					app.genCnt=1;
					app.genFlg=1;
					app.sftKeyChg=3;
					app.sftKeyChg2=0;
				}
			}
		}
		
	}
	/// <summary>
	/// Draws the frame, the gold and play time of the slot under the cursor, the three slot rows,
	/// and then the dialog of the current phase.
	/// </summary>
	private void menu_save_draw(GameLib app){
		
		// next_save_sync_mode is set only while it is -1: 1 when entered by jump, otherwise 0.
		if (app.next_save_sync_mode == -1) {
			if (app.kakin_jump_flg != 0) {
				app.next_save_sync_mode = 1;
			} else {
				app.next_save_sync_mode = 0;
			}
		}
		
		snd_on_off_chk(app);

		int i;
		int dtx=22;
		int dty=452;
	
		draw_ptn_sub(app, 229 ,-(screen_ofx)+dtx-22,dty,(int)(((22 + screen_ofx)/3f+0.009)*100),100,0);
		draw_ptn_sub(app, 230 ,dtx+916,dty,(int)(((screen_width-938)/3f+0.009)*100),100,0);
		draw_ptn(app, 228,dtx,dty);

		if (app.sav_tmp_dat[app.menu_csr][0] != 0) {
			setFont(0, KEY_DIR_24);
			__setColor(app, 0x00ffffff);
			if (japan) {
				_drawString("GOLD",dtx+660-22,dty+462-452-5);
			} else {
				_drawString("Gold",dtx+660-22,dty+462-452-5);
			}
			// Gold is rebuilt from two 16-bit halves. For example, [7] = 1 and [6] = 0x86A0 give
			// 65536+34464 = 100000.
			draw_kazu_str(app, (app.sav_tmp_dat[app.menu_csr][7]& 0xffff)<<16 | (app.sav_tmp_dat[app.menu_csr][6]&0xffff),1,dtx+624-22,dty+462-452-5);
		
		
			// Hours are right-aligned to width 3, and minutes and seconds are zero-padded, so
			// 5,7,3 becomes "  5:07:03".
			string str = string.Format("{0, 3}:{1, 2:d2}:{2, 2:d2}",
										app.sav_tmp_dat[app.menu_csr][2], app.sav_tmp_dat[app.menu_csr][3], app.sav_tmp_dat[app.menu_csr][4]); //Time
            _drawString(str ,dtx+380-144-22,dty+462-452-5);

			setFont(0, KEY_DIR_12);
		}

		for (i = 0;i < 3;i ++) {
				// The three slot rows sit at y 110, 230 and 350.
				save_item_draw(app, i, KEY_DIR_28,110+120*i,app.menu_csr);
		}
		
		
		
		if (app.sys_menu_pha == KEY_DIR_13) {
			if (app.genCnt == 1) {
				window_draw3(app, 80, 160, 800, 240, 8);

				__setColor(app, 0x00ffffff);
				if (japan) {
					_drawStringWidthCenter("タイトルに戻りますか？",480,240-52+app.fonty);
				} else {
					_drawStringWidthCenter("Return to title?",480,240-52+app.fonty);
				}
				for (i = 0;i < 2 ;i++ ) {
					int a = 100;
					// Only the chosen button gets the icade colour percentage, and only when
					// sys_save[KEY_DIR_19] is non-zero. Other buttons stay at 100.
					if (i == app.genFlg) {
						if (shared_data.sys_save[KEY_DIR_19] != 0) {
							a = icade_col_par_get();
						}
					}
					draw_menu_icon_button(app, 198+i, 280+i*300, 260, 100, KEY_DIR_4+i,a,0,0,0,0);
				}
			}
		} else {
			if (app.sys_menu_pha == KEY_DIR_14) {
				window_draw3(app, 80, 160, 800, 240, 8);

				string str;
				__setColor(app, 0x00ffffff);
				
				// Element 0 of the slot summary being zero selects the empty-slot question.
				// Otherwise a second line asks about overwriting.
				if (app.sav_tmp_dat[app.menu_csr][0] == 0) {
					if (japan) {
						str = string.Format("DATA.{0}へSAVEしますか？",app.menu_sel+1);
					} else {
						str = string.Format("Save to File {0}?",app.menu_sel+1);
					}
				} else {
					if (japan) {
						str = string.Format("DATA.{0}にはデータがあります。",app.menu_sel+1);
						_drawStringWidthCenter("上書きSAVEしますか？",480,240-22+app.fonty);
					} else {
						str = string.Format("There is already data saved to File {0}.",app.menu_sel+1);
						_drawStringWidthCenter("Overwite?",480,240-22+app.fonty);
					}

				}
				_drawStringWidthCenter(str,480,240-52+app.fonty);
				for (i = 0;i < 2 ;i++ ) {
					int a = 100;
					if (i == app.selAsk) {
						if (shared_data.sys_save[KEY_DIR_19] != 0) {
							a = icade_col_par_get();
						}
					}
					draw_menu_icon_button(app, 198+i, 280+i*300, 260, 100, KEY_DIR_4+i,a,0,0,0,0);
				}
			} else if (app.sys_menu_pha == KEY_DIR_16) {
				window_draw3(app, 80, 160, 800, 240,8);
				sys_key_req(KEY_DIR_0 ,-(screen_ofx),0,screen_width,640,1,2);
				string str;
				__setColor(app, 0x00ffffff);

				if (japan) {
					str = string.Format("Data.{0}にSAVEできませんでした｡",app.menu_sel+1);
				} else {
					str = string.Format("Could not save to File {0}.",app.menu_sel+1);
				}
				_drawStringWidthCenter(str,480,253+app.fonty);

				if (japan) {
					_drawStringWidthCenter("空き容量や設定等をご確認ください。",480,283+app.fonty);
				} else {
					_drawStringWidthCenter("Please check settings and available memory.",480,283+app.fonty);
				}
				// The arrow moves 0..4 pixels, advancing one step every 4 sysTim ticks.
				draw_ptn(app, 196,790,328 + app.sysTim/4%5);
			} else {
				if (app.kakin_jump_flg != 0) {
					// The sync flag is set again on every frame the success message is shown: 10
					// for a jump entry, otherwise 2.
					app.next_save_sync_flg = 10;
				} else {
					app.next_save_sync_flg = 2;
				}
				window_draw3(app, 80, 160, 800, 240,8);
				sys_key_req(KEY_DIR_0 ,-(screen_ofx),0,screen_width,640,1,2);

				string str;
				__setColor(app, 0x00ffffff);

				if (japan) {
					str = string.Format("Data.{0}にSAVEしました｡",app.menu_sel+1);
				} else {
					str = string.Format("Saved to File {0}.",app.menu_sel+1);
				}
				_drawStringWidthCenter(str,480,268+app.fonty);
				draw_ptn(app, 196,790,328 + app.sysTim/4%5);
			}
		}
	}
	/// <summary>
	/// Back handler. In the list phase it restores the selection state saved by menu_save_init and
	/// removes the menu. In the confirm phase it only returns to the list.
	/// </summary>
	private void menu_save_ret(GameLib app){
		st_select_key = 0;
		save_st_select_key = 0;
		if (app.kakin_shop_flg == 2 || app.kakin_shop_flg == 3) {
			app.cptDrw |= (0x04000000);
		}

		if (app.sys_menu_pha == KEY_DIR_13) {
			app.selNum=app.bk_selNum;
			app.selVec=app.bk_selVec;
			app.selMax=app.bk_selMax;
			app.selXlen=app.bk_selXlen;
			app.selLoopMode=app.bk_selLoopMode;
			sel_ctrl_sub_init(app, 1,app.selSys,5,1,1);
			app.sub_cock_draw_cancel_flg = 0;
			// The title is reset to the system menu name only when scut_save_flg is 0.
			if (app.scut_save_flg == 0) {
				app.menu_title_mode=0;

				if (japan) {
					app.menu_title="SYSTEM";
				} else {
					app.menu_title="System";
				}
			}
			
			// kakin_shop_flg 2 (set after a failed save) drops to 1, and the selection is rebuilt
			// from selEqu, selUse and selSubMnu. Jump value 3 gets sftKeyChg 0.
			if (app.kakin_shop_flg == 2) {
				app.kakin_shop_flg = 1;
				app.sftKeyChg=3;
				app.sftKeyChg2=0;
				
				if (app.kakin_jump_flg == 3) {
					app.sftKeyChg=0;
				}
				app.review_flg = 0;
				app.kakin_jump_flg = 0;
				app.map_rewrite_flg = 1;
				app.selSys = app.selEqu;
				app.selGrp = app.selUse;
				
				app.selAsk = app.selSubMnu;
				if (shared_data.crack_flg == 0) {
					sel_ctrl_init(app, 0,app.selGrp,4);
				}else {
					sel_ctrl_init(app, 0,app.selGrp,3);
				}
			}
			kill_menu();
		} else if (app.sys_menu_pha == KEY_DIR_14) {
			app.sys_menu_pha = KEY_DIR_13;
			if (app.clr_save_flg != 0) {
				app.sftKeyChg=9;
			}
			app.sftKeyChg2=0;
		}
	}

	/// <summary>
	/// Same backup and slot setup as menu_save_init. From the title it starts the opening slide at
	/// -5, which takes five frames of 119 pixels in title_menu_back, and loads the bust images.
	/// Otherwise it registers the load callbacks.
	/// </summary>
	private void menu_load_init(GameLib app){
		
		app.bk_selNum=app.selNum;
		app.bk_selVec=app.selVec;
		app.bk_selMax=app.selMax;
		app.bk_selXlen=app.selXlen;
		app.bk_selLoopMode=app.selLoopMode;
		
		app.menu_csr=shared_data.sys_save[4];
		app.menu_idx_start = 0;
		save_item_make(app);
		app.sftKeyChg=3;
		app.genFlg=0;
		app.selGrp=1;
		if (app.title_jump != 0) {
			app.sftKeyChg=0;
			app.sftKeyChg2=0;
			shared_data.gamPha=KEY_DIR_9;
			app.menu_act_time = -5;
			menu_bup_img_set(app);
		} else {
			add_menu(new Delegate(menu_load_ctrl), new Delegate(menu_load_draw), new Delegate(menu_load_ret));
			app.sub_cock_draw_cancel_flg = 1;
		}
		app.menu_title_mode=0;
		if (japan) {
			app.menu_title="LOAD";
		} else {
			app.menu_title="Load";
		}
		app.sys_menu_pha = KEY_DIR_9;
	}
}
