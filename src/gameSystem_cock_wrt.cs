/*
 * Draws one frame of screen overlays chosen by the bits of flg and returns a bit mask of the
 * sections it handled. The sections run in a fixed order: battle status, message setup, map tint,
 * paid and main menus with save sync, the item-use dialog, the battle result screen, the menu
 * panel, arena, shop, bust-up portraits, message window, message text, free strings and the menu
 * frame. Some sections clear bits of flg so that later sections skip, and the message section ORs
 * app.cptDrw into flg. app.clrDrw is cleared at entry and ORed into the result at the single
 * return. The result screen also advances animation counters and applies pending level and rank
 * gains, so calling it changes game state as well as drawing.
 */
using UnityEngine;
using System.Diagnostics.CodeAnalysis;

public partial class gameSystem
{

//============================================================
// cock_wrt
//------------------------------------------------------------
// 描画ルーチン
// 	in	app     work
// 		flg     描画指示フラグ
//	ret	ビットフラグ 
//============================================================
private int cock_wrt(GameLib app, int flg)
{
	// Gathers the bits of every section handled in this call. At the end app.clrDrw is ORed in and
	// the total is returned.
	int rval = 0;
	int i;
	int j;
	int all;
	int at;
	int pt2;
	string work_str;
	int pt;
	int u;

	// Cleared first so that the only clrDrw bits ORed into the result at the end are those set by
	// calls made during this frame.
	app.clrDrw = 0;		// フラグクリア

	app.draw_name_flg = false;
	// Bit 1 draws nothing here; it is only echoed back in the result.
	if ((flg & 1) != 0) {
		rval |= 1;
	}

	// 戦闘
	if ((flg & 2) != 0) {
		// The one-character status is drawn only in the three listed phases, and only while none
		// of the battle result, jump, end or start-move states is active.
		if (((shared_data.gamPha == KEY_DIR_22) ||
			(shared_data.gamPha == KEY_DIR_ALL)) ||
			(shared_data.gamPha == KEY_DIR_MAX)) {
			// 戦闘の結果表示時以外はキャラを描画する
			if ((app.btl_result_flg == false) && (app.btl_jump != 1) &&
				(app.btl_end_flg == false) && (app.btl_start_mov == false)) {
				ply_stat_one_draw_sub(app, 866 + disp_size_ofs, KEY_DIR_22, 1);
			}
		}

		// When bit KEY_DIR_4 is also requested, bit 8 is removed from flg so the message window
		// section further down skips. Bit 8 is still reported as handled.
		if ((flg & KEY_DIR_4) != 0) {
			flg &= (~8);
			rval |= 8;
		}
		rval |= 2;
	}

	// メッセージ
	if ((flg & SYS_KEY_BUTTON_MOVE_END) != 0) {
		// Runs before the efe_draw_flg test below, so that test sees any state this call leaves
		// behind.
		scr_msg_code_set(app);

		// Only the low 7 bits of efe_draw_flg are compared against the listed effect values. On a
		// match, and when mov_next_flg is false, bit 8 is dropped so the window is not drawn by
		// flg. It can still be drawn later if scr_msg_win_put_flg is set.
		if ((app.efe_draw_flg & 0x7F) == 2 ||
			(app.efe_draw_flg & 0x7F) == 3 ||
			(app.efe_draw_flg & 0x7F) == 1 ||
			(app.efe_draw_flg & 0x7F) == 14 ||
			(app.efe_draw_flg & 0x7F) == KEY_DIR_1 ||
			(app.efe_draw_flg & 0x7F) == KEY_DIR_4 ||
			(app.efe_draw_flg & 0x7F) == KEY_DIR_3) {
			if (app.mov_next_flg == false) {
				flg &= (~8);
			}
		}

		rval |= SYS_KEY_BUTTON_MOVE_END;
	}

	// マップの色を変える
	if (app.scr_flg[KEY_DIR_MAX] != 0) {
		if ((shared_data.gamPha == KEY_DIR_1) ||
			(shared_data.gamPha == KEY_DIR_28)) {
			if (shared_data.mnuFlg == 0) {
				shared_data.alpha_mode = (sbyte)(0 + (app.scr_flg[KEY_DIR_MAX] - 1));
				// The colour comes from scr_hensu at 0x106 via sint_get. Its low byte lands in
				// bits 0-7, the next byte in bits 8-15, and the byte at shift KEY_DIR_4 at the
				// same shift, with the top bit 0x80000000 always set.
				j = sint_get(app, app.scr_hensu, 0x106);
				fillRectRGB(0, 0, 960, 640,
					(int)((((j) & 0xff) & 0xff) |
						  ((((j) >> 8) & 0xff) & 0xff) << 8 |
						  ((((j) >> KEY_DIR_4) & 0xff) & 0xff) << KEY_DIR_4 |
						  (unchecked((int)(0x80000000)))),
					0, 1);
				// The blend mode is reset right after the fill so that later draws are not
				// blended, and then the 3D batch is flushed.
				shared_data.alpha_mode = 0;
				i3d_flush(app);
			}
		}
	}
	// マップの明度を変える | マップの色を一律に指定の強度で塗りつぶす
	if ((app.scr_flg[59] == 2) ||
		(app.scr_flg[59] == 4)) {
		if ((shared_data.gamPha == KEY_DIR_1) ||
			(shared_data.gamPha == KEY_DIR_28)) {
			if (shared_data.mnuFlg == 0) {
				if (app.scr_flg[59] == 2) {
					__setColor(app, 0);
				} else {
					__setColor(app, 0xffffff);
				}
				_fillRect(0, 0, 960, 640);
			}
		}
	}

	// 課金メニュー画面
	if ((flg & 0x4000000) != 0) {
		// Removes bits 0x400, 0x20 and 0x8 from flg so the sections testing those bits skip while
		// the paid menu is shown.
		flg &= (~0x428);

		kakin_menu_draw(app);

		rval = (int)(rval | 0x4000000);
	}
	// The main menu is drawn only when kakin_shop_flg is 0. Its bit is reported here only when
	// KEY_DIR_4 is not set, because the KEY_DIR_4 section reports its own bit.
	if (((flg & KEY_DIR_20) != 0) &&
		(app.kakin_shop_flg == 0)) {
		menu_main_draw(app, 0, flg);

		if ((flg & KEY_DIR_4) == 0) {
			rval = (int)(rval | KEY_DIR_20);
		}
	}
	// A pending save request is snapshotted in sv and cleared before menu_exec. A save then runs
	// only if a request was pending and menu_exec did not raise a new one.
	if ((flg & KEY_DIR_4) != 0) {
		int sv;
		sv = app.next_save_sync_flg;
		app.next_save_sync_flg = 0;
		menu_exec(app, 1);

		// The save mode argument is chosen as follows: next_save_sync_mode non-zero with
		// item_reset_flg set gives 2, mode non-zero without it gives 1, and mode 0 gives 0. The
		// status is set to 0 first and to 1 only when gpg_game_save_all returns 0.
		if (sv != 0 && app.next_save_sync_flg == 0) {
			GSYS.last_save_status_set(0);

			if (app.next_save_sync_mode != 0) {
				if (app.item_reset_flg != 0) {
					if (GSYS.gpg_game_save_all(2) == 0) {
						GSYS.last_save_status_set(1);
					}
				} else {
					if (GSYS.gpg_game_save_all(1) == 0) {
						GSYS.last_save_status_set(1);
					}
				}
			} else {
				if (GSYS.gpg_game_save_all(0) == 0) {
					GSYS.last_save_status_set(1);
				}
			}
			// Marks the mode as consumed after a save attempt, whatever its outcome.
			app.next_save_sync_mode = -1;
		}

		rval = (int)(rval | KEY_DIR_4);
	}

	//ダイアログ
	if (((flg & 0x2080) != 0) &&
		(app.dialog_disp_flg == 0)) {
		window_draw3(app, 80, 160, 800, 240, 8);
		string item_name;
		if ((flg & 0x2000) != 0) {
			if (japan) {
				item_name = string.Format("{0}を", skill_name_tbl[app.have_item_list[app.itemIdx]]);
			} else {
				item_name = string.Format("{0} ", e_skill_name_tbl[app.have_item_list[app.itemIdx]]);
			}
		} else {
			if ((shared_data.mnuFlg & 0x80) == 0) {
				i = app.have_item_list[app.itemIdx];
			} else {
				i = app.use_item_num;
			}
			if (japan) {
				item_name = string.Format("{0}を", item_nam_tbl[i]);
			} else {
				item_name = string.Format("{0} ", e_item_nam_tbl[i]);
			}
		}
		__setColor(app, 0xffffff);
		// While use_item_wait_cnt is non-zero, a notice replaces the target prompt. Item use modes
		// 1 and 2 show the used-up text and any other mode shows the EP text. A full-screen key is
		// registered so that any touch responds.
		if (app.use_item_wait_cnt != 0) {
			if ((app.item_use_mode == 1) || (app.item_use_mode == 2)) {
				if (japan) {
					item_name = string.Format("{0}を使い切りました｡", item_nam_tbl[app.use_item_num]);
				} else {
					item_name = string.Format("Used up all {0}.", e_item_nam_tbl[app.use_item_num]);
				}
				drawStringCenter(item_name, 480, 276);
			} else if (japan) {
				drawStringCenter("EPが足りなくなりました｡", 480, 276);
			} else {
				drawStringCenter("Insufficient EP.", 480, 276);
			}
			// sysTim/4%5 steps through 0..4 every four ticks to bob the arrow. For example, sysTim
			// 13 gives 3, so the arrow is drawn at y 331.
			draw_ptn(app, 196, 790, 328 + (int)((app.sysTim / 4 % 5)));
			sys_key_req(KEY_DIR_1, -screen_ofx, 0, screen_width, 640, 1, 2);
		} else {

			drawStringCenter(item_name, 480, 246);
			if (japan) {
				drawStringCenter("誰に使いますか？", 480, 276);
			} else {
				drawStringCenter("Use on who?", 480, 276);
			}
		}
		rval |= 0x2080;
	}


	//2048
	if ((flg & 0x800) != 0) {

		int work1;
		int work2;
		int work3;
		int work4;
		int work5;
		int work16;
		int work18;
		int work19;
		string item_str;

		// Outside phase KEY_DIR_ASTER the window flag bit KEY_DIR_20 is set; inside that phase bit
		// 0x20 is cleared.
		if (shared_data.gamPha != KEY_DIR_ASTER) {
			shared_data.sys_window_flg |= KEY_DIR_20;
		} else {
			shared_data.sys_window_flg &= (~0x20);
		}
		// Registers the whole screen as one touch key, so a tap anywhere on the result screen is
		// caught.
		sys_key_req(KEY_DIR_0, -screen_ofx, 0, screen_width, 640, 1, 2);

		// ウィンドウ表示
		window_draw3(app, 0, 0, 960, 100, 8);
		// One window is drawn per battle party slot, stacked 130 pixels apart from y 115.
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			window_draw3(app, KEY_DIR_ANA_ALL, 115 + i * 130, 860, KEY_ALL_WORK_IDX, 8);
		}

		// 経験値
		draw_ptn(app, 137, 81, 14);
		// Each reward is drawn as its base value on the top row at y 14 and its bonus on the row
		// below, next to a shared pattern.
		draw_kazu_img_sub(app, app.btl_get_exp, 1, 253, 14, 60, 60, 0, 1, KEY_DIR_4);
		draw_kazu_img_sub(app, app.btl_get_exp_bonus, 1, 270, KEY_DIR_ANA_ALL3, 60, 60, 3, 1, KEY_DIR_4);
		draw_ptn_sub(app, KEY_DIR_MOVE, 142, KEY_DIR_ANA_ALL3, 60, 60, 0);

		// スキルポイント
		draw_ptn(app, 77, 306, 14);
		draw_kazu_img_sub(app, app.btl_get_skill_point, 1, 453, 14, 60, 60, 0, 1, KEY_DIR_4);
		draw_kazu_img_sub(app, app.btl_get_skill_point_bonus, 1, 470, KEY_DIR_ANA_ALL3, 60, 60, 3, 1, KEY_DIR_4);
		draw_ptn_sub(app, KEY_DIR_MOVE, 342, KEY_DIR_ANA_ALL3, 60, 60, 0);

		// ゴールド
		draw_ptn(app, 78, 500, 14);
		draw_kazu_img_sub(app, app.btl_get_gold, 1, 693, 14, 60, 60, 0, 1, KEY_DIR_4);
		draw_kazu_img_sub(app, app.btl_get_gold_bonus, 1, 710, KEY_DIR_ANA_ALL3, 60, 60, 3, 1, KEY_DIR_4);
		draw_ptn_sub(app, KEY_DIR_MOVE, 582, KEY_DIR_ANA_ALL3, 60, 60, 0);

		//ボーナス
		draw_ptn(app, 79, 755, 14);

		//コンボ
		draw_ptn(app, 81, 870, KEY_DIR_ANA_ALL3);
		draw_kazu_img_sub(app, app.skl_combo_draw_num_max, 1, 843, KEY_DIR_ANA_ALL3, 60, 60, 0, 1, KEY_DIR_4);

		// キャラ画像と名前と体力など
		setClipPush();
		setClip(KEY_DIR_ANA_ALL, 0, 860, 640);

		for (i = 0; i < shared_data.btl_ply_max; i++) {

			// A member with flag bit 0x80000 is skipped entirely: no portrait, gauges or messages
			// are drawn for it.
			if ((app.btl_chr_flg[i] & 0x80000) != 0) {
				continue;
			}

			// scr_hensu[0x10d + i] maps battle slot i to a character id. work2 keeps that id for
			// all stat lookups. work1 only picks the portrait, and becomes 6 for id 3 when
			// party_col_chg_chk returns true.
			short ty_1 = app.scr_hensu[0x10d + i];
			work2 = ty_1;
			work1 = ty_1;

			if ((work2 == 3) && (party_col_chg_chk(app, 0) == true)) {
				work1 = 6;
			}
			all = KEY_DIR_ANA_ALL;
			at = 115 + i * 130;

			// キャラ画像
			draw_ptn(app, menu_bup_start_tbl[work1] + 2, all + 2, at + 2);

			// 名前
			set_font_type2(KEY_DIR_24);
			__setColor(app, 0xffffff);
			setHutiColor(app, 0);
			drawString_sub(app, get_chr_name(app, work2), all + KEY_DIR_31, at + 4, 4);

			// 回復アイコン
			draw_ptn(app, 134, all + 255, at + 11);

			// レベル
			draw_kazu_img_sub(app, app.scr_hensu[0x2e2 + work2] + 1, 1,
				all + 331, at + KEY_DIR_1, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, KEY_DIR_3);

			// HP,SPゲージ
			stat_gage_draw2(app, app.btl_chr_hp[i], app.btl_chr_hp_max[i], all + 316, at + 102, 0);
			stat_gage_draw2(app, app.btl_chr_sp[i], app.btl_chr_sp_max[i], all + 464, at + 102, 1);

			// HP,SPアイコン
			draw_ptn(app, 135, all + 255, at + 86);
			draw_ptn(app, 136, all + 414, at + 86);

			// The HP digit colour is 4 at zero or less HP and 1 when HP is below max/5 in integer
			// division. For example, with max 103 the limit is 20, so 19 HP is coloured and 20 is
			// not.
			work3 = 0;
			// HPアイコンの色を決める
			if (app.btl_chr_hp[i] <= 0) {
				// 戦闘不能は赤
				work3 = 4;
			} else if (app.btl_chr_hp_max[i] / 5 > app.btl_chr_hp[i]) {
				// 最大HPの20%未満は黄色
				work3 = 1;
			}

			draw_kazu_img_sub(app, app.btl_chr_hp[i], 1, all + 378, at + 83, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL,
			work3, 1, KEY_DIR_3);
			// The SP digits reuse colour 4 only; the low-HP colour 1 is reset to 0.
			if (work3 != 4) {
				work3 = 0;
			}
			draw_kazu_img_sub(app, app.btl_chr_sp[i], 1, all + 526, at + 83, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL,
			work3, 1, KEY_DIR_3);

			draw_ptn(app, 138, all + 295, at + KEY_DIR_SHARP);

			// 次のLvまでの数
			if (app.scr_hensu[0x2e2 + work2] < (99 - 1)) {
				if ((app.result_phase & 0x1) == 0) {
					if (app.scr_hensu[0x2e2 + work2] + app.lvup_cnt[0][i] >= (99 - 1)) {
						stat_gage_draw2(app, 1, 1, all + 395, at + 63, 2);
					} else {
						stat_gage_draw2(app, ply_next_lv[app.scr_hensu[0x2e2 + work2] + app.lvup_cnt[0][i]] - sint_get(app, app.scr_hensu, 0x2ea + work2 * 2),
						ply_next_lv[app.scr_hensu[0x2e2 + work2] + app.lvup_cnt[0][i]], all + 395, at + 63, 2);
					}
					draw_kazu_img_sub(app, sint_get(app, app.scr_hensu, 0x2ea + work2 * 2), 1, all + 526, at + KEY_DIR_SC_DN, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL,
					work3, 1, KEY_DIR_3);
				} else {
					stat_gage_draw2(app, ply_next_lv[app.scr_hensu[0x2e2 + work2]] - sint_get(app, app.scr_hensu, 0x2ea + work2 * 2),
					ply_next_lv[app.scr_hensu[0x2e2 + work2]], all + 395, at + 63, 2);
					draw_kazu_img_sub(app, sint_get(app, app.scr_hensu, 0x2ea + work2 * 2), 1, all + 526, at + KEY_DIR_SC_DN, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL,
					work3, 1, KEY_DIR_3);
				}
			} else {
				stat_gage_draw2(app, 1, 1, all + 395, at + 63, 2);
				draw_kazu_img_sub(app, 0, 1, all + 526, at + KEY_DIR_SC_DN, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL,
				work3, 1, KEY_DIR_3);
			}

			// work4 is the digit size, work19 a shared x shift and work18 the y offset of the
			// attribute rows. When the third attribute slot is -1 and the second is set, the rows
			// move up by KEY_DIR_5 so that two rows fit.
			work4 = KEY_DIR_3;

			work19 = -10;
			work18 = KEY_DIR_23;

			if ((app.scr_hensu[0x36a + work2 * 3] == -1) && (app.scr_hensu[0x369 + work2 * 3] != -1)) {
				work18 -= KEY_DIR_5;
			}

			// Each character has three attribute slots at 0x368 + id*3. Per-attribute values are
			// laid out with a stride of 8, one entry per character id, so rank is at 0x380 + id +
			// attr*8.
			work16 = app.scr_hensu[0x368 + work2 * 3];

			draw_ptn_sub(app, 208, all + 620 + work19,
				at + KEY_DIR_6 + work18, 80, 80, 0);
			draw_ptn_sub(app, 160 + work16, all + 588 + work19,
				at + 8 + work18, 80, 80, 0);
			draw_kazu_img_sub(app, app.scr_hensu[0x380 + work2 + work16 * 0x8] + 1, 1,
						all + 699 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, work4);

			// Below rank 98 the row shows the value at 0x1aa + id + attr*8, a separator and
			// ply_next_skill_lv at the rank plus pending lvup_cnt[0]. At 98 or above both numbers
			// are replaced by dashes.
			if (app.scr_hensu[0x380 + work2 + work16 * 0x8] < (99 - 1)) {
				draw_kazu_img_sub(app, app.scr_hensu[0x1aa + work2 + work16 * 0x8], 1,
					all + 810 - work4 * 4 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, work4);
				draw_ptn_sub(app, KEY_DIR_0, all + 810 - work4 * 3 + work19,
					at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
				draw_kazu_img_sub(app, ply_next_skill_lv[app.scr_hensu[0x380 + work2 + work16 * 0x8] + app.lvup_cnt[0][i]], 1,
					all + 810 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, work4);
			} else {
				minus_draw_sub(app, all + 810 - work4 * 4 + work19,
					at + KEY_DIR_4 + work18, 3, 0, 1, KEY_DIR_28, work4);
				draw_ptn_sub(app, KEY_DIR_0, all + 810 - work4 * 3 + work19,
					at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
				minus_draw_sub(app, all + 810 + work19, at + KEY_DIR_4 + work18,
					3, 0, 1, KEY_DIR_28, work4);
			}

			// A second attribute row is drawn only when the third slot is -1 and the second slot
			// holds an attribute, placed KEY_DIR_23 lower. It uses lvup_cnt[1] as its pending
			// count.
			if (app.scr_hensu[0x36a + work2 * 3] == -1) {
				work16 = app.scr_hensu[0x369 + work2 * 3];
				if (work16 != -1) {
					work18 += KEY_DIR_23;

					draw_ptn_sub(app, 208, all + 620 + work19,
						at + KEY_DIR_6 + work18, 80, 80, 0);
					draw_ptn_sub(app, 160 + work16, all + 588 + work19,
						at + 8 + work18, 80, 80, 0);

					if (app.scr_hensu[0x380 + work2 + work16 * 0x8] < (99 - 1)) {
						// When scr_hensu[0x1c2 + id] does not exceed rank plus pending plus one,
						// the row is drawn with colour 4 and a different separator pattern,
						// instead of the normal colours.
						if (app.scr_hensu[0x1c2 + work2] >
							(app.scr_hensu[0x380 + work2 + work16 * 0x8] +
							 app.lvup_cnt[1][i] + 1)) {
							draw_kazu_img_sub(app, app.scr_hensu[0x380 + work2 + work16 * 0x8] + 1, 1,
								all + 699 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, work4);
							draw_kazu_img_sub(app, app.scr_hensu[0x1aa + work2 + work16 * 0x8], 1,
								all + 810 - work4 * 4 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, work4);
							draw_ptn_sub(app, KEY_DIR_0, all + 810 - work4 * 3 + work19,
								at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
							draw_kazu_img_sub(app,
								  ply_next_skill_lv[app.scr_hensu[0x380 + work2 + work16 * 0x8] + app.lvup_cnt[1][i]], 1,
								all + 810 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, work4);
						} else {
							draw_kazu_img_sub(app, app.scr_hensu[0x380 + work2 + work16 * 0x8] + 1, 1,
								all + 699 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 4, work4);
							draw_kazu_img_sub(app, app.scr_hensu[0x1aa + work2 + work16 * 0x8], 1,
								all + 810 - work4 * 4 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 4, 1, work4);
							draw_ptn_sub(app, USER_KEY_BUTTON_MAX, all + 810 - work4 * 3 + work19,
								at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
							draw_kazu_img_sub(app,
								  ply_next_skill_lv[app.scr_hensu[0x380 + work2 + work16 * 0x8] + app.lvup_cnt[1][i]], 1,
								all + 810 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 4, 1, work4);
						}
					} else {
						draw_kazu_img_sub(app, app.scr_hensu[0x380 + work2 + work16 * 0x8] + 1, 1,
							all + 699 + work19, at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, 1, work4);
						// The dashes in this branch are drawn 5 pixels lower than the numbers
						// beside them.
						minus_draw_sub(app, all + 810 - work4 * 4 + work19,
							at + KEY_DIR_4 + work18 + 5, 3, 0, 1, KEY_DIR_28, work4);
						draw_ptn_sub(app, KEY_DIR_0, all + 810 - work4 * 3 + work19,
							at + KEY_DIR_4 + work18, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
						minus_draw_sub(app, all + 810 + work19, at + KEY_DIR_4 + work18 + 5,
							3, 0, 1, KEY_DIR_28, work4);
					}
				}
			}
			// keep_res_msg[i] holds the last level or rank-up text saved below. It is shown in a
			// small window while any of flag bits 0x1c0 is set for this member.
			if ((app.btl_chr_flg[i] & 0x1c0) != 0) {
				// ウィンドウ表示
				window_draw3(app, 506, 115 + i * 130 + KEY_DIR_12, 406, KEY_DIR_ANA_ALL, SYS_KEY_BUTTON_ON);

				// 文字
				__setColor(app, 0xffffff);
				_drawString(app.keep_res_msg[i], 537, 115 + i * 130 + KEY_DIR_12 + 6);
			}

			set_font_type2(KEY_DIR_24);

			//獲得したスキルを表示する
			if ((app.btl_chr_flg[i] & SYS_KEY_BUTTON_MOVE_END) != 0) {
				string skl_str = "";
				if (app.lvup_ani[0][i] >= 8) {
					if (japan) {
						skl_str = string.Format("{0}を習得", skill_name_tbl[app.btl_get_skill[i][(int)app.get_skill_tbl_idx[i]] - 1]);
					} else {
						skl_str = string.Format("{0} learned!", e_skill_name_tbl[app.btl_get_skill[i][(int)app.get_skill_tbl_idx[i]] - 1]);
					}
					// ウィンドウ表示
					window_draw3(app, 210, 115 + i * 130 + 74, 788, KEY_DIR_ANA_ALL, SYS_KEY_BUTTON_ON);

					//ごく稀レアは別文字色に
					if ((app.btl_get_skill[i][(int)app.get_skill_tbl_idx[i]] - 1) < 94) {
						__setColor(app, 0xffff00);
					} else {
						__setColor(app, 0xffffff);
					}
					_drawString(skl_str, 241,
								115 + i * 130 + 74 + 6);
				} else if ((app.get_skill_tbl_idx[i] - 1) != -1) {
					if (japan) {
						skl_str = string.Format("{0}を習得", skill_name_tbl[app.btl_get_skill[i][app.get_skill_tbl_idx[i] - 1] - 1]);
					} else {
						skl_str = string.Format("{0} learned!", e_skill_name_tbl[app.btl_get_skill[i][app.get_skill_tbl_idx[i] - 1] - 1]);
					}
					// ウィンドウ表示
					window_draw3(app, 210, 115 + i * 130 + 74, 788, KEY_DIR_ANA_ALL, SYS_KEY_BUTTON_ON);

					//ごく稀レアは別文字色に
					if ((app.btl_get_skill[i][app.get_skill_tbl_idx[i] - 1] - 1) < 94) {
						__setColor(app, 0xffff00);
					} else {
						__setColor(app, 0xffffff);
					}
					_drawString(skl_str, 241,
								115 + i * 130 + 74 + 6);
				}
			}

			// レベルアップ文字
			if (((app.result_phase & 0x1) == 0) && (app.lvup_cnt[0][i] > 0)) {
				// ウィンドウ表示
				window_draw3(app, 960 - app.lvup_ani[0][i] * KEY_DIR_ALL, 115 + i * 130 + KEY_DIR_12, 406, KEY_DIR_ANA_ALL, SYS_KEY_BUTTON_ON);

				// 文字
				__setColor(app, 0xffffff);
				if (japan) {
					work_str = string.Format("Lv{0}にUP", app.scr_hensu[0x2e2 + work2] + 2);
				} else {
					work_str = string.Format("Leveled up to {0}!", app.scr_hensu[0x2e2 + work2] + 2);
				}
				
				_drawString(work_str, 960 - app.lvup_ani[0][i] * KEY_DIR_ALL + KEY_DIR_19,
					115 + i * 130 + KEY_DIR_12 + 6);

				// After counter values 0 through 8 have been drawn, one pending level is applied.
				// lvup_cnt drops by one, the level at 738 + id (the same 0x2e2 array read above)
				// rises, lvup_dat_set updates the stats and the text is kept for the static
				// window.
				app.lvup_ani[0][i]++;
				if (app.lvup_ani[0][i] > 8) {
					app.lvup_cnt[0][i]--;
					app.lvup_ani[0][i] = 0;
					app.btl_chr_flg[i] |= USER_KEY_BUTTON_MAX;
					app.scr_hensu[738 + work2]++;
					lvup_dat_set(app, work2, 1);

					// 色々保存しておく
					app.keep_res_msg[i] = work_str;

					//レベルアップしたので、
					//修正する
					if (ace_soubi_chk(app, i, 0x112) != 0) {
						app.btl_chr_hp[i] = app.btl_chr_hp_max[i] = app.btl_chr_hp_write[i] = app.scr_hensu[410 + work2];
						app.btl_chr_sp[i] = app.btl_chr_sp_max[i] = app.btl_chr_sp_write[i] = app.scr_hensu[394 + work2];
					} else {
						app.btl_chr_hp[i] = app.btl_chr_hp_max[i] = app.btl_chr_hp_write[i] = app.scr_hensu[394 + work2];
						app.btl_chr_sp[i] = app.btl_chr_sp_max[i] = app.btl_chr_sp_write[i] = app.scr_hensu[410 + work2];
					}
				}
			}
		}
		// Flushes the text queued by the per-member loop before the phase-specific overlays are
		// drawn.
		str_canvas_flush();

		// 属性Lvアップ文字
		if ((app.result_phase & 0x1) != 0) {
			set_font_type2(KEY_DIR_24);
			for (i = 0; i < shared_data.btl_ply_max; i++) {
				// 生きている
				if (app.btl_chr_hp[i] > 0) {
					work2 = app.scr_hensu[0x10d + i];

					// ウィンドウ描画の左上
					all = KEY_DIR_ANA_ALL;
					at = 115 + i * 130;

					if ((app.lvup_cnt[0][i] > 0) &&
						(app.lvup_ani[1][i] == 0) &&
						(app.lvup_ani[2][i] == 0)) {

						work16 = app.scr_hensu[0x368 + work2 * 3];

						// ウィンドウ表示
						window_draw3(app, 960 - app.lvup_ani[0][i] * KEY_DIR_ALL, 115 + i * 130 + KEY_DIR_12, 406, KEY_DIR_ANA_ALL, SYS_KEY_BUTTON_ON);

						// 文字
						__setColor(app, 0xffffff);
						if (japan) {
							work_str = string.Format("{0}がRank{1}にUP", zoku_name_tbl[work16], app.scr_hensu[896 + work2 + work16 * 8] + 2);
						} else {
							work_str = string.Format("{0} leveled up to {1}!", e_zoku_name_tbl[work16], app.scr_hensu[896 + work2 + work16 * 8] + 2);
						}
						
						_drawString(work_str, 960 - app.lvup_ani[0][i] * KEY_DIR_ALL + KEY_DIR_19,
							115 + i * 130 + KEY_DIR_12 + 6);

						// 属性Lvアップ
						app.lvup_ani[0][i]++;
						// When the slide finishes, the rank at 896 + id + attr*8 (the same 0x380
						// array) rises by one. bonus_status_up runs only when the new rank is
						// even; for example, 3 to 4 triggers it and 4 to 5 does not.
						// magic_master_chk runs on every rank-up.
						if (app.lvup_ani[0][i] > 8) {
							app.lvup_cnt[0][i]--;
							app.lvup_ani[0][i] = 0;
							// The flag bits here pass the displayed state along: finishing the
							// first slot swaps 0x100 for 0x80, and finishing the second slot swaps
							// 0x80 for SYS_KEY_BUTTON_ON.
							app.btl_chr_flg[i] &= (~0x100);
							app.btl_chr_flg[i] |= 0x80;
							app.scr_hensu[896 + work2 + work16 * 8] += 1;

							if ((app.scr_hensu[896 + work2 + work16 * 8] % 2) == 0) {
								bonus_status_up(app, work16, work2);
							}

							magic_master_chk(app, i, work16);

							// 色々保存しておく
							app.keep_res_msg[i] = work_str;
						}
					} else if ((app.lvup_cnt[1][i] > 0) &&
							(app.lvup_ani[0][i] == 0) &&
							(app.lvup_ani[2][i] == 0)) {
						work16 = app.scr_hensu[0x369 + work2 * 3];
						// ウィンドウ表示
						window_draw3(app, 960 - app.lvup_ani[1][i] * KEY_DIR_ALL, 115 + i * 130 + KEY_DIR_12, 406, KEY_DIR_ANA_ALL, 0x80);

						// 文字
						__setColor(app, 0xffffff);
						if (japan) {
							work_str = string.Format("{0}がRank{1}にUP", zoku_name_tbl[work16], app.scr_hensu[896 + work2 + work16 * 8] + 2);
						} else {
							work_str = string.Format("{0} leveled up to {1}!", e_zoku_name_tbl[work16], app.scr_hensu[896 + work2 + work16 * 8] + 2);
						}
						
						_drawString(work_str, 960 - app.lvup_ani[1][i] * KEY_DIR_ALL + KEY_DIR_19,
							115 + i * 130 + KEY_DIR_12 + 6);

						app.lvup_ani[1][i]++;
						if (app.lvup_ani[1][i] > 8) {
							app.lvup_cnt[1][i]--;
							app.lvup_ani[1][i] = 0;
							app.btl_chr_flg[i] &= (~0x80);
							app.btl_chr_flg[i] |= SYS_KEY_BUTTON_ON;
							app.scr_hensu[896 + work2 + work16 * 8] += 1;

							if ((app.scr_hensu[896 + work2 + work16 * 8] % 2) == 0) {
								bonus_status_up(app, work16, work2);
							}

							magic_master_chk(app, i, work16);

							// 色々保存しておく
							app.keep_res_msg[i] = work_str;
						}
					}
				}
			}
		}

		//スキル獲得表示
		if ((app.result_phase & 0x4) != 0) {
			set_font_type2(KEY_DIR_24);
			for (i = 0; i < shared_data.btl_ply_max; i++) {
				// 生きている
				if ((app.btl_chr_hp[i] > 0) &&
					(app.get_skill_tbl_idx[i] < now_get_skill_max(app, i))) {
					work2 = app.scr_hensu[0x10d + i];

					// ウィンドウ描画の左上
					all = KEY_DIR_ANA_ALL;
					at = 115 + i * 130;


					if ((app.btl_get_skill[i][(int)app.get_skill_tbl_idx[i]] != -1) &&
						(app.lvup_ani[0][i] < 8)) {
						// ウィンドウ表示
						window_draw3(app, 210, 115 + i * 130 + 74, 788, KEY_DIR_ANA_ALL, SYS_KEY_BUTTON_ON);

						//ごく稀レアは別文字色に
						if ((app.btl_get_skill[i][(int)app.get_skill_tbl_idx[i]] - 1) < 94) {
							__setColor(app, 0xffff00);
						} else {
							__setColor(app, 0xffffff);
						}

						// 文字と動き
						if (japan) {
							work_str = string.Format("{0}を習得", skill_name_tbl[app.btl_get_skill[i][(int)app.get_skill_tbl_idx[i]] - 1]);
						} else {
							work_str = string.Format("{0} learned!", e_skill_name_tbl[app.btl_get_skill[i][(int)app.get_skill_tbl_idx[i]] - 1]);
						}

						_drawString(work_str, 960 - app.lvup_ani[0][i] * 85,
									115 + i * 130 + 74 + 6);
					}

					// The counter is held at 8. The moment it first reaches 8, flag
					// SYS_KEY_BUTTON_MOVE_END is set and lvup_ani[1] is reset, so the per-member
					// block above keeps drawing this skill statically.
					app.lvup_ani[0][i]++;
					if (app.lvup_ani[0][i] >= 8) {
						if (app.lvup_ani[0][i] == 8) {
							app.lvup_ani[1][i] = 0;
							app.btl_chr_flg[i] |= SYS_KEY_BUTTON_MOVE_END;
						}
						app.lvup_ani[0][i] = 8;
					}
				}
			}
		}

		//アイテム表示
		if (((app.result_phase & 0x2) != 0) && (app.get_item_cnt > 0)) {
			// ウィンドウ表示
			work4 = 0;
			work3 = 0;
			if ((app.battle_efe_idx == -1) ||
				(shared_data.efe_buff_data_efe_no[app.battle_efe_idx] == -1)) {
				if (app.get_item_cnt > 5) {
					work3 = -40;
				}

				// The window opens over four steps. With H = KEY_DIR_ANA_ALL + rows*KEY_DIR_24,
				// the drawn height is H minus (H/4)*(4 - btlaniTime). At step 1 that is H -
				// 3*(H/4), and at step 4 it is the full H.
				if (app.btlaniTime != 0) {
					work4 = get_item_draw_height(app) - 1;
					work2 = (KEY_DIR_ANA_ALL + work4 * KEY_DIR_24) / 4;
					window_draw3(app, 80, 236 + work3, 800, KEY_DIR_ANA_ALL + work4 * KEY_DIR_24 - work2 * (4 - app.btlaniTime), 0x80);

					set_font_type2(KEY_DIR_24);
					__setColor(app, 0xffff00);
					if (japan) {
						drawStringCenter("獲得アイテム", 480, 240 + work3);
					} else {
						drawStringCenter("Items", 480, 240 + work3);
					}
				}
				if (app.btlaniTime == 4) {
					work5 = 0;
					set_font_type2(KEY_DIR_12);
					__setColor(app, 0xffffff);
					// Items are listed only when fully open. Each entry's duplicates are counted,
					// and a duplicated item is drawn once at its first occurrence with its count.
					// For example, {5,7,5} draws 5 x2 and then 7 x1, and the third entry is
					// skipped. Rows are 32 pixels apart (work5<<5).
					for (i = 0; i < app.get_item_cnt; i++) {
						all = 0;

						for (at = 0; at < app.get_item_cnt; at++) {
							if (app.getItem[i] == app.getItem[at]) {
								all++;
							}
						}
						if (japan) {
							item_str = string.Format("{0}\u3000x{1}", item_nam_tbl[app.getItem[i]], all);
						} else {
							item_str = string.Format("{0}\u3000x{1}", e_item_nam_tbl[app.getItem[i]], all);
						}

						if (all == 1) {
							drawStringCenter(item_str, 480, 290 + (work5 << 5) + work3);
							work5++;
						} else {
							// Searches backwards for an earlier equal entry. at ends at -1 only
							// when none exists, which means this is the first occurrence.
							at = -1;
							if (i != 0) {
								at = i - 1;
								while (at >= 0) {
									if (app.getItem[i] == app.getItem[at]) {
										break;
									}
									at--;
								}
							}
							if (at < 0) {
								drawStringCenter(item_str, 480, 294 + (work5 << 5) + work3);
								work5++;
							}
						}
					}
				}
				// Advances the open animation once per call and holds it at 4.
				app.btlaniTime++;
				if (app.btlaniTime > 4) {
					app.btlaniTime = 4;
				}
			}
		}

		// Closes the clip opened for the member windows, resets draw_counter and drops bit 0x4000
		// from flg.
		setClipPop();
		shared_data.draw_counter = 0;
		flg &= (~0x4000);
		rval |= 0x800;
	}

	//４
	if ((flg & 4) != 0) {
		int work3;
		str_canvas_flush();

		// While menu_act_time is positive the panel slides, offset by 119*(5 - t) pixels, so t=4
		// gives 119. The clip hides everything above the moving top edge, and the same offset
		// moves the hint text.
		work3 = KEY_DIR_SC_DN;
		if (app.menu_act_time > 0) {
			setClipPush();
			setClip(-screen_ofx, (KEY_DIR_1 + 119 * (5 - app.menu_act_time) + KEY_DIR_16),
					screen_width, 640 - (KEY_DIR_1 + 119 * (5 - app.menu_act_time) + KEY_DIR_16));

			work3 = work3 + 119 * (5 - app.menu_act_time);
		}

		fillRectGradationRGB(-screen_ofx, KEY_DIR_28, screen_width, 600,
			0x7f, 0, 0x46, 0x46, 0);
		// The side patterns are stretched by a percentage derived from the gap width divided by 3.
		// Adding 0.009 before multiplying by 100 keeps a ratio such as 10.0 from truncating to 999
		// when it is computed as slightly less than 10.
		draw_ptn_sub(app, 226, -screen_ofx, KEY_DIR_1,
							(int)(((KEY_DIR_10 + screen_ofx) / 3f + 0.009) * 100),
							100, 0);
		draw_ptn_sub(app, 227, 938, KEY_DIR_1,
							(int)(((screen_width - 938) / 3f + 0.009) * 100),
							100, 0);
		draw_ptn(app, 225, KEY_DIR_10, KEY_DIR_1);

		draw_ptn(app, 146, 382, KEY_DIR_1);

		setFont(0, KEY_DIR_24);
		__setColor(app, 0xffffff);
		drawStringCenter(app.menu_title, 480, KEY_DIR_SC_DN);
		setFont(0, KEY_DIR_12);

		// The status panel is drawn for the character at the head of the action queue. The list
		// below shows items when item_show_mode is 1 and skills otherwise.
		app.show_chr = (sbyte)shared_data.btl_act_que_tbl[0];
		party_stat_draw(app, -1, -1, 2, 0, 0);
		if (app.item_show_mode == 1) {
			menu_item_draw(app);
		} else {
			chr_skill_draw(app, 1);
		}

		// The flick hint appears only while sys_save[KEY_DIR_17] is 0.
		if (shared_data.sys_save[KEY_DIR_17] == 0) {
			setFont(0, KEY_DIR_6);
			__setColor(app, 0xffffff);
			// ▽
			draw_ptn(app, 194, 764 + disp_size_ofs, work3 + KEY_DIR_12 - KEY_DIR_8);

			if (japan) {
				_drawString("を下にフリックで", 815 + disp_size_ofs, work3 + 2);
				_drawString("メニューを閉じます", 815 + disp_size_ofs, work3 + KEY_DIR_10);
			} else {
				_drawString("Flick to open/close.", 815 + disp_size_ofs, work3 + 2);
			}
			setFont(0, KEY_DIR_12);
		}

		draw_ptn_sub2(app, 194, 452, work3 - KEY_DIR_17, 100, 80, 0,
						100, icade_col_par_get(), 0, 0, 0, 0,
						0, 0);

		// Pops the clip pushed above only in the same sliding case, keeping push and pop paired.
		if (app.menu_act_time > 0) {
			setClipPop();
		}

		rval |= 4;
	}

	// 闘技場
	if ((flg & 0x40000) != 0) {
		// While an arena group is selected, bits 0x400 and 0x8 are removed so the message window
		// section skips.
		if (app.selGrp != 0) {
			flg &= (~0x408);
		}

		tougijyou_draw(app);

		rval |= 0x40000;
	}
	//4096
	if ((flg & 0x1000) != 0) {
		// ショップ

		string[] shop_mes6 = { "購入", "売却", "強化", "生成", "交換", "" };
		// Japanese titles are shop_mes1[mode][sub] + shop_mes6[mode], and English titles are
		// e_shop_mes6[mode][sub] + e_shop_mes1[mode], where sub is scr_hensu[0x12f]. Rows have
		// different lengths, so sub must stay within that mode's row. For example, mode 3 has
		// three entries.
		string[][] shop_mes1 ={
			new string[]{"道具の", "武具の"},
			new string[]{"アイテムの", "アイテムの"},
			new string[]{"", "", "リングの"},
			new string[]{"", "", "属性リングの"},
			new string[]{"", "", "", "アイテムの"}
		};

		string[] e_shop_mes1 ={"Buy", "Sell", "Upgrade", "Create", "Exchange", ""};
		string[][] e_shop_mes6 ={
			new string[]{"Item ", "Equipment "},
			new string[]{"Item ", "Item "},
			new string[]{"", "", "Ring "},
			new string[]{"", "", "Energi Ring "},
			new string[]{"", "", "", "Item "}
		};

		// A page holds KEY_DIR_9 slots in rows of seven: x = 113 + (i%7)*110 and y = 88 +
		// (i/7)*110. For example, slot 8 sits in column 1 of row 1 at (223, 198).
		int tmp_max = KEY_DIR_9;
		int cock_per = 0;
		string val2 = "";
		int work3;
		int work6;
		int work8;
		int work10;
		int work16;
		int work17;

		fillRectGradationRGB(-screen_ofx, 0, screen_width, screen_height,
									 0x7f, 0, 0x46, 0x46, 0);
		draw_ptn(app, 290, 420 + screen_ofx, 0);

		// Gold
		__setColor(app, 0xffffff);
		// The header counter depends on the mode. Modes 0 and 1 show gold from 0x134, mode 3 the
		// count of item 250, mode 2 the count of item 313, mode 4 scr_hensu[0xff] and mode 8
		// kakin_hensu[0].
		if ((app.shop_mode == 0) || (app.shop_mode == 1)) {
			if (japan) {
				_drawString("GOLD", 876 + screen_ofx, 10);
			} else {
				_drawString("Gold", 876 + screen_ofx, 10);
			}
			draw_kazu_str(app, sint_get(app, app.scr_hensu, 0x134), 1,
										842 + screen_ofx, 10);
		} else if (app.shop_mode == 3) {
			if (japan) {
				_drawString("クリアリング所持数", 670 + screen_ofx, 10);
			} else {
				_drawString("Clear Rings", 670 + screen_ofx, 10);
			}
			draw_kazu_img(app, get_have_item_num(app, 250, 0x1), 0x1, 940 + screen_ofx, KEY_DIR_0, 0, 0);
		} else if (app.shop_mode == 2) {
			if (japan) {
				_drawString("エナジストーン所持数", 670 + screen_ofx, 10);
			} else {
				_drawString("Energi Stones", 670 + screen_ofx, 10);
			}
			draw_kazu_img(app, get_have_item_num(app, 313, 0x1), 0x1, 940 + screen_ofx, KEY_DIR_0, 0, 0);
		} else if (app.shop_mode == 4) {
			if (japan) {
				_drawString("コイン所持数", 670 + screen_ofx, 10);
			} else {
				_drawString("Battle Coins", 670 + screen_ofx, 10);
			}
			draw_kazu_str(app, app.scr_hensu[0xff], 1, 940 + screen_ofx, 10);
		} else if (app.shop_mode == 8) {
			_drawString("AGP", 910 + screen_ofx, 10);
			draw_kazu_str(app, sint_get(app, app.kakin_hensu, 0x0),
										1, 895 + screen_ofx, 10);
		}
		setFont(0, KEY_DIR_24);
		setHutiColor(app, 0);
		if (app.shop_mode == 8) {
			if (japan) {
				drawString_sub(app, "特殊アイテムの購入", 92, 14, 4);
			} else {
				drawString_sub(app, "Buy rare item", 92, 14, 4);
			}
		} else {
			if (japan) {
				drawString_sub(app, shop_mes1[app.shop_mode][app.scr_hensu[0x12f]] +
											shop_mes6[app.shop_mode], 92, 14, 4);
			} else {
				drawString_sub(app, e_shop_mes6[app.shop_mode][app.scr_hensu[0x12f]] +
											e_shop_mes1[app.shop_mode], 92, 14, 4);
			}
		}
		setFont(0, KEY_DIR_12);

		// アイテム名など
		__setColor(app, 0x6a1000);
		u = app.menu_idx_start;
		for (i = 0; i < tmp_max; ++i) {
			if (u >= app.mnuMax) {
				break;
			}
			at = all = 113 + ((i % 7) * 110);
			pt2 = pt = 88 + ((i / 7) * 110);

			// The icon number comes from kakin_item_para for mode 8 entries at index 11 and above,
			// and from item_icon_tbl otherwise. Icons below 196 come from atlas KEY_DIR_22 and the
			// rest from atlas 8 after subtracting 196. Cells are 73 pixels wide in rows of 14, so
			// icon 30 is read from (146, 146).
			if (app.shop_mode == 8 && u >= 11) {
				work6 = kakin_item_para[u, 5];
			} else {
				work6 = item_icon_tbl[app.shop_item_list[u]];
			}
			work10 = 100;
			work8 = 100;
			work16 = 72;
			work17 = 72;
			// The cursor item is drawn at 130%, shifted 11 pixels up-left, with a touch area
			// larger by KEY_DIR_10. It pulses via icade_col_par_get only when no confirmation is
			// open and sys_save[KEY_DIR_19] is set.
			if (u == app.menu_csr) {
				work10 = 130;
				all -= 11;
				pt -= 11;
				work16 += KEY_DIR_10;
				work17 += KEY_DIR_10;
				if ((app.shop_sel_flg == 0) &&
					(shared_data.sys_save[KEY_DIR_19] != 0)) {
					work8 = icade_col_par_get();
				}
			}

			// An item is dimmed when its price is negative or the mode's purchase cannot proceed.
			// Mode 0 checks that gold covers the running total plus this price and that owned plus
			// queued stays at 98 or less. Mode 3 needs item 250 and at most 98 owned. Mode 2 needs
			// item 313, an id below 257, and at most 98 owned of id+3. Mode 4 uses coins. Mode 8
			// uses AGP and the limit have_item_list[u].
			if ((app.shop_price_list[u] < 0) ||
				(((app.shop_mode == 0) && ((sint_cmp(app, app.scr_hensu, 0x134,
												app.shop_all_price +
												app.shop_price_list[u]) < 0) ||
											(get_have_item_num(app, app.shop_item_list[u],
																0 ) +
											app.shop_buy_num_list[u] > 98))) ||
				((app.shop_mode == 3) &&
				((get_have_item_num(app, 250, 1) <= 0) ||
				 (get_have_item_num(app, app.shop_item_list[u], 0) > 98))) ||
				((app.shop_mode == 2) &&
				((get_have_item_num(app, 313, 1) <= 0) ||
				 (app.shop_item_list[u] >= 257) ||
				 (get_have_item_num(app,
						(short)(app.shop_item_list[u] + 3), 0) > 98))) ||
				((app.shop_mode == 4) && (((app.scr_hensu[0xff] -
									 (app.shop_all_price +
										app.shop_price_list[u])) < 0) ||
				(get_have_item_num(app, app.shop_item_list[u], 0) +
				 app.shop_buy_num_list[u] > 98))) ||
				((app.shop_mode == 8) && ((sint_get(app, app.kakin_hensu, 0x0) -
							   (app.shop_all_price +
												app.shop_price_list[u]) < 0) ||
				(get_have_item_num(app, app.shop_item_list[u], 0) +
				 app.shop_buy_num_list[u] >= app.have_item_list[u]))))) {
				work8 = KEY_DIR_ANA_ALL;
			}
			if (work6 < 196) {
				SprReqSub(shared_data.all_img[KEY_DIR_22], all, pt, work6 % 14 * (100 - 27), work6 / 14 * (100 - 27),
					(100 - 28), (100 - 28), 0, 0, work10, work10, 0, -1, 0, 100, work8);
			} else {
				work6 -= 196;
				SprReqSub(shared_data.all_img[8], all, pt, work6 % 14 * (100 - 27), work6 / 14 * (100 - 27),
					(100 - 28), (100 - 28), 0, 0, work10, work10, 0, -1, 0, 100, work8);
			}

			// Items 70 to 301 also show scr_flg[590 + id] with a separator, ahead of the owned
			// count.
			if ((app.shop_item_list[u] >= 70) && (app.shop_item_list[u] < 302)) {
				draw_kazu(app, app.scr_flg[590 + app.shop_item_list[u]], 0x1,
											at + KEY_DIR_MAX - KEY_DIR_30, pt2 + KEY_DIR_ANA_ALL);
				draw_ptn_sub(app, KEY_DIR_0, at + KEY_DIR_MAX - KEY_DIR_16, pt2 + KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
			}

			draw_kazu(app, get_have_item_num(app, app.shop_item_list[u], 0),
					  1, at + KEY_DIR_MAX, pt2 + KEY_DIR_ANA_ALL);

			// Slot keys are registered only while no confirmation window is open, so a tap cannot
			// change the selection behind a dialog.
			if (app.shop_sel_flg == 0) {
				sys_key_req(KEY_DIR_0 + i, all, pt, work16, work17, 1, 2);
			}

			// The price tag uses pattern 209, or 224 in mode 4 and 223 in mode 8. A negative price
			// is shown as dashes.
			if ((app.shop_mode == 0) || (app.shop_mode == 1) ||
				(app.shop_mode == 4) || (app.shop_mode == 8)) {
				work6 = 209;
				if (app.shop_mode == 4) {
					work6 = 224;
				} else if (app.shop_mode == 8) {
					work6 = 223;
				}
				draw_ptn(app, work6, at - KEY_DIR_14, pt2 + 77);
				if (app.shop_price_list[u] >= 0) {
					draw_kazu(app, app.shop_price_list[u], 1,
												at + KEY_DIR_MAX, pt2 + 79);
				} else {
					minus_draw(app, at + KEY_DIR_MAX, pt2 + 79, 5, 0, 1);
				}
			}

			++u;
		}

		// 十字キーマーク
		if (app.mnuMax > tmp_max) {
			at = get_ptn_width(app, 189);
			pt = get_ptn_height(app, 189);
			draw_ptn(app, 189, 0 - disp_size_ofs, 197);	// UP
			sys_key_req(KEY_DIR_SC_UP, 0 - disp_size_ofs, 197, at, pt, 0x1, 0x2);
			draw_ptn(app, 190, 874 + disp_size_ofs, 197);	// DOWN
			sys_key_req(KEY_DIR_SC_DN, 874 + disp_size_ofs, 197, at, pt, 0x1, 0x2);
		}	// 十字キーマーク

		// In mode 2 an extra panel at y 300 shows the selected ring's name. For ids below 334 it
		// also shows two description lines taken from item_setumei_tbl at id*2 and id*2+1.
		if ((app.shop_mode == 0x2) && (app.mnuMax > 0)) {
		// 説明文 強化時の素材説明
			fillRectRGB(-screen_ofx, 300, screen_width, 80,
				(int)((unchecked((int)(0x80000000))) |
					  (0 & 0xff) << 16 | (0 & 0xff) << 8 |
					  (0 & 0xff)), 0, 1);
			__setColor(app, 0xfffe00);

			if (japan) {
				drawStringCenter(item_nam_tbl[app.shop_item_list[app.menu_csr]], 480, 300);
			} else {
				drawStringCenter(e_item_nam_tbl[app.shop_item_list[app.menu_csr]], 480, 300);
			}
			__setColor(app, 0xffffff);
			if (app.shop_item_list[app.menu_csr] < 334) {
				for (i = 0; i < 2; ++i) {
					if (japan) {
						_code_drawString2(app,
							item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + i], 480, 326 + (i * KEY_DIR_12), 0, 1);
					} else {
						_code_drawString2(app,
							e_item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + i], 480, 326 + (i * KEY_DIR_12), 0, 1);
					}
				}
				__setColor(app, 0xffffff);
				setFont(0, KEY_DIR_12);
			}
			draw_ptn(app, 193, 462, 380 + app.sysTim / 4 % 5 * 2);
		}

		// 説明文 商品名&説明文
		fillRectRGB(-screen_ofx, 422, screen_width, 80,
			(int)((unchecked((int)(0x80000000))) |
				  (0 & 0xff) << 16 | (0 & 0xff) << 8 |
				  (0 & 0xff)), 0, 1);

		if (app.mnuMax > 0) {
			// Mode 8 with owned at or above the have_item_list limit shows a red limit warning.
			// Other modes except 2 show the name and two description lines. Mode 2 describes the
			// upgraded item id+3 (for example, 100 shows 103), or says it cannot upgrade for ids
			// 257 and up.
			if (app.shop_mode != 2) {
				if ((app.shop_mode == 8)
					&& (get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) >= app.have_item_list[app.menu_csr])) {
					__setColor(app, 0xfffe00);
					drawStringCenter(app.menu_one_page_data[app.menu_csr], 480, 422);
					__setColor(app, 0xff0000);
					if (app.shop_item_list[app.menu_csr] < 334) {
						if (japan) {
							drawStringCenter("所持限界数を超えるため購入する事が出来ません。", 480, 448);
							drawStringCenter("再度購入するには一定個数を売却または消費する必要があります。", 480, 472);
						} else {
							drawStringCenter("Current inventory has exceeded limits for a transaction.", 480, 448);
							drawStringCenter("To make this purchase existing inventory must be first sold or used.", 480, 472);
						}
					}
				} else {
					__setColor(app, 0xfffe00);
					drawStringCenter(app.menu_one_page_data[app.menu_csr], 480, 422);
					__setColor(app, 0xffffff);
					if (app.shop_item_list[app.menu_csr] < 334) {
						for (i = 0; i < 2; ++i) {
							if (japan) {
								_code_drawString2(app,
									item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + i], 480, 448 + (i * KEY_DIR_12), 0, 1);
							} else {
								_code_drawString2(app,
									e_item_setumei_tbl[(app.shop_item_list[app.menu_csr] << 1) + i], 480, 448 + (i * KEY_DIR_12), 0, 1);
							}
						}
						__setColor(app, 0xffffff);
						setFont(0, KEY_DIR_12);
					}
				}
			} else {
				__setColor(app, 0xfffe00);
				i = app.shop_item_list[app.menu_csr];
				if (i >= 257) {
					__setColor(app, 0xffffff);
					if (japan) {
						drawStringCenter("強化できません。", 480, 448);
					} else {
						drawStringCenter("Cannot upgrade.", 480, 448);
					}
				} else {
					i += 3;
					if (japan) {
						drawStringCenter(item_nam_tbl[i], 480, 422);
					} else {
						drawStringCenter(e_item_nam_tbl[i], 480, 422);
					}
					__setColor(app, 0xffffff);
					if (i < 334) {
						for (j = 0; j < 2; ++j) {
							if (japan) {
								_code_drawString2(app,
									item_setumei_tbl[(i << 1) + j], 480, 448 + (j * KEY_DIR_12), 0, 1);
							} else {
								_code_drawString2(app,
									e_item_setumei_tbl[(i << 1) + j], 480, 448 + (j * KEY_DIR_12), 0, 1);
							}
						}
						__setColor(app, 0xffffff);
					}
				}
			}
			setFont(0, KEY_DIR_12);
		} else {
			// An empty list shows a no-rings text in mode 2 and a nothing-to-sell text in every
			// other mode.
			__setColor(app, 0xffffff);
			if (app.shop_mode == 2) {
				if (japan) {
					drawStringCenter("強化できるリングがありません。", 480, 240);
				} else {
					drawStringCenter("There are no rings to upgrade.", 480, 240);
				}
			} else {
				if (japan) {
					drawStringCenter("売却できる物がありません。", 480, 240);
				} else {
					drawStringCenter("There is nothing to sell.", 480, 240);
				}
			}
		}

		setFont(0, KEY_DIR_12);
		// 確認ウィンドウ
		if (app.shop_sel_flg != 0) {
			// shop_sel_flg 9 asks to create and 3 asks to upgrade (naming id+3), with two buttons
			// at x 280 and 580. Other values below 11 open the quantity window. Values of 11 and
			// above show a result, with shop_all_price reused as the item id.
			if ((app.shop_sel_flg == 9) ||
				(app.shop_sel_flg == 3)) {

				// ウィンドウ表示
				window_draw3(app, 80, 160, 800, 240, 8);

				// 文字
				__setColor(app, 0xffffff);
				if (app.shop_sel_flg == 9) {
					if (japan) {
						val2 = string.Format("{0}を生成しますか？", item_nam_tbl[app.shop_item_list[app.menu_csr]]);
					} else {
						val2 = string.Format("Create {0}?", e_item_nam_tbl[app.shop_item_list[app.menu_csr]]);
					}
				} else if (japan) {
					val2 = string.Format("{0}に強化しますか？", item_nam_tbl[app.shop_item_list[app.menu_csr] + 3]);
				} else {
					val2 = string.Format("Upgrade {0}?", e_item_nam_tbl[app.shop_item_list[app.menu_csr] + 3]);
				}
				
				drawStringCenter(val2, 480, 188);

				// ボタン
				for (i = 0; i < 2; i++) {
					work8 = 100;
					if ((i == app.selAsk) &&
						(shared_data.sys_save[KEY_DIR_19] != 0)) {
						work8 = icade_col_par_get();
					}

					draw_menu_icon_button(app, 198 + i, (280 + i * 300), 260, 100, KEY_DIR_0 + i, work8,
										0, 0, 0, 0);
				}
			} else if (app.shop_sel_flg < 11) {
				work3 = 0;
				window_draw3(app, 80, 140, 800, 280, 0x8);

				__setColor(app, 0xffffff);
				///////////////////////////////////////////////////////
				// メッセージ
				///////////////////////////////////////////////////////
				if (app.shop_mode == 8) {
					if (japan) {
						val2 = "いくつ購入しますか？";
					} else {
						val2 = "How many?";
					}
				} else {
					if (japan) {
						val2 = string.Format("いくつ{0}しますか？", shop_mes6[app.shop_mode]);
					} else {
						val2 = string.Format("How many?", e_shop_mes1[app.shop_mode]);
					}
				}
				
				drawStringCenter(val2, 480, 140 + 30);

				// 購入個数
				draw_kazu_img(app, app.shop_buy_num_list[app.menu_csr], 0x1, 480, 170 + 56, 0,
						0x2);

				// 金額
				if ((app.shop_mode == 0) || (app.shop_mode == 1)) {
					if (japan) {
						_drawString("合計", 364, 140 + 198);
						_drawString("GOLD", 532, 140 + 198);
					} else {
						_drawString("Total: ", 364, 140 + 198);
						_drawString("Gold", 532, 140 + 198);
					}
				} else if (app.shop_mode == 4) {
					if (japan) {
						_drawString("合計", 364, 140 + 198);
						_drawString("コイン", 532, 140 + 198);
					} else {
						_drawString("Total: ", 354, 140 + 198);
						_drawString("Battle Coins", 492, 140 + 198);
						work3 = -35;
					}
				}else if(app.shop_mode == 8) {
					if (japan) {
						_drawString("合計", 364, 140 + 198);
						_drawString("AGP", 532, 140 + 198);
					} else {
						_drawString("Total: ", 364, 140 + 198);
						_drawString("AGP", 532, 140 + 198);
					}
				}
				draw_kazu_str(app, app.shop_all_price, 1, 508 + work3, 140 + 198);

				// 選択文字などの描画
				__setColor(app, 0xffffff);
				// Minus buttons run from i=1 to 0, with step 10 - i*9, so i=1 is -1 at x 269 and
				// i=0 is -10 at x 99. For example, with count 5 only -1 shows: 5 > 1 draws it,
				// then 5 < 11 stops. Reaching the limit on -1 stops -10 as well.
				if (app.shop_sel_flg < 11) {
					// 減らすマイナス部分
					for (i = 1; i >= 0; --i) {
						cock_per = 10 - i * 9;

						// Mode 8 uses a single step of 7 minus the have_item_list entry for the
						// first eleven items, and 100 minus it beyond that. The -step button shows
						// only when the count exceeds that step.
						if (app.shop_mode == 8) {
							if (app.menu_csr < 11) {
								cock_per = 7 - app.have_item_list[app.menu_csr];
							} else {
								cock_per = 100 - app.have_item_list[app.menu_csr];
							}
						}

						if ((i == 0) &&
							 ((app.shop_buy_num_list[app.menu_csr] < 11) ||
							  (app.shop_mode == 8))) {
							break;
						}
						if ((i == 1) &&
							 (app.shop_buy_num_list[app.menu_csr] <= cock_per)) {
							break;
						}
						j = KEY_DIR_20;
						if (i == app.selMnu) {
							j = 0x2040;
						}

						draw_win_cur_area(app, 99 + i * 170, 216,
										160, 70, j, KEY_DIR_0 + i);

						drawStringCenter("-" + cock_per,
									179 + i * 170, 238);
					}

					//増やすプラス部分
					for (i = 0; i < 2; ++i) {
						// Plus buttons show +1 at x 530 and +10 at x 700, only in modes 0, 1, 4
						// and 8. Mode 8 shows one button with the same computed step. selMnu 0-1
						// picks the minus buttons, 2-3 the plus buttons and 4-5 the footer.
						work10 = (1 + (i * 9));
						all = 0;
						cock_per = work10;
						if (app.shop_mode == 8) {
							if (i > 0) {	//１行表示だから２個目以降は表示しない
								break;
							}
							if (app.menu_csr < 11) {
								cock_per = 7 - app.have_item_list[app.menu_csr];
							} else {
								cock_per = 100 - app.have_item_list[app.menu_csr];
							}
						}

						if (app.shop_mode == 0) {
							all = 1;
						} else if (app.shop_mode == 1) {
							all = 1;
						} else if (app.shop_mode == 4) {
							all = 1;
						}else if (app.shop_mode == 8) {
							all = 1;
						}
						if (all != 0) {
							j = KEY_DIR_20;
							if ((i + 2) == app.selMnu) {
								j = 0x2040;
							}

							draw_win_cur_area(app, 530 + i * 170, 216, 160, 70, j, 14 + i);

							drawStringCenter("+" + cock_per,
										  610 + i * 170,
										   238);
						}
					}

					setFont(0, KEY_DIR_24);
					// The footer shows Cancel on the left and the mode's action on the right. The
					// selected one gets bit 0x2000 added to its window flag.
					for (i = 0; i < 2; ++i) {
						j = 4;
						if ((i + 4) == app.selMnu) {
							j |= 0x2000;
						}

						window_draw3(app, 97 + i * 520, 317, -1, -1, j);

						sys_key_req(KEY_DIR_4 + i, 97 + i * 520, 317, get_ptn_width(app, 233),
										get_ptn_height(app, 233), 1, 2);

						if (i == 0) {
							if (japan) {
								val2 = "キャンセル";
							} else {
								val2 = "Cancel";
							}
						} else if (app.shop_mode == (8)) {
							if (japan) {
								val2 = "購入";
							} else {
								val2 = "Buy";
							}

						} else {
							if (japan) {
								val2 = shop_mes6[(int)app.shop_mode];
							} else {
								val2 = e_shop_mes1[(int)app.shop_mode];
							}
						}

						drawStringCenter(val2,
									217 + i * 520,
									335);
					}
					setFont(0, KEY_DIR_12);
				}
			} else {
				window_draw3(app, 80, 160, 800, 240, 8);

				// 文字
				__setColor(app, 0xffffff);

				// The result text is chosen by comparing shop_sel_flg to KEY_DIR_7 (created) and
				// KEY_DIR_1 (upgraded). For any other value val2 keeps its earlier content.
				if (app.shop_sel_flg == KEY_DIR_7) {
					if (japan) {
						val2 = string.Format("{0}を生成しました｡", item_nam_tbl[app.shop_all_price]);
					} else {
						val2 = string.Format("{0} created!", e_item_nam_tbl[app.shop_all_price]);
					}
				} else if (app.shop_sel_flg == KEY_DIR_1) {
					if (japan) {
						val2 = string.Format("{0}に強化しました｡", item_nam_tbl[app.shop_all_price]);
					} else {
						val2 = string.Format("{0} upgraded!", e_item_nam_tbl[app.shop_all_price]);
					}
				}

				drawStringCenter(val2, 480, 268);
				draw_ptn(app, 196, 790, 328 + (int)((app.sysTim / 4 % 5)));
				sys_key_req(KEY_DIR_0, -screen_ofx, 0, screen_width, 640, 1, 2);
			}
		}

		// おまけパラメータ
		ply_stat_one_draw_sub(app, KEY_DIR_8, 502, 7);
		// Equipment comparison panels are drawn for each player when the item id is below 302 and
		// its item_dat_tbl flags overlap 263. The category is 3 or 2 for ids from 250 (depending
		// on bit SYS_KEY_BUTTON_ON), 1 for 190 to 249 and 0 below.
		if (app.mnuMax > 0 && (app.shop_item_list[app.menu_csr] < 302)) {
			work6 = item_dat_tbl[app.shop_item_list[app.menu_csr]][0];
			if ((work6 & 263) != 0) {

				for (i = 0; i < app.player_max; i++) {
					j = 0;
					if (app.shop_item_list[app.menu_csr] >= 250) {
						if ((work6 & SYS_KEY_BUTTON_ON) != 0) {
							j = 3;
						} else {
							j = 2;
						}
					} else if (app.shop_item_list[app.menu_csr] >= 190) {
						j = 1;
					}
					soubi_para_draw(app, app.scr_hensu[0x10d + i],
									app.shop_item_list[app.menu_csr],
									KEY_DIR_8 + i * 154, 502, j);
				}
			}
		}

		rval |= 0x1000;
	}

	// バストアップ
	if ((flg & SYS_KEY_BUTTON_OFF) != 0) {
		int sp;
		int st;
		int ofs;
		int step;
		int base_ptn;

		// Slots are drawn from 2 down to 0, so slot 0 ends on top. An empty bupNum slot is
		// skipped. bupImg at or above KEY_DIR_1 draws image 4 in place of the portrait.
		for (i = 2; i >= 0; i--) {
			if (app.bupNum[i] == 0) {
				continue;
			}

			sp = app.bupPosX[i];
			st = app.bupPosY[i];
			if (app.bupImg[i] >= KEY_DIR_1) {
				_drawImageNum(app, 4, sp, st);
			} else {
				sp += screen_ofx;
				draw_ptn(app, app.bupNum[i], sp, st);
				all = -1;
				pt = -1;
				// Eyes blink during counter values 150-157: base+2 for 150-153 and base+3 for
				// 154-157. face_type adds 3 per step. Without a blink, a non-zero face_type shows
				// base+4+(face_type-1)*3.
				if (app.bupCnt[i] >= 150) {
					all = app.bupNum[i] + 2 + (app.bupCnt[i] - 150) / 4 % 2;
					if (app.face_type > 0) {
						all += app.face_type * 3;
					}
				} else if (app.face_type > 0) {
					all = app.bupNum[i] + 4 + (app.face_type - 1) * 3;
				}
				if (all >= 0) {
					// Eye patterns 592-605 are drawn as three pieces at x 0, KEY_DIR_ASTER and 92.
					// 592 and 593 use base 620 with step 2, and later ones use groups of three
					// with base 626 + group*9. For example, 598 is group 1 with offset 1, drawing
					// 636, 639 and 642.
					if ((all >= 592) && (all <= 605)) {
						if (all >= 594) {
							ofs = (all - 594) % 3;
							step = 3;
							base_ptn = 626 + (all - 594) / 3 * 9;
						} else {
							ofs = all - 592;
							step = 2;
							base_ptn = 620;
						}
						draw_ptn(app, base_ptn + ofs, sp + face_pos_tbl[app.bupChr[i]][0], st + face_pos_tbl[app.bupChr[i]][1]);
						draw_ptn(app, base_ptn + step + ofs, sp + face_pos_tbl[app.bupChr[i]][0] + KEY_DIR_ASTER, st + face_pos_tbl[app.bupChr[i]][1]);
						draw_ptn(app, base_ptn + step * 2 + ofs, sp + face_pos_tbl[app.bupChr[i]][0] + 92, st + face_pos_tbl[app.bupChr[i]][1]);
					} else if ((all >= 754) && (all <= 767)) {
						if (all >= 756) {
							ofs = (all - 756) % 3;
							step = 3;
							base_ptn = 786 + (all - 756) / 3 * 6;
						} else {
							ofs = all - 754;
							step = 2;
							base_ptn = 782;
						}
						draw_ptn(app, base_ptn + ofs, sp + face_pos_tbl[app.bupChr[i]][0], st + face_pos_tbl[app.bupChr[i]][1]);
						draw_ptn(app, base_ptn + step + ofs, sp + face_pos_tbl[app.bupChr[i]][0] + KEY_DIR_12, st + face_pos_tbl[app.bupChr[i]][1]);
					} else {
						draw_ptn(app, all, sp + face_pos_tbl[app.bupChr[i]][0], st + face_pos_tbl[app.bupChr[i]][1]);
					}
				}
				// While the message is still printing and tere_type is 0, the mouth cycles with
				// sysTim/3%3. Nothing is drawn at phase 0 when mouth_type is 0. Once printing
				// ends, only a non-zero mouth_type draws its fixed shape.
				if ((app.scr_msg_put_cnt < app.scr_msg_cnt_max) &&
					(app.tere_type == 0)) {
					if ((app.mouth_type > 0) || (app.sysTim / 3 % 3 != 0)) {
						pt = app.bupNum[i] + KEY_DIR_3 + app.mouth_type * 3 + app.sysTim / 3 % 3;
					}
				} else if (app.mouth_type > 0) {
					pt = app.bupNum[i] + KEY_DIR_6 + (app.mouth_type - 1) * 3;
				}
				if (pt >= 0) {
					draw_ptn(app, pt, sp + face_pos_tbl[app.bupChr[i]][2], st + face_pos_tbl[app.bupChr[i]][3]);
				}
				// The counter wraps at 158, so the blink takes the last 8 ticks of every 158-tick
				// cycle.
				app.bupCnt[i]++;
				if (app.bupCnt[i] >= 158) {
					app.bupCnt[i] = 0;
				}
			}
		}
	}
	//8
	if (((flg & 0x8) != 0) || (app.scr_msg_win_put_flg != 0)) {
		// メッセージ窓
		if (app.scr_tbox_msg_flg != 0) {
			/* メッセージボックス */
			window_draw3(app, 80, 160, 800, 240, 8);
		} else {
			msg_window_draw(app, 0 - screen_ofx, 440 + 18, 0);
		}

		if (app.yad_plate_flg != 0) {
			if (app.yad_plate_flg == 1) {
				fillRectGradationRGB(-screen_ofx, 0, screen_width, 440 + 18,
									 0x7f, 0, 0x46, 0x46, 0);
			}
			draw_ptn(app, 290, 420 + screen_ofx, 0);

			// Gold
			__setColor(app, 0xffffff);
			if(japan) {
				_drawString("GOLD", 876 + screen_ofx, 10);
			} else {
				_drawString("Gold", 876 + screen_ofx, 10);
			}
			
			draw_kazu_str(app, sint_get(app, app.scr_hensu, 0x134), 1, 842 + screen_ofx, 10);
		}

		rval |= 0x8;
	}

	// メッセージ
	if ((flg & SYS_KEY_BUTTON_MOVE_END) != 0) {
		// Bits returned in cptDrw are merged into flg here, so sections later in this call, such
		// as the free strings and the menu frame, can be switched on by the message script.
		scr_msg_draw(app);
		flg |= app.cptDrw;
		rval |= SYS_KEY_BUTTON_MOVE_END;
	}

	// 名前
	if ((flg & SYS_KEY_BUTTON_MOVE_END) != 0) {
		// Tests the same bit as the message section, so the name is drawn after the text whenever
		// the text is drawn.
		scr_name_draw(app);
		rval |= SYS_KEY_BUTTON_MOVE_END;
	}

	//32768
	if ((flg & 0x8000) != 0) {

		//任意文字列
		for (i = 0; i < 4; i++) {
			// Up to four free strings are drawn one font height apart from y 186.
			_code_drawString(app, app.any_str[i], (ushort)0, (ushort)0xffff, (ushort)USER_KEY_BUTTON_MAX, 186 + i * app.fontHeight, 0, (ushort)0xffff);
		}

		// The page arrow shows when efe_draw_flg is 0 or has bit 0x80 set.
		if (app.efe_draw_flg == 0 ||
			(app.efe_draw_flg & 0x80) != 0) {
			// UpDown
			draw_ptn(app, 196, 922, 570 + (int)((app.sysTim / 4 % 5)));
		}
		rval |= 0x8000;
	}

	// メニュー画面の開閉

	if (((flg & KEY_DIR_20) != 0) &&
		(app.kakin_shop_flg == 0)) {

		int l;
		int work2;
		work2 = KEY_DIR_SC_DN;

		if (app.menu_act_time != 0) {
			setClipPop();
		}

		// The frame offset is 119*|t| for negative menu_act_time and 119*(5-t) for positive
		// values. Both t=-2 and t=3 give 238. The title y moves by the same amount.
		if (app.menu_act_time < 0) {
			l = 119 * app.menu_act_time * -1;

			draw_ptn_sub(app, 226, -screen_ofx, KEY_DIR_1 + l,
								(int)(((KEY_DIR_10 + screen_ofx) / 3f + 0.009) * 100),
								100, 0);
			draw_ptn_sub(app, 227, 938, KEY_DIR_1 + l,
								(int)(((screen_width - 938) / 3f + 0.009) * 100),
								100, 0);
			draw_ptn(app, 225, KEY_DIR_10, KEY_DIR_1 + l);

			draw_ptn(app, 146, 382, KEY_DIR_1 + l);

			work2 += l;

		} else if (app.menu_act_time > 0) {
			l = 119 * (5 - app.menu_act_time);

			draw_ptn_sub(app, 226, -screen_ofx, KEY_DIR_1 + l,
							(int)(((KEY_DIR_10 + screen_ofx) / 3f + 0.009) * 100),
							100, 0);
			draw_ptn_sub(app, 227, 938, KEY_DIR_1 + l,
								(int)(((screen_width - 938) / 3f + 0.009) * 100),
								100, 0);
			draw_ptn(app, 225, KEY_DIR_10, KEY_DIR_1 + l);

			draw_ptn(app, 146, 382, KEY_DIR_1 + l);

			work2 += l;
		}

		// mnuFlg bit 0x100000 hides the title, hint and arrow.
		if ((shared_data.mnuFlg & 0x100000) == 0) {
			setFont(0, KEY_DIR_24);
			__setColor(app, 0xffffff);
			drawStringCenter(app.menu_title, 480, work2);

			setFont(0, KEY_DIR_12);

			if (shared_data.sys_save[KEY_DIR_17] == 0) {
				setFont(0, KEY_DIR_6);
				// ▽
				draw_ptn(app, 194, 764 + disp_size_ofs, work2 + KEY_DIR_12 - KEY_DIR_8);

				if (japan) {
					_drawString("を下にフリックで", 815 + disp_size_ofs, work2 + 2);
					_drawString("メニューを閉じます", 815 + disp_size_ofs, work2 + KEY_DIR_10);
				} else {
					_drawString("Flick down to", 815 + disp_size_ofs, work2 + 2);
					_drawString("close menu.", 815 + disp_size_ofs, work2 + KEY_DIR_10);
				}

				setFont(0, KEY_DIR_12);
			}

			draw_ptn_sub2(app, 194, 452, (work2 - KEY_DIR_17), 100, 80, 0,
							100, icade_col_par_get(), 0, 0, 0, 0,
							0, 0);
			// Shows a page counter with six options per page. For example, selOptSta 7 shows 2/2.
			if (app.selMnu == 9 && app.selGrp == 4) {
				drawStringCenter("" + ((app.selOptSta / 6) + 1) + "/" + 2, 660, work2 + 5);
			}
		}
	}

	// Counts down once per call and stops at 0.
	if (app.mini_map_wait > 0) {
		app.mini_map_wait--;
	}

	// Adds any clrDrw bits raised during this call to the result and clears them for the next
	// frame.
	rval |= app.clrDrw;
	app.clrDrw = 0;

	return rval;
}

}
