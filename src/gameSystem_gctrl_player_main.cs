/*
 * Runs one frame of control for the player character whose index is read from scr_hensu[1394]'s
 * neighbour slot scr_hensu[1395]. Each call first ages per-frame counters and input latches. It
 * can return early for a running move script, for the vertical motion of air_ship_ofy, or for a
 * pending start message. When gctrl_gchr_think reports the player free and alive, it handles
 * end-of-step events, remaps buttons, and picks one input action by a fixed priority: zoom, menus,
 * pair separation, character switch, talk or act. It then turns keys or a touch destination into a
 * direction and moves through gctrl_gchr_move, handling blocked steps with a retry counter. Most
 * state lives in app, shared_data and fields of gameSystem, and is carried from frame to frame.
 */
using UnityEngine;

public partial class gameSystem
{
  /// <summary>
  /// Returns h, which is 0 on every path except a character switch through ply_main_chg, where it
  /// is 10.
  /// </summary>
  private int
  gctrl_player_main(GameLib app)
  {
      int actNum, actChr;
      bool eventGo;
      int slipped, fallAtr, h;
      // msg_wait is the constant 0, so every assignment or comparison with it below means zero.
      const int
      msg_wait = 0;
      int moveDir, moveSpd, keyBits, floorDist, ofsX, ofsY, talkIdx, faceDir, stepSpd;
      // oflg is set when a moving floor lies under the player and blocks the carry action. wflg is
      // set when a fall check finds a negative floor distance and starts action 11. Each starts at
      // 0 every frame.
      sbyte
      oflg = (sbyte)msg_wait,
      tflg = (sbyte)msg_wait,
      wflg = (sbyte)msg_wait,
      bflg = (sbyte)msg_wait;
      // -1 in talkIdx means no talk target. -2 marks that an action has already been started this
      // frame, which keeps the later talk search from running.
      talkIdx = actChr = -1;

      h = 0;
      slipped = 0;

      // Advanced on every call; the sync check further down compares it with game_synch_timer_old
      // to catch skipped frames.
      game_synch_timer++;
      app.map_top_obj_wind = 0;
      if (old_select_out_flg > 0) {
        old_select_out_flg = 0;
      }
      // A select trigger latches mag_trg_flg. On the first frame with select neither held nor
      // triggered, the latch is counted into mag_trg_cnt, which saturates at 2. Example: two
      // separate taps leave 2, and a third tap still leaves 2.
      if (((shared_data.joyTrg | shared_data.joy) & _KEY_DIR_SELECT) == 0) {
        if (mag_trg_flg != 0) {
          mag_trg_flg = 0;
          mag_trg_cnt++;
          if (mag_trg_cnt > 1) {
            mag_trg_cnt = 2;
          }
        }
      }
      else if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0) {
        mag_trg_flg = 1;
      }
      // chg_key_flgw is a countdown, set to 7 or 5 by the pair and switch branches. While positive
      // it drops by one per frame. At zero it clears chg_key_flg only once chg_not_cnt and
      // last_sepa_cnt have also reached zero. A negative value is clamped to 0 and clears the flag
      // at once.
      if (app.chg_key_flgw == msg_wait) {
        if (app.chg_not_cnt == 0 && app.last_sepa_cnt == 0) {
          app.chg_key_flg = msg_wait;
        }
      }
      else if (app.chg_key_flgw > 0) {
        app.chg_key_flgw--;
      }
      else {
        app.chg_key_flgw = 0;
        app.chg_key_flg = 0;
      }
      // now_mov_flg counts down to zero, and a negative value is clamped. While it is positive,
      // the blocked-step retry limit below drops to 1.
      if (app.now_mov_flg > 0) {
        app.now_mov_flg--;
      }
      else {
        app.now_mov_flg = 0;
      }
      if (app.first_suberi_flg > 0) {
        app.first_suberi_flg--;
      }
      // chr_ind_spd is cleared here, so the independent sub-character move at the end of the busy
      // branch runs only if a call made later in this frame sets it again.
      app.chr_ind_spd = 0;
      app.move_masu_flg = 0;
      // move_masu_flg becomes 2 only when bits 0x2 and 0x80 of scr_hensu[1394] are both set. The
      // same pair of bits later makes ply_sub_num copy the player's move.
      if ((app.scr_hensu[1394] & 2) != 0 &&
        (app.scr_hensu[1394] & 0x80) != 0)
      {
        app.move_masu_flg = 2;
      }
      // select_cnt resets whenever select is not held.
      if ((shared_data.joy & _KEY_DIR_SELECT) == 0)
      {
        app.select_cnt = 0;
      }
      // not_worp_dialog_flg steps through a short sequence. Values below 3, including negatives,
      // wipe the input and count up. At 3 the input is wiped, the value becomes 4 and a dialog is
      // shown, in Japanese or English depending on japan. At 4 or above it returns to 0. Example:
      // starting at 1, input is wiped for three frames (1→2, 2→3, 3→4 with the dialog), then 4→0.
      if (app.not_worp_dialog_flg != msg_wait) {
        if(app.not_worp_dialog_flg < 0x00000004) {
          if(app.not_worp_dialog_flg < 0x00000003) {
            shared_data.joy =  (shared_data.joyTrg =  0x00000000);
            app.not_worp_dialog_flg++;
          }
          else {
            if (app.not_worp_dialog_flg == 0x00000003) {
              shared_data.joy =  (shared_data.joyTrg =  0x00000000);
              app.not_worp_dialog_flg++;
              if (japan) {
                dialog(app,"この先は、物を持ち上げている状態では進めません！");
              }
              else {
                dialog(app,"Cannot proceed while carrying this!");
              }
            }
          }
        }
        else {
          app.not_worp_dialog_flg = 0x00000000;
        }
      }
      // Set on every frame that gets this far.
      app.map_rewrite_flg = 0x00000001;
      // last_sepa_cnt is a short lockout after separating or switching characters. The pair and
      // switch branches require it to be 0.
      if (app.last_sepa_cnt > 0) {
        app.last_sepa_cnt--;
      }
      if (app.ply_next_pos_wait > 0) {
        app.ply_next_pos_wait--;
      }
      // The controlled character is re-read every frame, so a script that changes scr_hensu[1395]
      // switches control on the next call.
      app.plyIdx = (sbyte)(app.scr_hensu[1395]);
      // stepSpd keeps KEY_DIR_3 unless the slide code replaces it with mov_srp_chk's result, and
      // it is passed to gctrl_gchr_move as the step size.
      stepSpd = KEY_DIR_3;
      // kTown is a local copy of town_in_flg. It is forced to 1 when chk_ply_spc reports mode 0 or
      // mode 4, and it is only used to gate magTrg in the busy branch.
      int kTown = app.town_in_flg;
      if (chk_ply_spc(app,app.plyIdx,0) != 0 ||
          chk_ply_spc(app,app.plyIdx,4) != 0) {
        kTown = 0x00000001;
      }
      // Both early returns give 0 and skip everything else, including the air ship motion and the
      // input handling.
      if (move_play_chk(app,app.plyIdx)) {
        return h;
      }
      if (app.move_aft_eve != -1 &&
          app.move_chr_cnt == 0x00000001 &&
          app.scr_msg_wait == 0x00000003) {
        return h;
      }

      if (app.scr_flg[59] != 0) {
        app.scr_flg[59] = 0;
      }
      // One-shot lookup of the character the player is standing on (search mode 4). If that is the
      // worp character, its worp_hit_idx is recorded and the search is repeated through the _sub
      // variant. A found index goes into now_hit_chr_num, so the end-of-step talk check will not
      // fire on it again until the player steps off.
      if(app.ply_atr_now_eve_set_flg)
      {
        int hitIdx = gctrl_chr_idx_search(app,app.plyIdx,
                                 app.gchr_x[app.plyIdx],
                                 app.gchr_y[app.plyIdx],
                                 4);
        if (hitIdx == app.worp_chr_idx)
        {
          app.now_hit_worp_idx = (short)app.worp_hit_idx;
          hitIdx = gctrl_chr_idx_search_sub(app,app.plyIdx,
                                        app.gchr_x[app.plyIdx],
                                        app.gchr_y[app.plyIdx],
                                        4,
                                        1);
        }
        if (hitIdx >= 0) {
          app.now_hit_chr_num = (short)hitIdx;
          app.makParCnt = 0;
        }
        app.ply_atr_now_eve_set_flg = false;
      }
      // Vertical air ship motion. It runs while any of air_ship_addy, air_ship_obj_x or
      // air_ship_obj_y is nonzero, adds addy to the offset, clears both soft-key modes, and always
      // returns at the end, so no other player control happens on these frames.
      if (app.air_ship_addy != 0 ||
          app.air_ship_obj_x != 0 ||
          app.air_ship_obj_y != 0)
      {
        app.air_ship_ofy += app.air_ship_addy;
        app.sftKeyChg = msg_wait;
        app.sftKeyChg2 = msg_wait;
        // At or below offset 0 the offset is clamped to 0 and the player slides toward
        // air_ship_obj_x/_y one KEY_DIR_3 step per frame. A target within one step is snapped to
        // and then cleared to 0, which also ends that axis. Example: a gap of 2.5 steps takes two
        // full steps and a half-step snap on the third frame.
        if (app.air_ship_ofy <= 0)
        {
          app.air_ship_ofy = 0;
          if (app.air_ship_obj_x != 0)
          {
            int dx = app.air_ship_obj_x - app.gchr_x[app.plyIdx];
            int absDx = dx;
            int newX;
            int stepX = KEY_DIR_3;
            if (absDx < 0)
            {
              absDx *= -1;
              stepX *= -1;
            }
            if (absDx <= KEY_DIR_3)
            {
              newX = app.air_ship_obj_x;
              app.air_ship_obj_x = 0;
            }
            else
            {
              newX = app.gchr_x[app.plyIdx] + stepX;
            }
            // gchr_x and gchr_object_x are kept equal.
            app.gchr_x[app.plyIdx] = (app.gchr_object_x[app.plyIdx] = (short)newX);
            // ply_fmov_x holds the same position scaled by 65536 (16.16 fixed point), so it is
            // rewritten with every direct position change.
            app.ply_fmov_x[app.plyIdx] = (newX * 65536);
          }
          if (app.air_ship_obj_y != 0)
          {
            int dy = app.air_ship_obj_y - app.gchr_y[app.plyIdx];
            int absDy = dy;
            int newY;
            int stepY = KEY_DIR_3;
            if (absDy < 0)
            {
              absDy *= -1;
              stepY *= -1;
            }
            if (absDy <= KEY_DIR_3)
            {
              newY = app.air_ship_obj_y;
              app.air_ship_obj_y = 0;
            }
            else
            {
              newY = app.gchr_y[app.plyIdx] + stepY;
            }
            app.gchr_y[app.plyIdx] = (app.gchr_object_y[app.plyIdx] = (short)newY);
            app.ply_fmov_y[app.plyIdx] = (newY * 65536);
          }
          // With both targets reached, airship_oriru_chk decides the next step. A result of 0
          // restarts vertical motion with KEY_DIR_0. Any other result stops it. A result of 2 also
          // queues script KEY_DIR_17, faces the player toward direction 3 and places character 2
          // at the player, copying the spot into scr_hensu[93]/[94].
          if ((app.air_ship_obj_x == 0) &&
             (app.air_ship_obj_y == 0))
          {
            int landRes = airship_oriru_chk(app,0);
            if (landRes == 0) {
              app.air_ship_addy = KEY_DIR_0;
            }
            else {
              app.air_ship_addy = msg_wait;
              if (landRes == 0x00000002)
              {
                app.gchr_muki[app.plyIdx] = 3;
                app.scr_hensu[3] = KEY_DIR_17;
                app.scr_hensu[0] = 0x00000001;
                app.scr_hensu[93] = (app.gchr_x[0x00000002] = app.gchr_x[app.plyIdx]);
                app.scr_hensu[94] = (app.gchr_y[0x00000002] = app.gchr_y[app.plyIdx]);
              }
              // scr_flg[KEY_DIR_25] state 3 advances to 4 on landing. BGM and encounters are then
              // reinitialised for the map.
              if (app.scr_flg[KEY_DIR_25] == 0x00000003)
              {
                app.scr_flg[KEY_DIR_25] = 0x00000004;
              }
              map_bgm_req_set(app);
              encounter_init(app);
            }
          }
        }
        else if (app.air_ship_ofy >= 0x00000060)
        {
          app.air_ship_ofy = 0x00000060;
          app.air_ship_addy = msg_wait;
        }
        return h;
      }
      // When flag bits 0xc00 are clear, soft-key mode 2 is shown, and sftKeyChg2 is 5 when
      // scr_flg[138] is set and 0 otherwise.
      if ((app.gchr_flg[app.plyIdx] & 0xc00) == 0)
      {
        app.sftKeyChg = 0x00000002;
        app.sftKeyChg2 = msg_wait;
        if(app.scr_flg[138]!=0) {
          app.sftKeyChg2 = 0x00000005;
        }
      }
      // Main control needs gctrl_gchr_think to return 0 for the player and hp above 0. Otherwise
      // only the short busy branch at the end runs.
      if (gctrl_gchr_think(app,app.plyIdx,1) == 0 &&
         app.gchr_hp[app.plyIdx] > 0)
      {
        // While scr_hensu[299] is 0, the player's position is mirrored into scr_hensu[251]/[252]
        // each frame.
        if (app.scr_hensu[299] == 0) {
          app.scr_hensu[251] = app.gchr_x[app.plyIdx];
          app.scr_hensu[252] = app.gchr_y[app.plyIdx];
        }
        if (app.ply_efe_cnt < 0) {
          // -0xc1 is ~0xc0, so this clears flag bits 0x40 and 0x80. The slide code sets these same
          // bits.
          app.gchr_flg[app.plyIdx] &= -0xc1;
        }
        // Stores the player index plus one.
        app.scr_flg[10] =
          (sbyte)(0x00000001 + app.plyIdx);
        // Cleared every frame. map_fal_chk and the calls after it may set it again for this frame.
        app.ply_fal_flg = msg_wait;
        // One-shot start message. Value 1 queues script 4. Any other nonzero value queues
        // KEY_DIR_10 and runs eve_msg_go_chk. scr_hensu[0] is set to 1, the flag is cleared and
        // the frame ends.
        if (app.iniMesFlg != msg_wait) {
          if (app.iniMesFlg == 1) {
            app.scr_hensu[3] = 4;
          }
          else {
            app.scr_hensu[3] = KEY_DIR_10;
            eve_msg_go_chk(app);
          }
          app.scr_hensu[0] = 1;
          app.iniMesFlg = 0;
          return h;
        }
        // A positive distance from mov_flo_dis_chk means a moving floor. That sets oflg, which
        // blocks the carry action in the switch branch, and clears sftKeyChg2.
        if (app.flo_idx_max > 0 &&
            ply_status_chk(app,2)) {
          floorDist = mov_flo_dis_chk(app,app.plyIdx,0,0);
          if (floorDist > 0) {
            oflg = 0x00000001;
            app.sftKeyChg2 = msg_wait;
          }
        }
        // Over a fall spot, a set ply_fal_flg is raised to 2, and bit SYS_KEY_BUTTON_ON is added
        // to scr_hensu[1394] when its bit 0x2 is clear. Otherwise a negative floor distance sets
        // wflg, and action 11 is started further down.
        if (map_fal_chk(app,app.plyIdx) != 0) {
          if (app.ply_fal_flg != msg_wait) {
            app.ply_fal_flg = 2;
            if ((app.scr_hensu[1394] & 0x00000002) == 0) {
              app.scr_hensu[1394] |= SYS_KEY_BUTTON_ON;
            }
          }
          else if (mov_flo_dis_chk(app,app.plyIdx,0,0) < 0) {
            wflg = 0x00000001;
          }
        }
        else if (app.ply_fal_flg != msg_wait ||
                 (app.ply_slw_cnt[app.plyIdx] <= 0 &&
                  app.scr_flg[KEY_DIR_5] != 0)) {
          ofsX = app.gchr_x[app.plyIdx] % KEY_DIR_3;
          ofsY = app.gchr_y[app.plyIdx] % KEY_DIR_3;
          if (ofsX != 0) {
            app.gchr_x[app.plyIdx] =
              (app.gchr_object_x[app.plyIdx] -= (short)ofsX);
          }
          if (ofsY != 0) {
            app.gchr_y[app.plyIdx] =
              (app.gchr_object_y[app.plyIdx] -= (short)ofsY);
          }
        }
        if (app.ply_slw_cnt[app.plyIdx] <= 0 &&
            app.scr_flg[KEY_DIR_5] != 0) {
          app.scr_flg[2] = 0;
        }
        // Saves the value before the end-of-step code may decrement it.
        app.worpWalkOld = app.worpWalk;

        // End-of-step work runs once per finished step: it needs no pushed character and bit 0x4
        // in player_walk_end_flg, and that flag is cleared at once. A dead player ends the frame
        // here.
        if (app.pshChr == -1 &&
          (app.player_walk_end_flg & 0x00000004) != 0)
        {
          if (app.worpWalk != 0) {
            app.worpWalk--;
          }
          app.player_walk_end_flg = 0;
          if (app.gchr_hp[app.plyIdx] <= 0) {
            return h;
          }
          app.worp_on_flg = 0;
          // While ms_lock_cnt is positive, no talk target is looked up at the step end.
          if (app.ms_lock_cnt > 0) {
            talkIdx = -1;
          }
          else {
            // Mode 0 looks along the move direction. Index 0 is never accepted, since only results
            // above 0 are filtered and kept. Character type 11 is accepted only in
            // scr_flg[KEY_DIR_25] states 2 or 3, other types only outside those states, and move
            // type KEY_DIR_5 is always rejected.
            talkIdx =
              talk_chk(app,app.plyIdx,
                       app.gchr_x[app.plyIdx],
                       app.gchr_y[app.plyIdx],
                       app.gchr_move_muki[app.plyIdx],
                       0);
            if (talkIdx > 0) {
              if (app.scr_flg[KEY_DIR_25] != 2 &&
                  app.scr_flg[KEY_DIR_25] != 3 &&
                  app.gchr_char_type[talkIdx] == 11) {
                talkIdx = -1;
              }
              else if ((app.scr_flg[KEY_DIR_25] == 2 ||
                        app.scr_flg[KEY_DIR_25] == 3) &&
                       app.gchr_char_type[talkIdx] != 11) {
                talkIdx = -1;
              }
              else if (app.gchr_move_type[talkIdx] == KEY_DIR_5) {
                talkIdx = -1;
              }
            }
          }
          // hitChr keeps the raw hit. The next two tests suppress a target the player is still
          // standing on. The worp character is ignored while now_hit_worp_idx still equals
          // worp_hit_idx, and now_hit_chr_num is ignored outright. Each latch is forgotten only
          // when the raw hit no longer matches it, which means the player has stepped off.
          int hitChr = talkIdx;
          if (talkIdx == app.worp_chr_idx) {
            if (app.now_hit_worp_idx == app.worp_hit_idx) {
              talkIdx = -1;
            }
          }
          else if (hitChr < 0 ||
                   hitChr != app.now_hit_chr_num) {
            app.now_hit_worp_idx = -1;
          }
          if (talkIdx == app.now_hit_chr_num) {
            talkIdx = -1;
          }
          else if (hitChr < 0 ||
                   hitChr != app.worp_chr_idx ||
                   app.now_hit_worp_idx != app.worp_hit_idx) {
            app.now_hit_chr_num = -1;
          }
          // bk_talk_id also stops the same target from firing twice in a row. It resets to -1 when
          // nothing is hit. A hit sets scr_move_flg to 4 and is dropped if it equals bk_talk_id or
          // if swt_on_off_chr_chk pairs it with that id.
          if (talkIdx < 0) {
            app.bk_talk_id = talkIdx;
            app.makParCnt = 0;
          }
          else {
            app.scr_move_flg = 0x00000004;
            if (talkIdx == app.bk_talk_id ||
                swt_on_off_chr_chk(app,talkIdx,app.bk_talk_id) != 0) {
              talkIdx = -1;
            }
          }
          // A new target is remembered in bk_talk_id and then sorted. Move type 5 with image other
          // than 8 never fires, and only sets flo_ply_sub_flg to 2 if it is moving. A floor check
          // in mode 2 cancels it. Move type KEY_DIR_4 queues script 58 with the target in
          // scr_hensu[10]. Any other target fires only if Scr_event_go_chk accepts it.
          if (talkIdx != -1 &&
              talkIdx != app.bk_talk_id) {
            app.bk_talk_id = talkIdx;
            if (app.gchr_move_type[talkIdx] == 0x00000005 &&
               app.gchr_image_num[talkIdx] != 8) {
              if (app.gchr_spd[talkIdx] > 0) {
                app.flo_ply_sub_flg = 2;
              }
              talkIdx = (app.bk_talk_id = -1);
            }
            else if (map_floor_chk(app,app.plyIdx,
                                   app.gchr_x[app.plyIdx],
                                   app.gchr_y[app.plyIdx],
                                   app.gchr_muki[app.plyIdx],
                                   2) != 0) {
              talkIdx = (app.bk_talk_id = -1);
            }
            else {
              app.scr_hensu[11] = (short)app.plyIdx;
              if (app.gchr_move_type[talkIdx] == KEY_DIR_4) {
                app.scr_hensu[10] = (short)talkIdx;
                app.scr_hensu[3] = 58;
                app.scr_hensu[0] = 1;
              }
              else if (Scr_event_go_chk(app,(short)talkIdx)) {
                app.msg_next_lock = 0x00000001;
                app.ply_plt_cnt = 0;
                app.map_name_pha = 0;
                // The worp character is not pulled in by scr_eve_move_suikomi_req.
                if (talkIdx != app.worp_chr_idx) {
                  scr_eve_move_suikomi_req(app,talkIdx,app.plyIdx);
                }
              }
              else {
                talkIdx = (app.bk_talk_id = -1);
              }
            }
          }
          else if (app.ply_fal_flg == 0x00000002) {
            if ((app.scr_hensu[1394] & 0x00000005) == 4 ||
                (app.scr_hensu[1394] & 0x00000008) != 0) {
              ply_act_init(app,app.plyIdx,9);
              talkIdx = -2;
            }
          }
          else {
            // Mode 3 returns a map attribute ahead in the facing direction, and flag bit 0x8000 is
            // cleared (-0x8001 is ~0x8000). Attributes up to atrWlk[3] are tested first: while
            // ply_fal_flg is 1 they start action 9 under the same bit test as above, otherwise
            // action 11. Only then does the atrWlk[5] range start a slip unless spike_chk is true.
            // Each range counts only when its bound is positive.
            fallAtr = talk_chk(app,app.plyIdx,
                               app.gchr_x[app.plyIdx],
                               app.gchr_y[app.plyIdx],
                               app.gchr_muki[app.plyIdx],
                               3);
            app.gchr_flg[app.plyIdx] &= -0x8001;

            if (fallAtr >= 0) {
              if (app.atrWlk[3] > 0 && fallAtr <= app.atrWlk[3]) {
                if (app.ply_fal_flg == 1) {
                  if ((app.scr_hensu[1394] & 0x00000005) == 4 ||
                      (app.scr_hensu[1394] & 0x00000008) != 0) {
                    ply_act_init(app,app.plyIdx,9);
                    talkIdx = -2;
                  }
                }
                else {
                  ply_act_init(app,app.plyIdx,11);
                  talkIdx = -2;
                }
              }
              else if (app.atrWlk[5] > 0 && fallAtr <= app.atrWlk[5] &&
                       !spike_chk(app)) {
                srip_spc_key_set(app);
              }
            }
            // Random encounters are checked only when no action was started at this step end.
            if (app.ply_act_flg == -1) {
              encounter_chk(app);
            }
          }
          // Counts step ends from 1 to 5, calling spc_key_set mode 2 and returning to 0 on the
          // fifth. Example: 1, 2, 3, 4, then 5 > 4 fires and resets.
          app.not_srip_cnt++;
          if (app.not_srip_cnt > 0x00000004) {
            app.not_srip_cnt = 0;
            spc_key_set(app,0L,0,2);
          }

          // Cobwebs are tested at the centre of the player's hit box: position plus half its size.
          int centerX = app.gchr_x[app.plyIdx] + app.gchr_atr_size_x[app.plyIdx]/2;
          int centerY = app.gchr_y[app.plyIdx] + app.gchr_atr_size_y[app.plyIdx]/2;
          cobweb_timer_chk(app,centerX,centerY);
          boots_ctrl(app);
        }
        // Only one of these three paths runs. Bit KEY_DIR_SHARP or a sub jump runs ply_trace,
        // unless bit KEY_DIR_20 is set. Otherwise wflg starts action 11 at the current spot.
        // Otherwise normal control runs, but only if talkIdx is still -1 (no event or action from
        // the step end) and no map effect is active.
        if ((app.scr_hensu[1394] & KEY_DIR_SHARP) != 0 ||
            app.ply_sub_jmp_flg != 0) {
          if ((app.scr_hensu[1394] & KEY_DIR_20) == 0) {
            ply_trace(app);
            app.ply_buf_chk = 0;
          }
        }
        else if (wflg != 0) {
          app.chr_eve_pos_x = app.gchr_x[app.plyIdx];
          app.chr_eve_pos_y = app.gchr_y[app.plyIdx];
          ply_act_init(app,app.plyIdx,11);
        }
        else if (talkIdx == -1 && app.map_effect_mode == 0) {
          // Releases the previous talk partner's talk flag before searching again.
          if (app.gchr_talk_id != -1) {
            app.gchr_talk_flg[app.gchr_talk_id] = -1;
            app.gchr_talk_id = -1;
          }
          // Mode 1 searches along the move direction. When ply_srp_cnt is 0 and that finds
          // nothing, it searches again along the facing direction.
          talkIdx = talk_chk(app,app.plyIdx,
                             app.gchr_x[app.plyIdx],
                             app.gchr_y[app.plyIdx],
                             app.gchr_move_muki[app.plyIdx],
                             1);
          if (app.ply_srp_cnt == 0 &&
              talkIdx == -1) {
            talkIdx = talk_chk(app,app.plyIdx,
                               app.gchr_x[app.plyIdx],
                               app.gchr_y[app.plyIdx],
                               app.gchr_muki[app.plyIdx],
                               1);
          }
          ship_btn_ctrl(app,talkIdx);
          // Input is read only while the player's think count is 0, or while tnk_act_chk allows it
          // and nothing is being pushed. Otherwise the busy-think branch below only allows
          // movement and quick saves.
          if (app.gchr_think_cnt[app.plyIdx] == 0 ||
              (tnk_act_chk(app,app.plyIdx) &&
              app.pshChr == -1)) {
            // During a looping move with scr_msg_wait 3, pressing select on the looping character
            // ends its loop. genFlg stays 0, so no movement follows this frame.
            if (app.move_lop_chr >= 0 &&
                app.scr_msg_wait == 0x00000003 &&
                (shared_data.joyTrg & _KEY_DIR_SELECT) != 0) {
              talkIdx = chr_touch_chk(app,app.plyIdx,
                                      app.gchr_x[app.plyIdx],
                                      app.gchr_y[app.plyIdx]);
              if (talkIdx == app.move_lop_chr) {
                move_lop_end_set(app,app.move_lop_chr);
              }
              app.genFlg = 0;
            }
            else if (app.scr_msg_wait == 0 &&
                     app.play_lock_cnt == 0 &&
                     bflg == 0 &&
                     app.ply_efe_cnt < 0 &&
                     tflg == 0) {
              // Zoom changes only while none of the 0x4c9 buttons are held.
              if ((shared_data.joy & 0x4c9) == 0) {
                // The zoom-out floor is 0.5 at limit 10 and 1 - 0.05 × limit otherwise. Example:
                // limit 4 gives 0.8, and limit 0 gives 1.0, so no zoom-out at all.
                int zoomLimit = map_zoom_limit_chk(app);
                float zoomMin;
                if (zoomLimit == 10)
                {
                  zoomMin = 0.5f;
                }
                else
                {
                  zoomMin = 1.0f - (zoomLimit*0.05f);
                }
                // With sys_save[KEY_DIR_18] at 0, pinch gestures drive zoom (pinch_flg 3 in, 2
                // out). Otherwise the _KEY_DIR_0 and _KEY_DIR_1 bits of joyCnt do.
                if (shared_data.sys_save[KEY_DIR_18] == 0) {
                  // Each frame's step is 0.1 at or above 1.0 and 0.05 below, capped at 2.0. Any
                  // result between 0.99 and 1.05 is snapped to exactly 1.0, because the many exact
                  // 1.0f tests below would otherwise miss float drift. Example: 0.95 + 0.05 is
                  // snapped to 1.0 and zoom_normal_flg is set.
                  if (pinch_flg == 3) {
                    if (layer_zoom[1] >= 1.0f) {
                      layer_zoom[1] += 0.1f; }
                    else {
                      layer_zoom[1] += 0.05f; }
                    if (layer_zoom[1] > 2.0f) {
                      layer_zoom[1] = 2.0f; }
                    if (layer_zoom[1] > 0.99f &&
                      layer_zoom[1] < 1.05f) {
                      layer_zoom[1] = 1.0f;
                      zoom_normal_flg = 1;
                    }
                  }
                  else if (pinch_flg == 2)
                  {
                    // Zooming out uses 0.1 only above 1.0, so from 1.0 the first step is 0.05, and
                    // the result is held at zoomMin. Example: 1.1 - 0.1 is close to 1.0 and snaps
                    // to it.
                    if (layer_zoom[1] > 1.0f)
                      {layer_zoom[1] -= 0.1f;}
                    else
                      {layer_zoom[1] -= 0.05f;}
                    if (layer_zoom[1] < zoomMin)
                      {layer_zoom[1] = zoomMin;}
                    if (layer_zoom[1] > 0.99f &&
                        layer_zoom[1] < 1.05f) {
                      layer_zoom[1] = 1.0f;
                      zoom_normal_flg = 1;
                    }
                  }
                  // Any pinch cancels a pending touch destination.
                  if (pinch_flg != 0) {
                    if (app.ply_next_pos_x != -1 ||
                        app.ply_next_pos_y != -1) {
                      ply_next_pos_init(app);
                    }
                  }
                }
                else if ((app.joyCnt & _KEY_DIR_0) != 0) {
                  if (layer_zoom[1] >= 1.0f) {
                    layer_zoom[1] += 0.1f; }
                  else {
                    layer_zoom[1] += 0.05f; }
                  if (layer_zoom[1] > 2.0f) {
                    layer_zoom[1] = 2.0f; }
                  if (layer_zoom[1] > 0.99f &&
                    layer_zoom[1] < 1.05f) {
                    layer_zoom[1] = 1.0f;
                    zoom_normal_flg = 1;
                  }
                }
                else if ((app.joyCnt & _KEY_DIR_1) != 0) {
                  if (layer_zoom[1] > 1.0f)
                    {layer_zoom[1] -= 0.1f;}
                  else
                    {layer_zoom[1] -= 0.05f;}
                  if (layer_zoom[1] < zoomMin)
                    {layer_zoom[1] = zoomMin;}
                  if (layer_zoom[1] > 0.99f &&
                      layer_zoom[1] < 1.05f) {
                    layer_zoom[1] = 1.0f;
                    zoom_normal_flg = 1;
                  }
                }
              }
              shared_data.sys_window_flg |= KEY_DIR_4;
              // If the timer has advanced by more than 1 since the previous pass here, it gets one
              // extra tick before old is re-synced. Example: old 10 and timer 12 give a difference
              // of 2, so the timer becomes 13 and old 13.
              int synchDiff = (int)(game_synch_timer - game_synch_timer_old);
              if (synchDiff > 0x00000001) {
                game_synch_timer++;
              }
              game_synch_timer_old = game_synch_timer;
              app.genFlg = 0;
              // For player 1, a 0x03000000 trigger without move_add_lock clears the skill-button
              // count and adds a _KEY_DIR_17 trigger.
              if (app.plyIdx == 0x00000001 &&
                 (shared_data.joyTrg & 0x03000000) != 0 &&
                 app.move_add_lock == 0) {
                app.ply_nor_skill_button = 0;
                shared_data.joyTrg |= _KEY_DIR_17;
              }
              // When this setting is 0, a held 0x01000000 is swallowed from all four input words
              // and counted. On reaching KEY_DIR_8 frames, with scr_flg[KEY_DIR_25] at 0,
              // 0x00400000 is injected as a long press. If the button is released earlier, or
              // aboard a vessel where no long press fires, player 0 gets 0x01000000 back on
              // release as a short press. The count is not reset when the long press fires, so it
              // fires only once per hold.
              if (shared_data.sys_save[KEY_DIR_1] == 0) {
                if ((shared_data.joy & 0x01000000) != 0 ||
                    (shared_data.joyTrg & 0x01000000) != 0 ||
                    (shared_data.joyAddTrg & 0x01000000) != 0 ||
                    (shared_data.joyAdd & 0x01000000) != 0) {
                  shared_data.joy &= -0x03000001;
                  shared_data.joyTrg &= -0x03000001;
                  shared_data.joyAddTrg &= -0x03000001;
                  shared_data.joyAdd &= -0x03000001;
                  if (app.ply_up_cnt < KEY_DIR_8) {
                    app.ply_up_cnt += 1;
                    if (app.ply_up_cnt == KEY_DIR_8 &&
                        app.scr_flg[KEY_DIR_25] == 0) {
                      shared_data.joy |= 0x00400000;
                      shared_data.joyTrg |= 0x00400000;
                      shared_data.joyAddTrg |= 0x00400000;
                      shared_data.joyAdd |= 0x00400000;
                    }
                  }
                }
                else if (app.ply_up_cnt > 0) {
                  if (app.plyIdx == 0 && (app.ply_up_cnt < KEY_DIR_8 || app.scr_flg[KEY_DIR_25] != 0)) {
                    shared_data.joyTrg |= 0x01000000;
                    shared_data.joy |= 0x01000000;
                  }
                  app.ply_up_cnt = 0;
                }
              }
              else {
                // With the setting on, 0x01000000 is removed from all four input words. A
                // 0x02000000 trigger is then re-sent as 0x01000000 in all four, or else a
                // _KEY_DIR_14 trigger is re-sent as the 0x00400000 long press.
                shared_data.joy &= -0x01000001;
                shared_data.joyTrg &= -0x01000001;
                shared_data.joyAddTrg &= -0x01000001;
                shared_data.joyAdd &= -0x01000001;
                if ((shared_data.joyTrg & 0x02000000) != 0) {
                  shared_data.joy |= 0x01000000;
                  shared_data.joyTrg |= 0x01000000;
                  shared_data.joyAddTrg |= 0x01000000;
                  shared_data.joyAdd |= 0x01000000;
                }
                else if ((shared_data.joyTrg & _KEY_DIR_14) != 0) {
                  shared_data.joy |= 0x00400000;
                  shared_data.joyTrg |= 0x00400000;
                  shared_data.joyAddTrg |= 0x00400000;
                  shared_data.joyAdd |= 0x00400000;
                }
              }
              // For player 0 with bit KEY_DIR_0 of scr_hensu[1394] set, a select trigger clears
              // trigger bit 0x400 and adds a 0x01000000 trigger instead.
              if (app.plyIdx == 0 &&
                 (shared_data.joyTrg & _KEY_DIR_SELECT) != 0 &&
                 (app.scr_hensu[1394] & KEY_DIR_0) != 0) {
                shared_data.joyTrg &= -0x401;
                shared_data.joyTrg |= 0x01000000;
              }
              // -0x8700001 is ~0x8700000, which removes the switch bits that the switch branch
              // tests. Any blocking condition refills chg_not_cnt to 5, and the bits stay removed
              // while the count is positive. Example: once the condition ends, four more frames
              // are blocked (4, 3, 2, 1). A nonzero count also keeps chg_key_flg from being
              // cleared at the top.
              if ((app.scr_hensu[1394] & 0x0000004c) != 0 ||
                  app.ply_act_flg == 0x00000003 ||
                  app.ply_act_flg == 0x00000002 ||
                  app.scr_flg[1211] != 0) {
                shared_data.joyTrg &= -0x8700001;
                shared_data.joyAddTrg &= -0x8700001;
                shared_data.joyAdd &= -0x8700001;
                app.chg_not_cnt = 5;
              }
              if (app.chg_not_cnt > 0) {
                shared_data.joyTrg &= -0x8700001;
                shared_data.joyAddTrg &= -0x8700001;
                shared_data.joyAdd &= -0x8700001;
              }
              if (app.chg_not_cnt > 0) {
                app.chg_not_cnt--;
              }
              // menuKeyChk becomes _KEY_DIR_SOFT1 only while standing still with no movement keys
              // held.
              if (app.movKey == 0 &&
                  app.worpWalk == 0 &&
                  (shared_data.joy & DEF_KEY_MOVE) == 0) {
                shared_data.menuKeyChk = _KEY_DIR_SOFT1;
              }
              // flickRes stays -1 unless flick detection is enabled by sys_save[KEY_DIR_17] being
              // 0. A result of 1 opens the first menu below just like the soft key.
              int flickRes = -1;
              if (shared_data.sys_save[KEY_DIR_17] == 0) {
                flickRes = flick_chk(KEY_DIR_ANA_ALL,
                                     -screen_ofx,490,
                                     screen_width,150,
                                     -screen_ofx,590,
                                     screen_width,70);
              }
              // While zoomed, a flick or a 0x4300 trigger only resets zoom. Both are consumed
              // (-0x4301 is ~0x4300), so the same press cannot also open a menu.
              if (layer_zoom[1] != 1.0f) {
                if (flickRes == 1 ||
                   (shared_data.joyTrg & 0x4300) != 0) {
                  efe_set(app,KEY_DIR_9,3,100,0,0);
                  pinch_flg = 0;
                  flickRes = -1;
                  shared_data.joyTrg &= -0x4301;
                }
              }
              // The branches from here are exclusive and checked in priority order, so one frame
              // performs at most one of: menu, second menu, pair separation, magic select, effect,
              // switch, action or talk, plain move. Both menus store position and facing in
              // scr_hensu[294], [295] and [1110] and clear any touch destination.
              if ((app.movKey == 0 &&
                   (shared_data.joyTrg & _KEY_DIR_SOFT1) != 0) ||
                  flickRes == 1)
              {
                snd_req_sub(app,KEY_DIR_4,0x00000001);
                shared_data.mnuFlg = KEY_DIR_20;
                app.sftKeyChg2 = msg_wait;
                app.sftKeyChg = msg_wait;
                app.scr_hensu[7] = 0x00000001;
                app.selMnu = msg_wait;
                sel_ctrl_sub_init(app,2,app.selMnu,
                                  10,5,1);
                app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
                app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
                app.scr_hensu[1110] = app.gchr_muki[app.plyIdx];
                app.cur_col = msg_wait;
                app.show_stat_sel = msg_wait;
                app.show_chr = msg_wait;
                app.show_skill_flg = msg_wait;
                app.show_chr_sel = msg_wait;
                app.sub_menu_flg = msg_wait;
                app.item_chg_flg = msg_wait;
                app.player_max = (sbyte)player_num_get(app);
                app.map_name_pha = msg_wait;
                app.show_item_sel = msg_wait;
                app.show_quest_sel = msg_wait;
                app.menu_act_time = -5;
                app.sub_cock_draw_cancel_flg = msg_wait;
                app.menu_title = "MENU";
                shared_data.key_spr_not_draw = 0x00000001;
                cock_half_wait_init(app);
                ply_next_pos_init(app);
                sp_chr_save(app,
                            app.scr_hensu[299],
                            app.scr_hensu[300]);
              }
              else if (app.movKey == 0 &&
                       (shared_data.joyTrg & _KEY_DIR_2) != 0) {
                // This menu opens only when scr_flg[KEY_DIR_3], scr_hensu[261] and btl_jump are
                // all 0, so the key can be swallowed with nothing happening.
                if (app.scr_flg[KEY_DIR_3] == 0 &&
                    app.scr_hensu[261] == 0 &&
                    app.btl_jump == 0) {
                  //メニュー開く
                  snd_req_sub(app,KEY_DIR_4,0x00000001);
                  shared_data.mnuFlg = KEY_DIR_SHARP;
                  app.sftKeyChg2 = msg_wait;
                  app.scr_hensu[7] = 0x00000001;
                  app.scr_hensu[294] =
                    app.gchr_object_x[app.plyIdx];
                  app.scr_hensu[295] =
                    app.gchr_object_y[app.plyIdx];
                  app.scr_hensu[1110] =
                    app.gchr_muki[app.plyIdx];
                  app.selMnu = 9;
                  app.selSys = 0;
                  app.player_max =
                    (sbyte)(player_num_get(app));
                  app.map_name_pha = 0;
                  app.itemIdxSta = 0;
                  app.itemIdx = 0;
                  app.show_stat_sel = 0;
                  app.show_chr = 0;
                  app.selGrp = 0;
                  app.selCurPos = -1;
                  app.selCurSubPos = -1;
                  app.item_use_mode = 0;
                  app.use_item_num = -1;
                  app.use_item_chr = -1;
                  app.selEqu = 0;
                  app.selUse = 0;
                  app.selSubMnu = 0;
                  app.menu_act_time = -5;
                  app.sub_cock_draw_cancel_flg = 0;
                  app.scut_save_flg = 1;
                  shared_data.key_spr_not_draw = 1;
                  cock_half_wait_init(app);
                  ply_next_pos_init(app);
                  menu_save_init(app);
                  app.sftKeyChg = 0;
                }
              }
              else if (app.movKey == 0 &&
                       (app.scr_hensu[1394] & 1) == 0 &&
                       app.scr_hensu[269] >= 0 && app.scr_hensu[269] < 2 &&
                       app.scr_hensu[270] >= 0 && app.scr_hensu[270] < 2 &&
                       app.ply_fal_flg != 2 &&
                       app.last_sepa_cnt == 0 &&
                       ((shared_data.joyAddTrg | shared_data.joyAdd) & 0x400000)
                         == 0x400000)
              {
                if ((app.scr_hensu[1394] & 2) != 0 &&
                    chr_dis_get(app,app.plyIdx,
                                app.ply_sub_num,0) < 60) {
                  app.scr_hensu[1394] &= -0x00000003;
                  app.ply_sub_mov_flg = 0;
                  ply_buf_chg(app,app.gchr_object_x[app.plyIdx],
                              app.gchr_object_y[app.plyIdx],
                              0);
                  app.last_sepa_cnt = 0x00000007;
                  snd_req_sub(app,KEY_DIR_4,0x00000001);
                }
                else if ((app.scr_hensu[1394] & 0x00000002) == 0) {
                  ply_act_init(app,app.plyIdx,8);
                  app.gchr_muki[app.ply_sub_num] = 3;
                  app.last_sepa_cnt = 0x00000007;
                  snd_req_sub(app,KEY_DIR_4,0x00000001);
                }
                app.chg_key_flg = 0;
                app.chg_key_flgw = 7;
              }
              else if (app.movKey == 0 &&
                       (shared_data.joyTrg & _KEY_DIR_MENU) != 0) {
                snd_req_sub(app,KEY_DIR_3,0x00000001);
                app.magSelFlg = 0x00000001;
                ply_efe_draw_clr(app);
                app.map_name_pha = msg_wait;
                app.sftKeyChg = 0x00000003;
                app.sftKeyChg2 = msg_wait;
                shared_data._selNum = -1;
                shared_data.syswindow_key_on_wait =
                  0x00000001;
                shared_data.sys_window_flg &= -0x11;
              }
              else if (app.movKey == 0 &&
                       (shared_data.joyTrg & 0x00000200) != 0)
              {
                snd_req_sub(app,KEY_DIR_4,0x00000001);
                efe_set(app,14,5,0,0,0);
                app.efe_end_next_pha = KEY_DIR_28;
                app.bk_gamPha = shared_data.gamPha;
              }
              else if (app.movKey == 0 &&
                       app.worpWalk == 0 &&
                       app.last_sepa_cnt == 0 &&
                       ((shared_data.joyAddTrg & 0x8700000) == _KEY_DIR_8 ||
                        (shared_data.joyAddTrg & 0x8700000) == _KEY_DIR_9 ||
                        (shared_data.joyAddTrg & 0x8700000) == _KEY_DIR_15))
              {
                app.chg_key_flg = 0;
                app.chg_key_flgw = 5;
                if ((app.scr_hensu[1394] & USER_KEY_BUTTON_MAX) == 0 &&
                    app.scr_hensu[269] >= 0 &&
                    app.scr_hensu[269] < 2 &&
                    app.scr_hensu[270] >= 0 &&
                    app.scr_hensu[270] < 2 &&
                    app.scr_flg[1211] == 0)
                {
                  // A long press while carrying (the same bit 0x4 / bit 0x8 test as falling)
                  // starts action 9 unless a moving floor set oflg, and then wipes all four input
                  // words.
                  if ((shared_data.joyTrg & 0x00400000) != 0 &&
                      ((app.scr_hensu[1394] & 5) == 4 ||
                       (app.scr_hensu[1394] & 0x00000008) != 0)) {
                    if (oflg == 0) {
                      app.last_sepa_cnt = 0x00000006;
                      ply_act_init(app,app.plyIdx,9);
                      snd_req_sub(app,KEY_DIR_4,0x00000001);
                      shared_data.joyTrg =
                        shared_data.joy =
                        shared_data.joyAdd =
                        shared_data.joyAddTrg = 0x00000000;
                    }
                  }
                  else if ((app.scr_hensu[1394] & 0x00000001) == 0) {
                    // Player 0 switches with _KEY_DIR_9, player 1 with _KEY_DIR_8, and either with
                    // _KEY_DIR_15. After ply_main_chg, the state is saved through sp_chr_save
                    // unless continue_flg is 2; in that case the lockout is lengthened to
                    // KEY_DIR_8. Input is wiped and h becomes 10.
                    if ((app.plyIdx == 0 &&
                         (shared_data.joyAddTrg & _KEY_DIR_9) != 0) ||
                        (app.plyIdx == 0x00000001 &&
                         (shared_data.joyAddTrg & _KEY_DIR_8) != 0) ||
                        (shared_data.joyAddTrg & _KEY_DIR_15) != 0) {
                      app.last_sepa_cnt = 0x00000006;
                      ply_main_chg(app);
                      if (app.continue_flg != 0x00000002) {
                        sp_chr_save(app,app.scr_hensu[299],
                                    app.scr_hensu[300]);
                      }
                      else {
                        app.last_sepa_cnt = KEY_DIR_8;
                      }
                      shared_data.joyTrg =
                        shared_data.joy =
                        shared_data.joyAdd =
                        shared_data.joyAddTrg = 0x00000000;
                      snd_req_sub(app,KEY_DIR_4,0x00000001);
                      h = 10;
                    }
                  }
                }
              }
              else if (app.movKey == 0 &&
                       ((shared_data.joyTrg & 0x23000000) != 0 ||
                        (shared_data.joy & _KEY_DIR_SELECT) != 0 ||
                        (app.ply_next_talk_id != -1 &&
                         app.ply_next_talk_id == talkIdx &&
                         app.gchr_x[app.plyIdx] % 60 == 0 &&
                         app.gchr_y[app.plyIdx] % 60 == 0) ||
                        app.magTrg != 0 || app.mag_atk_cnt != 0))
              {
                // While zoomed, the first such press only resets zoom and drops the touch
                // destination.
                if (layer_zoom[1] != 1.0f) {
                  efe_set(app,KEY_DIR_9,3,100,0,0);
                  pinch_flg = 0;
                  if (app.ply_next_pos_x != -1 ||
                      app.ply_next_pos_y != -1) {
                    app.ply_next_pos_x = -1;
                    app.ply_next_pos_y = -1;
                    app.ply_next_pos_disp_x = -1;
                    app.ply_next_pos_disp_y = -1;
                    app.ply_next_talk_id = -1;
                    app.ply_next_pos_key = 0;
                  }
                }
                else {
                  eventGo = false;
                  app.genFlg = 0x00000001;
                  app.chg_key_flg = 0;
                  app.chg_key_flgw = 5;

                  // Player 0 pressing 0x01000000 at a target of type 3 or 8, or of type 1 with
                  // flag 0x8 clear and gchr_dmg -1, selects it as actChr only if gchr_weight % 10
                  // is above 0. Example: weight 20 gives 0, so it is rejected.
                  if ((shared_data.joyTrg & 0x01000000) != 0) {
                    if (talkIdx != -1 && app.plyIdx == 0) {
                      if (app.gchr_char_type[talkIdx] == 0x00000003 ||
                          app.gchr_char_type[talkIdx] == 0x00000008 ||
                         (app.gchr_char_type[talkIdx] == 0x00000001 &&
                         (app.gchr_flg[talkIdx] & 0x00000008) == 0 &&
                         app.gchr_dmg[talkIdx] == -1))
                      {
                        if (app.gchr_weight[talkIdx] % 10 > 0) {
                          actChr = talkIdx;
                          eventGo = false;
                        }
                      }
                    }
                  }
                  else if ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0 ||
                           (app.ply_next_talk_id != -1 &&
                            app.ply_next_talk_id == talkIdx)) {
                    //会話
                    if (talkIdx != -1 &&
                        app.scr_flg[KEY_DIR_25] == 0) {
                      app.scr_hensu[11] = (short)app.plyIdx;
                      eventGo = Scr_event_go_chk(app,(short)talkIdx);
                      if (eventGo) {
                        app.genFlg = 0;
                        app.gchr_talk_id = talkIdx;
                        app.gchr_talk_flg[talkIdx] =
                          (sbyte)(talk_dir_chk(app,talkIdx,app.plyIdx));
                        // The player turns to the opposite of talk_dir_chk's direction: + binds
                        // before &, so the result is (d + 2) & 3. Example: d 1 gives 3. With -1,
                        // the facing is recomputed toward the target, but only if the move and
                        // facing directions differ.
                        if (app.gchr_talk_flg[talkIdx] != -1) {
                          app.gchr_muki[app.plyIdx] =
                            (sbyte)(app.gchr_talk_flg[talkIdx] + 2 & 3);
                        }
                        else if (app.gchr_move_muki[app.plyIdx] !=
                                 app.gchr_muki[app.plyIdx]) {
                          sbyte newMuki = move_muki_get(app,
                                                        app.gchr_x[app.plyIdx],
                                                        app.gchr_y[app.plyIdx],
                                                        app.gchr_x[talkIdx],
                                                        app.gchr_y[talkIdx]);
                          app.gchr_move_muki[app.plyIdx] =
                          app.gchr_muki[app.plyIdx] = newMuki;
                        }
                        app.map_name_pha = 0;
                      }
                    }
                    else if (app.scr_hensu[299] == 0) {
                      if (app.scr_flg[KEY_DIR_25] == 1 ||
                          app.scr_flg[KEY_DIR_25] == 4) {
                        if (ship_oriru_chk(app) != 0) {
                          if (app.scr_flg[KEY_DIR_25] == 0x00000001) {
                            app.scr_hensu[3] = KEY_DIR_15;
                            app.scr_hensu[0] = 0x00000001;
                            app.scr_hensu[253] = (app.gchr_x[0x00000001] =
                              app.gchr_x[app.plyIdx]);
                            app.scr_hensu[254] = (app.gchr_y[0x00000001] =
                              app.gchr_y[app.plyIdx]);
                          }
                          else {
                            app.scr_hensu[3] = KEY_DIR_17;
                            app.scr_hensu[0] = 0x00000001;
                            app.scr_hensu[93] = (app.gchr_x[0x00000002] =
                              app.gchr_x[app.plyIdx]);
                            app.scr_hensu[94] = (app.gchr_y[0x00000002] =
                              app.gchr_y[app.plyIdx]);
                          }
                        }
                        else if (app.scr_flg[KEY_DIR_25] == 4) {
                          app.scr_flg[KEY_DIR_25] = 3;
                          app.air_ship_ofy = 0;
                          app.air_ship_addy = KEY_DIR_0;
                          bgm_req(app,9);
                        }
                      }
                      else if (app.scr_flg[KEY_DIR_25] == 0x00000002 ||
                               app.scr_flg[KEY_DIR_25] == 3) {
                        airship_ori_pos_hosei(app);
                        app.air_ship_addy = -12;
                      }
                    }
                  }
                  // Without an event, and when not falling, a positive ply_act_num overrides the
                  // chosen actChr. With neither, the sub character is used. Only a 0x01000000
                  // trigger from a player other than 1, with no mag attack running, actually
                  // starts ply_act_chk's action.
                  if (!eventGo &&
                      app.ply_fal_flg != 0x00000002) {
                    if (app.ply_act_num > 0) {
                      actChr = app.ply_act_num;
                    }
                    else if (actChr < 0) {
                      actChr = app.ply_sub_num;
                    }
                    if ((shared_data.joyTrg & 0x01000000) != 0 &&
                        app.plyIdx != 1 && app.mag_atk_cnt == 0)
                    {
                      if ((actNum = ply_act_chk(app,actChr)) > 0) {
                        ply_act_init(app,actChr,actNum);
                      }
                    }
                    app.spCnt = 0;
                  }
                }
              }
              else if ((app.gchr_flg[app.plyIdx] & SYS_KEY_BUTTON_MOVE_END) == 0) {
                app.genFlg = 0x00000001;
                if (app.q_save_flg) {
                  q_save(app,app.gchr_x[app.plyIdx],
                         app.gchr_y[app.plyIdx],
                         app.gchr_muki[app.plyIdx]);
                  //移動したらセーブ要求
                  app.q_save_flg = false;
                }
              }
            }
            else {
              app.genFlg = 0x00000001;
              if ((app.gchr_flg[app.plyIdx] & 0xc00) == 0 &&
                  app.play_lock_cnt == 0)
              {
                if (bflg == 0 ||
                    app.ply_srp_cnt == 0) {
                  if (tflg == 0 &&
                      app.movKey == 0 &&
                      app.q_save_flg) {
                    q_save(app,
                        app.gchr_x[app.plyIdx],
                        app.gchr_y[app.plyIdx],
                        app.gchr_muki[app.plyIdx]);
                    //移動したらセーブ要求
                    app.q_save_flg = false;
                  }
                }
              }
            }
            // genFlg was set to 0 before the input branches. Only the act or talk path (when no
            // event fired), the idle path and the busy path set it to 1, so menus, pair changes,
            // switches and events never move the player in the same frame.
            if (app.genFlg == 0x00000001) {
              app.gchr_think_cnt[app.plyIdx] = 0;
              moveDir = -1;
              // The base speed is KEY_DIR_3. It is doubled by speed_max_chk unless the pair is
              // moving together (bits 0x2 and 0x80), the player is worp-walking, a script lock is
              // on, or something is being pushed.
              moveSpd = KEY_DIR_3;
              if ((app.scr_hensu[1394] & 0x00000002) == 0 ||
                  (app.scr_hensu[1394] & 0x00000080) == 0) {
                if (app.worpWalk == 0 &&
                    !Scr_lock_chk(app) &&
                    app.pshChr == -1 &&
                    speed_max_chk(app) != 0) {
                  moveSpd *= 0x00000002;
                }
              }
              // On a vessel the speed is KEY_DIR_18, except in states 1 and 4 (compared on the low
              // byte), which use KEY_DIR_3.
              if (app.scr_flg[KEY_DIR_25] != 0) {
                moveSpd = KEY_DIR_18;
                if ((shared_data.sys_save[KEY_DIR_12] &
                    KEY_DIR_3) != 0) {
                  moveSpd = KEY_DIR_18;
                }
                if ((app.scr_flg[KEY_DIR_25] & 0x000000ff) == 0x00000001 ||
                    (app.scr_flg[KEY_DIR_25] & 0x000000ff) == 0x00000004)
                {
                  moveSpd = KEY_DIR_3;
                }
              }
              if (bflg == 0) {
                app.ply_srp_cnt = 0x00000000;
              }
              // Worp walking forces a step in the facing direction and keeps joy_wait at least 3.
              if (app.worpWalk != 0) {
                moveDir = app.gchr_muki[app.plyIdx];
                if (shared_data.joy_wait < 0x00000003) {
                  shared_data.joy_wait = 0x00000003;
                }
              }
              else if (app.play_lock_cnt == 0) {
                if (bflg == 0 ||
                    app.ply_srp_cnt == 0) {
                  // Keys are read only with no movKey, no pinch, and none of the 0x3400 buttons
                  // held.
                  if (tflg == 0 &&
                      app.movKey == 0 &&
                      pinch_flg == 0 &&
                      (shared_data.joy & 0x3400) == 0) {
                    app.itemIdx = (app.itemIdxSta = 0);
                    app.player_walk_end_flg_bk = 0;
                    chk_ply_spc_ctrl(app);
                    shared_data.sys_window_flg |= KEY_DIR_4;
                    if (shared_data.sys_save[KEY_DIR_16] != 0) {
                      // keyBits holds only movement bits newly pressed this frame: (new XOR old)
                      // AND new. Example: old 0x40 and now 0x41 give 0x01.
                      keyBits = (int)((shared_data.joy ^ app.mov_joy_old) &
                        shared_data.joy & DEF_KEY_MOVE);
                    }
                    else {
                      keyBits = (int)((shared_data.joy ^ app.mov_joy_old) &
                        shared_data.joy & DEF_KEY_MOVE);
                      app.ply_next_pos_key = 0;
                      // When a flick has ended and the current touch is gone, the last touch point
                      // is reused as a tap.
                      if (flick_end_flg != 0 &&
                          touch_pos_x[0] == -1 &&
                          last_touch_pos_x[0] != -1)
                      {
                        touch_pos_x[0] =
                          last_touch_pos_x[0];
                        touch_pos_y[0] =
                          last_touch_pos_y[0];
                      }
                      // A tap is turned into world coordinates snapped down to the 60-unit grid.
                      // Example: touch 130 with scr_x 50 gives 180/60*60 = 180. The target becomes
                      // a character index, 9999 for an attribute at or above atrWlk[1], or 1000
                      // plus a worp index. A destination is set only when ply_next_pos_wait is 0;
                      // otherwise the tap is discarded.
                      if (touch_pos_x[0] != -1 &&
                          flick_start_x[0] == -1)
                      {
                        int touchX = (touch_pos_x[0] + app.scr_x) / 60 * 60;
                        int touchY = (touch_pos_y[0] + app.scr_y) / 60 * 60;
                        int hitAtr = map_hit_get(app,app.plyIdx,
                                                 touchX/60,
                                                 touchY/60);
                        int touchTarget = chr_hit_chk(app,app.plyIdx,
                                                      (short)touchX,(short)touchY,0);
                        if (touchTarget < 0) {
                          if (hitAtr >= app.atrWlk[1]) {
                            touchTarget = 9999;
                          }
                          else {
                            int worpIdx = gctrl_worp_idx_search(app,
                                                                app.plyIdx,
                                                                (short)touchX,(short)touchY);
                            if (worpIdx >= 0) {
                              touchTarget = 1000 + worpIdx;
                            }
                          }
                        }
                        if (app.ply_next_pos_wait == 0) {
                          ply_next_pos_set(app,touchX,
                                           touchY,touchTarget);
                        }
                        else {
                          touch_pos_x[0] = -1;
                          touch_pos_y[0] = -1;
                        }
                      }
                      // With no new key, the player steers toward the destination. Each axis
                      // presses a direction while at least one moveSpd step remains, and clears
                      // that axis once the gap is smaller. Example with moveSpd 6: a gap of -12
                      // adds 0x80, and a gap of 4 clears ply_next_pos_x. Any real key press
                      // cancels the destination instead.
                      if (keyBits == 0) {
                        if (app.ply_next_pos_x >= 0) {
                          int diffX = app.ply_next_pos_x -
                            app.gchr_x[app.plyIdx];
                          if (diffX <= -moveSpd) {
                            keyBits |= 0x00000080;
                          }
                          else if (diffX >= moveSpd) {
                            keyBits |= USER_KEY_BUTTON_MAX;
                          }
                          else {
                            app.ply_next_pos_x = -1;
                          }
                        }
                        if (app.ply_next_pos_y >= 0) {
                          int diffY = app.ply_next_pos_y -
                            app.gchr_y[app.plyIdx];
                          if (diffY <= -moveSpd) {
                            keyBits |= 0x00000001;
                          }
                          else if (diffY >= moveSpd) {
                            keyBits |= 0x00000008;
                          }
                          else {
                            app.ply_next_pos_y = -1;
                          }
                        }
                      }
                      else if (app.ply_next_pos_x != -1 ||
                               app.ply_next_pos_y != -1) {
                        ply_next_pos_init(app);
                      }
                      // Once both axes are cleared, the marker and queued talk target are dropped.
                      // Otherwise the synthesized key bits are kept in ply_next_pos_key.
                      if (app.ply_next_pos_x == -1 &&
                          app.ply_next_pos_y == -1) {
                        app.ply_next_pos_disp_x = -1;
                        app.ply_next_pos_disp_y = -1;
                        app.ply_next_talk_id = -1;
                      }
                      else {
                        app.ply_next_pos_key = keyBits;
                      }
                    }
                    // Moving while zoomed resets zoom and cancels this frame's movement.
                    if ((keyBits != 0 ||
                         (shared_data.sys_save[KEY_DIR_16] == 0 &&
                          touch_pos_x[0] != -1)) &&
                        layer_zoom[1] != 1.0f) {
                      keyBits = 0;
                      shared_data.joy = 0;
                      efe_set(app,KEY_DIR_9,3,100,0,0);
                      pinch_flg = 0;
                      if (app.ply_next_pos_x != -1 ||
                          app.ply_next_pos_y != -1) {
                        app.ply_next_pos_x = -1;
                        app.ply_next_pos_y = -1;
                        app.ply_next_pos_disp_x = -1;
                        app.ply_next_pos_disp_y = -1;
                        app.ply_next_talk_id = -1;
                        app.ply_next_pos_key = 0;
                      }
                    }
                    else if ((keyBits & DEF_KEY_MOVE) == 0 &&
                             (shared_data.joy & DEF_KEY_MOVE) != 0 &&
                             (app.mov_joy_old & DEF_KEY_MOVE) ==
                             (shared_data.joy & DEF_KEY_MOVE)) {
                      moveDir = app.mov_vec;
                    }
                    else {
                      // Diagonals use held plus new bits: 0x80+0x01 gives 5, 0x80+0x08 gives 6,
                      // 0x40+0x01 gives 4, 0x40+0x08 gives 7. A single direction is taken only
                      // from a newly pressed key, checked in the order 0x80→2, 0x40→0, 0x01→1,
                      // 0x08→3.
                      int heldBits = (int)((app.mov_joy_old & shared_data.joy |
                        keyBits) & DEF_KEY_MOVE);
                      if ((heldBits & 0x80) != 0 &&
                          (heldBits & 0x01) != 0)
                      {
                        moveDir = 0x00000005;
                      }
                      else if ((heldBits & 0x80) != 0 &&
                               (heldBits & 0x08) != 0)
                      {
                        moveDir = 0x00000006;
                      }
                      else if ((heldBits & 0x40) != 0 &&
                               (heldBits & 0x01) != 0)
                      {
                        moveDir = 0x00000004;
                      }
                      else if ((heldBits & 0x40) != 0 &&
                               (heldBits & 0x08) != 0)
                      {
                        moveDir = 0x00000007;
                      }
                      else if ((keyBits & 0x80) != 0)
                      {
                        moveDir = 0x00000002;
                      }
                      else if ((keyBits & 0x40) != 0)
                      {
                        moveDir = 0;
                      }
                      else if ((keyBits & 0x01) != 0)
                      {
                        moveDir = 0x00000001;
                      }
                      else if ((keyBits & 0x08) != 0)
                      {
                        moveDir = 0x00000003;
                      }
                      // Quick save after stopping: each moving frame adds to game_q_save_flg and
                      // sets the wait to 1. The first idle frame uses up the wait, and the next
                      // one saves if scr_hensu[261] is 0. Example: three steps then stop leaves
                      // flag 3, and the save happens on the second still frame.
                      if (moveDir == -1) {
                        if (game_q_save_wait > 0) {
                          game_q_save_wait--;
                        }
                        else if (game_q_save_flg > 0 &&
                                 app.scr_hensu[261] == 0) {
                          game_q_save_flg = 0;
                          game_save(app,now_get_game_time(app),3);
                        }
                      }
                      else {
                        game_q_save_flg++;
                        game_q_save_wait = 1;
                      }
                    }
                    // If nothing above chose a direction, key_vect_get decides from the raw held
                    // keys.
                    if (moveDir == -1) {
                      moveDir = key_vect_get(shared_data.joy);
                    }
                    // Kept for the next frame's new-press detection and held-direction reuse.
                    app.mov_joy_old = (int)(shared_data.joy);
                    app.mov_vec = moveDir;
                  }
                }
              }
              if (moveDir >= 0) {
                if (app.scr_flg[KEY_DIR_4] != 0) {
                  app.movKey = 0x00000001;
                }
                app.ply_srp_flg = msg_wait;
                // While falling, diagonals lose 4 to become 0-3, and a KEY_DIR_MENU script or
                // ply_ent_flg cancels the step.
                if (app.ply_fal_flg == 0x00000002) {
                  if (moveDir > 3) {
                    moveDir -= 4;
                  }
                  if (app.scr_hensu[3] == KEY_DIR_MENU ||
                      app.ply_ent_flg != 0) {
                    moveDir = -1;
                  }
                }
                else if (app.scr_hensu[3] == KEY_DIR_MENU ||
                         app.ply_ent_flg != 0) {
                  moveDir = -1;
                }
                else if (app.gchr_move_muki[app.plyIdx] != moveDir) {
                  faceDir = moveDir;
                  if (moveDir > 3) {
                    switch (moveDir) {
                     case 0x00000004:
                      faceDir = 0;
                      break;
                     case 0x00000005:
                      faceDir = 0x00000002;
                      break;
                     case 0x00000006:
                      faceDir = 0x00000002;
                      break;
                     case 0x00000007:
                      faceDir = 0;
                      break;
                    }
                  }
                  app.ply_fmov_muki[app.plyIdx] =
                    app.gchr_move_muki[app.plyIdx] =
                    (sbyte)moveDir;
                  app.gchr_muki[app.plyIdx] = (sbyte)faceDir;
                  if (player_old_mov == 0) {
                    moveDir = -1;
                    app.movKey = 0x00000000;
                  }
                }
              }
              else {
                // With no direction, a slide continues when movKey is 1 (or the other slide flags
                // are set). Flag bits 0xc0 and slipped are set, and the step length comes from
                // mov_srp_chk and is used both as stepSpd and moveSpd.
                if (app.movKey == 0x00000001 ||
                   (bflg != 0 && app.ply_srp_cnt > 0) ||
                   tflg != 0) {
                  app.gchr_flg[app.plyIdx] |= 0xc0;
                  slipped = 0x00000001;
                  if (bflg != 0) {
                    moveSpd = KEY_DIR_3;
                    moveDir = app.gchr_move_muki[app.plyIdx];
                    moveSpd *= 0x00000002;
                    // Facing only snaps to the move direction when it is neither that direction
                    // nor its opposite ((dir + 2) & 3).
                    if (app.gchr_move_muki[app.plyIdx] <= 0x00000003)
                    {
                      int backDir = (sbyte)(app.gchr_move_muki[app.plyIdx] +
                        2 & 3);
                      if (app.gchr_muki[app.plyIdx] !=
                          app.gchr_move_muki[app.plyIdx] &&
                          app.gchr_muki[app.plyIdx] != backDir) {
                        app.gchr_muki[app.plyIdx] =
                          app.gchr_move_muki[app.plyIdx];
                      }
                    }
                  }
                  else {
                    moveDir = app.gchr_muki[app.plyIdx];
                    moveSpd = KEY_DIR_3;
                  }
                  stepSpd = mov_srp_chk(app,app.plyIdx,moveSpd,
                                        bflg != 0 ? 0 : 1);
                  moveSpd = stepSpd;
                }

                // Standing still resets the step count and jump count.
                app.gchr_stp_cnt[app.plyIdx] = 0;
                app.ply_jmp_cnt = 0;
              }
              app.scr_hensu[92] =
                app.gchr_muki[app.plyIdx];
              if (moveDir >= 0) {
                // Cobweb slowdown: an even speed is halved and an odd one is divided by 3 in
                // integers. Example: 6 gives 3, and 9 gives 3.
                if (cobweb_ctrl_cnt > 0 &&
                    cobweb_speed_down_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]) != -1)
                {
                  if (moveSpd / 2 * 2 == moveSpd)
                  {
                    moveSpd /= 2;
                  }
                  else
                  {
                    moveSpd /= 3;
                  }
                }
                app.player_walk_end_flg = 0x00000001;
                // Position correction runs only when not falling.
                if (app.ply_fal_flg == 0 &&
                    bflg == 0) {
                  ply_pos_correct(app,app.plyIdx,moveSpd);
                }
                int oldX = app.gchr_x[app.plyIdx];
                int oldY = app.gchr_y[app.plyIdx];
                app.move_add_muki = (sbyte)moveDir;
                //実際に移動する
                int moveRes = gctrl_gchr_move(app,app.plyIdx,(sbyte)moveDir,
                                              (short)stepSpd,0,moveSpd,1);
                if (moveRes == 0) {
                  if (app.gchr_x[app.plyIdx] == oldX &&
                      app.gchr_y[app.plyIdx] == oldY) {
                    spc_key_set(app,0L,0,4);
                  }
                  if (app.gchr_x[app.plyIdx] != oldX) {
                    app.map_top_obj_wind_flg = (sbyte)(moveDir + 1);
                  }
                  // To see what blocked the step, the player is briefly put at its object position
                  // with a speed chosen by move_add_muki. talk_chk mode 99 reads the attribute
                  // ahead, then the speed is restored. curX and curY keep the pre-probe position.
                  if (app.scr_move_flg == 0) {
                    if (app.ply_fal_flg != 2 ||
                        app.ply_act_flg == 0x0000000b) {
                      int oldSpd = app.gchr_spd[app.plyIdx];
                      int curX = app.gchr_x[app.plyIdx];
                      app.gchr_x[app.plyIdx] =
                                app.gchr_object_x[app.plyIdx];
                      int curY = app.gchr_y[app.plyIdx];
                      app.gchr_y[app.plyIdx] =
                                app.gchr_object_y[app.plyIdx];
                      int hitDir = moveDir;
                      int hitSpd;
                      switch (app.move_add_muki) {
                       case 3:
                         app.gchr_spd[app.plyIdx] = ( short )(KEY_DIR_18);
                         hitSpd = ( short )(KEY_DIR_18);
                         break;
                       case 6:
                       case 7:
                         app.gchr_spd[app.plyIdx] = ( short )(KEY_DIR_SC_DN);
                         hitSpd = ( short )(KEY_DIR_SC_DN);
                         break;
                       default:
                         app.gchr_spd[app.plyIdx] = ( short )KEY_DIR_18;
                         hitSpd = ( short )KEY_DIR_18;
                         break;
                      }
                      int nextAtr = talk_chk(app,app.plyIdx,
                                             app.gchr_object_x[app.plyIdx],
                                             app.gchr_object_y[app.plyIdx],
                                             (sbyte)hitDir,99);
                      app.gchr_spd[app.plyIdx] = ( short )oldSpd;
                      if (nextAtr >= 0) {
                        // Attributes up to atrWlk[3] push the player back to the step start and
                        // count attempts. The limit is 1 while now_mov_flg is set, otherwise 6
                        // when japan and 7 when not, plus 10 while spc_key_info is nonzero, then
                        // doubled. Example: 7 with no key gives 14 attempts.
                        if (app.atrWlk[3] > 0 &&
                            nextAtr <= app.atrWlk[3]) {
                          int hitLimit;
                          if (app.now_mov_flg > 0)
                          {
                            if (japan) {
                              hitLimit = 0x00000001;
                            }
                            else {
                              hitLimit = 0x00000001;
                            }
                          }
                          else if (japan) {
                            hitLimit = 0x00000006;
                          }
                          else {
                            hitLimit = 0x00000007;
                          }
                          if (spc_key_info(app) != 0)
                          {
                            hitLimit += 0x0000000a;
                          }
                          app.gchr_x[app.plyIdx] = (short)oldX;
                          app.gchr_y[app.plyIdx] = (short)oldY;
                          app.ply_fmov_x[app.plyIdx] = oldX * 65536;
                          app.ply_fmov_y[app.plyIdx] = oldY * 65536;
                          hitLimit *= 0x00000002;
                          // Below the limit: past KEY_DIR_0 attempts, a random test clears the key
                          // through spc_key_set. After 6 attempts spc_key_chk may do the same.
                          // When the key is gone, 10 is taken off the count, floored at 0. At the
                          // limit the player is pushed through with double speed and move_masu_flg
                          // 1, both restored afterwards, and the count resets.
                          if (app.ply_hit_mv_cnt < hitLimit) {
                            app.ply_hit_mv_cnt++;
                            if (app.ply_hit_mv_cnt > KEY_DIR_0 &&
                                (srnd(app) & KEY_DIR_3) == 0) {
                              if (spc_key_info(app) != 0) {
                                spc_key_set(app,0L,0,4);
                                if (spc_key_info(app) == 0) {
                                  app.ply_hit_mv_cnt -= 0x0000000a;
                                }
                                if (app.ply_hit_mv_cnt < 0) {
                                  app.ply_hit_mv_cnt = 0;
                                }
                              }
                            }
                            else if (app.ply_hit_mv_cnt > 0x00000006 &&
                                     spc_key_info(app) != 0) {
                              spc_key_chk(app);
                              if (spc_key_info(app) == 0) {
                                app.ply_hit_mv_cnt -= 0x0000000a;
                              }
                              if (app.ply_hit_mv_cnt < 0) {
                                app.ply_hit_mv_cnt = 0;
                              }
                            }
                            app.gchr_object_x[app.plyIdx] = (short)oldX;
                            app.gchr_object_y[app.plyIdx] = (short)oldY;
                          }
                          else {
                            app.gchr_object_x[app.plyIdx] = (short)oldX;
                            app.gchr_object_y[app.plyIdx] = (short)oldY;
                            int oldMasu = app.move_masu_flg;
                            app.move_masu_flg = 0x00000001;
                            moveRes = gctrl_gchr_move(app,app.plyIdx,
                                        (sbyte)hitDir,(short)(hitSpd * 2),
                                        0,
                                        KEY_DIR_3,1);
                            app.move_masu_flg = oldMasu;
                            app.ply_hit_mv_cnt = 0;
                          }
                        }
                        else if (app.atrWlk[5] > 0 && nextAtr <= app.atrWlk[5])
                        {
                          if (app.spc_key_on == 0 &&
                              !spike_chk(app))
                          {
                            spc_key_set(app,shared_data.joy & DEF_KEY_MOVE,8,1);
                          }
                          app.ply_hit_mv_cnt = 0;
                          app.gchr_x[app.plyIdx] = (short)curX;
                          app.gchr_y[app.plyIdx] = (short)curY;
                        }
                        else {
                          app.ply_hit_mv_cnt = 0;
                          app.gchr_x[app.plyIdx] = (short)curX;
                          app.gchr_y[app.plyIdx] = (short)curY;
                        }
                      }
                      else {
                        // With no attribute ahead, the probe is undone and mini_map_wait is set to
                        // KEY_DIR_4.
                        app.ply_hit_mv_cnt = 0;
                        app.gchr_x[app.plyIdx] = (short)curX;
                        app.gchr_y[app.plyIdx] = (short)curY;
                        app.mini_map_wait = KEY_DIR_4;
                      }
                    }
                    else {
                      app.ply_hit_mv_cnt = 0;
                    }
                  }
                  else {
                    app.ply_hit_mv_cnt = 0;
                  }
                }
                else {
                  app.ply_hit_mv_cnt = 0;
                }
                // While the pair moves together, the sub character repeats the same move and then
                // runs its own per-frame update.
                if ((app.scr_hensu[1394] & 2) != 0 &&
                    (app.scr_hensu[1394] & 0x80) != 0) {
                  gctrl_gchr_move(app,app.ply_sub_num,
                                  (sbyte)moveDir,(short)stepSpd,
                                  0,moveSpd,1);
                  player_main_sub(app,app.ply_sub_num);
                }
                if ((app.scr_hensu[1394] & SYS_KEY_BUTTON_ON) != 0) {
                  ply_buf_chg(app,app.gchr_object_x[app.plyIdx],
                              app.gchr_object_y[app.plyIdx],
                              0);
                }
              }
              // The skill-button count drops by one per frame: for player 0 only while
              // ply_nor_skill is 0, and for any other player always.
              if ((app.ply_nor_skill == 0 &&
                  app.ply_nor_skill_button != 0 &&
                  app.plyIdx==0) ||
                  (app.ply_nor_skill_button!=0 &&
                   app.plyIdx!=0)) {
                if (app.ply_nor_skill_button > 0) {
                  app.ply_nor_skill_button--;
                }
              }
            }
          }
        }
        // magTrg lasts for one frame of the main branch, because it is cleared here.
        app.magTrg = 0;
        // With bits 0x2 and 0x4 both clear, the sub character's 0xc0 flags are cleared. Characters
        // 0 and 1 form a pair: subIdx is ply_sub_num & 1 and pairIdx the other one. Example: sub 1
        // gives pair 0. If the pair has flag 0x8, the sub character gets 0xc0 and copies its
        // facing. A slide in progress also gives the sub character 0xc0.
        if ((app.scr_hensu[1394] & 6) == 0)
        {
          app.gchr_flg[app.ply_sub_num] &= -0xc1;
          int subIdx = app.ply_sub_num & 1;
          int pairIdx = subIdx + 1 & 1;
          if ((app.gchr_flg[pairIdx] & 0x00000008) != 0)
          {
            app.gchr_flg[subIdx] |= 0xc0;
            app.gchr_muki[subIdx] = app.gchr_muki[pairIdx];
          }
          if (app.ply_srp_cnt > 0 || tflg != 0)
          {
            app.gchr_flg[app.ply_sub_num] |= 0xc0;
          }
        }
      }
      else {
        // When think is busy or the player is down, select after a finished step outside towns
        // arms magTrg. A nonzero chr_ind_spd moves the sub character on its own.
        if (kTown == 0 &&
            app.player_walk_end_flg != 0 &&
            (shared_data.joyTrg & _KEY_DIR_SELECT) != 0) {
          app.magTrg = 1;
        }
        if (app.chr_ind_spd != 0) {
          gctrl_gchr_move(app,app.ply_sub_num,app.chr_ind_muki,
                          (short)app.chr_ind_spd,0,app.chr_ind_spd,1);
          player_main_sub(app,app.ply_sub_num);
        }
      }
      // The slide counter drops by one only on frames where a slide actually moved the player.
      if (slipped != 0 &&
          app.ply_srp_cnt > 0) {
        app.ply_srp_cnt--;
      }
    return h;
  }

}
