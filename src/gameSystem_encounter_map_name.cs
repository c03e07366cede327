/*
 * Runs the per-step random encounter check on the field map, animates and draws the map-name
 * banner, loads a map's monster sprites into image slots, keeps lists of owned items, and rolls
 * for battle status effects. Encounter state lives in app.scr_hensu counters that encounter_chk
 * counts down each idle call until a new encounter is rolled. The banner is armed by map_name_chk,
 * stepped each frame by map_name_ctrl, and drawn through map_name_draw from the shared map_name_*
 * fields. The owned-item list is stored in scr_hensu itself, with the count at index 1117 and item
 * ids from index 1118 on.
 */
using UnityEngine;


public partial class gameSystem {

	/// <summary>
	/// Called while walking the map; it acts only when no message is waiting and the player is not
	/// mid-move, so the counters advance once per settled step rather than once per frame.
	/// </summary>
	void encounter_chk(GameLib app) {
		int n;
		int m;
		int i;
		int cnt = 0;
		int long_move_flg;
		int ana_flg = 0;
		
		{
			int tmp = 0;
			// Modes 1 and 4 of scr_flg[KEY_DIR_25] pick monsters from fixed tables instead of the
			// map's per-cell encounter data.
			if ((app.scr_flg[KEY_DIR_25] == 1 || app.scr_flg[KEY_DIR_25] == 4)) {
				tmp = 1;
			} else {
				tmp = 0;
			}
			long_move_flg = tmp;
		}

		int exit_flg = 0;
		int moving = 0;
	
		n = 0;

		if(app.scr_msg_wait == 0 && app.chr_mov_flg == 0) {	
			Update_Counter(app,1097,1);
		}

		if(exit_flg == 9999) {
			exit_flg = 1;
		}else{
			exit_flg = 0;
		}

		// Modes 2 and 3 of scr_flg[KEY_DIR_25] and a zero map_emy_flg turn the whole check off,
		// but the scr_hensu[1094] countdown at the end still runs.
		if(	cnt == 0 && app.scr_msg_wait == 0 && app.chr_mov_flg == 0 && app.map_emy_flg  != 0 && 
			app.scr_flg[KEY_DIR_25] != 2 && app.scr_flg[KEY_DIR_25] != 3 && exit_flg == 0) {
				
			if(app.ply_old_x != app.gchr_x[app.plyIdx] || app.ply_old_y != app.gchr_y[app.plyIdx]) {
				moving = 1;
			}
				
			app.enco_chk_flg = 1;

			// When another character shares the player's position, cnt becomes 1 and every later
			// encounter step is skipped for this call.
			if(gctrl_chr_idx_search(app,app.plyIdx,app.gchr_x[app.plyIdx],app.gchr_y[app.plyIdx],4) >= 0) {
				cnt = 1;
			}

			if(cnt==0) {
				// Pixel position is turned into a cell index for map_emy_data, truncating toward
				// zero.
				n = app.gchr_x[app.plyIdx] / app.map_cel_size;
				m = app.gchr_y[app.plyIdx] / app.map_cel_size;
			
				// A negative cell value marks a tile with no encounters; instead of rolling,
				// scr_flg[KEY_DIR_16] counts the steps taken on such tiles.
				if(app.map_emy_data[n][m] < 0 && long_move_flg == 0) {
					cnt = 2;
					
					if(app.scr_flg[KEY_DIR_16] < KEY_DIR_4) {
						i = 1;
						
						if (moving != 0) {
							// Distance is counted in units of KEY_DIR_3 on each axis; a move of
							// two units in x and one in y gives i = 3.
							int x = (app.gchr_x[app.plyIdx] - app.ply_old_x) / KEY_DIR_3;
							if (x < 0) {
								x *= -1;
							}
							int y = (app.gchr_y[app.plyIdx] - app.ply_old_y) / KEY_DIR_3;
							if (y < 0) {
								y *= -1;
							}
							
							i = x + y;
						}
	
						for (n = 0; n < i; n++){
							app.scr_flg[KEY_DIR_16]++;
						}
					}
				}
			
				if(cnt==0) {
					// Any tile that can hold encounters clears the step count kept on no-encounter
					// tiles.
					app.scr_flg[KEY_DIR_16] = 0;
				
					// While equipment check 273 passes, all three encounter counters are zeroed,
					// so the walk goes straight to the roll branch on every step.
					if(all_ace_soubi_chk(app,273,0) != 0) {
						app.scr_hensu[310]=0;
						app.scr_hensu[1106]=0;
						app.scr_hensu[1092]=0;
					}

					// While scr_hensu[310] is positive it is spent instead of the encounter
					// counters: one per call, or two when the player moved and one is left.
					if(app.scr_hensu[310] > 0){
						app.scr_hensu[310]--;
						if(moving != 0 && app.scr_hensu[310] > 0) {
							app.scr_hensu[310]--;
						}
					} else {
						if(app.debBtlFlg == 0) {
                            
							int cnt2 = 0;
							int t_z;
						
							{
								int ax;
								int ay;
								if (moving != 0) {
									ax = (app.gchr_x[app.plyIdx] - app.ply_old_x) / KEY_DIR_3;
	
									if (ax < 0) {
										ax *= -1;
									}
									ay = (app.gchr_y[app.plyIdx] - app.ply_old_y) / KEY_DIR_3;
									if (ay < 0) {
										ay *= -1;
									}
									// t_z is the number of steps to charge against the counters; a
									// move shorter than one KEY_DIR_3 unit on both axes gives 0,
									// and the loop below then does nothing.
									t_z = ax + ay;
								} else {
									t_z = 1;
								}
							}
							
							for (n = 0; n < t_z; n++) {
								// An encounter is rolled only on the step where scr_hensu[1106] is
								// exactly 0; it then drops to -1 and stays there, so later steps
								// roll nothing until encounter_init refills it.
								if(app.scr_hensu[1106] == 0) cnt2 = 1;
							
								if(app.scr_hensu[1106] >= 0) app.scr_hensu[1106]--;
	
								app.scr_hensu[1092]--;
								// When scr_hensu[1092] runs out, encounter_init resets the
								// counters and the loop stops, so leftover steps are not charged.
								if(app.scr_hensu[1092] <= 0) {
								
									encounter_init(app);
									break;
								}
							}
							
							if(cnt2 != 0) {
								int raw_x;
								
								n = app.gchr_x[app.plyIdx] / app.map_cel_size;
								m = app.gchr_y[app.plyIdx] / app.map_cel_size;
							
								// -1 means no monster group; it stays -1 when no table branch
								// applies.
								app.scr_hensu[317] = -1;
								
								// The else branch is reached only for a non-negative cell value,
								// because a negative value outside long-move mode set cnt to 2
								// above.
								if(app.scr_flg[KEY_DIR_25] == 1 || app.scr_flg[KEY_DIR_25] == 4) {
									app.scr_hensu[1107] = 0;
									if (n < 154) {
										i = KEY_DIR_MOVE;
									}else{
										i = KEY_DIR_ANA_ALL;
	
										// On columns from 154 on, about 5 of every 100 rolls use
										// the KEY_DIR_ANA_ALL2 table instead of KEY_DIR_ANA_ALL.
										raw_x = srnd(app) % 100;
										if(raw_x < 5) i = KEY_DIR_ANA_ALL2;
									}
									// cnt is reused here as a random index into the chosen table
									// row; nothing later reads it as the earlier state value.
									cnt = srnd(app) % map_monster_group_tbl[i].Length;
									app.scr_hensu[317] = map_monster_group_tbl[i][cnt];
								}else if(app.map_emy_data[n][m] >= 0) {
									app.scr_hensu[1107] = 0;
									i = app.map_emy_data[n][m];
									cnt = srnd(app) % map_monster_group_tbl[i].Length;
									app.scr_hensu[317] = map_monster_group_tbl[i][cnt];
								}
								
								// A running scr_hensu[1094] countdown cancels any group that was
								// picked.
								if(app.scr_hensu[1094] != 0) {
									app.scr_hensu[317] = -1;
								}

								// A chosen group starts the encounter transition effect and sound;
								// ana_flg then stops this call from advancing the scr_hensu[1094]
								// countdown.
								if(app.scr_hensu[317] >= 0) {
									efe_set(app, KEY_DIR_10, KEY_DIR_0, 0, 0, 0);
									app.map_effect_mode = 1;
									snd_req_sub(app, KEY_DIR_6,1);
									ana_flg = 1;
									ply_next_pos_init(app);
								}
							}
						}
					}
				}
			}
		}
		// scr_hensu[1094] counts down on idle calls without a new encounter; when it reaches 0,
		// encounter_init resets the encounter counters.
		if(app.scr_msg_wait == 0 && app.chr_mov_flg == 0 && app.scr_hensu[1094] > 0 && ana_flg == 0) {
			app.scr_hensu[1094]--;
			if(app.scr_hensu[1094] == 0) {
				encounter_init(app);
			}
		}
	}
	
	/// <summary>
	/// Arms the map-name banner when the map index changes; map_name_ctrl and map_name_draw run it
	/// afterwards.
	/// </summary>
	void map_name_chk(GameLib app, int idx) {
		// A call with the current index, or while map_name_cancel is set, hides the banner;
		// map_name_cancel blocks only one change because it is cleared here.
		if(app.map_name_idx != idx && app.map_name_cancel == 0) {
			app.map_name_idx    = idx;
			if(idx > 0) {
				app.map_name_pos_x  = 480;
				app.map_name_pos_x2 = 0;
				app.map_disp_col      = 0;
				app.map_disp_col_time = 0;

				app.map_name_x      = 240;
				app.map_name_x2     = 420;
				app.map_name_y      = 200;

				app.map_name_pha    = 1;
				app.map_name_cnt    = KEY_DIR_ANA_ALL;

				// The width is measured in the larger banner font and the default font is put back
				// afterwards; the 68 adds room for the end caps and padding.
				setFont(0,KEY_DIR_18);
				if(japan) {
					app.map_name_width  = (short)(get_str_width(map_str[idx]) + 68);
				}else{
					app.map_name_width  = (short)(get_str_width(e_map_str[idx]) + 68);
				}
				setFont(0,KEY_DIR_12);
			} else {
				app.map_name_pha = 0;
			}
		} else {
			app.map_name_pha = 0;
			app.map_name_idx = idx;
			app.map_name_cancel = 0;
		}
	}


	/// <summary>
	/// Steps the banner's phase once per frame and draws it while the phase is non-zero; it does
	/// nothing unless eveChrCnt is positive.
	/// </summary>
	void map_name_ctrl(GameLib app) {
		if(app.map_name_pha != 0) {
			if(app.eveChrCnt > 0) {
				// A positive scr_flg[74] holds the banner back for that many frames, without
				// drawing or counting down.
				if(app.scr_flg[74] > 0) {
					app.scr_flg[74]--;
					return;
				}
				// map_name_cnt counts down through three phases: phase 1 until it falls below
				// KEY_DIR_SHARP, phase 2 until below 14, phase 3 until below 0, and then the
				// banner is off. A frame that changes phase does not decrement.
				if(app.map_name_pha == 1) {
					if(app.map_name_cnt < KEY_DIR_SHARP) {
						app.map_name_pha = 2;
					}else{
						app.map_name_cnt--;
					}
				}else if(app.map_name_pha == 2) {
					if(app.map_name_cnt < 14) {
						app.map_name_pha = 3;
					}else{
						app.map_name_cnt--;
					}
				}else if(app.map_name_pha == 3) {
					if(app.map_name_cnt < 0) {
						app.map_name_pha = 0;
					}else{
						app.map_name_cnt--;
					}
				}
				
				if(app.map_name_pha != 0) {
					map_name_draw(app, app.map_name_idx, app.map_name_x + 240, app.map_name_x2, app.map_name_y);
					app.map_rewrite_flg = 1;
				}
			}
		}
	}

	/// <summary>
	/// Draws the banner centred on x, with a shape chosen by map_name_cnt so that it grows and
	/// shrinks as the count falls; the font is switched for the text and restored at the end.
	/// </summary>
	void map_name_draw(GameLib app, int idx, int x, int x2, int y) {
		int ix = 0,iy = 0;
		int w;

		setFont(0,KEY_DIR_18);

		w = app.map_name_width;

		// Phase 1, or a count below 1, draws nothing, and the underline at the end is skipped by
		// the opposite test, so phase 1 is only a delay.
		if((app.map_name_cnt < 1) || (app.map_name_pha <= 1)) {
		}else if(app.map_name_cnt >= KEY_DIR_SC_UP || app.map_name_cnt <= 4) {
			// The first test that matches wins. Counts near either end of the range draw a thin
			// bar, the next band draws a one-row frame, and the middle draws the full two-row
			// frame.
			ix = x - w/2 - KEY_DIR_6;
			iy = y;
			draw_ptn(app,100, ix, iy);
			draw_ptn(app,102, ix+KEY_DIR_6+w, iy);
			ix = x - w/2;
			iy = y + 2;
			__setColor(app,0x523104);
			_fillRect(ix,iy,w,14);
			__setColor(app,0x9C8241);
			_fillRect(ix+2,iy+2,w-4,2);
			_fillRect(ix+2,iy+10,w-4,2);
			__setColor(app,0xC4AF71);
			_fillRect(ix+2,iy+4,w-4,2);
			_fillRect(ix+2,iy+8,w-4,2);
			__setColor(app,0xF7E9B8);
			_fillRect(ix+2,iy+6,w-4,2);
			ix = x - w/2 - 6;
			iy = y + KEY_DIR_4;		
		}else if(app.map_name_cnt >= KEY_DIR_28 || app.map_name_cnt <= 8) {
			ix = x - w/2 - KEY_DIR_6;
			iy = y;
			draw_ptn(app,101, ix, iy);
			draw_ptn(app,103, ix+KEY_DIR_6+w, iy);
			// The half-pixel texture offset applies only to the tiled frame parts and must be
			// reset to 0 before the plain fills.
			set_tex_pofs(0.5f);
			draw_ptn(app,105, ix+KEY_DIR_8, iy+KEY_DIR_4);
			int i;
			// The span between the end tiles, w - KEY_DIR_12, is covered by whole KEY_DIR_10 tiles
			// plus one clipped tile for the remainder; a span of 2.5 tiles draws two full tiles
			// and a half-width clipped one.
			for(i=0; i<(w-KEY_DIR_12)/KEY_DIR_10; i++) {
				draw_ptn(app,106, ix+KEY_DIR_18+i*KEY_DIR_10, iy+KEY_DIR_4);
			}
			if((w-KEY_DIR_12)%KEY_DIR_10 != 0) {
				draw_ptn_clip(app,106, ix+KEY_DIR_18+i*KEY_DIR_10, iy+KEY_DIR_4, ix+KEY_DIR_18+i*KEY_DIR_10, iy+KEY_DIR_4
					, (w-KEY_DIR_12)%KEY_DIR_10, KEY_DIR_10);
			}
			draw_ptn(app,107, ix+KEY_DIR_8+w-14, iy+KEY_DIR_4);
			set_tex_pofs(0);
			ix = x;
			iy = y + 6 - 6;
			__setColor(app,0xffffff);
			setHutiColor(app,0x534741);
			if(japan) {
				drawString_sub(app, map_str[idx], ix, iy, 5);
			}else{
				drawString_sub(app, e_map_str[idx], ix, iy, 5);
			}
			str_canvas_flush();
			ix = x - w/2;
			iy = y + 4;
			__setColor(app,0x523104);
			_fillRect(ix,iy,w,KEY_DIR_0);
			__setColor(app,0x9C8241);
			_fillRect(ix+2,iy+8,w-4,2);
			__setColor(app,0xC4AF71);
			_fillRect(ix+2,iy+2,w-4,2);
			_fillRect(ix+2,iy+6,w-4,2);
			__setColor(app,0xF7E9B8);
			_fillRect(ix+2,iy+4,w-4,2);
			// ix and iy in each branch give the top-left corner of the underline drawn below.
			ix = x - w/2 - 6;
			iy = y + KEY_DIR_26;
		}else{
			ix = x - w/2 - KEY_DIR_6;
			iy = y;
			draw_ptn(app,100, ix, iy);
			draw_ptn(app,102, ix+KEY_DIR_6+w, iy);
			set_tex_pofs(0.5f);
			int i;
			// Draws two stacked rows of frame tiles at KEY_DIR_10 spacing for the fully open
			// banner.
			for(int j=0; j<2;j++) {
				for(i=0; i<(w-KEY_DIR_12)/KEY_DIR_10; i++) {
					draw_ptn(app,106, ix+KEY_DIR_18+i*KEY_DIR_10, iy+KEY_DIR_4+j*KEY_DIR_10);
				}
				if((w-KEY_DIR_12)%KEY_DIR_10 != 0) {
					draw_ptn_clip(app,106, ix+KEY_DIR_18+i*KEY_DIR_10, iy+KEY_DIR_4+j*KEY_DIR_10, ix+KEY_DIR_18+i*KEY_DIR_10, iy+KEY_DIR_4+j*KEY_DIR_10
						, (w-KEY_DIR_12)%KEY_DIR_10, KEY_DIR_10);
				}
				draw_ptn(app,105, ix+KEY_DIR_8, iy+KEY_DIR_4+j*KEY_DIR_10);
				draw_ptn(app,107, ix+KEY_DIR_8+w-14, iy+KEY_DIR_4+j*KEY_DIR_10);
			}
			set_tex_pofs(0);
			ix = x - w/2;
			iy = y + 6;
			__setColor(app,0x523104);
			_fillRect(ix,iy,w,10);
			__setColor(app,0xC4AF71);
			_fillRect(ix+2,iy+2,w-4,2);
			_fillRect(ix+2,iy+6,w-4,2);
			__setColor(app,0xF7E9B8);
			_fillRect(ix+2,iy+4,w-4,2);
			ix = x;
			iy = y + KEY_DIR_14 - 6;
			__setColor(app,0xffffff);
			setHutiColor(app,0x534741);
			if(japan) {
				drawString_sub(app, map_str[idx], ix, iy, 5);
			}else{
				drawString_sub(app, e_map_str[idx], ix, iy, 5);
			}
			ix = x - w/2 - 6;
			iy = y + 58;
		}
		// The underline is w + 12 wide, and pattern 104 is centred on it by subtracting 14 from
		// the midpoint.
		if(app.map_name_cnt >= 1 && app.map_name_pha > 1) {
			__setColor(app,0x202C2F);
			_fillRect(ix,iy,w+12,8);
			__setColor(app,0x97320C);
			_fillRect(ix+10,iy,w-8,2);
			_fillRect(ix+2,iy+4,w+8,2);
	
			__setColor(app,0xD9624A);
			_fillRect(ix+2,iy+2,w+8,2);
			draw_ptn(app,104, ix+(w+12)/2-14, iy);
		}
		setFont(0,KEY_DIR_12);
	}
	
	/// <summary>
	/// Frees the image slots used by the map's character and monster sprites.
	/// </summary>
	void map_chr_img_free(GameLib app) {
		image_delete(app,0);
		image_delete(app,KEY_DIR_0);
		image_delete(app,KEY_DIR_1);
		image_delete(app,14);
		image_delete(app,KEY_DIR_3);
		image_delete(app,KEY_DIR_4);
	}

	/// <summary>
	/// Does the same monster-slot setup as map_chr_img_set without loading its two shared images
	/// first.
	/// </summary>
	void map_chr_img_set2(GameLib app, int map_num) {
		int i;

		// 9999 marks an empty placement and an empty image slot.
		for(i=0; i<6; i++) {
			app.map_mon_put_dat[i][0] = 9999;
		}
		for(i=0; i<3; i++) {
			app.map_mon_use_img[i] = 9999;
		}
		int no,mhoka;
		// Each table row holds triples of image id, placement value and palette, ended by -1, and
		// at most six triples are read.
		for(i = 0; i / 3 < 6  && map_mon_png_tbl[map_num][i] != -1; i += 3) {
			int img_no;
			int pal_no;
			
			{
				// img_no carries the image id offset by 9999, and subtracting 9999 gets the id
				// back. mhoka is palette + 1, or 0 for KEY_ALL_WORK_IDX, so palette 0 still
				// differs from no palette.
				img_no = 9999 + map_mon_png_tbl[map_num][i];
				int tmp = map_mon_png_tbl[map_num][i + 2];
				pal_no = tmp;
				if (tmp == KEY_ALL_WORK_IDX) {
					mhoka = 0;
				} else {
					mhoka = tmp + 1;
				}
			}
			
			// An image and palette pair shares a slot: image 3 with palette 2 makes key 3 | (3 <<
			// 8) = 771, and a later triple with the same key reuses that slot. Only the first
			// three distinct keys get slots 14 to 16.
			for(no = 0; no < 3; no++) {
				if(app.map_mon_use_img[no] == 9999 ||
					app.map_mon_use_img[no] == (map_mon_png_tbl[map_num][i] | (mhoka << 8))) {
					break;
				}
			}
			if(no < 3) {
				// Palette numbers are remapped by image id: ids below KEY_DIR_4 use id + palette *
				// KEY_DIR_4, ids below KEY_DIR_17 ask bos_pal_num_get (-1 falls back to
				// KEY_ALL_WORK_IDX), and higher ids use KEY_ALL_WORK_IDX.
				if(pal_no != KEY_ALL_WORK_IDX) {
					if(map_mon_png_tbl[map_num][i] < KEY_DIR_4) {
						pal_no = 0 + (img_no - 9999) + pal_no * KEY_DIR_4;
					}else if(map_mon_png_tbl[map_num][i] < KEY_DIR_17) {
						pal_no = bos_pal_num_get(app, map_mon_png_tbl[map_num][i]-KEY_DIR_4, pal_no);
						if(pal_no == -1) pal_no = KEY_ALL_WORK_IDX;
					}else{
						pal_no = KEY_ALL_WORK_IDX;
					}
				}
				// An image is loaded only into an empty slot; a reused slot keeps its image.
				if(app.map_mon_use_img[no] == 9999) {
					image_ptn_set_name(app, "set", 14 + no, null, -1, img_no, pal_no);
					app.map_mon_use_img[no] = (short)(map_mon_png_tbl[map_num][i] | (mhoka << 8));
				}
				app.map_mon_put_dat[i / 3][0] = (short)(14 + no);
				app.map_mon_put_dat[i / 3][1] = map_mon_png_tbl[map_num][i+1];
				app.map_mon_pat_tbl[no][0] = 0;
				app.map_mon_pat_tbl[no][1] = 0;
				// The pattern table gets the image's two size values from get_mon_image_size, with
				// zero offsets.
				app.map_mon_pat_tbl[no][2] = (short)get_mon_image_size(img_no - 9999, 0);
				app.map_mon_pat_tbl[no][3] = (short)get_mon_image_size(img_no - 9999, 1);
				app.map_mon_pat_tbl[no][4] = 0;
				app.map_mon_pat_tbl[no][5] = 0;

			}else{
				// A fourth distinct image finds no free slot, and it and every later triple are
				// left out.
				break;
			}
		}
	}

	/// <summary>
	/// Loads two shared images into slots 0 and KEY_DIR_0, then assigns the map's monster images to
	/// slots 14 to 16 in the same way as map_chr_img_set2.
	/// </summary>
	void map_chr_img_set(GameLib app, int map_num) {
		image_ptn_set_name_png(app, "set", 0, null, -1, 2, KEY_ALL_WORK_IDX);

		image_ptn_set_name_png(app, "set1", KEY_DIR_0, null, -1, KEY_DIR_8, KEY_ALL_WORK_IDX);
		int i;
		for(i=0; i<6; i++) {
			app.map_mon_put_dat[i][0] = 9999;
		}
		for(i=0; i<3; i++) {
			app.map_mon_use_img[i] = 9999;
		}
		int no,mhoka;
		for(i = 0; i / 3 < 6  && map_mon_png_tbl[map_num][i] != -1; i += 3) {
			int img_no;
			int pal_no;
			
			{
				img_no = 9999 + map_mon_png_tbl[map_num][i];
				int tmp = map_mon_png_tbl[map_num][i + 2];
				pal_no = tmp;
				if (tmp == KEY_ALL_WORK_IDX) {
					mhoka = 0;
				} else {
					mhoka = tmp + 1;
				}
			}
			
			for(no = 0; no < 3; no++) {
				if(app.map_mon_use_img[no] == 9999 ||
					app.map_mon_use_img[no] == (map_mon_png_tbl[map_num][i] | (mhoka << 8))) {
					break;
				}
			}
			if(no < 3) {
				if(pal_no != KEY_ALL_WORK_IDX) {
					if(map_mon_png_tbl[map_num][i] < KEY_DIR_4) {
						pal_no = 0 + (img_no - 9999) + pal_no * KEY_DIR_4;
					}else if(map_mon_png_tbl[map_num][i] < KEY_DIR_17) {
						pal_no = bos_pal_num_get(app, map_mon_png_tbl[map_num][i]-KEY_DIR_4, pal_no);
						if(pal_no == -1) pal_no = KEY_ALL_WORK_IDX;
					}else{
						pal_no = KEY_ALL_WORK_IDX;
					}
				}
				if(app.map_mon_use_img[no] == 9999) {
					image_ptn_set_name(app, "set", 14 + no, null, -1, img_no, pal_no);
					app.map_mon_use_img[no] = (short)(map_mon_png_tbl[map_num][i] | (mhoka << 8));
				}
				app.map_mon_put_dat[i / 3][0] = (short)(14 + no);
				app.map_mon_put_dat[i / 3][1] = map_mon_png_tbl[map_num][i+1];
				app.map_mon_pat_tbl[no][0] = 0;
				app.map_mon_pat_tbl[no][1] = 0;
				app.map_mon_pat_tbl[no][2] = (short)get_mon_image_size(img_no - 9999, 0);
				app.map_mon_pat_tbl[no][3] = (short)get_mon_image_size(img_no - 9999, 1);
				app.map_mon_pat_tbl[no][4] = 0;
				app.map_mon_pat_tbl[no][5] = 0;

			}else{
				break;
			}
		}
	}

    /// <summary>
    /// Rebuilds the owned-item list from the flags, with the count in scr_hensu[1117] and the ids
    /// from scr_hensu[1118] on.
    /// </summary>
    void have_item_list_init(GameLib app) {
        // have_item_max
        app.scr_hensu[1117] = 0;
        
        int i;
        for (i = 0; i < 302; i++) {
            // Items 0 to 301 count only when their flag is set and their first data value has a
            // bit of 0xB0 set.
            if (app.scr_flg[i + 590] != 0 && (item_dat_tbl[i][0] & 0xB0) != 0) {
                app.scr_hensu[1118 + app.scr_hensu[1117]] = (short)i;
                app.scr_hensu[1117] += 1;
            }
        }
        // Flags from 530 on are stored as ids from 302 upward, so one list holds both ranges.
        for (int j = 0; j < KEY_DIR_20; j++) {
            if (app.scr_flg[j + 530] != 0) {
                app.scr_hensu[1118 + app.scr_hensu[1117]] = (short)(j + 302);
                app.scr_hensu[1117] += 1;
            }
        }
    }

    /// <summary>
    /// Linear search of the stored list; returns 1 if found and 0 if not.
    /// </summary>
    int have_item_list_chk(GameLib app, int item_no) {
        int ret = 0;

        for(int i=0;i<app.scr_hensu[1117];i++){
            if(app.scr_hensu[1118 + i]==item_no) {
                ret = 1;
                break;
            }
        }
                
        return ret;
    }

    /// <summary>
    /// Appends without checking for duplicates; once 450 entries are stored, further items are
    /// dropped.
    /// </summary>
    void have_item_list_add(GameLib app, int item_no) {
        if(app.scr_hensu[1117] < 450) {
            app.scr_hensu[1118 + app.scr_hensu[1117]] = (short)item_no;
            app.scr_hensu[1117]++;
        }
    }

    /// <summary>
    /// Compacts the list in place, keeping the order and dropping ids whose flag is no longer
    /// positive; with [5, 303] and flag 5 cleared, the list becomes [303] and the count 1.
    /// </summary>
    void have_item_list_reset(GameLib app) {
        short[] temp = new short[218];
        
        int j = 0;
        for (int i = 0; i < app.scr_hensu[1117]; i++) {
            int flg;
            int item_id = app.scr_hensu[1118 + i];
            // Ids below 70 read the first flag range and all others read the range from 530.
            if (item_id < 70) {
                flg = app.scr_flg[item_id + 590];
            } else {
                flg = app.scr_flg[530 + (item_id - 302)];
            }
    
            if (flg > 0) {
                temp[j++] = (short)item_id;
            }
        }
        for (int i = 0; i < j; i++) {
            app.scr_hensu[1118 + i] = temp[i];
        }
        app.scr_hensu[1117] = (short)j;
    }

    /// <summary>
    /// Fills app.have_item_list with owned ids for one item group: group 0 is ids 0 to 69 plus the
    /// range from 302, group 4 is only the range from 302, and group 1 is ids 70 to 301.
    /// </summary>
    void item_list_make(GameLib app, int item_grp) {
        app.have_item_list_max = 0;
        int i;

        if (item_grp == 0) {
            for (i = 0; i < 70; i++) {
                if (app.scr_flg[i + 590] > 0) {
                    app.have_item_list[app.have_item_list_max++] = (short)i;
                }
            }

            for (i = 0; i < KEY_DIR_20; i++) {
                if (app.scr_flg[i + 530] != 0) {
                    app.have_item_list[app.have_item_list_max++] = (short)(i + 302);
                }
            }
        } else if (item_grp == 4) {
            for (i = 0; i < KEY_DIR_20; i++) {
                if (app.scr_flg[i + 530] != 0) {
                    app.have_item_list[app.have_item_list_max++] = (short)(i + 302);
                }
            }
        } else if (item_grp == 1) {
            for (i = 70; i < 302; i++) {
                if (app.scr_flg[i + 590] > 0) {
                    app.have_item_list[app.have_item_list_max++] = (short)i;
                }
            }
        } else  {
            // Any other group covers ids from item_base_tbl[grp] up to, but not including,
            // item_base_tbl[grp + 1]; here any non-zero flag counts, while groups 0 and 1 need a
            // positive one.
            int start = item_base_tbl[item_grp];
            short top = item_base_tbl[item_grp+1];
            for (i = start; i < top; i++) {
                if (app.scr_flg[i + 590] != 0) {
                    app.have_item_list[app.have_item_list_max] = (short)i;
                    app.have_item_list_max++;
                }
            }
        }
    }

    /// <summary>
    /// rnd is the percent chance of setting status bit status_idx on combatant idx; on a hit
    /// attack_hit_flg is set.
    /// </summary>
    void btl_status_set(GameLib app, int idx, int status_idx, int rnd) {
        
        // A chance of 200 skips every reduction below. Otherwise equipment check 269 halves it,
        // and for a player in formation 4 it is halved again: 60 becomes 30 and then 15.
        if (rnd != 200) {
            if (ace_soubi_chk_sub(app, idx, 269, 0) != 0) {
                rnd = rnd / 2;
            }
            if (idx < shared_data.btl_ply_max) {
                if (app.btl_jinkei_type == 4) {
                    rnd = rnd / 2;
                }
            }
        }
        // Indices from btl_ply_max on are enemies; unless btl_esc_flg is set, their chance is
        // forced to 10, again except for 200.
        if (idx >= shared_data.btl_ply_max) {
            if (!app.btl_esc_flg && rnd != 200) {
                rnd = 10;
            }

            // Enemies with the SYS_KEY_BUTTON_ON bit in their data and a number below 144 get a
            // chance of 0, even when 200 was passed.
            if ((app.monster_dat_tbl[idx - shared_data.btl_ply_max][KEY_DIR_5] & SYS_KEY_BUTTON_ON) != 0 &&
                app.btl_emy_no[idx - shared_data.btl_ply_max] < 144) {
                rnd = 0;
            }
        }
        // The roll is compared against a remainder below 100, so a chance of 100 or more hits on
        // any non-negative roll.
        if ((srnd(app) % 100) < rnd) {
            btl_stat_flg_set(app, idx, 1 << status_idx, 0);
            app.attack_hit_flg = true;
        }
    }

}
