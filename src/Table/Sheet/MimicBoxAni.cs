using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    /// <summary>
    /// 보물상자형 미믹 애니메이션 설정
    /// </summary>
    [Serializable]
    public class MimicBoxAni
    {
        protected readonly Dictionary<int,MimicBoxAni.Item> items = new Dictionary<int, MimicBoxAni.Item>();
        public MimicBoxAni(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                MimicBoxAni.Item item = new MimicBoxAni.Item(row);
                items[item.Key] = item;
}            }
        public Dictionary<int,MimicBoxAni.Item> Items {
            get {
                return items;
            }
        }

        [Serializable]
        public class Item
        {
            // raw data
            protected string[] _items;
            public object Tag;
            // 숫자형 ID
            public int ID
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // 키이름
            protected readonly CKeyName m_KeyName;
            /// <summary>
            /// Returns the list held by m_KeyName, the same instance on each read, so edits made by
            /// a caller persist in the table.
            /// </summary>
            public List<string> KeyName
            {
                get
                {
                    return m_KeyName.obj;
                }
            }
            // (mil Sec)
            protected readonly CKeyTime m_KeyTime;
            /// <summary>
            /// Nothing here pairs KeyTime entries with KeyName entries or checks that both lists
            /// have equal length.
            /// </summary>
            public List<int> KeyTime
            {
                get
                {
                    return m_KeyTime.obj;
                }
            }
            // [Key]
            // 숫자형 ID
            public int Key
            {
                get
                {
                    return ID;
                }
            }
            public class CKeyName
            {
                public List<string> obj;
            }
            public class CKeyTime
            {
                public List<int> obj;
            }
            
            public Item(string row) {
                _items = row.Split(new char[]{','});
                // [KeyName]
                // 키이름
                {
                    // Each list column goes through the same steps: drop null characters,
                    // Base64-decode, read the bytes as UTF-8, then let JsonUtility fill the
                    // wrapper's obj field. The JSON is therefore an object with an obj array. A
                    // failure in any step aborts the whole table load.
                    var resultString = _items[1].Replace("\0", string.Empty);
                    var decodedBytes = Convert.FromBase64String(resultString);
                    var thisJson = System.Text.Encoding.UTF8.GetString(decodedBytes);
                    m_KeyName = UnityEngine.JsonUtility.FromJson<CKeyName>(thisJson);
                }
                // [KeyTime]
                // (mil Sec)
                {
                    var resultString = _items[2].Replace("\0", string.Empty);
                    var decodedBytes = Convert.FromBase64String(resultString);
                    var thisJson = System.Text.Encoding.UTF8.GetString(decodedBytes);
                    m_KeyTime = UnityEngine.JsonUtility.FromJson<CKeyTime>(thisJson);
                }
            }
        }
    }
}
