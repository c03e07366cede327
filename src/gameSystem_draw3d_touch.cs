/*
 * Queues colored 2D/3D primitives, places the camera, tints, animates and layers scene objects,
 * and turns touch input into per-slot press, move and release events. Primitives go into the
 * parallel req_vert/req_col/req_vcnt/req_flg buffers at index req_cnt. draw3d_start_sub and
 * draw3d_end call req_flush(1) before switching between 3D and 2D request modes. onTouchEvent runs
 * once per frame: it maps each touch to a slot, then calls onTouchEventSub. onTouchEventSub keeps
 * the last reported position in old_mv_x/old_mv_y and appends canvas-space events to the
 * sys_touch_on_buff ring buffer.
 */
using UnityEngine;
using System;

public partial class gameSystem {
	/// <summary>
	/// Queues one quad at slot req_cnt: the four corners go to req_vert, one color per corner goes
	/// to req_col, and the vertex count 4 goes to req_vcnt.
	/// </summary>
	void fillRect( Vector3 ver0, Vector3 ver1, Vector3 ver2, Vector3 ver3, int flg,
					 Color col0, Color col1, Color col2, Color col3){
		set_vert( req_vert[req_cnt],  ver0.x , ver0.y, ver0.z,
				   ver1.x , ver1.y, ver1.z,
				   ver2.x , ver2.y, ver2.z,
				   ver3.x , ver3.y, ver3.z);
		req_col[req_cnt][0] = col0;
		req_col[req_cnt][1] = col1;
		req_col[req_cnt][2] = col2;
		req_col[req_cnt][3] = col3;
		req_vcnt[ req_cnt ] = 4;
		req_flg[ req_cnt ] = flg | 0;
		req_cnt++;
	}
	void fillTriangle( Vector3 ver0, Vector3 ver1, Vector3 ver2, int flg,
					 Color col0, Color col1, Color col2)
	{
		// A triangle uses the same four-corner slot, so the unused fourth corner is zeroed and
		// req_vcnt of 3 marks it as ignored.
		set_vert( req_vert[req_cnt],  ver0.x , ver0.y, ver0.z,
				   ver1.x , ver1.y, ver1.z,
				   ver2.x , ver2.y, ver2.z,
				    0f, 0f, 0f );

		req_col[req_cnt][0] = col0;
		req_col[req_cnt][1] = col1;
		req_col[req_cnt][2] = col2;

		req_vcnt[ req_cnt ] = 3;
		req_flg[ req_cnt ] = flg | 0;
		req_cnt++;
	}
	/// <summary>
	/// Draws a line of thickness h as a rotated quad: it projects both ends to screen pixels,
	/// builds the quad there, then projects the corners back to world space.
	/// </summary>
	void drawLine( Vector3 ver0, Vector3 ver1, Color col0, Color col1, float h )
	{
		ver0 = gcam.camera.WorldToViewportPoint( ver0 );
		ver1 = gcam.camera.WorldToViewportPoint( ver1 );

		// Viewport y grows upward, so it is flipped with 1 - y to give pixel rows that grow
		// downward.
		float x1 = ver0.x * screen_width;
		float y1 = ( 1f - ver0.y ) * screen_height;
		float x2 = ver1.x * screen_width;
		float y2 = ( 1f - ver1.y ) * screen_height;

		// Shifting by half a pixel and half the thickness centres the band on the line instead of
		// hanging it below.
		x1 -= 0.5f;
		x2 -= 0.5f;
		y1 -= h/2;
		y2 -= h/2;

		//Androidだけじゃなく他の環境もちょっと起こるので
		//原因はまだ分からないがcostが0になる事がある。
		float cost = (float)Math.Sqrt( (((x2 - x1) * ( x2 - x1)) + ((y2 - y1) * (y2 - y1)))) + 1;
		// The +1 in cost keeps the quad at least one pixel long when both ends land on the same
		// pixel; x3 and y3 are the far corner of an unrotated quad that runs right from (x1, y1).
		float x3 = x1 + cost;
		float y3 = y1 + h;
		// Gives the angle in degrees, with y negated so upward is positive: a line from (0,0) to
		// (10,-10) in pixels gives atan2(10,10) = 45.
		float rad = (float)(Math.Atan2( y1 - y2, x2 - x1 ) / 0.01745329251994329444444444444444); //180°÷円周率

		// Corners are listed in order top-left, top-right, bottom-right, bottom-left of the
		// unrotated band.
		set_vert( req_vert[req_cnt], x1, y1, x3, y1, x3, y3, x1, y3 );

		if( rad != 0 ) {
			// The pivot (x1+0.5, y1+h/2) undoes the earlier offset, so the band turns about the
			// line's real start point.
			roll_vert( req_vert[req_cnt], rad, x1 + 0.5f, y1 + (h/2) );
		}

		// Corners 0 and 3 lie at the start and take ver0's depth; corners 1 and 2 lie at the far
		// end and take ver1's depth.
		req_vert[req_cnt][0] = gcam.camera.ViewportToWorldPoint( new Vector3( req_vert[req_cnt][0].x / screen_width, 1 - req_vert[req_cnt][0].y / screen_height, ver0.z ) );
		req_vert[req_cnt][1] = gcam.camera.ViewportToWorldPoint( new Vector3( req_vert[req_cnt][1].x / screen_width, 1 - req_vert[req_cnt][1].y / screen_height, ver1.z ) );
		req_vert[req_cnt][2] = gcam.camera.ViewportToWorldPoint( new Vector3( req_vert[req_cnt][2].x / screen_width, 1 - req_vert[req_cnt][2].y / screen_height, ver1.z ) );
		req_vert[req_cnt][3] = gcam.camera.ViewportToWorldPoint( new Vector3( req_vert[req_cnt][3].x / screen_width, 1 - req_vert[req_cnt][3].y / screen_height, ver0.z ) );

		// The start corners get col0 and the end corners get col1, so the color blends along the
		// length of the line.
		req_col[req_cnt][0] = req_col[req_cnt][3] = col0;
		req_col[req_cnt][1] = req_col[req_cnt][2] = col1;

		req_vcnt[ req_cnt ] = 4;
		req_flg[ req_cnt ] = 0;
		req_cnt++;
	}


	/// <summary>
	/// Moves the object and every descendant onto cam_layer and gives each of their materials the
	/// renderQueue g3d_req_cnt. The counter rises once per object, so objects requested later get a
	/// higher queue value.
	/// </summary>
	void g3d_req( GameObject gobj )
	{
		if( gobj != null ) {
			gobj.layer = cam_layer;
			Transform [] objs = gobj.GetComponentsInChildren<Transform>();
			int i,loop = objs.Length;
			for( i = 0; i < loop; i++ ) {
				objs[i].gameObject.layer = cam_layer;
			}
			Renderer [] ren = gobj.GetComponentsInChildren<Renderer>();
			loop = ren.Length;
			for( i = 0; i < loop; i++ ) {
				for(int j = 0; j < ren[i].materials.Length ;j++ ) {
					ren[i].materials[j].renderQueue = g3d_req_cnt;
				}
			}
			g3d_req_cnt++;
		}
	}

	/// <summary>
	/// Reverses g3d_req: the whole hierarchy goes to layer KEY_DIR_8 and every material returns to
	/// renderQueue 200. g3d_req_cnt is not decremented.
	/// </summary>
	void g3d_del_req( GameObject gobj ) {
		if( gobj != null ) {
			gobj.layer = KEY_DIR_8;
			Transform [] objs = gobj.GetComponentsInChildren<Transform>();
			int i,loop = objs.Length;
			for( i = 0; i < loop; i++ ) {
				objs[i].gameObject.layer = KEY_DIR_8;
			}
			Renderer [] ren = gobj.GetComponentsInChildren<Renderer>();
			loop = ren.Length;
			for( i = 0; i < loop; i++ ) {
				for(int j = 0; j < ren[i].materials.Length ;j++ ) {
					ren[i].materials[j].renderQueue = 200;
				}
			}
		}
	}

	/// <summary>
	/// Tints the character's main object and, when max_ofs is 0, a companion object as well. It
	/// hides a fully transparent character by raising it to y = 7 and lowers it back to y = 0 when
	/// its alpha becomes nonzero again.
	/// </summary>
	void g3d_col_set_chr( GameLib app, int chr_idx, float r, float g, float b, float a, int max_ofs ) {
		int	gobj_idx;
		int	gobj_idx2;
		float	chk_a = a;

		// Low indices are looked up through scr_hensu[269 + chr_idx]; higher ones are placed from
		// 8 in order. For example, with btl_ply_max 4 and max_ofs 0, chr_idx 5 maps to object 9.
		if( chr_idx < shared_data.btl_ply_max + max_ofs ) {
			gobj_idx = 0 + app.scr_hensu[269 + chr_idx];
		} else {
			gobj_idx = 8 + chr_idx - shared_data.btl_ply_max;
			if((app.btl_chr_flg2[chr_idx] & SYS_KEY_BUTTON_MOVE_END) != 0 &&
				(app.btl_chr_flg2[chr_idx] & int.MinValue) == 0) {
				a /= 2f;
			}
		}
		
		g3d_col_set( gobj_idx, new Color( r, g, b, a ) );

		if( max_ofs == 0 && chr_idx < app.btl_chr_max ) {
			if( chr_idx < shared_data.btl_ply_max + max_ofs ) {
				// The companion objects use the same slot layout shifted by 36, so the two ranges
				// start at 36 and 44.
				gobj_idx2 = 36 + app.scr_hensu[269 + chr_idx];
			} else {
				gobj_idx2 = 44 + chr_idx - shared_data.btl_ply_max;
			}
			if((app.btl_chr_flg2[chr_idx] & SYS_KEY_BUTTON_MOVE_END) != 0 &&
				(app.btl_chr_flg2[chr_idx] & int.MinValue) == 0) {
				// When that flag pair is set, the companion becomes fully transparent. Otherwise a
				// was never halved, so a*0.7 is 70% of the requested alpha.
				g3d_col_set( gobj_idx2, new Color( 1f, 1f, 1f, 0f ) );
			} else {
				g3d_col_set( gobj_idx2, new Color( 1f, 1f, 1f, a*0.7f ) );
			}
		}
		
		if( max_ofs == 0 ) {
			// chk_a keeps the alpha from before halving. The y = 0 restore happens only on the
			// step from a stored alpha of 0 to a nonzero one, so the y position is not reset on
			// every call.
			if( chk_a == 0 ) {
				if( GSYS.cobj_data_obj[gobj_idx] != null ) {
					Vector3 vec = GSYS.cobj_data_obj[gobj_idx].transform.position;
					vec.y = 7f;
					GSYS.cobj_data_obj[gobj_idx].transform.position = vec;
				}
			} else if( app.btl_chr_alpha_now[chr_idx] == 0 && chk_a != 0 && GSYS.cobj_data_obj[gobj_idx] != null)  {
				Vector3 vec = GSYS.cobj_data_obj[gobj_idx].transform.position;
				vec.y = 0f;
				GSYS.cobj_data_obj[gobj_idx].transform.position = vec;
			}
			
			app.btl_chr_alpha_now[chr_idx] = chk_a;
		}
	}
	void g3d_col_set( int gobj_idx, Color col ) {
		g3d_col_set_sub( GSYS.cobj_data_obj[gobj_idx], col );
	}
	/// <summary>
	/// Applies the same color to every material of every renderer in the object's hierarchy.
	/// </summary>
	void g3d_col_set_sub( GameObject obj, Color col ) {
		if( obj != null ) {
			int i,j,loop,loop2;
			Renderer [] objs = obj.GetComponentsInChildren<Renderer>();
			loop = objs.Length;
			for( i = 0; i < loop; i++ ) {
				loop2 = objs[i].materials.Length;
				for( j = 0; j < loop2; j++ ) {
					objs[i].materials[j].color = col;
				}
			}
		}
	}

	/// <summary>
	/// Sets the playback time in seconds of the object's default clip.
	/// </summary>
	void g3d_animation( GameObject gobj, float time, bool loop ) {
		if( gobj != null ) {
			if( loop ) {
				// With loop set, the time wraps by the clip length; for example, 2.5 s on a 2 s
				// clip becomes 0.5 s.
				time %= gobj.animation[ gobj.animation.clip.name ].length;
			}
			gobj.animation[gobj.animation.clip.name].time = time;
		}
	}

	/// <summary>
	/// The frame is cobj_ani_st + cobj_ani_tim. Once it reaches cobj_ani_ed, a nonzero stop flag
	/// pins it at the end frame; otherwise it runs on, and only the loop flag wraps it.
	/// </summary>
	void M_animate2( int cobj_num ) {
		int	time;

		time = cobj_ani_tim[cobj_num] + cobj_ani_st[cobj_num];
		if( (cobj_ani_st[cobj_num] + cobj_ani_tim[cobj_num]) >= cobj_ani_ed[cobj_num] ) {
			if( cobj_ani_stop[cobj_num] != 0 ) {
				time = cobj_ani_ed[cobj_num];
			}
		}
		M_animate2_sub( cobj_num, time, cobj_ani_loop_flg[cobj_num] );
	}

	void M_animate2_sub( int cobj_num, int time, bool loop ) {
		// Frames are converted at 30 per second, so frame 45 becomes 1.5 s.
		float		t = (float)time / 30f;

		g3d_animation( GSYS.cobj_data_obj[cobj_num], t, loop );
	}

	void draw3d_start_sub( int x, int y, int w, int h, float c_near, float c_far )
	{
		// Pending queued primitives are flushed before the request state is set up for 3D drawing.
		req_flush(1);

		if( _disp_turn_flg ) {
		}

		g3d_req_init( x, y, w, h, c_near, c_far );
	}

	/// <summary>
	/// Default clip planes are 0.1 near and 1000 far.
	/// </summary>
	void draw3d_start( int x, int y, int w, int h ) {
		draw3d_start_sub( x, y, w, h, 0.1f, 1000f );
	}
	
	/// <summary>
	/// Flushes the 3D requests, then sets up 2D request mode with argument 1.0.
	/// </summary>
	void draw3d_end() {
		req_flush(1);
		g2d_req_init(1.0f);
	}

	Vector3 draw3d_camera_pos_get() {
		return gcam.camera.transform.position;
	}
	
	Quaternion draw3d_camera_rot_get() {
		return gcam.camera.transform.rotation;
	}
	
	Vector3 shake_cam_chk( Vector3 cam_vec ) {
		if( cam_shake_flg ) {
			// Division binds tighter than &, so num is (time/2) mod 4. It cycles 0,0,1,1,2,2,3,3:
			// on 0 the camera goes up 0.1, on 2 it goes right 0.2 and down 0.1, and on 1 and 3 it
			// stays put. The counter advances only while shaking.
			int		num = cam_shake_time / 2 & ( 4 - 1 );
			if( num == 0 ) {
				cam_vec.y += 0.1f;
			} else if( num == 2 ) {
				cam_vec.x += 0.2f;
				cam_vec.y -= 0.1f;
			}
			cam_shake_time++;
		}
		return cam_vec;
	}

	/// <summary>
	/// Letterboxes the camera so its viewport matches the screen's height/width ratio, centering
	/// the shorter axis.
	/// </summary>
	void cam_aspect_chk() {
		float		aspect = (float)screen_height / (float)screen_width;

		// Resetting to the full rect first makes pixelHeight and pixelWidth describe the whole
		// output, not the previous letterbox.
		gcam.camera.rect = new Rect( 0f, 0f, 1f, 1f );

		float	cam_aspect = gcam.camera.pixelHeight / gcam.camera.pixelWidth;
		float	w;

		// w is always the smaller ratio over the larger, so the shrunken axis gets size w and an
		// offset of (1 - w)/2 on each side.
		if( aspect > cam_aspect ) {
			w = cam_aspect / aspect;
			gcam.camera.rect = new Rect( ( 1f - w ) * 0.5f, 0f, w, 1f );
		} else {
			w = aspect / cam_aspect;
			gcam.camera.rect = new Rect( 0f, ( 1f - w ) * 0.5f, 1f, w );
		}
	}

	void draw3d_camera2( Vector3 cam, Quaternion rot, Vector3 up, float fov ) {
		// The camera position takes the shake offset for this frame. After setting the transform,
		// the viewport is fitted again.
		gcam.camera.transform.position = shake_cam_chk( cam );


		gcam.camera.transform.up = up;
		gcam.camera.transform.rotation = rot;
		gcam.camera.fieldOfView = fov;

		cam_aspect_chk();
	}

	void draw3d_camera( Vector3 cam, Vector3 look, Vector3 up ) {
		gcam.camera.transform.position = cam;
		gcam.camera.transform.up = up;
		gcam.camera.transform.LookAt(look);
	}
	/// <summary>
	/// Setting worldToCameraMatrix directly makes the camera use this view matrix in place of its
	/// transform.
	/// </summary>
	void draw3d_camera( Matrix4x4 mat ) {
		gcam.camera.worldToCameraMatrix = mat;
	}

	/// <summary>
	/// Despite the name, this sets an absolute world position.
	/// </summary>
	void M_postTranslate2( int cobj_num, float x, float y, float z ) {
		if( GSYS.cobj_data_obj[cobj_num] != null ) {
			GSYS.cobj_data_obj[cobj_num].transform.position = new Vector3( x, y, z );
		}
	}
	/// <summary>
	/// Rotates by the given Euler degrees relative to the object's current rotation.
	/// </summary>
	void M_postRotate2( int cobj_num, float x, float y, float z ) {
		Vector3	vec = new Vector3( x, y, z );
		if( GSYS.cobj_data_obj[cobj_num] != null ) {
			GSYS.cobj_data_obj[cobj_num].transform.Rotate( vec );
		}
	}

	/// <summary>
	/// Sets the local scale absolutely; it does not multiply the existing scale.
	/// </summary>
	void M_postScale( int cobj_num, float x, float y, float z ) {
		Vector3	vec = new Vector3( x, y, z );
		if( GSYS.cobj_data_obj[cobj_num] != null ) {
			GSYS.cobj_data_obj[cobj_num].transform.localScale = vec;
		}
	}

	/// <summary>
	/// Clears all 200 entries of the name cache that set_material_sub searches.
	/// </summary>
	void keep_read_tex_name_reset() {
		for( int i = 0 ; i < 200 ; i++ ) {
			keep_read_tex_name[i] = string.Empty;
		}
	}

	/// <summary>
	/// Reuses a texture already loaded under the same name in any slot; otherwise it loads the
	/// texture into tex_idx and records the name. The material then uses the found slot, which may
	/// differ from tex_idx.
	/// </summary>
	void set_material_sub( int obj_idx, int tex_idx, string tex_name, int dblend, int flg, int reset_mode ) {
		int	i;
		int	set_tex_idx = -1;

		for( i = 0 ; i < 200 ; i++ ) {
			if( string.Compare( keep_read_tex_name[i], tex_name ) == 0 ) {
				set_tex_idx = i;
				break;
			}
		}
		if( set_tex_idx == -1 ) {
			makeTexture( tex_idx, tex_name, 1 );
			keep_read_tex_name[tex_idx] = tex_name;
			set_tex_idx = tex_idx;
		}
		GSYS.set_material( obj_idx, set_tex_idx, dblend, flg, reset_mode );
	}


	/// <summary>
	/// Draws a centred message over a filled rectangle. It draws a grey copy one pixel lower first
	/// and then the white text, which gives a drop shadow.
	/// </summary>
	public void draw_info_msg( string msg ) {
		shared_data.sys_2d_ofs_x = 0;
		shared_data.sys_2d_ofs_y = 0;
		setFont( 0, KEY_DIR_14 );
		__setColor( Glb.Wk.game_system.gameLibWork, 0 );
		_fillRect( 340, 294, 280, KEY_DIR_ANA_ALL3 );
		__setColor( Glb.Wk.game_system.gameLibWork, 0x808080 );
		drawStringCenter( msg, 480, 319);
		__setColor( Glb.Wk.game_system.gameLibWork, 0xffffff );
		drawStringCenter( msg, 480, 318);
	}

	//Touch event
	public void onTouchEvent()
	{
		int in_touch_info = 0;
		int		i, j, k, x, y;
		int		touch_id;
		int		point_cnt;
		int		move_only_id = -1;
		int		use_idx;

		int		key_size_x;
		int		key_size_y;

		x = y = 0;
		
		// The positions are set to -1 every frame, so they hold values only for slots touched
		// during this call.
		for( i = 0 ; i < 3 ; i++ ) {
			touch_pos_x[i] = -1;
			touch_pos_y[i] = -1;
			last_touch_pos_x[i] = -1;
			last_touch_pos_y[i] = -1;
		}
		flick_end_flg = 0;
		
		// Back and Menu keys take priority; the other key input is checked only when neither was
		// pressed.
		if( Input.GetKeyDown( KeyCode.Escape ) ) {
			onKeyEventBack(0);
		} else if( Input.GetKeyDown( KeyCode.Menu ) ) {
			onKeyEventMenu();
		} else {
			icade_key_event_chk();
		}
		
		if( in_touch_info == 0 ) {
			// At most three touches are handled, matching the three slots in the per-slot arrays.
			point_cnt = Input.touchCount;
			if( point_cnt > 3 ) {
				point_cnt = 3;
			}

			for( i = 0 ; i < Input.touchCount ; i++ ) {
				if( i >= 3 )
					break;
				
				Touch	touch = Input.GetTouch(i);
				// Converts screen pixels to logical coordinates by removing the view offset and
				// scale. y is flipped because touch positions count from the bottom.
				key_newx[i] = (int)(( (int)touch.position.x - view_x ) / view_scale );
				key_newy[i] = (int)(( (int)( camera.pixelHeight - (int)touch.position.y ) - view_y ) / view_scale );

				// A moving touch searches with a box 0 wide and 80 tall; any other phase uses
				// KEY_DIR_14 in both directions.
				key_size_x = 0;
				key_size_y = 80;
				if( touch.phase != TouchPhase.Moved ) {
					key_size_x = KEY_DIR_14;
					key_size_y = KEY_DIR_14;
				}

				// In this mode fingerIds 0 to 2 are used as slots directly. Higher ids search
				// through getPointerId with the box at 1× and then 2× its size, and fall back to
				// slot 2.
				if( shared_data.sys_save[KEY_DIR_6] == 0 ) {
					key_newidx[i] = touch.fingerId;
					if( key_newidx[i] >= 3 ) {
						int mcnt = 1;
						key_newidx[i] = -1;
						while( key_newidx[i] == -1 && mcnt < 3 ) {
							key_newidx[i] = getPointerId( key_newx[i], key_newy[i], key_size_x * mcnt, key_size_y * mcnt );
							mcnt++;
						}
					}
					if( key_newidx[i] == -1 ) {
						key_newidx[i] = 2;
					}
				} else {
					key_newidx[i] = getPointerId( key_newx[i], key_newy[i], key_size_x, key_size_y );
				}
			}

			// move_only_id marks the touch being handled by the current switch, so the move pass
			// after it skips that touch.
			for( i = 0 ; i < point_cnt ; i++ ) {
				move_only_id = i;
				Touch	touch = Input.GetTouch(i);

				switch( touch.phase ) {
					case TouchPhase.Began:
					case TouchPhase.Stationary:
						// key_flgp is filled by touch order j, but the loop below reads
						// key_newidx[j], so a press (ev 0) is sent only for slots whose old_mv_x
						// shows no active press. sys_key_old_cnt counts those presses.
						for( j = 0 ; j < 3 ; j++ ) {
							key_flgp[j] = 0;
						}
						for( j = 0 ; j < point_cnt ; j++ ) {
							x = key_newx[j];
							y = key_newy[j];
							touch_id = key_newidx[j];
							if( touch_id != -1 ) {
								key_flgp[j] = 1;
							}
						}
						if( sys_key_old_cnt < 0 )
							sys_key_old_cnt = 0;
						for( j = 0 ; j < 3 ; j++ ) {
							if( key_flgp[j] != 0 && old_mv_x[key_newidx[j]] == -1 ) {
								onTouchEventSub( key_newidx[j], key_newx[j], key_newy[j], 0 );
								sys_key_old_cnt++;
							}
						}
						
						// Only the first two touches update touch_pos, clamped to 0..disp_width
						// and 0..disp_height.
						if( i < 2 ) {
							use_idx = key_newidx[i];
							touch_pos_x[use_idx] = key_newx[i];
							touch_pos_y[use_idx] = key_newy[i];
							
							if( touch_pos_x[use_idx] < 0 ) {
								touch_pos_x[use_idx] = 0;
							} else if( touch_pos_x[use_idx] > disp_width ) {
								touch_pos_x[use_idx] = disp_width;
							}
							if( touch_pos_y[use_idx] < 0 ) {
								touch_pos_y[use_idx] = 0;
							} else if( touch_pos_y[use_idx] > disp_height ) {
								touch_pos_y[use_idx] = disp_height;
							}
						}
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						int wk_point_cnt = point_cnt;
						// If every counted press is still present, the release flags are rebuilt
						// and this touch's slot is forced on. Each release lowers point_cnt, and
						// the remainder becomes the new sys_key_old_cnt. Otherwise only this
						// touch's slot is released.
						if( sys_key_old_cnt >= point_cnt ) {
							for( j = 0 ; j < 3 ; j++ ) {
								key_flgp[j] = 1;
							}
							for( j = 0 ; j < point_cnt ; j++ ) {
								x = key_newx[j];
								y = key_newy[j];
								touch_id = key_newidx[j];
								if( touch_id != -1 ) {
									key_flgp[j] = 0;
								}
							}
							if( key_newidx[i] != -1 ) {
								key_flgp[key_newidx[i]] = 1;
							}
							for( j = 0 ; j < 3 ; j++ ) {
								if( key_flgp[j] != 0 && key_newidx[j] != -1 && old_mv_x[key_newidx[j]] != -1 ) {
									// Releases are reported at old_mv_x/old_mv_y, the last
									// position already sent, rather than at this frame's
									// coordinates.
									onTouchEventSub( key_newidx[j], old_mv_x[key_newidx[j]], old_mv_y[key_newidx[j]], 1 );
									point_cnt--;
								}
							}
						} else {
							touch_id = key_newidx[i];
							if( touch_id != -1 && old_mv_x[touch_id] != -1 ) {
								//last はAndoridで最後のデータが取れない時用
								onTouchEventSub( touch_id, old_mv_x[touch_id], old_mv_y[touch_id], 1 );
							}
						}
						
						use_idx = key_newidx[i];
						last_touch_pos_x[use_idx] = key_newx[i];
						last_touch_pos_y[use_idx] = key_newy[i];
						
						if( last_touch_pos_x[use_idx] < 0 ) {
							last_touch_pos_x[use_idx] = 0;
						} else if( last_touch_pos_x[use_idx] > disp_width ) {
							last_touch_pos_x[use_idx] = disp_width;
						}
						if( last_touch_pos_y[use_idx] < 0 ) {
							last_touch_pos_y[use_idx] = 0;
						} else if( last_touch_pos_y[use_idx] > disp_height ) {
							last_touch_pos_y[use_idx] = disp_height;
						}

						sys_key_old_cnt = point_cnt;
						// point_cnt is restored so the rest of this frame still loops over all of
						// its touches.
						point_cnt = wk_point_cnt;
						break;
				}

				if( touch.phase == TouchPhase.Moved ) {
					move_only_id = -1;
				}

				// Reports a move (ev 2) for each active slot whose position changed.
				// onTouchEventSub then drops steps smaller than 3 pixels.
				for( j = 0 ; j < point_cnt ; j++ ) {
					if( key_newidx[j] != -1) {
						x = key_newx[j];
						y = key_newy[j];
						touch_id = key_newidx[j];
						if( j != move_only_id && old_mv_x[touch_id] != -1 ) {
							if( (old_mv_x[touch_id] != x) || (old_mv_y[touch_id] != y) ) {
								onTouchEventSub( touch_id, x, y, 2 );
								if( j < 2 ) {
									use_idx = key_newidx[j];
									touch_pos_x[use_idx] = key_newx[j];
									touch_pos_y[use_idx] = key_newy[j];

									if( touch_pos_x[use_idx] < 0 ) {
										touch_pos_x[use_idx] = 0;
									} else if( touch_pos_x[use_idx] > disp_width ) {
										touch_pos_x[use_idx] = disp_width;
									}
									if( touch_pos_y[use_idx] < 0 ) {
										touch_pos_y[use_idx] = 0;
									} else if( touch_pos_y[use_idx] > disp_height ) {
										touch_pos_y[use_idx] = disp_height;
									}
								}
							}
						}
					}
				}
			}
			
			// pinch_old_dist of 9999 means no baseline yet. For example, with a baseline of 200
			// and a current distance of 260, the change is 60, which is over 50, so pinch_flg
			// becomes 1 and the tap positions are cleared so the pinch is not read as touches.
			if( Input.touchCount >= 2 ) {
				Touch touch1 = Input.GetTouch(0);
				Touch touch2 = Input.GetTouch(1);
				pinch_dist = Vector2.Distance( touch1.position, touch2.position );

				if( pinch_old_dist != 9999f ) {
					float cost = pinch_dist - pinch_old_dist;
					if( pinch_flg == 0 ) {
						if( cost < 0 ) {
							cost *= -1;
						}
						if( cost > 50 ){
							pinch_flg = 1;
							for( i = 0 ; i < 3 ; i++ ) {
								touch_pos_x[i] = -1;
								touch_pos_y[i] = -1;
								last_touch_pos_x[i] = -1;
								last_touch_pos_y[i] = -1;
							}
						}
					} else {
						// While pinching, the change per frame sets pinch_flg: more than 3 gives 3
						// (spreading), less than -3 gives 2 (closing), and anything else gives 1.
						if( cost > 3 ) {
							pinch_flg = 3;
						} else if( cost < -3 ) {
							pinch_flg = 2;
						} else {
							pinch_flg = 1;
						}
					}
				}
				// While pinch_flg is 0, the baseline stays fixed, so slow drift adds up until it
				// crosses 50.
				if( pinch_flg != 0 || pinch_old_dist == 9999f ) {
					pinch_old_dist = pinch_dist;
				}
			} else {
				// When fewer than two fingers remain, the pinch ends. If a pinch was active, the
				// positions are cleared once more so the fingers left behind do not register as
				// taps.
				if( pinch_flg != 0 ){
					for( i = 0 ; i < 3 ; i++ ) {
						touch_pos_x[i] = -1;
						touch_pos_y[i] = -1;
						last_touch_pos_x[i] = -1;
						last_touch_pos_y[i] = -1;
					}
				}
				pinch_flg = 0;
				pinch_old_dist = 9999f;
			}
		} else {
			if( Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButton(0) ) {
				i = k = move_only_id = 0;
				point_cnt = 1;

				key_size_x = 0;
				key_size_y = 80;
				if( !Input.GetMouseButton(0) ) {
					key_size_x = KEY_DIR_14;
					key_size_y = KEY_DIR_14;
				}
				
				x = (int)Input.mousePosition.x;
				y = (int)Input.mousePosition.y;
				y = (int)( camera.pixelHeight - y );
				key_newx[k] = (int)(( x - view_x ) / view_scale );
				key_newy[k] = (int)(( y - view_y ) / view_scale );

				if( shared_data.sys_save[KEY_DIR_6] == 0 ) {
					key_newidx[k] = 0;
					if( key_newidx[k] >= 3 ) {
						key_newidx[k] = getPointerId( key_newx[k], key_newy[k], key_size_x, key_size_y );
					}
				} else {
					key_newidx[k] = getPointerId( key_newx[k], key_newy[k], key_size_x, key_size_y );
				}
			
				if( Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) ) {
					for( k = 0 ; k < 3 ; k++ ) {
						key_flgp[k] = 0;
					}
					for( j = 0 ; j < point_cnt ; j++ ) {
						x = key_newx[j];
						y = key_newy[j];
						touch_id = key_newidx[j];
						if( touch_id != -1 ) {
							key_flgp[touch_id] = 1;
						}
					}
					if( sys_key_old_cnt < 0 )
						sys_key_old_cnt = 0;

					for( k = 0 ; k < 3 ; k++ ) {
						if( key_flgp[k] != 0 && old_mv_x[k] == -1 ) {
							onTouchEventSub( k, key_newx[k], key_newy[k], 0 );
							sys_key_old_cnt++;
						}
					}

					use_idx = key_newidx[0];
					touch_pos_x[use_idx] = key_newx[0];
					touch_pos_y[use_idx] = key_newy[0];
					
					if( touch_pos_x[use_idx] < 0 ) {
						touch_pos_x[use_idx] = 0;
					} else if( touch_pos_x[use_idx] > disp_width ) {
						touch_pos_x[use_idx] = disp_width;
					}
					if( touch_pos_y[use_idx] < 0 ) {
						touch_pos_y[use_idx] = 0;
					} else if( touch_pos_y[use_idx] > disp_height ) {
						touch_pos_y[use_idx] = disp_height;
					}

				} else if( Input.GetMouseButtonUp(0) ) {
					int wk_point_cnt = point_cnt;
					if( sys_key_old_cnt >= point_cnt ) {
						for( k = 0 ; k < 3 ; k++ ) {
							key_flgp[k] = 1;
						}
						for( j = 0 ; j < point_cnt ; j++ ) {
							x = key_newx[j];
							y = key_newy[j];
							touch_id = key_newidx[j];
							if( touch_id != -1 ) {
								key_flgp[touch_id] = 0;
							}
						}
						if( key_newidx[i] != -1 ) {
							key_flgp[key_newidx[i]] = 1;
						}
						for( k = 0 ; k < 3 ; k++ ) {
							if( key_flgp[k] != 0 && old_mv_x[k] != -1 ) {
								onTouchEventSub( k, old_mv_x[k], old_mv_y[k], 1 );
								point_cnt--;
							}
						}
					} else {
						touch_id = key_newidx[i];
						if( touch_id != -1 && old_mv_x[touch_id] != -1 ) {
							//最後のデータが折られた場合
							onTouchEventSub( touch_id, old_mv_x[touch_id], old_mv_y[touch_id], 1 );
						}
					}
				
					use_idx = key_newidx[0];
					last_touch_pos_x[use_idx] = key_newx[0];
					last_touch_pos_y[use_idx] = key_newy[0];

					if( last_touch_pos_x[use_idx] < 0 ) {
						last_touch_pos_x[use_idx] = 0;
					} else if( last_touch_pos_x[use_idx] > disp_width ) {
						last_touch_pos_x[use_idx] = disp_width;
					}
					if( last_touch_pos_y[use_idx] < 0 ) {
						last_touch_pos_y[use_idx] = 0;
					} else if( last_touch_pos_y[use_idx] > disp_height ) {
						last_touch_pos_y[use_idx] = disp_height;
					}
				
					sys_key_old_cnt = point_cnt;
					point_cnt = wk_point_cnt;
				}
				if( Input.GetMouseButton(0) ) {
					move_only_id = -1;
				}
				for( i = 0 ; i < point_cnt ; i++ ) {
					if( key_newidx[i] != -1) {
						x = key_newx[i];
						y = key_newy[i];
						touch_id = key_newidx[i];
						if( i != move_only_id && old_mv_x[touch_id] != -1 ) {
							if( (old_mv_x[touch_id] != x) || (old_mv_y[touch_id] != y) ) {
								onTouchEventSub( touch_id, x, y, 2 );
								//旧式は0だけが更新
								if( i == 0 ) {
									use_idx = key_newidx[i];
									touch_pos_x[use_idx] = key_newx[0];
									touch_pos_y[use_idx] = key_newy[0];

									if( touch_pos_x[use_idx] < 0 ) {
										touch_pos_x[use_idx] = 0;
									} else if( touch_pos_x[use_idx] > disp_width ) {
										touch_pos_x[use_idx] = disp_width;
									}
									if( touch_pos_y[use_idx] < 0 ) {
										touch_pos_y[use_idx] = 0;
									} else if( touch_pos_y[use_idx] > disp_height ) {
										touch_pos_y[use_idx] = disp_height;
									}
								}
							}
						}
					}
				}
			}
		}
	}


	/// <summary>
	/// Records one event for a slot: ev 0 is press, 1 is release, 2 is move. The buffer stores them
	/// as codes 0, 2 and 1 respectively.
	/// </summary>
	public void onTouchEventSub( int idx, int x, int y, int ev )
	{
		if( ev == 2 ) {
			int		move_x = old_mv_x[idx] - x;
			int		move_y = old_mv_y[idx] - y;
			if( move_x < 0 ) {
				move_x *= -1;
			}
			if( move_y < 0 ) {
				move_y *= -1;
			}

			// A move under 3 pixels on both axes returns before old_mv is updated, so small steps
			// keep being measured from the last reported point.
			if( move_x < 3 && move_y < 3 ) {
				return;
			}
		}

		old_mv_x[idx] = x;
		old_mv_y[idx] = y;

		// On a canvas rotated 180 degrees, the offset is computed once (-9999 means not yet set),
		// and both axes are mirrored within the touch screen. For example, with width 960 and
		// offset 0, x 100 becomes 860.
		if( canvas_rotate == 180f ) {
			if( calac_key_x == -9999 ) {
				calac_key_x = (sys_width - (touch_offwidth + touch_screen_width));
				calac_key_y = (sys_height - (touch_offheight + touch_screen_height));
			}

			x -= calac_key_x;
			y -= calac_key_y;

			x = touch_screen_width - x;
			y = touch_screen_height- y;
		} else {
			x -= touch_offwidth;
			y -= touch_offheight;
		}

		//渡す場所に注意。これより下で後段処理関数を呼ぶときはold_mv_xは戻していない。
		x = (int)( x / canvas_scale );
		y = (int)( y / canvas_scale );
		// old_mv_x2/old_mv_y2 hold the canvas-space position, while old_mv_x/old_mv_y keep the raw
		// position used for the move test.
		old_mv_x2[idx] = x;
		old_mv_y2[idx] = y;

		int	tbuf_cnt;
		// Each event takes the next entry of the current swap buffer. The count wraps modulo
		// SYS_TOUCH_MAX, so a full buffer overwrites its oldest entry.
		tbuf_cnt = sys_touch_on_cnt[sys_touch_swap];
		sys_touch_on_cnt[sys_touch_swap] = (sys_touch_on_cnt[sys_touch_swap] + 1) % SYS_TOUCH_MAX;

		switch( ev ) {
			case 0:
				// A press also sets shared_data.touch_sensor_flg.
				shared_data.touch_sensor_flg = 1;
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,0] = 0;
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,1] = x;
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,2] = y;
				break;
			case 1:
				//ev:1の場合はまだ前フレームのデータが使われていない場合があるのでイベントは残してこの下で消す。
				//ev:1だけどタッチパネルの座標をマウスやタブレット以外と使いまわす場合にEV:2が呼ばれて古い位置が再現。
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,0] = 2;
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,1] = x;
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,2] = y;
				// Clearing the raw and canvas positions to -1 marks the slot as free, so the next
				// touch on it is reported as a new press.
				old_mv_x[idx] = -1;
				old_mv_y[idx] = -1;
				old_mv_x2[idx] = -1;
				old_mv_y2[idx] = -1;
				break;
			case 2:
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,0] = 1;
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,1] = x;
				sys_touch_on_buff[sys_touch_swap,tbuf_cnt,2] = y;
				break;
			default:
				break;
		}
	}
}
