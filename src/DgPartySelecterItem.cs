/*
 * Draws one selectable unit card in the dungeon party panel: its grade, icon and a background that
 * reflects whether the unit is in the party. Clicking the card adds or removes the unit from the
 * current dungeon's Joins directly, without a working copy. It then refreshes the party panel's
 * capacity and redraws the card.
 */
using UnityEngine;
using App.UI;
using System.Collections.Generic;
using Core.Utils;
using Core;
using App.Manager;
using Table;
using App.Enum;
using TBL.Data;

public class DgPartySelecterItem : MonoBehaviour
{
    Dictionary<string, UnityNode> nodes;
    App.Net.Dungeon dungeon;
    Unit unit;
    bool inPatry;

    public void Init(Unit unit)
    {
        dungeon = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon];

        // Nodes and the click handler are set up only once, so a card reused through repeated Init
        // calls keeps a single listener.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            SetEvent();
        }

        this.unit = unit;
        SetData();
    }

    void SetData()
    {
        SetGrade();
        SetIcon();
        SetBg();
    }

    void SetGrade()
    {
        nodes["LBGrade"].Label.text = unit.Base.Grade.ToString();
    }

    void SetIcon()
    {
        nodes["SPCharterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(unit.Base.Idx, false);
    }

    void SetBg()
    {
        // Helper units always show the highlighted, rotated and taller background, with the
        // checkbox hidden and the disabled check shown. inPatry is not changed for them.
        if( unit.isHelper )
        {
            nodes["SPBg"].Sprite.color = new Color32(0, 152, 191, 255);
            nodes["SPBg"].transform.rotation = new Quaternion(0, 0, 180, 0);
            nodes["SPBg"].Sprite.SetDimensions(117, 193);
            nodes["GOCheckBoxGrp"].GameObject.SetActive(false);
            nodes["GODisCheck"].GameObject.SetActive(true);
            return;
        }
        nodes["GOCheckBoxGrp"].GameObject.SetActive(true);
        nodes["GODisCheck"].GameObject.SetActive(false);
        // Find returns 0 when the unit is absent, so a nonzero result means the unit's Idx is in
        // Joins.
        var debug = dungeon.Joins.Find(x => x == unit.Base.Idx);
        if( debug != 0 )
        {
            nodes["SPBg"].Sprite.color = new Color32(0,152, 191, 255);
            nodes["SPBg"].transform.rotation = new Quaternion(0, 0, 180, 0);
            nodes["SPBg"].Sprite.SetDimensions(117, 193);
            nodes["SPCheckMark"].GameObject.SetActive(true);
            nodes["GOButtonGrp"].TweenPosition.PlayForward();

            // inPatry records the state just drawn, and the next click uses it to decide between
            // removing and adding.
            inPatry = true;
        }
        else
        {
            nodes["SPBg"].Sprite.color = new Color32(59, 89, 122, 255);
            nodes["SPBg"].transform.rotation = Quaternion.identity;
            nodes["SPBg"].Sprite.SetDimensions(117, 168);
            nodes["SPCheckMark"].GameObject.SetActive(false);
            nodes["GOButtonGrp"].TweenPosition.PlayReverse();

            inPatry = false;
        }
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOButtonGrp"].GameObject).onClick = ClickInPatryBtn;
    }

    void ClickInPatryBtn(GameObject go)
    {
        // Helper cards ignore clicks.
        if( unit.isHelper )
            return;

        if( inPatry )
        {
            // Removing is refused when the unit is the last member, so a party never drops below
            // one.
            if (dungeon.Joins.Count == 1)
                return;

            dungeon.Joins.Remove(unit.Base.Idx);
        }
        else
        {
            // Adding is refused once Joins reaches the Char_Slot_Dungeon limit.
            if (dungeon.Joins.Count >= Singleton<Manager>.Inst.Reader.CONST["Char_Slot_Dungeon"].Value)
                return;

            dungeon.Joins.Add(unit.Base.Idx);
        }

        // Assumes the dungeon party panel is registered in Panel.Control, because the cast result
        // is used without a null check.
        DgPartyPanel panel = (DgPartyPanel) Global.Manager.UI.Panel.Control[UI_PANEL.DUNGEON_PARTY_PANEL];
        panel.SetCapacity();

        AppLogger.Debug("dungeons.joins : {0}, idx:{1}, inPatry:{2}", NJson.Encode(dungeon.Joins), unit.Base.Idx, inPatry);
        SetBg();
    }
}
