// ゲームデータテーブル その3（gameSystem_fields.cs で型だけだった表の中身）
// 数と番号の決め方は gameSystem_data_tbl.cs の先頭を参照（キャラ 8 人、マップ 0 フィールド 1 町、
// アイテム 0-333、スキル 0-276、モンスター 0-159）。
// スプライトのパターン表 *_ptn は {x, y, w, h} を 4 つずつ（java_image_ptn_set_file が all_ptn の
// ptnIdx 番から並べる）。絵は空の仮画像なので、どのパターンも左上 (0,0) の枠。
using System;
using UnityEngine;

public partial class gameSystem {

	// キャラのパターン。draw_chr / draw_chr_alpha は 6 つずつ {x, y, w, h, 基準x, 基準y}、
	// draw_chr_sub_sub / get_chr_ptn_width は 4 つずつ半分の単位 {x, y, w, h} で読む。
	// どちらで読んでも形になるよう全部 16（6 つ読み：16x16 の枠、4 つ読み：32x32 の枠）。
	// 6 つ読みで 512 パターン（影 281-282、飛空艇 96-97 などを含む）、4 つ読みで 768（433 を含む）。
	public readonly short[] chr_ptn = short_fill(512 * 6, 16);

	// ヘルプ（見出し 8 つ、各ページ 14 行以上：スクロールの上限が (行数-14)*24 のため）
	// 行頭の記号：#nnn 絵、$n$ X ずらし、@d 色（0-3）、* 中央寄せ
	public readonly string[][] help = {
		help_page("*基本操作", "", "画面をタップすると決定します。", "メニューを開くと道具や装備を使えます。", "@1キャンセルで前の画面に戻ります。"),
		help_page("*移動", "", "行きたい方向をタッチして歩きます。", "町の出口からフィールドへ出られます。", "@1地図から行ったことのある町へ移動できます。"),
		help_page("*戦闘", "", "フィールドを歩くと魔物に出会います。", "コマンドを選んで戦います。", "@2全員が倒れるとゲームオーバーです。"),
		help_page("*スキル", "", "スキルはEPを使います。", "属性のランクが上がると覚えます。", "@1ランクは戦闘で上がります。"),
		help_page("*アイテム", "", "薬草でHPが回復します。", "エーテルでEPが回復します。", "@1大事な物は使ってもなくなりません。"),
		help_page("*装備", "", "武器で攻撃力、防具で防御力が上がります。", "装飾品は特別な力を持ちます。", "@1装備はメニューで変えられます。"),
		help_page("*町とお店", "", "お店で道具や装備を買えます。", "いらない物は売ることができます。", "@1宿屋で休むと全回復します。"),
		help_page("*セーブ", "", "メニューからいつでもセーブできます。", "タイトルからロードで続きを遊べます。", "@2セーブ中は電源を切らないでください。"),
	};

	/// <summary>
	/// The English pages follow the Japanese help page for page, eight pages each. Every call
	/// passes five lines, and help_page pads them to 14 entries, so the scroll limit is (14 - 14) *
	/// 24 = 0.
	/// </summary>
	public readonly string[][] e_help = {
		help_page("*Basic Controls", "", "Tap the screen to confirm.", "Open the menu to use items and equipment.", "@1Cancel returns to the previous screen."),
		help_page("*Moving", "", "Touch the direction you want to walk.", "Leave town through its exit to reach the field.", "@1The map takes you to towns you have visited."),
		help_page("*Battle", "", "Monsters appear as you walk the field.", "Choose commands to fight.", "@2If everyone falls, the game is over."),
		help_page("*Skills", "", "Skills use EP.", "They are learned as element ranks go up.", "@1Ranks go up in battle."),
		help_page("*Items", "", "Herbs restore HP.", "Ethers restore EP.", "@1Key items are not used up."),
		help_page("*Equipment", "", "Weapons raise attack, armour raises defence.", "Accessories have special powers.", "@1Change equipment from the menu."),
		help_page("*Towns and Shops", "", "Shops sell items and equipment.", "You can sell what you do not need.", "@1Rest at the inn to recover fully."),
		help_page("*Saving", "", "Save from the menu at any time.", "Load from the title to continue.", "@2Do not turn off the power while saving."),
	};

	/// <summary>
	/// These are the eight page headings in the same order as help, written without the leading *
	/// centring mark.
	/// </summary>
	public readonly string[] help_head = {
		"基本操作", "移動", "戦闘", "スキル", "アイテム", "装備", "町とお店", "セーブ",
	};

	/// <summary>
	/// These are the English headings, in the same order and with the same count as help_head and
	/// e_help.
	/// </summary>
	public readonly string[] e_help_head = {
		"Basic Controls", "Moving", "Battle", "Skills", "Items", "Equipment", "Towns and Shops", "Saving",
	};

	// 最初の仲間 {レベル(0 が Lv1), 属性1(0-2), 属性2, 属性3, 武器, 防具, 装飾品, 覚えているスキル x7}（-1 なし）
	public readonly int[][] ini_ply_data = {
		new int[]{0, 0, -1, -1, 70, 190, -1, 0, 1, -1, -1, -1, -1, -1},	// 0
		new int[]{0, 1, -1, -1, 71, 190, -1, 0, 2, -1, -1, -1, -1, -1},	// 1
		new int[]{0, 2, -1, -1, 70, 190, -1, 0, 3, -1, -1, -1, -1, -1},	// 2
		new int[]{0, 0, -1, -1, 71, 190, -1, 0, -1, -1, -1, -1, -1, -1},	// 3
		new int[]{0, 1, -1, -1, 70, 190, -1, 0, -1, -1, -1, -1, -1, -1},	// 4
		new int[]{0, 2, -1, -1, 71, 190, -1, 0, -1, -1, -1, -1, -1, -1},	// 5
		new int[]{0, 0, -1, -1, 70, 190, -1, 0, -1, -1, -1, -1, -1, -1},	// 6
		new int[]{0, 1, -1, -1, 71, 190, -1, 0, -1, -1, -1, -1, -1, -1},	// 7
	};

	// 最初の属性ランク [キャラ][属性 0-2]（ply_next_skill_lv の番号）
	public readonly int[][] ini_zoku_data = {
		new int[]{0, 0, 0}, new int[]{0, 0, 0}, new int[]{0, 0, 0}, new int[]{0, 0, 0},
		new int[]{0, 0, 0}, new int[]{0, 0, 0}, new int[]{0, 0, 0}, new int[]{0, 0, 0},
	};

	// 次のレベルまでの経験値 [レベル 0-98]（98 が最後）
	public readonly int[] ply_next_lv = {
		10, 30, 60, 100, 150, 210, 280, 360, 450, 550, 660, 780,
		910, 1050, 1200, 1360, 1530, 1710, 1900, 2100, 2310, 2530, 2760, 3000,
		3250, 3510, 3780, 4060, 4350, 4650, 4960, 5280, 5610, 5950, 6300, 6660,
		7030, 7410, 7800, 8200, 8610, 9030, 9460, 9900, 10350, 10810, 11280, 11760,
		12250, 12750, 13260, 13780, 14310, 14850, 15400, 15960, 16530, 17110, 17700, 18300,
		18910, 19530, 20160, 20800, 21450, 22110, 22780, 23460, 24150, 24850, 25560, 26280,
		27010, 27750, 28500, 29260, 30030, 30810, 31600, 32400, 33210, 34030, 34860, 35700,
		36550, 37410, 38280, 39160, 40050, 40950, 41860, 42780, 43710, 44650, 45600, 46560,
		47530, 48510, 49500,
	};

	// 次の属性ランクまでのスキルポイント [ランク 0-98]
	public readonly short[] ply_next_skill_lv = {
		5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55, 60, 65, 70, 75, 80, 85, 90, 95, 100,
		105, 110, 115, 120, 125, 130, 135, 140, 145, 150, 155, 160, 165, 170, 175, 180, 185, 190, 195, 200,
		205, 210, 215, 220, 225, 230, 235, 240, 245, 250, 255, 260, 265, 270, 275, 280, 285, 290, 295, 300,
		305, 310, 315, 320, 325, 330, 335, 340, 345, 350, 355, 360, 365, 370, 375, 380, 385, 390, 395, 400,
		405, 410, 415, 420, 425, 430, 435, 440, 445, 450, 455, 460, 465, 470, 475, 480, 485, 490, 495,
	};

	// 能力の伸び [キャラ][HP, EP, 攻撃, 防御, 知力, 素早さ] → lvup_par_tbl の番号（0-4）
	public readonly int[][] chr_up_rank = {
		new int[]{2, 2, 2, 2, 2, 2},	// 0
		new int[]{3, 1, 3, 2, 1, 2},	// 1
		new int[]{1, 3, 1, 1, 3, 2},	// 2
		new int[]{2, 2, 2, 3, 1, 1},	// 3
		new int[]{1, 2, 2, 1, 2, 4},	// 4
		new int[]{4, 0, 3, 3, 0, 1},	// 5
		new int[]{1, 4, 1, 1, 4, 2},	// 6
		new int[]{2, 2, 3, 2, 2, 3},	// 7
	};

	// 能力の補正 [キャラ][HP, EP, 攻撃, 防御, 知力, 素早さ]
	public readonly int[][] chr_stat_hosei = {
		new int[]{0, 0, 0, 0, 0, 0}, new int[]{0, 0, 0, 0, 0, 0}, new int[]{0, 0, 0, 0, 0, 0}, new int[]{0, 0, 0, 0, 0, 0},
		new int[]{0, 0, 0, 0, 0, 0}, new int[]{0, 0, 0, 0, 0, 0}, new int[]{0, 0, 0, 0, 0, 0}, new int[]{0, 0, 0, 0, 0, 0},
	};

	// 戦闘でのキャラの最初のアニメ番号 [キャラ]
	public readonly int[] btl_ptn_start = {
		0, 0, 0, 0, 0, 0, 0, 0,
	};

	// 戦闘の味方の位置 [並び][x, y, z, 回転x, 回転y, 回転z]（人数で x を pos_adj だけずらす）
	public readonly short[,] btl_chr_pos_dat_sub = {
		{-2, 0, 3, 0, 180, 0},
		{-1, 0, 3, 0, 180, 0},
		{0, 0, 3, 0, 180, 0},
		{1, 0, 3, 0, 180, 0},
		{2, 0, 3, 0, 180, 0},
		{3, 0, 3, 0, 180, 0},
	};

	// 地図の町の印 [world_point_tbl の 2 列目] → パターン番号
	public readonly int[] point_col_tb = {
		200, 201, 202, 203,
	};

	// 移動できる町 [map_bit_tbl の行] → world_point_tbl の番号
	public readonly int[] mini_map_town_point = {
		0,
	};

	// マップの属性ファイルとパーツ画像 [ファイル番号][0:属性 1:パーツ(画像50) 2:パーツ(画像51)]
	public readonly string[][] map_atr_file_table = {
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 0 フィールド
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 1 町
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 2
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 3
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 4
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 5
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 6
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 7
		new string[]{"map/atr01", "map/parts01", "map/parts01"},	// 8 物語の後
	};

	// 階の表示の差し替え [map_floor_num_sp_tbl の番号][{階, 名前}...]（99 で終わり）
	public readonly short[][][] map_floor_num_sp_data = {
		new short[][]{ new short[]{99, 0} },	// 0
	};

	// イベント [番号][{イベント番号, 条件...}]（-1 で終わり）。番号はマップ（0-1、scr_hensu[299]・[1090]）と
	// 情報（jouhou_check が 1-10 を調べる）で、0-10 の 11 行
	public readonly short[][][] eve_field_map_tbl = {
		new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} },
		new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} },
		new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} }, new short[][]{ new short[]{-1} },
	};

	// 名前ウィンドウの色 [キャラ 0-9、10 はそのほか]
	public readonly int[] chr_name_col = {
		0xFFFFFF, 0xFFD800, 0x5DEAA9, 0x4BECFF, 0xFF9090, 0xFFC864, 0xC0A0FF, 0xA0FF60,
		0xFFFFFF, 0xFFFFFF, 0xFFFFFF,
	};

	// 色番号 → 色（画面のフラッシュ、プロローグの文字）：0 白 1 黒 2 赤 3 青 4 緑 5 黄 6 水色 7 紫 8 灰 9 白
	public readonly int[] col_tbl = {
		0xFFFFFF, 0x000000, 0xFF0000, 0x0000FF, 0x00FF00, 0xFFFF00, 0x00FFFF, 0xFF00FF, 0x808080, 0xFFFFFF,
	};

	// 闘技場の相手 [カップ*12 + 難易度*4 + 回戦]（カップ 4 つ、難易度 3 つ、4 回戦）
	public readonly string[] tougijyou_emy_grp_name = {
		"スライム組", "コウモリ組", "オオカミ組", "ゴブリン組", "コウモリ組", "オオカミ組", "ゴブリン組", "毒ガエル組", "オオカミ組", "ゴブリン組", "毒ガエル組", "ガイコツ組",	// 0
		"コウモリ組", "オオカミ組", "ゴブリン組", "毒ガエル組", "オオカミ組", "ゴブリン組", "毒ガエル組", "ガイコツ組", "ゴブリン組", "毒ガエル組", "ガイコツ組", "オーク組",	// 1
		"オオカミ組", "ゴブリン組", "毒ガエル組", "ガイコツ組", "ゴブリン組", "毒ガエル組", "ガイコツ組", "オーク組", "毒ガエル組", "ガイコツ組", "オーク組", "ゴーレム組",	// 2
		"ゴブリン組", "毒ガエル組", "ガイコツ組", "オーク組", "毒ガエル組", "ガイコツ組", "オーク組", "ゴーレム組", "ガイコツ組", "オーク組", "ゴーレム組", "ゴーレム組",	// 3
	};

	/// <summary>
	/// Each row holds 12 entries (4 cups × 3 difficulties × 4 rounds = 48), in the same layout as
	/// the Japanese table. For example, cup 2, difficulty 1, round 3 gives 2*12 + 1*4 + 3 = 31,
	/// which is row 2, position 7: "Orc Team", matching オーク組.
	/// </summary>
	public readonly string[] e_tougijyou_emy_grp_name = {
		"Slime Team", "Bat Team", "Wolf Team", "Goblin Team", "Bat Team", "Wolf Team", "Goblin Team", "Toad Team", "Wolf Team", "Goblin Team", "Toad Team", "Skeleton Team",	// 0
		"Bat Team", "Wolf Team", "Goblin Team", "Toad Team", "Wolf Team", "Goblin Team", "Toad Team", "Skeleton Team", "Goblin Team", "Toad Team", "Skeleton Team", "Orc Team",	// 1
		"Wolf Team", "Goblin Team", "Toad Team", "Skeleton Team", "Goblin Team", "Toad Team", "Skeleton Team", "Orc Team", "Toad Team", "Skeleton Team", "Orc Team", "Golem Team",	// 2
		"Goblin Team", "Toad Team", "Skeleton Team", "Orc Team", "Toad Team", "Skeleton Team", "Orc Team", "Golem Team", "Skeleton Team", "Orc Team", "Golem Team", "Golem Team",	// 3
	};

	// システム画像の大きさ [texture_tbl の番号*2 + 0:幅 1:高さ]（2 は画面のパッド、7 はタイトル）
	public readonly int[] image_file_size = {
		128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 128, 960, 640,
	};

	// マップの魔物の絵の大きさ [絵番号*2 + 0:幅 1:高さ]（絵 0-31、マップの 1 マス 60）
	public readonly int[] monster_image_size = int_pair_fill(32, 60, 60);

	// ポイントショップ [行][0:アイテム 1:ポイント 2-4:なし 5:アイコン]
	public readonly int[,] kakin_item_para = {
		{1, 100, 0, 0, 0, 0},
		{5, 200, 0, 0, 0, 0},
		{10, 500, 0, 0, 0, 0},
	};

	// ロゴ [logo_idx]：表示するフレーム数と次の gamPha（5 タイトル）
	public readonly int[] logo_cnt_tim = { 90 };
	/// <summary>
	/// This is read with the same logo_idx as logo_cnt_tim. Each table has one entry, so only index
	/// 0 exists.
	/// </summary>
	public readonly int[] logo_pha_chg = { 5 };

	// オプション（11 項目、opt_idx_str と同じ並び）：値の文字列の行、X 位置、値の数
	public readonly int[] opt_dat_idx = {
		0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10,
	};
	/// <summary>
	/// Every option value is drawn at x 180.
	/// </summary>
	public readonly int[] opt_pos_x = {
		180, 180, 180, 180, 180, 180, 180, 180, 180, 180, 180,
	};
	/// <summary>
	/// Items 4, 6 and 10 have three values, and items 7 and 8 have two. The rest hold 0.
	/// </summary>
	public readonly int[] opt_idx_cnt = {
		0, 0, 0, 0, 3, 0, 3, 2, 2, 0, 3,
	};

	// iCade 設定（3 項目：OFF/ON、決定ボタン、キャンセルボタン）：値の数と sys_save の番号（0x65 から、0 で終わり）
	public readonly sbyte[] icade_opt_idx_cnt = {
		2, 1, 1,
	};
	/// <summary>
	/// Slots 0x65 to 0x67 pair one-to-one with the three entries of icade_opt_idx_cnt. The fourth
	/// entry, 0, ends the list.
	/// </summary>
	public readonly sbyte[] icade_opt_syssave_idx = {
		0x65, 0x66, 0x67, 0,
	};

	// 魔物が落とす物の絵 [item_get_tbl と同じ 9 つ] → chr_ptn のパターン
	public readonly int[] item_drp_efe = {
		400, 400, 401, 401, 402, 402, 403, 404, 400,
	};

	// 依頼の討伐数 {依頼番号, 受けたフラグ, 目標数, 数えるフラグ, モンスター番号}：84 スライム退治
	public readonly int[,] sub_quest_mon_cnt = {
		{84, 1900, 3, 1901, 30},
	};

	// スプライトのパターン（{x, y, w, h} を 4 つずつ。読み込む先頭番号から次の表の先頭まで）
	public readonly short[] new_sys01_ptn = ptn_fill(134, 32, 32);	// 0-133
	/// <summary>
	/// Each start index is the previous start plus the previous count. new_sys01_ptn covers 0-133
	/// (134 patterns), so this one starts at 134, and 134 + 91 = 225 is the start of new_sys02_ptn.
	/// </summary>
	public readonly short[] new_sys00_ptn = ptn_fill(91, 32, 32);	// 134-224
	/// <summary>
	/// 225 + 71 = 296, which is where title_new_ptn begins.
	/// </summary>
	public readonly short[] new_sys02_ptn = ptn_fill(71, 32, 32);	// 225-295
	public readonly short[] title_new_ptn = ptn_fill(1, 32, 32);	// 296
	/// <summary>
	/// These are three patterns of 32x32, starting at 297.
	/// </summary>
	public readonly short[] kumo00_ptn = ptn_fill(3, 32, 32);	// 297-299
	public readonly short[] kumo01_ptn = ptn_fill(3, 32, 32);	// 297-299
	/// <summary>
	/// This is a single pattern at 300, just after the three cloud patterns listed for 297-299.
	/// </summary>
	public readonly short[] kumo02_ptn = ptn_fill(1, 32, 32);	// 300
	/// <summary>
	/// Each portrait set uses the bup00_ptn patterns. The set counts three patterns per character,
	/// so the listed starts step by 3: 301, 304, …, 319.
	/// </summary>
	public readonly short[] st_bup00_ptn = bup00_ptn;	// 301-303（全身、顔、メニュー用）
	public readonly short[] st_bup01_ptn = bup00_ptn;	// 304-306
	public readonly short[] st_bup02_ptn = bup00_ptn;	// 307-309
	public readonly short[] st_bup03_ptn = bup00_ptn;	// 310-312
	public readonly short[] st_bup04_ptn = bup00_ptn;	// 313-315
	public readonly short[] st_bup05_ptn = bup00_ptn;	// 316-318
	public readonly short[] st_bup06_ptn = bup00_ptn;	// 319-321
	/// <summary>
	/// The 60 patterns are loaded at four starts that are exactly 60 apart (990, 1050, 1110, 1170).
	/// The last copy ends at 1229, right before map_ex_ptn at 1230.
	/// </summary>
	public readonly short[] help03_ptn = ptn_fill(60, 32, 32);	// 990/1050/1110/1170 から 60
	/// <summary>
	/// 65 patterns from 1230 end at 1230 + 64 = 1294.
	/// </summary>
	public readonly short[] map_ex_ptn = ptn_fill(65, 32, 32);	// 1230-1294

	/// <summary>
	/// This returns n shorts, all set to v. When n is 0, it returns an empty array. chr_ptn asks
	/// for 512 * 6 = 3072 entries, which also divide into 768 groups of four.
	/// </summary>
	static short[] short_fill(int n, short v) {
		short[] tbl = new short[n];
		for (int i = 0; i < n; i++) {
			tbl[i] = v;
		}
		return tbl;
	}

	/// <summary>
	/// Only w and h are written. x and y keep the array's default of 0, so every pattern is {0, 0,
	/// w, h}. For example, n = 3 gives 12 shorts: {0,0,32,32} three times.
	/// </summary>
	static short[] ptn_fill(int n, int w, int h) {
		short[] tbl = new short[n * 4];
		for (int i = 0; i < n; i++) {
			tbl[i * 4 + 2] = (short)w;
			tbl[i * 4 + 3] = (short)h;
		}
		return tbl;
	}

	/// <summary>
	/// This returns 2n ints that alternate a, b. For monster_image_size, picture p has its width at
	/// p*2 and its height at p*2 + 1, so 32 pictures give 64 ints, each 60.
	/// </summary>
	static int[] int_pair_fill(int n, int a, int b) {
		int[] tbl = new int[n * 2];
		for (int i = 0; i < n; i++) {
			tbl[i * 2] = a;
			tbl[i * 2 + 1] = b;
		}
		return tbl;
	}

	/// <summary>
	/// The page length is Math.Max(lines.Length, 14). Shorter pages are padded with empty strings
	/// (5 lines give 9 blanks), and longer ones are kept whole, so (rows - 14) * 24 is never
	/// negative.
	/// </summary>
	static string[] help_page(params string[] lines) {
		string[] page = new string[Math.Max(lines.Length, 14)];
		for (int i = 0; i < page.Length; i++) {
			page[i] = (i < lines.Length) ? lines[i] : "";
		}
		return page;
	}
}
