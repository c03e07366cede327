using UnityEngine;
using System;

public partial class gameSystem
{
	/// <summary>
	/// Runs one frame: it reads input and sound, advances the kakin_req_flg state machine, paints,
	/// steps gameMode, and closes the frame's key requests. The returns inside the kakin handling
	/// end the frame early, so vib_ctrl, voice_play_chk, the gameMode switch and sys_key_ctrl_end
	/// do not run on those frames.
	/// </summary>
	public void  game_exec ()
	{
		int x;
		int y;
		int dir;
		// Set only when the directional key area is requested below; if it is still false at the
		// end of the frame, key_deg is reset to -1.
		bool mukou_flg=false;
		first_kakin_phase=0;

		// not_render_flg comes from not_flip_cnt_ctrl, so touch events are not read on frames it
		// marks.
		if(not_render_flg==0){
			onTouchEvent ();
		}
		
		Slb.SndDrv.snd_drv_ctrl();
		
		sys_touch_ctrl ();
		key_ctrl ();
		icade_key_ctrl ();
		
		// Frame start for key requests: the call with -2 comes before any key area is requested,
		// and the call with -3 near the end closes them.
		sys_key_req (-2, -1, -1, -1, -1, 0, 0);
		
		// The kakin states here only advance while no gplay dialog is shown.
		if(GSYS.gplay_dialog_put_flg==0){
			// State 8 waits on the point dialog: while priritec_point_dialog returns anything
			// other than -1, the whole frame returns here. After that, any positive point amount
			// is stored, the plugin is ended and the state goes back to 0.
			if(kakin_req_flg==8){
				if(Binding.priritec_point_dialog()!=-1){
					return;
				}
				
				int priritec_pnt = Binding.user_priritec_point_add_get();
				if(priritec_pnt>0){
					kakin_point_set(gameLibWork,priritec_pnt);
					next_point_chk_draw=0;
				}
				Binding.priritec_plugin_end();
				kakin_req_flg=0;
			}
			// A pending point check waits in the empty branch while the save sync or last save
			// status is not settled, so next_point_chk stays set and the check runs again next
			// frame.
			if(kakin_req_flg==0 && next_point_chk!=0){
				
			    if(GSYS.gplay_status_chk()!=0 && (gameLibWork.next_save_sync_flg!=0 || GSYS.last_save_status_get()==0 || GSYS.last_save_status_get()==-2)){
			    }else{
				next_point_chk=0;
				// Example: last_save_status_get()==1 with never flag 1 clear goes to state 8 and
				// starts a point check; any other settled status with the flag clear goes back to
				// 0.
				if(GSYS.gplay_status_chk()==0 && GSYS.get_never_flg(1)==0){
					kakin_req_flg=0;
					next_point_chk_draw=0;
				}else if(GSYS.last_save_status_get()==1 || GSYS.get_never_flg(1)!=0){
					kakin_req_flg=8;
					Binding.priritec_plugin_init();
					Binding.priritec_point_chk();
				}else{
					kakin_req_flg=0;
					next_point_chk_draw=0;
				}
			    }
			}
		}
		
		// Paint runs only in states 0 and 6, or once an answer or cancel flag is set. Exceptions
		// thrown by paint are caught, so the rest of the frame still runs.
		if(kakin_req_flg==0 || kakin_req_flg==6 || kakin_ans_flg!=0 || kakin_cancel_flg!=0){
			try{
				paint (gameLibWork);
			}catch(System.Exception ){
    		}
		}
		
		// State 6 uses the same settling test as the point check, but it returns from the frame
		// after painting. It then starts a point purchase rather than a point check.
		if(kakin_req_flg==6){
			if(GSYS.gplay_dialog_put_flg==0){
			    if(gameLibWork.next_save_sync_flg!=0 || GSYS.last_save_status_get()==0 || GSYS.last_save_status_get()==-2){
					return;
			    }else{
	    			if(GSYS.gplay_status_chk()==0 && GSYS.get_never_flg(1)==0){
					kakin_req_flg=0;
					next_point_chk_draw=0;
				}else if(GSYS.last_save_status_get()==-1 && GSYS.get_never_flg(1)==0){
					kakin_req_flg=0;
					next_point_chk_draw=0;
		    		}
				else if(GSYS.last_save_status_get()!=0){
					if(GSYS.last_save_status_get()==1 || GSYS.get_never_flg(1)!=0){
						kakin_req_flg=8;
						Binding.priritec_plugin_init();
						Binding.priritec_point_buy();
					}else{
	    					kakin_req_flg=0;
						next_point_chk_draw=0;
					}
				}else{
					kakin_req_flg=0;
					next_point_chk_draw=0;
				}
			    }
			}
		}else
		if(kakin_req_flg==7){
			next_point_chk=1;
			kakin_req_flg=0;
		}else
		if(kakin_req_flg!=0 && kakin_req_flg!=3 && kakin_req_flg!=8){
			Binding.priritec_plugin_end();
			kakin_req_flg=0;
		}
		
		vib_ctrl();
		
		voice_play_chk();
		
		// gameMode steps 0→1→3→4, one step per frame (mode 2 also goes to 3). Mode 4 and any other
		// value not listed run the default branch every frame.
		switch(gameWork.gameMode){
		case 0:
			// Replaces the whole window flag word with only the (1<<5) bit.
			shared_data.sys_window_flg=(1<<5);
			shared_data.syswindow_key_on_wait=0;
			shared_data.crack_flg=crack_chk ();
			model_name=Binding.model_name_get();
			xplay_ctrl_init ();
			gameWork.gameMode=1;
			break;
		case 1:
		case 2: gameWork.gameMode=3;break;
		case 3:
			// not_flip_cnt_ctrl turns the value 2 into three frames with not_render_flg set.
			shared_data.not_flip_cnt=2;
			gameWork.gameMode=4;
			break;
		default:
			xplay_ctrl ();
			// When key_spr_not_draw is set, no key areas are requested and menuKeyChk is forced to
			// _KEY_DIR_SOFT1.
			if(shared_data.key_spr_not_draw==0){
				x=y=dir=-1;
				// If any bit of the 545 mask is set in sys_window_flg, the key-on wait is
				// cancelled.
				if ((shared_data.sys_window_flg & 545) != 0)
				{
					shared_data.syswindow_key_on_wait=0;
				}


				// Key areas are requested while the wait is still running, or when no bit of 257
				// is set and either the 16 bit is set with the 32 bit clear and no precious or
				// result menu open, or no bit of 47 is set.
				if( shared_data.syswindow_key_on_wait > 0 || (( shared_data.sys_window_flg & 257)==0 && (((shared_data.sys_window_flg & 32)==0
				&& shared_data.precious_menu_flg==0 && shared_data.result_menu_flg==0
				&& (shared_data.sys_window_flg & 16)!=0)
				|| (shared_data.sys_window_flg & 47)==0))){
					{
						var typ=select_btn_typ_get( gameLibWork );
						if( typ!=0){
							int siz=100;
							{
								// x moves right by disp_size_ofs (0, 30 or 80 from
								// set_screen_size). siz is a percentage, and 100 leaves the size
								// unchanged.
								x=(756+disp_size_ofs);y=448;
								sys_key_req( 10,x,y,(get_sys_image_size( 0, 0 )+KEY_DIR_28)*siz/100 , (get_sys_image_size( 0, 1 )+KEY_DIR_28)*siz/100 , 1 , 2 );
							}
						}
					}
					{
						// sys_save[31] is kept by xplay_ctrl, so the directional area is hidden
						// while an external pad is detected.
						if(shared_data.sys_save[28]!=0 && shared_data.sys_save[31]==0){
							// Raises the wait to at least 13 frames. With the countdown at the end
							// of the switch, this keeps the request condition true on the
							// following frames.
							if( ( shared_data.sys_window_flg & 16)!=0
							   && shared_data.syswindow_key_on_wait < 13)
							{
								shared_data.syswindow_key_on_wait=13;
							}
							if( (shared_data.joy & DEF_KEY_MOVE )==0){
								shared_data.key_deg=-1;
							}
							// The x offset is subtracted here, while the select button above adds
							// it.
							x=(14+shared_data.key_disp_ofs[0].ofsX-disp_size_ofs);y=(370+shared_data.key_disp_ofs[0].ofsY );
							// Grows the hit area by adsiz around the image. Example: a 100x100
							// image at (x,y) is requested at (x-30,y-30) with size 160x160.
							int adsiz = 60;
							int spx=get_sys_image_size( 2, 0 );
							int spy=get_sys_image_size( 2, 1 );
							// A value of 2 scales the image size by KEY_ALL_WORK_IDX percent.
							if(shared_data.sys_save[28]==2){
								spx=spx*KEY_ALL_WORK_IDX/100;
								spy=spy*KEY_ALL_WORK_IDX/100;
							}
							mukou_flg=true;
							sys_key_req_num_tag(0,6);
							sys_key_req( KEY_DIR_MOVE,x - adsiz /2,y - adsiz /2, spx+adsiz , spy+adsiz , 1, 3 );
							
							if(gameLibWork.menu_return[0]+0==0){
							dir=8;shared_data.menuKeyChk=_KEY_DIR_SOFT1;
							}
							
							
						}
					}
				}else if(( shared_data.sys_window_flg & 1)!=0){
					// A full-width touch area: it starts at -screen_ofx and is screen_width wide,
					// so it covers the widened screen.
					sys_key_req( 10,-screen_ofx,0,screen_width,640,  2, 2 );
				}
				if(gameLibWork.menu_return[0]==1)
				{
					dir=8;shared_data.menuKeyChk=_KEY_DIR_SOFT1;
				}
			}else{
				dir=8;shared_data.menuKeyChk=_KEY_DIR_SOFT1;
			}
			
			// Clears the bits in the 913 mask every frame, so those window flags last only one
			// frame unless they are set again. Other bits stay set.
			shared_data.sys_window_flg &= ~913;
			
			if( shared_data.syswindow_key_on_wait > 0 ){
				shared_data.syswindow_key_on_wait--;
			}
			break;
		}
		
		if( mukou_flg==false){
			shared_data.key_deg=-1;
		}
		// While key_off_stop_cnt counts down, the closing -3 request is skipped.
		if(shared_data.key_off_stop_cnt>0){
			shared_data.key_off_stop_cnt--;
		}else{
			sys_key_req (-3, -1, -1, -1, -1, 0, 0);
		}
		sys_key_ctrl_end ();
		return;
		
	}
	
	/// <summary>
	/// Turns a one-shot not_flip_cnt request into a countdown. Example: not_flip_cnt=2 sets
	/// not_flip_cnt_w to 3, so not_render_flg is 1 on the next three calls and 0 on the fourth.
	/// </summary>
	public void  not_flip_cnt_ctrl ()
	{
		not_render_flg = 0;
		if (shared_data.not_flip_cnt > 0) {
			shared_data.not_flip_cnt_w = (short)(shared_data.not_flip_cnt + 1);
			shared_data.not_flip_cnt = 0;
		}
		if (shared_data.not_flip_cnt_w > 0) {
			shared_data.not_flip_cnt_w--;
			not_render_flg = 1;
		}
	}
	/// <summary>
	/// Clears the three stored move positions and the last-move data to -1, and the timers to 0.
	/// </summary>
	private void  key_old_posi_work_init ()
	{
		for(int i2 = 0; i2 < 3; i2++) {
			old_mv_x[i2] = old_mv_y[i2] = -1;
		}
		old_ev_time = 0;
		sys_key_old_cnt = last_mv_x = last_mv_y = -1;
		last_mv_timer = 0;
	}
	/// <summary>
	/// Shared per-frame state. The jagged arrays non_draw_count, btl_skl_snd_req and
	/// btl_skl_snd_req_end have null inner arrays, and key_disp_ofs has null elements, until they
	/// are filled elsewhere. game_exec reads key_disp_ofs[0] and sys_save indices 28 and 31.
	/// </summary>
	private class SHARED_DATA
	{
		public long menuKeyChk;
		public long analog_key_dir_flg;
		public long analog_key_dir_flg_old;
		public long joyKeyOld;
		public long joy;
		public long joyTrg;
		public long joyAdd;
		public long joyAddTrg;
		public long joyAddOld;
		public long joy_wait;
		public long joyOld;
		public float sound_main_vol;
		public int sound_init_flg;
		public int se_not_req;
		public int sound_all_stop_flg;
		public int _soundFlg;
		public int bgm_no;
		public int bgm_wait;
		public int offwidth;
		public int offheight;
		public int err_code;
		public int enable_vol;
		public int dialog_put_flg;
		public int crack_flg;
		public int spc_record_flg;
		public int touch_sensor_flg;
		public int sys_key_req_wait;
		public int analog_gage_y;
		public int analog_key_dir_idx_old;
		public int spr_req_cnt;
		public int frate_high;
		public int system_nor_font;
		public int system_small_font;
		public int system_font;
		public int sys_window_flg;
		public int syswindow_key_on_wait;
		public int chr_key_icon_flg;
		public int key_spr_not_draw;
		public int not_chg_bgm;
		public int menu_select_flg;
		public int StringEdgeFlg;
		public int texture_spr_zoom;
		public int main_menu_flg;
		public int menu_str_num;
		public int menu_spr_start_no;
		public int sys_spc_col_flg;
		public int sys_2d_ofs_x;
		public int sys_2d_ofs_y;
		public int fill_tex_no;
		public int map_write_texture;
		public int old_color_r;
		public int old_color_g;
		public int old_color_b;
		public int old_color_a;
		public int now_col;
		public int draw_string_add_x;
		public int code_string_add_x_w;
		public int sys_flag_3gs;
		public int dl_file_per;
		public int dl_file_mode;
		public int gamPha;
		public int chg_bgm;
		public int scr_bgm_stop;
		public int menu_one_select;
		public int _cur_sel_wait;
		public int _selNum;
		public int _cur_next;
		public int _cur;
		public int not_sel_cnt;
		public int dialogFlg;
		public int key_off_stop_cnt;
		public int menu_timer;
		public int key_deg;
		public int efe_pri;
		public int eve_skip_adr;
		public int kyu_timer;
		public long mnuFlg;
		public int btl_scr_ofs_x;
		public int btl_scr_ofs_x_sub;
		public int btl_scr_ofs_spd;
		public short not_flip_cnt;
		public short not_flip_cnt_w;
		public short menu_ply_idx;
		public short cut_cen_idx;
		public short btl_ply_max;
		public short draw_counter;
		public short efe_req_idx_start;
		public sbyte alpha_mode;
		public sbyte back_shake;
		public sbyte precious_menu_flg;
		public sbyte result_menu_flg;
		public sbyte pause_flg;
		public sbyte scr_bgm_set_flg;
		public sbyte system_key_wait;
		public sbyte sys_key_req_hosei_flg;
		public bool gamIniFlg;
		public sbyte sprite_hanten_flg;
		public sbyte effect_data_num;
		public sbyte now_effect_draw_flg;
		public sbyte efe_chr_draw_flg;
		public sbyte wait_ofs;
		public sbyte draw_3d_flg;
		public sbyte effect_req_cnt;
		public int[] all_img = new int[256];
		public int[] analog_gage_x_w = new int[4];
		public int[] analog_gage_y_w = new int[4];
		public int[] sys_tex_font = new int[8];
		public short[] efe_tex_center = new short[436];
		public short[] efe_buff_data_x = new short[100];
		public short[] efe_buff_data_y = new short[100];
		public short[] efe_buff_data_z = new short[100];
		public short[] efe_buff_data_flg = new short[100];
		public short[,] menu_spr_ptn = new short[4,4];
		public KeyOfs[] key_disp_ofs = new KeyOfs[11];
		public short[] one_draw_efe_idx = new short[10];
		public short[] btl_act_que_tbl = new short[12];
		public short[] btl_chr_pos = new short[12];
		public short[] btl_chr_area = new short[12];
		public short[] btl_chr_down_x = new short[12];
		public short[] btl_chr_down_y = new short[12];
		public short[] btl_chr_top_y = new short[12];
		public short[] btl_chr_cen_x = new short[12];
		public short[] btl_chr_cen_y = new short[12];
		public short[] btl_chr_move_x = new short[12];
		public short[] btl_chr_move_y = new short[12];
		public short[] efe_buff_data_efe_no = new short[100];
		public sbyte[] sys_save = new sbyte[256];
		public sbyte[][] non_draw_count = new sbyte[4][];
		public short[] req_dam_sound = new short[180];
		public short[][] btl_skl_snd_req = new short[50][];
		public short[][] btl_skl_snd_req_end = new short[50][];
		
	}
	private void  obj_del_flg_ini ()
	{
		for(int i = 0; i < 35; i++) {
			cobj_data_del_flg[i] = false;
		}
		for(int i = 0; i < 200; i++) {
			cobj_tex_del_flg[i] = false;
		}
		
		GSYS.btl_release_tex_flg=false;
		GSYS.btl_release_tex_flg2=false;
		
		GSYS.game_btl_flg=false;
	}
	/// <summary>
	/// The constructor narrows each int to short with an unchecked cast, so values outside the
	/// short range wrap. The rendou array is stored by reference.
	/// </summary>
	private class KeyPos
	{
		public short posX;
		public short posY;
		public short sizX;
		public short sizY;
		public short ofsX;
		public short ofsY;
		public short hitX;
		public short hitY;
		public short minX;
		public short minY;
		public short maxX;
		public short maxY;
		public short areaL;
		public short areaR;
		public short areaU;
		public short areaD;
		public short[] rendou;
		public KeyPos( int posX, int posY, int sizX, int sizY, int ofsX, int ofsY, int hitX, int hitY, int minX, int minY, int maxX, int maxY, int areaL, int areaR, int areaU, int areaD, short[] rendou )
		{
			this.posX=(short)posX;
			this.posY=(short)posY;
			this.sizX=(short)sizX;
			this.sizY=(short)sizY;
			this.ofsX=(short)ofsX;
			this.ofsY=(short)ofsY;
			this.hitX=(short)hitX;
			this.hitY=(short)hitY;
			this.minX=(short)minX;
			this.minY=(short)minY;
			this.maxX=(short)maxX;
			this.maxY=(short)maxY;
			this.areaL=(short)areaL;
			this.areaR=(short)areaR;
			this.areaU=(short)areaU;
			this.areaD=(short)areaD;
			this.rendou=rendou;
		}
	}
	/// <summary>
	/// Resets input, camera-shake, effect and key state, then runs the key, menu and pattern
	/// initialisers. key_old_posi_work_init runs before sys_key_init.
	/// </summary>
	public void  game_sys_init ()
	{
		backKeyTrg = backKeyChk = 0;
		touch_time = 0;
		req_efe_idx = 0;
		cam_shake_time = 0;
		cam_shake_set_id = -1;
		cam_shake_flg = false;
		cam_flush_flg [0] = false;
		cam_flush_flg [1] = false;
		cam_flush_flg [2] = false;
		effect_data_set(gameLibWork, 0);
		menuKeyTrg = shared_data.menuKeyChk = 0;
		key_old_posi_work_init ();
		sys_key_init (640,960);
		sys_key_req_init();
		obj_del_flg_ini ();
		gameLibWork.vib_cnt = 0;
		sjis_tbl_set ();
		alphaKCanvas(gameLibWork );
		menu_init ();
		gchr_ptn_ctrl_init (gameLibWork);
		pinch_flg=0;
	}
	
	/// <summary>
	/// vib_cnt counts vibrating frames, with one Handheld.Vibrate call per frame. Only once it
	/// reaches 0 does vib_off_time count down, and vib_set_on is cleared when vib_off_time reaches
	/// 0.
	/// </summary>
	public void  vib_ctrl ()
	{
		if(gameLibWork.vib_cnt>0){
			Handheld.Vibrate ();
			gameLibWork.vib_cnt--;
		}else{
			if(vib_set_on!=0){
				if(vib_off_time>0){
					vib_off_time--;
				}else{
					vib_set_on=0;
				}
			}
		}
	}
	
	private class FontStrReqPos
	{
		public float x;
		public float y;
		public float r;
		public float b;
		public Color col;
		public int flg;
		public string str;
		public int cx;
		public int cy;
		public int cw;
		public int ch;
	}
	public class KATAMUKI
	{
		public float x;
		public float y;
		public float z;
		public int init_wait;
		public KATAMUKI ()
		{
			x = y = z = 0;
			init_wait = 0;
		}
	}
	
	/// <summary>
	/// Chooses the logical width from the camera aspect ratio while keeping the height at 640. Up
	/// to 1.5 stays 960 wide. Up to 5/3 gives 1067 wide with screen_ofx (1067-960)/2=53 and
	/// disp_size_ofs 30. Anything wider, such as 1920/1080≈1.78, gives 1136 wide with screen_ofx 88
	/// and disp_size_ofs 80.
	/// </summary>
	private void  set_screen_size ()
	{
		screen_width=960;screen_height=640;
		screen_ofx=0;
		disp_size_ofs=0;
		set_draw_ofs (0, 0);
		float asp = (float)Glb.Wk.main_camear.pixelWidth / Glb.Wk.main_camear.pixelHeight ;
		if(1.5f >= asp){ }else
		if(1.66666666f >= asp){
			screen_width=1067;screen_height=640;
			screen_ofx=(screen_width-960)/2;
			disp_size_ofs=30;
			set_draw_ofs (screen_ofx, 0);
		}else{
			screen_width=1136;screen_height=640;
			screen_ofx=(screen_width-960)/2;
			disp_size_ofs=80;
			set_draw_ofs (screen_ofx, 0);
		}
	}
	/// <summary>
	/// Runs once, from gameMode 0, and makes xplay_ctrl poll on its first call.
	/// </summary>
	private void  xplay_ctrl_init ()
	{
		xplay_flg=xplay_chk ();
		xplay_chk_cnt=0;
	}
	/// <summary>
	/// With xplay_flg set, xplay_key_chk is polled when the counter is 0 and the counter is then
	/// reset to 30, so there are 31 frames between checks. Otherwise sys_save[31] follows whether
	/// icade_btn_on_cnt is positive.
	/// </summary>
	private void  xplay_ctrl ()
	{
		if(xplay_flg!=0){
			if(xplay_chk_cnt==0){
				int flg = xplay_key_chk ();
				if(flg!=0){
					if(shared_data.sys_save[31]==0){
						shared_data.sys_save[31]=1;
					}
					// A large count, so the icade state reads as held between polls.
					icade_btn_on_cnt=99999;
				}else{
					if(shared_data.sys_save[31]!=0){
						shared_data.sys_save[31]=0;
					}
					icade_btn_on_cnt=0;
				}
				xplay_chk_cnt=30;
			}else{
				xplay_chk_cnt--;
			}
		}else{
			if(icade_btn_on_cnt>0){
				if(shared_data.sys_save[31]==0){
					shared_data.sys_save[31]=1;
				}
			}else{
				if(shared_data.sys_save[31]!=0){
					shared_data.sys_save[31]=0;
				}
			}
		}
	}
	private class PTN_DRAW
	{
		public short cnt;
		public short[] ptn= new short[2];
		public PTN_DRAW( int _cnt, int ptn1, int ptn2 )
		{
			cnt=(short)_cnt;
			ptn[0]=(short)ptn1;
			ptn[1]=(short)ptn2;
		}
	}
	/// <summary>
	/// Pattern-control data for a character. The fields hold their defaults and the arrays are null
	/// until they are assigned.
	/// </summary>
	private class GCHR_PTN_CTRL
	{
		public PTN_DRAW[] tbl;
		public short[] cut;
		public short num;
		public short img;
		public short ptn_idx;
		public short ptn_cnt;
		public GCHR_PTN_CTRL (  )
		{
		}
	}
	/// <summary>
	/// gameMode starts at the int default of 0, so the first game_exec frame runs the
	/// initialisation case.
	/// </summary>
	public class GameWork
	{
		public long analog_key_dir_flg;
		public long analog_key_dir_flg_old;
		public int analog_key_dir_idx;
		public int analog_key_dir_idx_old;
		public int key_deg;
		public int key_dis;
		public int analog_gage_x;
		public int analog_gage_y;
		public int analog_gage_x_w;
		public int analog_gage_y_w;
		public string msg;
		public long key_buff;
		public long key;
		public long key_trg;
		public long key_cnter;
		public long key_cnt;
		public int gameMode;
		public GameWork ()
		{
			analog_key_dir_flg = 0;
			analog_key_dir_flg_old = 0;
			analog_key_dir_idx = 0;
			analog_key_dir_idx_old = 0;
			analog_gage_x = analog_gage_y = analog_gage_x_w = analog_gage_y_w = 0;
		}
	}
	public class ObjAniReq
	{
		public int obj_idx;
		public int mode;
		public int wait;
		public float fade_time;
		public string ani_name;
		public ObjAniReq ()
		{
		}
	}
	/// <summary>
	/// Each constructor argument is narrowed to sbyte or short by an unchecked cast.
	/// </summary>
	private class COBWEB_DAT
	{
		public sbyte typ;
		public sbyte ini;
		public short posX;
		public short posY;
		public short sizX;
		public short sizY;
		public short ptntyp;
		public COBWEB_DAT ( int _typ, int _ini, int _posX, int _posY, int _sizX, int _sizY, int _ptntyp )
		{
			typ=(sbyte)_typ;
			ini=(sbyte)_ini;
			posX=(short)_posX;
			posY=(short)_posY;
			sizX=(short)_sizX;
			sizY=(short)_sizY;
			ptntyp=(short)_ptntyp;
		}
	}
	/// <summary>
	/// Keeps the passed array by reference, together with its map count.
	/// </summary>
	private class COBWEB_TBL
	{
		public COBWEB_DAT[] adr;
		public short mapNum;
		public COBWEB_TBL ( COBWEB_DAT[] _adr, int _mapNum )
		{
			adr=_adr;
			mapNum=(short)_mapNum;
		}
	}
	private class COBWEB_TCB
	{
		public sbyte act;
		public sbyte ptn;
		public sbyte ptn_mem;
		public sbyte par;
		public short timer;
		public COBWEB_TCB (  )
		{
		}
	}
	private class COBWEB_CTRL
	{
		public COBWEB_TCB[] tcb;
		public sbyte typ;
		public sbyte ini;
		public short ptntyp;
		public short posX;
		public short posY;
		public short sizX;
		public short sizY;
		public short mapX;
		public short mapY;
		public short cntX;
		public short cntY;
		public COBWEB_CTRL (  )
		{
		}
	}
	
	/// <summary>
	/// Per-key display offsets. key_disp_ofs[0] shifts the directional area's position in
	/// game_exec.
	/// </summary>
	private class KeyOfs
	{
		public short ofsX;
		public short ofsY;
	}
}
