//======================================================================
/// プログラムスクリプト制御（追加定義）
using UnityEngine;

using System.Text;


public partial class gameSystem  {
	///---------------------------------------------------------------------
	/// ゲーム作成キャラクター制御
	private void sub_obj_make_ctrl( GameLib app ) {
		// Each make record i drives the character slot at obj_chr_idx + i, so with obj_chr_idx 5,
		// record 0 updates slot 5 and record 2 updates slot 7.
		app.obj_chr_cnt = app.makObjCnt;
		for( int i = 0; i < app.obj_chr_cnt; i++ ) {
			int	wk = app.makObjIdx[i];
			int	j  = i + app.obj_chr_idx;
			gchr_make_release( app, j, wk );
		}
	}

	/// Slot j from its make record wk: released while wk is 0, made again once wk is set.
	private void gchr_make_release( GameLib app, int j, int wk ) {
		// A slot with bit 0 of gchr_flg set and bit 1 of gchr_flg2 clear is live. It is released
		// only when its record is 0. A live slot whose record is nonzero is left as it is.
		if( ( app.gchr_flg[j] & 1 ) != 0
		  && ( app.gchr_flg2[j] & 2 ) == 0 ) {
			if( wk == 0 ) {
				app.gchr_flg[j]       = KEY_DIR_5;
				app.gchr_flg2[j]      = 2;
				app.gchr_char_type[j] = 2;
				// Raising map_rewrite_flg asks for a map redraw, so the released character
				// disappears.
				app.map_rewrite_flg   = 1;
			}
		}
		else if( wk != 0 ) {
			// Only a slot marked released (gchr_flg2 bit 1) is rebuilt. Its flags are zeroed
			// before gchr_make_entry so no stale bits carry over into the new character.
			if( ( app.gchr_flg2[j] & 2 ) != 0 ) {
				app.gchr_flg[j]  = 0;
				app.gchr_flg2[j] = 0;
				gchr_make_entry( app, j, wk );
			}
		}
	}
	///=====================================================================
	/// イベントＯＫチェック
	bool Scr_event_go_chk( GameLib app, short ev_num ) {
		// Mode 0 both tests and starts the event.
		return Scr_event_go_chk_sub( app,ev_num,0 );
	}
	
	/// <summary>
	/// A nonzero mode only reports whether the event would start. Even then, scr_hensu[2], [10],
	/// [294] and [295] are still written, because they are filled before the action lookup.
	/// </summary>
	bool Scr_event_go_chk_sub( GameLib app, short ev_num, sbyte mode ) {
		bool	go_flg = false;
		
		if ( ( app.gchr_flg[ev_num] & 536870912 ) == 0 ){
	 		// An event can start only while no script is running (scr_flg[36] and scr_hensu[3]
	 		// both 0) and the target's char type is not 1.
	 		if ( app.scr_flg[36] == 0  && app.scr_hensu[3] == 0 && app.gchr_char_type[ev_num] != 1 ){
				app.scr_hensu[2]   = app.scr_hensu[KEY_DIR_3];
				// Only the low byte of the event number is kept; event 260 is stored as 4.
				app.scr_hensu[10]  = (short)(ev_num & 0xff);
				app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
				app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];

				// A negative result means no matching action. Otherwise the byte at wk + 1 is the
				// action number, and 0 there also means nothing to run.
				int wk = scr_action_chk_sub( app, app.scr_hensu[KEY_DIR_3], this.tbl_make_base[1], this.tbl_make_makFlg[1], mode );
				if( wk >= 0 ) {
	 				int act_num = get_byte_code( app, wk + 1 );
					if ( act_num != 0 ){
						int	flg = 1;
						// An action equal to KEY_DIR_10 goes ahead only if a message event is also
						// ready.
						if ( act_num == KEY_DIR_10 ) {
							if ( eve_msg_go_chk(app) == false ) {
								flg = 0;
							}
						}
						if ( flg == 1 ){
							if ( act_num == 4 ){
								if ( app.set_par_flg == 0 ){
									app.makParCnt = 0;
								}
							}
							// Committing locks movement, records the event character and action in
							// scr_hensu[3], and sets scr_flg[36]. Later calls then fail at the
							// check above until those are cleared.
							if ( mode == 0 ) {
								app.movKey     = 0;
								app.eve_chr_num = ev_num;
								app.scr_hensu[ 3 ] = (short)act_num;
								app.scr_hensu[ 0 ] = 2;
								app.scr_flg[36]    = 1;
							}
							go_flg = true;
						}
					}
				}
			}
		}
		return go_flg;
	}
	
	///---------------------------------------------------------------------
	/// スクリプト実行ロックのチェック
	bool Scr_lock_chk( GameLib app ) {
		// A pending NPC event request locks input until player_walk_end_flg becomes 7, the value
		// chr_mov_ctrl writes when a player move ends.
		if ( app.npc_eve_req != -1 && app.player_walk_end_flg != 7 ){
			shared_data.sys_window_flg |= SYS_KEY_BUTTON_ON;
			return true;
		}
		else if( app.scr_msg_wait == 3 && app.mov_next_chk == false ) {
				return false;
		}
		else if ( app.scr_flg[KEY_DIR_24] != 0 || app.scr_hensu[ 3 ] != 0 ||
				  app.chr_mov_flg     != 0 || app.scr_msg_idx != -1   ||
				  app.scr_msg_wait       != 0 ) {
			shared_data.sys_window_flg |= SYS_KEY_BUTTON_ON;
			// Wait state 2 still locks, but removes the button bit that was set just before.
			if( app.scr_msg_wait == 2 ) {
				shared_data.sys_window_flg &= ~SYS_KEY_BUTTON_ON;
			}
			return true;
		}
		return false;
	}

	///---------------------------------------------------------------------------------------------
	/// イベントに従ったキャラクター移動情報制御
	bool chr_mov_ctrl( GameLib app, int idx ) {
		// Interprets a move script one step per call. idx is the script start, and chr_mov_idx is
		// a cursor kept in app across calls. chr_mov_flg is 0 before setup, 2 while reading codes,
		// and 1 while a step runs until chr_mov_code_get sets it back to 2.
		bool finish = false;
		
		// On first entry the player is the mover, with speed 15 and distance 60, and bit 262144
		// set on it. A target of -1 means no destination.
		if ( app.chr_mov_flg == 0 ){
			app.chr_mov_ply = 0;
			app.chr_mov_idx = 0;
			app.chr_mov_flg = 2;
			app.chr_mov_num = (sbyte)app.plyIdx;
			app.chr_mov_spd = 15;
			app.chr_mov_dis = 60;
			app.gchr_flg[app.chr_mov_num] |= 262144;
			app.chr_mov_x   = app.chr_mov_y   = -1;

		}
		if ( app.chr_mov_flg == 2 ){
			bool	lop = true;
			while( lop == true ){
				// Bytes -128 to -122 are commands. Any other value is a move code for the default
				// branch.
				sbyte code = (sbyte)get_byte_code( app, idx + app.chr_mov_idx );
				switch( code ){
				case -128:
					// The end code finishes only once the mover stands on its object position.
					// Otherwise the cursor stays put and the same end code is read again on the
					// next call.
					if ( app.gchr_x[app.chr_mov_num] == app.gchr_object_x[app.chr_mov_num] &&
					     app.gchr_y[app.chr_mov_num] == app.gchr_object_y[app.chr_mov_num]  ) {
						if( app.chr_mov_ply != 0 ) {
							app.player_walk_end_flg = 7;
						}
						 app.gchr_flg[app.chr_mov_num] &= ~( 262144 | 192 );
						app.chr_mov_flg = 0;
						finish = true;
					}
					else {
						app.map_rewrite_flg = 1;
					}
					lop = false;
					break;
				case -127:
					// Switching mover uses two bytes: the command and the new character index.
					// Flags move from the old character to the new one.
					app.gchr_flg[app.chr_mov_num] &= ~( 262144 | 192 );
					app.chr_mov_idx++;
					app.chr_mov_num = (sbyte)get_byte_code( app, idx + app.chr_mov_idx );
					app.gchr_flg[app.chr_mov_num] |= 262144;
					app.chr_mov_idx++;
					break;
				case -126:
					app.gchr_flg[app.chr_mov_num] |= 192;
					app.chr_mov_idx++;
					break;
				case -125:
					app.gchr_flg[app.chr_mov_num] &= ~192;
					app.chr_mov_idx++;
					break;
				case -123:
					sbyte wk_muki;
					if( app.scr_hensu[ 3 ] == KEY_DIR_15 ) {
						app.scr_flg[KEY_DIR_27] = wk_muki = app.gchr_muki[1] = app.gchr_muki[app.chr_mov_num];
					}
					else if( app.scr_hensu[ 3 ] == KEY_DIR_29 ) {
						app.gchr_muki[app.chr_mov_num]  = 2;
						if( ( shared_data.sys_save[KEY_DIR_12] & 0x0F ) != 0 ) {
							app.chr_mov_spd = KEY_DIR_18;
						}
						// The player's current position is saved in ply_old_x and ply_old_y.
						app.ply_old_x = app.gchr_x[app.plyIdx];
						app.ply_old_y = app.gchr_y[app.plyIdx];
					}
					else {
						// The mover turns toward character 1, judged from the player's position,
						// only when its move direction differs from its facing. Character 1's
						// object position becomes the target that chr_mov_code_get waits for.
						int	no = 1;
						if ( app.gchr_move_muki[app.chr_mov_num] != app.gchr_muki[app.chr_mov_num] ){
							app.gchr_muki[app.chr_mov_num] = move_muki_get( app,
										app.gchr_x[app.plyIdx],
										app.gchr_y[app.plyIdx],
										app.gchr_x[no],
										app.gchr_y[no] );
						}
						app.chr_mov_x = app.gchr_object_x[no];
						app.chr_mov_y = app.gchr_object_y[no];
					}
					app.chr_mov_dis = 60;
					app.chr_mov_cod = app.gchr_muki[app.chr_mov_num];
					app.map_rewrite_flg = 1;
					app.chr_mov_ply = 1;	// 主人公のフラグ立て
					app.chr_mov_flg = 1;
					app.chr_mov_idx++;
					lop = false;
					break;

				case -122:
					if( app.scr_hensu[ 3 ] == KEY_DIR_17 ) {
						app.scr_flg[KEY_DIR_28] = wk_muki = app.gchr_muki[2] = app.gchr_muki[app.chr_mov_num];
					}
					else{
						// Same as the command above, but aimed at character 2.
						int	no = 2;
						if ( app.gchr_move_muki[app.chr_mov_num] != app.gchr_muki[app.chr_mov_num] ){
							app.gchr_muki[app.chr_mov_num] = move_muki_get( app,
										app.gchr_x[app.plyIdx],app.gchr_y[app.plyIdx],
										app.gchr_x[no],
										app.gchr_y[no] );
						}
						app.chr_mov_x   = app.gchr_object_x[no];
						app.chr_mov_y   = app.gchr_object_y[no];
					}
					app.chr_mov_dis = 60;
					app.chr_mov_cod = app.gchr_muki[app.chr_mov_num];
					app.map_rewrite_flg = 1;
					app.chr_mov_ply = 1;
					app.chr_mov_flg = 1;
					app.chr_mov_idx++;
					lop = false;
					break;
				case -124:
					app.scr_flg[KEY_DIR_1] = 1;
					app.view_x        = app.view_object_x = app.scr_x;
					app.view_y        = app.view_object_y = app.scr_y;
					app.chr_mov_spd   = KEY_DIR_18;
					switch( app.chr_mov_cod ){
					case 0:	// 上方向
						// Each distance runs from the mover to just past the view edge, with the
						// screen size rounded up to a multiple of 60. Case 2 with scr_x 0 and
						// gchr_x 120 gives 120 - 0 + 60 = 180.
						app.chr_mov_dis = (short)( app.scr_x + (short)(((screen_width)+59)/60)*60 - app.gchr_x[app.chr_mov_num] );
						break;
					case 1: // 左方向
						app.chr_mov_dis = (short)( app.gchr_y[app.chr_mov_num] - app.scr_y + 60 );
						break;
					case 2: // 右方向
						app.chr_mov_dis = (short)( app.gchr_x[app.chr_mov_num] - app.scr_x + 60 );
						break;
					case 3: // 下方向
						app.chr_mov_dis = (short)( app.scr_y + (short)(((screen_height)+59)/60)*60 - app.gchr_y[app.chr_mov_num] );
						break;
					}
					// The last direction is reused as the move code, so the default branch starts
					// that move.
					code = app.chr_mov_cod;
					goto default;
				default:
					app.map_rewrite_flg = 1;
					if ( app.chr_mov_num == app.plyIdx ){
						app.chr_mov_ply = 1;	// 主人公のフラグ立て
					}
					// The move code is stored, the cursor advances past it, and the state becomes
					// 1 so the move runs before the next code is read.
					app.chr_mov_cod = code;
					app.chr_mov_flg = 1;
					app.chr_mov_idx++;
					lop = false;
					break;
				}
			}
		}
		return finish;
	}
	bool chr_mov_code_get( GameLib app, int num ) {
		bool	fina = false;
		
		// Returns true for every call while character num is the active mover, including the call
		// that hands control back. Control returns to reading (state 2) when there is no target or
		// the target is reached.
		if ( app.chr_mov_flg == 1 && app.chr_mov_num == num ){
			if ( app.chr_mov_x == -1 || app.chr_mov_y == -1 ||
				 app.chr_mov_x == app.gchr_x[num] && app.chr_mov_y == app.gchr_y[num] ){
				app.chr_mov_flg = 2;
			}
			fina = true;
		}
		return fina;
	}
	
	///---------------------------------------------------------------------
	/// 文章イベントが起動しているかをチェック
	bool eve_msg_go_chk( GameLib app ) {
		// The event found is stored both in map_msg_eve and in scr_hensu[275].
		app.map_msg_eve = app.scr_hensu[275] = chk_event( app,4,app.scr_hensu[299] );
		if( eve_msg_go_chk_sub( app,app.scr_hensu[275] ) == true ) {
			return true;
		}
		return false;
	}
	
	bool eve_msg_go_chk_sub( GameLib app, short ev_num ) {
		// 9999 means no event, and it is also written to scr_hensu[278] on every failure.
		if ( ev_num != 9999 ){
			int	msg_start;
			int	msg_idx   = map_eve_msg_key_get(app,ev_num);
			// chk_scr_msg returns -1 when no message exists for the key. Event 12 looks up key
			// 10012.
			if ( (msg_start = chk_scr_msg( app,app.scr_hensu[306],msg_idx )) != -1 ){
				app.scr_hensu[278] = (short)msg_idx;
				scr_msg_clr( app );
				return true;
			}
		}
		app.scr_hensu[278] = 9999;
		return false;
	}
	private int map_eve_msg_key_get(GameLib app, int ev_num) {
		int key = 10000 + ev_num;
		return key;
	}
	///---------------------------------------------------------------------
	/// 特殊キャラクター表示情報のセットチェック
	void mes_chr_make_chk( GameLib app ) {
		// The check is one-shot: chrMakChk is cleared after one attempt whether or not a character
		// was made.
		if( app.chrMakChk == true && app.scr_hensu[1] != 0 ) {
			if( scr_action_chk( app, app.scr_hensu[1], this.tbl_make_base[0], this.tbl_make_makFlg[0] ) >= 0 ) {
				char_make_ctrl( app );
			}
			app.chrMakChk = false;
		}
	}
	void mes_worp_chk( GameLib app ) {
		if( app.mes_worp_flg != 0 ) {
			// A target of map 207 or the current map, with scr_flg[63] clear, warps in place.
			// Anything else places the map from scr_hensu[260] and sets scr_hensu[6] to 6.
			if( ( app.worpMap == 207 || app.worpMap == app.mapNum ) && app.scr_flg[ 63 ] == 0 ) {
				chara_worp( app,(short)app.worpPosX,(short)app.worpPosY,(sbyte)app.worpMuki );
				if ( app.scr_flg[KEY_DIR_ANA_ALL4] == 2 ){
					efe_set( app, 11, 4, 480, 320, 0 );
					app.scr_flg[KEY_DIR_ANA_ALL4] = 0;
				}
			}
			else {
				set_map_pos( app,app.scr_hensu[260] );
				app.scr_hensu[6] = 6;

				if( app.scr_flg[74] == 0 ) {
					app.map_name_cancel = 1;
				}
			}
			app.mes_worp_flg = 0;
		}
	}
	
	///---------------------------------------------------------------------
	/// イベントセットのキャンセルチェック
	bool flg_eve_sys_set_chk( GameLib app, int eve ) {
		// Only events 0 to 169 that are not in the cancel table may set a flag. flg_eve_sys_set
		// then writes scr_flg[230 + eve], so event 169 sets scr_flg[399].
		if( ( eve < 0 ) || ( eve >= 170 ) ) {
			return false;
		}
		bool	set = true;
		for( int i = 0; i < this.flg_eve_sys_set_cancel_tbl.Length; i++ ) {
			if( eve == this.flg_eve_sys_set_cancel_tbl[i] ) {
				set = false;
				break;
			}
		}
		return set;
	}
	void flg_eve_sys_set( GameLib app, int eve ) {
		if( flg_eve_sys_set_chk( app,eve ) ) {
			app.scr_flg[ 230+eve ] = 1;
		}
	}

	///======================================================
	///文章送り速度　０＝通常　１：速い
	void txt_spd_chg( GameLib app ) {
		// Setting values other than 0 and 1 leave the current text speed unchanged.
		if( shared_data.sys_save[6] == 1 ) {
			app.scr_msg_cnt_add = 10;
		}
		else if( shared_data.sys_save[6] == 0 ) {
			app.scr_msg_cnt_add = 5;
		}
	}
	///---------------------------------------------------------------------
	/// トップメッセージ情報のインデックスを取得
	int get_top_msg_idx( GameLib app ) {
		int	i;
		int	idx = -1;
		// Returns the first of the 30 slots whose first entry is 9999, or -1 when every slot is in
		// use.
		for( i = 0; i < 30; i++ ) {
			if( app.top_msg_tbl[i][0] == 9999 ) {
				idx = i;
				break;
			}
		}
		return idx;
	}
	int get_top_msg_idx2( GameLib app ) {
		int	i;
		int	idx = -1;
		for( i = 0; i < 30; i++ ) {
			// A slot counts as free when its string is empty.
			if( app.top_msg[i].Length <= 0 ) {
				idx = i;
				break;
			}
		}
		return idx;
	}
	///---------------------------------------------------------------------
	/// メッセージイベントコントロール文字列を削除する
	void del_msg_com( GameLib app, string msg ) {
		int	i;
		string	wk_msg = msg;
		int	end = msg.Length;
		// The first loop stops at the 'T' of the first "T(". If there is none, i reaches end and
		// nothing is stored.
		for( i = 0; i < end; i++ ) {
			if( wk_msg[i] == 'T' && i + 1 < end && wk_msg[i+1] == '(' ) {
				break;
			}
		}
		int	flg = 0;
		for( ; i < end; i++ ) {
			// The first ')' after that point ends the command, and the rest of the text goes into
			// a free top message slot. "abT(3)hello" stores "hello"; a trailing ')' stores an
			// empty string.
			if( flg == 0 && wk_msg[i] == ')' ) {
				if( i < end ) {
					int	idx = get_top_msg_idx2(app);
					if( idx >= 0 ) {
						app.top_msg[idx] = msg.Substring(i+1);
					}
				}
				flg = 1;
			}
		}
	}
	/// <summary>
	/// Collects only the commands that start with '%', each kept through its closing ')'. Other
	/// text is dropped, so "a%b(1)c" gives "%b(1)". An unclosed command keeps the rest of the text.
	/// </summary>
	void del_msg_str( GameLib app, StringBuilder ret_msg, string msg ) {
		int	end = msg.Length;
		for( int i = 0; i < end; i++ ) {
			if( msg[i] == '%' ) {
				for( ; i < end; i++ ) {
					ret_msg.Append( msg.Substring(i,1) );
					if( msg[i] == ')' ) {
						break;
					}
				}
			}
		}
	}
	/// <summary>
	/// ret_msg gets only the text outside %...% pairs. ret_msg2 keeps the opening '%' and the inner
	/// text but drops the closing '%', which the outer loop steps past. "ab%cd%e" gives "abe" and
	/// "ab%cde".
	/// </summary>
	void del_com_str( GameLib app, StringBuilder ret_msg,StringBuilder ret_msg2,string msg ) {
		int	end = msg.Length;
		for( int i = 0; i < end; i++ ) {
			if( msg[i] == '%' ) {
				ret_msg2.Append( msg.Substring(i,1) );
				++i;
				for( ; i < end; i++ ) {
					if( msg[i] == '%' ) {
						break;
					}
					ret_msg2.Append( msg.Substring(i,1) );
				}
			}
			else {
				ret_msg.Append( msg.Substring(i,1) );
				ret_msg2.Append( msg.Substring(i,1) );
			}
		}
	}
}
