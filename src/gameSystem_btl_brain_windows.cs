/*
 * Battle helpers on the shared game class. They test battle slots for status bits, pick a support
 * item and a party target, sort party members by a stat, load AI pattern rows, apply bonus stat
 * raises, load image sets chosen by flag bits, and draw windows and the cockpit overlay.
 * support_item_tag_set calls item_kouka_chr_chk. That method refills sort_chr_tbl through
 * param_chr_sort_set and then scans it. Brain rows are copied from job_brain_tbl_sub at row
 * pattern × 3 + chr_brain_idx_tbl[chr].
 */
using UnityEngine;


public partial class gameSystem
{
    /// <summary>
    /// A non-negative tag checks that one slot and returns 1 if it qualifies. A tag of -2 returns
    /// the first living qualifying slot from btl_ply_max up, or -1. Any other negative tag returns
    /// 1 or 0 from a count. A slot qualifies when its flag word (btl_chr_stat for mode 0, otherwise
    /// btl_chr_flg2) has none of the stat bits. It also qualifies when con_flg is given, the
    /// caller's pattern value is 0 and that counter is positive.
    /// </summary>
    int stat_ijyou_chr_num_chk( GameLib app, int stat, int mode, int con_flg, int tag, int chr_idx ) {
	int i;
	int cnt = 0;
	int flg;


	if( tag <= -1 ) {
	    for( i = shared_data.btl_ply_max; i < app.btl_chr_max; i++ ) {
		if( app.btl_chr_hp[i] > 0 ) {
		    switch( mode ) {
		      case 0:
		       flg = app.btl_chr_stat[i];
		       break;
		      default:
		       flg = app.btl_chr_flg2[i];
		       break;
		    }

		    if( (flg & stat ) == 0 ) {
			if( tag == -2 ) {
			    return i;
			}

			++cnt;
		    }
		    else if( con_flg != -1 ) {
			// This is the same pattern value btl_brain_set reads for chr_idx's slot. When it is
			// nonzero, counters never make a slot qualify.
			if( app.scr_hensu[app.scr_hensu[269+chr_idx]+1013] == 0 ) {
			    if( app.btl_chr_stat_counter[i][con_flg] > 0 ) {
				if( tag == -2 ) {
				    return i;
				}

				++cnt;
			    }
			}
		    }
		}
	    }



	    if( app.scr_hensu[app.scr_hensu[269+chr_idx]+1013] == 0) {
		if( cnt > 0 ) {
		    return 1;
		}
	    }
	    else {
		// With a nonzero pattern every slot must qualify. For example, if btl_mst_max is 3 and
		// only 2 qualify, the result is 0.
		if( cnt == app.btl_mst_max ) {
		    return 1;
		}
	    }
	}
	else {
	    switch( mode ) {
	      case 0:
		flg = app.btl_chr_stat[tag];
		break;
	      default:
		flg = app.btl_chr_flg2[tag];
		break;
	    }

	    if( (flg & stat ) == 0 ) {
		return 1;
	    }

	    if( con_flg != -1 ) {
		if( app.scr_hensu[app.scr_hensu[269+chr_idx]+1013] == 0 ) {
		    if( app.btl_chr_stat_counter[tag][con_flg] > 0 ) {
			return 1;
		    }
		}
	    }
	}



	if( tag == -2 ) return -1;
	return 0;
    }


/// <summary>
/// Tries four item keys in order. Each held item with a valid target overwrites Attack_Target and
/// the index, then stops with a 70% chance, so a later item can replace an earlier pick. Returns -1
/// and leaves Attack_Target untouched if nothing fits.
/// </summary>
int support_item_tag_set(GameLib app) {
	int[] key = {KEY_DIR_25, KEY_DIR_26, KEY_DIR_27, KEY_DIR_28};
	int i;
	int idx;
	int have_idx = -1;

	for( i = 0; i < 4; i++ ) {
	    int key_id = key[i];
	    idx = have_item_list_idx_get(app, key_id, 1);
	    if( idx != -1 ) {
		int chr_idx = item_kouka_chr_chk(app, app.have_item_list[idx]);
		if( chr_idx != -1 ) {
		    app.Attack_Target = (short)chr_idx;
		    have_idx = idx;
		    if( srnd(app) % 100 < 70 ) {
			break;
		    }
		}
	    }
	}

	return have_idx;
    }



    /// <summary>
    /// Column 2 of the item's effect row is a bit set. Bit 8192, 16384 or 32768 picks sort mode 1,
    /// 2 or 3, otherwise mode 0. The sorted party is then walked, and the first living member whose
    /// stat lacks the bit paired with a set effect bit is returned, or -1.
    /// </summary>
    int item_kouka_chr_chk(GameLib app, int i_idx) {
	int tg_mem = -1;
	int i;
	int cel_idx;
	int job_idx = item_effect_no_tbl[i_idx][2];
	
	if( (job_idx & 8192) != 0 ) cel_idx = 1;
	else if( (job_idx & 16384) != 0 ) cel_idx = 2;
	else if( (job_idx & 32768) != 0 ) cel_idx = 3;
	else cel_idx = 0;



	param_chr_sort_set(app, cel_idx);


	for( i = 0; i < shared_data.btl_ply_max; i++ ) {
	    if( app.btl_chr_hp[app.sort_chr_tbl[i]] > 0 ) {
		if( (job_idx & 4096) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[i]] & 2) == 0 ) {
		    tg_mem = app.sort_chr_tbl[i];
		    break;
		}
		else if( (job_idx & 8192) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[i]] & 4) == 0 ) {
		    tg_mem = app.sort_chr_tbl[i];
		    break;
		}
		else if( (job_idx & 16384) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[i]] & 1) == 0 ) {
		    tg_mem = app.sort_chr_tbl[i];
		    break;
		}
		else if( (job_idx & 32768) != 0 && (app.btl_chr_stat[app.sort_chr_tbl[i]] & 8) == 0 ) {
		    tg_mem = app.sort_chr_tbl[i];
		    break;
		}
	    }
	}



	return tg_mem;
    }



    /// <summary>
    /// Insertion-sorts party indices into sort_chr_tbl: mode 0 by descending btl_chr_str, modes 1
    /// to 3 by ascending def, agl or mdef. Strict comparisons keep equal members in index order.
    /// For example, str {5,9,7} gives {1,2,0}.
    /// </summary>
    void param_chr_sort_set(GameLib app, int mode) {
	app.sort_chr_tbl[0] = 0;
	int i;
	int j;

	switch( mode ) {
	  case 0:
	    for( i = 1; i < shared_data.btl_ply_max; i++ ) {
		for( j = i-1; j >= 0 && app.btl_chr_str[app.sort_chr_tbl[j]] < app.btl_chr_str[i]; j-- ) {
		    app.sort_chr_tbl[j+1] = app.sort_chr_tbl[j];
		}

		app.sort_chr_tbl[j+1] = (sbyte)i;
	    }
	    break;
	  case 1:
	    for( i = 1; i < shared_data.btl_ply_max; i++ ) {
		for( j = i-1; j >= 0 && app.btl_chr_def[app.sort_chr_tbl[j]] > app.btl_chr_def[i]; j-- ) {
		    app.sort_chr_tbl[j+1] = app.sort_chr_tbl[j];
		}

		app.sort_chr_tbl[j+1] = (sbyte)i;
	    }
	    break;
	  case 2:
	    for( i = 1; i < shared_data.btl_ply_max; i++ ) {
		for( j = i-1; j >= 0 && app.btl_chr_agl[app.sort_chr_tbl[j]] > app.btl_chr_agl[i]; j-- ) {
		    app.sort_chr_tbl[j+1] = app.sort_chr_tbl[j];
		}

		app.sort_chr_tbl[j+1] = (sbyte)i;
	    }
	    break;
	  case 3:
	    for( i = 1; i < shared_data.btl_ply_max; i++ ) {
		for( j = i-1; j >= 0 && app.btl_chr_mdef[app.sort_chr_tbl[j]] > app.btl_chr_mdef[i]; j-- ) {
		    app.sort_chr_tbl[j+1] = app.sort_chr_tbl[j];
		}

		app.sort_chr_tbl[j+1] = (sbyte)i;
	    }
	    break;
	}
    }



    /// <summary>
    /// Checks six slots in scr_hensu from 269; a negative value means the slot is empty. Each
    /// filled slot's character gets 14 brain entries.
    /// </summary>
    void btl_brain_set(GameLib app) {
	int i;

	for( i = 0; i < 6; i++ ) {
	    if( app.scr_hensu[269+i] >= 0 ) {
		int j;
		int k;
		int chr_no = app.scr_hensu[269+i];
		int ptn_no = app.scr_hensu[1013+chr_no];
		// In slots 4 and 5, patterns 2 and 4 are replaced by 1 before the row is chosen.
		if( i >= 4 ) {
		    if( ptn_no == 2 || ptn_no == 4 ) {
			ptn_no = 1;
		    }
		}
		// For example, pattern 2 with chr_brain_idx_tbl value 1 gives row 7.
		k = ptn_no * 3 + chr_brain_idx_tbl[chr_no];
		for( j = 0; j < 14; j++ ) {
		    app.job_brain_tbl[chr_no, j] = job_brain_tbl_sub[k, j];
		}
	    }
	}
    }

    /// <summary>
    /// Uses the same row formula as btl_brain_set for a single character, without the slot remap.
    /// </summary>
    void btl_brain_chg(GameLib app, int chr, int no) {
	int i;
	int k = no * 3 + chr_brain_idx_tbl[chr];
	for( i = 0; i < 14; i++ ) {
	    app.job_brain_tbl[chr, i] = job_brain_tbl_sub[k, i];
	}
    }




    /// <summary>
    /// Maps up_no 0 to 5 to fixed stat_add_set arguments; other values change nothing.
    /// </summary>
    void bonus_status_up(GameLib app, int up_no, int idx) {
	switch( up_no ) {
	  case 0:
	    stat_add_set(app, idx, 2, 1, 1);
	    break;
	  case 1:
	    stat_add_set(app, idx, 3, 1, 1);
	    break;
	  case 2:
	    stat_add_set(app, idx, 5, 1, 1);
	    break;
	  case 3:
	    stat_add_set(app, idx, 0, 2, 1);
	    break;
	  case 4:
	    stat_add_set(app, idx, 4, 1, 1);
	    break;
	  case 5:
	    stat_add_set(app, idx, 1, 2, 1);
	    break;
	}
    }




    /// <summary>
    /// Each flag bit selects a load group. Several bits may be combined, and the groups run in the
    /// order written.
    /// </summary>
    void char_font_set( GameLib app, int flg ) {
	if( (flg & 1) != 0 ) {
	    image_ptn_set_name_png( app, "set", KEY_SENSOR_INIT, new_sys01_ptn, 0, 5, KEY_ALL_WORK_IDX);
	    image_ptn_set_name_png( app, "set", KEY_DIR_ANA_ALL3, new_sys00_ptn, 134, 6, KEY_ALL_WORK_IDX);
	    image_ptn_set_pngE( app, "set", KEY_DIR_ANA_ALL4, new_sys02_ptn, 225, 7, KEY_ALL_WORK_IDX);
	    image_ptn_set_name_png( app, "set1", KEY_DIR_27, null, -1, KEY_DIR_14, KEY_ALL_WORK_IDX);
	    // Rounds up to whole 60-pixel cells, so a width of 960 gives (960+59)/60 = 16.
	    app.map_put_size_x = (short)((screen_width + 59) / 60);
	    app.map_put_size_y = (short)((screen_height + 59) / 60);
	    app.map_cel_size = 60;
	    app.map_cel_line_x = (short)((screen_width + 59) / 60);
	    mov_yuka_chk_init(app);
	    app_image_load();
	    menu_bup_img_set(app);
	}

	if( (flg & KEY_DIR_4) != 0 ) {
	    shared_data.cut_cen_idx = 0;
	    // The flag is held true only while the character model load runs.
	    app.cut_cen_data_flg = true;
	    btl_chr_fbx_road_idx(app, 0, app.ply_fbx_load_idx);
	    app.cut_cen_data_flg = false;
	}

	if( (flg & 2) != 0 ) {
	    int i;
	    int mgc_idx_max = chr_ptn_idx_tbl.Length;

	    for( i = 1; i < mgc_idx_max; i++ ) {
		app.image_ptn[i] = chr_ptn_idx_tbl[i][0];
	    }
	    // Slot 1 is overridden after the table copy.
	    app.image_ptn[1] = 59;
	}

	if( (flg & KEY_DIR_20) != 0 ) {
	    image_ptn_set_name_png( app, "set1", 11, null, -1, KEY_DIR_9, KEY_ALL_WORK_IDX);
	    image_ptn_set_name_png( app, "set1", KEY_DIR_MOVE, kumo01_ptn, 297, KEY_DIR_12, KEY_ALL_WORK_IDX);

	    if( app.map_op_del_flg ) {
		image_ptn_set_name_png( app, "set1", KEY_DIR_27, null, -1, KEY_DIR_14, KEY_ALL_WORK_IDX);
		menu_bup_img_reset(app);
		app_image_load();
	    }
	}

	if( (flg & USER_KEY_BUTTON_MAX) != 0 ) {
	    image_ptn_set_name_png( app, "set1", 11, null, -1, KEY_DIR_7, KEY_ALL_WORK_IDX);
	    // scr_hensu[299] is used as a one-based row into top_obj_make_area_tbl.
	    if( top_obj_make_area_tbl[app.scr_hensu[299] - 1][0] == 2 ) {
		image_ptn_set_name_png( app, "set1", KEY_DIR_MOVE, kumo02_ptn, 300, KEY_DIR_15, KEY_ALL_WORK_IDX);
	    }
	    else {
		image_ptn_set_name_png( app, "set1", KEY_DIR_MOVE, kumo00_ptn, 297, KEY_DIR_11, KEY_ALL_WORK_IDX); 
	    }

	    if( app.map_op_del_flg ) {
		image_ptn_set_name_png( app, "set1", KEY_DIR_27, null, -1, KEY_DIR_14, KEY_ALL_WORK_IDX);
		menu_bup_img_reset(app);
		app_image_load();
	    }
	}
    }




    void window_draw( GameLib app, int x, int y, int wh, int ht, int mode ) {
    }



    void name_window_draw( GameLib app, int x, int y, int wh, int ht ) {
	draw_ptn(app, 276, x, y );
    }



    void msg_window_draw( GameLib app, int x, int y, int mode ) {
	float r_ = (float)(screen_width / 3.0f );
	// The width is a third of the screen scaled by 100. A width of 960 gives 320.009 × 100, which
	// truncates to 32000; the 0.009 offsets float error before truncation.
	int wh = (int)((r_ + 0.009) * 100);

	draw_ptn_sub( app, 230, x, y - KEY_DIR_SHARP, wh, 100, 0);
	fillRectGradationRGB( x, y, screen_width, 182, 127, 0, 70, 70, 0);
    }



    void cock_disp( GameLib app ) {
	if(app.map_rewrite_flg != 0) {
	    app.map_rewrite_flg = 0;
	}

	// cptDrw is cleared before cock_wrt so bits set during the call survive. Afterwards, only the
	// bits the returned mask excludes are restored: tmp 0b110 with mask 0b010 restores 0b100.
	int tmp_flg = app.cptDrw;
	app.cptDrw = 0;
	int nl_flg = cock_wrt( app, tmp_flg );
	app.cptDrw |= (tmp_flg & ~nl_flg);

	// Values 1 and 5 fill black, and 3 and 6 fill white; 5 and 6 cover height 458 instead of 640.
	// Other nonzero values only set the colour.
	if(app.scr_flg[59] != 0) {
	    __setColor(app, 0);
	    if(app.scr_flg[59] == 1 || app.scr_flg[59] == 5) {
		if(app.scr_flg[59] == 5) {
		    _fillRect( 0, 0, 960,458 );
		}
		else {
		    _fillRect( 0, 0, 960,640 );
		}
	    }
	    else if(app.scr_flg[59] == 3 || app.scr_flg[59] == 6) {
		__setColor(app, 0xFFFFFF);
		if(app.scr_flg[59] == 6) {
		    _fillRect( 0, 0, 960,458 );
		}
		else {
		    _fillRect( 0, 0, 960,640 );
		}
	    }
	}

	if(app.btl_pha == KEY_DIR_5) {
	    str_canvas_flush();
	}

	// Effects draw only when some flag is set and bit 128 is clear.
	if(app.efe_draw_flg != 0 && (app.efe_draw_flg & 128 ) == 0) {
	    efe_draw(app);
	}
	if(shared_data.gamPha != KEY_DIR_22) {
	    cock_waku_draw(app, 0);
	}
	map_name_ctrl(app);

	if(app.top_msg_tbl_cnt > 0) {
	    top_msg_draw(app);
	}
    }
}
