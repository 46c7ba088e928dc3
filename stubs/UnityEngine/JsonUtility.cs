// Stand-in for the Unity engine (host program): JsonUtility, handed on to LitJson.
namespace UnityEngine
{
	public static class JsonUtility
	{
		// Unknown members are skipped; an empty text gives null.
		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
				return default(T);
			return LitJson.JsonMapper.ToObject<T>(json);
		}

		public static string ToJson(object obj)
		{
			return LitJson.JsonMapper.ToJson(obj);
		}
	}
}
