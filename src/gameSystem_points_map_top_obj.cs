/*
 * Draws the point-shop menu and prepares the save that runs before a point purchase, point update
 * or review. It keeps the point balance capped and runs a pool of 400 screen overlay objects:
 * snow, a second snow kind, and clouds. The map code calls map_top_obj_init to clear the pool, and
 * map_top_obj_chk then decides whether the effect is on and which type it uses. After that,
 * map_top_obj_draw spawns objects on frame timers, moves them and draws them, applying the wind
 * set by map_top_obj_wind_set. Positions are stored multiplied by 65535 and divided back when
 * drawn. Two helpers at the end map character and item numbers to pattern numbers.
 */
using System.Runtime.InteropServices;

public partial class gameSystem
	{
	/// <summary>
	/// Reads app.selSys, selGrp, selItm and selAsk as the menu state and only draws. selSys 0 is
	/// the top list and selSys 1 is the screen for the chosen entry. Along the way it sets
	/// kakin_key_flg and disable_key_flg.
	/// </summary>
	private void kakin_menu_draw(GameLib app)
		{
		int a;
		int b;
		int f;
		int g;
		int h;
		int i;
		// Top-level labels, indexed by entry number 0 to 3.
		string[]	up = {
			"アイテムを購入する",
			"ポイントを購入する",
			"ポイント情報の更新",
			"レビューを投稿する",
		};
		// Three description lines per top entry. Entry n uses indices n*3 to n*3+2, so selGrp 2
		// reads indices 6, 7 and 8.
		string[]	down = {
			"ＡＧＰ（アルファディアジェネシスポイント）を",
			"使用してアイテムを購入します。",
			"セーブすると情報が保存されます。",
			"データ保存後、購入画面へ移行します。",
			"ポイントの購入は有料コンテンツです。",
			"",
			"データ保存後､情報取得の通信を実行します。",
			"未反映分のポイントをアプリへ反映させます。",
			"",
			"Google Playにアクセスします。",
			"",
			"",
		};
		string[]	review_sel_cmd = {
			"レビューを書く",
			"戻る",
		};
		string[]	e_up = {
			"Buy item",
			"Buy points",
			"Update point data",
			"Write a review",
		};
		string[]	e_down = {
			"Use Alphadia Genesis Points to purchase an item.",
			"Select this option to visit the specialty shop.",
			"",
			"Go online to purchase Alphadia Genesis Points.",
			"Point purchases are paid download content.",
			"",
			"This lists purchased Alphadia Genesis Points.",
			"An information acquisition will occur once saved.",
			"",
			"Write a review on Google Play.",
			"",
			"",
		};
		string[]	e_review_sel_cmd = {
			"Write a review",
			"Return",
		};

		// The gradient stops at y 458 and a message window is drawn below it only on the top list,
		// when either the shop flag is 0 with no menu open or the shop flag is 1. Every other
		// state fills the whole screen.
		if(	(app.selSys == 0 && ((app.kakin_shop_flg == 0 && shared_data.mnuFlg == 0) || app.kakin_shop_flg == 1))
		){
			fillRectGradationRGB(0 - screen_ofx, 0, screen_width, 458, 127, 0, 70, 70, 0);
			msg_window_draw(app, 0 - screen_ofx, 458, 0);
		}
		else { fillRectGradationRGB(0 - screen_ofx, 0, screen_width, screen_height, 127, 0, 70, 70, 0); }

		// The AGP balance from kakin_hensu is drawn at the top right unless scr_hensu[277] is 9.
		if(app.scr_hensu[277] != 9)
			{
			draw_ptn(app, 290, 420 + screen_ofx, 0);
			__setColor(app, 0xFFFFFF);
			_drawString("AGP ", 910 + screen_ofx, 10);
			draw_kazu_str(app, sint_get(app, app.kakin_hensu, 0), 1,875 + 20 + screen_ofx, 10);
			}

		// Nothing below is drawn while the shop flag is 2 or 3, or while the flag is 0 and a menu
		// is open. kakin_menu_save_init sets the flag to 2.
		if(!(app.kakin_shop_flg == 0 && shared_data.mnuFlg != 0) && app.kakin_shop_flg != 2 && app.kakin_shop_flg != 3)
		{
			if(app.selSys == 0)
				{
				// h is the entry count and i shortens the spacing. With crack_flg 0 there are four
				// rows spaced 120-KEY_DIR_18 apart. Otherwise three rows are spaced 120 apart and
				// the review entry is not shown.
				h = 3;
				i = 0;
				if(shared_data.crack_flg == 0)
					{
					h = 4;
					i = KEY_DIR_18;
					}
				kakin_key_flg = 1;
				for(a = 0;a < h;a++)
					{
					g = 80 + a * (120 - i);
					f = KEY_DIR_20;
					b = 1;
					__setColor(app, 0xFFFFFF);
					// While a point check or purchase request is pending, the highlight is forced
					// rather than following selGrp. It goes on entry 1 when both check flags are
					// clear and kakin_req_flg is not 8, and on entry 2 otherwise. Both forced
					// cases write 1 into app.selGrp.
					if(next_point_chk != 0 || next_point_chk_draw != 0 || kakin_req_flg != 0)
						{
						if(	next_point_chk == 0
							&& next_point_chk_draw == 0
							&& kakin_req_flg != 8)
							{
							if(a == 1)
								{
								// A highlighted row uses frame style 0x2040, yellow text with an
								// outline, and bit 4 in the text flags b.
								f = 0x2040;
								__setColor(app, 0xFFFF00);
								setHutiColor(app, 0);
								b |= 4;
								app.selGrp = 1;
								}
							}
						else if(a == 2)
							{
							f = 0x2040;
							__setColor(app, 0xFFFF00);
							setHutiColor(app, 0);
							b |= 4;
							app.selGrp = 1;
							}
						}
					else
						{
						if(a == app.selGrp)
							{
							f = 0x2040;
							__setColor(app, 0xFFFF00);
							setHutiColor(app, 0);
							b |= 4;
							}
						}
					draw_win_cur_area(app, 138, g, 684, 80, f, KEY_DIR_0 + a);
					// The "buy points" row is greyed when the balance is 11400 or more. The same
					// threshold swaps its description for the limit warning below.
					if(a == 1 && sint_get(app, app.kakin_hensu, 0) >= 11400)
						 __setColor(app, 0x949494);
						
					if(japan)
						drawString_sub(app, up[a], 480, g + KEY_DIR_16, b);
						
					else
						drawString_sub(app, e_up[a], 480, g + KEY_DIR_16, b);
					}
				// The larger font applies only to the description block and is reset at the end of
				// this branch.
				setFont(0, KEY_DIR_24);
				__setColor(app, 0xFFFFFF);
				if(app.selGrp == 1 && sint_get(app, app.kakin_hensu, 0) >= 11400)
					{
					if(japan)
						{
						_drawString("ＡＧＰ（アルファディアジェネシスポイント）の所持制限を", 40, 470);
						_drawString("超えています。ポイントを消費した後、新たにポイントを", 40, 518);
						_drawString("ご購入ください。", 				40, 566);
						}
					else
						{
						_drawString("You have too many AGP (Alphadia Genesis Points)!", 40, 470);
						_drawString("Please use some before trying to purchase more.", 40, 518);
						}
					}
				else
					{
					if(japan)
						{
						// The first line keeps the current colour. Lines two and three turn red
						// with an outline for every entry except entry 0.
						drawString_sub(app, down[app.selGrp * 3], 40, 470, 0);
						b = 0;
						if(app.selGrp != 0)
							{
							__setColor(app, 0xFF0000);
							setHutiColor(app, 0);
							b = 4;
							}
						drawString_sub(app, down[app.selGrp * 3 + 1], 40, 518, b);
						drawString_sub(app, down[app.selGrp * 3 + 2], 40, 566, b);
						}
					else
						{
						drawString_sub(app, e_down[app.selGrp * 3], 40, 470, 0);
						b = 0;
						if(app.selGrp != 0)
							{
							__setColor(app, 0xFF0000);
							setHutiColor(app, 0);
							b = 4;
							}
						drawString_sub(app, e_down[app.selGrp * 3 + 1], 40, 518, b);
						drawString_sub(app, e_down[app.selGrp * 3 + 2], 40, 566, b);
						}
					}
				setFont(0, KEY_DIR_12);
				}
			else if(app.selSys == 1)
				{
				if(app.selGrp == 0)
					{
					// selItm is the step within the item purchase flow. 0 is the notice with one
					// proceed button, 1 is the buy/quit choice, and 2 to 4 draw nothing here. 5 is
					// the save confirmation and 6 is the cancellation notice.
					if(app.selItm == 0)
						{
						__setColor(app, 0xFFFFFF);
						// Key handling is switched off while the single-button notice is shown.
						disable_key_flg = 1;
						if(japan)
							{
							drawStringCenter("ポイントでの買い物終了後",				480, 200);
							drawStringCenter("データのセーブが必要となります｡",			480, 224);
							}
						else
							{
							drawStringCenter("Purchases will be confirmed once saved.",	480, 200);
							}
						a = 0x2040;
						draw_win_cur_area(app, 138, 320, 684, 80, a, KEY_DIR_0 + 0);
						__setColor(app, 0xFFFF00);
						setHutiColor(app, 0);
						if(japan)
							drawString_sub(app, "買い物画面へ進む",					480, 348, 5);
						else
							drawString_sub(app, "Proceed to the purchase screen",		480, 348, 5);
						}
					else if(app.selItm == 1)
						{
						string[]	ask_cmd1 = {
							"アイテム購入",
							"買い物終了",
						};
						string[]	e_ask_cmd1 = {
							"Buy an item",
							"Quit shopping",
						};
						// Two-choice rows are spaced 90 pixels apart, and the row matching selAsk
						// gets the highlight style.
						for(a = 0;a < 2;a++)
							{
							b = 1;
							f = KEY_DIR_20;
							__setColor(app, 0xFFFFFF);
							if(app.selAsk == a)
								{
								f = 0x2040;
								__setColor(app, 0xFFFF00);
								setHutiColor(app, 0);
								b |= 4;
								}
							draw_win_cur_area(app, 138, 270 + a * 90, 684, 80, f, KEY_DIR_0 + a);
							if(japan)
								drawString_sub(app, ask_cmd1[a],			480, 298 + a * 90, b);
							else
								drawString_sub(app, e_ask_cmd1[a],			480, 298 + a * 90, b);
							}
						}
					else if(app.selItm >= 2 && app.selItm <= 4)
						{
						}
					else if(app.selItm == 5)
						{
						__setColor(app, 0xFFFFFF);
						if(japan)
							{
							drawStringCenter("現在のデータをセーブします｡",				480, 150);
							drawStringCenter("｢いいえ｣を選ぶと購入結果は",					480, 280);
							drawStringCenter("全てキャンセルされます。　",					480, 304);
							}
						else
							{
							drawStringCenter("Save the current game data?",				480, 150);
							drawStringCenter("Selecting ”No” will cancel the current purchase.",	480, 280);
							}
						// The yes/no labels come from ask_str or e_ask_str, which belong to the
						// class rather than this method.
						for(a = 0;a < 2;a++)
							{
							b = 1;
							f = KEY_DIR_20;
							__setColor(app, 0xFFFFFF);
							if(app.selAsk == a)
								{
								f = 0x2040;
								__setColor(app, 0xFFFF00);
								setHutiColor(app, 0);
								b |= 4;
								}
							draw_win_cur_area(app, 138, 370 + a * 90, 684, 80, f, KEY_DIR_0 + a);
							if(japan)
								drawString_sub(app, ask_str[a],							480, 398 + a * 90, b);
							else
								drawString_sub(app, e_ask_str[a],							480, 398 + a * 90, b);
							}
						}
					else if(app.selItm == 6)
						{
						__setColor(app, 0xFFFFFF);
						b = 5;
						if(japan)
							{
							drawStringCenter("データのセーブを",					480, 150);
							drawStringCenter("キャンセルしました｡",					480, 174);
							}
						else
							{
							drawStringCenter("Data save canceled.",				480, 150);
							}
						__setColor(app, 0xFFFF00);
						setHutiColor(app, 0);
						if(japan)
							{
							drawString_sub(app, "アイテムの購入は",					480, 250, b);
							drawString_sub(app, "キャンセルされました｡",					480, 274, b);
							}
						else
							{
							drawString_sub(app, "Item purchase canceled.",				480, 250, b);
							}
						draw_win_cur_area(app, 138, 420, 684, 80, 0x2040, KEY_DIR_0 + 0);
						__setColor(app, 0xFFFF00);
						setHutiColor(app, 0);
						if(japan)
							drawString_sub(app, "購入選択画面に戻る",					480, 448, 5);
						else
							drawString_sub(app, "Return to selection screen",				480, 448, 5);
						}
					}
				else if(app.selGrp == 1)
					{
					// Explains the save-then-connect flow for buying points, then draws a yes/no
					// choice at y 420 and 510.
					__setColor(app, 0xFFFFFF);
					if(japan)
						{
						drawStringCenter("ポイントを購入するには､通信を行い",				480, 88);
						drawStringCenter("購入画面で手続きを行う必要があります。",			480, 112);
						drawStringCenter("｢は　い｣を選択すると､セーブ画面に",			480, 136);
						drawStringCenter("移行し､セーブ完了後に通信を行います。",			480, 160);
						drawStringCenter("ポイント購入後に、ポイントの確認の為､",			480, 200);
						drawStringCenter("再度通信を行います。",						480, 224);
						}
					else
						{
						drawStringCenter("In order to purchase AGP, a transmission will be",			480,  88);
						drawStringCenter("required to access the main transaction site.", 			480, 112);
						drawStringCenter("Selecting ”Yes” will open the save menu and after", 		480, 136);
						drawStringCenter("the data has been saved the site will be accessed.", 		480, 160);
						drawStringCenter("Once points have been purchased, another",				480, 200);
						drawStringCenter("transmission will occur to validate the transaction.", 	480, 224);
						}
					if(japan)
						{
						drawStringCenter("通信後ポイントが確認できない場合",				480, 248);
						drawStringCenter("は｢ポイント情報の更新｣を選択し､",				480, 272);
						drawStringCenter("手動で行って下さい｡",						480, 296);
						}
					else
						{
						drawStringCenter("If the points cannot be validated after the", 			480, 248);
						drawStringCenter("transmission, select ”Update point information”", 		480, 272);
						drawStringCenter("to complete the process manually.", 					480, 296);
						}
					for(a = 0;a < 2;a++)
						{
						__setColor(app, 0xFFFFFF);
						f = KEY_DIR_20;
						b = 1;
						if(app.selAsk == a)
							{
							f = 0x2040;
							__setColor(app, 0xFFFF00);
							setHutiColor(app, 0);
							b |= 4;
							}
						draw_win_cur_area(app, 138, 420 + a * 90, 684, 80, f, KEY_DIR_0 + a);
						if(japan)
							drawString_sub(app, ask_str[a],			480, 448 + a * 90, b);
						else
							drawString_sub(app, e_ask_str[a],			480, 448 + a * 90, b);
						}
					}
				else if(app.selGrp == 2)
					{
					__setColor(app, 0xFFFFFF);
					// The point-update screen sets kakin_key_flg as the top list does and offers
					// the same yes/no pair.
					kakin_key_flg = 1;
					if(japan)
						{
						drawStringCenter("ポイント情報の確認をするには",					480, 88);
						drawStringCenter("通信を行う必要があります｡",						480, 112);
						drawStringCenter("｢は　い｣を選択すると､セーブ画面に",				480, 160);
						drawStringCenter("移行し､セーブ完了後に通信を行います。",			480, 184);
						}
					else
						{
						drawStringCenter("In order to confirm the current point information,", 	480, 88);
						drawStringCenter("a transmission will be required.", 					480, 112);
						drawStringCenter("Selecting ”Yes” will open the save menu, and after", 	480, 160);
						drawStringCenter("the data has been saved, the server will be accessed.", 480, 184);
						}
					for(a = 0;a < 2;a++)
						{
						__setColor(app, 0xFFFFFF);
						f = KEY_DIR_20;
						b = 1;
						if(app.selAsk == a)
							{
							f = 0x2040;
							__setColor(app, 0xFFFF00);
							setHutiColor(app, 0);
							b |= 4;
							}
						draw_win_cur_area(app, 138, 320 + a * 90, 684, 80, f, KEY_DIR_0 + a);
						if(japan)
							drawString_sub(app, ask_str[a],			480, 348 + a * 90, b);
						else
							drawString_sub(app, e_ask_str[a],			480, 348 + a * 90, b);
						}
					}
				else if(app.selGrp == 3)
					{
					__setColor(app, 0xFFFFFF);
					// The review screen uses its own two labels instead of yes/no.
					kakin_key_flg = 1;
					if(japan)
						{
						drawStringCenter("このアプリのレビューをGoogle Playに書いてみませんか？",			480, 88);
						drawStringCenter("あなたのご意見・ご感想はゲームの発展に役立てられます！",			480, 112);
						}
					else
						{
						drawStringCenter("Come write a review on Google Play!",			480, 88);
						drawStringCenter("Your ideas will help make our games even better!",			480, 112);
						}
					if(japan)
						{
						drawStringCenter("｢レビューを書く｣を選択すると､セーブ画面に",				480, 184);
						drawStringCenter("移行し､セーブ完了後に通信を行います。",	480, 208);
						}
					else
						{
						drawStringCenter("Selecting ”Write a review” will take you to the save",			480, 184);
						drawStringCenter("screen and after saving a transmission will occur.",		480, 208);
						}
					for(a = 0;a < 2;a++)
						{
						__setColor(app, 0xFFFFFF);
						f = KEY_DIR_20;
						b = 1;
						if(app.selAsk == a)
							{
							f = 0x2040;
							__setColor(app, 0xFFFF00);
							setHutiColor(app, 0);
							b |= 4;
							}
						draw_win_cur_area(app, 138, 320 + a * 90, 684, 80, f, KEY_DIR_0 + a);
						if(japan)
							drawString_sub(app, review_sel_cmd[a],			480, 348 + a * 90, b);
						else
							drawString_sub(app, e_review_sel_cmd[a],			480, 348 + a * 90, b);
						}
					}
				}
			}
		}

	/// <summary>
	/// Copies the current selSys, selGrp and selAsk into selEqu, selUse and selSubMnu so the shop
	/// position is kept across the save. The sbyte casts require those values to fit in -128 to
	/// 127.
	/// </summary>
	private void kakin_menu_save_init(GameLib app, short mode)
		{
		app.selEqu	= (sbyte)app.selSys;
		app.selUse	= (sbyte)app.selGrp;
		app.selSubMnu	= (sbyte)app.selAsk;

		// mode 0 marks a review request. Any other mode is stored as the jump target for after the
		// save.
		if(mode == 0)
			{
			app.review_flg = 1;
			}
		else
			{
			app.kakin_jump_flg = mode;
			}
		// With shop flag 0 the save menu opens over the map. The player position and facing go
		// into scr_hensu 294, 295 and 1110. scr_hensu 276, 277 and 7 are kept in keep_msg_game,
		// and the menu cursors are reset before menu_save_init runs.
		if(app.kakin_shop_flg == 0)
			{
			app.selMnu	= 9;
			app.selSys	= 0;

			shared_data.not_flip_cnt = 2;

			app.scr_hensu[294] = app.gchr_object_x[app.plyIdx];
			app.scr_hensu[295] = app.gchr_object_y[app.plyIdx];
			app.scr_hensu[1110] = app.gchr_muki[app.plyIdx];
			app.keep_msg_game[0] = app.scr_hensu[276];
			app.keep_msg_game[1] = app.scr_hensu[277];
			app.keep_msg_game[2] = app.scr_hensu[7];
			shared_data.mnuFlg	= KEY_DIR_SHARP;
			app.player_max		= (sbyte)player_num_get(app);
			app.map_name_pha	= 0;
			app.itemIdxSta	= 0;
			app.itemIdx	= 0;
			app.show_stat_sel	= 0;
			app.show_chr	= 0;
			app.selGrp	= 0;
			app.selCurPos	= -1;
			app.selCurSubPos = -1;
			app.item_use_mode	= 0;
			app.use_item_num	= -1;
			app.use_item_chr	= -1;
			app.sub_cock_draw_cancel_flg	= 0;
			menu_save_init(app);
			// The soft-key state is cleared after menu_save_init, not before it.
			app.sftKeyChg		= 0;
			}
		else
			{
			menu_save_init(app);
			// From the shop itself, flag 2 makes kakin_menu_draw skip the menu while the save
			// screen is up.
			app.kakin_shop_flg	= 2;
			}
		}

	/// <summary>
	/// Zero and negative amounts are ignored, so this path only ever increases the balance.
	/// </summary>
	private void kakin_point_set(GameLib app, int setPoint)
		{
		if(setPoint > 0)
			kakin_point_add(app, setPoint);
		}

	/// <summary>
	/// Adds to the stored balance and clamps only the upper end, then saves the value. For example,
	/// 99000 plus 2000 gives 101000, which is stored as 99999.
	/// </summary>
	private void kakin_point_add(GameLib app, int addPoint)
		{
		int	p;

		p = sint_get(app, app.kakin_hensu, 0);
		p += addPoint;
		if(p > 99999)
			p = 99999;
		sint_set(app, app.kakin_hensu, 0, p);
		data_idx_save_short(app, app.kakin_hensu, 6, 0, KEY_DIR_8);
		}

	/// <summary>
	/// vec 0 and vec 2 set the wind and any other vec leaves it at 0. The strength is 4 on a plain
	/// map without scr_flg[KEY_DIR_25], 8 with that flag, and 5 when scr_hensu[299] is nonzero. vec
	/// 0 makes it negative, so vec 0 with the flag set gives -8.
	/// </summary>
	private void map_top_obj_wind_set(GameLib app, int vec)
		{
		app.map_top_obj_wind = 0;
		if(vec == 0 || vec == 2)
			{
			if(app.scr_hensu[299] == 0)
				{
				if(app.scr_flg[KEY_DIR_25] == 0)
					{
					app.map_top_obj_wind = 4;
					}
				else
					{
					app.map_top_obj_wind = 8;
					}
				}
			else
				{
				app.map_top_obj_wind = 5;
				}
			if(vec == 0)
				{
				app.map_top_obj_wind *= -1;
				}
			}
		}

	/// <summary>
	/// Each table row is a half-open rectangle with x0, y0, x1 and y1 in columns 0 to 3. The method
	/// returns 1 at the first row containing the point and 0 if none do.
	/// </summary>
	private int snow_area_chk(GameLib app, int x, int y)
		{
		int a, max;
		int ret = 0;

		for(max = world_snow_area_tbl.GetLength(0), a = 0;a < max;a++)
			{
			if(	x >= world_snow_area_tbl[a, 0]
				&&	x < world_snow_area_tbl[a, 2]
				&&	y >= world_snow_area_tbl[a, 1]
				&&	y < world_snow_area_tbl[a, 3]
			  )
				{
				ret = 1;
				break;
				}
			}
		return ret;
		}

	/// <summary>
	/// Returns the index of the first stop rectangle containing the point. It returns 0 both for
	/// rectangle 0 and for no match.
	/// </summary>
	private int map_stop_area_chk(GameLib app, int x, int y)
		{
		int a;
		int ret = 0;

		for(a = 0;a < app.scr_stop_cnt;a++)
			{
			if(	x >= app.scr_stop[a][0]
				&&	x < app.scr_stop[a][2]
				&&	y >= app.scr_stop[a][1]
				&&	y < app.scr_stop[a][3]
			  )
				{
				ret = a;
				break;
				}
			}
		return ret;
		}

	/// <summary>
	/// A use value of -1 marks a free slot. Speeds and timers are not cleared here because
	/// map_top_obj_make overwrites them when a slot is taken.
	/// </summary>
	private void map_top_obj_init(GameLib app)
		{
		app.map_top_obj_on = 0;
		app.map_top_obj_make_time = 0;
		app.map_top_obj_make_time_max = 0;
		app.map_top_obj_type = 0;
		for(int a = 0;a < 400;a++)
			{
			app.map_top_obj_use[a] = -1;
			app.map_top_obj_x[a] = 0;
			app.map_top_obj_y[a] = 0;
			app.map_top_obj_ptn[a] = -1;
			}
		map_top_obj_chk(app);
		}

	/// <summary>
	/// Takes the first free slot by linear scan. When all 400 are busy the new object is dropped
	/// without notice.
	/// </summary>
	private void map_top_obj_make(GameLib app, int type, int x, int y, int ptn, int spdx, int spdy)
		{
		int idx;

		for(idx = 0;idx < 400;idx++)
			{
			if(app.map_top_obj_use[idx] == -1)
				{
				break;
				}
			}
		if(idx < 400)
			{
			app.map_top_obj_use[idx] = (sbyte)type;
			app.map_top_obj_x[idx] = x;
			app.map_top_obj_y[idx] = y;
			app.map_top_obj_ptn[idx] = ptn;
			app.map_top_obj_spdx[idx] = spdx;
			app.map_top_obj_spdy[idx] = spdy;
			app.map_top_obj_time[idx] = 0;
			}
		}

	/// <summary>
	/// On a plain map (scr_hensu[299] 0) the effect is always on, with type 1 inside a snow area
	/// and type 0 elsewhere.
	/// </summary>
	private void map_top_obj_chk(GameLib app)
		{
		int a;
		int idx;
		sbyte flg = 0;

		if(app.scr_hensu[299] == 0)
			{
			app.map_top_obj_on = 1;
			if(snow_area_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]) == 0)
				{
				app.map_top_obj_type = 0;
				}
			else
				{
				app.map_top_obj_type = 1;
				}
			}
		else
			{
			// Otherwise the effect is on only if the player's stop-area index is listed in row
			// scr_hensu[299]-1. Element 0 of that row is the type and elements 1 onward are area
			// indices. When no index matches, the type keeps its previous value.
			idx = map_stop_area_chk(app, app.gchr_x[app.plyIdx], app.gchr_y[app.plyIdx]);
			for(a = 1;a < top_obj_make_area_tbl[app.scr_hensu[299] - 1].Length;a++)
				{
				if(top_obj_make_area_tbl[app.scr_hensu[299] - 1][a] == idx)
					{
					flg = 1;
					app.map_top_obj_type = top_obj_make_area_tbl[app.scr_hensu[299] - 1][0];
					break;
					}
				}
			app.map_top_obj_on = flg;
			}
		}

	private void map_top_obj_draw(GameLib app)
		{
		int a, b;
		int ptn;
		int x = 0;
		int y = 0;
		int idx = 0;
		int pno = -1;
		// Half of the 65535 scale in either direction, so a type-1 object jitters about half a
		// pixel sideways each frame.
		int[]	wind_ofs = { -32767, 0, 32767 };
		int ww = 0, ofs;
		int ptn_no;
		int ct;
		int per;
		int[]	temp = new int[3];

		if(app.map_top_obj_on != 0)
			{
			// The spawn timer counts frames only while the effect is on.
			app.map_top_obj_make_time++;

			if(app.map_top_obj_type == 0)				// app.map_top_obj_type = （0：雪 / 1：雪2 / 2：雲
				{
				// Every 600 frames one type-0 object spawns from a random row 0 to 7 of
				// top_obj_make_tbl. Its pattern is that row's base plus 0 to 2, and it starts
				// twice its pattern height above the view with x jitter of up to 60 pixels. When
				// zoomed, the table x is doubled and measured from the screen centre, and the
				// start point moves another 320 pixels up.
				if(app.map_top_obj_make_time % 600 == 0)
					{
					idx = srnd(app) & 7;
					pno = top_obj_make_tbl[idx, 1] + srnd(app) % 3;
					if(layer_zoom[1] != 1.00f || zoom_normal_flg != 0)
						{
						x = app.scr_x - screen_width / 2 + top_obj_make_tbl[idx, 0] * 2 + srnd(app) % 120 - 60;
						y = app.scr_y - 320 - get_ptn_height(app, pno) * 2;
						}
					else
						{
						x = app.scr_x + top_obj_make_tbl[idx, 0] + srnd(app) % 120 - 60;
						y = app.scr_y - get_ptn_height(app, pno) * 2;
						}
					map_top_obj_make(app, 0
						, x * 65535
						, y * 65535
						, pno
						, top_obj_make_tbl[idx, 2]
						, top_obj_make_tbl[idx, 3]
					);
					}
				}
			else if(app.map_top_obj_type == 1)
				{
				// Every 20 frames a row of type-1 objects spawns 80 pixels apart. Each uses
				// pattern 220 or 221, has no sideways speed, and falls 2 to 4 pixels per frame.
				// Wider screens add more objects so the row spans the extra width.
				if(app.map_top_obj_make_time % 20 == 0)
					{
					if(layer_zoom[1] != 1.00f || zoom_normal_flg != 0)
						{
						b = KEY_DIR_12;
						if(screen_width == 1136)
							{
							//２マス広い
							b= b + 4;
							}
						else if(screen_width == 1067)
							{
							//１マス広い
							b = b + 2;
							}

						for(a = 0;a < b;a++)
							{
							map_top_obj_make(app, 1
										,((a + 1) * 80 - srnd(app) % 70 - screen_width / 2 - screen_ofx) * 65535
										,(-40 + srnd(app) % 30 - 320) * 65535
										,220 + (srnd(app) & 1)
										,0
										,(srnd(app) % 3 + 2) * 65535
										);
							}
						}
					else
						{
						b = KEY_DIR_0;		//　12
						if(screen_width == 1136)
							{
							//2マス分　広い
							b= b + 2;
							}
						else if(screen_width == 1067)
							{
							//１マス分　広い
							b = b + 1;
							}

						for(a = 0;a < b;a++)
							{
							map_top_obj_make(app, 1
										,((a + 1) * 80 - srnd(app) % 70 - screen_ofx) * 65535
										,(-40 + srnd(app) % 30) * 65535
										,220 + (srnd(app) & 1)
										,0
										,(srnd(app) % 3 + 2) * 65535
										);
							}
						}
					}
				}
			else if(app.map_top_obj_type == 2)
				{
				if(app.map_top_obj_make_time % 600 == 0)
					{
					// Clouds use rows 8 to 15. A random 0 to 7 is packed above bit 24 of pno to
					// select the animation set, so the pattern number is masked to 24 bits
					// wherever it is used.
					idx = (srnd(app) & 7) + 8;
					pno = top_obj_make_tbl[idx, 1] | ((srnd(app) & 7) << 24);
					if(layer_zoom[1] != 1.00f || zoom_normal_flg != 0)
						{
						x = app.scr_x - screen_width / 2 + top_obj_make_tbl[idx, 0] * 2 + srnd(app) % 120 - 60;
						y = app.scr_y - 320 - get_ptn_height(app, pno & 0xFFFFFF);
						}
					else
						{
						x = app.scr_x + top_obj_make_tbl[idx, 0] + srnd(app) % 120 - 60;
						y = app.scr_y - get_ptn_height(app, pno & 0xFFFFFF);
						}
					map_top_obj_make(app, 2
						, x * 65535
						, y * 65535
						, pno
						, top_obj_make_tbl[idx, 2]
						, top_obj_make_tbl[idx, 3]
					);
					}
				}
			ww = app.map_top_obj_wind * 65535;
			// Clipping is off while the pool is drawn and is restored after the loop.
			clip_enable_flg = false;
			for(a = 0;a < 400;a++)
				{
				//＜雪の処理＞

				if(app.map_top_obj_use[a] >= 0)
					{
					// Types 0 and 2 are stored in map coordinates and shifted by the scroll
					// position to draw. Type 1 is stored in screen coordinates.
					if(app.map_top_obj_use[a] == 0)
						{
						//普通の雪
						app.map_top_obj_x[a] += app.map_top_obj_spdx[a];
						app.map_top_obj_y[a] += app.map_top_obj_spdy[a];
						x = app.map_top_obj_x[a] / 65535 - app.scr_x;
						y = app.map_top_obj_y[a] / 65535 - app.scr_y;
						}
					else if(app.map_top_obj_use[a] == 1)
						{
						//雪２
						app.map_top_obj_x[a] += wind_ofs[srnd(app) % 3];
						// Type 1 falls its own speed plus 0 to 2 extra pixels per frame. Wind is
						// applied only while it is within the visible width.
						app.map_top_obj_y[a] += srnd(app) % 3 * 65535 + app.map_top_obj_spdy[a];
						
						if(app.map_top_obj_x[a] / 65535 >= 0 - screen_ofx && app.map_top_obj_x[a] / 65535 < 960 + screen_ofx)
							{
							app.map_top_obj_x[a] += ww;
							}
						x = app.map_top_obj_x[a] / 65535;
						y = app.map_top_obj_y[a] / 65535;
						// With wind blowing, an object less than 10 pixels past one edge wraps to
						// the other edge, so the snow keeps drifting across the screen.
						if(app.map_top_obj_wind != 0)
							{
							if(app.map_top_obj_x[a] / 65535 >= 960 + screen_ofx && app.map_top_obj_x[a] / 65535 < 960 + screen_ofx + 10)
								{
								app.map_top_obj_x[a] = (0 - screen_ofx) * 65535;
								}
							else if(app.map_top_obj_x[a] / 65535 < 0 - screen_ofx && app.map_top_obj_x[a] / 65535 > 0 - screen_ofx - 10)
								{
								app.map_top_obj_x[a] = (960 + screen_ofx - 1) * 65535;
								}
							}
						}
					else if(app.map_top_obj_use[a] == 2)
						{
						//app.map_top_obj_use[a]の時、雲の演算と描画処理

						app.map_top_obj_x[a] += app.map_top_obj_spdx[a];
						app.map_top_obj_y[a] += app.map_top_obj_spdy[a];
						x = app.map_top_obj_x[a] / 65535 - app.scr_x;
						y = app.map_top_obj_y[a] / 65535 - app.scr_y;
						}
					app.map_top_obj_time[a]++;
					// An object is freed once its screen y reaches 960, and the object is not
					// drawn on that frame.
					if(y >= 960)
						{
						app.map_top_obj_use[a] = -1;
						}
					else
						{
						if(app.map_top_obj_ptn[a] >= 0)
							{
							if(app.map_top_obj_use[a] == 2)
								{
								// Each of three channels runs a triangle wave from column 0 to
								// column 1 and back over a period in column 2. With 80, 120 and
								// 100 at time 75, the offset is 75, which is in the second half.
								// That leaves 25, giving 120 + (80-120)*25/50 = 100.
								ptn_no = (app.map_top_obj_ptn[a] >> 24) & 0xFF;
								pno = app.map_top_obj_ptn[a] & 0xFFFFFF;
								for(b = 0;b < 3;b++)
									{
									ofs = app.map_top_obj_time[a] % kumo2_ctrl_tbl[ptn_no, b, 2];
									ct = kumo2_ctrl_tbl[ptn_no, b, 2];
									if(ofs < ct / 2)
										{
										temp[b] = kumo2_ctrl_tbl[ptn_no, b, 0] + (kumo2_ctrl_tbl[ptn_no, b, 1] - kumo2_ctrl_tbl[ptn_no, b, 0]) * ofs / (ct / 2);
										}
									else
										{
										ofs -= ct /2;
										temp[b] = kumo2_ctrl_tbl[ptn_no, b, 1] + (kumo2_ctrl_tbl[ptn_no, b, 0] - kumo2_ctrl_tbl[ptn_no, b, 1]) * ofs / (ct / 2);
										}
									}
								// all_ptn holds four values per pattern. temp[2] and temp[1] are
								// percent scales for width and height. The sprite is moved back by
								// half its scaled size to stay centred, and temp[0] and the
								// kumo2_col_tbl value are passed through to SprReqSubRGB.
								idx = app.all_idx[pno];
								ptn = pno * 4;
								per = kumo2_col_tbl[app.scr_hensu[299] - 1];
								SprReqSubRGB(shared_data.all_img[idx]
									,	x - app.all_ptn[ptn+2] * temp[2] / 100 / 2
									,	y - app.all_ptn[ptn+3] * temp[1] / 100 / 2
									,	app.all_ptn[ptn]
									,	app.all_ptn[ptn+1]
									,	app.all_ptn[ptn+2]
									,	app.all_ptn[ptn+3]
									,	0
									,	0
									, (float)temp[2] / 100.0f
									, (float)temp[1] / 100.0f	
									,	0
									,	0
									,	0
									,	temp[0]
									,   per
									);
								}
							else if(app.map_top_obj_use[a] == 0)
								{
								draw_ptn_sub(app
												, app.map_top_obj_ptn[a]
												, x,  y,  200,  200, 0);
								}
							else
								{
								draw_ptn(app
												, app.map_top_obj_ptn[a]
												, x,  y);
								}
							}
						}
					}
				}
			clip_enable_flg = true;
			}
		}

	/// <summary>
	/// Only type-0 objects on a plain map are shifted by the given pixel offset. Type-1 objects
	/// stay put because they are already in screen coordinates.
	/// </summary>
	private void map_top_obj_ofs_add(GameLib app, int ofx, int ofy)
		{
		if(app.scr_hensu[299] == 0 && app.map_top_obj_on != 0)
			{
			for(int a = 0;a < 400;a++)
				{
				if(app.map_top_obj_use[a] >= 0 && app.map_top_obj_use[a] == 0)
					{
					app.map_top_obj_x[a] += ofx * 65535;
					app.map_top_obj_y[a] += ofy * 65535;
					}
				}

			}
		}

	/// <summary>
	/// chr 3 picks one of two patterns depending on party_col_chg_chk, and chr 0 is fixed at 59.
	/// chr 1 and 2 map to KEY_DIR_ANA_ALL+0 and +1, while chr above 3 uses KEY_DIR_ANA_ALL+chr, so
	/// chr 4 gives +4.
	/// </summary>
	private short get_ply_ptn(GameLib app, int chr)
	{
		short ptn_no;
		if(chr == 3)
		{
			if(!party_col_chg_chk(app, 0))
			{
				ptn_no = KEY_DIR_ANA_ALL3;
			}
			else
			{
				ptn_no = KEY_DIR_ANA_ALL4;
			}
		}
		else if(chr == 0)
		{
			ptn_no = 59;
		}
		else if(chr < 3)
		{
			ptn_no = (short)(KEY_DIR_ANA_ALL + chr - 1);
		}
		else
		{
			ptn_no = (short)(KEY_DIR_ANA_ALL + chr);
		}
		return ptn_no;
	}

	/// <summary>
	/// The item number ranges map to patterns as follows: 302 and up gives 108, and 190 to 249
	/// gives 109. 70 to 189 gives 200 and below 70 gives 111. 250 to 301 depends on the item's
	/// first data field, so item 260 gives 203 when that field equals SYS_KEY_BUTTON_ON and 202
	/// otherwise.
	/// </summary>
	private int item_icon_ptn_get(GameLib app, int item_no)
		{
		int ptn;
		if(item_no >= 302)
			{
			ptn = 108;
			}
		else
			{
			if(item_no >= 250)
				{
				if(item_dat_tbl[item_no][0] == SYS_KEY_BUTTON_ON)
					{
					ptn = 203;
					}
				else
					{
					ptn = 202;
					}
				}
			else
				{
				if(item_no >= 190)
					{
					ptn = 109;
					}
				else
					{
					if(item_no >= 70)
						{
						ptn = 200;
						}
					else
						{
						ptn = 111;
						}
					}
				}
			}
		return ptn;
		}
	}
