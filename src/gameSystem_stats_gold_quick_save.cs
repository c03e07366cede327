/*
 * Helpers on the shared GameLib state that run one battle action and some bookkeeping outside
 * battle. For a normal attack, nor_atk_tag_set resets sounds and targets, picks a target scope
 * from weapon checks, runs a hit check per chosen target, adds optional extra effects, then calls
 * nor_atk_act_set to queue the attack animation and the step-in and step-back moves. btl_data_ini
 * clears the per-action fields and advances turn counters before an action starts. Other methods
 * repair equipment slots against kept copies, sum stats capped at 9999, count entries in a
 * four-slot table keyed by a place number, cap running counters at 99999999, and copy 2000 flags
 * and 2000 values to backup arrays and back.
 */
using UnityEngine;

public partial class gameSystem
{

private void nor_atk_act_set( gameSystem.GameLib app, int idx, int wait )							//* 986:
{
	AnimationState _as;
	// Divisor for the move durations below: it becomes 2 in auto mode, so the 10 and 28 frame
	// moves become 5 and 14.
	int spa = 1;
	// Indices below btl_ply_max take the player path; the rest take the enemy path, whose object
	// slots start at 8.
	if( idx < shared_data.btl_ply_max )														//* 988:
	{
		// The object slot comes from scr_hensu[269 + idx]. If that object is null, the animation
		// speed is left alone, but auto mode still halves wait and move durations.
		if( GSYS.cobj_data_obj[ 0 + app.scr_hensu[ 269 + idx ] ] != null )		//* 989:
		{
			_as = GSYS.cobj_data_obj[ 0 + app.scr_hensu[ 269 + idx ] ].animation[ anime_name_tbl[ 2 ] ];			//* 990:
			_as.speed = 1;
			if( app.btl_auto_flg ) {																//* 991:
				_as.speed = 2;
				spa = 2;
				// The halving truncates: a wait of 5 becomes 2, and a wait of 1 becomes 0, which
				// then takes the request path that has no wait argument.
				wait = (int)(wait / 2f);
			}
		}
		else if( app.btl_auto_flg ) {																//* 991:
			spa = 2;
			wait = (int)(wait / 2f);
		}
		if( wait == 0 ) {																		//* 992:
			btl_animation_req( app.scr_hensu[ 269 + idx ], 2, 0.2f, 1 );						//* 993:
		} else {
			btl_animation_req2( app, app.scr_hensu[ 269 + idx ], 2, 0.2f, 1, wait );				//* 995:
		}
		// When scr_hensu[269 + idx] is 1, only the animation is requested and the character does
		// not move.
		if( app.scr_hensu[ 269 + idx ] != 1 )													//* 996:
		{
			// Two queued moves: first to z + btl_chr_pos*0.5 - 0.4 over 10/spa frames, then to z +
			// btl_chr_pos*0.5 over 28/spa. For btl_chr_pos 1 that is z+0.1, then z+0.5.
			btl_chr_trans_req_set( app, idx, new Vector3( app.btl_chr_pos_dat[ idx, 0 ], app.btl_chr_pos_dat[ idx, 1 ], app.btl_chr_pos_dat[ idx, 2 ] + ( shared_data.btl_chr_pos[ idx ] * 0.5f ) - 0.4f ), btl_cam_dat[ 11, 6 ], 3, 10 / spa );	//* 997:
			btl_chr_trans_req_set( app, idx, new Vector3( app.btl_chr_pos_dat[ idx, 0 ], app.btl_chr_pos_dat[ idx, 1 ], app.btl_chr_pos_dat[ idx, 2 ] + ( shared_data.btl_chr_pos[ idx ] * 0.5f ) ), btl_cam_dat[ 11, 6 ], 4, 28 / spa );	//* 998:
		}																						//* 999:
	}
	else									//* 1000:
	{
		// Enemy object slot is 8 + (idx - btl_ply_max), so the first enemy index maps to slot 8
		// whatever btl_ply_max is.
		if( GSYS.cobj_data_obj[ 8 + idx - shared_data.btl_ply_max ] != null )		//* 1001:
		{
			_as = GSYS.cobj_data_obj[ 8 + idx - shared_data.btl_ply_max ].animation[ emy_anime_name_tbl[ 3 ] ];			//* 1002:
			_as.speed = 1;
			// btlaniTime is set to 6, or 3 in auto mode, in both branches, so it does not depend
			// on whether the enemy object exists.
			app.btlaniTime = 6;																	//* 1003:
			if( app.btl_auto_flg ) {															//* 1004:
				app.btlaniTime = 3;
				_as.speed = 2;
				spa = 2;
				wait = (int)( wait / 2f );
			}
		}
		else													//* 1005:
		{
			app.btlaniTime = 6;																	//* 1006:
			if( app.btl_auto_flg ) {															//* 1007:
				app.btlaniTime = 3;
				spa = 2;
				wait = (int)( wait / 2f );
			}
		}
		// Enemies with image number 20 do not move. They play animation 3 on odd turns or when bit
		// 8 of other_flg is set, and 7 otherwise, and btlaniTime becomes 50, or 25 in auto mode.
		if( app.btl_chr_img_no[ idx ] == 20 ) {													//* 1010:
			if( app.btl_chr_turn[ idx ] % 2 != 0 || ( app.other_flg & 8 ) != 0 ) {				//* 1011:
				btl_emy_animation_req( idx - shared_data.btl_ply_max, 3, 0.2f, 1 );				//* 1012:
			} else {
				btl_emy_animation_req( idx - shared_data.btl_ply_max, 7, 0.2f, 1 );				//* 1014:
			}
			app.btlaniTime = 50;																//* 1016:
			if( app.btl_auto_flg ) {															//* 1017:
				app.btlaniTime = 25;
			}
		}
		else																					//* 1018:
		{
			btl_emy_animation_req( idx - shared_data.btl_ply_max, 3, 0.2f, 1 );					//* 1019:
			// Position is read from emy_pos_get for area btl_chr_area[idx] - 4. The enemy steps
			// 0.4 forward on z over 10/spa frames, then returns over 26/spa frames.
			btl_chr_trans_req_set( app, idx, new Vector3( emy_pos_get( app, idx, shared_data.btl_chr_area[ idx ] - 4, 0 ), emy_pos_get( app, idx, shared_data.btl_chr_area[ idx ] - 4, 1 ), emy_pos_get( app, idx, shared_data.btl_chr_area[ idx ] - 4, 2 ) + 0.4f ), btl_cam_dat[ 11, 6 ], 3, 10 / spa );	//* 1020:
			btl_chr_trans_req_set( app, idx, new Vector3( emy_pos_get( app, idx, shared_data.btl_chr_area[ idx ] - 4, 0 ), emy_pos_get( app, idx, shared_data.btl_chr_area[ idx ] - 4, 1 ), emy_pos_get( app, idx, shared_data.btl_chr_area[ idx ] - 4, 2 ) ), btl_cam_dat[ 11, 6 ], 4, 26 / spa );	//* 1021:
		}																						//* 1022:
	}
}

/// <summary>
/// Returns the target index, which may be replaced when the status bit below is set, so callers
/// should use the returned value rather than the one they passed.
/// </summary>
private int nor_atk_tag_set( gameSystem.GameLib app, int act_chr_idx, int tag_idx )				//* 1036:
{
	int n;

	// Sound and target state from the previous action is cleared before new targets are filled in.
	dam_sound_reset( app );																//* 1041:
	snd_req_sound_reset();																//* 1042:
	btl_target_reset( app );															//* 1043:
	
	// Status bit 0x2000 of the actor sends the chosen target through konran_skl_tag_chk, and the
	// result is narrowed to short.
	if( ( app.btl_chr_stat[ act_chr_idx ] & 0x2000 ) != 0 ) {							//* 1045:
		tag_idx = (short)konran_skl_tag_chk( app, act_chr_idx, tag_idx, 0 );			//* 1046:
	}
	
	// Target scope for skl_target_set: the first weapon group that matches wins (7, then
	// KEY_DIR_0, then 4), and 0 when none match. The checks read btl_act_que_tbl[0], not
	// act_chr_idx.
	int _skl = 0;
	if( chr_wep_chk( app, shared_data.btl_act_que_tbl[ 0 ], 83 ) != 0 ||				//* 1048:
		chr_wep_chk( app, shared_data.btl_act_que_tbl[ 0 ], 104 ) != 0 ) {				//* 1049:
		_skl = 7;																		//* 1050:
	} else if( chr_wep_chk( app, shared_data.btl_act_que_tbl[ 0 ], 107 ) != 0 ||			//* 1051:
			chr_wep_chk( app, shared_data.btl_act_que_tbl[ 0 ], 125 ) != 0 ||			//* 1052:
			chr_wep_chk( app, shared_data.btl_act_que_tbl[ 0 ], 167 ) != 0 ) {			//* 1053:
		_skl = KEY_DIR_0;																//* 1054:
	} else if( chr_wep_chk( app, shared_data.btl_act_que_tbl[ 0 ], 123 ) != 0 ||		//* 1055:
			chr_wep_chk( app, shared_data.btl_act_que_tbl[ 0 ], 146 ) != 0 ) {			//* 1056:
		_skl = 4;																		//* 1057:
	}
	// skl_target_set fills btl_tag_set_tbl up to tag_set_idx_max; unused entries are -1 and the
	// loop skips them.
	skl_target_set( app, tag_idx, _skl );												//* 1060:

	for( n = 0; n < app.tag_set_idx_max; n++ ) {										//* 1062:
		if( app.btl_tag_set_tbl[ n ] != -1 )											//* 1063:
		{
			// atk_hit_chk reports through app.attack_hit_flg, so that flag must be copied into
			// nor_atk_hit_flg for this target before the next check overwrites it.
			atk_hit_chk( app, act_chr_idx, app.btl_tag_set_tbl[ n ], 0 );				//* 1064:
			app.nor_atk_hit_flg[ app.btl_tag_set_tbl[ n ] ] = app.attack_hit_flg;		//* 1065:
			if( app.nor_atk_hit_flg[ app.btl_tag_set_tbl[ n ] ] ) {						//* 1066:
				// Effects are only requested when btl_auto_flg_chg_chk_flg is false, sys_save[22]
				// is 1 and auto mode is off. The same three-part condition gates every effect
				// request in this file.
				if( !app.btl_auto_flg_chg_chk_flg && shared_data.sys_save[ 22 ] == 1									//* 1067:
						&& !app.btl_auto_flg ) {										//* 1068:
					app.battle_efe_idx = (short)btl_nor_atk_efe_set( app, act_chr_idx, app.btl_tag_set_tbl[ n ] + 1 );//* 1069:
				}
				// Only remainders below 33 pass. On a pass, weapon 106 is checked before 147, so a
				// character with both gets only the 106 result.
				if( srnd( app ) % 100 < 33 ) {										//* 1072:
					if( chr_wep_chk( app, act_chr_idx, 106 ) != 0 ) {				//* 1073:
						if( !app.btl_auto_flg_chg_chk_flg && shared_data.sys_save[ 22 ] == 1									//* 1074:
								&& !app.btl_auto_flg )
						{
							int[] pos = new int[ 3 ];									//* 1075:
							efe_pos_set( app, app.btl_tag_set_tbl[ n ], 0, pos );
							app.battle_efe_idx = (short)effect_request( 47, pos[ 0 ], pos[ 1 ], pos[ 2 ], app.btl_tag_set_tbl[ n ] + 1, 10,
										btl_efe_size_get( app, app.btl_tag_set_tbl[ n ] ), new Vector3( 0f, 0f, 0f ), new Vector3( 0f, 0f, 0f ) );//* 1076:
						}																//* 1078:
						// The flag, the message and the sound are set even when the effect itself
						// is not drawn, because only the effect request sits inside the display
						// gate.
						app.fa_tuika_dam_flg = true;									//* 1079:
						item_kouka_msg_set( app, 106, 1 );								//* 1080:
						app.skillIdxSta = 59;											//* 1081:
						efe_snd_req_sound( app.skillIdxSta, 10 );						//* 1082:
					} else if( chr_wep_chk( app, act_chr_idx, 147 ) != 0 ) {			//* 1083:
						if( !app.btl_auto_flg_chg_chk_flg && shared_data.sys_save[ 22 ] == 1								//* 1084:
								&& !app.btl_auto_flg )
						{
							int[] pos = new int[ 3 ];									//* 1085:
							efe_pos_set( app, app.btl_tag_set_tbl[ n ], 0, pos );
							app.battle_efe_idx = (short)effect_request( 38, pos[ 0 ], pos[ 1 ], pos[ 2 ], app.btl_tag_set_tbl[ n ] + 1, 10,
										btl_efe_size_get( app, app.btl_tag_set_tbl[ n ] ), new Vector3( 0f, 0f, 0f ), new Vector3( 0f, 0f, 0f ) );//* 1086:
						}																//* 1088:
						app.fa_tuika_dam_flg = true;									//* 1089:
						item_kouka_msg_set( app, 147, 1 );								//* 1090:
						app.skillIdxSta = 65;											//* 1091:
						efe_snd_req_sound( app.skillIdxSta, 10 );						//* 1092:
					}
				}
			}
		}
	}
	// Passing wait 0 makes nor_atk_act_set take the immediate animation request for players.
	nor_atk_act_set( app, act_chr_idx, 0 );												//* 1097:
	return tag_idx;																		//* 1099:
}

/// <summary>
/// Gives each selected target a start delay in steps of 6 frames in area scan order: the first
/// target found waits 0, the second 6, the third 12. Nothing changes when the display gate is
/// closed.
/// </summary>
private void tag_req_wait_set( gameSystem.GameLib app, int tag )									//* 1102:
{
	int n, i, si, ei, _idx;
	int _cnt = 0;

	if( !app.btl_auto_flg_chg_chk_flg && shared_data.sys_save[ 22 ] == 1									//* 1106:
			&& !app.btl_auto_flg ) {													//* 1107:
		si = 0;
		ei = 0 + shared_data.btl_ply_max;
		// A target index at or above btl_ply_max scans areas 4 to 9; otherwise areas 0 up to
		// btl_ply_max are scanned.
		if( tag >= shared_data.btl_ply_max ) {											//* 1109:
			si = 0 + 4;
			ei = 0 + 6 + 4;
		}
		for( n = si; n < ei; n++ ) {													//* 1111:
			_idx = area_emy_idx_get( app, n );											//* 1112:
			if( _idx != -1 ) {															//* 1113:
				for( i = 0; i < app.tag_set_idx_max; i++ ) {							//* 1114:
					// break stops at the first match, so each character gets one delay and the
					// counter grows once per target found. Six enemy areas give at most 30, which
					// fits the sbyte cast.
					if( app.btl_tag_set_tbl[ i ] == _idx ) {							//* 1115:
						app.btl_req_wait_time[ _idx ] = (sbyte)_cnt;					//* 1116:
						_cnt += 6;														//* 1117:
						break;															//* 1118:
					}
				}
			}
		}
	}
}

/// <summary>
/// Returns 1 by default and 0 when the item or skill in use matches one of the listed cases. selBtl
/// values other than 1, 2, 3 and 7 always return 1.
/// </summary>
private int tag_emy_chr_chg_chk( gameSystem.GameLib app )											//* 1124:
{
	int down_chk = 1;
	
	if( app.selBtl == 3 ) {																		//* 1125:
		// For selBtl 3 the test is the mask 0x1b0200 over column 2 of the effect row of the
		// selected item.
		if( ( item_effect_no_tbl[ app.have_item_list[ app.itemIdx ] ][ 2 ] & 0x1b0200 ) != 0 ) {	//* 1126:
			down_chk = 0;
		}
	}
	else if( app.selBtl == 1 || app.selBtl == 2 || app.selBtl == 7 ) {							//* 1127:
		// First case: column 3 in the listed set, or column 2 equal to 1 with column 3 equal to
		// KEY_DIR_0, and also living_chr_get(app, 0) at most 1 and skillIdxSta in 94..171.
		if( ( skill_data_tbl[ app.skillIdxSta ][ 3 ] == 13 || skill_data_tbl[ app.skillIdxSta ][ 3 ] == 15 ||//* 1128:
				skill_data_tbl[ app.skillIdxSta ][ 3 ] == 11 || skill_data_tbl[ app.skillIdxSta ][ 3 ] == 8 ||//* 1129:
				skill_data_tbl[ app.skillIdxSta ][ 3 ] == 6 ||						//* 1130:
				( skill_data_tbl[ app.skillIdxSta ][ 2 ] == 1 && skill_data_tbl[ app.skillIdxSta ][ 3 ] == KEY_DIR_0 ) )//* 1131:
				&& living_chr_get( app, 0 ) <= 1 && app.skillIdxSta >= 94 && app.skillIdxSta < 172 ) {//* 1132:
			down_chk = 0;
		} else if( skill_data_tbl[ app.skillIdxSta ][ 8 ] == 20 || skill_data_tbl[ app.skillIdxSta ][ 8 ] == 60 ||//* 1133:
				skill_data_tbl[ app.skillIdxSta ][ 8 ] == 147 || skill_data_tbl[ app.skillIdxSta ][ 8 ] == 85 ||//* 1134:
				skill_data_tbl[ app.skillIdxSta ][ 8 ] == 176 || skill_data_tbl[ app.skillIdxSta ][ 8 ] == 92 ||//* 1135:
				skill_data_tbl[ app.skillIdxSta ][ 8 ] == 67 || skill_data_tbl[ app.skillIdxSta ][ 3 ] == 2 ||//* 1136:
				skill_data_tbl[ app.skillIdxSta ][ 8 ] == 224 || skill_data_tbl[ app.skillIdxSta ][ 8 ] == 166 ||//* 1137:
				skill_data_tbl[ app.skillIdxSta ][ 8 ] == 94 || skill_data_tbl[ app.skillIdxSta ][ 8 ] == 92 ||//* 1138:
				skill_data_tbl[ app.skillIdxSta ][ 8 ] == 37 ) {					//* 1139:
			down_chk = 0;																		//* 1140:
		} else if( skill_data_tbl[ app.skillIdxSta ][ 3 ] == 4 || skill_data_tbl[ app.skillIdxSta ][ 3 ] == 6 ||//* 1141:
				skill_data_tbl[ app.skillIdxSta ][ 3 ] == 5 ) {						//* 1142:
			// Third case: starts at 0 and goes back to 1 as soon as any player with btl_chr_pos 0
			// has HP above 0. Column 3 value 6 also appears in the first case, but it lands here
			// whenever the first case's other conditions fail.
			down_chk = 0;																		//* 1143:
			for( int i = 0; i < shared_data.btl_ply_max; i++ ) {								//* 1144:
				if( shared_data.btl_chr_pos[ i ] == 0 && app.btl_chr_hp[ i ] > 0 ) {			//* 1145:
					down_chk = 1;																//* 1146:
					break;																		//* 1147:
				}																				//* 1148:
			}																					//* 1149:
		}																						//* 1150:
	}																							//* 1151:
	
	return down_chk;																			//* 1153:
}

/// <summary>
/// Each of the 6 slots in three groups has a valid range: 70..189 from 514, 190..249 from 522,
/// 250..301 from 530. Negative entries are left as they are.
/// </summary>
private void ijyou_soubi_chk( gameSystem.GameLib app )											//* 1156:
{
	for( int i = 0; i < 6; i++ ) {														//* 1157:
		if( app.scr_hensu[ 514 + i ] >= 0 ) {											//* 1158:
			// An out-of-range entry is replaced by the copy kept by chr_soubi_keep if that copy is
			// in range, else by -1. For example, 200 with a kept 80 becomes 80, and with a kept 5
			// it becomes -1.
			if( app.scr_hensu[ 514 + i ] < 70 || app.scr_hensu[ 514 + i ] >= 190 ) {	//* 1159:
				if( app.keep_wep_tbl[ i ] < 70 || app.keep_wep_tbl[ i ] >= 190 ) {		//* 1160:
					app.scr_hensu[ 514 + i ] = -1;										//* 1161:
				} else {
					app.scr_hensu[ 514 + i ] = app.keep_wep_tbl[ i ];					//* 1163:
				}
			}
		}
		if( app.scr_hensu[ 522 + i ] >= 0 ) {											//* 1165:
			if( app.scr_hensu[ 522 + i ] < 190 || app.scr_hensu[ 522 + i ] >= 250 ) {	//* 1166:
				if( app.keep_amr_tbl[ i ] < 190 || app.keep_amr_tbl[ i ] >= 250 ) {		//* 1167:
					app.scr_hensu[ 522 + i ] = -1;										//* 1168:
				} else {
					app.scr_hensu[ 522 + i ] = app.keep_amr_tbl[ i ];					//* 1170:
				}
			}
		}
		if( app.scr_hensu[ 530 + i ] >= 0 ) {											//* 1172:
			if( app.scr_hensu[ 530 + i ] < 250 || app.scr_hensu[ 530 + i ] >= 302 ) {	//* 1173:
				if( app.keep_ace_tbl[ i ] < 250 || app.keep_ace_tbl[ i ] >= 302 ) {		//* 1174:
					app.scr_hensu[ 530 + i ] = -1;										//* 1175:
				} else {
					app.scr_hensu[ 530 + i ] = app.keep_ace_tbl[ i ];					//* 1177:
				}
			}
		}
	}
}

/// <summary>
/// Copies the three slot groups into the keep tables. It must run before ijyou_soubi_chk for the
/// restore step to use the right values.
/// </summary>
private void chr_soubi_keep( gameSystem.GameLib app )												//* 1182:
{
	for( int i = 0; i < 6; i++ ) {														//* 1183:
		app.keep_wep_tbl[ i ] = app.scr_hensu[ 514 + i ];								//* 1184:
		app.keep_amr_tbl[ i ] = app.scr_hensu[ 522 + i ];								//* 1185:
		app.keep_ace_tbl[ i ] = app.scr_hensu[ 530 + i ];								//* 1186:
	}
}

/// <summary>
/// Mode picks one triplet of scr_hensu bases 8 apart, one entry per character. Modes 0 and 1 also
/// add a weapon or armour table value indexed from 70 or 190. Modes 2 to 5 sum without equipment,
/// and any other mode returns 0.
/// </summary>
private int chr_full_para_get( gameSystem.GameLib app, int chr, int mode )			//* 1191:
{
	int com_dat = 0;

	if( mode == 0 || mode == 2 ) {														//* 1193:
		com_dat = app.scr_hensu[ 474 + chr ] + app.scr_hensu[ 562 + chr ] + app.scr_hensu[ 928 + chr ];//* 1194:
		if( mode == 0 ) {																//* 1195:
			if( app.scr_hensu[ 514 + chr ] >= 70 ) {									//* 1196:
				com_dat += wep_str_tbl[ app.scr_hensu[ 514 + chr ] - 70 ];				//* 1197:
			}
		}
	} else if( mode == 1 || mode == 3 ) {												//* 1200:
		com_dat = app.scr_hensu[ 490 + chr ] + app.scr_hensu[ 570 + chr ] + app.scr_hensu[ 936 + chr ];//* 1201:
		if( mode == 1 ) {																//* 1202:
			if( app.scr_hensu[ 522 + chr ] >= 190 ) {									//* 1203:
				com_dat += amr_def_tbl[ app.scr_hensu[ 522 + chr ] - 190 ];				//* 1204:
			}
		}
	} else if( mode == 4 ) {															//* 1207:
		com_dat = app.scr_hensu[ 498 + chr ] + app.scr_hensu[ 586 + chr ] + app.scr_hensu[ 952 + chr ];//* 1208:
	} else if( mode == 5 ) {															//* 1209:
		com_dat = app.scr_hensu[ 506 + chr ] + app.scr_hensu[ 578 + chr ] + app.scr_hensu[ 944 + chr ];//* 1210:
	}
	// Both branches cap at 9999, and nothing raises a negative sum. For example, 3000+4000+2500
	// plus a table value of 800 gives 10300, which returns 9999.
	if( mode == 2 || mode == 3 || mode == 4 || mode == 5 ) {							//* 1213:
		if( com_dat > 9999 ) {															//* 1214:
			com_dat = 9999;
		}
	} else if( com_dat > 9999 ) {														//* 1216:
		com_dat = 9999;
	}
	return com_dat;																		//* 1218:
}

private int sys_stat_ico_draw( gameSystem.GameLib app, int x, int y, int stat )						//* 1221:
{
	// Forwards to sys_stat_ico_draw_sub with the last two arguments fixed at 0 and 100.
	return sys_stat_ico_draw_sub( app, x, y, stat, 0, 100 );											//* 1222:
}

/// <summary>
/// Records one more entry for a place number in the first of 4 slots whose key is 0 or equal to it.
/// If no slot qualifies, nothing is recorded.
/// </summary>
private void map_item_max_add( gameSystem.GameLib app, int tbox_pla_no, int tbox_idx )				//* 1233:
{
	for( int i = 0; i < 4; i++ ) {										//* 1236:
		// With -1 the condition holds on the first pass, so slot 0 is taken and keyed with
		// scr_hensu[260], whatever it held before.
		if( app.map_item_max_keep_tbl[ i ][ 0 ] == 0 ||							//* 1237:
				app.map_item_max_keep_tbl[ i ][ 0 ] == tbox_pla_no || tbox_pla_no == -1 ) {//* 1238:
			if( tbox_pla_no == -1 ) {													//* 1239:
				tbox_pla_no = app.scr_hensu[ 260 ];										//* 1240:
			}
			app.tbox_map_idx_tbl[ tbox_idx ] = (sbyte)tbox_pla_no;								//* 1242:
			app.map_item_max_keep_tbl[ i ][ 0 ] = (sbyte)tbox_pla_no;							//* 1243:
			app.map_item_max_keep_tbl[ i ][ 1 ]++;												//* 1244:
			break;																		//* 1245:
		}																				//* 1246:
	}																					//* 1247:
}

/// <summary>
/// Returns the count from the first slot keyed with sav_pla_no, or 0 when none matches. A key of 0
/// marks an empty slot, whose count is read as well.
/// </summary>
private int map_item_max_get( gameSystem.GameLib app, int sav_pla_no )					//* 1250:
{
	int n, tbox_max = 0;

	for( n = 0; n < 4; n++ ) {										//* 1253:
		if( app.map_item_max_keep_tbl[ n ][ 0 ] == sav_pla_no ) {					//* 1254:
			tbox_max = app.map_item_max_keep_tbl[ n ][ 1 ];							//* 1255:
			break;																		//* 1256:
		}																				//* 1257:
	}																					//* 1258:
	
	return tbox_max;																	//* 1260:
}

/// <summary>
/// Resets the per-action battle state. Call it before each action; the turn counters are also
/// advanced here.
/// </summary>
private void btl_data_ini( gameSystem.GameLib app )													//* 1263:
{
	app.ret_btl_pha_idx = 0;															//* 1265:
	app.skillIdxSta = 0;																//* 1266:
	
	app.moji_time = 0;																	//* 1272:
	app.btl_moji_flg = 0;																//* 1273:

	app.selBtl = 0;																		//* 1279:
	app.selBtlBk = 0;																	//* 1280:
	int i = 0;
	// selBtl becomes the lowest set bit among bits 0..6 of btl_act_ring_ico. For example, 0b1100
	// gives 2, and with no bits set it stays 0.
	for( ; i <= 6; i++ ) {											//* 1281:
		if( (( 1 << i ) & app.btl_act_ring_ico ) != 0 ) {							//* 1282:
			app.selBtlBk = app.selBtl = i;											//* 1283:
			break;																//* 1284:
		}
	}

	app.other_flg = 0;																	//* 1442:
	app.btlemyTime = 0;																	//* 1443:
	// When bit 4 of the actor's btl_chr_flg is clear, turn counters advance unless this is a combo
	// play.
	if( ( app.btl_chr_flg[ shared_data.btl_act_que_tbl[ 0 ] ] & 4 ) == 0 ) {			//* 1444:
		if( !app.bcombo_ply_flg ) {														//* 1445:
			app.btl_chr_turn[ shared_data.btl_act_que_tbl[ 0 ] ]++;						//* 1446:
			if( shared_data.btl_act_que_tbl[ 0 ] >= shared_data.btl_ply_max ) {			//* 1447:
				// Dead enemies' death-turn counters advance only when the actor is index
				// btl_ply_max + 1, so they tick once per round of that enemy's turns, not once per
				// enemy action.
				if( shared_data.btl_act_que_tbl[ 0 ] == shared_data.btl_ply_max + 1 ) {	//* 1448:
					i = shared_data.btl_ply_max;
					for( ; i < app.btl_chr_max; i++ ) {							//* 1449:
						if( app.btl_chr_hp[ i ] <= 0 ) {							//* 1450:
							app.btl_chr_death_turn[ i - shared_data.btl_ply_max ]++;//* 1451:
						}
					}
				}
			} else {
				// Player turns add 1 through tr_gauge_add; enemy turns do not.
				tr_gauge_add( app, 1 );										//* 1453:
			}
			app.btl_all_trun++;															//* 1454:
		}
		if( !app.skl_combo_num_flg ) {													//* 1455:
			app.skl_combo_num = app.skl_combo_draw_num_sub = app.skl_combo_draw_num = 0;//* 1456:
		}
	} else if( app.keep_act_chr_idx != shared_data.btl_act_que_tbl[ 0 ] ) {			//* 1459:
		if( !app.skl_combo_num_flg ) {													//* 1460:
			app.skl_combo_num = app.skl_combo_draw_num_sub = app.skl_combo_draw_num = 0;//* 1461:
		}
	}
	app.keep_act_chr_idx = (sbyte)shared_data.btl_act_que_tbl[ 0 ];						//* 1465:
	i = 0;
	for( ; i < 4; i++ ) {																//* 1467:
		app.kabau_chr_idx[ i ] = -1;													//* 1468:
		app.renkei_atk_clr_flg[ i ] = false;											//* 1469:
		app.btl_chr_ptn_cancel_cnt[ i ] = 0;											//* 1470:
	}
	i = 0;
	for( ; i < 12; i++ ) {																//* 1471:
		app.btl_chr_drain_damage[ i ] = 0;												//* 1472:
		app.btl_chr_stat_chg_flg[ i ] = 0;												//* 1473:
		app.btl_req_wait_time[ i ] = 0;													//* 1474:
	}
	// In combo play the damage tables and the listed flags carry over, and btlaniTime and
	// moji_time both become 30.
	if( !app.bcombo_ply_flg ) {															//* 1476:
		i = 0;
		for( ; i < 12; i++ ) {														//* 1477:
			app.dam_keep_tbl[ i ] = 0;													//* 1478:
			app.over_kill_num[ i ] = 0;													//* 1479:
		}
		app.btl_auto_flg_chg_chk_flg = false;											//* 1480:
		app.subsuteyu_flg = false;														//* 1481:
		app.skill_act_flg = false;														//* 1482:
		app.bcombo_num_idx = 0;															//* 1483:
	} else {
		app.btlaniTime = (sbyte)(app.moji_time = 30);											//* 1485:
	}
	app.emy_attack_flg = false;															//* 1487:
	app.btl_damage_point = 0;															//* 1488:
	app.battle_efe_idx = -1;															//* 1489:
	app.selUse = 0;																		//* 1490:
	app.itemIdx = 0;																	//* 1491:
	app.itemIdxSta = 0;																	//* 1492:
	app.damage_wait = 0;																//* 1494:
	app.sub_win_idx = 0;																//* 1495:
	app.ran_move_tag_tbl_idx = -1;														//* 1500:
	app.ran_move_mode = 0;																//* 1501:
	app.btl_move_wait = 0;																//* 1502:
	shared_data.effect_data_num = 0;															//* 1503:
	app.reflect_cnt = 0;																//* 1504:
	app.reflect_cnt_keep = 0;															//* 1505:
	app.double_atk_death_time = -1;														//* 1506:
	app.mov_chk_cnt = app.efe_chk_cnt = 0;												//* 1512:
	app.dice_set_num = 0;																//* 1513:
	app.btlaniTime2 = -1;																//* 1514:
	app.btl_shouhi_hp = app.btl_shouhi_ep = 0;											//* 1515:
	i = 0;
	for( ; i < 6; i++ ) {																//* 1520:
		app.steal_item_no[ i ] = -1;													//* 1521:
		app.steal_msg[ i ] = string.Empty;												//* 1522:
	}
	app.sys_win_tim = 0;																//* 1524:
	app.kibako_idx = 0;																	//* 1534:
	app.top_tag_idx = -1;																//* 1535:
	app.get_bskill_num = -1;															//* 1536:
	app.dam_req_num = 0;																//* 1537:
	app.dam_req_idx = -1;																//* 1538:

	app.sp_win_flg = 0;																	//* 1541:
	app.com_ani_wait = 0;																//* 1542:
	app.rand_inori_no = 0;																//* 1543:
	app.livera_draw_idx = app.livera_chr_idx = 0;										//* 1544:
	app.steal_msg_draw_idx = app.steal_msg_idx = 0;										//* 1545:
	app.keep_use_item_no = app.keep_use_item_chr = 0;									//* 1546:
	app.tate_fast_tag = 0;																//* 1547:
	shared_data.wait_ofs = 0;															//* 1548:
	app.ref_dam_pt = app.btl_keep_sp = 0;												//* 1549:

	app.fa_tuika_dam_flg = false;														//* 1552:
	app.btl_menu_flg = false;															//* 1553:
	app.atk_auto_flg = false;															//* 1554:
	app.kaiwa_flg = app.inferno_flg = app.esc_win_flg = app.death_set_flg = false;		//* 1555:
	app.non_act_flg = app.mahi_sleep_flg = app.rand_dam_req_flg = app.dam_limit_flg = false;//* 1556:
	app.dam_ref_flg = app.heel_flg = app.non_pos_reset_flg = app.ran_dam_flg = false;	//* 1557:
	app.nor_atk_heel_flg = app.tag_set_flg = app.rengeki_flg = app.nakama_kougeki_flg = false;//* 1558:
	app.steal_msg_flg = app.semi_auto_flg = app.trust_skill_flg = app.she_hit_flg = false;//* 1559:
	app.jyogai_flg = app.atk_tuigeki_flg = false;										//* 1560:
	shared_data.efe_chr_draw_flg = 0;													//* 1561:

	app.now_turn_chr = shared_data.btl_act_que_tbl[ 0 ];								//* 1567:
	app.item_show_mode = 0;																//* 1569:
	// Cleared only after its use above; moving it earlier would clear the combo counters on every
	// action.
	app.skl_combo_num_flg = false;														//* 1570:
	// Only players get the selection set up; bit 0x40000000 of btl_chr_flg2 forces the selection
	// to 0 with a limit of 1.
	if( shared_data.btl_act_que_tbl[ 0 ] < shared_data.btl_ply_max ) {					//* 1572:
		if( ( app.btl_chr_flg2[ shared_data.btl_act_que_tbl[ 0 ] ] & 0x40000000 ) == 0 ) {//* 1573:
			sel_ctrl_init( app, 1, app.selBtl, 3 );										//* 1574:
		} else {
			sel_ctrl_init( app, 1, 0, 1 );												//* 1576:
			app.selBtlBk = 0;															//* 1577:
		}
	}
	// The message log is cleared only when btl_msg_log_time is negative and this is not a combo
	// play.
	if( app.btl_msg_log_time < 0 && !app.bcombo_ply_flg ) {								//* 1580:
		btl_msg_log_clear( app );														//* 1581:
	}
	for( i = 0; i < 10; i++ ) {															//* 1583:
		shared_data.one_draw_efe_idx[ i ] = -1;														//* 1584:
	}
	app.ply_stat_draw_flg = 1;															//* 1585:
	app.dam_ref_cnt = 0;																//* 1586:
	app.btl_item_show_flg = 0;															//* 1587:
	app.skill_dam_up_flg = false;														//* 1588:
	app.atk_critical_flg = false;														//* 1589:
	app.senjyutu_efe_draw_flg = 0;														//* 1590:
	app.btl_damage_sp_point = 0;														//* 1591:
	app.death_fast_flg = app.hoshoku_flg = app.half_dam_hit_flg = false;				//* 1592:
	app.ncall_idx = 0;																	//* 1593:
	app.bikubiku_flg = 0;																//* 1598:
	app.btl_counter_use_idx = -1;														//* 1599:
	app.btl_emy_sum_damage = 0;															//* 1600:
	app.btl_skill_idx_bak = -1;															//* 1601:
	app.btl_acm_mov_wait = 0;															//* 1602:
	app.atk_hit_draw_flg = app.atk_hit_draw_flg2 = false;								//* 1603:
	app.atk_hit_draw_flg_chk = app.atk_hit_draw_flg_chk2 = false;						//* 1604:
	app.btl_com_roll_time = app.btl_com_roll = 0;										//* 1605:
	app.drain_cam_set_flg = false;														//* 1606:
	app.yell_tag_keep = -1;																//* 1607:
	app.btl_efe_cam_roll_flg = false;													//* 1608:
	app.tag_chg_flg = false;															//* 1609:
	app.atk_rot_req_flg = false;														//* 1610:
	app.tag_area_draw_wait = 0;															//* 1616:
	snd_req_sound_reset();																//* 1618:
}

/// <summary>
/// Returns 0 if any player slot with HP above 0 holds chr in scr_hensu[269 + i], and 1 otherwise,
/// also when btl_ply_max is 0.
/// </summary>
private int chr_death_get( gameSystem.GameLib app, int chr )											//* 1625:
{
	int ret = 1;
	for( int i = 0; i < shared_data.btl_ply_max; i++ ) {												//* 1626:
		if( app.btl_chr_hp[ i ] > 0 && app.scr_hensu[ 269 + i ] == chr ) {							//* 1627:
			ret = 0;																				//* 1628:
			break;																					//* 1629:
		}
	}

	return ret;																						//* 1632:
}

private int dam_draw_req_sub( gameSystem.GameLib app, int idx, int dam, int wait, int dam_flg )		//* 1635:
{
	// A dam_flg of 0 falls back to 20.
	int _dam_flg = ( dam_flg != 0 ) ? dam_flg : 20;
	// An enemy with a nonzero overkill count and positive damage gets two requests: a 0 entry with
	// 19, then the negated damage 4 frames later with 20, so the passed dam_flg is ignored.
	if( app.over_kill_num[ idx ] != 0 && dam > 0 && idx >= shared_data.btl_ply_max ) {				//* 1637:
		dam_draw_req( app, idx, 0, 19, 10, wait );													//* 1638:
		dam = dam_draw_req( app, idx, dam * -1, 20, 14, wait + 4 );									//* 1639:
	} else {
		// Damage is sent negated, and negative input uses flag 0 instead of _dam_flg.
		dam = dam_draw_req( app, idx, dam * -1, ( dam < 0 ) ? 0 : _dam_flg, 14, wait );				//* 1641:
	}
	
	return dam;																						//* 1643:
}

/// <summary>
/// Runs several btl_status_set calls, clearing attack_hit_flg before each so that every hit is read
/// on its own. Mode 0 uses 9, 11, 8, 13; mode 2 uses 9, 11, 14, 13; any other mode uses 11, 14, 13.
/// </summary>
private void all_stat_set( gameSystem.GameLib app, int idx, int mode, int rnd )							//* 1650:
{
	int _hit = 0;
	int _a;
	int _b;
	
	// Arguments for stat_counter_set: 5 and 8 in mode 0, 4 and 4 otherwise.
	if( mode == 0 ) {
		_a = 5;
		_b = 8;
	} else {
		_a = 4;
		_b = 4;
	}
	
	app.attack_hit_flg = false;																			//* 1651:
	if( mode == 0 || mode == 2 ) {																		//* 1652:
		btl_status_set( app, idx, 9, rnd );																//* 1653:
		if( app.attack_hit_flg ) {																		//* 1654:
			_hit = 1;																						//* 1655:
			stat_counter_set( app, idx, 1, _a, _b );													//* 1656:
		}
	}

	app.attack_hit_flg = false;																			//* 1658:
	btl_status_set( app, idx, 11, rnd );																//* 1659:
	if( app.attack_hit_flg ) {																			//* 1660:
		_hit = 1;																						//* 1661:
		stat_counter_set( app, idx, 4, _a, _b );														//* 1662:
		app.btl_chr_flg[ idx ] |= ( 1 << 18 );															//* 1663:
	}
	if( mode == 0 ) {																					//* 1666:
		app.attack_hit_flg = false;																		//* 1667:
		// Bits 14 and 8 of btl_chr_stat are cleared before status 8 or 14 is tried, whether or not
		// it hits.
		app.btl_chr_stat[ idx ] &= ~( ( 1 << 14 ) | ( 1 << 8 ) );										//* 1668:
		btl_status_set( app, idx, 8, rnd );																//* 1669:
		if( app.attack_hit_flg ) {																		//* 1670:
			_hit = 1;																						//* 1671:
			stat_counter_set( app, idx, 3, _a, _b );													//* 1672:
		}
	} else {
		app.attack_hit_flg = false;																		//* 1676:
		app.btl_chr_stat[ idx ] &= ~( ( 1 << 14 ) | ( 1 << 8 ) );										//* 1677:
		btl_status_set( app, idx, 14, rnd );															//* 1678:
		if( app.attack_hit_flg ) {																		//* 1679:
			_hit = 1;																						//* 1680:
			stat_counter_set( app, idx, 0, _a, _b );													//* 1681:
		}
	}
	app.attack_hit_flg = false;																			//* 1683:
	btl_status_set( app, idx, 13, rnd );																//* 1684:
	if( app.attack_hit_flg ) {																			//* 1685:
		_hit = 1;																						//* 1686:
		stat_counter_set( app, idx, 5, _a, _b );														//* 1687:
		app.btl_chr_flg[ idx ] |= ( 1 << 18 );															//* 1688:
	}
	// The resets leave attack_hit_flg false, so it ends true only if at least one status hit.
	if( _hit == 1 ) {																					//* 1691:
		app.attack_hit_flg = true;																		//* 1692:
	}
}

private void para_all_down_set( gameSystem.GameLib app, int idx, int dat, int rnd, int wait, int mode )	//* 1695:
{
	// rnd is a percent chance: 0 never passes, and 100 passes for every remainder from 0 to 99. On
	// a miss attack_hit_flg is left unchanged.
	if( srnd( app ) % 100 < rnd ) {																		//* 1696:
		int _d = -50;
		// The limit is -50, or -25 for enemies while btl_esc_flg is false.
		if( !app.btl_esc_flg && idx >= shared_data.btl_ply_max ) {										//* 1697:
			_d = -25;
		}
		int _n = dat * -1;
		// Four changes are staggered 6 frames apart at wait, +6, +12 and +18, using the negated
		// dat.
		para_chg_dat_set( app, idx, _n, wait, 4, 5, 8, 15, _d, 1 );										//* 1702:
		para_chg_dat_set( app, idx, _n, wait + 6, 5, 5, 8, 16, _d, 1 );									//* 1703:
		para_chg_dat_set( app, idx, _n, wait + 12, 6, 5, 8, 17, _d, 1 );								//* 1704:
		para_chg_dat_set( app, idx, _n, wait + 18, 7, 5, 8, 18, _d, 1 );								//* 1705:
		app.attack_hit_flg = true;
	}
}

private void para_all_up_set( gameSystem.GameLib app, int idx, int dat, int wait )					//* 1709:
{
	// Raises the same four-way pattern without a roll: parameters 0..3 with limit 50, also
	// staggered 6 frames apart.
	para_chg_dat_set( app, idx, dat, wait, 0, 5, 8, 11, 50, 1 );													//* 1710:
	para_chg_dat_set( app, idx, dat, wait + 6, 1, 5, 8, 12, 50, 1 );												//* 1711:
	para_chg_dat_set( app, idx, dat, wait + 12, 2, 5, 8, 13, 50, 1 );												//* 1712:
	para_chg_dat_set( app, idx, dat, wait + 18, 3, 5, 8, 14, 50, 1 );												//* 1713:
}

private int fly_down_chk( gameSystem.GameLib app, int idx )											//* 1716:
{
	// Returns 1 for every idx.
	int _ret = 1;

	return _ret;																					//* 1739:
}

private int ace_shade_chk( gameSystem.GameLib app, int idx )										//* 1742:
{
	int _ret = 0;
	// Returns 1 when btl_com_dat is 2 and any of flag bits 24, 19 or 14 is set or armour 213 is
	// found, or when accessory 300 is found and skillIdxSta is 172 or above, outside 246..266.
	if( app.btl_com_dat == 2 ) {
		if( ( app.btl_chr_flg[ idx ] & ( ( 1 << 24 ) | ( 1 << 19 ) | ( 1 << 14 ) ) ) != 0 ||		//* 1745:
				chr_amr_chk_sub( app, idx, 213, 0 ) != 0 ) {										//* 1746:
			_ret = 1;
		}
	}
	if( ace_soubi_chk_sub( app, idx, 300, 0 ) != 0 && app.skillIdxSta >= 172 ) {				//* 1755:
		if( app.skillIdxSta < 246 || app.skillIdxSta > 266 ) {										//* 1756:
			_ret = 1;
		}
	}

	return _ret;																					//* 1759:
}

private void btl_skl_act_req( gameSystem.GameLib app, int tag, int skl_idx )							//* 1762:
{
}

private void hen_gold_add( gameSystem.GameLib app, int gold )										//* 1802:
{
	// Adds the amount at index 308 and caps the result at 99999999. Only the top is capped, so a
	// large negative amount can leave a negative total.
	sint_add( app, app.scr_hensu, 308, gold );														//* 1803:
	if( sint_get( app, app.scr_hensu, 308 ) > 99999999 ) {											//* 1804:
		sint_set( app, app.scr_hensu, 308, 99999999 );												//* 1805:
	}																								//* 1806:
	// A negative amount also adds its magnitude to index 1005, under the same cap. For example,
	// -500 lowers 308 by 500 and raises 1005 by 500.
	if( gold < 0 ) {																		//* 1807:
		sint_add( app, app.scr_hensu, 1005, gold * -1 );											//* 1808:
		if( sint_get( app, app.scr_hensu, 1005 ) > 99999999 ) {										//* 1809:
			sint_set( app, app.scr_hensu, 1005, 99999999 );											//* 1810:
		}																							//* 1811:
	}
}

private void bad_stat_del( gameSystem.GameLib app, int idx )											//* 1815:
{
	// Only negative modifiers are reset to 0; positive ones stay.
	if( app.btl_chr_add_agl[ idx ] < 0 ) {															//* 1816:
		app.btl_chr_add_agl[ idx ] = 0;																//* 1817:
	}
	if( app.btl_chr_add_str[ idx ] < 0 ) {															//* 1818:
		app.btl_chr_add_str[ idx ] = 0;																//* 1819:
	}
	if( app.btl_chr_add_def[ idx ] < 0 ) {															//* 1820:
		app.btl_chr_add_def[ idx ] = 0;																//* 1821:
	}
	if( app.btl_chr_add_mnd[ idx ] < 0 ) {															//* 1822:
		app.btl_chr_add_mnd[ idx ] = 0;																//* 1823:
	}
	// Clears the four status flag bits 16, 32, 64 and 128 through btl_stat_flg_set with mode 1.
	btl_stat_flg_set( app, idx, 16, 1 );															//* 1825:
	btl_stat_flg_set( app, idx, 32, 1 );															//* 1826:
	btl_stat_flg_set( app, idx, 64, 1 );															//* 1827:
	btl_stat_flg_set( app, idx, 128, 1 );															//* 1828:
}

//-----------------------------------------------------------
//	q_save:q_loadコマンドで使うものをバックアップする

private void q_save( gameSystem.GameLib app, int x, int y, int muki )												//* 1844:
{
	int n;

	// Copies all 2000 flags and all 2000 values into the backup arrays.
	for( n = 0; n < 2000; n++ ) {															//* 1847:
		app.mem_flg_q[ n ] = app.scr_flg[ n ];												//* 1848:
	}
	for( n = 0; n < 2000; n++ ) {															//* 1849:
		app.mem_hensu_q[ n ] = app.scr_hensu[ n ];											//* 1850:
	}
	// The position and direction overwrite the backup copy only, after the bulk copy, so q_load
	// restores them in place of the values live at save time. The short casts truncate larger
	// values.
	app.mem_hensu_q[ 294 ] = (short)x;														//* 1852:
	app.mem_hensu_q[ 295 ] = (short)y;														//* 1853:
	app.mem_hensu_q[ 1110 ] = (short)muki;													//* 1854:
}

private void q_load( gameSystem.GameLib app )														//* 1857:
{
	int n;

	// Restores both arrays in full before load_set runs, so load_set sees the saved position and
	// direction.
	for( n = 0; n < 2000; n++ ) {															//* 1860:
		app.scr_flg[ n ] = app.mem_flg_q[ n ];												//* 1861:
	}
	for( n = 0; n < 2000; n++ ) {															//* 1862:
		app.scr_hensu[ n ] = app.mem_hensu_q[ n ];											//* 1863:
	}

	load_set( app, true );																	//* 1865:
}

}
