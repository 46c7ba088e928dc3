using System;
using System.Text;
using System.Collections.Generic;

using Table.Label;

namespace Table.Sheet
{
	[Serializable]
	public class Billing
	{
	protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	/// <summary>
	/// Loads one record per line, keyed by ProductID. A later duplicate ProductID replaces the
	/// earlier product.
	/// </summary>
	public Billing(string body)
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
		
		public class CGoodsOption
		{
			public List<int> obj;
		}
		
		protected readonly CGoodsOption m_GoodsOption = null;
		
		public Item(string row)
		{
			this._items = row.Split(',');

			// Column 11 decodes to an int list. The other columns stay raw until they are read.
			string __GoodsOption = this._items[11].Replace("\0", string.Empty);
			Byte[] __GoodsOption_Data = System.Convert.FromBase64String(__GoodsOption);
			string __GoodsOption_json = System.Text.Encoding.UTF8.GetString(__GoodsOption_Data);
			m_GoodsOption = UnityEngine.JsonUtility.FromJson<CGoodsOption>(__GoodsOption_json);
		}
		
		public int Key { get { return this.ProductID; } }
		
		public int ProductID { get { return Convert.ToInt32(this._items[(int)BillingLabel.ProductID]); } }
		public string Product_Name { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Product_Name])); } }
		public string ProductCode { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.ProductCode])); } }
		/// <summary>
		/// The store identifiers are Base64 text like the other string columns, decoded on each
		/// access.
		/// </summary>
		public string Google { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Google])); } }
		public string Apple { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Apple])); } }
		public string OneStore { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.OneStore])); } }
		public string Google_adjust { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Google_adjust])); } }
		public string Apple_adjust { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Apple_adjust])); } }
		public string OneStore_adjust { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.OneStore_adjust])); } }
		public string Description { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Description])); } }
		public int GoodsType { get { return Convert.ToInt32(this._items[(int)BillingLabel.GoodsType]); } }
		
		public List<int> GoodsOption { get { return m_GoodsOption.obj; } }
		
		public int ArmsBoxID { get { return Convert.ToInt32(this._items[(int)BillingLabel.ArmsBoxID]); } }
		public int Product_Price { get { return Convert.ToInt32(this._items[(int)BillingLabel.Product_Price]); } }
		public int SeriesID { get { return Convert.ToInt32(this._items[(int)BillingLabel.SeriesID]); } }
		public int Series_Sequence { get { return Convert.ToInt32(this._items[(int)BillingLabel.Series_Sequence]); } }
		public int Series_Condition { get { return Convert.ToInt32(this._items[(int)BillingLabel.Series_Condition]); } }
		public int Tab { get { return Convert.ToInt32(this._items[(int)BillingLabel.Tab]); } }
		public int Sorting { get { return Convert.ToInt32(this._items[(int)BillingLabel.Sorting]); } }
		public int Sale_Type { get { return Convert.ToInt32(this._items[(int)BillingLabel.Sale_Type]); } }
		public int Sale_period { get { return Convert.ToInt32(this._items[(int)BillingLabel.Sale_period]); } }
		/// <summary>
		/// Sale_Start and Sale_End come back as decoded strings. This sheet does not parse them as
		/// dates.
		/// </summary>
		public string Sale_Start { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Sale_Start])); } }
		public string Sale_End { get { return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(this._items[(int)BillingLabel.Sale_End])); } }
		public int Sale_Condition { get { return Convert.ToInt32(this._items[(int)BillingLabel.Sale_Condition]); } }
		public int Condition_Par { get { return Convert.ToInt32(this._items[(int)BillingLabel.Condition_Par]); } }
		public int Condition_Reborn { get { return Convert.ToInt32(this._items[(int)BillingLabel.Condition_Reborn]); } }
		public int Condition_Stage { get { return Convert.ToInt32(this._items[(int)BillingLabel.Condition_Stage]); } }
		/// <summary>
		/// The minimum and maximum are read independently. This code does not check that the
		/// minimum is not above the maximum.
		/// </summary>
		public int Condition_AccLv_Min { get { return Convert.ToInt32(this._items[(int)BillingLabel.Condition_AccLv_Min]); } }
		public int Condition_AccLv_Max { get { return Convert.ToInt32(this._items[(int)BillingLabel.Condition_AccLv_Max]); } }
	}
}
}
