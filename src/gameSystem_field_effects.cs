using UnityEngine;

// Effect requests: the 100-slot effect buffer that draw_req_effect spawns from, the battle
// positions effects are placed at, and the effect data read by effect_data_set.
public partial class gameSystem
{
	// The object each buffer slot spawned (null when none or already gone), whether the slot's
	// spawn has been collected, and the frames it may still hold the slot.
	GameObject[] efe_buff_obj = new GameObject[100];
	bool[] efe_buff_spawned = new bool[100];
	int[] efe_buff_life = new int[100];
	// Frames each effect number lasts, from the effect data file; empty until it is read.
	short[] efe_life_tbl = new short[0];

	/// <summary>
	/// Battle position of fighter idx in hundredths of a unit, as the effect buffer keeps them:
	/// party members stand at btl_chr_pos_dat moved by their row, enemies at the place their
	/// area gives. mode 0 is the standing point; any other mode raises y by KEY_DIR_28, the
	/// body height pos_mov_efe_chk uses for the enemy rows.
	/// </summary>
	private void efe_pos_set(GameLib app, int idx, int mode, int[] pos)
	{
		float x, y, z;
		if (idx < shared_data.btl_ply_max)
		{
			x = app.btl_chr_pos_dat[idx, 0];
			y = app.btl_chr_pos_dat[idx, 1];
			z = app.btl_chr_pos_dat[idx, 2] + shared_data.btl_chr_pos[idx] * 0.5f;
		}
		else
		{
			int area = shared_data.btl_chr_area[idx] - 4;
			x = emy_pos_get(app, idx, area, 0);
			y = emy_pos_get(app, idx, area, 1);
			z = emy_pos_get(app, idx, area, 2) + app.btl_chr_pos_ofsz[idx];
		}
		pos[0] = (int)(x * 100);
		pos[1] = (int)(y * 100);
		pos[2] = (int)(z * 100);
		if (mode != 0)
		{
			pos[1] += KEY_DIR_28;
		}
	}

	/// <summary>
	/// Requests effect no at (x, y, z) (hundredths) for fighter tag (1-based) after wait frames.
	/// Numbers from 360 are linked sets played through ani_link_req. Returns the buffer slot of
	/// the (last) effect booked, or -1.
	/// </summary>
	private int effect_request(int no, int x, int y, int z, int tag, int wait, float size, Vector3 tag_pos, Vector3 tag_pos2)
	{
		if (no >= 360)
		{
			return ani_link_req(no, x, y, z, tag, wait, size, tag_pos, tag_pos2);
		}
		int[] pos = new int[3] { x, y, z };
		pos_mov_efe_chk(no, tag, pos);
		int ret = efe_req(0, no, pos[0], pos[1], pos[2], tag, wait, 0, size, tag_pos, tag_pos2);
		shared_data.effect_data_num++;
		return ret;
	}

	/// <summary>
	/// Books effect no in the first free buffer slot from efe_req_idx_start. draw_req_effect
	/// spawns it once mk_wait has run out. type is the effect kind; every request is of kind 0,
	/// the particle effect, the only kind there is. mode is the 1-based fighter the effect
	/// belongs to (it decides the facing), flg is kept in efe_buff_data_flg. Returns the slot or
	/// -1 when the buffer is full.
	/// </summary>
	private int efe_req(int type, int no, int x, int y, int z, int mode, int wait, int flg, float size, Vector3 tag, Vector3 tag2)
	{
		int i;
		int start = shared_data.efe_req_idx_start;
		if (start < 0)
		{
			start = 0;
		}
		for (i = start; i < 100; i++)
		{
			if (shared_data.efe_buff_data_efe_no[i] == -1)
			{
				break;
			}
		}
		if (i >= 100)
		{
			return -1;
		}
		if (wait < 0)
		{
			wait = 0;
		}
		shared_data.efe_buff_data_efe_no[i] = (short)no;
		efe_buff_data_efe_file_no[i] = (short)no;
		efe_buff_data_mk_wait[i] = (short)wait;
		efe_buff_data_mode[i] = (short)mode;
		efe_buff_data_size[i] = size;
		efe_buff_hatudou_pos[i] = tag;
		efe_buff_target_pos[i] = tag2;
		shared_data.efe_buff_data_x[i] = (short)x;
		shared_data.efe_buff_data_y[i] = (short)y;
		shared_data.efe_buff_data_z[i] = (short)z;
		shared_data.efe_buff_data_flg[i] = (short)flg;
		efe_buff_obj[i] = null;
		efe_buff_spawned[i] = false;
		efe_buff_life[i] = 0;
		shared_data.effect_req_cnt++;
		return i;
	}

	/// <summary>
	/// Runs once a frame beside draw_req_effect, which keeps the object each slot spawned in
	/// efe_buff_obj. A slot is given back when its object is gone, when it spawned
	/// nothing (numbers 300 and up, or a missing resource) or nothing that ever removes itself,
	/// or when the frames the effect data gives it have run out. effect_req_cnt is the number
	/// of slots still held.
	/// </summary>
	private void efe_control()
	{
		int cnt = 0;
		for (int i = 0; i < 100; i++)
		{
			int no = shared_data.efe_buff_data_efe_no[i];
			if (no == -1)
			{
				continue;
			}
			if (efe_buff_data_efe_file_no[i] == -1 && !efe_buff_spawned[i])
			{
				efe_buff_spawned[i] = true;
				efe_buff_life[i] = (no < efe_life_tbl.Length) ? efe_life_tbl[no] : 0;
				// Only star2 and star3 remove an effect when its particles are done; an object
				// without either and without a length in the effect data gives the slot back
				// at once rather than holding it for ever.
				if (efe_buff_obj[i] == null
					|| (efe_buff_life[i] <= 0 && efe_buff_obj[i].GetComponent("star2") == null && efe_buff_obj[i].GetComponent("star3") == null))
				{
					efe_slot_clear(i);
					continue;
				}
			}
			else if (efe_buff_spawned[i])
			{
				if (efe_buff_obj[i] == null)
				{
					efe_slot_clear(i);
					continue;
				}
				if (efe_buff_life[i] > 0)
				{
					efe_buff_life[i]--;
					if (efe_buff_life[i] == 0)
					{
						efe_slot_clear(i);
						continue;
					}
				}
			}
			cnt++;
		}
		shared_data.effect_req_cnt = (sbyte)cnt;
	}

	private void efe_slot_clear(int i)
	{
		shared_data.efe_buff_data_efe_no[i] = -1;
		efe_buff_data_efe_file_no[i] = -1;
		efe_buff_data_mk_wait[i] = 0;
		shared_data.efe_buff_data_flg[i] = 0;
		efe_buff_obj[i] = null;
		efe_buff_spawned[i] = false;
		efe_buff_life[i] = 0;
	}

	/// <summary>
	/// Stops the effect in buffer slot idx (a script's locked effect): its object is removed
	/// and the slot freed.
	/// </summary>
	private void efe_kill(int idx)
	{
		if (idx < 0 || idx >= 100)
		{
			return;
		}
		if (efe_buff_obj[idx] != null)
		{
			Object.Destroy(efe_buff_obj[idx]);
			GSYS.res_unload_req_flg = 1;
		}
		if (shared_data.efe_buff_data_efe_no[idx] != -1 && shared_data.effect_req_cnt > 0)
		{
			shared_data.effect_req_cnt--;
		}
		efe_slot_clear(idx);
	}

	/// <summary>
	/// mode 0 drops every effect: booked ones, spawned objects, the one-shot list and the
	/// counters. Any other mode drops only the slots holding effect number no.
	/// </summary>
	private void efe_all_reset(int mode, int no)
	{
		for (int i = 0; i < 100; i++)
		{
			if (mode == 0 || shared_data.efe_buff_data_efe_no[i] == no)
			{
				efe_kill(i);
			}
		}
		if (mode == 0)
		{
			for (int i = 0; i < shared_data.one_draw_efe_idx.Length; i++)
			{
				shared_data.one_draw_efe_idx[i] = -1;
			}
			shared_data.effect_data_num = 0;
			shared_data.efe_req_idx_start = 0;
			shared_data.effect_req_cnt = 0;
		}
	}

	/// <summary>
	/// Empties the effect buffer and the effect data before a new effect file is read.
	/// </summary>
	private void efe_buff_reset()
	{
		for (int i = 0; i < 100; i++)
		{
			efe_slot_clear(i);
			efe_buff_data_mode[i] = 0;
			efe_buff_data_size[i] = 1;
			shared_data.efe_buff_data_x[i] = 0;
			shared_data.efe_buff_data_y[i] = 0;
			shared_data.efe_buff_data_z[i] = 0;
		}
		efe_life_tbl = new short[0];
		shared_data.effect_req_cnt = 0;
	}

	private short efe_data_s16(sbyte[] buf, int ofs)
	{
		return (short)((buf[ofs] & 0xff) | ((buf[ofs + 1] & 0xff) << 8));
	}

	/// <summary>
	/// Reads the effect data at buf[ofs]: a 16-bit count, then one 16-bit frame count per effect
	/// (low byte first, as the other data files). The entries fill the table from effect number
	/// top. A count outside 1..1000 leaves the table as it is.
	/// </summary>
	private void readb_efe_data(sbyte[] buf, int ofs, int top)
	{
		if (buf == null || ofs + 2 > buf.Length)
		{
			return;
		}
		int cnt = efe_data_s16(buf, ofs);
		if (cnt <= 0 || cnt > 1000 || ofs + 2 + cnt * 2 > buf.Length)
		{
			return;
		}
		if (efe_life_tbl.Length < top + cnt)
		{
			short[] tbl = new short[top + cnt];
			for (int i = 0; i < efe_life_tbl.Length; i++)
			{
				tbl[i] = efe_life_tbl[i];
			}
			efe_life_tbl = tbl;
		}
		for (int i = 0; i < cnt; i++)
		{
			efe_life_tbl[top + i] = efe_data_s16(buf, ofs + 2 + i * 2);
		}
	}
}
