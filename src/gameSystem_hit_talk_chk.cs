public partial class gameSystem
{
    /// <summary>
    /// Tests whether character num can step to top-left (x,y) in direction vec. It samples two
    /// corner points (three when vec is 4 or more) from move_point_tbl and, for each point, checks
    /// the map cell, the floor-height change, special terrain shapes, other characters and warps. A
    /// result of atrWlk[1] or more, or one with bit 0x2000 set, means blocked. 63 means the sampled
    /// points land on different floor levels. Only a passing check with mod 0 commits the new
    /// corner heights.
    /// </summary>
    private int mov_hit_chk(GameLib app, int num, short x, short y, sbyte vec, int mod)
    {
        int cnt, p;

        int x1, y1, cx, cy, mx, my;
        int[] map_flo = new int[3];
        int[] obj_mem = new int[3];

        int sby, nt, hig_flg;
        int rt;

        int ret;

        // Move type 5 skips every check and always reports 0, which is below the blocking code.
        if (app.gchr_move_type[num] == 5) return 0;

        cnt = 2;
        if (vec >= 4) cnt = 3;

        // sby and nt are size minus one, so adding them reaches the last pixel inside the box
        // rather than the next one; a width of 40 gives an offset of 39.
        sby = app.gchr_atr_size_x[num] - 1;
        nt = app.gchr_atr_size_y[num] - 1;

        ret = hig_flg = 0;

        // hig_flg turns off the height-difference rejection below, so move type 11 ignores floor
        // steps.
        if (app.gchr_move_type[num] == 11) {
            hig_flg = 1;
        }

        for (p = 0; p < cnt; p++)
        {
            x1 = x;
            y1 = y;
            // cx,cy get the same corner offset applied to the current object position, so hedge
            // and L checks can sweep from the corner's present spot to its target.
            cx = app.gchr_object_x[num];
            cy = app.gchr_object_y[num];

            // The table value picks the corner: 1 adds the width offset, 2 the height offset, 3
            // both, and any other value keeps the top-left point.
            switch (move_point_tbl[vec][p])
            {
                case 1:		/* 右中 */
                    x1 += sby;
                    cx += sby;
                    break;

                case 2:		/* 下中 */
                    y1 += nt;
                    cy += nt;
                    break;

                case 3:		/* 右下 */
                    x1 += sby;
                    cx += sby;
                    y1 += nt;
                    cy += nt;
                    break;
            }

            /* マス目座標へ変換 */
            mx = x1 / 60;
            // With 60-pixel cells, x1=130 gives mx=2.
            my = y1 / 60;

            /* マップ照合 */
            if (x1 < 0 || y1 < 0 || map_over_chk(app, num, mx, my))
            {
                // Negative coordinates are tested separately because integer division maps -1 to
                // cell 0. Off-map points count as blocked with the atrWlk[1] code and end the
                // scan.
                ret = app.atrWlk[1];

                break;
            }

            // obj_mem keeps each point's attribute for the height rule below and for the floor
            // comparison after the loop.
            ret = obj_mem[p] = map_hit_get(app, num, mx, my);

            // The low 4 bits of map_dat_height hold the cell's floor level.
            int tblcnt = app.map_dat_height[mx][my] & 0x0f;
            {
                // map_flo starts as the level this corner stands on now and is replaced only when
                // a one-level step is allowed.
                map_flo[p] = app.gchr_height[num][move_point_tbl[vec][p]];
                if (map_flo[p] != tblcnt && hig_flg == 0)
                {
                    // A negative difference means the target cell is higher; the attribute is then
                    // re-read from the corner's current cell. Example: corner level 2, target
                    // level 3 gives -1 and then 1. The step is allowed only if that attribute lies
                    // in [atrWlkStiStart, atrWlk[23]), and map_flo then becomes 3. Any other
                    // difference blocks.
                    tblcnt = map_flo[p] - tblcnt;
                    if (tblcnt < 0)
                    {
                        obj_mem[p] = map_hit_get(app, num, cx / 60, cy / 60);

                        tblcnt *= -1;
                    }
                    if (tblcnt == 1 && (obj_mem[p] >= app.atrWlkStiStart && obj_mem[p] < app.atrWlk[23]))
                    {
                        map_flo[p] = (sbyte)(app.map_dat_height[mx][my] & 0x0f);
                    }
                    else ret = app.atrWlk[1];
                }
            }

            // Character type 4 is stopped by any attribute below atrWlk[23], flagged with 0x2000.
            if (app.gchr_char_type[num] == 4 && ret < app.atrWlk[23])
            {
                ret |= 0x2000;
                break;
            }

            // Codes above atrWlk[22] are shaped tiles, split by rising thresholds into hedge (up
            // to atrWlk[8..11]), L (up to atrWlk[15]) and block (up to atrWlk[19]) ranges.
            if (ret > app.atrWlk[22])
            {		/* 特殊地形 */
                int makeatrIdx = app.atrWlk[11];
                // If atrWlk[11] is zero, the hedge range's upper bound falls back to atrWlk[10],
                // then atrWlk[9], taking the first nonzero one.
                if (makeatrIdx == 0)
                {
                    for (int chkIdx = 10; makeatrIdx == 0 && chkIdx > 8; chkIdx--)
                    {
                        makeatrIdx = app.atrWlk[chkIdx];
                    }
                }
                // A shape checker returns -1 when the point misses the solid part of the tile.
                // Masking then keeps only bit 0x2000, which drops the terrain code so the blocking
                // test below does not fire.
                if (ret <= makeatrIdx && app.atrCnt_hedge_hit > 0)
                {
                    if (hedge_hit_chk(app, ret, move_point_tbl[vec][p], cx, cy, x1, y1, mx, my) < 0)
                        ret &= 0x2000;
                }
                else if (ret <= app.atrWlk[15] && app.atrCnt_L_hit > 0)
                {	/* Lの字 */
                    if (L_hit_chk(app, ret, move_point_tbl[vec][p], cx, cy, x1, y1, mx, my) < 0)
                        ret &= 0x2000;
                }
                else if (ret <= app.atrWlk[19] && app.atrCnt_blk_hit > 0)
                {
                    // The block check receives the whole target box (top-left plus size offsets)
                    // instead of one corner.
                    if (blk_hit_chk(app, ret, move_point_tbl[vec][p], x, y, sby, nt, mx, my) < 0)
                        ret &= 0x2000;
                }
            }

            if (ret >= app.atrWlk[1] || (ret & 0x2000) != 0)
            {
                // When a type-0 character is blocked at its first point on vec 0 to 3, the second
                // corner is also tested against characters and warps. A character there sets
                // ply_hit_mst and replaces ret with a bare 0x2000.
                if (app.gchr_char_type[num] == 0 && (ret & 0x2000) == 0 && p == 0 && vec <= 3)
                {
                    x1 = x; y1 = y;

                    switch (move_point_tbl[vec][1])
                    {
                        case 1:		/* 右中 */
                            x1 += sby;		/* 幅-1分補正 */
                            break;

                        case 2:		/* 下中 */
                            y1 += nt;	/* 高さ-1分補正 */
                            break;

                        case 3:		/* 右下 */
                            x1 += sby;		/* 幅-1分補正 */
                            y1 += nt;	/* 高さ-1分補正 */
                            break;
                    }

                    if (chr_hit_chk(app, num, (short)x1, (short)y1, 0) > 0)
                    {
                        app.ply_hit_mst = 1;
                        ret = 0x2000;
                    }
                    else if (gctrl_ex_worp_hit_chk(app, num, (short)x1, (short)y1) == 0)
                    {
                        ret |= 0x2000;
                    }
                }
                break;
            }

            // For type-1 characters not on move type 9, codes in [atrWlk[21], atrWlk[3]] block
            // unless atrWlk[3] is 0. The cobweb task at the cell's top-left pixel is then looked
            // up.
            if (app.gchr_char_type[num] == 1 && app.gchr_move_type[num] != 9 && app.atrWlk[21] <= ret && app.atrWlk[3] > 0 && ret <= app.atrWlk[3])
            {
                ret = app.atrWlk[1];

                COBWEB_TCB ctcb = pos_cobweb_tcb_get(app, mx * 60, my * 60);
                if (ctcb != null && ctcb.ptn_mem != -1)
                {
                    // A cobweb task whose ptn is already set returns atrWlk[23] at once, so no
                    // heights are committed.
                    if (ctcb.ptn != -1)
                    {
                        ret = app.atrWlk[23];
                        return ret;
                    }
                    // When gchr_spc is 0, the task's ptn is set from ptn_mem; the move still ends
                    // blocked with atrWlk[1].
                    if (app.gchr_spc[num] == 0)
                    {	/* 通常の亀 */
                        ctcb.ptn = ctcb.ptn_mem;
                    }
                }
                break;
            }

            // chr_hit_chk in mode 2 gives the index of the character hit, or a negative value when
            // none is hit. The player touching a type-1 character also raises ply_hit_mst.
            if ((rt = chr_hit_chk(app, num, (short)x1, (short)y1, 2)) >= 0)
            {
                if (num == app.plyIdx && app.gchr_char_type[rt] == 1)
                {
                    app.ply_hit_mst = 1;
                }
                ret |= 0x2000;
                break;
            }

            // A zero result from the warp check also marks this point as blocked.
            if (gctrl_ex_worp_hit_chk(app, num, (short)x1, (short)y1) == 0)
            {
                ret |= 0x2000;
                break;
            }
        }
        // This runs only when every sampled point passed.
        if (ret < app.atrWlk[1] && (ret & 0x2000) == 0)
        {
            for (p = 1; p < cnt; p++)
            {
                // If the first point and a later point both have codes of atrWlk[23] or more but
                // different floor levels, 63 is returned before any height is stored.
                if (app.atrWlk[23] <= obj_mem[0] && app.atrWlk[23] <= obj_mem[p] && map_flo[0] != map_flo[p])
                {
                    return 63;
                }
            }

            // Any nonzero mod makes the call a dry run that leaves gchr_height unchanged.
            if (mod == 0)
            {	/* 移動実行 */
                for (p = 0; p < cnt; p++)
                {
                    app.gchr_height[num][move_point_tbl[vec][p]] = (sbyte)map_flo[p];
                }
            }
        }
        // Bit 0x4000 is always cleared from the result.
        return ret & ~0x4000;
    }
    /// <summary>
    /// Resets all four corner heights of character num to the floor level of the cell containing
    /// (x,y). mov_hit_chk later reads these heights per corner. Example: (125,70) falls in cell
    /// (2,1).
    /// </summary>
    private void gchr_hig_get(GameLib app, int num, short x, short y)
    {
        int cnt;
        sbyte map_flo;

        map_flo = (sbyte)(app.map_dat_height[x / 60][y / 60] & 0x0f);

        for (cnt = 0; cnt < 4; cnt++)
        {
            app.gchr_height[num][cnt] = map_flo;
        }
    }

    /// <summary>
    /// Runs the search with no excluded character and the default distance. For modes other than
    /// 99, a result above 0 for characters 0 and 1 copies chr_eve_pos into their fall position. The
    /// sub-search writes chr_eve_pos only in mode 3, so other modes copy whatever it held before.
    /// </summary>
    private int talk_chk(GameLib app, int num, short x, short y, sbyte vec, int mode)
    {
        int ret = talk_chk_sub(app, num, x, y, vec, mode, -1, -1);

        if (mode != 99 && ret > 0 && num < 2)
        {
            app.chr_eve_pos_fall_x[num] = app.chr_eve_pos_x;
            app.chr_eve_pos_fall_y[num] = app.chr_eve_pos_y;
        }

        return ret;
    }
    /// <summary>
    /// Finds what character num can interact with at its edge points. Modes 3 and 99 match map
    /// cells by attribute range; the other modes look for characters. Candidates go into rx[point]
    /// as {id, x, y, kind}, where kind 0 is a cell, 1 a character and 2 the character in
    /// worp_chr_idx. The nearest candidate whose centre is within dist wins, then mode-specific
    /// filters may reject it. The result is that id or -1.
    /// </summary>
    private int talk_chk_sub(GameLib app, int num, short x, short y, sbyte vec, int mode, int not_chk, int dist)
    {
        int cnt, chk, tex, tey, tez, tew, tp;

        int x1, y1, mx, my, sy, ht, rw, rt, rty, rh;

        // rx[p][0] = -1 marks a point that produced no candidate.
        int[][] rx = new int[4][];

        int san, ss, sa, wcnt;

        int ex, ey;

        // chg_vec records the corner ids of accepted low-range cell hits in order, and 4 marks an
        // unused slot; two entries later choose the corner-rounding axis.
        sbyte[] chg_vec = new sbyte[4];

        int hit, eflg, flo_dis;

        int patt;


        for (cnt = 0; cnt < 4; cnt++)
        {
            rx[cnt] = new int[4];
        }

        x1 = y1 = 0;

        sy = app.gchr_atr_size_x[num] - 1;
        ht = app.gchr_atr_size_y[num] - 1;

        eflg = ss = wcnt = san = hit = 0;

        patt = flo_dis = -1;

        sa = 2;

        // Mode 1 probes one gchr_spd step ahead in vec, not at the given position.
        if (mode == 1)
        {
            x = (short)muki_pos_get2(app, 0, x, vec, app.gchr_spd[num]);
            y = (short)muki_pos_get2(app, 1, y, vec, app.gchr_spd[num]);
        }

        if (num == 0 && app.ply_efe_num == 1 && app.ply_efe_cnt > 0)
        {
            eflg = 1;
        }

        // Modes 3 and up, flag 0x8000 (set below when the player meets a stationary enemy) or the
        // active effect switch to all four corners along the facing direction, and measure
        // flo_dis.
        if (mode >= 3 || (app.gchr_flg[num] & 0x8000) != 0 || eflg != 0)
        {
            sa = 4;
            vec = (sbyte)(app.gchr_muki[num] & 3);

            flo_dis = mov_flo_dis_chk(app, num, 0, 0);
        }
        else if (vec >= 4 && mode != 0)
        {
            sa = 3;
        }

        for (cnt = 0; cnt < sa; cnt++)
        {
            tex = x;
            tey = y;

            rx[cnt][0] = -1;

            chg_vec[cnt] = 4;

            tp = (sa == 4 ? move_point_tbl2[vec & 3][cnt] : move_point_tbl[vec][cnt]);
            switch (tp)
            {
                case 1:		/* 右中 */
                    tex += sy;		/* 幅-1分補正 */
                    break;

                case 2:		/* 下中 */
                    tey += ht;	/* 高さ-1分補正 */
                    break;

                case 3:		/* 右下 */
                    tex += sy;		/* 幅-1分補正 */
                    tey += ht;	/* 高さ-1分補正 */
                    break;
            }
            mx = tex / 60;
            my = tey / 60;

            // An off-map point leaves rx[cnt][0] at -1, so it gives no candidate.
            if (mx < 0 || mx >= app.map_size_x || my < 0 || my >= app.map_size_y)
            {
                patt = 1;
            }
            else if (mode == 3 || mode == 99)
            {
                chk = map_hit_get(app, num, mx, my);

                if (chk <= 0)
                {
                    continue;
                }

                // Accepted codes lie in [atrWlk[21], atrWlk[7]]. When atrWlk[7] is 0, the upper
                // bound is atrWlk[3] or atrWlk[5].
                if ((chk >= app.atrWlk[21] && chk <= app.atrWlk[7]) ||
                        (app.atrWlk[7] == 0 && chk >= app.atrWlk[21] && (chk <= app.atrWlk[3] || chk <= app.atrWlk[5])))
                {
                    if (mode != 99)
                    {
                        // The probe becomes the character's centre, moved down by a quarter of its
                        // height. Mode 99 starts from the given x,y instead of the current
                        // position. ex and ey are then the horizontal and vertical gaps to the
                        // cell centre (cell*60+30).
                        tex = app.gchr_x[num] + (sy + 1) / 2;
                        tey = app.gchr_y[num] + (ht + 1) / 2;
                    }
                    else
                    {
                        tex = x + (sy + 1) / 2;
                        tey = y + (ht + 1) / 2;
                    }

                    tey += (ht + 1) / 4;

                    int ty = my * 60 + (60 / 2);
                    int tx = mx * 60 + (60 / 2);
                    ex = sub_dis_get2(app, tex, 0, tx, 0);
                    ey = sub_dis_get2(app, 0, tey, 0, ty);

                    // For codes up to atrWlk[3], a hit on the second point while a mid-range run
                    // is counted drops the first point's candidate. A positive flo_dis ends the
                    // scan.
                    if (chk <= app.atrWlk[3])
                    {
                        app.worp_on_flg = 1;
                        if (cnt == 1 && san > 0)
                        {
                            rx[0][0] = -1;
                        }

                        if (flo_dis > 0) break;

                        int gx, gy;
                        // The allowed gap is KEY_DIR_3 for characters 0 and 1 while now_mov_flg is
                        // set, and KEY_DIR_18 otherwise.
                        if (num < 2)
                        {
                            if (app.now_mov_flg > 0)
                            {
                                gx = gy = KEY_DIR_3;
                            }
                            else
                            {
                                gx = gy = KEY_DIR_18;
                            }
                        }
                        else
                        {
                            gx = gy = KEY_DIR_18;
                        }

                        // Once one such cell is taken (wcnt>0), later points are accepted
                        // regardless of distance.
                        if ((ex <= gx && ey <= gy) || wcnt > 0)
                        {
                            chg_vec[ss] = (sbyte)tp;
                            ss++;

                            rx[cnt][0] = chk;
                            rx[cnt][1] = mx;
                            rx[cnt][2] = my;
                            rx[cnt][3] = 0;

                            hit = 1;
                            wcnt++;

                            // If the player's first hit comes on a later point, it counts twice:
                            // wcnt goes 0, 1, 2.
                            if (num == app.plyIdx && cnt > 0 && wcnt < 2) wcnt++;
                        }
                    }

                    else if (chk <= app.atrWlk[5])
                    {
                        // For codes in (atrWlk[3], atrWlk[5]], a first-point hit with fewer than
                        // four samples restarts the loop with four corners; cnt=-1 becomes 0 after
                        // the increment. Later, only a run from the first point counts in san, and
                        // a gap resets san and clears hit unless a low-range cell was taken.
                        if (cnt == 0 && sa != 4)
                        {
                            if (vec >= 4) vec = (sbyte)(app.gchr_muki[num] & 0x3);
                            sa = 4; cnt = -1;
                        }
                        else if (cnt == 0 || san > 0)
                        {
                            rx[cnt][0] = chk;
                            rx[cnt][1] = mx;
                            rx[cnt][2] = my;
                            rx[cnt][3] = 0;
                            hit = 1;
                            san++;
                        }
                        else
                        {
                            if (wcnt == 0) hit = 0;
                            san = 0;
                        }
                    }
                    else if (chk <= app.atrWlk[7])
                    {

                        // For codes in (atrWlk[5], atrWlk[7]], mode 3 with warp_chk_flg allows a
                        // KEY_DIR_12 horizontal and KEY_DIR_28 vertical gap; otherwise KEY_DIR_4
                        // is allowed on both axes. A match ends the scan.
                        if (mode == 3 && warp_chk_flg != 0)
                        {
                            if (ex <= KEY_DIR_12 && ey <= KEY_DIR_28)
                            {
                                rx[cnt][0] = chk;
                                rx[cnt][1] = mx;
                                rx[cnt][2] = my;
                                rx[cnt][3] = 0;
                                hit = 1;
                                break;
                            }
                        }
                        else if (ex <= KEY_DIR_4 && ey <= KEY_DIR_4)
                        {
                            rx[cnt][0] = chk;
                            rx[cnt][1] = mx;
                            rx[cnt][2] = my;
                            rx[cnt][3] = 0;
                            hit = 1;
                            break;
                        }
                    }
                }
            }
            else if (mode != 99)
            {	/* プレイヤー用 */

                // worp_ret is reset first, so kind 2 is set only if a search call in this pass
                // changed it and worp_chr_idx names the same character.
                app.worp_ret = -1;


                // Mode 0, or a cell whose map_data has bit 0x2000, uses the index search. There,
                // mode 0 accepts only types 2 and 9, other modes accept only other types, and the
                // target must pass chk_scr_area.
                if (mode == 0 || (app.map_data[mx][my] & 0x2000) != 0)
                {
                    chk = gctrl_chr_idx_search(app, num, (short)tex, (short)tey, 0x80 | mode);
                    if (chk != -1)
                    {
                        if ((mode != 0 && app.gchr_char_type[chk] != 2 && app.gchr_char_type[chk] != 9) ||
                            (mode == 0 && (app.gchr_char_type[chk] == 2 || app.gchr_char_type[chk] == 9)))
                        {
                            if (chk_scr_area(app, chk, app.gchr_x[chk], app.gchr_y[chk], 0, 0))
                            {
                                hit = 1;

                                rx[cnt][3] = 1;
                                if (app.worp_ret != -1 && app.worp_chr_idx == chk)
                                {
                                    rx[cnt][3] = 2;
                                }
                                rx[cnt][0] = chk;
                                rx[cnt][1] = tex;
                                rx[cnt][2] = tey;
                            }
                        }
                    }
                }
                else if ((chk = chr_hit_chk_sub(app, num, (short)tex, (short)tey, 0, 0, not_chk)) > 0)
                {
                    hit = 1;

                    rx[cnt][3] = 1;
                    if (app.worp_ret != -1 && app.worp_chr_idx == chk)
                    {
                        rx[cnt][3] = 2;
                    }
                    rx[cnt][0] = chk;
                    rx[cnt][1] = tex;
                    rx[cnt][2] = tey;

                }
            }
        }				/* for */

        if (hit <= 0)
        {
            return -1;
        }

        chk = -1;
        patt = -1;

        // rw,rt are the centre of character num, the origin for choosing the nearest candidate.
        rw = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2;
        rt = app.gchr_y[num] + app.gchr_atr_size_y[num] / 2;

        for (cnt = 0; cnt < sa; cnt++)
        {

            tp = rx[cnt][0];

            if (tp == -1) continue;

            // Cell candidates are measured as 60x60 boxes, and character candidates by their
            // object position and size.
            if (mode == 99 || mode == 3 || rx[cnt][3] == 0)
            {
                tex = rx[cnt][1] * 60;
                tey = rx[cnt][2] * 60;

                rty = 60;
                rh = 60;
            }
            else
            {
                tex = app.gchr_object_x[tp];
                tey = app.gchr_object_y[tp];

                rty = app.gchr_atr_size_x[tp];
                rh = app.gchr_atr_size_y[tp];
            }

            // If no distance is given, the limit is the length of (sum of half widths, sum of half
            // heights); a 40-wide character and a 60 cell give (50,50). Each closer match then
            // tightens the limit.
            if (dist == -1)
            {
                tez = app.gchr_atr_size_x[num] / 2 + rty / 2;
                tew = app.gchr_atr_size_y[num] / 2 + rh / 2;
                dist = sub_dis_get(app, 0, 0, tez, tew);
            }

            int len = sub_dis_get(app, rw, rt, tex + rty / 2, tey + rh / 2);

            // The comparison is strict, so on equal distances the earlier point keeps the choice.
            if (len >= 0 && len < dist)
            {
                dist = len;
                chk = tp;
                patt = rx[cnt][3];

                if (mode == 3)
                {
                    app.chr_eve_pos_x = (short)tex;
                    app.chr_eve_pos_y = (short)tey;
                }

                x1 = tex;
                y1 = tey;
            }
        }

        if (mode == 3 || mode == 99)
        {	/* 特殊チェック */
            // A cobweb at the chosen cell cancels the result.
            if (chk <= app.atrWlk[3])
            {
                int stoge = cobweb_pos_chk(app, x1, y1);
                if (stoge != -1)
                {
                    return -1;
                }

                if (mode == 3)
                {
                    // With four or more low-range hits, the event position is the character's own
                    // position.
                    if (wcnt >= 4)
                    {
                        app.chr_eve_pos_x = app.gchr_x[num];
                        app.chr_eve_pos_y = app.gchr_y[num];
                    }
                    else if (wcnt > 1 && chg_vec[0] < 4 && chg_vec[1] < 4)
                    {
                        /* なめらかに角をまわる */
                        app.chr_eve_pos_x = app.gchr_x[num];
                        app.chr_eve_pos_y = app.gchr_y[num];

                        cnt = chr_ver_chk_tbl[chg_vec[0]][chg_vec[1]];
                        switch (cnt)
                        {
                            case 0:
                                app.chr_eve_pos_x = (short)((app.gchr_x[num] + sy) / 60 * 60);
                                break;
                            case 1:
                                app.chr_eve_pos_y = (short)((app.gchr_y[num]) / 60 * 60);
                                break;
                            case 2:
                                app.chr_eve_pos_x = (short)((app.gchr_x[num]) / 60 * 60);
                                break;
                            case 3:
                                app.chr_eve_pos_y = (short)((app.gchr_y[num] + ht) / 60 * 60);
                                break;
                        }
                    }
                }
            }
            else if (chk <= app.atrWlk[5])
            {
                // Mid-range cells need a run of 4 points on vec 0 or 2 and 2 points otherwise.
                if (vec == 2 || vec == 0)
                {
                    if (san < 4) chk = -1;
                }
                else if (san < 2) chk = -1;
            }
        }
        else if (chk != -1 && patt > 0)
        {
            // A stationary enemy sets flag 0x8000 on the player, which makes later searches use
            // four facing corners. A kind-2 target must have its centre within half its own size
            // of the player's centre on both axes.
            if (app.gchr_char_type[chk] == 2 || app.gchr_char_type[chk] == 9)
            {
                if (app.gchr_move_type[chk] == 5)
                {	/* 動かない敵が相手のとき */
                    if (num == app.plyIdx)
                        app.gchr_flg[num] |= 0x8000;
                }
                else if (patt == 2)
                {
                    /* 同じ軸かどうかチェック */
                    int ps, px, py, pz;
                    int ts, so;

                    so = app.gchr_atr_size_x[chk] / 2;
                    ts = app.gchr_atr_size_y[chk] / 2;

                    py = app.gchr_x[chk] + so;
                    pz = app.gchr_y[chk] + ts;

                    ps = rw - py;
                    if (ps < 0) ps *= -1;
                    px = rt - pz;
                    if (px < 0) px *= -1;

                    if (ps > so || px > ts)
                        chk = -1;
                }
            }
            else if (app.gchr_char_type[chk] != 1)
            {
                // Other non-type-1 targets are dropped when the distance exceeds both their
                // width+7 and height+7 and their weight is a multiple of 10; a 40x40 target at
                // distance 50 fails 47.
                if (dist > app.gchr_atr_size_x[chk] + 7 && dist > app.gchr_atr_size_y[chk] + 7 && (app.gchr_weight[chk] % 10) == 0)
                {
                    chk = -1;
                }
            }
        }

        return chk;
    }

    /// <summary>
    /// Returns 1 when vec and the character's facing have the same low bit: vec 2 with facing 0
    /// gives 1, vec 1 with facing 2 gives 0.
    /// </summary>
    private int muki_floor_chk(GameLib app, int num, int vec)
    {
        if ((vec & 1) != (app.gchr_muki[num] & 1)) return 0;
        return 1;
    }
    /// <summary>
    /// Checks the four corners at (x,y) along the facing axis using the low 12 bits of map_data,
    /// with the same acceptance range as the search above. Codes up to atrWlk[3] are skipped. With
    /// flg 1, the call returns 1 only when all four corners hold codes up to atrWlk[5]. With flg 2,
    /// it returns 1 on the first code up to atrWlk[7], unless atrWlk[7] read as a signed byte is
    /// -1.
    /// </summary>
    private int map_floor_chk(GameLib app, int num, int x, int y, int vec, int flg)
    {
        int cnt, tex, tey;
        int cx = 0;
        int chk2;

        int sy, ht;

        sy = app.gchr_atr_size_x[num] - 1;
        ht = app.gchr_atr_size_y[num] - 1;

        for (cnt = 0; cnt < 4; cnt++)
        {
            tex = x;
            tey = y;
            switch (move_point_tbl2[vec & 3][cnt])
            {
                case 1:		/* 右中 */
                    tex += sy;		/* 幅-1分補正 */
                    break;

                case 2:		/* 下中 */
                    tey += ht;	/* 高さ-1分補正 */
                    break;

                case 3:		/* 右下 */
                    tex += sy;		/* 幅-1分補正 */
                    tey += ht;	/* 高さ-1分補正 */
                    break;
            }

            chk2 = app.map_data[tex / 60][tey / 60] & 0xfff;
            if ((chk2 >= app.atrWlk[21] && chk2 <= app.atrWlk[7]) ||
                (app.atrWlk[7] == 0 && chk2 >= app.atrWlk[21] && chk2 <= app.atrWlk[3]))
            {
                if (chk2 <= app.atrWlk[3])
                    continue;

                if (chk2 <= app.atrWlk[5])
                {
                    cx++;
                    if (flg == 1 && cx >= 4)
                        return 1;
                }
                else
                {
                    if ((sbyte)app.atrWlk[7] != -1 && chk2 <= app.atrWlk[7])
                    {
                        if (flg == 2)
                            return 1;
                    }
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// Tests a hedge tile as a thin solid band. The current and target corner form a span sorted
    /// low to high on each axis. The point bits come from move_point_tbl: 1 is the right edge and 2
    /// the bottom edge. -1 means the span misses the band and may pass; toti means a hit. Each
    /// range applies only when its atrWlkCnt entry is positive, and unmatched codes return toti.
    /// </summary>
    private int hedge_hit_chk(GameLib app, int toti, int point, int souX, int souY, int disX, int disY, int mapX, int mapY)
    {
        int chg;

        if (souX > disX)
        {
            chg = disX;
            disX = souX;
            souX = chg;
        }

        if (souY > disY)
        {
            chg = disY;
            disY = souY;
            souY = chg;
        }

        mapX *= 60;
        mapY *= 60;

        if (toti <= app.atrWlk[8] && app.atrWlkCnt[8] > 0)
        {	/* ヘッジ右 */
            // The band is y from mapY to mapY+15. With mapY=120, a span of 140 to 150 misses, and
            // returns -1 unless the point is a bottom corner starting no more than 60 pixels below
            // the band.
            if (souY > mapY + (60 / 4) || disY < mapY)
            {
                if ((point & 2) == 0 || souY - (mapY + (60 / 4)) > 60)
                {
                    return -1;
                }
            }
        }
        else if (toti <= app.atrWlk[9] && app.atrWlkCnt[9] > 0)
        {	/* ヘッジ左 */
            // The band is the lower half, mapY+30 to mapY+60, with the exception reversed for top
            // corners lying within 60 pixels above it.
            if (souY > mapY + 60 || disY < mapY + (60 - 30))
            {
                if ((point & 2) == 2 || (mapY + (60 - 30) - souY) > 60)
                {
                    return -1;
                }
            }
        }
        else if (toti <= app.atrWlk[10] && app.atrWlkCnt[10] > 0)
        {	/* ヘッジ下 */
            // These two ranges repeat the rule on the x axis using bit 1, a quarter band at the
            // left and a half band at the right.
            if (souX > mapX + (60 / 4) || disX < mapX)
            {
                if ((point & 1) == 0 || souX - (mapX + (60 / 4)) > 60)
                {
                    return -1;
                }
            }
        }
        else if (toti <= app.atrWlk[11] && app.atrWlkCnt[11] > 0)
        {	/* ヘッジ上 */
            if (souX > mapX + 60 || disX < (mapX + (60 - 30)))
            {
                if ((point & 1) == 1 || (mapX + (60 - 30) - souX) > 60)
                {
                    return -1;
                }
            }
        }

        return toti;
    }
    /// <summary>
    /// An L tile combines two bands. The y band is checked first: the top quarter for codes up to
    /// atrWlk[13], the bottom half up to atrWlk[15]. Only if the span misses it is an x band
    /// checked, with atrWlk[12] or atrWlk[14] choosing the left quarter or the right half. -1 is
    /// returned only when both miss.
    /// </summary>
    private int L_hit_chk(GameLib app, int toti, int point, int souX, int souY, int disX, int disY, int mapX, int mapY)
    {
        int chg;

        if (souX > disX)
        {
            chg = disX;
            disX = souX;
            souX = chg;
        }

        if (souY > disY)
        {
            chg = disY;
            disY = souY;
            souY = chg;
        }

        mapX *= 60;
        mapY *= 60;

        if (toti <= app.atrWlk[13] && app.atrWlkCnt[13] > 0)
        {	/* Lの字右上 */
            if (souY > mapY + (60 / 4) || disY < mapY)
            {
                if ((point & 2) == 0 || souY - (mapY + (60 / 4)) > 60)
                {
                    if (toti <= app.atrWlk[12])
                    {	/* Lの字右 */
                        if (souX > mapX + (60 / 4) || disX < mapX)
                        {
                            if ((point & 1) == 0 || souX - (mapX + (60 / 4)) > 60)
                            {
                                return -1;
                            }
                        }
                    }
                    else
                    {	/* Lの字上 */
                        if (souX > mapX + 60 || disX < (mapX + (60 - 30)))
                        {
                            if ((point & 1) == 1 || (mapX + (60 - 30) - souX) > 60)
                            {
                                return -1;
                            }
                        }
                    }
                }
            }
        }
        else if (toti <= app.atrWlk[15] && app.atrWlkCnt[15] > 0)
        {	/* Lの字右下 */
            if (souY > mapY + 60 || disY < (mapY + (60 - 30)))
            {
                if ((point & 2) == 2 || (mapY + (60 - 30) - souY) > 60)
                {
                    if (toti <= app.atrWlk[14])
                    {	/* Lの字右 */
                        if (souX > mapX + (60 / 4) || disX < mapX)
                        {
                            if ((point & 1) == 0 || souX - (mapX + (60 / 4)) > 60)
                            {
                                return -1;
                            }
                        }
                    }
                    else
                    {	/* Lの字下 */
                        if (souX > mapX + 60 || disX < (mapX + (60 - 30)))
                        {
                            if ((point & 1) == 1 || (mapX + (60 - 30) - souX) > 60)
                            {
                                return -1;
                            }
                        }
                    }
                }
            }
        }

        return toti;
    }
    /// <summary>
    /// Tests the target box [x, x+sizX] by [y, y+sizY] against a solid corner square inside the
    /// cell. The ranges in order use the top-left 15x15, then x 30 to 60 with y 0 to 15, then x 0
    /// to 15 with y 30 to 60, then the bottom-right 30x30. Example: mapX=120 and box x from 160
    /// gives 160&gt;135, so -1 (no overlap).
    /// </summary>
    private int blk_hit_chk(GameLib app, int toti, int point, int x, int y, int sizX, int sizY, int mapX, int mapY)
    {
        mapX *= 60;
        mapY *= 60;

        if (toti <= app.atrWlk[16] && app.atrWlkCnt[16] > 0)
        {
            if (x > mapX + (60 / 4) || x + sizX < mapX || y > mapY + (60 / 4) || y + sizY < mapY)
            {
                return -1;
            }
        }
        else if (toti <= app.atrWlk[17] && app.atrWlkCnt[17] > 0)
        {
            if (x > mapX + 60 || x + sizX < (mapX + (60 - 30)) || y > mapY + (60 / 4) || y + sizY < mapY)
            {
                return -1;
            }
        }
        else if (toti <= app.atrWlk[18] && app.atrWlkCnt[18] > 0)
        {
            if (x > mapX + (60 / 4) || x + sizX < mapX || y > mapY + 60 || y + sizY < (mapY + (60 - 30)))
            {
                return -1;
            }
        }
        else if (toti <= app.atrWlk[19] && app.atrWlkCnt[19] > 0)
        {
            if (x > mapX + 60 || x + sizX < (mapX + (60 - 30)) || y > mapY + 60 || y + sizY < (mapY + (60 - 30)))
            {
                return -1;
            }
        }

        return toti;
    }
    /// <summary>
    /// Decides whether the player can jump from (x,y) along vec, using two corner points. The
    /// result is -1 for no jump, -2 for a blocked or off-map landing and -3 when a character is in
    /// the way. A jump up over raised cells gives 1 and a jump down gives 2. On a positive result,
    /// the landing is stored in ply_act_mov_pos. dan_cnt counts raised-cell landings in its ones
    /// digit and lower-cell points in its tens digit.
    /// </summary>
    private int ply_jump_chk(GameLib app, int x, int y, sbyte vec)
    {
        int cnt;
        int px, py;
        int hike;
        int[] flo = new int[2];

        int x1, y1, cx, cy;

        int tyuu = -1;

        int stoge, sasa;
        int heit2;
        int muki;
        int dan_cnt;

        // Player 0 with an active effect never jumps.
        if (app.plyIdx == 0 && app.ply_efe_num >= 0) return -1;

        x1 = app.gchr_atr_size_x[app.plyIdx] - 1;
        y1 = app.gchr_atr_size_y[app.plyIdx] - 1;

        heit2 = 0;
        py = 0;
        px = 0;
        hike = 0;
        dan_cnt = 0;
        stoge = 0;
        sasa = 0;

        for (cnt = 0; cnt < 2; cnt++)
        {
            cx = x;
            cy = y;
            // hike and muki restart at 1 for each point, so a jump down always lands one cell
            // ahead.
            hike = muki = 1;
            switch (move_point_tbl[vec][cnt])
            {
                case 1:		/* 右中 */
                    cx += x1;		/* 幅-1分補正 */
                    break;

                case 2:		/* 下中 */
                    cy += y1;	/* 高さ-1分補正 */
                    break;

                case 3:		/* 右下 */
                    cx += x1;		/* 幅-1分補正 */
                    cy += y1;	/* 高さ-1分補正 */
                    break;
            }
            stoge = cx / 60;
            sasa = cy / 60;

            px = cx;
            py = cy;

            if (cx < 0 || cy < 0 || map_over_chk(app, app.plyIdx, stoge, sasa))
            {
                break;
            }

            int tape = app.map_data[stoge][sasa] & 0xfff;

            if (app.atrWlk[20] == 599 || tape > app.atrWlk[20] || ((vec & 1) == 0 && tape >= app.atrWlk[1]))
            {	/* 水場だったら飛べない */
                tyuu = -2;
                break;
            }

            heit2 = app.map_dat_height[stoge][sasa] & 0x0f;
            {
                flo[cnt] = app.gchr_height[app.plyIdx][move_point_tbl[vec][cnt]];
                if (flo[cnt] != heit2)
                {
                    heit2 = flo[cnt] - heit2;
                    // The cell is higher than the corner's floor. This is allowed only on odd vec
                    // over codes in [atrWlk[1], atrWlk[20]]; otherwise the result is -1.
                    if (heit2 < 0)
                    {	/* 高い時 */
                        if ((vec & 1) == 1 && tape >= app.atrWlk[1] && tape <= app.atrWlk[20])
                        {
                            // Scans cells ahead of the object position, offset by
                            // jmp_chk_hosei_tbl for the second point. Blocking codes in range let
                            // the scan go on while muki is at most 2. The first open cell lower
                            // than the corner's floor is the landing, and any other open cell
                            // gives -1.
                            while (true)
                            {
                                tyuu = 0;
                                int px3 = app.gchr_object_x[app.plyIdx];
                                int py3 = app.gchr_object_y[app.plyIdx];
                                if (cnt > 0)
                                {
                                    px3 += (int)jmp_chk_hosei_tbl[vec][0];
                                    py3 += (int)jmp_chk_hosei_tbl[vec][1];
                                }

                                px = muki_pos_get(app, 0, (short)px3, vec, 60 * muki);
                                py = muki_pos_get(app, 1, (short)py3, vec, 60 * muki);
                                stoge = px / 60;
                                sasa = py / 60;

                                if (px < 0 || py < 0 || map_over_chk(app, app.plyIdx, stoge, sasa))
                                {
                                    tyuu = -2;
                                    break;
                                }

                                tape = app.map_data[stoge][sasa] & 0xfff;
                                if (tape >= app.atrWlk[1])
                                {
                                    if (tape <= app.atrWlk[20])
                                    {
                                        if (++muki <= 2) continue;
                                    }
                                    tyuu = -2;
                                    break;
                                }
                                if (flo[cnt] - (app.map_dat_height[stoge][sasa] & 0x0f) > 0)
                                {
                                    dan_cnt++;
                                    break;
                                }
                                tyuu = -1;
                                break;
                            }
                            if (tyuu < 0) break;

                            // px,py move to the last cell passed over, where the character check
                            // below starts.
                            px = muki_pos_get(app, 0, (short)cx, vec, 60 * (muki - 1));
                            py = muki_pos_get(app, 1, (short)cy, vec, 60 * (muki - 1));

                            // Both points found a landing (ones digit 2), so the jump covers muki
                            // cells.
                            if (dan_cnt % 10 == 2)
                            {
                                hike = muki;
                                tyuu = 1;
                            }
                        }
                        else
                        {
                            tyuu = -1;
                            break;
                        }
                    }
                    else
                    {	/* 低い時 */
                        // The second lower point sets 2: dan_cnt goes 0, then 10, then the test
                        // sees 1.
                        if (dan_cnt / 10 == 1)
                        {
                            tyuu = 2;
                        }
                        dan_cnt += 10;
                    }
                }
            }

            // Four probes at KEY_DIR_3 steps ahead of px,py must be free of characters, or the
            // result becomes -3.
            for (muki = 0; muki < 4; muki++)
            {
                cx = muki_pos_get(app, 0, (short)px, vec, KEY_DIR_3 * muki);
                cy = muki_pos_get(app, 1, (short)py, vec, KEY_DIR_3 * muki);

                if (chr_hit_chk(app, app.plyIdx, (short)cx, (short)cy, 0) >= 0)
                {
                    tyuu = -3;
                    break;
                }
            }
            if (tyuu == -3) break;
        }
        if (tyuu == 2 && flo[0] != flo[1]) tyuu = -1;	/* 両方の足の間に段差があって飛んで降りようとしたとき */

        if (tyuu > 0)
        {
            // The landing slot pair for the player is (plyIdx+1)*2; player 0 uses indexes 2 and 3.
            app.ply_act_mov_pos[(app.plyIdx + 1) * 2] = muki_pos_get(app, 0, app.gchr_object_x[app.plyIdx], vec, 60 * hike);
            app.ply_act_mov_pos[(app.plyIdx + 1) * 2 + 1] = muki_pos_get(app, 1, app.gchr_object_y[app.plyIdx], vec, 60 * hike);
        }
        return tyuu;
    }
    /// <summary>
    /// Returns 1 when the acting character (ply_act_num, index 2 or above and not num) is within
    /// KEY_DIR_ANA_ALL of num on both axes while ply_act_flg is 6 or 7; otherwise 0. In state 6 the
    /// vertical gap includes throw_ofs, and in state 7 it is measured from the player instead.
    /// </summary>
    private int chk_throw_hit_chk(GameLib app, int num)
    {
        if (app.ply_act_num >= 2 && app.ply_act_num != num)
        {
            int chk;

            if (app.ply_act_num >= 2) chk = 0;
            else chk = (app.ply_act_num + 1) * 2;

            if (app.ply_act_flg == 7 || app.ply_act_flg == 6)
            {
                int chk_x = app.gchr_x[app.ply_act_num] - app.gchr_x[num];
                if (chk_x < 0) chk_x *= -1;
                int chk_y;
                if (app.ply_act_flg == 6)
                {
                    if (app.ply_act_mov_sub[chk + 1] > 0)
                    {
                        chk_y = app.gchr_y[app.ply_act_num] + app.throw_ofs - app.gchr_y[num];
                    }
                    else
                    {
                        chk_y = app.gchr_y[app.ply_act_num] + app.throw_ofs - app.gchr_y[num];
                    }
                }
                else
                {
                    chk_y = app.gchr_y[app.plyIdx] - app.gchr_y[num];
                }
                if (chk_y < 0) chk_y *= -1;

                if (chk_x < KEY_DIR_ANA_ALL && chk_y < KEY_DIR_ANA_ALL)
                {
                    return 1;
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// Passes the player index to chr_throw_chk_sub. On a result of 1, it copies throw_chk_pos into
    /// the move slots: (num+1)*2 for characters 0 and 1 (indexes 4 and 5 for num 1), and slots 0
    /// and 1 for any other character.
    /// </summary>
    private int chr_throw_chk(GameLib app, int num, int masu, int ofsy)
    {
        int chk = chr_throw_chk_sub(app, num, masu, ofsy, app.plyIdx);
        if (chk == 1)
        {
            if (num < 2)
            {
                app.ply_act_mov_pos[(num + 1) * 2] = app.throw_chk_pos[0];
                app.ply_act_mov_pos[(num + 1) * 2 + 1] = app.throw_chk_pos[1];
            }
            else
            {
                app.ply_act_mov_pos[0] = app.throw_chk_pos[0];
                app.ply_act_mov_pos[1] = app.throw_chk_pos[1];
            }
        }
        return chk;
    }

};
