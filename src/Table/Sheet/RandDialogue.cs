/*
 * Loads a text table of two integer columns into Items keyed by the first column. Rows come from
 * splitting on line feeds with blank lines skipped, and a repeated key overwrites the earlier row.
 * An Item only splits its row; both values are parsed from text on each read, so a bad value
 * throws only when it is read.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class RandDialogue
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public RandDialogue(string body)
        {
            // Splitting on line feed keeps any carriage return, and a blank final line is
            // skipped.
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
            /// As the last field this can carry a trailing carriage return, which integer parsing
            /// accepts as trailing white space.
            /// </summary>
            public int DialogueID
            {
                get { return System.Convert.ToInt32(_items[1]); }
            }

        }
    }
}
