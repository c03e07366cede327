/*
 * Draws the title screen's bouncing background and logo reveal, saves and loads game state through
 * numbered data slots, rebuilds map resources in stages inside a Unity coroutine, and downloads
 * extra data files with MD5 checks. game_save packs scr_flg and scr_hensu into any_buff as 6000
 * bytes, and game_load unpacks the same layout before load_set. coroutine_map_res_read is driven
 * by coroutine_pha and yields after every memory cleanup so the work spreads over frames. The
 * download coroutines and file helpers report through shared data_download_end_flg (1 written, 2
 * fetch or size error, 3 file error) and data_download_progress_add, and read data_download_idx
 * without changing it.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

using UnityEngine;

public partial class gameSystem {

///*** Draw セクション ***/
	/*****************************************************************
	   DrawTitle後半部分
	*****************************************************************/
	void draw_title(GameLib app) {
	int		i, j;

	// work_width is twice the width of image 0x02. It is the width used below for the left and
	// right limits the background may reach.
	int		work_width = Iget_image_width(0x02) * 2;
		int y_ofs = 30;

		// title_bg_cnt holds the offset with 16 fractional bits (it is divided by 0xffff below),
		// and title_bg_add_hugo is the direction sign that flips between 1 and -1 at each limit.
		app.title_bg_cnt += app.title_bg_add * app.title_bg_add_hugo;

		// The image is centred on x 480, half of the 960-wide screen, and shifted by the
		// whole-pixel part of title_bg_cnt.
		i = 480 - work_width / 2 + app.title_bg_cnt / 0xffff;
		// The step shrinks as i nears either limit, -screen_ofx on the left or
		// 960+screen_ofx-work_width on the right, so the scroll slows before it turns. Example: i
		// = -screen_ofx-2 fails the first test and passes the second, giving 0x0ccc. Far from both
		// limits the step is 0x7fff, about half a pixel per frame. The left-side tests are checked
		// first.
		if (i > -screen_ofx-1) {
			app.title_bg_add = 0x0666;
		} else if (i > -screen_ofx - 4) {
			app.title_bg_add = 0x0ccc;
		} else if (i > -screen_ofx - 8) {
			app.title_bg_add = 0x1111;
		} else if (i > -screen_ofx - 0x10) {
			app.title_bg_add = 0x1999;
		} else if (i > -screen_ofx - 0x20) {
			app.title_bg_add = 0x3333;
		} else if (i < 960+screen_ofx - work_width+1) {
			app.title_bg_add = 0x0666;
		} else if (i < 960+screen_ofx - work_width+4) {
			app.title_bg_add = 0x0ccc;
		} else if (i < 960+screen_ofx - work_width+8) {
			app.title_bg_add = 0x1111;
		} else if (i < 960+screen_ofx - work_width + 0x10) {
			app.title_bg_add = 0x1999;
		} else if (i < 960+screen_ofx - work_width + 0x20) {
			app.title_bg_add = 0x3333;
		} else {
			app.title_bg_add = 0x7fff;
		}

		// Past either limit the direction flips and i is pinned to that limit for this frame's
		// draw; title_bg_cnt itself is not pinned.
		if (i > -screen_ofx) {
			app.title_bg_add_hugo *= -1;
			i = -screen_ofx;
		} else if (i + work_width < 960+screen_ofx) {
			app.title_bg_add_hugo *= -1;
			i = 960+screen_ofx - work_width;
		}

		// Clipping is turned off for the background draw only and turned back on right after.
		clip_enable_flg = false;
		SprReq(shared_data.all_img[2], i, 0, -1, -1, -1, -1, 0, 0, 200, 200, 0, -1, 0); // タイトル背景
		clip_enable_flg=true;

		// logo_cnt counts revealed rows and -1 means the reveal is done. In the all_ptn entry at
		// 0x04a0, all_ptn[j+2] is used as the width centred on 480 and all_ptn[j+3] as the height
		// that logo_cnt runs up to.
		if (app.logo_cnt!=-1) {
			j = 0x04a0;
			int	m = app.logo_cnt;
			// Draws the one source row at the reveal edge from y 0, with its vertical value set to
			// (height - m + y_ofs) * 100, so the band above the revealed part is filled with that
			// row.
			SprReqSubGrad(shared_data.all_img[app.all_idx[296]],
				480 - app.all_ptn[j+2] / 2, 0, app.all_ptn[j], app.all_ptn[j + 1] + app.all_ptn[j + 3] - m,
				app.all_ptn[j + 2], 1, 0, 0, 100,
				(app.all_ptn[j + 3] - m + y_ofs) * 100,
				0, -1, 0, 0, 100, 100, 100);
			// Draws the m lowest source rows so their bottom stays at height + y_ofs. Example:
			// height 100, m 40 and y_ofs 30 draw source rows 60..99 at y 90..129.
			SprReqSub(shared_data.all_img[app.all_idx[296]],
				480 - app.all_ptn[j+2] / 2, app.all_ptn[j+3] - m + y_ofs, app.all_ptn[j], app.all_ptn[j + 1] + app.all_ptn[j + 3] - m,
				app.all_ptn[j + 2], m, 0, 0, 100, 100, 0, -1, 0, 100, 100);
			// Four more rows show each call; once logo_cnt passes the height it becomes -1 and the
			// whole logo is drawn by draw_ptn.
			app.logo_cnt+=4;
			if (app.logo_cnt > app.all_ptn[j+3]) app.logo_cnt=-1;
		} else {
			draw_ptn(app, 296, (480-get_ptn_width(app, 296) / 2), 0+y_ofs);
		}
		_drawImageNum(app, 3, 480-Iget_image_width(0x03) / 2, 604);		// バージョン番号
	}

	/// <summary>
	/// Returns 1 if tag is found in the first 180 entries of btl_tag_set_tbl, else 0.
	/// </summary>
	int tag_sel_chk(GameLib app, int tag) {
	int	ret = 0;

		for (int i=0; i<180; i++) {
			if (app.btl_tag_set_tbl[i] == tag) {
				ret = 1;
				break;
			}
		}

		return ret;
	}

///*** ファイル・データ関連 ***/

	int game_save(GameLib app, long timew, int save_no) {
	int		i;
	int		ret = 0;
	// ret2 stays 1 unless the save-info write runs and returns a negative value.
	int		ret2 = 1;			// 自動セーブの結果

		app.startGameTime=currentTimeMillis();

		// The 64-bit play time in timew is kept as four 16-bit pieces in scr_hensu[280..283],
		// lowest first. It is then turned into seconds: [284] gets whole hours and [285] the
		// seconds within the hour. Example: 7,384,000 gives 7384 s, so [284] is 2 and [285] is
		// 184.
		app.scr_hensu[280] = (short)( timew                   & 65535);
		app.scr_hensu[281] = (short)((timew >> 16) & 65535);
		app.scr_hensu[282] = (short)((timew >> 32) & 65535);
		app.scr_hensu[283] = (short)((timew >> 48) & 65535);
		timew /= 1000;
		app.scr_hensu[284] = (short)(timew / 3600);
		timew %= 3600;
		app.scr_hensu[285] = (short)(timew);

		sp_chr_save(app, app.scr_hensu[299], app.scr_hensu[300]);

		// The mem_ copies are taken before the slot-3 position writes, so those writes go to both
		// arrays to keep them equal.
		for (i=0; i<2000; i++) {
			app.mem_flg[i] = app.scr_flg[i];
		}
		for (i=0; i<2000; i++) {
			app.mem_hensu[i] = app.scr_hensu[i];
		}

		// Slot 3 is the quick save. It records the player's x, y and facing in scr_hensu[294],
		// [295] and [1110]. Other slots pass the stored values to q_save instead.
		if (save_no == 3) {
			// セーブの時は位置を保存する
			app.mem_hensu[294] = app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
			app.mem_hensu[295] = app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
			app.mem_hensu[1110] = app.scr_hensu[1110] = app.gchr_muki[app.plyIdx];
		} else {
			q_save(app, app.scr_hensu[294], app.scr_hensu[295], app.scr_hensu[1110]);
		}

		// Layout of the 6000 bytes: bytes 0..1999 hold the flags and bytes 2000..5999 the 2000
		// shorts at two bytes each. Slots 0..3 go to data index 2..5. Index 0 holds system data
		// and index 6 the kakin_hensu values.
		data_move_byte2byte(app.any_buff, app.scr_flg, 0, 0, 2000);
		data_move_short2byte(app.any_buff, app.scr_hensu, 2000, 0, 2000);
		ret = data_idx_save(app, app.any_buff, 2+save_no, 0, 6000);
		// The info record is written only when the main write returned a positive result.
		if (save_no < 3) {
			// セーブデータ更新情報保存
			if (ret > 0) {
				ret2 = save_data_info_save(app, save_no, app.scr_hensu, app.scr_flg);
			}

			// 最後にセーブしたのが何番目のデータかを書きこむ
			shared_data.sys_save[4] = (sbyte)save_no;
			// システムデータを保存
			data_idx_save(app, shared_data.sys_save, 0, 0, 256);
			// 課金データを保存
			data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
		} else {
			// クイックセーブをしたらフラグを立てる
			if (ret > 0) {
				// sys_save[0x11] marks that a quick save exists; quick_save_chk reads it.
				shared_data.sys_save[0x11] = 1;
				data_idx_save(app, shared_data.sys_save, 0, 0, 256);
			}
		}

		// A failure of either the slot write or the info write gives -1; otherwise the slot
		// write's result is returned.
		if (ret < 0 || ret2 < 0) ret = -1;
		return ret;
	}

	/// <summary>
	/// Both the live and mem_ copies are zeroed first, so values not found in the file read as 0.
	/// The file is then unpacked with the same layout game_save writes.
	/// </summary>
	void game_load(GameLib app, int load_no) {
	int		i;

		for (i=0; i<2000; i++) {
			app.mem_flg[i] = app.scr_flg[i] = 0;
		}
		for (i=0; i<2000; i++) {
			app.mem_hensu[i] = app.scr_hensu[i] = 0;
		}

		data_idx_load(app, app.any_buff, 2+load_no, 6000);
		data_move_byte2byte(app.scr_flg, app.any_buff, 0, 0, 2000);
		data_move_byte2short(app.scr_hensu, app.any_buff, 0, 2000, 2000);

		// 課金データのブックマーク・コスチュームを反映する
		get_kakin_event_flg(app);

		// アプリの状態に従ってフラグを設定
		if (shared_data.crack_flg == 0) {
			// Flag 0x1d is rebuilt from shared_data.crack_flg on every load, and scr_hensu[0x3B]
			// is always cleared, whatever the file held.
			app.scr_flg[0x001d] = 0;
		} else {
			app.scr_flg[0x001d] = 1;
		}
		app.scr_hensu[0x3B] = 0;

		if (load_no < 3) {		// オートセーブ(0〜2)の場合はそのまま続行
			load_set(app, false);
		} else {				// クイックセーブ(3)の場合は現在位置を保存しておいて
								// プレイヤーキャラの初期座標をセーブ時の位置にします
			for (i=0; i<2000; i++) {
				// Here the mem_ copies are taken after the kakin and flag adjustments above, so
				// they match the loaded state.
				app.mem_flg[i] = app.scr_flg[i];
			}
			for (i=0; i<2000; i++) {
				app.mem_hensu[i] = app.scr_hensu[i];
			}
			load_set(app, true);
		}

		game_q_save_flg = 1;
		app.bk_layer_zoom=0;
		app.game_load_flg=1;
	}

	/// <summary>
	/// Returns 1 when sys_save[0x11] is nonzero, that is after a successful quick save.
	/// </summary>
	int quick_save_chk(GameLib app) {
	int		ret = 0;

		if (shared_data.sys_save[0x11] != 0) {
			ret = 1;
		}
		return ret;
	}

	/// <summary>
	/// The wait is 0 when key_deg is not -1 or an iCade move key is down. Otherwise it is 40 with
	/// the alpha set to 100.
	/// </summary>
	void cock_half_wait_init(GameLib app) {
		if (shared_data.key_deg != -1 || icade_move_key_on()) {
			app.cock_half_wait = 0;
		} else {
			app.cock_half_wait = 40;
			app.cock_draw_alpha = 100;

		}
	}

	/// <summary>
	/// An empty name in map_ptn_file_tbl returns the default 1 without reading. Otherwise the
	/// file_read result for up to 0x80000 bytes is returned.
	/// </summary>
	int map_data_read(GameLib app, int type, int idx, sbyte[] data) {
	int		ret = -1;

		// ファイルのデータ設定
		if (map_ptn_file_tbl[idx][type].Length > 0) {
			ret = file_read(map_ptn_file_tbl[idx][type], data, 0, 0x80000);
		} else {
			ret = 1;			// 1がデフォルト
		}

		return ret;
	}

	bool party_col_chg_chk(GameLib app, int mode) {
		return party_col_chg_chk_sub(app, app.scr_hensu, mode);
	}

	/// <summary>
	/// True when hensu[22] is 190 or more. A nonzero mode also needs hensu[24] below 30. Example:
	/// 22 = 200 and 24 = 35 give true in mode 0 and false in mode 1.
	/// </summary>
	bool party_col_chg_chk_sub(GameLib app, short[] hensu, int mode) {
	bool	ret = false;

		if (hensu[22] >= 190) {
			ret = true;
		}
		if (ret && mode != 0 && hensu[24] >= 30) {
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// The default limit is 10 and is always used on field 0. Other fields look in the row for
	/// field-1, which holds (area, limit) pairs, and take the limit of the first pair whose area
	/// matches the player's stop area.
	/// </summary>
	int map_zoom_limit_chk(GameLib app) {
	int		i, area;
	int		ret = 10;

		if (app.scr_hensu[299] != 0) {
			area = map_stop_area_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);
			for (i=0; i<map_zoom_limit_tbl[app.scr_hensu[299] - 1].Length; i+=2) {
				if (map_zoom_limit_tbl[app.scr_hensu[299] - 1][i] == area) {
					ret = map_zoom_limit_tbl[app.scr_hensu[299] - 1][i + 1];
					break;
				}
			}
		}
		return ret;
	}

	/*****************************************************************
	  コルーチン用
	*****************************************************************/
	public IEnumerator coroutine_map_res_read(GameLib app) {
		// メモリ整理
		GC.Collect();
		// Collecting a second time frees objects released by the finalizers that just ran.
		// UnloadUnusedAssets then drops Unity assets no longer referenced, and yield return 0
		// resumes on the next frame. Each cleanup in these coroutines follows this pattern.
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

		// Phase 1 means map graphics must be read. A full reload runs only when field or place
		// differ from the cached fldNum and plaNum. If they match, a set map_op_del_flg only
		// resets the font.
		if (coroutine_pha == 1) {
			if (app.fldNum != app.scr_hensu[299] || app.plaNum != app.scr_hensu[300]) {
				if (app.scr_hensu[299] == 0) {
					// Cells are 60 pixels, rounded up: a 960x640 screen gives 16 by 11. The two
					// branches differ only in the mini map size, 0x18 at sea and 0x30 elsewhere.
					app.map_put_size_x = (short)((screen_width + (60 - 1)) / 60);
					app.map_put_size_y = (short)((screen_height + (60 - 1)) / 60);
					app.map_cel_size = 60;
					app.map_cel_line_x = (short)((screen_width + (60 - 1)) / 60);
					app.mini_map_put_size_x = 0x18;
					app.mini_map_put_size_y = 0x18;
				} else {
					app.map_put_size_x = (short)((screen_width + (60 - 1)) / 60);
					app.map_put_size_y = (short)((screen_height + (60 - 1)) / 60);
					app.map_cel_size = 60;
					app.map_cel_line_x = (short)((screen_width + (60 - 1)) / 60);
					app.mini_map_put_size_x = 0x30;
					app.mini_map_put_size_y = 0x30;
				}

				// 座標の読みこみチェックを初期化
				mov_yuka_chk_init(app);

				app.enco_chk_flg = 0;

				gctrl_map_png_set(app, app.scr_hensu[299], app.scr_hensu[300]);

				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				Resources.UnloadUnusedAssets();
				yield return 0;

				map_emy_tbl_get(app, app.scr_hensu[299],app.scr_hensu[300]);

				// fldNum and plaNum, the cache key tested above, are updated only after the map
				// graphics and enemy table are set.
				app.fldNum = (sbyte)app.scr_hensu[299];
				app.plaNum = (sbyte)app.scr_hensu[300];

				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				Resources.UnloadUnusedAssets();
				yield return 0;

				if (app.scr_hensu[299] == 0) {
					// 海
					char_font_set(app, 0x20);
				} else {
					char_font_set(app, 0x40);
				}

				app.map_op_del_flg = false;
			} else if (app.map_op_del_flg) {
				if (app.scr_hensu[299] == 0) {
					// 海
					char_font_set(app, 0x20);
				} else {
					char_font_set(app, 0x40);
				}

				app.map_op_del_flg = false;
			}

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;

			image_ptn_set_name_png(app, "set", 0, null, -1, 0x02, KEY_ALL_WORK_IDX);

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;

			image_ptn_set_name_png(app, "set1", KEY_DIR_0, null, -1, KEY_DIR_8, KEY_ALL_WORK_IDX);

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;

			map_chr_img_set2(app, app.scr_hensu[299]);

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;
		}

		// Everything below runs whether or not phase 1 reloaded graphics.
		coroutine_pha = 0x02;

		// Example: field 2, place 1 gives mapNum 9.
		app.mapNum = ((app.scr_hensu[299] * 4) + app.scr_hensu[300]);

		// GChr管理の初期化
		gctrl_gchr_init(app);
		gchr_init(app);
		// 「これをして少しでも使用メモリ量を減らす」努力
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

		// スクリプトの読みこみ
		// 共通1ファイルとマップ固有1ファイルを読み込む

		string filename = string.Format("{0}_{1:D3}", japan ? "mstr" : "emstr", 0);
		// The common script mstr_000 (emstr_000 when japan is false) is read first. The field's
		// own script, numbered field+1 (field 2 reads mstr_003), is appended right after it, and
		// scr_init gets the combined size.
		int scr_size = file_read(filename, app.scr_data, 0, app.scr_data.Length);
		// 「これをして少しでも使用メモリ量を減らす」努力
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

		filename = string.Format("{0}_{1:D3}", japan ? "mstr" : "emstr", app.scr_hensu[299] + 1);
		scr_size = scr_size + file_read(filename, app.scr_data, scr_size, app.scr_data.Length);
		scr_init(app, 0, scr_size);

		app.scr_hensu[0] = 0x03;

		// 効果音の初期化
		effect_work_init();

		// 飛空艇の表示位置の初期化
		app.air_ship_ofy = 0;
		app.air_ship_addy = 0;
		// An arriving airship gets y offset 96 and its image type, and its arrival flag is
		// cleared. Flag 0x35 equal to 3 also plays effect 11 at screen centre (480, 320) and is
		// cleared.
		if (app.scr_flg[0x3e] != 0 && app.scr_hensu[0x12b] == 0) {
			app.air_ship_ofy = 96;
			app.scr_flg[0x3e] = 0;
			app.scr_flg[0x25] = (sbyte)airship_typ_get(app);	// 飛空艇画像のインデックス設定

			app.scr_flg[0x3a] = 0;
			if (app.scr_flg[0x35] == 0x03) {
				efe_set(app, 11, 4, 480, 320, 0);
				app.scr_flg[0x35] = 0x00;
			}
		}

		// On continue, airship types 2 and 3 keep the 96 offset, and flag 0x3c suppresses the map
		// name. Flag 0x3c is read here before it is cleared further down.
		if (app.continue_flg != 0) {
			if (app.scr_flg[0x25] == 0x02 || app.scr_flg[0x25] == 0x03) {
				app.air_ship_ofy = 96;
			}
			if (app.scr_flg[0x3c] != 0) {
				app.map_name_cancel = 1;
			}
		}

		// 「これをして少しでも使用メモリ量を減らす」努力
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

		// マップ読み終わってから
		map_bgm_req_set(app);

		// A fresh entry clears scr_hensu[100..119]. With niku_reset_cancel_flg set, [100] and
		// [101] are kept. That flag is cleared near the end, so it affects this one load.
		if (app.continue_flg == 0) {
		int		i;
			for (i = 0; i < 20; i++) {
				if (app.niku_reset_cancel_flg != 0 && i < 0x02) {
					continue;
				}
				app.scr_hensu[100 + i] = 0;
			}
			app.encounter_init_flg = 1;
			app.scr_hensu[0x2FB] = 0;
			sp_chr_init(app);
		} else {
			// On continue, when [310] and [1094] are 0 and [1106] is 0..3, [310] gets 1 +
			// srnd(app) % 4.
			if (app.scr_hensu[310] == 0 && app.scr_hensu[1094] == 0 && app.scr_hensu[1106] >= 0 && (app.scr_hensu[1106] + 1 < 5)) {
				app.scr_hensu[310] = (short)(1 + (srnd(app) % 4));
			}
		}

		// 「これをして少しでも使用メモリ量を減らす」努力
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

		app.scr_hensu[261] = 0;
		shared_data.mnuFlg = 0;
		app.selMnu = 0;
		app.map_rewrite_flg = 1;
		shared_data.joy_wait = 8;
		app.map_effect_mode = 0;
		app.null_parts_map_num = app.scr_hensu[299];

		int		idx = app.scr_hensu[300];

		// 以前のマップ受け取り
		app.OldmapNum = app.mapNum;

		// Only the low 4 bits of the place number select the map tables.
		idx &= 0x0f;
		gctrl_map_ptn_tbl_get(app, app.scr_hensu[299], idx);
			map_ex_ptn_tbl_get(app, app.scr_hensu[299], idx);

		app.scr_min_x = app.scr_min_y = 0;
		// The scroll limits are the map size in cells times 60 pixels.
		app.scr_max_x = app.map_size_x * 60;
		app.scr_max_y = app.map_size_y * 60;

		// 「これをして少しでも使用メモリ量を減らす」努力
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

		// With [290] at 0, one view covers the screen. Otherwise two views each take half: a 960
		// width gives (16+1)/2 = 8 columns per view, and view 1 starts at x screen_width/2.
		if (app.scr_hensu[290] == 0) {			// 二画面描画が無効
			gctrl_v2_scr_data_set(app, 0,
								app.scr_hensu[1395], 0, 0,
								(short)((screen_width + (60 - 1)) / 60) ,
								(short)((screen_height + (60 - 1)) / 60),
								screen_width, screen_height);
			gctrl_v2_scr_stop_set(app, 0, app.scr_min_x, app.scr_min_y,
										  app.scr_max_x, app.scr_max_y);
		} else {								// 二画面描画が有効
			v2_scr_cnt_set(app, 1);
			gctrl_v2_scr_data_set(app, 0, 0, 0, 0,
								(short)((screen_width + (60 - 1)) / 60 + 1) / 2,
								(short)((screen_height + (60 - 1)) / 60),
								screen_width /2, screen_height);
			gctrl_v2_scr_stop_set(app, 0, app.scr_min_x, app.scr_min_y,
										  app.scr_max_x, app.scr_max_y);

			gctrl_v2_scr_data_set(app, 1, 1, screen_width /2, 0,
								(short)((screen_width + (60 - 1)) / 60 + 1) / 2,
								(short)((screen_height + (60 - 1)) / 60),
								screen_width /2, screen_height);
			gctrl_v2_scr_stop_set(app, 1, app.scr_min_x, app.scr_min_y,
										  app.scr_max_x, app.scr_max_y);
		}
		gctrl_v2_scr_push(app, 0);

			gctrl_map_height_get(app, app.scr_hensu[299], idx);

		// 「これをして少しでも使用メモリ量を減らす」努力
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

			gctrl_map_stop_get(app, app.scr_hensu[299], idx);

			gctrl_map_worp_get(app, app.scr_hensu[299], idx);

		app.map_scroll_hosei_flg = 1;

		// Flag 59 records whether flag 0x3c was set, and 0x3c is cleared.
		if (app.scr_flg[0x3c] == 0) {
			app.scr_flg[59] = 0;
		} else {
			app.scr_flg[59] = 1;
			app.scr_flg[0x3c] = 0;
		}

		// 「これをして少しでも使用メモリ量を減らす」努力
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;

		// The screen is filled with colour 0.
		app.scr_btl_field = -1;
		__setColor(app, 0);
		_fillRect(0, 0, 960, 640);		// 画面を塗りつぶす

		map_name_chk(app, app.scr_hensu[260]);

		if (app.scr_flg[KEY_DIR_ANA_ALL4] >= 0x02) {
			efe_set(app, 11, 4, 480, 320, 0);
			app.scr_flg[0x35] = 0;
		}

		// ルーラストーン等で逃げれない地形にいた場合でも出現後から逃げられるようにする
		if (map_escape_tbl[app.scr_hensu[260]][0] != 9999) {
			app.scr_hensu[268] = 0;
		}

		app.niku_reset_cancel_flg = 0;				// 肉砲台リセット無効解除

		// ユーザー戦闘用暴発じゃんけん状況をリセット
		btl_wait_jyoken_reset(app);

		// ユーザー戦闘用変数の初期化
		btl_eve_work_init(app);

		// 釣りボタン用長押しウエイトの初期化
		cock_half_wait_init(app);

		// トップマップ管理初期化
		map_top_obj_init(app);

		coroutine_pha = 0;		// 画像の読み込みが終わったので0(次回はフラグが0になっています)

		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	/*****************************************************************
	  コルーチン用
	*****************************************************************/
	public IEnumerator coroutine_data_download(GameLib app) {
		// 追加データの元のURL・サーバ
		string	url = "https://downloads.example/apk_files/AD00570000/";

		// The destination folder depends on storage_mode: sdcard_path when it is 1, else mem_path.
		string	path;
		if (storage_mode == 1) path = sdcard_path;
		else path = mem_path;

		// サブファイルのあるファイルなら先にサブファイルをDLする
		string	fname;
		// For an entry split into several parts, its whole-file hash is fetched first, but only
		// while its sub index is 0. A successful write sets the end flag to 1, which is reset to 0
		// to go on. A 2 or 3 ends the coroutine. Then the current part's hash name is built, X +
		// part (two digits) + dl_fname + entry (two digits) + _hs.bin. Part 2 of entry 5 gives
		// X02…05_hs.bin.
		if (sub_download_file_tbl[data_download_tbl[data_download_idx]] > 1) {
			if (data_download_sub_idx[data_download_tbl[data_download_idx]] == 0) {
				fname = string.Format("{0}{1, 2:d2}_hs.bin", dl_fname, data_download_tbl[data_download_idx]);
				WWW	www = new WWW(url + fname);
				yield return www;

				if (www.error == null) {
					down_file_write(path + fname, www.bytes);
				} else {
					data_download_end_flg = 2;
				}
				www.Dispose();
				www = null;
				if (data_download_end_flg == 1) {
					data_download_end_flg = 0;
				} else {
					yield break;
				}
			}
			fname = string.Format("X{0, 2:d2}{1}{2, 2:d2}_hs.bin", data_download_sub_tbl[data_download_tbl[data_download_idx] ,data_download_sub_idx[data_download_tbl[data_download_idx]]], dl_fname, data_download_tbl[data_download_idx]);
		} else {
			fname = string.Format("{0}{1, 2:d2}_hs.bin", dl_fname, data_download_tbl[data_download_idx]);
		}
		{
			// The hash file is fetched first. The data file follows only if writing the hash left
			// the flag at 1. Parts use the .bin name without _hs, and single files use the entry's
			// extension from download_file_ext_tbl.
			WWW	www = new WWW(url + fname);
			yield return www;

			if (www.error == null) {
				down_file_write(path + fname, www.bytes);
				if (data_download_end_flg == 1) {
					data_download_end_flg = 0;

					if (sub_download_file_tbl[data_download_tbl[data_download_idx]] > 1) {
						fname = string.Format("X{0, 2:d2}{1}{2, 2:d2}.bin", data_download_sub_tbl[data_download_tbl[data_download_idx] ,data_download_sub_idx[data_download_tbl[data_download_idx]]], dl_fname, data_download_tbl[data_download_idx]);
					} else {
						fname = string.Format("{0}{1, 2:d2}.{2}", dl_fname, data_download_tbl[data_download_idx], download_file_ext_tbl[data_download_tbl[data_download_idx]]);
					}

					www.Dispose();
					www = new WWW(url + fname);
					// Progress is copied each frame as a percent 0..100. After the loop ends, the
					// yield on www completes at once.
					while (!www.isDone) {
						if (www.error == null) data_download_progress_add = (short)(www.progress * 100);
						yield return 0;
					}
					if (www.error == null) data_download_progress_add = (short)(www.progress * 100);
					yield return www;

					if (www.error == null) {
						// One frame passes with progress at 100 before the data is written, and
						// down_file_write then leaves the flag at 1 or 3.
						data_download_progress_add = 100;
						yield return 0;
						down_file_write(path + fname, www.bytes);
					} else {
						data_download_end_flg = 2;
						data_download_progress_add = 0;
					}
				} else {
					// 3 here means writing the hash file failed; a fetch error gives 2.
					data_download_end_flg = 3;
					data_download_progress_add = 0;
				}
			} else {
				data_download_end_flg = 2;
				data_download_progress_add = 0;
			}
			www.Dispose();
			www = null;
		}
	}

	/*****************************************************************
	  コルーチン用
	*****************************************************************/
	public IEnumerator coroutine_data_chk(GameLib app) {
		// 追加データの元のURL・サーバ
		string	url = "https://downloads.example/apk_files/AD00570000/";

		// バージョンファイルは_hs.binから取りに行く
		string	fname = string.Format("{0}{1, 2:d2}_hs.bin", dl_fname, data_download_idx);
		// This version check uses data_download_idx itself as the file number, not the entry in
		// data_download_tbl.
		WWW		www = new WWW(url + fname);
		while (!www.isDone) {
			if (www.error == null) data_download_progress_add = (short)(www.progress * 100);
			yield return 0;
		}
		if (www.error == null) data_download_progress_add = (short)(www.progress * 100);
		yield return www;

		if (www.error == null) {
			data_download_progress_add = 100;
			yield return 0;

			string	path;
			if (storage_mode == 1) path = sdcard_path;
			else path = mem_path;
			// A valid version file is exactly 16 bytes, the size of an MD5 digest; any other
			// length counts as error 2.
			if (www.bytes.Length == 16) {
				ver_file_write(path + fname, www.bytes);
			} else {
				data_download_end_flg = 2;
				data_download_progress_add = 0;
			}
		} else {
			data_download_end_flg = 2;
			data_download_progress_add = 0;
		}
		www.Dispose();
		www = null;
	}

	/*****************************************************************
	   書き込みに失敗しているならフラグの方を失敗にする
	*****************************************************************/
	void down_file_write(string path, byte[] data) {
		// Sets 1 on a completed write and 3 on any exception, which the callers test for.
		try {
			File.WriteAllBytes(path, data);
			data_download_end_flg = 1;
		} catch (Exception e) {
			// File.WriteAllBytes 失敗
			data_download_end_flg = 3;
		}
	}

	/*****************************************************************
	  バージョンファイルの書き込みテスト
	*****************************************************************/
	void ver_file_write(string path, byte[] data) {
		// The loop runs up to the longer of the old file and 16 bytes. Any byte difference or
		// length difference sets the 9999 marker. Example: an old file of 15 matching bytes hits i
		// = 15 >= length and is rewritten. An identical file is left untouched.
		byte[]	chk_data = null;
		try {
			chk_data = File.ReadAllBytes(path);
			int	i;
			for (i=0; i<chk_data.Length || i<16; i++) {
				if (i >= 16 || i >= chk_data.Length || chk_data[i] != data[i]) {
					i = 9999;
					break;
				}
			}

			// The flag is set to 1 before the rewrite. If the rewrite throws, chk_data is already
			// set, so the catch gives 3.
			data_download_end_flg = 1;
			if (i == 9999) {			// 内容が違っていたら書き直す
				File.WriteAllBytes(path, data);
			}
		} catch (Exception e) {
			// 作る前の状態で例外が出たら最初から作っていると判断する
			if (chk_data == null) {
				try {
					File.WriteAllBytes(path, data);
					data_download_end_flg = 1;
				} catch (Exception e2) {
					// File.WriteAllBytes 失敗
					data_download_end_flg = 3;
				}
			} else {
				// File.ReadAllBytes 失敗
				data_download_end_flg = 3;
			}
		}
	}

	/*****************************************************************
	  MD5一致チェック
	*****************************************************************/
	bool chk_md5(string fname, string fname_hs) {
		// True only when both files exist and can be read, and the first 16 bytes of the hash file
		// equal the MD5 of the data file. A hash file shorter than 16 bytes throws on indexing,
		// and the catch returns false.
		bool ret = false;

		if (File.Exists(fname) && File.Exists(fname_hs)) {
			try {
				int		i;
				byte[]	data_bin = File.ReadAllBytes(fname);
				byte[]	data_md5 = File.ReadAllBytes(fname_hs);
				MD5CryptoServiceProvider md5_sp = new MD5CryptoServiceProvider();
				byte[]	data_hash = md5_sp.ComputeHash(data_bin);

				ret = true;
				for (i=0; i<data_hash.Length; i++) {
					if (data_md5[i] != data_hash[i]) {
						ret = false;
						break;
					}
				}
			} catch (Exception e) {
				ret = false;
			}
		}

		return ret;
	}
	
	/*****************************************************************
	  サブファイルを含んだダウンロードのファイル数を返す
	*****************************************************************/
	int get_all_data_download_max() {
		// An entry with parts counts its data_download_sub_max in place of 1. Example: three
		// entries, one of them with 4 parts, give 3 + 4 - 1 = 6.
		int		i;

		int		ret = data_download_max;

		for (i=0; i<data_download_max; i++) {
			if (sub_download_file_tbl[data_download_tbl[i]] > 1) {
				ret += data_download_sub_max[data_download_tbl[i]];
				ret--;
			}
		}

		return ret;
	}

	/*****************************************************************
	  サブファイルを含んだダウンロードのファイルで現在DL中のファイル数を返す
	*****************************************************************/
	int get_all_data_download_idx(int mode) {
		// The count is data_download_idx plus the sub index of every entry with parts. A nonzero
		// mode takes one off when the current entry's sub index has reached its part count.
		int		i;

		int		ret = data_download_idx;

		for (i=0; i<data_download_max; i++) {
			if (sub_download_file_tbl[data_download_tbl[i]] > 1) {
				ret += data_download_sub_idx[data_download_tbl[i]];
			}
		}
		if (mode != 0) {
			if (sub_download_file_tbl[data_download_tbl[data_download_idx]] > 1 &&
				data_download_sub_idx[data_download_tbl[data_download_idx]] >= data_download_sub_max[data_download_tbl[data_download_idx]]) {
					ret--;
			}
		}

		return ret;
	}

	/*****************************************************************
	  サブファイルを全て1つにまとめる
	*****************************************************************/
	int sub_download_file_make(string path, int idx) {
	int		i, j;
	int		ret = 0;
	int		size;
	string	fname_org, fname_part;
	FileStream		fs_org = null, fs_part = null;
	// Parts X00 to X(n-1), n being sub_download_file_tbl[idx], are appended in order into the
	// entry's final file through a 1 MiB buffer. The result is 0 on success and -1 on any
	// exception.
	byte[]	data = new byte[1048576];

		j = sub_download_file_tbl[idx];

		fname_org = string.Format("{0}{1}{2, 2:d2}.{3}", path, dl_fname, idx, download_file_ext_tbl[idx]);
		try {
			fs_org = new FileStream(fname_org, FileMode.Create, FileAccess.Write);
			for (i=0; i<sub_download_file_tbl[idx]; i++) {
				fname_part = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}.bin", path, i, dl_fname, idx);
				fs_part = File.OpenRead(fname_part);

				while ((size = fs_part.Read(data, 0, data.Length)) != 0) {
					fs_org.Write(data, 0, size);
				}

				fs_part.Close();
				fs_part.Dispose();
				fs_part = null;
			}
		} catch (Exception e) {
			ret = -1;
		} finally {
			if (fs_org != null) {
				fs_org.Close();
				fs_org.Dispose();
			}
			if (fs_part != null) {
				fs_part.Close();
				fs_part.Dispose();
			}
			// After a failure the partly written output is deleted; a failed delete is ignored.
			if (ret != 0 && File.Exists(fname_org)) {
				try {
					File.Delete(fname_org);
				} catch (Exception e) {
				}
			}
		}

		return ret;
	}

	/*****************************************************************
	   課金データをイベントフラグに反映する
	*****************************************************************/
	void get_kakin_event_flg(GameLib app) {
		// kakin_hensu[2..19] are 18 shorts, each split into a high and a low byte. Entries 0..2
		// fill scr_flg[185..190] and entries 3..16 fill scr_flg[201..228]. Entry 17 gives
		// scr_flg[229] the low nibble of its high byte, scr_flg[66] the high nibble of its low
		// byte, and scr_hensu[0x23] the low nibble. Example: entry 0 = 0x1234 sets flag 185 to
		// 0x12 and 186 to 0x34.
		int		i;
		sbyte	byte1, byte2;
		for (i=0; i<0x12; i++) {
			byte1 = (sbyte)((app.kakin_hensu[2 + i] >> 8) & 0xFF);
			byte2 = (sbyte)( app.kakin_hensu[2 + i]       & 0xFF);

			if (i < 0x03) {
				app.scr_flg[185 + (i * 2)] = byte1;
				app.scr_flg[185 + (i * 2) + 1] = byte2;
			} else if (i < 0x11) {
				app.scr_flg[201 + ((i - 0x03) * 2)] = byte1;
				app.scr_flg[201 + ((i - 0x03) * 2) + 1] = byte2;
			} else {
				app.scr_flg[201 + ((i - 0x03) * 2)] = (sbyte)((byte1     ) & 0x000f);			// 自キャラのモード
				app.scr_flg[ 66                   ] = (sbyte)((byte2 >> 4) & 0x000f);			// 仲間1のモード
				app.scr_hensu[0x023] = (short)((byte2     ) & 0x000f);			// 仲間2のモード
			}
		}
	}

	/*****************************************************************
	   イベントフラグを課金データに反映して保存する
	*****************************************************************/
	void set_kakin_event_flg(GameLib app) {
		// This packs the flags back in the reverse of get_kakin_event_flg and saves to data index
		// 6. Example: scr_flg[229] = 1, scr_flg[66] = 2 and scr_hensu[0x23] = 3 give entry 17 the
		// value 0x0123.
		int		i;
		short	sw;
		for (i=0; i<0x12; i++) {
			if (i < 0x03) {
				sw = (short)(((app.scr_flg[185 + (i * 2)] & 0xff) << 8) | ((app.scr_flg[185 + (i * 2) + 1] & 0xff)));
			} else if (i < 0x11) {
				sw = (short)(((app.scr_flg[201 + ((i - 0x03) * 2)] & 0xff) << 8) | ((app.scr_flg[201 + ((i - 0x03) * 2) + 1] & 0xff)));
			} else {
				sw = (short)(((app.scr_flg[201 + ((i - 0x03) * 2)] & 0xff) << 8) | ((app.scr_flg[66 ] & 0xff) << 4) | (app.scr_hensu[0x023] & 0x000f));
			}
			app.kakin_hensu[2 + i] = sw;
		}
		data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
	}
}
