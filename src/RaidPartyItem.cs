using System.Collections.Generic;
using UnityEngine;
using App.Enum;

/// <summary>
/// Plain class, not a component, that drives one main or reserve slot of the raid party editor.
/// Tapping a filled slot picks its character (a second tap on it removes it, a tap on another
/// filled slot swaps the two); tapping an empty slot while a character is picked moves it there.
/// </summary>
public class RaidPartyItem
{
    private Dictionary<string, App.UI.UnityNode> nodes;
    private int slotNum;
    private bool isMain;
    private int charIdx;

    /// <summary>
    /// slotNum is one-based and shown on the slot.
    /// </summary>
    public RaidPartyItem(GameObject go, int slotNum, bool isMain = false)
    {
        this.slotNum = slotNum;
        this.isMain = isMain;

        nodes = Global.Manager.UI.Util.GetAllChild(go.transform);
        nodes["LBSlotNum"].Label.text = slotNum.ToString();
        EventDelegate.Add(go.GetComponent<UIButton>().onClick, OnClickItem);
    }

    /// <summary>
    /// Index 0 shows an empty slot.
    /// </summary>
    public void Init(int charIdx)
    {
        this.charIdx = charIdx;
        nodes["GOSelect"].GameObject.SetActive(false);

        if (charIdx == 0)
        {
            nodes["GOCharGrp"].GameObject.SetActive(false);
            return;
        }

        nodes["GOCharGrp"].GameObject.SetActive(true);
        nodes["SPCharterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx);
        nodes["LBGrade"].Label.text = Global.Manager.UI.Data.Unit[charIdx].Base.Grade.ToString();
    }

    private void OnClickItem()
    {
        RaidPartyPanel panel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.RAID_PARTY_PANEL).GetComponent<RaidPartyPanel>();

        if (charIdx == 0)
        {
            if (panel.IsHaveSelect())
            {
                panel.ChangeSelectPartyItem(isMain, slotNum - 1);
            }
            return;
        }

        // true means this tap was the first pick; the panel rebuilds the slots otherwise.
        if (panel.SetSelectPartyItem(charIdx))
        {
            nodes["GOSelect"].GameObject.SetActive(true);
        }
    }
}
