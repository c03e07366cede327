/*
 * Drives several game screens and math helpers. It covers the party formation screen (draw and
 * cancel), the system menu with its return-to-title dialog, and the paid shop it opens. Each
 * screen is pushed with add_menu as a ctrl/draw/ret delegate triple and popped with kill_menu,
 * sharing cursor state in GameLib fields such as selSys, selOpt, genCnt and selAsk. The rest is
 * fixed-point math with 4096 as one (division, multiplication, arctangent, 4096-step direction,
 * integer square root) plus resets for battle and effect state.
 */
using UnityEngine;
using System;

public partial class gameSystem {
	private void menu_narabi_draw(GameLib app) {
		int dy;
		int loop;
		int col;
		int c;
		int pt;
		int pos;
		int pno;
		int y;
		int cur_col;
		int area;
		string[] wk;
		string[] wk2;
		string[] swk;
		string[] swk2;
		// wk/wk2 hold the Japanese labels and swk/swk2 the English ones in the same order, so one
		// index picks the right text for either language.
		wk = new string[]{"FRONT", "BACK", "SUBMEMBER", "FRONTメンバーの効果", "BACKメンバーの効果"};
		wk2 = new string[]{"与えるダメージが２０％アップ", "受けるダメージが２０％アップ", "与えるダメージが２０％ダウン", "受けるダメージが２０％ダウン"};
		swk = new string[]{"Vanguard", "Rearguard", "Submember", "Vanguard member effects", "Rearguard member effects"};
		swk2 = new string[]{"Attack 20% up", "Damage 20% up", "Attack 20% down", "Damage 20% down"};
		// With four or fewer players only the FRONT and BACK headers are drawn, and dy = -185
		// lifts the effect boxes into the space the yell panel would otherwise take.
		y = 2;
		dy = -185;
		if (app.player_max > 4) {
			y = 3;
			dy = 0;
		}
		this.__setColor(app, 16777215);
		for (loop = 0; loop < y; loop++) {
			fillRectRGB(24 + loop * 170, 100, 160, 35, -1308595457, 0, 1);
			if (japan) {
				this.drawStringCenter(wk[loop], 24 + loop * 170 + 80, 104);
			} else {
				this.drawStringCenter(swk[loop], 24 + loop * 170 + 80, 104);
			}
		}
		// The third column and the yell panel exist only when there are more than four players;
		// the panel text comes from the row of senjyutu_setumei_tbl chosen by app.jinkei_sel.
		if (app.player_max > 4) {
			fillRectRGB(534, 100, 402, 35, -1308595457, 0, 1);
			if (japan) {
				this.drawStringCenter("SUBMEMBERによるエール効果", 735, 104);
			} else {
				this.drawStringCenter("Submember Yell effects", 735, 104);
			}
			window_draw3(app, 534, 135, 402, 140, 512);
			if (japan) {
				this._drawString(this.get_pname_chg(app, senjyutu_setumei_tbl[(int) app.jinkei_sel][0]), 542, 143);
				this._drawString("エール:", 542, 167);
				this._drawString("効果\u3000:", 542, 191);
				for (loop = 0; loop < 3; loop++) {
					this._drawString(senjyutu_setumei_tbl[(int) app.jinkei_sel][1 + loop], 618, 167 + loop * 24);
				}
			} else {
				this._drawString(this.get_pname_chg(app, e_senjyutu_setumei_tbl[(int) app.jinkei_sel][0]), 542, 143);
				this._drawString("Yell:", 542, 167);
				this._drawString("Effect:", 542, 191);
				for (loop = 0; loop < 3; loop++) {
					this._drawString(e_senjyutu_setumei_tbl[(int) app.jinkei_sel][1 + loop], 618, 167 + loop * 24);
				}
			}
		}
		for (loop = 0; loop < 2; loop++) {
			this.setFont(0, 24);
			fillRectRGB(534, 285 + loop * 106 + dy, 402, 35, -1308595457, 0, 1);
			if (japan) {
				this.drawStringCenter(wk[3 + loop], 735, 281 + loop * 106 + dy + 8);
			} else {
				this.drawStringCenter(swk[3 + loop], 735, 281 + loop * 106 + dy + 8);
			}
			window_draw3(app, 534, 320 + loop * 106 + dy, 402, 60, 512);
			if (japan) {
				this._drawString(wk2[loop * 2], 566, 320 + loop * 106 + dy + 8 - 3);
				this._drawString(wk2[loop * 2 + 1], 566, 320 + loop * 106 + dy + 8 + 24 - 3);
			} else {
				this._drawString(swk2[loop * 2], 566, 320 + loop * 106 + dy + 8 - 3);
				this._drawString(swk2[loop * 2 + 1], 566, 320 + loop * 106 + dy + 8 + 24 - 3);
			}
		}
		this.setFont(0, 24);
		this.setHutiColor(app, 0);
		this.__setColor(app, 16777215);
		// selCurPos < 0 means no character has been picked yet; otherwise the screen waits for a
		// destination.
		if (app.selCurPos < 0) {
			if (japan) {
				this.drawString_sub(app, "移動したいキャラクターを選んでください", 16, 468, 4);
			} else {
				this.drawString_sub(app, "Select a character to move.", 16, 468, 4);
			}
		} else {
			if (japan) {
				this.drawString_sub(app, "移動したい場所を選んでください", 16, 468, 4);
			} else {
				this.drawString_sub(app, "Select a position to move to.", 16, 468, 4);
			}
		}
		// The first four party slots get a row each, with a cell per column; slots beyond four go
		// to the third column in the second loop below.
		pno = app.player_max;
		if (pno > 4) {
			pno = 4;
		}
		for (loop = 0; loop < pno; loop++) {
			// c is the character held in this slot, and col the image index. col becomes 6 for
			// character 3 when party_col_chg_chk passes, so that character is drawn with a
			// different pattern.
			pos = (int) app.scr_hensu[269 + loop];
			c = (int) pos;
			col = (int) pos;
			if (c == 3 && this.party_col_chg_chk(app, 0)) {
				col = 6;
			}
			for (pt = 0; pt < 2; pt++) {
				cur_col = 32;
				// 8256 marks the cell under the cursor (only when sys_save[31] is set), and 64
				// marks the cell of the character already picked.
				if (loop == app.selPos && pt == app.selSubPos && this.shared_data.sys_save[31] != 0) {
					cur_col = 8256;
				} else if (loop == app.selCurPos && pt == app.selCurSubPos) {
					cur_col = 64;
				}
				area = 0;
				// While picking, only the cell the character occupies (scr_hensu[538 + c] gives
				// its column) gets area 12 + loop*2 + pt. Once picked, both cells of every row get
				// one, so any place can be chosen. Example: row 2, back column gives area 17.
				if (app.selCurPos < 0 && app.scr_hensu[538 + c] == pt) {
					area = 12 + loop * 2 + pt;
				} else if (app.selCurPos >= 0) {
					area = 12 + loop * 2 + pt;
				}
				this.draw_win_cur_area(app, 24 + pt * 170, 151 + loop * 80, 160, 70, cur_col, area);
			}
			// The character is drawn in the column it occupies: x = 24 + column*170 + 52, e.g. 246
			// for the back column, and y = row top minus 8.
			this.draw_chr(app, 0, 24 + app.scr_hensu[538 + c] * 170 + 52, 151 + loop * 80 - 8, this.chr_ptn_tbl[(int) app.image_ptn[2 + col]][12], 1);
		}
		for (loop = 0; loop < app.player_max - 4; loop++) {
			pos = (int) app.scr_hensu[273 + loop];
			c = (int) pos;
			col = (int) pos;
			if (c == 3 && this.party_col_chg_chk(app, 0)) {
				col = 6;
			}
			cur_col = 32;
			// Extra members use areas 20 upward and rows starting at y 231, e.g. the fifth member
			// (loop 0) at y 231 with area 20.
			if (loop + 4 == app.selPos && this.shared_data.sys_save[31] != 0) {
				cur_col = 8256;
			} else if (loop + 4 == app.selCurPos) {
				cur_col = 64;
			}
			this.draw_win_cur_area(app, 364, 231 + loop * 80, 160, 70, cur_col, 20 + loop);
			this.draw_chr(app, 0, 416, 231 + loop * 80 - 8, this.chr_ptn_tbl[(int) app.image_ptn[2 + col]][12], 1);
		}
	}

	private void menu_narabi_ret(GameLib app) {
		// Cancel first drops a pending pick, putting the cursor back on that character's row and
		// on the column it occupies. Only a cancel with nothing picked leaves the screen.
		if (app.selCurPos >= 0) {
			app.selPos = app.selCurPos;
			app.selSubPos = app.scr_hensu[538 + app.scr_hensu[269 + app.selPos]];
			app.selCurPos = -1;
		} else {
			// Before leaving, image_ptn[1] is refreshed from the first party slot and the main
			// menu cursor is rebuilt at selMnu.
			app.image_ptn[1] = this.get_ply_ptn(app, app.scr_hensu[269]);
			this.sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
			app.menu_title_mode = 0;
			if (japan) {
				app.menu_title = "MENU";
			} else {
				app.menu_title = "Menu";
			}
			this.kill_menu();
		}
	}

	private void menu_sys_init(GameLib app) {
		app.sftKeyChg = 3;
		app.selSys = 0;
		app.selGrp = 0;
		// The current game phase and BGM number are kept in bk_gamPha and bk_bgm.
		app.bk_gamPha = this.shared_data.gamPha;
		app.bk_bgm = this.shared_data.bgm_no;
		app.selOpt = 0;
		app.genCnt = 0;
		// The same flags that grey out the first icon in menu_sys_draw start the cursor on item 1
		// instead of item 0.
		if (app.scr_flg[15] != 0 || app.scr_hensu[261] != 0 || app.btl_jump == 1) {
			app.selSys = 1;
		}
		this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
		app.menu_title_mode = 0;
		if (japan) {
			app.menu_title = "SYSTEM";
		} else {
			app.menu_title = "System";
		}
		this.add_menu(new gameSystem.Delegate(this.menu_sys_ctrl), new gameSystem.Delegate(this.menu_sys_draw), new gameSystem.Delegate(this.menu_sys_ret));
	}

	private void menu_sys_ctrl(GameLib app) {
		int q_sel;
		int j;
		int a_sel;
		int snd;
		// snd becomes 1 when a touch should also act as a confirm; the confirm branch below runs
		// on either the confirm key or a nonzero snd.
		snd = 0;
		if (app.efe_draw_flg == 0) {
			if ((app.joyCnt & 1225L) == 0L) {
				if (app.genCnt == 0) {
					// 126976 has bits 12 to 16 set, the same numbers menu_sys_draw gives the five
					// icons as areas. get_sc_key_idx turns the hit into the item index.
					if ((this.shared_data.joyTrg & 126976L) != 0L) {
						q_sel = this.get_sc_key_idx(this.shared_data.joyTrg & 126976L);
						if (app.selSys != q_sel) {
							app.selSys = q_sel;
							this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
							// In touch_mode 0, touching a new item only moves the cursor with
							// sound 15; touching the item already selected confirms it.
							if (touch_mode == 0) {
								this.snd_req_sub(app, 15, 1);
							} else {
								snd = 1;
							}
						} else {
							snd = 1;
						}
						// Touching an icon while the shop button is focused moves focus back to
						// the icons. In touch_mode 0 this cancels the pending confirm, so the
						// first touch only moves focus.
						if (app.selOpt != 0) {
							app.selOpt = 0;
							if (snd == 1 && touch_mode == 0) {
								snd = 0;
								this.snd_req_sub(app, 15, 1);
							}
						}
					} else {
						if ((this.shared_data.crack_flg == 0) && ((this.shared_data.joyTrg & 131072L) != 0L)) {
							app.selOpt = 1;
							if (touch_mode == 0) {
								this.snd_req_sub(app, 15, 1);
							} else {
								snd = 1;
							}
						}
					}
				} else {
					// Inside the return-to-title dialog only the two button areas are checked;
					// 12288 is bits 12 and 13, the areas the Yes/No buttons are drawn with.
					if ((this.shared_data.joyTrg & 12288L) != 0L) {
						a_sel = this.get_sc_key_idx(this.shared_data.joyTrg & 12288L);
						if (app.selAsk != a_sel) {
							app.selAsk = a_sel;
							if (touch_mode == 0) {
								this.snd_req_sub(app, 15, 1);
							} else {
								snd = 1;
							}
						} else {
							snd = 1;
						}
					}
				}
			}
			if (((this.shared_data.joyTrg & 1024L) != 0L) || (snd != 0)) {
				this.snd_req_sub(app, 16, 1);
				if (app.genCnt == 0) {
					if (app.selOpt == 0) {
						// Items 0–3 open save, load, option and history through the delegate array
						// indexed by selSys; item 4 opens the confirm dialog with selAsk 1, the
						// second button, preselected.
						if (app.selSys < 4) {
							this.shared_data.not_flip_cnt = 1;
							gameSystem.Delegate[] delegateArray = new gameSystem.Delegate[] { new gameSystem.Delegate(this.menu_save_init), new gameSystem.Delegate(this.menu_load_init), new gameSystem.Delegate(this.menu_option_init), new gameSystem.Delegate(this.menu_rireki_init) };
							delegateArray[(int) app.selSys](app);
						} else {
							app.selAsk = 1;
							app.genCnt = 1;
						}
					} else {
						this.menu_kakin_init(app);
					}
				} else if (app.selAsk == 0) {
					this.efe_set(app, 14, 10, 0, 0, 0);
				} else {
					app.genCnt = 0;
				}
			} else if (app.genCnt == 0) {
				if (app.selOpt == 0) {
					// Key bits 9 toggle focus between the icon row and the shop button; (selOpt +
					// 1) & 1 flips 0 and 1. This is only done when the shop button is usable (not
					// in battle, crack_flg 0).
					if ((app.btl_jump == 0) && (this.shared_data.crack_flg == 0) && ((app.joyCnt & 9L) != 0L)) {
						app.selOpt = (app.selOpt + 1) & 1;
						this.snd_req_sub(app, 15, 1);
					} else {
						j = app.selSys;
						app.selSys = this.sel_ctrl(app);
						// When item 0 is disabled and sel_ctrl lands on it, the cursor hops over
						// it. Coming from 1 it goes to 4, and coming from 4 it goes to 1.
						if (app.selSys == 0) {
							if (app.scr_flg[15] != 0 || app.scr_hensu[261] != 0) {
								if (j == 1) {
									app.selSys = 4;
								} else {
									if (j == 4) {
										app.selSys = 1;
									}
								}
								this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
							}
						}
					}
				} else {
					if ((app.joyCnt & 9L) != 0L) {
						app.selOpt = (app.selOpt + 1) & 1;
						this.snd_req_sub(app, 15, 1);
					}
				}
			} else {
				if ((app.joyCnt & 192L) != 0L) {
					app.selAsk = (app.selAsk + 1) & 1;
					this.snd_req_sub(app, 15, 1);
				}
			}
		} else {
			this.disp_efe_ctrl(app);
			// Once the effect sets bit 128, the pending btl_shouhi_agp_num is passed to sint_add
			// on kakin_hensu slot 0 and saved. The count is then zeroed so it is applied once, and
			// every menu is closed before gamPha becomes 5.
			if ((app.efe_draw_flg & 128) != 0) {
				app.efe_draw_flg = 0;
				if (app.btl_jump != 0) {
					if (app.btl_shouhi_agp_num != 0) {
						this.sint_add(app, app.kakin_hensu, 0, app.btl_shouhi_agp_num);
						this.data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
						app.btl_shouhi_agp_num = 0;
					}
				}
				this.kill_menu_ret_all(app);
				this.shared_data.gamPha = 5;
			}
		}
	}

	private void menu_sys_draw(GameLib app) {
		int loop;
		int pt;
		int cur_col;
		int x;
		int y;
		int scl;
		int cur_scl;
		int[] img = new int[] { 277, 278, 279, 246, 281 };
		for (loop = 0; loop < 5; loop++) {
			y = 46 + loop * 180;
			x = 160;
			scl = 100;
			// The selected icon pulses through icade_col_par_get only while the icon row has
			// focus. While the dialog is open it is drawn at scale 50.
			if (loop == app.selSys) {
				if (app.genCnt == 0) {
					if ((this.shared_data.sys_save[31] != 0) && (app.selOpt == 0)) {
						scl = this.icade_col_par_get();
					}
				} else {
					scl = 50;
				}
			}
			// pt 0 gives the icon no touch area: item 0 when disabled, and every icon while the
			// dialog covers them.
			if (loop == 0 && (app.scr_flg[15] != 0 || app.scr_hensu[261] != 0) || app.genCnt != 0) {
				pt = 0;
				if (loop == 0) {
					if (app.scr_flg[15] != 0 || app.scr_hensu[261] != 0) {
						scl = 50;
					}
				}
			} else {
				pt = 12 + loop;
			}
			this.draw_menu_icon_button(app, img[loop], y, x, 100, pt, scl, 0, 0, 0, 0);
		}
		// The shop button appears only when crack_flg is 0. It is yellow when focused, grey with
		// area 0 during a battle jump, and uses area 17 otherwise, matching bit 17 (131072) tested
		// in menu_sys_ctrl.
		if (this.shared_data.crack_flg == 0) {
			cur_col = 32;
			cur_scl = 1;
			this.__setColor(app, 16777215);
			if (app.selOpt != 0 && this.shared_data.sys_save[31] != 0) {
				cur_col = 8256;
				this.__setColor(app, 16776960);
				this.setHutiColor(app, 0);
				cur_scl |= 4;
			}
			if (app.btl_jump != 0) {
				this.setHutiColor(app, 0);
				this.__setColor(app, 9737364);
				cur_scl |= 4;
			}
			this.draw_win_cur_area(app, 238, 340, 484, 80, cur_col, app.btl_jump == 0 ? 17 : 0);
			if (japan) {
				this.drawString_sub(app, "特殊屋(AGPショップ)へ", 480, 368, cur_scl);
			} else {
				this.drawString_sub(app, "To Specialty Shop (AGP Shop)", 480, 368, cur_scl);
			}
		}
		if ((app.genCnt != 0)) {
			window_draw3(app, 80, 160, 800, 240, 8);
			this.setFont(0, 24);
			this.__setColor(app, 16777215);
			if (japan) {
				this.drawStringCenter("タイトルへ戻りますか？", 480, 188);
			} else {
				this.drawStringCenter("Return to title?", 480, 188);
			}
			for (loop = 0; loop < 2; loop++) {
				scl = 100;
				if (loop == app.selAsk && this.shared_data.sys_save[31] != 0 && app.efe_draw_flg == 0) {
					scl = this.icade_col_par_get();
				}
				this.draw_menu_icon_button(app, 198 + loop, 280 + loop * 300, 260, 100, 12 + loop, scl, 0, 0, 0, 0);
			}
		}
		if ((app.efe_draw_flg != 0)) {
			this.efe_draw(app);
		}
	}

	private void menu_sys_ret(GameLib app) {
		// Cancel closes the dialog first. A second cancel leaves the menu, either back to the main
		// menu cursor or, during a battle jump, restoring the battle key mode, cursor selBtlBk and
		// status display.
		if (app.genCnt != 0) {
			app.genCnt = 0;
		} else {
			if (app.btl_jump == 0) {
				app.sftKeyChg2 = 0;
				this.sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
			} else {
				app.btl_jump = 0;
				app.sftKeyChg = 0;
				app.sftKeyChg2 = 6;
				this.sel_ctrl_init(app, 1, app.selBtlBk, 3);
				app.ply_stat_draw_flg = 1;
				app.sync_time = 80;
				app.ply_stat_draw_flg = 2;
				this.shared_data.key_spr_not_draw = 1;
				this.shared_data.sys_window_flg |= 32;
				this.menu_bup_sub_img_del(app);
			}
			app.menu_title_mode = 0;
			if (japan) {
				app.menu_title = "MENU";
			} else {
				app.menu_title = "Menu";
			}
			this.kill_menu();
		}
	}

	private void menu_kakin_init(GameLib app) {
		// selSys is kept in selOptSta so menu_kakin_ret can put the system menu cursor back. The
		// shop gets three or four entries depending on crack_flg.
		app.selOptSta = app.selSys;
		app.selGrp = 0;
		app.selSys = 0;
		app.itemIdx = 0;
		app.itemIdxSta = 0;
		app.sftKeyChg = 4;
		app.sftKeyChg2 = 0;
		app.player_max = (sbyte) this.player_num_get(app);
		if (this.shared_data.crack_flg == 0) {
			this.sel_ctrl_init(app, 0, 0, 4);
		} else {
			this.sel_ctrl_init(app, 0, 0, 3);
		}
		app.kakin_shop_flg = 1;
		app.cptDrw |= 67108864;
		this.add_menu(new gameSystem.Delegate(this.menu_kakin_ctrl), new gameSystem.Delegate(this.menu_kakin_draw), new gameSystem.Delegate(this.menu_kakin_ret));
	}

	private void menu_kakin_ctrl(GameLib app) {
		this.kakin_chk_ctrl(app);
	}

	/// <summary>
	/// Drawing only keeps cptDrw bit 67108864 set every frame; the shop itself is handled in
	/// kakin_chk_ctrl.
	/// </summary>
	private void menu_kakin_draw(GameLib app) {
		app.cptDrw |= 67108864;
	}

	private void menu_kakin_ret(GameLib app) {
		// Cancel still runs the shop logic and closes only when kakin_shop_flg has reached 99. It
		// then returns focus to the shop button and restores selSys.
		this.kakin_chk_ctrl(app);
		if (app.kakin_shop_flg == 99) {
			app.selOpt = 1;
			app.kakin_shop_flg = 0;
			app.selSys = app.selOptSta;
			this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
			this.kill_menu();
		}
	}

	/// <summary>
	/// Fixed-point division at 4096 = 1.0, widened to long so x*4096 does not overflow int.
	/// Example: fix_div(2048, 8192) = 1024, i.e. 0.25. A zero y throws DivideByZeroException.
	/// </summary>
	public int fix_div(int x, int y) {
		return (int) (x * 4096L / y);
	}

	/// <summary>
	/// Multiplies in long and rescales by BFIXED, so the result keeps the inputs' fixed-point scale
	/// when BFIXED matches it.
	/// </summary>
	public int fix_mul(int x, int y) {
		return (int) ((long) x * (long) y / BFIXED);
	}

	public int _atan(int x) {
		int res;
		int i;
		int c;
		int hanten = 0;
		int pi2 = 12867;
		int one = 4096;
		// For |x| > 1 the input is replaced by its reciprocal, keeping the series in range. The
		// result is rebuilt as ±half of pi2 (fix_div(12867, 8192) = 6433) minus the angle of the
		// reciprocal.
		if (x > one) {
			hanten = 1;
			x = this.fix_div(one, x);
		} else {
			if (x < -one) {
				hanten = -1;
				x = this.fix_div(one, x);
			} else {
				hanten = 0;
			}
		}
		c = 0;
		// Evaluates a continued fraction from the innermost term (i = 3) outward. Each step forms
		// i*i*x*x over a denominator built from 2i, one and the previous c, and the angle is x /
		// (one + c).
		for (i = 3; i >= 1; i--) {
			res = this.fix_mul(i << 12, i << 12);
			res = this.fix_mul(res, x);
			res = this.fix_mul(res, x);
			int den = this.fix_mul(8192, i << 12) + 4096 + c;
			c = this.fix_div(res, den);
		}
		if (hanten > 0) {
			return this.fix_div(pi2, 8192) - this.fix_div(x, one + c);
		}
		if (hanten < 0) {
			return -this.fix_div(pi2, 8192) - this.fix_div(x, one + c);
		}
		return this.fix_div(x, one + c);
	}

	public int _atan2(int y, int x) {
		int o;
		int fai;
		int pi2 = 12867;
		// The axes and origin are handled first so fix_div(y, x) never divides by zero. x = 0
		// gives ±pi2/2, the negative x axis gives pi2, and the origin gives 0.
		if (x == 0 && y == 0) {
			o = 0;
		} else {
			if (x == 0) {
				if (y > 0) {
					o = pi2 / 2;
				} else {
					o = -pi2 / 2;
				}
			} else {
				if (y == 0 && x < 0) {
					o = pi2;
				} else {
					fai = this.fix_div(y, x);
					// The ratio y/x loses the quadrant, so it is restored here. Left half-plane
					// results are shifted by pi2, and lower half-plane results come out negative.
					if (y > 0 && x > 0) {
						o = this._atan(fai);
					} else {
						if (y > 0 && x < 0) {
							o = this._atan(fai) + pi2;
						} else {
							if (y < 0 && x < 0) {
								o = -(this._atan(-fai) + pi2);
							} else {
								o = -this._atan(-fai);
							}
						}
					}
				}
			}
		}
		return o;
	}

	public int search_deg4096(int x1, int y1, int x2, int y2) {
		int b4096;
		int one;
		int onep;
		int deg;
		one = 100;
		// onep is the atan2 units in one step of a 4096-step circle, scaled by one = 100 to keep
		// precision in integer math.
		onep = this.search_fixpi * one / 128 / 16;
		deg = this._atan2((y2 - y1) * 10, (x2 - x1) * 10);
		// Negative angles are wrapped by adding 2*search_fixpi, so deg covers one full turn.
		if (deg < 0) {
			deg = this.search_fixpi * 2 + deg;
		}
		// Adding onep/2 rounds to the nearest step, and a value that rounds up to 4096 is clamped
		// to 4095 so the result stays in 0–4095.
		b4096 = (deg * one + onep / 2) / onep;
		if (b4096 >= 4096) {
			b4096 = 4095;
		}
		return b4096;
	}

	public int get_distance(int x1, int y1, int x2, int y2) {
		// Squared distance goes to get_sqrt, so the result is the integer distance. Example: (0,0)
		// to (3,4) gives get_sqrt(25) = 5.
		return this.get_sqrt((long) ((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2)));
	}

	public int get_sqrt(long r) {
		long l;
		long y;
		// Newton iteration r = (l/r + r)/2 with l = r-1, stopping when r stops falling. Example:
		// 10 → 5 → 3 → 3 returns 3; 16 → 8 → 4 → 3 → 4 returns 4. Inputs 0 and 1 skip the loop and
		// return unchanged.
		l = r - 1;
		if (l > 0) {
			do {
				y = r;
				r = (l / r + r) / 2;
			} while (y > r);
		}
		return (int) r;
	}

	private void btl_chr_work_init() {
		// Zeroes the twelve per-character entries of position, down, top, center and movement for
		// a new battle.
		for (int i = 0; i < 12; i++) {
			this.shared_data.btl_chr_pos[i] = 0;
			this.shared_data.btl_chr_down_x[i] = 0;
			this.shared_data.btl_chr_down_y[i] = 0;
			this.shared_data.btl_chr_top_y[i] = 0;
			this.shared_data.btl_chr_cen_x[i] = 0;
			this.shared_data.btl_chr_cen_y[i] = 0;
			this.shared_data.btl_chr_move_x[i] = 0;
			this.shared_data.btl_chr_move_y[i] = 0;
			this.btl_chr_move_x2[i] = 0;
			this.btl_chr_move_y2[i] = 0;
		}
	}

	private void i3d_flush() {
	}

	private int pos_x_get(int idx, int x) {
		// Only player indices (below btl_ply_max) in position 1 are shifted 43 pixels right; all
		// other indices keep x.
		if (idx < this.shared_data.btl_ply_max) {
			if (this.shared_data.btl_chr_pos[idx] == 1) {
				x += 43;
			}
		}
		return x;
	}

	private int pos_y_get(int idx, int y) {
		return y;
	}

	private void camera_ofs_set(int ofs_x, int spd) {
		this.shared_data.btl_scr_ofs_x_sub = ofs_x;
		this.shared_data.btl_scr_ofs_spd = spd;
		// A speed of 0 is stored as 1; any other value is kept as given.
		if (this.shared_data.btl_scr_ofs_spd == 0) {
			this.shared_data.btl_scr_ofs_spd = 1;
		}
	}

	private void efe_hen_init(int bmp_st, int cut_st) {
		// Resets effect state to neutral: unit multipliers, scale 100, no alpha, flip or rotation,
		// and -1 for the buffer, kept image and efe_pri so none counts as chosen.
		pmx = 1;
		pmy = 1;
		ply_rol_len = 0;
		ply_mov_len = 0;
		ply_rol_bun = 0;
		mov_samx = 0;
		mov_samy = 0;
		this.shared_data.wait_ofs = 0;
		non_draw_flg = false;
		now_buff_no = -1;
		tenmetu_draw_flg = 0;
		oku_flg = 0;
		now_sstd = 0;
		img_alpha_level = 0;
		img_hanten_mode = 0;
		img_kaiten_ang = 0;
		img_scale_level = 100;
		keep_efe_idx = 0;
		keep_img_no = -1;
		roll_bun_data_flg = false;
		this.shared_data.efe_pri = -1;
	}

}
