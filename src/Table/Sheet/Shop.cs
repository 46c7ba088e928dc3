/*
 * Loads the shop table, turning each non-blank line of the body into an Item keyed by the integer
 * ID in field 0; a repeated ID replaces the earlier row. An Item holds the raw comma-split fields
 * and exposes them through typed properties. Integers and floats are parsed on each read. Text
 * columns are stored as Base64 of UTF-8 and decoded on each read; Base64 output holds no commas,
 * so encoded text cannot break the split. Field 8 is a Base64 JSON list of floats, decoded once in
 * the constructor.
 */
using UnityEngine;
namespace Table.Sheet {
    [System.Serializable]
    public class Shop
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public Shop(string body)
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
                // NUL characters are stripped before decoding. The decoded text is read by Unity's
                // JsonUtility, which fills fields by name, so it must be a JSON object whose obj
                // member holds the number array, for example {"obj":[1.5,2]}. A malformed value
                // throws here, and one bad row stops the whole table from loading.
                string sBase64Reward_par = _items[8].Replace("\0", string.Empty);
                byte[] ansiBytesReward_par = System.Convert.FromBase64String(sBase64Reward_par);
                string sVarReward_par = System.Text.Encoding.UTF8.GetString(ansiBytesReward_par);
                m_Reward_par = JsonUtility.FromJson<CReward_par>(sVarReward_par);
            }


            public int Key
            {
                get { return ID; }
            }

            public int ID
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }

            public string Name
            {
                get
                {
                    {
                        // Decoding runs again on every read and returns a new string. A field that
                        // is not valid Base64 throws FormatException only when it is read.
                        string sBase64String = _items[1];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            public int Visible
            {
                get { return System.Convert.ToInt32(_items[2]); }
            }

            public int Type
            {
                get { return System.Convert.ToInt32(_items[3]); }
            }

            public int Sorting
            {
                get { return System.Convert.ToInt32(_items[4]); }
            }

            public int Max_Level
            {
                get { return System.Convert.ToInt32(_items[5]); }
            }

            /// <summary>
            /// The value is parsed as a double with the invariant culture, so '.' is the decimal
            /// separator on every device, then narrowed to float.
            /// </summary>
            public float Reward_Init
            {
                get { return (float)System.Convert.ToDouble(_items[6], System.Globalization.CultureInfo.InvariantCulture); }
            }

            public float Reward_Inc
            {
                get { return (float)System.Convert.ToDouble(_items[7], System.Globalization.CultureInfo.InvariantCulture); }
            }
            public class CReward_par
            {
                public System.Collections.Generic.List<float> obj;
            }
            protected readonly CReward_par m_Reward_par;
            /// <summary>
            /// Returns the list built in the constructor, so any change a caller makes to it is
            /// seen by every later read of this row.
            /// </summary>
            public System.Collections.Generic.List<float> Reward_par
            {
                get { return m_Reward_par.obj; }
            }

            public int Cooltime
            {
                get { return System.Convert.ToInt32(_items[9]); }
            }

            public int Lifetime
            {
                get { return System.Convert.ToInt32(_items[10]); }
            }

            public float Shop_Par
            {
                get { return (float)System.Convert.ToDouble(_items[11], System.Globalization.CultureInfo.InvariantCulture); }
            }

            public int BuyingCash
            {
                get { return System.Convert.ToInt32(_items[12]); }
            }

            public int Price_Init
            {
                get { return System.Convert.ToInt32(_items[13]); }
            }

            public int Price_Inc
            {
                get { return System.Convert.ToInt32(_items[14]); }
            }

            public int Max_Price
            {
                get { return System.Convert.ToInt32(_items[15]); }
            }

            public string Description
            {
                get
                {
                    {
                        string sBase64String = _items[16];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            public string Description_Popup
            {
                get
                {
                    {
                        string sBase64String = _items[17];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            public string Icon_Name
            {
                get
                {
                    {
                        string sBase64String = _items[18];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            public string Icon_arrow_color
            {
                get
                {
                    {
                        string sBase64String = _items[19];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            /// <summary>
            /// This is the last field of the row, so any carriage return left by the line split
            /// trails it; integer parsing accepts trailing white space.
            /// </summary>
            public int Icon_arrow_direction
            {
                get { return System.Convert.ToInt32(_items[20]); }
            }

        }
    }
}
