using UnityEngine;

// 文字（Shift-JIS の変換、メッセージのコマンド読み取り、ページ送り）と端末・リンクの処理。
public partial class gameSystem
{
	// シナリオデータの文字コード（Shift-JIS）
	System.Text.Encoding sjis_encoding;

	#region text

	/// <summary>
	/// Gets the Shift-JIS table (code page 932) that the script data is written in.
	/// </summary>
	void sjis_tbl_set()
	{
		System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
		sjis_encoding = System.Text.Encoding.GetEncoding(932);
	}

	/// <summary>
	/// Decodes len bytes of Shift-JIS at data[idx].
	/// </summary>
	string sjis_to_unicode(sbyte[] data, int idx, int len)
	{
		if (sjis_encoding == null) {
			sjis_tbl_set();
		}
		byte[] buf = new byte[len];
		System.Buffer.BlockCopy(data, idx, buf, 0, len);
		return sjis_encoding.GetString(buf);
	}

	/// <summary>
	/// Reads a decimal number in str from idx up to the first character of end_cod. Other
	/// characters on the way (a quote, spaces) are passed over, and a '-' makes it negative. The
	/// character that ended it goes to app.str_end_cod and app.str_num_idx is left just past it,
	/// so calls can follow one another along "(12,-3)". The end of the string counts as ')'.
	/// </summary>
	int str_num_get(GameLib app, string str, int idx, string end_cod)
	{
		int num = 0;
		int sign = 1;

		while (idx < str.Length && end_cod.IndexOf(str[idx]) < 0) {
			char c = str[idx];
			if (c >= '0' && c <= '9') {
				num = num * 10 + (c - '0');
			} else if (c == '-') {
				sign = -1;
			}
			idx++;
		}
		if (idx < str.Length) {
			app.str_end_cod = str[idx];
			idx++;
		} else {
			app.str_end_cod = ')';
		}
		app.str_num_idx = idx;
		return num * sign;
	}

	/// <summary>
	/// Reads one named command such as "FEQ12.3" from idx up to the first character of end_cod:
	/// the letters go to app.msg_cmd_str and the numbers after them, split by any other
	/// character, to app.msg_num (app.msg_num_cnt of them). The ending character and the position
	/// after it are left as str_num_get leaves them.
	/// </summary>
	void msg_cmd_get(GameLib app, string str, int idx, string end_cod)
	{
		System.Text.StringBuilder name = new System.Text.StringBuilder();
		int num = 0;
		int sign = 1;
		bool in_num = false;

		app.msg_num_cnt = 0;
		while (idx < str.Length && end_cod.IndexOf(str[idx]) < 0) {
			char c = str[idx];
			if (c >= '0' && c <= '9') {
				num = num * 10 + (c - '0');
				in_num = true;
			} else {
				if (in_num) {
					if (app.msg_num_cnt < app.msg_num.Length) {
						app.msg_num[app.msg_num_cnt++] = num * sign;
					}
					num = 0;
					sign = 1;
					in_num = false;
				}
				if (c == '-') {
					sign = -1;
				} else if (app.msg_num_cnt == 0 && ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))) {
					name.Append(c);
				}
			}
			idx++;
		}
		if (in_num && app.msg_num_cnt < app.msg_num.Length) {
			app.msg_num[app.msg_num_cnt++] = num * sign;
		}
		app.msg_cmd_str = name.ToString();
		if (idx < str.Length) {
			app.str_end_cod = str[idx];
			idx++;
		} else {
			app.str_end_cod = ')';
		}
		app.str_num_idx = idx;
	}

	/// <summary>
	/// Goes on to the next page of the message. The page shown is cleared, with the marks that
	/// keep each command of a page to one run, so the commands of the next page all run. A jump
	/// set by J, R or j is taken here; when the message has ended the window closes and a warp it
	/// asked for is made. Mode 1 is a page sent on by the select key, which is used up.
	/// </summary>
	void next_msg_set(GameLib app, int mode)
	{
		scr_msg_clr(app);

		app.mes_fuki_bit = 0;
		app.mes_flg_bit = app.mes_hen_bit = app.mes_befe_bit = 0;
		app.item_set_flg = app.item_clr_flg = app.top_msg_set_flg = app.tefe_set_flg = 0;
		app.mes_medal_flg = app.mes_gold_flg = app.mes_vib_flg = 0;
		app.scr_bgm_req_flg = app.scr_snd_req_flg = 0;
		app.mes_kakin_point_flg = 0;

		mes_chr_make_chk(app);
		msg_jmp_chk(app);

		if (app.scr_msg_idx == -1) {
			app.cptDrw &= ~app.msgFlg;
			app.map_rewrite_flg = 1;
			mes_worp_chk(app);
		}

		if (mode == 1) {
			shared_data.joyTrg &= ~_KEY_DIR_SELECT;
		}
	}

	/// <summary>
	/// Draws one run of message text. col_atr is the script colour number (top_msg_col_tbl),
	/// cen_flg centres the run on x, and type is the drawString_sub style (2 bold, 4 outline, 8
	/// shadow); the chosen line of a choice comes with 2.
	/// </summary>
	void code_string_draw(GameLib app, string str, int x, int y, int col_atr, int cen_flg, int type)
	{
		__setColor(app, top_msg_col_tbl[col_atr % top_msg_col_tbl.Length]);
		drawString_sub(app, str, x, y, (type & ~1) | ((cen_flg != 0) ? 1 : 0));
	}

	#endregion

	#region device

	/// <summary>
	/// 1 when the application has been altered after it was built.
	/// </summary>
	int crack_chk()
	{
		if (Application.genuineCheckAvailable && !Application.genuine) {
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// 1 on an Xperia PLAY, the phone with the slide-out game pad (by the model name from the
	/// plug-in).
	/// </summary>
	int xplay_chk()
	{
		string[] xplay_model_tbl = { "R800", "SO-01D", "Z1i" };
		if (model_name == null) {
			return 0;
		}
		for (int i = 0; i < xplay_model_tbl.Length; i++) {
			if (model_name.StartsWith(xplay_model_tbl[i])) {
				return 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// 1 while a game pad is there to play with (the pad slid out shows as a joystick).
	/// </summary>
	int xplay_key_chk()
	{
		string[] names = Input.GetJoystickNames();
		for (int i = 0; i < names.Length; i++) {
			if (!string.IsNullOrEmpty(names[i])) {
				return 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Opens a page: on a phone the app link (url), elsewhere the web page (url2).
	/// </summary>
	void jump_web_page2(string url, string url2)
	{
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			Application.OpenURL(url);
		} else {
			Application.OpenURL(url2);
		}
	}

	/// <summary>
	/// Opens the mail app to write an inquiry, with the version and the device already in it.
	/// </summary>
	void otoiawase_req()
	{
		string title;
		string body;
		if (japan) {
			title = "お問い合わせ";
			body = "バージョン: " + ver_str + "\n機種: " + model_name + "\nOS: " + SystemInfo.operatingSystem + "\n\n";
		} else {
			title = "Inquiry";
			body = "Version: " + ver_str + "\nDevice: " + model_name + "\nOS: " + SystemInfo.operatingSystem + "\n\n";
		}
		Application.OpenURL("mailto:?subject=" + System.Uri.EscapeDataString(title) + "&body=" + System.Uri.EscapeDataString(body));
	}

	// 全画面でムービーを再生（タップで止められる）
	void play_movie(string path)
	{
		Handheld.PlayFullScreenMovie(path, Color.black, FullScreenMovieControlMode.CancelOnInput);
	}

	#endregion
}
