namespace Glb {

	/// <summary>
	/// Fixed values shared by the system and the sound driver.
	/// </summary>
	public class Def {
		// ゲームは１フレーム単位で時間を数える（３Ｄアニメも time/30f で秒に直す）
		public const int FPS = 30;

		// 描画ブレンド指定：通常は要求フラグを立てない０、加算はそれ以外（描画側で KEY_DIR_4 に置き換える）
		public const int SPR_BLEND_NORMAL = 0;
		public const int SPR_BLEND_ADD = 1;

		// サウンドスロット：0..SeMax-1 が効果音、SeMax..SeMax2-1 がボイス（ボイス番号 n はスロット SeMax+n）
		// 効果音はスクリプトで KEY_DIR_23 未満の番号まで鳴らせる
		public const int SeMax = 35;
		public const int SeMax2 = SeMax + 264;
	}
}
