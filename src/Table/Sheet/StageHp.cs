/*
 * Loads stage rows made of an integer index, a TotalHp kept as Base64-encoded UTF-8 text, and an
 * integer NpcNum. Rows are stored by index, later duplicates win, and every property decodes or
 * parses its field on each read.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class StageHp
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public StageHp(string body)
        {
            // Blank lines are skipped, so no empty row reaches the Key parse.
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

            /// <summary>
            /// TotalHp is returned as the decoded string with no conversion, so any numeric parsing
            /// is left to the caller. Invalid Base64 throws FormatException here.
            /// </summary>
            public string TotalHp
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

            /// <summary>
            /// This is the last field of the row; integer parsing tolerates the carriage return a
            /// CRLF body leaves here.
            /// </summary>
            public int NpcNum
            {
                get { return System.Convert.ToInt32(_items[2]); }
            }

        }
    }
}
