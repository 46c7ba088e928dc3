/*
 * Loads a text table that maps an integer Grade to a BigInteger Cost. Each non-blank line becomes
 * an Item stored under its Grade, and a later duplicate replaces the earlier one. Grade is parsed
 * from text whenever it is read, including once by the loader to get the dictionary key.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class Reborn
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public Reborn(string body)
        {
            // Each line feed starts a row; empty lines, such as one after a trailing newline, are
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
                // Cost is built here once and cached. A row missing field 1, or holding bad cost
                // text, throws while the table loads.
                m_Cost = new Core.BigInt.BigInteger(_items[1], 10);
            }


            public int Key
            {
                get { return Grade; }
            }

            public int Grade
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }
            protected readonly Core.BigInt.BigInteger m_Cost;
            public Core.BigInt.BigInteger Cost
            {
                get { return m_Cost ; }
            }

        }
    }
}
