/*
 * Fills an info panel for the weapon whose index is data[0]: grade title, icon and atlas, equip
 * and collection stat rows, and a copy-count progress bar. Named widgets are looked up once
 * through a name-to-node map built on the first Init. Owned weapons take level, grade, stats and
 * counts from the player's weapon data. Unowned weapons fall back to level 1, grade 0,
 * passive-table stats and a 0/1 count.
 */
using System.Collections.Generic;
using UnityEngine;

public class MythWeaponInfoPanel : TSBasePanel
{
    Dictionary<string, App.UI.UnityNode> nodes;

    int weaponIndex;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        // The child map is built only once, because the widget hierarchy is the same on every
        // reuse of the panel.
        if(nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
        }

        weaponIndex = (int)data[0];
        SetData();
    }

    private void SetData()
    {
        SetTitle();
        SetBtn();
        SetDetailInfo();
        SetIcon();
        SetProcess();
    }

    private void SetTitle()
    {
        TBL.Data.CArms tb = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];

        UISprite icon = nodes["SPWpTitleIcon"].Sprite;
        UISprite bg = nodes["SPWpTitleBg"].Sprite;
        UILabel name = nodes["LBWpTitleName"].Label;
        UILabel grade = nodes["LBWpTitleGrade"].Label;

        icon.spriteName = WeaponUtil.GetGradeIconName(tb.Grade);
        bg.spriteName = WeaponUtil.GetGradeBackground(tb.Grade);
        name.text = tb.Name;
        grade.text = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.GradeInfo[tb.Grade].text);
    }

    private void SetDetailInfo()
    {
        // If the weapon index is missing from the arms table, the panel is closed and no stats are
        // filled.
        if (!Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms.ContainsKey(weaponIndex))
        {
            EndPanel();
            return;
        }

        Transform infoGrp = mainPanel.transform.Find("DetailInfoGrp");
        Transform equipInfo = infoGrp.Find("EquipStats").Find("DescGrp");
        Transform collectionInfo = infoGrp.Find("ColletionStats").Find("DescGrp");
        infoGrp.gameObject.SetActive(true);

        int level = 1;
        int grade = 0;
        App.StatsList equipStatList;
        App.StatsList haveStatList;

        if (Global.Manager.UI.Data.Weapon.ContainsKey(weaponIndex))
        {
            App.UI.WeaponItem wp = Global.Manager.UI.Data.Weapon.items[weaponIndex];
            level = wp.Base.Level;
            grade = wp.Base.Grade;
            equipStatList = wp.Base.GetStatList(App.Enum.WEAPON_APPLY.EQUIP);
            haveStatList = wp.Base.GetStatList(App.Enum.WEAPON_APPLY.HAVE);
        }
        else
        {
            // For an unowned weapon, the passive table rows are grouped by their EquipPossess
            // value into equip and possess stat lists. Each stat is taken from the stats pool and
            // initialised with 0.
            Table.Ganerate.ArmsPassiveList tbList = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsPassive[weaponIndex];

            Dictionary<App.Enum.WEAPON_APPLY, App.StatsList> statsDic = new Dictionary<App.Enum.WEAPON_APPLY, App.StatsList>();

            for (int i = 0; i < tbList.Count; i++)
            {
                TBL.Data.CArmsPassive tb = tbList[i];
                App.Enum.WEAPON_APPLY enumType = (App.Enum.WEAPON_APPLY)tb.EquipPossess;
                if (!statsDic.ContainsKey(enumType))
                {
                    statsDic[enumType] = new App.StatsList();
                }
                App.Stats temp = Global.Pool.Stats.GetObject();
                temp.Init(tb, 0);
                statsDic[enumType].Add(temp);
            }
            haveStatList = statsDic[App.Enum.WEAPON_APPLY.HAVE];
            equipStatList = statsDic[App.Enum.WEAPON_APPLY.EQUIP];
        }

        SetInfo(equipInfo, level, grade, equipStatList);
        SetInfo(collectionInfo, level, grade, haveStatList);
    }

    private void SetProcess()
    {
        UILabel process = nodes["LBProcess"].Label;
        UISprite bar = nodes["SPProcessFront"].Sprite;
        GameObject upIcon = nodes["GOUpIcon"].GameObject;

        int maxCount = 0;
        int curCount = 0;

        // An unowned weapon shows 0/1, which keeps the division below away from zero.
        if (!Global.Manager.UI.Data.Weapon.ContainsKey(weaponIndex))
        {
            curCount = 0;
            maxCount = 1;
        }
        else
        {
            curCount = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.Count;
            maxCount = Global.Manager.UI.Data.Weapon.items[weaponIndex].GetLevelUpItemCount();
        }
        // The bar's width is the count ratio capped at 1. For example, 7 copies against 5 needed
        // gives "7/5", a full bar and the up icon shown.
        float scaleValue = (float)curCount / maxCount;

        scaleValue = scaleValue > 1 ? 1 : scaleValue;
        bar.transform.localScale = new Vector3(scaleValue, 1, 0);
        process.text = curCount + "/" + maxCount;

        if (curCount >= maxCount)
        {
            upIcon.SetActive(true);
        }
        else
        {
            upIcon.SetActive(false);
        }
    }


    /// <summary>
    /// Fills rows named "1", "2" and so on in order, skipping reforge stats. Any rows left up to
    /// "4" get an empty title and "-" as the value.
    /// </summary>
    private void SetInfo(Transform go, int level, int grade, App.StatsList statsList)
    {
        int index = 1;
        foreach (App.Stats stats in statsList)
        {
            if (stats.IsReforgeStat)
            {
                continue;
            }
            string statsName = Global.Manager.UI.Data.StatsName[stats.Target][stats.Type];
            UILabel label = GetStatsLabel(go, index.ToString(), statsName);
            label.text = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (Core.BigInt.BigInteger)stats.GetValue(weaponIndex, level, grade), false);
            index++;
        }
        for (; index <= 4; index++)
        {
            UILabel label = GetStatsLabel(go, index.ToString(), string.Empty);
            label.text = "-";
        }
    }

    /// <summary>
    /// Sets the row title only when the text key exists in the UIText table, and blanks it
    /// otherwise. The value label is reset to "-" and returned so the caller can overwrite it.
    /// </summary>
    private UILabel GetStatsLabel(Transform go, string tag, string text)
    {
        Transform nameInfo = go.Find(tag).Find("Title").Find("Label");
        if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(text))
        {
            nameInfo.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(text);
        }
        else
        {
            nameInfo.GetComponent<UILabel>().text = string.Empty;
        }

        UILabel valueInfo = go.Find(tag).Find("Upgrade").Find("Label").GetComponent<UILabel>();
        valueInfo.text = "-"; ;
        return valueInfo;
    }

    private void SetIcon()
    {
        UISprite icon = nodes["SPWpIcon"].Sprite;
        UISprite front = nodes["SPWpEffectFront"].Sprite;
        UISprite back = nodes["SPWpEffectBack"].Sprite;

        TBL.Data.CArms tb = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];

        icon.spriteName = tb.ArmIcon;

        TBL.Data.CArms AtlasNameTB = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];
        // The atlas is loaded from "Atlas/Common/" plus the table's atlas name only when it
        // differs from the current one. The icon is rescaled to UpgradeIconSize only in that case.
        if (icon.atlas.name != tb.AtlasName)
        {
            UIAtlas atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + tb.AtlasName);
            icon.atlas = atlas;

            icon.transform.localScale = new Vector3(AtlasNameTB.UpgradeIconSize, AtlasNameTB.UpgradeIconSize, 0);
        }

        // The inner and outer effect rings take the colours defined for the weapon's grade.
        front.color = Global.Manager.UI.Data.GradeInfo[tb.Grade].inCir;
        back.color = Global.Manager.UI.Data.GradeInfo[tb.Grade].outCir;
    }

    private void SetBtn()
    {
        Transform btnGrp = mainPanel.transform.Find("BtnGrp");
        Transform close = btnGrp.Find("CloseBtn");
        UIEventListener.Get(close.gameObject).onClick = ClickCloseBtn;
    }
}
