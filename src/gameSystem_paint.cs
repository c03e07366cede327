/*
 * Runs the per-frame screen update and the battle presentation helpers. paint first re-bases the
 * play clock after a suspend. It then takes one branch: end dialog, pause blanking, an early
 * return while loading, normal drawing or the gauge, or the error screen. Finally it masks
 * everything outside the 960x640 area. Alpha, move, rotate and scale changes share one pattern: a
 * _set method fills the first free slot of a 16-row table (column 0 == -1 means free), and each
 * _chk call advances every active slot by one step. set_3d_camera drives the camera through the
 * move and rotate tables, and the last two methods delete downloaded resource files.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;

public partial class  gameSystem{

    public  void paint(GameLib app ){
			
		// Keeps last frame's key flag and clears it. disable_key_flg is restored from the value
		// captured after the previous paint_sub call, because that value is zeroed straight after
		// capture.
		kakin_key_flg_old					=   kakin_key_flg;
		kakin_key_flg						=   0;                        
    	disable_key_flg						=   disable_key_flg_old;
			
    	// Shifts startGameTime forward by the time spent suspended, so elapsed time leaves out the
    	// suspension. Example: now 10000, suspendTime 7000, startGameTime 2000 gives t = 3000 +
    	// 2000 = 5000, so elapsed drops from 8000 to 5000. A clock earlier than suspendTime clamps
    	// to 0. A negative sum falls back to the old start, then to the current time.
    	if( app.startGameTime != 0  && app.suspendTime != 0 ){
	    	long	t=currentTimeMillis();				// startGameTime + font消去を考慮しての起動時間
	    	t -=  app.suspendTime;
	    	if( t  <  0) {
	    		t =  0;
	    	}
	    	t +=  app.startGameTime;
	    	if( t <  0 ){
	    		t =  app.startGameTime;
	    		if( t <  0) {
	    			t  =  currentTimeMillis();
	    		}
	    	}
	    	app.startGameTime =  t;
	    	app.suspendTime =  0;
    	

    		// Drops input buffered or held across the suspend, so it is not acted on after
    		// resuming.
    		key_buf_clear();											//     キー入力のゴミ取」
			shared_data.joy 				=   shared_data.joyTrg 	=   shared_data.joyOld =  app.joyCnt     =   shared_data.joy_wait  =  app.joy_mem  =  0;                         
    	}
    	
    	
    	// Values above 1 draw only the black screen and end dialog on every frame. The value 1 is
    	// promoted to 2 further down after one fill frame, so the dialog starts on the next frame.
    	if( app.game_end_flg > 1 ){		// ゲーム終了処理中
            __setColor(app, 0);
			_fillRect(0, 0, 960, 640);
	        req_flush( 1 );
    		g2d_req_init(layer_zoom[cam_layer]);
    		draw_end_dialog(app);
    		return;
    	}
    	
		
    	// Handled only when there is no error. Pause_flg is cleared here, so this branch runs once
    	// per pause request, and joy_wait holds off input for 5 counts.
    	if( shared_data.err_code == 0 && app.Pause_flg != 0  ){		// ポーズ（ゲーム終了含む）
    		app.map_rewrite_flg					=	1;
    		shared_data.joy_wait				=   5;
            app.Pause_flg						=   0;
			if( shared_data.gamPha  == 10 ){		// けってーからーが緑の時 ポーズ解除後にBGM再生する
				app.pause_bgm_flg				=	1;
			}
			vib_time_set(app, 99);						// バイブレーション停止
            
            // When a title return, gauge or dialog is active, the screen is left as it is rather
            // than blanked. ret_title is forced to 2 so its input cancel runs again.
            if( app.ret_title != 0 || app.draw_gage_flg != 0 || shared_data.dialogFlg != 0  ){
				if( app.ret_title != 0 ){				// 激おこにゃんこがいるので入力キャンセルを再度行う
					app.ret_title 				=	2;
				}
	            return;
            }
            
            __setColor(app, 0);
			_fillRect(0, 0, 960, 640);
    		return;
    	}
    	
    	
    	// Until initialisation finishes nothing is drawn, and the border masking at the end is
    	// skipped as well.
    	if( shared_data.err_code  == 0 && app._init_flg == 0   ){		// 起動からゲームまでのロード中（ゲームデータ等）
    		return;
    	}
    	
    	
    	if( shared_data.err_code  == 0 ) {				// エラー無し
    		int save_dialog_flg=  shared_data.dialogFlg;
	    	// paint_sub runs when a dialog is open, even while the gauge flag is set. Only the
	    	// gauge-without-dialog case draws the gauge alone.
	    	if(  shared_data.dialogFlg != 0 ||  app.draw_gage_flg == 0   ) {		// ゲージ表示→ダイアログ表示 or ダイアログ表示 or ゲージ表示
	    		// paint_sub_flg stops a nested call from re-entering paint_sub. The key-disable
	    		// state paint_sub sets is moved into disable_key_flg_old, which the start of the
	    		// next paint restores.
	    		if( app.paint_sub_flg == 0  ){
	    			app.paint_sub_flg			=   1;
					disable_key_flg				=   0;
	    			paint_sub(app );
	    			disable_key_flg_old			 =   disable_key_flg;
					disable_key_flg				 =   0;
	    			app.paint_sub_flg			=   0;
				}
	    	}
			else{									// ゲージ表示中
				draw_gage(app, app.draw_gage_len);
			}
	    } 
	    else {									// エラー
	        // Resets the flip counter before drawing the error screen in place of the game.
	        shared_data.not_flip_cnt 			=   0;
			_paint_err( app );
	    }
	    
	    
		if( app.game_end_flg  == 1 ) {
			// Fills the screen once and moves game_end_flg to 2, so the end-dialog branch takes
			// over from the next call.
			fillRectRGB(0, 0, 960, 640, -2147483648, 0, 1);
			app.game_end_flg   =   2;
		}
	    
		// Clipping is switched off so four black bars can cover the top, bottom, left and right
		// margins. Each bar reaches 10 px past the 0..960 x 0..640 area, with screen_ofx widening
		// it sideways. Clipping is restored afterwards.
		clip_enable_flg 		= 	false;		// クリップ描画OFF
        __setColor(app, 0);
		_fillRect(-screen_ofx-10, -10, screen_width+ 20  , 10  );
		_fillRect(-screen_ofx-10, 640, screen_width+ 20  , 10  );
		_fillRect(-screen_ofx-10 , 0, 11  , 640  );
		_fillRect(960+screen_ofx , 0, 10  , 640  );
		clip_enable_flg 		= 	true;		// クリップ描画ON
    }
//**************************************************
//          キャラカメラをセット
//**************************************************
	private void set_3d_camera(GameLib app, int type, int mode,  int time , int wait  ){

		// Acts only when type differs from the current camera type, so repeated calls with the
		// same type do nothing. In btl_cam_dat, columns 0-2 are the position, 3-5 the Euler angles
		// and 6 the field of view.
		if(  app.btl_gcam_type != type  ){			//	カメラ座標セット
			int x = 0;
			int x2 = 0;
			float add_cam_x = 0 ,add_cam_y = 0, add_cam_z = 0;
			
			// Mode 0 places the camera at once and clears pending camera move and rotate requests.
			// Any other mode eases into place through the move and rotate queues, using KEY_DIR_10
			// as the camera index.
			if( mode == 0 ){
				app._cam			=   new Vector3(btl_cam_dat[type,0] + add_cam_x,btl_cam_dat[type,1] + add_cam_y, btl_cam_dat[type,2] + add_cam_z);
				app._rot			=	Quaternion.Euler( btl_cam_dat[type,3], btl_cam_dat[type,4], btl_cam_dat[type,5]);
				app.field_of_view	=   btl_cam_dat[type,6];
				mov_rol_req_reset(app);
			}
			else{
	
				// x is the first column (scanning left) holding a living character in area 4+i or
				// 7+i, minus 1; x2 is the first such column scanning right. Example: living
				// enemies only in column 2 give x = x2 = 1, a sum of 2, and an offset of -1.2 on
				// x. Columns 0 and 2 both occupied give 0, so the camera stays centred. With no
				// living enemies, both stay 0.
				if(  type  == 2 &&  app.forward_cnt != 3 &&  app.back_cnt != 3){			//	3へん前衛みるときは
					if(   ( app.btl_chr_flg2[shared_data.btl_ply_max] &  (1<<26) ) == 0  ){	//	ポポリしてなかったら
						for( int i = 0; i < 3; i++ ){
							if( (area_chr_chk( app,  4+i, 1 ) != 0 &&  app.btl_chr_hp[area_emy_idx_get(app, 4+i) ] > 0 )||  (area_chr_chk( app, 7+i, 1 ) != 0 &&  app.btl_chr_hp[area_emy_idx_get(app, 7+i) ] > 0 )  ){
								x = i -1 ;
								break;
							}
						}
						for( int i = 2; i>= 0; i-- ){
							if( (area_chr_chk( app,  4+i, 1 ) != 0 &&  app.btl_chr_hp[area_emy_idx_get(app, 4+i) ] > 0 )||  (area_chr_chk( app, 7+i, 1 ) != 0 &&  app.btl_chr_hp[area_emy_idx_get(app, 7+i) ] > 0 )  ){
								x2 = i -1 ;
								break;
							}
						}
						if(  app.back_cnt == 0){
							add_cam_x = 0.03f;
							add_cam_y = 0.6f;
							add_cam_z = 2.3f;
						}
					}
					else{
						// When bit 26 is set, the column scan is skipped and only this fixed x
						// offset is applied.
						add_cam_x = 1.9f;										//	ポポリしてたら中央に寄せる
					}
				}
				if(  x+x2 != 0 ){													//	x軸方向に移動
					btl_chr_trans_req_set( app,KEY_DIR_10,new Vector3( btl_cam_dat[type,0] +(-0.6f) *(x+x2) + add_cam_x,btl_cam_dat[type,1] +(-0.1f) *(x+x2)  + add_cam_y, btl_cam_dat[type,2] +(-0.1f) *(x+x2)   + add_cam_z ),btl_cam_dat[type,6], time , wait );
				}
				else{
					btl_chr_trans_req_set( app,KEY_DIR_10,new Vector3( btl_cam_dat[type,0]+ add_cam_x,btl_cam_dat[type,1] + add_cam_y, btl_cam_dat[type,2] + add_cam_z),btl_cam_dat[type,6], time , wait );
				}
				
				btl_chr_rotate_req_set( app,KEY_DIR_10, new Vector3(btl_cam_dat[type,3], btl_cam_dat[type,4], btl_cam_dat[type,5]), time , wait );
			}
			
			// Recording the type is what makes later calls with the same type do nothing.
			app.btl_gcam_type  = type;
    	}
	}
	//************************************************
	//　カメラ回転
	//************************************************
	private void gcam_rotate_ctrl(GameLib app){
		
		// Rotates about a point 10 units along the centre view ray, by gcam_angle - 6 degrees
		// around app._up, then aims the camera back at that point.
		if( app.bcombo_ply_flg == false ){
			Ray ray	 =	gcam.camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
			Vector3 basePos 	=   ray.GetPoint(10);
			gcam.camera.transform.RotateAround(basePos, app._up, (app.gcam_angle - 6));
			gcam.camera.transform.LookAt(basePos);
			
			// For these camera types gcam_angle drifts by 0.01 per call. The step turns positive
			// below 0 and negative above 3, so the view sways slowly between about 0 and 3.
			if(  app.btl_gcam_type   ==  0 || app.btl_gcam_type   ==  3 || app.btl_gcam_type  ==  12 || app.btl_gcam_type  ==  17 || app.btl_gcam_type  ==  26 ){							//   	雑魚戦と戦略情報は少し視点移
				app.gcam_angle +=  app.gcam_angle_add;
				
				if( app.gcam_angle < 0 ){
					app.gcam_angle_add 	= 	0.01f;
				}
				else if( app.gcam_angle > 3 ){
					app.gcam_angle_add 	= 	-0.01f;
				}
			}
		}
	}
	//**********************************
	//	所属エリア変更
	//	前衛たて１，後衛たて２，雑魚４個
	//**********************************
	private void area_emy_idx_set(GameLib app, int  area,int  idx, int size ) {
		// Maps area numbers to table indices: 10 becomes 4, and values above 10 lose 6. After
		// subtracting 4, areas 4..9 map to 0..5 and 11 maps to 1.
		if(  area  == 10 ) {
			area = 4;
		}
		else if(  area  >= 10 ) {
			area -= 6 ;
		}
		area-=4;																// 1から始まるので
		
		// Sizes 4 and 2 take the same column in both rows. Example: area 8 gives index 4, so slots
		// 1 and 4 get idx.
		if( size == 4 || size == 2 ){
			app.area_emy_idx_tbl[area%3]  = app.area_emy_idx_tbl[(area % 3)+ 3]  = (sbyte)idx;
		}
		else{
			app.area_emy_idx_tbl[area]  = (sbyte)idx;
		}
	}
	//**********************************
	//	 	ターゲットが空＝指定位置を攻撃可能
	//	4変数	配置する敵
	//	摺。後衛それぞれの指定位置がターゲット4-6だとできない
	//**********************************
	private int area_free_chk(GameLib app, int size) {
		// Returns 1 when at least one eligible column is empty, else 0. check_val 3 limits the
		// scan to areas 4..6; otherwise it covers 4..9.
		int ret		=   0;
		int i;
		int up;
		int check_val = 6;
		if( size == 4 || size == 2 || size == 1 ){						// 前衛は1行
			check_val = 3;
		}
		for( i = 0;i < check_val;i++ ) {
			// Skips the middle column (i = 1 and 4). For sizes 4 and 2, a column counts as free
			// only if both its rows are empty. Example: size 1 with area 4 occupied and area 6
			// empty breaks at i = 2, so the result is 1.
			if(  i % 3  != 1 ) {
				if( size == 4 || size == 2   ){							// <<<< 4マスの場合は2行チェックが必要
					if(  area_chr_chk(app, 4 + i,1 ) == 0 && area_chr_chk(app, 4 + i + 3,1 ) == 0  ) {
						break;
					}
				}
				else{																	//  1チェックでおｋ
					if(  area_chr_chk(app, 4 + i,1 ) == 0  ) {
						break;
					}
				}
			}
		}
		
		if( i != check_val )
		{
			ret = 1;
		}
		return ret;
	}

	//**********************************
	// 	所属エリアデータの削除
	//**********************************
	private void area_data_del(GameLib app, int idx) {
		// Clears every slot holding idx. Passing -1 clears all six slots.
		for(int i = 0;i < 6;i++ ) {										// 同じ生存エリアがあったら消す
			if(  app.area_emy_idx_tbl[i]  ==  idx ||  idx  ==  -1  ) {
				app.area_emy_idx_tbl[i]  = -1;
			}
		}
	}

//**********************************
//	半透明リクエスト
//**********************************
	private  void  btl_chr_alpha_req_set(GameLib app, int idx,  int alpha, int time ,int wait) {
		// Columns are target index, target alpha in percent, duration, wait and elapsed steps.
		// When all 16 slots are in use the request is dropped.
		for(int i = 0; i < 16; i++ ) {
			if( app.btl_chr_alpha_req[i,0]  == -1 ) {
				app.btl_chr_alpha_req[i,0]  =  (short)idx;
				app.btl_chr_alpha_req[i,1]  =  (short)alpha;
				app.btl_chr_alpha_req[i,2]  =  (short)time;
				app.btl_chr_alpha_req[i,3]  =  (short)wait;
				app.btl_chr_alpha_req[i,4]  =  0;
				break;
			}
		}
	}

	private  void  btl_chr_alpha_req_chk(GameLib app) {
		
		for (int i = 0; i < 16; i++) {
			if (app.btl_chr_alpha_req[i, 0] != -1){
				
				// The wait is counted down first. Interpolation then runs linearly in integer
				// percent from btl_chr_alpha, which stays at its start value until the request
				// finishes. Example: current 100, target 40, time 10, elapsed 5 gives s = -30 and
				// alpha 0.70. The duration must be nonzero because it is a divisor.
				if (app.btl_chr_alpha_req[i, 3] == 0){
					int s, al;
					
					int idx =   app.btl_chr_alpha_req[i, 0];
					if( idx < app.btl_chr_max )	{						//	敵味方だったら
						s   = (app.btl_chr_alpha_req[i, 1] -  app.btl_chr_alpha[idx]) * app.btl_chr_alpha_req[i, 4] / app.btl_chr_alpha_req[i, 2];
						al  = ( app.btl_chr_alpha[idx] + s) ;
					}
					else{												//	影だったら
						// Indices at or above btl_chr_max are interpolated from a fixed 100
						// percent start and never stored in btl_chr_alpha.
						s   = (app.btl_chr_alpha_req[i, 1] -  100) * app.btl_chr_alpha_req[i, 4] / app.btl_chr_alpha_req[i, 2];
						al  = ( 100 + s) ;
					}
					
					float calpha = (float)al/100.0f;
					
					// Elapsed runs 0..time, so a request applies time + 1 steps. The last step
					// sets the exact target and frees the slot.
					if( app.btl_chr_alpha_req[i, 4] >= app.btl_chr_alpha_req[i, 2] ) {
						calpha = (float)app.btl_chr_alpha_req[i, 1]/100.0f;
						if( idx < app.btl_chr_max ){
							app.btl_chr_alpha[idx] = app.btl_chr_alpha_req[i, 1];
						}
						app.btl_chr_alpha_req[i, 0] = -1;
						app.btl_chr_alpha_req[i, 1] = -1;
						app.btl_chr_alpha_req[i, 2] = -1;
						app.btl_chr_alpha_req[i, 3] = -1;
						app.btl_chr_alpha_req[i, 4] = 0;
					}
					else {
						app.btl_chr_alpha_req[i, 4]++;
					}
					
					
					//	敵影
					g3d_col_set_chr(app,idx, app.btl_chr_col[idx,0],app.btl_chr_col[idx,1],app.btl_chr_col[idx,2], calpha, 0);
					
					//	ボス影
					if( idx >= shared_data.btl_ply_max  && (app.monster_dat_tbl[idx-shared_data.btl_ply_max][17] &  (int)gameSystem.SYS_KEY_BUTTON_ON ) != 0 && app.btl_emy_no[idx-shared_data.btl_ply_max] >= 144 && app.takara_op_end == false  ){
						g3d_col_set_chr(app, shared_data.btl_ply_max+5, app.btl_chr_col[idx,0],app.btl_chr_col[idx,1],app.btl_chr_col[idx,2], calpha, 0);
					}
				}
				else {
					app.btl_chr_alpha_req[i, 3]--;
				}
			}
		}
	}

//**********************************
//	移動リクエスト
//**********************************
	private void btl_chr_trans_req_set(GameLib app, int idx, Vector3 vec, float fov, int time, int wait) {
		// Columns are index, duration, wait, elapsed, target fov x100 and (set later) fov step
		// x100. reqf row 0 holds the target and row 1 the start. The fov is truncated to
		// hundredths, so 60.505 is stored as 6050.
		for(int i = 0;i < 16;i++ ) {
			
			if(  app.btl_chr_trans_req[i,0]  == -1 ) {
				app.btl_chr_trans_req[i,0]  =  (short)idx;
				app.btl_chr_trans_req[i,1]  =  (short)time;
				app.btl_chr_trans_req[i,2]  =  (short)wait;
				app.btl_chr_trans_req[i,4]  =  (short)(fov * 100);
				app.btl_chr_trans_req[i,3]  =  0;
				
				app.btl_chr_trans_reqf[i,0] =  vec;
				app.btl_chr_trans_reqf[i,1] =  new Vector3( 0, 0, 0  );
				app.chr_move_flg			=  true;
				break;
			}
		}
   }

	private void btl_chr_trans_req_chk(GameLib app) {
		int i,j;
		int up;
		int idx=  0;
		float s,t;
        Vector3 vec=Vector3.zero;
		for( i = 0 ; i < 16 ; i++ ) {
			if(  app.btl_chr_trans_req[i,0]  != -1 ) {
				app.chr_move_flg				=	true;			//	xy移動分スクロールしないように
				if(  app.btl_chr_trans_req[i,2]  == 0  ) {
					
					int idx2 = app.btl_chr_trans_req[i,0];
					
					if( idx2 == KEY_DIR_10 ){						//	カメラだったら　
						// On the first step the camera start comes from kp_cam, and a per-step fov
						// change is computed. Example: fov 60 to 45 over 10 steps gives (4500 -
						// 6000) / 10 = -150, which is -1.5 per step.
						if( app.btl_chr_trans_req[i,3]  == 0 ) {			// 最初はスタートを取得
							app.btl_chr_trans_reqf[i,1] = app.kp_cam;
						    app.btl_chr_trans_req[i,5]	 =  (short)((app.btl_chr_trans_req[i,4] - app.field_of_view * 100) / app.btl_chr_trans_req[i,1]);  
						}
					}
					else{
						
						if( idx2 < shared_data.btl_ply_max )			{							// 味方
							// Allies map to a scene object through scr_hensu starting at 269.
							// Enemies map to object 8 plus their offset past btl_ply_max. If the
							// object is null on the first step, the start stays at the zero vector
							// set when the request was queued.
							idx =  app.scr_hensu[ 269 + idx2];	
	
						}
						else{									// 敵
							idx =  8 + idx2 - shared_data.btl_ply_max;
						}

						
						if( app.btl_chr_trans_req[i,3]  == 0 &&  GSYS.cobj_data_obj[idx] != null ) {			// 最初はスタートを取得
							app.btl_chr_trans_reqf[i,1] = GSYS.cobj_data_obj[idx].transform.position ;
						}
					}
					
					// s after n steps is 1.5n/T - n(n-1)/(2T^2), so movement starts fast and slows
					// down. Example: T = 10 gives 0.65 at n = 5 and 1.05 at n = 10. Vector3.Lerp
					// clamps s to 1.
					s				=  0;
					t				=  1.0f/app.btl_chr_trans_req[i,1];								//   待ち秒での最大地位移動大きさ
					for( j = 0 ; j < app.btl_chr_trans_req[i,3] ; j++ ) {
						s			+=  t * 1.5f  - t * j / app.btl_chr_trans_req[i,1];				//   終わるに連れて弱くして比率求め
					}

					vec				=  Vector3.Lerp(app.btl_chr_trans_reqf[i,1] ,app.btl_chr_trans_reqf[i,0], s   );								// 目的の位置との比率から座標求め

					// The fov moves by one step on every active step. On the final step it is set
					// to the exact target below, which discards any rounding drift.
					if(  idx2 == KEY_DIR_10 && app.btl_chr_trans_req[i,5] != 0  ){							// zoomイン
						t = (app.btl_chr_trans_req[i,5]) /100.0f;
						app.field_of_view += t;
					}
					
					if( app.btl_chr_trans_req[i,3] >= app.btl_chr_trans_req[i,1] ){
						vec				=  app.btl_chr_trans_reqf[i,0];	// 終わり

						app.field_of_view =app.btl_chr_trans_req[i,4] / 100.0f;
						app.btl_chr_trans_req[i,0]  =  -1;
						app.btl_chr_trans_req[i,1]  =  -1;
						app.btl_chr_trans_req[i,2]  =  -1;
						app.btl_chr_trans_req[i,3]  =  -1;
						app.btl_chr_trans_reqf[i,0] =  new Vector3( 0, 0, 0  );
						app.btl_chr_trans_reqf[i,1] =  new Vector3( 0, 0, 0  );
					}
					else {
						app.btl_chr_trans_req[i,3]++;
					}
					
					// The camera result goes to app._cam; any other index moves its scene object
					// directly.
					if( idx2  == KEY_DIR_10 ) {				// カメラの場合
						app._cam =   vec;
					}
					else {				// 敵以外
						
						if( GSYS.cobj_data_obj[idx] !=null  ) {
							GSYS.cobj_data_obj[idx].transform.position = 	vec;
						}
					}
				}
				else{
					app.btl_chr_trans_req[i,2]--;
				}
			}
		}
	}
//**********************************
//	回転リクエスト
//**********************************
	private void  btl_chr_rotate_req_set(GameLib app, int idx,Vector3 vec, int time, int wait) {
		// Same slot layout as moves, without the fov columns; the Euler angles are converted to a
		// quaternion here.
		for (int i = 0; i < 16; i++) {
			if (app.btl_chr_rotate_req[i, 0] == -1) {
				app.btl_chr_rotate_req[i, 0] = (short)idx;
				app.btl_chr_rotate_req[i, 1] = (short)time;
				app.btl_chr_rotate_req[i, 2] = (short)wait;
				app.btl_chr_rotate_req[i, 3] = 0;
				app.btl_chr_rotate_reqf[i, 0] = Quaternion.Euler(vec);
				app.btl_chr_rotate_reqf[i, 1] = Quaternion.identity;
				app.chr_move_flg = true;
				
				break;
			}
		}
	}
	/// <summary>
	/// Same as btl_chr_rotate_req_set, but takes the target rotation as a quaternion.
	/// </summary>
	private void btl_chr_rotate_req_set2(GameLib app, int idx,Quaternion qua, int time, int wait) {
		for (int i = 0; i < 16; i++) {
			if (app.btl_chr_rotate_req[i, 0] == -1) {
				app.btl_chr_rotate_req[i, 0] = (short)idx;
				app.btl_chr_rotate_req[i, 1] = (short)time;
				app.btl_chr_rotate_req[i, 2] = (short)wait;
				app.btl_chr_rotate_req[i, 3] = 0;
				app.btl_chr_rotate_reqf[i, 0] = qua;
				app.btl_chr_rotate_reqf[i, 1] = Quaternion.identity;
				app.chr_move_flg = true;
				break;
			}
		}
	}
	private void  btl_chr_rotate_req_chk(GameLib app) {
		int i,j;
		int idx=  0;
		float s,t;
        Quaternion qua = Quaternion.identity;
        for(i = 0;i < 16;i++ ) {
			if(  app.btl_chr_rotate_req[i,0]  != -1 ) {
				
				app.chr_move_flg				=	true;			//	xy移動分スクロールしないように
				
				if(  app.btl_chr_rotate_req[i,2]  == 0  ) {
	
					int idx2 = app.btl_chr_rotate_req[i,0];
					
					// The camera start comes from kp_qua. Character starts come from the object's
					// current rotation, read only on the first step.
					if(idx2 == KEY_DIR_10) {						//	カメラだったら
						if( app.btl_chr_rotate_req[i,3]  == 0 ) {			// 最初はスタートを取得
							app.btl_chr_rotate_reqf[i,1] = app.kp_qua;
						}
					}
					else{	
						if( idx2 < shared_data.btl_ply_max )			{							// 味方
							idx =  app.scr_hensu[269 + idx2 ];
						}
						else{									// 敵
							idx =  8 + idx2 - shared_data.btl_ply_max;
						}
						
						if( app.btl_chr_rotate_req[i,3]  == 0 &&  GSYS.cobj_data_obj[idx] != null ) {			// 最初はスタートを取得
							app.btl_chr_rotate_reqf[i,1] =  GSYS.cobj_data_obj[idx].transform.rotation;

						}
					}
					
					// Uses the same decelerating curve as moves. Quaternion.Lerp clamps the ratio
					// at 1, and the final step sets the exact target.
					s = 0;
					t = 1.0f/app.btl_chr_rotate_req[i,1];							//   待ち秒での最大地位移動大きさ
					for(j = 0;j < app.btl_chr_rotate_req[i,3];j++ ) {
						s += t * 1.5f -t * j/ app.btl_chr_rotate_req[i,1] ;			//   終わるに連れて弱くして比率求め
					}
					
					qua =  Quaternion.Lerp(app.btl_chr_rotate_reqf[i,1] ,app.btl_chr_rotate_reqf[i,0], s   );								// 目的の位置との比率から座標求め

					if( app.btl_chr_rotate_req[i,3] >= app.btl_chr_rotate_req[i,1] ){
						qua =  app.btl_chr_rotate_reqf[i,0];
						app.btl_chr_rotate_req[i,0]  =  -1;
						app.btl_chr_rotate_req[i,1]  =  -1;
						app.btl_chr_rotate_req[i,2]  =  -1;
						app.btl_chr_rotate_req[i,3]  =  -1;
						app.btl_chr_rotate_reqf[i,0] =  Quaternion.identity;
						app.btl_chr_rotate_reqf[i,1] =  Quaternion.identity;
					}
					else {
						app.btl_chr_rotate_req[i,3]++;
					}
					                                   
					if(  idx2  == KEY_DIR_10 ) {				// カメラの場合
						app._rot =  qua;
					}
					else {				// 敵以外
						if( GSYS.cobj_data_obj[idx] !=null  ) {
							GSYS.cobj_data_obj[idx].transform.rotation = qua;
						}
					}
				}
				else{
					app.btl_chr_rotate_req[i,2]--;
				}
			}
		}
	}
	//**********************************
	//	モデル大きさリクエスト
		//**********************************
		private void btl_chr_scale_req_set(GameLib app, int idx, int scale, int time, int wait) {
			// Column 4 is the target scale x100 and column 5 the start x100, taken from the x
			// component only. All three axes receive the same delta.
			for(int i = 0; i < 16; i++ ) {
				if(  app.btl_chr_scale_req[i,0] == -1 ) {
					app.btl_chr_scale_req[i,0]  = 	(short)idx;
					app.btl_chr_scale_req[i,1]  = 	(short)time;
					app.btl_chr_scale_req[i,2]  = 	(short)wait;
					app.btl_chr_scale_req[i,3]  = 	0;
					app.btl_chr_scale_req[i,4]  = 	(short)scale;
					app.btl_chr_scale_req[i,5]  = 	(short)((app.btl_chr_scale[idx,0])*100);
					
					app.chr_move_flg			=	true;
					break;
				}
			}
		}
		
		private void btl_chr_scale_req_chk(GameLib app) {
			int i,up;
			int idx=  0;
			for(int j = 0;j < 16;j++ ) {
				if(  app.btl_chr_scale_req[j,0] != -1 ) {
					app.chr_move_flg			=	true;
					if(  app.btl_chr_scale_req[j,2]  ==  0 ) {
						i =  app.btl_chr_scale_req[j,0];
						
						if( i < shared_data.btl_ply_max ){
							idx =  app.scr_hensu[ 269 + i ];		
						}
						else {
							idx  =   8 + i - shared_data.btl_ply_max;
						}
						
						// Linear change: each step adds (target - start) / time / 100. Example:
						// start 100, target 150, time 10, elapsed 4 adds 0.2 to the stored scale.
						// btl_chr_scale is indexed by the request index and keeps its start value
						// until the request finishes.
						float src  = (float)(app.btl_chr_scale_req[j,4] - app.btl_chr_scale_req[j,5]) / (float)app.btl_chr_scale_req[j,1] /100.0f;
						float scal = (src) * app.btl_chr_scale_req[j,3];
						
						
						if( app.btl_chr_scale_req[j,3] >= app.btl_chr_scale_req[j,1] ){
							// The final step adds whatever remains to reach the target on the x
							// axis to all three axes. It then zeroes scal so M_postScale uses the
							// stored values.
							scal  =  ((float)app.btl_chr_scale_req[j,4]/100.0f) -  app.btl_chr_scale[i,0];			// 無理やり終わらせる

							app.btl_chr_scale[i,0] += scal;
							app.btl_chr_scale[i,1] += scal;
							app.btl_chr_scale[i,2] += scal;
							scal = 0 ;

							app.btl_chr_scale_req[j,0]  =  -1;
							app.btl_chr_scale_req[j,1]  =  -1;
							app.btl_chr_scale_req[j,2]  =  -1;
							app.btl_chr_scale_req[j,3]  =  -1;
							app.btl_chr_scale_req[j,4]  =  0;
							app.btl_chr_scale_req[j,5]  =  0;
						}
						else {
							app.btl_chr_scale_req[j,3]++;
						}
						
						
						M_postScale( idx,  app.btl_chr_scale[i,0] + scal,app.btl_chr_scale[i,1] + scal,app.btl_chr_scale[i,2] + scal );
					}
					else{
						app.btl_chr_scale_req[j,2]--;
					}
				}
			}
		}

	

//**********************************
// 	 	エネミーの座標を所属エリアから求める
// 	 	引  モンスターIDX
// 	 	戻  戦略位置0-6
//**********************************
	private float emy_pos_get(GameLib app,int emy_idx, int  area,  int  pos) {
		float ret;
		// Reads a coordinate from btl_mon_pos_dat (row area, column pos), with the row chosen by
		// monster size. Size-1 rows are 0-6, size-4 rows 7-13 and size-2 rows 14-20; the bit-26
		// case uses the last row of each block.
		int size		        =   app.monster_dat_tbl[emy_idx - shared_data.btl_ply_max][1];
		ret		                =   btl_mon_pos_dat[area,pos];
		
		if(  ( app.btl_chr_flg2[ emy_idx ] & (1<<26) )  ==  (1<<26)									//　カイチョーの連れている敵若干外側に
			&& (  ( app.btl_pha != 2 && app.btl_pha != 4 )  || ( app.btl_chr_flg[shared_data.btl_act_que_tbl[0] ] & 4 )  !=  4
				||	(( app.btl_pha == 2 ||app.btl_pha == 4 ) && ( app.btl_chr_flg2[shared_data.btl_act_que_tbl[0] ] & (1<<4) )  ==  (1<<4)) ) ) {					//	カイチョーへのサポーターは最前列扱い
				ret					 =	 btl_mon_pos_dat[6,pos ];
				if(  size == 4 ||  size  ==  6 ) {
					ret				 =	 btl_mon_pos_dat[13,pos ];
				}
				else if(  size == 2  ) {
					ret				 =	 btl_mon_pos_dat[20,pos ];
				}
		}
		
		else if(  pos < 3 &&  size== 1  &&  area < 3  ) {								// フロント4マス目
				if(  pos ==  2  ) {
					ret				+=	0.5f;											// 前方向は奥行は2点だけだと1.5
				}
		}
		else if(  size  == 4 &&  area  <  7  ) {										// 4マス目
			ret = btl_mon_pos_dat[7 + area,pos ];
		}
		else if(  size ==  2  &&  area  <  7  ) {								// 2マス目
			ret = btl_mon_pos_dat[14 + area,pos ];
		}
		
		return ret;
	}
//**********************************
// 	 	残り時間演出
//**********************************

	private void dcount_dat_set(GameLib app, int  idx, int num ) {
        // When this ace_soubi_chk check returns nonzero, num is multiplied by 5 before it is
        // stored as both counter values.
        if( ace_soubi_chk(app,idx,288 ) != 0 ) {
			num *= 5;
		}
		//	戦いめいめんサイズ  80  ,		80
		btl_chr_flg_set(app,idx,1<<26);
		stat_counter_set(app,idx, 16,num,num);
	}
    //************************************
    //  前回までのバージョン用のダウンロードファイルを消す処理
    //************************************
    private void  old_ver_res_file_delete()
    {
        int     flsh_num;                       //内部ストレージの数
        int     num;                            //カウント
        string[]  fname_tbl =           //内部ストレージのファイルリスト
			{ "data", "data42_", "data43_" };
        //---内部ストレージ数取得---
        flsh_num =   fname_tbl.Length;

        //---内部ストレージの全てのディレクトリのデータを消す---
        for (num = 0; num < flsh_num;num++ )
        {
            // Index 2 ("data43_") is skipped, so only the "data" and "data42_" sets are deleted.
            // sdcard_path is cleared only when it is non-null.
            if( num != 2 ){
                res_file_delete(mem_path, fname_tbl[num]);
                if (sdcard_path != null)
                    res_file_delete(sdcard_path, fname_tbl[num]);
            }
        }
    }


    //***********************************
    //  ダウンロードファイルを消す処理
    //***********************************
    private void  res_file_delete(String str,String dl_fname )
    {
        int         num;                //ファイルのカウント
        int         cnt;
        String    name;              //データファイルネーム
        String    name2;             //ハッシュファイルネーム

        // For each entry, deletes prefix + two-digit number + "." + extension, plus a matching
        // "_hs.bin" hash file. Example: "data", 3 gives "data03.<ext>" and "data03_hs.bin". str is
        // joined with no separator, so it must end with one.
        for ( num = 0; num < sub_download_file_tbl.Length; num++ )
        {
            name = String.Format("{0}{1, 2:d2}.{2}", dl_fname,   num,  download_file_ext_tbl[num] );
            name2  = String.Format( "{0}{1, 2:d2}_hs.bin",  dl_fname ,  num );
            
            if (File.Exists(str + name))           //ファイルが存在するか確認
            {
                // A failed delete is ignored, so one locked file does not stop the rest.
                try
                {
                    File.Delete(str + name);
                }
                catch (System.Exception)
                {
                }
            }
            if (File.Exists(str + name2))      //ハッシュファイルが存在しているか確認
            {
                try
                {
                    File.Delete(str + name2);
                }
                catch (System.Exception)
                {
                }
            }
            // Counts above 1 also delete split pieces named "X" + piece number + prefix + entry
            // number + ".bin". Example: piece 1 of "data" entry 3 is "X01data03.bin". A count of 1
            // has no pieces.
            if (sub_download_file_tbl[num] > 1)        //この画像ファイルのサイズが１以上かどうか
            {
                for (cnt = 0; cnt < sub_download_file_tbl[num];cnt++ ) //この画像ファイルのサイズの数文ループ
                {
                    name = String.Format("X{0, 2:d2}{1}{2, 2:d2}.bin",  cnt,  dl_fname,  num) ;
                    name2 = String.Format("X{0, 2:d2}{1}{2, 2:d2}_hs.bin", cnt,  dl_fname,  num);

                    if (File.Exists(str + name))           //ファイルが存在するか確認
                    {
                        try
                        {
                            File.Delete(str + name);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    if (File.Exists(str + name2))      //ハッシュファイルが存在しているか確認
                    {
                        try
                        {
                            File.Delete(str + name2);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
