/*
 * Shows one character entry in the PvP deck editor: the character's icon, its grade, and whether
 * it is in the saved PvP team. Its change button adds the character to that team or removes it.
 */
using System.Collections.Generic;
using UnityEngine;

using static Global;

public class PvPDeckCharItem : MonoBehaviour
{
    /// <summary>
    /// Child nodes keyed by object name; they are filled on the first Init only, so the click
    /// handler is bound just once.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes = null;

    // member variable
    private int charIdx = 0;
    private bool isParty = false;

    public void Init(int charIdx)
    {
        if (nodes == null)
        {
            nodes = Manager.UI.Util.GetAllChild(this.transform);
            SetEvent();
        }

        this.charIdx = charIdx;
        // Exists reports whether the character is in the saved team, so a character index of 0 is
        // handled like any other.
        if (Manager.UI.Data.PvP.SaveTeam.Exists( x => x == charIdx))
            isParty = true;
        else
            isParty = false;

        SetData();
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOChangeBtn"].GameObject).onClick = ClickPartyBtn;
    }

    private void SetData()
    {
        SetGarde();
        SetCharIcon();
        SetParting();
    }

    private void SetCharIcon()
    {
        nodes["SPIcon"].Sprite.spriteName = Manager.UI.Util.GetCharcterIcon(charIdx, false);
    }

    private void SetInParty()
    {
        nodes["SPCheck"].GameObject.SetActive(true);
        nodes["LBDeckState"].Label.text = Manager.UI.Util.UIText("UI_Character_008");
    }

    private void SetOutParty()
    {
        nodes["SPCheck"].GameObject.SetActive(false);
        nodes["LBDeckState"].Label.text = string.Empty;
    }

    private void SetGarde()
    {
        // Grades below 1 hide the grade group.
        int garde = Manager.UI.Data.Unit[charIdx].Grade;
        if (garde < 1)
        {
            nodes["GOGradeGrp"].GameObject.SetActive(false);
        }
        else
        {
            nodes["GOGradeGrp"].GameObject.SetActive(true);
            nodes["LBGrade"].Label.text = garde.ToString();
        }
    }

    private void ClickPartyBtn(GameObject go)
    {
        // Requests the opposite of the current membership.
        bool But = (isParty == true) ? false : true;

        if (But == true)
        {
            // Local state and display change only when AddTeam or RemoveTeam reports success; a
            // refused request leaves the entry as it was.
            if (Manager.UI.Data.PvP.AddTeam(charIdx) == false)
                return;

            isParty = true;
        }
        else
        {
            if (Manager.UI.Data.PvP.RemoveTeam(charIdx) == false)
                return;

            isParty = false;
        }

        SetParting();
    }

    private void SetParting()
    {
        if (isParty == true)
            SetInParty();
        else
            SetOutParty();
    }
}
