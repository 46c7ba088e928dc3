using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    [Serializable]
    public class PvPReward
    {
        /// <summary>
        /// Keyed by Index, not League, so one league may span several rows.
        /// </summary>
        protected readonly Dictionary<int,PvPReward.Item> items = new Dictionary<int, PvPReward.Item>();
        public PvPReward(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                PvPReward.Item item = new PvPReward.Item(row);
                items[item.Key] = item;
}            }
        public Dictionary<int,PvPReward.Item> Items {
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
            // n
            public int Index
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // 각 리그의 번호
            public int League
            {
                get
                {
                    return Convert.ToInt32(_items[1]);
                }
            }
            // 리그 개인랭크 구간의 최솟값
            public int Rank_Min
            {
                get
                {
                    // Rank_Min and Rank_Max are returned as parsed. Nothing here checks that
                    // Rank_Min is not above Rank_Max, or that the ranges of one league do not
                    // overlap.
                    return Convert.ToInt32(_items[2]);
                }
            }
            // 리그 개인랭크 구간의 최댓값
            public int Rank_Max
            {
                get
                {
                    return Convert.ToInt32(_items[3]);
                }
            }
            // 시즌 보상 초월석 양
            public int RewardGem
            {
                get
                {
                    return Convert.ToInt32(_items[4]);
                }
            }
            // 시즌 보상 결투 코인 양
            public int RewardPvPCoin
            {
                get
                {
                    return Convert.ToInt32(_items[5]);
                }
            }
            // 시즌 보상 궁극 상자 ID들
            protected readonly CRewardBox m_RewardBox;
            /// <summary>
            /// Returns the same list instance held by m_RewardBox on each read. Nothing here checks
            /// that its length matches RewardBoxCount.
            /// </summary>
            public List<int> RewardBox
            {
                get
                {
                    return m_RewardBox.obj;
                }
            }
            // 시즌 보상 궁극 상자 누적 개수들  
            protected readonly CRewardBoxCount m_RewardBoxCount;
            public List<int> RewardBoxCount
            {
                get
                {
                    return m_RewardBoxCount.obj;
                }
            }
            // [Key]
            // n
            public int Key
            {
                get
                {
                    return Index;
                }
            }
            public class CRewardBox
            {
                public List<int> obj;
            }
            public class CRewardBoxCount
            {
                public List<int> obj;
            }
            
            /// <summary>
            /// Columns are 0 Index, 1 League, 2 Rank_Min, 3 Rank_Max, 4 RewardGem, 5 RewardPvPCoin,
            /// and 6 and 7 Base64 JSON lists. For example, a row beginning "4,2,1,10,300,50," gives
            /// Key 4, League 2, Rank_Min 1, Rank_Max 10, RewardGem 300 and RewardPvPCoin 50. A row
            /// with fewer than eight columns throws here.
            /// </summary>
            public Item(string row) {
                _items = row.Split(new char[]{','});
                // [RewardBox]
                // 시즌 보상 궁극 상자 ID들
                {
                    var resultString = _items[6].Replace("\0", string.Empty);
                    var decodedBytes = Convert.FromBase64String(resultString);
                    var thisJson = System.Text.Encoding.UTF8.GetString(decodedBytes);
                    m_RewardBox = UnityEngine.JsonUtility.FromJson<CRewardBox>(thisJson);
                }
                // [RewardBoxCount]
                // 시즌 보상 궁극 상자 누적 개수들  
                {
                    var resultString = _items[7].Replace("\0", string.Empty);
                    var decodedBytes = Convert.FromBase64String(resultString);
                    var thisJson = System.Text.Encoding.UTF8.GetString(decodedBytes);
                    m_RewardBoxCount = UnityEngine.JsonUtility.FromJson<CRewardBoxCount>(thisJson);
                }
            }
        }
    }
}
