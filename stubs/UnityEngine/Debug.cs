// Stand-in for the Unity engine (host program): Debug, logging to the console (warnings and errors to
// stderr) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
			// Passes an empty stack trace, where Unity captures one for the log callback.
			Application.Report(Convert.ToString(message), "", LogType.Log);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
			Application.Report(Convert.ToString(message), "", LogType.Warning);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
			Application.Report(Convert.ToString(message), "", LogType.Error);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
			Application.Report(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}
	}
}
