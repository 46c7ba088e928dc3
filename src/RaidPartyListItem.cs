using System.Collections.Generic;
using UnityEngine;
using App.Enum;

/// <summary>
/// One character in the raid party editor's list. A tap puts the character into the first free
/// main or reserve slot, or takes it out when it is already in; the mark shows which list holds it.
/// </summary>
public class RaidPartyListItem : MonoBehaviour
{
    private Dictionary<string, App.UI.UnityNode> nodes;
    private int charIdx;

    public void Init(int charIdx)
    {
        // Nodes and the click handler are set up once; the wrap content rebinds the same item.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            EventDelegate.Add(GetComponent<UIButton>().onClick, OnClickItem);
        }

        this.charIdx = charIdx;
        nodes["SPCharterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx);
        nodes["LBGrade"].Label.text = Global.Manager.UI.Data.Unit[charIdx].Base.Grade.ToString();

        SetMark();
    }

    /// <summary>
    /// Items that were never bound to a character keep no mark.
    /// </summary>
    public void SetMark()
    {
        if (nodes == null || charIdx == 0)
            return;

        RaidPartyPanel panel = GetPanel();
        bool isSelect = panel.IsSelectItem(charIdx);
        bool isMain = isSelect && panel.IsMainParty(charIdx);

        nodes["GOMainMark"].GameObject.SetActive(isMain);
        nodes["GOSubMark"].GameObject.SetActive(isSelect && !isMain);
        if (isSelect && !isMain)
        {
            nodes["LBSubOrder"].Label.text = panel.GetSubPartyOrder(charIdx).ToString();
        }
    }

    private void OnClickItem()
    {
        RaidPartyPanel panel = GetPanel();

        if (panel.IsSelectItem(charIdx))
        {
            panel.DeleteSelectPartyList(charIdx);
        }
        else
        {
            panel.AddSelectPartyList(charIdx);
        }
    }

    private RaidPartyPanel GetPanel()
    {
        return Global.Manager.UI.Panel.LoadPanel(UI_PANEL.RAID_PARTY_PANEL).GetComponent<RaidPartyPanel>();
    }
}
