/*
 * Static helpers that answer weapon questions from the game tables and the player's data. They
 * cover ownership, grade-based myth and craft tests, filtering the Arms table for a character or
 * helper, reforge limits, transcendence prices, and sprite or text keys built from a grade. The
 * nested MythWeapon class holds myth-gain lookups keyed by the weapon's Grade. GainItemList, in
 * the MythWeapon namespace, builds and refreshes a column of MythWeaponGainItem slots.
 */
using Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Enum;
using App.UI;

public class WeaponUtil
{
    public static int WeaponGroupItemCount
	{ 
		get { return 4; } 
	}

    /// <summary>
    /// A weapon is selectable when it has an entry in the player's weapon collection.
    /// </summary>
    public static bool IsEnableSelect(int weaponIndex)
    {
        return Global.Manager.UI.Data.Weapon.ContainsKey(weaponIndex);
    }

    /// <summary>
    /// Equipping requires ownership and a RealGrade other than 17.
    /// </summary>
    public static bool IsEnableEquip(int weaponIndex)
    {
        bool isEnableSelect = Global.Manager.UI.Data.Weapon.ContainsKey(weaponIndex);
        bool isCraft_Weapon = IsCraftWeapon(weaponIndex);
        return isEnableSelect && !isCraft_Weapon;
    }

    public static bool IsMythArms(int weaponIndex)
    {
        var arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];
        return IsMythArms(arms);
    }

    /// <summary>
    /// With realGrade 0 or below, only Grade 7 is tested. Otherwise RealGrade must match too, so
    /// realGrade 3 needs Grade 7 and RealGrade 3.
    /// </summary>
    public static bool IsMythArms(TBL.Data.CArms arms, int realGrade = 0)
    {
        if (realGrade <= 0)
        {
            return arms.Grade == 7;
        }
        return arms.Grade == 7 && arms.RealGrade == realGrade;

    }
    
    public static bool IsMythArmsByGrade(int grade)
    {
        return grade == 7;
    }

    /// <summary>
    /// Appends to result without clearing it. Helpers keep every weapon of Grade 6 or Guild 2.
    /// Characters keep weapons whose Type equals their UnitType, minus those that are both Grade 6
    /// and Guild 2. isHave further limits either list to IDs in the player's inventory.
    /// </summary>
    public static void GetCArms(bool isHelper, int charIdx, bool isHave, List<TBL.Data.CArms> result)
    {
        if (isHelper)
        {
            foreach (var pair in Singleton<Table.Manager>.Inst.Reader.Arms)
            {
                if (isHave && !Global.Data.User.WeaponInven.ContainsKey(pair.Value.ID))
                {
                    continue;
                }
                if (pair.Value.Grade != 6 && pair.Value.Guild != 2)
                {
                    continue;
                }
                result.Add(pair.Value);
            }
        }
        else
        {
            var unitType = Singleton<Table.Manager>.Inst.Reader.Character[charIdx].UnitType;
            foreach (var pair in Singleton<Table.Manager>.Inst.Reader.Arms)
            {
                if (isHave && !Global.Data.User.WeaponInven.ContainsKey(pair.Value.ID))
                {
                    continue;
                }
                if (pair.Value.Type != unitType)
                {
                    continue;
                }
                if (pair.Value.Grade == 6)
                {
                    if (pair.Value.Guild == 2)
                    {
                        continue;
                    }
                    
                }

                result.Add(pair.Value);
            }
        }
    }

    /// <summary>
    /// 신화 무기 재료가 되는 경우
    /// </summary>
    public static int GetMaterialExp(int weaponIndex)
    {
        var arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];
        // Matches on RealGrade, unlike the nested lookups, which match on Grade. First throws
        // InvalidOperationException when no row matches.
        return Singleton<Table.Manager>.Inst.Reader.ArmsMythGain.First((pair) => { return pair.Value.Grade == arms.RealGrade; }).Value.MaterialExp;
    }

    /// <summary>
    /// 현재 무기에 사용 할수있는 특성화 (리포지) 개수를 리턴한다.
    /// </summary>
    public static int GetEnabledMaxReforgeCount(int weaponIndex)
    {
        // Takes the largest ReforgeCount among Reforgable rows with the weapon's RealGrade, then
        // caps it at Reforge_Count_Max. For example, rows of 2 and 4 with a cap of 3 give 3, and
        // no matching row gives 0.
        var arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];
        int value = 0;
        foreach (KeyValuePair<int, TBL.Data.CReforgable> pair in Singleton<Table.Manager>.Inst.Reader.Reforgable)
        {
            var curr = pair.Value;
            if (arms.RealGrade == curr.RealGrade && value < curr.ReforgeCount)
            {
                value = curr.ReforgeCount;
            }
        }

        if (value > (int)Singleton<Table.Manager>.Inst.Reader.CONST["Reforge_Count_Max"].Value) {
            value = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Reforge_Count_Max"].Value;
        }
        return value;
    }

    /// <summary>
    /// 초월 처리 할 때 비용 계산
    /// </summary>
    /// <param name="grade">등급</param>
    /// <param name="transNum">전수</param>
    /// <param name="reforgeCount">초월 횟수</param>
    public static int GetTransendencePrice(int grade, int transNum, int reforgeCount)
    {
        // Counts 1 to 3 call Price1 to Price3 on the grade's row; any other count, including 0,
        // calls Price. Each receives transNum.
        switch(reforgeCount)
        {
            case 1:
                var ret1 = Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[grade];
                return ret1.Price1(transNum);
            case 2:
                var ret2 = Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[grade];
                return ret2.Price2(transNum);
            case 3:
                var ret3 = Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[grade];
                return ret3.Price3(transNum);
            default:
                return Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[grade].Price(transNum);             
        }        
    }

    /// <summary>
    /// Craft Weapon과 MythWeapon을 구별 한다.
    /// </summary>
    public static bool IsCraftWeapon(int weaponIndex)
    {
        return Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex].RealGrade == 17;
    }

    /// <summary>
    /// 현재 슬롯 덱에 해당 무기를 장착한 상태일 경우 true
    /// </summary>
    public static bool IsEquippedDeck(int deckSlot, int weaponIndex)
    {
        // A missing deck slot returns false. Otherwise the deck's values are searched for the
        // weapon index.
        if (!Global.Data.User.Decks.ContainsKey(deckSlot)) return false;

        var deck = Global.Data.User.Decks[deckSlot];
        return deck.items.ContainsValue(weaponIndex);   
    }

    /// <summary>
    /// 레어리티 (등급) 아이콘의 이미지 이름을 리턴
    /// </summary>
    /// <param name="g">등급</param>
    public static string GetGradeIconName(int g)
    {
        // Two-digit padding, so grade 5 becomes weapon_grade_05.
        return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("weapon_grade_"), g.ToString("00")));
    }

    /// <summary>
    /// 레어리티 (등급) 배경 색상의 이미지 이름을 리턴
    /// </summary>
    /// <param name="g">등급</param>
    public static string GetGradeBackground(int g)
    {
        return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("text_bg_"), g.ToString("00")));
    }

    /// <summary>
    /// 레어리티 (등급) 색이 입혀진 텍스트({0}'의 검) 를 리턴
    /// </summary>
    /// <param name="g">등급</param>
    public static string GetGradeNameUIText(int g)
    {
        // Three-digit padding, so grade 7 looks up the text key UI_ArmGradeName_007.
        return Global.Manager.UI.Util.UIText(StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("UI_ArmGradeName_"), g.ToString("000"))));
    }

    public class MythWeapon
    {
        /// <summary>
        /// Slots that GainItemList adds after its template child, giving 9 slots in all.
        /// </summary>
        public const int PanelGainItemCount = 8;

        public static int OpenLevel
		{
			get { return (int)Singleton<Table.Manager>.Inst.Reader.CONST["Arms_Myth_Open"].Value; }
		}

        /// <summary>
        /// Like the two lookups below, this takes the first ArmsMythGain row whose Grade equals the
        /// weapon's Grade.
        /// </summary>
        public static TBL.Data.CArmsMythGain GetMythGain(int weaponIndex)
        {
            var arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];
            return Singleton<Table.Manager>.Inst.Reader.ArmsMythGain.First((pair) => { return pair.Value.Grade == arms.Grade; }).Value;
        }

        public static int GetNeedExp(int weaponIndex)
        {
            var arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];
            return Singleton<Table.Manager>.Inst.Reader.ArmsMythGain.First((pair) => { return pair.Value.Grade == arms.Grade; }).Value.Point;
        }

        public static int GetNeedMagicStone(int weaponIndex)
        {
            var arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];
            return Singleton<Table.Manager>.Inst.Reader.ArmsMythGain.First((pair) => { return pair.Value.Grade == arms.Grade; }).Value.MagicStone;
        }
    }
}

namespace MythWeapon
{
    public class GainItemList
    {
        private UnityEngine.Transform parent;
        private List<MythWeaponGainItem> gainItems = new List<MythWeaponGainItem>();
        /// <summary>
        /// The parent's first child serves as the template slot and is set to MagicStone. Eight
        /// more slots are loaded from the prefab, named 1 to 8, and parented under the same
        /// UITable. The table is repositioned once, after all of them are added.
        /// </summary>
        public GainItemList(UnityEngine.Transform parent, Action<MythWeaponGainItem> onClickItem)
        {
            this.parent = parent;

            UnityEngine.GameObject defaultWeaponItem = parent.gameObject;
            UITable uiTable = defaultWeaponItem.GetComponent<UITable>();
            MythWeaponGainItem d_item = parent.GetChild(0).GetComponent<MythWeaponGainItem>();
            d_item.InitCurrentItem(MythWeaponGainItem.ItemType.MagicStone, null);
            gainItems.Add(d_item);

            for (int i = 0; i < WeaponUtil.MythWeapon.PanelGainItemCount; i++)
            {
                var go = Global.Manager.Resource.LoadUiResource("UI/Weapon/MythWeaponGainItem", true);
                go.name = (i + 1).ToString();
                var gainItem = go.GetComponent<MythWeaponGainItem>();
                gainItems.Add(gainItem);

                Global.Manager.UI.Util.SetChild(parent.gameObject, go, -1);
            }

            uiTable.Reposition();
        }

        /// <summary>
        /// Repaints every slot for the given helper flag and character; each Init also resets the
        /// slot's WeaponIndex to 0.
        /// </summary>
        public void Refresh(bool isHelper, int characterIndex)
        {
            foreach (MythWeaponGainItem gainItem in gainItems)
            {
                gainItem.Init(isHelper, characterIndex);
            }
        }
    }
}
