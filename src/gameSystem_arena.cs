/*
 * Drives and draws the arena selection screen and handles input for a second menu screen on the
 * partial gameSystem class. tougijyou_ctrl and tougijyou_draw share app.selGrp as the page: 0
 * picks a row with selEqu, 1 picks one of three difficulties with selMnu, 2 asks for confirmation
 * with selAsk, and 3 shows the not-enough-gold notice. The draw routine reads the same indices to
 * choose table rows. Entering a match stores selEqu and selMnu in scr_hensu, charges the fee
 * through hen_gold_add and raises shared_data.not_flip_cnt. kakin_chk_ctrl steps through selSys
 * and selGrp pages and snapshots kakin_hensu[0] and scr_flg before its item flow. On a later call
 * it uses item_reset_flg either to restore that snapshot or to wait on the save status.
 */
using UnityEngine;

//-----------------------------------------------------------------------------

public	partial	class	gameSystem
{
	//--------------------------------

	void	tougijyou_ctrl( GameLib	app )
	{
		app.cptDrw |= (1<<18);
		int emy_grp;

		// fl marks a direct pick: when the index under the pressed key equals the current
		// selection, or touch_mode is on, the frame is treated as a SELECT press further down.
		int fl = 0;
		if (app.selGrp == 0)
		{
			// A key in mask 0x1F000 jumps straight to the index get_sc_key_idx returns, but only
			// while no bit of app.joyCnt in mask 1225 is set.
			if((shared_data.joyTrg & 0x1F000L)!=0 && (app.joyCnt & 1225L)==0)
			{
				emy_grp = get_sc_key_idx(shared_data.joyTrg & 0x1F000L) ;
				if( app.selEqu != emy_grp )
				{
					app.selEqu = (sbyte)emy_grp;
					// sel_ctrl_init is run again so that later sel_ctrl calls continue from the
					// new index with selMax entries.
					sel_ctrl_init( app, 1, app.selEqu, app.selMax );

					if(touch_mode == 0)
						snd_req_sub( app, KEY_DIR_3, 1 );
					else
						fl = 1;
				}
				else
					fl = 1;
			}

			// SOFT1 writes 99 to scr_hensu[KEY_DIR_6], 1 and 0 to scr_hensu[276] and [277], and
			// raises not_flip_cnt; confirming the last entry writes the same values.
			if ((shared_data.joyTrg & _KEY_DIR_SOFT1)!=0)
			{
				snd_req_sub( app, KEY_DIR_3, 1 );
				app.scr_hensu[KEY_DIR_6]  = 99;
				app.scr_hensu[276] = 1;
				app.scr_hensu[277] = 0;
				shared_data.not_flip_cnt = 1;
			}
			else
			if ((shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0)
			{
				snd_req_sub( app, KEY_DIR_4, 1 );
				// The last entry, index selMax-1, takes the SOFT1 path instead of opening the
				// difficulty page.
				if( app.selEqu==app.selMax-1 )
				{
					app.scr_hensu[KEY_DIR_6]  = 99;
					app.scr_hensu[276] = 1;
					app.scr_hensu[277] = 0;
					shared_data.not_flip_cnt = 1;
				}
				else
				{
					app.selGrp++;
					app.selMnu = 0;

					// Counts the open difficulties. i starts at 1, and each further level needs
					// scr_flg[KEY_ALL_WORK_IDX + selEqu*3 + i-1] to be nonzero. Example: with
					// selEqu 1, flag base+3 set and base+4 clear, the count is i = 2.
					int i = 1;
					for( ; i < 3; ++i )
					{
						if( app.scr_flg[KEY_ALL_WORK_IDX+app.selEqu*3+i-1] == 0 )
							break;
					}
					sel_ctrl_init( app, 1, app.selMnu, i );
				}
			}
			else
			{
				// Cursor moves go through sel_ctrl. If the cursor lands on a middle entry whose
				// flag is clear, it keeps stepping until it reaches an open entry or index 0 or
				// selMax-1.
				emy_grp = app.selEqu;
				app.selEqu = (sbyte)sel_ctrl( app );
				if( emy_grp != app.selEqu )
				{
					if( app.selEqu!=0 && app.selEqu!=app.selMax-1 )
					{
						int sa = 1;
						// sa is -1 when bit 128 of joyCnt is set and +1 otherwise. Entry k counts
						// as open when scr_flg[KEY_ALL_WORK_IDX + 2 + (k-1)*3] is nonzero, the
						// same test tougijyou_draw uses to grey entries.
						if((app.joyCnt & 128L)!=0) sa = -1;
						while( app.selEqu!=0 && app.selEqu!=app.selMax-1 && app.scr_flg[KEY_ALL_WORK_IDX+2+(app.selEqu-1)*3] == 0 )
							app.selEqu = (sbyte)(app.selEqu+sa);
						sel_ctrl_init( app, 1, app.selEqu, app.selMax );
					}
				}
			}
		}
		else
		if (app.selGrp == 1)
		{
			// Works like page 0's direct pick but uses mask 0x7000 and three entries; here the
			// move sound plays whatever touch_mode is.
			if((shared_data.joyTrg & 0x7000L)!=0 && (app.joyCnt & 1225L)==0)
			{
				emy_grp = get_sc_key_idx(shared_data.joyTrg & 0x7000L) ;
				if( app.selMnu != emy_grp )
				{
					app.selMnu = (sbyte)emy_grp;
					sel_ctrl_init( app, 1, app.selMnu, 3 );

					snd_req_sub( app, KEY_DIR_3, 1 );
				}
				else
					fl = 1;
			}

			// Going back restores page 0 with 5 entries, or 4 when scr_flg[KEY_ALL_WORK_IDX+8] is
			// clear, which matches the count tougijyou_draw shows.
			if ((shared_data.joyTrg & _KEY_DIR_SOFT1)!=0)
			{
				snd_req_sub( app, KEY_DIR_3, 1 );
				app.selGrp--;
				int max = 5;
				if( app.scr_flg[KEY_ALL_WORK_IDX+8]==0 ) {
					max = 4;
				}
				sel_ctrl_init( app, 1, app.selEqu, max );
			}
			else
			if ((shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0)
			{
				snd_req_sub( app, KEY_DIR_4, 1 );
				// Confirming a difficulty opens the confirmation page with selAsk reset to 0 and
				// two choices.
				app.selGrp++;
				app.selAsk = 0;
				sel_ctrl_init( app, 1, app.selAsk, 2 );
			}
			else
			{
				emy_grp = app.selMnu;
				app.selMnu = (sbyte)sel_ctrl( app );
				if( emy_grp != app.selMnu )
				{
					// Index 0 is always kept. Any other index whose flag at KEY_ALL_WORK_IDX +
					// selEqu*3 + selMnu-1 is clear is skipped in direction sa until an open index
					// or 0 is reached.
					if( app.selMnu!=0 )
					{
						int sa = 1;
						if((app.joyCnt & 128L)!=0) sa = -1;
						while( app.selMnu != 0 && app.scr_flg[KEY_ALL_WORK_IDX+app.selEqu*3+app.selMnu-1] == 0 )
							app.selMnu = (sbyte)(app.selMnu+sa);
						sel_ctrl_init( app, 1, app.selMnu, app.selMax );
					}
				}
			}
		}
		else
		if (app.selGrp == 3)
		{
			// Page 3 waits only for a key in mask 0x1400. It then returns to the difficulty page
			// with the open count recomputed as on page 0, and sets sftKeyChg to 3.
			if((shared_data.joyTrg & 0x1400L)!=0)
			{
				snd_req_sub( app, KEY_DIR_4, 1 );
				app.sftKeyChg = 3;
				app.selGrp = 1;
				int i = 1;
				for( ; i < 3; ++i )
				{
					if( app.scr_flg[KEY_ALL_WORK_IDX+app.selEqu*3+i-1] == 0 )
						break;
				}
				sel_ctrl_init( app, 1, app.selMnu, i );
			}
		}
		else
		{
			// The confirmation page uses mask 0x3000 with two choices; choice 0 is the one that
			// can enter the match.
			if((shared_data.joyTrg & 0x3000L)!=0 && (app.joyCnt & 1225L)==0)
			{
				emy_grp = get_sc_key_idx(shared_data.joyTrg & 0x3000L) ;
				if( app.selAsk != emy_grp )
				{
					app.selAsk = (sbyte)emy_grp;
					sel_ctrl_init( app, 1, app.selAsk, 2 );

					if(touch_mode == 0)
						snd_req_sub( app, KEY_DIR_3, 1 );
					else
						fl = 1;
				}
				else
					fl = 1;
			}

			if ((shared_data.joyTrg & _KEY_DIR_SOFT1)!=0 || (shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0)
			{
				if ((shared_data.joyTrg & _KEY_DIR_SOFT1)!=0)
					snd_req_sub( app, KEY_DIR_3, 1 );
				else
					snd_req_sub( app, KEY_DIR_4, 1 );
				// SOFT1, or choice 1, goes back to the difficulty page.
				if( (shared_data.joyTrg & _KEY_DIR_SOFT1)!=0 || app.selAsk!=0 )
				{
					app.selGrp--;

					int i = 1;
					for( ; i < 3; ++i )
					{
						if( app.scr_flg[KEY_ALL_WORK_IDX+app.selEqu*3+i-1] == 0 )
							break;
					}
					sel_ctrl_init( app, 1, app.selMnu, i );
				}
				else
				if( sint_get( app, app.scr_hensu, 308 )>=tougijyou_info_tbl[app.selEqu*3+app.selMnu,1] )
				{
					{
						// Reached only when the balance in scr_hensu 308 is at least column 1 of
						// tougijyou_info_tbl at row selEqu*3+selMnu, the value drawn as the fee.
						// Example: selEqu 2 and selMnu 1 read row 7; with a fee of 500, a balance
						// of 500 passes and 499 leads to page 3.
						app.scr_hensu[KEY_DIR_6]  = (short)app.selEqu;
						app.scr_hensu[KEY_DIR_7]  = (short)app.selMnu;
						app.scr_hensu[276] = 1;
						app.scr_hensu[277] = 0;
						app.scr_flg[137] = 1;
						app.scr_hensu[KEY_DIR_16]= 0;
						// The fee is charged by passing its negation to hen_gold_add, after the
						// chosen indices have been stored in scr_hensu[KEY_DIR_6] and [KEY_DIR_7].
						hen_gold_add( app, tougijyou_info_tbl[app.selEqu*3+app.selMnu,1]*-1);
					}
					shared_data.not_flip_cnt = 1;
				}
				else
				{
					// A short balance opens page 3; sftKeyChg is set to 0 here and to 3 when that
					// notice is closed.
					app.sftKeyChg = 0;
					app.selGrp = 3;
				}
			}
			else
			{
				app.selAsk = (sbyte)sel_ctrl( app );
			}
		}
	}

	/// <summary>
	/// Draws the pages tougijyou_ctrl switches between, using selGrp, selEqu, selMnu and selAsk as
	/// the control step left them. It changes no selection state, but it registers touch areas
	/// through sys_key_req.
	/// </summary>
	void	tougijyou_draw( GameLib	app )
	{
		int i;
		string str;

		// Both arrays hold four labels, one for each of the four rows drawn per difficulty below.
		string[] tround = new string[]{ "１回戦", "２回戦", "３回戦", "最終戦" };
		string[] t2round = new string[]{ "Round 1", "Round 2", "Round 3", "Final Round" };

		// Page 0 fills only height 458 with the gradient; the other pages fill the full
		// screen_height.
		if (app.selGrp == 0)
		{
			fillRectGradationRGB( -screen_ofx, 0, screen_width, 458, 127,0,70,70,0 );
		}
		else
		{
			fillRectGradationRGB( -screen_ofx, 0, screen_width, screen_height, 127,0,70,70,0 );
		}
		draw_ptn( app, 290, 420+screen_ofx, 0 );
		if (app.selGrp == 0)
		{
			// Shows 5 entries, or 4 shifted 80 further along x when scr_flg[KEY_ALL_WORK_IDX+8] is
			// clear. i holds the x of the first button, and each later button sits 180 further on.
			int max = 5;
			if( app.scr_flg[KEY_ALL_WORK_IDX+8]==0 ) {
				max = 4;
				i = KEY_DIR_MENU+4*20;
			}
			else
				i = KEY_DIR_MENU;

			int j;
			for( int k = 0; k < max; ++k )
			{
				j = 100;
				// j goes to draw_menu_icon_button. For the selected entry it comes from
				// icade_col_par_get when sys_save[KEY_DIR_19] is nonzero; otherwise it is 100.
				if( k == app.selEqu && shared_data.sys_save[KEY_DIR_19] != 0 )
				{
					j = icade_col_par_get();
				}
				int flg = KEY_DIR_0 + k;
				// Middle entries whose flag is clear get KEY_DIR_ANA_ALL and flg 0. The last entry
				// always uses icon 74, while the others use 67+k.
				if( k < max-1 )
				{
					if( k!=0 && app.scr_flg[KEY_ALL_WORK_IDX+2+(k-1)*3] == 0 )
					{
						j = KEY_DIR_ANA_ALL;
						flg = 0;
					}
					draw_menu_icon_button( app, 67+k, i+k*180, 175, 100, flg, j, 0,0,0,0 );
				}
				else
					draw_menu_icon_button( app, 74, i+k*180, 175, 100, flg, j, 0,0,0,0 );
			}
		}
		else
		{
			window_draw3( app, 60,100, 841,270, 8 );

			setFont(0,KEY_DIR_24);
			__setColor( app, 0x00ffffff );
			setHutiColor(app, 0 );
			if( japan ) {
				drawString_sub( app, "コロシアム", 92,14, 4 );
				drawString_sub( app, tougijyou_cup_tbl[app.selEqu], 480,136, 5 );
			}
			else {
				drawString_sub( app, "Battle Arena", 92,14, 4 );
				drawString_sub( app, e_tougijyou_cup_tbl[app.selEqu], 480,136, 5 );
			}
			setFont(0,KEY_DIR_12);
			if( japan ) {
				drawStringCenter( "CLASS", 480, 106 );
			}
			else {
				drawStringCenter( "Class", 480, 106 );
			}

			// Each difficulty has four names in tougijyou_emy_grp_name at selEqu*12 + selMnu*4 +
			// i, so every selEqu owns 12 names. Example: selEqu 1, selMnu 2, i 3 reads 12+8+3 =
			// 23. Row 3 uses a different color.
			for (i=0;i<4;i++)
			{
				if (i == 3)
				{
					__setColor( app, 16595514 );
				}
				else
				{
					__setColor( app, 3865969 );
				}
				if( japan ) {
					_drawString( tround[i], 142, 177+i*30 );
				}
				else {
					_drawString( t2round[i], 142, 177+i*30 );
				}
				__setColor( app, 0x00ffffff );
				if( japan ) {
					_drawString( tougijyou_emy_grp_name[app.selEqu*4*3+app.selMnu*4+i], 287, 177+i*30 );
					_drawString( "チーム戦", 720, 177+i*30 );
				}
				else {
					_drawString( e_tougijyou_emy_grp_name[app.selEqu*4*3+app.selMnu*4+i], 287, 177+i*30 );
					_drawString( "Team Battle", 720, 177+i*30 );
				}
			}
			__setColor( app, 16639802 );
			if( japan ) {
				_drawString( "勝利報酬", 142, 307 );
				_drawString( tougijyou_syouhin_list[app.selEqu*3+app.selMnu], 287, 307 );
			}
			else {
				_drawString( "Prize:", 142, 307 );
				_drawString( e_tougijyou_syouhin_list[app.selEqu*3+app.selMnu], 287, 307 );
			}
			__setColor( app, 16777215 );
			if( japan ) {
				_drawString( "特殊ルール", 142, 337 );
				_drawString( tougijyou_jyouken_list[app.selEqu*3+app.selMnu], 287, 337 );
			}
			else {
				_drawString( "Rules:", 142, 337 );
				_drawString( e_tougijyou_jyouken_list[app.selEqu*3+app.selMnu], 287, 337 );
			}

			fillRectRGB(  60+0, 380, 841-0,40, -1308595457,0,1 );
			__setColor( app, 0x00ffffff );
			setHutiColor(app, 0 );
			if( japan ) {
				drawString_sub( app, "チャレンジする難易度", 480, 389-10+8, 5 );
			}
			else {
				drawString_sub( app, "Difficulty:", 480, 389-10+8, 5 );
			}
			
			// Draws three difficulty boxes 283 apart on x. A locked level (j>0 with its flag
			// clear) is greyed with flag 16388 and gets no touch area. Open levels register
			// KEY_DIR_0+j with sys_key_req, sized to pattern 233.
			for(int j=0;j<3;j++)
			{
				window_draw3( app, 60+j*283, 430, 275,170, 0+512 );
				int flg = 4;
				// Bit 13 on flg marks the box at selMnu, and only while page 1 is active.
				if( j== app.selMnu && app.selGrp == 1 )
					flg |= 1<<13;
				int col = 0x00ffffff;
				if( j > 0 && app.scr_flg[KEY_ALL_WORK_IDX+app.selEqu*3+j-1]==0 ) {
					flg = 16388;
					col = 0x00303030;
				}
				else
					sys_key_req( KEY_DIR_0+j,74+j*283,444, get_ptn_width(app,233),get_ptn_height(app,233), 1, 2 );
				window_draw3( app, 74+j*283,444, -1, -1, flg );

				setFont(0,KEY_DIR_24);
				__setColor( app, col );
				setHutiColor(app, 0 );
				if( japan ) {
					drawString_sub( app, tougijyou_level_tbl[j], 74+j*283+120, 444+20, 5 );
				}
				else {
					drawString_sub( app, e_tougijyou_level_tbl[j], 74+j*283+120, 444+20, 5 );
				}

				setFont(0,KEY_DIR_6);
				if( japan ) {
					// Column 0 of tougijyou_info_tbl is shown as the level and column 1 as the
					// fee, the same fee tougijyou_ctrl checks.
					str = string.Format("LV{0}～相当", tougijyou_info_tbl[app.selEqu*3+j,0] );
				}
				else {
					str = string.Format("Level {0}+", tougijyou_info_tbl[app.selEqu*3+j,0] );
				}
				drawStringCenter( str, 60+138+j*283, 523 );
				if( japan ) {
					str = string.Format( "参加費 {0,5} GOLD", tougijyou_info_tbl[app.selEqu*3+j,1] );
				}
				else {
					str = string.Format( "Fee: {0,5} gold", tougijyou_info_tbl[app.selEqu*3+j,1] );
				}
				drawStringCenter( str, 60+138+j*283, 550 );
			}
			setFont(0,KEY_DIR_12);

			// These overlays are drawn after the boxes, so they sit on top of them.
			if (app.selGrp == 2)
			{
				window_draw3( app, 80, 160,800, 240, 8 );
				__setColor( app, 16777215 );
				if( japan ) {
					str = string.Format( "{0}･{1}に挑戦しますか?", tougijyou_cup_tbl[app.selEqu], tougijyou_level_tbl[app.selMnu] );
				}
				else {
					str = string.Format( "Challenge {0}･{1}?", e_tougijyou_cup_tbl[app.selEqu], e_tougijyou_level_tbl[app.selMnu] );
				}
				drawStringCenter( str, 480, 160+28 );
				for(int j = 0; j < 2; ++j )
				{
					int col = 100;
					if( j == app.selAsk && shared_data.sys_save[KEY_DIR_19] != 0 )
					{
						col = icade_col_par_get();
					}
					draw_menu_icon_button( app, 198+j, 280+j*300,260,100, KEY_DIR_0+j, col, 0,0,0,0 );
				}
			}
			else if (app.selGrp == 3)
			{
				window_draw3(app,80,160,800,240,8);
				__setColor( app, 16777215 );
				if( japan ) {
					drawStringCenter( "GOLDが足りません！",480,268 );
				}
				else {
					drawStringCenter( "Not enough money!",480,268 );
				}
				// The pattern advances every 4 ticks and cycles through 5 values as 328 +
				// (sysTim/4)%5. Example: sysTim 12 gives 331 and sysTim 20 gives 328.
				draw_ptn( app, 196, 790, 328+app.sysTim/4%5 );
				// The full screen width with height 640 is registered under KEY_DIR_0.
				sys_key_req( KEY_DIR_0 , -screen_ofx,0,screen_width,640, 1, 2 );
			}
		}
		__setColor( app, 16777215 );
		if( japan ) {
			_drawString( "GOLD", 876+screen_ofx, 10 );
		}
		else {
			_drawString( "Gold", 876+screen_ofx, 10 );
		}
		// The balance shown is the same scr_hensu 308 value the fee check reads.
		draw_kazu_str( app, sint_get( app, app.scr_hensu, 308 ),1,842+screen_ofx,10 );
	}

	//--------------------------------

	void	kakin_chk_ctrl( GameLib	app )
	{
		// i is a short; it counts to 2000 in the copy loops, which stays within its range.
		short i;
		int fl = 0;

		app.cptDrw |= (1<<26);

		// An item_reset_flg set on an earlier call is handled first. Value 1 restores the snapshot
		// taken when the item flow began; value 2 waits on the save that kakin_menu_save_init(app,
		// 3) started.
		if( app.item_reset_flg != 0 )
		{
			if( app.item_reset_flg == 2 )
			{
				// While next_save_sync_flg is set or the save status is 0 or -2, item_reset_flg
				// stays 2 and the check repeats next call. The selItm 5 branch writes -2 just
				// before it starts the save.
				if( app.next_save_sync_flg != 0 || GSYS.last_save_status_get()==0 || GSYS.last_save_status_get()==-2 )
				{
				}
				else if( GSYS.last_save_status_get()!=1 )
				{
					// Any status other than 0, -2 and 1 shows the cloud-save dialog unless
					// GSYS.get_never_flg(1) is nonzero. The flag is cleared either way.
					if( GSYS.get_never_flg(1)==0 )
					{
						if( japan ) {
							GSYS.dialog_req("クラウドセーブが出来ませんでした。","このまま他の端末でクラウドセーブの同期を行うと、\nポイントのデータを損なう恐れがあります。\n通信環境の良い場所でセーブを実行し、必ず\nクラウドセーブを完了するようにしてください。","OK","","","",null);
						}
						else {
							GSYS.dialog_req("Unable to cloud save.","If synced with another device as is, point data will\nlikely be lost.\n \nPlease complete the cloud save in a location\nwith good reception.","OK","","","",null);
						}
					}
					app.item_reset_flg = 0;
				}
				else
				{
					app.item_reset_flg = 0;
				}

				// While the status is 0, all input state is zeroed on every call, so the pages
				// below see no key.
				if( GSYS.last_save_status_get()==0 )
				{
					shared_data.joy = shared_data.joyTrg = shared_data.joyOld = app.joyCnt = shared_data.joy_wait = app.joy_mem = 0;
				}
			}
			else
			{
				// Restore path: the kakin_hensu[0] value and the 2000 scr_flg entries saved at
				// selItm 1 are put back and have_item_list_reset runs. selItm becomes 6, whose
				// page waits for a 0x1400 key.
				app.item_reset_flg = 0;
				app.selItm = 6;
				sint_set( app, app.kakin_hensu, 0, app.keep_kakin_point );
				for( i = 0; i < 2000; ++i )
				{
					app.scr_flg[i] = app.mem_flg_btl[i];
				}
				have_item_list_reset( app );
				shared_data.joy = shared_data.joyTrg = shared_data.joyOld = app.joyCnt = shared_data.joy_wait = app.joy_mem = 0;
			}
		}

		// When kakin_shop_flg is 0 and shared_data.mnuFlg is set, menu_ctrl handles the frame and
		// no page below runs.
		if( app.kakin_shop_flg == 0 && shared_data.mnuFlg != 0 )
		{
			menu_ctrl( app );
		}
		else
		{
			// selSys 0 is a top list of 4 entries, or 3 when crack_flg is nonzero; selSys 1 runs
			// the page for the chosen selGrp.
			if( app.selSys == 0 )
			{
				if( (shared_data.joyTrg & 0xF000)!=0 && (app.joyCnt & 1225L)==0 )
				{
					int idx = get_sc_key_idx(shared_data.joyTrg&0xF000) ;
					if( app.selGrp != idx )
					{
						app.selGrp = (sbyte)idx;
						if( shared_data.crack_flg == 0 )
							sel_ctrl_init( app, 0, app.selGrp, 4 );
						else
							sel_ctrl_init( app, 0, app.selGrp, 3 );
						snd_req_sub( app, KEY_DIR_3, 1 );
					}
					else
						fl = 1;
				}
				// yx_return_key is dropped while selItm is 0, so it only acts as a back key when
				// selItm is some other value.
				if( app.selItm == 0 )
					yx_return_key = 0;
				// A back input is ignored while not_game_pad_time is nonzero. When accepted,
				// not_game_pad_time becomes 6 and joyTrg is cleared so the same press is not read
				// again this frame.
				if( not_game_pad_time==0 && ( (shared_data.joyTrg & _KEY_DIR_SOFT1)!=0 || (app.selItm != 0 && (yx_return_key & 5L) != 0) ) )
				{
					shared_data.joyTrg = 0;
					not_game_pad_time = 6;
					// With kakin_shop_flg 0 it writes scr_hensu[276] and [277] as 1 and 0;
					// otherwise kakin_shop_flg becomes 99.
					if( app.kakin_shop_flg == 0 )
					{
						app.scr_hensu[276] = 1;
						app.scr_hensu[277] = 0;
					}
					else
					{
						app.kakin_shop_flg = 99;
					}
					shared_data.not_flip_cnt = 1;
				}
				else
				if( (shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0 )
				{
					// Entry 1 opens only while kakin_hensu[0] is below 300+11100 = 11400; at 11400
					// or more the confirm does nothing.
					if( app.selGrp != 1 || sint_get( app, app.kakin_hensu, 0 )<300+11100 )
					{
						snd_req_sub( app, KEY_DIR_4, 1 );
						app.selSys = 1;
						app.selItm = 0;
						app.selAsk = 1;
						if( app.selGrp == 0 )
						{
							shop_menu_make( app, 9, 0 );
						}
					}
				}
				else
				{
					app.selGrp = (sbyte)sel_ctrl( app );
				}
			}
			else if( app.selSys == 1 )
			{
				if( app.selGrp == 0 )
				{
					if( app.selItm == 0 )
					{
						disable_key_flg = 1;
						// A 0x1400 key starts the flow. keep_kakin_point and mem_flg_btl take
						// copies of kakin_hensu[0] and scr_flg[0..1999], which item_reset_flg 1
						// later restores.
						if ((shared_data.joyTrg & 0x1400L)!=0)
						{
							snd_req_sub( app, KEY_DIR_4, 1 );
							app.selItm = 1;
							app.selAsk = 0;
							app.keep_kakin_point = sint_get( app, app.kakin_hensu, 0 );
							for( i = 0; i < 2000; ++i )
							{
								app.mem_flg_btl[i] = app.scr_flg[i];
							}
						}
						else
						if (trb_button_ret != 0 || (yx_return_key & 5L)!=0 )
						{
							// trb_button_ret, or yx_return_key in mask 5, returns to the top list.
							// Images KEY_DIR_22 and 8 are deleted when their slots are not -1.
							yx_return_key = 0;
							not_game_pad_time = 6;
							snd_req_sub( app, KEY_DIR_3, 1 );
							trb_button_ret = 0;
							app.sftKeyChg = 4;
							app.selSys = 0;
							if( shared_data.all_img[KEY_DIR_22] != -1 )
								image_delete( app, KEY_DIR_22 );
							if( shared_data.all_img[8] != -1 )
								image_delete( app, 8 );
							if( shared_data.crack_flg == 0 )
								sel_ctrl_init( app, 0, app.selGrp, 4 );
							else
								sel_ctrl_init( app, 0, app.selGrp, 3 );
						}
					}
					else
					if( app.selItm == 1 )
					{
						// fli is set by bit 4 of yx_return_key and makes the frame act as a
						// cancel; yx_return_key is cleared either way.
						int fli = 0;
						if ((yx_return_key & 4L)!=0)
						{
							fli = 1;
						}
						yx_return_key = 0;
						if( fli == 0 && (shared_data.joyTrg & 0x3000)!=0 && (app.joyCnt & 1225L)==0 )
						{
							int idx = get_sc_key_idx(shared_data.joyTrg&0x3000) ;
							if( app.selAsk != idx )
							{
								app.selAsk = (sbyte)idx;
								snd_req_sub( app, KEY_DIR_3, 1 );
							}
							else
								fl = 1;
						}
						if( fli!=0 || (shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0 )
						{
							// Order matters. Choice 0 without fli goes to selItm 2. Otherwise a
							// changed kakin_hensu[0] forces the selItm 5 question first; only an
							// unchanged value lets fli go back to selItm 0 or the other choice
							// close the page.
							if( fli == 0 && app.selAsk == 0 )
							{
								snd_req_sub( app, KEY_DIR_4, 1 );
								app.selItm = 2;
								app.sftKeyChg = 3;
							}
							else if( app.keep_kakin_point != sint_get( app, app.kakin_hensu, 0 ) )
							{
								snd_req_sub( app, KEY_DIR_4, 1 );
								app.selItm = 5;
								app.selAsk = 1;
							}
							else if( fli!=0 )
							{
								snd_req_sub( app, KEY_DIR_3, 1 );
								app.selSys = 1;
								app.selItm = 0;
								app.selAsk = 1;
								app.sftKeyChg = 0;
							}
							else
							{
								snd_req_sub( app, KEY_DIR_4, 1 );
								app.sftKeyChg = 4;
								app.selSys = 0;
								if( shared_data.all_img[KEY_DIR_22] != -1 )
									image_delete( app, KEY_DIR_22 );
								if( shared_data.all_img[8] != -1 )
									image_delete( app, 8 );
								if( shared_data.crack_flg == 0 )
									sel_ctrl_init( app, 0, app.selGrp, 4 );
								else
									sel_ctrl_init( app, 0, app.selGrp, 3 );
							}
						}
						else
						if( (shared_data.joyTrg & _KEY_DIR_SOFT1)!=0 )
						{
							// SOFT1 steps back to selItm 0 only when kakin_hensu[0] still equals
							// the kept value.
							if( app.keep_kakin_point == sint_get( app, app.kakin_hensu, 0 ) )
							{
								app.selItm = 0;
								app.selAsk = 0;
							}
						}
						else if( (shared_data.joyTrg & 9)!=0 )
						{
							snd_req_sub( app, KEY_DIR_3, 1 );
							// Keys in mask 9 toggle the choice, because (selAsk+1)&1 maps 0 to 1
							// and 1 to 0.
							app.selAsk = (sbyte)((app.selAsk+1)&1);
						}
					}
					else if( app.selItm >= 2 && app.selItm <= 4 )
					{
						// selItm 2 to 4 are handled by select_shop_item with 9, the same value
						// shop_menu_make received.
						select_shop_item( app, 9 );
					}
					else if( app.selItm == 5 )
					{
						if( (shared_data.joyTrg & 0x3000)!=0 && (app.joyCnt & 1225L)==0 )
						{
							int idx = get_sc_key_idx(shared_data.joyTrg&0x3000) ;
							if( app.selAsk != idx )
							{
								app.selAsk = (sbyte)idx;
								snd_req_sub( app, KEY_DIR_3, 1 );
							}
							else
								fl = 1;
						}
						if( (shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0 )
						{
							snd_req_sub( app, KEY_DIR_4, 1 );
							if( shared_data.all_img[KEY_DIR_22] != -1 )
								image_delete( app, KEY_DIR_22 );
							if( shared_data.all_img[8] != -1 )
								image_delete( app, 8 );
							// Choice 0 sets the save status to -2 before kakin_menu_save_init(app,
							// 3), so the item_reset_flg 2 check waits. Choice 1 sets
							// item_reset_flg 1, which restores the snapshot on the next call.
							if( app.selAsk == 0 )
							{
								GSYS.last_save_status_set( -2 );
								app.item_reset_flg = 2;
								kakin_menu_save_init( app, 3 );
							}
							else
								app.item_reset_flg = 1;
						}
						else if( (shared_data.joyTrg & 9)!=0 )
						{
							snd_req_sub( app, KEY_DIR_3, 1 );
							app.selAsk = (sbyte)((app.selAsk+1)&1);
						}
					}
					else
					if( app.selItm == 6 && (shared_data.joyTrg & 0x1400L)!=0 )
					{
						snd_req_sub( app, KEY_DIR_4, 1 );
						app.sftKeyChg = 4;
						app.selSys = 0;
						if( shared_data.crack_flg == 0 )
							sel_ctrl_init( app, 0, app.selGrp, 4 );
						else
							sel_ctrl_init( app, 0, app.selGrp, 3 );
					}
				}
				else
				if( app.selGrp == 1 )
				{
					// selGrp 1 to 3 are two-choice questions on mask 0x3000; choice 0 calls
					// kakin_menu_save_init with 1, 2 or 0 respectively.
					if( (shared_data.joyTrg & 0x3000)!=0 && (app.joyCnt & 1225L)==0 )
					{
						int idx = get_sc_key_idx(shared_data.joyTrg&0x3000) ;
						if( app.selAsk != idx )
						{
							app.selAsk = (sbyte)idx;
							snd_req_sub( app, KEY_DIR_3, 1 );
						}
						else
							fl = 1;
					}
					// Unlike selGrp 2 and 3, this page also treats yx_return_key in mask 5 as back
					// and sets not_game_pad_time.
					if( (shared_data.joyTrg & _KEY_DIR_SOFT1)!=0 || (yx_return_key & 5L)!=0 )
					{
						yx_return_key = 0;
						not_game_pad_time = 6;
						shared_data.joyTrg = 0;
						app.selSys = 0;
						app.sftKeyChg = 4;
					}
					else if( (shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0 )
					{
						snd_req_sub( app, KEY_DIR_4, 1 );
						if( app.selAsk == 0 )
							kakin_menu_save_init( app, 1 );
						else
						{
							app.selSys = 0;
							app.sftKeyChg = 4;
						}
					}
					else if( (shared_data.joyTrg & 9)!=0 )
					{
						snd_req_sub( app, KEY_DIR_3, 1 );
						app.selAsk = (sbyte)((app.selAsk+1)&1);
					}
				}
				else
				if( app.selGrp == 2 )
				{
					if( (shared_data.joyTrg & 0x3000)!=0 && (app.joyCnt & 1225L)==0 )
					{
						int idx = get_sc_key_idx(shared_data.joyTrg&0x3000) ;
						if( app.selAsk != idx )
						{
							app.selAsk = (sbyte)idx;
							snd_req_sub( app, KEY_DIR_3, 1 );
						}
						else
							fl = 1;
					}
					if( (shared_data.joyTrg & _KEY_DIR_SOFT1)!=0 )
					{
						app.selSys = 0;
						app.sftKeyChg = 4;
					}
					else if( (shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0 )
					{
						snd_req_sub( app, KEY_DIR_4, 1 );
						if( app.selAsk == 0 )
							kakin_menu_save_init( app, 2 );
						else
						{
							app.selSys = 0;
							app.sftKeyChg = 4;
						}
					}
					else if( (shared_data.joyTrg & 9)!=0 )
					{
						snd_req_sub( app, KEY_DIR_3, 1 );
						app.selAsk = (sbyte)((app.selAsk+1)&1);
					}
				}
				else
				if( app.selGrp == 3 )
				{
					if( (shared_data.joyTrg & 0x3000)!=0 && (app.joyCnt & 1225L)==0 )
					{
						int idx = get_sc_key_idx(shared_data.joyTrg&0x3000) ;
						if( app.selAsk != idx )
						{
							app.selAsk = (sbyte)idx;
							snd_req_sub( app, KEY_DIR_3, 1 );
						}
						else
							fl = 1;
					}
					if( (shared_data.joyTrg & _KEY_DIR_SOFT1)!=0 )
					{
						// When scr_hensu[277] is 9, backing out or choosing 1 writes 1 and 0 to
						// scr_hensu[276] and [277] instead of returning to the top list.
						if( app.scr_hensu[277] == 9 )
						{
							app.scr_hensu[276] = 1;
							app.scr_hensu[277] = 0;
						}
						else
						{
							app.selSys = 0;
							app.sftKeyChg = 4;
						}
					}
					else if( (shared_data.joyTrg & _KEY_DIR_SELECT)!=0 || fl!=0 )
					{
						snd_req_sub( app, KEY_DIR_4, 1 );
						if( app.selAsk == 0 )
							kakin_menu_save_init( app, 0 );
						else if( app.scr_hensu[277] == 9 )
						{
							app.scr_hensu[276] = 1;
							app.scr_hensu[277] = 0;
						}
						else
						{
							app.selSys = 0;
							app.sftKeyChg = 4;
						}
					}
					else if( (shared_data.joyTrg & 9)!=0 )
					{
						snd_req_sub( app, KEY_DIR_3, 1 );
						app.selAsk = (sbyte)((app.selAsk+1)&1);
					}
				}
			}
		}
	}
//===============================================
}
