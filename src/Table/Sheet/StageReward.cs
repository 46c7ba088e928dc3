/*
 * Loads stage reward rows of six integer columns, keyed by the ID in field 0. The body is split on
 * line feeds and blank lines are skipped. Each remaining line becomes an Item whose Key the loader
 * parses to index it, and a repeated ID replaces the earlier row. Items keep only the split text,
 * so the other columns are parsed on every read and a bad value throws FormatException only then.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class StageReward
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public StageReward(string body)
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
                get { return ID; }
            }

            public int ID
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }

            public int Stage
            {
                get { return System.Convert.ToInt32(_items[1]); }
            }

            public int BoxID
            {
                get { return System.Convert.ToInt32(_items[2]); }
            }

            public int Reborn
            {
                get { return System.Convert.ToInt32(_items[3]); }
            }

            public int ImageID
            {
                get { return System.Convert.ToInt32(_items[4]); }
            }

            /// <summary>
            /// This is the last column, so a carriage return may trail it; integer parsing accepts
            /// trailing white space.
            /// </summary>
            public int DialogueID
            {
                get { return System.Convert.ToInt32(_items[5]); }
            }

        }
    }
}
