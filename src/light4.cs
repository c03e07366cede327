using UnityEngine;

public class light4 : MonoBehaviour {
	private Light li;
	private int time;
	private float sub_num;

	// Use this for initialization
	void Start () {
		// Requires a Light on the same object; Start reads li.range without a null check.
		li = (Light)GetComponent("Light");
		// Frames to wait before the light starts shrinking.
		time = 100;
		//エフェクトサイズに応じてライト地を補正
		if(Glb.Wk.game_system.req_efe_size != 1){
			// Range grows by half the size excess: size 3 gives range + range*1, doubling it.
			li.range += li.range * (Glb.Wk.game_system.req_efe_size - 1)/2;
			sub_num += 1 * (Glb.Wk.game_system.req_efe_size - 1)/2;
		}
		else{
			sub_num = 1;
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
