/*
 * Loads still image rows keyed by the integer idx in field 0. Each row gives an integer ImageID, a
 * ResourceName and PrefabPath stored as Base64 of UTF-8 text, and integer Sustain and Clickable
 * values. Non-blank lines become Items, and a repeated idx replaces the earlier one. Only the row
 * split happens at load, so malformed cells fail when read rather than when the table is built.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class StillImage
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public StillImage(string body)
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
            }


            public int Key
            {
                get { return idx; }
            }

            public int idx
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }

            /// <summary>
            /// ImageID is a separate column from the idx key, so several rows can share an ImageID
            /// while each idx stays unique in the dictionary.
            /// </summary>
            public int ImageID
            {
                get { return System.Convert.ToInt32(_items[1]); }
            }

            public string ResourceName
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

            public string PrefabPath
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

            public int Sustain
            {
                get { return System.Convert.ToInt32(_items[4]); }
            }

            public int Clickable
            {
                // This is the last field; integer parsing tolerates a carriage return left by CRLF
                // line endings.
                get { return System.Convert.ToInt32(_items[5]); }
            }

        }
    }
}
