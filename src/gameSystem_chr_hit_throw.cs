public partial class gameSystem {
  /// <summary>
  /// Finds where a thrown character num lands when the holder oya throws it up to masu tiles (60
  /// units each) along the holder's facing. It walks forward in steps, checking two leading corners
  /// against map bounds, wall attributes, other characters and tile heights, and keeps the last
  /// valid spot in safeX/safeY. On success it writes throw_chk_pos and returns 1. It returns -1
  /// when the first probe leaves the map, -4 after a one-level climb ends the throw, and -5 when
  /// the reach is under a tile or the spot equals the holder's position.
  /// </summary>
  private int chr_throw_chk_sub(gameSystem.GameLib app, int num, int masu, int ofsy, int oya) {
    int chkX;
    int chkY;
    int safeX;
    int safeY;
    int ptX;
    int ptY;
    int safePtX;
    int safePtY;
    int mapX;
    int mapY;
    int dist;
    int pt;
    int step;
    int stepMax;
    int atrLimit;
    int[] ptHeight = new int[2];
    int[] prevHeight = new int[2];
    int[] ptAtr = new int[2];
    int[] ptRes = new int[2];
    chkX = chkY = 0;
    var result = 0;
    var stepOfs = 0;
    var blockState = 0;
    var heightDiff = 0;
    var levelCnt = 0;
    int muki = app.gchr_muki[oya];
    int sizeX = app.gchr_atr_size_x[num] - 1;
    int sizeY = app.gchr_atr_size_y[num] - 1;
    int posX = app.gchr_object_x[oya];
    int posY = app.gchr_object_y[oya];
    var grid = KEY_DIR_18;
    // Snaps X to the nearer multiple of KEY_DIR_18. With posX = k*grid + r, lowDistX is r and
    // highDistX is grid - r; a tie goes to the rounding-up branch. Absolute values are taken
    // because integer division truncates toward zero on negative coordinates.
    var lowDistX = posX - (posX / grid * grid);
    if (lowDistX < 0) {
      lowDistX *= -1;
    }

    var highDistX = ((posX / grid) + 1) * grid - posX;
    if (highDistX < 0) {
      highDistX *= -1;
    }

    if (lowDistX < highDistX) {
      if (lowDistX < grid) {
        posX = posX / grid * grid;
      }
    } else {
      if (highDistX < grid) {
        // Adding grid - 1 before dividing rounds up, so an already aligned value stays put.
        posX = (posX + grid - 1) / grid * grid;
      }
    }

    // safeX/safeY hold the last position judged a valid landing spot. They start at the snapped
    // origin, and the code falls back to them whenever a later step is rejected.
    safeX = posX;
    // The vertical offset is applied before snapping, so the snapped Y already includes it.
    posY += ofsy;
    var lowDistY = posY - ((posY / grid) * grid);
    if (lowDistY < 0) {
      lowDistY *= -1;
    }

    var highDistY = ((posY / grid) + 1) * grid - posY;
    if (highDistY < 0) {
      highDistY *= -1;
    }

    if (lowDistY < highDistY) {
      if (lowDistY < grid) {
        posY = posY / grid * grid;
      }
    } else {
      if (highDistY < grid) {
        posY = (posY + grid - 1) / grid * grid;
      }
    }

    safeY = posY;
    // A zero-tile throw of index 0 or 1, or of the bomb character, lands on the holder's own
    // gchr_x/gchr_y with no map checks.
    if (masu == 0) {
      if (num < 2 || (app.bomb_chr_idx != -1 && num == app.bomb_chr_idx)) {
        app.throw_chk_pos[0] = app.gchr_x[oya];
        app.throw_chk_pos[1] = app.gchr_y[oya];
        return 1;
      }
    }

    // Each tile gets six steps plus two extra; for masu = 2 that is 14 steps. Each step moves
    // KEY_DIR_3 further, and the distance is clamped to masu*60, so the extra steps re-test the
    // end point.
    stepMax = masu * 6 + 2;
    for (step = 0; step < stepMax; step++) {
      // stepOfs pushes the sample distance ahead of the step counter after a diagonal climb
      // (marker 99), without adding iterations.
      dist = KEY_DIR_3 * (step + stepOfs);
      if (dist >= masu * 60) {
        dist = masu * 60;
      }

      chkX = this.muki_pos_get(app, 0, (short) posX, (sbyte) muki, dist);
      chkY = this.muki_pos_get(app, 1, (short) posY, (sbyte) muki, dist);
      ptRes[0] = ptRes[1] = 0;
      blockState = 0;
      // Two probe corners per step come from move_point_tbl for the facing. Corner codes follow
      // chr_height_set: 0 is the top-left, 1 adds the width, 2 adds the height and 3 adds both,
      // all measured to the last pixel inside the box.
      for (pt = 0; pt < 2; pt++) {
        ptX = chkX;
        ptY = chkY;
        safePtX = safeX;
        safePtY = safeY;
        switch (this.move_point_tbl[muki][pt]) {
          case 1:
            ptX += sizeX;
            safePtX += sizeX;
            break;
          case 2:
            ptY += sizeY;
            safePtY += sizeY;
            break;
          case 3:
            ptX += sizeX;
            ptY += sizeY;
            safePtX += sizeX;
            safePtY += sizeY;
            break;
        }

        mapX = ptX / 60;
        mapY = ptY / 60;
        // A negative coordinate or an off-map tile before any climb aborts with -1 at once. After
        // a climb it only caps stepMax, so this step is the last one.
        if (ptX < 0 || ptY < 0 || this.map_over_chk(app, num, mapX, mapY)) {
          if (stepOfs == 0) {
            ptRes[pt] = result = -1;
            break;
          }

          stepMax = step;
          blockState = -1;
        } else {
          // Only the low 12 bits hold the walk attribute. Values above atrWlk[KEY_DIR_8] block
          // (-2), unless the hedge, L-shape or block shape test for the attribute's range returns
          // negative and clears the block.
          ptAtr[pt] = app.map_data[mapX][mapY] & 4095;
          if (ptAtr[pt] > app.atrWlk[KEY_DIR_8]) {
            ptRes[pt] = -2;
            if (ptAtr[pt] > app.atrWlk[KEY_DIR_10]) {
              if (ptAtr[pt] <= app.atrWlk[11]) {
                if (this.hedge_hit_chk(app, ptAtr[pt], this.move_point_tbl[muki][pt], safePtX, safePtY, ptX, ptY, mapX, mapY) < 0) {
                  ptRes[pt] = 0;
                }
              } else if (ptAtr[pt] <= app.atrWlk[KEY_DIR_3]) {
                if (this.L_hit_chk(app, ptAtr[pt], this.move_point_tbl[muki][pt], safePtX, safePtY, ptX, ptY, mapX, mapY) < 0) {
                  ptRes[pt] = 0;
                }
              } else if (ptAtr[pt] <= app.atrWlk[KEY_DIR_7] && this.blk_hit_chk(app, ptAtr[pt], this.move_point_tbl[muki][pt], chkX, chkY, sizeX, sizeY, mapX, mapY) < 0) {
                ptRes[pt] = 0;
              }
            }

            // A blocking corner ends the walk after this step, and blockState tells the post-step
            // logic to fall back to the safe spot.
            if (ptRes[pt] < 0) {
              stepMax = step;
              blockState = -1;
            }
          }

          // Step 0 is skipped because the probe still overlaps the thrower. For num >= 2, hits on
          // the holder, ply_sub_num and character type 1 are ignored; for num 0 or 1, any hit
          // stops the throw.
          if (num >= 2) {
            if (step > 0) {
              var hitChr = this.chr_hit_chk_throw(app, num, (short) ptX, (short) ptY, 1);
              if (hitChr >= 0 && hitChr != oya && hitChr != app.ply_sub_num && app.gchr_char_type[hitChr] != 1) {
                stepMax = step;
                blockState = -2;
              }
            }
          } else if (step > 0 && this.chr_hit_chk_throw(app, num, (short) ptX, (short) ptY, 1) >= 0) {
            stepMax = step;
            blockState = -2;
          }

          // The tile height is compared with the holder's recorded height at the same corner. Once
          // heightDiff is 888 (a one-level rise was seen), no further height changes are examined.
          ptHeight[pt] = app.map_dat_height[mapX][mapY] & KEY_DIR_3;
          if (ptHeight[pt] != app.gchr_height[oya][this.move_point_tbl[muki][pt]] && heightDiff != 888 && ptRes[pt] >= 0 && blockState >= 0) {
            heightDiff = ptHeight[pt] - app.gchr_height[oya][this.move_point_tbl[muki][pt]];
            if (heightDiff > 0) {
              // Rising onto an attribute between atrWlk[1] and atrWlk[KEY_DIR_8] is allowed only
              // on an odd facing with at least six steps left, and is marked 99. Otherwise the
              // throw stops with -3.
              if (ptAtr[pt] >= app.atrWlk[1] && ptAtr[pt] <= app.atrWlk[KEY_DIR_8]) {
                if (stepMax - step >= 6 && (muki & 1) == 1) {
                  ptRes[pt] = 99;
                } else {
                  stepMax = step;
                  blockState = -3;
                }
              } else if (step > 1 || heightDiff != 1) {
                stepMax = step;
                blockState = -4;
              }

              // A one-level rise is flagged 888 whether or not it stopped the walk; after the step
              // this turns into the -4 result or the seven-step cap.
              if (heightDiff == 1) {
                ptRes[pt] = 888;
              }
            } else {
              // A drop is tracked per corner in app.oldMapX/oldMapY, state shared with
              // ply_status_init. On entering a new tile whose height differs from the last one
              // recorded for that corner, with under six steps left, the walk stops with -5.
              if (app.oldMapX[pt] != mapX || app.oldMapY[pt] != mapY) {
                if (prevHeight[pt] != ptHeight[pt] && stepMax - step < 6) {
                  stepMax = step;
                  blockState = -5;
                }

                app.oldMapX[pt] = mapX;
                app.oldMapY[pt] = mapY;
                prevHeight[pt] = ptHeight[pt];
                levelCnt = 0;
              }

              // 999 marks a corner on lower ground; levelCnt counts steps spent there since the
              // last tile change.
              ptRes[pt] = 999;
            }
          }
        }
      }

      // pt is below 2 only when the inner loop broke on the first out-of-map probe, so this
      // returns -1.
      if (pt < 2) {
        return ptRes[pt];
      }

      // atrLimit drops by one when the step is unblocked and either corner's attribute is below
      // atrWlk[KEY_DIR_11]. It is then only compared against its default to pick the branch below.
      atrLimit = app.atrWlk[KEY_DIR_11];
      if (blockState >= 0) {
        if (ptAtr[0] < app.atrWlk[KEY_DIR_11] || ptAtr[1] < app.atrWlk[KEY_DIR_11]) {
          atrLimit = app.atrWlk[KEY_DIR_11] - 1;
        }
      }

      if (blockState >= 0) {
        if (ptRes[0] == 888 || ptRes[1] == 888) {
          heightDiff = 888;
        }
      }

      if (ptRes[0] == 999 || ptRes[1] == 999) {
        levelCnt++;
      }

      // The corners sit at different heights, either near the end of the throw or with both on low
      // attributes. If neither corner lowered atrLimit, or a climb is pending, the throw ends at
      // the safe spot, with -4 for a climb.
      if (ptHeight[0] != ptHeight[1] && (stepMax - step < 6 || (ptAtr[0] < app.atrWlk[KEY_DIR_11] && ptAtr[1] < app.atrWlk[KEY_DIR_11]))) {
        if (atrLimit == app.atrWlk[KEY_DIR_11] || heightDiff == 888) {
          chkX = safeX;
          chkY = safeY;
          if (heightDiff == 888) {
            result = -4;
          }

          break;
        }
      } else if (blockState < 0) {
        chkX = safeX;
        chkY = safeY;
        if (heightDiff == 888) {
          heightDiff = 0;
          result = -4;
          break;
        }
      } else if (ptHeight[0] == ptHeight[1] && ptRes[0] != 99 && ptRes[1] != 99) {
        if (levelCnt == 0 || levelCnt >= 6) {
          safeX = chkX;
          safeY = chkY;
        }
      }

      // For facings 1 and 3 the step is repeated with stepOfs one higher. The distance advances
      // one increment while stepMax shrinks by one, so the final reach stays the same.
      if (ptRes[0] == 99 || ptRes[1] == 99) {
        if (muki == 1 || muki == 3) {
          stepOfs++;
          stepMax--;
          step--;
        }
      } else if (heightDiff == 888) {
        // After a one-level rise the walk is capped at seven steps.
        stepMax = 7;
      }
    }

    if (result < 0) {
      return result;
    }

    // With stepMax cut short, a reach of less than one 60-unit tile counts as no throw.
    if (stepMax * KEY_DIR_3 < 60) {
      return -5;
    }

    if (chkX == app.gchr_object_x[oya] && chkY == app.gchr_object_y[oya]) {
      return -5;
    }

    // Coordinates are narrowed to short for storage.
    app.throw_chk_pos[0] = (short) chkX;
    app.throw_chk_pos[1] = (short) chkY;
    return 1;
  }

  /// <summary>
  /// Clears the per-corner tile tracking that chr_throw_chk_sub reads and updates, and the six
  /// ply_act_mov_sub entries.
  /// </summary>
  private void ply_status_init(gameSystem.GameLib app) {
    int idx;
    idx = 0;
    while (idx < 2) {
      app.oldMapX[idx] = app.oldMapY[idx] = 0;
      idx++;
    }

    idx = 0;
    while (idx < 6) {
      app.ply_act_mov_sub[idx] = 0;
      idx++;
    }

    return;
  }

  /// <summary>
  /// Returns true whatever the arguments are.
  /// </summary>
  private bool psh_chk(gameSystem.GameLib app, int num) {
    return true;
  }

  /// <summary>
  /// Returns a facing in which num can step without hitting the map. Each try tests twice the base
  /// speed first and then one speed unit. If both are blocked, the facing rotates by cnt + 1; from
  /// 0 that gives the order 0, 1, 3, 2, covering all four within three rotations. If cntMax runs
  /// out, the last facing tried is returned even though it is blocked.
  /// </summary>
  private sbyte get_safe_muki(gameSystem.GameLib app, int num, sbyte muki, int cntMax) {
    int cnt;
    int ofsX;
    int ofsY;
    int spd;
    var hit = 0;
    var dirTbl = new int[][] {new int[] {1, 0}, new int[] {0, -1}, new int[] {-1, 0}, new int[] {0, 1}};
    // Facing 4 has no entry in dirTbl and is returned unchanged.
    if (muki == 4) {
      return muki;
    }

    int baseSpd;
    // A zero or negative base speed falls back to KEY_DIR_3.
    if (app.gchr_bas_spd[num] > 0) {
      baseSpd = app.gchr_bas_spd[num];
    } else {
      baseSpd = KEY_DIR_3;
    }

    spd = baseSpd;
    cnt = 0;
    while (cnt < cntMax) {
      {
        ofsX = dirTbl[muki][0] * (spd * 2);
        ofsY = dirTbl[muki][1] * (spd * 2);
        hit = this.mov_hit_chk(app, num, (short) (app.gchr_x[num] + ofsX), (short) (app.gchr_y[num] + ofsY), muki, 1);
        // A tile counts as blocked when its attribute is at least atrWlk[1] or bit 8192 is set.
        if (hit >= app.atrWlk[1] || ((hit & 8192) != 0)) {
          ofsX = dirTbl[muki][0] * spd;
          ofsY = dirTbl[muki][1] * spd;
          hit = this.mov_hit_chk(app, num, (short) (app.gchr_x[num] + ofsX), (short) (app.gchr_y[num] + ofsY), muki, 1);
          if (hit >= app.atrWlk[1] || ((hit & 8192) != 0)) {
            muki = (sbyte) ((muki + cnt + 1) & 3);
          } else {
            break;
          }
        } else {
          break;
        }
      }

      cnt++;
    }

    return muki;
  }

  /// <summary>
  /// Forward scan with chk_mode 0 and no excluded index.
  /// </summary>
  private int chr_hit_chk(gameSystem.GameLib app, int num, short x, short y, int mod) {
    return this.chr_hit_chk_sub(app, num, x, y, mod, 0, -1);
  }

  /// <summary>
  /// Throw variant: chk_mode 1 scans from the last character down and skips move type 9.
  /// </summary>
  private int chr_hit_chk_throw(gameSystem.GameLib app, int num, short x, short y, int mod) {
    return this.chr_hit_chk_sub(app, num, x, y, mod, 1, -1);
  }

  /// <summary>
  /// Returns the index of the first character whose box contains point (x, y) for mover num, or -1.
  /// The exclusion rules depend on chk_mode, mod, the player indices and the flags below.
  /// </summary>
  private int chr_hit_chk_sub(gameSystem.GameLib app, int num, short x, short y, int mod, int chk_mode, int not_chk) {
    if (app.air_ship_ofy > 0 && num == app.plyIdx) {
      return -1;
    }

    int idx;
    int corX;
    int corY;
    int limitIdx;
    int start;
    int end;
    int stepDir;
    int forward = 1;
    if (chk_mode == 1) {
      forward = 0;
    }

    // A backward scan that finds nothing naturally ends at -1. A forward scan ends at end + 1,
    // which is mapped to -1 after the loop; with eveChrCnt 0 neither loop runs and both still
    // yield -1.
    if (forward == 0) {
      start = app.eveChrCnt - 1;
      end = 0;
      stepDir = -1;
      limitIdx = start;
    } else {
      start = 0;
      end = app.eveChrCnt - 1;
      stepDir = 1;
      limitIdx = end;
    }

    // Move type 11 only ever checks indices 1 and 0.
    if (app.gchr_move_type[num] == 11) {
      start = 1;
      end = 0;
      stepDir = -1;
      limitIdx = start;
    }

    for (idx = start; (stepDir > 0 && !(idx > end)) || (stepDir < 0 && !(idx < end)); idx += stepDir) {
      if (idx == not_chk) {
        continue;
      }

      if (app.gchr_move_type[idx] == 9 && chk_mode != 0) {
        continue;
      }

      if (idx == num || idx == app.ply_act_num || (num == app.ply_sub_num && idx == app.plyIdx) || ((this.ply_npc_chk(app) != 0) && this.ply_npc_get(app) == idx && num == app.plyIdx)) {
        continue;
      }

      // ply_sub_num is a target only when num is move type 5 or char type 4, or when mod is
      // neither 0 nor 2 and bit 2 of scr_hensu[1394] is set.
      if (idx == app.ply_sub_num && app.gchr_move_type[num] != 5 && app.gchr_char_type[num] != 4 && (mod == 0 || mod == 2 || (app.scr_hensu[1394] & 2) == 0)) {
        continue;
      }

      if ((app.gchr_flg[num] & 131072) != 0 && app.gchr_bur_chr[num] == idx) {
        continue;
      }

      // When num has flg2 bit 128, every candidate is skipped, so the result is -1.
      if ((app.gchr_flg2[num] & 128) != 0) {
        continue;
      }

      // Whenever limitIdx is 1, the on-screen, alive and flag checks are skipped for every
      // candidate.
      if (limitIdx != 1 && !(this.chk_scr_area(app, idx, app.gchr_x[idx], app.gchr_y[idx], KEY_ALL_WORK_IDX, 0) && this.gchr_chk_life(app, idx) && (app.gchr_flg[idx] & KEY_DIR_20) == 0 && ((app.gchr_flg2[idx] & 128) == 0))) {
        continue;
      }

      corX = corY = 0;
      // Move type 9 also tests a point shifted back 60 units on the axis of its move direction
      // (see bos_correc_pos). A hit there ends the scan.
      if (app.gchr_move_type[num] == 9) {
        corX = this.bos_correc_pos(app, num, 0, x);
        corY = this.bos_correc_pos(app, num, 1, y);
        if (corX != 0) {
          if (corX >= app.gchr_x[idx] && corX < app.gchr_x[idx] + app.gchr_atr_size_x[idx] && y >= app.gchr_y[idx] && y < app.gchr_y[idx] + app.gchr_atr_size_y[idx]) {
            break;
          }
        } else {
          if (corY != 0 && x >= app.gchr_x[idx] && x < app.gchr_x[idx] + app.gchr_atr_size_x[idx] && corY >= app.gchr_y[idx] && corY < app.gchr_y[idx] + app.gchr_atr_size_y[idx]) {
            break;
          }
        }
      }

      // Box tests are half-open: x from gchr_x inclusive to gchr_x + width exclusive. Types 2 and
      // 9 are excluded here and handled only by the mod 2 rule below.
      if (app.gchr_char_type[idx] != 2 && app.gchr_char_type[idx] != 9 && x >= app.gchr_x[idx] && x < app.gchr_x[idx] + app.gchr_atr_size_x[idx] && y >= app.gchr_y[idx] && y < app.gchr_y[idx] + app.gchr_atr_size_y[idx]) {
        var sameHeight = false;
        // If either character has the SYS_KEY_BUTTON_OFF bit in flg2, they collide only when some
        // corner height of one equals some corner height of the other (16 pairs).
        if ((app.gchr_flg2[num] & SYS_KEY_BUTTON_OFF) != 0 || (app.gchr_flg2[idx] & SYS_KEY_BUTTON_OFF) != 0) {
          for (var ownPt = 0; ownPt < 4; ownPt++) {
            for (var otherPt = 0; otherPt < 4; otherPt++) {
              if (app.gchr_height[num][ownPt] == app.gchr_height[idx][otherPt]) {
                sameHeight = true;
              }
            }
          }
        } else {
          sameHeight = true;
        }

        // An overlap with a character that has no image, is not type 3 and whose tile
        // nul_floor_chk rejects is ignored, and the scan continues.
        if (sameHeight && (app.gchr_image_num[idx] != 0 || app.gchr_char_type[idx] == 3 || this.nul_floor_chk(app, app.gchr_x[idx], app.gchr_y[idx]))) {
          break;
        }

        continue;
      }

      if (app.gchr_char_type[num] == 1 && mod == 2 && ((app.gchr_char_type[idx] == 2 || app.gchr_char_type[idx] == 9) && (x >= app.gchr_x[idx] && x < app.gchr_x[idx] + app.gchr_atr_size_x[idx] && y >= app.gchr_y[idx] && y < app.gchr_y[idx] + app.gchr_atr_size_y[idx]))) {
        break;
      }
    }

    if (stepDir > 0 && idx > end) {
      idx = -1;
    }

    return idx;
  }

  /// <summary>
  /// Returns the last-indexed live character whose box strictly overlaps num's box placed at (x,
  /// y), or -1 when the loop runs out. Touching edges do not overlap: a box at 0 with width 60 does
  /// not hit one starting at 60.
  /// </summary>
  private int chr_hit_chk2(gameSystem.GameLib app, int num, int x, int y) {
    int idx;
    int right = x + app.gchr_atr_size_x[num];
    int bottom = y + app.gchr_atr_size_y[num];
    for (idx = app.eveChrCnt - 1; idx >= 0; idx--) {
      {
        if (idx == num || idx == app.ply_act_num || idx == app.ply_sub_num) {
          continue;
        }

        int chkRight = right;
        int chkBottom = bottom;
        if (this.gchr_chk_life(app, idx) && (app.gchr_flg[idx] & KEY_DIR_20) == 0 && app.gchr_char_type[idx] != 2 && app.gchr_char_type[idx] != 9) {
          int otherRight = app.gchr_x[idx] + app.gchr_atr_size_x[idx];
          int otherBottom = app.gchr_y[idx] + app.gchr_atr_size_y[idx];
          if (x < otherRight && chkRight > app.gchr_x[idx] && y < otherBottom && chkBottom > app.gchr_y[idx]) {
            break;
          }
        }
      }
    }

    return idx;
  }

  /// <summary>
  /// Center-distance test: the range is the mean of both widths scaled by par percent. Widths 60
  /// and 40 with par 80 give 50 * 80 / 100 = 40. Returns chk if the distance is within the range,
  /// -1 otherwise or if chk is dead, flagged or of type 2 or 9.
  /// </summary>
  private int chr_area_hit_chk(gameSystem.GameLib app, int num, int x, int y, int chk, int par) {
    int centerX;
    int centerY;
    int otherCenterX;
    int otherCenterY;
    int dis;
    int range;
    var ret = -1;
    if (this.gchr_chk_life(app, chk) && (app.gchr_flg[chk] & KEY_DIR_20) == 0 && app.gchr_char_type[chk] != 2 && app.gchr_char_type[chk] != 9) {
      range = (app.gchr_atr_size_x[num] + app.gchr_atr_size_x[chk]) / 2;
      range = range * par / 100;
      centerX = x + app.gchr_atr_size_x[num] / 2;
      centerY = y + app.gchr_atr_size_y[num] / 2;
      otherCenterX = app.gchr_x[chk] + app.gchr_atr_size_x[chk] / 2;
      otherCenterY = app.gchr_y[chk] + app.gchr_atr_size_y[chk] / 2;
      dis = this.sub_dis_get(app, centerX, centerY, otherCenterX, otherCenterY);
      if (dis <= range) {
        ret = chk;
      }
    }

    return ret;
  }

  /// <summary>
  /// Runs only when the player's fixed-point position equals its tile position times 65536. It
  /// tests index 0 or 1 for closeness to num and stores one bit per index in scr_flg[6]. An event
  /// fires only when that flag changes from zero to nonzero or from nonzero to zero.
  /// </summary>
  private void switch_on_chr_chk(gameSystem.GameLib app, int num) {
    int idx;
    var hitBits = 0;
    int eveChr;
    var checkedFlg = 0;
    var flgIdx = 6;
    var subMode = app.scr_hensu[269 + app.ply_sub_num];
    var plyFx = app.gchr_x[app.plyIdx] * 65536;
    var plyFy = app.gchr_y[app.plyIdx] * 65536;
    if (app.ply_fmov_x[app.plyIdx] == plyFx && app.ply_fmov_y[app.plyIdx] == plyFy) {
      idx = 0;
      while (idx < 2) {
        {
          if (idx == app.plyIdx || (subMode >= 0 && subMode < 2 && (app.scr_hensu[1394] & 2) != 0)) {
            int range = KEY_DIR_ANA_ALL;
            // An index whose bit is already set is tested with range 80 instead of
            // KEY_DIR_ANA_ALL.
            if ((app.scr_flg[flgIdx] & (1 << (1 + idx))) != 0) {
              range = 80;
            }

            if (this.chr_area_hit_chk(app, num, app.gchr_x[num], app.gchr_y[num], idx, range) != -1) {
              hitBits |= 1 << ((1 + idx) & KEY_DIR_19);
            }

            checkedFlg = 1;
          }
        }

        idx++;
      }
    }

    if (checkedFlg != 0) {
      eveChr = -1;
      if (app.scr_flg[flgIdx] == 0) {
        if (hitBits != 0) {
          eveChr = num;
        }
      } else {
        if (hitBits == 0) {
          eveChr = num;
        }
      }

      // The flag is updated whether or not an event fires, so a change from one nonzero bit
      // pattern to another fires nothing.
      app.scr_flg[flgIdx] = (sbyte) hitBits;
      if (eveChr != -1) {
        app.scr_hensu[KEY_DIR_1] = 1;
        this.Scr_event_go_chk(app, (short) num);
      }
    }

    return;
  }

  /// <summary>
  /// Returns 1 while any bit from switch_on_chr_chk remains in scr_flg[6].
  /// </summary>
  private int eve_switch_on_chk(gameSystem.GameLib app) {
    int ret;
    var flgIdx = 6;
    ret = 0;
    if (app.scr_flg[flgIdx] != 0) {
      ret = 1;
    }

    return ret;
  }

  /// <summary>
  /// Clears the carried bit 65536 and sets KEY_DIR_4, the bit that bomb_mag_init requires before
  /// the bomb can be picked up again.
  /// </summary>
  private void bomb_mag_reset(gameSystem.GameLib app, int num) {
    app.gchr_flg[num] &= ~65536;
    app.gchr_flg[num] |= KEY_DIR_4;
    return;
  }

  /// <summary>
  /// Attaches the bomb to num, which must carry the KEY_DIR_4 bit. The player takes it into
  /// ply_act_num unless bit KEY_DIR_0 of scr_hensu[1394] is set; others take it only while
  /// bom_act_phase is 0, starting phase 1. Returns 1 when attached.
  /// </summary>
  private int bomb_mag_init(gameSystem.GameLib app, int num, int lv) {
    var init = 0;
    int bomb;
    int ret;
    int posX;
    int posY;
    int weight;
    var addFlg = init;
    weight = init;
    ret = init;
    bomb = app.bomb_chr_idx;
    if (bomb != -1 && (app.gchr_flg[bomb] & KEY_DIR_4) != 0) {
      if (num == app.plyIdx) {
        if ((app.scr_hensu[1394] & KEY_DIR_0) == 0) {
          app.ply_act_flg = -1;
          app.ply_act_num = bomb;
          app.scr_hensu[1394] |= 8;
          weight = 3;
          ret = 1;
        }
      } else {
        if (app.bom_act_pha == 0) {
          app.bom_act_pha = 1;
          app.bom_act_num = (short) bomb;
          addFlg = 65536;
          weight = 3;
          ret = 1;
        }
      }

      if (ret != 0) {
        posX = app.gchr_object_x[num];
        // The bomb is placed above the holder, its top at the holder's top minus the bomb's own
        // height plus 8.
        posY = app.gchr_object_y[num] - app.gchr_atr_size_y[num] + 8;
        app.gchr_object_x[bomb] = app.gchr_x[bomb] = (short) (posX);
        app.gchr_object_y[bomb] = app.gchr_y[bomb] = (short) (posY);
        app.gchr_weight[bomb] = (sbyte) (weight);
        app.gchr_str[bomb] = app.gchr_str[num];
        // Clears bits 65536 and 16, then adds 65536 only for a non-player holder.
        app.gchr_flg[bomb] &= ~65552;
        app.gchr_flg[bomb] |= addFlg;
      }
    }

    return ret;
  }

  /// <summary>
  /// While the bomb lacks KEY_DIR_4 and nobody holds it, this fires one projectile per row of
  /// mag_bom_tbl[0] until a row starting with -1. It then calls bomb_mag_reset, so the burst
  /// happens once until the bomb is re-armed.
  /// </summary>
  private void bomb_chr_think(gameSystem.GameLib app, int num) {
    if ((app.gchr_flg[num] & KEY_DIR_4) == 0) {
      var target = -1;
      var extFlg = 0;
      if ((app.gchr_flg[num] & 65536) == 0 && app.ply_act_num == -1) {
        target = app.plyIdx;
        extFlg = USER_KEY_BUTTON_MAX;
      }

      if (target != -1) {
        int tama;
        int posX;
        int posY;
        int idx;
        int tbl;
        int spd;
        var seDone = 0;
        // Row fields are the x offset from the center, the y offset, a time_tama_make argument,
        // the angle and the speed.
        for (tbl = 0, idx = 0; this.mag_bom_tbl[tbl][idx][0] != -1; idx++) {
          posX = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2 + this.mag_bom_tbl[tbl][idx][0];
          posY = app.gchr_y[num] + app.gchr_atr_size_y[num] / 2 + this.mag_bom_tbl[tbl][idx][1];
          tama = this.time_tama_make(app, (short) posX, (short) posY, KEY_ALL_WORK_IDX, KEY_ALL_WORK_IDX, app.gchr_str[num], this.mag_bom_tbl[tbl][idx][2], extFlg | 329224);
          if (tama != -1) {
            app.tama_efe[tama] = 11;
            app.tama_img[tama] = KEY_DIR_21;
            app.tama_img_pat[tama] = 395;
            app.tama_ofs_chr[tama] = -1;
            // Every projectile after the first starts with a wait of 4.
            if (idx != 0) {
              app.tama_wait[tama] = 4;
            }

            app.tama_deg[tama] = this.mag_bom_tbl[tbl][idx][3];
            spd = this.mag_bom_tbl[tbl][idx][4];
            // A table speed of 0 becomes 1; any other value is multiplied by KEY_DIR_20.
            if (spd == 0) {
              spd = 1;
            } else {
              spd *= KEY_DIR_20;
            }

            app.tama_spd[tama] = spd;
            this.tama_spd_set(app, tama, app.tama_deg[tama], app.tama_spd[tama]);
            // Only the first projectile created plays the sound and effect.
            if (seDone == 0) {
              this.snd_req_sub(app, KEY_DIR_15, 1);
              this.efe_set(app, 7, 10, 0, 0, 0);
              seDone = 1;
            }
          }
        }

        this.bomb_mag_reset(app, num);
      }
    }

    return;
  }

  /// <summary>
  /// In phase 1, this finds the landing spot with a reach taken from ply_act_kyori_tbl by weight %
  /// 10 (weight 3 uses entry 3). Odd facings go to phase 2 with an upward start speed; even facings
  /// go to phase 3 with a frame count. If no landing is found, the phase stays 1.
  /// </summary>
  private void bomb_chr_throw(gameSystem.GameLib app, int num) {
    int muki;
    int dist;
    if (app.bom_act_pha == 1) {
      var bomb = app.bomb_chr_idx;
      var ret = this.chr_throw_chk_sub(app, bomb, this.ply_act_kyori_tbl[app.gchr_weight[bomb] % 10], 0, num);
      if (ret > 0) {
        app.bom_act_mov_pos[0] = app.throw_chk_pos[0];
        app.bom_act_mov_pos[1] = app.throw_chk_pos[1];
        muki = app.gchr_muki[num];
        app.bom_throw_ofs = 0;
        if ((muki & 1) == 1) {
          app.bom_act_pha = 2;
          if (muki == 1) {
            app.bom_act_mov_sub[1] = (short) (app.gchr_y[num] - KEY_ALL_WORK_IDX - KEY_DIR_3);
            app.bom_act_mov_sub[0] = app.gchr_x[num];
            app.gchr_spd_y[bomb] = -10;
          } else {
            if (muki == 3) {
              app.bom_act_mov_sub[0] = app.gchr_x[num];
              app.bom_act_mov_sub[1] = (short) (app.gchr_y[num] - KEY_DIR_3);
              app.gchr_spd_y[bomb] = -5;
            }
          }
        } else {
          // The horizontal distance in whole tiles picks the frame count: 4 or more tiles give 7,
          // 3 give 6, fewer give 5.
          dist = app.gchr_x[bomb] - app.bom_act_mov_pos[0];
          if (dist < 0) {
            dist *= -1;
          }

          dist /= 60;
          app.bom_act_pha = 3;
          app.bom_throw_ofs = (short) (app.gchr_y[num] - app.gchr_y[bomb]);
          app.bom_act_ach_cnt = 0;
          app.bom_act_ach_max = 5;
          if (dist >= 4) {
            app.bom_act_ach_max = 7;
          } else {
            if (dist >= 3) {
              app.bom_act_ach_max = 6;
            }
          }

          // The per-frame x speed splits the travel evenly and truncates, so 300 units over 7
          // frames gives 42.
          app.gchr_spd_x[bomb] = (short) ((app.bom_act_mov_pos[0] - app.gchr_object_x[num]) / app.bom_act_ach_max);
        }

        this.snd_req_sub(app, KEY_DIR_20, 1);
      }
    }

    return;
  }

  /// <summary>
  /// Counts down a live timer, clearing bit 32 each tick. It sets KEY_DIR_20 on even counts below 6
  /// (4, 2 and 0) and sets KEY_DIR_4 when the count reaches 0, after which the method does nothing.
  /// </summary>
  private void tbox_tmp_think(gameSystem.GameLib app, int num) {
    if ((app.gchr_flg[num] & KEY_DIR_4) == 0 && app.gchr_think_cnt[num] > 0) {
      app.gchr_think_cnt[num]--;
      app.gchr_flg[num] &= ~32;
      if (app.gchr_think_cnt[num] < 6 && (app.gchr_think_cnt[num] & 1) == 0) {
        app.gchr_flg[num] |= KEY_DIR_20;
      }

      if (app.gchr_think_cnt[num] == 0) {
        app.gchr_flg[num] |= KEY_DIR_4;
      }
    }

    return;
  }

  /// <summary>
  /// Returns false when the tile attribute lies from atrWlk[KEY_DIR_9] to atrWlk[3], the same range
  /// map_fal_chk treats as a fall.
  /// </summary>
  private bool nul_floor_chk(gameSystem.GameLib app, int x, int y) {
    int atr;
    var mapX = x / 60;
    var mapY = y / 60;
    atr = app.map_data[mapX][mapY] & 4095;
    if (atr >= app.atrWlk[KEY_DIR_9] && atr <= app.atrWlk[3]) {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Returns the highest-indexed live move type 5 character under a probe point, or -1. The probe
  /// is num's horizontal center plus ofsx. Vertically it sits above the top for a negative ofsy,
  /// where footY becomes -1, or near the bottom otherwise.
  /// </summary>
  private int mov_flo_dis_chk(gameSystem.GameLib app, int num, int ofsx, int ofsy) {
    int idx;
    var chkX = app.gchr_x[num] + app.gchr_atr_size_x[num] / 2 + ofsx;
    int chkY;
    int footY;
    if (ofsy < 0) {
      chkY = app.gchr_y[num] + ofsy;
      footY = -1;
    } else {
      chkY = app.gchr_y[num] + (app.gchr_atr_size_y[num] - KEY_DIR_3) + ofsy;
      footY = app.gchr_y[num] + app.gchr_atr_size_y[num];
    }

    idx = app.eveChrCnt - 1;
    while (idx >= 0) {
      {
        if (app.gchr_move_type[idx] == 5 && this.gchr_chk_life(app, idx)) {
          int width;
          int height;
          if (app.plyIdx == num) {
            width = app.gchr_atr_size_x[idx];
            height = app.gchr_atr_size_y[idx];
            if (chkX >= app.gchr_x[idx] && chkX <= app.gchr_x[idx] + width && chkY >= app.gchr_y[idx] && chkY <= app.gchr_y[idx] + height) {
              if (app.now_mov_flg == 0) {
                // For the player the foot tolerance below the other box is KEY_DIR_SC_DN when
                // now_mov_flg is 0 and KEY_DIR_3 otherwise.
                if (footY <= app.gchr_y[idx] + height + KEY_DIR_SC_DN) {
                  return idx;
                }
              } else {
                if (footY <= app.gchr_y[idx] + height + KEY_DIR_3) {
                  return idx;
                }
              }
            }
          } else {
            if (app.lif_thw_flg == 0) {
              width = app.gchr_atr_size_x[idx];
              height = app.gchr_atr_size_y[idx];
              if (chkX >= app.gchr_x[idx] && chkX <= app.gchr_x[idx] + width) {
                // Here num is not plyIdx, so this test matches only ply_sub_num. A zero offset
                // checks toward the nearer half of the other box.
                if (num == app.plyIdx || num == app.ply_sub_num) {
                  if (ofsy == 0 && ofsx == 0) {
                    if (chkY <= app.gchr_y[idx] + height / 2) {
                      if (chkY + KEY_DIR_3 >= app.gchr_y[idx] && chkY + KEY_DIR_3 <= app.gchr_y[idx] + height) {
                        return idx;
                      }
                    } else {
                      if (chkY - KEY_DIR_3 >= app.gchr_y[idx] && chkY - KEY_DIR_3 <= app.gchr_y[idx] + height / 2 + KEY_DIR_18) {
                        return idx;
                      }
                    }
                  } else {
                    if (chkY + KEY_DIR_3 >= app.gchr_y[idx] && chkY + KEY_DIR_3 <= app.gchr_y[idx] + height) {
                      return idx;
                    }
                  }
                } else {
                  if (chkY + KEY_DIR_3 >= app.gchr_y[idx] && chkY + KEY_DIR_3 <= app.gchr_y[idx] + height) {
                    return idx;
                  }
                }
              }
            } else {
              // With lif_thw_flg set, only character type 0 is tested, with a strict interior
              // check; any other type returns -1 immediately.
              if (app.gchr_char_type[num] == 0) {
                width = app.gchr_atr_size_x[idx];
                height = app.gchr_atr_size_y[idx];
                if (chkX > app.gchr_x[idx] && chkX < app.gchr_x[idx] + width && chkY > app.gchr_y[idx] && chkY < app.gchr_y[idx] + height) {
                  return idx;
                }
              } else {
                return -1;
              }
            }
          }
        }
      }

      idx--;
    }

    return idx;
  }

  /// <summary>
  /// Returns 1 when both num's center tile and the tile at three-quarters of its height fall in the
  /// fall range and no cobweb is at the center tile. For y = 100 and height 60, the center row is
  /// 130 / 60 = 2 and the lower row is 145 / 60 = 2.
  /// </summary>
  private int map_fal_chk(gameSystem.GameLib app, int num) {
    if (app.scr_hensu[3] == KEY_DIR_MENU || app.ply_ent_flg != 0) {
      return 0;
    }

    var mapX = (app.gchr_x[num] + app.gchr_atr_size_x[num] / 2) / 60;
    var mapY = (app.gchr_y[num] + app.gchr_atr_size_y[num] / 2) / 60;
    var atr = this.map_hit_get(app, num, mapX, mapY);
    if (atr >= app.atrWlk[KEY_DIR_9] && atr <= app.atrWlk[3]) {
      var footY = (app.gchr_y[num] + ((app.gchr_atr_size_y[num] * 3) / 4)) / 60;
      var footAtr = this.map_hit_get(app, num, mapX, footY);
      if (footAtr < app.atrWlk[KEY_DIR_9] || footAtr > app.atrWlk[3]) {
        return 0;
      }

      if (this.cobweb_pos_chk(app, (mapX * 60), (mapY * 60)) != -1) {
        return 0;
      }

      return 1;
    }

    return 0;
  }

  /// <summary>
  /// Mode 0 probes the body center after moving spd along the move direction. It returns spd on
  /// attributes above atrWlk[3] up to atrWlk[5], and spd / 2 otherwise.
  /// </summary>
  private int mov_srp_chk(gameSystem.GameLib app, int num, int spd, int mod) {
    int atr;
    int posX;
    int posY;
    int mapX;
    int mapY;
    var muki = mod == 0 ? app.gchr_move_muki[num] : app.gchr_muki[num];
    posX = this.muki_pos_get2(app, 0, app.gchr_x[num], (sbyte) muki, spd);
    posY = this.muki_pos_get2(app, 1, app.gchr_y[num], (sbyte) muki, spd);
    if (mod == 0) {
      // Moves headed toward negative coordinates are nudged one unit back, so the probe falls in
      // the tile being entered.
      if (muki == 1 || muki == 5 || muki == 4) {
        posY--;
      }

      if (muki == 2 || muki == 5 || muki == 6) {
        posX--;
      }

      if (muki == 4) {
        posX++;
      }

      mapX = posX + app.gchr_atr_size_x[num] / 2;
      mapY = posY + app.gchr_atr_size_y[num] / 2;
    } else {
      // The other mode probes the midpoint of the leading edge, using the far edge for facings 0
      // and 3.
      if ((muki & 1) == 0) {
        posY += app.gchr_atr_size_y[num] / 2;
      } else {
        posX += app.gchr_atr_size_x[num] / 2;
      }

      if (muki == 0) {
        posX += app.gchr_atr_size_x[num] - 1;
      }

      if (muki == 3) {
        posY += app.gchr_atr_size_y[num] - 1;
      }

      mapX = posX;
      mapY = posY;
    }

    mapX /= 60;
    mapY /= 60;
    // The mask keeps the low eight attribute bits and bit 8192.
    atr = app.map_data[mapX][mapY] & 8447;
    if (mod == 0) {
      if (atr > app.atrWlk[3] && atr <= app.atrWlk[5]) {
        return spd;
      }
    } else {
      // A blocked probe turns spd into the gap to the tile boundary. With x = 130 the offset is
      // 10; facings 0 and 3 use 60 - 10 = 50, the others 10, and an aligned position gives 0.
      if (atr > app.atrWlk[3]) {
        if ((muki & 1) == 0) {
          spd = app.gchr_x[num] / 60 * 60 - app.gchr_x[num];
        } else {
          spd = app.gchr_y[num] / 60 * 60 - app.gchr_y[num];
        }

        if (spd < 0) {
          spd *= -1;
        }

        if (muki == 0 || muki == 3) {
          if (spd > 0) {
            spd = 60 - spd;
          }
        }
      }

      return spd;
    }

    return spd / 2;
  }

  /// <summary>
  /// Returns pos - 60 when the axis matches the move direction's parity and pos lies past the
  /// character's origin on that axis; otherwise returns 0, which chr_hit_chk_sub reads as no
  /// correction.
  /// </summary>
  private int bos_correc_pos(gameSystem.GameLib app, int num, int cod, int pos) {
    var ret = 0;
    if (cod == 0 && (app.gchr_move_muki[num] & 1) == 1) {
      if (pos - app.gchr_x[num] > 0) {
        ret = pos - 60;
      }
    } else {
      if (cod == 1 && (app.gchr_move_muki[num] & 1) == 0) {
        if (pos - app.gchr_y[num] > 0) {
          ret = pos - 60;
        }
      }
    }

    return ret;
  }

  /// <summary>
  /// Records the tile height under each of the four corners, using the corner numbering
  /// chr_throw_chk_sub relies on. Corners off the map keep their old value, and the whole update is
  /// skipped while SYS_KEY_BUTTON_MOVE_END is set in flg2.
  /// </summary>
  private void chr_height_set(gameSystem.GameLib app, int num) {
    if ((app.gchr_flg2[num] & SYS_KEY_BUTTON_MOVE_END) != 0) {
      return;
    }

    int pt;
    int posX;
    int posY;
    var sizeX = app.gchr_atr_size_x[num] - 1;
    var sizeY = app.gchr_atr_size_y[num] - 1;
    for (pt = 0; pt < 4; pt++) {
      posX = app.gchr_object_x[num];
      posY = app.gchr_object_y[num];
      switch (pt) {
        case 1:
          posX += sizeX;
          break;
        case 2:
          posY += sizeY;
          break;
        case 3:
          posX += sizeX;
          posY += sizeY;
          break;
      }

      var mapX = posX / 60;
      var mapY = posY / 60;
      if (mapX >= 0 && mapX < app.map_size_x && mapY >= 0 && mapY < app.map_size_y) {
        app.gchr_height[num][pt] = (sbyte) (app.map_dat_height[mapX][mapY] & KEY_DIR_3);
      }
    }

    return;
  }

  /// <summary>
  /// Sums map_flo_max_tbl[map] over entries 0 to pla - 1 when mod is 0; any other mod, or pla of 0
  /// or less, returns 0.
  /// </summary>
  private int get_map_item_num2(gameSystem.GameLib app, int map, int pla, int mod) {
    int idx;
    var total = 0;
    for (idx = 0; idx < pla; idx++) {
      if (mod == 0) {
        total += this.map_flo_max_tbl[map][idx];
      }
    }

    return total;
  }

  /// <summary>
  /// Zeroes the KEY_DIR_8 script variables from 1474 onward and variable 1430.
  /// </summary>
  private void sp_chr_init(gameSystem.GameLib app) {
    for (var idx = 0; idx < KEY_DIR_8; idx++) {
      app.scr_hensu[1474 + idx] = 0;
    }

    app.scr_hensu[1430] = 0;
    return;
  }
}
