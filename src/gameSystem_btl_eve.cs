/*
 * Drives scripted battle movement and screen placement for battle character slots. On each call,
 * btl_eve_ctrl maps every slot to a move entry through move_chr_chk and steps through that entry's
 * waypoints: it counts down waits, sends chr_move_req, applies pattern changes, and removes the
 * entry with move_chr_kill. btl_eve_reset clears the per-slot move offsets and pattern overrides
 * that btl_eve_ctrl uses. btl_chr_2d_pos_set fills the base screen coordinates that btl_eve_ctrl
 * adds those offsets to.
 */
using UnityEngine;

public partial class gameSystem
{
    /*********************************************************
    *                                                        *
    *	戦闘イベントコントロール                             *
    *	btl_eve_ctrl();                                      *
    *                                                        *
    *********************************************************/


    // data_set（）で設定した戦闘イベント全体のコントロールを行う



    void btl_eve_ctrl(GameLib app)
    {
        int bch, chr_idx;

        chr_move_set(app);
        for (bch = 0; bch < app.btl_chr_max; bch++)
        {
            if (bch < shared_data.btl_ply_max)
            {
                // Slots below btl_ply_max take their index from scr_hensu, and a negative value
                // skips the slot before the 210 offset is added.
                chr_idx = app.scr_hensu[269 + bch];
                if (chr_idx < 0)
                {
                    continue;
                }
                chr_idx += 210;
    
            }
            else
            {
                // Remaining slots are numbered from 220 by how far they sit past btl_ply_max, so
                // no script value can skip them.
                chr_idx = 220 + (bch - shared_data.btl_ply_max);
            }
            int i;
            i = move_chr_chk(app, chr_idx);
            // The slot only advances when move_chr_chk finds an entry and the slot's move request
            // mode is -1; otherwise it is retried on a later call.
            if ((i >= 0) && (app.btl_chr_move_req_mode[bch][0] == -1))
            {
                if (app.move_wait_time[i] > 0)
                {
                    app.move_wait_time[i]--;
                }
                else if (app.move_pos_idx[i] < app.move_pos_cnt[i])
                {
                    int sx, sy,chr_x,chr_y,dis,spd,mv;
 
                    // Current position is the base center plus the accumulated move offset, the
                    // same offsets btl_eve_reset zeroes.
                    chr_x = shared_data.btl_chr_cen_x[bch] +  shared_data.btl_chr_move_x[bch];
                    chr_y = shared_data.btl_chr_cen_y[bch] +  shared_data.btl_chr_move_y[bch];
                    sx = app.move_pos_x[i][app.move_pos_idx[i]];
                    sy = app.move_pos_y[i][app.move_pos_idx[i]];
                    spd = app.move_spd[i][app.move_pos_idx[i]];
                    mv=1;
                    // For non-jump waypoints mv is distance divided by speed, with both clamped to
                    // at least 1: distance 100 at speed 30 gives 3, and distance 10 gives 0, which
                    // becomes 1. Jump waypoints keep mv at 1.
                    if (app.move_jmp[i][app.move_pos_idx[i]] == 0)
                    {
                        dis = sub_dis_get_light(app, sx, sy, chr_x, chr_y);
                        if (spd <= 0)
                        {
                            spd = 1;
                        }
                        mv = dis / spd;
                        if (mv <= 0)
                        {
                            mv = 1;
                        }
                    }
                    // No request is made if the slot already stands on the waypoint.
                    if ((chr_x != sx) || (chr_y != sy))
                    {
                        chr_move_req(app, bch, sx, sy, 0, mv, 0, 0);
                    }
                    app.move_wait_time[i] = app.move_wait[i][app.move_pos_idx[i]];
                    int pc;

                    // A pattern value of -1 leaves the pattern alone, 0 resets btl_chr_ptn_chg to
                    // -1, and any other value is added to btl_chr_ptn.
                    pc = app.move_ptn_num[i][app.move_pos_idx[i]];
                    if (pc != -1)
                    {
                        if (pc == 0)
                        {
                            app.btl_chr_ptn_chg[bch] =-1;
                        }
                        else
                        {
                            app.btl_chr_ptn_chg[bch] = (short)(app.btl_chr_ptn[bch] + pc);
                        }
                    }
                    app.move_pos_idx[i]++;
                    // chr_x and chr_y hold the position from before this step's request, so this
                    // early kill only happens when the final waypoint was already reached and has
                    // no wait. Otherwise the end of the list is handled by the else branch on a
                    // later call.
                    if ((app.move_lop_flg[i] == 0) && (app.move_wait_time[i] == 0))
                    {
                        if (((app.move_pos_idx[i] >= app.move_pos_cnt[i]) && (chr_x == sx)) && (chr_y == sy))
                        {
                            move_chr_kill(app, chr_idx);
                        }
                    }
                }
                else
                {
                    // Once the list is exhausted, a looping entry restarts at waypoint 0 and a
                    // non-looping one is removed.
                    if (app.move_lop_flg[i] != 0)
                    {
                        app.move_pos_idx[i] = 0;
                    }
                    else
                    {
                        move_chr_kill(app, chr_idx);
                    }
                }
            }
        }
    }


    /*********************************************************
    *                                                        *
    *	戦闘イベントリセット                                 *
    *	btl_eve_reset();                                     *
    *                                                        *
    *********************************************************/


    // データリセット



    void btl_eve_reset(GameLib app)
    {
        int bch;

        for (bch = 0; bch < app.btl_chr_max; bch++)
        {
            {
                shared_data.btl_chr_move_x[bch] = 0;
                shared_data.btl_chr_move_y[bch] = 0;
                app.btl_chr_ptn_chg[bch] = -1;
            }
        }
    }


    /*********************************************************
    *                                                        *
    *	戦闘キャラクタ2D位置処理                             *
    *	btl_chr_2d_pos_set();                                *
    *                                                        *
    *********************************************************/


    // 2D画面上での表示位置設定



    void btl_chr_2d_pos_set(GameLib app , int idx, int obj_idx)
    {
        Vector3 worldObjectPos = new Vector3(0, 0, 0);

        if (GSYS.cobj_data_obj[obj_idx] != null)
        {
            // WorldToViewportPoint gives x and y from 0 to 1, with y growing upward.
            worldObjectPos = gcam.camera.WorldToViewportPoint(GSYS.cobj_data_obj[obj_idx].transform.position);
        }
        else
        {
            // Without a scene object, the position comes from this table of x,y pairs. Slots below
            // btl_ply_max use their own index, and other slots use the pair picked by
            // btl_chr_area.
            float[] p = {0.8f, 0.3f, 
                         0.6f, 0.3f, 
                         0.4f, 0.3f, 
                         0.2f, 0.3f, 
                         0.25f, 0.25f, 
                         0.0f, 0.0f, 
                         0.75f, 0.25f,
                         0.25f, 0.55f,
                         0.0f, 0.0f, 
                         0.75f, 0.55f};

            if (idx < shared_data.btl_ply_max)
            {
                worldObjectPos.x = p[idx*2+0];
                worldObjectPos.y = p[idx*2+1];
            }
            else
            {
                worldObjectPos.x = p[shared_data.btl_chr_area[idx]*2+0];
                worldObjectPos.y = p[shared_data.btl_chr_area[idx]*2+1];
            }
        }

        shared_data.btl_chr_down_x[idx] = (short)(worldObjectPos.x * screen_width);
        // Viewport y is flipped into screen space: x 0.8 and y 0.3 on a 1280 by 720 screen give
        // 1024 and 504.
        shared_data.btl_chr_down_y[idx] = (short)((1 - worldObjectPos.y) * screen_height);
        shared_data.btl_chr_cen_x[idx] = shared_data.btl_chr_down_x[idx];
        // The center sits half the character height above the bottom point, so a height of 100
        // moves 504 to 454.
        shared_data.btl_chr_cen_y[idx] = (short)(shared_data.btl_chr_down_y[idx] - (app.btl_chr_height[idx] >> 1));

    }
}
