/*
 * Draws the battle command ring, registers its touch areas, shows the battle message log and
 * target names, and resets all battle state for a new fight. btl_cock_draw reads the action queue,
 * the roll timer and the selection index from the shared GameLib and shared_data fields, then
 * issues sprite requests and key areas for one frame. btl_moji_disp runs the message log and a
 * countdown that keeps a target name on screen. btl_init sets btl_ply_max and the queue to 0, so
 * the ring stays hidden until the party count and queue are filled in again.
 */
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Builds one frame of the command area. It draws two sets of three icons, chosen by
    /// btl_com_roll. While btl_com_roll_time is nonzero the current set animates against the other
    /// set, and no key areas are registered until the timer reaches 0. It also draws the optional
    /// escape icon, the gauge button, two fixed buttons and the Yell label.
    /// </summary>
    private void btl_cock_draw(GameLib app)
    {
        int ptn;
        int alpha;
        int ofsX;
        int ofsY;
        int scale;
        int rollBase;
        // Only every third entry is read as a sprite pattern by the ring: the entry for icon n is
        // at n * 3, so the six icons use positions 0, 3, 6, 9, 12 and 15. The escape icon takes
        // its pattern and its x and y from the entries at KEY_DIR_6, KEY_DIR_7 and KEY_DIR_8.
        int[] iconTbl = new int[]
        {
            249,
            0,
            0,
            251,
            0,
            0,
            250,
            0,
            0,
            252,
            0,
            0,
            253,
            0,
            0,
            255,
            0,
            0,
            254,
            -this.screen_ofx,
            180
        };
        // Indexed by slot + rollBase for the six ring icons, by 6 for escape and by 7 for the
        // gauge button. The first two triples hold the same keys, so a slot position sends the
        // same key whichever set is showing.
        int[] keyTbl = new int[]
        {
            KEY_DIR_1,
            14,
            KEY_DIR_3,
            KEY_DIR_1,
            14,
            KEY_DIR_3,
            KEY_DIR_7,
            KEY_DIR_8,
            KEY_DIR_0
        };
        // When bit 2048 of cptDrw is set, nothing is drawn, not even the Yell label at the end.
        if ((app.cptDrw & 2048) != 0)
        {
            return;
        }
        // Icons appear only in phase 2, with no combo or opening movement playing, when the front
        // of the action queue is a party member whose btl_chr_flg bit 4 is clear. The && order
        // checks the index against btl_ply_max before it indexes btl_chr_flg.
        // While the skill or item list is open (the sub-menu bit of mnuFlg) the ring is neither
        // drawn nor registered, so a tap there reaches the list.
        if (app.btl_pha == 2 && (this.shared_data.mnuFlg & KEY_DIR_4) == 0 && !app.bcombo_ply_flg && !app.btl_start_mov && (int)this.shared_data.btl_act_que_tbl[0] < this.shared_data.btl_ply_max && ((int)app.btl_chr_flg[(int)this.shared_data.btl_act_que_tbl[0]] & 4) == 0)
        {
            // Each slot sits 146 pixels to the right of the one before it, starting at x = 227.
            // With 4 or fewer players every x moves 71 to the right, so slot 2 lands at 227 + 71 +
            // 292 = 590.
            for (int slot = 0; slot < 3; slot++)
            {
                // First of three passes, drawn only while rolling. It shows the current set
                // (rollBase = btl_com_roll * 3) at a reduced size of 80 - scale.
                if (app.btl_com_roll_time != 0)
                {
                    ofsX = 0;
                    if (this.player_num_get(app) <= 4)
                    {
                        ofsX = 71;
                    }
                    // With btl_com_roll_time 5, both offsets are 80, scale is 20 (drawn size 60)
                    // and alpha is 25. With time 1, the offsets are 48, scale is 4 (size 76) and
                    // alpha is 45.
                    ofsX += 80 - 8 * (5 - app.btl_com_roll_time);
                    ofsY = 80 - 8 * (5 - app.btl_com_roll_time);
                    scale = 4 * app.btl_com_roll_time;
                    rollBase = app.btl_com_roll * 3;
                    ptn = 247;
                    alpha = 5 * (10 - app.btl_com_roll_time);
                    // Icon 1 of the combined six is dimmed to half alpha in three cases. The first
                    // is when the acting member's chr_wep_chk(127) is nonzero. The second is when
                    // its chr_amr_chk(244) is nonzero. The third is when scr_flg[137] is set and
                    // scr_hensu[KEY_DIR_6] * 3 + scr_hensu[KEY_DIR_7] equals 10. All three passes
                    // repeat the same test.
                    if (slot + rollBase == 1)
                    {
                        if (chr_wep_chk(app, (int)this.shared_data.btl_act_que_tbl[0], 127) != 0 || chr_amr_chk(app, (int)this.shared_data.btl_act_que_tbl[0], 244) != 0 || ((int)app.scr_flg[137] != 0 && (int)app.scr_hensu[KEY_DIR_6] * 3 + (int)app.scr_hensu[KEY_DIR_7] == 10))
                        {
                            alpha /= 2;
                        }
                    }
                    // Icon 2 is dimmed only through the scr_flg[137] route, when that same
                    // combined value equals 7.
                    if (slot + rollBase == 2 && (int)app.scr_flg[137] != 0 && (int)app.scr_hensu[KEY_DIR_6] * 3 + (int)app.scr_hensu[KEY_DIR_7] == 7)
                    {
                        alpha /= 2;
                    }
                    // The frame (pattern 247) is requested before the icon at the same position
                    // and size, so the icon draws over it.
                    this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146, 470 + ofsY, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 80 - scale, 80 - scale, 0, -1, 0, (5 - app.btl_com_roll_time) * 10, alpha);
                    ptn = iconTbl[(slot + rollBase) * 3];
                    this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146, 470 + ofsY, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 80 - scale, 80 - scale, 0, -1, 0, (5 - app.btl_com_roll_time) * 10, alpha);
                }
                // This second pass has no roll test, so the other set (rollBase = 3 - btl_com_roll
                // * 3) is drawn on every frame. It sits KEY_DIR_28 to the right and at y 510
                // instead of 470. Its base alpha is KEY_DIR_ANA_ALL, and its size is 80 + scale.
                alpha = gameSystem.KEY_DIR_ANA_ALL;
                scale = (ofsY = (ofsX = 0));
                if (this.player_num_get(app) <= 4)
                {
                    ofsX = 71;
                }
                // During the roll, the other set moves up and left, grows by 4 per step of 5 -
                // btl_com_roll_time, and gains 10 alpha per step.
                if (app.btl_com_roll_time != 0)
                {
                    ofsX -= 8 * (5 - app.btl_com_roll_time);
                    ofsY -= 8 * (5 - app.btl_com_roll_time);
                    scale = 4 * (5 - app.btl_com_roll_time);
                    alpha += 10 * (5 - app.btl_com_roll_time);
                }
                rollBase = 3 - app.btl_com_roll * 3;
                if (slot + rollBase == 1)
                {
                    if (chr_wep_chk(app, (int)this.shared_data.btl_act_que_tbl[0], 127) != 0 || chr_amr_chk(app, (int)this.shared_data.btl_act_que_tbl[0], 244) != 0 || ((int)app.scr_flg[137] != 0 && (int)app.scr_hensu[KEY_DIR_6] * 3 + (int)app.scr_hensu[KEY_DIR_7] == 10))
                    {
                        alpha /= 2;
                    }
                }
                if (slot + rollBase == 2 && (int)app.scr_flg[137] != 0 && (int)app.scr_hensu[KEY_DIR_6] * 3 + (int)app.scr_hensu[KEY_DIR_7] == 7)
                {
                    alpha /= 2;
                }
                ptn = 247;
                this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146 + gameSystem.KEY_DIR_28, 510 + ofsY, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 80 + scale, 80 + scale, 0, -1, 0, gameSystem.KEY_DIR_ANA_ALL + scale, alpha);
                ptn = iconTbl[(slot + rollBase) * 3];
                this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146 + gameSystem.KEY_DIR_28, 510 + ofsY, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 80 + scale, 80 + scale, 0, -1, 0, gameSystem.KEY_DIR_ANA_ALL + scale, alpha);
                // The third pass draws the current set at full alpha, 100. A dimmed icon gets
                // KEY_DIR_ANA_ALL here instead of half.
                scale = (ofsY = (ofsX = 0));
                if (this.player_num_get(app) <= 4)
                {
                    ofsX = 71;
                }
                rollBase = app.btl_com_roll * 3;
                ptn = 247;
                alpha = 100;
                if (slot + rollBase == 1)
                {
                    if (chr_wep_chk(app, (int)this.shared_data.btl_act_que_tbl[0], 127) != 0 || chr_amr_chk(app, (int)this.shared_data.btl_act_que_tbl[0], 244) != 0 || ((int)app.scr_flg[137] != 0 && (int)app.scr_hensu[KEY_DIR_6] * 3 + (int)app.scr_hensu[KEY_DIR_7] == 10))
                    {
                        alpha = gameSystem.KEY_DIR_ANA_ALL;
                    }
                }
                if (slot + rollBase == 2 && (int)app.scr_flg[137] != 0 && (int)app.scr_hensu[KEY_DIR_6] * 3 + (int)app.scr_hensu[KEY_DIR_7] == 7)
                {
                    alpha = gameSystem.KEY_DIR_ANA_ALL;
                }
                // Only an icon that is not dimmed gets the highlight, and only when selBtlBk
                // matches its slot and the ring is still. A dimmed icon falls through to the plain
                // draw below.
                if (app.btl_com_roll_time == 0 && (int)app.selBtlBk == slot && alpha == 100)
                {
                    int alpha_col = 100;
                    // When sys_save[KEY_DIR_19] is set, the highlighted frame and icon take their
                    // alpha from icade_col_par_get instead of the fixed 100.
                    if ((int)this.shared_data.sys_save[KEY_DIR_19] != 0)
                    {
                        alpha_col = this.icade_col_par_get();
                    }
                    this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146, 470, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 100, 100, 0, -1, 0, 100, alpha_col);
                    ptn = iconTbl[(slot + rollBase) * 3];
                    alpha_col = 100;
                    if ((int)this.shared_data.sys_save[KEY_DIR_19] != 0)
                    {
                        alpha_col = this.icade_col_par_get();
                    }
                    this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146, 470, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 100, 100, 0, -1, 0, 100, alpha_col);
                }
                else
                {
                    // During a roll the current set moves up and left by 8 per step and grows by 4
                    // per step. Its other size-linked argument falls as 100 - scale * 10, so at
                    // time 1 the scale of 16 gives -60.
                    ofsY = 0;
                    scale = 0;
                    if (app.btl_com_roll_time != 0)
                    {
                        ofsX -= 8 * (5 - app.btl_com_roll_time);
                        ofsY -= 8 * (5 - app.btl_com_roll_time);
                        scale += 4 * (5 - app.btl_com_roll_time);
                    }
                    this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146, 470 + ofsY, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 100 + scale, 100 + scale, 0, -1, 0, 100 - scale * 10, alpha);
                    ptn = iconTbl[(slot + rollBase) * 3];
                    this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 227 + ofsX + slot * 146, 470 + ofsY, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 100 + scale, 100 + scale, 0, -1, 0, 100 - scale * 10, alpha);
                }
                // Key areas are registered only when the ring is still, so a tap during the roll
                // animation does nothing. A dimmed icon still gets its area.
                if (app.btl_com_roll_time == 0)
                {
                    // The hit box is the size of the frame pattern 247 at the resting position, y
                    // 470, whatever offsets the draw used.
                    this.sys_key_req(keyTbl[slot + rollBase], 227 + ofsX + slot * 146, 470, this.get_ptn_width(app, 247), this.get_ptn_height(app, 247), 1, 2);
                }
            }
            // The escape frame and icon are drawn at 80 percent size. They take the highlight only
            // when selBtlBk is 6.
            if (app.btl_esc_flg)
            {
                alpha = 100;
                if ((int)app.selBtlBk == 6)
                {
                    alpha = 100;
                    if ((int)this.shared_data.sys_save[KEY_DIR_19] != 0)
                    {
                        alpha = this.icade_col_par_get();
                    }
                }
                ptn = 247;
                this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], iconTbl[KEY_DIR_7], iconTbl[KEY_DIR_8], (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 80, 80, 0, -1, 0, 100, alpha);
                ptn = iconTbl[KEY_DIR_6];
                this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], iconTbl[KEY_DIR_7], iconTbl[KEY_DIR_8], (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 80, 80, 0, -1, 0, 100, alpha);
                if (app.btl_com_roll_time == 0)
                {
                    // The width and height are scaled by 80/100 so the hit box matches the 80
                    // percent sprite.
                    this.sys_key_req(keyTbl[6], iconTbl[KEY_DIR_7], iconTbl[KEY_DIR_8], this.get_ptn_width(app, 247) * 80 / 100, this.get_ptn_height(app, 247) * 80 / 100, 1, 2);
                    this.xplay_btn_act_req(KEY_DIR_17, 1);
                }
            }
            // Drawn only with more than 4 players, which is the case where the ring is not moved
            // 71 to the right. Selection index 7 highlights it.
            if (this.player_num_get(app) > 4)
            {
                alpha = 100;
                if ((int)app.selBtlBk == 7 && (int)this.shared_data.sys_save[KEY_DIR_19] != 0)
                {
                    alpha = this.icade_col_par_get();
                }
                this.tr_gauge_draw(app, 703, 496, alpha);
                // The gauge is drawn before this halving, so only the frame and icon dim when
                // scr_hensu[393] differs from scr_hensu[762]. The key area at 718, 510 is still
                // registered.
                if ((int)app.scr_hensu[393] != (int)app.scr_hensu[762])
                {
                    alpha /= 2;
                }
                ptn = 248;
                this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 703, 496, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 100, 100, 0, -1, 0, 100, alpha);
                ptn = 256;
                this.SprReqSub(this.shared_data.all_img[(int)app.all_idx[ptn]], 718, 510, (int)app.all_ptn[ptn * 4], (int)app.all_ptn[ptn * 4 + 1], (int)app.all_ptn[ptn * 4 + 2], (int)app.all_ptn[ptn * 4 + 3], 0, 0, 100, 100, 0, -1, 0, 100, alpha);
                if (app.btl_com_roll_time == 0)
                {
                    this.sys_key_req(keyTbl[7], 718, 510, this.get_ptn_width(app, 256), this.get_ptn_height(app, 256), 1, 2);
                    this.xplay_btn_act_req(KEY_DIR_21, 1);
                }
            }
            // Pattern 291 sends KEY_DIR_10. It moves with the same 71-pixel shift as the ring.
            int keyOfsX = 0;
            if (this.player_num_get(app) <= 4)
            {
                keyOfsX = 71;
            }
            this.draw_ptn(app, 291, 80 + keyOfsX, 520);
            if (app.btl_com_roll_time == 0)
            {
                this.sys_key_req(KEY_DIR_10, 80 + keyOfsX, 520, this.get_ptn_width(app, 291), this.get_ptn_height(app, 291), 1, 2);
            }
            // When sys_save[KEY_DIR_17] is set, pattern 124 is drawn at the left screen edge
            // (-screen_ofx + 6) while the menu is up, auto battle is off and the ring is still.
            // Otherwise pattern 146 is always drawn at 382, 612.
            if ((int)this.shared_data.sys_save[KEY_DIR_17] != 0)
            {
                if (app.btl_pha == 2 && app.btl_menu_flg && !app.btl_auto_flg && app.btl_com_roll_time == 0)
                {
                    this.draw_ptn_sub2(app, 124, -this.screen_ofx + 6, gameSystem.KEY_DIR_SHARP, 70, 70, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                }
            }
            else
            {
                this.draw_ptn(app, 146, 382, 612);
            }
        }
        // The Yell label is also shown in phases 6 and 7. Its test has no sub-menu bit, so it
        // stays visible while a list is open. A btl_jinkei_type of -1 means there is no label.
        if (app.btl_pha == 2 || app.btl_pha == 7 || app.btl_pha == 6)
        {
            if (!app.bcombo_ply_flg && !app.btl_start_mov && (int)this.shared_data.btl_act_que_tbl[0] < this.shared_data.btl_ply_max && ((int)app.btl_chr_flg[(int)this.shared_data.btl_act_que_tbl[0]] & 4) == 0)
            {
                if (app.btl_jinkei_type != -1)
                {
                    string text;
                    if (gameSystem.japan)
                    {
                        // The label joins columns 2 and 3 of the btl_jinkei_type row, read from
                        // the Japanese or the English table.
                        text = "エール:" + gameSystem.senjyutu_setumei_tbl[(int)app.btl_jinkei_type][2] + gameSystem.senjyutu_setumei_tbl[(int)app.btl_jinkei_type][3];
                    }
                    else
                    {
                        text = "Yell:" + gameSystem.e_senjyutu_setumei_tbl[(int)app.btl_jinkei_type][2] + gameSystem.e_senjyutu_setumei_tbl[(int)app.btl_jinkei_type][3];
                    }
                    this.set_font_type2(KEY_DIR_12);
                    // 16777215 is 0xFFFFFF. The outline colour is set to 0.
                    this.__setColor(app, 16777215);
                    this.setHutiColor(app, 0);
                    // The label is right-aligned with a 5-pixel margin from x 960, shifted by
                    // screen_ofx. For example, a 200-pixel string with screen_ofx 0 starts at x
                    // 755.
                    this.drawString_sub(app, text, 960 - this.str_getWidth(text) - 5 + this.screen_ofx, 2, 4);
                }
            }
        }
    }

    /// <summary>
    /// Skipped completely once result_start_flg is set. Otherwise it draws and updates the message
    /// log on every call, and counts down moji_time, which keeps the target name of the current
    /// command on screen.
    /// </summary>
    private void btl_moji_disp(GameLib app)
    {
        if (!app.result_start_flg)
        {
            this.set_font_type2(KEY_DIR_12);
            // The log is drawn before btl_msg_log_ctrl runs, so each frame shows the log as it
            // stood before this call's update.
            this.btl_msg_log_draw(app);
            this.btl_msg_log_ctrl(app);
            if (app.moji_time != 0)
            {
                this.setFont(0, KEY_DIR_12);
                // The name is drawn only while the SYS_KEY_BUTTON_OFF bit of btl_moji_flg is set.
                // With btl_com_dat 3, the target type comes from column 1 of the item effect row
                // of the chosen item. Otherwise it comes from column 3 of the skill row at
                // skillIdxSta.
                if ((app.btl_moji_flg & SYS_KEY_BUTTON_OFF) != 0)
                {
                    if ((int)app.btl_com_dat == 3)
                    {
                        this.skill_target_name_draw(app, (int)this.item_effect_no_tbl[(int)app.have_item_list[(int)app.itemIdx]][1]);
                    }
                    else
                    {
                        this.skill_target_name_draw(app, (int)skill_data_tbl[(int)app.skillIdxSta][3]);
                    }
                }
                // The test is <= 0 rather than == 0, so a negative timer is also brought back to
                // 0. Clearing btl_moji_flg there removes every flag bit, not just the name bit.
                app.moji_time--;
                if ((int)app.moji_time <= 0)
                {
                    app.moji_time = 0;
                    app.btl_moji_flg = 0;
                }
                // In auto battle outside a conversation, a long timer is cut to 4 after the
                // decrement. For example, 30 becomes 29 and then 4, so the name draws on 4 more
                // calls before it clears.
                if (app.btl_auto_flg && !app.kaiwa_flg && (int)app.moji_time > 4)
                {
                    app.moji_time = 4;
                }
            }
        }
    }

    /// <summary>
    /// Puts every battle table and counter back to its starting value before a fight. Many index
    /// and request slots use -1 for empty and counts use 0. Effect ids with the tag prefix and
    /// lboss_gokou_id are cleared only when btl_retry_flg is 0, so a retry keeps them.
    /// </summary>
    private void btl_init(GameLib app)
    {
        int idx;
        int sub;
        this.btl_status_draw_stop = 0;
        this.battle_auto_trg = 0;
        idx = 0;
        // Runs once for each of the KEY_DIR_0 character slots, covering both the party and
        // enemies. The pattern, pattern change, move request mode and move data fields get -1 as
        // their empty value. The stats, HP, SP and positions get 0.
        while (idx < KEY_DIR_0)
        {
            app.btl_chr_ptn[idx] = -1;
            app.btl_chr_hp_max[idx] = 0;
            app.btl_chr_hp[idx] = 0;
            app.btl_chr_hp_write[idx] = 0;
            app.btl_chr_sp[idx] = 0;
            app.btl_chr_sp_write[idx] = 0;
            app.btl_chr_sp_max[idx] = 0;
            app.btl_chr_str[idx] = 0;
            app.btl_chr_str2[idx] = 0;
            app.btl_chr_atk2[idx] = 0;
            app.btl_chr_def[idx] = 0;
            app.btl_chr_def2[idx] = 0;
            app.btl_chr_agl[idx] = 0;
            app.btl_chr_agl2[idx] = 0;
            app.btl_chr_mnd[idx] = 0;
            app.btl_chr_mnd2[idx] = 0;
            app.btl_chr_mdef[idx] = 0;
            app.btl_chr_mdef2[idx] = 0;
            app.btl_chr_str_keep[idx] = 0;
            app.btl_chr_def_keep[idx] = 0;
            app.btl_chr_mnd_keep[idx] = 0;
            app.btl_chr_mdef_keep[idx] = 0;
            app.btl_chr_agl_keep[idx] = 0;
            app.btl_chr_stat[idx] = 0;
            app.btl_chr_size[idx] = 0;
            this.shared_data.btl_chr_area[idx] = 0;
            this.shared_data.btl_chr_pos[idx] = 0;
            this.shared_data.btl_chr_move_x[idx] = 0;
            this.shared_data.btl_chr_move_y[idx] = 0;
            app.btl_chr_keep_move_x[idx] = 0;
            app.btl_chr_keep_move_y[idx] = 0;
            app.btl_chr_move_req_pos[idx][0] = 0;
            app.btl_chr_move_req_pos[idx][1] = 0;
            app.btl_chr_move_req_mode[idx][0] = -1;
            app.btl_chr_move_req_mode[idx][1] = 0;
            app.btl_chr_move_req_mode[idx][2] = 0;
            app.btl_chr_move_req_mode[idx][3] = 0;
            app.btl_chr_req_mov_dat[idx][0] = -1;
            app.btl_chr_req_mov_dat[idx][1] = 0;
            app.btl_chr_req_mov_dat[idx][2] = 0;
            app.btl_chr_ptn_chg[idx] = -1;
            app.btl_act_que_time_cnt[idx] = 0;
            this.shared_data.btl_act_que_tbl[idx] = 0;
            app.btl_chr_turn[idx] = 0;
            app.btl_ref_draw_time[idx] = 0;
            app.btl_chr_vector[idx] = 0;
            app.over_kill_num[idx] = 0;
            app.renkei_atk_chr_idx[idx] = 0;
            app.btl_chr_lv[idx] = 0;
            app.btl_chr_ptn_chg_req[idx] = -1;
            // btl_chr_clear runs partway through the slot reset, after the move and queue fields
            // and before btl_chr_flg2 and btl_chr_flg3 are zeroed.
            this.btl_chr_clear(app, idx);
            app.btl_chr_flg2[idx] = 0;
            app.btl_chr_flg3[idx] = 0;
            app.nor_atk_hit_flg[idx] = false;
            app.nor_atk_cri_flg[idx] = false;
            app.renkei_atk_hit_flg[idx] = false;
            app.renkei_atk_clr_flg[idx] = false;
            app.btl_chr_drain_damage[idx] = 0;
            app.btl_chr_stat_chg_flg[idx] = 0;
            app.btl_chr_rijene_per[idx] = 0;
            app.btl_chr_mrijene_per[idx] = 0;
            // All three colour entries are set to 1f, so each character starts with no tint.
            app.btl_chr_col[idx, 0] = 1f;
            app.btl_chr_col[idx, 1] = 1f;
            app.btl_chr_col[idx, 2] = 1f;
            idx++;
        }
        idx = 0;
        while (idx < 8)
        {
            app.btl_efe_obj_id[idx] = null;
            idx++;
        }
        idx = 0;
        // Runs once for each of the four party positions: level-up counters, cover targets, jskill
        // rates and draw offsets.
        while (idx < 4)
        {
            app.lvup_cnt[0][idx] = 0;
            app.lvup_cnt[1][idx] = 0;
            app.lvup_cnt[2][idx] = 0;
            app.lvup_ani[0][idx] = 0;
            app.lvup_ani[1][idx] = 0;
            app.lvup_ani[2][idx] = 0;
            // The party order is copied from scr_hensu[269] through [272] as a sbyte, so a value
            // outside -128 to 127 wraps.
            app.keep_chr_narabi[idx] = (sbyte)app.scr_hensu[269 + idx];
            app.kabau_target_idx[idx] = 0;
            app.kabau_dam_draw_wait[idx] = 0;
            this.shared_data.non_draw_count[idx][0] = 0;
            this.shared_data.non_draw_count[idx][1] = 0;
            app.kasan_sp_num[idx] = 0;
            app.guilty_amr_cnt[idx] = 0;
            for (sub = 0; sub < KEY_DIR_3; sub++)
            {
                app.btl_chr_jskill_per[idx][sub] = 0;
            }
            app.btl_chr_ofs_y[idx] = 0;
            app.btl_chr_ofs_x[idx] = 0;
            app.btl_chr_ptn_cancel_cnt[idx] = 0;
            app.brain_action_time[idx] = 0;
            app.auto_brain_hosei_chk[idx] = 0;
            idx++;
        }
        idx = 0;
        // Runs once for each of the six enemy positions. Each of the five skill entries starts at
        // -120, and the area and tokkou indices start at -1.
        while (idx < 6)
        {
            app.btl_emy_skill[idx][0] = -120;
            app.btl_emy_skill[idx][1] = -120;
            app.btl_emy_skill[idx][2] = -120;
            app.btl_emy_skill[idx][3] = -120;
            app.btl_emy_skill[idx][4] = -120;
            app.btl_mst_skl_tbl_no[idx] = 0;
            app.btl_chr_death_turn[idx] = 0;
            app.skill_fore_use_flg[idx] = 0;
            app.btl_emy_atk_tag[idx] = 0;
            app.dam_bar_write_flg[idx] = false;
            app.steal_end_chk[idx][0] = false;
            app.steal_end_chk[idx][1] = false;
            app.btl_mon_name[idx] = string.Empty;
            app.btl_emy_pos_ofs[idx][0] = 0;
            app.btl_emy_pos_ofs[idx][1] = 0;
            app.stat_icon_draw_time[idx] = 0;
            app.area_emy_idx_tbl[idx] = -1;
            app.tokkou_exec_idx[idx] = -1;
            app.btl_efe_obj_id_emy[idx] = null;
            idx++;
        }
        if (app.btl_retry_flg == 0)
        {
            app.lboss_gokou_id = null;
            idx = 0;
            while (idx < 10)
            {
                app.btl_efe_obj_id_tag[idx] = null;
                idx++;
            }
        }
        idx = 0;
        // The monster event counters and checks are a grid with 6 in the outer index and KEY_DIR_8
        // in the inner one. Each cell starts at 0 or false.
        while (idx < KEY_DIR_8)
        {
            sub = 0;
            while (sub < 6)
            {
                app.btl_mon_ev_cnt[sub][idx] = 0;
                app.btl_mon_ev_chk[sub][idx] = false;
                sub++;
            }
            idx++;
        }
        this.get_skill_tbl_clear(app);
        this.request_data_reset();
        sub = 0;
        while (sub < KEY_DIR_6)
        {
            idx = 0;
            while (idx < 6)
            {
                app.monster_dat_tbl[idx][sub] = 0;
                idx++;
            }
            sub++;
        }
        // Each of the 180 damage requests gets -1 in columns 0, 3 and 6 and 0 in the rest. Its six
        // damage-number entries get -1, -1 and 0.
        idx = 0;
        while (idx < 180)
        {
            app.req_dam_tbl[idx][0] = -1;
            app.req_dam_tbl_num[idx] = 0;
            app.req_dam_tbl[idx][1] = 0;
            app.req_dam_tbl[idx][2] = 0;
            app.req_dam_tbl[idx][3] = -1;
            app.req_dam_tbl[idx][6] = -1;
            app.req_dam_tbl[idx][4] = 0;
            app.req_dam_tbl[idx][5] = 0;
            app.req_dam_tbl[idx][7] = 0;
            app.btl_tag_set_tbl[idx] = -1;
            sub = 0;
            while (sub < 6)
            {
                app.btl_dam_moji[idx][sub][0] = -1;
                app.btl_dam_moji[idx][sub][1] = -1;
                app.btl_dam_moji[idx][sub][2] = 0;
                sub++;
            }
            idx++;
        }
        app.ran_move_tag_tbl_idx = -1;
        app.ran_move_mode = 0;
        idx = 0;
        while (idx < 7)
        {
            app.ran_move_tag_pos[idx][0] = -1;
            app.ran_move_tag_pos[idx][1] = -1;
            app.ran_move_wait[idx] = 0;
            idx++;
        }
        idx = 0;
        // Each of the KEY_DIR_15 animation slots gets a new ObjAniReq with obj_idx -1 and an empty
        // name. The matching end-request entries get -1 in their first column.
        while (idx < KEY_DIR_15)
        {
            app.btl_obj_ani_req[idx] = null;
            app.btl_obj_ani_req[idx] = new ObjAniReq();
            app.btl_obj_ani_req[idx].obj_idx = -1;
            app.btl_obj_ani_req[idx].mode = 0;
            app.btl_obj_ani_req[idx].wait = 0;
            app.btl_obj_ani_req[idx].fade_time = 0f;
            app.btl_obj_ani_req[idx].ani_name = string.Empty;
            app.obj_ani_end_req_dat[idx, 0] = -1;
            app.obj_ani_end_req_dat[idx, 1] = 0;
            app.obj_ani_end_req_name[idx] = string.Empty;
            app.chr_ani_end_req[idx, 0] = -1;
            app.chr_ani_end_req[idx, 1] = 0;
            app.chr_ani_end_req[idx, 2] = 0;
            idx++;
        }
        idx = 0;
        while (idx < KEY_DIR_4)
        {
            sub = 0;
            while (sub < 5)
            {
                app.btl_chr_alpha_req[idx, sub] = -1;
                sub++;
            }
            idx++;
        }
        idx = 0;
        while (idx < KEY_DIR_4)
        {
            sub = 0;
            while (sub < 6)
            {
                app.btl_chr_scale_req[idx, sub] = -1;
                sub++;
            }
            idx++;
        }
        // After the tables, the movement, message log, damage sound, sound request and effect
        // subsystems are each reset through their own call.
        this.mov_rol_req_reset(app);
        this.btl_msg_log_clear(app);
        this.dam_sound_reset(app);
        this.snd_req_sound_reset();
        this.efe_all_reset(0, 0);
        app.req_sound[0] = -1;
        app.req_sound[1] = 0;
        // With btl_ply_max at 0 and every queue entry at 0, btl_cock_draw's check that the queue
        // front is less than btl_ply_max fails. The ring and the Yell label stay off until a party
        // count is set.
        this.shared_data.btl_ply_max = 0;
        app.btl_emy_max = 0;
        app.btl_chr_max = 0;
        app.btl_mst_max = 0;
        app.btl_chr_death = 0;
        app.btl_ply_death = 0;
        app.btlemyTime = 0;
        app.btlaniTime = 0;
        app.btldeathTime = 0;
        app.btl_moji_flg = 0;
        // btl_act_stn_time and atk_dam_late start at 1, not 0.
        app.btl_act_stn_time = 1;
        app.btl_damage_point = 0;
        app.forward_cnt = 0;
        app.back_cnt = 0;
        app.other_flg = 0;
        app.Attack_Target = 0;
        app.get_item_cnt = 0;
        app.efe_draw_flg = 0;
        app.battle_efe_idx = -1;
        app.moji_time = 0;
        app.dam_ani_time = 0;
        app.loop_exp_point = 0;
        app.rare_percentage_up = 0;
        this.shared_data.alpha_mode = 0;
        app.btl_renkei_target = 0;
        app.btl_move_wait = 0;
        app.dam_draw_position = 0;
        app.reflect_cnt = 0;
        app.reflect_cnt_keep = 0;
        app.btl_get_exp = 0;
        app.btl_get_gold = 0;
        app.btl_get_skill_point = 0;
        app.btl_get_skill_point_bonus = 0;
        // The exp and gold bonuses are zeroed together in one chained assignment.
        app.btl_get_exp_bonus = (app.btl_get_gold_bonus = 0);
        app.keep_get_sp = 0;
        app.skl_combo_num = 0;
        app.skl_combo_draw_num = 0;
        app.skl_combo_draw_num_sub = 0;
        app.double_atk_death_time = -1;
        app.atk_dam_late = 1;
        app.result_wait = 0;
        app.get_item_wait = 0;
        app.kakuri_chr_idx = 0;
        app.btl_warp_flg = 0;
        app.btl_all_trun = 0;
        app.use_zoku_max = 0;
        this.shared_data.btl_scr_ofs_x = 0;
        this.shared_data.btl_scr_ofs_spd = 0;
        this.shared_data.btl_scr_ofs_x_sub = 0;
        app.btl_scr_mode = 0;
        app.get_mon_img_idx[0] = -1;
        app.get_mon_img_idx[1] = -1;
        app.keep_bgm_wait = 0;
        app.get_bskill_num = -1;
        app.snd_set_idx_max = 0;
        app.tag_set_idx_max = (app.dam_req_idx_max = 0);
        app.draw_req_alpha = 100;
        app.skl_combo_draw_num_max = 0;
        app.result_phase = 0;
        app.takara_op_ani_wait = 0;
        app.takara_op_end = false;
        app.btl_menu_flg = false;
        // Clearing btl_esc_flg and btl_menu_flg hides the escape icon and the left-edge button in
        // btl_cock_draw until they are set again.
        app.btl_esc_flg = false;
        app.btl_all_esc_flg = false;
        app.btl_end_flg = false;
        app.back_draw = false;
        app.ncall_flg = false;
        this.shared_data.back_shake = 0;
        app.attack_hit_flg = false;
        app.draw_dam_num_chk = false;
        // battle_flg is set to true here. Most of the other flags in this run are cleared.
        app.battle_flg = true;
        app.btl_auto_flg = false;
        app.battle_end_flg = false;
        this.shared_data.now_effect_draw_flg = 0;
        app.chr_move_flg = false;
        app.flash_req_flg = false;
        app.btl_ranaway_flg = false;
        app.btl_auto_flg_chg_chk_flg = false;
        app.kaiwa_flg = false;
        app.rengeki_flg = false;
        app.skill_end_keep_flg = false;
        app.sensei_flg = (app.fuiuchi_flg = false);
        app.action_two_flg = false;
        app.kakuri_chk_flg = false;
        app.act_chr_flg = false;
        app.btl_result_flg = false;
        app.res_bonus_end_flg = false;
        app.btl_skl_msg_flg = false;
        app.bcombo_ply_flg = false;
        app.hoshoku_flg = false;
        app.repeat_flg = false;
        app.repeat_end_flg = false;
        app.zenmetu_flg = false;
        app.skill_eisyou_flg = false;
        // All eight time-stop entries get -1 in both columns, and the count of used entries starts
        // at 0.
        app.time_stop_flg = 0;
        app.time_stop_idx_max = 0;
        sub = 0;
        while (sub < 8)
        {
            app.time_stop_data[sub][0] = -1;
            app.time_stop_data[sub][1] = -1;
            sub++;
        }
        app.tag_cur_pos_max = 0;
        app.dam_ref_cnt = 0;
        app.btl_item_show_flg = 0;
        app.turn_command_ret_flg = 0;
        app.auto_lock_flg = false;
        app.turn_end_flg = 0;
        app.skill_dam_up_flg = false;
        app.atk_critical_flg = false;
        app.btl_turn_cnt = 0;
        app.senjyutu_efe_draw_flg = 0;
        app.senjyutu_cancel_flg = 0;
        app.repeat_cancel_flg = false;
        app.command_ini_wait_time = 0;
        app.btl_act_chr_idx = -1;
        app.btl_damage_sp_point = 0;
        app.turn_command_idx = 0;
        app.turn_stat_chk_cnt = 0;
        app.ncall_idx = 0;
        app.bikubiku_flg = 0;
        app.tokkou_flg = false;
        app.tokkou_call_idx = 0;
        app.btl_counter_use_idx = -1;
        app.btl_emy_sum_damage = 0;
        app.btl_skill_idx_bak = -1;
        app.btl_exp_up_flg = false;
        app.btl_gold_up_flg = false;
        app.btl_sp_up_flg = false;
        // The reward rates start at their base of 1; skills raise them for this battle.
        app.get_exp_late = app.get_gold_late = app.get_exp_late2 = app.get_gold_late2 = 1;
        app.btl_emy_efe_idx = -1;
        app.emy_draw_add_cnt = 0;
        app.linesrotor_flg = false;
        app.yell_chr_del_flg = true;
        app.ambient_light_chg_tim = 0;
        app.skl_effect_on = false;
        app.boss_cam_flg = false;
        // Both ring roll values start at 1f through a chained assignment.
        app.boss_ring_roll_num = (app.boss_ring_roll_num2 = 1f);
        app.bcombo_num_idx = 0;
        app.btl_shouhi_agp_num = 0x1869F; // 99 999
        GSYS.emy_tex_png_flg = false;
    }
}
