/*
 * Loads a table of skill level rows, each mapping an integer Level in field 0 to a list of long
 * costs. Rows are separated by line feeds and stored by Level, with later duplicates replacing
 * earlier ones. The cost list arrives as Base64 text of a UTF-8 JSON object and is decoded in the
 * Item constructor, so a bad cost cell makes the whole load fail.
 */
using UnityEngine;
namespace Table.Sheet {
    [System.Serializable]
    public class SkillLvUp
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public SkillLvUp(string body)
        {
            // Blank lines are skipped before the Item constructor.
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
                // NUL characters are removed first. JsonUtility maps the JSON by field name, so
                // the payload needs the form {"obj":[100,250]}.
                string sBase64Cost = _items[1].Replace("\0", string.Empty);
                byte[] ansiBytesCost = System.Convert.FromBase64String(sBase64Cost);
                string sVarCost = System.Text.Encoding.UTF8.GetString(ansiBytesCost);
                m_Cost = JsonUtility.FromJson<CCost>(sVarCost);
            }


            public int Key
            {
                get { return Level; }
            }

            public int Level
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }
            public class CCost
            {
                public System.Collections.Generic.List<long> obj;
            }
            protected readonly CCost m_Cost;
            public System.Collections.Generic.List<long> Cost
            {
                get { return m_Cost.obj; }
            }

        }
    }
}
