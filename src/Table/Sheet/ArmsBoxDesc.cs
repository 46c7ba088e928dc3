using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class ArmsBoxDesc
	{
	/// <summary>
	/// Records by key; a later line with the same key replaces the earlier one, since the indexer
	/// assignment overwrites instead of throwing.
	/// </summary>
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Splits only on line feed, so a trailing carriage return stays on the last field of each
	/// line. An empty line, including one after a final newline, is skipped.
	/// </summary>
	public ArmsBoxDesc(string body)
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
		/// <summary>
		/// Raw comma-separated fields of one row. Text fields are stored Base64-encoded, so commas
		/// inside text cannot break the split.
		/// </summary>
		protected string[] _items;
		public object Tag;
		
		public class CItemIcon
		{
			public List<string> obj;
		}
		
		protected readonly CItemIcon m_ItemIcon = null;
		
		public class CItemDesc1
		{
			public List<string> obj;
		}
		
		protected readonly CItemDesc1 m_ItemDesc1 = null;
		
		public class CItemDesc2
		{
			public List<string> obj;
		}
		
		protected readonly CItemDesc2 m_ItemDesc2 = null;
		
		/// <summary>
		/// List columns are decoded once here, so a malformed row throws at construction. Plain
		/// columns are decoded on every property read instead.
		/// </summary>
		public Item(string row)
		{
			this._items = row.Split(',');

			// Column 10 holds Base64 of UTF-8 JSON shaped as {"obj":[...]}. NUL characters are
			// stripped first because FromBase64String rejects them.
			string __ItemIcon = this._items[10].Replace("\0", string.Empty);
			Byte[] __ItemIcon_Data = System.Convert.FromBase64String(__ItemIcon);
			string __ItemIcon_json = System.Text.Encoding.UTF8.GetString(__ItemIcon_Data);
			m_ItemIcon = UnityEngine.JsonUtility.FromJson<CItemIcon>(__ItemIcon_json);
			
			string __ItemDesc1 = this._items[11].Replace("\0", string.Empty);
			Byte[] __ItemDesc1_Data = System.Convert.FromBase64String(__ItemDesc1);
			string __ItemDesc1_json = System.Text.Encoding.UTF8.GetString(__ItemDesc1_Data);
			m_ItemDesc1 = UnityEngine.JsonUtility.FromJson<CItemDesc1>(__ItemDesc1_json);
			
			string __ItemDesc2 = this._items[12].Replace("\0", string.Empty);
			Byte[] __ItemDesc2_Data = System.Convert.FromBase64String(__ItemDesc2);
			string __ItemDesc2_json = System.Text.Encoding.UTF8.GetString(__ItemDesc2_Data);
			m_ItemDesc2 = UnityEngine.JsonUtility.FromJson<CItemDesc2>(__ItemDesc2_json);
		}
		
		/// <summary>
		/// Key reads the idx column on each call. The dictionary key is fixed when the row is
		/// added, so both must stay the same column.
		/// </summary>
		public int Key { get { return this.idx; } }
		
		public int idx { get { return Convert.ToInt32(this._items[(int)ArmsBoxDescLabel.idx]); } }
		public int BoxID { get { return Convert.ToInt32(this._items[(int)ArmsBoxDescLabel.BoxID]); } }
		public int BoxLv { get { return Convert.ToInt32(this._items[(int)ArmsBoxDescLabel.BoxLv]); } }
		public int BoxLvBonus { get { return Convert.ToInt32(this._items[(int)ArmsBoxDescLabel.BoxLvBonus]); } }
		/// <summary>
		/// Each read decodes Base64 again and allocates a new string. Cache the value where it is
		/// read often.
		/// </summary>
		public string Name { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.Name])); } }
		public int DisplaySequence { get { return Convert.ToInt32(this._items[(int)ArmsBoxDescLabel.DisplaySequence]); } }
		public string OpenDisplayType { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.OpenDisplayType])); } }
		public string DisplayType { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.DisplayType])); } }
		public string Total { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.Total])); } }
		public string ItemAtlas { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.ItemAtlas])); } }
		
		/// <summary>
		/// Returns the list held by this Item, so changes made by a caller persist for every later
		/// reader.
		/// </summary>
		public List<string> ItemIcon { get { return m_ItemIcon.obj; } }
		public List<string> ItemDesc1 { get { return m_ItemDesc1.obj; } }
		public List<string> ItemDesc2 { get { return m_ItemDesc2.obj; } }
		
		public string Icon_Sprite { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.Icon_Sprite])); } }
		public string Open_Icon_Sprite { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.Open_Icon_Sprite])); } }
		public string Small_Icon_Sprite { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.Small_Icon_Sprite])); } }
		public string Small_Open_Icon_Sprite { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.Small_Open_Icon_Sprite])); } }
		public string Icon_Sprite_position { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.Icon_Sprite_position])); } }
		public string IconBackBgColor { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.IconBackBgColor])); } }
		public string IconInBgColor { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.IconInBgColor])); } }
		public string FocusEffectColor { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.FocusEffectColor])); } }
		public string CircleEffectColor { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.CircleEffectColor])); } }
		public string InfoColor { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsBoxDescLabel.InfoColor])); } }
	}
}
}
