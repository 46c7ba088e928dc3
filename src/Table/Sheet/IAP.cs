using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    [Serializable]
    public class IAP
    {
        protected readonly Dictionary<int,IAP.Item> items = new Dictionary<int, IAP.Item>();
        public IAP(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                IAP.Item item = new IAP.Item(row);
                // Only Index must be unique, so several rows may share a ProductID, Nation or
                // Market.
                items[item.Key] = item;
}            }
        public Dictionary<int,IAP.Item> Items {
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
            // IAP 인덱스
            public int Index
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // 상품 ID
            public int ProductID
            {
                get
                {
                    return Convert.ToInt32(_items[1]);
                }
            }
            // 나라
            public string Nation
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[2]));
                }
            }
            // 마켓아이디
            public int Market
            {
                get
                {
                    return Convert.ToInt32(_items[3]);
                }
            }
            // 가격
            public string Price
            {
                get
                {
                    // Price stays a decoded string; no numeric parsing or currency handling
                    // happens here.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[4]));
                }
            }
            // [Key]
            // n
            public int Key
            {
                get
                {
                    return Index;
                }
            }
            /// <summary>
            /// Keeps the raw columns: 0 Index, 1 ProductID, 2 Nation, 3 Market, 4 Price. A short
            /// row fails only when a missing column is read.
            /// </summary>
            public Item(string row) {
                _items = row.Split(new char[]{','});
            }
        }
    }
}
