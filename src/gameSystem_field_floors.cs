using UnityEngine;

// Field map work: hit tests against the map, moving and fixed floors, the camera path, and
// the special (pushable and liftable) characters whose places are kept per map.
public partial class gameSystem
{
	public partial class GameLib
	{
		// Moving-floor characters of the current map (move type 5), which also count as fixed
		// floor while they stand over a tile.
		public short[] kotei_flo_chr = new short[16];
		// Characters riding the moving floor that mov_flor_hit_chk last looked at.
		public short[] mov_flor_rider = new short[8];
		public int mov_flor_rider_cnt;
		// Places of special characters kept per map and place: map, place, character, x, y.
		public short[][] sp_chr_save_tbl = new short[64][];
		public int sp_chr_save_cnt;
	}

	//--------------------------------
	// マップ当たり判定
	//--------------------------------

	/// <summary>
	/// True when map cell (mx, my) lies past the right or bottom edge of the loaded map (the
	/// callers test negative positions themselves).
	/// </summary>
	private bool map_over_chk(GameLib app, int num, int mx, int my)
	{
		return mx >= app.map_size_x || my >= app.map_size_y;
	}

	/// <summary>
	/// 1 when the cell under pixel (x, y) is dry walkable ground for character num (no wall and
	/// no water); 0 otherwise, also off the map.
	/// </summary>
	private int land_hit_chk(GameLib app, int num, int x, int y)
	{
		if (x < 0 || y < 0)
		{
			return 0;
		}
		int mx = x / 60;
		int my = y / 60;
		if (map_over_chk(app, num, mx, my))
		{
			return 0;
		}
		int hit = map_hit_get(app, num, mx, my);
		if (hit < app.atrWlk[1] && app.map_hit_umi == 0)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Looks for living characters whose box overlaps num's box placed at (x, y). mode 0 tests
	/// their present places, any other mode the places they are moving to. The hit count goes
	/// to squ_hit_cnt; the highest index hit is returned, or -1.
	/// </summary>
	private int squ_hit_chk(GameLib app, int num, int x, int y, int mode)
	{
		int ret = -1;
		int w = app.gchr_atr_size_x[num];
		int h = app.gchr_atr_size_y[num];
		app.squ_hit_cnt = 0;
		for (int i = 0; i < app.eveChrCnt; i++)
		{
			if (i == num || app.gchr_flg[i] == 0 || !gchr_chk_life(app, i))
			{
				continue;
			}
			int cx = (mode == 0) ? app.gchr_x[i] : app.gchr_object_x[i];
			int cy = (mode == 0) ? app.gchr_y[i] : app.gchr_object_y[i];
			if (x < cx + app.gchr_atr_size_x[i] && cx < x + w && y < cy + app.gchr_atr_size_y[i] && cy < y + h)
			{
				app.squ_hit_cnt++;
				ret = i;
			}
		}
		return ret;
	}

	/// <summary>
	/// True when the centre of character num's box lies inside warp i, so a warp is only taken
	/// once the character has stepped well onto it.
	/// </summary>
	private bool worp_area_in_chk(GameLib app, int num, int i)
	{
		int cx = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2;
		int cy = app.gchr_y[num] + app.gchr_atr_size_y[num] / 2;
		return cx >= app.worp_x[i] && cx < app.worp_x[i] + app.worp_atr_size_x[i]
			&& cy >= app.worp_y[i] && cy < app.worp_y[i] + app.worp_atr_size_y[i];
	}

	/// <summary>
	/// Per-frame step toward a point diff away, at most speed long (diff itself when closer).
	/// </summary>
	private int ply_mov_add_get(GameLib app, int diff, int speed)
	{
		if (speed < 0)
		{
			speed = -speed;
		}
		if (diff > speed)
		{
			return speed;
		}
		if (diff < -speed)
		{
			return -speed;
		}
		return diff;
	}

	/// <summary>
	/// Corner slide (ぬるズリ) for a blocked straight move in direction ac: when the character
	/// is off the 60-unit grid across its way and the lane it would be lined up with is open,
	/// the move becomes a slide toward that lane. nuru_xw/nuru_yw get the slide target and
	/// nuru_vec its direction. Returns 0 for no slide, 1 for a slide, 2 when the lane is open but
	/// the slide step itself is blocked.
	/// </summary>
	private int chr_nuru_move_chk(GameLib app, int num, sbyte ac, int speed)
	{
		int x = app.gchr_x[num];
		int y = app.gchr_y[num];
		int ofs, lx, ly, vec;
		if (speed <= 0 || ac > 3)
		{
			return 0;
		}
		if ((ac & 1) == 0)
		{
			// Moving along x: the slide runs along y.
			ofs = y % 60;
			if (ofs == 0)
			{
				return 0;
			}
			lx = x;
			if (ofs < 30)
			{
				ly = y - ofs;
				vec = 1;
			}
			else
			{
				ly = y + 60 - ofs;
				vec = 3;
			}
		}
		else
		{
			ofs = x % 60;
			if (ofs == 0)
			{
				return 0;
			}
			ly = y;
			if (ofs < 30)
			{
				lx = x - ofs;
				vec = 2;
			}
			else
			{
				lx = x + 60 - ofs;
				vec = 0;
			}
		}
		// The lane must let the character on one step.
		int fx = lx + muki_spd_x_get(app, ac, 60);
		int fy = ly + muki_spd_y_get(app, ac, 60);
		if (fx < 0 || fy < 0 || mov_hit_chk(app, num, (short)fx, (short)fy, ac, 0) >= app.atrWlk[1])
		{
			return 0;
		}
		app.nuru_vec = vec;
		app.nuru_xw = (short)(x + ply_mov_add_get(app, lx - x, speed));
		app.nuru_yw = (short)(y + ply_mov_add_get(app, ly - y, speed));
		if (mov_hit_chk(app, num, app.nuru_xw, app.nuru_yw, (sbyte)vec, 0) >= app.atrWlk[1])
		{
			return 2;
		}
		return 1;
	}

	//--------------------------------
	// 固定床・移動床
	//--------------------------------

	private void kotei_flo_init(GameLib app)
	{
		app.kotei_flo_cnt = 0;
		app.mov_flor_rider_cnt = 0;
	}

	/// <summary>
	/// 1 when map cell (mx, my) is covered by a moving floor, which carries the player over
	/// water and holes; 0 otherwise.
	/// </summary>
	private int kotei_flo_chk(GameLib app, int mx, int my)
	{
		int px = mx * 60 + 30;
		int py = my * 60 + 30;
		for (int i = 0; i < app.kotei_flo_cnt; i++)
		{
			int c = app.kotei_flo_chr[i];
			if (app.gchr_flg[c] == 0 || app.gchr_move_type[c] != 5 || !gchr_chk_life(app, c))
			{
				continue;
			}
			if (px >= app.gchr_x[c] && px < app.gchr_x[c] + app.gchr_atr_size_x[c]
				&& py >= app.gchr_y[c] && py < app.gchr_y[c] + app.gchr_atr_size_y[c])
			{
				return 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Sets up moving floor num: it is a floor (attribute type 2), starts its run at once, keeps
	/// its speed as the base speed for mov_flor_flg_chk, and joins the fixed-floor list.
	/// </summary>
	private void mov_flor_init(GameLib app, int num)
	{
		app.gchr_atr_type[num] = 2;
		app.gchr_think_cnt[num] = 0;
		app.gchr_bas_spd[num] = (short)app.gchr_spd[num];
		for (int i = 0; i < app.kotei_flo_cnt; i++)
		{
			if (app.kotei_flo_chr[i] == num)
			{
				return;
			}
		}
		if (app.kotei_flo_cnt < app.kotei_flo_chr.Length)
		{
			app.kotei_flo_chr[app.kotei_flo_cnt++] = (short)num;
		}
		// The player's floor test (mov_flo_dis_chk) runs only while the map has floors.
		app.flo_idx_max++;
	}

	/// <summary>
	/// Before floor num leaves (x, y), its present place: notes the characters standing on it
	/// (mov_flo_dis_chk finds num under them), for mov_flor_think to carry along. mode 0 takes
	/// every living character, any other mode only the party. Returns how many were found.
	/// </summary>
	private int mov_flor_hit_chk(GameLib app, int num, int x, int y, int mode)
	{
		app.mov_flor_rider_cnt = 0;
		int max = (mode == 0) ? app.eveChrCnt : 2;
		for (int c = 0; c < max; c++)
		{
			if (c == num || app.gchr_flg[c] == 0 || app.gchr_move_type[c] == 5 || !gchr_chk_life(app, c))
			{
				continue;
			}
			if (app.gchr_x[c] != app.gchr_object_x[c] || app.gchr_y[c] != app.gchr_object_y[c])
			{
				continue;
			}
			if (mov_flo_dis_chk(app, c, 0, 0) == num && app.mov_flor_rider_cnt < app.mov_flor_rider.Length)
			{
				app.mov_flor_rider[app.mov_flor_rider_cnt++] = (short)c;
			}
		}
		return app.mov_flor_rider_cnt;
	}

	/// <summary>
	/// Floor num has been sent to (x, y): the riders noted by mov_flor_hit_chk get the same
	/// move at the floor's speed.
	/// </summary>
	private void mov_flor_think(GameLib app, int num, int x, int y)
	{
		int dx = x - app.gchr_x[num];
		int dy = y - app.gchr_y[num];
		for (int i = 0; i < app.mov_flor_rider_cnt; i++)
		{
			int c = app.mov_flor_rider[i];
			app.gchr_object_x[c] = (short)(app.gchr_x[c] + dx);
			app.gchr_object_y[c] = (short)(app.gchr_y[c] + dy);
			app.gchr_spd[c] = app.gchr_spd[num];
			if (c < 2)
			{
				app.ply_fmov_x[c] = app.gchr_x[c] * 65536;
				app.ply_fmov_y[c] = app.gchr_y[c] * 65536;
			}
		}
		app.mov_flor_rider_cnt = 0;
	}

	/// <summary>
	/// A stopped floor starts again at its base speed once the player stands on it.
	/// </summary>
	private void mov_flor_flg_chk(GameLib app, int num)
	{
		if (app.gchr_bas_spd[num] <= 0)
		{
			return;
		}
		int p = app.plyIdx;
		if (app.gchr_x[p] == app.gchr_object_x[p] && app.gchr_y[p] == app.gchr_object_y[p]
			&& mov_flo_dis_chk(app, p, 0, 0) == num)
		{
			app.gchr_spd[num] = app.gchr_bas_spd[num];
			app.gchr_think_cnt[num] = 0;
		}
	}

	//--------------------------------
	// 視点スクロール
	//--------------------------------

	/// <summary>
	/// Runs the camera path (script movers 200 and 201) while the view is detached from the
	/// player (scr_flg[KEY_DIR_1]): each waypoint becomes view_object, the view travels to it at
	/// the waypoint's speed, waits, and the path ends like a character's.
	/// </summary>
	private void view_scrl_ctrl(GameLib app)
	{
		int cam = 200;
		int idx = move_chr_chk(app, cam);
		if (idx < 0)
		{
			cam = 201;
			idx = move_chr_chk(app, cam);
		}
		if (idx >= 0 && app.view_x == app.view_object_x && app.view_y == app.view_object_y)
		{
			if (app.move_wait_time[idx] > 0)
			{
				app.move_wait_time[idx]--;
			}
			else if (app.move_pos_idx[idx] < app.move_pos_cnt[idx])
			{
				app.view_object_x = app.move_pos_x[idx][app.move_pos_idx[idx]];
				app.view_object_y = app.move_pos_y[idx][app.move_pos_idx[idx]];
				app.view_spd = app.move_spd[idx][app.move_pos_idx[idx]];
				if (app.move_jmp[idx][app.move_pos_idx[idx]] != 0)
				{
					app.view_x = app.view_object_x;
					app.view_y = app.view_object_y;
				}
				app.move_wait_time[idx] = app.move_wait[idx][app.move_pos_idx[idx]];
				app.move_pos_idx[idx]++;
			}
			else if (app.move_lop_flg[idx] != 0)
			{
				app.move_pos_idx[idx] = 0;
			}
			else
			{
				move_chr_kill(app, cam);
			}
		}
		if (app.view_x != app.view_object_x || app.view_y != app.view_object_y)
		{
			int spd = app.view_spd;
			if (spd <= 0)
			{
				spd = KEY_DIR_3;
			}
			int dx = app.view_object_x - app.view_x;
			int dy = app.view_object_y - app.view_y;
			int dis = sub_dis_get(app, app.view_x, app.view_y, app.view_object_x, app.view_object_y);
			if (dis <= spd)
			{
				app.view_x = app.view_object_x;
				app.view_y = app.view_object_y;
			}
			else
			{
				app.view_x += dx * spd / dis;
				app.view_y += dy * spd / dis;
			}
			app.map_rewrite_flg = 1;
		}
	}

	/// <summary>
	/// Leaving for another map from area area (scr_hensu[260]): the area is kept as the
	/// player's last place, which the warp map marks (scr_hensu[258]); an area outside the
	/// world point list clears the mark.
	/// </summary>
	private void set_map_pos(GameLib app, int area)
	{
		if (area >= 0 && area < world_point_tbl.Length)
		{
			app.scr_hensu[258] = (short)area;
		}
		else
		{
			app.scr_hensu[258] = -1;
		}
	}

	//--------------------------------
	// 特殊キャラクター位置の保存
	//--------------------------------

	private int sp_chr_save_idx_get(GameLib app, int map, int pla, int num)
	{
		for (int i = 0; i < app.sp_chr_save_cnt; i++)
		{
			short[] e = app.sp_chr_save_tbl[i];
			if (e[0] == map && e[1] == pla && e[2] == num)
			{
				return i;
			}
		}
		return -1;
	}

	private void sp_chr_save_set(GameLib app, int map, int pla, int num, int x, int y)
	{
		int i = sp_chr_save_idx_get(app, map, pla, num);
		if (i < 0)
		{
			if (app.sp_chr_save_cnt >= app.sp_chr_save_tbl.Length)
			{
				return;
			}
			i = app.sp_chr_save_cnt++;
			app.sp_chr_save_tbl[i] = new short[5];
		}
		short[] e = app.sp_chr_save_tbl[i];
		e[0] = (short)map;
		e[1] = (short)pla;
		e[2] = (short)num;
		e[3] = (short)x;
		e[4] = (short)y;
	}

	/// <summary>
	/// Keeps where every special character (type 4) of map/place now stands, so they come
	/// back there when the map is made again.
	/// </summary>
	private void sp_chr_save(GameLib app, int map, int pla)
	{
		for (int i = 0; i < app.eveChrCnt; i++)
		{
			if (app.gchr_flg[i] != 0 && app.gchr_char_type[i] == 4)
			{
				sp_chr_save_set(app, map, pla, i, app.gchr_object_x[i], app.gchr_object_y[i]);
			}
		}
	}

	/// <summary>
	/// Making special character num: a place kept for it on this map/place puts it there.
	/// </summary>
	private void sp_chr_req(GameLib app, int num)
	{
		int i = sp_chr_save_idx_get(app, app.scr_hensu[299], app.scr_hensu[300], num);
		if (i < 0)
		{
			return;
		}
		short x = app.sp_chr_save_tbl[i][3];
		short y = app.sp_chr_save_tbl[i][4];
		app.gchr_x[num] = app.gchr_old_x[num] = app.gchr_object_x[num] = x;
		app.gchr_y[num] = app.gchr_old_y[num] = app.gchr_object_y[num] = y;
	}

	/// <summary>
	/// Special character num finished a push or warp: its new place is kept for this map.
	/// </summary>
	private void sp_chr_hensu_set(GameLib app, int num)
	{
		if (app.gchr_char_type[num] == 4)
		{
			sp_chr_save_set(app, app.scr_hensu[299], app.scr_hensu[300], num, app.gchr_object_x[num], app.gchr_object_y[num]);
		}
	}

	/// <summary>
	/// A carried character has been put down (mode 0) or thrown down (mode 1) on map/place: its
	/// place is kept, and the script flag tied to lifting it is raised.
	/// </summary>
	private void chr_lift_save(GameLib app, int map, int pla, int num, int mode)
	{
		if (app.gchr_char_type[num] == 4 || mode != 0)
		{
			sp_chr_save_set(app, map, pla, num, app.gchr_object_x[num], app.gchr_object_y[num]);
		}
		lift_chr_flg_set(app, num);
	}

	/// <summary>
	/// Once per map load, the map's warp records (map_worp, from its file 3) become the warps that
	/// the hit checks read: x, y, w, h in cells to a pixel rectangle, the direction, the height and
	/// up to 4 parameters (1: a map; 3: x, y, direction; 4: x, y, direction, map; x and y in cells
	/// to pixels). A warp is off until the map's character table turns it on.
	/// </summary>
	private void gctrl_map_worp_make(GameLib app)
	{
		app.worp_chr_cnt = app.map_worp_cnt;
		for (int i = 0; i < app.worp_chr_cnt; i++)
		{
			sbyte[] w = app.map_worp[i];
			app.worp_x[i] = (short)((w[0] & 0xff) * 60);
			app.worp_y[i] = (short)((w[1] & 0xff) * 60);
			app.worp_atr_size_x[i] = (w[2] & 0xff) * 60;
			app.worp_atr_size_y[i] = (w[3] & 0xff) * 60;
			app.worp_muki[i] = w[4];
			app.worp_height[i] = w[5];
			app.worp_para_cnt[i] = w[6];
			for (int j = 0; j < 4; j++)
			{
				app.worp_para[i][j] = (w[7 + j] & 0xff) * (j < 2 && w[6] >= 3 ? 60 : 1);
			}
			app.worp_flg[i] = 0;
			app.worp_map_name[i] = app.worp_bit_num[i] = 0;
			app.worp_x_ofs[i] = app.worp_y_ofs[i] = 0;
		}
		app.map_worp_make_flg = 1;
	}

	//--------------------------------
	// マップキャラクター作成
	//--------------------------------

	/// <summary>
	/// Applies the make lists that scr_action_chk filled for the map's label: slot i of the main
	/// list is made from entry i and released while its entry is 0 (a character already standing
	/// is left where it is), warp entries turn on or off, monster and object slots are made or
	/// released.
	/// </summary>
	private void char_make_ctrl(GameLib app)
	{
		if (app.map_worp_make_flg == 0)
		{
			gctrl_map_worp_make(app);
		}
		app.eveChrCnt = app.makFlgCnt;
		for (int i = 0; i < app.makFlgCnt; i++)
		{
			if (app.makFlgIdx[i] == 0)
			{
				app.gchr_flg[i] = 0;
				app.gchr_flg2[i] = 0;
			}
			else if ((app.gchr_flg[i] & 1) == 0)
			{
				gchr_make_entry(app, i, app.makFlgIdx[i]);
			}
		}
		for (int i = 0; i < app.makWorpCnt && i < app.worp_chr_cnt; i++)
		{
			if (app.makWorpIdx[i] == 0)
			{
				app.worp_flg[i] = 0;
			}
			else if (app.worp_flg[i] == 0)
			{
				app.worp_flg[i] = 1;
			}
		}
		mst_make_ctrl(app);
		sub_obj_make_ctrl(app);
		app.map_rewrite_flg = 1;
	}

	/// <summary>
	/// Makes slot j from the 13-byte block header at wk, mapped onto gchr_Chara.
	/// </summary>
	private void gchr_make_entry(GameLib app, int j, int wk)
	{
		// The byte at wk+3 packs two 4-bit values; masking after the shift drops the sign
		// extension. For example, 0xA3 (-93 as sbyte) gives 10 and 3.
		sbyte wk3 = (sbyte)get_byte_code(app, wk + 3);
		gchr_Chara(app, j,
					(short)get_byte_code(app, wk + 4),
					(short)get_byte_code(app, wk + 5),
					(sbyte)get_byte_code(app, wk + 1),
					(sbyte)get_byte_code(app, wk + 2),
					(sbyte)((wk3 >> 4) & 0x0F),
					(sbyte)(wk3 & 0x0F),
					(short)get_byte_code(app, wk + 6),
					(short)get_byte_code(app, wk + 7),
					(short)get_byte_code(app, wk + 8),
					(short)get_byte_code(app, wk + 9),
					(short)get_byte_code(app, wk + 10),
					(sbyte)get_byte_code(app, wk + 11),
					(sbyte)get_byte_code(app, wk + 12),
					0, -1, 0);
	}

	/// <summary>
	/// Monster slots from mst_chr_idx, made and released from makMstIdx as sub_obj_make_ctrl
	/// does the object slots.
	/// </summary>
	private void mst_make_ctrl(GameLib app)
	{
		app.mst_chr_cnt = app.makMstCnt;
		for (int i = 0; i < app.mst_chr_cnt; i++)
		{
			int j = i + app.mst_chr_idx;
			if (j >= 115)
			{
				break;
			}
			gchr_make_release(app, j, app.makMstIdx[i]);
		}
	}
}
