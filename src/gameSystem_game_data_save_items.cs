using UnityEngine;

public partial class gameSystem
{
	private void btl_end_fbx_mov(gameSystem.GameLib app)
	{
		// Lifts every battle model by 60 on y. btl_end_fbx_mov_reset undoes this and must use the
		// same model numbers and positions without the offset.
		this.M_postTranslate2(27, 0f, -60f, 0f);
		for (int i = 0; i < this.shared_data.btl_ply_max; i++)
		{
			// Players with alpha 0 are skipped, so their models keep their position.
			if (app.btl_chr_alpha[i] != 0)
			{
				this.M_postTranslate2(
					app.scr_hensu[269 + i], 
					app.btl_chr_pos_dat[i, 0], 
					app.btl_chr_pos_dat[i, 1] - 60f, 
					app.btl_chr_pos_dat[i, 2] + this.shared_data.btl_chr_pos[i] * 0.5f);
				
			}
		}
		for (int i = this.shared_data.btl_ply_max; i < app.btl_chr_max; i++)
		{
			// Enemy models are numbered from 8, in order after the players.
			this.M_postTranslate2(
				8 + i - this.shared_data.btl_ply_max, 
				this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 0), 
				this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 1) - 60f, 
				this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 2) + app.btl_chr_pos_ofsz[i]);
			// Model 13 follows the enemy only when bit 256 of monster_dat_tbl entry 17 is set,
			// btl_emy_no is at least 144 and takara_op_end is false.
			if ((app.monster_dat_tbl[i - this.shared_data.btl_ply_max][17] & 256) != 0 && app.btl_emy_no[i - this.shared_data.btl_ply_max] >= 144 && !app.takara_op_end)
			{
				this.M_postTranslate2(
					13, 
					this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 0), 
					this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 1) - 60f, 
					this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 2) + app.btl_chr_pos_ofsz[i]);
			}
		}
	}
	
	private void btl_end_fbx_mov_reset(gameSystem.GameLib app)
	{
		this.M_postTranslate2(27, 0f, 0f, 0f);
		for (int i = 0; i < this.shared_data.btl_ply_max; i++)
		{
			if (app.btl_chr_alpha[i] != 0)
			{
				this.M_postTranslate2(
					app.scr_hensu[269 + i], 
					app.btl_chr_pos_dat[i, 0], 
					app.btl_chr_pos_dat[i, 1], 
					app.btl_chr_pos_dat[i, 2] + this.shared_data.btl_chr_pos[i] * 0.5f);
				
			}
		}
		for (int i = this.shared_data.btl_ply_max; i < app.btl_chr_max; i++)
		{
			this.M_postTranslate2(
				8 + i - this.shared_data.btl_ply_max, 
				this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 0), 
				this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 1), 
				this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 2) + app.btl_chr_pos_ofsz[i]);
			if ((app.monster_dat_tbl[i - this.shared_data.btl_ply_max][17] & 256) != 0 && app.btl_emy_no[i - this.shared_data.btl_ply_max] >= 144 && !app.takara_op_end)
			{
				this.M_postTranslate2(
					13, 
					this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 0), 
					this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 1), 
					this.emy_pos_get(app, i, this.shared_data.btl_chr_area[i] - 4, 2) + app.btl_chr_pos_ofsz[i]);
			}
		}
	}
	
	private void load_set(gameSystem.GameLib app, bool qflg)
	{
		app.fldNum = -1;
		app.plaNum = -1;
		app.continue_flg = 1;
		this.shared_data.gamPha = 11;
		
		app.mini_map_pos = 0xff;
		app.mini_map_wait = 0;
		
		// Takes a snapshot of all 2000 flags and variables. clear_save_make restores from it, so
		// it must run after this.
		for (int i = 0; i < 2000; i++)
		{
			app.mem_flg[i] = app.scr_flg[i];
		}
		for (int i = 0; i < 2000; i++)
		{
			app.mem_hensu[i] = app.scr_hensu[i];
		}
		
		app.sftKeyChg = 0;
		app.btl_jump = (app.title_jump = 0);
		app.image_ptn[1] = this.get_ply_ptn(app, (int)app.scr_hensu[269]);
		
		app.startGameTime = currentTimeMillis();
		app.suspendTime = 0;
		app.map_name_idx = -1;
		app.map_name_cancel = 0;
		app.battle_flg = false;
		
		// When qflg is true, sys_save is not written here, but sys_save[25] below is updated
		// either way.
		if (!qflg)
		{
			this.shared_data.sys_save[4] = (sbyte)app.menu_sel;
			this.data_idx_save(app, this.shared_data.sys_save, 0, 0, 256);
			if (app.bk_gamPha == 34L)
			{
				app.bk_gamPha = 21;
			}
		}
		
		this.shared_data.sys_save[25] = (sbyte)app.scr_flg[140];
		
		app.keep_data_chk_start = 1;
		app.debComIdx = 0;
	}
	
	private int soft_all_chg_chk(gameSystem.GameLib app)
	{
		int num = 0;
		// A value of -1 means no change is requested. The method returns 1 only when both soft
		// keys have a pending change that differs from the current one.
		if (app.sftKeyChg != -1 && app.sftKeyNum != app.sftKeyChg)
		{
			num++;
		}
		if (app.sftKeyChg2 != -1 && app.sftKeyNum2 != app.sftKeyChg2)
		{
			num++;
		}
		if (num > 1)
		{
			return 1;
		}
		return 0;
	}
	
	private void dialog(gameSystem.GameLib app, string bstr)
	{
		string text = string.Empty;
		int num;
		int[] array = { 260, 260, 260 };
		int num3 = 0;
		int num6 = 0;
		int color = 0xffffff;

		// dialogFlg indexes a 3-entry table below, so it must be 1, 2 or 3 when drawing. A value
		// of 0 is raised to 1 here.
		if (this.shared_data.dialogFlg == 0)
		{
			app.now_not_flip_flg = true;
			this.shared_data.dialogFlg = 1;

		}
		this._setSoftLabel(app, 1, string.Empty);
		this._setSoftLabel(app, 0, string.Empty);
		// Any string other than "rewrite" is only stored in diaStr and nothing is drawn. A later
		// call with "rewrite" draws it.
		if (((bstr == "rewrite") ? 0 : -1) == 0)
		{
			text = app.diaStr;
			app.dialog_disp_flg = 1;
		}
		else
		{
			app.diaStr = bstr;
			return;
		}
		int num2 = 16;
		if (app.diaSubStr.Length > 0)
		{
			num2 += 16;
		}
		if (this.shared_data.gamPha == 0)
		{
			this.__setColor(app, 0);
			this._fillRect(0, 0, 960, 640);
			if (app.draw_gage_flg != 0)
			{
				this.draw_gage(app, app.draw_gage_len);
			}
			int num4 = this.get_str_width(text);
			if (num2 != 24)
			{
				int str_width = this.get_str_width(app.diaSubStr);
				if (num4 < str_width)
				{
					num4 = str_width;
				}
			}
			num = (960 - num4) / 2;
			this.__setColor(app, 16777215);
		}
		else
		{
			if (this.shared_data.gamPha == 13L)
			{
				this.gctrl_v2_ctrl_draw(app);
			}
			if (this.shared_data.mnuFlg != 0)
			{
				app.cptDrw |= (int)this.shared_data.mnuFlg;
			}
			if (app.scr_hensu[301] != 0)
			{
				this.select_shop_item(app, (int)app.scr_hensu[301]);
			}
			this.cock_disp(app);
			this.str_canvas_flush();
			if (this.shared_data.dialogFlg == 1)
			{
				this.window_draw3(app, 80, 160, 800, 240, 8);
				// The cursor pattern cycles through 328..332 and changes every 4 calls. For
				// example, diaTim 23 gives 328 + 5 % 5 = 328.
				this.draw_ptn(app, 196, 790, 328 + app.diaTim / 4 % 5);
				num = 480;
				num3 = 1;
			}
			else if (this.shared_data.dialogFlg == 2)
			{
				this.window_draw3(app, 80, 160, 800, 240, 8);
				this.draw_ptn(app, 196, 790, 328 + app.diaTim / 4 % 5);
				num = 480;
				num3 = 1;
				color = 0xff0000;
				this.sys_key_req(13, -this.screen_ofx, 0, this.screen_width, 640, 1, 2);
			}
			else
			{

				this.window_draw3(app, 80, 160, 800, 240, 8);
				this.draw_ptn(app, 196, 790, 328 + app.diaTim / 4 % 5);
				num = 70;
				num3 = 0;
				this.sys_key_req(13, -this.screen_ofx, 0, this.screen_width, 640, 1, 2);
			}
			app.diaTim++;
		}
		this.setFont(0, 36);
		this.__setColor(app, color);
		this.drawString_sub(app, text, num, array[this.shared_data.dialogFlg - 1] + num6, num3);
		// num2 is 32 only when diaSubStr is non-empty, in which case that line is drawn 36 below
		// the main one.
		if (num2 != 16)
		{
			this.drawString_sub(app, app.diaSubStr, num, array[this.shared_data.dialogFlg - 1] + 36, num3);
		}
		if (app.dia_sub_str_col_num == 0)
		{
			this.__setColor(app, 16766498);
		}
		else
		{
			this.__setColor(app, 16777215);
		}

		// The extra lines go 72 and 108 below the main line, and empty entries are skipped.
		for (int i = 0; i < 2; i++)
		{
			if (app.dia_sub_str[i].Length > 0)
			{
				this.drawString_sub(app, app.dia_sub_str[i], num, array[this.shared_data.dialogFlg - 1] + (i + 2) * 36, num3);
			}
		}
		this.setFont(0, 24);
	}
	
	private void game_data_init(gameSystem.GameLib app)
	{
		int[] array = new int[]
		{
			896,
			904,
			912
		};
		app.plyIdx = 0;
		for (int i = 0; i < 2000; i++)
		{
			app.scr_flg[i] = 0;
		}
		for (int i = 0; i < 2000; i++)
		{
			app.scr_hensu[i] = 0;
		}
		this.sint_set(app, app.scr_hensu, 308, 300);
		for (int i = 0; i < 8; i++)
		{
			app.scr_hensu[738 + i] = (short)this.ini_ply_data[i][0];
			app.scr_hensu[514 + i] = -1;
			app.scr_hensu[522 + i] = -1;
			app.scr_hensu[530 + i] = -1;
			app.scr_hensu[466 + i] = -1;
			app.scr_hensu[872 + i * 3] = (short)this.ini_ply_data[i][1];
			app.scr_hensu[873 + i * 3] = (short)this.ini_ply_data[i][2];
			app.scr_hensu[874 + i * 3] = (short)this.ini_ply_data[i][3];
			app.scr_hensu[538 + i] = 0;
			app.scr_hensu[800 + i] = 400;
			app.scr_hensu[984 + i] = 0;
			app.scr_hensu[992 + i] = 0;
			this.lvup_dat_set(app, i, 2);
			if (this.ini_ply_data[i][4] >= 0)
			{
				this.item_soubi(app, 0, -1, i, (int)this.ini_ply_data[i][4], 0);
			}
			if (this.ini_ply_data[i][5] >= 0)
			{
				this.item_soubi(app, 1, -1, i, (int)this.ini_ply_data[i][5], 0);
			}
			if (this.ini_ply_data[i][6] >= 0)
			{
				this.item_soubi(app, 2, -1, i, (int)this.ini_ply_data[i][6], 0);
			}
			for (int j = 7; j <= 13; j++)
			{
				if (this.ini_ply_data[i][j] >= 0)
				{
					// Entries below 0 are skipped, and the id is passed plus one.
					this.sint_bit_set(app, app.scr_hensu, 602 + i * 15, 15, (int)(this.ini_ply_data[i][j] + 1), 1);
				}
			}
			// These sums are computed after lvup_dat_set and item_soubi in this pass, so anything
			// those calls wrote to the summed fields is included.
			app.scr_hensu[394 + i] = (short)((int)app.scr_hensu[402 + i] + (int)app.scr_hensu[546 + i] + (int)app.scr_hensu[722 + i]);
			app.scr_hensu[410 + i] = (short)((int)app.scr_hensu[418 + i] + (int)app.scr_hensu[554 + i] + (int)app.scr_hensu[730 + i]);
			for (int j = 0; j < 3; j++)
			{
				app.scr_hensu[array[j] + i] = (short)this.ini_zoku_data[i][j];
				// The value just stored is used as an index into ply_next_skill_lv, so
				// ini_zoku_data entries must be valid indices.
				app.scr_hensu[426 + i + j * 8] = this.ply_next_skill_lv[(int)app.scr_hensu[array[j] + i]];
			}
			app.scr_hensu[1013 + i] = 2;
		}
		app.scr_hensu[275] = 9999;
		app.scr_hensu[293] = 9999;
		app.scr_hensu[299] = 0;
		app.scr_flg[140] = 0;
		this.shared_data.sys_save[25] = (sbyte)app.scr_flg[140];
		this.data_idx_save(app, this.shared_data.sys_save, 0, 0, 256);
		app.scr_hensu[260] = (app.scr_hensu[1114] = 1);
		this.sint_bit_set(app, app.scr_hensu, 312, 3, 1, 1);

		// All six party slots are set empty (-1), then slot 0 gets member 0.
		for (int i = 0; i < 6; i++)
		{
			app.scr_hensu[269 + i] = -1;
		}
		app.scr_hensu[269] = 0;
		app.encounter_init_flg = 1;
		app.scr_hensu[88] = 99;
		app.scr_hensu[258] = -1;
		app.scr_hensu[98] = -1;
		app.scr_hensu[393] = 0;
		app.scr_hensu[762] = 101;
		app.scr_hensu[1000] = 0;
		this.have_item_list_init(app);
		this.effect_work_init();
		app.scr_flg[60] = 1;
		app.scr_flg[111] = 0;
		app.keep_data_chk_start = 1;
		app.ship_chk_cancel = 0;
		app.gchr_talk_id = -1;
		this.get_kakin_event_flg(app);
		if (this.shared_data.crack_flg == 0)
		{
			app.scr_flg[29] = 0;
		}
		else
		{
			app.scr_flg[29] = 1;
		}
		app.scr_hensu[59] = 0;
	}
	
	private int save_data_info_save(gameSystem.GameLib app, int save_idx, short[] hensu, sbyte[] flg)
	{
		// Each slot summary is 89 shorts. Six slots are loaded, but the save below writes back
		// only the first 267 shorts, which are slots 0 to 2.
		this.data_idx_load_short(app, app.tmp_hensu, 1, 89 * 6);
		int num = save_idx * 89;
		// In word 0, bit 0 marks the slot as used and hensu[90] is stored from bit 1 up.
		// save_item_make keeps bits 1 and 2, which drive the ◆ mark.
		app.tmp_hensu[num] = (short)(1 | ((int)hensu[90] << 1));
		app.tmp_hensu[num + 1] = hensu[260];
		app.tmp_hensu[num + 2] = hensu[284];
		// The value is split by 60, so 125 gives 2 and 5.
		app.tmp_hensu[num + 3] = (short)(hensu[285] / 60);
		app.tmp_hensu[num + 4] = (short)(hensu[285] % 60);
		app.tmp_hensu[num + 6] = hensu[308];
		app.tmp_hensu[num + 7] = hensu[309];
		app.tmp_hensu[num + 64] = (short)flg[140];
		app.tmp_hensu[num + 5] = 0;
		if (this.party_col_chg_chk_sub(app, hensu, 0))
		{
			// Bit 0 and bit 8 of word 5 hold the two party_col_chg_chk_sub results separately.
			app.tmp_hensu[num + 5] = 1;
		}
		if (this.party_col_chg_chk_sub(app, hensu, 1))
		{
			app.tmp_hensu[num + 5] |= 256;
		}
		for (int i = 0; i < 6; i++)
		{
			int num2 = (int)(app.tmp_hensu[num + 8 + i] = hensu[269 + i]);
			// Member fields are written only for occupied slots. Entries for -1 keep whatever the
			// loaded summary held.
			if (num2 >= 0)
			{
				app.tmp_hensu[num + 16 + i] = hensu[738 + num2];
				app.tmp_hensu[num + 24 + i] = hensu[394 + num2];
				app.tmp_hensu[num + 32 + i] = hensu[410 + num2];
				app.tmp_hensu[num + 40 + i] = hensu[864 + num2];
				app.tmp_hensu[num + 48 + i] = (short)((int)hensu[402 + num2] + (int)hensu[546 + num2] + (int)hensu[722 + num2]);
				app.tmp_hensu[num + 56 + i] = (short)((int)hensu[418 + num2] + (int)hensu[554 + num2] + (int)hensu[730 + num2]);
			}
		}
		return this.data_idx_save_short(app, app.tmp_hensu, 1, 0, 267);
	}
	
	public void save_item_make(gameSystem.GameLib app)
	{
		this.data_idx_load_short(app, app.tmp_hensu, 1, 89 * 6);
		for (int i = 0; i < 3; i++)
		{
			int num = i * 89;
			if (gameSystem.japan)
			{
				app.menu_one_page_data[i] = "DATA." + (i + 1);
			}
			else
			{
				app.menu_one_page_data[i] = "Data. " + (i + 1);
			}
			// For an empty slot, only name index 38 and mode 1 are set. The rest of the entry
			// keeps its earlier contents.
			if (app.tmp_hensu[num] == 0)
			{
				app.sav_tmp_dat[i][0] = 0;
				app.sav_tmp_dat[i][1] = 38;
				app.sav_tmp_dat[i][64] = 1;
			}
			else
			{
				app.sav_tmp_dat[i][0] = (short)(1 | (app.tmp_hensu[num] & 6));
				app.sav_tmp_dat[i][1] = (sbyte)app.tmp_hensu[num + 1];
				app.sav_tmp_dat[i][2] = app.tmp_hensu[num + 2];
				app.sav_tmp_dat[i][3] = app.tmp_hensu[num + 3];
				app.sav_tmp_dat[i][4] = app.tmp_hensu[num + 4];
				app.sav_tmp_dat[i][5] = app.tmp_hensu[num + 5];
				app.sav_tmp_dat[i][6] = app.tmp_hensu[num + 6];
				app.sav_tmp_dat[i][7] = app.tmp_hensu[num + 7];
				app.sav_tmp_dat[i][64] = app.tmp_hensu[num + 64];
				for (int j = 0; j < 6; j++)
				{
					int num2 = (int)(app.sav_tmp_dat[i][8 + j] = app.tmp_hensu[num + 8 + j]);
					if (num2 >= 0)
					{
						app.sav_tmp_dat[i][16 + j] = app.tmp_hensu[num + 16 + j];
						app.sav_tmp_dat[i][24 + j] = app.tmp_hensu[num + 24 + j];
						app.sav_tmp_dat[i][32 + j] = app.tmp_hensu[num + 32 + j];
						app.sav_tmp_dat[i][40 + j] = app.tmp_hensu[num + 40 + j];
						app.sav_tmp_dat[i][48 + j] = app.tmp_hensu[num + 48 + j];
						app.sav_tmp_dat[i][56 + j] = app.tmp_hensu[num + 56 + j];
					}
				}
			}
		}
	}
	
	private void save_item_draw(gameSystem.GameLib app, int idx, int x, int y, int sel)
	{
		// The cursor style is 32 by default and 64 for the selected slot. It is 8256 when the slot
		// is selected in the listed menu phases with genCnt 0.
		int num = 32;
		if (idx == sel && (app.selGrp != 0 || app.title_jump != 0))
		{
			if (((this.shared_data.gamPha == 21L || this.shared_data.gamPha == 13L || this.shared_data.gamPha == 34L) && app.sys_menu_pha == 21L || ((this.shared_data.gamPha == 25L || this.shared_data.gamPha == 13L) && app.sys_menu_pha == 25L) || this.shared_data.gamPha == 16L) && app.genCnt == 0)
			{
				num = 8256;
			}
			else
			{
				num = 64;
			}
		}
		if (((this.shared_data.gamPha == 21L || this.shared_data.gamPha == 13L || this.shared_data.gamPha == 34L) && app.sys_menu_pha == 21L || ((this.shared_data.gamPha == 25L || this.shared_data.gamPha == 13L) && app.sys_menu_pha == 25L) || this.shared_data.gamPha == 16L) && app.genCnt == 0)
		{
			this.draw_win_cur_area(app, x, y, 880, 100, num, (long)(16 + idx));
		}
		else
		{
			this.draw_win_cur_area(app, x, y, 880, 100, num, 0L);
		}
		this.__setColor(app, 16777215);
		int num2 = 0;
		if (idx == sel)
		{
			int num3;
			int num4;
			if (app.sav_tmp_dat[sel][0] != 0)
			{
				for (int i = 0; i < 6; i++)
				{
					// There are six member panels, spaced 154 apart from x 20 at y 502.
					num3 = 20 + i * 154;
					num4 = 502;
					int num5 = (int)app.sav_tmp_dat[idx][8 + i];
					if (num5 >= 0)
					{
						this.fillRectGradationRGB(num3, num4, 150, 136, 0x3F00DE, 0, 100, 100, 0);
						app.save_item_chr_idx = (short)i;
						this.ply_stat_one_draw(app, num3, num4, num5, 10, 0);
					}
					else
					{
						this.draw_ptn(app, 65, num3, num4);
					}
				}
			}
			else
			{
				for (int i = 0; i < 6; i++)
				{
					this.draw_ptn(app, 65, 20 + i * 154, 502);
				}
			}
			if (app.selGrp != 0 || app.title_jump != 0)
			{
				this.__setColor(app, 16776960);
				this.setHutiColor(app, 0);
				num2 = 4;
			}
			else
			{
				this.__setColor(app, 16777215);
			}
		}
		this.drawString_sub(app, app.menu_one_page_data[idx], x + 15, y + 8, num2);
		this.setFont(0, 36);
		if (app.sav_tmp_dat[idx][0] != 0)
		{
			if (gameSystem.japan)
			{
				this.drawString_sub(app, gameSystem.map_str[(int)app.sav_tmp_dat[idx][1]], x + 125, y + 32, num2);
			}
			else
			{
				this.drawString_sub(app, gameSystem.e_map_str[(int)app.sav_tmp_dat[idx][1]], x + 125, y + 32, num2);
			}
			if ((app.sav_tmp_dat[idx][0] & 6) != 0)
			{
				this.drawString_sub(app, "◆", x + 125 - 36, y + 32, num2);
			}
			this.setFont(0, 24);
			// The mode name is right-aligned to end at x + 780, where " MODE" or " Mode" follows.
			this.drawString_sub(app, gameSystem.opt_dat_str[10][(int)app.sav_tmp_dat[idx][64]], x + 780 - this.get_str_width(gameSystem.opt_dat_str[10][(int)app.sav_tmp_dat[idx][64]]), y + 68, num2);
			if (gameSystem.japan)
			{
				this.drawString_sub(app, " MODE", x + 780, y + 68, num2);
			}
			else
			{
				this.drawString_sub(app, " Mode", x + 780, y + 68, num2);
			}
		}
		else if (gameSystem.japan)
		{
			this.drawString_sub(app, gameSystem.map_str[(int)app.sav_tmp_dat[idx][1]], x + 440, y + 32, num2 | 1);
		}
		else
		{
			this.drawString_sub(app, gameSystem.e_map_str[(int)app.sav_tmp_dat[idx][1]], x + 440, y + 32, num2 | 1);
		}
		this.setFont(0, 24);
	}
	
	private void clear_save_make(gameSystem.GameLib app)
	{
		// This needs the snapshot taken by load_set and then overwrites a few entries.
		for (int i = 0; i < 2000; i++)
		{
			app.scr_flg[i] = app.mem_flg[i];
		}
		for (int i = 0; i < 2000; i++)
		{
			app.scr_hensu[i] = app.mem_hensu[i];
		}
		app.scr_flg[60] = 1;
		app.scr_hensu[294] = 13680;
		app.scr_hensu[295] = 13560;
		app.scr_hensu[1110] = 1;
		app.scr_hensu[90] = 1;
	}
	
	private void game_end_chk(gameSystem.GameLib app)
	{
		// This test is the same as kakin_save_flg == 3. The counter is held at 1 while the script
		// is locked or a message waits, and grows by one per call otherwise. So slot 6 is written
		// on the third call after two unlocked calls in a row.
		if (app.kakin_save_flg == 3 && app.kakin_save_flg != 0)
		{
			this.data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
			app.kakin_save_flg = 0;
		}
		if (this.Scr_lock_chk(app) || app.scr_msg_wait != 0)
		{
			if (app.kakin_save_flg != 0)
			{
				app.kakin_save_flg = 1;
			}
		}
		else if (app.kakin_save_flg != 0)
		{
			app.kakin_save_flg++;
		}
		if (app.efe_wait_pha != 1)
		{
			// This is skipped entirely while efe_wait_pha is 1. A value of 8 becomes 3 here and is
			// handled on a later call, where 3 reaches only the final branch.
			if (app.scr_hensu[6] == 8)
			{
				app.scr_hensu[6] = 3;
			}
			else if (app.scr_hensu[6] != 0)
			{
				this._setSoftLabel(app, 1, string.Empty);
				app.sftKeyChg2 = -1;
				app.sftKeyNum2 = 0;
				this._setSoftLabel(app, 0, string.Empty);
				app.sftKeyChg = -1;
				app.sftKeyNum = 0;
				if (this.shared_data.gamPha != 13L || (app.scr_hensu[6] != 10 && app.scr_hensu[6] != 6))
				{
					this.snd_stop(app, 0);
				}
				this.__setColor(app, 0);
				this._fillRect(0, 0, 960, 640);
				this.ctl_img_free(app);
				if (this.shared_data.gamPha == 13L && app.scr_hensu[6] != 6)
				{
					app.fldNum = -1;
					app.plaNum = -1;
					app.scr_flg[15] = 0;
				}
				if (app.scr_hensu[6] == 7)
				{
					this.shared_data.gamPha = 5;
				}
				else if (app.scr_hensu[6] == 10)
				{
					this.shared_data.gamPha = 43;
					app.proPha = 0;
					app.scr_hensu[299] = 8;
					app.scr_hensu[300] = 0;
					this.shared_data.key_spr_not_draw = 1;
					this.image_ptn_set_name(app, "set1", 1, null, -1, 28, 120);
				}
				else if (app.scr_hensu[6] == 1)
				{
					this.shared_data.gamPha = 5;
				}
				else if (app.scr_hensu[6] == 2)
				{
					app.worpWalk = 4;
					this.shared_data.gamPha = 11;
				}
				else if (app.scr_hensu[6] == 6)
				{
					// worpMap packs the destination. The low 2 bits go to scr_hensu[300] and bits
					// 2 to 7 go to scr_hensu[299]. For example, 77 gives 1 and 19.
					int num = app.worpMap;
					short num2 = (short)(num & 3);
					short num3 = (short)(num >> 2 & 63);
					this.worp_char_make_set(app);
					// If the map is the current one and no reload is requested, the phase moves to
					// 12 instead of reloading through phase 11.
					if (app.scr_hensu[299] == (int)num3 && app.scr_hensu[300] == (int)num2 && app.map_reload_flg == 0)
					{
						this.shared_data.gamPha = 12;
						app.niku_reset_cancel_flg = 1;
						this.coroutine_make_flg = 2;
					}
					else
					{
						app.scr_flg[15] = 0;
						app.scr_hensu[299] = (short)num3;
						app.scr_hensu[300] = (short)num2;
						this.shared_data.gamPha = 11;
						app.map_reload_flg = 0;
						if ((int)app.worp_name_bk != -1)
						{
							app.scr_hensu[260] = (short)app.worp_name_bk;
							// scr_hensu[1114] follows scr_hensu[260] only for values of at most 12
							// other than 0.
							if ((int)app.scr_hensu[260] <= 12 && (int)app.scr_hensu[260] != 0)
							{
								app.scr_hensu[1114] = app.scr_hensu[260];
							}
						}
						if ((int)app.worp_bit_bk > 0)
						{
							app.scr_hensu[268] = (short)app.worp_bit_bk;
							if (this.sint_bit_get(app, app.scr_hensu, 312, 3, (int)app.worp_bit_bk) == 0)
							{
								this.sint_bit_set(app, app.scr_hensu, 312, 3, (int)app.worp_bit_bk, 1);
							}
						}
					}
					// The backups are cleared to -1 after every warp, so a later warp cannot reuse
					// them.
					app.worp_name_bk = -1;
					app.worp_bit_bk = -1;
					app.scr_flg[59] = 0;
					app.scr_flg[56] = 0;
					app.worpWalk = 4;
				}
				else
				{
					this.shared_data.not_flip_cnt = 0;
				}
			}
		}
	}

	private int msg_game_ctrl(gameSystem.GameLib app)
	{
		int result = 1;
		int pha = app.scr_hensu[276];
		// Phase 2 runs the setup once and moves to phase 3. Because pha stays 2, the handling
		// switch below also runs in the same call.
		if (pha == 2)
		{
			switch (app.scr_hensu[277])
			{
			case 0:
			case 2:
				app.map_rewrite_flg = 1;
				this.efe_set(app, 22, 12, 0, 0, 0);
				// Clears bit 3 (value 8) of cptDrw.
				app.cptDrw &= -9;
				this.snd_req_sub(app, 18, 1);
				app.bk_HenMsgGamNum = (app.scr_hensu[277]);
				break;
			case 7:
				app.map_rewrite_flg = 1;
				app.cptDrw &= -9;
				// Restores the number saved by cases 0 and 2, and the switch below then runs that
				// case's handling in this same call. This is the only case that returns 0.
				app.scr_hensu[277] = (app.bk_HenMsgGamNum);
				result = 0;
				break;
			case 1:
				this.shop_menu_make(app, (int)app.scr_hensu[317], 0);
				break;
			case 5:
				app.selGrp = 0;
				app.selMnu = 0;
				app.selEqu = 0;
				int num = 5;
				if (app.scr_flg[128] == 0)
				{
					num = 4;
				}
				this.sel_ctrl_init(app, 1, app.selEqu, num);
				app.sftKeyChg = 3;
				break;
			case 8:
				this.yx_return_key = 0;
				app.selGrp = 0;
				app.selSys = 0;
				app.itemIdx = 0;
				app.itemIdxSta = 0;
				app.sftKeyChg = 4;
				app.sftKeyChg2 = 0;
				app.player_max = (sbyte)this.player_num_get(app);
				if (this.shared_data.crack_flg == 0)
				{
					this.sel_ctrl_init(app, 0, 0, 4);
				}
				else
				{
					this.sel_ctrl_init(app, 0, 0, 3);
				}
				break;
			case 9:
				if (this.shared_data.crack_flg == 0)
				{
					app.selGrp = 3;
					app.selSys = 1;
					app.sftKeyChg = 4;
					app.sftKeyChg2 = 0;
					app.player_max = (sbyte)this.player_num_get(app);
				}
				else
				{
					// Returns early, so scr_hensu[276] stays at 1 instead of becoming 3.
					app.scr_hensu[276] = 1;
					app.scr_hensu[277] = 0;
					return result;
				}
				break;
			}
			app.scr_hensu[276] = 3;
		}
		if (pha == 2 || pha == 3)
		{
			switch (app.scr_hensu[277])
			{
			case 0:
			case 2:
				this.disp_efe_ctrl(app);
				if ((app.efe_draw_flg & 128) != 0)
				{
					this.shared_data.gamPha = 32;
					app.sftKeyChg = 0;
					app.sftKeyChg2 = 0;
				}
				app.cptDrw &= -9;
				break;
			case 1:
				app.sftKeyChg = 3;
				this.select_shop_item(app, (int)app.scr_hensu[301]);
				break;
			case 5:
				this.tougijyou_ctrl(app);
				break;
			case 8:
				this.kakin_chk_ctrl(app);
				break;
			case 9:
				this.kakin_chk_ctrl(app);
				break;
			}
		}
		return result;
	}

	private void key_proc(gameSystem.GameLib app)
	{
		app.key_stat = 1;
		this.key_make(app);
		app.key_stat = 0;
		app.joyCnt = this.shared_data.joyTrg;
		// Key repeat works like this. While the same non-zero input stays held, joyCnt is only the
		// trigger value except on repeat frames.
		if (this.shared_data.joy != 0L && this.shared_data.joy == app.joy_mem)
		{
			app.joyCnt_cnt++;
			if ((this.shared_data.joy & 1024L) != 0L)
			{
				// With bit 1024 held, the first repeat comes at count 17 and then every 12 calls,
				// because the counter restarts at 5.
				if (app.joyCnt_cnt >= 17)
				{
					app.joyCnt_cnt = 5;
					app.joyCnt = this.shared_data.joy;
				}
			}
			else if (app.joyCnt_cnt >= 12)
			{
				// Other keys repeat first at count 12 and then every 8 calls, because the counter
				// restarts at 4.
				app.joyCnt_cnt = 4;
				app.joyCnt = this.shared_data.joy;
			}
		}
		else if (this.shared_data.not_flip_cnt == 0 && this.shared_data.joy_wait == 0L)
		{
			// The held-input memory resets only when not_flip_cnt and joy_wait are both 0.
			// Otherwise the old value and count are kept.
			app.joy_mem = this.shared_data.joy;
			app.joyCnt_cnt = 0;
		}
	}
	
	private void draw_gage(gameSystem.GameLib app, int len)
	{
		int num = 280;
		// With no dialog open, the whole screen is cleared and the wait text is drawn. Inside a
		// dialog, only the bar is drawn.
		if (this.shared_data.dialogFlg == 0)
		{
			this.__setColor(app, 0);
			this._fillRect(0, 0, 960, 640);
			this.__setColor(app, 16777215);
			this.drawStringCenter("Please wait...", 480, 320);
		}
		this.__setColor(app, 16777215);
		this._fillRect(296, num, 366, 14);
		this.__setColor(app, 0);
		this._fillRect(298, num + 2, 362, 10);
		this.__setColor(app, 255);
		// The bar is capped at 360 wide from x 300, so it ends at 660, the inner edge of the black
		// area.
		if (len > 360)
		{
			len = 360;
		}
		this._fillRect(300, num + 4, len, 8);
	}
	
	private int mulFX(gameSystem.GameLib app, int a1w, int a2w)
	{
		int result = 0;
		int num = a1w * 8;
		int num2 = a2w * 8;
		// Splits num2 into a whole part (num2 / 256) and a low byte. The result is about a1w * a2w
		// / 32: a1w = 100, a2w = 3 gives 800 * 0 + 50 * 24 / 16 = 75, then 75 / 8 = 9.
		result = num * (num2 / 256);
		// For negative num2 that is not a multiple of 256, C# division truncates toward 0 while
		// num2 & 255 counts up from the next lower multiple, so one more -num is added here.
		if (num2 < 0 && (num2 & 255) != 0)
		{
			result += num * -1;
		}
		result += num / 16 * (num2 & 255) / 16;
		// The cast to short wraps any result outside -32768..32767.
		return (int)((short)(result / 8));
	}
	
	private short sub_deg_get(gameSystem.GameLib app, int x1, int y1, int x2, int y2)
	{
		// The squared distance is built in long so large coordinate differences cannot overflow
		// int.
		long num = ((long)x1 - (long)x2) * ((long)x1 - (long)x2);
		num += ((long)y1 - (long)y2) * ((long)y1 - (long)y2);
		// Coincident points return 0, which also keeps the division below from dividing by zero.
		if (num == 0L)
		{
			return 0;
		}
		num = this.get_sqrt(app, num);
		// This is the size of the sine of the angle scaled to 65535. The quadrant mapping below
		// supplies the direction.
		int num2 = (int)(((long)y2 - (long)y1) * 65535L / num);
		if (num2 < 0)
		{
			num2 = -num2;
		}
		int num3 = 0;
		// Finds the pair of sin90_tbl entries that brackets num2 and keeps the nearer index. The
		// loop reads index num3 + 1 up to 90, so the table needs at least 91 entries. If no pair
		// brackets num2, num3 ends at 90.
		while (num3 < 90)
		{
			if (num2 >= this.sin90_tbl[num3] && num2 <= this.sin90_tbl[num3 + 1])
			{
				if (num2 - this.sin90_tbl[num3] > this.sin90_tbl[num3 + 1] - num2)
				{
					num3++;
				}
				break;
			}
			num3++;
		}
		int result;
		// Maps the 0..90 lookup onto a full circle by quadrant. y1 > y2 with x1 < x2 gives num3,
		// and y1 > y2 otherwise gives 180 - num3. x1 > x2 gives num3 + 180, and the rest give 360
		// - num3.
		if (y1 > y2)
		{
			if (x1 < x2)
			{
				result = num3;
			}
			else
			{
				result = 90 - num3 + 90;
			}
		}
		else if (x1 > x2)
		{
			result = num3 + 180;
		}
		else
		{
			result = 90 - num3 + 270;
		}
		// Only the last branch can reach 360, when num3 is 0, and it wraps to 0, so the result
		// stays in 0..359.
		if (result >= 360)
		{
			result -= 360;
		}
		return (short)result;
	}
}
