/*
 * Works out battle damage and the rolls and queues around it, in a partial class that keeps its
 * state in the GameLib passed in and in shared_data. atk_hit_chk rolls miss and bonus for an
 * attack: it clears attack_hit_flg on a miss and sets the SYS_KEY_BUTTON_ON bit of other_flg on a
 * bonus, and it can pull in allied follow-up attacks through renkei_set. btl_damage_get later
 * reads that bit, together with renkei_atk_clr_flg and nor_atk_cri_flg, to add half again to its
 * result. dam_draw_req adjusts an amount through equipment and flag checks and stores it in the
 * first free row of req_dam_tbl. btl_que_tbl_set builds the agility-ordered action queue with the
 * insertion sort in que_tbl_fset, and target_reset picks a living replacement on the same side
 * when a target has no HP.
 */
using UnityEngine;

public partial class gameSystem {
	/// <summary>
	/// Returns the amount dealt by use_idx to target_idx. Mode 0 uses the attack total squared over
	/// defence, and a nonzero mode scales CHR_M by a skill percentage and by the CHR_M against
	/// CHR_MD gap. Skill kinds in column 8 of skill_data_tbl can return early with fixed or
	/// HP-based amounts.
	/// </summary>
	private int btl_damage_get(GameLib app, int use_idx, int target_idx, int mode) {
		int CHR_D = app.btl_chr_def[target_idx] + app.btl_chr_def2[target_idx];
		int CHR_M = app.btl_chr_mnd[use_idx] + app.btl_chr_mnd2[use_idx];
		int CHR_MD = app.btl_chr_mdef[target_idx] + app.btl_chr_mdef2[target_idx];
		int dam_kyousei = 0;
		int dam = 0, j, k, temp;
		int VIT = app.btl_chr_vit[target_idx];
		int kazu = 0;

		dam = app.btl_chr_str[use_idx] + app.btl_chr_atk2[use_idx];

		// With bcombo_num_idx of 2 or more, the totals come from scr_hensu rows for slot j instead
		// of the btl_chr_ arrays. Formation types add a tenth: type 2 to CHR_M, type 14 to dam for
		// slots 0, 4 and 5 and to CHR_M otherwise, and type 0 to k, so 250 becomes 275.
		if (app.bcombo_num_idx >= 2) {
			j = app.scr_hensu[273 + (app.bcombo_num_idx - 2)];

			CHR_M = app.scr_hensu[498 + j] + app.scr_hensu[586 + j] + app.scr_hensu[952 + j];
			dam = app.scr_hensu[474 + j] + app.scr_hensu[562 + j] + app.scr_hensu[928 + j] + app.scr_hensu[968 + j];
			k = app.scr_hensu[490 + j] + app.scr_hensu[570 + j] + app.scr_hensu[936 + j] + app.scr_hensu[976 + j];
			if (app.btl_jinkei_type == 2) {
				CHR_M += CHR_M / 10;
			} else if (app.btl_jinkei_type == 14) {
				if (j == 0 || j == 4 || j == 5) {
					dam += dam / 10;
				} else {
					CHR_M += CHR_M / 10;
				}
			} else if (app.btl_jinkei_type == 0) {
				k += k / 10;
			}
			// Equipment ids at or above 70 (weapon row) and 190 (armour row) index their bonus
			// tables from zero. The k total only reaches dam when the accessory check for 295
			// passes.
			if (app.scr_hensu[514 + j] >= 70) {
				dam += wep_str_tbl[app.scr_hensu[514 + j] - 70];
			}
			if (app.scr_hensu[522 + j] >= 190) {
				k += amr_def_tbl[app.scr_hensu[522 + j] - 190];
			}
			if (ace_soubi_chk(app, j, 295) != 0) {
				dam += k;
			}
		}

		// For commands 9 and 2 with skillIdxSta of 172 or more, the caller's mode is replaced: 1
		// when column 9 is 118 or the command is 2, else 0.
		if (app.btl_com_dat == 9 || app.btl_com_dat == 2) {
			if (app.skillIdxSta >= 172) {
				mode = 0;
				if (skill_data_tbl[app.skillIdxSta][9] == 118 || app.btl_com_dat == 2) {
					mode = 1;
				}
			}
		}

		// A target defence of -1 or lower returns 1 or 0 at once, with a 70% chance of 0 that also
		// clears attack_hit_flg. This is skipped when a bonus flag is set, or for weapon 86 on
		// command 1, and then CHR_D becomes 100 so the formula runs. In the nonzero mode only
		// exactly -1 triggers the roll.
		if (mode == 0) {
			if (app.btl_chr_def[target_idx] <= -1) {
				if ((app.other_flg & SYS_KEY_BUTTON_ON) == 0 && !app.renkei_atk_clr_flg[use_idx] && !app.nor_atk_cri_flg[target_idx]) {
					if (chr_wep_chk(app, use_idx, 86) != 0 && app.btl_com_dat == 1) {
						CHR_D = 100;
					} else {
						k = 1;
						if (srnd(app) % 100 < 70) {
							app.attack_hit_flg = false;
							k = 0;
						}
						return k;
					}
				} else {
					CHR_D = 100;
				}
			}
		} else {
			if (app.btl_chr_def[target_idx] == -1) {
				k = 1;
				if (srnd(app) % 100 < 70) {
					app.attack_hit_flg = false;
					k = 0;
				}
				return k;
			}
		}

		// Kinds KEY_DIR_26 (always) and 186 (with chance column KEY_DIR_1 percent) take a share of
		// the target's HP. Column 11 of 2 gives current HP minus a percentage of max, e.g. 800 -
		// 1000*30/100 = 500. Otherwise it is a percentage of current HP, e.g. 800*25/100 = 200.
		if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_26 || skill_data_tbl[app.skillIdxSta][8] == 186) {
			k = 0;
			if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_26 || srnd(app) % 100 < skill_data_tbl[app.skillIdxSta][KEY_DIR_1]) {
				k = skill_data_tbl[app.skillIdxSta][7];
				if (skill_data_tbl[app.skillIdxSta][11] == 2) {
					k = app.btl_chr_hp_max[target_idx] * skill_data_tbl[app.skillIdxSta][KEY_DIR_0] / 100;
					app.dam_limit_flg = true;
					k = app.btl_chr_hp_write[target_idx] - k;
				} else {
					if (skill_data_tbl[app.skillIdxSta][11] == 1) {
						k = skill_data_tbl[app.skillIdxSta][KEY_DIR_1];
					}
					int hp_write = app.btl_chr_hp_write[target_idx];
					k = hp_write * k / 100;
					k = damage_counter_stop(app, k, 0);
				}
				// Enemy targets get 0 unless btl_esc_flg is set, and player targets with flag bit
				// 1 take half.
				if (!app.btl_esc_flg && target_idx >= shared_data.btl_ply_max) {
					k = 0;
				}
				if ((app.btl_chr_flg[target_idx] & 1) != 0 && target_idx < shared_data.btl_ply_max) {
					k /= 2;
				}
			}
			// Only KEY_DIR_26 with column 11 of 0 returns a zero here; any other zero falls
			// through to the normal calculation.
			if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_26 && skill_data_tbl[app.skillIdxSta][11] == 0) {
				return k;
			}
			if (k != 0) {
				if (skill_data_tbl[app.skillIdxSta][8] == 186) {
					app.half_dam_hit_flg = true;
				}
				return k;
			}
		} else {
			// KEY_DIR_28 returns twice the user's current HP, halved back when column 9 is 160 and
			// btl_esc_flg is clear.
			if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_28) {
				app.dam_limit_flg = true;
				dam_kyousei = app.btl_chr_hp_write[use_idx] << 1;
				if (skill_data_tbl[app.skillIdxSta][9] == 160 && !app.btl_esc_flg) {
					dam_kyousei >>= 1;
				}
				return dam_kyousei;
			} else if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_SC_UP) {
				app.dam_limit_flg = true;
				if (skill_data_tbl[app.skillIdxSta][11] == 0) {
					return 12800;
				}
				return 25600;
			} else if (skill_data_tbl[app.skillIdxSta][8] == 136) {
				dam_kyousei = skill_data_tbl[app.skillIdxSta][7];
				// Column 11 is the modulus here, so this kind adds srnd(app) % column 11 to column
				// 7.
				dam_kyousei += srnd(app) % skill_data_tbl[app.skillIdxSta][11];
				return dam_kyousei;
			} else if (skill_data_tbl[app.skillIdxSta][8] == 196) {
				// Adds srnd(app) % 199998 to -99999, so the result may be negative.
				dam_kyousei = -99999 + srnd(app) % 199998;
				app.dam_limit_flg = true;
				return dam_kyousei;
			} else if (skill_data_tbl[app.skillIdxSta][8] == 203) {
				// Multiplies column 11 by the hundreds digit of the queue head's HP plus that of
				// btl_keep_sp, e.g. HP 1234 and 560 give 10 * (2 + 5) = 70.
				dam_kyousei = skill_data_tbl[app.skillIdxSta][11] * (app.btl_chr_hp_write[shared_data.btl_act_que_tbl[0]] % 1000 / 100 + app.btl_keep_sp % 1000 / 100);
				app.dam_limit_flg = true;
				return dam_kyousei;
			} else if (skill_data_tbl[app.skillIdxSta][8] == 70) {
				k = 0;
				app.dam_limit_flg = true;
				if (app.btl_esc_flg || target_idx < shared_data.btl_ply_max) {
					// Kind 70 leaves the target on 1 HP, but only for player targets or when
					// btl_esc_flg is set; otherwise it returns 0.
					k = app.btl_chr_hp_write[target_idx] - 1;
				}
				return k;
			}
		}

		if (mode != 0) {
			k = skill_data_tbl[app.skillIdxSta][7];
			// The percentage is column 7, or a random value from column 7 up to column KEY_DIR_1
			// for column 9 of 112, or column 11 for kind 185 when target flg2 bit 4 is set.
			if (skill_data_tbl[app.skillIdxSta][9] == 112) {
				k = srnd(app) % (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] - skill_data_tbl[app.skillIdxSta][7]) + skill_data_tbl[app.skillIdxSta][7];
			} else if (skill_data_tbl[app.skillIdxSta][8] == 185 || skill_data_tbl[app.skillIdxSta][9] == 185) {
				if ((app.btl_chr_flg2[target_idx] & 4) != 0) {
					k = skill_data_tbl[app.skillIdxSta][11];
				}
			}
			dam_kyousei = CHR_M * k / 100;
			// temp is the percent by which CHR_M exceeds CHR_MD and is floored at -50 only for
			// enemy targets. For example, CHR_M 200, CHR_MD 100 and k 150 give 300 + 300*50/100 =
			// 450.
			temp = (CHR_M - CHR_MD) * 100 / CHR_M;
			if (temp < -50 && target_idx >= shared_data.btl_ply_max) {
				temp = -50;
			}
			dam_kyousei += dam_kyousei * temp / 100;
			app.dam_limit_flg = true;
			// VIT now holds the target's magic defence, so the later VIT subtraction uses it in
			// this mode.
			VIT = app.btl_chr_mdef[target_idx] + app.btl_chr_mdef2[target_idx];
			dam_kyousei = add_para_hosei_dam_get(app, use_idx, target_idx, dam_kyousei, mode);
		} else {
			// For example, dam 100 against CHR_D 50 gives 10000/50 = 200.
			dam_kyousei = dam * dam / CHR_D;
			app.dam_limit_flg = true;
			dam_kyousei = add_para_hosei_dam_get(app, use_idx, target_idx, dam_kyousei, mode);
			// Each side in position 1 cuts a fifth, e.g. 500 -> 400 -> 320. For player attackers
			// this only happens when the weapon row is negative, or when flg2 bit 1073741824 is
			// clear and item column 1 is not 1. A player hitting a player keeps one fifth.
			if (use_idx < shared_data.btl_ply_max) {
				kazu = app.scr_hensu[269 + use_idx];
				if (app.scr_hensu[514 + kazu] < 0 || ((app.btl_chr_flg2[use_idx] & 1073741824) == 0 && item_dat_tbl[app.scr_hensu[514 + kazu]][1] != 1)) {
					if (shared_data.btl_chr_pos[use_idx] == 1) {
						dam_kyousei -= dam_kyousei / 5;
					}
					if (shared_data.btl_chr_pos[target_idx] == 1) {
						dam_kyousei -= dam_kyousei / 5;
					}
				}
				if (target_idx < shared_data.btl_ply_max) {
					dam_kyousei /= 5;
				}
			} else {
				if (shared_data.btl_chr_pos[use_idx] == 1) {
					dam_kyousei -= dam_kyousei / 5;
				}
				if (shared_data.btl_chr_pos[target_idx] == 1) {
					dam_kyousei -= dam_kyousei / 5;
				}
			}
		}

		if (app.btl_com_dat == 9 || app.btl_com_dat == 2 || mode != 0) {
			dam_kyousei = zoku_hosei_chk(app, use_idx, target_idx, dam_kyousei);
		}

		// Bonus hits add half, then spread by up to a tenth either way: 200 becomes 300, plus srnd
		// % 61 - 30. Player targets subtract VIT/4, and a flg 3 display request is queued.
		if ((app.other_flg & SYS_KEY_BUTTON_ON) != 0 || app.renkei_atk_clr_flg[use_idx] || app.nor_atk_cri_flg[target_idx]) {
			dam_kyousei += dam_kyousei / 2;
			k = srnd(app) % (dam_kyousei / 10 * 2 + 1) - dam_kyousei / 10;
			dam_kyousei += k;
			if (target_idx < shared_data.btl_ply_max) {
				dam_kyousei -= VIT / 4;
			}
			dam_draw_req(app, target_idx, 0, 3, 4, 0);
		} else {
			k = srnd(app) % (dam_kyousei / 10 * 2 + 1) - dam_kyousei / 10;
			dam_kyousei += k;
			if (target_idx < shared_data.btl_ply_max) {
				dam_kyousei -= VIT / 5;
			}
		}
		// Applied after VIT, so the halving also covers the bonus path.
		if ((app.btl_chr_flg[target_idx] & 1) != 0 && target_idx < shared_data.btl_ply_max) {
			dam_kyousei >>= 1;
		}
		// For KEY_DIR_11, column 11 of 0 or 3 and above clamps the amount to the target's HP with
		// a floor of 1. Column 11 of 1 quarters it and clamps it to SP. Column 11 of 2 is left
		// unclamped and skips damage_counter_stop.
		if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_11) {
			if (skill_data_tbl[app.skillIdxSta][11] == 0 || skill_data_tbl[app.skillIdxSta][11] >= 3) {
				if (app.btl_chr_hp_write[target_idx] < dam_kyousei) {
					dam_kyousei = app.btl_chr_hp_write[target_idx];
				} else if (dam_kyousei <= 0) {
					dam_kyousei = 1;
				}
			} else if (skill_data_tbl[app.skillIdxSta][11] == 1) {
				dam_kyousei /= 4;
				if (app.btl_chr_sp_write[target_idx] < dam_kyousei) {
					dam_kyousei = app.btl_chr_sp_write[target_idx];
				} else if (dam_kyousei <= 0) {
					dam_kyousei = 1;
				}
			}
		} else {
			dam_kyousei = damage_counter_stop(app, dam_kyousei, 0);
		}
		// heel_flg flips the sign once and is cleared, so it affects only this call.
		if (app.heel_flg) {
			dam_kyousei *= -1;
			app.heel_flg = false;
		}

		return dam_kyousei;
	}

	/// <summary>
	/// Each table row pairs a skill bit in column 0 with an enemy zoku value in column 1: bit 1
	/// with 2, and bit 2 with 1. Only enemy targets with nonzero zoku qualify. The bonus is a
	/// quarter (400 -&gt; 500) or, for kind 109, column 11 percent, and a skill carrying both bits
	/// can get both rows.
	/// </summary>
	private int zoku_hosei_chk(GameLib app, int use_idx, int target_idx, int damage) {
		int i;
		int[,] table = new int[2, 4] { { 1, 2, 1, 2 }, { 2, 1, 2, 1 } };
		if (skill_data_tbl[app.skillIdxSta][1] != 0 && target_idx >= shared_data.btl_ply_max && app.btl_mst_zoku[target_idx - shared_data.btl_ply_max] != 0) {
			for (i = 0; i < 2; i++) {
				if ((skill_data_tbl[app.skillIdxSta][1] & table[i, 0]) != 0 && app.btl_mst_zoku[target_idx - shared_data.btl_ply_max] == table[i, 1]) {
					if (skill_data_tbl[app.skillIdxSta][8] == 109) {
						damage += damage * skill_data_tbl[app.skillIdxSta][11] / 100;
					} else {
						damage += damage >> 2;
					}
				}
			}
		}
		return damage;
	}

	/// <summary>
	/// Each living player other than the queue head and tag that passes the status, flag, accessory
	/// 275 and direction checks joins with chance KEY_DIR_28 percent. It rolls atk_hit_chk in mode
	/// 2, which cannot call back here, and is queued with a delay growing by KEY_DIR_0 per helper.
	/// Returns the helper count.
	/// </summary>
	private int renkei_set(GameLib app, int tag) {
		int i;
		int num = 0;
		// other_flg and atk_btl_wait are saved because each helper roll overwrites them. They are
		// restored afterwards so the head's own bonus bit is read below.
		short copy_other = app.other_flg;
		sbyte copy_wait = app.atk_btl_wait;
		app.atk_btl_wait = KEY_DIR_0;
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			if (i != shared_data.btl_act_que_tbl[0] && app.btl_chr_hp[i] > 0 &&
				(app.btl_chr_stat[i] & 11520) == 0 &&
				ace_soubi_chk(app, i, 275) != 0 &&
				(app.btl_chr_flg2[i] & 1074266112) == 0 &&
				tag != i &&
				app.btl_chr_vector[i] == 0 &&
				(app.btl_chr_flg[i] & 17432576) == 0 &&
				srnd(app) % 100 < KEY_DIR_28) {
				app.btl_chr_flg2[i] |= 524288;
				// Clears the 256 bit so each helper's bonus state comes only from its own roll.
				app.other_flg &= -257;
				atk_hit_chk(app, i, tag, 2);
				app.renkei_atk_hit_flg[i] = app.attack_hit_flg;
				app.renkei_atk_clr_flg[i] = false;
				if ((app.other_flg & SYS_KEY_BUTTON_ON) != 0) {
					app.renkei_atk_clr_flg[i] = true;
				}
				app.renkei_atk_chr_idx[i] = (sbyte)tag;
				if (app.attack_hit_flg && !app.btl_auto_flg_chg_chk_flg && shared_data.sys_save[KEY_DIR_10] == 1 && !app.btl_auto_flg) {
					app.battle_efe_idx = (short)btl_nor_atk_efe_set(app, i, tag + 1);
				}
				nor_atk_act_set(app, i, KEY_DIR_0 + num * KEY_DIR_0);
				num++;
				app.atk_btl_wait += KEY_DIR_0;
			}
		}
		app.other_flg = copy_other;
		// attack_hit_flg is reset because the last helper roll may have cleared it.
		app.attack_hit_flg = true;
		if (num != 0) {
			// When anyone joined, the queue head is marked like the helpers and records its own
			// bonus bit, which is then cleared from other_flg.
			app.btl_chr_flg[shared_data.btl_act_que_tbl[0]] &= -3;
			app.btl_chr_flg2[shared_data.btl_act_que_tbl[0]] |= 524288;
			app.renkei_atk_clr_flg[shared_data.btl_act_que_tbl[0]] = false;
			if ((app.other_flg & SYS_KEY_BUTTON_ON) != 0) {
				app.renkei_atk_clr_flg[shared_data.btl_act_que_tbl[0]] = true;
			}
			app.other_flg &= -257;
		}
		app.atk_btl_wait = copy_wait;
		return num;
	}

	/// <summary>
	/// The base rates are a 2% miss and a 3% bonus. Weapon 182 or accessory 290 makes the bonus
	/// certain, armour 241 doubles the miss to 4%, and target accessory 267 makes a miss certain.
	/// Formation 1 (player target) or 9 (player attacker) adds KEY_DIR_ANA_ALL to the matching
	/// rate.
	/// </summary>
	private void atk_hit_chk(GameLib app, int idx, int target, int mode) {
		int hit_per = 3;
		int qua_per = 2;

		if (chr_wep_chk(app, idx, 182) != 0 || ace_soubi_chk(app, idx, 290) != 0) {
			hit_per = 100;
		}
		if (chr_amr_chk(app, idx, 241) != 0) {
			qua_per += qua_per;
		}
		if (ace_soubi_chk(app, target, 267) != 0) {
			qua_per = 100;
		}
		if (target < shared_data.btl_ply_max && app.btl_jinkei_type == 1) {
			qua_per += KEY_DIR_ANA_ALL;
		} else if (idx < shared_data.btl_ply_max && app.btl_jinkei_type == 9) {
			hit_per += KEY_DIR_ANA_ALL;
		}
		app.other_flg &= -257;
		app.nor_atk_hit_flg[target] = false;
		app.nor_atk_cri_flg[target] = false;
		app.attack_hit_flg = true;
		// The flags are reset before this return, so tutorial battles always hit without a bonus.
		if (app.btl_tut_flg != 0) {
			return;
		}
		// The bonus roll only happens when the miss roll fails. Target status bits 3328 then force
		// a hit after the roll.
		if (srnd(app) % 100 < qua_per) {
			app.attack_hit_flg = false;
		} else if (srnd(app) % 100 < hit_per) {
			app.other_flg |= SYS_KEY_BUTTON_ON;
		}
		if ((app.btl_chr_stat[target] & 3328) != 0) {
			app.attack_hit_flg = true;
		}
		// Follow-ups are tried only for a player's mode 0 hit on an enemy while other_flg bit 8 is
		// clear.
		if (idx < shared_data.btl_ply_max && (app.other_flg & 8) == 0 && mode == 0 && app.attack_hit_flg && target >= shared_data.btl_ply_max && renkei_set(app, target) != 0) {
			item_kouka_msg_set(app, 275, 0);
		}
	}

	/// <summary>
	/// A living idx is returned unchanged. Otherwise the search covers idx's own side: players
	/// 0..btl_ply_max or enemies btl_ply_max..btl_chr_max. Mode 3 takes the first living member not
	/// in position 1 and, failing that, uses the random search. Mode 0 scans enemy areas 4 to 9 for
	/// a living enemy and otherwise takes the first living index, leaving 0 if none.
	/// </summary>
	private short target_reset(GameLib app, int idx, int mode) {
		int i;
		int num = 0;
		int f;
		int k = 0;
		int area_num = 4;
		int area_num_max = area_num + 6;
		if (app.btl_chr_hp[idx] <= 0) {
			i = shared_data.btl_ply_max;
			num = app.btl_chr_max;
			if (idx < shared_data.btl_ply_max) {
				i = 0;
				num = shared_data.btl_ply_max;
			}
			f = i;
			if (mode == 3) {
				for (; i < num; i++) {
					if (app.btl_chr_hp[i] > 0 && shared_data.btl_chr_pos[i] != 1) {
						break;
					}
				}
				if (i != num) {
					return (short)i;
				}
				i = f;
			}
			if (mode == 0) {
				idx = 0;
				for (; i < num; i++) {
					k = i;
					if (f == shared_data.btl_ply_max) {
						while (true) {
							k = f;
							for (; k < num; k++) {
								if (area_num == shared_data.btl_chr_area[k] && app.btl_chr_hp[k] > 0) {
									break;
								}
							}
							if (k != num) {
								break;
							}
							area_num++;
							if (area_num >= area_num_max) {
								if (f == shared_data.btl_ply_max) {
									area_num = 4;
								} else {
									area_num = 0;
								}
								k = f;
								break;
							}
						}
					}
					if (app.btl_chr_hp[k] > 0) {
						idx = k;
						break;
					}
				}
			} else {
				// Repeated random passes pick each living member with chance KEY_DIR_ANA_ALL
				// percent. When nobody on the side is alive, the first index of the side is
				// returned.
				while (true) {
					idx = -1;
					i = f;
					k = 0;
					for (; i < num; i++) {
						if (app.btl_chr_hp[i] > 0) {
							k++;
							if (srnd(app) % 100 < KEY_DIR_ANA_ALL) {
								idx = i;
								break;
							}
						}
					}
					if (idx != -1) {
						break;
					}
					if (k == 0) {
						idx = f;
						break;
					}
				}
			}
		}
		return (short)idx;
	}

	/// <summary>
	/// Mode 1 queues players first, then enemies, and turns enemies round unless scr_hensu[317] is
	/// 90 or 92. Mode 2 queues enemies first and turns players. Any other mode sorts everyone
	/// together.
	/// </summary>
	private void btl_que_tbl_set(GameLib app, int mode) {
		int i, j;
		app.moji_time = 6;
		if (mode == 1) {
			app.btl_moji_flg |= 4;
			shared_data.btl_act_que_tbl[0] = 0;
			que_tbl_fset(app, 0, 0, shared_data.btl_ply_max);
			// Each block's first slot is seeded before sorting, because que_tbl_fset starts
			// inserting at its second entry.
			shared_data.btl_act_que_tbl[shared_data.btl_ply_max] = shared_data.btl_ply_max;
			que_tbl_fset(app, shared_data.btl_ply_max, shared_data.btl_ply_max, app.btl_emy_max);
			if (app.scr_hensu[317] != 90 && app.scr_hensu[317] != 92) {
				i = shared_data.btl_ply_max;
				for (; i < app.btl_chr_max; i++) {
					app.btl_chr_vector[i] = 1;
					M_postRotate2(8 + i - shared_data.btl_ply_max, 0f, 180f, 0f);
				}
			}
		} else if (mode == 2) {
			app.btl_moji_flg |= 8;
			shared_data.btl_act_que_tbl[0] = shared_data.btl_ply_max;
			que_tbl_fset(app, 0, shared_data.btl_ply_max, app.btl_emy_max);
			shared_data.btl_act_que_tbl[app.btl_emy_max] = 0;
			que_tbl_fset(app, app.btl_emy_max, 0, shared_data.btl_ply_max);
			i = 0;
			for (; i < shared_data.btl_ply_max; i++) {
				app.btl_chr_vector[i] = 1;
				M_postRotate2(0 + app.scr_hensu[269 + i], 0f, 180f, 0f);
			}
		} else {
			app.btlaniTime = 0;
			app.moji_time = 0;
			shared_data.btl_act_que_tbl[0] = 0;
			que_tbl_fset(app, 0, 0, app.btl_chr_max);
		}
		// btl_act_stn_time is the mean agility of the first and last entries in the queue.
		app.btl_act_stn_time = (short)((app.btl_chr_agl[shared_data.btl_act_que_tbl[0]] + app.btl_chr_agl[shared_data.btl_act_que_tbl[app.btl_chr_max - 1]]) / 2);
		i = 0;
		// Each character gains effective agility times the number of characters behind it. With 4
		// characters, the head with 50 gains 150 and the last gains nothing.
		for (; i < app.btl_chr_max; i++) {
			j = shared_data.btl_act_que_tbl[i];
			app.btl_act_que_time_cnt[j] += (app.btl_chr_agl[j] + app.btl_chr_agl2[j] + app.btl_chr_agl[j] * (app.btl_chr_add_agl[j] + app.btl_chr_add_agl2[j]) / 100) * (app.btl_chr_max - i - 1);
		}
	}

	/// <summary>
	/// Insertion sort by btl_chr_agl, descending, into the block at str_idx, adding characters
	/// min_idx+1 to min_idx+max-1. The strict comparison keeps the lower index first on ties. The
	/// target index i - (i - (j+1)) equals j+1, a shift one slot right.
	/// </summary>
	private void que_tbl_fset(GameLib app, int str_idx, int min_idx, int max) {
		int i, j;
		for (i = 1; i < max; i++) {
			j = i - 1;
			for (; j >= 0; j--) {
				if (app.btl_chr_agl[shared_data.btl_act_que_tbl[j + str_idx]] < app.btl_chr_agl[i + min_idx]) {
					shared_data.btl_act_que_tbl[i - (i - (j + 1)) + str_idx] = shared_data.btl_act_que_tbl[j + str_idx];
				} else {
					break;
				}
			}
			shared_data.btl_act_que_tbl[j + 1 + str_idx] = (short)(i + min_idx);
		}
	}

	private int dam_draw_req(GameLib app, int idx, int damage, int flg, int time, int wait) {
		int i, j;
		// Redirected amounts go to the queue head, or to Attack_Target when other_flg bit 8 is
		// set.
		int actor_idx = shared_data.btl_act_que_tbl[0];
		if ((app.other_flg & 8) != 0) {
			actor_idx = app.Attack_Target;
		}
		// Negative amounts other than flg KEY_DIR_11 and 8 are passed through damage_counter_stop
		// by magnitude. They may then be forced to -1 or 0, redirected to the actor with flg
		// KEY_DIR_9, sign-flipped or halved. KEY_DIR_9 blocks a second redirect, which limits the
		// recursion.
		if (damage < 0) {
			if (flg != KEY_DIR_11 && flg != 8) {
				damage = damage_counter_stop(app, damage * -1, 0) * -1;
				if (damage < 0) {
					if ((app.btl_chr_flg[idx] & 1) != 0 && idx >= shared_data.btl_ply_max) {
						damage = -1;
					}
					if (app.btl_com_dat == 1 || app.btl_com_dat == 9) {
						if (ace_soubi_chk_sub(app, idx, 289, 0) != 0 && srnd(app) % 100 < 66 && flg != KEY_DIR_9) {
							// The amount is multiplied by five when redirected, so -40 becomes
							// -200, and this target's amount is zeroed.
							dam_draw_req(app, actor_idx, damage * 5, KEY_DIR_9, time, KEY_DIR_7 + wait);
							item_kouka_msg_set(app, 289, 1);
							drain_dam_set(app, KEY_DIR_6 + wait, 0);
							damage = 0;
						} else {
							if ((app.btl_chr_flg2[idx] & 128) != 0) {
								damage = -1;
							}
							if (app.btl_com_dat == 9) {
								if ((app.btl_chr_flg2[idx] & 65536) != 0) {
									damage = -1;
								} else if ((app.btl_chr_flg2[idx] & 16384) != 0 && flg != KEY_DIR_9) {
									dam_draw_req(app, actor_idx, damage, KEY_DIR_9, time, wait);
									damage = 0;
								}
							} else if (app.btl_com_dat == 1) {
								if ((app.btl_chr_flg[idx] & 2048) != 0 || chr_amr_chk_sub(app, idx, 240, 0) != 0) {
									damage = 0;
								} else if (chr_amr_chk_sub(app, idx, 239, 0) != 0 && flg != KEY_DIR_9) {
									// Twice the amount is sent to the actor, but unlike the other
									// redirects this target's amount is kept.
									i = damage << 1;
									i = damage_counter_stop(app, i * -1, 0) * -1;
									dam_draw_req(app, actor_idx, i, KEY_DIR_9, time, KEY_DIR_7 + wait);
									drain_dam_set(app, KEY_DIR_6 + wait, 0);
								}
							}
						}
					} else if (app.btl_com_dat == 2) {
						if ((app.btl_chr_flg2[idx] & 98304) != 0) {
							damage = -1;
						}
						if ((app.btl_chr_flg2[idx] & 16384) != 0 && flg != KEY_DIR_9) {
							dam_draw_req(app, actor_idx, damage, KEY_DIR_9, time, wait);
							damage = 0;
						}
					}
					if ((app.btl_chr_flg[idx] & 1077936128) != 0) {
						damage = 0;
					}
					if (chr_wep_chk_sub(app, idx, 85, 0) != 0 && srnd(app) % 100 < 65) {
						damage = 0;
						item_kouka_msg_set(app, 85, 1);
					}
					if (damage < 0) {
						if (chr_amr_chk_sub(app, idx, 241, 0) != 0 && srnd(app) % 100 < KEY_DIR_13) {
							damage *= -1;
							item_kouka_msg_set(app, 241, 1);
						} else if (app.btl_com_dat == 1 && chr_amr_chk_sub(app, idx, 243, 0) != 0) {
							app.guilty_amr_cnt[idx]++;
						} else if (chr_amr_chk_sub(app, idx, 245, 0) != 0) {
							damage /= 2;
						}
					}
				}
			}
		} else if (damage > 0) {
			// Positive amounts double for weapon 145 on command 2 with skillIdxSta below 94, then
			// pass through damage_counter_stop with mode 1.
			if (chr_wep_chk(app, actor_idx, 145) != 0 && app.btl_com_dat == 2 && app.skillIdxSta < 94) {
				damage += damage;
			}
			damage = damage_counter_stop(app, damage, 1);
		}
		if (damage != 0 && chr_wep_chk_sub(app, idx, 165, 0) != 0) {
			app.linesrotor_flg = true;
		}
		// The amount is stored in the first of the 180 rows whose column 0 is -1. If none is free,
		// nothing is queued, but the adjusted amount is still returned.
		i = 0;
		for (; i < 180; i++) {
			if (app.req_dam_tbl[i][0] == -1) {
				app.req_dam_tbl[i][0] = (short)idx;
				app.req_dam_tbl_num[i] = damage;
				app.req_dam_tbl[i][2] = (short)flg;
				app.req_dam_tbl[i][3] = (short)time;
				app.req_dam_tbl[i][6] = app.req_dam_tbl[i][3];
				app.req_dam_tbl[i][4] = (short)(wait + app.btl_req_wait_time[idx]);
				app.req_dam_tbl[i][5] = app.dam_draw_position;
				app.req_dam_tbl[i][1] = (short)actor_idx;
				app.req_dam_tbl[i][7] = 0;
				// Auto battle zeroes a non-negative wait, halves the magnitude of a negative one
				// and shortens the time by 2. Otherwise the wait is made positive, and a
				// damage_bunkai_set result j of 4 or more lengthens the time by j-2. Column 6
				// mirrors column 3.
				if (app.btl_auto_flg) {
					if (app.req_dam_tbl[i][4] >= 0) {
						app.req_dam_tbl[i][4] = 0;
					} else {
						app.req_dam_tbl[i][4] = (short)(app.req_dam_tbl[i][4] * -1 / 2);
					}
					app.req_dam_tbl[i][3] -= 2;
					app.req_dam_tbl[i][6] = app.req_dam_tbl[i][3];
				} else {
					if (app.req_dam_tbl[i][4] < 0) {
						app.req_dam_tbl[i][4] = (short)(app.req_dam_tbl[i][4] * -1);
					}
					j = damage_bunkai_set(app, i, damage);
					if (j >= 4) {
						app.req_dam_tbl[i][3] += (short)(j - 2);
						app.req_dam_tbl[i][6] = app.req_dam_tbl[i][3];
					}
				}
				// dam_req_idx_max keeps one past the highest row used.
				if (app.dam_req_idx_max < i + 1) {
					app.dam_req_idx_max = (short)(i + 1);
				}
				break;
			}
		}
		return damage;
	}
}
