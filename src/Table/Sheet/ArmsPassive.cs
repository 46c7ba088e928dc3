using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class ArmsPassive
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Loads one record per line, keyed by ID. An empty line is skipped.
	/// </summary>
	public ArmsPassive(string body)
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
		
		public class CParameter
		{
			public List<float> obj;
		}
		
		protected readonly CParameter m_Parameter = null;
		
		public Item(string row)
		{
			this._items = row.Split(',');

			// Only column 6 is list-encoded here. It decodes to floats, unlike the int lists in
			// other sheets.
			string __Parameter = this._items[6].Replace("\0", string.Empty);
			Byte[] __Parameter_Data = System.Convert.FromBase64String(__Parameter);
			string __Parameter_json = System.Text.Encoding.UTF8.GetString(__Parameter_Data);
			m_Parameter = UnityEngine.JsonUtility.FromJson<CParameter>(__Parameter_json);
		}
		
		public int Key { get { return this.ID; } }
		
		/// <summary>
		/// A parse throws FormatException here if the column is not an integer, including when a
		/// carriage return is left on the last column.
		/// </summary>
		public int ID { get { return Convert.ToInt32(this._items[(int)ArmsPassiveLabel.ID]); } }
		public int armIdx { get { return Convert.ToInt32(this._items[(int)ArmsPassiveLabel.armIdx]); } }
		public int OpenLevel { get { return Convert.ToInt32(this._items[(int)ArmsPassiveLabel.OpenLevel]); } }
		public int Type { get { return Convert.ToInt32(this._items[(int)ArmsPassiveLabel.Type]); } }
		public int Target { get { return Convert.ToInt32(this._items[(int)ArmsPassiveLabel.Target]); } }
		public int EquipPossess { get { return Convert.ToInt32(this._items[(int)ArmsPassiveLabel.EquipPossess]); } }
		
		public List<float> Parameter { get { return m_Parameter.obj; } }
	}
}
}
