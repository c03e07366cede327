using UnityEngine;

public class light10 : MonoBehaviour {
	private Light li;
	private int time;
	private float sub_num;

	// Use this for initialization
	void Start () {
		// Requires a Light on the same object; Start reads li.range without a null check.
		li = (Light)GetComponent("Light");
		// Frames to wait before shrinking; this light lasts longest.
		time = 140;
		//エフェクトサイズに応じてライト地を補正
		if(Glb.Wk.game_system.req_efe_size != 1){
			li.range += li.range * (Glb.Wk.game_system.req_efe_size - 1)/2;
			// Base step here is 3, so size 3 gives 3*(3-1)/2 = 3 per frame.
			sub_num += 3 * (Glb.Wk.game_system.req_efe_size - 1)/2;
		}
		else{
			sub_num = 3;
		}
	}

	// Update is called once per frame
	void Update () {
		//消えるまでの時間を待つ
		if(time!=0){
			time--;
		}
		//ライトの範囲を0にして消す
		else{
			// Shrinks by sub_num every frame once the wait is over.
			if(li!=null) li.range-=sub_num;
		}
	}
}
