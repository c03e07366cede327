/*
 * Queues character sprites for drawing each frame. Patterns are clipped against the screen edges
 * and a bottom cut-off line (draw_chr_line), scrolled, zoomed, and given a draw priority.
 * gctrl_char_disp walks the field characters and calls gctrl_gchr_disp for each one, which picks a
 * pattern from the tables. It then queues the acting character, hit effects and dropped items,
 * sorting and transferring the queued requests after each group. State is shared through app:
 * draw_chr_line, chr_disp_off_x/y, the zoom fields and the eight-entry gchr_up_disp buffer, which
 * a mode 0 call empties and a later non-zero mode call replays. gctrl_gchr_cnt_ctrl ticks the
 * per-character counters, and mon_item_drop_set fills the item slots that gctrl_char_disp draws.
 */
using UnityEngine;

public partial class gameSystem {

	/// <summary>
	/// Draws one chr_ptn pattern at screen position (x, y). When zoomFlg is 0 it clips the pattern
	/// to the visible area first. Clipped-off pixels on the left or top become skipX/skipY offsets
	/// into the source image. Example: x = -10 and width 40 give skipX = 10, x = 0 and a drawn
	/// source width of (40 - 10) / 2 = 15.
	/// </summary>
	private void draw_chr_sub_sub(gameSystem.GameLib app, int idx, int x, int y, int pat, int pri, int alpha, int zoomX, int zoomY, int zoomFlg) {
		int offX = app.chr_disp_off_x;
		int offY = app.chr_disp_off_y;
		int lineY = app.draw_chr_line;
		// Below -10000 the priority becomes -1. Zero means sort by screen y. A positive value is
		// lifted by 0x2400 above the y-sorted range. Values from -10000 to -1 pass through
		// unchanged.
		if (pri < -10000) {
			pri = -1;
		} else if (pri >= 0) {
			if (pri == 0) {
				pri = y;
			} else {
				pri += 0x2400;
			}
		}
		// chr_ptn holds four entries per pattern: source x, source y, width and height, all in
		// half-pixel units, so every entry is doubled here.
		pat *= 4;
		int width = chr_ptn[pat + 2] * 2;
		int skipX = 0;
		if (zoomFlg == 0) {
			if (x + width > app.scr_put_dot_size_x) {
				width = app.scr_put_dot_size_x - x;
				if (width <= 0) {
					return;
				}
			} else if (x + width <= 0) {
				return;
			}
			skipX = 0;
			if (x < 0) {
				skipX = 0 - x;
				x = 0;
			}
		}
		int height = chr_ptn[pat + 3] * 2;
		int skipY = 0;
		if (zoomFlg == 0) {
			// The bottom edge is clipped at draw_chr_line rather than the screen height.
			// gctrl_gchr_disp lowers this line so that a falling character is cut off at the fall
			// line.
			if (y + height > lineY) {
				height = lineY - y;
				if (height <= 0) {
					return;
				}
			} else if (y + height <= 0) {
				return;
			}
			skipY = 0;
			if (y < 0) {
				skipY = 0 - y;
				y = 0;
			}
		}
		// The screen offset is added only after clipping, so the clip tests work in view-relative
		// coordinates.
		x += (int)app.scr_ofs_x;
		y += (int)app.scr_ofs_y;
		// Shrinking keeps the sprite centred horizontally and anchored at its bottom. Example:
		// width 40, skipX 0, zoomX 50 gives x += 20 - 20 * 50 / 100 = 10. Height 40 at zoomY 50
		// gives y += 40 - 20 = 20. A zoom below 1 draws nothing.
		if (zoomX < 100 || zoomY < 100) {
			if (zoomX < 1 || zoomY < 1) {
				return;
			}
			if (zoomFlg == 0) {
				x += width / 2 - (width / 2 - skipX) * zoomX / 100;
				y += height - (height - skipY) * zoomY / 100;
			}
		}
		// At least two pixels must remain in each direction after clipping. Source rectangle
		// values go back to pattern units by halving, and zoom is passed doubled.
		if (skipX >= 0 && skipY >= 0 && height - skipY > 1 && width - skipX > 1) {
			if (idx == -1) {
				return;
			}
			// An image entry of -1 queues nothing.
			if (shared_data.all_img[idx] != -1) {
				SprReqSub(shared_data.all_img[idx], x, y, (chr_ptn[pat] * 2 + skipX + offX) / 2, (chr_ptn[pat + 1] * 2 + skipY + offY) / 2, (width - skipX) / 2, (height - skipY) / 2, 0, 0, zoomX * 2, zoomY * 2, 0, pri, 0, alpha, 100);
			}
		}
	}

	/// <summary>
	/// Works like draw_chr_sub_sub, but the source rectangle (sx, sy, sizX, sizY) is given directly
	/// and the anchor (ofsx, ofsy) is subtracted from the position. It always clips, uses one zoom
	/// for both axes, and passes no alpha.
	/// </summary>
	private void draw_chr_cut(gameSystem.GameLib app, int idx, int x, int y, int sx, int sy, int sizX, int sizY, int ofsx, int ofsy, int pri, int alpha, int zoom) {
		x -= ofsx;
		y -= ofsy;
		int lineY = app.draw_chr_line;
		// Unlike draw_chr_sub_sub, every value except -1 and 0 is offset here, negatives included.
		// Example: pri -5 becomes 0x23FB.
		if (pri < -10000) {
			pri = -1;
		} else if (pri != -1) {
			if (pri == 0) {
				pri = y;
			} else {
				pri += 0x2400;
			}
		}
		if (x + sizX > app.scr_put_dot_size_x) {
			sizX = app.scr_put_dot_size_x - x;
			if (sizX <= 0) {
				return;
			}
		} else if (x + sizX <= 0) {
			return;
		}
		int skipX = 0;
		if (x < 0) {
			skipX = 0 - x;
			x = 0;
		}
		if (y + sizY > lineY) {
			sizY = lineY - y;
			if (sizY <= 0) {
				return;
			}
		} else if (y + sizY <= 0) {
			return;
		}
		int skipY = 0;
		if (y < 0) {
			skipY = 0 - y;
			y = 0;
		}
		x += (int)app.scr_ofs_x;
		y += (int)app.scr_ofs_y;
		if (zoom < 100) {
			if (zoom < 1) {
				return;
			}
			x += sizX / 2 - (sizX / 2 - skipX) * zoom / 100;
			y += sizY - (sizY - skipY) * zoom / 100;
		}
		if (skipX >= 0 && skipY >= 0 && sizY - skipY > 1 && sizX - skipX > 1) {
			if (idx == -1) {
				return;
			}
			if (shared_data.all_img[idx] != -1) {
				SprReq(shared_data.all_img[idx], x, y, (sx + skipX) / 2, (sy + skipY) / 2, (sizX - skipX) / 2, (sizY - skipY) / 2, 0, 0, zoom * 2, zoom * 2, 0, pri, 0);
			}
		}
	}

	/// <summary>
	/// Since &amp;&amp; binds tighter than ||, there are two hiding cases. The acting character is
	/// hidden unless ply_act_flg is 4 or 11. Every character except 1 is hidden while effect 3 or 4
	/// runs with ply_efe_cnt &gt;= 0.
	/// </summary>
	private bool obj_draw_chk(gameSystem.GameLib app, int num) {
		if (num == app.ply_act_num && app.ply_act_flg != 4 && app.ply_act_flg != 11 || app.ply_efe_cnt >= 0 && num != 1 && (app.ply_efe_num == 3 || app.ply_efe_num == 4)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns 1 only for a character with flag bit 0 set and char type 1, otherwise -1.
	/// </summary>
	private int ply_disp_chk(gameSystem.GameLib app, int num) {
		if ((app.gchr_flg[num] & 1) == 0 || app.gchr_char_type[num] != 1) {
			return -1;
		}
		return 1;
	}

	/// <summary>
	/// Mode 0 queues all field characters and effects and empties the upper-layer buffer. A
	/// non-zero mode replays that buffer, so it must follow a mode 0 call in the same frame to draw
	/// what was buffered.
	/// </summary>
	private void gctrl_char_disp(gameSystem.GameLib app, int mode) {
		int plyShown = 0;
		if (mode == 0) {
			app.gchr_up_disp_cnt = 0;
			// The loop walks indices from high to low. The sub character and the partner NPC are
			// skipped at their own index and queued at the player's turn, just before the player.
			for (int cnt = app.eveChrCnt - 1; cnt >= 0; cnt--) {
				int skip = 0;
				if (cnt == app.plyIdx && app.ply_efe_num >= 3) {
					skip = 1;
				}
				if (skip == 0 && cnt != app.ply_sub_num && (ply_npc_chk(app) == 0 || ply_npc_get(app) != cnt) && obj_draw_chk(app, cnt)) {
					if (plyShown == 0 && ply_disp_chk(app, cnt) > 0) {
						plyShown = 1;
					}
					if (cnt == app.plyIdx && ply_npc_chk(app) != 0) {
						gctrl_gchr_disp(app, ply_npc_get(app));
					}
					if (cnt == app.plyIdx && gchr_chk_life(app, app.ply_sub_num)) {
						gctrl_gchr_disp(app, app.ply_sub_num);
					}
					if (gchr_chk_life(app, cnt)) {
						gctrl_gchr_disp(app, cnt);
					}
				}
			}
			SprReqSort(0, shared_data.spr_req_cnt);
			SprReqTrans(0, shared_data.spr_req_cnt, 1);
			// During effects 3 and 4 the method returns here, so hit effects and dropped items are
			// not queued at all.
			if (app.ply_efe_cnt >= 0 && (app.ply_efe_num == 3 || app.ply_efe_num == 4)) {
				return;
			}
			// The acting character is queued as its own group. In flag states 6 and 7,
			// obj_draw_chk excluded it from the main loop.
			if (app.ply_act_num > 0 && (app.ply_act_flg == 7 || app.ply_act_flg == 6 || (app.scr_hensu[1394] & KEY_DIR_0) != 0)) {
				gctrl_gchr_disp(app, app.ply_act_num);
			}
			SprReqSort(0, shared_data.spr_req_cnt);
			SprReqTrans(0, shared_data.spr_req_cnt, 1);
			// There are ten hit-effect slots. For attribute 1 the pattern alternates between two
			// consecutive patterns as the count changes parity. Pattern 396 takes its centre from
			// row 5 of dam_cen_tbl instead of the attribute row.
			for (int i = 0; i < 10; i++) {
				if (app.brk_hit_cnt[i] > 0) {
					int pat = dam_ptn_tbl[(int)app.brk_hit_atr[i]];
					if (app.brk_hit_atr[i] == 1) {
						pat += app.brk_hit_cnt[i] & 1;
					}
					int dx = app.brk_chr_x[i] + KEY_DIR_18 - app.scr_x;
					int dy = app.brk_chr_y[i] + KEY_DIR_18 - app.scr_y;
					if (pat == 396) {
						dx -= dam_cen_tbl[5][0];
						dy -= dam_cen_tbl[5][1];
					} else {
						dx -= dam_cen_tbl[(int)app.brk_hit_atr[i]][0];
						dy -= dam_cen_tbl[(int)app.brk_hit_atr[i]][1];
					}
					draw_chr(app, KEY_DIR_21, dx, dy, pat, dy);
					// The count only decreases outside the menu and magic selection, so effects
					// hold still while those are open.
					if (app.scr_flg[KEY_DIR_24] == 0 || app.scr_flg[1212] != 0) {
						if (shared_data.mnuFlg == 0 && app.magSelFlg == 0) {
							app.brk_hit_cnt[i]--;
						}
					}
				}
			}
			SprReqSort(0, shared_data.spr_req_cnt);
			SprReqTrans(0, shared_data.spr_req_cnt, 1);
			for (int i = 0; i < 8; i++) {
				// Items draw steadily while their count is above KEY_DIR_28, then only on even
				// counts, which makes them blink. Positions are stored multiplied by KEY_DIR_4 and
				// are divided back here.
				if (app.itemDspCnt[i] != 0 && (app.itemDspCnt[i] > KEY_DIR_28 || (app.itemDspCnt[i] & 1) == 0)) {
					int efe = app.itemDspEfe[i];
					draw_chr(app, KEY_DIR_21, app.itemDspPosX[i] / KEY_DIR_4 - app.scr_x, app.itemDspPosY[i] / KEY_DIR_4 - app.scr_y, efe, app.itemDspPosY[i] / KEY_DIR_4 - app.scr_y);
				}
			}
		}
		SprReqSort(0, shared_data.spr_req_cnt);
		SprReqTrans(0, shared_data.spr_req_cnt, 1);
		if (mode != 0) {
			for (int i = 0; i < app.gchr_up_disp_cnt; i++) {
				draw_chr_sub(app, app.gchr_up_disp_img[i], app.gchr_up_disp_x[i], app.gchr_up_disp_y[i], app.gchr_up_disp_pat[i], app.gchr_up_disp_pri[i], app.gchr_up_disp_alp[i], app.gchr_up_disp_zom[i]);
			}
			bos_war_item_ckpt_draw(app);
		}
	}

	/// <summary>
	/// Returns the same doubled width that draw_chr_sub_sub clips against. get_chr_ptn_size_h does
	/// the same for height.
	/// </summary>
	private int get_chr_ptn_size_w(int pat) {
		pat *= 4;
		int size = chr_ptn[pat + 2] * 2;
		return size;
	}

	private int get_chr_ptn_size_h(int pat) {
		pat *= 4;
		int size = chr_ptn[pat + 3] * 2;
		return size;
	}

	private int monster_shadow_disp_chk(gameSystem.GameLib app, int num) {
		int disp = 1;
		// Only the low 16 bits of the stat index select the status entry. Bit 2 of that status
		// turns the shadow off (returns 0).
		int statIdx = app.gchr_stat_idx[num] & 65535;
		if ((monster_status_get(app, statIdx, KEY_DIR_1) & 2) != 0) {
			disp = 0;
		}
		return disp;
	}

	/// <summary>
	/// For characters (mod 0) some cases always count as on-screen. When no attribute size is set,
	/// the size defaults to 60 by 60. Any other mod tests shot sizes instead.
	/// </summary>
	private bool chk_scr_area(gameSystem.GameLib app, int num, int x, int y, int ofs, int mod) {
		int sizeX;
		int sizeY;
		if (mod == 0) {
			if (num < 2 && app.scr_flg[KEY_DIR_3] != 0 || (app.ply_act_num == num || (app.gchr_flg[num] & 8192) != 0)) {
				return true;
			}
			sizeX = app.gchr_atr_size_x[num];
			sizeY = app.gchr_atr_size_y[num];
			if (sizeX <= 0) {
				sizeY = 60;
				sizeX = 60;
			}
		} else {
			sizeX = app.tama_size_x[num];
			sizeY = app.tama_size_y[num];
		}
		// The bound is inclusive, so viewports 0 through scr_hensu[290] are tested. Left and top
		// get an extra 60 of margin. Example: viewport x 0, width 320, ofs 60 accepts x + size >
		// -120 and x < 380.
		for (int i = 0; i <= app.scr_hensu[290]; i++) {
			if (x + sizeX > app.v2_scr_x[i] - ofs - 60 && x < app.v2_scr_x[i] + ofs + app.v2_scr_put_dot_size_x[i] && y + sizeY > app.v2_scr_y[i] - ofs - 60 && y < app.v2_scr_y[i] + ofs + app.v2_scr_put_dot_size_y[i]) {
				return true;
			}
		}
		return false;
	}

	private void gchr_up_disp(gameSystem.GameLib app, int img, int x, int y, int pat, int pri, int alp, int zom) {
		int cnt = app.gchr_up_disp_cnt;
		// The buffer has eight entries. Extra requests are dropped, and every value is truncated
		// to short.
		if (cnt >= 0 && cnt < 8) {
			app.gchr_up_disp_img[cnt] = (short)img;
			app.gchr_up_disp_pat[cnt] = (short)pat;
			app.gchr_up_disp_x[cnt] = (short)x;
			app.gchr_up_disp_y[cnt] = (short)y;
			app.gchr_up_disp_pri[cnt] = (short)pri;
			app.gchr_up_disp_alp[cnt] = (short)alp;
			app.gchr_up_disp_zom[cnt] = (short)zom;
			app.gchr_up_disp_cnt += 1;
		}
	}

	/// <summary>
	/// Early returns skip characters at position (0, 0), player slots switched off by a negative
	/// scr_hensu, and, on odd sysTim frames, characters whose blink flag is set.
	/// </summary>
	private void gctrl_gchr_disp(gameSystem.GameLib app, int num) {
		int drawFlg = 2;
		int stsFlg = 0;
		int dx = 0;
		int dy = 0;
		if (app.gchr_x[num] == 0 && app.gchr_y[num] == 0) {
			return;
		}
		if (num < 2 && app.scr_hensu[269 + num] < 0) {
			return;
		}
		if ((app.gchr_flg[num] & SYS_KEY_BUTTON_ON) != 0 && (app.sysTim & 1) == 0) {
			return;
		}
		app.chr_disp_off_y = 0;
		app.chr_disp_off_x = 0;
		int shadowChk = monster_shadow_disp_chk(app, num);
		int inView = 0;
		int halfAlpha = 0;
		int plyNo = -1;
		int muki = app.gchr_muki[num];
		// A facing of 127 is drawn as facing 3.
		if (muki == 127) {
			muki = 3;
		}
		int zoom = 100;
		int areaOfs = 0;
		int fallLine;
		if (num < 2) {
			if (app.chr_ptn_lock_wait[num] > 0) {
				app.chr_ptn_lock_wait[num]--;
			}
			fallLine = app.draw_fall_line_fall[num];
		} else {
			fallLine = app.draw_fall_line;
		}
		if (app.ply_act_num == num) {
			areaOfs = 60;
		}
		// Zoom applies only while a cut-off line is active and this character is a zoom target.
		// Player slots use their own fall zoom.
		if (app.draw_chr_line != 0 && (app.draw_chr_zoom_idx == num || app.draw_chr_zoom_idx_sub == num || num < 2 && (app.scr_hensu[1394] & 4096) != 0)) {
			if (num < 2) {
				zoom = app.draw_chr_zoom_fall[num];
			} else {
				zoom = app.draw_chr_zoom;
			}
		}
		if (app.gchr_talk_flg[num] != -1) {
			muki = app.gchr_talk_flg[num];
		}
		// The acting character gets a 60-pixel wider in-view box on every side except the bottom.
		if (app.gchr_x[num] >= app.scr_min_x - areaOfs && app.gchr_x[num] < app.scr_max_x + areaOfs && app.gchr_y[num] >= app.scr_min_y - areaOfs && app.gchr_y[num] < app.scr_max_y) {
			inView = 1;
		}
		if (num < 2) {
			plyNo = num;
			if (chk_ply_spc(app, app.plyIdx, 0) != 0) {
				halfAlpha = 1;
			}
		}
		if ((app.gchr_flg[num] & KEY_DIR_20) == 0 && app.gchr_image_num[num] != 0 && chk_scr_area(app, num, (int)app.gchr_x[num], (int)app.gchr_y[num], 60, 0)) {
			dx = (int)app.gchr_x[num] - (int)app.scr_x;
			dy = (int)app.gchr_y[num] - (int)app.scr_y;
			// Height z lifts the sprite on screen.
			dy -= (int)app.gchr_z[num] / KEY_DIR_20;
			if (app.gchr_add_pru_cnt[num] != 0) {
				dx += (int)app.gchr_add_pru[num];
			}
			if (gchr_shadow_disp(app, num, (int)app.gchr_x[num], (int)app.gchr_y[num]) > 0) {
				drawFlg = 1;
			}
			if (app.gchr_image_num[num] >= KEY_DIR_MAX) {
				int pat = app.image_ptn[(int)app.gchr_image_num[num]];
				if ((pat & 32768) == 0) {
					// With bit 15 clear, the value selects a chr_ptn_tbl row. The column is
					// direction times 4 plus the frame, ptn_cnt / 6. Example: muki 2, ptn_cnt 13
					// gives column 8 + 2 = 10. With bit 15 set, the low bits are the pattern
					// itself.
					pat = chr_ptn_tbl[pat & 32767][muki * 4 + (int)app.gchr_ptn_cnt[num] / 2 / 3];
				} else {
					pat &= 32767;
				}
				// An event character that is falling gets draw_chr_line set to the fall line in
				// view coordinates, so its lower part is clipped. Its zoom shrinks by 7 or 3 per
				// call while above 10.
				if ((num == app.chr_eve_num || num == app.chr_eve_num_sub) && fallLine != 0) {
					int fallIdx = -1;
					int zoomVal = app.draw_chr_zoom;
					if (num == app.chr_eve_num_sub) {
						if (app.chr_eve_num == 0) {
							fallIdx = app.chr_eve_num;
							zoomVal = app.draw_chr_zoom_fall[fallIdx];
						}
						app.draw_chr_zoom_idx_sub = num;
					} else {
						app.draw_chr_zoom_idx = num;
					}
					app.draw_chr_line = fallLine - (app.scr_y + app.chr_eve_fal_siz);
					app.gchr_dam_cnt[num] = 0;
					if (fallIdx != -1) {
						app.draw_chr_line = fallLine - app.scr_y;
						if (zoomVal > 10) {
							zoomVal -= 7;
						}
					} else {
						app.draw_chr_line = fallLine - app.scr_y;
						if (zoomVal > 10) {
							zoomVal -= 3;
						}
					}
					app.draw_chr_zoom = zoomVal;
					drawFlg = 1;
				}
				if (inView != 0) {
					int imgNum = app.gchr_image_num[num];
					int imgIdx = chr_ptn_idx_tbl[imgNum][1];
					draw_chr_sub(app, imgIdx, dx, dy, pat, -100, 100, zoom);
				}
				// The cut-off line is restored to the full screen height so that later draws are
				// not clipped.
				app.draw_chr_line = (int)app.scr_put_dot_size_y;
			} else {
				int npcNum = ply_npc_get(app);
				int priOfs = 0;
				if (num == app.ply_sub_num || (npcNum > 0 && npcNum == num)) {
					// Priority goes 2 below the y value for the sub character and the partner NPC,
					// so they order apart from a character at the same y.
					priOfs = -2;
				}
				// Types other than the listed ones skip drawing on odd damage counts, giving a hit
				// flicker.
				if (app.gchr_char_type[num] == 1 || app.gchr_move_type[num] == 9 || app.gchr_char_type[num] == 3 || app.gchr_char_type[num] == 8 || (app.gchr_dam_cnt[num] & 1) == 0) {
					// While scr_flg[KEY_DIR_25] is set, a player slot is replaced by a fixed
					// pattern set from image 95. Only plyIdx is drawn this way, and drawFlg 0
					// stops the normal draw.
					if (num < 2 && app.scr_flg[KEY_DIR_25] != 0 && (num == app.plyIdx || (app.scr_hensu[1394] & 2) == 0)) {
						if (num == app.plyIdx) {
							int pat = chr_ptn_tbl[KEY_DIR_25][muki * 4 + (int)app.gchr_ptn_cnt[num] / 2 / 3];
							int imgIdx = chr_ptn_idx_tbl[95][1];
							draw_chr_sub(app, imgIdx, dx - KEY_DIR_18, dy - KEY_DIR_18, pat, dy + priOfs, 100, zoom);
						}
						drawFlg = 0;
						if (app.gchr_dmg[num] >= 0 && app.scr_hensu[11] != num) {
							stsFlg |= 1;
						}
						if (app.gchr_change[num] >= 0) {
							stsFlg |= 2;
						}
						if (plyNo != -1) {
							stsFlg |= 4;
						}
					} else if (app.scr_flg[KEY_DIR_25] != 0 && npcNum > 0 && npcNum == num && ply_npc_act_chk(app) != 0) {
						drawFlg = 0;
					} else if (app.gchr_move_type[num] == 0) {
						// For player slots (move type 0), image_ptn[1] is rewritten each call to
						// pick that slot's pattern set. KEY_DIR_22 + num is used while the
						// scr_hensu[1394] bit for that slot is set. KEY_DIR_24 + num is used
						// during forced movement, with the facing taken from its low 2 bits.
						app.image_ptn[1] = (short)(KEY_DIR_20 + num);
						int flgMask = KEY_DIR_0;
						if (num == 1) {
							flgMask = 4;
						}
						if ((app.scr_hensu[1394] & flgMask) != 0) {
							app.image_ptn[1] = (short)(KEY_DIR_22 + num);
							if (num == app.ply_act_num) {
								// The acting character copies the player's animation counter so
								// both stay in step.
								app.gchr_ptn_cnt[num] = app.gchr_ptn_cnt[app.plyIdx];
								drawFlg = 1;
							}
						} else if ((app.ply_fmov_muki[num] & 4) != 0) {
							app.image_ptn[1] = (short)(KEY_DIR_24 + num);
							muki = app.ply_fmov_muki[num] & 3;
						}
						if ((num == app.chr_eve_num || num == app.chr_eve_num_sub) && fallLine != 0) {
							int zoomVal = app.draw_chr_zoom;
							if (num < 2) {
								zoomVal = app.draw_chr_zoom_fall[num];
							}
							if (num == app.chr_eve_num_sub) {
								app.draw_chr_zoom_idx_sub = num;
							} else {
								app.draw_chr_zoom_idx = num;
							}
							app.gchr_dam_cnt[num] = 0;
							if (num < 2) {
								app.draw_chr_line = fallLine - app.scr_y;
								if (zoomVal > 10) {
									zoomVal -= 7;
								}
							} else {
								app.draw_chr_line = fallLine - app.scr_y;
								if (zoomVal > 10) {
									zoomVal -= 3;
								}
							}
							if (num < 2) {
								app.draw_chr_zoom_fall[num] = zoomVal;
							} else {
								app.draw_chr_zoom = zoomVal;
							}
							drawFlg = 1;
						}
					}
					if (drawFlg > 0) {
						if (inView != 0) {
							int imgNum = app.gchr_image_num[num];
							int pat = app.image_ptn[imgNum];
							if (num >= 2 && imgNum < KEY_DIR_MAX && app.gchr_spc[num] == 9 && ply_npc_chk(app) != 0 && (app.ply_npc_muki & 4) != 0) {
								pat = 1;
							}
							if (num < 2) {
								// A slide key takes priority over the pattern lock. A lock of -1
								// is ignored unless a slide key is present. The resulting
								// direction is written back to gchr_muki, so the facing persists.
								if ((app.chr_ptn_lock[num] != 0L || app.suberi_key[num] != 0L) && (app.chr_ptn_lock[num] != -1L || app.suberi_key[num] != 0L)) {
									int keyVal;
									if (app.suberi_key[num] != 0L) {
										keyVal = (int)app.suberi_key[num];
									} else {
										keyVal = (int)app.chr_ptn_lock[num];
									}
									int vect = key_vect_get(keyVal);
									if (vect != -1) {
										if ((app.scr_hensu[1394] & KEY_DIR_0) != 0) {
											vect &= 3;
										} else if ((vect & 4) != 0) {
											app.image_ptn[1] = (short)(KEY_DIR_24 + num);
											vect &= 3;
										} else {
											app.image_ptn[1] = (short)(KEY_DIR_20 + num);
										}
										pat = app.image_ptn[(int)app.gchr_image_num[num]];
										muki = vect & KEY_DIR_3;
										app.gchr_muki[num] = (sbyte)muki;
									}
								}
							}
							if ((pat & 32768) == 0) {
								pat = chr_ptn_tbl[pat & 32767][muki * 4 + (int)app.gchr_ptn_cnt[num] / 2 / 3];
							} else {
								pat &= 32767;
							}
							int alpha = 100;
							if (halfAlpha != 0) {
								// Alpha 100 is fully opaque. While invincibility time runs, alpha
								// drops to 75% for two frames out of every four (sysTim bit 1).
								// Example: 100 becomes 75.
								alpha = KEY_DIR_ANA_ALL;
							}
							if (app.gchr_mtk_cnt[num] > 0 && (app.sysTim >> 1 & 1) != 0) {
								alpha = alpha * 75 / 100;
							}
							// Only the controlled player may use the pattern-control drawing path,
							// which takes the place of the normal pattern.
							int ctrlIdx = -1;
							if (num == app.plyIdx) {
								ctrlIdx = gchr_ptn_ctrl_idx_get(app, num);
							}
							if (ctrlIdx != -1) {
								gchr_ptn_ctrl_draw(app, ctrlIdx, dx + KEY_DIR_18, dy + 59, dy + priOfs, 100, zoom);
							} else {
								int imgIdx = chr_ptn_idx_tbl[(int)app.gchr_image_num[num]][1];
								if ((app.gchr_flg2[num] & KEY_DIR_20) != 0) {
									draw_chr_sub(app, imgIdx, dx, dy, pat, dy + priOfs, app.gchr_alpha[num], zoom);
								} else {
									draw_chr_sub(app, imgIdx, dx, dy, pat, dy + priOfs, alpha, zoom);
								}
							}
							if (app.gchr_dmg[num] >= 0 && app.scr_hensu[11] != num) {
								stsFlg |= 1;
							}
							if (app.gchr_change[num] >= 0) {
								stsFlg |= 2;
							}
							if (plyNo != -1) {
								stsFlg |= 4;
							}
						}
					}
					app.draw_chr_line = (int)app.scr_put_dot_size_y;
				}
			}
		}
		// The offsets are cleared again so that later draws are not shifted.
		app.chr_disp_off_x = 0;
		app.chr_disp_off_y = 0;
	}

	private void ply_efe_draw_clr(gameSystem.GameLib app) {
		app.ply_plt_cnt = 0;
	}

	private void lv_up_anim_draw(gameSystem.GameLib app, int x, int y, int wsx, int wsy, int pidx, int typ) {
	}

	/// <summary>
	/// Runs once per frame per character. It counts the timers down to zero, and for images below
	/// KEY_DIR_MAX it resets a negative damage count to 0.
	/// </summary>
	private void gctrl_gchr_cnt_ctrl(gameSystem.GameLib app, int num) {
		if (num < 2 && app.scr_hensu[269 + num] < 0) {
			return;
		}
		if ((app.gchr_flg[num] & KEY_DIR_20) == 0) {
			if (app.gchr_mtk_cnt[num] != 0) {
				app.gchr_mtk_cnt[num]--;
			}
			if (app.gchr_atk_cnt[num] != 0) {
				app.gchr_atk_cnt[num]--;
			}
			if (app.gchr_char_type[num] == 0 && app.ply_slw_cnt[num] > 0) {
				app.ply_slw_cnt[num]--;
			}
			if (app.gchr_out_cnt[num] != 0) {
				app.gchr_out_cnt[num]--;
			}
			if (app.gchr_image_num[num] != 0) {
				if (app.gchr_image_num[num] < KEY_DIR_MAX) {
					if (app.gchr_dam_cnt[num] > 0) {
						app.gchr_dam_cnt[num]--;
					} else {
						app.gchr_dam_cnt[num] = 0;
					}
					if ((app.gchr_flg[num] & 8) != 0 && app.gchr_dam_cnt[num] == 0) {
						if (app.gchr_char_type[num] == 0 && (app.gchr_flg[num] & 1048576) != 0) {
							app.gchr_move_muki[num] = app.gchr_muki[num];
						}
						// When the hit state ends, bits 8, 1024 and 1048576 of the flags are
						// cleared. If the controlled player has 0 HP at that point, the death
						// state is raised.
						app.gchr_flg[num] &= -1049609;
						if (app.gchr_hp[num] == 0 && num == app.plyIdx) {
							app.plyDth = 1;
							app.scr_hensu[0] = 1;
						}
					}
				}
				gchr_ptn_add(app, num, 1);
			}
		}
	}

	private void mon_item_drop_set(gameSystem.GameLib app, int num) {
		int probBonus = 0;
		int dropIdx = -1;
		// Weight / 10 must be 1 to 9 to select a drop table row. Each of the nine entries rolls 1
		// to 100 independently against the low byte of its entry (capped at 100), and the first
		// success wins. Example: an entry of 30 succeeds on rolls 1 through 30.
		int weight = app.gchr_weight[num] / 10;
		if (weight > 0 && weight < 10) {
			int plyDiff = app.plyIdx;
			int diffLv = app.scr_hensu[269 + plyDiff];
			for (int i = 0; i < 9; i++) {
				int rnd = srnd(app) % 100 + 1;
				int prob = item_mst_tbl[weight][i] & 255;
				if (prob > 0) {
					prob += probBonus;
				}
				if (prob > 100) {
					prob = 100;
				}
				if (rnd <= prob) {
					dropIdx = i;
					break;
				}
			}
		}
		if (dropIdx >= 0) {
			int slot = 0, spdIdx = 0;
			// The drop goes into the first free display slot. If all eight are busy, the drop is
			// lost.
			for (slot = 0; slot < 8; slot++) {
				if (app.itemDspCnt[slot] == 0) {
					break;
				}
			}
			if (slot < 8) {
				app.itemDspCnt[slot] = SYS_KEY_BUTTON_ON;
				app.itemDspTch[slot] = 0;
				app.itemDspIdx[slot] = item_get_tbl[dropIdx];
				app.itemDspEfe[slot] = item_drp_efe[dropIdx];
				app.itemDspBseY[slot] = (app.gchr_y[num] + KEY_DIR_4) * KEY_DIR_4;
				// Positions are kept multiplied by KEY_DIR_4. The item is centred over the
				// monster's attribute width, and its Y speed starts at -32.
				app.itemDspPosX[slot] = (app.gchr_x[num] + (app.gchr_atr_size_x[num] - get_chr_ptn_width(app, item_drp_efe[dropIdx])) / 2) * KEY_DIR_4;
				app.itemDspPosY[slot] = app.gchr_y[num] * KEY_DIR_4;
				app.itemDspSpdX[slot] = itemDspSpdX_tbl[spdIdx];
				app.itemDspSpdY[slot] = -32;
			}
		}
	}
}
