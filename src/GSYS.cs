/*
 * Drives the game each frame as a Unity component. Start sets up sound and the shared game system.
 * Update either draws a blank frame while a mode change, pause or map-image reload is pending, or
 * runs one pass of the mode state machine and its draw requests. Static tables hold loaded 3D
 * prefabs, their instances and the name each prefab came from, and deleteGameObject releases
 * flagged entries. Pause handling stops sound, waits on render flags that OnPreRender clears, and
 * frees or re-requests map textures. Static wrappers forward cloud-save, sign-in, dialog and
 * achievement calls to a GPLAY component once one is found.
 */
using UnityEngine;

public class GSYS : MonoBehaviour {

	/// <summary>
	/// Number of dot marks in the progress message. Update cycles it through 0 to 5.
	/// </summary>
	public int procees_msg_cnt;

	//デバッグ用
	private int test_cnt;

	/// <summary>
	/// Base text of the progress message built while cloud_ctrl reports work.
	/// </summary>
	public string process_msg_flg_def = "Cloud processing";
	/// <summary>
	/// Drawn over each frame pass while non-empty. It is cleared only after both the message
	/// countdown and the dialog countdown reach zero.
	/// </summary>
	private string process_msg_flg = string.Empty;
	/// <summary>
	/// Frame countdown for the progress message. Update sets it to 6 and decrements it the same
	/// frame, and rebuilds only when it is below 3, so the message changes every 4 frames: 5, 4, 3,
	/// then rebuild at 2.
	/// </summary>
	private int process_msg_wait=0;

	/// <summary>
	/// Set to 1 after each Update pass and cleared by OnPreRender; drender_wait polls it to learn
	/// whether a frame was drawn.
	/// </summary>
	private static int render_wait_flg = 0;
	private static int render_wait_flg_pre = 0;
	private static GPLAY gplay_sys = null;

	/// <summary>
	/// Number of upcoming Update calls that only draw a blank fill and skip game logic.
	/// </summary>
	private static int pause_draw_cnt = 0;
	/// <summary>
	/// Counts those blank frames since the last pause event; the wait loops in OnApplicationPause
	/// stop once more than 2 have been drawn.
	/// </summary>
	private static int pause_draw_fill_cnt = 0;

	private static int on_draw_image = 0;
	private int fno = 0;
	private int fno2 = 0;
	public static int frame_flg = 0;
	private static int pause_set_flg = 0;
	private static int frame_out = 0;
	private static int dialog_wait=0;
	public static int gplay_dialog_put_flg=0;
	private static int snd_wait = 100;
	//ゲーム３Ｄ管理用
	public static GameObject[] gobj3d_tbl = new GameObject[52];
	/// <summary>
	/// Instances created by fbx_data_read, indexed like gobj3d_tbl for slots 0 to 51.
	/// </summary>
	public static GameObject[] cobj_data_obj = new GameObject[153];

	private int offy = 0;

	/// <summary>
	/// Resource name each gobj3d_tbl slot was loaded from, searched by fbx_read_chk; "\0" is
	/// written when a slot is released.
	/// </summary>
	public static string[] keep_read_fbx_name = new string[153];

	//制御用
	private static int sys_pause_flg = 0;
	/// <summary>
	/// Countdown while sys_pause_flg is set; OnApplicationPause sets it to 1000, so blank frames
	/// last up to 1001 Updates unless a resume clears the flag first.
	/// </summary>
	private static int sys_pause_cnt = 0;
	public static bool btl_release_tex_flg = false;
	public static bool btl_release_tex_flg2 = false;
	/// <summary>
	/// Frames mode 1 spends in the start drawing: from 32 it counts to 0 over 32 calls and switches
	/// to mode 2 on the 33rd.
	/// </summary>
	private int game_init_wait = 32;
	/// <summary>
	/// Frames that raised an unload request since the last unload. It is shared by all request
	/// levels.
	/// </summary>
	public static int res_unload_req_flg_cnt = 0;
	//オンライン時＝ゲーム解放フラグ
	public static bool game_btl_flg = false;

	//解放フラグ
	public static byte res_unload_req_flg = 0;
	public static byte res_unload_req_flg_prd_end = 0;
	//一時一時停止復活時のテクスチャ解放コントロール
	public static bool emy_tex_png_flg = false;
	/// <summary>
	/// BGM number saved on pause and resumed afterwards; -1 means none.
	/// </summary>
	private static int back_bgm = -1;

	/// <summary>
	/// Sign-out and achievement calls do nothing while this is false.
	/// </summary>
	public static bool gpg_stat = false;

	private static System.Action<bool> ck;

	/// <summary>
	/// Frames counted by gpg_sign_in_time, which stops counting at 10.
	/// </summary>
	public static int gpg_login_time = 0;

	//テスト用　クラウド保存呼び出しフラグ
	private static int test_cloud_save_flg = 0;

	//--------------------------------------
	//ゲーム動作
	//--------------------------------------
	// Use this for initialization
	void Start () {

		Glb.Wk.sys_error_flg=0;

		Application.targetFrameRate=Glb.Def.FPS;

		Glb.Wk.GameMode = 0;
		Glb.Wk.app_dir = Application.persistentDataPath+"/";

		Glb.Wk.app_dir = string.Empty;

		// Requires a scene object named MainCamera that carries a Camera component.
		Glb.Wk.base_camera = GameObject.Find("MainCamera"); 
		Glb.Wk.main_camear = Glb.Wk.base_camera.GetComponent<Camera>();

		//使用サウンド登録して起動
		Slb.SndDrv.snd_init();
		Slb.SndDrv.snd_table_set(Glb.GTbl.sample_table,0,0,0);
		Slb.SndDrv.snd_table_trans();

		//ゲームシステム初期化
		Glb.Wk.game_system= new gameSystem();
		Glb.Wk.game_system.camera = Glb.Wk.main_camear;
		Glb.Wk.game_system.game_sys_init();
		gpg_init();
	}

	//ゲームクローズ時の処理

	void OnDestroy() {
	}
	/// <summary>
	/// Runs just before the camera renders. Clearing both flags tells drender_wait that a frame was
	/// drawn, and GL.Clear with clearColor true fills the target with opaque black.
	/// </summary>
	private void OnPreRender(){
		render_wait_flg=0;
		render_wait_flg_pre=0;
		Color col = new Color(0f, 0f, 0f, 1f);
		GL.Clear(false, true, col,1.0f);
	}

	void drender_wait() {
		// Waits for OnPreRender to clear the flags, which shows a frame was drawn, then forces both
		// flags to zero. OnPreRender runs on this same thread, so a pass of 10 ms that sees no frame
		// ends the wait: no frame can come while it sleeps.
		for (int ii=0;ii<100 && render_wait_flg>0;ii++) {
			System.Threading.Thread.Sleep(10);
			if (render_wait_flg_pre == 0) {
	 			if (render_wait_flg>0) {
					render_wait_flg--;
				}
				System.Threading.Thread.Sleep(30);
			} else {
				break;
			}
		}
		render_wait_flg=0;
		render_wait_flg_pre=0;
	}

//--------------------------------------
// main loop
//--------------------------------------
	void Update () {

		// Counts down once per frame. An open dialog keeps it at 3 or more and cloud activity sets
		// it to 5, so system_exec keeps resetting key input for a few frames after either ends.
		if (gplay_dialog_put_flg > 0) {
			gplay_dialog_put_flg--;
		}
		// Until gplay_sys is found, each frame calls gplay_sys_get instead, so dialog and cloud
		// handling start one frame after the component appears.
		if (gplay_sys != null) {
			int dialog_tch=0;
			gplay_sys.japan = gameSystem.japan;
			gplay_sys.ctrl(Glb.Wk.game_system);
			if (gplay_sys.dialog_ctrl()) {
				if (gplay_dialog_put_flg < 3) {
					gplay_dialog_put_flg=3;
				}
				dialog_tch=1;
			
			} 

			if (gplay_sys != null) {
				if (gplay_sys.cloud_ctrl(Glb.Wk.game_system) != 0) {
					if (dialog_tch==0) {
						// Builds the base text plus five marks. With procees_msg_cnt at 2 it
						// appends two "・" and then three "。". The count runs 0 to 5 and wraps, so
						// the dots grow on each rebuild.
						if(process_msg_wait<3){
							process_msg_wait=6;
							process_msg_flg=process_msg_flg_def;
							int ii=0;
							for(;ii<procees_msg_cnt && ii<5;ii++){
								process_msg_flg+="・";
							}
							for(;ii<5;ii++){
								process_msg_flg+="。";
							}
							procees_msg_cnt++;
							if(procees_msg_cnt>5){
								procees_msg_cnt=0;
							}
						}
						if(process_msg_wait==0){
							process_msg_wait=6;
						}
					}
					// Keeps input suppressed for five more frames after the cloud work ends.
					gplay_dialog_put_flg = 5;
				} else {
					// The message stays up until both countdowns have run out after the cloud work
					// stops.
					if (process_msg_wait == 0 && gplay_dialog_put_flg==0) {
						process_msg_flg=string.Empty;
						procees_msg_cnt=0;
					}
				}
			}
			if(process_msg_wait >0){
				process_msg_wait--;
			}
		}else{
			gplay_sys_get();
		}

		//---------------------------
		//モード変更要求あり？
		//---------------------------
		if (Glb.Wk.mv_req_flg != 0){
			// While mv_req_flg is nonzero, every frame draws only this blank pass: release flagged
			// objects, open requests, fill the 960x640 screen, flush. The OnApplicationPause
			// resume path is where it is cleared.
			if(Glb.Wk.game_system!=null){
				deleteGameObject(0,-1);
				Glb.Wk.game_system.req_init();
				Glb.Wk.game_system.g2d_req_init(Glb.Wk.game_system.layer_zoom[Glb.Wk.game_system.cam_layer]);
				Glb.Wk.game_system.fillRectRGB(0,0,960,640,int.MinValue,0,1);
				Glb.Wk.game_system.req_flush(1);
				Glb.Wk.game_system.req_end();
			}
			return;
		}
		// After a pause, blank frames continue until the countdown runs out or a resume clears
		// sys_pause_flg.
		if (sys_pause_flg != 0){
			if(sys_pause_cnt>0){
				sys_pause_cnt--;
			}else{
				sys_pause_flg=0;
			}
			if(Glb.Wk.game_system!=null){
				deleteGameObject(0,-1);
				Glb.Wk.game_system.req_init();
				Glb.Wk.game_system.g2d_req_init(Glb.Wk.game_system.layer_zoom[Glb.Wk.game_system.cam_layer]);
				Glb.Wk.game_system.fillRectRGB(0,0,960,640,int.MinValue,0,1);
				Glb.Wk.game_system.req_flush(1);
				Glb.Wk.game_system.req_end();
			}
			return;
		}
		// OnApplicationPause leaves this at 3. Each blank frame also raises pause_draw_fill_cnt,
		// which ends the pause wait loops.
		if (pause_draw_cnt > 0){
			pause_draw_fill_cnt++;
			pause_draw_cnt--;
			if(Glb.Wk.game_system!=null){
				deleteGameObject(0,-1);
				Glb.Wk.game_system.req_init();
				Glb.Wk.game_system.g2d_req_init(Glb.Wk.game_system.layer_zoom[Glb.Wk.game_system.cam_layer]);
				Glb.Wk.game_system.fillRectRGB(0,0,960,640,int.MinValue,0,1);
				Glb.Wk.game_system.req_flush(1);
				Glb.Wk.game_system.req_end();
			}
			return;
		}
		// A resume sets this flag after a pause freed the map textures. Each reload step is
		// followed by collect, finalizer wait and a second collect, so objects freed by finalizers
		// are reclaimed before the next load.
		if (Glb.Wk.game_system.map_img_set_flg!=0){
			Glb.Wk.game_system.map_img_set_flg=0;
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			Glb.Wk.game_system.btl_fbx_tex_reset(Glb.Wk.game_system.gameLibWork);
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			Glb.Wk.game_system.map_img_set(Glb.Wk.game_system.gameLibWork);
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			// Two more blank frames are queued, and two blank passes are issued now.
			pause_draw_cnt += 2;
			deleteGameObject(0,-1);
			Glb.Wk.game_system.req_init();
			Glb.Wk.game_system.g2d_req_init(Glb.Wk.game_system.layer_zoom[Glb.Wk.game_system.cam_layer]);
			Glb.Wk.game_system.fillRectRGB(0,0,960,640,int.MinValue,0,1);
			Glb.Wk.game_system.req_flush(1);
			Glb.Wk.game_system.req_end();
			deleteGameObject(0,-1);
			Glb.Wk.game_system.req_init();
			Glb.Wk.game_system.g2d_req_init(Glb.Wk.game_system.layer_zoom[Glb.Wk.game_system.cam_layer]);
			Glb.Wk.game_system.fillRectRGB(0,0,960,640,int.MinValue,0,1);
			Glb.Wk.game_system.req_flush(1);
			Glb.Wk.game_system.req_end();
			return;
		}

		// The whole pass repeats while not_render_flg is nonzero, so game code must clear it in
		// some pass or Update never returns.
		do
		{
			//3D関係
			deleteGameObject(0,-1);
			Glb.Wk.game_system.req_init();
			Glb.Wk.game_system.g2d_req_init(Glb.Wk.game_system.layer_zoom[Glb.Wk.game_system.cam_layer]);

			// The sign-in timer advances once per pass, including repeated passes.
			gpg_sign_in_time();

			// The state machine returns the mode to use on the next pass.
			Glb.Wk.GameMode = system_exec(Glb.Wk.GameMode);

			{

			if(process_msg_flg!=string.Empty){
				Glb.Wk.game_system.draw_info_msg(process_msg_flg);
			}

			//テクスチャ・メッシュ解放
			if (res_unload_req_flg != 0) {
				// Unloading is throttled by level: level 3 unloads on the 9th counted request
				// frame, level 2 on the 6th, and any other level on the 2nd. The counter persists
				// between requests and across levels.
				if(res_unload_req_flg==3){
					res_unload_req_flg_cnt++;
					if(res_unload_req_flg_cnt>8){
						res_unload_req_flg_cnt=0;
						Resources.UnloadUnusedAssets();
						System.GC.Collect();
					}
				}else if(res_unload_req_flg==2){
					res_unload_req_flg_cnt++;
					if(res_unload_req_flg_cnt>5){
						res_unload_req_flg_cnt=0;
						Resources.UnloadUnusedAssets();
						System.GC.Collect();
					}
				}else{
					res_unload_req_flg_cnt++;
					if(res_unload_req_flg_cnt>=2){
						res_unload_req_flg_cnt=0;
						Resources.UnloadUnusedAssets();
						System.GC.Collect();
					}
				}

				// The request is consumed every frame, so an unload happens only after enough
				// separate frames have raised one.
				res_unload_req_flg = 0;
			}


			//アニメーション加算
			Glb.Wk.game_system.not_flip_cnt_ctrl();

			//描画リクエスト登録終了
			Glb.Wk.game_system.req_flush(1);

			Glb.Wk.game_system.req_end();

		}
			//フリーズ対策用
		}while(Glb.Wk.game_system.not_render_flg != 0);

			// Marks a pending frame for drender_wait; OnPreRender clears it when the camera draws.
			render_wait_flg=1;
			render_wait_flg_pre=render_wait_flg;
			// coroutine_make reads coroutine_make_flg to choose the coroutine, so the flag is
			// cleared only after the call.
			if(Glb.Wk.game_system.coroutine_make_flg != 0){
				coroutine_make ();
				Glb.Wk.game_system.coroutine_make_flg=0;
			}

	}

	//ランダムナンバー呼び出し
	int srnd(int num){
		// The result is the current seed divided by 3, modulo num, so num must be nonzero. The
		// seed then grows by ((seed+9)>>1)+seed+5; for example, seed 10 returns 3 for a large num
		// and becomes 24. After the seed overflows into negative values the result can be
		// negative, since % keeps the dividend's sign.
		int val=Glb.Wk.rnd_num/3;
		Glb.Wk.rnd_num=((Glb.Wk.rnd_num+9)>>1)+Glb.Wk.rnd_num+5;

		val=val%num;

		return (val);
	}

//------------------------------------------------
// ゲームメイン処理を取りまとめる
//------------------------------------------------
	int system_exec(int mode) {
		int next;

		next=mode;
		// Mode 0 loads image table 7 and moves on. Mode 1 shows the start drawing for
		// game_init_wait frames. Mode 2 runs the game every pass and never leaves. Any other mode
		// only resets keys.
		switch (mode) {

		//起動開始
		case 0:
			//ゲーム初期設定
			game_init_wait=32;
			Glb.Wk.game_system.image_set_tbl(7);
			next=1;
			break;
		//ロゴ演出ウエイト
		case 1:
			Glb.Wk.game_system.init_start_draw();
			if (game_init_wait > 0) {
				game_init_wait--;

			} else {
				next=2;
				break;
			}
			break;
		//通常切換へ
		case 2:
			// While the dialog countdown runs, key work is reset before game_exec sees it.
			if(gplay_dialog_put_flg!=0){
				Glb.Wk.game_system.sys_key_work_init_sub(0);
			}
			Glb.Wk.game_system.game_exec();
			break;
		default:
			if(gplay_dialog_put_flg!=0){
				Glb.Wk.game_system.sys_key_work_init_sub(0);
			}
			break;
		}

		return next;
	}

	void OnApplicationQuit(){
		//---------------------------------------
		// １回セーブして正しく終了させるに繋げる
		//---------------------------------------
		PlayerPrefs.Save();
	}

	void OnApplicationPause(bool pause){
		// Resetting the count makes the wait loops below count only blank frames drawn after this
		// event.
		pause_draw_fill_cnt=0;
		int cnt=0;
		//ポーズ動作
		if (pause) {
			//サウンド停止 
			if(Slb.SndDrv.init_flg!=0){
				// The driver is paused and given 50 ms, the BGM number is kept for the resume, and
				// the sound table is released.
				Slb.SndDrv.snd_drv_pause(1);
				System.Threading.Thread.Sleep (50);
				back_bgm = Slb.SndDrv.old_bgm_no;
				Slb.SndDrv.snd_table_release();
			}

			if (Glb.Wk.game_system != null) {
				// cnt is not reset between the two wait loops. The first loop runs at most 3
				// drender_wait rounds, and the second loop's body then runs exactly once.
				if (Glb.Wk.mv_req_flg == 0) {
					do {
						drender_wait ();
						cnt++;
						render_wait_flg = 1;
						render_wait_flg_pre = render_wait_flg;
					} while ((pause_draw_fill_cnt <= 2) && (cnt < 3));
					
					//描画止まるまでサウンド停止する
					System.Threading.Thread.Sleep (100);
					if(Slb.SndDrv.init_flg!=0){
						Slb.SndDrv.se_stop (-1);
					}
					
					do {
						drender_wait ();
						cnt++;
						render_wait_flg = 1;
						render_wait_flg_pre = render_wait_flg;
					} while ((pause_draw_fill_cnt <= 2 && cnt < 3));
					
					System.Threading.Thread.Sleep (100);
					// Both cameras are disabled on pause and enabled again on resume below.
					Glb.Wk.game_system.g2d_camera_disable ();
					Glb.Wk.game_system.camera.enabled = false;
					System.Threading.Thread.Sleep (100);
				} else {
					//描画止まるまでサウンド停止する
					System.Threading.Thread.Sleep (100);
					if(Slb.SndDrv.init_flg!=0){
						Slb.SndDrv.se_stop (-1);
					}
				}
			} else {
				//サウンド停止 
				if(Slb.SndDrv.init_flg!=0){
					Slb.SndDrv.se_stop(-1);
				}
			}
			System.Threading.Thread.Sleep(100);
		}else{
			sys_pause_flg=0;
			if (Glb.Wk.game_system != null) {
				Glb.Wk.game_system.g2d_camera_enable ();
				Glb.Wk.game_system.camera.enabled = true;
			}
		}
		pause_draw_cnt = 100;

		render_wait_flg = 0;
		render_wait_flg_pre = 0;

		// On resume, the table is transferred again, the driver is unpaused, and any saved BGM
		// resumes with argument 15.
		if(Slb.SndDrv.init_flg!=0 && !pause){
			Slb.SndDrv.snd_table_trans();
			Slb.SndDrv.snd_drv_pause(0);
			if(back_bgm!=-1){
				Slb.SndDrv.snd_resume(back_bgm,15);
			}
			Glb.Wk.mv_req_flg = 0;
		}

		if (Glb.Wk.game_system != null) {
			// suspendTime switches between two branches. When it is zero, battle and map textures
			// are freed and the time is recorded. When it is nonzero, Update is asked to reload
			// the map images, and suspendTime returns to zero only if startGameTime is zero.
			if (Glb.Wk.game_system.gameLibWork.suspendTime == 0) {
			//loadのときだけマップ用テクスチャ解放「OSごと落ちるパターンあり」
				Glb.Wk.game_system.btl_fbx_tex_release();
				Glb.Wk.game_system.map_img_free(Glb.Wk.game_system.gameLibWork);	
				Glb.Wk.game_system.gameLibWork.suspendTime = Glb.Wk.game_system.currentTimeMillis();
			} else {
				Glb.Wk.game_system.map_img_set_flg=1;
				if (Glb.Wk.game_system.gameLibWork.startGameTime == 0) {
					Glb.Wk.game_system.gameLibWork.suspendTime = 0;
				}
			}
		}

		System.Threading.Thread.Sleep(1);
		
		// A full collect comes before Resources.UnloadUnusedAssets so that native assets
		// referenced only by collected objects can be unloaded.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		
		//ネイティブ解放
		Resources.UnloadUnusedAssets();
		System.Threading.Thread.Sleep(2);

		pause_draw_cnt = 3;

		// A pause starts the 1000-frame blank countdown; a resume leaves sys_pause_flg at zero.
		if (pause) {
			sys_pause_flg=1;
		}
		sys_pause_cnt=1000;
	}

	//--------------------------------------
	//３Ｄゲームオブジェクト読み込み用関数
	//--------------------------------------
	//初期処理用テーブル（読み込み）
	public static void makeGameObject(int no,string name){
		// Clears the slot and its recorded name, then loads the prefab by resource path. If the
		// resource is missing, the slot stays null, and any exception leaves it unchanged.
		try {
			deleteGameObject(no,0);
			gobj3d_tbl[no] = Resources.Load(name) as GameObject;
		} catch (System.Exception) {
		}
	}

	//初期処理用テーブル（解放）
	public static void deleteGameObject(int no,int mode){
		// Mode 0 clears a prefab slot, mode 1 destroys a texture in tex_tbl, and mode -1 sweeps
		// every slot whose delete flag is set. Every release sets res_unload_req_flg to 1, so
		// Update unloads unused assets on the second such frame.
		if (mode != -1) {
			if (gobj3d_tbl [no] != null && mode==0) {
				gobj3d_tbl [no] = null;
				MonoBehaviour.Destroy (gobj3d_tbl [no]);
				res_unload_req_flg = 1;
				Glb.Wk.game_system.cobj_data_del_flg [no] = false;
				//テクスチャ・メッシュ解放リクエスト発行
				keep_read_fbx_name[no]="\0";
			} else if (Glb.Wk.game_system.tex_tbl [no] != null && mode==1) {
				MonoBehaviour.Destroy (Glb.Wk.game_system.tex_tbl [no]);
				Glb.Wk.game_system.tex_tbl [no] = null;
				res_unload_req_flg = 1;
				Glb.Wk.game_system.cobj_tex_del_flg [no] = false;
				//テクスチャ・メッシュ解放リクエスト発行
			}
		} else {
			//３Ｄオブジェクト解放
			int delflg=0;
			for (int ii=100;ii<153;ii++) {
				if (Glb.Wk.game_system.cobj_tex_del_flg [ii]) {

					if (Glb.Wk.game_system.tex_tbl [ii] != null) {
						// Texture slots 100 to 107, 114 to 121 and 145, plus 151 and 109 when
						// emy_tex_png_flg is set, are released with Resources.UnloadAsset. All
						// other slots are destroyed.
						if(ii>=100 && ii<108 || ii>=114 && ii<122 || ii==145 || (emy_tex_png_flg && (ii==151 || ii==109))){
							Resources.UnloadAsset(Glb.Wk.game_system.tex_tbl [ii]);
							Glb.Wk.game_system.tex_tbl [ii] = null;
						}else{
							MonoBehaviour.Destroy(Glb.Wk.game_system.tex_tbl [ii]);
							Glb.Wk.game_system.tex_tbl [ii] = null;
						}
						delflg=1;
					}
					//３Ｄオブジェクト解放リクエスト発行
					Glb.Wk.game_system.cobj_tex_del_flg [ii] = false;
				}
			}
			for (int ii=0;ii<52;ii++) {
				if (Glb.Wk.game_system.cobj_data_del_flg [ii]) {

					// Only the reference to the loaded prefab is dropped. The instance in
					// cobj_data_obj is the object that gets destroyed.
					if (gobj3d_tbl [ii] != null) {
						gobj3d_tbl [ii] = null;
						
						delflg=1;
					} 
					
					if (cobj_data_obj[ii] != null) {
						MonoBehaviour.Destroy(cobj_data_obj[ii]);
						cobj_data_obj[ii] = null;
						
						delflg=1;
					}

					//３Ｄオブジェクト解放リクエスト発行
						Glb.Wk.game_system.cobj_data_del_flg[ii] = false;
						keep_read_fbx_name[ii]="\0";
				}
			}
			if(delflg!=0){
				res_unload_req_flg=1;
				emy_tex_png_flg=false;
			}
		}
	}

	/// <summary>
	/// Performs a linear search over all 153 names and returns the first matching slot, or -1.
	/// Never-set entries are null, which string.Compare orders before any string, so they never
	/// match a non-null name.
	/// </summary>
	public static int fbx_read_chk(string fname){
		int num;
		int rt=-1;
		for(num=0;num<153;num++){
			if(string.Compare(keep_read_fbx_name[num],fname)==0){
				rt=num;
				break;
			}
		}
		return rt;
	}
	//FBX読み込み
	public static void fbx_data_read(int obj_idx,string fname){
		//前回読み込み済のFile名か判定
		int read_tm=fbx_read_chk(fname);
		// A name already loaded in another slot reuses that prefab. For example, a name loaded at
		// slot 3 requested for obj_idx 7 instantiates slot 3's prefab into cobj_data_obj[7] and
		// leaves gobj3d_tbl[7] untouched.
		if(read_tm==-1){
			makeGameObject(obj_idx,fname);
			read_tm=obj_idx;
			if(gobj3d_tbl[read_tm]!=null){
				// The name is recorded only when the load succeeds, so a failed load is tried
				// again on the next call.
				keep_read_fbx_name[read_tm]=fname;

			}
		}
		if(gobj3d_tbl[read_tm]!=null){
			cobj_data_obj[obj_idx]=Instantiate(gobj3d_tbl[read_tm]) as GameObject;
		}
		// The delete flag and animation state of the target slot are reset whether or not an
		// instance was created.
		Glb.Wk.game_system.cobj_data_del_flg[obj_idx]=false;
		Glb.Wk.game_system.cobj_ani_tim[obj_idx]=0;
		Glb.Wk.game_system.cobj_ani_st[obj_idx]=0;
		Glb.Wk.game_system.cobj_ani_stop[obj_idx]=0;
		Glb.Wk.game_system.cobj_ani_loop_flg[obj_idx]=false;
	}

	//オブジェクトフレーム付け替え
	public static void obj_parent_set(int chr_obj_idx,int wep_obj_idx,string pname){
		//親を検索して設定する
		if(cobj_data_obj[chr_obj_idx]!=null){
			// GetComponentsInChildren includes the root itself. The first transform whose name
			// equals pname becomes the parent. The weapon instance must exist, and it is snapped
			// to that bone's origin with no rotation and unit scale; with no match, nothing
			// changes.
			Transform[] childs=cobj_data_obj[chr_obj_idx].GetComponentsInChildren<Transform>();
			foreach(Transform child in childs){
				if(string.Compare(child.gameObject.name, pname)==0){
				cobj_data_obj[wep_obj_idx].transform.parent = child;
				cobj_data_obj[wep_obj_idx].transform.localRotation=Quaternion.identity;
				cobj_data_obj[wep_obj_idx].transform.localPosition=new Vector3(0,0,0);
				cobj_data_obj[wep_obj_idx].transform.localScale=new Vector3(1,1,1);
				break;
				}
			}
		}
	}

	public static void obj_parent_set2(int chr_obj_idx,GameObject gobj,string pname,Vector3 pos){
		//親を検索して設定する
		if(cobj_data_obj[chr_obj_idx]!=null){
			Transform[] childs=cobj_data_obj[chr_obj_idx].GetComponentsInChildren<Transform>();
			foreach(Transform child in childs){
				if(string.Compare(child.gameObject.name, pname)==0){
					// Unlike obj_parent_set, this keeps the object's world rotation and local
					// scale and places it at pos in the bone's local space.
					Vector3 sc;
					Quaternion qt;
					qt=gobj.transform.rotation;
					sc=gobj.transform.localScale;
					gobj.transform.parent = child;
					gobj.transform.rotation=qt;
					gobj.transform.localPosition=pos;
					gobj.transform.localScale=sc;
					break;
				}
			}
		}
	}

	public static int tex_name_to_no(string name){
		int ii,pos;
		string[] tex_ch= { "boss00_0", "boss00_1", "boss00_0_g", "boss00_1_g","cha00", "cha01", "cha02", "cha03", "cha04", "cha05", "cha06",
							"w00_0", "w01_0", "w02_0", "w03_0", "w04_0", "w05_0", "w06_0",
							"boss08", "boss09", "boss10","w07"};
		int[] tex_ch_no={ 108, 109, 108, 109, 100, 101, 102, 103, 104, 105, 103,
						114, 115, 116, 117, 118, 119, 117, 105, 109, 104, 151 };

		// Unity material names carry a suffix after a space. For example, "cha02 (Instance)" is
		// cut to "cha02", matched case-insensitively, and mapped to 102. Unmatched names return
		// -1.
		pos=name.IndexOf(" ");
		if(pos>=0){
			name=name.Substring(0,pos);
		}
		for(ii=0;ii<tex_ch.Length;ii++){
			if(name.Equals(tex_ch[ii],System.StringComparison.OrdinalIgnoreCase)){
					return(tex_ch_no[ii]);
				}
		}
		return(-1);
	}

	//--------------------------------------
	//マテリアルをダイナミック生成してセット
	//--------------------------------------
	public static void set_material(int cobj_num,int tex_num,int dblend,int flg,int reset_mode){
		
		Renderer[] childMRs;

		// The high bits of dblend give the blend index; dblend 0x35 gives 3.
		int dst_idx=dblend>>4;
		int dst_mode,isCull,mode;
		int chg_tex_num=0;
		string[] mat_name_bk=new string[20];

		//allpurpose_advenced用処理追加
		if (flg == 1) {
			dst_mode=1;
			mode=2;
		}else{
			dst_mode=0;
			mode=0;
		}
		isCull=1;

			// モデル以下の全てのオブジェクトのRendererコンポーネントを収得
		if (cobj_data_obj[cobj_num] != null) {
			childMRs = cobj_data_obj[cobj_num].GetComponentsInChildren<Renderer>();
			for (int zz = 0; zz < childMRs.Length; zz++) {
				Material[] new_mat = new Material[childMRs[zz].materials.Length];
				Material mat;
				for (int ii = 0; ii < childMRs[zz].materials.Length; ii++) {
					// A tex_num of 0 or more applies that texture to every material. A value of -2
					// looks the texture up from each material's name, and -1 leaves chg_tex_num at
					// its initial 0.
					if (tex_num != -1) {
						if (tex_num >= 0) {
							chg_tex_num = tex_num;
						} else if (tex_num == -2) {
							chg_tex_num = tex_name_to_no(childMRs[zz].materials [ii].name);
						}
						mat_name_bk[ii] = childMRs[zz].materials [ii].name;
					}
					if (chg_tex_num >= 0) {
						// Materials for which KasanMaterialChk returns nonzero get fixed blend
						// parameters, while all others use the values derived from dblend and flg.
						if (Glb.Wk.game_system.KasanMaterialChk(childMRs[zz].materials[ii].name) != 0) {
							mat = Glb.Wk.game_system.makeMaterial (0, 0, 1, isCull, 1, 0, 0,chg_tex_num,reset_mode);
						} else {
							mat = Glb.Wk.game_system.makeMaterial (dst_mode, 0, dst_idx, isCull, 1, mode, 0,chg_tex_num,reset_mode);
						}
						new_mat [ii] = mat;
					} else {
						// A material whose name maps to no texture keeps its original material.
						new_mat [ii] = childMRs[zz].materials [ii];
					}
				}
				// Original names are restored after replacement, so a later call with -2 can still
				// map each material through tex_name_to_no.
				childMRs [zz].materials = new_mat;
				if (tex_num != -1) {
					for (int ii = 0; ii < childMRs[zz].materials.Length; ii++) {
						childMRs [zz].materials [ii].name = mat_name_bk [ii];
					}
				}
			}
		}
	}

	//--------------------------------------
	//Data読み込み用コルーチン起動
	//--------------------------------------
	private void coroutine_make(){
		// Phase is 1 unless case 2 sets it to 2. Flags 1 and 2 read map resources, 3 downloads
		// data and 4 checks data; any other value starts nothing.
		Glb.Wk.game_system.coroutine_pha = 1;
		switch (Glb.Wk.game_system.coroutine_make_flg) {
			case 1:
				StartCoroutine(Glb.Wk.game_system.coroutine_map_res_read (Glb.Wk.game_system.gameLibWork));
			break;
			case 2:
				Glb.Wk.game_system.coroutine_pha = 2;
				StartCoroutine(Glb.Wk.game_system.coroutine_map_res_read (Glb.Wk.game_system.gameLibWork));
			break;
			case 3:
				StartCoroutine(Glb.Wk.game_system.coroutine_data_download(Glb.Wk.game_system.gameLibWork));
			break;
			case 4:
				StartCoroutine(Glb.Wk.game_system.coroutine_data_chk (Glb.Wk.game_system.gameLibWork));
				break;
		}
	}

	//GOOGLEPLAYクラスへのポインタ取得
	public static int gplay_sys_get(){
			// The component is looked up on MainCamera once and cached. This returns 0 until it
			// exists, and on the first fetch the auto-sync flag is loaded.
			if (gplay_sys == null) {
				GameObject fx = GameObject.Find("MainCamera");
				gplay_sys =fx.GetComponent<GPLAY>();
				if (gplay_sys == null) {
				return 0;
			}
			gplay_sys.auto_sync_flg=gplay_sys.get_synch_flg(Glb.Wk.game_system,-1);
		}
		return 1;
	}

	//--------------------------------------
	//Google login/out/実績取得 処理
	//--------------------------------------

	public static void gpg_init(){
		gpg_stat = false;
	}

	public static bool gpg_stat_chk(){
			if (gplay_sys != null) {
				if (gplay_sys.status_chk () == 1) {
					return true;
				}
			}
		return false;
	}

	//タイマーセットしてログイン
	public static void gpg_sign_in_time(){
		// On the third counted pass, sign-in is requested unless status_chk already reports 1.
		// After 10 passes the timer stops.
		if (gpg_login_time < 10) {
			gpg_login_time++;
			if (gpg_login_time == 3) {
				if(!gpg_stat_chk()){
					gpg_sign_in();
				}
			}
		}
	}
	//ログイン処理
	public static void gpg_sign_in(){
		gpg_stat = false;

		if (gplay_sys != null) {
			// Queues command 3 on the GPLAY component; that component carries out the sign-in.
			gplay_sys.ctrl_com_set(3);
		}


	}

	//ログアウト処理
	public static void gpg_sign_out(){
		if (gpg_stat) {
			if (gplay_sys != null) {
				gplay_sys.ctrl_com_set(4);
			}
			gpg_stat = false;
		}
	}

	//アンロック指定で実績を解除
	public static void gpg_achievement_unlock(string id_str){
		// Progress 100 unlocks the achievement and 0 locks it. The report callback ignores the
		// result.
		gpg_achievement_set(id_str,100f);
	}

	//アンロック指定で実績をロック
	public static void gpg_achievement_lock(string id_str){
		gpg_achievement_set(id_str,0f);
	}

	//実績設定
	public static void gpg_achievement_set(string id_str,float id_par){
		if (gpg_stat) {
			Social.ReportProgress(id_str, id_par, (bool success) => {
			});
		}
	}

	//実績表示
	public static void gpg_achievement_show(){
		if (gpg_stat) {
			Social.ShowAchievementsUI();
		}
	}


	//ゲームセーブ部分
	public static int gpg_game_save_all(int mode){
		int rt=0;

		if (gplay_sys != null) {
			// Never-flag mode 1 blocks every save, and never-flag mode 0 blocks only the automatic
			// mode 0. The method returns 1 only when a save was requested.
			if(GSYS.get_never_flg(1)==1){
				//パワーリザーブ保存拒否設定なら処理やめる
				return 0;
			}
			if(mode==0 && GSYS.get_never_flg(0)==1){
				//自動保存拒否設定なら処理やめる
				return 0;
			}

			int sk_com=gplay_sys.get_opt_use_flg(Glb.Wk.game_system);
			// A -1 result is read again but then treated as 1, so an unknown setting allows the
			// save.
			if(sk_com==-1){
				sk_com=gplay_sys.get_opt_use_flg(Glb.Wk.game_system);
				sk_com=1;
			}
			// Modes 1 and 2 save even when the option flag is 0.
			if(sk_com!=0 || mode==1 || mode==2){
				gplay_sys.game_save_all(Glb.Wk.game_system,mode);
				rt=1;
			}
			
		}
		return rt;
	}

	//Dialog状態取得
	public static int gplay_status_chk(){
		int rt = 0;
		if (gplay_sys != null) {
			return gplay_sys.status_chk();
		}
		return rt;
	}

	//Dealog呼び出し
	public static void dialog_req(string title, string msg,string btn1, string btn2, string btn3, string ext, System.Action<int> cb){
		if (gplay_sys != null) {
			// The sixth argument is always passed as an empty string.
			gplay_sys.dialog_req(title, msg,btn1,btn2,btn3, string.Empty, ext,cb);
		}
	}
	//保存データ番号（クラウド上に最終保存したバージョン）SAVEDATAを
	//取得
	public static int last_save_status_get(){
		// Returns -1 while no GPLAY component has been found.
		int num=-1;
		if (gplay_sys != null) {
			num = gplay_sys.last_save_status_get();
		}
		return num;
	}

	//保存データ番号（クラウド上に最終保存したバージョン）SAVEDATAを
	//設定
	public static void last_save_status_set(int num){
		if (gplay_sys != null) {
			gplay_sys.last_save_status_set(num);
		}
	}

	//クラウドバージョンチェック要求
	public static void chk_cloud_ver(){
		if (gplay_sys != null) {
			gplay_sys.get_cloud_data_ver(Glb.Wk.game_system,-1);
			// The update check runs only when the version request leaves next_synch_chk_flg at 1.
			if(gplay_sys.next_synch_chk_flg==1){
				gplay_sys.chk_update(Glb.Wk.game_system);
			}
		}
	}

	public static void gsys_login_dialog(){
		if (gplay_sys != null) {
			gplay_sys.gplay_login_dialog();
		}
	}

	//クラウドバージョン取得　１＝ローカル　それ以外＝サーバー
	public static int get_cloud_version(int mode){
		// Mode 1 returns the local version and any other mode the server version; 0 is returned
		// while gplay_sys is absent.
		int ret=0;
		if (gplay_sys != null) {
			if(mode==1){
				ret = gplay_sys.final_local_version;
			}else{
				ret = gplay_sys.final_server_version;
			}
		}
		return ret;
	}

	//各種フラグ類
	public static int get_opt_use_flg(){
		int ret=0;
		if (gplay_sys != null) {
			ret=gplay_sys.get_opt_use_flg(Glb.Wk.game_system);
		}
		return ret;
	}

	public static void set_opt_use_flg(int num){
		if (gplay_sys != null) {
			gplay_sys.set_opt_use_flg(Glb.Wk.game_system,num);
		}
	}

	public static int get_never_flg(int mode){
		int ret=0;
		if (gplay_sys != null) {
			// Mode -1 returns the raw forever flag. Mode 0 maps the full option flag: -1 or 1
			// gives 0 and anything else gives 1. Other modes map the forever flag so that only 1
			// gives 1.
			if(mode==-1){
				return gplay_sys.get_forever_flg(Glb.Wk.game_system);
			}else if(mode==0){
				ret=gplay_sys.get_opt_use_flg_full(Glb.Wk.game_system);
				if(ret==-1){
					ret=0;
				}else if(ret==1){
					ret=0;
				}else{
					ret=1;
				}
			}else{
				ret=gplay_sys.get_forever_flg(Glb.Wk.game_system);
				if(ret==-1){
					ret=0;
				}else if(ret==1){
					ret=1;
				}else{
					ret=0;
				}
			}
		}
		return ret;
	}

	//テスト用　
	public static void cloud_save_set(){
		// Makes the next cloud_update_chk return 1 once.
		test_cloud_save_flg=1;
	}

	public static int cloud_update_chk(){
		if (gplay_sys != null) {
			// When this check is nonzero, kakin_hensu is reloaded from data index 6 with a byte
			// length of twice its element count.
			if(gplay_sys.cloud_update_chk_agp()!=0){
				Glb.Wk.game_system.data_idx_load_short(Glb.Wk.game_system.gameLibWork,Glb.Wk.game_system.gameLibWork.kakin_hensu,6,Glb.Wk.game_system.gameLibWork.kakin_hensu.Length * 2);
			}
		}
		int ret=0;
		// The test flag is consumed first, so that call skips the GPLAY query.
		if(test_cloud_save_flg!=0){
			test_cloud_save_flg=0;
			return 1;
		}else{
			if (gplay_sys != null) {
				ret=gplay_sys.cloud_update_chk();
			}
			return ret;
		}
	}
}
