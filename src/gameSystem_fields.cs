// gameSystem の作業領域（フィールド）。型・次元・大きさは使っているところから決めた。
// shared_data / gameLibWork / gameWork は new gameSystem() のときに作る（game_sys_init がすぐ使う）。
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class gameSystem {
	// 描画リクエストの数（req_ の配列の大きさ）
	public const int REQ_MAX = 4096;

	// 共有ワーク・ゲームライブラリ
	private SHARED_DATA shared_data = new SHARED_DATA();
	/// <summary>
	/// news_window_ctrl draws through this instance instead of taking a GameLib argument.
	/// </summary>
	public GameLib gameLibWork = new GameLib();
	public GameWork gameWork = new GameWork();

	// 言語・画面
	public static bool japan = Application.systemLanguage == SystemLanguage.Japanese;
	/// <summary>
	/// The 960 by 640 defaults are the same area world_map_show clears with fillRectRGB and the
	/// starting clip rectangle in clip_w and clip_h.
	/// </summary>
	public int screen_width = 960;
	public int screen_height = 640;
	public int screen_ofx;
	public int disp_size_ofs;
	public int disp_width = 960;
	public int disp_height = 640;
	public int sys_width;
	public int sys_height;
	public int SysScreenSizeX;
	public int SysScreenSizeY;
	public bool _disp_turn_flg;
	public float canvas_scale = 1f;
	public float canvas_rotate;
	public float view_x;
	public float view_y;
	public float view_scale = 1f;
	public int touch_offwidth;
	public int touch_offheight;
	public int touch_screen_width;
	public int touch_screen_height;
	/// <summary>
	/// Both start at -9999, far outside the 960 by 640 screen.
	/// </summary>
	public int calac_key_x = -9999;
	public int calac_key_y = -9999;
	public int not_render_flg;
	public int map_img_set_flg;
	public int back_draw_cnt;
	public int ios_flg;
	public string model_name;
	public string ver_str = string.Empty;

	// カメラ・描画リクエスト
	public Camera camera;
	public int cam_layer;
	public int end_cam_layer;
	/// <summary>
	/// Every layer's entry starts at 1f.
	/// </summary>
	public float[] layer_zoom = new float[]{1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f,1f};
	public int zoom_normal_flg;
	public int zoom_warning_up;
	public int zoom_warning_down;
	public GameObject gcam;
	public GameObject gobj2d;
	public Texture2D[] tex_tbl = new Texture2D[200];
	/// <summary>
	/// req_cnt goes with the per-request arrays below, each REQ_MAX long; req_vert, req_uv and
	/// req_col give each request its own four-entry array, built by req_tbl_make.
	/// </summary>
	public int req_cnt;
	public int[] req_tno = new int[REQ_MAX];
	public int[] req_vcnt = new int[REQ_MAX];
	public int[] req_flg = new int[REQ_MAX];
	/// <summary>
	/// These initializers can call req_tbl_make only because it is static; C# field initializers
	/// cannot call instance methods.
	/// </summary>
	public Vector3[][] req_vert = req_tbl_make<Vector3>();
	public Vector2[][] req_uv = req_tbl_make<Vector2>();
	public Color[][] req_col = req_tbl_make<Color>();
	public Color req_col2 = new Color(1f, 1f, 1f, 1f);
	public int g3d_req_cnt;
	public float draw_ofx;
	public float draw_ofy;
	public float draw_pofs;
	public float pofs;
	public int draw_pos_bai_flg;
	public int draw_cut_bai_flg;
	public int clip_x;
	public int clip_y;
	public int clip_w = 960;
	public int clip_h = 640;
	public bool clip_enable_flg;
	/// <summary>
	/// Sixteen saved clip rectangles of four ints each, with save_clip_idx as the position among
	/// them.
	/// </summary>
	public int[][] save_clip = int_tbl_make(16, 4);
	public int save_clip_idx;

	// 文字
	public Font tex_font_res;
	int[][] tex_font_tbl_work;
	// 文字ごとに 8 個（tex_font_str の文字数だけ、はじめて使うときに作る）
	public int[][] tex_font_tbl {
		// The table is built on first read, one eight-int row per character of tex_font_str, so
		// tex_font_str must be set by then; later reads return the same array, and setting
		// tex_font_tbl_work back to null makes the next read rebuild it zeroed.
		get {
			if (tex_font_tbl_work == null) {
				tex_font_tbl_work = int_tbl_make(tex_font_str.Length, 8);
			}
			return tex_font_tbl_work;
		}
	}
	public int tex_font_st;
	public int tex_font_ed;
	public int font_render_flg;
	public int font_size = 24;
	public int fonty;
	public bool bold_flg;
	public int bold_type;
	public int bold_col;
	private Dictionary<int, FontStrReqPos> font_str_req_dict = new Dictionary<int, FontStrReqPos>();
	public Dictionary<int, string> dynamic_font_tex_dict = new Dictionary<int, string>();

	// キー・タッチ
	public static int touch_mode;
	/// <summary>
	/// All per-key tables are sized by KEY_ALL_WORK_IDX, so that constant bounds every index into
	/// them.
	/// </summary>
	public long[,] sys_button_key = new long[KEY_ALL_WORK_IDX, 15];
	public int[,,] sys_button_set_move = new int[KEY_ALL_WORK_IDX, 3, 2];
	public int[] sys_button_set_idx = new int[KEY_ALL_WORK_IDX];
	public int[,] sys_key_ana = new int[KEY_ALL_WORK_IDX, 2];
	public int[] sys_key_proc = new int[KEY_ALL_WORK_IDX];
	public int[] sys_key_draw_proc = new int[KEY_ALL_WORK_IDX];
	public int[] sys_req_release_req = new int[KEY_ALL_WORK_IDX];
	public long[] sys_on_key_buff = new long[2];
	public long[] sys_off_key_buff = new long[2];
	public long[] last_sys_key_buff = new long[2];
	public long sys_key_buff_idx;
	public long in_key_work;
	public long out_key_work;
	public long end_off_key;
	public int key_up_down_flg;
	public int key_reset_buff_idx;
	public int key_ctrl_move_flg;
	public long old_key;
	public long global_joy;
	public long global_trg;
	public long menuKeyTrg;
	public long backKeyTrg;
	public long backKeyChk;
	public int back_enable_flg;
	public int sys_key_req_num;
	public int sys_key_req_tag;
	public int sys_key_flg;
	public int sys_key_wait;
	public int sys_key_clr_time;
	public int sys_key_old_cnt;
	public int sys_key_old_cnt_w;
	public int sys_key_spd_x;
	public int sys_key_spd_y;
	public int sys_move_key_timer;
	public int sys_menu_csr_select;
	public int sys_menu_csr_select_idx;
	public int sys_menu_csr_add_x;
	public int sys_menu_csr_add_y;
	public int sys_menu_csr_add_x_old;
	public int sys_menu_csr_add_y_old;
	public int[,] sys_buton_old_posi = new int[TOUCH_CTRL_MAX, 3];
	public long[,] touch_posi_work = new long[TOUCH_CTRL_MAX, 5];
	public int[,,] sys_touch_on_buff = new int[2, SYS_TOUCH_MAX, 3];
	public int[] sys_touch_on_cnt = new int[2];
	public int[] sys_touch_off_cnt = new int[2];
	public int sys_touch_swap;
	public int sys_touch_now_idx;
	public int touch_time;
	public int[] touch_pos_x = new int[3];
	public int[] touch_pos_y = new int[3];
	public int[] last_touch_pos_x = new int[3];
	public int[] last_touch_pos_y = new int[3];
	public int[] old_mv_x = new int[3];
	public int[] old_mv_y = new int[3];
	public int[] old_mv_x2 = new int[3];
	public int[] old_mv_y2 = new int[3];
	public int[] key_newx = new int[10];
	public int[] key_newy = new int[10];
	public int[] key_newidx = new int[10];
	public int[] key_flgp = new int[10];
	public int last_mv_x;
	public int last_mv_y;
	public int last_mv_timer;
	public int old_ev_time;
	public int[] flick_start_x = new int[4];
	public int[] flick_start_y = new int[4];
	public int[] flick_time = new int[4];
	public int flick_end_flg;
	public int pinch_flg;
	public float pinch_dist;
	/// <summary>
	/// pinch_old_dist starts at 9999f instead of 0.
	/// </summary>
	public float pinch_old_dist = 9999f;
	public int sensor_data_in;
	public KATAMUKI _sys_katamuki = new KATAMUKI();
	public KATAMUKI _sys_now_katamuki = new KATAMUKI();
	public KATAMUKI_KEY _katamuki_key_work = new KATAMUKI_KEY();
	public long real_ana_key;
	public long real_ana_key_old;
	public long yx_return_key;
	public int trb_button_ret;
	public int map_trb_button_ret;
	public int not_game_pad_time;
	/// <summary>
	/// Being static, disable_key_flg and disable_key_flg_old hold one value shared by every
	/// gameSystem instance, and a new instance does not reset them.
	/// </summary>
	public static int disable_key_flg;
	public static int disable_key_flg_old;
	/// <summary>
	/// The 8 rows are the ring spc_key_chk and spc_key_set wrap at (w &gt;= 8 goes back to 0), and
	/// the 6 columns are the indices 0 to 5 they read and write; resizing the rows means changing
	/// that wrap test too.
	/// </summary>
	public long[][] spc_key_buff = long_tbl_make(8, 6);
	/// <summary>
	/// spc_key_st is the read slot and spc_key_ed the next write slot; they are equal when the ring
	/// is empty, and a fresh entry from spc_key_set leaves them at 0 and 1.
	/// </summary>
	public int spc_key_st;
	public int spc_key_ed;
	public int mag_trg_flg;
	public int mag_trg_cnt;
	public int old_select_out_flg;
	public int player_move_flg;
	public int player_old_mov;
	public static int save_st_select_key;
	public int save_st_select_key_timer;
	public int st_select_key;
	public int clear_save_button;

	// タグキー（カーソル）
	public int[][] check_key_dim_tbl = new int[10][];
	public int check_key_dim_x;
	public int check_key_dim_y;
	public int check_key_dim_x_max;
	public int check_key_dim_y_max;
	public int check_key_dim_sx;
	public int check_key_dim_sy;
	public int check_key_dim_min_x;
	public int check_key_dim_min_y;
	public int check_key_dim_min_idx;
	public int check_dim_key_csr_x;
	public int check_dim_key_csr_y;
	public int check_dim_key_csr_num;
	public int check_dim_key_csr_num_chg_wait;
	public int dim_key_flg;
	public int tag_typ_flg;

	// iCade
	public bool icade_active;
	public bool[] icade_button_selected = new bool[KEY_DIR_0];
	public short[] icade_button_type = new short[KEY_DIR_0];
	/// <summary>
	/// The -1 starts on the iCade fields mark that no button type, button number or option button
	/// has been picked.
	/// </summary>
	public int icade_button_type_now = -1;
	public sbyte[] icade_joy_act = new sbyte[KEY_DIR_0];
	public sbyte[] icade_joy_act_chk = new sbyte[KEY_DIR_0];
	public sbyte[] icade_joy_data_idx = new sbyte[KEY_DIR_0];
	public long icade_joy_mem;
	public int icade_btn_num = -1;
	public int icade_btn_num_trg = -1;
	public int icade_btn_on_cnt;
	public int icade_cur_loop_typ;
	public int icade_cur_snd_ok = 1;
	public int icade_not_flip_flg;
	public int icade_opt_chg_btn = -1;
	public int icade_opt_chg_num;
	public int icade_page_over;
	public int icade_page_over_x;
	public int icade_page_over_y;
	public bool code_escape_on;
	public bool code_menu_on;
	public int xplay_flg;
	public int xplay_chk_cnt;

	// 課金・ダウンロード・ファイル
	public int kakin_req_flg;
	public int kakin_ans_flg;
	public int kakin_cancel_flg;
	public int kakin_key_flg;
	public int kakin_key_flg_old;
	public int first_kakin_phase;
	public int next_point_chk;
	public int next_point_chk_draw;
	public int storage_mode;
	public string sdcard_path;
	public string mem_path = string.Empty;
	public string dl_fname = string.Empty;
	public System.IO.FileStream fileStm1;
	public System.IO.FileStream fileStm2;
	public int PlayerPrefs_flg;
	public int not_flash_save;
	public int coroutine_make_flg;
	public int coroutine_make_flg_req = -1;
	public int coroutine_pha;
	/// <summary>
	/// These sizes follow sub_download_file_tbl, a static table set up before any instance field
	/// initializer runs.
	/// </summary>
	public short[] data_download_tbl = new short[sub_download_file_tbl.Length];
	public int data_download_idx;
	public int data_download_max;
	public int[] data_download_sub_idx = new int[sub_download_file_tbl.Length];
	public int[] data_download_sub_max = new int[sub_download_file_tbl.Length];
	/// <summary>
	/// The second dimension is the largest entry of sub_download_file_tbl: a table of {3, 7, 2}
	/// gives a 3 by 7 array.
	/// </summary>
	public short[,] data_download_sub_tbl = new short[sub_download_file_tbl.Length, int_tbl_max(sub_download_file_tbl)];
	public int data_download_end_flg;
	public int data_download_progress;
	public int data_download_progress_add;
	public int data_download_retry_cnt;
	public sbyte[] file_cash_buff;
	public int[] file_cash_buff_size = new int[1];
	public string[] keep_read_tex_name = new string[200];
	public int[] img_load_type = new int[256];

	// 3D オブジェクト・エフェクト（番号は GSYS.cobj_data_obj と同じ 153 個）
	public int[] cobj_ani_type = new int[153];
	public int[] cobj_ani_tim = new int[153];
	public int[] cobj_ani_st = new int[153];
	public int[] cobj_ani_ed = new int[153];
	public int[] cobj_ani_stop = new int[153];
	public bool[] cobj_ani_loop_flg = new bool[153];
	public bool[] cobj_data_del_flg = new bool[153];
	/// <summary>
	/// cobj_tex_del_flg has 200 entries, like tex_tbl and keep_read_tex_name, not the 153 of the
	/// object arrays around it.
	/// </summary>
	public bool[] cobj_tex_del_flg = new bool[200];
	public int req_efe_idx;
	public float req_efe_size = 1f;
	public float req_efe_speed = 1f;
	public bool[] cam_flush_flg = new bool[3];
	public Color[] cam_flush_col = new Color[3];
	public int[] cam_flush_num = new int[3];
	public int[] cam_flush_tim = new int[3];
	public bool cam_shake_flg;
	public int cam_shake_time;
	public int cam_shake_set_id = -1;
	public int[] efe_buff_data_efe_file_no = new int[100];
	public int[] efe_buff_data_mk_wait = new int[100];
	public float[] efe_buff_data_size = new float[100];
	public int[] efe_buff_data_mode = new int[100];
	public Vector3[] efe_buff_hatudou_pos = new Vector3[100];
	public Vector3[] efe_buff_target_pos = new Vector3[100];
	public int keep_efe_idx;
	public int keep_img_no = -1;
	public int btl_status_draw_stop;
	public int battle_auto_trg;
	public short[] btl_chr_move_x2 = new short[12];
	public short[] btl_chr_move_y2 = new short[12];

	// メニュー・その他のワーク
	private Delegate[][] menu_func_tbl = new Delegate[16][];
	public static int delegate_idx;
	public static int menu_stat_img_set_flg;

	// 描画リクエストの共有バッファ（app_mem_init が中の配列を作る）
	public static short[][] img_req_data = new short[100][];
	public static short[][] si_req_data = new short[64][];
	public static short[][] li_req_data = new short[100][];
	public static short[][] en_req_data = new short[90][];
	public static short[][] li_chk_buff = new short[90][];
	public static short[][] li_other_data = new short[90][];
	public static short[][] req_chk_buff = new short[100][];
	public static sbyte[][] efe_ani_cnt = new sbyte[100][];
	public static sbyte[][] efe_ani_idx = new sbyte[100][];
	public int sel_ctrl_exec;
	public int opt_dialog_flg;
	public int opt_old_csr_idx;
	public int opt_old_csr_sta;
	public int movie_loop_cnt;
	public long game_q_save_flg;
	public long game_q_save_wait;
	public int game_q_save_data;
	public long game_synch_timer;
	public long game_synch_timer_old;
	public int vib_set_on;
	public int vib_off_time;
	public int mini_map_posi = -1;
	public int mini_map_posi_w = -1;
	public int mini_map_wait;
	public int kumo_stop;
	public int map_name_pos_y;
	public int cock_draw_alpha;
	public int code_trophy_num;
	public int warp_chk_flg;
	public int move_time_cnter;
	public int move_time_cnter_w;
	/// <summary>
	/// gchr_ptn_ctrl_work holds exactly one control object.
	/// </summary>
	private GCHR_PTN_CTRL[] gchr_ptn_ctrl_work = { new GCHR_PTN_CTRL() };
	/// <summary>
	/// Nothing is allocated here; cobweb_ctrl_make writes into cobweb_ctrl_work[cobweb_ctrl_cnt]
	/// for each data entry, so this array and its elements must exist, with room for every area of
	/// a map, before cobweb_init runs.
	/// </summary>
	private COBWEB_CTRL[] cobweb_ctrl_work;
	/// <summary>
	/// cobweb_ctrl_cnt is the number of web areas in use; at 0, cobweb_ctrl, cobweb_reset and the
	/// position lookups do nothing or return null.
	/// </summary>
	public int cobweb_ctrl_cnt;
	/// <summary>
	/// cobweb_init only releases the per-area tile arrays while cobweb_tcb_buff is not null, and
	/// cobweb_ctrl_make sets it once tiles are built.
	/// </summary>
	public sbyte[] cobweb_tcb_buff;
	/// <summary>
	/// cobweb_mag_lock holds the tile found by the latest cobweb_chr_chk or cobweb_speed_down_chk;
	/// cobweb_mag_chk will not clear that tile.
	/// </summary>
	private COBWEB_TCB cobweb_mag_lock;
	public int search_fixpi;
	public int img_alpha_level;
	public int img_hanten_mode;
	public int img_kaiten_ang;
	public int img_scale_level = 100;
	public int now_buff_no = -1;
	public int now_sstd;
	public int oku_flg;
	public int tenmetu_draw_flg;
	public bool roll_bun_data_flg;
	public bool non_draw_flg;
	public int pmx = 1;
	public int pmy = 1;
	public int ply_rol_len;
	public int ply_rol_bun;
	public int ply_mov_len;
	public int mov_samx;
	public int mov_samy;
	public string nums = string.Empty;

	// The three condition tables of the event script (opcodes 06/07/08 index them by op - 6): the
	// header size of a block and the make mode scr_action_chk_sub walks it in. Table 0: characters,
	// gchr_Chara's 13-byte header, every block recorded into the make lists (mode 1); table 1:
	// events, the marker and the act number, found one by one from scr_hensu[2] (mode 2); table 2:
	// messages, the marker and a label reference, the first block that holds (mode 0).
	public int[] tbl_make_base = { 13, 2, 3 };
	/// <summary>
	/// tbl_make_makFlg runs in step with tbl_make_base: both are indexed by the same op - 6, so
	/// they must keep three entries each in the same order.
	/// </summary>
	public int[] tbl_make_makFlg = { 1, 2, 0 };

	/// <summary>
	/// Each of the REQ_MAX rows gets its own four-element array of default values, so rows never
	/// share storage.
	/// </summary>
	static T[][] req_tbl_make<T>() {
		T[][] tbl = new T[REQ_MAX][];
		for (int i = 0; i < REQ_MAX; i++) {
			tbl[i] = new T[4];
		}
		return tbl;
	}

	/// <summary>
	/// The maximum starts at 0, so an empty or all-negative table gives 0, and
	/// data_download_sub_tbl then has a zero-length second dimension.
	/// </summary>
	static int int_tbl_max(int[] tbl) {
		int max = 0;
		for (int i = 0; i < tbl.Length; i++) {
			if (tbl[i] > max) {
				max = tbl[i];
			}
		}
		return max;
	}

	/// <summary>
	/// Builds an n by m jagged table, each row allocated separately and zero-filled; save_clip and
	/// tex_font_tbl use it.
	/// </summary>
	static int[][] int_tbl_make(int n, int m) {
		int[][] tbl = new int[n][];
		for (int i = 0; i < n; i++) {
			tbl[i] = new int[m];
		}
		return tbl;
	}

	/// <summary>
	/// This is the long version of int_tbl_make; spc_key_buff uses it for its 8 rows of 6.
	/// </summary>
	static long[][] long_tbl_make(int n, int m) {
		long[][] tbl = new long[n][];
		for (int i = 0; i < n; i++) {
			tbl[i] = new long[m];
		}
		return tbl;
	}
}
