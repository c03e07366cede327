using UnityEngine;

/// <summary>
/// The modal dialog GPLAY shows: a message (with an optional title), one to three buttons and
/// an optional check box, drawn from OnGUI by ModalDialogGui. A pressed button closes the
/// dialog and calls the user's ModalSelectedButton1/2/3 with the dialog's id, which is its
/// title, or its message when there is no title.
/// </summary>
public class ModalDialog : MonoSingleton<ModalDialog> {
	public class ModalBool {
		public bool value;
		public ModalBool(bool b) {
			value = b;
		}
	}

	private bool show_flg;
	private string title = string.Empty;
	private string msg = string.Empty;
	private string[] btn = new string[3];
	private string chk_str = string.Empty;
	private bool chk_flg;
	private IModalDialogUser user;

	// ボタン１つ
	public void Show(string msg, string btn1, IModalDialogUser user) {
		Show(string.Empty, btn1, string.Empty, string.Empty, string.Empty, user, msg);
	}

	// ボタン２つ（btn2 が空なら１つ）
	public void Show(string title, string btn1, string btn2, IModalDialogUser user, string msg) {
		Show(title, btn1, btn2, string.Empty, string.Empty, user, msg);
	}

	// ボタン３つ（空のボタンは出さない）、chk が空でなければチェックボックス付き
	public void Show(string title, string btn1, string btn2, string btn3, string chk, IModalDialogUser user, string msg) {
		this.title = title ?? string.Empty;
		this.msg = msg ?? string.Empty;
		btn[0] = btn1 ?? string.Empty;
		btn[1] = btn2 ?? string.Empty;
		btn[2] = btn3 ?? string.Empty;
		chk_str = chk ?? string.Empty;
		this.user = user;
		show_flg = true;
	}

	// チェックボックスの状態（1＝チェック）
	public int get_chk_flg() {
		return chk_flg ? 1 : 0;
	}

	public void clr_chk_flg() {
		chk_flg = false;
	}

	// OnGUI から呼ぶ
	public void ModalDialogGui() {
		if (!show_flg) {
			return;
		}
		float w = Screen.width * 0.8f;
		float h = Screen.height * 0.7f;
		float x = (Screen.width - w) / 2;
		float y = (Screen.height - h) / 2;
		float ty = y + 8;

		GUI.Box(new Rect(x, y, w, h), string.Empty);
		if (title != string.Empty) {
			GUI.Label(new Rect(x + 16, ty, w - 32, 32), title);
			ty += 40;
		}
		GUI.Label(new Rect(x + 16, ty, w - 32, y + h - 120 - ty), msg);
		if (chk_str != string.Empty) {
			chk_flg = GUI.Toggle(new Rect(x + 16, y + h - 104, w - 32, 40), chk_flg, chk_str);
		}

		int num = 0;
		for (int ii = 0; ii < 3; ii++) {
			if (btn[ii] != string.Empty) {
				num++;
			}
		}
		if (num == 0) {
			return;
		}
		float bw = (w - 16 * (num + 1)) / num;
		int pos = 0;
		for (int ii = 0; ii < 3; ii++) {
			if (btn[ii] == string.Empty) {
				continue;
			}
			if (GUI.Button(new Rect(x + 16 + pos * (bw + 16), y + h - 56, bw, 48), btn[ii])) {
				selected(ii);
				return;
			}
			pos++;
		}
	}

	// 閉じてから押されたボタンを知らせる（コールバックが次のダイアログを出せるように）
	private void selected(int no) {
		string id = (title != string.Empty) ? title : msg;
		IModalDialogUser u = user;
		show_flg = false;
		user = null;
		if (u == null) {
			return;
		}
		switch (no) {
		case 0:
			u.ModalSelectedButton1(id);
			break;
		case 1:
			u.ModalSelectedButton2(id);
			break;
		default:
			u.ModalSelectedButton3(id);
			break;
		}
	}
}
