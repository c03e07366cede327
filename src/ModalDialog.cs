using UnityEngine;

public class ModalDialog : MonoBehaviour {
	public class ModalBool {
		public ModalBool(bool b) { }
	}
}
