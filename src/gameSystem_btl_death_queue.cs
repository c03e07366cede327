/*
 * Handles a combatant's death in battle and keeps the action queue in step with it. btl_death_set
 * first saves flags that btl_chr_clear would wipe, and may turn a qualifying enemy into an opened
 * chest instead of a death. Otherwise it zeroes HP, resets the combatant and removes it from both
 * queue tables, then runs party or enemy effects, rewards and drops, and finally writes the saved
 * flags back. The queue helpers only shift within the first btl_chr_max - btl_chr_death slots, so
 * removal must come before btl_chr_death is incremented. btl_que_chr_pos_set reuses that removal
 * to move a combatant to a chosen slot, and jskill_chk sets per-combatant flags and counters from
 * equipment and monster data.
 */
using UnityEngine;
using System;
public partial class gameSystem {
	/// <summary>
	/// An idx below shared_data.btl_ply_max is a party slot; otherwise idx - btl_ply_max indexes
	/// the enemy tables. Only mode 0 can take the chest path.
	/// </summary>
	private void btl_death_set(GameLib app, int idx, int mode) {
		// exp is reused as scratch: the overkill bonus, the skill point base, the drop chance and
		// two loop counters.
		int exp = 0;
		int ff,j;
		int k = 0;
		// Each ratio is 1, so the later (ratio - 1) bonus terms add 0.
		int exp_ration = 1;
		int gold_ration = 1;
		int skill_ration = 1;
		bool is_get_item = false;
		bool guest_hp_lost = false;
		bool guest_reborn = false;
		bool flg_keep2 = false;
		bool hp_reborn_dispell = false;
		// These flags hold bits that btl_chr_clear zeroes or masks out of btl_chr_flg2, which
		// keeps only 0x5400400. They are read before the clear and reapplied at the end.
		bool disp_btl_flg2 = false;

		//ゲスト友情リボーン対応
		if (idx >= shared_data.btl_ply_max && (app.btl_chr_flg2[idx] & 0x4) != 0) {
			disp_btl_flg2 = true;
		}

		//神秘の眼ステータス維持対応
		if ((app.btl_chr_flg2[idx] & 0x2000000) != 0) {
			hp_reborn_dispell = true;
		}

		//ターン中
		if (idx == shared_data.btl_act_que_tbl[0]) {
			// Setting this other_flg bit when the dying combatant is the current actor ends its
			// combo. The bit also steers which party death animation is picked below.
			app.other_flg |= KEY_DIR_4;
			app.bcombo_ply_flg = false;
		}
		//死亡無効あり->死亡無効消去対応
		if((app.btl_chr_flg[idx] & 0x2000000) != 0) {
			flg_keep2 = true;
		}

		//死亡原因特殊対応
		if((app.btl_chr_flg3[idx] & 128) != 0) {
			guest_hp_lost = true;
		}


		// Chest path. An enemy number under 144 with no chest open yet drops treasure, keeps 1 HP
		// and returns with no death processing. A number of 144 or more runs hako_break_chk and
		// then dies normally. If a chest is already open, the enemy also dies normally.
		if (mode == 0 && idx >= shared_data.btl_ply_max && ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5]) & SYS_KEY_BUTTON_ON) != 0) {
			if (app.btl_emy_no[idx - shared_data.btl_ply_max] < 144) {
				if(!(app.kibako_open_flg)) {
					get_takara_set(app, idx, 0);
					app.btl_chr_hp[idx] = 1;
					app.kibako_open_flg = true;
					app.kibako_set_flg = false;
					app.kibako_idx = (sbyte)idx;
					return;
				}
			}else {
				hako_break_chk(app, idx);
			}
		}
		// btl_que_chr_del runs before btl_chr_death++ because it bounds its shift by the live
		// count, which still includes this combatant.
		app.btl_chr_hp[idx] = 0;
		app.btl_chr_hp_write[idx] = 0;
		btl_chr_clear(app, idx);
		btl_que_chr_del(app, idx);
		app.btl_chr_death++;
		if (idx < shared_data.btl_ply_max) {
			//パーティなら、碑石表示
			app.btl_ply_death++;
			// scr_hensu[269 + idx] holds the character number for party slot idx. It offsets
			// per-character script variables at 800, 824 and 394.
			app.scr_hensu[800 + app.scr_hensu[269 + idx]] = 0;
			//友情関連			
			app.scr_hensu[824 + app.scr_hensu[269 + idx]] = 0;

			// && binds tighter than ||. So the KEY_DIR_13 animation is used either when all four
			// turn and skill conditions hold, or when the acting combatant's btl_chr_flg2 has the
			// KEY_DIR_4 bit on its own.
			if ((app.other_flg & KEY_DIR_4) != 0 && app.skillIdxSta >= 94 && skill_data_tbl[app.skillIdxSta][2] != 10 && skill_data_tbl[app.skillIdxSta][2] != 9 || (app.btl_chr_flg2[shared_data.btl_act_que_tbl[0]] & KEY_DIR_4) != 0) {
				obj_ani_end_set(app, KEY_DIR_13, 0 + app.scr_hensu[269 + idx], 5);
			} else {
				obj_ani_end_set(app, cobj_ani_type[0 + app.scr_hensu[269 + idx]], 0 + app.scr_hensu[269 + idx], 5);
			}
			btl_animation_req(app.scr_hensu[269 + idx], KEY_DIR_3, 0.05f, 1);
			int j1 = app.scr_hensu[269 + idx];
			//バトル参加者によって声を変える処理を追加
			if(j1 == 3 && party_col_chg_chk(app, 1)) {
				j1 = 6;
			}
			voice_req(btl_voi_start_tbl[6, j1 * 2] + app.btl_voi_road_idx);

			// The effect object is destroyed and nulled so that a later death cannot destroy it
			// twice. res_unload_req_flg asks for resources to be unloaded.
			if (app.btl_efe_obj_id[app.scr_hensu[269 + idx]] != null) {
				UnityEngine.Object.Destroy(app.btl_efe_obj_id[app.scr_hensu[269 + idx]]);
				app.btl_efe_obj_id[app.scr_hensu[269 + idx]] = null;
				GSYS.res_unload_req_flg = 1;
			}

			app.guilty_amr_cnt[idx] = 0;

			if (hp_reborn_dispell) {
				btl_chr_scale_req_set(app, idx, 70, KEY_DIR_18, 10);
			}
		} else {
			// The death effect plays only when non_jaaku_mon_chk returns 0 and the enemy number
			// lies outside 138..143.
			if (non_jaaku_mon_chk(app, idx) == 0) {
				if (app.btl_emy_no[(idx - shared_data.btl_ply_max)] < 138 || app.btl_emy_no[(idx - shared_data.btl_ply_max)] >= 144) {
					int[] pos = new int[3];
					//死亡エフェクト
					efe_pos_set(app, idx, 0, pos);
	
					//ラピスのゴースト.
					if (app.btl_chr_img_no[idx] == KEY_DIR_8) {

						// This image gets a slowed animation and six effects of types 167 and 168
						// at delays 0, 10, 10, 20, 20 and 30 with small position offsets. Only the
						// last handle is kept in battle_efe_idx.
						if (GSYS.cobj_data_obj[8] != null) {
							AnimationState anim = GSYS.cobj_data_obj[8].animation[emy_anime_name_tbl[5]];
							anim.speed = 0.5f;
						}
						effect_request(168, pos[0], pos[1], pos[2], idx + 1, 0, btl_efe_size_get(app, idx),new Vector3(0f,0f,0f) ,new Vector3(0f,0f,0f));		
						effect_request(167, pos[0], pos[1], pos[2], idx + 1, 10, btl_efe_size_get(app, idx),new Vector3(0f,0f,0f) ,new Vector3(0f,0f,0f));		
						effect_request(168, pos[0] + 20, pos[1], pos[2], idx + 1, 10, btl_efe_size_get(app, idx),new Vector3(0f,0f,0f) ,new Vector3(0f,0f,0f));
						effect_request(168, pos[0] + 10, pos[1] - 20, pos[2], idx + 1, 20, btl_efe_size_get(app, idx),new Vector3(0f,0f,0f) ,new Vector3(0f,0f,0f));			
						effect_request(167, pos[0], pos[1], pos[2], idx + 1, 20, btl_efe_size_get(app, idx),new Vector3(0f,0f,0f) ,new Vector3(0f,0f,0f));			
						app.battle_efe_idx = (short)effect_request(168, pos[0] - 10, pos[1] + 20, pos[2], idx + 1, 30, btl_efe_size_get(app, idx),new Vector3(0f,0f,0f) ,new Vector3(0f,0f,0f));					

					//ラピス以外のの場合
					} else {
						//死亡エフェクト--- 血が飛ぶ演出.
						app.battle_efe_idx = (short)effect_request(165, pos[0], pos[1], pos[2], idx + 1, 0, btl_efe_size_get(app, idx),new Vector3(0f,0f,0f) ,new Vector3(0f,0f,0f));
					}

				}
			}
			//モンスター
			//モンスター数を減らす
			app.btl_mst_max--;
			// A btl_chr_pos of 0 counts as the front row; any other value counts as the back row.
			if (shared_data.btl_chr_pos[idx] == 0) {
				//前衛数を減らす
				app.forward_cnt -= 1;
			} else {
				//後衛数を減らす
				app.back_cnt -= 1;
			}
			area_data_del(app, idx);
			// No exp, gold, skill points or drops are awarded while hoshoku_flg is set. Column 11
			// gives exp and column KEY_DIR_0 gives gold as a KEY_ALL_WORK_IDX percent, both times
			// 10 when monster bit 0x800 is set. For example, a column 11 value of 37 gives j =
			// 370, and 555 after the 150% step below.
			if (!(app.hoshoku_flg)) {
				ff = j = 0;
				if ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & 0x800) != 0) {
					//専用モンスター
					j = ((app.monster_dat_tbl[(idx - shared_data.btl_ply_max)][11] * 100 / 100) * 10);
					ff += ((app.monster_dat_tbl[(idx - shared_data.btl_ply_max)][KEY_DIR_0] * KEY_ALL_WORK_IDX / 100) * 10);
				} else {
					j = ((app.monster_dat_tbl[(idx - shared_data.btl_ply_max)][11] * 100 / 100) * 1);
					ff += ((app.monster_dat_tbl[(idx - shared_data.btl_ply_max)][KEY_DIR_0] * KEY_ALL_WORK_IDX / 100) * 1);
				}

				if (app.btl_esc_flg && (app.btl_chr_flg2[idx] & 0x400000) != 0) {
					j = j * 150 / 100;
					ff = ff * 150 / 100;
				}

				// The overkill bonus is 5% of the base per overkill past the first, with a minimum
				// of 1. For example, over_kill_num 3 and j = 200 give 200 * 10 / 100 = 20 bonus
				// exp.
				if (app.over_kill_num[idx] > 1) {
					exp = j * (5 * (app.over_kill_num[idx] - 1)) / 100;
					if (1 > exp) {
						exp = 1;
					}
					app.btl_get_exp_bonus += exp;
					exp = ff * (5 * (app.over_kill_num[idx] - 1)) / 100;
					if (1 > exp) {
						exp = 1;
					}
					app.btl_get_gold_bonus += exp;
				}
				app.btl_get_exp += j;
				app.btl_get_gold += ff;
				app.btl_get_exp_bonus += (j * (exp_ration - 1));
				app.btl_get_gold_bonus += (ff * (gold_ration - 1));
				// Three tiers set the skill point base, and higher agility raises it.
				// btl_chr_clear has already restored btl_chr_agl from btl_chr_agl_keep, so the
				// thresholds see base agility. For example, in the btl_esc_flg branch, agility 200
				// gives 4, size 2 makes it 20, and the 0x400000 bit makes it 160.
				if ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & 2) != 0) {
					exp = 0xa;
					if (app.btl_chr_agl[idx] >= 0xfa) {
						exp += KEY_DIR_28;
					} else {
						if (app.btl_chr_agl[idx] >= 0xbe) {
							exp += KEY_DIR_18;
						} else {
							if (app.btl_chr_agl[idx] >= 130) {
								exp += KEY_DIR_8;
							} else {
								if (app.btl_chr_agl[idx] >= 70) {
									exp += 10;
								}
							}
						}
					}
				} else {
					if (((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & 4) != 0) || (app.btl_emy_no[(idx - shared_data.btl_ply_max)] < KEY_DIR_18)) {
						exp = KEY_DIR_18;
						if (app.btl_chr_agl[idx] >= 250) {
							exp += KEY_DIR_28;
						} else {
							if (app.btl_chr_agl[idx] >= 190) {
								exp += KEY_DIR_18;
							} else {
								if (app.btl_chr_agl[idx] >= 130) {
									exp += KEY_DIR_8;
								} else {
									if (app.btl_chr_agl[idx] >= 70) {
										exp += 10;
									}
								}
							}
						}
					} else {
						if (app.btl_esc_flg == false) {
							exp = KEY_DIR_3;
						} else {
							exp = 1;
							if (app.btl_chr_agl[idx] >= 250) {
								exp = 5;
							} else {
								if (app.btl_chr_agl[idx] >= 190) {
									exp = 4;
								} else {
									if (app.btl_chr_agl[idx] >= 130) {
										exp = 3;
									} else {
										if (app.btl_chr_agl[idx] >= 70) {
											exp = 2;
										}
									}
								}
							}
							if (app.btl_chr_size[idx] == 4) {
								exp *= 3;
							} else {
								if (app.btl_chr_size[idx] == 2) {
									exp *= 5;
								}
							}
						}
					}
				}
				if (app.btl_esc_flg && (app.btl_chr_flg2[idx] & 0x400000) != 0) {
					exp *= 8;
				}
				if ((app.btl_chr_flg2[idx] & SYS_KEY_BUTTON_MOVE_END) != 0) {
					exp += 1;
				}
				// An over_kill_num of 1 adds 0 here; each extra overkill adds one bonus skill
				// point.
				if (app.over_kill_num[idx] > 0) {
					app.btl_get_skill_point_bonus += (short)(app.over_kill_num[idx] - 1);
				}

				// Continuing the example: 160 plus 1 for the SYS_KEY_BUTTON_MOVE_END bit is 161,
				// which gives 161 * 150 / 100 = 241 skill points.
				app.btl_get_skill_point += (short)(exp * 150 / 100);
				app.btl_get_skill_point_bonus += (short)(exp * (skill_ration - 1));
				k = 0;
				//通常アイテム
				if (app.get_item_cnt < KEY_DIR_0) {
					if (app.btl_esc_flg == false) {
						//敵アイテム
						if (app.monster_dat_tbl[idx - shared_data.btl_ply_max][14] != -1) {
							app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - shared_data.btl_ply_max][14];
							k = 1;
						} else {
							if (app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1] != -1) {
								app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1];
								k = 1;
							}
						}
					} else {
						exp = 10;
						if (app.over_kill_num[idx] > 1) {
							exp += (app.over_kill_num[idx] - 1);
						}

						if (srnd(app) % 100 < exp) {
							if (srnd(app) % 100 < KEY_DIR_ANA_ALL) {
								
								//レア判定--------
								if (srnd(app) % 100 < 10 && app.monster_dat_tbl[idx - shared_data.btl_ply_max][14] != -1) {
									app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - shared_data.btl_ply_max][14];
									k = 1;
								}

							} else {
								if (app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1] != -1) {
									app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1];
									k = 1;
								}
							}
						}
					}
					// If nothing dropped, rare_percentage_up grows by 10 for each count from the
					// two equipment checks for 291. A hit then favors column KEY_DIR_1 75% of the
					// time and falls back to column 14.
					if (k == 0) {
						if (app.get_item_cnt < KEY_DIR_0) {
							app.rare_percentage_up += (short)((all_ace_soubi_chk(app, 291, 1) + sub_all_ace_soubi_chk(app, 291)) * 10);
							if (srnd(app) % 100 < app.rare_percentage_up) {
								if (app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1] != -1 && srnd(app) % 100 < 75) {
									app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1];
									k = 1;
								} else {
									if (app.monster_dat_tbl[idx - shared_data.btl_ply_max][14] != -1) {
										app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - shared_data.btl_ply_max][14];
										k = 1;
									}
								}
							}
						}

						//宝システム
						if (app.btl_jinkei_type == 11) {
							if (k == 0 && app.get_item_cnt < KEY_DIR_0) {
								if (srnd(app) % 100 < KEY_DIR_ANA_ALL) {
									if (app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1] != -1) {
										app.getItem[app.get_item_cnt++] = (short)app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_1];
										k = 1;
									}
								}
							}
						}
					}

					Update_Counter(app, 1099, 1);
					// The rare chance resets after each kill that reaches this block, so it does
					// not build up between enemies.
					app.rare_percentage_up = 0;
				}
			}

			app.btl_chr_flg[idx] |= KEY_DIR_20;
			// btldeathTime sets the death delay. The ghost image gets a longer delay, and
			// death_fast_flg overrides both with 0 and is consumed.
			app.btldeathTime = KEY_DIR_9;

			//ラピスのゴーストのフレーム数を伸ばす.
			if (app.btl_chr_img_no[idx] == KEY_DIR_8) {
				app.btldeathTime = KEY_DIR_30;
			}

			if (app.death_fast_flg) {
				app.btldeathTime = 0;
				app.death_fast_flg = false;
			}

			//全消し特技追加
			exp = 0;
			// Only the first of the six tokkou_exec_idx slots that names idx is cleared.
			for (; exp < 6; exp++) {
				if (app.tokkou_exec_idx[exp] == idx) {
					app.tokkou_exec_idx[exp] = -1;
					break;
				}
			}

			exp = 0;
			// In each sub_quest_mon_cnt row, column 1 is the flag that must equal 1 and column 4
			// is the enemy number. Column 3 is the counter flag and column 2 is its cap. The loop
			// stops at the first matching row, so one kill counts toward one row only.
			for (; exp < sub_quest_mon_cnt.GetLength(0); exp++) {
				if (app.scr_flg[(int)sub_quest_mon_cnt[exp, 1]] == 1 && app.btl_emy_no[idx - shared_data.btl_ply_max] == sub_quest_mon_cnt[exp, 4]) {
					if (app.scr_flg[(int)sub_quest_mon_cnt[exp, 3]] < sub_quest_mon_cnt[exp, 2]) {
						app.scr_flg[(int)sub_quest_mon_cnt[exp, 3]]++;
					}
					break;
				}
			}
			 
			
			btl_emy_animation_req(idx - shared_data.btl_ply_max, 5, 0.05f, 1);
			// Enemy animation objects sit at index 8 plus the enemy slot.
			obj_ani_end_set(app, 1, 8 + (idx - shared_data.btl_ply_max), 5);


			if (app.btl_efe_obj_id_emy[idx - shared_data.btl_ply_max] != null) {
				UnityEngine.Object.Destroy(app.btl_efe_obj_id_emy[idx - shared_data.btl_ply_max]);
				app.btl_efe_obj_id_emy[idx - shared_data.btl_ply_max] = null;
				GSYS.res_unload_req_flg = 1;
			}

			// lboss_gokou_id is destroyed when any enemy dies while it exists.
			if(app.lboss_gokou_id != null) {
				UnityEngine.Object.Destroy(app.lboss_gokou_id);
				app.lboss_gokou_id = null;
				GSYS.res_unload_req_flg = 1;
			}
			
		}

		shared_data.btl_chr_move_x[idx] = 0;
		shared_data.btl_chr_move_y[idx] = 0;
		if(idx < shared_data.btl_ply_max) {
			// HP was zeroed above, so this writes 0 to the character's script HP mirror.
			app.scr_hensu[394 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_hp[idx];
		}

		//死亡無効を消さないようにしているフラグ対応
		if(flg_keep2) {
			// This bit is added to btl_chr_flg, so bits set after the clear are kept.
			app.btl_chr_flg[idx] |= (0x2000000);
		}

		if(guest_hp_lost) {
			// btl_chr_flg3 was zeroed by the clear, so this assignment restores only bit 128.
			app.btl_chr_flg3[idx] = (128);
		}

		//ゲスト友情リボーン対応
		if(disp_btl_flg2) {
			// This restores the same bit pair that jskill_chk sets for the friendship guard.
			app.btl_chr_flg2[idx] |= (0x4);
			app.btl_chr_stat[idx] |= (0x8000);
		}

		// Counter 1009 records overkill past the first, for enemies only. over_kill_num is then
		// reset for every combatant.
		if(app.over_kill_num[idx] > 1 && idx >= shared_data.btl_ply_max ) {
			Update_Counter(app,1009,(app.over_kill_num[idx] - 1));
		}
		app.over_kill_num[idx] = 0;
	}

	/// <summary>
	/// Removes idx from both queue tables by shifting later live entries down one slot. For
	/// example, with a live count of 4, [2,5,7,1] minus 5 becomes [2,7,1,1]. The stale last slot
	/// falls outside the live range once btl_chr_death is incremented.
	/// </summary>
	private void btl_que_chr_del(GameLib app, int idx) {
		int i = que_tbl_pos_get(app, idx);
		i++;
		for (; i < app.btl_chr_max - app.btl_chr_death; i++) {
			shared_data.btl_act_que_tbl[i - 1] = shared_data.btl_act_que_tbl[i];
		}
		i = que_tbl_pos_get2(app, idx);
		i++;
		for (; i < app.btl_chr_max - app.btl_chr_death; i++) {
			app.btl_act_que_tbl_back[i - 1] = app.btl_act_que_tbl_back[i];
		}
	}

	/// <summary>
	/// This is a linear search that returns KEY_DIR_0 when idx is absent.
	/// </summary>
	private int que_tbl_pos_get(GameLib app, int idx) {
		int j = 0;

		for (; j < KEY_DIR_0 && shared_data.btl_act_que_tbl[j] != idx; j++) { }

		return j;
	}

	/// <summary>
	/// This is the same search over btl_act_que_tbl_back.
	/// </summary>
	private int que_tbl_pos_get2(GameLib app, int idx) {
		int i = 0;

		for (; i < KEY_DIR_0 && app.btl_act_que_tbl_back[i] != idx; i++) { }

		return i;
	}

	/// <summary>
	/// Moves idx to slot set_idx by removing it and then shifting entries up from the last live
	/// slot. For example, with a live count of 4, moving 1 to slot 0 in [2,5,7,1] gives [1,2,5,7].
	/// A set_idx past the live range puts idx in the last live slot. Only btl_act_que_tbl gets the
	/// reinsertion.
	/// </summary>
	private void btl_que_chr_pos_set(GameLib app, int idx, int set_idx) {
		if (app.btl_chr_hp[idx] < 0) {
			return;
		}
		int i;
		int j = que_tbl_pos_get(app, idx);
		if (j >= KEY_DIR_0) {
			return;
		}
		btl_que_chr_del(app, idx);
		i = app.btl_chr_max - app.btl_chr_death - 1;

		for (; i >= 0; i--) {
			if (i <= set_idx) {
				shared_data.btl_act_que_tbl[i] = (short)(idx);
				break;
			} else if (i > 0) {
				shared_data.btl_act_que_tbl[i] = (short)(shared_data.btl_act_que_tbl[i - 1]);
			}
		}
		
		// In tutorial battles, every queue time counter is reset after a move.
		if(app.btl_tut_flg != 0) {
			i = 0;
			//walkが含まれるので注意.
			for(; i< KEY_DIR_0; i++) {
				app.btl_act_que_time_cnt[i] = 0;
			}

		}
	}

	private void btl_que_chr_pos_ini_init(GameLib app) {
		// A value of -1 marks a slot with no pending position request.
		for (int i = 0; i < KEY_DIR_0; i++) {
			app.btl_que_chr_pos_ini[i] = -1;
		}
	}

	private void btl_que_chr_pos_ini_chk(GameLib app) {
		// The array index is the target slot and the value is the combatant. Requests are applied
		// in ascending slot order, so later moves can shift earlier ones.
		for (int i = 0; i < KEY_DIR_0; i++) {
			if (app.btl_que_chr_pos_ini[i] != -1) {
				btl_que_chr_pos_set(app, app.btl_que_chr_pos_ini[i], i);
			}
		}
	}

	private void btl_chr_clear(GameLib app, int idx) {
		// Resets one combatant: flags, stat bonuses and alpha are cleared or reset, base stats are
		// restored from their _keep copies, and all KEY_DIR_16 status counters are cleared.
		app.btl_chr_flg[idx] = 0;
		app.btl_chr_flg2[idx] &= 0x5400400;
		app.btl_chr_flg3[idx] = 0;
		app.btl_chr_stat[idx] = 0;
		app.btl_chr_add_str[idx] = 0;
		app.btl_chr_add_def[idx] = 0;
		app.btl_chr_add_agl[idx] = 0;
		app.btl_chr_add_mnd[idx] = 0;
		app.btl_chr_add_mdef[idx] = 0;
		app.btl_chr_add_str2[idx] = 0;
		app.btl_chr_add_def2[idx] = 0;
		app.btl_chr_add_agl2[idx] = 0;
		app.btl_chr_add_mnd2[idx] = 0;
		app.btl_chr_add_mdef2[idx] = 0;
		app.btl_chr_alpha[idx] = 100;
		app.btl_chr_alpha_now[idx] = 1f;
		app.btl_chr_str[idx] = app.btl_chr_str_keep[idx];
		app.btl_chr_def[idx] = app.btl_chr_def_keep[idx];
		app.btl_chr_mnd[idx] = app.btl_chr_mnd_keep[idx];
		app.btl_chr_mdef[idx] = app.btl_chr_mdef_keep[idx];
		app.btl_chr_agl[idx] = app.btl_chr_agl_keep[idx];
		for (int j=0;j<KEY_DIR_16;j++) {
			stat_counter_set(app, idx, j, 0, 0);
		}
	}

	//====================================================
	//属性特技チェック
	//====================================================
	private void jskill_chk(GameLib app, int idx) {
		// jskl_set_flg stays true only while these flags are set.
		app.jskl_set_flg = true;
		if (idx < shared_data.btl_ply_max) {
			int j = app.scr_hensu[269 + idx];
			// The guard bit, the stat bit and a guard value of 150 are set only when fly_down_chk
			// returns 0.
			if(fly_down_chk(app,idx) == 0) {
				app.btl_chr_flg2[idx] |= 0x4;	//友情ガード有効
				app.btl_chr_stat[idx] |= 0x8000;
				app.scr_hensu[824 + app.scr_hensu[269 + idx]] = 150;	//BTLF_GUARD_MAX

			}

			//対呪文特技容量アップ
			if (chr_amr_chk(app, idx, 245) != 0 || chr_amr_chk(app, idx, 246) != 0) {
				dcount_dat_set(app, idx, 3 + srnd(app) % 3);
			} else {
				//対虫特技容量アップ
				if (ace_soubi_chk(app, idx, 293) != 0) {
					dcount_dat_set(app, idx, 5 + srnd(app) % 4);
				} else {
					//対動物特技容量アップ
					if (chr_amr_chk(app, idx, 247) != 0) {
						dcount_dat_set(app, idx, 4 + srnd(app) % 3);
					} else {
						if (app.scr_flg[137] != 0 && app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 11) {
							dcount_dat_set(app, idx, 5);
						}
					}
				}
			}
		} else {
			// Each monster data bit maps to a combatant flag; bit KEY_DIR_20 also sets status
			// counter 7.
			if ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & KEY_DIR_4) != 0) {
				app.btl_chr_flg2[idx] |= 0x40000;	//領域無効
			} 
			if ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & KEY_DIR_20) != 0) {
				//wait無シャープ 1
				app.btl_chr_flg[idx] |= 0x2000;
				stat_counter_set(app, idx, 7, 4, 6);
			}
			//ウェイト無効
			//セット直後に実行すると、特技コンボでウェイトが回復しない場合がある.
			if ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & 0x8) != 0) {
				app.btl_chr_flg2[idx] |= 0x8000000;
			} 
			if ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & 0x4000) != 0) {
				app.btl_chr_flg2[idx] |= SYS_KEY_BUTTON_MOVE_END;
			}
		}

		app.jskl_set_flg = false;
	}

}
