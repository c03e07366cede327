public partial class gameSystem
{
    /// <summary>
    /// Draws the agl/str/def/mnd icons and a row of status icons above each non-player character,
    /// since the loop starts at btl_ply_max. With mode 0 every living one is drawn. With any other
    /// mode only those whose stat_icon_draw_time entry (set by para_chg_dat_set) is still nonzero
    /// are drawn, and that timer drops by one per call, so the icons stay for a fixed number of
    /// calls after a change even once hp is zero.
    /// </summary>
    private void btl_stat_ptn_draw(GameLib app, int mode)
    {
        int a, b, f, g, h, i, r, u, v;
        int x = 0, y, z;
        // ah holds the bit masks tested against btl_chr_stat, and @as holds the sprite drawn for
        // each mask at the same index; a -1 sprite means that bit takes no slot in the row.
        int[] ah = new int[] { SYS_KEY_BUTTON_OFF, SYS_KEY_BUTTON_MOVE_END, 2048, 8192, 4096, SYS_KEY_BUTTON_ON, 16384 };
        short[] @as = new short[] { 158, -1, 155, 159, -1, 157, 156 };
        // aw gives the leftward shift of the status row for 1 to 6 icons, indexed v-1. bg gives
        // the leftward shift of the agl/str/def/mnd icons for the value 1 to 4 returned by
        // st_icon_draw_num_get, indexed u-1.
        sbyte[] aw = new sbyte[] { 11, KEY_DIR_10, KEY_DIR_21, KEY_DIR_SC_UP, KEY_DIR_ALL, 66, 77 };
        short[] bg = new short[] { KEY_DIR_11, KEY_DIR_SC_DN, KEY_DIR_11, KEY_DIR_SC_DN };

        // Held back while a large effect plays and for a while after (btl_efe_status_ctrl).
        if (btl_efe_status_chk() != 0)
        {
            return;
        }
        for (r = shared_data.btl_ply_max; r < app.btl_chr_max; r++)
        {
            if (mode == 0 && app.btl_chr_hp[r] > 0 || mode != 0 && r >= shared_data.btl_ply_max && app.stat_icon_draw_time[r - shared_data.btl_ply_max] != 0)
            {
                // The anchor is the character's floor point, lifted by its z offset times 90 and
                // by its height scaled by emy_draw_rate_get as a percent plus KEY_DIR_8; for
                // example, height 200 at rate 50 lifts it by 100 plus KEY_DIR_8.
                h = shared_data.btl_chr_down_x[r];
                i = shared_data.btl_chr_down_y[r] - (int)(app.btl_chr_pos_ofsz[r] * 90f);
                f = 0;
                i = i - (app.btl_chr_height[r] * emy_draw_rate_get(app, r) / 100 + KEY_DIR_8) - f;
                // The clamp keeps the icons from going above KEY_DIR_ANA_ALL before the fixed
                // KEY_DIR_0 shift is added.
                if (i < KEY_DIR_ANA_ALL)
                {
                    i = KEY_DIR_ANA_ALL;
                }
                i += KEY_DIR_0;
                u = 0;
                if (r >= shared_data.btl_ply_max)
                {
                    // u picks the bg shift and v counts the status icons; bg[u - 1] needs u in
                    // 1..4 whenever any of the four blocks below runs.
                    u = st_icon_draw_num_get(app, app.btl_chr_stat[r], 0);
                    v = st_icon_draw_num_get(app, app.btl_chr_stat[r], 1);
                    x = 0;
                    y = 0;
                    // When a status row will be drawn, the agl/str/def/mnd icons drop by
                    // KEY_DIR_18 so the two rows do not overlap.
                    if (v != 0 || (app.btl_chr_flg2[r] & 16384) != 0 || (app.btl_chr_flg[r] & 1077952512) != 0 || (app.btl_chr_flg2[r] & 65536) != 0)
                    {
                        y = KEY_DIR_18;
                    }
                    // Each of the four blocks draws a frame, a number sprite from abs(add value /
                    // KEY_DIR_13) and an arrow: sprite 116, or 117 with z = -1 when the down bit
                    // is set. (sysTim & 6) steps through 0, 2, 4 and 6, so the arrow swings from
                    // -3 to +3 units, reversed for 117.
                    if ((app.btl_chr_stat[r] & KEY_DIR_5) != 0)
                    {
                        z = 1;
                        b = 116;
                        if ((app.btl_chr_stat[r] & KEY_DIR_4) != 0)
                        {
                            b = 117;
                            z = -1;
                        }
                        draw_ptn_sub(app, 114, h - bg[u - 1], i + y, KEY_DIR_30, KEY_DIR_30, 0);
                        draw_ptn_sub(app, 0 + abs(app, app.btl_chr_add_agl[r] / KEY_DIR_13), h - bg[u - 1] + KEY_DIR_3, i + y - 1, KEY_DIR_28, KEY_DIR_28, 0);
                        draw_ptn_sub(app, b, h - bg[u - 1] + KEY_DIR_16, i + y - 3 * z + (app.sysTim & 6) * z, KEY_DIR_20, KEY_DIR_20, 0);
                        // x counts the icons drawn so far and sets the next column, KEY_DIR_31
                        // apart.
                        x++;
                    }
                    if ((app.btl_chr_stat[r] & KEY_DIR_22) != 0)
                    {
                        z = 1;
                        b = 116;
                        if ((app.btl_chr_stat[r] & KEY_DIR_20) != 0)
                        {
                            b = 117;
                            z = -1;
                        }
                        draw_ptn_sub(app, 112, h - bg[u - 1] + x * KEY_DIR_31, i + y, KEY_DIR_30, KEY_DIR_30, 0);
                        draw_ptn_sub(app, 0 + abs(app, app.btl_chr_add_str[r] / KEY_DIR_13), h - bg[u - 1] + KEY_DIR_3 + x * KEY_DIR_31, i + y - 1, KEY_DIR_28, KEY_DIR_28, 0);
                        draw_ptn_sub(app, b, h - bg[u - 1] + x * KEY_DIR_31 + KEY_DIR_16, i + y - 3 * z + (app.sysTim & 6) * z, KEY_DIR_20, KEY_DIR_20, 0);
                        x++;
                    }
                    // The third and fourth icons wrap into a 2x2 grid: column x % 2, and a row
                    // KEY_DIR_10 lower once two icons are already placed. With all four set, agl
                    // and str take x 0 and 1, def lands at column 0 and mnd at column 1 of the
                    // lower row.
                    if ((app.btl_chr_stat[r] & 68) != 0)
                    {
                        z = 1;
                        b = 116;
                        if ((app.btl_chr_stat[r] & USER_KEY_BUTTON_MAX) != 0)
                        {
                            b = 117;
                            z = -1;
                        }
                        g = 0;
                        if (x >= 2)
                        {
                            g = KEY_DIR_10;
                        }
                        draw_ptn_sub(app, 115, h - bg[u - 1] + x % 2 * KEY_DIR_31, i + y + g, KEY_DIR_30, KEY_DIR_30, 0);
                        draw_ptn_sub(app, 0 + abs(app, app.btl_chr_add_def[r] / KEY_DIR_13), h - bg[u - 1] + KEY_DIR_3 + x % 2 * KEY_DIR_31, i + y + g - 1, KEY_DIR_28, KEY_DIR_28, 0);
                        draw_ptn_sub(app, b, h - bg[u - 1] + x % 2 * KEY_DIR_31 + KEY_DIR_16, i + y + g - 3 * z + (app.sysTim & 6) * z, KEY_DIR_20, KEY_DIR_20, 0);
                        x++;
                    }
                    // 136 is 8 | 128, the two mnd bits that para_chg_dat_set passes to
                    // btl_stat_flg_set; bit 128 alone selects the down arrow.
                    if ((app.btl_chr_stat[r] & 136) != 0)
                    {
                        z = 1;
                        b = 116;
                        if ((app.btl_chr_stat[r] & 128) != 0)
                        {
                            b = 117;
                            z = -1;
                        }
                        g = 0;
                        if (x >= 2)
                        {
                            g = KEY_DIR_10;
                        }
                        draw_ptn_sub(app, 113, h - bg[u - 1] + x % 2 * KEY_DIR_31, i + y + g, KEY_DIR_30, KEY_DIR_30, 0);
                        draw_ptn_sub(app, 0 + abs(app, app.btl_chr_add_mnd[r] / KEY_DIR_13), h - bg[u - 1] + KEY_DIR_3 + x % 2 * KEY_DIR_31, i + y + g - 1, KEY_DIR_28, KEY_DIR_28, 0);
                        draw_ptn_sub(app, b, h - bg[u - 1] + x % 2 * KEY_DIR_31 + KEY_DIR_16, i + y + g - 3 * z + (app.sysTim & 6) * z, KEY_DIR_20, KEY_DIR_20, 0);
                        x++;
                    }
                    // These flags add one slot to the count used for centring, matching the extra
                    // icon 127 or 128 drawn after the loop; 81920 is 65536 | 16384, the two flg2
                    // bits tested for that icon.
                    if ((app.btl_chr_flg[r] & 1077952512) != 0 || (app.btl_chr_flg2[r] & 81920) != 0)
                    {
                        v++;
                    }
                    b = 0;
                    f = ah.Length;
                    // v is clamped to 1..6 so aw[v - 1] stays inside the table with no icons or
                    // too many.
                    if (v == 0)
                    {
                        v = 1;
                    }
                    else if (v > 6)
                    {
                        v = 6;
                    }
                    // Icons are laid left to right KEY_DIR_10 apart in ah order. b counts only the
                    // icons actually drawn, so the extra icon lands right after the last one.
                    for (a = 0; a < f; a++)
                    {
                        if ((app.btl_chr_stat[r] & ah[a]) != 0 && @as[a] != -1)
                        {
                            draw_ptn_sub(app, @as[a], h - aw[v - 1] + b * KEY_DIR_10, i, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
                            b++;
                        }
                    }
                    if ((app.btl_chr_flg[r] & 1077952512) != 0 || (app.btl_chr_flg2[r] & 65536) != 0)
                    {
                        draw_ptn_sub(app, 127, h - aw[v - 1] + b * KEY_DIR_10, i, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
                    }
                    else if ((app.btl_chr_flg2[r] & 16384) != 0)
                    {
                        draw_ptn_sub(app, 128, h - aw[v - 1] + b * KEY_DIR_10, i, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
                    }
                    // The countdown ticks only in timed mode, so mode 0 calls leave the timer for
                    // the next timed call.
                    if (mode != 0 && app.stat_icon_draw_time[r - shared_data.btl_ply_max] != 0)
                    {
                        app.stat_icon_draw_time[r - shared_data.btl_ply_max]--;
                    }
                }
            }
        }
    }

    private void stat_icon_draw(GameLib app, int idx, int stat, int x, int y)
    {
    }

    /// <summary>
    /// Returns 1 when character idx passes every test below on columns 2, 3, 8 and 11 of
    /// skill_data_tbl for the skill at app.skillIdxSta, and 0 otherwise.
    /// </summary>
    private int zen_tag_chk(GameLib app, int idx)
    {
        int a = 0;
        // A character with hp 0 or less still passes when column 8 is KEY_DIR_8 or 92.
        if (app.btl_chr_hp[idx] > 0 || skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_8 || skill_data_tbl[app.skillIdxSta][8] == 92)
        {
            // A column 11 of -6 excludes the character at the head of btl_act_que_tbl.
            if (skill_data_tbl[app.skillIdxSta][11] != -6 || idx != shared_data.btl_act_que_tbl[0])
            {
                // Any flg bit in 17301504 fails the character only for skills whose column 2 is 9
                // or 10, or whose column 3 is 14 or KEY_DIR_3.
                if ((app.btl_chr_flg[idx] & 17301504) == 0 || skill_data_tbl[app.skillIdxSta][2] != 10 && skill_data_tbl[app.skillIdxSta][2] != 9 && skill_data_tbl[app.skillIdxSta][3] != 14 && skill_data_tbl[app.skillIdxSta][3] != KEY_DIR_3)
                {
                    // Skills at index 172 and above pass here. Below that, skills whose column 3
                    // is one of the listed values, or whose column 2 is 1 with column 3 KEY_DIR_0,
                    // exclude the queue head unless column 2 is 10; all other skills pass.
                    if (app.skillIdxSta < 172)
                    {
                        if (skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_1 || skill_data_tbl[app.skillIdxSta][3] == 11 || skill_data_tbl[app.skillIdxSta][3] == 8 || skill_data_tbl[app.skillIdxSta][3] == 6 || skill_data_tbl[app.skillIdxSta][2] == 1 && skill_data_tbl[app.skillIdxSta][3] == KEY_DIR_0)
                        {
                            if (skill_data_tbl[app.skillIdxSta][2] == 10 || idx != shared_data.btl_act_que_tbl[0])
                            {
                                a = 1;
                            }
                        }
                        else
                        {
                            a = 1;
                        }
                    }
                    else
                    {
                        a = 1;
                    }
                }
            }
        }
        return a;
    }

    /// <summary>
    /// Decides whether the status timed by counter slot cnt_flg ends this call, and returns 1 if it
    /// was removed. Once the counter reaches the start count, the chance of staying falls in even
    /// steps to the max count. For example, start 2 and max 5 give a step of 25 and stay chances of
    /// 75, 50 and 25, then 0 at counter 5.
    /// </summary>
    private int stat_counter_reset(GameLib app, int idx, int cnt_flg, int stat_flg, int mode)
    {
        int a, b;
        int f = 0;
        a = -1;
        // A max count of 99 freezes the counter, so the chance computed from it stays the same on
        // every call.
        if (app.btl_stat_chk_max_cnt[idx][cnt_flg] != 99)
        {
            app.btl_chr_stat_counter[idx][cnt_flg]++;
        }
        if (app.btl_chr_stat_counter[idx][cnt_flg] >= app.btl_stat_chk_start_cnt[idx][cnt_flg])
        {
            b = 100 / (app.btl_stat_chk_max_cnt[idx][cnt_flg] - app.btl_stat_chk_start_cnt[idx][cnt_flg] + 1);
            a = 100 - (app.btl_chr_stat_counter[idx][cnt_flg] + 1 - app.btl_stat_chk_start_cnt[idx][cnt_flg]) * b;
            // A stay chance of 95 or more is raised to 100, which a roll of srnd % 100 + 1 can
            // never exceed.
            if (a >= 95)
            {
                a = 100;
            }
        }
        // The status ends when the roll exceeds the stay chance a. a stays -1 until the start
        // count is reached, and that value skips the roll.
        if (a != -1 && srnd(app) % 100 + 1 > a)
        {
            // mode picks how stat_flg is cleared: by handing it to btl_statu_reset, or by masking
            // it out of btl_chr_flg, flg2 or flg3 for modes 1 to 3. Any other mode clears nothing
            // but still zeroes the slot and returns 1.
            if (mode == 0)
            {
                btl_statu_reset(app, idx, stat_flg);
            }
            else if (mode == 1)
            {
                app.btl_chr_flg[idx] &= ~stat_flg;
            }
            else if (mode == 2)
            {
                app.btl_chr_flg2[idx] &= ~stat_flg;
            }
            else if (mode == 3)
            {
                app.btl_chr_flg3[idx] &= ~stat_flg;
            }
            stat_counter_set(app, idx, cnt_flg, 0, 0);
            f = 1;
        }
        return f;
    }

    /// <summary>
    /// Returns 1 when bit USER_KEY_BUTTON_MAX of btl_chr_flg3 is clear and either bit KEY_DIR_20 is
    /// clear or srnd % 100 falls below KEY_DIR_13, so that second bit turns a sure result into a
    /// percentage chance.
    /// </summary>
    private int fusegu_off_chk(GameLib app, int idx)
    {
        int a = 0;
        if ((app.btl_chr_flg3[idx] & USER_KEY_BUTTON_MAX) == 0)
        {
            if ((app.btl_chr_flg3[idx] & KEY_DIR_20) == 0 || srnd(app) % 100 < KEY_DIR_13)
            {
                a = 1;
            }
        }
        return a;
    }

    /// <summary>
    /// Returns 1 when living character idx still has a damage-display entry whose column 3 is not
    /// -1, whose column 4 is 0 and whose req_dam_tbl_num is negative. Characters at 0 hp or below
    /// return 0 without a scan.
    /// </summary>
    private int dam_draw_now_chk(GameLib app, int idx, int mode)
    {
        int a;
        int b = 0;
        if (app.btl_chr_hp[idx] <= 0)
        {
            return 0;
        }
        for (a = 0; a < app.dam_req_idx_max; a++)
        {
            if (app.req_dam_tbl[a][0] == idx && app.req_dam_tbl[a][3] != -1 && app.req_dam_tbl[a][4] == 0 && app.req_dam_tbl_num[a] < 0)
            {
                b = 1;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// Restarts counter slot cnt_idx for character idx and stores the start and max counts that
    /// stat_counter_reset reads. For non-players, slot 1 and slots above 6 keep the caller's
    /// counts. Other slots get any nonzero count forced to 2, or to 3 when btl_esc_flg and flg2 bit
    /// 4194304 are both set, and pass through when btl_esc_flg is set without that bit. A count of
    /// zero always stays zero.
    /// </summary>
    private void stat_counter_set(GameLib app, int idx, int cnt_idx, int chk_start_time, int chk_end_time)
    {
        if (idx >= shared_data.btl_ply_max && cnt_idx != 1 && cnt_idx <= 6)
        {
            if (!app.btl_esc_flg)
            {
                if (chk_start_time != 0)
                {
                    chk_start_time = 2;
                }
                if (chk_end_time != 0)
                {
                    chk_end_time = 2;
                }
            }
            else if ((app.btl_chr_flg2[idx] & 4194304) != 0)
            {
                if (chk_start_time != 0)
                {
                    chk_start_time = 3;
                }
                if (chk_end_time != 0)
                {
                    chk_end_time = 3;
                }
            }
        }
        app.btl_chr_stat_counter[idx][cnt_idx] = 0;
        // Counts are stored as sbyte, so they must lie in -128..127; larger values wrap.
        app.btl_stat_chk_start_cnt[idx][cnt_idx] = (sbyte)chk_start_time;
        app.btl_stat_chk_max_cnt[idx][cnt_idx] = (sbyte)chk_end_time;
    }

    /// <summary>
    /// Applies a change to one of four add values: modes 0..3 raise agl, str, def or mnd, and modes
    /// 4..7 lower them, with max as the ceiling or floor. attack_hit_flg is cleared first and set
    /// only if the value moved, and the display request at the end branches on it.
    /// </summary>
    private void para_chg_dat_set(GameLib app, int idx, int chg_num, int wait, int mode, int s_tim, int e_tim, int d_flg, int max, int miss_flg)
    {
        app.attack_hit_flg = false;
        // A btl_chr_def of -1 skips the change entirely; only the miss display can follow.
        if (app.btl_chr_def[idx] != -1)
        {
            switch (mode)
            {
            case 0:
                // The change is trimmed to max minus the current value: current 2, change 3 and
                // max 4 give a change of 2 and a result of 4. At or above max the change is zero
                // or less and nothing happens.
                if (app.btl_chr_add_agl[idx] + chg_num > max)
                {
                    chg_num -= app.btl_chr_add_agl[idx] + chg_num - max;
                }
                if (chg_num > 0)
                {
                    app.btl_chr_add_agl[idx] += (short)chg_num;
                    // A result of exactly 8 is stored as 0.
                    if (app.btl_chr_add_agl[idx] == 8)
                    {
                        app.btl_chr_add_agl[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    // The sign of the result decides which of the two bits gets 0 and which gets 1
                    // in btl_stat_flg_set, and a net of zero passes 1 for both. The second bit is
                    // the one btl_stat_ptn_draw tests to choose the down arrow.
                    if (app.btl_chr_add_agl[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 1, 0);
                        btl_stat_flg_set(app, idx, KEY_DIR_4, 1);
                    }
                    else if (app.btl_chr_add_agl[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 1, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_4, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 1, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_4, 1);
                    }
                    // Slot 10 is above 6, so stat_counter_set keeps s_tim and e_tim as given even
                    // for enemies; str, def and mnd use slots 8, 9 and 11 the same way.
                    stat_counter_set(app, idx, 10, s_tim, e_tim);
                }
                break;
            case 1:
                if (app.btl_chr_add_str[idx] + chg_num > max)
                {
                    chg_num -= app.btl_chr_add_str[idx] + chg_num - max;
                }
                if (chg_num > 0)
                {
                    app.btl_chr_add_str[idx] += (short)chg_num;
                    if (app.btl_chr_add_str[idx] == 8)
                    {
                        app.btl_chr_add_str[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_str[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 2, 0);
                        btl_stat_flg_set(app, idx, KEY_DIR_20, 1);
                    }
                    else if (app.btl_chr_add_str[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 2, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_20, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 2, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_20, 1);
                    }
                    stat_counter_set(app, idx, 8, s_tim, e_tim);
                }
                break;
            case 2:
                if (app.btl_chr_add_def[idx] + chg_num > max)
                {
                    chg_num -= app.btl_chr_add_def[idx] + chg_num - max;
                }
                if (chg_num > 0)
                {
                    app.btl_chr_add_def[idx] += (short)chg_num;
                    if (app.btl_chr_add_def[idx] == 8)
                    {
                        app.btl_chr_add_def[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_def[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 4, 0);
                        btl_stat_flg_set(app, idx, USER_KEY_BUTTON_MAX, 1);
                    }
                    else if (app.btl_chr_add_def[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 4, 1);
                        btl_stat_flg_set(app, idx, USER_KEY_BUTTON_MAX, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 4, 1);
                        btl_stat_flg_set(app, idx, USER_KEY_BUTTON_MAX, 1);
                    }
                    stat_counter_set(app, idx, 9, s_tim, e_tim);
                }
                break;
            case 3:
                if (app.btl_chr_add_mnd[idx] + chg_num > max)
                {
                    chg_num -= app.btl_chr_add_mnd[idx] + chg_num - max;
                }
                if (chg_num > 0)
                {
                    app.btl_chr_add_mnd[idx] += (short)chg_num;
                    if (app.btl_chr_add_mnd[idx] == 8)
                    {
                        app.btl_chr_add_mnd[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_mnd[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 8, 0);
                        btl_stat_flg_set(app, idx, 128, 1);
                    }
                    else if (app.btl_chr_add_mnd[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 8, 1);
                        btl_stat_flg_set(app, idx, 128, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 8, 1);
                        btl_stat_flg_set(app, idx, 128, 1);
                    }
                    stat_counter_set(app, idx, 11, s_tim, e_tim);
                }
                // mnd is mirrored into add_mdef, even when no change was made.
                app.btl_chr_add_mdef[idx] = app.btl_chr_add_mnd[idx];
                break;
            case 4:
                // For lowering, max is a floor: current -1, change -3 and floor -2 give a change
                // of -1 and a result of -2. At or below the floor the change is zero or more and
                // is dropped.
                if (app.btl_chr_add_agl[idx] + chg_num < max)
                {
                    chg_num -= app.btl_chr_add_agl[idx] + chg_num - max;
                }
                if (chg_num < 0)
                {
                    app.btl_chr_add_agl[idx] += (short)chg_num;
                    if (app.btl_chr_add_agl[idx] == 8)
                    {
                        app.btl_chr_add_agl[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_agl[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 1, 0);
                        btl_stat_flg_set(app, idx, KEY_DIR_4, 1);
                    }
                    else if (app.btl_chr_add_agl[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 1, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_4, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 1, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_4, 1);
                    }
                    stat_counter_set(app, idx, 10, s_tim, e_tim);
                }
                break;
            case 5:
                if (app.btl_chr_add_str[idx] + chg_num < max)
                {
                    chg_num -= app.btl_chr_add_str[idx] + chg_num - max;
                }
                if (chg_num < 0)
                {
                    app.btl_chr_add_str[idx] += (short)chg_num;
                    if (app.btl_chr_add_str[idx] == 8)
                    {
                        app.btl_chr_add_str[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_str[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 2, 0);
                        btl_stat_flg_set(app, idx, KEY_DIR_20, 1);
                    }
                    else if (app.btl_chr_add_str[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 2, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_20, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 2, 1);
                        btl_stat_flg_set(app, idx, KEY_DIR_20, 1);
                    }
                    stat_counter_set(app, idx, 8, s_tim, e_tim);
                }
                break;
            case 6:
                if (app.btl_chr_add_def[idx] + chg_num < max)
                {
                    chg_num -= app.btl_chr_add_def[idx] + chg_num - max;
                }
                if (chg_num < 0)
                {
                    app.btl_chr_add_def[idx] += (short)chg_num;
                    if (app.btl_chr_add_def[idx] == 8)
                    {
                        app.btl_chr_add_def[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_def[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 4, 0);
                        btl_stat_flg_set(app, idx, USER_KEY_BUTTON_MAX, 1);
                    }
                    else if (app.btl_chr_add_def[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 4, 1);
                        btl_stat_flg_set(app, idx, USER_KEY_BUTTON_MAX, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 4, 1);
                        btl_stat_flg_set(app, idx, USER_KEY_BUTTON_MAX, 1);
                    }
                    stat_counter_set(app, idx, 9, s_tim, e_tim);
                }
                break;
            case 7:
                if (app.btl_chr_add_mnd[idx] + chg_num < max)
                {
                    chg_num -= app.btl_chr_add_mnd[idx] + chg_num - max;
                }
                if (chg_num < 0)
                {
                    app.btl_chr_add_mnd[idx] += (short)chg_num;
                    if (app.btl_chr_add_mnd[idx] == 8)
                    {
                        app.btl_chr_add_mnd[idx] = 0;
                    }
                    app.attack_hit_flg = true;
                    if (app.btl_chr_add_mnd[idx] > 0)
                    {
                        btl_stat_flg_set(app, idx, 8, 0);
                        btl_stat_flg_set(app, idx, 128, 1);
                    }
                    else if (app.btl_chr_add_mnd[idx] < 0)
                    {
                        btl_stat_flg_set(app, idx, 8, 1);
                        btl_stat_flg_set(app, idx, 128, 0);
                    }
                    else
                    {
                        btl_stat_flg_set(app, idx, 8, 1);
                        btl_stat_flg_set(app, idx, 128, 1);
                    }
                    stat_counter_set(app, idx, 11, s_tim, e_tim);
                }
                app.btl_chr_add_mdef[idx] = app.btl_chr_add_mnd[idx];
                break;
            }
            // With no change, the display request is sent only when miss_flg is set, and then with
            // d_flg replaced by 0.
            if (!app.attack_hit_flg)
            {
                if (miss_flg != 0)
                {
                    dam_draw_req(app, idx, 0, 0, 10, wait);
                }
            }
            else
            {
                dam_draw_req(app, idx, 0, d_flg, 10, wait);
                // Enemies get their icon timer set to KEY_DIR_ANA_ALL calls, which
                // btl_stat_ptn_draw counts down in timed mode.
                if (idx >= shared_data.btl_ply_max)
                {
                    app.stat_icon_draw_time[idx - shared_data.btl_ply_max] = KEY_DIR_ANA_ALL;
                }
            }
        }
        else if (miss_flg != 0)
        {
            dam_draw_req(app, idx, 0, 0, 10, wait);
        }
    }

    /// <summary>
    /// Returns 1 if idx appears among the first tag_set_idx_max entries of btl_tag_set_tbl, and 0
    /// otherwise.
    /// </summary>
    private int target_set_chk(GameLib app, int idx)
    {
        int a;
        int b = 0;
        for (a = 0; a < app.tag_set_idx_max; a++)
        {
            if (app.btl_tag_set_tbl[a] == idx)
            {
                b = 1;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// Returns the position of the first match for item_idx among the first have_item_list_max
    /// entries, or -1 when it is absent.
    /// </summary>
    private int have_item_list_idx_get(GameLib app, int item_idx, int mode)
    {
        int a;
        int b = -1;
        for (a = 0; a < app.have_item_list_max; a++)
        {
            if (app.have_item_list[a] == item_idx)
            {
                b = a;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// Totals the copies of item_no in the two slots of each party position, up to player_num_get
    /// when mode is 0 or btl_ply_max otherwise. The sub check is called with mode 0, so its combo
    /// redirect never applies here.
    /// </summary>
    private int all_ace_soubi_chk(GameLib app, int item_no, int mode)
    {
        int a, b;
        int f = 0;
        if (mode == 0)
        {
            b = player_num_get(app);
        }
        else
        {
            b = shared_data.btl_ply_max;
        }
        for (a = 0; a < b; a++)
        {
            f += ace_soubi_chk_sub(app, a, item_no, 0);
        }
        return f;
    }

    /// <summary>
    /// Counts item_no in the two slots of the characters named by scr_hensu[273] and [274],
    /// skipping either one that is -1, so the result is 0..4. These are the same entries
    /// ace_soubi_chk_sub reaches through positions 4 and 5.
    /// </summary>
    private int sub_all_ace_soubi_chk(GameLib app, int item_no)
    {
        int a = 0;
        if (app.scr_hensu[273] != -1)
        {
            if (app.scr_hensu[530 + app.scr_hensu[273]] == item_no)
            {
                a++;
            }
            if (app.scr_hensu[466 + app.scr_hensu[273]] == item_no)
            {
                a++;
            }
        }
        if (app.scr_hensu[274] != -1)
        {
            if (app.scr_hensu[530 + app.scr_hensu[274]] == item_no)
            {
                a++;
            }
            if (app.scr_hensu[466 + app.scr_hensu[274]] == item_no)
            {
                a++;
            }
        }
        return a;
    }

    /// <summary>
    /// Counts item_no, giving 0..2, in the two slot tables at scr_hensu offsets 530 and 466,
    /// indexed by the character id at party position idx (scr_hensu[269 + idx]). In battle only
    /// player indices are checked; out of battle any idx is.
    /// </summary>
    private int ace_soubi_chk_sub(GameLib app, int idx, int item_no, int mode)
    {
        int a = 0;
        if (!app.battle_flg || idx < shared_data.btl_ply_max)
        {
            // In battle with mode nonzero, other_flg bit KEY_DIR_4 clear and any item except 297,
            // a bcombo_num_idx of 2 or 3 redirects the lookup to position 4 or 5, that is
            // scr_hensu[273] or [274].
            if ((app.other_flg & KEY_DIR_4) == 0 && app.battle_flg && item_no != 297 && mode != 0)
            {
                if (app.bcombo_num_idx == 2)
                {
                    idx = 4;
                }
                else if (app.bcombo_num_idx == 3)
                {
                    idx = 5;
                }
            }
            if (app.scr_hensu[530 + app.scr_hensu[269 + idx]] == item_no)
            {
                a++;
            }
            if (app.scr_hensu[466 + app.scr_hensu[269 + idx]] == item_no)
            {
                a++;
            }
        }
        return a;
    }

    /// <summary>
    /// Runs the same count with mode 1, so the combo redirect can apply.
    /// </summary>
    private int ace_soubi_chk(GameLib app, int idx, int item_no)
    {
        return ace_soubi_chk_sub(app, idx, item_no, 1);
    }

    /// <summary>
    /// Copies the first KEY_DIR_0 action-queue entries into column 0 of keep_act_que_tbl and zeroes
    /// each column 1 mismatch count.
    /// </summary>
    private void act_tbl_copy(GameLib app)
    {
        for (int a = 0; a < KEY_DIR_0; a++)
        {
            app.keep_act_que_tbl[a, 0] = shared_data.btl_act_que_tbl[a];
            app.keep_act_que_tbl[a, 1] = 0;
        }
    }

    /// <summary>
    /// Returns 1 if any queue entry differs from the copy. With mode 1, each differing entry counts
    /// the calls on which it differs and is adopted into the copy after 6; a later match does not
    /// zero that count. In auto battle the copy is retaken and 0 is returned.
    /// </summary>
    private int keep_act_tbl_chk(GameLib app, int mode)
    {
        int a;
        int b = 0;
        if (app.btl_auto_flg)
        {
            act_tbl_copy(app);
            return 0;
        }
        for (a = 0; a < KEY_DIR_0; a++)
        {
            if (app.keep_act_que_tbl[a, 0] != shared_data.btl_act_que_tbl[a])
            {
                b = 1;
                if (mode == 1)
                {
                    app.keep_act_que_tbl[a, 1]++;
                    if (app.keep_act_que_tbl[a, 1] >= 6)
                    {
                        app.keep_act_que_tbl[a, 0] = shared_data.btl_act_que_tbl[a];
                        app.keep_act_que_tbl[a, 1] = 0;
                    }
                }
            }
        }
        return b;
    }

    /// <summary>
    /// Returns the row of the copy holding dat, or KEY_DIR_0 when no row does, which is one past
    /// the last row.
    /// </summary>
    private int keep_act_tbl_idx_get(GameLib app, int dat)
    {
        int a = 0;
        for (; a < KEY_DIR_0; a++)
        {
            if (app.keep_act_que_tbl[a, 0] == dat)
            {
                break;
            }
        }
        return a;
    }

    /// <summary>
    /// Returns x unchanged; pos_y_get does the same for y.
    /// </summary>
    private int pos_x_get(GameLib app, int idx, int x)
    {
        return x;
    }

    private int pos_y_get(GameLib app, int idx, int y)
    {
        return y;
    }

    /// <summary>
    /// Processes the KEY_DIR_18 top-message slots on each call. A slot whose column 0 is 9999 is
    /// free. Column 5 is a delay counted down first. Column 6 then counts the remaining draws out
    /// of the total in column 7 while the text is drawn at columns 0 and 1, and the slot is freed
    /// when it reaches 0.
    /// </summary>
    private void top_msg_draw(GameLib app)
    {
        for (int a = 0; a < KEY_DIR_18; a++)
        {
            if (app.top_msg_tbl[a][0] != 9999)
            {
                if (app.top_msg_tbl[a][5] > 0)
                {
                    app.top_msg_tbl[a][5]--;
                }
                else
                {
                    if (app.top_msg_tbl[a][6] > 0)
                    {
                        // Style flags come from column 4: bit 2 turns the base style 4 into 0 and
                        // bit 1 adds 1, and the result goes to drawString_sub.
                        int b = 4;
                        setHutiColor(app, 0);
                        if ((app.top_msg_tbl[a][4] & 2) != 0)
                        {
                            b = 0;
                        }
                        if ((app.top_msg_tbl[a][4] & 1) == 1)
                        {
                            b |= 1;
                            setHutiColor(app, 0);
                        }
                        int f, g, h, i, r;
                        int u = 96;
                        // The text fades in thirds. In the first three and last three draws the
                        // colour is scaled to KEY_DIR_21 percent with band value KEY_DIR_19. In
                        // the next three from either end it is scaled to 66 percent with 63.
                        // Otherwise it is drawn in full colour with 96. With a total of 30,
                        // remaining counts 30..28 and 3..1 are the dimmest, and 27..25 and 6..4
                        // the middle.
                        if ((app.top_msg_tbl[a][7] - app.top_msg_tbl[a][6]) / 3 == 0 || app.top_msg_tbl[a][6] <= 3)
                        {
                            // Each channel is unpacked, scaled and repacked with the same shifts,
                            // KEY_DIR_4, 8 and 0.
                            f = (top_msg_col_tbl[(int)app.top_msg_tbl[a][3]] >> KEY_DIR_4 & 255) * KEY_DIR_21 / 100;
                            g = (top_msg_col_tbl[(int)app.top_msg_tbl[a][3]] >> 8 & 255) * KEY_DIR_21 / 100;
                            h = (top_msg_col_tbl[(int)app.top_msg_tbl[a][3]] & 255) * KEY_DIR_21 / 100;
                            __setColor(app, f << KEY_DIR_4 | g << 8 | h);
                            u = KEY_DIR_19;
                        }
                        else if ((app.top_msg_tbl[a][7] - app.top_msg_tbl[a][6]) / 3 == 1 || app.top_msg_tbl[a][6] <= 6)
                        {
                            f = (top_msg_col_tbl[(int)app.top_msg_tbl[a][3]] >> KEY_DIR_4 & 255) * 66 / 100;
                            g = (top_msg_col_tbl[(int)app.top_msg_tbl[a][3]] >> 8 & 255) * 66 / 100;
                            h = (top_msg_col_tbl[(int)app.top_msg_tbl[a][3]] & 255) * 66 / 100;
                            __setColor(app, f << KEY_DIR_4 | g << 8 | h);
                            u = 63;
                        }
                        else
                        {
                            __setColor(app, top_msg_col_tbl[(int)app.top_msg_tbl[a][3]]);
                        }
                        // When scr_flg[179] is 1, a band is filled behind the text. It is 960 wide
                        // from x 0, or screen_width wide from -screen_ofx when there is a screen
                        // offset, with the band value u shifted by KEY_DIR_12.
                        if (app.scr_flg[179] == 1)
                        {
                            i = 0;
                            r = 960;
                            if (screen_ofx != 0)
                            {
                                i = -screen_ofx;
                                r = screen_width;
                            }
                            fillRectRGB(i, app.top_msg_tbl[a][1] - 4, r, KEY_DIR_SC_UP, 0 | (u & 255) << KEY_DIR_12, 0, 1);
                        }
                        // The font is switched for the message and set back to KEY_DIR_12
                        // afterwards.
                        setFont(0, KEY_DIR_24);
                        drawString_sub(app, get_pname_chg(app, app.top_msg[(int)app.top_msg_tbl[a][2]]), (int)app.top_msg_tbl[a][0], (int)app.top_msg_tbl[a][1], b);
                        setFont(0, KEY_DIR_12);
                        app.top_msg_tbl[a][6]--;
                    }
                    // This runs after drawing, so a slot whose count reaches 0 on this call is
                    // freed and top_msg_tbl_cnt drops by one.
                    if (app.top_msg_tbl[a][6] == 0)
                    {
                        app.top_msg_tbl[a][0] = 9999;
                        app.top_msg[a] = string.Empty;
                        app.top_msg_tbl_cnt--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the party position 0..3 whose scr_hensu[269 + position] equals chr, or 0 when none
    /// does, which cannot be told apart from position 0. btl_narabi_idx_get2 returns -1 in that
    /// case instead.
    /// </summary>
    private int btl_narabi_idx_get(GameLib app, int chr)
    {
        int a;
        int b = 0;
        for (a = 0; a < 4; a++)
        {
            if (app.scr_hensu[269 + a] == chr)
            {
                b = a;
                break;
            }
        }
        return b;
    }

    private int btl_narabi_idx_get2(GameLib app, int chr)
    {
        int a;
        int b = -1;
        for (a = 0; a < 4; a++)
        {
            if (app.scr_hensu[269 + a] == chr)
            {
                b = a;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// Stores koudou and dat for the character at party position idx, at scr_hensu 984 and 992 plus
    /// its id, truncated to short. Nothing is stored while time_stop_flg is nonzero.
    /// </summary>
    private void semi_auto_dat_set(GameLib app, int idx, int koudou, int dat)
    {
        if (app.time_stop_flg == 0)
        {
            app.scr_hensu[984 + app.scr_hensu[269 + idx]] = (short)koudou;
            app.scr_hensu[992 + app.scr_hensu[269 + idx]] = (short)dat;
        }
    }

    /// <summary>
    /// Returns the first index to show so that itemIdx is the last of six entries from it: itemIdx
    /// 8 gives 3, and anything below 6 gives 0. Mode 3 rounds an odd start up, so itemIdx 8 gives
    /// 4.
    /// </summary>
    private int item_idx_start_get(GameLib app, int mode)
    {
        int a = 0;
        int b = 6;
        if (mode == 3)
        {
            b = 6;
        }
        if (app.itemIdx >= b)
        {
            a = app.itemIdx - b + 1;
            if (mode == 3 && a % 2 == 1)
            {
                a++;
            }
        }
        return a;
    }

    /// <summary>
    /// Repositions idx in the action queue by btl_act_que_time_cnt, keeping higher counts toward
    /// the front. A negative hp returns at once, while hp 0 is still sorted.
    /// </summary>
    private void btl_que_chr_sort(GameLib app, int idx)
    {
        if (app.btl_chr_hp[idx] < 0)
        {
            return;
        }
        int a;
        // The old position is read before btl_que_chr_del so the walk below can stop there.
        int b = que_tbl_pos_get(app, idx);
        btl_que_chr_del(app, idx);
        // The walk runs from the last live slot toward the front, shifting back by one each entry
        // whose count is below idx's. idx goes in at the first slot whose predecessor's count is
        // at least its own, or at its old position b, so it never moves ahead of where it was.
        for (a = app.btl_chr_max - app.btl_chr_death - 1; a > 0; a--)
        {
            if (app.btl_act_que_time_cnt[idx] <= app.btl_act_que_time_cnt[(int)shared_data.btl_act_que_tbl[a - 1]] || a == b)
            {
                shared_data.btl_act_que_tbl[a] = (short)idx;
                break;
            }
            shared_data.btl_act_que_tbl[a] = shared_data.btl_act_que_tbl[a - 1];
        }
    }

    /// <summary>
    /// The amount is skill column 7 times use_chr_mnd over 100, raised to the column KEY_DIR_1
    /// floor and then cut to the column 11 cap unless that is -1. Column 7 of 150 and mnd 40 give
    /// 60; a floor of 80 lifts that to 80, and a cap of 70 would then give 70.
    /// </summary>
    private int heel_hp_damage_get(GameLib app, int use_chr_mnd, int skl_no)
    {
        int a = skill_data_tbl[skl_no][7] * use_chr_mnd / 100;
        if (a < skill_data_tbl[skl_no][KEY_DIR_1])
        {
            a = skill_data_tbl[skl_no][KEY_DIR_1];
        }
        if (skill_data_tbl[skl_no][11] != -1 && a > skill_data_tbl[skl_no][11])
        {
            a = skill_data_tbl[skl_no][11];
        }
        return a;
    }
}
