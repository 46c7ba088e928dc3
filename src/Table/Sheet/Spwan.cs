/*
 * Loads spawn position rows. Each line gives an integer index, group and position number, followed
 * by x, y and z coordinates. Items are stored by the index in field 0, and later duplicates
 * replace earlier rows. Only the split happens at construction, so each coordinate is parsed again
 * every time it is read.
 */
namespace Table.Sheet {
    [System.Serializable]
    public class Spwan
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public Spwan(string body)
        {
            // Empty lines are skipped, so none becomes an Item whose Key conversion throws.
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
                // The field count is not checked. A row with fewer than six fields still loads,
                // but reading a missing coordinate throws IndexOutOfRangeException.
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

            public int Group
            {
                get { return System.Convert.ToInt32(_items[1]); }
            }

            public int Pos
            {
                get { return System.Convert.ToInt32(_items[2]); }
            }

            public float posX
            {
                // Coordinates are parsed with the invariant culture, since a comma decimal separator
                // would clash with the field separator.
                get { return (float)System.Convert.ToDouble(_items[3], System.Globalization.CultureInfo.InvariantCulture); }
            }

            public float posY
            {
                get { return (float)System.Convert.ToDouble(_items[4], System.Globalization.CultureInfo.InvariantCulture); }
            }

            /// <summary>
            /// posZ is the last field, so a carriage return may trail it; parsing a double with the
            /// default number styles accepts trailing white space.
            /// </summary>
            public float posZ
            {
                get { return (float)System.Convert.ToDouble(_items[5], System.Globalization.CultureInfo.InvariantCulture); }
            }

        }
    }
}
