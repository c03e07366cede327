/*
 * Draws the speaker name plate and the script message window: choice buttons, a shop coin or gold
 * header, and the voice and page-wait icons. Message text appears a few characters at a time.
 * Setters write script flags and variables, honouring index ranges unless an unprotect flag is
 * set. A parser fills move-command parameter tables from a text string. All state lives on the
 * GameLib instance passed in, together with shared_data.
 */
using UnityEngine;
using System.Text;

public partial class gameSystem
{
	// ------------------------------------------------- 名前関係コード
	private void scr_name_draw( GameLib app )
	{
		int posx, posy;
		posx = 466;
		posy = 0;

		int px = 0 - screen_ofx;
		int py = 410;
		
		if( app.name_win_cod != 99 )	// 99：名前枠表示無し
		{
			// The low seven bits of efe_draw_flg pick an effect mode. Modes 1, 2 and 3 hide the
			// plate unless the flag is zero or mov_next_flg is set.
			if( app.efe_draw_flg == 0 || app.mov_next_flg || ( ( app.efe_draw_flg & 127 ) != 2 && ( app.efe_draw_flg & 127 ) != 3 && ( app.efe_draw_flg & 127 ) != 1 ) )
			{
				// The plate waits until effect_req_cnt has fallen to tefe_lock_cnt, except during
				// gamPha 56.
				if( shared_data.effect_req_cnt <= app.tefe_lock_cnt || shared_data.gamPha == 56 )
				{
					name_window_draw( app, px, py, 0, 0 );
					if(japan){
						setFont(0, 36 );
					}else{
						setFont(0, 33 );
					}
					posx = px + 12;
					posy = py + 5;
					// Indices 10 and above share colour entry 10, but the name text still comes
					// from entry name_win_idx.
					if(app.name_win_idx<10){
						__setColor(app, chr_name_col[app.name_win_idx]);
					}else{
						__setColor(app, chr_name_col[10]);
					}
					
					setHutiColor( app, 0 );
					if(japan){
						drawString_sub( app, get_pname_chg( app, chr_name_tbl[app.name_win_idx] ), posx + 150, posy, 1 );
					}else{
						drawString_sub( app, get_pname_chg( app, e_chr_name_tbl[app.name_win_idx] ), posx + 150, posy, 1 );
					}
					// The font goes back to size 24, which scr_msg_draw also restores when it
					// finishes.
					setFont(0, 24 );
				}
			}
		}

	}

	private void scr_msg_draw( GameLib app )
	{
		int i, j, k, posx, px;
		int		posy = 0;
		int		py = 0;
		int		max, cnt = 60;
		int		hanei_flg;

		setFont(0, 36 );

		if( app.scr_msg_up_flg != 0 )	// ☆リバースデイ特別
		{
			// cnt starts at 60, so the text rises to py 460 when uin_cnt_max is 2 and to 450
			// otherwise.
			if(app.uin_cnt_max == 2){
				cnt -= 10;
			}else{
				cnt -= 20;
			}
		}

		px = 0 + 40;
		// By default py = 410 + 60 = 470.
		py = 410 + cnt + posy;
		int h = 48;
		
		if( app.scr_msg_wait == 2 )
		{
			if( app.scr_msg_shop_msg_flg == 0 && ( app.yad_plate_flg == 0 || app.yad_plate_flg == 2 ) )
			{
				// uin_cnt_copy / 2 is the number of choice rows. Two rows start at 494 with a
				// 74-pixel pitch; other counts start at 467 with a 64-pixel pitch.
				if( app.uin_cnt_copy / 2 == 2 )
				{
					py = 467 + 27 + posy;
					h = 74;
				}
				else
				{
					py = 467 + posy;
					h = 64;
				}
			}
		}
		else if( app.scr_msg_user_x >= 0 )
		{
			// A user position applies only when scr_msg_wait is not 2.
			px = 0 + app.scr_msg_user_x;
			py = 458 + app.scr_msg_user_y;
		}
		else if( app.scr_tbox_msg_flg != 0 )	// ☆ファンタスム特別(宝箱)
		{
			if(app.scr_msg_line==1){
				py = 248;
			}else{
				py = 226;
			}
			setFont(0, 24 );
		}
		
		// 選ぶ
		if( app.scr_msg_wait == 2 && app.uin_posi[app.sel_idx][ 2 ] != 0 )
		{
			int r2 = 157284;
			int g2 = 28835;
			// Both values are scaled by 100/65535 and rounded up, giving rr = 240 and gg = 44.
			// They are used as the tint of every choice row.
			int rr = ( r2 * 100 + 58982 ) / 65535;
			int gg = ( g2 * 100 + 58982 ) / 65535;
			// Row 0 serves most values of scr_hensu[303], row 1 serves 2, row 2 serves 4 and row 3
			// serves 3. Each row is indexed by posy, so the button count must stay within that
			// row's length.
			int[][] wait_cod = new int[][]{ new int[]{71, 72, 74}, new int[]{75, 76, 74}, new int[]{73, 74}, new int[]{126, 74} };
			
			if( app.scr_msg_shop_msg_flg != 0 )
			{
				fillRectGradationRGB( 0 - screen_ofx, 0, screen_width, 458, 127, 0, 70, 70, 0 );

				if( app.scr_hensu[ 303 ] != 2 )//コイン
				{
					draw_ptn( app, 290, 420 + screen_ofx, 0 );
					setFont(0, 24 );
					__setColor(app, 16777215);
					// Value 3 shows the coin count from scr_hensu[255]. Any other value shows
					// gold, read through sint_get at index 308.
					if( app.scr_hensu[ 303 ] == 3 )
					{
						if(japan){
							_drawString( "コイン所持数", 670+screen_ofx, 10 );
						}else{
							_drawString( "Battle Coins", 670+screen_ofx, 10 );
						}
						draw_kazu_str( app, app.scr_hensu[ 255 ], 1, 940 + screen_ofx, 10 );
					}
					else
					{
						if(japan){
							_drawString( "GOLD", 876+screen_ofx, 10 );
						}else{
							_drawString( "Gold", 876+screen_ofx, 10 );
						}
						draw_kazu_str( app, sint_get( app, app.scr_hensu,308 ), 1, 842 + screen_ofx, 10 );
					}
					setFont(0, 36 );
				}
			}
			for( posy = 0 ; posy< app.uin_cnt_copy / 2 ; posy++ )
			{
				if( app.scr_msg_shop_msg_flg == 0 && ( app.yad_plate_flg == 0 || app.yad_plate_flg == 2 ) )
				{
					hanei_flg = 30;
					// The selected row takes its alpha from icade_col_par_get; the other rows use
					// 30.
					if( posy == app.sel_idx ) hanei_flg = icade_col_par_get();	// [おまけ]ムービーで選択肢の色を変更
					draw_ptn_sub2( app, 182, 0, py + posy * h - 4, rr, gg, 0, 100, hanei_flg, 0, 0, 0, 0, 0, 0 );
					//　aTouch対応
					sys_key_req( KEY_DIR_0 + posy, 0, py+posy*h - 4, 960, KEY_DIR_SC_UP, 1, 2 );
				}
				else
				{
					hanei_flg = 100;
					// In this layout the selected button is recoloured only when sys_save[31] is
					// nonzero.
					if( posy == app.sel_idx && shared_data.sys_save[ 31 ] != 0 ) hanei_flg = icade_col_par_get();	// [おまけ]ムービーで選択肢の色を変更
					if( app.scr_hensu[ 303 ] != 4 && app.scr_hensu[ 303 ] != 3 )
					{
						max = 0;
						if( app.scr_hensu[ 303 ] == 2 ) max = 1;
						// Three-button rows start at x 225 and two-button rows at x 309, spaced
						// 180 pixels apart.
						draw_menu_icon_button( app, wait_cod[max][posy], 225 + 180 * posy, 175, 100, 12 + posy, hanei_flg, 0, 0, 0, 0 );
					}
					else
					{
						max = 2;
						if( app.scr_hensu[ 303 ] == 3 ) max = 3;

						draw_menu_icon_button( app, wait_cod[max][posy], 309 + 180 * posy, 175, 100, 12 + posy, hanei_flg, 0, 0, 0, 0 );
					}
				}
			}
			
			// A choice sets bit 32 of sys_window_flg and plain text sets bit 1. Wait state 5 sets
			// neither.
			shared_data.sys_window_flg |= 32;
		}
		else if( app.scr_msg_wait != 5 )
		{
			shared_data.sys_window_flg |= 1;
		}
		hanei_flg = app.scr_msg_put_cnt / 10;
		max = 0;
		posy = 0;
		for( ; posy < 3 && posy <= app.scr_msg_line; posy++ )
		{
			if( posy == 0 || hanei_flg > max )
			{
				i = hanei_flg - max;
				if( i > app.scr_msg_cnt[ posy ] ) i = app.scr_msg_cnt[ posy ];
				
				if( posy == 0 )
				{
					// A heading line is drawn first for shop mode, plate mode 1 or scr_hensu[277]
					// == 5. It pushes the message down 32 pixels.
					if( app.scr_msg_shop_msg_flg != 0 || app.yad_plate_flg == 1 || app.scr_hensu[ 277 ] == 5 )
					{
						if( app.scr_hensu[ 277 ] == 5 )
						{
							if(japan){
								_code_drawString( app, "さあ、どのランクに挑戦しますか？", 0, 0xFFFF, px, py, 0x00000000, 0xFFFF );
							}else{
								_code_drawString( app, "Will you challenge this course?", 0, 0xFFFF, px, py, 0x00000000, 0xFFFF );
							}
						}
						else if( app.scr_hensu[ 303 ] == 3 )
						{
							if(japan){
								_code_drawString( app, "どうするの？", 0, 0xFFFF, px, py, 0x00000000, 0xFFFF );
							}else{
								_code_drawString( app, "What would you like to do?", 0, 0xFFFF, px, py, 0x00000000, 0xFFFF );
							}
						}
						else
						{
							// k picks the column of the shop message table, while scr_hensu[250]
							// picks the row.
							if( app.yad_plate_flg != 0 )
							{
								k = 0;
							}
							else if( app.scr_hensu[ 303 ] == 0 ){
								k = 1;
							}else if( app.scr_hensu[ 303 ] == 1 ){
								k = 2;
							}else{
								k = 3;
							}
							if(japan){
								_code_drawString( app, shop_sel_msg_tbl[app.scr_hensu[ 250 ],k],  0, 0xFFFF, px, py, 0x00000000, 0xFFFF );
							}else{
								_code_drawString( app, e_shop_sel_msg_tbl[app.scr_hensu[ 250 ],k],  0, 0xFFFF, px, py, 0x00000000, 0xFFFF );
							}
						}
						py += 32;
					}
				}

				app.cur_msg_len = (short)get_str_width( app.a_msg[ posy ].ToString() );
				j = 0;
				// Line pitch shrinks with the font. At size 24 (the treasure-box layout), j = -12,
				// so a pitch of 48 becomes 36.
				if( font_size != 36 ) j = font_size - 36;
				// i, the number of characters revealed on this line, is passed as the last
				// argument.
				_code_drawString( app, app.scr_msg[ posy ], 0, 0xFFFF, px, py + posy * ( h + j ), 0x00000000, i );
				max += app.scr_msg_cnt[ posy ];
				hanei_flg = app.scr_msg_put_cnt / 10;
			}
		}
		
		if( app.scr_msg_wait == 1 && app.scr_hensu[ 7 ] == 0 )
		{
			if( app.efe_draw_flg == 0 || ( app.msg_null_flg == 0 && ( app.efe_draw_flg & 128 ) != 0 || ( app.efe_draw_flg & 128 ) != 0 && app.efe_draw_key_wait == 2 ) )
			{
				if( app.scr_voice_req_flg != 0 )
				{
					// The voice icon cycles through patterns 292 to 294, changing every 4 ticks.
					draw_ptn_sub2( app, 292 + app.sysTim / 4 % 3, 3, 474, 100, 100, 0, 70, 100, 0, 0, 0, 0, 0, 0 );
				}
				// The page arrow appears only once the whole message is revealed, and bobs 0 to 4
				// pixels.
				if( !app.mov_next_flg && app.scr_msg_put_cnt == app.scr_msg_cnt_max )
				{
					if( app.scr_tbox_msg_flg == 0 )	// ☆ファンタスム特別(宝箱)
					{
						draw_ptn( app, 196, 922 + disp_size_ofs, 570 + app.sysTim / 4 % 5 );
					}
					else
					{
						draw_ptn( app, 196, 790, 328 + app.sysTim / 4 % 5 );
					}
				}
			}
		}
		
		mes_chr_make_chk( app );
		setFont(0, 24 );

	}

	// ------------------------------------------------- メッセージバッファコードセット
	private void scr_msg_code_set( GameLib app )
	{
		int i;

		// The counters are zeroed before the lines go through _code_drawString with 0xFFFE. That
		// value takes the place of the reveal count used when drawing.
		app.mes_fuki_cnt = app.mes_flg_cnt = app.mes_hen_cnt = app.mes_befe_cnt = app.item_set_cnt = app.item_clr_cnt = app.top_msg_set_cnt = app.tefe_set_cnt = 0;
		for( i = 0 ; i < 3 && i <= app.scr_msg_line ; i++ )
		{
			app.cur_msg_len = (short)get_str_width( app.a_msg[ i ].ToString() );
			_code_drawString( app, app.scr_msg[ i ], 0, 0xFFFF, app.scr_msg_x, app.scr_msg_y + i * app.fontHeight, 0x00000000, 0xFFFE );
		}
	}


	// =================================================
	//				スクリプトフラグセット
	// =================================================
	private void scr_flg_set( GameLib app, int idx, int data )
	{
		// Only indices 53 to 529 are written unless scr_unprotect_flg is 1; other writes are
		// silently ignored. Data is cut to sbyte.
		if( ( idx >= 53 && idx <= 529 ) || app.scr_unprotect_flg == 1 )
		{
			app.scr_flg[ idx ] = (sbyte)data;
			switch( idx )
			{
				case 65:
					// Setting flag 65 to 1 also sets flag 31 to 2, even though 31 is outside the
					// writable range.
					if( data == 1 ) app.scr_flg[ 31 ] = 2;
					break;
			}
			if( ( idx >= 185 && idx <= 190 ) || ( idx >= 201 && idx <= 229 ) )
			{
				set_kakin_event_flg( app );
			}
		}
	}

	// =================================================
	//				スクリプト変数セット
	// =================================================
	private void scr_hensu_set( GameLib app, int idx, int data )
	{
		// Index 9999 never stores a variable. It sets the unprotect flag that both setters check.
		if( idx == 9999 )
		{
			app.scr_unprotect_flg = (sbyte)data;
		}
		else if( ( idx >= 18 && idx <= 268 ) || app.scr_unprotect_flg == 1 )
		{
			// Data is cut to short, so 40000 is stored as -25536.
			app.scr_hensu[ idx ] = (short)data;
		}
	}

	private void scr_eve_move_para_set( GameLib app, string menustr, string cp_str, char cod, int pcnt, int idxcnt, int pmax )
	{
		int i, j, k;

		i = 0;
		
		// For 'V', slot 0 holds the code itself and pmax grows by one, so the limit still counts
		// the parsed numbers.
		if( cod == 'V' )
		{
			app.wk_move_cmd_para[ pcnt ][ idxcnt ][ i ] = (short)cod;
			++i;
			++pmax;
		}
		
		app.str_num_idx++;

		// str_end_cod is cleared so the loop runs until a number read stops at ')'. Numbers beyond
		// pmax are consumed but dropped.
		app.str_end_cod = '\0';

		while( app.str_end_cod != ')' )
		{
			j = str_num_get( app, menustr, app.str_num_idx, ",)" );
			
			if( i < pmax )
			{
				switch( cod )
				{
					case 'E':
						// In mode KEY_DIR_5, the fourth value carries extra bytes. For j =
						// 0x030201, slot 5 gets 2, slot 6 gets 3 and slot 3 gets 1.
						if( i == 3 && app.wk_move_efe_para[ pcnt ][ 0 ] == KEY_DIR_5 )
						{
							app.wk_move_efe_para[ pcnt ][ 5 ] = (sbyte)( ( j >> 8 ) & 0x00FF );
							app.wk_move_efe_para[ pcnt ][ 6 ] = (sbyte)( ( j >> 16 ) & 0x00FF );
						}
						app.wk_move_efe_para[ pcnt ][ i ] = (sbyte)j;
						break;
					case 'D':
					case 'F':
					case 'U':
						app.wk_move_fset_para[ pcnt ][ idxcnt ][ i ] = (short)j;
						break;
					case 'H':
						app.wk_move_hset_para[ pcnt ][ idxcnt ][ i ] = (short)j;
						break;
					case 'V':
						// With the code in slot 0, only one number is kept, in slot 1.
						if( i < 2 ) app.wk_move_cmd_para[ pcnt ][ idxcnt ][ i ] = (short)j;
						break;
				}
			}
			i++;
		}
		
		// The character after ')' is read from cp_str, not from menustr.
		app.str_end_cod = cp_str[ app.str_num_idx ];
		app.str_num_idx++;
		
		switch( cod )
		{
			case 'D':
				// i is one past the last value. 'D' stores 0 and 'U' stores 1 there as the mark
				// code, while 'F' adds nothing.
				app.wk_move_fset_para[ pcnt ][ idxcnt ][ i ] = 0;	// マーク無し
				break;
			case 'U':
				app.wk_move_fset_para[ pcnt ][ idxcnt ][ i ] = 1;	// ！マーク
				break;
		}
	}

	// コード吐き出し
	private int _code_drawString2( GameLib app, string base_str, int x, int y, int col_num, int cen_flg )
	{
		StringBuilder t_buf=new StringBuilder();
		StringBuilder r_buf=new StringBuilder();
		// The colour index is capped at 9 and packed above bit 8, with cen_flg in bit 0. For
		// example, colour 3 centred gives 0x301.
		if( col_num > 9 ) col_num = 9;
		del_com_str( app, t_buf, r_buf, base_str );// シナリオ用記号を削除し、文字列長を求める
		// Width is measured on t_buf, but r_buf is what gets drawn.
		app.cur_msg_len = (short)get_str_width( t_buf.ToString() );
		return _code_drawString( app, r_buf.ToString(), 0, 0xFFFF, x, y, ( ( col_num << 8 ) | ( cen_flg & 1 ) ), 0xFFFF );
	}

}
