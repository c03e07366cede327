/*
 * Plays a particle effect and pushes flash and shake settings into shared game_system state as its
 * child emitters start, then destroys itself. Start scales the effect's speed and size from the
 * requested values and records the request index. It then finds the child named "shake" and up to
 * three children named "flush". Update copies each flash's color and size once and raises the
 * shake flag with this effect's id. It destroys the object when the main system dies or stalls,
 * decrementing req_efe_idx and setting GSYS.res_unload_req_flg.
 */
using UnityEngine;

public class star2 : MonoBehaviour {

	private ParticleSystem ps;
	private ParticleSystem ps2;
	private ParticleSystem[] psf = new ParticleSystem[3];
	private int pr_id;
	private bool shake_dat_set_flg;
	private bool[] flush_dat_set_flg = new bool[3];
	private float now_time;
	byte non_mov_time_cnt;

	// Use this for initialization
	void Start () {
		ps = (ParticleSystem)GetComponent("ParticleSystem");
		//アニメーション速度と大きさを設定
		ps.playbackSpeed = Glb.Wk.game_system.req_efe_speed;
		ps.startSize = ps.startSize * Glb.Wk.game_system.req_efe_size;
		pr_id = Glb.Wk.game_system.req_efe_idx;

		shake_dat_set_flg = false;
		flush_dat_set_flg[0] = false;
		flush_dat_set_flg[1] = false;
		flush_dat_set_flg[2] = false;
		//子オブジェクトのパーティクルオブジェクトを得る
		Transform[] allChildren = gameObject.GetComponentsInChildren<Transform>();
		foreach( Transform child in allChildren ){
			if(string.Compare(child.gameObject.name , "shake")== 0){
				ps2 = (ParticleSystem)child.gameObject.GetComponent("ParticleSystem");
				shake_dat_set_flg = true;
			}
			else if(string.Compare(child.gameObject.name , "flush")== 0){
				for(int i=0;i<3;i++){
					// Takes the first free slot, so a fourth "flush" child finds no slot and is
					// ignored.
					if(flush_dat_set_flg[i]==false){
						psf[i] = (ParticleSystem)child.gameObject.GetComponent("ParticleSystem");
						flush_dat_set_flg[i] = true;
						break;
					}
				}
			}
		}
		now_time = 0f;
		non_mov_time_cnt = 0;
	}
	
	// Update is called once per frame
	void Update () {

		//フラッシュ効果・画面揺れ効果の発動待ち
		for(int i=0;i<3;i++){
			if(flush_dat_set_flg[i] && psf[i].time!=0.0){
				Glb.Wk.game_system.cam_flush_col[i] = psf[i].startColor;
				// The cast truncates, so a start size of 0.7 becomes 0, which the next line raises
				// to 1.
				Glb.Wk.game_system.cam_flush_num[i] = (byte)(psf[i].startSize);
				//強さ入力ミス等によるエラーを回避
				if(Glb.Wk.game_system.cam_flush_num[i] <= 0 ) Glb.Wk.game_system.cam_flush_num[i] = 1;
				Glb.Wk.game_system.cam_flush_tim[i] = 0;
				Glb.Wk.game_system.cam_flush_flg[i] = true;
				flush_dat_set_flg[i] = false;
			}
		}
		if(shake_dat_set_flg && ps2.time!=0.0){
			Glb.Wk.game_system.cam_shake_set_id= pr_id;
			Glb.Wk.game_system.cam_shake_flg = true;
			Glb.Wk.game_system.cam_shake_time = 0;
			shake_dat_set_flg = false;
		}
		//発動が終わったらリセット
		if(ps2!=null && ps2.IsAlive()==false){
			// Only the effect that owns the shake clears it, so a shake set later by another
			// effect survives this one ending.
			if(Glb.Wk.game_system.cam_shake_set_id == pr_id){
				Glb.Wk.game_system.cam_shake_set_id= -1;
				Glb.Wk.game_system.cam_shake_flg = false;
				Glb.Wk.game_system.cam_shake_time = 0;
			}
		}
		//停止している時間を計測
		if(now_time != ps.time){
			now_time = ps.time;
			non_mov_time_cnt = 0;
		}
		else non_mov_time_cnt++;
		//パーティクルの処理が終わったらすぐに消す
		if(ps!=null){
			// If ps.time stays unchanged for 75 consecutive updates, the effect counts as finished
			// even while IsAlive is still true.
			if(ps.IsAlive()==false || non_mov_time_cnt >= 75){
				Glb.Wk.game_system.req_efe_idx--;
				Destroy(gameObject);
				GSYS.res_unload_req_flg = 1;
				//画面揺れ情報をリセット
				if(Glb.Wk.game_system.cam_shake_set_id == pr_id){
					Glb.Wk.game_system.cam_shake_set_id= -1;
					Glb.Wk.game_system.cam_shake_flg = false;
					Glb.Wk.game_system.cam_shake_time = 0;
				}
			}
		}
	}
}
