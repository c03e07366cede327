public partial class gameSystem
{
	/// <summary>
	/// Draws the option screen as a window of rows starting at app.selOptSta. For each row it
	/// registers a key or touch region with sys_key_req, draws the label and, where a table maps
	/// one, the current value. After the rows it draws the corner key, the volume gauges, the
	/// version text and the two edge arrows. When selSubMnu is nonzero it also draws the reset
	/// confirmation dialog on top.
	/// </summary>
	private void menu_option_draw(GameLib app)
	{
		snd_on_off_chk(app);
		__setColor(app, 6950912);
		setHutiColor(app, 0);
		bgm_req(app, app.bk_bgm);
		// Visible row count is 6 at the top of the list, 5 once scrolled (selOptSta > 0), and 4
		// when scrolled with title_jump == 1. Each pass draws list entry num3 = selOptSta + num2.
		byte num = 6;
		if (app.selOptSta > 0)
		{
			num = 5;
		}
		if (app.title_jump == 1 && app.selOptSta > 0)
		{
			num = 4;
		}
		for (int num2 = 0; num2 < num; num2++)
		{
			int num3 = app.selOptSta + num2;
			short sel = 32;
			if (touch_mode == 0)
			{
				if (app.selOpt != num3)
				{
					if (num3 < 2)
					{
						// The two y formulas in this method give the same result, because 358 +
						// (num2 - 3) * 75 equals 133 + num2 * 75. For example, num2 = 4 gives 433
						// either way, so every row sits 75 pixels below the previous one.
						sys_key_req(12 + num2, -screen_ofx, 133 + num2 * 75, screen_width, 64, 1, 2);
					}
					else
					{
						sys_key_req(12 + num2, -screen_ofx, 358 + (num2 - 3) * 75, screen_width, 64, 1, 2);
					}
				}
				else
				{
					// The selected row gets a narrower region: ids 51-53 for the three gauge rows,
					// or id 22 for the rest. The selected row's fill below uses sel = 8256, while
					// other rows use the default 32.
					switch (num3)
					{
					case 0:
						sys_key_req(51, 333, 144, 602, 42, 1, 2);
						break;
					case 1:
						sys_key_req(52, 333, 219, 602, 42, 1, 2);
						break;
					case 2:
						sys_key_req(53, 333, 294, 602, 42, 1, 2);
						break;
					default:
						sel = 8256;
						sys_key_req(22, 383, 358 + (num2 - 3) * 75, 504, 64, 1, 2);
						break;
					}
					// num4 is a brightness percentage applied to each channel of the fill, and 100
					// leaves the colour unscaled. With p = 50 the low byte is 255*50/100 = 127 and
					// the next two bytes are 128*50/100 = 64, under the fixed top byte 0x7F.
					int num4 = 100;
					if (shared_data.sys_save[31] != 0)
					{
						num4 = icade_col_par_get();
					}
					if (num3 <= 2)
					{
						fillRectRGB(0, 133 + num2 * 75, 960, 64, 255 * num4 / 100 & 0xFF | (128 * num4 / 100 & 0xFF) << 8 | (128 * num4 / 100 & 0xFF) << 16 | 0x7F000000, 0, 1);
					}
					else
					{
						fillRectRGB(0, 358 + (num2 - 3) * 75, 960, 64, 255 * num4 / 100 & 0xFF | (128 * num4 / 100 & 0xFF) << 8 | (128 * num4 / 100 & 0xFF) << 16 | 0x7F000000, 0, 1);
					}
				}
			}
			else
			{
				// In touch mode every visible row gets a region, not only the selected one. The
				// gauge rows here start at x = 293 instead of 333.
				switch (num3)
				{
				case 0:
					sys_key_req(51, 293, 144, 602, 42, 1, 2);
					break;
				case 1:
					sys_key_req(52, 293, 219, 602, 42, 1, 2);
					break;
				case 2:
					sys_key_req(53, 293, 294, 602, 42, 1, 2);
					break;
				default:
					if (num3 <= 5)
					{
						sys_key_req(12 + num2, 343, 358 + (num2 - 3) * 75, 504, 64, 1, 2);
						break;
					}
					sys_key_req(12 + num2, 343, 133 + num2 * 75, 504, 64, 1, 2);
					break;
				}
				// The highlight is drawn only while the corner key is not focused
				// (menu_title_mode_csr == 0). While the confirmation dialog is open, brightness
				// stays at 100 and sel drops to 64.
				if (app.menu_title_mode_csr == 0 && app.selOpt == num3 && shared_data.sys_save[31] != 0)
				{
					sel = 8256;
					int num5 = 100;
					if (app.selSubMnu == 0)
					{
						num5 = icade_col_par_get();
					}
					else
					{
						sel = 64;
					}
					if (num3 <= 2)
					{
						fillRectRGB(0, 133 + num2 * 75, 960, 64, 255 * num5 / 100 & 0xFF | (128 * num5 / 100 & 0xFF) << 8 | (128 * num5 / 100 & 0xFF) << 16 | 0x7F000000, 0, 1);
					}
					else if (num3 <= 5)
					{
						fillRectRGB(0, 358 + (num2 - 3) * 75, 960, 64, 255 * num5 / 100 & 0xFF | (128 * num5 / 100 & 0xFF) << 8 | (128 * num5 / 100 & 0xFF) << 16 | 0x7F000000, 0, 1);
					}
					else
					{
						fillRectRGB(0, 133 + num2 * 75, 960, 64, 255 * num5 / 100 & 0xFF | (128 * num5 / 100 & 0xFF) << 8 | (128 * num5 / 100 & 0xFF) << 16 | 0x7F000000, 0, 1);
					}
				}
			}
			__setColor(app, 16777215);
			setHutiColor(app, 0);
			// num7 is the text flag passed to drawString_sub for every label.
			byte num7 = 4;
			// Row 10 is recoloured when btl_jump is nonzero. The check is repeated at 173 because
			// the selected-row branch resets the colour before the value is drawn.
			if (num3 == 10 && app.btl_jump != 0)
			{
				__setColor(app, 9737364);
			}
			if (num3 <= 2)
			{
				if (japan)
				{
					drawString_sub(app, opt_idx_str[num3], opt_pos_x[num3], 150 + 75 * num2, num7);
				}
				else
				{
					drawString_sub(app, e_opt_idx_str[num3], opt_pos_x[num3], 150 + 75 * num2, num7);
				}
			}
			else if (num3 <= 5)
			{
				window_draw3(app, 343, 358 + (num2 - 3) * 75, 504, 64, sel);
				if (japan)
				{
					drawString_sub(app, opt_idx_str[num3], opt_pos_x[num3], 375 + 75 * (num2 - 3), num7);
				}
				else
				{
					drawString_sub(app, e_opt_idx_str[num3], opt_pos_x[num3], 375 + 75 * (num2 - 3), num7);
				}
			}
			else
			{
				window_draw3(app, 343, 133 + num2 * 75, 504, 64, sel);
				if (japan)
				{
					drawString_sub(app, opt_idx_str[num3], opt_pos_x[num3], 150 + 75 * num2, num7);
				}
				else
				{
					drawString_sub(app, e_opt_idx_str[num3], opt_pos_x[num3], 150 + 75 * num2, num7);
				}
			}
			// b starts at 1, and 4 is OR-ed in for the selected row together with a separate
			// outline colour. This happens only when a group or title jump is active and
			// sys_save[31] is set.
			byte b = 1;
			if (app.selOpt == num3)
			{
				if ((app.selGrp != 0 || app.title_jump != 0) && shared_data.sys_save[31] != 0)
				{
					b |= 4;
					__setColor(app, 16777215);
					setHutiColor(app, 16711680);
				}
			}
			else
			{
				__setColor(app, 16777215);
			}
			if (num3 == 10 && app.btl_jump != 0)
			{
				__setColor(app, 9737364);
			}
			// opt_dat_idx maps the row to num8, which indexes both opt_pos_x and the value string
			// tables. Rows 6 and up always show a value. Rows 0-5 show one only when num8 > 2,
			// which leaves the gauge rows to vol_gage_draw.
			int num8 = opt_dat_idx[num3];
			if (num3 > 5)
			{
				// The constant terms sum to 480, so the value text starts at opt_pos_x[num8] +
				// 480. Its y of 152 + 75*num2 equals the 377 + 75*(num2 - 3) used in the branch
				// below.
				int px = opt_pos_x[num8] + 339 + 251 - 70 - 40;
				int py = 152 + 75 * num2;
				int num9 = 0;
				// A negative sys_sav_tbl entry means the row has no saved setting, so value string
				// 0 is shown.
				if (sys_sav_tbl[num3] >= 0)
				{
					num9 = shared_data.sys_save[sys_sav_tbl[num3]];
				}
				if (japan)
				{
					drawString_sub(app, opt_dat_str[num8][num9], px, py, b);
				}
				else
				{
					drawString_sub(app, e_opt_dat_str[num8][num9], px, py, b);
				}
			}
			else if (num8 > 2)
			{
				int px2 = opt_pos_x[num8] + 339 + 251 - 70 - 40;
				int py2 = 377 + 75 * (num2 - 3);
				int num10 = 0;
				if (sys_sav_tbl[num3] >= 0)
				{
					num10 = shared_data.sys_save[sys_sav_tbl[num3]];
				}
				if (japan)
				{
					drawString_sub(app, opt_dat_str[num8][num10], px2, py2, b);
				}
				else
				{
					drawString_sub(app, e_opt_dat_str[num8][num10], px2, py2, b);
				}
			}
		}
		// The corner key reads "Cloud" only on the first page when never-flag 1 is clear. It reads
		// "Game Pad" only when scrolled and entered from the title.
		if (app.menu_title_mode != 0 && GSYS.get_never_flg(1) == 0 && app.selOptSta == 0)
		{
			if (japan)
			{
				draw_ptn_key3(app, "ｸﾗｳﾄﾞ", 787, 569, 43, 1, app.menu_title_mode_csr);
			}
			else
			{
				draw_ptn_key3(app, "Cloud", 787, 569, 43, 1, app.menu_title_mode_csr);
			}
		}
		else if (app.menu_title_mode != 0 && app.title_jump != 0 && app.selOptSta != 0)
		{
			draw_ptn_key3(app, japan ? "ｹﾞｰﾑﾊﾟｯﾄﾞ" : "Game Pad", 787, 569, 43, 1, app.menu_title_mode_csr);
		}
		// The gauges are drawn only on the first page, since rows 0-2 are visible only when
		// selOptSta == 0. They read sys_save[2], [26] and [27] against a maximum of 100.
		if (app.selOptSta == 0)
		{
			vol_gage_draw(app, shared_data.sys_save[2], 100, 343, 144, 502);
			vol_gage_draw(app, shared_data.sys_save[26], 100, 343, 219, 502);
			vol_gage_draw(app, shared_data.sys_save[27], 100, 343, 294, 502);
		}
		__setColor(app, 16777215);
		setHutiColor(app, 0);
		string text = string.Empty;
		if (shared_data.crack_flg != 0)
		{
			text += "a";
		}
		drawString_sub(app, ver_str + text, 10 - disp_size_ofs, 600, 4);
		// Both edge arrows register hit areas (ids 44 and 45) sized from pattern 189.
		// disp_size_ofs shifts them outward by the same amount on each side.
		int ptn_width = get_ptn_width(app, 189);
		int ptn_height = get_ptn_height(app, 189);
		draw_ptn(app, 189, 0 - disp_size_ofs, 263);
		sys_key_req(44, 0 - disp_size_ofs, 263, ptn_width, ptn_height, 1, 2);
		draw_ptn(app, 190, 874 + disp_size_ofs, 263);
		sys_key_req(45, 874 + disp_size_ofs, 263, ptn_width, ptn_height, 1, 2);
		if (app.selSubMnu != 0)
		{
			window_draw3(app, 80, 160, 800, 240, 8);
			setFont(0, 24);
			__setColor(app, 16777215);
			// selOpt 3 asks about sound defaults only, and any other selected row asks about
			// resetting all settings. The two buttons are placed at x = 280 and x = 580, and the
			// one matching selAsk is lit.
			if (app.selOpt == 3)
			{
				if (japan)
				{
					drawStringCenter("音量を初期値に戻しますか？", 480, 188);
				}
				else
				{
					drawStringCenter("Return to default sound settings?", 480, 188);
				}
			}
			else if (japan)
			{
				drawStringCenter("全設定を初期値に戻しますか？", 480, 188);
			}
			else
			{
				drawStringCenter("Return all settings to default?", 480, 188);
			}
			for (int num11 = 0; num11 < 2; num11++)
			{
				int num12 = 100;
				if (num11 == app.selAsk && shared_data.sys_save[31] != 0)
				{
					num12 = icade_col_par_get();
				}
				draw_menu_icon_button(app, 198 + num11, 280 + num11 * 300, 260, 100, 12 + num11, num12, 0, 0, 0, 0);
			}
		}
	}

	/// <summary>
	/// Backing out is two-level. With no dialog open it commits the settings (data_idx_save over
	/// sys_save), applies vibration, text speed and scr_flg[140], resets the selection state and
	/// pops the menu. With the dialog open it only closes the dialog.
	/// </summary>
	private void menu_option_ret(GameLib app)
	{
		if (app.selSubMnu == 0)
		{
			data_idx_save(app, shared_data.sys_save, 0, 0, 256);
			vib_time_set(app, 99);
			txt_spd_chg(app);
			app.scr_flg[140] = shared_data.sys_save[25];
			app.chrMakChk = true;
			sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
			app.sub_cock_draw_cancel_flg = 0;
			app.menu_title_mode = 0;
			if (japan)
			{
				app.menu_title = "SYSTEM";
			}
			else
			{
				app.menu_title = "System";
			}
			app.selGrp = 0;
			app.selOpt = 0;
			app.genCnt = 0;
			kill_menu();
		}
		else
		{
			app.selSubMnu = 0;
		}
	}

	/// <summary>
	/// selEqu and genCnt are reused here as the x and y offsets of the movable key image, seeded
	/// from key_disp_ofs[0]. From the title the screen runs as a sub menu flag instead of being
	/// pushed with add_menu.
	/// </summary>
	private void menu_setting_init(GameLib app)
	{
		app.selAsk = 0;
		app.genFlg = 0;
		app.selEqu = shared_data.key_disp_ofs[0].ofsX;
		app.genCnt = shared_data.key_disp_ofs[0].ofsY;
		if (app.title_jump != 0)
		{
			app.sub_menu_flg = 1;
		}
		else
		{
			add_menu(menu_setting_ctrl, menu_setting_draw, menu_setting_ret);
		}
	}

	private void menu_setting_ctrl(GameLib app)
	{
		byte b = 0;
		// b2 = 14 and num = 370 are the base x and y of the key image. These values must match the
		// 14 and 370 used in menu_setting_draw.
		byte b2 = 14;
		int num = 370;
		if (app.menu_act_time == 0 && app.title_menu_end_flg == 0 && (app.selGrp != 0 || app.title_jump != 0))
		{
			// Touching a button selects it. In key mode a different button is only selected, with
			// a sound. In touch mode, or when the touched button is already selected, b = 1
			// confirms it in the same frame.
			if ((app.joyCnt & 0x4C9L) == 0L && (shared_data.joyTrg & 0x3000) != 0L)
			{
				int num2 = get_sc_key_idx(shared_data.joyTrg & 0x3000);
				if (num2 != app.selAsk)
				{
					app.selAsk = (byte)num2;
					if (touch_mode == 0)
					{
						snd_req_sub(app, 15, 1);
					}
					else
					{
						b = 1;
					}
				}
				else
				{
					b = 1;
				}
			}
			// While dragging, the image is centred on the touch point. Its size is scaled by 120%
			// when sys_save[28] == 2, matching the draw scale.
			if ((shared_data.joy & 0x8000000000000L) != 0L)
			{
				int num3 = get_sys_image_size(2, 0);
				int num4 = get_sys_image_size(2, 1);
				if (shared_data.sys_save[28] == 2)
				{
					num3 = num3 * 120 / 100;
					num4 = num4 * 120 / 100;
				}
				app.selEqu = shared_data.analog_gage_x_w[1] - num3 / 2 - b2 - screen_ofx + disp_size_ofs;
				app.genCnt = shared_data.analog_gage_y_w[1] - num4 / 2 - num;
				// Clamping keeps the image within x 0..470 and y 128..640, the panel drawn by
				// menu_setting_draw. For example, with height 100 and touch y 100, genCnt = 100 -
				// 50 - 370 = -320. Then 370 - 320 = 50 < 128, so genCnt becomes -242.
				if (b2 + app.selEqu < 0)
				{
					app.selEqu = 0 - b2;
				}
				else if (b2 + app.selEqu + num3 > 470)
				{
					app.selEqu = 470 - b2 - num3;
				}
				if (num + app.genCnt < 128)
				{
					app.genCnt = 128 - num;
				}
				else if (num + app.genCnt + num4 > 640)
				{
					app.genCnt = 640 - num - num4;
				}
			}
			else if ((shared_data.joyTrg & 0x400) != 0L || b == 1)
			{
				snd_req_sub(app, 16, 1);
				// OK (selAsk 0) from the title applies and saves the position at once. Otherwise
				// it sets genFlg so that menu_setting_ret applies and saves it. Reset returns the
				// image to offset 0,0, or at the 120% scale to the y that puts its bottom at 640.
				if (app.selAsk == 0)
				{
					app.genFlg = 1;
					if (app.title_jump != 0)
					{
						app.genFlg = 0;
						app.sub_menu_flg = 0;
						key_pos_chg(app.selEqu, app.genCnt);
						key_pos_save(app, app.selEqu, app.genCnt);
					}
					else
					{
						menu_setting_ret(app);
					}
				}
				else
				{
					app.selEqu = 0;
					app.genCnt = 0;
					if (shared_data.sys_save[28] == 2)
					{
						app.genCnt = 640 - (370 + get_sys_image_size(2, 1) * 120 / 100);
					}
				}
			}
			else if ((app.joyCnt & 9) != 0)
			{
				snd_req_sub(app, 15, 1);
				// Pressing the direction bits flips selAsk between 0 and 1 through the & 1 mask.
				int num5 = ++app.selAsk;
				num5 &= 1;
				app.selAsk = (byte)num5;
			}
		}
		// On the title path, once the close delay has run, control passes to menu_option_ctrl. A
		// back press clears the offsets without saving. A flick, allowed only when sys_save[29] ==
		// 0, starts the delayed close instead.
		if (app.title_jump != 0 && app.menu_act_time == 0)
		{
			if (app.title_menu_end_flg != 0)
			{
				app.sub_menu_flg = 0;
				app.genFlg = 0;
				app.genCnt = 0;
				menu_option_ctrl(app);
			}
			else if ((shared_data.joyTrg & 0x100) != 0L || (shared_data.sys_save[29] == 0 && flick_chk(50, 0 - screen_ofx, 0, screen_width, 180, 0 - screen_ofx, 0, screen_width, 100) == 3))
			{
				if ((shared_data.joyTrg & 0x100) == 0L)
				{
					snd_req_sub(app, 15, 1);
					app.menu_act_time = 5;
					app.title_menu_end_flg = 1;
				}
				else
				{
					snd_req_sub(app, 15, 1);
					app.genFlg = 0;
					app.genCnt = 0;
					app.sub_menu_flg = 0;
				}
			}
		}
	}

	private void menu_setting_draw(GameLib app)
	{
		string[] array = new string[2] { "O K", "RESET" };
		string[] array2 = new string[2] { "Confirm", "Reset" };
		// The panel's bounds (width 470, height 512 from y = 128) are the same limits
		// menu_setting_ctrl clamps the image to. The whole panel is registered as region 51 for
		// dragging.
		fillRectRGB(0 - disp_size_ofs, 128, 470, 512, -1291911168, 0, 1);
		int px = 14 + app.selEqu - disp_size_ofs;
		int py = 370 + app.genCnt;
		int num = 100;
		if (shared_data.sys_save[28] == 2)
		{
			num = num * 120 / 100;
		}
		// The scale percentage passed to SprReq must match the 120% size used for clamping in
		// menu_setting_ctrl.
		SprReq(shared_data.sys_tex_font[2], px, py, -1, -1, -1, -1, 0, 0, num, num, 0, -1, 0);
		sys_key_req(51, 0 - disp_size_ofs, 128, 470, 512, 1, 2);
		__setColor(app, 16777215);
		if (japan)
		{
			_drawString("赤色のエリア内であれば", 493, 138);
			_drawString("キーの位置を自由に配置できます。", 493, 162);
		}
		else
		{
			_drawString("Buttons can be set anywhere within the red area.", 493, 138);
		}
		// The two buttons are placed at y = 464 and y = 544, and the lit one follows selAsk when
		// sys_save[31] is set.
		for (int i = 0; i < 2; i++)
		{
			int num2 = 583;
			int num3 = 464 + i * 80;
			short sel = 32;
			byte b = 1;
			__setColor(app, 16777215);
			if (i == app.selAsk && shared_data.sys_save[31] != 0)
			{
				sel = 8256;
				__setColor(app, 16776960);
				setHutiColor(app, 0);
				b |= 4;
			}
			draw_win_cur_area(app, num2, num3, 340, 64, sel, 12 + i);
			if (japan)
			{
				drawString_sub(app, array[i], num2 + 170, num3 + 14, b);
			}
			else
			{
				drawString_sub(app, array2[i], num2 + 170, num3 + 14, b);
			}
		}
	}

	/// <summary>
	/// The key position is committed only if OK set genFlg, so any other exit discards the edited
	/// position. The shared fields are cleared because other menus reuse them.
	/// </summary>
	private void menu_setting_ret(GameLib app)
	{
		if (app.genFlg != 0)
		{
			key_pos_chg(app.selEqu, app.genCnt);
			key_pos_save(app, app.selEqu, app.genCnt);
		}
		app.genFlg = 0;
		app.genCnt = 0;
		app.selEqu = 0;
		kill_menu();
	}

	/// <summary>
	/// From the in-game menu this pushes the help handlers. From the title it switches gamPha to 18
	/// and starts with menu_act_time at -5. Both paths request a resource unload and start on the
	/// topic list (sys_menu_pha 0).
	/// </summary>
	private void menu_help_init(GameLib app)
	{
		app.sftKeyChg = 3;
		app.sftKeyChg2 = 0;
		app.help_sub_idx = 0;
		app.help_idx = 0;
		app.help_idx_sta = 0;
		app.selGrp = 3;
		GSYS.res_unload_req_flg = 1;
		if (app.title_jump == 0)
		{
			add_menu(menu_help_ctrl, menu_help_draw, menu_help_ret);
			app.sub_cock_draw_cancel_flg = 1;
		}
		else
		{
			app.sftKeyChg2 = 31;
			shared_data.gamPha = 18;
			app.menu_act_time = -5;
			app.sftKeyChg = 0;
		}
		sel_ctrl_sub_init(app, 2, app.help_sub_idx, 8, 2, 1);
		app.sys_menu_pha = 0;
		app.help_idx_ana_y = -1;
		app.genCnt = 0;
		app.menu_title_mode = 0;
		if (japan)
		{
			app.menu_title = "HELP";
		}
		else
		{
			app.menu_title = "Help";
		}
	}

	/// <summary>
	/// Phase 0 picks a topic and phase 1 scrolls its text. help_idx_sta is a pixel offset at 24
	/// pixels per line with 14 lines visible (336 pixels), so the maximum offset is (lines - 14) *
	/// 24.
	/// </summary>
	private void menu_help_ctrl(GameLib app)
	{
		byte b = 0;
		byte b2 = 0;
		if (app.menu_act_time == 0 && app.title_menu_end_flg == 0 && (app.selGrp != 0 || app.title_jump != 0))
		{
			if (app.sys_menu_pha == 0)
			{
				if ((app.joyCnt & 0x4C9L) == 0L && (shared_data.joyTrg & 0x3FF000L) != 0L)
				{
					int num = get_sc_key_idx(shared_data.joyTrg & 0x3FF000L);
					if (num == app.help_sub_idx)
					{
						b2 = 1;
					}
					else
					{
						if (touch_mode == 0)
						{
							snd_req_sub(app, 15, 1);
							b = 1;
						}
						else
						{
							b2 = 1;
						}
						app.help_sub_idx = (sbyte)num;
						sel_ctrl_sub_init(app, 2, app.help_sub_idx, 8, 2, 1);
					}
				}
				if (b == 0)
				{
					if ((shared_data.joyTrg & 0x400) != 0L || b2 != 0)
					{
						snd_req_sub(app, 16, 1);
						app.sys_menu_pha = 1;
						app.help_idx = 0;
						app.help_idx_sta = 0;
						// Each topic range loads its own image set into slot 40. The back path
						// deletes slot 40 with image_delete before returning to the list.
						if (app.help_sub_idx == 0)
						{
							image_ptn_set_name(app, "set", 40, help03_ptn, 990, 4, 120);
						}
						else if (app.help_sub_idx >= 1 && app.help_sub_idx <= 3)
						{
							image_ptn_setE(app, "set", 40, help03_ptn, 1050, 12, 120);
						}
						else if (app.help_sub_idx >= 4 && app.help_sub_idx <= 5)
						{
							image_ptn_setE(app, "set", 40, help03_ptn, 1110, 13, 120);
						}
						else
						{
							image_ptn_set_name(app, "set", 40, help03_ptn, 1170, 14, 120);
						}
					}
					else
					{
						app.help_sub_idx = (sbyte)sel_ctrl(app);
					}
				}
			}
			else
			{
				// num3 is the topic's line count. For example, 20 lines allow scrolling up to (20
				// - 14) * 24 = 144.
				int num2 = 0;
				int num3;
				if (japan)
				{
					num3 = help[app.help_sub_idx].Length;
				}
				else
				{
					num3 = e_help[app.help_sub_idx].Length;
				}
				if ((app.joyCnt & 0x4C9L) == 0L)
				{
					if ((shared_data.joyTrg & 0x10000) != 0L)
					{
						num2 = 1;
					}
					else if ((shared_data.joyTrg & 0x20000) != 0L)
					{
						num2 = 2;
					}
					else if ((app.joyCnt & 0x100000000000L) != 0L)
					{
						num2 = 3;
					}
					else if ((app.joyCnt & 0x200000000000L) != 0L)
					{
						num2 = 4;
					}
				}
				if ((shared_data.joy & 0x8000000000000L) != 0L)
				{
					// Drag scrolling stores an anchor on the first frame and then offsets by how
					// far the touch has moved from it. When the offset is clamped, the anchor is
					// reset so that reversing direction responds immediately.
					if (app.help_idx_ana_y == -1)
					{
						app.help_idx_ana_y = (short)shared_data.analog_gage_y_w[1];
						app.help_idx_sta_bk = app.help_idx_sta;
					}
					else
					{
						app.help_idx_sta = (short)(app.help_idx_sta_bk + (app.help_idx_ana_y - shared_data.analog_gage_y_w[1]));
						if (app.help_idx_sta < 0)
						{
							app.help_idx_sta = 0;
							app.help_idx_sta_bk = app.help_idx_sta;
							app.help_idx_ana_y = (short)shared_data.analog_gage_y_w[1];
						}
						else if (app.help_idx_sta > (num3 - 14) * 24)
						{
							app.help_idx_sta = (short)((num3 - 14) * 24);
							app.help_idx_sta_bk = app.help_idx_sta;
							app.help_idx_ana_y = (short)shared_data.analog_gage_y_w[1];
						}
					}
				}
				else
				{
					app.help_idx_ana_y = -1;
					if ((shared_data.joy & 0x10000000000000L) != 0L)
					{
						int help_idx_ana_y = get_analog_item_bar_cur_pos(app, 216, 317, 0, 2);
						// The scroll bar position (0..317) is first scaled to 0..65535 and then to
						// the offset range. For 20 lines, a bar at 317 gives 65535 and an offset
						// of 144.
						int num5 = help_idx_ana_y * 65535 / 317;
						app.help_idx_sta = (short)((num3 - 14) * 24 * num5 / 65535);
					}
					else if ((app.joyCnt & 1) != 0L || num2 == 3)
					{
						// Held line scrolling accelerates, since genCnt grows by 2 per frame up to
						// 28, making the step 6*genCnt up to 168 pixels. Pressing up at the top
						// wraps to the bottom. genCnt is reset at 756 once no hold bits remain.
						app.genCnt += 2;
						if (app.genCnt > 28)
						{
							app.genCnt = 28;
						}
						if (app.help_idx_sta > 0)
						{
							app.help_idx_sta -= (short)(6 * app.genCnt);
							if (app.help_idx_sta < 0)
							{
								app.help_idx_sta = 0;
							}
						}
						else
						{
							app.help_idx_sta = (short)((num3 - 14) * 24);
							if (app.help_idx_sta < 0)
							{
								app.help_idx_sta = 0;
							}
						}
					}
					else if ((app.joyCnt & 8) != 0L || num2 == 4)
					{
						app.genCnt += 2;
						if (app.genCnt > 28)
						{
							app.genCnt = 28;
						}
						// Scrolling down when exactly at the bottom wraps back to the top.
						// Otherwise the offset is clamped so the last line ends the view.
						if (app.help_idx_sta + 336 == num3 * 24)
						{
							app.help_idx_sta = 0;
						}
						else
						{
							app.help_idx_sta += (short)(6 * app.genCnt);
							if (app.help_idx_sta + 336 > num3 * 24)
							{
								app.help_idx_sta = (short)(num3 * 24 - 336);
							}
						}
					}
					else if ((app.joyCnt & 0x80) != 0L || num2 == 1)
					{
						if (app.help_idx_sta > 0)
						{
							// A page step is 168 pixels, or 7 lines, which is half the visible
							// height.
							app.help_idx_sta -= 168;
							if (app.help_idx_sta < 0)
							{
								app.help_idx_sta = 0;
							}
						}
						else
						{
							app.help_idx_sta = (short)((num3 - 14) * 24);
							if (app.help_idx_sta < 0)
							{
								app.help_idx_sta = 0;
							}
						}
					}
					else if ((app.joyCnt & 0x40) != 0L || num2 == 2)
					{
						if (app.help_idx_sta + 336 == num3 * 24)
						{
							app.help_idx_sta = 0;
						}
						else
						{
							app.help_idx_sta += 168;
							if (app.help_idx_sta + 336 > num3 * 24)
							{
								app.help_idx_sta = (short)(num3 * 24 - 336);
							}
						}
					}
					if ((shared_data.joy & 9) == 0L)
					{
						app.genCnt = 0;
					}
				}
			}
		}
		if (app.title_jump != 0 && app.menu_act_time == 0)
		{
			if (app.title_menu_end_flg != 0)
			{
				// Leaving help on the title path restores the saved game phase and BGM and
				// reinitialises the system list selector. It then clears title_jump so the next
				// frame runs the normal menu.
				shared_data.gamPha = app.bk_gamPha;
				bgm_req(app, app.bk_bgm);
				app.sftKeyChg = 3;
				app.sftKeyChg2 = 0;
				shared_data.not_flip_cnt = 1;
				if (app.title_jump != 0)
				{
					app.sftKeyChg2 = 0;
					app.sftKeyChg2 = 7;
				}
				sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
				app.title_jump = 0;
				app.sys_menu_pha = 0;
				app.title_menu_end_flg = 0;
				GSYS.res_unload_req_flg = 1;
			}
			else if ((shared_data.joyTrg & 0x100) != 0L || (shared_data.sys_save[29] == 0 && flick_chk(50, 0 - screen_ofx, 0, screen_width, 180, 0 - screen_ofx, 0, screen_width, 100) == 3))
			{
				snd_req_sub(app, 15, 1);
				// In the text phase a back press only returns to the topic list and frees the
				// image. A flick, or a back press on the list, starts the delayed close.
				if (app.sys_menu_pha == 0 || (shared_data.joyTrg & 0x100) == 0L)
				{
					app.menu_act_time = 5;
					app.title_menu_end_flg = 1;
					app.sftKeyChg = 0;
				}
				else
				{
					image_delete(app, 40);
					app.sys_menu_pha = 0;
				}
			}
		}
	}
}
