using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.Events;

namespace Table.Sheet
{
    /// <summary>
    /// Constant table keyed by the decoded constant name. Each row is "Base64(name),number".
    /// </summary>
    [Serializable]
    public class CONST
    {
        /// <summary>
        /// [CONST] table items map
        /// </summary>
        protected readonly Dictionary<string, CONST.Item> items = new Dictionary<string, CONST.Item>();

        /// <summary>
        /// [CONST] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public CONST(string body)
        {
            // Each '\n'-separated line becomes one row, and a blank line is skipped.
            // A '\r' left by CRLF line endings stays on the last value of the row.
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new CONST.Item(row);
                // The indexer assignment makes a repeated key replace the earlier row instead of
                // throwing, so the last row with a given constant name wins.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [CONST] items
        /// </summary>
        public Dictionary<string, CONST.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [CONST Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            /// <summary>
            /// Raw comma-split values of one row. Every getter re-parses from here on each call, so
            /// values are never cached.
            /// </summary>
            protected string[] _items;

            /// <summary>
            /// [CONST Item] object tag
            /// </summary>
            public object Tag = null;

            /// <summary>
            /// [CONST Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                // Values cannot contain a comma, because the split does not honour quoting. This
                // is why text is carried as Base64.
                this._items = row.Split(',');
            }

            /// <summary>
            /// [CONST Item] item key
            /// </summary>
            public string Key
            {
                get
                {
                    // The key is decoded again on every access. It is read once per row while the
                    // table is built.
                    return this.Const;
                }
            }

            /// <summary>
            /// [상수] 상수
            /// </summary>
            public string Const
            {
                get
                {
                    // Column 0 holds the name as Base64 of UTF-8 bytes, so names may hold commas
                    // or non-ASCII text without breaking the split.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[0])); ;
                }
            }

            /// <summary>
            /// [값] 값 (정수는 -> "xxx", 실수는 "xxx.xxxf", bool은 -> "true" "false" 문자열로 작성, 문자열은 -> "Base64Encode(value)"로 작성, json 구조체를 사용하는경우 json 압축을 해주시고 -> "Base64Encode(json 압축문자열)"로 작성)
            /// </summary>
            public float Value
            {
                get
                {
                    // Parsed with the invariant culture, so '.' is always the decimal
                    // separator. The double is then narrowed to float.
                    return ((float)Convert.ToDouble(this._items[1], System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            
        }
    }

    /// <summary>
    /// Content price table keyed by Index. Each row has eight integer columns, 0 to 7.
    /// </summary>
    [Serializable]
    public class ContentPrice
    {
        /// <summary>
        /// [ContentPrice] table items map
        /// </summary>
        protected readonly Dictionary<int, ContentPrice.Item> items = new Dictionary<int, ContentPrice.Item>();

        /// <summary>
        /// [ContentPrice] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public ContentPrice(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new ContentPrice.Item(row);
                // A repeated Index replaces the earlier row without error.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [ContentPrice] items
        /// </summary>
        public Dictionary<int, ContentPrice.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [ContentPrice Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [ContentPrice Item] object tag
            /// </summary>
            public object Tag = null;

            /// <summary>
            /// [ContentPrice Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                // For example, row "3,10,600,1,50,10,200,5" gives Index 3, Max 10, Recover_Time
                // 600, Price_Type 1, Price 50, Price_Inc 10, Price_Max 200 and Buy_Max 5.
                this._items = row.Split(',');
            }

            /// <summary>
            /// [ContentPrice Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.Index;
                }
            }

            /// <summary>
            /// [기준값] 항목시작 기초값 (1부터 시작)
            /// </summary>
            public int Index
            {
                get
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text and
                    // OverflowException outside the int range. The error surfaces when the key is
                    // read during construction.
                    return Convert.ToInt32(this._items[0]);
                }
            }

            public int Max
            {
                get
                {
                    // Columns 1 to 7 are parsed only when their getter is called, so a malformed
                    // value there surfaces at use, not at load.
                    return Convert.ToInt32(this._items[1]);
                }
            }

            public int Recover_Time
            {
                get
                {
                    return Convert.ToInt32(this._items[2]);
                }
            }

            public int Price_Type
            {
                get
                {
                    return Convert.ToInt32(this._items[3]);
                }
            }

            public int Price
            {
                get
                {
                    return Convert.ToInt32(this._items[4]);
                }
            }

            public int Price_Inc
            {
                get
                {
                    return Convert.ToInt32(this._items[5]);
                }
            }

            public int Price_Max
            {
                get
                {
                    return Convert.ToInt32(this._items[6]);
                }
            }

            public int Buy_Max
            {
                get
                {
                    return Convert.ToInt32(this._items[7]);
                }
            }
            
        }
    }

    /// <summary>
    /// Dungeon table keyed by ID. Columns 15 to 21, 23, 24 and 27 hold Base64-encoded JSON lists,
    /// and the rest are numbers or Base64 text.
    /// </summary>
    [Serializable]
    public class DungeonData
    {
        /// <summary>
        /// [DungeonData] table items map
        /// </summary>
        protected readonly Dictionary<int, DungeonData.Item> items = new Dictionary<int, DungeonData.Item>();

        /// <summary>
        /// [DungeonData] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public DungeonData(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new DungeonData.Item(row);
                // A repeated ID replaces the earlier row. Any decode failure in a row's
                // constructor aborts building the whole table.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [DungeonData] items
        /// </summary>
        public Dictionary<int, DungeonData.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [DungeonData Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [DungeonData Item] object tag
            /// </summary>
            public object Tag = null;
            /// <summary>
            /// The JSON list columns are decoded once in the constructor and kept here, unlike the
            /// scalar columns, which are re-parsed per access.
            /// </summary>
            protected readonly COpenday m_Openday = null;
            protected readonly CNormal_RewardBoxID m_Normal_RewardBoxID = null;
            protected readonly CNormal_RewardRatio m_Normal_RewardRatio = null;
            protected readonly CNormal_RewardRatio_Inc m_Normal_RewardRatio_Inc = null;
            protected readonly CFinal_RewardBoxID m_Final_RewardBoxID = null;
            protected readonly CFinal_RewardRatio m_Final_RewardRatio = null;
            protected readonly CFinal_RewardRatio_Inc m_Final_RewardRatio_Inc = null;
            protected readonly CRewardArm_Ratio m_RewardArm_Ratio = null;
            protected readonly CRewardArm_Ratio_Inc m_RewardArm_Ratio_Inc = null;
            protected readonly CRewardArm_Info m_RewardArm_Info = null;

            /// <summary>
            /// [DungeonData Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                // Decoding every list column up front means a bad Base64 or JSON value fails at
                // load time rather than at first use.
                this._items = row.Split(',');
                // NUL characters are removed before decoding, so padding NULs in the cell do not
                // reach Convert.FromBase64String.
                var Openday_b64 = this._items[15].Replace("\0", string.Empty);
                var Openday_bytes = Convert.FromBase64String(Openday_b64);
                var Openday_json = Encoding.UTF8.GetString(Openday_bytes);
                // JsonUtility cannot deserialize a bare JSON array, so each list is expected as an
                // object with an "obj" field, e.g. {"obj":[1,2,3]}.
                this.m_Openday = UnityEngine.JsonUtility.FromJson<COpenday>(Openday_json);
                var Normal_RewardBoxID_b64 = this._items[16].Replace("\0", string.Empty);
                var Normal_RewardBoxID_bytes = Convert.FromBase64String(Normal_RewardBoxID_b64);
                var Normal_RewardBoxID_json = Encoding.UTF8.GetString(Normal_RewardBoxID_bytes);
                this.m_Normal_RewardBoxID = UnityEngine.JsonUtility.FromJson<CNormal_RewardBoxID>(Normal_RewardBoxID_json);
                var Normal_RewardRatio_b64 = this._items[17].Replace("\0", string.Empty);
                var Normal_RewardRatio_bytes = Convert.FromBase64String(Normal_RewardRatio_b64);
                var Normal_RewardRatio_json = Encoding.UTF8.GetString(Normal_RewardRatio_bytes);
                this.m_Normal_RewardRatio = UnityEngine.JsonUtility.FromJson<CNormal_RewardRatio>(Normal_RewardRatio_json);
                var Normal_RewardRatio_Inc_b64 = this._items[18].Replace("\0", string.Empty);
                var Normal_RewardRatio_Inc_bytes = Convert.FromBase64String(Normal_RewardRatio_Inc_b64);
                var Normal_RewardRatio_Inc_json = Encoding.UTF8.GetString(Normal_RewardRatio_Inc_bytes);
                this.m_Normal_RewardRatio_Inc = UnityEngine.JsonUtility.FromJson<CNormal_RewardRatio_Inc>(Normal_RewardRatio_Inc_json);
                var Final_RewardBoxID_b64 = this._items[19].Replace("\0", string.Empty);
                var Final_RewardBoxID_bytes = Convert.FromBase64String(Final_RewardBoxID_b64);
                var Final_RewardBoxID_json = Encoding.UTF8.GetString(Final_RewardBoxID_bytes);
                this.m_Final_RewardBoxID = UnityEngine.JsonUtility.FromJson<CFinal_RewardBoxID>(Final_RewardBoxID_json);
                var Final_RewardRatio_b64 = this._items[20].Replace("\0", string.Empty);
                var Final_RewardRatio_bytes = Convert.FromBase64String(Final_RewardRatio_b64);
                var Final_RewardRatio_json = Encoding.UTF8.GetString(Final_RewardRatio_bytes);
                this.m_Final_RewardRatio = UnityEngine.JsonUtility.FromJson<CFinal_RewardRatio>(Final_RewardRatio_json);
                var Final_RewardRatio_Inc_b64 = this._items[21].Replace("\0", string.Empty);
                var Final_RewardRatio_Inc_bytes = Convert.FromBase64String(Final_RewardRatio_Inc_b64);
                var Final_RewardRatio_Inc_json = Encoding.UTF8.GetString(Final_RewardRatio_Inc_bytes);
                this.m_Final_RewardRatio_Inc = UnityEngine.JsonUtility.FromJson<CFinal_RewardRatio_Inc>(Final_RewardRatio_Inc_json);
                // Column 22 (RewardArm_Class) is a plain integer and is skipped here. The list
                // columns resume at 23.
                var RewardArm_Ratio_b64 = this._items[23].Replace("\0", string.Empty);
                var RewardArm_Ratio_bytes = Convert.FromBase64String(RewardArm_Ratio_b64);
                var RewardArm_Ratio_json = Encoding.UTF8.GetString(RewardArm_Ratio_bytes);
                this.m_RewardArm_Ratio = UnityEngine.JsonUtility.FromJson<CRewardArm_Ratio>(RewardArm_Ratio_json);
                var RewardArm_Ratio_Inc_b64 = this._items[24].Replace("\0", string.Empty);
                var RewardArm_Ratio_Inc_bytes = Convert.FromBase64String(RewardArm_Ratio_Inc_b64);
                var RewardArm_Ratio_Inc_json = Encoding.UTF8.GetString(RewardArm_Ratio_Inc_bytes);
                this.m_RewardArm_Ratio_Inc = UnityEngine.JsonUtility.FromJson<CRewardArm_Ratio_Inc>(RewardArm_Ratio_Inc_json);
                // Columns 25 and 26 are plain floats, so the last list column is 27.
                var RewardArm_Info_b64 = this._items[27].Replace("\0", string.Empty);
                var RewardArm_Info_bytes = Convert.FromBase64String(RewardArm_Info_b64);
                var RewardArm_Info_json = Encoding.UTF8.GetString(RewardArm_Info_bytes);
                this.m_RewardArm_Info = UnityEngine.JsonUtility.FromJson<CRewardArm_Info>(RewardArm_Info_json);
            }

            /// <summary>
            /// [DungeonData Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.ID;
                }
            }

            /// <summary>
            /// [DungeonID] 고유ID
            /// </summary>
            public int ID
            {
                get
                {
                    // Column 0 is both ID and the dictionary key. DungeonID in column 1 is a
                    // separate value.
                    return Convert.ToInt32(this._items[0]);
                }
            }

            /// <summary>
            /// [던전ID] 던전리스트 시트와 ID 연결
            /// </summary>
            public int DungeonID
            {
                get
                {
                    return Convert.ToInt32(this._items[1]);
                }
            }

            public int Sorting
            {
                get
                {
                    return Convert.ToInt32(this._items[2]);
                }
            }

            /// <summary>
            /// [던전이름] 던전이름
            /// </summary>
            public string DungeonName
            {
                get
                {
                    // Text columns are Base64 of UTF-8 and are decoded again on every read.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[3])); ;
                }
            }

            /// <summary>
            /// [던전보상] 던전 보상 설명 텍스트
            /// </summary>
            public string DungeonRewardText
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[4])); ;
                }
            }

            /// <summary>
            /// [던전팁] 던전 팁 텍스트
            /// </summary>
            public string DungeonTip
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[5])); ;
                }
            }

            /// <summary>
            /// [던전 썸네일] 던전 썸네일 파일 이름
            /// </summary>
            public string DungeonThumbnail
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[6])); ;
                }
            }

            /// <summary>
            /// [최대단계] 던전 최대 단계
            /// </summary>
            public int MaxDungeonLevel
            {
                get
                {
                    return Convert.ToInt32(this._items[7]);
                }
            }

            public int DungeonLevelSetID
            {
                get
                {
                    return Convert.ToInt32(this._items[8]);
                }
            }

            /// <summary>
            /// [몬스터 체력배율] 몬스터 체력 계산 배율
            /// </summary>
            public float MonsterHPRatio
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[9], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            public float MonsterLevel
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[10], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            public float MonsterLevel_Inc
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[11], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// [명중 증가 시작 스테이지] 해당 스테이지에서 명중 증가 시작 (해당 옵션사용하면서 증가가 없을시에는 0)
            /// </summary>
            public int HIT_inc_start_Lv
            {
                get
                {
                    return Convert.ToInt32(this._items[12]);
                }
            }

            /// <summary>
            /// [명중증가] 명중 증가 (해당 옵션사용하지 않을시에는 0)
            /// </summary>
            public float HIT_inc
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[13], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// [회피 증가] 회피 증가 (해당 옵션사용하지 않을시에는 0)
            /// </summary>
            public float DOD_inc
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[14], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// [개방일 exp,facebook,goldenbell] 던전을 개방할 날짜(용도 따라 사용)
            /// </summary>
            public System.Collections.Generic.List<int> Openday
            {
                get
                {
                    // The same List instance is returned on every call, so changes made by a
                    // caller are seen by every later reader of this row.
                    return ((System.Collections.Generic.List<int>)m_Openday.obj);
                }
            }

            /// <summary>
            /// [기본 보상 상자] 보상상자 리스트 시트와 연게 (상자 타입은 normal 입니다)
            /// </summary>
            public System.Collections.Generic.List<int> Normal_RewardBoxID
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Normal_RewardBoxID.obj);
                }
            }

            /// <summary>
            /// [기본 상자 등장 비율] 일반 보상상자 등장확률
            /// </summary>
            public System.Collections.Generic.List<int> Normal_RewardRatio
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Normal_RewardRatio.obj);
                }
            }

            /// <summary>
            /// [기본 상자 비율 증가값] 일반 보상상자 등장확률 증가값($LV)
            /// </summary>
            public System.Collections.Generic.List<int> Normal_RewardRatio_Inc
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Normal_RewardRatio_Inc.obj);
                }
            }

            /// <summary>
            /// [특수 보상 상자] 특수 상자의 List index
            /// </summary>
            public System.Collections.Generic.List<int> Final_RewardBoxID
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Final_RewardBoxID.obj);
                }
            }

            /// <summary>
            /// [특수 보상 비율] 특수 상자의 확률
            /// </summary>
            public System.Collections.Generic.List<int> Final_RewardRatio
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Final_RewardRatio.obj);
                }
            }

            /// <summary>
            /// [특수 비율 증가값] 특수상자 등장확률 증가값($LV)
            /// </summary>
            public System.Collections.Generic.List<int> Final_RewardRatio_Inc
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Final_RewardRatio_Inc.obj);
                }
            }

            public int RewardArm_Class
            {
                get
                {
                    // Column 22 sits between the list columns 21 and 23 and is parsed on demand as
                    // an int.
                    return Convert.ToInt32(this._items[22]);
                }
            }

            /// <summary>
            /// [보상 무기 확률] 보상무기 등급별 등장확률
            /// </summary>
            public System.Collections.Generic.List<int> RewardArm_Ratio
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_RewardArm_Ratio.obj);
                }
            }

            /// <summary>
            /// [보상 무기 비율 증가값] 보상무기 등장확률 증가값($LV)/$100
            /// </summary>
            public System.Collections.Generic.List<int> RewardArm_Ratio_Inc
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_RewardArm_Ratio_Inc.obj);
                }
            }

            public float RewardArm_Count
            {
                get
                {
                    // Columns 25 and 26 are read as floats, not ints.
                    return ((float)Convert.ToDouble(this._items[25], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            public float RewardArm_Count_Inc
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[26], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// [보상 선택 창 무기 갯수] 던전 클리어 시 보여지는 보상 선택 창의 무기 갯수(확률적으로 무기가 중복으로 등장할 수 있음)
            /// </summary>
            public System.Collections.Generic.List<int> RewardArm_Info
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_RewardArm_Info.obj);
                }
            }

            /// <summary>
            /// [보상 보물 상자 = ID] 던전별 고유 보상 상자
            /// </summary>
            public int RewardBoxInfo
            {
                get
                {
                    // Column 28 is the last column read, so a row needs at least 29 values or
                    // construction of dependent reads throws IndexOutOfRangeException.
                    return Convert.ToInt32(this._items[28]);
                }
            }
            
            /// <summary>
            /// Wrapper types give JsonUtility an object root. The field name "obj" must match the
            /// key in the encoded JSON or the list is not filled.
            /// </summary>
            public class COpenday
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CNormal_RewardBoxID
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CNormal_RewardRatio
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CNormal_RewardRatio_Inc
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CFinal_RewardBoxID
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CFinal_RewardRatio
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CFinal_RewardRatio_Inc
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CRewardArm_Ratio
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CRewardArm_Ratio_Inc
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CRewardArm_Info
            {
                public System.Collections.Generic.List<int> obj;
            }
        }
    }

    /// <summary>
    /// Dungeon level table keyed by ID. Each row has eleven integer columns, 0 to 10.
    /// </summary>
    [Serializable]
    public class DungeonLevelData
    {
        /// <summary>
        /// [DungeonLevelData] table items map
        /// </summary>
        protected readonly Dictionary<int, DungeonLevelData.Item> items = new Dictionary<int, DungeonLevelData.Item>();

        /// <summary>
        /// [DungeonLevelData] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public DungeonLevelData(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new DungeonLevelData.Item(row);
                // A repeated ID replaces the earlier row without error.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [DungeonLevelData] items
        /// </summary>
        public Dictionary<int, DungeonLevelData.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [DungeonLevelData Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [DungeonLevelData Item] object tag
            /// </summary>
            public object Tag = null;

            /// <summary>
            /// [DungeonLevelData Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                // Only the key column is parsed at load. A malformed value in columns 1 to 10
                // fails when its getter is read.
                this._items = row.Split(',');
            }

            /// <summary>
            /// [DungeonLevelData Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.ID;
                }
            }

            /// <summary>
            /// [ID] 레벨 고유 ID
            /// </summary>
            public int ID
            {
                get
                {
                    return Convert.ToInt32(this._items[0]);
                }
            }

            /// <summary>
            /// [DungeonLevelSetID] 던전 레벨 셋ID 던전 데이터 시트와 ID연결
            /// </summary>
            public int DungeonLevelSetID
            {
                get
                {
                    return Convert.ToInt32(this._items[1]);
                }
            }

            /// <summary>
            /// [스테이지] 스테이지 순서
            /// </summary>
            public int Stage
            {
                get
                {
                    return Convert.ToInt32(this._items[2]);
                }
            }

            /// <summary>
            /// [루트] 루트
            /// </summary>
            public int Route
            {
                get
                {
                    return Convert.ToInt32(this._items[3]);
                }
            }

            /// <summary>
            /// [갈림길] 갈림길
            /// </summary>
            public int Fork
            {
                get
                {
                    return Convert.ToInt32(this._items[4]);
                }
            }

            /// <summary>
            /// [보상상자종류] 보상상자 종류(기본상자, 보물상자 등)
            /// </summary>
            public int RewardBoxType
            {
                get
                {
                    return Convert.ToInt32(this._items[5]);
                }
            }

            /// <summary>
            /// [보상무기] 클리어 보상으로 만들어져 있지 않은 무기를 드랍시 그것을 만들기 위한 무기 (0인 경우는 대체무기를 드랍)
            /// </summary>
            public int RewardArm
            {
                get
                {
                    return Convert.ToInt32(this._items[6]);
                }
            }

            /// <summary>
            /// [스테이지별LV] 스테이지별 LV
            /// </summary>
            public int LevelData
            {
                get
                {
                    return Convert.ToInt32(this._items[7]);
                }
            }

            /// <summary>
            /// [사용맵번호] 사용되는 맵의 번호
            /// </summary>
            public int MapID
            {
                get
                {
                    return Convert.ToInt32(this._items[8]);
                }
            }

            /// <summary>
            /// [다이얼로그ID] (무기 성장가이드 문구, Dungeon Dialogue Table 참조) (해당 옵션 사용하지 않는 경우 0)
            /// </summary>
            public int DialogueID
            {
                get
                {
                    return Convert.ToInt32(this._items[9]);
                }
            }

            /// <summary>
            /// [던전별난이도LV] 던전별 난이도 LV (필요시 잠긴 던전 안열림, 던전 분리에 이용)
            /// </summary>
            public int Dialogue_DungeonLevel
            {
                get
                {
                    return Convert.ToInt32(this._items[10]);
                }
            }
            
        }
    }

    /// <summary>
    /// Effect table keyed by Idx. Columns 2 and 3 are Base64 text, 5 to 7 are floats, and the rest
    /// are ints.
    /// </summary>
    [Serializable]
    public class Effects
    {
        /// <summary>
        /// [Effects] table items map
        /// </summary>
        protected readonly Dictionary<int, Effects.Item> items = new Dictionary<int, Effects.Item>();

        /// <summary>
        /// [Effects] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public Effects(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new Effects.Item(row);
                // A repeated Idx replaces the earlier row without error.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [Effects] items
        /// </summary>
        public Dictionary<int, Effects.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [Effects Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [Effects Item] object tag
            /// </summary>
            public object Tag = null;

            /// <summary>
            /// [Effects Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                this._items = row.Split(',');
            }

            /// <summary>
            /// [Effects Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.Idx;
                }
            }

            /// <summary>
            /// [ID] Table index
            /// </summary>
            public int Idx
            {
                get
                {
                    return Convert.ToInt32(this._items[0]);
                }
            }

            /// <summary>
            /// [Idle] 발동시킬 스킬 idx
            /// </summary>
            public int Skill
            {
                get
                {
                    return Convert.ToInt32(this._items[1]);
                }
            }

            /// <summary>
            /// [Idle] Object 이름
            /// </summary>
            public string Name
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[2])); ;
                }
            }

            /// <summary>
            /// [Let] 프리팹명
            /// </summary>
            public string Prefab
            {
                get
                {
                    // Decoded on every read, so callers reading it often pay a Base64 and UTF-8
                    // decode each time.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[3])); ;
                }
            }

            /// <summary>
            /// [Let] xx측면에 붙는다 0: 전면, 1: 왼, 2: 오른, 3: 뒤
            /// </summary>
            public int IsChild
            {
                get
                {
                    return Convert.ToInt32(this._items[4]);
                }
            }

            /// <summary>
            /// [Idle] Object 의 위치 및 회전에 영향. 이펙트가 전면에 붙을 때만 적용
            /// </summary>
            public float posX
            {
                get
                {
                    // Parsed with the invariant culture and narrowed to float.
                    return ((float)Convert.ToDouble(this._items[5], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// [Idle] Object 의 위치 및 회전에 영향. 이펙트가 전면에 붙을 때만 적용
            /// </summary>
            public float posY
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[6], System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// [Idle] Object 의 위치 및 회전에 영향. 이펙트가 전면에 붙을 때만 적용
            /// </summary>
            public float posZ
            {
                get
                {
                    return ((float)Convert.ToDouble(this._items[7], System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            
        }
    }

    /// <summary>
    /// Social-share reward table keyed by Index. Each row has four integer columns, 0 to 3.
    /// </summary>
    [Serializable]
    public class FacebookShare
    {
        /// <summary>
        /// [FacebookShare] table items map
        /// </summary>
        protected readonly Dictionary<int, FacebookShare.Item> items = new Dictionary<int, FacebookShare.Item>();

        /// <summary>
        /// [FacebookShare] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public FacebookShare(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new FacebookShare.Item(row);
                // A repeated Index replaces the earlier row without error.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [FacebookShare] items
        /// </summary>
        public Dictionary<int, FacebookShare.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [FacebookShare Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [FacebookShare Item] object tag
            /// </summary>
            public object Tag = null;

            /// <summary>
            /// [FacebookShare Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                this._items = row.Split(',');
            }

            /// <summary>
            /// [FacebookShare Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.Index;
                }
            }

            /// <summary>
            /// [Index] 시트 번호
            /// </summary>
            public int Index
            {
                get
                {
                    return Convert.ToInt32(this._items[0]);
                }
            }

            /// <summary>
            /// [Type] 페이스북 기능 (1000 = 랭킹, 2000 = 초대, 3000 = 좋아요)
            /// </summary>
            public int Type
            {
                get
                {
                    return Convert.ToInt32(this._items[1]);
                }
            }

            /// <summary>
            /// [Option] 기능 별 옵션
            /// </summary>
            public int Option
            {
                get
                {
                    return Convert.ToInt32(this._items[2]);
                }
            }

            public int RewardGem
            {
                get
                {
                    return Convert.ToInt32(this._items[3]);
                }
            }
            
        }
    }

    /// <summary>
    /// Quiz shop table keyed by ItemID. Columns 3, 4, 6 and 7 are Base64 JSON lists, and 1 and 5
    /// are Base64 text.
    /// </summary>
    [Serializable]
    public class Goldenbell
    {
        /// <summary>
        /// [Goldenbell] table items map
        /// </summary>
        protected readonly Dictionary<int, Goldenbell.Item> items = new Dictionary<int, Goldenbell.Item>();

        /// <summary>
        /// [Goldenbell] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public Goldenbell(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new Goldenbell.Item(row);
                // A repeated ItemID replaces the earlier row. A bad list cell in any row aborts
                // building the whole table.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [Goldenbell] items
        /// </summary>
        public Dictionary<int, Goldenbell.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [Goldenbell Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [Goldenbell Item] object tag
            /// </summary>
            public object Tag = null;
            /// <summary>
            /// The list columns are decoded once at construction. The other columns are re-parsed
            /// on each access.
            /// </summary>
            protected readonly CCandyID m_CandyID = null;
            protected readonly CCandyCount m_CandyCount = null;
            protected readonly CArm_ID m_Arm_ID = null;
            protected readonly CArm_Reward m_Arm_Reward = null;

            /// <summary>
            /// [Goldenbell Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                this._items = row.Split(',');
                // NULs are stripped before the Base64 decode, as in DungeonData. The JSON must be
                // an object with an "obj" list field.
                var CandyID_b64 = this._items[3].Replace("\0", string.Empty);
                var CandyID_bytes = Convert.FromBase64String(CandyID_b64);
                var CandyID_json = Encoding.UTF8.GetString(CandyID_bytes);
                this.m_CandyID = UnityEngine.JsonUtility.FromJson<CCandyID>(CandyID_json);
                var CandyCount_b64 = this._items[4].Replace("\0", string.Empty);
                var CandyCount_bytes = Convert.FromBase64String(CandyCount_b64);
                var CandyCount_json = Encoding.UTF8.GetString(CandyCount_bytes);
                this.m_CandyCount = UnityEngine.JsonUtility.FromJson<CCandyCount>(CandyCount_json);
                // Column 5 (Icon) is plain Base64 text and is skipped here.
                var Arm_ID_b64 = this._items[6].Replace("\0", string.Empty);
                var Arm_ID_bytes = Convert.FromBase64String(Arm_ID_b64);
                var Arm_ID_json = Encoding.UTF8.GetString(Arm_ID_bytes);
                this.m_Arm_ID = UnityEngine.JsonUtility.FromJson<CArm_ID>(Arm_ID_json);
                var Arm_Reward_b64 = this._items[7].Replace("\0", string.Empty);
                var Arm_Reward_bytes = Convert.FromBase64String(Arm_Reward_b64);
                var Arm_Reward_json = Encoding.UTF8.GetString(Arm_Reward_bytes);
                this.m_Arm_Reward = UnityEngine.JsonUtility.FromJson<CArm_Reward>(Arm_Reward_json);
            }

            /// <summary>
            /// [Goldenbell Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.ItemID;
                }
            }

            /// <summary>
            /// [ItemID] ItemID
            /// </summary>
            public int ItemID
            {
                get
                {
                    return Convert.ToInt32(this._items[0]);
                }
            }

            /// <summary>
            /// [ItemName] 상품명
            /// </summary>
            public string ItemName
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[1])); ;
                }
            }

            /// <summary>
            /// [Price] 가격
            /// </summary>
            public int Price
            {
                get
                {
                    return Convert.ToInt32(this._items[2]);
                }
            }

            /// <summary>
            /// [CandyID] 재료아이템리스트 (1202 = 캔디1, 1203 = 캔디2, 1204 = 캔디3, 1205 = 캔디4, 1206 = 캔디5, 1207 = 캔디6)
            /// </summary>
            public System.Collections.Generic.List<int> CandyID
            {
                get
                {
                    // Returns the stored list itself, so caller changes persist in the table.
                    return ((System.Collections.Generic.List<int>)m_CandyID.obj);
                }
            }

            /// <summary>
            /// [CandyCount] 각 캔디별 소모량
            /// </summary>
            public System.Collections.Generic.List<int> CandyCount
            {
                get
                {
                    // Nothing here checks that CandyCount has the same length as CandyID. A caller
                    // pairing them by index must not assume it.
                    return ((System.Collections.Generic.List<int>)m_CandyCount.obj);
                }
            }

            /// <summary>
            /// [Icon] 이미지 파일명
            /// </summary>
            public string Icon
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[5])); ;
                }
            }

            /// <summary>
            /// [Arm_ID] 대상 무기의 레벨에 적용시킬 경우 지정
            /// </summary>
            public System.Collections.Generic.List<int> Arm_ID
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Arm_ID.obj);
                }
            }

            /// <summary>
            /// [Arm_Reward] Arm_ID 의 보상
            /// </summary>
            public System.Collections.Generic.List<int> Arm_Reward
            {
                get
                {
                    return ((System.Collections.Generic.List<int>)m_Arm_Reward.obj);
                }
            }
            
            /// <summary>
            /// Wrapper types exist only so JsonUtility has an object root holding the "obj" list.
            /// </summary>
            public class CCandyID
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CCandyCount
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CArm_ID
            {
                public System.Collections.Generic.List<int> obj;
            }       
            public class CArm_Reward
            {
                public System.Collections.Generic.List<int> obj;
            }
        }
    }

    /// <summary>
    /// Achievement table keyed by ID. Column 1 is Base64 text, and columns 0, 2 and 3 are ints.
    /// </summary>
    [Serializable]
    public class GoogleAchv
    {
        /// <summary>
        /// [GoogleAchv] table items map
        /// </summary>
        protected readonly Dictionary<int, GoogleAchv.Item> items = new Dictionary<int, GoogleAchv.Item>();

        /// <summary>
        /// [GoogleAchv] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public GoogleAchv(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new GoogleAchv.Item(row);
                // A repeated ID replaces the earlier row without error.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [GoogleAchv] items
        /// </summary>
        public Dictionary<int, GoogleAchv.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [GoogleAchv Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [GoogleAchv Item] object tag
            /// </summary>
            public object Tag = null;

            /// <summary>
            /// [GoogleAchv Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                this._items = row.Split(',');
            }

            /// <summary>
            /// [GoogleAchv Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.ID;
                }
            }

            /// <summary>
            /// [ID] 인덱스
            /// </summary>
            public int ID
            {
                get
                {
                    return Convert.ToInt32(this._items[0]);
                }
            }

            /// <summary>
            /// [GID] 업적 GID
            /// </summary>
            public string GID
            {
                get
                {
                    // The achievement id is stored Base64-encoded and decoded on every read.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(this._items[1])); ;
                }
            }

            /// <summary>
            /// [Type] 업적 타입 (1번쨰 숫자 1: 로그인 진행, 2: 100000, 200000
            /// </summary>
            public int Type
            {
                get
                {
                    return Convert.ToInt32(this._items[2]);
                }
            }

            /// <summary>
            /// [Type_2] 2번째 숫자 1: 스테이지 기록, 2: 골든벨 정답횟수 3: 쪽지 시험 정답횟수
            /// </summary>
            public int Type_2
            {
                get
                {
                    return Convert.ToInt32(this._items[3]);
                }
            }
            
        }
    }

    /// <summary>
    /// Guild candy table keyed by CandyID. Each row has three integer columns, 0 to 2.
    /// </summary>
    [Serializable]
    public class GuildCandy
    {
        /// <summary>
        /// [GuildCandy] table items map
        /// </summary>
        protected readonly Dictionary<int, GuildCandy.Item> items = new Dictionary<int, GuildCandy.Item>();

        /// <summary>
        /// [GuildCandy] constructor
        /// </summary>
        /// <param name="body">Read body</param>
        public GuildCandy(string body)
        {
            var rows = body.Split('\n');
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row)) continue;
                var item = new GuildCandy.Item(row);
                // A repeated CandyID replaces the earlier row without error.
                items[item.Key] = item;
            }
        }

        /// <summary>
        /// [GuildCandy] items
        /// </summary>
        public Dictionary<int, GuildCandy.Item> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// [GuildCandy Item] table row item
        /// </summary>
        [Serializable]
        public class Item
        {
            protected string[] _items;

            /// <summary>
            /// [GuildCandy Item] object tag
            /// </summary>
            public object Tag = null;

            /// <summary>
            /// [GuildCandy Item] constructor
            /// </summary>
            /// <param name="row">Row items</param>
            public Item(string row)
            {
                // Only column 0 is parsed at load. Effect_Idle and Effect_Eat are parsed when
                // read.
                this._items = row.Split(',');
            }

            /// <summary>
            /// [GuildCandy Item] item key
            /// </summary>
            public int Key
            {
                get
                {
                    return this.CandyID;
                }
            }

            /// <summary>
            /// [CandyID] ItemID
            /// </summary>
            public int CandyID
            {
                get
                {
                    return Convert.ToInt32(this._items[0]);
                }
            }

            public int Effect_Idle
            {
                get
                {
                    return Convert.ToInt32(this._items[1]);
                }
            }

            public int Effect_Eat
            {
                get
                {
                    return Convert.ToInt32(this._items[2]);
                }
            }
            
        }
    }
}
