/*
 * Loads monster stats from a newline- and comma-separated table, storing rows by the integer ID in
 * column 0, with a later duplicate ID replacing the earlier row. Most properties parse their
 * column on every read. Only the skill sequence in column 23 is decoded eagerly from Base64 JSON
 * in the Item constructor, so every row needs at least 24 columns or building the table throws.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Table.Sheet
{

	[System.Serializable]
	public class Monster
	{
		protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

		public Monster (string body)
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
			protected readonly CSkillSeq m_SkillSeq;

			public class CSkillSeq
			{
				public List<int> obj;
				public CSkillSeq ()
				{
				}
			}

			public Item (string row)
			{
				_items = row.Split (',');
				// Nulls are removed because Convert.FromBase64String rejects them; the decoded
				// text must wrap the list in an object, for example {"obj":[2,5]}, since
				// JsonUtility cannot read a top-level array.
				var zero_del = _items[23].Replace("\0", String.Empty);
				var _1base64 = Convert.FromBase64String (zero_del);
				var _1unicode = Encoding.UTF8.GetString (_1base64);
				m_SkillSeq = JsonUtility.FromJson<CSkillSeq> (_1unicode);
			}

			public int Key {
				get { return ID; }
			}

			public int ID {
				get { return Convert.ToInt32 (_items [0]); }
			}

			public string Name {
				// Name is Base64 of UTF-8 text, decoded again on each read.
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [1])); }
			}

			public float Height {
				get { return (float)Convert.ToDouble (_items [2]); }
			}

			public float Width {
				get { return (float)Convert.ToDouble (_items [3]); }
			}

			public int Air_Ground {
				get { return Convert.ToInt32 (_items [4]); }
			}

			public int Type1 {
				get { return Convert.ToInt32 (_items [5]); }
			}

			public int Type2 {
				get { return Convert.ToInt32 (_items [6]); }
			}

			public int Ani {
				get { return Convert.ToInt32 (_items [7]); }
			}

			public float HP {
				get { return (float)Convert.ToDouble (_items [8]); }
			}

			public float ATK {
				get { return (float)Convert.ToDouble (_items [9]); }
			}

			public float DEF {
				get { return (float)Convert.ToDouble (_items [10]); }
			}

			public float CRIT {
				get { return (float)Convert.ToDouble (_items [11]); }
			}

			public float CPOW {
				get { return (float)Convert.ToDouble (_items [12]); }
			}

			public float HIT {
				get { return (float)Convert.ToDouble (_items [13]); }
			}

			public float DOD {
				get { return (float)Convert.ToDouble (_items [14]); }
			}

			public float ATTDELAY {
				get { return (float)Convert.ToDouble (_items [15]); }
			}

			public float MOVSPD {
				get { return (float)Convert.ToDouble (_items [16]); }
			}

			public float HP_inc {
				get { return (float)Convert.ToDouble (_items [17]); }
			}

			public float ATT_inc {
				get { return (float)Convert.ToDouble (_items [18]); }
			}

			public float DEF_inc {
				get { return (float)Convert.ToDouble (_items [19]); }
			}

			public int HIT_inc_start_Lv {
				get { return Convert.ToInt32 (_items [20]); }
			}

			public float HIT_inc {
				get { return (float)Convert.ToDouble (_items [21]); }
			}

			public float DOD_inc {
				get { return (float)Convert.ToDouble (_items [22]); }
			}

			/// <summary>
			/// Returns the deserialized list itself, so edits made by a caller persist in this row.
			/// </summary>
			public List<int> SkillSeq {
				get {
					return m_SkillSeq.obj;
				}
			}
		} // Item
	} // Monster
}
