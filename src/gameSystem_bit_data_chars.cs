/*
 * Holds a set of shared helpers for the game system, grouped in one part of the class. One group
 * packs and unpacks flags and multi-word numbers inside the short and sbyte arrays on GameLib,
 * such as scr_hensu, scr_flg and save buffers. Another draws right-aligned numbers and rebuilds
 * the stored play time from four 16-bit words. Character spawning (gchr_init, then gchr_Chara for
 * each slot) fills the per-slot gchr_* arrays, and the treasure-box branch reads its opened bits
 * with sint_bit_get. The file ends with a two-entry deferred sprite queue and an alpha sprite
 * drawer that clips horizontally.
 */
using System;
using UnityEngine;

public partial class gameSystem {
	/// <summary>
	/// Draws digits right to left, starting at psX and stepping left by the width of "1". zketa is
	/// a minimum digit count padded with zeros. For data=5 and zketa=3 it draws "5", then "0", then
	/// "0", giving "005" ending at psX. The do-while draws "0" once for data=0 when zketa=0.
	/// </summary>
	private void draw_kazu_str(GameLib app, int data, int zketa, int psX, int psY) {//数値表示
		int i, w1;
		int mHyouji = 0;

		if (data < 0) {
			mHyouji = 1;
			data = data * -1;
		}





		w1 = get_str_width("1");
		do {

			i = data % 10;
			data = data / 10;
			_drawString (Convert.ToString (i), psX, psY);
			psX = psX - w1;
			if (zketa != 0) {
				zketa--;
			}
		} while (-data != 0 || zketa != 0);
		// The minus sign lands one digit width left of the last digit drawn.
		if (mHyouji == 1) {
			_drawString ("-", psX, psY);
		}
	}
	/// <summary>
	/// Same digit loop as draw_kazu_str, but it draws through drawString_sub with a style type and
	/// steps by the constant KEY_DIR_1 instead of a measured glyph width.
	/// </summary>
	private void draw_kazu_str_sub(GameLib app, int data, int zketa, int psX, int psY, int type) {//数値表示



		int i;



		int mHyouji = 0;

		if (data < 0) {
			mHyouji = 1;
			data = data * -1;
		}





		do {

			i = data % 10;
			data = data / 10;
			drawString_sub (app, Convert.ToString (i), psX, psY, type);
			psX = psX - KEY_DIR_1;
			if (zketa != 0) {
				zketa--;
			}
		} while (-data != 0 || zketa != 0);
		if (mHyouji == 1) {
			drawString_sub (app, "-", psX, psY, type);
		}
	}
	/// <summary>
	/// Rebuilds a 64-bit time from four shorts stored in scr_hensu after SYS_KEY_BUTTON_ON+24,
	/// least significant word first.
	/// </summary>
	private long get_game_time (GameLib app) {
		int a;
		short[] w = new short [4];
		long b;

		for (a = 0; a < 4; a++) {
			w [a] = (short)app.scr_hensu [SYS_KEY_BUTTON_ON + 24 + a];
		}
		long g;

		// The 65535 mask undoes sign extension: a stored short of -1 becomes 65535 before it is
		// shifted into place.
		g = w [0] & 65535;
		b = g & 65535;
		g = w [1];
		b |= (g & 65535) << 16;
		g = w [2];
		b |= (g & 65535) << KEY_DIR_20;
		g = w [3];
		b |= (g & 65535) << 48;
		return (b);
	}
	/// <summary>
	/// Adds the milliseconds elapsed since app.startGameTime to the stored time and caps the total
	/// at a fixed ceiling.
	/// </summary>
	private long now_get_game_time(GameLib app) {
		long l;

		l = get_game_time(app);
		l += currentTimeMillis() - app.startGameTime;
		if (l >= 3599999000L) {
			l = 3599999000L;
		}
		return (l);
	}
	/// <summary>
	/// bit is 0-based: byte bit/8, bit bit%8 within that byte. len is the field size in bytes, so
	/// bit=10 sets bit 2 of sdat[idx+1], and bit indexes past len*8-1 are ignored.
	/// </summary>
	private void byte_bit_set (GameLib app, sbyte[] sdat, int idx,
                int len, int bit, int set) {

		int j = 0;

		len--;
		j = bit / 8;
		bit %= 8;

		if (len < j) {
			return;
		}
		if (set == 0) {
			sdat [idx + j] &= ((sbyte)~(1 << bit));
		} else {
			sdat [idx + j] |= ((sbyte)(1 << bit));
		}
	}
	/// <summary>
	/// Reads the bit that byte_bit_set writes and returns 0 for indexes past the field.
	/// </summary>
	private int byte_bit_get(GameLib app, sbyte[] sdat, int idx, int len, int bit) {

		int j = 0;

		len--;
		j = bit / 8;
		bit %= 8;

		if (len < j) {
			return (0);
		}
		if ((sdat [idx + j] & (1 << bit)) != 0) {
			return (1);
		}
		return (0);
	}
	/// <summary>
	/// Unlike byte_bit_set, bit is 1-based and words are 16 bits: bit=1 is bit 0 of sdat[idx], and
	/// bit=17 is bit 0 of sdat[idx+1]. len counts shorts.
	/// </summary>
	private void sint_bit_set (GameLib app, short[] sdat, int idx, int len, int bit, int set) {
		int j = 0;

		bit--;
		len--;
		j = bit / 16;
		bit %= 16;

		if (len < j) {
			return;
		}
		if (set == 0) {
			sdat [idx + j] &= (short)(~(1 << bit));
		} else {

			sdat [idx + j] |= (short)(1 << bit);
		}
	}

	/// <summary>
	/// 1-based read matching sint_bit_set. gchr_Chara uses it for treasure-box opened flags.
	/// </summary>
	private int sint_bit_get(GameLib app, short[] sdat, int idx, int len, int bit) {
		int j = 0;

		bit--;
		len--;
		j = bit / 16;
		bit %= 16;

		if (len < j) {
			return (0);
		}
		if ((sdat [idx + j] & (1 << bit)) != 0) {
			return (1);
		}
		return (0);
	}
	public int sint_get (GameLib app, short[] sdat, int idx) {//16bit数を32bit変数に読み込む
		int i;

		// The low word is masked to unsigned, but the high word keeps its sign. So low=-1 and
		// high=0 give 65535, while low=-1 and high=-1 give -1.
		i = (sdat [idx] & 65535) + (sdat [idx + 1] * 65536);
		return (i);
	}
	private void sint_set(GameLib app, short[] sdat, int idx, int dat) {//32bit変数を16bit数に書き込む
		sdat[idx] = (short) (dat & 65535);
		// Stores the upper 16 bits in the second word, so sint_get returns dat unchanged.
		sdat[idx + 1] = (short) (65535 & dat >> 16);
	}
	/// <summary>
	/// Reads the 32-bit value as sint_get does, adds add, then writes it back as sint_set does.
	/// </summary>
	private void sint_add(GameLib app, short[] sdat, int idx, int add) {//32bit変数を16bit数に書き込む
		int i;

		i = (sdat [idx] & 65535) + (sdat [idx + 1] * 65536);
		i += add;
		sdat [idx] = (short)(i & 65535);
		sdat [idx + 1] = (short)(65535 & i >> 16);
	}
	/// <summary>
	/// Returns stored value minus chk, so the sign tells whether the stored value is below, equal
	/// to or above chk.
	/// </summary>
	private int sint_cmp (GameLib app, short[] sdat, int idx, int chk) {//16bit数を32bit変数に読み込む
		int i;

		i = (sdat [idx] & 65535) + (sdat [idx + 1] * 65536);
		i -= chk;
		return (i);
	}
	/// <summary>
	/// Little-endian read of siz bytes, built from the highest byte down. Bytes 52 and 18 with
	/// siz=2 give 18*256+52=4660.
	/// </summary>
	private int bdat_get (GameLib app, sbyte[] bdat, int idx, int siz) {
		int i;

		int j = 0;

		for (i = siz - 1; i >= 0; i--) {
			j <<= 8;
			j |= bdat [idx + i] & 255;
		}
		return (j);
	}
	/// <summary>
	/// Inverse of bdat_get: writes the low byte first, then shifts dat right by 8 for each
	/// following byte.
	/// </summary>
	private void bdat_set (GameLib app, sbyte[] bdat, int idx, int dat, int siz) {
		int i;

		for (i = 0; i < siz; i++) {
			bdat [idx] = ((sbyte)(dat & 255));
			idx++;
			dat >>= 8;
		}
	}
	/// <summary>
	/// Sets or clears 0-based flag num in the bit field that starts at byte idx of app.scr_flg.
	/// Unlike byte_bit_set, there is no length limit.
	/// </summary>
	private void bflg_set (GameLib app, int idx, int num, int bit) {
		int i;

		i = num / 8;
		num %= 8;
		if (bit != 0) {
			app.scr_flg [idx + i] |= ((sbyte)(1 << num));
		} else {
			app.scr_flg [idx + i] &= ((sbyte)~(1 << num));
		}
	}
	private int bflg_chk(GameLib app, int idx, int num) {
		int i;

		i = num / 8;
		num %= 8;
		if ((app.scr_flg [idx + i] & (1 << num)) != 0) {
			return (1);
		}
		return (0);
	}
	/// <summary>
	/// Vibrates only when sys_save[3] is nonzero and time is not 99. The time value is not used
	/// otherwise.
	/// </summary>
	private void vib_time_set(GameLib app, int time) {
		if (shared_data.sys_save [3] != 0 && time != 99) {
			vib_set ();
		}
	}
	private int warp_use_chk(GameLib app, int chr) {
		int i = 0;

		return (i);


	}
	private int all_warp_use_chk(GameLib app) {
		int j = 0;

		return (j);
	}
	/// <summary>
	/// scr_hensu[88] acts as a one-shot request. A negative value means none is pending, and the
	/// track is then chosen from the current state.
	/// </summary>
	private void map_bgm_req_set(GameLib app) {//BGMをセットす
		if (app.scr_hensu [88] < 0) {
			if (app.scr_flg [100] != 0) {
				bgm_req (app, 1);
			} else if (app.scr_hensu [299] == 0) {
				if (app.air_ship_ofy > 0) {
					bgm_req (app, 9);
				} else {

					bgm_req (app, 0);
				}
			} else {
				bgm_req (app, map_bgm_tbl [app.scr_hensu [299] - 1]);
			}
		} else {
			// 99 means stop. Any other pending value is played as a track number, and the reset to
			// -1 below keeps it from repeating.
			if (app.scr_hensu [88] == 99) {
				bgm_stop (app);
			} else {
				bgm_req (app, app.scr_hensu [88]);
			}
			app.scr_hensu [88] = (short)-1;
		}
	}
	/// <summary>
	/// Returns the battle background for a map: btl_btbg_tbl by default, or a replacement chosen by
	/// which scr_stop area holds the player.
	/// </summary>
	private int btl_map_num_set (GameLib app, int map_num) {
		int i;

		int j = btl_btbg_tbl [map_num];
		int k;

		int l = 9999;
		if (btl_btbg_chg_tbl[map_num][0] >= 0) {
			i = 0;
			while (i < app.scr_stop_cnt) {
				// Area rectangles are half-open: x in [r[0], r[2]) and y in [r[1], r[3]). The
				// first match wins, and l stays 9999 when none matches.
				if (app.gchr_x [app.plyIdx] >= app.scr_stop [i] [0]
					&& app.gchr_x [app.plyIdx] < app.scr_stop [i] [2]
					&& app.gchr_y [app.plyIdx] >= app.scr_stop [i] [1]
					&& app.gchr_y [app.plyIdx] < app.scr_stop [i] [3]) {
					l = i;
					break;
				}
				i++;
			}
			if (l < app.scr_stop_cnt) {
				int cnt;
				i = 0; cnt = 0;
				// The change row is groups of a background value k followed by area indices ending
				// in -1. For {5,0,2,-1,7,1,-1}, area 2 returns 5 and area 1 returns 7.
				while (i < btl_btbg_chg_tbl[map_num].Length) {
					k = btl_btbg_chg_tbl [map_num] [i]; i++;
					while (btl_btbg_chg_tbl [map_num] [i] != -1) {
						if (btl_btbg_chg_tbl [map_num] [i] == l) {
							cnt = -1;
							break;
						}
						i++;
					}
					if (cnt == -1) {
						j = k;
						break;
					}
					i++;
				}
			}
		}
		return (j);
	}
	/// <summary>
	/// Clears per-map character state before slots are filled by gchr_Chara. 115 is the slot count
	/// that gchr_Chara rejects at or above.
	/// </summary>
	private void gchr_init(GameLib app) {
		int i;

		app.mag_atk_cnt = 0;
		app.ply_atr_now_eve = -1;
		app.quick_save_flg = 0;
		app.magTrg = (sbyte)(app.movKey = 0);
		app.scr_flg [KEY_DIR_3] = 0;
		app.iniMesFlg = 0;
		app.selSys = app.selMnu = app.selItm = 0;
		app.cptDrw = 0;
		shared_data.mnuFlg = 0;
		for (i = 0; i < 115; i++) {
			app.gchr_flg [i] = 0;
			app.gchr_flg2 [i] = 0;
		}
		for (i = 0; i < 4; i++) {
			app.map_item_max_keep_tbl [i] [0] = 0;
			app.map_item_max_keep_tbl [i] [1] = 0;
		}
		for (i = 0; i < KEY_DIR_20; i++) {
			app.tbox_map_idx_tbl [i] = 0;
		}
		app.pshChr = -1;
		app.player_walk_end_flg = 0;
		app.eveChrCnt = 0;
		app.tboxIdx = app.map_tbox_idx = -1;
		app.mov_vec = app.mov_joy_old = 0;
		move_chr_init (app);
		for (i = 0; i < 100; i++) {
			app.worp_flg [i] = 0;
		}
		app.worp_chr_idx = -1;
		app.worp_snd_flg = 0;
		// Starting both at 115 lets gchr_Chara lower them to the smallest slot of each kind.
		app.mst_chr_idx = app.obj_chr_idx = 115;
		app.scr_hensu [84] = -1;
		fukidasi_ctrl (app, -1);
		for (i = 0; i < 8; i++) {
			app.mimic_idx_tbl [i] = -1;
		}
		kakoi_init (app);
		kotei_flo_init (app);
		ship_btn_ctrl_init (app);
	}
	/// <summary>
	/// Fills slot num from one map entry. Tile coordinates and sizes are scaled by 60. hp is
	/// multiplied by 10, and some parameters double as offsets or flags.
	/// </summary>
	private void gchr_Chara(GameLib app, int num, short x, short y, sbyte image_num, sbyte muki, sbyte char_type, sbyte move_type, short char_hp, short char_str, short char_def1, short char_def2, short char_spd, sbyte char_think, sbyte char_dam, sbyte char_alp, short char_eve, sbyte char_ang) {

		int i;

		int d;

		short be;

		short ae;

		int a;

		int[][] rgChk = {
			new[] {
				USER_KEY_BUTTON_MAX,
				0
            },
			new[] {
				SYS_KEY_BUTTON_ON,
				0
            },
			new[] {
				128,
				0
            },
			new[] {
				128,
				8
            },
			new[] {
				192,
				8
            },
			new[] {
				2097152,
				0
            },
			new[] {
				4194304,
				0
            }
        };

		if (num >= 115) {
			return;
		}
		x *= 60;
		y *= 60;
		// On a warp, the map's own player spawn is saved to scr_hensu[1111], [1112] and [316]
		// before the warp target replaces it.
		if (num == app.plyIdx && app.worpFlg != 0) {
			app.scr_hensu [1111] = x;
			app.scr_hensu [1112] = y;
			app.scr_hensu [316] = muki;
			if (app.worpPosX >= 0) {
				x = (short)app.worpPosX;
				y = (short)app.worpPosY;
				muki = app.worpMuki;
			}
			if (app.worpFlg == 2) {
				app.worpWalk = 0;
				app.quick_save_flg = 2;
			}
			app.worpFlg = 0;
		}
		app.gchr_spc [num] = -1;
		// For type 5, the subtype is kept in gchr_spc. Subtypes 5 and 6 become type 4, so they
		// reach sp_chr_req below.
		if (char_type == 5) {
			app.gchr_spc [num] = move_type;
			switch (move_type) {
			case 5:
			case 6:
				char_type = 4;
				move_type = 1;
				break;
			}
		}
		app.gchr_eve [num] = (sbyte)char_eve;
		app.gchr_flg [num] |= 1;
		app.gchr_image_num [num] = image_num;
		app.gchr_ofs_y [num] = 0;
		app.gchr_ofs_x [num] = 0;
		// Values above 100 are a draw offset, not a position shift: char_def2=103 gives
		// gchr_ofs_x=3, while char_def2=30 adds 30 to x.
		if (char_def2 > 100) {
			app.gchr_ofs_x [num] = (sbyte)(char_def2 - 100);
		} else {
			x += (short) char_def2;
		}
		if (char_spd > 100) {
			app.gchr_ofs_y [num] = (sbyte)(char_spd - 100);
		} else {
			y += (short) char_spd;
		}
		app.gchr_make_x [num] = be = x;
		app.gchr_make_y [num] = ae = y;
		sbyte ym;
		app.gchr_move_muki [num] = ym = muki;
		app.gchr_muki [num] = ym = ym;
		app.gchr_make_muki [num] = ym;
		app.gchr_make_ang [num] = app.gchr_ang [num] = char_ang;
		app.gchr_move_type [num] = move_type;
		app.gchr_ptn_cnt [num] = 0;
		app.gchr_think_cnt [num] = 0;
		app.gchr_stp_cnt [num] = 0;
		app.gchr_act_cnt [num] = ym = 0;
		app.gchr_muki_chg [num] = ym;
		app.gchr_object_x [num] = app.gchr_old_x [num] = app.gchr_x [num] = x;
		app.gchr_object_y [num] = app.gchr_old_y [num] = app.gchr_y [num] = y;
		app.gchr_char_type [num] = char_type;
		app.gchr_atr_type [num] = 1;
		app.gchr_atr_size_x [num] = char_str * 60;
		app.gchr_atr_size_y [num] = char_def1 * 60;
		// char_think 1 to 7 picks a row of rgChk whose two values are ORed into gchr_flg and
		// gchr_flg2.
		if (char_think != 0) {
			app.gchr_flg [num] |= rgChk [char_think - 1] [0];
			app.gchr_flg2 [num] |= rgChk [char_think - 1] [1];
		}
		// Read unsigned: sbyte -106 is 150, which stores alpha 50 and sets the 1073741824 flag.
		if (char_alp != 0) {
			i = char_alp & 255;
			if (i > 100) {
				char_alp = (sbyte)(i - 100);
				app.gchr_flg [num] |= 1073741824;
			}
		}
		// Out-of-range alpha becomes fully opaque (100), and 1 is treated as 0.
		if (char_alp <= 0 || char_alp > 100) {
			char_alp = 100;
		} else if (char_alp == 1) {
			char_alp = 0;
		}
		app.gchr_alpha [num] = (sbyte)char_alp;
		app.gchr_object_z [num] = app.gchr_old_z [num] = app.gchr_z [num] = app.gchr_make_z [num] = app.gchr_bef_z [num] = 0;
		app.gchr_hp [num] = app.gchr_hp_max [num] = (short)(char_hp * 10);
		app.gchr_spd [num] = app.gchr_bas_spd [num] = (short)15;
		app.gchr_add_pru [num] = 0;
		app.gchr_rot_add [num] = app.gchr_add_pru_cnt [num] = 0;
		app.gchr_talk_flg [num] = -1;
		app.gchr_ang_idx [num] = 0;
		if (num == app.plyIdx) {
			app.con_mst_flg = 0;
			// On continue, the position, spawn point and facing saved in scr_hensu[294] to [297]
			// and [1110] replace the map values.
			if (app.continue_flg != 0) {
				app.gchr_x [num] = (app.gchr_old_x [num] = (app.gchr_object_x [num] = x = (short)app.scr_hensu [294]));
				app.gchr_y [num] = (app.gchr_old_y [num] = (app.gchr_object_y [num] = y = (short)app.scr_hensu [295]));
				be = (short) app.scr_hensu [296];
				ae = (short) app.scr_hensu [297];
				muki = app.gchr_move_muki [num] = app.gchr_muki [
					num] = app.gchr_make_muki [num] = (sbyte)app.scr_hensu [1110];
				char_ang = app.gchr_ang [num] = app.gchr_make_ang [num] = 0;
				app.con_mst_flg = 1;
				app.continue_flg = 0;
				app.quick_save_cansel = 0;
				app.ply_old_x = x;
				app.ply_old_y = y;
			} else if (app.worpWalk != 0) {
				// Pulls the player back along the facing axis by worpWalk/4 tiles. muki=0 with
				// worpWalk=8 moves x by -120. Even facings move x and odd facings move y.
				if ((muki & 1) == 0) {
					x += (short)((muki - 1) * (app.worpWalk / 4) * 60);
					app.gchr_x [num] = (app.gchr_old_x [num] = (app.gchr_object_x [num] = x));
				} else {
					y += (short)((2 - muki) * (app.worpWalk / 4) * 60);
					app.gchr_y [num] = (app.gchr_old_y [num] = (app.gchr_object_y [num] = y));
				}
			}
			if (app.scr_hensu [299] == 0) {
				app.scr_hensu [251] = app.gchr_x [app.plyIdx];
				app.scr_hensu [252] = app.gchr_y [app.plyIdx];
			}
			app.gchr_hp [num] = (app.gchr_hp_max [num] = 1);
			// Saves the final player state, which the continue branch above reads back.
			app.scr_hensu [294] = x;
			app.scr_hensu [295] = y;
			app.scr_hensu [1110] = muki;
			app.scr_hensu [296] = be;
			app.scr_hensu [297] = ae;
			app.gchr_make_x [app.plyIdx] = be;
			app.gchr_make_y [app.plyIdx] = ae;
			chara_worp (app, app.gchr_object_x [app.plyIdx], app.gchr_object_y [app.plyIdx], app.gchr_muki [app.plyIdx]);
			app.gchr_flg [num] |= 24576;
			app.gchr_atr_type [num] = 1;
			app.scr_hensu [92] = app.gchr_muki [app.plyIdx];
			gctrl_play_make (app, num);
		} else if (num == 1 && image_num == 95) {
			app.gchr_x [num] = (app.gchr_old_x [num] = (app.gchr_object_x [num] = (app.gchr_make_x [num] = (short)app.scr_hensu [253])));
			app.gchr_y [num] = (app.gchr_old_y [num] = (app.gchr_object_y [num] = (app.gchr_make_y [num] = (short)app.scr_hensu [254])));
			app.gchr_muki [num] = app.gchr_move_muki [num] = app.gchr_make_muki [num] = app.scr_flg [KEY_DIR_27];
			char_ang = app.gchr_ang [num] = app.gchr_make_ang [num] = 0;
			app.gchr_flg [num] |= USER_KEY_BUTTON_MAX;
		} else if (num == 2 && image_num == 96) {
			if (airship_typ_get (app) == 3) {
				image_num = (app.gchr_image_num [num] = 98);
			}
			app.gchr_x [num] = (app.gchr_old_x [num] = (app.gchr_object_x [num] = (app.gchr_make_x [num] = (short)
				app.scr_hensu [93])));
			app.gchr_y [num] = (app.gchr_old_y [num] = (app.gchr_object_y [num] = (app.gchr_make_y [num] = (short)
				app.scr_hensu [94])));
			app.gchr_muki [num] = app.gchr_move_muki [num] = app.gchr_make_muki [num] = app.scr_flg [KEY_DIR_28];
			char_ang = app.gchr_ang [num] = app.gchr_make_ang [num] = 0;
			app.gchr_flg [num] |= USER_KEY_BUTTON_MAX;
		} else if (num == 999 && image_num == KEY_DIR_15) {
			app.gchr_x [num] = (app.gchr_old_x [num] = (app.gchr_object_x [num] = (app.gchr_make_x [num] = (short)app.scr_hensu [95])));
			app.gchr_y [num] = (app.gchr_old_y [num] = (app.gchr_object_y [num] = (app.gchr_make_y [num] = (short)app.scr_hensu [96])));
			app.gchr_muki [num] = app.gchr_move_muki [num] = app.gchr_make_muki [num] = app.scr_flg [KEY_DIR_19];
			char_ang = app.gchr_ang [num] = app.gchr_make_ang [num] = 0;
		} else if (image_num == 94) {
			kakoi_req(app, num);
		} else if (image_num == KEY_DIR_MAX || image_num == 58) {
			// tboxIdx holds the first box slot, so a is this box's ordinal on the map plus the
			// map's base item number.
			if (app.tboxIdx == -1) {
				app.tboxIdx = num;
			}
			i = get_map_item_num(app, app.scr_hensu[299], app.scr_hensu[300]);
			a = num - app.tboxIdx + i;
			d = get_map_item_cnt(app, app.scr_hensu[299], app.scr_hensu[300]);
			// Opened flags are 1-based bits in the two words at 319+map*2. An opened box gets its
			// open image and minimap mark -1, and a closed one gets mark 3.
			if (a < KEY_DIR_20 && num - app.tboxIdx < d && sint_bit_get(app, app.scr_hensu, 319 + app.scr_hensu[299] * 2, 2, a + 1) != 0) {
				tbx_open_set(app, num);
				mini_map_point_set(app, x, y, app.gchr_atr_size_x[num], app.gchr_atr_size_y[num], -1);
			} else {
				mini_map_point_set(app, x, y, app.gchr_atr_size_x[num], app.gchr_atr_size_y[num], 3);
			}
			map_item_max_add(app, char_dam - 1, a);
		} else if (char_type == KEY_DIR_0) {
			mini_map_point_set(app, app.gchr_x[num], app.gchr_y[num], app.gchr_atr_size_x[num], app.gchr_atr_size_y[num], 2);
		} else if (char_type == KEY_DIR_1) {
			app.gchr_flg2[num] = 2;
			switch (move_type) {
			case 0:
				app.worp_chr_idx = num;
				app.gchr_flg[num] |= 16;
				app.gchr_char_type[num] = 2;
				app.gchr_move_type[num] = 1;
				break;
			case 1:
				if (app.mst_chr_idx > num) {
					app.mst_chr_idx = num;
				}
				app.gchr_flg[num] |= 16;
				app.gchr_char_type[num] = 2;
				app.gchr_move_type[num] = 1;
				break;
			case 2:
				if (app.obj_chr_idx > num) {
					app.obj_chr_idx = num;
				}
				app.gchr_flg[num] |= 16;
				app.gchr_char_type[num] = 2;
				app.gchr_move_type[num] = 1;
				break;
			case 3:
				break;
			}
		} else if (char_type == 4) {
			sp_chr_req(app, num);
		} else if (move_type == 5) {
			mov_flor_init(app, num);
		} else if (move_type >= 10 && move_type <= 13) {
			app.gchr_hp[num] = 1;
			app.gchr_spd[num] = app.gchr_bas_spd[num] = 6;
		}
		gchr_hig_get(app, num, app.gchr_x[num], app.gchr_y[num]);
	}
	/// <summary>
	/// Swaps a closed box image for its open image using a table that ends at -1. An unlisted image
	/// becomes 0. It also sets flag 536870912.
	/// </summary>
	private void tbx_open_set(GameLib app, int num) {

		sbyte[][] cditTbl = {
			new sbyte[] {
				KEY_DIR_MAX,
				57
			},
			new sbyte[] {
				58,
				59
			},
			new sbyte[] {
				-1,
				0
			}
        };
		int i = 0;
		sbyte j = 0;
		for (; cditTbl[i][0] != -1; i++) {
			if (app.gchr_image_num[num] == cditTbl[i][0]) {
				j = cditTbl[i][1];
				break;
			}
		}
		app.gchr_image_num[num] = j;
		app.gchr_flg[num] |= 536870912;
	}
	/// <summary>
	/// Combines the same two words that gchr_Chara tests for box flags, with the second word placed
	/// higher.
	/// </summary>
	private int tbx_bit_data_get (GameLib app, int mapNum) {
		int a;

		int i = 0;

		for (a = 1; a >= 0; a--) {
			i <<= KEY_DIR_4;
			i |= app.scr_hensu [319 + a + mapNum * 2] & 65535;
		}
		return (i);
	}
	private bool gchr_chk_life(GameLib app, int num) {
		// True only when the masked flags equal exactly 1.
		if ((app.gchr_flg [num] & KEY_DIR_5) == 1) {
			return (true);
		}
		return (false);
	}
	/// <summary>
	/// Clears the hit area at the current position before moving the character back to its spawn
	/// position, facing and angle.
	/// </summary>
	private void gchr_Reset (GameLib app, int num) {
		set_hit_atr (app, app.gchr_object_x [num], app.gchr_object_y [num], app.gchr_atr_size_x [num],
			app.gchr_atr_size_y [num], false);
		app.gchr_object_x [num] = (app.gchr_old_x [num] = (app.gchr_x [num] = app.gchr_make_x [num]));
		app.gchr_object_y [num] = (app.gchr_old_y [num] = (app.gchr_y [num] = app.gchr_make_y [num]));
		app.gchr_muki [num] = (app.gchr_move_muki [num] = app.gchr_make_muki [num]);
		app.gchr_ang [num] = app.gchr_make_ang [num];
	}
	private void top_draw_chr_init (GameLib app) {
		app.top_draw_cnt = 0;
	}
	/// <summary>
	/// Queues at most two deferred draws, and later requests are dropped until top_draw_chr_init
	/// empties the queue.
	/// </summary>
	private void top_draw_chr_req (GameLib app, int idx, int x, int y, short pat, int alpha, int rgb_alpha, int kage) {

		if (app.top_draw_cnt < 2) {
			int i = app.top_draw_cnt;
			app.top_draw_idx [i] = idx;
			app.top_draw_x [i] = x;
			app.top_draw_y [i] = y;
			app.top_draw_pat [i] = pat;
			app.top_draw_alpha [i] = alpha;
			app.top_draw_rgb_alpha [i] = rgb_alpha;
			app.top_draw_kage [i] = kage;
			app.top_draw_cnt++;
		}
	}
	private void top_draw_chr_disp(GameLib app) {
		for (int i = 0; i < app.top_draw_cnt; i++) {
			// Fully opaque entries use draw_chr. All others go through draw_chr_alpha.
			if (app.top_draw_alpha [i] == 100 && app.top_draw_rgb_alpha [i] == 100) {
				draw_chr (app, app.top_draw_idx [i], app.top_draw_x [i], app.top_draw_y [i],
					app.top_draw_pat [i], app.top_draw_kage [i]);
			} else {
				draw_chr_alpha (app,
					app.top_draw_idx [i], app.top_draw_x [i], app.top_draw_y [i], app.top_draw_pat [i],
					app.top_draw_alpha [i], app.top_draw_rgb_alpha [i], app.top_draw_kage [i]);
			}
		}
	}
	/// <summary>
	/// chr_ptn holds six values per pattern: two passed to SprReqSub, width, height, and an anchor
	/// x and y subtracted from the position.
	/// </summary>
	private void draw_chr_alpha (GameLib app, int idx, int x, int y, short pat,
		int alpha, int rgb_alpha, int kage) {
		int col;

		int row;

		int pos_x;

		int pos_y;

		int[] pos = new[] {
			0,
			0,
			0,
			0
        };
		pat *= 6;
		row = chr_ptn [pat + 3] & 255;
		pos_x = chr_ptn [pat + 4];
		pos_y = chr_ptn [pat + 5];


		col = (chr_ptn [pat + 2] & 255);
		int ofsX = -screen_ofx;
		int rgt = app.scr_put_dot_size_x;
		// When zoomed, the visible range widens by half a screen on each side.
		if (layer_zoom [1] != 1.0f || zoom_normal_flg != 0) {
			ofsX = -screen_ofx - screen_width/2;
			rgt = app.scr_put_dot_size_x + screen_width / 2;
		}
		// A sprite crossing the right edge is trimmed to the visible width, and one that ends at
		// or left of ofsX is skipped.
		if (x - pos_x + col > rgt) {
			col = rgt - (x - pos_x);
			if (col <= 0) {
				return;
			}
		} else if (x - pos_x + col <= ofsX) {
			return;
		}
		x += app.scr_ofs_x;
		y += app.scr_ofs_y;
		if (kage != 0) {
			// The shadow uses pattern 222, drawn lower at 70% of the sprite's alpha.
			int alp = 70 * alpha / 100;
			draw_ptn_sub2 (app, 222, x - pos_x, y + KEY_DIR_20, 100, 100, 0, alp, 100, 0, 0, 0, 0, 0, 0);
		}
		if (app.trans_mode == 4) {
			shared_data.sprite_hanten_flg = 1;
		}
		pos[2] = pos[3] = 0;
		int tm;
		// The low two bits of trans_mode rotate by 90 degrees each about the sprite centre, using
		// the untrimmed width.
		if ((tm = app.trans_mode & 3) != 0) {
			col = chr_ptn[pat + 2] & 255;
			tm *= 90;
			pos[2] = col / 2;
			pos[3] = row / 2;
		}
		SprReqSub (shared_data.all_img [(int)idx],
			x - pos_x, y - pos_y, (int) chr_ptn [pat + 0], (int) chr_ptn [pat + 1],
			(int) chr_ptn [pat + 2],
			row, pos[2], pos[3], 100, 100, tm, -1, 0, alpha, rgb_alpha);
		// Clears the mirror flag so trans_mode 4 affects only this sprite.
		shared_data.sprite_hanten_flg = 0;
	}
}
