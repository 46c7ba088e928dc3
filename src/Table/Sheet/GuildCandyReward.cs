/*
 * Loads a guild candy reward table from text. The constructor splits the body into lines, turns
 * each non-blank line into an Item and stores it by its ID. Each Item keeps its comma-split
 * columns and parses the four numeric columns only when a property is read. The two list columns
 * are Base64-decoded and JSON-parsed at construction, so a malformed list column fails the whole
 * load, while a malformed number fails only when it is read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    [Serializable]
    public class GuildCandyReward
    {
        /// <summary>
        /// Holds one Item per distinct Key. The Items property hands out this same instance, so
        /// changes made through it alter the table.
        /// </summary>
        protected readonly Dictionary<int,GuildCandyReward.Item> items = new Dictionary<int, GuildCandyReward.Item>();
        public GuildCandyReward(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                GuildCandyReward.Item item = new GuildCandyReward.Item(row);
                // Indexer assignment is used rather than Add, so a later row with the same ID
                // replaces the earlier one instead of throwing.
                items[item.Key] = item;
}            }
        public Dictionary<int,GuildCandyReward.Item> Items {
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
            // 길드 캔디 ID
            public int ID
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // 보상 가능한 시작 페이지(최소)
            public int StageMin
            {
                get
                {
                    return Convert.ToInt32(_items[1]);
                }
            }
            // 보상 가능한 시작 페이지(최대)
            public int StageMax
            {
                get
                {
                    return Convert.ToInt32(_items[2]);
                }
            }
            // 몇번째 스테이지 마다 보상이 나오는지
            public int Every_n_Stage
            {
                get
                {
                    return Convert.ToInt32(_items[3]);
                }
            }
            // 보상 획득 가능한 캔디정보
            protected readonly CCandyID m_CandyID;
            public List<int> CandyID
            {
                get
                {
                    return m_CandyID.obj;
                }
            }
            // 보상 획득 가능한 캔디의 획득 확률
            protected readonly CRewardRatio m_RewardRatio;
            public List<int> RewardRatio
            {
                get
                {
                    return m_RewardRatio.obj;
                }
            }
            // [Key]
            // 길드 캔디 ID
            public int Key
            {
                get
                {
                    return ID;
                }
            }
            public class CCandyID
            {
                public List<int> obj;
            }
            public class CRewardRatio
            {
                public List<int> obj;
            }
            
            /// <summary>
            /// Columns are 0 ID, 1 StageMin, 2 StageMax, 3 Every_n_Stage, and 4 and 5 Base64 JSON
            /// lists. For example, a row starting "3,1,10,5," yields Key 3 with StageMin 1,
            /// StageMax 10 and Every_n_Stage 5. A row with fewer than six columns throws here.
            /// </summary>
            public Item(string row) {
                _items = row.Split(new char[]{','});
                // [CandyID]
                // 보상 획득 가능한 캔디정보
                {
                    // Null characters are stripped before decoding. The JSON must be an object
                    // with an obj field, because JsonUtility cannot read a bare top-level array
                    // and the list is read into the CCandyID wrapper.
                    var resultString = _items[4].Replace("\0", string.Empty);
                    var decodedBytes = Convert.FromBase64String(resultString);
                    var thisJson = System.Text.Encoding.UTF8.GetString(decodedBytes);
                    m_CandyID = UnityEngine.JsonUtility.FromJson<CCandyID>(thisJson);
                }
                // [RewardRatio]
                // 보상 획득 가능한 캔디의 획득 확률
                {
                    var resultString = _items[5].Replace("\0", string.Empty);
                    var decodedBytes = Convert.FromBase64String(resultString);
                    var thisJson = System.Text.Encoding.UTF8.GetString(decodedBytes);
                    m_RewardRatio = UnityEngine.JsonUtility.FromJson<CRewardRatio>(thisJson);
                }
            }
        }
    }
}
