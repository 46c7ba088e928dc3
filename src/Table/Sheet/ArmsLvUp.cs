using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class ArmsLvUp
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	public ArmsLvUp(string body)
	{
		// Same loading rule as the other sheets: one record per line feed, and the last duplicate
		// key wins.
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
		
		public class CLv_Cap
		{
			public List<int> obj;
		}
		
		protected readonly CLv_Cap m_Lv_Cap = null;
		
		public class CArmsCost
		{
			public List<int> obj;
		}
		
		protected readonly CArmsCost m_ArmsCost = null;
		
		public class CStoneCost
		{
			public List<int> obj;
		}
		
		protected readonly CStoneCost m_StoneCost = null;
		
		/// <summary>
		/// Columns 2 to 4 must each hold Base64 JSON of the form {"obj":[ints]}. These fixed
		/// indexes must track the column layout that the label enum describes.
		/// </summary>
		public Item(string row)
		{
			this._items = row.Split(',');

			string __Lv_Cap = this._items[2].Replace("\0", string.Empty);
			Byte[] __Lv_Cap_Data = System.Convert.FromBase64String(__Lv_Cap);
			string __Lv_Cap_json = System.Text.Encoding.UTF8.GetString(__Lv_Cap_Data);
			m_Lv_Cap = UnityEngine.JsonUtility.FromJson<CLv_Cap>(__Lv_Cap_json);
			
			string __ArmsCost = this._items[3].Replace("\0", string.Empty);
			Byte[] __ArmsCost_Data = System.Convert.FromBase64String(__ArmsCost);
			string __ArmsCost_json = System.Text.Encoding.UTF8.GetString(__ArmsCost_Data);
			m_ArmsCost = UnityEngine.JsonUtility.FromJson<CArmsCost>(__ArmsCost_json);
			
			string __StoneCost = this._items[4].Replace("\0", string.Empty);
			Byte[] __StoneCost_Data = System.Convert.FromBase64String(__StoneCost);
			string __StoneCost_json = System.Text.Encoding.UTF8.GetString(__StoneCost_Data);
			m_StoneCost = UnityEngine.JsonUtility.FromJson<CStoneCost>(__StoneCost_json);
		}
		
		/// <summary>
		/// Rows are keyed by Grade, so there is one level-up record per grade.
		/// </summary>
		public int Key { get { return this.Grade; } }
		
		public int Grade { get { return Convert.ToInt32(this._items[(int)ArmsLvUpLabel.Grade]); } }
		public float ValueInc_per_Lv { get { return (float)Convert.ToDouble(this._items[(int)ArmsLvUpLabel.ValueInc_per_Lv], System.Globalization.CultureInfo.InvariantCulture); } }
		
		public List<int> Lv_Cap { get { return m_Lv_Cap.obj; } }
		public List<int> ArmsCost { get { return m_ArmsCost.obj; } }
		public List<int> StoneCost { get { return m_StoneCost.obj; } }
	}
}
}
