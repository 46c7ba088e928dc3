using System;

namespace Core.Utils
{
	/// <summary>
	/// The game's log: formats the message and hands it to the engine log.
	/// </summary>
	public static class AppLogger
	{
		public static void Debug(string format, params object[] args)
		{
			UnityEngine.Debug.Log(Format(format, args));
		}

		public static void Info(string format, params object[] args)
		{
			UnityEngine.Debug.Log(Format(format, args));
		}

		public static void Warn(string format, params object[] args)
		{
			UnityEngine.Debug.LogWarning(Format(format, args));
		}

		public static void Error(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(Format(format, args));
		}

		/// <summary>
		/// report = false logs the exception as a warning only, so that it does not count as an
		/// error of the game. Also called on the exception itself: e.OnException().
		/// </summary>
		public static void OnException(this Exception ex, bool report = true)
		{
			if (report)
				UnityEngine.Debug.LogException(ex);
			else
				UnityEngine.Debug.LogWarning(ex.ToString());
		}

		// A message without arguments is taken as is, so JSON text and URLs with braces log safely.
		private static string Format(string format, object[] args)
		{
			if (args == null || args.Length == 0)
				return format;
			return string.Format(format, args);
		}
	}
}
