/*
 * Serves as a shared helper layer for the game: it queues battle voices for the sound driver,
 * draws text, rectangles and sprites, and saves or loads byte records. It also loads, registers
 * and frees textures and their pattern tables. Every screen-space helper first doubles coordinates
 * when draw_pos_bai_flg is set and then adds the 2D offset, so the offset itself is never doubled.
 * Texture slots live in shared_data.all_img, with -1 meaning empty. The pattern loaders fill
 * app.all_idx and app.all_ptn, which draw_ptn_sub2 later reads back to cut sprites. srnd advances
 * the generator state held in app, and the battle voice selection draws from it.
 */
using UnityEngine;

public partial class gameSystem {

	/// <summary>
	/// Queues the entry voice and the per-member attack voices for battle btl_no, then transfers
	/// them. Nothing is queued unless sys_save[KEY_DIR_15] is nonzero and sys_save[KEY_DIR_8] is
	/// zero. The boss fields are reset first either way.
	/// </summary>
	private void btl_voi_data_set(gameSystem.GameLib app, int btl_no)
	{
		app.btl_voi_boss_idx = -1;
		app.btl_voi_boss_no = -1;
		app.btl_in_boss_voi_flg = false;
		
		if ((shared_data.sys_save[KEY_DIR_15] != 0) && (shared_data.sys_save[KEY_DIR_8] == 0)) {
			// Two rotating counters vary the attack voices between battles: btl_voi_road_idx
			// cycles 0,1,2 and btl_voi_road_idx2 cycles 0,1,2,3.
			app.btl_voi_road_idx++;
			if (app.btl_voi_road_idx >= 3) {
				app.btl_voi_road_idx = 0;
			}
			
			app.btl_voi_road_idx2++;
			if (app.btl_voi_road_idx2 > 3) {
				app.btl_voi_road_idx2 = 0;
			}
			
			// ボスボイスかチェック
			app.btl_in_boss_voi_flg = true;
			// Each boss battle gets a fixed boss slot and an entry voice, which is fixed or picked
			// at random from two consecutive indices by srnd % 2. Battles 89, 83 and 92 leave
			// btl_start_mov_wait unchanged.
			int get_pl_num;
			if (btl_no == 78) {	// ボスゴラ
				app.btl_voi_boss_idx = 0;
				app.btl_in_voi_idx = (short)(137);
				app.btl_start_mov_wait = 20;
			} else if (btl_no == 79) {	// ボスじげん
				app.btl_voi_boss_idx = 1;
				app.btl_in_voi_idx = (short)(163);
				app.btl_start_mov_wait = 30;
			} else if (btl_no == 64) {	// ボスとっつぁん
				app.btl_voi_boss_idx = 2;
				app.btl_in_voi_idx = (short)(189);
				app.btl_start_mov_wait = 20;
			} else if (btl_no == 89) {	// ボスばっちゃ
				app.btl_voi_boss_idx = 3;
				app.btl_in_voi_idx = (short)(190 + (srnd(app) % 2));
			} else if ((btl_no == 69) || (btl_no == 70)) {	// ボスゴエモン or ボスじぇんじぇん
				app.btl_voi_boss_idx = 4;
				app.btl_in_voi_idx = (short)(204 + (srnd(app) % 2));
				// Battle 70 shares boss slot 4 with 69 and additionally records btl_voi_boss_no.
				if (btl_no == 70) {
					app.btl_voi_boss_no = KEY_DIR_0;
				}
				// The start wait is set only when the random pick landed on the second of the two
				// entry voices.
				if (app.btl_in_voi_idx == 205) {
					app.btl_start_mov_wait = 20;
				}
			} else if (btl_no == 83) {	// ボスやえ
				app.btl_voi_boss_idx = 5;
				app.btl_in_voi_idx = 206;
			} else if (btl_no == 92) {	// ボスーンヌ=セーブ
				app.btl_voi_boss_idx = 6;
				app.btl_in_voi_idx = (short)(251 + (srnd(app) % 2));
			} else if ((player_num_get(app) == 1) && (app.scr_hensu[269] == 0)) {
				app.btl_in_voi_idx = 36;
				app.btl_in_boss_voi_flg = false;
			} else {
				// Picks a random party member. btl_voi_start_tbl stores, per member, a base index
				// in column no*2 and a variant count in column no*2+1. The entry voice is
				// therefore base + srnd % count; for example, a base of 100 with a count of 3
				// yields 100, 101 or 102.
				get_pl_num = app.scr_hensu[269 + (srnd(app) % shared_data.btl_ply_max)];
				if (get_pl_num == 3) {
					// Member value 3 is swapped for table entry 6 when party_col_chg_chk(app, 1)
					// is true. The attack loop below applies the same swap.
					if (party_col_chg_chk(app, 1)) {
						get_pl_num = 6;
					}
				}
				app.btl_in_voi_idx = (short)(btl_voi_start_tbl[0, get_pl_num*2]+(int)(srnd(app) % btl_voi_start_tbl[0, get_pl_num*2+1]));
				app.btl_in_boss_voi_flg = false;
			}

			// 入場時のボイスをセット
			Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, app.btl_in_voi_idx, 1);
			
			// 攻撃時のボイスをセット
			for (int ll = 0; ll < shared_data.btl_ply_max; ++ll) {
				// 個人設定
				int no = app.scr_hensu[269+ll];
				if (no == 3) {
					if (party_col_chg_chk(app, 1)) {
						no = 6;
					}
				}
				// Row 1 is offset by road_idx, or by road_idx % 2 when that member's count column
				// holds 3. With road_idx at 2, such a member therefore uses offset 0.
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_voi_start_tbl[1, no*2]+((btl_voi_start_tbl[1, no*2+1]==3) ? (app.btl_voi_road_idx%2):(app.btl_voi_road_idx))), 2);
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_voi_start_tbl[2, no*2]), 3);
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_voi_start_tbl[3, no*2]), 3);
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_voi_start_tbl[5, no*2]+(app.btl_voi_road_idx2)), 3);
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_voi_start_tbl[6, no*2]+(app.btl_voi_road_idx)), 1);
			}

			// 攻撃時のボイスをセット(ボス分)
			if (app.btl_voi_boss_idx != -1) {
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_boss_voi_start_tbl[0, app.btl_voi_boss_idx]+(app.btl_voi_road_idx%2)), 2);
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_boss_voi_start_tbl[1, app.btl_voi_boss_idx]), 3);
				Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, (int)(btl_boss_voi_start_tbl[2, app.btl_voi_boss_idx]+(app.btl_voi_road_idx2)), 3);
			}
			// The transfer must come after all voi_table_set calls so that the whole queued set is
			// sent together.
			Slb.SndDrv.voi_trans();
		}
	}

	/// <summary>
	/// Queues the single voice voi_no and transfers it at once, under the same save-flag gate as
	/// btl_voi_data_set.
	/// </summary>
	private void btl_voi_data_set2(gameSystem.GameLib app, int voi_no)
	{

		if ((shared_data.sys_save[KEY_DIR_15] != 0) && (shared_data.sys_save[KEY_DIR_8] == 0)) {
			Slb.SndDrv.voi_table_set(Glb.GTbl.sample_table, voi_no, 1);
			Slb.SndDrv.voi_trans();
		}
	}



	private void btl_voi_all_release() {
		// Releases every sound data slot from SeMax up to, but not including, SeMax2, then raises
		// the resource unload request flag.
		for(int ll=Glb.Def.SeMax; ll < Glb.Def.SeMax2; ++ll) {
			Slb.SndDrv.snd_dat_release(ll);
		}
		
		GSYS.res_unload_req_flg = 1;

	}


	/**
	 * 文字列の描画
	 */
	public void _drawString(string str, int x, int y) {
		// Example: with the flag set, x = 10 and sys_2d_ofs_x = 4 give 24, because doubling
		// happens before the offset is added.
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;

		drawString(str, x, y);
	}
	public void drawStringCenter(string str, int x, int y) {
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;

		_drawStringCenter(str, x, y);
	}
	private void str_canvas_flush() {
	}

	/// <summary>
	/// Xorshift-style generator over the four words srnd_x to srnd_w stored in app, using shifts
	/// 11, 19 and 8. Masking with 0x7FFFFFFF keeps the result non-negative, so callers can apply %
	/// directly to get an index.
	/// </summary>
	private int srnd(gameSystem.GameLib app) 
	{
		long t;
		t = app.srnd_x ^ (app.srnd_x << 11);
		app.srnd_x = app.srnd_y;
		app.srnd_y = app.srnd_z;
		app.srnd_z = app.srnd_w;
		app.srnd_w = (app.srnd_w) ^ (app.srnd_w >> 19) ^ (t ^ (t >> 8));

		return (int)(app.srnd_w & 0x7FFFFFFF);
	}

	private void bgm_stop(gameSystem.GameLib app)
	{
		// Stops the BGM channel and clears the recorded bgm number to -1.
		Slb.SndDrv.se_stop(Slb.AudioTable.CH_BGM);
		shared_data.bgm_no = -1;
	}



	private int get_str_width(string str)
	{
		return (str_getWidth(str));
	}

	private int get_sqrt(gameSystem.GameLib app,long r)
	{
		return (get_sqrt(r));
	}

	/// <summary>
	/// Copies size bytes from sbuf[sofs..] into dbuf[dofs..]. Both ranges must fit their arrays.
	/// </summary>
	private void data_move_byte2byte(sbyte[] dbuf,sbyte[] sbuf,int dofs,int sofs,int size)
	{
		int loop;
		int i;

		i = dofs;
		for (loop = sofs; loop < sofs + size; loop++) {
			dbuf[i++] = sbuf[loop];
		}
	}

	/// <summary>
	/// Writes each short as two bytes, low byte first, so bbuf receives 2*size bytes starting at
	/// bofs. For example, 0x1234 becomes 0x34 followed by 0x12.
	/// </summary>
	private void data_move_short2byte(sbyte[] bbuf,short[] sbuf,int bofs,int sofs,int size)
	{
		int loop;
		int i;

		i = bofs;
		for (loop = sofs; loop < sofs + size; loop++) {
			bbuf[i++] = (sbyte)((sbuf[loop]       ) & 0xFF);
			bbuf[i++] = (sbyte)((sbuf[loop] >> 8  ) & 0xFF);
		}
	}

	private void data_move_byte2short(short[] sbuf,sbyte[] bbuf,int sofs,int bofs,int size)
	{
		int loop;
		int i;

		i = bofs;
		for (loop = sofs; loop < sofs + size; loop++) {
			// The & 0xff strips sbyte sign extension before combining, so bytes 0x34, 0x12 rebuild
			// 0x1234. C# evaluates the two i++ operands left to right, which keeps the low byte
			// first.
			sbuf[loop] = (short)((bbuf[i++] & 0xff)+
		                         (bbuf[i++] & 0xff)*256);
		}
	}

	// データファイルへ書き込み
	public int setRecordName(gameSystem.GameLib app,string name,sbyte[] data,int len) 
	{
		byte[] rec_data = new byte[len];
		int rt;


		// Closes any stream left open in fileStm1 before it is reused.
		file_stream_close(1,1);

		rt = 0;
		string wok_name = name;

		// sbyte and byte have the same size, so BlockCopy moves the bytes unchanged.
		System.Buffer.BlockCopy(data, 0, rec_data, 0, len);


		int ll;
		for (ll = 0; ll < 5; ++ll) {
			rt = 0;

			// データファイルへ書き込み
			try {
				Glb.Wk.game_system.fileStm1 = 
					new System.IO.FileStream(mem_path+wok_name, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				Glb.Wk.game_system.fileStm1.Write(rec_data, 0, len);
			} catch (System.Exception  /** e */) {
				rt = 1;
			} finally {
				// An attempt fails if the write threw or if closing the stream reported a nonzero
				// result. Either case triggers another try.
				rt |= file_stream_close(2, 0);
			}
			if (rt == 0) {
				break;
			}
		}
		if (ll >= 5) {
			return(-1);
		}
		return len;
	}




	//----------------------------------------------------------------
	// Ｅ２ＰＲＯＭからデータをロードする。
	//     引　数：ファイル名、バッファ、ロード量
	//     戻り値：ロード量（失敗時 -1）
	//----------------------------------------------------------------
	public int getRecordName(gameSystem.GameLib app,string name, sbyte[] data, int len) 
	{
		byte[] rec_data = null;
		int rt;


		file_stream_close(1,1);

		rt = 0;
		string wok_name = name;

		int ll;
		for (ll = 0; ll < 5; ++ll) {

			rt = 0;
	
			// データを読み込む
			try {
				Glb.Wk.game_system.fileStm1 = 
					new System.IO.FileStream(mem_path+wok_name, System.IO.FileMode.Open, System.IO.FileAccess.Read);

				int read_size = (int)Glb.Wk.game_system.fileStm1.Length;
				if (rec_data != null) {
					rec_data = null;
				}
				rec_data = new byte[read_size];
				int rofs = 0;
				// Read may return fewer bytes than requested, so the loop advances rofs until the
				// full file length has been read.
				while(read_size > 0) {
					int read_len = Glb.Wk.game_system.fileStm1.Read(rec_data, rofs, read_size);
					rofs += read_len;
					read_size -= read_len;
				}
			} catch (System.Exception  /** e */) {
				rt = 1;
			} finally {
				rt |= file_stream_close(1, 1);
			}
			if (rt == 0) {
				break;
			}
		}
		if (ll >= 5) {
			return(-1);
		}
		// A file shorter than the request shrinks the returned length. A longer file is truncated
		// to len.
		if(len > rec_data.Length) {
			len = rec_data.Length;
		}
		System.Buffer.BlockCopy(rec_data, 0, data, 0, len);
		
		return len;
	}

	// データファイルへ書き込み
	public int setRecord(gameSystem.GameLib app,int num,sbyte[] data,int len) 
	{
		byte[] rec_data = new byte[len];
		int rt;


		file_stream_close(1,1);

		rt = 0;
		string wok_name = string.Format("savedata{0}",num);

		System.Buffer.BlockCopy(data, 0, rec_data, 0, len);


		int ll;
		for (ll = 0; ll < 5; ++ll) {
			rt = 0;

			// データファイルへ書き込み
			try {
				Glb.Wk.game_system.fileStm1 = 
					new System.IO.FileStream(mem_path+wok_name, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				Glb.Wk.game_system.fileStm1.Write(rec_data, 0, len);
			} catch (System.Exception  /** e */) {
				rt = 1;
			} finally {
				rt |= file_stream_close(2, 0);
			}
			if (rt == 0) {
				break;
			}
		}
		if (ll >= 5) {
			return(-1);
		}
		return len;
	}




	//----------------------------------------------------------------
	// Ｅ２ＰＲＯＭからデータをロードする。
	//     引　数：番号、バッファ、ロード量
	//     戻り値：ロード量（失敗時 -1）
	//----------------------------------------------------------------
	public int getRecord(gameSystem.GameLib app,int num, sbyte[] data, int len) 
	{
		byte[] rec_data = null;
		int rt;


		file_stream_close(1,1);

		rt = 0;
		string wok_name = string.Format("savedata{0}",num);

		int ll;
		for (ll = 0; ll < 5; ++ll) {

			rt = 0;
	
			// データを読み込む
			try {
				Glb.Wk.game_system.fileStm1 = 
					new System.IO.FileStream(mem_path+wok_name, System.IO.FileMode.Open, System.IO.FileAccess.Read);

				int read_size = (int)Glb.Wk.game_system.fileStm1.Length;
				if (rec_data != null) {
					rec_data = null;
				}
				rec_data = new byte[read_size];
				int rofs = 0;
				while(read_size > 0) {
					int read_len = Glb.Wk.game_system.fileStm1.Read(rec_data, rofs, read_size);
					rofs += read_len;
					read_size -= read_len;
				}
			} catch (System.Exception  /** e */) {
				rt = 1;
			} finally {
				rt |= file_stream_close(1, 1);
			}
			if (rt == 0) {
				break;
			}
		}
		if (ll >= 5) {
			return(-1);
		}
		if(len > rec_data.Length) {
			len = rec_data.Length;
		}
		System.Buffer.BlockCopy(rec_data, 0, data, 0, len);
		
		return len;
	}


	private int java_get_bar_data(gameSystem.GameLib app, int name, sbyte[] buff, int pack, int ofs)
	{
		return 0;
	}


	/// <summary>
	/// Draws a cut of texture tex_idx at full white. Unlike the other helpers, the 2D offset, plus
	/// offwidth/offheight, is added only when mode is nonzero. Cut coordinates and sizes double
	/// under draw_cut_bai_flg, and tex_idx -1 draws nothing.
	/// </summary>
	void drawAtPointMapBuff_Write_id(int tex_idx,
                                 int x, int y,
                                 int wx, int wy,
                                 int szx, int szy,
                                 int mode) {

		Color col;

		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}

		if (draw_cut_bai_flg != 0) {
			wx *= 2;
			wy *= 2;
			szx *= 2;
			szy *= 2;
		}

		if (mode != 0) {
			x += shared_data.sys_2d_ofs_x + shared_data.offwidth;
			y += shared_data.sys_2d_ofs_y + shared_data.offheight;
		}
		
		if (tex_idx != -1) {
			col = new Color((float)1.0f, (float)1.0f, (float)1.0f, (float)1.0f);

			drawImage(tex_idx, x, y, wx, wy, szx, szy, 1.0f, 1.0f, 0, 0, 0, col, col, col, col, 0, 0);
		}
	}

	void _drawRect(int x, int y, int sx, int sy) {
		// Here the rectangle size doubles along with the position under draw_pos_bai_flg.
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
			sx *= 2;
			sy *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;

		drawRect(x,y, sx, sy);
	}

	// 画像解放

	private void Iimage_free(int num)
	{
		// Frees texture slot num only when it is occupied. Load type 1, set by the PNG loader, is
		// released with deleteTexture2; all others use deleteTexture. The slot then returns to -1
		// with type 0, and an unload is requested.
		if (shared_data.all_img[num] != -1) {
			if (img_load_type[num] == 1) {
				deleteTexture2(shared_data.all_img[num]);
			} else {
				deleteTexture(shared_data.all_img[num]);
			}
			shared_data.all_img[num] = -1;
			img_load_type[num] = 0;
			
			GSYS.res_unload_req_flg = 1;
		}
	}

	void spr_req_font_set(int no) {
	}

	void set_tex_pofs(float _pofs) {
		pofs = _pofs;
	}

	private void tex_req_start(int num) {
	}
	private void tex_req_end() {
	}

	private void java_image_ptn_set_sub(gameSystem.GameLib app, int name, int imgIdx, short[] ptnTbl, int ptnIdx, int num, int pal, int pat_cnt, int cen_flg)
	{
	}

	/// <summary>
	/// Replaces image slot imgIdx with a texture built from the first size bytes of buf. It returns
	/// the new handle, so callers can test it against -1. The load type stays 0 because the free
	/// resets it.
	/// </summary>
	int java_image_set(sbyte[] buf,int imgIdx,int size)
	{
		Iimage_free(imgIdx);
		byte[] loc_buf = new byte[size];
		System.Buffer.BlockCopy(buf, 0, loc_buf, 0, size);
		shared_data.all_img[imgIdx] = makeTexture(imgIdx, loc_buf, 1);
		return shared_data.all_img[imgIdx];
	}

	int Iget_image_width(int no) {
		// A handle of -1 reports a size of 0 instead of querying the texture.
		if (no != -1) {
			return(tex_getWidth(no));
		}
		return(0);
	}

	int Iget_image_height(int no) {
		if (no != -1) {
			return(tex_getHeight(no));
		}
		return(0);
	}

	/**------------------------------------------------------------
		スプライト登録( 標準 )
		@param   no    テクスチャ番号
		         x     表示座標x
		         y     表示座標y
		         cutx  切り出しx
		         cuty  切り出しy
		         sizex 切り出しxサイズ
		         sizey 切り出しyサイズ
		         cenx  回転中心x
		         ceny  回転中心y
		         zoomx 拡大率_x（100で等倍）
		         zoomy 拡大率_y（100で等倍）
		         turn  回転角（0～359）
		         pri   プライオリティ
		         flg   描画状態（0=alpha 4096=加算）
	------------------------------------------------------------**/
	void SprReq(int no,int x,int y,
                               int cutx,int cuty,
                               int sizex,int sizey,
                               int cenx,int ceny,
	                           int zoomx,int zoomy,
	                           int turn,int pri,int flg) {

		// Draws the texture with handle no at full white. A cutx of -1 selects the whole texture.
		// Zoom values are percentages, so 150 becomes a scale of 1.5.
		Color col;
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		// The offset is applied before the no == -1 check, but a handle of -1 still draws nothing.
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		
		if (no != -1) {
			if (cutx == -1) {	// 切り出し座標が指定されていない場合は全体を切り出し
				cutx = 0;
				cuty = 0;
				sizex = tex_getWidth(no);
				sizey = tex_getHeight(no);
			}
			if (draw_cut_bai_flg != 0) {
				cutx *= 2;
				cuty *= 2;
				sizex *= 2;
				sizey *= 2;
				cenx *= 2;
				ceny *= 2;
			}
			col = new Color((float)1.0f, (float)1.0f, (float)1.0f, (float)1.0f);

			drawImage(no, x, y, cutx, cuty, sizex, sizey, zoomx / 100.0f, zoomy / 100.0f, 0, 0, 0, col, col, col, col, 0, shared_data.sprite_hanten_flg);
		}
	}

	/// <summary>
	/// Draws like SprReq but adds rotation about the cut centre and a tint or blend chosen from
	/// flg, alpha and rgb_alpha. Both alpha and rgb_alpha use 100 to mean unchanged.
	/// </summary>
	void SprReqSub(int no,int x,int y
	                          ,int cutx,int cuty
	                          ,int sizex,int sizey
	                          ,int cenx,int ceny
	                          ,int zoomx,int zoomy
	                          ,int turn,int pri,int flg,int alpha, int rgb_alpha) {
		Color col;
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		
		if (no != -1) {
			if (cutx == -1) {	// 切り出し座標が指定されていない場合は全体を切り出し
				cutx = 0;
				cuty = 0;
				sizex = tex_getWidth(no);
				sizey = tex_getHeight(no);
			}
			if (draw_cut_bai_flg != 0) {
				cutx *= 2;
				cuty *= 2;
				sizex *= 2;
				sizey *= 2;
				cenx *= 2;
				ceny *= 2;
			}
			float c_a = 1.0f;
			float c_r, c_g, c_b;
			c_r = c_g = c_b = 1.0f;
			// The branches are exclusive, so a non-100 alpha wins: opacity becomes alpha/100 (40
			// gives 0.4) and flg passes through unchanged. Only with alpha at 100 is flg 4096
			// remapped to KEY_DIR_4. Otherwise, flg 8192 or a non-100 rgb_alpha darkens the
			// colour: 0.3 when rgb_alpha is 100, else rgb_alpha/100 (50 gives 0.5). Any other case
			// forces flg to 0.
			if (alpha != 100) {
				c_a = (float)alpha/(float)100;
			} else if (flg == 4096) {
				flg = KEY_DIR_4;
			} else if ((flg == 8192) || (rgb_alpha != 100)) {
				if (rgb_alpha == 100) {
					c_r = c_g = c_b = 0.3f;
				} else {
					c_r = c_g = c_b = (float)rgb_alpha/(float)100;
				}
			} else {
				flg = 0;
			}
			
			col = new Color(c_b, c_g, c_r, c_a);

			// The rotation pivot is half the cut size, measured after any doubling.
			drawImage(no, x, y, cutx, cuty, sizex, sizey, zoomx / 100.0f, zoomy / 100.0f, turn, sizex/2, sizey/2, col, col, col, col, flg, shared_data.sprite_hanten_flg);
		}
	}

	/// <summary>
	/// Behaves the same as SprReqSub, except zoomx and zoomy are passed straight through as scale
	/// factors, where 1.0 is the original size.
	/// </summary>
	void SprReqSubF(int no,int x,int y
	                          ,int cutx,int cuty
	                          ,int sizex,int sizey
	                          ,int cenx,int ceny
	                          ,float zoomx,float zoomy
	                          ,int turn,int pri,int flg,int alpha, int rgb_alpha) {
		Color col;
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		
		if (no != -1) {
			if (cutx == -1) {	// 切り出し座標が指定されていない場合は全体を切り出し
				cutx = 0;
				cuty = 0;
				sizex = tex_getWidth(no);
				sizey = tex_getHeight(no);
			}
			if (draw_cut_bai_flg != 0) {
				cutx *= 2;
				cuty *= 2;
				sizex *= 2;
				sizey *= 2;
				cenx *= 2;
				ceny *= 2;
			}
			float c_a = 1.0f;
			float c_r, c_g, c_b;
			c_r = c_g = c_b = 1.0f;
			if (alpha != 100) {
				c_a = (float)alpha/(float)100;
			} else if (flg == 4096) {
				flg = KEY_DIR_4;
			} else if ((flg == 8192) || (rgb_alpha != 100)) {
				if (rgb_alpha == 100) {
					c_r = c_g = c_b = 0.3f;
				} else {
					c_r = c_g = c_b = (float)rgb_alpha/(float)100;
				}
			} else {
				flg = 0;
			}
			col = new Color(c_b, c_g, c_r, c_a);

			drawImage(no, x, y, cutx, cuty, sizex, sizey, zoomx, zoomy, turn, sizex/2, sizey/2, col, col, col, col, flg, shared_data.sprite_hanten_flg);
		}
	}

	void SprReqSubRGB(int no,int x,int y
	                          ,int cutx,int cuty
	                          ,int sizex,int sizey
	                          ,int cenx,int ceny
	                          ,float zoomx,float zoomy
	                          ,int turn,int pri,int flg,int alpha, int rgb) {
		Color col;
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		
		if (no != -1) {
			if (cutx == -1) {	// 切り出し座標が指定されていない場合は全体を切り出し
				cutx = 0;
				cuty = 0;
				sizex = tex_getWidth(no);
				sizey = tex_getHeight(no);
			}
			if (draw_cut_bai_flg != 0) {
				cutx *= 2;
				cuty *= 2;
				sizex *= 2;
				sizey *= 2;
				cenx *= 2;
				ceny *= 2;
			}
			float c_a = 1.0f;
			float c_r, c_g, c_b;
			// rgb is packed as 0xRRGGBB; for example, 0xFF8000 gives r = 1.0, g ≈ 0.502 and b = 0.
			// This variant has no darkening branch.
			c_r = (float)((rgb>>16)&0xff)/255.0f;
			c_g = (float)((rgb>>8)&0xff)/255.0f;
			c_b = (float)((rgb>>0)&0xff)/255.0f;
			if (alpha != 100) {
				c_a = (float)alpha/(float)100;
			} else if (flg == 4096) {
				flg = KEY_DIR_4;
			} else {
				flg = 0;
			}
			col = new Color(c_r, c_g, c_b, c_a);

			drawImage(no, x, y, cutx, cuty, sizex, sizey, zoomx, zoomy, turn, sizex/2, sizey/2, col, col, col, col, flg, shared_data.sprite_hanten_flg);
		}
	}


	/// <summary>
	/// Draws like SprReqSub with two colours: col goes to the first two corner arguments of
	/// drawImage and col2 to the last two.
	/// </summary>
	void SprReqSubGrad(int no,int x,int y
	                              ,int cutx,int cuty
	                              ,int sizex,int sizey
	                              ,int cenx,int ceny
	                              ,int zoomx,int zoomy
	                              ,int turn,int pri,int flg,int alpha, int alpha2, int rgb_alpha, int rgb_alpha2) {
		Color col, col2;
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		
		if (no != -1) {
			if (cutx == -1) {	// 切り出し座標が指定されていない場合は全体を切り出し
				cutx = 0;
				cuty = 0;
				sizex = tex_getWidth(no);
				sizey = tex_getHeight(no);
			}
			if (draw_cut_bai_flg != 0) {
				cutx *= 2;
				cuty *= 2;
				sizex *= 2;
				sizey *= 2;
				cenx *= 2;
				ceny *= 2;
			}
			float c_a1 = 1.0f;
			float c_a2 = 1.0f;
			float c_r, c_g, c_b;
			float c_r2, c_g2, c_b2;
			c_r = c_g = c_b = 1.0f;
			c_r2 = c_g2 = c_b2 = 1.0f;
			// alpha2 is read only when alpha is not 100. With alpha at 100, both opacities stay 1
			// regardless of alpha2.
			if (alpha != 100) {
				c_a1 = (float)alpha/(float)100;
				c_a2 = (float)alpha2/(float)100;
			} else if (flg == 4096) {
				flg = KEY_DIR_4;
			} else if ((flg == 8192) || (rgb_alpha != 100) || (rgb_alpha2 != 100)) {
				if (rgb_alpha == 100) {
					c_r = c_g = c_b = 0.3f;
				} else {
					c_r = c_g = c_b = (float)rgb_alpha/(float)100;
				}
				if (rgb_alpha2 == 100) {
					c_r2 = c_g2 = c_b2 = 0.3f;
				} else {
					c_r2 = c_g2 = c_b2 = (float)rgb_alpha2/(float)100;
				}
			} else {
				flg = 0;
			}

			col = new Color(c_b, c_g, c_r, c_a1);
			col2 = new Color(c_b2, c_g2, c_r2, c_a2);

			drawImage(no, x, y, cutx, cuty, sizex, sizey, zoomx / 100.0f, zoomy / 100.0f, turn, sizex/2, sizey/2, col, col, col2, col2, flg, shared_data.sprite_hanten_flg);
		}
	}

	//----------------------------------------------------------------
	// 数字画像の切り取り表示
	//     引　数：描画座標、画像番号、数字
	//     戻り値：なし
	//----------------------------------------------------------------
	void IdrawImageNumCut(int num, int x, int y, int px, int py, int sx, int sy) { 
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		if (draw_cut_bai_flg != 0) {
			px *= 2;
			py *= 2;
			sx *= 2;
			sy *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		
		// 回転補正
		int turn;
		int u, v;
		turn=0;u=0;v=0;
		// The low two bits of trans_mode select a rotation in 90-degree steps, so a trans_mode of
		// 2 gives 180. Any nonzero rotation pivots on the centre of the cut.
		turn = (int)(gameLibWork.trans_mode & 3);
		if (turn != 0) {
			turn = turn * 90;
			u = sx / 2;
			v = sy / 2;
		}

		if (shared_data.all_img[num] != -1) {
			Color col = new Color((float)1.0f, (float)1.0f, (float)1.0f, (float)1.0f);

			drawImage(shared_data.all_img[num], x, y, px, py, sx, sy, 1.0f, 1.0f, turn, u, v, col, col, col, col, 0, shared_data.sprite_hanten_flg);
		}
	}

	/// <summary>
	/// Loads an image file into slot imgIdx and registers the slot's cut patterns into app.all_idx
	/// and app.all_ptn. Any exception is swallowed, so a failure can leave the slot freed or only
	/// partly registered.
	/// </summary>
	private void java_image_ptn_set_file(gameSystem.GameLib app, string file,int imgIdx,short[] ptnTbl,int ptnIdx,int pal, int cen_flg)
	{
		// リソースをロード
		int i,aj,k,tmp;
		int cidx = shared_data.cut_cen_idx;

		try {
			// 元々存在していたら開放
			Iimage_free(imgIdx);

			byte[] teni_ptn = sysFile.fread_buff(file,out tmp);

			if (teni_ptn != null) {

				// Unless pal equals KEY_ALL_WORK_IDX, the bytes of "set_" + (pal+9999) overwrite
				// the loaded data from offset KEY_DIR_29. For example, pal 1 reads "set_10000".
				if (pal != KEY_ALL_WORK_IDX) {
					// セットファイルの上書き
					string cha_ptn_name = string.Format("set_{0:D3}",pal+9999);
					byte[] pal_buff = sysFile.fread_buff(cha_ptn_name,out tmp);
					if (pal_buff != null) {
						for (int ll=0; ll < tmp; ++ll) {
							teni_ptn[KEY_DIR_29+ll] = pal_buff[ll];
						}
					}
				}

				// テクスチャを登録
				shared_data.all_img[imgIdx] = makeTexture(imgIdx, teni_ptn, (int)1);
	
				if (shared_data.all_img[imgIdx] != -1) {

					if ((ptnTbl != null) && (ptnIdx != -1)) {
						// ptnTbl holds four values per pattern (cut x, y, width, height), or six
						// when cen_flg is set. In that case the last two values are halved into
						// efe_tex_center starting at cut_cen_idx, which this method does not
						// advance. Example with cen_flg 0: ptnIdx 10 and an 8-value table set
						// all_idx[10] and all_idx[11] to imgIdx and fill all_ptn[40..47].
						if (ptnIdx < 1295) {
							i = ptnIdx;
							k = ptnIdx * 4;
							aj  = ptnTbl.Length;
							for (int ll = 0; ll < aj; ++ll) {
								if (cen_flg != 0) {
									if (ll % 6 == 0) {
										app.all_idx[i++] = (sbyte)(imgIdx);
									}
									if (ll % 6 < 4) {
										app.all_ptn[k++] = (short)(ptnTbl[ll]);
									} else {
										shared_data.efe_tex_center[cidx++] = (short)(ptnTbl[ll]/2);
									}
								} else {
									if (ll % 4 == 0) {
										app.all_idx[i++] = (sbyte)(imgIdx);
									}
									app.all_ptn[k++] = (short)(ptnTbl[ll]);
								}
							}
						}
					}
				}
			}
		} catch (System.Exception /** e */) {
		}

	}

	/// <summary>
	/// Registers patterns the same way as java_image_ptn_set_file, but builds the texture from a
	/// PNG file. It marks load type 1 so that Iimage_free later releases the slot with
	/// deleteTexture2.
	/// </summary>
	private void java_image_ptn_set_file_png(gameSystem.GameLib app, string file, int imgIdx,short[] ptnTbl,int ptnIdx,int pal, int cen_flg)
	{
		// リソースをロード
		int i,j,k;
		int cidx = shared_data.cut_cen_idx;
		try {
			// 元々存在していたら開放
			Iimage_free(imgIdx);

			shared_data.all_img[imgIdx] = makeTexture_png(imgIdx, file, (int)1);
			img_load_type[imgIdx] = 1;
	
			if (shared_data.all_img[imgIdx] != -1) {
				if ((ptnTbl != null) && (ptnIdx != -1)) {
					if (ptnIdx < 1295) {
						i = ptnIdx;
						k = ptnIdx * 4;
						j  = ptnTbl.Length;
						for (int ll = 0; ll < j; ++ll) {
							if (cen_flg != 0) {
								if (ll % 6 == 0) {
									app.all_idx[i++] = (sbyte)(imgIdx);
								}
								if (ll % 6 < 4) {
									app.all_ptn[k++] = (short)(ptnTbl[ll]);
								} else {
									shared_data.efe_tex_center[cidx++] = (short)(ptnTbl[ll]/2);
								}
							} else {
								if (ll % 4 == 0) {
									app.all_idx[i++] = (sbyte)(imgIdx);
								}
								app.all_ptn[k++] = (short)(ptnTbl[ll]);
							}
						}
					}
				}
			}
		} catch (System.Exception /** e */) {
		}

	}

	void vib_set()
	{
		gameLibWork.vib_cnt = 1;
	}


	private void java_effect_data_set(int mode) {
		effect_data_set(Glb.Wk.game_system.gameLibWork, mode);
	}

	private bool drawAtPointMapBuff_Write_id_init()
	{
		return(true);
	}

	private void drawAtPointMapBuff_Write_id_end()
	{
	}

	void SprReqSort (int st, int ed) {
	}

	void SprReqTrans(int st, int ed, int mode) {
	}

	void set_glLight(int mode) {
	}

	/// <summary>
	/// Pads str with spaces to width keta % 10. A keta of 10 or more pads on the right, otherwise
	/// on the left; for example, ("ab", 5) gives "   ab" and ("ab", 15) gives "ab   ". Longer
	/// strings are returned unchanged.
	/// </summary>
	private string StrKeta(gameSystem.GameLib app, string str, int keta)
	{
		int i;
		int num = 0;

		if ((keta >= 10)) {
			num = 1;
			keta %= 10;
		}
		for (i = (int)str.Length; i < keta; i++) {
			if (num != 0) {
				str += " ";
			} else {
				str = " " + str;
			}
		}
		return str;
	}

	/// <summary>
	/// Formats num to width keta % 10. Below 10, it adds num_keta_tbl[keta] and drops the first
	/// character of the resulting string. A negative number is made positive, loses one width
	/// place, and has that first character replaced with "-". At 10 or more, it prepends nums and
	/// keeps the characters from index 9 - keta onward.
	/// </summary>
	private string NumKeta(gameSystem.GameLib app, int num, int keta)
	{
		int flg = 0;
		if (keta >= 10) {
			flg = 1;
			keta %= 10;
		}
		string rt;
		if (flg == 0) {
			if (num < 0) {
				num *= -1;
				keta--;
				rt = "" + (num + num_keta_tbl[keta]);
				rt = "-" + rt.Substring(1);
			} else {
				rt = "" + (num + num_keta_tbl[keta]);
				if (keta != 0) {
					rt = rt.Substring(1);
				}
			}
		} else {
			if (num < 0) {
				keta--;
			}
			rt = nums + num;
			rt = rt.Substring(9 - keta);
		}

		return rt;
	}

	private void key_make(gameSystem.GameLib app)
	{
	}

	/// <summary>
	/// Applies the same doubling and offset as _drawString.
	/// </summary>
	void drawString(string str, int x, int y, int pri, int buff_mode)
	{
		if (draw_pos_bai_flg != 0) {
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;

		drawString(str, x, y);
	}

	// フォントをテーブルに設定
	public void image_set_tbl(int idx)
	{
		// Font textures occupy texture slots 59 + idx. For idx 7, the file name gets "1" or "2"
		// appended, alternating every ten seconds of the clock: second 25 gives 25/10 = 2, 2 % 2 =
		// 0, plus 1, so "1".
		string file = texture_tbl[idx];
		if (idx == 7) {
			file += ((System.DateTime.Now.Second / 10) % 2 + 1);
		}
		shared_data.sys_tex_font[idx] = makeTexture(59+idx,file+".png",1);
	}


	private void app_image_load() {
		// Loads font entries 0 to 6.
		for (int ll = 0; ll < 7; ++ll) {
			image_set_tbl(ll);
		}
	}

	private void app_image_delate(gameSystem.GameLib app)
	{
		// フォント
		for (int ll = 0; ll < 7; ++ll) {
			// The loop frees the same seven entries that app_image_load creates and marks each one
			// -1.
			deleteTexture(shared_data.sys_tex_font[ll]);
			shared_data.sys_tex_font[ll] = -1;
			GSYS.res_unload_req_flg = 1;
		}
	}

	/// <summary>
	/// Scans texture slots 59 to 197 for the first one whose tex_tbl entry is null and builds font
	/// texture idx there. It returns -1 when every slot is taken.
	/// </summary>
	private int FontReq(int idx) {
		int rt = -1;
		int ll;
		for (ll = 59; ll < 198; ++ll) {
			if (tex_tbl[ll] == null) {
				break;
			}
		}
		if (ll < 198) {
			rt = makeTexture(ll, texture_tbl[idx], 1);
		}
		return(rt);
	}

	private void FontFree(int no) {
	
		deleteTexture(no);

	}

	private void effect_data_set(gameSystem.GameLib app, int mode) {
		string wok_name;
		
		// The table has one entry, so mode must be 0; it yields the file name "set1_9999".
		int[] eff_filename_tbl = new int[1]{
			9999,
		};
		
		wok_name = string.Format("set1_{0:D3}",eff_filename_tbl[mode]);
		
		// Reads up to 512 KB into app.any_buff. The effect buffer is then reset before the data is
		// parsed from offset 0.
		file_read(wok_name, app.any_buff, 0, 1024*512);

		efe_buff_reset();
		readb_efe_data(app.any_buff, 0, 0);
	}

	void drawTex3D_old(gameSystem.GameLib _p_app,int img_idx
	                                          ,int x,int y,int z
	                                          ,int alpha_flg,int size
	                                          ,int ang,int hanten,int pri) {
		
		// Of the parameters, only size (used as both zoom percentages), alpha_flg, hanten and ang
		// reach the draw.
		int i = img_idx * 4;
		int cid = _p_app.all_idx[img_idx];
		
		int zoomx = 100;
		int rev = 0;
		// alpha_flg 1 is passed as draw_ptn_sub2's alpha argument, which gives 50% opacity.
		// alpha_flg 2 passes flg 4096, which SprReqSub remaps to KEY_DIR_4 because alpha stays
		// 100.
		if (alpha_flg == 1) {
			zoomx = 50;
		}
		if (alpha_flg == 2) {
			rev = 4096;
		}
		if (hanten != 0) {
			shared_data.sprite_hanten_flg = 1;
		}
		// ブレス表示
		draw_ptn_sub2(_p_app,img_idx,x,y,size,size,rev,zoomx,100,0,0,0,0,ang,pri);
		// The mirror flag is cleared to 0 after the draw, not restored to its previous value.
		if (hanten != 0) {
			shared_data.sprite_hanten_flg = 0;
		}
	}



	/// <summary>
	/// Draws pattern ptn as registered by the pattern loaders. all_idx[ptn] names the image slot,
	/// and all_ptn[ptn*4 .. ptn*4+3] gives the cut rectangle, each value shifted by ofx, ofy, ofw
	/// and ofh. Nothing is drawn if that slot is empty.
	/// </summary>
	void draw_ptn_sub2(gameSystem.GameLib _p_app, int ptn,int x,int y,int zoomx,int zoomy,int flg, int alpha, int rgb_alpha,int ofx,int ofy,int ofw,int ofh,int deg,int pri) {
		int ptn_fi;
		int ofs,cut_x,cut_y,cut_w,cut_h;
		int sz = _p_app.all_idx[ptn];
		
		if (shared_data.all_img[sz] != -1) {
			ptn_fi = 1;
			ofs = ptn * 4;
			cut_x = _p_app.all_ptn[ofs] + ofx;
			cut_y = _p_app.all_ptn[ofs + 1] + ofy;
			cut_w = _p_app.all_ptn[ofs + 2] + ofw;
			cut_h = _p_app.all_ptn[ofs + 3] + ofh;
			
			SprReqSub(shared_data.all_img[sz],
                            x, y,
                            cut_x, cut_y, cut_w, cut_h,
                            0, 0,
                            zoomx * ptn_fi, zoomy * ptn_fi,
                            deg, pri, flg,alpha,rgb_alpha);
		}
	}


	void fillRectHalfAng(int x,int y,int z,int wh,int ht,int color,int ang) {
		// alpha_mode 0 maps to mode 1 and 1 to mode 2; every other value uses mode 3.
		if (shared_data.alpha_mode == 0) {
			fillRectPolyAng(x,y,z,wh,ht,color,1,ang);
		} else if (shared_data.alpha_mode == 1) {
			fillRectPolyAng(x,y,z,wh,ht,color,2,ang);
		} else {
			fillRectPolyAng(x,y,z,wh,ht,color,3,ang);
		}
	}
}
