public partial class gameSystem
{
	private void gctrl_map_png_set(gameSystem.GameLib app, int map_no, int pla_no)
	{
		// Clears the zoom warnings and arms the save wait before the attribute table is rebuilt.
		// Horizontal and vertical scroll looping is switched on only for map 0; gctrl_scroll_map
		// reads scr_loop_flg to decide between wrapping and clamping.
		this.zoom_warning_up = 0;
		this.zoom_warning_down = 0;
		this.game_q_save_wait = 3L;
		app.scr_loop_flg = 0;
		if (map_no == 0)
		{
			app.scr_loop_flg = 1;
		}
		// The 3gs flag is forced to 0 and the colour flag is set to 2 for the duration of the
		// load. Both are put back at the end of the method, so any early exit added here must
		// restore them too.
		int savedFlag3gs = (int)shared_data.sys_flag_3gs;
		shared_data.sys_flag_3gs = 0;
		shared_data.sys_spc_col_flg = 2;
		this.kumo_stop = (this.mini_map_wait = 0);
		int fileIdx = this.map_file_tbl_idx_get(app, map_no, pla_no);
		int pngOfs = 0;
		app.map_png_num = (sbyte)fileIdx;
		Iimage_free(50);
		// Gives the order in which attribute codes are handed part indices, so each attribute's
		// parts form one contiguous run. The order is 23 first, then 0, 2, 21 and so on, and -1
		// ends the list.
		int[] attrOrder = new int[]
		{
			23,
			0,
			2,
			21,
			3,
			4,
			5,
			6,
			7,
			1,
			20,
			22,
			8,
			9,
			10,
			11,
			12,
			13,
			14,
			15,
			16,
			17,
			18,
			19,
			-1
		};
		int atrSize = 0;
		// If the attribute file is not cached (cashNo is -1), atrBuff stays null and every chgWlk
		// slot stays -1. The remap loop then finds nothing, and only the fallbacks below fill
		// atrWlk.
		int cashNo = this.file_cash_set(this.map_atr_file_table[fileIdx][0]);
		sbyte[] atrBuff = null;
		if (cashNo != -1)
		{
			atrSize = this.file_cash_size_get(cashNo);
			atrBuff = this.file_cash_buff_get(cashNo);
		}
		app.chgWlkCnt = 0;
		// Clears all 600 slots and copies attribute bytes from offset 123 of the file into chgWlk
		// as unsigned 0..255 values. Copying stops at 600 entries or at the end of the file,
		// whichever comes first.
		for (int i = 0; i < 600; i++)
		{
			app.atrWlk[i] = 0;
			app.atrWlkCnt[i] = 0;
			app.chgWlk[i] = -1;
			if (cashNo != -1 && i < atrSize - 123)
			{
				app.chgWlk[(int)app.chgWlkCnt] = (short)((int)atrBuff[i + 123] & 255);
				app.chgWlkCnt += 1;
			}
		}
		int partIdx = 0;
		int orderIdx = 0;
		// Replaces each chgWlk code equal to attr, or to attr+34, with the next sequential part
		// index, tagged with bit 15. A code of attr+34 is also tagged with bit 14. Bit 15 makes
		// the entry negative as a short, so later attributes in the order can no longer match it.
		while (attrOrder[orderIdx] != -1)
		{
			int attr = attrOrder[orderIdx];
			// Example with file codes [0,23,57,2]. Attr 23 maps slot 1 to 0 and slot 2, holding 57
			// = 23+34, to 1|16384. Attr 0 then maps slot 0 to 2, and attr 2 maps slot 3 to 3.
			int attrAlt = attr + 34;
			int hitCnt = 0;
			int firstIdx = -1;
			app.atrWlk[attr] = 0;
			app.atrWlkCnt[attr] = 0;
			for (int j = 0; j < 600; j++)
			{
				if ((int)app.chgWlk[j] == attr || (int)app.chgWlk[j] == attrAlt)
				{
					// Attribute 1 is processed before 20 in the order. If attribute 1 had no
					// entries, atrWlk[1] instead receives the first index given to attribute 20.
					if (attr == 20 && app.atrWlk[1] == 0 && partIdx > 0)
					{
						app.atrWlk[1] = (short)partIdx;
					}
					if (firstIdx == -1)
					{
						firstIdx = partIdx;
					}
					if ((int)app.chgWlk[j] == attrAlt)
					{
						app.chgWlk[j] = (short)(partIdx | 32768 | 16384);
					}
					else
					{
						app.chgWlk[j] = (short)(partIdx | 32768);
					}
					partIdx++;
					hitCnt++;
				}
			}
			if (hitCnt > 0)
			{
				// Attribute 23 stores its start in atrWlkStiStart and one past its last index in
				// atrWlk. Every other attribute stores its last index, so with the example above
				// atrWlk[23] is 2 and atrWlk[0] is 2.
				switch (attr)
				{
				case 23:
					app.atrWlkStiStart = (short)firstIdx;
					app.atrWlk[attr] = (short)partIdx;
					break;
				default:
					app.atrWlk[attr] = (short)(partIdx - 1);
					break;
				}
				app.atrWlkCnt[attr] = (short)hitCnt;
			}
			else
			{
				// When attribute 22 has no entries, firstIdx is still -1 here. It therefore takes
				// the next unused index, which the 8..19 fill below uses as its starting point.
				if (attr == 22)
				{
					if (firstIdx != -1)
					{
						app.atrWlk[attr] = (short)firstIdx;
					}
					else
					{
						app.atrWlk[attr] = (short)partIdx;
					}
				}
			}
			orderIdx++;
		}
		// Fallback chain for attributes missing from the file. 21 takes atrWlk[3]-1, then
		// atrWlk[7], then 599. 20 takes 7, then 21. 1 takes 20, unless that is 599, in which case
		// it takes 0. 2 takes 1. The order matters because each step reads the results of the ones
		// before it.
		if ((int)app.atrWlk[21] == 0)
		{
			app.atrWlk[21] = (short)((int)app.atrWlk[3] - 1);
			if ((int)app.atrWlk[21] <= 0)
			{
				app.atrWlk[21] = app.atrWlk[7];
				if ((int)app.atrWlk[21] == 0)
				{
					app.atrWlk[21] = 599;
				}
			}
		}
		if ((int)app.atrWlk[20] == 0)
		{
			app.atrWlk[20] = app.atrWlk[7];
			if ((int)app.atrWlk[20] == 0)
			{
				app.atrWlk[20] = app.atrWlk[21];
			}
		}
		if ((int)app.atrWlk[1] == 0)
		{
			app.atrWlk[1] = app.atrWlk[20];
			if ((int)app.atrWlk[1] == 599)
			{
				app.atrWlk[1] = app.atrWlk[0];
			}
		}
		if ((int)app.atrWlk[2] == 0)
		{
			app.atrWlk[2] = app.atrWlk[1];
		}
		// Drops the bit 15 tag once all attributes are assigned. Remapped entries keep their part
		// index, plus bit 14 for the +34 variants; untouched entries stay -1.
		for (int k = 0; k < 600; k++)
		{
			if ((int)app.chgWlk[k] != -1 && ((int)app.chgWlk[k] & 32768) != 0)
			{
				app.chgWlk[k] = (short)((int)app.chgWlk[k] & -32769);
			}
		}
		// Only when the end index of 12 is above that of 15 do the empty entries among 12..15 take
		// the largest end index of the four.
		if ((int)app.atrWlk[12] > (int)app.atrWlk[15])
		{
			short maxVal = -1;
			for (short n = 12; n <= 15; n += 1)
			{
				if ((int)maxVal < (int)app.atrWlk[(int)n])
				{
					maxVal = app.atrWlk[(int)n];
				}
			}
			for (short n = 12; n <= 15; n += 1)
			{
				if ((int)app.atrWlk[(int)n] == 0)
				{
					app.atrWlk[(int)n] = maxVal;
				}
			}
		}
		// Any of 8..19 still at 0 inherits the previous nonzero entry. The first one falls back to
		// atrWlk[22]+1.
		short prevVal = (short)((int)app.atrWlk[22] + 1);
		for (short n = 8; n <= 19; n += 1)
		{
			if ((int)app.atrWlk[(int)n] == 0)
			{
				app.atrWlk[(int)n] = prevVal;
			}
			else
			{
				prevVal = app.atrWlk[(int)n];
			}
		}
		// Sums the hit counts of each group of four attributes: 8..11, 12..15 and 16..19.
		app.atrCnt_hedge_hit = app.atrWlkCnt[8] + app.atrWlkCnt[9] + app.atrWlkCnt[10] + app.atrWlkCnt[11];
		app.atrCnt_L_hit = app.atrWlkCnt[12] + app.atrWlkCnt[13] + app.atrWlkCnt[14] + app.atrWlkCnt[15];
		app.atrCnt_blk_hit = app.atrWlkCnt[16] + app.atrWlkCnt[17] + app.atrWlkCnt[18] + app.atrWlkCnt[19];
		Iimage_free(51);
		// Table column 2 is loaded into image slot 51 and column 1 into slot 50. Slot 50 was freed
		// before the table was parsed.
		this.image_set_png(app, this.map_atr_file_table[fileIdx][2 + pngOfs], 51);
		this.image_set_png(app, this.map_atr_file_table[fileIdx][1 + pngOfs], 50);
		app.map_haba = 17;
		shared_data.sys_flag_3gs = (short)savedFlag3gs;
		shared_data.sys_spc_col_flg = 0;
	}

	private void gctrl_scroll_map(gameSystem.GameLib app, int xpos, int ypos, int sofsx, int sofsy, int ssizex, int ssizey, int mode)
	{
		int oldScrX;
		// Mode 0 with scr_flg[13] set follows view_x/view_y directly. The result is clamped only
		// on the side the view moved toward.
		if (mode == 0 && (int)app.scr_flg[13] != 0)
		{
			oldScrX = app.scr_now_x;
			int diffX = app.view_x - app.scr_now_x;
			if (diffX > 0)
			{
				app.scr_now_x = app.view_x;
				if (app.scr_now_x > app.scr_max_x - app.scr_put_dot_size_x)
				{
					app.scr_now_x = app.scr_max_x - app.scr_put_dot_size_x;
				}
			}
			else
			{
				if (diffX < 0)
				{
					app.scr_now_x = app.view_x;
					if (app.scr_now_x < app.scr_min_x)
					{
						app.scr_now_x = app.scr_min_x;
					}
				}
			}
			int diffY = app.view_y - app.scr_now_y;
			if (diffY > 0)
			{
				app.scr_now_y = app.view_y;
				if (app.scr_now_y > app.scr_max_y - app.scr_put_dot_size_y)
				{
					app.scr_now_y = app.scr_max_y - app.scr_put_dot_size_y;
				}
			}
			else
			{
				if (diffY < 0)
				{
					app.scr_now_y = app.view_y;
					if (app.scr_now_y < app.scr_min_y)
					{
						app.scr_now_y = app.scr_min_y;
					}
				}
			}
		}
		else
		{
			oldScrX = app.scr_now_x;
			// Otherwise the view is centred on the target, with +30 being half a 60-pixel cell.
			app.scr_now_x = xpos - app.scr_put_dot_size_x / 2 + 30;
			app.scr_now_y = ypos - app.scr_put_dot_size_y / 2 + 30;
			int wrapFlg = 0;
			int wrapMargin = 600;
			int plyX = (int)app.gchr_x[(int)app.plyIdx];
			int plyY = (int)app.gchr_y[(int)app.plyIdx];
			// On looping maps a player within 600 pixels of an edge is mirrored to the same depth
			// inside the opposite margin. For example, with min 0, max 6000 and plyX 500, over is
			// 100 and plyX becomes 5300. Bit 1 or 4 marks an X wrap and bit 2 or 8 a Y wrap.
			// Non-looping maps clamp scr_now instead.
			if (app.scr_loop_flg != 0)
			{
				if (plyX < app.scr_min_x + wrapMargin)
				{
					int over = app.scr_min_x + wrapMargin - plyX;
					plyX = app.scr_max_x - wrapMargin - over;
					wrapFlg |= 1;
				}
				else
				{
					if (plyX > app.scr_max_x - wrapMargin)
					{
						int over = plyX - (app.scr_max_x - wrapMargin);
						plyX = app.scr_min_x + wrapMargin + over;
						wrapFlg |= 4;
					}
				}
			}
			else
			{
				if (app.scr_now_x < app.scr_min_x)
				{
					app.scr_now_x = app.scr_min_x;
				}
				else
				{
					if (app.scr_now_x + app.scr_put_dot_size_x >= app.scr_max_x)
					{
						app.scr_now_x = app.scr_max_x - app.scr_put_dot_size_x;
					}
				}
			}
			if (app.scr_loop_flg != 0)
			{
				if (plyY < app.scr_min_y + wrapMargin)
				{
					int over = app.scr_min_y + wrapMargin - plyY;
					plyY = app.scr_max_y - wrapMargin - over;
					wrapFlg |= 2;
				}
				else
				{
					if (plyY > app.scr_max_y - wrapMargin)
					{
						int over = plyY - (app.scr_max_y - wrapMargin);
						plyY = app.scr_min_y + wrapMargin + over;
						wrapFlg |= 8;
					}
				}
			}
			else
			{
				if (app.scr_now_y < app.scr_min_y)
				{
					app.scr_now_y = app.scr_min_y;
				}
				else
				{
					if (app.scr_now_y + app.scr_put_dot_size_y >= app.scr_max_y)
					{
						app.scr_now_y = app.scr_max_y - app.scr_put_dot_size_y;
					}
				}
			}
			// After a wrap, the top-layer objects are shifted by the same offset the player moved.
			// The player is then warped to the mirrored position with its facing kept.
			if (wrapFlg != 0)
			{
				int ofsY;
				int ofsX = ofsY = 0;
				if ((wrapFlg & 5) != 0)
				{
					ofsX = plyX - (int)app.gchr_x[(int)app.plyIdx];
				}
				if ((wrapFlg & 10) != 0)
				{
					ofsY = plyY - (int)app.gchr_y[(int)app.plyIdx];
				}
				this.map_top_obj_ofs_add(app, ofsX, ofsY);
				this.gctrl_chara_worp(app, (int)app.plyIdx, (short)plyX, (short)plyY, (short)app.gchr_muki[(int)app.plyIdx]);
			}
		}
		// When the map is no wider than ssizex, the view origin is placed half the surplus before
		// scr_min_x, which centres the map. For example, a map 600 wide in a 900 view gives spaceX
		// -300, so scr_now_x = min - 150.
		int spaceX = app.scr_max_x - app.scr_min_x - ssizex;
		int spaceY = app.scr_max_y - app.scr_min_y - ssizey;
		if (spaceX <= 0)
		{
			spaceX /= 2;
			app.scr_now_x = app.scr_min_x + spaceX;
		}
		if (spaceY <= 0)
		{
			spaceY /= 2;
			app.scr_now_y = app.scr_min_y + spaceY;
		}
		// The top-object wind is reapplied only if the horizontal position actually changed. The
		// flag value minus 1 is passed through.
		if ((int)app.map_top_obj_wind_flg != 0 && oldScrX != app.scr_now_x)
		{
			this.map_top_obj_wind_set(app, (int)(app.map_top_obj_wind_flg - 1));
		}
		app.add_scr_x_work = 0;
		app.add_scr_y_work = 0;
		// A pending next_sroll_init discards the accumulated scroll offsets. Mode 1 and other
		// nonzero modes always discard them. map_rewrite_flg asks gctrl_scr_map_write to redraw.
		if ((int)app.next_sroll_init > 0)
		{
			app.add_scr_y = 0;
			app.add_scr_x = 0;
		}
		this.mini_map_posi = -1;
		if (mode != 0)
		{
			app.add_scr_x_work = 0;
			app.add_scr_y_work = 0;
			app.add_scr_x = 0;
			app.add_scr_y = 0;
		}
		app.map_rewrite_flg = 1;
	}

	private void gctrl_scroll_base_pos_get(gameSystem.GameLib app, int xpos, int ypos)
	{
		// Keeps a dead zone of half a cell around the screen centre and scrolls only by the part
		// of the distance beyond it. For example, with 60-pixel cells, centre 500 and xpos 550,
		// diff is 50, so scr_now_x moves by 50-30 = 20, then is clamped.
		int diff = xpos - (app.scr_now_x + app.scr_put_dot_size_x / 2);
		if (diff > app.map_cel_size / 2)
		{
			app.scr_now_x += diff - app.map_cel_size / 2;
			if (app.scr_now_x > app.scr_max_x - app.scr_put_dot_size_x)
			{
				app.scr_now_x = app.scr_max_x - app.scr_put_dot_size_x;
			}
		}
		if (diff < -(app.map_cel_size / 2))
		{
			app.scr_now_x += diff - -(app.map_cel_size / 2);
			if (app.scr_now_x < app.scr_min_x)
			{
				app.scr_now_x = app.scr_min_x;
			}
		}
		diff = ypos - (app.scr_now_y + app.scr_put_dot_size_y / 2);
		if (diff > app.map_cel_size / 2)
		{
			app.scr_now_y += diff - app.map_cel_size / 2;
			if (app.scr_now_y > app.scr_max_y - app.scr_put_dot_size_y)
			{
				app.scr_now_y = app.scr_max_y - app.scr_put_dot_size_y;
			}
		}
		if (diff < -(app.map_cel_size / 2))
		{
			app.scr_now_y += diff - -(app.map_cel_size / 2);
			if (app.scr_now_y < app.scr_min_y)
			{
				app.scr_now_y = app.scr_min_y;
			}
		}
	}

	private int gctrl_scroll_base_x_get(gameSystem.GameLib app, int xpos, int siz)
	{
		// Returns the origin that centres an object of width siz in the view. For example, a
		// 600-pixel view, siz 60 and xpos 1000 give 730. The upper clamp is tested first, so a
		// range narrower than the view yields max minus the view size, even if that is below min.
		int pos = xpos - (app.scr_put_dot_size_x - siz) / 2;
		if (pos > app.scr_max_x - app.scr_put_dot_size_x)
		{
			pos = app.scr_max_x - app.scr_put_dot_size_x;
		}
		else
		{
			if (pos < app.scr_min_x)
			{
				pos = app.scr_min_x;
			}
		}
		return pos;
	}

	private int gctrl_scroll_base_y_get(gameSystem.GameLib app, int ypos, int siz)
	{
		// Same centring and clamping as the X version, applied to the vertical axis.
		int pos = ypos - (app.scr_put_dot_size_y - siz) / 2;
		if (pos > app.scr_max_y - app.scr_put_dot_size_y)
		{
			pos = app.scr_max_y - app.scr_put_dot_size_y;
		}
		else
		{
			if (pos < app.scr_min_y)
			{
				pos = app.scr_min_y;
			}
		}
		return pos;
	}

	private void gctrl_scr_map_write(gameSystem.GameLib app, int xpos, int ypos, int put_mode)
	{
		if ((int)app.map_size_x != 0)
		{
			// Draws only when the mini map is requested (999), a rewrite is pending, or bit 0 of
			// cptDrw is set.
			if (put_mode == 999 || (int)app.map_rewrite_flg != 0 || ((int)app.cptDrw & 1) != 0)
			{
				if (put_mode == 0 || put_mode == 999)
				{
					int diffX;
					int diffY;
					int moveX = diffX = app.scr_now_x + app.add_scr_x - app.scr_x;
					int moveY = diffY = app.scr_now_y + app.add_scr_y - app.scr_y;
					if (moveX < 0)
					{
						moveX *= -1;
					}
					if (moveY < 0)
					{
						moveY *= -1;
					}
					// Snaps straight to the target when an init is pending (each call uses up one
					// positive count), when scr_x holds -9999, or when the view is more than 300
					// pixels away on either axis.
					if ((int)app.next_sroll_init != 0 || app.scr_x == -9999 || moveX > 300 || moveY > 300)
					{
						app.scr_x = app.scr_now_x + app.add_scr_x;
						app.scr_y = app.scr_now_y + app.add_scr_y;
						if ((int)app.next_sroll_init > 0)
						{
							app.next_sroll_init -= 1;
						}
					}
					else
					{
						// Otherwise the per-call step is capped. The cap is 15 pixels, raised to
						// 30 at top speed or with scr_flg[37], unless the player is warp-walking,
						// the scroll is locked or a pushed character is set. When following the
						// view, the cap of 600 exceeds the 300 snap distance, so the view lands on
						// the target in one call.
						int limit;
						if (put_mode == 0 && (int)app.scr_flg[13] != 0)
						{
							limit = 600;
						}
						else
						{
							limit = 15;
							if ((int)app.worpWalk == 0 && !this.Scr_lock_chk(app) && (int)app.pshChr == -1)
							{
								if (this.speed_max_chk(app) != 0 || (int)app.scr_flg[37] != 0)
								{
									limit = 30;
								}
							}
						}
						// add_scr_x_work counts against the cap. For example, 100 pixels left, cap
						// 15 and work 0 move scr_x by -15; within the cap, scr_x lands exactly on
						// the target.
						if (moveX + (int)app.add_scr_x_work <= limit)
						{
							app.scr_x = app.scr_now_x + app.add_scr_x;
						}
						else
						{
							if (moveX + (int)app.add_scr_x_work > limit)
							{
								moveX = limit - (int)app.add_scr_x_work;
							}
							if (diffX < 0)
							{
								moveX *= -1;
							}
							app.scr_x += moveX + (int)app.add_scr_x_work;
						}
						if (moveY + (int)app.add_scr_y_work <= limit)
						{
							app.scr_y = app.scr_now_y + app.add_scr_y;
						}
						else
						{
							if (moveY + (int)app.add_scr_y_work > limit)
							{
								moveY = limit - (int)app.add_scr_y_work;
							}
							if (diffY < 0)
							{
								moveY *= -1;
							}
							app.scr_y += moveY + (int)app.add_scr_y_work;
						}
					}
				}
				int shakeX = 0;
				int shakeY = 0;
				if (put_mode == 0 || put_mode == 1 || put_mode == 2)
				{
					// While effect 7 is running, a six-step offset cycle is taken from
					// shake_pos_tbl, indexed by elapsed effect time. Mode 0 first fills the screen
					// with colour 0 so the edges exposed by the shake offset are covered.
					if ((int)app.efe_draw_flg == 7 && (int)app.efe_draw_time > 1)
					{
						int shakeIdx = ((int)app.efe_draw_st_time - (int)app.efe_draw_time) % 6;
						shakeX = (int)this.shake_pos_tbl[shakeIdx][0];
						shakeY = (int)this.shake_pos_tbl[shakeIdx][1];
						if (put_mode == 0)
						{
							this.__setColor(app, 0);
							shared_data.fill_tex_no = -1;
							this._fillRect(-this.screen_ofx, 0, this.screen_width, this.screen_height);
						}
					}
				}
				this.gctrl_map_write(app, (int)app.map_rewrite_flg, xpos, ypos, app.scr_x + shakeX, app.scr_y + shakeY, (int)app.scr_put_size_x, (int)app.scr_put_size_y, put_mode);
			}
		}
	}

	private void gctrl_map_write(gameSystem.GameLib app, int mode, int wx, int wy, int sx, int sy, int sizex, int sizey, int put_mode)
	{
		int animTbl = 9999;
		int putSizeX = sizex;
		int outsideParts = 65535;
		if ((int)app.map_size_x != 0)
		{
			// From here on, sizex and sizey are end pixel positions, not cell counts. All map
			// cells are 60 pixels square.
			wx -= this.screen_ofx;
			sizex = wx + 60 * sizex;
			sizey = wy + 60 * sizey;
			int cellW = 60;
			int cellH = 60;
			int ofsX;
			// Gives a non-negative sub-cell offset for negative positions. For example, sx -70
			// gives 60 - 10 = 50, so the first column is 10 pixels wide.
			if (sx < 0)
			{
				ofsX = 60 - -sx % 60;
				ofsX %= 60;
			}
			else
			{
				ofsX = sx % 60;
			}
			if (ofsX != 0)
			{
				cellW = 60 - ofsX;
			}
			int ofsY;
			if (sy < 0)
			{
				ofsY = 60 - -sy % 60;
				ofsY %= 60;
			}
			else
			{
				ofsY = sy % 60;
			}
			if (ofsY != 0)
			{
				cellH = 60 - ofsY;
			}
			int firstCellH = cellH;
			// Floor division, so negative pixels map to the cell to their left. For example,
			// (-70-59)/60 gives -2.
			if (sx < 0)
			{
				sx = (sx - 59) / 60;
			}
			else
			{
				sx /= 60;
			}
			if (sy < 0)
			{
				sy = (sy - 59) / 60;
			}
			else
			{
				sy /= 60;
			}
			int startWy = wy;
			int startSy = sy;
			int startOfsY = ofsY;
			int minCx = app.scr_min_x / 60;
			int maxCx = app.scr_max_x / 60;
			int minCy = app.scr_min_y / 60;
			int maxCy = app.scr_max_y / 60;
			this.__setColor(app, 0);
			if (put_mode == 999)
			{
				sizex /= app.mini_map_zoom;
				sizey /= app.mini_map_zoom;
			}
			short saved3gs = (short)shared_data.sys_flag_3gs;
			// The mini map keeps the 3gs flag, normalised to 1, while every other mode draws with
			// it at 0. The saved value is restored after drawing.
			if (put_mode == 999)
			{
				if (saved3gs != 0)
				{
					shared_data.sys_flag_3gs = 1;
				}
				else
				{
					shared_data.sys_flag_3gs = 0;
				}
			}
			else
			{
				shared_data.sys_flag_3gs = 0;
				int pngIdx = this.gctrl_map_png_idx_get(app);
				// An animation table is used only when the PNG index is in range and its first
				// entry for this mode is not -1. Otherwise animTbl stays 9999 and no tiles
				// animate.
				if (pngIdx >= 0 && pngIdx < this.map_ani_ofs_tbl.Length && this.map_ani_ofs_tbl[pngIdx][put_mode][0][0] != -1)
				{
					animTbl = pngIdx;
				}
			}
			// Under zoom, the drawn area is widened by half the visible cell count on the left and
			// raised by 6 cells. This leaves no gaps at the edges of the scaled layer.
			if (this.layer_zoom[1] != 1f || (int)this.zoom_normal_flg != 0)
			{
				int extend = (putSizeX + 1) / 2;
				wx -= extend * 60;
				wy -= 360;
				sx -= extend;
				sy -= 6;
				sizex += extend * 60;
				sizey += 320;
				startWy = wy;
				startSy = sy;
			}
			if (put_mode == 0)
			{
				// The stop area under the player selects, from (area, parts) pairs, the tile drawn
				// outside the map bounds. With no match, 65535 is used, which leads to the
				// null-parts lookup.
				int stopArea = this.map_stop_area_chk(app, (int)app.gchr_x[(int)app.plyIdx], (int)app.gchr_y[(int)app.plyIdx]);
				for (int k = 0; k < this.map_over_ptn_tbl[(int)app.scr_hensu[299]].Length; k += 2)
				{
					if ((int)this.map_over_ptn_tbl[(int)app.scr_hensu[299]][k] == stopArea)
					{
						outsideParts = (int)this.map_over_ptn_tbl[(int)app.scr_hensu[299]][k + 1];
						break;
					}
				}
			}
			this.set_tex_pofs(0.5f);
			int px = wx;
			while (px < sizex)
			{
				// Each column restarts from the saved first-row position, offset and clipped
				// height.
				wy = startWy;
				sy = startSy;
				ofsY = startOfsY;
				cellH = firstCellH;
				int py = wy;
				while (py < sizey)
				{
					int parts;
					// Outside the scroll bounds, the overlay modes 1 and 2 draw nothing. The base
					// and mini-map modes draw the outside tile.
					if (sy < minCy || sy >= maxCy || sx < minCx || sx >= maxCx)
					{
						if (put_mode == 1 || put_mode == 2)
						{
							parts = -1;
						}
						else
						{
							parts = outsideParts;
						}
					}
					else
					{
						if (put_mode == 1 || put_mode == 2)
						{
							parts = (int)app.map_ex_data[sx][sy];
							if (parts != -1)
							{
								parts &= 255;
							}
						}
						else
						{
							parts = (int)app.map_data_put[sx][sy] & 65535;
						}
					}
					// 65535 means no tile and is replaced by the map's null part. If that part is
					// also 65535, mode 0 and the mini map draw with -1, and modes 1 and 2 skip the
					// cell.
					if (parts == 65535)
					{
						parts = (int)this.map_null_parts_idx_tbl[(int)app.null_parts_map_num] & 65535;
					}
					if (parts == 65535)
					{
						if (put_mode == 0)
						{
							this.drawImageMap(app, -1, px, py, ofsX, ofsY, cellW, cellH);
						}
						else
						{
							if (put_mode == 999)
							{
								this.drawImageMapSml(app, -1, px, py, ofsX, ofsY, cellW, cellH);
							}
						}
					}
					else
					{
						if (put_mode != 999 && animTbl != 9999)
						{
							// An entry holds the part, a wait, and alternate frames from index 2,
							// so frameCnt is the base frame plus the alternates. For example,
							// length 4, wait 8 and sysTim 20 give 2 % 3 = 2, so element 3 is used.
							// Frame 0 keeps the base tile and lets the search continue.
							for (int n = 0; n < this.map_ani_ofs_tbl[animTbl][put_mode].Length; n++)
							{
								int frameCnt = this.map_ani_ofs_tbl[animTbl][put_mode][n].Length - 2 + 1;
								int animParts = (int)this.map_ani_ofs_tbl[animTbl][put_mode][n][0];
								int animWait = (int)this.map_ani_ofs_tbl[animTbl][put_mode][n][1];
								if (animParts == parts)
								{
									int frame = (int)app.sysTim / animWait % frameCnt;
									if (frame != 0)
									{
										parts = (int)this.map_ani_ofs_tbl[animTbl][put_mode][n][2 + frame - 1];
										break;
									}
								}
							}
						}
						if (put_mode == 0)
						{
							this.drawImageMap(app, parts, px, py, ofsX, ofsY, cellW, cellH);
						}
						else
						{
							if (put_mode == 999)
							{
								this.drawImageMapSml(app, parts, px, py, ofsX, ofsY, cellW, cellH);
							}
							else
							{
								if (sx >= 0 && sy >= 0 && parts != -1)
								{
									// Overlay parts are split at the map's kabuse start times 17.
									// Mode 1 draws parts at or above it, and mode 2 draws those
									// below it.
									if (put_mode == 1 && parts >= (int)this.map_kabuse_start_tbl[(int)app.null_parts_map_num] * 17)
									{
										this.drawImageMapUP(app, parts, px, py, ofsX, ofsY, cellW, cellH);
									}
									else
									{
										if (put_mode == 2 && parts < (int)this.map_kabuse_start_tbl[(int)app.null_parts_map_num] * 17)
										{
											this.drawImageMapUP(app, parts, px, py, ofsX, ofsY, cellW, cellH);
										}
									}
								}
							}
						}
					}
					// Only the first row and column are partial. After that, cells are 60 pixels,
					// and the last one is trimmed to end at sizey or sizex.
					ofsY = 0;
					if (put_mode == 999)
					{
						// The mini map advances by cell/zoom screen pixels, and any overshoot is
						// scaled back by zoom into source pixels. For example, zoom 4 steps 15
						// pixels per cell.
						py += cellH / app.mini_map_zoom;
						cellH = 60;
						if (py + 60 / app.mini_map_zoom > sizey)
						{
							int over = py + 60 / app.mini_map_zoom - sizey;
							over *= app.mini_map_zoom;
							cellH -= over;
						}
					}
					else
					{
						py += cellH;
						cellH = 60;
						if (py + 60 > sizey)
						{
							int over = py + 60 - sizey;
							cellH -= over;
						}
					}
					sy++;
				}
				ofsX = 0;
				if (put_mode == 999)
				{
					px += cellW / app.mini_map_zoom;
					cellW = 60;
					if (px + 60 / app.mini_map_zoom > sizex)
					{
						int over = px + 60 / app.mini_map_zoom - sizex;
						over *= app.mini_map_zoom;
						cellW -= over;
					}
				}
				else
				{
					px += cellW;
					cellW = 60;
					if (px + 60 > sizex)
					{
						int over = px + 60 - sizex;
						cellW -= over;
					}
				}
				sx++;
			}
			this.set_tex_pofs(0f);
			if (put_mode == 0)
			{
				// Only the base layer flushes the sprite requests it queued while drawing.
				this.SprReqSort(0, shared_data.spr_req_cnt);
				this.SprReqTrans(0, shared_data.spr_req_cnt, 0);
			}
			shared_data.sys_flag_3gs = saved3gs;
		}
	}

	private void mini_map_write(gameSystem.GameLib app, int x, int y, int szx, int szy)
	{
		// A nonzero scr_hensu[290] suppresses the mini map.
		if (app.scr_hensu[290] != 0)
		{
			return;
		}
		// All scroll state is saved here and restored at the end, because the mini map reuses the
		// main scroll and draw routines with a different view size.
		int scr_put_size_x = app.scr_put_size_x;
		int scr_put_size_y = app.scr_put_size_y;
		int ofs_x0 = app.v2_scr_ofs_x[0];
		int ofs_y0 = app.v2_scr_ofs_y[0];
		int ofs_x1 = app.v2_scr_ofs_x[1];
		int ofs_y1 = app.v2_scr_ofs_y[1];
		int next_sroll_init = app.next_sroll_init;
		int scr_view_x = app.view_x;
		int scr_view_y = app.view_y;
		int scr_now_x = app.scr_now_x;
		int scr_now_y = app.scr_now_y;
		int scr_put_dot_size_x = app.scr_put_dot_size_x;
		int scr_put_dot_size_y = app.scr_put_dot_size_y;
		int scr_max_x = app.scr_max_x;
		int scr_max_y = app.scr_max_y;
		int scr_min_x = app.scr_min_x;
		int scr_min_y = app.scr_min_y;
		int add_scr_x = app.add_scr_x;
		int add_scr_y = app.add_scr_y;
		int add_scr_x_work = app.add_scr_x_work;
		int add_scr_y_work = app.add_scr_y_work;
		int scr_x = app.scr_x;
		int scr_y = app.scr_y;
		app.scr_put_size_x = (short)szx;
		app.scr_put_size_y = (short)szy;
		app.scr_put_dot_size_x = szx * 60;
		app.scr_put_dot_size_y = szy * 60;
		app.add_scr_y = (app.add_scr_x = (int)(app.add_scr_y_work = (app.add_scr_x_work = 0)));
		// Centres the szx by szy cell view on the v2_scr_chr character and clears the
		// smooth-scroll offsets.
		app.scr_now_x = app.gchr_x[(int)app.v2_scr_chr] - app.scr_put_dot_size_x / 2;
		app.scr_now_y = app.gchr_y[(int)app.v2_scr_chr] - app.scr_put_dot_size_y / 2;
		app.scr_x = app.scr_now_x;
		app.scr_y = app.scr_now_y;
		this.gctrl_scroll_base_pos_get(app, app.gchr_x[(int)app.v2_scr_chr], app.gchr_y[(int)app.v2_scr_chr]);
		// Setting next_sroll_init to 1 makes gctrl_scr_map_write snap straight to the target and
		// use up the count, so the mini map never eases toward its position.
		app.next_sroll_init = 1;
		this.gctrl_scroll_map(app, app.gchr_x[(int)app.v2_scr_chr], app.gchr_y[(int)app.v2_scr_chr], 0, 0, (int)app.scr_put_size_x * 60, (int)app.scr_put_size_y * 60, 1);
		app.scr_x = app.scr_now_x;
		app.scr_y = app.scr_now_y;
		// The 2D draw offset places the map at the requested corner, one pixel up and left, only
		// for the 999 pass. Afterwards the sprites are flushed with mode 1.
		shared_data.sys_2d_ofs_x = (short)(x - 1);
		shared_data.sys_2d_ofs_y = (short)(y - 1);
		this.gctrl_scr_map_write(app, 0, 0, 999);
		shared_data.sys_2d_ofs_x = (shared_data.sys_2d_ofs_y = 0);
		this.SprReqSort(0, shared_data.spr_req_cnt);
		this.SprReqTrans(0, shared_data.spr_req_cnt, 1);
		int fill_tex_no = (int)shared_data.fill_tex_no;
		// The character marker is one cell scaled by zoom. It switches colour every 4 ticks, using
		// bit 2 of sysTim.
		int markX = x + (app.gchr_x[(int)app.v2_scr_chr] - app.scr_x) / app.mini_map_zoom;
		int markY = y + (app.gchr_y[(int)app.v2_scr_chr] - app.scr_y) / app.mini_map_zoom;
		if ((int)(app.sysTim >> 2 & 1L) != 0)
		{
			shared_data.fill_tex_no = -1;
			this.__setColor(app, 16718311);
		}
		else
		{
			this.__setColor(app, 0);
			shared_data.fill_tex_no = -1;
		}
		this._fillRect(markX, markY, 60 / app.mini_map_zoom, 60 / app.mini_map_zoom);
		this.__setColor(app, 0);
		shared_data.fill_tex_no = (short)fill_tex_no;
		// When the current map matches scr_hensu[1402], cells (1403, 1404) are converted to
		// pixels. The object marker is drawn only if it overlaps the mini-map view.
		if (app.mapNum == (int)app.scr_hensu[1402])
		{
			int objX = (int)app.scr_hensu[1403] * 60;
			int objY = (int)app.scr_hensu[1404] * 60;
			int relX = objX - app.scr_x;
			int relY = objY - app.scr_y;
			if (relX + 60 / app.mini_map_zoom > 0 && relX < app.scr_put_dot_size_x && relY + 60 / app.mini_map_zoom > 0 && relY < app.scr_put_dot_size_y)
			{
				markX = x + relX / app.mini_map_zoom;
				markY = y + relY / app.mini_map_zoom;
				this.mini_map_obj_pos_draw(app, markX, markY, 60 / app.mini_map_zoom);
			}
		}
		// Restores every saved value, so the main scroll continues as if the mini map had not been
		// drawn.
		app.next_sroll_init = (short)next_sroll_init;
		app.view_x = scr_view_x;
		app.view_y = scr_view_y;
		app.scr_now_x = scr_now_x;
		app.scr_now_y = scr_now_y;
		app.scr_put_dot_size_x = scr_put_dot_size_x;
		app.scr_put_dot_size_y = scr_put_dot_size_y;
		app.scr_max_x = scr_max_x;
		app.scr_max_y = scr_max_y;
		app.scr_min_x = scr_min_x;
		app.scr_min_y = scr_min_y;
		app.add_scr_x = add_scr_x;
		app.add_scr_y = add_scr_y;
		app.add_scr_x_work = (short)add_scr_x_work;
		app.add_scr_y_work = (short)add_scr_y_work;
		app.scr_x = scr_x;
		app.scr_y = scr_y;
		app.v2_scr_ofs_x[0] = (short)ofs_x0;
		app.v2_scr_ofs_y[0] = (short)ofs_y0;
		app.v2_scr_ofs_x[1] = (short)ofs_x1;
		app.v2_scr_ofs_y[1] = (short)ofs_y1;
		app.scr_put_size_x = (short)scr_put_size_x;
		app.scr_put_size_y = (short)scr_put_size_y;
	}
}
