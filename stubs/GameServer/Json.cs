// Stand-in for the game server (online service): small helpers over LitJson's JsonData, the form
// the server keeps accounts and builds replies in.
using System;
using System.Globalization;
using System.Numerics;
using Core.Utils;
using LitJson;

namespace GameServer
{
	public static class J
	{
		static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		public static JsonData Obj()
		{
			JsonData d = new JsonData();
			d.SetJsonType(JsonType.Object);
			return d;
		}

		public static JsonData Arr()
		{
			JsonData d = new JsonData();
			d.SetJsonType(JsonType.Array);
			return d;
		}

		/// <summary>Any wire object (a client class, a list, a number...) as JSON, through NJson.</summary>
		public static JsonData From(object value)
		{
			if (value == null) return null;
			if (value is JsonData) return (JsonData)value;
			if (value is string) return new JsonData((string)value);
			if (value is bool) return new JsonData((bool)value);
			if (value is int) return new JsonData((int)value);
			if (value is long) return new JsonData((long)value);
			if (value is double) return new JsonData((double)value);
			return JsonMapper.ToObject(NJson.Encode(value));
		}

		/// <summary>A JSON value as the client's type, through NJson.</summary>
		public static T To<T>(JsonData d)
		{
			return NJson.Decode<T>(d == null ? "null" : Json(d));
		}

		/// <summary>
		/// The JSON text, through a JsonWriter: JsonData.ToJson() keeps its last text until a key of
		/// that object itself is set, so changes inside its members would not show.
		/// </summary>
		public static string Json(JsonData d)
		{
			JsonWriter writer = new JsonWriter();
			d.ToJson(writer);
			return writer.ToString();
		}

		/// <summary>The member, made an empty object when absent or null.</summary>
		public static JsonData Child(JsonData d, string key)
		{
			if (!d.ContainsKey(key) || d[key] == null || !d[key].IsObject)
				d[key] = Obj();
			return d[key];
		}

		public static bool Has(JsonData d, string key)
		{
			return d != null && d.IsObject && d.ContainsKey(key) && d[key] != null;
		}

		public static string Str(JsonData d)
		{
			if (d == null) return null;
			if (d.IsString) return (string)d;
			return Json(d);
		}

		public static long Long(JsonData d)
		{
			if (d == null) return 0;
			if (d.IsInt) return (int)d;
			if (d.IsLong) return (long)d;
			if (d.IsDouble) return (long)(double)d;
			if (d.IsBoolean) return (bool)d ? 1 : 0;
			if (d.IsString)
			{
				long n;
				return long.TryParse((string)d, NumberStyles.Integer, inv, out n) ? n : (long)Double((string)d);
			}
			return 0;
		}

		public static int Int(JsonData d)
		{
			return (int)Long(d);
		}

		public static long Long(JsonData d, string key)
		{
			return Has(d, key) ? Long(d[key]) : 0;
		}

		public static int Int(JsonData d, string key)
		{
			return (int)Long(d, key);
		}

		static double Double(string s)
		{
			double v;
			return double.TryParse(s, NumberStyles.Float, inv, out v) ? v : 0;
		}

		/// <summary>A decimal text (big numbers travel as text); other text reads as 0.</summary>
		public static BigInteger Big(string s)
		{
			if (string.IsNullOrEmpty(s)) return BigInteger.Zero;
			BigInteger v;
			if (BigInteger.TryParse(s.Trim(), NumberStyles.Integer, inv, out v)) return v;
			double d = Double(s);
			return double.IsInfinity(d) || double.IsNaN(d) ? BigInteger.Zero : new BigInteger(Math.Floor(d));
		}

		public static string Text(BigInteger v)
		{
			return v.ToString(inv);
		}
	}
}
