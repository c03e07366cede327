using UnityEngine;

// 2D の図形・描画の補助と、起動画面・終了ダイアログなどの画面部品。
public partial class gameSystem
{
	#region shapes

	// 3D 経由の呼び出し（app を渡さない形）は gameLibWork のものを使う
	void drawRectHalf(int x, int y, int z, int w, int h, int color, int ang) { drawRectHalf(gameLibWork, x, y, z, w, h, color, ang); }
	void drawRectPolyAng(int x, int y, int z, int w, int h, int color, int flg, int ang) { drawRectPolyAng(gameLibWork, x, y, z, w, h, color, flg, ang); }
	void drawLineHalf(int x, int y, int x2, int y2, int z, int color) { drawLineHalf(gameLibWork, x, y, x2, y2, z, color); }
	void drawCircleHalf(int rx, int ry, int cen_x, int cen_y, int z, int color, int fast_angle, int angle_max) { drawCircleHalf(gameLibWork, rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max); }
	void fillCircleHalf(int rx, int ry, int cen_x, int cen_y, int z, int color, int fast_angle, int angle_max) { fillCircleHalf(gameLibWork, rx, ry, cen_x, cen_y, z, color, fast_angle, angle_max); }

	// 中心 (x, y)、半径 rx, ry の楕円（現在の色）
	void _fillCircle(int x, int y, int rx, int ry)
	{
		fillCircle(gameLibWork, x, y, rx, ry);
	}

	void _drawCircle(int x, int y, int rx, int ry)
	{
		drawCircle(gameLibWork, x, y, rx, ry);
	}

	/// <summary>
	/// Half-transparent rounded rectangle. alpha_mode picks the flag as the other Half helpers
	/// do: 0 gives 1 (half alpha), 1 gives 2 (additive), anything else 3.
	/// </summary>
	void fillRoundRectHalf(int w, int h, int rw, int rh, int x, int y, int z, int color)
	{
		if (shared_data.alpha_mode == 0) {
			fillRoundRectPoly(gameLibWork, w, h, rw, rh, x, y, z, color, 1);
		} else if (shared_data.alpha_mode == 1) {
			fillRoundRectPoly(gameLibWork, w, h, rw, rh, x, y, z, color, 2);
		} else {
			fillRoundRectPoly(gameLibWork, w, h, rw, rh, x, y, z, color, 3);
		}
	}

	void drawRoundRectHalf(int w, int h, int rw, int rh, int x, int y, int z, int color)
	{
		if (shared_data.alpha_mode == 0) {
			drawRoundRectPoly(w, h, rw, rh, x, y, z, color, 1);
		} else if (shared_data.alpha_mode == 1) {
			drawRoundRectPoly(w, h, rw, rh, x, y, z, color, 2);
		} else {
			drawRoundRectPoly(w, h, rw, rh, x, y, z, color, 3);
		}
	}

	/// <summary>
	/// Outline of a rounded rectangle: the four straight edges between the corners, and a quarter
	/// ellipse at each corner, laid out as fillRoundRectPoly lays out the filled one.
	/// </summary>
	void drawRoundRectPoly(int w, int h, int rw, int rh, int x, int y, int z, int color, int flg)
	{
		if (rw > w) {
			rw = w;
		}
		if (rh > h) {
			rh = h;
		}
		int rxx = rw / 2;
		int ryy = rh / 2;
		drawLinePoly(x + rxx, y, x + w - rxx, y, z, color, flg);
		drawLinePoly(x + rxx, y + h, x + w - rxx, y + h, z, color, flg);
		drawLinePoly(x, y + ryy, x, y + h - ryy, z, color, flg);
		drawLinePoly(x + w, y + ryy, x + w, y + h - ryy, z, color, flg);

		drawCirclePoly(rxx, ryy, x + rxx, y + ryy, z, color, 180, 269, flg);
		drawCirclePoly(rxx, ryy, x + w - rxx, y + ryy, z, color, 270, 359, flg);
		drawCirclePoly(rxx, ryy, x + w - rxx, y + h - ryy, z, color, 0, 89, flg);
		drawCirclePoly(rxx, ryy, x + rxx, y + h - ryy, z, color, 90, 179, flg);
	}

	/// <summary>
	/// Turns the point pos[0], pos[1] by ang degrees about (cx, cy), in place. The sine table is
	/// fixed point (_KEY_DIR_4 is 1.0), as in drawCirclePoly. On the screen (y down) a positive
	/// angle turns clockwise. Example: (10, 0) about (0, 0) by 90 gives (0, 10).
	/// </summary>
	void spr_rotate2(int ang, int cx, int cy, int[] pos)
	{
		long dx = pos[0] - cx;
		long dy = pos[1] - cy;
		long c = cos_get(ang);
		long s = sin_get(ang);
		pos[0] = cx + (int)((dx * c - dy * s) / _KEY_DIR_4);
		pos[1] = cy + (int)((dx * s + dy * c) / _KEY_DIR_4);
	}

	// 度をラジアンに
	double toRadians(double ang)
	{
		return ang * System.Math.PI / 180.0;
	}

	// 2D 描画の原点（set_vert が全頂点に足す）
	void set_draw_ofs(float x, float y)
	{
		draw_ofx = x;
		draw_ofy = y;
	}

	#endregion

	#region numbers

	// 戦闘のダメージ数字（大きい数字・間隔の足しなし）
	void draw_btl_kazu_img(GameLib app, int data, int zketa, int psX, int psY, int col) { draw_btl_kazu_img(app, data, zketa, psX, psY, col, 0, 0); }

	/// <summary>
	/// Draws keta minus signs instead of a number, as draw_kazu_img would lay out keta digits: the
	/// rightmost at psX, moving left.
	/// </summary>
	void minus_draw(GameLib app, int psX, int psY, int keta, int col, int img_no)
	{
		minus_draw_sub(app, psX, psY, keta, col, img_no, 100, 0);
	}

	/// <summary>
	/// The minus pattern is the one draw_kazu_img_sub uses for a sign (11 + col * KEY_DIR_1). With
	/// w_size 0 the size and step come from the digit set img_no; otherwise the pattern is drawn
	/// at scale and moves w_size each time.
	/// </summary>
	void minus_draw_sub(GameLib app, int psX, int psY, int keta, int col, int img_no, int scale, int w_size)
	{
		int[,] ofs = {
			{KEY_DIR_ANA_ALL, 14},
			{KEY_DIR_28, KEY_DIR_0},
			{100, KEY_DIR_16},
		};
		int ptn = 11 + col * KEY_DIR_1;

		for (int i = 0; i < keta; i++) {
			if (w_size == 0) {
				draw_ptn_sub(app, ptn, psX, psY, ofs[img_no, 0], ofs[img_no, 0], 0);
				psX -= ofs[img_no, 1];
			} else {
				draw_ptn_sub(app, ptn, psX, psY, scale, scale, 0);
				psX -= w_size;
			}
		}
	}

	// 履歴（トロフィー）のカウンタ。32 ビットで持つもの（scr_hensu の 2 語）
	static readonly int[] counter32_tbl = { 1003, 1005, 1007, 1010, 1085, 1097, 1099, 1101, 1103 };

	/// <summary>
	/// Adds num to the history counter at scr_hensu[idx]. The 32-bit counters (two words, read
	/// with sint_get) stop at 99999999 and the one-word ones at 9999. 1012 is the best combo, so
	/// it keeps the highest num given rather than a sum.
	/// </summary>
	void Update_Counter(GameLib app, int idx, int num)
	{
		if (idx == 1012) {
			if (app.scr_hensu[idx] < num) {
				app.scr_hensu[idx] = (short)((num > 9999) ? 9999 : num);
			}
			return;
		}
		if (System.Array.IndexOf(counter32_tbl, idx) >= 0) {
			long v = (long)sint_get(app, app.scr_hensu, idx) + num;
			if (v > 99999999) {
				v = 99999999;
			}
			sint_set(app, app.scr_hensu, idx, (int)v);
		} else {
			int v = app.scr_hensu[idx] + num;
			if (v > 9999) {
				v = 9999;
			}
			app.scr_hensu[idx] = (short)v;
		}
	}

	#endregion

	#region screens

	/// <summary>
	/// The start screen: black, with the start image (texture font 7, loaded by image_set_tbl(7))
	/// in the middle.
	/// </summary>
	public void init_start_draw()
	{
		int no = shared_data.sys_tex_font[7];
		__setColor(gameLibWork, 0);
		_fillRect(0, 0, 960, 640);
		if (no >= 0 && tex_tbl[no] != null) {
			SprReq(no, (960 - tex_getWidth(no)) / 2, (640 - tex_getHeight(no)) / 2, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0);
		}
	}

	// 起動画面の画像を解放
	void init_start_end()
	{
		deleteTexture(shared_data.sys_tex_font[7]);
		shared_data.sys_tex_font[7] = -1;
		GSYS.res_unload_req_flg = 1;
	}

	// 画面ごとに読む画像（1-3 番）を解放
	void ctl_img_free(GameLib app)
	{
		image_delete(app, 1);
		image_delete(app, 2);
		image_delete(app, 3);
	}

	/// <summary>
	/// The end dialog, up after the back key (game_end_flg 2). Yes ends the application, No
	/// returns to the game. end_idx is the cursor. A key moves the cursor first when touch input
	/// is off, as in the other yes/no screens.
	/// </summary>
	void draw_end_dialog(GameLib app)
	{
		int v;

		app.end_idx = (byte)icade_key_csr_get(app.end_idx);

		fillRectRGB(-screen_ofx, 200, screen_width, 300, unchecked((int)0xCC000000), -1, 1);
		__setColor(app, 0xffffff);
		setFont(0, KEY_DIR_22);
		if (japan) {
			drawStringCenter("ゲームを終了しますか？", 480, 260);
			draw_ptn_key(app, "はい", 207, 395, KEY_DIR_0, 0, app.end_idx);
			draw_ptn_key(app, "いいえ", 527, 395, KEY_DIR_1, 1, app.end_idx);
		} else {
			drawStringCenter("Quit the game?", 480, 260);
			draw_ptn_key(app, "Yes", 207, 395, KEY_DIR_0, 0, app.end_idx);
			draw_ptn_key(app, "No", 527, 395, KEY_DIR_1, 1, app.end_idx);
		}
		setFont(0, KEY_DIR_12);

		if ((shared_data.joyTrg & (_KEY_DIR_0 | _KEY_DIR_1)) != 0) {
			v = 0;
			if ((shared_data.joyTrg & _KEY_DIR_0) != 0) {
				if (app.end_idx != 0) {
					app.end_idx = 0;
					v = 1;
				}
			} else if (app.end_idx != 1) {
				app.end_idx = 1;
				v = 1;
			}
			shared_data._selNum = app.end_idx;
			if (touch_mode != 0 && v == 1) {
				v = 0;
			}
			if (v == 0) {
				snd_req_sub(app, KEY_DIR_4, 1);
				if (app.end_idx == 0) {
					Application.Quit();
				} else {
					app.game_end_flg = 0;
				}
				app.end_idx = 0;
				icade_key_csr_init();
			}
		}
	}

	/// <summary>
	/// A field character lifted off the ground (gchr_z) gets its shadow (pattern 222 at 70 %
	/// alpha, as draw_chr puts it) centred on the ground at its map position x, y. Returns 1 when the
	/// shadow was drawn, so the character is drawn too; monsters that show no shadow give 0.
	/// </summary>
	int gchr_shadow_disp(GameLib app, int num, int x, int y)
	{
		if (app.gchr_z[num] == 0 || monster_shadow_disp_chk(app, num) == 0) {
			return 0;
		}
		int dx = x - (int)app.scr_x + app.scr_ofs_x;
		int dy = y - (int)app.scr_y + app.scr_ofs_y;
		draw_ptn_sub2(app, 222, dx - get_ptn_width(app, 222) / 2, dy + KEY_DIR_20, 100, 100, 0, 70, 100, 0, 0, 0, 0, 0, 0);
		return 1;
	}

	#endregion
}
