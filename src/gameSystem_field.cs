using UnityEngine;

// Field work: scripted movers (move_chr_*), the battle move requests, and the sound and
// small-buffer helpers that the field and battle scripts share.
public partial class gameSystem
{
	public partial class GameLib
	{
		/// <summary>
		/// Which character each of the 16 move slots drives; -1 marks a free slot. The slot
		/// tables themselves (move_pos_x ... move_cmd_para) are sized 16 in the work setup.
		/// </summary>
		public short[] move_chr_idx = new short[16];
	}

	//--------------------------------
	// 移動スクリプト管理
	//--------------------------------

	/// <summary>
	/// Frees every move slot. Called when a map's characters are set up again.
	/// </summary>
	private void move_chr_init(GameLib app)
	{
		for (int i = 0; i < app.move_chr_idx.Length; i++)
		{
			app.move_chr_idx[i] = -1;
			app.move_pos_idx[i] = 0;
			app.move_pos_cnt[i] = 0;
			app.move_wait_time[i] = 0;
			app.move_lop_flg[i] = 0;
			app.move_alpha_spd[i] = 0;
		}
		app.move_chr_cnt = 0;
		app.move_act_flg = 0;
		app.move_lop_chr = -1;
		app.move_aft_eve = -1;
		app.npc_eve_req = -1;
	}

	/// <summary>
	/// Returns the move slot driving character num, or -1 when num has no script path.
	/// </summary>
	private int move_chr_chk(GameLib app, int num)
	{
		for (int i = 0; i < app.move_chr_idx.Length; i++)
		{
			if (app.move_chr_idx[i] == num)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the slot for num, taking a free one when num has none yet; -1 when all 16 slots
	/// are in use. A new slot counts into move_chr_cnt.
	/// </summary>
	private int move_chr_make_idx_get(GameLib app, int num)
	{
		int i = move_chr_chk(app, num);
		if (i >= 0)
		{
			return i;
		}
		for (i = 0; i < app.move_chr_idx.Length; i++)
		{
			if (app.move_chr_idx[i] == -1)
			{
				app.move_chr_idx[i] = (short)num;
				app.move_pos_idx[i] = 0;
				app.move_pos_cnt[i] = 0;
				app.move_wait_time[i] = 0;
				app.move_lop_flg[i] = 0;
				app.move_alpha_spd[i] = 0;
				app.move_chr_cnt++;
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Ends num's script path: the slot is freed and a field character (below 115) gets back the
	/// speed it had when the path was made.
	/// </summary>
	private void move_chr_kill(GameLib app, int num)
	{
		int i = move_chr_chk(app, num);
		if (i < 0)
		{
			return;
		}
		if (num < 115)
		{
			app.gchr_spd[num] = (short)app.move_chr_spd_mem[i];
		}
		app.move_chr_idx[i] = -1;
		app.move_pos_idx[i] = 0;
		app.move_pos_cnt[i] = 0;
		app.move_wait_time[i] = 0;
		app.move_lop_flg[i] = 0;
		app.move_alpha_spd[i] = 0;
		if (app.move_lop_chr == num)
		{
			app.move_lop_chr = -1;
		}
		if (app.move_chr_cnt > 0)
		{
			app.move_chr_cnt--;
		}
	}

	/// <summary>
	/// True while character num follows a script path (its thinking is then run by gchr_think).
	/// </summary>
	private bool move_char_chk(GameLib app, int num)
	{
		return move_chr_chk(app, num) != -1;
	}

	/// <summary>
	/// True while the player character num is driven by a script path; its own input is then
	/// ignored.
	/// </summary>
	private bool move_play_chk(GameLib app, int num)
	{
		return move_chr_chk(app, num) != -1;
	}

	//--------------------------------
	// 戦闘キャラクター移動
	//--------------------------------

	/// <summary>
	/// Asks fighter idx to slide to (x, y) in time frames. With tag 0 the point is a screen
	/// position (centre plus move offset, as btl_eve_ctrl measures it); with tag n it is an
	/// offset from fighter n-1's centre, so (0, 0, idx+1) brings idx back onto its own place.
	/// flg and wait are kept in mode[2] and mode[3]; wait frames pass before the slide starts.
	/// </summary>
	private void chr_move_req(GameLib app, int idx, int x, int y, int tag, int time, int flg, int wait)
	{
		int tx, ty;
		if (tag > 0)
		{
			tx = shared_data.btl_chr_cen_x[tag - 1] - shared_data.btl_chr_cen_x[idx] + x;
			ty = shared_data.btl_chr_cen_y[tag - 1] - shared_data.btl_chr_cen_y[idx] + y;
		}
		else
		{
			tx = x - shared_data.btl_chr_cen_x[idx];
			ty = y - shared_data.btl_chr_cen_y[idx];
		}
		if (time <= 0)
		{
			time = 1;
		}
		app.btl_chr_move_req_pos[idx][0] = (short)tx;
		app.btl_chr_move_req_pos[idx][1] = (short)ty;
		app.btl_chr_move_req_mode[idx][0] = (sbyte)(time > 127 ? 127 : time);
		app.btl_chr_move_req_mode[idx][1] = (sbyte)tag;
		app.btl_chr_move_req_mode[idx][2] = (sbyte)flg;
		app.btl_chr_move_req_mode[idx][3] = (sbyte)wait;
	}

	/// <summary>
	/// One frame of every pending slide: the move offset closes an equal share of the gap each
	/// frame and lands on the target on the last one, which frees the request (mode -1).
	/// </summary>
	private void chr_move_set(GameLib app)
	{
		for (int idx = 0; idx < app.btl_chr_max; idx++)
		{
			sbyte[] mode = app.btl_chr_move_req_mode[idx];
			if (mode[0] < 0)
			{
				continue;
			}
			if (mode[3] > 0)
			{
				mode[3]--;
				continue;
			}
			int rest = mode[0];
			int tx = app.btl_chr_move_req_pos[idx][0];
			int ty = app.btl_chr_move_req_pos[idx][1];
			if (rest <= 1)
			{
				shared_data.btl_chr_move_x[idx] = (short)tx;
				shared_data.btl_chr_move_y[idx] = (short)ty;
				mode[0] = -1;
			}
			else
			{
				shared_data.btl_chr_move_x[idx] += (short)((tx - shared_data.btl_chr_move_x[idx]) / rest);
				shared_data.btl_chr_move_y[idx] += (short)((ty - shared_data.btl_chr_move_y[idx]) / rest);
				mode[0] = (sbyte)(rest - 1);
			}
		}
	}

	//--------------------------------
	// サウンド
	//--------------------------------

	/// <summary>
	/// Script sound: kind 0 is the BGM (99 stops it); any other kind is the sound channel the
	/// effect plays on, and 99 stops that channel.
	/// </summary>
	private void scr_snd_req(GameLib app, int kind, int no)
	{
		if (kind == 0)
		{
			if (no == 99)
			{
				bgm_stop(app);
			}
			else
			{
				bgm_req(app, no);
			}
		}
		else if (no == 99)
		{
			snd_stop(app, kind);
		}
		else
		{
			snd_req_sub(app, no, kind);
		}
	}

	/// <summary>
	/// Books one battle sound to play after wait frames (req_sound holds number and wait; a later
	/// request replaces an unplayed one).
	/// </summary>
	private void snd_req_set(GameLib app, int no, int wait)
	{
		app.req_sound[0] = (short)no;
		app.req_sound[1] = (short)wait;
	}

	/// <summary>
	/// Counts down the sound booked by snd_req_set and plays it on the SE channel when due.
	/// </summary>
	private void snd_req_chk(GameLib app)
	{
		if (app.req_sound[0] == -1)
		{
			return;
		}
		if (app.req_sound[1] > 0)
		{
			app.req_sound[1]--;
		}
		else
		{
			snd_req_sub(app, app.req_sound[0], 1);
			app.req_sound[0] = -1;
		}
	}

	//--------------------------------
	// 16bit データバッファ
	//--------------------------------

	/// <summary>
	/// Writes a 16-bit value at buf[dot], low byte first, as the data files are read.
	/// </summary>
	private void set_s_data_buff(int data, byte[] buf, int dot)
	{
		buf[dot] = (byte)(data & 0xff);
		buf[dot + 1] = (byte)((data >> 8) & 0xff);
	}

	/// <summary>
	/// Reads the signed 16-bit value stored at buf[dot] by set_s_data_buff.
	/// </summary>
	private short get_s_data_buff(byte[] buf, int dot)
	{
		return (short)((buf[dot] & 0xff) | ((buf[dot + 1] & 0xff) << 8));
	}
}
