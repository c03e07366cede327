using UnityEngine;

// Player actions on the field (lift, throw, drop, jump, fall), the party trail buffer and the
// battle fighters' random steps.
public partial class gameSystem
{
	//--------------------------------
	// プレイヤーアクション
	//--------------------------------

	/// <summary>
	/// Action key on character chr. While chr is carried (scr_hensu[1394] bit 4 or 8) it is
	/// thrown if chr_throw_chk finds a landing place: straight up or down (6) when the player
	/// faces along y, in an arc (7) otherwise. Otherwise the partner or a weighted character
	/// touching the player's front is lifted (5). Returns 0 when no action applies.
	/// </summary>
	private int ply_act_chk(GameLib app, int chr)
	{
		int ply = app.plyIdx;
		if (chr < 0 || chr == ply || app.gchr_flg[chr] == 0)
		{
			return 0;
		}
		int muki = app.gchr_muki[ply] & 3;
		if ((app.scr_hensu[1394] & 12) != 0)
		{
			if (app.ply_act_num != chr)
			{
				return 0;
			}
			if (chr_throw_chk(app, chr, ply_act_kyori_tbl[app.gchr_weight[chr] % 10], 0) == 1)
			{
				return ((muki & 1) == 1) ? 6 : 7;
			}
			return 0;
		}
		// Anything other than the partner needs a weight (its last digit) to be lifted, as the
		// lift target search asks.
		if (chr >= 2 && app.gchr_weight[chr] % 10 <= 0)
		{
			return 0;
		}
		if (chr_wid_range_chk(app, ply, chr, muki, 8) == 0)
		{
			return 0;
		}
		return 5;
	}

	/// <summary>
	/// Starts action type on character num. 2/3 walk back onto the point in ply_act_mov_pos,
	/// 5 lifts num onto the player, 6/7 throw the carried num (straight / in an arc) to the point
	/// chr_throw_chk left, 8 sets the rejoined partner back on the trail, 9 lets the carried
	/// character down to the player's feet, 10 is the jump from a take-off board to the point
	/// ply_jump_chk left (flown as 6 or 7), 11 and up are the slide into a hole followed by the
	/// fall and the restart at the fall's warp point. ply_act_go runs the action each frame and
	/// ply_act_end closes it.
	/// </summary>
	private void ply_act_init(GameLib app, int num, int type)
	{
		int ply = app.plyIdx;
		int area2 = (num < 2) ? (num + 1) << 1 : 0;
		int dx, dy;
		app.ply_act_time_out = 0;
		app.gchr_spd_x[num] = app.gchr_spd_y[num] = 0;
		switch (type)
		{
		case 2:
		case 3:
			// ply_act_go aims the bottom-centre pixel at the point, eight steps to go.
			dx = app.ply_act_mov_pos[area2] - (app.gchr_x[num] + app.gchr_atr_size_x[num] / 2);
			dy = app.ply_act_mov_pos[area2 + 1] - (app.gchr_y[num] + app.gchr_atr_size_y[num] - 1);
			app.gchr_spd_x[num] = dx * KEY_DIR_20 / 8;
			app.gchr_spd_y[num] = dy * KEY_DIR_20 / 8;
			app.ply_act_flg = type;
			break;
		case 5:
			// Lifted: num rides on the player from now on (see the end of ply_act_go).
			app.old_ply_act_num = app.ply_act_num;
			app.ply_act_num = num;
			app.scr_hensu[1394] |= (short)((num < 2) ? 4 : 8);
			app.gchr_x[num] = app.gchr_object_x[num] = app.gchr_x[ply];
			app.gchr_y[num] = app.gchr_object_y[num] = (short)(app.gchr_y[ply] - app.gchr_atr_size_y[ply] + 8);
			if (num < 2)
			{
				app.ply_fmov_x[num] = app.gchr_x[num] << 16;
				app.ply_fmov_y[num] = app.gchr_y[num] << 16;
			}
			app.ply_act_flg = -1;
			break;
		case 6:
		case 7:
			// The carried num is thrown to the point chr_throw_chk left.
			app.ply_act_num = num;
			app.scr_hensu[1394] &= (short)~12;
			ply_act_fly_set(app, num, ply, area2, type);
			snd_req_sub(app, KEY_DIR_20, 1);
			break;
		case 8:
			// The partner joins the leader again: it stands on the leader's place and the trail
			// starts over from there.
			app.gchr_x[app.ply_sub_num] = app.gchr_object_x[app.ply_sub_num] = app.gchr_object_x[ply];
			app.gchr_y[app.ply_sub_num] = app.gchr_object_y[app.ply_sub_num] = app.gchr_object_y[ply];
			if (app.ply_sub_num < 2)
			{
				app.ply_fmov_x[app.ply_sub_num] = app.gchr_x[app.ply_sub_num] << 16;
				app.ply_fmov_y[app.ply_sub_num] = app.gchr_y[app.ply_sub_num] << 16;
			}
			app.gchr_muki[app.ply_sub_num] = app.gchr_muki[ply];
			ply_buf_chg(app, app.gchr_object_x[ply], app.gchr_object_y[ply], 0);
			app.ply_act_flg = -1;
			break;
		case 9:
			// The carried character (ply_act_num) comes down at its own speed.
			if (app.ply_act_num < 0)
			{
				app.ply_act_num = num;
			}
			app.ply_act_flg = 9;
			break;
		case 10:
			// Jump from the take-off board to the point ply_jump_chk left: flown like a throw,
			// straight along y or in an arc along x. ply_act_go lands it through the take-off
			// board branch (scr_hensu[1394] bit 16), which ends the action without a partner
			// change.
			ply_act_fly_set(app, num, ply, area2, ((app.ply_sub_jmp_vec & 1) == 1) ? 6 : 7);
			break;
		default:
		{
			// 11 and up: slide onto the hole cell (the one under the body centre when that is a
			// hole, else the next one ahead), then fall.
			int cx = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2;
			int cy = app.gchr_y[num] + app.gchr_atr_size_y[num] / 2;
			int hm = app.gchr_muki[num] & 3;
			if (cx >= 0 && cy >= 0 && cx / 60 < app.map_size_x && cy / 60 < app.map_size_y && nul_floor_chk(app, cx, cy))
			{
				cx += muki_spd_x_get(app, hm, 60);
				cy += muki_spd_y_get(app, hm, 60);
			}
			int tx = cx / 60 * 60 + (60 - app.gchr_atr_size_x[num]) / 2;
			int ty = cy / 60 * 60 + (60 - app.gchr_atr_size_y[num]) / 2;
			ply_act_move_set(app, num, area2, tx, ty);
			app.ply_act_num = num;
			app.ply_act_flg = type;
			break;
		}
		}
		if (app.ply_act_flg > 0)
		{
			// ply_act_end clears this bit again on the character that acts.
			int actor = (type == 9 && app.ply_act_num >= 0) ? app.ply_act_num : num;
			app.gchr_flg[actor] |= 64;
		}
	}

	/// <summary>
	/// Sets num flying for action type 6 (along y: up to an apex, high when the thrower faces
	/// up, a short hop when it faces down, then down onto the point) or 7 (an arc along x of 5
	/// frames, 6 from three cells and 7 from four), the way the bomb throw does it. The landing
	/// point is already in ply_act_mov_pos.
	/// </summary>
	private void ply_act_fly_set(GameLib app, int num, int ply, int area2, int type)
	{
		int muki = app.gchr_muki[ply] & 3;
		if (num == ply)
		{
			muki = app.ply_sub_jmp_vec & 3;
		}
		app.throw_ofs = 0;
		if (type == 6)
		{
			app.ply_act_mov_sub[area2] = app.gchr_x[ply];
			if (muki == 1)
			{
				app.ply_act_mov_sub[area2 + 1] = (short)(app.gchr_y[ply] - KEY_ALL_WORK_IDX - KEY_DIR_3);
				app.gchr_spd_y[num] = -10;
			}
			else
			{
				app.ply_act_mov_sub[area2 + 1] = (short)(app.gchr_y[ply] - KEY_DIR_3);
				app.gchr_spd_y[num] = -5;
			}
		}
		else
		{
			int dist = app.gchr_x[num] - app.ply_act_mov_pos[area2];
			if (dist < 0)
			{
				dist = -dist;
			}
			dist /= 60;
			app.throw_ofs = app.gchr_y[ply] - app.gchr_y[num];
			app.ply_act_ach_cnt = 0;
			app.ply_act_ach_max = 5;
			if (dist >= 4)
			{
				app.ply_act_ach_max = 7;
			}
			else if (dist >= 3)
			{
				app.ply_act_ach_max = 6;
			}
			app.gchr_spd_x[num] = (app.ply_act_mov_pos[area2] - app.gchr_object_x[num]) / app.ply_act_ach_max;
		}
		app.ply_act_flg = type;
	}

	/// <summary>
	/// Aims num at top-left point (tx, ty) for the hole actions (11 and up): the point
	/// goes to ply_act_mov_pos, the speed (times KEY_DIR_20) covers it in six frames, and the
	/// distance and fall state start fresh.
	/// </summary>
	private void ply_act_move_set(GameLib app, int num, int area2, int tx, int ty)
	{
		app.ply_act_mov_pos[area2] = (short)tx;
		app.ply_act_mov_pos[area2 + 1] = (short)ty;
		app.gchr_spd_x[num] = (tx - app.gchr_x[num]) * KEY_DIR_20 / 6;
		app.gchr_spd_y[num] = (ty - app.gchr_y[num]) * KEY_DIR_20 / 6;
		app.inhala_dis = sub_dis_get(app, app.gchr_x[num], app.gchr_y[num], tx, ty) + 1;
		app.chr_eve_fal_siz = 0;
		app.draw_fall_line = 0;
		if (num < 2)
		{
			app.draw_fall_line_fall[num] = 0;
		}
	}

	//--------------------------------
	// 追従ルート
	//--------------------------------

	/// <summary>
	/// Puts the whole trail on (x, y), so a follower starts again from that point. Any other
	/// mode only adds (x, y) as the newest entry.
	/// </summary>
	private void ply_buf_chg(GameLib app, int x, int y, int mode)
	{
		int max = app.ply_pos_buf.Length;
		if (mode == 0)
		{
			for (int i = 0; i < max; i++)
			{
				app.ply_pos_buf[i][0] = (short)x;
				app.ply_pos_buf[i][1] = (short)y;
			}
		}
		else
		{
			ply_buf_push(app, x, y);
		}
	}

	/// <summary>
	/// Records the player's step: the trail moves back one entry and the player's position
	/// becomes the newest (last) entry.
	/// </summary>
	private void ply_buf_update(GameLib app)
	{
		ply_buf_push(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);
	}

	private void ply_buf_push(GameLib app, int x, int y)
	{
		int max = app.ply_pos_buf.Length;
		for (int i = 0; i < max - 1; i++)
		{
			app.ply_pos_buf[i][0] = app.ply_pos_buf[i + 1][0];
			app.ply_pos_buf[i][1] = app.ply_pos_buf[i + 1][1];
		}
		app.ply_pos_buf[max - 1][0] = (short)x;
		app.ply_pos_buf[max - 1][1] = (short)y;
	}

	//--------------------------------
	// 戦闘ランダム移動
	//--------------------------------

	/// <summary>
	/// While ran_move_mode is on, each of the seven enemy entries with a point waits out
	/// ran_move_wait and then steps its fighter to the point (screen position) in four frames.
	/// The mode ends when no entry is left.
	/// </summary>
	private void rnd_mov_chk(GameLib app)
	{
		if (app.ran_move_mode == 0)
		{
			return;
		}
		int left = 0;
		for (int i = 0; i < 7; i++)
		{
			if (app.ran_move_tag_pos[i][0] == -1)
			{
				continue;
			}
			int idx = shared_data.btl_ply_max + i;
			if (idx >= app.btl_chr_max)
			{
				app.ran_move_tag_pos[i][0] = app.ran_move_tag_pos[i][1] = -1;
				continue;
			}
			if (app.ran_move_wait[i] > 0)
			{
				app.ran_move_wait[i]--;
				left++;
				continue;
			}
			if (app.btl_chr_move_req_mode[idx][0] != -1)
			{
				left++;
				continue;
			}
			chr_move_req(app, idx, app.ran_move_tag_pos[i][0], app.ran_move_tag_pos[i][1], 0, 4, 0, 0);
			app.ran_move_tag_pos[i][0] = app.ran_move_tag_pos[i][1] = -1;
		}
		if (left == 0)
		{
			app.ran_move_mode = 0;
		}
	}
}
