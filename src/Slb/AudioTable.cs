using UnityEngine;

namespace Slb {

	/// <summary>
	/// The sound driver's channels (one AudioSource each) and the rows of the sound table.
	/// </summary>
	public class AudioTable {
		// チャンネル：0 が BGM、1..3 が効果音（3 はジングル）、4 がボイス
		public const int CH_BGM = 0;
		public const int CH_SE_MAX = 3;
		public const int CH_VOICE = 4;
		public const int CH_MAX = 5;

		// サウンドテーブルの行
		public const int TBL_BGM = 0;
		public const int TBL_SE = 1;
		public const int TBL_VOICE = 2;

		// チャンネルごとの GameObject（それぞれ AudioSource を１つ持つ）
		public static GameObject[] ch_obj = new GameObject[CH_MAX];

		// チャンネル用の AudioSource を作る
		public static void init() {
			if (ch_obj[0] == null) {
				GameObject obj = new GameObject("SndDrv");
				for (int ii = 0; ii < CH_MAX; ii++) {
					ch_obj[ii] = new GameObject("SndCh" + ii);
					ch_obj[ii].transform.parent = obj.transform;
					ch_obj[ii].AddComponent<AudioSource>();
				}
			}
		}
	}
}
