// Stands in for the Unity engine: Social and the social platform interfaces that the game's
// platform plug-in fills. The local user and the reports go to whichever platform is active.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class Achievement { }
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		public static ISocialPlatform Active;
		public static ILocalUser localUser { get { return Active?.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active?.ShowAchievementsUI(); }
	}
}
