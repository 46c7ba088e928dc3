// Stand-in for the game server (online service): the design table rows (data/tables) as the
// server reads them for prices.
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace GameServer
{
	public class Tables
	{
		readonly string dir;
		readonly Dictionary<string, JsonData> loaded = new Dictionary<string, JsonData>();

		public Tables(string dir)
		{
			this.dir = dir;
		}

		/// <summary>All rows of table.</summary>
		public JsonData Rows(string table)
		{
			Row(table, "", 0L);
			return loaded[table];
		}

		/// <summary>The row of table whose field equals value, or null.</summary>
		public JsonData Row(string table, string field, long value)
		{
			JsonData rows;
			if (!loaded.TryGetValue(table, out rows))
				loaded[table] = rows = JsonMapper.ToObject(File.ReadAllText(Path.Combine(dir, table + ".json")));
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Long(rows[i], field) == value)
					return rows[i];
			}
			return null;
		}

		/// <summary>The row of table whose text field equals value (e.g. CONST by its Const name), or null.</summary>
		public JsonData Row(string table, string field, string value)
		{
			Row(table, field, 0L);
			JsonData rows = loaded[table];
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Has(rows[i], field) && J.Str(rows[i][field]) == value)
					return rows[i];
			}
			return null;
		}
	}
}
