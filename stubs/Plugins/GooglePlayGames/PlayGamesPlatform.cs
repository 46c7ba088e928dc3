// Stand-in for the Google Play Games plugin (sign-in and achievements service), GooglePlayGames:
// PlayGamesPlatform. It never signs in: sign-in goes through the engine's Social.localUser, which
// never authenticates; achievement progress is reported as failed and no UI is shown.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance { get { return instance; } }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
		}

		public static PlayGamesPlatform Activate()
		{
			return instance;
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("[GooglePlayGames] not signed in: progress of " + achievementID + " not reported");
			callback(false);
		}

		public void ShowLeaderboardUI()
		{
		}
	}
}
