using UnityEngine;

// Helpers around the battle that the result screen, the menus and the scripts share: element
// ranks and learned skills, held items, equipment lists, portraits, and map checks.
public partial class gameSystem
{
	//============================================================
	// 属性ランクとスキル習得
	//============================================================

	/// <summary>
	/// Element rank step for character chr in element skl: the element's experience
	/// (scr_hensu[426 + chr + skl * 8]) against the amount for the next rank (ply_next_skill_lv of
	/// the rank, with add rank ups already waiting). Returns 1 and takes the amount off when it is
	/// reached, else 0. Rank 98 is the last. mode is the element's place (0 first, 1 second); the
	/// second rank also stops at the member's cap (scr_hensu[450 + chr]).
	/// </summary>
	private int magic_lv_up_chk(GameLib app, int chr, int skl, int add, int mode)
	{
		int rank;
		int need;
		if (chr < 0 || skl < 0) {
			return 0;
		}
		rank = app.scr_hensu[896 + chr + skl * 8] + add;
		if (rank >= 98) {
			return 0;
		}
		if (mode == 1 && rank + 1 >= app.scr_hensu[450 + chr]) {
			return 0;
		}
		need = ply_next_skill_lv[rank];
		if (need <= 0 || app.scr_hensu[426 + chr + skl * 8] < need) {
			return 0;
		}
		app.scr_hensu[426 + chr + skl * 8] = (short)(app.scr_hensu[426 + chr + skl * 8] - need);
		return 1;
	}

	/// <summary>
	/// Returns 0 while rank next may still be reached, 1 at the cap. Ranks end at 98; a second
	/// element (mode 1) ends below the member's cap scr_hensu[450 + chr], as the result screen
	/// colours it.
	/// </summary>
	private int lv_up_cap_chk(GameLib app, int chr, int next, int mode)
	{
		if (next > 98) {
			return 1;
		}
		if (mode == 1 && next >= app.scr_hensu[450 + chr]) {
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// After a rank up of element skl for party slot slot, the learned skills of that element
	/// (bits at scr_hensu[602 + chr * 15]) whose rank need (skill column 6) the new rank just meets
	/// are usable from now; they join the slot's list of skills to show (btl_get_skill, skill
	/// number + 1, -1 ends it). A slot outside the battle party (6) has no list.
	/// </summary>
	private void magic_master_chk(GameLib app, int slot, int skl)
	{
		int[] zoku_i = { 0, 22, 44, 66 };
		int[] zoku_max = { 22, 22, 22, 28 };
		int chr, rank, j;
		if (slot < 0 || slot >= 4 || skl < 0 || skl > 2) {
			return;
		}
		chr = app.scr_hensu[269 + slot];
		if (chr < 0) {
			return;
		}
		// As use_skill_list_set counts it for the first element: rank + 1.
		rank = app.scr_hensu[896 + chr + skl * 8] + 1;
		for (j = zoku_i[skl]; j < zoku_i[skl] + zoku_max[skl]; j++) {
			if (sint_bit_get(app, app.scr_hensu, 602 + chr * 15, 15, j + 1) != 0 && skill_data_tbl[j][6] == rank) {
				get_skill_tbl_add(app, slot, j);
			}
		}
	}

	/// <summary>
	/// Combination skills (94 to 171, four levels C, B, A, S per skill) grow with the member:
	/// a known level leads to the next once the member's level reaches the next one's need (skill
	/// column 6). Mode 1 learns it and lists it for the result screen; mode 0 only counts. Returns
	/// how many were found.
	/// </summary>
	private int bskill_master_chk(GameLib app, int slot, int mode)
	{
		int chr, g, lv, next, num = 0;
		if (slot < 0 || slot >= 6) {
			return 0;
		}
		chr = app.scr_hensu[269 + slot];
		if (chr < 0) {
			return 0;
		}
		for (g = 94; g < 172; g += 4) {
			for (lv = 2; lv >= 0; lv--) {
				if (sint_bit_get(app, app.scr_hensu, 602 + chr * 15, 15, g + lv + 1) != 0) {
					break;
				}
			}
			if (lv < 0) {
				continue;
			}
			next = g + lv + 1;
			if (sint_bit_get(app, app.scr_hensu, 602 + chr * 15, 15, next + 1) != 0) {
				continue;
			}
			if (app.scr_hensu[738 + chr] + 1 >= skill_data_tbl[next][6]) {
				num++;
				if (mode != 0) {
					sint_bit_set(app, app.scr_hensu, 602 + chr * 15, 15, next + 1, 1);
					if (slot < 4) {
						get_skill_tbl_add(app, slot, next);
					}
				}
			}
		}
		return num;
	}

	private void get_skill_tbl_add(GameLib app, int slot, int skl)
	{
		int i;
		short[] tbl = app.btl_get_skill[slot];
		if (tbl == null) {
			return;
		}
		for (i = 0; i < tbl.Length - 1; i++) {
			if (tbl[i] == skl + 1) {
				return;
			}
			if (tbl[i] == -1) {
				tbl[i] = (short)(skl + 1);
				tbl[i + 1] = -1;
				return;
			}
		}
	}

	/// <summary>
	/// How many skills party slot slot learned in this battle (the entries of btl_get_skill up
	/// to its -1).
	/// </summary>
	private int now_get_skill_max(GameLib app, int slot)
	{
		int i;
		short[] tbl;
		if (slot < 0 || slot >= app.btl_get_skill.Length || app.btl_get_skill[slot] == null) {
			return 0;
		}
		tbl = app.btl_get_skill[slot];
		for (i = 0; i < tbl.Length; i++) {
			if (tbl[i] <= 0) {
				break;
			}
		}
		return i;
	}

	/// <summary>
	/// Empties the learned skill lists and their display positions for a new battle.
	/// </summary>
	private void get_skill_tbl_clear(GameLib app)
	{
		int i, j;
		for (i = 0; i < app.btl_get_skill.Length; i++) {
			if (app.btl_get_skill[i] != null) {
				for (j = 0; j < app.btl_get_skill[i].Length; j++) {
					app.btl_get_skill[i][j] = -1;
				}
			}
			if (i < app.get_skill_tbl_idx.Length) {
				app.get_skill_tbl_idx[i] = 0;
			}
		}
	}

	//============================================================
	// アイテム・装備
	//============================================================

	/// <summary>
	/// How many of item no the party holds: items below 302 count in scr_flg[590 + no], the
	/// others in scr_flg[530 + no - 302] (read as 0..255, as item_chk does). Mode 1 adds the
	/// copies the party members wear (weapon 514, armour 522, accessory 530, ring 466).
	/// </summary>
	private int get_have_item_num(GameLib app, int no, int mode)
	{
		int num, i, chr;
		int[] soubi = { 514, 522, 530, 466 };
		if (no < 0) {
			return 0;
		}
		if (no >= 302) {
			num = app.scr_flg[530 + no - 302] & 0xff;
		} else {
			num = app.scr_flg[590 + no] & 0xff;
		}
		if (mode == 1) {
			for (i = 0; i < 6; i++) {
				chr = app.scr_hensu[269 + i];
				if (chr < 0) {
					continue;
				}
				for (int j = 0; j < soubi.Length; j++) {
					if (app.scr_hensu[soubi[j] + chr] == no) {
						num++;
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// After an item was spent from the open item list: the list is made again (item_list_make)
	/// and the cursor kept inside it, in a window of dsp rows of retu items. flg 1 also moves the
	/// window start so the cursor shows.
	/// </summary>
	private void item_reset(GameLib app, int dsp, int retu, int flg)
	{
		int page;
		item_list_make(app, 0);
		if (app.itemIdx >= app.have_item_list_max) {
			app.itemIdx = app.have_item_list_max - 1;
		}
		if (app.itemIdx < 0) {
			app.itemIdx = 0;
		}
		if (flg != 0 && retu > 0) {
			page = dsp * retu;
			if (app.itemIdx < app.itemIdxSta) {
				app.itemIdxSta = app.itemIdx / retu * retu;
			} else if (app.itemIdx >= app.itemIdxSta + page) {
				app.itemIdxSta = (app.itemIdx / retu - dsp + 1) * retu;
			}
			if (app.itemIdxSta > 0 && app.itemIdxSta + page > app.have_item_list_max + retu - 1) {
				app.itemIdxSta = (app.have_item_list_max + retu - 1) / retu * retu - page;
			}
			if (app.itemIdxSta < 0) {
				app.itemIdxSta = 0;
			}
		}
	}

	/// <summary>
	/// The items character chr could wear in slot mode, for saikyou_soubi_set: soubi_list_set
	/// without its leading 9999 (take off) entry.
	/// </summary>
	private void soubi_list_set_sub(GameLib app, int chr, int mode)
	{
		int i;
		soubi_list_set(app, chr, mode);
		if (app.have_item_list_max > 0 && app.have_item_list[0] == 9999) {
			for (i = 1; i < app.have_item_list_max; i++) {
				app.have_item_list[i - 1] = app.have_item_list[i];
			}
			app.have_item_list_max--;
		}
	}

	//============================================================
	// バストアップ
	//============================================================

	/// <summary>
	/// Clears the three portrait slots of the message window.
	/// </summary>
	private void bup_init(GameLib app)
	{
		int i;
		for (i = 0; i < 3; i++) {
			app.bupNum[i] = 0;
			app.bupImg[i] = 0;
			app.bupChr[i] = 0;
			app.bupCnt[i] = 0;
			app.bupOldNum[i] = -1;
			app.bupPosX[i] = 0;
			app.bupPosY[i] = 0;
		}
		app.face_type = app.mouth_type = app.tere_type = 0;
	}

	/// <summary>
	/// Script portrait request: slot 3 clears every slot, portrait 0 empties slot slot. Portraits
	/// 1 to 7 are the party members (their face patterns start at menu_bup_start_tbl, eyes and
	/// mouth drawn over by face_pos_tbl); larger numbers are whole pictures drawn from image 4.
	/// Slot 0 stands left, 1 right, 2 in the middle.
	/// </summary>
	private void bup_set(GameLib app, int num, int slot)
	{
		int[] pos_x = { 40, 600, 320 };
		int chr;
		if (slot >= 3 || slot < 0) {
			bup_init(app);
			app.cptDrw &= ~SYS_KEY_BUTTON_OFF;
			return;
		}
		app.bupOldNum[slot] = num;
		app.bupCnt[slot] = 0;
		if (num <= 0) {
			app.bupNum[slot] = 0;
			app.bupImg[slot] = 0;
			app.cptDrw |= 513;
			return;
		}
		app.bupImg[slot] = num;
		chr = num - 1;
		if (chr < menu_bup_start_tbl.Length && chr < face_pos_tbl.Length) {
			app.bupChr[slot] = chr;
			app.bupNum[slot] = menu_bup_start_tbl[chr];
			app.bupPosX[slot] = pos_x[slot];
			app.bupPosY[slot] = 640 - 458 - 40;
		} else {
			// A whole picture fills the screen above the message window.
			app.bupChr[slot] = 0;
			app.bupNum[slot] = num;
			app.bupPosX[slot] = 0;
			app.bupPosY[slot] = 0;
		}
		app.cptDrw |= 513;
	}

	//============================================================
	// マップ
	//============================================================

	/// <summary>
	/// Refreshes a script variable that the game keeps elsewhere before a script compares it:
	/// variable 307 is the next field event of the current map (chk_event), as the byte-code
	/// compare reads it.
	/// </summary>
	private void hen_calc_chk(GameLib app, int idx)
	{
		if (idx == 307) {
			app.scr_hensu[307] = (short)chk_event(app, 4, app.scr_hensu[299]);
		}
	}

	/// <summary>
	/// Whether character num1 stands in the way of character num at num's next place: their hit
	/// boxes (position and gchr_atr_size) overlap there. Mode 0 uses num's target position
	/// (gchr_object_x/y), mode 1 its current one.
	/// </summary>
	private int chr_succes_chk(GameLib app, int num, int num1, int mode)
	{
		int x, y, w, h, x1, y1, w1, h1;
		if (num < 0 || num1 < 0 || num == num1) {
			return 0;
		}
		if (mode == 0) {
			x = app.gchr_object_x[num];
			y = app.gchr_object_y[num];
		} else {
			x = app.gchr_x[num];
			y = app.gchr_y[num];
		}
		w = app.gchr_atr_size_x[num];
		h = app.gchr_atr_size_y[num];
		x1 = app.gchr_x[num1];
		y1 = app.gchr_y[num1];
		w1 = app.gchr_atr_size_x[num1];
		h1 = app.gchr_atr_size_y[num1];
		if (x - w / 2 < x1 + w1 / 2 && x1 - w1 / 2 < x + w / 2 && y - h < y1 && y1 - h1 < y) {
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// The player character's state: mode 0 is true when a started action (ply_act_num) can end,
	/// that is, the player stands still on its target place; mode 1 while the player moves; mode
	/// 2 when the player stands still with no action going.
	/// </summary>
	private bool ply_status_chk(GameLib app, int mode)
	{
		int p = app.plyIdx;
		bool still = app.gchr_x[p] == app.gchr_object_x[p] && app.gchr_y[p] == app.gchr_object_y[p] && app.gchr_spd_x[p] == 0 && app.gchr_spd_y[p] == 0;
		if (mode == 0) {
			return app.ply_act_num >= 0 && still;
		}
		if (mode == 1) {
			return !still;
		}
		return still && app.ply_act_flg == -1;
	}
}
