/*
 * Parses a text table, one row per line feed and fields split on commas, into Item rows keyed by
 * the integer in each row's first field. The constructor skips blank lines, builds an Item per row
 * and stores it under its Key, so a repeated key keeps the last row. Each Item keeps its raw
 * fields. The three BigInteger values are built once at construction, while lvl and coolTime parse
 * their text on every read.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class QuestRef
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public QuestRef(string body)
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
                // Fields 1 to 3 are converted here. A row with fewer than four fields, or with bad
                // number text, therefore throws while the table loads rather than on first access.
                m_questCost = new Core.BigInt.BigInteger(_items[1], 10);
                m_lvlUpCost = new Core.BigInt.BigInteger(_items[2], 10);
                m_questReward = new Core.BigInt.BigInteger(_items[3], 10);
            }


            public int Key
            {
                get { return lvl; }
            }

            public int lvl
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }
            protected readonly Core.BigInt.BigInteger m_questCost;
            public Core.BigInt.BigInteger questCost
            {
                get { return m_questCost; }
            }
            protected readonly Core.BigInt.BigInteger m_lvlUpCost;
            public Core.BigInt.BigInteger lvlUpCost
            {
                get { return m_lvlUpCost; }
            }
            protected readonly Core.BigInt.BigInteger m_questReward;
            public Core.BigInt.BigInteger questReward
            {
                get { return m_questReward; }
            }

            public double coolTime
            {
                get { return System.Convert.ToDouble(_items[4], System.Globalization.CultureInfo.InvariantCulture); }
            }

        }
    }
}
