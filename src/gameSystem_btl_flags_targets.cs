using UnityEngine;

// Battle helpers of gameSystem that btl_main and the phase code call: status and flag setters,
// target lists, the data an action carries, animation requests and the battle models' placement.
public partial class gameSystem
{
	//============================================================
	// 状態フラグ
	//============================================================

	/// <summary>
	/// Sets bits of btl_chr_flg. The bits stay until the phase code or a status counter clears
	/// them.
	/// </summary>
	private void btl_chr_flg_set(GameLib app, int idx, int flg)
	{
		if (idx < 0 || idx >= app.btl_chr_max) {
			return;
		}
		app.btl_chr_flg[idx] |= flg;
		if (idx < shared_data.btl_ply_max) {
			app.ply_stat_draw_flg = 1;
		}
	}

	/// <summary>
	/// Sets bits of btl_chr_flg2, as btl_chr_flg_set does for btl_chr_flg.
	/// </summary>
	private void btl_chr_flg_set2(GameLib app, int idx, int flg)
	{
		if (idx < 0 || idx >= app.btl_chr_max) {
			return;
		}
		app.btl_chr_flg2[idx] |= flg;
		if (idx < shared_data.btl_ply_max) {
			app.ply_stat_draw_flg = 1;
		}
	}

	/// <summary>
	/// Mode 0 sets the bits of btl_chr_stat, any other mode clears them. A change marks the
	/// character in btl_chr_stat_chg_flg, which dam_draw clears once no damage row is active.
	/// </summary>
	private void btl_stat_flg_set(GameLib app, int idx, int flg, int mode)
	{
		int old;
		if (idx < 0 || idx >= app.btl_chr_max) {
			return;
		}
		old = app.btl_chr_stat[idx];
		if (mode == 0) {
			app.btl_chr_stat[idx] |= flg;
		} else {
			app.btl_chr_stat[idx] &= ~flg;
		}
		if (old != app.btl_chr_stat[idx]) {
			app.btl_chr_stat_chg_flg[idx] = 1;
			if (idx < shared_data.btl_ply_max) {
				app.ply_stat_draw_flg = 1;
			}
		}
	}

	/// <summary>
	/// Cures the ailments in mask (status bits 8 to 14). Each cured ailment gets its counter back
	/// to zero, as kyoutuu_stat_set pairs them: 14 counter 0, 9 counter 1, 10 counter 2, 8 counter
	/// 3, 11 counter 4, 13 counter 5, 12 counter 6. Speed up and down (14, 8) also drop the speed
	/// bonus, and the sleep flag (btl_chr_flg bit 18) goes once neither 11 nor 13 is left.
	/// </summary>
	private void btl_statu_reset(GameLib app, int idx, int mask)
	{
		int[] cnt_tbl = { 3, 1, 2, 4, 6, 5, 0 };
		int bit;
		if (idx < 0 || idx >= app.btl_chr_max) {
			return;
		}
		for (bit = 8; bit <= 14; bit++) {
			if ((mask & (1 << bit)) != 0 && (app.btl_chr_stat[idx] & (1 << bit)) != 0) {
				btl_stat_flg_set(app, idx, 1 << bit, 1);
				stat_counter_set(app, idx, cnt_tbl[bit - 8], 0, 0);
				if (bit == 8 || bit == 14) {
					app.btl_chr_add_agl2[idx] = 0;
				}
			}
		}
		if ((app.btl_chr_stat[idx] & ((1 << 11) | (1 << 13))) == 0) {
			app.btl_chr_flg[idx] &= ~(1 << 18);
		}
	}

	/// <summary>
	/// Counts icons for btl_stat_ptn_draw. Mode 0 counts the stat groups with a raise or drop bit
	/// (speed 0/4, attack 1/5, defence 2/6, spirit 3/7), which is 0 to 4. Mode 1 counts the
	/// ailments that have an icon, in the same table as the drawer.
	/// </summary>
	private int st_icon_draw_num_get(GameLib app, int stat, int mode)
	{
		int i;
		int num = 0;
		if (mode == 0) {
			int[] grp = { 0x11, 0x22, 0x44, 0x88 };
			for (i = 0; i < grp.Length; i++) {
				if ((stat & grp[i]) != 0) {
					num++;
				}
			}
		} else {
			int[] ah = new int[] { SYS_KEY_BUTTON_OFF, SYS_KEY_BUTTON_MOVE_END, 2048, 8192, 4096, SYS_KEY_BUTTON_ON, 16384 };
			short[] @as = new short[] { 158, -1, 155, 159, -1, 157, 156 };
			for (i = 0; i < ah.Length; i++) {
				if ((stat & ah[i]) != 0 && @as[i] != -1) {
					num++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Mode 0 counts living party members, any other mode living enemies.
	/// </summary>
	private int living_chr_get(GameLib app, int mode)
	{
		int i, st, ed;
		int num = 0;
		st = 0;
		ed = shared_data.btl_ply_max;
		if (mode != 0) {
			st = shared_data.btl_ply_max;
			ed = app.btl_chr_max;
		}
		for (i = st; i < ed; i++) {
			if (app.btl_chr_hp[i] > 0) {
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Fixes a damage amount: never below 0 and never above 9999. While dam_limit_flg is raised
	/// (the one hit that leaves exactly 1 HP) the amount passes unchanged. Mode 1 is the display
	/// request and also counts how far an enemy hit ran past the cap in btl_emy_sum_damage.
	/// </summary>
	private int damage_counter_stop(GameLib app, int damage, int mode)
	{
		if (app.dam_limit_flg) {
			return damage;
		}
		if (damage < 0) {
			damage = 0;
		}
		if (damage > 9999) {
			if (mode == 1) {
				app.btl_emy_sum_damage += damage - 9999;
			}
			damage = 9999;
		}
		return damage;
	}

	//============================================================
	// ターゲット
	//============================================================

	/// <summary>
	/// Empties the target list. Entries are -1, and tag_set_idx_max counts the used entries.
	/// </summary>
	private void btl_target_reset(GameLib app)
	{
		int i;
		for (i = 0; i < app.tag_set_idx_max; i++) {
			app.btl_tag_set_tbl[i] = -1;
		}
		app.tag_set_idx_max = 0;
	}

	/// <summary>
	/// Adds one character to the target list, once.
	/// </summary>
	private void btl_target_set(GameLib app, int idx)
	{
		if (idx < 0 || idx >= app.btl_chr_max) {
			return;
		}
		if (target_set_chk(app, idx) != 0) {
			return;
		}
		if (app.tag_set_idx_max < app.btl_tag_set_tbl.Length) {
			app.btl_tag_set_tbl[app.tag_set_idx_max] = (short)idx;
			app.tag_set_idx_max++;
		}
	}

	/// <summary>
	/// Fills the target list for target type target around the chosen character sel, in the codes
	/// skill_target_name_draw names: 4/6 the front row, 7/8 the column, 10/11 the row, 12/13 the
	/// whole side, 14/15 every fighter, anything else sel alone. Enemy areas 4 to 9 form two rows
	/// of three, so (area - 4) % 3 is the column. Group targets take living fighters only, and
	/// enemies with btl_chr_flg bit 131072 cannot be picked.
	/// </summary>
	private void skl_target_set(GameLib app, int sel, int target)
	{
		int i, st, ed;
		bool add;
		if (sel < 0 || sel >= app.btl_chr_max) {
			return;
		}
		st = 0;
		ed = shared_data.btl_ply_max;
		if (sel >= shared_data.btl_ply_max) {
			st = shared_data.btl_ply_max;
			ed = app.btl_chr_max;
		}
		if (target == 14 || target == 15) {
			st = 0;
			ed = app.btl_chr_max;
		}
		switch (target) {
		case 4:
		case 6:
		case 7:
		case 8:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
			for (i = st; i < ed; i++) {
				if (app.btl_chr_hp[i] <= 0) {
					continue;
				}
				if (i >= shared_data.btl_ply_max && (app.btl_chr_flg[i] & 131072) != 0) {
					continue;
				}
				add = false;
				if (target == 4 || target == 6) {
					// Big enemies (size 4 and 2) stand in both rows.
					add = shared_data.btl_chr_pos[i] == 0 || (i >= shared_data.btl_ply_max && (app.btl_chr_size[i] == 4 || app.btl_chr_size[i] == 2));
				} else if (target == 7 || target == 8) {
					if (i >= shared_data.btl_ply_max && sel >= shared_data.btl_ply_max) {
						add = (shared_data.btl_chr_area[i] - 4) % 3 == (shared_data.btl_chr_area[sel] - 4) % 3;
					} else {
						add = i == sel;
					}
				} else if (target == 10 || target == 11) {
					add = shared_data.btl_chr_pos[i] == shared_data.btl_chr_pos[sel];
				} else {
					add = true;
				}
				if (add) {
					btl_target_set(app, i);
				}
			}
			// A group with nobody left in it still hits the chosen fighter.
			if (app.tag_set_idx_max == 0) {
				btl_target_set(app, sel);
			}
			break;
		default:
			btl_target_set(app, sel);
			break;
		}
	}

	//============================================================
	// 行動データ
	//============================================================

	/// <summary>
	/// Records a normal attack for the acting fighter: command 1, battle effect 13, and the
	/// decided-action bit 4 on the actor.
	/// </summary>
	private void btl_attack_dat_set(GameLib app)
	{
		int act = shared_data.btl_act_que_tbl[0];
		app.btl_com_dat = 1;
		app.btl_effect = 13;
		app.skillIdxSta = 0;
		app.k_skl_idx = 0;
		app.btl_chr_skill[act] = -1;
		app.btl_chr_flg[act] |= 4;
		if (act < shared_data.btl_ply_max) {
			// The last command of a party member, in the auto brain's numbers (0 attack).
			semi_auto_dat_set(app, act, 0, 0);
		}
	}

	/// <summary>
	/// Records a skill for the acting fighter. list_idx is a position in have_item_list, which
	/// use_skill_list_set filled with skill numbers; -1 keeps skillIdxSta (the enemy brain). The
	/// battle effect kind is KEY_DIR_3, which btl_char_disp's phase 4 runs through its default
	/// path (skill_effect_draw_end for each target) and for which it shows a party member's
	/// casting pose; the kinds 13 (attack), 14 (item), 20, 21 (flight) and 24 have paths of their
	/// own. The targets are set around tag with the
	/// skill's column 3 type, unless the caller already listed them.
	/// </summary>
	private void btl_skill_use_dat_set(GameLib app, int list_idx, int tag)
	{
		int act = shared_data.btl_act_que_tbl[0];
		int skl = app.skillIdxSta;
		if (list_idx >= 0 && list_idx < app.have_item_list_max) {
			skl = app.have_item_list[list_idx];
		}
		app.itemIdx = list_idx;
		app.skillIdxSta = skl;
		app.k_skl_idx = skl;
		app.btl_com_dat = 2;
		app.btl_effect = KEY_DIR_3;
		app.btl_chr_skill[act] = (short)skl;
		app.btl_chr_flg[act] |= 4;
		app.Attack_Target = (short)tag;
		if (app.tag_set_idx_max == 0 && tag >= 0) {
			if (skill_data_tbl[skl][8] == KEY_DIR_8 || skill_data_tbl[skl][8] == 92) {
				// Revival picks the fallen member itself.
				btl_target_set(app, tag);
			} else {
				skl_target_set(app, tag, skill_data_tbl[skl][3]);
			}
		}
		if (act < shared_data.btl_ply_max) {
			semi_auto_dat_set(app, act, 3, skl);
		}
	}

	/// <summary>
	/// Records an item use. idx is the position in have_item_list; mode 1 is a decision made by
	/// the auto brain, which lists its targets here. Battle effect 14 is the item effect.
	/// </summary>
	private void btl_item_use_dat_set(GameLib app, int idx, int mode, int tag)
	{
		int act = shared_data.btl_act_que_tbl[0];
		app.itemIdx = idx;
		app.btl_com_dat = 3;
		app.btl_effect = 14;
		app.use_item_num = (short)app.have_item_list[idx];
		app.use_item_chr = app.scr_hensu[269 + (act < shared_data.btl_ply_max ? act : 0)];
		app.btl_chr_flg[act] |= 4;
		// Bit 28 marks an item in use; the item effect clears it.
		app.btl_chr_flg[act] |= 1 << 28;
		app.Attack_Target = (short)tag;
		if (mode != 0 && app.tag_set_idx_max == 0 && tag >= 0) {
			skl_target_set(app, tag, item_effect_no_tbl[app.have_item_list[idx]][1]);
		}
		if (act < shared_data.btl_ply_max) {
			semi_auto_dat_set(app, act, 5, app.have_item_list[idx]);
		}
	}

	/// <summary>
	/// Lists the held tools the auto brain may use, as item numbers in have_item_list: numbers
	/// from st_no up to, not including, end_no (item 0 is the script's stand-in item, so the brain
	/// starts at 1; tools end at 70, as in item_list_make), of an item kind (item_dat_tbl column 2)
	/// up to kind_max. Items this battle forbids (effect bit 2048 in the battles that menu_item_ctrl
	/// names) are left out.
	/// </summary>
	private void btl_item_list_set(GameLib app, int end_no, int st_no, int kind_max)
	{
		int i;
		app.have_item_list_max = 0;
		for (i = st_no; i < end_no && i < item_dat_tbl.Length; i++) {
			if (get_have_item_num(app, i, 0) <= 0) {
				continue;
			}
			if (item_dat_tbl[i][2] > kind_max) {
				continue;
			}
			if ((item_effect_no_tbl[i][2] & 2048) != 0 &&
				(app.scr_hensu[317] == 89 || app.scr_hensu[317] == 92 || app.scr_hensu[317] == 90 || app.scr_hensu[317] == 78 || app.scr_flg[137] != 0)) {
				continue;
			}
			if (app.have_item_list_max < app.have_item_list.Length) {
				app.have_item_list[app.have_item_list_max] = (short)i;
				app.have_item_list_max++;
			}
		}
	}

	/// <summary>
	/// The power multiplier of a skill whose strength follows the user's pools: kind 1 counts one
	/// step per full 1000 HP, kind 11 per full 100 EP, and the others one step per full 1000 of HP
	/// and EP together. At least 1.
	/// </summary>
	private int skl_atk_num_get(GameLib app, int skl_no, int hp, int sp)
	{
		int num;
		if (skill_data_tbl[skl_no][3] == 11) {
			num = sp / 100;
		} else if (skill_data_tbl[skl_no][2] == 1) {
			num = hp / 1000;
		} else {
			num = (hp + sp) / 1000;
		}
		if (num < 1) {
			num = 1;
		}
		return num;
	}

	//============================================================
	// アニメーション
	//============================================================

	/// <summary>
	/// Plays animation ani_no of party model chr_no (object chr_no). See btl_obj_animation_req for
	/// the modes.
	/// </summary>
	private void btl_animation_req(int chr_no, int ani_no, float fade, int mode)
	{
		if (chr_no < 0) {
			return;
		}
		cobj_ani_type[0 + chr_no] = ani_no;
		btl_obj_animation_req(0 + chr_no, anime_name_tbl[ani_no], fade, mode);
	}

	/// <summary>
	/// btl_animation_req after wait frames.
	/// </summary>
	private void btl_animation_req2(GameLib app, int chr_no, int ani_no, float fade, int mode, int wait)
	{
		if (chr_no < 0) {
			return;
		}
		if (wait <= 0) {
			btl_animation_req(chr_no, ani_no, fade, mode);
			return;
		}
		cobj_ani_type[0 + chr_no] = ani_no;
		btl_obj_ani_req_add(app, 0 + chr_no, anime_name_tbl[ani_no], fade, mode, wait);
	}

	/// <summary>
	/// Plays animation ani_no of enemy emy_idx (object 8 + emy_idx).
	/// </summary>
	private void btl_emy_animation_req(int emy_idx, int ani_no, float fade, int mode)
	{
		if (emy_idx < 0) {
			return;
		}
		cobj_ani_type[8 + emy_idx] = ani_no;
		btl_obj_animation_req(8 + emy_idx, emy_anime_name_tbl[ani_no], fade, mode);
	}

	/// <summary>
	/// Animation request for a battle object. Mode 0 starts the clip unless it already plays
	/// (an idle that keeps running); modes 1 and 3 start it from its first frame (a new motion;
	/// mode 1 is asked with a blend time, fade, which the plain Play of the clip cannot show);
	/// mode 2 waits until nothing else on the clip's layer plays and then starts it (the idle
	/// after an attack). Requests that must wait sit in btl_obj_ani_req until
	/// btl_obj_animation_chk starts them.
	/// </summary>
	private void btl_obj_animation_req(int obj_idx, string ani_name, float fade, int mode)
	{
		GameLib app = this.gameLibWork;
		if (mode == 2) {
			btl_obj_ani_req_add(app, obj_idx, ani_name, fade, mode, 0);
			return;
		}
		btl_obj_animation_play(obj_idx, ani_name, fade, mode);
	}

	private void btl_obj_ani_req_add(GameLib app, int obj_idx, string ani_name, float fade, int mode, int wait)
	{
		int i;
		for (i = 0; i < app.btl_obj_ani_req.Length; i++) {
			if (app.btl_obj_ani_req[i] == null) {
				app.btl_obj_ani_req[i] = new ObjAniReq();
				app.btl_obj_ani_req[i].obj_idx = -1;
			}
			if (app.btl_obj_ani_req[i].obj_idx == -1) {
				app.btl_obj_ani_req[i].obj_idx = obj_idx;
				app.btl_obj_ani_req[i].ani_name = ani_name;
				app.btl_obj_ani_req[i].fade_time = fade;
				app.btl_obj_ani_req[i].mode = mode;
				app.btl_obj_ani_req[i].wait = wait;
				return;
			}
		}
		// With every slot taken the request runs at once rather than being lost.
		btl_obj_animation_play(obj_idx, ani_name, fade, mode == 2 ? 0 : mode);
	}

	private void btl_obj_animation_play(int obj_idx, string ani_name, float fade, int mode)
	{
		GameObject obj = GSYS.cobj_data_obj[obj_idx];
		if (obj == null || obj.animation == null) {
			return;
		}
		if (mode == 1 || mode == 3 || !obj.animation.IsPlaying(ani_name)) {
			obj.animation.Play(ani_name);
		}
	}

	/// <summary>
	/// Runs once per battle frame: counts down the waiting animation requests and starts those
	/// that are due. A mode 2 request starts once its object plays nothing on the clip's layer.
	/// </summary>
	private void btl_obj_animation_chk(GameLib app)
	{
		int i, j;
		ObjAniReq req;
		for (i = 0; i < app.btl_obj_ani_req.Length; i++) {
			req = app.btl_obj_ani_req[i];
			if (req == null || req.obj_idx == -1) {
				continue;
			}
			if (req.wait > 0) {
				req.wait--;
				continue;
			}
			if (req.mode == 2) {
				GameObject obj = GSYS.cobj_data_obj[req.obj_idx];
				bool busy = false;
				if (obj != null && obj.animation != null) {
					int layer = obj.animation[req.ani_name].layer;
					for (j = 0; j < anime_name_tbl.Length; j++) {
						if (anime_name_tbl[j] != req.ani_name && obj.animation.IsPlaying(anime_name_tbl[j]) && obj.animation[anime_name_tbl[j]].layer == layer) {
							busy = true;
							break;
						}
					}
					for (j = 0; j < emy_anime_name_tbl.Length && !busy; j++) {
						if (emy_anime_name_tbl[j] != req.ani_name && obj.animation.IsPlaying(emy_anime_name_tbl[j]) && obj.animation[emy_anime_name_tbl[j]].layer == layer) {
							busy = true;
						}
					}
				}
				if (busy) {
					continue;
				}
			}
			btl_obj_animation_play(req.obj_idx, req.ani_name, req.fade_time, req.mode == 2 ? 0 : req.mode);
			req.obj_idx = -1;
			req.mode = 0;
			req.wait = 0;
			req.fade_time = 0f;
			req.ani_name = string.Empty;
		}
	}

	/// <summary>
	/// Applies the pose change requests (btl_chr_ptn_chg_req, -1 for none) and lets a pose that a
	/// cancel count holds lapse when the count runs out.
	/// </summary>
	private void btl_chr_ptn_chg_chk(GameLib app)
	{
		int i;
		for (i = 0; i < app.btl_chr_max; i++) {
			if (app.btl_chr_ptn_chg_req[i] != -1) {
				app.btl_chr_ptn_chg[i] = (short)app.btl_chr_ptn_chg_req[i];
				app.btl_chr_ptn_chg_req[i] = -1;
			}
			if (app.btl_chr_ptn_cancel_cnt[i] > 0) {
				app.btl_chr_ptn_cancel_cnt[i]--;
				if (app.btl_chr_ptn_cancel_cnt[i] == 0) {
					app.btl_chr_ptn_chg[i] = -1;
				}
			}
		}
	}

	/// <summary>
	/// The size of effects and markers on fighter idx, relative to a normal fighter: party
	/// members and normal enemies give 1, a monster drawn at twice its normal scale gives 2.
	/// Enemies keep their scale in btl_chr_scale, where 0.8 is normal.
	/// </summary>
	private float btl_efe_size_get(GameLib app, int idx)
	{
		float size;
		if (idx < 0 || idx < shared_data.btl_ply_max || idx >= app.btl_chr_max) {
			return 1f;
		}
		size = app.btl_chr_scale[idx, 0] / 0.8f;
		if (size < 0.5f) {
			size = 0.5f;
		}
		return size;
	}

	//============================================================
	// 戦闘キャラクタ
	//============================================================

	/// <summary>
	/// Adds one fighter. type 0 is a party member (slot pos, character id -(1 + img)), type 1 an
	/// enemy (monster picture img, colour col, standing in area pos). HP comes first: the caller
	/// passes a member's scr_hensu[394 + id] there, the block written back as HP when a member is
	/// hit (skill 195) and after the battle. The stats go in as given and their keep copies,
	/// which btl_chr_clear restores, are set with them. size is the monster type (1 for party
	/// members), lv the party member's level.
	/// </summary>
	private void btl_chr_make(GameLib app, int type, int hp_max, int hp, int sp_max, int sp, int str, int str_base, int def, int def_base, int mnd, int mdef, int agl, int img, int ptn, int col, int size, int pos, int lv)
	{
		int idx = app.btl_chr_max;
		if (idx >= KEY_DIR_0) {
			return;
		}
		btl_chr_clear(app, idx);
		app.btl_chr_sp_max[idx] = sp_max;
		app.btl_chr_sp[idx] = sp;
		app.btl_chr_sp_write[idx] = sp;
		app.btl_chr_hp_max[idx] = hp_max;
		app.btl_chr_hp[idx] = hp;
		app.btl_chr_hp_write[idx] = hp;
		app.btl_chr_str[idx] = (short)str;
		app.btl_chr_str_keep[idx] = (short)str;
		// The attack without weapon is kept beside it; nothing in battle changes it.
		app.btl_chr_str2[idx] = (short)str_base;
		app.btl_chr_def[idx] = def;
		app.btl_chr_def_keep[idx] = (short)def;
		app.btl_chr_mnd[idx] = (short)mnd;
		app.btl_chr_mnd_keep[idx] = (short)mnd;
		app.btl_chr_agl[idx] = (short)agl;
		app.btl_chr_agl_keep[idx] = (short)agl;
		app.btl_chr_size[idx] = size;
		app.btl_chr_lv[idx] = lv;
		app.btl_chr_ptn[idx] = ptn;
		app.btl_chr_ptn_chg[idx] = -1;
		app.btl_chr_ptn_chg_req[idx] = -1;
		app.btl_act_que_time_cnt[idx] = 0;
		app.btl_chr_turn[idx] = 0;
		app.btl_chr_vector[idx] = 0;
		app.btl_chr_alpha[idx] = 100;
		app.btl_chr_alpha_now[idx] = 1f;
		if (type == 0) {
			// Party members: the attack and defence bases without equipment are the second
			// parts, spirit and its resistance share the intelligence value.
			app.btl_chr_atk2[idx] = 0;
			app.btl_chr_def2[idx] = 0;
			app.btl_chr_mdef[idx] = (short)mdef;
			app.btl_chr_mdef_keep[idx] = (short)mdef;
			app.btl_chr_img_no[idx] = -(img + 1);
			app.btl_chr_col_no[idx] = col;
			shared_data.btl_chr_area[idx] = (short)pos;
			// scr_hensu[538 + id] is the member's row in the formation menu: 0 front, 1 back
			// (narabi_chk has brought larger values down to 1).
			shared_data.btl_chr_pos[idx] = (short)((app.scr_hensu[538 + app.scr_hensu[269 + pos]] != 0) ? 1 : 0);
			// The tap area is the size of the member's first battle pattern (x, y, width,
			// height per pattern in all_ptn).
			btl_chr_size_set(app, idx, ptn, KEY_DIR_ANA_ALL, KEY_DIR_ANA_ALL * 2);
			shared_data.btl_ply_max++;
		} else {
			app.btl_chr_mdef[idx] = (short)mdef;
			app.btl_chr_mdef_keep[idx] = (short)mdef;
			app.btl_chr_img_no[idx] = img;
			app.btl_chr_col_no[idx] = col;
			shared_data.btl_chr_area[idx] = (short)pos;
			// Areas 7 to 9 are the back row; the centre areas of a lone enemy count as front.
			shared_data.btl_chr_pos[idx] = (short)((pos >= 7 && pos <= 9) ? 1 : 0);
			if (shared_data.btl_chr_pos[idx] == 0) {
				app.forward_cnt++;
			} else {
				app.back_cnt++;
			}
			btl_chr_size_set(app, idx, ptn, KEY_DIR_ANA_ALL * 3, KEY_DIR_ANA_ALL * 3);
			app.btl_emy_max++;
			app.btl_chr_max++;
			// The monster's model (object 8 + enemy number) is read and put on its area, as
			// btl_fbx_tex_reset later rebuilds it from btl_chr_img_no and btl_chr_col_no; its
			// clips get their layers and it starts idling.
			btl_mon_fbx_road(app, img, col, idx - shared_data.btl_ply_max, pos - 4);
			GameObject obj = GSYS.cobj_data_obj[8 + idx - shared_data.btl_ply_max];
			if (obj != null && obj.animation != null) {
				obj.animation.playAutomatically = false;
				for (int i = 0; i < 7 && i < emy_anime_name_tbl.Length && i < emy_anime_layer_tbl.Length; i++) {
					obj.animation[emy_anime_name_tbl[i]].layer = emy_anime_layer_tbl[i];
				}
			}
			btl_emy_animation_req(idx - shared_data.btl_ply_max, 1, 0f, 3);
			return;
		}
		app.btl_chr_max++;
	}

	/// <summary>
	/// Width and height of fighter idx for its tap area and the numbers above it: those of its
	/// pattern ptn in all_ptn, or w and h for a fighter drawn without one (a monster model).
	/// </summary>
	private void btl_chr_size_set(GameLib app, int idx, int ptn, int w, int h)
	{
		if (ptn > 0 && ptn * 4 + 3 < app.all_ptn.Length && app.all_ptn[ptn * 4 + 2] > 0) {
			w = app.all_ptn[ptn * 4 + 2];
			h = app.all_ptn[ptn * 4 + 3];
		}
		app.btl_chr_width[idx] = (short)w;
		app.btl_chr_height[idx] = h;
	}

	/// <summary>
	/// Drops what the last battle left on the battle models: effect objects, tag markers, pending
	/// animation requests and the model textures, so that the next battle or the map starts clean.
	/// </summary>
	private void btl_chr_img_init(GameLib app)
	{
		int i;
		for (i = 0; i < app.btl_efe_obj_id_emy.Length; i++) {
			if (app.btl_efe_obj_id_emy[i] != null) {
				Object.Destroy(app.btl_efe_obj_id_emy[i]);
				app.btl_efe_obj_id_emy[i] = null;
			}
		}
		for (i = 0; i < app.btl_efe_obj_id.Length; i++) {
			app.btl_efe_obj_id[i] = null;
		}
		if (app.btl_obj_ani_req != null) {
			for (i = 0; i < app.btl_obj_ani_req.Length; i++) {
				if (app.btl_obj_ani_req[i] != null) {
					app.btl_obj_ani_req[i].obj_idx = -1;
				}
			}
		}
		for (i = 0; i < app.chr_ani_end_req.GetLength(0); i++) {
			app.chr_ani_end_req[i, 0] = -1;
			app.chr_ani_end_req[i, 1] = 0;
			app.chr_ani_end_req[i, 2] = 0;
		}
		for (i = 0; i < cobj_ani_type.Length; i++) {
			cobj_ani_type[i] = 0;
		}
		btl_fbx_tex_release();
		GSYS.game_btl_flg = false;
		GSYS.res_unload_req_flg = 1;
	}

	/// <summary>
	/// Puts every fighter on its standing place: party members by btl_chr_pos_dat, shifted back
	/// half a unit per row, and enemies by the area table through emy_pos_get. The screen points
	/// used for numbers and tap areas follow the models.
	/// </summary>
	private void btl_chr_pos_set(GameLib app)
	{
		int i, obj;
		for (i = 0; i < shared_data.btl_ply_max; i++) {
			btl_chr_pos_reset(app, i, 0, shared_data.btl_chr_pos[i] * 0.5f, app.btl_chr_scale[i, 0], app.btl_chr_scale[i, 1], app.btl_chr_scale[i, 2]);
			btl_chr_2d_pos_set(app, i, 0 + app.scr_hensu[269 + i]);
		}
		for (i = shared_data.btl_ply_max; i < app.btl_chr_max; i++) {
			obj = 8 + i - shared_data.btl_ply_max;
			app.btl_chr_pos_ofsz[i] = 0;
			M_postTranslate2(obj, emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 0), emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 1), emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 2));
			M_postRotate2(obj, emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 3), emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 4), emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 5));
			M_postScale(obj, app.btl_chr_scale[i, 0], app.btl_chr_scale[i, 1], app.btl_chr_scale[i, 2]);
			// Without a model the screen point comes from a layout of the areas 4 to 9 only.
			if (GSYS.cobj_data_obj[obj] != null || shared_data.btl_chr_area[i] <= 9) {
				btl_chr_2d_pos_set(app, i, obj);
			}
		}
	}

	/// <summary>
	/// Mode 0, at the start of a battle, drops every pending alpha, scale, move and turn request.
	/// Both modes then give each fighter its own colour at its stored alpha again, as after the
	/// textures were reloaded.
	/// </summary>
	private void btl_cam_alpha_tra_reset(GameLib app, int mode)
	{
		int i, j;
		if (mode == 0) {
			for (i = 0; i < app.btl_chr_alpha_req.GetLength(0); i++) {
				for (j = 0; j < app.btl_chr_alpha_req.GetLength(1); j++) {
					app.btl_chr_alpha_req[i, j] = -1;
				}
			}
			for (i = 0; i < app.btl_chr_scale_req.GetLength(0); i++) {
				for (j = 0; j < app.btl_chr_scale_req.GetLength(1); j++) {
					app.btl_chr_scale_req[i, j] = -1;
				}
			}
			mov_rol_req_reset(app);
			for (i = 0; i < app.btl_chr_max; i++) {
				app.btl_chr_alpha_now[i] = app.btl_chr_alpha[i] / 100f;
			}
		}
		for (i = 0; i < app.btl_chr_max; i++) {
			g3d_col_set_chr(app, i, app.btl_chr_col[i, 0], app.btl_chr_col[i, 1], app.btl_chr_col[i, 2], app.btl_chr_alpha[i] / 100f, 0);
		}
	}

	/// <summary>
	/// Once the front row of enemies (areas 4 to 6) is empty, the enemies behind step forward one
	/// row (area - 3), so that the front row is never empty while anyone stands behind it.
	/// </summary>
	private void btl_emy_pos_chg_chk(GameLib app)
	{
		int i, obj;
		if (app.forward_cnt > 0 || app.back_cnt <= 0) {
			return;
		}
		for (i = shared_data.btl_ply_max; i < app.btl_chr_max; i++) {
			if (app.btl_chr_hp[i] > 0 && shared_data.btl_chr_pos[i] == 1 && shared_data.btl_chr_area[i] >= 7 && shared_data.btl_chr_area[i] <= 9) {
				area_data_del(app, i);
				shared_data.btl_chr_area[i] = (short)(shared_data.btl_chr_area[i] - 3);
				shared_data.btl_chr_pos[i] = 0;
				area_emy_idx_set(app, shared_data.btl_chr_area[i], i, app.monster_dat_tbl[i - shared_data.btl_ply_max][1]);
				app.back_cnt--;
				app.forward_cnt++;
				obj = 8 + i - shared_data.btl_ply_max;
				btl_chr_trans_req_set(app, i, new Vector3(emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 0), emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 1), emy_pos_get(app, i, shared_data.btl_chr_area[i] - 4, 2)), btl_cam_dat[11, 6], 10, 0);
				if (GSYS.cobj_data_obj[obj] == null) {
					btl_chr_2d_pos_set(app, i, obj);
				}
			}
		}
	}

	/// <summary>
	/// Brings btl_act_que_tbl_back, the copy of the turn queue that btl_que_chr_del and
	/// revival_set keep beside it, up to the live queue after it moved (a turn ended, a fighter was
	/// put elsewhere). Mode 0, once a frame from btl_char_disp, moves one differing place per call
	/// so the copy follows step by step; any other mode takes the whole order at once. Returns 1
	/// while the two still differ.
	/// </summary>
	private int que_tbl_move_chk(GameLib app, int mode)
	{
		int i;
		int live = app.btl_chr_max - app.btl_chr_death;
		int ret = 0;
		if (live > KEY_DIR_0) {
			live = KEY_DIR_0;
		}
		for (i = 0; i < live; i++) {
			if (app.btl_act_que_tbl_back[i] != shared_data.btl_act_que_tbl[i]) {
				app.btl_act_que_tbl_back[i] = shared_data.btl_act_que_tbl[i];
				ret = 1;
				if (mode == 0) {
					break;
				}
			}
		}
		if (mode == 0 && ret != 0) {
			for (i++; i < live; i++) {
				if (app.btl_act_que_tbl_back[i] != shared_data.btl_act_que_tbl[i]) {
					return 1;
				}
			}
			return 0;
		}
		return 0;
	}

	/// <summary>
	/// The palette of a boss picture on the map. Normal pictures (below KEY_DIR_4) number their
	/// palettes picture + palette * KEY_DIR_4, so KEY_DIR_4 palettes of KEY_DIR_4 pictures fill the
	/// first KEY_DIR_4 * KEY_DIR_4 numbers; each boss (bos_no = picture - KEY_DIR_4) has its own
	/// block of KEY_DIR_4 palettes after them. -1 (no palette) for a negative boss or palette.
	/// </summary>
	private int bos_pal_num_get(GameLib app, int bos_no, int pal_no)
	{
		if (pal_no < 0 || bos_no < 0 || pal_no >= KEY_DIR_4) {
			return -1;
		}
		return KEY_DIR_4 * KEY_DIR_4 + bos_no * KEY_DIR_4 + pal_no;
	}

	/// <summary>
	/// Arms the encounter counters for the map: scr_hensu[1106] counts the steps to the next
	/// encounter roll (the warning glow starts at 56), scr_hensu[1092] the steps after which the
	/// counters are armed again when no group was met.
	/// </summary>
	private void encounter_init(GameLib app)
	{
		app.scr_hensu[1106] = (short)(60 + srnd(app) % 41);
		app.scr_hensu[1092] = (short)(app.scr_hensu[1106] + 60);
	}
}
