/*
 * Runs one frame of thinking for each character and provides the map-collision helpers that its
 * movement relies on. All state lives in parallel arrays on GameLib, indexed by character number.
 * gctrl_gchr_think first decides whether a character runs this frame, using off-screen throttling
 * and player-action modes. It then either steps the character toward gchr_object_x/y or, once the
 * character has arrived, handles knock-back and advances its scripted route, applying each
 * waypoint's facing, wait, flags, hops, spins and command. map_data_get and map_hit_get turn cells
 * into hit values that are compared against the app.atrWlk thresholds. The kakoi list (kakoi_init,
 * then kakoi_req) feeds the enclosure and airship-landing checks.
 */
using UnityEngine;

public partial class gameSystem
{
    //=========================================================================
    //  キャラ思考
    //=========================================================================
    private int gctrl_gchr_think(GameLib app, int num, int flg)
    {
        sbyte		backMuki;
        int			posY, hitIdx, ret, backSpd, sizeMul, spd, rotDir;
        short		deg;
        int			moveIdx, skip;
        // Starts at 1 and is cleared only in the still-moving branch, so the early-return-free
        // idle branches all reach the arrival handling below.
        int			arrived = 1;
        int			distX, distY, rotWait, cmdIdx, jumped, npcIdx, rotVal;

        // Only the value 1 leads to the early exit; -1 marks an off-screen character that was
        // allowed to run on this frame's parity.
        skip = 0;
        // Characters from index 2 upward with char type 1 are frozen completely outside the scroll
        // area, unless they have move type 9 or are the acting character.
        if (num >= 2 && app.gchr_move_type[num] != 9 && app.gchr_char_type[num] == 1 &&
            app.ply_act_num != num && 0 == scroll_area_chk(app, app.gchr_x[num], app.gchr_y[num])) {
            skip = 1;
        }
        if (app.gchr_move_type[num] != 9 && ((app.gchr_flg[num] & (1 << 16)) == 0) && app.gchr_atr_type[num] != 1 &&
            false == chk_scr_area(app, num, app.gchr_x[num], app.gchr_y[num], KEY_ALL_WORK_IDX, 0)) {
            // Off-screen characters run on alternate frames. They are skipped when the parity of
            // game_think_cnt equals the parity of num, so num 5 is skipped on odd counts and runs
            // on even ones.
            if ((app.game_think_cnt & 1) == (num & 1)) {
                skip = 1;
            } else {
                skip = -1;
            }
        }
        moveIdx = move_chr_chk(app, num);
        // Exits with 1 when the character is skipped, not alive, or idle off-screen (flag bit 13
        // clear, no route, not move type 5).
        if (skip == 1 || gchr_chk_life(app, num) == false ||
            ((app.gchr_flg[num] & (1 << 13)) == 0 && moveIdx == -1 && app.gchr_move_type[num] != 5 &&
             false == chk_scr_area(app, num, app.gchr_x[num], app.gchr_y[num], KEY_ALL_WORK_IDX, 0))) {
            // A pending out count is consumed once here: flag bits KEY_DIR_4 are set, the think
            // counter is reloaded and gchr_out_cnt is cleared so this runs only on the first exit.
            if (app.gchr_out_cnt[num] > 0) {
                app.gchr_flg[num] = (app.gchr_flg[num] | KEY_DIR_4);
                app.gchr_think_cnt[num] = KEY_ALL_WORK_IDX;
                app.gchr_out_cnt[num] = 0;
            }
            return 1;
        }
        // Saves the pre-move position every frame except for move type 5, whose gchr_bef_x/y are
        // left as they were.
        if (app.gchr_move_type[num] != 5) {
            app.gchr_bef_x[num] = app.gchr_x[num];
            app.gchr_bef_y[num] = app.gchr_y[num];
        }
        ret		= 0;
        sizeMul	= 1;
        // Wide sprites (attribute width over 60) with an image number below KEY_DIR_MAX move with
        // sizeMul 2 in gctrl_gchr_move.
        if (app.gchr_image_num[num] < KEY_DIR_MAX &&
            app.gchr_atr_size_x[num] > 60) {
            sizeMul	= 2;
        }
        // While a player action runs, ply_act_go replaces normal movement and most characters
        // return 1. In mode 10, every character from index 2 except the acting one stops.
        if (app.ply_act_flg > 0)
        {
            if (app.ply_act_flg == 10 && num >= 2 &&
                app.ply_act_num != num)  {
                return 1;
            }
            // With scr_hensu[1394] bit KEY_DIR_SHARP set (and not mode 11 for indices 0 and 1),
            // only the acting character and plyIdx go on to ply_act_go.
            if ((app.ply_act_flg != 11 || num >= 2) &&
                (app.scr_hensu[1394] & KEY_DIR_SHARP) != 0)
            {
                if ((num != app.ply_act_num) &&
                    (num != app.plyIdx)) {
                    return 1;
                }
            }
            else
            {
                // Otherwise only the acting character runs. Mode 11 with move_masu_flg 2 lets
                // indices 0 and 1 through, and mode 11 always stops indices 2 and up.
                if (app.ply_act_flg != 11 || app.move_masu_flg != 2)
                {
                    if (num != app.ply_act_num) {
                        return 1;
                    }
                }
                if(app.ply_act_flg == 11 && num >= 2)
                {
                    return 1;
                }
            }
            ret = ply_act_go(app, num);
		}
        else
        {
            // During ply_efe_num 3 to 5 with a non-negative count, every other character returns
            // 1. plyIdx runs no movement in this chain and falls to the arrival handling with
            // arrived still 1.
            if ((app.ply_efe_num >= 3 && app.ply_efe_num <= 5) && app.ply_efe_cnt >= 0)
            {
                if (num != app.plyIdx) {
                    return 1;
                }
            }
            else if (app.gchr_move_type[num] == 5)
            {
                // Move type 5 acts only while plyDth is 0. A positive speed moves in
                // gchr_move_muki once gchr_think_cnt has counted down to 0 (clamped there); a zero
                // or negative speed calls mov_flor_flg_chk instead.
                if (app.plyDth == 0) {
                    spd	= app.gchr_spd[num];
                    if (spd > 0) {
                        if (app.gchr_think_cnt[num] == 0) {
                            gctrl_gchr_move(app, num, app.gchr_move_muki[num], (short)spd, 3, app.gchr_spd[num], sizeMul);
                        } else {
                            app.gchr_think_cnt[num]--;
                            if (app.gchr_think_cnt[num] < 0) {
                                app.gchr_think_cnt[num] = 0;
                            }
                        }
                    } else {
                        mov_flor_flg_chk(app, num);
                    }
                }
            }
            else if ((num == app.plyIdx && (app.ply_fmov_x[num] != app.gchr_object_x[num] * 65536 || app.ply_fmov_y[num] != app.gchr_object_y[num] * 65536)) ||
                     (num != app.plyIdx && (app.gchr_x[num] != app.gchr_object_x[num] || app.gchr_y[num] != app.gchr_object_y[num])) ||
                     app.gchr_old_z[num] != 0 || app.gchr_add_pru_cnt[num] != 0 || app.gchr_rot_add[num] != 0)
            {
                arrived = 0;
                // Clears the direction bits of ply_next_pos_key for any axis already within one
                // speed step. For example, with next x 300, current x 296 and speed 8, distX 4 is
                // below 8, so bits 6 and 7 are cleared.
                if (num == app.plyIdx && shared_data.sys_save[KEY_DIR_16] == 0 && app.ply_next_pos_key != 0)
                {
                    distX	= app.ply_next_pos_x - app.gchr_x[num];
                    distY	= app.ply_next_pos_y - app.gchr_y[num];
                    if (distX < 0) {
                        distX *= -1;
                    }
                    if (distY < 0) {
                        distY *= -1;
                    }
                    if (distX < app.gchr_spd[num]) {
                        app.ply_next_pos_key	= app.ply_next_pos_key & ~((1 << 6) | (1 << 7));
                    }
                    if (distY < app.gchr_spd[num]) {
                        app.ply_next_pos_key	= app.ply_next_pos_key & ~((1 << 0) | (1 << 3));
                    }
                }
                // The step result becomes the return value unless the key-change handling below
                // resets ret to 0.
                ret = gctrl_gchr_move_add(app, num, 1, moveIdx);
                app.gchr_stp_cnt[num] = 0;
                if (num == app.plyIdx)
                {
                    if (app.scr_msg_wait != 3) {
                        ply_trace(app);
                    }
                    // A chg_key_flgw of -1 is resolved once: it is set to 6 on both paths. The
                    // main-character switch, save and sound happen only when the key bits 27, 21
                    // or 20 are present, scr_hensu[269] and [270] are both 0 or 1, and the
                    // scr_hensu[1394]/scr_flg[1211] guards are clear.
                    if (app.chg_key_flgw == -1)
                    {
                        if ((app.chg_key_flg & ((1 << 27) | (1 << 21) | (1 << 20))) != 0 &&
                            app.scr_hensu[269] >= 0 && app.scr_hensu[269] < 2 &&
                            app.scr_hensu[270] >= 0 && app.scr_hensu[270] < 2)
                        {
                            app.chg_key_flgw	= 6;
                            app.chg_key_flg	= 0;
                            app.last_sepa_cnt	= 6;
                            if ((app.scr_hensu[1394] & ((1 << 2) | (1 << 3) | (1 << 6))) == 0 && app.scr_flg[1211] == 0) {
                                ply_main_chg(app);
                                if (app.continue_flg != 2) {
                                    // continue_flg 2 skips sp_chr_save and sets last_sepa_cnt to
                                    // KEY_DIR_8 instead of 6.
                                    sp_chr_save(app, app.scr_hensu[299], app.scr_hensu[300]);
                                } else {
                                    app.last_sepa_cnt = KEY_DIR_8;
                                }
                                shared_data.joy = shared_data.joyAdd = shared_data.joyAddTrg = shared_data.joyTrg = 0;
                                snd_req_sub(app, KEY_DIR_4, 1);
                                ret	= 0;
                            }
                        }
                        else {
                            app.chg_key_flgw	= 6;
                            shared_data.joyTrg		= 0;
                            shared_data.joy			= 0;
                            ret						= 0;
                        }
                    }
                }
                app.gchr_stp_cnt[num]		= 0;
                // Squash alternates gchr_add_pru between 3 and 0, decrementing the count on each 0
                // frame. A count of 2 starting at 3 gives the pru values 0, 3, 0, 0 over four
                // frames.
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
                if (app.gchr_rot_add[num] != 0)
                {
                    // The ones digit of gchr_rot_add is the wait per quarter turn, and a value
                    // below KEY_DIR_8 turns in the -1 direction. gchr_rot_muki holds the starting
                    // facing, so the spin ends after a full four-step turn.
                    rotWait		= app.gchr_rot_add[num] % 10;
                    rotDir		= 1;
                    if (app.gchr_rot_add[num] < KEY_DIR_8) {
                        rotDir	= -1;
                    }
                    // The low byte of gchr_rot_cnt counts frames. With a wait of 3, the counter
                    // goes 0, 1, 2, 3 and the step happens on the fourth frame before the counter
                    // resets.
                    if ((app.gchr_rot_cnt[num] & 255) >= rotWait)
                    {
                        app.gchr_muki[num] += (sbyte)rotDir;
                        app.gchr_muki[num] &= 3;
                        if (app.gchr_muki[num] == app.gchr_rot_muki[num]) {
                            app.gchr_rot_add[num] = 0;
                        }
                        app.gchr_rot_cnt[num]	= 0;
                    } else {
                        app.gchr_rot_cnt[num]++;
                    }
                }
                if (app.gchr_old_z[num] != 0)
                {
                    // gchr_bef_z selects a spin during the hop: 1 turns -1 per frame and any other
                    // nonzero value turns +1.
                    if (app.gchr_bef_z[num] != 0) {
                        rotDir		= 1;
                        if (app.gchr_bef_z[num] == 1) {
                            rotDir	= -1;
                        }
                        app.gchr_muki[num] += (sbyte)rotDir;
                        app.gchr_muki[num] &= 3;
                    }
                    // gchr_object_z is the vertical speed, reduced by SYS_KEY_BUTTON_ON each frame
                    // and added to gchr_z. Landing at or below 0 uses up one hop and relaunches
                    // with gchr_make_z while hops remain.
                    app.gchr_object_z[num] -= SYS_KEY_BUTTON_ON;
                    app.gchr_z[num] += app.gchr_object_z[num];
                    if (app.gchr_z[num] <= 0) {
                        app.gchr_z[num]	= 0;
                        app.gchr_old_z[num]--;
                        if (app.gchr_old_z[num] > 0) {
                            app.gchr_object_z[num]	= app.gchr_make_z[num];
                        }
                    }
                }
                else if (moveIdx != -1 && app.gchr_x[num] == app.gchr_object_x[num] &&
                         app.gchr_y[num] == app.gchr_object_y[num] && app.gchr_old_z[num] == 0 &&
                         app.gchr_add_pru_cnt[num] == 0 && app.gchr_rot_add[num] == 0) {
                    arrived = 1;
                }
            }
            else if (app.ply_act_num == num && ply_status_chk(app, 0) == true)
            {
                if (app.ply_act_num == 1)
                {
                    app.gchr_move_muki[num] = app.gchr_muki[num] = app.gchr_muki[app.plyIdx];
                }
                // Places the acting character on top of plyIdx: the same x, and y raised by its
                // height minus 1 then lowered by 8. Player y 600 with height 60 gives 600 - 59 + 8
                // = 549.
                posY			= app.gchr_y[app.plyIdx] - (app.gchr_atr_size_y[app.ply_act_num] - 1) + 8;
                app.gchr_object_x[app.ply_act_num]	= app.gchr_x[app.ply_act_num] = app.gchr_x[app.plyIdx];
                app.gchr_object_y[app.ply_act_num]	= app.gchr_y[app.ply_act_num] = (short)posY;
                if (app.ply_act_num < 2)
                {
                    // Indices 0 and 1 also keep 16.16 fixed-point copies, which must match, or the
                    // still-moving check above sees a difference.
                    app.ply_fmov_x[app.ply_act_num]	= app.gchr_x[app.ply_act_num] * 65536;
                    app.ply_fmov_y[app.ply_act_num]	= app.gchr_y[app.ply_act_num] * 65536;
                }
            }
        }
        // Arrival handling runs only while flag bit 1 is clear, and it first clears bit 9.
        if (arrived != 0 && (app.gchr_flg[num] & 1 << 1) == 0)
        {
            app.gchr_flg[num]	= app.gchr_flg[num] & ~(1 << 9);
            if ((app.gchr_flg[num] & (1 << 10)) != 0)
            {
                hitIdx	= -1;
                app.gchr_flg[num]	= (app.gchr_flg[num] | ((1 << 6) | (1 << 7)));
                // Flag bit 10 triggers a knock-back one step opposite the facing ((muki + 2) & 3,
                // so facing 1 moves toward 3) at speed KEY_DIR_3, with bits 6 and 7 set during it.
                backMuki	= (sbyte)((app.gchr_muki[num] + 2) & 3);
                backSpd	= KEY_DIR_3;
                gctrl_gchr_move(app, num, backMuki, (short)backSpd, 1, backSpd, sizeMul);
                if (num == app.plyIdx)
                {
                    hitIdx	= talk_chk(app, num, app.gchr_x[num], app.gchr_y[num], app.gchr_muki[num], 3);
                    // For plyIdx, a talk_chk hit index from 0 to atrWlk[3] starts action mode 11,
                    // and otherwise an index up to atrWlk[5] starts ply_srp with count 8. ret
                    // becomes 1 either way.
                    if (app.atrWlk[3] > 0 && hitIdx >= 0 && hitIdx <= app.atrWlk[3]) {
                        ply_act_init(app, num, 11);
                    } else if (app.atrWlk[5] > 0 && hitIdx >= 0 && hitIdx <= app.atrWlk[5]) {
                        app.ply_srp_flg	= 1;
                        app.ply_srp_cnt	= 8;
                    }
                    ret	= 1;
                }
                // While bit 20 is set and nothing was hit, the knock-back flags stay until
                // gchr_stp_cnt is positive. Otherwise they clear immediately, facing is restored
                // unless ply_srp_flg is set, and gchr_dam_cnt is capped at 6.
                if (hitIdx < 0 && (app.gchr_flg[num] & (1 << 20)) != 0)
                {
                    if (app.gchr_stp_cnt[num] > 0) {
                        app.gchr_flg[num]	= app.gchr_flg[num] & ~((1 << 20) | (1 << 10) | (1 << 7) | (1 << 6));
                    }
                }
				else
				{
                    app.gchr_flg[num]	= app.gchr_flg[num] & ~((1 << 20) | (1 << 10) | (1 << 7) | (1 << 6));
                    if (app.ply_srp_flg == 0) {
                        app.gchr_move_muki[num]	= app.gchr_muki[num];
                    }
                    if (app.gchr_dam_cnt[num] > 6) {
                        app.gchr_dam_cnt[num]	= 6;
                    }
				}
			}
			else if (app.gchr_out_cnt[num] != 0)
			{
                // A nonzero out count turns the character one quarter step whenever its low two
                // bits are 0; the count is not changed here.
                if ((app.gchr_out_cnt[num] & 3) == 0)
                {
                    app.gchr_move_muki[num]	= app.gchr_muki[num] = (sbyte)((app.gchr_muki[num] + 1) & 3);
                }
			}

            if (moveIdx != -1)
            {
                // The route waits move_wait_time frames at each waypoint. Holding select on
                // character 0 with scr_flg[59] set raises frate_high to 200 during the wait.
                if (app.move_wait_time[moveIdx] > 0)
                {
                    app.move_wait_time[moveIdx]--;
                    if((shared_data.joy & _KEY_DIR_SELECT) != 0L && app.scr_flg[59] != 0 && num == 0) {
                        shared_data.frate_high	= 200;
                    }
                }
                else if (app.move_pos_idx[moveIdx] < app.move_pos_cnt[moveIdx])
                {
                    jumped			= 0;
                    // Each waypoint becomes the new target. A move_jmp of 2 also teleports the
                    // character there at once, and any other nonzero value is a warp.
                    app.gchr_object_x[num]	= app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];
                    app.gchr_object_y[num]	= app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];
                    if (app.move_jmp[moveIdx][app.move_pos_idx[moveIdx]] == 2) {
                        app.gchr_x[num]		= app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];
                        app.gchr_y[num]		= app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];
                        if (num < 2) {
                            app.ply_fmov_x[num]		= app.gchr_x[num] * 65536;
                            app.ply_fmov_y[num]		= app.gchr_y[num] * 65536;
                        }
                    } else if (app.move_jmp[moveIdx][app.move_pos_idx[moveIdx]] != 0) {
                        // For plyIdx the warp is only requested through the worp fields and
                        // local_map_jmp 2, with q_save_flg set when scr_hensu[261] is 0; other
                        // characters are moved directly and their view is refreshed.
                        if (app.plyIdx == num) {
                            app.player_walk_end_flg_bk = app.player_walk_end_flg;
                            app.worpPosX		= app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];
                            app.worpPosY		= app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];
                            app.worpMuki		= app.gchr_muki[num];
                            app.worpMap			= app.mapNum;
                            app.local_map_jmp	= 2;
                            app.scr_hensu[6]			= 6;
                            if (app.scr_hensu[261] == 0) {
                                app.q_save_flg = true;
                            }
                        } else {
                            app.gchr_x[num]	= app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]];
                            app.gchr_y[num]	= app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]];
                            if (num < 2) {
                                app.ply_fmov_x[num]	= app.gchr_x[num] * 65536;
                                app.ply_fmov_y[num]	= app.gchr_y[num] * 65536;
                            }
                            hitIdx	= v2_chr_view_chk(app, num);
                            if (hitIdx != -1) {
                                gctrl_char_view_change(app, num);
                            }
                        }
                        if (num == app.plyIdx)
                        {
                            // Slot 11 of ply_pos_buf is compared so that ply_buf_chg runs only
                            // when the player's position actually changed.
                            if (app.gchr_x[app.plyIdx] != app.ply_pos_buf[11][0] ||
                                app.gchr_y[app.plyIdx] != app.ply_pos_buf[11][1]) {
                                ply_buf_chg(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 0);
                            }
                        }
                        jumped	= 1;
                    }
                    app.gchr_spd[num]			= app.move_spd[moveIdx][app.move_pos_idx[moveIdx]];
                    // Route facing is applied unless the knock-back bit 7 is set, and gchr_flg2
                    // bit 3 overrides that block.
                    if (((app.gchr_flg[num] & (1 << 7)) == 0) || ((app.gchr_flg2[num] & (1 << 3)) != 0))
                    {
                        // Facing 127 means "face the target". (deg + 45) / 90 & 3 rounds to the
                        // nearest quarter, so 100° gives 1 and 350° gives 395 / 90 = 4, then & 3 =
                        // 0. Nothing changes if the character is already on the point.
                        if (app.move_muki[moveIdx][app.move_pos_idx[moveIdx]] == 127)
                        {
                            if (app.gchr_x[num] != app.move_pos_x[moveIdx][app.move_pos_idx[moveIdx]] ||
                                app.gchr_y[num] != app.move_pos_y[moveIdx][app.move_pos_idx[moveIdx]])
                            {
                                deg	= sub_deg_get(app, app.gchr_x[num], app.gchr_y[num],  app.gchr_object_x[num], app.gchr_object_y[num]);
                                app.gchr_move_muki[num]	= app.gchr_muki[num] = (sbyte)((deg + 45) / 90 & 3);
                                if (num == app.plyIdx) {
                                    app.worpMuki = app.gchr_move_muki[num];
                                }
                                app.gchr_talk_flg[num] = -1;
                                if (num < 2) {
                                    app.ply_fmov_muki[num]	= app.gchr_move_muki[num];
                                }
                            }
                        }
                        else {
                            app.gchr_muki[num] = app.gchr_move_muki[num] = app.move_muki[moveIdx][app.move_pos_idx[moveIdx]];
                            if (num == app.plyIdx)
                            {
                                app.worpMuki	= app.gchr_move_muki[num];
                                if (app.gchr_talk_id != -1) {
                                    app.gchr_talk_flg[app.gchr_talk_id]	= -1;
                                    app.gchr_talk_id	= -1;
                                }
                            }
                            if (num < 2) {
                                app.ply_fmov_muki[num]	= app.gchr_move_muki[num];
                            }
                        }
                    }
                    // After a jump, the sub character's new position and facing are stored in the
                    // worp...Sub fields.
                    if (jumped != 0 && num == app.ply_sub_num) {
                        app.worpMukiSub	= app.gchr_move_muki[num];
                        app.worpPosXSub	= app.gchr_x[num];
                        app.worpPosYSub	= app.gchr_y[num];
                    }
                    npcIdx	= ply_npc_get(app);
                    if (npcIdx > 0 && npcIdx == num) {
                        app.ply_npc_muki	= app.gchr_muki[num];
                    }
                    app.move_wait_time[moveIdx]	= app.move_wait[moveIdx][app.move_pos_idx[moveIdx]];
                    // Waypoint flag masks are ORed in first and then cleared, so a bit present in
                    // both ends up cleared.
                    if (app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_flg[num]	= app.gchr_flg[num] | app.move_flg_set[moveIdx][app.move_pos_idx[moveIdx]];
                    }
                    if (app.move_flg_clr[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_flg[num]	= app.gchr_flg[num] & ~app.move_flg_clr[moveIdx][app.move_pos_idx[moveIdx]];
                    }
                    // A hop count starts a hop with launch speed 576. Otherwise a spin value is
                    // used, where single digits are scaled by 10: 3 becomes 30, a ones-digit wait
                    // of 0, so the spin steps every frame.
                    if (app.move_pyon_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_old_z[num]			= app.move_pyon_cnt[moveIdx][app.move_pos_idx[moveIdx]];
                        app.gchr_object_z[num]		= app.gchr_make_z[num] = 576;
                        app.gchr_bef_z[num]			= app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]];
                    }
                    else if (app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        rotVal		= app.move_pyon_rot[moveIdx][app.move_pos_idx[moveIdx]] & 255;
                        if (rotVal < 10) {
                            rotVal	= rotVal * 10;
                        }
                        app.gchr_rot_add[num]	= (sbyte)rotVal;
                        app.gchr_rot_cnt[num]	= 0;
                        app.gchr_rot_muki[num]	= app.gchr_muki[num];
                    }
                    if (app.move_pru_cnt[moveIdx][app.move_pos_idx[moveIdx]] != 0)
                    {
                        app.gchr_add_pru_cnt[num]	= app.move_pru_cnt[moveIdx][app.move_pos_idx[moveIdx]];
                        app.gchr_add_pru[num]		= 3;
                    }
                    // Only command slot 0 is read. Its first parameter picks the action: E effect,
                    // M sound, D/F/U flag, H variable, V vibration. Any other code does nothing.
                    for(cmdIdx = 0; cmdIdx < 1; cmdIdx++)
                    {
                        switch((int)app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][0])
                        {
                            case 'E':
                                efe_set(app, app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][1], app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][2], app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][3], app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][4], app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][5]);
                                break;
                            case 'M':
                                scr_snd_req(app, app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][1], app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][2]);
                                break;
                            case 'D':
                            case 'F':
                            case 'U':
                                scr_flg_set(app, app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][1], app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][2]);
                                break;
                            case 'H':
                                scr_hensu_set(app, app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][1], app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][2]);
                                break;
                            case 'V':
                                vib_time_set(app, app.move_cmd_para[moveIdx][app.move_pos_idx[moveIdx]][cmdIdx][1]);
                                break;
                        }
                    }
                    app.move_pos_idx[moveIdx]++;
                    // A non-looping route is removed as soon as its last waypoint is taken if the
                    // character is already settled there; otherwise removal happens on a later
                    // frame via the final else.
                    if (app.move_lop_flg[moveIdx] == 0 && app.move_wait_time[moveIdx] == 0 &&
                        app.move_pos_idx[moveIdx] >= app.move_pos_cnt[moveIdx] && app.gchr_object_x[num] == app.gchr_x[num] &&
                        app.gchr_object_y[num] == app.gchr_y[num] && app.gchr_old_z[num] == 0 &&
                        app.gchr_add_pru_cnt[num] == 0 && app.gchr_rot_add[num] == 0) {
                        move_chr_kill(app, num);
                    }
                }
                else if (app.move_lop_flg[moveIdx] != 0) {
                    app.move_pos_idx[moveIdx] = 0;
                } else {
                    move_chr_kill(app, num);
                }
            }
            else if (tnk_act_chk(app, num) == true && muki_chg_chk(app, num) == true)
            {
                if (app.gchr_move_type[num] == KEY_DIR_5) {
                    switch_on_chr_chk(app, num);
                } else if (app.gchr_move_type[num] == KEY_DIR_6) {
                    bomb_chr_think(app, num);
                } else if (app.gchr_move_type[num] == KEY_DIR_7) {
                    tbox_tmp_think(app, num);
                }
            }
        }
        return ret;
    }


    /// <summary>
    /// Reloads the direction-change wait from monster status field 5 and turns to vec, returning 1
    /// only when the direction actually changed, otherwise returning movTyp as passed. Move type 9
    /// is left untouched.
    /// </summary>
    private sbyte muki_chg_wait_set(GameLib app, int num, sbyte vec, sbyte movTyp)
    {
        int	statIdx;

        if (app.gchr_move_type[num] != 9)
        {
            statIdx = app.gchr_stat_idx[num];
            app.gchr_muki_chg[num] = (sbyte)monster_status_get(app, statIdx, 5);
            if (app.gchr_move_muki[num] != vec) {
                app.gchr_muki[num] = app.gchr_move_muki[num] = vec;
                movTyp = 1;
            }
        }
        return movTyp;
    }

    /// <summary>
    /// Each call uses up one frame of gchr_muki_chg, so a wait of N makes the next N calls return
    /// false.
    /// </summary>
    private bool muki_chg_chk(GameLib app, int num)
    {
        if (app.gchr_muki_chg[num] != 0)
        {
            app.gchr_muki_chg[num]--;
            return false;
        }
        return true;
    }


    //=========================================================================
    //  当たり判定
    //=========================================================================
    private int move_ok_hit_get(GameLib app)
    {
        // Returns one below atrWlk[1], floored at 0. map_hit_get uses this as its "passable" value
        // and atrWlk[1] as "blocked".
        int hit = app.atrWlk[1] - 1;
        if (hit < 0) {
            hit = 0;
        }
        return hit;
    }


    private int map_data_get(GameLib app, int mx, int my)
    {
        int hit;
        // Cells outside the map read as atrWlk[1], the blocked value.
        if (mx < 0 || my < 0 || mx >= app.map_size_x || my >= app.map_size_y) {
            hit = app.atrWlk[1];
            return hit;
        }
        // Only the low 12 bits of a map cell hold the hit value.
        hit = app.map_data[mx][my] & 0xfff;
        // map_hit_umi is a side output read by map_hit_get. It is set for values above atrWlk[1]
        // up to atrWlk[3], but only when atrWlkCnt[3] is positive.
        app.map_hit_umi = 0;
        if (app.atrWlkCnt[3] > 0 && hit > app.atrWlk[1] && hit <= app.atrWlk[3]) {
            app.map_hit_umi = 1;
        }
        if (hit < app.atrWlk[1] || app.map_hit_umi != 0) {
            // An overlay cell replaces the hit value when its map_ex_data low byte is not 255 and
            // the base value is at least atrWlk[KEY_DIR_11].
            if (hit >= app.atrWlk[KEY_DIR_11] && (app.map_ex_data[mx][my] & 255) != 255) {
                hit = app.map_ex_data_hit[mx][my] & 0xfff;
            }
        }
        return hit;
    }


    private int map_hit_get(GameLib app, int num, int mx, int my)
    {
        int hit = map_data_get(app, mx, my);

        // Only plyIdx gets these overrides; all other characters use the raw map value.
        if (num == app.plyIdx)
        {
            if (kotei_flo_chk(app, mx, my) != 0) {
                hit = move_ok_hit_get(app);
            }
            if (app.scr_flg[KEY_DIR_25] == 0)
            {
                // In normal walking mode, enclosure cells are blocked except the single cell
                // kakoi_wlk_chk reports as 1.
                int kakoi	= kakoi_wlk_chk(app, mx, my);
                if (kakoi != -1)
                {
                    if (kakoi != 0) {
                        hit	= move_ok_hit_get(app);
                    } else {
                        hit	= app.atrWlk[1];
                    }
                }
            }
            else if (app.ship_chk_cancel == 0)
            {
                // In ship mode, flag values 2 and 3 pass everywhere. Values from atrWlk[KEY_DIR_9]
                // to atrWlk[3] pass, while walkable land and non-umi values above atrWlk[1] are
                // blocked.
                if (app.scr_flg[KEY_DIR_25] == 2 || app.scr_flg[KEY_DIR_25] == 3) {
                    hit = move_ok_hit_get(app);
                } else if (hit >= app.atrWlk[KEY_DIR_9] && hit <= app.atrWlk[3]) {
                    hit = move_ok_hit_get(app);
                } else if (hit < app.atrWlk[1] || (hit > app.atrWlk[1] && app.map_hit_umi == 0)) {
                    hit = app.atrWlk[1];
                }
            }
        }
        return hit;
    }

    private int ship_oriru_chk(GameLib app)
    {
        // map_hit_get skips its ship-mode rewriting while ship_chk_cancel is 1, so the ground is
        // judged as plain land; it is reset before returning.
        app.ship_chk_cancel = 1;
        int ret	= 0;
        int ply	= app.plyIdx;
        int chrIdx;
        // Probes the point 60 units ahead of the player's facing. The result is 1 when that point
        // is land and holds no character or a char type 11 one.
        int posX	= muki_pos_get(app, 0, app.gchr_x[ply], app.gchr_muki[ply], 60);
        int posY	= muki_pos_get(app, 1, app.gchr_y[ply], app.gchr_muki[ply], 60);
        if (land_hit_chk(app, ply, posX, posY) != 0)
        {
            chrIdx	= chr_idx_search(app, ply, (short)posX, (short)posY, 1);
            if (chrIdx < 0 || app.gchr_char_type[chrIdx] == 11) {
                ret	= 1;
            }
        }
        app.ship_chk_cancel	= 0;
        return ret;
    }

    private int airship_oriru_chk(GameLib app, int mode)
    {
        int ret = 0;
        // Mode 0 returns 2 when the player is over an enclosure. Otherwise only airship type 3 can
        // land, returning 1 on land with no character in the way.
        if (mode == 0 && kakoi_hit_chk(app, app.plyIdx) > 0) {
            ret = 2;
        } else if (airship_typ_get(app) == 3) {
            int land;
            sbyte saveFlg = app.scr_flg[KEY_DIR_25];
            // scr_flg[KEY_DIR_25] is forced to 4 just for the land check and restored right after.
            app.scr_flg[KEY_DIR_25] = 4;
            land = land_hit_chk(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);
            app.scr_flg[KEY_DIR_25] = saveFlg;
            if (land != 0 && chr_hit_chk2(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]) == -1)  {
                ret = 1;
            }
        }
        return ret;
    }

    private int airship_typ_get(GameLib app)
    {
        int typ = 2;
        // scr_hensu[KEY_DIR_10] at 150 or above selects airship type 3; below that, the type is 2.
        if (app.scr_hensu[KEY_DIR_10] >= 150) {
            typ = 3;
        }
        return typ;
    }

    private void kakoi_init(GameLib app)
    {
        // Must run before kakoi_req calls; the list is rebuilt from empty and its order decides
        // which enclosure matches first.
        app.kakoi_cnt = 0;
    }

    private void kakoi_req(GameLib app, int num)
    {
        int idx					= app.kakoi_cnt;
        app.kakoi_num[idx]	= num;
        app.kakoi_cnt++;
    }

    /// <summary>
    /// Returns the index of the first listed enclosure whose pixel rectangle holds the character's
    /// position (right and bottom edges excluded), or -1.
    /// </summary>
    private int kakoi_hit_chk(GameLib app, int num)
    {
        int ret	= -1;
        int j, kakoiIdx;
        int posX	= app.gchr_x[num];
        int posY	= app.gchr_y[num];
        for (j = 0; j < app.kakoi_cnt; j++)
        {
            kakoiIdx			= app.kakoi_num[j];
            if (posX >= app.gchr_x[kakoiIdx] && posX < app.gchr_x[kakoiIdx] + app.gchr_atr_size_x[kakoiIdx] &&
                posY >= app.gchr_y[kakoiIdx] && posY < app.gchr_y[kakoiIdx] + app.gchr_atr_size_y[kakoiIdx])  {
                ret		= kakoiIdx;
                break;
            }
        }
        return ret;
    }

    private int kakoi_wlk_chk(GameLib app, int mx, int my)
    {
        int ret			= -1;
        int j, kakoiIdx, left, top, width, height;
        for (j = 0; j < app.kakoi_cnt; j++)
        {
            kakoiIdx	= app.kakoi_num[j];
            // Converts the enclosure to map cells of 60 units. One at 120,180 sized 180x180 covers
            // cells 2-4 by 3-5, and its opening is cell (3,5), which returns 1; the others return
            // 0, and cells outside every enclosure return -1.
            left	= app.gchr_x[kakoiIdx] / 60;
            top		= app.gchr_y[kakoiIdx] / 60;
            width	= app.gchr_atr_size_x[kakoiIdx] / 60;
            height	= app.gchr_atr_size_y[kakoiIdx] / 60;
            if (mx >= left && mx < left + width && my >= top && my < top + height)
            {
                ret = 0;
                if (mx == left + 1 && my == top + 2) {
                    ret = 1;
                }
                break;
            }
        }
        return ret;
    }

    private void airship_ori_pos_hosei(GameLib app)
    {
        int idx	= kakoi_hit_chk(app, app.plyIdx);
        // Only indices above 0 count as a hit here, and the landing point is centred inside the
        // enclosure.
        if (idx > 0) {
            app.air_ship_obj_x = (short)(app.gchr_x[idx] + (app.gchr_atr_size_x[idx] - app.gchr_atr_size_x[app.plyIdx]) / 2);
            app.air_ship_obj_y = (short)(app.gchr_y[idx] + (app.gchr_atr_size_y[idx] - app.gchr_atr_size_y[app.plyIdx]) / 2);
        } else if (app.scr_flg[KEY_DIR_25] == 3) {
            int res = airship_oriru_chk(app, 1);
            if (res == 0) {
                idx = app.plyIdx;
                // When the current position cannot land and is off the 60-unit grid, four snapped
                // positions are tried in order. From 130,200 these are (120,180), (180,180),
                // (120,240), (180,240), and the first that returns 1 becomes the landing point.
                if (app.gchr_x[idx] % 60 != 0 || app.gchr_y[idx] % 60 != 0) {
                    int j;
                    short orgX, orgY;
                    short[] ofsX = new short[] { 0, 59, 0, 59 };
                    short[] ofsY = new short[] { 0, 0, 59, 59 };
                    orgX = app.gchr_x[idx];
                    orgY = app.gchr_y[idx];
                    for (j = 0; j < 4; j++) {
                        res = 0;
                        app.gchr_x[idx] = (short)((orgX + ofsX[j]) / 60 * 60);
                        app.gchr_y[idx] = (short)((orgY + ofsY[j]) / 60 * 60);
                        res = airship_oriru_chk(app, 1);
                        if (res == 1) {
                            app.air_ship_obj_x = app.gchr_x[idx];
                            app.air_ship_obj_y = app.gchr_y[idx];
                            break;
                        }
                    }
                    // The real position is restored after probing, whether or not a landing point
                    // was found.
                    app.gchr_x[idx]	= orgX;
                    app.gchr_y[idx]	= orgY;
                }
            }
        }
    }

    private bool airship_top_chk(GameLib app)
    {
        bool ret			= false;
        if (app.scr_flg[KEY_DIR_25] == 2 || app.scr_flg[KEY_DIR_25] == 3)
        {
            // Counts as at the top only in airship modes 2 and 3 when air_ship_ofy has reached
            // KEY_DIR_SHARP.
            if (app.air_ship_ofy >= KEY_DIR_SHARP) {
                ret = true;
            }
        }
        return ret;
    }

    private void sai_change_set(GameLib app, int num)
    {
        // The row is gchr_spc minus 5 and the column is the image number minus 81; an out-of-range
        // column falls back to column 0.
        int tblIdx = app.gchr_spc[num] - 5;
        int ptnIdx = app.gchr_image_num[num] - 81;

        if (ptnIdx < 0 || ptnIdx >= this.saikoro_ptn_chg_tbl[tblIdx].Length)
        {
            ptnIdx = 0;
        }
        app.gchr_image_num[num] = this.saikoro_ptn_chg_tbl[tblIdx][ptnIdx];
    }

}
