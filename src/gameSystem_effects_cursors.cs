/*
 * Runs timed full-screen transition effects, and also handles reflected battle damage, field-event
 * lookup, equipment changes and list cursors. efe_set stores an effect's kind, duration and
 * per-row or per-edge rates in fields on app. efe_draw reads those fields each frame and paints
 * the current step from the elapsed count, efe_draw_st_time minus efe_draw_time. disp_efe_ctrl
 * counts efe_draw_time down once per call; at zero it marks the effect done and can start a
 * follow-up effect or switch shared_data.gamPha. efe_wait_set uses this to chain a close onto the
 * player, an optional warp, and a reopen.
 */
using UnityEngine;

public partial class gameSystem {
	
	/// <summary>
	/// Clears bits 13 and 14 (mask 0x6000) of btl_chr_flg and bit 14 of btl_chr_flg2 for battler
	/// idx; all other bits are kept.
	/// </summary>
	private void ref_ere_del(GameLib app, int idx)
	{
		app.btl_chr_flg[idx] &= ~0x6000;
		app.btl_chr_flg2[idx] &= ~(1 << (14));
	}

	/// <summary>
	/// Does nothing once dam_ref_flg is true; either branch below sets it, so a second call has no
	/// effect until the flag is cleared elsewhere. Both branches act on the battler at
	/// btl_act_que_tbl[0].
	/// </summary>
	private void  ref_dam_set( GameLib app, int idx ) {
	// 反射
		if( !app.dam_ref_flg ) {
			if( skill_data_tbl[app.skillIdxSta][8] == 172 || skill_data_tbl[app.skillIdxSta][8] == 193 || skill_data_tbl[app.skillIdxSta][8] == 203 ) { // はんざき

				// Column KEY_DIR_1 holds the amount; zero skips this part, but dam_ref_flg is
				// still set below.
				if( skill_data_tbl[app.skillIdxSta][KEY_DIR_1] != 0 ) { // 回復する
					int heal_hp = skill_data_tbl[app.skillIdxSta][KEY_DIR_1];
					if( app.bcombo_num_idx <= 1 ) {
						if( app.btl_chr_hp_write[shared_data.btl_act_que_tbl[0]] - 1 < heal_hp ) { // 死なない
							heal_hp = app.btl_chr_hp_write[shared_data.btl_act_que_tbl[0]];
						}
						dam_draw_req( app, shared_data.btl_act_que_tbl[0], -heal_hp, 8, 14, 5 );
						drain_dam_set( app, 4, 0 );
					}
					else if ( app.bcombo_num_idx == 2 ) {
						if (app.scr_hensu[394 + app.scr_hensu[273]] - 1 < heal_hp)
						{ // 死なない
							heal_hp = app.scr_hensu[394 + app.scr_hensu[273]] - 1;
						}
                        app.scr_hensu[394 + app.scr_hensu[273]] -= (short)heal_hp;
					}
					else if ( app.bcombo_num_idx == 3 ) {
						if (app.scr_hensu[394 + app.scr_hensu[274]] - 1 < heal_hp)
						{ // 死なない
							heal_hp = app.scr_hensu[394 + app.scr_hensu[274]] - 1;
						}
                        app.scr_hensu[394 + app.scr_hensu[274]] -= (short)heal_hp;
					}
				}
				app.dam_ref_flg = true;
			}
 
			// The pending reflect amount is negated, passed through damage_counter_stop, negated
			// back, drawn with mode 3, then zeroed so it is used only once.
			if( app.ref_dam_pt != 0 ) {
				app.ref_dam_pt = damage_counter_stop( app, app.ref_dam_pt * -1, 0 ) * -1;
 
				dam_draw_req (app, shared_data.btl_act_que_tbl[0], app.ref_dam_pt, 8, 14, 3);
				app.dam_ref_flg = true;
				app.ref_dam_pt = 0;
			}
		}

	}
	
	/// <summary>
	/// efe_pos_set fills p with integer coordinates in hundredths; each is divided by 100, e.g. 250
	/// becomes 2.5f.
	/// </summary>
	private Vector3 tag_pos_vec_get( GameLib app, int idx) {
		int[] p = new int[3];
 
		efe_pos_set( app, idx, 0, p );
		return new Vector3( p[0] / 100.0f, p[1] / 100.0f, p[2] / 100.0f );
	}
	/// <summary>
	/// The duration is doubled, so time 4 gives 8 ticks of disp_efe_ctrl. Both the start time and
	/// the running counter get the same value; efe_draw uses their difference as elapsed ticks.
	/// </summary>
	private void efe_set( GameLib app, int flg, int time, int spd, int bg, int key_wait )
	{
		int i;

		time *= 2;
		
		// For kinds KEY_DIR_0 and 11, 9999 in spd or bg selects the defaults 480 and 320.
		switch( flg ) {
		case KEY_DIR_0:
		case 11:
			if( spd == 9999 ) {
				spd = 480;
			}
			if( bg == 9999 ) {
				bg = 320;
			}
			break;
		}
		app.efe_draw_flg = flg;
		app.efe_draw_st_time = app.efe_draw_time =  time;
		app.efe_draw_spd = spd;
		app.efe_draw_next_bg = bg;
		if( bg == 9 ) { // 移動先
			app.efe_draw_next_bg = app.scr_hensu[1090];
		}
		app.efe_draw_key_wait = key_wait;
 
		// Kinds 4 and 5 give each of 32 rows a random start x, -40 to -185 for a nonnegative srnd
		// result. Speed is in 1/32 pixel per tick, sized so the row reaches x 1048 at the end;
		// e.g. x -40, time 8: 1088*32/8 = 4352, and 4352*8/32 = 1088.
		if( flg == 5 || flg == 4 ) {
			for( i = 0; i < 32; i++ ) {
				app.efe_draw_slide_x[i] = (short)( -( 40 + ( srnd( app ) % 30 ) * 5 ) );
				app.efe_draw_slide_spd[i] = (short)( ( 1048 - app.efe_draw_slide_x[i] ) * 32 / time );
			}
		} else if( flg == 20 || flg == 19 ) {
			for( i = 0; i < 16; i++ ) {
				app.efe_draw_slide_x[i] = (short)( -( 8 * i ) );
				app.efe_draw_slide_spd[i] = (short)( 1440 / time );
			}
			for( i = 16; i < 32; i++ ) {
				app.efe_draw_slide_x[i] = (short)( -( ( 8 * 16 ) - ( 8 * ( i - 16 ) ) ) );
				app.efe_draw_slide_spd[i] = (short)( 1440 / time );
			}
		} else if( flg == 12 || flg == 11 ) {
			app.efe_draw_spd = app.efe_draw_next_bg = 0;
			if( time <= 0 ) time = 1;
			app.efe_para_fix[0] = ( bg << 12 ) / time; // 上半分
			app.efe_para_fix[1] = ( 640 - bg << 12 ) / time; // 下半分
			app.efe_para_fix[2] = ( spd << 12 ) / time; // 左半分
			if( screen_ofx != 0 ) {
				app.efe_para_fix[3] = ( screen_width - ( spd + screen_ofx ) << 12 ) / time; // 右半分
			} else {
				app.efe_para_fix[3] = ( 960 - spd << 12 ) / time; // 右半分
			}
		} else if( flg == 21 ) {
			// Per-tick zoom step in 16.16 fixed point toward spd/100; e.g. spd 150, zoom 1.0, time
			// 10: 0.5*65536/10 = 3276.
			app.efe_draw_next_bg = (int)( ( spd / 100.0f - layer_zoom[1] ) * 65536 / time );
		}
	}

	/// <summary>
	/// The screen is 960x640 unless screen_ofx is nonzero, when the left edge t is -screen_ofx and
	/// the width is screen_width. Once disp_efe_ctrl sets bit 0x80 on a finished effect, no case
	/// matches and nothing is drawn.
	/// </summary>
	private void efe_draw( GameLib app )
	{
		int i, j, w, t, l, h;
		int bg = 640;
		t = 0;
		l = 0;
		h = 640 >> 2;
		int width = 960;
		if( screen_ofx != 0 ) {
			t = -screen_ofx;
			width = screen_width;
		}
 
		if( shared_data.gamPha == 34 ) {
			str_canvas_flush();
		}
 
		switch( app.efe_draw_flg ) {
		case 10:
		case 1:
			h = 640; // 画面利用時
			// Flash: fills with col_tbl[next_bg] when (time/2) % (spd*2) < 2; e.g. with spd 3, on
			// two of every six half-steps.
			if( ( app.efe_draw_time / 2 ) % ( app.efe_draw_spd * 2 ) < 2 ) {
				__setColor( app, col_tbl[app.efe_draw_next_bg] );
				_fillRect( t, l, width, h );
			}
			app.map_rewrite_flg = 1;
			break;
		case 2:
			__setColor( app, 0x000000 );
			// Twelve bars on 20-pixel steps shrink by spd per elapsed tick from width/12 - 2 (78
			// at 960 wide) down to 0. They stay anchored at each step's right end. The height is
			// 640 unless next_bg is set.
			w = ( width / 12 ) - ( ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_spd );
			w -= 2;
			if( w < 0 ) {
				w = 0;
			}
			if( app.efe_draw_next_bg != 0 ) {
				bg = app.efe_draw_next_bg;
			}
			for( i = 0; i < 12; i++ ) {
				_fillRect( t + ( i * 20 + 20 - w ), l, w, bg );
			}
			app.map_rewrite_flg = 1;
			break;
		case 3:
			__setColor( app, 0x000000 );
			// Counterpart of case 2: bars grow from 2 by spd per tick, are capped at width/12, and
			// are anchored at i*20.
			w = ( ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_spd );
			w += 2;
			if( w > width / 12 ) {
				w = width / 12;
			}
			if( app.efe_draw_next_bg != 0 ) {
				bg = app.efe_draw_next_bg;
			}
			for( i = 0; i < 12; i++ ) {
				_fillRect( t + ( i * 20 ), l, w, bg );
			}
			app.map_rewrite_flg = 1;
			break;
		case 5:
			for( i = 0; i < 32; i++ ) {
				__setColor( app, 0x000000 );
				// Each 20-pixel row draws a seven-strip wedge (widths 8 to 32 and back) at its
				// moving front. A solid strip behind it widens with elapsed time.
				j = app.efe_draw_slide_x[i] + 8 + ( ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] / 32 );
				_fillRect( t + j, i * 20, 8, 2 );
				_fillRect( t + j, i * 20 + 2, 16, 3 );
				_fillRect( t + j, i * 20 + 5, 24, 3 );
				_fillRect( t + j, i * 20 + 8, 32, 4 );
				_fillRect( t + j, i * 20 + 12, 24, 3 );
				_fillRect( t + j, i * 20 + 15, 16, 3 );
				_fillRect( t + j, i * 20 + 18, 8, 2 );
 
				_fillRect( app.efe_draw_slide_x[i], t + i * 20, 8 + ( ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] / 32 ), 20 );
			}
			break;
		case 4:
			for( i = 0; i < 32; i++ ) {
				__setColor( app, 0x000000 );
				// Each 8-pixel row has a left-pointing wedge ending at j and solid black from j to
				// the right edge. The width is clamped at 0 once j passes the edge, so this kind
				// uncovers the screen.
				j = app.efe_draw_slide_x[i] + ( ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] / 32 );
				_fillRect( t + j - 8, i * 8, 8, 1 );
				_fillRect( t + j - 16, i * 8 + 1, 16, 1 );
				_fillRect( t + j - 24, i * 8 + 2, 24, 1 );
				_fillRect( t + j - 32, i * 8 + 3, 32, 1 );
				_fillRect( t + j - 24, i * 8 + 4, 24, 1 );
				_fillRect( t + j - 16, i * 8 + 5, 16, 1 );
				_fillRect( t + j - 8, i * 8 + 6, 8, 1 );
 
				_fillRect( t + j, i * 8, width - j >= 0 ? width - j : 0, 8 );
			}
			break;
		case 6:
			__setColor( app, 0x000000 );
			for( i = 0; i < 16; i++ ) {
				// Band i starts once elapsed exceeds i. Its thickness is 1 + 2*(elapsed - i),
				// capped at 20, and it is raised by elapsed, capped at 14. Bands mirror from the
				// top (14 + 20i) and the bottom (634 - 20i). E.g. elapsed 3: band 0 is 7 high at y
				// 11.
				if( 1 + app.efe_draw_st_time - app.efe_draw_time <= i ) {
					break;
				}
				w = 1 + ( ( ( 1 + app.efe_draw_st_time - app.efe_draw_time - i - 1 ) << 1 ) );
				if( w > 20 ) w  = 20;
				h = 1 + app.efe_draw_st_time - app.efe_draw_time - 1;
				if( h > 14 ) h  = 14;
 
				_fillRect( t, 14 + ( i * 20 ) - h, width, w );
				_fillRect( t, 634 - ( i * 20 ) - h, width, w );
			}
			break;
		case 8:
			__setColor( app, 0x000000 );
			for( i = 0; i < 2; i++ ) {
				// Frame thickness is 120*time/st_time in 16.16, shrinking toward 0; e.g. st 8,
				// time 4: 983040*4/65536 = 60. Side bars fill the gap between the top and bottom
				// bars.
				w = ( ( 120 << 16 ) / app.efe_draw_st_time ) * app.efe_draw_time / 65536;
				_fillRect( t, 0, width, w );
				_fillRect( t, 640 - w, width, w );
			}
			for( i = 0; i < 2; i++ ) {
				w = ( ( 120 << 16 ) / app.efe_draw_st_time ) * app.efe_draw_time / 65536;
				_fillRect( t, w, w, 640 - w * 2 );
				_fillRect( t + width - w, w, w, 640 - w * 2 );
			}
			app.map_rewrite_flg = 1;
			break;
		case 9:
			__setColor( app, 0x000000 );
			for( i = 0; i < 2; i++ ) {
				// Same frame as case 8 but scaled by elapsed time, so it grows from 0 to 120.
				w = ( ( 120 << 16 ) / app.efe_draw_st_time ) * ( app.efe_draw_st_time - app.efe_draw_time ) / 65536;
				_fillRect( t, 0, width, w );
				_fillRect( t, 640 - w, width, w );
			}
			for( i = 0; i < 2; i++ ) {
				w = ( ( 120 << 16 ) / app.efe_draw_st_time ) * ( app.efe_draw_st_time - app.efe_draw_time ) / 65536;
				_fillRect( t, w, w, 640 - w * 2 );
				_fillRect( t + width - w, w, w, 640 - w * 2 );
			}
			app.map_rewrite_flg = 1;
			break;
		case 11:
		case 12:
			__setColor( app, 0x000000 );
			// Kind 12 scales by elapsed ticks and closes onto the focus point; kind 11 scales by
			// the remaining count and opens from it. The +1 brings each side to its full distance
			// on the last step.
			j = ( app.efe_draw_flg == 12 ) ? ( app.efe_draw_st_time - app.efe_draw_time ) : app.efe_draw_time;
			j++;
			h = (int)( app.efe_para_fix[1] * j / 4096.0f );
			w = (int)( app.efe_para_fix[3] * j / 4096.0f );
			_fillRect( t, 0, width, (int)( app.efe_para_fix[0] * j / 4096.0f ) );
			_fillRect( t, 640 - h, width, h );
			_fillRect( t, 0, (int)( app.efe_para_fix[2] * j / 4096.0f ), 640 );
			_fillRect( t + ( width - w ), 0, w, 640 );
			break;
		case 13:
		case 14:
			// Alpha goes in the top byte with a truncated step of 255/st_time; e.g. st 10 gives 25
			// per tick. If st_time exceeds 255 the step is 0. Kind 13 fades with the remaining
			// count, kind 14 with elapsed, capped at 255. alpha_mode is set only around the fill.
			if( app.efe_draw_flg == 13 ) {
				i = 255 / app.efe_draw_st_time * app.efe_draw_time;
			} else {
				j = app.efe_draw_st_time - app.efe_draw_time;
				i = 255 / app.efe_draw_st_time * j;
				if( i > 255 ) {
					i = 255;
				}
			}
			shared_data.alpha_mode = 2;
			if( app.efe_draw_next_bg != 0 ) {
				bg = app.efe_draw_next_bg;
			}
			fillRectRGB( t, 0, width, bg, 0x000000 | ( ( i & 0xff ) << 24 ), 0, 1 );
			shared_data.alpha_mode = 0;
			i3d_flush(app);
			break;
		case 15:
		case 16:
			if( app.efe_draw_flg == 15 ) {
				// White version of cases 13 and 14, using alpha_mode 1.
				i = 255 / app.efe_draw_st_time * app.efe_draw_time;
			} else {
				j = app.efe_draw_st_time - app.efe_draw_time;
				i = 255 / app.efe_draw_st_time * j;
				if( i > 255 ) {
					i = 255;
				}
			}
			shared_data.alpha_mode = 1;
			if( app.efe_draw_next_bg != 0 ) {
				bg = app.efe_draw_next_bg;
			}
			fillRectRGB( t, 0, width, bg, 0xffffff | ( ( i & 0xff ) << 24 ), 0, 1 );
			shared_data.alpha_mode = 0;
			i3d_flush(app);
			break;
		case 17:
		case 18:
			// sin_get's result is scaled by spd and divided by 65536 to get the alpha byte. Kind
			// 17 takes its RGB from the bytes of efe_draw_next_bg; kind 18 uses white.
			i = ( 180 / app.efe_draw_st_time ) * ( app.efe_draw_st_time - app.efe_draw_time );
			i = app.efe_draw_spd * sin_get( i ) / 65536;
			int col;
			if( app.efe_draw_flg == 17 ) {
				shared_data.alpha_mode = 2;
				col = ( ( app.efe_draw_next_bg >> 0 ) & 0xff & 0xff ) | ( ( ( app.efe_draw_next_bg >> 8 ) & 0xff & 0xff ) << 8 ) | ( ( ( app.efe_draw_next_bg >> 16 ) & 0xff & 0xff ) << 16 ) | ( ( i & 0xff ) << 24 );
			} else {
				shared_data.alpha_mode = 1;
				col = 0xffffff | ( ( i & 0xff ) << 24 );
			}
			fillRectRGB( t, 0, width, 640, col, 0, 1 );
			shared_data.alpha_mode = 0;
			i3d_flush(app);
			break;
		case 20:
			__setColor( app, 0x000000 );
			// Even rows grow from the left and odd rows from the right edge; growth is
			// (elapsed+1)*speed. Their three strips step by 4 pixels to form a jagged edge,
			// reversed for rows 16 and up.
			for( i = 0; i < 32; i += 2 ) {
				if( i < 16 ) {
					_fillRect( app.efe_draw_slide_x[i], t + i * 20, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 8, 7 );
					_fillRect( app.efe_draw_slide_x[i], t + i * 20 + 7, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 4, 7 );
					_fillRect( app.efe_draw_slide_x[i], t + i * 20 + 14, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i], 6 );
				}	else {
					_fillRect( app.efe_draw_slide_x[i], t + i * 20, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i], 6 );
					_fillRect( app.efe_draw_slide_x[i], t + i * 20 + 6, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 4, 7 );
					_fillRect( app.efe_draw_slide_x[i], t + i * 20 + 13, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 8, 7 );
				}
			}
			for( i = 1; i < 32; i += 2 ) {
				if( i < 16 ) {
					_fillRect( t + width + app.efe_draw_slide_x[i] * -1 - ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] - 8, i * 20, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 8, 7 );
					_fillRect( t + width + app.efe_draw_slide_x[i] * -1 - ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] - 4, i * 20 + 7, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 4, 7 );
					_fillRect( t + width + app.efe_draw_slide_x[i] * -1 - ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i], i * 20 + 14, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i], 6 );
				} else {
					_fillRect( t + width + app.efe_draw_slide_x[i] * -1 - ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i], i * 20, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i], 6 );
					_fillRect( t + width + app.efe_draw_slide_x[i] * -1 - ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] - 4, i * 20 + 6, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 4, 7 );
					_fillRect( t + width + app.efe_draw_slide_x[i] * -1 - ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] - 8, i * 20 + 13, ( app.efe_draw_st_time - app.efe_draw_time + 1 ) * app.efe_draw_slide_spd[i] + 8, 7 );
				}
			}
			break;
		case 19:
			__setColor( app, 0x000000 );
			// Reverse of case 20: even rows shrink from width + 120 and odd rows retreat rightward
			// from a fixed 1080 span.
			for( i = 0; i < 32; i += 2 ) {
				if( i < 16 ) {
					_fillRect( t + app.efe_draw_slide_x[i], i * 20, width + 120 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 8, 7 );
					_fillRect( t + app.efe_draw_slide_x[i], i * 20 + 7, width + 120 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 4, 7 );
					_fillRect( t + app.efe_draw_slide_x[i], i * 20 + 14, width + 120 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i], 6 );
				}	else {
					_fillRect( t + app.efe_draw_slide_x[i], i * 20, width + 120 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i], 6 );
					_fillRect( t + app.efe_draw_slide_x[i], i * 20 + 6, width + 120 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 4, 7 );
					_fillRect( t + app.efe_draw_slide_x[i], i * 20 + 13, width + 120 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 8, 7 );
				}
			}
			for( i = 1; i < 32; i += 2 ) {
				if( i < 16 ) {
					_fillRect( t - 120 + app.efe_draw_slide_x[i] * -1 + ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i], i * 20, 1080 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i], 7 );
					_fillRect( t - 120 + app.efe_draw_slide_x[i] * -1 + ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 4, i * 20 + 7, 1080 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] - 4, 7 );
					_fillRect( t - 120 + app.efe_draw_slide_x[i] * -1 + ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 8, i * 20 + 14, 1080 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] - 8, 6 );
				} else {
					_fillRect( t - 120 + app.efe_draw_slide_x[i] * -1 + ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 8, i * 20, 1080 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] - 8, 6 );
					_fillRect( t - 120 + app.efe_draw_slide_x[i] * -1 + ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] + 4, i * 20 + 6, 1080 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i] - 4, 7 );
					_fillRect( t - 120 + app.efe_draw_slide_x[i] * -1 + ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i], i * 20 + 13, 1080 - ( app.efe_draw_st_time - app.efe_draw_time ) * app.efe_draw_slide_spd[i], 7 );
				}
			}
			break;
		case 21:
			// Only zoom changes here. disp_efe_ctrl sets the exact target at the end, so rounding
			// in the step does not build up.
			layer_zoom[1] += app.efe_draw_next_bg / 65536.0f;
			break;
		case 22:
			// Uses half of elapsed. Steps 0 and 2 flash white, steps 3-10 show frames 0-7 of
			// all_img[39], and later steps are black. Frame k is cut at (k%2*256, k/2*128), e.g.
			// step 6 gives frame 3 at (256, 128). The fills use fixed 960x640 at 0.
			i = ( ( app.efe_draw_st_time - app.efe_draw_time ) / 2 );
			if( i < 3 ) {
				if( ( i % 2 ) == 0 ) {
					__setColor( app, 0xffffff );
					_fillRect( 0, 0, 960, 640 );
				}
			} else if( i < 11 ) {
				i -= 3;
				SprReqSubF( shared_data.all_img[39], t, 0, ( i % 2 ) * 256, ( i / 2 ) * 128, 256, 128, 0, 0, (width + 2) / 256.0f, (640 + 2) / 128.0f, 0, -1, 0, 100, 100 );
			} else {
					__setColor( app, 0x000000 );
					_fillRect( 0, 0, 960, 640 );
			}
			break;
		}
	}
 
	/// <summary>
	/// Call once per tick while an effect runs. It returns true only on the tick the counter
	/// reaches 0. With a counter already at 0 the decrement gives -1 and the end branch is not
	/// reached.
	/// </summary>
	private bool disp_efe_ctrl( GameLib app )
	{
		bool flg = false;
 
		if( app.efe_draw_time == app.efe_draw_st_time ) {
			// On the first tick, kinds 2, 4, 8, 11, 13, 15 and 19 clear scr_flg[59] (written as 67
			// - 8). At the end, the other group sets it to 1, or 3 for kind 16.
			if( app.efe_draw_flg == 2 || app.efe_draw_flg == 4 || app.efe_draw_flg == 8 ||
			app.efe_draw_flg == 11 || app.efe_draw_flg == 13 ||
			app.efe_draw_flg == 15 || app.efe_draw_flg == 19 ) {
				app.scr_flg[67 - 8] = 0;
			}
		}
		app.efe_draw_time--;
		if( app.efe_draw_time == 0 ) {
			flg = true;
 
			if( app.efe_draw_flg == 3 ||app.efe_draw_flg == 6 ||
				app.efe_draw_flg == 5 ||app.efe_draw_flg == 9 || app.efe_draw_flg == 12  ||
				app.efe_draw_flg == 14 || app.efe_draw_flg == 16 || app.efe_draw_flg == 20 ||
				app.efe_draw_flg == 22 ) {
				shared_data.not_flip_cnt = 1;
				if( app.efe_draw_flg != 16 ) {
					app.scr_flg[59] = 1;
				} else {
					app.scr_flg[59] = 3;
				}
			} else if( app.efe_draw_flg == 21 ) {
				layer_zoom[1] = app.efe_draw_spd / 100.0f;
			}
			// Bit 0x80 marks the effect done but keeps the kind in the low 7 bits, which the check
			// on kind 14 below reads.
			app.efe_draw_flg |= 0x80;
		
			// Wait chain from efe_wait_set: after the phase-1 close, warp the character if a
			// target is pending (-1 means none). Then open again with phase 3 unless scr_hensu[6]
			// is nonzero. Finishing phase 3 clears both the phase and the effect.
			if( app.efe_wait_pha == 1 ) {
				app.efe_wait_pha = 2;
				if( app.efe_wait_worp_x != -1 ) {
					chara_worp( app, app.efe_wait_worp_x, app.efe_wait_worp_y, app.efe_wait_worp_muki );
					app.efe_wait_worp_x = -1;
				}
				if( app.scr_hensu[6] == 0 ) {
					efe_wait_set( app, 3 );
				}
			} else if( app.efe_wait_pha == 3 ) {
				app.efe_wait_pha = 0;
				app.efe_draw_flg = 0;
			}
 
			// A pending phase change is applied once and replaced by -1. A finished black fade-in
			// (14) starts fade-out 13 at once, lasting 10 ticks.
			if( app.efe_end_next_pha != 0 ) {
				shared_data.gamPha = app.efe_end_next_pha;
				app.efe_end_next_pha = -1;
 
				if( ( app.efe_draw_flg & 0x7f ) == 14 ) {
					efe_set( app, 13, 5, 0, 0, 0 );
				}
			}
		}
		return flg;
	}
 
	/// <summary>
	/// The player's screen position plus 30 is the focus point. When scr_hensu[290] &gt; 0 the
	/// search runs downward from that slot for the entry holding plyIdx and uses that slot's scroll
	/// and offset. Phase 1 closes (kind 12) and phase 3 opens (kind 11), both over 8 ticks; any
	/// other pha only computes the point.
	/// </summary>
	private void efe_wait_set( GameLib app, int pha ) {
		int x, y;
		if( app.scr_hensu[290] > 0 ) {
			int i;
			int grp = app.plyIdx;
			for( i = app.scr_hensu[290]; i >= 0; i-- ) {
				if( app.scr_hensu[291 + i] == grp  ) {
					break;
				}
			}
			x = (int)( app.gchr_x[grp] - app.v2_scr_x[i] + 30 + app.v2_scr_ofs_x[i] );
			y = (int)( app.gchr_y[grp] - app.v2_scr_y[i] + 30 + app.v2_scr_ofs_y[i] );
		} else {
			x = app.gchr_x[app.v2_scr_chr] - app.scr_now_x + 30;
			y = app.gchr_y[app.v2_scr_chr] - app.scr_now_y + 30;
		}
 
		switch( pha ) {
		case 1:
			efe_set( app, 12, 4, x, y, 0 );
			app.efe_wait_pha = 1;
			break;
		case 3:
			efe_set( app, 11, 4, x, y, 0 );
			app.efe_wait_pha = 3;
			break;
		}
	}
 
	/// <summary>
	/// Rows are scanned in order and each starts with an event number; a negative number ends the
	/// scan. Rows whose scr_flg[230+no] is set are skipped. The first row whose conditions all pass
	/// returns its number, and 9999 means none passed.
	/// </summary>
	private short chk_event( GameLib app, int place, int chk_num ) {
		short i, j;
		short [][][] eve_field_map_tbl = this.eve_field_map_tbl;
		short [] eve_field_map;
		int date_max = eve_field_map_tbl[chk_num].Length;
		int cond_max;
 
		short res_t = 0;
		short res = 9999;
		short no ;
		for( i = 0; i < date_max; i++ ) {
			no = eve_field_map_tbl[chk_num][i][0];
			if( no < 0 ) break;
 
			if( app.scr_flg[230 + no] == 0 ) { // すでに終えたイベントではない
				res_t = 0;
				if( eve_field_map_tbl[chk_num][i].Length > 1 ) {
					for( j = 1, eve_field_map = eve_field_map_tbl[chk_num][i],
						cond_max = eve_field_map.Length; j < cond_max; j++ ) {
						// Each condition has its type in the top bits and its index in the low 9
						// bits. Types with a bit in 0x4e00 (bits 9, 10, 11, 14) take the next
						// entry as operand. E.g. {0x0400|12, 3} needs scr_hensu[12] == 3, and
						// 0x2005 needs scr_flg[5] set.
						short type = (short)( eve_field_map[j] & 0xfe00 );
						short idx = (short)( eve_field_map[j] & 0x1ff );
 
						int work = 0;
						if( ( type & 0x4e00 ) != 0 ) {
							j++;
							work = eve_field_map[j];
						}
						// Checks fail on: 1<<13 flag clear, 1<<12 flag set, 1<<9 value below,
						// 1<<10 value unequal, 1<<11 value above, 1<<14 item count below operand.
						// Any other type fails nothing.
						switch( type ) {
						case 1 << 13: // flg
							if( app.scr_flg[idx] == 0 ) {
								res_t = 1;
							}
							break;
						case 1 << 12: // flg
							if( app.scr_flg[idx] != 0 ) {
								res_t = 1;
							}
							break;
						case 1 << 9: // hensu
							if( app.scr_hensu[idx] < work ) {
								res_t = 1;
							}
							break;
						case 1 << 10: // hensu
							if( app.scr_hensu[idx] != work ) {
								res_t = 1;
							}
							break;
						case 1 << 11: // hensu
							if( app.scr_hensu[idx] > work ) {
								res_t = 1;
							}
							break;
						case 1 << 14: // アイテム
							short have_num = (short)get_have_item_num( app, idx, 0 );
							if( have_num < work ) {
								res_t = 1;
							}
							break;
						}
						if( res_t != 0 ) {
							break;
						}
					}
				}
				if( res_t == 0 ) {
					res = no;
					break;
				}
			}
		}
		return res;
	}
 
	/// <summary>
	/// Equips into scr_hensu[soubi_idx_tbl[mode] + soubi_chr]: item_no, or ini_soubi when it is 0
	/// or more. 9999 unequips and is stored as -1.
	/// </summary>
	private void item_soubi( GameLib app, int mode, int item_no, int soubi_chr, int ini_soubi, int hp_mode ) {
		int i, j;
		int type = item_type_tbl[ soubi_type_tbl[ mode ] ];
		int soubi_bk, soubi;
		short get_item0;
		short [][] soubi_ace = new short[][] { new short[]{1, 2}, new short[]{0, 2}, new short[]{0, 1} };
 
		if( ini_soubi < 0 ) {
			get_item0 = (short)item_no;
		} else {
			get_item0 = (short)ini_soubi;
		}
 
		soubi_bk = app.scr_hensu[ soubi_idx_tbl[mode] + soubi_chr ];
		if( get_item0 == 9999 ) {
			app.scr_hensu[ soubi_idx_tbl[mode] + soubi_chr ] = -1;
		} else {
			app.scr_hensu[ soubi_idx_tbl[mode] + soubi_chr ] = (short)get_item0;
		}
		soubi = app.scr_hensu[ soubi_idx_tbl[mode] + soubi_chr ];
 
		// Per character, three slots from 872 hold ability data. Column 1 equal to 3 fills slots
		// 873 and 874 with the two indices other than slot 872, via soubi_ace; e.g. slot 872 = 1
		// gives 0 and 2. Slot 872 must be 0-2.
		if( type == 4 ) { // 印アビ
			app.scr_hensu[873 + soubi_chr * 3] = -1;
			app.scr_hensu[874 + soubi_chr * 3] = -1;
			app.scr_hensu[450 + soubi_chr] = 0;
			if( get_item0 != 9999 ) {
				app.scr_hensu[450 + soubi_chr] = (short)item_dat_tbl[get_item0][2]; // アビリティ
				if( item_dat_tbl[get_item0][1] == 3 ) { // アビ２
					app.scr_hensu[873 + soubi_chr * 3] = soubi_ace[app.scr_hensu[872 + soubi_chr * 3]][0];
					app.scr_hensu[874 + soubi_chr * 3] = soubi_ace[app.scr_hensu[872 + soubi_chr * 3]][1];
				} else {
					app.scr_hensu[873 + soubi_chr * 3] = (short)item_dat_tbl[get_item0][1];
					if( app.scr_hensu[450 + soubi_chr] > 0 ) {
						i = get_party_idx( app, soubi_chr );
						if( ace_soubi_chk( app, i, 283 ) != 0 ) {
							app.scr_hensu[450 + soubi_chr] = 99; // リレイズ
						}
					}
				}
			}
		}
		else if ( type == 256 ) { // アビ
			// Only when the old or new value is 283: slot 450 is recomputed from the starting
			// equipment in scr_hensu[530 + chr]. This needs that value to be at least 250 with
			// column 1 not 3.
			if ( app.scr_hensu[450 + soubi_chr] > 0 )
			{
				if ( ( soubi_bk == 283 || soubi == 283 ) )
				{ // 通常のときは反応しない
					j = app.scr_hensu[530 + soubi_chr]; // 元々の装備
					i = get_party_idx( app, soubi_chr );
					if( j >= 250 && item_dat_tbl[j][1] != 3 ) { // 元々印アビなら戻して計算（印以外はないとは思うけど）
						if( ace_soubi_chk( app, i, 283 ) != 0 ) {
							app.scr_hensu[450 + soubi_chr] = 99; // リレイズ
						} else {
							app.scr_hensu[450 + soubi_chr] = (short)item_dat_tbl[j][2]; // アビリティ
						}
					}
				}
			}
		}
		// Stats are recomputed after the slots change. Counts in scr_flg[590 + item] then get the
		// old item back. The new item is taken out only in the item_no path, so an ini_soubi call
		// leaves counts unchanged.
		all_stat_add( app, soubi_chr, hp_mode );
		if( soubi_bk >= 0 ) {
			app.scr_flg[590 + soubi_bk]++;
		}
		if( ini_soubi < 0 ) {
			if( get_item0 != 9999 ) app.scr_flg[590 + get_item0]--;
		}
	}
 
	/// <summary>
	/// Weapons 70-189 read wep_str_tbl[id - 70] and armor 190-249 read amr_def_tbl[id - 190]; e.g.
	/// 75 gives wep_str_tbl[5]. Other ids give 0.
	/// </summary>
	private int get_soubi_dat( GameLib app, int item_no ) {
		int dat = 0;
		if( item_no >= 70 && item_no < 190 ) { // 武器
			dat = wep_str_tbl[ item_no - 70 ];
		} else if( item_no >= 190 && item_no < 250 ) { // 防具
			dat = amr_def_tbl[ item_no - 190 ];
		}
		return dat;
	}
 
	private void opt_csr_ctrl( GameLib app, int dsp_max, int max ) {
		// The helper gets a window-relative pair, offset and 0, through an array it writes back.
		// E.g. selOpt 7, sta 5 gives {2, 0}; a result {3, 1} gives selOpt 8 and selOptSta 6.
		int[] param0 = new int[]{ app.selOpt - app.selOptSta, app.selOptSta - app.selOptSta };
		//  0:  CSR_BOTHのみ
		//  1:  CSR_LIST専用(Item、Soubiでも)
		//  2:  CSR_ITEM専用(Item、Soubi)
		app.item_csr_mode = 0;
 
		// ここから共通処理
		item_csr_move_sub( app, param0, dsp_max, max, 1 );
		// Must run before the next line, since both add the old selOptSta.
		app.selOpt = param0[0] + app.selOptSta;
		app.selOptSta = param0[1] + app.selOptSta;
	}
	private void item_csr_ctrl( GameLib app, int dsp_max, int max, int retu ) {
		// The cursor and window start are passed as absolute indices in an array that
		// item_csr_move_sub writes back. retu 1 picks mode 0 and other values mode 1.
		int[] param0 = new int[]{ app.itemIdx, app.itemIdxSta };
		//  0:  CSR_BOTHのみ
		//  1:  CSR_LIST専用(Item、Soubiでも)
		//  2:  CSR_ITEM専用(Item、Soubi)
		if( retu == 1 ) {
			app.item_csr_mode = 0;
		} else {
			app.item_csr_mode = 1;
		}
		
		// ここから共通処理
		item_csr_move_sub( app, param0, dsp_max, max, retu );
		app.itemIdx = param0[0];
		app.itemIdxSta = param0[1];
	}
 
	private void item_csr_ctrl2( GameLib app, int dsp_max, int max, int retu ) {
		// Same as item_csr_ctrl, except a retu other than 1 selects mode 2.
		int[] param0 = new int[]{ app.itemIdx, app.itemIdxSta };
		//  0:  CSR_BOTHのみ
		//  1:  CSR_LIST専用(Item、Soubiでも)
		//  2:  CSR_ITEM専用(Item、Soubi)
		if( retu == 1 ) {
			app.item_csr_mode = 0;
		} else {
			app.item_csr_mode = 2;
		}
		// ここから共通処理
		item_csr_move_sub( app, param0, dsp_max, max, retu );
		app.itemIdx = param0[0];
		app.itemIdxSta = param0[1];
	}
}
