using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    /// <summary>
    /// 미믹 이벤트
    /// </summary>
    [Serializable]
    public class MimicEvent
    {
        protected readonly Dictionary<int,MimicEvent.Item> items = new Dictionary<int, MimicEvent.Item>();
        public MimicEvent(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                MimicEvent.Item item = new MimicEvent.Item(row);
                // EventID, parsed from column 0, is read here, so a non-numeric ID throws during
                // load. Other bad columns fail only when read.
                items[item.Key] = item;
}            }
        public Dictionary<int,MimicEvent.Item> Items {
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
            // 이벤트 고유 messageID
            public int EventID
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // YYYY-MM-DD HH:mm:ss
            public string Begin
            {
                get
                {
                    // Returns the start time as the decoded string. It is not parsed to a date
                    // here, so callers handle the format.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[1]));
                }
            }
            // 이벤트 진행 기간
            public int Period
            {
                get
                {
                    return Convert.ToInt32(_items[2]);
                }
            }
            // 미믹 이벤트 ID
            public int Mimic
            {
                get
                {
                    return Convert.ToInt32(_items[3]);
                }
            }
            // 골든벨 이벤트 ID
            public int GoldenBell
            {
                get
                {
                    return Convert.ToInt32(_items[4]);
                }
            }
            // [Key]
            // 이벤트 고유 messageID
            public int Key
            {
                get
                {
                    return EventID;
                }
            }
            /// <summary>
            /// Columns are 0 EventID, 1 Begin, 2 Period, 3 Mimic and 4 GoldenBell.
            /// </summary>
            public Item(string row) {
                _items = row.Split(new char[]{','});
            }
        }
    }
}
