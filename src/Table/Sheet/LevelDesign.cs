/*
 * Loads a table of levels keyed by LevelID in column 0, where columns 1 and 2 each hold a
 * Base64-encoded JSON integer list. Unlike the plain column, these two are decoded once in the
 * Item constructor, so a bad value in either throws while the table is being built.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Table.Sheet
{

	[System.Serializable]
	public class LevelDesign
	{
		protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

		public LevelDesign (string body)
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
			protected readonly CID m_ID;
			protected readonly CPOS m_POS;

			public class CID
			{
				public List<int> obj;
				public CID ()
				{
				}
			}

			public class CPOS
			{
				public List<int> obj;
				public CPOS ()
				{
				}
			}

			public Item (string row)
			{
				_items = row.Split (',');
				// Null characters are stripped first because Convert.FromBase64String rejects them
				// as invalid input.
				var zero_del = _items[1].Replace("\0", String.Empty);
				var _1base64 = Convert.FromBase64String (zero_del);
				var _1unicode = Encoding.UTF8.GetString (_1base64);
				// JsonUtility cannot read a bare array, so the decoded text must be an object such
				// as {"obj":[3,7]}, which sets obj to the list 3, 7.
				m_ID = JsonUtility.FromJson<CID> (_1unicode);
				var _2zero_del = _items[2].Replace("\0", String.Empty);
				var _2base64 = Convert.FromBase64String (_2zero_del);
				var _2unicode = Encoding.UTF8.GetString (_2base64);
				m_POS = JsonUtility.FromJson<CPOS> (_2unicode);
			}

			public int Key {
				get { return LevelID; }
			}

			public int LevelID {
				get { return Convert.ToInt32 (_items [0]); }
			}

			public List<int> ID {
				get {
					return m_ID.obj;
				}
			}

			public List<int> POS {
				get {
					return m_POS.obj;
				}
			}
		} // Item
	} // LevelDesign
}
