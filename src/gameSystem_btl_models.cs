/*
 * Loads, places, animates and frees the battle models of party members and enemies. Party members
 * use the model slot held in app.scr_hensu[269 + i], and enemies use slot 8 + enemy index.
 * Requests to stop animation clips wait in app.chr_ani_end_req, which has 27 rows of (animation
 * number, object index, wait). The four-argument obj_ani_end_set fills a row, and obj_ani_end_chk
 * counts each row down and then stops the clip. btl_fbx_tex_release frees the battle textures and
 * raises GSYS.btl_release_tex_flg. btl_fbx_tex_reset acts only while that flag is set: it rebuilds
 * the textures without reading models again, then clears the flag.
 */
using UnityEngine;
using System;

public partial class gameSystem: MonoBehaviour {

	/// <summary>
	/// Looks at each party slot that does not have flag bit 0x0004 set, has HP above zero and has a
	/// current animation type above zero. For each of the four types in cha_ani_tbl that differs
	/// from the current type, it queues a stop with a wait of 3. chg_flg counts those differing
	/// entries. The current clip is then requested again with a 0.05 blend.
	/// </summary>
	void chr_ani_chg_chk(gameSystem.GameLib app) {
		int i;
		int j;
		int[] cha_ani_tbl;
		int fbx_idx;
		int chg_flg;
	;
		cha_ani_tbl = new int[] { 1, 13, 22, 25 };
		for (i = 0; i < this.shared_data.btl_ply_max; i++) {
			if ((app.btl_chr_flg[i] & 0x0004) == 0 && app.btl_chr_hp[i] > 0 && this.cobj_ani_type[app.scr_hensu[269 + i]] > 0) {
				chg_flg = 0;
				fbx_idx = (int)app.scr_hensu[269 + i];
				for (j = 0; j < 4; j++) {
					if (cha_ani_tbl[j] != this.cobj_ani_type[fbx_idx]) {
						obj_ani_end_set(app, cha_ani_tbl[j], fbx_idx, 3);
						chg_flg++;
					}
				}
				// && binds tighter than ||, so the model null check only guards the IsPlaying
				// test; a non-zero chg_flg triggers the request by itself.
				if (chg_flg != 0 || GSYS.cobj_data_obj[fbx_idx] != null && !GSYS.cobj_data_obj[fbx_idx].animation.IsPlaying(this.anime_name_tbl[(int)this.cobj_ani_type[fbx_idx]])) {
					btl_obj_animation_req(fbx_idx, this.anime_name_tbl[(int)this.cobj_ani_type[fbx_idx]], 0.05f, 0);
				}
			}
		}
	}

	/// <summary>
	/// Stops one clip by name on the model at obj_idx and does nothing if that slot is empty. This
	/// is the overload that obj_ani_end_chk calls once a queued wait has run out.
	/// </summary>
	void obj_ani_end_set(gameSystem.GameLib app, int obj_idx, string ani_name) {
		if (GSYS.cobj_data_obj[(int)obj_idx] != null) {
			GSYS.cobj_data_obj[(int)obj_idx].animation.Stop(ani_name);
		}
	}

	/// <summary>
	/// Scans all 27 queue rows; -1 in column 0 marks a free row. A row with a non-zero wait is
	/// decremented; a row whose wait is already 0 has its clip stopped. For example, a request
	/// queued with wait 3 is stopped on the fourth call.
	/// </summary>
	void obj_ani_end_chk(gameSystem.GameLib app) {
		int i;
	;
		for (i = 0; i < 27; i++) {
			if (app.chr_ani_end_req[(int)i, 0] != -1) {
				if (app.chr_ani_end_req[(int)i, 2] != 0) {
					app.chr_ani_end_req[(int)i, 2] -= 1;
				} else {
					obj_ani_end_set(app, (int)app.chr_ani_end_req[(int)i, 1], this.anime_name_tbl[(int)app.chr_ani_end_req[(int)i, 0]]);
					// The row is reset to (-1, 0, 0) so the queuing overload can reuse it.
					app.chr_ani_end_req[(int)i, 0] = (sbyte)-1;
					app.chr_ani_end_req[(int)i, 1] = (sbyte)(app.chr_ani_end_req[(int)i, 2] = (sbyte)0);
				}
			}
		}
	}

	/// <summary>
	/// Stores the request in the first free row, with each value narrowed to sbyte. If all 27 rows
	/// are busy, the request is dropped. If the object's current animation type is the one being
	/// ended, the type is cleared to 0 at once, before the clip actually stops.
	/// </summary>
	void obj_ani_end_set(gameSystem.GameLib app, int no, int obj_idx, int wait) {
		int i;
	;
		for (i = 0; i < 27; i++) {
			if (app.chr_ani_end_req[(int)i, 0] == -1) {
				app.chr_ani_end_req[(int)i, 0] = (sbyte)no;
				app.chr_ani_end_req[(int)i, 1] = (sbyte)obj_idx;
				app.chr_ani_end_req[(int)i, 2] = (sbyte)wait;
				if (this.cobj_ani_type[(int)obj_idx] == no) {
					this.cobj_ani_type[(int)obj_idx] = 0;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Places the party model at position idx. Translation comes from btl_chr_pos_dat columns 0–2,
	/// with ofsz added to z. Rotation from columns 3–5 is applied only when mode is 0. Scale is
	/// applied last.
	/// </summary>
	void btl_chr_pos_reset(gameSystem.GameLib app, int idx, int mode, float ofsz, float sx, float sy, float sz) {
		M_postTranslate2(0 + app.scr_hensu[269 + idx], app.btl_chr_pos_dat[(int)idx, 0], app.btl_chr_pos_dat[(int)idx, 1], app.btl_chr_pos_dat[(int)idx, 2] + ofsz);
		if (mode == 0) {
			M_postRotate2(0 + app.scr_hensu[269 + idx], app.btl_chr_pos_dat[(int)idx, 3], app.btl_chr_pos_dat[(int)idx, 4], app.btl_chr_pos_dat[(int)idx, 5]);
		}
		M_postScale(0 + app.scr_hensu[269 + idx], sx, sy, sz);
	}

	/// <summary>
	/// Runs only while GSYS.game_btl_flg is set. Slots 100–107, 114–121 and 145 are unloaded as
	/// assets.
	/// </summary>
	public void btl_fbx_tex_release() {
		int i;
		if (GSYS.game_btl_flg) {
			for (i = 100; i < 108; i++) {
				if (this.tex_tbl[i] != null) {
					Resources.UnloadAsset(this.tex_tbl[i]);
					this.tex_tbl[i] = null;
				}
			}
			for (i = 108; i < 114; i++) {
				if (this.tex_tbl[i] != null) {
					// Slots 109 and 151 are unloaded as assets only when emy_tex_png_flg shows
					// btl_mon_fbx_road filled them through makeTexture_png. Otherwise they, like
					// the other slots in their ranges, are passed to Destroy.
					if (GSYS.emy_tex_png_flg && i == 109) {
						Resources.UnloadAsset(this.tex_tbl[i]);
					} else {
						Destroy(this.tex_tbl[i]);
					}
					this.tex_tbl[i] = null;
				}
			}
			for (i = 114; i < 122; i++) {
				if (this.tex_tbl[i] != null) {
					Resources.UnloadAsset(this.tex_tbl[i]);
					this.tex_tbl[i] = null;
				}
			}
			for (i = 151; i < 153; i++) {
				if (this.tex_tbl[i] != null) {
					if (GSYS.emy_tex_png_flg && i == 151) {
						Resources.UnloadAsset(this.tex_tbl[i]);
					} else {
						Destroy(this.tex_tbl[i]);
					}
					this.tex_tbl[i] = null;
				}
			}
			if (this.tex_tbl[145] != null) {
				Resources.UnloadAsset(this.tex_tbl[145]);
				this.tex_tbl[145] = null;
			}
			keep_read_tex_name_reset();
			// Setting this flag is what lets btl_fbx_tex_reset rebuild the textures later.
			GSYS.btl_release_tex_flg = true;
			GSYS.btl_release_tex_flg2 = false;
			GSYS.emy_tex_png_flg = false;
			Resources.UnloadUnusedAssets();
			// Collecting, waiting for finalizers, then collecting again also reclaims objects that
			// were released by finalizers.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
		}
	}

	/// <summary>
	/// Calls btl_chr_fbx_road in mode 1 so no models are read and nothing is moved. It then reloads
	/// each enemy with pos -1, which likewise skips model reads and placement. Stored colours and
	/// alpha are reapplied afterwards.
	/// </summary>
	public void btl_fbx_tex_reset(gameSystem.GameLib app) {
		int i;
		if (GSYS.btl_release_tex_flg) {
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			btl_chr_fbx_road(app, 1);
			for (i = 0; i < this.shared_data.btl_ply_max; i++) {
				g3d_col_set_chr(app, i, app.btl_chr_col[(int)i, 0], app.btl_chr_col[(int)i, 1], app.btl_chr_col[(int)i, 2], app.btl_chr_alpha_now[(int)i], 0);
			}
			for (i = this.shared_data.btl_ply_max; i < app.btl_chr_max; i++) {
				btl_mon_fbx_road(app, (int)app.btl_chr_img_no[(int)i], (int)app.btl_chr_col_no[(int)i], i - this.shared_data.btl_ply_max, -1);
				GSYS.set_material(44 + (i - this.shared_data.btl_ply_max), 145, 0, 1, 1);
				g3d_col_set_chr(app, i, app.btl_chr_col[(int)i, 0], app.btl_chr_col[(int)i, 1], app.btl_chr_col[(int)i, 2], app.btl_chr_alpha_now[(int)i], 0);
				// Enemies numbered 144 to 149 also rebuild the material of slot 13 and recolour
				// character index btl_ply_max + 5.
				if (app.btl_emy_no[(int)i - this.shared_data.btl_ply_max] >= 144 && app.btl_emy_no[(int)i - this.shared_data.btl_ply_max] < 150) {
					set_material_sub(13, 113, "mon/mon18p" + app.btl_chr_col_no[(int)i] + ".bytes", 0, 1, 1);
					g3d_col_set_chr(app, this.shared_data.btl_ply_max + 5, app.btl_chr_col[(int)i, 0], app.btl_chr_col[(int)i, 1], app.btl_chr_col[(int)i, 2], app.btl_chr_alpha_now[(int)i], 0);
				}
			}
			GSYS.btl_release_tex_flg = false;
			btl_cam_alpha_tra_reset(app, 1);
		}
	}

	/// <summary>
	/// Mode 0 reads models, positions them and starts animations; mode 1 only rebuilds textures and
	/// materials and reapplies colours. Party slots holding -1 are skipped. On a retry
	/// (btl_retry_flg non-zero) nothing is loaded and only the rotation is reset.
	/// </summary>
	void btl_chr_fbx_road(gameSystem.GameLib app, int mode) {
		int i;
		int j;
		int chr_no;
		int cha;
	;
		if (app.btl_retry_flg == 0) {
			makeTexture_png(145, "cha/Sp", 1);
		}
		for (i = 0; i < 6; i++) {
			if (app.scr_hensu[269 + i] != -1) {
				chr_no = (int)app.scr_hensu[269 + i];
				cha = chr_no;
				// Character 3 takes its files from set 6 when party_col_chg_chk is true, but keeps
				// slot 3. Example: it reads "cha/cha06" into model slot 3 and the textures into
				// 103 and 117.
				if (cha == 3 && party_col_chg_chk(app, 0)) {
					cha = 6;
				}
				if (app.btl_retry_flg == 0) {
					if (mode == 0) {
						GSYS.fbx_data_read(0 + chr_no, "cha/cha0" + cha);
					}
					makeTexture_png(100 + chr_no, "cha/cha0" + cha + "p", 1);
					makeTexture_png(114 + chr_no, "wepon/w0" + cha + "_0p", 1);
					GSYS.set_material(0 + chr_no, -2, 0, 1, mode);
					if (mode == 0) {
						// Reads the shadow model into slot 36 + chr_no and attaches it at the
						// "shadow" node of the character model.
						GSYS.fbx_data_read(36 + chr_no, "cha/S");
					}
					GSYS.set_material(36 + chr_no, 145, 0, 1, mode);
					if (mode == 0) {
						GSYS.obj_parent_set(0 + chr_no, 36 + chr_no, "shadow");
					}
				} else if (GSYS.cobj_data_obj[chr_no] != null) {
					GSYS.cobj_data_obj[chr_no].transform.rotation = Quaternion.identity;
				}
				if (mode == 0) {
					// Only the first four slots get a z offset of half their btl_chr_pos value, so
					// a value of 2.0 gives 1.0. All slots are scaled by 0.7.
					if (i < 4) {
						btl_chr_pos_reset(app, i, 0, this.shared_data.btl_chr_pos[i] * 0.5f, 0.7f, 0.7f, 0.7f);
					} else {
						btl_chr_pos_reset(app, i, 0, 0f, 0.7f, 0.7f, 0.7f);
					}
				}
				if (mode == 0) {
					g3d_col_set_chr(app, i, 1f, 1f, 1f, 1f, 6);
					if (GSYS.cobj_data_obj[chr_no] != null) {
						GSYS.cobj_data_obj[chr_no].animation.playAutomatically = false;
						GSYS.cobj_data_obj[chr_no].animation.Stop(this.anime_name_tbl[0]);
						// Sets the layer of each of the 27 named clips from anime_layer_tbl.
						for (j = 0; j < 27; j++) {
							GSYS.cobj_data_obj[chr_no].animation[this.anime_name_tbl[j]].layer = this.anime_layer_tbl[j];
						}
					}
					// Slots 4 and 5 are handed to g3d_del_req and given animation 9. The first
					// four slots become fully opaque and start animation 1: on a retry it is
					// played directly and clip 15 is stopped.
					if (i >= 4) {
						g3d_del_req(GSYS.cobj_data_obj[chr_no]);
						btl_animation_req(chr_no, 9, 0f, 0);
					} else {
						app.btl_chr_alpha_now[(int)i] = 1f;
						if (app.btl_retry_flg != 0) {
							this.cobj_ani_type[chr_no] = 1;
							if (GSYS.cobj_data_obj[chr_no] != null) {
								GSYS.cobj_data_obj[chr_no].animation.Play(this.anime_name_tbl[1]);
								GSYS.cobj_data_obj[chr_no].animation.Stop(this.anime_name_tbl[15]);
							}
						} else {
							btl_animation_req(chr_no, 1, 0f, 3);
						}
					}
				} else {
					// Mode 1 reapplies the saved colour and alpha, passing 2 as the last argument.
					g3d_col_set_chr(app, i, app.btl_chr_col[(int)i, 0], app.btl_chr_col[(int)i, 1], app.btl_chr_col[(int)i, 2], app.btl_chr_alpha_now[(int)i], 2);
				}
			}
		}
	}

	/// <summary>
	/// Does the same work as btl_chr_fbx_road for the single party slot idx. The shared shadow
	/// texture is loaded only on the idx 0 call. It ends by setting GSYS.res_unload_req_flg.
	/// </summary>
	void btl_chr_fbx_road_idx(gameSystem.GameLib app, int mode, int idx) {
		int j;
		int chr_no;
		int cha;
	;
		if (app.btl_retry_flg == 0 && idx == 0) {
			makeTexture_png(145, "cha/Sp", 1);
		}
		int i = (int)idx;
		if (app.scr_hensu[269 + i] != -1) {
			chr_no = (int)app.scr_hensu[269 + i];
			cha = chr_no;
			if (cha == 3 && party_col_chg_chk(app, 0)) {
				cha = 6;
			}
			if (app.btl_retry_flg == 0) {
				if (mode == 0) {
					GSYS.fbx_data_read(0 + chr_no, "cha/cha0" + cha);
				}
				makeTexture_png(100 + chr_no, "cha/cha0" + cha + "p", 1);
				makeTexture_png(114 + chr_no, "wepon/w0" + cha + "_0p", 1);
				GSYS.set_material(0 + chr_no, -2, 0, 1, mode);
				if (mode == 0) {
					GSYS.fbx_data_read(36 + chr_no, "cha/S");
				}
				GSYS.set_material(36 + chr_no, 145, 0, 1, mode);
				if (mode == 0) {
					GSYS.obj_parent_set(0 + chr_no, 36 + chr_no, "shadow");
				}
			} else if (GSYS.cobj_data_obj[chr_no] != null) {
				GSYS.cobj_data_obj[chr_no].transform.rotation = Quaternion.identity;
			}
			if (mode == 0) {
				if (i < 4) {
					btl_chr_pos_reset(app, i, 0, this.shared_data.btl_chr_pos[i] * 0.5f, 0.7f, 0.7f, 0.7f);
				} else {
					btl_chr_pos_reset(app, i, 0, 0f, 0.7f, 0.7f, 0.7f);
				}
			}
			if (mode == 0) {
				g3d_col_set_chr(app, i, 1f, 1f, 1f, 1f, 6);
				if (GSYS.cobj_data_obj[chr_no] != null) {
					GSYS.cobj_data_obj[chr_no].animation.playAutomatically = false;
					GSYS.cobj_data_obj[chr_no].animation.Stop(this.anime_name_tbl[0]);
					for (j = 0; j < 27; j++) {
						GSYS.cobj_data_obj[chr_no].animation[this.anime_name_tbl[j]].layer = this.anime_layer_tbl[j];
					}
				}
				if (i >= 4) {
					g3d_del_req(GSYS.cobj_data_obj[chr_no]);
					btl_animation_req(chr_no, 9, 0f, 0);
				} else {
					app.btl_chr_alpha_now[(int)i] = 1f;
					if (app.btl_retry_flg != 0) {
						this.cobj_ani_type[chr_no] = 1;
						if (GSYS.cobj_data_obj[chr_no] != null) {
							GSYS.cobj_data_obj[chr_no].animation.Play(this.anime_name_tbl[1]);
							GSYS.cobj_data_obj[chr_no].animation.Stop(this.anime_name_tbl[15]);
						}
					} else {
						btl_animation_req(chr_no, 1, 0f, 3);
					}
				}
			} else {
				g3d_col_set_chr(app, i, app.btl_chr_col[(int)i, 0], app.btl_chr_col[(int)i, 1], app.btl_chr_col[(int)i, 2], app.btl_chr_alpha_now[(int)i], 2);
			}
		}
		GSYS.res_unload_req_flg = 1;
	}

	/// <summary>
	/// Loads enemy no into model slot 8 + no, with its texture in slot 108 + no. When pos is -1, no
	/// model is read and no placement is done. flg is 1 when pos is -1 or btl_release_tex_flg2 is
	/// set.
	/// </summary>
	void btl_mon_fbx_road(gameSystem.GameLib app, int img_no, int col, int no, int pos) {
		int[] tbl;
		int[] tbl2;
		int flg;
	;
		flg = 0;
		if (pos == -1 || GSYS.btl_release_tex_flg2) {
			flg = 1;
		}
		if (app.btl_retry_flg == 0) {
			if (img_no < 20) {
				if (pos != -1) {
					// img_no 8 with col 13 or higher uses the "_g" model. img_no 15 and 16 read
					// models 00 and 01.
					if (img_no == 8 && col >= 13) {
						GSYS.fbx_data_read(8 + no, "mon/mon08_g");
					} else if (img_no == 15 || img_no == 16) {
						GSYS.fbx_data_read(8 + no, "mon/mon" + string.Format("{0:D2}", img_no - 15));
					} else {
						GSYS.fbx_data_read(8 + no, "mon/mon" + string.Format("{0:D2}", img_no));
					}
				}
				// img_no 19 reads its own model but uses texture set 18; for example, col 2 loads
				// "mon/mon18p2.bytes".
				if (img_no == 19) {
					img_no = 18;
				}
				set_material_sub(8 + no, 108 + no, "mon/mon" + string.Format("{0:D2}", img_no) + "p" + col + ".bytes", 0, 1, flg);
			} else {
				// img_no 20 to 26 index tbl, so img_no must stay below 27. An entry of 0 (img_no
				// 20) is the multipart case: it always uses slots 8, 50 and 51, whatever no is,
				// and col 0 selects the plain variant over "_g".
				tbl = new int[] { 0, 1, 3, 6, 8, 9, 10 };
				if (tbl[img_no - 20] != 0) {
					if (pos != -1) {
						GSYS.fbx_data_read(8 + no, "mon/boss" + string.Format("{0:D2}", tbl[img_no - 20]));
					}
					if (img_no == 24 || img_no == 25 || img_no == 26) {
						// img_no 24, 25 and 26 reuse party textures 5, 3 and 4; for example, 24
						// loads into slots 105 and 119. Set 3 goes into slots 109 and 151 instead
						// and raises emy_tex_png_flg so that btl_fbx_tex_release unloads those
						// slots as assets.
						tbl2 = new int[] { 5, 3, 4 };
						if (tbl2[img_no - 24] != 3) {
							makeTexture_png(100 + tbl2[img_no - 24], "cha/cha0" + tbl2[img_no - 24] + "p", 1);
							makeTexture_png(114 + tbl2[img_no - 24], "wepon/w0" + tbl2[img_no - 24] + "_0p", 1);
						} else {
							makeTexture_png(109, "cha/cha0" + tbl2[img_no - 24] + "p", 1);
							makeTexture_png(151, "wepon/w0" + tbl2[img_no - 24] + "_0p", 1);
							GSYS.emy_tex_png_flg = true;
						}
						GSYS.set_material(8 + no, -2, 0, 1, flg);
					} else {
						set_material_sub(8 + no, 108 + no, "mon/boss" + string.Format("{0:D2}", tbl[img_no - 20]) + "p" + col + ".bytes", 0, 1, flg);
					}
				} else if (col == 0) {
					if (pos != -1) {
						GSYS.fbx_data_read(8, "mon/boss00");
					}
					makeTexture(108, "mon/boss00p0.bytes", 1);
					makeTexture(109, "mon/boss00p2.bytes", 1);
					GSYS.set_material(8, -2, 0, 1, flg);
					if (pos != -1) {
						GSYS.fbx_data_read(50, "mon/boss00_a");
						GSYS.obj_parent_set(8, 50, "item_a");
					}
					GSYS.set_material(50, 108, 0, 1, flg);
					if (pos != -1) {
						GSYS.fbx_data_read(51, "mon/boss00_b");
						GSYS.obj_parent_set(8, 51, "item_b");
					}
					GSYS.set_material(51, 108, 0, 1, flg);
				} else {
					if (pos != -1) {
						GSYS.fbx_data_read(8, "mon/boss00_g");
					}
					makeTexture(108, "mon/boss00p1.bytes", 1);
					makeTexture(109, "mon/boss00p3.bytes", 1);
					GSYS.set_material(8, -2, 0, 1, flg);
					if (pos != -1) {
						GSYS.fbx_data_read(50, "mon/boss00_a_g");
						GSYS.obj_parent_set(8, 50, "item_a");
					}
					GSYS.set_material(50, 108, 0, 1, flg);
					if (pos != -1) {
						GSYS.fbx_data_read(51, "mon/boss00_b_g");
						GSYS.obj_parent_set(8, 51, "item_b");
					}
					GSYS.set_material(51, 108, 0, 1, flg);
				}
			}
		} else if (GSYS.cobj_data_obj[8 + no] != null) {
			GSYS.cobj_data_obj[8 + no].transform.rotation = Quaternion.identity;
		}
		// Placement uses emy_pos_get for character index no + btl_ply_max. Bit 0x1000 in column 17
		// of the monster's data raises z by 0.8.
		if (pos >= 0) {
			this.cobj_ani_type[8 + no] = 0;
			if ((app.monster_dat_tbl[(int)no][17] & 0x1000) != 0) {
				M_postTranslate2(8 + no, emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 0), emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 1), emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 2) + 0.8f);
			} else {
				M_postTranslate2(8 + no, emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 0), emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 1), emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 2));
			}
			M_postRotate2(8 + no, emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 3), emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 4), emy_pos_get(app, no + this.shared_data.btl_ply_max, pos, 5));
			M_postScale(8 + no, app.btl_chr_scale[(int)no + this.shared_data.btl_ply_max, 0], app.btl_chr_scale[(int)no + this.shared_data.btl_ply_max, 1], app.btl_chr_scale[(int)no + this.shared_data.btl_ply_max, 2]);
		}
	}

	/// <summary>
	/// When the enemy is in animation type 1 and wait00 has reached its length, wait00 is rewound
	/// to 0. Unless wait01 is playing, a random draw below 10 out of 100 then requests enemy
	/// animation 2.
	/// </summary>
	void btl_emy_ani_ctrl(gameSystem.GameLib app, int emy_idx, int type) {
		if (GSYS.cobj_data_obj[8 + emy_idx] != null) {
			UnityEngine.AnimationState state = GSYS.cobj_data_obj[8 + emy_idx].animation["wait00"];
			if (this.cobj_ani_type[8 + emy_idx] == 1 && state.time >= state.length) {
				state.time = 0f;
				if (!GSYS.cobj_data_obj[8 + emy_idx].animation.IsPlaying("wait01") && srnd(app) % 100 < 10) {
					btl_emy_animation_req(emy_idx, 2, 0.1f, 1);
				}
			}
		}
	}

	/// <summary>
	/// Returns the current time of the named clip, or 0 when the slot holds no model.
	/// </summary>
	float obj_ani_time_get(int obj_idx, string ani_name) {
		if (GSYS.cobj_data_obj[(int)obj_idx] != null) {
			UnityEngine.AnimationState state = GSYS.cobj_data_obj[(int)obj_idx].animation[ani_name];
			return state.time;
		}
		return 0f;
	}

	/// <summary>
	/// Same idle logic as btl_emy_ani_ctrl for party model cha, with a 15 in 100 chance of
	/// animation 3.
	/// </summary>
	void btl_chr_ani_ctrl(gameSystem.GameLib app, int cha) {
		if (GSYS.cobj_data_obj[0 + cha] != null) {
			UnityEngine.AnimationState state = GSYS.cobj_data_obj[0 + cha].animation["wait00"];
			if (this.cobj_ani_type[0 + cha] == 1 && state.time >= state.length) {
				state.time = 0f;
				if (!GSYS.cobj_data_obj[0 + cha].animation.IsPlaying("wait01") && srnd(app) % 100 < 15) {
					btl_animation_req(cha, 3, 0.1f, 1);
				}
			}
		}
	}

	/// <summary>
	/// Rows of f_tbl are indexed by the party model number, so that number must be 0–5. Column 0 is
	/// the attack-clip time that raises atk_hit_draw_flg, and column 1 raises atk_hit_draw_flg2; -1
	/// disables column 1. Example: model 0 at time 0.15 raises only the second pair, because 0.15
	/// is at least 0.1 but below 0.2.
	/// </summary>
	void btl_atk_snd_flg_set(gameSystem.GameLib app, int idx) {
		int i;
		float f;
		float[,] f_tbl;
	;
		f_tbl = new float[,] { { 0.2f, 0.1f }, { 0.12f, -1f }, { 0.12f, -1f }, { 0.12f, -1f }, { 0.12f, -1f }, { 0.12f, -1f } };
		i = (int)app.scr_hensu[269 + idx];
		f = obj_ani_time_get(0 + i, this.anime_name_tbl[2]);
		if (f_tbl[i, 1] != -1f && !app.atk_hit_draw_flg_chk2 && f >= f_tbl[i, 1]) {
			// The _chk companion makes each flag pair latch only once.
			app.atk_hit_draw_flg_chk2 = app.atk_hit_draw_flg2 = true;
		}
		if (!app.atk_hit_draw_flg_chk && f >= f_tbl[i, 0]) {
			app.atk_hit_draw_flg_chk = app.atk_hit_draw_flg = true;
		}
	}
}
