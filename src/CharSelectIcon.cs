/*
 * Drives one character slot in a selection grid: it shows the slot as locked, as a playable
 * character, as a helper or as a "box" entry, and routes clicks on it. Each init overload fills
 * the name-keyed child node map and sound component the first time it runs, sets idx, and then
 * toggles child objects for ownership, party membership, grade, badges and the selection
 * highlight, all read from global UI and user data. A click plays the sound and then either passes
 * idx to the callback given to SetSelectAction or asks the game info panel to select the
 * character. In that panel's weapon and pet views, an unowned character instead shows a speech
 * bubble that hides itself after two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TBL;
using TBL.Data;
using App.UI;
using App.Enum;

public class CharSelectIcon : MonoBehaviour
{
    /// <summary>
    /// Filled by the first init call, and every other method indexes into it, so an init overload
    /// must run before any setter here.
    /// </summary>
    Dictionary<string, UnityNode> nodes = null;
    /// <summary>
    /// Character ID for the slot: 0 means the locked slot, whose clicks are ignored, and InitBox
    /// sets it to 999.
    /// </summary>
    int idx = 0;
    string icon;
    string closeIcon;
    EFUISoundPlay sound = null;

    /// <summary>
    /// Holds the running bubble timer so that a new click can stop it before starting a fresh one.
    /// </summary>
    IEnumerator nowCoroutine = null;

    private bool isBox = false;

    [SerializeField]
    private PetInfo petInfo = null;

    /// <summary>
    /// When set, clicks go to this callback instead of the game info panel.
    /// </summary>
    private System.Action<int> selectAction = null;

    /// <summary>
    /// Shows the slot as locked. Because idx becomes 0, a click listener left by an earlier init
    /// returns at once.
    /// </summary>
    public void init()
    {
        if (nodes is null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            sound = transform.GetComponent<EFUISoundPlay>();
        }

        idx = 0;
        isBox = false;
        SetClose();
    }

    /// <summary>
    /// The pet leader ID is passed, but isVisible is false, so the leader marker ends up hidden for
    /// now.
    /// </summary>
    public void init(CCharacter item)
    {
        if (nodes is null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            sound = transform.GetComponent<EFUISoundPlay>();
        }

        this.idx = item.ID;
        isBox = false;

        // The second call, flagged true, gives the sprite that SetIcon shows when the character
        // isn't owned.
        icon = Global.Manager.UI.Util.GetCharcterIcon(this.idx);
        closeIcon = Global.Manager.UI.Util.GetCharcterIcon(this.idx, true);

        SetCosutmeAlarm(false);
        SetPetLeader(Global.Data.User.GetLeaderPetPreferredDealer(), false);
        SetData();
        SetSelectIcon();
    }

    public void init(CHelper item)
    {
        if (nodes is null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            sound = transform.GetComponent<EFUISoundPlay>();
        }

        this.idx = item.ID;

        isBox = false;

        icon = Global.Manager.UI.Util.GetCharcterIcon(this.idx);
        closeIcon = Global.Manager.UI.Util.GetCharcterIcon(this.idx, true);

        SetCosutmeAlarm(false);
        SetPetLeader(0, false);
        SetData();
        SetSelectIcon();
    }

    public void InitBox()
    {
        if (nodes is null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            sound = transform.GetComponent<EFUISoundPlay>();
        }
        // Shows only the box group, hiding the face, party, bubble and costume groups, but it
        // still registers the click handler.
        idx = 999;
        isBox = true;
        SetEvent();
        SetCosutmeAlarm(false);
        SetPetLeader(0, false);

        nodes["GOBoxGrp"].GameObject.SetActive(true);
        nodes["GOFaceIconGrp"].GameObject.SetActive(false);
        nodes["GOPartyCheckIcon"].GameObject.SetActive(false);
        nodes["GOBubble"].GameObject.SetActive(false);
        nodes["GOCostumeAlamGrp"].GameObject.SetActive(false);
        SetSelectIcon();
    }

    public void SetSelectAction(System.Action<int> action) => this.selectAction = action;

    /// <summary>
    /// SetOpen reveals the icon group before SetIcon, SetInParty and SetGrade fill it, and SetEvent
    /// hooks the click last.
    /// </summary>
    void SetData()
    {
        nodes["GOBoxGrp"].GameObject.SetActive(false);
        nodes["GOFaceIconGrp"].GameObject.SetActive(true);

        SetOpen();
        SetIcon();
        SetInParty();
        SetGrade();
        SetEvent();
    }

    void SetClose()
    {
        nodes["GOLockIcon"].GameObject.SetActive(true);
        nodes["GOCharIconGrp"].GameObject.SetActive(false);

        nodes["GODisSelectBg"].GameObject.SetActive(true);
        nodes["GOSelectBg"].GameObject.SetActive(false);
    }

    void SetOpen()
    {
        nodes["GOLockIcon"].GameObject.SetActive(false);
        nodes["GOCharIconGrp"].GameObject.SetActive(true);
        nodes["GOBgGrp"].GameObject.SetActive(true);
    }

    void SetIcon()
    {
        nodes["GOBubble"].GameObject.SetActive(false);
        nodes["GONewIcon"].GameObject.SetActive(false);
        // An owned unit gets its normal icon and background. Otherwise the slot gets the alternate
        // icon, plus a NEW badge if the unit is not a helper, is on sale, and both unlock
        // thresholds are met.
        if (Global.Manager.UI.Data.Unit.ContainsKey(idx) && Global.Manager.UI.Data.Unit[idx].isHave)
        {
            nodes["SPIcon"].Sprite.spriteName = icon;
            nodes["SPFrontIconBg"].Sprite.spriteName = "icon_button_back";
        }
        else
        {
            nodes["SPIcon"].Sprite.spriteName = closeIcon;
            nodes["SPFrontIconBg"].Sprite.spriteName = "icon_button_back02";
            if (!Global.Manager.UI.Data.Unit[idx].isHelper && Global.Manager.UI.Data.Unit[idx].Desc.isSale > 0)
            {
                // Both limits must be reached: with SaleCondition_Reborn 2 and a reborn count of
                // 3, a SaleCondition_Stage of 50 against a max level of 40 still leaves the badge
                // hidden.
                if (Global.Data.User.ScenarioReborn.count >= Global.Manager.UI.Data.Unit[idx].Desc.SaleCondition_Reborn &&
                    Global.Data.User.ScenarioMaxLv >= Global.Manager.UI.Data.Unit[idx].Desc.SaleCondition_Stage)
                {
                    nodes["GONewIcon"].GameObject.SetActive(true);
                }
            }
        }
    }

    public void SetCosutmeAlarm(bool isVisible = true)
    {
        if (!isVisible)
        {
            nodes["GOCostumeAlamGrp"].GameObject.SetActive(false);
            return;
        }

        // The alarm shows only while some costume for this character is not yet bought.
        bool isAllBuy = Global.Manager.UI.Data.IsAllCostumeBuy(idx);
        nodes["GOCostumeAlamGrp"].GameObject.SetActive(!isAllBuy);
    }

    /// <summary>
    /// Shown only when visible and char_id matches this slot, so passing 0 hides it for any real
    /// character.
    /// </summary>
    public void SetPetLeader(int char_id, bool isVisible = true) => nodes["GOPetLeaderGrp"].GameObject.SetActive(isVisible && char_id == idx);

    public void SetInParty()
    {
        nodes["GOPartyCheckIcon"].GameObject.SetActive(false);
        // An owned helper always counts as in the party. Any other unit counts only if idx is a
        // key in the user's PC map.
        if (Global.Manager.UI.Data.Unit[idx].isHave && Global.Manager.UI.Data.Unit[idx].isHelper)
        {
            nodes["GOPartyCheckIcon"].GameObject.SetActive(true);
        }
        else
        {
            foreach (KeyValuePair<int, App.Data.PC> kv in Global.Data.User.PC)
            {
                if (kv.Key == idx)
                {
                    nodes["GOPartyCheckIcon"].GameObject.SetActive(true);
                    break;
                }
            }
        }
    }

    public void SetGrade()
    {
        // The grade label needs an owned unit with a grade of at least 1, and otherwise the whole
        // group is hidden.
        if (!Global.Manager.UI.Data.Unit.ContainsKey(idx) || !Global.Manager.UI.Data.Unit[idx].isHave)
        {
            nodes["GOGradeGrp"].GameObject.SetActive(false);
            return;
        }

        int grade = Global.Manager.UI.Data.Unit[idx].Base.Grade;
        if (grade < 1)
        {
            nodes["GOGradeGrp"].GameObject.SetActive(false);
        }
        else
        {
            nodes["GOGradeGrp"].GameObject.SetActive(true);
            nodes["LBGrade"].Label.text = grade.ToString();
        }
    }

    public void SelectIcon(bool isSelect)
    {
        if(isSelect)
        {
            nodes["GODisSelectBg"].GameObject.SetActive(false);
            nodes["GOSelectBg"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GODisSelectBg"].GameObject.SetActive(true);
            nodes["GOSelectBg"].GameObject.SetActive(false);
        }
    }

    void SetSelectIcon()
    {
        // The first open panel in the order game info, guild, shop decides the highlight. If none
        // of them is open, the highlight is left as it was.
        if (Global.Manager.UI.Panel.Control.ContainsKey(UI_PANEL.GAME_INFO_PANEL))
        {
            GameInfoPanel panel = (GameInfoPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GAME_INFO_PANEL];
            SelectIcon(panel.NowIdx == idx);
        }
        else if (Global.Manager.UI.Panel.Control.ContainsKey(UI_PANEL.GUILD_PANEL))
        {
            GuildPanel panel = (GuildPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GUILD_PANEL];
            SelectIcon(panel.GetDonationNowCharIdx() == idx);
        }
        else if(Global.Manager.UI.Panel.Control.ContainsKey(UI_PANEL.SHOP_PANEL))
        {
            ShopPanel panel = (ShopPanel)Global.Manager.UI.Panel.Control[UI_PANEL.SHOP_PANEL];
            SelectIcon(panel.GetCharWeaponNowCharIdx() == idx);
        }
    }

    void SetEvent()
    {
        UIEventListener.Get(gameObject).onClick = SetCharInfo;
    }
    
    void SetCharInfo(GameObject go)
    {
        // Ignores clicks on the locked slot.
        if (idx == 0)
        {
            return;
        }
        sound.OnApply();

        if (selectAction != null)
        {
            this.selectAction(this.idx);
            return;
        }

        GameInfoPanel panel = (GameInfoPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GAME_INFO_PANEL];
        // In the weapon and pet views, an unowned character is not selected. Its UI_Dialogue3 line
        // appears in the bubble, and any earlier timer is stopped first so the two seconds start
        // again.
        if (panel.curPanelType == CHAR_INFO_PANEL_TYPE.WEAPON || panel.curPanelType == CHAR_INFO_PANEL_TYPE.PET)
        {
            if (nowCoroutine != null)
            {
                StopCoroutine(nowCoroutine);
                nowCoroutine = null;
            }
            if (!Global.Manager.UI.Data.Unit[idx].isHave)
            {
                string message = Global.Manager.UI.Data.Unit[idx].Desc.UI_Dialogue3;
                nodes["GOBubble"].GameObject.SetActive(true);
                nodes["LBBubble"].Label.text = message;
                nowCoroutine = UnActiveBubble();
                StartCoroutine(nowCoroutine);
                return;
            }
        }
        panel.SelectedCharacter(idx, false);
    }

    /// <summary>
    /// After two seconds it hides the bubble and clears nowCoroutine. Stopping itself ends the
    /// loop, so the bubble is hidden only once.
    /// </summary>
    IEnumerator UnActiveBubble()
    {
        while (true)
        {
            yield return new WaitForSeconds(2f);
            nodes["GOBubble"].GameObject.SetActive(false);
            StopCoroutine(nowCoroutine);
            nowCoroutine = null;
        }
    }

}
