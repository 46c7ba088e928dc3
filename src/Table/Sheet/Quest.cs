using UnityEngine;
using System.Collections.Generic;
using System;

namespace Table.Sheet
{
    /// <summary>
    /// 퀘스트 정보
    /// </summary>
    [Serializable]
    public class Quest
    {
        protected readonly Dictionary<int,Quest.Item> items = new Dictionary<int, Quest.Item>();
        public Quest(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                Quest.Item item = new Quest.Item(row);
                items[item.Key] = item;
}            }
        public Dictionary<int,Quest.Item> Items {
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
            // #. 퀘스트 ID.
            public int ID
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // #. 퀘스트 도약 단위 ﻿n
            public int JumpLvl
            {
                get
                {
                    return Convert.ToInt32(_items[1]);
                }
            }
            // #. Jump Cost(float) ﻿n
            public float JumpCost
            {
                get
                {
                    return (float)Convert.ToDouble(_items[2], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // #. 도약 상승 증가치 (Unitymath.Lerp((int)CurrLevelCost, Target number, Delta) 으로 필요한 수치를 구해서 쓰시면 됩니다.) ﻿n
            protected readonly Core.BigInt.BigInteger m_CurrentLevelCost;
            public Core.BigInt.BigInteger CurrentLevelCost
            {
                get
                {
                    return m_CurrentLevelCost;
                }
            }
            // #. 퀘스트 해금 조건 변수(퀘스트 유형에 따라 사용) ﻿n
            public float Par1
            {
                get
                {
                    return (float)Convert.ToDouble(_items[4], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // #. 퀘스트 해금 조건 변수(퀘스트 유형에 따라 사용) ﻿n
            public float Par2
            {
                get
                {
                    return (float)Convert.ToDouble(_items[5], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // #. 퀘스트 달성 보상 수치 ﻿n
            public float Reward
            {
                get
                {
                    return (float)Convert.ToDouble(_items[6], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // #. 퀘스트 쿨타임(초) ﻿n
            public float QuestCooltime
            {
                get
                {
                    return (float)Convert.ToDouble(_items[7], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // #. 퀘스트 서버 캐릭터 비용 비율 ﻿n
            public float CharCostRatio
            {
                get
                {
                    return (float)Convert.ToDouble(_items[8], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // [Key]
            // #. 퀘스트 ID.
            public int Key
            {
                get
                {
                    return ID;
                }
            }
            public Item(string row) {
                _items = row.Split(new char[]{','});
                m_CurrentLevelCost = new Core.BigInt.BigInteger(_items[3], 10);
            }
        }
    }
}
