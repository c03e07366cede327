/*
 * Draws the field screen each frame, as one view or as two side-by-side views that each follow
 * their own character, and holds the helpers that manage per-view scroll state. Each view's scroll
 * values live in the app's v2_* arrays; gctrl_v2_scr_push copies one view's entry into the single
 * set of live scroll fields and gctrl_v2_scr_pop writes them back. The file also resets character
 * and player state before characters are rebuilt on resume, places characters on 15-pixel steps,
 * and runs the single bullet slot: allocation, three ways to spawn, and how the direction is
 * chosen. Small direction, distance and sprite-drawing wrappers finish it.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Random = System.Random;

public partial class gameSystem {
	//============================================================================
	//制御部描画処理(画面分割処理を含む)
	//============================================================================
	private void gctrl_v2_ctrl_draw(GameLib app) {
		// Each pass handles one view: scr_hensu[290] is 0 for a single view and nonzero when
		// split, and the character view i follows is read from scr_hensu[291 + i].
		top_draw_chr_init(app);
		for (int i = 0;i <= app.scr_hensu[290] ;i ++) {
			app.v2_scr_idx = i;
			app.v2_scr_chr = app.scr_hensu[291 + i];
			v2_scr_push(app,i);
			// Clipping is turned off while the layer is zoomed or zoom_normal_flg is set, and is
			// turned back on after this view has been drawn.
			if (this.layer_zoom[1] != 1f || this.zoom_normal_flg != 0) {
				this.clip_enable_flg = false;
			}
			if (app.scr_hensu[290] == 0) {//分割無し時
				gctrl_scroll_map(app,app.gchr_x[app.v2_scr_chr],app.gchr_y[app.v2_scr_chr],0,0,this.screen_width,this.screen_height,0);
			}
			else {//分割時
				// In split mode the scroll is computed for a half-width area, screen_width / 2
				// wide, at the same x offset for both views.
				gctrl_scroll_map(app,app.gchr_x[app.v2_scr_chr],app.gchr_y[app.v2_scr_chr],this.screen_width / 2,0,this.screen_width / 2,this.screen_height,0);
			}
			// The current mini-map position is kept in mini_map_posi_w before drawing, and
			// mini_map_posi is set to -1 once the view has been drawn.
			mini_map_posi_w = mini_map_posi;
			// A nonzero scr_flg[0x3b] skips every map and character draw for this view, but the
			// view's scroll state is still pushed and popped.
			if (app.scr_flg[0x3b] == 0) {//マップ描画停止FLAGが立っていなければ描画
				// Map layers 0 and 2 go down and are flushed before the characters, and layer 1 is
				// written after char_disp so it covers them.
				gctrl_scr_map_write(app,app.v2_scr_ofs_x[i],app.v2_scr_ofs_y[i],0);
				gctrl_scr_map_write(app,app.v2_scr_ofs_x[i],app.v2_scr_ofs_y[i],2);
				SprReqSort(0,shared_data.spr_req_cnt);//ソート処理
				SprReqTrans(0,shared_data.spr_req_cnt,1);//転送処理
				cobweb_draw(app);
				char_disp(app);//キャラ画面表示処理
				gctrl_scr_map_write(app,app.v2_scr_ofs_x[i],app.v2_scr_ofs_y[i],1);
				char_disp_sub(app);
				//フォーカス表示
				if (app.ply_next_pos_disp_x >= 0 && app.ply_next_pos_disp_y >= 0 && app.ply_next_talk_id != 9999) {
					// Map coordinates are turned into screen coordinates by subtracting the scroll
					// and adding the write offsets; only x also takes out screen_ofx.
					int dis_x = app.ply_next_pos_disp_x - app.scr_x + app.map_write_ofx + app.map_stop_err_ofx - this.screen_ofx;
					int dis_y = app.ply_next_pos_disp_y - app.scr_y + app.map_write_ofy;
					// The marker's alpha steps every 4 ticks through the ten entries of
					// mark_alpha_tbl, so one cycle lasts 40 ticks.
					draw_ptn_sub2(app,219,dis_x,dis_y + 0x20,100,100,0,100 - this.mark_alpha_tbl[app.sysTim / 4 % 10],100,0,0,0,0,0,0);
				}
				if (shared_data.sys_flag_3gs != 0) {
					// sys_flag_3gs is cleared only for this sort and transfer, then put back, so
					// this flush runs with the flag at zero.
					int flag_bk = shared_data.sys_flag_3gs;
					shared_data.sys_flag_3gs = 0;
					SprReqSort(0,shared_data.spr_req_cnt);//ソート処理
					SprReqTrans(0,shared_data.spr_req_cnt,1);//転送処理
					shared_data.sys_flag_3gs = flag_bk;
				}
				//フキダシ描画
				fukidasi_draw(app);
				map_top_obj_chk(app);
				map_top_obj_draw(app);
				top_draw_chr_disp(app);
				SprReqSort(0,shared_data.spr_req_cnt);//ソート処理
				SprReqTrans(0,shared_data.spr_req_cnt,1);//転送処理
				this.mini_map_posi = -1;
			}
			if (this.layer_zoom[1] != 1f || this.zoom_normal_flg != 0) {
				this.clip_enable_flg = true;
			}
			v2_scr_pop(app,i);
		}
		if (app.scr_hensu[290] != 0) {//分割線描画
			__setColor(app,16777215);
			_fillRect(app.v2_scr_ofs_x[1] - 1,app.v2_scr_ofs_y[1],2,app.v2_scr_put_dot_size_y[1]);
		}
		map_floor_num_sp_get(app);
		if (app.map_floor_num_flo != 0) {
			map_floor_num_draw(app);//フロア表示
		}
		// Every queued request is drawn, then the 2D request state is set up again at the camera
		// layer's zoom.
		req_flush(1);//全てのリクエストを描画
		g2d_req_init(this.layer_zoom[this.cam_layer]);
		// The warning bands are drawn only with no screen lock, no waiting message, no encounter
		// starting and enemies on the map, scr_hensu[1094] at 0, scr_hensu[1106] not negative, and
		// scr_flg[0x25] not 2 or 3.
		if (!Scr_lock_chk(app) && app.scr_msg_wait == 0 && app.encounter_init_flg == 0 && app.map_emy_flg != 0 && app.scr_hensu[1094] == 0 && app.scr_hensu[1106] >= 0 && app.scr_flg[0x25] != 2 && app.scr_flg[0x25] != 3) {
			int[] blink_tbl = {100,90,80,70,80,90};
			int grad_x = 0;
			int grad_w = 960;
			int warn_flg = 1;
			// The player's cell is found by dividing by map_cel_size; the test below reads
			// map_emy_data only for cells 0 to 249 on each axis.
			int cel_x = app.gchr_x[app.plyIdx] / app.map_cel_size;
			int cel_y = app.gchr_y[app.plyIdx] / app.map_cel_size;
			// The warning is held back when the player's cell has a negative enemy value,
			// scr_flg[0x25] is 0 and scr_flg[0x1c] is at least 16.
			if (cel_x >= 0 && cel_x < 250 && cel_y >= 0 && cel_y < 250 && app.map_emy_data[cel_x][cel_y] < 0 && app.scr_flg[0x25] == 0 && app.scr_flg[0x1c] >= 16) {
				warn_flg = 0;
			}
			int col = 0;
			// The colour comes from scr_hensu[1106]: up to 20 gives red, 21 to 36 gives orange, 37
			// to 56 gives yellow, and anything higher gives 0, so no band is drawn.
			if (app.scr_hensu[1106] <= 20) {
				col = 16711680;
			}
			else if (app.scr_hensu[1106] <= 0x24) {
				col = 16744448;
				if (app.scr_hensu[1106] <= 0x20) {
					// The multiply happens before the shift, so only the green byte is lowered.
					// For 24: (8 - 6) * 42 = 84, and 84 << 8 = 0x5400, giving 0xFF8000 - 0x5400 =
					// 0xFF2C00. At 32 the step is 0, so the colour stays orange.
					col -= (8 - app.scr_hensu[1106] / 4) * 0x2a << 8;
				}
			}
			else if (app.scr_hensu[1106] <= 0x38) {
				col = 16776960;
				if (app.scr_hensu[1106] <= 0x34) {
					// The same ramp works for yellow: at 40, (13 - 10) * 42 = 126, giving 0xFFFF00
					// - 0x7E00 = 0xFF8100. At 52 and above the colour stays full yellow.
					col -= (0xd - app.scr_hensu[1106] / 4) * 0x2a << 8;
				}
			}
			if (col != 0 && warn_flg != 0) {
				// With a nonzero screen_ofx, the bands start at -screen_ofx and span screen_width;
				// otherwise they cover 0 to 960.
				if (this.screen_ofx != 0) {
					grad_x = -this.screen_ofx;
					grad_w = this.screen_width;
				}
				// The bands are 0x28 (40) pixels wide and 640 tall, at each edge. Alpha is 80
				// percent of a blink value that changes every 4 ticks; a value of 70 gives 56. The
				// two alpha arguments are swapped between the left and right bands.
				fillRectGradationRGB(grad_x,0,0x28,640,col,col,80 * blink_tbl[app.sysTim / 4 % 6] / 100,0,1);
				fillRectGradationRGB(grad_x + grad_w - 0x28,0,0x28,640,col,col,0,80 * blink_tbl[app.sysTim / 4 % 6] / 100,1);
			}
		}
	}
	//============================================================================
	//画面パラメータ取り出し
	//============================================================================
	private void gctrl_v2_scr_push(GameLib app,int idx) {
		// Copies view idx's stored values into the live scroll fields: scr_now comes from v2_scr,
		// and scr_x/scr_y come from the previous position kept in v2_old_scr.
		app.add_scr_x = app.v2_add_scr_x[idx];
		app.add_scr_y = app.v2_add_scr_y[idx];
		app.scr_x = app.scr_y = -1;
		app.scr_now_x = app.v2_scr_x[idx];//スクロール位置コピー
		app.scr_now_y = app.v2_scr_y[idx];//スクロール位置
		app.scr_x = app.v2_old_scr_x[idx];//前回のスクロール位置コピー
		app.scr_y = app.v2_old_scr_y[idx];//前回のスクロール位置
		app.scr_min_x = app.v2_scr_min_x[idx];//スクロールできる最小位置コピー
		app.scr_min_y = app.v2_scr_min_y[idx];//スクロールできる最小位置
		app.scr_max_x = app.v2_scr_max_x[idx];//スクロールできる最大位置コピー
		app.scr_max_y = app.v2_scr_max_y[idx];//スクロールできる最大
		app.scr_put_size_x = app.v2_scr_put_size_x[idx];//スクロール時のキャラ位置基準サイズコピー
		app.scr_put_size_y = app.v2_scr_put_size_y[idx];//スクロール時のキャラ位置基準サイズコピー
		app.scr_put_dot_size_x = app.v2_scr_put_dot_size_x[idx];//スクロール時のキャラ位置基準ドットサイズコピー
		app.scr_put_dot_size_y = app.v2_scr_put_dot_size_y[idx];//スクロール時のキャラ位置基準ドットサイズコピー
		app.scr_ofs_x = app.v2_scr_ofs_x[idx];//スクロール開始座標コピー
		app.scr_ofs_y = app.v2_scr_ofs_y[idx];//スクロール開始座標コピー
	}
	//============================================================================
	//画面パラメータ退避
	//============================================================================
	private void gctrl_v2_scr_pop(GameLib app,int idx) {
		// Writes the live scroll fields back into view idx, so the next push of this view carries
		// on from here. scr_now_x/y is also copied into v2_scr_now.
		app.v2_old_scr_x[idx] = app.scr_x;
		app.v2_old_scr_y[idx] = app.scr_y;
		app.v2_scr_x[idx] = app.scr_now_x;//スクロール位置
		app.v2_scr_y[idx] = app.scr_now_y;//スクロール位置
		app.v2_add_scr_x[idx] = app.add_scr_x;
		app.v2_add_scr_y[idx] = app.add_scr_y;
		app.v2_scr_now_x[idx] = app.scr_now_x;//スクロール位置コピー
		app.v2_scr_now_y[idx] = app.scr_now_y;//スクロール位置
		app.v2_scr_min_x[idx] = app.scr_min_x;//スクロールできる最小位置
		app.v2_scr_min_y[idx] = app.scr_min_y;//スクロールできる最小位置
		app.v2_scr_max_x[idx] = app.scr_max_x;//スクロールできる最大位置
		app.v2_scr_max_y[idx] = app.scr_max_y;//スクロールできる最大
		app.v2_scr_put_size_x[idx] = app.scr_put_size_x;//スクロール時のキャラ位置基準サイズ
		app.v2_scr_put_size_y[idx] = app.scr_put_size_y;//スクロール時のキャラ位置基準サイズ
		app.v2_scr_put_dot_size_x[idx] = app.scr_put_dot_size_x;//スクロール時のキャラ位置基準ドットサイズ
		app.v2_scr_put_dot_size_y[idx] = app.scr_put_dot_size_y;//スクロール時のキャラ位置基準ドットサイズ
		app.v2_scr_ofs_x[idx] = app.scr_ofs_x;//スクロール開始座標
		app.v2_scr_ofs_y[idx] = app.scr_ofs_y;//スクロール開始座標
	}
	//============================================================================
	//スクロール停止位置設定
	//============================================================================
	private void gctrl_v2_scr_stop_set(GameLib app,int idx,int min_x,int min_y,int max_x,int max_y) {
		// Only the stored limits of view idx change; the live scr_min/scr_max fields pick them up
		// on the next push of that view.
		app.v2_scr_min_x[idx] = min_x;//スクロールできる最小位置
		app.v2_scr_min_y[idx] = min_y;//スクロールできる最小位置
		app.v2_scr_max_x[idx] = max_x;//スクロールできる最大位置
		app.v2_scr_max_y[idx] = max_y;//スクロールできる最大位置
	}
	//============================================================================
	//画面数値設定処理
	//============================================================================
	private void gctrl_v2_scr_data_set(GameLib app,int idx,int chr,int ofs_x,int ofs_y,int put_x,int put_y,int put_dot_x,int put_dot_y) {
		// Layout values (the followed character, put sizes and offsets) are written only when
		// map_continue_flg is set or bit 2048 of scr_hensu[1394] is clear. The scroll position
		// below is always moved to the character.
		if (app.map_continue_flg != 0 || (app.scr_hensu[1394] & 2048) == 0) {
			app.scr_hensu[291 + idx] = (short)chr;
			app.v2_scr_put_size_x[idx] = put_x;//スクロール時のキャラ位置基準サイズ
			app.v2_scr_put_size_y[idx] = put_y;//スクロール時のキャラ位置基準サイズ
			app.v2_scr_put_dot_size_x[idx] = put_dot_x;//スクロール時のキャラ位置基準ドットサイズ
			app.v2_scr_put_dot_size_y[idx] = put_dot_y;//スクロール時のキャラ位置基準ドットサイズ
			app.v2_scr_ofs_x[idx] = ofs_x;//スクロール開始座標
			app.v2_scr_ofs_y[idx] = ofs_y;//スクロール開始座標
		}
		app.v2_scr_x[idx] = app.gchr_x[chr];
		app.v2_scr_y[idx] = app.gchr_y[chr];
	}
	//============================================================================
	//キャラを表示している画面のインデックスを取得
	//============================================================================	
	private int gctrl_v2_chr_view_idx_get(GameLib app,int chr) {
		// Returns 1 only when chr is view 1's character and not view 0's. It returns 0 otherwise,
		// even when chr is in neither view, and never checks whether the screen is split.
		if (app.scr_hensu[292] == chr) {
			if (app.scr_hensu[291] != chr) {
				return 1;
			}
		}
		return 0;
	}
	//============================================================================
	//キャラがある画面を取得
	//============================================================================	
	private int gctrl_v2_chr_view_idx_area_get(GameLib app,int chr) {
		// Returns the first view whose area overlaps the character's box, allowing a 60-pixel
		// margin above and to the left only, or -1 when none does. For example, with v2_scr_x 300,
		// a character at x 250 with width 20 matches, because 270 > 240.
		int i;
		int x = app.gchr_x[chr];
		int y = app.gchr_y[chr];
		int sx = app.gchr_atr_size_x[chr];
		int sy = app.gchr_atr_size_y[chr];
		for (i = 0;i <= app.scr_hensu[290] ;i ++) {
			if (x + sx > app.v2_scr_x[i] - 60 && x < app.v2_scr_x[i] + app.v2_scr_put_dot_size_x[i] && y + sy > app.v2_scr_y[i] - 60 && y < app.v2_scr_y[i] + app.v2_scr_put_dot_size_y[i]) {
				return i;
			}
		}
		return -1;
	}

	//============================================================================
	//キャラクタビュー位置変更
	//============================================================================
	private void gctrl_char_view_change(GameLib app,int num) {
		// Both branches work out the view's scroll base and stop limits from the character's
		// position. next_sroll_init is raised by 5 whether or not any view was updated.
		gctrl_map_stop_set(app,app.gchr_x[num],app.gchr_y[num]);
		// With one view, view 0 is always given to num. When split, only a view already following
		// num is updated (the first match), and if no view follows num, nothing changes.
		if (app.scr_hensu[290] == 0) {
			gctrl_scroll_base_pos_get(app,app.gchr_x[num],app.gchr_y[num]);//スクロール位置取り出し
			app.v2_scr_x[0] = app.scr_now_x;
			app.v2_scr_y[0] = app.scr_now_y;
			app.scr_hensu[291] = (short)num;
			gctrl_v2_scr_stop_set(app,0,app.scr_min_x,app.scr_min_y,app.scr_max_x,app.scr_max_y);
		}
		else {
			for (int i = 0;i < 2 ;i ++) {
				if (app.scr_hensu[291 + i] == num) {
					gctrl_scroll_base_pos_get(app,app.gchr_x[num],app.gchr_y[num]);//スクロール位置取り出し
					app.v2_scr_x[i] = app.scr_now_x;
					app.v2_scr_y[i] = app.scr_now_y;
					gctrl_v2_scr_stop_set(app,i,app.scr_min_x,app.scr_min_y,app.scr_max_x,app.scr_max_y);
					break;
				}
			}
		}
		app.next_sroll_init += 5;
	}

	//============================================================================
	//キャラを表示している画面のインデックスを取得(無ければ-1)
	//============================================================================	
	private int gctrl_v2_chr_view_chk(GameLib app,int chr) {
		// View 0 is checked first, and view 1 only when scr_hensu[290] is exactly 1. -1 means chr
		// is not followed by any view.
		if (app.scr_hensu[291] == chr) {
			return 0;
		}
		if (app.scr_hensu[290] == 1) {
			if (app.scr_hensu[292] == chr) {
				return 1;
			}
		}
		return -1;
	}
	//============================================================================
	//再開時のキャラ再作成前初期化
	//============================================================================
	private void gctrl_gchr_init(GameLib app) {
		app.move_masu_flg = 0;
		app.chr_disp_off_x = app.chr_disp_off_y = 0;
		app.omori_wit_old = app.omori_wit = -1;
		app.not_worp_dialog_flg = 0;
		int i;
		for (i = 0;i < 8 ;i ++) {
			app.itemDspCnt[i] = 0;
		}
		// Only one bullet slot exists, the same single slot tama_make searches.
		for (i = 0;i < 1 ;i ++) {
			app.tama_flg[i] = 0;
		}
		ply_efe_draw_clr(app);
		app.movKey = app.magTrg = app.play_lock_cnt = app.lif_idx_max = app.sikake_idx_max = 0;
		app.mst_idx_sta = 0;
		app.mst_idx_max = -1;
		app.brk_idx_sta = 0;
		app.brk_idx_max = -1;
		app.flo_idx_max = 0;
		app.flo_ply_sub_flg = 0;
		app.scr_flg[0x0f] = 0;
		app.iniMesFlg = 0;
		app.selSys = app.selMnu = app.selItm = app.selEqu = 0;//コマンド選択カーソル
		shared_data.mnuFlg = 0;
		app.plyDth = 0;
		app.magSelFlg = 0;
		app.squ_hit_cnt = 0;
		app.brkChrIdx = -1;
		app.item_chk_cnt = 1;
		for (i = 0;i < 2 ;i ++) {
			app.ply_rep_pos_flg[i] = 0;
		}
		// Clears both flag words for all 115 character entries.
		for (i = 0;i < 115 ;i ++) {//キャラクターフラグ初期化
			app.gchr_flg[i] = 0;
			app.gchr_flg2[i] = 0;
		}
		app.draw_chr_zoom = 100;
		// Rounds screen_height up to a multiple of 60; a height of 640 becomes 660.
		app.draw_chr_line = (short)((screen_height + 59) / 60 * 60);
		app.draw_fall_line = 0;
		app.draw_chr_line_fall[0] = app.draw_chr_line_fall[1] = (short)((screen_height + 59) / 60 * 60);
		app.draw_chr_zoom_fall[0] = app.draw_chr_zoom_fall[1] = 100;
		app.draw_chr_zoom_idx = app.draw_chr_zoom_idx_sub = -1;
		app.draw_fall_line_fall[0] = app.draw_fall_line_fall[1] = 0;
		app.pshChr = app.pshCnt = -1;
		app.eveChrCnt = 0;
		app.tboxIdx = -1;
		app.mov_vec = app.mov_joy_old = 0;
		move_chr_init(app);
		// Takes back the saved walk-end flag and clears the saved copy, so it is applied only
		// once.
		app.player_walk_end_flg = app.player_walk_end_flg_bk;
		app.player_walk_end_flg_bk = 0;
		for (int x = 0;x < app.map_size_x ;x ++) {
			for (int y = 0;y < app.map_size_y ;y ++) {
				// -1 ^ 8192 is every bit except 8192, so this clears only that bit in each map
				// cell.
				app.map_data[x][y] &= -1 ^ 8192;
			}
		}
		app.next_sroll_init = 2;//スクロール問答無用で更新
		// scr_x/scr_y hold the previous scroll position; -9999 makes sure it differs from any real
		// position.
		app.scr_x = app.scr_y = -9999;//スクロール前位置初期化
		
		app.add_scr_x = app.add_scr_y = 0;
		app.ply_sub_jmp_flg_wait = 0;
		app.ply_sub_num = app.ply_sub_jmp_flg = app.ply_sub_mov_flg = app.ply_sub_jmp_vec = app.ply_chg_flg = app.ply_ent_flg = app.ply_srp_flg = app.ply_sub_srp_flg = app.ply_buf_chk = 0;
		app.ply_act_flg = app.ply_act_num = 
		app.old_ply_act_num = -1;
		app.ply_efe_dis = 0;
		app.chr_eve_num = app.chr_eve_num_sub = -1;
		app.ply_jmp_cnt = 0;
		app.ply_hit_mst = 0;
		app.ply_srp_cnt = app.ply_sub_srp_cnt = app.ply_wit_cnt = 0;
		app.chr_eve_fal_siz = 0;
		// While ply_efe_num is 5, the current player effect and its counter, direction and level
		// are kept through the reset.
		if (app.ply_efe_num != 5) {
			app.ply_efe_num = app.ply_efe_cnt = -1;
			app.ply_efe_vec = app.ply_efe_level = 0;
		}
		app.mag_atk_cnt = 0;
		app.not_mag_cnt = 0;
		app.worp_chr_idx = -1;//船/馬
		app.ship_chr_idx = -1;//直前に使った船
		app.ship_ori_idx = -1;//直前に使った船
		app.bomb_chr_idx = -1;
		app.bom_act_pha = 0;
		//動く床検索開始位置取得
		app.flo_start_idx = get_map_item_num2(app,app.scr_hensu[299],app.scr_hensu[300],0);
		app.lif_thw_flg = 0;
		app.mst_eve_cnt = app.mst_eve_suc = 0;
		for (i = 0;i < 20 ;i ++) {
			app.mst_eve_pat[i] = 0;
		}
		for (i = 0;i < 10 ;i ++) {
			app.brk_hit_atr[i] = app.brk_hit_cnt[i] = 0;
		}
		for (i = 0;i < 100 ;i ++) {
			app.worp_flg[i] = 0;
		}
		app.scr_hensu[84] = -1;
		app.bk_talk_id = -1;//再開時イベント
		app.now_hit_worp_idx = -1;
		app.now_hit_chr_num = -1;
		app.worpMukiSub = -1;
		app.worpPosXSub = app.worpPosYSub = -1;
		app.worpPosAddX = app.worpPosAddY = 0;
		ply_npc_init(app);
		app.worp_name_bk = -1;
		app.worp_bit_bk = -1;
		ply_next_pos_init(app);
		// A character talk still in progress has its talk flag set to -1, and the talk id is
		// cleared.
		if (app.gchr_talk_id != -1) {
			app.gchr_talk_flg[app.gchr_talk_id] = -1;
			app.gchr_talk_id = -1;
		}
	}
	//============================================================================
	//冒険再開時のゲームコントロール処理
	//============================================================================
	private void gctrl_game_init(GameLib app) {
		// Resets the few fields that must start fresh each time an adventure resumes, including
		// chr_make_pos_typ, so characters are placed from their own coordinates.
		app.mst_lok_fall = 0;
		app.map_png_num = -1;
		app.worpMuki2 = 3;
		app.local_map_jmp = 0;
		app.chr_make_pos_typ = 0;
	}
	//============================================================================
	//キャラ座標設定 
	//============================================================================
	private void gctrl_play_make(GameLib app, int num) {
		int x = app.gchr_x[num];
		int y = app.gchr_y[num];
		// chr_make_pos_typ 1, set by worp_char_make_set, places the character at the warp
		// destination. It is cleared right away, so it affects only one call.
		if (app.chr_make_pos_typ == 1) {
			x = app.worpPosX;
			y = app.worpPosY;
		}
		app.chr_make_pos_typ = 0;
		// Coordinates are truncated to multiples of 15: 137 becomes 135. Integer division rounds
		// toward zero, so -7 becomes 0.
		x = x / 15 * 15;
		y = y / 15 * 15;
		app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = app.gchr_make_x[num] = (short)x;
		app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = app.gchr_make_y[num] = (short)y;
		if (num == app.plyIdx) {
			app.ply_sub_num = 114;
		}
		// Player movement runs on positions scaled by 65536, so they are seeded from the snapped
		// position and facing.
		app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
		app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
		app.ply_fmov_muki[num] = app.gchr_muki[num];
		// Packs the low 6 bits of scr_hensu[299], shifted left by 2, with scr_hensu[300]: 5 and 3
		// give 23.
		int tmp = (app.scr_hensu[299] & 63) << 2 | app.scr_hensu[300];
		// The three saved values sit two entries apart, so only num 0 and 1 have separate slots.
		app.scr_hensu[1424 + num] = (short)tmp;
		app.scr_hensu[1426 + num] = app.gchr_x[num];
		app.scr_hensu[1428 + num] = app.gchr_y[num];
	}
	//============================================================================
	//キャラ座標設定２ 
	//============================================================================
	private void gctrl_play_pos_set(GameLib app, int num) {
		// Only indices 0 and 1 have scaled movement positions; other characters are left
		// unchanged.
		bool ply_flg = num < 2;
		if (ply_flg) {
			app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
			app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
			gchr_hig_get(app, num, app.gchr_x[num], app.gchr_y[num]);
		}
	}
	//============================================================================
	//キャラ向き設定 
	//============================================================================
	private void gctrl_play_muki_set(GameLib app, int num) {
		bool ply_flg = num < 2;
		if (ply_flg) {
			app.ply_fmov_muki[num] = app.gchr_muki[num];
		}
	}
	//============================================================================
	//ワープ先座標でキャラを配置する設定 
	//============================================================================
	private void worp_char_make_set(GameLib app) {
		app.chr_make_pos_typ = 1;
	}
	//============================================================================
	//方向によって１サイズ移動して返す 
	//============================================================================
	private short muki_pos_get2(GameLib app, int cod, short pos, sbyte muki, int size) {
		// When muki's low bit equals cod, muki moves along this axis. Facings 0 and 3 add size, 1
		// and 2 subtract it, since (muki + 1) & 2 is 0 only for 0 and 3. For diagonal facings (bit
		// 4 set) on the other axis, bit 2 picks the sign; muki 5 with cod 0 adds nothing from the
		// first branch and subtracts size from the second.
		if ((muki & 1) == cod) {
			int dir = muki + 1 & 2;
			if (dir == 0) {
				pos += (short)size;
			}
			else {
				pos -= (short)size;
			}
		}
		else {
			bool diag = (muki & 4) != 0;
			if (diag) {
				int dir2 = muki & 2;
				if (dir2 == 0) {
					pos -= (short)size;
				}
				else {
					pos += (short)size;
				}
			}
		}
		return pos;
	}
	//============================================================================
	//２点間の縦横距離の和を取得 
	//============================================================================
	private int sub_dis_get2(GameLib app, int x1, int y1, int x2, int y2) {
		// Returns |x1 - x2| + |y1 - y2|: points (1,5) and (4,1) give 3 + 4 = 7.
		int dis_x = x1 - x2;
		bool neg_x = dis_x < 0;
		if (neg_x) {
			dis_x *= -1;
		}
		int dis_y = y2 - y1;
		bool neg_y = dis_y < 0;
		if (neg_y) {
			dis_y *= -1;
		}
		return dis_x + dis_y;
	}

	//============================================================================
	//キャラ移動速度設定
	//============================================================================
	private void chr_spd_set(GameLib app, int num, short deg, int spd) {
		// Speed is split into x and y with fixed-point cos and sin. y is negated, so angles from 0
		// to 180 move up the screen, and the short cast cuts the y value to 16 bits.
		app.gchr_spd_x[num] = (int)(mulFX(app,spd,cos_get(deg)));
		app.gchr_spd_y[num] = (int)((short)(mulFX(app,spd,sin_get(deg)) * -1));
	}
	//============================================================================
	//弾の移動速度設定
	//============================================================================
	private void tama_spd_set(GameLib app, int num, short deg, int sped) {
		app.tama_spd_x[num] = (int)(mulFX(app,sped,cos_get(deg)));
		app.tama_spd_y[num] = (int)((short)(mulFX(app,sped,sin_get(deg)) * -1));
	}
	//============================================================================
	//弾生成処理
	//============================================================================
	private int tama_make(GameLib app) {
		// The search covers one slot only, so -1 comes back whenever a bullet is still active. The
		// values below are the defaults that every spawn function starts from.
		int num = -1;
		//弾セット可能な空きがあるかチェック
		for (int i = 0; i < 1; i++) {
			if (app.tama_flg[i] == 0) {
				num = i;
				break;
			}
		}
		//空きがあれば初期化
		if (num != -1) {
			app.tama_near_search_cnt[num] = 0;
			app.tama_near_search_deg[num] = -1;
			app.tama_lv[num] = 0;
			// Setting tama_flg to 1 marks the slot as in use; the spawn functions then OR their
			// own bits into it.
			app.tama_flg[num] = 1;
			app.tama_next[num] = 0;
			app.tama_tim[num] = 0;
			app.tama_sch[num] = -1;
			app.tama_ofs_chr[num] = -1;
			app.tama_img[num] = 59;
			app.tama_zan_pat[num] = -1;
			app.tama_zan_pat2[num] = -1;
			app.tama_zof_x[num] = 0;
			app.tama_zof_y[num] = 0;
			app.tama_deg_add[num] = 0;
			app.tama_blink[num] = 0;
			app.tama_height[num] = 0;
			app.tama_map_not_hit_cnt[num] = 1;
			app.tama_efe[num] = 99;
			app.tama_img_pat_base[num] = 0;
			app.tama_wait[num] = 0;
			app.tama_life_cnt[num] = 0;
			app.tama_make_chr[num] = 0;
			app.tama_alpha[num] = 100;
			app.tama_zoom[num] = 100;
			app.tama_search_wait[num] = 0;
			app.tama_search_dis[num] = 0;
			app.tama_data[num] = 0;
		}
		return num;
	}
	//============================================================================
	//弾管理生成初期化
	//============================================================================
	private int move_tama_make(GameLib app,short posX,short posY,short sizX,short sizY,short str,int sped,sbyte hei,int flg) {
		// Spawns with a search count of 1 and no search distance.
		return move_tama_make_sub(app,posX,posY,sizX,sizY,str,sped,hei,flg,1,0);
	}
	//============================================================================
	//弾管理生成初期化
	//============================================================================
	private int move_tama_make_sub(GameLib app,short posX,short posY,short sizX,short sizY,short str,int sped,sbyte hei,int flg,int search_cnt,int search_dis) {
		int num = tama_make(app);
		if (num != -1) {
			// Positions are stored times 32. With bit 65536 the given point is used as is;
			// otherwise the bullet is centred in a 60-pixel cell, so posX 120 and sizX 20 give
			// (120 + 20) * 32 = 4480.
			if ((flg & 65536) != 0) {
				app.tama_x[num] = posX * 0x0020;
				app.tama_y[num] = posY * 0x0020;
			}
			else {
				app.tama_x[num] = (posX + (60 - sizX) / 2) * 0x0020;
				app.tama_y[num] = (posY + (60 - sizY) / 2) * 0x0020;
			}
			app.tama_size_x[num] = sizX;
			app.tama_size_y[num] = sizY;
			app.tama_str[num] = str;
			// The direction is worked out after the position because the aimed case in
			// tama_deg_get reads tama_x and tama_y.
			app.tama_deg[num] = tama_deg_get(app,num,flg);
			app.tama_spd[num] = sped;
			tama_spd_set(app,num,app.tama_deg[num],sped);
			app.tama_flg[num] |= flg | 0x0010 | 2;
			app.tama_ani_cnt[num] = 0;
			app.tama_height[num] = hei;
			app.tama_near_search_cnt[num] = (sbyte)search_cnt;
			app.tama_near_search_deg[num] = -1;
			app.tama_search_dis[num] = (short)search_dis;
			// Bit 128 makes a homing bullet with a target: with bit 64 it is the nearest monster,
			// otherwise the player. tama_cnt is 2 and its life is 60.
			if ((flg & 128) != 0) {
				if ((flg & 64) != 0) {
					app.tama_sch[num] = near_mst_get(app,(short)(app.tama_x[num] / 32),(short)(app.tama_y[num] / 32),hei,app.tama_search_dis[num]);
				}
				else {
					app.tama_sch[num] = app.plyIdx;
				}
				app.tama_cnt[num] = 2;
				app.tama_life_cnt[num] = 60;
			}
			else if ((flg & 8192) != 0) {
				app.tama_cnt[num] = 1;
				app.tama_deg_add[num] = 45;
				short deg = (short)(app.tama_deg[num] + app.tama_deg_add[num]);
				if (deg >= 360) {
					deg -= 360;
				}
				else if (deg < 0) {
					deg += 360;
				}
				tama_spd_set(app,num,deg, 512 + sped);
			}
		}
		return num;
	}
	//============================================================================
	//時間配置生成初期化
	//============================================================================
	private int time_tama_make(GameLib app, short posX, short posY, short sizX, short sizY, short str, short tim, int flg) {
		int num = tama_make(app);
		if (num != -1) {
			app.tama_x[num] = posX * 0x0020;
			app.tama_y[num] = posY * 0x0020;
			app.tama_size_x[num] = sizX;
			app.tama_size_y[num] = sizY;
			app.tama_str[num] = str;
			// The bullet does not move and waits for tim. Its height is the low 4 bits of the map
			// height at the 60-pixel cell containing posX and posY.
			app.tama_height[num] = (sbyte)(app.map_dat_height[posX / 60][posY / 60] & 15);
			app.tama_spd[num] = app.tama_spd_x[num] = app.tama_spd_y[num] = 0;
			app.tama_tim[num] = tim;
			app.tama_flg[num] |= flg | 0x0010 | 2 | 0x0020;
			app.tama_near_search_cnt[num] = 1;
			app.tama_near_search_deg[num] = -1;
		}
		return num;
	}
	//============================================================================
	//キャラオフセット型弾生成初期化
	//============================================================================
	private int ofs_tama_make(GameLib app, int oyaIdx, short deg, short han, int hanAdd, sbyte next, short sizX, short sizY, short str, int sped, int flg) {
		int num = tama_make(app);
		if (num != -1) {
			// stat_rate comes from soubi_status_chk on the player. When nonzero it scales both
			// speeds as a percentage, rounded up.
			int stat_rate = soubi_status_chk(app, app.plyIdx, 49152);
			app.tama_ofs_chr[num] = (short)oyaIdx;
			app.tama_deg[num] = deg;
			// Bit 131072 adds a random spread to the velocity angle only; tama_deg has already
			// stored deg. When srnd is non-negative the offset runs from -70 to 69, and the +360 %
			// 360 wraps the result into 0 to 359.
			if ((flg & 131072) != 0) {
				deg = (short)(((int)deg + srnd(app) % 140 - 70 + 360) % 360);
			}
			app.tama_han[num] = han * 0x0020;
			app.tama_han_add[num] = hanAdd;
			int han_spd = app.tama_han[num];
			if (stat_rate != 0) {
				// Rounds up: han 96 at a rate of 110 gives (10560 + 99) / 100 = 106.
				han_spd = (han_spd * stat_rate + 99) / 100;
			}
			tama_spd_set(app, num, deg, han_spd);
			app.tama_next[num] = next;
			app.tama_next_cnt[num] = 0;
			app.tama_next_fre[num] = 0;
			app.tama_next_spd[num] = 0;
			app.tama_size_x[num] = sizX;
			app.tama_size_y[num] = sizY;
			app.tama_str[num] = str;
			app.tama_near_search_cnt[num] = 0;
			app.tama_near_search_deg[num] = -1;
			// Height comes from the parent's height for its current facing (muki & 3).
			app.tama_height[num] = app.gchr_height[oyaIdx][app.gchr_muki[oyaIdx] & 3];
			if (stat_rate != 0) {
				sped = (short)((sped * stat_rate + 99) / 100);
			}
			app.tama_spd[num] = sped;
			// The bullet starts centred on the parent's box and moved one velocity step along.
			app.tama_x[num] = (app.gchr_x[oyaIdx] + (app.gchr_atr_size_x[oyaIdx] - app.tama_size_x[num]) / 2) * 0x0020 + app.tama_spd_x[num];
			app.tama_y[num] = (app.gchr_y[oyaIdx] + (app.gchr_atr_size_y[oyaIdx] - app.tama_size_y[num]) / 2) * 0x0020 + app.tama_spd_y[num];
			if ((flg & 128) != 0) {
				if ((flg & 64) != 0) {
					// The search distance is still the 0 set by tama_make, since this function
					// never sets it.
					app.tama_sch[num] = near_mst_get(app,(short)(app.tama_x[num] / 32),(short)(app.tama_y[num] / 32),app.tama_height[num],app.tama_search_dis[num]);
				}
				else {
					app.tama_sch[num] = app.plyIdx;
				}
				app.tama_cnt[num] = 2;
			}
			// Unlike the other spawns, only flg is ORed in; the 0x10 and 2 bits are not added.
			app.tama_flg[num] |= flg;
		}
		return num;
	}
	//============================================================================
	//弾角度取得
	//============================================================================
	private short tama_deg_get(GameLib app, int num, int flg) {
		short deg;
		// Bit 33554432 uses the facing of eve_mag_chr. Bit 64 uses the player's direction: the
		// sliding key vector when num is under 2 and suberi_key is nonzero, then a diagonal move
		// direction, then plain facing. Otherwise the bullet aims at the player's centre.
		if ((flg & 33554432) != 0) {
			deg = (short)((app.gchr_muki[app.eve_mag_chr] & 3) * 90);
		}
		else if ((flg & 64) != 0) {
			short tmp;
			if (num < 2 && app.suberi_key[num] != 0L) {
				tmp = (short)key_vect_get(app.suberi_key[num]);
				// Vectors 0 to 3 are straight, at 90 degrees each. Vectors 4 to 7 are diagonals at
				// (v - 4) * 90 + 45, so 6 gives 225.
				if ((tmp & 4) != 0) {
					deg = (short)((tmp - 4) * 90 + 45);
				}
				else {
					deg = (short)(tmp * 90);
				}
			}
			else if (app.gchr_move_muki[app.plyIdx] >= 4) {
				tmp = (short)(app.gchr_move_muki[app.plyIdx] - 4);
				deg = (short)(tmp * 90 + 45);
			}
			else {
				deg = (short)((app.gchr_muki[app.plyIdx] & 3) * 90);
			}
		}
		else {
			// The bullet position is divided by 32 to get pixels, then aimed at the centre of the
			// player's box; bit 131072 adds the same ±70 spread as ofs_tama_make.
			deg = sub_deg_get(app,app.tama_x[num] / 32,app.tama_y[num] / 32,app.gchr_x[app.plyIdx] + app.gchr_atr_size_x[app.plyIdx] / 2,app.gchr_y[app.plyIdx] + app.gchr_atr_size_y[app.plyIdx] / 2);
			if ((flg & 131072) != 0) {
				deg = (short)(((int)deg + srnd(app) % 140 - 70 + 360) % 360);
			}
		}
		return deg;
	}

	//============================================================================
	//リセット用キャラ座標初期化 
	//============================================================================
	private void gctrl_gchr_Reset(GameLib app, int num) {
		// Puts the character back at the position it was created at. A stored facing of 127
		// becomes facing 3.
		app.gchr_old_x[num] = app.gchr_object_x[num] = app.gchr_x[num] = app.gchr_make_x[num];
		app.gchr_old_y[num] = app.gchr_object_y[num] = app.gchr_y[num] = app.gchr_make_y[num];
		sbyte tmp = app.gchr_make_muki[num];
		if (tmp == 127) {
			tmp = 3;
		}
		app.gchr_muki[num] = app.gchr_move_muki[num] = tmp;
		// Indices 0 and 1 also have their scaled movement position and facing seeded again.
		if (num < 2) {
			app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
			app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
			app.ply_fmov_muki[num] = app.gchr_muki[num];
		}
	}
	
	//========================================================================
	//キャラ画像を回転無しで表示
	//========================================================================
	private void draw_chr(GameLib app,int idx,int x,int y,int pat,int pri) {
		// Draws at full alpha and 100 percent zoom.
		draw_chr_sub(app,idx,x,y,pat,pri,100,100);
	}
	
	//========================================================================
	//キャラ画像を回転無しで中央基準表示
	//========================================================================
	private void draw_chr_center(GameLib app,int idx,int x,int y,int pat,int pri,int alpha,int zoom) {
		int xSiz = 0;
		int ySiz = 0;
		// chr_ptn holds four entries per pattern, and the low bytes of entries 2 and 3 are half
		// the width and height. An entry of 16 gives a width of 32, moving x left by 16 so the
		// sprite is centred on the point given.
		int pattern = pat * 4;
		xSiz = (chr_ptn[pattern + 2] & 0x00ff) * 2;
		ySiz = (chr_ptn[pattern + 3] & 0x00ff) * 2;
		x -= xSiz / 2;
		y -= ySiz / 2;
		draw_chr_sub_sub(app,idx,x,y,pat,pri,alpha,zoom,zoom,0);
	}

	//============================================================================
	//キャラ画像を回転無しで表示
	//============================================================================
	private void draw_chr_sub(GameLib app,int idx,int x,int y,int pat,int pri,int alpha,int zoom) {
		// Uses the same zoom for both axes and 0 for the last argument.
		draw_chr_sub_sub(app,idx,x,y,pat,pri,alpha,zoom,zoom,0);
	}
}
