// gameSystem の定数（キー番号・キーのビット・タッチの数・方向の幅・固定小数点）
// 値は名前の数字ではなく、使っている式から決めたもの。
//   KEY_DIR_n はタップキーの番号で 12+n（KEY_DIR_0 = 12 … KEY_DIR_31 = 43）。続けて
//   SC_UP 44, SC_DN 45, ASTER 46, SENSOR_INIT 47, SHARP 48, MOVE 49, ANA_ALL 50..53, MENU 54, ALL 55, MAX 56。
//   _KEY_DIR_x はキー番号 x のビット（1L << x）。方向キーのビットは 上 1・下 8・右 64・左 128。
using UnityEngine;

public partial class gameSystem {

	// タップキーの番号
	public const int KEY_DIR_0 = 12;
	/// <summary>
	/// The tap keys run without gaps from 12 upward, so the tap index of a key is its number minus
	/// KEY_DIR_0. For example, KEY_DIR_5 is 17 and 17 - 12 gives 5.
	/// </summary>
	public const int KEY_DIR_1 = 13;
	public const int KEY_DIR_3 = 15;
	public const int KEY_DIR_4 = 16;
	public const int KEY_DIR_5 = 17;
	public const int KEY_DIR_6 = 18;
	public const int KEY_DIR_7 = 19;
	public const int KEY_DIR_8 = 20;
	public const int KEY_DIR_9 = 21;
	public const int KEY_DIR_10 = 22;
	public const int KEY_DIR_11 = 23;
	public const int KEY_DIR_12 = 24;
	public const int KEY_DIR_13 = 25;
	public const int KEY_DIR_14 = 26;
	public const int KEY_DIR_15 = 27;
	public const int KEY_DIR_16 = 28;
	public const int KEY_DIR_17 = 29;
	public const int KEY_DIR_18 = 30;
	public const int KEY_DIR_19 = 31;
	public const int KEY_DIR_20 = 32;
	public const int KEY_DIR_21 = 33;
	public const int KEY_DIR_22 = 34;
	public const int KEY_DIR_23 = 35;
	public const int KEY_DIR_24 = 36;
	public const int KEY_DIR_25 = 37;
	public const int KEY_DIR_26 = 38;
	public const int KEY_DIR_27 = 39;
	public const int KEY_DIR_28 = 40;
	public const int KEY_DIR_29 = 41;
	public const int KEY_DIR_30 = 42;
	/// <summary>
	/// KEY_DIR_31 (43) is the highest tap key. Its bit, 1L &lt;&lt; 43, is the top bit of
	/// _KEY_DIR_NUM.
	/// </summary>
	public const int KEY_DIR_31 = 43;
	public const int KEY_DIR_SC_UP = 44;
	public const int KEY_DIR_SC_DN = 45;
	public const int KEY_DIR_ASTER = 46;
	public const int KEY_SENSOR_INIT = 47;
	public const int KEY_DIR_SHARP = 48;
	public const int KEY_DIR_MOVE = 49;
	public const int KEY_DIR_ANA_ALL = 50;
	public const int KEY_DIR_ANA_ALL2 = 51;
	public const int KEY_DIR_ANA_ALL3 = 52;
	public const int KEY_DIR_ANA_ALL4 = 53;
	public const int KEY_DIR_MENU = 54;
	public const int KEY_DIR_ALL = 55;
	/// <summary>
	/// KEY_DIR_MAX is one past KEY_DIR_ALL. Key numbers therefore run from 0 to 55, so the bit 1L
	/// &lt;&lt; k of any key still fits in a 64-bit long.
	/// </summary>
	public const int KEY_DIR_MAX = 56;
	// キー作業領域の数（sys_button_key の行数）
	public const int KEY_ALL_WORK_IDX = 120;
	// 画面ボタンの状態・キーの通知の種類
	public const int SYS_KEY_BUTTON_ON = 256;
	/// <summary>
	/// The button states are 256, 512, 768 and 1024, all multiples of 256. Their low eight bits are
	/// zero, so they stay clear of every key number below 256, including KEY_ALL_WORK_IDX (120).
	/// </summary>
	public const int SYS_KEY_BUTTON_OFF = 512;
	public const int SYS_KEY_BUTTON_MOVE = 768;
	public const int SYS_KEY_BUTTON_MOVE_END = 1024;
	public const int USER_KEY_BUTTON_MAX = 64;
	// メニューのボタンのキー番号・滑るときの押し続けの数
	public const int KEY_LADDER = 22;
	/// <summary>
	/// These menu key numbers have the same values as KEY_DIR_10, KEY_DIR_11 and KEY_DIR_12 (22, 23
	/// and 24).
	/// </summary>
	public const int KEY_MANUVA = 23;
	public const int KEY_PAUSE = 24;
	// キーのビット
	public const long DEF_KEY_MOVE = 201L;	// 上 1 | 下 8 | 右 64 | 左 128
	/// <summary>
	/// SOFT1 is bit 8 (256) and SELECT is bit 10 (1024). Both sit below the tap-key bits, which
	/// start at bit 12.
	/// </summary>
	public const long _KEY_DIR_SOFT1 = 256L;
	public const long _KEY_DIR_SELECT = 1024L;
	/// <summary>
	/// The shift starts from 1L, so it is done in 64 bits. With an int, C# keeps only the low five
	/// bits of the shift count, so 1 &lt;&lt; 43 would become 1 &lt;&lt; 11, which is 2048.
	/// </summary>
	public const long _KEY_DIR_0 = 1L << 12;
	public const long _KEY_DIR_1 = 1L << 13;
	public const long _KEY_DIR_2 = 1L << 14;
	public const long _KEY_DIR_3 = 1L << 15;
	public const long _KEY_DIR_4 = 1L << 16;
	public const long _KEY_DIR_8 = 1L << 20;
	public const long _KEY_DIR_9 = 1L << 21;
	public const long _KEY_DIR_14 = 1L << 26;
	public const long _KEY_DIR_15 = 1L << 27;
	public const long _KEY_DIR_17 = 1L << 29;
	public const long _KEY_DIR_31 = 1L << 43;
	public const long _KEY_DIR_SC_UP = 1L << 44;
	public const long _KEY_DIR_SC_DN = 1L << 45;
	/// <summary>
	/// Bits 49 to 54 match the key numbers KEY_DIR_MOVE to KEY_DIR_MENU, so a key number k and its
	/// bit 1L &lt;&lt; k always stay paired.
	/// </summary>
	public const long _KEY_DIR_MOVE = 1L << 49;
	public const long _KEY_DIR_ANA_ALL2 = 1L << 51;
	public const long _KEY_DIR_ANA_ALL3 = 1L << 52;
	public const long _KEY_DIR_ANA_ALL4 = 1L << 53;
	public const long _KEY_DIR_MENU = 1L << 54;
	/// <summary>
	/// 0xFFFFFFFF000 is 32 one-bits above 12 zero-bits, which covers bits 12 to 43. ANDing a key
	/// word with it shows whether any tap key is set.
	/// </summary>
	public const long _KEY_DIR_NUM = 0xFFFFFFFF000L;	// KEY_DIR_0..KEY_DIR_31
	// タッチ
	public const int TOUCH_CTRL_MAX = 3;	// 同時に追うタッチの数
	public const int SYS_TOUCH_MAX = 32;	// 1 フレームにためるタッチイベントの数
	// アナログキーの方向の幅（1 周 4096 を 8 方向に分ける）
	public const int E_DIR_8DIR = 512;
	public const int E_DIR_4DIR = 512;
	// 固定小数点の 1.0・円周率
	public const int BFIXED = 4096;
	public const float PI = 3.14159265f;
}
