/*
 * Moves a paged list or grid cursor, builds the shared have_item_list from quest flags, learned
 * skill bits or owned equipment, applies percentage damage to the party, and draws gauges and
 * party status panels. Most state lives in app's scr_flg and scr_hensu arrays at fixed base
 * offsets per character or id, plus battle copies indexed by party slot. set_quest_list,
 * all_skill_list_set and soubi_list_set each reset and refill have_item_list and
 * have_item_list_max, and get_quest_no_end_num searches the list that set_quest_list built.
 * party_stat_draw and ply_stat_one_draw_sub lay out the slots and call ply_stat_one_draw for each
 * member, which draws its gauges through stat_gage_draw or stat_gage_draw2.
 */
using UnityEngine;

public partial class gameSystem {


	//++++ menu




	void item_csr_move_sub(GameLib	app,int[] csr,int dsp_max,int max,int retu)
	{
		// Moves a cursor held in csr, where csr[0] is the selected index and csr[1] the first
		// index in view; dsp_max is the visible row count, retu the items per row and max the item
		// count. Bits 1 and 8 of joyCnt step a whole row back or forward, and bits 0x80 and 0x40
		// page a one-column list or step one item in a grid. item_csr_mode 0 wraps to the far end,
		// 1 wraps within the same column or row, and 2 mostly stops at the edge.
		int		bak,count;
		long	trg;
		
		bak = csr[0];
		// An empty list leaves csr untouched and plays no sound.
		if (max <= 0) return;

		if (retu == 1) {
			count = max;
			// A one-column list reads its paging bits from shared_data.joyTrg, while a grid reads
			// them from joyCnt.
			trg = shared_data.joyTrg;
		} else {
			// count rounds max up to whole rows, so the last page start count - dsp_max * retu is
			// row aligned; for max 10 and retu 3, count is 12.
			count = (max + retu - 1) / retu * retu;
			trg = app.joyCnt;
		}

		if ((app.joyCnt & 1) != 0) {
			if (app.item_csr_mode == 2) {
				csr[0] -= retu;
				// Mode 2 undoes a step above the view, so row moves never scroll it backward.
				if (csr[0] < csr[1]) csr[0] += retu;
			} else {
				csr[0] -= retu;
				if (csr[0] < csr[1]) {
					csr[1] -= retu;
					// Scrolling above the first row wraps the view to the last page, or to 0 when
					// every item fits.
					if (csr[1] < 0) {
						if (max <= dsp_max * retu) {
							csr[1] = 0;
						} else {
							csr[1] = count - dsp_max * retu;
						}

						if (app.item_csr_mode == 0) {
							csr[0] = max - 1;
						} else {
							// Mode 1 keeps the column: with max 10, retu 3 and csr[0] 1, the step
							// gives -2, adding 12 gives 10, and since 10 is not below max it drops
							// a row to 7.
							csr[0] += count;
							if (csr[0] >= max) csr[0] -= retu;
						}
					}
				}
			}
		} else if ((app.joyCnt & 8) != 0) {
			csr[0] += retu;
			if (csr[0] >= csr[1] + dsp_max * retu) {
				if (app.item_csr_mode == 2) {
					csr[0] -= retu;
				} else if (max <= dsp_max * retu) {
					if (csr[0] >= max) {
						if (app.item_csr_mode == 0) {
							csr[0] = 0;
						} else {
							csr[0] %= retu;
						}
					} else {
						csr[0] %= max;
					}
				} else {
					csr[1] += retu;
					// Past the last page start, or past the last item, the view and cursor go back
					// to the top.
					if ( csr[1] > count - dsp_max * retu || csr[0] >= max) {
						csr[1] = 0;
						if (app.item_csr_mode == 0) {
							csr[0] = 0;
						} else {
							csr[0] %= retu;
						}
					}
				}
			} else {
				if (app.item_csr_mode == 2) {
					if (csr[0] >= max) csr[0] -= retu;
				} else if (csr[0] >= max) {
					if (app.item_csr_mode == 0) {
						csr[0] = 0;
					} else {
						csr[0] %= retu;
					}
					csr[1] = 0;
				} else {
					csr[0] %= max;
				}
			}
		} else if ((trg & 0x80) != 0) {
			int		tmp;
			
			if (retu == 1) {
				// One-column paging moves the view by dsp_max and puts the cursor on the new top
				// item, and does nothing when the view cannot move.
				if (max > dsp_max) {
					tmp = csr[1];
					csr[1] -= dsp_max;
					if (csr[1] < 0) csr[1] = 0;
					if (tmp != csr[1]) csr[0] = csr[1];
				}
			} else if (app.item_csr_mode == 0) {
				// Mode 0 steps one item back through the whole list, scrolling a row and wrapping
				// to the last item when leaving the first row.
				csr[0]--;
				if (csr[0] < csr[1]) {
					csr[1] -= retu;
					if (csr[1] < 0) {
						if (count <= dsp_max * retu) {
							csr[1] = 0;
						} else {
							csr[1] = count - dsp_max * retu;
						}
						csr[0] = max - 1;
					}
				}
			} else if (app.item_csr_mode == 1) {
				// Mode 1 steps left inside the current row; leaving the first column wraps to the
				// row's last column, pulled back to max - 1 in a short last row.
				tmp = csr[0] / retu;
				csr[0]--;
				if (csr[0] < 0 || csr[0] / retu != tmp) {
					csr[0] += retu;
					while (csr[0] >= max) {
						csr[0]--;
					}
				}
			} else {
				// Mode 2 turns leaving the first column into a move to the last column of the same
				// row on the previous page of dsp_max * retu items, wrapping from the first page
				// to the last; with dsp_max 2, retu 3, max 14 and csr[0] 3, the view becomes 12
				// and the cursor 3 + 12 + 2 = 17, clamped to 13.
				tmp = csr[0] / retu;
				csr[0]--;
				if (csr[0] < 0 || csr[0] / retu != tmp) {
					csr[0]++;
					if (max <= dsp_max * retu) {
						csr[0] += retu - 1;
						if (csr[0] >= max) csr[0] = max - 1;
					} else if (csr[1] - dsp_max * retu < 0) {
						csr[1] = max / (dsp_max * retu) * (dsp_max * retu);
						if (csr[1] == max ) {
							csr[1] = max - dsp_max * retu;
							csr[0] += (max - dsp_max * retu) / (dsp_max * retu) * (dsp_max * retu);
						} else {
							csr[0] += max / (dsp_max * retu) * (dsp_max * retu);
						}
						csr[0] += retu - 1;
						if (csr[0] >= max) csr[0] = max - 1;
					} else {
						csr[1] -= dsp_max * retu;
						csr[0] -= dsp_max * retu;
						csr[0] += retu - 1;
					}
				}
			}
		} else if ((trg & 0x40) != 0) {
			int		tmp;
			
			if (retu == 1) {
				if (max > dsp_max) {
					tmp = csr[1];
					csr[1] += dsp_max;
					if (csr[1] + dsp_max > max) {
						// The clamp keeps the view full: with max 20, dsp_max 8 and csr[1] 8, the
						// view moves to 16, then back by 4 to 12.
						csr[1] -= csr[1] + dsp_max - max;
					}
					if (tmp != csr[1]) csr[0] = csr[1];
				}
			} else if (app.item_csr_mode == 0) {
				// Mode 0 steps one item forward, scrolling a row past the view and returning to
				// the top after the last item.
				csr[0]++;
				if (csr[0] >= csr[1] + dsp_max * retu) {
					if (max < dsp_max * retu) {
						csr[0] %= max;
					} else {
						csr[1] += retu;
						if (csr[1] > count - dsp_max * retu) {
							csr[1] = 0;
							csr[0] = 0;
						}
					}
				} else {
					if (csr[0] == max) {
						csr[0] = 0;
						csr[1] = 0;
					} else {
						csr[0] %= max;
					}
				}
			} else if (app.item_csr_mode == 1) {
				// Mode 1 wraps from the row's end to its start; in a short last row a step past
				// max also returns to the row start.
				tmp = csr[0] / retu;
				csr[0]++;
				if (csr[0] / retu != tmp) {
					csr[0] -= retu;
				} else {
					if (csr[0] >= max) csr[0] = tmp * retu;
				}
			} else {
				// Mode 2 moves from the last column to the first column of the same row on the
				// next page, returning to the first page from the last and clamping to the last
				// row's start.
				tmp = csr[0] / retu;
				csr[0]++;
				if (csr[0] / retu != tmp) {
					csr[0]--;
					if (max <= dsp_max * retu) {
						csr[0] -= retu - 1;
						if (csr[0] >= max) csr[0] = max - 1;
					} else if (csr[1] + dsp_max * retu >= max) {
						csr[1] = 0;
						csr[0] %= dsp_max * retu;
						csr[0] -= retu - 1;
					} else {
						csr[1] += dsp_max * retu;
						csr[0] += dsp_max * retu ;
						csr[0] -= retu - 1;
						if (csr[0] >= max) csr[0] = (max - 1) / retu * retu;
					}
				} else {
					// A step past max inside a short last row returns to the row start, moved onto
					// the first page when items span several pages.
					if (csr[0] >= max) {
						if (max <= dsp_max * retu) {
							csr[0] = tmp * retu;
						} else {
							csr[1] = 0;
							csr[0] = tmp * retu;
							csr[0] %= dsp_max * retu ;
						}
					}
				}
			}
		}

		// The sound is requested only when the selected index changed, so blocked moves stay
		// silent.
		if (bak != csr[0]) {
			snd_req_sub(app, KEY_DIR_3, 1);
		}
	}
	/// <summary>
	/// Fills have_item_list with the quest ids from quest_narabi_tbl entries 0-83 for mode 0, or
	/// 84-104 otherwise, whose scr_flg[400 + id] is nonzero, in table order.
	/// </summary>
	void set_quest_list(GameLib app,int mode)
	{
		int		i,st,end,no_end_num;

		st = 0;
		end = 84;
		if (mode != 0) {
			st = 84;
			end = 105;
		}

		
		no_end_num = 0;
		for (i = st; i < end; i++) {
			// The first pass finds the last set entry and the second copies every set entry up to
			// it; with none set, the copy adds nothing, since entry 0 is unset or below st.
			if (app.scr_flg[400 + quest_narabi_tbl[i]] != 0) no_end_num = i;
		}
		
		app.have_item_list_max = 0;
		for (i = st; i < no_end_num + 1; i++) {
			if (app.scr_flg[400 + quest_narabi_tbl[i]] != 0) {
				app.have_item_list[app.have_item_list_max++] = quest_narabi_tbl[i];
			}
		}
	}
	/// <summary>
	/// Counts quests over the same ranges as set_quest_list: with flg 0 only those whose flag is 2,
	/// otherwise every nonzero flag.
	/// </summary>
	short get_quest_num(GameLib	app,int flg,int mode)
	{
		int		i,st,end;
		short	count;

		st = 0; end = 84;
		if (mode != 0) {
			st = 84; end = 105;
		}
		
		count = 0;
		for (i = st; i < end; i++) {
			if (flg == 0) {
				if (app.scr_flg[400 + quest_narabi_tbl[i]] == 2) count++;
			} else {
				if (app.scr_flg[400 + quest_narabi_tbl[i]] != 0) count++;
			}
		}
		
		return (count);
	}

	/// <summary>
	/// Searches have_item_list for the nearest entry whose quest flag is exactly 1, going backward
	/// from now_csr when vec is 0 and forward otherwise, wrapping around; returns the list index or
	/// -1 when nothing matches.
	/// </summary>
	short get_quest_no_end_num(GameLib	app,int flg,int now_csr,int vec)
	{
		int		i;
		short	num;
		
		num = -1;
		
		if (vec == 0){
			for (i = now_csr - 1; i >= 0; i--) {
				if (app.scr_flg[400 + app.have_item_list[i]] == 1) {
					num = (short)i;
					break;
				}
			}
			// The wrap pass scans the whole list, so now_csr itself is returned when it is the
			// only match.
			if (i < 0){
				for (i = app.have_item_list_max - 1; i >= 0; i--) {
					if (app.scr_flg[400 + app.have_item_list[i]] == 1) {
						num = (short)i;
						break;
					}
				}
			}
		}
		else{
			for (i = now_csr + 1; i < app.have_item_list_max; i++) {
				if (app.scr_flg[400 + app.have_item_list[i]] == 1) {
					num = (short)i;
					break;
				}
			}
			if (i >= app.have_item_list_max){
				for (i = 0; i < app.have_item_list_max; i++) {
					if (app.scr_flg[400 + app.have_item_list[i]] == 1) {
						num = (short)i;
						break;
					}
				}
			}
		}

		return (num);
	}
	
	/// <summary>
	/// Sums the map_item_max_tbl[map] entries before pla, giving where pla's items start within the
	/// map's run; pla 0 gives 0.
	/// </summary>
	int get_map_item_num(GameLib	app,int map,int pla)
	{
		int		i;
		int		num;
		
		num = 0;
		for (i = 0; i < pla; i++) {
			num += map_item_max_tbl[map][i];
		}
		return (num);
	}
	
	/// <summary>
	/// Returns the count of entry pla itself, the length of the run that get_map_item_num locates.
	/// </summary>
	int get_map_item_cnt(GameLib	app,int map,int pla)
	{
		int		max;
		
		max = map_item_max_tbl[map][pla];
		
		return (max);
	}

	/// <summary>
	/// Deals percentage damage to character idx, or to every party member when idx is negative, and
	/// returns how many were hit. Slots scr_hensu[269..274] hold character indices, with negatives
	/// marking empty slots; a set 0x8000 bit in scr_hensu[864 + character] exempts that character.
	/// </summary>
	int party_dmg(GameLib	app,int idx,int dmg)
	{
		int		i,num;
		int		dat,max;


		num = 0;
		for (i = 0; i < 6; i++) {
			dat = app.scr_hensu[269 + i];
			if (dat >= 0) {
				if (idx == dat || idx < 0) {
					if ((app.scr_hensu[864 + dat] & 0x8000) == 0) {
						// The three terms form the same HP maximum that ply_stat_one_draw shows; a
						// maximum of 250 with dmg 10 takes 25 HP.
						max = app.scr_hensu[402 + dat] + app.scr_hensu[546 + dat] + app.scr_hensu[722 + dat];
						max = max * dmg / 100;
						// Any hit takes at least 1 HP, and HP is held at 1 or more, so this never
						// drops a member to 0.
						if (max == 0) max = 1;
						app.scr_hensu[394 + dat] -= (short)max;
						if (app.scr_hensu[394 + dat] <= 0) {
							app.scr_hensu[394 + dat] = 1;
						}
						num++;
					}
				}
			}
		}
		return (num);
	}
	
	
	/// <summary>
	/// Draws frame pattern col_tbl[col] at full size, then fill pattern col_tbl[col] + 1 two pixels
	/// right, passing p where the frame passes its first 100.
	/// </summary>
	void stat_gage_draw2(GameLib	app,int num,int num_max,int x,int y,int col)
	{
		int		p;
		int[]	col_tbl = {147,149,216};		//0:HP 1:SP 2:exp
		
		p = num * 100 / num_max;
		// A nonzero value at or below 1 percent is raised to 2 so it stays visible, and a full
		// value is forced to 100.
		if (num > 0 && p <= 1) p = 2;
		if (num_max == num) p = 100;

		draw_ptn_sub(app,col_tbl[col] + 0,x,y,100,100,0);

		
		draw_ptn_sub(app,col_tbl[col] + 1,x+2,y,p,100,0);
	}
	
	/// <summary>
	/// Draws the frame and fill pattern pair from row col of col_tbl; a num_max of 0 or less draws
	/// only the frame.
	/// </summary>
	void stat_gage_draw(GameLib	app,int num,int num_max,int col,int x,int y,int wid,int hgt)
	{
		float	f;
		int		p;
		int[,]	col_tbl = {					//0:HP 1:SP 2:exp
			{151,152},		//綺麗な線
			{153,154},
			{147,148},		//立体的な線
			{149,150},
			{153,154},
			{153,154},
			{153,154}
		};

		draw_ptn(app,col_tbl[col,0],x,y);
		
		if (num_max > 0) {
			f = (float)num / num_max;
			// Adding 0.009 rounds up slightly before truncation: 1 of 200 gives 0.014, so 1
			// percent, while 99 of 100 stays 99.
			p = (int)((f + 0.009) * 100);
			if (p > 0) {
				draw_ptn_sub(app,col_tbl[col,1],x + 2,y,p,100,0);
			}
		}
	}
	
	/// <summary>
	/// Draws a white frame wid pixels wide and 42 high, a black inner area, a fill sprite sized to
	/// the value and marker pattern 191 near the fill's end.
	/// </summary>
	void vol_gage_draw(GameLib	app,int num,int num_max,int x,int y,int wid)
	{
		int		num_dat,u,v,a;
		int[]	col_tbl = {0xffffb7,0xfdc102,0xfb6c02,0x90000a};
		
		//外枠
		__setColor(app,0xffffff);
		_fillRect(x + 1,y + 1,wid,42);
		
		__setColor(app,0);
		_fillRect(x + 2 + 1,y + 2 + 1,wid - 4,38);
		
		wid -= 2;
		x++;
		y++;
		
		if (num_max > 0) {
			// Fixed point scaling by 0x10000 keeps the fraction: with wid 200 after the inset,
			// num_max 10 and num 3, 200 * 65536 / 10 is 1310720, and times 3 divided by 65536
			// gives 60 pixels.
			num_dat = wid * 0x10000 / num_max;
			num_dat = num_dat * num / 0x10000;
			// A nonzero value that scales to 0 is shown as 2 pixels, and a full value fills the
			// whole width.
			if (num > 0 && num_dat == 0) {
				num_dat = 2;
			} else if (num_max == num) {
				num_dat = wid;
			}

			if (num != 0) {
				a = 187;
				v = app.all_ptn[748];
				u = app.all_ptn[748+1];
				SprReq(shared_data.all_img[app.all_idx[a]],x,y,v,u,num_dat,app.all_ptn[748+3],0,0,100,100,0,-1,0);
			}

			draw_ptn(app,191,x + num_dat - 32,y - 13);
		}
	}
	
	/// <summary>
	/// Draws the party row at y 502, one 150 by 136 panel every 154 pixels, 4 slots in battle and 6
	/// otherwise, calling ply_stat_one_draw with its mode 5 layout for occupied slots.
	/// </summary>
	void party_stat_draw(GameLib	app,int cur,int _lock,int mode,int mnu_sel,int ofs_x)
	{
		int		i,chr_idx,sel_flg;
		int		x,y;
		int		hos_lock;
		int		party_num;
		
		// With no character selection shown, any of these menu flag bits together with selMnu 5 or
		// 6 suppresses the row.
		if (app.show_chr_sel == 0 && (shared_data.mnuFlg & 0x82010) != 0) {
			if (app.selMnu == 5 || app.selMnu == 6) {
				return;
			}
		}
		
		if (app.battle_flg) {
			party_num = 4;
		} else {
			party_num = 6;
		}

		for (i = 0; i < party_num; i++) {
			chr_idx = app.scr_hensu[269 + i];
			x = 20 + i * 154;
			y = 502;
			
			if (mode == 0) {	//戦闘以外
				if (chr_idx >= 0) {
					sel_flg = 0;
					hos_lock = 64;
					if (i == _lock) {
						sel_flg = 1;
					} else if (cur >= 0) {
						// cur 99 highlights every occupied slot; the locked slot is highlighted
						// without the 8192 bit that a cursor highlight adds.
						if (i == cur || cur == 99) {
							sel_flg = 1;
							hos_lock |= 8192;
						}
					}

					if (sel_flg == 0) {
						fillRectGradationRGB(x,y,150,136,0x3f00de,0,100,100,0);
					} else {
						window_draw3(app,x,y,150,136,hos_lock);
					}

					ply_stat_one_draw(app,x,y,i,5,sel_flg);
				} else {
					draw_ptn(app,65,x,y);
				}
			} else if (mode == 1) {		//戦闘
				sel_flg = 0;
				if (chr_idx >= 0) {
					fillRectGradationRGB(x,y,150,136,0x3f00de,0,100,100,0);
					ply_stat_one_draw(app,x,y,i,5,sel_flg);
				} else {
					draw_ptn(app,65,x,y);
				}
			} else {		//ゲームオーバー
				// The game over layout paints every slot's background; ply_stat_one_draw itself
				// skips empty slots.
				sel_flg = 0;
				fillRectGradationRGB(x,y,150,136,0x3f00de,0,100,100,0);
				ply_stat_one_draw(app,x,y,i,5,sel_flg);
			}
		}
	}
	
	/// <summary>
	/// Draws the party as a column, one slot every 144 pixels, or for mode 7 as a row at 154 pixel
	/// steps. In battle mode 1 the highlighted slot is the first queued actor, or none while
	/// btl_scr_ofs_x differs from btl_scr_ofs_x_sub.
	/// </summary>
	void ply_stat_one_draw_sub(GameLib	app,int xx,int yy,int mode)
	{
		int		i,chr_idx,chr_dsp,sel_flg,tmp_csr;
		int		x,y;
		int		party_num;
				
		tmp_csr = app.selCurPos;
		if (mode == 1) {
			tmp_csr = shared_data.btl_act_que_tbl[0];
			if (shared_data.btl_scr_ofs_x != shared_data.btl_scr_ofs_x_sub) tmp_csr = -1;
		}
		
		if (mode == 1) {
			party_num = 4;
		} else {
			party_num = 6;
		}
		
		// Battle drawing runs four passes, back windows, portraits, front windows with gauges,
		// then mode 12 overlays, so each layer covers the previous one for every member; the
		// highlighted slot sits 36 pixels left in every pass.
		if (mode == 1) {		//戦闘
			for (i = 0; i < party_num; i++) {
				x = xx;
				y = yy + i * 144;
				
				if (app.scr_hensu[269 + i] >= 0) {
					if (i == tmp_csr) {
						x -= 36;
						window_draw3(app,x,y,96,140,12288);
					} else {
						window_draw3(app,x,y,96,140,4096);
					}
				}
			}
			
			for (i = 0; i < party_num; i++) {
				chr_idx = app.scr_hensu[269 + i];
				chr_dsp = chr_idx;
				// Character 3 uses portrait set 6 when party_col_chg_chk reports true.
				if (chr_idx == 3 && party_col_chg_chk(app,0)) chr_dsp = 6;
				x = xx;
				y = yy + i * 144;
				
				if (chr_idx >= 0) {
					if (i == tmp_csr) {
						x -= 36;
					}

					draw_ptn_sub(app,menu_bup_start_tbl[chr_dsp] + 1,x + 2,y + 2,75,75,0);
				}
			}

			for (i = 0; i < party_num; i++) {
				sel_flg = 0;
				x = xx;
				y = yy + i * 144;
				
				if (app.scr_hensu[269 + i] >= 0) {
					if (i == tmp_csr) {
						sel_flg = 1;
						x -= 36;
						window_draw3(app,x,y,96,140,10240);
						
						if (app.btl_pha != 7 && app.btl_pha != 6) {
							// The pointer shifts 0 or 2 pixels as bit 4 of sysTim flips, and is
							// hidden in btl_pha 6 and 7.
							draw_ptn(app,197,x - 41 + ((app.sysTim & 4) >> 1),y + 57);
						}
					} else {
						window_draw3(app,x,y,96,140,2048);
					}
					
					ply_stat_one_draw(app,x,y,i,mode,sel_flg);
				}
			}
			
			for (i = 0; i < party_num; i++) {
				sel_flg = 0;
				x = xx;
				y = yy + i * 144;
				
				if (app.scr_hensu[269 + i] >= 0) {
					if (i == tmp_csr) {
						sel_flg = 1;
						x -= 36;
					}

					ply_stat_one_draw(app,x,y,i,12,sel_flg);
				}
			}
		} else {
			for (i = 0; i < party_num; i++) {
				sel_flg = 0;
				chr_idx = app.scr_hensu[269 + i];
				
				if (mode == 7) {
					x = xx + i * 154;
					y = yy;
					if (chr_idx >= 0) {
						fillRectGradationRGB(x,y,150,136,0x3f00de,0,100,100,0);
					} else {
						draw_ptn(app,65,x,y);
					}
				} else if (mode == 2) {
					x = y = 0;
				} else {
					x = xx;
					y = yy + i * 144;
					// Mode 8 never highlights, and mode 2 passes every member at the origin.
					if (chr_idx >= 0 && i == tmp_csr && mode != 8) {
						sel_flg = 1;
					}
				}
				
				if (chr_idx >= 0) {
					ply_stat_one_draw(app,x,y,i,mode,sel_flg);
				}
			}
		}
		
		// ply_stat_draw_flg counts down once per call while it is positive and not_flip_cnt is 0.
		if (app.ply_stat_draw_flg > 0 && shared_data.not_flip_cnt == 0) app.ply_stat_draw_flg--;
	}
	
	/// <summary>
	/// Mode 0xa reads save slot data for the character index given in party_idx; other modes map
	/// the party slot through scr_hensu[269 + slot], reading live values outside battle, or the
	/// battle copies indexed by slot in modes 1, 12 and 0xb or during battle.
	/// </summary>
	void ply_stat_one_draw(GameLib	app,int x,int y,int party_idx,int mode,int act_flg)
	{
		int		i,tmp,chr_idx,dsp_idx,tmp2;
		int		chr_hp,chr_mp,chr_hp_max,chr_mp_max,chr_stat;
		int		num,num2,dat;
		
		if (mode == 0xa) {
			chr_idx = party_idx;
		} else {
			chr_idx = app.scr_hensu[269 + party_idx];
		}
		dsp_idx = chr_idx;
		
		if (chr_idx >= 0) {
			if (mode == 0xa) {
				chr_hp = app.sav_tmp_dat[app.menu_csr][24 + app.save_item_chr_idx];
				chr_hp_max = app.sav_tmp_dat[app.menu_csr][48 + app.save_item_chr_idx];
				chr_mp = app.sav_tmp_dat[app.menu_csr][32 + app.save_item_chr_idx];
				chr_mp_max = app.sav_tmp_dat[app.menu_csr][56 + app.save_item_chr_idx];
				chr_stat = 0;
				// Every source adds 1 to the stored level value for display.
				tmp2 = app.sav_tmp_dat[app.menu_csr][16 + app.save_item_chr_idx] + 1;	//get level
			} else if (mode != 1 && mode != 12 && mode != 0xb && !app.battle_flg) {
				chr_hp = app.scr_hensu[394 + chr_idx];
				chr_mp = app.scr_hensu[410 + chr_idx];
				chr_hp_max = app.scr_hensu[402 + chr_idx] + app.scr_hensu[546 + chr_idx] + app.scr_hensu[722 + chr_idx];
				chr_mp_max = app.scr_hensu[418 + chr_idx] + app.scr_hensu[554 + chr_idx] + app.scr_hensu[730 + chr_idx];
				chr_stat = app.scr_hensu[864 + chr_idx];
				tmp2 = app.scr_hensu[738 + chr_idx] + 1;	//get level
			} else {
				chr_hp = app.btl_chr_hp_write[party_idx];
				chr_mp = app.btl_chr_sp_write[party_idx];
				chr_hp_max = app.btl_chr_hp_max[party_idx];
				chr_mp_max = app.btl_chr_sp_max[party_idx];
				chr_stat = app.btl_chr_stat[party_idx];
				tmp2 = app.scr_hensu[738 + chr_idx] + 1;	//get level
			}

			string bak_str = get_chr_name(app,chr_idx);
			// Character 3 switches to portrait set 6 and, from save data, to name entry 6 or 3
			// depending on that save's bits.
			if (chr_idx == 3) {
				if (mode == 0xa) {
					if ((app.sav_tmp_dat[app.menu_csr][5] & 0xff) != 0) dsp_idx = 6;
					if ((app.sav_tmp_dat[app.menu_csr][5] & 0xff00) != 0) {
						bak_str = app.ply_name_tbl[0+6];
					} else {
						bak_str = app.ply_name_tbl[0+3];
					}
				} else if (party_col_chg_chk(app,0)) {
					dsp_idx = 6;
				}
			}
			
			// Modes 6 and 2 take the empty branch; modes 1, 8 and 12 use the battle layout, and
			// mode 7 draws only the name.
			if (mode == 6 || mode == 2) {
			} else if (mode != 1 && mode != 12 && mode != 7 && mode != 8) {
				draw_ptn(app,menu_bup_start_tbl[dsp_idx],x,y);
				
				draw_ptn_sub(app,134,x + 4,y + 72,50,50,0);
				draw_kazu_img(app,tmp2,1,x + 40,y + 68,0,1);
				
				setFont(0,24);
				if (act_flg == 0) {
					__setColor(app,0xffffff);
					setHutiColor(app,0);
				} else {
					__setColor(app,0xfff1a6);
					setHutiColor(app,0xff6704);
				}
				
				drawString_sub(app,bak_str,x + 74,y + 5,5);
				
				stat_gage_draw(app,chr_hp,chr_hp_max,0,x + 30,y + 104,60,6);
				stat_gage_draw(app,chr_mp,chr_mp_max,1,x + 30,y + 104 + 22,60,6);
				
				num = 0;
				// Number colour 4 marks 0 HP and colour 1 marks HP below a fifth of the maximum;
				// with a maximum of 100, HP 19 gets colour 1 since 100 / 5 is 20.
				if (chr_hp <= 0) num = 4;
				else if (chr_hp_max / 5 > chr_hp) num = 1;
				draw_ptn_sub(app,135,x + 4,y + 72 + 22,50,50,0);
				draw_kazu_img(app,chr_hp_max,1,x + 130,y + 91,num,1);
				draw_ptn_sub(app,12 + num * 13,x + 130 - 44,y + 91,40,40,0);
				draw_kazu_img(app,chr_hp,1,x + 130 - 55,y + 91,num,1);
				// SP numbers keep colour 4 for a member at 0 HP and otherwise use colour 0.
				if (num != 4) num = 0;
				draw_ptn_sub(app,136,x + 4,y + 72 + 44,50,50,0);
				draw_kazu_img(app,chr_mp_max,1,x + 130,y + 91 + 22,num,1);
				draw_ptn_sub(app,12 + num * 13,x + 130 - 44,y + 91 + 22,40,40,0);
				draw_kazu_img(app,chr_mp,1,x + 130 - 55,y + 91 + 22,num,1);
				
				sys_stat_ico_draw_sub(app,x + 129,y + 68,chr_stat,0,50);
			} else if (mode != 7) {
				// A set 0x80000 flag in btl_chr_flg hides the member's figures, and flag 0x200000
				// in btl_chr_flg2 shows HP as 0.
				if ((app.btl_chr_flg[party_idx] & 0x80000) == 0 || mode == 2) {
					if ((app.btl_chr_flg2[party_idx] & 0x200000) != 0 && mode != 2) chr_hp = 0;		//瀕死に見せる
					// Mode 12 skips the gauges and mode 1 skips the numbers, so in battle the
					// third pass draws gauges and the fourth draws numbers over them.
					if (mode != 12) {
						stat_gage_draw2(app,chr_hp,chr_hp_max,x + 85 - 74,y + 101,0);
						stat_gage_draw2(app,chr_mp,chr_mp_max,x + 85 - 74,y + 101 + 24,1);

						draw_ptn_sub(app,135,x + 4 + 2,y + 86,50,50,0);
						draw_ptn_sub(app,136,x + 4 + 2,y + 86 + 24,50,50,0);
					}
					
					if (mode != 1) {
						num = 0;
						if (chr_hp <= 0) num = 4;
						else if (chr_hp_max / 5 > chr_hp) num = 1;//赤
						
						draw_kazu_img_sub(app,chr_hp,1,x + 16 + 60,y + 88,40,40,num,1,12);
						if (num != 4) num = 0;

						draw_kazu_img_sub(app,chr_mp,1,x + 16 + 60,y + 88 + 24,40,40,num,1,12);
					}
					
					//情報のアイコン表示
					if (mode != 1 && mode != 12) {
						i = 0;
						if ((chr_stat & 0x200) != 0) {
							// The icon pattern alternates between 0 and 1 as bit 2 of sysTim
							// flips.
							draw_ptn(app,(app.sysTim & 2) >> 1,x + 8 * i,y + 28);
							i++;
						}
						if ((chr_stat & 0x400) != 0) {
							draw_ptn(app,(app.sysTim & 2) >> 1,x + 8 * i,y + 28);
							i++;
						}
					} else {
						int[]	bit_tbl = {0x200,0x800,0x2000,0x100,0x4000};
						short[]	gr_num_tbl = {158,155,159,157,156};
						// Counts the set bits among five status bits; mode 1 draws their icons
						// right to left 26 pixels apart, and mode 12 uses the count only to lower
						// its buff row from 10 to 34.
						num2 = 0;
						for (tmp = 0; tmp < 5; tmp++) {
							if ((chr_stat & bit_tbl[tmp]) != 0) {
								if (mode == 1) {
									draw_ptn_sub(app,gr_num_tbl[tmp],x + 68 - num2 * 26,y - 4,0x41,0x41,0);
								}
								num2++;
							}
						}
						
						//	Status display on the battle form
						if (mode == 12) {
							i = 10;
							if (num2 != 0) i = 34;
							num2 = 0;
							// Each stat pair uses a low bit for up arrow 0x74 and a high bit for
							// down arrow 0x75, which wins when both are set; dat turns the sysTim
							// & 6 bob of 0 to 6 pixels the other way.
							if ((chr_stat & 0x00000011) != 0) {
								dat = 1;
								tmp = 0x74;
								if ((chr_stat & 0x00000010) != 0) {
									tmp = 0x75;
									dat = -1;
								}
								
								draw_ptn_sub(app,114,x + 65 - 20,y + i - 12,55,55,0);
								// The digit pattern is the absolute stat change divided by 25.
								draw_ptn_sub(app,abs(app,app.btl_chr_add_agl[party_idx] / 25),x + 65 - 4,y + i - 12,45,45,0);
								draw_ptn_sub(app,tmp,x + 65 + 9,y + i - 11 - 3 * dat + (app.sysTim & 6) * dat,40,40,0);
								
								num2++;
							}
							if ((chr_stat & 0x00000022) != 0) {
								dat = 1;
								tmp = 0x74;
								if ((chr_stat & 0x00000020) != 0) {
									tmp = 0x75;
									dat = -1;
								}
								
								draw_ptn_sub(app,112,x + 65 - num2 * 45 - 20,y + i - 12,55,55,0);
								draw_ptn_sub(app,abs(app,app.btl_chr_add_str[party_idx] / 25),x + 65 - num2 * 45 - 4,y + i - 12,45,45,0);
								draw_ptn_sub(app,tmp,x + 65 + 9 - num2 * 45,y + i - 11 - 3 * dat + (app.sysTim & 6) * dat,40,40,0);
								
								num2++;
							}
							if ((chr_stat & 0x00000044) != 0) {
								dat = 1;
								tmp = 0x74;
								if ((chr_stat & 0x00000040) != 0) {
									tmp = 0x75;
									dat = -1;
								}
								
								tmp2 = 0;
								// The third and fourth markers go 20 pixels lower, spaced by num2
								// % 2 at 45 pixel steps.
								if (num2 >= 2) tmp2 = 20;
								draw_ptn_sub(app,115,x + 65 - num2 % 2 * 45 - 20,y + tmp2 + i - 12,55,55,0);
								draw_ptn_sub(app,abs(app,app.btl_chr_add_def[party_idx] / 25),x + 65 - num2 % 2 * 45 - 4,y + tmp2 + i - 12,45,45,0);
								draw_ptn_sub(app,tmp,x + 65 + 9 - num2 % 2 * 45,y + tmp2 + i - 11 - 3 * dat + (app.sysTim & 6) * dat,40,40,0);
								
								num2++;
							}
							if ((chr_stat & 0x00000088) != 0) {
								dat = 1;
								tmp = 0x74;
								if ((chr_stat & 0x00000080) != 0) {
									tmp = 0x75;
									dat = -1;
								}
								
								tmp2 = 0;
								if (num2 >= 2) tmp2 = 20;
								draw_ptn_sub(app,113,x + 65 - num2 % 2 * 45 - 20,y + tmp2 + i - 12,55,55,0);
								draw_ptn_sub(app,abs(app,app.btl_chr_add_mnd[party_idx] / 25),x + 65 - num2 % 2 * 45 - 4,y + tmp2 + i - 12,45,45,0);
								draw_ptn_sub(app,tmp,x + 65 + 9 - num2 % 2 * 45,y + tmp2 + i - 11 - 3 * dat + (app.sysTim & 6) * dat,40,40,0);
								
								num2++;
							}
							
							// Pattern 127 takes priority over 128 when both flag groups are set.
							if ((app.btl_chr_flg[party_idx] & 0x40404000) != 0 || (app.btl_chr_flg2[party_idx] & 0x10000) != 0) {
								draw_ptn_sub(app,127,x + 69,y + 8 + 56,64,64,0);
							} else if ((app.btl_chr_flg2[party_idx] & 0x4000) != 0) {
								draw_ptn_sub(app,128,x + 69,y + 8 + 56,64,64,0);
							}
						}
					}
				}
			} else {
				__setColor(app,0xffffff);
				setHutiColor(app,0);
				drawString_sub(app,bak_str,x + 75,y + 5,5);
			}
		}
	}




	/// <summary>
	/// Fills have_item_list with skill ids whose bits are set in the character's 15 entry block at
	/// scr_hensu[602 + chr * 15], ids 0-93 for mode 0 and 94-265 otherwise; bit numbers are id + 1.
	/// </summary>
	void all_skill_list_set(GameLib	app,int chr,int mode)
	{
		int		i;
		
		// Resetting the shared list replaces whatever quest or equipment list it held.
		app.have_item_list_max = 0;
		
		if (mode == 0) {
			for (i = 0; i < 94; i++) {
				if (sint_bit_get(app,app.scr_hensu,602 + chr * 15,15,i + 1) != 0) {
					app.have_item_list[app.have_item_list_max++] = (short)i;
				}
			}
		} else {
			for (i = 94; i < 266; i++) {
				if (sint_bit_get(app,app.scr_hensu,602 + chr * 15,15,i + 1) != 0) {
					app.have_item_list[app.have_item_list_max++] = (short)i;
				}
			}
		}
	}
	
	/// <summary>
	/// Fills have_item_list with owned items, scr_flg[590 + id] above 0, whose type bits match slot
	/// type mode and whose item_dat_tbl[id][3] bit for soubi_chr is set, or with no character check
	/// when soubi_chr is -1.
	/// </summary>
	void soubi_list_set(GameLib	app,int soubi_chr,int mode)
	{
		int		i;
		int		type_flg;
		
		type_flg = item_type_tbl[soubi_type_tbl[mode]];
		
		app.have_item_list_max = 0;
		if (app.scr_hensu[soubi_idx_tbl[mode] + soubi_chr] != -1) {
			// When the slot already holds an item, a 9999 entry comes first, outside the item id
			// range 0-301.
			app.have_item_list[app.have_item_list_max++] = 9999;
		}

		for (i = 0; i < 302; i++) {
			if (app.scr_flg[590 + i] > 0 && (item_dat_tbl[i][0] & type_flg) != 0) {
				if (soubi_chr == -1 || (item_dat_tbl[i][3] & (1 << soubi_chr)) != 0) {
					app.have_item_list[app.have_item_list_max++] = (short)i;
				}
			}
		}
	}
}
