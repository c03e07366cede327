/*
 * Runs one frame of a scripted move for character num, chosen by app.ply_act_flg: straight
 * descent, a walk to a target point, a vertical bounce, a table-driven arc, a drop, or an approach
 * followed by a short fall. When a move ends it snaps the character to its target in
 * ply_act_mov_pos, calls ply_act_end to clear the action bits, and may then check for an
 * overlapping character to start a script event or a new action. ply_main_chg swaps control
 * between slots 0 and 1 and saves the outgoing slot's map, position and hp into scr_hensu. The
 * smaller helpers pick the tracked NPC, measure distances and test widened boxes for overlap. All
 * state lives on app, and bits of scr_hensu[1394] gate most branches.
 */
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Returns 1 when the frame is skipped, 2 when a script event was started after landing, and
    /// otherwise 0, or 1 when a mode 6 or 7 landing saw bits 16 and 2 both set.
    /// </summary>
    private int ply_act_go(gameSystem.GameLib app, int num)
    {
        // area is both the result and a marker: 99 means the move just finished and the landing
        // checks at the end of the method must run.
        int area = 0;

        // area2 is the index of an x,y pair in ply_act_mov_pos and ply_act_mov_sub: slot 0 reads
        // entries 2 and 3, slot 1 reads 4 and 5, and any num of 2 or more shares entries 0 and 1;
        // e.g. num 1 gives (1+1)<<1 = 4.
        int area2;
        if (num < 2)
        {
            area2 = (num + 1) << 1;
            if (num == (int)app.plyIdx && (int)app.gchr_hp[num] == 0)
            {
                return 1;
            }
        }
        else
        {
            area2 = 0;
        }
        // area3 is set to 9 only by the mode 9 drop, so that the chr_lift_save at the end is
        // skipped.
        int area3 = 0;
        // The counter rises even on frames that return early below; each finishing branch compares
        // it with KEY_DIR_28 and resets it, so a move that never reaches its target still ends.
        ++app.ply_act_time_out;
        if (num > 2 && ((int)app.scr_hensu[1394] & 16) != 0)
            return 1;
        if (((int)app.scr_hensu[1394] & 4096) != 0 && num != (int)app.plyIdx)
            return 1;
        // Mode 4 lowers the character 10 pixels a frame until it reaches the target y, then hands
        // over to mode 3 (mode 2 for slot 1) through ply_act_init.
        if ((int)app.ply_act_flg == 4)
        {
            if ((int)app.gchr_y[num] < (int)app.ply_act_mov_pos[area2 + 1])
            {
                int area4 = 10;
                app.gchr_y[num] = app.gchr_object_y[num] += (short)area4;
            }
            else
            {
                app.ply_act_flg = num != 1 ? (sbyte)3 : (sbyte)2;
                ply_act_init(app, num, (int)app.ply_act_flg);
            }
        }
        else if ((int)app.ply_act_flg == 2 || (int)app.ply_act_flg == 3)
        {
            // Modes 2 and 3 steer the bottom-centre point of the box; e.g. x 100, width 16, y 50,
            // height 24 gives the point (108, 73).
            int area4 = (int)app.gchr_x[num] + (int)app.gchr_atr_size_x[num] / 2;
            int area6 = (int)app.gchr_y[num] + ((int)app.gchr_atr_size_y[num] - 1);
            // Being within 8 pixels on both axes counts as arrival: the box is placed so its
            // bottom-centre sits exactly on the target, speeds are zeroed and ply_act_flg becomes
            // -1.
            if (area4 >= (int)app.ply_act_mov_pos[area2] - 8 && area4 <= (int)app.ply_act_mov_pos[area2] + 8 && (area6 >= (int)app.ply_act_mov_pos[area2 + 1] - 8 && area6 <= (int)app.ply_act_mov_pos[area2 + 1] + 8))
            {
                app.gchr_x[num] = app.gchr_object_x[num] = (short)((int)app.ply_act_mov_pos[area2] - (int)app.gchr_atr_size_x[num] / 2);
                app.gchr_y[num] = app.gchr_object_y[num] = (short)((int)app.ply_act_mov_pos[area2 + 1] - ((int)app.gchr_atr_size_y[num] - 1));
                if (num < 2)
                {
                    // ply_fmov_x/y hold slots 0 and 1 positions shifted left 16 bits, so they are
                    // refreshed whenever those slots are moved directly here.
                    app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
                    app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
                }
                app.gchr_spd_x[num] = app.gchr_spd_y[num] = (short)0;
                app.ply_act_flg = (sbyte)-1;
            }
            else
            {
                // Each axis moves only while outside its 8-pixel window, by speed divided by
                // KEY_DIR_20; if that quotient is 0 the step could never close the gap, so gchr_x
                // is set straight to the aligned value.
                if (area4 < (int)app.ply_act_mov_pos[area2] - 8 || area4 > (int)app.ply_act_mov_pos[area2] + 8)
                {
                    int area8 = app.gchr_spd_x[num] / KEY_DIR_20;
                    app.gchr_x[num] = app.gchr_object_x[num] += (short)area8;
                    if (app.gchr_spd_x[num] / KEY_DIR_20 == 0)
                        app.gchr_x[num] = (short)((int)app.ply_act_mov_pos[area2] - (int)app.gchr_atr_size_x[num] / 2);
                    if (num < 2)
                        app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
                }
                if (area6 < (int)app.ply_act_mov_pos[area2 + 1] - 8 || area6 > (int)app.ply_act_mov_pos[area2 + 1] + 8)
                {
                    int area8 = app.gchr_spd_y[num] / KEY_DIR_20;
                    app.gchr_y[num] = app.gchr_object_y[num] += (short)area8;
                    if (app.gchr_spd_y[num] / KEY_DIR_20 == 0)
                        app.gchr_y[num] = (short)((int)app.ply_act_mov_pos[area2 + 1] - ((int)app.gchr_atr_size_y[num] - 1));
                    if (num < 2)
                        app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
                }
            }
        }
        else if ((int)app.ply_act_flg == 6)
        {
            // In modes 6 and 7, ply_sub_num's character does nothing while bit 4 is set.
            if (num == (int)app.ply_sub_num && ((int)app.scr_hensu[1394] & 4) != 0)
                return 1;
            // throw_ofs shrinks by the size of the vertical speed each frame and is clamped at 0;
            // e.g. 10 with speed -4 becomes 6.
            if (app.throw_ofs > 0)
            {
                if ((int)app.gchr_spd_y[num] > 0)
                    app.throw_ofs -= (int)app.gchr_spd_y[num];
                else
                    app.throw_ofs += (int)app.gchr_spd_y[num];
            }
            if (app.throw_ofs < 0)
                app.throw_ofs = 0;

            app.gchr_y[num] = app.gchr_object_y[num] += (short)app.gchr_spd_y[num];

            // The horizontal error to the target x is corrected at most 16 pixels a frame; a
            // 40-pixel gap closes as 16, 16, 8.
            int area11 = (int)app.ply_act_mov_pos[area2] - (int)app.gchr_x[num];
            if (area11 != 0)
            {
                if (area11 < -16)
                    area11 = -16;
                else if (area11 > 16)
                    area11 = 16;
                app.gchr_x[num] += (short)area11;
                app.gchr_object_x[num] = app.gchr_x[num];
                if (num < 2)
                    app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
            }

            // A nonzero y in ply_act_mov_sub is an intermediate height. When y rises to it, or on
            // timeout, y snaps there, the entry is cleared so this happens once, and spd_y flips
            // sign: halved if gchr_muki[plyIdx] is 1, otherwise doubled, so -6 becomes 3 or 12.
            if ((int)app.ply_act_mov_sub[area2 + 1] != 0)
            {
                if (app.ply_act_time_out > KEY_DIR_28 || (int)app.gchr_y[num] <= (int)app.ply_act_mov_sub[area2 + 1])
                {
                    app.ply_act_time_out = 0;
                    app.gchr_y[num] = app.gchr_object_y[num] = app.ply_act_mov_sub[area2 + 1];
                    app.ply_act_mov_sub[area2 + 1] = 0;
                    app.gchr_spd_y[num] = (int)app.gchr_muki[app.plyIdx] != 1 ? (short)((int)app.gchr_spd_y[num] * -1 * 2) : (short)((int)app.gchr_spd_y[num] * -1 / 2);
                }
            }
            else if (app.ply_act_time_out > KEY_DIR_28 || (int)app.gchr_y[num] >= (int)app.ply_act_mov_pos[area2 + 1])
            {
                // On the final landing both axes snap to the target pair before ply_act_end clears
                // the action state.
                app.ply_act_time_out = 0;
                // area9 keeps scr_hensu[1394] as it was before ply_act_end clears bits, so the
                // tests below see the old bits 16 and 2.
                int area9 = (int)app.scr_hensu[1394];
                app.gchr_x[num] = app.gchr_object_x[num] = app.ply_act_mov_pos[area2];
                app.gchr_y[num] = app.gchr_object_y[num] = app.ply_act_mov_pos[area2 + 1];
                if (num < 2)
                {
                    app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
                    app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
                }
                area = 99;
                ply_act_end(app, num);

                if ((int)app.gchr_char_type[num] == 0)
                {
                    // For char_type 0, with bit 16 clear the code sets bit 2 and switches control
                    // through ply_main_chg; with bit 16 set it updates the position buffer three
                    // times and returns 1 only if the saved bit 2 was set.
                    if ((area9 & 16) == 0)
                    {
                        app.scr_hensu[1394] = (short)((int)app.scr_hensu[1394] | 2);
                        ply_main_chg(app);
                    }
                    else
                    {
                        ply_buf_update(app);
                        ply_buf_update(app);
                        ply_buf_update(app);
                        ply_trace(app);
                        area = 0;
                        if ((area9 & 2) != 0)
                            area = 1;
                    }
                }
                else if ((int)app.gchr_char_type[num] == 1 && (int)app.gchr_dmg[num] == -1)
                    app.gchr_dmg[num] = (sbyte)0;
            }
        }
        else if ((int)app.ply_act_flg == 7)
        {
            if (num == (int)app.ply_sub_num && ((int)app.scr_hensu[1394] & 4) != 0)
                return 1;
            if (app.throw_ofs > 0)
            {
                if ((int)app.gchr_spd_y[num] > 0)
                    app.throw_ofs -= (int)app.gchr_spd_y[num];
                else
                    app.throw_ofs += (int)app.gchr_spd_y[num];
            }
            if (app.throw_ofs < 0)
                app.throw_ofs = 0;
            // ply_act_ach_max chooses the row of ply_act_ach_tbl: 5, 6 and 7 map to rows 1, 2 and
            // 3, and any other value to row 0.
            int area9 = 0;
            switch (app.ply_act_ach_max)
            {
                case 5:
                    area9 = 1;
                    break;
                case 6:
                    area9 = 2;
                    break;
                case 7:
                    area9 = 3;
                    break;
            }
            app.gchr_x[num] = app.gchr_object_x[num] += (short)app.gchr_spd_x[num];
            // Each frame adds spd_x to x and the table entry at ply_act_ach_cnt to y, so the arc's
            // height profile comes from the table row.
            app.gchr_y[num] = app.gchr_object_y[num] += (short)ply_act_ach_tbl[area9][(int)app.ply_act_ach_cnt];
            if (num < 2)
            {
                app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
                app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
            }
            ++app.ply_act_ach_cnt;
            // The arc ends once ply_act_ach_cnt passes ply_act_ach_max, so entries up to index
            // ply_act_ach_max are read, or earlier on timeout.
            if (app.ply_act_time_out > KEY_DIR_28 || (int)app.ply_act_ach_cnt > app.ply_act_ach_max)
            {
                app.ply_act_time_out = 0;
                int area11 = (int)app.scr_hensu[1394];
                app.gchr_x[num] = app.gchr_object_x[num] = app.ply_act_mov_pos[area2];
                app.gchr_y[num] = app.gchr_object_y[num] = app.ply_act_mov_pos[area2 + 1];
                if (num < 2)
                {
                    app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
                    app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
                }
                area = 99;
                ply_act_end(app, num);

                if ((int)app.gchr_char_type[num] == 0)
                {
                    // The outcome matches mode 6, except that no position buffer updates are made
                    // when bit 16 was set.
                    if ((area11 & 16) != 0)
                    {
                        area = 0;
                        if ((area11 & 2) != 0)
                            area = 1;
                    }
                    else
                    {
                        app.scr_hensu[1394] = (short)((int)app.scr_hensu[1394] | 2);
                        ply_main_chg(app);
                    }
                }
                else if ((int)app.gchr_char_type[num] == 1 && (int)app.gchr_dmg[num] == -1)
                    app.gchr_dmg[num] = (sbyte)0;
            }
        }
        else if ((int)app.ply_act_flg == 9)
        {
            // Mode 9 drops the character by gchr_spd per frame (5 when that is 0) until it reaches
            // the object y of plyIdx.
            int area12 = (int)app.gchr_spd[num];
            if (area12 == 0)
                area12 = 5;
            app.gchr_y[num] = app.gchr_object_y[num] += (short)area12;
            if (app.ply_act_time_out > KEY_DIR_28 || (int)app.gchr_y[num] >= (int)app.gchr_object_y[app.plyIdx])
            {
                app.ply_act_time_out = 0;
                app.gchr_y[num] = app.gchr_object_y[num] = app.gchr_object_y[app.plyIdx];
                area = 99;
                area3 = 9;
                // area falls back to 0 for char_type 0 or 1 and for move type KEY_DIR_6, so only
                // other characters go on to the landing checks.
                if ((int)app.gchr_char_type[num] == 0)
                    area = 0;
                else if ((int)app.gchr_char_type[num] == 1)
                {
                    if ((int)app.gchr_dmg[num] == -1)
                        app.gchr_dmg[num] = (sbyte)0;
                    area = 0;
                }
                else if ((int)app.gchr_move_type[num] == KEY_DIR_6)
                {
                    bomb_mag_reset(app, num);
                    area = 0;
                }
                // Bit 8 saves a lift state at once, with mode 0, for characters that still go on
                // to the landing checks.
                if (area != 0 && ((int)app.scr_hensu[1394] & 8) != 0)
                    chr_lift_save(app, (int)app.scr_hensu[299], (int)app.scr_hensu[300], num, 0);
                ply_act_end(app, num);
            }
        }
        else if ((int)app.ply_act_flg >= 11 && (int)app.ply_act_flg <= KEY_DIR_1)
        {
            // Mode 11 up to KEY_DIR_1 walks toward the target while the distance exceeds KEY_DIR_4
            // and is smaller than last frame's distance, which is kept in inhala_dis at the end of
            // this branch.
            int area9 = sub_dis_get(app, (int)app.gchr_x[num], (int)app.gchr_y[num], (int)app.ply_act_mov_pos[area2], (int)app.ply_act_mov_pos[area2 + 1]);
            if (num < 2)
                app.draw_fall_line = app.draw_fall_line_fall[num];
            if (app.ply_act_time_out <= KEY_DIR_28 && area9 > KEY_DIR_4 && (area9 < (int)app.inhala_dis && app.draw_fall_line == 0))
            {
                app.gchr_x[num] = app.gchr_object_x[num] += (short)((int)app.gchr_spd_x[num] / KEY_DIR_20);
                app.gchr_y[num] = app.gchr_object_y[num] += (short)((int)app.gchr_spd_y[num] / KEY_DIR_20);
                if (num < 2)
                {
                    app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
                    app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
                }
            }
            else
            {
                // Only the owner of the action, or slot 0 or 1 while bit 4096 is set, carries out
                // the finish; other callers just update inhala_dis.
                if ((int)app.ply_act_num == num || num < 2 && ((int)app.scr_hensu[1394] & 4096) != 0)
                {
                    int num1 = -1;

                    // For slot 0 with bit 4, or with bit 8 and a stored old_ply_act_num, num1 is a
                    // carried companion: old_ply_act_num if set, otherwise slot 1. A char_type 1
                    // companion is released instead.
                    if (num == 0)
                    {
                        if (((int)app.scr_hensu[1394] & 4) != 0 || ((int)app.scr_hensu[1394] & 8) != 0 && (int)app.old_ply_act_num != -1)
                        {
                            if ((int)app.old_ply_act_num != -1)
                            {
                                num1 = (int)app.old_ply_act_num;
                                if ((int)app.gchr_char_type[num1] == 1)
                                {
                                    if ((int)app.gchr_dmg[num1] == -1)
                                        app.gchr_dmg[num1] = (sbyte)0;
                                    num1 = app.old_ply_act_num = -1;
                                }
                            }
                            else
                                num1 = 1;
                            if (num1 != -1)
                            {
                                // The companion is moved to the target x and keeps its vertical
                                // offset from num; e.g. companion y 40, num y 60 and target y 100
                                // give 80.
                                int area12 = (int)app.ply_act_mov_pos[area2];
                                int area13 = (int)app.gchr_y[num1] - (int)app.gchr_y[num];
                                area13 += (int)app.ply_act_mov_pos[area2 + 1];
                                app.gchr_x[num1] = app.gchr_object_x[num1] = (short)area12;
                                app.gchr_y[num1] = app.gchr_object_y[num1] = (short)area13;
                            }
                        }
                    }

                    // On every frame of the finish the mover is placed back on the target, so the
                    // fall below is the target y plus chr_eve_fal_siz, not a running sum.
                    app.ply_act_time_out = 0;
                    app.gchr_x[num] = app.gchr_object_x[num] = app.ply_act_mov_pos[area2];
                    app.gchr_y[num] = app.gchr_object_y[num] = app.ply_act_mov_pos[area2 + 1];
                    if (num < 2)
                    {
                        app.ply_fmov_x[num] = (int)app.gchr_x[num] << 16;
                        app.ply_fmov_y[num] = (int)app.gchr_y[num] << 16;
                    }

                    // Except for flag KEY_DIR_1, a fall line is set 2 pixels below the box, and
                    // chr_eve_fal_siz grows by 1 each frame and is added to y for the mover and
                    // the companion, giving an accelerating drop.
                    if ((int)app.ply_act_flg != KEY_DIR_1)
                    {
                        app.chr_eve_num = (sbyte)num;
                        app.draw_fall_line = (int)app.gchr_y[num] + (int)app.gchr_atr_size_y[num] + 2;
                        ++app.chr_eve_fal_siz;
                        app.gchr_y[num] = app.gchr_object_y[num] += (short)app.chr_eve_fal_siz;
                        if (num1 != -1)
                        {
                            app.chr_eve_num_sub = num1;
                            app.gchr_y[num1] = app.gchr_object_y[num1] += (short)app.chr_eve_fal_siz;
                        }
                        if (num < 2)
                            app.draw_fall_line_fall[num] = (short)app.draw_fall_line;
                    }
                    // The finish completes when no fall line is set or chr_eve_fal_siz reaches 10;
                    // until then this branch repeats each frame because the nonzero fall line
                    // blocks the walking step.
                    if (app.draw_fall_line == 0 || (int)app.chr_eve_fal_siz >= 10)
                    {
                        if (num1 != -1 && (int)app.gchr_move_type[num1] == KEY_DIR_6)
                        {
                            bomb_mag_reset(app, num1);
                            num1 = app.old_ply_act_num = -1;
                        }
                        ply_act_end(app, num);

                        if (num == (int)app.plyIdx)
                            app.separate_flg = (sbyte)1;

                        // For slots 0 and 1 with bits 2 and 128 both set, both slots' make
                        // positions are reloaded from scr_hensu and a warp is queued through
                        // scr_hensu[6] = 6 using plyIdx's stored map; otherwise only num's warp
                        // parameters are set.
                        if (num < 2 && ((int)app.scr_hensu[1394] & 2) != 0 && ((int)app.scr_hensu[1394] & 128) != 0)
                        {
                            app.worpPosX = (int)app.scr_hensu[1426 + (int)app.plyIdx];
                            app.worpPosY = (int)app.scr_hensu[1428 + (int)app.plyIdx];
                            app.scr_hensu[1408 + (int)app.plyIdx] = app.gchr_make_x[(int)app.plyIdx] = (short)app.worpPosX;
                            app.scr_hensu[1410 + (int)app.plyIdx] = app.gchr_make_y[(int)app.plyIdx] = (short)app.worpPosY;
                            app.scr_hensu[1408 + (int)app.ply_sub_num] = app.gchr_make_x[(int)app.ply_sub_num] = app.scr_hensu[1426 + (int)app.ply_sub_num];
                            app.scr_hensu[1410 + (int)app.ply_sub_num] = app.gchr_make_y[(int)app.ply_sub_num] = app.scr_hensu[1428 + (int)app.ply_sub_num];
                            worp_pos_para_set(app, (int)app.plyIdx);
                            app.worpPosX = (int)app.scr_hensu[1426 + (int)app.plyIdx];
                            app.worpPosY = (int)app.scr_hensu[1428 + (int)app.plyIdx];
                            app.worpMuki = (sbyte)app.gchr_muki[(int)app.plyIdx];
                            app.worpMap = (int)app.scr_hensu[1424 + (int)app.plyIdx];
                            app.scr_hensu[6] = (short)6;
                            app.local_map_jmp = -1;
                        }
                        else
                        {
                            if (num == (int)app.plyIdx)
                                app.mapEV_clr_cansel = (sbyte)2;
                            worp_pos_para_set(app, num);
                        }
                    }
                }
            }
            // Storing this frame's distance makes the next frame require a strictly smaller one,
            // so the approach stops as soon as it stops gaining.
            app.inhala_dis = area9;
        }

        // While bit 4 or 8 is set and another character moves, the ply_act_num character is held
        // above it: same x, and y equal to num's y minus its height plus 8; e.g. y 100 and height
        // 24 give 84.
        if (num != (int)app.ply_act_num && ((int)app.scr_hensu[1394] & 12) != 0)
        {
            app.gchr_x[(int)app.ply_act_num] = app.gchr_object_x[(int)app.ply_act_num] = app.gchr_x[num];
            app.gchr_y[(int)app.ply_act_num] = app.gchr_object_y[(int)app.ply_act_num] = (short)((int)app.gchr_y[num] - (int)app.gchr_atr_size_y[num] + 8);
            if ((int)app.ply_act_num < 2)
            {
                app.ply_fmov_x[(int)app.ply_act_num] = (int)app.gchr_x[(int)app.ply_act_num] << 16;
                app.ply_fmov_y[(int)app.ply_act_num] = (int)app.gchr_y[(int)app.ply_act_num] << 16;
            }
        }

        // After a completed move, the landing checks look for a character overlapping the new
        // spot; worp_chr_idx, slots 0 and 1, and move type 5 are ignored.
        if (area == 99)
        {
            int area4;
            area = area4 = 0;
            int num1 = squ_hit_chk(app, num, (int)app.gchr_object_x[num], (int)app.gchr_object_y[num], 2);
            if (num1 == (int)app.worp_chr_idx)
                num1 = -1;
            else if (num1 < 2 || num1 != -1 && (int)app.gchr_move_type[num1] == 5)
                num1 = -1;
            // A hit counts when several overlaps were found, when the hit's gchr_muki is not 127,
            // or when chr_succes_chk agrees. If map_floor_chk rejects the spot nothing happens;
            // otherwise scr_hensu[11] carries num into the script event check and is reset if no
            // event starts.
            if (num1 != -1 && ((int)app.squ_hit_cnt > 1 || (int)app.gchr_muki[num1] != 127 || chr_succes_chk(app, num, num1, 0) != 0))
            {
                if (map_floor_chk(app, num, (int)app.gchr_object_x[num], (int)app.gchr_object_y[num], (int)app.gchr_muki[num], 2) != 0)
                    num1 = -1;
                else
                {
                    if ((int)app.gchr_char_type[num] == 1)
                        app.scr_hensu[KEY_DIR_1] = (short)4;
                    app.scr_hensu[11] = (short)num;
                    if (Scr_event_go_chk(app, (short)num1))
                        area = 2;
                    else
                        app.scr_hensu[11] = (short)0;
                }
            }
            else
            {
                // With no event, facing comes from ply_sub_num when num1 is -1, 0 or 1, otherwise
                // from plyIdx. lif_thw_flg is raised only for the duration of talk_chk.
                int index = num1 <= 1 ? (int)app.ply_sub_num : (int)app.plyIdx;
                app.gchr_move_muki[num] = app.gchr_muki[index];
                app.lif_thw_flg = (sbyte)1;
                int num2 = talk_chk(app, num, (short)app.gchr_x[num], (short)app.gchr_y[num], (sbyte)app.gchr_muki[index], 3);
                app.lif_thw_flg = (sbyte)0;
                // A talk result from 0 to atrWlk[3] starts a fresh mode 11 approach, except for
                // char_type 1 and move type KEY_DIR_6. Slot 1 also clears its effects and map name
                // phase.
                if (num2 >= 0 && num2 <= (int)app.atrWlk[3] && (int)app.gchr_char_type[num] != 1 && (int)app.gchr_move_type[num] != KEY_DIR_6)
                {
                    ply_act_init(app, num, 11);
                    if (num == 1)
                    {
                        ply_efe_draw_clr(app);
                        app.map_name_pha = (sbyte)0;
                    }
                    area4 = 1;
                }
            }
            // When no new action began and the move was not a mode 9 drop, characters other than
            // char_type 0 have their lift state saved with mode 1.
            if (area3 != 9 && (int)app.gchr_char_type[num] != 0 && area4 == 0)
                chr_lift_save(app, (int)app.scr_hensu[299], (int)app.scr_hensu[300], num, 1);
        }
        return area;
    }

    /// <summary>
    /// Clears the action state for num. For plyIdx the mask -49 clears bits 16 and 32 of
    /// scr_hensu[1394], and joy_wait is set to 3 if bit 16 was on. For others, -1037 clears bits 4,
    /// 8 and 1024, num over 2 also loses bit 32, and ply_act_num becomes -1.
    /// </summary>
    private void ply_act_end(gameSystem.GameLib app, int num)
    {
        this.shared_data.syswindow_key_on_wait += 2;
        if (num == (int)app.plyIdx)
        {
            if (((int)app.scr_hensu[1394] & 16) != 0)
                this.shared_data.joy_wait = 3L;
            app.scr_hensu[1394] &= (short)-49;
        }
        else
        {
            app.scr_hensu[1394] &= (short)-1037;
            if (num == 1)
                ply_buf_chg(app, (int)app.gchr_object_x[(int)app.plyIdx], (int)app.gchr_object_y[(int)app.plyIdx], 0);
            if (num > 2)
            {
                app.scr_hensu[1394] &= (short)-33;
            }
            app.ply_act_num = (sbyte)-1;
        }

        app.gchr_spd_x[num] = app.gchr_spd_y[num] = (short)0;
        chr_height_set(app, num);
        // Clearing bit 64 of gchr_flg and setting ply_act_flg to -1 stops ply_act_go from running
        // a mode on later frames.
        app.gchr_flg[num] &= -65;
        app.ply_act_flg = (sbyte)-1;

        app.worpWalkOld = app.worpWalk = 0;
    }

    /// <summary>
    /// Switches control to the other slot. It does nothing while scr_hensu[305] is nonzero. If
    /// continue_flg is 0 and the two saved maps differ, it only sets gamPha 12 and continue_flg 2
    /// and returns.
    /// </summary>
    private void ply_main_chg(gameSystem.GameLib app)
    {
        if ((int)app.scr_hensu[305] != 0)
        {
            return;
        }
        if (app.continue_flg == (sbyte)0 && (int)app.scr_hensu[1424] != (int)app.scr_hensu[1425])
        {
          this.shared_data.gamPha = (sbyte)12;
          app.continue_flg = (sbyte)2;
          return;
        }

        int num1 = (int)app.scr_hensu[269 + (int)app.plyIdx];

        // The map of plyIdx is packed as (scr_hensu[299] & 63) << 2 | scr_hensu[300]; e.g. 5 and 2
        // give 22.
        app.scr_hensu[1424 + (int)app.plyIdx] = (short)(((int)app.scr_hensu[299] & 63) << 2 | (int)app.scr_hensu[300]);
        // The hp of plyIdx is stored under the index kept in scr_hensu[269 + plyIdx], which
        // ply_chr_change writes; values outside 0 to 1 skip the save.
        if (num1 >= 0 && num1 < 2)
            app.scr_hensu[1412 + num1] = (short)((int)app.gchr_hp[(int)app.plyIdx]);
        app.scr_hensu[1408 + (int)app.plyIdx] = (short)((int)app.gchr_object_x[(int)app.plyIdx]);
        app.scr_hensu[1410 + (int)app.plyIdx] = (short)((int)app.gchr_object_y[(int)app.plyIdx]);

        // When the two slots are on different maps, a warp to ply_sub_num's map is queued instead
        // of a local swap.
        if ((int)app.scr_hensu[1424] != (int)app.scr_hensu[1425])
        {
          app.scr_hensu[6] = (short)6;
          app.worpMap = (int)app.scr_hensu[1424 + (int)app.ply_sub_num];
          app.continue_flg = (sbyte)2;
          app.ply_chg_flg = (sbyte)1;
          app.ply_sub_mov_flg = (sbyte)0;
        }
        // With bit 2 clear, slots 0 and 1 swap current, object and old positions as well as
        // facing, and the shifted ply_fmov copies are rebuilt. With bit 2 set, plyIdx just faces
        // 3.
        if (((int)app.scr_hensu[1394] & 2) == 0)
        {
          int num2 = (int)app.gchr_object_x[0];
          int num3 = (int)app.gchr_object_y[0];
          app.gchr_x[0] = app.gchr_object_x[0] = app.gchr_old_x[0] = app.gchr_object_x[1];
          app.gchr_y[0] = app.gchr_object_y[0] = app.gchr_old_y[0] = app.gchr_object_y[1];
          app.gchr_x[1] = app.gchr_object_x[1] = app.gchr_old_x[1] = (short)num2;
          app.gchr_y[1] = app.gchr_object_y[1] = app.gchr_old_y[1] = (short)num3;
          int muki1 = (int)app.gchr_muki[(int)app.plyIdx];
          app.gchr_muki[(int)app.plyIdx] = app.gchr_move_muki[(int)app.plyIdx] = app.gchr_muki[(int)app.ply_sub_num];
          app.gchr_muki[(int)app.ply_sub_num] = app.gchr_move_muki[(int)app.ply_sub_num] = (sbyte)muki1;
          chr_height_set(app, (int)app.ply_sub_num);
          app.ply_fmov_x[0] = (int)app.gchr_x[0] << 16;
          app.ply_fmov_y[0] = (int)app.gchr_y[0] << 16;
          app.ply_fmov_muki[0] = app.gchr_muki[0];
          app.ply_fmov_x[1] = (int)app.gchr_x[1] << 16;
          app.ply_fmov_y[1] = (int)app.gchr_y[1] << 16;
        }
        else
          app.gchr_muki[(int)app.plyIdx] = (sbyte)3;

        // The speed is set on the outgoing sub slot before ply_sub_num is replaced.
        app.gchr_spd[(int)app.ply_sub_num] = KEY_DIR_3;
        app.ply_sub_num = (sbyte)(int)app.scr_hensu[1395];
        // scr_hensu[1395] holds the active index: the old value becomes ply_sub_num, and (value +
        // 1) & 1 toggles it, 0 to 1 or 1 to 0.
        app.scr_hensu[1395] = (short)((int)app.scr_hensu[1395] + 1 & 1);

        // When scr_hensu[290] is nonzero, scr_hensu[291..292] is a two-entry list. If the new
        // index is absent, it replaces the entry that held the old index, or entry 0; e.g. [0, 5]
        // with old 0 and new 1 becomes [1, 5].
        if ((int)app.scr_hensu[290] == 0)
        {
            app.scr_hensu[291] = (short)((int)app.scr_hensu[1395]);
        }
        else
        {

            int index = -1;

            int i;
            for (i = 0; i < 2; i++)
            {
                if ((int)app.scr_hensu[291 + i] == (int)app.ply_sub_num)
                    index = i;
                else if ((int)app.scr_hensu[291 + i] == (int)app.scr_hensu[1395])
                    break;
            }
            if (i == 2)
            {
                if (index == -1)
                    index = 0;

                app.scr_hensu[291 + index] = (short)((int)app.scr_hensu[1395]);
            }
        }

        gctrl_char_view_change(app, (int)app.scr_hensu[1395]);
        app.cptDrw |= 2;
        app.plyIdx = (sbyte)(int)app.scr_hensu[1395];
        app.mag_atk_cnt = (sbyte)0;
        app.not_mag_cnt = (sbyte)0;
        app.ply_hit_mst = (sbyte)0;
        app.ply_jmp_cnt = (sbyte)0;
        // If either slot's saved position falls outside the scroll bounds, next_sroll_init is set
        // to 3.
        if (scroll_area_chk(app, (int)app.scr_hensu[1408], (int)app.scr_hensu[1410]) == 0 || scroll_area_chk(app, (int)app.scr_hensu[1409], (int)app.scr_hensu[1411]) == 0)
          app.next_sroll_init = (sbyte)3;
    }

    /// <summary>
    /// scr_hensu[269 + pidx] holds the index assigned to slot pidx. The method returns 1 when the
    /// value changes and 0 when it is already equal. Values outside 0 to 1 are stored as -1, and if
    /// pidx was plyIdx, control moves to ply_sub_num.
    /// </summary>
    private int ply_chr_change(gameSystem.GameLib app, int pidx, int cidx)
    {
        int area = 0;
        int index = 269 + pidx;
        int num = (int)app.scr_hensu[index];
        if (cidx != num)
        {
            if (cidx < 0 || cidx >= 2)
            {
                cidx = -1;
                if ((int)app.plyIdx == pidx)
                {
                    app.plyIdx = app.ply_sub_num;
                    app.ply_sub_num = (sbyte)pidx;
                    app.scr_hensu[1395] = (short)((int)app.plyIdx);
                    gctrl_char_view_change(app, (int)app.plyIdx);
                    app.cptDrw |= 2;
                }
            }
            app.scr_hensu[index] = (short)cidx;
            area = 1;
        }
        return area;
    }

    /// <summary>
    /// The bounds are half-open: min is inside and max is outside, so x equal to scr_max_x returns
    /// 0.
    /// </summary>
    private int scroll_area_chk(gameSystem.GameLib app, int x, int y)
    {
        if (x >= (int)app.scr_min_x && x < (int)app.scr_max_x && (y >= (int)app.scr_min_y && y < (int)app.scr_max_y))
            return 1;
        return 0;
    }

    /// <summary>
    /// Bit 2 is cleared only when none of bits 1, 64 and 512 (mask 577) is set; then a positive
    /// ply_status_chk ends the current action.
    /// </summary>
    private void ply_map_chk(gameSystem.GameLib app)
    {
        if (((int)app.scr_hensu[1394] & 577) == 0)
            app.scr_hensu[1394] &= (short)-3;
        if (ply_status_chk(app, 0))
            ply_act_end(app, (int)app.ply_act_num);
    }

    private void ply_trace(gameSystem.GameLib app)
    {
    }

    private void ply_npc_init(gameSystem.GameLib app)
    {
        app.ply_npc_num = (sbyte)0;
        app.ply_npc_img = (sbyte)0;
        app.ply_npc_muki = (sbyte)3;
    }

    private void ply_npc_set(gameSystem.GameLib app, int num, int image_num)
    {
        app.ply_npc_num = (sbyte)num;
        app.ply_npc_img = (sbyte)image_num;
    }

    /// <summary>
    /// Returns ply_npc_num only when scr_hensu[1399] is positive and equals ply_npc_img and
    /// ply_npc_num is positive; otherwise it returns 0, which ply_npc_init's defaults always give.
    /// </summary>
    private int ply_npc_get(gameSystem.GameLib app)
    {
        int area = 0;
        if ((int)app.scr_hensu[1399] > 0 && (int)app.ply_npc_num > 0 && (int)app.scr_hensu[1399] == (int)app.ply_npc_img)
            area = (int)app.ply_npc_num;
        return area;
    }

    /// <summary>
    /// Same test as ply_npc_get, reported as 1 or 0.
    /// </summary>
    private int ply_npc_chk(gameSystem.GameLib app)
    {
        int area = 0;
        if ((int)app.scr_hensu[1399] > 0 && (int)app.ply_npc_num > 0 && (int)app.scr_hensu[1399] == (int)app.ply_npc_img)
            area = 1;
        return area;
    }

    /// <summary>
    /// Places the tracked NPC at position-buffer entry KEY_DIR_0 - ofs and turns it toward obj_chr.
    /// The full direction goes to ply_npc_muki and its low two bits to gchr_muki.
    /// </summary>
    private void ply_npc_move_set(gameSystem.GameLib app, int ofs, int obj_chr)
    {
        int npcNum = ply_npc_get(app);
        if (npcNum > 0)
        {
            app.gchr_x[npcNum] = app.gchr_object_x[npcNum] = app.ply_pos_buf[KEY_DIR_0 - ofs][0];
            app.gchr_y[npcNum] = app.gchr_object_y[npcNum] = app.ply_pos_buf[KEY_DIR_0 - ofs][1];
            int num3 = move_muki_get2(app, (short)app.gchr_object_x[npcNum], (short)app.gchr_object_y[npcNum], (short)app.gchr_object_x[obj_chr], (short)app.gchr_object_y[obj_chr]);
            app.ply_npc_muki = (sbyte)num3;
            int muki = num3 & 3;
            app.gchr_muki[npcNum] = app.gchr_move_muki[npcNum] = (sbyte)muki;
            chr_height_set(app, npcNum);
        }
    }

    /// <summary>
    /// Returns 1 when an NPC is tracked and either bit 2 is clear or plyIdx is 0.
    /// </summary>
    private int ply_npc_act_chk(gameSystem.GameLib app)
    {
        int area = 0;
        int num = ply_npc_get(app);
        if (num > 0 && (((int)app.scr_hensu[1394] & 2) == 0 || (int)app.plyIdx == 0))
            area = 1;
        return area;
    }

    /// <summary>
    /// Measures between the centres of the two object boxes. mod 0 uses sub_dis_get and any other
    /// value uses sub_dis_get_light.
    /// </summary>
    private int chr_dis_get(gameSystem.GameLib app, int num1, int num2, int mod)
    {
        int x = (int)((int)app.gchr_object_x[num1] + (int)app.gchr_atr_size_x[num1] / 2);
        int y = (int)((int)app.gchr_object_y[num1] + (int)app.gchr_atr_size_y[num1] / 2);
        int num3;
        if (mod == 0)
            num3 = sub_dis_get(app, x, y, (int)app.gchr_object_x[num2] + (int)app.gchr_atr_size_x[num2] / 2, (int)app.gchr_object_y[num2] + (int)app.gchr_atr_size_y[num2] / 2);
        else
            num3 = sub_dis_get_light(app, x, y, (int)app.gchr_object_x[num2] + (int)app.gchr_atr_size_x[num2] / 2, (int)app.gchr_object_y[num2] + (int)app.gchr_atr_size_y[num2] / 2);
        return num3;
    }

    /// <summary>
    /// Widens num's inclusive box by siz on the side given by vec: 0 right, 1 top (smaller y), 2
    /// left, 3 bottom, 4 to 7 the corner pairs, and any other value on all sides.
    /// </summary>
    private int chr_wid_range_chk(gameSystem.GameLib app, int num, int trg, int vec, int siz)
    {
        int num1 = (int)app.gchr_x[num];
        int num2 = (int)app.gchr_y[num];
        int num3 = (int)app.gchr_x[num] + ((int)app.gchr_atr_size_x[num] - 1);
        int num4 = (int)app.gchr_y[num] + ((int)app.gchr_atr_size_y[num] - 1);
        if (vec == 0)
            num3 += siz;
        else if (vec == 1)
            num2 -= siz;
        else if (vec == 2)
            num1 -= siz;
        else if (vec == 3)
            num4 += siz;
        else if (vec == 4)
        {
            num3 += siz;
            num2 -= siz;
        }
        else if (vec == 5)
        {
            num1 -= siz;
            num2 -= siz;
        }
        else if (vec == 6)
        {
            num1 -= siz;
            num4 += siz;
        }
        else if (vec == 7)
        {
            num3 += siz;
            num4 += siz;
        }
        else
        {
            num1 -= siz;
            num2 -= siz;
            num3 += siz;
            num4 += siz;
        }
        int num5 = (int)app.gchr_x[trg];
        int num6 = (int)app.gchr_y[trg];
        int num7 = (int)app.gchr_x[trg] + ((int)app.gchr_atr_size_x[trg] - 1);
        int num8 = (int)app.gchr_y[trg] + ((int)app.gchr_atr_size_y[trg] - 1);
        // The comparisons are strict, so boxes that share only an edge do not count; e.g. x 0..15
        // against 15..30 fails because 15 > 15 is false.
        if (num1 < num7 && num3 > num5 && (num2 < num8 && num4 > num6))
            return 1;
        return 0;
    }

}
