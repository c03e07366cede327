/*
 * Draws one frame of the battle scene and advances the battle timers and phase. First it builds a
 * draw order in idx_tbl. It then requests 3D models and tap regions for party members and enemies,
 * moves the attached effect objects and target markers to their characters, and closes the 3D
 * batch. Next it overlays counters and HP bars, and runs the phase logic that `btl_pha` and
 * `btl_effect` select, which can change `btl_pha` for the next frame. All state lives in `app` and
 * `shared_data`. The draw calls must sit between `gb_3d_init` and `draw3d_end`/`i3d_flush`.
 */
using System;
using UnityEngine;
using Object=UnityEngine.Object;
using Message;
using Define;
using Device;

public partial class gameSystem{
void btl_char_disp( GameLib app )
{
  int x,y,x2,y2;
  int ptn_top = 0;
  int r = 0;
  int a3;
  int a1,i,yy;
  int tme;
  int esc_tim;
  int x1,y1;
  int mx,my;
  int old_y = 0;
  int effect,effect2;
  int btl_cnt;
  int cnt,cnt2;
  int btl_cobj_idx;
  int ofs_x2;
  int ret;
  int old_tag,old_que;
  int dmy = 0;
  int tag;
  int tf_cnt;
  float ratio;
  Transform[] tf;
  bool chr_drawn;
  sbyte pl_stat_flash_flg;
  sbyte flag;

  // Area codes in the order enemies are drawn when fuiuchi_flg is false; stbl2 holds the same six
  // codes reversed and is used when it is true.
  short[] stbl = {
    9,6,8,5,7,4
  };

  short[] stbl2 = {
    4,7,5,8,6,9
  };

  // Offsets added to 269, so scr_hensu slots 273 and 274 supply the two extra objects tinted
  // further down.
  short[] js = {
    4,5
  };

  // Precondition: KEY_DIR_0 must hold btl_ply_max plus every enemy. An enemy has one area value,
  // so the area loops add it at most once.
  int[] idx_tbl=new int[KEY_DIR_0];

  // r flips between 0 and 1 every frame. A flashing party member is nudged left when r is 1 and
  // right when r is 0, so it shakes by two pixels.
  r=app.sysTim%2;

  // While btl_end_flg is set, sys_win_tim cycles from 0 up to KEY_DIR_4-1 and wraps to 0.
  if(app.btl_end_flg)
  {
    app.sys_win_tim++;
    if(app.sys_win_tim>=KEY_DIR_4)
    {
      app.sys_win_tim=0;
    }
  }

  // Opens the 3D batch that draw3d_end and i3d_flush close further down; every g3d_req in the
  // first pass falls inside it.
  gb_3d_init(app,1);

  btl_cnt=0;
  // Enemies are sorted by the area tables, party members are added unconditionally, and an enemy
  // whose area is not among the six codes is never drawn here. Example: btl_ply_max 3, enemy 3 in
  // area 5, enemy 4 in area 9 gives idx_tbl {4,3,2,1,0} and btl_cnt 5.
  if(app.fuiuchi_flg==false)
  {
    if((app.btl_emy_max>1)||(app.btl_esc_flg==true))
    {
      for(i=0;i<6;i++)
      {
        for(a1=0;a1<app.btl_emy_max;a1++)
        {
          if(shared_data.btl_chr_area[shared_data.btl_ply_max+a1]==stbl[i])
          {
            idx_tbl[(btl_cnt++)]=shared_data.btl_ply_max+a1;
          }
        }
      }
    }
    else
    {
      // With one enemy and no btl_esc_flg, the single enemy at index btl_ply_max is added without
      // any area check.
      idx_tbl[(btl_cnt++)]=shared_data.btl_ply_max;
    }

    for(a1=shared_data.btl_ply_max-1;a1>=0;a1--)
    {
      idx_tbl[(btl_cnt++)]=a1;
    }
  }
  else
  {
    for(a1=0;a1<shared_data.btl_ply_max;a1++)
    {
      idx_tbl[(btl_cnt++)]=a1;
    }

    if((app.btl_emy_max>1)||(app.btl_esc_flg==true))
    {
      for(i=0;i<6;i++)
      {
        for(a1=0;a1<app.btl_emy_max;a1++)
        {
          if(shared_data.btl_chr_area[shared_data.btl_ply_max+a1]==stbl2[i])
          {
            idx_tbl[(btl_cnt++)]=shared_data.btl_ply_max+a1;
          }
        }
      }
    }
    else
    {
      idx_tbl[(btl_cnt++)]=shared_data.btl_ply_max;
    }
  }

  // When the character at the head of the action queue has the KEY_DIR_4 bit in btl_chr_flg2, the
  // objects from scr_hensu slots 273 and 274 are drawn white at 0.7 alpha. A slot value of -1
  // means no object.
  if((app.btl_chr_flg2[shared_data.btl_act_que_tbl[0]]&KEY_DIR_4)!=0&&app.yell_chr_del_flg==false)
  {
    for(cnt=0;cnt<2;cnt++)
    {
      btl_cobj_idx=app.scr_hensu[269+js[cnt]];
      if(btl_cobj_idx!=-1)
      {
        g3d_col_set(KEY_DIR_24+btl_cobj_idx,new Color(1.0f,1.0f,1.0f,0.7f));
        g3d_req(GSYS.cobj_data_obj[0+btl_cobj_idx]);
      }
    }
  }

  // The character pass draws with a zero offset; the screen_ofx offset is restored once the
  // counters and target selection are drawn.
  set_draw_ofs(0,0);
  for(cnt=0;cnt<btl_cnt;cnt++)
  {
      // Indices below btl_ply_max are party members; the rest are enemies.
      a1=idx_tbl[cnt];
      if(a1<shared_data.btl_ply_max)
      {
        chr_drawn=false;
        // A party member with bit 0x100000 set is skipped entirely. chr_drawn records whether it
        // was drawn, which decides which non_draw_count entry counts down.
        if((app.btl_chr_flg[a1]&1048576)==0)
        {
          // non_draw_count[a1][0] hides the member unless [1] is also nonzero. [1] counts down on
          // each frame the member is drawn, and [0] counts down on each frame it is hidden.
          if(shared_data.non_draw_count[a1][0]==0||shared_data.non_draw_count[a1][1]!=0)
          {
            // While efe_chr_draw_flg is nonzero, the acting character is left out of this pass.
            if(shared_data.efe_chr_draw_flg==0||shared_data.btl_act_que_tbl[0]!=a1)
            {
              // x2 is the base pattern and y2 the model slot. y2 indexes cobj_data_obj for this
              // member's model.
              x2=app.btl_chr_ptn[a1];
              y2=app.scr_hensu[269+a1];
              btl_chr_2d_pos_set(app,a1,0+y2);
              x=pos_x_get(app,a1,shared_data.btl_chr_down_x[a1])+shared_data.btl_scr_ofs_x;
              y=pos_y_get(app,a1,shared_data.btl_chr_down_y[a1]);
              // Flag bit 2 zeroes the movement offset, so the member stands at its base position.
              if((app.btl_chr_flg[a1]&2)!=0)
              {
                shared_data.btl_chr_move_x[a1]=0;
                shared_data.btl_chr_move_y[a1]=0;
              }
              if(shared_data.btl_chr_move_x[a1]!=0||shared_data.btl_chr_move_y[a1]!=0)
              {
                x+=shared_data.btl_chr_move_x[a1];
                y+=shared_data.btl_chr_move_y[a1];
              }
              // The mode-1 damage check takes priority. Only when it returns zero can the mode-0
              // check start the flash, which adds y+1 and the r-based one-pixel shake.
              effect=dam_draw_now_chk(app,a1,1);
              pl_stat_flash_flg=0;
              if(app.draw_dam_num_chk==true)
              {
                // When the acting character is a party member with flag bit 8, no member flashes.
                if(shared_data.btl_act_que_tbl[0]<shared_data.btl_ply_max&&(app.btl_chr_flg[shared_data.btl_act_que_tbl[0]]&8)!=0)
                {
                  pl_stat_flash_flg=0;
                }
                else
                {
                  if(effect==0)
                  {
                    effect2=dam_draw_now_chk(app,a1,0);
                    if(effect2!=0)
                    {
                      // During a time stop, the acting character itself does not flash.
                      if(app.time_stop_flg==0||shared_data.btl_act_que_tbl[0]!=a1)
                      {
                        pl_stat_flash_flg=1;
                        y+=1;

                        if(r==1)
                        {
                          x+=-1;
                        }
                        else
                        {
                          x+=1;
                        }
                      }
                    }
                  }
                }
              }
              // For living members, the first matching branch sets ptn_top as an offset from x2
              // (+3, +7, +8, +9, +10 or +11). Only the final fallback sets flag, which passes
              // animation to btl_chr_ani_ctrl.
              if(app.btl_chr_hp[a1]!=0)
              {
                ptn_top=x2;
                flag=0;
                if(app.btl_chr_ptn_chg[a1]!=-1)
                {
                  ptn_top=app.btl_chr_ptn_chg[a1];
                }
                else if(effect!=0)
                {
                  ptn_top=x2+3;
                }
                else if((app.btl_chr_flg[a1]&4)!=0&&shared_data.btl_act_que_tbl[0]==a1&&app.btl_effect==KEY_DIR_3&&(app.btl_chr_flg[a1]&2)==0)
                {
                  ptn_top=x2+9;
                }
                else if(pl_stat_flash_flg!=0)
                {
                    ptn_top=x2+7;
                }
                else if((app.btl_chr_flg[a1]&2)!=0)
                {
                  // The bit-2 branch leaves ptn_top at x2 and only calls btl_atk_snd_flg_set.
                  btl_atk_snd_flg_set(app,a1);
                }
                else if((app.btl_chr_flg[a1]&134285313)!=0)
                {
                  ptn_top=x2+3;
                }
                else if((app.btl_chr_flg[a1]&268435456)!=0)
                {
                  ptn_top=x2+9;
                }
                else if(shared_data.btl_act_que_tbl[0]<shared_data.btl_ply_max&&(app.btl_chr_flg[shared_data.btl_act_que_tbl[0]]&8)!=0)
                {
                  // While the acting party member has bit 8, every member slides by KEY_DIR_13 per
                  // step of (8-btlaniTime). Example: btlaniTime 6 gives 2*KEY_DIR_13.
                  x+=KEY_DIR_13*(8-app.btlaniTime);
                  app.ply_stat_draw_flg=1;
                }
                else if(app.btl_end_flg==true)
                {
                  ptn_top=x2;
                  ptn_top=x2+11;
                }
                else if((app.btl_chr_flg[a1]&536870912)!=0)
                {
                  // Bit 0x20000000 moves the member right by half its width.
                  x=x+(app.btl_chr_width[a1]/2);
                }
                else
                {
                  if((app.btl_chr_flg[a1]&4)!=0&&(shared_data.btl_act_que_tbl[0]!=a1||app.act_chr_flg==false||app.skill_eisyou_flg==true))
                  {
                    ptn_top=x2+8;
                  }
                  else if(((app.btl_chr_stat[a1]&15872)!=0)||((app.btl_chr_hp_max[a1]/5)>app.btl_chr_hp[a1])||((app.btl_chr_stat[a1]&262144)!=0))
                  {
                    ptn_top=x2+10;
                  }
                  else
                  {
                    ptn_top=0;
                    flag=1;
                  }
                }
                g3d_req(GSYS.cobj_data_obj[0+y2]);

                if(flag!=0)
                {
                  btl_chr_ani_ctrl(app,y2);
                }
                nor_3d_init(app,0);

                // A tap rectangle is registered only when no bit of 17301504 is set. It is centred
                // on x and has its bottom at y. Phase 6 registers every such member. Phase 7
                // registers them only when selBtl is 1 or 2 and skill column 3 is KEY_DIR_3 or 14.
                if((app.btl_chr_flg[a1]&17301504)==0)
                {
                  if(app.btl_pha==6)
                  {
                    sys_key_req(KEY_DIR_0+a1,x-(app.btl_chr_width[a1]>>1),y-app.btl_chr_height[a1],app.btl_chr_width[a1],app.btl_chr_height[a1],1,2);
                  }
                  else if(app.btl_pha==7)
                  {
                    if((app.selBtl==1)||(app.selBtl==2))
                    {
                      if((skill_data_tbl[app.skillIdxSta][3]==KEY_DIR_3)||(skill_data_tbl[app.skillIdxSta][3]==14))
                      {
                        sys_key_req(KEY_DIR_0+a1,x-(app.btl_chr_width[a1]>>1),y-app.btl_chr_height[a1],app.btl_chr_width[a1],app.btl_chr_height[a1],1,2);
                      }
                    }
                  }
                }
              }
              else
              {
                // A member with zero HP is drawn after __setColor(app,0), and trans_mode is reset.
                // In phase 6 it gets a fixed 170 by 110 tap area, shifted KEY_DIR_23 further left
                // and 60 pixels up.
                ptn_top=app.btl_chr_ptn[a1]+KEY_DIR_0;
                __setColor(app,0);
                g3d_req(GSYS.cobj_data_obj[0+app.scr_hensu[269+a1]]);
                app.trans_mode=0;
                if(app.btl_pha==6)
                {
                  sys_key_req(KEY_DIR_0+a1,x-(app.btl_chr_width[a1]>>1)-KEY_DIR_23,y-(60),170,110,1,2);
                }
              }

              if(shared_data.non_draw_count[a1][1]!=0)
              {
                shared_data.non_draw_count[a1][1]--;
              }
              chr_drawn=true;
            }
          }
        }

        if(chr_drawn==false)
        {
          if(shared_data.non_draw_count[a1][0]!=0)
          {
            shared_data.non_draw_count[a1][0]--;
          }
        }
      }
      else
      {
        // yy is 8 plus the enemy's ordinal, matching the enemy model slots cobj_data_obj[8+...].
        // Example: btl_ply_max 3 and a1 4 give yy 9.
        yy=8+a1-shared_data.btl_ply_max;
        btl_chr_2d_pos_set(app,a1,yy);

        // Half the width is scaled by emy_draw_rate_get as a percentage in integer math. Example:
        // width 100 and rate 80 give 50*80/100 = 40 pixels subtracted, before the move, scroll and
        // table column 0 offsets are added.
        x=shared_data.btl_chr_down_x[a1]-((app.btl_chr_width[a1]>>1)*emy_draw_rate_get(app,a1)/100)+shared_data.btl_chr_move_x[a1]+shared_data.btl_scr_ofs_x
        +btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[a1]][0];
        
        y=shared_data.btl_chr_down_y[a1]-(app.btl_chr_height[a1]*emy_draw_rate_get(app,a1)/100)+shared_data.btl_chr_move_y[a1]
        +btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[a1]][1]+KEY_DIR_12;
        
        // Columns 2 and 3 of the table enlarge the tap rectangle beyond the sprite's width and
        // height.
        int x_base=btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[a1]][2];
        int y_base=btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[a1]][3];


        if(app.btl_chr_hp[a1]>0)
        {
          ptn_top = app.btl_chr_ptn[a1];

          old_y=y;
          // In phase 7 a selected target (target_set_chk returns 1) skips this normal draw. It is
          // drawn once, with the pulse, a few lines below.
          if(app.btl_pha!=7||target_set_chk(app,a1)!=1)
          {
            emy_draw_ptn_sub(app,a1,ptn_top,app.btl_chr_img_idx[a1],x,old_y,0,0);
          }

          if(app.btl_pha==7)
          {
            // Tap areas are registered only after tag_area_draw_wait has run down to zero or
            // below; the function's last step decrements it.
            if(app.tag_area_draw_wait<=0)
            {
              // Areas 4 to 9 map to key ids KEY_DIR_4 to KEY_DIR_4+5. The rectangle is lifted by
              // btl_chr_pos_ofsz*90.
              if(app.btl_chr_scale[a1,0]<=1.0f)
              {
                mx=x;
                my=y-(int)(app.btl_chr_pos_ofsz[a1]*90);

                sys_key_req(KEY_DIR_4+(shared_data.btl_chr_area[a1]-4),mx,my,(app.btl_chr_width[a1]+x_base),
                  (app.btl_chr_height[a1]+y_base),1,2);
              }
              else
              {
                // For a scale above 1, the rectangle grows by (scale-1) times its size and shifts
                // back by half of that growth. Example: scale 1.5 and width+x_base 100 give 50
                // extra width and a 25-pixel left shift. big_emy_flg lifts it 80 more.
                int yy_ofs = 0;

                if(app.big_emy_flg==true)
                {
                  yy_ofs=80;
                }
                sys_key_req(KEY_DIR_4+(shared_data.btl_chr_area[a1]-4),
                  x-((int)((app.btl_chr_scale[a1,0]-1)*(app.btl_chr_width[a1]+x_base)))/2,
                  y-((int)((app.btl_chr_scale[a1,1]-1)*(app.btl_chr_height[a1]+y_base)))/2-(int)(app.btl_chr_pos_ofsz[a1]*90)-yy_ofs,
                  app.btl_chr_width[a1]+x_base+(int)((app.btl_chr_scale[a1,0]-1)*(app.btl_chr_width[a1]+x_base)),
                  app.btl_chr_height[a1]+y_base+(int)((app.btl_chr_scale[a1,1]-1)*(app.btl_chr_height[a1]+y_base)),
                  1,2);
              }
            }
          }

          if(app.btl_pha==7&&target_set_chk(app,a1)==1)
          {
            // (sysTim&7)>>1 steps through 0 to 3 every two frames, so emy_draw_add_cnt pulses
            // 1,2,3,2. It is reset to 0 right after, so later draws are unaffected.
            int[] idxTbl=new int[] {0,1,2,1};
            app.emy_draw_add_cnt=(short)(idxTbl[((app.sysTim&7)>>1)]+1);
            emy_draw_ptn_sub(app,a1,ptn_top,app.btl_chr_img_idx[a1],x,old_y,0,1);
            app.emy_draw_add_cnt=0;
          }

          nor_3d_init(app,0);
        }
        else if((app.btl_chr_flg[a1]&KEY_DIR_20)!=0)
        {
          esc_tim=app.btldeathTime;
          if(app.double_atk_death_time>=0)
          {
            app.btldeathTime=app.double_atk_death_time;
          }

          ofs_x2=emy_draw_rate_get(app,a1);

          app.tex_draw_mode=1;
          // The four listed enemy numbers are not drawn while fading; the timer logic below still
          // runs for them.
          if(app.btl_emy_no[a1-shared_data.btl_ply_max]!=189
            &&app.btl_emy_no[a1-shared_data.btl_ply_max]!=190
            &&app.btl_emy_no[a1-shared_data.btl_ply_max]!=194
            &&app.btl_emy_no[a1-shared_data.btl_ply_max]!=195)
          {
            emy_draw_ptn_sub(app,a1,ptn_top,app.btl_chr_img_idx[a1],x,old_y,0,0);
          }
          app.trans_mode=0;

          // When the death timer runs out, flag bit 32 is cleared. If non_jaaku_mon_chk returns 0,
          // every Transform under the enemy's model moves to layer KEY_DIR_8.
          if(app.btldeathTime<=0)
          {
            app.btl_chr_flg[a1]&=~32;
            if(non_jaaku_mon_chk(app,a1)==0)
            {
              if(GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max]!=null)
              {
                tf=GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max].GetComponentsInChildren<Transform>();
                tf_cnt=tf.Length;
                for(cnt2=0;cnt2<tf_cnt;cnt2++)
                {
                  tf[cnt2].gameObject.layer=KEY_DIR_8;
                }
              }
            }
            app.btldeathTime=0;
          }
          // double_atk_death_time drops by 1 per frame, or by 4 with btl_auto_flg. In auto mode,
          // going negative triggers the same bit-32 and layer cleanup at once.
          if(app.double_atk_death_time>=0)
          {
            app.double_atk_death_time--;

            if(app.btl_auto_flg==true)
            {
              app.double_atk_death_time-=3;
              if(app.double_atk_death_time<0)
              {
                app.btl_chr_flg[a1]&=~32;
                if(non_jaaku_mon_chk(app,a1)==0)
                {
                  if(GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max]!=null)
                  {
                    tf=GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max].GetComponentsInChildren<Transform>();
                    tf_cnt=tf.Length;
                    for(cnt2=0;cnt2<tf_cnt;cnt2++)
                    {
                      tf[cnt2].gameObject.layer=KEY_DIR_8;
                    }
                  }
                }
              }
            }
            app.btldeathTime=(sbyte)esc_tim;
          }
          app.tex_draw_mode=0;
        }
      }

    // For party members and enemies alike, btl_ref_draw_time counts down to zero while flag bit
    // 8192 or flg2 bit 16384 is set.
    if((app.btl_chr_flg[a1]&8192)!=0||(app.btl_chr_flg2[a1]&16384)!=0)
    {
      if(app.btl_ref_draw_time[a1]!=0)
      {
        app.trans_mode=0;
        app.btl_ref_draw_time[a1]--;
      }
    }
  }
  
  // The effect draw request runs only while no battle result is showing.
  if(app.btl_result_flg==false)
  {
    shared_data.draw_3d_flg=0;
    draw_req_effect(3,500);
    shared_data.draw_counter=0;
  }

  // Second pass: an attached effect object follows its character's model while flag bit 4 is set
  // and the phase is neither 6 nor 7; otherwise it is removed with g3d_del_req. Party effects are
  // keyed by model slot, enemy effects by enemy ordinal.
  for(cnt=0;cnt<btl_cnt;cnt++)
  {
    a1=idx_tbl[cnt];
    if(a1<shared_data.btl_ply_max)
    {
      if(app.btl_efe_obj_id[app.scr_hensu[269+a1]]!=null )
      {
        if((app.btl_chr_flg[a1]&4)!=0&&(app.btl_pha!=7)&&(app.btl_pha!=6))
        {
          if(GSYS.cobj_data_obj[0+app.scr_hensu[269+a1]]!=null)
          {
            app.btl_efe_obj_id[app.scr_hensu[269+a1]].transform.position=GSYS.cobj_data_obj[0+app.scr_hensu[269+a1]].transform.position;
          }
          g3d_req(app.btl_efe_obj_id[app.scr_hensu[269+a1]]);
        }
        else
        {
          g3d_del_req(app.btl_efe_obj_id[app.scr_hensu[269+a1]]);
        }
      }
    }
    else
    {
      if(app.btl_efe_obj_id_emy[a1-shared_data.btl_ply_max]!=null )
      {
        if((app.btl_chr_flg[a1]&4)!=0)
        {
          if((app.btl_pha!=7)&&(app.btl_pha!=6))
          {
            if(GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max]!=null)
            {
              app.btl_efe_obj_id_emy[a1-shared_data.btl_ply_max].transform.position=GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max].transform.position;
            }
            g3d_req(app.btl_efe_obj_id_emy[a1-shared_data.btl_ply_max]);
          }
          else
          {
            g3d_del_req(app.btl_efe_obj_id_emy[a1-shared_data.btl_ply_max]);
          }
        }
        else
        {
          g3d_del_req(app.btl_efe_obj_id_emy[a1-shared_data.btl_ply_max]);
        }
      }
    }
  }

  if(app.lboss_gokou_id!=null)
  {
    g3d_req(app.lboss_gokou_id);
  }
  
  if(app.btlemyTime!=0)
  {
    // btlemyTime counts down only while an enemy heads the action queue or other_flg bit 8 is set.
    if(shared_data.btl_act_que_tbl[0]>=shared_data.btl_ply_max||(app.other_flg&8)!=0)
    {
      app.btlemyTime--;

      if(app.btlemyTime==0&&app.btl_com_dat==1)
      {
        for(cnt=0;cnt<app.tag_set_idx_max;cnt++)
        {
          if(app.btl_tag_set_tbl[cnt]!=-1)
          {
            effect=app.btl_tag_set_tbl[cnt];
            break;
          }
        }
      }
    }
  }

  // Target markers show in phase 7, or in phase 6 when skill column 11 is not -2 and column 3 is
  // not 2; otherwise every marker is hidden. This relies on btl_efe_obj_id_tag holding an object
  // for every index below btl_chr_max.
  if((app.btl_pha==7)||(app.btl_pha==6&&skill_data_tbl[app.skillIdxSta][11]!=-2&&skill_data_tbl[app.skillIdxSta][3]!=2))
  {
    for(a1=0;a1<app.btl_chr_max;a1++)
    {
      if(target_set_chk(app,a1)!=0)
      {
        if(a1<shared_data.btl_ply_max)
        {
          if(GSYS.cobj_data_obj[0+app.scr_hensu[269+a1]]!=null)
          {
            app.btl_efe_obj_id_tag[a1].transform.position=GSYS.cobj_data_obj[0+app.scr_hensu[269+a1]].transform.position;
          }
        }
        else
        {
          if(GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max]!=null)
          {
            app.btl_efe_obj_id_tag[a1].transform.position=GSYS.cobj_data_obj[8+a1-shared_data.btl_ply_max].transform.position;
          }

          // Only enemy markers are rescaled, uniformly, by btl_efe_size_get.
          float tag_ofs=btl_efe_size_get(app,a1);
          app.btl_efe_obj_id_tag[a1].transform.localScale=new Vector3(tag_ofs,tag_ofs,tag_ofs);
        }
        app.btl_efe_obj_id_tag[a1].active=true;
      }
      else
      {
        app.btl_efe_obj_id_tag[a1].active=false;
      }
    }
  }
  else
  {
    for(a1=0;a1<app.btl_chr_max;a1++)
    {
      app.btl_efe_obj_id_tag[a1].active=false;
    }
  }

  // Closes the 3D batch opened at the start; the 2D overlays below are drawn after it.
  draw3d_end();
  i3d_flush(app);

  // Party countdowns are drawn only outside phases KEY_DIR_20, 4, 6 and 7, with no start movie,
  // with the scroll settled (offset equal to its _sub value), and while the acting character lacks
  // flag bit 4.
  if(app.btl_pha!=KEY_DIR_20&&app.btl_pha!=4&&app.btl_start_mov==false&&shared_data.btl_scr_ofs_x==shared_data.btl_scr_ofs_x_sub
    &&app.btl_pha!=6&&app.btl_pha!=7&&(app.btl_chr_flg[shared_data.btl_act_que_tbl[0]]&4)==0
    )
  {
    for(a1=0;a1<shared_data.btl_ply_max;a1++)
    {
      if((app.btl_chr_flg[a1]&67108864)!=0&&(app.btl_chr_flg[a1]&18350080)==0&&shared_data.btl_chr_move_x[a1]==0&&shared_data.btl_chr_move_y[a1]==0)
      {
        x1=pos_x_get(app,a1,shared_data.btl_chr_down_x[a1])+shared_data.btl_scr_ofs_x;
        y1=pos_y_get(app,a1,shared_data.btl_chr_down_y[a1]);
        // The value shown is max minus counter for stat slot KEY_DIR_4. Example: max 5 and counter
        // 2 show 3. The x position shifts 7 pixels left per digit to centre the number.
        tme=app.btl_stat_chk_max_cnt[a1][KEY_DIR_4]-app.btl_chr_stat_counter[a1][KEY_DIR_4];

        if(app.fuiuchi_flg==true)
        {
          y1=y1+70;
        }
        else if(app.boss_cam_flg==true)
        {
          y1-=KEY_DIR_28;
        }
        else if(app.big_emy_flg==true)
        {
          y1-=KEY_DIR_ANA_ALL;
        }

        // The member in model slot 5 draws its number KEY_DIR_13 higher.
        if(app.scr_hensu[269+a1]==5)
        {
          y1-=KEY_DIR_13;
        }

        draw_kazu_img_sub(app,tme,1,x1-7*kazu_keta_get(app,tme),y1-app.btl_chr_height[a1],KEY_DIR_28,KEY_DIR_28,0,1,KEY_DIR_1);
      }
    }
  }

  // Living or fading enemies get an HP bar in phase 7, shown when a party member heads the queue
  // or dam_bar_write_flg is set. Otherwise they get the same countdown as the party, under
  // matching phase conditions.
  for(a1=shared_data.btl_ply_max;a1<app.btl_chr_max;a1++)
  {
    if(app.btl_start_mov==false)
    {
      if(app.btl_chr_hp[a1]>0||(app.btl_chr_flg[a1]&KEY_DIR_20)!=0)
      {
        if(app.btl_pha==7)
        {
          if(shared_data.btl_act_que_tbl[0]<shared_data.btl_ply_max||app.dam_bar_write_flg[a1-shared_data.btl_ply_max]==true)
          {
            emy_hp_bar_draw(app,a1,shared_data.btl_chr_down_x[a1],shared_data.btl_chr_down_y[a1]-(int)(app.btl_chr_pos_ofsz[a1]*90));
          }
        }
        else
        {

          if((app.btl_chr_flg[a1]&67108864)!=0&&(app.btl_chr_flg[a1]&1048576)==0&&app.btl_pha!=KEY_DIR_20&&app.btl_pha!=4&&shared_data.btl_scr_ofs_x==shared_data.btl_scr_ofs_x_sub
            &&app.btl_pha!=6&&app.btl_pha!=7
            )
          {
            x1=shared_data.btl_chr_down_x[a1]-((app.btl_chr_width[a1]>>1)*emy_draw_rate_get(app,a1)/100)+shared_data.btl_chr_move_x[a1]+shared_data.btl_scr_ofs_x
              +btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[a1]][0];

            y1=shared_data.btl_chr_down_y[a1]-(app.btl_chr_height[a1]*emy_draw_rate_get(app,a1)/100)+shared_data.btl_chr_move_y[a1]
              +btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[a1]][1]+KEY_DIR_12;

            tme=app.btl_stat_chk_max_cnt[a1][KEY_DIR_4]-app.btl_chr_stat_counter[a1][KEY_DIR_4];
            draw_kazu_img(app,tme,1,x1-7*kazu_keta_get(app,tme)+(btl_mon_tap_aera_ofs_tbl[app.btl_chr_img_no[a1]][2]>>1),y1,0,1);
          }
        }
      }
    }
  }
  tag_sel_draw(app);
  // Restores the horizontal screen offset for the remaining overlays.
  set_draw_ofs(screen_ofx,0);

  if(app.btl_pha==4)
  {
    switch(app.btl_effect)
    {
    // Case 24 counts btlaniTime down unless bikubiku_flg is set. At zero the phase moves to 5, or
    // to 2 when btl_ranaway_flg is set.
    case 24:

      if(app.btlaniTime!=0)
      {
        if(app.bikubiku_flg==0)
        {
          app.btlaniTime--;
        }
      }

      if(app.btlaniTime<=0)
      {
        if(app.btl_ranaway_flg==false)
        {
          app.btl_pha=5;
        }
        else
        {
          app.btl_pha=2;
        }
      }
      break;
    case 20:
    case 13:
    case 14:
      // Once btl_acm_mov_wait is zero, btl_efe_draw runs for each target. ret counts the targets
      // drawn without other_flg bit 8, or those matching btl_counter_use_idx.
      if(app.btl_acm_mov_wait==0)
      {
        ret=0;
        for(i=0;i<app.tag_set_idx_max;i++)
        {
          if(app.btl_tag_set_tbl[i]!=-1)
          {
            old_tag=app.Attack_Target;
            effect=app.Attack_Target=app.btl_tag_set_tbl[i];
            // With other_flg bit 8 and one of these weapon ids, the effect replays for every enemy
            // passing zen_tag_chk. The queue head is temporarily set to that enemy. The column
            // test (area-4)%3 is used, so areas 4 and 7 share column 0; the comparison is made
            // against the Attack_Target value held before this iteration.
            if((app.other_flg&8)!=0&&(chr_wep_chk(app,app.Attack_Target,83)!=0||chr_wep_chk(app,app.Attack_Target,104)!=0))
            {
              old_que=shared_data.btl_act_que_tbl[0];
              for(a3=shared_data.btl_ply_max;a3<app.btl_chr_max;a3++)
              {
                if(((shared_data.btl_chr_area[old_tag]-4)%3)==((shared_data.btl_chr_area[a3]-4)%3)&&zen_tag_chk(app,a3)!=0)
                {
                  shared_data.btl_act_que_tbl[0]=(short)a3;
                  btl_efe_draw(app,effect);
                  app.Attack_Target=(short)old_tag;
                }
              }
              // The queue head is put back after the replays, so later code sees the original
              // actor.
              shared_data.btl_act_que_tbl[0]=(short)old_que;
            }
            else if((app.other_flg&8)!=0&&(chr_wep_chk(app,app.Attack_Target,107)!=0||chr_wep_chk(app,app.Attack_Target,125)!=0||chr_wep_chk(app,app.Attack_Target,167)!=0))
            {
              old_que=shared_data.btl_act_que_tbl[0];
              for(a3=shared_data.btl_ply_max;a3<app.btl_chr_max;a3++)
              {
                if(zen_tag_chk(app,a3)!=0)
                {
                  shared_data.btl_act_que_tbl[0]=(short)a3;
                  btl_efe_draw(app,effect);
                  app.Attack_Target=(short)old_tag;
                }
              }
              shared_data.btl_act_que_tbl[0]=(short)old_que;
            }
            else if((app.other_flg&8)!=0&&(chr_wep_chk(app,app.Attack_Target,123)!=0||chr_wep_chk(app,app.Attack_Target,146)!=0))
            {
              old_que=shared_data.btl_act_que_tbl[0];
              for(a3=shared_data.btl_ply_max;a3<app.btl_chr_max;a3++)
              {
                // For these weapon ids, only enemies whose btl_chr_pos is 0 get the replay.
                if(shared_data.btl_chr_pos[a3]==0&&zen_tag_chk(app,a3)!=0)
                {
                  shared_data.btl_act_que_tbl[0]=(short)a3;
                  btl_efe_draw(app,effect);
                  app.Attack_Target=(short)old_tag;
                }
              }
              shared_data.btl_act_que_tbl[0]=(short)old_que;
            }
            else
            {
              btl_efe_draw(app,effect);
            }

            if((app.other_flg&8)==0||app.Attack_Target==app.btl_counter_use_idx)
            {
              ret++;
            }

            if((app.other_flg&8)!=0&&app.Attack_Target==app.btl_counter_use_idx)
            {
              if(chr_wep_chk(app,shared_data.btl_act_que_tbl[0],83)!=0||chr_wep_chk(app,shared_data.btl_act_que_tbl[0],104)!=0
                ||chr_wep_chk(app,shared_data.btl_act_que_tbl[0],107)!=0
                ||chr_wep_chk(app,shared_data.btl_act_que_tbl[0],123)!=0
                ||chr_wep_chk(app,shared_data.btl_act_que_tbl[0],125)!=0
                ||chr_wep_chk(app,shared_data.btl_act_que_tbl[0],146)!=0
                ||chr_wep_chk(app,shared_data.btl_act_que_tbl[0],167)!=0
                )
              {
                // With the counter target and a queue head holding any of these weapons,
                // Attack_Target is restored and the remaining targets are skipped.
                app.Attack_Target=(short)old_tag;break;
              }
            }
          }
        }

        // When no target counted: with bit 8, the first party member with positive hp_write
        // becomes the counter index and target; without it, the phase moves to KEY_DIR_20.
        if(ret==0)
        {
          if((app.other_flg&8)!=0)
          {
            for(a3=0;a3<shared_data.btl_ply_max;a3++)
            {
              if(app.btl_chr_hp_write[a3]>0)
              {
                app.btl_counter_use_idx=(short)a3;
                app.Attack_Target=(short)a3;
                break;
              }
            }
          }
          else
          {
            app.btl_pha=KEY_DIR_20;
            app.atk_hit_draw_flg=false;
            app.atk_hit_draw_flg2=false;
          }
        }
        else
        {
          app.atk_hit_draw_flg=false;
          app.atk_hit_draw_flg2=false;
        }

        // For effect 14, once the phase has just become KEY_DIR_20 and other_flg lacks the
        // KEY_DIR_4 bit, the actor gets a first animation. Its second animation depends on status
        // bits 0x3F00 or HP below a fifth of its maximum.
        if(app.btl_effect==14)
        {
          if(app.btl_pha==KEY_DIR_20&&(app.other_flg&KEY_DIR_4)==0)
          {
            btl_animation_req(app.scr_hensu[269+shared_data.btl_act_que_tbl[0]],KEY_DIR_11,0.05f,1);

            if((app.btl_chr_stat[shared_data.btl_act_que_tbl[0]]&16128)!=0||app.btl_chr_hp[shared_data.btl_act_que_tbl[0]]<(app.btl_chr_hp_max[shared_data.btl_act_que_tbl[0]]/5)
              )
            {
              btl_animation_req(app.scr_hensu[269+shared_data.btl_act_que_tbl[0]],KEY_DIR_1,0,2);
            }
            else
            {
              btl_animation_req(app.scr_hensu[269+shared_data.btl_act_que_tbl[0]],1,0.0f,2);
            }

            obj_ani_end_set(app,KEY_DIR_10,0+app.scr_hensu[269+shared_data.btl_act_que_tbl[0]],3);
          }
        }

      }
      else
      {
        // While counting down btl_acm_mov_wait, reaching zero sets not_flip_cnt to 2.
        app.btl_acm_mov_wait--;
        if(app.btl_acm_mov_wait==0)
        {
          shared_data.not_flip_cnt=2;
        }
      }
      break;
    case 21:
      if(app.btlaniTime!=0)
      {
        // 0.041666668 is 1/24, so each frame elapsed since KEY_DIR_12 lowers alpha by 1/12.
        // Example: 6 frames elapsed give 1-12/24 = 0.5; the clamp keeps it at or above 0.
        ratio=1.0f-(0.041666668f*((KEY_DIR_12-app.btlaniTime)*2));
        if(ratio<0)
        {
          ratio=0.0f;
        }
        if(app.btl_all_esc_flg==false)
        {
          g3d_col_set_chr(app,shared_data.btl_act_que_tbl[0],app.btl_chr_col[shared_data.btl_act_que_tbl[0],0],
            app.btl_chr_col[shared_data.btl_act_que_tbl[0],1],
            app.btl_chr_col[shared_data.btl_act_que_tbl[0],2],
            ratio,
            0);
          // Flag bit 8 is set on every fading enemy.
          app.btl_chr_flg[shared_data.btl_act_que_tbl[0]]|=8;
        }
        else
        {
          for(a3=shared_data.btl_ply_max;a3<app.btl_chr_max;a3++)
          {
            if(app.btl_chr_hp[a3]>0)
            {
              g3d_col_set_chr(app,a3,
              app.btl_chr_col[a3,0],
              app.btl_chr_col[a3,1],
              app.btl_chr_col[a3,2],
              ratio,
              0);
              app.btl_chr_flg[a3]|=8;
            }
          }
        }
      }
      else
      {
        // At zero, the escaping enemy (or all living enemies when btl_all_esc_flg is set) is
        // removed. HP, flags and stats are cleared, flg2 keeps only the bits in 0x5400400, and the
        // front or back counter is decremented by btl_chr_pos. It is also removed from the queue,
        // and btl_mst_max and btl_chr_death are updated.
        if(app.btlaniTime==0)
        {
          if(app.btl_all_esc_flg==false)
          {
            area_data_del(app,shared_data.btl_act_que_tbl[0]);
            app.btl_chr_hp[shared_data.btl_act_que_tbl[0]]=0;
            app.btl_chr_hp_write[shared_data.btl_act_que_tbl[0]]=0;
            app.btl_chr_flg[shared_data.btl_act_que_tbl[0]]=0;
            app.btl_chr_flg2[shared_data.btl_act_que_tbl[0]]&=0x5400400;
            app.btl_chr_stat[shared_data.btl_act_que_tbl[0]]=0;
            app.btl_chr_alpha[shared_data.btl_act_que_tbl[0]]=0;
            g3d_col_set_chr(app,shared_data.btl_act_que_tbl[0],app.btl_chr_col[shared_data.btl_act_que_tbl[0],0],
              app.btl_chr_col[shared_data.btl_act_que_tbl[0],1],
              app.btl_chr_col[shared_data.btl_act_que_tbl[0],2],
              0,
              0);

            if(shared_data.btl_chr_pos[shared_data.btl_act_que_tbl[0]]==0)
            {
              app.forward_cnt--;
            }
            else
            {
              app.back_cnt--;
            }
            btl_emy_pos_chg_chk(app);
            btl_que_chr_del(app,shared_data.btl_act_que_tbl[0]);
            app.btl_mst_max--;

            app.btl_chr_death++;

            // When only takara_num enemies remain, the phase becomes 5, and the break leaves the
            // case before dam_bar_write_flg is cleared.
            if(((app.btl_mst_max-app.takara_num)==0))
            {
              app.btl_pha=5;
              app.other_flg|=KEY_DIR_4;
              break;
            }
            else
            {
              app.btl_pha=1;
            }
          }
          else
          {
            for(a3=shared_data.btl_ply_max;a3<app.btl_chr_max;a3++)
            {
              if(app.btl_chr_hp[a3]>0)
              {
                area_data_del(app,a3);
                app.btl_chr_hp[a3]=0;
                app.btl_chr_hp_write[a3]=0;
                app.btl_chr_flg[a3]=0;
                app.btl_chr_flg2[a3]&=0x5400400;
                app.btl_chr_stat[a3]=0;

                if(shared_data.btl_chr_pos[a3]==0)
                {
                  app.forward_cnt--;
                }
                else
                {
                  app.back_cnt--;
                }
                btl_emy_pos_chg_chk(app);
                btl_que_chr_del(app,a3);
                app.btl_mst_max--;

                app.btl_chr_death++;

                app.btl_chr_alpha[a3]=0;
                g3d_col_set_chr(app,a3,
                  app.btl_chr_col[a3,0],
                  app.btl_chr_col[a3,1],
                  app.btl_chr_col[a3,2],
                  0,
                  0);
              }
            }
            // After an all-escape, the phase becomes 5, takara_num is zeroed and takara_op_end is
            // set.
            app.btl_pha=5;
            app.btl_all_esc_flg=false;
            app.takara_op_end=true;
            app.takara_num=0;
          }
          for(a3=shared_data.btl_ply_max;a3<app.btl_chr_max;a3++)
          {
            app.dam_bar_write_flg[a3-shared_data.btl_ply_max]=false;
          }
        }
      }
      break;
    default:
      ret=0;

      // Targets are processed only while the low two bits of btl_moji_flg are clear. dmy keeps the
      // last nonzero skill_effect_draw_end result and picks the sound: 1 plays KEY_DIR_14, 2 plays
      // KEY_DIR_10, 3 plays KEY_DIR_11.
      if((app.btl_moji_flg&3)==0)
      {
        dmy=0;
        cnt=0;
        for(i=0;i<app.tag_set_idx_max;i++)
        {
          if(app.btl_tag_set_tbl[i]!=-1)
          {
            effect=app.Attack_Target=app.btl_tag_set_tbl[i];
            ret=skill_effect_draw_end(app,app.Attack_Target);
            if(ret!=0)
            {
              dmy=ret;
            }
            cnt++;
          }
        }
        if(cnt==0)
        {
          // Short-circuit evaluation keeps battle_efe_idx -1 from indexing efe_buff_data_efe_no.
          if(app.battle_efe_idx==-1||shared_data.efe_buff_data_efe_no[app.battle_efe_idx]==-1)
          {
            app.btl_pha=KEY_DIR_20;
          }
        }
      }
      
      if(dmy==1)
      {
        snd_req_sub(app,KEY_DIR_14,1);
      }
      else if(dmy==2)
      {
        snd_req_sub(app,KEY_DIR_10,1);
      }
      else if(dmy==3)
      {
        snd_req_sub(app,KEY_DIR_11,1);
      }
      dmy=ret=0;
      break;
    }
  }
  else if(app.btl_pha==KEY_DIR_21)
  {
    // In phase KEY_DIR_21, stat_chg_draw runs for each target that fails ace_shade_chk. When none
    // is drawn, the phase moves to KEY_DIR_20.
    ret=0;
    app.damage_wait=0;

    for(i=0;i<app.tag_set_idx_max;i++)
    {
      if(app.btl_tag_set_tbl[i]!=-1)
      {
        if(ace_shade_chk(app,app.btl_tag_set_tbl[i])==0)
        {
          stat_chg_draw(app,app.btl_tag_set_tbl[i],app.btl_chr_drain_damage[app.btl_tag_set_tbl[i]]);
          ret++;
        }
      }
    }

    if(app.btl_move_wait<=0)
    {
      app.btlaniTime--;
    }

    if(ret==0)
    {
      app.btl_pha=KEY_DIR_20;
    }
  }
  else
  {
    if(shared_data.btl_scr_ofs_x==0)
    {
      // The loop leaves a1 at 6 only when all six icon timers are zero, so the icons are drawn
      // only if some timer is running and the scroll offset is 0.
      for(a1=0;a1<6;a1++)
      {
        if(app.stat_icon_draw_time[a1]!=0)
        {
          break;
        }
      }

      if(a1!=6)
      {
        set_draw_ofs(0,0);
        btl_stat_ptn_draw(app,1);
        set_draw_ofs(screen_ofx,0);
      }
    }
  }

  // Damage pass: for each living character with a pending request (a matching req_dam_tbl entry
  // whose column 2 or num is nonzero), the target is redirected to the actor when reflect_chk
  // applies.
  if(app.dam_ani_time!=0)
  {
    gb_3d_init(app,1);

    for(a1=0;a1<app.btl_chr_max;a1++)
    {
      if(app.btl_chr_hp[a1]>0)
      {
        for(cnt=0;cnt<app.dam_req_idx_max;cnt++)
        {
          if(a1==app.req_dam_tbl[cnt][0]&&(app.req_dam_tbl[cnt][2]!=0||app.req_dam_tbl_num[cnt]!=0))
          {
            break;
          }
        }

        if(cnt!=app.dam_req_idx_max)
        {
          tag=a1;

          if(reflect_chk(app,tag)!=0)
          {
            tag=shared_data.btl_act_que_tbl[0];
          }

          if((app.btl_com_dat!=1)&&(ace_shade_chk(app,tag)==0))
          {
            // The hit sound plays at dam_ani_time 3, or at 4 in auto mode, unless btl_com_dat is 1
            // or ace_shade_chk is nonzero.
            if((app.dam_ani_time==3)||((app.btl_auto_flg==true)&&(app.dam_ani_time==4)))
            {
              snd_req_sub(app,KEY_DIR_14,1);
            }
          }

          // A party-side target zeroes dam_ani_time immediately, so that frame ends the animation.
          if(tag<shared_data.btl_ply_max)
          {
            app.dam_ani_time=0;
          }
        }
      }
    }

    i3d_flush(app);
    if(app.dam_ani_time>0)
    {
      app.dam_ani_time--;
    }

    if(app.btl_auto_flg==true)
    {
      app.dam_ani_time=0;
    }
  }
  if(app.btl_pha==4||app.btl_pha==KEY_DIR_18)
  {
    // Timers in phases 4 and KEY_DIR_18 advance unless btlemyTime is still running for an enemy
    // actor with effect KEY_DIR_12 outside auto mode. atk_btl_wait drains first.
    if(app.btlemyTime==0||shared_data.btl_act_que_tbl[0]<shared_data.btl_ply_max||app.btl_effect!=KEY_DIR_12||app.btl_auto_flg==true)
    {
      if(app.atk_btl_wait!=0)
      {
        app.atk_btl_wait--;
      }
      else
      {
        if(app.btlaniTime>0&&app.btl_move_wait<=0)
        {
          app.btlaniTime--;
          if(app.kaiwa_flg==true)
          {
            if(app.btl_auto_flg==true)
            {
              app.btlaniTime--;
            }

            // Since && binds tighter than ||, the skip fires either on a SELECT trigger at least
            // 10 frames after startbtlaniTime, or whenever btlaniTime has gone negative.
            if((app.startbtlaniTime-app.btlaniTime>=10)&&(shared_data.joyTrg&_KEY_DIR_SELECT)!=0||app.btlaniTime<0)
            {
              app.btlaniTime=0;
            }
          }
        }

        // btlaniTime2 counts down and stops at -1.
        if(app.btlaniTime2>-1)
        {
          app.btlaniTime2--;
        }
      }
    }
  }
  if(app.skl_combo_draw_num>1)
  {
    draw_ptn(app,81,178-disp_size_ofs,59);
    // Each digit beyond the first moves the combo number 8 pixels left. Example: 12 has two
    // digits, so x is 150-disp_size_ofs.
    draw_btl_kazu_img(app,app.skl_combo_draw_num,1,158-(kazu_keta_get(app,app.skl_combo_draw_num)-1)*8-disp_size_ofs,KEY_DIR_ANA_ALL,2,1,0);
  }

  for(cnt=0;cnt<3;cnt++)
  {
    if(cam_flush_flg[cnt]==true)
    {
      // Every fourth tick of a flash slot fills the screen with its colour and uses up one count.
      // Red is shifted by KEY_DIR_4, green by 8 and blue not at all.
      if(cam_flush_tim[cnt]%4==0)
      {
        __setColor(app,(((int)(255.0f*cam_flush_col[cnt].r))<<KEY_DIR_4)
        |(((int)(255.0f*cam_flush_col[cnt].g))<<8)
        |((int)(255.0f*cam_flush_col[cnt].b)));

        _fillRect(-screen_ofx,0,screen_width,640);

        cam_flush_num[cnt]--;
      }
      // When the count reaches zero the slot turns off without advancing its tick.
      if(cam_flush_num[cnt]!=0)
      {
        cam_flush_tim[cnt]++;
      }
      else
      {
        cam_flush_flg[cnt]=false;
      }
    }
  }

  // The queue movement check stops once the result screen starts.
  if(app.result_start_flg==false)
  {
    que_tbl_move_chk(app,0);
  }

  // Counting tag_area_draw_wait down here delays phase 7 tap-area registration by that many
  // frames.
  if(app.tag_area_draw_wait>0)
  {
    app.tag_area_draw_wait--;
  }
}
}
