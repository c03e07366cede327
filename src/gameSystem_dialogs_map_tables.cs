/*
 * Loads and frees the images and font used during the map phase, draws the game-pad settings
 * screen, and draws map tiles, sprite patterns, the one- or two-line dialog and the memo dialog.
 * It also reads one map place's data sections into app.any_buff through map_data_read and unpacks
 * them into scroll-stop rectangles, warp records, a nibble-packed height grid and the tile grid.
 * Each section is located by a flat place index that gctrl_map_idx_get builds from
 * map_pla_cnt_tbl. map_img_set and map_img_free form a pair: gamPha 13 makes both of them handle
 * an extra set of images. The dialog code keeps its state in app (diaStr, diaMod, diaTim) and in
 * shared_data.dialogFlg, which picks the dialog's text row.
 */
using System;
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Undoes map_img_set. In gamPha 13 it also destroys each live font texture that sys_tex_font
    /// points to in tex_tbl, and deletes the extra images that only the phase-13 load creates. It
    /// then unloads the font resource and clears tex_tbl[0xc7], which held that font's texture.
    /// </summary>
    public void map_img_free(GameLib app)
    {
        image_delete(app, KEY_DIR_27);
        image_delete(app, KEY_DIR_ANA_ALL4);
        image_delete(app, KEY_DIR_ANA_ALL3);
        image_delete(app, KEY_SENSOR_INIT);
        if (this.shared_data.gamPha == 13)
        {
            int fontIdx = 0;
            while (fontIdx < 7)
            {
                // Only non-null slots are destroyed. Setting the sys_tex_font entry to -1 makes a
                // later pass skip it.
                if (this.tex_tbl[(int) this.shared_data.sys_tex_font[fontIdx]] != null)
                {
                    UnityEngine.Object.Destroy(this.tex_tbl[(int) this.shared_data.sys_tex_font[fontIdx]]);
                    this.tex_tbl[(int) this.shared_data.sys_tex_font[fontIdx]] = null;
                    this.shared_data.sys_tex_font[fontIdx] = -1;
                }
                fontIdx++;
            }
        }
        image_delete(app, KEY_DIR_23);
        image_delete(app, KEY_DIR_24);
        image_delete(app, KEY_DIR_MENU);
        image_delete(app, KEY_DIR_ASTER);
        image_delete(app, KEY_DIR_MAX);
        image_delete(app, 0x39);
        image_delete(app, 0x3a);
        if (this.shared_data.gamPha == 13)
        {
            image_delete(app, 0);
            image_delete(app, KEY_DIR_0);
            image_delete(app, 11);
            image_delete(app, KEY_DIR_MOVE);
            image_delete(app, KEY_DIR_ANA_ALL2);
            image_delete(app, KEY_DIR_ANA_ALL);
        }
        UnityEngine.Resources.UnloadAsset(this.tex_font_res);
        this.tex_font_res = null;
        this.tex_tbl[0xc7] = null;
        // Collect, wait for finalizers, then collect again, so objects released by finalizers are
        // gone before UnloadUnusedAssets looks for assets that nothing references any more.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
        UnityEngine.Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Loads the three base pattern sets and the set1 image. Phase 13 adds app_image_load, the map
    /// character images, a character font and the map PNG, all chosen by scr_hensu[0x12b]. Last it
    /// loads the font resource whose texture is kept in tex_tbl[0xc7]; map_img_free releases the
    /// same slots.
    /// </summary>
    public void map_img_set(GameLib app)
    {
        image_ptn_set_name_png(app, "set", KEY_SENSOR_INIT, this.new_sys01_ptn, 0, 5, KEY_ALL_WORK_IDX);
        image_ptn_set_name_png(app, "set", KEY_DIR_ANA_ALL3, this.new_sys00_ptn, 0x86, 6, KEY_ALL_WORK_IDX);
        image_ptn_set_pngE(app, "set", KEY_DIR_ANA_ALL4, this.new_sys02_ptn, 0xe1, 7, KEY_ALL_WORK_IDX);
        image_ptn_set_name_png(app, "set1", KEY_DIR_27, null, -1, KEY_DIR_14, KEY_ALL_WORK_IDX);
        if (this.shared_data.gamPha == 13)
        {
            app_image_load();
        }
        this.menu_bup_img_set(app);
        if (this.shared_data.gamPha == 13)
        {
            this.map_chr_img_set(app, app.scr_hensu[0x12b]);
            // scr_hensu[0x12b] picks the character font: zero selects KEY_DIR_20, and any other
            // value selects USER_KEY_BUTTON_MAX.
            if (app.scr_hensu[0x12b] == 0)
            {
                this.char_font_set(app, KEY_DIR_20);
            }
            else
            {
                this.char_font_set(app, (int) (USER_KEY_BUTTON_MAX));
            }
            this.gctrl_map_png_set(app, app.scr_hensu[0x12b], app.scr_hensu[300]);
        }
        this.tex_font_res = Resources.Load("font/ume-pgc5") as Font;
        // The as-cast gives null if the asset is missing or is not a Font, and this line then
        // throws. The font asset must therefore exist at this path.
        this.tex_tbl[0xc7] = (Texture2D) this.tex_font_res.material.mainTexture;
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
        UnityEngine.Resources.UnloadUnusedAssets();
    }

    private int check_free_size(GameLib app, int size)
    {
        return 1;
    }

    private void clip_display(GameLib app, int x, int y, int wh, int ht)
    {
    }

    private void reset_clip_display(GameLib app)
    {
    }

    private int file_free_size(GameLib app)
    {
        return 1;
    }

    private void _paint_err(GameLib app)
    {
    }

    /// <summary>
    /// Resets the selection for the game-pad screen. _selNum set to -1 tells the first
    /// icade_config_ctrl frame to set up the cursor from selOption.
    /// </summary>
    private void icade_config_init(GameLib app)
    {
        app.sftKeyChg = 3;
        app.sftKeyChg2 = 0;
        app.selOption = 0;
        this.shared_data._selNum = -1;
        this.icade_active = true;
    }

    /// <summary>
    /// Runs one frame of the game-pad settings screen and draws its three option rows. selState
    /// records what happened this frame: 0 means nothing changed, 1 means this is the first frame
    /// after init, and 2 means the cursor moved, so the new value is saved. Bit 0x100 of joyTrg
    /// leaves the screen to gamPha 0x11.
    /// </summary>
    private void icade_config_ctrl(GameLib app)
    {
        this.shared_data.key_spr_not_draw = 0;
        this.__setColor(app, 0xffffff);
        if (japan)
        {
            this.drawString_sub(app, "ゲームパッド設定", this.screen_width / 2, 0x18, 1);
        }
        else
        {
            this.drawString_sub(app, "Game Pad Settings", this.screen_width / 2, 0x18, 1);
        }
        int x = 0xb0;
        int y = 80;
        int wh = 0x260;
        int ht = 240;
        this.window_draw3(app, x, y, wh, ht, 8);
        if (this.shared_data.menu_select_flg != 0)
        {
            this.shared_data.menu_select_flg = 0;
        }
        int selState = 0;
        if (this.shared_data._selNum == -1)
        {
            this.shared_data._selNum = app.selOption;
            selState = 1;
            this.check_dem_key_csr_pos_set(this.shared_data._selNum, -1);
        }
        if (selState == 0)
        {
            // icade_opt_chk runs on every frame after the first. If it leaves _selNum different
            // from selOption, the cursor has moved, so the selection sound plays.
            this.icade_opt_chk(this.icade_opt_idx_cnt, this.icade_opt_syssave_idx, this.icade_opt_typ_tbl);
            if (app.selOption != this.shared_data._selNum)
            {
                selState = 2;
                this.snd_req_sub(app, 15, 1);
            }
        }
        app.selOption = this.shared_data._selNum;
        int bseidx = 0x65;
        // Splits the flat cursor index into an option row (selOptIdx), a sys_save offset (selOpt)
        // and a column (selOptNum).
        this.selOpt_selOptNum_set(app, app.selOption, bseidx, this.icade_opt_idx_cnt, this.icade_opt_syssave_idx);
        if (selState != 0)
        {
            int optType = this.icade_opt_typ_tbl[app.selOptIdx];
            if (selState == 1)
            {
                switch (optType)
                {
                    case 0:
                        // On the first frame an ON/OFF row moves the cursor onto its saved column.
                        // With selOption 0 and a saved value of 1, the cursor lands on column 1
                        // (ON). The split is then redone for the adjusted index.
                        app.selOption += this.shared_data.sys_save[bseidx + app.selOpt];
                        break;
                }
                this.shared_data._selNum = app.selOption;
                this.selOpt_selOptNum_set(app, app.selOption, bseidx, this.icade_opt_idx_cnt, this.icade_opt_syssave_idx);
            }
            else
            {
                switch (optType)
                {
                    case 0:
                        // After a move, the chosen column (0 = OFF, 1 = ON) is written back to
                        // sys_save, and the first 0x100 bytes of sys_save are saved.
                        this.shared_data.sys_save[bseidx + app.selOpt] = (sbyte) app.selOptNum;
                        break;
                }
                this.data_idx_save(app, this.shared_data.sys_save, 0, 0, 0x100);
            }
            this.check_dem_key_csr_pos_set(this.shared_data._selNum, -1);
        }
        int keyTag = 0;
        int keyIdx = 0;
        // Labels start at (0xd0, 0x70) and rows are 60 px apart. Cells start at labelX + 300 =
        // 508, and ON/OFF columns are 0x80 apart.
        int labelX = 0xd0;
        int labelY = 0x70;
        int rowStep = 60;
        for (int i = 0; i < 3; i++)
        {
            sbyte optValue = this.shared_data.sys_save[this.icade_opt_syssave_idx[i]];
            this.__setColor(app, 0xfc0000);
            if (japan)
            {
                this.drawString(icade_opt_str[i], labelX, labelY, -1, 1);
            }
            else
            {
                this.drawString(e_icade_opt_str[i], labelX, labelY, -1, 1);
            }
            for (int j = 0; j < this.icade_opt_idx_cnt[i]; j++)
            {
                int colPar = 100;
                switch (this.icade_opt_typ_tbl[i])
                {
                    case 0:
                    {
                        x = ((labelX + 300) + (0x80 * j));
                        y = (labelY - 16);
                        wh = 100;
                        ht = 60;
                        int centerX = x + (wh / 2);
                        keyTag = 11;
                        this.__setColor(app, 0xffffff);
                        // Only the cell under the dimensional cursor (check_dim_key_csr_x/y) gets
                        // the highlight colour and percentage.
                        if ((this.check_dim_key_csr_x == j) && (this.check_dim_key_csr_y == i))
                        {
                            colPar = this.icade_col_par_get();
                            this.__setColor(app, this.icade_fnt_col_get());
                        }
                        int greyed = 0;
                        // The cell that does not match the saved value is drawn grey. A nonzero
                        // value greys OFF and zero greys ON. Grey is set after the highlight, so
                        // it also covers a cursor resting on the inactive cell.
                        if (j == 0)
                        {
                            if (optValue != 0)
                            {
                                greyed = 1;
                                this.__setColor(app, 0x808080);
                            }
                            this.drawString_sub(app, "OFF", centerX, labelY, 1);
                        }
                        else
                        {
                            if (optValue == 0)
                            {
                                greyed = 1;
                                this.__setColor(app, 0x808080);
                            }
                            this.drawString_sub(app, "ON", centerX, labelY, 1);
                        }
                        break;
                    }
                    case 1:
                        x = labelX + 300;
                        y = labelY - 16;
                        wh = 0xe4;
                        ht = 60;
                        int btnCenterX = x + (wh / 2);
                        keyTag = 12;
                        this.__setColor(app, 0xffffff);
                        if ((this.check_dim_key_csr_x == j) && (this.check_dim_key_csr_y == i))
                        {
                            this.__setColor(app, this.icade_fnt_col_get());
                        }
                        // A button-type row shows a name only for saved values 4 to 11, which map
                        // to string indexes 0 to 7. Any other value leaves the cell blank.
                        if ((optValue >= 4) && (optValue <= 11))
                        {
                            if (japan)
                            {
                                this.drawString_sub(app, icade_opt_btn_str[optValue - 4], btnCenterX, labelY, 1);
                            }
                            else
                            {
                                this.drawString_sub(app, e_icade_opt_btn_str[optValue - 4], btnCenterX, labelY, 1);
                            }
                        }
                        break;
                }
                // Each cell registers touch key 12 + keyIdx with its tag. keyIdx keeps counting
                // across rows, so key numbers follow the flat cell order.
                this.sys_key_req_num_tag(keyIdx, keyTag);
                this.sys_key_req(12 + keyIdx, x, y, wh, ht, 1, 1);
                keyIdx++;
            }
            labelY += (int) rowStep;
        }
        this.menu_ckpt_item_draw(app, 0, 8, 0x12, 2, 0, 8);
        // On exit, icade_active follows sys_save[0x65], the first option slot (bseidx), so any
        // nonzero value there turns it on.
        if ((this.shared_data.joyTrg & 0x100L) != 0L)
        {
            this.snd_req_sub(app, 15, 1);
            app.selOpt = app.selOption = 0;
            this.shared_data.gamPha = 0x11;
            if (this.shared_data.sys_save[0x65] != 0)
            {
                this.icade_active = true;
            }
            else
            {
                this.icade_active = false;
            }
        }
    }

    /// <summary>
    /// Walks idx_cnt_tbl, taking away each row's cell count until selOption falls inside a row.
    /// With counts {2,1,1} and selOption 2, the loop passes row 0 (base 2) and stops at row 1,
    /// giving selOptIdx 1, selOptNum 0 and selOpt = syssave_idx_tbl[1] - bseidx. A selOption at or
    /// beyond the total count runs off the table and throws.
    /// </summary>
    private void selOpt_selOptNum_set(GameLib app, int selOption, int bseidx, sbyte[] idx_cnt_tbl, sbyte[] syssave_idx_tbl)
    {
        int index = 0;
        int baseCount = 0;
        while (selOption >= (baseCount + idx_cnt_tbl[index]))
        {
            baseCount += idx_cnt_tbl[index];
            index++;
        }
        int saveIdx = syssave_idx_tbl[index];
        app.selOptIdx = index;
        app.selOpt = saveIdx - bseidx;
        app.selOptNum = selOption - baseCount;
    }

    private bool isCracked()
    {
        return false;
    }

    /// <summary>
    /// Draws part of one 60×60 tile from image slot 50 into the map buffer, skipping tiles that are
    /// off screen. When layer 1 is zoomed or zoom_normal_flg is set, the visible bounds widen by
    /// half a screen to the left and by 320 px above and below.
    /// </summary>
    private void drawImageMap(GameLib app, int idx, int x, int y, int ofsx, int ofsy, int szx, int szy)
    {
        int minX = -this.screen_ofx;
        int minY = 0;
        int scr_put_dot_size_y = app.scr_put_dot_size_y;
        if ((this.layer_zoom[1] != 1f) || (this.zoom_normal_flg != 0))
        {
            minX = -this.screen_ofx - (this.screen_width / 2);
            minY = -320;
            scr_put_dot_size_y = app.scr_put_dot_size_y + 320;
        }
        if ((((idx >= 0) && ((x + szx) >= minX)) && ((y + szy) >= minY)) && (y < scr_put_dot_size_y))
        {
            int baseY;
            int baseX = baseY = 0;
            int map_haba = app.map_haba;
            int tile = idx;
            int imgIdx = 50;
            // Tiles sit in a sheet map_haba tiles wide. With map_haba 10 and idx 23, the source is
            // column 3 and row 2, so srcX 180 and srcY 120.
            int srcX = baseX + ((tile % map_haba) * 60);
            int srcY = baseY + ((tile / map_haba) * 60);
            // A slot value of -1 means the sheet is not loaded, so nothing is drawn. Otherwise the
            // low 15 bits give the texture and bit 0x8000 is added for spr_req_font_set.
            if (this.shared_data.all_img[imgIdx] != -1)
            {
                this.shared_data.map_write_texture = this.shared_data.all_img[imgIdx] & 0x7fff;
                this.spr_req_font_set(this.shared_data.map_write_texture | 0x8000);
                this.drawAtPointMapBuff_Write(this.shared_data.map_write_texture, x, y, srcX + ofsx, srcY + ofsy, szx, szy, 1);
            }
        }
    }

    /// <summary>
    /// Mini-map version of drawImageMap. It has no zoom widening and no check for a -1 slot, and it
    /// shrinks the destination by mini_map_zoom, so a 60 px tile at zoom 4 is drawn 15 px wide.
    /// </summary>
    private void drawImageMapSml(GameLib app, int idx, int x, int y, int ofsx, int ofsy, int szx, int szy)
    {
        if (((idx >= 0) && ((x + szx) >= -this.screen_ofx)) && ((y + szy) >= 0))
        {
            int baseX;
            int baseY;
            if (y >= app.scr_put_dot_size_y)
            {
                return;
            }
            int tile = idx;
            baseX = baseY = 0;
            int map_haba = app.map_haba;
            int imgIdx = 50;
            int srcX = baseX + ((tile % map_haba) * 60);
            int srcY = baseY + ((tile / map_haba) * 60);
            this.shared_data.map_write_texture = this.shared_data.all_img[imgIdx] & 0x7fff;
            this.spr_req_font_set(this.shared_data.map_write_texture | 0x8000);
            this.drawAtPointMapBuff_WriteScale(this.shared_data.map_write_texture, x, y, srcX + ofsx, srcY + ofsy, szx, szy, szx / app.mini_map_zoom, szy / app.mini_map_zoom, 1);
        }
    }

    /// <summary>
    /// Same culling and tile addressing as drawImageMap, but it reads sheet 0x33 and queues a
    /// sprite at 100% scale through SprReq instead of writing to the map buffer.
    /// </summary>
    private void drawImageMapUP(GameLib app, int idx, int x, int y, int ofsx, int ofsy, int szx, int szy)
    {
        int minX = -this.screen_ofx;
        int minY = 0;
        int scr_put_dot_size_y = app.scr_put_dot_size_y;
        if ((this.layer_zoom[1] != 1f) || (this.zoom_normal_flg != 0))
        {
            minX = -this.screen_ofx - (this.screen_width / 2);
            minY = -320;
            scr_put_dot_size_y = app.scr_put_dot_size_y + 320;
        }
        if ((((idx >= 0) && ((x + szx) >= minX)) && ((y + szy) >= minY)) && (y < scr_put_dot_size_y))
        {
            int baseY;
            int baseX = baseY = 0;
            int map_haba = app.map_haba;
            int tile = idx;
            int imgIdx = 0x33;
            int srcX = baseX + ((tile % map_haba) * 60);
            int srcY = baseY + ((tile / map_haba) * 60);
            this.SprReq(this.shared_data.all_img[imgIdx], x, y, srcX + ofsx, srcY + ofsy, szx, szy, 0, 0, 100, 100, 0, y, 0);
        }
    }

    /// <summary>
    /// Looks up a pattern's image slot in app.all_idx and draws it through draw_ptn_sub.
    /// </summary>
    private void draw_ptn_zoom(GameLib app, int ptn, int x, int y, int zoom)
    {
        this.draw_ptn_sub(app, ptn, x, y, (int) app.all_idx[ptn], zoom);
    }

    private void draw_ptn_sub(GameLib app, int ptn, int x, int y, int img, int zoom)
    {
        if (this.shared_data.all_img[img] != -1)
        {
            // all_ptn stores four values per pattern: x, y, width and height. They are divided by
            // zoom/100 using integer division, so zoom 200 halves a rectangle (120,40,64,32) to
            // (60,20,32,16).
            int ptnIdx = ptn * 4;
            int srcX = app.all_ptn[ptnIdx];
            int srcY = app.all_ptn[ptnIdx + 1];
            int srcW = app.all_ptn[ptnIdx + 2];
            int srcH = app.all_ptn[ptnIdx + 3];
            int scale = zoom / 100;
            srcX /= scale;
            srcY /= scale;
            srcW /= scale;
            srcH /= scale;
            this.SprReq(this.shared_data.all_img[img], x, y, srcX, srcY, srcW, srcH, 0, 0, zoom, zoom, 0, -1, 0);
        }
    }

    /// <summary>
    /// chr_ptn stores the size halved in bytes 2 and 3 of each four-byte entry. The byte is read
    /// unsigned and doubled, so 0x90 gives 288.
    /// </summary>
    private int get_chr_ptn_width(GameLib app, int pat)
    {
        int ptnIdx = pat * 4;
        return ((this.chr_ptn[ptnIdx + 2] & 0xff) * 2);
    }

    private int get_chr_ptn_height(GameLib app, int pat)
    {
        int ptnIdx = pat * 4;
        return ((this.chr_ptn[ptnIdx + 3] & 0xff) * 2);
    }

    /// <summary>
    /// Shows a normal dialog (mode 0) with the given text.
    /// </summary>
    private void gctrl_dialog(GameLib app, string bstr)
    {
        this.dialog_sub(app, bstr, 0);
    }

    /// <summary>
    /// Draws the dialog. Passing "rewrite" redraws the stored app.diaStr with its stored mode and
    /// splits it at the first newline into a main line and a local second line. Any other text
    /// becomes the new stored text and mode, sets joy_wait to 5 and increments not_flip_cnt. The
    /// local second line is separate from app.diaSubStr, which is drawn 0x10 px below the main
    /// line.
    /// </summary>
    private void dialog_sub(GameLib app, string bstr, int mode)
    {
        string diaSubStr = string.Empty;
        this.shared_data.sys_2d_ofs_x = 0;
        this.shared_data.sys_2d_ofs_y = 0;
        // dialogFlg selects the text row below: 1 gives y 0xba and 2 gives y 0x5a. Any other value
        // makes the row lookup throw.
        if (this.shared_data.dialogFlg == 0)
        {
            this.shared_data.dialogFlg = 1;
        }
        this._setSoftLabel(app, 0, string.Empty);
        string mainStr = null;
        if (bstr.Equals("rewrite"))
        {
            if (app.diaStr.Contains("\n"))
            {
                mainStr = app.diaStr.Substring(0, app.diaStr.IndexOf("\n"));
                diaSubStr = app.diaStr.Substring(app.diaStr.IndexOf("\n") + 1);
            }
            else
            {
                mainStr = app.diaStr;
            }
            mode = app.diaMod;
        }
        else
        {
            this.shared_data.joy_wait = 5L;
            this.shared_data.not_flip_cnt++;
            app.diaStr = bstr;
            app.diaMod = mode;
            mainStr = bstr;
        }
        int lineHeight = 0x10;
        if (app.diaSubStr.Length > 0)
        {
            lineHeight += 0x10;
        }
        int mainWidth = 0;
        int subWidth = 0;
        int textX = 0xba;
        int centered = 0;
        // In gamPha 0 the whole screen is cleared to black, the gauge is drawn if enabled, and the
        // text is centred on the wider of the main line and app.diaSubStr. In other phases the
        // game view is redrawn first and the text starts at x 0x124. When there is no
        // app.diaSubStr, the text is centred instead.
        if (this.shared_data.gamPha == 0)
        {
            this.shared_data.sys_2d_ofs_x = 0;
            this.shared_data.sys_2d_ofs_y = 0;
            this.__setColor(app, 0);
            this._fillRect(0, 0, this.screen_width, this.screen_height);
            if (app.draw_gage_flg != 0)
            {
                this.draw_gage(app, (int) app.draw_gage_len);
                this.shared_data.sys_2d_ofs_x = 0;
                this.shared_data.sys_2d_ofs_y = 0;
            }
            mainWidth = this.get_str_width(mainStr);
            if (lineHeight != 0x30)
            {
                subWidth = this.get_str_width(app.diaSubStr);
                if (mainWidth < subWidth)
                {
                    mainWidth = subWidth;
                }
            }
            textX = (this.screen_width - mainWidth) / 2;
            this.__setColor(app, 0xffffff);
        }
        else
        {
            this.dialog_game_draw(app, 1);
            textX = 0x124;
            if (app.diaSubStr.Length == 0)
            {
                centered = 1;
            }
        }
        this.__setColor(app, 0xffffff);
        if (mode == 1)
        {
            // Mode 1 stores the line's pixel width in cur_msg_len before drawing through
            // _code_drawString.
            app.cur_msg_len = (short) this.get_str_width(mainStr);
            this._code_drawString(app, mainStr, 0, 0xffff, textX, (int) (new int[] { 0xba, 0x5a })[this.shared_data.dialogFlg - 1], 0, 0xffff);
        }
        else if (centered != 0)
        {
            // Centres on a 960 px width using the wider of the two lines. A main line of 400 px
            // starts at x 280, and the second line is drawn 0x2c px lower at the same x.
            int width = this.get_str_width(mainStr);
            if (diaSubStr.Length > 0)
            {
                int secondWidth = this.get_str_width(diaSubStr);
                if (secondWidth > width)
                {
                    width = secondWidth;
                }
            }
            this._drawString(mainStr, (960 - width) / 2, (int) (new int[] { 0xba, 0x5a })[this.shared_data.dialogFlg - 1]);
            if (diaSubStr.Length > 0)
            {
                this._drawString(diaSubStr, (960 - width) / 2, (int) ((new int[] { 0xba, 0x5a })[this.shared_data.dialogFlg - 1] + 0x2c));
            }
        }
        else
        {
            this._drawString(mainStr, textX, (int) (new int[] { 0xba, 0x5a })[this.shared_data.dialogFlg - 1]);
        }
        if (lineHeight != 0x10)
        {
            this._drawString(app.diaSubStr, textX, (int) ((new int[] { 0xba, 0x5a })[this.shared_data.dialogFlg - 1] + 0x10));
        }
        // Up to two extra lines from dia_sub_str are drawn at y 0xba+0x20 and 0xba+0x30. They are
        // yellow (0xffd622) when dia_sub_str_col_num is 0 and white otherwise.
        if (app.dia_sub_str_col_num == 0)
        {
            this.__setColor(app, 0xffd622);
        }
        else
        {
            this.__setColor(app, 0xffffff);
        }
        for (int i = 0; i < 2; i++)
        {
            if (app.dia_sub_str[i].Length > 0)
            {
                this._drawString(app.dia_sub_str[i], textX, 0xba + (0x10 * (i + 2)));
            }
        }
        // Leaves the 2D offset at (240, 0) for whatever draws next.
        this.shared_data.sys_2d_ofs_x = 240;
        this.shared_data.sys_2d_ofs_y = 0;
    }

    /// <summary>
    /// Redraws the game view behind a dialog. In gamPha 13 with map_rewrite_flg set and cptDrw bit
    /// 0x10 clear, the v2 control is drawn only when mnuFlg is 0 or 0x20. It then merges mnuFlg,
    /// and 0x1000 when scr_hensu[0x12f] is nonzero, into cptDrw before cock_disp. Mode 1 also
    /// advances diaTim.
    /// </summary>
    private void dialog_game_draw(GameLib app, int mode)
    {
        if ((((this.shared_data.gamPha == 13) && (app.map_rewrite_flg != 0)) && ((app.cptDrw & 0x10) == 0)) && ((app.cptDrw & 0x10) == 0))
        {
            this.shared_data.sys_2d_ofs_x = 240;
            this.shared_data.sys_2d_ofs_y = 0;
            if ((app.cptDrw & 0x10) == 0)
            {
                if ((this.shared_data.mnuFlg == 0x20) || (this.shared_data.mnuFlg == 0))
                {
                    this.v2_ctrl_draw(app);
                }
            }
            this.shared_data.sys_2d_ofs_x = 0;
            this.shared_data.sys_2d_ofs_y = 0;
        }
        if (this.shared_data.mnuFlg != 0)
        {
            app.cptDrw |= (int)this.shared_data.mnuFlg;
        }
        if (app.scr_hensu[0x12f] != 0)
        {
            app.cptDrw |= 0x1000;
        }
        this.shared_data.sys_2d_ofs_x = 240;
        this.shared_data.sys_2d_ofs_y = 0;
        this.cock_disp(app);
        if (mode == 1)
        {
            this.shared_data.sys_2d_ofs_x = 240;
            this.shared_data.sys_2d_ofs_y = 0;
            this.shared_data.sys_2d_ofs_x = 0;
            this.shared_data.sys_2d_ofs_y = 0;
            app.diaTim++;
        }
    }

    /// <summary>
    /// Queues a memo dialog. dialogFlg 2 marks it as a memo, and the lines and mode are stored in
    /// app for memo_dialog to draw.
    /// </summary>
    private void memo_dialog_req(GameLib app, string[] str, int mode)
    {
        this.shared_data.dialogFlg = 2;
        app.memo_dialog_str = str;
        app.memo_dialog_mode = (short) mode;
        this.shared_data.joy_wait = 5L;
        this.shared_data.not_flip_cnt++;
    }

    /// <summary>
    /// Draws the stored memo lines from inside a 560×400 box centred on 960×640, which puts the
    /// box's top-left at (200, 120). Text starts at (240, 200) with 18 px per line.
    /// </summary>
    private void memo_dialog(GameLib app)
    {
        int top;
        this.memo_dialog_mode_ctrl(app, app.memo_dialog_mode);
        this.shared_data.sys_2d_ofs_x = 0;
        this.shared_data.sys_2d_ofs_y = 0;
        int boxWidth = 560;
        int boxHeight = 400;
        int left = (960 - boxWidth) / 2;
        top = (640 - boxHeight) / 2;
        this.shared_data.sys_2d_ofs_x = 0;
        this.shared_data.sys_2d_ofs_y = 0;
        this.__setColor(app, 0xffffff);
        int x = left + 0x28;
        int y = top + 80;
        int lineStep = 0x12;
        // The loop stops at the first null entry, so the string array must end with a null.
        for (int i = 0; app.memo_dialog_str[i] != null; i++)
        {
            app.cur_msg_len = (short) this.get_str_width(app.memo_dialog_str[i]);
            this._code_drawString(app, app.memo_dialog_str[i], 0, 0xffff, x, y + (lineStep * i), 0, 0xffff);
        }
        x = (left + boxWidth) - 80;
        y = (top + boxHeight) - 80;
        app.diaTim++;
    }

    private void memo_dialog_mode_ctrl(GameLib app, int mode)
    {
        this.dialog_game_draw(app, 0);
    }

    /// <summary>
    /// Turns (map, place) into a flat section index: the place counts of all earlier maps, at most
    /// the first 32, plus pla_no. With counts {3,2,…}, map 2 place 1 gives 3+2+1 = 6.
    /// </summary>
    private int gctrl_map_idx_get(GameLib app, int map_no, int pla_no)
    {
        int index = 0;
        for (int i = 0; (i < map_no) && (i < 0x20); i++)
        {
            index += this.map_pla_cnt_tbl[i];
        }
        return (index + pla_no);
    }

    /// <summary>
    /// Reads section 2, the scroll-stop rectangles. Byte 0 holds the count, and each rectangle that
    /// follows has four two-byte values read by bdat_get, in tile units. Rectangles are read only
    /// when the count is at most 50. scr_stop_idx is left at -1 until a stop is picked.
    /// </summary>
    private void gctrl_map_stop_get(GameLib app, int map_no, int pla_no)
    {
        int readSize = this.map_data_read(app, 2, this.gctrl_map_idx_get(app, map_no, pla_no), app.any_buff);
        app.map_stop_no = (sbyte) pla_no;
        app.scr_stop_cnt = 0;
        if (readSize > 0)
        {
            app.scr_stop_cnt = app.any_buff[0];
            if (app.scr_stop_cnt <= 50)
            {
                int index = 1;
                int stopIdx = 0;
                while (stopIdx < app.scr_stop_cnt)
                {
                    int edge = 0;
                    while (edge < 4)
                    {
                        app.scr_stop[stopIdx][edge] = (short) this.bdat_get(app, app.any_buff, index, 2);
                        // Tile units become pixels at 60 px per tile, so an edge value of 5
                        // becomes 300.
                        app.scr_stop[stopIdx][edge] = (short) (app.scr_stop[stopIdx][edge] * 60);
                        index += 2;
                        edge++;
                    }
                    stopIdx++;
                }
            }
        }
        app.scr_stop_idx = -1;
    }

    /// <summary>
    /// Finds the first rectangle whose half-open span [x0,x2)×[y0,y2) contains the point and stores
    /// its index. If none matches, the index stays 0.
    /// </summary>
    private void gctrl_map_stop_set_sub(GameLib app, short x, short y)
    {
        app.scr_stop_idx = 0;
        int index = 0;
        while (index < app.scr_stop_cnt)
        {
            if (((x >= app.scr_stop[index][0]) && (x < app.scr_stop[index][2])) && ((y >= app.scr_stop[index][1]) && (y < app.scr_stop[index][3])))
            {
                app.scr_stop_idx = index;
                return;
            }
            index++;
        }
    }

    /// <summary>
    /// Same search as gctrl_map_stop_set_sub, but it also copies the matching rectangle into the
    /// scroll limits. If no rectangle matches, the limits cover the whole map, map_size × 60 px.
    /// </summary>
    private void gctrl_map_stop_set(GameLib app, short x, short y)
    {
        app.scr_stop_idx = 0;
        int index = 0;
        while (index < app.scr_stop_cnt)
        {
            if (((x >= app.scr_stop[index][0]) && (x < app.scr_stop[index][2])) && ((y >= app.scr_stop[index][1]) && (y < app.scr_stop[index][3])))
            {
                app.scr_stop_idx = index;
                app.scr_min_x = app.scr_stop[index][0];
                app.scr_min_y = app.scr_stop[index][1];
                app.scr_max_x = app.scr_stop[index][2];
                app.scr_max_y = app.scr_stop[index][3];
                break;
            }
            index++;
        }
        if (index >= app.scr_stop_cnt)
        {
            app.scr_min_x = app.scr_min_y = 0;
            app.scr_max_x = app.map_size_x * 60;
            app.scr_max_y = app.map_size_y * 60;
        }
    }

    /// <summary>
    /// Reads section 3, the warp records. Byte 0 holds the count (read only when it is at most
    /// 100), followed by 11 bytes per record. worp_data_get_tbl maps each column to a map_worp
    /// field, and a negative entry skips that byte while the read position still advances.
    /// </summary>
    private void gctrl_map_worp_get(GameLib app, int map_no, int pla_no)
    {
        int fieldIdx;
        int readSize = this.map_data_read(app, 3, this.gctrl_map_idx_get(app, map_no, pla_no), app.any_buff);
        app.map_worp_make_flg = 0;
        app.map_worp_cnt = 0;
        if (readSize > 0)
        {
            app.map_worp_cnt = app.any_buff[0];
            if (app.map_worp_cnt <= 100)
            {
                int index = 1;
                int worpIdx = 0;
                while (worpIdx < app.map_worp_cnt)
                {
                    int column = 0;
                    while (column < 11)
                    {
                        fieldIdx = this.worp_data_get_tbl[column];
                        if (fieldIdx >= 0)
                        {
                            app.map_worp[worpIdx][fieldIdx] = app.any_buff[index];
                        }
                        index++;
                        column++;
                    }
                    worpIdx++;
                }
            }
        }
    }

    /// <summary>
    /// Reads section 5, the height grid, making up to 50 read attempts while map_data_read returns
    /// 0. If every attempt fails, width and height stay 0 and nothing is filled. Bytes 0 and 1 hold
    /// the width and height, and packed 4-bit values follow.
    /// </summary>
    private void gctrl_map_height_get(GameLib app, int map_no, int pla_no)
    {
        int retry;
        int readSize = retry = 0;
        int height;
        int width = height = 0;
        while ((readSize == 0) && (retry < 50))
        {
            readSize = this.map_data_read(app, 5, this.gctrl_map_idx_get(app, map_no, pla_no), app.any_buff);
            if (readSize > 0)
            {
                width = app.any_buff[0] & 0xff;
                height = app.any_buff[1] & 0xff;
            }
            else
            {
                retry++;
            }
        }
        int packed = 0;
        int index = 2;
        int nibbleCnt = 0;
        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                int value;
                // Values are taken high nibble first, and nibbleCnt carries on across rows, so
                // odd-width rows share a byte with the next row. Byte 0x30 gives 3 and then 0, and
                // 0 is stored as 14.
                if ((nibbleCnt & 1) == 0)
                {
                    packed = app.any_buff[index++] & 0xff;
                    value = packed >> 4;
                }
                else
                {
                    value = packed & 15;
                }
                nibbleCnt++;
                if (value == 0)
                {
                    value = 14;
                }
                app.map_dat_height[j][i] = (sbyte) value;
            }
        }
    }

    /// <summary>
    /// Reads section 0, the tile grid, making up to 50 read attempts while map_data_read returns 0.
    /// Byte 0 holds the width and byte 2 the height. From byte 4, each cell is a two-byte
    /// little-endian pattern number, so bytes 0x34 0x12 give 0x1234.
    /// </summary>
    private void gctrl_map_ptn_tbl_get(GameLib app, int map_no, int pla_no)
    {
        int retry;
        int readSize = retry = 0;
        while ((readSize == 0) && (retry < 50))
        {
            readSize = this.map_data_read(app, 0, this.gctrl_map_idx_get(app, map_no, pla_no), app.any_buff);
            if (readSize > 0)
            {
                app.map_size_x = (short) (app.any_buff[0] & 0xff);
                app.map_size_y = (short) (app.any_buff[2] & 0xff);
            }
            else
            {
                retry++;
            }
        }
        int index = 4;
        for (int i = 0; i < app.map_size_y; i++)
        {
            for (int j = 0; j < app.map_size_x; j++)
            {
                app.map_data_put[j][i] = (app.any_buff[index + 1] & 0xff) << 8;
                app.map_data_put[j][i] |= app.any_buff[index] & 0xff;
                // Pattern 0xffff takes its walk value from chgWlk[0x257]. Every other pattern
                // indexes chgWlk directly.
                if (app.map_data_put[j][i] == 0xffff)
                {
                    app.map_data[j][i] = app.chgWlk[0x257];
                }
                else
                {
                    app.map_data[j][i] = app.chgWlk[app.map_data_put[j][i]];
                }
                index += 2;
            }
        }
    }

    /// <summary>
    /// Looks up (map, place) as the key (map_no &lt;&lt; 2) | pla_no in map_file_chg_tbl, so map 5
    /// place 1 gives key 21. The table ends at a -1 key. A match returns its file number; otherwise
    /// map_no is returned. Keys stay unique only for pla_no 0 to 3.
    /// </summary>
    private int map_file_tbl_idx_get(GameLib app, int map_no, int pla_no)
    {
        int index = 0;
        int fileNo = map_no;
        int key = (map_no << 2) | pla_no;
        while (this.map_file_chg_tbl[index][0] != -1)
        {
            if (key == this.map_file_chg_tbl[index][0])
            {
                fileNo = this.map_file_chg_tbl[index][1];
                break;
            }
            index++;
        }
        return fileNo;
    }
}
