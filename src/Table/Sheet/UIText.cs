/*
 * Loads a string-keyed UI text table in which both columns are Base64 of UTF-8, so keys and texts
 * may hold commas or line breaks without disturbing the split. Each non-blank line becomes an Item
 * whose Key the loader decodes to index it, and the last of any duplicate keys wins. Text is
 * decoded again on every read.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class UIText
    {
        protected readonly System.Collections.Generic.Dictionary<string, Item> items = new System.Collections.Generic.Dictionary<string, Item>();

        public UIText(string body)
        {
            var rows = body.Split((char)0x0A);
            foreach (var i in rows)
            {
                if (string.IsNullOrWhiteSpace(i)) continue;
                var item = new Item(i);
                items[item.Key] = item;
            }
        }


        public System.Collections.Generic.Dictionary<string, Item> Items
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


            public string Key
            {
                get { return Idx; }
            }

            /// <summary>
            /// Key and Idx decode field 0 each time they are read. Dictionary lookups compare the
            /// decoded string ordinally, so case and exact characters must match.
            /// </summary>
            public string Idx
            {
                get
                {
                    {
                        string sBase64String = _items[0];
                        byte[] ansiBytes = System.Convert.FromBase64String(sBase64String);
                        string sVar =
                            System.Text.Encoding.UTF8.GetString(ansiBytes);
                        return sVar;
                    }
                }
            }

            public string Text
            {
                get
                {
                    {
                        string sBase64String = _items[1];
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
