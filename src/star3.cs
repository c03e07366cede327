using UnityEngine;

public class star3 : MonoBehaviour {
	//オブジェクト関連
	private ParticleSystem ps;

	// Use this for initialization
	void Start () {
		ps = (ParticleSystem)GetComponent("ParticleSystem");
	}
	
	// Update is called once per frame
	void Update () {
		//パーティクル効果が切れたら終わる
		if(ps!=null && ps.IsAlive()==false){
			Destroy(gameObject);
			// Asks the game system to unload resources now that the effect is gone.
			GSYS.res_unload_req_flg = 1;
		}
	}
}
