/************************************************************/
/*				ゲーム基礎システム							*/
/*															*/
/*															*/
/*		gameSystem.java				2008.12.26				*/
/*															*/
/************************************************************/

public partial class gameSystem {
	
	/************************************************************/
	/*	歩数修正													*/
	/*		引　数	No.			(0〜11)							*/
	/*				code		(0〜7)							*/
	/*				flg			( n/a )							*/
	/*	返り値							正常に動いているか			*/
	/*																*/
	/************************************************************/
	private int gctrl_gchr_move(GameLib app, int num, sbyte code, short movesize,  int flg, int speed, int chrSiz) {
		// `ret` is set to 0 and never changed, so every caller gets 0. `daas` holds the collision
		// value from `mov_hit_chk`; its bit 0x2000 is this method's own marker for a target that
		// is blocked and must not be slid past.
		int		ret, nuru_flg, map_flg, step = 0, daas, alt, h, mat;
		int		m;
		short	x, y, wx, wy, asx, asy, setod, setox, bsx, bsy;
		// `ac` keeps the caller's raw direction code. `code` is rewritten below: replaced when
		// negative, and folded to 0 or 2 for diagonals. The hit and slide checks still need the
		// unfolded value.
		sbyte	ac = code;
		int		move_map_hit = 0, ev_chr_format;
		
		/* 移動時間計測 */
		if (num == 0)
		{
			this.move_time_cnter_w = this.move_time_cnter;
		}
		m=0;
		// A set 0x0400 or 0x0008 flag makes every direction case below snap the new target onto
		// the KEY_DIR_3 grid.
		if((app.gchr_flg[ num ] & (0x0400 | 0x0008)) != 0){
			m=1;
		}
		if (num<2){
			player_move_flg =1;
		}
		
		ev_chr_format = speed;

		mat = 0;

		// For the first two characters, a -1 in `chr_ptn_lock_wait` is replaced with 6 before
		// moving.
		if( num<2 && app.chr_ptn_lock_wait[ num ] == -1) {
			app.chr_ptn_lock_wait[ num ] = 6;
		}
		
		move_map_hit = 0;
		step=0;
		
		// A negative code repeats the previous move stored in `gchr_old_move`. With -2, movesize
		// and speed are also zeroed, so the character keeps its last direction but does not
		// advance.
		if( code<0) {
			if(code == -2) {
				movesize = 0;
				speed = 0;
			}
			code = app.gchr_old_move[ num ];
		}
		app.gchr_spd[ num ] = (short)speed;
		
		app.gchr_move_muki[ num ] = ( sbyte )(code & KEY_DIR_3);
		
		x = (short)(app.gchr_x[ num ]);
		y = (short)(app.gchr_y[ num ]);
		// `alt` is the map attribute of the cell under the current position. It is compared later
		// with `atrWlk` thresholds to decide the stride slip-through and the slide.
		alt = map_hit_get( app, num, ( x + KEY_DIR_18 ) / 60, ( y + KEY_DIR_18 ) / 60 );
		// `now_worp_hit` is cleared on every call. It is set to 1 only for the `plyIdx` character,
		// when `gctrl_ex_worp_hit_chk` returns 0.
		app.now_worp_hit = 0;
		if( num== app.plyIdx) {
			if( gctrl_ex_worp_hit_chk( app, num, x, y ) == 0) {
				app.now_worp_hit = 1;
			}
		}
		wx = wy = 0;
		// The slide target is reset to -1 so a value left by an earlier call is not reused. It is
		// only read after `chr_nuru_move_chk` reports a slide.
		app.nuru_yw = app.nuru_xw = -1;
		nuru_flg = 0;
		if( speed == 0 || movesize == 0 ) {
			/* 動いていない時は歩数修正を行わない */
			speed = movesize = 0;
		}else
		if( mat == 0 && flg != 4 && movesize == speed  ) {
			// `(n + G - 1) / G * G` with G = KEY_DIR_3 rounds up to the grid; for example, with a
			// grid of 4, a step of 7 becomes 8. `mat` is 0 throughout this method, so only `flg`
			// and the equality test decide this branch.
			speed = movesize = (short) ( (movesize + KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
		}
		
		// Normal movement: when speed does not divide the grid, movesize becomes one grid step and
		// speed becomes movesize divided by the frame count `ceil(movesize/speed)`. For example,
		// with a grid of 10 and speed 7: movesize 10, frames `(10+6)/7 = 2`, speed `10/2 = 5`.
		if(app.move_masu_flg == 0 && flg != 4 ){
			/* 通常移動 */
			if(speed%KEY_DIR_3 != 0 ){
				movesize = (short) ((speed+KEY_DIR_3-1)/KEY_DIR_3 * KEY_DIR_3);
				speed = (movesize + speed-1)/speed;
				speed = movesize/speed;
			}else{
				movesize = (short)speed;
			}
		}
		
		ret = 0;
		// The position is only advanced when the KEY_DIR_4 bit of code is clear. With that bit
		// set, the whole collision block below is skipped as well.
		if( ( code & KEY_DIR_4 ) == 0 ) {
			/* 斜め移動ではない */
			if( num < 2 ) {
				app.ply_fmov_muki[ num ] = code;
				// The sub character's speed is replaced by `ply_spd_chg` only when bits 2 and 0x80
				// of `scr_hensu[1394]` are both set.
				if( num == app.ply_sub_num && app.ply_spd_chg[ num ] != 0 && ( app.scr_hensu[ 1394 ] & 2 ) != 0 && ( app.scr_hensu[ 1394 ] & 0x80 ) != 0 ) {
					speed = movesize = app.ply_spd_chg[ num ];
				}
			}
			// Each case adds movesize on the moving axes and records the same delta in `wx`/`wy`.
			// When snapping applies, an axis moving in the positive direction rounds up and the
			// others round down, so the target lands on the grid point reached in the direction of
			// travel. Diagonal codes fold to 0 or 2 so the stored facing is horizontal.
			switch( code ) {
			case 0:
				/* RIGHT */
				x = (short)(x + movesize);
				wx = (short) (wx + movesize);
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short) ((x+KEY_DIR_3-1)/KEY_DIR_3 * KEY_DIR_3);
					y = (short) (y/KEY_DIR_3*KEY_DIR_3);
				}
				break;
			case 1:
				/* UP */
				y = (short)(y - movesize);
				wy = (short)(wy - movesize);
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short)(x/KEY_DIR_3*KEY_DIR_3);
					y = (short)(y/KEY_DIR_3*KEY_DIR_3);
				}
				break;
			case 2:
				/* LEFT */
				x = (short)(x-movesize);
				wx = (short)(wx-movesize);
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short)(x/KEY_DIR_3*KEY_DIR_3);
					y = (short)(y/KEY_DIR_3*KEY_DIR_3);
				}
				break;
			case 3:
				/* DOWN */
				y = (short)(y+movesize);
				wy = (short)(wy+movesize);
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short)(x/KEY_DIR_3*KEY_DIR_3);
					y = (short)((y+KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
				}
				break;
			case 4:
				/* 右上 */
				x = (short)(x+movesize);
				y = (short)(y-movesize);
				wx = (short)(wx+movesize);
				wy = (short)(wy-movesize);
				code = 0;
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short)((x+KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
					y = (short)(y/KEY_DIR_3*KEY_DIR_3);
				}
				break;
			case 5:
				/* 左上 */
				x = (short)(x-movesize);
				y = (short)(y-movesize);
				wx = (short)(wx-movesize);
				wy = (short)(wy-movesize);
				code = 2;
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short)(x/KEY_DIR_3*KEY_DIR_3);
					y = (short)(y/KEY_DIR_3*KEY_DIR_3);
				}
				break;
			case 6:
				/* 左下 */
				x = (short)(x-movesize);
				y = (short)(y+movesize);
				wx = (short)(wx-movesize);
				wy = (short)(wy+movesize);
				code = 2;
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short)(x/KEY_DIR_3*KEY_DIR_3);
					y = (short)((y+KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
				}
				break;
			case 7:
				/* 右下 */
				x = (short)(x+movesize);
				y = (short)(y+movesize);
				wx = (short)(wx+movesize);
				wy = (short)(wy+movesize);
				if(m!=0 || (app.move_masu_flg==2 && num<2) || (mat!=0 && num==app.plyIdx)){
					x = (short)((x+KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
					y = (short)((y+KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
				}
				code = 0;
				break;
			}
		}
		
		// For the first two characters with a speed override that does not divide the grid, both
		// axes are rounded up to the grid.
		if(num<2 && app.ply_spd_chg[ num ] != 0 && speed%KEY_DIR_3 != 0 ){
			x = (short) ((x+KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
			y = (short) ((y+KEY_DIR_3-1)/KEY_DIR_3*KEY_DIR_3);
		}
		// When movesize differs from speed, it is cut down to a multiple of 15; for example, 40
		// becomes 30.
		if( movesize != speed && movesize % 15 != 0){
			movesize = (short) (movesize/15 * 15);
		}
		
		// `map_flg` is 1 only when both target axes are on the grid. Off-grid targets skip
		// `mov_hit_chk` and keep `daas` at 0.
		map_flg = 1;
		if( ( x % KEY_DIR_3 ) != 0 || ( y % KEY_DIR_3 ) != 0 ) {
			map_flg = 0;
		}
		
		// Facing follows the move unless flag 0x0080 is set.
		if( ( app.gchr_flg[ num ] & 0x0080 ) == 0 ) {
			app.gchr_muki[ num ] = ( sbyte )( code & KEY_DIR_3 );
		}
		
		// With speed 0 this block is skipped, so no target is committed and only `gchr_spd` and
		// `gchr_move_muki` were updated above.
		if( ( code & KEY_DIR_4 ) == 0 && speed != 0 ) {				/* 斜め移動は無い */
				if (map_flg == 0){
					
					daas = 0;
				}else{
					daas = mov_hit_chk(app, num , x , y , (sbyte)ac, 0 );
					// A stride longer than KEY_DIR_3 can jump a whole cell. If the current cell's
					// `alt` is above `atrWlk[KEY_DIR_10]` and the target looks open, the half-way
					// cell (offset by `nuru_chk_tbl[ac][0]`) is checked too. If that cell blocks,
					// `daas` becomes 0x2000.
					if( speed > KEY_DIR_3 ) {
						if( alt > app.atrWlk[ KEY_DIR_10 ] && daas < app.atrWlk[ 1 ] ) {
							/* 大股移動によるすり抜け(半マスまで移動可能な範囲に壁が無く、大股移動で一マス飛び越えた時） */
							setox = (short)(( app.gchr_x[ num ] + nuru_chk_tbl[ ac ][ 0 ][ 0 ] ) / KEY_DIR_3 * KEY_DIR_3);
							setod = (short)(( app.gchr_y[ num ] + nuru_chk_tbl[ ac ][ 0 ][ 1 ] ) / KEY_DIR_3 * KEY_DIR_3);
							daas = mov_hit_chk( app, num , setox , setod , (sbyte)ac, 0 );
							if( daas >= app.atrWlk[ 1 ] ) {
								/* 結果的に移動可能な穴がない */
								daas = 0x2000;
							}
						}
					}
				}
			// The target is blocked or marked. A set `ply_hit_mst` absorbs one blocked hit for the
			// `plyIdx` character: it is cleared and no slide is tried.
			if( daas >= app.atrWlk[ 1 ] || ( daas & 0x2000 ) != 0 ) {
				/* 普通の空間 */
				if( num== app.plyIdx && app.ply_hit_mst != 0 ) {
					app.ply_hit_mst = 0;
				}else
				if( mat != 2 || num>=2 ){
					if( mat == 0 || num!=app.plyIdx ) {
						// A nonzero result from `chr_nuru_move_chk` means a slide is possible, and
						// the code then reads `nuru_xw`, `nuru_yw` and `nuru_vec`. The slide is
						// refused when `alt` lies in (`atrWlk[3]`, `atrWlk[5]`], the same band
						// tested as spike floor elsewhere.
						if( ( nuru_flg = chr_nuru_move_chk( app, num , (sbyte)ac, speed ) ) != 0 ) {
							
							/* ぬるズリ */
							if( alt <= app.atrWlk[ 3 ] || alt > app.atrWlk[ 5 ] ) {
								if( ( app.scr_hensu[ 1394 ] & 0x000c ) != 0 ) {
									/* スクリプトで動作中 */
									wx = (short)ply_mov_add_get( app, app.nuru_xw - app.gchr_x[ num ], speed );
									wy = (short)ply_mov_add_get( app, app.nuru_yw - app.gchr_y[ num ], speed );
								}
								x = app.nuru_xw;
								y = app.nuru_yw;
								if( speed > KEY_DIR_3 ) {
									if(num<2 && daas >= app.atrWlk[ 1 ]) {
										// `step` 2 is passed as the mode to `gctrl_gchr_move_add`.
										// There, mode 2 snaps the fixed-point position back to
										// whole units when the move finishes.
										step = 2;
									}
								}
								app.move_add_muki = ( sbyte )app.nuru_vec;
								if(( app.gchr_flg[ num ] & (0x0008 | 0x0080 | 0x0400) ) == 0)
								{	app.gchr_muki[ num ] =  ( sbyte )(app.nuru_vec & 3);
								}
								// `daas` is replaced with 3 in place of the blocking value, so the
								// slide position becomes the target. A `nuru_flg` of 2 turns this
								// into the 0x2000 marker instead.
								daas = 3;
								
								if( nuru_flg == 2 ) {
									daas = 0x2000;		/* 進行方向の床が歩けない床の場合はすり抜けしない */
								}
							}else {
								daas = 0x2000;		/* 進行方向の床が歩けない床の場合はすり抜けしない */
							}
						}
					}
				}
			}
				
				// An NPC (type 1, move type not 14) whose target holds `0x0100` or a character of
				// type 2 or 9 gets `daas = atrWlk[1]`. That fails the `< atrWlk[1]` test below, so
				// the NPC takes the blocked path unless flag 0x040000 or `flg` 3 applies.
				if( app.gchr_char_type[ num ] == 1 && app.gchr_move_type[ num ] != 14 && ( daas & 0x2000 ) == 0 ) {
					/* ＮＰＣなのに移動先にプレイヤーがきている */
					h = gctrl_chr_idx_search( app, num , x , y , 0 );
					if( h == 0x0100 ||
							( h != -1 && (app.gchr_char_type[ h ] == 2 || app.gchr_char_type[ h ] == 9))) {
						daas = (short)app.atrWlk[ 1 ];
					}
				}
				// The move is considered only without the 0x2000 marker, or with `flg` 2, or for
				// character types 2 and 9. Otherwise it falls to the blocked handling further
				// down, and only when `hp > 0`.
				if( ( daas & 0x2000 ) == 0 || flg == 2 || app.gchr_char_type[ num ] == 2 || app.gchr_char_type[ num ] == 9) {
					/* 大股歩きで歩幅歩きの人も越えられてしまうので戻ってしまう */
					if( daas < app.atrWlk[ 1 ] || ( app.gchr_flg[ num ] & 0x040000 ) != 0|| flg == 3 ) {
						/* ぶつからない時 */
						if( app.gchr_move_type[ num ] == 0 && app.plyIdx == num ) {
							app.ply_old_x = app.gchr_x[ num ];
							app.ply_old_y = app.gchr_y[ num ];
							app.ply_now_x = x;
							app.ply_now_y = y;
							// `move_map_hit` makes the method call `ply_trace` once at its end.
							move_map_hit = 1;
						}else
						if( app.gchr_move_type[ num ] == 5 ) {
							mov_flor_hit_chk( app, num , app.gchr_x[ num ] , app.gchr_y[ num ] , 0 );
						}
						
						app.gchr_old_move[ num ] = (sbyte)code;
						// `gchr_object_x`/`gchr_object_y` are the destination that
						// `gctrl_gchr_move_add` walks toward each frame. The first step is taken
						// right away with `eve` -1, the normal walking call.
						app.gchr_object_x[ num ] = x;
						app.gchr_object_y[ num ] = y;
						chr_height_set( app, num );
						gctrl_gchr_move_add( app, num , step , -1);
						if( app.gchr_move_type[ num ] == 5  ) {
							mov_flor_think( app, num , x , y );
						}
					}else {
						if( app.gchr_move_type[ num ] == 10 ) {
							/* 反射 */
							ac = (sbyte)(app.gchr_move_muki[num]+2 & 3);
							asx = app.gchr_object_x[ num ];
							asy = app.gchr_object_y[ num ];
							for (;;) {
								if( hit_chk( app, asx , asy , (sbyte)ac, 60 ) >= app.atrWlk[ 2 ] ) {
									break;
								}
								asx = app.hitX;
								asy = app.hitY;
							}
							app.gchr_object_x[ num ] = app.gchr_x[ num ] = asx;
							app.gchr_object_y[ num ] = app.gchr_y[ num ] = asy;
							app.genCnt = gctrl_chr_idx_search(app, num , asx , asy , 1 );
						}else
						if( app.gchr_move_type[ num ] == 11 ) {
							/* 逆反射 */
							app.gchr_move_muki[ num ] = ( sbyte )((app.gchr_move_muki[ num ] + 2) & 3);
							
						}else
						if( app.gchr_move_type[ num ] == KEY_DIR_0 ) {
							/* スイッチ */
							app.gchr_flg[ num ] = app.gchr_flg[ num ] | 0x10;
							app.map_rewrite_flg = 1;
						}else
						if( app.gchr_move_type[ num ] == KEY_DIR_1 ) {
							/* 割れる床 */
							app.gchr_atr_type[ num ] = 2;			/* 種別は床 */
							app.gchr_move_type[ num ] = 1;			/* 普通のＮＰＣ */
							app.gchr_hp[ num ] = 0;
							app.gchr_flg[ num ] &= ~0x02000080;
						}else {
							// `gchr_stp_cnt` counts blocked attempts and stops at 80.
							if( app.gchr_stp_cnt[ num ] < 80 ) {
								app.gchr_stp_cnt[ num ]++;
							}
							if( num == app.plyIdx ) {
								app.movKey = 0;
								// With `worpWalk` active, a blocked step marks both `worpWalk` and
								// `worpWalkOld` as 1 and sets walk-end bit 4 instead of trying a
								// jump.
								if(app.worpWalk!=0){
									app.worpWalk=app.worpWalkOld=1;
								 	app.player_walk_end_flg|=4;
								}else
								if((app.scr_hensu[ 1394 ] & 0x0010) == 0 ) {		/* 踏み切り板状態でなければ入る */
									// With `ply_jmp_cnt` starting at 0, the first two blocked
									// calls only count up; the third runs `ply_jump_chk` and
									// resets the counter.
									if( app.ply_jmp_cnt > 1 ) {		/* 歩幅がズレている時に止まってしまうので、カウントしてから入る */
										ev_chr_format = app.gchr_muki[ num ] & 3;
										app.ply_jmp_cnt = 0;
										if( ply_jump_chk( app, x , y , (sbyte)ev_chr_format ) > 0 ) {
											app.gchr_muki[ num ] =  (sbyte)ev_chr_format;
											app.scr_hensu[ 1394 ] |= KEY_DIR_4;	/* 踏み切り板状態 */
											app.gchr_flg[ num ] |= USER_KEY_BUTTON_MAX;	/* ジャンプ */
											// When bit 4 of `scr_hensu[1394]` is set, the jump
											// direction is mirrored onto the `ply_act_num`
											// character as well.
											if( (app.scr_hensu[ 1394 ] & 4)!=0 ) {
												app.gchr_muki[app.ply_act_num]=app.gchr_muki[num];
												app.gchr_move_muki[ app.ply_act_num ] = ( sbyte )app.gchr_muki[ num ];
											}
											app.ply_sub_jmp_vec = app.gchr_muki[num];
											ply_status_init( app );
											ply_act_init( app, app.plyIdx, 10 );
										}
									}else {
										app.ply_jmp_cnt++;
										
									}
								}
							}else
							{
								// For a non-`plyIdx` character with flag 0x1000000: set
								// `gchr_out_cnt` to KEY_DIR_4 unless the move type is 9 or flag
								// 0x04000000 is set, then clear flags 0x05080040, the damage
								// accumulator and `mst_mov_typ`.
								if((app.gchr_flg[ num ] & 0x1000000) != 0) {
									/* 見失った時は、売られたケンカは買わない */
									if( app.gchr_move_type[ num ] != 9 && ( app.gchr_flg[ num ] & 0x04000000 )  == 0 ) {
										app.gchr_out_cnt[ num ] = KEY_DIR_4;
									}
									app.gchr_flg[ num ] &= ~0x05080040;
									app.gchr_dam_acm[ num ] = 0;
									app.mst_mov_typ[ num ] = 0;
								}
							}
						}
					}
				}else if(app.gchr_hp[ num ] > 0) {
					if( app.gchr_stp_cnt[ num ] < 80 ) {
						app.gchr_stp_cnt[ num ]++;
					}
					if( num == app.plyIdx ) {
						app.movKey = 0;
						// A 0x2000-blocked step ends warp walking.
						if( ( daas & 0x2000 ) != 0 && app.worpWalk > 0 ) {
							app.worpWalk = app.worpWalkOld = 0;
						}

						// Facing for the look-ahead: the slide vector when `nuru_flg` is 2,
						// otherwise the move direction. `talk_chk` mode 1 returns the character in
						// front, or -1.
						int muki = (nuru_flg == 2) ? app.nuru_vec : app.gchr_move_muki[num];
						h = talk_chk( app, app.plyIdx , 
							app.gchr_x[app.plyIdx],
							app.gchr_y[app.plyIdx],
							(sbyte) muki,
							1 );
						if( h != -1 && (app.gchr_flg[ app.plyIdx ] & (0x0080 | 0x0040)) == 0) {
							if( app.gchr_char_type[ h ] == 1 && app.gchr_hp[ h ] > 0) {
								/* 敵がいる */
								if( num == 0 ) {
									// For character 0 facing a live type-1 character: when scroll
									// bit KEY_DIR_0 is clear and `char_atr_chk` holds, nothing
									// happens. Otherwise an idle enemy (nonzero `stp_cnt`, zero
									// `out_cnt`, move type not 9) turns 90° either way at random
									// from the player's facing, gets flag 0x0400 (which also makes
									// its own moves snap to the grid), and has `stp_cnt` reset.
									if( ( app.scr_hensu[ 1394 ] & KEY_DIR_0 ) == 0 && char_atr_chk( app, num , muki , h )) {
										/* 画面スライド中、壁方向の敵がいる時、攻撃できない場合 */
									}else
									if( app.gchr_stp_cnt[ h ] != 0 && app.gchr_out_cnt[ h ] == 0 && app.gchr_move_type[ h ] != 9 ) {
										app.gchr_muki[ h ] = ( sbyte )(app.gchr_muki[ app.plyIdx ] + ( ( srnd( app ) & 1 ) != 0  ? 1 : -1 ) & 3);		/* 振り向けさせる */
										app.gchr_flg[ h ] |= 0x0400;	/* ふるえる */
										app.gchr_stp_cnt[ h ] = 0;			/* 振り向く前の贖いは効かないように */
									}
								}
							} else
							if( num == 0 && app.ply_efe_num<0 && ( app.scr_hensu[ 1394 ] & KEY_DIR_0 ) == 0 && app.gchr_move_muki[ num ] < 4 && app.gchr_char_type[ h ] == 4 && app.gchr_muki[ h ] != 0 ) {
								// Push: only one object is pushed at a time, tracked in `pshChr`.
								// Speed is capped at KEY_DIR_3. `x`/`y` become the pushed object's
								// next position one speed step ahead.
								if( app.pshChr == -1 || app.pshChr == h ) {
									if( speed > KEY_DIR_3 ) {
										speed = KEY_DIR_3;
									}
									x = (short)muki_pos_get( app, 0 , app.gchr_x[ h ] , code , speed );
									y = (short)muki_pos_get( app, 1 , app.gchr_y[ h ]  , code , speed );
									if( ( daas = mov_hit_chk( app, h , x , y , code , 0 ) )< app.atrWlk[ 1 ] && ( daas & 0x2000 ) == 0 && psh_chk( app, h  ) ) {
										// `bsx`/`bsy` and `setox`/`setod` are one full 60-unit
										// cell ahead of the object and of the pusher. `wx`/`wy`
										// are the pusher's first speed step. The cross axis is
										// aligned to the object's line.
										bsx = (short)muki_pos_get( app, 0 , app.gchr_x[ h ] , code , 60 );
										bsy = (short)muki_pos_get( app, 1 , app.gchr_y[ h ]  , code , 60 );
										setox = (short)muki_pos_get( app, 0 , app.gchr_x[ num ] , code , 60 );
										setod = (short)muki_pos_get( app, 1 , app.gchr_y[ num ]  , code , 60 );
										wx = (short)muki_pos_get( app, 0 , app.gchr_x[ num ] , code , speed );
										wy = (short)muki_pos_get( app, 1 , app.gchr_y[ num ]  , code , speed );
										if( ( code & 1 ) == 0 ) {
											/* 左右移動ならy軸を修正 */
											wy = bsy = setod = y;
										}else {
											/* 上下移動ならx軸を修正 */
											wx = bsx = setox = x;
										}
										ply_trace( app );
										if( app.pshChr == -1 ) {
											
											snd_req_sub( app, KEY_DIR_4 ,3		/*JUNEBACK*/
												);
										}
										app.player_walk_end_flg |= 2;
										app.gchr_old_move[ num ] = (sbyte)code;
										app.gchr_object_x[ num ] = setox;
										app.gchr_object_y[ num ] = setod;
										/* 移動先を裏番設定する前に元の座標へ戻さないと、プレイヤーが */
										/* ぶつかった敵を裏まで動かしてしまう		*/
										
										app.gchr_x[ num ] = (short)(wx);
										app.gchr_y[ num ] = (short)(wy);
										// `ply_fmov_*` is a 16.16 fixed-point copy of the
										// position. It must follow the jump here, or
										// `gctrl_gchr_move_add` would measure from the old spot.
										app.ply_fmov_x[ num ] = (wx * 65536);	/* 移動前の浮動少数点座標を補正 */
										app.ply_fmov_y[ num ] = (wy * 65536);
										
										app.gchr_think_cnt[ num ] = 1;			/* 次のcheck_move_keyを防ぎ、gctrl_gchr_move_addに来るようにする */
										app.gchr_spd[ num ] = (short)speed;			/* 歩数修正 */
										app.pshChr = h;
										app.gchr_old_move[ app.pshChr ] = (sbyte)code;
										app.gchr_x[ app.pshChr ] = (short)(x);
										app.gchr_y[ app.pshChr ] = (short)(y);
										app.gchr_object_x[ app.pshChr ] =  (short)(bsx);
										app.gchr_object_y[ app.pshChr ] = (short)(bsy);
										
										// `think_cnt` 1 makes the object's next
										// `gctrl_gchr_move_add` call return 0xff without moving.
										app.gchr_think_cnt[ app.pshChr ] = 1;	/* 次のcheck_move_keyを防ぎ、gctrl_gchr_move_addに来るようにする */
										app.gchr_spd[ app.pshChr ] = (short)speed;		/* 歩数修正 */
										chr_height_set( app, num );
										chr_height_set( app, app.pshChr );
										// `pshCnt` is set only on the first push: `60/speed`
										// frames, at least 1. For example, speed 8 gives 7; speed
										// 0 leaves -1, which then becomes 1.
										if( app.pshCnt < 0 ) {
											/* 最初のキー入力時だけ正確にギザギザを残したまま動かすこと */
											if( speed > 0 ) {
												app.pshCnt = 60 / speed;
											}
											if( app.pshCnt < 1 ) {
												app.pshCnt = 1;
											}
										}
									}else {
										// A push that cannot proceed drops any active push,
										// setting `pshChr` and `pshCnt` back to -1.
										if( app.pshChr >= 0 ) {
											/* 押していない方に変更された時はギザギザを残しても動かない */
											app.pshChr = app.pshCnt = -1;
										}
									}
								}else
								if( app.pshChr >= 0 ) {
									app.pshChr = app.pshCnt = -1;
								}
							}
						}
					}else
					if((app.gchr_flg [ num ] & 0x1000000)!=0) {
						
						/* 見失った時は、売られたケンカは買わない */
						if( app.gchr_move_type[ num ] != 9 &&( app.gchr_flg[ num ] & 0x04000000) == 0 ) {
							app.gchr_out_cnt[ num ] = KEY_DIR_4;
						}
						// Same clearing as the earlier lost-target branch, except that
						// `gchr_dam_acm` is left unchanged here.
						app.gchr_flg[ num ] &= ~0x05080040;
						
						app.mst_mov_typ[ num ] = 0;
						
					}else
					if( app.gchr_move_type[ num ] >= 10 && app.gchr_move_type[ num ] <= KEY_DIR_1 ) {
						/* 反射or逆反射or床が割れる */
						app.worp_on_flg = 1;
						app.genCnt = gctrl_chr_idx_search( app, num , x , y , 1 );
						if( app.genCnt != -1 ) {
							if( app.gchr_char_type[ app.genCnt ] == 4 ) {
								app.gchr_move_type[ num ] = 1;
								app.gchr_hp[ num ] = 0;
								app.gchr_flg[ num ] &= ~(0x02000080);
							}
							if( app.gchr_hp[ app.genCnt ] > 0 ) {
								app.scr_hensu[ 11 ] = (short)(app.genCnt);
								Scr_event_go_chk( app, (short) num );
							}
						}
						if( app.gchr_move_type[ num ] == KEY_DIR_1 ) {
							/* 床が割れる */
							app.gchr_move_type[ num ] = 1;
							app.gchr_hp[ num ] = 0;
							app.gchr_flg[ num ] &= ~(0x02000080);
						}
					}
				}
		}
		
		// `ply_trace` runs here only for the committed normal move. The push path calls it on its
		// own.
		if( move_map_hit != 0 ) {
			ply_trace( app );
		}
		
		// The returned value is 0 on every path.
		return ret;
	}
	
	/************************************************************/
	/*																*/
	/*				キャラ座標微調整							*/
	/*		引　数	No			(0〜11)							*/
	/*				step		(0〜2)							*/
	/*	返り値							正常に動いているか			*/
	/*																*/
	/************************************************************/
	private int gctrl_gchr_move_add(GameLib app, int num, int mode, int eve) {
		// Advances character `num` one frame toward `gchr_object_x`/`gchr_object_y`. Returns 2
		// when arrived, 255 while still moving (0xff is the same value), or 0 when the `plyIdx`
		// character arrives holding a different direction.
		int		i, move_start, lspd, fspd;
		short	ax, ay;
		int		wx, wy;
		
		/* 動作過程：	gctrl_gchr_move( 表)		-->	gctrl_gchr_move_add*/
		/*		 		gctrl_gchr_move( 裏)		-->	gctrl_gchr_move_add( 戻り値255 )*/
		/*		 		(2と255のwhileループ)*/
		/*		 		gctrl_gchr_move_add( 最後)	-->	*/
		int	vecx = 0, vecy = 0;
		int tx,ty,stx=0,sty= 0, movx, movy, gx= 0,gy = 0;
		if( eve == -1 && num== app.plyIdx ) {
			player_old_mov =  2;
		}
		wx = wy = 0;
		// With `eve` -1, the `plyIdx` speed is saved in `old_speed`. The sub character reuses that
		// speed outside script locks, or 7 when `old_speed` is -1. `ply_spd_chg` overrides both.
		lspd = app.gchr_spd[ num ];
		if( eve == -1 ) {
			if( app.plyIdx == num ) {
				app.old_speed = lspd;
			}
			if( app.ply_sub_num == num && !Scr_lock_chk( app ) && app.move_chr_cnt == 0 && ( app.scr_hensu[ 1394 ] & 3 ) == 0 ) {
				
				if( app.old_speed != -1 ) {
					lspd = (short)(app.old_speed);
				}else {
					lspd = 7;		/* バグ対策 */
				}
			}
			
			if(num <2 && app.ply_spd_chg[ num ] != 0 ) {
				lspd = app.ply_spd_chg[ num ];
			}
		}
		move_start = 2;
		// A pushed object waits one call after being pushed: `think_cnt` is consumed and 0xff is
		// returned.
		if( app.pshChr == num ) {
			if( app.gchr_think_cnt[ num ] != 0 ) {
				app.gchr_think_cnt[ num ]--;
				return 0xff;
			}
		}
		
		// `ax`/`ay` are the signed distances left to the target; `tx`/`ty` are their absolute
		// values.
		tx = ax = (short)(app.gchr_object_x[ num ] - app.gchr_x[ num ]);
		ty = ay = (short)(app.gchr_object_y[ num ] - app.gchr_y[ num ]);
		if( tx < 0 ) {
			tx *= -1;
		}
		if( ty < 0 ) {
			ty *= -1;
		}
		if( num== app.plyIdx && eve == -1 ) {
			/* プレイヤーだけは、浮動小数点でチェック */
			
			wx = app.gchr_object_x[ num ] * 65536;
			wy = app.gchr_object_y[ num ] * 65536;
			
			gx = app.ply_fmov_x[ num ];
			gy = app.ply_fmov_y[ num ];
			movx = stx = wx - app.ply_fmov_x[ num ];
			movy = sty = wy - app.ply_fmov_y[ num ];
			
			/* 歩幅修正された速さで移動 */
			if( app.ply_fmov_spd[ num ] != 0 ) {
				fspd = app.ply_fmov_spd[ num ];
			}else {
				fspd = lspd * 65536;
			}
			// Diagonal slowdown: while both axes still differ, `fspd` is scaled by 49152/65536
			// (3/4) using a long, because `fspd * 49152` overflows an int. The result is floored
			// at 0.75 units per frame; for example, `lspd` 8 gives 6 units.
			if( app.chg_key_flg == 0 && !( ( app.ply_efe_num >= 3 && app.ply_efe_num <= 5 ) && app.ply_efe_cnt >= 0 ) ) {
				
				if(  stx == 0 || sty == 0 ) {
					/* 縦移動中か横移動中は基本速度 */
				}else
				if( stx != 0 && sty != 0 ) {
					/* 斜め移動中の時は速度を3/4に下げる */
					long xs;
					i = (int) (0.75*65536);
					xs = fspd;
					xs *= i;
					xs /= 65536;
					fspd = (int)xs;
					if(fspd<(i)) {
						fspd = i;
					}
					app.ply_buf_chk = 0;
				}
			}
			
			// `ply_fmov` advances by the full `fspd` on each moving axis, while `gx`/`gy` are
			// clamped to the remaining distance. On the last step `ply_fmov` therefore passes the
			// target whenever less than `fspd` remained.
			if( stx > 0 ) {
				vecx = fspd;
			} else
			if( stx < 0 ) {
				vecx = fspd * -1;
			}
			if( sty > 0 ) {
				vecy = fspd;
			}else
			if( sty < 0 ) {
				vecy = fspd * -1;
			}
			app.ply_fmov_x[ num ] += vecx;
			app.ply_fmov_y[ num ] += vecy;
			if ( movx< 0 ) {
				movx *= -1;
			}
			if ( movy< 0 ) {
				movy *= -1;
			}
			if( movx > fspd ) {
				movx = fspd;
			}
			if( movy > fspd ) {
				movy = fspd;
			}
			if( stx < 0 ) {
				movx *= -1;
			}
			if( sty < 0 ) {
				movy *= -1;
			}
			gx += movx ;
			gy +=  movy;
			// Dividing by 65536 truncates the fixed-point value toward zero to get whole
			// coordinates.
			app.gchr_x[ num ] = (short)(gx / 65536);
			app.gchr_y[ num ] = (short)(gy / 65536);
			if( gx != wx|| gy != wy ) {
				shared_data.sys_window_flg |= KEY_DIR_4;
				move_start = 255;
				// While moving, a `talk_chk` mode-3 value in (`atrWlk[3]`, `atrWlk[5]`] counts as
				// a spike step, and `srip_spc_key_set` runs unless `spike_chk` returns true.
				if( app.atrWlk[ 5 ] > 0 ) {				/* 棘床がある */
					/* 棘床の上で動いたかどうか鑑定する */
					if((i = talk_chk( app, num , app.gchr_x[ num ] , app.gchr_y[ num ] , app.ply_fmov_muki[ num ] , 3 )) > app.atrWlk[ 3 ] && i <= app.atrWlk[ 5 ] ) {
						if( !spike_chk( app ) ){
							srip_spc_key_set( app );
						}
					}
				}
			}else {
				// On arrival, mode 2 (the slide step from `gctrl_gchr_move`) snaps the fixed-point
				// position to whole units.
				if( mode == 2 ) {
					app.ply_fmov_x[ num ] = app.gchr_x[ num ] * 65536;
					app.ply_fmov_y[ num ] = app.gchr_y[ num ] * 65536;
				}
				
				if( app.chg_key_flg != 0 ) {
					app.chg_key_flgw = -1;
				}
			}
		}else {
			// Other characters step in whole units, each axis clamped to `lspd` on its own. For
			// example, a distance of (-10, 3) with `lspd` 4 moves (-4, 3).
			if( tx > lspd ) {
				tx = lspd;
			}
			if( ty > lspd ) {
				ty = lspd;
			}
			if( ax < 0 ) {
				tx *= -1;
			}
			if( ay < 0 ) {
				ty *= -1;
			}
			app.gchr_x[ num ] += (short)tx;
			app.gchr_y[ num ] += (short)ty;
			if( app.gchr_x[ num ] != app.gchr_object_x[ num ] || app.gchr_y[ num ] != app.gchr_object_y[ num ]) {
				if( num == app.ply_sub_num  && eve == -1 ) {
					// While the sub character is still moving, `old_speed` is cleared to -1.
					app.old_speed = -1;
				}
				move_start = 255;
			}
			if( num<2 ) {
				app.ply_fmov_x[ num ] = app.gchr_x[ num ] * 65536;	/* 移動前の浮動少数点座標を補正 */
				app.ply_fmov_y[ num ] = app.gchr_y[ num ] * 65536;
			}
		}
		
		if( eve != -1 ) {
			// Event-driven calls (`eve` not -1) stop here and skip all arrival handling.
			return move_start;
		}
		
		if( move_start == 2 ) {
			/* 移動終わっているかどうかの判断(副師弟使用時のみ) */
			if( num == app.ply_sub_num && app.move_masu_flg == 2 ) {
				player_main_sub( app, app.ply_sub_num );		/* 副師弟のAIを見る */
			}
			if( num== app.plyIdx) {
				app.player_walk_end_flg |= 4;
				
				/* プレイヤーが次の移動先に移動できるかどうかのチェック */
		        if( ( wx != app.ply_fmov_x[ num ] || wy != app.ply_fmov_y[ num ] )/* また浮動少数点で比較 */
				  )
				{
		        	/* プレイヤーの移動が間に合わない */
					/* 自分の進もうとしている方向キー取得 */
					int  mukix;
					// Fresh input wins and discards the buffered next position; otherwise the
					// buffered key from `ply_next_pos_key_get` is used.
					if( ( shared_data.sys_save[ KEY_DIR_16 ] != 0 ) ||
						( (shared_data.joy & DEF_KEY_MOVE) != 0 ) ) {
						/* 新規キー入力時は最新の先行取得キー方向で移動 */
						mukix =key_vect_get( shared_data.joy );
						if( app.ply_next_pos_x != -1 || app.ply_next_pos_y != -1 ) {
							ply_next_pos_init( app );		/* 先読みキーフラグクリア */
						}
					}else {
						mukix =key_vect_get( ply_next_pos_key_get( app ) );
					}
					
		            if( mukix == app.ply_fmov_muki[ num ] ) {
			            /* 移動しようとしている座標の上にキャラはいないか判定 */
			            int setx, sety, vx, vy, tsx, hit;
			            bool stop;
			            // `setx`/`sety` are the fixed position pushed one more step; `vx`/`vy` are
			            // the current one. Each is rounded to the grid in the direction of travel,
			            // up when positive and down when negative.
			            vx = tsx = app.ply_fmov_x[ num ];
			            if( vecx != 0 ) {
			            	tsx += vecx;
			            	setx = tsx / 65536;
			            }else {
			            	setx = tsx / 65536;
			            }
			            vx /= 65536;
			            if( stx > 0 ) {
							setx = (setx + KEY_DIR_3-1) /KEY_DIR_3 * KEY_DIR_3;
							vx = (vx + KEY_DIR_3-1) /KEY_DIR_3 * KEY_DIR_3;
						}else
						if( stx < 0 ) {
							setx = setx /KEY_DIR_3 * KEY_DIR_3;
							vx = vx /KEY_DIR_3 * KEY_DIR_3;
						}
			            vy = tsx = app.ply_fmov_y[ num ];
			            if( vecy != 0 ) {
			            	tsx += vecy;
			            	sety = tsx / 65536;
			            }else {
			            	sety = tsx / 65536;
			            }
			            vy /= 65536;
						if( sty > 0 ) {
							sety = (sety + KEY_DIR_3-1) /KEY_DIR_3 * KEY_DIR_3;
							vy = (vy + KEY_DIR_3-1) /KEY_DIR_3 * KEY_DIR_3;
						}else
						if( sty < 0 ) {
							sety = sety /KEY_DIR_3 * KEY_DIR_3;
							vy = vy /KEY_DIR_3 * KEY_DIR_3;
						}
			            stop = false;
			            // Continuation stops for a character ahead of move type KEY_DIR_4, for an
			            // event that `Scr_event_go_chk_sub` accepts, for `map_fal_chk`, or for a
			            // mode-99 value in 0..`atrWlk[3]`.
			            hit = talk_chk( app, num, (short)(setx) , (short)(sety) , (sbyte) mukix, 0 );
			            if( hit != -1 ) {
			            	if( app.gchr_move_type[ hit ] == KEY_DIR_4 ) {
			            		stop = true;
			            	}else {
			            		stop = Scr_event_go_chk_sub( app, (short)hit, 1 );
			            	}
			            }
			            if( !stop ) {
			            	if( map_fal_chk( app, num ) != 0 ) {
			            		stop = true;
			            	}else {
			            		hit = talk_chk( app, num, (short)(setx) , (short)(sety) , (sbyte) mukix, 99 );
			            		if( hit >= 0 && app.atrWlk[ 3 ] > 0 && hit <= app.atrWlk[ 3 ] ) {
			            			stop = true;
			            		}
			            	}
			            }
			            if( !stop ) {
			            	i = mov_hit_chk( app, num , (short)(setx) , (short)(sety) , app.ply_fmov_muki[ num ], 0 );
				            if( i < app.atrWlk[ 1 ] && ( i & 0x2000 ) == 0 ) {
								int lflag = 0;
							
								// `lflag` stays 0 only outside a script lock while a skill button,
								// `old_select_out_flg` or, for `plyIdx` 1, `joyTrg` bits
								// 0x03000000 are active. In that case the player stops even on
								// open ground.
								if(!(!Scr_lock_chk(app) &&
							    (app.ply_nor_skill_button != 0 || old_select_out_flg != 0 || (app.plyIdx == 1 && (shared_data.joyTrg & 0x03000000L) != 0 ))
								)){
				            		lflag=1;
								}
								if(lflag == 1){
									// Keeps the overshot position and retargets to the next grid
									// point, so the walk continues without a pause.
									app.gchr_x[ num ] = (short)(app.ply_fmov_x[ num ] / 65536);
									app.gchr_y[ num ] = (short)(app.ply_fmov_y[ num ] / 65536);
									app.gchr_object_x[ num ] = (short)(vx);
									app.gchr_object_y[ num ] = (short)(vy);
									app.player_walk_end_flg &= ~4;
									shared_data.sys_window_flg |= KEY_DIR_4;
									move_start = 255;
									if( app.atrWlk[ 5 ] > 0 ) {				/* 棘床がある */
										if((i = talk_chk( app, num , (short)(setx) , (short)(sety) , app.ply_fmov_muki[ num ] , 3 )) > app.atrWlk[ 3 ] && i <= app.atrWlk[ 5 ] ) {
											if( !spike_chk( app ) ) {
												srip_spc_key_set( app );
											}
										}
									}
									boots_ctrl( app );
								}
							}
						}else {
			                move_start = 0;
			            }
		            }
		        }
		        // Not continuing: the fixed-point copy is snapped to the whole position,
		        // discarding any overshoot. Mode 1 then adds the spike check and `boots_ctrl`.
		        if( move_start != 255 ) {
		        	/* セット */
		            app.ply_fmov_x[ num ] = app.gchr_x[ num ] * 65536;	/* 移動前の浮動少数点座標を補正 */
					app.ply_fmov_y[ num ] = app.gchr_y[ num ] * 65536;
		            if( mode == 1 ) {
						if( app.atrWlk[ 5 ] > 0 ) {				/* 棘床がある */
							if((i = talk_chk( app, num , app.gchr_x[ num ] , app.gchr_y[ num ] , app.ply_fmov_muki[ num ] , 3 )) > app.atrWlk[ 3 ] && i <= app.atrWlk[ 5 ] ) {
								/* 棘床の上で動いたかどうか鑑定する */
								if( !spike_chk( app ) ) {
									srip_spc_key_set( app );
								}
							}
						}
		            	boots_ctrl( app );
		            }
		        }
			}else
			if( app.gchr_char_type[ num ] == 4 && ( app.gchr_flg[ num ] & 0x2000000 ) != 0 ) {
				/* 棘床の上で置かれているならば消す */
				if( ( i = hit_chk( app, app.gchr_x[ num ] , app.gchr_y[ num ] , 0 , 0 ) )>= app.atrWlk[ 5 ] ) {
					app.gchr_move_type[ num ] = 1;			/* 普通のＮＰＣ */
					app.gchr_hp[ num ] = 0;
					app.gchr_flg[ num ] &= ~(0x02000080);
				}
			
			}
		
		}
		if( move_start == 255 ) {
 	    	// While moving with both bits of 0x0082 set, the speed and direction are recorded in
 	    	// `chr_ind_spd` and `chr_ind_muki`.
 	    	if( num== app.plyIdx && (app.scr_hensu[ 1394 ]
				& 0x0082) == 0x0082 ) {						/* 踏み切り板で台の上にある状態 */
			    app.chr_ind_spd = lspd;
			    app.chr_ind_muki = app.ply_fmov_muki[ num ];
			}
		}
		
		if( app.gchr_move_type[ num ] == 0 && num== app.plyIdx) {
			/* プレイヤー(主,副)位置補正 */
			ply_buf_update( app );						/* プレイヤーの移動ルート記録 */
			// This runs on every call for a move-type-0 `plyIdx` character, whether or not it has
			// arrived.
			app.ply_buf_chk = 0;							/* プレイヤーの移動先補正用変数初期化 */
		}
		
		return  move_start;
	}
}
