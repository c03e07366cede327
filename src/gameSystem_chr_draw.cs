/*
 * Draws map characters and the icons shown above them. gchr_disp turns one character's world
 * position, scroll offsets and z height into a screen position. It then chooses an image table and
 * pattern, through chr_pat_get or a monster pattern table, and passes them to draw_chr,
 * draw_chr_tbl or draw_chr_trans. Those draw calls cull or clip, then branch on
 * app.img_type_tbl[idx] to IdrawImageNumCut (type 1) or drawTex_cut (type 2). app.trans_mode and
 * shared_data.sprite_hanten_flg are set just before a draw and reset after it. gchr_ptn_add
 * advances the counter that chr_pat_get_sub reads, and fukidasi_ctrl ages the gchr_fuk values that
 * fukidasi_draw shows.
 */
using UnityEngine;

public partial class gameSystem 
{
	private void draw_chr(gameSystem.GameLib app, int idx, int x, int y, short pat, int kage)
	{
		int			w;
		int		h;
		int		dw;
		int		dh;
		int[]	sz = new int[4];
		int		sw;
		int		sh;
		int		xx;
		int		yy;
		int		cut;
		int		yoko;
		// Each pattern is a 6-short record in chr_ptn. Entries 0–3 feed the cut rectangle, and
		// entries 4 and 5 are offsets subtracted from x and y. For example, pat 3 reads entries 18
		// to 23.
		pat *= (short)(6);
		h = this.chr_ptn[pat + 3] & 255;
		dw = this.chr_ptn[pat + 4];
		dh = this.chr_ptn[pat + 5];
		w = this.chr_ptn[pat + 2] & 255;
		cut = -this.screen_ofx;
		yoko = app.@scr_put_dot_size_x;
		// When zoomed, the cull window is widened by half of screen_width on each side.
		if (this.layer_zoom[1] != 1f || this.zoom_normal_flg != 0)
		{
			cut = -this.screen_ofx - (this.screen_width / 2);
			yoko = app.@scr_put_dot_size_x + (this.screen_width / 2);
		}
		// Worked example: yoko 640, x 650, dw 20, w 48 gives a right edge of 678, so w is trimmed
		// to 10. Only the type 2 visibility test uses the trimmed w; type 1 still gets the full
		// width from chr_ptn.
		if (((x - dw) + w) > yoko)
		{
			w = (yoko - (x - dw));
			if (w <= 0)
			{
				return;
			}
		}
		else if (((x - dw) + w) <= cut)
		{
			return;
		}
		// The screen offsets are added only after culling, so culling works in unoffset
		// coordinates.
		x += app.@scr_ofs_x;
		y += app.@scr_ofs_y;
		if (kage != 0)
		{
			// When kage is nonzero, pattern 222 is drawn before the character sprite, at the
			// sprite's left edge and KEY_DIR_20 lower.
			draw_ptn_sub2(app, 222, x - dw, y + KEY_DIR_20, 100, 100, 0, 70, 100, 0, 0, 0, 0, 0, 0);
		}
		// Only a trans_mode of exactly 4 sets sprite_hanten_flg. The flag is cleared at the end so
		// it does not carry into later draws.
		if (app.@trans_mode == 4)
		{
			this.shared_data.@sprite_hanten_flg = (int)(1);
		}
		if (app.@img_type_tbl[idx] == 1)
		{
			IdrawImageNumCut(idx, x - dw, y - dh, this.chr_ptn[(int)(pat)], this.chr_ptn[pat + 1], this.chr_ptn[pat + 2], h);
		}
		else if (app.@img_type_tbl[idx] == 2)
		{
			sw = x - dw;
			sh = y - dh;
			sz[0] = this.chr_ptn[(int)(pat)] & 255;
			sz[1] = this.chr_ptn[pat + 1] & 255;
			xx = w;
			yy = h;
			// The clamped values only decide whether anything is visible. drawTex_cut still
			// receives the unclamped position and the full rectangle.
			if (sw < 0)
			{
				xx += sw;
				sw = 0;
			}
			if (sh < 0)
			{
				yy += sh;
				sh = 0;
			}
			if (xx > 0 && yy > 0)
			{
				sz[2] = this.chr_ptn[pat + 2] & 255;
				sz[3] = this.chr_ptn[pat + 3] & 255;
				this.drawTex_cut(app, idx, x - dw, y - dh, 0, 0, 1, sz);
			}
		}
		this.shared_data.@sprite_hanten_flg = (int)(0);
	}
	
	private void draw_chr_trans(gameSystem.GameLib app, int idx, int x, int y, short[] tbl, int flg, int alpha)
	{
		int		w;
		int		h;
		int		sw;
		int		sh;
		int[]	sz = new int[4];
		int		xx;
		int		yy;
		int	dw;
		w = tbl[3] & 255;
		h = tbl[4] & 255;
		dw = tbl[5] & 255;
		// flg 8 sets sprite_hanten_flg for both image types. For type 2, the switch below also
		// maps the single-bit flg values 1 to 64 onto trans_mode 1 to 7, and any other value gives
		// 0.
		if (flg == 8)
		{
			this.shared_data.@sprite_hanten_flg = (int)(1);
		}
		if (app.@img_type_tbl[idx] == 1)
		{
			// tbl[4] is subtracted from x, tbl[5] from y, and tbl[3] is passed as the last size
			// argument.
			IdrawImageNumCut(idx, x - h, y - dw, tbl[0], tbl[1], tbl[2], w);
		}
		else if (app.@img_type_tbl[idx] == 2)
		{
			switch (flg)
			{
				case 1:
				{
					app.@trans_mode = 1;
					break;
				}

				case 2:
				{
					app.@trans_mode = 2;
					break;
				}

				case 4:
				{
					app.@trans_mode = 3;
					break;
				}

				case 8:
				{
					app.@trans_mode = 4;
					break;
				}

				case 16:
				{
					app.@trans_mode = 5;
					break;
				}

				case 32:
				{
					app.@trans_mode = 6;
					break;
				}

				case 64:
				{
					app.@trans_mode = 7;
					break;
				}

				default:
				{
					app.@trans_mode = 0;
					break;
				}
			}
			sw = x - h;
			sh = y - dw;
			sz[0] = tbl[0] & 255;
			sz[1] = tbl[1] & 255;
			xx = sz[2] = tbl[2] & 255;
			yy = sz[3] = tbl[3] & 255;
			if (sw < 0)
			{
				xx += sw;
				sw = 0;
			}
			if (sh < 0)
			{
				yy += sh;
				sh = 0;
			}
			// Modes 1, 3, 5 and 7 swap the clipped width and height before the visibility test.
			// The swap goes through sz[2], so drawTex_cut then receives the clipped width there.
			if (app.@trans_mode == 1 || app.@trans_mode == 3 || app.@trans_mode == 5 || app.@trans_mode == 7)
			{
				sz[2] = (int)(xx);
				xx = yy;
				yy = (int)(sz[2]);
			}
			if (xx > 0 && yy > 0)
			{
				this.drawTex_cut(app, idx, x - h, y - dw, alpha, 0, 1, sz);
			}
			// trans_mode is reset after the draw so later draws start from mode 0.
			app.@trans_mode = 0;
		}
		this.shared_data.@sprite_hanten_flg = (int)(0);
	}
	
	/// <summary>
	/// Same as draw_chr_trans without flags or alpha: the same tbl layout, the same clamp-then-test
	/// visibility check, and alpha 0.
	/// </summary>
	private void draw_chr_tbl(gameSystem.GameLib app, int idx, int x, int y, short[] tbl)
	{
		int		w;
		int		h;
		int		sw;
		int		sh;
		int[]	sz = new int[4];
		int		xx;
		int		yy;
		int	dw;
		w = tbl[3] & 255;
		h = tbl[4] & 255;
		dw = tbl[5] & 255;
		if (app.@img_type_tbl[idx] == 1)
		{
			IdrawImageNumCut(idx, x - h, y - dw, tbl[0], tbl[1], tbl[2], w);
		}
		else if (app.@img_type_tbl[idx] == 2)
		{
			sw = x - h;
			sh = y - dw;
			sz[0] = tbl[0] & 255;
			sz[1] = tbl[1] & 255;
			xx = sz[2] = tbl[2] & 255;
			yy = sz[3] = tbl[3] & 255;
			if (sw < 0)
			{
				xx += sw;
				sw = 0;
			}
			if (sh < 0)
			{
				yy += sh;
				sh = 0;
			}
			if (xx > 0 && yy > 0)
			{
				this.drawTex_cut(app, idx, x - h, y - dw, 0, 0, 1, sz);
			}
		}
	}
	
	/// <summary>
	/// Looks up the character's base pattern in app.image_ptn, then resolves the frame for a facing
	/// and a counter.
	/// </summary>
	private int chr_pat_get(gameSystem.GameLib app, int chr, int muki, int cnt)
	{
		int	a;
		a = app.@image_ptn[chr];
		a = this.chr_pat_get_sub(app, a, muki, cnt);
		return a;
	}
	
	private int chr_pat_get_sub(gameSystem.GameLib app, int pat, int muki, int cnt)
	{
		// With bit 15 clear, pat is a row in chr_ptn_tbl holding 4 frame slots per muki, and the
		// frame advances every 6 counts. For example, muki 2 and cnt 13 give column 8 + 2 = 10.
		// With bit 15 set, the low 15 bits are used directly as the pattern.
		if ((pat & 32768) == 0)
		{
			pat = this.chr_ptn_tbl[pat][muki * 4 + cnt / 2 / 3];
		}
		else
		{
			pat &= 32767;
		}
		return pat;
	}
	
	private void gchr_draw_chr(gameSystem.GameLib app, int idx, int x, int y, short pat, int alpha, int rgb_alpha, int kage)
	{
		// Only a fully opaque draw (100 and 100) takes the plain path; any other alpha goes to
		// draw_chr_alpha.
		if ((alpha == 100) && (rgb_alpha == 100))
		{
			this.draw_chr(app, idx, x, y, pat, kage);
		}
		else
		{
			this.draw_chr_alpha(app, idx, x, y, pat, alpha, rgb_alpha, kage);
		}
	}
	
	private void gchr_disp(gameSystem.GameLib app, int num)
	{
		int	grp;
		int			tbl_num;
		int			w;
		int			h;
		int			px;
		int			py;
		int			ptn;
		int			alpha;
		int			rgb_alpha;
		int			kage;
		int			json_num;
		int			mon_grp_num;
		int			zoom_zumare;
		int			demo_zumare;
		int			muki_jibun;
		grp = app.@gchr_image_num[num];
		// Nothing is drawn when flag KEY_DIR_20 is set, when the group is 0, or when the character
		// sits at world (0,0).
		if ((app.@gchr_flg[num] & KEY_DIR_20) == 0)
		{
			if (grp != 0)
			{
				if (app.@gchr_x[num] == 0 && app.@gchr_y[num] == 0)
				{
					return;
				}
				// With SYS_KEY_BUTTON_ON set, the character is drawn only on frames where sysTim
				// is odd, so it alternates between shown and hidden.
				if ((app.@gchr_flg[num] & SYS_KEY_BUTTON_ON) != 0)
				{
					if ((app.@sysTim & 1) == 0)
					{
						return;
					}
				}
				alpha = app.@gchr_alpha[num] & 255;
				rgb_alpha = 100;
				kage = 0;
				w = app.@gchr_x[num] - app.@scr_x + app.@map_write_ofx + app.@map_stop_err_ofx - this.screen_ofx;
				h = app.@gchr_y[num] - app.@scr_y + app.@map_write_ofy;
				// gchr_z counts in units of 4096, and subtracting it raises the sprite. For
				// example, z 8192 draws the sprite 2 pixels higher.
				h -= (int)((float)(app.@gchr_z[num]) / 4096f);
				w += app.@gchr_ofs_x[num] & 255;
				h += app.@gchr_ofs_y[num] & 255;
				if (app.@gchr_add_pru_cnt[num] != 0)
				{
					w += app.@gchr_add_pru[num];
				}
				// Under flag 4194304, alpha starts at 10 and rises with zoom from 1.1 upward. For
				// example, zoom 1.3 gives 10 + 60 = 70, and the value is capped at 100.
				if ((app.@gchr_flg[num] & 4194304) != 0)
				{
					alpha = 10;
					if (this.layer_zoom[1] >= 1.1f)
					{
						alpha += (int)((this.layer_zoom[1] - 1f) * 200f);
						if (alpha > 100)
						{
							alpha = 100;
						}
					}
				}
				if (grp >= KEY_DIR_MAX)
				{
					tbl_num = this.chr_ptn_idx_tbl[grp][1];
					ptn = this.chr_pat_get(app, grp, app.@gchr_muki[num], app.@gchr_ptn_cnt[num]);
					// Groups 69 to 73 are tiled in 60-pixel steps over the attribute size. For
					// example, a size of 120×60 draws at px 0 and 60.
					if (grp >= 69 && grp <= 73)
					{
						for (px = 0; px < app.@gchr_atr_size_x[num]; px += 60)
						{
							for (py = 0; py < app.@gchr_atr_size_y[num]; py += 60)
							{
								this.gchr_draw_chr(app, tbl_num, w + px, h + py, (short)(ptn), alpha, rgb_alpha, kage);
							}
						}
					}
					else
					{
						// For groups 63 and 75, the resolved pattern picks rgb_alpha (291 gives
						// 70, 292 gives KEY_DIR_28). The pattern is then replaced by a fixed one:
						// 219 for group 75, 202 for group 63.
						if (grp == 63 || grp == 75)
						{
							rgb_alpha = 100;
							if (ptn == 291)
							{
								rgb_alpha = 70;
							}
							else if (ptn == 292)
							{
								rgb_alpha = KEY_DIR_28;
							}
							if (grp == 75)
							{
								ptn = 219;
							}
							else
							{
								ptn = 202;
							}
						}
						this.gchr_draw_chr(app, tbl_num, w, h, (short)(ptn), alpha, rgb_alpha, kage);
					}
				}
				else if (grp >= KEY_DIR_ANA_ALL3)
				{
					// Groups from KEY_DIR_ANA_ALL3 up to KEY_DIR_MAX index rows of
					// map_mon_put_dat, and a first entry of 9999 skips drawing. Entry 1 packs
					// demo_zumare in its low byte and zoom_zumare in its high byte.
					json_num = grp - KEY_DIR_ANA_ALL3;
					mon_grp_num = app.@map_mon_put_dat[json_num][0];
					if (mon_grp_num != 9999)
					{
						zoom_zumare = 0;
						demo_zumare = 0;
						mon_grp_num = app.@map_mon_put_dat[json_num][0];
						demo_zumare = app.@map_mon_put_dat[json_num][1] & 255;
						zoom_zumare = app.map_mon_put_dat[json_num][1] & 65280;
						ptn = -1;
						if (ptn < 0)
						{
							// Pattern tables start at image 14. A zero demo_zumare draws plainly;
							// otherwise the sprite is drawn with flg 8, and alpha is 0 or 1
							// depending on zoom_zumare.
							short[] sp_tbl = app.map_mon_pat_tbl[mon_grp_num - 14];
							if (demo_zumare == 0)
							{
								this.draw_chr_tbl(app, mon_grp_num, w, h, sp_tbl);
							}
							else if (zoom_zumare == 0)
							{
								this.draw_chr_trans(app, mon_grp_num, w, h, sp_tbl, 8, 0);
							}
							else
							{
								this.draw_chr_trans(app, mon_grp_num, w, h, sp_tbl, 8, 1);
							}
						}
						else
						{
							ptn = this.chr_pat_get(app, app.@image_ptn[KEY_DIR_ANA_ALL3] + ptn, app.@gchr_muki[num], app.@gchr_ptn_cnt[num]);
							this.gchr_draw_chr(app, mon_grp_num, w, h, (short)(ptn), alpha, rgb_alpha, kage);
						}
					}
				}
				else
				{
					tbl_num = this.chr_ptn_idx_tbl[grp][1];
					muki_jibun = app.@gchr_muki[num];
					// When gchr_talk_flg is not -1, it replaces the facing used to pick the
					// pattern.
					if (app.@gchr_talk_flg[num] != -1)
					{
						muki_jibun = app.@gchr_talk_flg[num];
					}
					ptn = this.chr_pat_get(app, grp, muki_jibun, app.@gchr_ptn_cnt[num]);
					// In this state the player's normal sprite is replaced entirely, and scr_flg
					// values other than 1 to 4 draw nothing. Values 1 and 4 draw group 95 or 98
					// from table 11.
					if (num == app.plyIdx && app.scr_flg[KEY_DIR_25] != 0)
					{
						if (app.scr_flg[KEY_DIR_25] == 1 || app.scr_flg[KEY_DIR_25] == 4)
						{
							int aura_num = 95;
							if (app.scr_flg[KEY_DIR_25] == 4)
							{
								aura_num = 98;
							}
							tbl_num = 11;
							ptn = this.chr_pat_get(app, aura_num, muki_jibun, app.@gchr_ptn_cnt[num]);
							this.draw_chr(app, tbl_num, w, h, (short)(ptn), 0);
						}
						else if (app.scr_flg[KEY_DIR_25] == 2 || app.scr_flg[KEY_DIR_25] == 3)
						{
							// Values 2 and 3 draw pattern 281, or 282 once air_ship_ofy exceeds
							// KEY_DIR_24, and then group 96 or 97 lifted by air_ship_ofy. When
							// airship_top_chk is true, both draws are queued through
							// top_draw_chr_req instead of being drawn now.
							int shadow_num = 281;
							if (app.air_ship_ofy > KEY_DIR_24)
							{
								shadow_num = 282;
							}
							int air_ship_num = 96;
							if (app.scr_flg[KEY_DIR_25] == 3)
							{
								air_ship_num = 97;
							}
							tbl_num = 11;
							ptn = this.chr_pat_get(app, air_ship_num, muki_jibun, app.@gchr_ptn_cnt[num]);
							app.@trans_mode = 0;
							if (this.airship_top_chk(app))
							{
								this.top_draw_chr_req(app, tbl_num, w, h, (short)(shadow_num), 100, 100, 0);
								this.top_draw_chr_req(app, tbl_num, w, h - app.air_ship_ofy, (short)(ptn), 100, 100, 0);
							}
							else
							{
								this.draw_chr(app, tbl_num, w, h, (short)(shadow_num), 0);
								this.draw_chr(app, tbl_num, w, h - app.air_ship_ofy, (short)(ptn), 0);
							}
						}
					}
					else
					{
						app.@trans_mode = 0;
						// gchr_ang becomes the trans_mode for this draw only; it is reset to 0
						// after gchr_draw_chr.
						if (app.@gchr_ang[num] != 0)
						{
							app.@trans_mode = app.@gchr_ang[num];
						}
						// For muki 0 in groups 1 to KEY_DIR_25, image 1 with image_ptn[1] == 59,
						// or image 2, switches to table KEY_DIR_0 (&& binds before ||). Every
						// other case gets trans_mode 4 plus any gchr_ang. Only a mode of exactly 4
						// sets sprite_hanten_flg in draw_chr.
						if ((muki_jibun == 0) && (grp >= 1) && (grp <= KEY_DIR_25))
						{
							if (app.@gchr_image_num[num] == 1 && app.image_ptn[1] == 59 || app.@gchr_image_num[num] == 2)
							{
								tbl_num = KEY_DIR_0;
							}
							else
							{
								app.@trans_mode = 4;
								if (app.@gchr_ang[num] != 0)
								{
									app.@trans_mode = (short)(app.@gchr_ang[num] + 4);
								}
							}
						}
						// When a character of group 11 or below stands at its object position, the
						// pattern comes from the row 11 entries past image_ptn[grp]. Image 1 is
						// skipped while mini_map_wait is nonzero.
						if (grp <= 11 && (app.@gchr_x[num] == app.@gchr_object_x[num]) && (app.@gchr_y[num] == app.@gchr_object_y[num]))
						{
							if (app.@gchr_image_num[num] != 1 || app.mini_map_wait == 0)
							{
								ptn = this.chr_pat_get_sub(app, app.image_ptn[grp] + 11, muki_jibun, app.@gchr_ptn_cnt[num]);
							}
						}
						// kage is enabled for groups 1 to KEY_DIR_22 unless flag bit 30 is set.
						if (grp >= 1 && grp <= KEY_DIR_22 && (app.@gchr_flg[num] & 1073741824) == 0)
						{
							kage = 1;
						}
						this.gchr_draw_chr(app, tbl_num, w, h, (short)(ptn), alpha, rgb_alpha, kage);
						app.@trans_mode = 0;
						if (num == app.plyIdx)
						{
							// Stores the player's screen position plus KEY_DIR_18 in
							// scr_hensu[265] and [266], shifted 60 pixels by facing: muki 0 adds
							// to x, 2 subtracts from x, 3 adds to y, 1 subtracts from y.
							app.scr_hensu[265] = (short)(w + KEY_DIR_18);
							app.scr_hensu[266] = (short)(h + KEY_DIR_18);
							if (app.@gchr_muki[app.plyIdx] == 3)
							{
								app.scr_hensu[266] += 60;
							}
							else if (app.@gchr_muki[app.plyIdx] == 1)
							{
								app.scr_hensu[266] -= 60;
							}
							else if (app.@gchr_muki[app.plyIdx] == 0)
							{
								app.scr_hensu[265] += 60;
							}
							else if (app.@gchr_muki[app.plyIdx] == 2)
							{
								app.scr_hensu[265] -= 60;
							}
						}
					}
				}
			}
		}
	}
	
	private void gchr_cnt_ctrl(gameSystem.GameLib app, int num)
	{
		if ((app.@gchr_flg[num] & KEY_DIR_20) == 0)
		{
			this.gchr_ptn_add(app, num, 1);
		}
	}
	
	private void gchr_ptn_add(gameSystem.GameLib app, int num, int add)
	{
		int		n;
		// Nothing advances for direct patterns (bit 15 set) or while flag USER_KEY_BUTTON_MAX is
		// set. Flag 16777216 doubles the step.
		n = app.@image_ptn[app.@gchr_image_num[num]];
		if ((n & 32768) == 0)
		{
			if ((app.@gchr_flg[num] & USER_KEY_BUTTON_MAX) == 0)
			{
				if ((app.@gchr_flg[num] & 16777216) != 0)
				{
					add *= 2;
				}
				// The counter wraps modulo KEY_DIR_12. If the frame slot it now selects holds -1,
				// it restarts at 0, so rows with fewer frames loop early.
				app.@gchr_ptn_cnt[num] = (sbyte)((app.@gchr_ptn_cnt[num] + add) % KEY_DIR_12);
				if (this.chr_ptn_tbl[(int)(app.@image_ptn[app.@gchr_image_num[num]])][app.@gchr_muki[num] * 4 + app.@gchr_ptn_cnt[num] / 2 / 3] == -1)
				{
					app.@gchr_ptn_cnt[num] = (sbyte)(0);
				}
			}
		}
	}
	
	private void fukidasi_ctrl(gameSystem.GameLib app, int mode)
	{
		int			i;
		// Works over a fixed 115 slots. Mode -1 clears every slot, and a matching mode clears just
		// that slot.
		for (i = 0; i < 115; i++)
		{
			if (app.@gchr_fuk_mode[i] == (sbyte)(mode) || mode == -1)
			{
				app.@gchr_fuk[i] = -1;
				app.@gchr_fuk_move_cnt[i] = 0;
			}
			else if (mode == 100 && app.@gchr_fuk[i] != -1 && app.@gchr_fuk_mode[i] < 100)
			{
				if (((short)(app.@gchr_fuk_mode[i] & 255)) != 254 && ((short)(app.@gchr_fuk_mode[i] & 255)) != 253)
				{
					app.@gchr_fuk_mode[i]--;
					if (app.@gchr_fuk_mode[i] < 0)
					{
						app.@gchr_fuk_mode[i] = -1;
						app.@gchr_fuk[i] = -1;
					}
				}
				if (app.@gchr_fuk_move_cnt[i] > 0)
				{
					app.@gchr_fuk_move_cnt[i]--;
				}
			}
		}
	}
	
	private void fukidasi_draw(gameSystem.GameLib app)
	{
		int	i;
		int	tu;
		int			px;
		int			py;
		int			i_max;
		int	kirikae;
		int			dec;
		int[]		muki = new int[4] {0, 1, 2, 3};
		int[][]		muki_tbl = new int[][]{new int[2], new int[2], new int[]{0, 4}, new int[2], new int[2]};
		int[]		od = new int[4] {3, 4, 3, 2};
		i_max = app.@eveChrCnt;
		// Characters are visited from the highest index down, and only live, on-screen ones
		// without flag KEY_DIR_20 are considered.
		for (i = i_max - 1; i >= 0; i--)
		{
			if (this.gchr_chk_life(app, i))
			{
				if (this.chk_scr_area(app, i, app.@gchr_x[i], app.@gchr_y[i], 0))
				{
					if ((app.@gchr_flg[i] & KEY_DIR_20) == 0)
					{
						if (app.@gchr_image_num[i] != 0)
						{
							tu = this.check_up_ptn(app, i);
							if (tu != -1)
							{
								px = app.@gchr_x[i] - app.@scr_x + app.@map_write_ofx + app.@map_stop_err_ofx - this.screen_ofx;
								py = app.@gchr_y[i] - app.@scr_y + app.@map_write_ofy;
								py -= (int)((float)(app.@gchr_z[i]) / 4096f);
								dec = 0;
								if (app.@gchr_fuk_move_cnt[i] > 0)
								{
									// While the move counter runs, the frame is muki[3 - cnt/4 %
									// 4]. For example, cnt 5 gives frame 2, whose muki_tbl row
									// lifts it 4 pixels. Otherwise od alternates frames 3 and 4
									// every 4 ticks.
									kirikae = muki[3 - app.gchr_fuk_move_cnt[i] / 4 % 4];
									this.draw_ptn(app, 93 + kirikae, px - muki_tbl[kirikae][0], py - 60 - dec - muki_tbl[kirikae][1]);
								}
								else
								{
									kirikae = od[app.sysTim / 4 % 2];
									this.draw_ptn(app, 93 + kirikae, px - muki_tbl[kirikae][0], py - 60 - dec - muki_tbl[kirikae][1]);
								}
								// The icon appears once the frame reaches 3 or the counter is 0.
								// Its pattern is 82 + tu - 1, and tu 8 alternates between 89 and
								// 90 with sysTim.
								if (kirikae >= 3 || app.@gchr_fuk_move_cnt[i] == 0)
								{
									kirikae = 82 + tu - 1;
									if (tu == 8)
									{
										kirikae += app.@sysTim / 4 % 2;
									}
									this.draw_ptn(app, kirikae, px, py - 60 - dec);
								}
							}
						}
						if ((app.@gchr_flg[i] & 2097152) != 0)
						{
							// Within KEY_ALL_WORK_IDX of the player, the counter starts at
							// KEY_DIR_0 and counts down. On reaching 0 it becomes -1 so the
							// animation does not restart while the player stays near. Moving out
							// of range resets it to 0.
							if (this.get_distance(app.@gchr_x[app.plyIdx], app.@gchr_y[app.plyIdx], app.@gchr_x[i], app.@gchr_y[i]) < KEY_ALL_WORK_IDX)
							{
								if (app.@gchr_fuk_move_cnt[i] == 0)
								{
									app.@gchr_fuk_move_cnt[i] = KEY_DIR_0;
								}
								else if (app.@gchr_fuk_move_cnt[i] > 0)
								{
									app.@gchr_fuk_move_cnt[i]--;
									if (app.@gchr_fuk_move_cnt[i] == 0)
									{
										app.@gchr_fuk_move_cnt[i] = (sbyte)(-1);
									}
								}
								px = app.@gchr_x[i] - app.@scr_x + app.@map_write_ofx + app.@map_stop_err_ofx - this.screen_ofx;
								py = app.@gchr_y[i] - app.@scr_y + app.@map_write_ofy;
								py -= (int)((float)(app.@gchr_z[i]) / 4096f);
								if (app.@gchr_fuk_move_cnt[i] > 0)
								{
									kirikae = muki[3 - app.gchr_fuk_move_cnt[i] / 4 % 4];
									this.draw_ptn(app, 93 + kirikae, px - muki_tbl[kirikae][0], py - 60 - muki_tbl[kirikae][1]);
								}
								else
								{
									kirikae = od[app.sysTim / 4 % 2];
									this.draw_ptn(app, 93 + kirikae, px - muki_tbl[kirikae][0], py - 60 - muki_tbl[kirikae][1]);
								}
								// Pattern 91 is drawn here, and <= 0 also covers the -1 resting
								// state.
								if (kirikae >= 3 || app.@gchr_fuk_move_cnt[i] <= 0)
								{
									this.draw_ptn(app, 91, px, py - 60);
								}
							}
							else
							{
								app.@gchr_fuk_move_cnt[i] = 0;
							}
						}
					}
				}
			}
		}
	}
	
	private int check_up_ptn(gameSystem.GameLib app, int chr_num)
	{
		int		r;
		r = -1;
		if (chr_num >= 0)
		{
			// gchr_eve selects scr_hensu[61 + eve - 1], where 0 means none. A gchr_fuk value other
			// than -1 overrides it. A negative chr_num returns -1.
			if (app.@gchr_eve[chr_num] != 0)
			{
				r = app.@scr_hensu[61 + app.@gchr_eve[chr_num] - 1];
				if (r == 0)
				{
					r = -1;
				}
			}
			if (app.@gchr_fuk[chr_num] != -1)
			{
				r = app.@gchr_fuk[chr_num];
			}
		}
		return r;
	}
}
