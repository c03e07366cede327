/*
 * Handles target markers, enemy HP bars, the gold/AGP/play-time header, enemy names, steal
 * results, target changes and moving floors for the battle and field code. The moving-floor
 * helpers share three two-slot arrays on app: mov_yuka_chk_chr holds a character index per slot
 * (200 marks a free slot), and mov_yuka_x/mov_yuka_y hold that slot's pending step.
 * mov_yuka_chk_init gives slot 0 to plyIdx, mov_yuka_ctrl_chr_set and mov_yuka_ctrl_chr_clr claim
 * and release slots, and the jidou and ice checks read the tile under a still character on a
 * 60-unit grid and push a one-cell step into gchr_object_x/y. Enemy data is indexed by battle
 * index minus shared_data.btl_ply_max.
 */
using UnityEngine;

public partial class gameSystem{
	
	/// <summary>
	/// Walks the first tag_set_idx_max entries of btl_tag_set_tbl and draws a marker for each; -1
	/// entries are empty slots and are skipped.
	/// </summary>
	private void tag_area_draw_sub( gameSystem.GameLib app ) {
		for ( int i = 0 ; i < app.tag_set_idx_max ; ++i ) {
			if ( app.btl_tag_set_tbl[i] != -1 ) {
				tag_area_draw( app , app.btl_tag_set_tbl[i] ) ;
			}
		}
	}
	//IcadeCheck
	private void btl_chr_icade_reset( gameSystem.GameLib app ) {
		// Passes each battle character's untinted base colour and current alpha, so the icade
		// scaling applied in tag_area_draw is replaced.
		for ( int i = 0 ; i < app.btl_chr_max ; ++i ) {
			g3d_col_set_chr( app , i, app.btl_chr_col[i,0], app.btl_chr_col[i,1], app.btl_chr_col[i,2], app.btl_chr_alpha_now[i], 0) ;

			// For an enemy whose monster_dat_tbl row has bit 256 in column 17 and whose btl_emy_no
			// is 144 or more, the object at btl_ply_max+5 gets the same colour, but only while
			// takara_op_end is false; tag_area_draw and emy_draw_ptn_sub use the same test.
			if(i >= this.shared_data.btl_ply_max && (app.monster_dat_tbl[i - this.shared_data.btl_ply_max][17] & 256) != 0 && app.btl_emy_no[i - this.shared_data.btl_ply_max] >= 144){
				if(!app.takara_op_end){
					g3d_col_set_chr(app, this.shared_data.btl_ply_max+5, app.btl_chr_col[i,0], app.btl_chr_col[i,1], app.btl_chr_col[i,2], app.btl_chr_alpha_now[i], 0) ;
				}
			}
		}
	}

	private void tag_area_draw( gameSystem.GameLib app , int idx ) {
		// The drawing offset is zeroed for the marker and set back to screen_ofx at the end of the
		// method.
		set_draw_ofs(0, 0) ;
		// The marker is handled only in phase 7, in phase 6 when the current skill's column 11 is
		// not -2 and column 3 is not 2, or in phase 4 when bit 2048 of btl_moji_flg is set;
		// otherwise only the offset changes happen.
		if(app.btl_pha == 7 || 
			(app.btl_pha == 6 && (skill_data_tbl[app.skillIdxSta][11] != -2 && skill_data_tbl[app.skillIdxSta][3] != 2)) || 
			(app.btl_pha == 4 && (app.btl_moji_flg & 2048) != 0)
		){
			int tag_x = this.pos_x_get( app , idx , ( int )this.shared_data.btl_chr_down_x[idx]) ;
			int tag_y = this.pos_y_get( app , idx , ( int )this.shared_data.btl_chr_down_y[idx]) ;
			// Attack_Target is overwritten on each call, so when tag_area_draw_sub draws several
			// markers, the last index drawn is the one that stays stored.
			app.Attack_Target = ( sbyte )idx;

			if(app.btl_pha == 7 || app.btl_pha == 6) {
				// Unless bit 8192 is set, bit 512 is raised and moji_time restarts at 1 on each
				// frame the marker is drawn in phases 6 and 7.
				if ( ( app.btl_moji_flg & 8192 ) == 0 ) {
					app.btl_moji_flg |= 512;
					app.moji_time = 1;
				}

				// Lifts the marker above the character: y 300 with height 120 gives 300-120-19-96
				// = 65, and a negative result is clamped to 0.
				tag_y = tag_y - app.btl_chr_height[idx] - 19 - 96;

				if ( tag_y < 0 ) {
					tag_y = 0;
				}
				// curTim2 is added after the clamp, so the marker moves with that timer even when
				// it is pinned at the top.
				draw_ptn_sub( app , 133, tag_x-41 , tag_y + app.curTim2 , 80 , 80 , 0 ) ;
			}
			//IcadeCheck
			float icade_col = 1f;
			// When sys_save[31] is non-zero, icade_col_par_get is read as a percentage that scales
			// all three channels (70 gives 0.7); otherwise the factor stays 1.
			if(this.shared_data.sys_save[31] != 0){
				icade_col = this.icade_col_par_get() / 100.0f;
			}
			this.g3d_col_set_chr( app , idx, app.btl_chr_col[idx,0] * icade_col, app.btl_chr_col[idx,1] * icade_col, app.btl_chr_col[idx,2] * icade_col, app.btl_chr_alpha_now[idx], 0) ;
			// The linked object at btl_ply_max+5 gets the same scaled colour under the same enemy
			// test as btl_chr_icade_reset.
			if(idx >= this.shared_data.btl_ply_max && (app.monster_dat_tbl[idx - this.shared_data.btl_ply_max][17] & 256) != 0 && app.btl_emy_no[idx - this.shared_data.btl_ply_max] >= 144){
				if(!app.takara_op_end){
					this.g3d_col_set_chr(app, this.shared_data.btl_ply_max+5, app.btl_chr_col[idx,0] * icade_col, app.btl_chr_col[idx,1] * icade_col, app.btl_chr_col[idx,2] * icade_col, app.btl_chr_alpha_now[idx], 0) ;
				}
			}
		}
		set_draw_ofs(this.screen_ofx, 0) ;
	}

	// Draw the battle screen stat bar.
	private void stat_emy_hp_draw( gameSystem.GameLib app, int num, int num_max, int zoku, int x, int y, int idx ) {
		// With a non-zero zoku, icon 160+zoku-1 is drawn at x and the gauge starts 19 units to its
		// right; with zoku 0 no icon is drawn and the gauge shifts 9 units (19/2 in integer
		// division).
		int len = 19;
		if ( zoku != 0 ) {
			draw_ptn_sub( app , 160 + zoku - 1 , x , y-2 , 50 , 50 , 0 ) ;
			this.stat_gage_draw2( app , num , num_max , x + len , y, 0) ;
		}
		else {
			this.stat_gage_draw2( app , num , num_max , x + len/2 , y, 0) ;
		}
	}

	// Draw enemies HP bar.
	private void emy_hp_bar_draw( gameSystem.GameLib app , int idx , int x , int y ) {
		int y_ofs = 0;
		x -= 48;
		// Places the bar above the enemy using its height scaled by emy_draw_rate_get, plus 20,
		// then clamps it to at least 50. For example, y 400 and height 150 give 230.
		y = y - ( app.btl_chr_height[idx] * this.emy_draw_rate_get( app, idx) / 100 + 20 ) - y_ofs;
		if ( y < 50 ) y = 50;
		// When either flag bit is set and bcombo_ply_flg is false, the gauge shows 0 instead of
		// btl_chr_hp_write. btl_mst_zoku is read at the enemy-relative index, so idx must be an
		// enemy index.
		if ( ( ( app.btl_chr_flg2[idx] & 2097152 ) != 0 || ( app.btl_chr_flg[idx] & 131072 ) != 0) && !app.bcombo_ply_flg ) {
			this.stat_emy_hp_draw( app, 0, app.btl_chr_hp_max[idx], app.btl_mst_zoku[idx - this.shared_data.btl_ply_max], x , y, idx ) ;
		}else {
			this.stat_emy_hp_draw( app, app.btl_chr_hp_write[idx], app.btl_chr_hp_max[idx], app.btl_mst_zoku[idx - this.shared_data.btl_ply_max], x , y, idx ) ;
		}
		this.btl_stat_ptn_draw( app , 0 ) ;
	}

	/// <summary>
	/// The body is empty, so the intensities passed by gb_3d_init and act_cha_light have no effect
	/// here.
	/// </summary>
	private void gb_3d_light( gameSystem.GameLib app, int intensity) {
	}
	
	private void gb_3d_init( gameSystem.GameLib app , int mode ) {
		gb_3d_light( app , 4096 ) ;
	}
	private void act_cha_light( gameSystem.GameLib app ) {
		int lt_wk ;
		// Builds a triangle wave from sysTim: remainders 0..6 map to 0,1,2,3,2,1,0, so the
		// intensity goes 4096, 3696, 3296, 2896 and back.
		lt_wk = ( app.sysTim % 7 ) ;
		if ( lt_wk > 3 ) lt_wk = 6 - lt_wk ;

		i3d_flush( app) ;

		gb_3d_light( app , 4096 - lt_wk * 400 ) ;
	}
	/// <summary>
	/// Returns 1 only for command 2 against a character with bit 8192 in btl_chr_flg. Command 2
	/// with a skill whose column 8 is 41 or 135 returns 0 before the flag is read, and any other
	/// command ignores the flag.
	/// </summary>
	private int reflect_chk( gameSystem.GameLib app , int idx ) {
		int reflectFlg = 0;

		if(app.btl_com_dat == 2) {
			if(skill_data_tbl[ app.skillIdxSta ][8] == 41 || skill_data_tbl[ app.skillIdxSta ][8] == 135){
				return reflectFlg;
			}
		}

		if ( ( app.btl_chr_flg[idx] & 8192 ) != 0 ) {
			reflectFlg = 1;
			if(app.btl_com_dat != 2){
				reflectFlg = 0;
			}
		}
		return reflectFlg;
	}

	/// <summary>
	/// Frees both slots with zero steps and then gives slot 0 to the player, which matches
	/// mov_yuka_chk's use of slot 0 for the player without a lookup.
	/// </summary>
	private void mov_yuka_chk_init(gameSystem.GameLib app) {
		for(int i = 0; i < 2; i++){
			app.mov_yuka_x[i] = 0;
			app.mov_yuka_y[i] = 0;
			app.mov_yuka_chk_chr[i] = 200;
		}
		app.mov_yuka_chk_chr[0] = (short)app.plyIdx;
	}
	
	/// <summary>
	/// Returns the slot holding character cidx, or -1 if neither slot does.
	/// </summary>
	private int mov_yuka_ctrl_idx_get( gameSystem.GameLib app, int cidx ) {
		for(int i = 0; i < 2; i++){
			if(app.mov_yuka_chk_chr[i] == cidx){
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A slot already holding cidx wins; otherwise the first free slot is taken, and -1 means both
	/// slots hold other characters. For example, with slots {200, 5}, cidx 5 returns 1, while cidx
	/// 7 returns 0 and writes 7 into slot 0.
	/// </summary>
	private int mov_yuka_ctrl_chr_set( gameSystem.GameLib app, int cidx ) {
		int i,midx;
		midx = -1;
		for(i = 0; i < 2; i++){
			if(app.mov_yuka_chk_chr[i] == 200){
				if(midx == -1){
					midx = i;
				}
			}else if(app.mov_yuka_chk_chr[i] == cidx){
				midx = i;
				break;
			}
		}

		if(midx != -1){
			app.mov_yuka_chk_chr[midx] = (short)cidx;
		}
		return midx;
	}

	/// <summary>
	/// Clearing the step matters because mov_yuka_chk and both floor steps treat a non-zero step as
	/// movement for whichever character holds the slot next.
	/// </summary>
	private int mov_yuka_ctrl_chr_clr( gameSystem.GameLib app, int cidx ) {
		for(int i = 0; i < 2; i++){
			if(app.mov_yuka_chk_chr[i] == cidx){
				app.mov_yuka_chk_chr[i] = 200;
				app.mov_yuka_x[i] = 0;
				app.mov_yuka_y[i] = 0;
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns 1 when cidx stands on, or is being carried by, a moving floor. The player always
	/// uses slot 0, and any other character without a slot gets 0.
	/// </summary>
	private int mov_yuka_chk( gameSystem.GameLib app , int cidx ) {
		int Result = 0, i, map_no;
		int stopb;
		int midx = 0;
		if(cidx != app.plyIdx){
			midx = this.mov_yuka_ctrl_idx_get(app, cidx);
			if(midx == -1){
				return 0;
			}
		}

		// Nothing is checked unless scr_hensu[299] is non-zero; for the player, scr_hensu[304] and
		// scr_hensu[1109] must also both be zero.
		if ( app.scr_hensu[ 299 ] != 0  ) {
			if(cidx != app.plyIdx || (app.scr_hensu[ 304 ] == 0 && app.scr_hensu[ 1109 ] == 0)){
				map_no = this.gctrl_map_png_idx_get( app );
				// Positions use 60 units per cell, so x 185 reads column 3; only the low 8 bits of
				// the map_data cell count as the tile code.
				stopb = app.map_data[app.gchr_x[cidx] / 60][app.gchr_y[cidx] / 60] & 0xFF ;
				// Because && binds tighter than ||, this passes when the map's MyukaTbl range
				// contains the tile or when the slot already has a step. Only an aligned position
				// on one of the four codes starting at MyukaTbl[map_no][0] returns 1 here.
				if(this.MyukaTbl[map_no][0] != -1 && stopb >= this.MyukaTbl[map_no][0] && stopb <= this.MyukaTbl[map_no][1] || (app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0)){
					if(app.gchr_x[cidx] % 60 == 0 && app.gchr_y[cidx] % 60 == 0){
						for(i = 0; i < 4; i++){
							if(stopb == this.MyukaTbl[map_no][0] + i){
								Result = 1;
								break;
							}
						}
						if(Result != 0){
							return Result;
						}
					}
				}
				// An aligned position on the tile equal to KyukaTbl[map_no] also counts; -1 there
				// means the map has no such tile.
				if(this.KyukaTbl[map_no] != -1 || app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0){
					if(app.gchr_x[cidx] % 60 == 0 && app.gchr_y[cidx] % 60 == 0){
						if(stopb == this.KyukaTbl[map_no]){
							Result = 1;
						}
					}
				}

				// Failing both tile tests, a pending step or a target position (gchr_object_x/y)
				// not yet reached still gives 1.
				if(Result == 0){
					if(app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0 || app.gchr_object_x[cidx] != app.gchr_x[cidx] || app.gchr_object_y[cidx] != app.gchr_y[cidx]){
						Result = 1;
					}
				}
			}
		}
		return Result;
	}

	// Jidou is Japanese for automatically
	private void jidou_yuka_mov_chk( gameSystem.GameLib app ) {
		if ( app.scr_hensu[ 299 ] == 0 ) {
			return;
		}

		for(int i = 0; i < 2; i++){
			int cidx = app.mov_yuka_chk_chr[i];
			if(cidx != 200){

				if(i != app.plyIdx || (app.scr_hensu[ 304 ] == 0 && app.scr_hensu[ 1109 ] == 0)){
					if(app.gchr_object_x[cidx] == app.gchr_x[cidx] && app.gchr_object_y[cidx] == app.gchr_y[cidx]){
						this.jidou_yuka_mov_chk_sub(app, cidx, i);
					}
				}
			}
		}
	}

	private void jidou_yuka_mov_chk_sub( gameSystem.GameLib app, int cidx, int midx ) {
		
		int stopb;
		int map_no;
		int i;
		int mode;
		int maze;
		const int cell_size = 60;
		mode = 0;

		map_no = this.gctrl_map_png_idx_get( app );
		maze = cell_size;
		stopb = app.map_data[app.gchr_x[cidx] / maze][app.gchr_y[cidx] / maze] & 0xFF ;

		// Uses the same range test as mov_yuka_chk.
		if(this.MyukaTbl[map_no][0] != -1 && stopb >= this.MyukaTbl[map_no][0] && stopb <= this.MyukaTbl[map_no][1] || (app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0)){
			if(app.gchr_x[cidx] % cell_size == 0 && app.gchr_y[cidx] % cell_size == 0){
				// The codes at MyukaTbl[map_no][0] + 0..3 give x +60, y -60, x -60 and y +60 in
				// that order, and gchr_move_muki is set to 0..3 to match.
				if(stopb == this.MyukaTbl[map_no][0]){
					app.mov_yuka_x[midx] = cell_size ;
					app.mov_yuka_y[midx] = 0 ;
					app.gchr_move_muki[cidx] = 0 ;
					// mode 1 records that bit 2048 was already on, which lets the new step be
					// applied below despite that bit.
					if((app.gchr_flg[ cidx ] & 2048) != 0) {
						mode = 1 ;
					}
				}else if(stopb == this.MyukaTbl[map_no][0] + 1){
					app.mov_yuka_x[midx] = 0 ;
					app.mov_yuka_y[midx] = -cell_size ;
					app.gchr_move_muki[cidx] = 1 ;
					if((app.gchr_flg[ cidx ] & 2048) != 0) {
						mode = 1 ;
					}
				}else if(stopb == this.MyukaTbl[map_no][0] + 2){
					app.mov_yuka_x[midx] = -cell_size ;
					app.mov_yuka_y[midx] = 0 ;
					app.gchr_move_muki[cidx] = 2 ;
					if((app.gchr_flg[ cidx ] & 2048) != 0) {
						mode = 1 ;
					}
				}else if(stopb == this.MyukaTbl[map_no][0] + 3){
					app.mov_yuka_x[midx] = 0 ;
					app.mov_yuka_y[midx] = cell_size ;
					app.gchr_move_muki[cidx] = 3 ;
					if((app.gchr_flg[ cidx ] & 2048) != 0) {
						mode = 1 ;
					}
				} else if ((app.gchr_flg[ cidx ] & 1024) != 0){
					app.mov_yuka_x[midx] = 0 ;
					app.mov_yuka_y[midx] = 0 ;
					app.gchr_flg[ cidx ] &= (~1088) ;
				}
			}
		}
		// The step is applied only while bit 2048, which the ice step sets for its own slides, is
		// off, or when this call has just read an arrow tile.
		if( ( app.gchr_flg[ cidx ] & 2048 ) == 0 || mode == 1) {
			if(app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0){
				// The step goes into gchr_object_x/y rather than gchr_x/y. Until the character
				// reaches it, the jidou and ice loops skip that character.
				app.gchr_object_x[cidx] += app.mov_yuka_x[midx];
				app.gchr_object_y[cidx] += app.mov_yuka_y[midx];

				app.gchr_spd[cidx] = cell_size;
				app.gchr_flg[cidx] |= 64 | 1024;
				if(cidx == app.plyIdx){
					app.sftKeyChg = 0;
					app.sftKeyChg2 = 0;
				}
			}
		}
	}

	/// <summary>
	/// Uses the same idle-slot loop as jidou_yuka_mov_chk, calling the ice step instead.
	/// </summary>
	private void ice_yuka_mov_chk( gameSystem.GameLib app ) {
		if ( app.scr_hensu[ 299 ] == 0 ) {
			return;
		}

		for(int i = 0; i < 2; i++){
			int cidx = app.mov_yuka_chk_chr[i];
			if(cidx != 200){

				if(i != app.plyIdx || (app.scr_hensu[ 304 ] == 0 && app.scr_hensu[ 1109 ] == 0)){
					if(app.gchr_object_x[cidx] == app.gchr_x[cidx] && app.gchr_object_y[cidx] == app.gchr_y[cidx]){
						this.ice_yuka_mov_chk_sub(app, cidx, i);
					}
				}
			}
		}
	}
	
	private void ice_yuka_mov_chk_sub( gameSystem.GameLib app, int cidx, int midx ) {
		// Does nothing while bit 32 of shared_data.mnuFlg is set.
		if((this.shared_data.mnuFlg & 32) == 0) {
			int MOV_X;
			int MOV_Y;
			int stopb;
			int map_no;
			int muki;
			int maze = 60;
			if( app.scr_hensu[ 299 ] == 0 ) {
				return;
			}
			map_no = this.gctrl_map_png_idx_get( app );
			stopb = app.map_data[app.gchr_x[cidx] / maze][app.gchr_y[cidx] / maze] & 0xFF ;
			// On an aligned KyukaTbl tile, the character slides one more cell in its
			// gchr_move_muki direction if get_atr_data returns 0 for that cell, and stops
			// otherwise.
			if(this.KyukaTbl[map_no] != -1 || app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0){
				if(app.gchr_x[cidx] % maze == 0 && app.gchr_y[cidx] % maze == 0 && stopb == this.KyukaTbl[map_no]){
					// A gchr_move_muki outside 0..3 leaves both offsets at 0, so get_atr_data is
					// asked about the current cell.
					MOV_X = MOV_Y= 0 ;
					if(app.gchr_move_muki[cidx] == 0){
						MOV_X = maze;
						MOV_Y = 0;
					}else if(app.gchr_move_muki[cidx] == 1){
						MOV_X = 0;
						MOV_Y = -maze;
					}else if(app.gchr_move_muki[cidx] == 2){
						MOV_X = -maze;
						MOV_Y = 0;
					}else if(app.gchr_move_muki[cidx] == 3){
						MOV_X = 0 ;
						MOV_Y = maze;
					}
					// For example, at (120, 180) with muki 2, the cell at (60, 180) is probed. A
					// non-zero result zeroes the step and clears bits 64 and 2048 (mask 2112).
					muki = this.get_atr_data( app, app.gchr_x[cidx] + MOV_X , app.gchr_y[cidx] + MOV_Y) ;
					if(muki == 0){
						app.mov_yuka_x[midx] = ( short )MOV_X ;
						app.mov_yuka_y[midx] = ( short )MOV_Y ;
					}else {
						app.mov_yuka_x[midx] = 0 ;
						app.mov_yuka_y[midx] = 0 ;
						app.gchr_flg[cidx] &= (  ~2112 );
					}
				}else if((app.gchr_flg[cidx] & 2048) != 0){
					app.mov_yuka_x[midx] = 0 ;
					app.mov_yuka_y[midx] = 0 ;
					app.gchr_flg[cidx] &= (  ~2112 );
				}
			}
			// A slide is applied only while bit 1024, which the jidou step sets, is off, so a
			// floor step already under way takes precedence.
			if((app.gchr_flg[cidx] & 1024) == 0){
				if(app.mov_yuka_x[midx] != 0 || app.mov_yuka_y[midx] != 0){
					app.gchr_object_x[cidx] += app.mov_yuka_x[midx];
					app.gchr_object_y[cidx] += app.mov_yuka_y[midx];
					app.gchr_spd[cidx] = (short)maze;
					app.gchr_flg[cidx] |= 64 | 2048;
					app.sftKeyChg = 0;
					app.sftKeyChg2 = 0;
				}
			}
		}
	}

	/// <summary>
	/// Requests the 3D object at GSYS.cobj_data_obj[8 + enemy slot], and object 13 under the
	/// treasure-number test, then runs rotation and trans_mode reset. flg is restored from
	/// flgBackup before return.
	/// </summary>
	private void emy_draw_ptn_sub( gameSystem.GameLib app, int idx, int ptn, int ptn2, int x, int y, int flg, int kage_flg ) {
		int scl, up, uv, mode, ux, uy, uaa, uab, uac, flgBackup; 
		int scr14 = 0; 
		up = 1;
		up += app.emy_draw_add_cnt ;
		flgBackup = flg ;
		scl = this.emy_draw_rate_get( app, idx );
		
		int difu = 0;
		if ( flg == 0 && ( app.btl_chr_flg2[ idx ] & 1024 ) != 0 ) {
			flg = 1;
			if ( app.btl_emy_no[ idx - this.shared_data.btl_ply_max ] == 26 ) {
				flg = 3;
			}
		}

		this.g3d_req( GSYS.cobj_data_obj[ ( 8 + ( int )( idx - this.shared_data.btl_ply_max ) ) ] );
		
		if(idx >= this.shared_data.btl_ply_max && (app.monster_dat_tbl[idx - this.shared_data.btl_ply_max][17] & 256) != 0 && app.btl_emy_no[idx - this.shared_data.btl_ply_max] >= 144){
			if(!app.takara_op_end){
				this.g3d_req( GSYS.cobj_data_obj[ 13 ] );
			}
		}

		// For an enemy index this is the exact negation of the test above, so btl_emy_ani_ctrl
		// runs unless object 13 was requested.
		if(((app.monster_dat_tbl[idx - this.shared_data.btl_ply_max][17] & 256) == 0) || app.btl_emy_no[idx - this.shared_data.btl_ply_max] < 144 || app.takara_op_end){
			this.btl_emy_ani_ctrl( app , idx - this.shared_data.btl_ply_max, -1 );
		}
		
		if(app.btl_chr_img_no[idx] == 20){
			this.M_postRotate2(50, 0, 0, app.boss_ring_roll_num);
			this.M_postRotate2(51, 0, 0, app.boss_ring_roll_num * -1);
			// boss_ring_roll_num moves a tenth of its gap toward boss_ring_roll_num2 per call, and
			// integer division stops it once the gap is under 10. For example, 0 toward 95 goes 9,
			// 17, 24 and settles at 86.
			if(app.boss_ring_roll_num != app.boss_ring_roll_num2){
				app.boss_ring_roll_num += (app.boss_ring_roll_num2 - app.boss_ring_roll_num) / 10;
			}
		}

		flg = flgBackup;
		app.trans_mode = 0;
		return;
	}

	/// <summary>
	/// Always returns 100, so any value scaled by it and divided by 100 is unchanged.
	/// </summary>
	private int emy_draw_rate_get( gameSystem.GameLib app, int idx ) {
		int rate = 100;
		return rate;
	}

	/// <summary>
	/// Returns an empty string for a party index. For an enemy, while btl_esc_flg is set, a Giga or
	/// Nano prefix is chosen from btl_chr_flg2 bits, with Giga tested first.
	/// </summary>
	private string emy_name_get( gameSystem.GameLib app, int idx ) {
		string name = string.Empty;
		if ( idx >= this.shared_data.btl_ply_max ) {
			if ( app.btl_esc_flg ) {
				if ( ( app.btl_chr_flg2[ idx ] & 4194304 ) != 0 ) {
					if(japan){
						name = "ギガ";
					}else{
						name = "Giga ";
					}
				} else if ( ( app.btl_chr_flg2[ idx ] & 16777216 ) != 0 ) {
					if(japan){
						name = "ナノ";
					}else{
						name = "Nano ";
					}
				}
			}
			int emy_no = app.btl_emy_no[ idx - this.shared_data.btl_ply_max ];
			// Enemy numbers 144 to 149 use the hako name tables, indexed from 0, until
			// takara_op_end is set; every other case uses btl_mon_name.
			if ( emy_no >= 144 && emy_no < 150 && !app.takara_op_end ) {
				if(japan){
					name += this.hako_name_tbl[ emy_no - 144 ];
				}else{
					name += this.e_hako_name_tbl[ emy_no - 144 ];
				}
			} else {
				name += app.btl_mon_name[ idx - this.shared_data.btl_ply_max ];
			}
		}
		return name;
	}

	/// <summary>
	/// Returns 33 when ace_soubi_chk(idx, 276) is non-zero, otherwise 0.
	/// </summary>
	private int datk_rand_get( gameSystem.GameLib app, int idx ) {
		int outputRand = 0;
		if(this.ace_soubi_chk(app, idx, 276) != 0) {
			outputRand = 33;
		}

		return outputRand;
	}

	/// <summary>
	/// In battle, with bit 268435456 of btl_chr_flg2 set, the cost is halved with rounding down but
	/// never goes below 1: 7 gives 3 and 1 gives 1. Any cost of 0 or less also becomes 1 in that
	/// case.
	/// </summary>
	private int ace_shouhi_sp_get( gameSystem.GameLib app, int idx, int sp, int skl_idx ) {
		int out_sp;
		
		if((app.battle_flg == true) && (app.btl_chr_flg2[idx] & 268435456) != 0) {
			sp >>= 1;
			if(sp <= 0) {
				sp = 1;
			}
		}
		out_sp = sp;

		return out_sp;
	}

	/// <summary>
	/// Returns 1 when tag may be hit: a party member with none of the 0x10A0000 bits, any character
	/// at btl_chr_pos 0, or any target when the acting character has an item whose item_dat_tbl
	/// column 1 is 1 and bit 0x40000000 is clear. An area of 7 or more whose area minus 3 is empty
	/// per area_chr_chk also counts.
	/// </summary>
	private int btl_atk_chk( gameSystem.GameLib app , int tag ) {
		int Result = 0;

		if ( ( tag < this.shared_data.btl_ply_max ) && ( app.btl_chr_flg[ tag ] & 0x10A0000 )  == 0 ) {
			Result = 1;
		}else if(this.shared_data.btl_chr_pos[ tag ] == 0 || (app.scr_hensu[ 514 + app.scr_hensu[ 269 + this.shared_data.btl_act_que_tbl[ 0 ] ] ] >= 0 && item_dat_tbl[app.scr_hensu[ 514 + app.scr_hensu[ 269 + this.shared_data.btl_act_que_tbl[ 0 ] ] ]][1] == 1 && ( app.btl_chr_flg2[ this.shared_data.btl_act_que_tbl[ 0 ] ] & 0x40000000 ) == 0)) {
			Result = 1;
		}else if(this.shared_data.btl_chr_area[ tag ] >= 7 && this.area_chr_chk( app, this.shared_data.btl_chr_area[ tag ] - 3, 0 ) == 0) {
			Result = 1;
		}
		// For command 1 with weapon 123 or 146 per chr_wep_chk, any target not at position 0 is
		// refused, overriding the earlier results.
		if(app.btl_com_dat == 1) { //普通攻撃
			if(chr_wep_chk(app, this.shared_data.btl_act_que_tbl[0], 123) != 0 || chr_wep_chk(app, this.shared_data.btl_act_que_tbl[0], 146) != 0) {
				if(this.shared_data.btl_chr_pos[tag] != 0) {
					Result = 0;
				}

			}
		}

		return Result;
	}

	// get the weapon type, loads the charater tbl and selects the array spot and returns the weapon type.
	private int get_wep_type( gameSystem.GameLib app, int chr, int mode ) {
		return this.chr_soubi_wep_tbl[chr][0] ;
	}

	/// <summary>
	/// Returns the position, among the first three entries of the character's row, of the first one
	/// equal to type; type -1 means the column-0 weapon. No match falls back to 0.
	/// </summary>
	private int get_wep_type_tbl_idx( gameSystem.GameLib app, int chr, int type) {
		int i ;

		if ( type == -1 ) {
			type = this.get_wep_type( app, chr, 0) ;
		}
		for(i = 0; i < 3; i++){
			if(this.chr_soubi_wep_tbl[chr][i] == type){
				break;
			}
		}
		if(i == 3){
			i = 0;
		}

		return i; 
	}

	private void time_gold_draw( gameSystem.GameLib app , int x , int y ) {
		setFont(0, 24 * 150 / 100);

		// The two side pieces are stretched to fill the margins around the header. For example,
		// screen_ofx 38 gives ((22+38)/3 + 0.009) * 100, which truncates to 2000 percent.
		this.draw_ptn_sub( app , 229 , -this.screen_ofx + x - 22 , y , ( int )( ( ( 22 + this.screen_ofx ) / 3.0f + 0.009 ) * 100 ) , 100 , 0 ) ;
		this.draw_ptn_sub( app , 230 , x + 916 , y , ( int )( ( ( this.screen_width - 938 ) / 3.0f + 0.009 ) * 100 ) , 100 , 0 ) ;
		this.draw_ptn( app , 228 , x , y ) ;

		__setColor( app , 0xffffff ) ;
		if(japan){
			this._drawString( "GOLD" , x + 660 - 22 , y + 462 - 452 - 5 ) ;
		}else{
			this._drawString( "Gold" , x + 660 - 22 , y + 462 - 452 - 5 ) ;
		}
		this.draw_kazu_str( app , this.sint_get( app , app.scr_hensu , 308 ) , 1 , x + 624 - 22 , y + 462 - 452 - 5 );

		this._drawString( "AGP" , x + 336 , y + 462 - 452 - 5 ) ;
		// Outside battle the stored AGP is shown; in battle, btl_shouhi_agp_num is added to it.
		if(!app.battle_flg){
			this.draw_kazu_str( app , this.sint_get( app , app.kakin_hensu , 0 ) , 1 , x + 300 , y + 462 - 452 - 5 ) ;
		}else{
			this.draw_kazu_str( app , this.sint_get( app , app.kakin_hensu , 0 ) + app.btl_shouhi_agp_num , 1 , x + 300 , y + 462 - 452 - 5 ) ;
		}

		setFont(0, 16 * 150 / 100);
		int lp1;
		int lp2;
		// The game time is treated as milliseconds and split into hours, minutes and seconds. For
		// example, 3,725,000 gives 3725 s, shown as "  1:02:05" with hours padded to 3 characters.
		long lp3 = this.now_get_game_time( app );
		lp3 /= 1000;
		lp1 = ( int )( lp3 / 3600 );
		lp3 %= 3600;
		lp2 = ( int )( lp3 / 60 );
		lp3 %= 60 ;
		string game_time_str = string.Format("{0, 3}:{1, 2:d2}:{2, 2:d2}", lp1, lp2, lp3);
		this._drawString( game_time_str , x + 884 - 32 - 12 , y + 10 ) ;
		// Restores the 36-point font (24*150/100) used above, so the header leaves the font as it
		// found it.
		setFont(0, 24 * 150 / 100);
	}

	/// <summary>
	/// With time -1, returns 1 if any party member still has a positive lvup_ani or lvup_cnt in any
	/// of the three rows. Otherwise it returns 1 only if some member's lvup_ani in row 0 equals
	/// time.
	/// </summary>
	private int party_lvup_ani_end_chk( gameSystem.GameLib app , int time ) {
		int i;
		int Result = 0 ;

		for ( i = 0 ; i < this.shared_data.btl_ply_max ; ++i ) {
			if ( time == -1 ) {
				if ( app.lvup_ani[0][i] > 0 || app.lvup_cnt[0][i] > 0 ||
				app.lvup_ani[1][i] > 0 || app.lvup_cnt[1][i] > 0 ||
				app.lvup_ani[2][i] > 0 || app.lvup_cnt[2][i] > 0 ) {
					Result = 1;
					break;
				}
			} else {
				if ( app.lvup_ani[0][i] == time ) {
					Result = 1;
					break;
				}
			}
		}
		return Result;
	}

	/// <summary>
	/// Mode 0 returns 1 if any party member has a non-zero now_get_skill_max. Any other mode counts
	/// members whose get_skill_tbl_idx has reached that maximum, so three members with two finished
	/// returns 2.
	/// </summary>
	private int party_skill_get_chk( gameSystem.GameLib app , int mode ) {
		int i;
		int Result = 0 ;

		if ( mode == 0 ) {
			for ( i = 0 ; i < this.shared_data.btl_ply_max ; ++i ) {
				if ( this.now_get_skill_max( app , i ) != 0 ) {
					Result = 1;
					break;
				}
			}
		} else {
			for ( i = 0 ; i < this.shared_data.btl_ply_max ; ++i ) {
				if ( app.get_skill_tbl_idx[ i ] >= this.now_get_skill_max( app , i ) ) {
					Result++;
				}
			}
		}
		return Result;
	}

	/// <summary>
	/// Counts distinct values among the first get_item_cnt getItem entries by comparing each with
	/// all earlier ones, then adds one line when the list is non-empty. For example, {5, 5, 9}
	/// gives 2 + 1 = 3, and an empty list gives 0.
	/// </summary>
	private int get_item_draw_height( gameSystem.GameLib app ) {
		int i;
		int j;
		int Result = 0 ;
		for ( i = 0 ; i < app.get_item_cnt ; ++i ) {
			j = ( i - 1 );
			for ( ; j >= 0 ; --j ) {
				if(app.getItem[ i ] == app.getItem[ j ]) {
					break ;
				}
			}
			if ( j < 0 ) {
				Result++;
				}
		}
		if ( app.get_item_cnt > 0 ) {
			Result++;
		}
		return Result;
	}

	/// <summary>
	/// Mode 0 selects tex_draw_mode 0 and light 0; any other mode selects 2 and 1.
	/// </summary>
	private void nor_3d_init( gameSystem.GameLib app , int mode ) {
		if ( mode == 0 ) {
			app.tex_draw_mode = 0 ;
		} else {
			app.tex_draw_mode = 2 ;
		}
		if ( mode == 0 ) {
			this.set_glLight( 0 ) ;
		} else {
			this.set_glLight( 1 ) ;
		}
	}

	/// <summary>
	/// Commands 2 and 9 with a skill whose column 11 is -2 return idx itself. Otherwise 20% of
	/// calls keep tag, and the rest switch half the time toward a random party member and half
	/// toward a random enemy, only when tag is on the other side.
	/// </summary>
	private int konran_skl_tag_chk( gameSystem.GameLib app , int idx , int tag , int skl_idx ) {
		int real_tag;
		int r_tag;
		int tag_flg = 0;
		if(app.btl_com_dat == 2 || app.btl_com_dat == 9){
			if(skill_data_tbl[ skl_idx ][11] == -2){
				return idx;
			}
		}

		if ( this.srnd( app )% 100 < 20 ) {
			return tag;
		}

		// Both rolls are drawn before tag_emy_chr_chg_chk, so srnd advances the same way whether
		// that check keeps tag or not.
		if ( this.srnd( app )% 100 < 50  ) {
			tag_flg = 1;
		}

		if ( this.tag_emy_chr_chg_chk( app ) == 0 ) {
			return tag;
		}

		if ( tag_flg == 0 ) {
		    if ( tag >= this.shared_data.btl_ply_max ) {
				// For example, with btl_ply_max 3, a roll of 7 picks party slot 1, which then
				// passes through target_reset.
				r_tag = this.srnd( app )% this.shared_data.btl_ply_max;

				tag = this.target_reset( app , r_tag , 1 );
			}
		} else {
		    if ( tag < this.shared_data.btl_ply_max ) {
				r_tag = this.srnd( app )% app.btl_emy_max + this.shared_data.btl_ply_max;

		        tag = this.target_reset( app , r_tag , 1 );
		    }
		}
		return tag;
	}

	/// <summary>
	/// Writes one message per attempt at steal_msg_idx; a skill with column 13 equal to 99 makes
	/// two attempts. Against an enemy with an item not yet taken, each attempt succeeds on 80% of
	/// rolls.
	/// </summary>
	private void skill_steal_set( gameSystem.GameLib app, int idx ) {
		int i, pro, max_idx ;

		pro = 80;
		max_idx = 1;

		if ( skill_data_tbl[ app.skillIdxSta ][ 13 ] == 99 ) {
			max_idx = 2;
		}

		for ( i = 0 ; i < max_idx ; ++i ) {
			
			if ( idx >= this.shared_data.btl_ply_max ) {
				if (  !app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][0] || !app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][1] ) {
					if ( this.srnd( app )% 100 < pro ) {
						app.steal_item_no[ app.steal_msg_idx ] = -1;
						// On success, 85% of rolls, or every roll when skill column 12 is 0, aim
						// at item 1 (monster column 13) unless column 12 is 2, which aims at item
						// 2 (column 14). The remaining 15% aim at item 2, and steal_end_chk lets
						// each item be taken only once.
						if ( this.srnd( app )%100 < 85 ||  skill_data_tbl[ app.skillIdxSta ][12] == 0 ) {
							if( skill_data_tbl[ app.skillIdxSta ][12] != 2 ) {
								if (  !app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][0] && app.monster_dat_tbl[ app.Attack_Target - this.shared_data.btl_ply_max ][13] != -1 ) {
									app.steal_item_no[ app.steal_msg_idx ] = ( sbyte )app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][13];
									app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][0] = true;//Item 1
								}
							} else {
								if (  !app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][1] && app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][14] != -1 ) {
									app.steal_item_no[ app.steal_msg_idx ] = ( sbyte )app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][14];
									app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][1] = true;//Item 2
								}
							}
						} else {
							if (  !app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][1] && app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][14] != -1 ) {
								app.steal_item_no[ app.steal_msg_idx ] = ( sbyte )app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][14];
								app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][1] = true;//Item 2
							}
						}

						if ( app.steal_item_no[ app.steal_msg_idx ] != -1 ) {
							// The item is added only while fewer than 99 are held, but the success
							// message is written either way.
							if ( this.get_have_item_num( app, app.steal_item_no[ app.steal_msg_idx ], 0 ) < 99 ) {
								this.item_chk( app, app.steal_item_no[ app.steal_msg_idx ], 1 );
							}
							if(japan){
								app.steal_msg[ app.steal_msg_idx ] = string.Format("{0}を盗んだ", item_nam_tbl[app.steal_item_no[ app.steal_msg_idx ]]);
							}else{
								app.steal_msg[ app.steal_msg_idx ] = string.Format("Stole {0}!", e_item_nam_tbl[app.steal_item_no[ app.steal_msg_idx ]]);	
							}
						} else {
							// steal_item_no stays -1 when the chosen item was already taken or is
							// absent, and the message then depends on whether the enemy lists any
							// item at all.
							if ( app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][13] != -1 ||
							 app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][14] != -1 ) {
							 	if(japan){
									app.steal_msg[ app.steal_msg_idx ] = string.Format("{0}から盗めなかった", this.emy_name_get( app, idx) );
								}else{
									app.steal_msg[ app.steal_msg_idx ] = string.Format("Could not steal from {0}.", this.emy_name_get( app, idx) );
								}
							} else {
								if(japan){
									app.steal_msg[ app.steal_msg_idx ] = string.Format("{0}は盗める物がない", this.emy_name_get( app, idx) );
								}else{
									app.steal_msg[ app.steal_msg_idx ] = string.Format("There is nothing to steal from {0}.", this.emy_name_get( app, idx) );
								}
							}
						}

					} else {
						// A failed roll against an enemy with no items sets both steal_end_chk
						// flags, so later attempts go straight to the nothing-to-steal message.
						if ( app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][13] == -1 && app.monster_dat_tbl[ idx - this.shared_data.btl_ply_max ][14] == -1 ) {
							app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][0] = true;
							app.steal_end_chk[ idx - this.shared_data.btl_ply_max ][1] = true;
							if(japan){
								app.steal_msg[ app.steal_msg_idx ] = string.Format("{0}は盗める物がない", this.emy_name_get( app, idx) );
							}else{
								app.steal_msg[ app.steal_msg_idx ] = string.Format("There is nothing to steal from {0}.", this.emy_name_get( app, idx) );
							}
						} else {
							if(japan){
								app.steal_msg[ app.steal_msg_idx ] = string.Format("{0}から盗めなかった", this.emy_name_get( app, idx) );
							}else{
								app.steal_msg[ app.steal_msg_idx ] = string.Format("Could not steal from {0}.", this.emy_name_get( app, idx) );
							}
						}
					}
				} else {
					if(japan){
						app.steal_msg[ app.steal_msg_idx ] = string.Format("{0}は盗める物がない", this.emy_name_get( app, idx) );
					}else{
						app.steal_msg[ app.steal_msg_idx ] = string.Format("There is nothing to steal from {0}.", this.emy_name_get( app, idx) );
					}
				}
			} else {
				// A party index gets a refusal message and no roll.
				if(japan){
					app.steal_msg[ app.steal_msg_idx ] = "仲間から盗むなんてとんでもない！";
				}else{
					app.steal_msg[ app.steal_msg_idx ] = "Stealing from a companion? How despicable!";	
				}
			}
			// The index advances on every attempt, refusals included, so two attempts fill two
			// message slots.
			app.steal_msg_idx++;
		}
	}

	private void nor_atk_flg_reset( gameSystem.GameLib app ) {
		// Clears the hit and critical flags for the first 12 entries.
		for( int i = 0 ; i < 12 ; ++i ) {
			app.nor_atk_hit_flg[i] = false ;
			app.nor_atk_cri_flg[i] = false ;
		}
	}
}
