public partial class gameSystem {
    /// <summary>
    /// Runs one step of the event script for the current frame and has two halves. While a message
    /// is active (scr_msg_idx is not -1 or a wait state is pending), it types message bytes into
    /// scr_msg/a_msg, acts on escape codes and handles choice input and page advance. Otherwise it
    /// interprets opcodes from scr_idx until one opens a message or sets chk. It returns 1 when the
    /// message half ran, including the early return for the stage name, and 0 when the interpreter
    /// ran. mode 1 makes the text loop consume the whole message in one call, and input handling
    /// below runs only for mode 0.
    /// </summary>
    private int scr_go(gameSystem.GameLib app, int mode) {
        int i, j, k, m, v, w, z;
        int n = 0;
        int tmp2, kk, len, op;
        System.Text.StringBuilder strBuf = new System.Text.StringBuilder();
        string str;
        int f, chk, work;
        v = 0;
        int uin_cnt;
        System.Text.StringBuilder ets;
        int kakoi, num, iii;
        bool touch_flg;
        int sft_num;
        int key_msg_mode, pos, num2, num3, num4;
        int ht, id, li, lv, mx, my, sp;
        int rc;
        sbyte sbtWork;
        // A message counts as active while text remains (scr_msg_idx is not -1) or a wait state
        // from an earlier call is pending, so the wait states 2–6 below keep being serviced after
        // the text index has been set to -1.
        if (app.scr_msg_idx != -1 || app.scr_msg_wait != 0) {
            // Stage name display has higher priority
            if (app.map_name_pha != 0 && app.scr_flg[74] == 0) {
                if (app.efe_draw_flg != 0) {
                    // Bit 128 of efe_draw_flg marks an effect that has finished. Any other nonzero
                    // value keeps disp_efe_ctrl running, and a finished effect is simply cleared.
                    if ((app.efe_draw_flg & 128) == 0) {
                        disp_efe_ctrl(app);
                    } else {
                        app.efe_draw_flg = 0;
                    }
                }
                return 1;
            }
            // The outer loop repeats only when a pass ends in wait state 6. A message made only of
            // control codes and closed by a key wait is then applied and the next message is
            // loaded in the same call.
            do {
                // Per-pass state: chk stays 1 only while every embedded code seen has the one
                // selector value checked below. work stays 1 until a visible character is emitted,
                // f becomes 1 once any embedded code is seen, z marks that a byte was consumed,
                // and m tracks the top-message handling.
                chk = 1;
                work = 1;
                f = 0;
                z = 0;
                m = 0;
                // Each iteration consumes one token, which is a line break, a character, an escape
                // or an embedded code. Whether more tokens follow in this call depends on the loop
                // condition at the bottom.
                do {
                    if (app.scr_msg_idx != -1) {
                        tmp2 = app.scr_data[app.scr_msg_idx] & 0xFF;
                        // A 0xFF byte followed by a byte of 252 or more ends the text. The
                        // position is kept in scr_msg_idx_mem and the index goes to -1. Wait 1 is
                        // set only if old_scr_msg_wait is 0, so an end reached right after a
                        // wait-4 flush does not add another key wait.
                        if (tmp2 == 0xFF && (app.scr_data[app.scr_msg_idx + 1] & 0xFF) >= 252) {
                            if (app.old_scr_msg_wait == 0) {
                                app.scr_msg_wait = 1;
                            }
                            app.scr_msg_idx_mem = app.scr_msg_idx;
                            app.scr_msg_idx = -1;
                        }
                        if (app.scr_msg_idx != -1 && app.scr_msg_wait == 0) {
                            // z records that this call consumed text. The default wait branch
                            // below only accepts a page-advance key when z is still 0.
                            z = 1;
                            // The W escape loads this counter, and each consumed token lowers it
                            // by one. In instant-speed mode the loop condition stops typing until
                            // it reaches 0, which gives a pause lasting a number of calls.
                            if (app.scr_msg_wait_cnt != 0) {
                                app.scr_msg_wait_cnt--;
                            }
                            if (tmp2 == 0) {
                                if (app.old_scr_msg_wait == 0) {
                                    if (app.scr_msg_line < 3) {
                                        // n is set by a backslash escape whose letter falls in the
                                        // range tested at the end of the escape list. In that case
                                        // the break empties the current line instead of moving to
                                        // the next one, and the text that follows rewrites the
                                        // line.
                                        if (n == 0) {
                                            app.scr_msg_line++;
                                        } else {
                                            app.scr_msg[app.scr_msg_line] = string.Empty;
                                            app.a_msg[app.scr_msg_line].Length = 0;
                                            if (app.scr_msg_line == 0) {
                                                work = 1;
                                                f = 0;
                                                z = 0;
                                                chk = 1;
                                            }
                                        }
                                    } else {
                                        app.scr_msg_wait = 1;
                                    }
                                }
                                app.scr_msg_idx++;
                                // The line-clear request covers only the one break that follows
                                // the escape, so it is reset on every break.
                                n = 0;
                            } else {
                                str = string.Empty;
                                len = 0;
                                // sft_num keeps the start of this token so the top-message exit
                                // below can rewind and read the same token again as part of the
                                // next message.
                                sft_num = app.scr_msg_idx;
                                app.scr_msg_idx++;
                                kk = app.scr_data[app.scr_msg_idx] & 0xFF;
                                // Shift_JIS double-byte characters take two bytes here: lead bytes
                                // 128–159 and 224 and above. sjis_to_unicode converts both bytes,
                                // and the second increment moves past the trail byte.
                                if (tmp2 >= 128 && (tmp2 < 160 || tmp2 >= 224)) {
                                    str = sjis_to_unicode(app.scr_data, app.scr_msg_idx - 1, 2);
                                    app.scr_msg_idx++;
                                    // Clearing work and msg_null_flg records that the page now
                                    // holds visible text. The key-wait escapes and the
                                    // page-advance test below both depend on this.
                                    work = 0;
                                    app.msg_null_flg = 0;
                                    len = 1;
                                    app.a_msg[app.scr_msg_line].Append(str);
                                } else if (tmp2 == '\\') {
                                    if (kk == 'G') {
                                        // Wait state 5 is held until script variable 276 becomes
                                        // 1. The check for this is in the mode-0 handling below.
                                        msg_game_set(app);
                                        app.scr_msg_wait = 5;
                                    } else if (kk == 'P') {
                                        str = "%@";
                                        app.scr_msg_idx++;
                                        app.sel_cnt++;
                                        if (app.rnd_line_sta > app.scr_msg_line) {
                                            app.rnd_line_sta = app.scr_msg_line;
                                        }
                                        if (app.rnd_line_end < app.scr_msg_line) {
                                            app.rnd_line_end = app.scr_msg_line;
                                        }
                                    } else if (kk == 'U') {
                                        // An optional argument byte in the tested range sets
                                        // uin_sindo to its offset from KEY_DIR_SHARP, and the
                                        // increment after it makes the stored value at least 1.
                                        // The chosen answer is later looked up as message 4000 +
                                        // selection + (uin_sindo − 1) × 10.
                                        uin_cnt = (app.scr_data[app.scr_msg_idx + 1] & 0xFF);
                                        app.uin_sindo = 0;
                                        if (uin_cnt >= KEY_DIR_SHARP && uin_cnt <= 57) {
                                            app.uin_sindo = (short)(uin_cnt - KEY_DIR_SHARP);
                                            app.scr_msg_idx++;
                                        }
                                        app.uin_sindo++;
                                        // Wait 2 is the choice-input state handled in mode 0
                                        // below. not_flip_cnt gets 1, or shop_sel_wait when that
                                        // is set, and typing progress only advances while
                                        // not_flip_cnt is 0.
                                        app.scr_msg_wait = 2;
                                        app.scr_msg_idx++;
                                        shared_data.not_flip_cnt = 1;
                                        if (app.shop_sel_wait != 0) {
                                            shared_data.not_flip_cnt = app.shop_sel_wait;
                                        }
                                    } else if (kk == 'C') {
                                        // The single argument character is parsed with int.Parse,
                                        // which throws on anything that is not a digit. The value
                                        // becomes the option chosen by the menu button at the
                                        // choice prompt.
                                        app.can_idx = int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1));
                                        app.scr_msg_idx += 2;
                                    } else if (kk == 'R') {
                                        k = app.rnd_line_end - app.rnd_line_sta + 1;
                                        i = 0;
                                        for (; i < k; i++) {
                                            app.rnd_msg_tmp[i] = app.scr_msg[app.rnd_line_sta + i];
                                        }
                                        if (k == 2) {
                                            // rnd_idx stays set after the shuffle so a confirmed
                                            // key choice can be mapped back through the same table
                                            // row to its original option number.
                                            app.rnd_idx = srnd(app) & 1;
                                        } else {
                                            app.rnd_idx = srnd(app) & 7;
                                        }
                                        i = 0;
                                        for (; i < k; i++) {
                                            app.scr_msg[app.rnd_line_sta + i] = app.rnd_msg_tmp[rnd_sel_tbl[app.rnd_idx][i]];
                                        }
                                        app.scr_msg_idx++;
                                    } else if (kk == 'T') {
                                        // Starts a timed choice. The three argument characters are
                                        // parsed and divided by 10, so "120" gives 12, and the
                                        // value is capped at KEY_DIR_18. kaiwa_time is reset, and
                                        // the confirm test below accepts the choice once it
                                        // reaches 270.
                                        app.kaiwa_sel_flg = 1;
                                        app.kaiwa_time = 0;
                                        app.kaiwa_time_add = (sbyte)(int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 3)) / 10);
                                        if (app.kaiwa_time_add > KEY_DIR_18) {
                                            app.kaiwa_time_add = KEY_DIR_18;
                                        }
                                        app.scr_msg_idx += 4;
                                    } else if (kk == 'S') {
                                        // Sets the starting selection from one argument digit and
                                        // clears the third entry of that option's uin_posi row.
                                        app.sel_idx = (sbyte)(int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1)));
                                        app.scr_msg_idx += 2;
                                        app.uin_posi[(int)app.sel_idx][2] = 0;
                                    } else if (kk == 'K' || kk == 'N') {
                                        // K and N both wait for a key, and N also sets
                                        // mov_next_chk. That request becomes mov_next_flg in wait
                                        // state 3, which lets the page advance by itself once
                                        // character movement ends.
                                        if (kk == 'N') {
                                            app.mov_next_chk = true;
                                        }
                                        app.scr_msg_idx++;
                                        if (app.top_msg_flg == 0) {
                                            // The usual result is wait 1, a key wait. If embedded
                                            // codes were seen (f) and no visible text was emitted
                                            // (work), wait 4 applies the codes without a prompt.
                                            // If every code also kept chk at 1, wait 6 starts the
                                            // next message at once.
                                            app.scr_msg_wait = 1;
                                            if (work != 0 && f != 0) {
                                                app.scr_msg_wait = 4;
                                                if (chk == 1) {
                                                    app.scr_msg_wait = 6;
                                                }
                                            }
                                        } else {
                                            // In top-message mode the current line has its
                                            // commands and strings removed by del_msg_com and
                                            // del_msg_str, and the remainder is joined to the end
                                            // of the previous line. top_msg_flg 2 then stops
                                            // further text from being appended this pass.
                                            ets = new System.Text.StringBuilder();
                                            del_msg_com(app, app.scr_msg[app.scr_msg_line]);
                                            del_msg_str(app, ets, app.scr_msg[app.scr_msg_line]);
                                            app.scr_msg[app.scr_msg_line] = ets.ToString();
                                            if (app.scr_msg_line > 0) {
                                                app.scr_msg[app.scr_msg_line - 1] += app.scr_msg[app.scr_msg_line];
                                                app.scr_msg[app.scr_msg_line] = string.Empty;
                                                app.scr_msg_line = 0;
                                            }
                                            app.top_msg_flg = 2;
                                            m = 0;
                                        }
                                    } else if (kk == 'W') {
                                        // Sets a timed pause of KEY_DIR_18 consumed tokens
                                        // together with a key wait.
                                        app.scr_msg_wait_cnt = KEY_DIR_18;
                                        app.scr_msg_wait = 1;
                                        app.scr_msg_idx++;
                                    } else if (kk == 'M') {
                                        // uin_cnt_max is read from one digit, so only values 0–9
                                        // are accepted before int.Parse throws.
                                        app.uin_cnt_max = (sbyte)(int.Parse(sjis_to_unicode(app.scr_data, app.scr_msg_idx + 1, 1)));
                                        app.scr_msg_idx += 2;
                                    } else if (kk == 'E') {
                                        // E ends the message the same way as the 0xFF terminator,
                                        // keeping the position in scr_msg_idx_mem. If the page
                                        // held only embedded codes, wait 4 applies them without
                                        // waiting for a key.
                                        app.scr_msg_idx_mem = app.scr_msg_idx;
                                        app.scr_msg_idx = -1;
                                        if (app.old_scr_msg_wait == 0) {
                                            app.scr_msg_wait = 1;
                                        }
                                        if (work != 0 && f != 0) {
                                            app.scr_msg_wait = 4;
                                        }
                                    } else if (kk >= KEY_DIR_SHARP && kk <= 57) {
                                        // This escape only sets n, so the next line break clears
                                        // the line instead of advancing. Its letter byte is not
                                        // stepped over here, so the next iteration reads that byte
                                        // as an ordinary character.
                                        n = 1;
                                    }
                                } else {
                                    // Single-byte character. It is converted now, but it becomes
                                    // the start of the code text if it turns out to be the marker
                                    // byte.
                                    str = sjis_to_unicode(app.scr_data, app.scr_msg_idx - 1, 1);
                                    if (tmp2 == KEY_DIR_25) {
                                        // The marker byte KEY_DIR_25 opens an embedded code that
                                        // runs to the next marker, a zero byte or 0xFF. The byte
                                        // right after the marker is the selector: any value other
                                        // than 106 clears chk, 110 turns the code into a name
                                        // substitution, and 84 switches on top-message mode.
                                        kakoi = 0;
                                        num = 0;
                                        tmp2 = app.scr_data[app.scr_msg_idx] & 0xFF;
                                        f = 1;
                                        if (tmp2 != 106) {
                                            chk = 0;
                                        }
                                        if (tmp2 == 110) {
                                            num = 1;
                                        } else if (tmp2 == 84) {
                                            app.top_msg_flg = 1;
                                            m = 1;
                                        }
                                        // Collects the code text into str, starting with the
                                        // marker. A closing marker is consumed but not added. A
                                        // zero or 0xFF byte is left unread, so the line break or
                                        // end is still handled on the next iteration.
                                        do {
                                            tmp2 = app.scr_data[app.scr_msg_idx] & 0xFF;
                                            if (tmp2 != 0 && tmp2 != 0xFF) {
                                                if (tmp2 != KEY_DIR_25) {
                                                    strBuf.Append(str);
                                                    strBuf.Append(sjis_to_unicode(app.scr_data, app.scr_msg_idx, 1));
                                                    str = strBuf.ToString();
                                                    strBuf.Length = 0;
                                                } else {
                                                    kakoi = 1;
                                                }
                                                app.scr_msg_idx++;
                                            } else {
                                                kakoi = 1;
                                            }
                                        }
while (kakoi == 0);
                                        if (num != 0) {
                                            // For a name code, the characters at positions 2 and 3
                                            // of str are the table index and the maximum length.
                                            // Index 3 with length 4 and a stored name "ABCDEFG"
                                            // gives "ABCD", and a shorter name is used whole.
                                            tmp2 = int.Parse(str.Substring(2, 1));
                                            iii = int.Parse(str.Substring(3, 1));
                                            if (tmp2 < 8) {
                                                if (iii > app.ply_name_tbl[tmp2].Length) {
                                                    iii = app.ply_name_tbl[tmp2].Length;
                                                }
                                                str = app.ply_name_tbl[tmp2].Substring(0, iii);
                                            } else {
                                                // Indexes of 8 or more read the arena group name
                                                // table instead, at 12 × variable KEY_DIR_6 + 4 ×
                                                // variable KEY_DIR_7 + variable KEY_DIR_16. Values
                                                // 1, 2, 3 give entry 12 + 8 + 3 = 23.
                                                if (japan) {
                                                    str = tougijyou_emy_grp_name[app.scr_hensu[KEY_DIR_6] * 4 * 3 + app.scr_hensu[KEY_DIR_7] * 4 + app.scr_hensu[KEY_DIR_16]];
                                                } else {
                                                    str = e_tougijyou_emy_grp_name[app.scr_hensu[KEY_DIR_6] * 4 * 3 + app.scr_hensu[KEY_DIR_7] * 4 + app.scr_hensu[KEY_DIR_16]];
                                                }
                                            }
                                            // len is set to the substituted name's length so
                                            // typing progress counts every character of the name.
                                            // Codes of any other kind keep len 0, so their raw
                                            // text goes into scr_msg without adding to the count.
                                            len = str.Length;
                                            app.a_msg[app.scr_msg_line].Append(str);
                                        }
                                    } else {
                                        work = 0;
                                        app.msg_null_flg = 0;
                                        len = 1;
                                        app.a_msg[app.scr_msg_line].Append(str);
                                    }
                                    // The top-message state was set by an earlier code and this
                                    // token did not set it (m is 0), so the mode ends here. Wait 4
                                    // flushes the current page, the index rewinds to sft_num so
                                    // the token starts the next page, and m 2 keeps it out of this
                                    // page.
                                    if (app.top_msg_flg != 0 && m == 0) {
                                        app.top_msg_flg = 0;
                                        app.scr_msg_wait = 4;
                                        m = 2;
                                        app.scr_msg_idx = sft_num;
                                    }
                                }
                                // Consuming any token clears the flag that wait state 4 set, so
                                // terminators and full pages request a key wait again from here
                                // on.
                                app.old_scr_msg_wait = 0;
                                // The token is appended to the line text unless the line was
                                // merged into the previous one (top_msg_flg 2), the token was
                                // rewound (m 2), or the line index has reached 3. scr_msg_cnt_max
                                // grows by 10 per character, so five characters add 50 to the
                                // target that scr_msg_put_cnt counts up to.
                                if (app.top_msg_flg != 2 && m != 2 && app.scr_msg_line < 3) {
                                    strBuf.Append(app.scr_msg[app.scr_msg_line]);
                                    strBuf.Append(str);
                                    app.scr_msg[app.scr_msg_line] = strBuf.ToString();
                                    strBuf.Length = 0;
                                    app.scr_msg_cnt[app.scr_msg_line] += len;
                                    app.scr_msg_cnt_max += len * 10;
                                }
                            }
                        }
                    }
                } while (app.scr_msg_idx != -1 && (mode == 1 || (app.scr_msg_spd == 0 && app.scr_msg_wait == 0 && app.scr_msg_wait_cnt == 0)));
                // Wait 6 means the page held only embedded codes and ended in a key wait. The
                // codes are applied, the next message is loaded, and the outer loop types it in
                // the same call.
                rc = 0;
                if (app.scr_msg_wait == 6) {
                    scr_msg_code_set(app);
                    next_msg_set(app, 0);
                    rc = 1;
                }
            } while (rc != 0);
            // The soft-key label state is reset for every wait state except the G wait (5).
            if (app.scr_msg_wait != 5) {
                app.sftKeyChg = 0;
                app.sftKeyChg2 = 0;
            }
            app.cptDrw |= app.msgFlg;
            // While an effect of kind 1–3 is drawing, or more effects are queued than
            // tefe_lock_cnt allows outside phase KEY_DIR_MAX, bits 520 are removed from cptDrw.
            // Automatic page advance (mov_next_flg) keeps them.
            if ((app.efe_draw_flg & 0x7F) == 2 || (app.efe_draw_flg & 0x7F) == 3 || (app.efe_draw_flg & 0x7F) == 1 || shared_data.effect_req_cnt > app.tefe_lock_cnt && shared_data.gamPha != KEY_DIR_MAX) {
                if (!app.mov_next_flg) {
                    app.cptDrw &= ~520;
                }
            }
            // Only mode 0 handles input and the wait states. mode 1 stops after typing, so every
            // pending wait stays for a later mode-0 call.
            if (mode == 0) {
                app.map_rewrite_flg = 1;
                if (app.scr_msg_wait == 2) {
                    // uin_cnt is counted outside this code and is cleared after every visit, so
                    // the prompt only reacts on calls where it was set again. The option count is
                    // uin_cnt / 2.
                    if (app.uin_cnt > 0) {
                        touch_flg = false;
                        pos = 0;
                        // With the menu flag set, the button chooses the cancel option from the C
                        // escape. Without a C escape it picks sel_cnt / 2 − 1 when there are 4 or
                        // more markers (6 markers give 2), or 0 otherwise. touch_flg means the
                        // choice is confirmed right away.
                        if ((shared_data.mnuFlg & KEY_DIR_4) != 0) {
                            key_msg_mode = SYS_KEY_BUTTON_ON;
                            app.sftKeyChg = 3;
                            if ((shared_data.joyTrg & key_msg_mode) != 0) {
                                if (app.can_idx == -1) {
                                    if (app.sel_cnt >= 4) {
                                        app.sel_idx = (short)(app.sel_cnt / 2 - 1);
                                    } else {
                                        app.sel_idx = 0;
                                    }
                                } else {
                                    app.sel_idx = (short)app.can_idx;
                                }
                                touch_flg = true;
                            }
                        } else if (app.scr_hensu[3] == KEY_DIR_11 || app.scr_hensu[3] == KEY_DIR_12 || app.scr_hensu[3] == KEY_DIR_13 || app.scr_hensu[3] == KEY_DIR_19 || app.scr_hensu[3] == KEY_DIR_20 || app.scr_hensu[3] == KEY_DIR_18 || app.scr_hensu[3] == KEY_DIR_24) {
                            key_msg_mode = SYS_KEY_BUTTON_ON;
                            app.sftKeyChg = 4;
                            if ((shared_data.joyTrg & key_msg_mode) != 0) {
                                if (app.scr_hensu[3] == KEY_DIR_18) {
                                    app.sel_idx = 9;
                                } else {
                                    app.sel_idx = 2;
                                }
                                touch_flg = true;
                            }
                        } else if (app.scr_hensu[3] == 4 && app.scr_flg[KEY_DIR_ALL] != 0) {
                            app.sftKeyChg = 3;
                            if ((shared_data.joyTrg & _KEY_DIR_SOFT1) != 0) {
                                app.sel_idx = 9;
                                touch_flg = true;
                            }
                        }
                        // A direct-select key (bits 28672) is read only when none of the joyCnt
                        // bits in 1225 are held and nothing was decided above. Pressing the key of
                        // the option already selected confirms it. Otherwise it either only moves
                        // the cursor with a sound or confirms at once, depending on touch_mode and
                        // the message type.
                        if ((app.joyCnt & 1225L) == 0 && !touch_flg && (shared_data.joyTrg & 28672L) != 0) {
                            k = get_sc_key_idx(shared_data.joyTrg & 28672L);
                            if (app.sel_idx == k) {
                                pos = 1;
                            } else if (touch_mode == 0 || app.scr_hensu[3] == 4 || app.scr_hensu[3] == KEY_DIR_10 || app.yad_plate_flg == 2) {
                                snd_req_sub(app, KEY_DIR_3, 1);
                            } else {
                                pos = 1;
                            }
                            app.sel_idx = (short)k;
                        }
                        // The choice is confirmed by a decision above, a direct-key confirm, the
                        // select trigger, or the timed choice reaching 270. Button decisions play
                        // KEY_DIR_3 and the other confirmations play KEY_DIR_4.
                        if (touch_flg || pos != 0 || (shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || (app.kaiwa_sel_flg != 0 && app.kaiwa_time >= 270)) {
                            if (!touch_flg) {
                                snd_req_sub(app, KEY_DIR_4, 1);
                            } else {
                                snd_req_sub(app, KEY_DIR_3, 1);
                            }
                            app.scr_msg_wait = 0;
                            // Choices made with keys are shown in shuffled order, so the row from
                            // the R escape maps them back. If rnd_sel_tbl[rnd_idx] is {1, 0}, the
                            // first option on screen becomes option 1. Button decisions already
                            // hold original option numbers.
                            if (!touch_flg && app.rnd_idx != -1) {
                                app.sel_idx = (short)rnd_sel_tbl[app.rnd_idx][app.sel_idx];
                            }
                            // The chosen option is stored in script variable 4 and picks the reply
                            // message 4000 + option + (uin_sindo − 1) × 10. Option 1 with
                            // uin_sindo 2 looks up 4011.
                            app.scr_hensu[4] = app.sel_idx;
                            app.scr_msg_idx = chk_scr_msg(app, app.scr_msg_idx, (4000 + app.sel_idx + (app.uin_sindo - 1) * 10));
                            // The per-message request flags are cleared before the reply starts so
                            // sounds, items, balloons and bits from the old message are not
                            // applied twice.
                            scr_msg_clr(app);
                            app.scr_bgm_req_flg = app.scr_snd_req_flg = 0;
                            app.mes_medal_flg = app.mes_gold_flg = app.mes_vib_flg = 0;
                            app.mes_fuki_bit = 0;
                            app.tefe_set_flg = 0;
                            app.top_msg_set_flg = 0;
                            app.item_clr_flg = 0;
                            app.item_set_flg = 0;
                            app.mes_befe_bit = 0;
                            app.mes_hen_bit = 0;
                            app.mes_flg_bit = 0;
                            app.mes_kakin_point_flg = 0;
                            app.cptDrw &= ~8;
                            if (app.scr_hensu[7] == 0) {
                                app.map_rewrite_flg = 1;
                            }
                            // not_flip_cnt is set to 3, or 0 for type KEY_DIR_21, or 4 for types
                            // KEY_DIR_11 and KEY_DIR_12, so typing of the reply is held back for
                            // that many calls.
                            bup_set(app, 0, 3);
                            shared_data.not_flip_cnt = 3;
                            if (app.scr_hensu[3] == KEY_DIR_21) {
                                shared_data.not_flip_cnt = 0;
                            } else if (app.scr_hensu[3] == KEY_DIR_11 || app.scr_hensu[3] == KEY_DIR_12) {
                                shared_data.not_flip_cnt = 4;
                            }
                            // Leaving the prompt clears bit 64 of the menu flags and of cptDrw,
                            // and restores last_cur_col.
                            if ((shared_data.mnuFlg & USER_KEY_BUTTON_MAX) != 0) {
                                shared_data.mnuFlg &= ~64;
                                app.cptDrw &= ~64;
                                app.cur_col = app.last_cur_col;
                                app.map_rewrite_flg = 1;
                            }
                        } else if (app.scr_msg_shop_msg_flg != 0 || app.yad_plate_flg == 1 || app.scr_hensu[277] == 5) {
                            if ((app.joyCnt & 64L) != 0) {
                                app.sel_idx++;
                                app.sel_idx %= (short)(app.uin_cnt/2);
                                snd_req_sub(app, KEY_DIR_3, 1);
                            } else if ((app.joyCnt & 128L) != 0) {
                                app.sel_idx--;
                                if (app.sel_idx < 0) {
                                    app.sel_idx += (short)(app.uin_cnt/2);
                                }
                                snd_req_sub(app, KEY_DIR_3, 1);
                            }
                        } else {
                            if ((app.joyCnt & 8L) != 0) {
                                app.sel_idx++;
                                app.sel_idx %= (short)(app.uin_cnt/2);
                                snd_req_sub(app, KEY_DIR_3, 1);
                            } else if ((app.joyCnt & 1L) != 0) {
                                app.sel_idx--;
                                if (app.sel_idx < 0) {
                                    app.sel_idx += (short)(app.uin_cnt/2);
                                }
                                snd_req_sub(app, KEY_DIR_3, 1);
                            }
                        }
                        // The option count is kept in uin_cnt_copy before uin_cnt is cleared,
                        // which happens on every call in this state.
                        app.uin_cnt_copy = app.uin_cnt;
                    }
                    app.uin_cnt = 0;
                } else if (app.scr_msg_wait == 5) {
                    // Waits until the script sets variable 276 to 1. It is then cleared, the next
                    // message loads, and the choice counters, selection and uin_sindo are reset so
                    // no earlier prompt carries over.
                    if (app.scr_hensu[276] == 1) {
                        app.scr_hensu[276] = 0;
                        next_msg_set(app, 0);
                        bup_init(app);
                        app.uin_cnt_copy = 0;
                        app.uin_cnt_max = 0;
                        app.uin_cnt = 0;
                        app.sel_idx = 0;
                        app.uin_sindo = 0;
                        app.map_rewrite_flg = 1;
                        app.cptDrw &= ~8;
                    }
                } else if (app.scr_msg_wait == 3) {
                    // Wait 3 follows a wait-4 flush. It first finishes any drawing effect, then
                    // waits for the effect queue to drain and for moving characters to stop (only
                    // the move_aft_eve character may still be moving) before loading the next
                    // message. N from earlier skips the movement test.
                    if (app.efe_draw_flg != 0) {
                        if ((app.efe_draw_flg & 128) == 0) {
                            disp_efe_ctrl(app);
                        } else {
                            app.efe_draw_flg = 0;
                        }
                    } else if (shared_data.effect_req_cnt <= app.tefe_lock_cnt) {
                        if (app.move_chr_cnt == 0 || (app.move_aft_eve != -1 && app.move_chr_cnt == 1) || app.mov_next_chk) {
                            if (app.mov_next_chk) {
                                app.mov_next_flg = true;
                                app.mov_next_chk = false;
                            }
                            next_msg_set(app, 0);
                        }
                    }
                    app.cptDrw &= ~app.msgFlg;
                } else if (app.scr_msg_wait == 4) {
                    // Applies the page's codes, clears the page and moves to wait 3.
                    // old_scr_msg_wait stops the next terminator or full page from adding a key
                    // wait until a token is consumed. mes_chr_make_chk runs last, after the page
                    // has been cleared.
                    scr_msg_code_set(app);
                    app.cptDrw &= ~app.msgFlg;
                    app.old_scr_msg_wait = 1;
                    scr_msg_clr(app);
                    app.scr_msg_wait = 3;
                    mes_chr_make_chk(app);
                } else {
                    // Waits 0 and 1 are handled here. An advance is only considered on a call that
                    // consumed no text, once effects are finished and the queue is within
                    // tefe_lock_cnt or the phase is KEY_DIR_MAX.
                    if (z == 0 && (app.efe_draw_flg == 0 || (app.efe_draw_flg & 128) != 0) && (shared_data.effect_req_cnt <= app.tefe_lock_cnt || shared_data.gamPha == KEY_DIR_MAX)) {
                        // An advance happens when select is held on a page with text, when
                        // automatic advance sees movement finished, or when an empty page's effect
                        // has ended and needs no key. The first advance shows the rest of the page
                        // at once, and the next one calls next_msg_set(app, 1).
                        if ((app.msg_null_flg == 0 && !app.mov_next_flg && (app.joyCnt & _KEY_DIR_SELECT) != 0) || (app.mov_next_flg && ((app.move_chr_cnt == 0) || (app.move_aft_eve != -1 && app.move_chr_cnt == 1))) || (app.msg_null_flg == 1 && (app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait == 0)) {
                            // A finished effect that needs no key also shows the page in full, so
                            // the same call goes straight to loading the next message.
                            if ((app.efe_draw_flg & 128) != 0 && app.efe_draw_key_wait == 0) {
                                app.scr_msg_put_cnt = app.scr_msg_cnt_max;
                            }
                            app.mov_next_flg = false;
                            if (app.scr_msg_put_cnt < app.scr_msg_cnt_max) {
                                app.scr_msg_put_cnt = app.scr_msg_cnt_max;
                            } else {
                                next_msg_set(app, 1);
                            }
                        } else {
                            // Without an advance, typing moves on by scr_msg_cnt_add per call once
                            // not_flip_cnt is 0. It stops at the target, and save setting 6 equal
                            // to 2 shows the page at once.
                            if (shared_data.not_flip_cnt == 0) {
                                app.scr_msg_put_cnt += app.scr_msg_cnt_add;
                            }
                            if (app.scr_msg_put_cnt > app.scr_msg_cnt_max || shared_data.sys_save[6] == 2) {
                                app.scr_msg_put_cnt = app.scr_msg_cnt_max;
                            }
                        }
                    } else {
                        // The same typing step runs while effects block advancing, and with
                        // automatic advance the blocking effect is driven or cleared here as well.
                        if (shared_data.not_flip_cnt == 0) {
                            app.scr_msg_put_cnt += app.scr_msg_cnt_add;
                        }
                        if (app.scr_msg_put_cnt > app.scr_msg_cnt_max || shared_data.sys_save[6] == 2) {
                            app.scr_msg_put_cnt = app.scr_msg_cnt_max;
                        }
                        if (app.mov_next_flg && app.efe_draw_flg != 0) {
                            if ((app.efe_draw_flg & 128) == 0) {
                                disp_efe_ctrl(app);
                            } else {
                                app.efe_draw_flg = 0;
                            }
                        }
                    }
                }
            }
            // v is the return value: 1 for the message half, and 0 when the interpreter below runs
            // instead.
            v = 1;
        } else {
            // The interpreter runs opcodes until one opens a message (scr_msg_idx becomes a valid
            // index) or sets chk to give up the rest of the call. uin_sindo is reset so a new
            // prompt starts with no depth.
            chk = 0;
            app.uin_sindo = 0;
            do {
                // The opcode uses one index step, and each operand slot after it uses two, which
                // is why the advances below are 2, 4, 6 and so on. Jump targets and work addresses
                // are always read with form 2, and the third argument picks the form for every
                // read.
                op = get_scr_code(app, app.scr_idx++, 0);
                switch (op) {
                    case 23:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        // Clearing a flag is always allowed, and so are flags outside 230–399.
                        // Setting one of those flags to a nonzero value needs flg_eve_sys_set_chk
                        // to pass for its offset from 230.
                        if (j == 0 || i < 230 || i >= 400 || flg_eve_sys_set_chk(app, i - 230)) {
                            app.scr_flg[i] = (sbyte)j;
                        }
                        // Setting flag 1 also turns the event character's direction back by one
                        // step, wrapping 0 to 3.
                        if (i == 1) {
                            app.gchr_muki[app.eve_chr_num]--;
                            if (app.gchr_muki[app.eve_chr_num] < 0) {
                                app.gchr_muki[app.eve_chr_num] = 3;
                            }
                        } else if (i == KEY_SENSOR_INIT && j == 1 && app.scr_flg[KEY_DIR_25] == 1) {
                            app.scr_flg[KEY_DIR_27] = app.gchr_muki[app.plyIdx];
                        } else if (i == 58 && j == 1 && app.scr_flg[KEY_DIR_25] == 2) {
                            app.scr_flg[KEY_DIR_28] = app.gchr_muki[app.plyIdx];
                        } else if (i == KEY_DIR_25 && j == 2) {
                            if (airship_typ_get(app) == 3) {
                                app.scr_flg[KEY_DIR_25] = 4;
                            }
                            if (kakoi_hit_chk(app, 2) > 0) {
                                app.air_ship_ofy = 0;
                                app.air_ship_addy = KEY_DIR_0;
                                if (app.scr_flg[KEY_DIR_25] == 4) {
                                    app.scr_flg[KEY_DIR_25] = 3;
                                }
                                bgm_req(app, 9);
                            }
                        }
                        app.scr_idx += 4;
                        // Any flag other than KEY_DIR_24 marks that characters should be rebuilt
                        // when opcode 0 ends the run.
                        if (i != KEY_DIR_24) {
                            app.chrMakChk = true;
                        }
                        break;
                    case 24:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        // Variable KEY_DIR_0 is handled specially. Value 2 is kept, 3 becomes
                        // random in 0..variable 298 (with 2 there, srnd % 3 gives 0–2), 14 becomes
                        // 30000 plus the first parameter, and any other value becomes 0.
                        if (i == KEY_DIR_0) {
                            if (j == 2) {
                                // Direction is input from event flg directly
                            } else if (j == 3) {
                                j = (srnd(app) % (app.scr_hensu[298] + 1));
                            } else if (j == 14) {  // enemy id
                                j = 30000 + app.makParDat[0];
                            } else {
                                j = 0;
                            }
                        }
                        app.scr_hensu[i] = (short)j;
                        if (i == 278) {  // Set event to display on board
                            if (j == 0) {  // Map search
                                // The map-search case stores 9999 in variable 275 before running
                                // eve_msg_go_chk_sub. It then sets flag 230 + map_msg_eve when
                                // that index is below 2000 and flg_eve_sys_set_chk allows it.
                                li = 9999;
                                app.scr_hensu[275] = (short)li;
                                eve_msg_go_chk_sub(app, (short)li);
                                if (li == 9999) {
                                    lv = 230 + app.map_msg_eve;
                                        if(lv < 2000 && flg_eve_sys_set_chk(app, lv-230)){
                                            app.scr_flg[lv] = 1;
                                        }
                                    }
                            } else if (j == 1) { // Scripted
                                eve_msg_go_chk(app);
                            } else if (j == 2) {
                                eve_msg_go_chk_sub(app, app.scr_hensu[275]);
                            }
                        } else if (i == 275 && j == 9998) {
                            // Writing 9998 to variable 275 replaces it with the chk_event result
                            // for variable 1090. Writing variable 301 rebuilds the shop menu from
                            // the new value and the first parameter.
                            app.scr_hensu[275] = chk_event(app, 0, app.scr_hensu[1090]);
                        } else if (i == 301) {
                            shop_menu_make(app, app.scr_hensu[301], app.makParDat[0]);
                        }
                        app.scr_idx += 4;
                        app.chrMakChk = true;
                        break;
                    case 25:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        k = get_scr_code(app, app.scr_idx + 4, 2);
                        // Jumps to the third operand when the flag equals the value. Otherwise it
                        // steps over the 6 operand units.
                        if (app.scr_flg[i] == j) {
                            app.scr_idx = k;
                        } else {
                            app.scr_idx += 6;
                        }
                        break;
                    case 26:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        k = get_scr_code(app, app.scr_idx + 4, 1);
                        li = get_scr_code(app, app.scr_idx + 6, 2);
                        // chk_hensu receives the operands in the order (second, third, first), and
                        // a nonzero result takes the jump.
                        if (chk_hensu(app, j, k, i) != 0) {
                            app.scr_idx = li;
                        } else {
                            app.scr_idx += 8;
                        }
                        break;
                    case 27:
                    case 28:
                        i = get_scr_code(app, app.scr_idx, 2);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        // Copies a flag or a variable, depending on the opcode, into the work
                        // address given by the first operand.
                        if (op == KEY_DIR_15) {
                            j = app.scr_flg[j];
                        } else {
                            j = app.scr_hensu[j];
                        }
                        set_scr_work(app, i, j);
                        app.scr_idx += 4;
                        break;
                    case 22:
                    case 37:
                        // Starts message i with key j. A value over 65535 left in scr_work32 by
                        // opcode 38 replaces j and is used once. The message is cleared only when
                        // the lookup found it, and a found message also ends the interpreter loop.
                        shared_data.joy_wait = 3;
                        i = get_scr_code(app, app.scr_idx, op == KEY_DIR_10 ? 2 : 1);
                        if (app.scr_work32 != 0) {
                            j = app.scr_work32;
                            app.scr_work32 = 0;
                        } else {
                            j = get_scr_code(app, app.scr_idx + 2, 1);
                        }
                        app.scr_msg_idx = chk_scr_msg(app, i, j);
                        if (app.scr_msg_idx != -1) {
                            scr_msg_clr(app);
                        }
                        app.scr_idx += 4;
                        break;
                    case 21:
                    case 32:
                        // Stores the second operand at the work address. The opcode decides the
                        // form used to read the value.
                        j = get_scr_code(app, app.scr_idx + 2, op == KEY_DIR_9 ? 1 : 2);
                        i = get_scr_code(app, app.scr_idx, 2);
                        set_scr_work(app, i, j);
                        app.scr_idx += 4;
                        break;
                    case 9:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        // Cases 9–14 compare the two values and jump when the test holds, or step
                        // 6 units. Case 11 with 3 and 5 jumps, because 3 < 5.
                        if (i == j) {
                            app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
                        } else {
                            app.scr_idx += 6;
                        }
                        break;
                    case 10:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        if (i != j) {
                            app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
                        } else {
                            app.scr_idx += 6;
                        }
                        break;
                    case 11:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        if (i < j) {
                            app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
                        } else {
                            app.scr_idx += 6;
                        }
                        break;
                    case 12:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        if (i > j) {
                            app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
                        } else {
                            app.scr_idx += 6;
                        }
                        break;
                    case 13:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        if (i <= j) {
                            app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
                        } else {
                            app.scr_idx += 6;
                        }
                        break;
                    case 14:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        if (i >= j) {
                            app.scr_idx = get_scr_code(app, app.scr_idx + 4, 2);
                        } else {
                            app.scr_idx += 6;
                        }
                        break;
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                        i = get_scr_code(app, app.scr_idx, 1);
                        // The first slot is read twice: as a value to compute with, and as the
                        // address to write back to. Division and remainder by 0 give 0 instead of
                        // throwing. 17 and 5 give 3 for case 18 and 2 for case 19.
                        li = get_scr_code(app, app.scr_idx, 2);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        switch (op) {
                            case 15:
                                i += j;
                                break;
                            case 16:
                                i -= j;
                                break;
                            case 17:
                                i *= j;
                                break;
                            case 18:
                                if (j == 0) {
                                    i = 0;
                                } else {
                                    i /= j;
                                }
                                break;
                            case 19:
                                if (j == 0) {
                                    i = 0;
                                } else {
                                    i %= j;
                                }
                                break;
                        }
                        set_scr_work(app, li, i);
                        app.scr_idx += 4;
                        break;
                    case 255:
                        app.scr_idx += 2;
                        break;
                    case 0:
                        // Opcode 0 ends the run. If a flag or variable write asked for a character
                        // rebuild and variable 1 is set, char_make_ctrl runs when scr_action_chk
                        // finds a match.
                        if (app.chrMakChk && app.scr_hensu[1] != 0) {
                            if (scr_action_chk(app, app.scr_hensu[1], tbl_make_base[0], tbl_make_makFlg[0]) >= 0) {
                                char_make_ctrl(app);
                            }
                            app.chrMakChk = false;
                        }
                        chk = 1;
                        break;
                    case 4:
                        // Jump table: ht is the table start and the value read at address id picks
                        // the entry, which is two units wide. With ht 100 and a value of 3, the
                        // target is read from 106.
                        ht = get_scr_code(app, app.scr_idx, 2);
                        id = get_scr_code(app, app.scr_idx + 2, 2);
                        my = get_scr_code(app, id, 1);
                        ht += my * 2;
                        app.scr_idx = get_scr_code(app, ht, 2);
                        break;
                    case 1:
                        app.scr_idx = get_scr_code(app, app.scr_idx, 2);
                        break;
                    case 35:
                        // Same table lookup as opcode 4, but scr_idx + 4 is pushed as the return
                        // point first. The stack holds at most 7 entries, and the call only
                        // happens while there is room.
                        if (app.ret_cnt < 7) {
                            ht = get_scr_code(app, app.scr_idx, 2);
                            id = get_scr_code(app, app.scr_idx + 2, 2);
                            my = get_scr_code(app, id, 1);
                            ht += my * 2;
                            app.ret_idx[app.ret_cnt++] = app.scr_idx + 4;
                            app.scr_idx = get_scr_code(app, ht, 2);
                        }
                        break;
                    case 29:
                    case 30:
                        if (app.ret_cnt < 7) {
                            // Calls a subroutine after pushing scr_idx + 2, which is the opcode
                            // after the target operand. The opcode decides how the target is read.
                            app.ret_idx[app.ret_cnt++] = app.scr_idx + 2;
                            app.scr_idx = get_scr_code(app, app.scr_idx, op == KEY_DIR_17 ? 2 : 1);
                        }
                        break;
                    case 31:
                        // Returns to the most recent pushed address. With an empty stack nothing
                        // happens and execution continues after the opcode.
                        if (app.ret_cnt > 0) {
                            app.scr_idx = app.ret_idx[--app.ret_cnt];
                        }
                        break;
                    case 2:
                        shared_data.joy_wait = 3;
                        // Opens a message at an absolute data index without a lookup, which ends
                        // the interpreter loop.
                        app.scr_msg_idx = get_scr_code(app, app.scr_idx, 2);
                        app.scr_idx += 2;
                        scr_msg_clr(app);
                        break;
                    case 3:
                        tmp2 = get_scr_code(app, app.scr_idx, 1);
                        sp = tmp2;
                        // Stores the value at the work address, turning 0 into 1. A negative
                        // address means nothing is stored.
                        if (sp == 0) {
                            tmp2 = 1;
                        }
                        i = get_scr_code(app, app.scr_idx + 2, 2);
                        if (i >= 0) {
                            set_scr_work(app, i, tmp2);
                        }
                        app.scr_idx += 4;
                        break;
                    case 6:
                    case 7:
                    case 8:
                        k = get_scr_code(app, app.scr_idx, 2);
                        app.scr_idx += 2;
                        // Opcodes 6–8 use the matching entries of tbl_make_base and
                        // tbl_make_makFlg. A match index of 0 or more is moved past by one to
                        // reach that entry's data.
                        w = tbl_make_base[op - 6];
                        i = scr_action_chk(app, k, w, tbl_make_makFlg[op - 6]);
                        if (i >= 0) {
                            i++;
                            switch (op) {
                                case 6:
                                    char_make_ctrl(app);
                                    break;
                                case 7:
                                    // Opcode 7 reads the message type into variable 3. When the
                                    // player's gchr_flg is 0 and the type is 4 or KEY_DIR_10,
                                    // characters are rebuilt and the run stops.
                                    app.scr_hensu[3] = (short)get_byte_code(app, i);
                                    if (app.gchr_flg[app.plyIdx] == 0) {
                                        if (app.scr_hensu[3] == 4 || app.scr_hensu[3] == KEY_DIR_10) {
                                            char_make_ctrl(app);
                                            chk = 1;
                                        }
                                    }
                                    break;
                                case 8:
                                    app.scr_msg_idx = get_scr_code(app, i, 2);
                                    break;
                            }
                        }
                        break;
                    case 33:
                        // Warp. With the player at 0 HP only the operand is skipped. An operand of
                        // 99 gives worpFlg 1 and anything else gives 2.
                        worp_chr_clr(app);
                        if (app.gchr_hp[app.plyIdx] == 0) {
                            app.scr_idx += 2;
                            break;
                        }
                        efe_wait_set(app, 1);
                        i = get_scr_code(app, app.scr_idx, 1);
                        app.worpPosX = -1;
                        if (i == 99) {
                            app.worpFlg = 1;
                        } else {
                            app.worpFlg = 2;
                        }
                        // The parameter count picks the warp form. One parameter either sets
                        // variable 6 to 3 (ids 192–196) or names a map. More than three give
                        // position, facing and map. Three move the character right away. None
                        // build the map from variables 299 and 300, so 2 and 1 give (2 << 2) + 1 =
                        // 9.
                        if (app.makParCnt == 1) {
                            switch (app.makParDat[0]) {
                                case 192:
                                case 193:
                                case 194:
                                case 195:
                                case 196:
                                    app.scr_hensu[6] = 3;
                                    break;
                                default:
                                    app.worpMap = app.makParDat[0];
                                    app.scr_hensu[6] = 6;
                                    break;
                            }
                        } else if (app.makParCnt > 3) {
                            app.worpPosX = app.makParDat[0];
                            app.worpPosY = app.makParDat[1];
                            app.worpMuki = (sbyte)app.makParDat[2];
                            app.worpMap = app.makParDat[3];
                            app.scr_hensu[6] = 6;
                        } else if (app.makParCnt == 3) {
                            chara_worp(app, (short)app.makParDat[0], (short)app.makParDat[1], (sbyte)app.makParDat[2]);
                            if (app.scr_tobi_flg != 0) {
                                app.scr_tobi_flg = 2;
                            }
                        } else if (app.makParCnt == 0) {
                            app.worpMap = (app.scr_hensu[299] << 2) + app.scr_hensu[300];
                            app.scr_hensu[6] = 6;
                        }
                        app.scr_idx += 2;
                        break;
                    case 34:
                        i = get_scr_code(app, app.scr_idx, 2);
                        // If chr_mov_ctrl reports the move still running, the index goes back to
                        // the opcode and the run stops, so the same move opcode runs again next
                        // call.
                        if (chr_mov_ctrl(app, i)) {
                            app.scr_idx += 2;
                        } else {
                            app.scr_idx--;
                            chk = 1;
                        }
                        break;
                    case 36:
                        i = get_scr_code(app, app.scr_idx, 1);
                        j = get_scr_code(app, app.scr_idx + 2, 1);
                        app.item_chk_cnt = get_scr_code(app, app.scr_idx + 4, 1);
                        // Item check result goes into flag 1. A first operand of 0xFFFF skips the
                        // check but still sets item_chk_cnt.
                        if (i != 0xFFFF) {
                            app.scr_flg[1] = (sbyte)item_chk(app, i, j);
                        }
                        app.scr_idx += 6;
                        break;
                    case 38:
                        i = get_scr_code(app, app.scr_idx, 1);
                        if (i == 6666) { // Short-cut to set CI number on script
                            i = get_scr_code(app, app.scr_idx, 2);
                            // The 6666 shortcut writes 20000 + high byte × 1000 + low byte of
                            // variable 288. 0x0203 gives 20000 + 2000 + 3 = 22003.
                            j = 20000 + ((app.scr_hensu[288] >> 8) & 0xFF) * 1000 + (app.scr_hensu[288] & 0xFF);
                            set_scr_work(app, i, j);
                            app.scr_idx += 2;
                        } else {
                            i = get_scr_code(app, app.scr_idx, 2);
                            j = app.scr_hensu[10];
                            if (j == 200) {
                                j = 0;
                            }
                            sbtWork = 1;
                            // With four or more parameters, the fourth picks the gate. At 0 the
                            // flag named by the third parameter must be clear. Otherwise that flag
                            // must be 1, 2 or 4. A closed gate gives 8888.
                            if (app.makParCnt >= 4) {
                                if (app.makParDat[3] == 0) {
                                    if (app.scr_flg[app.makParDat[2]] != 0) {
                                        sbtWork = 0;
                                    }
                                } else if (app.scr_flg[app.makParDat[2]] != 1 &&
                                    app.scr_flg[app.makParDat[2]] != 2 &&
                                    app.scr_flg[app.makParDat[2]] != 4) {
                                    sbtWork = 0;
                                }
                            }
                            if (sbtWork != 0) {
                                // With three or more parameters the id is 30000 + first × 10000 +
                                // second × 100 + third % 100, so 1, 2, 345 gives 40245. With
                                // fewer, the base is variable 10 (200 read as 0) or the second
                                // parameter, taken mod 1000, plus first × 1000. Two parameters 5
                                // and 1234 give 5234.
                                if (app.makParCnt >= 3) {
                                    j = app.makParDat[2] % 100;
                                    j += 30000 + app.makParDat[0] * 10000 + app.makParDat[1] * 100;
                                } else {
                                    if (app.makParCnt >= 2) {
                                        j = app.makParDat[1];
                                    }
                                    j %= 1000;
                                    if (app.makParCnt >= 1) {
                                        j += app.makParDat[0] * 1000;
                                    }
                                }
                            } else {
                                j = 8888;
                            }
                            // Ids that do not fit in 16 bits are held in scr_work32 for the next
                            // message opcode instead of being written to work. It is cleared first
                            // so no earlier id is left over.
                            app.scr_work32 = 0;
                            if (j > 65535) {
                                app.scr_work32 = j;
                            } else {
                                set_scr_work(app, i, j);
                            }
                            app.scr_idx += 2;
                        }
                        break;
                    case 39:
                        i = get_scr_code(app, app.scr_idx, 2);
                        // Opens the treasure found by chkChrHit, whose triple of parameters gives
                        // kind, number and amount. Without a hit only the operand is skipped.
                        if (app.chkChrHit >= 0) {
                            li = -1;
                            kakoi = app.makParDat[app.chkChrHit * 3] & 0xFF;
                            num = app.makParDat[app.chkChrHit * 3 + 1] & 0xFF;
                            num2 = app.makParDat[app.chkChrHit * 3 + 2] & 0xFF;
                            // Kind 5 is gold, paid as amount × number and added to the value read
                            // with sint_get from variable 308. Totals up to 99999999 are stored
                            // and set flag 2 to 1. A larger total is dropped and sets flag 2 to 2.
                            if (kakoi == 5) {
                                num2 *= num;
                                num3 = sint_get(app, app.scr_hensu, 308);
                                num3 += num2;
                                if (num3 <= 99999999) {
                                    sint_set(app, app.scr_hensu, 308, num3);
                                    app.scr_flg[2] = 1;
                                } else {
                                    app.scr_flg[2] = 2;
                                }
                                if (japan) {
                                    app.code_put_work_str[0] = string.Format("{0} GOLD", num2);
                                } else {
                                    app.code_put_work_str[0] = string.Format("{0} Gold", num2);
                                }
                                app.code_put_work[0] = 1;
                            } else {
                                // Other kinds name an item as item_base_tbl[kind] + number.
                                // item_chk with 2 runs for it, and its name and amount are kept
                                // for the message.
                                li = item_base_tbl[kakoi] + num;
                                app.item_col_idx2 = item_icon_ptn_get(app, li);
                                app.item_col_idx = 10 + kakoi;
                                item_chk(app, li, 2);
                                if (japan) {
                                    app.code_put_work_str[0] = item_nam_tbl[li];
                                } else {
                                    app.code_put_work_str[0] = e_item_nam_tbl[li];
                                }
                                app.code_put_work[0] = num2;
                            }
                            app.scr_hensu[318] = (short)app.code_put_work[0];
                            // Unless the gold total was dropped, the open sound plays. The chest's
                            // slot num4 comes from its place after tboxIdx plus the map's item
                            // base, and it is marked in the bitfield at variable 319 + 2 × map.
                            // This happens only while the slot is below KEY_DIR_20 and within the
                            // map's chest count.
                            if (app.scr_flg[2] != 2) {
                                snd_req_sub(app, 11, 1);
                                num3 = app.eve_chr_num;
                                num = get_map_item_num(app, app.scr_hensu[299], app.scr_hensu[300]);
                                num4 = num3 - app.tboxIdx + num;
                                num2 = get_map_item_cnt(app, app.scr_hensu[299], app.scr_hensu[300]);
                                if (num4 < KEY_DIR_20 && num2 > 0 && num3 - app.tboxIdx < num2) {
                                    sint_bit_set(app, app.scr_hensu, 319 + app.scr_hensu[299] * 2, 2, num4 + 1, 1);
                                    Update_Counter(app, 1105, 1);
                                    tbx_open_set(app, num3);
                                    mini_map_point_set(app, app.gchr_x[num3], app.gchr_y[num3], app.gchr_atr_size_x[num3], app.gchr_atr_size_y[num3], -1);
                                }
                            }
                            app.scr_tbox_msg_flg = 1;
                            // The work address receives the item id, or −1 for gold, because li
                            // keeps its starting value in that case.
                            j = li;
                            set_scr_work(app, i, j);
                        }
                        app.scr_idx += 2;
                        break;
                    case 40:
                        i = get_scr_code(app, app.scr_idx, 2);
                        // Table lookup as in opcode 4, but the entry is stored at the work address
                        // instead of being jumped to.
                        ht = get_scr_code(app, app.scr_idx + 2, 2);
                        id = get_scr_code(app, app.scr_idx + 4, 2);
                        my = get_scr_code(app, id, 1);
                        ht += my * 2;
                        j = get_scr_code(app, ht, 2);
                        set_scr_work(app, i, j);
                        app.scr_idx += 6;
                        break;
                    case 41:
                        j = get_scr_code(app, app.scr_idx, 1);
                        // Copies the given parameter only when it exists. Otherwise the work
                        // address is left as it was.
                        if (app.makParCnt > j) {
                            i = get_scr_code(app, app.scr_idx + 2, 2);
                            set_scr_work(app, i, app.makParDat[j]);
                        }
                        app.scr_idx += 4;
                        break;
                    case 42:
                        i = get_scr_code(app, app.scr_idx, 1);
                        // The first run starts the effect and goes back to the opcode. Later runs
                        // drive disp_efe_ctrl and go back again until it returns true, and then
                        // the 10 operand units are skipped and the effect is cleared.
                        if (app.efe_draw_flg == 0) {
                            j = get_scr_code(app, app.scr_idx + 2, 1);
                            li = get_scr_code(app, app.scr_idx + 4, 1);
                            lv = get_scr_code(app, app.scr_idx + 6, 1);
                            mx = get_scr_code(app, app.scr_idx + 8, 1);
                            efe_set(app, i, j, li, lv, mx);
                            app.scr_idx--;
                            chk = 1;
                        } else if (disp_efe_ctrl(app)) {
                            app.scr_idx += 10;
                            app.efe_draw_flg = 0;
                        } else {
                            app.scr_idx--;
                            chk = 1;
                        }
                        break;
                    case 45:
                        i = get_scr_code(app, app.scr_idx, 1);
                        // 5555 takes the sound number from the low byte of the first parameter.
                        // Numbers of KEY_DIR_23 or more are not played.
                        if (i == 5555) {  // Direct input of Sound effect
                            i = app.makParDat[0] & 0xFF;
                        }
                        if (i < KEY_DIR_23) {
                            snd_req_sub(app, i, 1);
                        }
                        app.scr_idx += 2;
                        break;
                    case 43:
                        i = get_scr_code(app, app.scr_idx, 1);
                        // 9999 stops sound, and any other value requests that music.
                        if (i == 9999) {
                            snd_stop(app, 0);
                        } else {
                            bgm_req(app, i);
                        }
                        app.scr_idx += 2;
                        break;
                    case 44:
                        app.scr_idx += 2;
                        break;
                    default:
                        break;
                }
            } while (app.scr_msg_idx == -1 && chk == 0);
            // Flag KEY_DIR_23 is cleared at the end of every interpreter run.
            app.scr_flg[KEY_DIR_23] = 0;
        }
        return v;
    }
}
