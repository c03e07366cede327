public partial class gameSystem {
    /// <summary>
    /// Runs every frame for a two-stage picker. With genFlg 0 the cursor selOpt moves over mnuMax
    /// destinations. With genFlg 1 a two-option prompt uses selAsk. Input waits until genCnt has
    /// counted down to zero. Once efe_draw_flg is nonzero, input is ignored and the running effect
    /// is advanced until it reports completion, and only then is the warp applied.
    /// </summary>
    private void menu_item_warp_ctrl( GameLib app )
    {
    	int si, u1 = 0;
    	
    	// Each frame that genCnt is nonzero it drops by one (else branch at the bottom), so a
    	// value of 3 blocks input for three frames.
    	if( app.genCnt == 0 ){
    	  if(app.efe_draw_flg==0) {
    	    // Direct index keys count only while none of the joyCnt bits in mask 1225 are held.
    	    if((app.joyCnt & 1225L)==0){
    	      if(app.genFlg==0) {
    	        // A direct pick on a different entry moves the cursor. A pick on the entry already
    	        // highlighted sets u1 = 1, which the block below treats as a confirm.
    	        if((shared_data.joyTrg&1099511623680L)!=0){
    	          si = get_sc_key_idx(shared_data.joyTrg&1099511623680L);
    	          if(app.selOpt != si){
    	            app.selOpt = si;
    	            sel_ctrl_init( app, 1, app.selOpt, app.mnuMax );
    	            if(touch_mode==0){
    	              snd_req_sub( app, KEY_DIR_3, 1 );
    	            }else{
    	              // In touch mode a tap on a new entry moves the cursor and confirms it in the
    	              // same frame, with no move sound.
    	              u1 = 1;
    	            }
    	          }else{
    	            u1 = 1;
    	          }
    	        }
    	      }else{
    	        // The prompt stage uses the same pick-or-confirm logic with its own two-key mask
    	        // and a range of 2.
    	        if((shared_data.joyTrg&12288L)!=0){
    	          si = get_sc_key_idx(shared_data.joyTrg&12288L);
    	          if( app.selAsk != si ) {
    	            app.selAsk = si;
    	            sel_ctrl_init( app, 1, app.selAsk, 2 );
    	            if(touch_mode==0){
    	              snd_req_sub( app, KEY_DIR_3, 1 );
    	            }else{
    	              u1 = 1;
    	            }
    	          }else{
    	            u1 = 1;
    	          }
    	        }
    	      }
    	    }
    	    // Confirming from the destination stage opens the prompt with selAsk reset to 0.
    	    // Confirming from the prompt clears genFlg. Option 0 then starts effect 14, while any
    	    // other option puts the cursor back on the destination list at the old selOpt.
    	    if( (shared_data.joyTrg&_KEY_DIR_SELECT)!=0 || u1 != 0 ){
    	    	snd_req_sub( app, KEY_DIR_4, 1 );
    	        if(app.genFlg==0) {
    	          app.genFlg = 1;
    	          app.selAsk = 0;
    	          sel_ctrl_init( app, 1, app.selAsk, 2 );
    	        }else{
    	          app.genFlg = 0;
    	          if(app.selAsk==0){
    	            efe_set( app, 14, 10, 0, 0, 0 );
    	            app.sftKeyChg = 0;
    	          }else{
    	            sel_ctrl_init( app, 1, app.selOpt, app.mnuMax );
    	          }
    	        }
    	    }else if(u1==0){
    	      if(app.genFlg==0) {
    	        app.selOpt = sel_ctrl( app );
    	      }else{
    	        app.selAsk = sel_ctrl( app );
    	      }
    	    }
    	  }else{
    	    // Bit 0x80 of efe_draw_flg marks the end of the effect. Until it is set, this branch
    	    // only calls disp_efe_ctrl.
    	    disp_efe_ctrl( app );
    	    if( (app.efe_draw_flg&0x80)!=0 ) {
    	      app.efe_draw_flg = 0;
    	      item_chk( app, app.use_item_num, 0 );
    	      kill_menu_ret_all( app );
    	      shared_data.gamPha = 11;
    	      // The jump tables are indexed by the item id stored in shop_item_list at selOpt, not
    	      // by selOpt itself. Each cell is scaled by 60, so a cell of 12 gives 720.
    	      app.worpPosX = (int)map_jump_pos_tbl[(int)app.shop_item_list[app.selOpt]][0]*60;
    	      app.worpPosY = (int)map_jump_pos_tbl[(int)app.shop_item_list[app.selOpt]][1]*60;
    	      app.worpMuki = 3;
    	      app.scr_hensu[260] = 0;
    	      app.worpMap = 0;
    	      app.worpFlg = 2;
    	      app.scr_hensu[6] = 6;
    	      efe_set( app, KEY_DIR_1, 10, 0, 0, 0 );
    	      app.map_effect_mode = 2;
    	      // If scr_flg[3] is set or scr_flg[9] is 1, the ship-table position is written in one
    	      // chained assignment to scr_hensu 253/254, to gchr slot 1 and to the player slot.
    	      if(app.scr_flg[3] != 0 ||app.scr_flg[9] == 1) {
    	        app.scr_flg[1] = 3;
    	        app.scr_flg[3] = 1;
    	        app.scr_hensu[253] = app.gchr_x[1] = app.gchr_x[app.plyIdx] = (short)(ship_jump_pos_tbl[(int)app.shop_item_list[app.selOpt]][0]*60);
    	        app.scr_hensu[254] = app.gchr_y[1] = app.gchr_y[app.plyIdx] = (short)(ship_jump_pos_tbl[(int)app.shop_item_list[app.selOpt]][1]*60);
    	      }
    	      // The same move applies to slot 2 from the air-ship table, stored in scr_hensu
    	      // 93/94. This block runs after the ship block, so when both conditions hold the
    	      // player slot ends with the air-ship position.
    	      if(app.scr_flg[58] != 0 ||app.scr_flg[9] == 2 ||app.scr_flg[9] == 3 ||app.scr_flg[9] == 4) {
    	        app.air_ship_addy = 0;
    	        app.air_ship_ofy = 0;
    	        app.scr_flg[2] = 3;
    	        app.scr_flg[58] = 1;
    	        app.scr_hensu[93] = app.gchr_x[2] = app.gchr_x[app.plyIdx] = (short)(air_ship_jump_pos_tbl[(int)app.shop_item_list[app.selOpt]][0]*60);
    	        app.scr_hensu[94] = app.gchr_y[2] = app.gchr_y[app.plyIdx] = (short)(air_ship_jump_pos_tbl[(int)app.shop_item_list[app.selOpt]][1]*60);
    	      }
    	      // scr_flg[9] is cleared only after both checks have read it.
    	      app.scr_flg[9] = 0;
    	      app.scr_flg[65] = 0;
    	      shared_data.key_spr_not_draw = 0;
    	    }
    	  }
    	}else{
    	  app.genCnt -= 1;
    	}
    }
    /*============================================================*/
    private void menu_item_warp_ret( GameLib app )
    {
    	// Back action: in the destination stage it deletes image 1, clears mnuFlg bit 0x100000,
    	// resets use_item_num and closes the menu. In the prompt stage it only returns to the
    	// destination list, keeping selOpt.
    	if(app.genFlg==0) {
    	  image_delete( app, 1 );
    	  shared_data.mnuFlg &= ~0x100000;
    	  app.use_item_num = -1;
    	  kill_menu();
    	}else{
    	  app.genFlg = 0;
    	  sel_ctrl_init( app, 1, app.selOpt, app.mnuMax );
    	}
    }
    
    /*============================================================*/
    private void menu_stat_init( GameLib app )
    {
    	int r0;
    	
    	// Works in two calls. The first call, with show_chr_sel 0, only sets show_chr_sel and
    	// starts a member chooser over player_max with the cursor on show_chr. A later call with
    	// show_chr_sel nonzero builds the status menu.
    	if( app.show_chr_sel == 0 ){
    	  app.sftKeyChg = 3;
    	  app.sftKeyChg2 = 0;
    	  app.show_chr_sel = 1;
    	  shared_data.mnuFlg &= ~0x10;
    	  sel_ctrl_sub_init( app, 1, app.show_chr, app.player_max, 1, 1 );
    	  
    	}else{
    	  // scr_hensu[269 + slot] maps a party slot to a character id. That id is the offset into
    	  // every per-character block read by the draw code.
    	  r0 = app.scr_hensu[269+app.show_chr];
    	  app.selGrp = 0;
    	  app.genCnt = 0;
    	  app.sub_cock_draw_cancel_flg = 1;
    	  menu_stat_img_set( app, r0 );
    	  app.menu_title_mode = 0;
    	  app.menu_title = ( japan ) ? "STATUS" : "Status";
    	  // The three delegates registered here become the per-frame control, draw and back
    	  // handlers of the new menu.
    	  add_menu( new Delegate(menu_stat_ctrl), new Delegate(menu_stat_draw), new Delegate(menu_stat_ret) );
    	}
    }
    
    /*============================================================*/
    private void menu_stat_ctrl( GameLib app )
    {
    	int si, up, u1 = 0;
    	
    	// The whole control step is skipped while scr_hensu[305] is 1.
    	if(app.scr_hensu[305]!=1) {
    	  // genCnt climbs in steps of 8 and stops once it is not below 100: 0, 8, … 96, 104. A
    	  // member switch resets it to 0.
    	  if( app.genCnt<100 ) app.genCnt += 8;
    	  
    	  // show_skill_flg 0 is the status page, where selSys picks one of two buttons. Nonzero is
    	  // the list page opened from that button.
    	  if( app.show_skill_flg==0 ){
    	    if((app.joyCnt & 1225L)==0){
    	      // u1 carries this frame's touch result: 1 confirms the current button, 2 switches to
    	      // the previous member and 3 switches to the next one.
    	      if((shared_data.joyTrg&12288L)!=0){
    	        si = get_sc_key_idx(shared_data.joyTrg&12288L);
    	        if( si != app.selSys ){
    	          app.selSys = si;
    	          if(touch_mode==0){
    	            snd_req_sub( app, KEY_DIR_3, 1 );
    	          }else{
    	            u1 = 1;
    	          }
    	        }else{
    	          u1 = 1;
    	        }
    	      }else if((shared_data.joyTrg&_KEY_DIR_SC_UP)!=0){
    	        u1 = 2;
    	      }else if((shared_data.joyTrg&_KEY_DIR_SC_DN)!=0){
    	        u1 = 3;
    	      }
    	    }
    	    // Ignored while item_chg_flg is set. joyCnt bits 9 toggle selSys with & 1, so 0
    	    // becomes 1 and 1 becomes 0. Other moves change member only if the party has more than
    	    // one.
    	    if(app.item_chg_flg == 0 && ( (app.joyCnt & DEF_KEY_MOVE) != 0 || u1>=2)){
    	        if( (app.joyCnt & 9L)!=0 ){
    	          snd_req_sub( app, KEY_DIR_3, 1 );
    	          app.selSys = (app.selSys + 1) & 0x1;
    	        }else if(player_num_get(app)>1){
    	          snd_req_sub( app, KEY_DIR_3, 1 );
    	          if((app.joyCnt&128L)!=0 || u1==2) {
    	            // The index wraps: with 3 members, 0 stepping back gives -1 + 3 = 2, and 2
    	            // stepping forward gives 3 - 3 = 0.
    	            app.show_chr--;
    	            if(app.show_chr<0){
    	              app.show_chr += (sbyte)player_num_get(app);
    	            }
    	          }else if((app.joyCnt&64L)!=0 || u1==3) {
    	            app.show_chr++;
    	            if(app.show_chr>=player_num_get(app)){
    	              app.show_chr -= (sbyte)player_num_get(app);
    	            }
    	          }
    	          menu_stat_img_set( app, app.scr_hensu[269+app.show_chr] );
    	          app.genCnt = 0;
    	        }
    	    }else if( (shared_data.joyTrg&_KEY_DIR_SELECT)!=0 || u1 == 1){
    	        app.show_skill_flg = 1;
    	        snd_req_sub( app, KEY_DIR_4, 1 );
    	        app.itemIdx = 0;
    	        app.itemIdxSta = 0;
    	        app.selGrp = 0;
    	        app.have_item_list_max = 0;
    	        if( app.selSys==0 ){
    	          app.menu_title_mode = 0;
    	          app.menu_title = ( japan ) ? "ENERGI" : "Energi";
    	          use_skill_list_set( app, 7, app.scr_hensu[269+app.show_chr], 2 );
    	        }else{
    	          app.menu_title_mode = 0;
    	          app.menu_title = ( japan ) ? "BREAK SKILL" : "Break Skill";
    	          use_skill_list_set( app, 7, app.scr_hensu[269+app.show_chr], 3 );
    	        }
    	        // Image slot 12 loaded here is deleted by menu_stat_ret when leaving the list
    	        // page.
    	        image_ptn_set_name_png( app, "set", 12, null, -1, 9, -1 );
    	    }
    	  }else{
    	    // Direct keys index the visible rows, so itemIdxSta is added: with itemIdxSta 7 and
    	    // key index 2, itemIdx becomes 9. Page keys move by KEY_DIR_16 rows, bounded by
    	    // have_item_list_max.
    	    if((app.joyCnt & 1225L)==0) {
    	      if((shared_data.joyTrg&1099511623680L)!=0){
    	      	si = app.itemIdxSta+get_sc_key_idx(shared_data.joyTrg&1099511623680L);
    	        if(app.itemIdx!=si){
    	          app.itemIdx = si;
    	          snd_req_sub( app, KEY_DIR_3, 1 );
    	        }
    	      }else if((shared_data.joyTrg&_KEY_DIR_SC_UP)!=0) {
    	        snd_req_sub( app, KEY_DIR_3, 1 );
    	        menu_page_up( ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, KEY_DIR_16 );
    	      }else if((shared_data.joyTrg&_KEY_DIR_SC_DN)!=0) {
    	        snd_req_sub( app, KEY_DIR_3, 1 );
    	        menu_page_down( ref app.itemIdxSta, ref app.itemIdx, app.have_item_list_max, KEY_DIR_16 );
    	      }
    	    }
    	    // u1 is assigned only on the status page, so on the list page this cursor step runs
    	    // every frame.
    	    if(u1==0){
    	      si = app.itemIdxSta;
    	      item_csr_ctrl2( app, 4, app.have_item_list_max, 7 );
    	    }
    	  }
    	}
    }
    
    /*============================================================*/
    private void menu_stat_draw( GameLib app )
    {
    	// Draws either the status page (portrait, stats, skill levels, attack and defense totals,
    	// equipment, the two buttons and member arrows) or, on the list page, only chr_skill_draw.
    	int i, j, r0, r1, r2, r3;
    	
    	// Portrait pattern ids by portrait index. The portrait is bottom-aligned at y = 640 minus
    	// the pattern height.
    	int[] ar0 = {
    	  560, 590, 662, 692, 722, 752, 810
    	};
    	// Each row holds three scr_hensu base offsets. The row's value is the sum at those bases
    	// plus the character id, capped at 9999.
    	int[][] aar0 = {
    	  new int[]{ 474, 562, 928 },
    	  new int[]{ 490, 570, 936 },
    	  new int[]{ 498, 586, 952 },
    	  new int[]{ 506, 578, 944 }
    	};
    	// Per entry: pattern id, level base and value base. Row i is also picked by scr_hensu[872
    	// + id*3] for the icon at 705,284, so that value must be 0 to 2.
    	int[][] aar1 = {
    	  new int[]{ 160, 896, 426 },
    	  new int[]{ 161, 904, 434 },
    	  new int[]{ 162, 912, 442 }
    	};
    	int[] ssp0 = {
    	  200, 109, 202, 203
    	};
    	string[] strs0 = {
    	  "武\u3000器", "防\u3000具", "装\u3000飾", "その他"
    	};
    	string[] strs1 = {
    	  "Weapon", "Armor", "Accessory", "Other"
    	};
    	// Id range bounds per equipment row: row 0 accepts 70..189, row 1 accepts 190..249, and
    	// rows 2 and 3 both use 250..301 because j is clamped to 2.
    	int[] ipt0 = {
    	  70, 190, 250, 302
    	};
    	string[] strs2 = {
    	  "ENERGI LIST", "BREAK SKILL LIST"
    	};
    	string[] strs3 = {
    	  "Energi List", "Break Skill List"
    	};
    	
    	r0 = app.scr_hensu[269+app.show_chr];
    	
    	if(app.show_skill_flg==0) {
    	  r1 = r0;
    	  // Character 3 uses portrait 6 instead when party_col_chg_chk(app, 0) is true.
    	  if( r0 == 3 && party_col_chg_chk(app,0) ) r1 = 6;
    	  if( menu_stat_img_set_flg != 0 ){
    	    __setColor( app, 0xffffff );
    	    setHutiColor( app, 0 );
    	    drawString_sub( app, "Now Loading...", 188, 300, 5 );
    	  }else{
    	    menu_bup_draw( app, 0, 640-get_ptn_height( app, ar0[r1] ), r1, 100 );
    	  }
    	  fillRectRGB( 324, 98, 546, 160, -1308622848, 0, 1 );
    	  // The fifth argument is a percentage of 456: (int)(96f/456*100f) = 21. The other
    	  // pattern-188 bars use the same formula with their own widths.
    	  draw_ptn_sub( app, 188, 324, 130, (int)( 96f/456*100f ), 100, 0 );
    	  
    	  draw_ptn( app, 134, 324, 110 );
    	  // The stored value is shown plus one, so 0 displays as 1.
    	  draw_kazu( app, app.scr_hensu[738+r0]+1, 1, 402, 110 );
    	  
    	  draw_ptn_sub( app, 188, 446, 130, (int)( 206f/456*100f ), 100, 0 );
    	  
    	    __setColor( app, 0xffffff );
    	    setHutiColor( app, 0 );
    	    setFont( 0, 24 );
    	    drawString_sub( app, get_chr_name(app,r0), 468, 98, 4 );
    	  setFont( 0, 12 );
    	  
    	  sys_stat_ico_draw_sub( app, 770, 101, app.scr_hensu[864+r0], 0, 100 );
    	  
    	  draw_ptn_sub( app, 188, 344, 170, (int)( 206f/456*100f ), 100, 0 );
    	  draw_ptn( app, 137, 346, 150 );
    	  // sint_get reads at 808 + id*2, so each character takes two entries in this block. The
    	  // same holds at 746.
    	  draw_kazu( app, sint_get( app, app.scr_hensu, 808+r0*2), 1, 534, 150 );
    	  draw_ptn_sub( app, 188, 576, 170, (int)( 206f/456*100f ), 100, 0 );
    	  draw_ptn( app, 138, 576, 150 );
    	  draw_kazu( app, sint_get( app, app.scr_hensu, 808+r0*2), 1, 534, 150 );
    	  // From a stored value of 98 up, the second number is replaced by minus_draw.
    	  if(app.scr_hensu[738+r0]<98){
    	    draw_kazu( app, sint_get( app, app.scr_hensu, 746+r0*2), 1, 658, 150 );
    	  }else{
    	    minus_draw( app, 658, 150, 6, 0, 0 );
    	  }
    	  
    	  draw_ptn_sub( app, 188, 346, 210, (int)( 176f/456*100f ), 100, 0 );
    	  draw_ptn( app, 135, 346, 190 );
    	  draw_kazu( app, 
    	    app.scr_hensu[402+r0] +app.scr_hensu[546+r0] +app.scr_hensu[722+r0], 1, 504, 190 );
    	  j = 0;
    	  // j = 1 when a tenth of the summed value exceeds scr_hensu[394 + id]: a sum of 450 gives
    	  // 45, which beats 40. j is passed to draw_kazu_img.
    	  if(((app.scr_hensu[402+r0]+app.scr_hensu[546+r0]+app.scr_hensu[722+r0])/10)>app.scr_hensu[394+r0]){
    	    j = 1;
    	  }
    	  draw_ptn_sub( app, 194, 449, 190, 15, 15, 0 );
    	  draw_kazu_img( app, app.scr_hensu[394+r0], 1, 434, 190, j, 0 );
    	  
    	  draw_ptn_sub( app, 188, 346, 250, (int)( 176f/456*100f ), 100, 0 );
    	  draw_ptn( app, 136, 346, 230 );
    	  draw_kazu( app, 
    	    app.scr_hensu[418+r0] +app.scr_hensu[554+r0] +app.scr_hensu[730+r0], 1, 504, 230 );
    	  j = 0;
    	  if(((app.scr_hensu[418+r0]+app.scr_hensu[554+r0]+app.scr_hensu[730+r0])/10)>app.scr_hensu[410+r0]){
    	    j = 1;
    	  }
    	  draw_ptn_sub( app, 194, 449, 230, 15, 15, 0 );
    	  draw_kazu_img( app, app.scr_hensu[410+r0], 1, 434, 230, j, 0 );
    	  
    	  // Lays out a 2x2 grid, column i/2 and row i%2: i = 3 lands at x 717, y 238.
    	  for( i=0; i<4; i++ ){
    	    draw_ptn_sub( app, 188, 547+i/2*170, 210+i%2*28, (int)( 140f/456*100f ), 100, 0 );
    	    draw_ptn( app, 139+i, 547+i/2*170, 190+i%2*28 );
    	    j = app.scr_hensu[aar0[i][0]+r0]
    	       +app.scr_hensu[aar0[i][1]+r0] +app.scr_hensu[aar0[i][2]+r0];
    	    if(j>9999) j = 9999;
    	    draw_kazu( app, j, 1, 667+i/2*170, 190+i%2*28 );
    	  }
    	  
    	  fillRectRGB( 324, 279, 546, 138, -1308622848, 0, 1 );
    	  draw_ptn_sub( app, 188, 324, 311, (int)( 116f/456*100f ), 100, 0 );
    	  draw_ptn( app, 143, 324, 291 );
    	  // Three entries at (324,279), (584,279) and (324,335), from i%2*260 and i/2*56.
    	  for( i=0; i<3; i++ ){
    	    r1 = 324+i%2*260;
    	    r2 = 279+i/2*56;
    	    draw_ptn_sub( app, 188, r1+9, r2+81, (int)( 259f/456*100f ), 100, 0 );
    	    draw_ptn( app, aar1[i][0], r1+8, r2+58 );
    	    draw_ptn( app, 208, r1+56+6, r2+59 );
    	    draw_kazu( app, app.scr_hensu[aar1[i][1]+r0] +1, 1, r1+210-55, r2+61 );
    	    // Below 98 the entry shows ply_next_skill_lv indexed by the stored level next to the
    	    // current value. From 98 up, both numbers are replaced by minus_draw.
    	    if(app.scr_hensu[aar1[i][1]+r0]<98){
    	      draw_kazu( app, ply_next_skill_lv[(int)app.scr_hensu[aar1[i][1]+r0]], 1, r1+266-6, r2+61 );
    	      draw_ptn_sub( app, 194, r1+266-6-27, r2+61, 15, 15, 0 );
    	      draw_kazu( app, app.scr_hensu[aar1[i][2]+r0], 1, r1+266-6-56, r2+61 );
    	    }else{
    	      minus_draw( app, r1+266-6, r2+61, 3, 0, 0 );
    	      draw_ptn_sub( app, 194, r1+266-6-27, r2+61, 15, 15, 0 );
    	      minus_draw( app, r1+266-6-56, r2+61, 3, 0, 0 );
    	    }
    	  }
    	  draw_ptn( app, aar1[(int)app.scr_hensu[872+r0*3]][0], 705, 284 );
    	  __setColor( app, 0xffffff );
    	  if( japan ){
    	    _drawString( "MainEnergi", 750, 290 );
    	  }else{
    	    _drawString( "M-ENG", 750, 290 );
    	  }
    	  
    	  fillRectRGB( 324, 439, 546, 187, -1308622848, 0, 1 );
    	  draw_ptn_sub( app, 188, 348, 474, (int)( 150f/456*100f ), 100, 0 );
    	  draw_ptn( app, 144, 348, 453 );
    	  // Base sum plus a table bonus when the equipped id is 70 or more, indexed from 70: id 75
    	  // adds wep_str_tbl[5]. The defense total works the same way with amr_def_tbl from 190.
    	  r3 = app.scr_hensu[474+r0] +app.scr_hensu[562+r0] +app.scr_hensu[928+r0];
    	  if(app.scr_hensu[514+r0]>=70){
    	    r3 += wep_str_tbl[app.scr_hensu[514+r0]-70];
    	  }
    	  draw_kazu( app, r3, 1, 477, 455 );
    	  
    	  draw_ptn_sub( app, 188, 528, 474, (int)( 150f/456*100f ), 100, 0 );
    	  draw_ptn( app, 145, 528, 453 );
    	  r3 = app.scr_hensu[490+r0] +app.scr_hensu[570+r0] +app.scr_hensu[936+r0];
    	  if(app.scr_hensu[522+r0]>=190){
    	    r3 += amr_def_tbl[app.scr_hensu[522+r0]-190];
    	  }
    	  draw_kazu( app, r3, 1, 657, 455 );
    	  
    	  __setColor( app, 0xffffff );
    	  setHutiColor( app, 0 );
    	  
    	  for( i=0; i<4; i++ ){
    	    draw_ptn_sub( app, 188, 343, 511+i*24, (int)( 454f/456*100f ), 100, 0 );
    	    draw_ptn_sub( app, ssp0[i], 344, 489+i*24, 15, 15, 0 );
    	    if( japan ){
    	      drawString_sub( app, strs0[i], 375, 489+i*24, 4 );
    	    }else{
    	      drawString_sub( app, strs1[i], 375, 489+i*24, 4 );
    	    }
    	    j = i;
    	    if(i>2)j=2;
    	    // soubi_idx_tbl[i] gives the row's base offset. Only an id inside the row's range
    	    // prints its name, looked up by id. Any other value prints the empty label.
    	    if( app.scr_hensu[soubi_idx_tbl[i]+r0]>=ipt0[j]
    	     && app.scr_hensu[soubi_idx_tbl[i]+r0]<ipt0[j+1]) {
    	      if( japan ){
    	        drawString_sub( app, item_nam_tbl[(int)app.scr_hensu[soubi_idx_tbl[i]+r0]], 494, 489+i*24, 4 );
    	      }else{
    	        drawString_sub( app, e_item_nam_tbl[(int)app.scr_hensu[soubi_idx_tbl[i]+r0]], 494, 489+i*24, 4 );
    	      }
    	    }else{
    	      if( japan ){
    	        drawString_sub( app, "未装備", 494, 489+i*24, 4 );
    	      }else{
    	        drawString_sub( app, "Empty", 494, 489+i*24, 4 );
    	      }
    	    }
    	  }
    	  
    	  for( i=0; i<2; i++ ){
    	    j = 0x14;
    	    r2 = 1;
    	    __setColor( app, 0xffffff );
    	    // A button is drawn in yellow with flags 0x2040 and r2 bit 4 only when it is selected
    	    // and sys_save[19] is nonzero.
    	    if( i == app.selSys && shared_data.sys_save[19]!=0 ){
    	      j = 0x2040;
    	      __setColor( app, 0xffff00 );
    	      setHutiColor( app, 0 );
    	      r2 |= 0x4;
    	    }
    	    draw_win_cur_area( app, 6, 450+i*100, 290, 80, j, 0+i );
    	    if( japan ){
    	      drawString_sub( app, strs2[i], 163, 480+i*100, r2 );
    	    }else{
    	      drawString_sub( app, strs3[i], 163, 480+i*100, r2 );
    	    }
    	  }
    	  // The arrows exist only for a party above one. sys_key_req registers their pattern-sized
    	  // areas as SC_UP and SC_DN, which the control step turns into u1 2 and 3.
    	  if( app.player_max>1 ){
    	    i = get_ptn_width( app, 189 );
    	    j = get_ptn_height( app, 189 );
    	    draw_ptn( app, 189, 0-disp_size_ofs, 213 );
    	    sys_key_req( KEY_DIR_SC_UP, 0-disp_size_ofs, 213, i, j, 1, 2 );
    	    draw_ptn( app, 190, 874+disp_size_ofs, 213 );
    	    sys_key_req( KEY_DIR_SC_DN, 874+disp_size_ofs, 213, i, j, 1, 2 );
    	  }
    	}else{
    	  chr_skill_draw( app, 4 );
    	}
    }
    
    /*============================================================*/
    private void menu_stat_ret( GameLib app )
    {
    	// On the list page, back returns to the status page and deletes image slot 12. On the
    	// status page it re-arms the member chooser, deletes image 4, restores the main title and
    	// closes the menu.
    	if( app.show_skill_flg>0 ){
    	  app.itemIdx = 0;
    	  app.itemIdxSta = 0;
    	  app.show_skill_flg = 0;
    	  app.menu_title_mode = 0;
    	  app.menu_title = ( japan ) ? "STATUS" : "Status";
    	  image_delete( app, 12 );
    	}else{
    	  app.sftKeyChg2 = 0;
    	  app.show_chr_sel = 1;
    	  app.genCnt = 0;
    	  sel_ctrl_sub_init( app, 1, app.show_chr, app.player_max, 1, 1 );
    	  image_delete( app, 4 );
    	  app.sub_cock_draw_cancel_flg = 0;
    	  app.menu_title_mode = 0;
    	  app.menu_title = ( japan ) ? "MENU" : "Menu";
    	  kill_menu();
    	}
    }
    
    /*============================================================*/
    private void menu_tactics_init( GameLib app )
    {
    	// Row 0 of selSys is the collective row and rows 1 to player_max are members, hence a list
    	// size of player_max + 1. selGrp 0 is the member stage and 1 is the order stage.
    	app.sftKeyChg = 3;
    	app.selSys = 0;
    	app.selEqu = 0;
    	app.selGrp = 0;
    	app.sub_cock_draw_cancel_flg = 1;
    	sel_ctrl_sub_init( app, 0, app.selSys, app.player_max+1, 1, 1 );
    	app.menu_title_mode = 0;
    	app.menu_title = ( japan ) ? "TACTICS" : "Tactics";
    	add_menu( new Delegate(menu_tactics_ctrl), new Delegate(menu_tactics_draw), new Delegate(menu_tactics_ret) );
    }
    
    /*============================================================*/
    private void menu_tactics_ctrl( GameLib app )
    {
    	// u1 = 2 means a direct pick was fully handled this frame, which blocks both confirm and
    	// sel_ctrl. u1 = 1 means the pick hit the current item and acts as a confirm.
    	int i, j, u1 = 0;
    	
    	if((app.joyCnt&1225L)==0 && (shared_data.joyTrg&_KEY_DIR_NUM)!=0) {
    	    i = get_sc_key_idx(shared_data.joyTrg&_KEY_DIR_NUM);
    	    if(app.selGrp == 0){
    	      if(app.selSys != i){
    	        app.selSys = i;
    	        sel_ctrl_sub_init( app, 0, app.selSys, app.player_max+1, 1, 1 );
    	        snd_req_sub( app, KEY_DIR_3, 1 );
    	        u1 = 2;
    	      }else{
    	        u1 = 1;
    	      }
    	    }else{
    	      // In the order stage, member rows carry touch ids 5 and up, so id 7 becomes selSys
    	      // 2. The order cursor then loads that member's stored order.
    	      if( i >= 5 ){
    	        i -= 5;
    	        app.selGrp = 1;
    	        app.selSys = i;
    	        // selSys 0 preselects order 0. Otherwise selSys - 1 is the party slot, mapped to a
    	        // character id through 269.
    	        app.selEqu = ( app.selSys == 0 ) ? 0 : app.scr_hensu[1013+app.scr_hensu[269+app.selSys-1]];
    	        sel_ctrl_sub_init( app, 0, app.selEqu, 5, 1, 1 );
    	        snd_req_sub( app, KEY_DIR_4, 1 );
    	        u1 = 2;
    	      }else if( app.selEqu != i ){
    	        app.selEqu = i;
    	        sel_ctrl_sub_init( app, 0, app.selEqu, 5, 1, 1 );
    	        snd_req_sub( app, KEY_DIR_3, 1 );
    	        u1 = 2;
    	      }else{
    	        u1 = 1;
    	      }
    	    }
    	}
    	if( u1 != 2 && ((shared_data.joyTrg&_KEY_DIR_SELECT)!=0 || u1==1) ){
    	      snd_req_sub( app, KEY_DIR_4, 1 );
    	      if(app.selGrp == 0){
    	        app.selGrp = 1;
    	        if(app.selSys == 0){
    	          app.selEqu = 0;
    	        }else{
    	          app.selEqu = app.scr_hensu[1013+app.scr_hensu[269+app.selSys-1]];
    	        }
    	        sel_ctrl_sub_init( app, 0, app.selEqu, 5, 1, 1 );
    	      }else{
    	        // From the collective row, the chosen order is written for every party member.
    	        // From a member row it is written only for that member. Then control returns to
    	        // the member stage.
    	        if(app.selSys == 0){
    	          for(i=0; i<app.player_max; i++ ){
    	            j = app.scr_hensu[269+i];
    	            app.scr_hensu[1013+j] = (short)app.selEqu;
    	          }
    	        }else{
    	          j = app.scr_hensu[269+app.selSys-1];
    	          app.scr_hensu[1013+j] = (short)app.selEqu;
    	        }
    	        app.selGrp = 0;
    	        sel_ctrl_sub_init( app, 0, app.selSys, app.player_max+1, 1, 1 );
    	      }
    	      
    	}else if(u1==0){
    	  if(app.selGrp == 0){
    	    app.selSys = sel_ctrl( app );
    	  }else{
    	    app.selEqu = sel_ctrl( app );
    	  }
    	}
    }
    
    /*============================================================*/
    private void menu_tactics_draw( GameLib app )
    {
    	// strs1 and strs3 hold two lines per order: the description at i*2 and the ratings at i*2
    	// + 1. Stored orders in scr_hensu[1013 + id] must be 0 to 4 to index these arrays.
    	int i, j, r0;
    	string[] strs0 = {
    	  "全力で戦え！",
    	  "バランス重視で！",
    	  "殴りに専念しろ！",
    	  "体力に気をつけろ！",
    	  "防御に徹せよ！"
    	};
    	string[] strs1 = {
    	  "ブレイクスキル・エナジを多用する", "攻撃:◎ スキル:◎ エナジ:◎ アイテム:×",
    	  "攻守バランス良く戦う", "攻撃:◎ スキル:○ エナジ:○ アイテム:×",
    	  "物理攻撃のみで戦う", "攻撃:◎ スキル:× エナジ:× アイテム:×",
    	  "HPを良くみて戦う", "攻撃:○ スキル:△ エナジ:△ アイテム:○",
    	  "物理攻撃はせず防御やスキルを使用する", "攻撃:× スキル:○ エナジ:○ アイテム:×"
    	};
    	string[] strs2 = {
    	  "Onslaught","Balanced Strike","Pulverize","Life Watcher","Defender"
    	};
    	string[] strs3 = {
    	  "Uses both Energi and Break Skills.","Attack: ◎ Skill: ◎ Energi: ◎ Item:×",
    	  "Focuses on a balanced attack and defense.",
    	    "Attack: ◎ Skill: ○ Energi: ○ Item:×",
    	  "Fights only using physical attacks.",
    	    "Attack: ◎ Skill:× Energi:× Item:×",
    	  "Fights while paying attention to HP.",
    	    "Attack: ○ Skill: △ Energi: △ Item: ○",
    	  "Uses defense and skills instead of physical attacks.",
    	    "Attack:× Skill: ○ Energi: ○ Item:×"
    	};
    	// Rows are 75 apart (65 + 10). The touch id is i in the member stage and 5 + i in the
    	// order stage, which matches the - 5 in the control step.
    	for( i=0; i<(app.player_max+1); i++ ){
    	  j = 0x14;
    	  __setColor( app, 0xffffff );
    	  setHutiColor( app, 0 );
    	  if( i == app.selSys ){
    	    j = 0x2040;
    	    __setColor( app, 0xffff00 );
    	    if(app.selGrp!=0){
    	      j = 0x3040;
    	    }
    	  }
    	  draw_win_cur_area( app, 4, 104+i*(65+10), 320, 65, j, ( app.selGrp == 0 ) ? 0+i : 5+i );
    	  setFont( 0, 12 );
    	  if(i==0){
    	    if( japan ){
    	      drawString_sub( app, "一括設定", 0, 110, 4 );
    	    }else{
    	      drawString_sub( app, "Collective Settings", 0, 110, 4 );
    	    }
    	  }else{
    	    r0 = app.scr_hensu[269+i-1];
    	    __setColor( app, 0xffff00 );
    	    drawString_sub( app, get_chr_name(app,r0), 0, 110+i*75, 4 );
    	    __setColor( app, 0xffffff );
    	    if( japan ){
    	      _drawString( strs0[app.scr_hensu[1013+r0]], 1, 136+i*75 );
    	    }else{
    	      _drawString( strs2[app.scr_hensu[1013+r0]], 1, 136+i*75 );
    	    }
    	  }
    	}
    	
    	fillRectRGB( 336, 94, 622, 18, -1308595457, 0, 1 );
    	setFont( 0, 12 );
    	__setColor( app, 0xffff00 );
    	if( japan ){
    	  _drawString( "命令リスト", 364, 97 );
    	}else{
    	  _drawString( "Command List", 364, 97 );
    	}
    	__setColor( app, 0xffffff );
    	if( japan ){
    	  _drawString( "行動率\u3000高い ◎-〇-△ 低い\u3000×しない", 540, 97 );
    	}else{
    	  _drawString( "Action rate: High ◎-〇-△ Low  ×: None", 540, 97 );
    	}
    	window_draw3( app, 336, 124, 622, 476-147+1, 476-147+1 );
    	for( i=0; i<5; i++ ){
    	  j = 0x14;
    	  if( i == app.selEqu && app.selGrp != 0 ){
    	    j = 0x2040;
    	  }
    	  // Order panels get touch ids 0 to 4 only in the order stage. In the member stage all of
    	  // them get id 0.
    	  draw_win_cur_area( app, 359, 134+i*100, 580, 90, j, ( app.selGrp != 0 ) ? 0+i : 0 );
    	  setFont( 0, 12 );
    	  __setColor( app, 0xff8000 );
    	  if( japan ){
    	    _drawString( strs0[i], 367, 141+i*100 );
    	  }else{
    	    _drawString( strs2[i], 367, 141+i*100 );
    	  }
    	  __setColor( app, 0xffffff );
    	  if( japan ){
    	    _drawString( strs1[i*2], 386, 164+i*100 );
    	  }else{
    	    _drawString( strs3[i*2], 386, 164+i*100 );
    	  }
    	  __setColor( app, 0xffff00 );
    	  if( japan ){
    	    _drawString( strs1[i*2+1], 391, 191+i*100 );
    	  }else{
    	    _drawString( strs3[i*2+1], 391, 191+i*100 );
    	  }
    	}
    	// In the member stage a translucent fill is drawn over the order area after its contents.
    	if(app.selGrp == 0){
    	  fillRectRGB( 336, 124, 622, 476-147+1, -1308622848, 0, 1 );
    	}
    }
    
    /*============================================================*/
    private void menu_tactics_ret( GameLib app )
    {
    	// Back in the order stage only returns to the member list. Otherwise it restores the main
    	// menu selector at selMnu, resets title and flags, and closes the menu.
    	if(app.selGrp != 0){
    	  app.selGrp = 0;
    	  sel_ctrl_sub_init( app, 0, app.selSys, app.player_max+1, 1, 1 );
    	}else{
    	  sel_ctrl_sub_init( app, 2, app.selMnu, 5*2, 5, 1 );
    	  app.sftKeyChg2 = 0;
    	  app.sub_cock_draw_cancel_flg = 0;
    	  app.menu_title_mode = 0;
    	  app.menu_title = ( japan ) ? "MENU" : "Menu";
    	  kill_menu();
    	}
    }
    
    /*============================================================*/
    private void menu_soubi_init( GameLib app )
    {
    	// Follows the same two-call pattern as menu_stat_init. The second call resets the
    	// equipment selection to a 5-entry selector, loads the portrait and image sets 12 and 8,
    	// and registers the equipment menu.
    	if( app.show_chr_sel == 0 ){
    	  app.sftKeyChg = 3;
    	  app.sftKeyChg2 = 0;
    	  app.show_chr_sel = 1;
    	  shared_data.mnuFlg &= ~0x10;
    	  sel_ctrl_sub_init( app, 1, app.show_chr, app.player_max, 1, 1 );
    	}else{
    	  app.show_equ_sel = 0;
    	  app.selEqu = 0;
    	  app.selAsk = 0;
    	  app.genCnt = 0;
    	  sel_ctrl_init( app, 0, app.selEqu, 5 );
    	  int r0 = app.scr_hensu[269+app.show_chr];
    	  app.sub_cock_draw_cancel_flg = 1;
    	  menu_stat_img_set( app, r0 );
    	  image_ptn_set_name_png( app, "set", 12, null, -1, 8, -1 );
    	  image_ptn_set_name_png( app, "set", 8, null, -1, 3, -1 );
    	  app.menu_title_mode = 0;
    	  app.menu_title = ( japan ) ? "EQUIPMENT" : "Equipment";
    	  add_menu( new Delegate(menu_soubi_ctrl), new Delegate(menu_soubi_draw), new Delegate(menu_soubi_ret) );
    	}
    }

}
