/*
 * Draws cobweb tiles over the visible part of the map and picks each cobweb cell's tile pattern
 * from which neighbouring cells also hold web. It also runs a one-slot timed animation for
 * character patterns, draws the mini map, builds the floor-name banner, and sets the shop pause
 * mode and the ship button type. A stack of menu delegate triples is kept here too. The cobweb
 * cell pattern and the mini map marker positions are set by the *_set/_make methods and read back
 * later by the matching draw methods, so the set calls must come first.
 */
using System;
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Walks each cobweb region's grid of 60-pixel cells, mapX/mapY upward, and draws every cell
	/// whose record has a pattern other than -1. The cell's screen row divided by 60 is passed as
	/// the draw priority.
	/// </summary>
	void cobweb_draw(GameLib app)
	{
		if (this.cobweb_ctrl_cnt <= 0)
		{
			return;
		}
		gameSystem.COBWEB_CTRL[] 	_p_wctrl_tbl	= this.cobweb_ctrl_work;
		short	max_x;
		short	max_y;
		for (short i = 0; i < this.cobweb_ctrl_cnt; i = (short)(i + 1))
		{
			max_x = (short)(_p_wctrl_tbl[i].posX + _p_wctrl_tbl[i].sizX);
			max_y = (short)(_p_wctrl_tbl[i].posY + _p_wctrl_tbl[i].sizY);
			// Skips a region when it lies wholly outside scr_min..scr_max on either axis; the max
			// edges count as outside.
			if (_p_wctrl_tbl[i].posX >= app.scr_max_x || (int)app.scr_min_x >= max_x || _p_wctrl_tbl[i].posY >= app.scr_max_y || (int)app.scr_min_y >= max_y)
			{
				continue;
			}
			gameSystem.COBWEB_TCB ctcb;
			short draw_x = (short)(_p_wctrl_tbl[i].posX - (int)app.scr_x);
			short draw_y = (short)(_p_wctrl_tbl[i].posY - (int)app.scr_y);
			short src_x;
			short src_y;
			const short chr_w = 60;
			const short chr_h = 60;
			short draw_sx;
			short draw_sy = draw_y;
			// draw_y is reused from here on as the priority, e.g. a top at 130 gives 2; draw_sy
			// keeps the pixel row.
			draw_y = (short)(draw_y / chr_h);
			short yy;
			short my;
			short xx;
			short mx;
			for (yy = 0, my = _p_wctrl_tbl[i].mapY; yy < _p_wctrl_tbl[i].cntY; yy = (short)(yy + 1))
			{
				// Rows and columns more than one cell off the 960x640 screen are not drawn, but my
				// and mx still advance so map coordinates stay aligned.
				if (draw_sy > -60 && draw_sy < 640)
				{
					draw_sx = draw_x;
					for (xx = 0, mx = _p_wctrl_tbl[i].mapX; xx < _p_wctrl_tbl[i].cntX; xx = (short)(xx + 1))
					{
						if (draw_sx > -60 && draw_sx < 960)
						{
							ctcb = this.cobweb_tcb_get(app, _p_wctrl_tbl[i], mx, my);
							if (ctcb != null && ctcb.ptn != -1)
							{
								const byte br = 0;
								short add_x;
								short add_y;
								add_y = (add_x = br);
								short alpha = 100;
								short ptn;
								// Fading (act 2) uses par as the alpha percent and slides the web
								// down and right as it fades: par 40 gives add_y 36 and add_x 18.
								// A timer of 4 or more instead shakes it sideways, alternating
								// each tick by sysTim & 1.
								if (ctcb.act == 2)
								{
									alpha = ctcb.par;
									add_y = (short)(60 * (100 - (int)alpha) / 100);
									add_x = (short)((int)add_y / 2);
								}
								else if (ctcb.timer >= 4)
								{
									add_x = this.cobweb_yure_tbl[app.sysTim & 1];
								}
								// Type 0 reads patterns 3 and up from a sheet three 60-pixel cells
								// wide: pattern 7 becomes 4, giving source (60,60).
								if (_p_wctrl_tbl[i].ptntyp == 0)
								{
									ptn = (short)(ctcb.ptn - 3);
									src_x = (short)((int)ptn % 3 * 60);
									src_y = (short)((int)ptn / 3 * 60);
									alpha *= 1;
									SprReq(this.shared_data.all_img[32], draw_sx + add_x, draw_sy + add_y, src_x, src_y, chr_w, chr_h, 0, 0, (int)alpha, (int)alpha, 0, (int)draw_y, 0);
								}
                                else if (_p_wctrl_tbl[i].ptntyp == 1)
                                {
                                    // Type 1 zeroes both offsets, so fading changes only alpha and
                                    // shaking has no effect.
                                    int add_p = 0;
                                    add_y = (short)add_p;
                                    add_x = (short)add_p;
                                    this.draw_chr_sub(app, 7, draw_sx + add_x, draw_sy + add_y, 433, (int)draw_y, 100, (int)alpha);
                                }
                                else
								{
									// Other types take the pattern from image_ptn with the top bit
									// of 16 masked off, and use half the fade or shake offset.
									int ptntyp = _p_wctrl_tbl[i].ptntyp;
									ptn = (short)(app.image_ptn[ptntyp] & 32767);
									int img2 = (int)this.chr_ptn_idx_tbl[ptntyp][1];
									add_x = (short)((int)add_x / 2);
									add_y = (short)((int)add_y / 2);
									this.draw_chr_sub(app, img2, draw_sx + add_x, draw_sy + add_y, (int)ptn, (int)draw_y, 100, (int)alpha);
								}
							}
						}
						draw_sx = (short)(draw_sx + chr_w);
						mx = (short)(mx + 1);
					}
				}
				draw_sy = (short)(draw_sy + chr_h);
				my = (short)(my + 1);
			}
		}
	}

	/// <summary>
	/// Returns -1 for cells outside the region, unknown typ, or cells that are not web. With step 0
	/// every web cell gets 7. A nonzero step reads the neighbours' ptn_mem, so that pass needs
	/// ptn_mem filled by an earlier pass.
	/// </summary>
	short cobweb_ptn_make(GameLib app, COBWEB_CTRL _p_wctrl, short mx, short my, int step)
	{
		short ptn = -1;
		short ofs_x = (short)(mx - _p_wctrl.mapX);
		short ofs_y = (short)(my - _p_wctrl.mapY);
		if (ofs_x < 0 || ofs_x >= _p_wctrl.cntX || ofs_y < 0 || ofs_y >= _p_wctrl.cntY)
		{
			return ptn;
		}
		// Only the low 12 bits of the map word are the attribute compared below.
		short atr = (short)(app.map_data[mx][my] & 4095);
		bool web;
		if (_p_wctrl.typ == 0)
		{
			// Type 0 webs need an attribute below atrWlk[1] and a height nibble of exactly 1;
			// types 1 and 2 need atrWlk[21] <= atr <= atrWlk[3].
			short height = (short)(app.map_dat_height[mx][my] & 15);
			web = atr < app.atrWlk[1] && height == 1;
		}
		else if (_p_wctrl.typ == 1 || _p_wctrl.typ == 2)
		{
			web = atr >= app.atrWlk[21] && atr <= app.atrWlk[3];
		}
		else
		{
			return ptn;
		}
		if (web)
		{
			ptn = 7;
			if (step != 0)
			{
				COBWEB_TCB left = cobweb_tcb_get(app, _p_wctrl, (short)(mx - 1), my);
				COBWEB_TCB right = cobweb_tcb_get(app, _p_wctrl, (short)(mx + 1), my);
				COBWEB_TCB top = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my - 1));
				COBWEB_TCB bottom = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my + 1));
				bool no_left = left == null || left.ptn_mem == -1;
				bool no_right = right == null || right.ptn_mem == -1;
				bool no_top = top == null || top.ptn_mem == -1;
				bool no_bottom = bottom == null || bottom.ptn_mem == -1;
				// A missing left neighbour wins over a missing right one. With the 3-wide sheet,
				// left-edge results (3, 6, 9) fall in the first column, right-edge ones (5, 8, 11)
				// in the third, and top-edge ones (3, 4, 5) in the first row.
				if (no_left)
				{
					ptn = 6;
					if (no_top)
					{
						ptn = 3;
					}
					else if (no_bottom && atr == 42)
					{
						ptn = 9;
					}
				}
				else if (no_right)
				{
					ptn = 8;
					if (no_top)
					{
						ptn = 5;
					}
					else if (no_bottom && atr == 42)
					{
						ptn = 11;
					}
				}
				else if (no_top)
				{
					ptn = 4;
				}
				else if (no_bottom && atr == 42)
				{
					ptn = 10;
				}
				// Top-row patterns drop to 0..2 for attributes 43..45, e.g. a top-left cell with
				// atr 44 goes from 3 to 0.
				if (ptn >= 3 && ptn <= 5 && atr >= 43 && atr <= 45)
				{
					ptn = (short)(ptn - 3);
				}
			}
		}
		else if (atr >= app.atrWlk[8] && atr < app.atrWlk[9])
		{
			COBWEB_TCB top = cobweb_tcb_get(app, _p_wctrl, mx, (short)(my - 1));
			if (top != null && top.ptn_mem != -1)
			{
				ptn = 10;
			}
		}
		return ptn;
	}

	/// <summary>
	/// Returns the cell record from the region's row-major array, or null when the array is unset
	/// or the cell is outside the region. For example, cntX 4 and offsets (2,1) give index 6.
	/// </summary>
	COBWEB_TCB cobweb_tcb_get(GameLib app, COBWEB_CTRL _p_wctrl, short mx, short my)
	{
		COBWEB_TCB ctcb = null;
		if (_p_wctrl.tcb != null)
		{
			short ofs_x = (short)(mx - _p_wctrl.mapX);
			short ofs_y = (short)(my - _p_wctrl.mapY);
			if (ofs_x >= 0 && ofs_x < _p_wctrl.cntX && ofs_y >= 0 && ofs_y < _p_wctrl.cntY)
			{
				ctcb = _p_wctrl.tcb[ofs_y * _p_wctrl.cntX + ofs_x];
			}
		}
		return ctcb;
	}

	/// <summary>
	/// The controller loops stop at 1, so only slot 0 is ever used; num -1 marks it free.
	/// </summary>
	void gchr_ptn_ctrl_init(GameLib app)
	{
		GCHR_PTN_CTRL[] ctrl_tbl = gchr_ptn_ctrl_work;
		for (int i = 0; i < 1; i++)
		{
			ctrl_tbl[i].tbl = null;
			ctrl_tbl[i].num = -1;
			ctrl_tbl[i].ptn_idx = 0;
			ctrl_tbl[i].ptn_cnt = 0;
		}
	}

	int gchr_ptn_ctrl_idx_get(GameLib app, int num)
	{
		GCHR_PTN_CTRL[] ctrl_tbl = gchr_ptn_ctrl_work;
		for (int i = 0; i < 1; i++)
		{
			if (ctrl_tbl[i].num == num)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A negative cnt in the entry ends the sequence: the slot is freed and -1 returned; otherwise
	/// the entry becomes current with cnt as its frame count.
	/// </summary>
	int gchr_ptn_ctrl_tbl_set(GameLib app, int idx, int ptn_idx)
	{
		GCHR_PTN_CTRL ctrl = gchr_ptn_ctrl_work[idx];
		PTN_DRAW draw = ctrl.tbl[ptn_idx];
		int ret;
		if (draw.cnt >= 0)
		{
			ctrl.ptn_idx = (short)ptn_idx;
			ctrl.ptn_cnt = draw.cnt;
			ret = 0;
		}
		else
		{
			ctrl.num = -1;
			ret = -1;
		}
		return ret;
	}

	/// <summary>
	/// Reuses the slot already holding num, else takes a free slot; with neither the request is
	/// dropped. Playback starts at entry 0.
	/// </summary>
	void gchr_ptn_ctrl_req(GameLib app, int num, int img, PTN_DRAW[] _p_tbl, short[] _p_cut)
	{
		GCHR_PTN_CTRL[] ctrl_tbl = gchr_ptn_ctrl_work;
		int idx = -1;
		for (int i = 0; i < 1; i++)
		{
			if (ctrl_tbl[i].num == num)
			{
				idx = i;
				break;
			}
			if (idx == -1 && ctrl_tbl[i].num == -1)
			{
				idx = i;
			}
		}
		if (idx != -1)
		{
			GCHR_PTN_CTRL ctrl = gchr_ptn_ctrl_work[idx];
			ctrl.tbl = _p_tbl;
			ctrl.num = (short)num;
			ctrl.img = (short)img;
			ctrl.cut = _p_cut;
			gchr_ptn_ctrl_tbl_set(app, idx, 0);
		}
	}

	void gchr_ptn_ctrl_free(GameLib app, int num)
	{
		GCHR_PTN_CTRL[] ctrl_tbl = gchr_ptn_ctrl_work;
		for (int i = 0; i < 1; i++)
		{
			if (ctrl_tbl[i].num == num)
			{
				ctrl_tbl[i].num = -1;
			}
		}
	}

	void gchr_ptn_draw(GameLib app, int img, short[] _p_cut, int ptn, int x, int y, int pri, int alpha, int zoom)
	{
		// Each pattern owns six consecutive cut values, so pattern 2 reads indices 12 to 17.
		int top = ptn * 6;
		draw_chr_cut(app, img, x, y, _p_cut[top], _p_cut[top + 1], _p_cut[top + 2], _p_cut[top + 3], _p_cut[top + 4], _p_cut[top + 5], pri, alpha, zoom);
	}

	/// <summary>
	/// Draws up to two layers of the current entry, skipping -1, then counts down. An entry with
	/// cnt 3 shows for three calls and cnt 0 for one. idx must be a valid slot, as returned by
	/// gchr_ptn_ctrl_idx_get when not -1.
	/// </summary>
	void gchr_ptn_ctrl_draw(GameLib app, int idx, int x, int y, int pri, int alpha, int zoom)
	{
		GCHR_PTN_CTRL ctrl = gchr_ptn_ctrl_work[idx];
		PTN_DRAW draw = ctrl.tbl[(int)ctrl.ptn_idx];
		for (int i = 0; i < 2; i++)
		{
			int ptn = draw.ptn[i];
			if (ptn != -1)
			{
				gchr_ptn_draw(app, ctrl.img, ctrl.cut, ptn, x, y, pri, alpha, zoom);
			}
		}
		ctrl.ptn_cnt--;
		if (ctrl.ptn_cnt <= 0)
		{
			gchr_ptn_ctrl_tbl_set(app, idx, ctrl.ptn_idx + 1);
		}
	}

	/// <summary>
	/// Scanning stops at a row starting with -1; rows hold map number, size index and marker origin
	/// px, py. The width and height come from image slot 1. Without the flag or a matching row, act
	/// stays 0 and the tile-drawn mini map is used.
	/// </summary>
	void mini_map_png_set(GameLib app, int mapNum)
	{
		app.mini_map_png_act = 0;
		if (app.scr_flg[37] == 0)
		{
			return;
		}
		for (int i = 0; mini_map_png_data_tbl[i][0] != -1; i++)
		{
			if (mini_map_png_data_tbl[i][0] == mapNum)
			{
				int size_idx = mini_map_png_data_tbl[i][1];
				app.mini_map_png_px = mini_map_png_data_tbl[i][2];
				app.mini_map_png_py = mini_map_png_data_tbl[i][3];
				app.mini_map_png_w = (short)(Iget_image_width(shared_data.all_img[1]) * 1);
				app.mini_map_png_h = (short)(Iget_image_height(shared_data.all_img[1]) * 1);
				app.mini_map_png_siz = mini_map_png_size_tbl[size_idx];
				app.mini_map_png_act = 1;
				break;
			}
		}
	}

	void mini_map_png_clr(GameLib app)
	{
		app.mini_map_png_act = 0;
		Iimage_free(1);
	}

	/// <summary>
	/// Centres image slot 1 on screen, then draws the markers and the frame at the same origin.
	/// </summary>
	void mini_map_png_draw(GameLib app)
	{
		int x = (screen_width - app.mini_map_png_w) / 2;
		int y = (screen_height - app.mini_map_png_h) / 2;
		SprReq(shared_data.all_img[1], x, y, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0);
		mini_map_pos_draw(app, x, y);
		mini_map_waku_draw(app, x, y, app.mini_map_png_w, app.mini_map_png_h);
	}

	/// <summary>
	/// Without an image, the number of 60-pixel tiles in the scroll range sets the scale. Up to 20
	/// per axis gives zoom 3 showing 20 tiles, more gives zoom 6 showing 40; both come out 400
	/// pixels square in game_map_show.
	/// </summary>
	void game_map_show_init(GameLib app)
	{
		mini_map_png_set(app, app.mapNum);
		// scr_hensu 1402 to 1404 give the map number and tile position of the object marker.
		mini_map_obj_pos_set(app, app.scr_hensu[1402], app.scr_hensu[1403], app.scr_hensu[1404]);
		if (app.mini_map_png_act == 0)
		{
			int cnt_x = (app.scr_max_x - app.scr_min_x) / 60;
			int cnt_y = (app.scr_max_y - app.scr_min_y) / 60;
			int zoom = 3;
			int put = 20;
			if (cnt_x > put || cnt_y > put)
			{
				zoom *= 2;
				put *= 2;
			}
			app.mini_map_zoom = (short)zoom;
			app.mini_map_put_w = app.mini_map_put_h = (short)put;
		}
	}

	void game_map_show(GameLib app)
	{
		// Zeroing the 2D offsets makes the mini map use plain screen coordinates.
		shared_data.sys_2d_ofs_x = 0;
		shared_data.sys_2d_ofs_y = 0;
		if (app.mini_map_png_act != 0)
		{
			mini_map_png_draw(app);
		}
		else
		{
			int put_w = app.mini_map_put_w;
			int put_h = app.mini_map_put_h;
			int w = put_w * 60 / app.mini_map_zoom;
			int h = put_h * 60 / app.mini_map_zoom;
			// A 400-pixel view lands at (280,120) on the 960x640 screen.
			int x = (960 - w) / 2;
			int y = (640 - h) / 2;
			mini_map_write(app, x, y, put_w, put_h);
			mini_map_waku_draw(app, x, y, w, h);
		}
	}

	/// <summary>
	/// Tile coordinates (0,0) mean no marker. The tile position scales into the image as
	/// mx*size/map_size_x: size 200, a 50-tile map and mx 10 give 40.
	/// </summary>
	void mini_map_obj_pos_set(GameLib app, int mapNum, int mx, int my)
	{
		app.mini_map_obj_act = 0;
		if (mx == 0 && my == 0)
		{
			return;
		}
		if (app.scr_flg[37] == 0)
		{
			return;
		}
		for (int i = 0; mini_map_png_data_tbl[i][0] != -1; i++)
		{
			if (mini_map_png_data_tbl[i][0] == mapNum)
			{
				int size_idx = mini_map_png_data_tbl[i][1];
				int size = mini_map_png_size_tbl[size_idx];
				int px = mini_map_png_data_tbl[i][2];
				int py = mini_map_png_data_tbl[i][3];
				int map_w = app.map_size_x * 60;
				int map_h = app.map_size_y * 60;
				int ofs_x = mx * 60 * size / map_w;
				int ofs_y = my * 60 * size / map_h;
				app.mini_map_obj_px = (short)(px + ofs_x);
				app.mini_map_obj_py = (short)(py + ofs_y);
				app.mini_map_obj_act = 1;
				break;
			}
		}
	}

	/// <summary>
	/// The player's pixel position is scaled by mini_map_png_siz over the map's pixel size. The
	/// marker colour changes every four ticks, and fill_tex_no is saved and restored around the
	/// fills.
	/// </summary>
	void mini_map_pos_draw(GameLib app, int wx, int wy)
	{
		int tex_no = shared_data.fill_tex_no;
		int map_w = app.map_size_x * 60;
		int map_h = app.map_size_y * 60;
		int ofs_x = app.gchr_x[app.v2_scr_chr] * app.mini_map_png_siz / map_w;
		int ofs_y = app.gchr_y[app.v2_scr_chr] * app.mini_map_png_siz / map_h;
		int x = wx + ofs_x + app.mini_map_png_px;
		int y = wy + ofs_y + app.mini_map_png_py;
		if (((app.sysTim >> 2) & 1) != 0)
		{
			shared_data.fill_tex_no = -1;
			__setColor(app, 0xFF19E7);
		}
		else
		{
			__setColor(app, 0);
			shared_data.fill_tex_no = -1;
		}
		// The marker is one tile scaled, at least 8 pixels and kept centred: size 3 gives shift 2
		// and size 8.
		int size = 60 * app.mini_map_png_siz / map_w;
		if (size < 8)
		{
			int shift = (8 - size) / 2;
			x -= shift;
			y -= shift;
			size = 8;
		}
		_fillRect(x, y, size, size);
		__setColor(app, 0);
		shared_data.fill_tex_no = tex_no;
		if (app.mini_map_obj_act != 0)
		{
			x = wx + app.mini_map_obj_px;
			y = wy + app.mini_map_obj_py;
			mini_map_obj_pos_draw(app, x, y, size);
		}
	}

	/// <summary>
	/// Fills three nested squares whose colours cycle through four phases every four ticks.
	/// </summary>
	void mini_map_obj_pos_draw(GameLib app, int wx, int wy, int ww)
	{
		int[][] color_tbl = new int[][]
		{
			new int[]{0xFF0000, 0xFFFFFF, 0xFF8181},
			new int[]{0xFF8181, 0xFF8181, 0xFFFFFF},
			new int[]{0xFFFFFF, 0xFF0000, 0xFF8181},
			new int[]{0xFF8181, 0xFF8181, 0xFF0000}
		};
		int step = (app.sysTim >> 2) % 4;
		// The inset is a sixth of the width, at least 1: width 8 gives squares of 8, 6 and 4.
		int border = ww / 3 / 2;
		if (border <= 0)
		{
			border = 1;
		}
		__setColor(app, color_tbl[step][0]);
		_fillRect(wx, wy, ww, ww);
		for (int i = 0; i < 2; i++)
		{
			wx += border;
			wy += border;
			ww -= border * 2;
			if (ww <= 0)
			{
				ww = 1;
			}
			__setColor(app, color_tbl[step][i + 1]);
			_fillRect(wx, wy, ww, ww);
		}
	}

	/// <summary>
	/// Draws rings outward until the -1 row: a 2-pixel grey ring, then a 2-pixel white one around
	/// it. Each ring is four edge strips of the enlarged rectangle.
	/// </summary>
	void mini_map_waku_draw(GameLib app, int x, int y, int w, int h)
	{
		int[][] frame_tbl = new int[][]{new int[]{2, 0x808080}, new int[]{2, 0xFFFFFF}, new int[]{-1}};
		for (int i = 0; frame_tbl[i][0] != -1; i++)
		{
			int b = frame_tbl[i][0];
			x -= b;
			y -= b;
			w += b * 2;
			h += b * 2;
			__setColor(app, frame_tbl[i][1]);
			_fillRect(x, y, w, b);
			_fillRect(x, y, b, h);
			_fillRect(x, y + h - b, w, b);
			_fillRect(x + w - b, y, b, h);
		}
	}

	void jouhou_init(GameLib app)
	{
		app.jouhou_act = -1;
	}

	void jouhou_cmd_req(GameLib app, int typ)
	{
		switch (typ)
		{
		case 0:
			jouhou_check(app);
			break;
		case 1:
			jouhou_shop_start(app);
			break;
		}
	}

	/// <summary>
	/// chk_event returning 9999 means the entry is inactive.
	/// </summary>
	int jouhou_act_chk(GameLib app, int idx)
	{
		int act = 0;
		if (chk_event(app, 5, idx) != 9999)
		{
			act = 1;
		}
		return act;
	}

	/// <summary>
	/// Counts active entries 1 to 10 into scr_hensu[1400].
	/// </summary>
	void jouhou_check(GameLib app)
	{
		int cnt = 0;
		for (int i = 1; i < 11; i++)
		{
			if (jouhou_act_chk(app, i) != 0)
			{
				cnt++;
			}
		}
		app.scr_hensu[1400] = (short)cnt;
	}

	/// <summary>
	/// Stores shop 6 and pause mode 1, so scr_go_pause_ctrl runs the shop each frame until it ends.
	/// </summary>
	void jouhou_shop_start(GameLib app)
	{
		app.scr_hensu[303] = 6;
		scr_go_pause_req(app, 1);
	}

	void scr_go_pause_init(GameLib app)
	{
		scr_go_pause_req(app, 0);
	}

	/// <summary>
	/// Mode 2 only raises the kill flag and keeps the current mode; other modes set the mode and
	/// clear the flag.
	/// </summary>
	void scr_go_pause_req(GameLib app, int mode)
	{
		if (mode == 2)
		{
			app.scr_go_pause_kill = 1;
		}
		else
		{
			app.scr_go_pause_mode = (short)mode;
			app.scr_go_pause_kill = 0;
		}
	}

	void scr_go_pause_ctrl(GameLib app)
	{
		if (app.scr_go_pause_mode == 1)
		{
			scr_go_pause_shop_exec(app);
		}
	}

	/// <summary>
	/// A kill clears the shop and key flags and returns to mode 0. Otherwise the shop runs, and
	/// pause ends once it sets scr_hensu[303] to 0.
	/// </summary>
	void scr_go_pause_shop_exec(GameLib app)
	{
		if (app.scr_go_pause_kill != 0)
		{
			app.scr_hensu[303] = 0;
			scr_go_pause_init(app);
			app.chg_key_flg = app.chg_key_flgw = 0L;
		}
		else
		{
			app.sftKeyChg = 3;
			select_shop_item(app, app.scr_hensu[303]);
			if (app.scr_hensu[303] == 0)
			{
				scr_go_pause_init(app);
			}
		}
	}

	/// <summary>
	/// The low 2 bits of mapNum pick the floor column and the next 6 bits the row; column 9 holds
	/// the name index. mapNum 13 gives column 1, row 3. A match in the special table, up to its -1
	/// row, records how to override.
	/// </summary>
	void map_floor_num_get(GameLib app, int mapNum)
	{
		int floor = mapNum & 3;
		int row = (mapNum >> 2) & 63;
		app.map_floor_num_flo = map_floor_num_tbl[row][floor];
		app.map_floor_num_nam = map_floor_num_tbl[row][9];
		app.map_floor_num_typ = 0;
		app.map_floor_num_idx = 0;
		for (int i = 0; map_floor_num_sp_tbl[i][0] != -1; i++)
		{
			if (map_floor_num_sp_tbl[i][0] == mapNum)
			{
				app.map_floor_num_typ = map_floor_num_sp_tbl[i][1];
				app.map_floor_num_idx = map_floor_num_sp_tbl[i][2];
				break;
			}
		}
	}

	/// <summary>
	/// Special rows end at a 99 marker. Type 1 selects by scr_stop_idx, type 2 by the player's
	/// height in their facing direction. An out-of-range selection, or type 0, keeps the values
	/// from map_floor_num_get.
	/// </summary>
	void map_floor_num_sp_get(GameLib app)
	{
		int typ = app.map_floor_num_typ;
		int idx = app.map_floor_num_idx;
		int sel = -1;
		int cnt = 0;
		if (typ != 0 && idx >= 0)
		{
			while (map_floor_num_sp_data[idx][cnt][0] != 99)
			{
				cnt++;
			}
		}
		switch (typ)
		{
		case 1:
			sel = app.scr_stop_idx;
			break;
		case 2:
			sel = app.gchr_height[app.plyIdx][app.gchr_muki[app.plyIdx] & 3];
			break;
		}
		if (sel >= 0 && sel < cnt)
		{
			app.map_floor_num_flo = map_floor_num_sp_data[idx][sel][0];
			app.map_floor_num_nam = map_floor_num_sp_data[idx][sel][1];
		}
	}

	void map_floor_num_draw(GameLib app)
	{
		// Floor 0 means no banner.
		if (app.map_floor_num_flo == 0 || app.scr_msg_wait == 3 || Scr_lock_chk(app) || app.scr_flg[15] != 0)
		{
			return;
		}
		int floor = app.map_floor_num_flo;
		int name_idx = app.map_floor_num_nam;
		string str;
		if (japan)
		{
			str = map_str[name_idx];
		}
		else
		{
			str = e_map_str[name_idx];
		}
		// Negative floors print as basements: -2 gives " : B2F".
		if (floor > 0)
		{
			str = str + " : " + floor + "F";
		}
		else
		{
			floor *= -1;
			str = str + " : B" + floor + "F";
		}
		shared_data.sys_2d_ofs_x = 0;
		shared_data.sys_2d_ofs_y = 0;
		// The banner is the text width plus 32 pixels and sits 100 above cock_draw_alpha;
		// map_name_pos_y records its bottom edge.
		int w = get_str_width(str) + 32;
		int h = 40;
		int x = (screen_width - w) / 2;
		int y = cock_draw_alpha - 100;
		map_name_pos_y = y + h;
		fillRectRGB(x, y, w, h, -2145378272, -1, 1);
		int cap_w = 160;
		int cap_h = 50;
		// Two 160x50 end caps from font texture 2, rows 0 and 50, are centred on the left and
		// right edges.
		SprReqSub(shared_data.sys_tex_font[2], x - cap_w / 2, y, 0, 0, cap_w, cap_h, 0, 0, 100, 100, 0, -1, 0, 100, 100);
		SprReqSub(shared_data.sys_tex_font[2], x + w - cap_w / 2, y, 0, cap_h, cap_w, cap_h, 0, 0, 100, 100, 0, -1, 0, 100, 100);
		__setColor(app, 0xFFFFFF);
		drawString_sub(app, str, x + w / 2, y + 4, 1);
	}

	void home_map_set(GameLib app, int mapNum)
	{
		// Records the map as home only when flag 1220 is clear and the map is in home_map_pos_tbl.
		if (app.scr_flg[1220] == 0 && home_map_idx_get(app, mapNum) != -1)
		{
			app.scr_hensu[1401] = (short)mapNum;
		}
	}

	int home_map_idx_get(GameLib app, int mapNum)
	{
		int idx = -1;
		for (int i = 0; home_map_pos_tbl[i][0] != -1; i++)
		{
			if (home_map_pos_tbl[i][0] == mapNum)
			{
				idx = i;
				break;
			}
		}
		return idx;
	}

	/// <summary>
	/// Allocates the jagged per-row arrays, including 250x250 map grids; the map arrays used above
	/// are set only by this.
	/// </summary>
	void gctrl_mem_init(GameLib app)
	{
		for (int i = 0; i < 115; i++)
		{
			app.gchr_height[i] = new sbyte[4];
		}
		for (int i = 0; i < 12; i++)
		{
			app.ply_pos_buf[i] = new short[2];
		}
		for (int i = 0; i < 250; i++)
		{
			app.map_data[i] = new int[250];
			app.map_data_put[i] = new int[250];
			app.map_atr_cnt[i] = new sbyte[250];
			app.map_dat_height[i] = new sbyte[250];
		}
		for (int i = 0; i < 8; i++)
		{
			spc_key_buff[i] = new long[6];
		}
		for (int i = 0; i < 2; i++)
		{
			app.hako_nose_chr[i] = new sbyte[9];
		}
	}

	/// <summary>
	/// Reads up to 524288 bytes into any_buff and returns 0 on success, -1 otherwise.
	/// file_cash_buff refers to that same array, so one file is cached at a time and later writes
	/// to any_buff change it.
	/// </summary>
	int file_cash_set(string fname)
	{
		sbyte[] buff = Glb.Wk.game_system.gameLibWork.any_buff;
		int size = file_read(fname, buff, 0, 524288);
		int idx = -1;
		if (size > 0)
		{
			idx = 0;
			file_cash_buff = buff;
			file_cash_buff_size[idx] = size;
		}
		return idx;
	}

	/// <summary>
	/// fidx is ignored; there is only one buffer.
	/// </summary>
	sbyte[] file_cash_buff_get(int fidx)
	{
		return file_cash_buff;
	}

	int file_cash_size_get(int fidx)
	{
		return file_cash_buff_size[fidx];
	}

	/// <summary>
	/// Finds the map image whose name equals column 1 of the current map's atr table row; string ==
	/// compares contents. Returns -1 when none matches.
	/// </summary>
	int gctrl_map_png_idx_get(GameLib app)
	{
		int idx = -1;
		for (int i = 0; i < map_png_name_tbl.Length; i++)
		{
			if (map_atr_file_table[(int)app.scr_hensu[299]][1] == map_png_name_tbl[i])
			{
				idx = i;
				break;
			}
		}
		return idx;
	}

	void ship_btn_ctrl_init(GameLib app)
	{
		app.ship_btn_ctrl_typ = 0;
	}

	void ship_btn_ctrl(GameLib app, int tid)
	{
		// Only when scr_hensu[299] is 0. The low byte of scr_flg[37] is the ride state: on foot,
		// tid 2 gives 2 and tid 1 gives 3; riding states 1 and 4 give 1 when ship_oriru_chk is
		// nonzero.
		if (app.scr_hensu[299] == 0)
		{
			int ride = app.scr_flg[37] & 255;
			app.ship_btn_ctrl_typ = 0;
			if (ride == 0)
			{
				if (tid == 2)
				{
					app.ship_btn_ctrl_typ = 2;
				}
				else if (tid == 1)
				{
					app.ship_btn_ctrl_typ = 3;
				}
			}
			else if (ride == 1 || ride == 4)
			{
				if (ship_oriru_chk(app) != 0)
				{
					app.ship_btn_ctrl_typ = 1;
				}
			}
		}
		else if (app.ship_btn_ctrl_typ != 0)
		{
			app.ship_btn_ctrl_typ = 0;
		}
	}

	/// <summary>
	/// The ride state overrides the save-flag type 1: e.g. ride 4 gives 3 when button type 1 is set
	/// and 4 otherwise, and on foot button types 2 and 3 map to 2 and 6.
	/// </summary>
	int select_btn_typ_get(GameLib app)
	{
		int typ = 0;
		if (shared_data.sys_save[28] != 0 && shared_data.sys_save[31] == 0)
		{
			typ = 1;
		}
		int ride = app.scr_flg[37] & 255;
		if (ride == 2 || ride == 3)
		{
			typ = 5;
		}
		else if (ride == 4)
		{
			if (app.ship_btn_ctrl_typ == 1)
			{
				typ = 3;
			}
			else
			{
				typ = 4;
			}
		}
		else if (ride == 1)
		{
			if (app.ship_btn_ctrl_typ == 1)
			{
				typ = 7;
			}
		}
		else if (app.ship_btn_ctrl_typ == 2)
		{
			typ = 2;
		}
		else if (app.ship_btn_ctrl_typ == 3)
		{
			typ = 6;
		}
		return typ;
	}

	void select_btn_draw(GameLib app, int btnTyp, int wx, int wy, int alpha)
	{
		int push = 0;
		// Counts as pressed only while select is held and not_flip_cnt is 0.
		if (shared_data.not_flip_cnt == 0 && (shared_data.joy & _KEY_DIR_SELECT) != 0L)
		{
			push = 1;
		}
		if (btnTyp == 1)
		{
			int img;
			if (push != 0)
			{
				img = shared_data.sys_tex_font[1];
			}
			else
			{
				img = shared_data.sys_tex_font[0];
			}
			SprReqSub(img, wx, wy, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0, alpha, 100);
		}
		else if (btnTyp != 0)
		{
			// Types 2 to 7 map to patterns, e.g. 4 gives 129; type 0 draws nothing.
			int[] ptn_tbl = new int[]{-1, -1, 121, 120, 129, 130, 123, 122};
			int ptn = ptn_tbl[btnTyp];
			if (ptn != -1)
			{
				draw_ptn_sub2(app, ptn, wx, wy, 100, 100, 0, alpha, 100, 0, 0, 0, 0, 0, 0);
			}
		}
	}

	/// <summary>
	/// Each menu level holds three delegates: control, draw and return. delegate_idx is the stack
	/// depth.
	/// </summary>
	void menu_init()
	{
		for (int i = 0; i < menu_func_tbl.Length; i++)
		{
			menu_func_tbl[i] = new Delegate[3];
		}
		delegate_idx = 0;
	}

	void add_menu(Delegate func_ctrl, Delegate func_draw, Delegate func_ret)
	{
		// Save-sync state is reset on every call, even when the push is refused.
		Glb.Wk.game_system.gameLibWork.next_save_sync_flg = 0;
		Glb.Wk.game_system.gameLibWork.next_save_sync_mode = -1;
		// A push is ignored when the stack is full or the next slot is still occupied.
		if (delegate_idx < menu_func_tbl.Length && menu_func_tbl[delegate_idx][0] == null)
		{
			menu_func_tbl[delegate_idx][0] = func_ctrl;
			menu_func_tbl[delegate_idx][1] = func_draw;
			menu_func_tbl[delegate_idx][2] = func_ret;
			delegate_idx++;
		}
	}

	void kill_menu()
	{
		if (delegate_idx > 0)
		{
			menu_func_tbl[delegate_idx - 1][0] = null;
			menu_func_tbl[delegate_idx - 1][1] = null;
			menu_func_tbl[delegate_idx - 1][2] = null;
			delegate_idx--;
		}
	}

	/// <summary>
	/// idx selects the top level's delegate: 0 control, 1 draw, 2 return.
	/// </summary>
	void menu_exec(GameLib app, int idx)
	{
		if (delegate_idx > 0)
		{
			menu_func_tbl[delegate_idx - 1][idx].Invoke(app);
		}
	}

	void kill_menu_all()
	{
		while (delegate_idx > 0)
		{
			kill_menu();
		}
	}

	/// <summary>
	/// Calls the top return delegate until the stack is empty. Each must pop its level, for example
	/// through kill_menu, or the loop does not end. Afterwards flag 16 is cleared and the map
	/// redraw is requested.
	/// </summary>
	void kill_menu_ret_all(GameLib app)
	{
		while (delegate_idx > 0)
		{
			menu_func_tbl[delegate_idx - 1][2].Invoke(app);
		}
		shared_data.mnuFlg &= ~16;
		app.map_rewrite_flg = 1;
		app.sftKeyChg = 0;
		app.sftKeyChg2 = 0;
	}

	/// <summary>
	/// Colour 1 when num is below num2, 3 when above, 0 when equal: 12 against 10 gives 3.
	/// </summary>
	void para_num_draw(GameLib app, int num, int num2, int x, int y)
	{
		int color = 0;
		if (num - num2 < 0)
		{
			color = 1;
		}
		else if (num - num2 > 0)
		{
			color = 3;
		}
		draw_kazu_img(app, num, 1, x, y, color, 0);
	}
}
