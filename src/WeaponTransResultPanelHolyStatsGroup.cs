/*
 * Fills two fixed tables of four slots each: a collection (kept) stat table and a level-effect
 * stat table for the holy weapon result view. Slot children are named "1" to "4" and hold Title,
 * Info and Upgrade labels, and the level table also has a Block overlay. Each Set method writes
 * the stats in list order, with the value at the current grade and the value at grade + 1 unless
 * the weapon is at max transcendence grade. The remaining slots are filled with "-", and a null
 * list clears all four.
 */
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using static App.UI.Data;
using App.Net;
using Core.BigInt;
using App.Enum;
using App;
using System;

/// <summary>
/// 비활성, 활성 구분 되는 무기 탈각 결과창용 스탯 표시 그룹의 스크립트
/// </summary>
public class WeaponTransResultPanelHolyStatsGroup : MonoBehaviour
{
    /// <summary>
    /// 무기 컬렉션(유지) 스탯 표시용 루트 트랜스폼
    /// </summary>
    [SerializeField] private Transform collectionEffectSet;

    /// <summary>
    /// 무기 레벨 소비 이펙트(증감) 스탯 표시용 루트 트랜스폼
    /// </summary>
    [SerializeField] private Transform levelEffectSet;

    /// <summary>
    /// 컬렉션 스탯 출력부의 정보를 갱신합니다.
    /// </summary>
    public void SetCollectionEffectData(int weaponIdx, int level, int grade, StatsList statsList)
    {
        // slot counts from 1 to match the child names "1" to "4". The trailing loop only pads up
        // to 4, so the list is expected to hold at most four stats.
        int slot = 1;
        if (null == statsList)
        {
            for (; slot <= 4; slot++)
            {
                List<UILabel> statsLabel = GetStatsLabel(this.collectionEffectSet, slot.ToString(), string.Empty);
                statsLabel[0].text = "-";
                statsLabel[1].text = "-";
            }
            return;
        }
        foreach (App.Stats stats in statsList)
        {
            string stats_name = Global.Manager.UI.Data.StatsName[stats.Target][stats.Type];
            List<UILabel> statsLabel = GetStatsLabel(this.collectionEffectSet, slot.ToString(), stats_name);
            // The reforge count is passed as 0 here, so these values ignore reforging.
            statsLabel[0].text = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, (BigInteger)stats.GetValue(weaponIdx, level, grade, 0), false);

            if (Global.Manager.UI.Data.Weapon.items[weaponIdx].IsMaxTransGrade())
            {
                statsLabel[1].text = "-";
            }
            else
            {
                statsLabel[1].text = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, (BigInteger)stats.GetValue(weaponIdx, level, grade + 1, 0), false);
            }

            slot++;
        }

        // Pads the slots left after the last stat; with 3 stats, only slot "4" is cleared.
        for (; slot <= 4; slot++)
        {
            List<UILabel> statsLabel = GetStatsLabel(this.collectionEffectSet, slot.ToString(), string.Empty);
            statsLabel[0].text = "-";
            statsLabel[1].text = "-";
        }
    }

    /// <summary>
    /// 레벨소비 스탯입은 스탯 출력부를 갱신합니다.
    /// </summary>
    public void SetLevelEffectData(int weaponIdx, int level, int grade, StatsList statsList)
    {
        int slot = 1;
        if (null == statsList)
        {
            for (; slot <= 4; slot++)
            {
                List<UILabel> statsLabel = GetStatsLabel(this.levelEffectSet, slot.ToString(), string.Empty);
                statsLabel[0].text = "-";
                statsLabel[1].text = "-";
                // Empty slots also hide their lock overlay, so a lock from an earlier fill does
                // not linger.
                GameObject goBlock = this.GetStatsLockObj(this.levelEffectSet, slot.ToString());
                if (null != goBlock)
                {
                    goBlock.SetActive(false);
                }
            }
            return;
        }
        foreach (App.Stats stats in statsList)
        {
            string stats_name = Global.Manager.UI.Data.StatsName[stats.Target][stats.Type];
            List<UILabel> statsLabel = GetStatsLabel(this.levelEffectSet, slot.ToString(), stats_name);
            statsLabel[0].text = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, (BigInteger)stats.GetValue(weaponIdx, level, grade, 0), false);

            if (Global.Manager.UI.Data.Weapon.items[weaponIdx].IsMaxTransGrade())
            {
                statsLabel[1].text = "-";
            }
            else
            {
                statsLabel[1].text = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, STATS_UNIT_TYPE.WEAPON, (BigInteger)stats.GetValue(weaponIdx, level, grade + 1, 0), false);
            }
            
            GameObject go = this.GetStatsLockObj(this.levelEffectSet, slot.ToString());
            if (null != go)
            {
                // The overlay shows while OpenLevel is above the level. For example, OpenLevel 30
                // at level 20 shows it, with UI_ETC_231 formatted with 30, and the formatted text
                // is passed through UIText again.
                go.SetActive(stats.OpenLevel > level);

                if (stats.OpenLevel > level)
                {
                    Transform gridTransform = go.transform.Find("Grid");
                    Transform lockTextTransform = go.transform.Find("Grid").Find("Label");
                    if (lockTextTransform != null)
                    {
                        string text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), stats.OpenLevel);
                        lockTextTransform.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(text);
                    }

                    // The grid is repositioned so the lock label's new width is laid out.
                    if (gridTransform != null)
                        gridTransform.GetComponent<UITable>().Reposition();
                }
            }

            slot++;
        }

        for (; slot <= 4; slot++)
        {
            List<UILabel> statsLabel = GetStatsLabel(this.levelEffectSet, slot.ToString(), string.Empty);
            statsLabel[0].text = "-";
            statsLabel[1].text = "-";
            GameObject goBlock = this.GetStatsLockObj(this.levelEffectSet, slot.ToString());
            if (null != goBlock)
            {
                goBlock.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 스탯 이름을 설정하고, 스탯 현재(유지) 수치, 초월 시 변화 수치를 표시하는 UILabel 리스트를 구해옵니다.
    /// 리턴되는 리스트의 순서는 [현재, 변화] 순 입니다.
    /// </summary>
    private List<UILabel> GetStatsLabel(Transform go, string tag, string text)
    {
        // Sets the title only when text is a UIText key, so an empty name clears it. Both value
        // labels are reset to "-" and returned as [current, upgrade].
        List<UILabel> statsLabel = new List<UILabel>();
        Transform titleTransform = go.Find(tag).Find("Title").Find("Label");
        if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(text))
            titleTransform.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(text);
        else
            titleTransform.GetComponent<UILabel>().text = string.Empty;
            

        UILabel info = go.Find(tag).Find("Info").Find("Label").GetComponent<UILabel>();
        info.text = "-";
        statsLabel.Add(info);
        UILabel upgrade = go.Find(tag).Find("Upgrade").Find("Label").GetComponent<UILabel>();
        upgrade.text = "-";
        statsLabel.Add(upgrade);
        return statsLabel;
    }

    /// <summary>
    /// 잠금 해제 레벨 그룹의 주요 GameObject를 구해옵니다.
    /// </summary>
    private GameObject GetStatsLockObj(Transform go, string tag)
    {
        // Returns the slot's Block object, which holds the lock overlay and its Grid/Label text.
        Transform unlockTransform = go.Find(tag).Find("Block");
        return unlockTransform.gameObject;
    }
}
