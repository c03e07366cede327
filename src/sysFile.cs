using UnityEngine;
using System.IO;

/// <summary>
/// Reads resource files (TextAsset data under Assets/Resources, named without extension) and
/// writes files.
/// </summary>
public class sysFile {

	// リソースファイル読み込み（無ければ長さ０）
	public static byte[] fread(string name) {
		int size;
		byte[] buf = fread_buff(name, out size);
		if (buf == null) {
			buf = new byte[0];
		}
		return buf;
	}

	// リソースファイル読み込み（無ければ null、size は 0）
	public static byte[] fread_buff(string name, out int size) {
		TextAsset ta = Resources.Load(name) as TextAsset;
		if (ta == null) {
			size = 0;
			return null;
		}
		byte[] buf = ta.bytes;
		size = buf.Length;
		return buf;
	}

	// buf の先頭 size バイトを path に書き込む
	public static void fwrite(string path, byte[] buf, int size) {
		string dir = Path.GetDirectoryName(path);
		if (dir != string.Empty) {
			Directory.CreateDirectory(dir);
		}
		using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) {
			fs.Write(buf, 0, size);
		}
	}
}
