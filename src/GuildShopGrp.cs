/*
 * Drives the guild shop section of a guild panel. It switches between three tab pages (master
 * shop, golden bell shop and gift shop), fetches shop info and guild gold from the server, and
 * refreshes the displayed assets. Init must run first, because it builds the node lookup and the
 * child lists that every other method indexes into. It then shows the current tab, wires the tab
 * buttons and decides from the guild season state whether the golden bell tab is visible. The shop
 * info reply chains into a guild gold request, and a successful gold reply updates the stored
 * gold, the parent panel's assets and the master list. A coroutine repeats the gold request every
 * 60 seconds until the parent panel's end event removes it.
 */
using App.Enum;
using UnityEngine;
using Table;
using System.Collections;
using App.Net;
using System;
using System.Collections.Generic;

public class GuildShopGrp
{
    /// <summary>
    /// Root object passed to the constructor; its children are looked up by name into nodes on the
    /// first Init.
    /// </summary>
    private GameObject gameobject;
    Dictionary<string, App.UI.UnityNode> nodes;

    private GuildPanel parentPanel;

    private GuildShopGoldenBellList goldenbellList;
    private GuildShopMasterList guildShopMasterList;
    private GuildShopGiftList giftShopList;

    /// <summary>
    /// True only while the guild season state is CALCULATING; it controls whether the golden bell
    /// tab button is shown.
    /// </summary>
    private bool isMimcJoin = false;

    public enum ShopTab
    {
        None,
        Master,
        GoldenBell,
        GiftShop,
    }

    /// <summary>
    /// Stays None until the first Init sets it to Master; later Init calls reuse whichever tab was
    /// last shown.
    /// </summary>
    private ShopTab nowShopTab = ShopTab.None;

    public ShopTab NowTab { get { return nowShopTab; } }

    public GuildShopGrp(GameObject gameObject)
    {
        gameobject = gameObject;
    }

    public void Init(GuildPanel guildPanel)
    {
        parentPanel = guildPanel;

        // Only the first call builds the lookup and the page lists, so repeated Init calls keep
        // the same list objects and the current tab.
        if(nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(gameobject.transform);

            guildShopMasterList = new GuildShopMasterList(nodes["GOMasterShop"].GameObject);
            goldenbellList = new GuildShopGoldenBellList(nodes["GOGoldenBellShop"].GameObject);
            // Unlike the other two pages, the gift shop is a component on its node, so it is shown
            // and hidden through its own gameObject.
            giftShopList = nodes["GOGuildBonusShop"].GameObject.GetComponent<GuildShopGiftList>();
            nowShopTab = ShopTab.Master;
        }
         
        // Hides every page so that SetTab can turn exactly one back on.
        HideObject();
        SetTab(nowShopTab);
        SetClickEvent();
        GuildMimicJoin();
        // Registered under the name "GuildShop_Timer", which EndPanelEvent uses to delete it.
        Global.Manager.UI.Panel.CoroutineManager.Add("GuildShop_Timer", this.GuildShopTimer());
        // When the parent panel ends, EndPanelEvent stops the timer and removes this handler.
        parentPanel.OnEndPanelEvt += EndPanelEvent;
    }

    /// <summary>
    /// Loops until removed from the coroutine manager. The first refresh comes 60 seconds after
    /// start, not immediately, and exceptions from the gold request are logged without ending the
    /// loop.
    /// </summary>
    IEnumerator GuildShopTimer()
    {
        while (true)
        {
            yield return new WaitForSeconds(60);
            try
            {
                GetGuildGold();
            }
            catch (Exception e)
            {
                Core.Utils.AppLogger.OnException(e, false);
            }
        }
    }

    /// <summary>
    /// Both branches update the golden bell tab and request shop info. They differ only in the
    /// flag: true when the season state is CALCULATING, false otherwise.
    /// </summary>
    private void GuildMimicJoin()
    {
        if (Global.Data.Guild.GetSeasonState() != GUILD_SEASON_STATE.CALCULATING)
        {
            isMimcJoin = false;
            SetGoldenBellTab();
            GetGuildShopInfo();
            return;
        }
        isMimcJoin = true;
        SetGoldenBellTab();
        GetGuildShopInfo();
    }

    public void GetGuildShopInfo()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
        // The reply arrives in OnRecvGuildShopInfoGet, which closes the connecting panel shown
        // here.
        Core.Utils.Singleton<ApiTrans>.Inst.Push(new GuildShopInfo.Req(), OnRecvGuildShopInfoGet);
    }

    private void OnRecvGuildShopInfoGet(string result, string reply, ReqBase reqBase)
    {
        try
        {
            // Closes the connecting panel before the result is checked, so it goes away on failure
            // as well as success.
            var panel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
            panel.GetComponent<SubBasePanel>().EndPanel();
            if (result != "success")
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                return;
            }

            GuildShopInfo.Ack reqAck_;
            reqAck_ = Core.Utils.NJson.Decode<GuildShopInfo.Ack>(reply);

            // A reply without shops leaves the stored shop info unchanged but still goes on to
            // request guild gold.
            if(reqAck_.shops == null)
            {
                GetGuildGold();
                return;
            }
            Global.Data.Guild.SetGuildShopInfo(reqAck_.shops);
            GetGuildGold();
        }
        catch (Exception e)
        {
            // Decode errors and errors thrown by later steps are shown as a popup containing the
            // exception text.
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.ToString()));
        }
    }

    private void GetGuildGold()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
        // Called after shop info arrives and by the timer; each call shows a connecting panel that
        // OnRecvGetGuildGold closes.
        Core.Utils.Singleton<ApiTrans>.Inst.Push(new GuildGoldGet.Req(), OnRecvGetGuildGold);
    }

    private void OnRecvGetGuildGold(string result, string reply, ReqBase reqBase)
    {
        try
        {
            var panel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
            panel.GetComponent<SubBasePanel>().EndPanel();

            // A failed gold request is dropped without a popup, leaving the last stored gold in
            // place.
            if (result != "success")
            {
                return;
            }

            GuildGoldGet.Ack reqAck_;
            reqAck_ = Core.Utils.NJson.Decode<GuildGoldGet.Ack>(reply);
            // The gold amount is stored as a string before the assets and the master list items
            // are redrawn.
            Global.Data.Guild.GuildGold.SetCost(reqAck_.golds.ToString());
            SetAsset();
            // Relies on the master list having been initialised, which the first Init guarantees
            // by opening the Master tab.
            guildShopMasterList.RefreshMastShopList();
        }
        catch (Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.ToString()));
        }
    }

    public void SetAsset()
    {
        parentPanel.SetAsset();
    }

    public void SetActive(bool isActive)
    {
        gameobject.SetActive(isActive);
    }

    private void HideObject()
    {
        nodes["GOMasterShop"].GameObject.SetActive(false);
        nodes["GOGoldenBellShop"].GameObject.SetActive(false);
        giftShopList.gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps button indices 0, 1 and 2 to Master, GoldenBell and GiftShop; any other value is
    /// ignored.
    /// </summary>
    public void MoveTab(int tab)
    {
        switch (tab)
        {
            case 0:
                SetTab(ShopTab.Master);
                break;
            case 1:
                SetTab(ShopTab.GoldenBell);
                break;
            case 2:
                SetTab(ShopTab.GiftShop);
                break;
        }
    }

    private void SetTab(ShopTab tab)
    {
        // Outside the CALCULATING season state, a golden bell request hides that tab button and
        // falls back to Master. For example, MoveTab(1) in another state shows the master page.
        if (tab == ShopTab.GoldenBell && Global.Data.Guild.GetSeasonState() != GUILD_SEASON_STATE.CALCULATING)
        {
            isMimcJoin = false;
            SetGoldenBellTab();
            tab = ShopTab.Master;
        }

        nowShopTab = tab;

        // Each case highlights one tab button, dims the other two, shows only its own page and
        // re-initialises that page's list.
        switch (tab)
        {
            case ShopTab.Master:
                AvtiveSelectBtn(nodes["GOMasterTab"].GameObject);
                InAvtiveSelectBtn(nodes["GOGoldenBellTab"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildBonusTab"].GameObject);
                nodes["GOMasterShop"].GameObject.SetActive(true);
                nodes["GOGoldenBellShop"].GameObject.SetActive(false);
                giftShopList.gameObject.SetActive(false);
                guildShopMasterList.Init(this);
                break;
            case ShopTab.GoldenBell:
                AvtiveSelectBtn(nodes["GOGoldenBellTab"].GameObject);
                InAvtiveSelectBtn(nodes["GOMasterTab"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildBonusTab"].GameObject);
                nodes["GOMasterShop"].GameObject.SetActive(false);
                nodes["GOGoldenBellShop"].GameObject.SetActive(true);
                giftShopList.gameObject.SetActive(false);
                goldenbellList.Init();
                break;
            case ShopTab.GiftShop:
                AvtiveSelectBtn(nodes["GOGuildBonusTab"].GameObject);
                InAvtiveSelectBtn(nodes["GOMasterTab"].GameObject);
                InAvtiveSelectBtn(nodes["GOGoldenBellTab"].GameObject);
                nodes["GOMasterShop"].GameObject.SetActive(false);
                nodes["GOGoldenBellShop"].GameObject.SetActive(false);
                giftShopList.gameObject.SetActive(true);
                giftShopList.Init();
                break;
        }

        // The tab buttons share a parent UIGrid, which is re-laid out after the golden bell button
        // may have been shown or hidden.
        nodes["GOMasterTab"].GameObject.transform.parent.GetComponent<UIGrid>().Reposition();
        parentPanel.SetAsset();
    }

    private void SetGoldenBellTab()
    {
        if (isMimcJoin == true)
        {
            nodes["GOGoldenBellTab"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOGoldenBellTab"].GameObject.SetActive(false);
        }
    }

    private void SetClickEvent()
    {
        // Existing handlers are cleared first so repeated Init calls don't stack duplicate click
        // handlers.
        nodes["GOMasterTab"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOMasterTab"].GameObject.GetComponent<UIButton>().onClick, () =>
        {
            OnClickTab(ShopTab.Master);
        });

        nodes["GOGoldenBellTab"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOGoldenBellTab"].GameObject.GetComponent<UIButton>().onClick, () =>
        {
            OnClickTab(ShopTab.GoldenBell);
        });

        nodes["GOGuildBonusTab"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOGuildBonusTab"].GameObject.GetComponent<UIButton>().onClick, () =>
        {
            OnClickTab(ShopTab.GiftShop);
        });
    }

    private void OnClickTab(ShopTab tab)
    {
        // Clicking the tab already shown does nothing, so its page list is not re-initialised.
        if (nowShopTab == tab)
            return;
        SetTab(tab);
    }

    /// <summary>
    /// Expects each tab button to have a child named Effect and a BgGrp child holding Bg and InBg
    /// sprites; a missing child throws. Shows the effect and applies the selected colours.
    /// </summary>
    private void AvtiveSelectBtn(GameObject go)
    {
        GameObject effect = go.transform.Find("Effect").gameObject;
        UISprite tabbg = go.transform.Find("BgGrp").Find("Bg").GetComponent<UISprite>();
        UISprite inbg = go.transform.Find("BgGrp").Find("InBg").GetComponent<UISprite>();

        effect.SetActive(true);
        tabbg.color = new Color32(139, 239, 255, 255);
        inbg.color = new Color32(93, 148, 206, 255);
    }

    /// <summary>
    /// Uses the same child structure as AvtiveSelectBtn but hides the effect and applies the
    /// unselected colours.
    /// </summary>
    private void InAvtiveSelectBtn(GameObject go)
    {
        GameObject effect = go.transform.Find("Effect").gameObject;
        UISprite tabbg = go.transform.Find("BgGrp").Find("Bg").GetComponent<UISprite>();
        UISprite inbg = go.transform.Find("BgGrp").Find("InBg").GetComponent<UISprite>();

        effect.SetActive(false);
        tabbg.color = new Color32(55, 101, 149, 255);
        inbg.color = new Color32(75, 129, 186, 255);
    }

    public void EndPanelEvent()
    {
        Global.Manager.UI.Panel.CoroutineManager.Del("GuildShop_Timer");
        parentPanel.OnEndPanelEvt -= EndPanelEvent;
    }

    public void RefreshGuildShopGiftList()
    {
        // giftShopList is only set by the first Init; before that, the call does nothing.
        if (null != giftShopList)
        {
            giftShopList.Refresh();
        }
    }
}
