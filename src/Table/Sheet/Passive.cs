using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

namespace Table.Sheet
{
    /// <summary>
    /// 펫 열매 획득 효과 스킬 정보
    /// </summary>
    [Serializable]
    public class Passive
    {
        protected readonly Dictionary<int,Passive.Item> items = new Dictionary<int, Passive.Item>();
        public Passive(string body) {
            // 각 row 별로 처리
            var rows = body.Split(new char[]{'\n'});
            foreach(var row in rows) {
                if (string.IsNullOrWhiteSpace(row)) continue;
                Passive.Item item = new Passive.Item(row);
                // Keyed by ID, and a later row with the same ID replaces the earlier one.
                items[item.Key] = item;
}            }
        public Dictionary<int,Passive.Item> Items {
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
            // 펫 유형 숫자형 ID
            public int ID
            {
                get
                {
                    return Convert.ToInt32(_items[0]);
                }
            }
            // 장비 = 0;             영혼 = 1;             펫 = 2;
            public int charIdx
            {
                get
                {
                    // The values listed above are not checked. Any integer in the sheet is
                    // returned as is.
                    return Convert.ToInt32(_items[1]);
                }
            }
            // 스킬오픈 조건
            public int OpenGrade
            {
                get
                {
                    return Convert.ToInt32(_items[2]);
                }
            }
            // 스킬명
            public string Name
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[3]));
                }
            }
            // 스킬 아이콘
            public string SkillIcon
            {
                get
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[4]));
                }
            }
            // (0 = 캐릭터 스텟 증가 & PetID에 따른 테이블의 Type variation에 지정된 수치로 변화) (1 = 드랍 아이템 획득량 & PetID에 따른 테이블의 Type variation에 지정된 수치로 변화) (2 = 클릭 all in 데미지 & PetID에 따른 테이블의 Type variation에 지정된 수치로 변화)
            public int Type
            {
                get
                {
                    return Convert.ToInt32(_items[5]);
                }
            }
            // (0 = 전체스텟) (1 = 힘 증가) (2= 체력 증가) (3 = 정신 증가) (4 = 지능 증가) (5 = 경험치 획득량 증가)
            public int Target
            {
                get
                {
                    return Convert.ToInt32(_items[6]);
                }
            }
            // [Type variation]
            protected readonly CParameter m_Parameter;
            public List<float> Parameter
            {
                get
                {
                    // Loaded once in the constructor. Every call returns the same list, so a
                    // caller's edits persist.
                    return m_Parameter.obj;
                }
            }
            // 스킬 설명
            public string Description
            {
                get
                {
                    // Column 7 holds the JSON Parameter list parsed in the constructor, so the
                    // plain columns resume at index 8. Inserting a column shifts every index after
                    // it.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(_items[8]));
                }
            }
            // 스킬 MAX 레벨
            public int MaxLevel
            {
                get
                {
                    return Convert.ToInt32(_items[9]);
                }
            }
            // 스킬 레벨업 그룹 ID
            public int Price_Group
            {
                get
                {
                    return Convert.ToInt32(_items[10]);
                }
            }
            // 초기 스킬 레벨업 가격
            public int StartPrice
            {
                get
                {
                    return Convert.ToInt32(_items[11]);
                }
            }
            // [StartGrade]
            // 초기 스킬 레벨 
            public int StartGrade
            {
                get
                {
                    return Convert.ToInt32(_items[12]);
                }
            }
            // [Key]
            // 펫 유형 숫자형 ID
            public int Key
            {
                get
                {
                    return ID;
                }
            }
            public class CParameter
            {
                public List<float> obj;
            }
            
            public Item(string row) {
                // A row needs at least eight fields or this constructor throws. Columns 8 to 12
                // fail only when they are read.
                _items = row.Split(new char[]{','});
                // [Parameter]
                // [Type variation]
                {
                    // Parameter is the only column decoded at load. NUL characters are removed
                    // because FromBase64String rejects them. The JSON must be an object wrapping
                    // the list in "obj", since JsonUtility cannot read a top-level array.
                    var resultString = _items[7].Replace("\0", string.Empty);
                    var decodedBytes = Convert.FromBase64String(resultString);
                    var thisJson = System.Text.Encoding.UTF8.GetString(decodedBytes);
                    m_Parameter = UnityEngine.JsonUtility.FromJson<CParameter>(thisJson);
                }
            }
        }
    }
}
