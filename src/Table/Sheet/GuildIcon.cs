using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    [Serializable]
    public class GuildIcon
    {
        protected readonly Dictionary<int,GuildIcon.Item> items = new Dictionary<int, GuildIcon.Item>();
        public GuildIcon(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                GuildIcon.Item item = new GuildIcon.Item(row);
                items[item.Key] = item;
}            }
        public Dictionary<int,GuildIcon.Item> Items {
            get {
                return items;
            }
        }

        [Serializable]
        public class Item
        {
            // raw data
            protected string[] _items;
            public object Tag;
            // 길드 ID
            public int ID
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // 길드 아이콘
            public string Icon
            {
                get
                {
                    // Decoded afresh on each read, so every read returns a new string. Invalid
                    // Base64 throws FormatException here, not at load.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[1]));
                }
            }
            // 길드 아이콘 배경 색상
            public string BG_Color
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[2]));
                }
            }
            // 길드 아이콘 색상
            public string Icon_Color
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[3]));
                }
            }
            // [Key]
            // 길드 ID
            public int Key
            {
                get
                {
                    return ID;
                }
            }
            /// <summary>
            /// Only splits the row. Apart from ID, which the table reads for Key during load,
            /// column errors show up when a property is first read.
            /// </summary>
            public Item(string row) {
                _items = row.Split(new char[]{','});
            }
        }
    }
}
