using UnityEngine;

using System;


using System.Collections.Generic;

using System.Text;

namespace Table.Sheet
{
    /// <summary>
    /// Table of character records built from newline-separated rows, keyed by each row's column 0.
    /// </summary>
    [Serializable]
    public class  Character
    {

        protected readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

		/// <summary>
		/// Every non-blank row becomes an Item (an empty one after a trailing newline is skipped), so
		/// each row needs at least 30 cells or this throws. A repeated ID keeps the last row.
		/// </summary>
		public Character(string body)
        {
            string[] rows = body.Split('\n');
			foreach (string row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                Item item = new Item(row);
				items [item.Key] = item;
			}
		}

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers' changes affect this table.
        /// </summary>
        public Dictionary<int, Item> Items {
            get {
                return items;
            }
        }


        [Serializable]
		public class Item
        {
            protected string[] _items;

			public object Tag = null;

            /// <summary>
            /// Only column 29 is decoded here. Bad skill JSON fails at load, while any other bad
            /// cell fails on its first read.
            /// </summary>
            public Item(string row) {
				_items = row.Split(',');
                // NUL characters are stripped first because Convert.FromBase64String rejects them.
                string base64String = _items [29].Replace ("\0", string.Empty);
                byte[] base64EncodedBytes = Convert.FromBase64String(base64String);
                string json = System.Text.Encoding.UTF8.GetString (base64EncodedBytes);
                // The decoded text must be a JSON object whose "obj" field is an int array, e.g.
                // {"obj":[1,3]}. JsonUtility matches the field by name.
                m_SkillSeq = JsonUtility.FromJson<CSkillSeq> (json);
			}

			/// <summary>
			/// Same value as ID, and the table uses it as the dictionary key.
			/// </summary>
			public int Key {
				get {
					return ID;
				}
			}
		
            //ID 캐릭터 고유번호
			public int ID { get { return Convert.ToInt32(_items[0]); } }

            //Name 캐릭터 명
            public string Name { get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [1])); } }
            
            //UnitType 유닛타입
            public int UnitType { get { return Convert.ToInt32 (_items [2]); } }
            
            //Height 유닛높이
            public float Height { get { return (float)Convert.ToDouble (_items [3]); } }
            
            //Width 유닛넓이
            public float Width { get { return (float)Convert.ToDouble (_items [4]); } }

            //CharacterIcon 캐릭터 아이콘(기본)
            public string CharacterIcon { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[5])); } }

            //CharacterIcon_Close 캐릭터 아이콘(가까이서)
            public string CharacterIcon_Close { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[6])); } }

            //Weapon 무기
            public string Weapon { get { return Encoding.UTF8.GetString (Convert.FromBase64String (_items [7])); } }

            //Air_Ground 지지형
            public int Air_Ground { get { return Convert.ToInt32 (_items [8]); } }
            
            //Type1 근원형
            public int Type1 { get { return Convert.ToInt32 (_items [9]); } }
          
            //Type2 속성형
            public int Type2 { get { return Convert.ToInt32 (_items [10]); } }
         
            //Ani 애니메이션 타입
            public int Ani { get { return Convert.ToInt32 (_items [11]); } }

            //Pos 등장위치
            public int Pos { get { return Convert.ToInt32 (_items [12]); } }

            //RunSound 달리기 사운드
            public string RunSound { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[13])); } }

            //HP 기본 체력
			public float HP { get { return (float)Convert.ToDouble (_items [14]); } }

            //ATK 기본 공격력
			public float ATK { get { return (float)Convert.ToDouble (_items [15]); } }

            //DEF 기본 방어력
			public float DEF { get { return (float)Convert.ToDouble (_items [16]); } }
			/// <summary>
			/// Numeric cells are reparsed on every read, using the current culture's number format.
			/// </summary>
			public float CRIT { get { return (float)Convert.ToDouble (_items [17]); } }
			public float CPOW { get { return (float)Convert.ToDouble (_items [18]); } }
			public float HIT { get { return (float)Convert.ToDouble (_items [19]); } }
			public float DOD { get { return (float)Convert.ToDouble (_items [20]); } }

            //ATTDELAY 공격간격
			public float ATTDELAY { get { return (float)Convert.ToDouble (_items [21]); } }

            //MOVSPD 이동속도
			public float MOVSPD { get { return (float)Convert.ToDouble (_items [22]); } }
			public float HP_inc { get { return (float)Convert.ToDouble (_items [23]); } }
			public float ATT_inc { get { return (float)Convert.ToDouble (_items [24]); } }
			public float DEF_inc { get { return (float)Convert.ToDouble (_items [25]); } }

            //Max_ATTDELAY 공격간격_최대치
			public float Max_ATTDELAY { get { return (float)Convert.ToDouble (_items [26]); } }

            //Max_MOVSPD 이동속도_최대치
			public float Max_MOVSPD { get { return (float)Convert.ToDouble (_items [27]); } }

            //RageSkill 분노스킬 ID
            public int RageSkill { get { return Convert.ToInt32 (_items [28]); } }
            
            //SkillSeq 평타 레벨, 보조 레벨
            protected readonly CSkillSeq m_SkillSeq;


            /// <summary>
            /// Returns the list held by the record, so changes to it persist across reads.
            /// </summary>
            public List<int> SkillSeq { get { return m_SkillSeq.obj; } }

            //DefaultArmsID 기본 장착무기 ID
            public int DefaultArmsID { get { return Convert.ToInt32 (_items [30]); } }

            //isSale 판매 상품 여부
            public int isSale { get { return Convert.ToInt32(_items[31]); } }

            //Sale_Img 판매 이미지
            public string Sale_Img { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[32])); } }
            /// <summary>
            /// Columns 33 to 36 must be integers. A non-integer cell throws only when its property
            /// is read.
            /// </summary>
            public int SaleCondition_Stage { get { return Convert.ToInt32(_items[33]); } }
            public int SaleCondition_Reborn { get { return Convert.ToInt32(_items[34]); } }
            public int Price_Cash { get { return Convert.ToInt32(_items[35]); } }
            public int Price_Soul { get { return Convert.ToInt32(_items[36]); } }

            //Dead_Sound 사망시 효과음 인덱스
            public int Dead_Sound { get { return Convert.ToInt32(_items[37]); } }

            //UI_Dialogue1 UI 대사
            public string UI_Dialogue1 { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[38])); } }

            //UI_Dialogue2 UI 대사
            public string UI_Dialogue2 { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[39])); } }

            //UI_Dialogue3 UI 대사
            public string UI_Dialogue3 { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[40])); } }

            //UI_SaleCondition UI_판매 조건
            public string UI_SaleCondition { get { return Encoding.UTF8.GetString(Convert.FromBase64String(_items[41])); } }

			/// <summary>
			/// Target type for JsonUtility, so the field name obj must match the JSON key.
			/// </summary>
			public class CSkillSeq {
				public List<int> obj;
			}
        }
    }


} 
