/*
 * Runs one frame of the field: script and event start-up, menu, effect and shop handling, player
 * input, and per-character thinking, movement and hit-cell upkeep, then draws characters in depth
 * order and times queued animation stops. All state lives in the shared GameLib instance and
 * shared_data, so these methods talk through fields rather than return values. run_scr calls the
 * player controller and then walks every character slot. chr_idx_search resolves what occupies a
 * position and, for a worp match, fills the worp character slot through worp_hit_para_set.
 * paint_scr and char_disp draw what run_scr left behind.
 */
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Copies the worp entry at app.worp_hit_idx into character slot app.worp_chr_idx and loads
    /// that entry's parameter list into makParDat. worp_para_cnt for the entry must not exceed the
    /// length of makParDat or worp_para[idx].
    /// </summary>
    private void worp_hit_para_set(gameSystem.GameLib app)
    {
        int idx = app.worp_hit_idx;
        app.gchr_flg[app.worp_chr_idx] = 1;
        // The chained assignment gives the current, object, old and make positions one value, so
        // the slot starts at rest with no distance left to move and no earlier cell to clear.
        app.gchr_make_x[app.worp_chr_idx] = (app.gchr_old_x[app.worp_chr_idx] = (app.gchr_object_x[app.worp_chr_idx] = (app.gchr_x[app.worp_chr_idx] = app.worp_x[idx])));
        app.gchr_make_y[app.worp_chr_idx] = (app.gchr_old_y[app.worp_chr_idx] = (app.gchr_object_y[app.worp_chr_idx] = (app.gchr_y[app.worp_chr_idx] = app.worp_y[idx])));
        app.gchr_muki[app.worp_chr_idx] = app.worp_muki[idx];
        app.gchr_atr_size_x[app.worp_chr_idx] = app.worp_atr_size_x[idx];
        app.gchr_atr_size_y[app.worp_chr_idx] = app.worp_atr_size_y[idx];
        app.worp_snd_flg = 1;
        app.makParCnt = app.worp_para_cnt[idx];
        for (int i = 0; i < app.makParCnt; i++)
        {
            app.makParDat[i] = app.worp_para[idx][i];
        }
        // Map name values are stored one higher than used, so 0 means none. For example, 5 writes
        // 4 into scr_hensu[260], and that copy goes on to scr_hensu[1114] only when it is nonzero
        // and no greater than KEY_DIR_0.
        if (app.worp_map_name[idx] > 0)
        {
            app.scr_hensu[260] = (short)(app.worp_map_name[idx] - 1);
            if (app.scr_hensu[260] <= KEY_DIR_0 && app.scr_hensu[260] != 0)
            {
                app.scr_hensu[1114] = app.scr_hensu[260];
            }
        }
        // A positive bit number is recorded in scr_hensu[268] and then set in the 3-wide bit field
        // that begins at scr_hensu[312], but only when sint_bit_get reports it as not yet set.
        if (app.worp_bit_num[idx] > 0)
        {
            app.scr_hensu[268] = app.worp_bit_num[idx];
            if (sint_bit_get(app, app.scr_hensu, 312, 3, app.worp_bit_num[idx]) == 0)
            {
                sint_bit_set(app, app.scr_hensu, 312, 3, app.worp_bit_num[idx], 1);
            }
        }
    }

    /// <summary>
    /// Marks the slot by OR-ing in KEY_DIR_4 rather than zeroing its flag. Index 0 and indices of
    /// 115 or more are ignored, and 115 is also the capacity of char_disp's draw list.
    /// </summary>
    private void worp_chr_clr(gameSystem.GameLib app)
    {
        if (app.worp_chr_idx > 0 && app.worp_chr_idx < 115)
        {
            app.gchr_flg[app.worp_chr_idx] |= KEY_DIR_4;
        }
    }

    /// <summary>
    /// Returns the index of a live character other than my that the given position hits, 256 in the
    /// worp case below, or -1. Modes 0 and 4 first test worp_hit_chk. Modes 0, 1, 3 and 4 use box
    /// containment, and all other modes use a distance under 60.
    /// </summary>
    private int chr_idx_search(gameSystem.GameLib app, int my, short x, short y, int mode)
    {
        int idx;
        int step;
        int end;
        int dis;
        int worp_idx = -1;
        if (mode == 0 || mode == 4)
        {
            worp_idx = worp_hit_chk(app, my, x, y, 0);
            // A worp hit by a searcher of char type 1 ends the search at once with the value 256,
            // which is not a slot index.
            if (worp_idx >= 0 && app.gchr_char_type[my] == 1)
            {
                return 256;
            }
        }
        // Modes 0, 3 and 4 scan from the last slot down to 0, and the other modes scan upward from
        // 0. Which candidate wins when several qualify depends on this.
        if (mode != 0 && mode != 3 && mode != 4)
        {
            idx = 0;
            step = 1;
            end = app.eveChrCnt;
        }
        else
        {
            idx = app.eveChrCnt - 1;
            step = -1;
            end = -1;
        }
        do
        {
            bool hit = false;
            if (mode <= 1 || mode == 3 || mode == 4)
            {
                // Reaching the worp index returns it before the life and flag checks below. Mode 0
                // also copies its parameters unless it is the entry the player already stands on
                // (ply_atr_now_eve), and mode 4 only reports it. worp_idx is -1 in every other
                // mode, so this branch is reached only in modes 0 and 4.
                if (worp_idx >= 0 && idx == worp_idx)
                {
                    if (mode != 4 && worp_idx != app.ply_atr_now_eve)
                    {
                        worp_hit_para_set(app);
                    }
                    return worp_idx;
                }
                // The searcher's box at (x,y) must lie wholly inside the candidate's box. For
                // example, with x=120, a searcher width of 60 and a candidate at 120 with width
                // 120, the tests 120>=120 and 180<=240 both pass.
                if (x >= app.gchr_object_x[idx] && x + app.gchr_atr_size_x[my] <= app.gchr_object_x[idx] + app.gchr_atr_size_x[idx] && y >= app.gchr_object_y[idx] && y + app.gchr_atr_size_y[my] <= app.gchr_object_y[idx] + app.gchr_atr_size_y[idx])
                {
                    hit = true;
                }
            }
            else
            {
                // Both points are shifted by KEY_DIR_18 before sub_dis_get measures them, and a
                // result under 60 counts as a hit.
                dis = sub_dis_get(app, x + KEY_DIR_18, y + KEY_DIR_18, app.gchr_x[idx] + KEY_DIR_18, app.gchr_y[idx] + KEY_DIR_18);
                if (dis < 60)
                {
                    hit = true;
                }
            }
            // The searcher itself, slots that fail gchr_chk_life and slots with the KEY_DIR_20
            // flag never match.
            if (idx != my && gchr_chk_life(app, idx) && (app.gchr_flg[idx] & KEY_DIR_20) == 0 && hit)
            {
                return idx;
            }
            idx += step;
        }
        while (idx != end);
        return -1;
    }

    /// <summary>
    /// Moves pos by size when the low bit of muki equals cod: cod 0 reacts to muki 0 and 2, and cod
    /// 1 to muki 1 and 3. (muki+1)&amp;2 is 0 for muki 0 and 3, which add, and nonzero for 1 and 2,
    /// which subtract. For example, muki 2 with cod 0 gives pos-size, and muki 3 with cod 1 gives
    /// pos+size.
    /// </summary>
    private short muki_pos_get(gameSystem.GameLib app, int cod, short pos, sbyte muki, int size)
    {
        if ((muki & 1) == cod)
        {
            if ((int)(muki + 1 & 2) == 0)
            {
                pos += (short)size;
            }
            else
            {
                pos -= (short)size;
            }
        }
        return pos;
    }

    /// <summary>
    /// Runs the frame's logic in a fixed order: script, effect wait, queued NPC event, then menu,
    /// effect, shop or player control, then every character slot. Each early return leaves the
    /// character loop out for that frame.
    /// </summary>
    private void run_scr(gameSystem.GameLib app)
    {
        run_scr_work_clr(app);
        scr_go(app, 0);
        // With no characters loaded the rest is skipped, because the loops and searches below
        // index character arrays by eveChrCnt.
        if (app.eveChrCnt == 0)
        {
            return;
        }
        // While an effect wait is active only the effect runs. Phase 2 is moved on to phase 3 by
        // efe_wait_set first.
        if (app.efe_wait_pha != 0)
        {
            if (app.efe_wait_pha == 2)
            {
                efe_wait_set(app, 3);
            }
            disp_efe_ctrl(app);
            app.map_rewrite_flg = 1;
            return;
        }
        // A queued NPC event starts only when no script is running, player_walk_end_flg is not 7,
        // and the player stands exactly on its object position, so it never begins mid-step. The
        // request is reset to -1 so that it fires once.
        if (app.npc_eve_req != -1 && app.scr_hensu[0] == 0 && app.player_walk_end_flg != 7 && app.gchr_x[app.plyIdx] == app.gchr_object_x[app.plyIdx] && app.gchr_y[app.plyIdx] == app.gchr_object_y[app.plyIdx])
        {
            app.scr_hensu[3] = 0;
            app.scr_hensu[10] = 200;
            app.scr_hensu[11] = (short)app.npc_eve_req;
            app.scr_hensu[0] = 4;
            app.scr_flg[KEY_DIR_24] = 1;
            app.npc_eve_req = -1;
        }
        fukidasi_ctrl(app, 100);
        if (!Scr_lock_chk(app))
        {
            // The encounter request is consumed even when map_emy_flg is 0, so encounter_init runs
            // at most once per request.
            if (app.encounter_init_flg != 0)
            {
                if (app.map_emy_flg != 0)
                {
                    encounter_init(app);
                }
                app.encounter_init_flg = 0;
            }
            if (shared_data.mnuFlg != 0)
            {
                if (shared_data.mnuFlg == KEY_DIR_20)
                {
                    app.map_rewrite_flg = 1;
                }
                menu_ctrl(app);
                return;
            }
            // Effect drawing runs until disp_efe_ctrl sets bit 128 of efe_draw_flg. That bit marks
            // completion: map_effect_mode 1 then switches gamPha, and both the mode and the flag
            // are reset. `cptDrw &= -9` clears the bit worth 8 on every such frame.
            if (app.scr_msg_wait == 0 && app.efe_draw_flg != 0 && (app.efe_draw_flg & 128) == 0)
            {
                disp_efe_ctrl(app);
                app.map_rewrite_flg = 1;
                app.cptDrw &= -9;
                if ((app.efe_draw_flg & 128) != 0)
                {
                    switch (app.map_effect_mode)
                    {
                    case 1:
                        shared_data.gamPha = KEY_DIR_20;
                        break;
                    case 2:
                        break;
                    }
                    app.map_effect_mode = 0;
                    app.efe_draw_flg = 0;
                }
                return;
            }
            // A nonzero scr_hensu[301] keeps the shop selection in control and is passed on as its
            // argument. The soft-key layout switches to 3 only while shop_sel_flg is below 11.
            if (app.scr_hensu[301] != 0)
            {
                if (app.shop_sel_flg < 11)
                {
                    app.sftKeyChg = 3;
                }
                select_shop_item(app, app.scr_hensu[301]);
                return;
            }
            gctrl_player_main(app);
            // ply_next_pos_init runs whenever a message wait is pending after player control, and
            // also on every locked frame below.
            if (app.scr_msg_wait != 0)
            {
                ply_next_pos_init(app);
            }
        }
        else
        {
            ply_next_pos_init(app);
        }
        // gctrl_player_main may have opened the menu this frame, so character updates wait for a
        // later frame.
        if (shared_data.mnuFlg != 0)
        {
            return;
        }
        int i;
        int cnt_stop = 0;
        app.map_rewrite_flg = 1;
        int moved;
        // The lock state is read once, so every slot in this pass sees the same value.
        bool locked = Scr_lock_chk(app);
        view_scrl_ctrl(app);
        for (i = 0; i < app.eveChrCnt; i++)
        {
            // Slots whose flag is 0 are skipped entirely, including the old-position update at the
            // end of the loop.
            if (app.gchr_flg[i] == 0)
            {
                continue;
            }
            moved = 0;
            // The player slot goes through gchr_think here only when the script is locked or
            // move_play_chk holds, because free player movement was already handled above. Setting
            // moved to 1 first keeps a scripted move code from also being applied to a character
            // that is not allowed to think.
            if (i != app.plyIdx || locked || move_play_chk(app, i))
            {
                moved = 1;
                if (move_char_chk(app, i) || (app.scr_msg_idx == -1 && app.scr_msg_wait == 0))
                {
                    moved = gchr_think(app, i, 0);
                    if (i == app.plyIdx)
                    {
                        app.map_rewrite_flg = 1;
                    }
                }
            }
            // A character that did not move this frame may take a move code. If both chr_mov_x and
            // chr_mov_y are set, they become its target with chr_mov_spd. If either is -1, the
            // code and distance go to gchr_move instead.
            if (moved == 0 && chr_mov_code_get(app, i))
            {
                if (app.chr_mov_x != -1 && app.chr_mov_y != -1)
                {
                    app.gchr_object_x[i] = app.chr_mov_x;
                    app.gchr_object_y[i] = app.chr_mov_y;
                    app.gchr_spd[i] = app.chr_mov_spd;
                }
                else
                {
                    gchr_move(app, i, app.chr_mov_cod, app.chr_mov_dis, 2, app.chr_mov_spd, 1);
                }
            }
            // Hit cells are refreshed in this order: clear the cell at the old position, run
            // gchr_cnt_ctrl, then mark the cell at the new object position. Char types 2, 11 and
            // KEY_DIR_0 never touch hit cells.
            if ((app.gchr_flg[i] & KEY_DIR_SHARP) == 0)
            {
                if (app.gchr_char_type[i] != 2 && app.gchr_char_type[i] != 11 && app.gchr_char_type[i] != KEY_DIR_0)
                {
                    set_hit_atr(app, app.gchr_old_x[i], app.gchr_old_y[i], app.gchr_atr_size_x[i], app.gchr_atr_size_y[i], false);
                }
                if (cnt_stop == 0)
                {
                    gchr_cnt_ctrl(app, i);
                }
                // KEY_DIR_SHARP is tested again because gchr_cnt_ctrl may have set it. A character
                // with flag bit 8 set and hp at or below 0 is not marked again unless
                // scr_flg[KEY_DIR_3] is set.
                if (app.gchr_char_type[i] != 2 && app.gchr_char_type[i] != 11 && app.gchr_char_type[i] != KEY_DIR_0 && (app.gchr_flg[i] & KEY_DIR_SHARP) == 0 && (app.scr_flg[KEY_DIR_3] != 0 || (app.gchr_flg[i] & 8) == 0 || app.gchr_hp[i] > 0))
                {
                    set_hit_atr(app, app.gchr_object_x[i], app.gchr_object_y[i], app.gchr_atr_size_x[i], app.gchr_atr_size_y[i], true);
                }
            }
            // Saving the object position as the old one lets the next frame clear exactly the cell
            // marked here, so it must stay after set_hit_atr.
            app.gchr_old_x[i] = app.gchr_object_x[i];
            app.gchr_old_y[i] = app.gchr_object_y[i];
        }
    }

    /// <summary>
    /// Handles player input for one frame. In order, it covers the flying offset, pending start
    /// messages, the end of each walk step (event triggers and the worpWalk countdown), menu and
    /// action keys, and finally direction keys that turn into a gchr_move request.
    /// </summary>
    private void player_main(gameSystem.GameLib app)
    {
        int hit;
        int land = 0;
        int target = -1;
        int speed;
        int dir;
        int press;
        int rx;
        int ry;
        int auto_walk = 0;
        app.map_rewrite_flg = 1;
        if (move_play_chk(app, app.plyIdx))
        {
            return;
        }
        // While a move-after event waits on one moving character with message wait 3 or
        // mov_next_flg set, input is ignored.
        if (app.move_aft_eve != -1 && app.move_chr_cnt == 1 && (app.scr_msg_wait == 3 || app.mov_next_flg))
        {
            return;
        }
        // One-shot refresh of the entry the player stands on. Mode 4 reports worp entries without
        // copying their parameters.
        if (app.ply_atr_now_eve_set_flg)
        {
            app.ply_atr_now_eve = chr_idx_search(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 4);
            app.ply_atr_now_eve_set_flg = false;
        }
        // A nonzero air_ship_addy is added to air_ship_ofy each frame, and this branch always
        // returns. For example, addy -12 from 96 reaches 0 after 8 frames. At 0 or below, landing
        // needs no mode-0 character at the position and a hit code from 0..table limit outside
        // KEY_DIR_25..KEY_DIR_26. Otherwise addy becomes KEY_DIR_0 and the offset restarts at 0.
        if (app.air_ship_addy != 0)
        {
            app.air_ship_ofy += app.air_ship_addy;
            app.sftKeyChg = 0;
            app.sftKeyChg2 = 0;
            if (app.air_ship_ofy <= 0)
            {
                // Mode 0 can also copy a worp entry's parameters through worp_hit_para_set as a
                // side effect of this search.
                target = chr_idx_search(app, app.plyIdx, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 0);
                land = 0;
                if (target < 0)
                {
                    hit = hit_chk2(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], 0, 0);
                    if (hit < (int)map_hit_tbl[(int)map_png_tbl[0][0]][0] && hit >= KEY_DIR_0 && (hit < KEY_DIR_25 || hit > KEY_DIR_26))
                    {
                        land = 1;
                    }
                }
                if (land == 0)
                {
                    app.air_ship_ofy = 0;
                    app.air_ship_addy = KEY_DIR_0;
                }
                else
                {
                    // A landing starts script KEY_DIR_17, places slot 2 at the player's position,
                    // records that position in scr_hensu[93] and [94], and requests bgm 8.
                    app.air_ship_addy = 0;
                    app.air_ship_ofy = 0;
                    app.scr_hensu[3] = KEY_DIR_17;
                    app.scr_hensu[0] = 1;
                    app.scr_hensu[93] = (app.gchr_x[2] = app.gchr_x[app.plyIdx]);
                    app.scr_hensu[94] = (app.gchr_y[2] = app.gchr_y[app.plyIdx]);
                    bgm_req(app, 8);
                }
            }
            else if (app.air_ship_ofy >= 96)
            {
                app.air_ship_ofy = 96;
                app.air_ship_addy = 0;
            }
            return;
        }
        // The soft keys are reset only while both bits of mask 3072 are clear on the player's
        // flag.
        if ((app.gchr_flg[app.plyIdx] & 3072) == 0)
        {
            app.sftKeyChg = 2;
            app.sftKeyChg2 = 0;
            if (app.scr_flg[138] != 0)
            {
                app.sftKeyChg2 = 5;
            }
        }
        // A nonzero result from gchr_think in mode 1 means the player's action took the frame.
        if (gchr_think(app, app.plyIdx, 1) != 0)
        {
            return;
        }
        if (app.scr_hensu[299] == 0)
        {
            app.scr_hensu[251] = app.gchr_x[app.plyIdx];
            app.scr_hensu[252] = app.gchr_y[app.plyIdx];
        }
        // Clears bit 128 of the player's flag, the same bit that is set together with 64 below
        // when movement continues without a key.
        app.gchr_flg[app.plyIdx] &= -129;
        app.scr_flg[10] = 0;
        // A pending start message runs once: value 1 chooses script 4, and any other nonzero value
        // chooses KEY_DIR_10 and calls eve_msg_go_chk.
        if (app.iniMesFlg != 0)
        {
            if (app.iniMesFlg == 1)
            {
                app.scr_hensu[3] = 4;
            }
            else
            {
                app.scr_hensu[3] = KEY_DIR_10;
                eve_msg_go_chk(app);
            }
            app.scr_hensu[0] = 1;
            app.iniMesFlg = 0;
            return;
        }
        if (app.quick_save_flg != 0)
        {
            app.quick_save_flg = 0;
            app.quick_save_cansel = 0;
        }
        // Runs once at the end of each walk step (bit 4). Each step lowers worpWalk, and reaching
        // 0 requests a quick save (flag 1). Talk targets are only checked once worpWalk is 0.
        if (app.pshChr == -1 && (app.player_walk_end_flg & 4) != 0)
        {
            if (app.worpWalk != 0)
            {
                app.worpWalk--;
                if (app.worpWalk == 0)
                {
                    app.quick_save_flg = 1;
                }
            }
            app.player_walk_end_flg = 0;
            if (app.gchr_hp[app.plyIdx] <= 0)
            {
                return;
            }
            if (app.worpWalk == 0)
            {
                target = talk_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 0);
                if (target != -1)
                {
                    // When scr_flg[KEY_DIR_25] is 2 or 3, only char type 11 may trigger. Otherwise
                    // type 11 is ignored.
                    if (app.scr_flg[KEY_DIR_25] != 2 && app.scr_flg[KEY_DIR_25] != 3 && app.gchr_char_type[target] == 11)
                    {
                        target = -1;
                    }
                    else if (app.scr_flg[KEY_DIR_25] == 2 || app.scr_flg[KEY_DIR_25] == 3)
                    {
                        if (app.gchr_char_type[target] != 11)
                        {
                            target = -1;
                        }
                    }
                }
            }
            if (target != -1)
            {
                app.scr_hensu[11] = (short)app.plyIdx;
                // An event starts only for a target other than the one already recorded, so
                // standing still never triggers it twice. scr_flg[KEY_DIR_22] becomes 1 when
                // player and target face the same way, and a pending quick save is raised to 2.
                if (app.ply_atr_now_eve != target && Scr_event_go_chk(app, (short)target))
                {
                    app.scr_flg[KEY_DIR_22] = 0;
                    if (app.gchr_muki[app.plyIdx] == app.gchr_muki[target])
                    {
                        app.scr_flg[KEY_DIR_22] = 1;
                    }
                    if (app.quick_save_flg != 0)
                    {
                        app.quick_save_flg = 2;
                    }
                    app.mini_map_wait = 0;
                    app.ply_atr_now_eve = target;
                }
                else if (app.gchr_char_type[target] != 9)
                {
                    if (app.ply_atr_now_eve != target)
                    {
                        app.ply_atr_now_eve = -1;
                    }
                    target = -1;
                }
                app.worp_snd_flg = 0;
            }
            else
            {
                app.ply_atr_now_eve = -1;
                land = 0;
            }
        }
        // Input is read only without a step-end target, with no effect drawing or a finished one,
        // and with a think counter of 0 or tnk_act_chk approval. tnk_act_chk is only called, and
        // so only counts down, when the counter is nonzero.
        if (target == -1 && (app.efe_draw_flg == 0 || (app.efe_draw_flg & 128) != 0) && (app.gchr_think_cnt[app.plyIdx] == 0 || (tnk_act_chk(app, app.plyIdx) && app.pshChr == -1)))
        {
            app.genFlg = 1;
            if (auto_walk == 0 && app.worpWalk == 0)
            {
                int flick = flick_chk(KEY_DIR_ANA_ALL, 382, 312, 195, 328, 382, 590, 195, KEY_DIR_ANA_ALL);
                app.genFlg = app.delFlg = 0;
                // && binds tighter than ||, so a flick result of 1 opens the menu even when movKey
                // is set, while the soft key needs movKey 0.
                if (app.movKey == 0 && (shared_data.joyTrg & _KEY_DIR_SOFT1) != 0L || flick == 1)
                {
                    snd_req_sub(app, KEY_DIR_4, 1);
                    shared_data.mnuFlg = KEY_DIR_20;
                    app.sftKeyChg = 3;
                    app.sftKeyChg2 = 0;
                    app.scr_hensu[7] = 1;
                    app.selMnu = 0;
                    sel_ctrl_sub_init(app, 2, app.selMnu, 10, 5, 1);
                    // The player's object position and facing are saved into scr_hensu[294], [295]
                    // and [1110] when the menu opens.
                    app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
                    app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
                    app.scr_hensu[1110] = app.gchr_muki[app.plyIdx];
                    app.cur_col = 0;
                    app.show_stat_sel = 0;
                    app.show_chr = 0;
                    app.show_skill_flg = 0;
                    app.show_chr_sel = 0;
                    app.sub_menu_flg = 0;
                    app.item_chg_flg = 0;
                    app.player_max = (sbyte)player_num_get(app);
                    app.map_name_pha = 0;
                    app.show_item_sel = 0;
                    app.show_quest_sel = 0;
                    if (flick == 1)
                    {
                        app.menu_act_time = -5;
                    }
                }
                else
                {
                    // This branch runs on the select key or on magic input. A mode-1 talk check
                    // runs only when select was pressed, so magic input alone leaves target at -1.
                    if (app.movKey == 0 && ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0L || app.magTrg != 0 || app.mag_atk_cnt != 0))
                    {
                        target = -1;
                        if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0L)
                        {
                            target = talk_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 1);
                        }
                        app.mini_map_wait = 0;
                        bool ev_go = false;
                        if (app.scr_flg[KEY_DIR_25] == 0 && target != -1 && app.gchr_char_type[target] == 8)
                        {
                            ev_go = Scr_event_go_chk(app, (short)target);
                            if (ev_go && (app.gchr_flg[target] & 192) == 0 && app.gchr_image_num[target] >= 0 && app.gchr_image_num[target] <= KEY_DIR_25)
                            {
                                // (muki+2)&3 turns the target to face the player. For example, the
                                // player at 3 gives 5&3=1.
                                app.gchr_muki[target] = (sbyte)(app.gchr_muki[app.plyIdx] + 2 & 3);
                            }
                            // The sound plays unless the target's flag has bit 536870912 set.
                            if ((app.gchr_flg[target] & 536870912) == 0)
                            {
                                snd_req_sub(app, KEY_DIR_4, 1);
                            }
                        }
                        else if (app.scr_hensu[299] == 0)
                        {
                            // Without an event, the action depends on scr_flg[KEY_DIR_25]. Value 0
                            // checks mode 3 at the player's spot, and then 60 to the left when x
                            // is at least 60. Values 1 or 4 test the cell one step ahead. Values 2
                            // or 3 start the flying offset moving at -12.
                            if (app.scr_flg[KEY_DIR_25] == 0)
                            {
                                hit = 0;
                                target = talk_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 3);
                                if (target < 0 && app.gchr_x[app.plyIdx] >= 60)
                                {
                                    target = talk_chk(app, (short)(app.gchr_x[app.plyIdx] - 60), app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 3);
                                    hit = 1;
                                }
                                // Talk result 2 with scr_flg[58] set starts script KEY_DIR_16 and
                                // restarts the flying offset with the same KEY_DIR_0 step used on
                                // a failed landing.
                                if (target == 2 && app.scr_flg[58] != 0)
                                {
                                    app.scr_hensu[3] = KEY_DIR_16;
                                    app.scr_hensu[0] = 1;
                                    app.air_ship_ofy = 0;
                                    app.air_ship_addy = KEY_DIR_0;
                                }
                            }
                            else if (app.scr_flg[KEY_DIR_25] == 1 || app.scr_flg[KEY_DIR_25] == 4)
                            {
                                // rx and ry are the cell 60 units ahead in the facing direction,
                                // since each call shifts only the axis that matches muki.
                                rx = muki_pos_get(app, 0, app.gchr_x[app.plyIdx], app.gchr_muki[app.plyIdx], 60);
                                ry = muki_pos_get(app, 1, app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx], 60);
                                hit = hit_chk2(app, (short)rx, (short)ry, 0, 0);
                                if (hit < (int)map_hit_tbl[0][0])
                                {
                                    hit = chr_idx_search(app, app.plyIdx, (short)rx, (short)ry, 1);
                                    // The ahead cell counts as clear when no character blocks it
                                    // or when the blocker is type 11 or has image 96 or
                                    // KEY_DIR_15. Script KEY_DIR_15 then starts with the player's
                                    // position copied into slot 1 and scr_hensu[253] and [254].
                                    if (hit < 0 || app.gchr_char_type[hit] == 11 || app.gchr_image_num[hit] == 96 || app.gchr_image_num[hit] == KEY_DIR_15)
                                    {
                                        app.scr_hensu[3] = KEY_DIR_15;
                                        app.scr_hensu[0] = 1;
                                        app.scr_hensu[253] = (app.gchr_x[1] = app.gchr_x[app.plyIdx]);
                                        app.scr_hensu[254] = (app.gchr_y[1] = app.gchr_y[app.plyIdx]);
                                    }
                                }
                            }
                            else if (app.scr_flg[KEY_DIR_25] == 2 || app.scr_flg[KEY_DIR_25] == 3)
                            {
                                app.air_ship_addy = -12;
                            }
                        }
                    }
                    else if ((app.gchr_flg[app.plyIdx] & 3072) == 0)
                    {
                        app.genFlg = 1;
                        // A quick save requested by chara_worp is made here once, when idle
                        // control resumes with both bits of mask 3072 clear.
                        if (app.q_save_flg)
                        {
                            q_save(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx]);
                            app.q_save_flg = false;
                        }
                    }
                }
            }
            if (app.genFlg == 1)
            {
                app.gchr_think_cnt[app.plyIdx] = 0;
                dir = -1;
                // The base speed is KEY_DIR_3, or 6 when scr_hensu[299] is 0. Both may be
                // overridden below.
                speed = KEY_DIR_3;
                if (app.scr_hensu[299] == 0)
                {
                    speed = 6;
                }
                if (app.worpWalk != 0)
                {
                    dir = app.gchr_muki[app.plyIdx];
                }
                else if (auto_walk == 0 && app.movKey == 0)
                {
                    // press holds only the movement bits that went down this frame. A steady hold
                    // with no new press keeps the previous mov_vec, so holding two keys does not
                    // switch between them.
                    press = (int)((shared_data.joy ^ app.mov_joy_old) & shared_data.joy & DEF_KEY_MOVE);
                    if ((press & DEF_KEY_MOVE) == 0L && (shared_data.joy & DEF_KEY_MOVE) != 0L && (app.mov_joy_old & DEF_KEY_MOVE) == (shared_data.joy & DEF_KEY_MOVE))
                    {
                        dir = app.mov_vec;
                    }
                    else
                    {
                        // Newly pressed keys are checked in a fixed priority: bit 128 gives dir 2,
                        // 64 gives 0, 1 gives 1, and 8 gives 3.
                        if ((press & 128L) != 0L)
                        {
                            dir = 2;
                        }
                        else if ((press & 64L) != 0L)
                        {
                            dir = 0;
                        }
                        else if ((press & 1L) != 0L)
                        {
                            dir = 1;
                        }
                        else if ((press & 8L) != 0L)
                        {
                            dir = 3;
                        }
                        // The auto save counts frames without a new direction. A press sets the
                        // flag count and a wait of 1. The first such frame lowers the wait to 0,
                        // and the next saves if the count is positive and scr_hensu[261] is 0.
                        if (dir == -1)
                        {
                            if (game_q_save_wait > 0L)
                            {
                                game_q_save_wait -= 1L;
                            }
                            else if (game_q_save_flg > 0L && app.scr_hensu[261] == 0)
                            {
                                game_q_save_flg = 0L;
                                game_save(app, now_get_game_time(app), 3);
                            }
                        }
                        else
                        {
                            game_q_save_flg += 1L;
                            game_q_save_wait = 1L;
                        }
                    }
                    // Held keys fall back to the same priority when nothing new was pressed.
                    if (dir == -1)
                    {
                        if ((shared_data.joy & 128L) != 0L)
                        {
                            dir = 2;
                        }
                        else if ((shared_data.joy & 64L) != 0L)
                        {
                            dir = 0;
                        }
                        else if ((shared_data.joy & 1L) != 0L)
                        {
                            dir = 1;
                        }
                        else if ((shared_data.joy & 8L) != 0L)
                        {
                            dir = 3;
                        }
                    }
                    app.mov_joy_old = (int)shared_data.joy;
                    app.mov_vec = dir;
                }
                if (dir >= 0)
                {
                    if (app.scr_flg[KEY_DIR_4] != 0)
                    {
                        app.movKey = 1;
                    }
                }
                else if (app.movKey == 1 || auto_walk != 0)
                {
                    app.gchr_flg[app.plyIdx] |= 192;
                    dir = app.gchr_muki[app.plyIdx];
                    speed *= 2;
                }
                if (dir >= 0)
                {
                    app.debComIdx = 0;
                    int dist = 60;
                    // When the bit selected by KEY_DIR_3 in sys_save[KEY_DIR_12] is set, the speed
                    // becomes KEY_DIR_18 whatever was chosen before.
                    if ((shared_data.sys_save[KEY_DIR_12] & KEY_DIR_3) != 0)
                    {
                        speed = KEY_DIR_18;
                    }
                    app.mini_map_wait = 8;
                    // An ordinary walk records the start position, sets player_walk_end_flg to 1
                    // (the step-end code above checks bit 4 of this flag), and moves 60 units.
                    // Speed is halved by scr_flg[KEY_DIR_5].
                    if (app.mag_atk_cnt == 0)
                    {
                        if (app.scr_flg[KEY_DIR_5] != 0)
                        {
                            speed /= 2;
                        }
                        app.player_walk_end_flg = 1;
                        app.ply_old_x = app.gchr_x[app.plyIdx];
                        app.ply_old_y = app.gchr_y[app.plyIdx];
                        if (app.scr_flg[KEY_DIR_25] != 0)
                        {
                            speed = KEY_DIR_18;
                            if ((shared_data.sys_save[KEY_DIR_12] & KEY_DIR_3) != 0)
                            {
                                speed = KEY_DIR_18;
                            }
                            dist = 60;
                        }
                        gchr_move(app, app.plyIdx, (sbyte)dir, (short)dist, 0, speed, 1);
                        app.scr_hensu[92] = app.gchr_muki[app.plyIdx];
                    }
                    else
                    {
                        // During magic attack, directions above 3 are folded: 4 and 7 become 0,
                        // and 5 and 6 become 2. The move code then also carries KEY_DIR_4.
                        if (dir > 3)
                        {
                            if (dir == 4 || dir == 7)
                            {
                                dir = 0;
                            }
                            else
                            {
                                dir = 2;
                            }
                        }
                        gchr_move(app, app.plyIdx, (sbyte)(dir | KEY_DIR_4), (short)dist, 0, speed, 1);
                    }
                }
            }
        }
        // magTrg is cleared on every path that gets this far.
        app.magTrg = 0;
    }

    /// <summary>
    /// Lowers the character's act counter by one on each call, so the call itself advances the
    /// countdown. It returns false when flag 16384 is set and hp is exactly 0. Otherwise it returns
    /// true for flag 8192, or when the counter has reached 0 and the script is unlocked.
    /// </summary>
    private bool tnk_act_chk(gameSystem.GameLib app, int num)
    {
        bool result = false;
        if (app.gchr_act_cnt[num] != 0)
        {
            app.gchr_act_cnt[num]--;
        }
        if ((app.gchr_flg[num] & 16384) != 0 && app.gchr_hp[num] == 0)
        {
            return result;
        }
        if ((app.gchr_flg[num] & 8192) != 0 || (app.gchr_act_cnt[num] == 0 && !Scr_lock_chk(app)))
        {
            result = true;
        }
        return result;
    }

    private void paint_scr(gameSystem.GameLib app)
    {
        int i;
        // Draw order for the two layers: by default effects go first and cock_disp second. With
        // the menu open the order is reversed, so cock_disp is drawn under the effects.
        int[] order = new int[]
        {
            1,
            0
        };
        if (app.eveChrCnt == 0)
        {
            return;
        }
        gctrl_v2_ctrl_draw(app);
        // When msg_game_ctrl returns 0, only cock_disp runs and effects are not drawn.
        if (msg_game_ctrl(app) != 0)
        {
            if (shared_data.mnuFlg != 0)
            {
                order[0] = 0;
                order[1] = 1;
            }
            for (i = 0; i < 2; i++)
            {
                if (order[i] == 0)
                {
                    cock_disp(app);
                }
                else
                {
                    efe_control();
                    shared_data.draw_3d_flg = 0;
                    draw_req_effect(0, 500);
                    draw_req_effect(3, 500);
                    i3d_flush(app);
                    shared_data.draw_counter = 0;
                }
            }
        }
        else
        {
            cock_disp(app);
        }
    }

    /// <summary>
    /// Draws visible, live characters except image 80. Wide characters and types 2 and KEY_DIR_0
    /// are drawn at once, in falling index order. One-cell characters (atr_size_x 60..119) are
    /// collected and drawn by rising y, so lower ones overlap those above.
    /// </summary>
    private void char_disp(gameSystem.GameLib app)
    {
        int cnt;
        int i;
        int j;
        int y1;
        int y2;
        int swap;
        // Capacity 115 assumes eveChrCnt never exceeds the slot limit.
        short[] order = new short[115];
        cnt = 0;
        i = app.eveChrCnt - 1;
        while (i >= 0)
        {
            if (gchr_chk_life(app, i) && chk_scr_area(app, i, (int)app.gchr_x[i], (int)app.gchr_y[i], 0) && app.gchr_image_num[i] != 80)
            {
                if (app.gchr_atr_size_x[i] / 60 == 1 && app.gchr_char_type[i] != 2 && app.gchr_char_type[i] != KEY_DIR_0)
                {
                    order[cnt++] = (short)i;
                }
                else
                {
                    gchr_disp(app, i);
                }
            }
            i--;
        }
        i = 0;
        // Bubble sort that moves smaller y toward the front. It swaps only on strict less, so
        // characters on the same row keep their collection order (higher index first).
        while (i < cnt - 1)
        {
            for (j = cnt - 1; j > i; j--)
            {
                y1 = (int)app.gchr_y[(int)order[j]];
                y2 = (int)app.gchr_y[(int)order[j - 1]];
                if (y1 < y2 || app.gchr_image_num[(int)order[j - 1]] == 80)
                {
                    swap = (int)order[j];
                    order[j] = order[j - 1];
                    order[j - 1] = (short)swap;
                }
            }
            i++;
        }
        i = 0;
        while (i < cnt)
        {
            gchr_disp(app, (int)order[i]);
            i++;
        }
    }

    /// <summary>
    /// A separate pass that draws only the image-80 characters char_disp leaves out, so where it is
    /// called decides whether they appear above or below the others.
    /// </summary>
    private void char_disp_sub(gameSystem.GameLib app)
    {
        int i = app.eveChrCnt - 1;
        while (i >= 0)
        {
            if (app.gchr_image_num[i] == 80 && gchr_chk_life(app, i) && chk_scr_area(app, i, (int)app.gchr_x[i], (int)app.gchr_y[i], 0))
            {
                gchr_disp(app, i);
            }
            i--;
        }
    }

    /// <summary>
    /// Moves the player to a chip position. During efe_wait_pha 1 it only stores the destination
    /// and facing for later. It also requests the quick save that player_main makes when
    /// scr_hensu[261] is 0.
    /// </summary>
    private void chara_worp(gameSystem.GameLib app, short chipx, short chipy, sbyte muki)
    {
        if (app.scr_hensu[261] == 0)
        {
            app.q_save_flg = true;
        }
        if (app.efe_wait_pha == 1)
        {
            app.efe_wait_worp_x = chipx;
            app.efe_wait_worp_y = chipy;
            app.efe_wait_worp_muki = muki;
            return;
        }
        gctrl_chara_worp(app, app.plyIdx, chipx, chipy, muki);
        ply_next_pos_init(app);
        app.scr_flg[KEY_DIR_16] = KEY_DIR_4;
    }

    /// <summary>
    /// Packs the player's make position and facing into the first three makParDat entries, the same
    /// buffer worp_hit_para_set fills.
    /// </summary>
    private void worp_pos_para_set(gameSystem.GameLib app)
    {
        app.makParCnt = 3;
        app.makParDat[0] = app.gchr_make_x[app.plyIdx];
        app.makParDat[1] = app.gchr_make_y[app.plyIdx];
        app.makParDat[2] = app.gchr_make_muki[app.plyIdx];
    }

    /// <summary>
    /// True when the character's box, widened by a margin of ofs+60 on every side, overlaps any
    /// view rectangle 0..scr_hensu[290], or the main scroll area when scr_flg[KEY_DIR_1] is set.
    /// For example, with no zoom, a view at 0 with width 480 and ofs 0 accepts x where x+width &gt;
    /// -60 and x &lt; 540.
    /// </summary>
    private bool chk_scr_area(gameSystem.GameLib app, int num, int x, int y, int ofs)
    {
        int width = app.gchr_atr_size_x[num];
        int height = app.gchr_atr_size_y[num];
        // A zero or negative width is replaced by a 60x60 box, the height included.
        if (width <= 0)
        {
            width = (height = 60);
        }
        for (int i = 0; i <= (int)app.scr_hensu[290]; i++)
        {
            int left = (int)app.v2_scr_x[i];
            int top = (int)app.v2_scr_y[i];
            int area_w = (int)app.v2_scr_put_dot_size_x[i];
            int area_h = (int)app.v2_scr_put_dot_size_y[i];
            // When zoomed, each view grows by half the screen width to the left plus a full screen
            // width overall, and by 380 upward and 640 in height. It is then clamped to the
            // scr_min/scr_max limits.
            if (this.layer_zoom[1] != 1f || this.zoom_normal_flg != 0)
            {
                left = (int)app.v2_scr_x[i] - this.screen_width / 2;
                top = (int)app.v2_scr_y[i] - 380;
                area_w = (int)app.v2_scr_put_dot_size_x[i] + this.screen_width;
                area_h = (int)app.v2_scr_put_dot_size_y[i] + 640;
                if (left < app.scr_min_x)
                {
                    left = app.scr_min_x;
                }
                if (top < app.scr_min_y)
                {
                    top = app.scr_min_y;
                }
                if (left + area_w > app.scr_max_x)
                {
                    area_w = app.scr_max_x - left;
                }
                if (top + area_h > app.scr_max_y)
                {
                    area_h = app.scr_max_y - top;
                }
            }
            if (x + width > left - ofs - 60 && x < left + ofs + area_w + 60 && y + height > top - ofs - 60 && y < top + ofs + area_h + 60)
            {
                return true;
            }
        }
        return app.scr_flg[KEY_DIR_1] != 0 && x + width > app.scr_x - ofs - 60 && x < app.scr_x + ofs + app.scr_put_dot_size_x + 60 && y + height > app.scr_y - ofs - 60 && y < app.scr_y + ofs + app.scr_put_dot_size_y + 60;
    }

    /// <summary>
    /// Queues a stop of the named animation after wait calls of obj_ani_end_set_chk. It uses the
    /// first slot marked -1, and the request is dropped if all KEY_DIR_15 slots are busy.
    /// </summary>
    private void obj_ani_end_set2(gameSystem.GameLib app, int obj_idx, string ani_name, int wait)
    {
        for (int i = 0; i < KEY_DIR_15; i++)
        {
            if (app.obj_ani_end_req_dat[i, 0] == -1)
            {
                app.obj_ani_end_req_dat[i, 0] = obj_idx;
                app.obj_ani_end_req_dat[i, 1] = wait;
                app.obj_ani_end_req_name[i] = ani_name;
                break;
            }
        }
    }

    /// <summary>
    /// Counts each queued request down once per call. For example, a wait of 2 becomes 1, then 0,
    /// and the stop happens on the third call. The slot is freed even when the object is null.
    /// </summary>
    private void obj_ani_end_set_chk(gameSystem.GameLib app)
    {
        for (int i = 0; i < KEY_DIR_15; i++)
        {
            if (app.obj_ani_end_req_dat[i, 0] != -1)
            {
                if (app.obj_ani_end_req_dat[i, 1] == 0)
                {
                    if (GSYS.cobj_data_obj[app.obj_ani_end_req_dat[i, 0]] != null)
                    {
                        GSYS.cobj_data_obj[app.obj_ani_end_req_dat[i, 0]].animation.Stop(app.obj_ani_end_req_name[i]);
                    }
                    app.obj_ani_end_req_dat[i, 0] = -1;
                    app.obj_ani_end_req_dat[i, 1] = 0;
                    app.obj_ani_end_req_name[i] = string.Empty;
                }
                else
                {
                    app.obj_ani_end_req_dat[i, 1]--;
                }
            }
        }
    }
}
