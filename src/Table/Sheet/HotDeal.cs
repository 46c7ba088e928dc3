/*
 * Parses a newline- and comma-separated table into rows keyed by column 0, and a repeated key
 * keeps the last row. Each property converts its column on every read, so a bad cell throws only
 * when it is read.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Table.Sheet
{
	[System.Serializable]
	public class HotDeal
	{
		protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

		public HotDeal (string body)
		{
			var strs = body.Split ('\n');
			foreach (string str in strs) {
				if (string.IsNullOrWhiteSpace (str)) continue;
				var item = new Item (str);
				items [item.Key] = item;
			}
		}

		public Dictionary<int, Item> Items {
			get { return items; }
		}

		[System.Serializable]
		public class Item
		{
			protected string[] _items;
			public object Tag;

			public Item (string row)
			{
				_items = row.Split (',');
			}

			public int Key {
				get { return ID; }
			}

			public int ID {
				get { return Convert.ToInt32 (_items [0]); }
			}

			public int Ratio {
				get { return Convert.ToInt32 (_items [1]); }
			}

			public int Rarity {
				get { return Convert.ToInt32 (_items [2]); }
			}

			public int BuyingCash {
				get { return Convert.ToInt32 (_items [3]); }
			}

			public int PricePerCount {
				get { return Convert.ToInt32 (_items [4]); }
			}

			public float Min_Count {
				// Min_Count and Max_Count are parsed as invariant-culture decimals and narrowed to
				// float, so "1.5" yields 1.5f on any locale.
				get { return (float)Convert.ToDouble (_items [5], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public float Max_Count {
				get { return (float)Convert.ToDouble (_items [6], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public int Lifetime {
				get { return Convert.ToInt32 (_items [7]); }
			}
		} // Item
	} // HotDeal
}
