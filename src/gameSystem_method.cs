/*
 * Battle helper routines for gameSystem. They draw the target label for a skill, split damage
 * values into per-digit animation records and draw them, and choose attack effects. They also
 * schedule delayed sounds through countdown slots in shared_data, revive a character, build the
 * usable-skill list, apply damage modifiers and expand name placeholders. Sounds flow in three
 * steps: snd_req_sound_reset frees the slot tables, efe_snd_req_sound fills slots from
 * efe_snd_req_tbl and records each (no, wait) pair so it is not queued twice, and
 * snd_req_sound_set counts the slots down and plays them. damage_bunkai_set fills
 * btl_dam_moji[idx], and btl_kazu_ani_draw then reads and advances those same records on each
 * call.
 */
using UnityEngine;

public partial class gameSystem
{
	/// <summary>
	/// Draws a panel with a half-transparent middle and gradient edges, then a target label.
	/// Targets 0, 1 and 5 show a single name. Other listed codes show the side word ("Ally", or
	/// "Enemy" when btl_pha is 7) plus a range word. An unlisted code draws only the panel.
	/// </summary>
	private void skill_target_name_draw(gameSystem.GameLib app, int target) {
		int x = -screen_ofx+480 + disp_size_ofs;
		int y = 560;
		int y_plus = 18;

		Color col;
		string str, str3;
		string str2 = string.Empty;
		int RIGHT_LEFT = 1;

		// The text row sits one step below the start, at y 578.
		y +=y_plus;
		// req_col2 is saved here and restored after the fills, so whatever the fill calls put
		// there does not outlast this method.
		col = req_col2;
		setColor(0);
		fillRect_half(280, 550, 400, 90, 70);
		fillRectGradationRGB(140, 550, 140, 90, 0, 0, 0, 70, 1);
		fillRectGradationRGB(680, 550, 140, 90, 0, 0, 70, 0, 1);
		req_col2 = col;
		__setColor(app, 0xffffff);

		if(japan == true) { str = "味方"; }
		else{ str = "Ally"; }
		if(app.btl_pha == 7) {
			if(japan == true) { str = "敵"; }
			else { str = "Enemy"; }
		}

		// When btl_com_dat is 1 and the first queued actor is a player, weapon checks replace the
		// passed target. Weapons 83 or 104 give 7 (column); 107, 125 or 167 give 12 (all); 123 or
		// 146 give 4 (vanguard); any other weapon gives 0 (single).
		if(app.btl_com_dat == 1) {
			if(shared_data.btl_act_que_tbl[0] < shared_data.btl_ply_max) {
				target = 0;
				if(chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 83) != 0 || chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 104) != 0) { target = 7; }
				else if(chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 107) != 0 || chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 125) != 0
					 || chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 167) != 0) { target = 12; }
				else if(chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 123) != 0 || chr_wep_chk(app, shared_data.btl_act_que_tbl[0], 146) != 0) { target = 4; }
			}
		}

		if(target == 0 || target == 5 || target == 1) {
			// In phase 6 selUse indexes a party slot, and its character id is read from
			// scr_hensu[269+selUse]; in other phases selUse is an enemy slot offset by
			// btl_ply_max.
			if(app.btl_pha == 6) {
				str = string.Format("{0}{1}", str2, get_chr_name(app, app.scr_hensu[269 + app.selUse]));
				drawString_sub(app, str, x, y, RIGHT_LEFT);
			} else {
				str = str2;
				str += emy_name_get(app, app.selUse + shared_data.btl_ply_max);
				drawString_sub(app, str, x, y, RIGHT_LEFT);
			}
		} else if(target == 12 || target == 13) {
			// The range word is appended straight after the side word with no separator, giving
			// for example "EnemyAll".
			if(japan == true) { str += "全体"; }
			else { str += "All"; }
			drawString_sub(app, str, x, y, RIGHT_LEFT);
		} else if(target == 14 || target == 15) {
			// Here str is replaced rather than appended, so no side word appears.
			if(japan == true) { str = string.Format("{0}敵味方全体", str2); }
			else { str = string.Format("{0}All Allies/Enemies", str2); }
			drawString_sub(app, str, x, y, RIGHT_LEFT);
		} else if(target == 4 || target == 6) {
			if(japan == true) { str += "前列"; }
			else { str += "Vanguard"; }
			drawString_sub(app, str, x, y, RIGHT_LEFT);
		} else if(target == 10 || target == 11) {
			if(japan == true) { str += "横列"; }
			else { str += "Line"; }
			drawString_sub(app, str, x, y, RIGHT_LEFT);
		} else if(target == 7 || target == 8) {
			if(japan == true) { str += "縦列"; }
			else { str += "Column"; }
			drawString_sub(app, str, x, y, RIGHT_LEFT);
		}
	}


	/// <summary>
	/// Splits |dam| into decimal digits, ones digit first, storing each as {digit, frame, delay} in
	/// btl_dam_moji[idx][i], and returns the digit count. The ones digit starts at frame 1 with no
	/// delay. Digit i&gt;0 starts at frame 0 with delay i-1, so each higher digit starts one step
	/// later. Example: 305 gives {5,1,0}, {0,0,0}, {3,0,1} and returns 3; 0 writes nothing and
	/// returns 0.
	/// </summary>
	private int damage_bunkai_set(gameSystem.GameLib app, int idx, int dam) {
		int num;
		int i = 0;
		if(dam < 0) { dam *= -1; }

		while(dam != 0) {
			num = dam % 10;
			dam = dam/10;
			app.btl_dam_moji[idx][i][0] = (sbyte)(num);
			app.btl_dam_moji[idx][i][1] = (sbyte)(0);
			app.btl_dam_moji[idx][i][2] = (sbyte)(i-1);
			if(i == 0) {
				app.btl_dam_moji[idx][i][1] = 1;
				app.btl_dam_moji[idx][i][2] = 0;
			}

			i++;
		}

		return i;
	}


	/// <summary>
	/// Counts the decimal digits of |num| by repeated division by 10: 1234 gives 4, and 0 gives 0.
	/// </summary>
	private int kazu_keta_get(gameSystem.GameLib app, int num) {
		int i = 0;

		
		if(num < 0) { num *= -1; }

		while(num != 0) {
			num = num / 10;
			i++;
		}
		return i;
	}


	/// <summary>
	/// Draws up to six digit records of btl_dam_moji[idx] from right to left and advances their
	/// animation state. A record whose delay is 0 or less moves one frame on, stopping at 14, and
	/// never moves while its frame is -1. A positive delay counts down by one instead.
	/// </summary>
	private void btl_kazu_ani_draw(gameSystem.GameLib app, int idx, int psX, int psY, int keta, int col, int img_no) {
		int j=0;
		int y_plus=0;
		int calc = 1;
		int img_plus;
		
		// Vertical lift per frame 0 to 14: it rises and then settles back to 0, the resting height
		// at frame 14.
		sbyte[] yp = new sbyte[]{12, 24, 27, 30, 23, 16, 8, 0, 3, 6, 2, 0, 1, 0, 0};
		// col picks one of four digit image sets; the pattern drawn is this base plus the digit.
		int[] img_bn = new int[]{13, 39, 0, 26};

		// Because * binds before >>, this adds 16*(keta-1), moving to the ones digit of a centred
		// row. Example: keta 3 adds 32, and the digits are drawn at psX+16, psX-16 and psX-48.
		psX += 32 * (keta - 1)>>1;
		do {
			// Frame-0 digits get an extra drop that grows across successive frame-0 digits, 0, 1,
			// 3, 7, since calc doubles each time.
			if(app.btl_dam_moji[idx][j][1] == 0) {
				draw_ptn(app, img_bn[col] + app.btl_dam_moji[idx][j][0], psX-16, psY-yp[app.btl_dam_moji[idx][j][1]] + y_plus);
				y_plus += calc;
				calc += calc;
			}
			else {
				draw_ptn(app, img_bn[col] + app.btl_dam_moji[idx][j][0], psX-16, psY-yp[app.btl_dam_moji[idx][j][1]]);
			}

			if((app.btl_dam_moji[idx][j][1] < 14) && (app.btl_dam_moji[idx][j][1] != -1) && (app.btl_dam_moji[idx][j][2] <= 0)) {
				app.btl_dam_moji[idx][j][1]++;
			}
			
			if(app.btl_dam_moji[idx][j][2] > 0) {
				app.btl_dam_moji[idx][j][2]--;
			}
			
			psX -= 32;
			// With keta 0 on entry the do-while still draws one record and then stops.
			if(keta != 0) { keta--; }

			j++;
			if(j == 6) { break; }
		}while(keta != 0);
	}


	/// <summary>
	/// Mode 0 copies the 18 values of monster_dat_tbl[tag] over those of monster_dat_tbl[idx];
	/// other modes change nothing.
	/// </summary>
	private void monster_data_copy(gameSystem.GameLib app, int idx, int tag, int mode) {
		
		if(mode == 0) {
			for(int i=0; i<18; i++) {
				app.monster_dat_tbl[idx][i] = app.monster_dat_tbl[tag][i];
			}
		}

	}


	/// <summary>
	/// Maps an area number to a character index. Areas 4 to 9 are looked up in
	/// area_emy_idx_tbl[area-4]. Areas below 4 map to themselves when they are also below
	/// btl_ply_max. Every other area gives btl_ply_max.
	/// </summary>
	private int area_emy_idx_get(gameSystem.GameLib app, int area) {
		
		if(4 <= area && area < 10) {
			return app.area_emy_idx_tbl[area-4];
		}
		else if(area < 4 && area < shared_data.btl_ply_max ) {
			return area;
		}
		return shared_data.btl_ply_max;
	}


	/// <summary>
	/// Returns 1 for an occupied area: areas below 4 always count, and higher areas count when
	/// their area_emy_idx_tbl entry is not -1.
	/// </summary>
	private int area_chr_chk(gameSystem.GameLib app, int area, int mode) {
		int chk=0;

		if(!(area < 4)) {
			if(app.area_emy_idx_tbl[area-4] != -1) { chk = 1; }
		}
		else {
			chk = 1;
		}

		return chk;
	}


	/// <summary>
	/// Requests the normal-attack effects of use_idx against tag_idx and returns the handle from
	/// the last request. Position, size and vector use character tag_idx-1, while effect_request
	/// receives tag_idx itself. Players get an effect chosen by weapon type, plus effect 1 five
	/// frames later when their character id is 0. A monster with image 20 uses effect 386, or three
	/// staggered 179 effects. Other monsters use effect 8.
	/// </summary>
	private int btl_nor_atk_efe_set(gameSystem.GameLib app, int use_idx, int tag_idx) {
		int j = -1;
		int ply;
		int offset = 10;
		int wait = 0 + 10;
		int[] start_pos = new int[3];

		// start_pos receives the three start coordinates taken from character tag_idx-1.
		efe_pos_set(app, tag_idx-1, 0, start_pos);

		if(use_idx < shared_data.btl_ply_max) {
			ply = get_wep_type(app, app.scr_hensu[269+use_idx], 0);
			j = effect_request(get_btl_atk_efe_no(app, ply), start_pos[0], start_pos[1], start_pos[2], tag_idx, app.atk_btl_wait + offset,
				btl_efe_size_get(app, tag_idx-1), tag_pos_vec_get(app, use_idx), tag_pos_vec_get(app, tag_idx-1));
			if(app.scr_hensu[269+use_idx] == 0) {
				j = effect_request(1, start_pos[0], start_pos[1], start_pos[2], tag_idx, app.atk_btl_wait + offset + 5,
					btl_efe_size_get(app, tag_idx-1), tag_pos_vec_get(app, use_idx), tag_pos_vec_get(app, tag_idx-1));
			}
		}
		else if(app.btl_chr_img_no[use_idx] == 20) {
			// Effect 386 is used when btl_chr_turn[use_idx] is odd or bit 3 of other_flg is set;
			// otherwise three 179 effects at x 0, 120 and -120 are started 3 frames apart.
			if(((app.btl_chr_turn[use_idx] & 1) != 0) || ((app.other_flg & 8) != 0)) {
				j = effect_request(386, start_pos[0], start_pos[1], start_pos[2], tag_idx, wait + 11,
					btl_efe_size_get(app, tag_idx-1), tag_pos_vec_get(app, use_idx), tag_pos_vec_get(app, tag_idx-1));
				// The sound goes through efe_snd_req_sound with wait 0, so it is queued only once
				// until snd_req_sound_reset clears the record of queued pairs.
				efe_snd_req_sound(277, 0);
			}else {
				j = effect_request(179, 0, 0, 250, tag_idx, wait + 20,
					btl_efe_size_get(app, tag_idx-1), tag_pos_vec_get(app, use_idx), tag_pos_vec_get(app, tag_idx-1));
				j = effect_request(179, 120, 0, 250, tag_idx, wait + 23,
					btl_efe_size_get(app, tag_idx-1), tag_pos_vec_get(app, use_idx), tag_pos_vec_get(app, tag_idx-1));
				j = effect_request(179, -120, 0, 250, tag_idx, wait + 26,
					btl_efe_size_get(app, tag_idx-1), tag_pos_vec_get(app, use_idx), tag_pos_vec_get(app, tag_idx-1));
				efe_snd_req_sound(278, 0);
			}
		}
		else {
			j = effect_request(8, start_pos[0], start_pos[1], start_pos[2], tag_idx, wait,
				btl_efe_size_get(app, tag_idx-1), tag_pos_vec_get(app, use_idx), tag_pos_vec_get(app, tag_idx-1));
		}

		return j;
	}



	/// <summary>
	/// A type below btl_ply_max indexes the table (type 3 gives 5); any other type gives 8.
	/// </summary>
	private int get_btl_atk_efe_no(gameSystem.GameLib app, int ply) {
		int j;
		short[] btl_atk_efe_no_tbl = new short[]{0,2,4,5,6,1};

		j = 8;
		if(ply < shared_data.btl_ply_max ) {
			if(ply >= shared_data.btl_ply_max ) { j = 8; }
			else { j = btl_atk_efe_no_tbl[ply]; }
		}
		return j;
	}


	/// <summary>
	/// Sets all 180 countdown slots to -1 (idle) and resets snd_set_idx_max.
	/// </summary>
	private void dam_sound_reset(gameSystem.GameLib app) {
		for(int i=0; i<180; i++) {
			shared_data.req_dam_sound[i] = -1;
		}
		app.snd_set_idx_max = 0;
	}



	/// <summary>
	/// Every non-negative slot counts down by one per call. A slot reading 0 plays sound 26 and
	/// then becomes -1 (idle). A slot set to 3 plays on the fourth call.
	/// </summary>
	private void dam_sound_set(gameSystem.GameLib app) {
		for(int i=0; i<180; i++) {
			if(shared_data.req_dam_sound[i] >= 0) {
				if(shared_data.req_dam_sound[i] == 0) {
					snd_req_sub(app, 26, 1);
				}
				shared_data.req_dam_sound[i]--;
			}
		}
	}



	/// <summary>
	/// Frees all 50 pending-sound slots and all 50 queued-pair records; until this runs,
	/// efe_snd_req_sound skips any (no, wait) pair it has already queued.
	/// </summary>
	private void snd_req_sound_reset() {
		for(int i=0; i<50; i++) {
			for(int j=0; j<2; j++) {
				shared_data.btl_skl_snd_req[i][j] = -1;
			}
			shared_data.btl_skl_snd_req_end[i][0] = -1;
			shared_data.btl_skl_snd_req_end[i][1] = -1;
		}
	}


	/// <summary>
	/// Returns 1 when the pair (no, wait) is already recorded, otherwise 0.
	/// </summary>
	private int efe_snd_req_end_chk(int no, int wait) {
		int i;
		int j = 0;

		for(i=0; i<50; i++) {
			if((shared_data.btl_skl_snd_req_end[i][0] == no) && (shared_data.btl_skl_snd_req_end[i][1] == wait )) {
				j = 1;
				break;
			}
		}
		return j;
	}


	/// <summary>
	/// Stores the pair in the first free record; when all 50 records are used, nothing is stored
	/// and the pair can be queued again.
	/// </summary>
	private void efe_snd_req_end_set(int no, int wait) {
		int i;
		int j = 0;

		for(i=0; i<50; i++) {
			if(shared_data.btl_skl_snd_req_end[i][0] == -1) {
				shared_data.btl_skl_snd_req_end[i][0] = (short)(no);
				shared_data.btl_skl_snd_req_end[i][1] = (short)(wait);
				break;
			}
		}
	}


	/// <summary>
	/// Reads efe_snd_req_tbl[no] as a flat list and queues its sounds into free btl_skl_snd_req
	/// slots; a row starting with -1 queues nothing. A plain entry is {sound, delay}. An entry
	/// whose second value is -2 is {sound, -2, start, step, count} and fills count slots with
	/// delays start, start+step, and so on: {s, -2, 5, 3, 2} queues s at 5 and 8. A sound that
	/// finds no free slot is dropped.
	/// </summary>
	private void efe_snd_req_sound(int no, int skl_wait) {
		int i, j, k, num, wait;
		// One table value per step; every index move below is a multiple of it.
		const int read_max = 1;

		if(efe_snd_req_tbl[no][0] != -1) {
		  // skl_wait only forms part of the duplicate key; it does not change any delay.
		  if(efe_snd_req_end_chk(no, skl_wait) == 0) {
			int idx_max = efe_snd_req_tbl[no].Length;

			for(j=0; j<idx_max; j+=read_max) {
				int sndno;

				sndno = (int)(efe_snd_req_tbl[no][j]);
				j += read_max;
				if(efe_snd_req_tbl[no][j] == -2) {
					j += read_max;
					num = efe_snd_req_tbl[no][j + (2 * read_max)];
					wait = efe_snd_req_tbl[no][j];
					for(i=0; i<num; i++) {
						for(k=0; k<50; k++) {
							if(shared_data.btl_skl_snd_req[k][0] == -1) {
								shared_data.btl_skl_snd_req[k][0] = (short)(sndno);
								shared_data.btl_skl_snd_req[k][1] = (short)(wait);
								wait += efe_snd_req_tbl[no][j + (1 * read_max)];
								break;
							}
						}
					}
					j += (2 * read_max);
				}else {
					for(k=0; k<50; k++) {
						if(shared_data.btl_skl_snd_req[k][0] == -1) {
							shared_data.btl_skl_snd_req[k][0] = (short)(sndno);
							shared_data.btl_skl_snd_req[k][1] = (efe_snd_req_tbl[no][j]);
							break;
						}
					}
				}
			}
			efe_snd_req_end_set(no, skl_wait);
		  }
		}
	}


	/// <summary>
	/// Each call lowers every positive delay by one, and a slot whose delay already reads 0 plays
	/// and is freed, so a delay of 2 plays on the third call.
	/// </summary>
	private void snd_req_sound_set(gameSystem.GameLib app) {
		int i;

		for(i=0; i<50; i++) {
			if(shared_data.btl_skl_snd_req[i][0] != -1) {
				if(shared_data.btl_skl_snd_req[i][1] != 0) {
					shared_data.btl_skl_snd_req[i][1]--;
				}else {
					snd_req_sub(app, shared_data.btl_skl_snd_req[i][0], 1);
					shared_data.btl_skl_snd_req[i][0] = -1;
				}
			}
		}
	}


	/// <summary>
	/// Revives character idx. When dat is positive, HP becomes dat percent of max (max 800, dat 25
	/// gives 200); otherwise HP is 12000 capped at max. The flags and status are cleared, one death
	/// is removed, and idx goes into the first queue slot past the living characters. Example:
	/// btl_chr_max 8 and btl_chr_death 3 give a time count of 5*btl_act_stn_time and queue slot 5.
	/// </summary>
	private void revival_set(gameSystem.GameLib app, int idx, int dat) {

		if(dat > 0) {
			app.btl_chr_hp[idx] = app.btl_chr_hp_max[idx] * dat / 100;
		}else {
			app.btl_chr_hp[idx] = 12000;
			if(app.btl_chr_hp[idx] > app.btl_chr_hp_max[idx]) {
				app.btl_chr_hp[idx] = app.btl_chr_hp_max[idx];
			}
		}
		app.btl_chr_hp_write[idx] = app.btl_chr_hp[idx];
		app.btl_chr_flg[idx] = 0;
		// Only the bits in this mask survive in flg2; all other bits are cleared.
		app.btl_chr_flg2[idx] &= 0x5400400;
		app.btl_chr_flg3[idx] = 0;
		app.btl_chr_stat[idx] = 0;

		// This is computed before btl_chr_death drops, so it counts the living characters without
		// idx.
		app.btl_act_que_time_cnt[idx] = (short)(app.btl_act_stn_time*(app.btl_chr_max - app.btl_chr_death));
		app.btl_chr_death--;
		shared_data.btl_act_que_tbl[app.btl_chr_max - app.btl_chr_death -1] = (short)(idx);

		if(idx < shared_data.btl_ply_max) {
			// A character whose vector is non-zero is turned 180 degrees back and its vector is
			// reset. The model index is the character id for players and 8 plus the monster slot
			// for monsters.
			if(app.btl_chr_vector[idx] != 0) {
				app.btl_chr_vector[idx] = (byte)(0);
				M_postRotate2(0+app.scr_hensu[269 + idx], 0f, 180f, 0f);
			}
			int uj = app.scr_hensu[269 + idx];
			app.scr_hensu[394 + uj] = (short)app.btl_chr_hp[idx];
			btl_animation_req(uj, 14, 0.05f, 1);
			btl_animation_req(uj, 1, 0.0f, 2);
			obj_ani_end_set(app, 15, 0+uj, 5);
			app.btl_ply_death--;
		}else {
			if(app.btl_chr_vector[idx] != 0) {
				app.btl_chr_vector[idx] = (byte)(0);
				M_postRotate2(8+idx - shared_data.btl_ply_max, 0f, 180f, 0f);
			}
			// For a monster, btl_mst_max rises, btl_mst_zoku is reloaded from column 10 of its
			// monster data, and forward_cnt (when btl_chr_pos is 0) or back_cnt is raised.
			app.btl_mst_max++;
			app.btl_chr_death_turn[idx - shared_data.btl_ply_max] = 0;
			app.btl_mst_zoku[idx - shared_data.btl_ply_max] = (sbyte)(app.monster_dat_tbl[idx - shared_data.btl_ply_max][10]);
			if(shared_data.btl_chr_pos[idx] == 0) { app.forward_cnt += 1; }
			else { app.back_cnt += 1; }
		}
		app.btl_act_que_tbl_back[app.btl_chr_max - app.btl_chr_death -1] = (short)(idx);

		jskill_chk(app, idx);
	}


	/// <summary>
	/// Returns 1 to deny a skill and 0 to allow it. Any skill other than the one held in
	/// btl_skl_use_select is denied while that value is not -1. Mode 1 checks only the SP cost
	/// against sp. Other modes also deny skills numbered 94 and above. Mode 0 additionally requires
	/// column 2 of the skill data to be 9 or 11.
	/// </summary>
	private int skill_use_chk(gameSystem.GameLib app, int chr, int skill_no, int sp, int mode) {
		int sp_s;
		int deny=0;

		if((app.btl_skl_use_select != -1) && (app.btl_skl_use_select != (short)(skill_no)))
		{
			return 1;
		}

		if(deny == 0) {
			if(mode == 1) {
				sp_s = ace_shouhi_sp_get(app, btl_narabi_idx_get(app, chr), skill_data_tbl[skill_no][0], skill_no);
				if(sp < sp_s) { deny = 1; }
			}
			else if(skill_no >= 94) {
				deny = 1;
			}
			else if(sp < ace_shouhi_sp_get(app, btl_narabi_idx_get(app, chr), skill_data_tbl[skill_no][0], skill_no)) {
				deny = 1;
			}
			if((deny == 0) && (mode == 0) && (skill_data_tbl[skill_no][2] != 9) && (skill_data_tbl[skill_no][2] != 11)) {
				deny = 1;
			}
		}

		return deny;
	}


	/// <summary>
	/// Fills have_item_list with the skills available to chr and sets have_item_list_max; a
	/// negative chr leaves the list empty. For mode 2 or less, skills come from four groups, 0-21,
	/// 22-43, 44-65 and 66-93. Group 3 is always checked, and groups 0 to 2 only when their bit is
	/// set in zoku. Modes above 2 list every skill from 94 to 171 whose bit is set, with no further
	/// filter.
	/// </summary>
	private void use_skill_list_set(gameSystem.GameLib app, int zoku, int chr, int mode) {
		int i, j, k, uw;
		int[] zoku_i= new int[]{0, 22, 44, 66, 94, 107, 120, 133, 146, 159};
		int[] zoku_max= new int[]{22, 22, 22, 28, 13, 13, 13, 13, 13, 13};
		int[] sskl_tbl = new int[]{896, 904, 912};
		int[] count_tbl = new int[4];

		count_tbl[0] = 0;
		count_tbl[1] = 0;
		count_tbl[2] = 0;
		// Group 3 gets 99, so its requirement in column 6 passes for any value up to 99.
		count_tbl[3] = 99;

		app.have_item_list_max = 0;

		if(chr >= 0) {
			if(mode <= 2) {
				// scr_hensu[872+chr*3] to [874+chr*3] name up to three groups. Each group's count
				// is the value at its sskl_tbl base plus chr, plus 1, capped at
				// scr_hensu[450+chr]: a stored 2 with a cap of 5 gives 3. The 872 entry is always
				// applied and its count is not capped.
				if(app.scr_hensu[873+chr*3] != -1) {
					count_tbl[(app.scr_hensu[873+chr*3])] = app.scr_hensu[sskl_tbl[(app.scr_hensu[873+chr*3])] + chr];
					count_tbl[(app.scr_hensu[873+chr*3])]++;
					if(count_tbl[(app.scr_hensu[873+chr*3])] > app.scr_hensu[450+chr]) {
						count_tbl[(app.scr_hensu[873+chr*3])] = app.scr_hensu[450+chr];
					}
				}
				if(app.scr_hensu[874+chr*3] != -1) {
					count_tbl[(app.scr_hensu[874+chr*3])] = app.scr_hensu[sskl_tbl[(app.scr_hensu[874+chr*3])] + chr];
					count_tbl[(app.scr_hensu[874+chr*3])]++;
					if(count_tbl[(app.scr_hensu[874+chr*3])] > app.scr_hensu[450+chr]) {
						count_tbl[(app.scr_hensu[874+chr*3])] = app.scr_hensu[450+chr];
					}
				}
				count_tbl[(app.scr_hensu[872+chr*3])] = app.scr_hensu[sskl_tbl[(app.scr_hensu[872+chr*3])] + chr]+1;
				for(i=0; i<4; i++) {
					if(i==3 || ((zoku & (1 << i)) != 0)) {
						int l, m;
						l = zoku_i[i];
						for(m=l + zoku_max[i], j=l; j<m; j++) {
							// A skill is listed when bit j+1 of the 15-value field at
							// scr_hensu[602+chr*15] is set, the group count reaches column 6, and
							// the mode filter passes. The mode filter accepts any skill in mode 2,
							// column 2 below 11 in mode 1, and column 2 of 9 or 11 with column 8
							// not 17 in mode 0.
							if(sint_bit_get(app, app.scr_hensu, 602 + chr*15, 15, j+1) != 0) {
								if(count_tbl[i] >= (skill_data_tbl[j][6])) {
									if((mode==2) || ((mode==1) && (skill_data_tbl[j][2] < 11))
									|| ((mode==0) && ((skill_data_tbl[j][2] == 9) || (skill_data_tbl[j][2] == 11)) && (skill_data_tbl[j][8] != 17))) {
										app.have_item_list[app.have_item_list_max++] = (short)(j);
									}
								}
							}
						}
					}
				}
			}else {
				for(k=94; k<172; k++) {
					if(sint_bit_get(app, app.scr_hensu, 602 + chr*15, 15, k+1) != 0) {
						app.have_item_list[app.have_item_list_max++] = (short)(k);
					}
				}
			}
		}
	}


	/// <summary>
	/// Applies modifiers to dam one after another in integer arithmetic, so each step truncates and
	/// the order matters. Mode 0 uses the str/def values and mode 1 the mnd/mdef values; other
	/// modes go straight to the shared steps. Steps guarded by bcombo_num_idx &lt;= 1 apply the
	/// attacker's own modifiers. The skill-data checks read the row for skillIdxSta.
	/// </summary>
	private int add_para_hosei_dam_get(gameSystem.GameLib app, int use_idx, int target_idx, int dam, int mode) {
	if(mode == 0) {
		if(app.bcombo_num_idx <= 1) {
			if((app.btl_chr_add_str[use_idx] + app.btl_chr_add_str2[use_idx]) != 0) {
				// A positive total doubles the first term: str 10, str2 5 and dam 200 give 200 +
				// 200*25/100 = 250. A negative total is applied without doubling.
				if((app.btl_chr_add_str[use_idx]+app.btl_chr_add_str2[use_idx]) > 0) {
					dam += (dam * ((app.btl_chr_add_str[use_idx]<<1)
							+ app.btl_chr_add_str2[use_idx])/100);
				}else {
					dam += (dam * (app.btl_chr_add_str[use_idx]
							+ app.btl_chr_add_str2[use_idx])/100);
				}
			}
			if((app.btl_chr_flg2[use_idx] & (0x1 << 25)) != 0) {
				dam /= 2;
			}
		}

		// Column 8 value 174 skips the defence step unless the defence total is negative; a
		// negative total raises damage here.
		if((skill_data_tbl[app.skillIdxSta][8] != 174 || (app.btl_chr_add_def[target_idx] + app.btl_chr_add_def2[target_idx] < 0 ))
			&& (app.btl_chr_add_def[target_idx] + app.btl_chr_add_def2[target_idx]) != 0) {
			dam -= ( dam*(app.btl_chr_add_def[target_idx]
					+ app.btl_chr_add_def2[target_idx])/100 );
		}

		if((app.btl_chr_flg2[target_idx] & (0x1 << 25)) != 0) {
			dam <<= 1;
		}

		if(app.btl_com_dat == 1) {
			if(ace_soubi_chk_sub(app, target_idx, 300, 0) != 0) {
				dam += (dam/2);
			}
		}
	}else if(mode == 1) {
		if(app.bcombo_num_idx <= 1) {
			if((app.btl_chr_add_mnd[use_idx] + app.btl_chr_add_mnd2[use_idx]) != 0) {
				if((app.btl_chr_add_mnd[use_idx] + app.btl_chr_add_mnd2[use_idx]) > 0) {
					dam += ( dam*((app.btl_chr_add_mnd[use_idx]<<1)
							+ app.btl_chr_add_mnd2[use_idx])/100 );
				}else {
					dam += ( dam*(app.btl_chr_add_mnd[use_idx]
							+ app.btl_chr_add_mnd2[use_idx])/100 );
				}
			}
		}

		if((app.btl_chr_add_mdef[target_idx] + app.btl_chr_add_mdef2[target_idx]) != 0) {
			if((skill_data_tbl[app.skillIdxSta][8] != 220 || (app.btl_chr_add_mdef[target_idx] + app.btl_chr_add_mdef2[target_idx] < 0))) {
				// A negative mdef total doubles its first term: dam 100 with mdef -10 gives 100 -
				// 100*(-20)/100 = 120.
				if((app.btl_chr_add_mdef[target_idx]+app.btl_chr_add_mdef2[target_idx]) < 0) {
					dam -= ( dam*((app.btl_chr_add_mdef[target_idx]<<1)
							+ app.btl_chr_add_mdef2[target_idx])/100 );
				}else {
					dam -= ( dam*(app.btl_chr_add_mdef[target_idx]
							+ app.btl_chr_add_mdef2[target_idx])/100 );
				}
			}
		}
	}

	// Against a monster, flg2 bit 10 set with bit 31 clear halves mode-0 damage, rounding up (7
	// becomes 4). Bit 1024 of column 17 of its monster data, with column 8 value 219, multiplies
	// damage by 1.5.
	if(target_idx >= shared_data.btl_ply_max ) {
		if((mode == 0) && ((app.btl_chr_flg2[target_idx] & (0x1 << 10)) != 0) && ((app.btl_chr_flg2[target_idx] & (0x1 << 31)) == 0)) {
			dam -= (dam>>1);
		}
		if((((app.monster_dat_tbl[target_idx - shared_data.btl_ply_max][17] & 1024) != 0)) && (skill_data_tbl[app.skillIdxSta][8] == 219)) {
			dam = dam * 150 / 100;
		}
	}

	if(skill_data_tbl[app.skillIdxSta][9] == 179) {
		dam = dam * skill_data_tbl[app.skillIdxSta][12]/100;
	}

	if(app.bcombo_num_idx <= 1) {
		if((app.btl_chr_flg2[use_idx] & (0x1 << 11)) != 0) {
			dam += (dam * 30/100);
		}

		if((app.btl_chr_flg2[use_idx] & (0x1 << 8)) != 0) {
			dam += dam;
		}
	}

	if((app.btl_chr_flg2[target_idx] & (0x1<<8)) != 0) {
		dam += dam;
	}

	if(app.bcombo_num_idx <= 1) {
		if((app.btl_chr_flg2[use_idx] & (0x1 << 20)) != 0) {
			// Adding 3*dam multiplies the damage by 4.
			dam += (dam<<1) +dam;
		}
	}

	if((app.btl_chr_flg2[target_idx] & (0x1 << 20)) != 0) {
		dam += (dam<<1) +dam;
	}

	if(app.bcombo_num_idx <= 1) {
		if((app.btl_chr_stat[use_idx] & (1 << 14)) != 0) {
			dam += (dam * 30/100);
		}else if((app.btl_chr_stat[use_idx] & (1 << 8)) != 0) {
			dam -= (dam >> 2);
		}
	}

	if((app.btl_chr_stat[target_idx] & (1 << 14)) != 0) {
		dam += (dam * 30/100);
	}

	// When attacker and target are on opposite sides, a target with a non-zero vector takes double
	// damage.
	if(target_idx < shared_data.btl_ply_max && use_idx >= shared_data.btl_ply_max || target_idx >= shared_data.btl_ply_max && use_idx < shared_data.btl_ply_max) {
		if(app.btl_chr_vector[target_idx] != 0) {
			dam <<= 1;
		}
	}
	if(app.nakama_kougeki_flg == true) {
		dam >>= 1;
	}
	if(app.skl_combo_num > 0) {
		// Each full 5 of skl_combo_num adds 10%: a combo of 12 adds 20%.
		dam += dam * (app.skl_combo_num/5) /10;
	}
	if(app.btl_com_dat == 9 || app.btl_com_dat == 2) {
		if((app.btl_chr_flg2[target_idx] & (0x1 << 17)) != 0) {
			dam >>= 1;
		}
		if((skill_data_tbl[app.skillIdxSta][9] == 160) && (app.btl_esc_flg == false)) {
			dam >>= 1;
		}
	}

	if(skill_data_tbl[app.skillIdxSta][8] == 189 || skill_data_tbl[app.skillIdxSta][9] == 189) {
		if(shared_data.btl_chr_pos[target_idx] != 0) {
			dam >>= 1;
		}
	}

	if(app.bcombo_num_idx <= 1) {
		if((app.btl_chr_flg[use_idx] & (0x1 << 23))!= 0) {
			if(shared_data.btl_act_que_tbl[0] == use_idx) {
				dam += dam;
			}
		}
	}
	if(chr_wep_chk(app, use_idx, 165) != 0) {
		dam <<= 2;
	}

	if(chr_amr_chk(app, use_idx, 197) != 0 || chr_amr_chk_sub(app, target_idx, 197, 0) != 0) {
		dam += dam * 3/10;
	}
	if(ace_soubi_chk(app, use_idx, 296) != 0) {
		dam <<= 1;
	}
	if(app.bcombo_ply_flg == true) {
		// Damage becomes 80% and is then multiplied by 1+n, where n is the sum of the two 297
		// checks: n 1 turns 100 into 160.
		dam = dam * 8/10 ;
		dam += dam * (ace_soubi_chk_sub(app, use_idx, 297, 0)+sub_all_ace_soubi_chk(app, 297));
	}

	if(use_idx < shared_data.btl_ply_max ) {
		if(app.btl_jinkei_type == 5) {
			dam += dam/5;
		}
	}
	if(target_idx < shared_data.btl_ply_max ) {
		if(app.btl_jinkei_type == 6) {
			dam -= dam/10;
		}
	}

	// dam_req_num persists across calls and counts earlier hits of the same skill. Value 192
	// divides damage by the hit number; 226 adds half the damage for each hit past the first;
	// other skills lose 5% per earlier hit (the third hit loses 10%). For 197, and for column 2
	// value 1 with column 3 value 7, the count rises only when the target is dam_req_idx.
	if(skill_data_tbl[app.skillIdxSta][8] != 187 && skill_data_tbl[app.skillIdxSta][9] != 187) {
		if((skill_data_tbl[app.skillIdxSta][3] == 13) || (skill_data_tbl[app.skillIdxSta][3] == 15)
			|| (skill_data_tbl[app.skillIdxSta][3] == 11) || (skill_data_tbl[app.skillIdxSta][3] == 6)
			|| (skill_data_tbl[app.skillIdxSta][2] == 1)) {
			if(skill_data_tbl[app.skillIdxSta][9] == 192) {
				dam /= app.dam_req_num + 1;
				app.dam_req_num++;
			}else if(skill_data_tbl[app.skillIdxSta][9] == 226) {
				dam += (dam >> 1) * (app.dam_req_num - 1);
			}else {
				dam -= (dam * (app.dam_req_num * 5) / 100);
				if((skill_data_tbl[app.skillIdxSta][9] == 197 || (skill_data_tbl[app.skillIdxSta][2] == 1 && skill_data_tbl[app.skillIdxSta][3] == 7))) {
					if(app.dam_req_idx == target_idx) {
						app.dam_req_num++;
					}
				}else {
					app.dam_req_num++;
				}
			}
		}else if(skill_data_tbl[app.skillIdxSta][8] == 214) {
			// Damage shifts 5% per column difference, column being (area-4)%3. A target in area 6
			// against top_tag_idx in area 4 loses 10%, and a negative difference raises damage.
			dam -= dam * (((shared_data.btl_chr_area[target_idx] - 4) % 3 - (shared_data.btl_chr_area[app.top_tag_idx] - 4) % 3) * 5) / 100;
		}
	}

	return dam;
	}


	/// <summary>
	/// Copies name while expanding %P&lt;d&gt; into ply_name_tbl[d] (d 3 becomes 6 when
	/// party_col_chg_chk is true) and %I&lt;d&gt; into the name of party slot d. Only one digit is
	/// read. When d is out of range, the "%" is kept and the digit dropped. An unknown code after
	/// "%" is left as written, and an empty name gives an empty string.
	/// </summary>
	private string get_pname_chg(gameSystem.GameLib app, string name) {
		System.Text.StringBuilder init = new System.Text.StringBuilder();
		string str2 = string.Empty;
		string str;
		int ply = -1;

		if(name != string.Empty) {
		    int i;
			for(i=0;i<name.Length;i++) {
				str = name.Substring(i, 1);
				if(str == "%") {
					i++;
					switch(name[i]) {
						case 'P':
							i++;
							ply = int.Parse(name.Substring(i, 1));
							if(ply < 4) { 
								if((ply == 3) && party_col_chg_chk(app, 1)) { ply = 6; }

								str = app.ply_name_tbl[ply];
							}
							break;
						case 'I':
							i++;
							ply = int.Parse(name.Substring(i, 1));
							if(ply < app.player_max) {
								ply = app.scr_hensu[269 + (ply)];
								str = get_chr_name(app, ply);
							}
							break;
						default:
							i--;
							break;
					}
				}
				init.Append(str);
			}
			str2 = init.ToString();
		}
		return str2;
	}


	private string get_chr_name(gameSystem.GameLib app, int chr_no) {
        if (chr_no < 6) {
            if (chr_no == 3 && party_col_chg_chk(app, 1))
            {
                chr_no = 6;
            }
            return app.ply_name_tbl[chr_no];
        }

        string str;
        if(japan == true) {
			str = get_pname_chg(app, chr_name_tbl[chr_no]);
		}else {
        	str = get_pname_chg(app, e_chr_name_tbl[chr_no]);
		}
		return str;
	}


	/// <summary>
	/// Returns name unchanged.
	/// </summary>
	private string get_quest_setumei_chg(gameSystem.GameLib app, string name) {
		return name;
	}


	/// <summary>
	/// Expands &amp;P&lt;d&gt; into ply_name_tbl[d] (3 becomes 6 under party_col_chg_chk) when
	/// title_jump is 0, d is at most scr_hensu[31] and d is below 4; otherwise it writes "???".
	/// After a "&amp;" not followed by P, that next character is consumed and the last read digit,
	/// starting at 0, is used.
	/// </summary>
	private string get_tut_pname_chg(gameSystem.GameLib app, string name) {
		System.Text.StringBuilder init = new System.Text.StringBuilder();
		string str2 = string.Empty;
		string str;
		int ply = 0;

		if(name != string.Empty) {
		    int i;
			for(i=0;i<name.Length;i++) {
				str = name.Substring(i, 1);
				if(str == "&") {
					i++;
					if(name[i] == 'P') {
						i++;
						ply = int.Parse(name.Substring(i, 1));
					}

					if(app.title_jump == 0 && ply <= app.scr_hensu[31]) {
						if(ply < 4) { 
							if((ply == 3) && party_col_chg_chk(app, 1)) { ply = 6; }
							str = app.ply_name_tbl[ply];
						}else {
							if(japan == true) { str = "？？？"; }
							else { str = "???"; }
						}
					}else {
						if(japan == true) { str = "？？？"; }
						else { str = "???"; }
					}
				}
				init.Append(str);
			}
			str2 = init.ToString();
		}
		return str2;
	}


	private void mini_map_point_set(gameSystem.GameLib app, int x, int y, int size_x, int size_y, int mode) {
	}
}
