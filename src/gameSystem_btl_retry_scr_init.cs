/*
 * Runs the battle-over retry menu, the battle snapshot and restore that backs a retry, the escape
 * sequence, and the end-of-battle reward tally, and it initialises and decodes the byte script in
 * scr_data. Most methods read and change shared state in app and shared_data rather than returning
 * values. q_select is a per-frame state machine: it handles input until an effect is started, then
 * acts on the chosen option once efe_draw_flg gains bit 128. btl_retry only restores what
 * btl_retry_data_init last saved, so the snapshot must be taken before the battle it rewinds. The
 * script helpers share scr_label, which scr_init fills by scanning scr_data for label markers and
 * which get_scr_code reads.
 */
using UnityEngine;
using System;

public partial class gameSystem {

		/// <summary>
		/// Three-option menu run once per frame. While efe_draw_flg is 0 it moves and confirms the
		/// selection in selAsk; once an effect started on confirm sets bit 128, it carries out the
		/// chosen option and clears efe_draw_flg; while q_active2 is 0 it also draws the three
		/// rows.
		/// </summary>
		private void q_select(GameLib app) {
				int i, flg, vsel;
				string[] tbl0 = {
						"この戦闘の続きから再挑戦（１００ＡＧＰ消費）",
						"この戦闘の始めから再挑戦",
						"タイトルへ戻る"
				};
				string[] tbl1 = {
						"Resume battle （Costs 100 AGP）",
						"Retry battle from the start",
						"Return to title"
				};
				const int WSC = 131070;
				const int HSC = 27524;
				// Integer fixed-point scaling with a rounding offset: (131070*100+58982)/65535
				// gives cv = 200, and (27524*100+58982)/65535 gives ch = 42; both are passed to
				// draw_ptn_sub2 as it draws each row.
				int cv = (WSC * 100 + 58982) / 65535;
				int ch = (HSC * 100 + 58982) / 65535;

				// vsel records the outcome of a direct key or touch hit this frame: 0 none, 1
				// confirm, 2 highlight moved only, which also blocks the confirm and up/down
				// handling below.
				vsel = 0;
				if (app.efe_draw_flg == 0) {
						if ((app.joyCnt & 1225) == 0 &&
								(shared_data.joyTrg & 28672L) != 0) {
								i = app.selAsk;
								// A hit on an already highlighted row confirms it; a hit on
								// another row only moves the highlight when touch_mode is 0, but
								// confirms at once otherwise.
								app.selAsk = get_sc_key_idx(shared_data.joyTrg & 28672L);
								if (i == app.selAsk) {
										vsel = 1;
								} else if (touch_mode == 0) {
										snd_req_sub(app, KEY_DIR_3, 1);
										vsel = 2;
								} else {
										vsel = 1;
								}
						}
						if (vsel != 2) {
								if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || vsel != 0) {
										// Rows 1 and 2 always confirm; row 0 confirms only when
										// the stored AGP balance plus btl_shouhi_agp_num is at
										// least 0.
										if (app.selAsk != 0 || sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num >= 0) {
												shared_data.joyTrg = 0;
												shared_data.not_flip_cnt = 2;
												snd_req_sub(app, KEY_DIR_4, 1);
												// Rows 1 and 2 act later, when the effect started
												// here raises bit 128 of efe_draw_flg; row 0 sets
												// q_active2, which stops the rows from being drawn.
												if (app.selAsk != 0) {
														efe_set(app, 14, 5, 0, 0, 0);
												} else {
														app.q_active2 = 1;
														shared_data.joyTrg &= ~12288L;
												}
										}
								} else if ((app.joyCnt & 1L) != 0) {
										snd_req_sub(app, KEY_DIR_3, 1);
										// Up and down wrap around the three rows: up from 0 goes
										// to 2, down from 2 goes to 0.
										app.selAsk--;
										if (app.selAsk < 0)
												app.selAsk = 2;
								} else if ((app.joyCnt & 8L) != 0) {
										snd_req_sub(app, KEY_DIR_3, 1);
										app.selAsk++;
										if (app.selAsk > 2)
												app.selAsk = 0;
								}
						}
				} else {
						if ((app.efe_draw_flg & 128) != 0) {
								// Row 1 first adds any pending btl_shouhi_agp_num back to the
								// stored balance and saves it, so a restart from the beginning
								// keeps no pending cost, then restores the snapshot.
								if (app.selAsk == 1) {
									btl_end_fbx_mov_reset(app);
									if (app.btl_shouhi_agp_num != 0) {
										sint_add(app, app.kakin_hensu, 0, app.btl_shouhi_agp_num);
										data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
										app.btl_shouhi_agp_num = 0;
									}
									btl_retry(app);
								} else if (app.selAsk == 0) {
									// Row 0 revives the party in place: the phase goes back to
									// battle, every player slot gets flag bit 128, the gauge is
									// raised by scr_hensu[762], the defeat flag is cleared and the
									// kept BGM restarts.
									if (sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num >= 0) {
										shared_data.gamPha = KEY_DIR_22;
										app.btl_pha = 5;
										btl_end_fbx_mov_reset(app);
	
										for (i = 0; i < shared_data.btl_ply_max; i++) {
											app.btl_chr_flg3[i] |= 128;
										}
										// 全回復
										tr_gauge_add(app, app.scr_hensu[762]);
										app.zenmetu_flg = false;
										app.battle_flg = true;
										app.battle_end_flg = false;
										app.scr_flg[KEY_DIR_26] = 0; // set_tempをキャンセル
										// 復帰
										if (japan) {
											btl_msg_log_set(app, "全回復で復活！！", "", KEY_DIR_18);
										} else {
											btl_msg_log_set(app, "Revived with full HP & EP!", "", KEY_DIR_18);
										}
										app.btl_auto_flg = false;
										app.btl_shouhi_agp_num += 0;

										bgm_stop(app);
										bgm_req(app, app.keep_bgm_no);
									}
								} else {
										// Row 2 goes to phase 5 with a fade, reloads images if
										// map_op_del_flg is set, and settles any pending AGP the
										// same way row 1 does.
										shared_data.gamPha = 5;
										app.fade_cnt = 5;
										if (app.map_op_del_flg) {
												// ＯＰ画像の破棄処理
												// ロード
												image_ptn_set_name_png(app, "set1", 39, null, -1, 26, 120);
												// FBXの差し替え処理
												menu_bup_img_reset(app);
												app_image_load();
												app.map_op_del_flg = false;
										}
										if (app.btl_shouhi_agp_num != 0) {
												sint_add(app, app.kakin_hensu, 0, app.btl_shouhi_agp_num);
												data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
												app.btl_shouhi_agp_num = 0;
										}
								}
								// Leaving by row 1 or 2 clears combo counters and battle rewards
								// and destroys every enemy effect object; enemy slots start at
								// btl_ply_max, so i - btl_ply_max indexes btl_efe_obj_id_emy.
								if (app.selAsk != 0) {
										app.skl_combo_draw_num_sub = app.skl_combo_draw_num = app.skl_combo_num = 0;
										app.btl_get_exp_bonus = app.btl_get_gold_bonus = app.btl_get_skill_point_bonus = 0;
										app.btl_get_exp = 0;
										app.btl_get_gold = 0;
										app.get_item_cnt = 0;
				
										for (i = 0; i < app.btl_chr_max; i++) {
												shared_data.btl_chr_move_x[i] = 0;
												shared_data.btl_chr_move_y[i] = 0;
												if (i >= shared_data.btl_ply_max) {
													if (app.btl_efe_obj_id_emy[i - shared_data.btl_ply_max] != null) {
														UnityEngine.Object.Destroy(app.btl_efe_obj_id_emy[i - shared_data.btl_ply_max]);
														app.btl_efe_obj_id_emy[i - shared_data.btl_ply_max] = null;
														// Requests a resource unload only when at least one
														// enemy object was actually destroyed.
														GSYS.res_unload_req_flg = 1;
													}
												}
										}
										efe_all_reset(0, 0);
								}
								// Clearing the flag returns the menu to input handling on the next
								// frame.
								app.efe_draw_flg = 0;
						}
				}
				// 描画
				if ( app.q_active2 == 0 ) {
						setFont(0,KEY_DIR_18);
						for (i = 0; i < 3; i++) {
								int wbNo = KEY_DIR_18;
								flg = 1;
								// Each row starts white with flg 1; the highlighted row turns
								// yellow with flg 5 and takes its colour index from
								// icade_col_par_get.
								__setColor(app, 16777215);
								if( i == app.selAsk ){
										wbNo = icade_col_par_get();
										__setColor(app, 16776960);
										setHutiColor(app, 0);
										flg = 5;
								}
								// Row 0 turns grey when the balance plus btl_shouhi_agp_num is
								// below 100, and drops flg bit 4 if it is highlighted; confirming
								// it needs only a sum of 0 or more.
								if (i == 0 && (sint_get(app, app.kakin_hensu, 0)+app.btl_shouhi_agp_num) < 100) {	// AGP無し
										if (i == app.selAsk) {
												flg &= ~4;
										}
										__setColor(app, 8421504);
								}
								// The flag is 0 while the row graphic is drawn and its touch area
								// is registered, and back to 1 before the text is drawn; rows sit
								// 62 pixels apart from y 250, so row 2 is at 374.
								shared_data.sys_key_req_hosei_flg = 0;
								draw_ptn_sub2(app, 182, 82, 250 + i * 62 - 4, cv - 1, ch, 0, 100, wbNo, 0, 0, 0, 0, 0, 0);
								sys_key_req(KEY_DIR_0 + i, 80, 250 + i * 62 - 6, 800, 46, 1, 2);
								shared_data.sys_key_req_hosei_flg = 1;
								if (japan) {
										drawString_sub(app, tbl0[i], 480, 250 + i * 62, flg);
								} else {
										drawString_sub(app, tbl1[i], 480, 250 + i * 62, flg);
								}
						}
						setFont(0,KEY_DIR_12);
				}
		}

		/// <summary>
		/// Snapshots the first 2000 script flags and variables and the battle field so btl_retry
		/// can rewind to this point; it also clears btl_retry_flg.
		/// </summary>
		private void btl_retry_data_init(GameLib app) {
			for (int i = 0; i < 2000; i++) {
				app.mem_flg_btl[i] = app.scr_flg[i];
			}
			for (int i = 0; i < 2000; i++) {
				app.mem_hensu_btl[i] = app.scr_hensu[i];
			}
			app.mem_scr_btl_field = app.scr_btl_field;
			app.btl_retry_flg = 0;
		}

		/// <summary>
		/// Restores the snapshot from btl_retry_data_init, sets phase 49, stops BGM and marks the
		/// battle as a retry.
		/// </summary>
		private void btl_retry(GameLib app) {
			for (int i = 0; i < 2000; i++) {
				app.scr_flg[i] = app.mem_flg_btl[i];
			}
			for (int i = 0; i < 2000; i++) {
				app.scr_hensu[i] = app.mem_hensu_btl[i];
			}
			shared_data.gamPha = 49;
			app.scr_btl_field = app.mem_scr_btl_field;
			bgm_stop(app);
			app.btl_retry_flg = 1;
			app.kp_big_emy_flg = app.big_emy_flg;
			// The big-enemy state carries over only if the first enemy slot, index btl_ply_max,
			// still has flag bit 4194304.
			if ((app.btl_chr_flg2[shared_data.btl_ply_max] & 4194304) == 0) {
				app.kp_big_emy_flg = false;
			}
		}

		/// <summary>
		/// Draws a skill name in the current language, using _drawString when flg is 0 and
		/// drawString_sub with flg otherwise.
		/// </summary>
		private void skill_name_draw(GameLib app, int skill_no, int use_idx, int x, int y, int flg, int sel) {
				int[][] col_tbl = {
						new int[]	{15069673,16776960, 10357518},		//	C
						new int[]	{16732464,16758156, 15138824},		//	B
						new int[]	{1943295, 7593727,  1074175},		//	A
						new int[]	{12816895,16762087, 10421210},		//	S
						new int[]	{9737364, 5526612,  0},				//	SR
				};
				string[] str_lv = { "C", "B", "A", "S" };
				string si;
				int f;
				f = 0;
				if (sel < 0) {
						f = 4;
						if (sel == -1) {
								sel = 0;
						} else {
								sel = 1;
						}
				}
				if (flg == 0) {
						// Skills 94 to 171 come in groups of four sharing the first group entry's
						// name plus a level letter: skill 101 gives offset 7, name entry 7/4*4+94
						// = 98 and letter str_lv[7%4] = "S".
						if (skill_no >= 94 && skill_no < 172) {		// 連携
								if (japan) {
										si = skill_name_tbl[(skill_no - 94) / 4 * 4 + 94] + str_lv[(skill_no - 94) % 4];
								} else {
										si = e_skill_name_tbl[(skill_no - 94) / 4 * 4 + 94] + str_lv[(skill_no - 94) % 4];
								}
								_drawString(si, x, y);
						} else {
								if (japan) {
									_drawString(skill_name_tbl[skill_no], x, y);
								} else {
									_drawString(e_skill_name_tbl[skill_no], x, y);
								}
						}
				} else {
						if (skill_no >= 94 && skill_no < 172) {		// 連携
								if (japan) {
									si = skill_name_tbl[(skill_no - 94) / 4 * 4 + 94] + str_lv[(skill_no - 94) % 4];
								} else {
									si = e_skill_name_tbl[(skill_no - 94) / 4 * 4 + 94] + str_lv[(skill_no - 94) % 4];
								}
									drawString_sub(app, si, x, y, flg);
						} else {
								if (japan) {
									drawString_sub(app, skill_name_tbl[skill_no], x, y, flg);
								} else {
									drawString_sub(app, e_skill_name_tbl[skill_no], x, y, flg);
								}
						}
				}
		}

		private void jinkei_chg(GameLib app, int jinkei_no, int mode) {
		}

		/// <summary>
		/// Counts leading party slots in scr_hensu[269..272] until the first negative id, then
		/// turns any value of 2 or more at scr_hensu[538 + id] for those members back to 1.
		/// </summary>
		private void narabi_chk(GameLib app) {
				int i;
				for (i = 0; i < 4; i++) {			// パーティーメンバ数
						if (app.scr_hensu[269 + i] < 0) {
								break;
						}
				}
				for (int j = 0; j < i; j++) {
						if (app.scr_hensu[538 + app.scr_hensu[269 + j]] >= 2) {               // 場に出ているか
								app.scr_hensu[538 + app.scr_hensu[269 + j]] = 1;
						}
				}
		}

		/// <summary>
		/// Returns 0 when skill_no is one of the four listed KEY_DIR values and 1 for any other
		/// skill.
		/// </summary>
		private int tuigeki_skill_chk(GameLib app, int skill_no) {
				int i, j;
				int flg = 1;
				int[] tbl = {
						KEY_DIR_0,
						KEY_DIR_3,
						KEY_DIR_6,
						KEY_DIR_13,
				};

				for (i = 0, j = tbl.Length; i < j; i++) {
						if (tbl[i] == skill_no) {
								flg = 0;
								break;
						}
				}
				return flg;
		}

		/// <summary>
		/// Player slots map their character id, which must be 0 to 3, to effect 122 to 125; slots
		/// at or past btl_ply_max get -1.
		/// </summary>
		private int get_eishou_efe(GameLib app, int chr_idx) {
				int efe = -1;
				int[] tbl = { 122, 123, 124, 125 };
				if (chr_idx < shared_data.btl_ply_max) {
						efe = tbl[app.scr_hensu[269 + chr_idx]];
				}
				return efe;
		}

		/// <summary>
		/// Two-stage escape driven by the acting character que0: while neither flag bit 8 nor bit
		/// 16 is set it decides success or failure and starts a timer, and later frames count that
		/// timer down.
		/// </summary>
		private void btl_escape_set(GameLib app) {
				int i;
				string name;
				float alpha;
				int que0 = shared_data.btl_act_que_tbl[0];

				if ((app.btl_chr_flg[que0] & 24) == 0) {
						if (app.btl_esc_flg) {
								// On success all rewards are dropped, every queued character's
								// flags are cleared or masked, and living players still at vector
								// 0 are turned 180 degrees.
								app.btl_mst_max = 0;
								app.btl_get_exp = 0;
								app.btl_get_gold = 0;
								app.get_item_cnt = 0;
								app.btl_get_exp_bonus = app.btl_get_gold_bonus = app.btl_get_skill_point_bonus = 0;
								for (i = 0; i < app.btl_chr_max; i++) {
										app.btl_chr_flg[shared_data.btl_act_que_tbl[i]] = 0;
										app.btl_chr_flg2[shared_data.btl_act_que_tbl[i]] &= 88081412;
										if (i < shared_data.btl_ply_max) {
												if (app.btl_chr_hp[i] > 0 && app.btl_chr_vector[i] == 0) {
														app.btl_chr_vector[i] = 1;
														M_postRotate2(app.scr_hensu[269 + i], 0f, 180f, 0f);
												}
										}
								}
								app.btl_chr_flg[que0] |= 8;
								// The message names the acting character and adds a party wording
								// when there is more than one player.
								if (shared_data.btl_ply_max != 1) {
										if (japan) {
												name = string.Format("{0}たちは", get_chr_name(app, app.scr_hensu[269 + que0]));
										} else {
												name = string.Format("{0} and party ", get_chr_name(app, app.scr_hensu[269 + que0]));
										}
								} else if (japan) {
										name = string.Format("{0}は", get_chr_name(app, app.scr_hensu[269 + que0]));
								} else {
										name = string.Format("{0} ", get_chr_name(app, app.scr_hensu[269 + que0]));
								}
								if (japan) {
										btl_msg_log_set(app, name, "逃げ出した", KEY_DIR_18);
								} else {
										btl_msg_log_set(app, name, "fled the battle!", KEY_DIR_18);
								}
								efe_all_reset(0, 0);
								app.sftKeyChg = 0;
								app.sftKeyChg2 = 0;
								app.battle_flg = false;
						} else {
								app.btlaniTime = 0;
								app.btl_chr_flg[que0] |= 16;
								if (japan) {
										btl_msg_log_set(app, "", "まわりこまれた！", KEY_DIR_18);
								} else {
										btl_msg_log_set(app, "", "were cut off in their escape!", KEY_DIR_18);
								}
						}
						// A successful escape runs for 24 frames; a failed one lasts one frame
						// less than moji_time.
						if ((app.btl_chr_flg[que0] & 8) != 0) {
								app.btlaniTime = 24;
						} else {
								app.btlaniTime = (sbyte)(app.moji_time - 1);
						}
						app.moji_time = app.btlaniTime;
				} else {
						app.btlaniTime--;
						if (app.btlaniTime <= 0) {
								app.btlaniTime = 0;
								// When the timer hits 0 the battle moves to phase 16, or, for a
								// failed escape, back to phase 5 with bits 16 and 4 cleared so the
								// turn continues.
								app.btl_pha = 16;
								if ((app.btl_chr_flg[que0] & 16) != 0) {
										app.btl_pha = 5;
										app.btl_chr_flg[que0] &= ~16;
										app.btl_chr_flg[que0] &= ~4;
								}
						}
						if ((app.btl_chr_flg[que0] & 8) != 0) {
								// Players fade out over the first 12 frames: at 24 frames left
								// alpha is 1, at 18 it is 1 - 12/24 = 0.5, and from 12 down it is
								// clamped to 0.
								alpha = 1f - (1f / 24f) * ((24 - app.btlaniTime) * 2);
								if (alpha < 0f) {
										alpha = 0f;
								}
								for (i = 0; i < shared_data.btl_ply_max; i++) {
										g3d_col_set_chr(app, i, app.btl_chr_col[i, 0], app.btl_chr_col[i, 1], app.btl_chr_col[i, 2], alpha, 0);
								}
						}
				}
		}

		/// <summary>
		/// Prepares the result screen: scales exp, gold and skill points, applies bonuses and caps,
		/// hands them to each party slot, adds items and gold, then resets the result display
		/// state.
		/// </summary>
		private void btl_pha_result_ini_set(GameLib app) {
				int i, j, keta;
				app.sftKeyChg = 0;
				app.sftKeyChg2 = 0;
				app.btl_pha = 19;
				btl_eve_work_init(app);
				// A combined rate of late + late2 - 1 leaves the amount unchanged at 1 + 1 - 1 = 1
				// and doubles it at 2 + 1 - 1 = 2.
				app.btl_get_exp = app.btl_get_exp * (app.get_exp_late + app.get_exp_late2 - 1);
				app.btl_get_gold = app.btl_get_gold * (app.get_gold_late + app.get_gold_late2 - 1);
				app.btl_get_exp *= app.debExpFlg + 1;
				app.btl_get_gold *= app.debGldNum + 1;
				app.btl_get_skill_point *= (short)(app.debSklExpFlg + 1);
				if (app.btl_exp_up_flg) {
						app.btl_get_exp_bonus += app.btl_get_exp / 2;
				}
				if (app.btl_gold_up_flg) {
						app.btl_get_gold_bonus += app.btl_get_gold / 2;
				}
				if (app.btl_sp_up_flg) {
						app.btl_get_skill_point_bonus += (short)(app.btl_get_skill_point / 2);
				}
				app.keep_get_sp = app.btl_get_skill_point;
				// Formation 10 adds half again to exp and its bonus, and formation 13 does the
				// same for gold.
				if (app.btl_jinkei_type == 10) {
						app.btl_get_exp += app.btl_get_exp / 2;
						app.btl_get_exp_bonus += app.btl_get_exp_bonus / 2;
				} else if (app.btl_jinkei_type == 13) {
						app.btl_get_gold += app.btl_get_gold / 2;
						app.btl_get_gold_bonus += app.btl_get_gold_bonus / 2;
				}
				if (app.btl_get_exp > 999999) {
						app.btl_get_exp = 999999;
				}
				if (app.btl_get_gold > 999999) {
						app.btl_get_gold = 999999;
				}
				if (app.btl_get_skill_point > 999) {
						app.btl_get_skill_point = 999;
				}
				// Counts digits of exp in steps of ten, up to 4: for 500, 500/20 and 500/200 are
				// nonzero and 500/2000 is 0, so i is 2 and loop_exp_point is 8*1*2+6 = 22; for exp
				// below 20 it is 6.
				i = 0;
				keta = 10;
				while (i < 4) {
						if (app.btl_get_exp / (keta * 2) == 0) {
								break;
						}
						i++;
						keta *= 10;
				}
				app.loop_exp_point = (short)(8 * (i - 1) * i + 6);
				// Walks all six party slots; empty slots (-1) are skipped, and so are characters
				// whose scr_hensu[394 + chr] is not positive.
				for (i = 0; i < 6; i++) {
						int chr = app.scr_hensu[269 + i];
						if (chr == -1) {
								continue;
						}
						if (i < shared_data.btl_ply_max) {
								app.btl_chr_flg2[i] &= 4;
						}
						if (app.scr_hensu[394 + chr] <= 0) {
								continue;
						}
						// Slots in battle only add to the total at 808 + chr*2 (stride 2, read
						// with sint_get), and only without flag bit 524288.
						if (i < shared_data.btl_ply_max) {
								if ((app.btl_chr_flg[i] & 524288) == 0) {
										sint_add(app, app.scr_hensu, 808 + chr * 2, app.btl_get_exp);
										if (app.btl_get_exp_bonus > 0) {
												sint_add(app, app.scr_hensu, 808 + chr * 2, app.btl_get_exp_bonus);
										}
								}
						} else {
								// Other slots spend the gain against the counter at 746 + chr*2,
								// gaining a level and adding ply_next_lv for the new level while
								// it is 0 or less; at level 98 or more the counter is set to 0 and
								// the loop stops.
								sint_add(app, app.scr_hensu, 746 + chr * 2, (app.btl_get_exp + app.btl_get_exp_bonus) * -1);
								while (sint_get(app, app.scr_hensu, 746 + chr * 2) <= 0) {
										if (app.scr_hensu[738 + chr] >= 98) {
												sint_set(app, app.scr_hensu, 746 + chr * 2, 0);
												break;
										}
										app.scr_hensu[738 + chr]++;
										lvup_dat_set(app, chr, 1);
										sint_add(app, app.scr_hensu, 746 + chr * 2, ply_next_lv[app.scr_hensu[738 + chr]]);
								}
								sint_add(app, app.scr_hensu, 808 + chr * 2, app.btl_get_exp + app.btl_get_exp_bonus);
								bskill_master_chk(app, i, 1);
								int skl1, skl2;
								skl1 = skl2 = -1;
								if (app.scr_hensu[872 + chr * 3] != -1) {
										skl1 = app.scr_hensu[872 + chr * 3];
								}
								if (app.scr_hensu[873 + chr * 3] != -1) {
										skl2 = app.scr_hensu[873 + chr * 3];
								}
								// Each skill point gives one attempt to raise skl2 and skl1; skl2
								// needs an item at 530 + chr whose item_dat_tbl type is not 3, and
								// a raise happens only when lv_up_cap_chk returns 0.
								for (j = 0; j < app.btl_get_skill_point + app.btl_get_skill_point_bonus; j++) {
										if (app.scr_hensu[530 + chr] != -1 && item_dat_tbl[app.scr_hensu[530 + chr]][1] != 3 && skl2 != -1) {
												if (lv_up_cap_chk(app, chr, app.scr_hensu[896 + chr + skl2 * 8] + 1, 1) == 0) {
														app.scr_hensu[426 + chr + skl2 * 8]++;
														app.scr_hensu[896 + chr + skl2 * 8] += (short)magic_lv_up_chk(app, chr, skl2, 0, 1);
												}
												magic_master_chk(app, i, skl2);
										}
										if (skl1 != -1) {
												if (lv_up_cap_chk(app, chr, app.scr_hensu[896 + chr + skl1 * 8] + 1, 0) == 0) {
														app.scr_hensu[426 + chr + skl1 * 8]++;
														app.scr_hensu[896 + chr + skl1 * 8] += (short)magic_lv_up_chk(app, chr, skl1, 0, 0);
												}
												magic_master_chk(app, i, skl1);
										}
								}
						}
						// Totals are capped at 9999999, and the next-level counter is kept from
						// going negative.
						if (sint_get(app, app.scr_hensu, 808 + chr * 2) > 9999999) {
								sint_set(app, app.scr_hensu, 808 + chr * 2, 9999999);
						}
						if (sint_get(app, app.scr_hensu, 746 + chr * 2) < 0) {
								sint_set(app, app.scr_hensu, 746 + chr * 2, 0);
						}
				}
				for (i = 0; i < app.get_item_cnt; i++) {
						// Items are added only while fewer than 99 are held.
						if (app.getItem[i] >= 0 && get_have_item_num(app, app.getItem[i], 0) < 99) {
								item_chk(app, app.getItem[i], 1);
						}
				}
				hen_gold_add(app, app.btl_get_gold);
				hen_gold_add(app, app.btl_get_gold_bonus);
				app.genCnt = 0;
				app.result_phase = 0;
				app.btl_result_flg = true;
				app.btlaniTime2 = 0;
				app.result_skill_get_time = 0;
		}

		/// <summary>
		/// Resets the script interpreter and message state, then builds the label table from
		/// scr_data; scr_size is the number of valid script bytes.
		/// </summary>
		private void scr_init(GameLib app, int datIdx, int scr_size) {
				int i, lbl;
				int size = 0;
				// scr_msg_clr runs before scr_hensu[7] is zeroed below, so it picks its layout
				// from the value left by the previous script.
				scr_msg_clr(app);
				app.uin_sindo = app.sel_idx = app.uin_cnt = app.uin_cnt_max = app.uin_cnt_copy = 0;
				app.scr_idx = -1;
				app.scr_msg_idx_mem = -1;
				app.scr_msg_idx = -1;
				app.scr_msg_wait_cnt = 0;
				app.scr_msg_wait = app.old_scr_msg_wait = 0;
				app.scr_msg_spd = 0;
				app.mes_fuki_bit = 0;
				app.mes_fuki_cnt = 0;
				app.mes_flg_bit = app.mes_hen_bit = app.mes_befe_cnt = app.item_set_cnt = app.item_clr_cnt = app.top_msg_set_cnt = app.tefe_set_cnt = 0;
				app.mes_flg_cnt = app.mes_hen_cnt = app.mes_befe_bit = app.item_set_flg = app.item_clr_flg = app.top_msg_set_flg = app.tefe_set_flg = 0;
				app.mes_vib_flg = app.mes_gold_flg = app.mes_medal_flg = 0;
				app.scr_snd_req_flg = app.scr_bgm_req_flg = app.scr_voice_req_flg = 0;
				app.mes_clear_save_flg = 0;
				app.mes_kakin_point_flg = 0;
				app.kakin_save_flg = 0;
				for (i = 0; i < 100; i++) {
						app.tefe_lock_tbl[i] = -1;
				}
				app.tefe_lock_cnt = 0;
				for (i = 0; i < 30; i++) {
						app.top_msg_tbl[i][0] = 9999;
						app.top_msg[i] = "";
				}
				app.top_msg_tbl_cnt = 0;
				app.top_msg_flg = 0;
				app.top_msg_id = 0;
				app.mes_worp_flg = 0;
				app.msg_null_flg = 1;
				app.mini_map_wait = 0;
				txt_spd_chg(app);
				size = scr_size;
				for (i = 0; i < 200; i++) {
						app.scr_label[i] = 0;
				}
				// A label marker is the bytes 255, 252, n; since 252 & 3 is 0 the label number is
				// n, and scr_label[n] gets the offset after the marker: 255, 252, 5 at offset 10
				// stores 13. The bound size - 3 keeps i + 2 in range.
				for (i = 0; i < size - 3; i++) {
						if ((app.scr_data[i] & 255) == 255 && (app.scr_data[i + 1] & 255) == 252) {
								lbl = (app.scr_data[i + 1] & 3) * 256 + (app.scr_data[i + 2] & 255);
								app.scr_label[lbl] = i + 3;
								// The first label found becomes the starting position.
								if (app.scr_idx == -1) {
										app.scr_idxw = app.scr_idx = i + 3;
								}
								i += 2;
						}
				}
				app.chrMakChk = false;
				app.mov_next_chk = false;
				app.mov_next_flg = false;
				app.ret_cnt = 0;
				app.scr_flg[36] = app.scr_flg[0] = app.scr_flg[13] = app.scr_flg[16] = app.scr_flg[17] = 0;
				for (i = 6; i <= 9; i++) {
						app.scr_flg[i] = 0;
				}
				app.scr_hensu[0] = 0;
				app.scr_hensu[6] = 0;
				app.scr_hensu[7] = 0;
				app.scr_hensu[278] = 9999;
				app.makParCnt = 0;
				app.set_par_flg = 0;
				app.name_win_cod = 99;
				app.yad_plate_flg = 0;
				app.scr_msg_disp_up_flg = 0;
				app.scr_msg_win_put_flg = 0;
				app.msg_jmp_flg = 0;
				app.msg_if_jyoken = -1;
				app.msg_jmp_x = app.msg_jmp_y = app.msg_jmp_muki = -1;
				app.ply_atr_now_eve_set_flg = true;
				app.scr_msg_fuki_cancel_flg = 0;
				app.scr_msg_fuki_pos_x = 0;
				app.scr_hensu[250] = 0;
				app.scr_unprotect_flg = 0;
				app.scr_work32 = 0;
				app.scr_hensu[318] = 0;
		}

		/// <summary>
		/// Writes num as two bytes, low byte first: 300 is stored as 44 then 1.
		/// </summary>
		private void set_scr_work(GameLib app, int idx, int num) {
				app.scr_data[idx] = (sbyte)(num & 255);
				app.scr_data[idx + 1] = (sbyte)(num >> 8 & 255);
		}

		/// <summary>
		/// Reads a script code at idx and leaves the raw bytes in get_w and get_w2. First bytes 252
		/// to 254 are a label reference with number ((w &amp; 3) &lt;&lt; 8) + w2, so 253, 7 means
		/// label 263.
		/// </summary>
		private int get_scr_code(GameLib app, int idx, int mode) {
				app.get_w = app.scr_data[idx] & 255;
				app.get_w2 = app.scr_data[idx + 1] & 255;
				// Mode 0 reads one byte: 255 for a label marker, the byte at the label's position
				// for a reference, otherwise the byte itself.
				if (mode == 0) {
						if (app.get_w == 255 && app.get_w2 == 252) {
								return 255;
						}
						if (app.get_w != 255 && app.get_w >= 252) {
								app.get_lidx = ((app.get_w & 3) << 8) + app.get_w2;
								app.get_w = app.scr_data[app.scr_label[app.get_lidx]] & 255;
						}
				} else if (app.get_w != 255 && app.get_w >= 252) {
						app.get_lidx = ((app.get_w & 3) << 8) + app.get_w2;
						// Mode 2 returns the referenced label's position, or -1 when idx holds no
						// reference; other modes read a 16-bit low-byte-first value from the label
						// position or from idx itself.
						if (mode == 2) {
								return app.scr_label[app.get_lidx];
						}
						app.get_w = app.scr_data[app.scr_label[app.get_lidx]] & 255;
						app.get_w += (app.scr_data[app.scr_label[app.get_lidx] + 1] & 255) << 8;
						app.get_w &= 65535;
				} else {
						if (mode == 2) {
								return -1;
						}
						app.get_w += app.get_w2 << 8;
						app.get_w &= 65535;
				}
				return app.get_w;
		}

		private int get_byte_code(GameLib app, int idx) {
				// Masking with 255 turns the signed byte into 0 to 255, so -1 reads as 255.
				int code = app.scr_data[idx] & 255;
				return code;
		}

		/// <summary>
		/// Clears the three message lines and their counters and resets layout, selection and
		/// timing state; scr_hensu[7] must be 0 or 1 because it indexes the two-entry position and
		/// flag tables.
		/// </summary>
		private void scr_msg_clr(GameLib app) {
				int i;
				int[] x_tbl = { 64, 76 };
				int[] y_tbl = { 186, 191 };
				short[] flg_tbl = { 1544, 1072 };
				for (i = 0; i < 3; i++) {
						app.scr_msg[i] = "";
						app.scr_msg_cnt[i] = 0;
				}
				fukidasi_ctrl(app, 254);
				app.scr_msg_put_cnt = 0;
				app.scr_msg_cnt_max = 0;
				app.rnd_line_sta = 10;
				app.rnd_line_end = 0;
				app.rnd_idx = -1;
				app.can_idx = -1;
				app.kaiwa_sel_flg = 0;
				app.sel_cnt = 0;
				app.sel_idx = app.uin_cnt = app.uin_cnt_max = 0;
				app.scr_msg_wait_cnt = 0;
				app.scr_msg_wait = 0;
				app.scr_msg_line = 0;
				app.scr_msg_x = x_tbl[app.scr_hensu[7]];
				app.scr_msg_y = y_tbl[app.scr_hensu[7]];
				app.uin_posi[0][2] = 0;
				app.msgFlg = flg_tbl[app.scr_hensu[7]];
				app.cur_center_flg = 0;
				app.cur_msg_len = 0;
				app.msg_null_flg = 1;
				app.scr_msg_up_flg = 0;
				app.a_msg[0].Length = 0;
				app.a_msg[1].Length = 0;
				app.a_msg[2].Length = 0;
				app.sync_time = 90;
				app.scr_yad_flg = 0;
				app.scr_tp_add_flg = 0;
				app.scr_font_size = -1;
				app.scr_msg_user_x = -1;
				app.scr_work32 = 0;
		}

		/// <summary>
		/// Normally returns scr_hensu[hensu_no]; number 91 instead tests membership, returning num
		/// when any of the six party slots holds num and -1 otherwise.
		/// </summary>
		private int hensu_chk_data_get(GameLib app, int hensu_no, int num) {
				int i;
				int val = app.scr_hensu[hensu_no];
				if (hensu_no == 91) {
						val = -1;
						for (i = 0; i < 6; i++) {
								if (app.scr_hensu[269 + i] == num) {
										val = num;
										break;
								}
						}
				}
				return val;
		}

		/// <summary>
		/// Codes 246 to 251 select !=, ==, &lt;, &gt;, &lt;= and &gt;= between the value and num,
		/// and any other code returns 0: with value 5, num 3 and code 251 the result is 1.
		/// </summary>
		private int chk_hensu(GameLib app, int hensu_no, int num, int mode) {
				int val = hensu_chk_data_get(app, hensu_no, num);
				switch (mode) {
				case 251:
						if (val >= num) {
								return 1;
						}
						break;
				case 250:
						if (val <= num) {
								return 1;
						}
						break;
				case 249:
						if (val > num) {
								return 1;
						}
						break;
				case 248:
						if (val < num) {
								return 1;
						}
						break;
				case 247:
						if (val == num) {
								return 1;
						}
						break;
				case 246:
						if (val != num) {
								return 1;
						}
						break;
				}
				return 0;
		}

		/// <summary>
		/// item_chk_cnt must be set before item_chk is called in mode 2; the result is 1 only when
		/// item_chk returns exactly param.
		/// </summary>
		private int chk_data(GameLib app, int chk_code, int param, int cnt) {
				int ret = 0;
				app.item_chk_cnt = cnt;
				if (item_chk(app, chk_code, 2) == param) {
						ret = 1;
				}
				return ret;
		}
}
