/*
 * Drives the per-frame movement of map characters, using per-character arrays in GameLib indexed
 * by num, with app.plyIdx marking the player. gchr_think runs once per character per frame. It
 * steps the character toward its target through gchr_move_add, advances any spin, angle, blink,
 * fade or jump, finishes a push, and only when all of that is idle loads the next waypoint from
 * the move_* path tables. gchr_move turns a direction code into a new target after tile tests with
 * hit_chk, hit_chk2 and get_muki_atr, and can start a push of another character. talk_chk and
 * worp_hit_chk find characters or warp areas at or next to a position.
 */
using UnityEngine;



public partial class gameSystem

{

	/// <summary>
	/// Returns gchr_move_add's result (2 arrived, 255 still moving or waiting), 0 when nothing was
	/// pending, or 2 early when a push starts an event. moveDone stays 1 only if nothing was
	/// pending or something just finished, so a waypoint is never loaded in the middle of a step.
	/// </summary>
	private int gchr_think(gameSystem.GameLib app, int num, int flg) 

	{

		int step;

		int result;

		short deg;

		int plyDis;

		int moveIdx;

		int moveDone = 1;

		// moveIdx is the character's slot in the move_* path tables, or -1 when it has no scripted
		// path; every later move_* access is guarded by that test.
		moveIdx = move_chr_chk(app, num);

		app.gchr_bef_x[num] = app.gchr_x[num];

		app.gchr_bef_y[num] = app.gchr_y[num];

		result = 0;

		plyDis = sub_dis_get(app, app.gchr_x[num], app.gchr_y[num], app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);

		// Enters the active branch on any pending motion: off target, jumping, blinking, spinning,
		// cycling angle, or an alpha fade still running.
		if (app.gchr_x[num] != app.gchr_object_x[num] || app.gchr_y[num] != app.gchr_object_y[num] || app.gchr_old_z[num] != 0 || app.gchr_add_pru_cnt[num] != 0 || app.gchr_rot_add[num] != 0 || app.gchr_ang_idx[num] != 0 || move_char_exec_chk(app, moveIdx, num) != 0) {

			moveDone = 0;

			result = gchr_move_add(app, num);

			app.gchr_stp_cnt[num] = 0;

			// The pushed block has reached its destination: special kinds 5 and 6 get
			// sai_change_set first, then its variables are applied, and moveDone lets the push end
			// in this same frame.
			if (app.pshChr == num && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num]) {

				if (app.gchr_spc[num] == 5 || app.gchr_spc[num] == 6) {

					sai_change_set(app, num);

				}

				sp_chr_hensu_set(app, num);

				moveDone = 1;

			}

			// gchr_add_pru flips between 3 and 0 each frame, and the count drops each frame it is
			// 0. Example, count 2 with pru 3: frames give 0, 3 (count 1), 0, then 0 (count 0), so
			// the blink ends after four frames.
			if (app.gchr_add_pru_cnt[num] != 0) {

				if (app.gchr_add_pru[num] == 0) {

					app.gchr_add_pru_cnt[num]--;

					if (app.gchr_add_pru_cnt[num] == 0) {

						app.gchr_add_pru[num] = 0;

					} else {

						app.gchr_add_pru[num] = 3;

					}

				} else {

					app.gchr_add_pru[num] = 0;
				}
			}
			// A rot_add of 1 turns a quarter toward lower facings each frame and any other nonzero
			// value turns higher, wrapping with &3. The spin ends when facing returns to
			// gchr_rot_muki; the waypoint loader sets that to the starting facing, so a spin is a
			// full four-step turn.
			if (app.gchr_rot_add[num] != 0) {

				step = 1;

				if (app.gchr_rot_add[num] == 1) {

					step = -1;

				}

				app.gchr_muki[num] += (sbyte)step;

				app.gchr_muki[num] &= 3;

				// A talk flag of -1 opts out; any other value tracks the facing.
				if (app.gchr_talk_flg[num] != -1) {

					app.gchr_talk_flg[num] = app.gchr_muki[num];

				}

				if (app.gchr_muki[num] == app.gchr_rot_muki[num]) {

					app.gchr_rot_add[num] = 0;

				}

			}

			// ang_idx 1 steps +1 and 2 steps -1, wrapping mod 4. Each return to 0 counts one cycle
			// off gchr_ang_cnt, so a count of 2 gives eight steps.
			if (app.gchr_ang_idx[num] != 0) {

				step = 1;

				if (app.gchr_ang_idx[num] != 1) {

					step = -1;

				}

				app.gchr_ang[num] += (sbyte)step;

				app.gchr_ang[num] &= 3;

				if (app.gchr_ang[num] == 0) {

					app.gchr_ang_cnt[num]--;

					if (app.gchr_ang_cnt[num] <= 0) {

						app.gchr_ang_idx[num] = 0;

					}

				}

			}

			// Advances an alpha fade by one frame.
			move_char_exec(app, moveIdx, num);

			if (app.gchr_old_z[num] != 0) {

				// gchr_old_z packs the jump type in the tens and the bounces left in the units,
				// e.g. 23 is type 2 with 3 bounces.
				int jumpType = app.gchr_old_z[num] / 10;

				int jumpCount = app.gchr_old_z[num] % 10;

				// gchr_bef_z is the spin while airborne: 1 turns toward lower facings, other
				// nonzero values higher, one quarter per frame.
				if (app.gchr_bef_z[num] != 0) {

					step = 1;

					if (app.gchr_bef_z[num] == 1) {

						step = -1;

					}

					app.gchr_muki[num] += (sbyte)step;

					app.gchr_muki[num] &= 3;

				}

				// pyon_spd_tbl[type][1] is subtracted from the vertical speed gchr_object_z each
				// frame, and the height gchr_z then moves by that speed.
				app.gchr_object_z[num] -= pyon_spd_tbl[jumpType][1];

				app.gchr_z[num] += app.gchr_object_z[num];

				// On landing the height is clamped to 0 and a bounce is counted. The start speed
				// gchr_make_z relaunches the character until no bounces remain, then old_z becomes
				// 0 and this block stops; 23 landing becomes 22.
				if (app.gchr_z[num] <= 0) {

					app.gchr_z[num] = 0;

					jumpCount--;

					if (jumpCount > 0) {

						app.gchr_object_z[num] = app.gchr_make_z[num];

					} else {

						jumpType = jumpCount = 0;

					}

					app.gchr_old_z[num] = jumpType * 10 + jumpCount;

				}

			} else if (moveIdx != -1 && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num] && app.gchr_add_pru_cnt[num] == 0 && app.gchr_rot_add[num] == 0 && app.gchr_ang_idx[num] == 0) {

				// The character reached its target with a path and nothing animating. On a moving
				// floor that is moving, the current waypoint is rewritten to the reached position.
				int yukaIdx = mov_yuka_ctrl_idx_get(app, num);

				if (yukaIdx != -1) {

					if (app.mov_yuka_x[yukaIdx] != 0 || app.mov_yuka_y[yukaIdx] != 0) {

						app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]] = app.gchr_object_x[num];

						app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]] = app.gchr_object_y[num];

					}

				}

				// Counts as done unless a fade is still running.
				if (move_char_exec_chk(app, moveIdx, num) == 0) {

					moveDone = 1;
				}

			}

			// Encounters are checked only when the player stands on its target and not on a moving
			// floor.
			if (num == app.plyIdx && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num] && mov_yuka_chk(app, app.plyIdx) == 0) {

				encounter_chk(app);

			}

		}

		// gchr_flg bit 2 suspends auto-walking, push handling and path advance.
		if (moveDone != 0 && (app.gchr_flg[num] & 2) == 0) {

			// Move types from 10 to KEY_DIR_1 keep walking one 60-unit step in their last move
			// direction whenever they are idle.
			if (app.gchr_move_type[num] >= 10 && app.gchr_move_type[num] <= KEY_DIR_1) {

				gctrl_gchr_move(app, num, app.gchr_move_muki[num], 60, 1, app.gchr_spd[num], 60);

			}

			// The push has ended: clear pshChr, turn facing 1 to 0, and look for a character at
			// the block's destination to start a push event.
			if (app.pshChr == num) {

				if (app.gchr_muki[num] == 1) {

					app.gchr_muki[num] = 0;

				}

				app.pshChr = -1;

				int pushTarget = chr_idx_search(app, num, app.gchr_object_x[num], app.gchr_object_y[num], 0);

				if (pushTarget != -1) {

					// Sets the event inputs. scr_hensu[KEY_DIR_1] is 5 plus the image number minus
					// 81 for kinds 5 and 6 (image 83 gives 7), else 3, and scr_hensu[11] is the
					// pushed character. Returning 2 skips path advance.
					app.scr_flg[10] = 2;

					if (app.gchr_spc[num] == 5 || app.gchr_spc[num] == 6) {
						int imageOfs = app.gchr_image_num[num] - 81;

						app.scr_hensu[KEY_DIR_1] =

(short)(5 + imageOfs);

					} else {


						app.scr_hensu[KEY_DIR_1] = 3;

					}

					app.scr_hensu[11] = (short)num;

					if (	Scr_event_go_chk(app,(short) pushTarget)){return 2;

					}

				}

			}

			// -513 equals ~512, so this clears only bit 512.
			app.gchr_flg[num] &= -513;

			// Paths do not advance while the character is on a moving floor.
			if (moveIdx != -1 && mov_yuka_chk(app, num) == 0) {

				// Wait frames from the previous waypoint are spent before the next one loads.
				if (app.move_wait_time[moveIdx] > 0) {

					app.move_wait_time[moveIdx]--;


				} else if (app.move_pos_idx[moveIdx] < app.move_pos_cnt[moveIdx]) {

					int changed = 0;


					// The waypoint's position becomes the new target; gchr_move_add takes the
					// steps on later frames.
					app.gchr_object_x[num] = app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];

					app.gchr_object_y[num] = app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];

					if (num == app.plyIdx) {

						app.ply_old_x = app.gchr_object_x[num];

						app.ply_old_y = app.gchr_object_y[num];

					}

					// A jump waypoint places the character on the target at once. For the player,
					// a quick save is requested when scr_hensu[261] is 0. If a view region holds
					// the character and it falls outside the region's bounds, scr_flg[KEY_DIR_1]
					// is cleared before char_view_change.
					if (app.move_jmp[moveIdx][app.move_pos_idx[moveIdx]] != 0) {

						app.gchr_x[num] = app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];

						app.gchr_y[num] = app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];

						gctrl_play_pos_set(app, num);

						if (num == app.plyIdx && app.scr_hensu[261] == 0) {

							app.q_save_flg = true;

						}

						int viewIdx = v2_chr_view_chk(app, num);

						if (viewIdx != -1) {

							if (app.v2_scr_min_x[viewIdx] > app.gchr_x[num] || app.v2_scr_max_x[viewIdx] < app.gchr_x[num] || app.v2_scr_min_y[viewIdx] > app.gchr_y[num] || app.v2_scr_max_y[viewIdx] < app.gchr_y[num]) {

								app.scr_flg[KEY_DIR_1] = 0;

							}

							char_view_change(app, num);

							changed = 1;
						}

					}

					app.gchr_spd[num] = app.move_spd[moveIdx][app.move_pos_idx[moveIdx]];

					app.gchr_ang[num] = app.move_ang[moveIdx][app.move_pos_idx[moveIdx]];

					// Facing comes from the waypoint unless flag 128 locks it; flg2 bit 8
					// overrides the lock.
					if ((app.gchr_flg[num] & 128) == 0 || (app.gchr_flg2[num] & 8) != 0) {

						// 127 means face the target. The angle from sub_deg_get is offset by
						// KEY_DIR_SC_DN and cut into quarter turns. This is skipped when already
						// standing on the waypoint.
						if (app.move_muki[moveIdx][app.move_pos_idx[moveIdx]] == 127) {

							if (app.gchr_x[num] != app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]] || app.gchr_y[num] != app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]]) {

								deg = sub_deg_get(app, app.gchr_x[num], app.gchr_y[num], app.gchr_object_x[num], app.gchr_object_y[num]);

								app.gchr_muki[num] = (sbyte)((deg + KEY_DIR_SC_DN) / 90 & 3);

								if (app.gchr_talk_flg[num] != -1) {

									app.gchr_talk_flg[num] = app.gchr_muki[num];

								}

								gctrl_play_muki_set(app, num);

								changed = 1;
							}

						} else {

							app.gchr_muki[num] = app.move_muki[moveIdx][app.move_pos_idx[moveIdx]];

							if (app.gchr_talk_flg[num] != -1) {

								app.gchr_talk_flg[num] = app.gchr_muki[num];

							}

							gctrl_play_muki_set(app, num);

							changed = 1;
						}

					}

					app.move_wait_time[moveIdx] = app.move_wait[moveIdx][app.move_pos_idx[moveIdx]];

					// The set bits are ORed in; the KEY_DIR_20 bit also calls set_hit_atr with
					// false on the old position.
					if (app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]] != 0) {

						app.gchr_flg[num] |= app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]];

						if ((app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]] & KEY_DIR_20) != 0) {

							set_hit_atr(app, app.gchr_old_x[num], app.gchr_old_y[num], app.gchr_atr_size_x[num], app.gchr_atr_size_y[num], false);

							changed = 1;
						}
					}

					if (app.move_flg_clr[moveIdx][app.move_pos_idx[moveIdx]] != 0) {

						app.gchr_flg[num] &= ~app.move_flg_clr[moveIdx][app.move_pos_idx[moveIdx]];

						changed = 1;
					}

					int work, pyonIdx;


					sbyte alpha, alphaTime;


					// A jump count wins over a spin in the same waypoint, and move_pyon_rot then
					// becomes the airborne spin. The start speed goes into both object_z and
					// make_z so every bounce relaunches at that speed.
					if (app.move_pyon_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0) {

						app.gchr_old_z[num] = app.move_pyon_cnt[moveIdx][app.move_pos_idx[moveIdx]];

						pyonIdx = app.gchr_old_z[num] / 10;
						int[] zArr=app.gchr_object_z;
						int zIdx=
num;
						int zVal;
						app.gchr_make_z[num] = zVal = pyon_spd_tbl[pyonIdx][0];

						zArr[zIdx]=zVal;


						app.gchr_bef_z[num] = app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]];

						changed = 1;


					} else if (app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]] != 0) {

						app.gchr_rot_add[num] = app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]];

						app.gchr_rot_muki[num] = app.gchr_muki[num];

						changed = 1;
					}

					// The angle cycle starts from 0; a move_ang of 3 selects the decreasing
					// direction.
					if (app.move_ang_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0) {

						app.gchr_ang_cnt[num] = app.move_ang_cnt[moveIdx][app.move_pos_idx[moveIdx]];

						app.gchr_ang_idx[num] = 1;

						if (app.move_ang[moveIdx][app.move_pos_idx[moveIdx]] == 3) {

							app.gchr_ang_idx[num] = 2;

						}

						app.gchr_ang[num] = 0;

						changed = 1;


					}

					// The blink starts at 3 so that its first frame turns it off.
					if (app.move_pru_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0) {

						app.gchr_add_pru_cnt[num] = app.move_pru_cnt[moveIdx][app.move_pos_idx[moveIdx]];

						app.gchr_add_pru[num] = 3;

						changed = 1;
					}

					// -1 means no alpha change. Any running fade is cancelled, then alpha is set
					// at once or a fixed-point fade starts. The speed is truncated: a gap of 1000
					// over 3 frames gives 333, reaching 999 after three frames, and the clamp in
					// move_char_exec ends it on the fourth.
					if (app.move_alpha[moveIdx][app.move_pos_idx[moveIdx]] != -1) {

						alpha = app.move_alpha[moveIdx][app.move_pos_idx[moveIdx]];

						alphaTime = app.move_alpha_time[moveIdx][app.move_pos_idx[moveIdx]];

						app.move_alpha_spd[moveIdx] = 0;

						if (alphaTime <= 0) {

							app.gchr_alpha[num] = alpha;


						} else if (app.gchr_alpha[num] != alpha) {

							app.move_alpha_obj[moveIdx] = alpha << KEY_DIR_0;

							app.move_alpha_now[moveIdx] = app.gchr_alpha[num] << KEY_DIR_0;

							app.move_alpha_spd[moveIdx] = (app.move_alpha_obj[moveIdx] - app.move_alpha_now[moveIdx]) / alphaTime;

							changed = 1;
						}

					}

					if (app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][0] != 0) {

						// The low byte of parameter 0 is the effect id. For KEY_DIR_5, parameter 6
						// is shifted by KEY_DIR_4, parameter 5 by 8, and both are joined with
						// parameter 3's low byte.
						if ((app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][0] & 255) == KEY_DIR_5) {

							work = (app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][6] & 255) << KEY_DIR_4 | (app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][5] & 255) << 8 | app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][3] & 255;


						} else {

							work = app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][3] & 255;
						}

						efe_set(app, app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][0] & 255, app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][1] & 255, app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][2] & 255, work, app.move_efe_para[moveIdx][app.move_pos_idx[moveIdx]][4] & 255);

					}

					// 99 in parameter 0 means no sound.
					if (app.move_snd_para[moveIdx][app.move_pos_idx[moveIdx]][0] != 99) {

						scr_snd_req(app, app.move_snd_para[moveIdx][app.move_pos_idx[moveIdx]][0] & 255, app.move_snd_para[moveIdx][app.move_pos_idx[moveIdx]][1] & 255);
					}

					work = 0;
					// The loop runs once, so only entry 0 of the flag and variable sets is used;
					// -1 marks an unused entry.
					for (; work < 1; work++) {

						if (app.move_fset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0] != -1) {

							scr_flg_set(app, app.move_fset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0], app.move_fset_para[moveIdx][app.move_pos_idx[moveIdx]][work][1]);

						}

						if (app.move_hset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0] != -1) {

							scr_hensu_set(app, app.move_hset_para[moveIdx][app.move_pos_idx[moveIdx]][work][0], app.move_hset_para[moveIdx][app.move_pos_idx[moveIdx]][work][1]);
						}

					}

					work = 0;
					// Only command 86 is acted on; it starts vibration for the time in parameter
					// 1.
					for (; work < 1; work++) {

						short cmd = app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][work][0];


						if (cmd != 86) {

							continue;
						}

						vib_time_set(app, app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][work][1]);

						continue;
					}

					app.move_pos_idx[moveIdx]++;

					// The path ends at once if the last waypoint changed nothing, set no wait,
					// does not loop, and the character already stands on its target. Otherwise the
					// next idle frame loops it or ends it below.
					if (changed == 0 && app.move_lop_flg[moveIdx] == 0 && app.move_wait_time[moveIdx] == 0 && app.move_pos_idx[moveIdx] >= app.move_pos_cnt[moveIdx] && app.gchr_object_x[num] == app.gchr_x[num] && app.gchr_object_y[num] == app.gchr_y[num]) {

						move_chr_kill(app, num);


					}

				} else if (app.move_lop_flg[moveIdx] != 0) {

					// Looping paths restart at waypoint 0.
					app.move_pos_idx[moveIdx] = 0;

				} else {

					move_chr_kill(app, num);
				}


			}

		}

		return result;
	}

	/// <summary>
	/// Returns 1 while this path slot's fade is running, which keeps gchr_think in its active
	/// branch.
	/// </summary>
	private int move_char_exec_chk(gameSystem.GameLib app, int moveChrIdx, int num) {

		int ret = 0;

		if (moveChrIdx != -1 && app.move_alpha_spd[moveChrIdx] != 0) {

			ret = 1;


		}

		return ret;


	}

	/// <summary>
	/// Adds the speed to the fade accumulator. Once the target is reached or passed in the travel
	/// direction, it snaps to the target and stops. The alpha is the accumulator divided by 4096.
	/// </summary>
	private void move_char_exec(gameSystem.GameLib app, int moveChrIdx, int num) {

		if (moveChrIdx != -1 && app.move_alpha_spd[moveChrIdx] != 0) {

			app.move_alpha_now[moveChrIdx] += app.move_alpha_spd[moveChrIdx];

			if ((app.move_alpha_spd[moveChrIdx] < 0 && app.move_alpha_now[moveChrIdx] <= app.move_alpha_obj[moveChrIdx]) || (app.move_alpha_spd[moveChrIdx] > 0 && app.move_alpha_now[moveChrIdx] >= app.move_alpha_obj[moveChrIdx])) {

				app.move_alpha_now[moveChrIdx] = app.move_alpha_obj[moveChrIdx];

				app.move_alpha_spd[moveChrIdx] = 0;

			}

			app.gchr_alpha[num] = (sbyte) (app.move_alpha_now[moveChrIdx] / 4096f);


		}

	}

	/// <summary>
	/// Moves num by movesize in direction code at the given speed. flg 2 ignores direction-blocking
	/// attributes, and a chrSiz above 1 skips the tile tests.
	/// </summary>
	private void gchr_move(gameSystem.GameLib app,int num, sbyte code, short movesize, int flg, int speed, int chrSiz) {

		int hit = 0;

		int mukiAtr = 0;

		int hit2;

		int chrIdx;

		short newX;
		short newY;

		short chkX;

		short chkY;

		short slant = 0;

		short disX;
		short disY;

		sbyte dispMuki;
		int dir = 0;
		int addX = 0;
		int addY = 0;

		// A negative code repeats the last move. -2 also zeroes size and speed, so only facing is
		// refreshed and the collision block is skipped.
		if (code < 0) {

			if (code == -2) {

				movesize = 0;

				speed = 0;

			}

			code = app.gchr_old_move[
num];



		}

		app.gchr_spd[num] = (short) speed;

		newX = app.gchr_x[num];

		newY = app.gchr_y[num];

		// Cases 0 to 3 move +x, -y, -x and +y. Cases 4 to 7 are diagonals whose facing becomes 0
		// or 2, with slant giving the sign of the vertical part.
		if ((code & KEY_DIR_4) == 0) {

			dir = code & KEY_DIR_3 ;

			switch (code & KEY_DIR_3){

			case 0:

				newX += movesize;

				chkX = (short)(newX + movesize);

				addX = movesize;

				break;

			case 1:

				newY -= movesize;

				chkY = newY;

				addY = -movesize;

				break;

			case 2:

				newX -= movesize;

				chkX = newX;

				addX = -movesize;

				break;

			case 3:

				newY += movesize;

				chkY = (short)(newY + movesize);

				addY = movesize;

				break;

			case 4:

				newX += movesize;

				newY -= movesize;

				code = 0;

				slant = -1;

				break;

			case 5:

				newX -= movesize;

				newY -= movesize;

				code = 2;

				slant = -1;

				break;

			case 6:

				newX -= movesize;

				newY += movesize;

				code = 2;

				slant = 1;

				break;

			case 7:

				newX += movesize;

				newY += movesize;

				code = 0;

				slant = 1;
				break;

			}

		}

		app.gchr_move_muki[
num] = (sbyte) (code & KEY_DIR_3);

		// Flag 128 locks the visible facing; the move direction is still recorded.
		if ((app.gchr_flg[
num] & 128) == 0) {

			app.gchr_muki[num] = (sbyte) (code & KEY_DIR_3);

		}

		dispMuki = app.gchr_muki[num];

		if ((app.gchr_flg[
num] & 3072) != 0) {

			dispMuki = app.gchr_move_muki[
num];



		}

		// Collision tests and the commit run only for directional codes with a nonzero speed.
		if ((code & KEY_DIR_4) == 0 && speed != 0) {

			code &= KEY_DIR_3 ;

			if (chrSiz > 1) {

			} else {

				chkY = newY;

				chkX = newX;

				if (app.gchr_move_muki[num] == 0) {

					chkX = (short)(newX + movesize);

				} else if (app.gchr_move_muki[num] == 3) {

					chkY = (short) (newY + movesize);

				}

				// hit is taken at the destination, and mukiAtr keeps only the bits that matter for
				// this move direction.
				hit = hit_chk(app, newX, newY, 0, 0);

				mukiAtr = get_muki_atr(app, hit, app.gchr_move_muki[num]);

				// When scr_flg[KEY_DIR_25] is set, the player is tested against map patterns
				// instead. Modes 1 and 4 pass only onto patterns KEY_DIR_ASTER to KEY_DIR_ANA_ALL
				// with no blocking character there; other modes block only pattern 60. 85 sets
				// every bit the later (hit & 85) test reads.
				if (num == app.plyIdx && app.scr_flg[KEY_DIR_25] != 0) {

					if (app.scr_flg[KEY_DIR_25] == 1 || app.scr_flg[KEY_DIR_25] == 4) {

						int hitChr =

chr_idx_search(app, app.plyIdx, newX, newY, 0);

						if (hitChr == -1 || app.gchr_char_type[hitChr] == 2 || app.gchr_char_type[hitChr] == 11 || app.gchr_char_type[hitChr] == KEY_DIR_0) {

							hit2 = hit_chk2(app, newX, newY, 0, 0);

							if (hit2 >= KEY_DIR_ASTER && hit2 <= KEY_DIR_ANA_ALL) {

								hit = mukiAtr = 0;

							} else {

								hit = 85;
							}

						} else {



							hit = 85;

						}

					} else {

						hit = hit_chk2(app, newX, newY, 0, 0);

						if (hit >= 60 && hit <= 60) {

							hit = 85;

						} else {

							hit = mukiAtr = 0;
						}

					}

				}

				// Type 1 characters also get the 170 bits for an off-map search result or a type 2
				// or KEY_DIR_0 character at the destination.
				if (app.gchr_char_type[num] == 1 && (hit & 170) == 0) {

					chrIdx = chr_idx_search(app, num, newX, newY, 0);

					if (chrIdx == SYS_KEY_BUTTON_ON || (chrIdx != -1 && (app.gchr_char_type[chrIdx] == 2 || app.gchr_char_type[chrIdx] == KEY_DIR_0))) {

						hit |= 170;

					}

				}

			}

			// The mukiAtr bits in 10 block this direction, unless flg is 2 or the character type
			// is 2, 9, 10, 11 or KEY_DIR_0.
			if ((mukiAtr & 10) == 0 || flg == 2 || (app.gchr_char_type[num] == 2 || app.gchr_char_type[num] == 9 || app.gchr_char_type[num] == 10 || app.gchr_char_type[num] == 11 || app.gchr_char_type[num] == KEY_DIR_0)) {

				// Any 85 bit blocks the move unless flag 262144 is set.
				if ((hit & 85) == 0 || (app.gchr_flg[num] & 262144) != 0) {

					// SYS_KEY_BUTTON_ON is hit_chk's off-map value, so the call returns without
					// counting a bump.
					if (hit == SYS_KEY_BUTTON_ON) {

						return;
					}

					if (num == app.plyIdx) {

						app.player_walk_end_flg |= 2;


					}

					// Commits the move: the code is kept for repeat moves, the target is set, and
					// the first step is taken at once.
					app.gchr_old_move[num] = code;

					app.gchr_object_x[num] = newX;

					app.gchr_object_y[num] = newY;

					if (app.gchr_char_type[num] != 2 && app.gchr_char_type[num] != 11 && app.gchr_char_type[num] != KEY_DIR_0) {

						set_hit_atr(app, app.gchr_object_x[num], app.gchr_object_y[num], app.gchr_atr_size_x[num], app.gchr_atr_size_y[num], true);

					}

					gchr_move_add(app, num);

					if (num == app.plyIdx && app.gchr_x[num] == app.gchr_object_x[num] && app.gchr_y[num] == app.gchr_object_y[num] && mov_yuka_chk(app, app.plyIdx) == 0) {

						encounter_chk(app);


					}

				} else {

					// Counts consecutive blocked tries, capped at 80; gchr_think resets the count
					// while moving. The player's input is cleared and warp walking ends.
					if (app.gchr_stp_cnt[num] < 80) {

						app.gchr_stp_cnt[num] += 1;

					}

					if (num == app.plyIdx) {

						app.movKey = 0;

						if (app.worpWalk != 0) {

							app.worpWalk = 1;

							app.player_walk_end_flg |= 4;


						}

					}

				}

			} else if (app.gchr_hp[num] > 0) {

				// The direction is blocked for a living character: the bump is counted and the
				// player may push what it faces.
				if (app.gchr_stp_cnt[num] < 80) {

					app.gchr_stp_cnt[num] += 1;

				}

				if (num == app.plyIdx) {

					app.movKey = 0;

					int talkIdx = talk_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx],

 app.gchr_muki[app.plyIdx], 1);

					// Flags in 192 prevent pushing, and a living type 1 character ahead ends the
					// attempt.
					if (talkIdx != -1 && (app.gchr_flg[app.plyIdx] & 192) == 0) {

						if (app.gchr_char_type[talkIdx] == 1 && app.gchr_hp[talkIdx] > 0) {

							return;
						}

						// Only a type 4 character with nonzero facing can be pushed, and only
						// within a Manhattan distance of 60; 60 across and 0 down qualifies. The
						// block's next cell must give a hit of 0.
						if (app.gchr_char_type[talkIdx] == 4 && app.gchr_muki[talkIdx] != 0) {

							disX = (short) (app.gchr_x[talkIdx] - app.gchr_x[app.plyIdx]);

							if (disX < 0) {

								disX *= -1;

							}

							disY = (short) (app.gchr_y[talkIdx] - app.gchr_y[app.plyIdx]);

							if (disY < 0) {

								disY *= -1;

							}

							disX += disY;
							if (disX <= 60) {

								short plyX = muki_pos_get(app, 0, app.gchr_x[app.plyIdx], code, 60);

								short plyY = muki_pos_get(app, 1, app.gchr_y[app.plyIdx], code, 60);

								newX = muki_pos_get(app, 0, app.gchr_x[talkIdx], code, 60);

								newY = muki_pos_get(app, 1, app.gchr_y[talkIdx], code, 60);

								hit = hit_chk(app, newX, newY, 0, 0);

								if (hit == 0) {

									app.player_walk_end_flg |= 2;

									app.gchr_old_move[num] = code;

									app.gchr_object_x[num] = plyX;

									app.gchr_object_y[num] = plyY;

									set_hit_atr(app, app.gchr_object_x[num], app.gchr_object_y[num], app.gchr_atr_size_x[num], app.gchr_atr_size_y[num], true);

									// think_cnt 1 makes gchr_move_add hold both characters for one
									// call. pshChr marks the block so gchr_think can end the push
									// when it arrives.
									app.gchr_think_cnt[num] = 1;

									app.pshChr = talkIdx;

									app.gchr_think_cnt[app.pshChr] = 1;

									app.gchr_spd[app.pshChr] = KEY_DIR_3;

									app.gchr_ang[app.pshChr] = 0;

									app.gchr_old_move[app.pshChr] = code;

									app.gchr_object_x[app.pshChr] = newX;

									app.gchr_object_y[app.pshChr] = newY;

									set_hit_atr(app, app.gchr_object_x[app.pshChr], app.gchr_object_y[app.pshChr], app.gchr_atr_size_x[app.pshChr], app.gchr_atr_size_y[app.pshChr], true);

								}

							}

						}

					}

				}

			}

		}
	}

	/// <summary>
	/// Steps each axis toward the target by at most gchr_spd. With a target x of 100, x of 90 and
	/// speed 4, x goes 94, 98, then 100. Returns 255 until both axes match, then 2, and sets bit 4
	/// of player_walk_end_flg for the player. A pushed character still holding returns 255 without
	/// moving.
	/// </summary>
	private int gchr_move_add(gameSystem.GameLib app, int num) {

		int ret = 2;

		if (app.pshChr == num && app.gchr_think_cnt[num] != 0) {

			app.gchr_think_cnt[num]--;

			return 255;

		}

		short difX;
		short difY;

short addX = difX = (short)(app.gchr_object_x[num] - app.gchr_x[num]);

short addY = difY = (short)(app.gchr_object_y[num] - app.gchr_y[num]);




		if (addX < 0) {

			addX *= -1;

		}

		if (addY < 0) {

			addY *= -1;

		}

		if (addX > app.gchr_spd[num]) {

			addX = app.gchr_spd[num];

		}

		if (addY > app.gchr_spd[num]) {

			addY = app.gchr_spd[num];

		}

		if (difX < 0) {

			addX *= -1;

		}

		if (difY < 0) {

			addY *= -1;
		}
		 

		app.gchr_x[num] += addX;
		 

		app.gchr_y[num] += addY;

		gctrl_play_pos_set(app, num);

		if (app.gchr_x[num] != app.gchr_object_x[num] || app.gchr_y[num] != app.gchr_object_y[num]) {

			ret =

255;


		}

		if (ret == 2) {

			if (num == app.plyIdx) {

				app.player_walk_end_flg |= 4;

			}
		}

		return ret;
	}

	/// <summary>
	/// Picks the attribute bits of hit that apply to facing muki; facings 0 and 2 merge two fields
	/// each, and any other facing gives 0.
	/// </summary>
	private int get_muki_atr(gameSystem.GameLib app,int hit,int muki) {

		int atr = 0;

		switch (muki) {

		case 0:

			atr = hit >> 2 & KEY_DIR_0 | hit & 3;

			break;

		case 1:

			atr = hit >> 4 & KEY_DIR_3;

			break;

		case 2:

			atr = hit >> 4 & KEY_DIR_0 | hit >> 2 & 3;

			break;

		case 3:

			atr = hit & KEY_DIR_3;
			break;

		}

		return atr;


	}

	private void set_hit_atr(gameSystem.GameLib app,short x,short y,int sizX,int sizY,bool flg) {



	}

	/// <summary>
	/// Converts pixels to map_cel_size cells, offsets them by chrDis toward muki, and stores the
	/// snapped pixel position in hitX and hitY. Returns 255 off the map, else the low byte of
	/// map_data.
	/// </summary>
	private int hit_chk2(gameSystem.GameLib app,short x,short y,sbyte muki,short chrDis) {

		x = muki_pos_get(app, 0, (short) (x / app.map_cel_size), muki, chrDis / app.map_cel_size);

		y = muki_pos_get(app, 1, (short) (y / app.map_cel_size), muki, chrDis / app.map_cel_size);

		app.hitX = (short) (x * app.map_cel_size);

		app.hitY = (short) (y * app.map_cel_size);

		if (x < 0 || x >= app.map_size_x || y < 0 || y >= app.map_size_y) {

			return 255;
		}

		return app.map_data[x][y]

 & 255;


	}

	/// <summary>
	/// Works like hit_chk2 but on a fixed 60-unit grid whose bounds are twice map_size; off the
	/// grid it returns SYS_KEY_BUTTON_ON.
	/// </summary>
	private int hit_chk(gameSystem.GameLib app,short x,short y,sbyte muki,short chrDis) {

		x = muki_pos_get(app, 0, (short) (x / 60), muki, chrDis / 60);

		y = muki_pos_get(app, 1, (short) (y / 60), muki, chrDis / 60);

		app.hitX = (short) (x * 60);

		app.hitY = (short) (y * 60);

		if (x < 0 || x >= app.map_size_x * 2 || y < 0 || y >= app.map_size_y * 2) {

			return SYS_KEY_BUTTON_ON;

		}

		int atr = get_atr_data(app, x * 60, y * 60);

		return atr;


	}

	private short get_atr_data(gameSystem.GameLib app,int x,int y) {

		return 0;


	}

	/// <summary>
	/// Returns 1 on the first scanned cell whose low byte equals ptn. Columns go every second cell
	/// across size_x*2; mode 0 scans every row of size_y*2 and other modes every second row. Size 2
	/// by 1 in mode 0 checks cells (0,0), (0,1), (2,0) and (2,1).
	/// </summary>
	private int map_ptn_chk(gameSystem.GameLib app,int x,int y,int size_x,int size_y,int ptn,int mode) {

		x /= app.map_cel_size;

		y /= app.map_cel_size;

		int ix, iy;

		if (mode == 0) {

			ix = 0;

			for (; ix < size_x * 2; ix += 2) {

				iy = 0;

				for (; iy < size_y * 2; iy++) {

					if ((app.map_data[x + ix][y + iy] & 255) == ptn) {

						return 1;

					}

				}

			}

		} else {

			ix = 0;

			for (; ix < size_x * 2; ix += 2) {

				iy = 0;

				for (; iy < size_y * 2; iy += 2) {

					if ((app.map_data[x + ix][y + iy] & 255) == ptn) {

						return 1;


					}

				}

			}

		}

		return 0;
	}

	/// <summary>
	/// Modes other than 0 and 3 look one 60-unit step ahead. Characters are searched in modes 0, 3
	/// and 5, or when hit has a 170 bit. Modes 0 and 3 accept only types 2, 9, 10, 11 and
	/// KEY_DIR_0; other modes accept only other types.
	/// </summary>
	private int talk_chk(gameSystem.GameLib app,short x,short y,sbyte muki,int mode) {

		if (mode != 0 && mode != 3) {

			x = muki_pos_get(app, 0, x, muki, 60);

			y = muki_pos_get(app, 1, y, muki, 60);
		}

		int hit = hit_chk(app, x, y, 0, 0);

		if (mode == 0 || mode == 3 || mode == 5 || (hit & 170) != 0) {

			int chrIdx = chr_idx_search(app, app.plyIdx, x, y, mode);

			if (chrIdx != -1) {

				if (((mode != 0 && mode != 3 && app.gchr_char_type[chrIdx] != 2 && app.gchr_char_type[chrIdx] != 11 && app.gchr_char_type[chrIdx] != 9 && app.gchr_char_type[chrIdx] != 10 && app.gchr_char_type[chrIdx] != KEY_DIR_0) || ((mode == 0 || mode == 3) && (app.gchr_char_type[chrIdx] == 2 || app.gchr_char_type[chrIdx] == 11 || app.gchr_char_type[chrIdx] == 9 || app.gchr_char_type[chrIdx] == 10 || app.gchr_char_type[chrIdx] == KEY_DIR_0)))) {

					return chrIdx;

				}

			}

		}

		return -1;


	}

	/// <summary>
	/// True when warp i's origin lies strictly within -24 and KEY_DIR_12 of the point on both axes;
	/// a dx of exactly -24 fails.
	/// </summary>
	private bool worp_hani_chk(gameSystem.GameLib app,int x,int y,int i) {

		int dx = app.worp_x[i] - x;

		int dy = app.worp_y[i] - y;

		if (dx > -24 && dx < KEY_DIR_12 && dy > -24 && dy < KEY_DIR_12) {

			return true;

		}

		return false;


	}

	/// <summary>
	/// For the player with scr_flg[KEY_DIR_25] clear, or a type 1 character, finds the first active
	/// warp whose box fully contains the character's box, or in mode 1 is near it. Type 1 gets the
	/// warp index; otherwise worp_hit_idx is set and worp_chr_idx returned. Others reset the warp
	/// character's flags and get -1.
	/// </summary>
	private int worp_hit_chk(gameSystem.GameLib app,int num,short x,short y,int mode) {

		if ((num != app.plyIdx && app.gchr_char_type[num] != 1) || (num == app.plyIdx && app.scr_flg[KEY_DIR_25] != 0)) {

			// worp_chr_idx is -1 on a map without a warp character.
			if (app.worp_chr_idx >= 0) {
				app.gchr_flg[app.worp_chr_idx] = KEY_DIR_5;
			}

			return -1;

		}

		for (int worpIdx = 0; worpIdx < app.worp_chr_cnt; worpIdx++) {

			if (app.worp_flg[worpIdx] != 0) {

				if ((x >= app.worp_x[worpIdx] && x + app.gchr_atr_size_x[num] <= app.worp_x[worpIdx] + app.worp_atr_size_x[worpIdx] && y >= app.worp_y[worpIdx] && y + app.gchr_atr_size_y[num] <= app.worp_y[worpIdx] + app.worp_atr_size_y[worpIdx]) || (mode == 1 && worp_hani_chk(app, x, y, worpIdx))) {

					if (app.gchr_char_type[num] == 1) {

						return worpIdx;
					}

					app.worp_hit_idx = worpIdx;

					return app.worp_chr_idx;

				}

			}

		}

		return -1;


	}

}
