/*
 * Loads stage background rows keyed by the integer MapID in field 0. Fields 1 to 3 are names
 * stored as Base64 of UTF-8 text and decoded on each read. Fields 4 and 5 are Base64 JSON lists
 * that the Item constructor decodes once, into a list of strings and a list of integers. A
 * malformed list cell throws during construction and stops the whole table, while a bad name cell
 * fails only when read. A repeated MapID keeps the last row.
 */
using UnityEngine;
namespace Table.Sheet {
    [System.Serializable]
    public class StageBG
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public StageBG(string body)
        {
            var rows = body.Split((char)0x0A);
            foreach (var i in rows)
            {
                if (string.IsNullOrWhiteSpace(i)) continue;
                var item = new Item(i);
                items[item.Key] = item;
            }
        }


        public System.Collections.Generic.Dictionary<int, Item> Items
        {
            get { return items; }
        }

        [System.Serializable]
        public class Item
        {
            protected readonly string[] _items;
            public object Tag;

            public Item(string row)
            {
                _items = row.Split(',');
                // Both JSON cells go through the same steps: strip NUL characters, Base64-decode,
                // read the bytes as UTF-8, and let JsonUtility fill the wrapper's obj field by
                // name. A cell holding {"obj":["a","b"]} yields a two-element KeyName list.
                string sBase64KeyName = _items[4].Replace("\0", string.Empty);
                byte[] ansiBytesKeyName = System.Convert.FromBase64String(sBase64KeyName);
                string sVarKeyName = System.Text.Encoding.UTF8.GetString(ansiBytesKeyName);
                m_KeyName = JsonUtility.FromJson<CKeyName>(sVarKeyName);
                string sBase64KeyTime = _items[5].Replace("\0", string.Empty);
                byte[] ansiBytesKeyTime = System.Convert.FromBase64String(sBase64KeyTime);
                string sVarKeyTime = System.Text.Encoding.UTF8.GetString(ansiBytesKeyTime);
                m_KeyTime = JsonUtility.FromJson<CKeyTime>(sVarKeyTime);
            }


            public int Key
            {
                get { return MapID; }
            }

            public int MapID
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }

            public string MapPrefab
            {
                get
                {
                    {
                        // Each read decodes afresh and returns a new string; invalid Base64 throws
                        // FormatException at that point.
                        string sBase64String = _items[1];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            public string MapEffect
            {
                get
                {
                    {
                        string sBase64String = _items[2];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            public string MapDirect
            {
                get
                {
                    {
                        string sBase64String = _items[3];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }
            public class CKeyName
            {
                public System.Collections.Generic.List<string> obj;
            }
            protected readonly CKeyName m_KeyName;
            /// <summary>
            /// Returns the deserialized list itself, so a caller that modifies it changes what
            /// every later read of this row sees.
            /// </summary>
            public System.Collections.Generic.List<string> KeyName
            {
                get { return m_KeyName.obj; }
            }
            public class CKeyTime
            {
                public System.Collections.Generic.List<int> obj;
            }
            protected readonly CKeyTime m_KeyTime;
            public System.Collections.Generic.List<int> KeyTime
            {
                get { return m_KeyTime.obj; }
            }

        }
    }
}
