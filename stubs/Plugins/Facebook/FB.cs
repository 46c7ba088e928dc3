// Stand-in for the Facebook SDK (sign-in and sharing service), Facebook.Unity: it never signs in,
// so nothing is ever shared.
using System;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsLoggedIn { get { return false; } }

		public static void LogIn(Action<bool> done)
		{
			done(false);
		}

		public static void ShareLink(string content, Action<bool> done)
		{
			done(false);
		}
	}
}
