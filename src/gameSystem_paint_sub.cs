using System;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using Random = System.Random;

public partial class gameSystem
{
    /// <summary>
    /// Called once per frame with the shared GameLib state. Every return inside it ends the frame
    /// early, so anything below that return is skipped for that frame, including the phase switch,
    /// the soft-key label update and ijyou_soubi_chk.
    /// </summary>
    private void paint_sub(GameLib app)
    {
        // Scratch locals shared by all phases. The same names (i, j, k, k2, qs, defAdd, l and
        // others) are loop counters in one case and coordinates, flags or stat values in another,
        // so read each use inside its own case.
        int i;
        int j;
        int k;
        int l;
        int i2;
        int j2;
        int k2;
        int k3;
        int width;
        int u;
        int v;
        int defAdd;
        int l2;
        int xc;
        int yc;
        int y2;
        int qs;
        int agiPer;
        int hitR;
        int w3;
        int jobn;
        int atk;
        int atk_base;
        int intel;
        int intel_base;
        int def;
        int def_base;
        int agi;
        int sp_max;
        int sp;
        int hp_max;
        int hp;
        int mon_sp;
        int mon_hp;
        int mon_agi;
        int mon_type;
        int rate_hp;
        int rate_agi;
        int rate_sp;
        int rate_def;
        int rate_atk;
        int skl_idx;
        int tag_idx;
        int tag_per;
        int keep_bai_flg;
        float amb_on;
        float amb_off;
        int[] para_rate_tbl;
        int[] atk_rate_tbl;
        int[] agi_rate_tbl;
        float[] pos_adj;
        // flg starts false every frame. In the selection screens it becomes true when a touch
        // lands on the entry that is already highlighted, which the code treats as a confirm. Case
        // 6 reuses it for "a save slot exists", and case 76 for "the special enemy roll has
        // already happened".
        bool flg = false;
        // First call only: marks the app initialised and draws the start screen, then returns, so
        // not even key_proc runs on that frame.
        if (app.init_flg == 0)
        {
            app.init_flg = 1;
            init_start_draw();
            return;
        }
        // While back_draw_cnt is positive, each call only paints the 960x640 screen black and
        // counts down. A value of 3 gives three black frames before normal processing resumes.
        if (back_draw_cnt > 0)
        {
            __setColor(app, 0);
            _fillRect(0, 0, 960, 640);
            back_draw_cnt--;
            return;
        }
        // The font is reset at the top of every frame. Sizes set by phases 44, 39 and the prologue
        // therefore do not leak into the next phase.
        setFont(0, KEY_DIR_12);
        // key_proc runs before every reader of shared_data.joyTrg and app.joyCnt below, so all
        // phases see this frame's input.
        key_proc(app);
        // chr_soubi_keep here pairs with ijyou_soubi_chk at the end of the frame. Both run only
        // while keep_data_chk_start is non-zero, and the title setup in cases 5 and 6 clears that
        // field.
        if (app.keep_data_chk_start != 0)
        {
            chr_soubi_keep(app);
        }
        // Cleared every frame, so any code that needs it set must set it again on each frame.
        zoom_normal_flg = 0;
        // An open dialog owns the whole frame. It is redrawn, and the method returns before the
        // resource loader or any phase runs, until a trigger in mask 9216 closes it.
        if (shared_data.dialogFlg != 0)
        {
            dialog(app, "rewrite");
            if ((shared_data.joyTrg & 9216) != 0)
            {
                // When the dialog closes during phase KEY_DIR_1 or phase 10, not_flip_cnt is set
                // to 2, the same value the title's Continue path sets after loading.
                if ((shared_data.gamPha == KEY_DIR_1) || (shared_data.gamPha == 10))
                {
                    shared_data.not_flip_cnt = 2;
                }
                // Empties the dialog text buffers and their colour count so the next dialog starts
                // blank. map_rewrite_flg asks for a map redraw on the next map frame.
                app.diaSubStr = "";
                for (i = 0; i < 2; i++)
                {
                    app.dia_sub_str[i] = "";
                }
                app.dia_sub_str_col_num = 0;
                app.map_rewrite_flg = 1;
                shared_data.dialogFlg = 0;
                app.dialog_disp_flg = 0;
                // Mask 524288 in mnuFlg decides how the soft keys come back. Setting sftKeyChg to
                // the current number while zeroing sftKeyNum makes the label code after the switch
                // see a change and redraw the same label. With the mask set, the right label is
                // forced to KEY_DIR_9 and selection mode 2 over player_max entries is reopened.
                if ((shared_data.mnuFlg & 524288) != 0)
                {
                    app.sftKeyChg = app.sftKeyNum;
                    app.sftKeyNum = 0;
                    app.sftKeyChg2 = KEY_DIR_9;
                    app.sftKeyNum2 = KEY_DIR_9;
                    sel_ctrl_init(app, 2, app.selUse, app.player_max);
                }
                else
                {
                    app.sftKeyChg = app.sftKeyNum;
                    app.sftKeyNum = 0;
                    app.sftKeyChg2 = app.sftKeyNum2;
                    app.sftKeyNum2 = 0;
                    // A pending item or skill use carries on after the dialog only if it can still
                    // be paid for. i records that outcome; it stays 0 when the mode is not 1, 2,
                    // 5, 6 or 7, or when the check fails.
                    if (app.item_use_mode != 0)
                    {
                        snd_req_sub(app, KEY_DIR_4, 1);
                        i = 0;
                        if ((app.item_use_mode == 1) || (app.item_use_mode == 2) || (app.item_use_mode == 7))
                        {
                            // Modes 1, 2 and 7 need at least one of use_item_num still held. Mode
                            // 2 reopens the target list with a single entry; the others open one
                            // entry per party member.
                            if (get_have_item_num(app, app.use_item_num, 0) != 0)
                            {
                                i = 1;
                                if (app.item_use_mode == 2)
                                {
                                    sel_ctrl_init(app, 1, app.selUse, 1);
                                }
                                else
                                {
                                    sel_ctrl_init(app, 1, app.selUse, app.player_max);
                                }
                            }
                        }
                        else if ((app.item_use_mode == 5) || (app.item_use_mode == 6))
                        {
                            // Modes 5 and 6 compare the user's value at scr_hensu[410 +
                            // use_item_chr] (the slot case 76 loads as hp) with the cost from
                            // ace_shouhi_sp_get for the skill row of use_item_num; an equal value
                            // is enough. Mode 6 targets one entry and mode 5 the whole party.
                            if (app.scr_hensu[410 + app.use_item_chr] >= ace_shouhi_sp_get(app, app.use_item_chr, skill_data_tbl[(int)app.use_item_num][0], app.use_item_num))
                            {
                                i = 1;
                                if (app.item_use_mode == 6)
                                {
                                    sel_ctrl_init(app, 1, app.selUse, 1);
                                }
                                else
                                {
                                    sel_ctrl_init(app, 1, app.selUse, app.player_max);
                                }
                            }
                        }
                        // The use cannot continue. -8321 is ~8320, so the AND clears the 8192 and
                        // 128 bits of mnuFlg. The use state then returns to its idle values: -1
                        // for item and character, 0 for mode.
                        if (i == 0)
                        {
                            shared_data.mnuFlg &= -8321;
                            app.use_item_num = -1;
                            app.use_item_chr = -1;
                            app.item_use_mode = 0;
                        }
                    }
                }
            }
            return;
        }
        // Staged resource loading. Each frame runs one step code from row get_res_mode-1 of
        // get_res_mode_tbl and then returns, so the phase switch and the sysTim clock stay paused
        // until the row reaches step 4.
        if (app.get_res_mode != 0)
        {
            // This is an assignment, not an OR: every loader frame replaces all sys_window_flg
            // bits with KEY_DIR_20.
            shared_data.sys_window_flg = KEY_DIR_20;
            switch (get_res_mode_tbl[app.get_res_mode - 1][(int)app.get_res_mode_idx])
            {
                // Step 1 restarts the loader's own frame counter from sysTim and empties the
                // gauge. Steps 2, 3, 7 and 9 set draw_gage_len to 90, 180, 270 and 360.
                case 1:
                    app.curTim = app.sysTim;
                    app.draw_gage_len = 0;
                    break;
                case 2:
                    app.draw_gage_len = 90;
                    break;
                case 3:
                    // Step 3 needs 409600 bytes free. If that much is not free, err_code 2 is set
                    // and the method returns before the index advances, so the row never gets past
                    // this step.
                    if (check_free_size(app, 409600) == 0)
                    {
                        shared_data.err_code = 2;
                        return;
                    }
                    char_font_set(app, 1);
                    char_font_set(app, 2);
                    app.datIni = 1;
                    app.draw_gage_len = 180;
                    break;
                case 7:
                    app.draw_gage_len = 270;
                    break;
                case 9:
                    app.draw_gage_len = 360;
                    break;
                case 8:
                    // Step 8 holds while coroutine_pha is 1. The decrement here cancels the
                    // increment below, so the index stays on step 8 each frame until coroutine_pha
                    // changes.
                    if (coroutine_pha == 1)
                    {
                        app.get_res_mode_idx--;
                    }
                    break;
            }
            // Step 4 is the terminator and never advances the index. Any other step code without a
            // case just moves to the next entry.
            if (get_res_mode_tbl[app.get_res_mode - 1][(int)app.get_res_mode_idx] != 4)
            {
                app.get_res_mode_idx++;
            }
            // Loader mode 1 shows the boot start screen. Other modes paint black and, unless
            // scr_flg[111] is set, draw patterns 98 and 99. Pattern 99 is offset by curTim%8 times
            // KEY_DIR_SC_DN, so it cycles through eight frames.
            if (app.get_res_mode == 1)
            {
                init_start_draw();
            }
            else
            {
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                if (app.scr_flg[111] == 0)
                {
                    draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                    draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.curTim % 8 * KEY_DIR_SC_DN, 0);
                }
            }
            // The loader ends only when it is on step 4 and curTim%8 matches sysTim%8, so the
            // eight-frame spinner stops on the frame its clock resumes at. Example: sysTim 5 with
            // step 4 reached at curTim 10 (10%8 is 2) runs three more frames, ending when curTim
            // is 13. The AND with -33 then clears bit 32 of sys_window_flg.
            if ((get_res_mode_tbl[app.get_res_mode - 1][(int)app.get_res_mode_idx] == 4) && (app.sysTim % 8 == app.curTim % 8))
            {
                app.get_res_mode = 0;
                app.get_res_mode_idx = 0;
                shared_data.sys_window_flg &= -33;
            }
            // curTim counts loader frames here. Outside the loader it is overwritten from sysTim
            // every frame.
            app.curTim++;
            return;
        }
        // sysTim is the main frame clock and runs only outside dialogs and the loader. curTim
        // steps 0, 1, 2 every two frames and curTim2 every four. Example: sysTim 10 gives curTim
        // 5%3 = 2 and curTim2 2%3 = 2; sysTim 12 gives curTim 0.
        app.sysTim++;
        app.curTim = app.sysTim / 2 % 3;
        app.curTim2 = app.sysTim / 4 % 3;

        // One-slot buffer for strings built with string.Format in the progress, download and
        // game-over screens.
        string[] s_work = new string[1];
        string pname;
        string sname;
        string path;
        string st;
        string sx;
        string sy;
        string sz;
        // Main phase dispatch on shared_data.gamPha. A case either sets the next phase and jumps
        // into it with goto case, so setup and the first frame run together, or sets it and breaks
        // so the next frame picks it up.
        switch (shared_data.gamPha)
        {
            // Phase 0 (boot): both soft labels are blanked and marked -1, meaning no pending
            // change. app.gamMod then walks through storage checks and save loading over several
            // frames before handing off to the download phases.
            case 0:
                _setSoftLabel(app, 0, "");
                app.sftKeyChg = -1;
                app.sftKeyNum = 0;
                _setSoftLabel(app, 1, "");
                app.sftKeyChg2 = -1;
                app.sftKeyNum2 = 0;
                init_start_draw();
                __setColor(app, 16777215);
                switch (app.gamMod)
                {
                    case 0:
                        shared_data.sys_window_flg = 2;
                        // Substate 0: if there is no error yet and file_free_size returns 0,
                        // err_code 1 is set and the method returns, so boot stops on this
                        // substate.
                        if ((shared_data.err_code == 0) && (file_free_size(app) == 0))
                        {
                            shared_data.err_code = 1;
                            return;
                        }
                        app.gamMod = KEY_DIR_8;
                        break;
                    case 20:
                        // Substate 20 opens the record store. Any err_code it leaves stops boot
                        // here by returning each frame.
                        _initRecordStore(app);
                        if (shared_data.err_code != 0)
                        {
                            return;
                        }
                        app.gamMod = 3;
                        break;
                    case 3:
                        // Substate 3 first reads the system save into any_buff rather than
                        // sys_save. That way a blank store (first byte 0) or a forced re-init
                        // through gamIniFlg is detected before the real settings are touched.
                        data_idx_load(app, app.any_buff, 0, shared_data.sys_save.Length);
                        if ((shared_data.gamIniFlg) || (app.any_buff[0] == 0))
                        {
                            // Fresh start: clears 2000 scenario flags, 2000 scenario values, the 3
                            // x 89 temp block and KEY_DIR_8 entries of kakin_hensu. It then goes
                            // to substate 1, which writes the first-run marker.
                            shared_data.gamIniFlg = false;
                            i = 0;
                            while (i < 2000)
                            {
                                app.scr_flg[i] = 0;
                                i++;
                            }
                            i = 0;
                            while (i < 2000)
                            {
                                app.scr_hensu[i] = 0;
                                i++;
                            }
                            i = 0;
                            while (i < 3)
                            {
                                j = 0;
                                while (j < 89)
                                {
                                    app.tmp_hensu[i * 89 + j] = 0;
                                    j++;
                                }
                                i++;
                            }
                            i = 0;
                            while (i < KEY_DIR_8)
                            {
                                app.kakin_hensu[i] = 0;
                                i++;
                            }
                            app.gamMod = 1;
                            snd_vol_chg(app);
                        }
                        else
                        {
                            // Existing save: sys_save is loaded and volume applied. Two 16-bit key
                            // positions are rebuilt little-endian from bytes 200-201 and 202-203;
                            // for example, bytes 0x34 then 0x12 give 0x1234. The & 0xff masks stop
                            // the sign bit of a cast byte from spreading into the high bits.
                            data_idx_load(app, shared_data.sys_save, 0, shared_data.sys_save.Length);
                            snd_vol_chg(app);
                            key_pos_chg((((short)(shared_data.sys_save[200 + 1]) & 0xff) << 8) | (short)(shared_data.sys_save[200]) & 0xff, (((int)(shared_data.sys_save[202 + 1]) & 0xff) << 8) | (int)(shared_data.sys_save[202]) & 0xff);
                            // sys_save[0] is the first-run marker. A value of 0 routes through
                            // substate 1 to set and save it; anything else goes straight to
                            // substate 2.
                            if (shared_data.sys_save[0] == 0)
                            {
                                app.gamMod = 1;
                            }
                            else
                            {
                                app.gamMod = 2;
                            }
                        }
                        app.gage_disp_flg = 1;
                        break;
                    case 1:
                        // Writes the marker only when it is not already 1, so this save happens
                        // once per store.
                        if (shared_data.sys_save[0] != 1)
                        {
                            shared_data.sys_save[0] = 1;
                            data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                        }
                        app.gamMod = 2;
                        break;
                    case 2:
                        // Substate 2 leaves boot. It starts loader mode 1 (the boot start screen)
                        // and sets phase 60, which runs only after that loader row reaches step 4.
                        app.get_res_mode = 1;
                        app.get_res_mode_idx = 0;
                        app.draw_gage_len = 0;
                        shared_data.gamPha = 60;
                        app.gage_disp_flg = 0;
                        app.fade_cnt = 0;
                        shared_data.key_spr_not_draw = 1;

                        // Controller buttons are reset only when icade_btn_data_init_chk asks for
                        // it, and sys_save[101] decides whether the controller is active. Phases 5
                        // and 6 repeat this setup for the title.
                        if (icade_btn_data_init_chk())
                        {
                            icade_btn_data_init();
                        }
                        icade_joy_data_work_set();
                        if (shared_data.sys_save[101] != 0) icade_active = true; else icade_active = false;
                        icade_key_csr_init();
                        break;
                }
                break;
            // Phase 60 prepares the external data download. It runs the plugin init, sets the file
            // prefix that every name below is built from, and puts -1 in coroutine_make_flg_req,
            // meaning no deferred request. It then falls straight into phase 61 in the same frame.
            case 60:    //サブダウンロード
                app.gamMod = KEY_DIR_10;
                shared_data.gamPha = 61;
                Binding.exe_plugin_init();
                dl_fname = "data43_";
                app.fade_cnt = 0;
                coroutine_make_flg_req = -1;
                goto case 61;
            case 61:    //サブダウンロード
                // Phase 61 runs the download screens, switching on app.gamMod. Each frame starts
                // from a black screen. game_start_flg marks the substates that keep the boot start
                // screen visible under the fade overlay.
                bool game_start_flg = false;
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                switch (app.gamMod)
                {
                    // Substate 33 is a five-frame fade used between screens. Once fade_cnt reaches
                    // 5, it either ends the download flow with phase 2 (when gamModNext is
                    // KEY_DIR_22) or switches to gamModNext. Only at that point is a deferred
                    // coroutine request copied into coroutine_make_flg, so that work starts after
                    // the fade.
                    case 33:
                        game_start_flg = true;
                        app.fade_cnt++;
                        if (app.fade_cnt >= 5)
                        {
                            if (app.gamModNext == KEY_DIR_22)
                            {
                                shared_data.gamPha = 2;
                            }
                            else
                            {
                                app.gamMod = app.gamModNext;
                                if (coroutine_make_flg_req >= 0)
                                {
                                    coroutine_make_flg = coroutine_make_flg_req;
                                    coroutine_make_flg_req = -1;
                                }
                            }

                            // Cleared so the start screen and overlay are not drawn on the frame
                            // where the switch happens.
                            game_start_flg = false;
                        }
                        break;
                    case 22:
                        // Substate 22 clears all download counters and the file queue before the
                        // storage scan.
                        game_start_flg = true;

                        data_download_idx = 0;
                        data_download_max = 0;
                        data_download_retry_cnt = 0;
                        data_download_progress = 0;
                        data_download_progress_add = 0;
                        for (i = 0; i < sub_download_file_tbl.Length; i++)
                        {
                            data_download_tbl[i] = 0;
                        }
                        app.gamMod = KEY_DIR_11;
                        break;
                    case 23:
                        game_start_flg = true;
                        // Substate 23 scans storage. stFlg gets bit 1 when any data file or its
                        // _hs.bin hash exists on the SD path, and bit 2 when one exists on the
                        // internal path. It is not reset per file, so bits found for earlier files
                        // still count, and the scan stops as soon as both bits are set.
                        int stFlg = 0;
                        for (i = 0; i < sub_download_file_tbl.Length; i++)
                        {
                            // A name is the prefix, a two-digit index and that file's extension.
                            // For example, prefix data43_ and index 5 give data43_05.<ext> and
                            // hash file data43_05_hs.bin.
                            sname = string.Format("{0}{1, 2:d2}.{2}", dl_fname, i, download_file_ext_tbl[i]);
                            pname = string.Format("{0}{1, 2:d2}_hs.bin", dl_fname, i);
                            if (sdcard_path != null)
                            {
                                if ((File.Exists(sdcard_path + sname)) || (File.Exists(sdcard_path + pname)))
                                {
                                    stFlg |= 1;
                                }
                            }
                            if ((File.Exists(mem_path + sname)) || (File.Exists(mem_path + pname)))
                            {
                                stFlg |= 2;
                            }
                            // Files split into pieces (sub_download_file_tbl entry above 1) also
                            // count any piece. A piece is named X, the two-digit piece number, the
                            // prefix and the file index; for example, piece 2 of file 5 is
                            // X02data43_05.bin.
                            if ((sub_download_file_tbl[i] > 1) && (stFlg != 3))
                            {
                                for (j = 0; j < sub_download_file_tbl[i]; j++)
                                {
                                    sname = string.Format("X{0, 2:d2}{1}{2, 2:d2}.bin", j, dl_fname, i);
                                    pname = string.Format("X{0, 2:d2}{1}{2, 2:d2}_hs.bin", j, dl_fname, i);
                                    if (sdcard_path != null)
                                    {
                                        if ((File.Exists(sdcard_path + sname)) || (File.Exists(sdcard_path + pname)))
                                        {
                                            stFlg |= 1;
                                        }
                                    }
                                    if ((File.Exists(mem_path + sname)) || (File.Exists(mem_path + pname)))
                                    {
                                        stFlg |= 2;
                                    }
                                }
                            }
                            if (stFlg == 3)
                            {
                                break;
                            }
                        }
                        // Scan result: 0 means nothing was found, 1 or 2 means data exists in one
                        // place, 3 means data exists in both places.
                        if (stFlg != 3)
                        {
                            // Nothing found: after a fade, the download prompt opens with 3
                            // choices when the SD card is readable (fetching its path if still
                            // unknown), otherwise with 2. old_ver_res_file_delete also runs here.
                            if (stFlg == 0)
                            {
                                app.gamModNext = KEY_DIR_14;
                                app.gamMod = KEY_DIR_21;
                                app.selAsk = 0;
                                i = 3;
                                if (Binding.sdcard_read_chk() == false)
                                {
                                    i = 2;
                                }
                                else if (sdcard_path == null)
                                {
                                    sdcard_path = Binding.sdcard_path;
                                }
                                sel_ctrl_init(app, 0, app.selAsk, i);
                                old_ver_res_file_delete();
                            }
                            else
                            {
                                // Data in one place: storage_mode becomes 1 (SD path) when bit 1
                                // was seen, else 0 (internal path). If bdat_get reads 66 at
                                // KEY_DIR_21 (the value bdat_set stores after a complete check),
                                // the check is skipped. Otherwise a fade leads to the
                                // external-data check screen, with coroutine request 4 deferred
                                // until the fade ends.
                                if ((stFlg & 1) != 0)
                                {
                                    storage_mode = 1;
                                }
                                else
                                {
                                    storage_mode = 0;
                                }
                                if (bdat_get(app, shared_data.sys_save, KEY_DIR_21, 4) != 66)
                                {
                                    app.gamModNext = KEY_DIR_20;
                                    app.gamMod = KEY_DIR_21;
                                    coroutine_make_flg_req = 4;
                                }
                                else
                                {
                                    app.gamMod = KEY_DIR_13;
                                }
                            }
                        }
                        else
                        {
                            // Data in both places: a fade leads to the three-way choice of which
                            // copy to delete.
                            app.gamModNext = KEY_DIR_12;
                            app.gamMod = KEY_DIR_21;
                            app.selAsk = 0;
                            sel_ctrl_init(app, 0, app.selAsk, 3);
                        }
                        break;
                    case 24:
                        // Substate 24 asks which copy to remove. The entry equal to selAsk is
                        // drawn with frame colour 8256, text colour 16776960 and an outline.
                        __setColor(app, 16777215);
                        if (japan)
                        {
                            drawStringCenter("外部データが本体と外部ストレージの両方に存在します。", 480, 100);
                            drawStringCenter("容量削減のために、片方を削除することをおすすめします。", 480, 128);
                            drawStringCenter("キャンセル時は本体のデータを使用します。", 480, 156);
                        }
                        else
                        {

                            drawStringCenter("External data exists on both the mobile device and external storage.", 480, 100);
                            drawStringCenter("It is recommended to delete one set of data conserve space.", 480, 128);
                            drawStringCenter("Canceling this action will use the data on the mobile device.", 480, 156);
                        }
                        i = 0;
                        while (i < app.selMax)
                        {
                            u = KEY_DIR_20;
                            qs = 1;
                            __setColor(app, 16777215);
                            if (i == app.selAsk)
                            {
                                u = 8256;
                                __setColor(app, 16776960);
                                setHutiColor(app, 0);
                                qs |= 4;
                            }
                            draw_win_cur_area(app, 138, 210 + i * KEY_ALL_WORK_IDX, 684, 80, u, KEY_DIR_0 + i);
                            if (japan)
                            {
                                drawString_sub(app, res_del_str[i], 480, 238 + i * KEY_ALL_WORK_IDX, qs);
                            }
                            else
                            {
                                drawString_sub(app, e_res_del_str[i], 480, 238 + i * KEY_ALL_WORK_IDX, qs);
                            }
                            i++;
                        }
                        // Touch selection: when joyCnt has none of the 1225 bits set and a trigger
                        // in 28672 arrives, get_sc_key_idx gives the touched entry. Touching the
                        // entry already selected confirms through flg; touching another entry only
                        // moves the cursor and plays a sound.
                        if (((app.joyCnt & 1225) == 0) && ((shared_data.joyTrg & 28672) != 0))
                        {
                            i = app.selAsk;
                            app.selAsk = get_sc_key_idx(shared_data.joyTrg & 28672);
                            if (i == app.selAsk)
                            {
                                flg = true;
                            }
                            else
                            {
                                snd_req_sub(app, KEY_DIR_3, 1);
                                sel_ctrl_init(app, 0, app.selAsk, app.selMax);
                            }
                        }
                        if (((shared_data.joyTrg & _KEY_DIR_SELECT) != 0) || (flg))
                        {
                            // The last entry keeps both copies and uses internal storage. Entry 0
                            // keeps the SD copy (storage_mode 1) and deletes every file, hash and
                            // piece from the internal path. Entry 1 keeps the internal data and
                            // deletes from the SD path. Each delete swallows its own exception, so
                            // one missing or locked file does not stop the rest.
                            if (app.selAsk == (app.selMax - 1))
                            {
                                storage_mode = 0;
                            }
                            else
                            {
                                string ByPath;
                                if (app.selAsk == 0)
                                {
                                    storage_mode = 1;
                                    ByPath = mem_path;
                                }
                                else
                                {
                                    storage_mode = 0;
                                    ByPath = sdcard_path;
                                }

                                for (i = 0; i < sub_download_file_tbl.Length; i++)
                                {
                                    sname = string.Format("{0}{1, 2:d2}.{2}", dl_fname, i, download_file_ext_tbl[i]);
                                    pname = string.Format("{0}{1, 2:d2}_hs.bin", dl_fname, i);

                                    try
                                    {
                                        File.Delete(ByPath + sname);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    try
                                    {
                                        File.Delete(ByPath + pname);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    if (sub_download_file_tbl[i] > 1)
                                    {
                                        for (j = 0; j < sub_download_file_tbl[i]; j++)
                                        {
                                            sname = string.Format("X{0, 2:d2}{1}{2, 2:d2}.bin", j, dl_fname, i);
                                            pname = string.Format("X{0, 2:d2}{1}{2, 2:d2}_hs.bin", j, dl_fname, i);

                                            try
                                            {
                                                File.Delete(ByPath + sname);
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            try
                                            {
                                                File.Delete(ByPath + pname);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                            // Same check for the stored value 66 as in substate 23. Here the
                            // request is issued at once, because no fade comes before the next
                            // screen.
                            if (bdat_get(app, shared_data.sys_save, KEY_DIR_21, 4) != 66)
                            {
                                app.gamMod = KEY_DIR_20;
                                coroutine_make_flg = 4;
                            }
                            else
                            {
                                app.gamMod = KEY_DIR_13;
                            }
                        }
                        else
                        {
                            // No confirm this frame, so sel_ctrl handles cursor movement.
                            app.selAsk = sel_ctrl(app);
                        }
                        break;
                    case 32:
                        // Substate 32 shows progress while request 4 processes the files one at a
                        // time, using data_download_idx as the current file.
                        __setColor(app, 16777215);
                        if (japan)
                        {
                            s_work[0] = string.Format("外部データのバージョンをチェックしています。({0}/{1})", data_download_idx + 1, sub_download_file_tbl.Length);
                        }
                        else
                        {
                            s_work[0] = string.Format("Checking external data version... ({0}/{1})", data_download_idx + 1, sub_download_file_tbl.Length);
                        }
                        drawStringCenter(s_work[0], 480, 240);
                        // Progress is a fraction of all files scaled by 65536: i = (done*100 +
                        // partial) * 65536 / (files*100), and j = i * 560 / 65536 pixels of the
                        // 560-wide bar. Example: 3 files, progress 100 and partial 50 give i =
                        // 32768 and j = 280, half the bar. The black rect then covers the unfilled
                        // right part.
                        i = ((data_download_progress + data_download_progress_add) * 65536) / (sub_download_file_tbl.Length * 100);
                        fillRectGradationRGB(200, 300, 560, KEY_DIR_ANA_ALL, 7253, 21758, 100, 100, 1);
                        j = ((i * 560) / 65536);
                        if (j < 560)
                        {
                            __setColor(app, 0);
                            _fillRect(200 + j, 300, 560 - j, KEY_DIR_ANA_ALL);
                        }
                        window_draw3(app, 195, 295, 570, 60, 2048);

                        // data_download_end_flg is polled for the current file. 0 means still
                        // working, 1 means success, and any other non-zero value means failure.
                        if (data_download_end_flg != 0)
                        {
                            data_download_progress_add = 0;
                            // On success, 100 is added to progress and the next file is requested.
                            // After the last file, 66 is stored at KEY_DIR_21 and sys_save is
                            // written, so later boots skip this check.
                            if (data_download_end_flg == 1)
                            {
                                data_download_progress += 100;
                                data_download_idx++;
                                data_download_retry_cnt = 0;
                                if (data_download_idx >= sub_download_file_tbl.Length)
                                {
                                    app.gamMod = KEY_DIR_13;
                                    bdat_set(app, shared_data.sys_save, KEY_DIR_21, 66, 4);
                                    data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                                }
                                else
                                {
                                    coroutine_make_flg = 4;
                                }
                                data_download_end_flg = 0;
                            }
                            else
                            {
                                // On failure, the frame blocks for 3 seconds and then retries. The
                                // count restarts at 0 after each success, so three retries follow
                                // the first failure, and the fourth failure (count 4) goes to the
                                // error screen.
                                Thread.Sleep(3000);
                                data_download_retry_cnt++;
                                if (data_download_retry_cnt > 3)
                                {
                                    app.gamMod = KEY_DIR_18;
                                }
                                else
                                {
                                    coroutine_make_flg = 4;
                                    data_download_end_flg = 0;
                                }
                            }
                        }
                        break;
                    case 25:
                        // Substate 25 verifies local data against its hash files and builds the
                        // download queue. data_download_tbl holds failing file indices, and
                        // data_download_sub_tbl holds the failing pieces of each split file, with
                        // data_download_sub_max counting them.
                        if (storage_mode == 1)
                        {
                            path = sdcard_path;
                        }
                        else
                        {
                            path = mem_path;
                        }
                        data_download_idx = 0;
                        data_download_max = 0;
                        data_download_retry_cnt = 0;
                        data_download_progress = 0;
                        data_download_progress_add = 0;
                        for (i = 0; i < sub_download_file_tbl.Length; i++)
                        {
                            data_download_tbl[i] = 0;
                            data_download_sub_idx[i] = 0;
                            sname = string.Format("{0}{1}{2, 2:d2}.{3}", path, dl_fname, i, download_file_ext_tbl[i]);
                            pname = string.Format("{0}{1}{2, 2:d2}_hs.bin", path, dl_fname, i);
                            // A whole file that fails chk_md5 is queued at slot data_download_max.
                            // For split files, each piece is then checked and only the failing
                            // pieces are queued.
                            if (!chk_md5(sname, pname))
                            {
                                data_download_tbl[data_download_max] = (short)i;
                                data_download_sub_max[i] = 0;
                                if (sub_download_file_tbl[i] > 1)
                                {
                                    for (k = 0; k < sub_download_file_tbl[i]; k++)
                                    {
                                        data_download_sub_tbl[i, k] = 0;
                                        sname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}.bin", path, k, dl_fname, i);
                                        pname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}_hs.bin", path, k, dl_fname, i);
                                        if (!chk_md5(sname, pname))
                                        {
                                            data_download_sub_tbl[i, data_download_sub_max[i]++] = (short)k;
                                        }
                                    }
                                    // All pieces passed but the whole file did not. If the whole
                                    // file exists, piece 0 is queued for download. If it is
                                    // missing, it is rebuilt from its pieces; a failed rebuild
                                    // ends the frame on the error screen with end_flg 3.
                                    if (data_download_sub_max[i] == 0)
                                    {
                                        sname = string.Format("{0}{1}{2, 2:d2}.{3}", path, dl_fname, i, download_file_ext_tbl[i]);
                                        if (File.Exists(sname))
                                        {
                                            data_download_sub_tbl[i, data_download_sub_max[i]++] = (short)0;
                                        }
                                        else
                                        {
                                            if (sub_download_file_make(path, data_download_tbl[data_download_max]) != 0)
                                            {
                                                app.gamMod = KEY_DIR_18;
                                                data_download_end_flg = 3;
                                                return;
                                            }
                                            // After a rebuild, the decrements undo the queue slot
                                            // and the loop step so the same file is checked again
                                            // in the same slot. Example: max 2 and i 5 become 1
                                            // and 4; then max++ and the loop's i++ bring them back
                                            // to 2 and 5.
                                            data_download_max--;
                                            i--;
                                        }
                                    }
                                }
                                data_download_max++;
                            }
                            else if (sub_download_file_tbl[i] > 1)
                            {
                                // This split file's whole file already passes its hash, so any
                                // pieces left over are deleted, ignoring errors.
                                for (k = 0; k < sub_download_file_tbl[i]; k++)
                                {
                                    sname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}.bin", path, k, dl_fname, i);
                                    pname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}_hs.bin", path, k, dl_fname, i);
                                    if (File.Exists(sname))
                                    {
                                        try
                                        {
                                            File.Delete(sname);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    if (File.Exists(pname))
                                    {
                                        try
                                        {
                                            File.Delete(pname);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                        // Nothing to download: the flow ends with phase 2 and the plugin is
                        // closed. If the fade has not run yet (fade_cnt below 5), it runs first
                        // through substate 33.
                        if (data_download_max == 0)
                        {
                            if (app.fade_cnt >= 5)
                            {
                                shared_data.gamPha = 2;
                            }
                            else
                            {
                                app.gamModNext = KEY_DIR_22;
                                app.gamMod = KEY_DIR_21;
                                game_start_flg = true;
                            }
                            Binding.exe_plugin_end();
                        }
                        else
                        {
                            // Something to download: the prompt substate opens with two choices,
                            // directly if the fade already ran, otherwise after it.
                            if (app.fade_cnt >= 5)
                            {
                                app.gamMod = KEY_DIR_15;
                            }
                            else
                            {
                                app.gamModNext = KEY_DIR_15;
                                app.gamMod = KEY_DIR_21;
                                game_start_flg = true;
                            }
                            app.selAsk = 0;
                            sel_ctrl_init(app, 0, app.selAsk, 2);
                        }
                        break;
                    case 26:
                        // Substate 26 asks before downloading. k2 is 1 with two choices and 0 with
                        // three. Three choices move the text 60 pixels up and take labels from
                        // res_down_str[0] onward; two choices take labels from entry 1 onward and
                        // start the boxes 60 pixels lower.
                        __setColor(app, 16777215);
                        k2 = 0;
                        if (app.selMax == 2)
                        {
                            k2 = 1;
                        }
                        if (japan)
                        {
                            drawStringCenter("アプリに必要なデータをダウンロードします。", 480, 100 - 60 * (1 - k2));
                            drawStringCenter("大量のデータがダウンロードされますので、", 480, 128 - 60 * (1 - k2));
                            drawStringCenter("容量を十分に確保し電波状況のよい環境で実行するようお願いします。", 480, 156 - 60 * (1 - k2));
                            drawStringCenter("モバイルネットワークをご利用の場合、", 480, 200 - 60 * (1 - k2));
                            drawStringCenter("ダウンロード完了までしばらく時間がかかる場合があります。", 480, 228 - 60 * (1 - k2));
                        }
                        else
                        {
                            drawStringCenter("Necessary data for the application will now be downloaded.", 480, 100 - 60 * (1 - k2));
                            drawStringCenter("Due to the size of the application, please confirm sufficient", 480, 128 - 60 * (1 - k2));
                            drawStringCenter("space and suitable reception before proceeding.", 480, 156 - 60 * (1 - k2));
                            drawStringCenter("If using a mobile network, it may take several minutes", 480, 200 - 60 * (1 - k2));
                            drawStringCenter("before the application download is complete.", 480, 228 - 60 * (1 - k2));
                        }
                        l = 0;
                        k3 = 0;
                        while (k3 < app.selMax)
                        {
                            u = KEY_DIR_20;
                            qs = 1;
                            __setColor(app, 16777215);
                            if (k3 == app.selAsk)
                            {
                                u = 8256;
                                __setColor(app, 16776960);
                                setHutiColor(app, 0);
                                qs |= 4;
                            }
                            draw_win_cur_area(app, 138, 210 + k2 * 60 + k3 * KEY_ALL_WORK_IDX + l, 684, 80, u, KEY_DIR_0 + k3);
                            if (japan)
                            {
                                drawString_sub(app, res_down_str[k2 + k3], 480, 210 + k2 * 60 + KEY_DIR_16 + k3 * KEY_ALL_WORK_IDX + l, qs);
                            }
                            else
                            {
                                drawString_sub(app, e_res_down_str[k2 + k3], 480, 210 + k2 * 60 + KEY_DIR_16 + k3 * KEY_ALL_WORK_IDX + l, qs);
                            }
                            k3++;
                        }
                        if (((app.joyCnt & 1225) == 0) && ((shared_data.joyTrg & 28672) != 0))
                        {
                            i = app.selAsk;
                            app.selAsk = get_sc_key_idx(shared_data.joyTrg & 28672);
                            if (i == app.selAsk)
                            {
                                flg = true;
                            }
                            else
                            {
                                snd_req_sub(app, KEY_DIR_3, 1);
                                sel_ctrl_init(app, 0, app.selAsk, app.selMax);
                            }
                        }
                        // On confirm, every file index is appended to data_download_tbl from slot
                        // data_download_max onward, and every piece of each split file is queued,
                        // so the download covers all data.
                        if (((shared_data.joyTrg & _KEY_DIR_SELECT) != 0) || (flg))
                        {
                            app.gamMod = KEY_DIR_16;
                            for (i = 0; i < sub_download_file_tbl.Length; i++)
                            {
                                data_download_tbl[data_download_max] = (short)i;
                                data_download_sub_max[i] = 0;
                                if (sub_download_file_tbl[i] > 1)
                                {
                                    for (j = 0; j < sub_download_file_tbl[i]; j++)
                                    {
                                        data_download_sub_tbl[i, data_download_sub_max[i]++] = (short)j;
                                    }
                                }
                                data_download_max++;
                            }
                            // The last entry cancels and shows the closing screen. Otherwise entry
                            // 0 picks the SD path (storage_mode 1) only when three choices are
                            // shown, because the two-choice prompt appears only when the SD card
                            // is not readable; every other case uses internal storage. Request 3
                            // then starts the first download.
                            if (app.selAsk == (app.selMax - 1))
                            {
                                app.gamMod = KEY_DIR_17;
                            }
                            else
                            {
                                if (app.selAsk == 0)
                                {
                                    if (app.selMax == 2)
                                    {
                                        storage_mode = 0;
                                    }
                                    else
                                    {
                                        storage_mode = 1;
                                    }
                                }
                                else
                                {
                                    storage_mode = 0;
                                }

                                coroutine_make_flg = 3;
                                data_download_end_flg = 0;
                                data_download_progress_add = 0;
                            }
                        }
                        else
                        {
                            app.selAsk = sel_ctrl(app);
                        }
                        break;
                    case 27:
                        // Substate 27 reports broken or outdated data and offers two choices:
                        // entry 1 cancels, and entry 0 downloads again through request 3.
                        __setColor(app, 16777215);
                        if (japan)
                        {
                            drawStringCenter("データが破損しているか、見つからない。", 480, 128);
                            drawStringCenter("又は古いデータが存在します。", 480, 156);
                            drawStringCenter("データの再ダウンロードを行う必要があります。", 480, 184);
                        }
                        else
                        {
                            drawStringCenter("The application data is corrupt, cannot be found,", 480, 128);
                            drawStringCenter("or has not been updated.", 480, 156);
                            drawStringCenter("The application data needs to be downloaded again.", 480, 184);
                        }
                        l = 0;
                        k3 = 0;
                        while (k3 < 2)
                        {
                            u = KEY_DIR_20;
                            qs = 1;
                            __setColor(app, 16777215);
                            if (k3 == app.selAsk)
                            {
                                u = 8256;
                                __setColor(app, 16776960);
                                setHutiColor(app, 0);
                                qs |= 4;
                            }
                            draw_win_cur_area(app, 138, 270 + k3 * KEY_ALL_WORK_IDX + l, 684, 80, u, KEY_DIR_0 + k3);
                            if (japan)
                            {
                                drawString_sub(app, res_redown_str[k3], 480, 298 + k3 * KEY_ALL_WORK_IDX + l, qs);
                            }
                            else
                            {
                                drawString_sub(app, e_res_redown_str[k3], 480, 298 + k3 * KEY_ALL_WORK_IDX + l, qs);
                            }
                            k3++;
                        }
                        if (((app.joyCnt & 1225) == 0) && ((shared_data.joyTrg & 12288) != 0))
                        {
                            i = app.selAsk;
                            app.selAsk = get_sc_key_idx(shared_data.joyTrg & 12288);
                            if (i == app.selAsk)
                            {
                                flg = true;
                            }
                            else
                            {
                                snd_req_sub(app, KEY_DIR_3, 1);
                                sel_ctrl_init(app, 0, app.selAsk, app.selMax);
                            }
                        }
                        if (((shared_data.joyTrg & _KEY_DIR_SELECT) != 0) || (flg))
                        {
                            if (app.selAsk == 1)
                            {
                                app.gamMod = KEY_DIR_17;
                            }
                            else
                            {
                                app.gamMod = KEY_DIR_16;
                                coroutine_make_flg = 3;
                                data_download_end_flg = 0;
                                data_download_progress_add = 0;
                            }
                        }
                        else
                        {
                            app.selAsk = sel_ctrl(app);
                        }
                        break;
                    case 28:
                        // Substate 28 shows download progress across all files and pieces.
                        // get_all_data_download_max gives the total unit count and
                        // get_all_data_download_idx(1)+1 the unit shown as current. The bar uses
                        // the same 65536-scaled formula as the check screen, with this total in
                        // place of the file count.
                        k2 = get_all_data_download_max();
                        j = get_all_data_download_idx(1) + 1;
                        if (japan)
                        {
                            s_work[0] = string.Format("ファイルをダウンロードしています。({0}/{1})", j, k2);
                        }
                        else
                        {
                            s_work[0] = string.Format("Downloading files... ({0}/{1})", j, k2);
                        }
                        __setColor(app, 16777215);
                        drawStringCenter(s_work[0], 480, 240);
                        i = ((data_download_progress + data_download_progress_add) * 65536) / (k2 * 100);
                        fillRectGradationRGB(200, 300, 560, KEY_DIR_ANA_ALL, 7253, 21758, 100, 100, 1);
                        j = ((i * 560) / 65536);
                        if (j < 560)
                        {
                            __setColor(app, 0);
                            _fillRect(200 + j, 300, 560 - j, KEY_DIR_ANA_ALL);
                        }
                        window_draw3(app, 195, 295, 570, 60, 2048);

                        if (data_download_end_flg != 0)
                        {
                            data_download_progress_add = 0;
                            // When a result arrives, the names of the unit just fetched are built:
                            // the current piece while a split file still has pieces left,
                            // otherwise the whole file.
                            if (storage_mode == 1)
                            {
                                path = sdcard_path;
                            }
                            else
                            {
                                path = mem_path;
                            }
                            if ((sub_download_file_tbl[data_download_tbl[data_download_idx]] > 1) && (data_download_sub_idx[data_download_tbl[data_download_idx]] < data_download_sub_max[data_download_tbl[data_download_idx]]))
                            {
                                sname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}.bin", path, data_download_sub_tbl[data_download_tbl[data_download_idx], data_download_sub_idx[data_download_tbl[data_download_idx]]], dl_fname, data_download_tbl[data_download_idx]);
                                pname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}_hs.bin", path, data_download_sub_tbl[data_download_tbl[data_download_idx], data_download_sub_idx[data_download_tbl[data_download_idx]]], dl_fname, data_download_tbl[data_download_idx]);
                            }
                            else
                            {
                                sname = string.Format("{0}{1}{2, 2:d2}.{3}", path, dl_fname, data_download_tbl[data_download_idx], download_file_ext_tbl[data_download_tbl[data_download_idx]]);
                                pname = string.Format("{0}{1}{2, 2:d2}_hs.bin", path, dl_fname, data_download_tbl[data_download_idx]);
                            }
                            // A unit counts as done only when the result is 1 and its hash file
                            // matches.
                            if ((data_download_end_flg == 1) && (chk_md5(sname, pname)))
                            {
                                data_download_retry_cnt = 0;
                                // Piece finished: progress rises by 100 and the piece index
                                // advances. After the last piece the whole file is assembled. The
                                // break then leaves end_flg at 1 with no new request, so the next
                                // frame takes the whole-file branch and checks the assembled file.
                                if ((sub_download_file_tbl[data_download_tbl[data_download_idx]] > 1) && (data_download_sub_idx[data_download_tbl[data_download_idx]] < data_download_sub_max[data_download_tbl[data_download_idx]]))
                                {
                                    data_download_progress += 100;
                                    data_download_sub_idx[data_download_tbl[data_download_idx]]++;
                                    if (data_download_sub_idx[data_download_tbl[data_download_idx]] >= data_download_sub_max[data_download_tbl[data_download_idx]])
                                    {
                                        if (sub_download_file_make(path, data_download_tbl[data_download_idx]) != 0)
                                        {
                                            app.gamMod = KEY_DIR_18;
                                            data_download_end_flg = 3;
                                        }
                                        break;
                                    }
                                    j = get_all_data_download_idx(0);
                                }
                                else
                                {
                                    // Whole file finished. If it was built from pieces, the pieces
                                    // are deleted and the piece index stepped back; otherwise 100
                                    // is added to progress, since a pieced file was already
                                    // counted piece by piece. The queue then moves on, and the
                                    // next file's piece index starts at 0 if it is split.
                                    if (data_download_sub_idx[data_download_tbl[data_download_idx]] != 0)
                                    {
                                        for (i2 = 0; i2 < sub_download_file_tbl[data_download_tbl[data_download_idx]]; i2++)
                                        {
                                            sname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}.bin", path, i2, dl_fname, data_download_tbl[data_download_idx]);
                                            pname = string.Format("{0}X{1, 2:d2}{2}{3, 2:d2}_hs.bin", path, i2, dl_fname, data_download_tbl[data_download_idx]);
                                            if (File.Exists(sname))
                                            {
                                                try
                                                {
                                                    File.Delete(sname);
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                            if (File.Exists(pname))
                                            {
                                                try
                                                {
                                                    File.Delete(pname);
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }
                                        data_download_sub_idx[data_download_tbl[data_download_idx]]--;
                                    }
                                    else
                                    {
                                        data_download_progress += 100;
                                    }
                                    data_download_idx++;
                                    j = get_all_data_download_idx(0);
                                    if ((j < k2) && (sub_download_file_tbl[data_download_tbl[data_download_idx]] > 1))
                                    {
                                        data_download_sub_idx[data_download_tbl[data_download_idx]] = 0;
                                    }
                                }
                                // When every unit is done, 66 is stored at KEY_DIR_21 and saved so
                                // later boots skip verification. Otherwise request 3 fetches the
                                // next unit.
                                if (j >= k2)
                                {
                                    app.gamMod = KEY_DIR_19;
                                    bdat_set(app, shared_data.sys_save, KEY_DIR_21, 66, 4);
                                    data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                                }
                                else
                                {
                                    coroutine_make_flg = 3;
                                }
                                data_download_end_flg = 0;
                            }
                            else
                            {
                                // If an assembled file fails its check, the retry count is set to
                                // 3 so the increment below goes straight to the error screen.
                                // Other failures wait 3 seconds and retry up to three times.
                                if ((sub_download_file_tbl[data_download_tbl[data_download_idx]] > 1) && (data_download_sub_idx[data_download_tbl[data_download_idx]] >= data_download_sub_max[data_download_tbl[data_download_idx]]))
                                {
                                    data_download_retry_cnt = 3;
                                }
                                Thread.Sleep(3000);
                                data_download_retry_cnt++;
                                if (data_download_retry_cnt > 3)
                                {
                                    app.gamMod = KEY_DIR_18;
                                }
                                else
                                {
                                    coroutine_make_flg = 3;
                                    data_download_end_flg = 0;
                                }
                            }
                        }
                        break;
                    // Substates 29 and 30 share one screen: the error text when gamMod is
                    // KEY_DIR_18, otherwise the cancel text. The only button closes the plugin and
                    // quits through Unity's Application.Quit.
                    case 29:
                        goto case 30;
                    case 30:
                        __setColor(app, 16777215);
                        if (app.gamMod == KEY_DIR_18)
                        {
                            if (japan)
                            {
                                drawStringCenter("エラーが発生しました。", 480, 100);
                                drawStringCenter("外部ストレージもしくは本体に充分な空き容量があるか、", 480, 128);
                                drawStringCenter("また通信状態が良好であるかご確認ください。", 480, 156);
                            }
                            else
                            {
                                drawStringCenter("An error occurred.", 480, 100);
                                drawStringCenter("Please check if the external storage and mobile device", 480, 128);
                                drawStringCenter("have sufficient space and suitable reception.", 480, 156);
                            }
                        }
                        else
                        {
                            if (japan)
                            {
                                drawStringCenter("キャンセルしました。アプリを終了します。", 480, 240);
                            }
                            else
                            {
                                drawStringCenter("Action canceled. The application will now close.", 480, 240);
                            }
                        }
                        __setColor(app, 16776960);
                        setHutiColor(app, 0);
                        draw_win_cur_area(app, 138, 380, 684, 80, 8256, 12);
                        if (japan)
                        {
                            drawString_sub(app, "終了", 480, 408, 5);
                        }
                        else
                        {
                            drawString_sub(app, "End", 480, 408, 5);
                        }
                        if ((shared_data.joyTrg & 5120) != 0)
                        {
                            Binding.exe_plugin_end();
                            Application.Quit();
                        }
                        break;
                    // Substate 31 reports completion. Its button moves on to phase 2 and closes
                    // the plugin.
                    case 31:
                        __setColor(app, 16777215);
                        if (japan)
                        {
                            drawStringCenter("データのダウンロードが終了しました。", 480, 240);
                        }
                        else
                        {
                            drawStringCenter("Data download complete.", 480, 240);
                        }
                        __setColor(app, 16776960);
                        setHutiColor(app, 0);
                        draw_win_cur_area(app, 138, 380, 684, 80, 8256, 12);
                        if (japan)
                        {
                            drawString_sub(app, "ゲームを始める", 480, 408, 5);
                        }
                        else
                        {
                            drawString_sub(app, "Start game", 480, 408, 5);
                        }
                        if ((shared_data.joyTrg & 5120) != 0)
                        {
                            shared_data.gamPha = 2;
                            Binding.exe_plugin_end();
                        }
                        break;
                }
                // Substates that set game_start_flg redraw the boot start screen and lay the black
                // overlay on top. 255*fade_cnt/5 gives 51 per step, up to 255 at 5, and is shifted
                // into the colour word by KEY_DIR_12.
                if (game_start_flg)
                {
                    init_start_draw();
                    if (app.fade_cnt > 0)
                    {
                        fillRectRGB(0, 0, 960, 640, unchecked((int)(0x00000000) | (((255 * app.fade_cnt / 5) & 255) << KEY_DIR_12)), 0, 1);
                    }
                }
                break;
            // Phase 2 starts the logo sequence. It marks the quick-save cache unknown (-1), clears
            // the left soft label and sets ver_str, then falls into phase 3.
            case 2:
                game_q_save_data = -1;

                _setSoftLabel(app, 0, "");
                app.sftKeyChg = -1;
                app.sftKeyNum = 0;

                app.logo_idx = 0;
                app.fade_cnt = 0;
                ver_str = "ver:1.3.1g by sample_user";
                init_start_end();
                goto case 3;
            case 3:
                // nums has a single entry, so logo_idx must be 0 here. The logo image goes into
                // image slot 1, logo_cnt_tim gives its duration, and fade_cnt 5 starts it fully
                // covered.
                int[] nums = { 1 };
                image_ptn_set_name(app, "set", 1, null, -1, nums[app.logo_idx], KEY_ALL_WORK_IDX);

                app.logo_cnt = logo_cnt_tim[app.logo_idx];
                app.fade_cnt = 5;
                shared_data.gamPha = 4;
                break;
            // Phase 4 clears the screen with colour 16777215 and draws image 1 at x = 480 - width,
            // which centres an image drawn at twice its width. The fade overlay goes on top, and
            // i3d_flush pushes the frame.
            case 4:
                __setColor(app, 16777215);
                _fillRect(0, 0, 960, 640);

                clip_enable_flg = false;
                SprReq(shared_data.all_img[1], 480 - (Iget_image_width(1) * 2) / 2, 0, -1, -1, -1, -1, 0, 0, 200, 200, 0, -1, 0);
                clip_enable_flg = true;
                fillRectRGB(0, 0, 960, 640, unchecked((int)(0x00000000) | (((255 * app.fade_cnt / 5) & 255) << KEY_DIR_12)), 0, 1);

                i3d_flush(app);

                // When the logo time has run out and GSYS.gplay_dialog_put_flg is 0, logo_pha_chg
                // gives the next phase and logo_idx moves on.
                if (app.logo_cnt == 0)
                {
                    if (GSYS.gplay_dialog_put_flg == 0)
                    {
                        shared_data.gamPha = logo_pha_chg[app.logo_idx];
                        app.logo_idx++;
                        if (shared_data.gamPha == 5)
                        {
                            // Each time the title is reached, sys_save[KEY_DIR_25] cycles 2, 1, 0
                            // and back to 2 (0 becomes 2, otherwise it drops by one), saving each
                            // time. Values above 2, such as the 99 written by phase 101, are left
                            // alone. The title shows its extra top-left button only while the
                            // value is 2, so one pass in three.
                            if (shared_data.sys_save[KEY_DIR_25] <= 2)
                            {
                                if (shared_data.sys_save[KEY_DIR_25] == 0)
                                {
                                    shared_data.sys_save[KEY_DIR_25] = 2;
                                }
                                else
                                {
                                    shared_data.sys_save[KEY_DIR_25]--;
                                }
                                data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                            }

                            __setColor(app, 0);
                            _fillRect(0, 0, 960, 640);
                            // One specific model_name goes straight to title setup in phase 5;
                            // every other device goes to phase KEY_DIR_ANA_ALL4 with genCnt reset.
                            if (model_name == "URBANO PROGRESSO")
                            {
                                shared_data.gamPha = 5;
                            }
                            else
                            {
                                shared_data.gamPha = KEY_DIR_ANA_ALL4;
                            }
                            app.genCnt = 0;
                        }
                    }
                }
                else
                {
                    // Counting down: a full-screen touch area is registered, and a trigger after
                    // the fade-in has finished cuts the remaining time to 5. fade_cnt falls toward
                    // 0 until the last 5 frames, where it climbs back to 5. Example: logo_cnt 60
                    // gives 5 fade-in frames, 50 clear frames and 5 fade-out frames. Nothing
                    // counts while a gplay dialog is up.
                    if (GSYS.gplay_dialog_put_flg == 0)
                    {
                        sys_key_req(KEY_DIR_0, -screen_ofx, 0, screen_width, 640, 1, 2);
                        if ((app.fade_cnt == 0) && ((shared_data.joyTrg & 5120) != 0))
                        {
                            app.logo_cnt = 5;
                        }
                        app.logo_cnt--;
                        if (app.logo_cnt < 5)
                        {
                            app.fade_cnt++;
                        }
                        else if (app.fade_cnt != 0)
                        {
                            app.fade_cnt--;
                        }
                    }
                }
                break;
            case 53:
                if (GSYS.gplay_dialog_put_flg == 0)
                {
                    app.genCnt++;
                }
                if (app.genCnt == 4)
                {
                    if (GSYS.gplay_dialog_put_flg != 0)
                    {
                        app.genCnt = 3;
                    }
                    else
                    {
                        if (storage_mode == 1)
                        {
                            path = sdcard_path;
                        }
                        else
                        {
                            path = mem_path;
                        }
                        play_movie("file://" + path + dl_fname + "04.bin");
                    }
                }
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);

                if (app.genCnt > 8)
                {
                    shared_data.gamPha = 5;
                    app.genCnt = 0;
                }
                break;
            // Phase 100 opens the news panel: it releases the news window, loads sinbg into image
            // slot 2 and falls into phase 101.
            case 100:
                news_window_release();
                app.sftKeyChg = 3;
                app.sftKeyChg2 = 0;
                app.selNum = 0;
                j = 0;
                image_ptn_set_name(app, "sinbg", 2, null, -1, j, KEY_ALL_WORK_IDX);
                shared_data.gamPha = 101;
                goto case 101;
            case 101:
                // qs holds KEY_DIR_ANA_ALL. It is inserted into the Japanese text and is also the
                // amount kakin_point_add grants on accept.
                qs = KEY_DIR_ANA_ALL;

                pname = "　Facebookページにアクセスすると ";
                sname = " AGPプレゼント";
                sx = "　 Come visit PRIRITEC's Facebook page and receive 50AGP!";

                clip_enable_flg = false;
                SprReq(shared_data.all_img[2], 480 - (Iget_image_width(2) * 2) / 2, 0, -1, -1, -1, -1, 0, 0, 200, 200, 0, -1, 0);
                clip_enable_flg = true;

                // A 700x250 panel is centred horizontally ((960 - 700)/2 = 130), with its top at
                // 640 - 250 - KEY_DIR_4. The three rectangles inset by 0, 1 and 2 pixels form its
                // border.
                i = 700;
                j = 250;
                k = (960 - i) / 2;
                k2 = (640 - j - KEY_DIR_4);
                fillRectRGB(k, k2, i, j, unchecked((int)(0x80000000) | (((4) & 255) << 16) | (((111) & 255) << 8) | ((188))), 0, 1);
                __setColor(app, 2434341);
                _drawRect(k, k2, i, j);

                __setColor(app, 13618653);
                _drawRect(k + 1, k2 + 1, i - 2, j - 2);

                __setColor(app, 7828625);
                _drawRect(k + 2, k2 + 2, i - 4, j - 4);
                j2 = k2 + KEY_DIR_4;
                l = KEY_DIR_18;
                __setColor(app, 16777215);
                setHutiColor(app, 0);
                if (japan)
                {
                    drawString_sub(app, "KEMCOのFacebookページを「いいね！」して", 480, j2, 5);
                    drawString_sub(app, "最新情報やセール情報をゲット！", 480, j2 + l, 5);
                }
                else
                {
                    drawString_sub(app, "Click ”Like” on Priritec's Facebook page to receive", 480, j2, 5);
                    drawString_sub(app, "the latest updates and sales information!", 480, j2 + l, 5);
                }

                // The 660x80 button is centred ((960 - 660)/2 = 150). Its text is centred
                // vertically using KEY_DIR_12 as the text height, and pattern 295 sits at its left
                // edge.
                l2 = 660;
                xc = 80;
                yc = (960 - l2) / 2;
                y2 = k2 + 100;
                hitR = 8256;

                draw_win_cur_area(app, yc, y2, l2, xc, hitR, 10);
                w3 = 5;
                __setColor(app, 16776960);
                setHutiColor(app, 0);

                if (japan)
                {
                    drawString_sub(app, pname + qs + sname, 480, y2 + (xc - KEY_DIR_12) / 2, w3);
                }
                else
                {
                    drawString_sub(app, sx, 480, y2 + (xc - KEY_DIR_12) / 2, w3);
                }

                draw_ptn(app, 295, yc + KEY_DIR_12, y2 + (xc - KEY_DIR_ASTER) / 2);
                shared_data.key_spr_not_draw = 1;
                cock_waku_draw(app, 0);

                k2 = 0;
                // SOFT1 declines (selNum 3) and returns to title setup. SELECT accepts (selNum 2):
                // the points are granted, sys_save[KEY_DIR_25] becomes 99 so the counter in phase
                // 4 stops and the title never shows this button again, and phase 102 opens the
                // page.
                if ((shared_data.joyTrg & _KEY_DIR_SOFT1) != 0)
                {
                    k2 = 1;
                    app.selNum = 3;
                }
                else if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0)
                {
                    k2 = 1;
                    app.selNum = 2;
                }
                if (k2 != 0)
                {
                    snd_req_sub(app, KEY_DIR_4, 1);
                    if (app.selNum == 2)
                    {
                        kakin_point_add(app, qs);
                        shared_data.sys_save[KEY_DIR_25] = 99;
                        data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                        shared_data.gamPha = 102;
                    }
                    else
                    {
                        shared_data.gamPha = 5;
                    }
                }
                break;
            // Phase 102 calls jump_web_page2 with an app address and a web address chosen by
            // language, and sets the next phase to title setup.
            case 102:
                shared_data.gamPha = 5;
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                if (japan)
                {
                    sx = "fb://profile/FACEBOOK_PAGE_ID_JP";
                    sy = "http://www.facebook.com/priritec.japan";
                    jump_web_page2(sx, sy);
                }
                else
                {
                    st = "fb://profile/FACEBOOK_PAGE_ID";
                    sx = "http://www.facebook.com/priritec.global";
                    jump_web_page2(st, sx);
                }
                break;
            // Phases 106 and 107 close the news window, call otoiawase_req on a black frame and
            // return to title setup.
            case 106:
                news_window_release();

                shared_data.gamPha = 107;
                goto case 107;
            case 107:
                shared_data.gamPha = 5;

                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                otoiawase_req();
                break;
            // Phase 5 rebuilds the title from scratch. It closes menus, frees battle, map and menu
            // assets and voices, reloads kakin_hensu from index 6 as 2-byte values, and blocks
            // input for 6 frames through joy_wait.
            case 5:
                kill_menu_ret_all(app);
                menu_bup_img_delete(app);
                app.kakin_shop_flg = 0;
                shared_data.mnuFlg = 0;
                game_q_save_data = -1;
                data_idx_load_short(app, app.kakin_hensu, 6, app.kakin_hensu.Length * 2);
                shared_data.sys_window_flg = 4;
                shared_data.joy_wait = 6;
                // joyTrg is cleared so the press that led here is not read again by the title code
                // in this frame.
                shared_data.joyTrg = 0;
                app.selOpt = 0;
                app.selOptSta = 0;
                snd_stop(app, 0);
                ctl_img_free(app);
                btl_chr_img_init(app);
                map_chr_img_free(app);
                btl_voi_all_release();
                app.fldNum = -1;
                app.plaNum = -1;
                // startGameTime and suspendTime are zeroed here; phase 57 stamps startGameTime
                // with currentTimeMillis when a new game starts.
                app.startGameTime = app.suspendTime = 0;
                app.cur_col = 0;
                app.clr_save_flg = 0;

                if (icade_btn_data_init_chk())
                {
                    icade_btn_data_init();
                }
                icade_joy_data_work_set();

                // Needs 300 KB free; otherwise err_code 2 is set and the frame ends before the
                // title images load.
                if (check_free_size(app, 300 * 1024) == 0)
                {
                    shared_data.err_code = 2;
                    return;
                }
                app.keep_data_chk_start = 0;
                // Title images go into slots 1 to 3, which phases 7 and 57 free with image_delete
                // before leaving. fade_cnt 5 starts the title covered, and logo_cnt 0 keeps the
                // menu hidden until a SELECT press sets it to -1.
                image_ptn_setE(app, "set", 1, title_new_ptn, 296, 0, KEY_ALL_WORK_IDX);
                image_ptn_set_name(app, "set", 2, null, -1, 3, KEY_ALL_WORK_IDX);
                image_ptn_set_name(app, "set", 3, null, -1, 10, KEY_ALL_WORK_IDX);
                app.title_bg_cnt = 0;
                app.title_bg_add = short.MaxValue;
                app.title_bg_add_hugo = 1;
                app.logo_cnt = 0;
                app.fade_cnt = 5;
                app.bk_layer_zoom = 0;
                app.game_load_flg = 0;

                back_enable_flg = 1;

                // Forces a garbage collection and waits for finalizers after the previous screen's
                // assets are released.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                zoom_warning_up = 0;
                zoom_warning_down = 0;
                goto case 6;
            // Phase 6 resets the title menu state and falls into phase 7. The voice and difficulty
            // screens return here with SOFT1.
            case 6:
                shared_data.mnuFlg = 0;
                GSYS.chk_cloud_ver();
                zoom_warning_up = 0;
                zoom_warning_down = 0;

                game_q_save_flg = 1;
                game_q_save_data = -1;
                i = 0;
                app.ttlDsp = 0;
                app.worpWalk = 0;
                app.mini_map_wait = 0;
                app.mini_map_pos = 0xFF;
                flg = false;
                // save_item_make refreshes sav_tmp_dat. If any of the 3 slots has a non-zero first
                // entry, the load entry is enabled (ttlDsp 1) and the cursor starts on it (index
                // 1); otherwise it starts on new game (index 0).
                save_item_make(app);
                j = 0;
                while (j < 3)
                {
                    if (app.sav_tmp_dat[j][0] != 0)
                    {
                        flg = true;
                        break;
                    }
                    j++;
                }
                if (flg)
                {
                    app.ttlDsp = 1;
                    i = 1;
                }
                sel_ctrl_init(app, 0, i, 6);
                // An existing quick save moves the cursor to Continue (index 5).
                if (quick_save_chk(app) != 0)
                {
                    app.selNum = 5;
                }

                if (shared_data.sys_save[101] != 0) icade_active = true; else icade_active = false;
                icade_key_csr_init();

                app.endFlg = 0;
                app.genFlg = 0;
                app.genCnt = 0;
                app.sftKeyChg = 0;
                app.sftKeyChg2 = 0;
                app.taiken_save_flg = 0;
                app.efe_wait_pha = 0;
                app.efe_wait_worp_x = -1;
                app.debComIdx = 0;
                app.bk_bgm = 8;

                // bk_gamPha 6 records the title as the phase to return to.
                app.bk_gamPha = 6;
                shared_data.gamPha = 7;
                app.keep_data_chk_start = 0;
                shared_data.sys_window_flg = KEY_DIR_4;
                shared_data.key_spr_not_draw = 1;
                app.menu_act_time = 0;
                gctrl_game_init(app);

                app.review_flg = 0;
                movie_loop_cnt = 0;
                st_select_key = 0;
                goto case 7;
            case 7:
                // Phase 7 is the title loop. The quick-save check runs once per entry:
                // game_q_save_data is -1 for unknown, then 0 or 1.
                GSYS.cloud_update_chk();
                if (game_q_save_data == -1)
                {
                    game_q_save_data = 0;
                    if (quick_save_chk(app) != 0)
                    {
                        game_q_save_data = 1;
                    }
                }
                shared_data.enable_vol = 1;

                // Idle attract: on devices other than the one checked in phase 4, and with no
                // gplay dialog, movie_loop_cnt counts frames. Past 210*15+60 = 3210 it starts a
                // fade-out by setting fade_cnt to -5. Once the fade code below has turned fade_cnt
                // into 9999, the title images are freed and the movie phase starts. A dialog
                // resets the count.
                if (GSYS.gplay_dialog_put_flg == 0)
                {
                    if (model_name != "URBANO PROGRESSO")
                    {
                        movie_loop_cnt++;
                        if (movie_loop_cnt > 210 * 15 + 60)
                        {
                            if (app.fade_cnt == 9999)
                            {
                                shared_data.gamPha = KEY_DIR_ANA_ALL4;
                                app.genCnt = 0;
                                app.logo_cnt = 0;
                                bgm_stop(app);
                                image_delete(app, 1);
                                image_delete(app, 2);
                                image_delete(app, 3);
                                break;
                            }
                            else if (app.fade_cnt == 0)
                            {
                                app.fade_cnt = -5;
                                news_window_release();
                            }
                        }
                    }
                }
                else
                {
                    movie_loop_cnt = 0;
                }

                // Jump flags are cleared on each title frame, so a menu opened from here starts
                // with title_jump 0 until a choice sets it.
                app.title_jump = app.btl_jump = 0;
                app.kakin_jump_flg = 0;
                app.sync_time = 90;
                bgm_req(app, 8);

                // icade_key_csr_get can move the cursor from controller input before the buttons
                // are drawn.
                app.selNum = icade_key_csr_get(app.selNum);

                __setColor(app, 786487);
                draw_title(app);
                i3d_flush(app);

                __setColor(app, 16776960);
                setHutiColor(app, 0);
                // logo_cnt -1 means the menu is revealed. With a quick save the upper row has
                // three buttons (Continue, New, Load); without one it has two (New, Load) at x 207
                // and 527. The lower row always has three. The fifth argument is the entry index
                // compared with selNum.
                if (app.logo_cnt == -1)
                {
                    if (game_q_save_data == 1)
                    {

                        if (japan)
                        {
                            draw_ptn_key(app, "HELP", KEY_DIR_27, 515, KEY_DIR_1, 4, app.selNum);
                            draw_ptn_key(app, "OPTION", 359, 515, KEY_DIR_3, 3, app.selNum);
                            draw_ptn_key(app, "GOOGLE PLAY", 679, 515, KEY_DIR_4, 2, app.selNum);
                            draw_ptn_key(app, "CONTINUE", KEY_DIR_27, 395, KEY_DIR_12, 5, app.selNum);
                            draw_ptn_key(app, "NEW GAME", 359, 395, KEY_DIR_0, 0, app.selNum);
                            draw_ptn_key(app, "LOAD GAME", 679, 395, 14, 1, app.selNum);
                        }
                        else
                        {
                            draw_ptn_key(app, "Help", KEY_DIR_27, 515, KEY_DIR_1, 4, app.selNum);
                            draw_ptn_key(app, "Option", 359, 515, KEY_DIR_3, 3, app.selNum);
                            draw_ptn_key(app, "GooglePlay", 679, 515, KEY_DIR_4, 2, app.selNum);
                            draw_ptn_key(app, "Continue", KEY_DIR_27, 395, KEY_DIR_12, 5, app.selNum);
                            draw_ptn_key(app, "New Game", 359, 395, KEY_DIR_0, 0, app.selNum);
                            draw_ptn_key(app, "Load Game", 679, 395, 14, 1, app.selNum);
                        }
                    }
                    else
                    {
                        if (japan)
                        {
                            draw_ptn_key(app, "HELP", KEY_DIR_27, 515, KEY_DIR_1, 4, app.selNum);
                            draw_ptn_key(app, "OPTION", 359, 515, KEY_DIR_3, 3, app.selNum);
                            draw_ptn_key(app, "GOOGLE PLAY", 679, 515, KEY_DIR_4, 2, app.selNum);
                            draw_ptn_key(app, "NEW GAME", 207, 395, KEY_DIR_0, 0, app.selNum);
                            draw_ptn_key(app, "LOAD GAME", 527, 395, 14, 1, app.selNum);
                        }
                        else
                        {
                            draw_ptn_key(app, "Help", KEY_DIR_27, 515, KEY_DIR_1, 4, app.selNum);
                            draw_ptn_key(app, "Option", 359, 515, KEY_DIR_3, 3, app.selNum);
                            draw_ptn_key(app, "GooglePlay", 679, 515, KEY_DIR_4, 2, app.selNum);
                            draw_ptn_key(app, "New Game", 207, 395, KEY_DIR_0, 0, app.selNum);
                            draw_ptn_key(app, "Load Game", 527, 395, 14, 1, app.selNum);
                        }
                    }

                    if (app.fade_cnt == 0)
                    {
                        news_window_ctrl();
                    }

                    // The contact button sits top-right at x = screen_ofx + 960 - 184, 180 pixels
                    // wide, as entry 8. It is highlighted only when entry 8 is selected and
                    // sys_save[KEY_DIR_19] is non-zero.
                    qs = 180;
                    agiPer = KEY_DIR_SC_UP;
                    k = screen_ofx + (960 - (qs + 4));
                    j = 2;
                    w3 = KEY_DIR_20;

                    if ((app.selNum == 8) && (shared_data.sys_save[KEY_DIR_19] != 0))
                    {
                        w3 = 8256;
                    }
                    sys_key_req_num_tag(8, 1);
                    draw_win_cur_area(app, k, j, qs, agiPer, w3, KEY_LADDER);
                    __setColor(app, 16777215);
                    setHutiColor(app, 0);

                    if (japan)
                    {
                        drawString_sub(app, "お問い合わせ", k + qs / 2, j + (agiPer - font_size) / 2, 5);
                    }
                    else
                    {
                        drawString_sub(app, "Contact", k + qs / 2, j + (agiPer - font_size) / 2, 5);
                    }
                    // The top-left button appears only while the counter sys_save[KEY_DIR_25] is
                    // 2, as entry 9, with the same highlight rule.
                    if (shared_data.sys_save[KEY_DIR_25] == 2)
                    {
                        qs = 180;
                        agiPer = KEY_DIR_SC_UP;
                        k = 4 - screen_ofx;
                        j = 2;
                        w3 = KEY_DIR_20;

                        if ((app.selNum == 9) && (shared_data.sys_save[KEY_DIR_19] != 0))
                        {
                            w3 = 8256;
                        }
                        sys_key_req_num_tag(9, 1);
                        draw_win_cur_area(app, k, j, qs, agiPer, w3, KEY_MANUVA);
                        __setColor(app, 16777215);
                        setHutiColor(app, 0);

                        if (japan)
                        {
                            drawString_sub(app, "キャンペーン！", k + qs / 2, j + (agiPer - font_size) / 2, 5);
                        }
                        else
                        {
                            drawString_sub(app, "See what's new!", k + qs / 2, j + (agiPer - font_size) / 2, 5);
                        }
                    }
                }
                else
                {
                    // Until the menu is revealed, the whole screen is a touch area and SELECT
                    // reveals the menu.
                    sys_key_req(10, -screen_ofx, 0, screen_width, 640, 1, 2);
                    if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0)
                    {
                        app.logo_cnt = -1;
                    }
                }

                // Input is taken only when no menu transition runs and either endFlg is set or a
                // trigger in 16904192 arrives after the fade has finished. defAdd records the
                // result: 0 confirms the current entry, 1 only moves the cursor, 2 does nothing.
                if ((app.menu_act_time == 0) && ((app.endFlg != 0) || (((shared_data.joyTrg & 16904192) != 0) && (app.fade_cnt == 0))))
                {
                    defAdd = 0;
                    // Each direct key selects its entry: _KEY_DIR_0 new game (0), _KEY_DIR_1 help
                    // (4), _KEY_DIR_2 load (1), _KEY_DIR_3 options (3), _KEY_DIR_4 entry 2, and
                    // 16777216 continue (5). Pressing the key of the entry already selected
                    // confirms it. Any other trigger in the mask confirms the current entry.
                    if ((shared_data.joyTrg & _KEY_DIR_0) != 0)
                    {
                        if (app.selNum != 0)
                        {
                            app.selNum = 0;
                            shared_data._selNum = 0;
                            defAdd = 1;
                        }
                    }
                    else if ((shared_data.joyTrg & _KEY_DIR_1) != 0)
                    {
                        if (app.selNum != 4)
                        {
                            app.selNum = 4;
                            shared_data._selNum = 4;
                            defAdd = 1;
                        }
                    }
                    else if ((shared_data.joyTrg & _KEY_DIR_2) != 0)
                    {
                        if (app.selNum != 1)
                        {
                            app.selNum = 1;
                            shared_data._selNum = 1;
                            defAdd = 1;
                        }
                        else if (app.ttlDsp == 0)
                        {
                            // Load with no saves (ttlDsp 0), when already selected, neither
                            // confirms nor plays a sound.
                            defAdd = 2;
                        }
                    }
                    else if ((shared_data.joyTrg & _KEY_DIR_3) != 0)
                    {
                        if (app.selNum != 3)
                        {
                            app.selNum = 3;
                            shared_data._selNum = 3;
                            defAdd = 1;
                        }
                    }
                    else if ((shared_data.joyTrg & _KEY_DIR_4) != 0)
                    {
                        if (app.selNum != 2)
                        {
                            app.selNum = 2;
                            shared_data._selNum = 2;
                            defAdd = 1;
                        }
                    }
                    else if ((shared_data.joyTrg & 16777216) != 0)
                    {
                        if (app.selNum != 5)
                        {
                            app.selNum = 5;
                            shared_data._selNum = 5;
                            defAdd = 1;
                        }
                    }
                    // In touch mode a tap on another entry confirms it at once instead of only
                    // moving the cursor.
                    if ((touch_mode != 0) && (defAdd == 1))
                    {
                        defAdd = 0;
                    }

                    // Confirm: both soft labels are cleared, input is blocked for 2 frames and the
                    // confirm sound plays before the chosen entry runs.
                    if (defAdd == 0)
                    {
                        news_window_release();
                        _setSoftLabel(app, 1, "");
                        app.sftKeyChg2 = -1;
                        app.sftKeyNum2 = 0;
                        _setSoftLabel(app, 0, "");
                        app.sftKeyChg = -1;
                        app.sftKeyNum = 0;
                        shared_data.joy_wait = 2;
                        snd_req_sub(app, KEY_DIR_4, 1);
                        app.continue_flg = 0;
                        app.con_mst_flg = 0;
                        app.worpFlg = 0;
                        app.efe_draw_flg = 0;
                        // Entry 2 only opens GSYS.gsys_login_dialog and stays on the title.
                        if (app.selNum == 2)
                        {
                            GSYS.gsys_login_dialog();
                        }
                        else
                        {
                            // Continue frees the title, loads the quick save with game_load(3) and
                            // returns at once, skipping the soft-label update and ijyou_soubi_chk
                            // for this frame.
                            if (app.selNum == 5)
                            {
                                bgm_stop(app);
                                snd_stop(app, 0);
                                image_delete(app, 1);
                                image_delete(app, 2);
                                image_delete(app, 3);
                                game_load(app, 3);
                                shared_data.not_flip_cnt = 2;
                                return;
                            }
                            else if (app.selNum == 3)
                            {
                                // Options, help and load each set title_jump 1, selMnu 9 and their
                                // own selGrp and selSys numbers before switching phase.
                                app.sftKeyChg = 0;
                                app.selOpt = 0;
                                app.selOptSta = 0;
                                shared_data.gamPha = KEY_DIR_5;
                                app.selMnu = 9;
                                app.title_jump = 1;
                                app.selGrp = app.selSys = 4;
                            }
                            else if (app.selNum == 4)
                            {
                                app.help_idx = app.help_sub_idx = 0;
                                app.help_idx_sta = 0;
                                app.sftKeyChg = 0;

                                app.selMnu = 9;
                                shared_data.gamPha = 14;
                                app.title_jump = 1;
                                app.selGrp = app.selSys = 3;
                            }
                            else if (app.selNum == 1)
                            {
                                shared_data.gamPha = KEY_DIR_8;
                                app.selMnu = 9;
                                app.title_jump = 1;
                                app.selGrp = app.selSys = 1;
                            }
                            else
                            {
                                // New game: with japan set it goes straight to difficulty (phase
                                // 57, cursor 0); otherwise it first asks about voices (phase 200,
                                // cursor 1).
                                if (japan)
                                {
                                    shared_data.gamPha = 57;
                                }
                                else
                                {
                                    shared_data.gamPha = 200;
                                }
                                app.sftKeyChg = 3;
                                icade_key_csr_init();
                                if (japan)
                                {
                                    sel_ctrl_init(app, 1, 0, 2);
                                }
                                else
                                {
                                    sel_ctrl_init(app, 1, 1, 2);
                                }
                            }
                        }
                    }
                    else if (defAdd == 1)
                    {
                        snd_req_sub(app, KEY_DIR_3, 1);
                    }
                }
                else
                {
                    // No confirm. Once the fade is over and the phase is still 7, the two
                    // corner-button keys open contact (phase 106) or, while that button is shown,
                    // the news panel (phase 100).
                    if (app.fade_cnt == 0)
                    {
                        if (shared_data.gamPha == 7)
                        {
                            if ((shared_data.joyTrg & 4194304) != 0)
                            {
                                snd_req_sub(app, KEY_DIR_4, 1);
                                shared_data.gamPha = 106;
                            }
                            else if ((((shared_data.joyTrg & 8388608) != 0) && (shared_data.sys_save[KEY_DIR_25] == 2)))
                            {
                                snd_req_sub(app, KEY_DIR_4, 1);
                                shared_data.gamPha = 100;
                            }
                        }
                        snd_on_off_chk(app);
                    }
                    // Fade handling: a positive fade_cnt counts down (fade in from 5). A negative
                    // one counts up (fade out from -5), drawing 255*(5+fade_cnt)/5, so -5 gives 0
                    // and -1 gives 204. Reaching 0 from below sets 9999, the marker the idle check
                    // above waits for.
                    if (app.fade_cnt != 0)
                    {
                        if (app.fade_cnt > 0)
                        {
                            str_canvas_flush();
                            fillRectRGB(0, 0, 960, 640, unchecked((int)(0x00000000) | (((255 * app.fade_cnt / 5) & 255) << KEY_DIR_12)), 0, 1);
                            i3d_flush(app);
                            app.fade_cnt--;
                        }
                        else
                        {
                            str_canvas_flush();
                            fillRectRGB(0, 0, 960, 640, unchecked((int)(0x00000000) | (((255 * (5 + app.fade_cnt) / 5) & 255) << KEY_DIR_12)), 0, 1);
                            i3d_flush(app);
                            app.fade_cnt++;
                            if (app.fade_cnt == 0)
                            {
                                app.fade_cnt = 9999;
                            }
                        }
                    }
                }
                // While menu_act_time runs, the title menu transition is drawn.
                if (app.menu_act_time != 0) {
                    title_menu_back(app);
                    title_menu_back_end(app);
                }
                break;
            // Phase 200 asks about character voices. Only the _KEY_DIR_0 and _KEY_DIR_1 keys
            // select here; the same-entry confirm and touch-mode rules match the title.
            case 200:
                bgm_req(app, 8);

                app.selNum = icade_key_csr_get(app.selNum);

                __setColor(app, 786487);
                draw_title(app);
                draw_ptn_key(app, "Yes", 207, 395, KEY_DIR_0, 1, app.selNum);
                draw_ptn_key(app, "No", 527, 395, KEY_DIR_1, 0, app.selNum);

                fillRectRGB(-screen_ofx, 490, screen_width, 150, unchecked((int)(0xCC000000) | (((0) & 255) << 16) | (((00) & 255) << 8) | ((00))), -1, 1);
                __setColor(app, 16774950);
                drawStringCenter("Would you like to have the characters speak in-game? (Japanese only)", 480, 495);
                __setColor(app, 16777215);
                drawStringCenter("Voice settings can be changed at any time by adjusting the Voice Volume in the Option menu.", 480, 555);

                if ((shared_data.joyTrg & 12288) != 0)
                {
                    v = 0;
                    if ((shared_data.joyTrg & _KEY_DIR_0) != 0)
                    {
                        if (app.selNum != 0)
                        {
                            app.selNum = 0;
                            shared_data._selNum = 0;
                            v = 1;
                        }
                    }
                    else if ((shared_data.joyTrg & _KEY_DIR_1) != 0)
                    {
                        if (app.selNum != 1)
                        {
                            app.selNum = 1;
                            shared_data._selNum = 1;
                            v = 1;
                        }
                    }
                    if ((touch_mode != 0) && (v == 1))
                    {
                        v = 0;
                    }
                    // selNum 0 (the _KEY_DIR_0 key) sets sys_save[KEY_DIR_15] to 75 when it was 0;
                    // selNum 1 sets it to 0. sys_save is written only when the value changed, and
                    // difficulty selection follows.
                    if (v == 0)
                    {
                        i = shared_data.sys_save[KEY_DIR_15];
                        snd_req_sub(app, KEY_DIR_4, 1);
                        if (app.selNum == 0)
                        {
                            if (shared_data.sys_save[KEY_DIR_15] == 0)
                            {
                                shared_data.sys_save[KEY_DIR_15] = 75;
                            }
                        }
                        else
                        {
                            if (shared_data.sys_save[KEY_DIR_15] > 0)
                            {
                                shared_data.sys_save[KEY_DIR_15] = 0;
                            }
                        }
                        if (i != shared_data.sys_save[KEY_DIR_15])
                        {
                            data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                        }

                        shared_data.gamPha = 57;
                        sel_ctrl_init(app, 1, 0, 2);
                        icade_key_csr_init();
                    }
                    else if (v == 1)
                    {
                        snd_req_sub(app, KEY_DIR_3, 1);
                    }
                }
                else if ((shared_data.joyTrg & _KEY_DIR_SOFT1) != 0)
                {
                    // SOFT1 plays the cancel sound and goes back to the title menu.
                    snd_req_sub(app, KEY_DIR_3, 1);
                    shared_data.gamPha = 6;
                    app.sftKeyChg = 0;
                }
                cock_waku_draw(app, 0);
                break;
            // Phase 57 picks difficulty. The EASY key sets selNum 1 and NORMAL sets selNum 0; this
            // value is the index into phase 76's rate tables.
            case 57:
                bgm_req(app, 8);

                app.selNum = icade_key_csr_get(app.selNum);

                __setColor(app, 786487);
                draw_title(app);
                if (japan)
                {
                    draw_ptn_key(app, "EASY", 207, 395, KEY_DIR_0, 1, app.selNum);
                    draw_ptn_key(app, "NORMAL", 527, 395, KEY_DIR_1, 0, app.selNum);
                }
                else
                {
                    draw_ptn_key(app, "Easy", 207, 395, KEY_DIR_0, 1, app.selNum);
                    draw_ptn_key(app, "Normal", 527, 395, KEY_DIR_1, 0, app.selNum);
                }

                fillRectRGB(-screen_ofx, 490, screen_width, 150, unchecked((int)(0xCC000000) | (((0) & 255) << 16) | (((00) & 255) << 8) | ((00))), -1, 1);

                if (japan)
                {
                    __setColor(app, 16774950);
                    drawStringCenter("難易度を選択してください。", 480, 495);
                    __setColor(app, 16777215);
                    drawStringCenter("NORMAL: バランス良く楽しめるモードです。", 480, 525);
                    drawStringCenter("EASY: RPG初心者向けです。", 480, 555);
                    drawStringCenter("NORMALより敵が弱く、冒険中に体力が回復できる場所が設けられています。", 480, 585);
                }
                else
                {
                    __setColor(app, 16774950);
                    drawStringCenter("Please select a difficulty.", 480, 495);
                    __setColor(app, 16777215);
                    drawStringCenter("Normal: This mode provides a good balance and challenge.", 480, 525);
                    drawStringCenter("Easy: This mode is for players new to the RPG genre.", 480, 555);
                    drawStringCenter("Places to recover have been added and enemies are weaker than on Normal.", 480, 585);
                }
                if ((shared_data.joyTrg & 12288) != 0)
                {
                    v = 0;
                    if ((shared_data.joyTrg & _KEY_DIR_0) != 0)
                    {
                        if (app.selNum != 1)
                        {
                            app.selNum = 1;
                            shared_data._selNum = 1;
                            v = 1;
                        }
                    }
                    else if ((shared_data.joyTrg & _KEY_DIR_1) != 0)
                    {
                        if (app.selNum != 0)
                        {
                            app.selNum = 0;
                            shared_data._selNum = 0;
                            v = 1;
                        }
                    }
                    if ((touch_mode != 0) && (v == 1))
                    {
                        v = 0;
                    }
                    // Confirm starts a new game. It frees the title assets and runs
                    // game_data_init, then stores the difficulty in scr_flg[140] and
                    // sys_save[KEY_DIR_13] and saves. It sets the map name and first character
                    // pattern from scenario values, stamps the play timer and goes to map entry
                    // phase 11.
                    if (v == 0)
                    {
                        snd_req_sub(app, KEY_DIR_4, 1);
                        snd_stop(app, 0);
                        image_delete(app, 1);
                        app.sync_time = KEY_DIR_ALL;
                        image_delete(app, 2);
                        image_delete(app, 3);
                        __setColor(app, 0);
                        _fillRect(0, 0, 960, 640);
                        game_data_init(app);

                        app.scr_flg[140] = (sbyte)app.selNum;
                        shared_data.sys_save[KEY_DIR_13] = app.scr_flg[140];
                        data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);

                        app.map_name_idx = app.scr_hensu[260];
                        app.map_name_cancel = 0;
                        app.battle_flg = false;
                        app.jskl_set_flg = false;

                        app.sftKeyChg = 0;
                        shared_data.gamPha = 11;
                        app.genCnt = 0;
                        app.genFlg = 0;
                        app.image_ptn[1] = get_ply_ptn(app, app.scr_hensu[269]);
                        app.startGameTime = currentTimeMillis();
                        app.suspendTime = 0;
                    }
                    else if (v == 1)
                    {
                        snd_req_sub(app, KEY_DIR_3, 1);
                    }
                }
                else if ((shared_data.joyTrg & _KEY_DIR_SOFT1) != 0)
                {
                    // Back returns to the title when japan is set, otherwise to the voice question
                    // with cursor 1.
                    snd_req_sub(app, KEY_DIR_3, 1);
                    if (japan)
                    {
                        shared_data.gamPha = 6;
                        app.sftKeyChg = 0;
                    }
                    else
                    {
                        shared_data.gamPha = 200;
                        sel_ctrl_init(app, 1, 1, 2);
                        icade_key_csr_init();
                    }
                }
                cock_waku_draw(app, 0);
                break;
            // Phase 42 sets the next phase to KEY_DIR_31 and proPha 1, then falls into phase 43.
            case 42:
                shared_data.gamPha = KEY_DIR_31;
                app.proPha = 1;
                goto case 43;
            case 43:
                // draw_pos_bai_flg is saved here, zeroed while the prologue draws and restored
                // after the proPha switch.
                keep_bai_flg = draw_pos_bai_flg; draw_pos_bai_flg = 0;
                snd_on_off_chk(app);
                __setColor(app, 788026);
                _fillRect(0, 0, 960, 640);

                sys_key_req(10, -screen_ofx, 0, screen_width, 640, 1, 2);
                // Holding SELECT advances the prologue clock by 8 per frame instead of 1.
                if ((shared_data.joy & _KEY_DIR_SELECT) != 0)
                {
                    app.genCnt += 8;
                }
                else
                {
                    app.genCnt++;
                }

                switch (app.proPha)
                {
                    // proPha 0 starts music and the opening effect, then falls into proPha 5. That
                    // step draws image 1 and runs the effect until bit 0x80 of efe_draw_flg
                    // reports its end.
                    case 0:
                        bgm_req(app, 10);
                        app.proPha = 5;

                        app.sftKeyChg = KEY_DIR_5;
                        app.pro_fill_ht = KEY_DIR_28;
                        efe_set(app, KEY_DIR_1, 10, 0, 0, 0);
                        goto case 5;
                    case 5:
                        SprReq(shared_data.all_img[1], 480 - (Iget_image_width(1) * 2) / 2, 0, -1, -1, -1, -1, 0, 0, 200, 200, 0, -1, 0);
                        disp_efe_ctrl(app);
                        if ((app.efe_draw_flg & 0x80) != 0)
                        {
                            app.genCnt = 0;
                            app.pro_str_idx = -9;
                            app.proPha = 6;
                        }
                        else
                        {
                            efe_draw(app);
                        }
                        break;
                    case 6:
                        if (japan)
                        {
                            k = prologue2_str.Length;
                        }
                        else
                        {
                            k = e_prologue2_str.Length;
                        }
                        SprReq(shared_data.all_img[1], 480 - (Iget_image_width(1) * 2) / 2, 0, -1, -1, -1, -1, 0, 0, 200, 200, 0, -1, 0);
                        setClipPush();
                        setClip(0, 115, 960, 429);
                        if (app.genCnt >= (app.pro_str_idx + 10) * KEY_DIR_14)
                        {
                            app.pro_str_idx++;
                        }
                        i = 0;
                        while (i < 9)
                        {
                            if ((i + app.pro_str_idx < 0) || ((i + app.pro_str_idx) >= k))
                            {
                                i++;
                                continue;
                            }
                            if (japan)
                            {
                                // Each text entry is a pair: [0] is parsed as an index into
                                // col_tbl for the colour, and [1] is the line to draw.
                                j = int.Parse(prologue2_str[i + app.pro_str_idx][0]);
                            }
                            else
                            {
                                j = int.Parse(e_prologue2_str[i + app.pro_str_idx][0]);
                            }
                            __setColor(app, col_tbl[j]);
                            if (japan)
                            {
                                drawString_sub(app, prologue2_str[i + app.pro_str_idx][1], 480, (USER_KEY_BUTTON_MAX + (i * KEY_DIR_14) - (app.genCnt % KEY_DIR_14)) * 2, 1);
                            }
                            else
                            {
                                drawString_sub(app, e_prologue2_str[i + app.pro_str_idx][1], 480, (USER_KEY_BUTTON_MAX + (i * KEY_DIR_14) - (app.genCnt % KEY_DIR_14)) * 2, 1);
                            }
                            i++;
                        }
                        setClipPop();
                        // The text ends (k + 8)*KEY_DIR_14 + KEY_DIR_18 frames in, which gives the
                        // last line time to scroll up, and the closing effect 14 starts.
                        if (app.genCnt > (k + 8) * KEY_DIR_14 + KEY_DIR_18)
                        {
                            app.proPha = 7;
                            efe_set(app, 14, 10, 0, 0, 0);
                        }
                        break;
                    // When the closing effect ends, the next phase is chosen: scenario value 90 at
                    // 0 goes to KEY_DIR_SC_UP; otherwise flag 141 at 0 returns to title setup;
                    // otherwise map entry runs with scr_flg[60] set.
                    case 7:
                        SprReq(shared_data.all_img[1], 480 - (Iget_image_width(1) * 2) / 2, 0, -1, -1, -1, -1, 0, 0, 200, 200, 0, -1, 0);
                        disp_efe_ctrl(app);
                        if ((app.efe_draw_flg & 0x80) != 0)
                        {
                            __setColor(app, 0);
                            _fillRect(0, 0, 960, 640);
                            image_delete(app, 1);
                            if (app.scr_hensu[90] == 0)
                            {
                                shared_data.gamPha = KEY_DIR_SC_UP;
                            }
                            else if (app.scr_flg[141] == 0)
                            {
                                shared_data.gamPha = 5;
                            }
                            else
                            {
                                shared_data.gamPha = 11;
                                app.scr_flg[60] = 1;
                            }
                            app.efe_draw_flg = 0;
                            snd_stop(app, 0);
                            app.sftKeyChg = 0;
                        }
                        else
                        {
                            efe_draw(app);
                        }
                        break;
                    // proPha 8 skips the rest and goes straight to map entry.
                    case 8:
                        __setColor(app, 0);
                        _fillRect(0, 0, 960, 640);
                        image_delete(app, 1);
                        shared_data.gamPha = 11;
                        app.efe_draw_flg = 0;
                        snd_stop(app, 0);
                        app.sftKeyChg = 0;
                        break;
                }
                draw_pos_bai_flg = keep_bai_flg;
                break;
            // Phase 44 explains clear data. The arrow pattern bobs 0 to 4 pixels, moving every 4
            // frames (sysTim/4%5). SELECT starts the clear save: phase KEY_DIR_12,
            // clear_save_make, and sys_save[KEY_DIR_7] set to 1 and saved.
            case 44:
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                msg_window_draw(app, 0 - screen_ofx, 458, 0);
                setFont(0, KEY_DIR_24);
                __setColor(app, 16777215);
                if (japan)
                {
                    drawStringCenter("クリアデータをセーブすると「◆」マークがつきます。", 480, 470);
                    drawStringCenter("このセーブデータをロードして、シガー戦に挑むと", 480, 518);
                    drawStringCenter("新たなお話の展開があるかもしれません。", 480, 566);
                }
                else
                {
                    drawStringCenter("Saving the Clear Data will cause a ◆ mark to appear", 480, 470);
                    drawStringCenter("next to the Save Data. Loading this Save Data and", 480, 518);
                    drawStringCenter("confronting Sieger again will allow for a new ending!", 480, 566);
                }
                setFont(0, KEY_DIR_12);
                draw_ptn(app, 196, 922 + disp_size_ofs, 570 + app.sysTim / 4 % 5);

                sys_key_req(10, -screen_ofx, 0, screen_width, 640, 1, 2);
                if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0)
                {
                    snd_req_sub(app, KEY_DIR_4, 1);
                    shared_data.gamPha = KEY_DIR_12;
                    app.clr_save_flg = 1;
                    app.title_jump = 1;
                    clear_save_make(app);
                    shared_data.sys_save[KEY_DIR_7] = 1;
                    data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);

                    app.sftKeyChg = 9;
                }
                break;
            // Phases 20 and 21 run the load menu over the title image. After menu_load_ctrl, the
            // menu is drawn only while the phase is still KEY_DIR_9, and only while its transition
            // runs or it has not ended.
            case 20:
                menu_load_init(app);
                goto case 21;
            case 21:
                draw_title(app);
                menu_load_ctrl(app);
                if (shared_data.gamPha == KEY_DIR_9)
                {
                    title_menu_back(app);
                    if ((app.menu_act_time != 0) || (app.title_menu_end_flg == 0))
                    {
                        menu_load_draw(app);
                    }
                    title_menu_back_end(app);
                    if (app.title_jump != 0)
                    {
                        cock_waku_draw(app, 0);
                    }
                }
                break;
            case 24:
                menu_save_init(app);
                goto case 25;
            // Save menu, with the same draw rule as the load menu, plus the cloud-save step below.
            case 25:
                menu_save_ctrl(app);
                if (shared_data.gamPha == KEY_DIR_13)
                {
                    title_menu_back(app);
                    // next_save_sync_flg is read and cleared before menu_save_draw. If it was set
                    // and the draw did not set it again, one cloud save runs this frame. The
                    // status starts at 0 and becomes 1 when gpg_game_save_all returns 0. The
                    // argument is 2 with item_reset_flg, 1 for other non-zero next_save_sync_mode,
                    // and 0 for mode 0.
                    defAdd = app.next_save_sync_flg;
                    app.next_save_sync_flg = 0;
                    if ((app.menu_act_time != 0) || (app.title_menu_end_flg == 0))
                    {
                        menu_save_draw(app);
                    }

                    if ((defAdd != 0) && (app.next_save_sync_flg == 0))
                    {
                        GSYS.last_save_status_set(0);
                        if (app.next_save_sync_mode != 0)
                        {
                            if (app.item_reset_flg != 0)
                            {
                                if (GSYS.gpg_game_save_all(2) == 0)
                                {
                                    GSYS.last_save_status_set(1);
                                }
                            }
                            else
                            {
                                if (GSYS.gpg_game_save_all(1) == 0)
                                {
                                    GSYS.last_save_status_set(1);
                                }
                            }
                        }
                        else
                        {
                            if (GSYS.gpg_game_save_all(0) == 0)
                            {
                                GSYS.last_save_status_set(1);
                            }
                        }
                        app.next_save_sync_mode = -1;
                    }

                    title_menu_back_end(app);
                    if ((app.title_jump != 0) || (app.clr_save_flg != 0) || (app.taiken_save_flg != 0))
                    {
                        cock_waku_draw(app, 0);
                    }
                }
                break;
            // Phase 11 enters the map. It frees battle and map assets and several images, starts
            // loader mode 2 and sets coroutine_make_flg to 1. The phase becomes KEY_DIR_0, but
            // that phase runs only after the loader row finishes.
            case 11:
                ctl_img_free(app);
                btl_chr_img_init(app);
                btl_voi_all_release();
                map_chr_img_free(app);
                image_delete(app, KEY_DIR_ANA_ALL);
                image_delete(app, KEY_DIR_ANA_ALL2);
                image_delete(app, 11);
                image_delete(app, KEY_DIR_MOVE);
                // A continue into a running game (scr_flg[60] at 0) resets worpWalk and sets
                // efe_wait_pha to 2.
                if ((app.continue_flg != 0) && (app.scr_flg[60] == 0))
                {
                    app.worpWalk = 0;
                    app.efe_wait_pha = 2;
                }
                app.get_res_mode = 2;
                app.get_res_mode_idx = 0;
                app.draw_gage_len = 0;
                shared_data.gamPha = KEY_DIR_0;
                // -1 in the bk_ soft-key fields means nothing is saved to restore; phase 56 checks
                // this.
                app.sftKeyChg = 0; app.bk_sftKeyChg2 = app.bk_sftKeyChg = -1;
                app.niku_reset_cancel_flg = 0;
                shared_data.key_spr_not_draw = 0;
                app.sub_cock_draw_cancel_flg = 0;
                app.game_load_flg = 0;
                layer_zoom[1] = 1;
                GSYS.res_unload_req_flg = 1;
                // Collects twice around waiting for finalizers, so objects released by finalizers
                // are reclaimed too.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                coroutine_make_flg = 1;
                break;
            // Phase 12 waits for coroutine_pha to reach 0 while showing the spinner, then moves to
            // KEY_DIR_1 with scr_flg[KEY_DIR_16] set to KEY_DIR_4.
            case 12:
                layer_zoom[1] = 1;
                if (coroutine_pha == 0)
                {
                    shared_data.gamPha = KEY_DIR_1;
                    app.scr_flg[KEY_DIR_16] = (sbyte)KEY_DIR_4;
                }
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);
                shared_data.sys_window_flg = KEY_DIR_4;
                break;
            // Phase 32 clears map-side assets before battle. A layer zoom other than 1 is saved in
            // bk_layer_zoom and forced to 1; phase 71 restores it after battle.
            case 32:
                shared_data.sys_window_flg |= KEY_DIR_20;
                shared_data.key_spr_not_draw = 1;
                app.kp_big_emy_flg = false;
                btl_retry_data_init(app);
                ctl_img_free(app);
                map_chr_img_free(app);
                menu_bup_img_delete(app);
                keep_read_tex_name_reset();
                image_delete(app, 11);
                image_delete(app, KEY_DIR_MOVE);
                image_delete(app, KEY_DIR_27);
                menu_bup_sub_img_del(app);
                app_image_delate(app);
                app.map_op_del_flg = true;
                GSYS.res_unload_req_flg = 1;
                if (layer_zoom[1] != 1)
                {
                    app.bk_layer_zoom = layer_zoom[1];
                    layer_zoom[1] = 1;
                }
                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);
                shared_data.gamPha = KEY_DIR_MOVE;
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                break;
            // Phase 49 marks scr_hensu[261] as 2 for the battle only when it is 0. Phase 71 turns
            // 2 back into 0, so a value set by scripts is kept. Battle assets are kept on a retry.
            case 49:
                if (app.scr_hensu[261] == 0)
                {
                    app.scr_hensu[261] = 2;
                }
                app.scr_flg[59] = 0;
                app.snow_btl_map_flg = false;
                app.btl_pause_flg = 0;
                shared_data.gamPha = KEY_DIR_21;
                app.sftKeyChg = 0;
                app.ply_stat_draw_flg = 1;
                if (app.btl_retry_flg == 0)
                {
                    btl_chr_img_init(app);
                    btl_voi_all_release();
                    menu_bup_img_delete(app);
                }
                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                break;
            // Phase 33 picks the battle field. A forced field in scr_btl_field is used once and
            // then cleared to -1. Otherwise, on map 0 the tile under the player decides, and other
            // maps use btl_map_num_set.
            case 33:
                app.sftKeyChg2 = 0;
                if (app.btl_retry_flg != 0)
                {
                    app.sftKeyChg2 = 0;
                }
                i = 1;
                if (app.scr_btl_field < 0)
                {
                    if (app.scr_hensu[299] == 0)
                    {
                        // The tile lookup uses 60-pixel cells; for example, a player at (150, 400)
                        // reads map_data_put[2][6], keeping the low 16 bits as the tile number.
                        // scr_flg[KEY_DIR_25] at 1 or 4 overrides with field 7. Otherwise the tile
                        // ranges pick field 2, 11 or 10, or the default 1, and the first match
                        // wins.
                        i2 = app.gchr_x[app.plyIdx] / 60;
                        j2 = app.gchr_y[app.plyIdx] / 60;
                        j = app.map_data_put[i2][j2] & 0xffff;
                        if ((app.scr_flg[KEY_DIR_25] == 1) || (app.scr_flg[KEY_DIR_25] == 4))
                        {
                            i = 7;
                        }
                        else if (j <= 10)
                        {
                            i = 2;
                        }
                        else if (j <= KEY_DIR_8)
                        {
                            i = 11;
                        }
                        else if ((j <= KEY_DIR_27) || ((j >= 67) && (j <= 75)) || ((j >= 100) && (j <= 113)) || ((j >= 182) && (j <= 183)) || (j == 186) || (j == 188))
                        {
                            i = 10;
                        }
                        else
                        {
                            i = 1;
                        }
                    }
                    else
                    {
                        i = btl_map_num_set(app, app.scr_hensu[299] - 1);
                    }
                }
                else
                {
                    i = 0 + app.scr_btl_field;
                    app.scr_btl_field = -1;
                }
                // The chosen field is kept in keep_btl_field. Its image loads only on a first try;
                // a retry reuses it.
                app.keep_btl_field = (short)i;
                if (app.btl_retry_flg == 0)
                {
                    btl_chr_img_init(app);
                    btl_voi_all_release();
                    btl_map_png_set(app, i);
                }
                shared_data.gamPha = KEY_DIR_ANA_ALL3;
                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);
                break;
            // Phase 52 initialises battle state. A formation from get_now_yell applies only with
            // more than 4 party members; -1 means no formation.
            case 52:
                bgm_stop(app);

                req_efe_idx = 0;
                req_efe_speed = 1;
                req_efe_size = 1;
                shared_data.mnuFlg = 0;
                app.selMnu = 0;
                app.selBtl = 0;
                app.map_rewrite_flg = 1;
                shared_data.gamPha = KEY_DIR_22;
                app.btl_pha = 0;
                shared_data.joy_wait = 2;
                app.btl_mst_max = 0;
                app.efe_draw_flg = 0;
                app.worpWalk = 0;
                // player_max is refreshed from player_num_get each battle, and pos_adj below is
                // indexed by it minus 1.
                app.player_max = (sbyte)player_num_get(app);

                app.btl_jinkei_type = -1;
                if (app.player_max > 4)
                {
                    app.btl_jinkei_type = (short)get_now_yell(app);
                }
                btl_init(app);
                app.btl_esc_flg = false;
                // btl_esc_flg is true when scr_hensu[276] is 0, or when scr_hensu[277] is neither
                // 0 nor 2. It gates the special enemy roll and the first-strike rolls in phase 76.
                if ((app.scr_hensu[276] == 0) || ((app.scr_hensu[277] != 0) && (app.scr_hensu[277] != 2)))
                {
                    app.btl_esc_flg = true;
                }
                // Character positions are copied from btl_chr_pos_dat_sub, and the first column of
                // each row is shifted by party size: 1 member -1.8, 2 members -1.2, 3 members
                // -0.6, 4 to 6 members unchanged.
                pos_adj = new float[]{ -1.8f, -1.2f, -0.6f, 0, 0, 0 };
                for (j = 0; j < 6; j++)
                {
                    for (i = 0; i < 6; i++)
                    {
                        app.btl_chr_pos_dat[j, i] = btl_chr_pos_dat_sub[j, i];
                    }
                    app.btl_chr_pos_dat[j, 0] += pos_adj[app.player_max - 1];
                }
                shared_data.gamPha = 75;
                app.ply_fbx_load_idx = 0;
                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);
                break;
            // Phase 75 spends six frames on the loading screen, calling char_font_set(KEY_DIR_4)
            // each frame, before battle setup.
            case 75:
                char_font_set(app, KEY_DIR_4);
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);

                app.ply_fbx_load_idx++;
                if (app.ply_fbx_load_idx >= 6)
                {
                    shared_data.gamPha = 76;
                    app.ply_fbx_load_idx = 0;
                }
                break;
            // Phase 76 builds the battle: party members first, then enemies, then initiative. Each
            // member's stats are sums of scenario-value blocks indexed by character id; for
            // example, attack adds the blocks at 474, 562, 928 and 968 plus the id.
            case 76:
                nor_3d_init(app, 0);
                narabi_chk(app);
                app.battle_flg = false;
                // At most 4 party members enter, fewer when player_max is smaller.
                for (j = 0; j < 4; j++)
                {
                    if (j == app.player_max)
                    {
                        break;
                    }
                    defAdd = app.scr_hensu[269 + j];
                    atk = atk_base = app.scr_hensu[474 + defAdd] + app.scr_hensu[562 + defAdd] + app.scr_hensu[928 + defAdd] + app.scr_hensu[968 + defAdd];
                    intel = intel_base = app.scr_hensu[498 + defAdd] + app.scr_hensu[586 + defAdd] + app.scr_hensu[952 + defAdd];
                    def = def_base = app.scr_hensu[490 + defAdd] + app.scr_hensu[570 + defAdd] + app.scr_hensu[936 + defAdd] + app.scr_hensu[976 + defAdd];
                    agi = app.scr_hensu[506 + defAdd] + app.scr_hensu[578 + defAdd] + app.scr_hensu[944 + defAdd];
                    // A formation gives a 10% bonus (integer division) to the base before
                    // equipment. Type 0 boosts defence, 2 intelligence, KEY_DIR_0 agility, and 14
                    // attack for ids 0, 4 and 5 and intelligence for the rest. Example: base
                    // defence 250 becomes 275.
                    if (app.btl_jinkei_type == 0)
                    {
                        def_base += def_base / 10;
                        def = def_base;
                    }
                    else if (app.btl_jinkei_type == 2)
                    {
                        intel_base += intel_base / 10;
                        intel = intel_base;
                    }
                    else if (app.btl_jinkei_type == KEY_DIR_0)
                    {
                        agi += agi / 10;
                    }
                    else if (app.btl_jinkei_type == 14)
                    {
                        if ((defAdd == 0) || (defAdd == 4) || (defAdd == 5))
                        {
                            atk_base += atk_base / 10;
                            atk = atk_base;
                        }
                        else
                        {
                            intel_base += intel_base / 10;
                            intel = intel_base;
                        }
                    }
                    // Weapon ids from 70 and armour ids from 190 add table values to the totals
                    // but not to the bases. Defence is capped at 9999 before the accessory 295
                    // check.
                    if (app.scr_hensu[514 + defAdd] >= 70)
                    {
                        atk += (int)wep_str_tbl[app.scr_hensu[514 + defAdd] - 70];
                    }
                    if (app.scr_hensu[522 + defAdd] >= 190)
                    {
                        def += (int)amr_def_tbl[app.scr_hensu[522 + defAdd] - 190];
                    }
                    if (def > 9999)
                    {
                        def = 9999;
                    }
                    // Accessory 295 moves all defence into attack. Example: attack 800 and defence
                    // 600 give attack 1400, with defence and its base set to 1. Attack and
                    // intelligence then cap at 9999; agility has no cap.
                    if (ace_soubi_chk(app, j, 295) != 0)
                    {
                        atk += def;
                        def = 1;
                        def_base = 1;
                    }
                    if (atk > 9999)
                    {
                        atk = 9999;
                    }
                    if (intel > 9999)
                    {
                        intel = 9999;
                    }
                    // Accessory 274 swaps the two pools: the values normally passed as hp go in as
                    // sp and the other way round, with sp at least 1. Phase 37 writes the battle
                    // values back.
                    sp_max = app.scr_hensu[402 + defAdd] + app.scr_hensu[546 + defAdd] + app.scr_hensu[722 + defAdd];
                    sp = app.scr_hensu[394 + defAdd];
                    hp_max = app.scr_hensu[418 + defAdd] + app.scr_hensu[554 + defAdd] + app.scr_hensu[730 + defAdd];
                    hp = app.scr_hensu[410 + defAdd];
                    if (ace_soubi_chk(app, j, 274) != 0)
                    {
                        hp_max = sp_max;
                        hp = sp;
                        sp_max = app.scr_hensu[418 + defAdd] + app.scr_hensu[554 + defAdd] + app.scr_hensu[730 + defAdd];
                        sp = app.scr_hensu[410 + defAdd];
                        if (sp <= 0)
                        {
                            sp = 1;
                        }
                    }
                    // btl_chr_make receives side 0, the stats, the character id encoded as -(1 +
                    // id), its starting pattern and party slot j.
                    btl_chr_make(app, 0, sp_max, sp, hp_max, hp, atk, atk_base, def, def_base, intel, intel_base, agi, -(1 + defAdd), btl_ptn_start[defAdd], app.scr_hensu[864 + defAdd], 1, j, app.scr_hensu[738 + defAdd]);
                    jskill_chk(app, j);
                    // Weapons 183 and 185 and armours 237 and 244 grant starting statuses or
                    // counters. Every party member gets scale 0.7.
                    if (chr_wep_chk(app, j, 183) != 0)
                    {
                        kyoutuu_stat_set(app, j, 8, 0, 100, 0, 0);
                        kyoutuu_stat_set(app, j, KEY_DIR_1, 0, 100, 0, 0);
                    }
                    else if (chr_wep_chk(app, j, 185) != 0)
                    {
                        kyoutuu_stat_set(app, j, 11, 0, 100, 0, 0);
                    }

                    if (chr_amr_chk(app, j, 237) != 0)
                    {
                        btl_chr_flg_set(app, j, 16384);
                        stat_counter_set(app, j, 14, 4, 6);
                    }
                    else if (chr_amr_chk(app, j, 244) != 0)
                    {
                        para_all_up_set(app, j, KEY_DIR_ANA_ALL, 0);
                    }

                    app.btl_chr_scale[j,0] = 0.7f;
                    app.btl_chr_scale[j,1] = 0.7f;
                    app.btl_chr_scale[j,2] = 0.7f;

                    // With scr_flg[137] set, scr_hensu[KEY_DIR_6]*3 + scr_hensu[KEY_DIR_7] selects
                    // a battle condition. Values 1, 2 and 4 give party statuses here, 5 gives a
                    // status to each enemy below, and 8 forces the enemy first strike.
                    if (app.scr_flg[137] != 0)
                    {
                        if (app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 1)
                        {
                            kyoutuu_stat_set(app, j, 11, 0, 100, 0, 0);
                        }
                        else if (app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 2)
                        {
                            para_all_down_set(app, j, KEY_DIR_ANA_ALL, 100, 0, 0);
                        }
                        else if (app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 4)
                        {
                            kyoutuu_stat_set(app, j, 8, 0, 100, 0, 0);
                        }
                    }
                }
                btl_brain_set(app);

                // Enemy setup for group scr_hensu[317]. A retry skips now_monster_set and only
                // re-applies monster_set. j2 counts the non-empty entries of the 6-slot group
                // table.
                app.battle_flg = true;
                i = 0;
                i = app.scr_hensu[317];
                defAdd = 0;
                if (app.btl_retry_flg == 0)
                {
                    now_monster_set(app, i);
                }
                monster_set(app, i);
                btl_mon_name_get(app, i);
                area_data_del(app, -1);
                i = 0;
                j2 = 0;
                j = 0;
                while (j < 6)
                {
                    if (app.now_monster_group_tbl[j] != -1)
                    {
                        j2++;
                    }
                    j++;
                }
                j = 0;
                app.middle_emy_flg = false;
                // Placement: i counts monsters actually placed and indexes monster_dat_tbl,
                // because continue skips the i++; entry [1] is the size type. Groups below 60 are
                // placed at random on a first try and from mon_set_area_tbl on a retry. Groups 60
                // and above use area 4 + k.
                for (k = 0; k < 6; k++)
                {
                    if (app.now_monster_group_tbl[k] >= 0)
                    {
                        jobn = i;
                        if (app.scr_hensu[317] < 60)
                        {
                            if (app.btl_retry_flg == 0)
                            {
                                if (area_free_chk(app, app.monster_dat_tbl[jobn][1]) == 0)
                                {
                                    continue;
                                }
                                // Size types 4 and 2 need area 4 or 6 with area + 3 also free, and
                                // type 1 needs area 4 or 6 free. The first small monster takes 4
                                // or 6 without a check. Later ones take 4 to 9 except 5 and 8
                                // ((area - 4) % 3 == 1). Each do-while redraws until area_chr_chk
                                // reports the area free.
                                if ((app.monster_dat_tbl[jobn][1] == 4) || (app.monster_dat_tbl[jobn][1] == 2))
                                {
                                    do
                                    {
                                        defAdd = 4 + (srnd(app) % 2) * 2;
                                    } while ((area_chr_chk(app, defAdd, 1) != 0) || (area_chr_chk(app, defAdd + 3, 1) != 0));
                                }
                                else if (app.monster_dat_tbl[jobn][1] == 1)
                                {
                                    do
                                    {
                                        defAdd = 4 + (srnd(app) % 2) * 2;
                                    } while (area_chr_chk(app, defAdd, 1) != 0);
                                }
                                else if (i == 0)
                                {
                                    defAdd = 4 + (srnd(app) % 2) * 2;
                                }
                                else
                                {
                                    do
                                    {
                                        defAdd = 4 + srnd(app) % 6;
                                    } while (((defAdd - 4) % 3 == 1) || (area_chr_chk(app, defAdd, 1) != 0));
                                }
                            }
                            else if (app.mon_set_area_tbl[k] >= 0)
                            {
                                defAdd = app.mon_set_area_tbl[k];
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            defAdd = 4 + k;
                        }

                        // A monster in areas 4 to 6 with size type 1 or more, or with flag 4096,
                        // marks a middle-sized battle.
                        if (defAdd < 7)
                        {
                            if ((app.monster_dat_tbl[jobn][1] >= 1) || ((app.monster_dat_tbl[jobn][KEY_DIR_5] & 4096) != 0))
                            {
                                app.middle_emy_flg = true;
                            }
                        }
                        app.big_emy_flg = app.big_emy_flg2 = false;
                        app.mon_set_area_tbl[k] = (short)defAdd;

                        // Enemy scale is entry [2] as a percentage times 0.8; for example, 125
                        // gives 1.0.
                        app.btl_chr_scale[jobn + (int)shared_data.btl_ply_max, 0] = app.monster_dat_tbl[jobn][2] * 0.8f / 100f;
                        app.btl_chr_scale[jobn + (int)shared_data.btl_ply_max, 1] = app.monster_dat_tbl[jobn][2] * 0.8f / 100f;
                        app.btl_chr_scale[jobn + (int)shared_data.btl_ply_max, 2] = app.monster_dat_tbl[jobn][2] * 0.8f / 100f;

                        area_emy_idx_set(app, defAdd, jobn + (int)shared_data.btl_ply_max, app.monster_dat_tbl[jobn][1]);
                        if (app.btl_retry_flg == 0)
                        {
                            app.kp_small_emy_flg[jobn] = false;
                        }
                        // Special variant roll: only once per battle (flg), only for slot 0, only
                        // when escape is allowed with 4 or more party members, and never for
                        // monsters with the SYS_KEY_BUTTON_ON flag. A first try succeeds when srnd
                        // % KEY_DIR_3 <= 0. A retry repeats a variant only if the kept flags say
                        // one was present.
                        if ((!flg) && (app.btl_esc_flg == true) && (k == 0) && (player_num_get(app) >= 4))
                        {
                            qs = 0;
                            if ((app.monster_dat_tbl[jobn][KEY_DIR_5] & SYS_KEY_BUTTON_ON) != 0)
                            {
                                qs = -1;
                            }

                            if (qs != -1)
                            {
                                if (((srnd(app) % KEY_DIR_3 <= qs) && (app.btl_retry_flg == 0)) || ((app.btl_retry_flg != 0) && ((app.kp_big_emy_flg == true) || (app.kp_small_emy_flg[jobn] == true))))
                                {
                                    flg = true;
                                    // 70% become the large variant: flag 0x400000, tint (1, 0.1,
                                    // 0.1), and scale by size type (1 gives x2, 4 gives x2 with
                                    // the second axis x2.5, 2 gives x1.43, others x3). It clears
                                    // slots 1 to 5 so it fights alone. The rest become the small
                                    // variant: flag 0x1000000, tint (0.4, 0.4, 1), half size. On a
                                    // retry kp_big_emy_flg forces large and kp_small_emy_flg
                                    // forces small.
                                    if (((srnd(app) % 100 < 70) && (app.kp_small_emy_flg[jobn] == false)) || (app.kp_big_emy_flg == true))
                                    {
                                        app.btl_chr_flg2[jobn + shared_data.btl_ply_max] |= 0x400000;
                                        app.btl_chr_col[jobn + shared_data.btl_ply_max, 0] = 1;
                                        app.btl_chr_col[jobn + shared_data.btl_ply_max, 1] = 0.1f;
                                        app.btl_chr_col[jobn + shared_data.btl_ply_max, 2] = 0.1f;
                                        if (app.monster_dat_tbl[jobn][1] == 1)
                                        {
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 0] *= 2;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 1] *= 2;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 2] *= 2;
                                        }
                                        else if (app.monster_dat_tbl[jobn][1] == 4)
                                        {
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 0] *= 2;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 1] *= 2.5f;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 2] *= 2;
                                        }
                                        else if (app.monster_dat_tbl[jobn][1] == 2)
                                        {
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 0] *= 1.43f;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 1] *= 1.43f;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 2] *= 1.43f;
                                        }
                                        else
                                        {
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 0] *= 3;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 1] *= 3;
                                            app.btl_chr_scale[jobn + shared_data.btl_ply_max, 2] *= 3;
                                        }
                                        for (j = 1; j < 6; j++)
                                        {
                                            app.now_monster_group_tbl[j] = -1;
                                        }
                                        j2 = 1;
                                        app.big_emy_flg = true;
                                        app.middle_emy_flg = false;
                                    }
                                    else
                                    {
                                        app.btl_chr_flg2[jobn + shared_data.btl_ply_max] |= 0x1000000;
                                        app.btl_chr_col[jobn + shared_data.btl_ply_max, 0] = 0.4f;
                                        app.btl_chr_col[jobn + shared_data.btl_ply_max, 1] = 0.4f;
                                        app.btl_chr_col[jobn + shared_data.btl_ply_max, 2] = 1;
                                        app.btl_chr_scale[jobn + shared_data.btl_ply_max, 0] *= 0.5f;
                                        app.btl_chr_scale[jobn + shared_data.btl_ply_max, 1] *= 0.5f;
                                        app.btl_chr_scale[jobn + shared_data.btl_ply_max, 2] *= 0.5f;
                                        app.kp_small_emy_flg[jobn] = true;
                                    }
                                }
                            }
                        }
                        i++;
                    }
                }
                // takara_num counts chest enemies and fast_emy_num all enemies made in the loop
                // below.
                app.takara_num = 0;
                app.fast_emy_num = 0;
                // Stats pass over the same slots. jobn = btl_chr_max - btl_ply_max counts the
                // enemies made so far, since the code reads btl_chr_max - 1 as the character
                // btl_chr_make has just added.
                for (k = 0; k < 6; k++)
                {
                    if ((app.now_monster_group_tbl[k] >= 0) && (app.mon_set_area_tbl[k] >= 0))
                    {
                        jobn = app.btl_chr_max - (int)shared_data.btl_ply_max;
                        mon_sp = app.monster_dat_tbl[jobn][3];
                        mon_hp = app.monster_dat_tbl[jobn][4];
                        mon_agi = app.monster_dat_tbl[jobn][9];
                        // Formation KEY_DIR_3 cuts enemy agility by a fifth.
                        if (app.btl_jinkei_type == KEY_DIR_3)
                        {
                            mon_agi -= mon_agi / 5;
                        }
                        defAdd = app.mon_set_area_tbl[k];
                        // A lone enemy takes a fixed area instead of its placed one: 10 by
                        // default, KEY_DIR_5 for size types 6 and 4, and KEY_DIR_12 for type 2.
                        // Type 2 also sets the big-enemy flags unless it is the small variant.
                        if (j2 <= 1)
                        {
                            defAdd = 10;
                            if ((app.monster_dat_tbl[jobn][1] == 6) || (app.monster_dat_tbl[jobn][1] == 4)) defAdd = KEY_DIR_5;
                            else if (app.monster_dat_tbl[jobn][1] == 2)
                            {
                                defAdd = KEY_DIR_12;
                                if ((app.btl_chr_flg2[jobn + shared_data.btl_ply_max] & 0x1000000) == 0)
                                {
                                    app.big_emy_flg = app.big_emy_flg2 = true;
                                    app.middle_emy_flg = false;
                                }
                            }
                        }
                        // Groups below KEY_DIR_18 have hp and sp multiplied by 100, and monsters
                        // with bit 1 in entry [KEY_DIR_5] get another x10.
                        if (app.now_monster_group_tbl[k] < KEY_DIR_18)
                        {
                            mon_sp = mon_sp * 100;
                            mon_hp = mon_hp * 100;
                        }
                        if ((app.monster_dat_tbl[jobn][KEY_DIR_5] & 1) != 0)
                        {
                            mon_sp = mon_sp * 10;
                            mon_hp = mon_hp * 10;
                        }
                        rate_atk = 100;
                        rate_def = 100;
                        rate_sp = 100;
                        rate_agi = 100;
                        rate_hp = 100;
                        mon_type = app.monster_dat_tbl[jobn][1];
                        // Difficulty rates are indexed by scr_flg[140]. Index 0 (normal) keeps
                        // 100%; index 1 (easy) gives 80% hp, sp, attack, defence and agility.
                        // Example: easy with a table hp of 50 in a group below KEY_DIR_18 gives
                        // 50*100 = 5000, then 5000*80/100 = 4000.
                        para_rate_tbl = new int[] { 100, 80, 150, 200 };
                        atk_rate_tbl = new int[] { 100, 80, 135, 150 };
                        agi_rate_tbl = new int[] { 100, 80, KEY_ALL_WORK_IDX, 150 };
                        rate_hp = (rate_hp * para_rate_tbl[app.scr_flg[140]]) / 100;
                        rate_agi = (rate_agi * agi_rate_tbl[app.scr_flg[140]]) / 100;
                        rate_sp = (rate_sp * para_rate_tbl[app.scr_flg[140]]) / 100;
                        rate_def = (rate_def * atk_rate_tbl[app.scr_flg[140]]) / 100;
                        rate_atk = (rate_atk * atk_rate_tbl[app.scr_flg[140]]) / 100;

                        rate_atk = rate_atk * 100 / 100;
                        rate_def = rate_def * 100 / 100;
                        // Variants replace the difficulty rates. Large: 150% hp, 75% agility, 400%
                        // sp, 135% defence, 200% attack and size type 6. Small: 75% defence and
                        // 150% agility.
                        if ((app.btl_chr_flg2[jobn + shared_data.btl_ply_max] & 0x1400000) != 0)
                        {
                            if ((app.btl_chr_flg2[jobn + shared_data.btl_ply_max] & 0x400000) != 0)
                            {
                                rate_hp = 150;
                                rate_agi = 75;
                                rate_sp = 400;
                                rate_def = 135;
                                rate_atk = 200;
                                mon_type = 6;
                            }
                            else
                            {
                                rate_def = 75;
                                rate_agi = 150;
                            }
                        }
                        // A defence entry of -1 gets rate 100, so the value stays -1 after
                        // scaling.
                        if (app.monster_dat_tbl[jobn][6] == -1)
                        {
                            rate_def = 100;
                        }
                        // With scr_flg[KEY_DIR_17] set, group 61 gets very large multipliers on
                        // every stat.
                        if ((app.scr_flg[KEY_DIR_17] != 0) && (app.scr_hensu[317] == 61))
                        {
                            rate_hp = 1000000;
                            rate_agi = 1000000;
                            rate_sp = 2000000;
                            rate_def = 10000;
                            rate_atk = 1000000/10;
                        }
                        // Enemies are made on side 1 with sp and hp full and a defence base of 0.
                        // Entries [7] and [8] are scaled by rate_hp.
                        btl_chr_make(app, 1, mon_sp * rate_sp / 100, mon_sp * rate_sp / 100, mon_hp * rate_hp / 100, mon_hp * rate_hp / 100, app.monster_dat_tbl[jobn][5] * rate_atk / 100, app.monster_dat_tbl[jobn][5] * rate_atk / 100, app.monster_dat_tbl[jobn][6] * rate_def / 100, 0, app.monster_dat_tbl[jobn][7] * rate_hp / 100, app.monster_dat_tbl[jobn][8] * rate_hp / 100, mon_agi * rate_agi / 100, app.monster_dat_tbl[jobn][0], 0, 0, mon_type, defAdd, 0);
                        area_emy_idx_set(app, defAdd, app.btl_chr_max - 1, app.monster_dat_tbl[jobn][1]);
                        app.btl_emy_no[jobn] = app.now_monster_group_tbl[k];
                        // Entry [KEY_DIR_4] is a 1-based skill row; 0 means the monster has no
                        // skill table.
                        skl_idx = app.monster_dat_tbl[jobn][KEY_DIR_4] - 1;
                        if (app.monster_dat_tbl[jobn][KEY_DIR_4] != 0)
                        {
                            monster_skill_tbl_set(app, jobn, skl_idx, 5);
                        }
                        // Chests: width is cut to a third and copied into the pattern table.
                        // Numbers below 144 get an item from get_kibako_item_set; others use a 3D
                        // model in object slot KEY_DIR_1, positioned from the area table and
                        // animated, plus a battle animation request. The chest's agility is moved
                        // into takara_spd and set to 0.
                        if ((app.monster_dat_tbl[jobn][KEY_DIR_5] & SYS_KEY_BUTTON_ON) != 0)
                        {
                            app.btl_chr_width[app.btl_chr_max - 1] = (short)(app.btl_chr_width[app.btl_chr_max - 1] / 3);
                            app.all_ptn[app.btl_chr_ptn[app.btl_chr_max - 1] * 4 + 2] = app.btl_chr_width[app.btl_chr_max - 1];
                            if (app.btl_emy_no[jobn] < 144)
                            {
                                get_kibako_item_set(app, jobn);
                            }
                            else
                            {
                                if (app.btl_retry_flg == 0)
                                {
                                    btl_mon_fbx_road(app, KEY_DIR_6, app.btl_chr_col_no[app.btl_chr_max - 1], 5, -2);
                                }
                                M_postTranslate2(KEY_DIR_1, emy_pos_get(app, app.btl_chr_max - 1, shared_data.btl_chr_area[app.btl_chr_max - 1] - 4, 0), emy_pos_get(app, app.btl_chr_max - 1, shared_data.btl_chr_area[app.btl_chr_max - 1] - 4, 1), emy_pos_get(app, app.btl_chr_max - 1, shared_data.btl_chr_area[app.btl_chr_max - 1] - 4, 2));
                                M_postRotate2(KEY_DIR_1, btl_mon_pos_dat[shared_data.btl_chr_area[app.btl_chr_max - 1] - 4, 3], btl_mon_pos_dat[shared_data.btl_chr_area[app.btl_chr_max - 1] - 4, 4], btl_mon_pos_dat[shared_data.btl_chr_area[app.btl_chr_max - 1] - 4, 5]);

                                g3d_col_set(KEY_DIR_1, new UnityEngine.Color(1, 1, 1, 1));

                                if (GSYS.cobj_data_obj[KEY_DIR_1] != null)
                                {
                                    GSYS.cobj_data_obj[KEY_DIR_1].animation.playAutomatically = false;
                                    GSYS.cobj_data_obj[KEY_DIR_1].animation.Stop(anime_name_tbl[0]);

                                    for (i = 0; i < 7; i++)
                                        GSYS.cobj_data_obj[KEY_DIR_1].animation[emy_anime_name_tbl[i]].layer = emy_anime_layer_tbl[i];
                                    GSYS.cobj_data_obj[KEY_DIR_1].animation["act00"].layer = 3;
                                    GSYS.cobj_data_obj[KEY_DIR_1].animation.Play(emy_anime_name_tbl[1]);
                                    GSYS.cobj_data_obj[KEY_DIR_1].animation.Stop(emy_anime_name_tbl[7]);
                                }

                                btl_emy_animation_req(app.btl_chr_max - 1 - (int)shared_data.btl_ply_max, 8, 0, 0);
                                if (GSYS.cobj_data_obj[8 + app.btl_chr_max - 1 - (int)shared_data.btl_ply_max] != null)
                                {
                                    GSYS.cobj_data_obj[8 + app.btl_chr_max - 1 - (int)shared_data.btl_ply_max].animation["act00"].layer = 4;
                                    GSYS.cobj_data_obj[8 + app.btl_chr_max - 1 - (int)shared_data.btl_ply_max].animation["act01"].layer = 3;
                                }
                            }
                            app.takara_spd = app.btl_chr_agl[app.btl_chr_max - 1];
                            app.btl_chr_agl[app.btl_chr_max - 1] = 0;
                            app.takara_num++;
                        }
                        app.btl_mst_thk[jobn] = app.monster_dat_tbl[jobn][KEY_DIR_3];
                        tag_idx = 0;
                        while (true)
                        {
                            // Target habit roll: the row chosen via btl_mon_thk_tbl holds
                            // (percent, result) pairs. Each pair is tried in order with srnd % 100
                            // < percent, and the first hit's result is kept; for example, row {30,
                            // 2, 100, 0} picks 2 30% of the time, otherwise 0. The loop has no
                            // bound, so it ends only when some pair passes.
                            tag_per = btl_mon_tag_thk_tbl[(int)btl_mon_thk_tbl[(int)app.btl_mst_thk[jobn]][0]][tag_idx];
                            if (srnd(app) % 100 < tag_per)
                            {
                                break;
                            }
                            tag_idx += 2;
                        }
                        app.btl_mst_tag_thk[jobn] = btl_mon_tag_thk_tbl[(int)btl_mon_thk_tbl[(int)app.btl_mst_thk[jobn]][0]][tag_idx + 1];
                        app.btl_mst_zoku[jobn] = (sbyte)app.monster_dat_tbl[jobn][10];

                        jskill_chk(app, jobn + (int)shared_data.btl_ply_max);
                        if ((app.scr_flg[137] != 0) && (app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 5))
                        {
                            kyoutuu_stat_set(app, app.btl_chr_max - 1, 14, 0, 200, 0, 0);
                        }
                        app.btl_mst_max++;
                        app.fast_emy_num++;
                    }
                }
                btl_chr_pos_set(app);
                btl_cam_alpha_tra_reset(app, 0);

                srnd(app);
                srnd(app);

                // Initiative: defAdd is a roll from 0 to 99 and k is the party first-strike limit.
                // With escape allowed on a first try, k is 10 (10%), and formation KEY_DIR_4 plus
                // a roll below KEY_DIR_13 makes it certain; otherwise k is -200. Rolls k and k + 1
                // give the enemy first strike unless a big enemy is present (10 or 11 when k is
                // 10). Condition 8 sets defAdd to k + 1.
                defAdd = srnd(app) % 100;
                if ((app.btl_esc_flg == true) && (app.btl_retry_flg == 0))
                {
                    k = 10;
                    if ((app.btl_jinkei_type == KEY_DIR_4) && (srnd(app) % 100 < KEY_DIR_13))
                    {
                        k = defAdd + 1;
                    }
                }
                else
                {
                    k = -200;
                }
                if ((app.scr_flg[137] != 0) && (app.scr_hensu[KEY_DIR_6] * 3 + app.scr_hensu[KEY_DIR_7] == 8))
                {
                    defAdd = k + 1;
                }
                if (defAdd < k)
                {
                    btl_que_tbl_set(app,1);
                    if (japan)
                    {
                        btl_msg_log_set(app, "", "先制攻撃！", KEY_DIR_8);
                    }
                    else
                    {
                        btl_msg_log_set(app, "", "Preemptive strike!", KEY_DIR_8);
                    }
                    app.sensei_flg = true;
                }
                else if ((defAdd < k + 2) && (!app.big_emy_flg))
                {
                    btl_que_tbl_set(app,2);
                    if (japan)
                    {
                        btl_msg_log_set(app, "", "不意をつかれた！", KEY_DIR_8);
                    }
                    else
                    {
                        btl_msg_log_set(app, "", "Caught off guard!", KEY_DIR_8);
                    }
                    app.fuiuchi_flg = true;
                }
                else
                {
                    btl_que_tbl_set(app,0);
                }
                act_tbl_copy(app);

                // Unless sys_save[KEY_DIR_9] is set, party members walk in from an offset of
                // KEY_ALL_WORK_IDX + (2 - pos)*KEY_DIR_8.
                if (shared_data.sys_save[KEY_DIR_9] == 0)
                {
                    for (i = 0; i < shared_data.btl_ply_max; i++)
                    {
                        shared_data.btl_chr_move_x[i] = (short)(KEY_ALL_WORK_IDX + ((2 - shared_data.btl_chr_pos[i]) * KEY_DIR_8));
                        chr_move_req(app, i, 0, 0, i + 1, 4, 0, 0);
                    }
                }
                app.result_start_flg = false;
                app.btl_pha = 0;
                app.sync_time = 80;
                app.command_ini_wait_time = 3;
                GSYS.res_unload_req_flg = 1;
                shared_data.gamPha = 77;

                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);
                break;
            // Phase 77 finishes the battle start. Intro voice data loads on a first try.
            // btl_in_voi_req_flg false lets phase 34 play the intro voice once; when the enemy
            // strikes first it is set true, so that voice is skipped.
            case 77:
                shared_data.gamPha = KEY_DIR_22;
                app.btl_start_mov_wait = 0;
                if (app.btl_retry_flg == 0)
                {
                    btl_voi_data_set(app, app.scr_hensu[317]);
                }
                app.btl_in_voi_req_flg = false;
                if (app.fuiuchi_flg == true)
                {
                    app.btl_in_voi_req_flg = true;
                }
                // Boss camera needs a non-big enemy, exactly one enemy and an enemy number of at
                // most KEY_DIR_5. Camera priority is enemy first strike, then boss, then normal or
                // middle-sized (with an extra camera 0 move), then big.
                if ((!app.big_emy_flg2) && (app.fast_emy_num == 1) && (app.btl_emy_no[0] <= KEY_DIR_5))
                {
                    app.boss_cam_flg = true;
                }
                app.btl_gcam_type = -1;
                // _up is reset to (0, 1, 0) before the camera moves are queued.
                app._up = new Vector3(0, 1, 0);
                if (app.fuiuchi_flg == true)
                {
                    set_3d_camera(app, KEY_DIR_6, 0, 0, 0);
                    set_3d_camera(app, KEY_DIR_5, 1, KEY_DIR_28, 1);
                }
                else if (app.boss_cam_flg == true)
                {
                    set_3d_camera(app, KEY_DIR_13, 0, 0, 0);
                    set_3d_camera(app, KEY_DIR_14, 1, KEY_DIR_28, 1);
                }
                else if (!app.big_emy_flg)
                {
                    if (!app.middle_emy_flg)
                    {
                        set_3d_camera(app, 5, 0, 0, 0);
                        set_3d_camera(app, 4, 1, 100 - 30, 5);
                    }
                    else
                    {
                        set_3d_camera(app, KEY_DIR_12, 0, 0, 0);
                        set_3d_camera(app, KEY_DIR_11, 1, 100 - 30, 5);
                    }
                    set_3d_camera(app, 0, 1, KEY_DIR_13, 75);
                }
                else
                {
                    set_3d_camera(app, KEY_DIR_1, 0, 0, 0);
                    set_3d_camera(app, KEY_DIR_0, 1, KEY_DIR_28, 5);
                }

                app.btl_start_mov = true;
                app.gcam_angle = (float)6;
                app.gcam_angle_add = -0.01f;
                app.chr_move_flg = false;
                app.kp_ye_cam = new Vector3(0, 0, 0);
                GSYS.game_btl_flg = true;
                player_move_flg = 0;
                GSYS.btl_release_tex_flg2 = false;
                btl_chr_icade_reset(app);
                for (i = 0; i < shared_data.btl_ply_max; i++)
                {
                    // Members with any status bit in 0x3F00, or with hp below a fifth of max (for
                    // example 190 of 1000), start in animation KEY_DIR_1.
                    if (((app.btl_chr_stat[i] & 0x3F00) != 0) || (app.btl_chr_hp[i] < app.btl_chr_hp_max[i] / 5))
                    {
                        btl_animation_req(app.scr_hensu[269 + i], KEY_DIR_1, 0, 2);
                        obj_ani_end_set(app, 1, 0 + app.scr_hensu[269 + i], 0);
                    }
                }

                // On a first try, 8 particle objects named efe_tag0 to efe_tag7 are created, found
                // by name with GameObject.Find and hidden. A retry reuses them.
                if (app.btl_retry_flg == 0)
                {
                    for (i = 0; i < 8; i++)
                    {
                        sz = string.Format("efe_tag{0}", i);
                        efe_particle_set(177, 0, 0, 0, 0, 1, 1, new Vector3(0, 0, 0), new Vector3(0, 0, 0), sz);
                        app.btl_efe_obj_id_tag[i] = GameObject.Find(sz);
                        app.btl_efe_obj_id_tag[i].SetActive(false);
                    }
                }
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();

                draw_ptn_sub2(app, 98, 750, 594, 100, 100, 0, 100, 100, 0, 0, 0, 0, 0, 0);
                draw_ptn_sub2(app, 99, 712, 595, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim % 8 * KEY_DIR_SC_DN, 0);
                GSYS.res_unload_req_flg = 1;

                // bk_bgm2 keeps the music that played before battle. Groups 90 and 92 use music 3,
                // groups listed in btl_bgm_bos_tbl use music 2, and the rest use 1; keep_bgm_no
                // records the choice.
                app.bk_bgm2 = shared_data.bgm_no;
                if ((app.scr_hensu[317] == 90) || (app.scr_hensu[317] == 92))
                {
                    bgm_req(app, 3);
                    app.keep_bgm_no = 3;
                }
                else
                {
                    k = btl_bgm_bos_tbl.Length;
                    j = 0;
                    for (; j < k; j++)
                    {
                        if (btl_bgm_bos_tbl[j] == app.scr_hensu[317])
                        {
                            break;
                        }
                    }
                    if (j < k)
                    {
                        bgm_req(app, 2);
                        app.keep_bgm_no = 2;
                    }
                    else
                    {
                        bgm_req(app, 1);
                        app.keep_bgm_no = 1;
                    }
                }
                break;
            // Phase 34 is the battle frame. btl_main runs unless bit KEY_DIR_0 of btl_moji_flg is
            // set, except on a retry, and the random sequence advances one step each time it runs.
            case 34:
                snd_on_off_chk(app);
                app.cptDrw |= 2;
                if ((app.btl_moji_flg & KEY_DIR_0) == 0 || app.btl_retry_flg != 0)
                {
                    srnd(app);

                    btl_main(app);
                }
                // A game load during btl_main skips drawing for this frame.
                if (app.game_load_flg != 0)
                {
                    app.game_load_flg = 0;
                }
                else
                {
                    if (shared_data.gamPha != KEY_DIR_ASTER)
                    {
                        // A pending flash (the other_flg bit with no attack wait) fills the screen
                        // white for one frame, and -513 clears bit 512. Otherwise the 3D camera is
                        // set up and object KEY_DIR_15 is animated.
                        if (((app.other_flg & SYS_KEY_BUTTON_OFF) != 0) && (app.atk_btl_wait == 0))
                        {
                            __setColor(app, 16777215);
                            _fillRect(-screen_ofx, 0, screen_width, 640);
                            app.other_flg &= -513;
                        }
                        else
                        {
                            draw3d_start(0, 0, 958, 640);
                            draw3d_camera2(app._cam, app._rot, app._up, app.field_of_view);
                            gcam_rotate_ctrl(app);
                            app.kp_cam = draw3d_camera_pos_get();
                            app.kp_qua = draw3d_camera_rot_get();
                            app.chr_move_flg = false;
                            g3d_req(GSYS.cobj_data_obj[KEY_DIR_15]);
                            M_animate2(KEY_DIR_15);
                            cobj_ani_tim[KEY_DIR_15]++;
                        }

                        app.chr_move_flg = false;
                        btl_chr_alpha_req_chk(app);
                        btl_chr_trans_req_chk(app);
                        btl_chr_rotate_req_chk(app);
                        btl_chr_scale_req_chk(app);
                        obj_ani_end_set_chk(app);
                        btl_obj_animation_chk(app);
                        btl_char_disp(app);
                        efe_control();
                        btl_efe_status_ctrl();

                        dam_draw(app);

                        // The shown combo count catches up with the real one by at most 3 per
                        // frame; for example, 4 shown with 10 real gives 7 on the next frame.
                        if (app.skl_combo_draw_num_sub > app.skl_combo_draw_num)
                        {
                            app.skl_combo_draw_num++;
                            if (app.skl_combo_draw_num_sub > app.skl_combo_draw_num)
                            {
                                app.skl_combo_draw_num++;
                                if (app.skl_combo_draw_num_sub > app.skl_combo_draw_num)
                                {
                                    app.skl_combo_draw_num++;
                                }
                            }
                        }

                        if (app.btl_jump != 1)
                        {
                            btl_cock_draw(app);
                        }
                    }
                    // In battle phase KEY_DIR_16 the battle text is drawn before cock_disp and the
                    // frame, otherwise after them (and not on a retry), which changes what lies on
                    // top.
                    if (app.btl_pha == KEY_DIR_16)
                    {
                        btl_moji_disp(app);
                    }
                    cock_disp(app);
                    cock_waku_draw(app, 1);

                    obj_ani_end_chk(app);
                    if ((app.btl_pha != KEY_DIR_16) && (app.btl_retry_flg == 0))
                    {
                        btl_moji_disp(app);
                    }

                    if (shared_data.gamPha != KEY_DIR_ASTER)
                    {
                        rnd_mov_chk(app);
                        btl_chr_ptn_chg_chk(app);
                        chr_move_set(app);
                        snd_req_chk(app);
                        dam_sound_set(app);
                        snd_req_sound_set(app);
                        keep_act_tbl_chk(app, 1);
                    }
                    else if (shared_data.gamPha == KEY_DIR_ASTER)
                    {
                        __setColor(app, 0);
                        _fillRect(0, 0, 960, 640);
                        btl_eve_work_init(app);
                    }

                    // Ambient light fades over 10 frames. With a skill effect it follows 1 - (10 -
                    // t)*0.07, from 1.0 at t 10 to 0.3 at t 0. Without one it follows 0.3 + (10 -
                    // t)*0.07, from 0.3 at t 10 to 0.93 at t 1, then full white once t is 0.
                    if (app.skl_effect_on == true)
                    {
                        amb_on = 1f - (10 - app.ambient_light_chg_tim) * 0.07f;
                        RenderSettings.ambientLight = new Color(amb_on, amb_on, amb_on, 1);
                        if (app.ambient_light_chg_tim != 0) app.ambient_light_chg_tim--;
                    }
                    else
                    {
                        if (app.ambient_light_chg_tim != 0)
                        {
                            amb_off = 0.3f + (10 - app.ambient_light_chg_tim) * 0.07f;
                            RenderSettings.ambientLight = new Color(amb_off, amb_off, amb_off, 1);
                            app.ambient_light_chg_tim--;
                        }
                        else
                        {
                            RenderSettings.ambientLight = new Color(1, 1, 1, 1);
                        }
                    }
                    game_end_chk(app);
                    app.btl_pause_flg = 0;
                    if (app.btl_in_voi_req_flg == false)
                    {
                        voice_req((int)app.btl_in_voi_idx);
                        app.btl_in_voi_req_flg = true;
                    }
                }
                break;
            // Phase 55 starts a battle event: it resolves a pending jump label into scr_msg_idx,
            // sets scr_hensu[276] to 1 and falls into phase 56.
            case 55:
                app.sftKeyChg = 0;
                app.sftKeyChg2 = 0;
                if (app.btl_eve_jmp_label != -1)
                {
                    app.scr_msg_idx = chk_scr_msg(app, app.scr_msg_idx, app.btl_eve_jmp_label);
                    app.btl_eve_jmp_label = -1;
                }
                app.scr_hensu[276] = 1;
                app.scr_msg_disp_up_flg = 0;
                shared_data.gamPha = KEY_DIR_MAX;
                goto case 56;
            case 56:
                k = 0;
                snd_on_off_chk(app);
                scr_go(app, 0);
                btl_eve_ctrl(app);
                i3d_flush(app);
                btl_char_disp(app);
                efe_control();
                btl_efe_status_ctrl();
                btl_cock_draw(app);
                if (((app.cptDrw & 8) == 0) || (app.scr_msg_disp_up_flg != 0))
                {
                    app.cptDrw |= 2;
                }
                cock_disp(app);
                // When msg_game_ctrl returns 0 the event ends. A character marked by btl_dth_chr
                // drops to 0 hp, the event state resets and battle resumes. Soft keys go to 0 and
                // 6, unless bk_ values other than -1 were saved; those are restored and cleared.
                if (msg_game_ctrl(app) == 0)
                {
                    k = 1;
                }
                if (k != 0)
                {
                    if (app.btl_dth_chr >= 0)
                    {
                        app.btl_chr_hp[app.btl_dth_chr] = 0;
                        app.btl_chr_hp_write[app.btl_dth_chr] = 0;
                        app.btl_dth_chr = -1;
                    }
                    btl_eve_reset(app);
                    shared_data.gamPha = KEY_DIR_22;
                    app.sftKeyChg = 0;
                    app.sftKeyChg2 = 6;
                    if (app.bk_sftKeyChg != -1)
                    {
                        app.sftKeyChg = app.bk_sftKeyChg;
                        app.bk_sftKeyChg = -1;
                    }
                    if (app.bk_sftKeyChg2 != -1)
                    {
                        app.sftKeyChg2 = app.bk_sftKeyChg2;
                        app.bk_sftKeyChg2 = -1;
                    }
                }
                break;
            // Phase 13 is the map and script frame. A cloud update found by GSYS.cloud_update_chk
            // sends play back to title setup, with kakin_shop_flg 99, sys_save[KEY_DIR_5] cleared
            // and saved, and the quick-save flag set to 0.
            case 13:
                if (GSYS.cloud_update_chk() != 0)
                {
                    app.kakin_shop_flg = 99;
                    shared_data.gamPha = 5;
                    snd_stop(app, 0);
                    shared_data.sys_save[KEY_DIR_5] = 0;
                    data_idx_save(app, shared_data.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                    game_q_save_data = 0;
                    shared_data.not_flip_cnt = 3;
                }
                else
                {
                    player_move_flg = 0;
                    shared_data.sys_window_flg |= KEY_DIR_4;
                    snd_on_off_chk(app);
                    app.sync_time = KEY_DIR_ALL;

                    run_scr(app);

                    if (app.game_load_flg != 0)
                    {
                        app.game_load_flg = 0;
                    }
                    else
                    {
                        // sync_time tiers: 90 with an open menu or any cptDrw bit in 5128, 60
                        // while the script is locked or waiting on a message, otherwise
                        // KEY_DIR_ALL.
                        if ((shared_data.mnuFlg != 0) || ((app.cptDrw & 5128) != 0))
                        {
                            app.sync_time = 90;
                        }
                        else if (Scr_lock_chk(app) || (app.scr_msg_wait != 0))
                        {
                            app.sync_time = 60;
                        }
                        paint_scr(app);
                        game_end_chk(app);
                        break;
                    }
                }
                break;
            // Phase 47 clears GSYS.game_btl_flg on a black frame and moves to KEY_DIR_25.
            case 47:
                shared_data.gamPha = KEY_DIR_25;
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);

                GSYS.game_btl_flg = false;
                break;
            // Phase 37 tears down the battle and writes party results back. If scr_hensu[276] is
            // 0, map music resumes with soft keys 2 and 0 (5 when scr_flg[138] is set); otherwise
            // music stops and 276 is set to 1.
            case 37:
                app.sync_time = KEY_DIR_ALL;
                snd_stop(app, 1);
                // The map arms the encounter counters again once it runs (encounter_init).
                app.encounter_init_flg = 1;
                app.result_start_flg = false;
                app.snow_btl_map_flg = false;
                if (app.scr_hensu[276] == 0)
                {
                    app.sftKeyChg = 2;
                    app.sftKeyChg2 = 0;
                    if (app.scr_flg[138] != 0)
                    {
                        app.sftKeyChg2 = 5;
                    }
                    map_bgm_req_set(app);
                    shared_data.joy_wait = 6;
                }
                else
                {
                    app.scr_hensu[276] = 1;
                    bgm_stop(app);
                }
                // Enemy effect objects are destroyed and their slots set to null.
                for (j = (int)shared_data.btl_ply_max; j < app.btl_chr_max; j++)
                {
                    if (app.btl_efe_obj_id_emy[j - (int)shared_data.btl_ply_max] != null)
                    {
                        UnityEngine.Object.Destroy(app.btl_efe_obj_id_emy[j - (int)shared_data.btl_ply_max]);
                        app.btl_efe_obj_id_emy[j - (int)shared_data.btl_ply_max] = null;
                    }
                }
                for (j = 0; j < shared_data.btl_ply_max; j++)
                {
                    // Members with accessory 274 had their pools swapped for battle. Battle hp at
                    // or below 0 is raised to 1. The battle sp and hp go into slots 394 and 410,
                    // and each is capped by the sum of its three maximum blocks.
                    if (ace_soubi_chk(app, j, 274) != 0)
                    {
                        if (app.btl_chr_hp[j] <= 0)
                        {
                            app.btl_chr_hp[j] = 1;
                        }
                        app.scr_hensu[394 + app.scr_hensu[269 + j]] = (short)app.btl_chr_sp[j];
                        app.scr_hensu[410 + app.scr_hensu[269 + j]] = (short)app.btl_chr_hp[j];
                        if (app.scr_hensu[394 + app.scr_hensu[269 + j]] > (app.scr_hensu[402 + app.scr_hensu[269 + j]] + app.scr_hensu[546 + app.scr_hensu[269 + j]] + app.scr_hensu[722 + app.scr_hensu[269 + j]]))
                        {
                            app.scr_hensu[394 + app.scr_hensu[269 + j]] = (short)(app.scr_hensu[402 + app.scr_hensu[269 + j]] + app.scr_hensu[546 + app.scr_hensu[269 + j]] + app.scr_hensu[722 + app.scr_hensu[269 + j]]);
                        }
                        if (app.scr_hensu[410 + app.scr_hensu[269 + j]] > (app.scr_hensu[418 + app.scr_hensu[269 + j]] + app.scr_hensu[554 + app.scr_hensu[269 + j]] + app.scr_hensu[730 + app.scr_hensu[269 + j]]))
                        {
                            app.scr_hensu[410 + app.scr_hensu[269 + j]] = (short)(app.scr_hensu[418 + app.scr_hensu[269 + j]] + app.scr_hensu[554 + app.scr_hensu[269 + j]] + app.scr_hensu[730 + app.scr_hensu[269 + j]]);
                        }
                    }
                    // Every member leaves with at least 1 in slot 394, and the party order saved
                    // in keep_chr_narabi is restored.
                    if (app.scr_hensu[394 + app.scr_hensu[269 + j]] <= 0)
                    {
                        app.scr_hensu[394 + app.scr_hensu[269 + j]] = 1;
                    }

                    app.scr_hensu[269 + j] = app.keep_chr_narabi[j];
                }
                GSYS.res_unload_req_flg = 1;
                btl_chr_img_init(app);
                btl_voi_all_release();
                menu_bup_img_delete(app);
                // Phase 71 then spends genCnt 5 frames unloading unused assets before the map
                // returns.
                shared_data.gamPha = 71;
                app.genCnt = 5;
                break;
            case 71:
                if (app.genCnt > 0)
                {
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                    app.genCnt--;
                }
                else
                {
                    // Map rebuild: map graphics load for scr_hensu[299]. If the map font was
                    // dropped for battle it is reloaded (KEY_DIR_20 on map 0, otherwise
                    // USER_KEY_BUTTON_MAX). The 261 marker from phase 49 is undone, and the layer
                    // zoom saved in phase 32 is restored.
                    map_chr_img_set(app, app.scr_hensu[299]);
                    if (app.map_op_del_flg)
                    {
                        if (app.scr_hensu[299] == 0)
                        {
                            char_font_set(app, KEY_DIR_20);
                        }
                        else
                        {
                            char_font_set(app, USER_KEY_BUTTON_MAX);
                        }
                        app.map_op_del_flg = false;
                    }
                    if (app.scr_hensu[261] == 2)
                    {
                        app.scr_hensu[261] = 0;
                    }
                    shared_data.mnuFlg = 0;
                    app.selMnu = 0;
                    app.map_rewrite_flg = 1;
                    shared_data.gamPha = KEY_DIR_1;
                    app.bk_gamPha = KEY_DIR_1;
                    shared_data.sys_window_flg &= -33;
                    shared_data.key_spr_not_draw = 0;
                    __setColor(app, 0);
                    _fillRect(0, 0, 960, 640);
                    if (app.bk_layer_zoom != 0)
                    {
                        layer_zoom[1] = app.bk_layer_zoom;
                        app.bk_layer_zoom = 0;
                    }
                    key_buf_clear();

                    // AGP spent in battle is passed to sint_set for kakin_hensu slot 0,
                    // kakin_hensu is written, and the pending count is cleared.
                    if (app.btl_shouhi_agp_num != 0)
                    {
                        sint_set(app, app.kakin_hensu, 0, app.btl_shouhi_agp_num);
                        data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
                        app.btl_shouhi_agp_num = 0;
                    }
                }
                break;
            // Phases 38 and 39 show game over; the choice becomes active after 5 frames.
            case 38:
                shared_data.gamPha = KEY_DIR_27;
                app.genCnt = 0;
                app.sftKeyChg = 0;
                app.sftKeyChg2 = 0;
                app.q_active = 0;
                app.q_active2 = 0;
                goto case 39;
            case 39:
                shared_data.sys_window_flg = KEY_DIR_4;
                snd_on_off_chk(app);
                app.genCnt++;
                if ((app.q_active == 0) && (app.genCnt > 5))
                {
                    app.q_active = 1;
                    app.selAsk = 0;
                    app.q_selAsk = 1;
                }

                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                window_draw3(app, 80, 160, 800, 320, 8);
                __setColor(app, 16777215);
                setFont(0, KEY_DIR_24);
                if (app.q_active2 == 0)
                {
                    _drawStringWidthCenter("Game Over", 480, 188 + app.fonty);
                }
                if (japan)
                {
                    // The AGP shown is the stored value plus the amount still pending from this
                    // battle.
                    s_work[0] = "現在の所持AGP：" + (sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num);
                    _drawStringWidthCenter(s_work[0], 480, 428 + app.fonty);
                }
                else
                {
                    s_work[0] = "Current AGP:" + (sint_get(app, app.kakin_hensu, 0) + app.btl_shouhi_agp_num);
                    _drawStringWidthCenter(s_work[0], 480, 428 + app.fonty);
                }
                setFont(0, KEY_DIR_12);
                if (app.q_active == 1)
                {
                    if ((app.q_active2 == 0) || (app.efe_draw_flg != 0))
                    {
                        q_select(app);
                    }
                    if (app.q_active2 != 0)
                    {
                        k = 0;
                        // The scale values are based on 65536: (131070*100 + 58982)/65535 = 200
                        // and (27524*100 + 58982)/65535 = 42. Adding 58982 (about 0.9 of 65535)
                        // rounds up fractions above 0.1. The row pattern draws at 199 by 42.
                        xc = 131070;
                        yc = 27524;
                        i = (xc * 100 + 58982) / 65535;
                        j = (yc * 100 + 58982) / 65535;
                        setFont(0, KEY_DIR_18);
                        if (japan)
                        {
                            _drawStringWidthCenter("100AGPを消費し、途中から戦闘を再開します。", 480, 188 + app.fonty);
                            _drawStringWidthCenter("よろしいですか？", 480, 250 + app.fonty);
                        }
                        else
                        {
                            _drawStringWidthCenter("Using 100 AGP will resume the previous battle.", 480, 188 + app.fonty);
                            _drawStringWidthCenter("Is this okay?", 480, 250 + app.fonty);
                        }
                        // Two rows, 62 pixels apart; the selected row takes its colour from
                        // icade_col_par_get. sys_key_req_hosei_flg is 0 only while this row's
                        // pattern and touch area are registered, then set back to 1.
                        for (l = 0; l < 2; l++)
                        {
                            u = KEY_DIR_18;
                            width = 1;
                            __setColor(app, 16777215);
                            if (l == app.q_selAsk)
                            {
                                u = icade_col_par_get();
                                __setColor(app, 16776960);
                                setHutiColor(app, 0);
                                width |= 4;
                            }
                            shared_data.sys_key_req_hosei_flg = 0;
                            draw_ptn_sub2(app, 182, 82, 312 + l * 62 - 4, i - 1, j, 0, 100, u, 0, 0, 0, 0, 0, 0);
                            sys_key_req(KEY_DIR_0 + l, 80, 312 + l * 62 - 6, 800, KEY_DIR_MENU, 1, 2);
                            shared_data.sys_key_req_hosei_flg = 1;
                            if (japan)
                            {
                                drawString_sub(app, ask_str[l], 480, 312 + l * 62, width);
                            }
                            else
                            {
                                drawString_sub(app, e_ask_str[l], 480, 312 + l * 62, width);
                            }
                        }

                        setFont(0, KEY_DIR_12);
                        // A touch on the selected row confirms (k 1). A touch on the other row
                        // moves the cursor, and k 2 blocks confirming in that frame. Entry 0
                        // starts the continue effect 14; entry 1 closes the question. joyCnt bits
                        // 9 toggle the row with (x + 1) & 1.
                        if (((app.joyCnt & 1225) == 0) && ((shared_data.joyTrg & 12288) != 0))
                        {
                            l = app.q_selAsk;
                            app.q_selAsk = (sbyte)get_sc_key_idx(shared_data.joyTrg & 12288);
                            if (l == app.q_selAsk)
                            {
                                k = 1;
                            }
                            else
                            {
                                snd_req_sub(app, KEY_DIR_3, 1);
                                k = 2;
                            }
                        }
                        if (k != 2)
                        {
                            if (((shared_data.joyTrg & _KEY_DIR_SELECT) != 0) || (k != 0))
                            {
                                snd_req_sub(app, KEY_DIR_4, 1);
                                if (app.q_selAsk == 0)
                                {
                                    efe_set(app, 14, 5, 0, 0, 0);
                                }
                                else
                                {
                                    app.q_active2 = 0;
                                }
                            }
                            else if ((app.joyCnt & 9) != 0)
                            {
                                snd_req_sub(app, KEY_DIR_3, 1);
                                app.q_selAsk = (sbyte)((app.q_selAsk + 1) & 1);
                            }
                        }
                    }
                }
                cock_waku_draw(app, 1);
                // While an effect runs it is drawn, and the screen turns black once its 0x80 end
                // bit is set. Without an effect, a phase change away from KEY_DIR_27 clears the
                // screen and scr_flg[59].
                if (app.efe_draw_flg != 0)
                {
                    disp_efe_ctrl(app);
                    if ((app.efe_draw_flg & 0x80) != 0)
                    {
                        __setColor(app, 0);
                        _fillRect(0, 0, 960, 640);
                    }
                    else
                    {
                        efe_draw(app);
                    }
                }
                else if (shared_data.gamPha != KEY_DIR_27)
                {
                    __setColor(app, 0);
                    _fillRect(0, 0, 960, 640);
                    app.scr_flg[59] = 0;
                }
                break;
            // Phase 40 prepares the world map view, resets the menu cursors and moves to
            // KEY_DIR_29.
            case 40:
                shared_data.gamPha = KEY_DIR_29;
                app.sftKeyChg2 = 0;
                app.sftKeyChg = 3;
                app.map_name_pha = 0;
                if (all_warp_use_chk(app) == 0)
                {
                    app.sftKeyChg2 = 0;
                }
                app.player_max = (sbyte)player_num_get(app);
                app.selCurPos = app.show_chr = 0;
                world_map_show_init(app);
                shared_data.key_spr_not_draw = 1;
                app.selEqu = 0;
                app.genCnt = 0;
                app.selOpt = 0;
                app.selMnu = 0;
                yx_return_key = 0;
                break;
            // Phase 41: the back trigger (yx_return_key bit 2 or SOFT1) starts closing effect 14
            // with bk_gamPha as the return phase. efe_end_next_pha below 0 signals the return and
            // restores the map soft keys and menu cursors. The effect flag clears when its end bit
            // is set and its low 7 bits equal KEY_DIR_1.
            case 41:
                app.sync_time = 90;
                snd_on_off_chk(app);
                world_map_show(app);
                cock_waku_draw(app, 0);
                if (app.efe_draw_flg == 0)
                {
                    if (((yx_return_key & 2) != 0) || ((shared_data.joyTrg & _KEY_DIR_SOFT1) != 0))
                    {
                        snd_req_sub(app, KEY_DIR_3, 1);
                        efe_set(app, 14, 5, 0, 0, 0);
                        app.efe_end_next_pha = (short)app.bk_gamPha;
                        app.sync_time = KEY_DIR_ALL;
                    }
                }
                else
                {
                    disp_efe_ctrl(app);
                    if (app.efe_end_next_pha < 0)
                    {
                        image_delete(app, 1);
                        shared_data.key_spr_not_draw = 0;
                        app.sftKeyChg = 2;
                        app.sftKeyChg2 = 5;
                        app.selEqu = 0;
                        app.genCnt = 0;
                        app.selOpt = 0;
                        app.selMnu = 0;
                        app.selSys = 0;
                        app.selGrp = 0;
                    }
                    if ((app.efe_draw_flg & 0x80) != 0)
                    {
                        if ((app.efe_draw_flg & 0x7f) == KEY_DIR_1)
                        {
                            app.efe_draw_flg = 0;
                        }
                    }
                    else
                    {
                        efe_draw(app);
                    }
                }
                break;
            // Controller configuration runs with draw_pos_bai_flg zeroed, the same way as the
            // prologue.
            case 58:
                icade_config_init(app);
                shared_data.gamPha = 59;
                goto case 59;
            case 59:
                keep_bai_flg = draw_pos_bai_flg; draw_pos_bai_flg = 0;

                icade_config_ctrl(app);
                draw_pos_bai_flg = keep_bai_flg;
                break;
            // Help and options follow the load menu pattern. Options choose between the option
            // screen and the setting screen on sub_menu_flg, for both control and drawing.
            case 14:
                menu_help_init(app);
                goto case 18;
            case 18:
                draw_title(app);
                menu_help_ctrl(app);
                if (shared_data.gamPha == KEY_DIR_6)
                {
                    title_menu_back(app);
                    if ((app.menu_act_time != 0) || (app.title_menu_end_flg == 0))
                    {
                        menu_help_draw(app);
                    }
                    title_menu_back_end(app);
                    if (app.title_jump != 0)
                    {
                        cock_waku_draw(app, 0);
                    }
                }
                break;
            case 17:
                menu_option_init(app);
                goto case 19;
            case 19:
                draw_title(app);
                if (app.sub_menu_flg == 0)
                {
                    menu_option_ctrl(app);
                }
                else
                {
                    menu_setting_ctrl(app);
                }
                if (shared_data.gamPha == KEY_DIR_7)
                {
                    title_menu_back(app);
                    if ((app.menu_act_time != 0) || (app.title_menu_end_flg == 0))
                    {
                        if (app.sub_menu_flg == 0)
                        {
                            menu_option_draw(app);
                        }
                        else
                        {
                            menu_setting_draw(app);
                        }
                    }
                    title_menu_back_end(app);
                    if (app.title_jump != 0)
                    {
                        cock_waku_draw(app, 0);
                    }
                }
                break;
            // Phase 50 sets up the credits, with the timer starting at -6 and music stopped.
            case 50:
                shared_data.gamPha = KEY_DIR_SC_UP;
                app.sftKeyChg = KEY_DIR_6;
                app.sftKeyChg2 = 0;
                app.credit_timer = -6;
                app.credit_img_idx = 0;
                app.credit_img_idx2 = 0;
                app.credit_idx = 0;
                __setColor(app, 0);
                _fillRect(0, 0, 960, 640);
                bgm_stop(app);
                break;
        }

        // A back_draw_cnt set during this frame blacks out this frame as well.
        if (back_draw_cnt > 0)
        {
            __setColor(app, 0);
            _fillRect(0, 0, 960, 640);
        }
        // efe_end_next_pha -1 is a one-frame signal; it resets to 0 after the phases have seen it.
        if (app.efe_end_next_pha == -1)
        {
            app.efe_end_next_pha = 0;
        }
        // When soft_all_chg_chk reports a change, both labels reset to table entry 0.
        if (soft_all_chg_chk(app) != 0)
        {
            if (japan)
            {
                _setSoftLabel(app, 1, sftKeyTbl[0]);
                _setSoftLabel(app, 0, sftKeyTbl[0]);
            }
            else
            {
                _setSoftLabel(app, 1, e_sftKeyTbl[0]);
                _setSoftLabel(app, 0, e_sftKeyTbl[0]);
            }
        }
        // sftKeyChg and sftKeyChg2 hold a requested label number, with -1 meaning none. A label is
        // redrawn only when the request differs from sftKeyNum, and the request is consumed either
        // way.
        if (app.sftKeyChg != -1)
        {
            if (app.sftKeyNum != app.sftKeyChg)
            {
                if (japan)
                {
                    _setSoftLabel(app, 0, sftKeyTbl[app.sftKeyChg]);
                }
                else
                {
                    _setSoftLabel(app, 0, e_sftKeyTbl[app.sftKeyChg]);
                }
                app.sftKeyNum = app.sftKeyChg;
            }
            app.sftKeyChg = -1;
        }
        if (app.sftKeyChg2 != -1)
        {
            // During a tutorial (btl_tut_flg), a request for right label 6 becomes 0.
            if ((app.btl_tut_flg != 0) && ((int)app.sftKeyChg2 == 6))
            {
                app.sftKeyChg2 = 0;
            }
            if (app.sftKeyNum2 != app.sftKeyChg2)
            {
                if (japan)
                {
                    _setSoftLabel(app, 1, sftKeyTbl[app.sftKeyChg2]);
                }
                else
                {
                    _setSoftLabel(app, 1, e_sftKeyTbl[app.sftKeyChg2]);
                }
                app.sftKeyNum2 = app.sftKeyChg2;
            }
            app.sftKeyChg2 = -1;
        }
        // Paired with chr_soubi_keep at the top of the frame; both depend on keep_data_chk_start.
        if (app.keep_data_chk_start != 0)
        {
            ijyou_soubi_chk(app);
        }
    }
}
