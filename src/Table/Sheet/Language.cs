using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    [Serializable]
    public class Language
    {
        /// <summary>
        /// Uses the default string comparer, so lookups need an exact, case-sensitive match of the
        /// decoded code.
        /// </summary>
        protected readonly Dictionary<string,Language.Item> items = new Dictionary<string, Language.Item>();
        public Language(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                Language.Item item = new Language.Item(row);
                // Reading Key decodes column 0 here, so a row with invalid Base64 in that column
                // stops the whole load with FormatException.
                items[item.Key] = item;
}            }
        public Dictionary<string,Language.Item> Items {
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
            // [ISO 639-1]
            public string CountryCode
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[0]));
                }
            }
            // 언어명
            public string CountryName
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[1]));
                }
            }
            // 폰트
            public string Font
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[2]));
                }
            }
            // 화폐기호
            public string MoneyMark
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[3]));
                }
            }
            // 커뮤니티
            public string Community
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[4]));
                }
            }
            // 이용약관1
            public string Trems1
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[5]));
                }
            }
            // 이용약관2
            public string Trems2
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[6]));
                }
            }
            // [Key]
            // [ISO 639-1]
            public string Key
            {
                get
                {
                    return CountryCode;
                }
            }
            /// <summary>
            /// Columns are 0 CountryCode, 1 CountryName, 2 Font, 3 MoneyMark, 4 Community, 5 Trems1
            /// and 6 Trems2. Nothing is decoded until a property is read.
            /// </summary>
            public Item(string row) {
                _items = row.Split(new char[]{','});
            }
        }
    }
}
