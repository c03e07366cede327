public partial class gameSystem
{

  /// <summary>
  /// Draws the map_data cells in the window that starts at cell (sx,sy) and spans sizex by sizey
  /// cells, shifted by ofx/ofy pixels, using the texture in all_img[KEY_DIR_30]. It ends by sorting
  /// and transferring every sprite request queued since index 0, not just the ones it added.
  /// </summary>
  private void map_write(GameLib app,int mode,int sx,int sy,int sizex,int sizey,int ofx,int ofy)
  {
    int	i;
    int	j;
    int	f;
    int	g;
    int	up;
    int	hit;
    int	len;
    int	r;
    int	cur_x;
    int	cur_y;
    int	max_x;
    int	max_y;
    int	cur_lx;
    int	adv_x;
    int	u;
    int	v;
    int	w;
    int	x;
    int	y;
    int	z;
    int	len_a;
    int	c;

    int[] dummy = new int[3];
    int yuki_ptn;
    int[] snow_tbl = {
      236,240,114,92,
    };
    // A map_size_x of 0 means there is no map, so it returns before map_data or map_png_tbl are
    // read.
    if(app.map_size_x == 0)
    {
      return;
    }

    // yuki_ptn is the pattern drawn for cells whose code is 255. It stays -1 when scr_hensu[299]
    // is 0. Otherwise map_png_tbl[scr_hensu[299]][0] must be 1 to 4, because it indexes the
    // four-entry snow_tbl after subtracting 1.
    yuki_ptn = -1;
    if(app.scr_hensu[299] > 0)
    {
      yuki_ptn = snow_tbl[map_png_tbl[app.scr_hensu[299]][0]-1];
    }
    // One extra column and row are drawn because the sub-cell scroll remainder can leave part of a
    // cell showing at each edge. At the far edge no extra is added, so reads stay inside map_data.
    // Example: with map_size_x 40 and scr_put_size_x 16, sx of 24 or more draws only sizex
    // columns.
    if(sx < app.map_size_x-app.scr_put_size_x)
    {
      sizex++;
    }
    if(sy < app.map_size_y-app.scr_put_size_y)
    {
      sizey++;
    }

    max_x = sx+sizex;
    max_y = sy+sizey;
    // adv_x is the pixel x of the first column: the view's screen offset minus the scroll
    // remainder, plus the write and stop offsets, minus screen_ofx. Example: with scr_x 100, cell
    // size 48 and every other term 0, 100%48 is 4, so adv_x is -4.
    adv_x = app.scr_ofs_x - app.scr_x % app.map_cel_size+app.map_write_ofx+app.map_stop_err_ofx - screen_ofx;
    // cur_lx keeps the top row's y, so the inner loop can restart at it for each column.
    cur_lx = app.scr_ofs_y - app.scr_y % app.map_cel_size+app.map_write_ofy;
    cur_y = cur_lx;
    __setColor(app,0);

    // In C#, >> binds tighter than &, so v is (sysTim>>4)&3. It cycles through 0 to 3 and changes
    // every 16 ticks, which picks the animation frame offset from map_sea_ofs_tbl.
    v = app.sysTim >> 4 & 3;
    w = (app.sysTim >> 3 & 2) >> 1;
    x = app.sysTim / 3 & 1;
    g = map_png_tbl[app.scr_hensu[299]][0];
    // Only the low 15 bits of the image handle are kept as the texture id; bit 0x8000 is added
    // back only for spr_req_font_set.
    shared_data.map_write_texture = shared_data.all_img[KEY_DIR_30] & 0x7FFF;
    spr_req_font_set(shared_data.map_write_texture|0x8000);
    set_tex_pofs(0.5f);
    tex_req_start(shared_data.map_write_texture);
    // The cell loop and drawAtPointMapBuff_Write_id_end run only when the buffer init succeeds.
    // tex_req_end, the pofs reset and the sprite flush run in either case.
    if(drawAtPointMapBuff_Write_id_init())
    {
      for(i = sx; i < max_x; i++,adv_x+=app.map_cel_size) 
      {
        for(j = sy,cur_y = cur_lx; j < max_y; j++,cur_y+=app.map_cel_size) 
        {
          // The low byte of a cell is its tile code. 255 is the one value drawn with yuki_ptn
          // instead of its own code.
          len_a = app.map_data[i][j] & 0xFF;
          if(len_a < 255)
          {
            if(app.scr_hensu[299] == 0)
            {
              // This range of codes is shifted by the frame offset only on maps where
              // scr_hensu[299] is 0. Other maps draw the code unchanged.
              if(len_a >= KEY_DIR_25 && len_a <= KEY_DIR_SHARP)
              {
                id_drawImageNum(app,len_a+map_sea_ofs_tbl[0][v],adv_x+ofx,cur_y+ofy);
              }
              else
              {
                id_drawImageNum(app,len_a,adv_x+ofx,cur_y+ofy);
              }
            }
            else
            {
              if(dummy[0] != -1)
              {
                hit = 0;
                f = 0;
                if(hit == 0) 
                {
                  id_drawImageNum(app,len_a,adv_x+ofx,cur_y+ofy);
                }
              }
              else
              {
                id_drawImageNum(app,len_a,adv_x+ofx,cur_y+ofy);
              }
            }
          }
          else
          {
            id_drawImageNum(app,yuki_ptn,adv_x+ofx,cur_y+ofy);
          }
        }
      }
      drawAtPointMapBuff_Write_id_end();
    }
    tex_req_end();
    set_tex_pofs(0.0f);
    // The sort and transfer cover all requests from 0 to spr_req_cnt, so sprites queued earlier in
    // the frame are flushed here too.
    SprReqSort(0,shared_data.spr_req_cnt);
    SprReqTrans(0,shared_data.spr_req_cnt,0);
  }

  /// <summary>
  /// Draws the map_ex_data layer with the texture in all_img[KEY_DIR_17], over the same visible
  /// cell window as map_write, adding a shake offset (z,w). No sprite flush follows, unlike
  /// map_write.
  /// </summary>
  private void map_write_ex(GameLib app)
  {
    int	i;
    int	j;
    int	a;
    int	b;
    int	f;
    int	g;
    int	up;
    int	adv_x;
    int	r;
    int	u;
    int	v;
    int	max_x;
    int	max_y;
    int	w;
    int	x;
    int	y;
    int sx;
    int sy;
    int z;
    int ofs_y;
    int cur_y;

    sx = app.scr_x/app.map_cel_size;
    sy = app.scr_y/app.map_cel_size;
    u = app.scr_put_size_x;
    v = app.scr_put_size_y;

    z = 0;
    w = 0;
    // The shake phase comes from the effect's elapsed time when effect 7 is running with more than
    // one tick left, and from sysTim otherwise when back_shake is set. Both take it modulo 6, so
    // shake_pos_tbl needs six (x,y) rows. With neither condition, z and w stay 0.
    if(app.efe_draw_flg == 7 && app.efe_draw_time > 1)
    {
      x = (app.efe_draw_st_time-app.efe_draw_time)%6;
      z = shake_pos_tbl[x][0];
      w = shake_pos_tbl[x][1];
    }
    else if(shared_data.back_shake != 0)
    {
      x = app.sysTim%6;
      z = shake_pos_tbl[x][0];
      w = shake_pos_tbl[x][1];
    }

    // This check comes after the shake lookup; that lookup reads no map data.
    if(app.map_size_x == 0)
    {
      return;
    }
    // As in map_write, an extra column and row cover the partial cells unless the view already
    // touches the map's far edge.
    if(sx < app.map_size_x-app.scr_put_size_x)
    {
      u++;
    }

    if(sy < app.map_size_y-app.scr_put_size_y)
    {
      v++;
    }
    max_x = sx+u;
    max_y = sy+v;
    adv_x = app.scr_ofs_x - app.scr_x % app.map_cel_size+app.map_write_ofx+app.map_stop_err_ofx-screen_ofx;

    ofs_y = app.scr_ofs_y - app.scr_y % app.map_cel_size+app.map_write_ofy;
    cur_y = ofs_y;

    i = app.all_ptn[4922] & 0xffff;
    j = app.all_ptn[4923] & 0xffff;
    shared_data.map_write_texture = shared_data.all_img[KEY_DIR_17] & 0x7FFF;
    spr_req_font_set(shared_data.map_write_texture|0x8000);
    set_tex_pofs(0.5f);
    tex_req_start(shared_data.map_write_texture);
    for(x = sx;x < max_x;++x) 
    {
      cur_y = ofs_y;

      up = i;
      if(adv_x-app.scr_ofs_x+i > app.scr_put_dot_size_x)
      {
        up = app.scr_put_dot_size_x-(adv_x-app.scr_ofs_x);
      }

      for(y = sy;y < max_y;++y) 
      {
        // A low byte of 0xFF marks an empty overlay cell, which is skipped.
        if((app.map_ex_data[x][y]&0xFF) != 0xFF)
        {
          // The low 6 bits select one of 64 consecutive patterns starting at 1230. all_ptn stores
          // four values per pattern, hence b = a*4: source x, source y, width and height.
          a = 1230+(app.map_ex_data[x][y]&0x3F);
          b = a*4;
          // A pattern is drawn only when its image index is below 59. Any other cell is skipped
          // without drawing.
          if(app.all_idx[a] < 59)
          {
            drawAtPointMapBuff_Write(shared_data.map_write_texture,adv_x+z,cur_y+w
              ,app.all_ptn[b+0]&0xffff
              ,app.all_ptn[b+1]&0xffff
              ,app.all_ptn[b+2]&0xffff
              ,app.all_ptn[b+3]&0xffff
              ,1);
          }
        }
        // cur_y moves down one cell per row and is reset to ofs_y at the start of each column,
        // while adv_x moves right once per column.
        cur_y+=app.map_cel_size;
      }

      adv_x+=app.map_cel_size;
    }
    
    tex_req_end();

    set_tex_pofs(0.0f);
  }

  /// <summary>
  /// Renders every split view, from the last (index scr_hensu[290]) down to 0. For each view it
  /// loads the view's scroll state, may shrink the visible width for a bounded map, and may
  /// re-scroll to the tracked character. It then draws map layer 0, the characters, map layer 1 and
  /// the balloons, blacks out space beyond the scroll limits, restores the width and saves the
  /// state back. With two views, a 2-pixel white divider is drawn at view 1's left edge.
  /// </summary>
  private void v2_ctrl_draw(GameLib app)
  {
    int	i;
    int	j;
    int	f;
    int	g;
    int	up;
    int	len;
    int	cur_x;
    int	cur_y;
    int	x;
    int	y;

    for(i = app.scr_hensu[290];i >= 0;--i) 
    {
      app.v2_scr_idx = i;
      app.v2_scr_chr = app.scr_hensu[291+i];
      // gctrl_v2_scr_push and gctrl_v2_scr_pop bracket each view, so everything drawn in between
      // uses that view's scroll fields, and changes are stored back to the view.
      gctrl_v2_scr_push(app,i);

      // f keeps the normal map_put_size_x so it can be restored after the narrowed stop-error
      // width is used for this view.
      f = app.map_put_size_x;
      if(app.map_stop_err_flg != 0)
      {
        app.map_put_size_x = app.map_stop_err_sizex;
        app.scr_put_size_x = app.map_stop_err_sizex;
        app.scr_put_dot_size_x = app.map_stop_err_sizex*app.map_cel_size;
      }

      j = app.scr_x;
      if(app.map_rewrite_flg != 0)
      {
        // When scr_tobi_flg is 0, the view re-centres on its character. When it is 2, it is
        // cleared and the scroll is skipped for this frame. Other values leave both unchanged.
        if(app.scr_tobi_flg == 0)
        {
          gctrl_scroll_map(app,app.gchr_x[app.v2_scr_chr],app.gchr_y[app.v2_scr_chr],0,0,screen_width,screen_height,0);
        }
        else if(app.scr_tobi_flg == 2)
        {
          app.scr_tobi_flg = 0;
        }
      }
      // Layer 1 is drawn after the characters, so its tiles cover them. Layer 0 lies beneath.
      gctrl_scr_map_write(app,app.v2_scr_ofs_x[i],app.v2_scr_ofs_y[i],0);

      char_disp(app);
      gctrl_scr_map_write(app,app.v2_scr_ofs_x[i],app.v2_scr_ofs_y[i],1);
      fukidasi_draw(app);

      if(app.scr_hensu[299] > 0 && app.scr_stop_cnt > 0)
      {
        __setColor(app,0);
        // When the scroll reaches its right limit, the area from the end of the visible tiles to
        // x=960 is filled with color 0. When it reaches its left limit, the area from x=0 to the
        // first tile is filled. Both fills start at the top tile row and are 640 high.
        if(app.scr_x+app.scr_put_dot_size_x >= app.scr_max_x)
        {
          x = app.scr_ofs_x - app.scr_x % app.map_cel_size+app.map_write_ofx+app.map_stop_err_ofx+app.scr_put_dot_size_x;
          g = app.scr_ofs_y - app.scr_y % app.map_cel_size+app.map_write_ofy;
          _fillRect(x,g,960-x,640);
        }
        if(app.scr_x <= app.scr_min_x)
        {
          x = app.scr_ofs_x - app.scr_x % app.map_cel_size+app.map_write_ofx+app.map_stop_err_ofx;
          g = app.scr_ofs_y - app.scr_y % app.map_cel_size+app.map_write_ofy;
          if(x > 0)
          {
            _fillRect(0,g,x,640);
          }
        }
      }

      if(app.map_stop_err_flg == 1)
      {
        __setColor(app,0);
      }
      else if(app.map_stop_err_flg == 2)
      {
        __setColor(app,0);
      }
      // The put sizes are restored from f before the pop, so the narrowed width is never saved
      // into the view's arrays.
      if(app.map_stop_err_flg != 0)
      {
        app.map_put_size_x = (short)f;
        app.scr_put_size_x = app.map_put_size_x;
        app.scr_put_dot_size_x = app.map_put_size_x*app.map_cel_size;
      }
      gctrl_v2_scr_pop(app,i);
    }
    // A nonzero scr_hensu[290] means a second view exists at index 1. The divider is placed one
    // pixel left of its screen offset.
    if(app.scr_hensu[290] != 0)
    {
      __setColor(app,0xFFFFFF);
      _fillRect(app.v2_scr_ofs_x[1]-1,app.v2_scr_ofs_y[1],2,app.v2_scr_put_dot_size_y[1]);

    }
  }

  /// <summary>
  /// Only bit 0 is kept, so scr_hensu[290] is always 0 or 1. Example: cnt 2 gives 0 (a single
  /// view), and cnt 3 gives 1 (two views).
  /// </summary>
  private void v2_scr_cnt_set(GameLib app,int cnt)
  {
    app.scr_hensu[290] = (short)(cnt&0x001);
  }

  /// <summary>
  /// Copies view idx's saved scroll state into the single set of active scroll fields that the map
  /// and character drawing read.
  /// </summary>
  private void v2_scr_push(GameLib app,int idx)
  {
    app.scr_x = app.v2_scr_x[idx];
    app.scr_y = app.v2_scr_y[idx];
    app.scr_min_x = app.v2_scr_min_x[idx];
    app.scr_min_y = app.v2_scr_min_y[idx];
    app.scr_max_x = app.v2_scr_max_x[idx];
    app.scr_max_y = app.v2_scr_max_y[idx];
    app.scr_put_size_x = app.v2_scr_put_size_x[idx];
    app.scr_put_size_y = app.v2_scr_put_size_y[idx];
    app.scr_put_dot_size_x = app.v2_scr_put_dot_size_x[idx];
    app.scr_put_dot_size_y = app.v2_scr_put_dot_size_y[idx];
    app.scr_ofs_x = app.v2_scr_ofs_x[idx];
    app.scr_ofs_y = app.v2_scr_ofs_y[idx];
    app.mini_scr_x = app.v2_mini_scr_x[idx];
    app.mini_scr_y = app.v2_mini_scr_y[idx];
    app.mini_scr_put_size_x = app.v2_mini_scr_put_size_x[idx];
    app.mini_scr_put_size_y = app.v2_mini_scr_put_size_y[idx];
    app.mini_scr_put_dot_size_x = app.v2_mini_scr_put_dot_size_x[idx];
    app.mini_scr_put_dot_size_y = app.v2_mini_scr_put_dot_size_y[idx];
  }

  /// <summary>
  /// Stores the active scroll fields back into view idx. It must be called with the same idx as the
  /// preceding push, or one view's state overwrites another's.
  /// </summary>
  private void v2_scr_pop(GameLib app,int idx)
  {
    app.v2_scr_x[idx] = app.scr_x;
    app.v2_scr_y[idx] = app.scr_y;
    app.v2_scr_min_x[idx] = app.scr_min_x;
    app.v2_scr_min_y[idx] = app.scr_min_y;
    app.v2_scr_max_x[idx] = app.scr_max_x;
    app.v2_scr_max_y[idx] = app.scr_max_y;
    app.v2_scr_put_size_x[idx] = app.scr_put_size_x;
    app.v2_scr_put_size_y[idx] = app.scr_put_size_y;
    app.v2_scr_put_dot_size_x[idx] = app.scr_put_dot_size_x;
    app.v2_scr_put_dot_size_y[idx] = app.scr_put_dot_size_y;
    app.v2_scr_ofs_x[idx] = app.scr_ofs_x;
    app.v2_scr_ofs_y[idx] = app.scr_ofs_y;
    app.v2_mini_scr_x[idx] = app.mini_scr_x;
    app.v2_mini_scr_y[idx] = app.mini_scr_y;
    app.v2_mini_scr_put_size_x[idx] = app.mini_scr_put_size_x;
    app.v2_mini_scr_put_size_y[idx] = app.mini_scr_put_size_y;
    app.v2_mini_scr_put_dot_size_x[idx] = app.mini_scr_put_dot_size_x;
    app.v2_mini_scr_put_dot_size_y[idx] = app.mini_scr_put_dot_size_y;
  }

  /// <summary>
  /// Sets view idx's scroll limits. When all four limits are 0, there are no limits and the stop
  /// flags stay cleared. The stop flags and offset live on app, not per view, so the last call sets
  /// them for every view.
  /// </summary>
  private void v2_scr_stop_set(GameLib app,int idx,int min_x,int min_y,int max_x,int max_y)
  {
    app.map_stop_err_flg = 0;
    app.map_stop_err_ofx = 0;
    if(min_x != 0 || max_x != 0 || min_y != 0 || max_y != 0)
    {
      // When the limited width is narrower than the normal view, the drawn width becomes
      // ceil(screen_width/60) cells, and the map is centred by half the gap. Example: 16 cells of
      // 60 give 960; limits 0..600 give map_stop_err_ofx (960-600)/2 = 180. The flag is 2, or 1
      // when min_x is nonzero.
      if(max_x-min_x < app.map_put_size_x * app.map_cel_size)
      {
        app.map_stop_err_flg = 2;
        app.map_stop_err_sizex = (short)((screen_width+59)/60);
        app.map_stop_err_ofx = (short)((app.map_put_size_x*app.map_cel_size-(max_x-min_x))/2);
        if(min_x != 0)
        {
          app.map_stop_err_flg = 1;
        }
      }
    }

    app.v2_scr_min_x[idx] = min_x;
    app.v2_scr_min_y[idx] = min_y;
    app.v2_scr_max_x[idx] = max_x;
    app.v2_scr_max_y[idx] = max_y;
  }

  /// <summary>
  /// Initialises view idx to track character chr. The view's scroll position starts at the
  /// character's coordinates, its sizes are stored in both cells and pixels, and its mini-map copy
  /// starts at the same position with the mini-map sizes.
  /// </summary>
  private void v2_scr_data_set(GameLib app,
    int idx,int chr,int ofs_x,int ofs_y,
    int put_x,int put_y)
  {
    app.scr_hensu[291+idx] = (short)chr;
    app.v2_scr_x[idx] = app.gchr_x[chr];
    app.v2_scr_y[idx] = app.gchr_y[chr];
    app.v2_scr_put_size_x[idx] = put_x;
    app.v2_scr_put_size_y[idx] = put_y;
    app.v2_scr_put_dot_size_x[idx] = put_x*app.map_cel_size;
    app.v2_scr_put_dot_size_y[idx] = put_y*app.map_cel_size;
    app.v2_scr_ofs_x[idx] = ofs_x;
    app.v2_scr_ofs_y[idx] = ofs_y;
    app.v2_mini_scr_x[idx] = app.v2_scr_x[idx];
    app.v2_mini_scr_y[idx] = app.v2_scr_y[idx];
    app.v2_mini_scr_put_size_x[idx] = app.mini_map_put_size_x;
    app.v2_mini_scr_put_size_y[idx] = app.mini_map_put_size_y;
    app.v2_mini_scr_put_dot_size_x[idx] = app.mini_map_put_size_x*app.map_cel_size;
    app.v2_mini_scr_put_dot_size_y[idx] = app.mini_map_put_size_y*app.map_cel_size;
  }

  /// <summary>
  /// Returns the first view whose area, widened by one cell to the left and top, overlaps chr's
  /// bounding box, or -1 when none does. Example: a view at x 0 with cells of 48 counts a character
  /// at x -40 that is 10 wide, since -30 &gt; -48.
  /// </summary>
  private int v2_chr_view_idx_area_get(GameLib app,int chr)
  {
    int i;
    int x;
    int y;
    int wid;
    int ht;

    x = app.gchr_x[chr];
    y = app.gchr_y[chr];
    wid = app.gchr_atr_size_x[chr];
    ht = app.gchr_atr_size_y[chr];
    for(i = 0;i <= app.scr_hensu[290];++i) 
    {
      if(x+wid > app.v2_scr_x[i]-app.map_cel_size && x < app.v2_scr_x[i]+app.v2_scr_put_dot_size_x[i] &&
        y+ht> app.v2_scr_y[i]-app.map_cel_size && y < app.v2_scr_y[i]+app.v2_scr_put_dot_size_y[i])
      {
        return i;
      }
    }
    return -1;
  }

  private void char_view_change(GameLib app,int num)
  {
    gctrl_char_view_change(app,num);
  }

  /// <summary>
  /// Returns the view that tracks chr. View 0 is checked first, so it wins if both track chr. View
  /// 1 counts only when two views exist, and -1 means chr is tracked by no view.
  /// </summary>
  private int v2_chr_view_chk(GameLib app,int chr)
  {
    if(app.scr_hensu[291] == chr)
    {
      return 0;
    }

    if(app.scr_hensu[290] == 1 && app.scr_hensu[292] == chr)
    {
      return 1;
    }
    return -1;
  }

  private void image_ptn_set(GameLib app,int name,int imgIdx,short[] ptnTbl,int ptnIdx,int num,int pal)
  {
    java_image_ptn_set_sub(app,name,imgIdx,ptnTbl,ptnIdx,num,pal,-1,0);
  }

  private void image_ptn_setE(GameLib app,string name,int imgIdx,short[] ptnTbl,int ptnIdx,int num,int pal)
  {
    string wn;

    // For non-Japanese builds the name gets an "e" prefix, e.g. "abc" becomes "eabc".
    if(japan)
    {
      wn = name;
    }
    else
    {
      wn = "e";
      wn += name;
    }
    image_ptn_set_name(app,wn,imgIdx,ptnTbl,ptnIdx,num,pal);
  }

  private void image_ptn_set_name(GameLib app,string name,int imgIdx,short[] ptnTbl,int ptnIdx,int num,int pal)
  {
    string f;

    // The file name is name_ followed by num as at least three digits, e.g. "abc" and 7 give
    // "abc_007"; 1234 stays four digits.
    f = string.Format("{0}_{1:D3}",name,num);
    if(app.cut_cen_data_flg)
    {
      java_image_ptn_set_file(app,f,imgIdx,ptnTbl,ptnIdx,pal,1);
    }
    else
    {
      java_image_ptn_set_file(app,f,imgIdx,ptnTbl,ptnIdx,pal,0);
    }
    // The slot is marked as type 1 without checking whether the load produced an image.
    app.img_type_tbl[imgIdx] = 1;
  }

  private void image_ptn_set_pngE(GameLib app,string name,int imgIdx,short[] ptnTbl,int ptnIdx,int num,int pal)
  {
    string wn;

    if(japan)
    {
      wn = name;
    }
    else
    {
      wn = "e";
      wn += name;
    }
    image_ptn_set_name_png(app,wn,imgIdx,ptnTbl,ptnIdx,num,pal);
  }

  private void image_ptn_set_name_png(GameLib app,string name,int imgIdx,short[] ptnTbl,int ptnIdx,int num,int pal)
  {
    string f;

    f = string.Format("{0}_{1:D3}",name,num);
    if(app.cut_cen_data_flg)
    {
      java_image_ptn_set_file_png(app,f,imgIdx,ptnTbl,ptnIdx,pal,1);
    }
    else
    {
      java_image_ptn_set_file_png(app,f,imgIdx,ptnTbl,ptnIdx,pal,0);
    }
    app.img_type_tbl[imgIdx] = 1;
  }

  private int image_set(GameLib app,sbyte[] buf,int imgIdx,int size)
  {
    int ret;

    ret = java_image_set(buf,imgIdx,size);
    // The slot is marked as type 1 only when java_image_set does not return -1. That result is
    // passed back unchanged.
    if(ret != -1)
    {
      app.img_type_tbl[imgIdx] = 1;
    }
    return ret;
  }

  private int image_set_png(GameLib app,string name,int imgIdx)
  {
    java_image_ptn_set_file_png(app,name,imgIdx,null,0,0,1);
    // Success is judged by the slot's handle in all_img: -1 means no image. The handle itself is
    // returned.
    if(shared_data.all_img[imgIdx] != -1)
    {
      app.img_type_tbl[imgIdx] = 1;
    }
    return shared_data.all_img[imgIdx];
  }

  private void image_delete(GameLib app,int imgIdx)
  {
    Iimage_free(imgIdx);
    // Type 0 makes draw_ptn_sub and the other type checks skip this slot.
    app.img_type_tbl[imgIdx] = 0;
  }

  private int get_image_size(GameLib app,int imgIdx,int get_size_flg)
  {
    int result = 0;
    // get_size_flg 0 returns the width; any other value returns the height.
    if(get_size_flg == 0)
    {
      result = Iget_image_width(shared_data.all_img[imgIdx]);
    }
    else
    {
      result = Iget_image_height(shared_data.all_img[imgIdx]);
    }
    return result;
  }

  private int chk_use_image(GameLib app,int imgIdx)
  {
    int ret = 0;
    if(shared_data.all_img[imgIdx] != -1)
    {
      ret = 1;
    }
    return ret;
  }

  private int tex_image_set(GameLib app,sbyte[] buff,int texIdx,int size)
  {
    return 0;
  }

  private void draw_ptn_sub_old(GameLib app,int ptn,int x,int y,int img,int zoom)
  {
    if(shared_data.all_img[img] != -1)
    {
      int off = ptn*4;
      int sx = app.all_ptn[off+0];
      int sy = app.all_ptn[off+1];
      int wd = app.all_ptn[off+2];
      int ht = app.all_ptn[off+3];
      SprReq(shared_data.all_img[img],x,y,sx,sy,wd,ht,0,0,zoom,zoom,0,-1,0);
    }
  }

  private void draw_ptn(GameLib app,int ptn,int x,int y)
  {
    draw_ptn_sub(app,ptn,x,y,100,100,0);
  }

  /// <summary>
  /// Draws pattern ptn from the image all_idx[ptn], by type. Type 1 goes to SprReqSub; type 2 goes
  /// to drawTex3D_img; any other type draws nothing.
  /// </summary>
  private void draw_ptn_sub(GameLib app,int ptn,int x,int y,int scalex,int scaley,int alpha_flg)
  {
    int off;
    int rotate = 0;
    int trans = 0;
    int alpha = 100;

    if(app.img_type_tbl[app.all_idx[ptn]] == 1)
    {
      off = ptn*4;
      rotate = 0;
      // trans_mode 1 to 3 rotate by 90, 180 and 270 degrees. Modes 4 to 7 also set
      // sprite_hanten_flg, with 4 not rotating and 5 to 7 rotating like 1 to 3. The flag is
      // cleared after the request, so it affects only this sprite.
      switch(app.trans_mode)
      {
      case 5:
        shared_data.sprite_hanten_flg = 1;
        rotate = 90;
        break;
      case 1:
        rotate = 90;
        break;
      case 6:
        shared_data.sprite_hanten_flg = 1;
        rotate = 180;
        break;
      case 2:
        rotate = 180;
        break;
      case 7:
        shared_data.sprite_hanten_flg = 1;
        rotate = 270;
        break;
      case 3:
        rotate = 270;
        break;
      case 4:
        shared_data.sprite_hanten_flg = 1;
        break;
      }


      // alpha_flg 2 and 4 select blend bits 0x1000 and 0x2000. Flag 1 halves alpha to 50, and flag
      // 5 uses app.draw_req_alpha. Any other value draws fully opaque with no blend bits.
      if(alpha_flg == 2)
      {
        trans = 0x1000;
      }
      else if(alpha_flg == 1)
      {
        alpha = 50;
      }
      else if(alpha_flg == 4)
      {
        trans = 0x2000;
      }
      else if(alpha_flg == 5)
      {
        alpha = app.draw_req_alpha;
      }

      SprReqSub(shared_data.all_img[app.all_idx[ptn]],x,y
      ,app.all_ptn[off+0],app.all_ptn[off+1],app.all_ptn[off+2],app.all_ptn[off+3]
      ,0,0,scalex,scaley,rotate,-1,trans,alpha,100);
      shared_data.sprite_hanten_flg = 0;
    }
    else if(app.img_type_tbl[app.all_idx[ptn]] == 2)
    {
      drawTex3D_img(app,app.all_idx[ptn],ptn,x,y,0,alpha_flg,100);
    }
  }
  
  /// <summary>
  /// Intersects the clip rectangle with the pattern's rectangle placed at (x,y), then draws only
  /// that part, offsetting the source by how far the clip starts inside. Example: pattern 100x50 at
  /// (10,10) with clip (0,0,60,100) draws 50x50 at (10,10) from the pattern's own origin.
  /// </summary>
  private void draw_ptn_clip(GameLib app,int ptn,int x,int y,int cx,int cy,int cwh,int cht)
  {
    int sad;

    sad = ptn*4;
    if(cx < x)
    {
      cwh -= x-cx;
      cx = x;
    }

    if(cy < y)
    {
      cht -= y-cy;
      cy = y;
    }

    if(cx+cwh > x + (app.all_ptn[sad+2]&0xFFFF))
    {
      cwh -= (cx+cwh)-(x+(app.all_ptn[sad+2]&0xFFFF));
    }
    if(cy+cht > y + (app.all_ptn[sad+3]&0xFFFF))
    {
      cht -= (cy+cht)-(y+(app.all_ptn[sad+3]&0xFFFF));
    }

    if(app.img_type_tbl[app.all_idx[ptn]] == 2)
    {
      drawTex3D_img_sub(app,app.all_idx[ptn],ptn,x,y,0,0,100,cx,cy,cwh,cht);
    }
    else
    {
      IdrawImageNumCut(app.all_idx[ptn],cx,cy,app.all_ptn[sad+0]+(cx-x),app.all_ptn[sad+1]+(cy-y),cwh,cht);
    }
  }

  private void draw_ptn_center(GameLib app,int ptn,int x,int y)
  {
    int ptn_sad = ptn*4;
    // Only x is centred, by half the pattern width (width 64 moves it 32 left); y stays the top
    // edge.
    x -= ((app.all_ptn[ptn_sad+2]&0xFFFF)/2);
    if(app.img_type_tbl[app.all_idx[ptn]] == 1)
    {
      draw_ptn(app,ptn,x,y);
    }
    else if(app.img_type_tbl[app.all_idx[ptn]] == 2)
    {
      drawTex3D_img(app,app.all_idx[ptn],ptn,x,y,0,0,100);
    }
  }

  private void draw_ptn_trans(GameLib app,int ptn,int x,int y,int flg,int alpha)
  {
    int sad;

    // Type 1 images draw uncut, with flg and alpha ignored.
    if(app.img_type_tbl[app.all_idx[ptn]] == 1)
    {
      sad = ptn*4;
      IdrawImageNumCut(app.all_idx[ptn],x,y,app.all_ptn[sad+0],app.all_ptn[sad+1],app.all_ptn[sad+2],app.all_ptn[sad+3]);
    }
    else if(app.img_type_tbl[app.all_idx[ptn]] == 2)
    {
      // flg is a one-bit mask: 0x01 to 0x40 map to trans_mode 1 to 7, and any other value maps to
      // 0. trans_mode is set to 0 afterwards, so a mode set before the call does not survive it.
      switch(flg)
      {
      case 0x01:
        app.trans_mode = 1;
        break;
      case 0x02:
        app.trans_mode = 2;
        break;
      case 0x04:
        app.trans_mode = 3;
        break;
      case 0x08:
        app.trans_mode = 4;
        break;
      case 0x10:
        app.trans_mode = 5;
        break;
      case 0x20:
        app.trans_mode = 6;
        break;
      case 0x40:
        app.trans_mode = 7;
        break;
      default:
        app.trans_mode = 0;
        break;
      }
      drawTex3D_img(app,app.all_idx[ptn],ptn,x,y,0,alpha,100);
      app.trans_mode = 0;
    }
  }

  private void draw_chr_delete(GameLib app,int ptn,int x,int y,int img,int scale,int y2,int c_sizY)
  {
    int off;
    int rotate = 0;
    int alpha = 100;

    off = ptn*4;
    int sizy = app.all_ptn[off+3]&0xFFFF;
    // The cut line rises as btldeathTime counts down: y2+c_sizY - c_sizY/5*(5-t). Example: y2 200,
    // c_sizY 100, t 3 gives 300-20*2 = 260. At t 5 it is 300, and at t 0 or below it is 0.
    app.draw_chr_line = y2+c_sizY;
    app.draw_chr_line -= c_sizY/5*(5-app.btldeathTime);
    if(app.btldeathTime <= 0)
    {
      app.draw_chr_line = 0;
    }

    // The part below the cut line is removed. If nothing is left, the method returns before
    // changing draw_tex_scale or any flags.
    if(y+sizy > app.draw_chr_line)
    {
      sizy -= (y+sizy)-app.draw_chr_line;
      if(sizy <= 0)return;
    }

    // A negative img means the pattern's own image from all_idx is used.
    if(img < 0)
    {
      img = app.all_idx[ptn];
    }
    app.draw_tex_scale = scale;
    app.cut_cancel_flg = 1;

    rotate = 0;
    switch(app.trans_mode)
    {
    case 5:
      shared_data.sprite_hanten_flg = 1;
      rotate = 90;
      break;
    case 1:
      rotate = 90;
      break;
    case 6:
      shared_data.sprite_hanten_flg = 1;
      rotate = 180;
      break;
    case 2:
      rotate = 180;
      break;
    case 7:
      shared_data.sprite_hanten_flg = 1;
      rotate = 270;
      break;
    case 3:
      rotate = 270;
      break;
    case 4:
      shared_data.sprite_hanten_flg = 1;
      break;
    }

    // The kept height is doubled, then capped at the pattern's full height, before the request is
    // made.
    sizy *= 2;
    if(sizy > app.all_ptn[off+3])
    {
      sizy = app.all_ptn[off+3];
    }
    set_tex_pofs(0.3f);
    SprReqSub(shared_data.all_img[img],x,y
      ,app.all_ptn[off+0],app.all_ptn[off+1],app.all_ptn[off+2],sizy
      ,0,0,app.draw_tex_scale,app.draw_tex_scale,rotate,-1,0,alpha,100);
    set_tex_pofs(0.0f);
    shared_data.sprite_hanten_flg = 0;
    app.draw_tex_scale = 100;
  }

  private void draw_kage_delete(GameLib app,int x,int y,int c_sizY,int idx)
  {
  }

  private void draw_parts_delete(GameLib app,int ptn,int x,int y,int y2,int c_sizY)
  {
    int off;
    int rotate = 0;
    int alpha = 100;

    off = ptn*4;
    int sizy = app.all_ptn[off+3]&0xFFFF;
    // For trans_mode 1, 3, 5 and 7 (90 and 270 degree turns), the pattern's width is its on-screen
    // height, so it is used as the starting height.
    if(app.trans_mode == 1 || app.trans_mode == 3 || app.trans_mode == 5 || app.trans_mode == 7)
    {
      sizy = app.all_ptn[off+2]&0xFFFF;
    }
    app.draw_chr_line = y2+c_sizY;
    app.draw_chr_line -= c_sizY/5*(5-app.btldeathTime);
    if(app.btldeathTime <= 0)
    {
      app.draw_chr_line = 0;
    }


    if(y+sizy > app.draw_chr_line)
    {
      sizy -= (y+sizy)-app.draw_chr_line;
      if(sizy <= 0)return;
    }
    int sizx;
    int tmp;
    int rain2;
    int rain3;
    int rain4;

    sizx = app.all_ptn[off+2]&0xFFFF;
    rain4 = app.all_ptn[off+3]&0xFFFF;

    int ex;
    int ey;
    rain2 = sizx;
    rain3 = rain4;
    ex = x;
    ey = y;
    // Negative positions are clamped into rain2/rain3, and the two are swapped for 90 and 270
    // degree turns. The request itself still uses the unclamped ex, ey.
    if(x < 0)
    {
      rain2 += x;
      x = 0;
    }
    if(y < 0)
    {
      rain3 += y;
      y = 0;
    }
    if(app.trans_mode == 1 || app.trans_mode == 3 || app.trans_mode == 5 || app.trans_mode == 7)
    {
      tmp = rain2;
      rain2 = rain3;
      rain3 = tmp;
    }
    rotate = 0;
    switch(app.trans_mode)
    {
    case 5:
      shared_data.sprite_hanten_flg = 1;
      rotate = 90;
      break;
    case 1:
      rotate = 90;
      break;
    case 6:
      shared_data.sprite_hanten_flg = 1;
      rotate = 180;
      break;
    case 2:
      rotate = 180;
      break;
    case 7:
      shared_data.sprite_hanten_flg = 1;
      rotate = 270;
      break;
    case 3:
      rotate = 270;
      break;
    case 4:
      shared_data.sprite_hanten_flg = 1;
      break;
    }

    SprReqSub(shared_data.all_img[app.all_idx[ptn]],ex,ey
      ,app.all_ptn[off+0],app.all_ptn[off+1],rain2,sizy
      ,0,0,100,100,rotate,-1,0,alpha,100);

    shared_data.sprite_hanten_flg = 0;
    // i3d_flush runs right after each part, so it is sent before any later requests.
    i3d_flush(app);
  }

  /// <summary>
  /// Same as draw_ptn, but the image index is given directly instead of taken from all_idx[ptn].
  /// </summary>
  private void draw_ptn_img(GameLib app,int ptn,int x,int y,int img)
  {
    if(app.img_type_tbl[img] == 1)
    {
      int sad = ptn*4;
      IdrawImageNumCut(img,x,y,app.all_ptn[sad+0],app.all_ptn[sad+1],app.all_ptn[sad+2],app.all_ptn[sad+3]);
    }
    else if(app.img_type_tbl[img] == 2)
    {
      drawTex3D_img(app,img,ptn,x,y,0,0,100);
    }
  }

  private void draw_ptn_img_scale(GameLib app,int ptn,int x,int y,int img,int scale,int flg)
  {
    int off;
    int rotate = 0;
    int trans = 0;

    // Type 1 scales both axes by scale and honours only flg values 2 and 4. Type 2 passes flg and
    // scale through to drawTex3D_img.
    if(app.img_type_tbl[img] == 1)
    {
      off = ptn*4;
      rotate = 0;
      switch(app.trans_mode)
      {
      case 5:
        shared_data.sprite_hanten_flg = 1;
        rotate = 90;
        break;
      case 1:
        rotate = 90;
        break;
      case 6:
        shared_data.sprite_hanten_flg = 1;
        rotate = 180;
        break;
      case 2:
        rotate = 180;
        break;
      case 7:
        shared_data.sprite_hanten_flg = 1;
        rotate = 270;
        break;
      case 3:
        rotate = 270;
        break;
      case 4:
        shared_data.sprite_hanten_flg = 1;
        break;
      }

      if(flg == 2)
      {
        trans = 0x1000;
      }
      else if(flg == 4)
      {
        trans = 0x2000;
      }
      SprReqSub(shared_data.all_img[img],x,y
      ,app.all_ptn[off+0],app.all_ptn[off+1],app.all_ptn[off+2],app.all_ptn[off+3]
      ,0,0,scale,scale,rotate,-1,trans,100,100);
      shared_data.sprite_hanten_flg = 0;
    }
    else if(app.img_type_tbl[img] == 2)
    {
      drawTex3D_img(app,img,ptn,x,y,0,flg,scale);
    }
  }

  private void draw_kazu(GameLib app,int data,int zketa,int psX,int psY)
  {
    draw_kazu_img(app,data,zketa,psX,psY,0,0);
  }

  /// <summary>
  /// Draws the decimal digits of data from right to left, starting at psX, with pattern
  /// tbl[col]+digit. zketa is the minimum digit count, padded with zeros. Example: 42 with zketa 4
  /// draws 2, 4, 0, 0, and 0 with zketa 0 still draws one 0.
  /// </summary>
  private void draw_kazu_img_sub(GameLib app,int data,int zketa,int psX,int psY,int scalex,int scaley,int col,int img_no,int w_size)
  {
    int g = KEY_SENSOR_INIT;
    int[] tbl = {
      0,KEY_DIR_1,KEY_DIR_14,KEY_DIR_27,KEY_DIR_ANA_ALL3
    };

    int[,] ofs = {
        {KEY_DIR_ANA_ALL,14}
        ,{KEY_DIR_28,KEY_DIR_0}
        ,{100,KEY_DIR_16}
    };

    int f = 0;
    // Negative input is drawn as its magnitude, with a sign pattern added afterwards.
    if(data < 0)
    {
      f = 1;
      data = -data;
    }
    do
    {
      g = data%10;
      data /= 10;
      // A w_size of 0 uses ofs[img_no,0] as the scale on both axes and ofs[img_no,1] as the step.
      // Otherwise scalex, scaley and w_size are used.
      if(w_size == 0)
      {
        draw_ptn_sub(app,tbl[col]+g,psX,psY,ofs[img_no,0],ofs[img_no,0],0);
        psX -= ofs[img_no,1];
      }
      else
      {
        draw_ptn_sub(app,tbl[col]+g,psX,psY,scalex,scaley,0);
        psX -= w_size;
      }
      if(zketa != 0)
      {
        zketa--;
      }

    }while(data != 0 || zketa != 0);

    // The sign pattern 11+col*KEY_DIR_1 goes one step left of the last digit, always at the ofs
    // scale, even when w_size was given.
    if(f != 0)
    {
        int i = 11+col*KEY_DIR_1;
        if(i >= 0)
        {
           draw_ptn_sub(app,i,psX,psY,ofs[img_no,0],ofs[img_no,0],0);
        }
    }
  }

  private void draw_kazu_img(GameLib app,int data,int zketa,int psX,int psY,int col,int img_no)
  {
    draw_kazu_img_sub(app,data,zketa,psX,psY,100,100,col,img_no,0);
  }
  
  /// <summary>
  /// Draws a number roughly centred on psX, with digits scaled by ofs[img_no,0]+ofs_size. Each step
  /// is ofs[img_no,1]*(1+ofs_size), and only the low 1-bit... zero padding comes from zketa.
  /// </summary>
  private void draw_btl_kazu_img(GameLib app,int data,int zketa,int psX,int psY,int col,int img_no,int ofs_size)
  {
    int g = 7;
    int[] tbl = {
      KEY_DIR_1,KEY_DIR_27,0,KEY_DIR_14
    };

    int[,] ofs = {
      {100,KEY_DIR_20}
      ,{80,KEY_DIR_8}
    };

    int f = 0;
    // The start shifts right by half the span of the digits, taken from kazu_keta_get's count.
    // Example: ofs_size 0, step 20 and three digits put the ones digit at psX+10 and the hundreds
    // digit at psX-30.
    psX += ((ofs[img_no,1]*(kazu_keta_get(app,data)-1))>>1) - (ofs[img_no,1]>>1) - (ofs_size)*ofs[img_no,1]/2 + (ofs_size)*ofs[img_no,1]/2*(kazu_keta_get(app,data)-1);
    do
    {
      g = data%10;
      data /= 10;
      draw_ptn_sub(app,tbl[col]+g,psX,psY,ofs[img_no,0]+(ofs_size),ofs[img_no,0]+(ofs_size),0);
      psX -= ofs[img_no,1]+(ofs_size*ofs[img_no,1]);
      if(zketa != 0)
      {
        zketa--;
      }

    }while(data != 0 || zketa != 0);
  }
}
