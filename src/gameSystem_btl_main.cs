using UnityEngine;

// btl_main: one frame of a battle. paint_sub (gamPha 34) calls it before the battle is drawn;
// btl_char_disp then draws the fighters and runs the hits of phase 4 and the drain of phase
// KEY_DIR_21, dam_draw moves the damage numbers onto the shown HP. The phases:
//   0           start: the opening message has gone, the first actor is taken
//   1           turn start of the queue head (btl_act_que_tbl[0]): status counters, event
//               triggers, then the command ring for a party member or the decision of the auto
//               brain and the enemy brain
//   2           command input (the ring that btl_cock_draw shows, the skill and item menus)
//   3           escape (btl_escape_set)
//   4           the action plays (btl_char_disp, btl_efe_draw, skill_effect_draw_end)
//   KEY_DIR_20  the hits are over: wait for numbers and effects, take the shown HP, deaths
//   5           turn end: victory, defeat, event triggers, then the queue moves on
//   6, 7        target choice among allies (6) or enemies (7)
//   16          the party fled
//   19          the result screen: experience, level ups, learned skills, items
public partial class gameSystem
{
	/// <summary>
	/// Runs one frame of the battle. The battle ends by setting gamPha: 37 goes back to the map
	/// (after a victory or an escape), 38 is the game over screen with its retry choices (q_select),
	/// 55 runs a battle event and comes back to this phase.
	/// </summary>
	private void btl_main(GameLib app)
	{
		// The opening camera move runs first; nothing is decided while it plays.
		if (app.btl_start_mov) {
			btl_main_start_mov(app);
			return;
		}
		// Auto battle is left with the first soft key (its Return label, or the back key); it takes
		// effect at the next party turn, and this turn's moves keep the auto pace
		// (btl_auto_flg_chg_chk_flg). battle_auto_trg keeps one press from switching twice.
		if (app.btl_auto_flg && battle_auto_trg == 0 && (shared_data.joyTrg & _KEY_DIR_SOFT1) != 0) {
			snd_req_sub(app, KEY_DIR_3, 1);
			app.btl_auto_flg = false;
			app.btl_auto_flg_chg_chk_flg = true;
			app.sftKeyChg = 0;
			battle_auto_trg = 10;
		}
		// A fallen enemy fades out while btldeathTime (set by btl_death_set) runs; btl_char_disp
		// hides it at 0. Auto battle runs it twice as fast.
		if (app.btldeathTime > 0) {
			app.btldeathTime--;
			if (app.btl_auto_flg && app.btldeathTime > 0) {
				app.btldeathTime--;
			}
		}
		// A skill or item list opened from the command ring.
		if ((shared_data.mnuFlg & 16) != 0) {
			btl_main_menu(app);
			if ((shared_data.mnuFlg & 16) != 0) {
				return;
			}
		}
		if (app.btl_pha == 0) {
			btl_main_pha_start(app);
		} else if (app.btl_pha == 1) {
			btl_main_pha_turn(app);
		} else if (app.btl_pha == 2) {
			btl_main_pha_command(app);
		} else if (app.btl_pha == 3) {
			// The first call decides the escape, later calls count down; the countdown ends in
			// phase 16 (fled) or 5 (cut off).
			btl_escape_set(app);
		} else if (app.btl_pha == 4) {
			btl_main_pha_action(app);
		} else if (app.btl_pha == 5) {
			btl_main_pha_turn_end(app);
		} else if (app.btl_pha == 6 || app.btl_pha == 7) {
			btl_main_pha_target(app);
		} else if (app.btl_pha == 16) {
			btl_main_pha_escaped(app);
		} else if (app.btl_pha == 19) {
			btl_main_pha_result(app);
		} else if (app.btl_pha == KEY_DIR_20) {
			btl_main_pha_damage_end(app);
		}
	}

	//============================================================
	// 開幕
	//============================================================

	/// <summary>
	/// The opening: gamPha 77 queued the camera moves. They run in btl_chr_trans_req_chk, which
	/// keeps chr_move_flg raised while any is left. After them btl_start_mov_wait frames pass
	/// (the voice that btl_voi_data_set picked), then the battle starts.
	/// </summary>
	private void btl_main_start_mov(GameLib app)
	{
		if (app.chr_move_flg) {
			return;
		}
		if (app.btl_start_mov_wait > 0) {
			app.btl_start_mov_wait--;
			return;
		}
		app.btl_start_mov = false;
		app.ply_stat_draw_flg = 1;
	}

	/// <summary>
	/// Phase 0. The preemptive or ambush message holds btl_main back by itself (paint_sub skips it
	/// while btl_moji_flg bits 4 and 8 are up). A few frames pass before the first turn, and the
	/// queue places a battle script asked for are applied.
	/// </summary>
	private void btl_main_pha_start(GameLib app)
	{
		if (app.command_ini_wait_time > 0) {
			app.command_ini_wait_time--;
			return;
		}
		btl_que_chr_pos_ini_chk(app);
		btl_que_chr_pos_ini_init(app);
		act_tbl_copy(app);
		app.btl_turn_cnt = 0;
		app.btl_pha = 1;
	}

	//============================================================
	// ターン開始
	//============================================================

	/// <summary>
	/// Phase 1: the queue head's turn begins. A script condition on the turn start may run an
	/// event first. Its per-turn state is cleared (btl_data_ini), a guard from its last turn ends,
	/// its status counters run. A sleeping fighter loses the turn; a party member gets the
	/// command ring unless auto battle or confusion decides for it; an enemy decides at once.
	/// </summary>
	private void btl_main_pha_turn(GameLib app)
	{
		int act = shared_data.btl_act_que_tbl[0];
		if (act < 0 || act >= app.btl_chr_max || app.btl_chr_hp[act] <= 0) {
			// A fighter that fell outside the damage step leaves the queue here.
			if (act >= 0 && act < app.btl_chr_max && btl_main_que_live_chk(app, act)) {
				btl_death_set(app, act, 0);
			}
			app.btl_pha = 5;
			return;
		}
		// A script condition on the turn start runs its event first; the turn begins when the
		// battle comes back to this phase.
		if (btl_wait_jyoken_chk(app, 0) != 0) {
			btl_main_eve_start(app);
			return;
		}
		btl_data_ini(app);
		btl_target_reset(app);
		app.btl_com_dat = 0;
		app.btl_effect = 0;
		app.btl_turn_cnt++;
		app.btl_chr_flg[act] &= ~1;
		btl_main_stat_count(app, act);

		// A chest never acts.
		if (act >= shared_data.btl_ply_max && (app.monster_dat_tbl[act - shared_data.btl_ply_max][KEY_DIR_5] & SYS_KEY_BUTTON_ON) != 0) {
			app.btl_pha = 5;
			return;
		}
		// Sleep (status 11 with the sleep flag) passes the turn.
		if ((app.btl_chr_flg[act] & (1 << 18)) != 0 && (app.btl_chr_stat[act] & (1 << 11)) != 0) {
			if (act < shared_data.btl_ply_max) {
				btl_msg_log_set(app, get_chr_name(app, app.scr_hensu[269 + act]), japan ? "は眠っている" : " is asleep.", KEY_DIR_18);
			} else {
				btl_msg_log_set(app, emy_name_get(app, act), japan ? "は眠っている" : " is asleep.", KEY_DIR_18);
			}
			app.btl_pha = 5;
			return;
		}

		if (act < shared_data.btl_ply_max) {
			// A battle script that names the members who choose (SC) leaves the others to the
			// auto brain.
			if (app.btl_auto_flg || (app.btl_chr_stat[act] & 0x2000) != 0 || (app.btl_chr_flg[act] & (1 << 18)) != 0 ||
				(app.btl_menu_sel_chr != 0 && (app.btl_menu_sel_chr & (1 << act)) == 0)) {
				btl_main_auto_decide(app, act);
			} else {
				// The command ring: btl_cock_draw shows it in phase 2 for a party member without
				// btl_chr_flg bit 4.
				app.btl_menu_flg = true;
				app.btl_com_roll = 0;
				app.btl_com_roll_time = 0;
				if (app.btl_act_ring_ico != 0) {
					// The command a battle script leaves open gets the cursor and its page.
					int sel = btl_cmd_sel_get(app);
					btl_cmd_sel_set(app, sel);
					app.btl_com_roll = (sbyte)((sel / 3) & 1);
					app.selBtlBk = (short)(sel % 3);
				}
				app.btl_pha = 2;
				chr_ani_chg_chk(app);
			}
		} else {
			btl_main_emy_brain(app, act);
			btl_main_act_start(app);
		}
	}

	/// <summary>
	/// The auto brain decides for party slot act. A guard (its decision 6) ends the turn in phase
	/// 5 by itself; anything else starts.
	/// </summary>
	private void btl_main_auto_decide(GameLib app, int act)
	{
		app.btl_menu_flg = false;
		auto_brain_set(app, act);
		if (app.btl_pha == 5) {
			btl_msg_log_set(app, get_chr_name(app, app.scr_hensu[269 + act]), japan ? "は身を守っている" : " is defending.", KEY_DIR_18);
			return;
		}
		if (app.btl_com_dat == 0) {
			// Nothing was decided: a plain attack on the first enemy.
			btl_attack_dat_set(app);
			app.Attack_Target = target_reset(app, shared_data.btl_ply_max, 0);
			app.Attack_Target = (short)nor_atk_tag_set(app, act, app.Attack_Target);
		}
		btl_main_act_start(app);
	}

	/// <summary>
	/// The status counters of fighter idx run once per own turn (stat_counter_reset). Each counter
	/// belongs to one status, as kyoutuu_stat_set and para_chg_dat_set pair them: counters 0 to 6
	/// the ailments 14, 9, 10, 8, 11, 13 and 12, 7 and 14 the btl_chr_flg bits 13 and 14, KEY_DIR_13
	/// the btl_chr_flg2 bit 13, and 8 to 11 the attack, defence, speed and spirit changes. A change
	/// that runs out takes its bonus with it.
	/// </summary>
	private void btl_main_stat_count(GameLib app, int idx)
	{
		int[] stat_cnt = { 0, 1, 2, 3, 4, 5, 6 };
		int[] stat_bit = { 14, 9, 10, 8, 11, 13, 12 };
		int i;
		for (i = 0; i < stat_cnt.Length; i++) {
			if ((app.btl_chr_stat[idx] & (1 << stat_bit[i])) != 0 && app.btl_stat_chk_max_cnt[idx][stat_cnt[i]] != 0) {
				stat_counter_reset(app, idx, stat_cnt[i], 1 << stat_bit[i], 0);
			}
		}
		if ((app.btl_chr_flg[idx] & (1 << 13)) != 0 && app.btl_stat_chk_max_cnt[idx][7] != 0) {
			stat_counter_reset(app, idx, 7, 1 << 13, 1);
		}
		if ((app.btl_chr_flg[idx] & (1 << 14)) != 0 && app.btl_stat_chk_max_cnt[idx][14] != 0) {
			stat_counter_reset(app, idx, 14, 1 << 14, 1);
		}
		if ((app.btl_chr_flg2[idx] & (1 << 13)) != 0 && app.btl_stat_chk_max_cnt[idx][KEY_DIR_13] != 0) {
			stat_counter_reset(app, idx, KEY_DIR_13, 1 << 13, 2);
		}
		// Mode 4 only counts; the change is undone here.
		if ((app.btl_chr_stat[idx] & 0x22) != 0 && app.btl_stat_chk_max_cnt[idx][8] != 0 && stat_counter_reset(app, idx, 8, 0x22, 4) != 0) {
			app.btl_chr_add_str[idx] = 0;
			btl_stat_flg_set(app, idx, 0x22, 1);
		}
		if ((app.btl_chr_stat[idx] & 0x44) != 0 && app.btl_stat_chk_max_cnt[idx][9] != 0 && stat_counter_reset(app, idx, 9, 0x44, 4) != 0) {
			app.btl_chr_add_def[idx] = 0;
			btl_stat_flg_set(app, idx, 0x44, 1);
		}
		if ((app.btl_chr_stat[idx] & 0x11) != 0 && app.btl_stat_chk_max_cnt[idx][10] != 0 && stat_counter_reset(app, idx, 10, 0x11, 4) != 0) {
			app.btl_chr_add_agl[idx] = 0;
			btl_stat_flg_set(app, idx, 0x11, 1);
		}
		if ((app.btl_chr_stat[idx] & 0x88) != 0 && app.btl_stat_chk_max_cnt[idx][11] != 0 && stat_counter_reset(app, idx, 11, 0x88, 4) != 0) {
			app.btl_chr_add_mnd[idx] = 0;
			btl_stat_flg_set(app, idx, 0x88, 1);
		}
	}

	/// <summary>
	/// The enemy brain for fighter act. The target (btl_emy_atk_tag) is the party member that a
	/// battle script named (TGT), else one chosen by the monster's target habit (btl_mst_tag_thk 1
	/// the weakest, 2 the front row, otherwise any). Its think number (btl_mst_thk, monster file
	/// column 15) gives in btl_mon_thk_tbl column 1 how often it uses a skill; the skills of its
	/// list (btl_emy_skill, entries of 0 and below are empty) take turns, btl_mst_skl_tbl_no
	/// naming the next, and it passes over those its EP can't pay. After a skill turn
	/// (skill_fore_use_flg) it attacks. Recovery and support skills (column 2 of 9 and up) go on
	/// its own side.
	/// </summary>
	private void btl_main_emy_brain(GameLib app, int act)
	{
		int e = act - shared_data.btl_ply_max;
		int i, tag, skl, num;
		tag = -1;
		if (app.btl_eve_target >= 0 && app.btl_eve_target < shared_data.btl_ply_max && app.btl_chr_hp[app.btl_eve_target] > 0) {
			tag = app.btl_eve_target;
		} else if (app.btl_mst_tag_thk[e] == 1) {
			for (i = 0; i < shared_data.btl_ply_max; i++) {
				if (app.btl_chr_hp[i] > 0 && (tag == -1 || app.btl_chr_hp[i] < app.btl_chr_hp[tag])) {
					tag = i;
				}
			}
		} else if (app.btl_mst_tag_thk[e] == 2) {
			for (i = 0; i < shared_data.btl_ply_max; i++) {
				if (app.btl_chr_hp[i] > 0 && shared_data.btl_chr_pos[i] == 0 && (tag == -1 || srnd(app) % 2 == 0)) {
					tag = i;
				}
			}
		}
		if (tag == -1) {
			// Any living party member, each as likely.
			num = living_chr_get(app, 0);
			skl = num > 0 ? srnd(app) % num : 0;
			tag = 0;
			for (i = 0; i < shared_data.btl_ply_max; i++) {
				if (app.btl_chr_hp[i] > 0) {
					if (skl == 0) {
						tag = i;
						break;
					}
					skl--;
				}
			}
		}
		app.btl_emy_atk_tag[e] = tag;

		// The next skill of the list that the EP pays for.
		skl = -1;
		for (i = 0; i < 5 && skl == -1; i++) {
			num = app.btl_emy_skill[e][(app.btl_mst_skl_tbl_no[e] + i) % 5];
			if (num > 0 && num < skill_data_tbl.Length && skill_data_tbl[num][0] <= app.btl_chr_sp[act]) {
				skl = num;
				app.btl_mst_skl_tbl_no[e] = (app.btl_mst_skl_tbl_no[e] + i + 1) % 5;
			}
		}
		btl_target_reset(app);
		if (skl != -1 && app.skill_fore_use_flg[e] == 0 && srnd(app) % 100 < btl_mon_thk_tbl[app.btl_mst_thk[e]][1]) {
			app.skill_fore_use_flg[e] = 1;
			app.skillIdxSta = skl;
			app.k_skl_idx = skl;
			tag = app.btl_emy_atk_tag[e];
			if (skill_data_tbl[skl][2] >= 9) {
				// Recovery goes to the ally with the least HP left, by share of its maximum.
				tag = act;
				for (i = shared_data.btl_ply_max; i < app.btl_chr_max; i++) {
					if (app.btl_chr_hp[i] > 0 && app.btl_chr_hp[i] * 100 / app.btl_chr_hp_max[i] < app.btl_chr_hp[tag] * 100 / app.btl_chr_hp_max[tag]) {
						tag = i;
					}
				}
			}
			btl_skill_use_dat_set(app, -1, tag);
		} else {
			app.skill_fore_use_flg[e] = 0;
			btl_attack_dat_set(app);
			app.Attack_Target = target_reset(app, app.btl_emy_atk_tag[e], 0);
			app.Attack_Target = (short)nor_atk_tag_set(app, act, app.Attack_Target);
		}
	}

	//============================================================
	// コマンド入力
	//============================================================

	/// <summary>
	/// Phase 2, the command ring of btl_cock_draw. Its three buttons (keys KEY_DIR_1, 14, KEY_DIR_3)
	/// show page btl_com_roll: page 0 attack, skill and Energi, page 1 item, guard and auto. Up,
	/// down and the page button (key KEY_DIR_10) turn the page, left and right move selBtlBk,
	/// SELECT confirms; the escape button (key
	/// KEY_DIR_7) is there while btl_esc_flg allows it.
	/// </summary>
	private void btl_main_pha_command(GameLib app)
	{
		int act = shared_data.btl_act_que_tbl[0];
		int[] key_tbl = { KEY_DIR_1, 14, KEY_DIR_3 };
		int i, cmd = -1;
		long trg = shared_data.joyTrg;

		if (app.btl_com_roll_time > 0) {
			app.btl_com_roll_time--;
			return;
		}
		if (app.btl_auto_flg) {
			btl_main_auto_decide(app, act);
			return;
		}
		for (i = 0; i < 3; i++) {
			if ((trg & (1L << key_tbl[i])) != 0) {
				cmd = app.btl_com_roll * 3 + i;
				app.selBtlBk = (short)i;
				break;
			}
		}
		if (cmd == -1 && app.btl_esc_flg && (trg & (1L << KEY_DIR_7)) != 0) {
			cmd = 6;
		}
		if (cmd == -1) {
			if ((app.joyCnt & (1L << 7)) != 0) {
				snd_req_sub(app, KEY_DIR_3, 1);
				app.selBtlBk = (short)((app.selBtlBk + 2) % 3);
			} else if ((app.joyCnt & (1L << 6)) != 0) {
				snd_req_sub(app, KEY_DIR_3, 1);
				app.selBtlBk = (short)((app.selBtlBk + 1) % 3);
			} else if ((app.joyCnt & ((1L << 0) | (1L << 3))) != 0 || (trg & (1L << KEY_DIR_10)) != 0) {
				// Up, down or the page button beside the ring (pattern 291): the other page
				// rolls in over five frames.
				snd_req_sub(app, KEY_DIR_3, 1);
				app.btl_com_roll ^= 1;
				app.btl_com_roll_time = 5;
			} else if ((trg & _KEY_DIR_SELECT) != 0 && app.selBtlBk >= 0 && app.selBtlBk < 3) {
				cmd = app.btl_com_roll * 3 + app.selBtlBk;
			}
		}
		if (cmd != -1) {
			btl_main_command(app, act, cmd);
		}
	}

	/// <summary>
	/// Carries out command cmd of the ring for party slot act.
	/// </summary>
	private void btl_main_command(GameLib app, int act, int cmd)
	{
		int chr = app.scr_hensu[269 + act];
		bool ng = false;
		// The same rules that dim the buttons in btl_cock_draw refuse them here.
		if (cmd == 1 && (chr_wep_chk(app, act, 127) != 0 || chr_amr_chk(app, act, 244) != 0 || (app.scr_flg[137] != 0 && app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 10))) {
			ng = true;
		}
		if (cmd == 2 && app.scr_flg[137] != 0 && app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 7) {
			ng = true;
		}
		// A battle script can leave one command open (btl_act_ring_ico, the tutorial's "I").
		if (app.btl_act_ring_ico != 0 && cmd != btl_cmd_sel_get(app)) {
			ng = true;
		}
		// While a battle script locks the strategy (COM 2 and 4), auto battle can't be chosen.
		if (cmd == 5 && app.scr_btl_sakusen_lock != 0) {
			ng = true;
		}
		if (ng) {
			snd_req_sub(app, KEY_DIR_3, 1);
			return;
		}
		// selBtl keeps the chosen command for the target checks (tag_emy_chr_chg_chk, the ally
		// tap areas of phase 7): 1 and 2 skills, 3 items.
		app.selBtl = (short)cmd;
		switch (cmd) {
		case 0:
			// Attack: choose an enemy.
			snd_req_sub(app, KEY_DIR_4, 1);
			app.btl_com_dat = 1;
			app.skillIdxSta = 0;
			app.ret_btl_pha[app.ret_btl_pha_idx++] = app.btl_pha;
			app.tag_set_flg = false;
			app.btl_pha = 7;
			app.area_check = 0;
			fast_tag_set(app, 1);
			break;
		case 1:
		case 2:
			// Skills (1: the battle skills of the ring, 2: Energi) in the battle skill list. Its
			// choice (menu_skill_ctrl) moves on to phase 6 or 7.
			snd_req_sub(app, KEY_DIR_4, 1);
			app.show_chr = (sbyte)act;
			app.show_chr_sel = 1;
			app.item_show_mode = 0;
			menu_skill_init(app);
			if (delegate_idx > 0) {
				int mask = 1 << app.scr_hensu[872 + chr * 3];
				if (app.scr_hensu[873 + chr * 3] != -1) {
					mask |= 1 << (app.scr_hensu[873 + chr * 3] & 0x1f);
				}
				if (app.scr_hensu[874 + chr * 3] != -1) {
					mask |= 1 << (app.scr_hensu[874 + chr * 3] & 0x1f);
				}
				use_skill_list_set(app, mask, chr, cmd == 1 ? 3 : 1);
				// The first soft key closes the list, as menu_item_init labels it for items.
				app.sftKeyChg = 3;
				shared_data.mnuFlg |= 16;
				app.btl_menu_flg = false;
			}
			break;
		case 3:
			// Items: menu_item_ctrl moves on to phase 6 or 7 when one is chosen.
			snd_req_sub(app, KEY_DIR_4, 1);
			app.item_show_mode = 1;
			menu_item_init(app);
			shared_data.mnuFlg |= 16;
			app.btl_menu_flg = false;
			break;
		case 4:
			// Guard: the damage to a guarding party member is halved until its next turn.
			snd_req_sub(app, KEY_DIR_4, 1);
			app.btl_chr_flg[act] |= 1;
			app.btl_menu_flg = false;
			btl_msg_log_set(app, get_chr_name(app, chr), japan ? "は身を守っている" : " is defending.", KEY_DIR_18);
			semi_auto_dat_set(app, act, 6, 0);
			app.btl_pha = 5;
			break;
		case 5:
			// Auto battle from here on: the command ring is skipped until the first soft key, its
			// Return label (3, the one the battle draws) or the back key, turns it off (btl_main).
			snd_req_sub(app, KEY_DIR_4, 1);
			app.btl_auto_flg = true;
			app.sftKeyChg = 3;
			battle_auto_trg = 10;
			btl_main_auto_decide(app, act);
			break;
		case 6:
			snd_req_sub(app, KEY_DIR_4, 1);
			app.btl_menu_flg = false;
			app.btl_com_dat = 0;
			app.btl_pha = 3;
			break;
		}
	}

	/// <summary>
	/// The battle skill and item lists run through the menu stack (menu_exec): the back key runs
	/// the list's return step, and an empty stack closes the list. cock_wrt draws it while
	/// cptDrw bit 4 is up.
	/// </summary>
	private void btl_main_menu(GameLib app)
	{
		if (app.btl_pha != 2) {
			// A choice was made: the list stays on the stack, hidden, for a cancelled target.
			shared_data.mnuFlg &= ~16;
			return;
		}
		app.cptDrw |= 4;
		if ((shared_data.joyTrg & 256L) != 0) {
			snd_req_sub(app, KEY_DIR_3, 1);
			menu_exec(app, 2);
		} else {
			menu_exec(app, 0);
		}
		if (delegate_idx == 0) {
			shared_data.mnuFlg &= ~16;
			app.cptDrw &= ~4;
			app.sftKeyChg = 0;
			app.btl_menu_flg = true;
			app.item_show_mode = 0;
			shared_data.joyTrg &= ~256L;
		}
	}

	//============================================================
	// ターゲット選択
	//============================================================

	/// <summary>
	/// Phases 6 (allies) and 7 (enemies): the targets around selUse are listed each frame by
	/// tag_sel_draw. A tap on a fighter (keys KEY_DIR_0 + slot for allies, KEY_DIR_4 + area - 4
	/// for enemies) moves the choice, a second tap or SELECT confirms (one tap in touch mode), the
	/// back key returns to the phase saved in ret_btl_pha.
	/// </summary>
	private void btl_main_pha_target(GameLib app)
	{
		long trg = shared_data.joyTrg;
		int i, sel = -1, max, dir = 0;
		app.btl_moji_flg |= SYS_KEY_BUTTON_OFF;
		if (app.moji_time < 2) {
			app.moji_time = 2;
		}
		if ((trg & 256L) != 0) {
			snd_req_sub(app, KEY_DIR_3, 1);
			btl_main_tag_cancel(app);
			return;
		}
		if (app.btl_pha == 6) {
			max = shared_data.btl_ply_max;
			for (i = 0; i < max; i++) {
				if ((trg & (1L << (KEY_DIR_0 + i))) != 0) {
					sel = i;
					break;
				}
			}
		} else {
			max = app.btl_chr_max - shared_data.btl_ply_max;
			for (i = shared_data.btl_ply_max; i < app.btl_chr_max; i++) {
				if (app.btl_chr_hp[i] > 0 && shared_data.btl_chr_area[i] >= 4 && (trg & (1L << (KEY_DIR_4 + shared_data.btl_chr_area[i] - 4))) != 0) {
					sel = i - shared_data.btl_ply_max;
					break;
				}
			}
		}
		// A target that a battle script set (TGT) on this side is the only choice.
		i = app.btl_pha == 7 ? shared_data.btl_ply_max : 0;
		if (app.btl_eve_target >= i && app.btl_eve_target < i + max && (app.btl_chr_hp[app.btl_eve_target] > 0 || i == 0)) {
			if (sel >= 0 && sel != app.btl_eve_target - i) {
				snd_req_sub(app, KEY_DIR_3, 1);
				return;
			}
			app.selUse = app.btl_eve_target - i;
			// The cursor stays on it.
			max = 0;
		}
		if (sel >= 0) {
			if (sel == app.selUse || touch_mode != 0) {
				app.selUse = sel;
				snd_req_sub(app, KEY_DIR_4, 1);
				btl_main_tag_kettei(app);
			} else {
				snd_req_sub(app, KEY_DIR_3, 1);
				app.selUse = sel;
			}
			return;
		}
		if ((trg & _KEY_DIR_SELECT) != 0) {
			snd_req_sub(app, KEY_DIR_4, 1);
			btl_main_tag_kettei(app);
			return;
		}
		if ((app.joyCnt & (1L << 7)) != 0) {
			dir = -1;
		} else if ((app.joyCnt & (1L << 6)) != 0) {
			dir = 1;
		}
		if (dir != 0 && max > 0) {
			// The next fighter on that side who can take the choice.
			sel = app.selUse;
			for (i = 0; i < max; i++) {
				sel = (sel + dir + max) % max;
				int idx = app.btl_pha == 6 ? sel : sel + shared_data.btl_ply_max;
				if (app.btl_chr_hp[idx] > 0 || app.btl_pha == 6) {
					break;
				}
			}
			if (sel != app.selUse) {
				snd_req_sub(app, KEY_DIR_3, 1);
				app.selUse = sel;
				if (app.btl_pha == 7) {
					app.area_check = (sbyte)(shared_data.btl_chr_area[sel + shared_data.btl_ply_max] - 4);
				}
			}
		}
	}

	/// <summary>
	/// The target choice was cancelled: the phase saved before it comes back, and a skill or item
	/// list it was chosen from shows again.
	/// </summary>
	private void btl_main_tag_cancel(GameLib app)
	{
		app.btl_moji_flg &= ~SYS_KEY_BUTTON_OFF;
		app.moji_time = 0;
		btl_target_reset(app);
		btl_chr_icade_reset(app);
		app.btl_chr_flg[shared_data.btl_act_que_tbl[0]] &= ~4;
		if (app.ret_btl_pha_idx > 0) {
			app.ret_btl_pha_idx--;
			app.btl_pha = app.ret_btl_pha[app.ret_btl_pha_idx];
		} else {
			app.btl_pha = 2;
		}
		app.btl_com_dat = 0;
		if (delegate_idx > 0) {
			shared_data.mnuFlg |= 16;
		} else {
			app.btl_menu_flg = true;
		}
	}

	/// <summary>
	/// The target is confirmed: the action data go in (btl_attack_dat_set and nor_atk_tag_set for
	/// an attack, btl_skill_use_dat_set, btl_item_use_dat_set with the item spent), the lists
	/// close and the action starts.
	/// </summary>
	private void btl_main_tag_kettei(GameLib app)
	{
		int act = shared_data.btl_act_que_tbl[0];
		int tag = app.selUse;
		if (app.btl_pha == 7 || app.btl_com_dat == 1) {
			tag = app.selUse + shared_data.btl_ply_max;
		}
		app.btl_moji_flg &= ~SYS_KEY_BUTTON_OFF;
		app.moji_time = 0;
		app.ret_btl_pha_idx = 0;
		switch (app.btl_com_dat) {
		case 1:
			btl_attack_dat_set(app);
			app.Attack_Target = target_reset(app, tag, 0);
			app.Attack_Target = (short)nor_atk_tag_set(app, act, app.Attack_Target);
			break;
		case 2:
			if (app.tag_set_idx_max == 0) {
				skl_target_set(app, tag, skill_data_tbl[app.skillIdxSta][3]);
			}
			btl_skill_use_dat_set(app, app.itemIdx, tag);
			break;
		case 3:
			{
				int item_no = app.have_item_list[app.itemIdx];
				if (app.tag_set_idx_max == 0) {
					skl_target_set(app, tag, item_effect_no_tbl[item_no][1]);
				}
				btl_item_use_dat_set(app, app.itemIdx, 0, tag);
			}
			break;
		default:
			btl_attack_dat_set(app);
			app.Attack_Target = target_reset(app, shared_data.btl_ply_max, 0);
			app.Attack_Target = (short)nor_atk_tag_set(app, act, app.Attack_Target);
			break;
		}
		if (delegate_idx > 0) {
			kill_menu_ret_all(app);
		}
		shared_data.mnuFlg &= ~16;
		app.cptDrw &= ~4;
		app.sftKeyChg = 0;
		app.item_show_mode = 0;
		btl_main_act_start(app);
	}

	//============================================================
	// 行動開始
	//============================================================

	/// <summary>
	/// The decided action of the queue head starts; phase 4 plays it. An attack already queued its
	/// motion in nor_atk_tag_set and resolves when btlaniTime has run out. A skill spends its EP
	/// (ace_shouhi_sp_get), plays the user's motion and its effects, and resolves per target in
	/// skill_effect_draw_end once the effect is over. An item shows its effect on its targets and
	/// resolves in btl_efe_draw, once that is over, with the item's value in btl_damage_point. A
	/// script condition on the attack or the skill (triggers 1 and 2) or on a party member's
	/// decided command (trigger 9) may start an event first.
	/// </summary>
	private void btl_main_act_start(GameLib app)
	{
		int act = shared_data.btl_act_que_tbl[0];
		int spa = app.btl_auto_flg ? 2 : 1;
		int i, cost, item_no, trg;

		app.btl_menu_flg = false;
		app.btl_acm_mov_wait = 0;
		app.atk_btl_wait = 0;
		app.tag_area_draw_wait = 0;
		app.btl_chr_flg[act] |= 4;
		btl_chr_icade_reset(app);
		trg = 1;

		switch (app.btl_com_dat) {
		case 1:
			app.btl_effect = 13;
			if (act < shared_data.btl_ply_max) {
				// The hit lands when the motion reaches it (btl_atk_snd_flg_set) or when this runs out.
				app.btlaniTime = app.startbtlaniTime = (sbyte)(12 / spa);
			}
			break;
		case 2:
			trg = 2;
			app.btl_effect = KEY_DIR_3;
			cost = skill_data_tbl[app.skillIdxSta][0];
			if (act < shared_data.btl_ply_max) {
				cost = ace_shouhi_sp_get(app, btl_narabi_idx_get(app, app.scr_hensu[269 + act]), cost, app.skillIdxSta);
			}
			app.btl_keep_sp = app.btl_chr_sp_write[act];
			if (!app.bcombo_ply_flg && cost > 0) {
				app.btl_chr_sp[act] -= cost;
				if (app.btl_chr_sp[act] < 0) {
					app.btl_chr_sp[act] = 0;
				}
				app.btl_chr_sp_write[act] = app.btl_chr_sp[act];
				app.btl_shouhi_ep = (short)cost;
			}
			if (act < shared_data.btl_ply_max) {
				btl_msg_log_set(app, get_chr_name(app, app.scr_hensu[269 + act]), btl_main_skl_name(app.skillIdxSta), KEY_DIR_18);
				btl_animation_req(app.scr_hensu[269 + act], 2, 0.2f, 1);
				btl_animation_req(app.scr_hensu[269 + act], 1, 0f, 2);
			} else {
				btl_msg_log_set(app, emy_name_get(app, act), btl_main_skl_name(app.skillIdxSta), KEY_DIR_18);
				btl_emy_animation_req(act - shared_data.btl_ply_max, 3, 0.2f, 1);
				btl_emy_animation_req(act - shared_data.btl_ply_max, 1, 0f, 2);
			}
			app.battle_efe_idx = -1;
			if (!app.btl_auto_flg && shared_data.sys_save[22] == 1) {
				// The casting light of a party member, then the skill's own effects on its targets.
				int efe = get_eishou_efe(app, act);
				if (efe != -1) {
					int[] pos = new int[3];
					efe_pos_set(app, act, 0, pos);
					app.battle_efe_idx = (short)effect_request(efe, pos[0], pos[1], pos[2], act + 1, 0, btl_efe_size_get(app, act), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
				}
				for (i = 0; i < app.tag_set_idx_max; i++) {
					if (app.btl_tag_set_tbl[i] != -1) {
						skl_ran_efe_req(app, 10 + i * 6, app.btl_tag_set_tbl[i], 1);
					}
				}
			}
			// Several targets react one after another, 6 frames apart.
			tag_req_wait_set(app, app.Attack_Target);
			efe_snd_req_sound(app.skillIdxSta, 10);
			app.btlaniTime = app.startbtlaniTime = 7;
			break;
		case 3:
			trg = 2;
			app.btl_effect = 14;
			item_no = app.have_item_list[app.itemIdx];
			// Recovery items carry their amount in column 3 of the effect table, as btl_efe_draw
			// reads it: effect bit 1 heals HP, bit 2 EP (both: the HP part from
			// item_heal_hmp_add_tbl). -1 marks an item without a number, handled by its other bits.
			app.btl_damage_point = -1;
			if ((item_effect_no_tbl[item_no][2] & 3) != 0) {
				app.btl_damage_point = item_effect_no_tbl[item_no][3];
			}
			if (item_dat_tbl[item_no][2] == KEY_DIR_15) {
				// Attack items act through the skill named in the effect table.
				app.skillIdxSta = item_effect_no_tbl[item_no][4];
			}
			btl_item_kouka_name_set(app, act, item_no);
			// The item is spent when it is used, by a choice or by the auto brain.
			item_chk(app, item_no, 0);
			if (act < shared_data.btl_ply_max) {
				btl_animation_req(app.scr_hensu[269 + act], 2, 0.2f, 1);
				btl_animation_req(app.scr_hensu[269 + act], 1, 0f, 2);
			}
			app.battle_efe_idx = -1;
			if (!app.btl_auto_flg && shared_data.sys_save[22] == 1) {
				// The effect of the skill in column 4 on each target, as drain_heal_efe_get gives
				// a heal; btl_efe_draw waits for it.
				int[] pos = new int[3];
				for (i = 0; i < app.tag_set_idx_max; i++) {
					int t = app.btl_tag_set_tbl[i];
					if (t != -1) {
						efe_pos_set(app, t, 0, pos);
						app.battle_efe_idx = (short)effect_request(drain_heal_efe_get(item_effect_no_tbl[item_no][4]), pos[0], pos[1], pos[2], t + 1, 10 + i * 6, btl_efe_size_get(app, t), new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
					}
				}
			}
			app.btlaniTime = app.startbtlaniTime = (sbyte)(10 / spa);
			break;
		}
		app.btl_pha = 4;
		// Trigger 9: a party member's command is decided.
		if (btl_wait_jyoken_chk(app, trg) != 0 || (act < shared_data.btl_ply_max && btl_wait_jyoken_chk(app, 9) != 0)) {
			btl_main_eve_start(app);
		}
	}

	private string btl_main_skl_name(int skl)
	{
		string[] lv = { "C", "B", "A", "S" };
		if (skl >= 94 && skl < 172) {
			// Combination skills come in groups of four levels named after the first.
			if (japan) {
				return skill_name_tbl[(skl - 94) / 4 * 4 + 94] + lv[(skl - 94) % 4];
			}
			return e_skill_name_tbl[(skl - 94) / 4 * 4 + 94] + lv[(skl - 94) % 4];
		}
		return japan ? skill_name_tbl[skl] : e_skill_name_tbl[skl];
	}

	private void btl_item_kouka_name_set(GameLib app, int act, int item_no)
	{
		string name;
		if (act < shared_data.btl_ply_max) {
			name = get_chr_name(app, app.scr_hensu[269 + act]);
		} else {
			name = emy_name_get(app, act);
		}
		if (japan) {
			btl_msg_log_set(app, name, "は" + item_nam_tbl[item_no] + "を使った", KEY_DIR_18);
		} else {
			btl_msg_log_set(app, name, " used " + e_item_nam_tbl[item_no] + ".", KEY_DIR_18);
		}
	}

	//============================================================
	// 行動中
	//============================================================

	/// <summary>
	/// Phase 4 is played by btl_char_disp. Here a skill's target that fell before the skill
	/// reached it is taken off the list (only revival, effects KEY_DIR_8 and 92, may act on a
	/// fallen fighter), since skill_effect_draw_end waits on such a target for ever; with nobody
	/// left btl_char_disp ends the action.
	/// </summary>
	private void btl_main_pha_action(GameLib app)
	{
		int i, t;
		if (app.btl_com_dat != 2) {
			return;
		}
		if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_8 || skill_data_tbl[app.skillIdxSta][8] == 92) {
			return;
		}
		for (i = 0; i < app.tag_set_idx_max; i++) {
			t = app.btl_tag_set_tbl[i];
			if (t >= shared_data.btl_ply_max && t < app.btl_chr_max && app.btl_chr_hp[t] <= 0) {
				app.btl_tag_set_tbl[i] = -1;
			}
		}
	}

	//============================================================
	// ダメージ表示終了
	//============================================================

	/// <summary>
	/// Phase KEY_DIR_20: the hits are dealt. Once the numbers have run (dam_draw keeps
	/// draw_dam_num_chk up while a row is active), the effect is over and nobody moves any more,
	/// the shown HP and EP become the fighters' own, and whoever is left at 0 falls
	/// (btl_death_set). Then the turn ends.
	/// </summary>
	private void btl_main_pha_damage_end(GameLib app)
	{
		if (app.draw_dam_num_chk) {
			return;
		}
		if (app.battle_efe_idx != -1 && shared_data.efe_buff_data_efe_no[app.battle_efe_idx] != -1 && shared_data.efe_buff_data_efe_no[app.battle_efe_idx] != 165) {
			return;
		}
		if (app.chr_move_flg) {
			return;
		}
		btl_main_hp_set(app);
		app.btl_pha = 5;
	}

	/// <summary>
	/// Takes the HP and EP that dam_draw wrote as the fighters' own and writes a party member's
	/// back to its variables (394 HP, 410 EP; members with item 274 are written back when the
	/// battle ends). Fighters at 0 still in the queue fall.
	/// </summary>
	private void btl_main_hp_set(GameLib app)
	{
		int i, chr;
		for (i = 0; i < app.btl_chr_max; i++) {
			if (app.btl_chr_hp[i] > 0) {
				app.btl_chr_hp[i] = app.btl_chr_hp_write[i];
				if (app.btl_chr_hp[i] > app.btl_chr_hp_max[i]) {
					app.btl_chr_hp[i] = app.btl_chr_hp_write[i] = app.btl_chr_hp_max[i];
				}
			}
			if (app.btl_chr_sp_write[i] < 0) {
				app.btl_chr_sp_write[i] = 0;
			}
			if (app.btl_chr_sp_write[i] > app.btl_chr_sp_max[i]) {
				app.btl_chr_sp_write[i] = app.btl_chr_sp_max[i];
			}
			app.btl_chr_sp[i] = app.btl_chr_sp_write[i];
			if (i < shared_data.btl_ply_max && ace_soubi_chk(app, i, 274) == 0) {
				chr = app.scr_hensu[269 + i];
				app.scr_hensu[394 + chr] = (short)(app.btl_chr_hp[i] < 0 ? 0 : app.btl_chr_hp[i]);
				app.scr_hensu[410 + chr] = (short)app.btl_chr_sp[i];
			}
		}
		for (i = 0; i < app.btl_chr_max; i++) {
			if (app.btl_chr_hp[i] <= 0 && btl_main_que_live_chk(app, i)) {
				btl_death_set(app, i, 0);
			}
		}
		app.ply_stat_draw_flg = 1;
	}

	/// <summary>
	/// True while fighter idx stands in the live part of the queue.
	/// </summary>
	private bool btl_main_que_live_chk(GameLib app, int idx)
	{
		int i;
		for (i = 0; i < app.btl_chr_max - app.btl_chr_death; i++) {
			if (shared_data.btl_act_que_tbl[i] == idx) {
				return true;
			}
		}
		return false;
	}

	//============================================================
	// ターン終了
	//============================================================

	/// <summary>
	/// Phase 5: a script condition on a fall (trigger 3) may start an event; with no enemy left
	/// (chests aside) the battle is won, with no party member standing it is lost; otherwise the
	/// actor moves back in the queue, unless it has a second action, and the next turn starts.
	/// </summary>
	private void btl_main_pha_turn_end(GameLib app)
	{
		int act = shared_data.btl_act_que_tbl[0];
		int i;
		if (app.chr_move_flg || app.draw_dam_num_chk || app.btldeathTime > 0) {
			return;
		}
		// The game over screen's resume (q_select, for AGP) comes back here with btl_chr_flg3
		// bit 128 on the party: everyone stands up again with full HP and EP.
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			if ((app.btl_chr_flg3[i] & 128) != 0) {
				app.btl_chr_flg3[i] &= ~128;
				if (app.btl_chr_hp[i] <= 0) {
					revival_set(app, i, 100);
				}
				app.btl_chr_hp[i] = app.btl_chr_hp_write[i] = app.btl_chr_hp_max[i];
				app.btl_chr_sp[i] = app.btl_chr_sp_write[i] = app.btl_chr_sp_max[i];
				g3d_col_set_chr(app, i, app.btl_chr_col[i, 0], app.btl_chr_col[i, 1], app.btl_chr_col[i, 2], 1f, 0);
			}
		}
		btl_main_hp_set(app);
		if (app.btldeathTime > 0) {
			// Someone fell just now: the fade runs before the battle goes on.
			return;
		}
		if (btl_wait_jyoken_chk(app, 3) != 0) {
			btl_main_eve_start(app);
			return;
		}
		// The fall of the fighter that a battle script named (EC) ends the battle: won when it
		// is an enemy, lost when it is a party member.
		i = app.btl_end_chr >= 0 && app.btl_end_chr < app.btl_chr_max && app.btl_chr_hp[app.btl_end_chr] <= 0 ? app.btl_end_chr : -1;
		if (app.btl_mst_max - app.takara_num <= 0 || living_chr_get(app, 1) == 0 || i >= shared_data.btl_ply_max) {
			btl_main_victory(app);
			return;
		}
		if (living_chr_get(app, 0) == 0 || (i >= 0 && i < shared_data.btl_ply_max)) {
			btl_main_defeat(app);
			return;
		}
		app.btl_chr_flg[act] &= ~4;
		btl_target_reset(app);
		if ((app.btl_chr_flg2[act] & 0x200) == 0 || app.btl_chr_hp[act] <= 0) {
			btl_main_que_next(app, act);
		}
		app.other_flg = 0;
		app.btl_pha = 1;
	}

	/// <summary>
	/// Moves the queue on after fighter act took its turn. Each turn costs btl_act_stn_time for
	/// every fighter still standing (the amount by which a revived fighter starts, twice what a
	/// stun takes); every fighter gains its speed as btl_que_tbl_set counts it (agility, its bonus
	/// and the percentage changes). The actor then leaves the head and goes in before the first
	/// fighter whose count is lower, behind those with the same count. The others keep their
	/// order, so places a battle script gave them stay; a script that ran in phase 5 counted its
	/// places one further for this reason.
	/// </summary>
	private void btl_main_que_next(GameLib app, int act)
	{
		int live = app.btl_chr_max - app.btl_chr_death;
		int i, j, k, min, pos;
		if (live <= 0) {
			return;
		}
		if (live > KEY_DIR_0) {
			live = KEY_DIR_0;
		}
		for (i = 0; i < live; i++) {
			j = shared_data.btl_act_que_tbl[i];
			k = app.btl_chr_agl[j] + app.btl_chr_agl2[j] + app.btl_chr_agl[j] * (app.btl_chr_add_agl[j] + app.btl_chr_add_agl2[j]) / 100;
			if (k < 1) {
				k = 1;
			}
			k += app.btl_act_que_time_cnt[j];
			app.btl_act_que_time_cnt[j] = (short)(k > 30000 ? 30000 : k);
		}
		pos = -1;
		for (i = 0; i < live; i++) {
			if (shared_data.btl_act_que_tbl[i] == act) {
				pos = i;
				break;
			}
		}
		if (pos >= 0 && app.que_irekae_lock != 0) {
			// A battle script that locks the order (COM 7) keeps it: the actor goes to the end.
			for (i = pos; i < live - 1; i++) {
				shared_data.btl_act_que_tbl[i] = shared_data.btl_act_que_tbl[i + 1];
			}
			shared_data.btl_act_que_tbl[live - 1] = (short)act;
		} else if (pos >= 0) {
			k = app.btl_act_que_time_cnt[act] - app.btl_act_stn_time * live;
			app.btl_act_que_time_cnt[act] = (short)(k < -30000 ? -30000 : k);
			for (i = pos; i < live - 1; i++) {
				shared_data.btl_act_que_tbl[i] = shared_data.btl_act_que_tbl[i + 1];
			}
			for (i = 0; i < live - 1; i++) {
				if (app.btl_act_que_time_cnt[act] > app.btl_act_que_time_cnt[shared_data.btl_act_que_tbl[i]]) {
					break;
				}
			}
			for (j = live - 1; j > i; j--) {
				shared_data.btl_act_que_tbl[j] = shared_data.btl_act_que_tbl[j - 1];
			}
			shared_data.btl_act_que_tbl[i] = (short)act;
		}
		// The counts are kept small by taking the lowest off all of them.
		min = app.btl_act_que_time_cnt[shared_data.btl_act_que_tbl[0]];
		for (i = 1; i < live; i++) {
			if (app.btl_act_que_time_cnt[shared_data.btl_act_que_tbl[i]] < min) {
				min = app.btl_act_que_time_cnt[shared_data.btl_act_que_tbl[i]];
			}
		}
		if (min > 10000 || min < -10000) {
			for (i = 0; i < app.btl_chr_max; i++) {
				app.btl_act_que_time_cnt[i] = (short)(app.btl_act_que_time_cnt[i] - min);
			}
		}
	}

	//============================================================
	// 戦闘イベント
	//============================================================

	/// <summary>
	/// A battle script condition was met (btl_wait_jyoken_chk stored its label). gamPha 55 jumps
	/// the script to it and runs the event; its end returns to this battle phase.
	/// </summary>
	private void btl_main_eve_start(GameLib app)
	{
		app.bk_sftKeyChg = app.sftKeyChg;
		app.bk_sftKeyChg2 = app.sftKeyChg2;
		app.btl_menu_flg = false;
		shared_data.gamPha = 55;
	}

	//============================================================
	// 勝利・全滅・逃走
	//============================================================

	/// <summary>
	/// Victory: the rewards are counted and given (btl_pha_result_ini_set: experience with its
	/// rates and bonuses, skill points, gold, the dropped items, the members outside the battle),
	/// and the result screen (phase 19) takes over.
	/// </summary>
	private void btl_main_victory(GameLib app)
	{
		int i;
		app.battle_end_flg = true;
		app.btl_end_flg = true;
		app.result_start_flg = true;
		app.btl_menu_flg = false;
		app.btl_moji_flg = 0;
		app.moji_time = 0;
		btl_msg_log_clear(app);
		btl_target_reset(app);
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			app.lvup_cnt[0][i] = app.lvup_cnt[1][i] = app.lvup_cnt[2][i] = 0;
			app.lvup_ani[0][i] = app.lvup_ani[1][i] = app.lvup_ani[2][i] = 0;
			app.btl_chr_flg[i] &= ~(0x1c0 | SYS_KEY_BUTTON_MOVE_END | USER_KEY_BUTTON_MAX);
			if (app.btl_chr_hp[i] > 0) {
				btl_animation_req(app.scr_hensu[269 + i], 1, 0f, 0);
			}
		}
		get_skill_tbl_clear(app);
		btl_pha_result_ini_set(app);
		app.result_wait = 0;
	}

	/// <summary>
	/// Defeat: the party is down. The models are lifted out of view (btl_end_fbx_mov, undone by
	/// q_select's retry), and the game over screen (gamPha 38) offers to resume for AGP, retry the
	/// battle from its start (btl_retry) or go back to the title. A lost event battle with
	/// btl_last_flg goes back to the map instead.
	/// </summary>
	private void btl_main_defeat(GameLib app)
	{
		if (app.btl_last_flg != 0) {
			// An event battle that a battle script marks (COM 5, 6) goes on with the story when
			// it is lost: it ends as an escape does, and the map comes back.
			btl_eve_work_init(app);
			btl_main_pha_escaped(app);
			return;
		}
		app.zenmetu_flg = true;
		app.battle_end_flg = true;
		app.btl_menu_flg = false;
		app.battle_flg = false;
		app.btl_auto_flg = false;
		if (japan) {
			btl_msg_log_set(app, "", "全滅した･･･", KEY_DIR_18);
		} else {
			btl_msg_log_set(app, "", "The party has fallen...", KEY_DIR_18);
		}
		efe_all_reset(0, 0);
		bgm_stop(app);
		btl_end_fbx_mov(app);
		shared_data.gamPha = 38;
	}

	/// <summary>
	/// Phase 16, after btl_escape_set let the party flee: the battle ends without rewards and the
	/// map comes back (gamPha 37).
	/// </summary>
	private void btl_main_pha_escaped(GameLib app)
	{
		app.battle_end_flg = true;
		app.btl_end_flg = true;
		app.battle_flg = false;
		app.btl_auto_flg = false;
		btl_main_hp_set(app);
		efe_all_reset(0, 0);
		shared_data.gamPha = 37;
	}

	//============================================================
	// 戦闘結果
	//============================================================

	/// <summary>
	/// Phase 19, the result screen that cock_wrt draws for cptDrw bit 0x800. Its steps follow
	/// result_phase: first the experience runs into the members' to-next-level counts
	/// (scr_hensu[746 + id * 2]) loop_exp_point at a time and every count that runs out is a level
	/// up (lvup_cnt[0], which the screen plays out); then the skill points raise the element ranks
	/// (bit 1, lvup_cnt[0] and [1] for the two elements); then the skills these ranks opened
	/// (bit 4, btl_get_skill); then the items (bit 2). A tap or SELECT hurries the running step,
	/// and the last one returns to the map (gamPha 37).
	/// </summary>
	private void btl_main_pha_result(GameLib app)
	{
		bool tap = (shared_data.joyTrg & (_KEY_DIR_SELECT | (1L << KEY_DIR_0))) != 0;
		int i;
		app.cptDrw |= 0x800;
		if (app.result_wait > 0) {
			app.result_wait--;
			return;
		}
		if ((app.result_phase & 1) == 0) {
			if (app.btl_get_exp > 0 || app.btl_get_exp_bonus > 0) {
				btl_main_exp_loop(app, tap);
				return;
			}
			if (party_lvup_ani_end_chk(app, -1) != 0) {
				return;
			}
			btl_main_rank_up_set(app);
			app.result_phase |= 1;
			app.result_wait = 10;
			return;
		}
		if ((app.result_phase & 6) == 0) {
			if (party_lvup_ani_end_chk(app, -1) != 0 && !tap) {
				return;
			}
			if (tap) {
				btl_main_rank_up_end(app);
			}
			if (party_skill_get_chk(app, 0) != 0) {
				app.result_phase |= 4;
				for (i = 0; i < shared_data.btl_ply_max; i++) {
					app.lvup_ani[0][i] = 0;
				}
			} else {
				app.result_phase |= 2;
				app.btlaniTime = 0;
			}
			app.result_wait = 10;
			return;
		}
		if ((app.result_phase & 4) != 0) {
			// Each tap shows the next learned skill of every member.
			if (!tap) {
				return;
			}
			for (i = 0; i < shared_data.btl_ply_max; i++) {
				if (app.get_skill_tbl_idx[i] < now_get_skill_max(app, i)) {
					app.get_skill_tbl_idx[i]++;
					app.lvup_ani[0][i] = 0;
				}
			}
			if (party_skill_get_chk(app, 1) >= shared_data.btl_ply_max) {
				app.result_phase &= ~4;
				app.result_phase |= 2;
				app.btlaniTime = 0;
				app.result_wait = 5;
			}
			return;
		}
		if (!tap) {
			return;
		}
		snd_req_sub(app, KEY_DIR_4, 1);
		app.btl_result_flg = false;
		app.cptDrw &= ~0x800;
		btl_eve_work_init(app);
		shared_data.gamPha = 37;
	}

	/// <summary>
	/// One step of the experience count: loop_exp_point (all on a tap) leaves the earned amount
	/// and goes off each member's to-next-level count; a count at or below 0 is a level up, and
	/// the next level's amount (ply_next_lv) is added back. Level 98 is the last. Members down or
	/// without experience (btl_chr_flg 524288) take nothing.
	/// </summary>
	private void btl_main_exp_loop(GameLib app, bool all)
	{
		int i, chr, lv, d;
		d = app.loop_exp_point;
		if (d <= 0) {
			d = 1;
		}
		if (all) {
			d = app.btl_get_exp + app.btl_get_exp_bonus;
		}
		if (app.btl_get_exp >= d) {
			app.btl_get_exp -= d;
		} else {
			int rest = d - app.btl_get_exp;
			app.btl_get_exp = 0;
			if (rest > app.btl_get_exp_bonus) {
				rest = app.btl_get_exp_bonus;
			}
			app.btl_get_exp_bonus -= rest;
		}
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			chr = app.scr_hensu[269 + i];
			if (chr < 0 || app.scr_hensu[394 + chr] <= 0 || (app.btl_chr_flg[i] & 524288) != 0) {
				continue;
			}
			sint_add(app, app.scr_hensu, 746 + chr * 2, -d);
			while (sint_get(app, app.scr_hensu, 746 + chr * 2) <= 0) {
				lv = app.scr_hensu[738 + chr] + app.lvup_cnt[0][i];
				if (lv >= 98) {
					sint_set(app, app.scr_hensu, 746 + chr * 2, 0);
					break;
				}
				app.lvup_cnt[0][i]++;
				sint_add(app, app.scr_hensu, 746 + chr * 2, ply_next_lv[lv + 1]);
			}
		}
	}

	/// <summary>
	/// The skill points of the battle go into the element ranks of the members who fought, as
	/// btl_pha_result_ini_set does at once for the members outside it: each point is one step of
	/// experience for the first element (872) and, unless the accessory is of kind 3, the second
	/// (873), within their caps (lv_up_cap_chk). The rank ups found (magic_lv_up_chk) wait in
	/// lvup_cnt[0] and [1] for the screen to apply them one by one.
	/// </summary>
	private void btl_main_rank_up_set(GameLib app)
	{
		int i, j, chr, skl1, skl2;
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			app.lvup_cnt[0][i] = app.lvup_cnt[1][i] = 0;
			app.lvup_ani[0][i] = app.lvup_ani[1][i] = 0;
			chr = app.scr_hensu[269 + i];
			if (chr < 0 || app.btl_chr_hp[i] <= 0) {
				continue;
			}
			skl1 = app.scr_hensu[872 + chr * 3];
			skl2 = app.scr_hensu[873 + chr * 3];
			for (j = 0; j < app.btl_get_skill_point + app.btl_get_skill_point_bonus; j++) {
				if (skl1 != -1 && lv_up_cap_chk(app, chr, app.scr_hensu[896 + chr + skl1 * 8] + app.lvup_cnt[0][i] + 1, 0) == 0) {
					app.scr_hensu[426 + chr + skl1 * 8]++;
					app.lvup_cnt[0][i] += (sbyte)magic_lv_up_chk(app, chr, skl1, app.lvup_cnt[0][i], 0);
				}
				if (skl2 != -1 && app.scr_hensu[530 + chr] != -1 && item_dat_tbl[app.scr_hensu[530 + chr]][1] != 3 &&
					lv_up_cap_chk(app, chr, app.scr_hensu[896 + chr + skl2 * 8] + app.lvup_cnt[1][i] + 1, 1) == 0) {
					app.scr_hensu[426 + chr + skl2 * 8]++;
					app.lvup_cnt[1][i] += (sbyte)magic_lv_up_chk(app, chr, skl2, app.lvup_cnt[1][i], 1);
				}
			}
			bskill_master_chk(app, i, 1);
		}
	}

	/// <summary>
	/// A tap during the rank ups applies those still waiting at once, as the screen would.
	/// </summary>
	private void btl_main_rank_up_end(GameLib app)
	{
		int i, k, chr, skl;
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			chr = app.scr_hensu[269 + i];
			if (chr < 0) {
				continue;
			}
			for (k = 0; k < 2; k++) {
				skl = app.scr_hensu[872 + k + chr * 3];
				while (app.lvup_cnt[k][i] > 0 && skl != -1) {
					app.lvup_cnt[k][i]--;
					app.scr_hensu[896 + chr + skl * 8] += 1;
					if ((app.scr_hensu[896 + chr + skl * 8] % 2) == 0) {
						bonus_status_up(app, skl, chr);
					}
					magic_master_chk(app, i, skl);
				}
				app.lvup_cnt[k][i] = 0;
				app.lvup_ani[k][i] = 0;
			}
		}
	}
}
