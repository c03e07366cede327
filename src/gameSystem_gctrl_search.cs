public partial class gameSystem {
  /// <summary>
  /// Non-player characters other than type 1 cannot warp. They reset the warp character's flag and
  /// get -1. Entries are scanned from the highest index down, so a later entry wins where warp
  /// boxes overlap. A type-1 character gets the warp entry index with no side effects. A player hit
  /// returns worp_chr_idx, not the entry index, after the warp character has been moved onto the
  /// entry.
  /// </summary>
  private int gctrl_worp_hit_chk(GameLib app, int num, short x, short y, int mode) {
    if (num != app.plyIdx && app.gchr_char_type[num] != 1) {
      if (app.worp_chr_idx >= 0) {
        app.gchr_flg[app.worp_chr_idx] = KEY_DIR_5;
      }
      return -1;
    }
    int i, j;
    // Set once any entry with a nonzero worp_flg is seen, so the reset below happens only when no
    // warp entry is active at all.
    int f = 0;
    for (i = app.worp_chr_cnt - 1; i >= 0; i--) {
      if (app.worp_flg[i] != 0) {
        f = 1;
        // && binds tighter than ||, so either a point inside the box passing the gate succeeds, or
        // mode 1 with worp_hani_chk succeeds on its own. The gate passes when worp_para_cnt is 3,
        // bit 8 of scr_hensu[1394] is clear, or the character is type 1.
        if ((x >= app.worp_x[i] && x < app.worp_x[i] + app.worp_atr_size_x[i] && y >= app.worp_y[i] && y < app.worp_y[i] + app.worp_atr_size_y[i]) && (app.worp_para_cnt[i] == 3 || (app.scr_hensu[1394] & 8) == 0 || app.gchr_char_type[num] == 1) || mode == 1 && worp_hani_chk(app, x, y, i)) {
          if (app.gchr_char_type[num] == 1) {
            return i;
          }
          if (!worp_area_in_chk(app, num, i)) {
            return -1;
          }
          int adr;
          // Only for the player with both script values set, characters from index 2 upward whose
          // box contains the point can block the warp.
          if (num == app.plyIdx && app.scr_flg[KEY_DIR_25] != 0 && app.scr_hensu[1611] > 0) {
            for (int k = app.eveChrCnt - 1; k >= 2; k--) {
              if (app.gchr_spc[k] == 2 && gchr_chk_life(app, k) && (app.gchr_flg[k] & KEY_DIR_20) == 0 && x >= app.gchr_x[k] && x < app.gchr_x[k] + app.gchr_atr_size_x[k] && y >= app.gchr_y[k] && y < app.gchr_y[k] + app.gchr_atr_size_y[k]) {
                int e = 0;
                // Going by muki_spd_x_get and muki_spd_y_get, the refused movement directions are
                // those with a component opposite to the blocker's facing. For example, a blocker
                // facing 0 (+x) refuses movement 2, 5 or 6, which all carry -x.
                switch (app.gchr_muki[k] & 3) {
                  case 0:
                  if (app.gchr_move_muki[num] == 2 || app.gchr_move_muki[num] == 5 || app.gchr_move_muki[num] == 6) {
                    e = 1;
                  }
                  break;
                  case 2:
                  if (app.gchr_move_muki[num] == 0 || app.gchr_move_muki[num] == 4 || app.gchr_move_muki[num] == 7) {
                    e = 1;
                  }
                  break;
                  case 3:
                  if (app.gchr_move_muki[num] == 1 || app.gchr_move_muki[num] == 5 || app.gchr_move_muki[num] == 4) {
                    e = 1;
                  }
                  break;
                  case 1:
                  if (app.gchr_move_muki[num] == 3 || app.gchr_move_muki[num] == 6 || app.gchr_move_muki[num] == 7) {
                    e = 1;
                  }
                  break;
                }
                if (e != 0) {
                  return -1;
                }
                // Only the first containing blocker found is judged; later ones are ignored.
                break;
              }
            }
          }
          // The returned index is the warp character, not the player passed in as num.
          adr = app.worp_chr_idx;
          app.worp_on_flg = 1;
          app.worp_hit_idx = i;
          // Mode 4 records the hit in worp_on_flg and worp_hit_idx but leaves the warp character
          // and make parameters untouched.
          if (mode != 4) {
            app.gchr_flg[adr] = 1;
            // Chained assignment writes the same entry coordinate into all four position arrays,
            // so no stale old or make position survives the jump.
            app.gchr_make_x[adr] = app.gchr_old_x[adr] = app.gchr_object_x[adr] = app.gchr_x[adr] = app.worp_x[i];
            app.gchr_make_y[adr] = app.gchr_old_y[adr] = app.gchr_object_y[adr] = app.gchr_y[adr] = app.worp_y[i];
            app.gchr_muki[adr] = app.worp_muki[i];
            // Directions 4 to 7 fold onto 0 to 3, e.g. 6 becomes 2. makParDat[2] is folded the
            // same way below.
            if (app.gchr_muki[adr] > 3) {
              app.gchr_muki[adr] -= 4;
            }
            if (adr < 2) {
              // Fixed point with 16 fractional bits, e.g. x 120 becomes 7864320.
              app.ply_fmov_x[adr] = app.gchr_x[adr] * 65536;
              app.ply_fmov_y[adr] = app.gchr_y[adr] * 65536;
              app.ply_fmov_muki[adr] = app.gchr_muki[adr];
            }
            j = 0;
            for (; j < 4; j++) {
              app.gchr_height[adr][j] = app.worp_height[i];
            }
            app.makParCnt = app.worp_para_cnt[i];
            j = 0;
            for (; j < app.makParCnt; j++) {
              app.makParDat[j] = app.worp_para[i][j];
            }
            if (app.worp_para[i][2] > 3) {
              app.makParDat[2] -= 4;
            }
            // Flag bits are tested in order 2, 4, 8, and only the first set one applies. Bits 2
            // and 4 replace one coordinate with num's object position divided by 60, e.g. 125
            // gives 2.
            if ((app.worp_flg[i] & 2) != 0) {
              app.makParDat[0] = app.gchr_object_x[num] / 60;
            } else if ((app.worp_flg[i] & 4) != 0) {
              app.makParDat[1] = app.gchr_object_y[num] / 60;
            } else if ((app.worp_flg[i] & 8) != 0) {
              app.makParDat[0] = muki_pos_get(app, 0, (short)app.makParDat[0], (sbyte)app.makParDat[2], 60);
              app.makParDat[1] = muki_pos_get(app, 1, (short)app.makParDat[1], (sbyte)app.makParDat[2], 60);
            }
            app.gchr_atr_size_x[adr] = app.worp_atr_size_x[i];
            app.gchr_atr_size_y[adr] = app.worp_atr_size_y[i];
            app.worpPosAddX = app.worp_x_ofs[i];
            app.worpPosAddY = app.worp_y_ofs[i];
            // Zero means no change; stored values are offset by one, so name 3 is kept as 2.
            if (app.worp_map_name[i] > 0) {
              app.worp_name_bk = (sbyte)(app.worp_map_name[i] - 1);
            }
            if (app.worp_bit_num[i] > 0) {
              app.worp_bit_bk = app.worp_bit_num[i];
            }
          }
          return adr;
        }
        // A point inside the box reaches this only if the hit test above failed. Then bit 8 of
        // scr_hensu[1394] is set and the condition below always holds.
        if (app.not_worp_dialog_flg == 0 && x >= app.worp_x[i] && x < app.worp_x[i] + app.worp_atr_size_x[i] && y >= app.worp_y[i] && y < app.worp_y[i] + app.worp_atr_size_y[i]) {
          if (app.worp_para_cnt[i] == 3 || (app.scr_hensu[1394] & 8) != 0) {
            app.not_worp_dialog_flg = 1;
          }
        }
      }
    }
    // Once the flag has counted up to 4 or more, it clears only in a frame with no active warp
    // entry.
    if (f == 0 && app.not_worp_dialog_flg >= 4) {
      app.not_worp_dialog_flg = 0;
    }
    return -1;
  }

  /// <summary>
  /// Gives 0 only when no warp hit is pending and the character's box overlaps a warp entry with
  /// direction above 3. No move key may be held, and ply_next_talk_id minus 1000 must not already
  /// name that entry. Otherwise it gives -1.
  /// </summary>
  private int gctrl_ex_worp_hit_chk(GameLib app, int num, short x, short y) {
    int a;
    int r = -1;
    if (app.now_worp_hit != 0) {
      return -1;
    }
    int f = gctrl_worp_idx_search(app, num, x, y);
    a = f;
    if (f >= 0 && app.worp_muki[a] > 3 && (shared_data.joy & DEF_KEY_MOVE) == 0 && app.ply_next_talk_id - 1000 != a) {
      r = 0;
    }
    return r;
  }

  /// <summary>
  /// Overlap uses &gt;= on the near side, so touching boxes count. A character at x 0 with width 60
  /// matches a warp at x 60.
  /// </summary>
  private int gctrl_worp_idx_search(GameLib app, int num, short x, short y) {
    for (int i = app.worp_chr_cnt - 1; i >= 0; i--) {
      if (app.worp_flg[i] != 0 && (x + app.gchr_atr_size_x[num] >= app.worp_x[i] && x < app.worp_x[i] + app.worp_atr_size_x[i] && y + app.gchr_atr_size_y[num] >= app.worp_y[i] && y < app.worp_y[i] + app.worp_atr_size_y[i])) {
        return i;
      }
    }
    return -1;
  }

  private int gctrl_chr_idx_search(GameLib app, int num, short x, short y, int mode) {
    return gctrl_chr_idx_search_sub(app, num, x, y, mode, 0);
  }

  /// <summary>
  /// Bit 128 of mode makes the search use the single point x,y instead of the character's box, and
  /// is stripped before mode is compared. sub is zero on the outer call. On a retry its bits shift
  /// the probe i,j by one: 1 right, 2 left, 4 down, 8 up.
  /// </summary>
  private int gctrl_chr_idx_search_sub(GameLib app, int num, short x, short y, int mode, int sub) {
    int i, j, k, l, e;
    int f = 0;
    int y2, y3, x2, x3, m, n, o;
    int p = 0;
    x2 = x;
    y2 = y;
    o = mode;
    i = app.gchr_x[num] + KEY_DIR_18;
    j = app.gchr_y[num] + KEY_DIR_18;
    if ((mode & 128) != 0) {
      mode &= -129;
      f = 1;
    }
    // Warp hits take priority on the outer call. A type-1 character gets SYS_KEY_BUTTON_ON instead
    // of an index, and worp_ret marks the result as a warp.
    if (sub == 0) {
      k = gctrl_worp_hit_chk(app, num, x, y, 0);
      if (k >= 0) {
        if (app.gchr_char_type[num] == 1) {
          k = SYS_KEY_BUTTON_ON;
        }
        app.worp_ret = 1;
        return k;
      }
    }
    // Mode 1 scans upward from 0; every other mode scans downward, so the lowest or highest
    // matching index wins respectively.
    if (mode == 1) {
      k = 0;
      l = 1;
      e = app.eveChrCnt;
    } else {
      k = app.eveChrCnt - 1;
      l = -1;
      e = -1;
    }
    x3 = x;
    y3 = y;
    if (f == 0) {
      x3 += app.gchr_atr_size_x[num] - 1;
      y3 += app.gchr_atr_size_y[num] - 1;
    }
    // m,n is the searcher's centre, used only for move type 5 targets.
    m = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2;
    n = app.gchr_y[num] + app.gchr_atr_size_y[num] / 2;
    if ((sub & 1) != 0) {
      i++;
    } else if ((sub & 2) != 0) {
      i--;
    }
    if ((sub & 4) != 0) {
      j++;
    } else if ((sub & 8) != 0) {
      j--;
    }
    do {
      if (k != num && k != app.ply_act_num && k != app.worp_chr_idx && gchr_chk_life(app, k) && (app.gchr_flg[k] & KEY_DIR_20) == 0) {
        if (app.gchr_move_type[k] == 5) {
          // Move type 5 targets match when they contain the searcher's centre, and only on the
          // outer call.
          if (sub == 0 && m >= app.gchr_x[k] && m <= app.gchr_x[k] + (app.gchr_atr_size_x[k] - 1) && n >= app.gchr_y[k] && n <= app.gchr_y[k] + (app.gchr_atr_size_y[k] - 1)) {
            return k;
          }
        } else if (app.gchr_char_type[k] == 2 || app.gchr_char_type[k] == 9) {
          if (num < 2) {
            int c1, c2, c3, c4;
            // For searchers 0 and 1, c1,c2 are distances from the probe to k's centre. Example: k
            // at x 100, width 60, so c5 is 30 and centre 130. A probe at 145 gives c3 15 and c1
            // 15, which is under 30, so it is a hit.
            int c5 = app.gchr_atr_size_x[k] / 2;
            c1 = app.gchr_x[k] + c5;
            c3 = c1 = i - c1;
            if (c1 < 0) {
              c1 *= -1;
            }
            int c6 = app.gchr_atr_size_y[k] / 2;
            c2 = app.gchr_y[k] + c6;
            c4 = c2 = j - c2;
            if (c2 < 0) {
              c2 *= -1;
            }
            if (c1 < c5 && c2 < c6) {
              return k;
            } else if (sub == 0) {
              // A probe exactly on k's edge is a miss, but the side it lies on is recorded in p.
              // The retry then shifts the probe one pixel further away from k's centre and asks
              // whether another character holds that point.
              if (c1 <= c5 && c2 <= c6) {
                if (c1 == c5 || c2 == c6) {
                  if (c1 == c5 && c2 == c6) {
                    if (c3 < 0) {
                      p |= 2;
                    } else {
                      p |= 1;
                    }
                    if (c4 < 0) {
                      p |= 8;
                    } else {
                      p |= 4;
                    }
                  } else if (c1 == c5) {
                    if (c3 < 0) {
                      p |= 2;
                    } else {
                      p |= 1;
                    }
                  } else if (c4 < 0) {
                    p |= 8;
                  } else {
                    p |= 4;
                  }
                }
              }
              if (p != 0 && sub == 0) {
                int d1 = gctrl_chr_idx_search_sub(app, num, (short)x2, (short)y2, o, p);
                // A retry can only return type 2 or 9 characters, since every other match needs
                // sub zero. Returning k itself is ignored so the scan continues.
                if (d1 != -1 && d1 != k) {
                  return d1;
                }
                p = 0;
              }
            }
          } else if (sub == 0 && i >= app.gchr_x[k] && i <= app.gchr_x[k] + (app.gchr_atr_size_x[k] - 1) && j >= app.gchr_y[k] && j <= app.gchr_y[k] + (app.gchr_atr_size_y[k] - 1)) {
            return k;
          }
        } else if (x <= app.gchr_x[k] + (app.gchr_atr_size_x[k] - 1) && x3 >= app.gchr_x[k] && y <= app.gchr_y[k] + (app.gchr_atr_size_y[k] - 1) && y3 >= app.gchr_y[k]) {
          if (sub == 0) {
            return k;
          }
        }
      }
      k += l;
    }while (k != e);return -1;
  }

  /// <summary>
  /// Bit KEY_DIR_4 of height disables the height match; the rest, masked by KEY_DIR_3, is the
  /// required height. The distance is Manhattan distance, e.g. 60 and 60 apart gives 120. With
  /// disChk above zero, only monsters strictly closer than disChk qualify. Ties keep the lower
  /// index, and -1 means none qualified.
  /// </summary>
  private int near_mst_get(GameLib app, short posX, short posY, int height, short disChk) {
    int i, j, k, l, m;
    int n = height & KEY_DIR_4;
    height &= KEY_DIR_3;
    j = -1;
    k = 2147483647;
    if (disChk > 0) {
      k = disChk;
    }
    for (i = app.mst_idx_sta; i <= app.mst_idx_max; i++) {
      if (gchr_chk_life(app, i) && scroll_area_chk(app, app.gchr_x[i], app.gchr_y[i]) != 0 && chk_scr_area(app, i, app.gchr_x[i], app.gchr_y[i], 0, 0) && app.gchr_hp[i] > 0 && app.gchr_char_type[i] == 1) {
        if (n == 0 && app.gchr_height[i][app.gchr_muki[i] & 3] != height) {
          continue;
        }
        l = app.gchr_x[i] - posX;
        m = app.gchr_y[i] - posY;
        if (l < 0) {
          l *= -1;
        }
        if (m < 0) {
          m *= -1;
        }
        l += m;
        if (k > l) {
          k = l;
          j = i;
        }
      }
    }
    return j;
  }

  /// <summary>
  /// Holds only when chk's mtk_cnt and num's act_cnt are both zero and both stand at the same
  /// height for their current facing. muki 9999 then skips the range test.
  /// </summary>
  private bool char_atr_chk(GameLib app, int num, int muki, int chk) {
    bool f = false;
    sbyte g = app.gchr_mtk_cnt[chk];
    if (g == 0 && app.gchr_act_cnt[num] == 0) {
      if (app.gchr_height[num][app.gchr_muki[num] & 3] != app.gchr_height[chk][app.gchr_muki[chk] & 3]) {
        return f;
      }
      if (muki == 9999) {
        return true;
      }
      if (chr_wid_range_chk(app, num, chk, muki, 8) != 0) {
        return true;
      }
    }
    return f;
  }

  /// <summary>
  /// Scans downward and returns the first qualifying type-1 character. When none qualifies, the
  /// loop ends with m at -1.
  /// </summary>
  private int char_atr_chk2(GameLib app, int num, int tarDis) {
    int m = app.eveChrCnt - 1;
    for (; m >= 0; m--) {
      if (app.gchr_char_type[m] != 1 || m == num || m == app.ply_act_num || m == app.ply_sub_num) {
        continue;
      }
      if (app.gchr_height[m][app.gchr_muki[m] & 3] == app.gchr_height[num][app.gchr_muki[num] & 3] && chk_scr_area(app, m, app.gchr_x[m], app.gchr_y[m], 0, 0) && gchr_chk_life(app, m) && (app.gchr_flg[m] & KEY_DIR_20) == 0 && chr_wid_range_chk(app, num, m, 127, tarDis) != 0) {
        break;
      }
    }
    return m;
  }

  private void run_scr_work_clr(GameLib app) {
    app.spd_mul = 0;
    app.gchr_main_sub_flg = 0;
    if (app.scr_move_flg > 0) {
      app.scr_move_flg--;
    }
    if (app.move_add_lock > 0) {
      app.move_add_lock--;
    }
    // Bit 8192 is cleared only on cells whose count is still zero. The count is read before it is
    // reset, so every count starts from zero afterwards.
    for (int i = 0; i < app.map_size_x; i++) {
      for (int j = 0; j < app.map_size_y; j++) {
        if ((app.map_data[i][j] & 8192) != 0 && app.map_atr_cnt[i][j] == 0) {
          app.map_data[i][j] &= -8193;
        }
        app.map_atr_cnt[i][j] = 0;
      }
    }
    app.map_top_obj_wind_flg = 0;
    ship_btn_ctrl_init(app);
  }

  private int talk_dir_chk(GameLib app, int chr_id, int ply_id) {
    int i, j, k, l, m;
    l = -1;
    // Gives -1 when flag bit 128 is set or the image number is outside 0..KEY_DIR_25.
    if ((app.gchr_flg[chr_id] & 128) == 0 && app.gchr_image_num[chr_id] >= 0 && app.gchr_image_num[chr_id] <= KEY_DIR_25) {
      if (app.gchr_atr_size_x[chr_id] == 60 && app.gchr_atr_size_y[chr_id] == 60) {
        k = i = app.gchr_x[chr_id] - app.gchr_x[ply_id];
        m = j = app.gchr_y[chr_id] - app.gchr_y[ply_id];
        if (k < 0) {
          k *= -1;
        }
        if (m < 0) {
          m *= -1;
        }
        // The larger axis decides, and ties go to the vertical axis. Example: character at 200,100
        // and player at 100,120 gives dx 100 and dy -20, so the result is 2. Equal positions leave
        // -1.
        if (k > m) {
          j = 0;
        } else {
          i = 0;
        }
        if (i > 0) {
          l = 2;
        } else if (i < 0) {
          l = 0;
        }
        if (j > 0) {
          l = 1;
        } else if (j < 0) {
          l = 3;
        }
      } else {
        l = app.gchr_muki[chr_id];
      }
    }
    return l;
  }

  /// <summary>
  /// Directions 0 and 2 give the full speed; 4 to 7 give three quarters, truncated toward zero,
  /// e.g. spd 8 gives 6. Directions 1 and 3, and any other value, give 0.
  /// </summary>
  private int muki_spd_x_get(GameLib app, int muki, int spd) {
    int r = 0;
    switch (muki) {
      case 0:
      r = spd;
      break;
      case 2:
      r = 0 - spd;
      break;
      case 4:
      case 7:
      r = spd * 49152 / 65536;
      break;
      case 5:
      case 6:
      r = 0 - spd * 49152 / 65536;
      break;
    }
    return r;
  }

  /// <summary>
  /// Matches muki_spd_x_get: 3 moves +y and 1 moves -y. Diagonals 6 and 7 get +3/4 and 4 and 5 get
  /// -3/4.
  /// </summary>
  private int muki_spd_y_get(GameLib app, int muki, int spd) {
    int r = 0;
    switch (muki) {
      case 3:
      r = spd;
      break;
      case 1:
      r = 0 - spd;
      break;
      case 6:
      case 7:
      r = spd * 49152 / 65536;
      break;
      case 4:
      case 5:
      r = 0 - spd * 49152 / 65536;
      break;
    }
    return r;
  }

  /// <summary>
  /// Gives 1 only when the two characters stand on the same coordinates and one uses image 60 while
  /// the other uses 61. Either id being -1 gives 0.
  /// </summary>
  private int swt_on_off_chr_chk(GameLib app, int talk_id, int bk_talk_id) {
    int r = 0;
    if (talk_id != -1 && bk_talk_id != -1) {
      if (app.gchr_image_num[talk_id] == 60 && app.gchr_image_num[bk_talk_id] == 61 || app.gchr_image_num[talk_id] == 61 && app.gchr_image_num[bk_talk_id] == 60) {
        if (app.gchr_x[talk_id] == app.gchr_x[bk_talk_id] && app.gchr_y[talk_id] == app.gchr_y[bk_talk_id]) {
          r = 1;
        }
      }
    }
    return r;
  }
}
