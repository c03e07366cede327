using UnityEngine;

namespace Glb {

	/// <summary>
	/// Global work shared by GSYS, GPLAY and gameSystem.
	/// </summary>
	public class Wk {
		public static gameSystem game_system;
		public static int GameMode;
		public static int mv_req_flg;
		public static int rnd_num;
		public static string app_dir;
		public static GameObject base_camera;
		public static Camera main_camear;
		public static int sys_error_flg;
	}
}
