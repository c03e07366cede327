public partial class gameSystem{
        /// <summary>
        /// Runs once per frame for the slot screen and has two modes, chosen by bit 0x80000 of
        /// shared_data.mnuFlg. While the bit is clear, selEqu moves over the four slot rows (0 to
        /// 3) plus the shortcut entry 4. While it is set, a dialog is open: selAsk 1 picks the
        /// target through selOdr, and selAsk 2 shows the result. touchSel carries this frame's tap
        /// result: 0 means none, 1 confirm, 2 previous character and 3 next character.
        /// </summary>
        private void menu_soubi_ctrl(GameLib app) {
            int touchSel;
            int keyIdx;
            int member;

            // genCnt rises by 20 a frame and stops once it reaches 100; from 0 that takes five
            // frames. A character switch further down resets it to 0, so it climbs again.
            if (app.genCnt < 100) {
                app.genCnt += 20;
            }
            if ((this.shared_data.mnuFlg & 0x80000) == 0) {
                touchSel = 0;
                // Taps are read only when none of the joyCnt bits in mask 1225 are set, so held
                // input in that mask wins over touch in the same frame.
                if ((app.joyCnt & 1225L) == 0L) {
                    if ((this.shared_data.joyTrg & 126976L) != 0L) {
                        keyIdx = this.get_sc_key_idx(this.shared_data.joyTrg & 126976L);
                        // Tapping the row that is already selected counts as a confirm. Tapping
                        // another row moves the cursor through sel_ctrl_init with five entries.
                        // Index 4 confirms straight away, while rows 0 to 3 only play sound 15 and
                        // wait for a second tap.
                        if (app.selEqu == keyIdx) {
                            touchSel = 1;
                        }
                        else {
                            app.selEqu = keyIdx;
                            this.sel_ctrl_init(app, 0, app.selEqu, 5);
                            if (app.selEqu == 4) {
                                touchSel = 1;
                            }
                            else {
                                this.snd_req_sub(app, 15, 1);
                            }
                        }
                    }
                    else if ((this.shared_data.joyTrg & _KEY_DIR_SC_UP) != 0L) {
                        touchSel = 2;
                    }
                    else if ((this.shared_data.joyTrg & _KEY_DIR_SC_DN) != 0L) {
                        touchSel = 3;
                    }
                }
                // On confirm, rows 0 to 3 push the item list through menu_soubi_sub_init. Entry 4
                // opens the dialog at step 1 with selOdr preset to 1, so the second choice starts
                // highlighted.
                if ((this.shared_data.joyTrg & _KEY_DIR_SELECT) != 0L || touchSel == 1) {
                    this.snd_req_sub(app, 16, 1);
                    if (app.selEqu < 4) {
                        this.menu_soubi_sub_init(app);
                    }
                    else {
                        app.selAsk = 1;
                        app.selOdr = 1;
                        this.shared_data.mnuFlg |= 0x80000;
                    }
                }
                else if ((app.joyCnt & 192L) != 0L || touchSel >= 2) {
                    if (app.player_max > 1) {
                        this.snd_req_sub(app, 15, 1);
                        if ((app.joyCnt & 128L) != 0L || touchSel == 2) {
                            app.show_chr--;
                            if (app.show_chr < 0) {
                                app.show_chr = (sbyte)(app.player_max - 1);
                            }
                        }
                        else {
                            app.show_chr++;
                            if (app.show_chr >= app.player_max) {
                                app.show_chr = 0;
                            }
                        }
                        // scr_hensu[269 + position] turns a party position into the character
                        // index. That index is the chr used by every table lookup in this file.
                        this.menu_stat_img_set(app, app.scr_hensu[269 + app.show_chr]);
                        app.genCnt = 0;
                    }
                }
                else {
                    // When no confirm or switch happened, sel_ctrl handles ordinary cursor
                    // movement and returns the new selEqu.
                    app.selEqu = this.sel_ctrl(app);
                }
            }
            else {
                // Dialog mode. touchSel is reused here, and any nonzero value means confirm.
                touchSel = 0;
                if ((app.joyCnt & 1225L) == 0L) {
                    if (app.selAsk == 1) {
                        if ((this.shared_data.joyTrg & 1572864L) != 0L) {
                            // The offset of 7 lines up with the KEY_DIR_7 + idx touch areas that
                            // menu_soubi_draw registers for the two choices, so keyIdx lands on
                            // selOdr 0 or 1.
                            keyIdx = this.get_sc_key_idx(this.shared_data.joyTrg & 1572864L) - 7;
                            if (app.selOdr == keyIdx) {
                                touchSel = 1;
                            }
                            else {
                                app.selOdr = keyIdx;
                                // When touch_mode is nonzero, one tap on the other choice both
                                // selects it and confirms. Otherwise the first tap only moves the
                                // highlight, with sound 15.
                                if (touch_mode == 0) {
                                    this.snd_req_sub(app, 15, 1);
                                }
                                else {
                                    touchSel = 1;
                                }
                            }
                        }
                    }
                    else if ((this.shared_data.joyTrg & _KEY_DIR_9) != 0L) {
                        touchSel = 1;
                    }
                }
                // The outer test accepts any bit of mask 1280 or a tap. The inner tests then
                // separate confirm from _KEY_DIR_SOFT1.
                if ((this.shared_data.joyTrg & 1280L) != 0L || touchSel != 0) {
                    if ((this.shared_data.joyTrg & _KEY_DIR_SELECT) != 0L || touchSel != 0) {
                        this.snd_req_sub(app, 16, 1);
                        if (app.selAsk == 1) {
                            // selOdr 1 runs saikyou_soubi_set for every index below
                            // player_num_get(app). selOdr 0 runs it only for the character on
                            // show. Either way the dialog then moves to step 2, whose draw reports
                            // the outcome.
                            if (app.selOdr != 0) {
                                for (member = 0; member < this.player_num_get(app); member++) {
                                    this.saikyou_soubi_set(app, app.scr_hensu[269 + member], 1);
                                }
                            }
                            else {
                                this.saikyou_soubi_set(app, app.scr_hensu[269 + app.show_chr], 1);
                            }
                            app.selAsk = 2;
                        }
                        else if (app.selAsk == 2) {
                            // Confirming step 2 closes the dialog and clears its selection. It
                            // also resets the item cursor, page and item_use_mode, and sets
                            // sftKeyChg2 to 21.
                            this.shared_data.mnuFlg &= ~0x80000;
                            app.selAsk = 0;
                            app.selOdr = 0;
                            app.sftKeyChg2 = 21;
                            app.itemIdx = 0;
                            app.itemIdxSta = 0;
                            app.item_use_mode = 0;
                        }
                    }
                    else if ((this.shared_data.joyTrg & _KEY_DIR_SOFT1) != 0L) {
                        this.snd_req_sub(app, 15, 1);
                        this.shared_data.mnuFlg &= ~0x80000;
                    }
                    // Bit 2 of cptDrw is set after any handled confirm or cancel in dialog mode.
                    app.cptDrw |= 2;
                }
                else if ((app.joyCnt & 9L) != 0L && app.selAsk == 1) {
                    this.snd_req_sub(app, 15, 1);
                    app.selOdr = app.selOdr + 1 & 1;
                }
            }
            return;
        }

        /// <summary>
        /// Draws the slot screen each frame. The layers go in this order: portrait or loading text,
        /// then the stats panel and the description strip, then the four slot rows. The shortcut
        /// button and the character arrows come next, and the dialog is drawn last so it sits on
        /// top.
        /// </summary>
        private void menu_soubi_draw(GameLib app) {
            int chr;
            int bupIdx;
            int item;
            int value;
            int idx;
            int posY;
            int frameType;
            int curType;
            int fontType;
            int width;
            int height;
            string text;
            // Has seven entries, indexed by bupIdx. bupIdx is chr, or 6 when chr is 3 and
            // party_col_chg_chk(app, 0) holds, so it must stay in 0..6.
            int[] bupPtnTbl = new int[]{560, 590, 662, 692, 722, 752, 810};
            // Each of the four rows lists three base offsets. A stat is the sum of scr_hensu[base
            // + chr] over the three bases, clamped to 9999. Row idx is drawn in column idx / 2 and
            // line idx % 2.
            int[][] statIdxTbl = new int[][]{new int[]{474, 562, 928}, new int[]{490, 570, 936}, new int[]{498, 586, 952}, new int[]{506, 578, 944}};
            int[] slotPtnTbl = new int[]{200, 109, 202, 203};
            string[] slotNamTbl = new string[]{"武\u3000器", "防\u3000具", "装\u3000飾", "その他"};
            string[] eSlotNamTbl = new string[]{"Weapon", "Armor", "Accessory", "Other"};

            chr = app.scr_hensu[269 + app.show_chr];
            bupIdx = chr;
            if (chr == 3 && this.party_col_chg_chk(app, 0)) {
                bupIdx = 6;
            }
            // While menu_stat_img_set_flg is nonzero, the loading text replaces the portrait. The
            // portrait's top is 640 minus its pattern height, which puts its bottom edge at y 640.
            if (menu_stat_img_set_flg == 0) {
                this.menu_bup_draw(app, 0, 640 - this.get_ptn_height(app, bupPtnTbl[bupIdx]), bupIdx, 100);
            }
            else {
                this.__setColor(app, 0xffffff);
                this.setHutiColor(app, 0);
                this.drawString_sub(app, "Now Loading...", 188, 300, 5);
            }
            this.fillRectRGB(0, 414, 314, 140, 0x7f000000, 0, 1);
            frameType = 32;
            // Pattern 188 frames the stat cells: a 2x2 grid at x 0 and 160 and y 447 and 487, then
            // two more at y 547 for the totals below.
            for (idx = 0; idx < 4; idx++) {
                this.draw_ptn_sub(app, 188, idx % 2 * 160, 447 + idx / 2 * 40, frameType, 100, 0);
            }
            for (idx = 0; idx < 2; idx++) {
                this.draw_ptn_sub(app, 188, idx * 160, 547, frameType, 100, 0);
            }
            for (idx = 0; idx < 4; idx++) {
                // Row idx 1 goes to x 8 + 0 = 8 and y 424 + 40 = 464. Row idx 2 goes to x 168 and
                // y 424. Each figure is drawn 126 px to the right of its label.
                this.draw_ptn(app, 139 + idx, 8 + idx / 2 * 160, 424 + idx % 2 * 40);
                value = app.scr_hensu[statIdxTbl[idx][0] + chr] +
                        app.scr_hensu[statIdxTbl[idx][1] + chr] +
                        app.scr_hensu[statIdxTbl[idx][2] + chr];
                if (value > 9999) {
                    value = 9999;
                }
                this.draw_kazu(app, value, 1, 134 + idx / 2 * 160, 426 + idx % 2 * 40);
            }
            this.draw_ptn(app, 144, 8, 524);
            // The first row's sum is recomputed here, and the wep_str_tbl value of the item id in
            // scr_hensu[514 + chr] is added when that id is 70 or more. For example, id 75 adds
            // wep_str_tbl[5]. This total is not clamped.
            value = app.scr_hensu[474 + chr] + app.scr_hensu[562 + chr] + app.scr_hensu[928 + chr];
            if (app.scr_hensu[514 + chr] >= 70) {
                value += this.wep_str_tbl[app.scr_hensu[514 + chr] - 70];
            }
            this.draw_kazu(app, value, 1, 134, 526);
            this.draw_ptn(app, 145, 168, 524);
            // Same scheme for the second total: the item id in scr_hensu[522 + chr] must be 190 or
            // more, and id 195 adds amr_def_tbl[5].
            value = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] + app.scr_hensu[936 + chr];
            if (app.scr_hensu[522 + chr] >= 190) {
                value += this.amr_def_tbl[app.scr_hensu[522 + chr] - 190];
            }
            this.draw_kazu(app, value, 1, 294, 526);
            this.fillRectRGB(-this.screen_ofx, 560, this.screen_width, 80, 0x7f000000, 0, 1);
            // For rows 0 to 3, the equipped id comes from scr_hensu[soubi_idx_tbl[selEqu] + chr].
            // Ids of 70 or more count as equipped; anything lower shows the empty message.
            if (app.selEqu < 4) {
                item = app.scr_hensu[this.soubi_idx_tbl[app.selEqu] + chr];
                if (item >= 70) {
                    this.__setColor(app, 0xfffe00);
                    if (japan) {
                        this.drawStringCenter(item_nam_tbl[item], 480, 560);
                    }
                    else {
                        this.drawStringCenter(e_item_nam_tbl[item], 480, 560);
                    }
                    this.__setColor(app, 0xffffff);
                    // The description table holds two lines per item, at item * 2 and item * 2 +
                    // 1. Ids of 334 or more show only their name.
                    if (item < 334) {
                        if (japan) {
                            _code_drawString2(app, item_setumei_tbl[item * 2], 480, 586, 0, 1);
                            _code_drawString2(app, item_setumei_tbl[item * 2 + 1], 480, 610, 0, 1);
                        }
                        else {
                            _code_drawString2(app, e_item_setumei_tbl[item * 2], 480, 586, 0, 1);
                            _code_drawString2(app, e_item_setumei_tbl[item * 2 + 1], 480, 610, 0, 1);
                        }
                        this.__setColor(app, 0xffffff);
                        // Row 0 shows ATK from wep_str_tbl[item - 70] and row 1 shows DEF from
                        // amr_def_tbl[item - 190]. The {0,3} format right-aligns the value in
                        // three characters, so 7 prints as "ATK  7".
                        if (app.selEqu == 0) {
                            text = string.Format("ATK{0,3}", this.wep_str_tbl[item - 70]);
                            this._drawString(text, 865 + this.disp_size_ofs, 560);
                        }
                        else if (app.selEqu == 1) {
                            text = string.Format("DEF{0,3}", this.amr_def_tbl[item - 190]);
                            this._drawString(text, 865 + this.disp_size_ofs, 560);
                        }
                    }
                }
                else {
                    this.__setColor(app, 0xffffff);
                    if (japan) {
                        this.drawStringCenter("何も装備されていません。", 480, 586);
                    }
                    else {
                        this.drawStringCenter("Nothing equipped.", 480, 586);
                    }
                }
            }
            else {
                this.__setColor(app, 0xffffff);
                if (japan) {
                    this.drawStringCenter("装備を最強にします。", 480, 586);
                }
                else {
                    this.drawStringCenter("Equips strongest equipment.", 480, 586);
                }
            }
            this.__setColor(app, 0xffffff);
            // The slot rows sit 120 px apart, at y 95, 215, 335 and 455, and the selected one gets
            // cursor type 0x2040. Touch areas KEY_DIR_0 + idx are registered only while the dialog
            // is closed, so taps cannot reach the rows under it.
            for (idx = 0; idx < 4; idx++) {
                posY = 95 + idx * 120;
                curType = 32;
                this.__setColor(app, 0xffffff);
                this.setHutiColor(app, 0);
                if (idx == app.selEqu) {
                    curType = 0x2040;
                }
                this.draw_win_cur_area(app, 316, posY, 530, 100, curType, (this.shared_data.mnuFlg & 0x80000) == 0 ? KEY_DIR_0 + idx : 0);
                this.draw_ptn(app, slotPtnTbl[idx], 316, posY);
                if (japan) {
                    this.drawString_sub(app, slotNamTbl[idx], 358, posY + 36, 4);
                }
                else {
                    this.drawString_sub(app, eSlotNamTbl[idx], 358, posY + 36, 4);
                }
                item = app.scr_hensu[this.soubi_idx_tbl[idx] + chr];
                if (item >= 70) {
                    // Icons below 196 come from all_img[0x22]. Higher ones come from all_img[8]
                    // after 196 is subtracted. Both sheets hold 14 icons per row at a 73 px pitch
                    // with 72x72 cells, so icon 30 reads from (146, 146) and icon 200 reads from
                    // (292, 0).
                    value = this.item_icon_tbl[item];
                    if (value < 196) {
                        this.SprReqSub(this.shared_data.all_img[0x22], 466, posY + 14,
                                       value % 14 * 73, value / 14 * 73, 72, 72, 0, 0, 100, 100, 0, -1, 0,
                                       100, 100);
                    }
                    else {
                        value -= 196;
                        this.SprReqSub(this.shared_data.all_img[8], 466, posY + 14,
                                       value % 14 * 73, value / 14 * 73, 72, 72, 0, 0, 100, 100, 0, -1, 0,
                                       100, 100);
                    }
                    if (japan) {
                        this.drawString_sub(app, item_nam_tbl[item], 556, posY + 36, 4);
                    }
                    else {
                        this.drawString_sub(app, e_item_nam_tbl[item], 556, posY + 36, 4);
                    }
                }
                else if (japan) {
                    this.drawString_sub(app, "未装備", 556, posY + 36, 4);
                }
                else {
                    this.drawString_sub(app, "Empty", 556, posY + 36, 4);
                }
            }
            // The shortcut button is drawn only while the dialog is closed. Its last draw value is
            // 100, or comes from icade_col_par_get while entry 4 is selected. Its touch area
            // KEY_DIR_4 uses 80 percent of the system image size, so a 100-px-wide image gives an
            // 80-px area.
            if ((this.shared_data.mnuFlg & 0x80000) == 0) {
                value = 100;
                if (app.selEqu == 4) {
                    value = this.icade_col_par_get();
                }
                this.SprReqSub(this.shared_data.sys_tex_font[0], 136 - this.screen_ofx, 7, -1, -1, -1, -1, 0, 0,
                               66, 66, 0, -1, 0, 100, value);
                width = this.get_sys_image_size(0, 0) * 80 / 100;
                height = this.get_sys_image_size(0, 1) * 80 / 100;
                this.sys_key_req(KEY_DIR_4, 136 - this.screen_ofx, 7, width, height, 1, 2);
                this.__setColor(app, 0xffffff);
                this.setHutiColor(app, 0);
                if (japan) {
                    this.drawString_sub(app, "最強", 136 - this.screen_ofx + 40, 61, 5);
                }
                else {
                    this.drawString_sub(app, "Strongest", 136 - this.screen_ofx + 40, 61, 5);
                }
            }
            // The switch arrows appear under the same player_max > 1 test that menu_soubi_ctrl
            // uses. KEY_DIR_SC_UP on the left arrow steps back and KEY_DIR_SC_DN on the right
            // steps forward.
            if (app.player_max > 1) {
                width = this.get_ptn_width(app, 189);
                height = this.get_ptn_height(app, 189);
                this.draw_ptn(app, 189, -this.disp_size_ofs, 213);
                this.sys_key_req(KEY_DIR_SC_UP, -this.disp_size_ofs, 213, width, height, 1, 2);
                this.draw_ptn(app, 190, 874 + this.disp_size_ofs, 213);
                this.sys_key_req(KEY_DIR_SC_DN, 874 + this.disp_size_ofs, 213, width, height, 1, 2);
            }
            if ((this.shared_data.mnuFlg & 0x80000) != 0) {
                this.window_draw3(app, 80, 160, 800, 320, 8);
                this.__setColor(app, 0xffffff);
                // At step 1 the two choices sit at y 220 and 340. Choice 0 shows the name of the
                // character on show and choice 1 the party label. Highlighting also requires
                // sys_save[0x1f] to be nonzero.
                if (app.selAsk == 1) {
                    if (japan) {
                        this.drawStringCenter("誰の装備を最強にしますか?", 480, 180);
                    }
                    else {
                        this.drawStringCenter("Equip strongest equipment to who?", 480, 180);
                    }
                    for (idx = 0; idx < 2; idx++) {
                        posY = 220 + idx * 120;
                        curType = 32;
                        this.__setColor(app, 0xffffff);
                        fontType = 1;
                        if (idx == app.selOdr && this.shared_data.sys_save[0x1f] != 0) {
                            curType = 0x2040;
                            this.__setColor(app, 0xffff00);
                            this.setHutiColor(app, 0);
                            fontType |= 4;
                        }
                        this.draw_win_cur_area(app, 215, posY, 530, 100, curType, KEY_DIR_7 + idx);
                        if (idx == 0) {
                            text = this.get_chr_name(app, app.scr_hensu[269 + app.show_chr]);
                            this.drawString_sub(app, text, 480, posY + 36, fontType);
                        }
                        else if (japan) {
                            this.drawString_sub(app, "全\u3000員", 480, posY + 36, fontType);
                        }
                        else {
                            this.drawString_sub(app, "Party", 480, posY + 36, fontType);
                        }
                    }
                }
                else if (app.selAsk == 2) {
                    if (app.selOdr == 1) {
                        if (japan) {
                            this.drawStringCenter("全員の装備を最強にしました", 480, 308);
                        }
                        else {
                            this.drawStringCenter("The party\'s strongest equipment was equipped!", 480, 308);
                        }
                    }
                    else if (japan) {
                        this.drawStringCenter("装備を最強にしました", 480, 308);
                    }
                    else {
                        this.drawStringCenter("Strongest equipment was equipped!", 480, 308);
                    }
                    this.draw_ptn(app, 196, 790, 408 + app.sysTim / 4 % 5);
                    this.sys_key_req(KEY_DIR_9, -this.screen_ofx, 0, this.screen_width, 640, 1, 2);
                }
                // Bit 0x80000 of clrDrw is set on every frame the dialog is open.
                app.clrDrw |= 0x80000;
            }
            return;
        }

        /// <summary>
        /// Back handler for the slot screen. With the dialog open it only closes the dialog.
        /// Otherwise it resets the slot screen's state, seeds sel_ctrl_sub_init with show_chr,
        /// frees images 4, 0x22 and 8 (0x22 and 8 are the icon sheets drawn above), restores the
        /// menu title, and pops this menu with kill_menu.
        /// </summary>
        private void menu_soubi_ret(GameLib app) {
            if ((this.shared_data.mnuFlg & 0x80000) == 0) {
                app.sftKeyChg2 = 0;
                app.show_chr_sel = 1;
                app.genCnt = 0;
                this.sel_ctrl_sub_init(app, 1, app.show_chr, app.player_max, 1, 1);
                this.image_delete(app, 4);
                this.image_delete(app, 0x22);
                this.image_delete(app, 8);
                app.sub_cock_draw_cancel_flg = 0;
                app.menu_title_mode = 0;
                if (japan) {
                    app.menu_title = "MENU";
                }
                else {
                    app.menu_title = "Menu";
                }
                this.kill_menu();
            }
            else {
                this.shared_data.mnuFlg &= ~0x80000;
            }
            return;
        }

        /// <summary>
        /// Prepares the item list for the selected row and the character on show: the cursor and
        /// page go to 0, genCnt goes to 0, and soubi_list_set builds have_item_list. It then pushes
        /// the list's control, draw and return handlers as a new menu.
        /// </summary>
        private void menu_soubi_sub_init(GameLib app) {
            this.shared_data.joy_wait = 5;
            app.itemIdx = 0;
            app.itemIdxSta = 0;
            app.genCnt = 0;
            app.show_equ_sel = 1;
            this.soubi_list_set(app, app.scr_hensu[269 + app.show_chr], app.selEqu);
            this.add_menu(new Delegate(this.menu_soubi_sub_ctrl),
                          new Delegate(this.menu_soubi_sub_draw),
                          new Delegate(this.menu_soubi_sub_ret));
            return;
        }

        /// <summary>
        /// Per-frame input for the item list. genCnt acts as a state here: 0 is the normal list,
        /// and 1 means the notice window for item 274 is up. While the notice is up, only KEY_DIR_0
        /// is read.
        /// </summary>
        private void menu_soubi_sub_ctrl(GameLib app) {
            int keyIdx;
            int equipNow;
            int touchSel = 0;

            if ((app.joyCnt & 1225L) == 0L) {
                if (app.genCnt == 0) {
                    if ((this.shared_data.joyTrg & 8589930496L) != 0L) {
                        // Tile touch areas are numbered per page, so itemIdxSta is added. For
                        // example, tapping tile 3 on the page that starts at 21 selects entry 24.
                        // A tap on another entry sets touchSel 2, which keeps item_csr_ctrl2 from
                        // moving the cursor again this frame.
                        keyIdx = app.itemIdxSta + this.get_sc_key_idx(this.shared_data.joyTrg & 8589930496L);
                        if (app.itemIdx != keyIdx) {
                            this.snd_req_sub(app, 15, 1);
                            app.itemIdx = keyIdx;
                            touchSel = 2;
                        }
                        else if (app.have_item_list_max > 0) {
                            touchSel = 1;
                        }
                    }
                    else if ((this.shared_data.joyTrg & _KEY_DIR_SC_UP) != 0L) {
                        this.snd_req_sub(app, 15, 1);
                        // Page buttons use a page size of 21, matching the 7x3 grid in
                        // menu_soubi_sub_draw.
                        this.menu_page_up(ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, 21);
                    }
                    else if ((this.shared_data.joyTrg & _KEY_DIR_SC_DN) != 0L) {
                        this.snd_req_sub(app, 15, 1);
                        this.menu_page_down(ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, 21);
                    }
                }
                else if ((this.shared_data.joyTrg & _KEY_DIR_0) != 0L) {
                    touchSel = 1;
                }
            }
            if ((this.shared_data.joyTrg & _KEY_DIR_SELECT) != 0L || touchSel == 1) {
                if (app.have_item_list_max > 0) {
                    // Confirm does nothing on an empty list. It also needs either the removal
                    // entry 9999 or a slot row below 4.
                    if (app.have_item_list[app.itemIdx] == 9999 || app.selEqu < 4) {
                        this.snd_req_sub(app, 16, 1);
                        equipNow = 1;
                        app.ret_sel_flg = 0;
                        // The first confirm on item 274 does not equip. It sets genCnt to 1, which
                        // shows the notice, and sets ret_sel_flg. The next confirm arrives with
                        // genCnt 1, skips this block, and equips.
                        if (app.genCnt == 0 && app.have_item_list[app.itemIdx] == 274) {
                            equipNow = 0;
                            app.genCnt = 1;
                            app.ret_sel_flg = 1;
                            this.shared_data.joy_wait = 5;
                        }
                        if (equipNow != 0) {
                            // item_soubi with a final argument of 0 applies the choice. Afterwards
                            // the list is rebuilt, the cursor is reset, and kill_menu returns to
                            // the slot screen.
                            this.item_soubi(app, app.selEqu, app.have_item_list[app.itemIdx],
                                            app.scr_hensu[269 + app.show_chr], -1, 0);
                            this.soubi_list_set(app, app.scr_hensu[269 + app.show_chr], app.selEqu);
                            app.itemIdx = 0;
                            app.itemIdxSta = 0;
                            this.shared_data.joy_wait = 5;
                            app.show_equ_sel = 0;
                            this.kill_menu();
                        }
                    }
                }
            }
            else if (touchSel == 0 && app.genCnt == 0) {
                // With no confirm and no tap, item_csr_ctrl2 moves the cursor. Its last argument,
                // 7, equals the number of columns in the grid.
                item_csr_ctrl2(app, 3, app.have_item_list_max, 7);
            }
            return;
        }

        /// <summary>
        /// Draws the item list each frame: the portrait, a stats panel with a preview of the
        /// change, the description of the highlighted entry, a paged grid of 21 tiles and the page
        /// arrows. The notice window for item 274 is drawn last.
        /// </summary>
        private void menu_soubi_sub_draw(GameLib app) {
            int chr;
            int bupIdx;
            int curItem;
            int idx;
            int listIdx;
            int value;
            int frameType;
            int drawX;
            int drawY;
            int baseX;
            int baseY;
            int icon;
            int scale;
            int alpha;
            int keyW;
            int keyH;
            int width;
            int height;
            string text;
            int[] bupPtnTbl = new int[]{560, 590, 662, 692, 722, 752, 810};
            int[][] statIdxTbl = new int[][]{new int[]{474, 562, 928}, new int[]{490, 570, 936}, new int[]{498, 586, 952}, new int[]{506, 578, 944}};
            // Keeps the current values for comparison with the preview. Entries 0 to 3 hold the
            // four rows, 4 and 5 the two totals, and 6 and 7 the two extra rows.
            int[] baseStat = new int[8];

            chr = app.scr_hensu[269 + app.show_chr];
            bupIdx = chr;
            if (chr == 3 && this.party_col_chg_chk(app, 0)) {
                bupIdx = 6;
            }
            if (menu_stat_img_set_flg == 0) {
                this.menu_bup_draw(app, 0, 640 - this.get_ptn_height(app, bupPtnTbl[bupIdx]), bupIdx, 100);
            }
            else {
                this.__setColor(app, 0xffffff);
                this.setHutiColor(app, 0);
                this.drawString_sub(app, "Now Loading...", 188, 300, 5);
            }
            this.fillRectRGB(30, 420, 720, 140, 0x7f000000, 0, 1);
            frameType = 32;
            // Pattern 188 frames are laid out in three columns 240 px apart and two lines, at y
            // 450 and 490. Two more sit at y 550 for the totals.
            for (idx = 0; idx < 6; idx++) {
                this.draw_ptn_sub(app, 188, 32 + idx % 3 * 240, 450 + idx / 3 * 40, frameType, 100, 0);
            }
            for (idx = 0; idx < 2; idx++) {
                this.draw_ptn_sub(app, 188, 272 + idx * 240, 550, frameType, 100, 0);
            }
            this.draw_ptn(app, 135, 33, 427);
            // These two extra rows are sums of three scr_hensu entries each and, unlike the four
            // rows below, are not clamped.
            value = app.scr_hensu[402 + chr] + app.scr_hensu[546 + chr] + app.scr_hensu[722 + chr];
            baseStat[6] = value;
            this.draw_kazu(app, value, 1, 160, 430);
            this.draw_ptn(app, 136, 33, 467);
            value = app.scr_hensu[418 + chr] + app.scr_hensu[554 + chr] + app.scr_hensu[730 + chr];
            baseStat[7] = value;
            this.draw_kazu(app, value, 1, 160, 470);
            for (idx = 0; idx < 4; idx++) {
                this.draw_ptn(app, 139 + idx, 273 + idx / 2 * 240, 427 + idx % 2 * 40);
                value = app.scr_hensu[statIdxTbl[idx][0] + chr] +
                        app.scr_hensu[statIdxTbl[idx][1] + chr] +
                        app.scr_hensu[statIdxTbl[idx][2] + chr];
                if (value > 9999) {
                    value = 9999;
                }
                baseStat[idx] = value;
                this.draw_kazu(app, value, 1, 400 + idx / 2 * 240, 427 + idx % 2 * 40);
            }
            this.draw_ptn(app, 144, 273, 530);
            value = app.scr_hensu[474 + chr] + app.scr_hensu[562 + chr] + app.scr_hensu[928 + chr];
            if (app.scr_hensu[514 + chr] >= 70) {
                value += this.wep_str_tbl[app.scr_hensu[514 + chr] - 70];
            }
            baseStat[4] = value;
            this.draw_kazu(app, value, 1, 400, 530);
            this.draw_ptn(app, 145, 513, 530);
            value = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] + app.scr_hensu[936 + chr];
            if (app.scr_hensu[522 + chr] >= 190) {
                value += this.amr_def_tbl[app.scr_hensu[522 + chr] - 190];
            }
            baseStat[5] = value;
            this.draw_kazu(app, value, 1, 640, 530);
            this.fillRectRGB(-this.screen_ofx, 560, this.screen_width, 80, 0x7f000000, 0, 1);
            // The preview works in four steps. It first stores the equipped id, then applies the
            // highlighted entry with item_soubi's final argument 1 and recomputes every stat. It
            // then puts the stored id back, or 9999 when the slot was empty, and rebuilds the
            // list. Skipping the restore would leave the preview applied after this frame.
            if (app.have_item_list_max > 0) {
                curItem = app.scr_hensu[this.soubi_idx_tbl[app.selEqu] + chr];
                this.item_soubi(app, app.selEqu, app.have_item_list[app.itemIdx],
                                app.scr_hensu[269 + app.show_chr], -1, 1);
                for (idx = 0; idx < 4; idx++) {
                    value = app.scr_hensu[statIdxTbl[idx][0] + chr] +
                            app.scr_hensu[statIdxTbl[idx][1] + chr] +
                            app.scr_hensu[statIdxTbl[idx][2] + chr];
                    if (value > 9999) {
                        value = 9999;
                    }
                    // A changed row gets an arrow and para_num_draw with both the new and the old
                    // value. Unchanged rows draw nothing extra.
                    if (value - baseStat[idx] != 0) {
                        this.draw_ptn(app, 195, 416 + idx / 2 * 240 + (app.sysTim / 4 & 1) * 5,
                                      430 + idx % 2 * 40);
                        this.para_num_draw(app, value, baseStat[idx], 480 + idx / 2 * 240,
                                           430 + idx % 2 * 40);
                    }
                }
                // The preview weapon total adds a fourth term, scr_hensu[968 + chr], and is
                // clamped to 9999.
                value = app.scr_hensu[474 + chr] + app.scr_hensu[562 + chr] +
                        app.scr_hensu[928 + chr] + app.scr_hensu[968 + chr];
                if (app.scr_hensu[514 + chr] >= 70) {
                    value += this.wep_str_tbl[app.scr_hensu[514 + chr] - 70];
                }
                if (value > 9999) {
                    value = 9999;
                }
                if (value - baseStat[4] != 0) {
                    // The arrow's x moves by (sysTim / 4 & 1) * 5, giving 0 for ticks 0 to 3 and 5
                    // for ticks 4 to 7.
                    this.draw_ptn(app, 195, 416 + (app.sysTim / 4 & 1) * 5, 530);
                    this.para_num_draw(app, value, baseStat[4], 480, 530);
                }
                // The armor total works the same way, with a fourth term at 976 + chr.
                value = app.scr_hensu[490 + chr] + app.scr_hensu[570 + chr] +
                        app.scr_hensu[936 + chr] + app.scr_hensu[976 + chr];
                if (app.scr_hensu[522 + chr] >= 190) {
                    value += this.amr_def_tbl[app.scr_hensu[522 + chr] - 190];
                }
                if (value > 9999) {
                    value = 9999;
                }
                if (value - baseStat[5] != 0) {
                    this.draw_ptn(app, 195, 656 + (app.sysTim / 4 & 1) * 5, 530);
                    this.para_num_draw(app, value, baseStat[5], 720, 530);
                }
                value = app.scr_hensu[402 + chr] + app.scr_hensu[546 + chr] + app.scr_hensu[722 + chr];
                if (value - baseStat[6] != 0) {
                    this.draw_ptn(app, 195, 176 + (app.sysTim / 4 & 1) * 5, 430);
                    this.para_num_draw(app, value, baseStat[6], 240, 430);
                }
                value = app.scr_hensu[418 + chr] + app.scr_hensu[554 + chr] + app.scr_hensu[730 + chr];
                if (value - baseStat[7] != 0) {
                    this.draw_ptn(app, 195, 176 + (app.sysTim / 4 & 1) * 5, 470);
                    this.para_num_draw(app, value, baseStat[7], 240, 470);
                }
                // A negative stored id means the slot was empty. 9999 is passed in that case; in
                // the list, 9999 is the removal entry.
                if (curItem >= 0) {
                    this.item_soubi(app, app.selEqu, curItem, app.scr_hensu[269 + app.show_chr], -1, 1);
                }
                else {
                    this.item_soubi(app, app.selEqu, 9999, app.scr_hensu[269 + app.show_chr], -1, 1);
                }
                this.soubi_list_set(app, app.scr_hensu[269 + app.show_chr], app.selEqu);
            }
            this.__setColor(app, 0xffffff);
            if (app.have_item_list_max == 0) {
                if (japan) {
                    this.drawStringCenter("何も持っていません", 480, 240);
                }
                else {
                    this.drawStringCenter("No inventory", 480, 240);
                }
            }
            else {
                // The highlighted entry drives the description. 9999 shows the removal text, ids
                // of 334 or more show nothing, and ATK or DEF follow the same table rules as the
                // slot screen.
                curItem = app.have_item_list[app.itemIdx];
                if (curItem != 9999) {
                    if (curItem < 334) {
                        this.__setColor(app, 0xfffe00);
                        if (japan) {
                            this.drawStringCenter(item_nam_tbl[curItem], 480, 560);
                        }
                        else {
                            this.drawStringCenter(e_item_nam_tbl[curItem], 480, 560);
                        }
                        this.__setColor(app, 0xffffff);
                        if (japan) {
                            _code_drawString2(app, item_setumei_tbl[curItem * 2], 480, 586, 0, 1);
                            _code_drawString2(app, item_setumei_tbl[curItem * 2 + 1], 480, 610, 0, 1);
                        }
                        else {
                            _code_drawString2(app, e_item_setumei_tbl[curItem * 2], 480, 586, 0, 1);
                            _code_drawString2(app, e_item_setumei_tbl[curItem * 2 + 1], 480, 610, 0, 1);
                        }
                        this.__setColor(app, 0xffffff);
                        if (app.selEqu == 0) {
                            text = string.Format("ATK{0,3}", this.wep_str_tbl[curItem - 70]);
                            this._drawString(text, 865 + this.disp_size_ofs, 560);
                        }
                        else if (app.selEqu == 1) {
                            text = string.Format("DEF{0,3}", this.amr_def_tbl[curItem - 190]);
                            this._drawString(text, 865 + this.disp_size_ofs, 560);
                        }
                    }
                }
                else if (japan) {
                    this.drawStringCenter("装備を外します", 480, 592);
                }
                else {
                    this.drawStringCenter("Removes current equipment.", 480, 592);
                }
            }
            // Tiles start at itemIdxSta, at most 21 of them, and stop at the end of the list. They
            // are laid out seven per row at a 110 px pitch, so tile 9 lands at x 113 + 2 * 110 =
            // 333 and y 103 + 110 = 213.
            listIdx = app.itemIdxSta;
            idx = 0;
            while (idx < 21) {
                if (listIdx >= app.have_item_list_max) {
                    break;
                }
                drawX = 113 + idx % 7 * 110;
                baseX = drawX;
                drawY = 103 + idx / 7 * 110;
                baseY = drawY;
                // The removal entry uses icon 391. Since that is above 196, it is read from
                // all_img[8] as icon 195.
                if (app.have_item_list[listIdx] == 9999) {
                    icon = 391;
                }
                else {
                    icon = this.item_icon_tbl[app.have_item_list[listIdx]];
                }
                scale = 100;
                alpha = 100;
                keyW = 72;
                keyH = 72;
                // The highlighted tile is drawn at scale 130 and shifted 11 px up and left. Its
                // touch area grows to 94x94, close to 72 * 1.3 = 93.6. The fading value is applied
                // only when sys_save[0x1f] is nonzero.
                if (listIdx == app.itemIdx) {
                    scale = 130;
                    drawX -= 11;
                    drawY -= 11;
                    keyW += 22;
                    keyH += 22;
                    if (this.shared_data.sys_save[0x1f] != 0) {
                        alpha = this.icade_col_par_get();
                    }
                }
                if (icon < 196) {
                    this.SprReqSub(this.shared_data.all_img[0x22], drawX, drawY,
                                   icon % 14 * 73, icon / 14 * 73, 72, 72, 0, 0,
                                   scale, scale, 0, -1, 0, 100, alpha);
                }
                else {
                    icon -= 196;
                    this.SprReqSub(this.shared_data.all_img[8], drawX, drawY,
                                   icon % 14 * 73, icon / 14 * 73, 72, 72, 0, 0,
                                   scale, scale, 0, -1, 0, 100, alpha);
                }
                // The count comes from scr_flg. Ids below 302 read index 590 + id, and other ids
                // read 530 + id - 302, so id 310 reads scr_flg[538].
                if (app.have_item_list[listIdx] != 9999) {
                    if (app.have_item_list[listIdx] < 302) {
                        this.draw_kazu(app, app.scr_flg[590 + app.have_item_list[listIdx]], 1, baseX + 56, baseY + 50);
                    }
                    else {
                        this.draw_kazu(app, app.scr_flg[530 + app.have_item_list[listIdx] - 302], 1, baseX + 56, baseY + 50);
                    }
                }
                // Tile and arrow touch areas are left out while the notice is up, so only the
                // full-screen KEY_DIR_0 can be hit.
                if (app.genCnt == 0) {
                    this.sys_key_req(KEY_DIR_0 + idx, drawX, drawY, keyW, keyH, 1, 2);
                }
                idx++;
                listIdx++;
            }
            // Arrows appear only when the list holds more than one page of 21 entries.
            if (app.have_item_list_max > 21) {
                width = this.get_ptn_width(app, 189);
                height = this.get_ptn_height(app, 189);
                this.draw_ptn(app, 189, -this.disp_size_ofs, 213);
                if (app.genCnt == 0) {
                    this.sys_key_req(KEY_DIR_SC_UP, -this.disp_size_ofs, 213, width, height, 1, 2);
                }
                this.draw_ptn(app, 190, 874 + this.disp_size_ofs, 213);
                if (app.genCnt == 0) {
                    this.sys_key_req(KEY_DIR_SC_DN, 874 + this.disp_size_ofs, 213, width, height, 1, 2);
                }
            }
            // The notice window opens once menu_soubi_sub_ctrl sets genCnt on item 274. Its
            // full-screen KEY_DIR_0 area is what that method reads as confirm.
            if (app.genCnt != 0) {
                this.window_draw3(app, 80, 90, 800, 460, 8);
                this.draw_ptn(app, 196, 790, 478 + app.sysTim / 4 % 5);
                if (japan) {
                    this.__setColor(app, 0xff0000);
                    this.drawStringCenter("注意点", 480, 100);
                    this.__setColor(app, 0xffffff);
                    this.drawStringCenter("エクスチェンジピアスを装備したキャラクターは、", 480, 150);
                    this.__setColor(app, 0xff0000);
                    this.drawStringCenter("戦闘が開始されるとＨＰとＥＰの数値が入れ替わります。", 480, 180);
                    this.__setColor(app, 0xffffff);
                    this.drawStringCenter("戦闘が終了すると、ＨＰとＥＰは元に戻ります。", 480, 230);
                    this.drawStringCenter("元に戻る時、戦闘でダメージを受けてＨＰが減ったり、", 480, 280);
                    this.drawStringCenter("スキル等でＥＰを消費した場合、変動した数値が反映されます。", 480, 310);
                    this.drawStringCenter("（例）", 480, 360);
                    this.drawStringCenter("・ダメージでＨＰが減り、戦闘が終了すると、", 480, 390);
                    this.drawStringCenter("\u3000ダメージ分、ＥＰが減った状態になります。", 480, 420);
                    this.drawStringCenter("・スキル等でＥＰを消費した場合は、戦闘が終了すると、", 480, 470);
                    this.drawStringCenter("\u3000消費分のＨＰが減った状態になります。", 480, 500);
                }
                else {
                    this.__setColor(app, 0xff0000);
                    this.drawStringCenter("Note:", 480, 100);
                    this.__setColor(app, 0xffffff);
                    this.drawStringCenter("When equipping the Exchange Earrings, a character's HP & EP", 480, 150);
                    this.__setColor(app, 0xff0000);
                    this.drawStringCenter("values are swapped at the beginning of a battle. After the", 480, 180);
                    this.__setColor(app, 0xffffff);
                    this.drawStringCenter("battle ends, these same HP & EP values are swapped back.", 480, 230);
                    this.drawStringCenter("At that time, HP damage received from the battle and EP used", 480, 280);
                    this.drawStringCenter("for Energi and Skills will be calculated.", 480, 310);
                    this.drawStringCenter("Example:", 480, 360);
                    this.drawStringCenter("-HP damage suffered during battle shows up as reduced", 480, 390);
                    this.drawStringCenter(" EP once a fight ends in victory for the party.", 480, 420);
                    this.drawStringCenter("-EP used for Energi and Skills during battle shows up as", 480, 470);
                    this.drawStringCenter(" reduced HP once a fight ends in victory for the party.", 480, 500);
                }
                this.sys_key_req(KEY_DIR_0, -this.screen_ofx, 0, this.screen_width, 640, 1, 2);
            }
            return;
        }

        /// <summary>
        /// Back from the item list: clears show_equ_sel and pops the menu without calling
        /// item_soubi.
        /// </summary>
        private void menu_soubi_sub_ret(GameLib app) {
            app.show_equ_sel = 0;
            this.kill_menu();
            return;
        }

        /// <summary>
        /// Sets sftKeyChg to 3 and selSys to selMnu minus 3 (selMnu 5 gives selSys 2), then hands
        /// over to menu_quest_init.
        /// </summary>
        private void menu_memo_init(GameLib app) {
            app.sftKeyChg = 3;
            app.selSys = app.selMnu - 3;
            this.menu_quest_init(app);
            return;
        }
}
