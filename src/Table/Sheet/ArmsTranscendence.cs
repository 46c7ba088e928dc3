using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class ArmsTranscendence
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Loads one record per line, keyed by Grade. An empty line is skipped.
	/// </summary>
	public ArmsTranscendence(string body)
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
		
		public class CPrice
		{
			public List<int> obj;
		}
		
		protected readonly CPrice m_Price = null;
		
		public class CType
		{
			public List<int> obj;
		}
		
		protected readonly CType m_Type = null;
		
		public class CTarget
		{
			public List<int> obj;
		}
		
		protected readonly CTarget m_Target = null;
		
		public class CParameter
		{
			public List<float> obj;
		}
		
		protected readonly CParameter m_Parameter = null;
		
		/// <summary>
		/// Columns 1 to 4 are parallel lists: Price, Type and Target hold ints and Parameter holds
		/// floats. Their lengths are not checked against each other.
		/// </summary>
		public Item(string row)
		{
			this._items = row.Split(',');

			// NUL characters are removed before Base64 decoding because FromBase64String would
			// throw on them.
			string __Price = this._items[1].Replace("\0", string.Empty);
			Byte[] __Price_Data = System.Convert.FromBase64String(__Price);
			string __Price_json = System.Text.Encoding.UTF8.GetString(__Price_Data);
			m_Price = UnityEngine.JsonUtility.FromJson<CPrice>(__Price_json);
			
			string __Type = this._items[2].Replace("\0", string.Empty);
			Byte[] __Type_Data = System.Convert.FromBase64String(__Type);
			string __Type_json = System.Text.Encoding.UTF8.GetString(__Type_Data);
			m_Type = UnityEngine.JsonUtility.FromJson<CType>(__Type_json);
			
			string __Target = this._items[3].Replace("\0", string.Empty);
			Byte[] __Target_Data = System.Convert.FromBase64String(__Target);
			string __Target_json = System.Text.Encoding.UTF8.GetString(__Target_Data);
			m_Target = UnityEngine.JsonUtility.FromJson<CTarget>(__Target_json);
			
			string __Parameter = this._items[4].Replace("\0", string.Empty);
			Byte[] __Parameter_Data = System.Convert.FromBase64String(__Parameter);
			string __Parameter_json = System.Text.Encoding.UTF8.GetString(__Parameter_Data);
			m_Parameter = UnityEngine.JsonUtility.FromJson<CParameter>(__Parameter_json);
		}
		
		public int Key { get { return this.Grade; } }
		
		public int Grade { get { return Convert.ToInt32(this._items[(int)ArmsTranscendenceLabel.Grade]); } }
		
		public List<int> Price { get { return m_Price.obj; } }
		public List<int> Type { get { return m_Type.obj; } }
		public List<int> Target { get { return m_Target.obj; } }
		public List<float> Parameter { get { return m_Parameter.obj; } }
	}
}
}
