// Stands in for the Google Play Games plug-in's social platform (GPGSocial), which GPLAY sets on
// Social.Active: the local user signs in through NerdGPG, and achievement progress is recorded
// locally in Application.persistentDataPath/achievements.txt (one "id<TAB>percent" a line; a
// report never lowers a recorded value, and nothing is recorded while signed out).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GPGSocial : ISocialPlatform
{
	class LocalUser : ILocalUser
	{
		public bool authenticated { get { return NerdGPG.Instance().signedIn; } }
		public void Authenticate(Action<bool> callback) { NerdGPG.Instance().signIn(callback); }
	}

	readonly LocalUser user = new LocalUser();

	public ILocalUser localUser { get { return user; } }

	static string File_ { get { return Path.Combine(Application.persistentDataPath, "achievements.txt"); } }

	/// <summary>The recorded progress of each achievement, in percent.</summary>
	public static Dictionary<string, double> Recorded()
	{
		Dictionary<string, double> rec = new Dictionary<string, double>();
		if (File.Exists(File_))
			foreach (string line in File.ReadAllLines(File_)) {
				string[] kv = line.Split('\t');
				if (kv.Length == 2) rec[kv[0]] = double.Parse(kv[1], CultureInfo.InvariantCulture);
			}
		return rec;
	}

	public void ReportProgress(string achievementID, double progress, Action<bool> callback)
	{
		if (!user.authenticated) { callback?.Invoke(false); return; }
		Dictionary<string, double> rec = Recorded();
		if (!rec.TryGetValue(achievementID, out double old) || progress > old) rec[achievementID] = progress;
		File.WriteAllLines(File_, rec.Select(kv => kv.Key + "\t" + kv.Value.ToString(CultureInfo.InvariantCulture)));
		callback?.Invoke(true);
	}

	/// <summary>No screen: the recorded achievements are written to the log.</summary>
	public void ShowAchievementsUI()
	{
		foreach (KeyValuePair<string, double> kv in Recorded()) Debug.Log("Achievement " + kv.Key + " " + kv.Value + "%");
	}
}
