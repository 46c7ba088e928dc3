// Stand-in for the Unity engine (host program): Social, the platform sign-in. The stand-in never signs in:
// Authenticate answers false, and the achievement and leaderboard screens do nothing.
using System;

namespace UnityEngine
{
	public static class Social
	{
		public static readonly LocalUser localUser = new LocalUser();

		public static void ShowAchievementsUI()
		{
		}

		public static void ShowLeaderboardUI()
		{
		}
	}

	public sealed class LocalUser
	{
		public bool authenticated { get { return false; } }
		public string id { get { return "0"; } }
		public string userName { get { return ""; } }

		public void Authenticate(Action<bool> callback)
		{
			callback(false);
		}
	}
}
