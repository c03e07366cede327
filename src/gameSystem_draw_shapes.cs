/*
 * Holds gameSystem's low-level drawing helpers, a few game rules and the canvas start-up routine.
 * Most shape routines come in pairs: a *Half wrapper maps shared_data.alpha_mode to a flg value
 * and hands off to a *Poly routine, which breaks the shape into lines or triangles. Colors are
 * packed integers whose red, green and blue bytes sit at shifts KEY_DIR_4, 8 and 0. Text helpers
 * share state through __setColor, which records shared_data.now_col so that outline and shadow
 * passes can put the caller's color back. alphaKCanvas resets the fields these helpers read, such
 * as app.fonty, app.huti_col and app.draw_tex_scale.
 */
using UnityEngine;

public partial class gameSystem {
	#region methods
	int haichi_kibako_idx(GameLib app){
		int r = -1;
		int i, k, p, t;
		sbyte[] yosou = new sbyte[]{ 
			-1, -1, -1,  0,  0,  1,  1,  2,  3,  4,  5,  5,  5,  5,  5,  5,
			-1, -1, -1, -1,  0,  0,  0,  0,  0,  0,  1,  1,  1,  1,
			 2,  2,  2,  2,  2,  3,  3,  3,  3,  4,  4,  4,  4,  5,  5,  5,
			 0, -1, -1,  2,  4,  5
		};

		// Dividing the player's pixel position by map_cel_size gives the map cell. For example, x
		// 330 with 32-pixel cells is column 10. A negative map_emy_data entry at that cell makes
		// the method return -1.
		p = app.gchr_x[app.plyIdx] / app.map_cel_size;
		t = app.gchr_y[app.plyIdx] / app.map_cel_size;
		k = app.map_emy_data[p][t];
		if (k >= 0) {
			// When scr_flg[KEY_DIR_25] is 1 or 4, the cell's own value is not used as the table
			// index. KEY_DIR_MOVE is used instead, or KEY_DIR_ANA_ALL once column p reaches 154.
			if (app.scr_flg[KEY_DIR_25] == 1 || app.scr_flg[KEY_DIR_25] == 4) {
				k = KEY_DIR_MOVE;
				if (p >= 154) {
					k = KEY_DIR_ANA_ALL;
				}
			}
			sbyte num = yosou[k];

			r = num;
			// On each pass the current value is kept with a 75% chance (srnd(app) % 100 below 75);
			// otherwise it drops by one, for at most num passes. For num 3 the result is 3 with
			// 75% chance, 2 with about 19%, 1 with about 5% and 0 with about 1.6%. A table value
			// of -1 skips the loop and is returned as is.
			for (i = 0; i < num; i++) {
				if (srnd(app) % 100 < 75 || (r == 0)) {
					break;
				}
				r--;
			}
		}
		return r;
	}
	

	/// <summary>
	/// Picks the text by sp_idx from a six-entry table, so sp_idx must be 0 to 5, and logs it
	/// through btl_msg_log_set for the given time.
	/// </summary>
	void btl_msg_set(GameLib app, int sp_idx, int time) {
		string[] str = new string []{
			"","","","","","",
		};
		btl_msg_log_set(app, "", str[sp_idx], time);
	}

	/// <summary>
	/// Returns 0 when the average level of the occupied party slots has reached
	/// map_monster_lv_tbl[area], and 1 otherwise. A negative area always returns 1.
	/// </summary>
	int monster_lv_chk(GameLib app, int area) {
		//エリアにつりあったモンスターをだすためのレベルだし
		int r = 1;
		int i;
		int sum = 0, mcnt = 0;
		if (area >= 0) {
			// The slots are scr_hensu[269] to scr_hensu[274], and a negative slot is skipped. An
			// occupied slot j adds scr_hensu[738 + j] + 1. For example, stored values 4 and 6
			// average to (5 + 7) / 2 = 6, so a threshold of 6 returns 0 and a threshold of 7
			// returns 1. The division truncates.
			for (i = 0; i < 6; i++) {
				if (app.scr_hensu[269 + i] >= 0) {
					sum += app.scr_hensu[738 + app.scr_hensu[269 + i]] + 1;
					mcnt++;
				}
			}
			sum = sum / mcnt;
			if (sum >= map_monster_lv_tbl[area]) {
				r = 0;
			}
		}
		return r;
	}

	int abs(GameLib app, int num) {
		if (num < 0) {
			num *= -1;
		}
		return num;
	}

	/// <summary>
	/// Fixed-point multiply with KEY_DIR_4 fraction bits. The product is formed as a 64-bit long
	/// and then shifted back, so with F = KEY_DIR_4, fixmul(a &lt;&lt; F, b &lt;&lt; F) equals (a *
	/// b) &lt;&lt; F before the cast to int.
	/// </summary>
	int fixmul(GameLib app, long x,long y) {
		return (int)((x * y) >> KEY_DIR_4);
	}

	/// <summary>
	/// Inverse of fixmul. The dividend is shifted up first so the quotient keeps its fraction bits:
	/// fixdiv(a &lt;&lt; F, b &lt;&lt; F) gives (a &lt;&lt; F) / b. A y of zero throws
	/// DivideByZeroException.
	/// </summary>
	int fixdiv(GameLib app, long x,long y) {
		return (int)((x << KEY_DIR_4) / y);
	}

	/// <summary>
	/// Bit 0 of flg chooses _drawStringWidthCenter over _drawStringWidth; no other bit is read.
	/// </summary>
	void j_drawString(GameLib app, string str,int x, int y,int flg) {
		if ((flg & 1) != 0) {
			_drawStringWidthCenter(str, x, y);
		} else {
			_drawStringWidth(str, x, y);
		}
	}

	/// <summary>
	/// Only bit 1 of type is passed on, as the centering flag. Bits 2, 4 and 8 each pick one effect
	/// and are tested in that order, so the lowest set bit wins. Every pass adds app.fonty to y.
	/// </summary>
	void drawString_sub(GameLib app, string str,int x, int y,  int type) {
		int flags =0;
		if ((type & 1) != 0) {
			flags |= 1;
		}
		if ((type & 2) != 0) {
			// Bit 2 draws the text twice, one pixel apart horizontally, in the current color.
			j_drawString(app, str,x, y + app.fonty, flags);
			j_drawString(app, str,x + 1, y + app.fonty, flags);
		} else if ((type & 4) != 0) {
			// Bit 4 draws an outline in app.huti_col. _setColor is called directly, so
			// shared_data.now_col still holds the caller's color for the final pass.
			_setColor(app.huti_col);
			// With japan set, four copies are drawn two pixels left, up, right and down; otherwise
			// only the right and down copies are drawn.
			if (japan) {
				j_drawString(app, str, x - 2, y + app.fonty, flags);
				j_drawString(app, str, x, y + app.fonty - 2, flags);
				j_drawString(app, str, x + 2, y + app.fonty, flags);
				j_drawString(app, str,x, y + app.fonty + 2, flags);
			} else {
				j_drawString(app, str, x + 2, y + app.fonty, flags);
				j_drawString(app, str, x, y + app.fonty + 2, flags);
			}
			// Puts the recorded color back before the main text is drawn over the outline.
			__setColor(app, shared_data.now_col);
			j_drawString(app, str, x, y + app.fonty, flags);
		} else if ((type & 8) != 0) {
			// Bit 8 draws a shadow one pixel down and right in app.shadow_col, then the text in
			// the restored color.
			_setColor(app.shadow_col);
			j_drawString(app, str, x + 1, y + 1 + app.fonty, flags);
			__setColor(app, shared_data.now_col);
			j_drawString(app, str, x, y + app.fonty, flags);
		} else {
			j_drawString(app, str, x, y + app.fonty, flags);
		}
	}

	/// <summary>
	/// Draws tile idx from a sheet with map_cel_line_x tiles per row. An idx at or above
	/// SYS_KEY_BUTTON_ON draws nothing.
	/// </summary>
	void drawImageNum(GameLib app, int idx, int x, int y) {
		if (idx >= SYS_KEY_BUTTON_ON) {
			return;
		}
		// The lookup is row-major. With 16 tiles per row and 32-pixel cells, idx 35 is column 3,
		// row 2, so the source corner is (96, 64).
		int bx = (idx % app.map_cel_line_x) * app.map_cel_size;
		int by = (idx / app.map_cel_line_x) * app.map_cel_size;
		drawAtPointMapBuff_Write(shared_data.map_write_texture,x, y, bx, by, app.map_cel_size, app.map_cel_size, 1);
	}

	void _drawImageNum(GameLib app, int idx, int x, int y) {
		java__drawImageNum(idx, x, y);
	}

	/// <summary>
	/// (x, y) is the center and rx, ry the radii. The call passes the bounding box from (x - rx, y
	/// - ry), 2rx by 2ry, with arc sizes equal to that box.
	/// </summary>
	void fillCircle(GameLib app, int  x, int y, int rx, int ry) {
		fillRoundRect(x - rx, y - ry, rx * 2, ry * 2, rx * 2, ry * 2);
	}

	void drawCircle(GameLib app, int x, int y, int rx,int ry) {
		drawRoundRect(x - rx, y - ry, rx * 2, ry * 2, rx * 2, ry * 2);
	}

	/// <summary>
	/// Fills a gradient from col at the top to col2 toward the bottom, in strips of sy / dankai
	/// rows (at least 1). Each strip gets one color, set by its row offset over sy - 1.
	/// </summary>
	void fillRectGradationY(GameLib app, int x1,int y1,int sx,int sy,int  col,int col2,int dankai) {
		int  ii,step;
		int  r1 = (col >> KEY_DIR_4) & 0xff;
        int  g1 = (col >> 8) & 0xff;
        int  b1 = col & 0xff;

        int  r2 = (col2 >> KEY_DIR_4) & 0xff;
        int  g2 = (col2 >> 8) & 0xff;
        int  b2 = col2 & 0xff;
		ii=y1+sy;
		step = sy/dankai;
		if(step < 1) {step = 1;}

		int  r, g, b;
		// i2 is the strip's row offset. For example, sy 100 and dankai 10 give step 10 and ten
		// strips at offsets 0 to 90; the last strip is 90/99 of the way to col2.
		for(int i2 = 0; y1 <= ii - step; y1 += step) {
			r = r1 + ((r2-r1)*i2 / (sy-1));
			g = g1 + ((g2-g1)*i2 / (sy-1));
			b = b1 + ((b2-b1)*i2 / (sy-1));
			__setColor(app, (r << KEY_DIR_4) + (g << 8) + b);
			_fillRect(x1, y1, sx, step);
			i2 += step;
		}
		return;
	}

	/// <summary>
	/// alpha_mode 0 maps to flg 1, 1 maps to 2, and any other value maps to 3. Every *Half wrapper
	/// below uses the same mapping.
	/// </summary>
	void fillRectHalf(GameLib app, int x,int y,int z,int wh,int ht,int color) {
		if(shared_data.alpha_mode == 0) {
			fillRectPoly(x, y, z, wh, ht, color, 1);
		}else if(shared_data.alpha_mode == 1) {
			fillRectPoly(x, y, z, wh, ht, color,2);
		}else{
			fillRectPoly(x, y, z, wh, ht, color,3);
		}
	}

	void fillRectHalfAng(GameLib app, int x,int y,int z,int wh,int ht,int color,int ang) {
		if(shared_data.alpha_mode == 0) {
			fillRectPolyAng(x, y, z, wh, ht, color, 1,ang);
		}else if(shared_data.alpha_mode == 1) {
			fillRectPolyAng(x, y, z, wh, ht, color, 2,ang);
		}else{
			fillRectPolyAng(x, y, z, wh, ht, color, 3,ang);
		}
	}

	/// <summary>
	/// drawPoly_col takes a color list plus its length, so the single color is wrapped in a
	/// one-element array.
	/// </summary>
	void fillRectPoly(int x,int y,int z,int wh,int ht,int color,int flg) {
		int[] _col = new int[]{color};
		drawPoly_col(x, y, wh, ht, 0, _col, _col.Length, flg);
	}

	void fillTriangleHalf(GameLib app, int  x1,int y1,int x2,int y2,int x3,int y3,int z,int color) {
		if(shared_data.alpha_mode == 0) {
			fillTrianglePoly(x1, y1, x2, y2, x3, y3, z, color, 1);
		}else if(shared_data.alpha_mode == 1) {
			fillTrianglePoly(x1, y1, x2, y2, x3, y3, z, color, 2);
		}else{
			fillTrianglePoly(x1, y1, x2, y2, x3, y3, z, color, 3);
		}
	}

	/// <summary>
	/// Packs the three vertices as six coordinates plus one color for drawTriangle_col. The circle
	/// fans below fill through this method.
	/// </summary>
	void fillTrianglePoly(int x1,int y1,int x2,int y2,int x3,int y3,int z,int color,int flg) {
		int[] col = new int[]{color};
		int[] pos = new int[]{x1, y1, x2, y2, x3, y3};
		drawTriangle_col(pos, pos.Length, 0, col, col.Length, flg);
	}

	void drawTex3D(GameLib app, int img_idx,int x,int y,int z,int alpha_flg,int size) {
		// Looks up the image's texture through app.all_idx before drawing.
		drawTex3D_img(app, app.all_idx[img_idx], img_idx, x, y, z, alpha_flg, size);
	}

	void drawTex3D_img(GameLib app, int tex_idx,int img_idx,int x,int y,int z,int alpha_flg,int size) {
		// Draws the whole pattern: the clip values cx, cy, cw and ch are all passed as zero.
		drawTex3D_img_sub(app, tex_idx, img_idx, x, y, z, alpha_flg, size, 0, 0, 0, 0);
	}

	void drawTex3D_img_sub(GameLib app, int tex_idx,int img_idx,int x
						   ,int y,int z,int alpha_flg,int size
						   ,int cx,int cy,int cw,int ch) {
		// app.all_ptn holds four entries per image: source x, y, width and height, each in the low
		// 16 bits. Image 5 reads entries 20 to 23.
		int idex = img_idx * 4;
		int  cut_wh = app.all_ptn[idex + 2] & 0xffff;
		int  cut_ht = app.all_ptn[idex + 3] & 0xffff;
		int  cut2_wh = (cut_wh * size) / 100;
		int  cut2_ht = (cut_ht * size) / 100;
		// Nothing is drawn for a negative tex_idx or for a texture not yet flagged in
		// texture_load_flg.
		if (tex_idx >= 0 && app.texture_load_flg[tex_idx]) {
			int dx = x;  int dy = y;
			if (app.trans_mode == 1 || app.trans_mode == 3 || app.trans_mode == 5 || app.trans_mode == 7) {
				int temp = cut2_wh;
				cut2_wh = cut2_ht;
				cut2_ht = temp;
			}
			if (x < 0) {
				cut2_wh += x;  x = 0;
			}
			if (y < 0) {
				cut2_ht += y;  y = 0;
			}
			// Passes the pattern's source rectangle and the size percentage to drawTex_base, then
			// calls i3d_flush.
			drawTex_base(app, tex_idx, dx, dy, z, alpha_flg, app.all_ptn[idex + 0] & 0xffff, app.all_ptn[idex + 1] & 0xffff, app.all_ptn[idex + 2] & 0xffff, app.all_ptn[idex + 3] & 0xffff, size);
			i3d_flush(app);
		}
	}

	/// <summary>
	/// Draws a whole texture using its stored size from app._tex_size and the global
	/// app.draw_tex_scale.
	/// </summary>
	void drawTex(GameLib app, int tex_idx,int x,int y,int alpha_flg, int center_flg,int clip_flg) {
		if (tex_idx >= 0 && app.texture_load_flg[tex_idx]) {
			int  cut_wh = app._tex_size[tex_idx][0];
			int  cut_ht = app._tex_size[tex_idx][1];
			// With center_flg set, (x, y) is the texture's middle. A 64 by 32 texture at (100,
			// 100) starts at (68, 84).
			if (center_flg != 0) {
				x -= cut_wh / 2;
				y -= cut_ht / 2;
			}
			drawTex_base(app, tex_idx, x, y, 0, alpha_flg, 0, 0, cut_wh, cut_ht, app.draw_tex_scale);
			// With clip_flg 2 the flush is skipped and left to the caller.
			if (clip_flg != 2) {
				i3d_flush(app);
			}
		}
		
	}

	/// <summary>
	/// cut_tbl supplies source x, y, width and height. Centering uses that width and height, and
	/// the scale is set to 100 rather than draw_tex_scale.
	/// </summary>
	void drawTex_cut(GameLib app, int tex_idx,int x,int y,int alpha_flg, int center_flg,int clip_flg,int[] cut_tbl) {
		if (tex_idx >= 0 && app.texture_load_flg[tex_idx]) {
			if (center_flg != 0) {
				x -= cut_tbl[2] / 2;
				y -= cut_tbl[3] / 2;
			}
			drawTex_base(app, tex_idx, x, y, 0, alpha_flg, cut_tbl[0 + 0], cut_tbl[0 + 1], cut_tbl[0 + 2], cut_tbl[0 + 3], 100);
			i3d_flush(app);
		}
	}

	void drawTex_base(GameLib app, int tex_idx,int x,int y,int z,int alpha_flg,int cut_x,int cut_y,int cut_wh,int cut_ht,int size) {
		return;
	}

	/// <summary>
	/// Draws with ang and hanten both zero go to drawTexPoly; any other draw goes to
	/// drawTexPolyAng. Both paths use the usual alpha_mode-to-flg mapping.
	/// </summary>
	void drawTexHalf(GameLib app, int tex,int x,int y,int z,int w,int h,int tx,int ty,int tw,int th,int ang,int hanten) {
		if(ang == 0 && hanten == 0) {
			if(shared_data.alpha_mode == 0) {
				drawTexPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 1);
			}else if(shared_data.alpha_mode == 1) {
				drawTexPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 2);
			}else{
				drawTexPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 3);
			}
		}else{
			if(shared_data.alpha_mode == 0) {
				drawTexPolyAng(app, tex, x, y, z, w, h, tx, ty, tw, th, 1,ang,hanten);
			}else if(shared_data.alpha_mode == 1) {
				drawTexPolyAng(app, tex, x, y, z, w, h, tx, ty, tw, th, 2,ang,hanten);
			}else{
				drawTexPolyAng(app, tex, x, y, z, w, h, tx, ty, tw, th, 3,ang,hanten);
			}
		}
	}

	void drawTexNorHalf(GameLib app, int tex,int x,int y,int z,int w,int h,int tx,int ty,int tw,int th) {
		if(shared_data.alpha_mode == 0) {
			drawTexNorPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 1);
		}else if(shared_data.alpha_mode == 1) {
			drawTexNorPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 2);
		}else{
			drawTexNorPoly(app, tex, x, y, z, w, h, tx, ty, tw, th, 3);
		}
	}

	void drawTexPoly(GameLib app, int tex,int x,int y,int z,int w,int h,int tx,int ty,int tw,int th,int flg) {
		return;
	}

	void drawTexPolyAng(GameLib app, int tex,int x,int y,int z,int w,int h,int tx,int ty,int tw,int th,int flg,int ang,int hanten) {
		return;
	}

	void drawTexNorPoly(GameLib app, int tex,int x,int y,int z,int w,int h,int tx,int ty,int tw,int th,int flg) {
		return;
	}

	/// <summary>
	/// Draws a rectangle outline. ang 0 takes the axis-aligned path; any other angle takes the
	/// rotated one.
	/// </summary>
	void drawRectHalf(GameLib app, int x,int y,int z,int w,int h,int color,int ang) {
		if(ang == 0) {
			if(shared_data.alpha_mode == 0) {
				drawRectPoly(app, x, y, z, w, h, color, 1);
			}else if(shared_data.alpha_mode == 1) {
				drawRectPoly(app, x, y, z, w, h, color, 2);
			}else{
				drawRectPoly(app, x, y, z, w, h, color, 3);
			}
		}else{
			if(shared_data.alpha_mode == 0) {
				drawRectPolyAng(app, x, y, z, w, h, color,1,ang);
			}else if(shared_data.alpha_mode == 1) {
				drawRectPolyAng(app, x, y, z, w, h, color,2,ang);
			}else{
				drawRectPolyAng(app, x, y, z, w, h, color,3,ang);
			}
		}
	}

	/// <summary>
	/// Draws four edges from (x, y) through (x + w, y), (x + w, y + h) and (x, y + h) back to the
	/// start, so the box extends downward from y.
	/// </summary>
	void drawRectPoly(GameLib app, int x,int y,int z,int w,int h,int color,int flg) {
		drawLinePoly(x, y, x+w, y, z, color, flg);
		drawLinePoly(x+w, y, x+w, y+h, z, color, flg);
		drawLinePoly(x+w, y+h, x, y+h, z, color, flg);
		drawLinePoly(x, y+h, x, y, z, color, flg);
	}

	void drawRectPolyAng(GameLib app, int x,int y,int z,int w,int h,int color,int flg,int ang) {
		// Unlike drawRectPoly, these corners extend upward to y - h. Rotation is about the center
		// (x + w/2, y - h/2).
		int[] pos = new int[]{x,y,x+w,y,x+w,y-h,x,y-h};

		if(ang != 0) {
			// The angle is negated and brought into the range 0 to 359. For example, 30 becomes
			// 330 and -400 becomes 40.
			ang = -ang;
			while(ang >= 360) {
				ang -= 360;
			}
			while(ang < 0) {
				ang += 360;
			}
			// spr_rotate2 works in place on app.e_pos, so each corner is copied in, rotated and
			// copied back. Afterwards e_pos holds the last corner.
			app.e_pos[0] = pos[0];  app.e_pos[1] = pos[1];
			spr_rotate2(ang,x + (w >> 1),y - (h >> 1),app.e_pos);
			pos[0] = app.e_pos[0];  pos[1] = app.e_pos[1];

			app.e_pos[0] = pos[0+2];  app.e_pos[1] = pos[0+3];
			spr_rotate2(ang,x + (w >> 1),y - (h >> 1),app.e_pos);
			pos[0+2] = app.e_pos[0];  pos[0+3] = app.e_pos[1];

			app.e_pos[0] = pos[0+4];  app.e_pos[1] = pos[0+5];
			spr_rotate2(ang,x + (w >> 1),y - (h >> 1),app.e_pos);
			pos[0+4] = app.e_pos[0];  pos[0+5] = app.e_pos[1];

			app.e_pos[0] = pos[0+6];  app.e_pos[1] = pos[0+7];
			spr_rotate2(ang,x + (w >> 1),y - (h >> 1),app.e_pos);
			pos[0+6] = app.e_pos[0];  pos[0+7] = app.e_pos[1];
		}

		drawLinePoly(pos[0+0],pos[0+1],pos[0+2],pos[0+3],z, color, flg);
		drawLinePoly(pos[0+2],pos[0+3],pos[0+4],pos[0+5],z, color, flg);
		drawLinePoly(pos[0+4],pos[0+5],pos[0+6],pos[0+7],z, color, flg);
		drawLinePoly(pos[0+6],pos[0+7],pos[0+0],pos[0+1],z, color, flg);
	}

	void drawLineHalf(GameLib app, int x,int y,int x2,int y2,int z,int color) {
		if(shared_data.alpha_mode == 0) {
			drawLinePoly(x, y, x2, y2, z, color, 1);
		}else if(shared_data.alpha_mode == 1) {
			drawLinePoly(x, y, x2, y2, z, color, 2);
		}else{
			drawLinePoly(x, y, x2, y2, z, color, 3);
		}
	}

	/// <summary>
	/// Unpacks the color into red, green and blue bytes for setColor, with 0 as the fourth
	/// argument, then draws one line.
	/// </summary>
	void drawLinePoly(int sx,int sy,int ex,int ey,int z,int color, int flg) {
		setColor((color >> KEY_DIR_4) & 0xff,(color >> 8) & 0xff,
				 color & 0xff,0);
		_drawLine(sx, sy, ex, ey);
	}

	void drawCircleHalf(GameLib app, int rx,int ry,int cen_x,int cen_y,int z,int color,int fast_angle,int angle_max) {
		if(shared_data.alpha_mode == 0) {
			drawCirclePoly(rx,ry, cen_x, cen_y, z, color, fast_angle, angle_max, 1);
		}else if(shared_data.alpha_mode == 1) {
			drawCirclePoly(rx,ry, cen_x, cen_y, z, color, fast_angle, angle_max, 2);
		}else{
			drawCirclePoly(rx,ry, cen_x, cen_y, z, color, fast_angle, angle_max, 3);
		}
	}

	void drawCirclePoly(int rx,int ry,int cen_x,int cen_y,int z,int color,int fast_angle,int angle_max,int flg) {
		// Draws the arc as chords KEY_DIR_6 degrees wide, starting from fast_angle. A chord starts
		// at every i up to angle_max and ends at i + KEY_DIR_6, so the last chord can pass
		// angle_max.
		for(int i = fast_angle; i <= angle_max;i+= KEY_DIR_6){
			int j = i + KEY_DIR_6;
			// Each cos_get or sin_get result is multiplied by the radius and then divided by
			// _KEY_DIR_4 to give the point's offset from the center.
			int a = (int)((cos_get(i) * rx) / _KEY_DIR_4);
			int b = (int)((sin_get(i) * ry) / _KEY_DIR_4);
			int c = (int)((cos_get(j) * rx) / _KEY_DIR_4);
			int d = (int)((sin_get(j) * ry) / _KEY_DIR_4);
			drawLinePoly(a + cen_x, b + cen_y, c + cen_x, d + cen_y, z, color, flg);
		}
	}

	void fillCircleHalf(GameLib app, int  x2,int y2,int cen_x,int cen_y,int z,int color ,int fast_angle,int angle_max) {
		if(shared_data.alpha_mode == 0) {
			fillCirclePoly(x2, y2, cen_x, cen_y, z, color, fast_angle, angle_max, 1);
		}else if(shared_data.alpha_mode == 1) {
			fillCirclePoly(x2, y2, cen_x, cen_y, z, color, fast_angle, angle_max, 2);
		}else{
			fillCirclePoly(x2, y2, cen_x, cen_y, z, color, fast_angle, angle_max, 3);
		}
	}
	
	void fillCirclePoly(int rx,int ry,int cen_x,int cen_y,int z,int color ,int fast_angle,int angle_max, int flg ){
		// Uses the same stepping as drawCirclePoly, but each step fills a triangle from the two
		// rim points to the center, forming a pie fan.
		for(int i = fast_angle; i <= angle_max;i+= KEY_DIR_6){
			int j = i + KEY_DIR_6;
			int a = (int)((cos_get(i) * rx) / _KEY_DIR_4);
			int b = (int)((sin_get(i) * ry) / _KEY_DIR_4);
			int c = (int)((cos_get(j) * rx) / _KEY_DIR_4);
			int d = (int)((sin_get(j) * ry) / _KEY_DIR_4);
			fillTrianglePoly(a + cen_x, b + cen_y, c + cen_x, d + cen_y, cen_x, cen_y, z, color, flg );
		}
	}

	/// <summary>
	/// Draws a gradient pie. The span is split into 20 float steps, and each triangle is colored
	/// cnt/20 of the way from col to col2.
	/// </summary>
	void fillCirclePoly2(int rx,int ry,int cen_x,int cen_y,int z,int col,int col2, float fast_angle,float angle_max,int flg) {
		float  i, j, dankai;
		int  a, b, c, d;
		int  r1 = (col >> KEY_DIR_4) & 0xff;
        int  g1 = (col >> 8) & 0xff;
        int  b1 = col & 0xff;

        int  r2 = (col2 >> KEY_DIR_4) & 0xff;
        int  g2 = (col2 >> 8) & 0xff;
        int  b2 = col2 & 0xff;

		// Both angles move back by 90, so an input angle starts a quarter turn earlier than the
		// same angle in fillCirclePoly.
		fast_angle -= 90;
		angle_max -= 90;
	
		dankai = (angle_max - fast_angle) / 20;

		int r, g, bl;
		int cnt = 0;
		// For example, 0 to 360 becomes -90 to 270 with dankai 18. i runs -90, -72 and so on up to
		// 270, so 21 triangles are issued; the last one, at cnt 20, gets exactly col2 and has j
		// clamped to angle_max. Angles are truncated to int before cos_get and sin_get.
		for(i = fast_angle,j = 0; i <= angle_max;i+= dankai){
			j = i + dankai;
			if(j > angle_max) {
				j = angle_max;
			}
			r = r1 + ((r2 - r1) * cnt / 20);
			g = g1 + ((g2 - g1) * cnt / 20);
			bl = b1 + ((b2 - b1) * cnt / 20);
			a = (int)((cos_get((int)i) * rx) / _KEY_DIR_4);
			b = (int)((sin_get((int)i) * ry) / _KEY_DIR_4);
			c = (int)((cos_get((int)j) * rx) / _KEY_DIR_4);
			d = (int)((sin_get((int)j) * ry) / _KEY_DIR_4);
			fillTrianglePoly(a + cen_x, b + cen_y, c + cen_x, d + cen_y, cen_x, cen_y, z, (r << KEY_DIR_4) + (g << 8) + bl, flg );
			cnt++;
		}
	}

	void fillRoundRectPoly(GameLib app, int w,int h,int rw,int rh,int x,int y,int z,int color, int flg) {
		// rw and rh are corner diameters and are clamped to w and h. The body is three rectangles;
		// each corner is a quarter-ellipse fan with radii rw/2 and rh/2.
		if(rw > w) {
			rw = w;
		}
		if(rh > h) {
			rh = h;
		}
		int rxx = rw / 2;
		int ryy = rh / 2;
		// For example, w 100, h 40 and rw = rh = 20 give radii of 10. The top band starts at x +
		// 10 and is 80 wide and 10 high, the full-width middle band is 20 high at y + 10, and the
		// bottom band starts at y + 30.
		fillRectPoly(x + rxx, y, z, w - rw, ryy, color, flg);
		fillRectPoly(x, y + ryy, z, w, h - rh, color, flg);
		fillRectPoly(x + rxx, y + h - ryy, z, w - rw, ryy, color, flg);

		// Each angle range, 180-269, 270-359, 0-89 and 90-179, is paired with its own corner
		// center. The two lower centers sit one pixel higher.
		fillCirclePoly(rxx,ryy, x + (rxx), y + (ryy),z,color, 180,269, flg);
		fillCirclePoly(rxx,ryy, x + w - (rxx), y + (ryy),z,color, 270,359, flg);
		fillCirclePoly(rxx,ryy, x + w - (rxx), y + h - (ryy) -1,z,color,0,89, flg);
		fillCirclePoly(rxx,ryy, x + (rxx), y + h - (ryy) -1,z,color, 90,179, flg);
	}
	
	void i3d_flush(GameLib app) {
	}

	/// <summary>
	/// Sets the drawing color and records it in shared_data.now_col. drawString_sub restores from
	/// that record after outline and shadow passes, so a color that must survive those passes has
	/// to be set here.
	/// </summary>
	public void __setColor(GameLib app, int col) {
		_setColor(col);
		shared_data.now_col = col;
	}

	void setHutiColor(GameLib app, int col) {
		// Sets the outline color for drawString_sub type bit 4.
		app.huti_col = col;
	}

	void setShadowColor(GameLib app, int col) {
		// Sets the shadow color for drawString_sub type bit 8.
		app.shadow_col = col;
	}

	/// <summary>
	/// Draws a gradient from col on row 0 to col2 on row h - 1. Colors are computed per row, but
	/// rows are painted in bands so that several rows share one _fillRect.
	/// </summary>
	void gradation(GameLib app, int x,int y,int w,int h,int col,int col2) {
		int  r1 = (col >> KEY_DIR_4) & 0xff;
		int  g1 = (col >> 8) & 0xff;
		int  b1 = col & 0xff;
		int  r2 = (col2 >> KEY_DIR_4) & 0xff;
		int  g2 = (col2 >> 8) & 0xff;
		int  b2 = col2 & 0xff;
		int r = -1;
		int y2 = 0;
		int vcnt = 0;
		int r3;
		int g3;
		int b3;
		int r4 = b3 = g3 = r3 = vcnt;

		// r holds the color at the latest change, and r4 counts changes since the last flush. A
		// change flushes only when r4 is at least 1. The flush paints every row gathered since the
		// previous flush, including the current row, in r. For example, rows A A B B C C D D paint
		// rows 0-2 in A, rows 3-6 in C, and row 7 in D through the tail fill.
		for(int i = 0;i < h;i++){
			r3 = r1 + (((r2 - r1) * i) / (h-1));
			g3 = g1 + (((g2 - g1) * i) / (h-1));
			b3 = b1 + (((b2 - b1) * i) / (h-1));
			vcnt++;
			if(r != (r3 << KEY_DIR_4) + (g3 << 8) + b3){
				if(r4 >= 1){
					if(r != -1){
						__setColor(app, r);
						_fillRect(x, y + y2, w, vcnt);
					}else{
						__setColor(app, (r3 << KEY_DIR_4) + (g3 << 8) + b3);
						_drawLine(x, y, x + w - 1, y);
					}
					y2 = (i + 1);
					vcnt = 0;
					r4 = 0;
				}else{
					r4++;
				}
				r = (r3 << KEY_DIR_4) + (g3 << 8) + b3;
			}
		}
		// Rows left after the last flush are filled with the final row's color.
		if(vcnt != 0){
			__setColor(app, (r3 << KEY_DIR_4) + (g3 << 8) + b3);
			_fillRect(x, y + y2, w, vcnt);
		}
	}

	/// <summary>
	/// Column version of gradation: the same banding runs across x, y2 holds the starting column
	/// offset, and each band is a full-height rectangle.
	/// </summary>
	void gradationV(GameLib app, int x,int y,int w,int h,int col,int col2) {
		int  r1 = (col >> KEY_DIR_4) & 0xff;
		int  g1 = (col >> 8) & 0xff;
		int  b1 = col & 0xff;
		int  r2 = (col2 >> KEY_DIR_4) & 0xff;
		int  g2 = (col2 >> 8) & 0xff;
		int  b2 = col2 & 0xff;
		int r = -1;
		int y2 = 0;
		int vcnt = 0;
		int r3;
		int g3;
		int b3;
		int r4 = b3 = g3 = r3 = vcnt;

		for(int i = 0;i < w;i++){
			r3 = r1 + (((r2 - r1) * i) / (w-1));
			g3 = g1 + (((g2 - g1) * i) / (w-1));
			b3 = b1 + (((b2 - b1) * i) / (w-1));
			vcnt++;
			if(r != (r3 << KEY_DIR_4) + (g3 << 8) + b3){
				if(r4 >= 1){
					if(r != -1){
						__setColor(app, r);
						_fillRect(x + y2, y, vcnt, h);
					}else{
						__setColor(app, (r3 << KEY_DIR_4) + (g3 << 8) + b3);
						_drawLine(x, y, x, y + h - 1);
					}
					y2 = (i + 1);
					vcnt = 0;
					r4 = 0;
				}else{
					r4++;
				}
				r = (r3 << KEY_DIR_4) + (g3 << 8) + b3;
			}
		}
		if(vcnt != 0){
			__setColor(app, (r3 << KEY_DIR_4) + (g3 << 8) + b3);
			_fillRect(x + y2, y, vcnt, h);
		}
	}

	/// <summary>
	/// Draws a labeled button the size of pattern 231 and registers its area with sys_key_req. The
	/// window gets bit 0x2000 only when csr equals idx and shared_data.sys_save[KEY_DIR_19] is
	/// nonzero.
	/// </summary>
	void draw_ptn_key(GameLib app, string str,int x,int y,int key,int idx,int csr) {
		int flg;
		
		int ax = get_ptn_width(app, 231);
		int ay = get_ptn_height(app, 231);
		
		int par = 100;
		
		__setColor(app, 0xffffff);
		
		if (icade_active && csr == idx && shared_data.sys_save[KEY_DIR_19] != 0) {
			par = icade_col_par_get();
		}
		
		flg = 1;
		
		if (csr == idx && shared_data.sys_save[KEY_DIR_19] != 0) {
			flg |= 0x2000;
		}
		
		window_draw3(app, x, y, 0, 0, flg );
		setFont(0, KEY_DIR_22);
		// Centers the label across the button's width in font KEY_DIR_22, then sets the font back
		// to KEY_DIR_12 for later text.
		drawStringCenter(str, x + (ax / 2), y + KEY_DIR_4 + 2);
		setFont(0, KEY_DIR_12);
		// sys_key_req_num_tag(idx, 1) is called just before sys_key_req. draw_ptn_key2 and
		// draw_ptn_key3 do not make this call.
		sys_key_req_num_tag(idx, 1);
		sys_key_req(key, x, y, ax, ay, 1, 2 );
	}

	/// <summary>
	/// Same as draw_ptn_key, but without the sys_key_req_num_tag call.
	/// </summary>
	void draw_ptn_key2(GameLib app, string str,int x,int y,int key,int idx,int csr) {
		int flg;
		
		int ax = get_ptn_width(app, 231);
		int ay = get_ptn_height(app, 231);
		int par = 100;
		
		__setColor(app, 0xffffff);
		
		if (icade_active && csr == idx && shared_data.sys_save[KEY_DIR_19] != 0) {
			par = icade_col_par_get();
		}
		
		flg = 1;
		
		if (csr == idx && shared_data.sys_save[KEY_DIR_19] != 0) {
			flg |= 0x2000;
		}
		
		window_draw3(app, x, y, 0, 0, flg );
		setFont(0, KEY_DIR_22);
		drawStringCenter(str, x + (ax / 2), y + KEY_DIR_4 + 2);
		setFont(0, KEY_DIR_12);
		sys_key_req(key, x, y, ax, ay, 1, 2 );
	}

	/// <summary>
	/// Same as draw_ptn_key2, but the window flags always include 0x8000 as well as bit 0.
	/// </summary>
	void draw_ptn_key3(GameLib app, string str,int x,int y,int key,int idx,int csr) {
		int flg;
		
		int ax = get_ptn_width(app, 231);
		int ay = get_ptn_height(app, 231);
		
		int par = 100;
		
		__setColor(app, 0xffffff);
		
		if (icade_active && csr == idx && shared_data.sys_save[KEY_DIR_19] != 0) {
			par = icade_col_par_get();
		}
		
		flg = 0x8000 | 0x1;
		
		if (csr == idx && shared_data.sys_save[KEY_DIR_19] != 0) {
			flg |= 0x2000;
		}
		
		window_draw3(app, x, y, 0, 0, flg );
		setFont(0, KEY_DIR_22);
		drawStringCenter(str, x + (ax / 2), y + KEY_DIR_4 + 2);
		setFont(0, KEY_DIR_12);
		sys_key_req(key, x, y, ax, ay, 1, 2 );
	}

	//******************************
	//initlalベース                   *
	//******************************
	public void alphaKCanvas(GameLib app) {
		// Resets the canvas state in a set order: memory setup first, then input, random seeds,
		// phase and font state, saved-setting defaults, image tables, player names, platform
		// paths, the 2D layer and finally the news window.
		app.init_flg = 0;
		app_mem_init(app);
		gctrl_mem_init(app);
		
		app.offWidth = app._offwidth;
		app.offHeight = app._offheight;
		app.sftKeyChg=-1;
		app.sftKeyNum=0;
		_setSoftLabel(app, 0, "");
		app.sftKeyChg2=-1;
		app.sftKeyNum2=0;
		_setSoftLabel(app, 1, "");
		
		// All joystick and key state starts at zero, so no earlier input remains.
		shared_data.joy = shared_data.joyTrg = shared_data.joyOld = app.joyCnt = shared_data.joy_wait = app.joy_mem = 0;
		app.key_stat = 0;
		// The srnd state words get fixed seeds here; nothing in this routine varies the random
		// sequence between runs.
		app.srnd_num = 13;
		app.srnd_x = 123456789L;
		app.srnd_y = 362436069L;
		app.srnd_z = 521288629L;
		app.srnd_w = 88675123L;
		
		
		app.sysTim = 0;
		shared_data.gamPha = 0;
		
		app.gamMod = 0;
		app.errNum = 0;
		app.datIni = 0;
		// fonty starts at 0, and drawString_sub adds it to every y.
		app.fonty = 0;
		app.fontHeight = KEY_DIR_3;
		
		app.get_res_mode = 0;
		app.get_res_mode_idx = 0;
		setHutiColor(app, 0);
		setFont(0, KEY_DIR_12);
		app.scrn_width = app.width;
		app.scrn_height = app.height;
		app.trans_mode = 0;
		app.nearest_mode = 0;
		app.color_kye_mode = 1;
		app.sync_time = 90;
		app.cut_cancel_flg = 0;
		int  i;
		for(i = 0;i < 59;i++){
			app.img_type_tbl[i] = 0;
		}
		
		
		app.intFlg = app._intEve = false;
		// Every sys_save entry below SYS_KEY_BUTTON_ON is cleared first, so only the entries set
		// afterward start nonzero.
		for(i = 0;i < SYS_KEY_BUTTON_ON;i++){
			shared_data.sys_save[i] = 0;
		}
		shared_data.sys_save[2] = KEY_DIR_ANA_ALL;
		
		shared_data.sys_save[KEY_DIR_14] = KEY_DIR_ANA_ALL;
		shared_data.sys_save[KEY_DIR_15] = 75;
		
		shared_data.sys_save[4] = 0;
		shared_data.sys_save[3] = 1;
		shared_data.sys_save[6] = 1;
		
		shared_data.sys_save[KEY_DIR_7] = 0;
		
		shared_data.sys_save[KEY_DIR_8] = 0;
		shared_data.sys_save[KEY_DIR_9] = 1;
		shared_data.sys_save[KEY_DIR_10] = 1;
		shared_data.sys_save[KEY_DIR_11] = 0;
		shared_data.sys_save[KEY_DIR_12] = 0;
		shared_data.sys_save[KEY_DIR_13] = 1;
		shared_data.sys_save[KEY_DIR_25] = 1;

		icade_btn_data_init();
		
		app._init_flg = 1;
		app.item_chk_cnt = 1;
		app.map_reload_flg = 0;
		// draw_tex_scale is the size value drawTex passes to drawTex_base.
		app.draw_tex_scale = 100;
		
		app.enco_chk_flg = 0;
		app.keep_data_chk_start = 0;
		app.gage_disp_flg = 0;
		app.map_op_del_flg = false;
		app.gamPhaMem = 0;
		app.btl_voi_road_idx = 0;
		
		// Image slots in shared_data.all_img start at -1, with load type 0.
		for(i = 0;i < SYS_KEY_BUTTON_ON;i++){
			shared_data.all_img[i] = -1;
			img_load_type[i] = 0;
		}
		
		font_init();
		app.efe_end_next_pha = 0;
		
		// The seven player names come from chr_name_tbl when japan is set, and from e_chr_name_tbl
		// otherwise.
		for(i = 0;i < 7;i++){
			if (japan) {
				app.ply_name_tbl[i] = chr_name_tbl[i];
			} else {
				app.ply_name_tbl[i] = e_chr_name_tbl[i];
			}
		}
		
		movie_loop_cnt = 0;
		back_draw_cnt = 0;
		
		menu_stat_img_set_flg = 0;
		
		// The storage paths are copied from Binding between exe_plugin_init and exe_plugin_end.
		Binding.exe_plugin_init();
		sdcard_path = Binding.sdcard_path; // クラス変数からパスをもらう
		mem_path = Binding.mem_path; // クラス変数からパスをもらう
		Binding.exe_plugin_end();
		
		// The 2D layer is set up with screen_width and screen_height, which are separate fields
		// from the app.scrn_width and scrn_height copied earlier.
		g2d_init(screen_width, screen_height);
		
		ios_flg = 0;
		
		news_window_init();
	}
	#endregion methods
}
