namespace Glb {

	/// <summary>
	/// Global tables.
	/// </summary>
	public class GTbl {
		// ＢＧＭの曲数
		public const int BGM_NUM = 24;

		/// <summary>
		/// The sound table: one row per kind (Slb.AudioTable.TBL_BGM, TBL_SE, TBL_VOICE), each
		/// entry a clip under Assets/Resources named by its request number, for example BGM 3 is
		/// "sound/bgm_03", sound effect 15 is "sound/se_15" and voice 36 is "sound/voi_036".
		/// </summary>
		public static string[][] sample_table = {
			name_list(Slb.SndDrv.SND_DIR + "bgm_{0:D2}", BGM_NUM),
			name_list(Slb.SndDrv.SND_DIR + "se_{0:D2}", Def.SeMax),
			name_list(Slb.SndDrv.SND_DIR + "voi_{0:D3}", Def.SeMax2 - Def.SeMax),
		};

		private static string[] name_list(string fmt, int num) {
			string[] tbl = new string[num];
			for (int ii = 0; ii < num; ii++) {
				tbl[ii] = string.Format(fmt, ii);
			}
			return tbl;
		}
	}
}
