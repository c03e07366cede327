/*
 * Queued effect requests are turned into particle objects here. Basic shapes, lines, images and
 * text are drawn through a 2D path and a half-transparent 3D path, and file closing, file reading
 * and sound requests are handled here too. draw_req_effect counts down each of its 100 effect
 * slots and spawns the particle through efe_particle_set. ani_link_req expands one animation
 * number into a chain of efe_req calls. Along the way it uses pos_mov_efe_chk for positions and
 * the five-pair one_draw_efe_idx list to skip one-shot repeats. The shape helpers set
 * shared_data.alpha_mode before drawing and reset it to 0 afterward. A 3D draw sets draw_3d_flg,
 * and the next opaque 2D draw flushes that pending batch first with i3d_flush.
 */
using UnityEngine;
using System;

public partial class gameSystem
{
  /// <summary>
  /// Walks all 100 effect slots. A slot is live while neither its effect number nor its file number
  /// is -1. A live slot with a wait of 3 is decremented on three calls and spawns on the fourth.
  /// Positions are stored in hundredths, so a stored x of 250 becomes 2.5f.
  /// </summary>
  void draw_req_effect(int mode, int z_mode)
  {
    for (int i = 0; i < 100; i++)
    {
      if (shared_data.efe_buff_data_efe_no[i] != -1 && efe_buff_data_efe_file_no[i] != -1)
      {
        if (efe_buff_data_mk_wait[i] == 0)
        {
          if (shared_data.efe_buff_data_efe_no[i] < 300)
          {
            // Slot modes 1 to btl_ply_max spawn unrotated with z_vec 1, and higher modes spawn
            // turned 180 with z_vec -1. With btl_ply_max 3, mode 3 gives 2 < 3 and takes the first
            // branch, while mode 4 takes the second.
            if (efe_buff_data_mode[i] - 1 < shared_data.btl_ply_max)
            {
              efe_buff_obj[i] = efe_particle_set(shared_data.efe_buff_data_efe_no[i], (float)shared_data.efe_buff_data_x[i] / 100,
                             (float)shared_data.efe_buff_data_y[i] / 100, (float)shared_data.efe_buff_data_z[i] / 100,
                             0, 1, efe_buff_data_size[i], efe_buff_hatudou_pos[i], efe_buff_target_pos[i], string.Empty);
            }
            else
            {
              efe_buff_obj[i] = efe_particle_set(shared_data.efe_buff_data_efe_no[i], (float)shared_data.efe_buff_data_x[i] / 100, (float)shared_data.efe_buff_data_y[i] / 100,
                             (float)shared_data.efe_buff_data_z[i] / 100, 180, -1, efe_buff_data_size[i],
                             efe_buff_hatudou_pos[i], efe_buff_target_pos[i], string.Empty);
            }
          }

          // The file number is cleared even when the effect number is 300 or more and nothing
          // spawned. The slot is therefore consumed once its wait runs out, and it is never
          // spawned twice.
          efe_buff_data_efe_file_no[i] = -1;
        }
        else
        {
          efe_buff_data_mk_wait[i]--;
        }
      }
    }
    shared_data.draw_counter = 0;
  }

  /// <summary>
  /// Sets every entry of seven request tables to -1. The row and column counts passed here must not
  /// exceed the real array sizes, or the clear throws IndexOutOfRangeException.
  /// </summary>
  void request_data_reset()
  {
    request_img_data_clear(img_req_data, -1, 100, 8);
    request_img_data_clear(si_req_data, -1, 64, 12);
    request_img_data_clear(req_chk_buff, -1, 100, 2);
    request_img_data_clear(li_req_data, -1, 100, 5);
    request_img_data_clear(li_chk_buff, -1, 90, 100);
    request_img_data_clear(li_other_data, -1, 90, 6);
    request_img_data_clear(en_req_data, -1, 90, 11);

  }

  /// <summary>
  /// An idx of -1 clears req_max rows of data_max entries each. Any other idx clears only the first
  /// data_max entries of that one row, and req_max is then ignored.
  /// </summary>
  void request_img_data_clear(short[][] req_data, int idx, int req_max, int data_max)
  {
    int i;
    if (idx == -1)
    {
      for (i = 0; i < req_max; i++)
      {
        for (int j = 0; j < data_max; j++)
        {
          req_data[i][j] = -1;
        }
      }
    }
    else
    {
      for (i = 0; i < data_max; i++)
      {
        req_data[idx][i] = -1;
      }
    }
  }

  /// <summary>
  /// Coordinates are doubled before drawing. Any nonzero alpha takes the half-transparent path, and
  /// alpha 2 or 3 also selects alpha_mode 1 or 2 for the duration of this call.
  /// </summary>
  void draw_sikaku_3d(int x, int y, int z, int w, int h, int color, int nflg, int alpha, int ang)
  {
    x *= 2;
    y *= 2;
    w *= 2;
    h *= 2;
    // The check runs after doubling, so an input width of 240 becomes 480 and is then widened to
    // 960.
    if (w == 480)
    {
      w = 960;
    }
    if (alpha == 2)
    {
      shared_data.alpha_mode = 1;
    }
    else if (alpha == 3)
    {
      shared_data.alpha_mode = 2;
    }
    if (nflg != 0)
    {
      if (alpha != 0)
      {
        fillRectHalfAng(x, y, z, w, h, color, ang);
        shared_data.draw_3d_flg = 1;
      }
      else
      {
        __setColor(Glb.Wk.game_system.gameLibWork, color);
        // With no angle, the rectangle goes through the 2D fill, and any pending 3D batch is
        // flushed first so draw order is kept. An angled rectangle goes through fillRectRGB with
        // the alpha byte forced to 0xff and marks 3D as pending.
        if (ang == 0)
        {
          if (shared_data.draw_3d_flg == 1)
          {
            i3d_flush();
            shared_data.draw_3d_flg = 0;
          }
          // The 2D offset is added here because fillRect passes its arguments straight to
          // __fillRect. fillRectRGB, by contrast, adds its own offset and doubling.
          fillRect(x + shared_data.sys_2d_ofs_x, y + shared_data.sys_2d_ofs_y, w, h);
        }
        else
        {
          fillRectRGB(x, y, w, h, (color & 0xFFFFFF) | unchecked((int)0xff000000), 0, 1);
          shared_data.draw_3d_flg = 1;
        }
      }
    }
    else
    {
      if (alpha != 0)
      {
        drawRectHalf(x, y, z, w, h, color, ang);
        shared_data.draw_3d_flg = 1;
      }
      else
      {
        __setColor(Glb.Wk.game_system.gameLibWork, color);
        if (ang == 0)
        {
          if (shared_data.draw_3d_flg == 1)
          {
            i3d_flush();
            shared_data.draw_3d_flg = 0;
          }
          drawRect(x, y, w, h);
        }
        else
        {
          drawRectPolyAng(x, y, z, w, h, color, 0, ang);
          shared_data.draw_3d_flg = 1;
        }
      }
    }
    shared_data.alpha_mode = 0;
  }

  /// <summary>
  /// Follows the same alpha and 3D-flush rules as draw_sikaku_3d, with radii and centre doubled.
  /// The half-transparent path draws the whole ellipse as the arc from 0 to 359 degrees.
  /// </summary>
  void draw_circle_3d(int rx, int ry, int cen_x, int cen_y, int z, int color, int nflg, int alpha)
  {
    rx *= 2;
    ry *= 2;
    cen_x *= 2;
    cen_y *= 2;

    if (alpha == 2)
    {
      shared_data.alpha_mode = 1;
    }
    else if (alpha == 3)
    {
      shared_data.alpha_mode = 2;
    }
    if (nflg != 0)
    {
      if (alpha != 0)
      {
        fillCircleHalf(rx, ry, cen_x, cen_y, z, color, 0, 359);
        shared_data.draw_3d_flg = 1;
      }
      else
      {
        if (shared_data.draw_3d_flg == 1)
        {
          i3d_flush();
          shared_data.draw_3d_flg = 0;
        }
        __setColor(Glb.Wk.game_system.gameLibWork, color);
        _fillCircle(cen_x, cen_y, rx, ry);
      }
    }
    else
    {
      if (alpha != 0)
      {
        drawCircleHalf(rx, ry, cen_x, cen_y, z, color, 0, 359);
        shared_data.draw_3d_flg = 1;
      }
      else
      {
        if (shared_data.draw_3d_flg == 1)
        {
          i3d_flush();
          shared_data.draw_3d_flg = 0;
        }
        __setColor(Glb.Wk.game_system.gameLibWork, color);
        _drawCircle(cen_x, cen_y, rx, ry);
      }
    }
    shared_data.alpha_mode = 0;
  }

  /// <summary>
  /// Follows the same alpha and 3D-flush rules for rounded rectangles, with size, corner size and
  /// position all doubled.
  /// </summary>
  void draw_kadomaru_3d(int w, int h, int rw, int rh, int x, int y, int z, int color, int nflg, int alpha)
  {
    x *= 2;
    y *= 2;
    w *= 2;
    h *= 2;
    rw *= 2;
    rh *= 2;

    if (alpha == 2)
    {
      shared_data.alpha_mode = 1;
    }
    else if (alpha == 3)
    {
      shared_data.alpha_mode = 2;
    }
    if (nflg != 0)
    {
      if (alpha != 0)
      {
        fillRoundRectHalf(w, h, rw, rh, x, y, z, color);
        shared_data.draw_3d_flg = 1;
      }
      else
      {
        if (shared_data.draw_3d_flg == 1)
        {
          i3d_flush();
          shared_data.draw_3d_flg = 0;
        }
        __setColor(Glb.Wk.game_system.gameLibWork, color);
        fillRoundRect(x, y, w, h, rw, rh);
      }
    }
    else
    {
      if (alpha != 0)
      {
        drawRoundRectHalf(w, h, rw, rh, x, y, z, color);
        shared_data.draw_3d_flg = 1;
      }
      else
      {
        if (shared_data.draw_3d_flg == 1)
        {
          i3d_flush();
          shared_data.draw_3d_flg = 0;
        }
        __setColor(Glb.Wk.game_system.gameLibWork, color);
        drawRoundRect(x, y, w, h, rw, rh);
      }
    }
    shared_data.alpha_mode = 0;
  }

  /// <summary>
  /// Doubles both endpoints. For a nonzero angle, it rotates both endpoints about their midpoint
  /// before drawing.
  /// </summary>
  void draw_line_3d(int x, int y, int x2, int y2, int z, int color, int alpha, int ang)
  {
    int[] pos = new int[2];

    x *= 2;
    y *= 2;
    x2 *= 2;
    y2 *= 2;

    if (ang != 0)
    {
      // The angle is brought into 0..359 by repeated steps, so -30 becomes 330 and 725 becomes 5.
      while (ang >= 360)
      {
        ang -= 360;
      }
      while (ang < 0)
      {
        ang += 360;
      }
      // The midpoint is computed with an arithmetic shift. For x 20 and x2 60 this gives cx 20 +
      // (40 >> 1) = 40. A negative odd span rounds down: -5 >> 1 is -3.
      int cx = x + ((x2 - x) >> 1);
      int cy = y + ((y2 - y) >> 1);
      pos[0] = x;
      pos[1] = y;
      // pos carries the point into spr_rotate2 and is read back as the rotated result, so it is
      // reloaded before the second endpoint.
      spr_rotate2(ang, cx, cy, pos);
      x = pos[0];
      y = pos[1];
      pos[0] = x2;
      pos[1] = y2;
      spr_rotate2(ang, cx, cy, pos);
      x2 = pos[0];
      y2 = pos[1];
    }

    if (alpha == 2)
    {
      shared_data.alpha_mode = 1;
    }
    else if (alpha == 3)
    {
      shared_data.alpha_mode = 2;
    }
    if (alpha != 0)
    {
      drawLineHalf(x, y, x2, y2, z, color);
      shared_data.draw_3d_flg = 1;
    }
    else
    {
      if (shared_data.draw_3d_flg == 1)
      {
        i3d_flush();
        shared_data.draw_3d_flg = 0;
      }
      __setColor(Glb.Wk.game_system.gameLibWork, color);
      _drawLine(x, y, x2, y2);
    }
    shared_data.alpha_mode = 0;
  }
  void effect_work_init()
  {
    efe_all_reset(0, 0);
    request_data_reset();
  }

  /// <summary>
  /// Stores (no, wait) in the first pair of one_draw_efe_idx whose number is -1, as entries 2i and
  /// 2i+1. When all five pairs are taken, the request is dropped without notice. Both values are
  /// truncated to short.
  /// </summary>
  void one_draw_efe_no_set(int no, int wait)
  {
    for (int i = 0; i < 5; i++)
    {
      if (shared_data.one_draw_efe_idx[i * 2] == -1)
      {
        shared_data.one_draw_efe_idx[i * 2] = (short)no;
        shared_data.one_draw_efe_idx[i * 2 + 1] = (short)wait;
        break;
      }
    }
  }
  /// <summary>
  /// Returns 1 only when some pair matches both the number and the wait exactly; the same number
  /// with another wait does not count.
  /// </summary>
  int one_draw_efe_chk(int no, int wait)
  {
    int i;
    int ret = 0;
    for (i = 0; i < 5; i++)
    {
      if (shared_data.one_draw_efe_idx[i * 2] == no && shared_data.one_draw_efe_idx[i * 2 + 1] == wait)
      {
        ret = 1;
        break;
      }
    }
    return ret;
  }

  /// <summary>
  /// tag is 1-based. A tag of 0 or less leaves efe_pos unchanged, and so does an effect number that
  /// is not in the table.
  /// </summary>
  void pos_mov_efe_chk(int efe_idx, int tag, int[] efe_pos)
  {
    int i, j, max;
    // The second column selects the rule. Every row in this table uses rule 2, which places the
    // effect at the fixed point (-30, 0, -120).
    int[][] efe_tbl = new int[][] {
    new int[]{KEY_DIR_4, 2},
    new int[]{KEY_DIR_19, 2},
    new int[]{KEY_DIR_ANA_ALL4, 2},
    new int[]{KEY_DIR_ALL, 2},
    new int[]{KEY_DIR_MAX, 2},
    new int[]{57, 2},
    new int[]{60, 2},
    new int[]{61, 2},
    new int[]{118, 2},
    new int[]{114, 2},
    new int[]{152, 2},
    new int[]{155, 2},
    };
    if (tag > 0)
    {
      tag--;
      max = efe_tbl.Length;
      for (i = 0; i < max; i++)
      {
        if (efe_tbl[i][0] == efe_idx)
        {
          if (efe_tbl[i][1] == 0)
          {
            // Rule 0 applies only when the 0-based tag is btl_ply_max or above. It takes the
            // column (area - 4) % 3, so area 8 gives j = 1. Positions are scaled by 100 to match
            // the hundredths units used elsewhere.
            if (tag >= shared_data.btl_ply_max)
            {
              j = (shared_data.btl_chr_area[tag] - 4) % 3;
              efe_pos[0] = (int)(btl_mon_pos_dat[j, 0] * 100);
              efe_pos[1] = (int)(btl_mon_pos_dat[j, 1] * 100) + KEY_DIR_28;
              efe_pos[2] = (int)(btl_mon_pos_dat[j, 2] * 100);
            }
          }
          else if (efe_tbl[i][1] == 1)
          {
            // Rule 1 takes the start of the row of three, (area - 4) / 3 * 3, so area 8 gives j =
            // 3.
            j = (shared_data.btl_chr_area[tag] - 4) / 3 * 3;
            efe_pos[0] = (int)(btl_mon_pos_dat[j, 0] * 100);
            efe_pos[1] = (int)(btl_mon_pos_dat[j, 1] * 100) + KEY_DIR_28;
            efe_pos[2] = (int)(btl_mon_pos_dat[j, 2] * 100);
          }
          else if (efe_tbl[i][1] == 2)
          {
            efe_pos[0] = -30;
            efe_pos[1] = 0;
            efe_pos[2] = -120;
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// ani_no minus 360 indexes data. Each row holds pairs of an effect number and an extra delay and
  /// ends at a -1 in an even position. The method returns the result of the last efe_req it made,
  /// or -1 if none ran.
  /// </summary>
  int ani_link_req(int ani_no, int x, int y, int z, int mode, int wait, float size, Vector3 tag, Vector3 tag2)
  {
    int i;
    int ret = -1;
    int no;
    int num;
    int[] pos = new int[3];
    short[][] data = new short[][] {
	  new short[] {KEY_DIR_3, 0,3,KEY_DIR_SC_DN, -1},
	  new short[] {14, 0,10,KEY_DIR_ANA_ALL, -1},
	  new short[] {-61, 0,-61,KEY_DIR_18,-60,60, -1},
	  new short[] {0, 0,1,5,0,KEY_DIR_6,1,KEY_DIR_11, -1},
	  new short[] {100, 0,101,0, -1},
	  new short[] {103, 0,104,0, -1},
	  new short[] {KEY_DIR_0, 0,KEY_DIR_5,0, -1},

      new short[] {160, 0,62,KEY_DIR_18,-1},
	  new short[] {124, 0,KEY_DIR_SC_DN,60 , -1},

	  new short[] {-152, 0,153,75, -1},
	  new short[] {-155, 0,156,60, -1},
	  new short[] {96, 0,97,0, -1},
	  new short[] {149, 0,1,KEY_DIR_ANA_ALL, -1},
	  new short[] {74, 0,194,0, -1},
	  new short[] {196, 0,195,0, -1},
	  new short[] {137, 0,-1},
	  new short[] {162, 0,-1},
	  new short[] {157, 0,77,0, -1},

	  new short[] {133, 0,6,KEY_DIR_18, -1},
	  new short[] {1167, 0,-1 },
	  new short[] {-114, 0,115,60, -1},

	  new short[] {103, 0,107,0, -1},

	  new short[] {0, 0,1,0,65,0, -1 },
      new short[] {0, 0,67,0, -1 },
      new short[] {1, 0,68,0, -1},
      new short[] {0, 0,1,KEY_DIR_18,69,60, -1},

	  new short[] {178, 0,178,KEY_DIR_8, -1},
	  new short[] {11, 0,230,0 , -1},
	  new short[] {235, 0,231,0 , -1},
	  new short[] {-31, 0,181,0 , -1},
	  new short[] {-118, 0,180,0 , -1},
	};
    int orgmode = mode;
    ani_no -= 360;

    int efe_req_idx = shared_data.efe_req_idx_start;

    // For row {137, 0, -1}, i = 0 reads 137 with delay 0. At i = 1 it finds -1 at index 2 and
    // stops.
    for (i = 0; data[ani_no][0 + i * 2] != -1; i++)
    {
      num = data[ani_no][0 + i * 2];
      if (num < 0) num *= -1;
      if (one_draw_efe_chk(num, wait) == 0)
      {
        // A negative number marks a one-shot entry and is registered together with the caller's
        // wait. In the row {-61, 0, -61, ...}, the first entry registers (61, wait), so the second
        // -61 is skipped in the same call. This holds while a free pair remains.
        if (data[ani_no][0 + i * 2] < 0)
        {
          one_draw_efe_no_set(num, wait);
        }
        mode = orgmode;
        pos[0] = x;
        pos[1] = y;
        // pos is reset for each entry because pos_mov_efe_chk may overwrite it.
        pos[2] = z;
        pos_mov_efe_chk(num, mode, pos);

        // The signed table value is compared, so negative entries always fall to the last branch,
        // which uses the absolute number. The first two branches are skipped when mode - 1 equals
        // btl_act_que_tbl[0].
        if (data[ani_no][0 + i * 2] >= SYS_KEY_BUTTON_MOVE_END)
        {
          no = data[ani_no][0 + i * 2] - SYS_KEY_BUTTON_MOVE_END;
          if (mode - 1 != shared_data.btl_act_que_tbl[0])
          {
            // This branch spawns at tag scaled to hundredths instead of the computed position.
            ret = efe_req(0, no, (int)(tag.x * 100), (int)(tag.y * 100), (int)(tag.z * 100),
                              mode, data[ani_no][1 + i * 2] + wait, 0, size, tag, tag2);
          }
        }
        else if (data[ani_no][0 + i * 2] >= SYS_KEY_BUTTON_OFF)
        {
          no = data[ani_no][0 + i * 2] - SYS_KEY_BUTTON_OFF;
          if (mode - 1 != shared_data.btl_act_que_tbl[0])
          {
            ret = efe_req(0, no, pos[0], pos[1], pos[2],
                              mode, data[ani_no][1 + i * 2] + wait, 0, size, tag, tag2);
          }
        }
        else
        {
          ret = efe_req(0, num, pos[0], pos[1], pos[2],
                              mode, data[ani_no][1 + i * 2] + wait, 0, size, tag, tag2);
        }
      }
      // Restores the start index captured before the loop after every entry. The data count grows
      // for each entry, including skipped ones. Both are settled here, and the start index is
      // zeroed once the row ends.
      shared_data.efe_req_idx_start = (short)efe_req_idx;
      shared_data.effect_data_num++;
    }
    shared_data.efe_req_idx_start = 0;
    return ret;
  }

  /// <summary>
  /// Reads row no of pefe_dat_tbl: columns 0 to 2 are position offsets, 3 to 5 are scales
  /// multiplied by size, and 6 is the speed. Only the y offset is scaled by size, so y 1.5 with
  /// offset 0.2 and size 2 gives 1.9. tag and tag2 are Vector3 structs, so the offsets change only
  /// local copies.
  /// </summary>
  GameObject efe_particle_set(int no, float x, float y, float z, float rot_y, float z_vec, float size,
                                Vector3 tag, Vector3 tag2, string par_name)
  {
    // The Particle2 object is looked up by name on every call. If it is absent, Find returns null
    // and GetComponent throws.
    ParticleScript2 ptcl2 = (ParticleScript2)GameObject.Find("Particle2").GetComponent("ParticleScript2");

    req_efe_speed = pefe_dat_tbl[no, 6];
    req_efe_size = pefe_dat_tbl[no, 3] * size;
    tag.x += pefe_dat_tbl[no, 0];
    tag.y += pefe_dat_tbl[no, 1];
    tag.z += pefe_dat_tbl[no, 2];

    tag2.x += pefe_dat_tbl[no, 0];
    tag2.y += pefe_dat_tbl[no, 1] * size;
    tag2.z += pefe_dat_tbl[no, 2];
    return ptcl2.make_particle2("efe/" + pefe_name_tbl[no], x + pefe_dat_tbl[no, 0], y + pefe_dat_tbl[no, 1] * size, z + pefe_dat_tbl[no, 2],
                               pefe_dat_tbl[no, 3] * size, pefe_dat_tbl[no, 4] * size, pefe_dat_tbl[no, 5] * size,
                               rot_y, z_vec, tag, tag2, par_name);
  }

  public void PlayerPrefs_ctrl()
  {
    PlayerPrefs_flg = 0;
  }

  /// <summary>
  /// Each argument picks a mode for its stream: 1 or 2 closes and nulls it, and other values leave
  /// it alone. Mode 2 on the first stream also sets PlayerPrefs_flg when a stream existed and
  /// not_flash_save is 0.
  /// </summary>
  public int file_stream_close(int fs1, int fs2)
  {
    int freturn = 0;

    try
    {
      if (fs1 == 1)
      {
        if (Glb.Wk.game_system.fileStm1 != null)
        {
          Glb.Wk.game_system.fileStm1.Close();
          Glb.Wk.game_system.fileStm1.Dispose();

        }
        Glb.Wk.game_system.fileStm1 = null;
      }
      else if (fs1 == 2)
      {
        if (Glb.Wk.game_system.fileStm1 != null)
        {
          Glb.Wk.game_system.fileStm1.Close();
          Glb.Wk.game_system.fileStm1.Dispose();
          if (not_flash_save == 0)
          {
            PlayerPrefs_flg = 1;
          }
        }
        Glb.Wk.game_system.fileStm1 = null;
      }
    }
    catch (Exception e)
    {
      Glb.Wk.game_system.fileStm1 = null;
      freturn = 1;
    }

    try
    {
      if (fs2 == 1)
      {
        if (Glb.Wk.game_system.fileStm2 != null)
        {
          Glb.Wk.game_system.fileStm2.Close();
          Glb.Wk.game_system.fileStm2.Dispose();
        }
        Glb.Wk.game_system.fileStm2 = null;
      }
      else if (fs2 == 2)
      {
        if (Glb.Wk.game_system.fileStm2 != null)
        {
          Glb.Wk.game_system.fileStm2.Close();
          Glb.Wk.game_system.fileStm2.Dispose();
        }
        Glb.Wk.game_system.fileStm2 = null;
      }
    }
    catch (Exception e)
    {
      Glb.Wk.game_system.fileStm2 = null;
      freturn = 1;
    }

    return freturn;
  }

  void _setColor(int col)
  {
    setColor(col);
  }

  /// <summary>
  /// Looks up an image handle in all_img, where -1 means none. It draws the whole texture untinted
  /// at scale 1, with the flip flag taken from sprite_hanten_flg.
  /// </summary>
  void java__drawImageNum(int idx, int x, int y)
  {
    if (draw_pos_bai_flg != 0)
    {
      x *= 2;
      y *= 2;
    }
    x += shared_data.sys_2d_ofs_x;
    y += shared_data.sys_2d_ofs_y;

    if (shared_data.all_img[idx] != -1)
    {
      Color col = new Color(1.0f, 1.0f, 1.0f, 1.0f);
      drawImage(shared_data.all_img[idx], x, y, 0, 0, tex_getWidth(shared_data.all_img[idx]), tex_getHeight(shared_data.all_img[idx]), 1.0f, 1.0f, 0.0f, 0, 0,
      col, col, col, col, 0, shared_data.sprite_hanten_flg);
    }
  }

  void fillRoundRect(int x, int y, int sx, int sy, int aw, int ah)
  {
  }

  void fillRect(int x1, int y1, int sx, int dankai_sz)
  {
    __fillRect(x1, y1, sx, dankai_sz);
  }


  /// <summary>
  /// Cosine is computed as the sine of 90 - ang. For ang 120 this gives -30, then 330, and sin_get
  /// returns -sin90_tbl[30]. The result keeps the table's fixed-point scale.
  /// </summary>
  int cos_get(int ang)
  {
    ang = 90 - ang;
    if (ang < 0)
    {
      ang += 360;
    }
    return sin_get(ang);
  }

  /// <summary>
  /// Only one wrap is applied, so input must lie in -360..719. Angles over 180 are folded with a
  /// sign flip, so 200 gives -sin90_tbl[20] and 135 gives sin90_tbl[45]. The table is indexed 0 to
  /// 90.
  /// </summary>
  int sin_get(int ang)
  {
    int ret = 1;

    if (ang < 0)
    {
      ang += 360;
    }
    else if (ang >= 360)
    {
      ang -= 360;
    }
    if (ang > 180)
    {
      ang -= 180;
      ret = -1;
    }
    if (ang <= 90)
    {
      ret *= sin90_tbl[ang];
    }
    else if (ang <= 180)
    {
      ret *= sin90_tbl[180 - ang];
    }
    return ret;
  }

  public void _fillRect(int x, int y, int sx, int sy)
  {
    // A fill of exactly 960 by 640 at the origin is widened to start at -screen_ofx and span
    // screen_width. This happens before the optional doubling, so doubling then scales the widened
    // values too.
    if (screen_ofx != 0 && x == 0 && y == 0 && sx == 960 && sy == 640)
    {
      x = -screen_ofx;
      sx = screen_width;
    }
    if (draw_pos_bai_flg != 0)
    {
      x *= 2;
      y *= 2;
      sx *= 2;
      sy *= 2;
    }
    x += shared_data.sys_2d_ofs_x;
    y += shared_data.sys_2d_ofs_y;
    __fillRect(x, y, sx, sy);
  }

  void _drawLine(int sx, int sy, int ex, int ey)
  {
    drawLine(sx, sy, ex, ey);
  }

  /// <summary>
  /// Reads the whole file, then copies at most data_size bytes into data starting at sta_idx, and
  /// returns the count copied or -1 on failure. BlockCopy copies raw bytes, so 200 lands as -56. It
  /// throws if data lacks room for sta_idx plus the count.
  /// </summary>
  int file_read(string fname, sbyte[] data, int sta_idx, int data_size)
  {
    int size;
    byte[] work_data = sysFile.fread_buff(fname, out size);
    if (work_data == null)
    {
      return -1;
    }
    if (data_size > size)
    {
      data_size = size;
    }
    Buffer.BlockCopy(work_data, 0, data, sta_idx, data_size);
    work_data = null;
    return data_size;
  }

  int _drawStringWidthCenter(string str, int x, int y)
  {
    if (draw_pos_bai_flg != 0)
    {
      x *= 2;
      y *= 2;
    }
    x += shared_data.sys_2d_ofs_x;
    y += shared_data.sys_2d_ofs_y;
    _drawStringCenter(str, x, y);
    return 0;
  }

  void _drawStringWidth(String str, int x, int y)
  {
    if (draw_pos_bai_flg != 0)
    {
      x *= 2;
      y *= 2;
    }
    x += shared_data.sys_2d_ofs_x;
    y += shared_data.sys_2d_ofs_y;
    drawString(str, x, y);
  }

  /// <summary>
  /// The position and the source rectangle are doubled under separate flags. Only a nonzero mode
  /// adds the 2D offset plus offwidth and offheight, and a tex_idx of -1 draws nothing.
  /// </summary>
  void drawAtPointMapBuff_Write(int tex_idx, int x, int y, int wx, int wy, int szx, int szy, int mode)
  {
    if (draw_pos_bai_flg != 0)
    {
      x *= 2;
      y *= 2;
    }
    if (draw_cut_bai_flg != 0)
    {
      wx *= 2;
      wy *= 2;
      szx *= 2;
      szy *= 2;
    }
    if (mode != 0)
    {
      x += shared_data.sys_2d_ofs_x + shared_data.offwidth;
      y += shared_data.sys_2d_ofs_y + shared_data.offheight;
    }
    if (tex_idx != -1)
    {
      Color col = new Color(1.0f, 1.0f, 1.0f, 1.0f);
      drawImage(tex_idx, x, y, wx, wy, szx, szy, 1.0f, 1.0f, 0, 0, 0,
      col, col, col, col, 0, 0);
    }
  }

  void drawAtPointMapBuff_WriteScale(int tex_idx, int x, int y, int wx, int wy, int szx, int szy, int dsx, int dsy, int mode)
  {
    if (draw_pos_bai_flg != 0)
    {
      x *= 2;
      y *= 2;
    }
    if (draw_cut_bai_flg != 0)
    {
      wx *= 2;
      wy *= 2;
      szx *= 2;
      szy *= 2;
    }
    if (mode != 0)
    {
      x += shared_data.sys_2d_ofs_x + shared_data.offwidth;
      y += shared_data.sys_2d_ofs_y + shared_data.offheight;
    }
    if (tex_idx != -1)
    {
      float ssx, ssy;
      ssx = ssy = 1.0f;
      // The scale is destination over source, so szx 32 with dsx 64 gives 2.0. szx is compared
      // after the cut doubling, so with that flag set, szx 16 and dsx 32 give 1.0. Because this is
      // float division, a zero szx gives an infinite scale instead of an exception.
      if (szx != dsx || szy != dsy)
      {
        ssx = (float)((float)dsx / (float)szx);
        ssy = (float)((float)dsy / (float)szy);
      }
      Color col = new Color(1.0f, 1.0f, 1.0f, 1.0f);
      drawImage(tex_idx, x, y, wx, wy, szx, szy, ssx, ssy, 0, 0, 0,
      col, col, col, col, 0, 0);
    }
  }

  void drawRoundRect(int x, int y, int sx, int sy, int aw, int ah)
  {
    // The outline uses the last colour stored in shared_data.now_col, drawn at z 0.
    drawRoundRectPoly(sx, sy, aw, ah, x, y, 0, shared_data.now_col, 1);
  }

  void fillRectPolyAng(int x, int y, int z, int wh, int ht, int color, int flg, int ang)
  {
    // Flag 1 keeps the low 24 colour bits with alpha byte 0x80. Flag 2 uses alpha 0xff under
    // alpha_mode 1, which fillRectRGB turns into additive blending. Other flags draw nothing.
    if (flg == 1)
    {
      fillRectRGB(x, y, wh, ht,
                        ((color & 0xff) & 0xFF) |
                        (((color >> 8) & 0xff) & 0xFF) << 8 |
                        (((color >> 16) & 0xff) & 0xFF) << 16 |
                        unchecked((int)0x80000000), 0, 1);
    }
    else if (flg == 2)
    {
      shared_data.alpha_mode = 1;
      fillRectRGB(x, y, wh, ht,
                        ((color & 0xff) & 0xFF) |
                        (((color >> 8) & 0xff) & 0xFF) << 8 |
                        (((color >> 16) & 0xff) & 0xFF) << 16 |
                        unchecked((int)0xff000000), 0, 1);
      shared_data.alpha_mode = 0;
    }
  }

  void drawPoly_col(int x, int y, int szx, int szy, int deg, int[] col, int col_cnt, int blend_mode)
  {
    // Applies the same two blend modes as fillRectPolyAng, using only col[0].
    if (blend_mode == 1)
    {
      fillRectRGB(x, y, szx, szy,
                        ((col[0] & 0xff) & 0xFF) |
                        (((col[0] >> 8) & 0xff) & 0xFF) << 8 |
                        (((col[0] >> 16) & 0xff) & 0xFF) << 16 |
                        unchecked((int)0x80000000), 0, 1);
    }
    else if (blend_mode == 2)
    {
      shared_data.alpha_mode = 1;
      fillRectRGB(x, y, szx, szy,
                        ((col[0] & 0xff) & 0xFF) |
                        (((col[0] >> 8) & 0xff) & 0xFF) << 8 |
                        (((col[0] >> 16) & 0xff) & 0xFF) << 16 |
                        unchecked((int)0xff000000), 0, 1);
      shared_data.alpha_mode = 0;
    }
  }

  /// <summary>
  /// point_cnt counts coordinate values, not points. Six values are read as three x, y pairs, so
  /// point must hold at least six. Blend mode 1 halves the alpha, and mode 2 switches to additive
  /// blending at full alpha.
  /// </summary>
  void drawTriangle_col(int[] point, int point_cnt, int deg, int[] col, int col_cnt, int blend_mode)
  {
    int i;
    int alpha = 100;
    int blend = Glb.Def.SPR_BLEND_NORMAL;

    if (draw_pos_bai_flg != 0)
    {
      for (i = 0; i < point_cnt; i++)
      {
        point[i] *= 2;
      }
    }
    if (blend_mode == 1)
    {
      alpha = 50;
    }
    else if (blend_mode == 2)
    {
      blend = Glb.Def.SPR_BLEND_ADD;
    }
    // The colour is read as 0xRRGGBB, so 0xFF8000 becomes red 1, green 128/255, blue 0.
    Color col2 = new Color(((col[0] >> 16) & 0xFF) / 255.0f,
    ((col[0] >> 8) & 0xFF) / 255.0f,
    ((col[0] & 0xFF)) / 255.0f,
    alpha / 100.0f);
    fillTriangle(point[0], point[1], point[2], point[3], point[4], point[5], blend, col2, col2, col2);
  }

  void setColor(int r, int g, int b, int a)
  {
    // Each channel is masked to one byte, so r 256 packs as 0. r 255, g 128, b 0 packs to
    // 0xFF8000; a is not part of the packed value.
    setColor(((r & 0xFF) << 16) | ((g & 0xFF) << 8) | ((b & 0xFF)));
  }

  public long currentTimeMillis()
  {
    // Converts Unity's unscaled seconds since startup to milliseconds, within float precision.
    return (long)(Time.realtimeSinceStartup * 1000.0f);
  }

  public void setFont(int fno, int size)
  {
    set_font_type2(size);
  }

  void _setSoftLabel(GameLib app, int mode, String msg)
  {
    // Mode 0 fills the left label slot and any other mode fills the right one. Each searches
    // KEY_DIR_29 entries of the table for the current language. String == compares contents, and
    // with no match, c_menu_return keeps its previous value.
    if (mode == 0)
    {
      app.soft_label[0] = msg;

      for (int i = 0; i < KEY_DIR_29; i++)
      {
        String str;
        if (japan)
        {
          str = sftKeyTbl[i];
        }
        else
        {
          str = e_sftKeyTbl[i];
        }
        if (msg == str)
        {
          app.c_menu_return[0] = (sbyte)i;
          break;
        }

      }
    }
    else
    {
      app.soft_label[1] = msg;
      for (int i = 0; i < KEY_DIR_29; i++)
      {
        String str;
        if (japan)
        {
          str = sftKeyTbl[i];
        }
        else
        {
          str = e_sftKeyTbl[i];
        }
        if (msg == str)
        {
          app.c_menu_return[1] = (sbyte)i;
          break;
        }
      }
    }
  }


  void snd_req_sub(GameLib app, int no, int ch)
  {
    // BGM is gated by sys_save[2] and other channels by sys_save[KEY_DIR_14]. In both cases
    // sys_save[KEY_DIR_8] must also be 0.
    int sv = 2;
    if (ch != Slb.AudioTable.CH_BGM)
    {
      sv = KEY_DIR_14;
    }
    if (shared_data.sys_save[sv] != 0 && shared_data.sys_save[KEY_DIR_8] == 0)
    {
      Slb.SndDrv.se_req(no, ch);
    }
  }
  public void fillRectRGB(int sx, int sy, int szx, int szy, int col, int pri, int buff_mode)
  {
    if (screen_ofx != 0 && sx == 0 && sy == 0 && szx == 960 && szy == 640)
    {
      sx = -screen_ofx;
      szx = screen_width;
    }
    if (draw_pos_bai_flg != 0)
    {
      sx *= 2;
      sy *= 2;
      szx *= 2;
      szy *= 2;
    }
    sx += shared_data.sys_2d_ofs_x;
    sy += shared_data.sys_2d_ofs_y;
    if (shared_data.alpha_mode == 1)
    {
      fillRect_halfRGB(sx, sy, szx, szy, col & 0xFFFFFF, col >> 24 & 0xff, Glb.Def.SPR_BLEND_ADD);
    }
    else
    {
      fillRect_halfRGB(sx, sy, szx, szy, col & 0xFFFFFF, col >> 24 & 0xff, Glb.Def.SPR_BLEND_NORMAL);
    }
  }
  void fillRectGradationRGB(int sx, int sy, int szx, int szy, int rgb0, int rgb1, int alpha0, int alpha1, int vec)
  {
    if (draw_pos_bai_flg != 0)
    {
      sx *= 2;
      sy *= 2;
      szx *= 2;
      szy *= 2;
    }
    sx += shared_data.sys_2d_ofs_x;
    sy += shared_data.sys_2d_ofs_y;
    if (shared_data.alpha_mode == 1)
    {
      fill_gradation(sx, sy, szx, szy, rgb0, rgb1, alpha0, alpha1, Glb.Def.SPR_BLEND_ADD, vec);
    }
    else
    {
      fill_gradation(sx, sy, szx, szy, rgb0, rgb1, alpha0, alpha1, Glb.Def.SPR_BLEND_NORMAL, vec);
    }
  }
  void java_string_field_get(string field_name, int static_flg, string data)
  {

  }

  void snd_stop(GameLib app, int ch)
  {
    Slb.SndDrv.se_stop(ch);
  }

  void bgm_req(GameLib app, int no)
  {
    if (shared_data.sys_save[2] != 0 && shared_data.sys_save[KEY_DIR_8] == 0)
    {
      Slb.SndDrv.bgm_req(no);
    }
    // bgm_no is recorded even when the setting blocks playback.
    shared_data.bgm_no = no;
  }

  void voi_stop(GameLib app)
  {
    Slb.SndDrv.voice_stop();
  }

  void voice_req(int no)
  {
    if (shared_data.sys_save[KEY_DIR_15] != 0 && shared_data.sys_save[KEY_DIR_8] == 0)
    {
      Slb.SndDrv.voice_req(no);
    }
  }
  void voice_req_trans(string name, int no)
  {
    if (shared_data.sys_save[KEY_DIR_15] != 0 && shared_data.sys_save[KEY_DIR_8] == 0)
    {
      Slb.SndDrv.voice_stop();

      if (name == "evoi")
      {
        string path;
        string work_name;
        string bundle_name;
        // For no 415, this reads dl_fname plus "02.bin" and loads the asset "evoi_415". Voice
        // number 0 through 199 maps to file 00.
        work_name = string.Format("{0}{1:D2}.bin", dl_fname, no / 200);
        bundle_name = string.Format("evoi_{0:D3}", no);
        if (storage_mode == 1)
        {
          path = sdcard_path;
        }
        else
        {
          path = mem_path;
        }
        AssetBundle ab = AssetBundle.CreateFromFile(path + work_name);

        // Load errors are swallowed, and voice_req(-1) is called whether or not the clip loaded.
        // Unload(false) releases the bundle but keeps the loaded clip.
        try
        {
          Slb.SndDrv.voice_data = null;
          GSYS.res_unload_req_flg = 1;
          Slb.SndDrv.voice_data = (ab.Load(bundle_name) as AudioClip);
          ab.Unload(false);
        }
        catch (Exception e)
        {
        }
        Slb.SndDrv.voice_req(-1);
      }
      else
      {
        // Other names are passed as a name plus a three-digit number, such as "btl_007", and then
        // played with -2.
        Slb.SndDrv.voi_trans_name(string.Format("{0}_{1:D3}", name, no));
        Slb.SndDrv.voice_req(-2);
      }
    }
  }

  void voice_play_chk()
  {
    if (shared_data.sys_save[KEY_DIR_15] != 0 && shared_data.sys_save[KEY_DIR_8] == 0)
    {
      Slb.SndDrv.voice_play_chk();
    }
  }
}
