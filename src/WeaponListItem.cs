using System.Collections.Generic;
using System;
using UnityEngine;
using App.UI;

/// <summary>
/// One weapon slot of the weapon list (prefab "UI/Weapon/WeaponItem", placed by WeaponGroup).
/// Shows the weapon's icon, grade, level, owned count, transcend mark, reforge star, the equipped
/// mark and the selection highlight. A weapon the player does not own is drawn as a black
/// silhouette and ignores clicks.
/// Nodes looked up by name (Util.GetAllChild): SPWeaponIcon, SPGradeIcon, SPGradeBg,
/// GOGuildFlagGrp, GOLevelLabelGrp, LBLevel, LBMax, SPFront (count bar, scaled on x),
/// LBProgress, GOUpIcon, SPTransMark, SPStarIcon, GOEquipGrp, LBEquip, GOSelectGrp.
/// The root also carries a UIEventTrigger (and a collider); WeaponGroup binds its onClick to
/// SelectItem by name.
/// </summary>
public class WeaponListItem : MonoBehaviour
{
    /// <summary>
    /// The WeaponGroup transform holding this slot; set by WeaponGroup.Init.
    /// </summary>
    public Transform GroupTrans { get; set; }

    private Dictionary<string, UnityNode> nodes;
    private UIAtlas weaponAtlas;
    private int charIdx;
    private int weaponIdx;
    private Action<int> selectAction;

    /// <summary>
    /// The wrap content is the list that recycles this slot; the slot itself needs nothing from it.
    /// </summary>
    public void Init(int charIdx, int weaponIdx, EFUIWrapContent weaponWrap)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        this.charIdx = charIdx;
        this.weaponIdx = weaponIdx;

        SetWeaponIcon();
        SetMarkEquip();
    }

    /// <summary>
    /// With an action set (the guild donation list), a click hands the weapon to it instead of
    /// opening the weapon info.
    /// </summary>
    public void SetSelectAcion(Action<int> action)
    {
        selectAction = action;
    }

    public void RefreshWeapon(int weaponIndex)
    {
        weaponIdx = weaponIndex;
        SetWeaponIcon();
        SetMarkEquip();
    }

    public void UnselectItem()
    {
        nodes["GOSelectGrp"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Reached through the UIEventTrigger. Only owned weapons can be picked, since the weapon info
    /// and the donation detail both read the owned weapon.
    /// </summary>
    public void SelectItem()
    {
        if (!Global.Manager.UI.Data.Weapon.ContainsKey(weaponIdx))
        {
            return;
        }

        if (selectAction != null)
        {
            selectAction(weaponIdx);
            return;
        }

        // Clears the highlight of the row selected before and records this one as selected.
        Global.Manager.UI.Panel.UnselectWeapon(weaponIdx);
        nodes["GOSelectGrp"].GameObject.SetActive(true);
        Global.Manager.UI.Panel.SetWeaponInfo(weaponIdx);
    }

    /// <summary>
    /// Shows the mark when this weapon is the character's current weapon, hides it otherwise.
    /// </summary>
    public void SetMarkEquip()
    {
        bool isEquip = Global.Manager.UI.Data.Unit.ContainsKey(charIdx)
            && Global.Manager.UI.Data.Unit[charIdx].Base != null
            && Global.Manager.UI.Data.Unit[charIdx].Base.Weapon == weaponIdx;

        if (isEquip)
        {
            nodes["LBEquip"].Label.text = Global.Manager.UI.Util.UIText("UI_Arm_11");
        }
        nodes["GOEquipGrp"].GameObject.SetActive(isEquip);
    }

    private void SetWeaponIcon()
    {
        var weaponInfo = Table.Manager.Inst.Reader.Arms[weaponIdx];

        // The atlas and icon scale are reloaded only when the atlas name changes.
        if (weaponAtlas == null || weaponAtlas.name != weaponInfo.AtlasName)
        {
            weaponAtlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + weaponInfo.AtlasName);
            nodes["SPWeaponIcon"].Sprite.transform.localScale = new Vector3(weaponInfo.SelectIconSize, weaponInfo.SelectIconSize, 0);
        }
        UISprite weaponIcon = nodes["SPWeaponIcon"].Sprite;
        weaponIcon.atlas = weaponAtlas;
        weaponIcon.spriteName = weaponInfo.ArmIcon;

        nodes["GOGuildFlagGrp"].GameObject.SetActive(weaponInfo.Guild == 1);
        nodes["SPGradeIcon"].Sprite.spriteName = WeaponUtil.GetGradeIconName(weaponInfo.Grade);
        nodes["SPGradeBg"].Sprite.color = Global.Manager.UI.Data.GradeInfo[weaponInfo.Grade].icon;

        if (!Global.Manager.UI.Data.Weapon.ContainsKey(weaponIdx))
        {
            // Not owned: black silhouette, empty bar, no level or marks.
            weaponIcon.color = new Color32(0, 0, 0, 255);
            nodes["GOLevelLabelGrp"].GameObject.SetActive(false);
            nodes["LBMax"].GameObject.SetActive(false);
            nodes["GOUpIcon"].GameObject.SetActive(false);
            nodes["SPTransMark"].GameObject.SetActive(false);
            nodes["SPStarIcon"].GameObject.SetActive(false);
            nodes["SPFront"].Sprite.transform.localScale = new Vector3(0, 1, 0);
            nodes["LBProgress"].Label.text = "0/0";
            return;
        }

        weaponIcon.color = Color.white;

        App.UI.WeaponItem item = Global.Manager.UI.Data.Weapon.items[weaponIdx];
        App.Net.WeaponItem baseInfo = item.Base;

        bool isMaxLv = item.IsMaxLv();
        int needCount = isMaxLv ? 0 : item.GetLevelUpItemCount();
        string nextCount = isMaxLv ? "-" : needCount.ToString();

        // 0 / 0 at max level gives NaN, shown as a full bar.
        float fillAmount = (float)baseInfo.Count / needCount;
        fillAmount = fillAmount > 1 ? 1 : fillAmount;
        if (Single.IsNaN(fillAmount)) fillAmount = 1;
        nodes["SPFront"].Sprite.transform.localScale = new Vector3(fillAmount, 1, 0);
        nodes["LBProgress"].Label.text = baseInfo.Count + "/" + nextCount;

        nodes["LBLevel"].Label.text = baseInfo.Level.ToString();
        nodes["LBMax"].GameObject.SetActive(isMaxLv);
        nodes["GOLevelLabelGrp"].GameObject.SetActive(!isMaxLv);
        nodes["GOUpIcon"].GameObject.SetActive(!isMaxLv && baseInfo.Count >= needCount);

        int transGrade = baseInfo.Grade;
        nodes["SPTransMark"].GameObject.SetActive(transGrade > 0);
        if (transGrade > 0)
        {
            nodes["SPTransMark"].Sprite.spriteName = Global.Manager.UI.Data.GetTransGradeFrameName(transGrade);
        }

        // A reforge count of 3 gives "icon_star_state_03".
        int reforgeCount = baseInfo.ReforgeCount;
        nodes["SPStarIcon"].GameObject.SetActive(reforgeCount >= 1);
        if (reforgeCount >= 1)
        {
            nodes["SPStarIcon"].Sprite.spriteName = "icon_star_state_" + reforgeCount.ToString("00");
        }
    }
}
