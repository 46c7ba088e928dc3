/*
 * Lets the user create a new guild or edit the current one's join type, minimum level, emblem
 * mark, background and mark colours, and notice. Init caches child nodes and attaches listeners
 * once. SetData then loads either defaults (CREATE) or the values in Global.Data.Guild.Data (EDIT)
 * into the now* fields and redraws every selector from them. At a bound, each prev/next selector
 * shows its Cover and clears its click handler, which keeps the fields in range. The create and
 * edit buttons send these fields in GuildOpen or GuildInfoEdit requests and close the panel on
 * success.
 */
using System.Collections.Generic;
using App.UI;
using Core.BigInt;
using Core.Utils;
using static Global;
using Table;
using UnityEngine;

public class GuildCreatePanel : TSBasePanel
{
    public enum PANEL_TYPE
    {
        CREATE,
        EDIT
    }

    Dictionary<string, UnityNode> nodes;
    /// <summary>
    /// 1-based position in openType; SetTypeSelect keeps it between 1 and openType.Count and reads
    /// openType[nowJoinType - 1].
    /// </summary>
    int nowJoinType = 1;
    List<string> openType = new List<string>() {"UI_GUILD_008","UI_GUILD_009"};

    /// <summary>
    /// Minimum join level; the selector lets it range from the Guild_Limit constant up to the
    /// user's PartyLv.
    /// </summary>
    int nowMinLv;
    /// <summary>
    /// nowMark, nowBg and nowColor are GuildIcon table IDs; a single table row supplies the mark
    /// icon, background colour and mark colour for its ID.
    /// </summary>
    int nowMark = 1;
    int nowBg = 1;
    int nowColor = 1;

    public UIInput ContextInput;
    public UILabel CountLabel;

    PANEL_TYPE nowType;
    /// <summary>
    /// Node lookup, listener setup and close-button wiring run only on the first Init, since the
    /// panel object is reused. Here base.Init runs after that setup, and data[0] must be a
    /// PANEL_TYPE.
    /// </summary>
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        if (null == nodes)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            ContextInput.onChange.Add(new EventDelegate(OnChange));
            nodes["GOGuildNameInput"].transform.GetComponent<UIInput>().onChange.Add(new EventDelegate(OnNameChange));
            SetEvent();
            nowMinLv = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Limit"].Value;
        }
        base.Init(panel, data);
        nowType = (PANEL_TYPE)data[0];
        SetData();
    }

    public void SetData()
    {
        // Called with the panel itself, whose name matches neither arrow, so nowMark is unchanged;
        // the call only syncs SPSelectMark to the current nowMark. The sound lookup is
        // null-checked for this case.
        ClickMarkBtn(this.gameObject);
        // Runs before SettingData, which in EDIT mode then replaces LBGuildInfo with the stored
        // notice.
        SetInfoText();
        if(nowType == PANEL_TYPE.CREATE) CreateData();
        else SettingData();
        // The selectors are drawn only after CreateData or SettingData has set the now* fields
        // they read.
        SetBgColor();
        SetMarkColor();
        SetMarkSelect();
        SetTremSelect();
        SetTypeSelect();
    }

    void CreateData()
    {
        nowJoinType = 1;
        nowMinLv = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Limit"].Value;
        nowMark = 1;
        nowBg = 1;
        nowColor = 1;
        SetCreateBtn();
        nodes["GOEditBtn"].GameObject.SetActive(false);
        nodes["GOHoldGuildName"].GameObject.SetActive(false);
        nodes["GOGuildNameInput"].GameObject.SetActive(true);
        nodes["GOCreateBtn"].GameObject.SetActive(true);
        nodes["GOGuildNameInput"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["GOContextInput"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["LBGuildTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_004");
    }

    void SettingData()
    {
        // Copies the stored guild settings into the selector fields. The name cannot be changed
        // here, so its input is hidden and the name is shown in a fixed label.
        App.Net.Guild Data = Global.Data.Guild.Data;
        nowJoinType = Data.joinType;
        nowMinLv = Data.minLv;
        nowMark = Data.emblem.mark;
        nowBg = Data.emblem.bg;
        nowColor = Data.emblem.color;

        nodes["GOCreateBtn"].GameObject.SetActive(false);
        nodes["GOGuildNameInput"].GameObject.SetActive(false);
        nodes["GOEditBtn"].GameObject.SetActive(true);
        nodes["GOHoldGuildName"].GameObject.SetActive(true);
        nodes["LBGuildInfo"].Label.text = Global.Data.Guild.Data.notice;
        nodes["GOContextInput"].transform.GetComponent<UIInput>().value = Global.Data.Guild.Data.notice;
        nodes["LBGuildInfo"].Label.text = Global.Data.Guild.Data.notice;
        nodes["LBHoldGuildName"].transform.GetComponent<UILabel>().text = Global.Data.Guild.Data.name;
        nodes["LBGuildTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_012");
        // Edit mode's action is wired here, while create mode's action is set by SetCreateBtn
        // depending on the diamond balance.
        UIEventListener.Get(nodes["GOEditBtn"].GameObject).onClick = ClickEditBtn;

    }

    void SetInfoText()
    {
        nodes["LBGuildName"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_032"].Text;
        nodes["LBGuildInfo"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_022"].Text;
        CountLabel.text = "0 / 150" + Global.Manager.UI.Util.UIText("UI_ETC_239");
    }

    /// <summary>
    /// Example: openType has two entries. With nowJoinType 1, the previous arrow is covered with no
    /// handler, the next arrow is live, and the label uses openType[0]. At 2 the cases swap.
    /// </summary>
    void SetTypeSelect()
    {
        if (nowJoinType <= 1)
        {
            nodes["GOTypePrevBtn"].transform.Find("Cover").gameObject.SetActive(true);
            UIEventListener.Get(nodes["GOTypePrevBtn"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOTypePrevBtn"].transform.Find("Cover").gameObject.SetActive(false);
            UIEventListener.Get(nodes["GOTypePrevBtn"].GameObject).onClick = ClickTypeBtn;
        }

        if (nowJoinType >= openType.Count)
        {
            nodes["GOTypeNextBtn"].transform.Find("Cover").gameObject.SetActive(true);
            UIEventListener.Get(nodes["GOTypeNextBtn"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOTypeNextBtn"].transform.Find("Cover").gameObject.SetActive(false);
            UIEventListener.Get(nodes["GOTypeNextBtn"].GameObject).onClick = ClickTypeBtn;
        }

        nodes["LBType"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText[openType[(int)nowJoinType - 1]].Text;
    }

    /// <summary>
    /// Tells the arrows apart by GameObject name; any name other than GOTypePrevBtn counts as next.
    /// Covered arrows have no handler, so the index cannot leave its range.
    /// </summary>
    void ClickTypeBtn(GameObject go)
    {
        if (go.name == "GOTypePrevBtn") nowJoinType--;
        else nowJoinType++;
        go.GetComponent<EFUISoundPlay>().OnApply();
        SetTypeSelect();
        SetTremSelect();
    }

    /// <summary>
    /// Example: with Guild_Limit 10, PartyLv 25 and nowMinLv 10, the previous arrow is covered, the
    /// next one is live, and the label reads the text plus " 10". If PartyLv is at or below
    /// nowMinLv, both arrows end up covered.
    /// </summary>
    void SetTremSelect()
    {
        nodes["GOTermGrp"].transform.Find("Cover").gameObject.SetActive(false);

        if (nowMinLv <= (int)Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Limit"].Value)
        {
            nodes["GOTremPrevBtn"].transform.Find("Cover").gameObject.SetActive(true);
            UIEventListener.Get(nodes["GOTremPrevBtn"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOTremPrevBtn"].transform.Find("Cover").gameObject.SetActive(false);
            UIEventListener.Get(nodes["GOTremPrevBtn"].GameObject).onClick = ClickTremBtn;
        }

        if (nowMinLv >= Global.Data.User.PartyLv)
        {
            nodes["GOTremNextBtn"].transform.Find("Cover").gameObject.SetActive(true);
            UIEventListener.Get(nodes["GOTremNextBtn"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOTremNextBtn"].transform.Find("Cover").gameObject.SetActive(false);
            UIEventListener.Get(nodes["GOTremNextBtn"].GameObject).onClick = ClickTremBtn;
        }

        nodes["LBTrem"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_004"].Text + " " + nowMinLv;
    }

    void ClickTremBtn(GameObject go)
    {
        if (go.name == "GOTremPrevBtn") nowMinLv--;
        else nowMinLv++;
        go.GetComponent<EFUISoundPlay>().OnApply();
        SetTremSelect();
    }

    /// <summary>
    /// An arrow is enabled only if GuildIcon has a row at nowMark - 1 (or nowMark + 1) with a
    /// non-empty Icon, so stepping stops at a gap in the IDs. Example: nowMark 1 with no row 0
    /// leaves the previous arrow covered.
    /// </summary>
    void SetMarkSelect()
    {
        if (!Singleton<Table.Manager>.Inst.Reader.GuildIcon.ContainsKey(nowMark-1) 
            || Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowMark-1].Icon == string.Empty)
        {
            nodes["GOMarkPrevBtn"].transform.Find("Cover").gameObject.SetActive(true);
            UIEventListener.Get(nodes["GOMarkPrevBtn"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOMarkPrevBtn"].transform.Find("Cover").gameObject.SetActive(false);
            UIEventListener.Get(nodes["GOMarkPrevBtn"].GameObject).onClick = ClickMarkBtn;
        }

        if (!Singleton<Table.Manager>.Inst.Reader.GuildIcon.ContainsKey(nowMark + 1)
            || Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowMark + 1].Icon == string.Empty)
        {
            nodes["GOMarkNextBtn"].transform.Find("Cover").gameObject.SetActive(true);
            UIEventListener.Get(nodes["GOMarkNextBtn"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOMarkNextBtn"].transform.Find("Cover").gameObject.SetActive(false);
            UIEventListener.Get(nodes["GOMarkNextBtn"].GameObject).onClick = ClickMarkBtn;
        }
        nodes["GOMark"].Sprite.spriteName = Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowMark].Icon;
    }

    /// <summary>
    /// Only the two arrow names move nowMark; any other caller just refreshes the sprites.
    /// SPSelectMark, and GOMark through SetMarkSelect, both show the icon of row nowMark.
    /// </summary>
    void ClickMarkBtn(GameObject go)
    {
        if (go.name == "GOMarkPrevBtn") nowMark--;
        else if (go.name == "GOMarkNextBtn") nowMark++;
        var Sound = go.GetComponent<EFUISoundPlay>();
        if (Sound != null)
        {
            Sound.OnApply();
        }
        nodes["SPSelectMark"].Sprite.spriteName = Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowMark].Icon;
        SetMarkSelect();
    }

    /// <summary>
    /// Walks the GuildIcon rows in enumeration order and stops at the first one with an empty
    /// BGColor. Each earlier row paints the next child of GOBgColorGrp, so the group needs at least
    /// that many children. Each child is renamed to its row ID for ClickBgColor, and its Check
    /// shows only for nowBg.
    /// </summary>
    void SetBgColor()
    {
        Transform GOBgColorGrp = nodes["GOBgColorGrp"].transform;
        Transform Create = GOBgColorGrp.GetChild(0);
        var Enum = Singleton<Table.Manager>.Inst.Reader.GuildIcon.GetEnumerator();
        int i = 0;
        while(Enum.MoveNext())
        {
            var cur = Enum.Current.Value;
            if (cur.BGColor == string.Empty) break;

            Transform obj = GOBgColorGrp.GetChild(i++);

            obj.Find("Bg").GetComponent<UISprite>().color = (Color)Global.Manager.UI.Util.ConvertColorHex(cur.BGColor);
            if (cur.ID == nowBg) obj.Find("Check").gameObject.SetActive(true);
            else obj.Find("Check").gameObject.SetActive(false);
            UIEventListener.Get(obj.gameObject).onClick = ClickBgColor;
            obj.name = cur.ID.ToString();
        }
        // The enumerator is disposed by hand because the loop calls MoveNext directly instead of
        // using foreach.
        Enum.Dispose();
        // Re-lays out the grid after the swatches are updated; the flag background is then tinted
        // with nowBg's colour.
        GOBgColorGrp.GetComponent<UIGrid>().Reposition();
        nodes["GOFlagBg"].Sprite.color = (Color)Global.Manager.UI.Util.ConvertColorHex(Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowBg].BGColor);
    }

    /// <summary>
    /// Clears every Check in the group before marking the clicked swatch, so only one stays
    /// checked. Example: a swatch that SetBgColor named "3" sets nowBg to 3.
    /// </summary>
    void ClickBgColor(GameObject go)
    {
        Transform GOBgColorGrp = nodes["GOBgColorGrp"].transform;
        for (int i = 0, imax = GOBgColorGrp.childCount; i < imax; i++)
            GOBgColorGrp.GetChild(i).Find("Check").gameObject.SetActive(false);
        go.transform.Find("Check").gameObject.SetActive(true);

        nowBg = System.Convert.ToInt32(go.name);
        nodes["GOFlagBg"].Sprite.color = (Color)Global.Manager.UI.Util.ConvertColorHex(Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowBg].BGColor);
    }

    /// <summary>
    /// Same pattern as SetBgColor, but uses IconColor, nowColor and ClicMarkColor, and tints GOMark
    /// instead of the flag.
    /// </summary>
    void SetMarkColor()
    {
        Transform GOMarkColorGrp = nodes["GOMarkColorGrp"].transform;
        var Enum = Singleton<Table.Manager>.Inst.Reader.GuildIcon.GetEnumerator();
        int i = 0;
        while (Enum.MoveNext())
        {
            var cur = Enum.Current.Value;
            if (cur.IconColor == string.Empty) break;

            Transform obj = GOMarkColorGrp.GetChild(i++);

            obj.Find("Bg").GetComponent<UISprite>().color = (Color)Global.Manager.UI.Util.ConvertColorHex(cur.IconColor);
            if (cur.ID == nowColor) obj.Find("Check").gameObject.SetActive(true);
            else obj.Find("Check").gameObject.SetActive(false);
            UIEventListener.Get(obj.gameObject).onClick = ClicMarkColor;
            obj.name = cur.ID.ToString();
        }
        Enum.Dispose();
        GOMarkColorGrp.GetComponent<UIGrid>().Reposition();
        nodes["GOMark"].Sprite.color = (Color)Global.Manager.UI.Util.ConvertColorHex(Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowColor].IconColor);
    }

    /// <summary>
    /// Mirrors ClickBgColor: the swatch name, set to a row ID in SetMarkColor, is parsed into
    /// nowColor.
    /// </summary>
    void ClicMarkColor(GameObject go)
    {
        Transform GOMarkColorGrp = nodes["GOMarkColorGrp"].transform;
        for (int i = 0, imax = GOMarkColorGrp.childCount; i < imax; i++)
            GOMarkColorGrp.GetChild(i).Find("Check").gameObject.SetActive(false);
        go.transform.Find("Check").gameObject.SetActive(true);

        nowColor = System.Convert.ToInt32(go.name);
        nodes["GOMark"].Sprite.color = (Color)Global.Manager.UI.Util.ConvertColorHex(Singleton<Table.Manager>.Inst.Reader.GuildIcon[nowColor].IconColor);
    }

    /// <summary>
    /// Counts the characters of the notice input; 12 characters gives "12 / 150" followed by the
    /// UI_ETC_239 text.
    /// </summary>
    void OnChange()
    {
        CountLabel.text = ContextInput.value.Length.ToString() + " / 150" + Global.Manager.UI.Util.UIText("UI_ETC_239");
    }

    /// <summary>
    /// Resets the name label to white, undoing the yellow warning colour from CheckNickName once
    /// the user types.
    /// </summary>
    void OnNameChange()
    {
        nodes["LBGuildName"].Label.color = new Color32(255, 255, 255, 255);
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }


    /// <summary>
    /// The create button is live only when the diamond balance, compared as a BigInteger, reaches
    /// the Guild_Settle_Price constant. Example: a price of 500 with 300 diamonds shows the cover
    /// and clears the handler.
    /// </summary>
    void SetCreateBtn()
    {
        nodes["GOEditBtn"].GameObject.SetActive(false);
        nodes["GOCreateBtn"].GameObject.SetActive(true);
        nodes["GOCreateCost"].Label.text = Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Settle_Price"].Value.ToString();
        if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value >= (BigInteger)Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Settle_Price"].Value)
        {
            nodes["GOCreateBtnCover"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GOCreateBtn"].GameObject).onClick = ClickCreateBtn;
        }
        else
        {
            nodes["GOCreateBtnCover"].GameObject.SetActive(true);
            UIEventListener.Get(nodes["GOCreateBtn"].GameObject).onClick = null;
        }
    }

    /// <summary>
    /// Validation runs first, and the click sound plays only when the name passes. The request
    /// carries the current selector fields plus the typed name and notice.
    /// </summary>
    void ClickCreateBtn(GameObject go)
    {
        string name = nodes["GOGuildNameInput"].transform.GetComponent<UIInput>().value;
        string context = nodes["GOContextInput"].transform.GetComponent<UIInput>().value;

        if (CheckNickName(name)) return;

        App.Net.GuildOpen.Req pAck = new App.Net.GuildOpen.Req();
        pAck.emblem = new App.Net.Guild.Emblem();
        pAck.emblem.bg = nowBg;
        pAck.emblem.color = nowColor;
        pAck.emblem.mark = nowMark;
        pAck.joinType = nowJoinType;
        pAck.minLv = nowMinLv;
        pAck.name = name;
        pAck.notice = context;

        go.GetComponent<EFUISoundPlay>().OnApply();
        Global.Data.Guild.OpenReq(pAck, RecvCreateGuild);
    }

    /// <summary>
    /// Returns true when the name is rejected: it has fewer than 2 characters, or CheckSpecialText
    /// flags it. Either way, a yellow warning replaces LBGuildName's text. Example: "A" has length
    /// 1 and is rejected.
    /// </summary>
    bool CheckNickName(string name)
    {
        if (name.Length < 2)
        {
            nodes["LBGuildName"].Label.color = new Color32(255, 255, 0, 255);
            nodes["LBGuildName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_066");
            return true;
        }

        if (Global.Manager.UI.Util.CheckSpecialText(name))
        {
            nodes["LBGuildName"].Label.color = new Color32(255, 255, 0, 255);
            nodes["LBGuildName"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_136"); //특수문자
            return true;
        }
        return false;
    }

    /// <summary>
    /// On success the chat is reset, and a follow-up is registered as a tween-finish action before
    /// EndPanel. The follow-up shows a connecting panel and requests GuildInfoGet; on reply it
    /// closes the connecting panel and opens the guild panel with the decoded data.
    /// </summary>
    void RecvCreateGuild(System.Exception error, App.Net.AckBase pAck)
    {
        try
        {
            if (null != error)
                throw error;

            Global.Manager.UI.Panel.ResetChating(false);
            AddAniTweenFinishEvent(
                new System.Action(() =>
                {
                    Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
                    Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.GuildInfoGet.Req(),
                    new App.Net.OnNetRecv((string result, string reply, App.Net.ReqBase reqbase) =>
                    {
                        GameObject ui = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
                        ui.GetComponent<SubBasePanel>().EndPanel();
                        // Any result other than "success" is shown in a popup, with the result
                        // string used as a UI text key.
                        if (result != "success")
                        {
                            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
                                Global.Manager.UI.Util.UIText("UI_ETC_140"),
                                Global.Manager.UI.Util.UIText(result));
                            return;
                        }
                        App.Net.GuildInfoGet.Ack data = NJson.Decode<App.Net.GuildInfoGet.Ack>(reply);
                        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GUILD_PANEL, data);
                    }));
                }));

            EndPanel();
        }
        catch (System.Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
            Global.Manager.UI.Util.UIText("UI_ETC_140"),
            Global.Manager.UI.Util.UIText(e.Message));
        }
    }

    /// <summary>
    /// Unlike create, the edit request has no name, no validation and no click sound; the notice is
    /// read from LBGuildInfo's label.
    /// </summary>
    void ClickEditBtn(GameObject go)
    {
        App.Net.GuildInfoEdit.Req pAck = new App.Net.GuildInfoEdit.Req();
        pAck.emblem = new App.Net.Guild.Emblem();
        pAck.emblem.bg = nowBg;
        pAck.emblem.color = nowColor;
        pAck.emblem.mark = nowMark;
        pAck.joinType = nowJoinType;
        pAck.minLv = nowMinLv;
        pAck.notice = nodes["LBGuildInfo"].Label.text;

        Global.Data.Guild.EditInfo(pAck, RecvEditGuild);
    }

    /// <summary>
    /// The guild panel's title is refreshed only when that panel is active. On success this panel
    /// closes either way, and errors are shown the same way as in RecvCreateGuild.
    /// </summary>
    void RecvEditGuild(System.Exception error, App.Net.AckBase pAck)
    {
        try
        {
            if (null != error)
                throw error;

            if (Global.Manager.UI.Panel.IsActive(App.Enum.UI_PANEL.GUILD_PANEL))
            {
                GameObject guiui = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.GUILD_PANEL);
                TSBasePanel guibase = guiui.GetComponent<GuildPanel>();
                (guibase as GuildPanel).SetGulidTitle();
            }


            EndPanel();
        }
        catch (System.Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
            Global.Manager.UI.Util.UIText("UI_ETC_140"),
            Global.Manager.UI.Util.UIText(e.Message));
        }
    }
}
