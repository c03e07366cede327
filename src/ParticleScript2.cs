using UnityEngine;

/// <summary>
/// Sits on the scene object "Particle2". efe_particle_set asks it to place one effect: the
/// prefab is read from Resources by name and instantiated at the given place, scale and turn.
/// </summary>
public class ParticleScript2 : MonoBehaviour {

	/// <summary>
	/// Instantiates the effect resource name at (x, y, z) with scale (sx, sy, sz). The effect
	/// faces from tag towards tag2 when the two differ; otherwise it is turned rot_y degrees
	/// about y. z_vec (1 for the party side, -1 for the enemy side) tells the same facing as
	/// rot_y (0 or 180), so the turn is taken from rot_y alone. par_name, when not empty, is the
	/// name given to the made object, by which the caller finds it. Returns the object, or null
	/// when the resource is missing.
	/// </summary>
	public GameObject make_particle2(string name, float x, float y, float z, float sx, float sy, float sz,
	                                 float rot_y, float z_vec, Vector3 tag, Vector3 tag2, string par_name) {
		GameObject obj = null;
		GameObject res = Resources.Load(name) as GameObject;
		if (res != null) {
			Vector3 aim = tag2 - tag;
			Quaternion rot;
			if (aim.sqrMagnitude > 0.0001f) {
				rot = Quaternion.LookRotation(aim);
			} else {
				rot = Quaternion.Euler(0f, rot_y, 0f);
			}
			obj = (GameObject)Instantiate(res, new Vector3(x, y, z), rot);
			obj.transform.localScale = new Vector3(sx, sy, sz);
			if (!string.IsNullOrEmpty(par_name)) {
				obj.name = par_name;
			}
			// star2 takes the live count as its id at Start and gives it back when it removes
			// the effect.
			if (obj.GetComponent("star2") != null) {
				Glb.Wk.game_system.req_efe_idx++;
			}
		}
		return obj;
	}
}
