/*
 * Turns key input into iCade button presses and releases, runs a battle status-draw timer, draws
 * map cels, keeps character stats and spawns monster groups and their data. Key handling reads
 * icade_key_code_tbl rows, which end at a row whose column 0 is -1, and passes button bitmasks to
 * icade_buttonDown and icade_buttonUp. Character stats live in app.scr_hensu: for each of six
 * stats there is a base block, an add block and an equipment block, each indexed by character.
 * now_monster_set fills app.now_monster_group_tbl, which btl_mon_name_get and monster_set then
 * read, skipping -1 slots.
 */
using UnityEngine;

/// <summary>
/// ゲームに使用する様々なデータを保持するクラスファイル
/// </summary>

public partial class gameSystem
{
	/// <summary>
	/// Returns true in the frame the key for code 0 to 39 is released; any other code returns
	/// false.
	/// </summary>
	bool key_code_event_up_chk(int code)
	{
		bool btn_result = false;
		switch (code)
		{
			case 0:
				btn_result = Input.GetKeyUp(KeyCode.W);
				break;
			case 1:
				btn_result = Input.GetKeyUp(KeyCode.D);
				break;
			case 2:
				btn_result = Input.GetKeyUp(KeyCode.X);
				break;
			case 3:
				btn_result = Input.GetKeyUp(KeyCode.A);
				break;
			case 4:
				btn_result = Input.GetKeyUp(KeyCode.Y);
				break;
			case 5:
				btn_result = Input.GetKeyUp(KeyCode.H);
				break;
			case 6:
				btn_result = Input.GetKeyUp(KeyCode.U);
				break;
			case 7:
				btn_result = Input.GetKeyUp(KeyCode.J);
				break;
			case 8:
				btn_result = Input.GetKeyUp(KeyCode.I);
				break;
			case 9:
				btn_result = Input.GetKeyUp(KeyCode.K);
				break;
			case 10:
				btn_result = Input.GetKeyUp(KeyCode.O);
				break;
			case 11:
				btn_result = Input.GetKeyUp(KeyCode.L);
				break;
			case 12:
				btn_result = Input.GetKeyUp(KeyCode.E);
				break;
			case 13:
				btn_result = Input.GetKeyUp(KeyCode.C);
				break;
			case 14:
				btn_result = Input.GetKeyUp(KeyCode.Z);
				break;
			case 15:
				btn_result = Input.GetKeyUp(KeyCode.Q);
				break;
			case 16:
				btn_result = Input.GetKeyUp(KeyCode.T);
				break;
			case 17:
				btn_result = Input.GetKeyUp(KeyCode.R);
				break;
			case 18:
				btn_result = Input.GetKeyUp(KeyCode.F);
				break;
			case 19:
				btn_result = Input.GetKeyUp(KeyCode.N);
				break;
			case 20:
				btn_result = Input.GetKeyUp(KeyCode.M);
				break;
			case 21:
				btn_result = Input.GetKeyUp(KeyCode.P);
				break;
			case 22:
				btn_result = Input.GetKeyUp(KeyCode.G);
				break;
			case 23:
				btn_result = Input.GetKeyUp(KeyCode.V);
				break;
			case 24:
				btn_result = Input.GetKeyUp(KeyCode.UpArrow);
				break;
			case 25:
				btn_result = Input.GetKeyUp(KeyCode.RightArrow);
				break;
			case 26:
				btn_result = Input.GetKeyUp(KeyCode.DownArrow);
				break;
			case 27:
				btn_result = Input.GetKeyUp(KeyCode.LeftArrow);
				break;
			case 28:
				btn_result = Input.GetKeyUp(KeyCode.JoystickButton0);
				break;
			case 29:
				btn_result = Input.GetKeyUp(KeyCode.JoystickButton1);
				break;
			case 30:
				btn_result = Input.GetKeyUp(KeyCode.JoystickButton2);
				break;
			case 31:
				btn_result = Input.GetKeyUp(KeyCode.JoystickButton3);
				break;
			case 32:
				btn_result = Input.GetKeyUp(KeyCode.LeftShift);
				break;
			case 33:
				btn_result = Input.GetKeyUp(KeyCode.RightShift);
				break;
			case 34:
				btn_result = Input.GetKeyUp(KeyCode.Return);
				break;
			case 35:
				btn_result = Input.GetKeyUp(KeyCode.F1);
				break;
			case 36:
				btn_result = Input.GetKeyUp(KeyCode.F2);
				break;
			case 37:
				btn_result = Input.GetKeyUp(KeyCode.F3);
				break;
			case 38:
				btn_result = Input.GetKeyUp(KeyCode.F4);
				break;
			case 39:
				btn_result = Input.GetKeyUp(KeyCode.F5);
				break;
		}
		return btn_result;
	}

	/// <summary>
	/// Same code-to-key mapping as key_code_event_up_chk, but true for as long as the key is held.
	/// </summary>
	bool key_code_event_now_chk(int code)
	{
		bool btn_result = false;
		switch (code)
		{
			case 0:
				btn_result = Input.GetKey(KeyCode.W);
				break;
			case 1:
				btn_result = Input.GetKey(KeyCode.D);
				break;
			case 2:
				btn_result = Input.GetKey(KeyCode.X);
				break;
			case 3:
				btn_result = Input.GetKey(KeyCode.A);
				break;
			case 4:
				btn_result = Input.GetKey(KeyCode.Y);
				break;
			case 5:
				btn_result = Input.GetKey(KeyCode.H);
				break;
			case 6:
				btn_result = Input.GetKey(KeyCode.U);
				break;
			case 7:
				btn_result = Input.GetKey(KeyCode.J);
				break;
			case 8:
				btn_result = Input.GetKey(KeyCode.I);
				break;
			case 9:
				btn_result = Input.GetKey(KeyCode.K);
				break;
			case 10:
				btn_result = Input.GetKey(KeyCode.O);
				break;
			case 11:
				btn_result = Input.GetKey(KeyCode.L);
				break;
			case 12:
				btn_result = Input.GetKey(KeyCode.E);
				break;
			case 13:
				btn_result = Input.GetKey(KeyCode.C);
				break;
			case 14:
				btn_result = Input.GetKey(KeyCode.Z);
				break;
			case 15:
				btn_result = Input.GetKey(KeyCode.Q);
				break;
			case 16:
				btn_result = Input.GetKey(KeyCode.T);
				break;
			case 17:
				btn_result = Input.GetKey(KeyCode.R);
				break;
			case 18:
				btn_result = Input.GetKey(KeyCode.F);
				break;
			case 19:
				btn_result = Input.GetKey(KeyCode.N);
				break;
			case 20:
				btn_result = Input.GetKey(KeyCode.M);
				break;
			case 21:
				btn_result = Input.GetKey(KeyCode.P);
				break;
			case 22:
				btn_result = Input.GetKey(KeyCode.G);
				break;
			case 23:
				btn_result = Input.GetKey(KeyCode.V);
				break;
			case 24:
				btn_result = Input.GetKey(KeyCode.UpArrow);
				break;
			case 25:
				btn_result = Input.GetKey(KeyCode.RightArrow);
				break;
			case 26:
				btn_result = Input.GetKey(KeyCode.DownArrow);
				break;
			case 27:
				btn_result = Input.GetKey(KeyCode.LeftArrow);
				break;
			case 28:
				btn_result = Input.GetKey(KeyCode.JoystickButton0);
				break;
			case 29:
				btn_result = Input.GetKey(KeyCode.JoystickButton1);
				break;
			case 30:
				btn_result = Input.GetKey(KeyCode.JoystickButton2);
				break;
			case 31:
				btn_result = Input.GetKey(KeyCode.JoystickButton3);
				break;
			case 32:
				btn_result = Input.GetKey(KeyCode.LeftShift);
				break;
			case 33:
				btn_result = Input.GetKey(KeyCode.RightShift);
				break;
			case 34:
				btn_result = Input.GetKey(KeyCode.Return);
				break;
			case 35:
				btn_result = Input.GetKey(KeyCode.F1);
				break;
			case 36:
				btn_result = Input.GetKey(KeyCode.F2);
				break;
			case 37:
				btn_result = Input.GetKey(KeyCode.F3);
				break;
			case 38:
				btn_result = Input.GetKey(KeyCode.F4);
				break;
			case 39:
				btn_result = Input.GetKey(KeyCode.F5);
				break;
		}
		return btn_result;
	}

	/// <summary>
	/// Returns the first table row whose key event fired this frame, or -1; a column 3 of 0 tests a
	/// press through key_code_event_down_chk, any other value tests a release.
	/// </summary>
	int icade_key_idx_get(){
		int i;
		int result = -1;
		for(i=0;icade_key_code_tbl[i][0] != -1;i++){
			if(icade_key_code_tbl[i][3] == 0){
				if(key_code_event_down_chk(icade_key_code_tbl[i][0])){
					result = i;
					break;
				}
			}else{
				if(key_code_event_up_chk(icade_key_code_tbl[i][0])){
					result = i;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Gives the button bit number for a row from column 2. If bit 0x1000 is set, the low 12 bits
	/// pick a saved slot instead: 0x1005 returns shared_data.sys_save[5].
	/// </summary>
	int icade_key_code_idx_get(int id){
		int i = icade_key_code_tbl[id][2];
		if((i & 0x1000) != 0){
			i &=(0xfff);
			i = shared_data.sys_save[i];
		}
		return i;
	}

	/// <summary>
	/// Releases buttons whose release event was missed. Only rows with column 1 and column 3 both
	/// equal to 1 are checked. r collects buttons to release and r_c collects buttons that must
	/// stay down.
	/// </summary>
	void icade_key_err_release_chk(){
		int i,j,l,r_c,r;
		r_c = r = 0;
		for(i=0;icade_key_code_tbl[i][0] != -1;i++){
			if(icade_key_code_tbl[i][1] == 1){
				if(icade_key_code_tbl[i][3] == 1){
					j = icade_key_code_idx_get(i);
					int idx = icade_key_code_tbl[i][4];
					// Only buttons that are selected and whose type mask has this row's type bit
					// (column 4) count.
					if(icade_button_selected[j] && (icade_button_type[j] & (0x01 << idx)) != 0){
						l = (0x01 << j);
						// A button is released only if none of its matching keys is held. Once one
						// key is seen held, r_c blocks any later row from marking that button
						// again.
						if((r_c & l) == 0 && key_code_event_now_chk(icade_key_code_tbl[i][0]) == false ){
							icade_button_type_now = (short)idx;
							r |= l;
						}else{
							r_c |= l;
							r &= ~l;
						}
					}
				}
			}
		}
		// Releases go out one bit at a time, for bits below KEY_DIR_0 only.
		if(r != 0){
			for(i=0;i<KEY_DIR_0;i++){
				if((r & (0x01 << i)) != 0){
					icade_buttonUp((0x01<<i));
				}
			}
		}
	}

	/// <summary>
	/// Called each frame: a fired row presses its button when column 1 is 0 and releases it
	/// otherwise; if no row fired, missed releases are checked instead. After the first call
	/// icade_active stays true.
	/// </summary>
	public void icade_key_event_chk(){
		int event_idx = icade_key_idx_get();
		if(event_idx >= 0){
			int key_idx = icade_key_code_idx_get(event_idx);
			icade_button_type_now = icade_key_code_tbl[event_idx][4];
			if(icade_key_code_tbl[event_idx][1] == 0){
				icade_buttonDown(0x01<<key_idx);
			}else{
				icade_buttonUp(0x01<<key_idx);
			}
		}else{
			icade_key_err_release_chk();
		}
		if(icade_active == false){
			icade_active = true;
		}
	}

	/// <summary>
	/// Returns 1 while the status-draw stop counter is positive, and 0 otherwise.
	/// </summary>
	int btl_efe_status_chk()
	{
		if(btl_status_draw_stop > 0){
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// While an effect is requested, a counter that is zero or above is reset to 50. Without a
	/// request it counts down to 0, so the stop lasts 50 calls after the last request.
	/// </summary>
	void btl_efe_status_ctrl()
	{
		GameLib app = gameLibWork;
		if(req_efe_idx > 0){
			if(btl_status_draw_stop >= 0){
				btl_status_draw_stop = 50;
			}
		}else{
			if(btl_status_draw_stop > 0){
				btl_status_draw_stop--;
			}
		}
		// A negative counter is never reset to 50; it rises by one each call until it reaches 0.
		if(btl_status_draw_stop < 0){
			btl_status_draw_stop++;
		}
	}

	/// <summary>
	/// Copies one square cel from the map sheet. With map_cel_line_x 16 and map_cel_size 30, idx 35
	/// reads from column 3 and row 2, at tx 90 and ty 60. Indices at SYS_KEY_BUTTON_ON or higher
	/// draw nothing.
	/// </summary>
	void id_drawImageNum(GameLib app,int idx, int x,int y)
	{
		if(idx >= SYS_KEY_BUTTON_ON){return;}
		int tx = ( idx % app.map_cel_line_x) * app.map_cel_size;
		int ty = ( idx / app.map_cel_line_x) * app.map_cel_size;
		drawAtPointMapBuff_Write_id(shared_data.map_write_texture,x,y,tx,ty,app.map_cel_size,app.map_cel_size,1);
	}

	/* レベルに応じた基本ステータス */
	short lv_base_data_get(GameLib app, int get_stat, int idx, int lv){
		// Level-table value scaled by the character's growth-rank percent, plus a fixed
		// per-character offset. 200 * 110 / 100 + 5 gives 225, and the division truncates.
		return (short)(stat_tbl[lv][get_stat] * lvup_par_tbl[chr_up_rank[idx][get_stat]] / 100 + chr_stat_hosei[idx][get_stat]);
	}

	/// <summary>
	/// Recomputes all six base stats from the level at scr_hensu[738+idx]. Calling stat_add_set
	/// with mode 1 and num 0 leaves the add values as they are but applies the 9999 caps and reruns
	/// all_stat_add.
	/// </summary>
	void lvup_dat_set(GameLib app, int idx, int exp_flg){
		int i;
		int[] base_tbl = new int[]{402, 418, 474, 490, 498, 506};
		for(i=0;i<6;i++){
			app.scr_hensu[base_tbl[i]+idx] = lv_base_data_get(app, i, idx, app.scr_hensu[738+idx]);
			stat_add_set(app, idx, i, 0, 1);
		}
		// Refills the current values of stats 0 and 1 (394 and 410) to their new totals of base,
		// add and equipment.
		app.scr_hensu[394+idx] = (short)(app.scr_hensu[402+idx] + app.scr_hensu[546+idx] + app.scr_hensu[722+idx]);
		app.scr_hensu[410+idx] = (short)(app.scr_hensu[418+idx] + app.scr_hensu[554+idx] + app.scr_hensu[730+idx]);
		// The next-level requirement fills two slots per character starting at 746+idx*2. exp_flg
		// 0 adds it, 2 overwrites it, and any other value leaves it unchanged.
		if(exp_flg == 0){
			sint_add(app, app.scr_hensu, 746+idx*2, ply_next_lv[app.scr_hensu[738+idx]]);
		}else if(exp_flg == 2){
			sint_set(app, app.scr_hensu, 746+idx*2, ply_next_lv[app.scr_hensu[738+idx]]);
		}
	}

	/* 装備・スキルによる補正値 */
	void all_stat_add(GameLib app, int chr, int hp_mode){
		// Builds the equipment-block bonus for each stat as a percent of base plus add. Four
		// equipped items and get_skill_per_up add to per_tbl, but only the first six of its eight
		// entries are used here.
		int i, j, total, item;
		int[] per_tbl = new int[8];
		int[] equ_tbl  = new int[]{722, 730, 928, 936, 952, 944};
		int[] add_tbl  = new int[]{546, 554, 562, 570, 586, 578};
		int[] base_tbl = new int[]{402, 418, 474, 490, 498, 506};
		int[] now_tbl  = new int[]{394, 410};
		for(i=0;i<4;i++){
			item = app.scr_hensu[soubi_idx_tbl[i]+chr];
			// Only item numbers from 70 to 301 carry stat percents; row item-70 of equ_up_stat_tbl
			// holds them.
			if(item >= 70 && item < 302){
				for(j=0;j<8;j++){
					per_tbl[j] += equ_up_stat_tbl[item-70][j];
				}
			}
		}
		get_skill_per_up(app, chr, per_tbl);
		for(i=0;i<6;i++){
			// A percent below -100 is raised to -100, so a bonus can cancel a stat but never push
			// it below zero. With base 500, add 20 and 15 percent, the bonus is 520 * 15 / 100 =
			// 78.
			if(per_tbl[i] < -100){per_tbl[i] = -100;}
			total = app.scr_hensu[base_tbl[i]+chr] + app.scr_hensu[add_tbl[i]+chr];
			app.scr_hensu[equ_tbl[i]+chr] = (short)(total * per_tbl[i] / 100);
			// The bonus is cut so that base, add and bonus together stay at or below 9999.
			if(total + app.scr_hensu[equ_tbl[i]+chr] > 9999){
				app.scr_hensu[equ_tbl[i]+chr] = (short)(9999 - total);
			}
			// With hp_mode 0, the current values of stats 0 and 1 are lowered to the new maximum
			// if they are above it.
			if(hp_mode == 0 && i <= 1){
				total += app.scr_hensu[equ_tbl[i]+chr];
				if(total < app.scr_hensu[now_tbl[i]+chr]){
					app.scr_hensu[now_tbl[i]+chr] = (short)total;
				}
			}
		}
	}

	/// <summary>
	/// Changes one stat (idx 0 to 5; higher values do nothing). Mode 0 overwrites the add value
	/// without recomputing anything else; mode 1 adds num, caps it and reruns all_stat_add; any
	/// other mode rebuilds base from the level for stats 2 to 5.
	/// </summary>
	void stat_add_set(GameLib app, int chr, int idx, int num, int mode){
		int total, now_idx;
		int[] equ_tbl  = new int[]{722, 730, 928, 936, 952, 944};
		int[] add_tbl  = new int[]{546, 554, 562, 570, 586, 578};
		int[] base_tbl = new int[]{402, 418, 474, 490, 498, 506};
		if(idx >= 6){return;}
		if(mode == 0){
			app.scr_hensu[add_tbl[idx]+chr] = (short)num;
		}else if(mode == 1){
			// Mode 1 lowers the base so that base plus add stays at or below 9999, and then
			// recomputes equipment bonuses.
			app.scr_hensu[add_tbl[idx]+chr] += (short)num;
			total = app.scr_hensu[base_tbl[idx]+chr] + app.scr_hensu[add_tbl[idx]+chr];
			if(total > 9999){
				app.scr_hensu[base_tbl[idx]+chr] = (short)(9999 - app.scr_hensu[add_tbl[idx]+chr]);
			}
			all_stat_add(app, chr, 0);
		}else if(idx > 1){
			app.scr_hensu[base_tbl[idx]+chr] = lv_base_data_get(app, idx, chr, app.scr_hensu[738+chr]);
		}
		// For every mode the base is lowered again so that base, add and equipment together stay
		// at or below 9999.
		total = app.scr_hensu[base_tbl[idx]+chr] + app.scr_hensu[add_tbl[idx]+chr] + app.scr_hensu[equ_tbl[idx]+chr];
		if(total > 9999){
			app.scr_hensu[base_tbl[idx]+chr] = (short)(9999 - (app.scr_hensu[add_tbl[idx]+chr] + app.scr_hensu[equ_tbl[idx]+chr]));
		}
		// For stats 0 and 1 the current value at 394 or 410 is lowered to the new total.
		if(idx <= 1){
			now_idx = (idx == 0) ? 394 : 410;
			total = app.scr_hensu[base_tbl[idx]+chr] + app.scr_hensu[add_tbl[idx]+chr] + app.scr_hensu[equ_tbl[idx]+chr];
			if(total < app.scr_hensu[now_idx+chr]){
				app.scr_hensu[now_idx+chr] = (short)total;
			}
		}
	}

	/// <summary>
	/// Mode 0 returns the full total including equipment. Any other mode returns the level-derived
	/// base plus add, ignoring both the stored base and equipment.
	/// </summary>
	int get_stat(GameLib app, int chr, int idx, int mode){
		int[] equ_tbl  = new int[]{722, 730, 928, 936, 952, 944};
		int[] add_tbl  = new int[]{546, 554, 562, 570, 586, 578};
		int[] base_tbl = new int[]{402, 418, 474, 490, 498, 506};
		if(mode == 0){
			return app.scr_hensu[base_tbl[idx]+chr] + app.scr_hensu[add_tbl[idx]+chr] + app.scr_hensu[equ_tbl[idx]+chr];
		}
		return lv_base_data_get(app, idx, chr, app.scr_hensu[738+chr]) + app.scr_hensu[add_tbl[idx]+chr];
	}

	/// <summary>
	/// Fills app.btl_mon_name with packed names: empty monster slots are skipped, so name index wk
	/// can be lower than slot index i.
	/// </summary>
	void btl_mon_name_get(GameLib app, int tbl_idx){
		int i,j,wk;
		System.Text.StringBuilder s = new System.Text.StringBuilder();
		wk = 0;
		for(i=0;i<6;i++){
			if(i<6){
				j=app.now_monster_group_tbl[i];
				if(j >= 0){
					// Clearing the builder is needed because one_btl_mon_name_get appends rather
					// than replaces.
					s.Length = 0;
					one_btl_mon_name_get(app,j,s);
					app.btl_mon_name[wk++] = s.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Appends the Japanese name when japan is set, otherwise the English name from the matching
	/// table.
	/// </summary>
	void one_btl_mon_name_get(GameLib app,int tbl_idx,System.Text.StringBuilder name){
		if(japan){
			name.Append(monster_name_tbl[tbl_idx]);
		}else{
			name.Append(e_monster_name_tbl[tbl_idx]);
		}
	}

	/// <summary>
	/// Copies max skill IDs for one enemy; any ID of 277 or more becomes 0.
	/// </summary>
	void monster_skill_tbl_set(GameLib app,int chr_idx,int tbl_idx,int max){
		int i;
		for(i=0;i<max;i++){
			app.btl_emy_skill[chr_idx][i] = monster_skill_tbl[tbl_idx][i];
			if(app.btl_emy_skill[chr_idx][i] >= 277){
				app.btl_emy_skill[chr_idx][i] = 0;
			}
		}
	}

	/// <summary>
	/// Copies columns 0 and 1 of the monster row into tbl, which must hold at least two entries.
	/// </summary>
	void monster_data_get(GameLib app, int mon_idx, short[] tbl){
		int i;
		for(i=0;i<=1;i++){
			tbl[i] = monster_dat_tbl2[mon_idx][i];
		}
	}

	/// <summary>
	/// Loads monster stats from the file named set1_022 into app.any_buff. For each occupied group
	/// slot, in order, it writes columns 0 to 2 from monster_dat_tbl2 and then m_size file values
	/// from column 3 on.
	/// </summary>
	void monster_set(GameLib app, int tbl_idx){
		int i,j,size,up;
		int m_num, m_size;
		int idx;
		string a = string.Format("set1_{0:D3}",22);
		size = file_read(a,app.any_buff,0,524288);
		// The header holds two little-endian 16-bit values: a count at bytes 0 and 1, and the
		// number of 16-bit values per monster at bytes 2 and 3.
		m_num = ((app.any_buff[0+1] & 0xff) << 8) + ((app.any_buff[0] & 0xff) << 0);
		m_size = ((app.any_buff[2+1] & 0xff) << 8) + ((app.any_buff[2] & 0xff) << 0);
		idx = 0;
		for (i = 0; i < 6; i++)
		{
			j = app.now_monster_group_tbl[i];
			if (j >= 0)
			{
				for (int k = 0; k <= 2; k++)
				{
					app.monster_dat_tbl[idx][k] = monster_dat_tbl2[j][k];
				}
				for (int k = 0; k < m_size; k++)
				{
					// Records start after the 4-byte header. With m_size 20, monster 5 and k 0,
					// the offset is 4 + (5*20 + 0)*2 = 204.
					up = 4 + (j * m_size + k) * 2;
					app.monster_dat_tbl[idx][3 + k] = (short)((app.any_buff[0+up+1] & 0xff) << 8 | (app.any_buff[0+up] & 0xff));
				}
				idx++;
			}
		}
		return;
	}

	/// <summary>
	/// Picks the monsters for an encounter into six slots, with -1 meaning empty. Group rows below
	/// 60 are drawn at random; higher rows are copied as fixed lineups.
	/// </summary>
	void now_monster_set(GameLib app, int tbl_idx){
		int i, j, wk, area_idx, chk_rand, up, k, max;
		// ランダムで所定の位置に設置する為ダブリチェック
		short[]	overlap_chk_tbl = new short[6];
        sbyte change_no = 0;
		sbyte ka_chance = 20;
		//最初に 配列を初期化
		for(i=0;i<6;i++){
			app.now_monster_group_tbl[i] = -1;	//モンスターのIDを保存
			app.mon_set_area_tbl[i] = -1;	//菅理用に配置可能エリアIDを保存
		}
		wk = 0;
		if(tbl_idx < 60){
			// Columns 4 and 5 give the lowest and highest count. For 2 and 4, srnd % 3 + 2 gives
			// 2, 3 or 4.
			if(monster_group_tbl[tbl_idx][5] == monster_group_tbl[tbl_idx][4]){
				max = monster_group_tbl[tbl_idx][5];									//絶対出現回数
			}else{
				max = (srnd(app) % (monster_group_tbl[tbl_idx][5] - monster_group_tbl[tbl_idx][4] + 1) + monster_group_tbl[tbl_idx][4]);	//絶対出現回数　ランダム
			}
			up = monster_group_tbl[tbl_idx][6];
			area_idx = 0;
			k = 0;

			for(i=0;i<max;){
				// Draw weights for columns 0 to 3 are 40, 26, 24 and 10 percent. A drawn -1 places
				// nothing, and the loop draws again.
				chk_rand = srnd(app)%100;
				if(chk_rand < 40){
					app.now_monster_group_tbl[i+wk] = monster_group_tbl[tbl_idx][0];
				}else if(chk_rand < 66){
					app.now_monster_group_tbl[i+wk] = monster_group_tbl[tbl_idx][1];
				}else if(chk_rand < 90){
					app.now_monster_group_tbl[i+wk] = monster_group_tbl[tbl_idx][2];
				}else{
					app.now_monster_group_tbl[i+wk] = monster_group_tbl[tbl_idx][3];
				}
				if(app.now_monster_group_tbl[i+wk] != -1){
					// The monster in column 6 is limited to column 7 copies; a draw past that
					// limit is rejected and retried.
					if(up != -1 && monster_group_tbl[tbl_idx][7] != -1 && up == (app.now_monster_group_tbl[i+wk])){
						if(k < monster_group_tbl[tbl_idx][7]){
							for(j=0;j<6;j++){
								if(overlap_chk_tbl[j] == app.now_monster_group_tbl[i+wk]){
									break;
								}
							}
							if(j==6){
								// change_no counts distinct monster IDs placed, through
								// overlap_chk_tbl.
								overlap_chk_tbl[change_no++] = app.now_monster_group_tbl[i+wk];
							}
							k++;
							i++;
						}
					}else{
						for(j=0;j<6;j++){
							if(overlap_chk_tbl[j] == app.now_monster_group_tbl[i+wk]){
								break;
							}
						}
						if(j==6){
							overlap_chk_tbl[change_no++] = app.now_monster_group_tbl[i+wk];
						}
						i++;
					}
				}
				// area_idx counts every draw, including rejected ones. After more than 200 draws,
				// slot 0 becomes KEY_DIR_18 and placement stops.
				area_idx++;
				if(area_idx > 200){
					app.now_monster_group_tbl[0+wk] = KEY_DIR_18;
					i++;
					break;
				}
			}
			// With 2 or 3 monsters placed and fewer than 4 distinct IDs, there is a 20 percent
			// chance to add one more from haichi_kibako_idx plus 138. That extra has a 25 percent
			// chance to be shifted by a further 6.
			if(i < 4 && change_no < 4 && i > 1){	// 出現が 条件
				if(srnd(app)%100 < ka_chance){
					j = haichi_kibako_idx(app);
					if(j >= 0){
						j += 138;	//ガシャモンスターの元になっているモンスター
						if(srnd(app)%100 < 25){
							j += 6;	//ガシャモンスターin result
						}
						app.now_monster_group_tbl[i+wk] = (short)j;
						i++;
                        change_no++;
					}

				}
			}

			return;
		}
		// Fixed groups copy every column of the row into the slots in order.
		int size = monster_group_tbl[tbl_idx].Length;
		for(i=0;i<size;i++){
			app.now_monster_group_tbl[i+wk] = monster_group_tbl[tbl_idx][i];
		}
	}

	/// <summary>
	/// Returns an encounter correction of 0 to 200 in steps of 25, growing with how far the party's
	/// average level exceeds a reference level for the player's location.
	/// </summary>
	int enco_hosei_get(GameLib app){
		sbyte[]	enco_hosei_tbl = new sbyte[]{
			 3,  6,  9, 13, 14, 21, 22, 27, 28, 34, 35, 37, 40, 99, 99, 99,
			 4,  8, 11, 12, 15, 16, 18, 19, 25, 26, 31, 32, 31, 32, 35, 36,
			42, 43, 46, 47, 49, 52, 54, 56, 99, 99, 99, 99, 99, 99, 99, 99,
			99, 50, 70, 99
		};
		int[]	enco_hosei2_tbl = new int[]{
			0, 25, 50, 75, 100, 125, 150, 175, 200
		};
		int i,j;
		// Pixel position divided by cel size gives the map tile under the player.
		int wx = app.gchr_x[app.plyIdx] / app.map_cel_size;	/*中心座標　*/
		int wy = app.gchr_y[app.plyIdx] / app.map_cel_size;
		{
			int lv_av;
			lv_av = 0;
			// Average over player_num_get members of each member's level, with members found
			// through scr_hensu[269+j]; integer division truncates.
			for(j=0;j<player_num_get(app);j++){
				lv_av += app.scr_hensu[738+app.scr_hensu[269+j]];
			}
			lv_av /= player_num_get(app);
			// When scr_hensu[299] is 0 and the tile's low byte lies from KEY_DIR_ASTER to
			// KEY_DIR_MOVE, the reference comes from one of three regions set by pixel position.
			if(app.scr_hensu[299] == 0 && (app.map_data[wx][wy] & 0xff) >= KEY_DIR_ASTER && (app.map_data[wx][wy] & 0xff) <= KEY_DIR_MOVE){
				j = 0;
				// j 2 is the box from x 720 to 2640 and y 3060 to 4200; j 1 is the top band up to
				// y 2400; any other position gives 0.
				if(app.gchr_x[app.plyIdx] >= 720 && app.gchr_y[app.plyIdx] >= 3060 && app.gchr_x[app.plyIdx] <= 2640 && app.gchr_y[app.plyIdx] <= 4200)
				{
					j = 2;
				}else if(app.gchr_x[app.plyIdx] >= 0 && app.gchr_y[app.plyIdx] >= 0 && app.gchr_x[app.plyIdx] <= 11940 && app.gchr_y[app.plyIdx] <= 2400
						|| app.gchr_x[app.plyIdx] >= 0 && app.gchr_y[app.plyIdx] >= 9540 && app.gchr_x[app.plyIdx] <= 11940 && app.gchr_y[app.plyIdx] <= 11940)
				{
					// The second test matches the lower band from y 9540 to the map edge.
					j = 1;
				}
				i = enco_hosei_tbl[KEY_DIR_MOVE+j];
				j = lv_av - i;
			}else{
				// Elsewhere the tile's enemy-area value picks the reference; a value of 0 or less
				// gives no correction.
				i = app.map_emy_data[wx][wy];
				if(i > 0){
					j = lv_av - enco_hosei_tbl[i];
				}else{
					j = 0;
				}
			}
		}
		// The difference is held between 0 and 8: an average of 30 against a reference of 27 gives
		// 3, so 75 is returned. A reference of 99 gives 0 for any average level below 99.
		if(j < 0){j = 0;}
		if(j >= enco_hosei2_tbl.Length){j = enco_hosei2_tbl.Length - 1;}

		return enco_hosei2_tbl[j];
	}

}
