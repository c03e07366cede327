/*
 * Battle and menu helpers on the partial gameSystem class, working on the GameLib passed as app
 * and on shared_data. Some routines give living fighters random status effects, draw the skill
 * grid, draw equipment stat comparisons and the main menu, and pick the best gear for each slot.
 * Two timed battle message lines are managed together: btl_msg_log_set and btl_msg_log_set2 store
 * text and a countdown, btl_msg_log_ctrl decrements the countdowns once per call and empties the
 * text at zero, and btl_msg_log_draw renders each line whose timer is nonzero. The targeting
 * helpers choose a default selUse and set area_check, and tag_sel_draw then shades and highlights
 * the possible targets for the current battle phase.
 */
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Gives each living character in a range one status effect, drawn without repeats from a
    /// six-slot pool. An idx of 0 or more selects only that character. An idx of -2 selects the
    /// slice from btl_ply_max up to btl_chr_max. Any other value covers indices 0 to btl_ply_max-1.
    /// </summary>
    private void rand_ijyou_set(gameSystem.GameLib app, int idx)
    {
        int num2;
        int num3;
        int num4;
        int dat_idx;
        int b;
        // One flag per pool slot. A slot is set to 0 once it is drawn, so the same slot is not
        // drawn twice within one call.
        int[] array = new int[]
        {
            1,
            1,
            1,
            1,
            1,
            1
        };
        dat_idx = 0;
        num2 = shared_data.btl_ply_max;
        if (idx >= 0)
        {
            dat_idx = idx;
            num2 = idx + 1;
        }
        else if (idx == -2)
        {
            dat_idx = shared_data.btl_ply_max;
            num2 = app.btl_chr_max;
        }
        b = array.Length;
        for (; dat_idx < num2; dat_idx++)
        {
            if (app.btl_chr_hp[dat_idx] <= 0)
            {
                continue;
            }
            num3 = 0;
            // Scans for any slot still set. If all six have been used, num4 falls back to 0, so
            // the seventh living character in a range always gets case 0.
            while (num3 < b && array[num3] == 0)
            {
                num3++;
            }
            if (num3 == b)
            {
                num4 = 0;
            }
            else
            {
                // Redraws srnd until it lands on a slot that is still set. The scan above
                // guarantees that at least one such slot exists when this branch runs.
                while (true)
                {
                    num4 = srnd(app) % b;
                    if (array[num4] != 0)
                    {
                        array[num4] = 0;
                        break;
                    }
                }
            }
            // attack_hit_flg is cleared first so that the check after btl_status_set reflects only
            // this call. The counter is set only when the status took hold.
            app.attack_hit_flg = false;
            // Slots 3 and 5 have no case, so drawing one of them uses up the slot but applies
            // nothing to that character.
            switch (num4)
            {
            case 0:
                btl_status_set(app, dat_idx, 9, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, dat_idx, 1, 3, 5);
                }
                break;
            case 1:
                btl_status_set(app, dat_idx, 10, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, dat_idx, 2, 3, 5);
                }
                break;
            case 2:
                btl_status_set(app, dat_idx, 11, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, dat_idx, 4, 3, 5);
                }
                break;
            case 4:
                btl_status_set(app, dat_idx, KEY_DIR_1, 100);
                if (app.attack_hit_flg)
                {
                    stat_counter_set(app, dat_idx, 5, 3, 5);
                    // This case also sets bit 18 of the character's btl_chr_flg, in addition to
                    // the counter.
                    app.btl_chr_flg[dat_idx] |= 1 << 18;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Draws the learned-skill list as an icon grid, with a name, description and cost panel for
    /// itemIdx. Modes 0 and 1 show KEY_DIR_9 icons. Mode 4 shows KEY_DIR_16 icons and moves the
    /// panel down by 140. m_mode also chooses which usability check dims the icons.
    /// </summary>
    private void chr_skill_draw(gameSystem.GameLib app, int m_mode)
    {
        int num4 = 0;
        // num3 is the character id read from scr_hensu slot 269+show_chr and is used by
        // skill_use_chk. num5 is the show_chr position itself and is used for the EP cost.
        int num3 = app.scr_hensu[269 + app.show_chr];
        int num5 = app.show_chr;
        int num6 = app.itemIdxSta;
        int num12 = KEY_DIR_9;
        if (m_mode == 0 || m_mode == 1)
        {
            num12 = KEY_DIR_9;
        }
        else if (m_mode == 4)
        {
            num12 = KEY_DIR_16;
            num4 = 140;
        }
        // A show_skill_flg of 2 or more skips the panel, the grid and the scroll arrows. The
        // empty-list message below still draws.
        if (app.show_skill_flg < 2)
        {
            fillRectRGB(-screen_ofx, 420 + num4, screen_width, 80, int.MinValue, 0, 1);
            // The panel reads have_item_list[itemIdx], so it draws only when the list holds at
            // least one entry.
            if (app.have_item_list_max > 0)
            {
                setFont(0, KEY_DIR_12);
                __setColor(app, 16776704);
                if (japan)
                {
                    drawStringCenter(skill_name_tbl[(int)app.have_item_list[app.itemIdx]], 480, 420 + num4);
                }
                else
                {
                    drawStringCenter(e_skill_name_tbl[(int)app.have_item_list[app.itemIdx]], 480, 420 + num4);
                }
                __setColor(app, 16777215);
                for (int i = 0; i < 2; i++)
                {
                    if (japan)
                    {
                        drawStringCenter(skill_setumei_tbl[(app.have_item_list[app.itemIdx] << 1) + i], 480, 446 + i * KEY_DIR_12 + num4);
                    }
                    else
                    {
                        drawStringCenter(e_skill_setumei_tbl[(app.have_item_list[app.itemIdx] << 1) + i], 480, 446 + i * KEY_DIR_12 + num4);
                    }
                }
                // Column 0 of the skill row feeds ace_shouhi_sp_get. A zero there hides the cost
                // line.
                if (skill_data_tbl[(int)app.have_item_list[app.itemIdx]][0] != 0)
                {
                    if (japan)
                    {
                        string s = string.Format("消費EP:{0,3}", ace_shouhi_sp_get(app, num5, skill_data_tbl[(int)app.have_item_list[app.itemIdx]][0], app.have_item_list[app.itemIdx]));
                        _drawString(s, 838 + disp_size_ofs, 420 + num4);
                    }
                    else
                    {
                        string s = string.Format("EP Cost: {0,3}", ace_shouhi_sp_get(app, num5, skill_data_tbl[(int)app.have_item_list[app.itemIdx]][0], app.have_item_list[app.itemIdx]));
                        _drawString(s, 830 + disp_size_ofs, 420 + num4);
                    }
                }
            }
            // The grid starts at itemIdxSta, the first visible entry, and stops early when the
            // list runs out.
            num6 = app.itemIdxSta;
            for (int i = 0; i < num12; i++)
            {
                if (num6 >= app.have_item_list_max)
                {
                    break;
                }
                // Seven columns, 110 pixels apart in both directions. Slot i=9 lands at column 2,
                // row 1, which gives x=333 and y=213.
                int j = 113 + i % 7 * 110;
                int k = 103 + i / 7 * 110;
                int have_item_list = (int)app.have_item_list[num6];
                // The icon sheet holds 14 icons per row in 73-pixel cells. Icon 30 is cut from
                // x=146, y=146 with a size of 72 by 72.
                int num14 = skill_icon_tbl[have_item_list];
                int num15 = 100;
                int num16 = 100;
                int num17 = 72;
                int num18 = 72;
                // The selected entry is drawn at 130 percent, moved 11 pixels up and left, and its
                // touch area grows by KEY_DIR_10. num16 is the color percentage passed to
                // SprReqSub.
                if (num6 == app.itemIdx)
                {
                    num15 = 130;
                    j -= 11;
                    k -= 11;
                    num17 += KEY_DIR_10;
                    num18 += KEY_DIR_10;
                    if (shared_data.sys_save[KEY_DIR_19] != 0)
                    {
                        num16 = icade_col_par_get();
                    }
                    // mnuFlg bit 8192 returns the selected icon to full color and overrides the
                    // highlight value.
                    if ((shared_data.mnuFlg & 8192) != 0)
                    {
                        num16 = 100;
                    }
                }
                int num19 = 0;
                if (m_mode == 0)
                {
                    // In menu mode 0 the check uses the value at scr_hensu 410+id. In battle mode
                    // 1 it uses btl_chr_sp_write of the first queued actor. Other modes leave
                    // num19 at 0.
                    num19 = skill_use_chk(app, num3, have_item_list, app.scr_hensu[410 + num3], 0);
                }
                else if (m_mode == 1)
                {
                    num19 = skill_use_chk(app, num3, have_item_list, app.btl_chr_sp_write[(int)shared_data.btl_act_que_tbl[0]], 1);
                }
                // A nonzero usability result dims the icon to KEY_DIR_ANA_ALL, but only while
                // selGrp is 0.
                if (num19 != 0 && app.selGrp == 0)
                {
                    num16 = KEY_DIR_ANA_ALL;
                }
                if (app.battle_flg)
                {
                    // In battle, skills whose column 8 is KEY_DIR_8 or 92 are also dimmed when
                    // living_chr_get(app, 0) equals btl_ply_max.
                    if (skill_data_tbl[have_item_list][8] == KEY_DIR_8 || skill_data_tbl[have_item_list][8] == 92)
                    {
                        if (living_chr_get(app, 0) == shared_data.btl_ply_max)
                        {
                            num16 = KEY_DIR_ANA_ALL;
                        }
                    }
                }
                SprReqSub(shared_data.all_img[KEY_DIR_22], j, k, num14 % 14 * 73, num14 / 14 * 73, 72, 72, 0, 0, num15, num15, 0, -1, 0, 100, num16);
                // Touch zones are registered only when neither bit of 8320 (8192 or 128) is set in
                // mnuFlg. While either bit is set, the icons draw but cannot be pressed.
                if ((shared_data.mnuFlg & 8320) == 0)
                {
                    sys_key_req(KEY_DIR_0 + i, j, k, num17, num18, 1, 2);
                }
                num6++;
            }
            // The scroll arrows and their key zones appear only when the list holds more entries
            // than the grid can show.
            if (app.have_item_list_max > num12)
            {
                int num17 = get_ptn_width(app, 189);
                int num18 = get_ptn_height(app, 189);
                draw_ptn(app, 189, 0 - disp_size_ofs, 213);
                sys_key_req(KEY_DIR_SC_UP, 0 - disp_size_ofs, 213, num17, num18, 1, 2);
                draw_ptn(app, 190, 874 + disp_size_ofs, 213);
                sys_key_req(KEY_DIR_SC_DN, 874 + disp_size_ofs, 213, num17, num18, 1, 2);
            }
        }
        // This check sits outside the show_skill_flg test, so the message appears even when the
        // panel is hidden.
        if (app.have_item_list_max == 0)
        {
            __setColor(app, 16777215);
            if (japan)
            {
                drawStringCenter("何も習得していません", 480, 240);
            }
            else
            {
                drawStringCenter("Nothing has been learned.", 480, 240);
            }
        }
    }

    /// <summary>
    /// Counts the six party slots at scr_hensu 269 to 274 whose value is 0 or more. Negative values
    /// are not counted, so slots holding 2, -1, 0, -1, 5, -1 give 3.
    /// </summary>
    private int player_num_get(gameSystem.GameLib app)
    {
        int num = 0;
        for (int i = 0; i < 6; i++)
        {
            if (app.scr_hensu[269 + i] >= 0)
            {
                num++;
            }
        }
        return num;
    }

    /// <summary>
    /// Shows what equipping candidate i_idx would do to four stats of character chr. If the item is
    /// already equipped, a label is drawn. If bit chr of item_dat_tbl column 3 is clear, pattern 66
    /// is drawn. Otherwise, for mode 0 or 1, the character sprite is drawn with the stat changes,
    /// which are measured by equipping the item for a moment and then restoring the previous one.
    /// Modes 2 and above draw nothing in that last case.
    /// </summary>
    private void soubi_para_draw(gameSystem.GameLib app, int chr, int i_idx, int x, int y, int mode)
    {
        int[] array = new int[]
        {
            2,
            3,
            4,
            5,
            6,
            7,
            8
        };
        // Maps chr to image slot chr+2. Character 3 uses slot 8 instead when
        // party_col_chg_chk(app, 0) holds. chr must be in 0..6 or the lookup throws.
        int num = array[chr];
        if (chr == 3 && party_col_chg_chk(app, 0))
        {
            num = array[6];
        }
        if (i_idx == app.scr_hensu[soubi_idx_tbl[mode] + chr])
        {
            __setColor(app, 16777215);
            setHutiColor(app, 0);
            if (japan)
            {
                drawString_sub(app, "EQUIPMENT", x + 75, y + KEY_DIR_ALL, 5);
            }
            else
            {
                drawString_sub(app, "Equipment", x + 75, y + KEY_DIR_ALL, 5);
            }
        }
        else if ((item_dat_tbl[i_idx][3] & 1 << chr) == 0)
        {
            draw_ptn(app, 66, x + KEY_DIR_29, y + KEY_DIR_25);
        }
        else if (mode < 2)
        {
            int num2 = chr_ptn_idx_tbl[num][1];
            // chr_ptn holds six ints per frame. The first four are the source x, y, width and
            // height passed to SprReqSub.
            int num3 = chr_pat_get_sub(app, app.image_ptn[num] + 11, 3, 0);
            num3 *= 6;
            SprReqSub(shared_data.all_img[num2], x + 4, y + KEY_DIR_16, chr_ptn[num3], chr_ptn[num3 + 1], chr_ptn[num3 + 2], chr_ptn[num3 + 3], 0, 0, 100, 100, 0, -1, 0, 100, 100);
            int num4 = 0;
            int num5 = 0;
            int num6 = 0;
            int num7 = 0;
            int num8 = 0;
            // These are the before-values. num8 sums four scr_hensu blocks and adds
            // wep_str_tbl[v-70] when the slot value v at 514+chr is 70 or more. num7 works the
            // same way with slot 522+chr, threshold 190 and amr_def_tbl. num5 and num6 each sum
            // three blocks with no table bonus.
            num8 = app.scr_hensu[474 + chr] + app.scr_hensu[562 + chr] + app.scr_hensu[928 + chr] + app.scr_hensu[968 + chr];
            if (app.scr_hensu[514 + chr] >= 70)
            {
                num8 += wep_str_tbl[app.scr_hensu[514 + chr] - 70];
            }
            num7 = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] + app.scr_hensu[936 + chr] + app.scr_hensu[976 + chr];
            if (app.scr_hensu[522 + chr] >= 190)
            {
                num7 += amr_def_tbl[app.scr_hensu[522 + chr] - 190];
            }
            num5 = app.scr_hensu[506 + chr] + app.scr_hensu[578 + chr] + app.scr_hensu[944 + chr];
            num6 = app.scr_hensu[498 + chr] + app.scr_hensu[586 + chr] + app.scr_hensu[952 + chr];
            // Saves the item currently in this slot so it can be put back after the trial equip.
            int num9 = app.scr_hensu[soubi_idx_tbl[mode] + chr];
            // The trial equip changes scr_hensu so the sums below give the after-values. It is
            // undone at the end of this branch, so no early return may be added between the two
            // calls.
            item_soubi(app, mode, i_idx, chr, -1, 1);
            num4 = 0;
            int num10 = app.scr_hensu[474 + chr] + app.scr_hensu[562 + chr] + app.scr_hensu[928 + chr] + app.scr_hensu[968 + chr];
            if (app.scr_hensu[514 + chr] >= 70)
            {
                num10 += wep_str_tbl[app.scr_hensu[514 + chr] - 70];
            }
            // A row is drawn when the value changes. It is also always drawn when the slot's table
            // offset is 514, even if the change is zero.
            if (num10 - num8 != 0 || soubi_idx_tbl[mode] == 514)
            {
                int num11;
                // A drop uses number color 1 and pattern KEY_DIR_12. A gain or no change uses
                // color 3 and KEY_DIR_MOVE. The number is the absolute difference, so going from
                // 40 to 35 draws 5 in color 1.
                if (num10 < num8)
                {
                    num11 = 1;
                    draw_ptn_sub(app, KEY_DIR_12, x + 135 - KEY_DIR_24, y + KEY_DIR_21, KEY_DIR_28, KEY_DIR_28, 0);
                }
                else
                {
                    num11 = 3;
                    draw_ptn_sub(app, KEY_DIR_MOVE, x + 135 - KEY_DIR_24, y + KEY_DIR_21, KEY_DIR_28, KEY_DIR_28, 0);
                }
                num10 -= num8;
                if (num10 < 0)
                {
                    num10 *= -1;
                }
                draw_kazu_img(app, num10, 1, x + 135, y + KEY_DIR_21, num11, 1);
                draw_ptn_sub(app, 144, x + 57, y + KEY_DIR_24, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
                // num4 counts the rows drawn so far, and each later row moves down by KEY_DIR_8.
                num4++;
            }
            num10 = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] + app.scr_hensu[936 + chr] + app.scr_hensu[976 + chr];
            if (app.scr_hensu[522 + chr] >= 190)
            {
                num10 += amr_def_tbl[app.scr_hensu[522 + chr] - 190];
            }
            // Same comparison for the second stat. The row is also forced when the slot's table
            // offset is 522.
            if (num10 - num7 != 0 || soubi_idx_tbl[mode] == 522)
            {
                int num11;
                if (num10 < num7)
                {
                    num11 = 1;
                    draw_ptn_sub(app, KEY_DIR_12, x + 135 - KEY_DIR_24, y + KEY_DIR_21 + num4 * KEY_DIR_8, KEY_DIR_28, KEY_DIR_28, 0);
                }
                else
                {
                    num11 = 3;
                    draw_ptn_sub(app, KEY_DIR_MOVE, x + 135 - KEY_DIR_24, y + KEY_DIR_21 + num4 * KEY_DIR_8, KEY_DIR_28, KEY_DIR_28, 0);
                }
                num10 -= num7;
                if (num10 < 0)
                {
                    num10 *= -1;
                }
                draw_kazu_img(app, num10, 1, x + 135, y + KEY_DIR_21 + num4 * KEY_DIR_8, num11, 1);
                draw_ptn_sub(app, 145, x + 57, y + KEY_DIR_24 + num4 * KEY_DIR_8, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
                num4++;
            }
            // The last two stats are shown only when they actually change, with no forced row.
            num10 = app.scr_hensu[506 + chr] + app.scr_hensu[578 + chr] + app.scr_hensu[944 + chr];
            if (num10 - num5 != 0)
            {
                int num11;
                if (num10 < num5)
                {
                    num11 = 1;
                    draw_ptn_sub(app, KEY_DIR_12, x + 135 - KEY_DIR_24, y + KEY_DIR_21 + num4 * KEY_DIR_8, KEY_DIR_28, KEY_DIR_28, 0);
                }
                else
                {
                    num11 = 3;
                    draw_ptn_sub(app, KEY_DIR_MOVE, x + 135 - KEY_DIR_24, y + KEY_DIR_21 + num4 * KEY_DIR_8, KEY_DIR_28, KEY_DIR_28, 0);
                }
                num10 -= num5;
                if (num10 < 0)
                {
                    num10 *= -1;
                }
                draw_kazu_img(app, num10, 1, x + 135, y + KEY_DIR_21 + num4 * KEY_DIR_8, num11, 1);
                draw_ptn_sub(app, 142, x + 57, y + KEY_DIR_24 + num4 * KEY_DIR_8, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
                num4++;
            }
            num10 = app.scr_hensu[498 + chr] + app.scr_hensu[586 + chr] + app.scr_hensu[952 + chr];
            if (num10 - num6 != 0)
            {
                int num11;
                if (num10 < num6)
                {
                    num11 = 1;
                    draw_ptn_sub(app, KEY_DIR_12, x + 135 - KEY_DIR_24, y + KEY_DIR_21 + num4 * KEY_DIR_8, KEY_DIR_28, KEY_DIR_28, 0);
                }
                else
                {
                    num11 = 3;
                    draw_ptn_sub(app, KEY_DIR_MOVE, x + 135 - KEY_DIR_24, y + KEY_DIR_21 + num4 * KEY_DIR_8, KEY_DIR_28, KEY_DIR_28, 0);
                }
                num10 -= num6;
                if (num10 < 0)
                {
                    num10 *= -1;
                }
                draw_kazu_img(app, num10, 1, x + 135, y + KEY_DIR_21 + num4 * KEY_DIR_8, num11, 1);
                draw_ptn_sub(app, 141, x + 57, y + KEY_DIR_24 + num4 * KEY_DIR_8, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0);
            }
            // Restores the saved item. A negative saved value is replaced by 9999, the same value
            // that saikyou_soubi_set skips when it scans have_item_list.
            if (num9 >= 0)
            {
                item_soubi(app, mode, num9, chr, -1, 1);
            }
            else
            {
                item_soubi(app, mode, 9999, chr, -1, 1);
            }
        }
    }

    /// <summary>
    /// For each equipment slot, fills have_item_list through soubi_list_set_sub and equips the
    /// entry with the highest get_soubi_dat score. Mode 0 handles three slots. Any other mode
    /// handles the first two.
    /// </summary>
    private void saikyou_soubi_set(gameSystem.GameLib app, int chr, int mode)
    {
        int count;
        int num;
        int num2;
        int num3;
        int max = 3;
        if (mode != 0)
        {
            max--;
        }
        for (int i = 0; i < max; i++)
        {
            soubi_list_set_sub(app, chr, i);
            if (app.have_item_list_max > 0)
            {
                num3 = get_soubi_dat(app, app.scr_hensu[soubi_idx_tbl[i] + chr]);
                // count stays -1 unless some entry scores strictly higher than the current item.
                // On a tie the current item stays, and among equal candidates the earliest wins.
                count = -1;
                for (num = 0; num < app.have_item_list_max; num++)
                {
                    if (app.have_item_list[num] != 9999)
                    {
                        num2 = get_soubi_dat(app, app.have_item_list[num]);
                        if (num2 > num3)
                        {
                            count = num;
                            num3 = num2;
                        }
                    }
                }
                if (count >= 0)
                {
                    // The current item is read through soubi_idx_tbl[i], but the equip call takes
                    // soubi_type_tbl2[i] as its type.
                    item_soubi(app, soubi_type_tbl2[i], app.have_item_list[count], chr, -1, 0);
                }
            }
        }
    }

    /// <summary>
    /// Draws the main menu: the gradient background, the frame, ten icons in two rows of five, the
    /// time and gold box, and the party status. A nonzero menu_act_time clips drawing during a
    /// slide.
    /// </summary>
    private void menu_main_draw(gameSystem.GameLib app, int mode, int flg)
    {
        int num;
        int num2;
        int num5;
        int num6;
        int[] array = new int[]
        {
            235,
            236,
            238,
            244,
            245,
            240,
            241,
            242,
            280,
            243
        };
        // During a slide, the clip top moves 119 pixels per step. For a negative time it uses
        // -time, so -2 gives KEY_DIR_1+238+KEY_DIR_16. For a positive time it uses 5-time, so 4
        // gives KEY_DIR_1+119+KEY_DIR_16. The clip height is what remains down to 640.
        if (app.menu_act_time < 0)
        {
            setClipPush();
            setClip(-screen_ofx, KEY_DIR_1 + 119 * app.menu_act_time * -1 + KEY_DIR_16, screen_width, 640 - (KEY_DIR_1 + 119 * app.menu_act_time * -1 + KEY_DIR_16));
        }
        else if (app.menu_act_time > 0)
        {
            setClipPush();
            setClip(-screen_ofx, KEY_DIR_1 + 119 * (5 - app.menu_act_time) + KEY_DIR_16, screen_width, 640 - (KEY_DIR_1 + 119 * (5 - app.menu_act_time) + KEY_DIR_16));
        }
        fillRectGradationRGB(-screen_ofx, KEY_DIR_28, screen_width, 600, 127, 0, 70, 70, 0);
        if (app.menu_act_time == 0)
        {
            // The frame pieces draw only when no slide is running. The two side pieces are scaled
            // by percentage to fill the screen_ofx margin and the space right of x=938.
            draw_ptn_sub(app, 226, -screen_ofx, KEY_DIR_1, (int)(((KEY_DIR_10 + screen_ofx) / 3f + 0.009) * 100.0), 100, 0);
            draw_ptn_sub(app, 227, 938, KEY_DIR_1, (int)(((screen_width - 938) / 3f + 0.009) * 100.0), 100, 0);
            draw_ptn(app, 225, KEY_DIR_10, KEY_DIR_1);
            draw_ptn(app, 146, 382, KEY_DIR_1);
        }
        int num3 = 0;
        // The icons are skipped when any bit of 532496 is set in flg.
        if ((flg & 532496) == 0)
        {
            for (int i = 0; i < 10; i++)
            {
                // Five icons per row, 180 pixels apart. Icon 7 sits at column 2 of the second row,
                // with y=286.
                num5 = KEY_DIR_MENU + i % 5 * 180;
                num6 = 106;
                if (i >= 5)
                {
                    num6 += 180;
                }
                int num7 = 100;
                // The selected icon gets the highlight value. While show_chr_sel is 1 it is dimmed
                // to KEY_DIR_ANA_ALL instead.
                if (i == app.selMnu && app.menu_act_time == 0)
                {
                    if (shared_data.sys_save[KEY_DIR_19] != 0)
                    {
                        num7 = icade_col_par_get();
                    }
                    if (app.show_chr_sel == 1)
                    {
                        num7 = KEY_DIR_ANA_ALL;
                    }
                }
                // The key ids start at KEY_DIR_0 normally and at KEY_DIR_6 during character
                // selection.
                draw_menu_icon_button(app, array[i], num5, num6, 100, (app.show_chr_sel == 0) ? (KEY_DIR_0 + i) : (KEY_DIR_6 + i), num7, 0, 0, 0, 0);
            }
        }
        // num and num2 default to -1 before being passed to party_stat_draw. During selection num
        // becomes show_chr, and num2 does too when menu 1 is active with mnuFlg bit KEY_DIR_4.
        num2 = num = -1;
        if (app.show_chr_sel != 0)
        {
            num = app.show_chr;
            if (app.selMnu == 1 && (shared_data.mnuFlg & KEY_DIR_4) != 0)
            {
                num2 = num;
            }
        }
        if (mode == 0 && app.sub_cock_draw_cancel_flg == 0)
        {
            // The time and gold box is hidden when flg has KEY_DIR_4, except for menu 9, which
            // always shows it.
            if ((flg & KEY_DIR_4) == 0 || app.selMnu == 9)
            {
                time_gold_draw(app, KEY_DIR_10, 452);
            }
            if ((flg & KEY_DIR_4) == 0)
            {
                party_stat_draw(app, num, num2, 0, app.selMnu, num3);
                if (app.menu_act_time == 0 && app.show_chr_sel != 0)
                {
                    // num2 is reused as the loop counter here, so it ends equal to player_max.
                    for (num2 = 0; num2 < app.player_max; num2++)
                    {
                        num5 = KEY_DIR_8 + num2 * 154;
                        num6 = 502;
                        sys_key_req(KEY_DIR_0 + num2, num5, num6, 150, 136, 1, 2);
                    }
                }
            }
            else
            {
                if ((shared_data.mnuFlg & 8320) != 0 && shared_data.dialogFlg == 0)
                {
                    // For item_use_mode 6 or 2, the value 99 is passed as the highlighted
                    // character. Otherwise selUse is passed.
                    if (app.item_use_mode == 6 || app.item_use_mode == 2)
                    {
                        num = 99;
                    }
                    else
                    {
                        num = app.selUse;
                    }
                    for (num2 = 0; num2 < app.player_max; num2++)
                    {
                        num5 = KEY_DIR_8 + num2 * 154;
                        num6 = 502;
                        sys_key_req(KEY_DIR_0 + num2, num5, num6, 150, 136, 1, 2);
                    }
                }
                // If the loop above ran, num2 equals player_max here. If it did not, num2 still
                // holds its earlier value.
                party_stat_draw(app, num, num2, 0, app.selMnu, 0);
            }
        }
    }

    /// <summary>
    /// Returns the position in have_item_list, not the quest id, of the first entry whose
    /// scr_flg[400+id] is 1. If there is none, the first entry with 3 is returned, then the first
    /// with 2. The result is -1 when no entry matches any of the three.
    /// </summary>
    private short get_top_quest_no(gameSystem.GameLib app)
    {
        int i = 0;
        short result = -1;
        while (i < app.have_item_list_max)
        {
            if (app.scr_flg[400 + app.have_item_list[i]] == 1)
            {
                result = (short)i;
                break;
            }
            i++;
        }
        if (result == -1)
        {
            i = 0;
            while (i < app.have_item_list_max)
            {
                if (app.scr_flg[400 + app.have_item_list[i]] == 3)
                {
                    result = (short)i;
                    break;
                }
                i++;
            }
            if (result == -1)
            {
                i = 0;
                while (i < app.have_item_list_max)
                {
                    if (app.scr_flg[400 + app.have_item_list[i]] == 2)
                    {
                        result = (short)i;
                        break;
                    }
                    i++;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Walks quest_narabi_tbl rows 0 to 83 when mode is 0, or rows 84 to 104 otherwise, in table
    /// order. Returns the first quest id whose flg[400+id] is 1, or -1. Unlike get_top_quest_no,
    /// this returns the id itself and reads the flag array passed in.
    /// </summary>
    private short get_now_quest(gameSystem.GameLib app, sbyte[] flg, int mode)
    {
        int num = 0;
        int num2 = 84;
        if (mode != 0)
        {
            num = 84;
            num2 = 105;
        }
        short result = -1;
        for (int i = num; i < num2; i++)
        {
            if (flg[400 + quest_narabi_tbl[i]] == 1)
            {
                result = quest_narabi_tbl[i];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Sets the primary line to msg followed by msg2. A positive time gets 5 extra frames, so 30
    /// becomes 35. A time of 0 leaves the line hidden. A negative time is never counted down by
    /// btl_msg_log_ctrl, so the line stays until btl_msg_log_clear runs. btl_skl_msg_flg is cleared
    /// here, so a caller that wants the highlight color must set it after this call.
    /// </summary>
    private void btl_msg_log_set(gameSystem.GameLib app, string msg, string msg2, int time)
    {
        app.btl_msg_log_tbl = string.Format("{0}{1}", msg, msg2);
        app.btl_msg_log_time = (short)time;
        if (time > 0)
        {
            app.btl_msg_log_time += 5;
        }
        app.btl_skl_msg_flg = false;
        // moji_time is set to time+5 whatever the sign of time.
        app.moji_time = time + 5;
    }

    /// <summary>
    /// In auto battle, both lines are wiped and msg goes to the primary line. Otherwise msg goes
    /// only to the secondary line, with the same +5 rule for positive times.
    /// </summary>
    private void btl_msg_log_set2(gameSystem.GameLib app, string msg, int time)
    {
        if (app.btl_auto_flg)
        {
            btl_msg_log_clear(app);
            btl_msg_log_set(app, msg, string.Empty, time);
        }
        else
        {
            app.btl_msg_log_tbl2 = msg;
            app.btl_msg_log_time2 = (short)time;
            if (time > 0)
            {
                app.btl_msg_log_time2 += 5;
            }
            app.moji_time = time + 5;
        }
    }

    /// <summary>
    /// Called once per tick. Each positive timer drops by one, and its text is emptied at the step
    /// that reaches 0. Zero and negative timers are left alone.
    /// </summary>
    private void btl_msg_log_ctrl(gameSystem.GameLib app)
    {
        if (app.btl_msg_log_time > 0)
        {
            app.btl_msg_log_time--;
            if (app.btl_msg_log_time == 0)
            {
                app.btl_msg_log_tbl = string.Empty;
                app.btl_skl_msg_flg = false;
            }
        }
        if (app.btl_msg_log_time2 > 0)
        {
            app.btl_msg_log_time2--;
            if (app.btl_msg_log_time2 == 0)
            {
                app.btl_msg_log_tbl2 = string.Empty;
            }
        }
    }

    /// <summary>
    /// Draws the primary line and then the secondary line. Each draws only while its timer is
    /// nonzero. The primary line uses yellow when btl_skl_msg_flg is set.
    /// </summary>
    private void btl_msg_log_draw(gameSystem.GameLib app)
    {
        if (app.btl_msg_log_time != 0)
        {
            // req_col2 is saved and restored around the black fill so that the fill's color is not
            // left in it.
            UnityEngine.Color req_col = req_col2;
            setColor(0);
            fillRect_half(-screen_ofx, 550, screen_width + 10, 100, 70);
            req_col2 = req_col;
            __setColor(app, 16777215);
            if (app.btl_skl_msg_flg)
            {
                __setColor(app, 16776960);
            }
            // When it shows alone, the primary line moves down by KEY_DIR_6. When both lines show,
            // the primary sits at 560 and the secondary at 560+KEY_DIR_24.
            int i = 0;
            if (app.btl_msg_log_time2 == 0)
            {
                i = KEY_DIR_6;
            }
            drawStringCenter(app.btl_msg_log_tbl, -screen_ofx + 480 + disp_size_ofs, 560 + i);
        }
        if (app.btl_msg_log_time2 != 0)
        {
            // The secondary line draws its own, slightly shorter background only when the primary
            // is not showing. Otherwise it reuses the primary's background.
            int num = KEY_DIR_6;
            if (app.btl_msg_log_time != 0)
            {
                num = KEY_DIR_24;
            }
            else
            {
                UnityEngine.Color req_col = req_col2;
                setColor(0);
                fillRect_half(-screen_ofx, 550, screen_width, 90, 70);
                req_col2 = req_col;
            }
            __setColor(app, 16777215);
            drawStringCenter(app.btl_msg_log_tbl2, -screen_ofx + 480 + disp_size_ofs, 560 + num);
        }
    }

    /// <summary>
    /// For the first KEY_DIR_4 rows, sets every integer move and rotate request to -1, zeroes the
    /// move vectors and sets the rotations to Quaternion.identity. The arrays need at least
    /// KEY_DIR_4 rows and 6, 2, 4 and 2 columns.
    /// </summary>
    private void mov_rol_req_reset(gameSystem.GameLib app)
    {
        for (int i = 0; i < KEY_DIR_4; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                app.btl_chr_trans_req[i, j] = -1;
            }
            for (int j = 0; j < 2; j++)
            {
                app.btl_chr_trans_reqf[i, j].x = 0f;
                app.btl_chr_trans_reqf[i, j].y = 0f;
                app.btl_chr_trans_reqf[i, j].z = 0f;
            }
        }
        for (int i = 0; i < KEY_DIR_4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                app.btl_chr_rotate_req[i, j] = -1;
            }
            for (int j = 0; j < 2; j++)
            {
                app.btl_chr_rotate_reqf[i, j] = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// Empties both lines and their timers and clears the skill highlight. Unlike btl_msg_log_set,
    /// it leaves moji_time unchanged.
    /// </summary>
    private void btl_msg_log_clear(gameSystem.GameLib app)
    {
        app.btl_msg_log_tbl = string.Empty;
        app.btl_msg_log_time = 0;
        app.btl_msg_log_tbl2 = string.Empty;
        app.btl_msg_log_time2 = 0;
        app.btl_skl_msg_flg = false;
    }

    /// <summary>
    /// Picks a default target for the skill at skillIdxSta, with sel_mode 0, using column 3 of its
    /// row as the target type.
    /// </summary>
    private void fast_tag_set(gameSystem.GameLib app, int mode)
    {
        fast_tag_set_sub(app, mode, 0, skill_data_tbl[app.skillIdxSta][3]);
    }

    /// <summary>
    /// Chooses a default selUse and applies the target highlight. Mode 0 searches the party,
    /// indices 0 to btl_ply_max-1. Any other mode searches enemies, and selUse is then stored
    /// relative to btl_ply_max. A nonzero sel_mode keeps the existing selUse and only reapplies the
    /// highlight and area_check.
    /// </summary>
    private void fast_tag_set_sub(gameSystem.GameLib app, int mode, int sel_mode, int target)
    {
        int num = 0;
        btl_target_reset(app);
        app.area_check = 0;
        if (mode == 0)
        {
            if (sel_mode == 0)
            {
                for (; ; )
                {
                    // Target type 2, or a skill whose column 11 is -2, selects the first queued
                    // actor.
                    if (target == 2 || skill_data_tbl[app.skillIdxSta][11] == -2)
                    {
                        app.selUse = (sbyte)shared_data.btl_act_que_tbl[0];
                        break;
                    }
                    // Characters with any bit of 17301504 set in btl_chr_flg are skipped.
                    if (num >= 0 && (app.btl_chr_flg[num] & 17301504) == 0)
                    {
                        // An item with effect KEY_DIR_13 or KEY_DIR_14 under command 3, or a skill
                        // with column 8 equal to KEY_DIR_8 under command 2, looks for the first
                        // character whose hp is 0 or below.
                        if (app.btl_com_dat == 3 && (item_dat_tbl[(int)app.have_item_list[app.itemIdx]][2] == KEY_DIR_13 || item_dat_tbl[(int)app.have_item_list[app.itemIdx]][2] == KEY_DIR_14) || app.btl_com_dat == 2 && skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_8)
                        {
                            if (app.btl_chr_hp[num] <= 0)
                            {
                                app.selUse = (sbyte)num;
                                break;
                            }
                        }
                        else if (app.btl_chr_hp[num] > 0)
                        {
                            // Target types 4, 5 and 6 accept only characters whose btl_chr_pos is
                            // 0.
                            if (target == 4 || target == 6 || target == 5)
                            {
                                if (shared_data.btl_chr_pos[num] == 0)
                                {
                                    app.selUse = (sbyte)num;
                                    break;
                                }
                            }
                            else
                            {
                                app.selUse = (sbyte)num;
                                break;
                            }
                        }
                    }
                    num++;
                    // If the scan passes the last party slot without a match, selUse falls back to
                    // the first living, unflagged member. If there is none, selUse keeps its
                    // previous value.
                    if (num >= shared_data.btl_ply_max)
                    {
                        num = 0;
                        while (num < shared_data.btl_ply_max)
                        {
                            if (app.btl_chr_hp[num] > 0 && (app.btl_chr_flg[num] & 17301504) == 0)
                            {
                                app.selUse = (sbyte)num;
                                break;
                            }
                            num++;
                        }
                        break;
                    }
                }
            }
            if (app.btl_com_dat == 3 && (item_dat_tbl[(int)app.have_item_list[app.itemIdx]][2] == KEY_DIR_13 || item_dat_tbl[(int)app.have_item_list[app.itemIdx]][2] == KEY_DIR_14) || app.btl_com_dat == 2 && skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_8)
            {
                btl_target_set(app, (int)app.selUse);
            }
            else
            {
                skl_target_set(app, (int)app.selUse, target);
            }
            // area_check comes from the area of the chosen character.
            app.area_check = (sbyte)shared_data.btl_chr_area[(int)app.selUse];
        }
        else
        {
            if (sel_mode == 0)
            {
                // Finds the first area from 4 upward that holds an enemy. Past area 10, it falls
                // back to index btl_ply_max with area 4.
                int num2 = 4;
                num = -1;
                do
                {
                    num = area_emy_idx_get(app, num2);
                    num2++;
                    if (num2 > 10)
                    {
                        num2 = 4;
                        num = shared_data.btl_ply_max;
                        break;
                    }
                }
                while (num == -1);
                // target_reset returns an absolute index, and subtracting btl_ply_max makes it
                // relative to the enemy slice.
                num = target_reset(app, num, 0) - shared_data.btl_ply_max;
                while (num2 <= 10)
                {
                    // An enemy is accepted when its hp is above 0, flag bit 131072 is clear, and
                    // one of these holds: pos is 0, size is 4 or 2, or pos is 1 and the target
                    // type is not 4, 5 or 6. If no area up to 10 yields one, selUse is left
                    // unchanged.
                    if (num >= 0 && app.btl_chr_hp[num + shared_data.btl_ply_max] > 0 && (app.btl_chr_flg[num + shared_data.btl_ply_max] & 131072) == 0 && (shared_data.btl_chr_pos[num + shared_data.btl_ply_max] == 0 || app.btl_chr_size[num + shared_data.btl_ply_max] == 4 || app.btl_chr_size[num + shared_data.btl_ply_max] == 2 || target != 4 && target != 6 && target != 5 && shared_data.btl_chr_pos[num + shared_data.btl_ply_max] == 1))
                    {
                        app.selUse = (sbyte)num;
                        break;
                    }
                    num2++;
                    num = area_emy_idx_get(app, num2) - shared_data.btl_ply_max;
                }
            }
            skl_target_set(app, (int)app.selUse + shared_data.btl_ply_max, target);
            // 4 is subtracted so that enemy areas are counted from 0.
            app.area_check = (sbyte)(shared_data.btl_chr_area[(int)app.selUse + shared_data.btl_ply_max] - 4);
        }
    }

    /// <summary>
    /// Refreshes the target display for the current phase. Phase 4 only redraws the areas. Phase 6
    /// highlights a party-side target using the target type of the item or the skill. Phase 7 first
    /// shades untargetable enemies to 20 percent color, then highlights the target. tag_set_flg is
    /// set for every phase, including phases with no case.
    /// </summary>
    private void tag_sel_draw(gameSystem.GameLib app)
    {
        switch (app.btl_pha)
        {
        case 4:
            this.tag_area_draw_sub(app);
            break;
        case 6:
            btl_target_reset(app);
            btl_chr_icade_reset(app);
            if (app.btl_com_dat == 3)
            {
                skl_target_set(app, (int)app.selUse, item_effect_no_tbl[(int)app.have_item_list[app.itemIdx]][1]);
                this.tag_area_draw_sub(app);
            }
            else
            {
                skl_target_set(app, (int)app.selUse, skill_data_tbl[app.skillIdxSta][3]);
                this.tag_area_draw_sub(app);
            }
            break;
        case 7:
            btl_target_reset(app);
            btl_chr_icade_reset(app);
            if (app.btl_com_dat == 3)
            {
                for (int i = shared_data.btl_ply_max; i < app.btl_chr_max; i++)
                {
                    // For items with target type 4 to 6, small enemies at pos 1 are shaded. An
                    // enemy whose monster data has SYS_KEY_BUTTON_ON in column KEY_DIR_5 and whose
                    // number is 144 or more also shades slot btl_ply_max+5 while takara_op_end is
                    // false.
                    if (app.btl_chr_size[i] != 4 && app.btl_chr_size[i] != 2 && item_effect_no_tbl[(int)app.have_item_list[app.itemIdx]][1] >= 4 && item_effect_no_tbl[(int)app.have_item_list[app.itemIdx]][1] <= 6 && shared_data.btl_chr_pos[i] == 1)
                    {
                        g3d_col_set_chr(app, i, app.btl_chr_col[i, 0] * 0.2f, app.btl_chr_col[i, 1] * 0.2f, app.btl_chr_col[i, 2] * 0.2f, app.btl_chr_alpha_now[i], 0);
                        if ((app.monster_dat_tbl[i - shared_data.btl_ply_max][KEY_DIR_5] & SYS_KEY_BUTTON_ON) != 0 && app.btl_emy_no[i - shared_data.btl_ply_max] >= 144 && !app.takara_op_end)
                        {
                            g3d_col_set_chr(app, shared_data.btl_ply_max + 5, app.btl_chr_col[i, 0] * 0.2f, app.btl_chr_col[i, 1] * 0.2f, app.btl_chr_col[i, 2] * 0.2f, app.btl_chr_alpha_now[i], 0);
                        }
                    }
                }
                skl_target_set(app, (int)app.selUse + shared_data.btl_ply_max, item_effect_no_tbl[(int)app.have_item_list[app.itemIdx]][1]);
            }
            else
            {
                for (int i = shared_data.btl_ply_max; i < app.btl_chr_max; i++)
                {
                    // For command 1, enemies that btl_atk_chk rejects are shaded unless the
                    // actor's weapon check returns nonzero for any of ids 83, 104, 107, 125 or
                    // 167. For other commands, the item rule above is used with the skill's column
                    // 3 as the target type.
                    if ((app.btl_com_dat == 1 && btl_atk_chk(app, i) == 0 && chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 83) == 0 && chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 104) == 0 && chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 107) == 0 && chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 125) == 0 && chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 167) == 0) || (app.btl_com_dat != 1 && app.btl_chr_size[i] != 4 && app.btl_chr_size[i] != 2 && skill_data_tbl[app.skillIdxSta][3] >= 4 && skill_data_tbl[app.skillIdxSta][3] <= 6 && shared_data.btl_chr_pos[i] == 1))
                    {
                        g3d_col_set_chr(app, i, app.btl_chr_col[i, 0] * 0.2f, app.btl_chr_col[i, 1] * 0.2f, app.btl_chr_col[i, 2] * 0.2f, app.btl_chr_alpha_now[i], 0);
                        if ((app.monster_dat_tbl[i - shared_data.btl_ply_max][KEY_DIR_5] & SYS_KEY_BUTTON_ON) != 0 && app.btl_emy_no[i - shared_data.btl_ply_max] >= 144 && !app.takara_op_end)
                        {
                            g3d_col_set_chr(app, shared_data.btl_ply_max + 5, app.btl_chr_col[i, 0] * 0.2f, app.btl_chr_col[i, 1] * 0.2f, app.btl_chr_col[i, 2] * 0.2f, app.btl_chr_alpha_now[i], 0);
                        }
                    }
                }
                skl_target_set(app, (int)app.selUse + shared_data.btl_ply_max, skill_data_tbl[app.skillIdxSta][3]);
            }
            this.tag_area_draw_sub(app);
            break;
        }
        app.tag_set_flg = true;
    }
}
