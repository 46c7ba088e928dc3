using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LitJson;

namespace Core.Utils
{
	/// <summary>
	/// JSON of the wire classes, through LitJson. Only public instance fields take part (never
	/// properties), by the runtime type of each value. Enums are numbers, Dictionary and List
	/// subclasses are objects and arrays, Core.Data.CText is a number and DateTime an ISO-8601
	/// string. Decoding ignores unknown members and leaves absent ones as the constructor set
	/// them; numbers and strings convert into each other, so big numbers can travel as strings.
	/// </summary>
	public static class NJson
	{
		private const BindingFlags FIELDS = BindingFlags.Public | BindingFlags.Instance;
		private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		public static string Encode(object obj)
		{
			JsonWriter writer = new JsonWriter();
			Write(writer, obj);
			return writer.ToString();
		}

		/// <summary>
		/// The text "null" decodes to null. Also called on the text itself: reply.Decode&lt;T&gt;().
		/// </summary>
		public static T Decode<T>(this string json)
		{
			JsonData data = json.Trim() == "null" ? null : JsonMapper.ToObject(json);
			return (T)Read(data, typeof(T));
		}

		#region Encode
		private static void Write(JsonWriter w, object obj)
		{
			if (obj == null) { w.Write((string)null); return; }

			Type t = obj.GetType();
			if (obj is string) w.Write((string)obj);
			else if (obj is bool) w.Write((bool)obj);
			else if (t.IsEnum) w.Write(Convert.ToInt64(obj, inv));
			else if (obj is int || obj is short || obj is byte || obj is sbyte || obj is ushort) w.Write(Convert.ToInt32(obj, inv));
			else if (obj is long || obj is uint) w.Write(Convert.ToInt64(obj, inv));
			else if (obj is ulong) w.Write((ulong)obj);
			// Through the shortest text, so 0.1f goes out as 0.1.
			else if (obj is float) w.Write(double.Parse(((float)obj).ToString("R", inv), inv));
			else if (obj is double) w.Write((double)obj);
			else if (obj is decimal) w.Write((decimal)obj);
			else if (obj is DateTime) w.Write(((DateTime)obj).ToString("o", inv));
			else if (obj is Core.Data.CText) w.Write(((Core.Data.CText)obj).ToInt());
			else if (obj is IDictionary)
			{
				w.WriteObjectStart();
				foreach (DictionaryEntry e in (IDictionary)obj)
				{
					w.WritePropertyName(e.Key.GetType().IsEnum ? Convert.ToInt64(e.Key, inv).ToString(inv) : Convert.ToString(e.Key, inv));
					Write(w, e.Value);
				}
				w.WriteObjectEnd();
			}
			else if (obj is IEnumerable)
			{
				w.WriteArrayStart();
				foreach (object item in (IEnumerable)obj)
					Write(w, item);
				w.WriteArrayEnd();
			}
			else
			{
				w.WriteObjectStart();
				foreach (FieldInfo f in t.GetFields(FIELDS))
				{
					w.WritePropertyName(f.Name);
					Write(w, f.GetValue(obj));
				}
				w.WriteObjectEnd();
			}
		}
		#endregion

		#region Decode
		private static object Read(JsonData d, Type t)
		{
			Type under = Nullable.GetUnderlyingType(t);
			if (under != null)
				return d == null ? null : Read(d, under);
			if (d == null)
				return t.IsValueType ? Activator.CreateInstance(t) : null;

			if (t == typeof(string))
				return d.IsString ? (string)d : (d.IsObject || d.IsArray) ? d.ToJson() : Convert.ToString(Scalar(d), inv);
			if (t == typeof(object))
				return (d.IsObject || d.IsArray) ? (object)d : Scalar(d);
			if (t.IsEnum)
				return ReadEnum(d, t);
			if (t == typeof(bool))
				return d.IsBoolean ? (bool)d : d.IsString ? ParseBool((string)d) : Convert.ToDouble(Scalar(d), inv) != 0;
			if (t.IsPrimitive || t == typeof(decimal))
				return Convert.ChangeType(Number(d), t, inv);
			if (t == typeof(DateTime))
				return d.IsString
					? DateTime.Parse((string)d, inv, DateTimeStyles.RoundtripKind)
					: new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Convert.ToDouble(Number(d), inv));
			if (t == typeof(Core.Data.CText))
			{
				Core.Data.CText text = new Core.Data.CText();
				text.SetValue(Convert.ToInt32(Number(d), inv));
				return text;
			}

			if (typeof(IDictionary).IsAssignableFrom(t))
				return d.IsObject ? ReadDictionary(d, t) : null;
			if (typeof(IList).IsAssignableFrom(t))
				return d.IsArray ? ReadList(d, t) : null;
			if (!d.IsObject)
				return t.IsValueType ? Activator.CreateInstance(t) : null;

			object obj = Activator.CreateInstance(t, true);
			foreach (string key in d.Keys)
			{
				FieldInfo f = t.GetField(key, FIELDS);
				if (f == null || f.IsInitOnly)
					continue;
				JsonData v = d[key];
				// JSON null leaves a value-type field as it is.
				if (v == null && f.FieldType.IsValueType && Nullable.GetUnderlyingType(f.FieldType) == null)
					continue;
				f.SetValue(obj, Read(v, f.FieldType));
			}
			return obj;
		}

		private static object ReadDictionary(JsonData d, Type t)
		{
			Type[] kv = GenericArgs(t, typeof(Dictionary<,>));
			Type keyType = kv != null ? kv[0] : typeof(string);
			Type valueType = kv != null ? kv[1] : typeof(object);
			IDictionary map = (IDictionary)Activator.CreateInstance(t, true);
			foreach (string key in d.Keys)
			{
				object k;
				if (keyType == typeof(string)) k = key;
				else if (keyType.IsEnum) k = Enum.ToObject(keyType, long.Parse(key, inv));
				else k = Convert.ChangeType(key, keyType, inv);
				map[k] = Read(d[key], valueType);
			}
			return map;
		}

		private static object ReadList(JsonData d, Type t)
		{
			Type[] args = GenericArgs(t, typeof(List<>));
			Type itemType = args != null ? args[0] : typeof(object);
			IList list = (IList)Activator.CreateInstance(t, true);
			for (int i = 0; i < d.Count; i++)
				list.Add(Read(d[i], itemType));
			return list;
		}

		// The type arguments of the given generic base (Dictionary<,> or List<>) of t.
		private static Type[] GenericArgs(Type t, Type generic)
		{
			for (Type b = t; b != null; b = b.BaseType)
			{
				if (b.IsGenericType && b.GetGenericTypeDefinition() == generic)
					return b.GetGenericArguments();
			}
			return null;
		}

		private static object ReadEnum(JsonData d, Type t)
		{
			if (d.IsString)
			{
				string s = (string)d;
				long n;
				if (long.TryParse(s, NumberStyles.Integer, inv, out n))
					return Enum.ToObject(t, n);
				return Enum.Parse(t, s, true);
			}
			return Enum.ToObject(t, Convert.ToInt64(Number(d), inv));
		}

		private static bool ParseBool(string s)
		{
			double n;
			if (double.TryParse(s, NumberStyles.Float, inv, out n))
				return n != 0;
			return bool.Parse(s);
		}

		// A JSON number (or numeric string, or bool) as long or double.
		private static object Number(JsonData d)
		{
			if (d.IsString)
			{
				string s = ((string)d).Trim();
				long n;
				if (long.TryParse(s, NumberStyles.Integer, inv, out n))
					return n;
				return double.Parse(s, NumberStyles.Float, inv);
			}
			if (d.IsBoolean)
				return (bool)d ? 1L : 0L;
			return Scalar(d);
		}

		private static object Scalar(JsonData d)
		{
			if (d.IsInt) return (long)(int)d;
			if (d.IsLong) return (long)d;
			if (d.IsDouble) return (double)d;
			if (d.IsBoolean) return (bool)d;
			return (string)d;
		}
		#endregion
	}
}
