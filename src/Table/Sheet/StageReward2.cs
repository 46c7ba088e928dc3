/*
 * Loads reward rules that cover a range of stages, keyed by the integer ID in field 0. Each row
 * gives StageMin, StageMax and Every_n_Stage as integers parsed on read. These are followed by two
 * Base64-encoded JSON integer lists, RewardBoxID and RewardRatio, which the Item constructor
 * decodes once. A malformed list cell throws during construction and aborts loading of the whole
 * table. A repeated ID keeps the last row.
 */
using UnityEngine;
namespace Table.Sheet {
    [System.Serializable]
    public class StageReward2
    {
        protected readonly System.Collections.Generic.Dictionary<int, Item> items = new System.Collections.Generic.Dictionary<int, Item>();

        public StageReward2(string body)
        {
            // Blank lines are skipped.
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
                // NUL characters are stripped, the Base64 is decoded as UTF-8, and JsonUtility
                // reads the JSON into the obj field by name. For example, {"obj":[3,7]} gives a
                // RewardBoxID list of two entries.
                string sBase64RewardBoxID = _items[4].Replace("\0", string.Empty);
                byte[] ansiBytesRewardBoxID = System.Convert.FromBase64String(sBase64RewardBoxID);
                string sVarRewardBoxID = System.Text.Encoding.UTF8.GetString(ansiBytesRewardBoxID);
                m_RewardBoxID = JsonUtility.FromJson<CRewardBoxID>(sVarRewardBoxID);
                string sBase64RewardRatio = _items[5].Replace("\0", string.Empty);
                byte[] ansiBytesRewardRatio = System.Convert.FromBase64String(sBase64RewardRatio);
                string sVarRewardRatio = System.Text.Encoding.UTF8.GetString(ansiBytesRewardRatio);
                m_RewardRatio = JsonUtility.FromJson<CRewardRatio>(sVarRewardRatio);
            }


            public int Key
            {
                get { return ID; }
            }

            public int ID
            {
                get { return System.Convert.ToInt32(_items[0]); }
            }

            public int StageMin
            {
                get { return System.Convert.ToInt32(_items[1]); }
            }

            public int StageMax
            {
                get { return System.Convert.ToInt32(_items[2]); }
            }

            public int Every_n_Stage
            {
                get { return System.Convert.ToInt32(_items[3]); }
            }
            public class CRewardBoxID
            {
                public System.Collections.Generic.List<int> obj;
            }
            protected readonly CRewardBoxID m_RewardBoxID;
            /// <summary>
            /// The two lists come from separate cells and no length check ties them together. The
            /// lists returned are the deserialized instances, shared by every reader of this row.
            /// </summary>
            public System.Collections.Generic.List<int> RewardBoxID
            {
                get { return m_RewardBoxID.obj; }
            }
            public class CRewardRatio
            {
                public System.Collections.Generic.List<int> obj;
            }
            protected readonly CRewardRatio m_RewardRatio;
            public System.Collections.Generic.List<int> RewardRatio
            {
                get { return m_RewardRatio.obj; }
            }

        }
    }
}
