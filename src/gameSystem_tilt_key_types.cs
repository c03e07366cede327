using UnityEngine;

public partial class gameSystem {

	/// <summary>
	/// GameLibメソッドのデリゲートインターフェース
	/// </summary>
	private delegate void Delegate(GameLib app);


	/****** < 傾きキー制御用変数 > *****/
	/// <summary>
	/// 傾き操作用キー
	/// </summary>
	public class KATAMUKI_KEY
	{
		/// <summary>
		/// 傾き情報
		/// </summary>
		public KATAMUKI _katamuki_key_pos = new KATAMUKI();
		/// <summary>
		/// Previous tilt reading, kept beside the current one so the change between frames can be
		/// taken.
		/// </summary>
		public KATAMUKI _katamuki_key_pos_old = new KATAMUKI();
		/// <summary>
		/// Tilt movement speed, held in the same KATAMUKI form as the positions.
		/// </summary>
		public KATAMUKI _katamuki_key_move_spd = new KATAMUKI();
		/// <summary>
		/// 決定用キー
		/// </summary>
		public long _katamuki_key;
		/// <summary>
		/// 仮想キーから見た左右接続位置
		/// </summary>
		public int _key_asobix;
		/// <summary>
		/// 仮想キーから見た前後接続位置
		/// </summary>
		public int _key_asobiy;
		/// <summary>
		/// 初期位置を0とした場合の左右傾き角度
		/// </summary>
		public short base_degx;
		/// <summary>
		/// 初期位置を0とした場合の前後傾き角度
		/// </summary>
		public short base_degy;
		/// <summary>
		/// 初期位置を0とした場合の回転角度
		/// </summary>
		public short base_degz;
		/// <summary>
		/// 直前位置を0とした場合の左右傾き角度
		/// </summary>
		public short nor_degx;
		/// <summary>
		/// 直前位置を0とした場合の前後傾き角度
		/// </summary>
		public short nor_degy;
		/// <summary>
		/// 直前位置を0とした場合の回転角度
		/// </summary>
		public short nor_degz;
		/// <summary>
		/// 現在の左右傾き角度
		/// </summary>
		public short now_degx;
		/// <summary>
		/// 現在の前後傾き角度
		/// </summary>
		public short now_degy;
		/// <summary>
		/// 現在の回転角度
		/// </summary>
		public short now_degz;
		/// <summary>
		/// 変化させた左右傾き角度
		/// </summary>
		public short mv_degx;
		/// <summary>
		/// 変化させた前後傾き角度
		/// </summary>
		public short mv_degy;
		/// <summary>
		/// 変化させた回転角度
		/// </summary>
		public short mv_degz;
		/// <summary>
		/// 左右傾き角速度
		/// </summary>
		public short spd_degx;
		/// <summary>
		/// 前後傾き角速度
		/// </summary>
		public short spd_degy;
		/// <summary>
		/// 回転角速度
		/// </summary>
		public short spd_degz;
		/// <summary>
		/// 左右成分の力
		/// </summary>
		public short _katamuki_power_right_left;
		/// <summary>
		/// Up/down component of the force, the counterpart of the left/right force above.
		/// </summary>
		public short _katamuki_power_up_down;
	}
	/******** < 傾きキー制御用変数 > *******/

}
