using UnityEngine;
using System.Collections.Generic;

// 描画リクエスト（req_ の配列）をレイヤーごとのカメラとメッシュに流す処理と、テクスチャ・マテリアル。
public partial class gameSystem
{
	// 2D 描画用マテリアル（テクスチャ番号と加算かどうかで共有する）
	Dictionary<int, Material> mat2d_dict = new Dictionary<int, Material>();
	// makeMaterial で作った 3D 用マテリアル（テクスチャ番号ごと）
	Material[] mat_tbl = new Material[200];
	int[] mat_tbl_key = new int[200];
	// makeTexture_png で読んだ（リソースのままの）テクスチャか
	bool[] tex_png_flg = new bool[200];

	// 2D レイヤーのカメラは手前ほど z の大きい頂点を見る。リクエスト番号が z になるので、この位置から -z 向きに見る
	const float G2D_CAM_Z = REQ_MAX + 1;

	#region 2D layer

	/// <summary>
	/// Fits a w x h screen into the main camera as large as it fits, centred, and gets every layer
	/// object ready to carry the 2D mesh. Also loads the font used for text.
	/// </summary>
	void g2d_init(int w, int h)
	{
		float pw = camera.pixelWidth;
		float ph = camera.pixelHeight;

		// 縦横どちらか小さい方の倍率で全体を入れる。余りは左右（上下）に半分ずつ
		view_scale = Mathf.Min(pw / w, ph / h);
		view_x = (pw - w * view_scale) / 2;
		view_y = (ph - h * view_scale) / 2;

		for (int i = 0; i < gcam_tbl.Length; i++) {
			GameObject cobj = gcam_tbl[i];
			cobj.layer = i;
			cobj.camera.clearFlags = CameraClearFlags.Depth;	// 下のレイヤーの絵を残す
			cobj.camera.depth = i;
			cobj.camera.cullingMask = 1 << i;
			cobj.SetActive(false);

			GameObject gobj = gobj2d_tbl[i];
			gobj.layer = i;
			gobj.transform.position = new Vector3(0, 0, 0);
			gobj.transform.rotation = Quaternion.identity;
			gobj.transform.localScale = new Vector3(1, 1, 1);
			MeshFilter mf = gobj.GetComponent<MeshFilter>();
			if (mf == null) {
				mf = gobj.AddComponent<MeshFilter>();
			}
			if (mf.mesh == null) {
				mf.mesh = new Mesh();
			}
			mf.mesh.MarkDynamic();
			if (gobj.GetComponent<MeshRenderer>() == null) {
				gobj.AddComponent<MeshRenderer>();
			}
			gobj.SetActive(false);
		}
		cam_layer = 1;
		end_cam_layer = 1;

		tex_font_init();
		g3d_init();
	}

	/// <summary>
	/// Starts a frame: the layers drawn last frame (1 up to end_cam_layer) are switched off and the
	/// first layer is taken again. Layer 0 is left to the main camera (the screen clear).
	/// </summary>
	public void req_init()
	{
		for (int i = 1; i <= end_cam_layer && i < gcam_tbl.Length; i++) {
			gcam_tbl[i].SetActive(false);
			gobj2d_tbl[i].SetActive(false);
		}
		cam_layer = 1;
		req_cnt = 0;
		// 3D オブジェクトは Geometry の順番から、リクエスト順に並ぶ
		g3d_req_cnt = 2000;
		font_str_req_dict.Clear();
	}

	/// <summary>
	/// Opens the current layer for 2D requests. Its camera is orthographic over the screen in
	/// pixels (x right, y down), zoomed about the screen centre.
	/// </summary>
	public void g2d_req_init(float zoom)
	{
		if (cam_layer >= gcam_tbl.Length) {
			cam_layer = gcam_tbl.Length - 1;
		}
		gcam = gcam_tbl[cam_layer];
		gobj2d = gobj2d_tbl[cam_layer];

		Camera cam = gcam.camera;
		cam.depth = (float)cam_layer;
		cam.cullingMask = 1 << cam_layer;
		cam.rect = new Rect(view_x / camera.pixelWidth, view_y / camera.pixelHeight,
		                    screen_width * view_scale / camera.pixelWidth, screen_height * view_scale / camera.pixelHeight);
		cam.orthographic = true;
		cam.orthographicSize = screen_height / 2.0f / zoom;
		cam.near = 0.5f;
		cam.far = G2D_CAM_Z + 1;
		// X 軸で 180 度回すと上が -y、前が -z になる
		cam.transform.position = new Vector3(screen_width / 2.0f, screen_height / 2.0f, G2D_CAM_Z);
		cam.transform.rotation = Quaternion.Euler(180f, 0f, 0f);

		gcam.SetActive(true);
		gobj2d.SetActive(true);
	}

	/// <summary>
	/// Ends the current layer: the queued requests (0 .. req_cnt-1) become the layer object's mesh,
	/// one sub-mesh per run of requests that share a texture and blend, in request order. The next
	/// request goes to the layer above. Mode 0 drops the requests without drawing them.
	/// </summary>
	public void req_flush(int mode)
	{
		dynamic_font_pos_recalc();

		if (gobj2d != null) {
			Mesh mesh = gobj2d.GetComponent<MeshFilter>().mesh;
			MeshRenderer ren = gobj2d.GetComponent<MeshRenderer>();
			mesh.Clear();

			if (mode != 0 && req_cnt > 0) {
				List<Vector3> vert = new List<Vector3>();
				List<Vector2> uv = new List<Vector2>();
				List<Color> col = new List<Color>();
				List<List<int>> tri = new List<List<int>>();
				List<Material> mats = new List<Material>();
				int key_old = int.MinValue;
				List<int> now_tri = null;

				for (int i = 0; i < req_cnt; i++) {
					int vcnt = req_vcnt[i];
					if (vcnt < 3) {
						continue;
					}
					// bit0 はテクスチャ付き。加算は KEY_DIR_4（透明度付きのときは 4096 のまま来る）
					int tno = ((req_flg[i] & 1) != 0) ? req_tno[i] : -1;
					int add = ((req_flg[i] & (KEY_DIR_4 | 0x1000)) != 0) ? 1 : 0;
					int key = (tno + 1) * 2 + add;
					if (key != key_old) {
						now_tri = new List<int>();
						tri.Add(now_tri);
						mats.Add(mat2d_get(tno, add));
						key_old = key;
					}
					int top = vert.Count;
					for (int j = 0; j < vcnt; j++) {
						vert.Add(req_vert[i][j]);
						col.Add(req_col[i][j]);
						uv.Add((tno >= 0) ? req_uv[i][j] : new Vector2(0, 0));
					}
					now_tri.Add(top);
					now_tri.Add(top + 1);
					now_tri.Add(top + 2);
					if (vcnt == 4) {
						now_tri.Add(top);
						now_tri.Add(top + 2);
						now_tri.Add(top + 3);
					}
				}

				mesh.vertices = vert.ToArray();
				mesh.uv = uv.ToArray();
				mesh.colors = col.ToArray();
				mesh.subMeshCount = tri.Count;
				for (int s = 0; s < tri.Count; s++) {
					mesh.SetTriangles(tri[s].ToArray(), s);
				}
				mesh.RecalculateBounds();
				ren.sharedMaterials = mats.ToArray();
			}
			gobj2d.layer = cam_layer;
		}

		req_cnt = 0;
		if (cam_layer < gcam_tbl.Length - 1) {
			cam_layer++;
		}
	}

	/// <summary>
	/// The material for a run of 2D requests: vertex-coloured sprites, alpha or additive, and text
	/// on the font texture (slot 199). tno -1 is an untextured fill. The texture is taken again each time, as slots are reloaded.
	/// </summary>
	Material mat2d_get(int tno, int add)
	{
		int key = (tno + 1) * 2 + add;
		Material mat;
		if (!mat2d_dict.TryGetValue(key, out mat) || mat == null) {
			if (add != 0) {
				mat = new Material(Shader.Find("Particles/Additive"));
			} else if (tno == 199) {
				// 199 は動的フォントのテクスチャ（アルファだけ持つ）
				mat = new Material(Shader.Find("GUI/Text Shader"));
			} else {
				mat = new Material(Shader.Find("Sprites/Default"));
			}
			mat2d_dict[key] = mat;
		}
		mat.mainTexture = (tno >= 0) ? tex_tbl[tno] : null;
		return mat;
	}

	/// <summary>
	/// Switches every layer camera off (while the application is paused).
	/// </summary>
	public void g2d_camera_disable()
	{
		for (int i = 0; i < gcam_tbl.Length; i++) {
			gcam_tbl[i].camera.enabled = false;
		}
	}

	public void g2d_camera_enable()
	{
		for (int i = 0; i < gcam_tbl.Length; i++) {
			gcam_tbl[i].camera.enabled = true;
		}
	}

	#endregion

	#region texture

	// テクスチャの設定。mode 1 はバイリニア、0 はニアレスト
	void tex_param_set(Texture2D tex, int mode)
	{
		tex.filterMode = (mode != 0) ? FilterMode.Bilinear : FilterMode.Point;
		tex.wrapMode = TextureWrapMode.Clamp;
	}

	// スロットに前のテクスチャが残っていたら、読み方に合わせて解放する
	void tex_slot_free(int no)
	{
		if (tex_tbl[no] != null) {
			if (tex_png_flg[no]) {
				Resources.UnloadAsset(tex_tbl[no]);
			} else {
				Destroy(tex_tbl[no]);
			}
			tex_tbl[no] = null;
		}
		tex_png_flg[no] = false;
	}

	/// <summary>
	/// Makes texture slot no from image file data (PNG). Returns no, or -1 when the data is no
	/// image.
	/// </summary>
	int makeTexture(int no, byte[] buf, int mode)
	{
		tex_slot_free(no);
		if (buf == null) {
			return -1;
		}
		Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		if (!tex.LoadImage(buf)) {
			Destroy(tex);
			return -1;
		}
		tex_param_set(tex, mode);
		tex_tbl[no] = tex;
		return no;
	}

	/// <summary>
	/// Makes texture slot no from a resource. The name may carry an extension ("mon/boss00p0.bytes",
	/// "tex/title1.png"), which resource names leave off. Image data kept as a data file is
	/// decoded; an imported texture is copied, so the slot always owns its texture and
	/// deleteTexture can destroy it.
	/// </summary>
	int makeTexture(int no, string name, int mode)
	{
		string res_name = name;
		int dot = name.LastIndexOf('.');
		if (dot > name.LastIndexOf('/')) {
			res_name = name.Substring(0, dot);
		}
		int size;
		byte[] buf = sysFile.fread_buff(res_name, out size);
		if (buf != null) {
			return makeTexture(no, buf, mode);
		}
		tex_slot_free(no);
		Texture2D src = Resources.Load(res_name) as Texture2D;
		if (src == null) {
			return -1;
		}
		Texture2D tex = Instantiate(src) as Texture2D;
		tex_param_set(tex, mode);
		tex_tbl[no] = tex;
		return no;
	}

	/// <summary>
	/// Puts the imported texture resource name in slot no as it is (freed with deleteTexture2).
	/// </summary>
	int makeTexture_png(int no, string name, int mode)
	{
		tex_slot_free(no);
		Texture2D tex = Resources.Load(name) as Texture2D;
		if (tex == null) {
			return -1;
		}
		tex_param_set(tex, mode);
		tex_tbl[no] = tex;
		tex_png_flg[no] = true;
		return no;
	}

	// makeTexture で作ったテクスチャの解放
	void deleteTexture(int no)
	{
		if (no < 0 || no >= tex_tbl.Length) {
			return;
		}
		if (tex_tbl[no] != null) {
			Destroy(tex_tbl[no]);
			tex_tbl[no] = null;
		}
		tex_png_flg[no] = false;
	}

	// makeTexture_png で読んだテクスチャの解放
	void deleteTexture2(int no)
	{
		if (no < 0 || no >= tex_tbl.Length) {
			return;
		}
		if (tex_tbl[no] != null) {
			Resources.UnloadAsset(tex_tbl[no]);
			tex_tbl[no] = null;
		}
		tex_png_flg[no] = false;
	}

	int tex_getWidth(int no)
	{
		if (no < 0 || tex_tbl[no] == null) {
			return 0;
		}
		return tex_tbl[no].width;
	}

	int tex_getHeight(int no)
	{
		if (no < 0 || tex_tbl[no] == null) {
			return 0;
		}
		return tex_tbl[no].height;
	}

	#endregion

	#region material

	// シェーダー（0 = 汎用の透過、1 = allpurpose_advenced 用の Standard）
	static readonly string[] mat_shader_tbl = { "Unlit/Transparent", "Standard" };
	// ブレンド係数（src は低い 4 ビット、dst は高い 4 ビットで指定される番号）
	static readonly UnityEngine.Rendering.BlendMode[] mat_src_blend_tbl = {
		UnityEngine.Rendering.BlendMode.SrcAlpha, UnityEngine.Rendering.BlendMode.One,
	};
	static readonly UnityEngine.Rendering.BlendMode[] mat_dst_blend_tbl = {
		UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha, UnityEngine.Rendering.BlendMode.One,
	};
	static readonly UnityEngine.Rendering.CompareFunction[] mat_ztest_tbl = {
		UnityEngine.Rendering.CompareFunction.LessEqual, UnityEngine.Rendering.CompareFunction.Always,
	};

	/// <summary>
	/// The material for a model part drawn with texture slot tex_no. shader picks the shader,
	/// src_idx and dst_idx the blend factors (dst 1 is additive), cull turns back faces off,
	/// zwrite writes depth, mode is the Standard shader's rendering mode (2 = fade), ztest 1 draws
	/// over everything. One material per slot is kept and handed out again while the settings and
	/// texture are the same; reset_mode 1 (textures rebuilt after a release) makes it anew.
	/// </summary>
	public Material makeMaterial(int shader, int src_idx, int dst_idx, int cull, int zwrite, int mode, int ztest, int tex_no, int reset_mode)
	{
		int key = shader | (src_idx << 4) | (dst_idx << 8) | (cull << 12) | (zwrite << 16) | (mode << 20) | (ztest << 24);
		Material mat = mat_tbl[tex_no];

		if (reset_mode == 0 && mat != null && mat_tbl_key[tex_no] == key && mat.mainTexture == tex_tbl[tex_no]) {
			return mat;
		}

		mat = new Material(Shader.Find(mat_shader_tbl[shader]));
		mat.mainTexture = tex_tbl[tex_no];
		mat.SetInt("_SrcBlend", (int)mat_src_blend_tbl[src_idx]);
		mat.SetInt("_DstBlend", (int)mat_dst_blend_tbl[dst_idx]);
		mat.SetInt("_ZWrite", zwrite);
		mat.SetInt("_ZTest", (int)mat_ztest_tbl[ztest]);
		mat.SetInt("_Cull", (int)((cull != 0) ? UnityEngine.Rendering.CullMode.Back : UnityEngine.Rendering.CullMode.Off));
		if (shader == 1) {
			mat.SetFloat("_Mode", mode);
			if (mode >= 2) {
				mat.EnableKeyword("_ALPHABLEND_ON");
			}
		}
		mat_tbl[tex_no] = mat;
		mat_tbl_key[tex_no] = key;
		return mat;
	}

	/// <summary>
	/// Model materials named for additive drawing (加算, "kasan" in the name) get 1.
	/// </summary>
	public int KasanMaterialChk(string name)
	{
		if (name != null && name.IndexOf("kasan", System.StringComparison.OrdinalIgnoreCase) >= 0) {
			return 1;
		}
		return 0;
	}

	#endregion
}
