public partial class gameSystem
{
	private int player_main_sub(GameLib app, int num)
	{
		int result = 0;
		return result;
	}

	/// <summary>
	/// Returns 1 when any of three checks passes: save slot 9 nonzero, boots_chk true, or a
	/// positive column 2 for the active bos_war item. The || short-circuits, so when sys_save[9] is
	/// nonzero boots_chk is not called and app.boots_time is not refreshed on this path.
	/// </summary>
	private int speed_max_chk(GameLib app)
	{
		int result = 0;
		if (shared_data.sys_save[9] != 0 || boots_chk(app) || bos_war_item_spc_chk(app, 2) > 0)
		{
			result = 1;
		}
		return result;
	}

	private void boots_ctrl(GameLib app)
	{
		// The party member for the current player slot selects which per-member value at
		// scr_hensu[1416 + member] pays for the timer. A value of zero or less freezes boots_time
		// as it is.
		var member = app.scr_hensu[269 + app.plyIdx];
		if (app.scr_hensu[1416 + member] <= 0)
		{
			return;
		}
		// Countdown example with soubi_status_chk returning 3: a call at 0 reloads 18 and spends
		// nothing, the next 18 calls count 17 down to 0, and the call reaching 0 takes one unit.
		// So one unit goes every 19 calls.
		int time = app.boots_time;
		if (time > 0)
		{
			// When the status check returns 0, the timer is dropped at once and nothing is
			// charged.
			if (soubi_status_chk(app, app.plyIdx, 61440) == 0)
			{
				time = 0;
			}
			else
			{
				time--;
				// A nonzero column 2 on the active bos_war item lets the timer run out without
				// charging the unit. The clamp below keeps the stored value from going negative.
				if (time <= 0 && bos_war_item_spc_chk(app, 2) == 0)
				{
					app.scr_hensu[1416 + member]--;
					if (app.scr_hensu[1416 + member] < 0)
					{
						app.scr_hensu[1416 + member] = 0;
					}
				}
			}
		}
		else
		{
			// The timer reloads only when it has already reached zero. That reload call charges
			// nothing.
			time = soubi_status_chk(app, app.plyIdx, 61440);
			time *= 6;
		}
		app.boots_time = time;
	}

	/// <summary>
	/// Uses the same reload and clear rules as boots_ctrl but never decrements, so a query does not
	/// use up time. It still writes boots_time. Returns false early when the member's value is zero
	/// or less, even if chk_ply_spc would report flag 8.
	/// </summary>
	private bool boots_chk(GameLib app)
	{
		bool result = false;
		var member = app.scr_hensu[269 + app.plyIdx];
		if (app.scr_hensu[1416 + member] <= 0)
		{
			return result;
		}
		int time = app.boots_time;
		if (time > 0)
		{
			if (soubi_status_chk(app, app.plyIdx, 61440) == 0)
			{
				time = 0;
			}
		}
		else
		{
			time = soubi_status_chk(app, app.plyIdx, 61440);
			time *= 6;
		}
		app.boots_time = time;
		if (time > 0 || chk_ply_spc(app, app.plyIdx, 8) != 0)
		{
			result = true;
		}
		// The result is suppressed while scr_msg_wait is 3 or the script lock is held, so
		// speed_max_chk does not see it during those states.
		if (result && (app.scr_msg_wait == 3 || Scr_lock_chk(app)))
		{
			result = false;
		}
		return result;
	}

	private bool spike_chk(GameLib app)
	{
		bool result = false;
		var member = app.scr_hensu[269 + app.plyIdx];
		// A zero timer tries to start a new run. The cost is the status value times 5, and the
		// timer length equals the amount paid. Example: status 2 gives cost 10, so a stored value
		// of 25 drops to 15 and spike_time becomes 10. If the stored value is below the cost,
		// nothing is paid and the timer stays 0.
		if (app.spike_time == 0)
		{
			var cost = soubi_status_chk(app, app.plyIdx, 53248);
			if (cost > 0)
			{
				cost *= 5;
				if (app.scr_hensu[1416 + member] < cost)
				{
					cost = 0;
				}
				app.scr_hensu[1416 + member] -= (short)cost;
				if (app.scr_hensu[1416 + member] < 0)
				{
					app.scr_hensu[1416 + member] = 0;
				}
			}
			app.spike_time = cost;
		}
		else
		{
			// A timer that was already running reports true even if this call brings it to zero.
			// Example: spike_time 1 on entry becomes 0 here, and the method still returns true.
			result = true;
		}
		// A run started above is decremented in the same call, so paying 10 leaves spike_time at 9
		// on return.
		int time = app.spike_time;
		if (time > 0)
		{
			if (soubi_status_chk(app, app.plyIdx, 53248) == 0)
			{
				time = 0;
				app.spike_time = time;
			}
			else
			{
				time--;
				app.spike_time = time;
			}
		}
		if (time > 0 || chk_ply_spc(app, app.plyIdx, 6) != 0)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Clears not_srip_cnt on every call, including the early return. While worpWalkOld is
	/// positive, which gctrl_chara_worp sets to 4 on entry, no key is pushed.
	/// </summary>
	private void srip_spc_key_set(GameLib app)
	{
		app.not_srip_cnt = 0;
		if (app.worpWalkOld > 0)
		{
			return;
		}
		long key = 0L;
		// Directions 0 to 3 map to single bits 64, 1, 128 and 8. Directions 4 to 7 combine two of
		// them, matching move_muki_get2's diagonals. For example, 4 is 64|1 (directions 0 and 1)
		// and 6 is 128|8 (directions 2 and 3).
		switch (app.gchr_move_muki[app.plyIdx])
		{
			case 0:
				{
					key = 64L;
					break;
				}
			case 1:
				{
					key = 1L;
					break;
				}
			case 2:
				{
					key = 128L;
					break;
				}
			case 3:
				{
					key = 8L;
					break;
				}
			case 4:
				{
					key = 65L;
					break;
				}
			case 5:
				{
					key = 129L;
					break;
				}
			case 6:
				{
					key = 136L;
					break;
				}
			case 7:
				{
					key = 72L;
					break;
				}
		}
		// The mask 201 is 128|64|8|1, the union of the four direction bits. Precedence: joy_memo's
		// direction bits first; then joy_chk's bits; then, if only joySripKey had direction bits,
		// the key built from the move direction. Each branch clears joySripKey, and the two lower
		// branches also overwrite shared_data.joy.
		if (app.joy_memo != -1L)
		{
			if ((app.joy_memo & 201L) != 0L)
			{
				spc_key_set(app, app.joy_memo & 201L, 8, 1);
				app.joySripKey = 0L;
			}
			else if (key != 0L && ((app.joy_chk & 201L) != 0L || (app.joySripKey & 201L) != 0L))
			{
				if ((app.joy_chk & 201L) != 0L)
				{
					spc_key_set(app, app.joy_chk & 201L, 8, 1);
					shared_data.joy = app.joy_chk;
					app.joySripKey = 0L;
				}
				else
				{
					spc_key_set(app, key & 201L, 8, 1);
					shared_data.joy = key;
					app.joySripKey = 0L;
				}
			}
		}
	}

	/// <summary>
	/// Snaps the character back to a multiple of spd, capped at 15, on each axis. Example: spd 20
	/// becomes 15, and x 47 gives offset 2, so x becomes 45. C# % keeps the sign, so x -7 with spd
	/// 4 gives offset -3 and moves to -4, toward zero.
	/// </summary>
	private void ply_pos_correct(GameLib app, int num, int spd)
	{
		if (spd > 15)
		{
			spd = 15;
		}
		var offX = app.gchr_x[num] % spd;
		var offY = app.gchr_y[num] % spd;
		if (offX != 0)
		{
			app.gchr_x[num] = app.gchr_object_x[num] -= (short)offX;
			// ply_fmov holds the same position scaled by 65536, so it must be rewritten whenever
			// gchr_x changes or the next fixed-point step would undo the snap.
			app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
		}
		if (offY != 0)
		{
			app.gchr_y[num] = app.gchr_object_y[num] -= (short)offY;
			app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
		}
	}

	/// <summary>
	/// Returns which side of chkNum the character num lies on, using the same codes move_muki_get
	/// gives for the direction from num toward chkNum: 0 means num has smaller x, 2 larger x, 3
	/// smaller y, 1 larger y. Returns -1 when the boxes overlap or neither center line is crossed.
	/// </summary>
	private sbyte line_hit_chk(GameLib app, int num, int chkNum)
	{
		int gchr_atr_size_x = app.gchr_atr_size_x[num] - 1;
		int gchr_atr_size_y = app.gchr_atr_size_y[num] - 1;
		int centerX = app.gchr_object_x[chkNum] + app.gchr_atr_size_x[chkNum] / 2;
		int centerY = app.gchr_object_y[chkNum] + app.gchr_atr_size_y[chkNum] / 2;
		// The horizontal test wins: if num's span covers chkNum's center x but the boxes overlap
		// vertically, -1 is returned without trying the vertical case. Example: chkNum at x 100
		// with width 40 has center 120, so num at x 110 with width 20 covers it.
		if (app.gchr_x[num] <= centerX && app.gchr_x[num] + gchr_atr_size_x >= centerX)
		{
			if (app.gchr_y[num] >= app.gchr_object_y[chkNum] + (app.gchr_atr_size_y[chkNum] - 1))
			{
				return 1;
			}
			if (app.gchr_y[num] + gchr_atr_size_y <= app.gchr_object_y[chkNum])
			{
				return 3;
			}
		}
		else if (app.gchr_y[num] <= centerY && app.gchr_y[num] + gchr_atr_size_y >= centerY)
		{
			if (app.gchr_x[num] >= app.gchr_object_x[chkNum] + (app.gchr_atr_size_x[chkNum] - 1))
			{
				return 2;
			}
			if (app.gchr_x[num] + gchr_atr_size_x <= app.gchr_object_x[chkNum])
			{
				return 0;
			}
		}
		return -1;
	}

	/// <summary>
	/// Picks the dominant axis. Only a strictly larger |dy| gives 3 (dstY greater) or 1; ties and
	/// equal points fall to the x test. Example: a delta of (5, -5) returns 0, and identical points
	/// also return 0.
	/// </summary>
	private sbyte move_muki_get(GameLib app, short srcX, short srcY, short dstX, short dstY)
	{
		short dx = (short)(dstX - srcX);
		short dy = (short)(dstY - srcY);
		if (dx < 0)
		{
			dx *= -1;
		}
		if (dy < 0)
		{
			dy *= -1;
		}
		sbyte result;
		if (dx < dy)
		{
			if (dstY > srcY)
			{
				result = 3;
			}
			else
			{
				result = 1;
			}
		}
		else if (dstX < srcX)
		{
			result = 2;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Any move with both deltas nonzero is diagonal, however small one side is. Example: a delta
	/// of (3, -1) gives 4, not 0. Diagonals are 4 for +x/-y, 5 for -x/-y, 6 for -x/+y and 7 for
	/// +x/+y. Pure axis moves fall back to move_muki_get's rules.
	/// </summary>
	private sbyte move_muki_get2(GameLib app, short srcX, short srcY, short dstX, short dstY)
	{
		short dx = (short)(dstX - srcX);
		short dy = (short)(dstY - srcY);
		if (dx < 0)
		{
			dx *= -1;
		}
		if (dy < 0)
		{
			dy *= -1;
		}
		sbyte result;
		if (dx != 0 && dy != 0)
		{
			if (dstY > srcY)
			{
				if (dstX < srcX)
				{
					result = 6;
				}
				else
				{
					result = 7;
				}
			}
			else if (dstX < srcX)
			{
				result = 5;
			}
			else
			{
				result = 4;
			}
		}
		else if (dx < dy)
		{
			if (dstY > srcY)
			{
				result = 3;
			}
			else
			{
				result = 1;
			}
		}
		else if (dstX < srcX)
		{
			result = 2;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	private void worp_pos_para_set(GameLib app, int num)
	{
		// Slots 0 and 1 with a negative member index at scr_hensu[269 + num] are skipped entirely.
		if (num < 2 && app.scr_hensu[269 + num] < 0)
		{
			return;
		}
		if (num == app.old_ply_act_num)
		{
			app.old_ply_act_num = -1;
		}
		// Pixel positions are converted to 60-pixel chips for the rectangle test. The map id packs
		// the low 6 bits of scr_hensu[299] above the 2 bits of scr_hensu[300]. Example: 5 and 2
		// give 22.
		var chipX = app.gchr_x[num] / 60;
		var chipY = app.gchr_y[num] / 60;
		var mapId = (app.scr_hensu[299] & 63) << 2 | app.scr_hensu[300];
		var areaCount = 0;
		// fall_area_tbl ends with a row whose column 0 is -1. The search takes the first row whose
		// column 4 equals the map id, whose columns 0 to 3 contain the chip inclusively, and whose
		// column 5 is zero. With no match, area equals areaCount, so fall_worp_tbl is read at the
		// sentinel's index and needs a row there.
		while (fall_area_tbl[areaCount][0] != -1)
		{
			areaCount++;
		}
		int area;
		for (area = 0; area < areaCount; area++)
		{
			if (mapId == fall_area_tbl[area][4] && chipX >= fall_area_tbl[area][0] && chipY >= fall_area_tbl[area][1] && chipX <= fall_area_tbl[area][2] && chipY <= fall_area_tbl[area][3] && fall_area_tbl[area][5] == 0)
			{
				break;
			}
		}
		app.makParCnt = fall_worp_tbl[area][0];
		var fallLock = 0;
		// A pending scr_hensu[1397] is consumed here. It clears bit 2 of scr_hensu[1394] unless
		// bit 64 is set, and marks that the player branch must set mst_lok_fall.
		if (app.scr_hensu[1397] != 0)
		{
			app.scr_hensu[1397] = 0;
			if ((app.scr_hensu[1394] & 64) == 0)
			{
				app.scr_hensu[1394] &= -3;
			}
			fallLock = 1;
		}
		if (app.makParCnt > 0)
		{
			int idx;
			for (idx = 0; idx < 3; idx++)
			{
				app.makParDat[idx] = fall_worp_tbl[area][idx + 1];
			}
			// Counts above 3 mean column 4 is packed the same way as the map id: low 2 bits and
			// then 6 bits. Example: 22 unpacks to map 5 and value 2, and the count is forced to 5.
			if (app.makParCnt > 3)
			{
				var packed = fall_worp_tbl[area][idx + 1];
				var dir = packed & 3;
				var mapNo = packed >> 2 & 63;
				app.makParDat[idx] = mapNo;
				app.makParDat[idx + 1] = dir;
				app.makParCnt = 5;
			}
			if (app.gchr_char_type[num] == 0)
			{
				if ((app.scr_hensu[1394] & 8) != 0)
				{
					app.gchr_flg[app.ply_act_num] |= 16;
					lift_chr_flg_set(app, app.old_ply_act_num);
					app.old_ply_act_num = -1;
				}
				// Fills the scr_hensu[3] and scr_hensu[0] pair, the same slots
				// gctrl_Scr_event_go_chk_sub and ply_getItem_chk write, with the fall target in
				// slot 11.
				app.scr_hensu[11] = (short)num;
				app.scr_hensu[3] = 46;
				app.scr_hensu[0] = 1;
				if (fallLock != 0)
				{
					app.mst_lok_fall = 1;
				}
			}
			else
			{
				app.gchr_flg[num] |= 16;
				lift_chr_flg_set(app, num);
			}
		}
		else
		{
			app.ply_ent_flg = 0;
			chipX = app.gchr_make_x[num];
			chipY = app.gchr_make_y[num];
			if (app.gchr_char_type[num] == 0)
			{
				// Players return to the position saved in scr_hensu[1426]/[1428] and lose 5% of
				// scr_hensu[1414 + member], floored at 1 HP so the fall cannot kill. Example: 240
				// gives 12 damage.
				app.ply_ent_flg = 3;
				chipX = app.scr_hensu[1426 + num];
				chipY = app.scr_hensu[1428 + num];
				int damage = 0;
				var member = app.scr_hensu[269 + num];
				if (member >= 0 && member < 2)
				{
					damage = app.scr_hensu[1414 + member] * 5 / 100;
				}
				app.gchr_hp[num] -= (short)damage;
				if (app.gchr_hp[num] <= 0)
				{
					app.gchr_hp[num] = 1;
				}
				if ((app.scr_hensu[1394] & 128) != 0)
				{
					// num + 1 & 1 gives the other slot of the pair 0/1. With bit 128 of
					// scr_hensu[1394] set, that partner takes the same 5% penalty.
					var partner = num + 1 & 1;
					var partnerMember = app.scr_hensu[269 + partner];
					if (partnerMember >= 0 && partnerMember < 2)
					{
						damage = app.scr_hensu[1414 + partnerMember] * 5 / 100;
						app.gchr_hp[partner] -= (short)damage;
						if (app.gchr_hp[partner] <= 0)
						{
							app.gchr_hp[partner] = 1;
						}
					}
				}
				app.cptDrw |= 2;
				// The controlled player is not moved here. The target is stored in worpPos* and
				// scr_hensu[6] is set to 6, while the other slot is warped at once with
				// ply_ent_flg 3.
				if (num == app.plyIdx)
				{
					app.worpPosX = chipX;
					app.worpPosY = chipY;
					app.worpMuki = app.gchr_muki[num];
					app.worpMap = app.scr_hensu[1424 + app.plyIdx];
					app.scr_hensu[6] = 6;
					app.local_map_jmp = -1;
				}
				else
				{
					gctrl_chara_worp(app, num, (short)chipX, (short)chipY, app.gchr_muki[num]);
				}
			}
			else
			{
				gctrl_chara_worp(app, num, (short)chipX, (short)chipY, app.gchr_muki[num]);
			}
			sp_chr_hensu_set(app, num);
		}
	}

	/// <summary>
	/// Places character num at the given pixel position and resets movement, scroll and view state.
	/// For slots 0 and 1 it also keeps the respawn slots scr_hensu[1426]/[1428] and the facing
	/// bytes in scr_hensu[1613] up to date. ply_ent_flg is consumed and cleared at the end of the
	/// entry block.
	/// </summary>
	private void gctrl_chara_worp(GameLib app, int num, short chipx, short chipy, short muki)
	{
		if (num == app.plyIdx)
		{
			app.ms_lock_cnt = 0;
			fukidasi_ctrl(app, -1);
		}
		if (num < 2)
		{
			app.ply_dam[num] = 0;
			app.old_speed = -1;
			if (num == app.plyIdx)
			{
				app.first_suberi_flg = 0;
			}
			app.chr_ptn_lock_wait[num] = 0;
		}
		app.scr_hensu[1394] &= -33;
		app.next_sroll_init = 2;
		app.scr_x = app.scr_y = -9999;
		app.add_scr_x = app.add_scr_y = 0;
		// Facing is kept to one byte because scr_hensu[1613] packs slot 0's facing in the low byte
		// and slot 1's in the high byte.
		muki &= 255;
		if (num == app.plyIdx)
		{
			spc_key_init(app);
		}
		app.gchr_x[num] = app.gchr_object_x[num] = chipx;
		app.gchr_y[num] = app.gchr_object_y[num] = chipy;
		if (num < 2)
		{
			app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
			app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
			// While bit 2048 of scr_hensu[1394] is clear, an entry flag of 2 or more saves this
			// position as the respawn point. For the controlled player with bit 2 clear, the
			// partner's respawn is saved too. It uses the one-shot worpPosXSub, worpPosYSub and
			// worpMukiSub overrides, which are reset to -1 after use.
			if ((app.scr_hensu[1394] & 2048) == 0)
			{
				if (app.ply_ent_flg >= 2)
				{
					app.scr_hensu[1426 + num] = chipx;
					app.scr_hensu[1428 + num] = chipy;
					if (num == 0)
					{
						app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 65280 | (muki & 255));
					}
					else
					{
						app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 255 | ((muki & 255) << 8));
					}
					if (app.plyIdx == num && (app.scr_hensu[1394] & 2) == 0)
					{
						var subMuki = muki;
						var subX = chipx;
						var subY = chipy;
						if (app.worpMukiSub != -1)
						{
							subMuki = app.worpMukiSub;
							app.worpMukiSub = -1;
						}
						if (app.worpPosXSub != -1)
						{
							subX = (short)app.worpPosXSub;
							subY = (short)app.worpPosYSub;
							app.worpPosXSub = app.worpPosYSub = -1;
						}
						// num is switched to the partner and back so the shared writes below can
						// use the same indexing. It must be switched back before the later code
						// uses num.
						num = num + 1 & 1;
						app.scr_hensu[1426 + num] = subX;
						app.scr_hensu[1428 + num] = subY;
						if (num == 0)
						{
							app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 65280 | (subMuki & 255));
						}
						else
						{
							app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 255 | ((subMuki & 255) << 8));
						}
						app.gchr_muki[num] = app.gchr_move_muki[num] = (sbyte)subMuki;
						num = num + 1 & 1;
					}
				}
			}
			else if (num != app.ply_sub_num || (app.scr_hensu[1394] & 2) == 0)
			{
				chipx = app.scr_hensu[1426 + num];
				app.gchr_x[num] = app.gchr_object_x[num] = chipx;
				chipy = app.scr_hensu[1428 + num];
				app.gchr_y[num] = app.gchr_object_y[num] = chipy;
				if (num == 0)
				{
					muki = (short)(app.scr_hensu[1613] & 255);
				}
				else
				{
					muki = (short)(app.scr_hensu[1613] >> 8 & 255);
				}
			}
		}
		if (app.ply_ent_flg > 0)
		{
			// 2176 is 2048|128. An entry flag of 1 or 2 with both bits clear starts a 4-count
			// entry walk, which also blocks srip_spc_key_set.
			if (num == app.plyIdx && app.ply_ent_flg <= 2 && (app.scr_hensu[1394] & 2176) == 0)
			{
				app.worpWalkOld = app.worpWalk = 4;
			}
			// Flag values below 2 were not saved by the block above, so the controlled player's
			// respawn data is saved here before ply_buf_chg.
			if (app.ply_ent_flg < 2 && num == app.plyIdx)
			{
				if ((app.scr_hensu[1394] & 2048) == 0)
				{
					app.scr_hensu[1426 + num] = chipx;
					app.scr_hensu[1428 + num] = chipy;
					if (num == 0)
					{
						app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 65280 | (muki & 255));
					}
					else
					{
						app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 255 | ((muki & 255) << 8));
					}
					if ((app.scr_hensu[1394] & 2) == 0)
					{
						var subMuki = muki;
						var subX = chipx;
						var subY = chipy;
						if (app.worpMukiSub != -1)
						{
							subMuki = app.worpMukiSub;
							app.worpMukiSub = -1;
						}
						if (app.worpPosXSub != -1)
						{
							subX = (short)app.worpPosXSub;
							subY = (short)app.worpPosYSub;
							app.worpPosXSub = app.worpPosYSub = -1;
						}
						num = num + 1 & 1;
						app.scr_hensu[1426 + num] = subX;
						app.scr_hensu[1428 + num] = subY;
						if (num == 0)
						{
							app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 65280 | (subMuki & 255));
						}
						else
						{
							app.scr_hensu[1613] = (short)(app.scr_hensu[1613] & 255 | ((subMuki & 255) << 8));
						}
						app.gchr_muki[num] = app.gchr_move_muki[num] = (sbyte)subMuki;
						num = num + 1 & 1;
					}
				}
				ply_buf_chg(app, chipx, chipy, 0);
			}
			app.ply_ent_flg = 0;
		}
		app.gchr_muki[num] = app.gchr_move_muki[num] = (sbyte)muki;
		chr_height_set(app, num);
		if (num == app.scr_hensu[1395])
		{
			// With scr_hensu[290] set, the view is first switched to the partner and then to num,
			// so num's view is applied last.
			if (app.scr_hensu[290] != 0)
			{
				app.scr_now_x = app.gchr_x[num + 1 & 1];
				app.scr_now_y = app.gchr_y[num + 1 & 1];
				gctrl_char_view_change(app, num + 1 & 1);
			}
			app.scr_now_x = app.gchr_x[num];
			app.scr_now_y = app.gchr_y[num];
			gctrl_char_view_change(app, num);
			app.player_walk_end_flg = app.player_walk_end_flg_bk;
			app.player_walk_end_flg_bk = 0;
			app.map_rewrite_flg = 1;
			app.view_char = -1;
			app.scr_flg[13] = 0;
			app.flo_ply_sub_flg = 0;
			app.ply_slw_cnt[0] = app.ply_slw_cnt[1] = 0;
			if (app.mag_atk_cnt > 0)
			{
				app.mag_atk_cnt = 0;
			}
			app.cptDrw |= 2;
			if (app.ply_efe_num == 5)
			{
				app.worpWalkOld = app.worpWalk = 0;
			}
			if (app.scr_flg[17] != 0)
			{
				app.scr_flg[17] = 0;
			}
			// Event characters of type 1 with flag bit 1 set go back to their spawn point while
			// scr_flg[15] is zero.
			var chr = app.eveChrCnt - 1;
			while (chr >= 0)
			{
				if (app.gchr_char_type[chr] == 1 && app.scr_flg[15] == 0 && (app.gchr_flg[chr] & 1) != 0)
				{
					app.gchr_x[chr] = app.gchr_object_x[chr] = app.gchr_make_x[chr];
					app.gchr_y[chr] = app.gchr_object_y[chr] = app.gchr_make_y[chr];
					chr_height_set(app, chr);
				}
				chr--;
			}
			for (var i = 0; i < 1; i++)
			{
				app.tama_flg[i] = 0;
			}
		}
		if (num == 0)
		{
			if (app.scr_hensu[1395] == 0)
			{
				// -524289 clears the single bit 524288 in gchr_flg.
				app.ply_efe_num = app.ply_efe_cnt = -1;
				app.gchr_flg[num] &= -524289;
			}
			// A pending old_ply_act_num is moved into ply_act_num and flagged with bit 8.
			if (app.old_ply_act_num != -1)
			{
				app.scr_hensu[1394] |= 8;
				app.ply_act_num = app.old_ply_act_num;
				app.old_ply_act_num = -1;
			}
			if ((app.scr_hensu[1394] & 12) != 0)
			{
				if (app.ply_act_num > 0)
				{
					// The carried character is placed 8 pixels below num's y minus its own height
					// less one. Example: y 300 and height 40 give 269. It faces 3 unless it is
					// character 1.
					chipy = (short)(app.gchr_y[num] + 8 - (app.gchr_atr_size_y[app.ply_act_num] - 1));
					app.gchr_x[app.ply_act_num] = app.gchr_object_x[app.ply_act_num] = chipx;
					app.gchr_y[app.ply_act_num] = app.gchr_object_y[app.ply_act_num] = chipy;
					if (app.ply_act_num != 1)
					{
						muki = 3;
					}
					app.gchr_muki[app.ply_act_num] = app.gchr_move_muki[app.ply_act_num] = (sbyte)muki;
					if (app.ply_act_num < 2)
					{
						app.ply_fmov_x[app.ply_act_num] = app.gchr_x[app.ply_act_num] * 65536;
						app.ply_fmov_y[app.ply_act_num] = app.gchr_y[app.ply_act_num] * 65536;
						app.ply_fmov_muki[app.ply_act_num] = app.gchr_muki[app.ply_act_num];
					}
				}
				else if (app.old_ply_act_num == -1)
				{
					// -1037 is the complement of 1024|8|4, so it clears those three bits of
					// scr_hensu[1394].
					app.scr_hensu[1394] &= -1037;
				}
				else
				{
					app.scr_hensu[1394] |= 8;
					app.ply_act_num = app.old_ply_act_num;
					app.old_ply_act_num = -1;
				}
			}
		}
		if (app.draw_fall_line != 0)
		{
			app.draw_fall_line = 0;
			app.draw_chr_zoom = 100;
			app.chr_eve_fal_siz = -1;
			app.chr_eve_num_sub = -1;
			app.chr_eve_num = -1;
			if (num < 2)
			{
				app.draw_fall_line_fall[num] = 0;
				app.draw_chr_zoom_fall[num] = 100;
			}
		}
		app.now_chr_worp_flg = 1;
		if (num == app.plyIdx)
		{
			map_top_obj_chk(app);
		}
	}

	/// <summary>
	/// Scans event characters from the highest index down, skipping num and any that are off-area,
	/// not alive or have flag 32 set. Returns the first within num's width minus 16 of (x, y), or
	/// -1 when the loop runs out. Example: width 48 gives a reach of 32.
	/// </summary>
	private int chr_touch_chk(GameLib app, int num, short x, short y)
	{
		var chr = app.eveChrCnt - 1;
		while (chr >= 0)
		{
			if (chr == num)
			{
				chr--;
				continue;
			}
			if (chk_scr_area(app, chr, app.gchr_x[chr], app.gchr_y[chr], 0, 0) && gchr_chk_life(app, chr) && (app.gchr_flg[chr] & 32) == 0)
			{
				var dist = sub_dis_get_light(app, x, y, app.gchr_x[chr], app.gchr_y[chr]);
				if (dist < app.gchr_atr_size_x[num] - 16)
				{
					break;
				}
			}
			chr--;
		}
		return chr;
	}

	private void move_lop_end_set(GameLib app, int num)
	{
		var moveIdx = move_chr_chk(app, num);
		if (moveIdx >= 0)
		{
			// Setting the index equal to the count marks the path finished. The object and
			// fixed-point positions are synced so the character stays where it stopped.
			app.move_pos_idx[moveIdx] = app.move_pos_cnt[moveIdx];
			app.gchr_object_x[num] = app.gchr_x[num];
			app.gchr_object_y[num] = app.gchr_y[num];
			app.move_lop_flg[moveIdx] = 0;
			app.move_lop_chr = -1;
			if (num < 2)
			{
				app.ply_fmov_x[num] = app.gchr_x[num] * 65536;
				app.ply_fmov_y[num] = app.gchr_y[num] * 65536;
			}
		}
	}

	private bool gctrl_Scr_event_go_chk(GameLib app, short ev_num)
	{
		return gctrl_Scr_event_go_chk_sub(app, ev_num, 0);
	}

	/// <summary>
	/// A nonzero mode only tests whether an event would fire. scr_move_flg, scr_hensu[2] and [10],
	/// and the saved position at scr_hensu[1408]/[1410] are written in every mode, even when false
	/// is returned.
	/// </summary>
	private bool gctrl_Scr_event_go_chk_sub(GameLib app, short ev_num, sbyte mode)
	{
		bool result = false;
		app.scr_move_flg = 4;
		// scr_flg[36] is set to 1 when an event starts, so this check blocks a second start until
		// it is cleared.
		if ((app.gchr_flg[ev_num] & 536870912) == 0 && app.scr_flg[36] == 0 && app.scr_hensu[3] == 0 && app.gchr_char_type[ev_num] != 1)
		{
			app.scr_hensu[2] = app.scr_hensu[15];
			app.scr_hensu[10] = ev_num;
			app.scr_hensu[1408 + app.plyIdx] = app.gchr_object_x[app.plyIdx];
			app.scr_hensu[1410 + app.plyIdx] = app.gchr_object_y[app.plyIdx];
			var label = scr_action_chk_sub(app, app.scr_label[app.scr_hensu[15]], tbl_make_base[1], tbl_make_makFlg[1], mode);
			if (label >= 0)
			{
				// The byte after the found label decides whether the event goes. Code 22 needs
				// eve_msg_go_chk. Code 4 with set_par_flg zero clears makParCnt in any mode,
				// including check-only calls.
				int code = get_byte_code(app, label + 1);
				if (code != 0)
				{
					sbyte go = 1;
					if (code == 22 && !eve_msg_go_chk(app))
					{
						go = 0;
					}
					if (go == 1)
					{
						if (code == 4 && app.set_par_flg == 0)
						{
							app.makParCnt = 0;
						}
						if (mode == 0)
						{
							app.movKey = 0;
							app.eve_chr_num = ev_num;
							app.scr_hensu[3] = (short)code;
							app.scr_hensu[0] = 2;
							app.scr_flg[36] = 1;
							app.scr_hensu[1398] = (short)app.plyIdx;
							scr_eve_move_suikomi_init(app);
							app.scr_msg_next_cnt = 0;
						}
						result = true;
					}
				}
			}
		}
		return result;
	}

	private void ply_getItem_chk(GameLib app, int num, int x, int y, int item)
	{
		// The item's 12-pixel offset is tested against the player's box with both edges included.
		// num indexes itemDspCnt, not a character.
		x += 12;
		y += 12;
		if (x < app.gchr_x[app.plyIdx] || x > app.gchr_x[app.plyIdx] + app.gchr_atr_size_x[app.plyIdx] || y < app.gchr_y[app.plyIdx] || y > app.gchr_y[app.plyIdx] + app.gchr_atr_size_y[app.plyIdx])
		{
			return;
		}
		// Bit 16384 marks a bos_war item, and the low 12 bits (4095) hold its index.
		if ((item & 16384) != 0)
		{
			item &= 4095;
			bos_war_item_get(app, item);
			snd_req_sub(app, 11, 1);
			app.itemDspCnt[num] = 0;
		}
		else
		{
			var attr = item_dat_tbl[item][0];
			if ((attr & 16) != 0)
			{
				app.selUse = 0;
			}
			else
			{
				item_chk(app, item, 1);
				app.scr_hensu[3] = 59;
				app.scr_hensu[0] = 1;
			}
			snd_req_sub(app, 11, 1);
			app.itemDspCnt[num] = 0;
		}
	}

	private void bos_war_item_init(GameLib app)
	{
		app.bosWarItemGetNum = -1;
		app.bosWarItemGetTim = 0;
		app.bosWarItemGetTimMax = 0;
	}

	/// <summary>
	/// Column 9 is the effect duration. A duration of 0 or less clears any active item, so a later
	/// pickup replaces the earlier one.
	/// </summary>
	private void bos_war_item_get(GameLib app, int item)
	{
		var duration = bos_war_item_stat_tbl[item][9];
		if (duration > 0)
		{
			app.bosWarItemGetNum = (short)item;
			app.bosWarItemGetTim = app.bosWarItemGetTimMax = (short)duration;
		}
		else
		{
			bos_war_item_init(app);
		}
		int value = bos_war_item_stat_tbl[item][7];
		if (value != 0)
		{
			if (value > 0)
			{
				var healed = 0;
				int rate = value;
				var idx = app.plyIdx;
				var member = app.scr_hensu[269 + idx];
				if (member >= 0 && member < 2)
				{
					// Heals column 7 percent of max HP, capped at max. Example: max 200, HP 150
					// and rate 50 give 100, capped to 50. The result is mirrored into
					// scr_hensu[1412 + member]. Negative column 7 values have no effect.
					int maxHp = app.scr_hensu[1414 + member];
					value = maxHp;
					if (app.gchr_hp[idx] < maxHp)
					{
						value = value * rate / 100;
						int hp = app.gchr_hp[idx];
						if (hp + value > maxHp)
						{
							value = maxHp - hp;
						}
						hp += value;
						app.gchr_hp[idx] = (short)hp;
						app.scr_hensu[1412 + member] = app.gchr_hp[idx];
						healed = 1;
					}
				}
				if (healed != 0)
				{
					snd_req_sub(app, 16, 1);
				}
			}
		}
		value = bos_war_item_stat_tbl[item][8];
		if (value != 0)
		{
			if (value > 0)
			{
				var restored = 0;
				int rate = value;
				var idx = app.plyIdx;
				var member = app.scr_hensu[269 + idx];
				if (member >= 0 && member < 2)
				{
					int maxSp = app.scr_hensu[1418 + member];
					value = maxSp;
					if (app.scr_hensu[1416 + member] < maxSp)
					{
						value = value * rate / 100;
						int sp = app.scr_hensu[1416 + member];
						if (sp + value > maxSp)
						{
							value = maxSp - sp;
						}
						sp += value;
						app.scr_hensu[1416 + member] = (short)sp;
						restored = 1;
					}
				}
				if (restored != 0)
				{
					snd_req_sub(app, 16, 1);
				}
			}
			else
			{
				var drained = 0;
				int rate = value * -1;
				var idx = app.plyIdx;
				var member = app.scr_hensu[269 + idx];
				if (member >= 0 && member < 2 && app.scr_hensu[1416 + member] > 0)
				{
					value = app.scr_hensu[1418 + member];
					value = value * rate / 100;
					int sp = app.scr_hensu[1416 + member];
					sp -= value;
					if (sp < 0)
					{
						sp = 0;
					}
					app.scr_hensu[1416 + member] = (short)sp;
					drained = 1;
				}
				if (drained != 0)
				{
					snd_req_sub(app, 16, 1);
				}
			}
		}
	}

	private int bos_war_item_ctrl_now(GameLib app)
	{
		var result = 0;
		// The effect timer pauses while scr_msg_wait is 3 or the script is locked. Drawing and
		// decrementing both use this same test.
		if (app.bosWarItemGetTim > 0 && app.scr_msg_wait != 3 && !Scr_lock_chk(app))
		{
			result = 1;
		}
		return result;
	}

	private void bos_war_item_ctrl(GameLib app)
	{
		if (bos_war_item_ctrl_now(app) != 0)
		{
			app.bosWarItemGetTim--;
			if (app.bosWarItemGetTim <= 0)
			{
				bos_war_item_init(app);
			}
		}
	}

	private void bos_war_item_ckpt_draw(GameLib app)
	{
		if (bos_war_item_ctrl_now(app) == 0)
		{
			return;
		}
		// Example sizes: scale 75 gives sprW 72 * 75 / 36 = 150, iconOffX 27 + 4 = 31 and iconOffY
		// 27 - 8 = 19.
		var scale = 75;
		var sprW = 72 * scale / 36 * 1;
		var sprH = 72 * scale / 36 * 1;
		var iconOffX = 36 * scale / 100 + 4;
		var iconOffY = 36 * scale / 100 - 8;
		var gaugeW = 64;
		const int gaugeH = 4;
		var gaugeX = (screen_width - gaugeW + iconOffX) / 2;
		var gaugeY = screen_height - 24;
		// Fill width in 0 to 64. Example: max 600 gives divisor 600 * 256 / 64 = 2400, so timer
		// 300 fills 76800 / 2400 = 32 pixels. The divisor is max times 4, so it is nonzero
		// whenever max is at least 1.
		var fill = app.bosWarItemGetTim * 256 / (app.bosWarItemGetTimMax * 256 / gaugeW);
		if (app.bosWarItemGetTim > 0 && fill == 0)
		{
			fill = 1;
		}
		__setColor(app, 16777215);
		_fillRect(gaugeX - 2, gaugeY - 2, gaugeW + 4, gaugeH + 4);
		__setColor(app, 65535);
		_fillRect(gaugeX, gaugeY, fill, gaugeH);
		__setColor(app, 0);
		_fillRect(gaugeX + fill, gaugeY, gaugeW - fill, gaugeH);
		var itemNo = app.bosWarItemGetNum;
		// Column 10 picks a 36-pixel cell in a 7-wide grid. Example: icon 9 gives source (72, 36).
		var icon = bos_war_item_stat_tbl[itemNo][10];
		var srcX = icon % 7 * 36 / 1;
		var srcY = icon / 7 * 36 / 1;
		var drawX = gaugeX - iconOffX;
		var drawY = gaugeY - iconOffY + gaugeH;
		SprReq(shared_data.sys_tex_font[2], drawX, drawY, srcX, srcY, 36, 36, 0, 0, sprW, sprH, 0, -1, 0);
		__setColor(app, 16777215);
		var nameNo = bos_war_item_stat_tbl[itemNo][12];
		if (nameNo >= 0)
		{
			drawX = gaugeX;
			drawY = gaugeY - 32;
			_drawString(bos_war_item_name_tbl[nameNo], drawX, drawY);
		}
	}

	/// <summary>
	/// Only item numbers 0 to 4 are read. The -1 stored by bos_war_item_init, or any other number,
	/// yields 0.
	/// </summary>
	private int bos_war_item_spc_chk(GameLib app, int chk_item_work)
	{
		var value = 0;
		var itemNo = app.bosWarItemGetNum;
		if (itemNo >= 0 && itemNo < 5)
		{
			value = bos_war_item_stat_tbl[itemNo][chk_item_work];
		}
		return value;
	}

	/// <summary>
	/// Adds rate percent of dmg and floors at 0. Example: 80 with 25 gives 100, and 80 with -150
	/// gives -40, which becomes 0.
	/// </summary>
	private int bos_war_item_spc_calc(GameLib app, int dmg, int chk_item_work)
	{
		var rate = bos_war_item_spc_chk(app, chk_item_work);
		if (rate != 0)
		{
			dmg += dmg * rate / 100;
			if (dmg < 0)
			{
				dmg = 0;
			}
		}
		return dmg;
	}
}
