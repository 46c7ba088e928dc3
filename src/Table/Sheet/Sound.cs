/*
 * Loads a sound table whose rows hold an integer index, an integer Skill and two text fields, Name
 * and Resource. The text fields are stored as Base64 of UTF-8, so commas inside them cannot split
 * the row. Each non-blank line becomes an Item under its index, and a repeated index overwrites
 * the earlier one. The constructor only splits fields; every property parses or decodes its field
 * again on each read, so a bad value shows up only when that property is used.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class Sound
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public Sound(string body)
        {
            // Rows split on line feed; the empty row after a trailing newline is skipped.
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
                get { return Idx; }
            }

            public int Idx
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }

            public int Skill
            {
                get { return System.Convert.ToInt32(_items[1]); }
            }

            public string Name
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

            public string Resource
            {
                get
                {
                    {
                        // Resource is the last field, so a carriage return from a CRLF body may
                        // trail it. Convert.FromBase64String ignores white space, so the decode
                        // still succeeds.
                        string sBase64String = _items[3];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

        }
    }
}
