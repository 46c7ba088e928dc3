/*
 * Shows one character entry in the party selection list and toggles its membership through
 * delegates its owner sets. Init sets the recommended badge, then either locks the entry for index
 * 0 or loads the unit and calls SetData. SetData chooses among the unowned, helper, in-party and
 * out-of-party states, and only owned, non-helper entries get a click handler. ClickInPartyBtn
 * calls AddPartyList or RemovePartyList, re-reads membership through isSelectItem, then reports to
 * OnClickPartyItem or, if that is null, resets DgPartyListPanel's party. isSelectItem must be set
 * before Init for owned, non-helper units.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using App;
using App.UI;
using App.Enum;

public class DgPartyListItem : MonoBehaviour
{
    [SerializeField]
    private GameObject recommandedObj;

    private Dictionary<string, UnityNode> nodesGrp;

    /// <summary>
    /// Owner callback answering whether a character index is in the party; it is the only source of
    /// the check state.
    /// </summary>
    public delegate bool IsSelectItem(int idx);
    public IsSelectItem isSelectItem;

    /// <summary>
    /// Signature for AddPartyList and RemovePartyList, both called with the unit's base index.
    /// </summary>
    public delegate void EditPartyList(int idx);
    public EditPartyList AddPartyList;
    public EditPartyList RemovePartyList;

    public delegate void ClickItem(bool isSelect);
    /// <summary>
    /// Optional; when null, a click resets the party select panel instead.
    /// </summary>
    public ClickItem OnClickPartyItem;

    private Unit unit;
    private UISprite charIconSprite;
    private UILabel charGradeLabel;
    private GameObject charGradeGrp;
    private GameObject characterIconGrp;
    private GameObject checkOnGrp;
    private GameObject checkOffGrp;
    private GameObject PenguinIconGrp;
    private GameObject UnOwnedGrp;
    private GameObject UnOwnedLableGrp;
    /// <summary>
    /// Mirrors the last isSelectItem answer and decides between add and remove on the next click.
    /// </summary>
    private bool isParty = false;

    /// <summary>
    /// Keeps the last nonzero index when Init is called with 0.
    /// </summary>
    private int nowIdx;
    public int NowIdx
    {
        get
        {
            return this.nowIdx;
        }
    }


    public void Init(int charIdx, bool is_recommanded = false)
    {
        // Set before the index check, so a locked slot can still carry the badge.
        recommandedObj.SetActive(is_recommanded);

        if (nodesGrp == null)
        {
            SetObject();
        }
        if (charIdx == 0)
        {
            // A locked slot loses its click handler and shows the unowned background without icon
            // or label.
            GetComponent<UIButton>().onClick.Clear();
            this.SetLock();
            return;
        }
        this.nowIdx = charIdx;
        this.unit = Global.Manager.UI.Data.Unit[charIdx];

        this.SetData();
    }

    private void SetObject()
    {
        nodesGrp = Global.Manager.UI.Util.GetAllChild(this.transform);
        this.charIconSprite = nodesGrp["SPCharterIcon"].Sprite;
        this.charGradeLabel = nodesGrp["LBGrade"].Label;
        this.charGradeGrp = nodesGrp["GOGradeGrp"].GameObject;
        this.characterIconGrp = nodesGrp["GOFaceIconGrp"].GameObject;
        this.checkOnGrp = nodesGrp["GOCheckOn"].GameObject;
        this.checkOffGrp = nodesGrp["GOCheckOff"].GameObject;
        this.PenguinIconGrp = nodesGrp["GOPenguin"].GameObject;
        this.UnOwnedGrp = nodesGrp["GOUnOwned"].GameObject;
        this.UnOwnedLableGrp = nodesGrp["GODisCheck"].GameObject;
    }

    private void SetData()
    {
        AllDisActive();
        // Handlers are cleared first so repeated SetData calls do not stack ClickInPartyBtn;
        // unowned and helper units are left with none.
        GetComponent<UIButton>().onClick.Clear();
        if (!this.unit.isHave)
        {
            this.SetUnOwned();
            return;
        }
        if (this.characterIconGrp)
        {   
            this.characterIconGrp.SetActive(true);
        }
        if (this.charGradeGrp)
        {
            this.charGradeGrp.SetActive(true);
        }
        if (this.charIconSprite)
        {   
            this.charIconSprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(unit.Base.Idx);
        }
        if (this.charGradeLabel)
        {
            this.charGradeLabel.text = this.unit.Base.Grade.ToString();
        }
        

        // Helper units show the penguin marker and stay unclickable, with no check mark.
        if (this.unit.isHelper)
        {
            if (this.PenguinIconGrp)
            {
                this.PenguinIconGrp.SetActive(true);
            }
            return;
        }
        

        // Called with the unit's base index, which ClickInPartyBtn also passes to the edit
        // callbacks.
        bool idxInPartyList = this.isSelectItem(this.unit.Base.Idx);
        if (idxInPartyList)
        {
            this.isParty = true;
            if (this.checkOnGrp)
            {
                this.checkOnGrp.SetActive(true);
            }

        }
        else
        {
            this.isParty = false;
            if (this.checkOffGrp)
            {
                this.checkOffGrp.SetActive(true);
            }

        }
        EventDelegate.Add(GetComponent<UIButton>().onClick, ClickInPartyBtn);
    }

    /// <summary>
    /// Refreshes overlays only; the icon, grade and click handler set by SetData stay as they are.
    /// </summary>
    public void ResetListItem()
    {
        AllDisActive();
        if (!this.unit.isHave)
        {
            this.SetUnOwned();
            return;
        }

        if (this.unit.isHelper)
        {
            if (this.PenguinIconGrp)
            {
                this.PenguinIconGrp.SetActive(true);
            }
            return;
        }


        bool idxInPartyList = this.isSelectItem(this.unit.Base.Idx);
        if (idxInPartyList)
        {
            this.isParty = true;
            if (this.checkOnGrp)
            {
                this.checkOnGrp.SetActive(true);
            }
            if (this.checkOffGrp)
            {
                this.checkOffGrp.SetActive(false);
            }

        }
        else
        {
            this.isParty = false;
            if (this.checkOffGrp)
            {
                this.checkOffGrp.SetActive(true);
            }
            if (this.checkOnGrp)
            {
                this.checkOnGrp.SetActive(false);
            }
        }
    }

    private void SetUnOwned()
    {
        if (this.charGradeGrp)
        {
            this.charGradeGrp.SetActive(false);
        }
        if (this.charIconSprite)
        {
            // Uses nowIdx, set in Init before SetData, with the true flag for the unowned icon.
            this.charIconSprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(nowIdx, true);
        }
        if (this.UnOwnedGrp)
        {
            this.UnOwnedGrp.SetActive(true);
        }
        if (this.UnOwnedLableGrp)
        {
            this.UnOwnedLableGrp.SetActive(true);
        }
    }
    private void SetLock()
    {
        if (this.characterIconGrp)
        {
            this.characterIconGrp.SetActive(false);
        }

        if (this.checkOnGrp)
        {
            this.checkOnGrp.SetActive(false);
        }

        if (this.checkOffGrp)
        {
            this.checkOffGrp.SetActive(false);
        }
        if (this.PenguinIconGrp)
        {
            this.PenguinIconGrp.SetActive(false);
        }
        if (this.UnOwnedGrp)
        {
            this.UnOwnedGrp.SetActive(true);
        }
        if (this.UnOwnedLableGrp)
        {
            this.UnOwnedLableGrp.SetActive(false);
        }
    }

    /// <summary>
    /// Clears every overlay so each state method turns on only its own.
    /// </summary>
    private void AllDisActive()
    {
        if (this.checkOnGrp)
        {
            this.checkOnGrp.SetActive(false);
        }
        if (this.checkOffGrp)
        {
            this.checkOffGrp.SetActive(false);
        }
        if (this.PenguinIconGrp)
        {
            this.PenguinIconGrp.SetActive(false);
        }
        if (this.UnOwnedGrp)
        {
            this.UnOwnedGrp.SetActive(false);
        }
        if (this.UnOwnedLableGrp)
        {
            this.UnOwnedLableGrp.SetActive(false);
        }
    }

    public void ClickInPartyBtn()
    {
        // Helpers never toggle, even when this is called directly.
        if (unit.isHelper)
            return;

        if (isParty)
        {
            RemovePartyList(this.unit.Base.Idx);
        }
        else
        {
            AddPartyList(this.unit.Base.Idx);
        }   

        // Re-reads membership from the owner, so isParty follows what the callback really did; if
        // an add was refused, the entry stays unchecked.
        this.ResetListItem();

        if (OnClickPartyItem != null)
        {
            this.OnClickPartyItem(isParty);
        }
        else
        {
            // When no listener is set, loads the party select panel and calls ResetParty on its
            // DgPartyListPanel.
            var obj = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.DUNGEON_PARTY_SELECT_PANEL);
            if (obj)
            {
                obj.GetComponent<DgPartyListPanel>().ResetParty();
            }
        }
    }

}
