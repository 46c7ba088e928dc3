using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class Candy_Sum_Reward
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Loads one record per line, keyed by ID. The same Candy_ID may appear in several rows.
	/// </summary>
	public Candy_Sum_Reward(string body)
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
		
		public class CArm_ID
		{
			public List<int> obj;
		}
		
		protected readonly CArm_ID m_Arm_ID = null;
		
		public class CArm_Reward
		{
			public List<int> obj;
		}
		
		protected readonly CArm_Reward m_Arm_Reward = null;
		
		public Item(string row)
		{
			this._items = row.Split(',');

			// Arm_ID in column 3 and Arm_Reward in column 4 are decoded as separate int lists.
			// Their lengths are not checked against each other.
			string __Arm_ID = this._items[3].Replace("\0", string.Empty);
			Byte[] __Arm_ID_Data = System.Convert.FromBase64String(__Arm_ID);
			string __Arm_ID_json = System.Text.Encoding.UTF8.GetString(__Arm_ID_Data);
			m_Arm_ID = UnityEngine.JsonUtility.FromJson<CArm_ID>(__Arm_ID_json);
			
			string __Arm_Reward = this._items[4].Replace("\0", string.Empty);
			Byte[] __Arm_Reward_Data = System.Convert.FromBase64String(__Arm_Reward);
			string __Arm_Reward_json = System.Text.Encoding.UTF8.GetString(__Arm_Reward_Data);
			m_Arm_Reward = UnityEngine.JsonUtility.FromJson<CArm_Reward>(__Arm_Reward_json);
		}
		
		public int Key { get { return this.ID; } }
		
		public int ID { get { return Convert.ToInt32(this._items[(int)Candy_Sum_RewardLabel.ID]); } }
		public int Candy_ID { get { return Convert.ToInt32(this._items[(int)Candy_Sum_RewardLabel.Candy_ID]); } }
		public int Candy_Sum { get { return Convert.ToInt32(this._items[(int)Candy_Sum_RewardLabel.Candy_Sum]); } }
		
		/// <summary>
		/// Returns the stored list itself, not a copy.
		/// </summary>
		public List<int> Arm_ID { get { return m_Arm_ID.obj; } }
		public List<int> Arm_Reward { get { return m_Arm_Reward.obj; } }
	}
}
}
