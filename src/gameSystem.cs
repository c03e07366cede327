/*
 * Turns touch points into virtual-button input: buttons are rectangles registered in
 * sys_button_key, and touch down, move and up events hit-test those rectangles. Each hit notifies
 * the button's handler (chosen by sys_key_proc) with ON, MOVE or OFF and sets bits in two
 * alternating on/off bitmask buffers. sys_key_ctrl merges those buffers into one input mask, and
 * sys_key_ctrl_end, which needs the end_off_key that sys_key_ctrl computes, then removes taps that
 * were both pressed and released. sys_key_req_sub registers, clips, flags and releases rectangles.
 * The tilt helpers reset sensor work, turn an accelerometer vector into angles from 0 to 359
 * degrees and give the shortest difference between two angles.
 */
using UnityEngine;

public partial class gameSystem {
	/// <summary>
	/// Marks every simultaneous-touch slot free (column 0 set to -1), clears the touch counter and
	/// the pressed-and-released mask, and resets the four flick trackers to having no start point.
	/// </summary>
	public void touch_ctrl_init()
	{
		//	同時タッチワークの初期化
		for (int f=0;f<TOUCH_CTRL_MAX;f++) {
			touch_posi_work[f,0] = -1;
		}
		touch_time	= 0;
		end_off_key	= 0;
		for (int a=0;a<4;a++) {
			flick_start_x[a]    = -1;
			flick_start_y[a]    = -1;
			flick_time[a]       = 0;
		}
	}

	/// <summary>
	/// Returns the first registered slot whose rectangle contains the point, edges included, or -1;
	/// column 0 of -1 marks an unregistered slot. Example: x=100 and width 50 accept xw from 100 to
	/// 150.
	/// </summary>
	public int touch_posi_key_chk(int xw,int yw)
	{
		for (int f=0;f<KEY_ALL_WORK_IDX;f++) {
			if (sys_button_key[f,0] != -1 && sys_button_key[f,0] <= xw && xw <= sys_button_key[f,0] + sys_button_key[f,2] && sys_button_key[f,1] <= yw && yw <= sys_button_key[f,1] + sys_button_key[f,3]) {
				return(f);
			}
		}
		return(-1);
	}

	/// <summary>
	/// Picks the touch slot used to index last_sys_key_buff, sys_buton_old_posi and
	/// touch_posi_work: 0 when the point's first hit is the KEY_DIR_MOVE button, otherwise 1.
	/// </summary>
	public int touch_posi_idx_chk(int x,int y,int mode)
	{
		int key=touch_posi_key_chk(x,y);
		if(key==KEY_DIR_MOVE){
			return (0);
		}
		return (1);
	}

	public void touch_posi_idx_free(int idx)
	{
		// Column 4 is what sys_key_button_move reads as the button this slot last held, so freeing
		// the slot also forgets that button.
		touch_posi_work[idx,0] = -1;
		touch_posi_work[idx,1] = -1;
		touch_posi_work[idx,2] = -1;
		touch_posi_work[idx,3] = -1;
		touch_posi_work[idx,4] = -1;
	}

	public int touch_posi_ctrl()
	{
		int w;

		// Returns 0 only when sys_key_old_cnt was zero on this call and on the one before, and it
		// saves the count for the next comparison.
		w = 1;
		//次の条件の時リセット
		if (sys_key_old_cnt_w == 0 && sys_key_old_cnt == 0) w = 0;
		sys_key_old_cnt_w = sys_key_old_cnt;

		touch_time++;
		return(w);
	
	}

	public int sys_key_buff_idx_chg()
	{
		// Returns the current buffer index and flips it between 0 and 1, so 0 returns 0 and leaves
		// 1.
		int i = (int)sys_key_buff_idx;
		sys_key_buff_idx = (sys_key_buff_idx+1)&1;
		return i;
	}


	public int chk_key_req_ana(){
		if (sys_button_key[KEY_DIR_MOVE, 0] != -1) {
			return(1);
		}
		return(0);
	}

	/*
	※	キー状態の処理	外部から呼ぶ

	***INPUT/OUTPUT
	OUT u32	return	INの有無
	******
*/
	public long	sys_key_ctrl(int idx)
	{
		int	i;

		//	ポーズによる処理の時リセット
		if (touch_posi_ctrl()==0) {
			// After two idle checks in a row, the analog direction state and both on-buffers are
			// cleared, so no stale press survives a pause.
			shared_data.analog_key_dir_flg = 0;
			shared_data.analog_key_dir_flg_old = 0;
			shared_data.analog_key_dir_idx_old = 0;

			for (i=0;i<2;i++) {
				sys_on_key_buff[i] =0;
			}
		}

		// A bit pressed in either buffer counts as pressed, and a bit released in either counts as
		// released.
		long	in_data = 0;
		long	off_data = 0;
		for (i=0;i<2;i++) {
			in_data |= sys_on_key_buff[i];
			off_data |= sys_off_key_buff[i];
		}
		//	押され離された
		end_off_key = (in_data&off_data);

		//	キーの補正を行います
		//	離されていてON
		off_data &= ~end_off_key;
		//	離されたとON
		in_data &= ~off_data;

		// Trace for in=0b011 and off=0b110: end_off_key=0b010, off becomes 0b100 and in stays
		// 0b011. The 2 bit is still reported now and is removed later by sys_key_ctrl_end. The 4
		// bit is dropped from the on-buffers here, and the off-buffers are emptied for the next
		// events.
		for (i=0;i<2;i++) {
			sys_on_key_buff[i] &= ~off_data;
			sys_off_key_buff[i] = 0;
		}

		//	キーの受付を行うまでのウェイトからのチェック
		if (shared_data.sys_key_req_wait>0 || GSYS.gplay_dialog_put_flg>0) {	
			// The buffers have already been corrected above. While a wait is pending or a dialog
			// is up, the wait counts down (never below 0) and -1 is returned in place of the mask.
			shared_data.sys_key_req_wait--;
			if (shared_data.sys_key_req_wait<0) shared_data.sys_key_req_wait = 0;
			return(-1);
		}

		return (in_data);
	}

	public void sys_key_ctrl_end()
	{
		// A tap that went down and up between two sys_key_ctrl calls is reported by one call and
		// then cleared here.
		for (int i=0;i<2;i++){
			sys_on_key_buff[i] &= ~end_off_key;
		}
	}

	public void sys_key_work_init()
	{
		// Mode 1 also calls sys_key_req_num_tag(-1,0) and the two check_dim_key init routines.
		sys_key_work_init_sub(1);
	}

	public void sys_key_work_init_sub(int mode){
		touch_ctrl_init();

		//	リセット
		sys_on_key_buff[(0)] = 0;
		// Off-buffers start at -1, with every bit set, so the next sys_key_ctrl clears every on
		// bit and reports no key.
		sys_off_key_buff[(0)] = -1;
		sys_on_key_buff[(1)] = 0;
		sys_off_key_buff[(1)] = -1;
		last_sys_key_buff[0] = 0;
		last_sys_key_buff[1] = 0;
		sys_key_buff_idx      = 0;
		not_game_pad_time     = 4;

		//	ボタンのワークのリセット
		for (int i=0;i<KEY_ALL_WORK_IDX;i++){
			int a;
			for (a=0;a<8;a++) {
				// Column 0 set to -1 unregisters the slot for every hit test.
				sys_button_key[i,a] = -1;
			}
			sys_key_ana[i,0] = 0;
			sys_key_ana[i,1] = 0;
			for (a=0;a<3;a++) {
				for (int f=0;f<2;f++) {
					sys_button_set_move[i,a,f] = -1;
				}
			}
			sys_key_proc[i] = 0;
			sys_key_draw_proc[i] = 0;
			sys_button_set_idx[i] = -1;

			// KEY_DIR_0 is also used as a column index; sys_key_req_sub stores the request number
			// there.
			sys_button_key[i,KEY_DIR_0] = -1;
		}

		if (mode != 0) {
			sys_key_req_num_tag(-1,0);

			check_dim_key_init();
			check_dim_key_csr_init();
		}
	}

	//	パッド関係の初期化
	public void sys_key_init(int sx,int sy)
	{
		dim_key_work_init();
		icade_init();

		touch_ctrl_init();

		// touch_ctrl_init runs here and again inside sys_key_work_init. The tilt call stores 11
		// and 9 as _key_asobix and _key_asobiy.
		SysScreenSizeX = sx;
		SysScreenSizeY = sy;

		//	キーのワークの初期化
		sys_key_work_init();
		sys_key_spd_x		= sys_key_spd_y = 0;

		sys_katamuki_init(11,9);
	}
	
	//	キーの常時描画処理を行います
	public void sys_key_all_draw_proc()
	{
		for (int i=0;i<KEY_ALL_WORK_IDX;i++) {
			switch (sys_key_draw_proc[i]) {
			case 0:
				break;
			case 1:
				break;
			case 2:
				break;
			}
		}
	}

	/*
	※	キーのワークを受付ける

	***INPUT/OUTPUT
	IN key_dir		パッドの方向キー
	IN x			表示X座標
	IN y			表示Y座標
	IN szx			X方向最大(表示X座標から何ドット分に表示するか)
	IN szy			Y方向最大(表示Y座標から何ドット分に表示するか)
	IN draw_prog	表示の描画関数ID
	IN proc_prog	パッド処理の関数ID
	***********************************************
*/
	public void sys_key_req(int key_dir,int x,int y,int szx,int szy,int draw_prog,int proc_prog)
	{
		if (shared_data.sys_key_req_hosei_flg != 0) {
			int m=USER_KEY_BUTTON_MAX;
			// With the flag set, a button smaller than USER_KEY_BUTTON_MAX on an axis is grown to
			// that size around its centre. With a limit of 80, x=100 and szx=40 become x=80 and
			// szx=80. Sizes of 0 or -1, as in a release, stay unchanged.
			if (szx>0 && szx<m) {
				x -= (m-szx)/2;
				szx = m;
			}
			if (szy>0 && szy<m) {
				y -= (m-szy)/2;
				szy = m;
			}
		}
		sys_key_req_sub(key_dir,x,y,szx,szy,0,0,draw_prog,proc_prog);
	}

	public void sys_key_reqS(int key_dir,int x,int y,int szx,int szy,int draw_prog,int proc_prog)
	{
		// Doubles every coordinate and size, so (10,20,30,40) becomes (20,40,60,80).
		sys_key_req(key_dir,x*2,y*2,szx*2,szy*2,draw_prog,proc_prog);
	}

	//	アナログキーを指定する時は、OFFSET POSIが判定されません。
	public void sys_key_req_ana(int key_dir,int x,int y,int szx,int szy,int ana_x,int ana_y,int draw_prog,int proc_prog)
	{
		// Skips the size enlargement and keeps ana_x/ana_y in sys_key_ana for the slot.
		sys_key_req_sub(key_dir,x,y,szx,szy,ana_x,ana_y,draw_prog,proc_prog);
	}

	public void sys_key_req_sub(int key_dir,int x,int y,int szx,int szy,int ana_x,int ana_y,int draw_prog,int proc_prog)
	{
		// A negative key_dir applies the call to all KEY_DIR_MAX slots, and a non-negative one
		// applies it to one slot. Passing -1 for all of x, y, szx and szy releases a slot; any
		// other rectangle is offset by draw_ofx/draw_ofy and registered.
		int a,i,end;
		int x1,y1,ws,hs;
		int ana_x1,ana_y1;

		// Keeps the inputs, because each loop pass clips x, y and sizes and must start again from
		// these values.
		x1 = x;
		y1 = y;
		ws = szx;
		hs = szy;
		ana_x1 = ana_x;
		ana_y1 = ana_y;

		//　指定がマイナスの時は範囲を指定します
		if (key_dir<0) {
			i = 0;
			end = KEY_DIR_MAX;
			switch (key_dir){
			case -5:		//	パッドの解除をしない	APIコールバック時専用
			case -1:		//	パッドの解除	
				break;	
			case -2:		//	パッドの解除要求	
				// -2 only flags every slot for release and leaves the rectangles as they are.
				for (;i<end;i++) {
					sys_req_release_req[i] = 1;
				}
				return;
			case -3:		//	パッドの解除実行		
				// -3 releases each flagged slot by calling sys_key_req with -1 sizes, which comes
				// back here with that one index and clears the flag.
				for (;i<end;i++) {
					if (sys_req_release_req[i] != 0) {
						sys_key_req(i,-1,-1,-1,-1,0,0);
						sys_req_release_req[i] = 0;
					}
				}
				return;
			}
		} else {
			if (x != -1 || y != -1 || szx != -1 || szy != -1) {
				x += (int)draw_ofx;
				y += (int)draw_ofy;
			}
			x1 = x;
			y1 = y;
			i = key_dir;
			end = key_dir+1;
		}

		//　指定がマイナスでない時はパッドの解除又は、タッチの解除から
		for (;i<end;i++) {
			int tx,ty;
			tx = ty = 0;
			//　指定がマイナスでない時は設定とパッドの解除
			x = x1;
			y = y1;
			szx = ws;
			szy = hs;
			ana_x = ana_x1;
			ana_y = ana_y1;

			//	解除要求を取り消す
			sys_req_release_req[i] = 0;

			a = 0;
			//	初めて設定される場合又はパッドの開放時は、初めから解除と同じ処理を行います
			if (sys_button_key[i,0] == -1) {
				// A slot that was unregistered gets its set state reset to -1 further down.
				a = 1;
			}
			//	画面をピッタリ覆う設定でない場合はY座標はマイナスに根本で補正されるのでここで再修正を行います
			if (x != -1 || y != -1 || szx != -1 || szy != -1) {
				// Clips to the left edge -screen_ofx and the top 0, shrinking the size by the
				// overhang and keeping it in tx/ty. With screen_ofx 0, x=-10 and szx=50 become x=0
				// and szx=40, and column 8 holds 10.
				if (x < -screen_ofx) {
					szx += x-(-screen_ofx);
					tx = x-(-screen_ofx);
					x = -screen_ofx;
				}
				if (y < 0) {
					szy += y;
					ty = y;
					y = 0;
				}
			} else {
				//　解除時はｍｏｖｅキーも
				if (i >= KEY_DIR_ANA_ALL && i <= KEY_DIR_ANA_ALL4) {
					int idx = i-KEY_DIR_ANA_ALL;
					gameWork.analog_gage_x         = 0;
					shared_data.analog_gage_y         = 0;
					shared_data.analog_gage_x_w[idx]  = 0;
					shared_data.analog_gage_y_w[idx]  = 0;
					sys_button_set_move[i,2,0]   = -1;
					sys_button_set_move[i,2,1]   = -1;
				} else if (i == KEY_DIR_MOVE) {
					shared_data.analog_key_dir_flg     = 0;
					shared_data.analog_key_dir_flg_old = 0;
					shared_data.analog_key_dir_idx_old = 0;
				} 
				if (key_dir != -5) {
					// Marks the key released and not pressed in both buffers, so the next
					// sys_key_ctrl drops it. -5 leaves the buffers alone.
					sys_off_key_buff[(0)] |=   key_idx_flg_tbl[i];
					sys_off_key_buff[(1)] |=   key_idx_flg_tbl[i];
					sys_on_key_buff [(0)] &= ~(key_idx_flg_tbl[i]);
					sys_on_key_buff [(1)] &= ~(key_idx_flg_tbl[i]);
				}
			}
			// Columns 4–9 keep the clipped rectangle and its overhang. Columns 0–3 are the
			// rectangle that every hit test reads.
			sys_button_key[i,(4)]	= x;  
			sys_button_key[i,(5)]	= y;  
			sys_button_key[i,(6)]	= szx;  
			sys_button_key[i,(7)]	= szy;  
			sys_button_key[i,(8)]	= -tx;  
			sys_button_key[i,(9)]	= -ty;  

			sys_button_key[i,(0)]	= x;  
			sys_button_key[i,(1)]	= y;  
			sys_key_ana[i,0] = ana_x;  
			sys_key_ana[i,1] = ana_y;  
			sys_button_key[i,(2)]	= szx;  
			sys_button_key[i,(3)]	= szy;  
			if (a != 0) {
				sys_button_set_idx[i] = -1;
			}
			sys_key_proc[i] = proc_prog;
			sys_key_draw_proc[i] = draw_prog;  

			// Column 11 keeps the key_dir that was requested, which may be a negative range code.
			sys_button_key[i,11]	=  key_dir;  
			sys_button_key[i,KEY_DIR_0]	=  sys_key_req_num;  
			sys_button_key[i,KEY_DIR_1]	=  sys_key_req_tag;  
			sys_button_key[i,14]	=  2;  
		}
		sys_key_req_num_tag(-1,0);
	}

	//	キーの処理中にパッドを外した時に
	public void sys_key_req_init()
	{
		// Sends OFF to each registered slot's handler (1 menu, 2 normal, 3 analog) and clears the
		// buffers and the wait, but keeps the rectangles registered.
		touch_ctrl_init();

		for (int i=0;i<KEY_ALL_WORK_IDX;i++) {
			if (sys_button_key[i,0] == -1) {
				continue;
			}
			switch (sys_key_proc[i]) {
			case 0:
				break;
			case 1:
				key_on_proc_menu(i,SYS_KEY_BUTTON_OFF);
				break;
			case 2:
				key_on_proc(i,SYS_KEY_BUTTON_OFF);
				break;
			case 3:
				key_on_proc_ana(i,SYS_KEY_BUTTON_OFF);
				break;
			}
		}
		sys_on_key_buff [(0)] = 0;
		sys_off_key_buff[(0)] = -1;
		sys_on_key_buff [(1)] = 0;
		sys_off_key_buff[(1)] = -1;
		last_sys_key_buff[0]  = 0;
		last_sys_key_buff[1]  = 0; 

		shared_data.sys_key_req_wait = 0;
	}

	/*
	※	キーのワークを解除する

	***INPUT/OUTPUT
	IN key_dir		パッドの方向キー
	******
*/
	public void sys_key_release(int key_dir)
	{
		int i;

		// Unregisters one slot directly. Unlike a release through sys_key_req_sub, it leaves the
		// key buffers and sys_key_ana as they are. Indexes out of range are ignored.
		i = key_dir;
		if (i >= 0 && i<KEY_ALL_WORK_IDX) {
			int n;
			for (n=0;n<8;n++) {
				sys_button_key[i,n] = -1;
			}
			for (n=0;n<3;n++) {
				for (int f=0;f<2;f++) {
					sys_button_set_move[i,n,f] = -1;
				}
			}
			sys_key_proc[i] = 0;
		}
	}

/*
※	押したボタンの処理受付

***INPUT/OUTPUT
IN	x,y		押した位置
IN	mode	0	受付なし
			1	受付あり
******
*/
	public void sys_key_button_on(int x,int y,int mode)
	{
		int i,xw,yw;

		int pos_idx= touch_posi_idx_chk(x,y,mode);
		if (pos_idx == -1) {
			return;
		}

		//	キーの受付を行うまでのウェイトからのチェック
		if (shared_data.sys_key_req_wait != 0) {
			return;
		}

		//	ダイアログ表示中なら無視
		if (GSYS.gplay_dialog_put_flg > 0) {
			return;
		}

		xw = x;
		yw = y;
		if (pos_idx != -1) {
			if (mode != 0) {
				// Records the touch point for the slot and clears the button it holds until a hit
				// below sets it.
				sys_buton_old_posi[pos_idx,0] = xw;
				sys_buton_old_posi[pos_idx,1] = yw;
				sys_buton_old_posi[pos_idx,2] = -1;
				if (icade_btn_on_cnt>2) {
					icade_btn_on_cnt = 2;
				}
			}
			// With mode set, only the first containing button is pressed. Its start point goes in
			// move row 0 and its last point is cleared. Row 2 is set only if the button is not
			// already set. Its handler gets ON, its off bits are cleared in both buffers, and its
			// on bit is set in the current one. With mode 0, every containing button is only added
			// to in_key_work.
			for (i=0;i<KEY_ALL_WORK_IDX;i++) {
				if (sys_button_key[i,0] != -1 && sys_button_key[i,0] <= xw && xw <= sys_button_key[i,0] + sys_button_key[i,2] && sys_button_key[i,1] <= yw && yw <= sys_button_key[i,1] + sys_button_key[i,3]) {
					if (mode != 0) {
						sys_buton_old_posi[pos_idx,2] = i;
						sys_button_set_move[i,0,0] = x;
						sys_button_set_move[i,0,1] = y;
						sys_button_set_move[i,1,0] = -1;
						sys_button_set_move[i,1,1] = -1;
						if (sys_button_set_idx[i] == -1) {
							sys_button_set_move[i,2,0] = x;
							sys_button_set_move[i,2,1] = y;
						}
						switch (sys_key_proc[i]) {
						case 0:
							break;
						case 1:
							key_on_proc_menu(i,SYS_KEY_BUTTON_ON);
							break;
						case 2:
							key_on_proc(i,SYS_KEY_BUTTON_ON);
							break;
						case 3:
							key_on_proc_ana(i,SYS_KEY_BUTTON_ON);
							break;
						}

						sys_off_key_buff[(int)sys_key_buff_idx]	&= ~(key_idx_flg_tbl[i]);
						sys_off_key_buff[(int)((sys_key_buff_idx+1)&1)] &= ~(key_idx_flg_tbl[i]);
						sys_on_key_buff [(int)sys_key_buff_idx]	|=   key_idx_flg_tbl[i];
						last_sys_key_buff[pos_idx] = key_idx_flg_tbl[i];
						sys_button_set_idx[i]= SYS_KEY_BUTTON_ON;
						break;
					}
					else {
						in_key_work |= key_idx_flg_tbl[i];
					}
				}
			}
		}
	}

	/*
	※	移動したボタンの処理

	***INPUT/OUTPUT
	IN	x,y		押した位置
	IN	mode	0	受付なし
			1	受付あり
	******
*/
	public void sys_key_button_move(int x,int y,int mode)
	{
		int i,xw,yw;
		int old_idx;
		int i2;

		int pos_idx= touch_posi_idx_chk(x,y,mode);
		if (pos_idx == -1) {
			return;
		}

		//	キーの受付を行うまでのウェイトからのチェック
		if (shared_data.sys_key_req_wait != 0) {
			return;
		}

		//	ダイアログ表示中なら無視
		if (GSYS.gplay_dialog_put_flg > 0) {
			return;
		}

		xw = x;
		yw = y;

		// Finds the first button under the finger; i ends at KEY_ALL_WORK_IDX when there is none.
		for (i=0;i<KEY_ALL_WORK_IDX;i++) {
			if (sys_button_key[i,0] != -1 && sys_button_key[i,0] <= xw && xw <= sys_button_key[i,0] + sys_button_key[i,2] && sys_button_key[i,1] <= yw && yw <= sys_button_key[i,1] + sys_button_key[i,3]) {
				break;
			}
		}
		old_idx = -1;
		if (i == KEY_ALL_WORK_IDX) {
			i = -1;
			// With no hit, the slot's previous button comes from touch_posi_work column 4. The
			// scan below runs only when that is -1.
			old_idx = (int)touch_posi_work[pos_idx,4];
			if (old_idx != KEY_DIR_MOVE && old_idx == -1) {
				int xs;
				int ys;
				//	方向キーに２つかぶっている時の対策
				for (i2=0;i2<KEY_ALL_WORK_IDX;i2++) {
					if (sys_button_key[i2,0] != -1) {
						xs = ys = 0;
						if (xw < sys_button_key[i2,0]) {
							xs = (int)(sys_button_key[i2,0] - xw);
						}
						else if (xw > sys_button_key[i2,0] + sys_button_key[i2,2]) {
							xs = (int)(xw - (sys_button_key[i2,0] + sys_button_key[i2,2]));
						}
						if (yw < sys_button_key[i2,1]) {
							ys = (int)(sys_button_key[i2,1] - yw);
						}
						else if (yw > sys_button_key[i2,1] + sys_button_key[i2,3]) {
							ys = (int)(yw - (sys_button_key[i2,1] + sys_button_key[i2,3]));
						}
						if (xs < 320 && ys < 320) {
							sys_button_set_move[i2,1,0] = x;
							sys_button_set_move[i2,1,1] = y;
							sys_button_set_move[i2,2,0] = x;
							sys_button_set_move[i2,2,1] = y;

							switch (sys_key_proc[i2]) {
							case 0:
								break;
							case 1:
								key_on_proc_menu(i2,SYS_KEY_BUTTON_OFF);
								break;
							case 2:
								key_on_proc(i2,SYS_KEY_BUTTON_OFF);
								break;
							case 3:
								key_on_proc_ana(i2,SYS_KEY_BUTTON_OFF);
								break;
							}
							// The OFF bit also covers the flag this slot last pressed, so a key
							// the finger slid away from is released too.
							sys_off_key_buff [(int)sys_key_buff_idx] |= key_idx_flg_tbl[i2] | last_sys_key_buff[pos_idx];
							last_sys_key_buff[pos_idx] = 0;
							sys_button_set_idx[i2]= -1;
							sys_buton_old_posi[pos_idx,2] = -1;
						}
					}
				}
			}
		} else {
			// A previous button counts only when it differs from the one now under the finger.
			if (touch_posi_work[pos_idx,4] != i) {
				old_idx = (int)touch_posi_work[pos_idx,4];
			}
		}
		// A previous KEY_DIR_MOVE is not released. The finger is still treated as on it, and the
		// containment check below decides whether it gets a MOVE.
		if (old_idx == KEY_DIR_MOVE) {
			old_idx = -1;
			i = KEY_DIR_MOVE;
		}

		sys_buton_old_posi[pos_idx,0] = xw;
		sys_buton_old_posi[pos_idx,1] = yw;
		sys_buton_old_posi[pos_idx,2] = -1;

		//　古いキーリリース
		if (old_idx != -1 && mode != 0) {
			int idx = old_idx;
			sys_button_set_move[idx,1,0] = x;
			sys_button_set_move[idx,1,1] = y;
			sys_button_set_move[idx,2,0] = x;
			sys_button_set_move[idx,2,1] = y;
			switch (sys_key_proc[idx]) {
			case 0:
				break;
			case 1:
				key_on_proc_menu(idx,SYS_KEY_BUTTON_OFF);
				break;
			case 2:
				key_on_proc(idx,SYS_KEY_BUTTON_OFF);
				break;
			case 3:
				key_on_proc_ana(idx,SYS_KEY_BUTTON_OFF);
				break;
			}
			sys_off_key_buff [(int)sys_key_buff_idx] |= key_idx_flg_tbl[idx] | last_sys_key_buff[pos_idx];
			last_sys_key_buff[pos_idx] = 0;
			sys_button_set_idx[idx]= -1;
			sys_buton_old_posi[pos_idx,2] = -1;
		}
		if(i != -1){
			int idx = i;
			if (sys_button_key[idx,0] <= xw && xw <= sys_button_key[idx,0] + sys_button_key[idx,2]) {
				if (sys_button_key[idx,1] <= yw && yw <= sys_button_key[idx,1] + sys_button_key[idx,3]) {
					if (mode != 0) {
						// A move-type button not yet in MOVE state gets a full press through
						// sys_key_button_on. A move-type or already-moving button gets its on bit
						// set and a MOVE with the point in row 2. Any other button entered by
						// sliding gets nothing.
						if (((key_idx_flg_tbl[idx]&_KEY_DIR_MOVE) != 0) && (sys_button_set_idx[idx]==-1 || ((sys_button_set_idx[idx]&SYS_KEY_BUTTON_MOVE)==0))) {
							sys_key_button_on(xw,yw,mode);
						}
						else {
							if ((key_idx_flg_tbl[idx]&_KEY_DIR_MOVE) != 0 ||
								(sys_button_set_idx[idx] != -1 && (sys_button_set_idx[idx]&SYS_KEY_BUTTON_MOVE) != 0)) {
								sys_on_key_buff [(int)sys_key_buff_idx]	|=   key_idx_flg_tbl[idx];
								last_sys_key_buff[pos_idx]   = key_idx_flg_tbl[idx];
								sys_button_set_idx[idx]= SYS_KEY_BUTTON_MOVE;
								sys_button_set_move[idx,2,0] = x;
								sys_button_set_move[idx,2,1] = y;
								switch (sys_key_proc[idx]) {
								case 0:
									break;
								case 1:
									key_on_proc_menu(idx,SYS_KEY_BUTTON_MOVE);
									break;
								case 2:
									key_on_proc(idx,SYS_KEY_BUTTON_MOVE);
									break;
								case 3:
									key_on_proc_ana(idx,SYS_KEY_BUTTON_MOVE);
									break;
								}
								sys_buton_old_posi[pos_idx,2] = idx;
							}
						}
					}
					else {
						in_key_work |= key_idx_flg_tbl[idx];
					}
				}
			}
			else if (mode != 0) {
			  // When the target button does not contain the point, only the slot's position is
			  // updated and it holds no button.
			  sys_buton_old_posi[pos_idx,0] = xw;
			  sys_buton_old_posi[pos_idx,1] = yw;
			  sys_buton_old_posi[pos_idx,2] = -1;
			}
		}
	}

	/*
	※	解除したボタンの処理受付

	***INPUT/OUTPUT
	IN	x,y		押した位置
	IN	mode	0	受付なし
			1	受付あり
	******
*/
	public void sys_key_button_off(int x,int y,int mode)
	{
		int i,a,xw,yw;

		int pos_idx= touch_posi_idx_chk(x,y,mode);
		if (pos_idx == -1) {
			return;
		}

		//	キーの受付を行うまでのウェイトからのチェック
		if (shared_data.sys_key_req_wait != 0) {
			return;
		}

		//	ダイアログ表示中なら無視
		if (GSYS.gplay_dialog_put_flg > 0) {
			return;
		}

		xw = x;
		yw = y;
		if (mode != 0) {
			sys_buton_old_posi[pos_idx,0] = xw;
			sys_buton_old_posi[pos_idx,1] = yw;
		}
		// Finds the first button under the release point.
		for (i=0;i<KEY_ALL_WORK_IDX;i++) {
			if (sys_button_key[i,0] != -1 && sys_button_key[i,0] <= xw && xw <= sys_button_key[i,0] + sys_button_key[i,2] && sys_button_key[i,1] <= yw && yw <= sys_button_key[i,1] + sys_button_key[i,3])
				break;
		}
		if (i == KEY_ALL_WORK_IDX) {
			// With no hit, the button this slot was holding is released in its place.
			i = sys_buton_old_posi[pos_idx,2];
		}
		if (i == -1) {
			// Here an axis the point lies inside counts as 9999, so a button is released only when
			// the point is beyond it on both axes within 160. Example: 100 left of and 50 above a
			// corner releases it, but a point straight beside it does not.
			for (i=0;i<KEY_ALL_WORK_IDX;i++) {
				if (sys_button_key[i,0] != -1) {
					int xs,ys;
					xs = ys = 9999;
					if (xw < sys_button_key[i,0]) {
						xs = (int)(sys_button_key[i,0] - xw);
					}
					else if (xw > sys_button_key[i,0] + sys_button_key[i,2]) {
						xs = (int)(xw - (sys_button_key[i,0] + sys_button_key[i,2]));
					}
					if (yw < sys_button_key[i,1]) {
						ys = (int)(sys_button_key[i,1] - yw);
					}
					else if (yw > sys_button_key[i,1] + sys_button_key[i,3]) {
						ys = (int)(yw - (sys_button_key[i,1] + sys_button_key[i,3]));
					}
					if (xs < 160 && ys < 160) {
						sys_button_set_move[i,1,0] = x;
						sys_button_set_move[i,1,1] = y;
						sys_button_set_move[i,2,0] = x;
						sys_button_set_move[i,2,1] = y;
						switch (sys_key_proc[i]) {
						case 0:
							break;
						case 1:
							key_on_proc_menu(i,SYS_KEY_BUTTON_OFF);
							break;
						case 2:
							key_on_proc(i,SYS_KEY_BUTTON_OFF);
							break;
						case 3:
							key_on_proc_ana(i,SYS_KEY_BUTTON_OFF);
							break;
						}
						sys_off_key_buff [(int)sys_key_buff_idx] |= key_idx_flg_tbl[i] | last_sys_key_buff[pos_idx];
						last_sys_key_buff[pos_idx] = 0;
						sys_button_set_idx[i]= -1;
						sys_buton_old_posi[pos_idx,2] = -1;
					}
				}
			}
		}
		else {
			// The touch slot is freed before the OFF handling. With mode 0, only out_key_work
			// records the key.
			if (i != -1) {
				a = i;
				if (pos_idx != -1) {
					touch_posi_idx_free(pos_idx);
				}
				if (mode != 0) {
					sys_button_set_move[a,1,0] = x;
					sys_button_set_move[a,1,1] = y;
					sys_button_set_move[a,2,0] = x;
					sys_button_set_move[a,2,1] = y;
					switch (sys_key_proc[a]) {
					case 0:
						break;
					case 1:
						key_on_proc_menu(a,SYS_KEY_BUTTON_OFF);
						break;
					case 2:
						key_on_proc(a,SYS_KEY_BUTTON_OFF);
						break;
					case 3:
						key_on_proc_ana(a,SYS_KEY_BUTTON_OFF);
						break;
					}
					sys_off_key_buff [(int)sys_key_buff_idx] |= key_idx_flg_tbl[a] | last_sys_key_buff[pos_idx];
					last_sys_key_buff[pos_idx] = 0;
					sys_button_set_idx[a]= -1;
					sys_buton_old_posi[pos_idx,2] = -1;
				}
				else {
					out_key_work |= key_idx_flg_tbl[i];
				}
			}
		}
	}
	
	public void sys_katamuki_init(int asobix,int asobiy)
	{
		int wait=0;

		//	リセット
		_sys_katamuki.x   = 9999;
		
//● SYSTEM端末依存 おそらく startAccelerometer / Gyroscopeが終わるまでの時間確保する
		_sys_katamuki.init_wait = 10;
		while (_sys_katamuki.x == 9999 && wait < 5000) {
			wait++;
		}

		_katamuki_key_work.now_degz  = _katamuki_key_work.now_degy  = _katamuki_key_work.now_degx  = 0;
		_katamuki_key_work.base_degz = _katamuki_key_work.base_degy = _katamuki_key_work.base_degx = 0;
		_katamuki_key_work.mv_degz   = _katamuki_key_work.mv_degy   = _katamuki_key_work.mv_degx   = 0;
		_katamuki_key_work._katamuki_key           = 0;
		_katamuki_key_work._key_asobix             = asobix;
		_katamuki_key_work._key_asobiy             = asobiy;
		// Positions of 9999 mean that no previous sample exists yet.
		_katamuki_key_work._katamuki_key_pos.x     = _katamuki_key_work._katamuki_key_pos.y = _katamuki_key_work._katamuki_key_pos.z = 9999;
		_katamuki_key_work._katamuki_key_pos_old.x = _katamuki_key_work._katamuki_key_pos_old.y = _katamuki_key_work._katamuki_key_pos_old.z = 9999;
		_katamuki_key_work._katamuki_key_move_spd.x= _katamuki_key_work._katamuki_key_move_spd.y= _katamuki_key_work._katamuki_key_move_spd.z= 0;
		_katamuki_key_work._katamuki_power_right_left = 0;
		_katamuki_key_work._katamuki_power_up_down    = 0;
		sys_katamui_sensor_ctrl();
	}

	public float line_rad_get(int sx,int sy,int ex,int ey)
	{
		// Returns Mathf.Atan2 of (ex-sx, ey) in radians, between -PI and PI. Every caller here
		// passes sx=sy=0, so the result is Atan2(ex, ey).
		sx = ex-sx;
		sy = ey-sy;
		return(Mathf.Atan2(sx,ey));
	}
	
	
	//	３００％アバウト計算です
	public void sys_katamuki_deg_calc(KATAMUKI katamuki,short[] degxyz)
	{
		// Components are scaled by 1000 to integers. Each angle is turned into degrees, truncated,
		// shifted by 180 and wrapped. Example: x=1000, y=0, z=0 gives Atan2(1000,1000)=45 degrees,
		// stored as 225.
		int x = (int)(katamuki.x*1000);
		int y = (int)(katamuki.y*1000);
		int z = (int)(katamuki.z*1000);

		int ys2;
		if (y<0) {
			ys2 = -1;
		}
		else ys2 = 1;
		// Angle 0 pairs x with the length of (x,z), taking the sign of y.
		degxyz[0] = (short)(line_rad_get(0,0,x,(int)(ys2*Mathf.Sqrt(x*x + z*z)))*180/PI);
		degxyz[0] += 180;
		while (degxyz[0] < 0) degxyz[0] += 360;
		// The shift by 180 can give 360 (from Atan2 = PI), and % 360 turns that into 0.
		degxyz[0] %= 360;
		degxyz[1] = (short)(line_rad_get(0,0,x,z)*180/PI);
		degxyz[1] += 180;
		while (degxyz[1] < 0) degxyz[1] += 360;
		degxyz[1] %= 360;
		degxyz[2] = (short)(line_rad_get(0,0,z,y)*180/PI);
		degxyz[2] += 180;
		while (degxyz[2] < 0) degxyz[2] += 360;
		degxyz[2] %= 360;
	}
	
	//	３００％アバウト計算です
	public void sys_katamuki_deg_calc2(KATAMUKI katamuki,short[] degxyz)
	{
		int x = (int)(katamuki.x*1000);
		int y = (int)(katamuki.y*1000);
		int z = (int)(katamuki.z*1000);

		// Angle 0 here pairs x with y directly, and angle 1 pairs x with z.
		degxyz[0] = (short)(line_rad_get(0,0,x,y)*180/PI);
		degxyz[0] += 180;
		while (degxyz[0] < 0) degxyz[0] += 360;
		degxyz[0] %= 360;
		degxyz[1] = (short)(line_rad_get(0,0,x,z)*180/PI);
		degxyz[1] += 180;
		while (degxyz[1] < 0) degxyz[1] = 360;
		degxyz[1] %= 360;
		degxyz[2] = (short)(line_rad_get(0,0,z,y)*180/PI);
		degxyz[2] += 180;
		while (degxyz[2] < 0) degxyz[2] += 360;
		degxyz[2] %= 360;
	}
	
	//	３００％アバウト計算です
	public void sys_katamuki_nor_deg_calc(KATAMUKI katamuki,short[] degxyz)
	{
		int x = (int)(katamuki.x*1000);
		int y = (int)(katamuki.y*1000);
		int z = (int)(katamuki.z*1000);

		// Angle 0 from (x,y), angle 1 from (x,z), angle 2 from (z,y), each mapped into 0–359.
		degxyz[0] = (short)(line_rad_get(0,0,x,y)*180/PI);
		degxyz[0] += 180;
		while (degxyz[0] < 0) degxyz[0] += 360;
		degxyz[0] %= 360;
		degxyz[1] = (short)(line_rad_get(0,0,x,z)*180/PI);
		degxyz[1] += 180;
		while (degxyz[1] < 0) degxyz[1] += 360;
		degxyz[1] %= 360;
		degxyz[2] = (short)(line_rad_get(0,0,z,y)*180/PI);
		degxyz[2] += 180;
		while (degxyz[2] < 0) degxyz[2] += 360;
		degxyz[2] %= 360;
	}

	//　手前から確認して短い方のマイナスを返す
	public int deg_ofs_calc(int sdeg,int ddeg)
	{
		// Returns the shortest signed step from sdeg to ddeg, negative when going down. 350→10
		// gives 20, 10→350 gives -20, and a tie such as 0→180 gives +180.
		int aaa;
		int bbb;
		if (sdeg > ddeg) {
			aaa = sdeg-ddeg;
			bbb = 360 - sdeg + ddeg;
			if (aaa < bbb) return (-aaa);
			return (bbb);
		}
		aaa = sdeg + (360 - ddeg);
		bbb = ddeg - sdeg;
		if (aaa < bbb) return (-aaa);
		return (bbb);
	}
	
	//　手前から確認して短い方
	public int abs_deg_ofs_calc(int sdeg,int ddeg)
	{
		// Same choice as deg_ofs_calc but without sign, so 10→350 gives 20.
		int aaa;
		int bbb;
		if (sdeg > ddeg) {
			aaa = sdeg-ddeg;
			bbb = 360 - sdeg + ddeg;
			if (aaa < bbb) {
				if (aaa < 0) return (-aaa);
				else		 return (aaa);
			}
			if (bbb < 0) return (-bbb);
			else		 return (bbb);
		}
		aaa = sdeg + (360 - ddeg);
		bbb = ddeg - sdeg;
		if (aaa < bbb) {
			if (aaa < 0) return (-aaa);
			else		 return (aaa);
		}
		if (bbb < 0) return (-bbb);
		else		 return (bbb);
	}
	
	public void sys_katamuki_deg_init()
	{
		// Sets init_wait back to 10, so sys_katamui_sensor_init_chk reports 1 until init_wait
		// reaches 0.
		sensor_data_in = 0;
		_sys_katamuki.x   = 9999;
		_sys_katamuki.init_wait = 10;
	}
//	体の傾き初期化が遅れているかチェック、０なら初期化される
	public int sys_katamui_sensor_init_chk()
	{
		if (_sys_katamuki.init_wait > 0) {
			return 1;
		}
		return 0;
	}

//	センサーの角度が範囲内かチェック、範囲内なら１
	public int chk_sensor_deg(int degx,int degy,int degz)
	{
		// Returns 0 when degx lies strictly between 90 and 270, when degy lies strictly between
		// KEY_DIR_SC_DN and 295, or when degz lies outside KEY_DIR_18..70. Bounds count as in
		// range, so degx=90 passes and 91 fails.
		if (degx > 90 && degx < 270) return 0;
		if (degy > KEY_DIR_SC_DN && degy < 295) return 0;
		if (degz < KEY_DIR_18 || degz > 70) return 0;
		return 1;
	}
}
