/*
 * Turns a newline-separated, comma-separated text table into a dictionary of rows keyed by the
 * integer in column 0. Each Item only splits its row on commas, and every typed property parses
 * its column again on each read, so a malformed cell throws when that property is read, not when
 * the table is built. Text columns hold Base64 of UTF-8 bytes, whose alphabet has no comma or
 * newline, so the decoded text may contain either without breaking the split.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Table.Sheet
{

	[System.Serializable]
	public class Helper
	{
		protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

		public Helper (string body)
		{
			// Every non-blank line must start with an integer; an empty line after a trailing
			// newline is skipped. Reading Key parses column 0 and throws otherwise.
			var strs = body.Split ('\n');
			foreach (string str in strs) {
				if (string.IsNullOrWhiteSpace (str)) continue;
				var item = new Item (str);
				// Indexer assignment means a later row with the same key replaces the earlier one
				// instead of throwing.
				items [item.Key] = item;
			}
		}

		/// <summary>
		/// Returns the live dictionary, so changes made by a caller are seen by every other holder
		/// of this table.
		/// </summary>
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
				// Reading every property needs 18 columns; a shorter row still loads and fails
				// only when a property past its end is read.
				_items = row.Split (',');
			}

			public int Key {
				get { return ID; }
			}

			public int ID {
				get { return Convert.ToInt32 (_items [0]); }
			}

			public string Name {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [1])); }
			}

			public string CharacterIcon {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [2])); }
			}

			public string CharacterIcon_Close {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [3])); }
			}

			public int Ani {
				get { return Convert.ToInt32 (_items [4]); }
			}

			public int Pos {
				get { return Convert.ToInt32 (_items [5]); }
			}

			public float MOVSPD {
				// The invariant culture makes "2.5" read as 2.5 on any device locale; the double
				// is then narrowed to float.
				get { return (float)Convert.ToDouble (_items [6], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public float Height {
				get { return (float)Convert.ToDouble (_items [7], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public float Width {
				get { return (float)Convert.ToDouble (_items [8], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public int isSale {
				get { return Convert.ToInt32 (_items [9]); }
			}

			public int SaleCondition_Stage {
				get { return Convert.ToInt32 (_items [10]); }
			}

			public int SaleCondition_Reborn {
				get { return Convert.ToInt32 (_items [11]); }
			}

			public int Price_Cash {
				get { return Convert.ToInt32 (_items [12]); }
			}

			public int Price_Soul {
				get { return Convert.ToInt32 (_items [13]); }
			}

			public string UI_Dialogue1 {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [14])); }
			}

			public string UI_Dialogue2 {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [15])); }
			}

			public string UI_Dialogue3 {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [16])); }
			}

			public string UI_SaleCondition {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [17])); }
			}
		} // Item
	} // Helper
}
