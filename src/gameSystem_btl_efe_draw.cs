public partial class gameSystem {
	/// <summary>
	/// Resolves what happens on the target of the current action during the battle animation. It
	/// branches on app.btl_effect: 14 applies an item, and 13 and 20 run a normal or chained
	/// attack. Other values do nothing. Each branch sets btl_pha to KEY_DIR_20 once its work for
	/// the action is done.
	/// </summary>
	void btl_efe_draw(GameLib app, int idx) {
		// The body is skipped only when all six tests fail: btlemyTime is nonzero, the queue head
		// is an enemy, the target has no HP left, the target is an enemy, auto mode is off and
		// sys_save[KEY_DIR_10] is nonzero.
		if ((app.btlemyTime == 0) || (shared_data.btl_act_que_tbl[0] < shared_data.btl_ply_max) || (app.btl_chr_hp[idx] > 0) || (idx < shared_data.btl_ply_max) || (app.btl_auto_flg == true) || (shared_data.sys_save[KEY_DIR_10] == 0)) {
			int x = (int)shared_data.btl_chr_down_x[idx];
			// y is lifted by half the character height from the down position; a height of 48
			// shifts it up by 24.
			int y = (int)shared_data.btl_chr_down_y[idx] - (app.btl_chr_height[idx] >> 1);
			switch (app.btl_effect) {
			case 14:					//アイテム効果
				// Item effects resolve only on the frame where btlaniTime is 0. They also need no
				// buffered effect to be pending, meaning battle_efe_idx is -1 or its efe_no entry
				// is -1.
				if (app.btlaniTime == 0) {
					if ((app.battle_efe_idx == -1) || (shared_data.efe_buff_data_efe_no[app.battle_efe_idx] == -1)) {
						app.attack_hit_flg = true;
						// When btl_chr_def is -1, the item draws only a zero marker, and not even
						// that for skills whose type column [2] is 1. The phase then ends.
						if (app.btl_chr_def[idx] == -1) {
							if (skill_data_tbl[app.skillIdxSta][2] != 1) {
								dam_draw_req(app, idx, 0, 0, 0x0A, 0);
							}
							app.btl_pha = KEY_DIR_20;
						} else if (app.btl_chr_hp[idx] > 0) {
							app.dam_draw_position = 0;
							// Column [2] of item_effect_no_tbl is a bit set that picks the effect,
							// and column [3] is its parameter. A damage point of -1 with bit 22
							// clear means a non-numeric effect. The chain acts only on the first
							// matching bit, in the order 9, 12, 13, 14, 15, 23, 18, 17, 16, 7, 8,
							// 11. For example, an item with both bits 12 and 13 runs only the bit
							// 12 call.
							if ((app.btl_damage_point == -1) && ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 22)) == 0)) {
								app.btl_pha = KEY_DIR_20;
								if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 9)) != 0) {
									//全滅回復なので何もしない
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 12)) != 0) {
									// The four para_chg_dat_set calls differ only in the fifth
									// argument (1, 2, 0, 3) and the eighth (12, 13, 0x0B, 0x0E).
									para_chg_dat_set(app, idx, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3], 0, 1, 5, 8, 12, KEY_DIR_ANA_ALL, 1);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 13)) != 0) {
									para_chg_dat_set(app, idx, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3], 0, 2, 5, 8, 13, KEY_DIR_ANA_ALL, 1);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 14)) != 0) {
									para_chg_dat_set(app, idx, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3], 0, 0, 5, 8, 0x0B, KEY_DIR_ANA_ALL, 1);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 15)) != 0) {
									para_chg_dat_set(app, idx, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3], 0, 3, 5, 8, 0x0E, KEY_DIR_ANA_ALL, 1);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 23)) != 0) {
									para_all_up_set(app, idx, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3], 0);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 18)) != 0) {
									btl_chr_flg_set(app, idx, (1 << 14));
									stat_counter_set(app, idx, 14, 4, 6);
									app.btl_pha = KEY_DIR_20;
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 17)) != 0) {
									btl_chr_flg_set(app, idx, (1 << 13));
									stat_counter_set(app, idx, 7, 4, 6);
									// Besides setting flag bit 13, this branch clears bit 14 of
									// btl_chr_flg2.
									app.btl_chr_flg2[idx] &= ~(1 << 14);
									app.btl_pha = KEY_DIR_20;
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 16)) != 0) {
									// Each use adds 25 and the sum is capped at 100, so 90 becomes
									// 115 and is then clamped to 100.
									app.rare_percentage_up += 25;
									if (app.rare_percentage_up > 100) {
										app.rare_percentage_up = 100;
									}
									btl_target_reset(app);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 7)) != 0) {
									kyoutuu_stat_set(app, idx, 14, 0, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3], 0, 1);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 8)) != 0) {
									kyoutuu_stat_set(app, idx, 8, 0, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3], 0, 1);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 11)) != 0) {
									// A parameter of 0 raises SP and 1 raises gold. Any other
									// value raises EXP.
									if (item_effect_no_tbl[app.have_item_list[app.itemIdx]][3] == 0) {
										app.btl_sp_up_flg = true;
									} else if (item_effect_no_tbl[app.have_item_list[app.itemIdx]][3] == 1) {
										app.btl_gold_up_flg = true;
									} else {
										app.btl_exp_up_flg = true;
									}
									btl_target_reset(app);
								} else {
									btl_statu_reset(app, idx, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3]);
								}

								// Bit 28 is cleared on the acting character at the queue head, not
								// on the target idx.
								app.btl_chr_flg[shared_data.btl_act_que_tbl[0]] &= ~(1 << 28);
								if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 9)) != 0) {
									snd_req_sub(app, 22, 1);
								} else {
									snd_req_sub(app, 23, 1);
								}
							} else {
								// Bit 1 (value 2) marks healing. If bit 0 is also set, two numbers
								// are drawn. The first comes from item_heal_hmp_add_tbl, indexed
								// by the item's item_dat_tbl column [2] minus 14. Then
								// dam_draw_position is reset and btl_damage_point is drawn with a
								// last argument of 4.
								if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & 2) != 0) {	//回復系
									if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & 1) != 0) {
										dam_draw_req(app, idx, item_heal_hmp_add_tbl[0][item_dat_tbl[app.have_item_list[app.itemIdx]][2] - 14], 0, 0x0A, 0);
										app.dam_draw_position = 0;
										dam_draw_req(app, idx, app.btl_damage_point, 1, 20, 4);
									} else {
										dam_draw_req(app, idx, app.btl_damage_point, 1, 20, 0);
									}
									snd_req_sub(app, 22, 1);
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & 1 << 10) != 0) {	//攻撃アイテム
									// Attack items act only for skills whose type column [2] is
									// not 1. Type 3 scales the mode-0 damage by the percentage in
									// column [7], truncated; 200 with 150 gives 300. Other types
									// use mode 1 unscaled.
									if (skill_data_tbl[app.skillIdxSta][2] != 1) {
										app.attack_hit_flg = false;
										app.attack_hit_flg = true;
										if (skill_data_tbl[app.skillIdxSta][2] == 3) {
											app.btl_damage_point = btl_damage_get(app, shared_data.btl_act_que_tbl[0], idx, 0);
											app.btl_damage_point = (app.btl_damage_point * skill_data_tbl[app.skillIdxSta][7]) / 100;
										} else {
											app.btl_damage_point = btl_damage_get(app, shared_data.btl_act_que_tbl[0], idx, 1);
										}
										// The damage is drawn with its sign flipped, using
										// arguments 20 and 0x0E.
										dam_draw_req(app, idx, app.btl_damage_point * -1, 20, 0x0E, 0);
										snd_req_sub(app, 26, 1);
										app.dam_ani_time = 4;

										// Side effects apply only when btl_chr_def is not -1.
										// Effects 9 and 13 also need the escape flag or a player
										// target, while 5, 7 and 6 do not. xx starts at 7 and
										// grows by 7, so two effects start at waits 7 and 14.
										if (app.btl_chr_def[idx] != -1) {
											int xx = 7;
											if ((app.btl_esc_flg == true) || (idx < shared_data.btl_ply_max)) {
												if (skill_data_tbl[app.skillIdxSta][8] == 9) {
													kyoutuu_stat_set(app, idx, 9, 0, skill_data_tbl[app.skillIdxSta][11], xx, 0);
													xx += 7;
												} else if (skill_data_tbl[app.skillIdxSta][8] == 13) {
													kyoutuu_stat_set(app, idx, 13, 0, skill_data_tbl[app.skillIdxSta][11], xx, 0);
													xx += 7;
												}
											}
											if (skill_data_tbl[app.skillIdxSta][8] == 5) {
												kyoutuu_stat_set(app, idx, 5, skill_data_tbl[app.skillIdxSta][11] * -1, 0, xx, 0);
												xx += 7;
											} else if (skill_data_tbl[app.skillIdxSta][8] == 7) {
												kyoutuu_stat_set(app, idx, 7, skill_data_tbl[app.skillIdxSta][11] * -1, 0, xx, 0);
												xx += 7;
											}
											if (skill_data_tbl[app.skillIdxSta][9] == 6) {
												kyoutuu_stat_set(app, idx, 6, skill_data_tbl[app.skillIdxSta][12] * -1, 0, xx, 0);
												xx += 7;
											}
										}

										// kyoutuu_stat_set clears attack_hit_flg before it works.
										// So the flag is true here unless one of those calls ran,
										// and a false value adds a second zero marker.
										if (app.attack_hit_flg == false) {
											dam_draw_req(app, idx, 0, 0, 0x0A, 0x0A);
										}
									}
								} else if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 22)) != 0) {
									// The flag is cleared so that the outcome of btl_status_set
									// can be read afterwards. Status 9 bypasses the escape or
									// player condition. On a hit, statuses 11, 10, 9 and 13 map to
									// counters 4, 2, 1 and 5, and other statuses set no counter.
									// On a miss, a zero marker is drawn.
									app.attack_hit_flg = false;
									int status = item_effect_no_tbl[app.have_item_list[app.itemIdx]][3];
									int rnd = item_effect_no_tbl[app.have_item_list[app.itemIdx]][5];
									if (app.btl_chr_def[idx] != -1) {
										if ((app.btl_esc_flg == true) || (idx < shared_data.btl_ply_max) || (status == 9)) {
											btl_status_set(app, idx, status, rnd);
										}
									}
									if (app.attack_hit_flg == true) {
										if (status == 11) {
											stat_counter_set(app, idx, 4, 4, 6);
										} else if (status == 10) {
											stat_counter_set(app, idx, 2, 4, 6);
										} else if (status == 9) {
											stat_counter_set(app, idx, 1, 4, 6);
										} else if (status == 13) {
											stat_counter_set(app, idx, 5, 4, 6);
										}
									} else {
										dam_draw_req(app, idx, 0, 0, 0x0A, 0);
										app.btl_pha = KEY_DIR_20;
									}
								} else {
									// Items matching none of the bits above draw btl_damage_point
									// unnegated, with arguments 0 and 20.
									dam_draw_req(app, idx, app.btl_damage_point, 0, 20, 0);
									snd_req_sub(app, 22, 1);
								}
								app.btl_pha = KEY_DIR_20;
							}
						} else {
							// A target with no HP can be affected only by bit 9 items, which
							// revive it with parameter [3] and clear the message log. Every other
							// item shows a zero marker.
							if ((item_effect_no_tbl[app.have_item_list[app.itemIdx]][2] & (1 << 9)) != 0) {
								revival_set(app, idx, item_effect_no_tbl[app.have_item_list[app.itemIdx]][3]);
								app.btl_pha = KEY_DIR_20;
								btl_msg_log_clear(app);

								app.btl_chr_flg[shared_data.btl_act_que_tbl[0]] &= ~(1 << 28);
								snd_req_sub(app, 22, 1);
							} else {
								dam_draw_req(app, idx, 0, 0, 0x0A, 0);
								app.btl_pha = KEY_DIR_20;
							}
						}
					}
				}
				break;
			case 13:					//通常攻撃
			case 20:					//連撃攻撃
				// targetIdx holds the attacker and enemyIdx the character being hit. When
				// other_flg bit 3 (value 8) is set, the roles swap: the attacker becomes
				// Attack_Target and the receiver becomes the queue head. In that case the whole
				// case is skipped unless the attacker equals btl_counter_use_idx.
				int targetIdx = shared_data.btl_act_que_tbl[0];
				int enemyIdx = idx;
				if ((app.other_flg & 8) != 0) {
					targetIdx = app.Attack_Target;
					enemyIdx = shared_data.btl_act_que_tbl[0];
					if (targetIdx != app.btl_counter_use_idx) {
						break;
					}
				}
				int waitTime = app.keep_atk_wait;
				// u is a percentage threshold. srnd % 100 < 33 accepts 33 of the 100 possible
				// residues.
				int u = 33;
				int w = 0;
				int t = 0;
				// Bit 9 of other_flg is cleared on every call and set again only under the
				// critical conditions below.
				app.other_flg &= ~(1 << 9);
				// The critical check runs when either hit-draw flag is set, or when an enemy
				// attacker is on animation frame 6. It also needs bit 8 or a per-receiver critical
				// flag. It then vibrates and drops any pending player critical flag.
				if ((app.atk_hit_draw_flg == true) || (app.atk_hit_draw_flg2 == true) || ((targetIdx >= shared_data.btl_ply_max) && (app.btlaniTime == 6))) {//クリティカル関係
					if (((app.other_flg & (1 << 8)) != 0) || (app.nor_atk_cri_flg[enemyIdx] == true)) {
						app.other_flg |= (1 << 9);
						vib_time_set(app, 3);
						if (targetIdx < shared_data.btl_ply_max) {
							if (app.atk_critical_flg == true) {
								app.atk_critical_flg = false;
							}
						}
					}
				}
				// Damage is worked out on the final frame (btlaniTime 0), or whenever
				// atk_hit_draw_flg2 requests another hit.
				if ((app.btlaniTime == 0) || (app.atk_hit_draw_flg2 == true)) {
					app.btl_damage_point = btl_damage_get(app, targetIdx, enemyIdx, 0);
					app.atk_dam_late = 1;

					// A miss, or receiver flag bits 19 or 24, forces the damage to 0. Otherwise
					// the damage is at least 1. Only values above 1 reach nor_atk_dam_chk_chk and
					// the multipliers, so a 1 stays 1.
					if ((app.nor_atk_hit_flg[enemyIdx] == false) || ((app.btl_chr_flg[enemyIdx] & ((1 << 19) | (1 << 24))) != 0)) {
						app.btl_damage_point = 0;
					} else if (app.btl_damage_point <= 0) {
						app.btl_damage_point = 1;
					}

					if (app.btl_damage_point > 1) {
						app.btl_damage_point = nor_atk_dam_chk_chk(app, targetIdx, enemyIdx, app.btl_damage_point);
					
						// With other_flg bit 3 set, attacker flag bit 11 multiplies the damage by
						// 5, so 40 becomes 200. Bit 16 multiplies it by 9, so 40 becomes 360. Bit
						// 16 also tries status 9 at 70, and status 8 at 200 only if the first one
						// landed.
						if ((app.other_flg & (1 << 3)) != 0) {
							if ((app.btl_chr_flg[targetIdx] & (1 << 11)) != 0) {
								app.btl_damage_point *= (5);
							} else if ((app.btl_chr_flg[targetIdx] & (1 << 16)) != 0) {
								app.btl_damage_point *= (9);
								app.attack_hit_flg = false;
								kyoutuu_stat_set(app, enemyIdx, 9, 0, 70, w + 6, 1);
								if (app.attack_hit_flg == true) {
									kyoutuu_stat_set(app, enemyIdx, 8, 0, 200, w + 12, 1);
								}
							}
						}
						if ((app.nor_atk_hit_flg[enemyIdx] == false) || ((app.btl_chr_flg[enemyIdx] & ((1 << 19) | (1 << 24))) != 0)) {
							app.btl_damage_point = damage_counter_stop(app, app.btl_damage_point, 0);
						}
					}

					// w is 2 for a plain hit. Bit 8, a cleared chain flag or a critical raises it
					// to 6 and adds 8 frames to the wait.
					w = 2;
					if ((app.other_flg & (1 << 8)) != 0 || app.renkei_atk_clr_flg[targetIdx] == true || app.nor_atk_cri_flg[enemyIdx] == true) {
						w = 6;
						waitTime += 8;
					}

					// Weapon 105 passes 6 to plu_hit_dam_set, and accessory 278 passes 4. With
					// 278, damage of 3 or less is zeroed first.
					if (chr_wep_chk(app, targetIdx, 105) != 0) {
						plu_hit_dam_set(app, enemyIdx, app.btl_damage_point, waitTime, 6, 1, targetIdx, w);
					} else {
						if (ace_soubi_chk(app, targetIdx, 278) != 0) {
							if (app.btl_damage_point > 3) {
								plu_hit_dam_set(app, enemyIdx, app.btl_damage_point, waitTime, 4, 1, targetIdx, w);
							} else {
								app.btl_damage_point = 0;
								plu_hit_dam_set(app, enemyIdx, app.btl_damage_point, waitTime, 4, 1, targetIdx, w);
							}
						} else {
							// Otherwise the value returned by dam_draw_req_sub is negated and
							// stored in all_damage_point. dam_keep_tbl accumulates it per
							// receiver, and over_kill_num counts each hit that leaves the
							// accumulated total at or above the receiver's HP. With HP 50, totals
							// of 30 and then 55 count one overkill.
							app.btl_damage_point = dam_draw_req_sub(app, enemyIdx, app.btl_damage_point, waitTime, w);
							app.btl_damage_point *= (-1);
							app.all_damage_point = app.btl_damage_point;
							if (app.btl_damage_point != 0) {
								app.dam_keep_tbl[enemyIdx] += app.btl_damage_point;
								if (app.btl_chr_hp[enemyIdx] <= app.dam_keep_tbl[enemyIdx]) {
									app.over_kill_num[enemyIdx]++;
								}
								skl_combo_num_add(app, targetIdx);
							}
						}

						// t keeps the main hit's value, because the follow-up hit below overwrites
						// btl_damage_point. The value is restored after the follow-up.
						t = app.btl_damage_point;
						// The follow-up flag is used once and then cleared. The follow-up needs a
						// nonzero main hit, clears the critical markers first and uses damage mode
						// 1. It is drawn 117 frames later at the next draw position.
						if (app.fa_tuika_dam_flg == true) {
							app.fa_tuika_dam_flg = false;
							if (app.btl_damage_point != 0) {
								app.other_flg &= ~(1 << 8);
								app.renkei_atk_clr_flg[targetIdx] = false;
								app.btl_damage_point = btl_damage_get(app, targetIdx, enemyIdx, 1);
								app.dam_draw_position++;
								if (app.dam_draw_position >= 7) {
									app.dam_draw_position = 0;
								}
								dam_draw_req_sub(app, enemyIdx, app.btl_damage_point, waitTime + 7 + 110, 0);
								if (app.btl_damage_point != 0) {
									app.dam_keep_tbl[enemyIdx] += app.btl_damage_point;
									if (app.btl_chr_hp[enemyIdx] <= app.dam_keep_tbl[enemyIdx]) {
										app.over_kill_num[enemyIdx]++;
									}

									if ((app.btl_damage_point != 0) && (app.btl_chr_def[enemyIdx] != -1) && (skill_data_tbl[app.skillIdxSta][8] == 5)) {
										kyoutuu_stat_set(app, enemyIdx, 5, skill_data_tbl[app.skillIdxSta][11] * -1, 0, waitTime + 5, 1);
										waitTime += 7;
									}

									skl_combo_num_add(app, targetIdx);
									if ((app.btl_chr_flg2[enemyIdx] & (1 << 10)) != 0) {
										// int.MinValue has only bit 31 set, so this sets bit 31.
										app.btl_chr_flg2[enemyIdx] |= int.MinValue;	//1 << 31
										stat_counter_set(app, enemyIdx, 15, 3, 3);
									}
								}
								app.attack_hit_flg = true;
							}
						}
						app.btl_damage_point = t;
						// Draw positions cycle through 0 to 6, so 6 steps to 7 and wraps back to
						// 0.
						app.dam_draw_position++;
						if (app.dam_draw_position >= 7) {
							app.dam_draw_position = 0;
						}
					}
					//**Com使用***************************************
					if (app.btl_com_dat == 1) {
						if ((app.btl_damage_point != 0) && (app.btlaniTime == 0)) {
							// Weapon 84, with a 33% chance, adds three times the last digit of the
							// damage to both combo counts, so 47 adds 21. Each count is capped at
							// 999.
							if ((chr_wep_chk(app, targetIdx, 84) != 0) && ((srnd(app) % 100) < u)) {
								t = (app.btl_damage_point % 10) * 3;
								app.skl_combo_draw_num_sub += (short)t;
								app.skl_combo_num += (short)t;
								if (app.skl_combo_num > 999) {
									app.skl_combo_num = 999;
								}
								if (app.skl_combo_draw_num_sub > 999) {
									app.skl_combo_draw_num_sub = 999;
								}
								string u2 = "";
								if (japan) {
									u2 = string.Format(item_nam_tbl[84] + "の効果で{0}回コンボ数が増加！！", t);
								} else {
									u2 = string.Format(e_item_nam_tbl[84] + "'s effects have increased combo by {0}-hits!", t);
								}
								btl_msg_log_set2(app, u2, 25);
								app.attack_hit_flg = true;
								app.skl_combo_num_flg = true;
							}
						}

						// Weapon 82 draws a tenth of the total damage on the attacker, so 7
						// becomes 0 and is raised to 1. Weapons 102 and 180 draw half of it, with
						// a different second argument. The extra 14 frames of wait are added only
						// on the final frame.
						if (app.all_damage_point != 0) {
							if (chr_wep_chk(app, targetIdx, 82) != 0) {
								int u2 = app.all_damage_point;
								u2 /= 10;
								if (u2 <= 0) {
									u2 = 1;
								}
								if (app.btlaniTime == 0) {
									waitTime += 14;
								}
								dam_draw_req(app, targetIdx, u2, 1, 14, waitTime + 1);
							} else if ((chr_wep_chk(app, targetIdx, 102) != 0) || (chr_wep_chk(app, targetIdx, 180) != 0)) {
								int u2 = app.all_damage_point;
								u2 /= 2;
								if (u2 <= 0) {
									u2 = 1;
								}
								if (app.btlaniTime == 0) {
									waitTime += 14;
								}
								dam_draw_req(app, targetIdx, u2, 0, 14, waitTime + 1);
							} else {
								// The 33% roll covers two effects. Weapon 122 draws half the
								// damage on the receiver, only when it has not been overkilled.
								// Weapon 143 draws 30% of btl_chr_sp_write on each living player,
								// so 55 gives 16. The loop reuses t, which already holds the
								// restored damage.
								if ((srnd(app) % 100) < u) {
									if ((chr_wep_chk(app, targetIdx, 122) != 0) && (app.over_kill_num[enemyIdx] == 0)) {
										int u2 = app.all_damage_point;
										u2 /= 2;
										if (u2 <= 0) {
											u2 = 1;
										}
										if (app.btlaniTime == 0) {
											waitTime += 14;
										}
										dam_draw_req(app, enemyIdx, u2, 0, 0x0E, waitTime + 1);
										if (japan) {
											btl_msg_log_set2(app, item_nam_tbl[122] + "の効果が発動してしまった", 28);
										} else {
											btl_msg_log_set2(app, e_item_nam_tbl[122] + "'s effects triggered...", 28);
										}
									} else if (chr_wep_chk(app, targetIdx, 143) != 0) {
										for (t = 0; t < shared_data.btl_ply_max; t++) {
											if (app.btl_chr_hp_write[t] > 0) {
												dam_draw_req(app, t, (app.btl_chr_sp_write[t] * 3) / 10, 1, 0x0E, waitTime + 1);
											}
										}
										item_kouka_msg_set(app, 143, 1);
									}
								}
							}
						}
					}
					//***************************************Com使用

					if (app.btl_chr_hp[enemyIdx] > 0) {
						if ((app.nor_atk_hit_flg[enemyIdx] == true) && (app.btl_chr_def[enemyIdx] != -1)) {
							if ((app.btl_chr_flg2[targetIdx] & (1 << 27)) != 0) {
								rand_ijyou_set(app, enemyIdx);
							} else {
								if (targetIdx < shared_data.btl_ply_max) {
									app.attack_hit_flg = false;
								}
							}
						}
						app.dam_draw_position = 0;
					}
					if (app.btlaniTime != 0) {
						app.dam_draw_position = 1;
						atk_hit_chk(app, targetIdx, enemyIdx, 1);
						app.nor_atk_hit_flg[enemyIdx] = app.attack_hit_flg;
					} else {
						if ((app.btl_chr_flg2[targetIdx] & (1 << 19)) != 0 && app.btlaniTime == 0) {
							renkei_dam_set(app, enemyIdx);
						}
					}
					// selUse is the enemy's slot counted from the first enemy. With btl_ply_max 4,
					// enemyIdx 6 gives 2.
					app.Attack_Target = (short)enemyIdx;
					if (enemyIdx >= shared_data.btl_ply_max) {
						app.selUse = enemyIdx - shared_data.btl_ply_max;
					}
				}
				// Case 13 plays sound 20 on a hit and 21 on a miss, but only while a hit-draw flag
				// is set. Case 20 marks a miss with bit 29 instead, and that bit is cleared on the
				// final frame.
				if (app.btl_effect == 13) {
					if (app.nor_atk_hit_flg[enemyIdx] == true) {
						if ((app.atk_hit_draw_flg == true) || (app.atk_hit_draw_flg2 == true)) {
							snd_req_sub(app, 20, 1);
						}
					} else {
						if ((app.atk_hit_draw_flg == true) || (app.atk_hit_draw_flg2 == true)) {
							snd_req_sub(app, 21, 1);
						}
					}
				} else {
					if (app.nor_atk_hit_flg[enemyIdx] == false) {
						app.btl_chr_flg[enemyIdx] |= (1 << 29);
					}
				}

				// On the final frame, case 20 plays its hit or miss sound, and both cases end the
				// phase.
				if (app.btlaniTime == 0) {
					app.btl_chr_flg[enemyIdx] &= ~(1 << 29);
					if (app.btl_effect != 13) {
						if (app.nor_atk_hit_flg[enemyIdx] == true) {
							snd_req_sub(app, 19, 1);
							app.dam_ani_time = 4;
						} else {
							snd_req_sub(app, 21, 1);
						}
					}
					app.btl_pha = KEY_DIR_20;
				}
				break;
			}
		}
	}
    /// <summary>
    /// Takes a character out of the battle. It zeroes HP, removes the character from the queue and
    /// updates the death counters. An enemy also lowers btl_mst_max and either the front count
    /// (btl_chr_pos 0) or the back count.
    /// </summary>
    void jyogai_set(GameLib app, int idx) {
        app.btl_chr_hp[idx] = 0;
        btl_que_chr_del(app, idx);
        app.btl_chr_death++;
        if (idx < shared_data.btl_ply_max) {
            app.btl_ply_death++;
        } else {
            app.btl_mst_max--;
            if (shared_data.btl_chr_pos[idx] == 0) {
                app.forward_cnt--;
            } else {
                app.back_cnt--;
            }
        }
        app.btl_chr_flg[idx] &= 129658880;
        app.btl_chr_flg[idx] &= ~((1 << 30) | (1 << 25) | (1 << 22) | (1 << 14) | (1 << 13));
        app.btl_chr_flg2[idx] &= ~((1 << 20) | (1 << 14) | (1 << 11) | (1 << 8));
        // Bit 19 is set, and btl_efe_draw's normal attack turns any damage against a character
        // with that bit into 0.
        app.btl_chr_flg[idx] |= (1 << 19);
        app.bcombo_ply_flg = false;
        // The message depends on whether the acting character is a player. Only the Japanese
        // wording differs between the two sides.
        if (shared_data.btl_act_que_tbl[0] < shared_data.btl_ply_max) {
            if (japan) {
                btl_msg_log_set2(app, "弾き飛ばした！", 30);
            } else {
                btl_msg_log_set2(app, "Deflected!", 30);
            }
        } else {
            if (japan) {
                btl_msg_log_set2(app, "弾き飛ばされた！", 30);
            } else {
                btl_msg_log_set2(app, "Deflected!", 30);
            }
        }
    }
    void drain_dam_set(GameLib app, int wait, int mode) {
    }
    /// <summary>
    /// Applies one stat or status effect selected by flg, and leaves attack_hit_flg for the caller
    /// to read. Because the flag is cleared first, any flg value not listed changes nothing else
    /// and reads as a miss.
    /// </summary>
    void kyoutuu_stat_set(GameLib app, int tag, int flg, int num, int rnd, int wait, int miss_flg) {
        app.attack_hit_flg = false;
        if (flg == 4) {	//攻撃力低下 攻撃数アビ
            int SP = -50;
            // For flg 4, 7, 6 and 5, SP is -50, or -25 for an enemy target when btl_esc_flg is
            // false. btl_com_dat 8 passes 5 instead of 8 as the seventh argument. The fourth and
            // eighth arguments (4/15, 7/18, 6/17, 5/16) are the only other differences.
            if ((app.btl_esc_flg == false) && (tag >= shared_data.btl_ply_max)) {
                SP = -25;
            }
            if (app.btl_com_dat == 8) {
                para_chg_dat_set(app, tag, num, wait, 4, 5, 5, 15, SP, miss_flg);
            } else {
                para_chg_dat_set(app, tag, num, wait, 4, 5, 8, 15, SP, miss_flg);
            }
            app.ply_stat_draw_flg = 1;
        } else if (flg == 7) {	//防御力低下 防御力アビ
            int SP = -50;
            if ((app.btl_esc_flg == false) && (tag >= shared_data.btl_ply_max)) {
                SP = -25;
            }
            if (app.btl_com_dat == 8) {
                para_chg_dat_set(app, tag, num, wait, 7, 5, 5, 18, SP, miss_flg);
            } else {
                para_chg_dat_set(app, tag, num, wait, 7, 5, 8, 18, SP, miss_flg);
            }
            app.ply_stat_draw_flg = 1;
        } else if (flg == 6) {	//攻撃力FORCE
            int SP = -50;
            if ((app.btl_esc_flg == false) && (tag >= shared_data.btl_ply_max)) {
                SP = -25;
            }
            if (app.btl_com_dat == 8) {
                para_chg_dat_set(app, tag, num, wait, 6, 5, 5, 17, SP, miss_flg);
            } else {
                para_chg_dat_set(app, tag, num, wait, 6, 5, 8, 17, SP, miss_flg);
            }
            app.ply_stat_draw_flg = 1;
        } else if (flg == 5) {	//防御力低下
            int SP = -50;
            if ((app.btl_esc_flg == false) && (tag >= shared_data.btl_ply_max)) {
                SP = -25;
            }
            if (app.btl_com_dat == 8) {
                para_chg_dat_set(app, tag, num, wait, 5, 5, 5, 16, SP, miss_flg);
            } else {
                para_chg_dat_set(app, tag, num, wait, 5, 5, 8, 16, SP, miss_flg);
            }
            app.ply_stat_draw_flg = 1;
        } else if (flg == 11) {
            // For status flags 11, 13, 10, 9, 14 and 8, btl_status_set rolls against rnd. A hit
            // sets a counter, and a miss draws a zero marker only when miss_flg is nonzero.
            btl_status_set(app, tag, flg, rnd);
            if (app.attack_hit_flg) {
                // Statuses 11 and 13 also set flag bit 18 on a hit, with counters 4 and 5
                // respectively.
                app.btl_chr_flg[tag] |= (1 << 18);//眠り
                stat_counter_set(app, tag, 4, 5, 8);
            } else {
                if (miss_flg != 0) {
                    dam_draw_req(app, tag, 0, 0, 0x0E, wait);
                }
            }
        } else if (flg == 13) {
            btl_status_set(app, tag, flg, rnd);
            if (app.attack_hit_flg) {
                app.btl_chr_flg[tag] |= (1 << 18);
                stat_counter_set(app, tag, 5, 5, 8);
            } else {
                if (miss_flg != 0) {
                    dam_draw_req(app, tag, 0, 0, 0x0E, wait);
                }
            }
        } else if (flg == 10) {
            btl_status_set(app, tag, flg, rnd);
            if (app.attack_hit_flg) {
                // With btl_com_dat 8, statuses 10, 14 and 8 use the shorter counter arguments 4, 4
                // instead of 5, 8 or 5, 5.
                if (app.btl_com_dat == 8) {
                    stat_counter_set(app, tag, 2, 4, 4);
                } else {
                    stat_counter_set(app, tag, 2, 5, 8);
                }
            } else {
                if (miss_flg != 0) {
                    dam_draw_req(app, tag, 0, 0, 0x0E, wait);
                }
            }
        } else if (flg == 9) {
            btl_status_set(app, tag, flg, rnd);
            if (app.attack_hit_flg) {
                stat_counter_set(app, tag, 1, 5, 8);
            } else {
                if (miss_flg != 0) {
                    dam_draw_req(app, tag, 0, 0, 0x0E, wait);
                }
            }
        } else if (flg == 14) {
            btl_status_set(app, tag, flg, rnd);
            if (app.attack_hit_flg) {
                // Statuses 14 and 8 cancel each other. If the opposite bit is already present,
                // both bits 14 and 8 are cleared and btl_chr_add_agl2 returns to 0 with no counter
                // set. Otherwise agl2 becomes +15 for 14 or -15 for 8.
                if ((app.btl_chr_stat[tag] & (1 << 8)) != 0) {
                    app.btl_chr_stat[tag] &= ~((1 << 14) | (1 << 8));
                    app.btl_chr_add_agl2[tag] = 0;
                } else {
                    app.btl_chr_add_agl2[tag] = 15;
                    if (app.btl_com_dat == 8) {
                        stat_counter_set(app, tag, 0, 4, 4);
                    } else {
                        stat_counter_set(app, tag, 0, 5, 5);
                    }
                }
            } else {
                if (miss_flg != 0) {
                    dam_draw_req(app, tag, 0, 0, 0x0E, wait);
                }
            }
        } else if (flg == 8) {
            btl_status_set(app, tag, flg, rnd);
            if (app.attack_hit_flg) {
                if ((app.btl_chr_stat[tag] & (1 << 14)) != 0) {
                    app.btl_chr_stat[tag] &= ~((1 << 14) | (1 << 8));
                    app.btl_chr_add_agl2[tag] = 0;
                } else {
                    app.btl_chr_add_agl2[tag] = -15;	//攻撃力ＮＥＷ
                    if (app.btl_com_dat == 8) {
                        stat_counter_set(app, tag, 3, 4, 4);
                    } else {
                        stat_counter_set(app, tag, 3, 5, 5);
                    }
                }
            } else {
                if (miss_flg != 0) {
                    dam_draw_req(app, tag, 0, 0, 0x0E, wait);
                }
            }
        }
    }
}
