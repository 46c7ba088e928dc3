// Stand-in for the game server's table build (CDN side): packs a design table from plain JSON rows
// into the FlatBuffer that the client's TBL.Data.<Table> reads.
//
// Data format: data/tables/<Table>.json holds one JSON array of row objects, e.g. AccountLv.json:
//   [ {"AccountLevel": 1, "Use": 1, "IconName": "Icon_Lv01"}, {"AccountLevel": 4, "Use": 1} ]
// - Member names are the field names of src/TBL/Tables.fbs (the same as the C# row properties).
// - Numbers for int/long/float/double fields, strings for string fields (a number is taken as its
//   text, e.g. big costs), arrays for vector fields. A field left out reads as 0 or null.
// - Every row carries the field marked (key) in Tables.fbs, unique within the table (the client's
//   lookup throws on a repeat); `[]` is a valid empty table.
// - A member the table does not have is an error, so a misspelt field shows at once.
// - The client needs all 117 tables that TBL.Reader reads (Version.{n}.bin lists every one).
// Pack returns the FlatBuffer bytes; the file the client downloads is made from them as
// Table.Manager reads it: base64, then Zlib.Zip, then AES (see net.md 2.4).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using Google.FlatBuffers;

namespace GameServer
{
	public static class TablePacker
	{
		/// <summary>
		/// Builds table <paramref name="name"/> (e.g. "AccountLv") from a JSON array of rows.
		/// </summary>
		public static byte[] Pack(string name, string json)
		{
			Assembly asm = typeof(TBL.Reader).Assembly;
			Type root = asm.GetType("TBL.Data." + name, true);
			Type row = asm.GetType("TBL.Data.C" + name, true);
			var builder = new FlatBufferBuilder(1024);
			var rows = new List<object>();
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				foreach (JsonElement r in doc.RootElement.EnumerateArray())
					rows.Add(PackRow(builder, row, r));
			}
			Type offsetType = typeof(Offset<>).MakeGenericType(row);
			Array offsets = Array.CreateInstance(offsetType, rows.Count);
			for (int i = 0; i < rows.Count; i++)
				offsets.SetValue(rows[i], i);
			object vector = Call(root, "CreateRowsVector", builder, offsets);
			Call(root, "Start" + name, builder);
			Call(root, "AddRows", builder, vector);
			object end = Call(root, "End" + name, builder);
			builder.Finish((int)end.GetType().GetField("Value").GetValue(end));
			return builder.SizedByteArray();
		}

		static object PackRow(FlatBufferBuilder builder, Type row, JsonElement r)
		{
			// Strings and vectors are written before the row table is started.
			var adds = new List<KeyValuePair<MethodInfo, object>>();
			foreach (JsonProperty p in r.EnumerateObject())
			{
				MethodInfo add = row.GetMethod("Add" + p.Name, BindingFlags.Public | BindingFlags.Static);
				if (add == null)
					throw new ArgumentException(row.Name + " has no field " + p.Name);
				Type t = add.GetParameters()[1].ParameterType;
				object value;
				if (t == typeof(StringOffset))
				{
					value = builder.CreateString(Text(p.Value));
				}
				else if (t == typeof(VectorOffset))
				{
					MethodInfo create = row.GetMethod("Create" + p.Name + "Vector", BindingFlags.Public | BindingFlags.Static);
					Type et = create.GetParameters()[1].ParameterType.GetElementType();
					Array items = Array.CreateInstance(et, p.Value.GetArrayLength());
					int i = 0;
					foreach (JsonElement e in p.Value.EnumerateArray())
						items.SetValue(et == typeof(StringOffset) ? builder.CreateString(Text(e)) : Scalar(e, et), i++);
					value = create.Invoke(null, new object[] { builder, items });
				}
				else
				{
					value = Scalar(p.Value, t);
				}
				adds.Add(new KeyValuePair<MethodInfo, object>(add, value));
			}
			Call(row, "Start" + row.Name, builder);
			foreach (var a in adds)
				a.Key.Invoke(null, new object[] { builder, a.Value });
			return Call(row, "End" + row.Name, builder);
		}

		static string Text(JsonElement e)
		{
			return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
		}

		static object Scalar(JsonElement e, Type t)
		{
			if (t == typeof(bool)) return e.GetBoolean();
			if (t == typeof(int)) return e.GetInt32();
			if (t == typeof(long)) return e.GetInt64();
			if (t == typeof(float)) return (float)e.GetDouble();
			return e.GetDouble();
		}

		static object Call(Type type, string method, params object[] args)
		{
			return type.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
		}
	}
}
