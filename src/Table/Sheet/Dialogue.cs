using UnityEngine;

using System;


using System.Collections.Generic;
using System.Text;

namespace Table.Sheet
{
    [Serializable]
    public class  Dialogue
    {

        protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

        /// <summary>
        /// Rows are only split here, and every cell but the key is parsed on read. A blank row
        /// is skipped, and a repeated idx keeps the last row.
        /// </summary>
        public Dialogue(string body)
        {
            string[] rows = body.Split('\n');
			foreach (string row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                Item item = new Item(row);
				items [item.Key] = item;
			}
		}

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<int, Item> Items {
            get {
                return items;
            }
        }


        [Serializable]
        public class Item
        {
            protected string[] _items;

            public object Tag = null;
            public Item(string row) {
				_items = row.Split(',');
			}

			public int Key {
				get {
					return idx;
				}
			}
		
            //대사 고유번호
			public int idx { get { return Convert.ToInt32 (_items [0]); } }
            //다이얼로그 번호
            public int DialogueID { get { return Convert.ToInt32 (_items [1]); } }
            //대기시간
			public int Time { get { return Convert.ToInt32 (_items [2]); } }
            //캐릭터 번호
			public int CharacterID { get { return Convert.ToInt32 (_items [3]); } }
            //몬스터 번호
			public int MonsterID { get { return Convert.ToInt32 (_items [4]); } }
            //몬스터 번호 뒷자리
			public int MonsterNumber { get { return Convert.ToInt32 (_items [5]); } }
            //대사
			public string Dialogue { get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [6])); } }
        }
    }


}
