// Stand-in for Firebase Analytics (analytics service), Firebase.Analytics: FirebaseAnalytics with
// the event and parameter names the game logs, and Parameter. Nothing is sent; each call is written
// to the log.
using System.Text;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		internal readonly string name;
		internal readonly object value;

		public Parameter(string parameterName, string parameterValue) { name = parameterName; value = parameterValue; }
		public Parameter(string parameterName, long parameterValue) { name = parameterName; value = parameterValue; }
		public Parameter(string parameterName, double parameterValue) { name = parameterName; value = parameterValue; }
	}

	public static class FirebaseAnalytics
	{
		public const string EventAppOpen = "app_open";
		public const string EventLevelUp = "level_up";
		public const string EventSpendVirtualCurrency = "spend_virtual_currency";
		public const string ParameterCharacter = "character";
		public const string ParameterItemName = "item_name";
		public const string ParameterLevel = "level";
		public const string ParameterValue = "value";
		public const string ParameterVirtualCurrencyName = "virtual_currency_name";

		public static void LogEvent(string name)
		{
			Debug.Log("[Firebase.Analytics] " + name);
		}

		public static void LogEvent(string name, string parameterName, long parameterValue)
		{
			LogEvent(name, new Parameter(parameterName, parameterValue));
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			StringBuilder sb = new StringBuilder("[Firebase.Analytics] ").Append(name);
			for (int n = 0; n < parameters.Length; n++)
				sb.Append(' ').Append(parameters[n].name).Append('=').Append(parameters[n].value);
			Debug.Log(sb.ToString());
		}

		public static void SetUserId(string userId)
		{
			Debug.Log("[Firebase.Analytics] user " + userId);
		}
	}
}
