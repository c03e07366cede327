/*
 * Holds helpers shared by the map and menu code of gameSystem. They cover integer distance
 * estimates, a cursor moved through a list or grid by the bits of app.joyCnt, saving and loading
 * of fixed-size records, reading packed resources and files into caller buffers, and parsing
 * per-map tables into app's arrays. Each map loader goes through map_idx_get and map_data_read and
 * decodes the raw bytes left in app.any_buff, so every load overwrites that buffer. map_stop_get
 * must run before map_stop_set, which picks scroll bounds from the rectangles it stored.
 * scroll_map moves app.scr_x/scr_y and the mini view within those bounds, and scr_map_write clamps
 * them again before drawing the map at that cell position.
 */
using UnityEngine;

public partial class gameSystem {
	
	/** ２点間の距離を求める 離散化による誤差を付加（遅い）*/
	private int sub_dis_get( GameLib app, int x1, int y1, int x2, int y2 )
	{
		long   tmp_val;
		// The squared distance is built in long so that coordinate differences beyond about 46,340
		// do not overflow int when multiplied.
		long   tmp_dis = ( (long)x1 - x2 ) * ( (long)x1 - x2 );
		     tmp_dis += ( (long)y1 - y2 ) * ( (long)y1 - y2 );
		
		// 補正付き
		if( tmp_dis == 0 )
		{
			// Equal points return 0 straight away.
			return 0;
		}
		
		// The Newton steps below divide d2 - 1 rather than d2 and start from d2 itself. For d2 = 1
		// the loop is skipped and 1 is returned.
		tmp_val = tmp_dis - 1;
		
		if( tmp_val > 0 )
		{
			long tmp;
			long tmp2;
			
			// Each pass replaces the guess with the average of the guess and (d2 - 1) / guess. It
			// stops as soon as a pass fails to shrink the guess, and keeps that last, non-smaller
			// value. Example for points 3 and 4 apart: d2 = 25 gives guesses 25, 12, 7, 5, 4, 5,
			// so the loop ends and returns 5.
			do
			{
				tmp  = tmp_dis;
				tmp2 = ( ( tmp_val / tmp_dis ) + tmp_dis ) / 2;
				tmp_dis = tmp2;
			} while( tmp > tmp2 );
		}
		
		return( (int)tmp_dis );
	}
	
	// 上で定義してるのよりも高速に距離を求める 離散化による誤差を付加
	private int sub_dis_get_light( GameLib app, int x1, int y1, int x2, int y2 )
	{
		int   tmp_val_x;
		int   tmp_val_y;
		
		// Returns the mean of the absolute axis differences, a cheap estimate with no
		// multiplication. For differences 3 and 4 it gives 7 / 2 = 3, where sub_dis_get gives 5.
		tmp_val_x  = x2 - x1;
		if( tmp_val_x < 0 )
		{
			tmp_val_x *= -1;
		}
		tmp_val_y  = y2 - y1;
		if( tmp_val_y < 0 )
		{
			tmp_val_y *= -1;
		}
		
		return( ( tmp_val_x + tmp_val_y ) / 2 );
	}
	
	// 選択肢０から
	private void sel_ctrl_init( GameLib app, int vec, int sel, int max )
	{
		// Starts a plain cursor with one item per row and wrap mode 0.
		sel_ctrl_sub_init( app, vec, sel, max, 1, 0 );
	}
	
	private void sel_ctrl_sub_init( GameLib app, int vec, int sel, int max, int x_len, int loop_mode )
	{
		// Only a start position at or past max is reset to 0. The state stored in app is what
		// sel_ctrl reads on later calls, so this must run before sel_ctrl for a new menu.
		if( sel >= max ) 
		{ 
			sel = 0; 
		}
		
		app.selVec = vec;
		app.selNum = sel;
		app.selMax = max;
		app.selXlen  = x_len;
		app.selLoopMode = loop_mode;
	}
	
	private int sel_ctrl( GameLib app )
	{
		int    i;
		int    sel_num_tmp;
		
		sel_num_tmp = app.selNum;
		
		// At most one move is made per call, because the first matching bit of app.joyCnt in the
		// chains below wins. With selMax 0 nothing moves, no sound is requested and the stored
		// selNum is returned.
		sel_ctrl_exec = 1;
		if( app.selMax != 0 )
		{
			// selVec 2 is a grid with selXlen items per row. Bits 7 and 6 step by one item, and
			// bits 3 and 0 step by a whole row.
			if( app.selVec == 2 )
			{
				// Mode 0 treats the grid as one list: a step that leaves the range wraps to the
				// opposite end. A row step from the last row therefore lands on index 0, not in
				// the same column.
				if( app.selLoopMode == 0 )
				{
					if( ( app.joyCnt & ( 1L << 7 ) ) != 0 )
					{
						if( --app.selNum < 0 )
						{
							app.selNum = app.selMax - 1;
						}
					}
					else if( ( app.joyCnt & ( 1L << 6 ) ) != 0 )
					{
						if( ++app.selNum >= app.selMax )
						{
							app.selNum = 0;
						}
					}
					else if( ( app.joyCnt & ( 1L << 3 ) ) != 0 )
					{
						app.selNum += app.selXlen;
						if( app.selNum >= app.selMax )
						{
							app.selNum = 0;
						}
					}
					else if( ( app.joyCnt & ( 1L << 0 ) ) != 0 )
					{
						app.selNum -= app.selXlen;
						if( app.selNum < 0 )
						{
							app.selNum = app.selMax - 1;
						}
					}
				}
				else
				{
					// Any other mode wraps within the same row or column. loop_x_max is selMax
					// rounded up to a full row, e.g. selMax 7 and selXlen 3 give 9.
					int tmp_pos_x;
					int loop_x_max;
					
					tmp_pos_x  = app.selMax + ( app.selXlen - 1 );
					tmp_pos_x /= app.selXlen;
					tmp_pos_x *= app.selXlen;
					loop_x_max = tmp_pos_x;
					
					if( ( app.joyCnt & ( 1L << 7 ) ) != 0 )
					{
						// Stepping back from a row's first item jumps to that row's last item, and
						// the while loop pulls it back into range for a short last row. With
						// selMax 7, selXlen 3 and selNum 6: 5 is in another row, so 5 + 3 = 8,
						// which is reduced to 6 and the cursor stays put.
						i = app.selNum / app.selXlen;
						if( --app.selNum < 0 || app.selNum / app.selXlen != i )
						{
							app.selNum += app.selXlen;
							while( app.selNum >= app.selMax )
							{
								app.selNum -= 1;
							}
						}
					}
					else if( ( app.joyCnt & ( 1L << 6 ) ) != 0 )
					{
						// Stepping past a row's end returns to that row's first item. In a short
						// last row, a step past selMax does the same, e.g. 6 -> 7 -> 6 with selMax
						// 7.
						i = app.selNum / app.selXlen;
						if( ++app.selNum / app.selXlen != i )
						{
							app.selNum -= app.selXlen;
						}
						else if( app.selNum >= app.selMax )
						{
							app.selNum = i * app.selXlen;
						}
					}
					else if( ( app.joyCnt & ( 1L << 3 ) ) != 0 )
					{
						// Leaving the bottom keeps the column: 5 + 3 = 8 is past selMax 7 and
						// becomes 8 % 3 = 2.
						app.selNum += app.selXlen;
						if( app.selNum >= app.selMax )
						{
							app.selNum %= app.selXlen;
						}
					}
					else if( ( app.joyCnt & ( 1L << 0 ) ) != 0 )
					{
						// Leaving the top goes to the same column in the last row-sized slot, and
						// backs up one row if that slot is past the end. From 2, -1 + 9 = 8, which
						// becomes 5; from 0, -3 + 9 = 6 is kept.
						app.selNum -= app.selXlen;
						if( app.selNum < 0 )
						{
							app.selNum += loop_x_max;
							if( app.selNum >= app.selMax )
							{
								app.selNum -= app.selXlen;
							}
						}
					}
				}
			}
			else if( app.selVec == 3 )
			{
				// selVec 3 is a single list where bits 0 and 6 both step back and bits 3 and 7
				// both step forward, wrapping at the ends.
				if( ( app.joyCnt & ( ( 1L << 0 ) + ( 1L << 6 ) ) ) != 0 )
				{
					if( --app.selNum < 0 )
					{
						app.selNum = app.selMax - 1;
					}
				}
				else if( ( app.joyCnt & ( ( 1L << 3 ) + ( 1L << 7 ) ) ) != 0 )
				{
					if( ++app.selNum >= app.selMax )
					{
						app.selNum = 0;
					}
				}
			}
			else if( ( app.joyCnt & ( app.selVec == 0 ? ( 1L << 0 ) : ( 1L << 7 ) ) ) != 0 )
			{
				// This branch is reached for any other selVec, as a one-line list with wrapping.
				// selVec 0 steps back on bit 0 and forward on bit 3; other values use bit 7 and
				// bit 6.
				if( --app.selNum < 0 )
				{
					app.selNum = app.selMax - 1;
				}
			}
			else if( ( app.joyCnt & ( app.selVec == 0 ? ( 1L << 3 ) : ( 1L << 6 ) ) ) != 0 )
			{
				if( ++app.selNum >= app.selMax )
				{
					app.selNum = 0;
				}
			}
			
			// Sound request 15 is made only when the index actually changed. Pressing within a
			// one-item list, or the stay-put grid cases above, stays silent.
			if( sel_num_tmp != app.selNum )
			{
				snd_req_sub( app, 15, 1 );
			}
		}
		
		return( app.selNum );
	}
	
	private void snd_on_off_chk( GameLib app )
	{
	}
	
	//#####################################################
	//##    ＢＡＲファイル関係
	//#####################################################
	
	// レコード検索 → 確保
	private int initRecordStore( GameLib app )
	{
		int rtValue;
		int recordId;
		int recordSize;
		
		recordId = 0;
		
		// Record 0 is probed by reading 256 bytes into app.any_buff. A -1 result is taken to mean
		// the record does not exist yet, and a zero-filled 256-byte record is written in its
		// place. The method returns 0 when the record was just created and 1 when it already
		// existed.
		recordSize = 256;
		if( getRecord( app, recordId, app.any_buff, recordSize ) == -1 )
		{
			/* ここでレコードが未作成だとわかる */
			sbyte[] data = new sbyte[ recordSize ];
			
			setRecord( app, recordId, data, recordSize );
			
			rtValue = 0;
		}
		else
		{
			rtValue = 1;
		}
		
		return( rtValue );
	}
	
	// 保存データの読み出し
	private void _initRecordStore( GameLib app )
	{
		// Both flags are cleared first and set only when initRecordStore reports a freshly created
		// record. They stay 0/false when saved data was found.
		app.datLodFlg = 0;
		shared_data.gamIniFlg = false;
		if( initRecordStore( app ) == 0 )
		{
			app.datLodFlg = 1;
			shared_data.gamIniFlg = true;
		}
	}
	
	// ショートで保存
	private int data_idx_save_short( GameLib app, short[] datap, int id, int pos, int size )
	{
		int    i = 0;
		int    j;
		int    rtValue;
		
		// Values are packed low byte first at byte offset pos * 2 of app.any_buff, so 0x1234
		// becomes 0x34, 0x12. Only the bytes for datap[pos .. pos + size) are written.
		j = ( pos * 2 );
		for( i = pos; i < pos + size; i++ )
		{
			app.any_buff[j++] = (sbyte)( datap[i] & 0xFF );
			app.any_buff[j++] = (sbyte)( datap[i] >> 8 & 0xFF );
		}
		
		// The record written for id holds only that slice, starting at its own byte 0.
		// data_idx_load_short always fills datap from index 0, so values come back at the same
		// positions only when pos was 0.
		rtValue = data_idx_save( app, app.any_buff, id, pos * 2, size * 2 );
		
		return( rtValue );
	}

	// バッファの内容をセーブ
	private int data_idx_save( GameLib app, sbyte[] datap, int id, int pos, int size )
	{
		// A fresh array is made because setRecord takes no offset. Array.Copy throws if pos + size
		// runs past the end of datap.
		sbyte[] tmp_data = new sbyte[ size ];
		System.Array.Copy( datap, pos, tmp_data, 0, size );
		return( setRecord( app, id, tmp_data, size ) );
	}
	
	// ロード
	public int data_idx_load_short( GameLib app, short[] datap, int id, int size )
	{
		int    i;
		int    j;
		int    tmp_ret;
		int    rtValue;
		
		// The record's bytes land in app.any_buff, overwriting it. size is a byte count, not a
		// count of shorts.
		tmp_ret = data_idx_load( app, app.any_buff, id, size );
		
		// The returned byte count is halved with truncation, so an odd trailing byte is ignored. A
		// result of -1 gives -1 / 2 = 0, so nothing is decoded and 0 is returned.
		rtValue = tmp_ret / 2;
		j = 0;
		for( i = 0; i < rtValue; i++ )
		{
			// Decodes low byte first. The short cast wraps, so bytes 0xFE, 0xFF give -2.
			datap[i] = (short)( ( app.any_buff[j] & 0xFF ) + ( app.any_buff[j + 1] & 0xFF ) * 256 + 0 );
			j += 2;
		}
		
		return( rtValue );
	}
	
	// バッファの内容をロード
	private int data_idx_load( GameLib app, sbyte[] datap, int id, int size )
	{
		int    rtValue;
		
		// Passes getRecord's result through unchanged; initRecordStore treats -1 as a missing
		// record.
		rtValue = getRecord( app, id, datap, size );
		
		return( rtValue );
	}
	
	//    バーの中からデータ取り出し
	private int res_data_read_num( GameLib app, int resNam, sbyte[] data, int idx,
		int num1, int num2 )
	{
		// Starts at -1, so a nonzero app.errNum gives -1 without reading anything.
		int    buff_size = -1;
		
		/* num1/2追加 */
		if( app.errNum == 0 )
		{
			// The first piece always goes to offset 0 with pack 2. The second piece is read only
			// when num1 < num2 and the first gave a positive size, and it is appended right after
			// the first. The sum of both sizes is returned, and any nonzero shared_data.err_code
			// after a read gives -1.
			buff_size = res_data_read_sub( app, resNam+num1, data, 0, 2 );
			if( shared_data.err_code != 0 )
			{
				return( -1 );
			}
			if( buff_size > 0 )
			{
				if( num1 < num2 )
				{
					buff_size += res_data_read_sub( app, resNam+num2, data, buff_size, 2 );
					if( shared_data.err_code != 0 )
					{
						return( -1 );
					}
				}
			}
		}
		
		return( buff_size );
	}
	
	//    バーの中ファイルを取り出し
	private int scr_data_read( GameLib app, int name, sbyte[] data, int idx
		, int num1, int num2 )
	{
		// Unlike res_data_read_num, this starts at 0 and uses pack 1. It appends the second piece
		// whenever num1 < num2, even if the first read returned 0.
		int buff_size = 0;

		if( app.errNum == 0 )
		{
			buff_size = res_data_read_sub( app, name + num1, data, 0, 1 );
			if( shared_data.err_code != 0 )
			{
				return( -1 );
			}
		if( num1 < num2 )
			{
				buff_size += res_data_read_sub( app, name + num2, data, buff_size, 1 );
				if( shared_data.err_code != 0 )
				{
					return( -1 );
				}
			}
		}
		
		return( buff_size ); 
	}
	
	//    ファイルを取り出し
	private int scr_file_read( GameLib app, string scr_name, sbyte[] data, int num1,
		int num2 )
	{
		int buff_size = 0;
		string buff;

		// Each name is the base plus an underscore and the number zero-padded to three digits,
		// e.g. "op" and 5 give "op_005". Both files are always read into app.scr_data rather than
		// the data argument, with the second appended at the byte count of the first.
		buff = string.Format( "{0}_{1:D3}", scr_name, num1 );
		buff_size = file_read( buff, app.scr_data, 0, app.scr_data.Length );

		buff = string.Format( "{0}_{1:D3}", scr_name, num2 );
		buff_size += file_read( buff, app.scr_data, buff_size, app.scr_data.Length );
		
		return( buff_size );
	}
	
	//    バーの中からデータ取り出し
	private int get_bar_data( GameLib app, int name, sbyte[] buff, int pack, int ofs )
	{
		return( java_get_bar_data( app, name, buff, pack, ofs ) );
	}
	
	private int res_data_read( GameLib app, int resNam, sbyte[] data, int idx )
	{
		// Reads one resource at offset idx with pack 0.
		return( res_data_read_sub( app, resNam, data, idx, 0 ) );
	}
	
	private int res_data_read_sub( GameLib app, int resNam, sbyte[] data, int idx, int pack )
	{
		int   buff_size;
		int   tmp_buff_size;
		
		// Returns -1 when app.errNum is set, or when shared_data.err_code is nonzero after the
		// read. Otherwise it returns get_bar_data's result, which callers add to their write
		// offset.
		buff_size     = -1;
		tmp_buff_size = idx;
		
		if( app.errNum == 0 )
		{
			buff_size = get_bar_data( app, resNam, data, pack, idx );
			if( shared_data.err_code != 0 )
			{
				return( -1 );
			}
		}
		
		return( buff_size );
	}

	// マップ指定方式 
	private int map_idx_get( GameLib app, int map_no, int pla_no )
	{
		int    i;
		int    rtValue;
		
		// The table byte is read as unsigned 0..255 and pla_no is added to it, e.g. entry 10 with
		// pla_no 2 gives index 12.
		i = ( map_dat_tbl[ map_no ] & 0xFF ) + pla_no;
		rtValue = i;
		
		return( rtValue );
	}

	// スクロール停止判定を取得する
	private void map_stop_get( GameLib app, int map_no, int pla_no )
	{
		int    i, j;
		int    tmp_ret;
		int    tmp_cnt;
		
		// Table kind 2: byte 0 of app.any_buff is the rectangle count, read as signed. Rectangles
		// follow from byte 1 at 8 bytes each, as four 2-byte values through bdat_get, so rectangle
		// k starts at byte 1 + 8k.
		tmp_ret  = map_data_read( app, 2, map_idx_get( app, map_no, pla_no ), app.any_buff );
		
		app.scr_stop_cnt = 0;
		if( tmp_ret > 0 )
		{
			app.scr_stop_cnt = app.any_buff[ 0 ];
			// Rectangles are parsed only when the count is at most KEY_DIR_ANA_ALL, but
			// scr_stop_cnt keeps the read count either way.
			if( app.scr_stop_cnt <= KEY_DIR_ANA_ALL )
			{
				tmp_cnt = 1;
				for( i = 0; i < app.scr_stop_cnt; i++ )
				{
					for( j = 0; j < 4; j++ )
					{
						app.scr_stop[i][j] = (short)bdat_get( app, app.any_buff, tmp_cnt, 2 );
						
						tmp_cnt += 2;
					}
				}
			}
		}
	}
	
	// スクロール停止判定用にセット
	private void map_stop_set( GameLib app, short x, short y )
	{
		int    i;
		
		// The first rectangle that holds the point wins and becomes the scroll range. Its left and
		// top edges are inclusive, and its right and bottom edges exclusive.
		for( i = 0; i < app.scr_stop_cnt; i++ )
		{
			if( x >= app.scr_stop[i][0] && x < app.scr_stop[i][2] &&
				y >= app.scr_stop[i][1] && y < app.scr_stop[i][3] )
			{
				app.scr_min_x = app.scr_stop[i][0];
				app.scr_min_y = app.scr_stop[i][1];
				app.scr_max_x = app.scr_stop[i][2];
				app.scr_max_y = app.scr_stop[i][3];
				
				break;
			}
		}
		
		// When no rectangle matches, including a count of 0 or less, the range becomes the whole
		// map in dots. For example, 40 cells of 24 dots give scr_max_x 960.
		if( i >= app.scr_stop_cnt )
		{
			app.scr_min_x = app.scr_min_y = 0;
			app.scr_max_x = app.map_size_x * app.map_cel_size;
			app.scr_max_y = app.map_size_y * app.map_cel_size;
		}
	}
	
	// マップ転送データ取得
	private void map_worp_get( GameLib app, int map_no, int pla_no )
	{
		int    i, j;
		int    tmp_ret;
		int    tmp_cnt;
		
		// Table kind 3: byte 0 is the record count, accepted up to 100. Records of 11 signed bytes
		// follow from byte 1.
		tmp_ret = map_data_read( app, 3, map_idx_get( app, map_no, pla_no ), app.any_buff );
		
		app.map_worp_make_flg = 0;
		app.map_worp_cnt = 0;
		if( tmp_ret > 0 )
		{
			app.map_worp_cnt = app.any_buff[ 0 ];
			if( app.map_worp_cnt <= 100 )
			{
				tmp_cnt = 1;
				for( i = 0; i < app.map_worp_cnt; i++ )
				{
					for( j = 0; j < 11; j++ )
					{
						app.map_worp[i][j] = app.any_buff[ tmp_cnt ];
						
						// Fields 3 and 9 are halved as they are stored. Division truncates toward
						// zero, so 20 gives 10 and -5 gives -2.
						if( j == 3 || j == 9 )
						{
							app.map_worp[i][j] /= 2;
						}
						
						tmp_cnt++;
					}
				}
			}
		}
	}

	// マップ独自パレットを取得
	private void map_ex_ptn_tbl_get( GameLib app, int map_num, int pla_num )
	{
		int    i, j;
		int    ex_x = 0;
		int    ex_y = 0;
		int    ex_err = 0;
		int    err_cnt = 0;
		sbyte  ex_tmp;
		int    tmp_ret;
		int    tmp_cnt;
		int    data_offset;
		
		// Cell bytes begin after a 4-byte header that holds width and then height, each low byte
		// first.
		data_offset = 4;
		// map_data_read is retried while it returns 0, up to KEY_DIR_ANA_ALL times. A positive
		// result ends the loop with the header decoded; a negative one ends it with both sizes
		// left at 0.
		while( ex_err == 0 && err_cnt < KEY_DIR_ANA_ALL )
		{
			ex_err = map_data_read( app, 1, map_idx_get( app, map_num, pla_num ), app.any_buff );
			
			if( ex_err > 0 )
			{
				// The short cast makes header values of 0x8000 and above negative, which leaves
				// the copy loops empty.
				ex_x = (short)( ( app.any_buff[ 0 ] & 0xFF ) + ( app.any_buff[ 1 ] & 0xFF ) * 256 + 0 );
				ex_y = (short)( ( app.any_buff[ 2 ] & 0xFF ) + ( app.any_buff[ 3 ] & 0xFF ) * 256 + 0 );
			}
			else // 見付からなかった
			{
				err_cnt++;
			}
		}
		
		// If every try returned 0, the sizes are forced to 0 and nothing is copied.
		if( err_cnt >= KEY_DIR_ANA_ALL )
		{
			ex_x = ex_y = 0;
		}
		// Bytes are stored row by row, so cell (i, j) comes from byte 4 + j * ex_x + i. With ex_x
		// 3, cell (1, 2) reads byte 11.
		for( j = 0; j < ex_y; j++ )
		{
			for( i = 0; i < ex_x; i++ )
			{
				ex_tmp = (sbyte)( app.any_buff[ data_offset++ ] & 0xFF );
				app.map_ex_data[i][j] = ex_tmp;
				
				// 当りを１バイト追加にて判定
				app.map_ex_data_hit[i][j] = (short)( ex_tmp & 0xFF );
				// The hit value that is kept comes from app.chgWlk. Byte 255 maps to entry 255,
				// and any other byte b maps to entry b + 289, e.g. 10 gives entry 299.
				if( ( app.map_ex_data[i][j] & 0xFF ) == 255 )
				{
						app.map_ex_data_hit[i][j] = app.chgWlk[ app.map_ex_data[i][j] & 0xFF ];
				}
				else
				{
						app.map_ex_data_hit[i][j] = app.chgWlk[ ( app.map_ex_data[i][j] & 0xFF ) + 289 ];
				}

			}
		}
	}

	//  エネミー配置テーブルの取得
	private void map_emy_tbl_get( GameLib app, int map_num, int pla_num )
	{
		int    i, j;
		int    emy_x = 0;
		int    emy_y = 0;
		int    emy_err = 0;
		int    err_cnt = 0;
		int    xpos = 0;
		int    ypos = 0;
		sbyte  emy_tmp;
		int    tmp_ret;
		int    tmp_cnt;
		int    data_offset;
		
		data_offset = 4;
		// map_emy_flg starts at 1 and is cleared only when map_data_read returns exactly 1. That
		// case also skips the copy, since the sizes stay 0.
		app.map_emy_flg = 1;
		while( emy_err == 0 && err_cnt < KEY_DIR_ANA_ALL )
		{
			// Table kind 4 uses the same retry rule and 4-byte size header as the palette table
			// above.
			emy_err = map_data_read( app, 4, map_idx_get( app, map_num, pla_num ), app.any_buff );
			if( emy_err == 1 )
			{
				app.map_emy_flg = 0;
				break;
			}
			
			if( emy_err > 0 )
			{
				emy_x = (short)( ( app.any_buff[ 0 ] & 0xFF ) + ( app.any_buff[ 1 ] & 0xFF ) * 256 + 0 );
				emy_y = (short)( ( app.any_buff[ 2 ] & 0xFF ) + ( app.any_buff[ 3 ] & 0xFF ) * 256 + 0 );
			}
			else // 見付からなかった
			{
				err_cnt++;
			}
		}
		
		if( err_cnt >= KEY_DIR_ANA_ALL )
		{
			emy_x = emy_y = 0;
		}
		// xpos and ypos are 0, so this is the same row-by-row copy from byte 4 into
		// map_emy_data[i][j].
		for( j = ypos; j < emy_y + ypos; j++ )
		{
			for( i = xpos; i < emy_x + xpos; i++ )
			{
				emy_tmp = (sbyte)( app.any_buff[ data_offset++ ] & 0xFF );
				app.map_emy_data[i][j] = emy_tmp;
			}
		}
		
		return;
	}
	// 3d btlmap
	private void btl_3d_map_read(int field_num, int mode){
		// field_num indexes this 15-entry list, so values outside 0..14 throw
		// IndexOutOfRangeException. Only mode 0 loads anything.
		string[] bg_file = {"bg00", "bg01", "bg02", "bg03", "bg04", "bg05", "bg06", "bg07", "bg08", "bg09", "bg10", "bg11", "bg12", "bg13", "bg14"};
		// ボスフェスタバトルマップの3Dフィールド
		if( mode == 0 ){		// 通し番号
			// Slot 27 gets the model from the btmap folder. Its animation is set to loop and it is
			// scaled by 1, 0.8, 1.
			GSYS.fbx_data_read(27, "btmap/" + bg_file[field_num]);
			cobj_ani_loop_flg[27] = true;
			M_postScale(27, 1f, 0.8f, 1f);
		}
	}
	
	private void btl_map_png_set( GameLib app, int field_num )
	{
		// Always uses mode 0.
		btl_3d_map_read(field_num, 0);
	}
	
	// マップＰＮＧセット
	private void map_png_set( GameLib app, int map_num, int map_pal )
	{
		int    pal;
		
		game_q_save_wait = 3;
		
		Iimage_free( 42 );
		
		// The palette defaults to 120; any map_pal of 0 or more is used as given.
		pal = 120;
		if( map_pal >= 0 )
		{
			pal = 0 + map_pal;
		}
		
		// マップチップを42に
		image_ptn_set_name( app, "set1", 42, ( short[] )null, -1, 9999 + map_num, pal );
		
		// trwWlk is -1, -1 unless map_num > 0, in which case it comes from row map_num - 1 of
		// trwTbl.
		app.trwWlk[0] = ( sbyte )-1;
		app.trwWlk[1] = ( sbyte )-1;
		if( map_num > 0 )
		{
			app.trwWlk[0] = trwTbl[ map_num - 1 ][ 0 ];
			app.trwWlk[1] = trwTbl[ map_num - 1 ][ 1 ];
		}
		
		// Only map_num 0 returns here, after slot 42 is set, so slot 29 is left untouched.
		if( map_num == 0 )
		{
			return;
		}
		
		// マップの独自パレットを29に
		pal = 120;
		if( map_pal >= 0 )
		{
			pal = 0 + map_pal;
		}
		
		// Slot 29 uses the id of the previous map number, e.g. map_num 3 loads id 10002 into slot
		// 42 and 10001 here.
		image_ptn_set_name( app, "set1", 29, map_ex_ptn, 1230, 9999 + map_num - 1, pal );
	}

	// マップ表示 //

	/*-------------------------------------------------------
			スクロール
	-------------------------------------------------------- */
	private void scroll_map( GameLib app, int xpos, int ypos )
	{
		int    map_move_flg;
		
		map_move_flg = 0;
		
		// Both draw offsets are reset on each call. Only the x offset can be set again below, in
		// the non-looping follow mode.
		app.map_write_ofy = app.map_write_ofx =(short)0;
		
		if( app.scr_flg[KEY_DIR_1] != 0 ) // カメラ指定があった場合の処理
		{
			int gap_tmp;
			// In camera mode the view jumps straight to view_x/view_y and is clamped only on the
			// side it moved toward. Moving right caps it at scr_max_x minus the screen width, and
			// moving left floors it at scr_min_x. The mini view follows the same rule with its own
			// width.
			gap_tmp = app.view_x - app.scr_x ;
			if( gap_tmp > 0 )
			{
				app.scr_x = app.view_x;
				
				if( app.scr_x > app.scr_max_x - app.scr_put_dot_size_x )
				{
					app.scr_x = app.scr_max_x - app.scr_put_dot_size_x;
				}
			}
			else if( gap_tmp < 0 )
			{
				app.scr_x = app.view_x;
				
				if( app.scr_x < app.scr_min_x )
				{
					app.scr_x = app.scr_min_x;
				}
			}

			gap_tmp = app.view_y - app.scr_y ;
			if( gap_tmp > 0 )
			{
				app.scr_y = app.view_y;
				
				if( app.scr_y > app.scr_max_y - app.scr_put_dot_size_y )
				{
					app.scr_y = app.scr_max_y - app.scr_put_dot_size_y;
				}
			}
			else if( gap_tmp < 0 )
			{
				app.scr_y = app.view_y;
				if( app.scr_y < app.scr_min_y )
				{
					app.scr_y = app.scr_min_y;
				}
			}
			
			gap_tmp = app.view_x - app.mini_scr_x;
			if( gap_tmp > 0 )
			{
				app.mini_scr_x = app.view_x;
				if( app.mini_scr_x > app.scr_max_x - app.mini_scr_put_dot_size_x )
				{
					app.mini_scr_x = app.scr_max_x - app.mini_scr_put_dot_size_x;
				}
			}
			else if( gap_tmp < 0 )
			{
				app.mini_scr_x = app.view_x;
				if( app.mini_scr_x < app.scr_min_x )
				{
					app.mini_scr_x = app.scr_min_x;
				}
			}
			
			gap_tmp = app.view_y - app.mini_scr_y;
			if( gap_tmp > 0 )
			{
				app.mini_scr_y = app.view_y;
				if( app.mini_scr_y > app.scr_max_y - app.mini_scr_put_dot_size_y )
				{
					app.mini_scr_y = app.scr_max_y - app.mini_scr_put_dot_size_y;
				}
			}
			else if( gap_tmp < 0 )
			{
				app.mini_scr_y = app.view_y;
				if( app.mini_scr_y < app.scr_min_y )
				{
					app.mini_scr_y = app.scr_min_y;
				}
			}
		}
		else // マップをスクロールさせ場合
		{
			// Follow mode keeps xpos within half a cell of the screen centre. When xpos is further
			// away, the view moves so that xpos ends exactly half a cell off centre. Example: cell
			// 24, width 480, scr_x 100 and xpos 370 give gap 370 - 340 = 30 > 12, so scr_x becomes
			// 118.
			int gap_tmp = xpos - ( app.scr_x + app.scr_put_dot_size_x / 2 );
			int rap_tmp;
			rap_tmp = app.map_cel_size / 2;
			if( gap_tmp > rap_tmp )
			{
				app.scr_x += gap_tmp - app.map_cel_size / 2;
				
				if( app.scr_loop_flg != 0 )
				{
					// With looping on, this fires once the view comes within the screen width plus
					// 6 cells of the right edge. The player is moved to x KEY_DIR_1 *
					// map_cel_size, and the view to 7 cells past scr_min_x. scr_y is saved and
					// restored around chara_worp, and map_move_flg skips the mini view update for
					// this call.
					if( app.scr_x >= app.scr_max_x - ( app.scr_put_dot_size_x + 6 * app.map_cel_size ) )  // +わづらすぎー
					{
						int backup_scr_y;
						
						backup_scr_y = app.scr_y;
						chara_worp( app, (short)( KEY_DIR_1 * app.map_cel_size ),
							app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx] );
						
						app.scr_x = app.scr_min_x + app.map_cel_size + 6 * app.map_cel_size ;
						app.scr_y = ( short )backup_scr_y;
						
						app.mini_scr_x = app.scr_x - 6 * app.map_cel_size ;
						map_move_flg  = 1;
					}
				}
				else if( app.scr_x > app.scr_max_x - app.scr_put_dot_size_x )
				{
					app.scr_x = app.scr_max_x - app.scr_put_dot_size_x;
					// When scr_hensu[299] is set and the target is more than 180 dots right of
					// centre, the map is drawn shifted left by the excess, at most 60. A gap of
					// 200 gives -20, and a gap of 300 gives -60.
					if( app.scr_hensu[299] != 0 && gap_tmp > 180 )
					{
						app.map_write_ofx = (short)( ( gap_tmp - 180 ) * -1 );
						if( app.map_write_ofx < -60 )
						{
							app.map_write_ofx = -60;
						}
					}
				}
			}
			
			if( gap_tmp < 0 - rap_tmp )
			{
				// Mirrors the right side: the view moves so that xpos ends half a cell left of
				// centre.
				app.scr_x += gap_tmp - ( 0 - app.map_cel_size / 2 );
				
				if( app.scr_loop_flg != 0 )
				{
					// Each wrap lands the view one cell inside the opposite wrap's trigger. Here
					// the player goes 2 cells short of the right-hand trigger (minus 6, plus 4
					// cells).
					if( app.scr_x <= app.scr_min_x + 6 * app.map_cel_size ) // -わづらすぎー
					{
						int backup_scr_y;
						backup_scr_y = app.scr_y;
						chara_worp( app, (short)( app.scr_max_x - app.scr_put_dot_size_x - 6 * app.map_cel_size
							+ 4 * app.map_cel_size ),
							app.gchr_y[app.plyIdx], app.gchr_muki[app.plyIdx] );
						
						app.scr_x = app.scr_max_x - app.scr_put_dot_size_x -
							app.map_cel_size - 6 * app.map_cel_size ;
						app.scr_y = (short)backup_scr_y;
						
						app.mini_scr_x = app.scr_x - 6 * app.map_cel_size ;
						map_move_flg  = 1;
					}
				}
				else if( app.scr_x < app.scr_min_x )
				{
					app.scr_x = app.scr_min_x;
					if( app.scr_hensu[299] != 0 && gap_tmp < -180 )
					{
						// Applies the same shift to the right when the target is more than 180
						// dots left of centre, capped at 60: a gap of -200 gives 20.
						app.map_write_ofx = (short)( ( gap_tmp - -180 ) * -1 );
						if( app.map_write_ofx > 60 )
						{
							app.map_write_ofx = 60;
						}
					}
				}
			}
			
			// The y axis uses the same dead zone and looping, but never sets a draw offset.
			gap_tmp = ypos - ( app.scr_y + app.scr_put_dot_size_y / 2 );
			rap_tmp = app.map_cel_size / 2;
			if( gap_tmp > rap_tmp )
			{
				app.scr_y += gap_tmp - app.map_cel_size / 2;
				
				if( app.scr_loop_flg != 0 )
				{
					if( app.scr_y >= app.scr_max_y - app.scr_put_dot_size_y - 6 * app.map_cel_size ) // +わづらすぎー
					{
						int backup_scr_x;
						backup_scr_x = app.scr_x;
						chara_worp( app, app.gchr_x[app.plyIdx], (short)( KEY_DIR_1 * app.map_cel_size ),
							app.gchr_muki[app.plyIdx] );
						
						app.scr_y = app.scr_min_y + app.map_cel_size + 6 * app.map_cel_size ;
						app.scr_x = (short)( backup_scr_x );
						
						app.mini_scr_y = app.scr_y - 6 * app.map_cel_size ;
						map_move_flg  = 1;
					}
				}
				else if( app.scr_y > app.scr_max_y - app.scr_put_dot_size_y )
				{
					app.scr_y = app.scr_max_y - app.scr_put_dot_size_y;
				}
			}
			
			if( gap_tmp < 0 - rap_tmp )
			{
				app.scr_y += gap_tmp - ( 0 - app.map_cel_size / 2 );
				
				if( app.scr_loop_flg != 0 )
				{
					if( app.scr_y <= app.scr_min_y + 6 * app.map_cel_size ) // -わづらすぎー
					{
						int backup_scr_x;
						backup_scr_x = app.scr_x;
						chara_worp( app, app.gchr_x[app.plyIdx], (short)( app.scr_max_y - app.scr_put_dot_size_y - 6 * app.map_cel_size
							+ 4 * app.map_cel_size ),
							app.gchr_muki[app.plyIdx] );
						
						app.scr_y = app.scr_max_y - app.scr_put_dot_size_y -
							app.map_cel_size - 6 * app.map_cel_size ;
						app.scr_x = (short)( backup_scr_x );
						
						app.mini_scr_y = app.scr_y - 6 * app.map_cel_size ;
						map_move_flg  = 1;
					}
				}
				else
				{
					if( app.scr_y < app.scr_min_y )
					{
						app.scr_y = app.scr_min_y;
					}
				}
			}
			
			// The mini view has a dead zone of half a cell to the right and a full cell to the
			// left. With 24-dot cells, gaps from -24 to 12 leave it still, and a gap of -30 moves
			// it by -6.
			if( map_move_flg == 0 )
			{
				gap_tmp = xpos - ( app.mini_scr_x + app.mini_scr_put_dot_size_x / 2 );
				rap_tmp = app.map_cel_size / 2;
				if( gap_tmp > rap_tmp )
				{
					app.mini_scr_x += gap_tmp - app.map_cel_size / 2;
					if( app.mini_scr_x > app.scr_max_x - app.mini_scr_put_dot_size_x )
					{
						app.mini_scr_x = app.scr_max_x - app.mini_scr_put_dot_size_x;
					}
				}
				if( gap_tmp < 0 - app.map_cel_size )
				{
					app.mini_scr_x += gap_tmp - ( 0 - app.map_cel_size );
					if( app.mini_scr_x < app.scr_min_x )
					{
						app.mini_scr_x = app.scr_min_x;
					}
				}
				
				gap_tmp = ypos - ( app.mini_scr_y + app.mini_scr_put_dot_size_y / 2 );
				rap_tmp = app.map_cel_size / 2;
				if( gap_tmp > rap_tmp )
				{
					app.mini_scr_y += gap_tmp - app.map_cel_size / 2;
					if( app.mini_scr_y > app.scr_max_y - app.mini_scr_put_dot_size_y )
					{
						app.mini_scr_y = app.scr_max_y - app.mini_scr_put_dot_size_y;
					}
				}
				if( gap_tmp < 0 - app.map_cel_size )
				{
					app.mini_scr_y += gap_tmp - ( 0 - app.map_cel_size );
					if( app.mini_scr_y < app.scr_min_y )
					{
						app.mini_scr_y = app.scr_min_y;
					}
				}
			}
		}
		// Always flags a redraw, which scr_map_write checks.
		app.map_rewrite_flg = 1;
	}
	
	// スクロールのスタートポジションを取得する	//
	private void scroll_base_pos_get( GameLib app, int xpos, int ypos )
	{
		int rap_tmp;
		// Applies the follow-mode dead zone once, with no looping or draw offset, and clamps to
		// both ends after a leftward move. Unlike scroll_map, it does not set map_rewrite_flg.
		int gap_tmp = xpos - ( app.scr_x + app.scr_put_dot_size_x / 2 );
		rap_tmp = app.map_cel_size / 2;
		if( gap_tmp > rap_tmp )
		{
			app.scr_x += gap_tmp - app.map_cel_size / 2;
			
			if( app.scr_x > app.scr_max_x - app.scr_put_dot_size_x )
			{
				app.scr_x = app.scr_max_x - app.scr_put_dot_size_x;
			}
		}
		
		if( gap_tmp < 0 - rap_tmp )
		{
			app.scr_x += gap_tmp - ( 0 - app.map_cel_size / 2 );

			if( app.scr_x < app.scr_min_x )
			{
				app.scr_x = app.scr_min_x;
			}
			else if( app.scr_x > app.scr_max_x - app.scr_put_dot_size_x )
			{
				app.scr_x = app.scr_max_x - app.scr_put_dot_size_x;
			}
		}
		
		gap_tmp = ypos - ( app.scr_y + app.scr_put_dot_size_y / 2 );
		rap_tmp = app.map_cel_size / 2;
		if( gap_tmp > rap_tmp )
		{
			app.scr_y += gap_tmp - app.map_cel_size / 2;
			
			if( app.scr_y > app.scr_max_y - app.scr_put_dot_size_y )
			{
				app.scr_y = app.scr_max_y - app.scr_put_dot_size_y;
			}
		}
		
		if( gap_tmp < 0 - rap_tmp )
		{
			app.scr_y += gap_tmp - ( 0 - app.map_cel_size / 2 );

			if( app.scr_y < app.scr_min_y )
			{
				app.scr_y = app.scr_min_y;
			}
			else if( app.scr_y > app.scr_max_y - app.scr_put_dot_size_y )
			{
				app.scr_y = app.scr_max_y - app.scr_put_dot_size_y;
			}
		}
		
		gap_tmp = xpos - ( app.mini_scr_x + app.mini_scr_put_dot_size_x / 2 );
		rap_tmp = app.map_cel_size / 2;
		if( gap_tmp > rap_tmp )
		{
			app.mini_scr_x += gap_tmp - app.map_cel_size / 2;
			
			if( app.mini_scr_x > app.scr_max_x - app.mini_scr_put_dot_size_x )
			{
				// When the mini view is wider than scr_max_x, it is placed at scr_min_x and
				// app.mini_scr_put_dot_size_x itself is shrunk to scr_max_x. That new width stays
				// in effect for the other scroll code.
				if( app.scr_max_x - app.mini_scr_put_dot_size_x < 0 )
				{
					app.mini_scr_x = app.scr_min_x;
					app.mini_scr_put_dot_size_x = (short)( app.scr_max_x );
				}
				else
				{
					app.mini_scr_x = app.scr_max_x - app.mini_scr_put_dot_size_x;
				}
			}
		}
		
		if( gap_tmp < 0 - app.map_cel_size )
		{
			app.mini_scr_x += gap_tmp - ( 0 - app.map_cel_size );

			if( app.mini_scr_x < app.scr_min_x )
			{
				app.mini_scr_x = app.scr_min_x;
			}
			else if( app.mini_scr_x > app.scr_max_x - app.mini_scr_put_dot_size_x )
			{
				if( app.scr_max_x - app.mini_scr_put_dot_size_x < 0 )
				{
					app.mini_scr_x = app.scr_min_x;
					app.mini_scr_put_dot_size_x = (short)( app.scr_max_x );
				}
				else
				{
					app.mini_scr_x = app.scr_max_x - app.mini_scr_put_dot_size_x;
				}
			}
		}
		
		gap_tmp = ypos - ( app.mini_scr_y + app.mini_scr_put_dot_size_y / 2 );
		rap_tmp = app.map_cel_size / 2;
		if( gap_tmp > rap_tmp )
		{
			app.mini_scr_y += gap_tmp - app.map_cel_size / 2;
			
			if( app.mini_scr_y > app.scr_max_y - app.mini_scr_put_dot_size_y )
			{
				if( app.scr_max_y - app.mini_scr_put_dot_size_y < 0 )
				{
					app.mini_scr_y = app.scr_min_y;
					app.mini_scr_put_dot_size_y = (short)( app.scr_max_y );
				}
				else
				{
					app.mini_scr_y = app.scr_max_y - app.mini_scr_put_dot_size_y;
				}
			}
		}
		
		if( gap_tmp < 0 - app.map_cel_size )
		{
			app.mini_scr_y += gap_tmp - ( 0 - app.map_cel_size );

			if( app.mini_scr_y < app.scr_min_y )
			{
				app.mini_scr_y = app.scr_min_y;
			}
			else if( app.mini_scr_y > app.scr_max_y - app.mini_scr_put_dot_size_y )
			{
				if( app.scr_max_y - app.mini_scr_put_dot_size_y < 0 )
				{
					app.mini_scr_y = app.scr_min_y;
					app.mini_scr_put_dot_size_y = (short)( app.scr_max_y );
				}
				else
				{
					app.mini_scr_y = app.scr_max_y - app.mini_scr_put_dot_size_y;
				}
			}
		}
	}
	
	// xposを画面の中央と仮定してスクロールのx値を変更する //

	private int scroll_base_x_get( GameLib app, int xpos, int siz )
	{
		int tmp_scrX;
		// Returns a scroll x that centres an item siz dots wide whose left edge is at xpos. Width
		// 480, siz 32 and xpos 500 give 500 - 224 = 276. The upper clamp is tested first, so a
		// value above it is not then raised to scr_min_x.
		tmp_scrX = xpos - ( app.scr_put_dot_size_x - siz ) / 2;
		
		if( tmp_scrX > app.scr_max_x - app.scr_put_dot_size_x )
		{
			tmp_scrX = app.scr_max_x - app.scr_put_dot_size_x;
		}
		else if( tmp_scrX < app.scr_min_x )
		{
			tmp_scrX = app.scr_min_x;
		}
		
		return tmp_scrX;
	}

	// yposを画面の中央と仮定してスクロールのy値を変更する //
	private int scroll_base_y_get( GameLib app, int ypos, int siz )
	{
		int tmp_scrY;
		// Does the same centring for y using scr_put_dot_size_y.
		tmp_scrY = ypos - ( app.scr_put_dot_size_y - siz ) / 2;
		
		if( tmp_scrY > app.scr_max_y - app.scr_put_dot_size_y )
		{
			tmp_scrY = app.scr_max_y - app.scr_put_dot_size_y;
		}
		else if( tmp_scrY < app.scr_min_y )
		{
			tmp_scrY = app.scr_min_y;
		}
		
		return tmp_scrY;
	}

	// マップ書き１２面を書き換える //
	private void scr_map_write( GameLib app )
	{
		// Nothing is drawn while app.map_size_x is 0.
		if( app.map_size_x == 0 )
		{
			return;
		}
		
		// Redraws when scroll_map flagged it, on odd app.cptDrw values, or when
		// scr_flg[KEY_DIR_MAX] is set.
		if( app.map_rewrite_flg != 0 || ( app.cptDrw & 1 ) != 0 || app.scr_flg[ KEY_DIR_MAX ] != 0 )
		{
			int i, j;
			int di;
			int dj;
			int ofx;
			int ofy;
			int shake_ofx;
			int shake_ofy;
			int shake_pos;
			
			di = ( app.map_put_size_x - app.scr_put_size_x ) * app.map_cel_size >> 1;
			dj = ( app.map_put_size_y - app.scr_put_size_y ) * app.map_cel_size >> 1;
			
			__setColor( app, 0 );
			
			// The scroll position is clamped again, lower bound first, before it is turned into a
			// cell index.
			if( app.scr_x < app.scr_min_x )
			{
				app.scr_x = app.scr_min_x;
			}
			else if( app.scr_x > app.scr_max_x - app.scr_put_dot_size_x )
			{
				app.scr_x = app.scr_max_x - app.scr_put_dot_size_x;
			}
			
			if( app.scr_y < app.scr_min_y )
			{
				app.scr_y = app.scr_min_y;
			}
			else if( app.scr_y > app.scr_max_y - app.scr_put_dot_size_y )
			{
				app.scr_y = app.scr_max_y - app.scr_put_dot_size_y;
			}
			
			ofx = ofy = 0;
			
			// シェイク画面を振動させる判定 //
			shake_ofx = shake_ofy = 0;
			// Effect 7 shakes while efe_draw_time is above 1, stepping through the 6 rows of
			// shake_pos_tbl by elapsed effect time. Otherwise shared_data.back_shake shakes the
			// map by app.sysTim. Either way, the 960 by 640 area is filled with colour 0 before
			// the shifted map is drawn.
			if( app.efe_draw_flg == 7 && 1 < app.efe_draw_time )
			{
				shake_pos = ( app.efe_draw_st_time - app.efe_draw_time ) % 6;
				shake_ofx = (int)shake_pos_tbl[ shake_pos ][ 0 ];
				shake_ofy = (int)shake_pos_tbl[ shake_pos ][ 1 ];
				
				__setColor( app, 0 );
				_fillRect( 0, 0, 640 + 320, 480+160 );
			}
			else if( shared_data.back_shake != 0 )
			{
				shake_pos = app.sysTim % 6;
				shake_ofx = (int)shake_pos_tbl[ shake_pos ][ 0 ];
				shake_ofy = (int)shake_pos_tbl[ shake_pos ][ 1 ];
				
				__setColor( app, 0 );
				_fillRect( 0, 0, 640 + 320, 480 + 160 );
			}
			
			// map_write gets cell coordinates, e.g. scr_x 250 with 24-dot cells gives column 10,
			// along with the visible size in cells and the shake offsets.
			map_write( app,
				app.map_rewrite_flg,
				app.scr_x / app.map_cel_size,
				app.scr_y / app.map_cel_size,
				app.scr_put_size_x,
				app.scr_put_size_y,
				shake_ofx, shake_ofy );
		}
	}
}
