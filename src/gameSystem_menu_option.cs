/*
 * Runs two system sub-menus frame by frame: loading a save slot and editing options. Each screen
 * has a ctrl method for input and state, a draw method and a ret method for the back action, and
 * they share state through `app` fields such as `sys_menu_pha`, `selAsk`, `menu_sel` and `selOpt`.
 * Loading goes from slot picking (`KEY_DIR_9`) to a yes/no confirm (`KEY_DIR_10`) that ends in
 * `game_load`. Options are stored in `shared_data.sys_save` through `sys_sav_tbl` and written out
 * with `data_idx_save`. When opened from the title (`title_jump`), each ctrl method closes itself
 * in two steps: it sets `menu_act_time` to 5 and `title_menu_end_flg`, then restores the backed-up
 * state on a later frame once `menu_act_time` is zero again.
 */
using UnityEngine;
using System;

public partial class gameSystem
{
	/// <summary>
	/// Reads input only while `menu_act_time` is zero and no title close is pending. `f` records
	/// that the confirm phase handled a key this frame, so the title-close check below cannot fire
	/// on the same press. `f2` makes a touch on a dialog button confirm as if SELECT were pressed.
	/// </summary>
	void menu_load_ctrl(GameLib app)
	{
		int i;
		int f = 0;
		int f2 = 0;

		if( app.menu_act_time == 0 && app.title_menu_end_flg == 0 )
		{
			if( app.sys_menu_pha == KEY_DIR_9 )
			{
				// `menu_proc` runs only when `genCnt` is zero and the menu is active. Otherwise
				// `menu_sel` is -1, so no slot can be accepted this frame.
				if( app.genCnt == 0 && (app.selGrp != 0 || app.title_jump != 0) )
				{
					app.menu_sel = menu_proc(app,app.menu_one_page_data,3,3
					,-1,-1,95,0,-1,app.cur_col,-1,USER_KEY_BUTTON_MAX,3);
				}
				else
				{
					app.menu_sel = -1;
				}
				if( app.selGrp != 0 || app.title_jump != 0 )
				{
					// A slot is accepted only if one was picked, no bit of 768L triggered, and its
					// first saved word is nonzero. `menu_load_draw` uses the same test before
					// showing gold and time.
					if( app.menu_sel != -1 && (shared_data.joyTrg
					& 768L) == 0 && app.sav_tmp_dat[app.menu_sel][0] != 0)
					{
						app.selAsk = 0;
						// The dialog always opens with the first button selected.
						sel_ctrl_init(app,1,app.selAsk,2);
						app.sys_menu_pha = KEY_DIR_10;
						app.sftKeyChg2 = 0;
					}
				}
			}
			else if( app.sys_menu_pha == KEY_DIR_10 )
			{
				if( (shared_data.joyTrg & 196608L) != 0 )
				{
					// The triggered bits go through `get_sc_key_idx`, offset by 4, to give the
					// button index. In touch mode, touching a new button selects it and confirms
					// in the same frame. With keys, it only moves the cursor with a sound.
					// Touching the already selected button always confirms.
					i = get_sc_key_idx(shared_data.joyTrg & 196608L)-4;
					if( app.selAsk != i )
					{
						app.selAsk = i;
						sel_ctrl_init(app,1,app.selAsk,2);
						if( touch_mode == 0 )
						{
							snd_req_sub(app,KEY_DIR_3,1);
						}
						else
						{
							f2 = 1;
						}
					}
					else
					{
						f2 = 1;
					}
				}
				else
				{
					// Without those bits, `sel_ctrl` moves the dialog cursor as usual.
					app.selAsk = sel_ctrl(app);
				}
				if( (shared_data.joyTrg & gameSystem._KEY_DIR_SOFT1) != 0 )
				{
					snd_req_sub(app,KEY_DIR_3,1);
					app.sys_menu_pha = KEY_DIR_9;
					f = 1;
					app.sftKeyChg2 = 0;
				}
				else if( (shared_data.joyTrg & (gameSystem._KEY_DIR_SELECT)) != 0 || f2 != 0 )
				{
					snd_req_sub(app,KEY_DIR_4,1);
					f = 1;
					// `selAsk` 1 goes back to the slot list; 0 goes on with the load.
					if( app.selAsk == 1 )
					{
						app.sys_menu_pha = KEY_DIR_9;
						app.sftKeyChg2 = 0;
					}
					else
					{
						// Sound is stopped and images 1 to 3 are freed before `game_load` runs.
						app.sync_time = KEY_DIR_ALL;
						snd_stop(app,0);
						image_delete(app,1);
						image_delete(app,2);
						image_delete(app,3);
						// A pending `btl_shouhi_agp_num` is passed to `sint_add` on `kakin_hensu`
						// and that array is saved before the load. Clearing the count afterwards
						// keeps it from being applied again.
						if( app.btl_jump != 0 && app.btl_shouhi_agp_num != 0 )
						{
							sint_add(app,app.kakin_hensu,0,app.btl_shouhi_agp_num);
							data_idx_save_short(app,app.kakin_hensu,6,0,app.kakin_hensu.Length);
							app.btl_shouhi_agp_num = 0;
						}
						game_load(app,app.menu_sel);
						shared_data.not_flip_cnt = 1;
						// From the title, the menu stack is left alone; the title-close path below
						// handles the exit.
						if( app.title_jump == 0 )
						{
							kill_menu_all();
						}
					}
				}
			}
		}
		// Second step of a title close: restore the backed-up selector, game phase and BGM, then
		// clear both title flags. First step: in the slot list, with nothing handled this frame
		// and `genCnt` zero, SOFT1 or a flick sets `menu_act_time` to 5 and `title_menu_end_flg`.
		// The input block above stays idle until `menu_act_time` is back at zero.
		if( app.title_jump != 0 && app.menu_act_time == 0 )
		{
			if( app.title_menu_end_flg != 0 )
			{
				app.selNum = app.bk_selNum;
				app.selVec = app.bk_selVec;
				app.selMax = app.bk_selMax;
				app.selXlen = app.bk_selXlen;
				app.selLoopMode = app.bk_selLoopMode;
				shared_data.gamPha = app.bk_gamPha;
				bgm_req(app,app.bk_bgm);
				app.sftKeyChg = 3;
				app.sftKeyChg2 = 0;
				if( app.title_jump != 0 )
				{
					app.sftKeyChg2 = 0;
					app.sftKeyChg2 = 7;
				}
				sel_ctrl_sub_init(app,1,app.selSys,5,1,1);
				app.map_rewrite_flg = 1;
				app.title_jump = 0;
				app.title_menu_end_flg = 0;
			}
			else if( f == 0 && app.sys_menu_pha == KEY_DIR_9 && app.genCnt == 0 )
			{
				// A `flick_chk` result of 3 counts as the close gesture, but only while
				// `sys_save[KEY_DIR_17]` is zero.
				if( (shared_data.joyTrg & gameSystem._KEY_DIR_SOFT1) != 0 || (shared_data.sys_save[KEY_DIR_17] == 0 && flick_chk(KEY_DIR_ANA_ALL,-screen_ofx,0,screen_width,180,-screen_ofx,0,screen_width,100) == 3) )
				{
					snd_req_sub(app,KEY_DIR_3,1);
					app.menu_act_time = 5;
					app.title_menu_end_flg = 1;
					app.sftKeyChg = 0;
				}
			}
		}
	}

	/// <summary>
	/// `par` equals `KEY_DIR_10`, so the left bar piece starts exactly at `-screen_ofx`. Side
	/// pieces are scaled by a percentage computed from the screen size. The 0.009 lifts values such
	/// as 20.6666 so the int cast keeps the rounded unit; for example, `screen_width` 1000 gives
	/// (62/3+0.009)*100 = 2067.
	/// </summary>
	void menu_load_draw(GameLib app)
	{
		string ptr;
		int len;
		int j;
		int par = KEY_DIR_10;
		int posY = 452;
		
		snd_on_off_chk(app);
		draw_ptn_sub(app,229,-screen_ofx+par-KEY_DIR_10,posY,(int)(((par+screen_ofx)/3.0f+0.009)*100.0),100,0);
		draw_ptn_sub(app,230,par+916,posY,(int)(((screen_width-938)/3.0f+0.009)*100.0),100,0);
		draw_ptn(app,228,par,posY);
		// Gold and play time are shown only for a slot under the cursor whose first saved word is
		// nonzero.
		if( app.sav_tmp_dat[app.menu_csr][0] != 0 )
		{
			setFont(0,KEY_DIR_24);
			__setColor(app,0x00ffffff);
			if(japan)
				_drawString("GOLD",par+640+20-KEY_DIR_10,posY+462-452-5);
			else
				_drawString("Gold",par+640+20-KEY_DIR_10,posY+462-452-5);
			// Gold is rebuilt as 32 bits from two 16-bit words: word 7 is the high half and word 6
			// the low. For example, 1 and 0x86A0 give 0x186A0 = 100000.
			draw_kazu_str(app,(int)(app.sav_tmp_dat[app.menu_csr][7]&0xffff)<<16 | (int)(app.sav_tmp_dat[app.menu_csr][6]&0xffff),1,par+604+20-KEY_DIR_10,posY+462-452-5);
			// Words 2, 3 and 4 are printed as hours padded to width 3, then two-digit minutes and
			// seconds: 12, 5, 9 gives " 12:05:09".
			ptr = String.Format("{0, 3}:{1, 2:d2}:{2, 2:d2}",(int)app.sav_tmp_dat[app.menu_csr][2],(int)app.sav_tmp_dat[app.menu_csr][3],(int)app.sav_tmp_dat[app.menu_csr][4]);
			_drawString(ptr,par+20+360-144-KEY_DIR_10,posY+462-452-5);
			setFont(0,KEY_DIR_12);
		}
		
		for( j = 0 ; j < 3 ; j++ )
		{
			save_item_draw(app,j,KEY_DIR_28,32+78+KEY_ALL_WORK_IDX*j,app.menu_csr);
		}
		// The confirm dialog shows `menu_sel`+1 so slots read from 1.
		if( app.sys_menu_pha == KEY_DIR_10 )
		{
			window_draw3(app,80,160,800,240,8);
			__setColor(app,0x00ffffff);
			if(japan) {
				ptr = String.Format("DATA.{0}をLOADしますか？",app.menu_sel+1);
			}
			else {
				ptr = String.Format("Load File {0}?",app.menu_sel+1);
			}
			_drawStringWidthCenter(ptr,480,240+app.fonty-52);
			for( j = 0 ; j < 2 ; j++ )
			{
				len = 100;
				// Only the selected button gets the brightness from `icade_col_par_get`, and only
				// when `sys_save[KEY_DIR_19]` is nonzero; every other button draws at 100.
				if( j == app.selAsk && (shared_data.sys_save[KEY_DIR_19]) != 0 )
				{
					len = icade_col_par_get();
				}
				draw_menu_icon_button(app,198+j,280+j*300,260,100,KEY_DIR_4+j,len,0,0,0,0);
			}
		}
	}

	/// <summary>
	/// Back in the slot list leaves the load screen: it restores the backed-up selector, resets the
	/// title fields and text, and calls `kill_menu`. Back in the confirm dialog only returns to the
	/// slot list.
	/// </summary>
	void menu_load_ret(GameLib app)
	{
		if( app.sys_menu_pha == KEY_DIR_9 )
		{
			app.selNum = app.bk_selNum;
			app.selVec = app.bk_selVec;
			app.selMax = app.bk_selMax;
			app.selXlen = app.bk_selXlen;
			app.selLoopMode = app.bk_selLoopMode;
			sel_ctrl_sub_init(app,1,app.selSys,5,1,1);
			app.title_jump = 0;
			app.sub_cock_draw_cancel_flg = 0;
			app.menu_title_mode = 0;
			if(japan)
				app.menu_title = "SYSTEM";
			else
				app.menu_title = "System";
			kill_menu();
		}
		else if( app.sys_menu_pha == KEY_DIR_10 )
		{
			app.sys_menu_pha = KEY_DIR_9;
		}
	}


	/// <summary>
	/// Starts on page 0, item 0, with acceleration and slider-change flags cleared. `selGrp` 4
	/// makes `menu_option_ctrl` accept input. Outside the title, the three handlers are registered
	/// with `add_menu`. From the title, the phase is set to `KEY_DIR_7` and `menu_act_time` to -5
	/// instead. The title cursor mode is reset only if it was off.
	/// </summary>
	void menu_option_init(GameLib app)
	{
		sel_ctrl_init(app,0,0,11);
		app.selOptSta = 0;
		app.selOpt = 0;
		app.sftKeyChg = 3;
		app.sftKeyChg2 = 0;
		app.selGrp = 4;
		app.selSubMnu = 0;
		app.genCnt = 0;
		for( int i = 0 ; i < 3 ; i++ )
		{
			app.opt_sound_chg_flg[i] = 0;
		}
		if( app.title_jump == 0 )
		{
			add_menu(new Delegate(menu_option_ctrl)
			,new Delegate(menu_option_draw)
			,new Delegate(menu_option_ret));
			app.sub_cock_draw_cancel_flg = 1;
		}
		else
		{
			app.sftKeyChg = 0;
			app.sftKeyChg2 = 0;
			shared_data.gamPha = gameSystem.KEY_DIR_7;
			app.menu_act_time = -5;
		}
		if( app.menu_title_mode == 0 )
		{
			app.menu_title_mode = 1;
			app.menu_title_mode_csr = 0;
		}
		if(japan)
			app.menu_title = "OPTION";
		else
			app.menu_title = "Option";
	}

	/// <summary>
	/// Callback for the "allow" dialog: button 2 sets use flag 2, any other button sets 0. Clearing
	/// `opt_dialog_flg` lets `menu_option_ctrl` read input again.
	/// </summary>
	private void cloud_ask( int num ) {
		if( num == 2 )
		{
			GSYS.set_opt_use_flg( 2 );
		}
		else
		{
			GSYS.set_opt_use_flg( 0 );
		}
		opt_dialog_flg = 0;
	}

	/// <summary>
	/// Callback for the "prohibit" dialog: button 1 sets use flag 1, any other button sets 0.
	/// </summary>
	private void cloud_ask_dis( int num ) {
		if( num == 1 )
		{
			GSYS.set_opt_use_flg( 1 );
		}
		else
		{
			GSYS.set_opt_use_flg( 0 );
		}
		opt_dialog_flg = 0;
	}

	/// <summary>
	/// Items 0 to 10 sit on pages starting at `selOptSta` 0 or 6. Items 0 to 2 are volume sliders.
	/// Items 3 and 9 open a yes/no reset sub-menu (`selSubMnu`). Item 5 calls `menu_setting_init`.
	/// Every other item steps its value through `opt_idx_cnt`. While `vib_time_cnt` is nonzero,
	/// only `sysTim` and `curTim` are updated.
	/// </summary>
	void menu_option_ctrl(GameLib app)
	{
		int i, j, k;
		int flag_y = 0;
		int f = 0;
		// Touch bits of the three slider bars, indexed like items 0 to 2.
		long[] key_bit_analog = {_KEY_DIR_ANA_ALL2, _KEY_DIR_ANA_ALL3, _KEY_DIR_ANA_ALL4};

		if( app.menu_act_time == 0 && app.title_menu_end_flg == 0 )
		{
			if( app.selGrp != 0 || app.title_jump != 0 )
			{
				if( app.vib_time_cnt == 0 )
				{
					// `menu_title_mode_csr` 1 means the cursor is on the cloud-saving title item
					// rather than the list.
					if( app.menu_title_mode != 0 )
					{
						int flag = 0;
						int tmp = app.menu_title_mode_csr;

						// While a dialog is open, input is wiped so nothing below reacts to it.
						if( opt_dialog_flg != 0 ) {
							app.joyCnt = 0;
							shared_data.joyTrg = 0;
							app.joyCnt = 0;
							shared_data.joyTrg = 0;
						}
						// The first `_KEY_DIR_31` press moves the cursor onto the title item and
						// remembers page and item. A second press, or SELECT while on it, opens
						// the dialog.
						if( (shared_data.joyTrg & _KEY_DIR_31) != 0 )
						{
							if( app.menu_title_mode_csr != 0 )
							{
								flag = 1;
							}
							else
							{
								flag = 1;
								app.menu_title_mode_csr = 1;
								opt_old_csr_sta = app.selOptSta;
								opt_old_csr_idx = app.selOpt;
							}
						}
						if( (shared_data.joyTrg & gameSystem._KEY_DIR_SELECT) != 0 && app.menu_title_mode_csr != 0 )
						{
							flag = 1;
						}
						// On the second page the title button is the game pad one (drawn from the
						// title only): its settings screen (58) comes back to these options.
						if( flag != 0 && app.selOptSta != 0 ) {
							snd_req_sub(app,KEY_DIR_4,1);
							shared_data.gamPha = 58;
							shared_data.joyTrg &= ~_KEY_DIR_SELECT;
							flag = 0;
						}
						// The question follows the current use flag: allow when it is 0, prohibit
						// otherwise. SELECT is cleared so the list code below does not act on the
						// same press.
						if( flag != 0 )
						{
							if( GSYS.get_opt_use_flg() == 0 ) {
								if( japan ) {
									GSYS.dialog_req( string.Empty, "クラウドへの保存を許可しますか？", "許可しない", "許可する", string.Empty, string.Empty, cloud_ask );
								}
								else {
									GSYS.dialog_req( string.Empty, "Allow cloud saving?", "Do not allow", "Allow", string.Empty, string.Empty, cloud_ask );
								}
							}
							else {
								if( japan ) {
									GSYS.dialog_req( string.Empty, "クラウドへの保存を禁止しますか？", "禁止しない", "禁止する", string.Empty, string.Empty, cloud_ask_dis );
								}
								else {
									GSYS.dialog_req( string.Empty, "Prohibit cloud saving?", "Do not prohibit", "Prohibit", string.Empty, string.Empty, cloud_ask_dis );
								}
							}
							opt_dialog_flg = 1;
							shared_data.joyTrg &= ~_KEY_DIR_SELECT;
						}
						if( touch_mode != 0 )
						{
							if( app.menu_title_mode_csr == 0 )
							{
								if( (app.joyCnt & 8L) != 0 )
								{
									int idx1;
									if( app.selOptSta == 0 ) {
										idx1 = app.selOpt;
									}
									else {
										// `idx1` is the row within the page for the left-move
										// check below.
										idx1 = app.selOpt % app.selOptSta;
									}
									if( GSYS.get_never_flg( 1 ) == 0 ) {
										// With touch, left on row 5 moves the cursor to the cloud
										// title item, and on row 10 to the Game Pad button, which
										// is drawn only from the title. This needs never-flag 1 to
										// be unset.
										if( idx1 == 5 || (app.selOpt == 10 && app.title_jump != 0) ) {
											app.menu_title_mode_csr = 1;
											snd_req_sub(app, KEY_DIR_3, 1);
											app.joyCnt &= ~9L;
											shared_data.joyTrg &= ~9L;
											app.joyCnt &= ~192L;
											shared_data.joyTrg &= ~192L;
											opt_old_csr_sta = app.selOptSta;
											opt_old_csr_idx = app.selOpt;
										}
									}
								}
							}
							else
							{
								if( (app.joyCnt & 1L) != 0 )
								{
									app.menu_title_mode_csr = 0;
									snd_req_sub(app,KEY_DIR_3,1);
									app.joyCnt &= ~9L;
									shared_data.joyTrg &= ~9L;
									app.joyCnt &= ~192L;
									shared_data.joyTrg &= ~192L;
								}
							}
							// While on the title item, list movement bits are wiped every frame.
							// Any trigger in 520192L, or a page or item change since it was
							// remembered, drops the cursor back to the list.
							if( app.menu_title_mode_csr != 0 )
							{
								app.joyCnt &= ~192L;
								shared_data.joyTrg &= ~192L;
								app.joyCnt &= ~9L;
								shared_data.joyTrg &= ~9L;
								if( app.menu_title_mode_csr != 0 )
								{
									if( (shared_data.joyTrg & 520192L) != (long)0
									|| opt_old_csr_sta != app.selOptSta || opt_old_csr_idx != app.selOpt )
									{
										app.menu_title_mode_csr = 0;
									}
								}
							}
						}

						// Remembers page and item whenever the cursor newly reaches the title
						// item.
						if( tmp != app.menu_title_mode_csr && app.menu_title_mode_csr != 0 ) {
							opt_old_csr_sta = app.selOptSta;
							opt_old_csr_idx = app.selOpt;
						}

					}
					// Direct picks are read only when no `joyCnt` bit in 1225L is held. With keys,
					// 520192L jumps to an item on the current page, 4194304L activates it, and in
					// the sub-menu picking the same button again confirms. With touch, a held
					// slider selects items 0 to 2. Otherwise a tap selects and activates an item
					// (`f`=1), and scroll up or down sets `f` to 2 or 3 to change page.
					if( (app.joyCnt
					& 1225L) == 0 )
					{
						if( touch_mode == 0 ) {
							if( app.selSubMnu == 0 ) {
								if( (shared_data.joyTrg
								& 520192L) != 0 )
								{
										app.selOpt = app.selOptSta+get_sc_key_idx(shared_data.joyTrg & 520192L);
										snd_req_sub(app,KEY_DIR_3,1);
								}
								else if( (shared_data.joyTrg & 4194304L) != 0 ) {
									f = 1;
								}
							}
							else {
								if( (shared_data.joyTrg
								& 12288L) != 0 )
								{
									i = get_sc_key_idx(shared_data.joyTrg & 12288L);
									if( app.selAsk != i ) {
										snd_req_sub(app,KEY_DIR_3,1);
										app.selAsk = i;
									}
									else {
										f = 1;
									}
								}
							}
						}
						else {
							if( app.selSubMnu == 0 ) {
								for( i = 0 ; i < 3 ; i++ ) {
									if( (shared_data.joy & key_bit_analog[i]) != 0 ) {
										app.selOpt = i;
										break;
									}
								}
								if( i >= 3 ) {
									if( (shared_data.joyTrg
									& 520192L) != 0 )
									{
										app.selOpt = app.selOptSta+get_sc_key_idx(shared_data.joyTrg & 520192L);
										f = 1;
									}
									else if( (shared_data.joyTrg & gameSystem._KEY_DIR_SC_UP) != 0 ) {
										f = 2;
									}
									else if( (shared_data.joyTrg & gameSystem._KEY_DIR_SC_DN) != 0 ) {
										f = 3;
									}
								}
							}
							else
							{
								if( (shared_data.joyTrg
								& 12288L) != 0 )
								{
									app.selAsk = get_sc_key_idx(shared_data.joyTrg & 12288L);
									f = 1;
								}
							}
						}
					}
					if( app.selSubMnu == 0 ) {
						if( (app.joyCnt
						& 9L) != 0 )
						{
							// The second `opt_csr_ctrl` argument is 6 on page 0. On page 6 it is 4
							// from the title and 5 otherwise.
							if( app.title_jump == 1 ) {
								if( app.selOptSta == 0 ) {
									opt_csr_ctrl(app,6,6);
								}
								else {
									opt_csr_ctrl(app,6,4);
								}
							}
							else {
								if( app.selOptSta == 0 ) {
									opt_csr_ctrl(app,6,6);
								}
								else {
									opt_csr_ctrl(app,6,5);
								}
							}
							app.genCnt = 0;
						}
						else if( app.selOpt < 3
						&& (app.joyCnt
						   & 192L) != 0 ) {
							// Holding a slider key speeds up: `genCnt` grows each frame up to
							// `KEY_DIR_8` and is the step size. The ends wrap: lowering from 0
							// gives 100 and raising from 100 gives 0. Other values clamp, so 3
							// lowered by 5 becomes 0 and wraps to 100 on the next frame.
							i = app.selOpt;
							app.genCnt++;
							if( app.genCnt >= KEY_DIR_8 ) {
								app.genCnt = KEY_DIR_8;
							}
							if( (app.joyCnt & 128L) != 0 ) {
								if( shared_data.sys_save[sys_sav_tbl[i]] == 0 ) {
									shared_data.sys_save[sys_sav_tbl[i]] = 100;
								}
								else {
									shared_data.sys_save[sys_sav_tbl[i]]-=(sbyte)app.genCnt;
									if( shared_data.sys_save[sys_sav_tbl[i]] < 0 ) {
										shared_data.sys_save[sys_sav_tbl[i]] = 0;
									}
								}
							}
							else {
								if( shared_data.sys_save[sys_sav_tbl[i]] == 100 ) {
									shared_data.sys_save[sys_sav_tbl[i]] = 0;
								}
								else {
									shared_data.sys_save[sys_sav_tbl[i]]+=(sbyte)app.genCnt;
									if( shared_data.sys_save[sys_sav_tbl[i]] > 100 ) {
										shared_data.sys_save[sys_sav_tbl[i]] = 100;
									}
								}
							}
							// The new volume is applied at once.
							snd_vol_chg_idx(i,shared_data.sys_save[sys_sav_tbl[i]]);
						}
						else if( ((shared_data.joyTrg & 128L) != 0 || f == 2)
						){
							// Page changes wrap between 0 and 6 and put the cursor on the first
							// item of the page.
							snd_req_sub(app,KEY_DIR_3,1);
							app.selOptSta-=6;
							if( app.selOptSta < 0 ) {
								app.selOptSta = 6;
							}
							app.selOpt = app.selOptSta;
							app.genCnt = 0;
						}
						else if( ((shared_data.joyTrg & 64L) != 0 || f == 3)
						){
							snd_req_sub(app,KEY_DIR_3,1);
							app.selOptSta+=6;
							if( app.selOptSta >= 11 ) {
								app.selOptSta = 0;
							}
							app.selOpt = app.selOptSta;
							app.genCnt = 0;
						}
						else {
							// Releasing the slider keys resets the speed-up.
							if( app.selOpt < 3 && (shared_data.joy & 192L) == 0 )
							{
								app.genCnt = 0;
							}
							// Only the first held bar is handled each frame (`flag_y`). The bar
							// position `j` is turned into 0 to 100 with truncation: `j`=250 gives
							// 32767*100/65535 = 49. Volume is set, and the bar's change flag
							// raised, only when the value differs.
							for( i = 0 ; i < 3 ; i++ ) {
								if( flag_y == 0 ) {
									if( (shared_data.joy & key_bit_analog[i]) != 0 ) {
										j = get_analog_item_bar_cur_pos(app,343,500,1,i+1);
										k = j*65535/500*100/65535;
										j = shared_data.sys_save[sys_sav_tbl[i]];
										shared_data.sys_save[sys_sav_tbl[i]] = (sbyte)k;
										if( j != shared_data.sys_save[sys_sav_tbl[i]] ) {
											snd_vol_chg_idx(i,k);
											app.opt_sound_chg_flg[i] = 1;
										}
										flag_y = 1;
									}
									else {
										// After a bar is released, a sample is played once at the
										// new level: a sound effect for bar 1, a voice for bar 2.
										if( app.opt_sound_chg_flg[i] != 0 ) {
											if( i == 1 ) {
												snd_req_sub(app,KEY_DIR_3,1);
											}
											else if( i == 2 ) {
												voice_req_trans("voi",1);
											}
											app.opt_sound_chg_flg[i] = 0;
										}
									}
								}
							}
							if( app.selOpt >= 3 ) {
								if( (shared_data.joyTrg & gameSystem._KEY_DIR_SELECT) != 0 || f != 0 )
								{
									// Item 10 does nothing, not even a sound, while `btl_jump` is
									// set.
									if( app.selOpt != 10 || app.btl_jump == 0 ) {
										snd_req_sub(app,KEY_DIR_4,1);
									}
									if( app.selOpt == 5 ) {
										menu_setting_init(app);
									}
									else if( app.selOpt == 3 || app.selOpt == 9 ) {
										app.selSubMnu = 1;
										app.selAsk = 0;
									}
									else if( app.selOpt != 10 || app.btl_jump == 0 ) {
										if( app.selOpt == 99 && shared_data.sys_save[KEY_DIR_8] != 0 ) {
											shared_data.sys_save[KEY_DIR_8] = 0;
											shared_data.sys_save[sys_sav_tbl[app.selOpt]] = 0;
											shared_data.sys_save[1] = 1;
											shared_data._soundFlg = 1;
										}
										// The value steps to the next index and wraps to 0 after
										// `opt_idx_cnt[selOpt]`-1. Item 8 stores the value early
										// and sets vibration time 3 on a step, 99 on the wrap.
										i = shared_data.sys_save[sys_sav_tbl[app.selOpt]];
										if( i < opt_idx_cnt[app.selOpt]-1 ) {
											i++;
											if( app.selOpt == 8 ) {
												shared_data.sys_save[sys_sav_tbl[app.selOpt]] = (sbyte)i;
												vib_time_set(app,3);
											}
										}
										else {
											i = 0;
											if( app.selOpt == 8 ) {
												shared_data.sys_save[sys_sav_tbl[app.selOpt]] = (sbyte)i;
												vib_time_set(app,99);
											}
										}
										// When item 4 becomes 2, the key display is moved so its
										// scaled image fits. With `j`=120 and `ofsX` over 336 it
										// exceeds 470, so x becomes 456-120 = 336 and the right
										// edge lands at 470.
										if( app.selOpt == 4 ) {
											ply_next_pos_init(app);
											if( i == 2 ) {
												j = (get_sys_image_size(2,0)*KEY_ALL_WORK_IDX)/100;
												k = (get_sys_image_size(2,1)*KEY_ALL_WORK_IDX)/100;
												if( (14+shared_data.key_disp_ofs[0].ofsX)+j > 470 ) {
													key_pos_chg(456-j,9999);
												}
												if( (370+shared_data.key_disp_ofs[0].ofsY)+k > 640 ) {
													key_pos_chg(9999,270-k);
												}
												key_pos_save(app,shared_data.key_disp_ofs[0].ofsX,shared_data.key_disp_ofs[0].ofsY);
											}
										}
										// Every change is written to `sys_save` and saved at once.
										shared_data.sys_save[sys_sav_tbl[app.selOpt]] = (sbyte)i;
										data_idx_save(app,shared_data.sys_save,0,0,gameSystem.SYS_KEY_BUTTON_ON);
									}
								}
							}
						}
					} else {
						// Confirming with `selAsk` 0 resets the three volumes and reapplies them.
						// For item 9 it also resets further settings, the 44 entries from 200 and
						// the key position, and then saves. `selAsk` 1 only closes the sub-menu.
						if( (shared_data.joyTrg & gameSystem._KEY_DIR_SELECT) != 0 || f != 0 )
						{
							snd_req_sub(app,KEY_DIR_4,1);
							app.selSubMnu = 0;
							if( app.selAsk == 0 ) {
								shared_data.sys_save[2] = gameSystem.KEY_DIR_ANA_ALL;
								shared_data.sys_save[KEY_DIR_14] = gameSystem.KEY_DIR_ANA_ALL;
								shared_data.sys_save[KEY_DIR_15] = 75;
								for( i = 0 ; i < 3 ; i++ ) {
									snd_vol_chg_idx(i,shared_data.sys_save[sys_sav_tbl[i]]);
								}
								if( app.selOpt == 9 ) {
									shared_data.sys_save[3] = 1;
									shared_data.sys_save[KEY_DIR_6] = 0;
									shared_data.sys_save[KEY_DIR_16] = 0x00;
									shared_data.sys_save[KEY_DIR_17] = 0x00;
									shared_data.sys_save[KEY_DIR_18] = 0x00;
									shared_data.sys_save[KEY_DIR_19] = 0x00;
									for( int loop = 200 ; loop < 200+44 ; loop++ ) {
										shared_data.sys_save[loop] = 0;
									}
									key_pos_chg(0,0);
								}
								data_idx_save(app,shared_data.sys_save,0,0,gameSystem.SYS_KEY_BUTTON_ON);
							}
						}
						else if( (app.joyCnt & 192L) != 0 ) {
							snd_req_sub(app,KEY_DIR_3,1);
							app.selAsk = (app.selAsk+1)&1;
						}
					}
				}
				else {
					app.sysTim--;
					app.curTim = app.sysTim % 3;
				}
			}
		}
		// Same two-step title close as the load screen, but the restore also resets vibration and
		// text speed, copies `sys_save[KEY_DIR_13]` to `scr_flg[140]` and saves the options. SOFT1
		// inside the sub-menu only closes the sub-menu.
		if( app.title_jump != 0 && app.menu_act_time == 0 ) {
			if( app.title_menu_end_flg != 0 ) {
				shared_data.gamPha = app.bk_gamPha;
				bgm_req(app,app.bk_bgm);
				app.sftKeyChg = 3;
				app.sftKeyChg2 = 0;
				if( app.title_jump != 0 ) {
					app.sftKeyChg2 = 0;
					app.sftKeyChg2 = 7;
				}
				sel_ctrl_sub_init(app,1,app.selSys,5,1,1);
				vib_time_set(app,99);
				txt_spd_chg(app);
				app.scr_flg[140] = shared_data.sys_save[KEY_DIR_13];
				app.title_jump = 0;
				data_idx_save(app,shared_data.sys_save,0,0,gameSystem.SYS_KEY_BUTTON_ON);
				app.title_menu_end_flg = 0;
			}
			else if( (app.selSubMnu == 0 && (shared_data.joyTrg & gameSystem._KEY_DIR_SOFT1) != 0) || (shared_data.sys_save[KEY_DIR_17] == 0 && flick_chk(KEY_DIR_ANA_ALL,-screen_ofx,0,screen_width,180,-screen_ofx,0,screen_width,100) == 3) )
			{
				snd_req_sub(app,KEY_DIR_3,1);
				app.menu_act_time = 5;
				app.title_menu_end_flg = 1;
				app.sftKeyChg = 0;
			}
			else if( app.selSubMnu != 0 && (shared_data.joyTrg & gameSystem._KEY_DIR_SOFT1) != 0 ) {
				snd_req_sub(app,KEY_DIR_3,1);
				app.selSubMnu = 0;
			}
		}
	}
}
