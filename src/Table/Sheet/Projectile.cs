/*
 * Loads projectile definitions from a newline- and comma-separated table into a dictionary keyed
 * by Idx in column 0. Each Item splits its row on commas and decodes three Base64 JSON float
 * lists, from columns 10, 11 and 13, up front in its constructor. All other columns are parsed
 * again on every property read. A row therefore needs at least 14 columns to load, and a later
 * duplicate Idx replaces the earlier row.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Table.Sheet
{

	[System.Serializable]
	public class Projectile
	{
		protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

		public Projectile (string body)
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
			protected readonly CBuff_Par m_Buff_Par;
			protected readonly CParameter m_Parameter;
			protected readonly CRangeValue m_RangeValue;

			/// <summary>
			/// The three wrapper classes are needed because JsonUtility only fills fields of an
			/// object, so each list arrives as {"obj":[...]}.
			/// </summary>
			public class CBuff_Par
			{
				public List<float> obj;
				public CBuff_Par ()
				{
				}
			}

			public class CParameter
			{
				public List<float> obj;
				public CParameter ()
				{
				}
			}

			public class CRangeValue
			{
				public List<float> obj;
				public CRangeValue ()
				{
				}
			}

			public Item (string row)
			{
				_items = row.Split (',');
				// Null characters are removed before decoding because Convert.FromBase64String
				// throws on them; for example, {"obj":[0.5,2]} yields Buff_Par values 0.5 and 2.
				var zero_del = _items[10].Replace("\0", String.Empty);
				var _1base64 = Convert.FromBase64String (zero_del);
				var _1unicode = Encoding.UTF8.GetString (_1base64);
				m_Buff_Par = JsonUtility.FromJson<CBuff_Par> (_1unicode);
				var _2zero_del = _items[11].Replace("\0", String.Empty);
				var _2base64 = Convert.FromBase64String (_2zero_del);
				var _2unicode = Encoding.UTF8.GetString (_2base64);
				m_Parameter = JsonUtility.FromJson<CParameter> (_2unicode);
				// Column 12 is skipped here because it holds the plain integer RangeType, which is
				// read lazily like the other scalar columns.
				var _3zero_del = _items[13].Replace("\0", String.Empty);
				var _3base64 = Convert.FromBase64String (_3zero_del);
				var _3unicode = Encoding.UTF8.GetString (_3base64);
				m_RangeValue = JsonUtility.FromJson<CRangeValue> (_3unicode);
			}

			public int Key {
				get { return Idx; }
			}

			public int Idx {
				get { return Convert.ToInt32 (_items [0]); }
			}

			public string Prefab {
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [1])); }
			}

			public int Type {
				get { return Convert.ToInt32 (_items [2]); }
			}

			public int Pass {
				get { return Convert.ToInt32 (_items [3]); }
			}

			public float PosX {
				// The decimal columns use the invariant culture, so "1.25" reads as 1.25f
				// regardless of locale.
				get { return (float)Convert.ToDouble (_items [4], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public float PosY {
				get { return (float)Convert.ToDouble (_items [5], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public float PosZ {
				get { return (float)Convert.ToDouble (_items [6], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public float Height {
				get { return (float)Convert.ToDouble (_items [7], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public float Velocity {
				get { return (float)Convert.ToDouble (_items [8], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public int Buff {
				get { return Convert.ToInt32 (_items [9]); }
			}

			public List<float> Buff_Par {
				get {
					return m_Buff_Par.obj;
				}
			}

			public List<float> Parameter {
				get {
					return m_Parameter.obj;
				}
			}

			public int RangeType {
				get { return Convert.ToInt32 (_items [12]); }
			}

			public List<float> RangeValue {
				get {
					return m_RangeValue.obj;
				}
			}

			public float AtkRate {
				get { return (float)Convert.ToDouble (_items [14], System.Globalization.CultureInfo.InvariantCulture); }
			}

			public int DamagedEffect {
				get { return Convert.ToInt32 (_items [15]); }
			}

			public int AttackEffect {
				get { return Convert.ToInt32 (_items [16]); }
			}

			public string DamagedSound {
				// DamagedSound is Base64 of UTF-8 text, decoded on every read; an invalid cell
				// throws FormatException here rather than at load.
				get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [17])); }
			}
		} // Item
	} // Projectile
}
