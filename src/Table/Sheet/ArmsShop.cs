using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class ArmsShop
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Loads one record per line, keyed by Index. A duplicate Index keeps the last row.
	/// </summary>
	public ArmsShop(string body)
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
		
		/// <summary>
		/// No columns are pre-decoded here, so a bad field fails only when its property is read.
		/// </summary>
		public Item(string row)
		{
			this._items = row.Split(',');
		}
		
		public int Key { get { return this.Index; } }
		
		public int Index { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.Index]); } }
		/// <summary>
		/// Name, Desc and Desc_Icon are Base64 UTF-8 text, decoded anew on each read.
		/// </summary>
		public string Name { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsShopLabel.Name])); } }
		public string Desc { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsShopLabel.Desc])); } }
		public string Desc_Icon { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)ArmsShopLabel.Desc_Icon])); } }
		public int ShopType { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.ShopType]); } }
		public int Sort { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.Sort]); } }
		public int Type { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.Type]); } }
		public int TypeOption { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.TypeOption]); } }
		public int BoxID { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.BoxID]); } }
		public int SellType { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.SellType]); } }
		public int Price { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.Price]); } }
		public int Char_Condition { get { return Convert.ToInt32(this._items[(int)ArmsShopLabel.Char_Condition]); } }
	}
}
}
