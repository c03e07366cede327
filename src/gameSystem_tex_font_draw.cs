/*
 * Queues the 2D draw requests of the game's renderer: textured quads, filled rectangles and
 * triangles, lines built from thin rotated quads, and glyphs of a dynamic font. Each queuing
 * method fills slot req_cnt of the parallel arrays req_vert, req_uv, req_col, req_vcnt, req_flg
 * and req_tno, then increments req_cnt, so requests are appended in call order. Font glyphs only
 * reserve a slot and record their screen box in font_str_req_dict. dynamic_font_pos_recalc later
 * fills those slots from the font's current texture. A clip rectangle (clip_x, clip_y, clip_w,
 * clip_h), which can be set directly or saved and restored on a stack, trims quads before they are
 * queued. A separate measuring path draws tex_font_str with GUI labels (tex_font_put), reads the
 * frame back to find each glyph's ink box (tex_font_get) and writes the per-character table to a
 * bytes file, which tex_font_dat_read loads back.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class gameSystem
{
    //動的フォント初期化
    void tex_font_init()
    {
        dynamic_font_tex_dict = new Dictionary<int, string>();
        // Glyph requests wait here, keyed by their reserved req_cnt slot, until
        // dynamic_font_pos_recalc writes them into the request arrays and empties the map.
        font_str_req_dict = new Dictionary<int, FontStrReqPos>();
        // tex_font_st and tex_font_ed bound the slice of tex_font_str that tex_font_put draws and
        // tex_font_get measures; both start at the first character.
        tex_font_st = 0;
        tex_font_ed = 0;

        //フォントリソース読み込み
        tex_font_res = Resources.Load("font/ume-pgc5") as Font;
        //フォントクラス内で使用しているテクスチャを共有する
        tex_tbl[199] = (Texture2D)tex_font_res.material.mainTexture;
        
        //動的点描画できるか？できない場合はテクスチャから抜き出す
        font_render_flg = 0;
        CharacterInfo info;

        // The lookup succeeds only if 'A' is already in the font texture. When it is,
        // font_render_flg is 1 and later code skips its RequestCharactersInTexture calls; when it
        // is 0, every character is requested before it is looked up.
        if (tex_font_res.GetCharacterInfo('A', out info))
        {
          font_render_flg = 1;
        }
    }

    /**************************************************************************/
    /**************************************************************************/
    /**************************************************************************/

    //動的フォント文字描画
    public void tex_font_put()
    {
        // GUI.skin.label is the skin's own style object, so the font, margin and padding set below
        // stay in effect for later labels drawn with it.
        GUIStyle sty = GUI.skin.label;
        int i, x = 1,y = 1;                                              //描画基準位置
        // One measured "W" gives the row height used for every row; tex_font_get relies on this
        // same h, taken from the first character's stored column 3.
        int h = (int)sty.CalcSize(new GUIContent("W")).y; //文字の高さ
        GUI.color = new Color(1f,1f,1f,1F);           //文字カラー白

        //フォント設定
        sty.font = tex_font_res;

        // マージン、パディングをなしにする 
        sty.margin = new RectOffset(0, 0, 0, 0);
        sty.padding = new RectOffset(0, 0, 0, 0);

        //文字列を左上から横に描く。画面外はいったん終了
        i = tex_font_st;
        // Drawing stops at the end of the string or when another row would not fit in the camera
        // height. tex_font_ed then marks where the next batch resumes once tex_font_get has moved
        // tex_font_st up to it.
        while ((i < tex_font_str.Length) && (y <= camera.pixelHeight - (h + 1)))
        {
            string c = tex_font_str.Substring(i, 1);
            int w = (int)sty.CalcSize(new GUIContent(c)).x; //文字の幅

            // A zero-width cell would stack glyphs on one spot and give tex_font_get nothing to
            // scan, so the width of "I" is used instead.
            if (w == 0)                                 //文字幅0の場合は半角文字の幅で埋める
                w = (int)sty.CalcSize(new GUIContent("I")).x;
            //文字描画 ※文字描画の座標は左上が0,0
            if (x <= camera.pixelWidth - (w+1))        //一行におさまる文字数
            {
                // Coordinates are GUI coordinates with the origin at the top left. Each cell
                // starts at (x, y) and cells are spaced w + 2 across and h + 2 down. tex_font_get
                // repeats exactly this spacing to find each glyph in the captured frame.
                GUI.Label(new Rect(x, y, x + w, y + h), c);    //文字を描画
                x += w + 2;
                // Column 2 stores the cell width and column 3 the cell height. tex_font_get reads
                // column 2 back to rebuild this layout, and column 3 of the first character for
                // the row height.
                tex_font_tbl[i][2] = w;
                tex_font_tbl[i][3] = h;
                i++;
            }
            else                                        //次の行へ
            {
                // i is not advanced, so the same character is retried at the start of the next
                // row; the height test ends the loop once rows run out.
                x = 1;
                y += h + 2;
            }
        }
        tex_font_ed = i;                                //文字が終わった次の番号
    }

    /**************************************************************************/
    /**************************************************************************/
    /**************************************************************************/

    //動的フォント・幅高さ取得
	public void tex_font_get()
    {
        // tex_font_get replays tex_font_put's layout over a capture of the frame to find each
        // glyph's ink box. Once the last batch is done, it locates the same glyphs in the font
        // texture and saves the table.
        int i, k, x, w;
        int x2 = 1;
        int y2 = 1;
        int j, dot;
        int h = tex_font_tbl[ 0][3];
        Texture2D tex2;
        Color[] col2;

        // ReadPixels copies from the currently active render target, so this must run after
        // tex_font_put's labels have been rendered. The texture is camera-sized so that the whole
        // frame fits.
        tex2 = new Texture2D( (int)camera.pixelWidth, (int)camera.pixelHeight, TextureFormat.ARGB32, false );
        tex2.ReadPixels( new Rect( 0, 0, camera.pixelWidth, camera.pixelHeight ), 0, 0 );
        tex2.Apply();
        // GetPixels returns rows from the bottom of the image upward, which is why every top-left
        // coordinate below is converted to a flipped row index.
        col2 = tex2.GetPixels( 0 );

        i = tex_font_st;
        while ( i < tex_font_ed )
        {
            string ch = tex_font_str.Substring( i, 1 );
            w = tex_font_tbl[ i][2];
            // dot is the array index of cell corner (x2, y2) in the bottom-up pixel array; moving
            // down one pixel subtracts a full width. Example: on a 640×480 camera, x2 = 1 and y2 =
            // 1 give (480 − 1 − 1) × 640 + 1 = 305921.
            dot = ( (int)camera.pixelHeight - 1 - y2 ) * (int)camera.pixelWidth + x2;
            if ( x2 <= camera.pixelWidth - ( w+1 ) )
            {
                // First pass: columns are scanned left to right, starting one pixel left of the
                // cell, each down h pixels. Column 0 gets the offset of the first column with any
                // red. Setting k = w before break ends the outer loop too. If no ink is found,
                // column 0 keeps its old value.
                for ( k = -1; k < w; k++ )
                {
                    j = dot + k;
                    for ( x = 0; x < h; x++ )
                    {
                        if ( col2[ j].r > 0 )
                        {
                            tex_font_tbl[ i][ 0] = k;
                            k = w;
                            break;
                        }
                        j -= (int)camera.pixelWidth;
                    }
                }

                // Second pass, from the right edge leftward: column 6 becomes the ink width, that
                // is the rightmost ink column + 1 − the left offset. Example: ink in columns 2
                // through 7 gives 7 + 1 − 2 = 6.
                for ( k = w; k >= 0; k-- )
                {
                    j = dot + k;
                    for ( x = 0; x < h; x++ )
                    {
                        if ( col2[ j].r > 0 )
                        {
                            tex_font_tbl[ i][ 6] = k + 1 - tex_font_tbl[ i][ 0];
                            k = -1;
                            break;
                        }
                        j -= (int)camera.pixelWidth;
                    }
                }

                // Third pass: rows are scanned top down, starting one row above the cell, each
                // across w pixels. Column 1 gets the first row with ink.
                for ( k = -1; k < h; k++ )
                {
                    j = dot - k * (int)camera.pixelWidth;
                    for ( x = 0; x < w; x++ )
                    {
                        if ( ( col2[ j].r > 0 ) && ( col2[ j].r > 0.01f ) )
                        {
                            tex_font_tbl[ i][ 1] = k;
                            k = h;
                            break;
                        }
                        j++;
                    }
                }

                // Fourth pass, from row h upward: column 7 becomes the ink height, that is the
                // bottom ink row + 1 − the top offset.
                for ( k = h; k >= 0; k-- )
                {
                    j = dot - k * (int)camera.pixelWidth;
                    for ( x = 0; x < w; x++ )
                    {
                        if ( col2[ j].r > 0 )
                        {
                            tex_font_tbl[ i][ 7] = k + 1 - tex_font_tbl[ i][ 1];
                            k = -1;
                            break;
                        }
                        j++;
                    }
                }

                // The step must match tex_font_put's w + 2 and h + 2 spacing, or the scans would
                // read neighbouring glyphs.
                x2 += w + 2;
                i++;
            }
            else
            {
                x2 = 1;
                y2 += h + 2;
            }
        }

        // This batch is finished, so the next tex_font_put starts where this one ended.
        tex_font_st = tex_font_ed;

        // A Texture2D holds native memory that garbage collection does not release, so the capture
        // is destroyed explicitly.
        UnityEngine.Object.Destroy( tex2 );
        tex2 = null;
        col2 = null;

        // This runs only once the whole string has been measured, because the atlas search below
        // walks every character.
        if ( tex_font_st == tex_font_str.Length )
        {
            //色をとって幅・高さを取る
            int yy2 = 0;
            tex2 = (Texture2D)tex_font_res.material.mainTexture;
            col2 = tex2.GetPixels( 0 );
            x2 = 1;
            y2 = 1;
            i = 0;
            // The walk expects glyphs in the atlas in string order, packed left to right in rows.
            // x2 and y2 are a cursor in top-left coordinates; yy2 is the lowest glyph bottom + 1
            // seen in the current row, and the next row starts there.
            while ( i < tex_font_str.Length )
            {
                w = tex_font_tbl[ i][ 6];
                h = tex_font_tbl[ i][ 7];
                // A character with ink width 0 is skipped, and its columns 4 and 5 are left
                // unchanged.
                if ( w > 0 )
                {
                    bool flg2 = false;
                    // From the cursor, columns are searched rightward, each down h + 1 rows, for
                    // any pixel with alpha; the cursor jumps to the first one found. If the cursor
                    // is too close to the right edge or nothing is found, flg2 stays false and the
                    // row is treated as finished.
                    if ( x2 <= tex2.width - ( w+1 ) )
                    {
                        dot = ( tex2.height - 1 - y2 ) * tex2.width + x2;
                        for ( k = 0; k < w; k++ )
                        {
                            j = dot + k;
                            for ( x = 0; x < h + 1; x++ )
                            {
                                if ( col2[ j].a > 0 )
                                {
                                    x2 += k;
                                    k = w;
                                    flg2 = true;
                                    break;
                                }
                                j -= tex2.width;
                            }
                        }
                    }

                    // If flg2 is false, i is not advanced, so the same character is searched again
                    // on the next row.
                    if ( flg2 )
                    {
                        int yy = 0;
                        // Column 4 stores the atlas x of the glyph's leftmost ink column.
                        tex_font_tbl[ i][ 4] = x2;
                        dot = ( tex2.height - 1 - y2 ) * tex2.width + x2;
                        // The w × h box below the cursor is scanned row by row for the first row
                        // with alpha. Column 5 becomes its atlas y (top-left origin). yy stays 0
                        // if that row is the cursor's own.
                        for ( x = 0; x < h; x++ )
                        {
                            j = dot - x * tex2.width;
                            for ( k = 0; k < w; k++ )
                            {
                                if ( col2[ j].a > 0 )
                                {
                                    yy = x;
                                    x = h;
                                    break;
                                }
                                j++;
                            }
                        }
                        tex_font_tbl[ i][ 5] = y2 + yy;

                        // The cursor steps past the glyph plus one pixel, and yy2 keeps the
                        // maximum of y2 + h + 1 over the row.
                        x2 += w + 1;
                        if ( ( y2 + h + 1 ) > yy2 )
                        {
                            yy2 = y2 + h + 1;
                        }
                        i++;
                    }
                    else
                    {
                        // New row: the cursor returns to the left edge at yy2, then moves down to
                        // the first pixel row that has alpha anywhere across the full texture
                        // width.
                        x2 = 1;
                        y2 = yy2;

                        dot = ( tex2.height - 1 - y2 ) * tex2.width;
                        for ( x = 0; x < tex2.height - y2; x++ )
                        {
                            j = dot - x * tex2.width;
                            for ( k = 0; k < tex2.width; k++ )
                            {
                                if ( col2[ j].a > 0 )
                                {
                                    y2 += x;
                                    x = tex2.height;
                                    break;
                                }
                                j++;
                            }
                        }
                    }
                }
                else
                {
                    i++;
                }
            }

            // Each character takes 8 values of 2 bytes. Columns 0–1 are the ink offsets in the
            // capture cell, 2–3 the cell size, 4–5 the atlas position and 6–7 the ink size.
            // Example: 100 characters give 1600 bytes.
            int size = tex_font_str.Length * 8 * 2;
            byte[] buf = new byte[size];
            dot = 0;
            for ( i = 0; i < tex_font_str.Length; i++ )
            {
                for ( j = 0; j < 8; j++ )
                {
                    // Values are written row by row, two bytes apart; tex_font_dat_read reads them
                    // back in the same order.
                    set_s_data_buff( tex_font_tbl[ i][ j], buf, dot);
                    dot += 2;
                }
            }
            // The file is written under the project's Resources folder; tex_font_dat_read names it
            // font/font_dat, with no folder prefix or extension.
            sysFile.fwrite("Assets/Resources/font/font_dat.bytes", buf, size);
        }
    }

	
    /**************************************************************************/
    /**************************************************************************/
    /**************************************************************************/

    //動的フォント情報読み込み
    void tex_font_dat_read() 
    {
        int i, j;
        int dot = 0;
        // The expected size comes from the current string length, so a file written for a string
        // of a different length is rejected.
        int size = tex_font_str.Length * 8 * 2;
        int sz;
        byte[] buffer = new byte[size];

        buffer = sysFile.fread("font/font_dat");
        
        // サイズが一致する場合のみ読み込む
        sz = buffer.Length;
        // On a size mismatch the table is left unchanged.
        if (size == sz)
        {
            for ( i = 0; i < tex_font_str.Length; i++ )
            {
                for ( j = 0; j < 8; j++ )
                {
                    tex_font_tbl[ i][ j] = get_s_data_buff( buffer, dot);
                    dot += 2;
                }
            }
        }
    }

    /**************************************************************************/
    /**************************************************************************/
    /**************************************************************************/

	//動的フォント描画登録
    void tex_font_req(string str, float x, float y, Color col)
    {
        int i;

        //スケール値
        float f1 = font_size / 24.0f;

        // Each character is queued as its own glyph request. The pen x advances by the glyph width
        // times f1, where f1 scales from a 24-pixel base (font_size 12 gives 0.5).
        for ( i = 0; i < str.Length; i++ )
        {
            //マルチ文字カバー
            if ( font_render_flg == 0 )
            {
                // Requesting the character makes the dynamic font render it into its texture
                // before GetCharacterInfo looks it up.
                tex_font_res.RequestCharactersInTexture( str.Substring( i, 1 ) );   //マルチ文字カバー
            }

            CharacterInfo info;
            if ( tex_font_res.GetCharacterInfo( str[i], out info ) )
            {
                // Texture slot 199 holds the font texture shared in tex_font_init. After queuing,
                // character 0x3000 advances a fixed 24 × f1 rather than its glyph width.
                draw_dynamic_str_tex( 199, x, y, f1, f1, col, 0, info);
                
                //文字間スペース設定
                if ( str[i] == ( (char)0x3000 ) ){x += ( 24 * f1 ); }
                else{x += info.width * f1;}
            }
            else {x += info.width * f1;}
        }
    }

    //文字列幅
    int str_getWidth(string str)
    {
        int i;
        // Unscaled glyph widths are summed, scaled once and rounded half up. Example: widths 11 +
        // 12 = 23 at font_size 12 give 23 × 0.5 + 0.5 = 12.
        float scale = font_size / 24.0f;
        float w = 0;
        for ( i = 0; i < str.Length; i++ )
        {
            //マルチ文字カバー
            if ( font_render_flg == 0 )tex_font_res.RequestCharactersInTexture( str.Substring( i, 1 ) );   //マルチ文字カバー
            
            CharacterInfo info;
            if ( tex_font_res.GetCharacterInfo( str[i], out info ) ) { w += info.width; }
        }
        // A character whose lookup fails adds nothing to the width.
        return (int)(w * scale + 0.5f);
    }

    //文字列高さ
    int str_getHeight()
    {
        float scale = font_size / 24.0f;
        // The height is the 24-pixel base scaled and rounded; font_size 20 gives 20.
        return (int)(24 * scale + 0.5f);
    }

    //矩形の要素(高さ、幅、x、y座標を指定)
    void set_vert(Vector3[] vert, float x0,float y0,float x1,float y1,
                   float x2,float y2,float x3,float y3)
    {
        // Every vertex is shifted by draw_ofx/draw_ofy. z is the request index, so each request
        // gets a distinct depth that grows in queue order. Callers pass quads in the order
        // top-left, top-right, bottom-right, bottom-left.
        vert[ 0] = new Vector3( x0 + draw_ofx, y0 + draw_ofy, req_cnt );
        vert[ 1] = new Vector3( x1 + draw_ofx, y1 + draw_ofy, req_cnt );
        vert[ 2] = new Vector3( x2 + draw_ofx, y2 + draw_ofy, req_cnt );
        vert[ 3] = new Vector3( x3 + draw_ofx, y3 + draw_ofy, req_cnt );
    }

    //矩形の要素回転(矩形番号、回転角、回転軸x、回転軸y)
    void roll_vert(Vector3[] vert, float roll, float rcx, float rcy)
    {
        // The pivot gets the same draw offset that set_vert already added to the vertices, so
        // roll_vert must run after set_vert on the same array.
        rcx += draw_ofx;
        rcy += draw_ofy;

        for (int i = 0; i < 4; i++)
        {
            float x0 = vert[i].x - rcx;
            float y0 = vert[i].y - rcy;
            //時計回り
            float x0_tmp = (float)(rcx + (x0 * System.Math.Cos(toRadians(roll)) + y0 * System.Math.Sin(toRadians(roll))) );
            float y0_tmp = (float)(rcy - (x0 * System.Math.Sin(toRadians(roll)) - y0 * System.Math.Cos(toRadians(roll))) );
            vert[i] = new Vector3( x0_tmp, y0_tmp, vert[i].z );
        }
    }
  
    //矩形要素に対するUVデータセット(矩形の番号、テクスチャ番号、x、y、w、h、反転フラグ)
    void set_uv(Vector2[] uv, int tno, float x,float y,float w,float h,
                 int hanten)
    {
        // pofs pulls the sampled rectangle inward on each side. v is flipped because texture v
        // counts from the bottom. Example: a 256-wide texture with x = 0, w = 32 and pofs 0.5
        // gives u0 = 0.5/256 and u1 = 31.5/256.
        float u0 = (x + pofs) / tex_tbl[tno].width;
        float v0 = 1.0f - (y + pofs) / tex_tbl[tno].height;
        float u1 = (x+w - pofs) / tex_tbl[tno].width;
        float v1 = 1.0f - (y+h - pofs) / tex_tbl[tno].height;

        // A nonzero hanten swaps u0 and u1 at each vertex, mirroring the image horizontally.
        if ( hanten == 0 )
        {
            uv[0] = new Vector2( u0, v0 );
            uv[1] = new Vector2( u1, v0 );
            uv[2] = new Vector2( u1, v1 );
            uv[3] = new Vector2( u0, v1 );
        }
        else
        {
            uv[0] = new Vector2( u1, v0 );
            uv[1] = new Vector2( u0, v0 );
            uv[2] = new Vector2( u0, v1 );
            uv[3] = new Vector2( u1, v1 );
        }
    }
    
    /**************************************************************************/
    //矩形描画(テクスチャ番号、テクスチャX坐標、テクスチャY坐標、テクスチャU坐標、
    //テクスチャV坐標、テクスチャW坐標、テクスチャH坐標、
    //描画Ｘ拡大率、描画Ｙ拡大率、回転角度、回転軸Ｘ、回転軸Ｙ、描画カラー左上、
    //描画カラー右上、描画カラー右下、描画カラー左下、フラグ、反転フラグ)
    /**************************************************************************/
    void drawImage(int tno, 
                  float x, float y, float u, float v, float w, float h,
                  float sx, float sy, float roll, int rcx, int rcy,
                  Color col0, Color col1, Color col2, Color col3, int flg, int hanten)
    {
        //nullのテクスチャを参照する時
        if ( tex_tbl[tno] == null )
        {
            // An empty texture slot queues nothing, and req_cnt is unchanged.
            return;
        }

        // The quad moves up and left by draw_pofs and grows by the same amount.
        x -= draw_pofs;
        y -= draw_pofs;
        w += draw_pofs;
        h += draw_pofs;
        
        // Only unrotated quads are clipped; rotated ones are queued whole.
        if ( ( clip_enable_flg ) && ( roll == 0 ) )
        {
            // w, h, u and v are texel amounts scaled by sx and sy on screen. Trimming the left
            // edge also moves u forward, except when mirrored, because then the screen's left side
            // shows the texture's right end.
            if ( x < clip_x )
            {
                w -= clip_x - x;
                if ( hanten == 0 ) { u += clip_x - x; }
                x = clip_x;
            }
            if ( y < clip_y )
            {
                h -= clip_y - y;
                v += clip_y - y;
                y = clip_y;
            }
            // Example: clip right edge 100, x = 80, sx = 2, w = 20: the right edge 120 is past the
            // clip, so w becomes 10 texels; when mirrored, u also moves forward by 10 so the
            // texture's right part stays visible.
            if ( x + w * sx > clip_x + clip_w )
            {
                if ( hanten != 0 ) { u += w - ( clip_x + clip_w - x ) / sx; }
                w = ( clip_x + clip_w - x ) / sx;
            }
            if ( y + h * sy > clip_y + clip_h )
            {
                h = ( clip_y + clip_h - y ) / sy;
            }
            // A quad clipped to nothing queues no request.
            if ( ( w <= 0 ) || ( h <= 0 ) )
            {
                return;
            }
        }

        float x1 = x + w * sx;
        float y1 = y + h * sy;

        req_tno[req_cnt] = tno;
        set_vert(req_vert[ req_cnt], x, y, x1, y,
                  x1, y1, x, y1);
        if ( roll != 0 )
        {
            // The angle is reversed before roll_vert. The pivot is (rcx, rcy) texels from the
            // quad's top-left corner, scaled like the quad.
            roll = 360 - roll;
            roll_vert(req_vert[req_cnt], roll, x + rcx * sx, y + rcy * sy);
        }
        set_uv(req_uv[ req_cnt], tno, u, v, w, h, hanten);
        req_col[ req_cnt][ 0] = col0;
        req_col[ req_cnt][ 1] = col1;
        req_col[ req_cnt][ 2] = col2;
        req_col[ req_cnt][ 3] = col3;
        req_vcnt[ req_cnt] = 4;
        // Textured requests (here and for font glyphs) always force bit 0 of the flag on; the
        // untextured methods pass flg through as given.
        req_flg[ req_cnt] = flg | 1;
        req_cnt++;
    }

    void fillRect(float x, float y, float w, float h, int flg,
                 Color col0, Color col1, Color col2, Color col3)
    {
        // This is the same clipping as drawImage without scale or UVs; it also trims when clipping
        // is enabled.
        if ( clip_enable_flg )
        {
            if ( x < clip_x )
            {
                w -= clip_x - x;
                x = clip_x;
            }
            if ( y < clip_y )
            {
                h -= clip_y - y;
                y = clip_y;
            }
            if ( x + w > clip_x + clip_w )
            {
                w = ( clip_x + clip_w - x );
            }
            if ( y + h > clip_y + clip_h )
            {
                h = ( clip_y + clip_h - y );
            }
            if ( ( w <= 0 ) || ( h <= 0 ) )
            {
                return;
            }
        }

        float x1 = x + w;
        float y1 = y + h;

        // No texture number or UVs are written for this request.
        set_vert(req_vert[ req_cnt], x, y, x1, y,
                  x1, y1, x, y1);
        req_col[ req_cnt][ 0] = col0;
        req_col[ req_cnt][ 1] = col1;
        req_col[ req_cnt][ 2] = col2;
        req_col[ req_cnt][ 3] = col3;
        req_vcnt[ req_cnt] = 4;
        req_flg[ req_cnt] = flg | 0;
        req_cnt++;
    }

    void drawRect(float x, float y, float w, float h, Color col)
    {
        // The outline is four 1-pixel lines from drawLine, with the edges at x, x + w, y and y +
        // h.
        drawLine(x,y,x+w,y,col);
        drawLine(x,y+h,x+w,y+h,col);
        drawLine(x,y,x,y+h,col);
        drawLine(x+w,y,x+w,y+h,col);
    }

    void fillTriangle(float x0, float y0, float x1, float y1, float x2, float y2, int flg,
                     Color col0, Color col1, Color col2)
    {
        // An additive blend value is turned into the request flag KEY_DIR_4; fillRect_halfRGB and
        // fill_gradation map it the same way.
        if ( flg == Glb.Def.SPR_BLEND_ADD ) { flg = KEY_DIR_4; }
        // The fourth vertex is filled with (0, 0) plus the draw offset; req_vcnt of 3 limits the
        // request to the first three vertices and colors.
        set_vert(req_vert[req_cnt], x0, y0, x1, y1, x2, y2, 0, 0);
        req_col[req_cnt][0] = col0;
        req_col[req_cnt][1] = col1;
        req_col[req_cnt][2] = col2;
        req_vcnt[req_cnt] = 3;
        req_flg[req_cnt] = flg | 0;
        req_cnt++;
    }

    void drawTriangle(float x0, float y0, float x1, float y1, float x2, float y2,
                      int flg, Color col)
    {
        if ( flg == Glb.Def.SPR_BLEND_ADD ) { flg = KEY_DIR_4; }
        drawLine(x0,y0,x1,y1,col,1,flg);
        drawLine(x1,y1,x2,y2,col,1,flg);
        drawLine(x0,y0,x2,y2,col,1,flg);
    }


    void drawLine( float x0, float y0, float x1, float y1, Color col, float h, int flg)
    {
        x0 = x0;
        x1 = x1;
        // The band is shifted up so that a line of thickness h is centred on the given points;
        // with h = 1 the shift is 0.
        y0 -= h / 2 - 0.5f;
        y1 -= h / 2 - 0.5f;

        int j;
        // The band is the segment length plus 1.4 pixels long. Example: (0,0) to (3,4) gives 5 +
        // 1.4 = 6.4.
        float w = (float)System.Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)) + 1.4f;
        float x12 = x0 + w;
        float y12 = y0 + h;
        // The angle is in degrees, with y negated for the y-down screen. Example: (0,0) to (0,10)
        // gives −90, and roll_vert then turns the band's far end from (w, 0) to (0, w) relative to
        // the pivot, pointing it downward.
        float roll = (float)(System.Math.Atan2(y0 - y1, x1 - x0) / (System.Math.PI / 180));

        set_vert(req_vert[req_cnt], x0, y0, x12, y0, x12, y12, x0, y12);
        if ( roll != 0 )
        {
            // The rotation pivot is the middle of the band's start.
            roll_vert(req_vert[req_cnt], roll, x0 + 0.5f, y0 + h / 2);
        }
        
        for ( j = 0; j < 4; j++ )
        {
            req_col[ req_cnt][ j] = col;
        }
        
        req_vcnt[req_cnt] = 4;
        req_flg[req_cnt] = flg | 0;
        req_cnt++;
    }

    void drawLine(float x0, float y0, float x1, float y1, Color col)
    {
        drawLine(x0, y0, x1, y1, col, 1, 0);
    }

    void setClip(int x, int y, int sx, int sy)
    {
        // The rectangle is clamped to the screen. The left edge may go as far as −screen_ofx, the
        // top to 0, the right to screen_width and the bottom to screen_height. Example: x = −10
        // with screen_ofx 0 reduces sx by 10 and sets x to 0.
        if ( x < -screen_ofx )
        {
            sx += x - -screen_ofx;
            x = -screen_ofx;
        }
        if ( y < 0 )
        {
            sy += y;
            y = 0;
        }
        if ( x + sx > screen_width ) { sx = screen_width - x; }
        if ( y + sy > screen_height ) { sy = screen_height - y; }

        clip_x = x;
        clip_y = y;
        clip_w = sx;
        clip_h = sy;
    }

    //簡易クリッピングサイズ
    void setClip2(int x, int y, int sx, int sy)
    {
        // The region is stored exactly as given, without clamping to the screen.
        clip_x = x;
        clip_y = y;
        clip_w = sx;
        clip_h = sy;
    }

    //クリッピングを積む
    void setClipPush()
    {
        // This only saves the current region; each push must be matched by one setClipPop, which
        // moves save_clip_idx back.
        save_clip[ save_clip_idx][ 0] = clip_x;
        save_clip[ save_clip_idx][ 1] = clip_y;
        save_clip[ save_clip_idx][ 2] = clip_w;
        save_clip[ save_clip_idx][ 3] = clip_h;
        save_clip_idx++;
    }

    void setClipPop()
    {
        // The saved region is restored through setClip, so a region first set with setClip2 comes
        // back clamped.
        save_clip_idx--;
        setClip(
        save_clip[save_clip_idx][0],
        save_clip[save_clip_idx][1],
        save_clip[save_clip_idx][2],
        save_clip[save_clip_idx][3]);
    }


    //描画終了レイヤを設定する
    public void req_end()
    {
        // The end layer is one below the current camera layer, except that layers 0 and 1 are used
        // as they are.
        int layer = cam_layer;
        if ( layer > 1 ) { layer--; }

        end_cam_layer = layer;
    }

    void setColor(int rgb)
    {
        // Green is taken from bits 8–15, blue from the low byte and red from the byte at shift
        // KEY_DIR_4; each is divided by 255, so 0x80 becomes about 0.502. Alpha is 1.
        req_col2 = new Color( ( (rgb >> KEY_DIR_4) & 0xff ) / 255.0f, ( ( rgb >> 8 ) & 0xff ) / 255.0f, (( rgb ) & 0xff) / 255.0f, 1);
    }

    //透明度も混ぜるRGBα
    void setColor(int rgb, int a)
    {
        // Alpha a is on a 0–255 scale here.
        req_col2 = new Color( ( (rgb >> KEY_DIR_4) & 0xff ) / 255.0f, ( ( rgb >> 8 ) & 0xff ) / 255.0f, (( rgb ) & 0xff) / 255.0f, a / 255.0f );
    }

    int ptn_getWidth(int num)
    {
        // Numbers from 200 up index the pattern table gameLibWork.all_ptn in groups of four, read
        // by _drawImage_f as u, v, w and h. Lower numbers use the whole texture's size.
        if ( num >= 200 ) //TEX_PTNを使用する時
        {
            num -= 200;
            return gameLibWork.all_ptn[ num * 4 + 2];
        }

        return tex_getWidth(num);
    }

    int ptn_getHeight(int num)
    {
        if ( num >= 200 ) //TEX_PTNを使用する時
        {
            num -= 200;
            return gameLibWork.all_ptn[num * 4 + 3];
        }

        return tex_getHeight(num);
    }

    void _drawImage_f(int num, int x, int y, float perx, float pery, float alpha, float rgb_alpha)
    {
        int t;
        float w, h, u, v;

        if ( num >= 200 ) //TEX_PTNを使用する時
        {
            num -= 200;
            // For patterns, the texture number is looked up through all_idx and then
            // shared_data.all_img.
            t = shared_data.all_img[(int)gameLibWork.all_idx[num]];
            w = gameLibWork.all_ptn[num * 4 + 2];
            h = gameLibWork.all_ptn[num * 4 + 3];
            u = gameLibWork.all_ptn[num * 4 + 0];
            v = gameLibWork.all_ptn[num * 4 + 1];
        }
        else
        {
            t = num;
            w = ptn_getWidth(num);
            h = ptn_getHeight(num);
            u = 0;
            v = 0;
        }

        // rgb_alpha scales all three color channels equally, and alpha sets opacity.
        Color c = new Color(rgb_alpha,rgb_alpha,rgb_alpha,alpha);
        drawImage( t, x, y, u, v, w, h, perx, pery, 0, 0, 0, c, c, c, c, 0, 0);
    }

    void _drawImage(int num, int x, int y, int perx, int pery, int alpha, int rgb_alpha)
    {
        // Percentages become factors, so 100 gives 1.0 and 50 gives 0.5.
        _drawImage_f( num, x, y, perx / 100.0f, pery / 100.0f, alpha / 100.0f, rgb_alpha / 100.0f);
    }



    void _drawImage(int num, int x, int y, int perx, int pery)
    {
        _drawImage( num, x, y, perx, pery, 100, 100);
    }

    void _drawImage(int num, int x, int y)
    {
        _drawImage( num, x, y, 100, 100);
    }

    void _drawImageCenter(int num, int x, int y)
    {
        // Only x is centred; y stays the top edge.
        x -= ptn_getWidth(num) / 2;
        _drawImage(num, x, y);
    }


    void fillRect(int x, int y, int w, int h, int flg)
    {
        // The rectangle is filled flat with the current req_col2.
        fillRect( x, y, w, h, flg, req_col2, req_col2, req_col2, req_col2);
    }

    void __fillRect( int x, int y, int w, int h )
    {
        fillRect( x, y, w, h, 0 );
    }

    void fillRect_half(int x, int y, int w, int h, int alpha)
    {
        // alpha is a percentage here, while fillRect_halfRGB takes it on a 0–255 scale.
        Color c = new Color( req_col2.r, req_col2.g, req_col2.b, alpha / 100.0f);
        fillRect(x, y, w, h, 0, c, c, c, c);
    }

    void fillRect_halfRGB(int x, int y, int w, int h, int rgb, int alpha, int blend)
    {
        float r = ( ( rgb >> KEY_DIR_4 ) & 0xff ) / 255.0f;
        float g = ( ( rgb >> 8 ) & 0xff ) / 255.0f;
        float b = ( ( rgb ) & 0xff ) / 255.0f;
        Color c = new Color(r, g, b, alpha / 255.0f);
        int flg = 0;
        if ( blend == Glb.Def.SPR_BLEND_ADD ) { flg = KEY_DIR_4; }
        fillRect(x, y, w, h, flg, c, c, c, c);
    }

    void fill_gradation(int x, int y, int w, int h, int rgb0, int rgb1,
                                  int alpha0, int alpha1, int blend, int vec)
    {
        Color c0 = new Color((((rgb0 >> KEY_DIR_4) & 0xff) / 255.0f), (((rgb0 >> 8) & 0xff) / 255.0f), (((rgb0) & 0xff) / 255.0f), (alpha0 / 100.0f));
        Color c1 = new Color((((rgb1 >> KEY_DIR_4) & 0xff) / 255.0f), (((rgb1 >> 8) & 0xff) / 255.0f), (((rgb1) & 0xff) / 255.0f), (alpha1 / 100.0f));
        int flg = 0;
        if ( blend == Glb.Def.SPR_BLEND_ADD ) { flg = KEY_DIR_4; }
        // Corners go in the order top-left, top-right, bottom-right, bottom-left, so vec 0 gives a
        // top-to-bottom gradient from c0 to c1, and any other value gives left to right.
        if ( vec == 0 ) { fillRect(x, y, w, h, flg, c0, c0, c1, c1); }
        else { fillRect(x, y, w, h, flg, c0, c1, c1, c0); }
    }

    void drawRect(int x, int y, int w, int h)
    {
        drawRect(x, y, w, h, req_col2);
    }

    void drawLine(int x0, int y0, int x1, int y1)
    {
        drawLine(x0, y0, x1, y1, req_col2);
    }

    void drawLineWidth(int x, int y, int w)
    {
        // Ending at x + w − 1 makes the line cover w pixel positions, counting both ends.
        drawLine( x, y, x + w - 1, y);
    }

    void drawLineHeight(int x, int y, int h)
    {
        drawLine( x, y, x, y + h - 1);
    }

    void font_init()
    {
        set_font_type( 0);
    }

    void set_font_type(int type)
    {
        // Only types 0 and 1 set a size, chosen by japan; any other type leaves font_size
        // unchanged.
        switch ( type )
        {
            case 0:
                if ( japan){font_size = KEY_DIR_8;}
                else {font_size = KEY_DIR_6;}
                break;

            case 1:
                if ( japan){font_size = 14;}
                else {font_size = KEY_DIR_1;}
                break;
        }
    }

    void set_font_type_eng(int size)
    {
        // The size is set only when japan is false.
        if ( !japan){font_size = size;}
    }

    void set_font_type2(int size)
    {
        font_size = size;
    }


    //文字数で制限して描画
    int drawString_sub(string str, int x, int y, bool write_flg, int moji_max)
    {
        // The text is cut to at most moji_max characters, which are drawn when write_flg is set.
        // The return value is x advanced by their width. Example: "abcdef" with moji_max 3 uses
        // "abc".
        string w = string.Empty;
        int cnt = 0;
        Color col2 = req_col2;

        // A null string returns 0, not x.
        if ( str == null )
        {
            return 0;
        }

        for ( int i = 0; i < str.Length; i++ )
        {
            char ch = str[i];

            if ( cnt < moji_max )
            {
                w += ch;
                cnt++;
            }
            else
            {
                break;
            }
        }

        if ( w != string.Empty )
        {
            if ( write_flg ) { drawString_wt( w, x, y); }
            x += str_getWidth(w);
        }

        // req_col2 is put back so the caller's current color is unchanged after the call.
        req_col2 = col2;

        return x;
    }

    //通常の画面内文字描画(文字列,座標X,座標Y)
    void drawString(string str, int x, int y)
    {
        // Drawing is limited to 255 characters.
        drawString_sub(str, x, y, true, 255);
    }

    //文字描画(文字列、座標X、座標Y)
    void drawString_wt(string str, int x, int y)
    {
        // fonty moves every string by a shared vertical offset.
        y += fonty;

        if ( bold_flg )
        {
            // Bold type 1 queues four copies of the text in bold_col, each shifted by one pixel
            // up, down, left or right, then the main text last so that it sits on top.
            if ( bold_type == 1 )
            {
                Color c = new Color((((bold_col >> KEY_DIR_4) & 0xff) / 255.0f), (((bold_col >> 8) & 0xff) / 255.0f), (((bold_col) & 0xff) / 255.0f), 1f);
                tex_font_req(str, x-1, y, c);
                tex_font_req(str, x+1, y, c);
                tex_font_req(str, x, y-1, c);
                tex_font_req(str, x, y+1, c);
            }
        }
        tex_font_req(str, x, y, req_col2);
    }

    //中央へ
    void _drawStringCenter(string str, int x, int y)
    {
        x -= str_getWidth(str) / 2;
        drawString(str, x, y);
    }

    //画面右へ
    void drawStringRight(string str, int x, int y)
    {
        x -= str_getWidth(str);
        drawString(str, x, y);
    }

    //動的フォント文字の描画登録
    void draw_dynamic_str_tex( int tno, float x,  float y,  float sx, float sy, Color col, int flg, CharacterInfo cinfo)
    {
        float offset = 0.5f;
        float minx, miny, maxx, maxy;

        minx = cinfo.vert.x;
        miny = cinfo.vert.y;
        maxx = cinfo.width;
        maxy = 24f;                     //一定間隔ですすめる

        x -= draw_pofs;
        y -= draw_pofs;
        maxx += draw_pofs;
        maxy += draw_pofs;

        Rect uvRect = cinfo.uv;
        Rect vertRect = cinfo.vert;
        bool flipped = cinfo.flipped;

        //描画時の頂点設定
        x += vertRect.x * sx;
        y -= vertRect.y * sx;
        float r = x + vertRect.width * sx;
        float b = y - vertRect.height * sy;

        // The glyph's screen box and the clip region in force at this moment are stored under the
        // current req_cnt, reserving that slot. Vertices, UVs and colors are filled in later by
        // dynamic_font_pos_recalc, after all characters have been requested, because requesting
        // characters can rebuild the font texture and move glyph UVs.
        FontStrReqPos tmp_info = new FontStrReqPos();
        tmp_info.x = x;
        tmp_info.y = y;
        tmp_info.r = r;
        tmp_info.b = b;
        tmp_info.col = col;
        tmp_info.flg = flg;
        // The glyph's character is kept as a one-character string so that it can be requested and
        // looked up again.
        tmp_info.str = ( (char)cinfo.index ).ToString();
        tmp_info.cx = clip_x;
        tmp_info.cy = clip_y;
        tmp_info.cw = clip_w;
        tmp_info.ch = clip_h;
        font_str_req_dict.Add( req_cnt, tmp_info );
        req_cnt++;
    }

    void dynamic_font_pos_recalc()
    {
        // All pending characters are requested first, so the texture holds every one of them
        // before any UV is read.
        if ( font_render_flg == 0 )
        {
            foreach ( FontStrReqPos i in font_str_req_dict.Values )
            {
                tex_font_res.RequestCharactersInTexture( i.str );   //マルチ文字カバー
            }
        }

        foreach ( int id in font_str_req_dict.Keys )
        {
            FontStrReqPos tmp_info = font_str_req_dict[id];
            CharacterInfo info;
            if ( tex_font_res.GetCharacterInfo( tmp_info.str[0], out info ) ) 
            {
                Rect uvRect = info.uv;
                float offset = 0.5f;
                float minx, miny, maxx, maxy;

                minx = 0;
                miny = 0;
                maxx = 0;
                maxy = 0;
                // Each box is clipped against the region saved with it. The pixels trimmed from
                // each side are recorded so the UVs can be trimmed to match.
                if ( tmp_info.x < tmp_info.cx )
                {
                    minx = tmp_info.cx - tmp_info.x;
                    tmp_info.x = tmp_info.cx;
                }
                if ( tmp_info.y < tmp_info.cy )
                {
                    miny = tmp_info.cy - tmp_info.y;
                    tmp_info.y = tmp_info.cy;
                }
                if ( tmp_info.r > tmp_info.cx + tmp_info.cw )
                {
                    maxx = tmp_info.r - ( tmp_info.cx + tmp_info.cw );
                    tmp_info.r = tmp_info.cx + tmp_info.cw;
                }
                if ( tmp_info.b > tmp_info.cy + tmp_info.ch )
                {
                    maxy = tmp_info.b - ( tmp_info.cy + tmp_info.ch );
                    tmp_info.b = tmp_info.cy + tmp_info.ch;
                }

                req_tno[ id] = 199;
                set_vert(req_vert[ id], tmp_info.x, tmp_info.y, tmp_info.r, tmp_info.y,
                          tmp_info.r, tmp_info.b + offset, tmp_info.x, tmp_info.b + offset);
                // A flipped glyph lies rotated in the texture, so u and v swap roles and each
                // pixel trim is divided by the other texture dimension.
                if ( info.flipped )
                {
                    offset /= tex_tbl[ 199].width;

                    if ( minx != 0 ) { minx /= tex_tbl[ 199].height; }
                    if ( miny != 0 ) { miny /= tex_tbl[ 199].width; }
                    if ( maxx != 0 ) { maxx /= tex_tbl[ 199].height; }
                    if ( maxy != 0 ) { maxy /= tex_tbl[ 199].width; }
                    req_uv[ id][ 0] = new Vector2(uvRect.x + uvRect.width - miny, uvRect.y - minx);
                    req_uv[ id][ 1] = new Vector2(uvRect.x + uvRect.width - miny, uvRect.y + uvRect.height + maxx);
                    req_uv[ id][ 2] = new Vector2(uvRect.x - offset + maxy, uvRect.y + uvRect.height + maxx);
                    req_uv[ id][ 3] = new Vector2(uvRect.x - offset + maxy, uvRect.y - minx);
                }
                else
                {
                    // In the normal case the trims are divided by the matching texture dimension
                    // and applied to the UVs.
                    offset /= tex_tbl[ 199].height;

                    if ( minx != 0 ) { minx /= tex_tbl[ 199].width; }
                    if ( miny != 0 ) { miny /= tex_tbl[ 199].height; }
                    if ( maxx != 0 ) { maxx /= tex_tbl[ 199].width; }
                    if ( maxy != 0 ) { maxy /= tex_tbl[ 199].height; }
                     
                    req_uv[ id][ 0] = new Vector2(uvRect.x + minx, uvRect.y + uvRect.height + miny);
                    req_uv[ id][ 1] = new Vector2(uvRect.x + uvRect.width - maxx, uvRect.y + uvRect.height + miny);
                    req_uv[ id][ 2] = new Vector2(uvRect.x + uvRect.width - maxx, uvRect.y + offset - maxy);
                    req_uv[ id][3] = new Vector2(uvRect.x + minx, uvRect.y + offset - maxy);
                }

                for ( int i = 0; i < 4; i++ )
                {
                    req_col[ id][ i] = tmp_info.col;
                }
                req_vcnt[ id] = 4;
                req_flg[ id] = tmp_info.flg | 1;
            }
        }

        // The map is emptied so the next frame's glyph requests start from scratch. This method
        // must run after a frame's text requests and before their slots are drawn.
        font_str_req_dict.Clear();
    }    
    
    #region 3D helper
    //-------------------------------
    // 3D helper

    void g3d_init()
    {
    }

    void g3d_camera_init( float x, float y, float w, float h, float near, float far )
    {
        //カメラ設定
        gcam.camera.depth = (float)cam_layer;
        // The camera draws only the objects on layer cam_layer, at a depth equal to that layer
        // number.
        gcam.camera.cullingMask = 1 << cam_layer;
        // The viewport is given in pixels and normalised by the main camera's pixel size. Example:
        // x = 160 on a 640-wide camera gives 0.25.
        gcam.camera.rect = new Rect( x / camera.pixelWidth, y / camera.pixelHeight, w / camera.pixelWidth, h / camera.pixelHeight );
        gcam.camera.orthographic = false;
        gcam.camera.near = near;
        gcam.camera.far = far;
        gcam.camera.transform.position = new Vector3( 0, 0, 0 );
        gcam.camera.transform.rotation = Quaternion.identity;
    }

    void g3d_req_init( float x, float y, float w, float h, float near, float far )
    {
        gcam = gcam_tbl[cam_layer];
        gobj2d = gobj2d_tbl[cam_layer];

        // The top-left y is turned into the bottom-up y that camera viewports use.
        y = screen_height - ( y + h );

        // view_x, view_y and view_scale map screen coordinates to camera pixels.
        g3d_camera_init( view_x + x * view_scale, view_y + y * view_scale,
                         w * view_scale, h * view_scale, near, far );

        gcam.SetActiveRecursively( true );
        gobj2d.SetActiveRecursively( true );
    }

    void set_vert(Vector3[] vert,
                   float x0,float y0,float z0,float x1,float y1,float z1,
                   float x2,float y2,float z2,float x3,float y3,float z3)
    {
        // Unlike the 2D set_vert, this stores the coordinates as given, with explicit z and no
        // draw offset.
        vert[0] = new Vector3(x0, y0, z0);
        vert[1] = new Vector3(x1, y1, z1);
        vert[2] = new Vector3(x2, y2, z2);
        vert[3] = new Vector3(x3, y3, z3);
    }
    #endregion
}
