// Stands in for the Unity engine: Screen, Time, Application, PlayerPrefs, Debug, Handheld and WWW.
// Time counts the frames the host runs; the system language follows this machine's language setting;
// PlayerPrefs keeps its keys in a file; WWW fetches over HTTP(S), with hosts mapped by the WWW_HOST_MAP
// setting ("host=host:port;...", or "host=http://host:port" for a plain server) to a server on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width = 960;
		public static int height = 640;
	}

	public static class Time
	{
		public static int frameCount;
		public static float deltaTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); } }
		public static float realtimeSinceStartup;

		/// <summary>The host calls this once a frame.</summary>
		public static void NextFrame()
		{
			frameCount++;
			realtimeSinceStartup += deltaTime;
		}
	}

	public enum SystemLanguage { English = 10, Japanese = 22, Unknown = 42 }

	public enum RuntimePlatform { LinuxPlayer = 13, IPhonePlayer = 8, Android = 11 }

	public static class SystemInfo
	{
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		/// <summary>The build's integrity check: the stand-in can vouch for no build, so it answers
		/// that the check is there and the build is not genuine.</summary>
		public static bool genuineCheckAvailable { get { return true; } }
		public static bool genuine { get { return false; } }
		public static string persistentDataPath {
			get {
				string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		/// <summary>The system's language: this machine's language setting (LANG, LC_ALL).</summary>
		public static SystemLanguage systemLanguage {
			get {
				switch (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) {
				case "ja": return SystemLanguage.Japanese;
				case "en": return SystemLanguage.English;
				default: return SystemLanguage.Unknown;
				}
			}
		}
		public static bool quitRequested;
		public static readonly List<string> openedUrls = new List<string>();
		public static void Quit() { quitRequested = true; }
		public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL " + url); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> keys;
		static string File_ { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		static Dictionary<string, string> Keys {
			get {
				if (keys != null) return keys;
				keys = new Dictionary<string, string>();
				if (File.Exists(File_))
					foreach (string line in File.ReadAllLines(File_)) {
						int t = line.IndexOf('\t');
						if (t > 0) keys[Uri.UnescapeDataString(line.Substring(0, t))] = Uri.UnescapeDataString(line.Substring(t + 1));
					}
				return keys;
			}
		}

		public static void Save()
		{
			File.WriteAllLines(File_, Keys.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
		}
	}

	public static class Debug
	{
		/// <summary>Where Log writes; the host points it at standard output.</summary>
		public static Action<string> output = s => Console.WriteLine(s);
		public static void Log(object message) { output?.Invoke(message?.ToString()); }
	}

	public enum FullScreenMovieControlMode { CancelOnInput = 2 }

	public static class Handheld
	{
		public static int vibrateCount;
		public static string lastMovie;
		public static void Vibrate() { vibrateCount++; }
		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode mode) { lastMovie = path; }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task<byte[]> task;
		string failure;

		public WWW(string url)
		{
			this.url = MapHost(url);
			task = Fetch(this.url);
		}

		public readonly string url;

		static string MapHost(string url)
		{
			string map = Environment.GetEnvironmentVariable("WWW_HOST_MAP");
			if (string.IsNullOrEmpty(map)) return url;
			foreach (string pair in map.Split(';')) {
				string[] kv = pair.Split('=');
				if (kv.Length == 2 && Uri.TryCreate(url, UriKind.Absolute, out Uri u) && u.Host == kv[0].Trim())
					return (kv[1].Contains("://") ? kv[1].Trim() : u.Scheme + "://" + kv[1].Trim()) + u.PathAndQuery;
			}
			return url;
		}

		async Task<byte[]> Fetch(string u)
		{
			try {
				using (HttpResponseMessage r = await client.GetAsync(u).ConfigureAwait(false)) {
					if (!r.IsSuccessStatusCode) { failure = (int)r.StatusCode + " " + r.ReasonPhrase; return null; }
					return await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				}
			} catch (Exception e) {
				failure = e.Message;
				return null;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? failure : null; } }
		public byte[] bytes { get { return isDone ? task.Result : null; } }
		public void Dispose() { }
	}
}
