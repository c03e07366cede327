/*
 * Battle-side helpers that start skill visual effects, time per-hit damage and its sounds, split a
 * skill's damage across hits, allocate the game's nested arrays, set sound volumes and draw framed
 * windows. Skill behaviour is driven by lookup tables keyed by skill index, searched linearly,
 * with the first match winning. skill_draw_dam_wait_get and plu_hit_dam_set both write frame
 * timings into shared_data.req_dam_sound and raise app.snd_set_idx_max to cover the slots they
 * used. app_mem_init must run before any code indexes the inner arrays it creates.
 */
using UnityEngine;
public partial class gameSystem
{
	private void skl_ran_efe_req(gameSystem.GameLib app, int wait, int tag, int atk_num)
	{
		// Effects start only when btl_auto_flg is false and the save setting at index 22 equals 1;
		// otherwise the method does nothing and battle_efe_idx keeps its old value.
		if (!app.btl_auto_flg && this.shared_data.sys_save[22] == 1)
		{
			int i;
			int count;
			// Each row is skill index, effect number, wait reduction, divisor and, for one row
			// only, a base effect number. Rows with divisor 1 need no fifth column, because any
			// atk_num % 1 is 0 and the else branch that reads column 4 is never taken for them.
			short[][] tbl = new short[][]
			{
				new short[]
				{
					4,
					360,
					60,
					1
				},
				new short[]
				{
					13,
					27,
					15,
					1
				},
				new short[]
				{
					35,
					37,
					25,
					1
				},
				new short[]
				{
					78,
					120,
					0,
					1
				},
				new short[]
				{
					82,
					159,
					5,
					1
				},
				new short[]
				{
					91,
					59,
					25,
					1
				},
				new short[]
				{
					93,
					367,
					26,
					1
				},
				new short[]
				{
					97,
					383,
					3,
					2,
					384
				},
				new short[]
				{
					104,
					75,
					10,
					1
				},
				new short[]
				{
					105,
					76,
					10,
					1
				},
				new short[]
				{
					112,
					78,
					6,
					1
				},
				new short[]
				{
					115,
					85,
					6,
					1
				},
				new short[]
				{
					118,
					171,
					6,
					1
				},
				new short[]
				{
					121,
					88,
					6,
					1
				},
				new short[]
				{
					124,
					88,
					6,
					1
				},
				new short[]
				{
					131,
					381,
					6,
					1
				},
				new short[]
				{
					135,
					169,
					0,
					1
				},
				new short[]
				{
					136,
					112,
					11,
					1
				},
				new short[]
				{
					149,
					135,
					6,
					1
				},
				new short[]
				{
					154,
					140,
					6,
					1
				},
				new short[]
				{
					155,
					173,
					6,
					1
				},
				new short[]
				{
					157,
					161,
					6,
					1
				},
				new short[]
				{
					158,
					141,
					6,
					1
				},
				new short[]
				{
					160,
					145,
					6,
					1
				},
				new short[]
				{
					162,
					145,
					6,
					1
				},
				new short[]
				{
					166,
					148,
					6,
					1
				},
				new short[]
				{
					180,
					208,
					15,
					1
				},
				new short[]
				{
					182,
					8,
					6,
					1
				},
				new short[]
				{
					183,
					8,
					6,
					1
				},
				new short[]
				{
					196,
					224,
					6,
					1
				},
				new short[]
				{
					210,
					238,
					10,
					1
				},
				new short[]
				{
					224,
					252,
					6,
					1
				},
				new short[]
				{
					225,
					253,
					6,
					1
				},
				new short[]
				{
					259,
					159,
					5,
					1
				},
				new short[]
				{
					264,
					367,
					26,
					1
				},
				new short[]
				{
					265,
					145,
					6,
					1
				},
				new short[]
				{
					271,
					110,
					6,
					1
				}
			};
			int[] work = new int[3];
			// efe_pos_set receives work for the target tag, and the three entries of work are
			// passed on as the first three arguments of effect_request.
			this.efe_pos_set(app, tag, 0, work);
			count = tbl.Length;
			i = 0;
			while (i < count)
			{
				// The lookup matches on app.skillIdxSta rather than on any parameter. If no row
				// matches, no effect is requested.
				if (tbl[i][0] == app.skillIdxSta)
				{
					if (atk_num % tbl[i][3] == 0)
					{
						// The wait is shortened by column 2. For example, skill 4 with wait 100
						// starts at 40. The target is sent as tag + 1, together with the positions
						// of the acting fighter (btl_act_que_tbl[0]) and of the target.
						app.battle_efe_idx = (short)this.effect_request(tbl[i][1], work[0], work[1], work[2], tag + 1, wait - tbl[i][2], this.btl_efe_size_get(app, tag), this.tag_pos_vec_get(app, this.shared_data.btl_act_que_tbl[0]), this.tag_pos_vec_get(app, tag));
					}
					else
					{
						// The remainder picks among consecutive effect numbers. For the row
						// {97,383,3,2,384}, atk_num 3 gives 3 % 2 = 1, so 384 + 1 - 1 = 384, while
						// atk_num 2 falls into the branch above and uses 383.
						app.battle_efe_idx = (short)this.effect_request(tbl[i][4] + atk_num % tbl[i][3] - 1, work[0], work[1], work[2], tag + 1, wait - tbl[i][2], this.btl_efe_size_get(app, tag), this.tag_pos_vec_get(app, this.shared_data.btl_act_que_tbl[0]), this.tag_pos_vec_get(app, tag));
					}
					break;
				}
				i++;
			}
		}
	}
	/// <summary>
	/// Returns 1 when skl_idx appears in the list and 0 otherwise. skill_draw_dam_wait_get uses
	/// this result to skip pre-filling the damage sound slots for the listed skills.
	/// </summary>
	private int non_plu_dam_snd_chk(int skl_idx)
	{
		int i;
		int count;
		int result = 0;
		int[] tbl = new int[]
		{
			4,
			90,
			92,
			94,
			98,
			99,
			104,
			106,
			138,
			146,
			149,
			160,
			162,
			182,
			183,
			196,
			262,
			263,
			265
		};
		count = tbl.Length;
		i = 0;
		while (i < count)
		{
			if (tbl[i] == skl_idx)
			{
				result = 1;
				break;
			}
			i++;
		}
		return result;
	}
	/// <summary>
	/// Returns the wait for hit wait_idx of a skill: the row's value at column 1 + wait_idx plus
	/// shared_data.wait_ofs. For example, skill 13 with wait_idx 2 gives 45 + wait_ofs. A skill
	/// with no row returns 0 with no offset added. wait_idx and max must stay below the row length
	/// minus one; row 138 holds a single wait, for instance.
	/// </summary>
	private int skill_draw_dam_wait_get(gameSystem.GameLib app, int skl_idx, int wait_idx, int max)
	{
		int row;
		int count;
		int snd_flg = 0;
		short[][] tbl = new short[][]
		{
			new short[]
			{
				4,
				60,
				101
			},
			new short[]
			{
				13,
				15,
				30,
				45,
				60,
				75
			},
			new short[]
			{
				35,
				25,
				40,
				55,
				70,
				85,
				100,
				115,
				130
			},
			new short[]
			{
				82,
				5,
				10,
				15,
				20,
				25,
				30,
				35,
				40,
				45,
				50,
				55,
				60,
				65,
				70,
				75,
				80,
				85,
				90
			},
			new short[]
			{
				90,
				40,
				55,
				70
			},
			new short[]
			{
				91,
				25,
				40,
				55,
				70,
				85,
				100,
				115,
				130
			},
			new short[]
			{
				92,
				15,
				30,
				45,
				60,
				75
			},
			new short[]
			{
				93,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66,
				71,
				76,
				81,
				86,
				91,
				95,
				99,
				103,
				107,
				111,
				114,
				117,
				120,
				123,
				126,
				129,
				132,
				135,
				138,
				141,
				144,
				147,
				150,
				153,
				156,
				159,
				162
			},
			new short[]
			{
				94,
				3,
				8,
				21,
				26
			},
			new short[]
			{
				97,
				3,
				8,
				13,
				18,
				23,
				28,
				33,
				38,
				43
			},
			new short[]
			{
				98,
				10,
				26
			},
			new short[]
			{
				99,
				3,
				8
			},
			new short[]
			{
				104,
				10,
				17
			},
			new short[]
			{
				105,
				10,
				20,
				30,
				40,
				50,
				60,
				70,
				80,
				90,
				100,
				110,
				120,
				130,
				140,
				150,
				160,
				170,
				180
			},
			new short[]
			{
				106,
				6,
				30,
				60
			},
			new short[]
			{
				112,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46,
				51
			},
			new short[]
			{
				115,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66,
				71,
				76,
				81,
				86,
				91
			},
			new short[]
			{
				118,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66,
				71,
				76,
				81,
				86,
				91,
				95,
				99,
				103,
				107,
				111,
				114,
				117,
				120,
				123
			},
			new short[]
			{
				121,
				6,
				16,
				26,
				36,
				46
			},
			new short[]
			{
				124,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66
			},
			new short[]
			{
				131,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66,
				71,
				76,
				81,
				86,
				91
			},
			new short[]
			{
				136,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66,
				71
			},
			new short[]
			{
				138,
				30
			},
			new short[]
			{
				146,
				6,
				18
			},
			new short[]
			{
				149,
				6,
				11,
				16,
				21,
				26
			},
			new short[]
			{
				154,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46
			},
			new short[]
			{
				155,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46
			},
			new short[]
			{
				157,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66,
				71,
				76,
				81,
				86,
				91
			},
			new short[]
			{
				158,
				75,
				80,
				85,
				90,
				95,
				100,
				105,
				110,
				115
			},
			new short[]
			{
				160,
				6,
				11,
				16,
				21,
				26
			},
			new short[]
			{
				162,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41
			},
			new short[]
			{
				166,
				6,
				11,
				16,
				21,
				26,
				31,
				36,
				41,
				46
			},
			new short[]
			{
				180,
				15,
				20,
				25,
				30
			},
			new short[]
			{
				182,
				6,
				11
			},
			new short[]
			{
				183,
				6,
				11,
				16
			},
			new short[]
			{
				196,
				6,
				11,
				16
			},
			new short[]
			{
				210,
				10,
				20,
				30,
				40,
				50,
				60,
				70,
				80
			},
			new short[]
			{
				224,
				6,
				12,
				18,
				24
			},
			new short[]
			{
				225,
				6,
				12,
				18,
				24,
				30,
				36
			},
			new short[]
			{
				259,
				5,
				10,
				15,
				20,
				25,
				30,
				35,
				40,
				45,
				50,
				55,
				60,
				65,
				70,
				75,
				80,
				85,
				90
			},
			new short[]
			{
				262,
				40,
				55,
				70
			},
			new short[]
			{
				263,
				15,
				30,
				45,
				60,
				75
			},
			new short[]
			{
				264,
				26,
				31,
				36,
				41,
				46,
				51,
				56,
				61,
				66,
				71,
				76,
				81,
				86,
				91,
				95,
				99,
				103,
				107,
				111,
				114,
				117,
				120,
				123,
				126,
				129,
				132,
				135,
				138,
				141,
				144,
				147,
				150,
				153,
				156,
				159,
				162
			},
			new short[]
			{
				265,
				6,
				11,
				16,
				21,
				26
			},
			new short[]
			{
				266,
				30
			},
			new short[]
			{
				271,
				6,
				16,
				26,
				36,
				46
			}
		};
		snd_flg = this.non_plu_dam_snd_chk(skl_idx);
		count = tbl.Length;
		row = 0;
		while (row < count)
		{
			if (tbl[row][0] == skl_idx)
			{
				// Only the first hit's call (wait_idx 0) pre-fills the sound slots, so later hits
				// of the same skill just read their wait.
				if (wait_idx == 0 && !app.btl_auto_flg && this.shared_data.sys_save[22] == 1 && snd_flg == 0)
				{
					int i = 0;
					while (i < max)
					{
						// Copies the first max waits, each shifted by wait_ofs, into slots 0 to
						// max - 1. For example, skill 4 with max 2 stores 60 + ofs and 101 + ofs.
						this.shared_data.req_dam_sound[i] = (short)(tbl[row][1 + i] + this.shared_data.wait_ofs);
						i++;
					}
					// After the loop, i equals max, so the high-water mark grows to at least max
					// and never shrinks.
					if (app.snd_set_idx_max < i)
					{
						app.snd_set_idx_max = (short)i;
					}
				}
				return tbl[row][1 + wait_idx] + this.shared_data.wait_ofs;
			}
			row++;
		}
		return 0;
	}
	/// <summary>
	/// Returns 1 if any of three checks holds: the ace_soubi_chk_sub test with 277 is nonzero, the
	/// fighter is enemy type 4, or the fighter's bit is set in the no-death mask. Otherwise it
	/// returns 0.
	/// </summary>
	private int non_death_chk(gameSystem.GameLib app, int idx)
	{
		int result = 0;
		if (this.ace_soubi_chk_sub(app, idx, 277, 0) != 0)
		{
			result = 1;
		}
		// Enemy indices follow the player indices, so idx - btl_ply_max gives the enemy slot. The
		// left-hand test runs first, which keeps a player index from producing a negative
		// subscript.
		if (idx >= this.shared_data.btl_ply_max && app.btl_emy_no[idx - this.shared_data.btl_ply_max] == 4)
		{
			result = 1;
		}
		// Fighters that a battle script keeps from falling (ND).
		if ((app.btl_chr_no_death & (1 << idx)) != 0)
		{
			result = 1;
		}
		return result;
	}
	/// <summary>
	/// Applies max hits of damage to fighter idx, or with flg 99 only queues one hit sound per hit.
	/// In damage mode, mode 0 makes each hit half of dam, and any other mode gives each hit dam /
	/// max. Each hit is at least 1 unless dam is 0. For example, dam 100 over 4 hits gives 50 per
	/// hit in mode 0 (200 in total) and 25 per hit in mode 1.
	/// </summary>
	private void plu_hit_dam_set(gameSystem.GameLib app, int idx, int dam, int wait, int max, int mode, int use_idx, int flg)
	{
		int hit;
		int base_dam = dam;
		if (flg != 99)
		{
			// all_damage_point is reset only in damage mode, so a sound-only call leaves the
			// previous total in place.
			app.all_damage_point = 0;
		}
		hit = 0;
		while (hit < max)
		{
			if (flg != 99)
			{
				dam = base_dam;
				if (base_dam != 0)
				{
					if (mode == 0)
					{
						dam >>= 1;
					}
					else
					{
						dam /= max;
					}
					if (dam <= 0)
					{
						dam = 1;
					}
				}
				// When btl_chr_def[idx] is -1 and flg is not 6, each hit independently has a 50
				// percent chance of doing 0 damage.
				if (app.btl_chr_def[idx] == -1 && flg != 6 && this.srnd(app) % 100 < 50)
				{
					dam = 0;
				}
				// Hits are drawn one frame apart (wait + hit). The value returned by
				// dam_draw_req_sub, negated, feeds both running totals.
				dam = this.dam_draw_req_sub(app, idx, dam, wait + hit, flg);
				app.all_damage_point += dam * -1;
				// Fighters that non_death_chk protects still count toward all_damage_point, but
				// they add nothing to dam_keep_tbl, over_kill_num or the combo count.
				if (this.non_death_chk(app, idx) == 0)
				{
					app.dam_keep_tbl[idx] += dam * -1;
					if (dam != 0)
					{
						// Once the kept total reaches btl_chr_hp, every further nonzero hit adds
						// one more to over_kill_num, not just the first hit to cross the line.
						if (app.btl_chr_hp[idx] <= app.dam_keep_tbl[idx])
						{
							app.over_kill_num[idx] += 1;
						}
						this.skl_combo_num_add(app, use_idx);
					}
				}
				// The draw position cycles through 0 to 6 and then wraps to 0.
				app.dam_draw_position += 1;
				if (app.dam_draw_position >= 7)
				{
					app.dam_draw_position = 0;
				}
			}
			else if (this.shared_data.sys_save[22] == 1 && !app.btl_auto_flg)
			{
				// Each hit takes the first free slot (-1) among 180, with hits two frames apart.
				// For example, wait 10 over 3 hits stores 10, 12 and 14. When no slot is free,
				// that hit's sound is not queued.
				for (int i = 0; i < 180; i++)
				{
					if (this.shared_data.req_dam_sound[i] == -1)
					{
						this.shared_data.req_dam_sound[i] = (short)(wait + (hit << 1));
						if (app.snd_set_idx_max < i + 1)
						{
							app.snd_set_idx_max = (short)(i + 1);
						}
						break;
					}
				}
			}
			else
			{
				// With the setting off or auto battle on, the sound is requested at once, once per
				// hit, with no timing.
				this.snd_req_sub(app, 26, 1);
			}
			hit++;
		}
		if (flg != 99)
		{
			// Shift has lower precedence than subtraction, so this is wait + 2 * (hit - 1), the
			// slot of the last hit. For example, wait 10 with 3 hits gives 14. With max 0 it gives
			// wait - 2. The result is narrowed to sbyte.
			app.keep_atk_wait = (sbyte)(wait + (hit - 1 << 1));
		}
		else
		{
			app.keep_snd_wait = (sbyte)(wait + (hit - 1 << 1));
		}
	}
	private void chr_non_draw_req(gameSystem.GameLib app, int skl_no, int chr_no)
	{
	}
	private void dam_sound_req(gameSystem.GameLib app, int skl_idx, int num, int wait)
	{
	}
	/// <summary>
	/// Creates the inner arrays of nested fields on app, on shared_data and on static gameSystem
	/// fields. Every outer array must already exist and be at least as long as its loop count.
	/// Calling this again replaces every inner array with a fresh zero-filled one, dropping the old
	/// contents. It ends by calling effect_work_init.
	/// </summary>
	private void app_mem_init(gameSystem.GameLib app)
	{
		int i;
		int j;
		i = 0;
		while (i < 250)
		{
			app.map_emy_data[i] = new sbyte[250];
			app.map_ex_data[i] = new sbyte[250];
			app.map_ex_data_hit[i] = new short[250];
			i++;
		}
		i = 0;
		while (i < 50)
		{
			app.scr_stop[i] = new short[4];
			i++;
		}
		i = 0;
		while (i < 100)
		{
			app.map_worp[i] = new sbyte[11];
			i++;
		}
		i = 0;
		while (i < 3)
		{
			app.sav_tmp_dat[i] = new short[89];
			app.sav_tmp_dat_name[i] = new string[6];
			i++;
		}
		i = 0;
		while (i < 4)
		{
			app.map_item_max_keep_tbl[i] = new sbyte[2];
			app.lvup_cnt[i] = new sbyte[4];
			app.lvup_ani[i] = new sbyte[4];
			i++;
		}
		i = 0;
		while (i < 6)
		{
			app.map_mon_put_dat[i] = new short[2];
			i++;
		}
		i = 0;
		while (i < 3)
		{
			app.map_mon_pat_tbl[i] = new short[6];
			i++;
		}
		i = 0;
		while (i < 6)
		{
			app.monster_dat_tbl[i] = new short[18];
			app.btl_emy_pos_ofs[i] = new short[2];
			app.btl_mon_ev_cnt[i] = new sbyte[20];
			app.steal_end_chk[i] = new bool[2];
			app.btl_mon_ev_chk[i] = new bool[20];
			app.btl_emy_skill[i] = new short[5];
			i++;
		}
		i = 0;
		while (i < 300)
		{
			app._tex_size[i] = new short[2];
			i++;
		}
		i = 0;
		while (i < 4)
		{
			app.btl_get_skill[i] = new short[30];
			app.btl_chr_jskill_per[i] = new short[15];
			app.jinkei_pos_buf[i] = new short[2];
			app.jinkei_mov_add[i] = new short[2];
			i++;
		}
		i = 0;
		while (i < 7)
		{
			app.ran_move_tag_pos[i] = new short[2];
			i++;
		}
		i = 0;
		while (i < 180)
		{
			app.req_dam_tbl[i] = new short[9];
			// Each of the 180 rows gets 6 entries of 3 sbytes.
			app.btl_dam_moji[i] = new sbyte[6][];
			j = 0;
			while (j < 6)
			{
				app.btl_dam_moji[i][j] = new sbyte[3];
				j++;
			}
			i++;
		}
		i = 0;
		while (i < 12)
		{
			app.btl_chr_move_req_pos[i] = new short[2];
			app.btl_chr_move_req_mode[i] = new sbyte[4];
			app.btl_chr_req_mov_dat[i] = new sbyte[3];
			app.btl_chr_stat_counter[i] = new sbyte[28];
			app.btl_stat_chk_start_cnt[i] = new sbyte[28];
			app.btl_stat_chk_max_cnt[i] = new sbyte[28];
			i++;
		}
		i = 0;
		while (i < 16)
		{
			app.move_pos_x[i] = new short[20];
			app.move_pos_y[i] = new short[20];
			app.move_spd[i] = new short[20];
			app.move_wait[i] = new short[20];
			app.move_muki[i] = new sbyte[20];
			app.move_jmp[i] = new sbyte[20];
			app.move_pyon_cnt[i] = new sbyte[20];
			app.move_flg_set[i] = new int[20];
			app.move_flg_clr[i] = new int[20];
			app.move_pyon_rot[i] = new sbyte[20];
			app.move_pru_cnt[i] = new sbyte[20];
			app.move_ptn_num[i] = new short[20];
			app.move_ang[i] = new sbyte[20];
			app.move_ang_cnt[i] = new sbyte[20];
			app.move_alpha[i] = new sbyte[20];
			app.move_alpha_time[i] = new sbyte[20];
			// Each of the 16 sets gets 20 steps. The fset, hset and cmd parameters below hold one
			// pair per step, since the k loop runs exactly once.
			app.move_efe_para[i] = new sbyte[20][];
			app.move_snd_para[i] = new sbyte[20][];
			j = 0;
			while (j < 20)
			{
				app.move_efe_para[i][j] = new sbyte[7];
				app.move_snd_para[i][j] = new sbyte[2];
				j++;
			}
			app.move_fset_para[i] = new short[20][][];
			app.move_hset_para[i] = new short[20][][];
			app.move_cmd_para[i] = new short[20][][];
			j = 0;
			while (j < 20)
			{
				app.move_fset_para[i][j] = new short[1][];
				app.move_hset_para[i][j] = new short[1][];
				app.move_cmd_para[i][j] = new short[1][];
				for (int k = 0; k < 1; k++)
				{
					app.move_fset_para[i][j][k] = new short[2];
					app.move_hset_para[i][j][k] = new short[2];
					app.move_cmd_para[i][j][k] = new short[2];
				}
				j++;
			}
			i++;
		}
		i = 0;
		while (i < 8)
		{
			app.time_stop_data[i] = new short[4];
			i++;
		}
		i = 0;
		while (i < 20)
		{
			app.wk_move_efe_para[i] = new sbyte[7];
			app.wk_move_snd_para[i] = new sbyte[2];
			app.wk_move_fset_para[i] = new short[1][];
			app.wk_move_hset_para[i] = new short[1][];
			app.wk_move_cmd_para[i] = new short[1][];
			j = 0;
			while (j < 1)
			{
				app.wk_move_fset_para[i][j] = new short[2];
				app.wk_move_hset_para[i][j] = new short[2];
				app.wk_move_cmd_para[i][j] = new short[2];
				j++;
			}
			i++;
		}
		i = 0;
		while (i < 100)
		{
			app.worp_para[i] = new int[4];
			i++;
		}
		i = 0;
		while (i < 4)
		{
			app.uin_posi[i] = new short[4];
			i++;
		}
		i = 0;
		while (i < 30)
		{
			app.top_msg_tbl[i] = new short[8];
			i++;
		}
		i = 0;
		while (i < 100)
		{
			app.img_req_data[i] = new short[8];
			i++;
		}
		i = 0;
		while (i < 64)
		{
			app.si_req_data[i] = new short[12];
			i++;
		}
		i = 0;
		while (i < 100)
		{
			app.li_req_data[i] = new short[5];
			i++;
		}
		i = 0;
		while (i < 90)
		{
			app.en_req_data[i] = new short[11];
			i++;
		}
		i = 0;
		while (i < 90)
		{
			app.li_chk_buff[i] = new short[100];
			app.li_other_data[i] = new short[6];
			i++;
		}
		i = 0;
		while (i < 100)
		{
			app.req_chk_buff[i] = new short[2];
			i++;
		}
		i = 0;
		while (i < 4)
		{
			// These shared_data arrays are filled here alongside the app arrays.
			this.shared_data.non_draw_count[i] = new sbyte[2];
			i++;
		}
		i = 0;
		while (i < 50)
		{
			this.shared_data.btl_skl_snd_req[i] = new short[2];
			this.shared_data.btl_skl_snd_req_end[i] = new short[2];
			i++;
		}
		i = 0;
		while (i < 11)
		{
			this.shared_data.key_disp_ofs[i] = new gameSystem.KeyOfs();
			i++;
		}
		i = 0;
		while (i < 100)
		{
			// Static fields are shared by every gameSystem instance. The img, si, li, en and
			// req_chk buffers below are separate from the app fields of the same names, though
			// they have the same shapes.
			gameSystem.efe_ani_cnt[i] = new sbyte[41];
			gameSystem.efe_ani_idx[i] = new sbyte[41];
			i++;
		}
		i = 0;
		while (i < 100)
		{
			gameSystem.img_req_data[i] = new short[8];
			i++;
		}
		i = 0;
		while (i < 64)
		{
			gameSystem.si_req_data[i] = new short[12];
			i++;
		}
		i = 0;
		while (i < 100)
		{
			gameSystem.li_req_data[i] = new short[5];
			i++;
		}
		i = 0;
		while (i < 90)
		{
			gameSystem.en_req_data[i] = new short[11];
			i++;
		}
		i = 0;
		while (i < 90)
		{
			gameSystem.li_chk_buff[i] = new short[100];
			i++;
		}
		i = 0;
		while (i < 90)
		{
			gameSystem.li_other_data[i] = new short[6];
			i++;
		}
		i = 0;
		while (i < 100)
		{
			gameSystem.req_chk_buff[i] = new short[2];
			i++;
		}
		this.effect_work_init();
	}
	private void app_mem_free(gameSystem.GameLib app)
	{
	}
	private void snd_vol_chg(gameSystem.GameLib app)
	{
		// Save entries 2, 26 and 27 hold percentages; for example, 80 becomes 0.8. Only the first
		// of the three is also kept in sound_main_vol.
		this.shared_data.sound_main_vol = (float)this.shared_data.sys_save[2] / 100f;
		Slb.SndDrv.vol_set(this.shared_data.sound_main_vol, (float)this.shared_data.sys_save[26] / 100f, (float)this.shared_data.sys_save[27] / 100f);
	}
	private void snd_vol_chg_idx(int idx, float vol)
	{
		// Only the channel picked by idx gets a real value, and the other two are passed as -1f.
		// For example, idx 1 with vol 50 sends (-1, 0.5, -1). idx must be 0 to 2.
		float[] array = new float[]
		{
			-1f,
			-1f,
			-1f
		};
		array[idx] = vol / 100f;
		Slb.SndDrv.vol_set(array[0], array[1], array[2]);
	}
	private void draw_ptn2(gameSystem.GameLib app, int ptn, int x, int y)
	{
		// Both flags are saved, cleared for the single draw_ptn call and then restored, so callers
		// see them unchanged.
		int cut_flg = this.draw_cut_bai_flg;
		int pos_flg = this.draw_pos_bai_flg;
		this.draw_cut_bai_flg = 0;
		this.draw_pos_bai_flg = 0;
		this.draw_ptn(app, ptn, x, y);
		this.draw_cut_bai_flg = cut_flg;
		this.draw_pos_bai_flg = pos_flg;
	}
	private void draw_ptn_center2(gameSystem.GameLib app, int ptn, int x, int y)
	{
		// all_ptn holds four entries per pattern. x and y are doubled, then x is moved left by
		// half of entry 2's low 16 bits. For example, ptn 10, x 50 and an entry value of 40 give x
		// = 100 - 20 = 80. y is not adjusted.
		int idx = ptn * 4;
		x *= 2;
		y *= 2;
		x -= ((int)app.all_ptn[idx + 2] & 65535) / 2;
		this.draw_ptn2(app, ptn, x, y);
	}
	/// <summary>
	/// mode is a bit set. Bit 1 is tested first, then bit 4, then the 1688 group, then the 6240
	/// group and finally bit 256, and only the first group that matches draws.
	/// </summary>
	private void window_draw3(gameSystem.GameLib app, int x, int y, int wh, int ht, int mode)
	{
		int alpha = 100;
		// Bit 16384 is tested after bit 8192, so it overrides it with alpha 30.
		if ((mode & 8192) != 0)
		{
			alpha = this.icade_col_par_get();
		}
		if ((mode & 16384) != 0)
		{
			alpha = 30;
		}
		if ((mode & 1) != 0)
		{
			// Bit 32768 draws the pattern 6 lower and at 75 percent height.
			if ((mode & 32768) != 0)
			{
				if ((mode & 8192) != 0)
				{
					this.draw_ptn_sub2(app, 232, x, y + 6, 100, 75, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
				}
				else
				{
					this.draw_ptn_sub2(app, 231, x, y + 6, 100, 75, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
				}
			}
			else if ((mode & 8192) != 0)
			{
				this.draw_ptn_sub2(app, 232, x, y, 100, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
			}
			else
			{
				this.draw_ptn(app, 231, x, y);
			}
		}
		else if ((mode & 4) != 0)
		{
			// 24576 is 8192 plus 16384, so either alpha bit switches to pattern 234, drawn with
			// the chosen alpha.
			if ((mode & 24576) != 0)
			{
				this.draw_ptn_sub2(app, 234, x, y, 100, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
			}
			else
			{
				this.draw_ptn(app, 233, x, y);
			}
		}
		else
		{
			// 1688 covers bits 8, 16, 128, 512 and 1024. Bit 8 alone just takes the default fill
			// colour.
			if ((mode & 1688) != 0)
			{
				int color = -671088640;
				if ((mode & 16) != 0)
				{
					color = -654376960;
				}
				else if ((mode & 128) != 0)
				{
					// Bit 128 replaces the flat fill with two gradient halves that use the same
					// two colours in swapped order.
					this.fillRectGradationRGB(x + 2, y + 2, wh - 4, (ht - 4) / 2, 3604532, 10617019, 100, 100, 0);
					this.fillRectGradationRGB(x + 2, y + 2 + (ht - 4) / 2, wh - 4, (ht - 4) / 2, 10617019, 3604532, 100, 100, 0);
				}
				if ((mode & 128) == 0)
				{
					this.fillRectRGB(x, y, wh, ht, color, 0, 1);
				}
				// Pattern 218 is stretched along each edge by (wh / 2) times 100 percent, or by
				// (ht / 2) times 100 percent. For example, wh 200 gives 10000.
				this.draw_ptn_sub2(app, 218, x, y, 100 * wh / 2, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
				this.draw_ptn_sub2(app, 218, x, y, 100, 100 * ht / 2, 0, 100, 100, 0, 0, 0, 0, 0, 0);
				this.draw_ptn_sub2(app, 218, x + wh - 2, y, 100, 100 * ht / 2, 0, 100, 100, 0, 0, 0, 0, 0, 0);
				this.draw_ptn_sub2(app, 218, x, y + ht - 2, 100 * wh / 2, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
				// Bit 512 hides corner patterns 183 and 186, and bit 1024 hides 184 and 185.
				if ((mode & 512) == 0)
				{
					this.draw_ptn(app, 183, x, y);
					this.draw_ptn(app, 186, x + wh - 100, y + ht - 43);
				}
				if ((mode & 1024) == 0)
				{
					this.draw_ptn(app, 184, x + wh - 49, y);
					this.draw_ptn(app, 185, x, y + ht - 43);
				}
				return;
			}
			// 6240 covers bits 32, 64, 2048 and 4096. This branch draws a stretched centre, four
			// stretched edges and four corners, each 28 wide.
			if ((mode & 6240) != 0)
			{
				float scale_x = (float)(wh - 10) / 52f;
				float scale_y = (float)(ht - 10) / 52f;
				// The 0.009 keeps a quotient that floating point leaves just below a whole percent
				// from being truncated down. For example, wh 114 gives 104 / 52 = 2.0, which
				// becomes 200.
				int pct_x = (int)(((double)scale_x + 0.009) * 100.0);
				int pct_y = (int)(((double)scale_y + 0.009) * 100.0);
				int ptn_ofs = 0;
				int center_ptn = 181;
				// Bit 64 moves every frame pattern 8 lower and uses centre pattern 180.
				if ((mode & 64) != 0)
				{
					ptn_ofs = 8;
					center_ptn = 180;
				}
				if ((mode & 2048) == 0)
				{
					this.draw_ptn_sub2(app, center_ptn, x + 5, y + 5, pct_x, pct_y, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
				}
				if ((mode & 4096) == 0)
				{
					// Edges stretch the space left between the 28-wide corners. For example, wh
					// 114 gives (114 - 56) / 4 = 14.5, which becomes 1450 percent.
					scale_x = (float)(wh - 56) / 4f;
					pct_x = (int)(((double)scale_x + 0.009) * 100.0);
					this.draw_ptn_sub2(app, 176 - ptn_ofs, x + 28, y, pct_x, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					this.draw_ptn_sub2(app, 177 - ptn_ofs, x + 28, y + ht - 28, pct_x, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					scale_y = (float)(ht - 56) / 4f;
					pct_y = (int)(((double)scale_y + 0.009) * 100.0);
					this.draw_ptn_sub2(app, 178 - ptn_ofs, x, y + 28, 100, pct_y, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					this.draw_ptn_sub2(app, 179 - ptn_ofs, x + wh - 28, y + 28, 100, pct_y, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					this.draw_ptn_sub2(app, 172 - ptn_ofs, x, y, 100, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					this.draw_ptn_sub2(app, 173 - ptn_ofs, x + wh - 28, y, 100, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					this.draw_ptn_sub2(app, 174 - ptn_ofs, x, y + ht - 28, 100, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					this.draw_ptn_sub2(app, 175 - ptn_ofs, x + wh - 28, y + ht - 28, 100, 100, 0, 100, alpha, 0, 0, 0, 0, 0, 0);
					return;
				}
			}
			else if ((mode & 256) != 0)
			{
				// Bit 256 draws a white two-pixel border, a two-part gradient inside it and corner
				// pattern 183 only.
				this.__setColor(app, 16777215);
				this._fillRect(x, y, wh, 2);
				this._fillRect(x, y + ht - 2, wh, 2);
				this._fillRect(x, y, 2, ht);
				this._fillRect(x + wh - 2, y, 2, ht);
				this.gradation(app, x + 2, y + 2, wh - 4, (ht - 4) / 2, -939508568, -939498019);
				this.gradation(app, x + 2, y + 2 + (ht - 4) / 2, wh - 4, (ht - 4) / 2, -939498019, -939508568);
				this.draw_ptn(app, 183, x, y);
			}
		}
	}
}
