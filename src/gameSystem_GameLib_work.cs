/*
 * Declares the working state of the nested GameLib class inside gameSystem: several hundred public
 * instance fields, with no methods, constructors or initializers. Every member is public and
 * mutable, so any code holding a GameLib instance reads and writes this state directly, and
 * nothing here orders or validates those writes. Each field starts at its type's default until
 * assigned: 0 for numbers, false for bools, '\0' for the char, and null for strings, the array and
 * the GameObject. Vector3 and Quaternion fields start all-zero. Japanese heading comments group
 * the fields into system, status, battle, menu, map, message and effect sections.
 */
using UnityEngine;
using System;

public partial class gameSystem {
	public partial class GameLib{
		// system関係
		public sbyte lock_flg;
		/// <summary>
		/// Starts null like every string field here. Concatenation with + treats null as empty, but
		/// reading a member such as Length before assignment throws NullReferenceException.
		/// </summary>
		public string num_str_buff;

		/// <summary>
		/// All five are short, so each holds -32768 to 32767. Arithmetic on them is done in int,
		/// and casting a larger result back wraps it: (short)40000 becomes -25536.
		/// </summary>
		public short next_not_flip_cnt, map_effect_mode,draw_req_alpha,draw_gage_flg,draw_gage_len;

		public string str_buff;
		/// <summary>
		/// key and the joystick fields down to joy_mem are long, 64 bits wide. Copying any of them
		/// into an int field needs an explicit cast, which drops bits 32 to 63.
		/// </summary>
		public long key;// 入力 キー
		public long joy_chk;// スクリーン　ジョイパッド入力　初押し状態
		public long joy_memo;// スクリーン　ジョイパッド入力　初押し状態用バックアップ
		public long joyCnt;// ジョイパッド入力長押し状態
		public long joySripKey;// ジョイパッド入力(連打殺し)
		public long joy_mem;// 入力している時間バックアップ用
		/// <summary>
		/// As an int it reaches 2147483647 and then wraps to -2147483648 in the default unchecked
		/// context. After that wrap, a comparison such as greater-than some limit turns false
		/// again.
		/// </summary>
		public int _not_key_cnt;// キーを押してない時間
		public long _joyOld;// キーが押されたかどうかチェック用
		public int fontHeight;
		public int fonty;// メニューオプション値表示
		public int endFlg;
		public int _cur_before;
		public int menu_one_select_cnt;
		/// <summary>
		/// These are separate fields from offWidth and offHeight declared further down, which
		/// differ only by case and underscore. Writing one pair does not change the other.
		/// </summary>
		public int _offwidth,_offheight;// 描画サイズ
		public int bold_flg;// 太枠
		public int bold_col;// 太枠色
		public int bold_flg_type;// 太枠 Type 文字が小さいときは、描画広さを指定
		/// <summary>
		/// Separate from scrn_width and scrn_height under the screen-size heading. Both pairs are
		/// int, and neither is derived from the other here.
		/// </summary>
		public int width,height;// ゲーム画面の幅・高さ
		public int _sensor_pause_flg;
		/// <summary>
		/// Distinct from Pause_flg, which differs only by case and underscore, and from
		/// key_pause_flg and btl_pause_flg. Each is its own storage.
		/// </summary>
		public int _pause_flg;

		public long srnd_num;
		public long srnd2_num;
		public int vib_cnt ;
		/// <summary>
		/// byte is unsigned, 0 to 255. Unlike the sbyte flags nearby, these cannot hold a negative
		/// value: (byte)(0 - 1) is 255, not -1.
		/// </summary>
		public byte game_end_flg,end_idx;

		/// <summary>
		/// Because short arithmetic is promoted to int, map_size_x * map_size_y is exact as an int.
		/// For example, 300 * 300 = 90000, which does not fit back into a short without wrapping.
		/// </summary>
		public short map_size_x,map_size_y,map_put_size_x,map_put_size_y,map_cel_size,map_cel_line_x;// マップ情報・セル単位横数
		public short mini_map_put_size_x,mini_map_put_size_y,mini_map_pos;// ミニマップ情報
		public sbyte mini_map_wait;// ミニマップ情報
		public short map_emy_flg;// エネミー出現判定フラグ
		public int map_rewrite_flg;// マップ塗り替えフラグ
		public int map_reload_flg;// マップ再読み込みフラグ
		public int scr_tobi_flg;// 飛びフラグ
		public int scr_loop_flg;// ループフラグ
		/// <summary>
		/// These are int, while the player and vehicle positions under the position heading are
		/// short. Moving a value from here into one of those needs a cast and wraps above 32767.
		/// </summary>
		public int scr_x,scr_y;// マップ表示位置
		public int scr_min_x,scr_min_y,scr_max_x,scr_max_y;// マップ情報
		public int scr_put_size_x,scr_put_size_y;// マップ描画数
		public short map_addx,map_addy,map_next_x,map_next_y;// マップ移動準備
		/// <summary>
		/// As an sbyte, map_mov_cnt++ compiles without a cast. From 127 it wraps to -128 in the
		/// default unchecked context, so this count stays within -128 to 127.
		/// </summary>
		public sbyte map_mov_cnt;// マップ移動時間
		public sbyte map_ask_flg;// 確認フラグ
		public int map_tim_cnt;// 確認時間
		public sbyte enco_chk_flg;// エンカウントチェックフラグ
		/// <summary>
		/// All four are int and share one declaration with the scroll offsets. A negative offset is
		/// representable here, unlike in the byte fields above.
		/// </summary>
		public int scr_put_dot_size_x,scr_put_dot_size_y,scr_ofs_x,scr_ofs_y;// マップ描画数・オフセット
		public int btl_scr_mode;// バトルシーン描画タイプ
		public int mini_scr_x,mini_scr_y,mini_scr_put_size_x,mini_scr_put_size_y,mini_scr_put_dot_size_x,mini_scr_put_dot_size_y;// マップ情報・縮尺板
		public int v2_scr_idx,v2_scr_chr;
		/// <summary>
		/// All three are sbyte and start at 0. A countdown that goes one past -128 reads back as
		/// 127.
		/// </summary>
		public sbyte scr_stop_cnt,genFlg,delFlg;// マップ　スクロールなし・発生・削除
		public int genCnt;// マップオブジェクト発生カウンタ

		/// <summary>
		/// These three are int (32 bits) while key is long (64 bits). Storing key into any of them
		/// needs an explicit cast that keeps only the low 32 bits.
		/// </summary>
		public int ONKeyBuff;
		public int KeyBuff;
		public int UNKeyBuff;

		/// <summary>
		/// Separate from init_flg further down, which differs only by the leading underscore. Both
		/// start at 0.
		/// </summary>
		public int _init_flg;

		public int sysTim,curTim,curTim2;
		public int gamMod,gamModNext,errNum,bk_gamPha;
		public int bk_bgm, bk_bgm2;
		/// <summary>
		/// Both strings start null until assigned.
		/// </summary>
		public string _jump_url,_jump_url2;
		public int mov_vec,mov_joy_old;
		public sbyte joyCnt_cnt;
		public int key_stat;
		public bool intFlg, _intEve;
		public int now_col,huti_col,shadow_col;
		/// <summary>
		/// Both fields start at 0 because int fields default to zero, so until written they sit at
		/// the first value in the listed modes.
		/// </summary>
		public int paint_flg,paint_mode;// 0:色に乗算、1:そのまま描画、2:エフェクトフラグ見てOFF、3:少し暗く
		public bool now_not_flip_flg;
		/// <summary>
		/// Pause_flg and _pause_flg are two independent ints. Setting one leaves the other
		/// unchanged.
		/// </summary>
		public int Pause_flg,ret_title;
		public sbyte paint_sub_flg;
		public sbyte spr_trew_flg;
		public sbyte key_pause_flg;
		public sbyte quick_save_flg,quick_save_cansel;
		public sbyte dialog_disp_flg;
		public int btl_pause_flg;
		public int dia_sub_str_col_num;
		/// <summary>
		/// Each bk_ field here pairs with a same-named working field, such as selNum and bk_selNum
		/// or selMax and bk_selMax. These declarations do not link the pairs, so saving and
		/// restoring selection state means copying each pair one by one.
		/// </summary>
		public int diaTim,selNum,bk_selNum,selMax,bk_selMax,selVec,bk_selVec,selXlen,bk_selXlen,selLoopMode,bk_selLoopMode,selOpt,selOptSta,menu_sel,snd_wait;
		public int pause_bgm_flg;
		public int vib_time_cnt;
		public int offWidth,offHeight;
		/// <summary>
		/// Both are long, so a tick or millisecond count larger than int's 2147483647 still fits
		/// without wrapping.
		/// </summary>
		public long startGameTime;// 起動時間を記録する
		public long suspendTime;
		public bool snow_btl_map_flg;// 雪バトルシーン描画
		public int draw_tex_scale;// テクスチャ拡大縮小
		public sbyte taiken_save_flg;
		/// <summary>
		/// Three backup fields sit on this line with their working fields: bk_sftKeyChg and
		/// bk_sftKeyChg2 for sftKeyChg and sftKeyChg2. No backup is declared for sftKeyNum or
		/// sftKeyNum2.
		/// </summary>
		public int sftKeyChg, sftKeyNum,sftKeyChg2,sftKeyNum2,bk_sftKeyChg,bk_sftKeyChg2;
		public sbyte shpFlg,datLodFlg,ttlDsp;// shipparameter　datainit　タイトル表示
		public bool cut_cen_data_flg;// カットシーンデータ
		public sbyte cut_cancel_flg;// カットシーンバトルシーン新規生成キャンセルフラグ
		public bool map_op_del_flg;
		/// <summary>
		/// Starts at 0, the first listed value. As an sbyte it could also hold values outside the
		/// two listed.
		/// </summary>
		public sbyte get_res_mode;// 0取る 1戻る
		public sbyte get_res_mode_idx;// 底固定の番号

		/// <summary>
		/// Six int fields share this declaration and all start at 0 together.
		/// </summary>
		public int efe_draw_time,efe_draw_st_time,efe_draw_flg,efe_draw_spd,efe_draw_next_bg,efe_draw_key_wait;

		public int credit_timer;
		public int credit_idx;
		public sbyte credit_img_idx,credit_img_idx2;

		// ステータス
		public int mapNum;
		public int fldNum;
		public int plaNum;
		public sbyte proPha;
		public short pro_fill_ht;
		public short pro_str_idx;
		/// <summary>
		/// An int total tops out at 2147483647. For example, 30000 times 99999 is 2999970000, which
		/// overflows to a negative number in the default unchecked context.
		/// </summary>
		public int shop_all_price;

		public sbyte datIni;
		public short have_item_list_max;
		public short now_list_cnt_max;
		public sbyte continue_flg;
		public sbyte con_mst_flg;

		public sbyte worpFlg;
		/// <summary>
		/// Coordinates are int here, while worpMuki and worpWalk are sbyte. Copying a direction
		/// from a wider field into worpMuki needs a cast.
		/// </summary>
		public int worpPosX, worpPosY, worpPosZ;
		public sbyte worpMuki;
		public int worpMap;
		public sbyte worpWalk;
		public sbyte map_worp_cnt;
		public sbyte map_worp_make_flg;

		// ヘルプ
		public sbyte help_idx;
		public sbyte help_sub_idx;
		public short help_idx_sta;// 位置補正
		/// <summary>
		/// All four are short. A saved hp value above 32767 does not fit and wraps if cast in.
		/// </summary>
		public short save_item_hp,save_item_hp_max,save_item_stat,save_item_chr_idx;
		public sbyte clr_save_flg;

		// 画面サイズ
		public int scrn_width, scrn_height;

		public int k_skl_idx;

		public int bh_item_list_max;

		// ネーミング
		public short input_chr_no,name_input_idx,name_input_mode,name_input_end;
		public short name_input_csr_x,name_input_csr_y;

		// エフェクト再生終了時の動き
		public sbyte efe_wait_pha;
		public sbyte efe_wait_worp_muki;
		/// <summary>
		/// These are short, while worpPosX and worpPosY are int. Copying between the two sets needs
		/// a cast in one direction.
		/// </summary>
		public short efe_wait_worp_x,efe_wait_worp_y;
		public sbyte ply_stat_draw_flg;
		public sbyte gage_disp_flg;
		/// <summary>
		/// Each draw flag has a matching _chk flag on the next line. All four bools start false and
		/// are independent fields.
		/// </summary>
		public bool atk_hit_draw_flg,atk_hit_draw_flg2;
		public bool atk_hit_draw_flg_chk,atk_hit_draw_flg_chk2;

		public sbyte camera_num;
		public int tex_draw_mode;
		public int efe_cam_idx,efe_cam_time;
		public short trans_mode;
		public int nearest_mode;
		public short color_kye_mode;

		// 起動ロゴの個数
		public int logo_idx, logo_cnt,fade_cnt;
		public int sync_time;
		public int init_flg;
		public long srnd_x;
		public long srnd_y;
		public long srnd_z;
		public long srnd_w;
		public short recordstore_err;
		public int crc_table_computed;

		public int gamPhaMem;
		// デバッグ
		public int debIdx,debExpFlg,debSklExpFlg,debBtlFlg,debGldNum,debBsklNum,debComIdx,debRituMax,debItemMax,debIdxSta;
		public int player_walk_end_flg;
		public short eveChrCnt;
		public int pshChr;
		public short scr_btl_field,keep_btl_field, gousei_kekka_item, gousei_kingaku;
		public sbyte keep_data_chk_start;

		/// ----------------------------------------

		// バトルシーン用

		/// ----------------------------------------
		public int btl_pha;
		public int ret_btl_pha_idx;
		public int btl_get_exp;
		public int btl_get_gold;
		public int btl_get_exp_bonus, btl_get_gold_bonus;

		public int btl_effect;
		//スキル用
		public int skillIdxSta;

		public int moji_time;// 文字表示時間
		public int dam_ani_time; // ダメージアニメーションタイム
		public int btl_damage_point; // ダメージポイント
		public int all_damage_point;// 合計ダメージ
		/// <summary>
		/// The skill point fields are short, while btl_get_exp and btl_get_gold are int. A skill
		/// point sum above 32767 wraps when cast into these.
		/// </summary>
		public short btl_get_skill_point,btl_get_skill_point_bonus;
		public short keep_get_sp;

		public short btl_mst_max;
		public short Attack_Target;
		public short keep_Target;
		public short renkei_chr_idx;
		/// <summary>
		/// Index fields in this group are short. A value of -1 is representable, since short is
		/// signed.
		/// </summary>
		public short now_turn_chr;	// 主人公
		public short btl_chr_death;
		public short btl_ply_death;

		public short btl_act_stn_time;
		public short other_flg;

		//スキル用　バトルエフェクトを追加
		public short battle_efe_idx;
		public short takara_spd;
		public short takara_item_idx,takara_item_idx_kp,loop_exp_point;//経験値ループフラグ(力比べ用)
		public short rare_percentage_up;///レアアイテム出現率変更
		public short speak_tbl_idx;

		// アクティブ関係
		public short btl_shouhi_hp;
		public short btl_shouhi_ep;
		public short btl_all_trun;

		// アドバイス
		public short advice_str_max;

		// リザルト
		public short result_ani_time;
		public short get_bskill_num;

		/// <summary>
		/// All six are short. keep_use_item_no and keep_use_item_chr hold copies that are not
		/// linked to use_item_num or use_item_chr further down.
		/// </summary>
		public short skl_combo_num,skl_combo_draw_num,skl_combo_draw_num_sub,keep_use_item_no,keep_use_item_chr,act_chr_idx;
		public short dam_req_idx_max,dam_req_idx_max_kp;
		public short tag_set_idx_max,snd_set_idx_max;
		// ３人分のコンボ表示
		public short skl_combo_draw_num_max;

		/// <summary>
		/// As sbyte, the wait can be at most 127. A larger value cast in wraps negative, for
		/// example (sbyte)200 becomes -56.
		/// </summary>
		public sbyte btl_acm_mov_wait;//アクティブの滞在時間
		public sbyte keep_atk_wait;//攻撃時の停止時間の差分
		public sbyte keep_snd_wait;//攻撃時のSEの発生タイミング
		public sbyte keep_act_chr_idx;
		public sbyte dam_req_idx;

		/// <summary>
		/// Every timer on this line is sbyte. Counting down past -128 wraps to 127, and counting up
		/// past 127 wraps to -128 in the default unchecked context.
		/// </summary>
		public sbyte btlaniTime,btlaniTime2,btlemyTime,startbtlaniTime,btldeathTime,result_wait,get_item_wait,win_ani_wait,com_ani_wait,sys_win_tim,atk_btl_wait;
		public sbyte forward_cnt,back_cnt,get_item_cnt,area_check,keep_ev_no,keep_ev_chr,result_phase;
		public sbyte btl_renkei_target;
		public sbyte ran_move_tag_tbl_idx,ran_move_mode,btl_move_wait,dam_draw_position,double_atk_death_time;

		public sbyte reflect_cnt,reflect_cnt_keep,atk_dam_late;
		public sbyte sub_win_idx,kakuri_chr_idx,efe_chk_cnt,mov_chk_cnt;

		public sbyte btl_warp_flg;
		public sbyte dice_set_num;
		/// <summary>
		/// The four rate fields are sbyte, so each lies in -128 to 127.
		/// </summary>
		public sbyte get_exp_late,get_gold_late,get_exp_late2,get_gold_late2;
		public sbyte tate_fast_tag;
		public sbyte damage_wait;

		public sbyte keep_bgm_no;
		/// <summary>
		/// Both floats start at 0f. A float holds every integer exactly only up to 16777216, so an
		/// ever-growing value loses whole-number precision beyond that.
		/// </summary>
		public float boss_ring_roll_num;
		public float boss_ring_roll_num2;
		public sbyte keep_bgm_wait;
		public sbyte sp_win_flg;
		public sbyte bcombo_num_max;
		public sbyte bcombo_num_idx;
		public sbyte rand_inori_no;

		public sbyte  livera_draw_idx, livera_chr_idx;
		public sbyte  takara_num, takara_op_ani_wait;
		public sbyte  tag_area_draw_wait;

		/// <summary>
		/// This bool block, through repeat_cancel_flg, starts all false. No field is linked to any
		/// other.
		/// </summary>
		public bool  yell_chr_del_flg,drain_cam_set_flg,fa_tuika_dam_flg;
		public bool  btl_sp_up_flg, btl_gold_up_flg, btl_exp_up_flg,emy_wlong_flg;
		public bool  takara_op_end;
		public bool  skl_combo_num_flg;//コンボ数を表示するかフラグで管理する
		public bool attack_hit_flg;//攻撃が当たったか
		public bool btl_end_flg;//戦闘が終わったかどうか
		public bool back_draw;

		public bool ncall_flg;
		public bool effect_draw_end;	// エフェクト が 最後まで終っているか

		/// <summary>
		/// btl_menu_flg, btl_esc_flg and btl_all_esc_flg are three separate bools, so setting the
		/// all-escape flag does not set btl_esc_flg.
		/// </summary>
		public bool btl_menu_flg, btl_esc_flg, btl_all_esc_flg;
		public bool draw_dam_num_chk;
		public bool battle_flg;
		public bool jskl_set_flg;
		public bool btl_auto_flg;
		public bool battle_end_flg, btl_auto_chg_flg;
		public bool chr_move_flg;//キャラが動いているのかどうか
		public bool flash_req_flg;// 白フラッシュ描画を要求するかどうか
		public bool btl_ranaway_flg;
		public bool btl_auto_flg_chg_chk_flg;
		public bool result_start_flg;
		public bool kaiwa_flg;
		public bool inferno_flg;
		public bool draw_name_flg;
		public bool skill_end_keep_flg;
		public bool rengeki_flg;
		public bool esc_win_flg, death_set_flg;
		public bool kakure_end_flg;
		public bool emy_attack_flg;
		public bool non_act_flg ;
		public bool mahi_sleep_flg;
		public bool sensei_flg;
		public bool fuiuchi_flg;
		public bool boss_cam_flg;
		public bool dam_limit_flg, kabau_flg, dam_ref_flg;
		public bool atk_auto_flg;
		public bool action_two_flg,heel_flg,kakuri_chk_flg,ran_dam_flg,nor_atk_heel_flg;
		public bool tag_set_flg,win_ret_ani_flg,nakama_kougeki_flg,btl_result_flg,res_bonus_end_flg,act_chr_flg;
		public bool bcombo_ply_flg;
		public bool hoshoku_flg,semi_auto_flg,repeat_flg,repeat_end_flg,trust_skill_flg,she_hit_flg,she_miss_flg,jyogai_flg,zenmetu_flg,subsuteyu_flg;
		public bool skill_execute_flg;// スキルが成功したかどうか
		public bool skill_eisyou_flg;
		public bool non_pos_reset_flg;
		public bool auto_lock_flg;
		public bool btl_main_loop_flg;
		public bool skill_dam_up_flg;
		public bool atk_critical_flg;
		public bool repeat_cancel_flg;
		public sbyte steal_msg_idx;
		public sbyte steal_msg_draw_idx;
		public bool steal_msg_flg;
		/// <summary>
		/// btl_retry_flg is sbyte rather than bool, so it can carry more than two states, including
		/// negative values.
		/// </summary>
		public sbyte btl_retry_flg;
		public short ply_lv_ave;
		public sbyte skill_exec_pha;
		public short dam_ref_cnt;
		public short btl_jinkei_type;
		public short btl_item_show_flg;
		public short result_skill_get_time;
		public short btl_turn_cnt;

		public sbyte senjyutu_efe_draw_flg;
		public short command_ini_wait_time;

		/// <summary>
		/// An int, unlike btl_damage_point on its own line, which is also int; the short damage
		/// counters nearby, such as dam_ref_cnt, cap at 32767.
		/// </summary>
		public int btl_damage_sp_point; // 敵と味方のダメージ
		public bool death_fast_flg;
		public short ncall_idx;
		public short bikubiku_flg;
		public bool tokkou_flg;
		public short tokkou_call_idx;
		public short tokkou_skill_no;
		public short tokkou_escape_per;

		public int btl_moji_flg;
		public int btl_com_dat;
		/// <summary>
		/// A reference to a Unity GameObject that is null until assigned. Unity overrides == for
		/// its objects, so after the object is destroyed this field still holds the reference but
		/// compares equal to null.
		/// </summary>
		public UnityEngine.GameObject lboss_gokou_id;
		public short use_zoku_max;
		public bool skl_effect_on;
		public sbyte ambient_light_chg_tim;

		public short yell_skill2, yell_skill3;
		public short yell_tag2, yell_tag3, yell_tag_keep;

		/// <summary>
		/// Both counts are short and start at 0, so a loop bounded by either runs zero times until
		/// it is set.
		/// </summary>
		public short btl_emy_max;
		public short btl_chr_max;

		public sbyte senjyutu_cancel_flg;
		public bool atk_tuigeki_flg;
		public sbyte keep_tuigeki_idx;

		public sbyte  top_tag_idx, dam_req_num;
		public bool btl_efe_cam_roll_flg;

		public short btl_in_voi_idx;
		public sbyte btl_voi_road_idx,btl_voi_road_idx2,btl_voi_boss_idx;
		public short btl_voi_boss_no;
		public bool btl_in_voi_req_flg;

		public sbyte fast_emy_num;

		public short btl_counter_use_idx;
		public int btl_emy_sum_damage;
		public short btl_act_chr_idx;
		public short btl_skill_idx_bak;

		/// <summary>
		/// Each is a single string, not an array or list, and each starts null.
		/// </summary>
		public string btl_msg_log_tbl;
		public string btl_msg_log_tbl2;

		public int btl_shouhi_agp_num;
		public short btl_msg_log_time;
		public short btl_msg_log_time2;
		public bool btl_skl_msg_flg;
		public bool half_dam_hit_flg;
		public bool rand_dam_req_flg;
		/// <summary>
		/// All bools in this group start false.
		/// </summary>
		public bool big_emy_flg;// 2体以上の敵用フラグ,2体描画させる
		public bool big_emy_flg2;// 3体以上の敵用フラグ
		public bool kp_big_emy_flg;// 3体以上の敵用フラグ 経験値画面表示用
		public bool middle_emy_flg;
		public bool btl_in_boss_voi_flg;// バトル導入演出、ボイス再生中はボス演出を優先させる
		public bool atk_rot_req_flg ;// 通常攻撃時、敵を向こうを向かせるかどうか

		public sbyte btl_start_mov_wait;
		public sbyte btl_com_roll, btl_com_roll_time;

		public int btl_keep_sp;
		public int ref_dam_pt;// 反撃ダメージ
		/// <summary>
		/// Five int fields share this declaration. move_act_flg and npc_eve_req are int rather than
		/// bool, so they can hold values beyond 0 and 1.
		/// </summary>
		public int move_chr_cnt, move_act_flg, move_lop_chr, move_aft_eve, npc_eve_req;

		public short time_stop_idx ,time_stop_idx_max, tag_cur_pos_max;
		/// <summary>
		/// turn_command_ret_flg and turn_end_flg are short rather than bool, so they can carry more
		/// than two states.
		/// </summary>
		public short turn_command_pha, turn_command_idx, turn_stat_chk_cnt, turn_command_ret_flg,turn_end_flg;
		public sbyte time_stop_flg;
		/// <summary>
		/// Both floats start at 0f.
		/// </summary>
		public float gcam_angle;
		public float gcam_angle_add;
		// カメラのバトルモード記録
		public int btl_gcam_type;
		// バトル導入で上がってくるか、どうか
		public bool btl_start_mov;

		// 現在の表示人数
		public short bk_HenMsgGamNum;

		public short btl_dth_chr;
		public int btl_eve_jmp_label;
		public short scr_btl_wait_idx;

		public short btl_act_ring_ico;

		// スキル作戦のロック
		public short scr_btl_sakusen_lock;
		// パラメーター
		public short btl_skl_use_select;
		/// <summary>
		/// These are int, while btl_chr_death and btl_ply_death earlier are short. Copying between
		/// them needs a cast toward short.
		/// </summary>
		public int btl_chr_no_death;
		public int btl_chr_one_death;
		public short btl_tut_flg;
		public short btl_last_flg;
		public int btl_end_chr;
		public short btl_eve_target;

		public int btl_menu_sel_chr;

		public short unipar_tenmetu_flg , unipar_tenmetu_cnt , gpst_disp_flg;
		/// <summary>
		/// Both locks are sbyte and start at 0.
		/// </summary>
		public sbyte que_irekae_lock , efe_tame_lock;
		public short btl_toki_end_ok;
		public short btl_skl_exe_sel;
		public short bk_btl_act_ring_ico;
		public short bk_btl_skl_use_select;



		// カウンタ
		public short ply_old_x;
		public short ply_old_y;
		public int draw_chr_line;
		public int mag_atk_cnt;
		public int cptDrw;
		public short msgFlg;
		/// <summary>
		/// The sel fields here are int, while selCurPos, selCurSubPos, selPos and selSubPos under
		/// the cursor heading are short.
		/// </summary>
		public int selMnu;
		public int selItm;
		public int selUse;
		public int selSys;
		public int selAsk;
		public int selBtl;
		public int selBtlBk;
		public int selEqu;
		public int selOdr;
		public int selSubMnu; // 選択したメニュー
		public int selGrp; // グループ

		public short sub_menu_flg;

		// 位置 座標
		public short map_ply_x;
		public short map_ply_y;
		public short map_ship_x;
		public short map_ship_y;
		public short map_airship_x;
		public short map_airship_y;
		public short map_rikka_x;
		public short map_rikka_y;
		public sbyte map_jump_flg ;
		/// <summary>
		/// map_scale is an int, separate from the floats map_scale_f and map_scale_f2 declared
		/// later. Writing one does not update the others.
		/// </summary>
		public int map_scale;

		public sbyte title_jump;
		public sbyte btl_jump;

		public sbyte menu_act_time;

		/// <summary>
		/// Separate from quick_save_flg (sbyte) and q_save_flg (bool). Three independent fields.
		/// </summary>
		public sbyte scut_save_flg;
		public short bup_active_num;

		// ステータス表情変更
		public sbyte face_type;
		public sbyte mouth_type;
		public sbyte tere_type;

		// 変 Var その他
		public int tboxIdx;//宝箱のコマ値用
		public int map_tbox_idx;
		public int itemIdx;
		public int itemIdxSta;
		public sbyte item_csr_mode;// アイテム 右のアイコン一覧にカーソル移行フラグ
		/// <summary>
		/// itemIdxKeep, itemIdxStaKeep, itemIdxBk and itemIdxStaBk are two independent copy pairs
		/// of itemIdx and itemIdxSta. Nothing here keeps them in step.
		/// </summary>
		public int itemIdxKeep;
		public int itemIdxStaKeep;
		public int itemIdxBk;
		public int itemIdxStaBk;
		public sbyte item_use_mode;
		public short use_item_num,use_item_chr,use_item_wait_cnt;
		public sbyte item_show_mode;

		// 変 Cur カーソル
		public sbyte player_max;// Set
		public short selCurPos,selCurSubPos,selPos,selSubPos;


		// 変 Other その他
		public int eve_chr_num;

		public short air_ship_ofy;
		public sbyte air_ship_addy;

		// ゲーム 内部
		public sbyte movKey;
		public sbyte magTrg;
		public sbyte iniMesFlg;// システムメッセージ初発表示フラグ

		// カラー
		public int ply_atr_now_eve;
		public bool ply_atr_now_eve_set_flg;

		/// <summary>
		/// Two int colour slots that start at 0 and are independent.
		/// </summary>
		public int cur_col, last_cur_col;
		public sbyte kaiwa_sel_flg;
		public int kaiwa_time;
		public short kaiwa_time_add;

		// メニュー
		public sbyte show_stat_sel, show_chr;
		public sbyte show_skill_flg;
		public sbyte show_chr_sel,show_equ_sel,show_quest;
		public sbyte show_item_sel,show_quest_sel;
		public sbyte command_sel_flg , item_chg_flg;
		public sbyte keep_mon_idx;
		public short item_chg_sel;
		public sbyte name_win_idx,name_win_cod;

		public int worp_chr_idx , worp_chr_cnt, worp_hit_idx;
		public sbyte worp_snd_flg;

		public int mst_chr_idx, mst_chr_cnt;
		public int obj_chr_idx, obj_chr_cnt;
		public short jinkei_sel;

		// 図鑑
		public int zukan_hp ,zukan_mp ,zukan_gold ,zukan_mst_wh ,zukan_mst_ht ;
		public short zukan_weak ,zukan_item ,zukan_rare;

		// 宝箱
		public bool kibako_set_flg , kibako_open_flg;
		public short now_turn_death;
		public sbyte kibako_idx;
		public bool ev_atk_flg;

		public int menu_title_mode , menu_title_mode_csr , zukan_emy_no;

		public sbyte map_half_poly_flg;
		public int map_half_poly_col;

		public sbyte encounter_init_flg;

		// ニク臭さリセットキャンセルフラグ
		public sbyte niku_reset_cancel_flg;

		public short hitX;
		public short hitY;

		public int item_chk_cnt;

		// ビュー座標
		public int view_x;
		public int view_y;
		public int view_object_x;
		public int view_object_y;
		public int view_spd;

		// マップ
		public short map_name_x,map_name_x2,map_name_y;
		public int map_disp_col;
		public short map_disp_col_time;
		public short map_name_pos_x ,map_name_pos_x2;// 横座標位置
		public int map_name_idx;// 読み込んだマップのメッセージ番号保存用
		public sbyte map_name_pha;
		public sbyte map_name_cnt;
		public sbyte map_name_cancel;// マップ名 描画キャンセルフラグ
		public short map_name_width;

		public short makFlgCnt;

		/// <summary>
		/// All six counters are int and share this declaration.
		/// </summary>
		public int makWorpCnt , makMstCnt , makObjCnt, makMedalCnt , chkChrHit, makParCnt;

		public bool chrMakChk;
		public bool mov_next_chk;
		public bool mov_next_flg;

		public int set_par_flg;// パーティの情報設定

		// マップ移動
		public sbyte chr_mov_flg,chr_mov_num,chr_mov_cod,chr_mov_ply,chr_mov_spd;
		public short chr_mov_dis;
		public int chr_mov_idx;

		// メニュークイック
		public bool q_save_flg;// クイックセーブするかどうか
		public short q_active , q_active2;
		public sbyte q_selAsk;
		public bool skill_act_flg;
		public short mem_scr_btl_field;// メモリー用戦闘背景番号

		// scr_eve(改)の構成に必要
		public int scr_idx;
		public int scr_idxw;
		public int scr_msg_idx;
		public int scr_msg_idx_mem;// 前回のメッセージ表示番号
		public int scr_msg_line;// メッセージ ATPより後に表示する行数
		public int scr_msg_wait_cnt;// メッセージ 改行ウェイトカウンター
		public int scr_msg_wait;// メッセージ後のウェイト
		public int old_scr_msg_wait;
		public int scr_msg_spd;// メッセージウェイト
		public int scr_msg_x,scr_msg_y;

		public int ret_cnt;
		public short uin_cnt , uin_cnt_max,uin_sindo , uin_cnt_copy;
		public short sel_idx;// 位置
		public short cur_center_flg;// センター表示かどうか
		public short cur_msg_len;// センター表示時に使用
		public int scr_now_chk_msg;
		public int can_idx;
		public int sel_cnt;// 選択回数（カウント判定用）
		public int rnd_line_sta,rnd_line_end,rnd_idx;

		public int mes_flg_cnt,mes_flg_bit;
		public int mes_hen_cnt,mes_hen_bit;
		public int mes_befe_cnt,mes_befe_bit;
		public int mes_fuki_cnt,mes_fuki_bit;
		public int mes_worp_flg;	// ワープ移動フラグ

		public sbyte mes_vib_flg;
		public sbyte mes_gold_flg;
		public sbyte mes_medal_flg;

		// 課金E(ネコ小判)描画フラグ
		public sbyte mes_kakin_point_flg;

		/// <summary>
		/// An int, while mes_kakin_point_flg above is sbyte. The two are separate fields.
		/// </summary>
		public int kakin_save_flg;	// 課金Eセーブフラグ

		public short scr_snd_req_flg,scr_bgm_req_flg,scr_voice_req_flg;

		public int msg_null_flg;// メッセージ全消しフラグ

		public int item_set_flg,item_clr_flg,top_msg_set_flg,tefe_set_flg;
		public int item_set_cnt,item_clr_cnt,top_msg_set_cnt,tefe_set_cnt;// 1回呼び出し処理用カウンタ
		public sbyte tefe_lock_cnt;

		public sbyte fairy_end_flg;
		public sbyte yad_plate_flg;

		public sbyte top_msg_tbl_cnt,top_msg_flg,top_msg_id;

		public int str_num_idx,str_num_dec,str_num_car;
		/// <summary>
		/// char defaults to '\0' until assigned.
		/// </summary>
		public char str_end_cod;
		public sbyte msg_jmp_flg;
		/// <summary>
		/// All five jump targets are int, while msg_jmp_flg is sbyte.
		/// </summary>
		public int msg_jmp_lavel,msg_jmp_map,msg_jmp_x,msg_jmp_y,msg_jmp_muki;
		/// <summary>
		/// Starts null until assigned.
		/// </summary>
		public string msg_cmd_str;

		public int msg_num_cnt;// メッセージ表示値、判定に使用します
		public int msg_if_jmp_cnt;
		public int msg_if_jyoken;
		public int map_msg_eve;

		public int scr_msg_cnt_max, scr_msg_put_cnt,bk_scr_msg_put_cnt,scr_msg_cnt_add;
		public int scr_msg_disp_up_flg;
		public sbyte scr_msg_up_flg;
		public sbyte scr_msg_win_put_flg;// NCALL一発描画用
		public sbyte scr_msg_shop_msg_flg;// ショップメッセージ描画用 マジックショップ用
		public sbyte mes_clear_save_flg;// メッセージクリア時セーブ
		public sbyte scr_msg_fuki_cancel_flg;
		public short scr_msg_fuki_pos_x;

		public sbyte scr_yad_flg;
		public sbyte scr_tp_add_flg;

		// メッセージ取得
		public int get_w;
		public int get_w2;
		public int get_lidx;
		/// <summary>
		/// Starts null until assigned, like the other string fields.
		/// </summary>
		public string get_cmd;
		public int get_dat;

		// アイテム交換・増減カラー
		public int item_col_idx2 , item_col_idx;

		// ショップ
		public sbyte shop_mode;// 0で対象物選択しない、1で選択する、2で購入
		public sbyte shop_sel_flg;// 使用するかのウィンドウを表示してるか、
		public sbyte shop_sel_wait;// 選択できる様になるまでのウェイト
		public int menu_csr,menu_idx_start;

		// next_saved_sync 項目値
		public int next_save_sync_flg;
		public int item_reset_flg;
		/// <summary>
		/// Starts at 0, the first listed mode, until assigned.
		/// </summary>
		public int next_save_sync_mode;		// 0:通常 1：オープニングからのニューゲーム
		public short mnuMax;
		public int next_control_free;

		public bool linesrotor_flg;

		/// <summary>
		/// Start and end coordinates are short, while the frame counter efe_mov_ani_koma is sbyte.
		/// </summary>
		public short efe_mov_ani_Fx;
		public short efe_mov_ani_Fy;
		public short efe_mov_ani_Ex;
		public short efe_mov_ani_Ey;
		public short efe_mov_ani_Upx;
		public short efe_mov_ani_Upy;
		public sbyte efe_mov_ani_UpStart;
		public sbyte efe_mov_ani_koma;
		/// <summary>
		/// efe_mov_ani_Hang is short, but efe_mov_ani_Sang and efe_mov_ani_AngStart are sbyte. A
		/// value such as 180 fits Hang, but (sbyte)180 stored in Sang reads back as -76.
		/// </summary>
		public short efe_mov_ani_Hang;
		public sbyte efe_mov_ani_Sang;
		public sbyte efe_mov_ani_AngStart;
		public short efe_mov_ani_sstd;
		public short efe_mov_ani_estd;
		public short efe_mov_ani_scale;
		public short efe_mov_ani_Fs,efe_mov_ani_Es;
		public short efe_mov_kaiten_ang;
		public short efe_mov_kaiten_Up;
		public short efe_mov_kaiten_KUp;

		 //----- 種類別収納　定　----
		 //*  1: アンデッドタイプ 転移 **/
		public short efe_rol_ani_Fx;
		public short efe_rol_ani_Fy;
		public short efe_rol_ani_FHan;
		public short efe_rol_ani_FKaku;
		public short efe_rol_ani_UpHan;
		public short efe_rol_ani_UpKaku;
		public short efe_rol_ani_UpKHan;
		public short efe_rol_ani_UpKKaku;
		public sbyte efe_rol_ani_UpHStart;
		public sbyte efe_rol_ani_UpKStart;
		public sbyte efe_rol_ani_koma;
		public short efe_rol_ani_sstd;
		public short efe_rol_ani_scale;
		public short efe_rol_kaiten_ang;
		public short efe_rol_kaiten_Up;
		public short efe_rol_kaiten_KUp;

		 //*  2: 炎タイプ 攻撃 **/
		public sbyte efe_en_ani_rflg;
		public short efe_en_ani_FHan;
		public sbyte efe_en_ani_UpHan;
		public sbyte efe_en_ani_UpKHan;
		/// <summary>
		/// These component fields are sbyte, -128 to 127. A value of 200 cast in reads back as -56,
		/// so anything from 128 to 255 needs a wider type.
		/// </summary>
		public sbyte efe_en_ani_Thi;
		public sbyte efe_en_ani_R;
		public sbyte efe_en_ani_G;
		public sbyte efe_en_ani_B;
		public sbyte efe_en_ani_koma;
		public sbyte efe_en_ani_nflg;

		 //*  3: まだんくんタイプ 守備 **/
		public sbyte efe_si_ani_rflg;
		public short efe_si_ani_FHaba;
		public short efe_si_ani_FTaka;
		public short efe_si_ani_EHaba;
		public short efe_si_ani_ETaka;
		public sbyte efe_si_ani_UpSoku;
		public sbyte efe_si_ani_Thi;
		/// <summary>
		/// Same sbyte range as above applies to all six of these fields.
		/// </summary>
		public sbyte efe_si_ani_R1;
		public sbyte efe_si_ani_G1;
		public sbyte efe_si_ani_B1;
		public sbyte efe_si_ani_R2;
		public sbyte efe_si_ani_G2;
		public sbyte efe_si_ani_B2;
		public sbyte efe_si_ani_gflg;
		public sbyte efe_si_ani_koma;
		public sbyte efe_si_ani_nflg;

		 //*  4: 雷タイプ 追撃 **/
		public sbyte efe_li_ani_rflg;
		/// <summary>
		/// Also sbyte, so the same wrap applies: (sbyte)255 reads back as -1.
		/// </summary>
		public sbyte efe_li_ani_R1;
		public sbyte efe_li_ani_G1;
		public sbyte efe_li_ani_B1;
		public sbyte efe_li_ani_koma;
		public sbyte efe_li_ani_line_num;
		/// <summary>
		/// All fourteen length fields down to lipptn_data_y_len are short and start at 0.
		/// </summary>
		public short ptn_data_x_len;
		public short ptn_data_y_len;
		public short mptn_data_x_len;
		public short mptn_data_y_len;
		public short rptn_data_x_len;
		public short rptn_data_y_len;
		public short eptn_data_x_len;
		public short eptn_data_y_len;
		public short liptn_data_x_len;
		public short liptn_data_y_len;
		public short enptn_data_x_len;
		public short enptn_data_y_len;
		public short siptn_data_x_len;
		public short siptn_data_y_len;
		public short kmptn_data_x_len;
		public short kmptn_data_y_len;
		public short lipptn_data_x_len;
		public short lipptn_data_y_len;

		public sbyte pmx;// 刻み座標X
		public sbyte pmy;// 刻み座標Y

		public sbyte now_buff_no;
		public sbyte oku_flg;// 奥描画
		public sbyte tenmetu_draw_flg;
		public sbyte effect_req_cnt;// 収納個数

		public sbyte now_sstd;// シーン描画タイプ

		// IMG
		public sbyte img_alpha_level;
		public sbyte img_hanten_mode;//IMG 上下反転
		public bool tag_chg_flg;
		public sbyte img_chg_flg;
		/// <summary>
		/// A short angle. Values up to 32767 fit, unlike the sbyte angle fields in the movement
		/// block.
		/// </summary>
		public short img_kaiten_ang;

		// 刻んだ数を定義
		public short ply_rol_len;
		public short ply_mov_len;
		public short ply_rol_bun;
		public short ply_en_len;
		public short ply_li_len;
		public short ply_si_len;
		public short ply_km_len;

		//移動の時の回転
		public short mov_samx;//マップ描画処理（回転用）
		public short mov_samy;

		public short img_scale_level;
		public short spr_turn_x;
		public short spr_turn_y;
		public short keep_efe_idx;
		public short efe_num_max;
		// キャラ用
		public short keep_img_no;
		public bool non_draw_flg;
		public bool	roll_bun_data_flg;
		public bool draw_3d_flg;
		public short efe_req_idx_start;

		// ゲーム内部
		public sbyte scr_unprotect_flg;
		public sbyte map_stop_err_flg;
		public short map_stop_err_sizex;
		public short map_stop_err_ofx;
		public short sys_sc_flg;
		public short emy_draw_add_cnt;
		public short btl_emy_efe_idx;

		public short map_write_ofx;
		public short map_write_ofy;

		/// <summary>
		/// _cam and _up start as the zero vector (0,0,0), not Vector3.up. _rot starts as (0,0,0,0),
		/// which is not a unit rotation, whereas Quaternion.identity is (0,0,0,1).
		/// </summary>
		public Vector3 _cam;
		public Quaternion _rot;
		public Vector3 _up;

		// Kampfire用
		public Vector3 kp_cam;
		public Vector3 kp_ye_cam;
		public Quaternion kp_qua;
		public float field_of_view;

		// カラー
		public int clrDrw;

		public int scr_font_size;
		public int scr_msg_user_x;
		public int scr_msg_user_y;
		public int selOption;
		public int selOptIdx;
		public int selOptNum;

		// メインタイトル変数
		public sbyte title_menu_end_flg;
		public short sys_menu_pha;
		/// <summary>
		/// A byte flag, 0 to 255, so it cannot go negative.
		/// </summary>
		public byte sub_cock_draw_cancel_flg;

		// ヘルプ
		public short help_idx_ana_y;// hまたはjが押された時、上か下へいくかを判定する為
		public short help_idx_sta_bk;// help_idx_staに位置補正が掛かってしまうので、バックアップ

		public sbyte worp_name_bk;
		public sbyte worp_bit_bk;
		public sbyte cock_half_wait;
		public sbyte cock_draw_alpha;

		public sbyte scr_tbox_msg_flg;// 宝箱開時告知かどうか

		// ホイールジャンプ用
		public short ply_next_pos_wait ,ply_next_pos_x,ply_next_pos_y,ply_next_pos_disp_x,ply_next_pos_disp_y;
		public short ply_next_talk_id;
		public long ply_next_pos_key;
		public short efe_end_next_pha;

		/// <summary>
		/// Two floats that start at 0f and are separate from the int map_scale.
		/// </summary>
		public float map_scale_f;
		public float map_scale_f2;
		public sbyte map_top_obj_on;
		public short map_top_obj_make_time,map_top_obj_make_time_max,map_top_obj_type;
		public sbyte map_top_obj_wind,map_top_obj_wind_flg;

		public int scr_work32;

		public int title_bg_cnt,title_bg_add;
		public short title_bg_add_hugo;

		public int ship_btn_ctrl_typ;// 選択キャンセル用
		public int ship_chk_cancel;
		public int kakoi_cnt;
		public short air_ship_obj_x,air_ship_obj_y;
		public short kotei_flo_cnt;

		public short top_draw_cnt;// mapdraw用

		public int keep_kakin_point;

		public short kakin_jump_flg;
		public sbyte review_flg;	// 課金E:レビューを読み込んだかどうかのフラグ

		public float bk_layer_zoom;

		public byte kakin_shop_flg;

		/// <summary>
		/// byte wraps from 255 to 0 on increment in the default unchecked context, so a count past
		/// 255 restarts at 0.
		/// </summary>
		public byte game_load_flg;// ゲームロード何回目か判定
		public byte ply_fbx_load_idx;	// プレイヤーfbx読み込んでる番号を保持しておく
		public byte ret_sel_flg;	// リトライ　タイトルへ　どちらが選ばれた際に、そのまま継続してゲームを立ち上げる

		public short view_char;// ホイールジャンプ用キャラ番号

		public int make_scr_x,make_scr_y;

		/// <summary>
		/// A string array that is null until assigned. Reading Length or an element before then
		/// throws NullReferenceException.
		/// </summary>
		public string[] memo_dialog_str;// メモダイアログpng画像名

		/// <summary>
		/// Both are long like key, so a key value copies in without losing bits.
		/// </summary>
		public long chg_key_flg;//ホイールジャンプ用キー格納バックアップ用
		public long chg_key_flgw;//ホイールジャンプ用キー格納バックアップ用
		public int plyIdx;
		public int ply_sub_num;
		public int ply_npc_num;
		public int ply_npc_img;
		public int ply_npc_muki;
		public int now_mov_flg;		// 今現在移動中で、かつカメラロック中か
		public int map_haba;

		public int spc_load_flg;
		public int game_think_cnt;//重くなった時に描画カットさせるカウンタ
		public int map_fade_cnt;

		public int local_map_jmp;// ローカルマップジャンプ用フラグ

		public int worp_on_flg;// ワープ移動の際、パーティキャラを一時的に残しておく

		public int chg_not_cnt;

		public int worpPosAddX, worpPosAddY;
		public int mapLvl;
		/// <summary>
		/// An int like mapNum, so copying the current map number into it needs no cast.
		/// </summary>
		public int OldmapNum;	// 1つ前に居たマップ番号

		public int map_continue_flg;
		public int diaMod;
		public int last_move_cnt;	// 最後のスクロールの足しからどのS位置で止まったかを判定する
		public int scr_unlock;
		public int player_walk_end_flg_bk;
		public int gchr_talk_id;

		public int move_masu_flg;
		public int worp_ret;

		public int omori_wit;	// 現在の重量を最初にチェックしておく
		public int omori_wit_old;

		public int brkChrIdx;

		public int squ_hit_cnt;
		public int pshCnt;
		public int bk_talk_id;

		public int boots_time;
		public int spike_time;
		public int not_srip_cnt;	// スリップ回避フラグ
		public int old_speed;
		public int chr_ind_spd;	// 動くアニメ用

		public int throw_ofs;
		public int cntStp;
		public int scr_msg_wait_mem;
		public int scr_msg_next_cnt;
		public int yes_no_flg;
		public int title_wait;

		public int scr_now_x,scr_now_y;
		public int scr_now_xw,scr_now_yw;
		public int add_scr_x,add_scr_y;
		public int add_scr_x_work,add_scr_y_work;
		public int scr_stop_idx;	// マップスクロールを止める原因となったインデックス
		public int next_sroll_init;
		public int deathMapCnt, deathMapNum, deathPlaNum;
		public int ms_lock_cnt, ms_lock_work;// Y軸を固定する時に使用する変数
		public int ply_nor_skill_button;
		public int ply_nor_skill, ply_nor_skill_mode, ply_nor_skill_muki;
		/// <summary>
		/// The _old and _old2 fields keep two earlier coordinate pairs next to the current ones.
		/// All are int and independent.
		/// </summary>
		public int ply_nor_skill_x, ply_nor_skill_y, ply_nor_skill_x_old, ply_nor_skill_y_old, ply_nor_skill_x_old2, ply_nor_skill_y_old2, ply_nor_skill_add_x, ply_nor_skill_add_y, ply_nor_skill_talk_id;
		public int ply_hit_mv_cnt;
		public int nuru_vec;
		/// <summary>
		/// nuru_xw and nuru_yw are short, while nuru_vec is int.
		/// </summary>
		public short nuru_xw,nuru_yw;
		public int now_worp_hit;
		/// <summary>
		/// mapNumDsp and plaNumDsp are short, while mapNum and plaNum are int. Copying needs a
		/// cast, and a number above 32767 wraps, for example 40000 becomes -25536.
		/// </summary>
		public short mapNumDsp;
		public short plaNumDsp;
		public short null_parts_map_num;

		public short magSelFlg;

		public short scr_move_flg,scr_sel_idx;
		/// <summary>
		/// The Sub positions are int like worpPosX, but worpMukiSub is short while worpMuki is
		/// sbyte.
		/// </summary>
		public int worpPosXSub,worpPosYSub;
		public short worpMukiSub,now_chr_worp_flg,now_hit_worp_idx,hit_worp_idx_cancel,now_hit_chr_num;
		public short chr_disp_off_x,chr_disp_off_y;
		public short last_sepa_cnt,hpAdd,gchr_up_disp_cnt,egg_mon_make_flg;

		// ミニマップ
		public short mini_map_zoom,mini_map_put_w,mini_map_put_h;
		public short mini_map_png_act,mini_map_png_px,mini_map_png_py,mini_map_png_w,mini_map_png_h,mini_map_png_siz;
		public short mini_map_obj_act,mini_map_obj_px,mini_map_obj_py;

		public short msg_next_lock,eve_mag_chr,door_op_msg_wait,snd_wait_cnt;
		public short scr_eve_move_suikomi_eve,scr_eve_move_suikomi_chr;
		public short map_floor_num_flo,map_floor_num_nam,map_floor_num_typ,map_floor_num_idx;
		public short memo_dialog_mode,jouhou_act;
		public short scr_go_pause_mode,scr_go_pause_kill;

		public short ship_chr_idx,ship_chk_hit,ship_exit_x,ship_exit_y,ship_ori_x,ship_ori_y,ship_ori_idx;
		public short bomb_chr_idx,bom_throw_ofs,bom_act_num,bom_act_pha,bom_act_time_out,bom_act_ach_cnt,bom_act_ach_max;
		public short chr_make_pos_typ;

		/// <summary>
		/// Every field on these three lines is sbyte and starts at 0, so each flag lies in -128 to
		/// 127.
		/// </summary>
		public sbyte worpMuki2,worpWalkOld,spc_key_on,move_add_lock,move_add_muki,separate_flg,map_png_num,first_suberi_flg;
		public sbyte not_worp_dialog_flg,mst_lok_fall,play_lock_cnt,plyDth,chr_ind_muki,mapEV_clr_cansel,spd_mul,gchr_main_sub_flg;
		public sbyte dashAtk,spCnt,spFlg,hpCnt,msg_qsv_set,kaiwa_add_idx,map_stop_no,map_scroll_hosei_flg;

		public short chr_mov_num_sub,chr_mov_x,chr_mov_y;
		public short scr_msg_bom_tim,scr_msg_bom_x,scr_msg_bom_y;
		public short scr_msg_efeAge_act,scr_msg_efeAge_idx,scr_msg_efeAge_cnt,scr_msg_efeAge_x,scr_msg_efeAge_y;
		public short scr_mag_act;

		public int ply_efe_num,ply_efe_cnt,ply_efe_dis;
		public sbyte ply_efe_vec,ply_efe_level,ply_rec_moreCnt;
		public int chr_eve_num,chr_eve_num_sub;
		public short chr_eve_pos_x,chr_eve_pos_y,chr_eve_fal_siz;
		public int inhala_dis;
		public sbyte town_in_flg,ply_fal_flg,ply_acc_flg,ply_plt_cnt,ply_plt_efe;
		public int efe_ptn_idx;
		/// <summary>
		/// The action fields are int, while ply_act_ach_cnt on its own line is sbyte. That count
		/// wraps past 127, but ply_act_ach_max does not.
		/// </summary>
		public int ply_act_flg,ply_act_num,old_ply_act_num,ply_act_time_out;
		public short ply_now_x,ply_now_y;
		public sbyte ply_act_ach_cnt;
		public int ply_act_ach_max;
		public int next_magic_flg,not_mag_cnt,select_cnt,ply_up_cnt;
		public sbyte mst_eve_cnt,mst_eve_suc;
		public int ply_srp_cnt,ply_sub_srp_cnt,ply_wit_cnt,ply_hit_mst,ply_sub_jmp_flg_wait;
		/// <summary>
		/// Ten sbyte fields share this declaration. ply_jmp_cnt and ply_ara_cnt, like the other
		/// counters here, wrap from 127 to -128.
		/// </summary>
		public sbyte ply_sub_jmp_flg,ply_sub_mov_flg,ply_sub_jmp_vec,ply_chg_flg,ply_ent_flg,ply_srp_flg,ply_sub_srp_flg,ply_ara_cnt,ply_jmp_cnt,ply_buf_chk;

		/// <summary>
		/// Start and max indices here are short, while flo_start_idx on the next line is int.
		/// </summary>
		public short mst_idx_sta,mst_idx_max,brk_idx_sta,brk_idx_max;
		public int flo_start_idx;
		public short flo_idx_max;
		public sbyte flo_ply_sub_flg,lif_idx_max,lif_thw_flg,sikake_idx_max;
		public short put_uin_num;
		public int hako_nose_cnt;
		/// <summary>
		/// All three are short and start at 0.
		/// </summary>
		public short bosWarItemGetNum,bosWarItemGetTim,bosWarItemGetTimMax;
		public short atrWlkStiStart,chgWlkCnt;
		/// <summary>
		/// The last four lines hold int fields, all starting at 0.
		/// </summary>
		public int atrCnt_hedge_hit,atrCnt_L_hit,atrCnt_blk_hit;
		public int draw_chr_zoom,draw_chr_zoom_idx,draw_chr_zoom_idx_sub;
		public int draw_fall_line;
		public int map_hit_umi;
	}
}
