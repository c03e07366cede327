/*
 * Per-frame helpers that act on the shared GameLib state: a door-message countdown that
 * temporarily overrides scr_msg_wait, seeding of movement work slots, a single pull-in request per
 * character, clamping a position inside a block floor, and a ten-slot lift table that raises
 * screen flags. Screen flags 1181–1210 hold per-player bits when bit 0x2 of scr_hensu[1394] is set
 * and scr_hensu[1424] differs from scr_hensu[1425]; flg_set, flg_get and flg_chk with num 0 all
 * use that same test. Per-player timers from scr_hensu 1614 onward are counted down by
 * chk_ply_spc_ctrl. An eight-slot ring, spc_key_buff between spc_key_st and spc_key_ed, is filled
 * by spc_key_set and drained by spc_key_chk. Cobweb areas for the current map are built into
 * cobweb_ctrl_work by cobweb_init, queried by position through the check functions, and aged each
 * frame by cobweb_ctrl.
 */
using UnityEngine;

public partial class gameSystem
{
	void scr_msg_wait_ctrl( GameLib app )
	{//「スクリーン」「メッセージ」「ウエイト」「コントロール」
		
		//スクリーンメッセージウエイト ドアオープンメッセージの制御
		//door_msg_waitが0になると自動的にscr_msg_waitを元に戻す。
		int	w;
		
		// Value 7 marks the override as active. While it holds, door_op_msg_wait drops by one per
		// call, and the call that brings it to 0 restores the saved scr_msg_wait_mem. For example,
		// a wait of 2 becomes 1 on one call, then 0 and a restore on the next.
		if(app.scr_msg_wait == 7) {
			w = 1;
			if(app.door_op_msg_wait > 0) {
				app.door_op_msg_wait--;
				if(app.door_op_msg_wait == 0) {
					w = 0;
				}
			}
			if(w == 0) {
				app.scr_msg_wait = app.scr_msg_wait_mem;
			}
			
		} else {
			// When no override is active, any pending door wait saves the current value and
			// switches to 7. The countdown only begins on the following call.
			w = 0;
			if(app.door_op_msg_wait > 0) {
				w = 1;
			}
			if(w != 0) {
				app.scr_msg_wait_mem = app.scr_msg_wait;
				app.scr_msg_wait = 7;
			}
		}
	}
	
	/// <summary>
	/// Seeds movement work slot pcnt. Slot 0 takes its start from a source: for idx 115 and above,
	/// the view and slot position come from v2_scr_x/y[0] with speed KEY_DIR_3; below 115 they come
	/// from character idx's position and base speed. Later slots copy the previous slot, so slots
	/// have to be initialised in increasing pcnt order.
	/// </summary>
	void scr_eve_move_work_init(GameLib app,int idx,int pcnt)
	{//「スクリーン」「エブエリア」「ムーブ」「ワーク」「」「」
		int	a;

		if(pcnt == 0) {
			//終了位置はプレイヤーの初期座標を使う
			if(idx >= 115) {
				// The chained assignment gives view_object_x and the slot the same short value,
				// and view_x then takes it back as an int.
				app.view_object_x = app.wk_move_pos_x[pcnt] = (short)app.v2_scr_x[0];
				app.view_x = (int)(app.wk_move_pos_x[pcnt]);
				app.view_object_y = app.wk_move_pos_y[pcnt] = (short)app.v2_scr_y[0];
				app.view_y = (int)(app.wk_move_pos_y[pcnt]);
				app.wk_move_spd[pcnt] = KEY_DIR_3;
			} else {
				app.wk_move_pos_x[pcnt] = app.gchr_x[idx];
				app.wk_move_pos_y[pcnt] = app.gchr_y[idx];
				app.wk_move_spd[pcnt] = app.gchr_bas_spd[idx];
			}
		} else {
			app.wk_move_pos_x[pcnt] = app.wk_move_pos_x[pcnt-1];
			app.wk_move_pos_y[pcnt] = app.wk_move_pos_y[pcnt-1];
			app.wk_move_spd[pcnt] = app.wk_move_spd[pcnt-1];
		}
		
		// Every slot then gets direction 127, and its wait, jump, flag and counter fields are
		// cleared.
		app.wk_move_muki[pcnt] = 127;
		app.wk_move_wait[pcnt] = 0;
		app.wk_move_jmp[pcnt] = 0;
		app.wk_move_flg_set[pcnt] = app.wk_move_flg_clr[pcnt] = 0;
		app.wk_move_pyon_cnt[pcnt] = 0;
		app.wk_move_pyon_rot[pcnt] = 0;
		app.wk_move_pru_cnt[pcnt] = 0;
		
		// The loop runs once, so only parameter row 0 of the command is cleared.
		for(a=0; a<1; a++) {
			app.wk_move_cmd_para[pcnt][a][0] = 0;
		}
		
	}
	
	void scr_eve_move_suikomi_init(GameLib app)
	{//「スクリーン」「エブエリア」「スクリーンコマンド」「吸い込み」「初期値」「」
		// -1 in both fields means no request is pending; _clr and _chk test both before acting.
		app.scr_eve_move_suikomi_eve = -1;//エリアイベント番号
		app.scr_eve_move_suikomi_chr = -1;//キャラ番号
	}
	
	void scr_eve_move_suikomi_req(GameLib app, int eve, int idx )
	{//「スクリーン」「エブエリア」「スクリーンコマンド」「吸い込み」「依頼」「」
		// Only one request is held, so a new call replaces any earlier event and character pair.
		app.scr_eve_move_suikomi_eve = (short)eve;//エリアイベント番号
		app.scr_eve_move_suikomi_chr = (short)idx;//キャラ番号
	}
	
	void scr_eve_move_suikomi_clr(GameLib app,int idx)
	{//「スクリーン」「エブエリア」「スクリーンコマンド」「吸い込み」「クリア」「」
		// Cancels only when the pending request belongs to character idx; a request for another
		// character is left in place.
		if((app.scr_eve_move_suikomi_eve != -1)&&(app.scr_eve_move_suikomi_chr != -1)&&(app.scr_eve_move_suikomi_chr == idx)) {
			scr_eve_move_suikomi_init(app);
		}
	}
	
	int scr_eve_move_suikomi_chk(GameLib app,int idx,int pcnt,int vec)
	{//「スクリーン」「エブエリア」「スクリーンコマンド」「吸い込み」「チェック」「」
		int	ret;
		int	e;
		
		ret = 0;
		// For character idx with a pending request, event e's size of 60 on an axis snaps slot
		// pcnt's coordinate on that axis to event e's position. The request is cleared only when a
		// snap actually changes a value; if the coordinate already matches, the request stays.
		if((app.scr_eve_move_suikomi_eve != -1)&&(app.scr_eve_move_suikomi_chr != -1)&&(app.scr_eve_move_suikomi_chr == idx)) {
			e = app.scr_eve_move_suikomi_eve;
			if(app.gchr_atr_size_x[e] == 60) {//1作目吸いこみ用
				if(app.wk_move_pos_x[pcnt] != app.gchr_x[e]) {
					app.wk_move_pos_x[pcnt] = app.gchr_x[e];
					scr_eve_move_suikomi_init(app);
				}
			}
			if(app.gchr_atr_size_y[e] == 60) {//1作目吸いこみ用
				if(app.wk_move_pos_y[pcnt] != app.gchr_y[e]) {
					app.wk_move_pos_y[pcnt] = app.gchr_y[e];
					scr_eve_move_suikomi_init(app);
				}
			}
		}
		return ret;
	}
	
	
	void monster_status_work_copy(GameLib app,int statIdx,int tblIdx)
	{//「モンスター」「ステータス」「ワーク」「コピー」「」「」
	}
	
	void monster_status_work_set(GameLib app,int statIdx,int typ,int data)
	{//「モンスター」「ステータス」「ワーク」「セット」「」「」
	}
	
	short monster_status_get(GameLib app,int statIdx,int typ)
	{//「モンスター」「ステータス」「ゲット」「」「」「」
		short ret = 0;
		
		return ret;
	}
	
	
	
	//--------------------------------------------------
	
	int move_yuka_hosei_x(GameLib app,int num,int hchr )
	{//ブロック床の補正
		int	ix;
		int	tmp;
		
		// Clamps num's x so that its full width lies inside block hchr. The lower bound is hchr's
		// x, and the upper bound is hchr.x + hchr width − num width. For example, with hchr at 100
		// and width 120 and num width 60, 90 becomes 100, 200 becomes 160, and 130 stays
		// unchanged.
		ix = app.gchr_object_x[num];
		if(ix < app.gchr_object_x[hchr]) {
			ix = app.gchr_object_x[hchr];
		} else {
			tmp = app.gchr_object_x[hchr] + app.gchr_atr_size_x[hchr] - app.gchr_atr_size_x[num];
			if(ix > tmp) {
				ix = tmp;
			}
		}
		return ix;
	}
	int move_yuka_hosei_y(GameLib app,int num,int hchr )
	{//ブロック床の補正
		int	iy;
		int	tmp;
		
		// The same clamp on the y axis, using heights.
		iy = app.gchr_object_y[num];
		if(iy < app.gchr_object_y[hchr]) {
			iy = app.gchr_object_y[hchr];
		} else {
			tmp = app.gchr_object_y[hchr] + app.gchr_atr_size_y[hchr] - app.gchr_atr_size_y[num];
			if(iy > tmp) {
				iy = tmp;
			}
		}
		return iy;
	}
	
	
	void lift_chr_flg_init(GameLib app)
	{//リフトフラグ初期化
		// The table has ten slots, and -1 marks a free one.
		for(int a=0; a<10; a++) {
			app.lift_chr_num[a] = -1;
		}
	}
	
	void lift_chr_flg_req(GameLib app, int num, int flg )
	{//リフトフラグリクエスト
		int	a, w;
		
		w = -1;
		// Scanning from 9 down returns early if num is already registered, so a duplicate keeps
		// its first flag. Otherwise w ends at the lowest free index. When all ten slots are taken,
		// the request is dropped.
		for(a=9; a>=0; a--) {
			if(app.lift_chr_num[a] == num) {return ;}
			if(app.lift_chr_num[a] == -1) {w = a;}
		}
		
		if(w != -1) {
			app.lift_chr_num[w] = num;
			app.lift_chr_flg[w] = flg;
		}
	}
	
	void lift_chr_flg_set(GameLib app, int num )
	{//リフトフラグセット
		// Sets to 1 the screen flag stored in the first slot holding num. The slot stays
		// registered, so repeated calls set the same flag again.
		for(int a=0; a<10; a++) {
			if(app.lift_chr_num[a] == num) {
				app.scr_flg[app.lift_chr_flg[a]] = 1;
				return ;
			}
		}
	}
	
	void flg_set(GameLib app, int idx, int dat )
	{//スクリーンフラグ セット

		//マルチプレイ1フラグ
		if((idx >= 1181)&&(idx < 1211)&&(app.scr_hensu[1394] & 0x0002) != 0 &&(app.scr_hensu[1424] != app.scr_hensu[1425])) {
			// In split mode, bit plyIdx+1 stores this player's value, and player 0 also mirrors it
			// into bit 0. For example, with plyIdx 1 and dat 1, bit 2 is set and bit 0 is left
			// untouched.
			dat &= 0x0001;
			app.scr_flg[idx] &= (sbyte)~(0x0001 << (int)(app.plyIdx+1));
			app.scr_flg[idx] |= (sbyte)(dat << (int)(app.plyIdx+1));
			if(app.plyIdx == 0) {//自分がキャラ1
				// -2 is ~1, so this clears bit 0 before dat is copied into it.
				app.scr_flg[idx] &= -2;
				app.scr_flg[idx] |= (sbyte)dat;
			}
			
		} else {
			// Outside the range or the mode, the whole byte is overwritten with dat, which also
			// replaces any per-player bits.
			app.scr_flg[idx] = (sbyte)dat;
		}
	}
	
	sbyte flg_get(GameLib app, int idx )
	{//スクリーンフラグ ゲット
		sbyte	ret;
		
		ret = app.scr_flg[idx];
		// Flags outside 1181–1210 return the raw byte without masking.
		if((idx < 1181)||(idx >= 1211)) {return ret;}
		
		// In split mode the bit at plyIdx+1 is shifted down; otherwise bit 0 is read. Either way
		// the result is a single bit, 0 or 1.
		if(((app.scr_hensu[1394] & 0x0002) != 0) &&(app.scr_hensu[1424] != app.scr_hensu[1425])) {//別行動
			ret >>= (app.plyIdx+1);
		}
		ret &= 0x0001;
		return ret;
	}
	
	void flg_chk(GameLib app, int num )
	{//スクリーンフラグ
	 	//１：プレイヤーと２：プレイヤーの旗の値調査
		int	a;
		int	tmpChr;
		int	aveChr;
		
		// With num 0, flags are only changed in split mode: where bit 0 and bit 1 disagree, the
		// byte becomes 7 (bits 0–2) if bit 0 is set, or 0 if it is not. Other num values act
		// regardless of mode and treat bit num as the winner. For example, with num 2 and byte 4,
		// bit 0 is 0 and bit 2 is 1, so the byte becomes 7.
		for(a=1181; a<1211; a++) {
			if(num == 0) {
				if(((app.scr_hensu[1394] & 0x0002) != 0) &&(app.scr_hensu[1424] != app.scr_hensu[1425])) {
					tmpChr = (app.scr_flg[a] & 0x0001);
					aveChr = ((app.scr_flg[a] >> 1) & 0x0001);
					if(tmpChr != aveChr) {//１：プレイヤー
						if(tmpChr != 0) {
							app.scr_flg[a] = 0x0007;
						} else {
							app.scr_flg[a] = 0x0000;
						}
					}
				}
			} else {
				tmpChr = (app.scr_flg[a] & 0x0001);
				aveChr = ((app.scr_flg[a] >> num) & 0x0001);
				if(tmpChr != aveChr) {//１：プレイヤー
					if(aveChr != 0) {
						app.scr_flg[a] = 0x0007;
					} else {
						app.scr_flg[a] = 0x0000;
					}
				}
			}
		}
	}
	
	void flg_clr(GameLib app, int num )
	{//スクリーンフラグ
		for(int a=1181; a<1211; a++) {
			// Clears bit num+1 in each of the 30 flags, so num is a player index in the same sense
			// as plyIdx in flg_set.
			app.scr_flg[a] &= (sbyte)(~(0x0001 << (int)(num+1)));
		}
	}
	
	//--------------------------------------------------
	
	int soubi_status_chk(GameLib app, int pidx, int status )
	{
		int	ret;
		ret = 0;
		return ret;
	}
	
	//1=有効;
	void ply_spc_init(GameLib app)
	{
		// Clears 18 entries, scr_hensu 1614 to 1631: nine zokusei pairs with one entry per player
		// index.
		for(int a=0; a<9; a++) {
			int idx = 1614 + a*2;
			for(int b=0; b<2; b++) {
				app.scr_hensu[idx + b] = 0;
			}
		}
	}
	
	void ply_spc_set(GameLib app, int pidx, int zokusei, int time )
	{
		//ply_zn がplayIdx(1:A or 2:B)と値が一致するので
		//z0_111_zoku_makeやz0_112_req_key等のply_zn判断はしない
		int	ply_zn = app.scr_hensu[269+pidx];
		// Acts only when scr_hensu[269+pidx] is 0 or 1. The entry is 1614 + pidx + zokusei*2, so
		// pidx 1 with zokusei 3 gives 1621.
		if(ply_zn >= 0 && ply_zn < 2) {
			int idx = 1614 + (pidx + zokusei*2);
			app.scr_hensu[idx] = (short)time;
		}
	}
	
	void ply_spc_clr(GameLib app, int pidx, int zokusei )
	{
		//ply_zn がplayIdx(1:A or 2:B)と値が一致するので
		//z0_111_zoku_makeやz0_112_req_key等のply_zn判断はしない
		int	ply_zn = app.scr_hensu[269+pidx];
		if(ply_zn >= 0 && ply_zn < 2) {
			int idx = 1614 + (pidx + zokusei*2);
			app.scr_hensu[idx] = 0;
		}
	}
	
	int chk_ply_spc(GameLib app, int pidx, int zokusei )
	{
		//ply_zn がplayIdx(1:A or 2:B)と値が一致するので
		//z0_111_zoku_makeやz0_112_req_key等のply_zn判断はしない
		int	ply_zn = app.scr_hensu[269+pidx];
		if(ply_zn >= 0 && ply_zn < 2) {
			int idx = 1614 + (pidx + zokusei*2);
			// Returns the remaining count, or 0 when the count is not positive or the check fails.
			if(app.scr_hensu[idx] > 0) {
				return app.scr_hensu[idx];
			}
		}
		return 0;
	}
	
	void chk_ply_spc_ctrl(GameLib app )
	{
		int				frm;
		int				zno;
		int				zn_mem0;
		int				zn;
		int				idx;
		int				aveIdx;
		
		// zn_mem0 selects which of the parallel entries at 1412, 1414, 1416 and 1418 belong to the
		// current player.
		zn_mem0 = app.scr_hensu[269+app.plyIdx];//プレイヤー属性
		
		//装備による回復処理
		if((app.sysTim % 10) == 0) {
			// Recovery is considered once every 10 sysTim ticks, and only when no joy bit in mask
			// 1225 is held and movKey and worpWalk are both 0.
			if((shared_data.joy & 1225L) == 0) {
				//動いていないときに回復
				if((app.movKey == 0)&&(app.worpWalk == 0)) {
					//装備ステータス(HP回復)チェック
					frm = soubi_status_chk(app, app.plyIdx, 32768);
					if(frm > 0) {
						// The heal is frm percent of the maximum at 1414+zn, rounded up: a maximum
						// of 250 with frm 3 gives (750+99)/100 = 8. HP is then capped at the
						// maximum and mirrored into 1412+zn.
						int val = app.scr_hensu[1414+zn_mem0] * frm;
						val += 99;
						val /= 100;
						app.gchr_hp[app.plyIdx] += (short)val;
						if(app.gchr_hp[app.plyIdx] > app.scr_hensu[1414+zn_mem0]) {
							app.gchr_hp[app.plyIdx] = (short)(app.scr_hensu[1414+zn_mem0]);
						}
						app.scr_hensu[1412+zn_mem0] = (short)(app.gchr_hp[app.plyIdx]);
					}
					
					//装備ステータス(ＭＰ回復)チェック
					frm = soubi_status_chk(app, app.plyIdx, 40960);
					if(frm > 0) {
						// MP uses the same rounded-up percentage of 1418+zn, added to 1416+zn and
						// capped at 1418+zn.
						int val = app.scr_hensu[1418+zn_mem0] * frm;
						val += 99;
						val /= 100;
						app.scr_hensu[1416+zn_mem0] += (short)(val);
						if(app.scr_hensu[1416+zn_mem0] > app.scr_hensu[1418+zn_mem0]) {
							app.scr_hensu[1416+zn_mem0] = (short)(app.scr_hensu[1418+zn_mem0]);
						}
					}
				}
			}
		}
		//属性減る処理
		for(zno=0; zno<9; zno++) {
			// Each pass, every positive timer in the 1614 block drops by one while that player's
			// value at 1412+zn is above 0. When that value is 0 or less, the timer is zeroed.
			// Player slots whose scr_hensu[269+n] is negative are skipped.
			idx = 1614 + zno*2;
			for(aveIdx=0; aveIdx<2; aveIdx++) {
				zn = app.scr_hensu[269 + aveIdx];
				if(zn < 0) {
					continue;
				}
				if(app.scr_hensu[1412+zn]>0) {
					if(app.scr_hensu[idx+aveIdx] > 0) {
						app.scr_hensu[idx+aveIdx] -= 1;
					}
				} else {
					app.scr_hensu[idx+aveIdx] = 0;
				}
			}
		}
	}
	
	//=================================================================
	//ｽﾍﾟｰｽ(key入力)
	//=================================================================
	
	//return long	出力ベクトル 入力不可状態の場合は-1
	//------------------------------
	void spc_key_init(GameLib app)
	{//新ｷｰ方式 spc_key　初期化
		// Empties the ring by making start and end equal, and clears both players' speed change,
		// pattern lock and slide key.
		spc_key_st = spc_key_ed = 0;
		app.ply_spd_chg[0] = app.ply_spd_chg[1] = 0;
		app.chr_ptn_lock[0] = app.chr_ptn_lock[1] = 0;
		app.suberi_key[0] = app.suberi_key[1] = 0;
		
	}
	//------------------------------
	long spc_key_chk(GameLib app)
	{//新ｷｰ方式　spc_keyﾁｪｯｸ
		int		w, buff_ed;
		long	retVect;
		
		// Returns the head entry's key and uses up one unit of its count in [1]. When the count
		// runs out, the head advances, wrapping at 8. If that leaves the ring empty, -2 is
		// returned instead of the key to mark the last use. -1 means the ring is empty or the head
		// has no count.
		retVect = -1;
		w = spc_key_st;
		buff_ed = spc_key_ed;
		if((w != buff_ed) && (spc_key_buff[w][1] > 0)) {
			retVect = spc_key_buff[w][0];
			spc_key_buff[w][1]--;
			if (spc_key_buff[w][1] <= 0) {
				spc_key_buff[w][1] = 0;
				w++;
				if (w >= 8) {
					w = 0;
				}
				if (w == buff_ed) {
					retVect = -2;
				}
			}
		}
		spc_key_st = w;
		return retVect;
	}
	//------------------------------
	int spc_key_info(GameLib app)
	{//新ｷｰ方式　入力有無情報取得
		int		w, buff_ed;
		
		w = spc_key_st;
		buff_ed = spc_key_ed;
		// Reports 1 under the same condition in which spc_key_chk would return a key, without
		// consuming anything.
		if((w != buff_ed) && (spc_key_buff[w][1] > 0)) {
			return 1;
		}
		return 0;
	}
	//------------------------------
	void spc_key_set(GameLib app, long key, int cnt, int mode)
	{//spc_key設定
		int		w, f, buff_ed;
		long	a;
		
		f = 0;
		
		w = spc_key_st;
		buff_ed = spc_key_ed;
		
		// Mode 2, or a character move in progress on the player's own character, resets all speed,
		// lock and slide state and empties the ring. Nothing is queued, since f stays 0.
		if(mode == 2 || (app.chr_mov_flg != 0 && app.chr_mov_num == app.plyIdx)) {
			app.chr_ptn_lock[0] = app.chr_ptn_lock[1] = 0;
			app.ply_spd_chg[0] = app.ply_spd_chg[1] = 0;
			app.suberi_key[0] = app.suberi_key[1] = 0;
			spc_key_st = spc_key_ed = 0;
		} else {
			// Mode 4 only adjusts an existing entry; with an empty ring it returns without queuing
			// anything.
			if(mode == 4 && w == buff_ed) {
					return;
			}
			// Mode 0 or an empty ring goes straight to queuing a fresh entry; otherwise head entry
			// w is updated.
			if(mode == 0) {
				f = 1;
			} else if (w == buff_ed) {
				f = 1;
			} else {
				if(mode == 4) {
					// Mode 4 caps the head count at 2 and uses one unit, keeping at least 1.
					if(spc_key_buff[w][1] > 2) {//おそすぎるため短く
						spc_key_buff[w][1] = 2;
					}
					spc_key_buff[w][1]--;
					if(spc_key_buff[w][1] <= 0) {
						spc_key_buff[w][1] = 1;
					}
				}
				
				// Speed starts at KEY_DIR_3, doubles when scr_hensu[1611] is positive, and halves
				// when the head count is below KEY_LADDER. The result also goes to ply_sub_num
				// when bits 0x2 and 0x80 of scr_hensu[1394] are both set.
				int spd = KEY_DIR_3;
				if(app.scr_hensu[1611] > 0) {
					spd *= 2;
				}
				if((spc_key_buff[w][1]) < KEY_LADDER) {
					spd /= 2;
				}
				app.ply_spd_chg[app.plyIdx] = (short)spd;
				
				if(((app.scr_hensu[1394] & 0x2) != 0)
							&&((app.scr_hensu[1394] & 0x80) != 0)) {
					app.ply_spd_chg[app.ply_sub_num] = (short)spd;
				}
				//ﾌﾟﾚｲﾔｰ方向ｷｰ
				if((key & DEF_KEY_MOVE) != 0) {
					a = ((spc_key_buff[w][0]) & (DEF_KEY_MOVE));
					key &= DEF_KEY_MOVE;
					// A changed direction locks the pattern to the new key at speed 7. With bits
					// 0x2 and 0x80 both set, the partner follows, and the head count drops by 2
					// with a minimum of 1.
					if(key != a) {//動きベクトル変更
						app.chr_ptn_lock_wait[0] = app.chr_ptn_lock_wait[1] = -1;
						app.ply_spd_chg[app.plyIdx] = 7;
						app.chr_ptn_lock[app.plyIdx] = key;
						if((app.scr_hensu[1394] & 4) != 0) {
							app.suberi_key[app.ply_sub_num] = key;
						}
						
						if(((app.scr_hensu[1394] & 0x2) != 0)
							&&((app.scr_hensu[1394] & 0x80) != 0)) {
							app.ply_spd_chg[app.ply_sub_num] = 7;
							app.gchr_spd[app.ply_sub_num] = 7;
							app.chr_ptn_lock[0] = app.chr_ptn_lock[1] = key;
							spc_key_buff[w][1] -= 2;
							if(spc_key_buff[w][1] <= 0) spc_key_buff[w][1] = 1;
						}
						// [2] counts how many times in a row the changed key stored in [3]
						// repeats. More than 9 repeats forces a fresh entry with half of cnt, so
						// cnt 20 is queued as 10.
						if(key == spc_key_buff[w][3]) {
							spc_key_buff[w][2]++;
						} else {
							spc_key_buff[w][2] = 0;
							spc_key_buff[w][3] = key;
						}
						
						if(spc_key_buff[w][2] > 9) {
							f = 1;
							cnt /= 2;
						}
					} else {
						app.chr_ptn_lock[0] = app.chr_ptn_lock[1] = 0;
						// Holding the same direction extends the head count by 4, up to KEY_PAUSE.
						// Passing that cap sets first_suberi_flg to 4, and the sound is requested
						// only when the flag was 0 beforehand.
						spc_key_buff[w][1] += 4;
						if(spc_key_buff[w][1] > KEY_PAUSE) {
							if(app.first_suberi_flg == 0) {
								snd_req_sub(app, KEY_DIR_4, 1);
							}
							app.first_suberi_flg = 4;
							spc_key_buff[w][1] = KEY_PAUSE;
						}
						spc_key_buff[w][2] = 0;
						spc_key_buff[w][3] = key;
						
						app.suberi_key[app.plyIdx] = key;
						// Without bit 0x2, the slide key is copied to ply_sub_num as well.
						if((app.scr_hensu[1394] & 0x2) == 0) {//マルチじゃない
							app.suberi_key[app.ply_sub_num] = key;
						}
						
					}
					// A head count of 0 or less after these updates also forces a fresh entry.
					if(spc_key_buff[w][1] <= 0) {
						f = 1;
					}
				}
			}
		}
		//-----
		if(f != 0) {
			// Queuing discards everything pending: start and end reset to 0, the entry is written
			// at slot 0, and the end moves to 1, so the ring then holds exactly one entry.
			app.chr_ptn_lock_wait[0] = app.chr_ptn_lock_wait[1] = -1;
			app.ply_spd_chg[0] = app.ply_spd_chg[1] = 0;
			spc_key_st = spc_key_ed = 0;
			
			w = 0;
			spc_key_buff[w][3] = spc_key_buff[w][0] = key;
			spc_key_buff[w][1] = cnt;
			spc_key_buff[w][2] = 0;
			//----- 速度ベクトル制御追加 2007.04.12
			
			long[] tmp = new long[2];
			// The new vector is added onto the values already held in slot 0's [4] and [5], not
			// onto zero.
			tmp[0] = spc_key_buff[w][4];
			tmp[1] = spc_key_buff[w][5];
			spc_key_vect_get( app, key, cnt, tmp );
			spc_key_buff[w][4] = tmp[0];
			spc_key_buff[w][5] = tmp[1];
		
			//-----
			w++;
			if (w >= 8) {
				w = 0;
			}
			spc_key_ed = w;
			
		}
	}
	//-------------------------------
	int key_vect_get(long key)
	{//key_vect_get
		int typ;
		
		typ = -1;
		
		// Maps bits 128, 64, 1 and 8 to a direction index from 0 to 7. The four two-bit
		// combinations are tested first, so 128+1 gives 5 while 128 alone gives 2. Returns -1 when
		// none of the four bits is set.
		if((key & 128L) != 0 && (key & 1L) != 0) {
			typ = 5;
		} else if((key & 128L) != 0 && (key & 8L) != 0) {
			typ = 6;
		} else if((key & 64L) != 0 && (key & 1L) != 0) {
			typ = 4;
		} else if((key & 64L) != 0 && (key & 8L) != 0) {
			typ = 7;
		} else if((key & 128L) != 0) {
			typ = 2;
		} else if((key & 64L) != 0) {
			typ = 0;
		} else if((key & 1L) != 0) {
			typ = 1;
		} else if((key & 8L) != 0) {
			typ = 3;
		}
		
		return typ;
	}
	
	//-------------------------------
	//速度ベクトル制御追加など
	void spc_key_vect_get(GameLib app, long key, int cnt, long[] _p_vect)
	{//keyでのﾍﾞｸﾄﾙ取得
		int typ;
		typ = key_vect_get(key);
		
		int a;
		long w;
		
		// For a recognised key, each of the two components gains cnt × vect_spd_tbl[typ][a] in
		// long arithmetic; an unrecognised key leaves _p_vect unchanged. For example, cnt 4, a
		// table entry of 3 and a prior value of 10 give 22.
		if(typ != -1) {
			for(a=0; a<2; a++) {
				w = (long)(cnt);
				w *= vect_spd_tbl[typ][a];
				w += _p_vect[a];
				
				_p_vect[a] = w;
			}
		}
	}
	//========================================================
	//蜘蛛の巣
	//------------------------------
	void cobweb_init(GameLib app)
	{//蜘蛛の巣初期化
		// Releases image slot KEY_DIR_20 and drops every control's tile array before rebuilding.
		Iimage_free(KEY_DIR_20);
		
		if(cobweb_tcb_buff != null) {
			cobweb_tcb_buff = null;
			
			int up;
			COBWEB_CTRL[] cobweb_ctrl_up = cobweb_ctrl_work;
			for(up = 0; up < cobweb_ctrl_cnt; up++){
				for (int i = 0; i<cobweb_ctrl_up[up].cntX*cobweb_ctrl_up[up].cntY; i++) {
					cobweb_ctrl_up[up].tcb[i] = null;
				}
				cobweb_ctrl_up[up].tcb = null;
			}
		}
		// The control count and cobweb_mag_lock reset before the current map is looked up.
		cobweb_ctrl_cnt = 0;
		cobweb_mag_lock = null;
		
		//----- prog
		COBWEB_TBL[] wlist = cobweb_data_tbl;

		// Only the first table entry whose mapNum matches is built. The image is loaded only when
		// cobweb_ctrl_make returns a positive value, which happens when some control has ptntyp 0.
		for(int i=0 ; i < wlist.Length; i++) {
			if((app.mapNum == wlist[i].mapNum)) {
				//----- 巣生成
				if(cobweb_ctrl_make( app, wlist[i].adr ) > 0) {
					int	dt;
					dt = file_cash_set("cobweb.png");
					if(dt != -1) {
						image_set(app, file_cash_buff_get(dt), KEY_DIR_20, file_cash_size_get(dt) );
					}
				}
				break;
			}
		}
		
	}
	
	//------------------------------
	int cobweb_ctrl_make(GameLib app, COBWEB_DAT[] _p_wadr )
	{//蜘蛛の巣コントロールデータ作成
		COBWEB_CTRL	ctrl = null;
		COBWEB_TCB	tcb = null;
		short x, y;
		short	mapx;
		short	ptn;
		int i;
		COBWEB_CTRL[] ctrl_in;
		int loop;
		
		int ret = 0;
		// Reads entries until one has typ -1, copying each into the next cobweb_ctrl_work slot.
		// The table needs that terminator, and the work array must have room for every entry. Grid
		// cells are 60 units, so posX 180 with sizX 240 gives mapX 3 and cntX 4.
		cobweb_ctrl_cnt = 0;
		
		
		if(_p_wadr!=null) {
			//----- 作成ｺﾝﾄﾛｰﾙ情報作成
			for(i = 0; _p_wadr[i].typ != -1; i++) {
				//----- 巣情報ｺﾝﾄﾛｰﾙﾜｰｸ取得
				ctrl = cobweb_ctrl_work[cobweb_ctrl_cnt];
				
				//----- rootﾃﾞｰﾀ からｺﾝﾄﾛｰﾙﾜｰｸに格納
				ctrl.typ	= _p_wadr[i].typ;
				ctrl.ini	= _p_wadr[i].ini;
				ctrl.ptntyp	= _p_wadr[i].ptntyp;
				ctrl.posX	= _p_wadr[i].posX;
				ctrl.posY	= _p_wadr[i].posY;
				ctrl.sizX	= _p_wadr[i].sizX;
				ctrl.sizY	= _p_wadr[i].sizY;
				ctrl.mapX	= (short)(ctrl.posX / 60);
				ctrl.mapY	= (short)(ctrl.posY / 60);
				ctrl.cntX	= (short)(ctrl.sizX / 60);
				ctrl.cntY	= (short)(ctrl.sizY / 60);
				cobweb_ctrl_cnt++;
			}
			
			//----- tcbﾜｰｸの確保
			cobweb_tcb_buff = new sbyte[1];
			if(cobweb_tcb_buff != null) {
				//----- 巣情報作成
				ctrl_in = cobweb_ctrl_work;
				for(x = 0; x < cobweb_ctrl_cnt; x++) {
					// Each control gets a row-major tile array of cntX by cntY, indexed y*cntX+i.
					ctrl_in[x].tcb = new COBWEB_TCB[ctrl_in[x].cntX*ctrl_in[x].cntY];
					for (loop = 0; loop < ctrl_in[x].cntX*ctrl_in[x].cntY; loop++) {
						ctrl_in[x].tcb[loop] = new COBWEB_TCB();
					}
					for(y = 0; y < ctrl_in[x].cntY; y++) {
						for(i = 0, mapx = ctrl_in[x].mapX; i < ctrl_in[x].cntX; i++, mapx++) {
							// ptntyp 0 keeps the pattern that cobweb_ptn_make returns and sets the
							// return value. ptntyp 1 forces pattern 433. Any other ptntyp replaces
							// every pattern except -1, so -1 tiles stay empty.
							ptn = cobweb_ptn_make( app, ctrl_in[x], mapx, (short)(ctrl_in[x].mapY+y), 0 );
							
							if(ctrl_in[x].ptntyp == 0) {//特殊行判定
								ret = 1;
							} else if(ctrl_in[x].ptntyp == 1) {
								ptn = 433;
							} else if(ptn != -1) {
								ptn = ctrl_in[x].ptntyp;
							}
							tcb = ctrl_in[x].tcb[y * ctrl_in[x].cntX + i];
							// ptn_mem keeps the built pattern so that cobweb_reset can restore it;
							// ini 1 starts the tile with no web (-1).
							tcb.ptn = tcb.ptn_mem = (sbyte)ptn;
							
							if(ctrl_in[x].ini == 1) {
								tcb.ptn = -1;
							}
							
							tcb.timer = 0;//タイマー
							tcb.act   = 1;
						}
					}
				}
			} else {
				cobweb_ctrl_cnt = 0;
			}
		}
		return ret;
	}
	//------------------------------
	void cobweb_reset(GameLib app)
	{//蜘蛛の巣リセット
		COBWEB_CTRL[] cobweb_tx;
		COBWEB_TCB tcb = null;
		int y, x, i;
		// Restores each tile to its state after creation: the built pattern, or -1 for ini 1
		// controls, with timer 0 and act 1.
		if(cobweb_ctrl_cnt > 0) {
			cobweb_tx = cobweb_ctrl_work;
			for(i = 0; i < cobweb_ctrl_cnt; i++) {
				for(y = 0; y < cobweb_tx[i].cntY; y++) {
					for(x = 0; x < cobweb_tx[i].cntX; x++) {
						tcb = cobweb_tx[i].tcb[y * cobweb_tx[i].cntX + x];
						tcb.ptn = tcb.ptn_mem;
						
						if(cobweb_tx[i].ini == 1) {
							tcb.ptn = -1;
						}
						tcb.timer = 0;//タイマー
						tcb.act   = 1;
					}
				}
			}
		}
	}
	//------------------------------
	COBWEB_CTRL pos_cobweb_ctrl_get(GameLib app, int x, int y)
	{//指定位置が巣の存在するエリアか?
		if(cobweb_ctrl_cnt > 0) {
			COBWEB_CTRL[] c = cobweb_ctrl_work;
			
			int i;
			for(i = 0; i < cobweb_ctrl_cnt; i++) {
				// Returns the first control whose half-open rectangle [pos, pos+siz) contains the
				// point, so overlapping areas resolve to the lower index.
				if(x >= (c[i].posX) && x < (c[i].posX + c[i].sizX) &&
				   y >= (c[i].posY) && y < (c[i].posY + c[i].sizY)) {
					return c[i];
				}
			}
		}
		
		return null;
	}
	
	COBWEB_TCB pos_cobweb_tcb_get(GameLib app, int x, int y)
	{//指定位置が巣の存在するエリアで、巣の小チップが存在する位置か？
		int i;
		COBWEB_CTRL[] c;
		COBWEB_TCB p_tcb = null;
		
		
		if(cobweb_ctrl_cnt > 0) {
			c = cobweb_ctrl_work;
			for(i = 0; i < cobweb_ctrl_cnt; i++) {
				// The point is converted to 60-unit grid cells and passed to cobweb_tcb_get for
				// the first matching control only. The result is null when no area contains the
				// point.
				if(x >= (c[i].posX) && x < (c[i].posX + c[i].sizX) &&
				   y >= (c[i].posY) && y < (c[i].posY + c[i].sizY)) {
					short mapX = (short)(x / 60);
					short mapY = (short)(y / 60);
					p_tcb = cobweb_tcb_get(app, c[i], mapX, mapY );
					break;
				}
			}
		}
		
		return p_tcb;
	}
	//------------------------------
	COBWEB_TCB chr_cobweb_tcb_get(GameLib app, int x, int y)
	{//キャラのあたり判定から蜘蛛の巣チェック
		// The probe point is offset from the character's origin by KEY_DIR_18 across and 59 down,
		// the same offset the check functions below use.
		x += KEY_DIR_18;
		y += 59;
		COBWEB_TCB ret = pos_cobweb_tcb_get( app, x, y );
		return ret;
	}
	
	int cobweb_pos_chk(GameLib app, int x, int y)
	{//位置にて巣に引っかかったか?
		int	ret = -1;
		
		x += KEY_DIR_18;
		y += 59;
		COBWEB_TCB tx = pos_cobweb_tcb_get(app, x, y );
		// Returns 0 when the tile is active (act 1) and has a web, otherwise -1; nothing is
		// changed.
		if(tx != null) {
			if(tx.act == 1) {
				if(tx.ptn != -1) {
					ret = 0;
				}
			}
		}
		
		return ret;
	}
	//------------------------------
	int cobweb_chr_chk(GameLib app, int x, int y)
	{//巣チェック
		x += KEY_DIR_18;
		y += 59;
		
		int	ret = -1;
		
		// The lock is cleared on every call and set only to the tile just found, so it names the
		// web caught by this check.
		cobweb_mag_lock = null;
		
		COBWEB_TCB tx = pos_cobweb_tcb_get(app, x, y );
		if(tx != null) {
			if(tx.act == 1) {
				if(tx.ptn != -1) {
					cobweb_mag_lock = tx;
					ret = 0;
				}
			}
		}
		
		return ret;
	}
	//------------------------------
	int cobweb_speed_down_chk(GameLib app, int x, int y)
	{//巣チェック
		x += KEY_DIR_18;
		y += 59;
		
		int	ret = -1;
		
		cobweb_mag_lock = null;
		COBWEB_CTRL cTrl = pos_cobweb_ctrl_get(app, x, y );
		if(null != cTrl) {
			// Same as cobweb_chr_chk, but it applies only to controls with ptntyp 1.
			if(cTrl.ptntyp == 1) {
				COBWEB_TCB tx = pos_cobweb_tcb_get(app, x, y );
				if(tx != null) {
					if(tx.act == 1) {
						if(tx.ptn != -1) {
							cobweb_mag_lock = tx;
							ret = 0;
						}
					}
				}
			}
		}
		
		return ret;
	}
	//------------------------------
	int cobweb_mag_chk(GameLib app, int x, int y)
	{//巣チェック
		int	ret = -1;
		
		COBWEB_CTRL pax = pos_cobweb_ctrl_get(app, x, y );
		if(pax != null) {
			// For controls not of typ 2, a webbed tile is cleared unless it is the tile held in
			// cobweb_mag_lock. The function still returns 0 when the locked tile is spared, and
			// act is not checked.
			if(pax.typ != 2) { // :「闇の繭」は素通りします
				COBWEB_TCB tx = pos_cobweb_tcb_get(app, x, y );
				if(tx != null) {
					if(tx.ptn != -1) {
						if((cobweb_mag_lock == null) || (cobweb_mag_lock != tx)) {
							tx.ptn = -1;
						}
						ret = 0;
					}
				}
			}

		}
		
		return ret;
	}
	
	int cobweb_timer_chk(GameLib app, int x, int y)
	{
		int	ret = -1;
		
		COBWEB_CTRL pax = pos_cobweb_ctrl_get(app, x, y );
		if(pax != null) {
			// Applies only to typ 2 controls: a webbed tile has its timer set to 1, which
			// cobweb_ctrl then advances. Each call restarts the timer at 1.
			if(pax.typ == 2) { // :「闇の繭」を感知
				COBWEB_TCB tx = pos_cobweb_tcb_get(app, x, y );
				if(tx != null) {
					if(tx.ptn != -1) {
						tx.timer = 1;
						ret = 0;
					}
				}
			}
			
		}
		
		return ret;
	}
	
	
	//------------------------------
	void cobweb_ctrl(GameLib app)
	{
		short x, y;
		COBWEB_TCB tcb = null;
		
		if(cobweb_ctrl_cnt > 0) {
			COBWEB_CTRL[] cobweb_ctrl_in = cobweb_ctrl_work;
			int i;
			for(i = 0; i < cobweb_ctrl_cnt; i++ ) {
				short mapx;
				short mapy;
				
				// For typ 2 tiles, once the timer reaches KEY_DIR_4 the tile switches to act 2
				// with par 90, after which par drops by 10 per frame. On the frame after par
				// reaches 0, the web is removed and par resets to 100; from 90 that takes ten
				// frames in all.
				if(cobweb_ctrl_in[i].typ == 2) { // :「闇の繭」
					mapy = cobweb_ctrl_in[i].mapY;
					for(y = 0; y < cobweb_ctrl_in[i].cntY; y++) {
						mapx = cobweb_ctrl_in[i].mapX;
						for(x = 0; x < cobweb_ctrl_in[i].cntX; x++) {
							tcb = cobweb_tcb_get(app, cobweb_ctrl_in[i], mapx, mapy );
							if(tcb != null) {
								if(tcb.ptn != -1) {
									if(tcb.act == 2) {
										if(tcb.par > 0) {
											tcb.par -= 10;
										} else {
											tcb.act = 0;
											tcb.par = 100;
											tcb.ptn = -1;
										}
									} else if(tcb.timer > 0) {
										if(tcb.timer >= KEY_DIR_4) {
											tcb.act = 2;
											tcb.par = 90;
											tcb.timer = 0;
										} else {
											tcb.timer++;
										}
									}
								}
							}
							// mapx and mapy walk the grid cells alongside x and y, so
							// cobweb_tcb_get receives absolute cell positions.
							mapx++;
						}
						mapy++;
					}
				} else if(cobweb_ctrl_in[i].typ == 0) {
					// For typ 0 tiles with a running timer, the timer counts up one per frame and
					// the web is removed when it reaches 600. A timer of 0 never starts counting.
					mapy = cobweb_ctrl_in[i].mapY;
					for(y = 0; y < cobweb_ctrl_in[i].cntY; y++) {
						mapx = cobweb_ctrl_in[i].mapX;
						for(x = 0; x < cobweb_ctrl_in[i].cntX; x++) {
							tcb = cobweb_tcb_get(app, cobweb_ctrl_in[i], mapx, mapy );
							if(tcb != null) {
								if(tcb.ptn != -1) {
									if(tcb.timer > 0) {
										if(tcb.timer >= 600) {
											tcb.ptn = -1;
											tcb.timer = 0;
										} else {
											tcb.timer++;
										}
									}
								}
							}
							mapx++;
						}
						mapy++;
					}
				}
			}
		}
		
	}
	
}
