using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class Buff
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Loads one record per line, keyed by SeqNo rather than Index, so several rows may share the
	/// same Index.
	/// </summary>
	public Buff(string body)
	{
		string[] lines = body.Split('\x0a');
		foreach(string line in lines)
		{
			if (string.IsNullOrWhiteSpace(line)) continue;
			Item item = new Item(line);
			items[item.Key] = item;
		}
	}
	public Dictionary<int, Item> Items { get { return items; } }
	
	[Serializable]
	public class Item
	{
		protected string[] _items;
		public object Tag;
		
		public Item(string row)
		{
			this._items = row.Split(',');
		}
		
		public int Key { get { return this.SeqNo; } }
		
		public int SeqNo { get { return Convert.ToInt32(this._items[(int)BuffLabel.SeqNo]); } }
		public int Index { get { return Convert.ToInt32(this._items[(int)BuffLabel.Index]); } }
		public int Type { get { return Convert.ToInt32(this._items[(int)BuffLabel.Type]); } }
		public int When { get { return Convert.ToInt32(this._items[(int)BuffLabel.When]); } }
		public int Target { get { return Convert.ToInt32(this._items[(int)BuffLabel.Target]); } }
		public int Stat_Type { get { return Convert.ToInt32(this._items[(int)BuffLabel.Stat_Type]); } }
		public int Apply_Calc { get { return Convert.ToInt32(this._items[(int)BuffLabel.Apply_Calc]); } }
		/// <summary>
		/// The float columns are parsed through double with the invariant culture, then narrowed to
		/// float.
		/// </summary>
		public float Apply_Value { get { return (float)Convert.ToDouble(this._items[(int)BuffLabel.Apply_Value], System.Globalization.CultureInfo.InvariantCulture); } }
		public float Apply_Time { get { return (float)Convert.ToDouble(this._items[(int)BuffLabel.Apply_Time], System.Globalization.CultureInfo.InvariantCulture); } }
		public float Apply_Level { get { return (float)Convert.ToDouble(this._items[(int)BuffLabel.Apply_Level], System.Globalization.CultureInfo.InvariantCulture); } }
		public float Period { get { return (float)Convert.ToDouble(this._items[(int)BuffLabel.Period], System.Globalization.CultureInfo.InvariantCulture); } }
		public int Buff_Group { get { return Convert.ToInt32(this._items[(int)BuffLabel.Buff_Group]); } }
		public int Trigger { get { return Convert.ToInt32(this._items[(int)BuffLabel.Trigger]); } }
		public int Trigger_Value { get { return Convert.ToInt32(this._items[(int)BuffLabel.Trigger_Value]); } }
		public int Overlap { get { return Convert.ToInt32(this._items[(int)BuffLabel.Overlap]); } }
		/// <summary>
		/// Fill_Color and Icon are Base64 UTF-8 text. All other columns are numeric.
		/// </summary>
		public string Fill_Color { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BuffLabel.Fill_Color])); } }
		public float Fill_Alpha { get { return (float)Convert.ToDouble(this._items[(int)BuffLabel.Fill_Alpha], System.Globalization.CultureInfo.InvariantCulture); } }
		public int Effect { get { return Convert.ToInt32(this._items[(int)BuffLabel.Effect]); } }
		public string Icon { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BuffLabel.Icon])); } }
	}
}
}
