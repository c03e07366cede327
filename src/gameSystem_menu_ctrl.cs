/*
 * Runs one call's worth of the field menu. It first picks the soft-key layout and loads any
 * pending portrait image, then handles at most one menu state. A nonzero menu_act_time runs the
 * close countdown. Otherwise shared_data.mnuFlg selects item targeting (bit 128), skill targeting
 * (bit 0x2000) or an open submenu (bit 16); with none of these set, the top-level menu reads back,
 * touch and cursor input. Item and skill effects write straight into app.scr_hensu, which keeps
 * per-character values at fixed offsets reached through the party slot table at 269. The call ends
 * by OR-ing the menu flags into app.cptDrw so the redraw follows the current state.
 */
using System;
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Nothing is returned; all results go into app, shared_data and static gameSystem fields.
	/// After the portrait step, the if/else-if chain runs at most one branch per call, in priority
	/// order: close countdown, swipe to close, item targeting, skill targeting, open submenu, back
	/// key, menu selection, cursor movement.
	/// </summary>
	private void menu_ctrl(gameSystem.GameLib app)
	{
		// num is a per-branch signal set by touch handling. In the targeting branches a nonzero
		// value applies the item or skill as if key 1024 had been pressed. In the top-level branch
		// it means the touch only moved the cursor, so nothing opens.
		int num = 0;
		// sftKeyChg is reset to 3 only while no skill display is up, bit 0x100000 of mnuFlg is
		// clear and kakin_shop_flg is 0 or 2; otherwise it keeps its previous value.
		if (app.show_skill_flg == 0 && (shared_data.mnuFlg & 0x100000) == 0 && (app.kakin_shop_flg == 0 || app.kakin_shop_flg == 2))
		{
			app.sftKeyChg = 3;
			// Three screens force sftKeyChg back to 0: system entry 0 in phases 0xf or 0x10,
			// system entry 4 while efe_draw_flg is set, and menu 6 while an equipment selection
			// with nonzero genCnt is shown.
			if ((app.selMnu == 9 && app.selSys == 0 && (app.sys_menu_pha == 0xf || app.sys_menu_pha == 0x10)) || (app.selMnu == 9 && app.selSys == 4 && app.efe_draw_flg != 0) || (app.selMnu == 6 && app.show_equ_sel != 0 && app.genCnt != 0))
			{
				app.sftKeyChg = 0;
			}
		}
		// The flag is decremented before the tests, so a stored value k loads portrait k-1.
		// Storing 4 becomes 3 and loads bup03, or bup06 when party_col_chg_chk(app, 0) is true.
		// The flag is cleared afterwards, so each request loads one image, and stored values above
		// 6 load nothing.
		if (gameSystem.menu_stat_img_set_flg != 0)
		{
			gameSystem.menu_stat_img_set_flg--;
			if (gameSystem.menu_stat_img_set_flg == 0)
			{
				this.image_ptn_set_name_png(app, "set1", 4, gameSystem.bup00_ptn, 560, 0, -1);
			}
			else if (gameSystem.menu_stat_img_set_flg == 1)
			{
				this.image_ptn_set_name_png(app, "set1", 4, gameSystem.bup01_ptn, 590, 1, -1);
			}
			else if (gameSystem.menu_stat_img_set_flg == 2)
			{
				this.image_ptn_set_name_png(app, "set1", 4, gameSystem.bup02_ptn, 662, 2, -1);
			}
			else if (gameSystem.menu_stat_img_set_flg == 3)
			{
				if (!party_col_chg_chk(app, 0))
				{
					this.image_ptn_set_name_png(app, "set1", 4, gameSystem.bup03_ptn, 692, 3, -1);
				}
				else
				{
					this.image_ptn_set_name_png(app, "set1", 4, gameSystem.bup06_ptn, 810, 6, -1);
				}
			}
			else if (gameSystem.menu_stat_img_set_flg == 4)
			{
				this.image_ptn_set_name_png(app, "set1", 4, gameSystem.bup04_ptn, 722, 4, -1);
			}
			else if (gameSystem.menu_stat_img_set_flg == 5)
			{
				this.image_ptn_set_name_png(app, "set1", 4, gameSystem.bup05_ptn, 752, 5, -1);
			}
			gameSystem.menu_stat_img_set_flg = 0;
		}
		// menu_act_time is the close timer. Negative values count up toward 0 with nothing else
		// done. Positive values count down, and teardown runs on the call that reaches 0, so
		// setting it to 5 gives four waiting calls and teardown on the fifth, with soft keys
		// hidden throughout.
		if (app.menu_act_time != 0)
		{
			app.sftKeyChg = 0;
			if (app.menu_act_time < 0)
			{
				app.menu_act_time++;
			}
			else if (app.menu_act_time > 0)
			{
				app.menu_act_time--;
				if (app.menu_act_time == 0)
				{
					// Teardown clears every menu flag, bit 32 of cptDrw, scr_hensu[7] and the back
					// bit 256 of joyTrg, then restores sftKeyChg to 2 unless a later step
					// overrides it.
					app.map_rewrite_flg = 1;
					shared_data.mnuFlg = 0;
					shared_data.key_spr_not_draw = 0;
					app.cptDrw &= -33;
					app.scr_hensu[7] = 0;
					shared_data.joyTrg &= -257L;
					app.sftKeyChg = 2;
					// In phase 1 the menu returns to the field: sftKeyChg2 becomes 5 when
					// scr_flg[138] is set and 0 otherwise, and ply_next_pos_wait is set to 5.
					if (shared_data.gamPha == 1)
					{
						this.kill_menu_ret_all(app);
						app.sftKeyChg2 = 0;
						if (app.scr_flg[138] != 0)
						{
							app.sftKeyChg2 = 5;
						}
						app.ply_next_pos_wait = 5;
					}
					else if (app.btl_jump != 0)
					{
						this.kill_menu_ret_all(app);
						this.menu_bup_img_delete(app);
						app.kakin_shop_flg = 0x63;
						app.btl_jump = 0;
						app.sftKeyChg = 0;
						app.sftKeyChg2 = 6;
						this.sel_ctrl_init(app, 1, app.selBtlBk, 3);
						app.ply_stat_draw_flg = 1;
						app.sync_time = 0x50;
						app.ply_stat_draw_flg = 2;
						shared_data.key_spr_not_draw = 1;
						shared_data.sys_window_flg |= 0x20;
						this.menu_bup_sub_img_del(app);
					}
				}
			}
		}
		else if (app.kakin_jump_flg == 0 && app.kakin_shop_flg == 0 && (shared_data.mnuFlg & 0x100000u) == 0u && app.menu_act_time == 0 && shared_data.sys_save[0x11] == 0 && flick_chk(0, -screen_ofx, 0, screen_width, 180, -screen_ofx, 0, screen_width, 100) == 3)
		{
			this.snd_req_sub(app, 3, 1);
			app.menu_act_time = 5;
		}
		else if ((shared_data.mnuFlg & 128u) != 0u)
		{
			// A nonzero use_item_wait_cnt means the stack just ran out. It counts down to 3, and
			// then any of keys 256, 1024 or 8192 (mask 9472) leaves target mode. Starting from 8,
			// input is ignored for four calls and accepted on the fifth.
			if (app.use_item_wait_cnt != 0)
			{
				if (app.use_item_wait_cnt > 3)
				{
					app.use_item_wait_cnt--;
				}
				if (app.use_item_wait_cnt <= 3 && (shared_data.joyTrg & 9472L) != 0L)
				{
					// The back key plays sound 3 and the others play sound 4. Either way the
					// item-use fields go back to -1 or 0, bit 128 clears and effects reset.
					if ((shared_data.joyTrg & 256L) != 0L)
					{
						this.snd_req_sub(app, 3, 1);
					}
					else
					{
						this.snd_req_sub(app, 4, 1);
					}
					app.use_item_wait_cnt = 0;
					app.use_item_num = -1;
					app.use_item_chr = -1;
					app.item_use_mode = 0;
					shared_data.mnuFlg &= ~128u;
					this.efe_all_reset(0, 0);
				}
			}
			else
			{
				num = 0;
				// Touch bits 12 to 17 (mask 258048) name a party slot, and they count only when
				// keys 1024 and 256 (mask 1280) are both absent. In item_use_mode 2 a new slot
				// applies at once. Otherwise the cursor is rebuilt: with touch_mode 0 that only
				// moves it and plays a sound, while touch mode applies at once. Touching the slot
				// already selected always applies.
				if ((shared_data.joyTrg & 1280L) == 0L && (shared_data.joyTrg & 258048L) != 0L)
				{
					int num2 = this.get_sc_key_idx(shared_data.joyTrg & 258048L);
					if (app.selUse != num2)
					{
						app.selUse = num2;
						if (app.item_use_mode == 2)
						{
							num = 1;
						}
						else
						{
							this.sel_ctrl_init(app, 1, app.selUse, (int)app.player_max);
							if (gameSystem.touch_mode == 0)
							{
								this.snd_req_sub(app, 3, 1);
							}
							else
							{
								num = 1;
							}
						}
					}
					else
					{
						num = 1;
					}
				}
				// Key 1024 or a touch apply runs the item; key 256 alone falls to the else branch
				// and cancels target mode.
				if ((shared_data.joyTrg & 1280L) != 0L || num != 0)
				{
					int num3 = 0;
					if ((shared_data.joyTrg & 1024L) != 0L || num != 0)
					{
						// num4 stays nonzero when the item should be consumed, and num5 counts
						// characters changed by the looping heal. num6 marks effects aimed at a
						// character, so that an empty stack can end target mode. num7 records that
						// a success sound already played.
						int num4 = 1;
						int num5 = 0;
						int num6 = 0;
						int num7 = 0;
						shared_data.joy_wait = 2L;
						// Byte 0 of the item row holds flags: without bit 4 the item is refused,
						// and bits 32 and 64 decide removal below. Byte 2 is the effect code num8
						// that the chain below branches on.
						byte b = gameSystem.item_dat_tbl[(int)app.have_item_list[app.itemIdx]][0];
						if (app.item_use_mode != 4)
						{
							if ((b & 4) != 0)
							{
								int num8 = (int)gameSystem.item_dat_tbl[(int)app.have_item_list[app.itemIdx]][2];
								// scr_hensu[269 + slot] maps a party slot to a character index.
								// Offsets such as 394, 402 and 410 plus that index are that
								// character's entries.
								int num11 = (int)app.scr_hensu[269 + app.selUse];
								// Codes 1 to 8 raise entry 394 by item_heal_hp_add_tbl[num8-1],
								// capped at the sum of entries 402, 546 and 722. Codes 6 to 8 loop
								// over all player_max slots instead of the selected one. Example:
								// a value of 50, a cap of 120 and a table value of 100 give 150,
								// which is clamped to 120.
								if (num8 <= 8)
								{
									int num9 = 1;
									num6 = 1;
									if (num8 >= 6)
									{
										num9 = (int)app.player_max;
									}
									for (int i = 0; i < num9; i++)
									{
										int num10;
										if (num9 > 1)
										{
											num10 = i;
										}
										else
										{
											num10 = app.selUse;
										}
										num11 = (int)app.scr_hensu[269 + num10];
										// Empty slots (a negative index) are skipped. A character
										// at 0 or below, or already at the cap, clears num4, but
										// the item is still consumed if another character in the
										// loop changed, because the removal check also accepts
										// num5 > 0.
										if (num11 >= 0)
										{
											short num12 = (short)(app.scr_hensu[402 + num11] + app.scr_hensu[546 + num11] + app.scr_hensu[722 + num11]);
											if (app.scr_hensu[394 + num11] < num12)
											{
												if (app.scr_hensu[394 + num11] > 0)
												{
													short num13 = gameSystem.item_heal_hp_add_tbl[num8 - 1];
													app.scr_hensu[394 + num11] += num13;
													if (app.scr_hensu[394 + num11] > num12)
													{
														app.scr_hensu[394 + num11] = num12;
													}
													app.gchr_hp[app.plyIdx] = app.scr_hensu[394 + num11];
													app.cptDrw |= 2;
													this.snd_req_sub(app, 0xa, 1);
													num7 = 1;
													num5++;
												}
												else
												{
													num4 = 0;
												}
											}
											else
											{
												num4 = 0;
											}
										}
									}
									if (num5 == 0)
									{
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "すでに最大値なので使用できません！");
										}
										else
										{
											this.dialog(app, "Already at max!");
										}
									}
								}
								else if (num8 <= 14)
								{
									num6 = 1;
									if (app.scr_hensu[394 + num11] > 0)
									{
										short num14 = (short)(app.scr_hensu[418 + num11] + app.scr_hensu[554 + num11] + app.scr_hensu[730 + num11]);
										if (app.scr_hensu[410 + num11] < num14)
										{
											short num15 = gameSystem.item_heal_mp_add_tbl[num8 - 9];
											app.scr_hensu[410 + num11] += num15;
											if (app.scr_hensu[410 + num11] > num14)
											{
												app.scr_hensu[410 + num11] = num14;
											}
											app.cptDrw |= 2;
											this.snd_req_sub(app, 0xa, 1);
											num7 = 1;
										}
										else
										{
											num4 = 0;
											shared_data.dialogFlg = 2;
											if (gameSystem.japan)
											{
												this.dialog(app, "すでに最大値なので使用できません！");
											}
											else
											{
												this.dialog(app, "Already at max!");
											}
										}
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "使用できません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
								}
								else if (num8 <= 19)
								{
									num6 = 1;
									if (app.scr_hensu[394 + num11] > 0)
									{
										num4 = 2;
										short num16 = (short)(app.scr_hensu[402 + num11] + app.scr_hensu[546 + num11] + app.scr_hensu[722 + num11]);
										if (app.scr_hensu[394 + num11] < num16)
										{
											short num17 = gameSystem.item_heal_hmp_add_tbl[0][num8 - 14];
											app.scr_hensu[394 + num11] += num17;
											if (app.scr_hensu[394 + num11] > num16)
											{
												app.scr_hensu[394 + num11] = num16;
											}
											app.gchr_hp[app.plyIdx] = app.scr_hensu[394 + num11];
										}
										else
										{
											num4--;
										}
										num16 = (short)(app.scr_hensu[418 + num11] + app.scr_hensu[554 + num11] + app.scr_hensu[730 + num11]);
										if (app.scr_hensu[410 + num11] < num16)
										{
											short num18 = gameSystem.item_heal_hmp_add_tbl[1][num8 - 14];
											app.scr_hensu[410 + num11] += num18;
											if (app.scr_hensu[410 + num11] > num16)
											{
												app.scr_hensu[410 + num11] = num16;
											}
										}
										else
										{
											num4--;
										}
										if (num4 != 0)
										{
											num4 = 1;
											app.cptDrw |= 2;
											this.snd_req_sub(app, 0xa, 1);
											num7 = 1;
										}
										else
										{
											shared_data.dialogFlg = 2;
											if (gameSystem.japan)
											{
												this.dialog(app, "すでに最大値なので使用できません！");
											}
											else
											{
												this.dialog(app, "Already at max!");
											}
										}
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "使用できません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
								}
								else if (num8 == 21)
								{
									num6 = 1;
									if ((app.scr_hensu[864 + num11] & 512) != 0)
									{
										app.scr_hensu[864 + num11] &= -513;
										app.cptDrw |= 2;
										this.snd_req_sub(app, 0xd, 1);
										num7 = 1;
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "使用できません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
								}
								else if (num8 == 22)
								{
									num6 = 1;
									if ((app.scr_hensu[864 + num11] & 1024) != 0)
									{
										app.scr_hensu[864 + num11] &= -1025;
										app.cptDrw |= 2;
										this.snd_req_sub(app, 0xd, 1);
										num7 = 1;
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "使用できません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
								}
								else if (num8 == 20)
								{
									if ((app.scr_hensu[864 + num11] & 15872) != 0)
									{
										app.scr_hensu[864 + num11] &= -15873;
										app.cptDrw |= 2;
										this.snd_req_sub(app, 0xd, 1);
										num7 = 1;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "状態異常が回復しました");
										}
										else
										{
											this.dialog(app, "Abnormal status cured!");
										}
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "使用できません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
								}
								else if (num8 >= 58 && num8 <= 60)
								{
									if (app.scr_hensu[394 + num11] > 0)
									{
										if (app.scr_hensu[800 + num11] < 900)
										{
											short num19 = gameSystem.item_skill_gage_add_tbl[num8 - 58];
											app.scr_hensu[800 + num11] += num19;
											if (app.scr_hensu[800 + num11] > 900)
											{
												app.scr_hensu[800 + num11] = 900;
											}
											app.cptDrw |= 2;
											this.snd_req_sub(app, 0xd, 1);
											num7 = 1;
										}
										else
										{
											num4 = 0;
											shared_data.dialogFlg = 2;
											if (gameSystem.japan)
											{
												this.dialog(app, "すでに最大値なので使用できません！");
											}
											else
											{
												this.dialog(app, "Already at max!");
											}
										}
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "使用できません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
								}
								else if (num8 == 24)
								{
									app.scr_hensu[1095] = 0;
									app.scr_hensu[1094] = (short)(140 + srnd(app) % 9);
									app.scr_hensu[1094] *= 4;
									this.snd_req_sub(app, 0xd, 1);
									num7 = 1;
									app.scr_hensu[3] = 25;
									app.scr_hensu[0] = 1;
									app.map_rewrite_flg = 1;
									shared_data.mnuFlg = 0;
									app.scr_hensu[7] = 0;
									app.sftKeyChg = 0;
									app.sftKeyChg2 = 0;
									shared_data.not_flip_cnt = 2;
									this.kill_menu_ret_all(app);
									this.menu_bup_img_delete(app);
									shared_data.key_spr_not_draw = 0;
								}
								else if (num8 >= 17 && num8 < 24)
								{
									if (app.scr_hensu[394 + num11] > 0)
									{
										short num20 = (short)(srnd(app) % 3 + 1);
										if (num8 == 17)
										{
											num20 = (short)(srnd(app) % 5 + 10);
										}
										else if (num8 == 18)
										{
											num20 = (short)(srnd(app) % 4 + 5);
										}
										else if (num8 == 23)
										{
											num20 = 2;
										}
										short num21 = 9999;
										if (num8 == 17)
										{
											num21 = 9999;
										}
										else if (num8 == 18)
										{
											num21 = 9999;
										}
										if (num8 == 23)
										{
											// Code 23 tries stats 2 to 5 one at a time. Each one
											// under 9999 gets +2 and counts in num5, and the item
											// is refused only if none of them changed.
											for (int i = 0; i < 4; i++)
											{
												short num10 = (short)this.get_stat(app, num11, 2 + i, 0);
												if (num10 < num21)
												{
													this.stat_add_set(app, num11, 2 + i, num20, 1);
													num5++;
												}
											}
											shared_data.dialogFlg = 2;
											if (num5 == 0)
											{
												num4 = 0;
												if (gameSystem.japan)
												{
													this.dialog(app, "すでに最大値なので使用できません！");
												}
												else
												{
													this.dialog(app, "Already at max!");
												}
											}
											else
											{
												this.snd_req_sub(app, 0xd, 1);
												num7 = 1;
												app.cptDrw |= 2;
												string text;
												if (gameSystem.japan)
												{
													text = string.Format("STR,VIT,MND,SPDが{0}増加しました", num20);
												}
												else
												{
													text = string.Format("STR, VIT, MND, & SPD increased by {0}!", num20);
												}
												this.dialog(app, text);
											}
										}
										else
										{
											// Other codes map num8 - 17 to stat 0 to 5; the same
											// index picks the stat name in both message tables.
											short num10 = (short)this.get_stat(app, num11, 0 + num8 - 17, 0);
											if (num10 < num21)
											{
												string[] array = new string[]
												{
													"最大HP",
													"最大EP",
													"STR",
													"VIT",
													"MND",
													"SPD"
												};
												string[] array2 = new string[]
												{
													"Max HP",
													"Max EP",
													"STR",
													"VIT",
													"MND",
													"SPD"
												};
												this.stat_add_set(app, num11, num8 - 17, num20, 1);
												app.cptDrw |= 2;
												this.snd_req_sub(app, 0xd, 1);
												num7 = 1;
												shared_data.dialogFlg = 2;
												string text;
												if (gameSystem.japan)
												{
													text = string.Format("{0}が{1}増加しました", array[num8 - 17], num20);
												}
												else
												{
													text = string.Format("{0} increased by {1}!", array2[num8 - 17], num20);
												}
												this.dialog(app, text);
											}
											else
											{
												num4 = 0;
												shared_data.dialogFlg = 2;
												if (gameSystem.japan)
												{
													this.dialog(app, "すでに最大値なので使用できません！");
												}
												else
												{
													this.dialog(app, "Already at max!");
												}
											}
										}
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "使用できません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
								}
								else if (num8 == 26)
								{
									app.scr_hensu[3] = 21;
									app.scr_hensu[0] = 1;
									app.map_rewrite_flg = 1;
									shared_data.mnuFlg = 0;
									app.scr_hensu[7] = 0;
									app.sftKeyChg = 0;
									app.sftKeyChg2 = 0;
									shared_data.not_flip_cnt = 2;
									if (gameSystem.map_escape_tbl[(int)app.scr_hensu[260]][0] < 0)
									{
										if (app.scr_hensu[264] == 0)
										{
											app.scr_hensu[264] = 2;
										}
										num4 = 0;
									}
									app.item_use_mode = 0;
									if (app.scr_hensu[264] == 0)
									{
										app.ply_atr_now_eve = -1;
										app.bk_talk_id = -1;
									}
									else
									{
										num4 = 0;
									}
									this.kill_menu_ret_all(app);
									this.menu_bup_img_delete(app);
									shared_data.key_spr_not_draw = 0;
								}
								else if (num8 == 27 || num8 == 28)
								{
									if (app.scr_hensu[393] < app.scr_hensu[762])
									{
										short num20 = 18;
										if (num8 == 28)
										{
											num20 = 100;
										}
										app.scr_hensu[393] += num20;
										if (app.scr_hensu[393] > app.scr_hensu[762])
										{
											app.scr_hensu[393] = app.scr_hensu[762];
										}
										app.cptDrw |= 2;
										this.snd_req_sub(app, 0xd, 1);
										num7 = 1;
										shared_data.dialogFlg = 2;
										string text;
										if (gameSystem.japan)
										{
											text = string.Format("TPが{0}回復しました", num20);
										}
										else
										{
											text = string.Format("{0} EP restored!", num20);
										}
										this.dialog(app, text);
									}
									else
									{
										num4 = 0;
										shared_data.dialogFlg = 2;
										if (gameSystem.japan)
										{
											this.dialog(app, "すでに最大値なので使用できません！");
										}
										else
										{
											this.dialog(app, "Already at max!");
										}
									}
								}
								else if (num8 == 29)
								{
									int num22 = 0;
									int num23 = this.map_item_max_get(app, (int)app.scr_hensu[260]);
									if (num23 == 0)
									{
										app.scr_hensu[1093] = 10;
									}
									else
									{
										int num24 = tbx_bit_data_get(app, (int)app.scr_hensu[299]);
										for (int i = 0; i < 20; i++)
										{
											if ((int)app.tbox_map_idx_tbl[i] == (int)app.scr_hensu[260])
											{
												if ((num24 & 1 << (i & 31)) != 0)
												{
													num22++;
												}
											}
										}
										if (num23 - num22 > 0)
										{
											app.code_put_work[0] = num23 - num22;
											app.scr_hensu[1093] = 18;
										}
										else
										{
											app.scr_hensu[1093] = 8;
										}
									}
									shared_data.dialogFlg = 2;
									byte b3 = 0;
									if (app.scr_hensu[1093] == 28)
									{
										num4 = 0;
										if (gameSystem.japan)
										{
											this.dialog(app, "ここでは使えません！");
										}
										else
										{
											this.dialog(app, "Cannot use!");
										}
									}
									else
									{
										if (app.scr_hensu[1093] == 8)
										{
											b3 = 3;
										}
										else if (app.scr_hensu[1093] == 18)
										{
											b3 = 4;
										}
										if (b3 == 0)
										{
											if (gameSystem.japan)
											{
												this.dialog(app, "ここには､宝箱はありません･･");
											}
											else
											{
												this.dialog(app, "There are no treasure chests in the area...");
											}
										}
										else if (b3 == 3)
										{
											if (gameSystem.japan)
											{
												this.dialog(app, "ここの宝箱は全て収集済みです！");
											}
											else
											{
												this.dialog(app, "All treasure chests in the area have been opened!");
											}
										}
										else if (b3 == 4)
										{
											if (gameSystem.japan)
											{
												app.diaSubStr = string.Format("{0}個あります！", app.code_put_work[0]);
												this.dialog(app, "ここには､開けていない宝箱が");
											}
											else
											{
												app.diaSubStr = string.Format("{0} unopened treasure chests in the area!", app.code_put_work[0]);
												this.dialog(app, "There are ");
											}
										}
									}
								}
							}
							else
							{
								num4 = 0;
								if (gameSystem.japan)
								{
									this.dialog(app, "使えません");
								}
								else
								{
									this.dialog(app, "Cannot use!");
								}
							}
						}
						else if (app.selUse != 0)
						{
							num4 = 0;
						}
						// Any path that did not play a success sound plays sound 4.
						if (num7 == 0)
						{
							this.snd_req_sub(app, 4, 1);
						}
						// Removal through item_chk and item_reset runs only when bit 32 is clear
						// or bit 64 is set; otherwise the discard message appears and the stack
						// stays as it is. If the use_item_num stack is then empty and the effect
						// targeted a character, the wait counter starts at 8 to end target mode.
						if (num4 != 0 || num5 > 0)
						{
							if ((b & 32) == 0 || (b & 64) != 0)
							{
								this.item_chk(app, app.have_item_list[app.itemIdx], 0);
								this.item_reset(app, 3, 7, 1);
								if (this.get_have_item_num(app, app.use_item_num, 0) == 0 && num6 != 0)
								{
									app.use_item_wait_cnt = 8;
								}
							}
							else if (gameSystem.japan)
							{
								this.dialog(app, "捨てられません");
							}
							else
							{
								this.dialog(app, "Cannot discard!");
							}
						}
					}
					else
					{
						this.snd_req_sub(app, 4, 1);
						app.use_item_num = -1;
						app.use_item_chr = -1;
						app.item_use_mode = 0;
						shared_data.mnuFlg &= ~128u;
						this.efe_all_reset(0, 0);
					}
					if (num3 == 0)
					{
						app.cptDrw |= 2;
					}
				}
				else
				{
					// When no key was pressed this call, sel_ctrl moves the slot cursor and its
					// result becomes selUse.
					app.selUse = this.sel_ctrl(app);
				}
			}
		}
		else if ((shared_data.mnuFlg & 0x2000u) != 0u)
		{
			if (app.use_item_wait_cnt != 0)
			{
				if (app.use_item_wait_cnt > 3)
				{
					app.use_item_wait_cnt--;
				}
				if (app.use_item_wait_cnt <= 3 && (shared_data.joyTrg & 9472L) != 0L)
				{
					if ((shared_data.joyTrg & 256L) != 0L)
					{
						this.snd_req_sub(app, 3, 1);
					}
					else
					{
						this.snd_req_sub(app, 4, 1);
					}
					app.use_item_wait_cnt = 0;
					app.use_item_chr = -1;
					app.use_item_num = -1;
					app.item_use_mode = 0;
					shared_data.mnuFlg &= ~0x2000u;
					this.efe_all_reset(0, 0);
					app.show_chr_sel = 1;
				}
			}
			else
			{
				num = 0;
				if ((shared_data.joyTrg & 1280L) == 0L && (shared_data.joyTrg & 258048L) != 0L)
				{
					int num2 = this.get_sc_key_idx(shared_data.joyTrg & 258048L);
					if (app.selUse != num2)
					{
						app.selUse = num2;
						// Only item_use_mode 5 rebuilds the cursor and, with touch_mode 0, waits
						// for a second press; any other mode applies on the first touch.
						if (app.item_use_mode == 5)
						{
							this.sel_ctrl_sub_init(app, 1, app.selUse, (int)app.player_max, 1, 1);
							if (gameSystem.touch_mode == 0)
							{
								this.snd_req_sub(app, 3, 1);
							}
							else
							{
								num = 1;
							}
						}
						else
						{
							num = 1;
						}
					}
					else
					{
						num = 1;
					}
				}
				if ((shared_data.joyTrg & 1280L) != 0L || num != 0)
				{
					if ((shared_data.joyTrg & 1024L) != 0L || num != 0)
					{
						int num25 = 0;
						shared_data.joy_wait = 2L;
						int num26 = (int)app.have_item_list[app.itemIdx];
						byte b4 = gameSystem.skill_data_tbl[num26][2];
						byte b5 = gameSystem.skill_data_tbl[num26][8];
						byte b6 = gameSystem.skill_data_tbl[num26][9];
						// num25 is the cost from ace_shouhi_sp_get for the caster's battle
						// position. num27 is the base heal from heel_hp_damage_get, fed with the
						// sum of the caster's entries at 498, 586 and 952.
						num25 = this.ace_shouhi_sp_get(app, this.btl_narabi_idx_get(app, (int)app.use_item_chr), (int)gameSystem.skill_data_tbl[num26][0], num26);
						int num27 = this.heel_hp_damage_get(app, (int)(app.scr_hensu[498 + (int)app.use_item_chr] + app.scr_hensu[586 + (int)app.use_item_chr] + app.scr_hensu[952 + (int)app.use_item_chr]), num26);
						int num28;
						int num29;
						// Skills with b4 9 or code 66 cover the selected slot, or all player_max
						// slots when skill byte 3 is nonzero. Any other skill runs the loop once,
						// on slot 0.
						if (b4 == 9 || b5 == 66 || b6 == 66)
						{
							if (gameSystem.skill_data_tbl[num26][3] == 0)
							{
								num28 = app.selUse;
								num29 = num28 + 1;
							}
							else
							{
								num28 = 0;
								num29 = (int)app.player_max;
							}
						}
						else
						{
							num28 = 0;
							num29 = 1;
						}
						int num30 = 0;
						int num31 = 0;
						for (int i = num28; i < num29; i++)
						{
							num31 = (int)app.scr_hensu[269 + i];
							// Code 66 clears bit 1024 if it is set, otherwise bit 512, so it
							// removes one bit per target per cast. Code 65 clears the whole 15872
							// group.
							if (b5 == 66 || b6 == 66)
							{
								if ((app.scr_hensu[864 + num31] & 1024) != 0)
								{
									app.scr_hensu[864 + num31] &= -1025;
									num30++;
								}
								else if ((app.scr_hensu[864 + num31] & 512) != 0)
								{
									app.scr_hensu[864 + num31] &= -513;
									num30++;
								}
							}
							else if (b5 == 65 || b6 == 65)
							{
								if ((app.scr_hensu[864 + num31] & 15872) != 0)
								{
									app.scr_hensu[864 + num31] &= -15873;
									num30++;
								}
							}
							else if (b5 == 133)
							{
								if ((app.scr_hensu[864 + num31] & 32768) == 0)
								{
									app.scr_hensu[864 + num31] |= -32768;
									app.scr_hensu[824 + num31] = 150;
									num30++;
								}
								else if (this.fly_down_chk(app, this.btl_narabi_idx_get(app, num31)) != 0)
								{
									app.scr_hensu[864 + num31] &= 32767;
									app.scr_hensu[824 + num31] = 0;
									num30++;
								}
							}
							else if (b5 == 117 || b6 == 117)
							{
								app.scr_hensu[3] = 23;
								app.scr_hensu[0] = 1;
								app.map_rewrite_flg = 1;
								shared_data.mnuFlg = 0;
								app.scr_hensu[7] = 0;
								app.sftKeyChg = 0;
								app.sftKeyChg2 = 0;
								shared_data.not_flip_cnt = 2;
								app.item_use_mode = 0;
								if (gameSystem.map_escape_tbl[(int)app.scr_hensu[260]][0] < 0)
								{
									if (app.scr_hensu[264] == 0)
									{
										app.scr_hensu[264] = 2;
									}
								}
								else if (app.scr_hensu[264] == 0)
								{
									app.scr_hensu[410 + app.scr_hensu[269 + app.show_chr]] -= (short)num25;
									this.Update_Counter(app, 1101, 1);
									app.ply_atr_now_eve = -1;
									app.bk_talk_id = -1;
								}
								this.kill_menu_ret_all(app);
								this.menu_bup_img_delete(app);
								shared_data.key_spr_not_draw = 0;
								this.snd_req_sub(app, 4, 1);
								return;
							}
							// The heal cap is the sum of entries 402, 546 and 722, limited to
							// 9999. When skill byte 8 is 59, the heal is that percentage of the
							// cap: a cap of 800 with byte 7 at 25 heals 200.
							if (b4 == 9 && num27 > 0 && app.scr_hensu[394 + num31] > 0)
							{
								int num33 = (short)(app.scr_hensu[402 + num31] + app.scr_hensu[546 + num31] + app.scr_hensu[722 + num31]);
								if (num33 > 9999)
								{
									num33 = 9999;
								}
								if ((int)gameSystem.skill_data_tbl[num26][8] == 59)
								{
									num27 = num33 * (int)gameSystem.skill_data_tbl[num26][7] / 100;
								}
								if (app.scr_hensu[394 + num31] < (short)num33)
								{
									app.scr_hensu[394 + num31] += (short)num27;
									if (app.scr_hensu[394 + num31] > (short)num33)
									{
										app.scr_hensu[394 + num31] = (short)num33;
									}
									num30++;
								}
							}
						}
						app.cptDrw |= 2;
						// num30 counts targets that changed. At zero nothing is charged: codes
						// 133, 65 and 66 show the cannot-use message, and other skills show the
						// at-max message.
						if (num30 == 0)
						{
							shared_data.dialogFlg = 2;
							if (b5 == 133 || b5 == 65 || b5 == 66)
							{
								if (gameSystem.japan)
								{
									this.dialog(app, "使用できません！");
								}
								else
								{
									this.dialog(app, "Cannot use!");
								}
							}
							else if (gameSystem.japan)
							{
								this.dialog(app, "すでに最大値なので使用できません！");
							}
							else
							{
								this.dialog(app, "Already at max!");
							}
							this.snd_req_sub(app, 4, 1);
						}
						else
						{
							// On success the cost is taken from the character in the shown slot
							// (show_chr). The wait counter starts at 8 when what remains cannot
							// pay for another cast, e.g. 5 left against a cost of 6.
							this.snd_req_sub(app, 0xa, 1);
							this.Update_Counter(app, 1101, 1);
							app.use_item_wait_cnt = 0;
							app.scr_hensu[410 + app.scr_hensu[269 + app.show_chr]] -= (short)num25;
							if (app.scr_hensu[410 + app.scr_hensu[269 + app.show_chr]] < num25)
							{
								app.use_item_wait_cnt = 8;
							}
						}
					}
					// The back key (256) leaves target mode. A confirm by the select key or by touch (num
					// set) casts and stays in the mode for more casts.
					if ((shared_data.joyTrg & 256L) != 0L)
					{
						this.snd_req_sub(app, 3, 1);
						shared_data.mnuFlg &= ~0x2000u;
						app.show_chr_sel = 1;
						app.item_use_mode = 0;
						this.efe_all_reset(0, 0);
					}
					app.cptDrw |= 2;
				}
				else
				{
					app.selUse = this.sel_ctrl(app);
				}
			}
		}
		else if ((shared_data.mnuFlg & 16u) != 0u)
		{
			app.cptDrw |= 2;
			if (gameSystem.disable_key_flg_old == 0 && gameSystem.disable_key_flg == 0 && ((shared_data.joyTrg & 256L) != 0L || (app.scut_save_flg != 0 && gameSystem.save_st_select_key != 0)))
			{
				this.snd_req_sub(app, 3, 1);
				// Bit 64 marks a nested layer, and clearing it is the whole step back; in phase 22
				// battle_flg is also raised.
				if ((shared_data.mnuFlg & 64u) != 0u)
				{
					shared_data.mnuFlg &= ~64u;
					if (shared_data.gamPha == 22)
					{
						app.battle_flg = true;
					}
				}
				else
				{
					if (shared_data.gamPha == 10)
					{
						app.cptDrw |= 8;
					}
					// menu_exec(app, 2) runs the submenu's back handling, and this method leaves
					// the submenu only when delegate_idx is 0 afterwards.
					this.menu_exec(app, 2);
					if (gameSystem.delegate_idx == 0)
					{
						// Phase 22 goes straight back to the selection built from selBtlBk with 3
						// entries, matching the btl_jump path of the close timer.
						if (shared_data.gamPha == 22)
						{
							shared_data.mnuFlg = 0;
							app.map_rewrite_flg = 1;
							app.scr_hensu[7] = 0;
							shared_data.joyTrg &= -257L;
							shared_data.not_flip_cnt = 2;
							app.btl_jump = 0;
							app.sftKeyChg = 0;
							app.sftKeyChg2 = 6;
							this.sel_ctrl_init(app, 1, app.selBtlBk, 3);
							app.ply_stat_draw_flg = 1;
							app.sync_time = 0x50;
							app.ply_stat_draw_flg = 2;
							this.menu_bup_sub_img_del(app);
						}
						else if (app.kakin_jump_flg != 0 || app.review_flg != 0)
						{
							app.sftKeyChg = 3;
							app.sftKeyChg2 = 0;
							if (app.kakin_jump_flg == 3)
							{
								app.sftKeyChg = 0;
							}
							app.review_flg = 0;
							app.kakin_jump_flg = 0;
							app.map_rewrite_flg = 1;
							shared_data.mnuFlg = 0;
							app.cptDrw &= -33;
							app.scr_hensu[7] = 0;
							shared_data.joyTrg &= -257L;
							app.selSys = app.selEqu;
							app.selGrp = app.selUse;
							app.selAsk = (byte)app.selSubMnu;
							if (shared_data.crack_flg == 0)
							{
								this.sel_ctrl_init(app, 0, app.selGrp, 4);
							}
							else
							{
								this.sel_ctrl_init(app, 0, app.selGrp, 3);
							}
						}
						else if (app.scut_save_flg != 0)
						{
							app.scut_save_flg = 0;
							app.menu_act_time = 5;
						}
						else
						{
							shared_data.mnuFlg &= ~16u;
							app.map_rewrite_flg = 1;
							app.sftKeyChg2 = 0;
						}
					}
				}
			}
			else
			{
				this.menu_exec(app, 0);
			}
		}
		else if ((shared_data.joyTrg & 256L) != 0L)
		{
			this.snd_req_sub(app, 3, 1);
			if (app.show_chr_sel != 0)
			{
				app.show_chr_sel = 0;
				this.sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
				app.sftKeyChg2 = 0;
			}
			else
			{
				app.menu_act_time = 5;
			}
		}
		else if ((shared_data.joyTrg & 256L) != 0L || ((shared_data.joyTrg & 268431360L) != 0L && app.menu_act_time == 0))
		{
			int num35 = 0;
			if (app.show_chr_sel == 0 && (shared_data.joyTrg & 256L) == 0L)
			{
				int num2 = this.get_sc_key_idx(shared_data.joyTrg & 4190208L);
				// With touch_mode 0, pressing a new entry only moves the cursor and sets num.
				// Pressing the current entry, or any entry in touch mode, leaves num at 0 and
				// opens that entry below.
				if (app.selMnu != num2)
				{
					app.selMnu = num2;
					this.sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
					if (gameSystem.touch_mode == 0)
					{
						num = 1;
						this.snd_req_sub(app, 3, 1);
					}
				}
			}
			else if (app.show_chr_sel != 0 && (shared_data.joyTrg & 256L) == 0L)
			{
				if ((shared_data.joyTrg & 258048L) != 0L)
				{
					int num2 = this.get_sc_key_idx(shared_data.joyTrg & 258048L);
					if ((int)app.show_chr != num2)
					{
						app.show_chr = (sbyte)num2;
						if (gameSystem.touch_mode == 0)
						{
							this.snd_req_sub(app, 3, 1);
							num = 1;
						}
					}
				}
				else if ((shared_data.joyTrg & 268173312L) != 0L)
				{
					int num36 = this.get_sc_key_idx(shared_data.joyTrg & 268173312L) - 6;
					if (app.selMnu != num36)
					{
						app.selMnu = num36;
						this.sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
						app.show_chr_sel = 0;
						if (gameSystem.touch_mode == 0)
						{
							num = 1;
							this.snd_req_sub(app, 3, 1);
						}
					}
					else
					{
						// In character selection, touching the menu already chosen sets num, so
						// that menu does not open.
						num = 1;
					}
				}
			}
			if (num == 0)
			{
				// The table is indexed by selMnu; entries 3 and 4 both call menu_memo_init.
				gameSystem.Delegate[] array5 = new gameSystem.Delegate[]
				{
					new gameSystem.Delegate(this.menu_item_init),
					new gameSystem.Delegate(this.menu_skill_init),
					new gameSystem.Delegate(this.menu_tactics_init),
					new gameSystem.Delegate(this.menu_memo_init),
					new gameSystem.Delegate(this.menu_memo_init),
					new gameSystem.Delegate(this.menu_stat_init),
					new gameSystem.Delegate(this.menu_soubi_init),
					new gameSystem.Delegate(this.menu_narabi_init),
					new gameSystem.Delegate(this.menu_help_init),
					new gameSystem.Delegate(this.menu_sys_init)
				};
				if (app.show_chr_sel == 0 && app.menu_act_time == 0)
				{
					// Opening resets every submenu cursor and item-use field before the init
					// delegate runs, so no selection carries over from the previous submenu.
					if (num35 == 0)
					{
						this.snd_req_sub(app, 4, 1);
						app.cptDrw &= -9;
						shared_data.mnuFlg |= 16u;
						app.itemIdxSta = 0;
						app.itemIdx = 0;
						app.show_stat_sel = 0;
						app.show_chr = 0;
						app.selGrp = 0;
						app.selSys = 0;
						app.selCurPos = -1;
						app.selCurSubPos = -1;
						app.item_use_mode = 0;
						app.use_item_num = -1;
						app.use_item_chr = -1;
						app.selEqu = 0;
						app.selUse = 0;
						app.selSubMnu = 0;
						app.sftKeyChg2 = 0;
						if (shared_data.gamPha == 10)
						{
							app.cptDrw |= 2;
						}
						if (app.selMnu >= 0 && app.selMnu < 10)
						{
							array5[app.selMnu](app);
						}
						else if ((shared_data.joyTrg & 256L) != 0L)
						{
							if (app.selAsk == 0)
							{
								app.scr_hensu[6] = 1;
							}
							else
							{
								this.snd_req_sub(app, 4, 1);
								shared_data.mnuFlg &= ~64u;
								if (shared_data.gamPha == 22)
								{
									app.battle_flg = true;
								}
							}
						}
						else if ((app.joyCnt & 9L) != 0L)
						{
							this.snd_req_sub(app, 3, 1);
							// selAsk alternates between 0 and 1: (1 + 1) & 1 gives 0.
							app.selAsk = (byte)(((int)app.selAsk + 1 & 1));
						}
					}
				}
				else if (app.show_chr_sel != 0)
				{
					this.snd_req_sub(app, 4, 1);
					shared_data.mnuFlg |= 16u;
					array5[app.selMnu](app);
				}
			}
		}
		else if (app.show_chr_sel == 0 && app.menu_act_time == 0)
		{
			// With no key this call, sel_ctrl moves the top-menu cursor.
			app.selMnu = this.sel_ctrl(app);
		}
		else if (app.show_chr_sel != 0 && (app.joyCnt & 192L) != 0L)
		{
			// In character selection, show_chr moves only while joyCnt has bit 64 or 128 held.
			app.show_chr = (sbyte)this.sel_ctrl(app);
		}
		// Phase 10 with mnuFlg exactly 32 also sets cptDrw bit 1.
		if (shared_data.gamPha == 10 && shared_data.mnuFlg == 32u)
		{
			app.cptDrw |= 1;
		}
		// Every mnuFlg bit is OR-ed into cptDrw, so each active menu flag also sets the matching
		// redraw bit.
		app.cptDrw |= (int)shared_data.mnuFlg;
	}
}
