/*
 * Picks a battle command for an automatically controlled character and prepares its skill, item or
 * target data. auto_brain_set draws a koudou value from the character's row in job_brain_tbl, then
 * tries to carry it out. Skill branches filter have_item_list into bh_item_list and test
 * candidates with koudou_ply_chk; the item branch walks a priority chain of HP, status and SP
 * helpers. A branch that fails falls back to koudou 0 or 6. The helpers pass results through
 * shared app fields (have_item_list, bh_item_list, itemIdx, skillIdxSta, k_skl_idx,
 * Attack_Target), so several overwrite Attack_Target or itemIdx as a side effect, while
 * brain_action_time and auto_brain_hosei_chk carry state between calls.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Loops until a koudou value survives its branch of the switch. A branch that cannot be
	/// carried out sets koudou to -1, the target is restored and a fallback is chosen. In combo
	/// mode (bcombo_ply_flg) the skill setup calls are skipped and only the choice is made.
	/// </summary>
	private void auto_brain_set(gameSystem.GameLib	app, int chr_idx)
	{
		int		koudou, temp;
		int		i, emy_no;
		short	tag;
		int		idx;
		
		
		bool bunyo_flg;
		// i is this character's row in job_brain_tbl and also the offset used to read its setting
		// scr_hensu[1013+i] below.
		i = app.scr_hensu[269+chr_idx];

		app.skillIdxSta = 0;
		app.k_skl_idx = 0;

		koudou = -1;

		btl_target_reset(app);
		// Probes area_emy_idx_get from slot 4 upward for the first result other than -1; once the
		// counter passes 10 it gives up and uses btl_ply_max as the starting target.
		emy_no = 4;
		short sel_tgt = -1;
		do {
			sel_tgt = (short)area_emy_idx_get(app, emy_no);
			emy_no++;
			if (emy_no > 10) {
				emy_no = 4;
				sel_tgt = shared_data.btl_ply_max;
				break;
			}
		}while(sel_tgt == -1);
		
		
		
		
		// sel_tgt keeps the reset target so it can be put back into Attack_Target whenever a
		// branch fails, since several helpers overwrite Attack_Target while probing.
		app.Attack_Target = tag = (short)target_reset(app, sel_tgt, 0);
		sel_tgt = tag;
		
		
		while(true)
		{
			// Forced branch: taken after a previous call ended on a value other than column 1 of
			// the row (see the counter update at the end), and only when the setting is 0.
			// Clearing the counter here makes the next call draw randomly again.
			if(app.bcombo_ply_flg == false && app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] == 0 && app.auto_brain_hosei_chk[chr_idx]>0)
			{
				
				koudou = app.job_brain_tbl[i, 1];
				app.auto_brain_hosei_chk[chr_idx] = 0;

				if(app.bcombo_ply_flg == false && koudou == 3)
				{
					// Value 3 becomes 0 when either equipment check hits, or when flag 137 is set
					// and the two script values combine to 10 as a*3+b (for example 3 and 1).
					if(chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 127) != 0 || chr_amr_chk(app, shared_data.btl_act_que_tbl[0], 244) != 0 || (app.scr_flg[137] != 0 && app.scr_hensu[gameSystem.KEY_DIR_6]*3 + app.scr_hensu[gameSystem.KEY_DIR_7] == 10))
					{
						koudou = 0;
					}
				}

				if(app.bcombo_ply_flg == false)
				{
					if(koudou == 1 || koudou == 2)
					{
						// The same combination equal to 7 (for example 2 and 1) turns values 1 and
						// 2 into 0.
						if(app.scr_flg[137] != 0 && app.scr_hensu[gameSystem.KEY_DIR_6]*3 + app.scr_hensu[gameSystem.KEY_DIR_7] == 7)
						{
							koudou = 0;
						}
					}
				}

			}
			else {
				// Weighted draw: each row holds seven (weight, value) pairs in columns 2j and
				// 2j+1, tried in order. A rejected draw resets koudou and continues with the next
				// pair, and the while repeats the whole pass if nothing sticks.
				while (koudou == -1)
				{
					for (var j = 0; j < 7; j++)
					{
						var score2 = app.job_brain_tbl[i, j * 2];
						var m = app.job_brain_tbl[i, j * 2 + 1];

						// The weight is doubled for values 2, 5 and 6 when sakusen_num_chg_get
						// mode 4 reports low HP. For example, weight 30 becomes 60, and the roll
						// of 1..100 then succeeds for rolls 1 to 59.
						score2 *= sakusen_num_chg_get(app, m, 4, chr_idx);

						if (srnd(app) % 100 + 1 < score2)
						{
							koudou = m;

							if (app.bcombo_ply_flg == false && koudou == 3)
							{
								if (chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 127) != 0 || chr_amr_chk(app, shared_data.btl_act_que_tbl[0], 244) != 0 || (app.scr_flg[137] != 0 && app.scr_hensu[gameSystem.KEY_DIR_6] * 3 + app.scr_hensu[gameSystem.KEY_DIR_7] == 10))
								{
									koudou = -1;
									continue;
								}
							}

							if (app.bcombo_ply_flg == false)
							{
								if (koudou == 1 || koudou == 2)
								{
									if (app.scr_flg[137] != 0 && app.scr_hensu[gameSystem.KEY_DIR_6] * 3 + app.scr_hensu[gameSystem.KEY_DIR_7] == 7)
									{
										koudou = -1;
										continue;
									}
								}
							}

							// In combo mode only values 1, 2 and 3 are kept; any other draw is
							// discarded and the next pair is tried.
							if ((app.bcombo_ply_flg == false) || koudou == 3 || koudou == 1 || koudou == 2)
							{
								break;
							}
							koudou = -1;
						}
					}
				}
			}
			// With setting 4, a result of 0 is replaced by 6.
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] == 4 && koudou == 0)
			{
				koudou = 6;
			}
			
			if(koudou != -1)
			{
				int bz;
				// The item list state is cleared before any branch builds its own list, so entries
				// from an earlier attempt are not read.
				app.have_item_list_max = 0;
				app.itemIdxSta = 0;
				app.itemIdx = 0;
				
				// bunyo_flg is set by the 1/3 branch when it finds no candidate of the filtered
				// types, and it forces the fallback to 0 below.
				bunyo_flg = false;
				
				switch(koudou)
				{
					// Value 0 keeps koudou, so it always ends the loop. It prepares data and takes
					// the target from selUse offset by btl_ply_max, then passes it through
					// nor_atk_tag_set.
					case 0:
						btl_attack_dat_set(app);
						btl_target_reset(app);
						fast_tag_set(app, 1);
						app.Attack_Target = target_reset(app, app.selUse+shared_data.btl_ply_max, 0);
						app.Attack_Target = (short)nor_atk_tag_set(app, shared_data.btl_act_que_tbl[0], app.Attack_Target);
					break;
					
					case 6:
						// Value 6 sets bit 1 of this character's btl_chr_flg and moves btl_pha to
						// 5; like 0, it always ends the loop.
						app.btl_chr_flg[chr_idx] |= 1;
						app.btl_pha = 5;
					break;
					
					case 2:
						app.have_item_list_max = 0;
						// Builds have_item_list for this row, then keeps only entries whose
						// skill_data_tbl column 2 is 9 or 10.
						use_skill_list_set(app, 7, i, 1);

						if(app.have_item_list_max != 0)
						{
							have_skill_list_data_get(app, 9, 10);

							if(app.bh_item_list_max != 0)
							{
								app.skillIdxSta = -1;
								app.k_skl_idx = -1;
								temp = -1;

								// Runs once as a priority chain, and each break leaves with temp
								// holding a have_item_list position or -1. The order is: low-HP
								// ally, ally with HP at 0, status problem, HP under the setting
								// threshold, then an ally lacking an effect bit.
								while(true)
								{
									// Takes the lowest-ratio ally under the KEY_DIR_18 percent. If
									// two or more allies are under the setting threshold,
									// best_heel_skill_get mode 1 is tried first; failing that,
									// mode 2 is used when more than one ally shares the target's
									// position, else mode 0.
									idx = hp_down_chr_get(app, gameSystem.KEY_DIR_18, -1);

									if(idx != -1)
									{
										var percent = sakusen_num_chg_get(app, 0, 3, chr_idx);
										if(hp_down_chr_get(app, percent, 0) >= 2)
										{
											temp = best_heel_skill_get(app, idx, 1, chr_idx);
										}

										if(temp == -1)
										{
											temp = hp_down_chr_tate_get(app, gameSystem.KEY_DIR_ANA_ALL, idx);

											if(temp > 1)
											{
												temp = best_heel_skill_get(app, idx, 2, chr_idx);
											}
											else
											{
												temp = -1;
												temp = best_heel_skill_get(app, idx, 0, chr_idx);
											}
										}

										if(temp != -1)
										{
											app.Attack_Target = tag = (short)idx;
											sel_tgt = tag;
											break;
										}
									}

									// With percent 0, hp_down_chr_get matches only allies whose HP
									// is 0 or lower. Entries 87 and 84 are tried only when more
									// than one such ally exists, then 60 and KEY_DIR_ANA_ALL4.
									idx = hp_down_chr_get(app, 0, -1);

									if(idx != -1)
									{
										if(hp_down_chr_get(app, 0, 0) > 1)
										{
											temp = have_item_list_idx_get(app, 87, 0);

											if(temp != -1)
											{
												app.Attack_Target = tag = (short)idx;
												sel_tgt = tag;
												break;
											}

											temp = have_item_list_idx_get(app, 84, 0);

											if(temp != -1)
											{
												app.Attack_Target = tag = (short)idx;
												sel_tgt = tag;
												break;
											}
										}

										if(temp == -1)
										{
											temp = have_item_list_idx_get(app, 60, 0);

											if(temp != -1)
											{
												app.Attack_Target = tag = (short)idx;
												sel_tgt = tag;
												break;
											}

											temp = have_item_list_idx_get(app, gameSystem.KEY_DIR_ANA_ALL4, 0);

											if(temp != -1)
											{
												app.Attack_Target = tag = (short)idx;
												sel_tgt = tag;
												break;
											}
										}
									}

									// On a match, stat_abnormal_chr_get sets Attack_Target and
									// itemIdx itself, so temp just copies itemIdx. When nothing
									// matches, it leaves Attack_Target at -1 for the following
									// steps.
									idx = stat_abnormal_chr_get(app, 1);

									if(idx != -1)
									{
										temp = app.itemIdx;
										break;
									}

									idx = hp_down_chr_get(app, sakusen_num_chg_get(app, 0, 1, chr_idx), -1);

									if(idx != -1)
									{
										temp = best_heel_skill_get(app, idx, 0, chr_idx);

										if(temp != -1)
										{
											app.Attack_Target = tag = (short)idx;
											sel_tgt = tag;
											break;
										}
									}

									// skill_all_up_kouka_tag_chk also stores the chosen skill's
									// have_item_list position in itemIdx.
									idx = skill_all_up_kouka_tag_chk(app, 0);

									if(idx != -1)
									{
										app.Attack_Target = tag = (short)idx;
										sel_tgt = tag;
										temp = app.itemIdx;
										break;
									}
									break;
								}

								if(temp != -1)
								{
									// temp indexes have_item_list, so both skill fields receive
									// the skill number itself. koudou_ply_chk may move
									// Attack_Target to another ally, which is why Attack_Target is
									// read again after it.
									app.k_skl_idx = app.have_item_list[temp];
									app.skillIdxSta = app.have_item_list[temp];

									if(koudou_ply_chk(app, koudou, app.Attack_Target, chr_idx) != 0)
									{
										if(app.bcombo_ply_flg == false)
										{
											app.selUse = app.Attack_Target;
											btl_target_set(app, app.Attack_Target);
											btl_skill_use_dat_set(app, temp, app.Attack_Target);
										}
										break;
									}
								}
							}
						}

						// Reached only on failure: the skill fields go back to 0 and koudou to -1,
						// so the fallback below runs.
						app.k_skl_idx = 0;

						app.skillIdxSta = 0;
						koudou = -1;
					break;

					case 1:
					case 3:
						
						// Value 1 builds its list with filter 7 and mode 1; value 3 uses -1 and
						// mode 3.
						if(koudou == 1)
						{
							bz = 7;
							app.have_item_list_max = 0;
							use_skill_list_set(app, bz, i, 1);
						}
						else {
							app.have_item_list_max = 0;
							use_skill_list_set(app, -1, i, 3);
						}
						if(app.have_item_list_max != 0)
						{
							int zFocus = 6;

							bool retreat_flg = false;

							// Retreat path: outside combo mode, after at least 6 counted calls or
							// when btl_chr_turn is 1, and without btl_esc_flg, a 60% roll
							// restricts candidates to type 10 and clears the counter. Otherwise
							// types 0 to 7 are taken, sorted by skl_pw_data_get in ascending
							// order.
							if(app.bcombo_ply_flg == false &&
							   (app.brain_action_time[chr_idx] >= zFocus || app.btl_chr_turn[chr_idx] == 1) &&
							   !app.btl_esc_flg && srnd(app) % 100 < 60)
							{
								have_skill_list_data_get_sub(app, koudou, 0, chr_idx);
								app.brain_action_time[chr_idx] = 0;
								retreat_flg = true;
							}
							else {
								have_skill_list_data_get_sub(app, koudou, 1, chr_idx);
							}

							if(app.bh_item_list_max != 0)
							{
								app.k_skl_idx = -1;
								app.skillIdxSta = -1;
								// total is at most 4 candidates, or all of them when the setting
								// is 0. Each entry is accepted with the percent from
								// sakusen_num_chg_get mode 0, and the entry at position
								// bh_item_list_max-1 is taken without a roll if the loop reaches
								// it.
								int total = sakusen_num_chg_get(app, 0, 2, chr_idx);

								for(idx = 0; idx < total; idx++)
								{
									var num = sakusen_num_chg_get(app, idx, 0, chr_idx);
									if(srnd(app) % 100 < num || idx == app.bh_item_list_max-1)
									{
										app.k_skl_idx = app.have_item_list[app.bh_item_list[idx]];
										app.skillIdxSta = app.have_item_list[app.bh_item_list[idx]];

										// An accepted entry still needs a target and must pass
										// koudou_ply_chk; otherwise both skill fields return to -1
										// and the next entry is tried.
										if(app.Attack_Target != -1 && koudou_ply_chk(app, koudou, app.Attack_Target, chr_idx) != 0)
										{
											if(app.bcombo_ply_flg == false)
											{
												if(retreat_flg == false)
												{
													// Non-retreat skills store the target as an offset
													// from btl_ply_max. The retreat path instead targets
													// the acting character from btl_act_que_tbl[0].
													app.selUse = app.Attack_Target - shared_data.btl_ply_max;
												}
												else {
													app.Attack_Target = shared_data.btl_act_que_tbl[0];
													app.selUse = app.Attack_Target;
												}
												btl_skill_use_dat_set(app, app.bh_item_list[idx], app.Attack_Target);
											}
											break;
										}

										app.k_skl_idx = -1;
										app.skillIdxSta = -1;
									}
								}
								// skillIdxSta stays -1 unless an entry passed, so this separates
								// success from a loop that ran out of entries.
								if(app.skillIdxSta != -1)
								{
									break;
								}
							}
							else if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] != 3)
							{
								// No candidate of the filtered types: unless the setting is 3, the
								// fallback is forced to 0.
								bunyo_flg = true;
							}
						}
						else if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] != 3)
						{
							bunyo_flg = true;
						}

						app.k_skl_idx = 0;

						app.skillIdxSta = 0;
						koudou = -1;
					break;

					case 4:
						// Value 4 is always rejected here, which triggers the fallback.
						app.itemIdx = 0;
						koudou = -1;
					break;

					case 5:

						app.have_item_list_max = 0;
						// Builds the item list, then runs a one-pass priority chain. The order is:
						// low-HP ally, status problem, low-SP ally, HP under the setting
						// threshold, ally with HP at 0, and finally a support item once
						// brain_action_time is high enough.
						btl_item_list_set(app, 70, 1, gameSystem.KEY_DIR_13);

						app.itemIdx = -1;

						if(app.have_item_list_max != 0)
						{
							while(true)
							{
								idx = hp_down_chr_get(app, gameSystem.KEY_DIR_18, -1);
								if(idx != -1)
								{
									app.itemIdx = best_heel_item_get(app, idx, 0);
									if(app.itemIdx != -1)
									{
										app.Attack_Target = tag = (short)idx;
										sel_tgt = tag;
										break;
									}
								}

								// On a match, stat_abnormal_chr_get has already set Attack_Target
								// and itemIdx.
								idx = stat_abnormal_chr_get(app, 0);

								if(idx != -1)
								{
									break;
								}

								idx = sp_down_chr_get(app, gameSystem.KEY_DIR_ANA_ALL, -1);
								if(idx != -1)
								{
									app.itemIdx = best_heel_item_get(app, idx, 1);
									if(app.itemIdx != -1)
									{
										app.Attack_Target = tag = (short)idx;
										sel_tgt = tag;
										break;
									}
								}

								idx = hp_down_chr_get(app, sakusen_num_chg_get(app, 0, 1, chr_idx), -1);

								if(idx != -1)
								{
									app.itemIdx = best_heel_item_get(app, idx, 0);

									if(app.itemIdx != -1)
									{
										app.Attack_Target = tag = (short)idx;
										sel_tgt = tag;
										break;
									}
								}

								idx = hp_down_chr_get(app, 0, -1);
								if(idx != -1)
								{
									app.itemIdx = have_item_list_idx_get(app, gameSystem.KEY_DIR_6, 1);

									if(app.itemIdx == -1)
									{
										app.itemIdx = have_item_list_idx_get(app, gameSystem.KEY_DIR_7, 1);
									}

									if(app.itemIdx == -1)
									{
										app.itemIdx = have_item_list_idx_get(app, gameSystem.KEY_DIR_5, 1);
									}

									if(app.itemIdx != -1)
									{
										app.Attack_Target = tag = (short)idx;
										sel_tgt = tag;
										break;
									}
								}

								// Support items need 2 counted calls, or 4 while btl_esc_flg is
								// set.
								temp = 4;
								if(!app.btl_esc_flg)
									temp = 2;

								if(app.brain_action_time[chr_idx] >= temp)
								{
									app.itemIdx = support_item_tag_set(app);

									if(app.itemIdx != -1)
									{
										sel_tgt = app.Attack_Target;
										break;
									}
								}

								// Leaves the loop when no step matched.
								if(app.itemIdx == -1)
								{
									break;
								}
							}

							// A chosen item is committed on the stored target, and koudou 5
							// survives the switch.
							if(app.itemIdx != -1)
							{
								app.selUse = app.Attack_Target;
								btl_target_set(app, app.Attack_Target);
								btl_item_use_dat_set(app, app.itemIdx, 1, app.Attack_Target);
								break;
							}
						}

						koudou = -1;
					break;
				}

				// A surviving value ends the search, and sel_tgt takes the final target.
				if(koudou != -1)
				{
					sel_tgt = app.Attack_Target;
					break;
				}
				// On failure, this restores the target that probing helpers may have overwritten.
				app.Attack_Target = sel_tgt;

				if(app.bcombo_ply_flg == false)
				{
					
					// Fallback: 0 with 90% chance or whenever bunyo_flg is set. Otherwise 6 only
					// if two more rolls pass (under 5 and under 50, about 2.5%). If neither is
					// chosen, koudou stays -1 and the outer loop draws again.
					if(srnd(app) % 100 < 90 || bunyo_flg)
					{
						koudou = 0;
					}
					else if(srnd(app) % 100 < 5 && srnd(app) % 100 < 50)
					{
						koudou = 6;
					}

					// When the acting character itself is low on HP (mode 4 with value 6 returns
					// 2), one more roll with the mode 5 percent can switch the result to 6.
					if(sakusen_num_chg_get(app, 6, 4, chr_idx) == 2)
					{
						int grade = sakusen_num_chg_get(app, 0, 5, chr_idx);
						if(srnd(app) % 100 < grade)
						{
							koudou = 6;
						}
					}
				}
			}
		}
		

		
		// brain_action_time counts calls that ended on a value other than 0 or 6. The retreat path
		// and the support-item threshold read it.
		if(app.bcombo_ply_flg == false && koudou != 0 && koudou != 6)
		{
			app.brain_action_time[chr_idx]++;
		}

		// A result that differs from column 1 of the row arms the forced branch for the next call.
		if(app.bcombo_ply_flg == false && app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] == 0 && koudou != app.job_brain_tbl[i, 1])
		{
			app.auto_brain_hosei_chk[chr_idx]++;
		}
  	}
	
	
	/// <summary>
	/// Power score used for sorting: column 7 times a multiplier from skl_atk_num_get when column 2
	/// is 1 or column 3 matches the listed values, else times 1. For example, column 7 of 20 with a
	/// multiplier of 3 gives 60. Combo characters at index 4 or above feed script HP/SP values
	/// instead of the acting character's current ones.
	/// </summary>
	private int skl_pw_data_get(gameSystem.GameLib	app, int skl_no, int chr_idx)
	{
		int		a;
			
		a = 1;
		if(skill_data_tbl[skl_no][2] == 1 || skill_data_tbl[skl_no][3] == KEY_DIR_1 || skill_data_tbl[skl_no][3] == 11 || skill_data_tbl[skl_no][3] == 8 || skill_data_tbl[skl_no][3] == 6)
		{
			
			if(app.bcombo_ply_flg && chr_idx >= 4)
			{
				
				a = skl_atk_num_get(app, skl_no, app.scr_hensu[394+app.scr_hensu[269+chr_idx]], app.scr_hensu[410+app.scr_hensu[269+chr_idx]]);	
			}
			else {
				
				a = skl_atk_num_get(app, skl_no, app.btl_chr_hp_write[shared_data.btl_act_que_tbl[0]], app.btl_chr_sp_write[shared_data.btl_act_que_tbl[0]]);	
			}
		}

		return skill_data_tbl[skl_no][7] * a;
	}
	
	/// <summary>
	/// Sorts bh_item_list in place by ascending skl_pw_data_get score. For each position it swaps
	/// in any later entry with a lower score, so position i ends with the minimum of the remaining
	/// entries. The score of each later entry is recomputed on every pass.
	/// </summary>
	private void	bh_item_list_sort(gameSystem.GameLib app, int chr_idx)
	{
		
		int		i,j, tmp;
		int score, score2;
		
		i = 0;
			
		while(i < app.bh_item_list_max-1)
		{
			score = skl_pw_data_get(app, app.have_item_list[app.bh_item_list[i]], chr_idx);
				
			tmp = i + 1;
			
			while(tmp < app.bh_item_list_max)
			{
				score2 = skl_pw_data_get(app, app.have_item_list[app.bh_item_list[tmp]], chr_idx);
				
				if(score > score2)
				{
					j = app.bh_item_list[i];
					app.bh_item_list[i] = app.bh_item_list[tmp];
					app.bh_item_list[tmp] = (short)j;
					
					score = score2;
				}
				
				tmp++;
			}
			
			i++;
		}
	}	

	/// <summary>
	/// Mode 0 keeps only type-10 candidates, unsorted; mode 1 keeps types 0 to 7 and sorts them.
	/// Any other mode leaves bh_item_list unchanged.
	/// </summary>
	private void	have_skill_list_data_get_sub(gameSystem.GameLib	app, int koudou, int mode, int chr_idx)
	{
		if(mode == 0)
		{
			have_skill_list_data_get(app, 10, 10);
		}
		else if(mode == 1)
		{
			have_skill_list_data_get(app, 0, 7);

			bh_item_list_sort(app, chr_idx);
		}
	}
	
	/// <summary>
	/// Rebuilds bh_item_list from have_item_list, scanning backwards, so it stores positions into
	/// have_item_list, not skill numbers, in reverse order. Readers therefore need two lookups:
	/// skill_data_tbl[have_item_list[bh_item_list[k]]].
	/// </summary>
	private void have_skill_list_data_get(gameSystem.GameLib	app, int type_min, int type_max)
	{
		int		tmp;

		app.bh_item_list_max = 0;

		for(tmp = app.have_item_list_max-1; tmp >= 0; tmp--)
		{
			if(skill_data_tbl[app.have_item_list[tmp]][2] >= type_min && skill_data_tbl[app.have_item_list[tmp]][2] <= type_max)
			{
				app.bh_item_list[app.bh_item_list_max++] = (short)tmp;
			}
		}
	}
	
	/// <summary>
	/// Column 0 of skill_data_tbl is compared against current SP as the skill's cost.
	/// </summary>
	private int btl_skl_sp_get(gameSystem.GameLib	app, int skl_no)
	{
		return skill_data_tbl[skl_no][0];
	}
	
	/// <summary>
	/// Returns 1 when the prepared skill may be used and 0 otherwise. Only values 1, 2 and 3 are
	/// checked; any other value except -1 passes. It reads both k_skl_idx and skillIdxSta, so
	/// callers must set both first, and skill_kouka_tag_chk may move Attack_Target while it runs.
	/// </summary>
	private int	koudou_ply_chk(gameSystem.GameLib	app, int koudou, int tag, int chr_idx)
	{
		int		sp;
		int 	result;
		
		result = 1;
		
		if(koudou == -1)
		{
			return 0;
		}
		
		if(koudou == 1 ||
		   koudou == 2 ||
		   koudou == 3)
		{
			sp = btl_skl_sp_get(app, app.k_skl_idx);
			
			// An SP shortfall rejects only outside combo mode.
			if(app.btl_chr_sp_write[shared_data.btl_act_que_tbl[0]] < sp &&
			   app.bcombo_ply_flg == false)
			{
				result = 0;
			}
			
			if(skill_kouka_tag_chk(app, app.skillIdxSta, tag, chr_idx) != 0)
			{
				result = 0;
			}
			
			// Value 3 also rejects skills whose column 8 or column 3 holds any of the listed
			// codes.
			if(koudou == 3)
			{
				if(skill_data_tbl[app.skillIdxSta][8] == 224 ||
				   skill_data_tbl[app.skillIdxSta][8] == 166 ||
				   skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_21 ||
				   skill_data_tbl[app.skillIdxSta][8] == 94 ||
				   skill_data_tbl[app.skillIdxSta][8] == 177 ||
				   skill_data_tbl[app.skillIdxSta][8] == 202 ||
				   skill_data_tbl[app.skillIdxSta][8] == 83 ||
				   skill_data_tbl[app.skillIdxSta][8] == 159 ||
				   skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_26 ||
				   skill_data_tbl[app.skillIdxSta][8] == 84 ||
				   skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_25 ||
				   skill_data_tbl[app.skillIdxSta][3] == 14 ||
				   skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_3 ||
				   skill_data_tbl[app.skillIdxSta][3] == 146
				   )
				{	
					result = 0;
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Counts allies at the same btl_chr_pos as idx, idx included, whose HP is at or below percent
	/// of maximum. For example, maximum 200 at 50 percent gives 100, so HP 90 counts. Allies at 0
	/// HP count only when percent is 0.
	/// </summary>
	private int hp_down_chr_tate_get(gameSystem.GameLib	app, int percent, int idx)
	{
		int		i;
		int		sckn;
		int		tmp;
		
		tmp = 0;
		
		i = 0;
			
		while(i < shared_data.btl_ply_max)
		{
			if(shared_data.btl_chr_pos[idx] == shared_data.btl_chr_pos[i])
			{
				sckn = app.btl_chr_hp_max[i] * percent / 100;
				
				if(sckn >= app.btl_chr_hp_write[i])
				{
					if(app.btl_chr_hp_write[i] != 0 || percent == 0)
					{
						tmp++;
					}
				}
			}
			
			i++;
		}
		
		return tmp;
	}
	
	/// <summary>
	/// dat 0 counts allies at or below percent of maximum HP. dat -1 returns the matching ally with
	/// the lowest HP ratio, keeping the first on ties. Any other dat checks only ally dat-1 and
	/// returns its index or -1. Allies at 0 HP match only when percent is 0, which then selects
	/// just those.
	/// </summary>
	private int	hp_down_chr_get(gameSystem.GameLib	app, int percent, int dat)
	{
		int		sckn;
		int		i;
		int		tmp     = 100;
		int		sckn_per = 0;
		int		ret_val = -1;

		
		if(dat == 0)
		{
			ret_val = 0;
			
			i = 0;
					
			while(i < shared_data.btl_ply_max)
			{
				sckn = app.btl_chr_hp_max[i] * percent / 100;
				
				if(sckn >= app.btl_chr_hp_write[i])
				{
					if(app.btl_chr_hp_write[i] != 0 || percent == 0)
					{
						ret_val++;
					}
				}
				
				i++;
			}
		}
		else if(dat == -1)
		{
			i = 0;
					
			while(i < shared_data.btl_ply_max)
			{
				sckn = app.btl_chr_hp_max[i] * percent / 100;
				
				// Integer ratio in percent: HP 80 of 300 gives 26, below the starting 100. An ally
				// at full HP gives exactly 100 and is never chosen here.
				sckn_per = app.btl_chr_hp_write[i] * 100 / app.btl_chr_hp_max[i];
				
				if(sckn >= app.btl_chr_hp_write[i] && sckn_per < tmp)
				{
					if(app.btl_chr_hp_write[i] != 0 || percent == 0)
					{
						ret_val = i;
						
						tmp = sckn_per;
					}
				}
				
				i++;
			}
		}
		else {
			sckn = app.btl_chr_hp_max[dat-1]*percent/100;
			
			if(sckn >= app.btl_chr_hp_write[dat-1])
			{
				if(app.btl_chr_hp_write[dat-1] != 0 || percent == 0)
				{
					ret_val = dat-1;
				}
			}
		}

		return ret_val;
	}
	
	/// <summary>
	/// SP counterpart of hp_down_chr_get with the same dat modes, except that allies at 0 SP always
	/// match.
	/// </summary>
	private int	sp_down_chr_get(gameSystem.GameLib	app, int percent, int dat)
	{
		int		i;
		int		btl_mode = 100;
		int		ret_val = -1;
		int		tmp = 0;
		int		sckn;

		if(dat == 0)
		{
			ret_val = 0;
			
			i = 0;
					
			while(i < shared_data.btl_ply_max)
			{
				sckn = app.btl_chr_sp_max[i]*percent/100;
				
				if(sckn >= app.btl_chr_sp_write[i])
				{
					ret_val++;
				}
				
				i++;
			}
		}
		else if(dat == -1)
		{
			i = 0;
			
			while(i < shared_data.btl_ply_max)
			{
				sckn = app.btl_chr_sp_max[i]*percent/100;
				
				tmp = app.btl_chr_sp_write[i]*100/app.btl_chr_sp_max[i];
				
				if(sckn >= app.btl_chr_sp_write[i]	&& tmp < btl_mode)
				{
					ret_val = i;
					
					btl_mode = tmp;
				}
				
				i++;
			}
		}
		else {
			sckn = app.btl_chr_sp_max[dat-1]*percent/100;
			
			if(sckn >= app.btl_chr_sp_write[dat-1])
			{
				ret_val = dat-1;
			}
		}
		
		return ret_val;
	}
	
	/// <summary>
	/// Finds the first of four status masks that has an owned curing entry and an ally carrying
	/// every bit of that mask. It then sets Attack_Target to that ally and itemIdx to the entry,
	/// and returns 1; otherwise it returns -1 with Attack_Target left at -1. Mode 0 checks item_no
	/// with flag 1; other modes check item_no2 with flag 0.
	/// </summary>
	private int	stat_abnormal_chr_get(gameSystem.GameLib	app, int mode)
	{
		int		result;
		int		i,tmp,tmp2;
			
		int		[]stat_data = new int[]{gameSystem.USER_KEY_BUTTON_MAX<<5, gameSystem.USER_KEY_BUTTON_MAX<<7, gameSystem.SYS_KEY_BUTTON_OFF, gameSystem.SYS_KEY_BUTTON_ON};
		int		[]item_no = new int[]{gameSystem.KEY_DIR_10, gameSystem.KEY_DIR_9, gameSystem.KEY_DIR_8, gameSystem.KEY_DIR_12};
		int		[]item_no2 = new int[]{gameSystem.KEY_DIR_SHARP, gameSystem.KEY_DIR_SHARP, gameSystem.KEY_DIR_SHARP, -1};
		
		result = -1;

		app.Attack_Target = -1;
			
		i = 0;
				
		while(i < 4)
		{
			if(mode == 0)
			{
				tmp2 = have_item_list_idx_get(app, item_no[i],1);
				
				if(tmp2 != -1)
				{
					tmp = 0;
					
					while(tmp < shared_data.btl_ply_max)
					{
						if(stat_data[i] == (app.btl_chr_stat[tmp] & stat_data[i]))
						{
							app.Attack_Target = (short)tmp;
							break;
						}
						
						tmp++;
					}
				}
			}
			else {
				tmp2 = have_item_list_idx_get(app, item_no2[i],0);
				
				if(tmp2 != -1)
				{
					tmp = 0;
					
					while(tmp < shared_data.btl_ply_max)
					{
						if(stat_data[i] == (app.btl_chr_stat[tmp] & stat_data[i]))
						{
							app.Attack_Target = (short)tmp;
							break;
						}
						
						tmp++;
					}
				}
			}
			
			if(app.Attack_Target != -1)
			{
				result = 1;
				
				app.itemIdx = tmp2;
				
				if(mode == 0)
				{
					tmp2 = have_item_list_idx_get(app, gameSystem.KEY_DIR_11,1);
				}
				else {
					tmp2 = have_item_list_idx_get(app, gameSystem.KEY_DIR_SHARP,0);
				}
				
				// If the second entry is owned and the same ally also carries any later mask in
				// the table, itemIdx switches to that entry.
				if(tmp2 != -1)
				{
					tmp = i + 1;
					
					while(tmp < 4)
					{
						if(stat_data[tmp] == (app.btl_chr_stat[app.Attack_Target] & stat_data[tmp]))
						{
							app.itemIdx = tmp2;
							break;
						}
						
						tmp++;
					}
				}
				
				break;
			}
			
			i++;
		}

		return result;
	}
	
	/// <summary>
	/// Returns numbers derived from the character's setting. Mode 0: roll percent for bh_item_list
	/// entry dat, which is 100 unless column 4 differs from 10, in which case it is 0 on turn 1
	/// outside combo mode or KEY_DIR_ANA_ALL under a non-zero setting. Modes 1 and 3: HP threshold
	/// percent. Mode 2: candidate count. Mode 4: weight multiplier. Mode 5: roll percent. Other
	/// modes return 0.
	/// </summary>
	private int sakusen_num_chg_get(gameSystem.GameLib	app, int dat, int mode, int chr_idx)
	{
		int		result;

		result = 0;

		if(mode == 0)
		{
			
			result = 100;

			if(skill_data_tbl[app.have_item_list[app.bh_item_list[dat]]][4] != 10)
			{
				
				if(app.bcombo_ply_flg == false && app.btl_chr_turn[chr_idx] == 1)
				{
					result = 0;
				}
				
				else if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] != 0)
				{	
					result = gameSystem.KEY_DIR_ANA_ALL;
				}
			}
		}
		else if(mode == 1)
		{	
			result = gameSystem.KEY_DIR_28;
			
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] == 3)
			{
				result = 60;
			}
		}
		else if(mode == 2)
		{
			
			result = 4;
			
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] == 0)
			{
				result = app.bh_item_list_max;
			}
			
			if(result > app.bh_item_list_max)
			{
				result = app.bh_item_list_max;
			}
		}
		else if(mode == 3)
		{
			result = gameSystem.KEY_DIR_28;
			
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] == 3)
			{
				result = 60;
			}
		}
		else if(mode == 4)
		{
			result = 1;
			
			// Values 2, 5 and 6 double only under a non-zero setting: value 6 when the acting
			// character is under the KEY_DIR_8 percent, values 2 and 5 when any ally is.
			if(dat == 2 || dat == 5 || dat == 6)
			{
				
				if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] != 0)
				{
					if(dat == 6)
					{
						if(hp_down_chr_get(app, gameSystem.KEY_DIR_8, shared_data.btl_act_que_tbl[0]+1) != -1)
						{
							result = 2;
						}
					}
					else {
						if(hp_down_chr_get(app, gameSystem.KEY_DIR_8, 0) > 0)
						{
							result = 2;
						}
					}
				}
			}
		}
		else if(mode == 5)
		{
			result = gameSystem.KEY_DIR_8;
			
			if(app.scr_hensu[1013+app.scr_hensu[269+chr_idx]] == 3)
			{
				result = gameSystem.KEY_DIR_28;
			}
		}

		return result;
	}
	
	/// <summary>
	/// Picks an owned item for ally chr_idx: mode 0 by missing HP (for example max 500 and hp 320
	/// leave 180), other modes by missing SP. Candidates are tried in table order, and the first
	/// whose amount covers the gap wins; entries numbered 10 or more also require the ally's other
	/// gauge to be low. If none covers the gap, the last owned candidate in that order is returned,
	/// else -1.
	/// </summary>
	private int best_heel_item_get(gameSystem.GameLib	app, int chr_idx, int mode)
	{
		
		int		result;
		int		sckn;
			
		int		[]item_no = new int[]{0, 1, 2, 10, 3, 11, gameSystem.KEY_DIR_0, 4, gameSystem.KEY_DIR_1};
		int		[]item_no_2 = new int[]{5, 6, 7, 10, 8, 11, gameSystem.KEY_DIR_0, 9, gameSystem.KEY_DIR_1};
		int		i;
		int		tmp;
		int		tmp2;
		
		result = -1;
		tmp = -1;		
		
		if(mode == 0)
		{
			
			sckn = app.btl_chr_hp_max[chr_idx] - app.btl_chr_hp[chr_idx];
			
			i = 0;
				
			while(i < 9)
			{
				result = have_item_list_idx_get(app, item_no[i],1);
				
				if(result != -1)
				{
					tmp = result;
					
					if(sckn <= item_effect_no_tbl[item_no[i]][3])
					{
						
						if(item_no[i] < 10)
						{
							break;
						}
						else {
							
							if(sp_down_chr_get(app, gameSystem.KEY_DIR_ANA_ALL, chr_idx+1) != -1)
							{
								break;
							}
						}
					}
				}
				
				i++;
			}
		}
		else {
			
			sckn = app.btl_chr_sp_max[chr_idx] - app.btl_chr_sp_write[chr_idx];
			
			i = 0;
					
			while(i < 9)
			{
				tmp2 = have_item_list_idx_get(app, item_no_2[i],1);

				if(tmp2 != -1)
				{
					tmp = tmp2;

					if(item_no[i] >= 10)
					{
						
						if(sckn <= item_heal_hmp_add_tbl[1][item_no_2[i]-10])
						{
							
							if(hp_down_chr_get(app, gameSystem.KEY_DIR_ANA_ALL, chr_idx+1) != -1)
							{
								result = tmp2;

								break;
							}
						}
					}
					else {
						
						if(sckn <= item_effect_no_tbl[item_no_2[i]][3])
						{
							result = tmp2;

							break;
						}
					}
				}
				
				i++;
			}
		}
		
		if(result == -1 && tmp != -1)
		{
			result = tmp;
		}
		
		return result;
	}
	
	/// <summary>
	/// Heal skill for target chr_idx cast by chr_idx2: mode 1 scans a three-entry list, other modes
	/// a four-entry list. Outside combo mode, entries the caster cannot afford are skipped. The
	/// first entry whose heel_hp_damage_get amount, based on the caster's mnd plus mnd2, covers the
	/// target's missing HP wins; otherwise the last affordable one found is returned, else -1.
	/// </summary>
	private int best_heel_skill_get(gameSystem.GameLib	app, int chr_idx, int mode, int chr_idx2)
	{
		int		result;
		int		[]skill_no = new int[]{gameSystem.KEY_DIR_SC_UP, gameSystem.KEY_DIR_ANA_ALL, gameSystem.KEY_DIR_MAX, 62};
		int		[]skill_no_2 = new int[]{gameSystem.KEY_DIR_19, gameSystem.KEY_DIR_29, gameSystem.KEY_DIR_MAX, 62};
		int		[]skill_no_3 = new int[]{67, 80, 86};
		int		sckn;
		int		i;
		int		tmp;
		int		tmp2 = 0;
		int		len;
		
		result = -1;
		tmp = -1;
		
		
		len = 4;
		
		if(mode == 1)
		{
			len = 3;
		}
		
		sckn = app.btl_chr_hp_max[chr_idx] - app.btl_chr_hp[chr_idx];
		
		i = 0;
		
		while(i < len)
		{
			if(mode == 1)
			{
				result = have_item_list_idx_get(app, skill_no_3[i],1);
				tmp2 = skill_no_3[i];
			}
			else if(mode == 2)
			{
				result = have_item_list_idx_get(app, skill_no_2[i],1);
				tmp2 = skill_no_2[i];
			}
			else {
				result = have_item_list_idx_get(app, skill_no[i],1);
				tmp2 = skill_no[i];
			}
			
			
			if(result != -1 && app.btl_chr_sp_write[chr_idx2] < btl_skl_sp_get(app, app.have_item_list[result]) && app.bcombo_ply_flg == false)
			{
				result = -1;
			}

			if(result != -1)
			{
				tmp = result;

				var hp_heel = heel_hp_damage_get(app, app.btl_chr_mnd[chr_idx2] + app.btl_chr_mnd2[chr_idx2], tmp2);

				if(sckn <= hp_heel)
				{
					
					break;
				}
			}
			
			i++;
		}
		
		if(result == -1 && tmp != -1)
		{
			result = tmp;
		}

		return result;
	}
	/// <summary>
	/// Scans the listed skills in order. For each owned skill it orders allies with
	/// param_chr_sort_set and looks for the first living ally in sort_chr_tbl lacking the check bit
	/// in btl_chr_flg, btl_chr_flg2 or btl_chr_stat, as param_no selects. The first such pair sets
	/// itemIdx to the skill's position and returns the ally; otherwise -1.
	/// </summary>
	private int skill_all_up_kouka_tag_chk(gameSystem.GameLib	app, int mode)
	{
		
		int		result;
		int		i,tmp;

		int[]	skl_no = new int[]{89, 76, 75, 72, 71, 63, gameSystem.KEY_DIR_SC_DN, gameSystem.KEY_DIR_4, 1, gameSystem.KEY_DIR_25, gameSystem.KEY_DIR_12, gameSystem.KEY_DIR_11, 57};
		int[]	check_no = new int[]{gameSystem.KEY_DIR_3, 1, 2, 4, 8, 1, 1, 2, 2, 8, 4, 8, gameSystem.USER_KEY_BUTTON_MAX<<7};
		int[]	buff_flg = new int[]{0, 2, 0, 1, 3, 2, 2, 0, 0, 3, 1, 3, 3};
		int[]	param_no = new int[]{2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 0};	
		int		idx = -1;
		
		result = -1;
		
		i = 0;
		
		while(i < gameSystem.KEY_DIR_1)
		{
			tmp = have_item_list_idx_get(app, skl_no[i],0);
			
			if(tmp != -1)
			{
				param_chr_sort_set(app, buff_flg[i]);
				
				idx = 0;
				
				while(idx < shared_data.btl_ply_max)
				{
					if(app.btl_chr_hp[app.sort_chr_tbl[idx]] > 0)
					{
						if(param_no[i] == 0)
						{
							if(0 == (app.btl_chr_flg[app.sort_chr_tbl[idx]] & check_no[i]))
							{
								result = app.sort_chr_tbl[idx];
								break;
							}
						}
						else if(param_no[i] == 1)
						{
							if(0 == (app.btl_chr_flg2[app.sort_chr_tbl[idx]] & check_no[i]))
							{
								result = app.sort_chr_tbl[idx];
								break;
							}
						}
						else {
							if(0 == (app.btl_chr_stat[app.sort_chr_tbl[idx]] & check_no[i]))
							{
								result = app.sort_chr_tbl[idx];
								break;
							}
						}
					}
					
					idx++;
				}
				
				if(result != -1)
				{
					app.itemIdx = tmp;
					break;
				}
			}
			
			i++;
		}
		
		return result;
	}
	
	
	/// <summary>
	/// Returns 1 (reject) when stat_ijyou_chr_num_chk reports 0 for an effect code in column 8 or
	/// 9, else 0. Skills with column 3 at or above KEY_DIR_0 are checked without a single target.
	/// When a single target is rejected, a lookup with -2 may supply another ally, which is written
	/// to Attack_Target and clears the rejection.
	/// </summary>
	private int	skill_kouka_tag_chk(gameSystem.GameLib	app, int skl_idx, int tag, int chr_idx)
	{
		int		result;
		int		result2;
		int		i, tag2;
		
		result = 0;
		
		tag2 = tag;
		
		if(skill_data_tbl[skl_idx][3] >= gameSystem.KEY_DIR_0)
		{
			tag2 = -1;
		}
		
		i = 0;
		while(i < 2)
		{
			int[]	check_no = new int[]{gameSystem.KEY_DIR_4, gameSystem.KEY_DIR_20, gameSystem.USER_KEY_BUTTON_MAX, gameSystem.USER_KEY_BUTTON_MAX*2};
			int[]	param_no = new int[]{10, 8, 9, 11};
			int[]	check_no2 = new int[]{gameSystem.SYS_KEY_BUTTON_ON, gameSystem.SYS_KEY_BUTTON_OFF, 0, gameSystem.USER_KEY_BUTTON_MAX<<5, 0, gameSystem.USER_KEY_BUTTON_MAX<<7, gameSystem.USER_KEY_BUTTON_MAX<<8};
			int[]	param_no2 = new int[]{3, 1, 0, 4, 0, 5, 0};
			
			// Effect codes 4 to 7 index check_no and param_no at code-4, and codes 8 up to
			// KEY_DIR_1 index check_no2 and param_no2 at code-8; code 9, for example, uses their
			// second entries.
			int tmp = 8+i;
			
			if(skill_data_tbl[skl_idx][tmp] >= 4 && skill_data_tbl[skl_idx][tmp] <= 7)
			{
				if(stat_ijyou_chr_num_chk(app, check_no[skill_data_tbl[skl_idx][tmp]-4], 0, param_no[skill_data_tbl[skl_idx][tmp]-4], tag2, chr_idx) == 0)
				{
					result = 1;
					
					if(tag2 != -1)
					{
						result2 = stat_ijyou_chr_num_chk(app, check_no[skill_data_tbl[skl_idx][tmp]-4], 0, param_no[skill_data_tbl[skl_idx][tmp]-4], -2, chr_idx);
						
						if(result2 != -1)
						{
							app.Attack_Target = (short)result2;
							
							result = 0;
						}
					}
					
				}
			}
			else if (skill_data_tbl[skl_idx][tmp] >= 8 && skill_data_tbl[skl_idx][tmp] <= gameSystem.KEY_DIR_1)
			{
				if (stat_ijyou_chr_num_chk(app, check_no2[skill_data_tbl[skl_idx][tmp] - 8], 0, param_no2[skill_data_tbl[skl_idx][tmp] - 8], tag2, chr_idx) == 0)
				{
					result = 1;

					if (tag2 != -1)
					{
						result2 = stat_ijyou_chr_num_chk(app, check_no2[skill_data_tbl[skl_idx][tmp] - 8], 0, param_no2[skill_data_tbl[skl_idx][tmp] - 8], -2, chr_idx);

						if (result2 != -1)
						{
							app.Attack_Target = (short)result2;

							result = 0;
						}
					}
				}
			}
			
			
			// result starts at 0, so column 9 is examined only when column 8 produced a rejection.
			if(result == 0)
			{
				break;
			}
			
			i++;
		}
		
		return result;
	}
}
