/*
 * Draws on-screen control buttons, digit strings and an analog scroll bar, and registers a tap
 * area for most drawn control through sys_key_req so later input can be matched to it.
 * cock_waku_draw steps the shared fade value app.cock_draw_alpha once per call, and
 * menu_ckpt_item_draw reads that value afterwards, so the fade it shows depends on being called
 * from there or after it. Pattern sizes come from app.all_ptn through get_ptn_width and
 * get_ptn_height, which the hit areas scale by the same percentage as the drawing. The file also
 * loads and deletes party portrait images in matching pairs, maps key bitmasks to table indexes,
 * and turns a stored walk target into direction bits.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using System.Runtime.CompilerServices;

public partial class gameSystem
{
	private void cock_waku_draw(GameLib app,int mode)
	{
		int piX, piY, piW, piH, cnt, i, j, sioriIdx;
		int alpha = 100;
		int rgb_alpha = 0;
		piX = 0;
		piY = 0;
		// The whole control overlay is drawn only outside phase KEY_DIR_1, or inside it when the
		// script is unlocked with no message wait, or a listed script variable value or an effect
		// wait is active.
		if(		(	
			shared_data.gamPha != KEY_DIR_1 || 
			(
				Scr_lock_chk(app) == false && 
				app.scr_msg_wait == 0 || 
				app.scr_hensu[3] == 14 || 
				app.scr_hensu[3] == KEY_DIR_3 || 
				app.efe_wait_pha != 0
			)
		))
		{
			if( shared_data.key_spr_not_draw == 0 )
			{
				if(	
					shared_data.syswindow_key_on_wait > 0 || 
					(
						(shared_data.sys_window_flg & ( 256 + 1)) == 0 && 
						(
							( shared_data.sys_window_flg & KEY_DIR_20 ) == 0 && 
							(shared_data.sys_window_flg & KEY_DIR_4) != 0 || 
							(shared_data.sys_window_flg & KEY_DIR_ASTER) == 0
						)
					)
				)
				{
					// The fade moves 10 per call. While cock_half_wait is below KEY_DIR_28 it
					// drops toward KEY_DIR_28, and once at or below it is pinned there. Otherwise
					// it climbs back to 100. In every path alpha ends equal to the updated
					// cock_draw_alpha, since its default of 100 matches the case it is left
					// untouched.
					if( app.cock_half_wait < KEY_DIR_28 )
					{
						if( app.cock_draw_alpha > KEY_DIR_28 ){
							app.cock_draw_alpha -= 10;
						}
						else {
							app.cock_draw_alpha =  KEY_DIR_28;
						}
						alpha = app.cock_draw_alpha;
					}
					else 
					{
						if( app.cock_draw_alpha != 100 )
						{
							if( app.cock_draw_alpha < 100 ){
								app.cock_draw_alpha += 10;
							}
							else {
								app.cock_draw_alpha = 100;
							}
							alpha = app.cock_draw_alpha;
						}
					}
					int cur_acc = select_btn_typ_get( app );
					if( cur_acc != 0 )
					{
						piX = 776 + disp_size_ofs;
						piY = 468;
						select_btn_draw( app, cur_acc, piX, piY, alpha );
					}
					// The direction pad is shown only when sys_save[KEY_DIR_16] is set and
					// sys_save[KEY_DIR_19] is clear. A value of 2 switches the size passed to
					// SprReqSub from 100 to KEY_ALL_WORK_IDX.
					if( shared_data.sys_save[KEY_DIR_16] != 0 && shared_data.sys_save[KEY_DIR_19] == 0 )
					{
						piX = 14 + shared_data.key_disp_ofs[0].ofsX - disp_size_ofs;
						piY = 370 + shared_data.key_disp_ofs[0].ofsY;
						piW = 60;
						piH = 100;
						if( shared_data.sys_save[KEY_DIR_16] == 2 )
						{
							piH = KEY_ALL_WORK_IDX;
						}
						SprReqSub( shared_data.sys_tex_font[2], piX, piY, -1, -1, -1, -1, 0, 0, piH, piH, 0, -1, 0, alpha, 100 );

						if( shared_data.key_deg != -1 )
						{
							int dirIdx = KEY_DIR_28;
							// Each entry is one exact analog direction bitmask: the four single
							// bits 64, 1, 128 and 8, and their four pairings. The first exact
							// match picks the overlay texture.
							long[] chkPtn = new long[8]{ 64, 65,  1,129,128,136,  8, 72 };
							for( i=0; i<8; i++ )
							{
								if( shared_data.analog_key_dir_flg == chkPtn[i] )
								{
									// An overlay with bit 64 uses font 3, otherwise bit 1 uses 4,
									// otherwise bit 128 uses 5, and 8 alone keeps 6. For example,
									// 65 contains 64 and gets 3.
									dirIdx = 6;
									if( (chkPtn[i]&64)!=0 ) { dirIdx = 3; }
									else if( (chkPtn[i]& 1)!=0 ) { dirIdx = 4; }
									else if( (chkPtn[i]&128)!=0 ) { dirIdx = 5; }
									SprReqSub( shared_data.sys_tex_font[dirIdx], piX, piY, -1, -1, -1, -1, 0, 0, piH, piH, 0, -1, 0, alpha, 100 );
									break;
								}
							}
						}
					}
					if( shared_data.sys_save[KEY_DIR_18] != 0 ){
						draw_ptn_sub2( app, 118, piX = 890+disp_size_ofs, piY = 250, 80, 80, 0, alpha, 100, 0,0,0,0,0,0 );
						draw_ptn_sub2( app, 119, piX = 890+disp_size_ofs, piY = 350, 80, 80, 0, alpha, 100, 0,0,0,0,0,0 );
						// The highlight goes over the upper button when zoom is 2. Otherwise it
						// goes over the lower one when zoom equals the current minimum.
						if( this.layer_zoom[1] == 2f )
							draw_ptn_sub2( app, 66, piX = 893+disp_size_ofs, piY = 254, 60, 60, 0, alpha, 100, 0,0,0,0,0,0 );
						else
						{
							int plus_zoom_ok = map_zoom_limit_chk(app);
							float zoomVal;
							// The minimum zoom is 1 minus 0.05 per step from map_zoom_limit_chk,
							// or 0.5 when that returns 10. For example, 4 steps gives 0.8.
							if( plus_zoom_ok == 10 )
								zoomVal = 0.5f;
							else
								zoomVal = 1f - plus_zoom_ok * 0.05f;
							
							if( this.layer_zoom[1] == zoomVal )
								draw_ptn_sub2( app, 66, piX = 893+disp_size_ofs, piY = 354, 60, 60, 0, alpha, 100, 0,0,0,0,0,0 );
						}
						// The hit areas match the 80 percent draw scale of patterns 118 and 119.
						sys_key_req( KEY_DIR_0, 890+disp_size_ofs, 250, (get_ptn_width(app,118)*80/100),(get_ptn_height(app,118)*80/100), 1, 2 );
						sys_key_req( KEY_DIR_1, 890+disp_size_ofs, 350, (get_ptn_width(app,119)*80/100),(get_ptn_height(app,119)*80/100), 1, 2 );
						icase_joy_act_req(107,0);
						icase_joy_act_req(108,0);
						

					}
					if(		app.scr_flg[KEY_DIR_3]== 0 
						&& app.scr_hensu[261] == 0 
						&& app.btl_jump == 0 
						)
					{
						menu_ckpt_item_draw(app,2, 900, KEY_DIR_6, 3, 0, 14 );
						icase_joy_act_req(106,0);
					}
				}
			}
		}
		// Mode 1 uses a separate layout. There the right-hand return item is placed from
		// screen_ofx, and an extra xplay_btn_act_req is issued.
		if( mode != 1 ) 
		{
			if( app.c_menu_return[0] != 0 ) 
			{
				// Outside phase KEY_DIR_22, or with a menu open, some return values draw with item
				// type 2. Otherwise type 0 is used throughout, and value 9 draws nothing.
				if(		shared_data.gamPha != KEY_DIR_22 
					|| shared_data.mnuFlg != 0 
					) 
				{
					if( app.c_menu_return[0] == 3 ) 
					{
						menu_ckpt_item_draw(app,0, 14-disp_size_ofs, 6, 2, 0, 8 );
					}
					else if( app.c_menu_return[0] == 2 )
					{
						menu_ckpt_item_draw(app,1, 382, 612, 2, 0, 8);
					}
					else if( app.c_menu_return[0] == 4 ) 
					{	
						menu_ckpt_item_draw(app,0, 14-disp_size_ofs, 6, 0, 0, 8 );
					}
					else  if( app.c_menu_return[0] == 9 ) 
					{
						menu_ckpt_item_draw(app,0, 14-disp_size_ofs, 6, 2, 0, 8 );
					}
				}
				else 
				{
					if( app.c_menu_return[0] == 3 ) 
					{
						menu_ckpt_item_draw(app,0, 14-disp_size_ofs, 6, 0, 0, 8 );
					}
					else if( app.c_menu_return[0] == 2 ) 
					{
						menu_ckpt_item_draw(app,1, 382, 612, 0, 0, 8 );
					}
					else if( app.c_menu_return[0] == 4 ) 
					{
						menu_ckpt_item_draw(app,0, 14-disp_size_ofs, 6, 0, 0 , 8 );
					}
				}
			}
			if( app.c_menu_return[1] != 0 ) 
			{
				if( app.c_menu_return[1] == 5 ) 
				{
					menu_ckpt_item_draw(app,KEY_DIR_23, 900, 118, 3, 0, 9 );
					icase_joy_act_req(105,0);
				}
				else if( app.c_menu_return[1] == 6 ) 
				{
					menu_ckpt_item_draw(app,7, 685, KEY_DIR_6, 3, 0, 9 );
				}
				else if( app.c_menu_return[1] == KEY_DIR_4 ) 
				{
					menu_ckpt_item_draw(app,0, 685, KEY_DIR_6, 3, 0, 9 );
				}
			}
		}
		else 
		{
			if( app.c_menu_return[0] != 0 ) 
			{
				if( app.c_menu_return[0] == 3 ) 
				{
					menu_ckpt_item_draw(app,0, -disp_size_ofs, KEY_DIR_ANA_ALL, 2, 0, 8 );
				}
			}
			if( app.c_menu_return[1] != 0 ) 
			{
				if( app.c_menu_return[1] == 6 ) 
				{
					menu_ckpt_item_draw(app,7, -screen_ofx+9, 349, 4, 0, 9 );
				}
				else if( app.c_menu_return[1] == KEY_DIR_4 )
				{
					menu_ckpt_item_draw(app,0, -screen_ofx+9, 349, 5, 0, 9 );
				}
				xplay_btn_act_req(KEY_DIR_18 ,1 );
			}
		}
	}

	/// <summary>
	/// Digits are drawn right to left from psX, moving 14 pixels left each time and using patterns
	/// 0 to 9. zketa is a minimum digit count padded with zeros. For example, data 7 with zketa 3
	/// draws 7, 0, 0 at psX, psX-14 and psX-28. Data 0 with zketa 0 still draws a single 0.
	/// </summary>
	private void draw_kazu_big(GameLib app,int data,int zketa,int psX,int psY)
	{
		int a,i;
		do
		{
			a = data % 10;
			data /= 10;
			draw_ptn( app, 0 + a , psX, psY );
			psX -= 14;	
			if( zketa!=0 ) zketa--;
		}while (data!=0|| zketa!=0);
	}

	private void menu_ckpt_item_draw(GameLib app,int menu_item,int x,int y,int menu_item_type,int menu_item_sel,int key_req)
	{
		// Rows are indexed by menu_item_type. Types 0 to 3 have no pattern, so the general branch
		// registers a zero-sized area for them.
		int[,] menu_itp=new int[6,2]{ {-1,-1 },{ -1,-1 }, {-1,-1},{-1,-1}, {257,257}, { 258,258 }};
		int[,] menu_ims=new int[34,2]{
			/* 0 */{ 199,199},{ 146,146},{ 277,277},{ -1, -1},{ -1, -1},{ -1, -1}, 
			{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1}, 
			{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},
			{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},
			{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},{ -1, -1},
			{ -1,-1},{ -1,-1},{ -1,-1},{ -1,-1}
		};
		
		int f, g;
		int alp = 100;
		// In both branches alp ends equal to app.cock_draw_alpha, because the untouched default of
		// 100 is the only value it could skip.
		if ( app.cock_half_wait < KEY_DIR_28 )
		{
			alp = app.cock_draw_alpha;
		}
		else {
			if( app.cock_draw_alpha != 100 )
			{	
				alp = app.cock_draw_alpha;
			}
		}
		// Item 0 always draws at full alpha with a text label that depends on the japan flag. Its
		// tap area is 80 percent of pattern 199.
		if ( menu_item == 0 ) 
		{
			draw_ptn_sub2( app,menu_ims[menu_item,0], x, y, 80, 80, 0, 100, 100, 0,0,0,0,0,0 );
			__setColor( app,0xffffff);
			setHutiColor(app,0);
			if( japan )
				drawString_sub( app,"戻る", x+KEY_DIR_28, y+KEY_SENSOR_INIT, 5 );
			else
				drawString_sub( app,"Return", x+KEY_DIR_28, y+KEY_SENSOR_INIT, 5 );
			f = get_ptn_width(app,menu_ims[menu_item,0])*80/100; g = get_ptn_height(app,menu_ims[menu_item,0])*80/100;
			if( key_req != 0 )
				sys_key_req( key_req, x, y, f, g, 1,2 );
		}
		else if ( menu_item == KEY_DIR_23 ) 
		{
			draw_ptn_sub2( app,125, x-KEY_DIR_8+disp_size_ofs, y, 70, 70, 0, alp, 100, 0,0,0,0,0,0);
			if( key_req!= 0 )
				sys_key_req( key_req, x-KEY_DIR_8+disp_size_ofs, y, (get_ptn_width(app,125)*70/100), (get_ptn_height(app,125)*70/100) , 1,2 );
		}
		else if ( menu_item == 2 ) 
		{
			draw_ptn_sub2( app,menu_ims[menu_item,0], x-KEY_DIR_8+disp_size_ofs, y-KEY_DIR_8, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL, 0, alp, 100, 0,0,0,0,0,0 );
			if( key_req != 0 )
				sys_key_req( key_req, x-KEY_DIR_8+disp_size_ofs, y-KEY_DIR_8, (get_ptn_width(app,menu_ims[menu_item,0])*KEY_DIR_ANA_ALL/100), (get_ptn_height(app,menu_ims[menu_item,0])*KEY_DIR_ANA_ALL/100) , 1,2 );
		}
		else if ( menu_item != 1 ) 
		{
			f = g = 0;
			if( menu_itp[menu_item_type,0] >= 0 )
			{
				draw_ptn( app, menu_itp[menu_item_type,0], x, y );
				f = get_ptn_width(app,menu_itp[menu_item_type,0]); 
				g = get_ptn_height(app,menu_itp[menu_item_type,0]);
			}
			if( key_req != 0 )
				sys_key_req( key_req, x, y, f, g, 1,2 );
		}
		else 
		{
			// Item 1 ignores x, y and key_req when sys_save[KEY_DIR_17] is set, and uses a fixed
			// spot with key 8. Otherwise it draws pattern 146 with no tap area.
			if( shared_data.sys_save[KEY_DIR_17] != 0 )
			{
				draw_ptn_sub2( app,124, 14-disp_size_ofs, 4, 70, 70, 0, alp, 100, 0,0,0,0,0,0 );
				sys_key_req( 8, 14-disp_size_ofs, 4, (get_ptn_width(app,124)*70/100), (get_ptn_height(app,124)*70/100), 1,2 );
			}
			else
				draw_ptn( app,menu_ims[menu_item,0],x,y);
				
		}
	}

	/// <summary>
	/// app.all_ptn holds four values per pattern, with width at offset 2 and height at offset 3.
	/// The result is 0 when the image slot that all_idx maps the pattern to holds -1.
	/// </summary>
	private int get_ptn_width(GameLib app,int ptn)
	{
		int a;
		
		a = ptn*4;
		int b = app.all_idx[ptn];
		if( shared_data.all_img[b] == -1 )
			return(0);
		return(app.all_ptn[a+2]*1);
	}

	private int get_ptn_height(GameLib app,int ptn)
	{
		int a;
		
		a = ptn*4;
		int b = app.all_idx[ptn];
		if( shared_data.all_img[b] == -1 )
			return(0);
		return(app.all_ptn[a+3]*1);
	}

	/// <summary>
	/// The hit area is registered with sys_key_req_hosei_flg cleared and is left set to 1
	/// afterwards, whatever it was before.
	/// </summary>
	private void draw_win_cur_area(GameLib app,int x,int y,int wh,int ht,int mode,long key_req)
	{
		window_draw3(app,x,y,wh,ht,mode);
		if( key_req != 0 )
		{
			shared_data.sys_key_req_hosei_flg = 0;
			sys_key_req(((int)key_req),x,y,wh,ht,1,2);
			shared_data.sys_key_req_hosei_flg = 1;
		}
	}

	/// <summary>
	/// Only bit 512 of stat is checked. The return value is the number of icons drawn, 0 or 1. mode
	/// 0 steps the next position across, and any other mode steps it down.
	/// </summary>
	private int sys_stat_ico_draw_sub(GameLib app,int x,int y,int stat,int mode,int scale)
	{
		int disp_num = 0;
		
		if( (stat&512) != 0 )	disp_num++;
		
		int psX = x;
		int psY = y;
		if( (stat&512) != 0 )
		{	
			draw_ptn_sub( app, 158, psX, psY, scale,scale,0);
			if( mode == 0 )
				psX+=KEY_DIR_22;
			else
				psY+=KEY_DIR_10;
		}
		return(disp_num);
	}

	/// <summary>
	/// Returns the first table index whose mask shares any bit with key, or -1 when none does.
	/// </summary>
	private int get_sc_key_idx(long key)
	{
		int i;
		int ans = -1;
		
		for( i=0; i<sc_key_tbl.Length; i++ )
		{
			if( ( key & sc_key_tbl[i] ) != 0 )
			{
				ans = i;
				break;
			}
		}
		return(ans);
	}

	/// <summary>
	/// keySta is offset by 12, so for example keySta 14 with keyCnt 3 ORs table entries 2, 3 and 4
	/// into one mask.
	/// </summary>
	private long tap_key_get(int keySta,int keyCnt )
	{
		keySta-=12;
		long key =0;
		for( int i=keySta; i<(keySta+keyCnt); i++ )
		{
			key|=sc_key_tbl[i];
		}
		return(key);
	}

	private int get_tap_key_idx(long trg,int keySta,int keyCnt)
	{
		// The result is relative to the first key in the range. With keySta 14, a hit on entry 3
		// gives 1. No hit gives -1 minus 2, which is -3, not -1.
		int ans = get_sc_key_idx( (trg&(tap_key_get( keySta, keyCnt )))	)-(keySta-12);
		return(ans);
	}

	/// <summary>
	/// The table holds two values per index. size_flg 1 selects the second, and any other value
	/// selects the first.
	/// </summary>
	private int get_mon_image_size(int idx,int size_flg)
	{
		int mode =0;
		if( size_flg == 1 )
			mode =1;
		return(monster_image_size[idx*2+mode]);
	}

	private int get_sys_image_size(int idx,int size_flg)
	{
		int mode =0;
		if( size_flg == 1 )
			mode =1;
		return(image_file_size[idx*2+mode]);
	}

	private void menu_bup_img_set(GameLib app)
	{
		image_ptn_set_name_png( app, "set1", KEY_DIR_23, st_bup00_ptn, 301, KEY_DIR_0, KEY_ALL_WORK_IDX );
		image_ptn_set_name_png( app, "set1", KEY_DIR_24, st_bup01_ptn, 304, KEY_DIR_1, KEY_ALL_WORK_IDX );
		image_ptn_set_name_png( app, "set1", KEY_DIR_MENU, st_bup02_ptn, 307, 14, KEY_ALL_WORK_IDX );
		image_ptn_set_name_png( app, "set1", KEY_DIR_ASTER, st_bup03_ptn, 310, KEY_DIR_3, KEY_ALL_WORK_IDX );
		image_ptn_set_name_png( app, "set1", KEY_DIR_MAX, st_bup04_ptn, 313, KEY_DIR_4, KEY_ALL_WORK_IDX );
		image_ptn_set_name_png( app, "set1", 57, st_bup05_ptn, 316, KEY_DIR_5, KEY_ALL_WORK_IDX );
		image_ptn_set_name_png( app, "set1", 58, st_bup06_ptn, 319, KEY_DIR_6, KEY_ALL_WORK_IDX );
	}

	/// <summary>
	/// Party slots 4 and 5 are read from scr_hensu 273 and 274. Member id 3 uses the id 6 image
	/// when party_col_chg_chk is true.
	/// </summary>
	private void menu_bup_sub_img_del(GameLib app)
	{
		
		int i,j;
		int[] sbn_rp=new int[7]{KEY_DIR_23,KEY_DIR_24,KEY_DIR_MENU,KEY_DIR_ASTER,KEY_DIR_MAX,57,58};
		for( i=4; i<6; i++ )
		{
			j = app.scr_hensu[269+i];
			if( j >= 0 ){
				if( j == 3 && party_col_chg_chk(app,0) != false )
				{
					j = 6;
				}
				image_delete( app, sbn_rp[j] );
			}
		}
		// After the slots are handled, whichever id 3 variant the color check did not pick is
		// deleted. menu_bup_img_reset reloads that same variant, so the two stay symmetric.
		if( party_col_chg_chk(app,0) != false )
			image_delete(app,KEY_DIR_ASTER);
		else
			image_delete(app,58);
	}

	private void menu_bup_img_reset(GameLib app)
	{
		int i,j;
		for( i=4; i<6; i++ )
		{
			j = app.scr_hensu[269+i];
			if( j == 3 && party_col_chg_chk(app,0) != false )
			{
				j = 6;
			}
			// Ids outside 0 to 6 load nothing.
			switch( j )
			{
			case 0:
				image_ptn_set_name_png( app, "set1", KEY_DIR_23, st_bup00_ptn, 301, KEY_DIR_0, KEY_ALL_WORK_IDX );				
				break;
			case 1:
				image_ptn_set_name_png( app, "set1", KEY_DIR_24, st_bup01_ptn, 304, KEY_DIR_1, KEY_ALL_WORK_IDX );
				break;
			case 2:
				image_ptn_set_name_png( app, "set1", KEY_DIR_MENU, st_bup02_ptn, 307, 14, KEY_ALL_WORK_IDX );
				break;
			case 3:
				image_ptn_set_name_png( app, "set1", KEY_DIR_ASTER, st_bup03_ptn, 310, KEY_DIR_3, KEY_ALL_WORK_IDX );
				break;
			case 4:
				image_ptn_set_name_png( app, "set1", KEY_DIR_MAX, st_bup04_ptn, 313, KEY_DIR_4, KEY_ALL_WORK_IDX );
				break;
			case 5:
				image_ptn_set_name_png( app, "set1", 57, st_bup05_ptn, 316, KEY_DIR_5, KEY_ALL_WORK_IDX );
				break;
			case 6:
				image_ptn_set_name_png( app, "set1", 58, st_bup06_ptn, 319, KEY_DIR_6, KEY_ALL_WORK_IDX );
				break;
			}
		}
		if( party_col_chg_chk(app,0) != false )
			image_ptn_set_name_png( app, "set1", KEY_DIR_ASTER, st_bup03_ptn, 310, KEY_DIR_3, KEY_ALL_WORK_IDX );
		else
			image_ptn_set_name_png( app, "set1", 58, st_bup06_ptn, 319, KEY_DIR_6, KEY_ALL_WORK_IDX );
	}
	
	private void menu_bup_img_delete(GameLib app)
	{
	}

	/// <summary>
	/// Drawing alpha is fixed at 100, and rgb_alpha goes in the following argument. The tap area is
	/// the scaled pattern size grown by the ofx, ofy, ofw and ofh offsets.
	/// </summary>
	private void draw_menu_icon_button(GameLib app,int ptn,int x,int y,int scale,int key_req, int rgb_alpha, int ofx, int ofy, int ofw, int ofh)
	{
		draw_ptn_sub2( app, ptn, x,y,scale,scale, 0, 100, rgb_alpha, 0,0,0,0,0,0 );
		if( key_req != 0 )
		{
			int w = get_ptn_width(app,ptn)*scale/100;
			int h = get_ptn_height(app,ptn)*scale/100;
			sys_key_req( key_req, x+ofx,y+ofy, w+ofw, h+ofh, 1,2 );
		}
	}

	private int get_analog_item_bar_cur_pos(GameLib app,int start,int dist,int mode,int ana_key_idx)
	{
		int cur_pos;
		// Mode 0 reads the vertical gauge position. Any other mode reads the horizontal one,
		// shifted by screen_ofx. Either way the result is clamped to the range 0 to dist.
		if( mode == 0 )
			cur_pos = shared_data.analog_gage_y_w[ana_key_idx]-start;
		else
			cur_pos = shared_data.analog_gage_x_w[ana_key_idx]-start-screen_ofx;
		if( cur_pos < 0 ) cur_pos = 0;
		else if( cur_pos > dist )	cur_pos = dist;
		return(cur_pos);
	}
	

	private void draw_item_bar_analog(GameLib app,int x,int y,int all_ht, int base_ht,int disp_ht, int now_pos)
	{
		// The knob travels all_ht minus 65 pixels. That 65 is also the width of the tap area
		// registered below.
		int bar_hans = all_ht-65;
		__setColor(app,0xffD200);
		_fillRect(x,y, 8+2,all_ht );
		__setColor(app,0x000000);
		_fillRect(x+2,y+2, 8-2,all_ht-4 );
		// The knob, arrows and tap area appear only when the content (base_ht) is taller than the
		// view (disp_ht), which also keeps the divisor above zero.
		if( base_ht > disp_ht )
		{
			int bar_pls;
			// The position uses a 65535 fixed-point scale. For example, now_pos 100, base 400,
			// disp 200 and all_ht 265 give 32767, times 200 is 6553400, and divided by 65535 that
			// places the knob 99 pixels down.
			bar_pls = (now_pos  *65535)/(base_ht-disp_ht);
			bar_pls*=bar_hans;
			draw_ptn( app,191,x-KEY_DIR_16, y+(bar_pls/65535) );
			// The two arrows move apart as app.curTim grows, one above the bar and one below it.
			draw_ptn( app,192, x-11, y-KEY_DIR_30-app.curTim);
			draw_ptn( app,193, x-11, y+all_ht+10+app.curTim);
			
			sys_key_req( KEY_DIR_ANA_ALL3, x-KEY_DIR_10,y-KEY_DIR_ANA_ALL,65,all_ht+100, 1,2 );
		}
	}

	private int skill_zoku_get( int skill_no )
	{
		int i;
		int ans = 3;
		// Only the first three ranges are tested, each as a start plus a length. The answer is the
		// last range containing skill_no, and 3 when none does.
		int[] zokSta = new int[4]{0,KEY_DIR_10,KEY_DIR_SC_UP,66 };
		int[] zokEnd = new int[4]{  KEY_DIR_10,KEY_DIR_10,KEY_DIR_10,KEY_DIR_16 };
		for( i=0; i<3; i++ ) {
			if( zokSta[i] <= skill_no && ( zokSta[i]+zokEnd[i] ) > skill_no )
			{
				ans = i;
			}
		}
		return(ans);
	}

	private void key_pos_chg(int ofx,int ofy)
	{
		// 9999 means keep the current offset. Other values are truncated to short.
		if( ofx != 9999 )
			shared_data.key_disp_ofs[0].ofsX = ((short)ofx);
		if( ofy != 9999 )
			shared_data.key_disp_ofs[0].ofsY = ((short)ofy);
	}

	private void key_pos_save(GameLib app,int x,int y)
	{
		// Each coordinate is stored as a low byte and then a high byte. For example, x 300 becomes
		// 44 and 1. Bytes above 127 wrap negative in the sbyte slots, so readers must mask with
		// 255. The whole 256-entry block is then saved.
		shared_data.sys_save[200] = (sbyte)(x&255); shared_data.sys_save[201] = (sbyte)((x>>8)&255);
		shared_data.sys_save[202] = (sbyte)(y&255); shared_data.sys_save[203] = (sbyte)((y>>8)&255);
		data_idx_save(app,shared_data.sys_save,0,0,256);
	}

	private short view_in_hosei_get(GameLib app,short pos,sbyte muki)
	{
		short ans =0;
		// Directions 0 and 3 test whether pos is at or before the view edge minus 60. Directions 2
		// and 1 test whether it is at or past the far edge. On a hit the result is half of the
		// view size minus 240, so 480 gives 120. Any other case gives 0.
		switch( muki )
		{
		case 0:
			{short size;
				size = ((short)(app.scr_x-60));if(pos<=size)	ans =((short)((app.scr_put_dot_size_x-240)/2));break;}
		case 2:
			{short size;
				size = ((short)(app.scr_x+app.scr_put_dot_size_x));if(pos>=size)	ans =((short)((app.scr_put_dot_size_x-240)/2));break;}
		case 3:
			{short size;
				size = ((short)(app.scr_y-60));if(pos<=size)ans =((short)((app.scr_put_dot_size_y-240)/2));break;}
		case 1:
			{short size;
				size = ((short)(app.scr_y+app.scr_put_dot_size_y));if(pos >= size)ans =((short)((app.scr_put_dot_size_y-240)/2));break;}
		}
		return(ans);
	}

	private void menu_stat_img_set(GameLib app,int chr)
	{
		image_delete( app, 4 );
		// The value is stored as chr plus 1, so 0 stays distinct from character 0.
		menu_stat_img_set_flg = ((sbyte)(chr+1));
	}

	private int get_now_yell(GameLib app)
	{
		int ans = 0,plyCnt= 0,i;
		int[,] idxTbl = new int[6,6]{
			{ -1,  2,  3,  4,  5,  6},
			{  2, -1,  7,  8,  9, 10},
			{  3,  7, -1, 11, 12, 13},
			{  4,  8, 11, -1, 14, 15},
			{  5,  9, 12, 14, -1, 16},
			{  6, 10, 13, 15, 16, -1}
		};
		// With 5 players, the slot 4 member alone decides the result, which is 0 for ids 0, 4 and
		// 5 and 1 otherwise. With 6 players, the slot 4 and slot 5 pair is looked up in a
		// symmetric table, so order does not matter. For example, ids 1 and 3 give 8, and a pair
		// of equal ids gives -1. Any other player count gives 0.
		if( app.player_max == 5 )
		{
			if(  app.scr_hensu[273]==0 || app.scr_hensu[273] == 4 || app.scr_hensu[273] == 5 )
				ans = 0;
			else
				ans = 1;
		}
		else if( app.player_max == 6 )
		{
			ans = idxTbl[app.scr_hensu[273],app.scr_hensu[274]];
		}
		return(ans);
	}

	private void get_skill_per_up(GameLib app,int chr, int[] per)
	{
		int i, j, k, ans, cnt,max;
		int[] zokSta = new int[4]{0,KEY_DIR_10,KEY_DIR_SC_UP, 66 };
		int[] kntTbl = new int[6]{KEY_DIR_0,KEY_DIR_1,14,KEY_DIR_3,KEY_DIR_4,KEY_DIR_5};
		int[] altIdx = new int[3]{896, 904, 912 };

		int[] altTbl = new int[3];
		int[] bnusTbl = new int[8];
		
		int bkIdx = 0;

		for( i=0; i<8; i++ )
		{
			bnusTbl[i] = 0;
		}
		// Up to three attribute slots are read from scr_hensu 872 to 874 for the character. Slots
		// 873 and 874 are optional when -1, and their levels are capped by scr_hensu 450 plus chr.
		// Slot 872 is always used, without that cap.
		if( app.scr_hensu[873 + chr * 3] != -1 )
		{
			altTbl[(int)(app.scr_hensu[873 + chr * 3])] = app.scr_hensu[altIdx[(int)(app.scr_hensu[873 + chr * 3])] + chr];
			if( altTbl[(int)(app.scr_hensu[873 + chr * 3])] > app.scr_hensu[450 + chr] ) 
				altTbl[(int)(app.scr_hensu[873 + chr * 3])] = app.scr_hensu[450 + chr];
			bkIdx |= 1 << (app.scr_hensu[873 + chr * 3]&0x1f );

		}
		if( app.scr_hensu[874 + chr * 3] != -1 )
		{
			altTbl[(int)(app.scr_hensu[874 + chr * 3])] = app.scr_hensu[altIdx[(int)(app.scr_hensu[874 + chr * 3])] + chr];
			
			if( altTbl[(int)(app.scr_hensu[874 + chr * 3])] > app.scr_hensu[450 + chr] ) 
				altTbl[(int)(app.scr_hensu[874 + chr * 3])] = app.scr_hensu[450 + chr];
			bkIdx |= 1 << (app.scr_hensu[874 + chr * 3]&0x1f );
		}
		
		altTbl[(int)(app.scr_hensu[872 + chr * 3])] = app.scr_hensu[altIdx[(int)(app.scr_hensu[872 + chr * 3])] + chr];
		bkIdx |= 1 << (app.scr_hensu[872 + chr * 3]&0x1f );
		
		// For each attribute marked in bkIdx, its skill range is scanned from the top. A learned
		// skill qualifies when its column 2 falls from KEY_DIR_0 to KEY_DIR_5 and its column 6
		// requirement is within the attribute level.
		for( i=0; i<3; i++ )
		{
			if( (bkIdx&(1<<i)) != 0 ) {
				int st = zokSta[i+1]-1;
				int en = zokSta[i];
				for( j=st; j>=en; j-- )
				{
					if( sint_bit_get(app, app.scr_hensu, 602 + chr * KEY_DIR_3, KEY_DIR_3, j+1) != 0 ) {			
						if( skill_data_tbl[j][2]>=KEY_DIR_0 && skill_data_tbl[j][2]<=KEY_DIR_5 && altTbl[i] >= skill_data_tbl[j][6] ) {
							for( k=0; k<6; k++ )
							{
								if( kntTbl[k] == skill_data_tbl[j][2] ) {
									// Each stat keeps the largest qualifying bonus, not the sum of
									// them.
									if( bnusTbl[k] < skill_data_tbl[j][7] ) {
										bnusTbl[k] = skill_data_tbl[j][7];
									}
								break;
								}
							}
						}
					}
				}
			}
		}
		
		// per must hold at least 8 entries. Entries 6 and 7 always receive 0 here.
		for( i=0; i<8; i++ )
		{
			per[i] += bnusTbl[i];
		}
	}

	/// <summary>
	/// Returns the first of the six party slots holding chr, or -1 when chr is not in the party.
	/// </summary>
	private int get_party_idx(GameLib app,int chr)
	{
		int i,a=-1;
		
		for( i=0; i<6; i++ )
		{
			if( app.scr_hensu[269+i] == chr )
			{
				a = i;
				break;
			}
		}
		return(a);
	}
	private void ply_next_pos_set(GameLib app,int x,int y,int talk_id)
	{
		app.ply_next_pos_x = ((short)x);
		app.ply_next_pos_y = ((short)y);
		app.ply_next_pos_disp_x = app.ply_next_pos_x;
		app.ply_next_pos_disp_y = app.ply_next_pos_y;
		app.ply_next_talk_id =((short)talk_id);
	}

	private void ply_next_pos_init(GameLib app)
	{
		// A target of -1 disables that axis in ply_next_pos_key_get.
		app.ply_next_pos_x =-1;
		app.ply_next_pos_y =-1;
		
		app.ply_next_pos_disp_x = -1;
		app.ply_next_pos_disp_y = -1;
		app.ply_next_talk_id = -1;
		app.ply_next_pos_key = 0;
	}

	private int ply_next_pos_key_get(GameLib app)
	{
		// Each axis sets a bit only when the target is at least one step of the player's speed
		// away. A smaller target x gives 128 and a larger one gives USER_KEY_BUTTON_MAX. A smaller
		// target y gives 1 and a larger one gives 8.
		int ans =0;
		int scr_spd = app.gchr_spd[app.plyIdx];
		if( app.ply_next_pos_x >= 0 )
		{
			int xx = app.ply_next_pos_x-app.gchr_x[app.plyIdx];
			if( xx <= -scr_spd ) ans |=128;
			else if(xx >= scr_spd ) ans |=USER_KEY_BUTTON_MAX ;
		}
		if( app.ply_next_pos_y >= 0 )
		{
			int yy = (app.ply_next_pos_y-app.gchr_y[app.plyIdx]);
			if( yy <= -scr_spd ) ans |=1;
			else if(yy >= scr_spd ) ans |=8;
		}
		return(ans);
	}
}
