/*
 * Battle helpers for item stock, a shared gauge, equipment checks and damage scaling. Item counts
 * live in scr_flg, and item_chk adjusts them by item_chk_cnt and then resets that count to 1. The
 * gauge in scr_hensu[393] is raised by tr_gauge_add, which bskill_bonus calls at most once while
 * res_bonus_end_flg stays set, and tr_gauge_draw shows it. renkei_dam_set takes a chain attacker's
 * halved base damage through nor_atk_dam_chk_chk, whose equipment tests come from chr_wep_chk. It
 * then draws the hits, queues their sounds in req_dam_sound and raises the combo through
 * skl_combo_num_add.
 */
using UnityEngine;

public partial class gameSystem {

	//-----------------------------------------------------
	// 所持アイテムチェック：アイテムリスト対応
	private int item_chk( gameSystem.GameLib app, int num, int flg ){
		int chk, ret;
		int cat;
		int snum;
		int i;
		int ret_no = 0;
		int slot;

		// ret becomes 0 only when the stock is empty, or, for flg 2, when the stock is below
		// item_chk_cnt.
		ret = 1;
		snum = num;			//BARアイテムNoを保存

		chk = 590;
		// With flg 1 and num 0, the item number is taken from scr_hensu[302] and that slot is
		// cleared; snum keeps the 0 passed in.
		if( flg==1 && num==0 ){
			num = app.scr_hensu[302];
			app.scr_hensu[302] = 0;					//一時的にBARアイテムナンバーを使う為の弥縫策
		}
		// Numbers from 302 up index the flag block at 530, and the rest index the block at 590.
		// For example, 305 reads scr_flg[533] and 10 reads scr_flg[600].
		if( num>=302 ){
			chk = 530;
			num -= 302;
		}

		if( flg==1 ){
			// アイテム加算
			if( app.item_chk_cnt>0 ){
				// The item joins the obtained list when its count was zero or it is missing from
				// the list; numbers 70 to 301 are never added.
				if(app.scr_flg[chk+num]==0||have_item_list_chk(app,snum)==0){	//初めて増やせば初取得アイテムリストに加える
					if( snum<70 || snum>=302 ){											//抜け穴武器は除外
					have_item_list_add(app,snum);
					}
				}
				// The stored count is masked to its low byte, raised and capped at 99 to fit the
				// sbyte. For example, 95 plus an item_chk_cnt of 10 gives 105, which is stored as
				// 99.
				slot = ( app.scr_flg[chk+num]&0x00ff ) + app.item_chk_cnt;
				if( slot>99 ){
					slot = 99;
				}
				app.scr_flg[chk+num] = (sbyte)(slot);
			}
		} else if( flg==0 ){
			// アイテム消費
			if( app.item_chk_cnt>0 ){
				// When consumption takes the count to zero or below, the flag is zeroed and the
				// obtained list is reset, except for numbers 70 to 301.
				slot = ( app.scr_flg[chk+num]&0x00ff ) - app.item_chk_cnt;
				if( slot<=0 ){
				app.scr_flg[chk+num] = 0;
					if( snum<70 || snum>=302 ){											//抜け穴武器は除外
					have_item_list_reset(app);
					}
				} else {
					if( slot>99 ){
						slot = 99;
					}
				app.scr_flg[chk+num] = (sbyte)(slot);
			}
			}
		}

		if( flg!=2 ){											//アイテム名称取得
		app.chrMakChk = true;
		if( japan ){
			app.code_put_work_str[0] = item_nam_tbl[snum];
		} else {
			app.code_put_work_str[0] = e_item_nam_tbl[snum];
		}
		// カテゴリー調査
		cat = 0;
		// cat stops at the first table entry above snum. scr_hensu[288] then packs cat-1 in the
		// high byte and the offset from that category's base in the low byte.
		while( cat<5 ){
			if( snum<item_base_tbl[cat] ){
				break;
			}
			cat ++;
		}
		app.scr_hensu[288] = (short)( ((cat-1)<<8) | ( snum-item_base_tbl[cat-1] ) );
		}

		// ret_no is 2 at 99 or more, 1 while any stock remains and 0 when empty, and it is exposed
		// through scr_flg[2].
		if( app.scr_flg[chk+num]>=99 ){
			ret_no = 2;
		} else if( app.scr_flg[chk+num]>0 ){
			ret_no = 1;
		} else {
			ret = 0;
		}
		i = app.scr_flg[chk+num];

		// flg 2 only inspects: it changes no count and fetches no name.
		if( flg==2 ){											//アイテム確認専用
			if( i < app.item_chk_cnt ){
				ret = 0;										//在庫数が確認数より少ない時は失敗
			}
		}

		app.scr_flg[2] = (sbyte)( ret_no );			//残高最大を表す
		// Because the count is reset here, callers wanting more than one must set item_chk_cnt
		// before every call.
		app.item_chk_cnt = 1;									//アイテム取得数を１に戻す
		return ret;
	}

	private void draw_item_bar_sub( gameSystem.GameLib app, int x, int y, int idx, int dsp_max, int line_max, int retu, int all_ht ){
	}

	private void cur_disp( gameSystem.GameLib app, int x, int y, int wh, int ht, int mode ){
	}

	/// <summary>
	/// Maps a skill index to the frame value from its table row, returning 0 for skills not listed.
	/// </summary>
	private int drain_heal_efe_get( int skl_idx ){
		int i;
		int ret = 0;
		int[][] dat_tbl = new int[][] {							// エフェクトの対象になっているスキルと、
			new int[] { KEY_DIR_16 , KEY_DIR_10 },				//	終了を指定するフレーム数
			new int[] { KEY_DIR_MOVE , KEY_DIR_10 },
			new int[] { 0x71 , KEY_DIR_10 },
			new int[] { 0x77 , KEY_DIR_SC_DN },
			new int[] { 0x7d , KEY_DIR_10 },
			new int[] { 0x82 , 0x6a },
			new int[] { 0x8f , KEY_DIR_29 },
			new int[] { 0xe2 , KEY_DIR_10 },
			new int[] { 0xe3 , KEY_DIR_10 },
			new int[] { 0x111 , KEY_DIR_10 }
		};

		int max = dat_tbl.Length;

		for( i=0; i<max; i++ ){
			if( dat_tbl[i][0]==skl_idx ){
				ret = dat_tbl[i][1];
				break;
			}
		}
		return ret;
	}

	//ステータス変化描画
	private void stat_chg_draw( gameSystem.GameLib app, int idx, int damage ){

		int i;
		int ttl_damage = 0;
		int tag_num = 0;
		int sps_code = 0;
		int[] pos_data = new int[3];
		int tag;
		// Negating the stored damage point makes a positive point mean an amount to split among
		// targets.
		int point = app.btl_damage_point * -1;

		app.btl_pha = KEY_DIR_20;

		// 発動パターンが敵全体に対する攻撃の時
		if( skill_data_tbl[app.skillIdxSta][8]==KEY_DIR_11 ){
			app.Attack_Target = shared_data.btl_act_que_tbl[0];

			// スキルのエフェクト描画パターンが 4 以上で
			if( skill_data_tbl[app.skillIdxSta][11]>=4 ){
				int start;
				int end;
				start = 0;
				end = shared_data.btl_ply_max;
				ttl_damage = 0;
				sps_code = 0;
				tag_num = living_chr_get( app, 0 );

				// The actor's queue index picks the side: players from 0 up to btl_ply_max, or
				// enemies from there up to btl_chr_max. tag_num counts the living members of that
				// side.
				if( shared_data.btl_act_que_tbl[0]>=shared_data.btl_ply_max ){
					start = shared_data.btl_ply_max;
					end = app.btl_chr_max;
					tag_num = living_chr_get( app, 1 );
				}
				for( i=start; i<end; i++ ){
					tag = i;									// tag = ターゲットID
					sps_code = 0;
					
					// 反射が有効なら
					if( reflect_chk(app,idx)!=0 && i!=shared_data.btl_act_que_tbl[0] && app.btl_com_dat==2 ){
						app.btl_ref_draw_time[tag] = 6;
						tag = shared_data.btl_act_que_tbl[0];
						ttl_damage += 10;
						sps_code = ttl_damage;
					}

					// kBTLF_DEATH が立ってないなら
					if( app.btl_chr_hp[tag] > 0 && (app.btl_chr_flg[tag]&0x80000)==0 ){
						if( !app.btl_auto_flg && shared_data.sys_save[KEY_DIR_10]==1 ){
							efe_pos_set( app, tag, 0, pos_data );
							app.battle_efe_idx = (short)effect_request(	drain_heal_efe_get(app.skillIdxSta),
													pos_data[0],
													pos_data[1],
													pos_data[2],
													tag+1,
													KEY_DIR_11+sps_code,
													btl_efe_size_get(app,tag),
													new Vector3(0,0,0),
													new Vector3(0,0,0)	);
						}
						// The point is shared across tag_num targets with a minimum of 1. With
						// point 400 and 4 targets, mode 5 draws 10, other modes draw 100, and mode
						// 6 adds a second number of 25.
						if( ace_shade_chk(app,tag)==0 && point!=0 && (app.btl_chr_flg[tag]&0x1000000)==0 ){	// kBTLF_IMMUNITY
							if( skill_data_tbl[app.skillIdxSta][11]==5 ){
								damage = point / 10 / tag_num;
								if( damage<=0 ){ damage = 1; }
								dam_draw_req( app, tag, damage, 1, KEY_DIR_8, KEY_DIR_12+sps_code );
							} else {
								damage = point / tag_num;
								if( damage<=0 ){ damage = 1; }
								dam_draw_req( app, tag, damage, 0, KEY_DIR_8, KEY_DIR_12+sps_code );

								if( skill_data_tbl[app.skillIdxSta][11]==6 ){
									damage = point / tag_num >> 2;
									if( damage<=0 ){ damage = 1; }
									dam_draw_req( app, tag, damage, 1, KEY_DIR_8, KEY_DIR_22+sps_code );
								}
							}
						} else {
							// Shaded or immune targets, or a zero point, still show a 0 so the hit
							// is visible.
							dam_draw_req( app, tag, 0, 0, KEY_DIR_8 , KEY_DIR_12+sps_code );
						}
					}
				}	//for( i=start; i<end; i++ )

				if( point>0 ){
					snd_req_set( app, KEY_DIR_10, KEY_DIR_12+sps_code );
				}
				drain_dam_set( app, KEY_DIR_6+app.damage_wait, 1 );
			}
			// 対象大：味方全体
			if( skill_data_tbl[app.skillIdxSta][11]==3 ){
				if( !app.btl_auto_flg && shared_data.sys_save[KEY_DIR_10]==1 ){
					efe_pos_set( app, shared_data.btl_act_que_tbl[0], 0, pos_data );
					app.battle_efe_idx = (short)effect_request(	drain_heal_efe_get(app.skillIdxSta),
											pos_data[0],
											pos_data[1],
											pos_data[2],
											shared_data.btl_act_que_tbl[0]+1,
											KEY_DIR_12,
											btl_efe_size_get( app, shared_data.btl_act_que_tbl[0] ),
											new Vector3(0,0,0),
											new Vector3(0,0,0)	);
				}
				snd_req_set( app, KEY_DIR_10, KEY_DIR_12 );
				point = 0;

			// 対象小：自分
			} else if( point>0 && tag_num==0 ){
				if( !app.btl_auto_flg && shared_data.sys_save[KEY_DIR_10]==1 ){
					efe_pos_set( app, shared_data.btl_act_que_tbl[0], 0, pos_data );
					app.battle_efe_idx = (short)effect_request(	drain_heal_efe_get(app.skillIdxSta),
											pos_data[0],
											pos_data[1],
											pos_data[2],
											shared_data.btl_act_que_tbl[0]+1,
											KEY_DIR_12,
											btl_efe_size_get( app, shared_data.btl_act_que_tbl[0] ),
											new Vector3(0,0,0),
											new Vector3(0,0,0)	);
				}
				snd_req_set( app, KEY_DIR_10, KEY_DIR_12 );
			}
		}

		// Clearing the animation timer and the damage point keeps the same amount from being
		// applied again.
		app.btlaniTime = 0;
		app.btl_damage_point = 0;
	}

	//-----------------------------------------------------------
	// 状態変化用のゲージ増減処理 //2017/01/26add
	private void tr_gauge_add( gameSystem.GameLib app, int add ){
		int a;
		// Nothing is added unless player_num_get reports more than four players.
		if( player_num_get(app)>4 ){
			a = 1;
			if( app.scr_hensu[466+app.scr_hensu[269+4]]==282 ){
				a ++;
			}
			// Slot 5 is counted only when scr_hensu[274], the same entry as 269+5, is not -1. Each
			// slot holding 282 adds 1 to the multiplier.
			if( app.scr_hensu[274]!=-1 && app.scr_hensu[466+app.scr_hensu[269+5]]==282 ){
				a ++;
			}
			// For example, add 4 with multiplier 2 under type 3 gives 4*2*150/100 = 12, and the
			// result is capped at scr_hensu[762].
			if( app.btl_jinkei_type==3 ){			//「天秤」の時のゲージ上昇量補正
				app.scr_hensu[393] += (short)(add*a*150/100);
			} else {
				app.scr_hensu[393] += (short)(add*a);
			}
			if( app.scr_hensu[393]>app.scr_hensu[762] ){
				app.scr_hensu[393] = app.scr_hensu[762];
			}
		}	//if( player_num_get(app)>4 )
	}

	//-----------------------------------------------------------
	// 状態変化用のゲージ描画処理 //2017/01/26add
	private void tr_gauge_draw( gameSystem.GameLib app, int x, int y, int icd ){
		long col;
		long col2;
		float dwos;

		int r;
		int g;
		int b;
		int r2;
		int g2;
		int b2;

		// A full gauge flashes white for 6 of every 12 sysTim frames; otherwise it shades from red
		// to yellow.
		if( app.scr_hensu[393]==app.scr_hensu[762] && app.sysTim%12 < 6 ){
			col = col2 = 0xffffff;
		} else {
			col = 0xff0000;
			col2 = 0xffff00;
		}

		// icd scales each channel as a percentage: at 50, 0xff becomes 127.
		r = ((int)(col >> 16) & 255) * icd /100; 
		g = ((int)(col >>  8) & 255) * icd /100; 
		b = ((int)(col      ) & 255) * icd /100; 

		r2 = ((int)(col2 >> 16) & 255) * icd /100; 
		g2 = ((int)(col2 >>  8) & 255) * icd /100; 
		b2 = ((int)(col2      ) & 255) * icd /100; 

		// The drawn extent grows by 3 per gauge point from a base of 53.
		dwos = (float)(app.scr_hensu[393]*3);

		fillCirclePoly2( 68, 68, x+0x47, y+0x47, 0, (r<<16)|(g<<8)|b
		, (r2<<16)|(g2<<8)|b2, 0, 53+dwos, 0 );
	}

	//-----------------------------------------------------------
	// 部門別スキルの成功ボーナス処理 //2017/01/26add
	private void bskill_bonus( gameSystem.GameLib app ){

		int i;
		int cnt = 0;		// 待機中の味方数カウント

		// The flag makes the bonus apply once until something clears res_bonus_end_flg.
		if( !app.res_bonus_end_flg ){
			app.res_bonus_end_flg = true;

			for( i=0; i<shared_data.btl_ply_max; i++ ){
				if( app.btl_chr_hp[i]>0 && app.btl_chr_turn[i]==0 ){	// 味方が生きてて、待機状態なら
					cnt ++;
				}
			}

			// tr_gauge_add runs once per waiting ally with 2*cnt, for 2*cnt*cnt in total. With 3
			// waiting allies, three calls of 6 add 18 before multipliers.
			if( cnt > 0 ){
				for( i=0; i<shared_data.btl_ply_max; i++ ){
					if( app.btl_chr_hp[i]>0 && app.btl_chr_turn[i]==0 ){	// 味方が生きてて、待機状態なら
						tr_gauge_add( app, 2*cnt );
					}
				}
			}
		}	//if( !app.res_bonus_end_flg )
	}	//bskill_bonus()

	//-----------------------------------------------------------
	// SC系コンボ加算
	private void skl_combo_num_add(gameSystem.GameLib app, int idx)
	{
		// Equipment 284 makes each hit count four toward the combo; the combo is capped at 999.
		if( ace_soubi_chk_sub(app, idx, 284, 0)!=0 )
		{
			app.skl_combo_num+=4;
		} else {
			app.skl_combo_num++;
		}
		if( app.skl_combo_num> 999 )
		{
			app.skl_combo_num = 999;
		}
	}

	// 通常攻撃補正用の武器装備チェック
	private int chr_wep_chk_sub( gameSystem.GameLib app, int idx, int wep_no, int mode ){
		int ret = 0;
		// Enemy indices always return 0.
		if( idx<shared_data.btl_ply_max ){
			// 連携攻撃の時だけ、idの補正あり
			if( (app.other_flg & KEY_DIR_4)==0 && mode!=0 ){
				if( app.bcombo_num_idx==2 ){
					idx = 4;
				} else if( app.bcombo_num_idx==3 ){
					idx = 5;
				}
			}
			// The equipped item is read through the character's member index in
			// scr_hensu[269+idx]; the result is 0 or 1.
			if( app.scr_hensu[514+app.scr_hensu[269+idx]]==wep_no ){			// キャラの武器スロット
				ret ++;
			}
		}
		return ret;
	}

	private int chr_wep_chk( gameSystem.GameLib app, int idx, int wep_no ){
		// Weapon checks pass mode 1, so they follow the chain-attack redirection.
		return chr_wep_chk_sub( app, idx, wep_no, 1 );
	}

	// 通常攻撃補正用の防具装備チェック
	private int chr_amr_chk_sub( gameSystem.GameLib app, int idx, int amr_no, int mode ){
		int ret = 0;
		if( idx<shared_data.btl_ply_max ){
			// 連携攻撃の時だけ、idの補正あり
			if( (app.other_flg & KEY_DIR_4)==0 && mode!=0 ){
				if( app.bcombo_num_idx==2 ){
					idx = 4;
				} else if( app.bcombo_num_idx==3 ){
					idx = 5;
				}
			}
			if( app.scr_hensu[522+app.scr_hensu[269+idx]]==amr_no ){			// キャラの防具スロット
				ret ++;
			}
		}
		return ret;
	}

	private int chr_amr_chk( gameSystem.GameLib app, int idx, int amr_no ){
		// Armor checks pass mode 0, so the slot is never redirected.
		return chr_amr_chk_sub( app, idx, amr_no, 0 );
	}

	//-----------------------------------------------------------
	// アイテムの効果チェック
	private void item_kouka_msg_set(gameSystem.GameLib app, int item_no, int mode)
	{
		string tempstr;
		if( japan )
		{
			tempstr = item_nam_tbl[item_no] + "の効果発動！";
		}
		else
		{
			tempstr = e_item_nam_tbl[item_no] + "'s effects triggered!";
		}
		// A nonzero mode writes through btl_msg_log_set2, and zero uses btl_msg_log_set with an
		// empty second string.
		if( mode!=0 )
		{
			btl_msg_log_set2( app, tempstr, KEY_DIR_16 );
		}
		else
		{
			btl_msg_log_set( app, tempstr, string.Empty, KEY_DIR_16 );
		}
	}

	//-----------------------------------------------------------
	// ダメージ増減アイテム装備チェック
	private int nor_atk_dam_chk_chk( gameSystem.GameLib app, int idx, int tag, int damage ){

		var result = damage;
		// The multipliers are applied to a long so that stacked factors do not overflow int before
		// the final cast.
		var damageWide = (long)damage;
		var rate = KEY_DIR_21;

		if( (app.btl_chr_flg2[idx]&0x2000)!=0 ){	// kBTLF2_DEBUGER 使ったらダメージ4倍
			damageWide *= 4;

		} else if( (app.btl_chr_flg2[idx]&0x20000000)!=0 ){
			damageWide *= 3;
		}

		// 確率で威力10倍、外れると1/10
		if( chr_wep_chk( app, idx, 103 )!=0 ){
			if( srnd(app)%100<rate ){
				damageWide *= 10;
			} else {
				damageWide /= 10;
			}

		} else if( chr_wep_chk( app, idx, 122 )!=0 ){	// オオカミの手（直接ダメージ増）
			damageWide *= 3;

		} else if( chr_wep_chk( app, idx, 144 )!=0 && srnd(app)%100<rate ){	//黒豹のビンタ	//2017/02/01
			damageWide *= 6;
			item_kouka_msg_set( app, 144, 1 );		// アイテム名のメッセージ表示	//2017/02/01
		}

		// 魔法武器対象の武器がある ダメージ半減
		if( chr_wep_chk( app, idx, 83 )!=0 || chr_wep_chk( app, idx, 104 )!=0 ){
			// Weapons 83 and 104 halve damage against targets whose position is nonzero.
			if( shared_data.btl_chr_pos[tag]!=0 && damageWide>1 ){
				damageWide /= 2;
			}
		}

		// ファーストラブ感染状態２
		if( ace_soubi_chk( app, idx, 299 )!=0 ){
			// Equipment 299 multiplies damage by fast_emy_num+2, so with no counted enemies it
			// doubles.
			damageWide *= app.fast_emy_num+2;
		}
		if( damageWide>1 ){
			if( idx<shared_data.btl_ply_max ){	// プレイヤーの場合
				// プレイヤー操作終了状態ならダメージ半減
				if( app.scr_hensu[269+idx]==0 ){
					damageWide /= 2;
				}

			} else if( app.btl_chr_img_no[idx]==KEY_DIR_8 ){	// 敵の場合
				// Enemies using image KEY_DIR_8 deal 3/2 damage on odd turns or when other_flg bit
				// 8 is set, and 3/4 otherwise. For example, 100 becomes 150 or 75.
				if( app.btl_chr_turn[idx]%2!=0 || (app.other_flg&8)!=0 ){
					damageWide += damageWide/2;				// 3/2倍
				} else {
					damageWide = damageWide-(damageWide/4);	// それ以外の時は3/4倍
				}
			}
		}
		result = (int)damageWide;

		result = damage_counter_stop( app, result, 0 );		// damageを確定

		// Any nonzero input keeps at least 1 damage after all reductions.
		if( damage!=0 && result<=0 ){
			result = 1;
		}

		return result;
	}

	//-----------------------------------------------------------
	// 連携攻撃によるダメージ //2017/01/30add
	private int renkei_dam_set( gameSystem.GameLib app, int tag ){
		int i;
		int j;
		int k;
		int s;
		int vol;
		int now;
		int renkei_attack_hit = 0;
		int adr;

		app.dam_draw_position = 1;
		vol = KEY_DIR_0;

		// vol starts as the sound or timing offset passed to each draw request; it starts at 8
		// only with the KEY_DIR_10 setting on and both auto flags off.
		if( !app.btl_auto_flg_chg_chk_flg && shared_data.sys_save[KEY_DIR_10]==1 && !app.btl_auto_flg )
		{
			vol = 8;
		}

		for( i=0; i<shared_data.btl_ply_max; i++ ){
			// 連携攻撃フラグが立ってるなら			kBTLF2_WAR_COUNT
			if( (app.btl_chr_flg2[i]&0x00080000)!=0 && app.renkei_atk_chr_idx[i]==tag && i!=shared_data.btl_act_que_tbl[0] ){
				now = btl_damage_get( app, i, tag, 0 )>>1;		// 連携攻撃ダメージは1/2

				// 与ダメージ計算
				now = nor_atk_dam_chk_chk( app, i, tag, now );

				k = 1;
				// Allies whose member index is 0 hit twice, and nor_atk_dam_chk_chk has already
				// halved their damage.
				if( now>1 && app.scr_hensu[269+i]==0 ){
					k = 2;		// ダメージ2回
				}
				// A missed chain attack still draws a 0; a hit is raised to at least 1 and sets
				// the return value.
				if( !app.renkei_atk_hit_flg[i] ){					// 命中フラグが折れていたら
					now = 0;
				} else {
					if( now<=0 ){
						now = 1;
					}
					renkei_attack_hit = 1;
				}
				// adr keeps the computed damage so the second hit restarts from it rather than
				// from what dam_draw_req_sub returned.
				adr = now;
				for( j=0; j<k; j++ ){
					now = dam_draw_req_sub( app, tag, now, vol, 2 );
					// 受けれるダメージがあるなら
					if( now!=0 && non_death_chk( app, tag )==0 ){
						// Damage kept for the target accumulates across attackers, and
						// over_kill_num counts hits landing once the total reaches the current HP.
						app.dam_keep_tbl[tag] += now;
						if( app.btl_chr_hp[tag]<=app.dam_keep_tbl[tag] ){
							app.over_kill_num[tag] ++;
						}
						skl_combo_num_add(app,i);
					}
					// The sound goes into the first free slot (-1) of the 180 entries, and
					// snd_set_idx_max tracks one past the highest slot used. When every slot is
					// taken, no sound is queued.
					for( s=0; s<180; s++ ){
						if( shared_data.req_dam_sound[s]==-1 ){
							shared_data.req_dam_sound[s] = (short)vol;
							if( app.snd_set_idx_max<s+1 ){
								app.snd_set_idx_max = (short)(s+1);
							}
							break;
						}
					}

					if( !app.btl_auto_flg_chg_chk_flg && shared_data.sys_save[KEY_DIR_10]==1 && !app.btl_auto_flg )
					{
						vol += KEY_DIR_0;
					}
					else
					{
						vol += 8;		//ズレ解消用
					}

					// The damage number position cycles through 0 to 6 so successive numbers do
					// not overlap.
					app.dam_draw_position ++;
					if( app.dam_draw_position>=7 ){
						app.dam_draw_position = 0;
					}
					now = adr;
				}	//for( j=0; j<k; j++ )
			}	//if( (app.btl_chr_flg2[i]&kBTLF2_WAR_COUNT)!=0 && app.renkei_atk_chr_idx[i]==tag && i!=shared_data.btl_act_que_tbl[0] )
		}	//for( i=0; i<shared_data.btl_ply_max; i++ )

		return renkei_attack_hit;
	}	//renkei_dam_set()

}
