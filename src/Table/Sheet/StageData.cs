/*
 * Loads per-stage settings keyed by the integer stage number in field 0. Each row carries integer
 * LevelID, LevelPlus, Target and MapID values, four dec_ floats, and a GRASS float and integer
 * pair. The Item constructor only splits the row. Every property parses its field afresh on each
 * read, so a malformed or missing field shows up only when that property is used.
 */
using System.Collections.Generic;

namespace Table.Sheet {
    [System.Serializable]
    public class StageData
    {
        protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

        public StageData(string body)
        {
            // Split on line feed; blank rows such as a trailing blank line are skipped.
            var rows = body.Split((char)0x0A);
            foreach (var i in rows)
            {
                if (string.IsNullOrWhiteSpace(i)) continue;
                var item = new Item(i);
                // Stage numbers are the dictionary key, so a stage listed twice keeps only its
                // last row.
                items[item.Key] = item;
            }
        }


        public Dictionary<int, Item> Items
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
                // No field count check is made. A row with fewer than eleven fields still loads,
                // and reading a missing field throws IndexOutOfRangeException.
                _items = row.Split(',');
            }


            public int Key
            {
                get { return Stage; }
            }

            public int Stage
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }

            public int LevelID
            {
                get { return System.Convert.ToInt32(_items[1]); }
            }

            public int LevelPlus
            {
                get { return System.Convert.ToInt32(_items[2]); }
            }

            public int Target
            {
                get { return System.Convert.ToInt32(_items[3]); }
            }

            public int MapID
            {
                get { return System.Convert.ToInt32(_items[4]); }
            }

            public float dec_CRIT
            {
                // Floats go through double and the invariant culture, independent of device locale.
                get { return (float)System.Convert.ToDouble(_items[5], System.Globalization.CultureInfo.InvariantCulture); }
            }

            public float dec_CPOW
            {
                get { return (float)System.Convert.ToDouble(_items[6], System.Globalization.CultureInfo.InvariantCulture); }
            }

            public float dec_ATTDELAY
            {
                get { return (float)System.Convert.ToDouble(_items[7], System.Globalization.CultureInfo.InvariantCulture); }
            }

            public float dec_MOVSPD
            {
                get { return (float)System.Convert.ToDouble(_items[8], System.Globalization.CultureInfo.InvariantCulture); }
            }

            public float GRASSRatePenalty
            {
                get { return (float)System.Convert.ToDouble(_items[9], System.Globalization.CultureInfo.InvariantCulture); }
            }

            /// <summary>
            /// This is the last field, so a trailing carriage return from a CRLF body can follow
            /// the digits; integer parsing accepts trailing white space.
            /// </summary>
            public int GRASSPenalty
            {
                get { return System.Convert.ToInt32(_items[10]); }
            }

        }
    }
}
