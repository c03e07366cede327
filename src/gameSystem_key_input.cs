/*
 * Turns tilt, virtual-pad touches and tag-cursor buttons into the per-frame key bitmasks held in
 * shared_data and gameWork. The direction bits used throughout are 1 up, 8 down, 128 left and 64
 * right. sys_touch_ctrl replays double-buffered touch events, and key_on_proc_ana converts a pad
 * touch into an angle and then into one of eight direction combinations. key_ctrl gathers the
 * analog, tilt and button results, then calls _key_set before _key_make, because _key_make derives
 * held, trigger and accumulated masks from the joy value that _key_set has just stored.
 * dim_key_move_ctrl drives the tag cursor and ORs its button bits into the same masks.
 */
using UnityEngine;

public partial class gameSystem{

	//***ok
	public void sys_katamui_sensor_ctrl(){
		// Cleared up front so the tilt key stays zero on every early return below.
		_katamuki_key_work._katamuki_key = 0;
		
		// Zero means no sensor input this frame, so no tilt key is produced.
		if( sensor_data_in == 0 ){
			return;
		}
		// An x of 9999 marks "no baseline yet". While init_wait is positive, the baseline is
		// re-captured every frame, so the neutral pose is whatever the device holds when the wait
		// runs out.
		if( ( _sys_katamuki.x == 9999.0f ) || ( _sys_katamuki.init_wait > 0 ) ){
			//セット
			_sys_katamuki = _sys_now_katamuki;
			
			// The three elements receive the x, y and z degrees written by the calc helpers.
			short[] _dwk = new short[3];
			//基準とセンサー現在値をセット
			sys_katamuki_deg_calc( _sys_katamuki, _dwk );
			_katamuki_key_work.base_degx = _dwk[0];
			_katamuki_key_work.base_degy = _dwk[1];
			_katamuki_key_work.base_degz = _dwk[2];
			
			//現在値
			sys_katamuki_deg_calc( _sys_now_katamuki, _dwk );
			_katamuki_key_work.now_degx = _dwk[0];
			_katamuki_key_work.now_degy = _dwk[1];
			_katamuki_key_work.now_degz = _dwk[2];
			
			//操作用移動中値
			_katamuki_key_work.mv_degx = _katamuki_key_work.now_degx;
			_katamuki_key_work.mv_degy = _katamuki_key_work.now_degy;
			_katamuki_key_work.mv_degz = _katamuki_key_work.now_degz;
			
			//Ｙを直線方向に固定するための角度
			sys_katamuki_deg_calc2( _sys_now_katamuki, _dwk );
			_katamuki_key_work.nor_degx = _dwk[0];
			_katamuki_key_work.nor_degy = _dwk[1];
			_katamuki_key_work.nor_degz = _dwk[2];
			
			//センサーの使い方判定
			chk_sensor_deg( _katamuki_key_work.nor_degx, _katamuki_key_work.nor_degy, _katamuki_key_work.nor_degz );
		}
		// Each waiting frame counts down and exits before any key is built, so tilt keys start
		// only once init_wait reaches zero.
		if( _sys_katamuki.init_wait > 0 ){
			_sys_katamuki.init_wait--;
			return;
		}
		// This rebuilds the current angles and compares them with the stored baseline.
		if( _sys_katamuki.x != 9999.0f ){
			short[] _dwk = new short[3];
			sys_katamuki_deg_calc( _sys_now_katamuki, _dwk );
			_katamuki_key_work.now_degx = _dwk[0];
			_katamuki_key_work.now_degy = _dwk[1];
			_katamuki_key_work.now_degz = _dwk[2];
			
			//どれだけ動いたか計算
			int dwkx = deg_ofs_calc( _katamuki_key_work.now_degx, _katamuki_key_work.base_degx );
			int dwky = deg_ofs_calc( _katamuki_key_work.now_degy, _katamuki_key_work.base_degy );
			int dwkz = deg_ofs_calc( _katamuki_key_work.now_degz, _katamuki_key_work.base_degz );
			// The signed offsets pick the direction, while the absolute copies are tested against
			// the dead zones.
			int mdwkx = dwkx;
			int mdwky = dwky;
			int mdwkz = dwkz;
			if( mdwkx < 0 ) mdwkx *= -1;
			if( mdwky < 0 ) mdwky *= -1;
			if( mdwkz < 0 ) mdwkz *= -1;
			//ｘ　うえ下
			_katamuki_key_work._katamuki_key = 0;
			// The z offset drives up and down. For example, with _key_asobiy at 20 and dwkz at
			// -25, the magnitude 25 reaches 20 and the sign is negative, so bit 1 is set and the
			// up/down power becomes 25.
			if( mdwkz >= ((int)_katamuki_key_work._key_asobiy) ){
				if( dwkz < 0 ){
					_katamuki_key_work._katamuki_key |= 1L;	//上
				}else{
					_katamuki_key_work._katamuki_key |= 8L;	//下
				}
				if( dwkz < 0 ){
					_katamuki_key_work._katamuki_key |= 1L;
				}else{
					_katamuki_key_work._katamuki_key |= 8L;
				}
				_katamuki_key_work._katamuki_power_up_down = (short)mdwkz;
			}
			
			//ｘ　左右
			//ｙ軸からの遊びを作る
			int dwk = _katamuki_key_work._key_asobix;
			// Mask 9 is up or down. When either is set, the left/right dead zone is rescaled by
			// KEY_ALL_WORK_IDX as a percentage, and integer division truncates the result.
			if( ( _katamuki_key_work._katamuki_key & 9L ) != 0 ){	//上下
				dwk = ( dwk * KEY_ALL_WORK_IDX ) / 100;
			}
			// A negative x offset gives left (128); zero or positive gives right (64). The
			// magnitude is kept as the left/right power.
			if( mdwkx >= dwk ){
				if( dwkx < 0 ){
					_katamuki_key_work._katamuki_key |= 128L;	//左
				}else{
					_katamuki_key_work._katamuki_key |= 64L;	//右
				}
				_katamuki_key_work._katamuki_power_right_left = (short)mdwkx;
			}
			
		}else{
			// Without a captured baseline, no tilt direction is reported.
			_katamuki_key_work._katamuki_key = 0;
		}
	}
	//*****************************************************************
	//ok
	//　ボタン押した
	//*****************************************************************
	public void key_on_proc( int key_idx, int key_mode ){
	//タッチしたところの座標を保存
		int idx = 0;
		
		// Any press clears the pending message text.
		gameWork.msg = string.Empty;
		
		int dirmode = 0;
		// Only modes 256 and 768 on a key index inside the analog range record a gauge. The slot
		// is the offset from KEY_DIR_ANA_ALL; modes 512 and 1024 do nothing.
		switch( key_mode ){
		case 256:
			if( ( key_idx >= KEY_DIR_ANA_ALL ) && ( key_idx <= KEY_DIR_ANA_ALL4 ) ){
				dirmode = 1;
				idx = ( key_idx - KEY_DIR_ANA_ALL );
			}
			break;
		case 512:
		case 1024:
			break;
		case 768:
			if( ( key_idx >= KEY_DIR_ANA_ALL ) && ( key_idx <= KEY_DIR_ANA_ALL4 ) ){
				dirmode = 1;
				idx = ( key_idx - KEY_DIR_ANA_ALL );
			}
			break;
		}
		if( dirmode != 0 ){
			// The gauge position is taken from the third start-point slot of that button.
			shared_data.analog_gage_x_w[idx] = ( sys_button_set_move[key_idx,2,0] );
			shared_data.analog_gage_y_w[idx] = ( sys_button_set_move[key_idx,2,1] );
		}
	}
		
	//*****************************************************************
//ok
	public void key_on_proc_menu( int key_idx, int key_mode ){
	}
	
	//*****************************************************************
	//ok
	//	アナログボタンを押した
	//*****************************************************************
	public void key_on_proc_ana( int key_idx, int key_mode ){
		// Mode _KEY_DIR_SOFT1 measures against start slot 0 and mode 768 against slot 2. Modes 512
		// and _KEY_DIR_SELECT only reset the analog direction state, so no angle is computed for
		// them.
		int dirmode = 0;
		int idx = 0;
		
		dirmode = 0;
		long mode = key_mode;
		if( mode == _KEY_DIR_SOFT1 ){
			dirmode = 1;
			idx = 0;
		}else if( mode == 512L ){
			shared_data.analog_key_dir_flg = 0;
			shared_data.analog_key_dir_flg_old = 0;
			shared_data.analog_key_dir_idx_old = 0;
		}else if( mode == 768L ){
			dirmode = 2;
			idx = 2;
		}else if( mode == _KEY_DIR_SELECT ){
			shared_data.analog_key_dir_flg = 0;
			shared_data.analog_key_dir_flg_old = 0;
			shared_data.analog_key_dir_idx_old = 0;
		}
		if( dirmode != 0 ){
			//移動量を出す
			int px = (int)( sys_button_key[ key_idx, 4 ] - sys_button_key[ key_idx, 8 ] + ( ( sys_button_key[ key_idx, 6 ] + sys_button_key[ key_idx, 8 ] ) / 2 ) );
			int py = (int)( sys_button_key[ key_idx, 5 ] - sys_button_key[ key_idx, 9 ] + ( ( sys_button_key[ key_idx, 7 ] + sys_button_key[ key_idx, 9 ] ) / 2 ) );
			// The absolute distances from the recorded start point to that centre form the vector
			// whose length is checked against column 6.
			int dx = sys_button_set_move[ key_idx, idx, 0 ] - px;
			if( dx < 0 ) dx *= -1;
			int dy = sys_button_set_move[ key_idx, idx, 1 ] - py;
			if( dy < 0 ) dy *= -1;
			//ベクトルの長さを計算
			int dis = (int)Mathf.Sqrt( dx * dx + dy * dy );
			
			//パ方外移動したら前方向を押しているとする。

			if( ( dis >= 0 ) && ( dis <= sys_button_key[ key_idx, 6 ] ) ){
			//とにかく移動したらキー情報を生成「ボタン以外
				long key=0;
				int max=8;

				//ボタン間の距離を計算
				int kyori = get_distance( px, py, sys_button_set_move[ key_idx, idx, 0 ], sys_button_set_move[ key_idx, idx, 1 ] );
				if( japan ){
					if( kyori < KEY_DIR_8 ){
						shared_data.analog_key_dir_flg = old_key;
						shared_data.analog_key_dir_flg_old = old_key;
						old_key = 0;
						return;
					}
				}else
				if( kyori < KEY_DIR_10 ){
					//移動が少ないと今のキーをセット
					shared_data.analog_key_dir_flg = old_key;
					shared_data.analog_key_dir_flg_old = old_key;
					old_key = 0;
					return;
				}
				
	//deltaで求める
				//座標の移動した場所を記録
				int deg = search_deg4096( px, py, sys_button_set_move[ key_idx, idx, 0 ], sys_button_set_move[ key_idx, idx, 1 ] );
				// The angle uses 4096 units per turn. It is exported raw, and the distance is
				// fixed at 1000.
				shared_data.key_deg = deg;
				gameWork.key_dis = 1000;
	//enumで求る
				if( max == 4 ){
					deg += 4096/max/2;
					while( deg < 0 ) deg += 4096;
					while( deg >= 4096 ) deg -= 4096;
					int yk = deg%( 4096/max );
					deg /= ( 4096/max );
					if( max == 4 )deg *= 2;
					switch( deg ){
					case 0:
						key |= 64L;
						break;
					case 1:
						key |= 64L|8L;
						break;
					case 2:
						key |= 8L;
						break;
					case 3:
						key |= 8L|128L;
						break;
					case 4:
						key |= 128L;
						break;
					case 5:
						key |= 128L|1L;
						break;
					case 6:
						key |= 1L;
						break;
					case 7:
						key |= 64L|1L;
						break;
					}
				}else{
					int dllt=E_DIR_8DIR;
					int dllt4=E_DIR_4DIR;
					// Half a cardinal width is added so that each cardinal sector is centred on
					// its axis, and the result is wrapped into 0..4095. Cardinal and diagonal
					// sectors then alternate: right, right+down, down, down+left, left, left+up,
					// up, and the remainder is up+right. If both widths were 512, an angle of 600
					// becomes 856, which falls in the right+down band.
					deg += dllt4/2;
					while( deg < 0 ) deg += 4096;
					while( deg >= 4096 ) deg -= 4096;
					if( deg < dllt4 )key |= 64L;
					else if( deg < dllt4+dllt )key |= 64L|8L;
					else if( deg < dllt4+dllt+dllt4 )key |= 8L;
					else if( deg < dllt4+dllt+dllt4+dllt )key |= 8L|128L;
					else if( deg < dllt4+dllt+dllt4+dllt+dllt4 )key |= 128L;
					else if( deg < dllt4+dllt+dllt4+dllt+dllt4+dllt )key |= 128L|1L;
					else if( deg < dllt4+dllt+dllt4+dllt+dllt4+dllt+dllt4 )key |= 1L;
					else key |= 64L|1L;
				}
				// Remembered so that the next movement inside the dead zone keeps this direction.
				old_key = key;
				
				//変数に保存
				shared_data.analog_key_dir_flg = key;
				shared_data.analog_key_dir_flg_old = key;
				// The wrapped angle is stored here, not a sector index.
				shared_data.analog_key_dir_idx_old = deg;
			}else{
				//何も無しだったら保存
				if( shared_data.analog_key_dir_idx_old != -1 ){
					shared_data.analog_key_dir_flg = shared_data.analog_key_dir_flg_old;
				}
				// When the start point lies outside the pad radius, all direction state is
				// cleared, and -1 marks that no direction is held.
				old_key = 0;
				shared_data.analog_key_dir_idx_old = -1;
				shared_data.analog_key_dir_flg = 0;
				shared_data.analog_key_dir_flg_old = 0;
			}
		}
	}
	//*****************************************************************
	//ok
	//	１つ前に動いていた物がある場所か検索
	//*****************************************************************
	private int last_move_chk( int sx, int sy, int ex, int ey ){
		// This scans the three movement slots, skipping any whose x is -1. It returns 1 when a
		// slot's second point lies inside the half-open rectangle from (sx, sy) up to (ex, ey),
		// and 0 otherwise.
		int dwk=0;
		int lp;
		for( lp = 0; lp < 3; lp++ ){
			//未使用チェック
			if (old_mv_x[lp] != -1){
				//座標がどこかあたっていたら戻す
				if( ( sx <= old_mv_x2[ lp ] ) && ( ex > old_mv_x2[ lp ] ) ){
					if( ( sy <= old_mv_y2[ lp ] ) && ( ey > old_mv_y2[ lp ] ) ){
						//戻る
						return 1;
					}
				}
			}
		}
		// No slot hit the rectangle.
		return dwk;
	}
	//*****************************************************************
	//ok
	//	タッチ位置から使用しているidxを求める
	//*****************************************************************
	private int getPointerId( int x, int y, int ofs, int ofs_add ){
	
		//探知範囲が０ならはねる
		if( ( x == 0 ) && ( y == 0 ) ){
			// A touch at (0,0) is treated as no touch.
			return -1;
		}
		
		//同じオフセット値を持っていたらそのオフセット値を返す
		//となりの物の方が近ければそのidxを返す
		int j;
		int i;
		int length;
		int change;
		int dwk;
		// Start value larger than any expected Manhattan distance, so the first used slot always
		// becomes the nearest.
		int nearidx = 9999;
		int ret_idx = -1;
		int setidx = -1;
		
		//探知範囲
		i = ofs + ofs_add;
		
		//探知範囲内にデータがあるかチェック
		for( j = 0; j < 3; j++ ){
			//未使用ならば飛ばす
			if( old_mv_x[ j ] == -1 ){
				// The first free slot is kept as the candidate for a new touch.
				if( setidx == -1 )setidx = j;
				continue;
			}
			
			//差分計算
			length = old_mv_x[ j ] - x;
			if( length < 0 ) length *= -1;
			change = old_mv_y[ j ] - y;
			if( change < 0 ) change *= -1;
			// A used slot within ofs+ofs_add on both axes (a square window) is returned at once.
			if( ( length <= i ) && ( change <= i ) ){
				//探知範囲内なら
				return j;
			}
			//近いidx記録
			dwk = length + change;
			// Otherwise the closest slot by Manhattan distance is tracked; on a tie, the earlier
			// slot is kept.
			if( nearidx > dwk ){
				ret_idx = j;
				nearidx = dwk;
			}
		}
		// With ofs at zero, the nearest used slot is returned (-1 if every slot is empty). A
		// nonzero ofs prefers a free slot. For example, a slot at (100,100) with a touch at
		// (130,100), ofs 10 and ofs_add 5 misses the 15-unit window, so a free slot 2 would be
		// returned.
		if( ofs == 0 ){
			//idxが変わらないモードならば修正しない
			return ret_idx;
		}else{
			//フリーidxがあればそのidxを返す
			if( setidx == -1 ){
				return ret_idx;
			}else{
				return setidx;
			}
		}
	}
	//*****************************************************************
	//ok
	//	仮想ボタンチェック
	//*****************************************************************
	//システムタッチコントロール
	private void sys_touch_ctrl(){
		
		// The frame counter advances once per call.
		old_ev_time ++;
		
		key_up_down_flg = 0;		//onキーかoffキー
		key_ctrl_move_flg = 1;
		
		// This is the count of sys_on_key_buff entries cleared when the move key loses its touch.
		int loop = 2;
		
		//どっちを使用するか
		sys_touch_now_idx = sys_touch_swap;
		// The buffers swap each frame. The one filled last frame is replayed, and the counters of
		// the other are zeroed so that new events land there.
		sys_touch_swap++;
		sys_touch_swap &= 1;
		
		//ボタンキーカウンタクリア
		sys_touch_on_cnt[ sys_touch_swap ] = 0;
		sys_touch_off_cnt[ sys_touch_swap ] = 0;
		in_key_work = out_key_work = 0;
		key_reset_buff_idx = 0;
		
		int lp;
		//登録
		for( lp = 0; lp < sys_touch_on_cnt[ sys_touch_now_idx ]; lp++ ){
			// Column 0 is the event type (0 on, 1 move, 2 off) and columns 1 and 2 hold the
			// coordinates. Other types are skipped.
			if( sys_touch_on_buff[ sys_touch_now_idx, lp, 0 ] == 0 ){
				sys_key_button_on( sys_touch_on_buff[ sys_touch_now_idx, lp, 1 ], sys_touch_on_buff[ sys_touch_now_idx, lp, 2 ], 1 );
			}else if( sys_touch_on_buff[ sys_touch_now_idx, lp, 0 ] == 1 ){
				sys_key_button_move( sys_touch_on_buff[ sys_touch_now_idx, lp, 1 ], sys_touch_on_buff[ sys_touch_now_idx, lp, 2 ], 1 );
			}else
			if( sys_touch_on_buff[ sys_touch_now_idx, lp, 0 ] == 2 )
			{
				sys_key_button_off( sys_touch_on_buff[ sys_touch_now_idx, lp, 1 ], sys_touch_on_buff[ sys_touch_now_idx, lp, 2 ], 1 );
			}
		}
		
		//移動チェック
		if( sys_button_key[ KEY_DIR_MOVE, 4 ] != -1 ){
		
			//移動制御キー用座標
			int sx = ( int )sys_button_key[ KEY_DIR_MOVE, 4 ];
			int sy = ( int )sys_button_key[ KEY_DIR_MOVE, 5 ];
			int ex = sx + ( int )sys_button_key[ KEY_DIR_MOVE, 6 ];
			int ey = sy + ( int )sys_button_key[ KEY_DIR_MOVE, 7 ];
			int hitcheck = last_move_chk( sx, sy, ex, ey );
			
			//入る場所がなくて-1だったらキーを初期化
			if( ( hitcheck == -1 ) || ( ( hitcheck == 0 ) && ( shared_data.analog_key_dir_flg != 0 ) ) ){
				// No earlier touch lies in the move-key area while a direction is still latched,
				// so the direction and both on-buffers are dropped to avoid a stuck direction.
				shared_data.analog_key_dir_flg = 0;
				shared_data.analog_key_dir_flg_old = 0;
				shared_data.analog_key_dir_idx_old = 0;
				for( int i = 0; i < loop; i++ ){
					sys_on_key_buff[ i ] = 0;
				}
			}
		}
		
		// The flag stays at 1 only while the buffered events above are replayed.
		key_ctrl_move_flg = 0;
	}
	//*****************************************************************
	//ok
	//	入力ボタン操作
	//*****************************************************************
	private void key_ctrl(){
		long ctrl;
		
		// The vertical gauge is taken from analog slot 0.
		shared_data.analog_gage_y = shared_data.analog_gage_y_w[0];
		
		//追加
		gameLibWork.menu_return[0] = gameLibWork.menu_return[1] = 0;
		gameLibWork.menu_end[0] = gameLibWork.menu_end[1] = 0;
		if ( gameLibWork.soft_label[0] != null ) {
			if ( gameLibWork.soft_label[0] == "戻る" || gameLibWork.soft_label[0] == "やめる") {
				gameLibWork.menu_return[0] = 1;
			}
			if ( gameLibWork.soft_label[0] == "終了" ) {
				gameLibWork.menu_end[0] = 1;
			}
			if ( gameLibWork.soft_label[0] == "Return" || gameLibWork.soft_label[0] == "Leave") {
				gameLibWork.menu_return[0] = 1;
			}
			if ( gameLibWork.soft_label[0] == "End" ) {
				gameLibWork.menu_end[0] = 1;
			}
		}
		if ( gameLibWork.soft_label[1] != null ) {
			if ( gameLibWork.soft_label[1] == "戻る") {
				gameLibWork.menu_return[1] = 1;
			}
			if ( gameLibWork.soft_label[1] == "終了" ) {
				gameLibWork.menu_end[1] = 1;
			}
			if ( gameLibWork.soft_label[1] == "Return" ) {
				gameLibWork.menu_return[1] = 1;
			}
			if ( gameLibWork.soft_label[1] == "End" ) {
				gameLibWork.menu_end[1] = 1;
			}
		}
		
		//バッファ入替
		int wk = sys_key_buff_idx_chg();
		
		//キー方向がない
		if( chk_key_req_ana() == 0 ){
			// With no analog direction requested, the stored direction is dropped before it is
			// copied into the key.
			shared_data.analog_key_dir_flg = 0;
		}
		
		//傾きテスト
		sys_katamui_sensor_ctrl();
	
		// The frame key starts from the analog direction, and then the button bits are ORed in.
		gameWork.key = shared_data.analog_key_dir_flg;
			//まだ一回も処理していない場合はボタンの値を取得
			if( ( ctrl = sys_key_ctrl( wk ) ) == -1 ){
				// A -1 from sys_key_ctrl wipes every key and trigger value for this frame.
				shared_data.analog_key_dir_flg = 0;
				gameWork.key = 0;
				gameWork.key_trg = 0;
				shared_data.joyTrg = 0;
				ctrl = 0;
			}
		gameWork.key |= ctrl;
		//プログラムから読むボタンデータ登録
		_key_set( gameLibWork, gameWork.key | global_joy );
		// global_joy is one-shot: it is ORed into this frame only, then cleared.
		global_joy = 0; 
		//色んなボタン情報を生成
		_key_make( gameLibWork );
		// Read after _key_make so that the injected back, menu and global triggers are included.
		gameWork.key_trg = shared_data.joyTrg;

		// This counter drops by one per frame until it reaches zero.
		if( shared_data.not_sel_cnt > 0 ){
			shared_data.not_sel_cnt--;
		}
		
		//移動のときはアナログの取得値をリセット
		if( ( shared_data.joy & DEF_KEY_MOVE ) != 0 ){
			// A move key in the held mask clears the remembered analog direction.
			old_key = 0;
		}
	}
	
	//*****************************************************************
	public void _key_set( GameLib app, long now_key ){
		// The previous held mask is kept before the new one is stored.
		shared_data.joyKeyOld = shared_data.joy;
		shared_data.joy = now_key;
	}
	public void _key_make( GameLib app ){
		long now = shared_data.joy;
		// The trigger is the set of bits held now but not last frame. For example, old 1 and now
		// 65 give (65 ^ 1) & 65 = 64.
		shared_data.joyTrg = ( now ^ shared_data.joyOld ) & now;
		
		// joyAdd joins this frame and the last, and joyAddTrg holds its rising bits.
		shared_data.joyAdd = ( now | shared_data.joyOld );
		shared_data.joyAddTrg = ( shared_data.joyAdd ^ shared_data.joyAddOld ) & shared_data.joyAdd;
		
		//追加分
		//変更キーを足す
		shared_data.joyTrg |= backKeyTrg;
		backKeyTrg = 0;
		shared_data.joyTrg |= menuKeyTrg;
		menuKeyTrg = 0;
		shared_data.joyTrg |= global_trg;
		global_trg = 0;

		// While either no-flip counter is nonzero, all outputs are masked and joy_wait is set to
		// 2. Input therefore stays masked for two more frames after both counters clear.
		if( ( shared_data.not_flip_cnt != 0 ) || ( shared_data.not_flip_cnt_w != 0 ) ){
			shared_data.joyTrg = 0;
			shared_data.joy = 0;
			shared_data.joy_wait = 2;
			shared_data.joyAdd = 0;
			shared_data.joyAddTrg = 0;
		}else if( shared_data.joy_wait > 0 ){
			shared_data.joy_wait--;
			shared_data.joyTrg = 0;
			shared_data.joy = 0;
			shared_data.joyAdd = 0;
			shared_data.joyAddTrg = 0;
		}

		// joyOld keeps the unmasked value, so a key held through the suppression does not produce
		// a trigger when it ends.
		shared_data.joyAddOld = shared_data.joyAdd;
		shared_data.joyOld = now;
	}
	
	//戻るキー処理
	public void onKeyEventBack(int mode){
		// Nothing happens while a dialog is shown. Otherwise the first matching case wins: soft
		// key 1, soft key 2 (512), select while a dialog or return selection is active, a pending
		// backKeyChk, and lastly, only for mode 0 with back enabled, a game-end request that also
		// masks input for 3 frames.
		if(GSYS.gplay_dialog_put_flg == 0){
			if( gameLibWork.menu_return[0] == 1 ){
				backKeyTrg |= _KEY_DIR_SOFT1;
			}else if( gameLibWork.menu_return[1] == 1 ){
				backKeyTrg |= 512L;
			}else if(shared_data.dialogFlg != 0 || gameLibWork.ret_sel_flg != 0){
				backKeyTrg |= _KEY_DIR_SELECT;
			
			//***追加
			}else if( backKeyChk != 0 ){
				backKeyTrg |= backKeyChk;
				backKeyChk = 0;
		//********
			}else if((mode==0) && (GSYS.gplay_dialog_put_flg == 0) && ( gameLibWork.game_end_flg == 0 )&& ( back_enable_flg != 0 ) ){
				//*****ここで終了できるのかチェックとる
				gameLibWork.game_end_flg = 1;
				shared_data.joy_wait=3;
			}
		}
	}
	//メニューキー処理
	public void onKeyEventMenu(){
		// The pending menu key is moved into menuKeyTrg, which the next _key_make consumes.
		if( shared_data.menuKeyChk != 0 ){
			menuKeyTrg |= shared_data.menuKeyChk;
			shared_data.menuKeyChk = 0;
		}
	}
	
	#region // マルチタッチキー対応

	/*
	* フリック検証
	*/
	public int flick_chk( int key_idx, int x, int y, int wh, int ht, int st_x, int st_y, int st_wh, int st_ht ) {
		// The per-slot flick arrays are indexed by the offset from KEY_DIR_ANA_ALL.
		int key_idx2 = key_idx - KEY_DIR_ANA_ALL;
		int wkx;
		int wky;
		int length;
		int fric_dir = -1;
		
		// Set to 1 only on the frame a tracked gesture is released.
		flick_end_flg = 0;
	
		//フリック認識領域
		if( ( shared_data.joy & DEF_KEY_MOVE ) != 0 ){
			// While a move key is held, flick tracking is reset and no flick is reported.
			flick_start_x[key_idx2] = -1;
			flick_start_y[key_idx2] = -1;
			flick_time[key_idx2] = 0;
			return -1;
		}
		//タッチされてたら
		if( touch_pos_x[ 0 ] != -1 ){
			//認識領域にタッチされたら
			wkx = ( int )( touch_pos_x[ 0 ] );
			wky = ( int )( touch_pos_y[ 0 ] );
			// The x is shifted by screen_ofx before the strict rectangle test. The start point is
			// stored only on the first frame inside, and flick_time stays at 1 while the finger
			// remains inside.
			if( ( wkx - screen_ofx > st_x ) && ( wkx - screen_ofx < st_x + st_wh ) && ( wky > st_y ) && ( wky < st_y + st_ht ) ) {
				//認識領域にタッチされていないなら初期座標を保存
				if( flick_time[key_idx2] == 0 ) {
					flick_start_x[key_idx2] = wkx;
					flick_start_y[key_idx2] = wky;
				}
				flick_time[key_idx2] = 1;
			
			} else {
				//認識時間
				if( flick_time[key_idx2] < 10 ) {
					// After the finger leaves the area, the count rises by one per frame and stops
					// at 10.
					flick_time[key_idx2]++;
				}
			}
		} else {
			//タッチが外されたら
			//認識領域を記録した座標から離れていたか（スワイプ,フリックがあったか）
			if( ( flick_start_x[key_idx2] >= 0 ) && ( flick_time[key_idx2] < 10 ) && ( last_touch_pos_x[0] != -1) ) {
				// A release counts only if a start was stored and fewer than 10 counted frames
				// passed. The flick vector then runs from the start point to the last touch
				// position.
				length = flick_start_x[key_idx2] - last_touch_pos_x[0];
				if( length < 0 ) length *= -1;
				wkx = length;
				length = flick_start_y[key_idx2] - last_touch_pos_y[0];
				if( length < 0 ) length *= -1;
				wky = length;
				// Either axis must move more than KEY_DIR_8. Horizontal wins ties: 0 when x
				// increased and 2 when it decreased. Vertical gives 3 when y increased and 1 when
				// it decreased.
				if( ( wkx > KEY_DIR_8 ) || ( wky > KEY_DIR_8 ) ) {
					//大きく移動したか
					if( wkx >= wky ) {
						//横移動
						fric_dir = 2;
						if( ( flick_start_x[key_idx2] - last_touch_pos_x[0] ) < 0 ) {
							fric_dir = 0;
						}
					} else {
						//縦に移動
						fric_dir = 1;
						if( ( flick_start_y[key_idx2] - last_touch_pos_y[0] ) < 0 ) {
							fric_dir = 3;
						}
					}
				}
				// This is set even when the movement was too small, in which case the result stays
				// -1.
				flick_end_flg = 1;
			}
			//フラグクリア
			flick_start_x[key_idx2] = -1;
			flick_start_y[key_idx2] = -1;
			flick_time[key_idx2] = 0;
		}
	
		//返す
		return fric_dir;
	}
	
	#endregion
	
	//*****************************************************************
	//ok
	//	バッファクリア
	//*****************************************************************
	private void key_buf_clear(){
		// Resets all analog, touch, buffer and button tables to their empty markers.
		shared_data.analog_key_dir_flg = 0;
		shared_data.analog_key_dir_flg_old = 0;
		shared_data.analog_key_dir_idx_old = 0;
		sys_key_old_cnt = 0;
		sys_key_old_cnt_w = 0;
		touch_ctrl_init();
		
		//仮想キー押したエリアのバッファをクリアする
		//仮想キー開放してるエリアのバッファもクリアする
		sys_on_key_buff[ 0 ] = 0;
		sys_off_key_buff[ 0 ] = -1;
		sys_on_key_buff[ 1 ] = 0;
		sys_off_key_buff[ 1 ] = -1;
		
		last_sys_key_buff[ 0 ] = 0;
		last_sys_key_buff[ 1 ] = 0;
		sys_key_buff_idx = 0;

		//キー用のバッファクリア
		int lp;
		int lp2;
		for( lp = 0; lp < KEY_ALL_WORK_IDX; lp++ ){
			for( lp2 = 0; lp2 < 8; lp2++ ){
				// -1 marks an unused position or size, which sys_touch_ctrl tests before using the
				// move key.
				sys_button_key[ lp, lp2 ] = -1;
			}
			sys_key_ana[ lp, 0 ] = 0;
			sys_key_ana[ lp, 1 ] = 0;
			for( lp2 = 0; lp2 < 3; lp2++ ){
				sys_button_set_move[ lp, lp2, 0 ] = -1;
				sys_button_set_move[ lp, lp2, 1 ] = -1;
			}
			sys_key_proc[ lp ] = 0;
			sys_key_draw_proc[ lp ] = 0;
			sys_button_set_idx[ lp ] = -1;
			sys_button_key[ lp, KEY_DIR_0 ] = (int)-1;	//0バッファを使用しない
		}
			
				//移動補正
		for( lp = 0; lp < 3; lp++ ){
			// -1 marks a free movement slot for getPointerId and last_move_chk.
			old_mv_x[ lp ] = -1;
			old_mv_y[ lp ] = -1;
			old_mv_x2[ lp ] = -1;
			old_mv_y2[ lp ] = -1;
		}
	}
	
	//*****************************************************************
	//	*タグキーワーク　*初期化*
	//*****************************************************************
	private void dim_key_work_init(){
		// This allocates a 10 by 10 grid of zeros that maps tag cursor cells to button indices.
		for( int i=0;i<10;i++ ){
			check_key_dim_tbl[ i ] = new int[ 10 ];
		}
	}
	//*****************************************************************
	private void dim_key_work_free(){
		// The rows are released, so the grid must be allocated again before any cursor lookup.
		for( int i=0;i<10;i++ ){
			check_key_dim_tbl[ i ] = null;
		}
	}
	//*********************
	private void dim_key_reset(){
		sys_key_flg = sys_key_wait = 0;
		sys_menu_csr_add_x =sys_menu_csr_add_y = 0;
		sys_menu_csr_add_x_old =sys_menu_csr_add_y_old = 0;
	}
	//*********************
	private void check_dim_key_init()
	{
		check_key_dim_sx = check_key_dim_sy = 0;
		// The 9999 start values let the first real position become the minimum.
		check_key_dim_min_x = 9999;	//最小左　作業用
		check_key_dim_min_y = 9999;	//最小上　作業用
		check_key_dim_min_idx = -1;	//最上左インデックス
		sys_menu_csr_select = 0;
		sys_menu_csr_add_x = 0;	//外部からこの数値間だけ動かす
		sys_menu_csr_add_y = 0;
		sys_menu_csr_add_x_old =sys_menu_csr_add_y_old = 0;

		check_dim_key_csr_init();

		dim_key_flg = 0;
		
		// -1 means no button is selected or triggered.
		icade_btn_num = icade_btn_num_trg = -1;
		
		icade_cur_snd_ok = 1;
		icade_cur_loop_typ = 0;

	}
	//*********************
	private void check_dim_key_csr_init(){
		//選択の初期化
		check_dim_key_csr_x = check_dim_key_csr_y = 0;	//タグカーソル位置
		check_dim_key_csr_num = -1;	//カーソルを移動したタグ番号
		check_dim_key_csr_num_chg_wait = 0;	//カーソル移動時間
	}
	private void check_dem_key_csr_pos_set( int num, int wait ){
		check_dim_key_csr_num = num;	//カーソルを移動したタグ番号
		check_dim_key_csr_num_chg_wait = wait;	//カーソル移動時間
	}
	//ok
	private int check_dim_csr_idx(){
		// The cursor cell gives a button index, and that button's KEY_DIR_0 column is returned.
		// The cursor must lie within the 10 by 10 grid, and the grid must be allocated.
		int idx = check_key_dim_tbl[ check_dim_key_csr_x ][ check_dim_key_csr_y ];
		idx = ( int )sys_button_key[ idx, KEY_DIR_0 ];
		return idx;
	}
	//********************
	//ok
	// ***移動中************
	private void dim_key_move_ctrl()
	{
		int wky;
		long wkk;
		int key_idx = 0;
		
		if( save_st_select_key_timer > 0 ) save_st_select_key_timer--;
		
		// The previous value is kept for comparison, and the current value is rebuilt from zero.
		real_ana_key_old = real_ana_key;	//保持して比較
		real_ana_key = 0;
		
		// Snapshot taken before dim_key_flg is cleared at the end; it decides between the tag path
		// and the plain button path.
		wky = dim_key_flg;
		
		trb_button_ret = 0;
		
		map_trb_button_ret = 0;		//マップデータ用
		
		icade_opt_chg_btn = -1;		//オプションのボタン変更チェック

		icade_page_over = 0;

		icade_joy_mem = 0;
			
		save_st_select_key = 0;

		//セレクトタグで制御用のキー
		if( sys_key_clr_time > 0 ){
			sys_key_clr_time--;
		}

		//コントローラー押してないよ処理
		if( ( kakin_req_flg == 8 ) || ( GSYS.gplay_dialog_put_flg > 0) ){
			// While either condition holds, the counter is topped up faster than it drains, so it
			// stays positive.
			if( not_game_pad_time < 3 ) not_game_pad_time+=3;
		}

		if( not_game_pad_time > 0 ) not_game_pad_time--;

		if( battle_auto_trg > 0 ) battle_auto_trg--;
		// With bit 4096 set and a button of number 4 or higher pressed, a cell whose button type
		// equals KEY_DIR_0 records an option button change and cancels the key flow.
		if( ( tag_typ_flg & 4096 )!= 0 && sys_key_flg == 1 && icade_btn_num >= 4 ){
			int dimbtn = check_key_dim_tbl[ check_dim_key_csr_x ][ check_dim_key_csr_y ];
			if( dimbtn != -1 ){
				//カーソルを移動したキーの情報を取得（配置をチェック）
				int typ = (int)sys_button_key[ dimbtn, KEY_DIR_1 ];
				if( typ == KEY_DIR_0 ) {
					//作成されたボタンだったら
					int move = (int)( sys_button_key[ dimbtn, KEY_DIR_0 ] );
					icade_opt_chg_num = move;
					icade_opt_chg_btn = icade_btn_num;
					sys_key_flg = 0;
				}
			}
		}
		//システムキーボード座標算出
		if( sys_menu_csr_select == 1 ) {
			// The selection moves from 1 to 2 so it is handled once. The 2-frame clear time stops
			// the pressed tag from being processed again.
			sys_key_clr_time = 2;		//押されたよタグのonとか処理しないよう
			sys_key_flg = 0;
			//ただいま押されたタグ登録
			sys_menu_csr_select = 2;
			if( wky != 0 ) {
				//タグ処理
				sys_menu_csr_select_idx = key_idx = check_key_dim_tbl[ check_dim_key_csr_x ][ check_dim_key_csr_y ];
				// Mode 1 reports a press on the tag's point, and mode 2 below reports a cancel.
				sys_key_chk( (int)sys_button_key[key_idx, 0], (int)sys_button_key[key_idx, 1], 1 );
			} else {
				//ボタン
				wkk = icade_joy_data_get( icade_btn_num );
				// Only adds a trigger while the button-on counter is positive; the held record is
				// always kept.
				if( icade_btn_on_cnt > 0 ) {
					shared_data.joyTrg |= wkk;
				}
				icade_joy_mem |= wkk;
			}
			sys_menu_csr_add_x = sys_menu_csr_add_y = 0;
		} else if( sys_menu_csr_select < 0 ) {
			//押されたタグの登録キャンセル
			sys_key_flg = 0;
			sys_menu_csr_select = 0;
			if( wky != 0 ){
				// Cancels the tag remembered when it was selected.
				sys_key_chk( (int)sys_button_key[sys_menu_csr_select_idx, 0], (int)sys_button_key[sys_menu_csr_select_idx, 1], 2);
			}
			sys_menu_csr_add_x = sys_menu_csr_add_y = 0;
		}
	
		//押されたタグを次の処理に渡す	
		if( sys_key_flg == 1 ) {
			// sys_key_flg moves from 1 to 2 so this trigger is sent once.
			sys_move_key_timer = 0;		//移動キーのタイマークリア
			sys_key_flg = 2;
			wkk = icade_joy_data_get( icade_btn_num );
			// Bits 8192, 16384, 32768 and 65536 strip right, left, down and up respectively from
			// the button bits.
			if( (tag_typ_flg & 8192) != 0 ) {
				wkk &= ~64L;
			}
			if( (tag_typ_flg & 16384) != 0 ) {
				wkk &= ~128L;
			}
			if( (tag_typ_flg & 32768) != 0 ) {
				wkk &= ~8L;
			}
			if( (tag_typ_flg & 65536) != 0 ) {
				wkk &= ~1L;
			}
			shared_data.joyTrg |= wkk;
			shared_data.joyAddTrg |= wkk;
			icade_joy_mem |= wkk;	//押されたよ記録
			btntrg_tag_typ_set( );
			//keyも同時に処理する
			if( code_escape_on ) {
				onKeyEventBack(1);
			}
			if( code_menu_on ) {
				 onKeyEventMenu( );
			}
		}
		
		//トリガーデータ生成
		wkk = icade_joy_data_get( KEY_DIR_0 );
		// The held bits merge button KEY_DIR_0 with the tag direction buttons, and the same four
		// strip bits then apply.
		wkk |= dim_key_tag_dir_btn_get( 1920 );
		
		
		if( (tag_typ_flg & 8192) != 0) {
			wkk &= ~64L;
		}
		if( (tag_typ_flg & 16384) != 0) {
			wkk &= ~128L;
		}
		if( (tag_typ_flg & 32768) != 0) {
			wkk &= ~8L;
		}
		if( ( tag_typ_flg & 65536 ) != 0 ) {
			wkk &= ~1L;
		}
		
		//タグのボタンが押下されてたら
		shared_data.joy |= wkk;
		// This is merged into the held masks after _key_make has run.
		shared_data.joyAdd |= wkk;
		icade_joy_mem |= wkk;
			
		//処理中
		if( sys_key_flg != 0 ) {
			// The cursor moves at once on the first frame, then repeats with the last step
			// whenever the timer reaches KEY_DIR_0. Because the timer restarts at 4, the repeat
			// period is KEY_DIR_0 minus 4 frames.
			if( ( sys_move_key_timer == 0 ) || ( sys_move_key_timer >= KEY_DIR_0 ) ) {
				if( sys_move_key_timer >= KEY_DIR_0 ) {
					sys_move_key_timer = 4;
					sys_menu_csr_add_x =sys_menu_csr_add_x_old;
					sys_menu_csr_add_y =sys_menu_csr_add_y_old;
					btntrg_tag_typ_set( );	//上下左右ボタンのTrigをオンにする
				} else {
					sys_menu_csr_add_x_old = sys_menu_csr_add_x;
					sys_menu_csr_add_y_old = sys_menu_csr_add_y;
				}
				dim_key_csr_move( sys_menu_csr_add_x, sys_menu_csr_add_y );
				
				sys_menu_csr_add_x = sys_menu_csr_add_y = 0;
			}
		}

		//キー入力終了
		if( sys_key_flg == 3 ) {
			// State 3 ends the key sequence.
			sys_key_flg = 0;
		}
		
		if( sys_key_flg == 0 && sys_key_wait > 0 ) {
			sys_key_wait--;
		}
		
		// The tag flags are cleared every frame, so callers must set them again before each call.
		sys_move_key_timer++;
		dim_key_flg = 0;
		
		tag_typ_flg = 0;
		
		icade_cur_snd_ok = 1;
		icade_cur_loop_typ = 0;
		
		icase_joy_act_clr( );	//最終キーを全クリア
		
		// Any bits this frame set 99999, which acts as a "held" mark; otherwise the counter counts
		// down and stops at zero.
		if( icade_joy_mem != 0 ) {
			icade_btn_on_cnt = 99999;
		} else if( icade_btn_on_cnt > 0 && icade_btn_on_cnt != 99999 ) {
			icade_btn_on_cnt--;
		}
	}

	//*****************************************************************
	//	実際のタグを処理に渡す
	private void btntrg_tag_typ_set(){
		long dwk;
		int icadebtn;
		
		//移動しているか
		icadebtn = -1;
		// x is tested before y, so a diagonal step counts as left or right.
		if( sys_menu_csr_add_x < 0 ) {
			icadebtn = 3;	//左
		} else if( sys_menu_csr_add_x > 0 ) {
			icadebtn = 1;	//右
		} else if( sys_menu_csr_add_y < 0 ) {
			icadebtn = 0;	//上
		} else if( sys_menu_csr_add_y > 0 ) {
			icadebtn = 2;	//下
		}
	
		//操作中ボタン記録
		if( ( tag_typ_flg & 2048 ) != 0 ) {
			// With bit 2048 set, the cursor direction is recorded as the triggered button.
			if( ( icadebtn == 3 )  || ( icadebtn == 1 ) || ( icadebtn == 0 ) || ( icadebtn == 2 ) ) {
				icade_btn_num_trg = icadebtn;
			}
		}
		if( ( tag_typ_flg & 128 ) != 0 && icadebtn == 0 ) {
			// Up pairs with flag 128 and down with SYS_KEY_BUTTON_OFF. Each adds that tag's
			// direction button to the trigger and held records.
			dwk = dim_key_tag_dir_btn_get( 128 );
			shared_data.joyTrg |= dwk;
			shared_data.joyAddTrg |= dwk;
			icade_joy_mem |= dwk;	//押されたよ記録
		} else if( ( tag_typ_flg & SYS_KEY_BUTTON_OFF ) != 0  && icadebtn == 2 ) {
			dwk = dim_key_tag_dir_btn_get( SYS_KEY_BUTTON_OFF );
			shared_data.joyTrg |= dwk;
			shared_data.joyAddTrg |= dwk;
			icade_joy_mem |= dwk;	//押されたよ記録
		}
		// Left pairs with SYS_KEY_BUTTON_MOVE_END and right with SYS_KEY_BUTTON_ON.
		if( ( tag_typ_flg & SYS_KEY_BUTTON_MOVE_END ) != 0 && icadebtn == 3 ) {
			dwk = dim_key_tag_dir_btn_get( SYS_KEY_BUTTON_MOVE_END );
			shared_data.joyTrg |= dwk;
			shared_data.joyAddTrg |= dwk;
			icade_joy_mem |= dwk;	//押されたよ記録
	
		} else if( ( tag_typ_flg & SYS_KEY_BUTTON_ON ) != 0  && icadebtn == 1 ) {
			dwk = dim_key_tag_dir_btn_get( SYS_KEY_BUTTON_ON );
			shared_data.joyTrg |= dwk;
			shared_data.joyAddTrg |= dwk;
			icade_joy_mem |= dwk;	//押されたよ記録
		}
	}
}
