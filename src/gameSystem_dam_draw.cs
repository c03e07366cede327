/*
 * Draws and applies the queued battle damage, heal and status popups, and starts a treasure
 * enemy's break sequence. dam_draw runs once per frame over req_dam_tbl. Each live slot waits out
 * its delay, then counts down while its number or sprite is drawn. On its first visible frame it
 * applies the amount to the HP or SP write values, plays hit animations and voices, and updates
 * combo counters. Finished slots are reset so they can be reused. hako_break_chk is separate: it
 * checks one enemy index and, if every condition holds, queues the animations, fade and timers
 * that open the box.
 */
using UnityEngine;

/*===========================================================================*/
// クラス名		: gameSystem
// 概要			: バトルで使用する関数の定義です
// 備考			: 既存のフレームワークに独自の拡張を行っています。
//               : 比較的処理の負荷が高くない関数を定義
/*===========================================================================*/
public partial class gameSystem
{
    //=========================================================
    // 関数名	: dam_draw
    // 概要		: ダメージを表示する関数
    // 引数		: GameLib app - GameLibクラスを参照する為に使用
    // 戻り値	: なし
    //=========================================================
	void dam_draw(GameLib app)
	{
        int i, j, n;
        int x = 0, y = 0;
        int num = 0;
        int cx, cy;
		// Vertical bounce for static damage numbers, indexed by 14 minus the countdown. For
		// example, countdown 14 reads YOFS[0]=0, countdown 10 reads YOFS[4]=30 (30 px higher), and
		// countdown 0 reads YOFS[14]=0 again.
		sbyte[] YOFS = new sbyte[15]{ 0, 10, 21, 26, 30, 24, 18, 9, 0, 5, 9, 4, 0, 2, 0 };
		// Rise for the kind 11 to 14 sprites, indexed by 10 minus the countdown. Countdown 10
		// gives -2, so the sprite sits 2 px lower; countdown 0 gives 62, so it sits 62 px higher.
		// The countdown must be within 0..10 for these kinds.
		sbyte[] KOFS = new sbyte[11] { -2, -4, 1, 6, 13, 20, 28, 36, 48, 55, 62 };

        // Pairs of x and y offsets chosen by column 5 of the slot: entry slot*2 is x and slot*2+1
        // is y. Slot 0 reads (0,0) and slot 1 reads (-40,18).
        sbyte[] XOFS = new sbyte[] {        0,
                             					 0, -40,
                             				     18,  48,
                             				    -18,  48,
                             				     24,  32,
                             				    -18, -18,
                             				    -20,  40,
                             				      8 };

		/*マジック一発当時、バーが吹き飛んだ状態で表示していたのを修正*/
		set_draw_ofs(0.0f, 0.0f);
		
		// Becomes true below if any slot is live; the cleanup after the loop depends on it.
		app.draw_dam_num_chk = false;
        for (i = 0; i < app.dam_req_idx_max; ++i)
        {
            // A slot is inactive when its target (column 0) or its countdown (column 3) is -1.
            if (app.req_dam_tbl[i][0] == -1 || app.req_dam_tbl[i][3] == -1)
                continue;

            app.draw_dam_num_chk = true;
            // If the target is already at 0 HP, the popup is dropped at once: the countdown and
            // column 6 are set to -1 and the delay to 0.
            if (app.btl_chr_hp[app.req_dam_tbl[i][0]] <= 0)
            {
                app.req_dam_tbl[i][3] = -1;
                app.req_dam_tbl[i][6] = -1;
                app.req_dam_tbl[i][4] = 0;
                continue;
            }

            // Column 4 is a delay in frames; drawing and effects start only once it reaches 0, see
            // the else branch at the end.
            if (app.req_dam_tbl[i][4] == 0)
            {
                // Kind 9 draws nothing. It sets SYS_KEY_BUTTON_OFF in other_flg and frees the slot
                // by setting the target to -1, so the next frame skips it. The HP clamp below is
                // also skipped for this kind.
                if (app.req_dam_tbl[i][2] == 9)
                {
                    app.other_flg |= SYS_KEY_BUTTON_OFF;
                    app.req_dam_tbl[i][0] = -1;
                    app.req_dam_tbl_num[i] = 0;
                    app.req_dam_tbl[i][2] = 0;
                }
                else
                {
                    // Screen x is the target's centre plus its move offset, run through pos_x_get
                    // and shifted by the battle scroll offset.
                    x = pos_x_get(app, app.req_dam_tbl[i][0], shared_data.btl_chr_cen_x[app.req_dam_tbl[i][0]] + shared_data.btl_chr_move_x[app.req_dam_tbl[i][0]]) + shared_data.btl_scr_ofs_x;
                    // Screen y is half the target's scaled height above its projected foot
                    // position. For example, height 100 at scale 1.5 gives 150 >> 1 = 75 px up.
                    y = pos_y_get(app, app.req_dam_tbl[i][0], shared_data.btl_chr_down_y[app.req_dam_tbl[i][0]] + shared_data.btl_chr_move_y[app.req_dam_tbl[i][0]]) - (((int)(app.btl_chr_height[app.req_dam_tbl[i][0]] * app.btl_chr_scale[app.req_dam_tbl[i][0],0])) >> 1);
                    // With this flag bit set, the unscaled height is used instead.
                    if ((app.btl_chr_flg2[app.req_dam_tbl[i][0]] & 0x02000000) != 0)
                        y = pos_y_get(app, app.req_dam_tbl[i][0], shared_data.btl_chr_down_y[app.req_dam_tbl[i][0]] + shared_data.btl_chr_move_y[app.req_dam_tbl[i][0]]) - (app.btl_chr_height[app.req_dam_tbl[i][0]] >> 1);

                    // num holds the absolute amount for drawing and counters; the signed value
                    // stays in req_dam_tbl_num.
                    num = app.req_dam_tbl_num[i];
                    if (num < 0)
                        num *= -1;
                    // A negative amount is damage: adding it lowers the HP or SP write value.
                    if (app.req_dam_tbl_num[i] < 0)
                    {
                        if (app.req_dam_tbl[i][2] != 22 && app.req_dam_tbl[i][0] >= shared_data.btl_ply_max)
                        {
                            // Enemy slots come after the players, so the bar flag index is the
                            // target minus btl_ply_max.
                            app.dam_bar_write_flg[app.req_dam_tbl[i][0] - shared_data.btl_ply_max] = true;
                            Update_Counter(app, 1103, num);
                        }
                        n = kazu_keta_get(app, num);
                        // Horizontal shift grows with the digit count. For slot 1 with 3 digits,
                        // (-40/4)*3 gives -30, and cy is 18.
                        cx = ((XOFS[app.req_dam_tbl[i][5] * 2] / 4) * n);
                        cy = XOFS[app.req_dam_tbl[i][5] * 2 + 1];
                        j = 0;
                        // j selects the digit style passed to both number drawers.
                        if (app.req_dam_tbl[i][2] == 6)//エクスバーン
                            j = 2;
                        if (app.req_dam_tbl[i][2] != 22)
                        {
							// Numbers of four or more digits use the animated digit drawer, except
							// in auto battle or while auto is being toggled.
							if(n >= 4 && !app.btl_auto_flg && !app.btl_auto_flg_chg_chk_flg)
							{
								btl_kazu_ani_draw(app, i, x + cx, y + 5 + cy, n, j, 0);
							}
							else
							{
								// Clamps the countdown to 14 so the YOFS index 14 - countdown
								// stays at 0 or above. Column 6 gets the clamped value too.
								if (app.req_dam_tbl[i][3] > 14)
								{
									app.req_dam_tbl[i][3] = 14;
									app.req_dam_tbl[i][6] = app.req_dam_tbl[i][3];
								}
		                        draw_btl_kazu_img(app, num, 1, x + cx, y - 30 - YOFS[14 - app.req_dam_tbl[i][3]] + cy, j);
							}
                        }
                        // In auto battle a countdown of 2 is forced to 0; the decrement below then
                        // makes it -1, so the popup ends two frames early.
                        if (app.btl_auto_flg && app.req_dam_tbl[i][3] == 2)
                            app.req_dam_tbl[i][3] = 0;

                        // Column 7 counts frames since the delay ended, so everything in this
                        // block runs only on the first visible frame.
                        if (app.req_dam_tbl[i][7] == 0)
                        {
                            if (app.req_dam_tbl[i][0] < shared_data.btl_ply_max)
                            {
                                if (app.req_dam_tbl[i][2] != 22)
                                    Update_Counter(app, 1010, num);
                                // The player's character id is read from scr_hensu[269 + index].
                                // It picks the hit animation and the voice table column.
                                if (cobj_ani_type[app.scr_hensu[269 + app.req_dam_tbl[i][0]]] == 6) //エム
                                {
                                    btl_animation_req(app.scr_hensu[269 + app.req_dam_tbl[i][0]], 7, 0.05f, 1);
                                }
                                else
                                {

                                    btl_animation_req(app.scr_hensu[269 + app.req_dam_tbl[i][0]], 4, 0.05f, 1);
                                    // Two move requests for the target: the first adds 0.2 to its
                                    // z position, the second returns it to the base z.
                                    btl_chr_trans_req_set(app, app.req_dam_tbl[i][0], new Vector3(app.btl_chr_pos_dat[app.req_dam_tbl[i][0], 0], app.btl_chr_pos_dat[app.req_dam_tbl[i][0], 1], app.btl_chr_pos_dat[app.req_dam_tbl[i][0], 2] + shared_data.btl_chr_pos[app.req_dam_tbl[i][0]] * 0.5f + 0.2f), btl_cam_dat[11, 6], 1, 0);
                                    btl_chr_trans_req_set(app, app.req_dam_tbl[i][0], new Vector3(app.btl_chr_pos_dat[app.req_dam_tbl[i][0], 0], app.btl_chr_pos_dat[app.req_dam_tbl[i][0], 1], app.btl_chr_pos_dat[app.req_dam_tbl[i][0], 2] + shared_data.btl_chr_pos[app.req_dam_tbl[i][0]] * 0.5f), btl_cam_dat[11, 6], 3, 21);
                                }

								int kh = app.scr_hensu[269 + app.req_dam_tbl[i][0]];
								if( kh == 3 && party_col_chg_chk(app,1) ) {// Hの摺替え
									kh = 6;
								}
                                // The voice index is the table start for character kh, plus
                                // btl_voi_road_idx2, plus srnd(app) % 3 to vary among neighbouring
                                // entries.
                                voice_req(btl_voi_start_tbl[5, kh * 2] + app.btl_voi_road_idx2 + (srnd(app) % 3));
                            }
                            else
                            {
                                btl_emy_animation_req(app.req_dam_tbl[i][0] - shared_data.btl_ply_max, 6, 0.05f, 1);
                                if (app.btl_voi_boss_idx != -1)
                                { //ダメ―ジ音声の予約
									// A boss damage voice plays when no specific boss number is
									// set (-1) or when this enemy's number matches it.
									if(app.btl_voi_boss_no == -1 || app.btl_emy_no[ app.req_dam_tbl[i][0] - shared_data.btl_ply_max ] == app.btl_voi_boss_no) {
	                                	voice_req(btl_boss_voi_start_tbl[2, app.btl_voi_boss_idx] + app.btl_voi_road_idx2 + (srnd(app) % 3));
									}
                                }
                            }
                            // Kinds 21, 8 and 18 do not add to the hit combo.
                            if (app.req_dam_tbl[i][2] != 21 && app.req_dam_tbl[i][2] != 8 && app.req_dam_tbl[i][2] != 18)
                            {
                                app.skl_combo_draw_num_sub++;
                                if (app.skl_combo_draw_num_sub > 999)
                                    app.skl_combo_draw_num_sub = 999;
                                // After the 999 clamp, a nonzero equipment check for the attacker
                                // in column 1 adds 3 more hits.
                                if (ace_soubi_chk_sub(app, app.req_dam_tbl[i][1], 284, 0) != 0)
                                    app.skl_combo_draw_num_sub += 3;
                                app.skl_combo_num_flg = true;
                                // The best combo is recorded only while the first queued actor is
                                // a player.
                                if (shared_data.btl_act_que_tbl[0] < shared_data.btl_ply_max && app.skl_combo_draw_num_max < app.skl_combo_draw_num_sub)
                                {
                                    app.skl_combo_draw_num_max = app.skl_combo_draw_num_sub;
                                    Update_Counter(app, 1012, app.skl_combo_draw_num_max);
                                }
                            }
                            // HP damage is applied only when the kind is not 1, 18 or 10 and the
                            // target's write HP is still above 0, so a killed target takes no
                            // further damage.
                            if (app.req_dam_tbl[i][2] != 1 && app.req_dam_tbl[i][2] != 18 && app.req_dam_tbl[i][2] != 10 && app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > 0)
                            {
                                app.btl_chr_hp_write[app.req_dam_tbl[i][0]] += app.req_dam_tbl_num[i];
                                if (app.btl_chr_hp_write[app.req_dam_tbl[i][0]] <= 0)
                                {
                                    // Kind 8, or a nonzero non_death_chk, leaves the target at 1
                                    // HP. Otherwise, if the target is the current actor,
                                    // bcombo_num_idx jumps to bcombo_num_max.
                                    if (app.req_dam_tbl[i][2] == 8 || non_death_chk(app, app.req_dam_tbl[i][0]) != 0)
                                    {
                                        app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = 1;
                                    }
                                    else if (app.req_dam_tbl[i][0] == shared_data.btl_act_que_tbl[0])
                                    {
                                        app.bcombo_num_idx = app.bcombo_num_max;
                                    }
                                }
                            }
                            else if (app.req_dam_tbl[i][2] == 1 || app.req_dam_tbl[i][2] == 18)
                            {
                                // Kinds 1 and 18 drain SP instead, clamped at 0. A negative kind
                                // 10 changes neither HP nor SP.
                                app.btl_chr_sp_write[app.req_dam_tbl[i][0]] += app.req_dam_tbl_num[i];
                                if (app.btl_chr_sp_write[app.req_dam_tbl[i][0]] < 0)
                                    app.btl_chr_sp_write[app.req_dam_tbl[i][0]] = 0;
                            }
                        }
                    }
                    else if (app.req_dam_tbl_num[i] > 0)
                    {
                        if (app.req_dam_tbl[i][2] == 1 || app.req_dam_tbl[i][2] == 10) //B-SP回復
                        {
                            // The number rises 2 px per frame: countdown 10 gives offset 0,
                            // countdown 0 gives 20 px up.
                            draw_btl_kazu_img(app, num, 1, x, y - ((10 - app.req_dam_tbl[i][3]) << 1), 3);
                            if (app.req_dam_tbl[i][7] == 0)
                            {
                                // The SP gain is applied once and capped at btl_chr_sp_max.
                                app.btl_chr_sp_write[app.req_dam_tbl[i][0]] += app.req_dam_tbl_num[i];
                                if (app.btl_chr_sp_write[app.req_dam_tbl[i][0]] > app.btl_chr_sp_max[app.req_dam_tbl[i][0]])
                                    app.btl_chr_sp_write[app.req_dam_tbl[i][0]] = app.btl_chr_sp_max[app.req_dam_tbl[i][0]];
                            }
                        }
                        else
                        {
							draw_btl_kazu_img(app, num, 1, x, y - ((10 - app.req_dam_tbl[i][3]) << 1), 1);
                            // Enemy heals raise the bar flag only while the enemy is alive.
                            if (app.req_dam_tbl[i][0] >= shared_data.btl_ply_max && app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > 0)
                                app.dam_bar_write_flg[app.req_dam_tbl[i][0] - shared_data.btl_ply_max] = true;

                            // The HP heal is applied once on the first visible frame and only to a
                            // living target; the cap is applied below.
                            if (app.req_dam_tbl[i][7] == 0 && app.req_dam_tbl[i][2] != 1 && app.req_dam_tbl[i][2] != 10 && app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > 0)
                                app.btl_chr_hp_write[app.req_dam_tbl[i][0]] += app.req_dam_tbl_num[i];
                        }
                    }
					else if (app.req_dam_tbl[i][2] == 3)
					{
						// A zero amount shows a sprite chosen by the kind instead of a number.
						draw_ptn_sub(app, 289, x - 110 + XOFS[app.req_dam_tbl[i][5] * 2], y + 8 - (10 - app.req_dam_tbl[i][3]) * 4 + XOFS[app.req_dam_tbl[i][5] * 2 + 1], 65, 65, 0);
					 }
                    else if (app.req_dam_tbl[i][2] == 11) //タマの火
                    {
                        draw_ptn_sub(app, 116, x, y - KOFS[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
                        draw_ptn_sub(app, 114, x - 28, y - KOFS[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
                    }
                    else if (app.req_dam_tbl[i][2] == 12) //カイシンの上
                    {
                        draw_ptn_sub(app, 116, x, y - KOFS[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
                        draw_ptn_sub(app, 112, x - 28, y - KOFS[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
                    }
                    else if (app.req_dam_tbl[i][2] == 13) //カイシンの右
                    {
                        draw_ptn_sub(app, 116, x, y - KOFS[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
                        draw_ptn_sub(app, 115, x - 28, y - KOFS[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
                    }
                    else if (app.req_dam_tbl[i][2] == 14) //カイシンの左
                    {
                        draw_ptn_sub(app, 116, x, y - KOFS[10 - app.req_dam_tbl[i][3]], 62, 62, 0);
                        draw_ptn_sub(app, 113, x - 28, y - KOFS[10 - app.req_dam_tbl[i][3]], 72, 72, 0);
                    }
                    else if (app.req_dam_tbl[i][2] == 15) //ヤラレタ! N
                    {
                        // These sprites fall 3 px per frame from 30 px above the anchor: countdown
                        // 10 gives -30, countdown 0 gives 0.
                        draw_ptn_sub(app, 117, x, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
                        draw_ptn_sub(app, 114, x - 28, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
                    }
                    else if (app.req_dam_tbl[i][2] == 16) //ヤラレタ! S
                    {
                        draw_ptn_sub(app, 117, x, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
                        draw_ptn_sub(app, 112, x - 28, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
                    }
                    else if (app.req_dam_tbl[i][2] == 17) //ヤラレタ! E
                    {
                        draw_ptn_sub(app, 117, x, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
                        draw_ptn_sub(app, 115, x - 28, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
                    }
                    else if (app.req_dam_tbl[i][2] == 18) //ヤラレタ! W
                    {
                        draw_ptn_sub(app, 117, x, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 62, 62, 0);
                        draw_ptn_sub(app, 113, x - 28, y - 30 + (10 - app.req_dam_tbl[i][3]) * 3, 72, 72, 0);
                    }
					else if (app.req_dam_tbl[i][2] == 19)//スキルポイント
					{
						draw_ptn_sub( app, 110, x - 85 + XOFS[app.req_dam_tbl[i][5]*2], y + 8 - ( 10 - app.req_dam_tbl[i][3] )*3 + XOFS[app.req_dam_tbl[i][5]*2+1], 55, 55, 0 );
						// At the end of the countdown, a player actor receives 1 tr_gauge_add step
						// and 1/20 of its max SP. For example, max 200 gives +10, capped at the
						// max.
						if( app.req_dam_tbl[i][3] == 0 && shared_data.btl_act_que_tbl[0] < shared_data.btl_ply_max ) {
							tr_gauge_add( app, 1 );
							app.btl_chr_sp_write[ shared_data.btl_act_que_tbl[0] ] += app.btl_chr_sp_max[shared_data.btl_act_que_tbl[0]] / 20;
							if( app.btl_chr_sp_write[ shared_data.btl_act_que_tbl[0] ] 
									> app.btl_chr_sp_max[shared_data.btl_act_que_tbl[0]] ) {
										app.btl_chr_sp_write[ shared_data.btl_act_que_tbl[0] ]
										= app.btl_chr_sp_max[shared_data.btl_act_que_tbl[0]];
							}
							// The new SP is copied into btl_chr_sp, and into scr_hensu at 410 plus
							// the actor's character id.
							app.btl_chr_sp[ shared_data.btl_act_que_tbl[0] ] = app.btl_chr_sp_write[shared_data.btl_act_que_tbl[0]];
							app.scr_hensu[ 410 + app.scr_hensu[269 + shared_data.btl_act_que_tbl[0]] ] =(short)app.btl_chr_sp[ (int)shared_data.btl_act_que_tbl[0] ];
						}
					}
                    else
                    {
                        draw_ptn_sub(app, 288, x - 90 + XOFS[app.req_dam_tbl[i][5] * 2], y - ((10 - app.req_dam_tbl[i][3]) << 1) + XOFS[app.req_dam_tbl[i][5] * 2 + 1], 60, 60, 0);
                    }

                    // Keeps write HP within 0 and the max for every drawn kind. A target protected
                    // by non_death_chk is held at 1.
                    if (app.btl_chr_hp_write[app.req_dam_tbl[i][0]] <= 0)
                    {
                        app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = 0;
                        if (non_death_chk(app, app.req_dam_tbl[i][0]) != 0)
                            app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = 1;
                    }
                    if (app.btl_chr_hp_write[app.req_dam_tbl[i][0]] > app.btl_chr_hp_max[app.req_dam_tbl[i][0]])
                        app.btl_chr_hp_write[app.req_dam_tbl[i][0]] = app.btl_chr_hp_max[app.req_dam_tbl[i][0]];
                }

                // The countdown drops and the frame counter rises each frame after the delay.
                app.req_dam_tbl[i][3]--;
                app.req_dam_tbl[i][7]++;
                if (app.req_dam_tbl[i][3] < 0)
                {
                    // When the countdown expires, the slot is marked free and its six btl_dam_moji
                    // entries are cleared.
                    app.req_dam_tbl[i][3] = -1;
                    app.req_dam_tbl[i][7] = 0;
                    app.req_dam_tbl[i][4] = 0;
                    for (j = 0; j < 6; j++)
                    {
                        app.btl_dam_moji[i][j][0] = -1;
                        app.btl_dam_moji[i][j][1] = -1;
                        app.btl_dam_moji[i][j][2] = 0;
                    }
                }
            }
            else
            {
                // Still delayed: only the delay count moves this frame.
                app.req_dam_tbl[i][4]--;
            }
        }

        // When no popup is live, the status change flag of each living character is cleared.
        if (!app.draw_dam_num_chk)
        {
            for (i = 0; i < app.btl_chr_max; ++i)
            {
                if (app.btl_chr_hp_write[i] > 0 && app.btl_chr_stat_chg_flg[i] != 0)
                {
                    app.btl_chr_stat_chg_flg[i] = 0;
                }
            }
        }
        // Puts the horizontal screen offset back for the drawing that follows.
        set_draw_ofs(screen_ofx, 0.0f);
	}

   //=========================================================
    // 関数名	: hako_break_chk
    // 概要		: 宝箱が壊れたかチェックする関数
    // 引数		: GameLib app - GameLibクラスを参照する為に使用
	//          : int idx - チェックするキャラクターのインデックス
    // 戻り値	: なし
    //=========================================================
    void hako_break_chk(GameLib app, int idx)
    {
        // Acts only on an enemy index whose monster_dat_tbl entry has the KEY_DIR_5 bit set, while
        // takara_op_end is false and the enemy number is at least 144.
        if (idx >= shared_data.btl_ply_max && (app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & SYS_KEY_BUTTON_ON) != 0
            && !app.takara_op_end && app.btl_emy_no[idx - shared_data.btl_ply_max] >= 144)
        {
            btl_emy_animation_req(5, 7, 0.0f, 0);
            // The enemy's object sits at 8 plus its enemy slot. Only the Play call is guarded
            // against null; obj_ani_end_set below runs either way.
            if (GSYS.cobj_data_obj[8 + idx - shared_data.btl_ply_max] != null)
            {
                GSYS.cobj_data_obj[8 + idx - shared_data.btl_ply_max].animation.Play("wait00");
            }
            obj_ani_end_set(app, 8 + idx - shared_data.btl_ply_max, "act01");
            btl_emy_animation_req(idx - shared_data.btl_ply_max, 7, 0.0f, 0);
            // Queues an alpha change for character btl_ply_max + 5 with the values 0, 5 and 10.
            btl_chr_alpha_req_set(app, shared_data.btl_ply_max + 5, 0, 5, 10);
            // Sets the enemy's btl_chr_agl to takara_spd, resets takara_num, and starts a 30-frame
            // takara_op_ani_wait.
            app.btl_chr_agl[idx] = app.takara_spd;
            app.takara_num = 0;
            app.takara_op_ani_wait = 30;
        }
    }
}
