using System;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class CandyReward
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Loads one record per line, keyed by Index. An empty line is skipped.
	/// </summary>
	public CandyReward(string body)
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
		
		public int Key { get { return this.Index; } }
		
		/// <summary>
		/// Every column here is an integer, parsed on each read.
		/// </summary>
		public int Index { get { return Convert.ToInt32(this._items[(int)CandyRewardLabel.Index]); } }
		public int Epic { get { return Convert.ToInt32(this._items[(int)CandyRewardLabel.Epic]); } }
		public int Legendry { get { return Convert.ToInt32(this._items[(int)CandyRewardLabel.Legendry]); } }
		public int Artifact { get { return Convert.ToInt32(this._items[(int)CandyRewardLabel.Artifact]); } }
	}
}
}
