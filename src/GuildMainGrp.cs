/*
 * Drives the guild main screen: a tab strip that swaps between guild info, rank and gift
 * subgroups, plus a guild chat list with a filter toggle and a message button. Init must run
 * before any other call; the first time, it caches the child node map and creates the three
 * subgroups under "GOChildGrp", then on every call it stores the ack, rewires handlers, rebuilds
 * chat and shows the starting tab. Chat flows from the shared guild chat data into pList, then
 * into a pool of 35 recycled item objects that the wrap content repaints through
 * ChatOnInitializeItem. refreshChat and lastMid let ChatSortList skip layout when nothing new
 * arrived.
 */
using App.Enum;
using App.Net;
using App.UI;
using static App.UI.GuildChat;
using Core.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildMainGrp
{
    private GameObject gameObject;
    /// <summary>
    /// Filled once on the first Init and keyed by child name; every later lookup throws
    /// KeyNotFoundException if the prefab lacks that name.
    /// </summary>
    private Dictionary<string, UnityNode> nodes;

    private GuildPanel parentPanel;

    public GuildInfoGrp guildInfoGrp = null;
    public GuildRankGrp guildRankGrp = null;

    private GuildMainTab nowTab;

    private GuildGiftGrp guildGiftGrp;

    /// <summary>
    /// Replaced on each Init and handed to guildInfoGrp.Init every time the info tab is shown.
    /// </summary>
    private GuildInfoGet.Ack guildInfoAck;

    /// <summary>
    /// Set true by each Init and cleared after the rank tab is first shown, so the rank group gets
    /// true at most once per Init.
    /// </summary>
    private bool refreshRankInfo;

    /// <summary>
    /// When true, chat messages whose info.type is 15 are dropped from pList; it is reset only on
    /// the first Init, so the choice survives later Init calls.
    /// </summary>
    private bool guildChatFiltering;
    /// <summary>
    /// Forces ChatSortList to lay the list out even when the newest message is unchanged.
    /// </summary>
    private bool refreshChat;

    public enum GuildMainTab
    {
        None = 0,
        GuildInfo,
        RankInfo,
        Gift,
    }

    public GuildMainGrp(GameObject guildMainGrp)
    {
        gameObject = guildMainGrp;
    }

    public GuildMainTab NowTab { get { return nowTab; } }

    /// <summary>
    /// Safe to call again: node lookup and subgroup creation happen only when their fields are
    /// still null. The ack is stored before SetTab because the info tab reads it, and
    /// ChatListFiltering runs before ChatSetList because filling the pool reads pList.
    /// </summary>
    public void Init(GuildPanel parentPanel, GuildInfoGet.Ack data, GuildMainTab initialTab)
    {
        this.parentPanel = parentPanel;
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
            guildChatFiltering = false;
            refreshChat = true;
        }

        if (initialTab == GuildMainTab.None)
            nowTab = GuildMainTab.GuildInfo;
        else
            nowTab = initialTab;

        if (guildInfoGrp == null)
        {
            GameObject pref = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildInfoGrp", true);
            guildInfoGrp = new GuildInfoGrp(pref);
            pref.transform.SetParent(nodes["GOChildGrp"].GameObject.transform);
            pref.transform.localPosition = Vector3.zero;
            pref.transform.localScale = Vector3.one;
            pref.SetActive(false);
        }
        if (guildRankGrp == null)
        {
            GameObject pref = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildRankGrp", true);
            guildRankGrp = new GuildRankGrp(pref);
            pref.transform.SetParent(nodes["GOChildGrp"].GameObject.transform);
            pref.transform.localPosition = Vector3.zero;
            pref.transform.localScale = Vector3.one;
            pref.SetActive(false);
        }
        if (null == guildGiftGrp)
        {
            GameObject pref = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildBonusGrp", true);
            pref.transform.SetParent(nodes["GOChildGrp"].GameObject.transform);
            pref.transform.localPosition = Vector3.zero;
            pref.transform.localScale = Vector3.one;
            pref.SetActive(false);
            // Unlike the other two groups, the gift group is a component on the prefab rather than
            // a wrapper built around it.
            guildGiftGrp = pref.GetComponent<GuildGiftGrp>();
        }
        refreshRankInfo = true;
        this.guildInfoAck = data;
        SetClickEvent();
        SetFilter();
        ChatListFiltering();
        ChatSetList();
        SetMsgBtn();
        SetTab(nowTab);
    }

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Maps 0, 1 and 2 to GuildInfo, RankInfo and Gift; any other value, such as 3 or -1, leaves
    /// None and returns without change. Unlike the click handlers, choosing the current tab here
    /// still re-runs SetTab.
    /// </summary>
    public void MoveTab(int tab)
    {
        GuildMainTab _tab = GuildMainTab.None;
        switch (tab)
        {
            case 0:
                _tab = GuildMainTab.GuildInfo;
                break;
            case 1:
                _tab = GuildMainTab.RankInfo;
                break;
            case 2:
                _tab = GuildMainTab.Gift;
                break;
        }

        if (_tab == GuildMainTab.None)
            return;
        SetTab(_tab);
    }


    /// <summary>
    /// Shows one group, hides the other two, re-initialises the shown group every time and
    /// highlights its button; parentPanel.SetAsset runs after every switch.
    /// </summary>
    private void SetTab(GuildMainTab tab)
    {
        nowTab = tab;
        switch (tab)
        {
            case GuildMainTab.GuildInfo:
                guildInfoGrp.Visible(true);
                guildRankGrp.Visible(false);
                guildGiftGrp.Visible(false);
                guildInfoGrp.Init(parentPanel, guildInfoAck);
                AvtiveSelectBtn(nodes["GOGuildInfoBtn"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildRankBtn"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildBonusBtn"].GameObject);
                break;
            case GuildMainTab.RankInfo:
                guildRankGrp.Visible(true);
                guildInfoGrp.Visible(false);
                guildGiftGrp.Visible(false);
                // The first rank showing after an Init passes true; later showings pass false
                // until the next Init.
                guildRankGrp.Init(parentPanel, refreshRankInfo);
                refreshRankInfo = false;
                AvtiveSelectBtn(nodes["GOGuildRankBtn"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildInfoBtn"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildBonusBtn"].GameObject);
                break;
            case GuildMainTab.Gift:
                guildInfoGrp.Visible(false);
                guildRankGrp.Visible(false);
                guildGiftGrp.Visible(true);
                guildGiftGrp.Init();
                AvtiveSelectBtn(nodes["GOGuildBonusBtn"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildInfoBtn"].GameObject);
                InAvtiveSelectBtn(nodes["GOGuildRankBtn"].GameObject);
                break;
        }
        parentPanel.SetAsset();
    }

    /// <summary>
    /// Each handler list is cleared before adding, so repeated Init calls do not stack duplicate
    /// handlers.
    /// </summary>
    private void SetClickEvent()
    {
        nodes["GOGuildInfoBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOGuildInfoBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickGuildInfoTab);
        nodes["GOGuildRankBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOGuildRankBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickGuildRankTab);
        nodes["GOGuildBonusBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOGuildBonusBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickGuildGiftTab);
        nodes["GOGuildChatInput"].GameObject.GetComponent<UIInput>().onSubmit.Clear();
        EventDelegate.Add(nodes["GOGuildChatInput"].GameObject.GetComponent<UIInput>().onSubmit, SendChatEnter);
        nodes["GOChatFilterGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOChatFilterGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickFilter);
    }

    /// <summary>
    /// Expects children named "Effect", "BgGrp/Bg" and "BgGrp/InBg"; a missing child makes Find
    /// return null and the next access throw.
    /// </summary>
    private void AvtiveSelectBtn(GameObject go)
    {
        GameObject effect = go.transform.Find("Effect").gameObject;
        UISprite bg = go.transform.Find("BgGrp").Find("Bg").GetComponent<UISprite>();
        UISprite inbg = go.transform.Find("BgGrp").Find("InBg").GetComponent<UISprite>();

        effect.SetActive(true);
        bg.color = new Color32(139, 239, 255, 255);
        inbg.color = new Color32(93, 148, 206, 255);
    }

    private void InAvtiveSelectBtn(GameObject go)
    {
        GameObject effect = go.transform.Find("Effect").gameObject;
        UISprite bg = go.transform.Find("BgGrp").Find("Bg").GetComponent<UISprite>();
        UISprite inbg = go.transform.Find("BgGrp").Find("InBg").GetComponent<UISprite>();

        effect.SetActive(false);
        bg.color = new Color32(55, 101, 149, 255);
        inbg.color = new Color32(75, 129, 186, 255);
    }

    #region Event
    /// <summary>
    /// Returning early keeps a click on the open tab from re-initialising its group.
    /// </summary>
    private void OnClickGuildInfoTab()
    {
        if (nowTab == GuildMainTab.GuildInfo)
            return;
        SetTab(GuildMainTab.GuildInfo);
    }

    private void OnClickGuildRankTab()
    {
        if (nowTab == GuildMainTab.RankInfo)
            return;
        SetTab(GuildMainTab.RankInfo);
    }

    private void OnClickGuildGiftTab()
    {
        if (nowTab == GuildMainTab.Gift)
            return;
        SetTab(GuildMainTab.Gift);
    }

    #endregion

    /// <summary>
    /// Rebuilds pList from the shared data, but ChatSortList only redraws if the first message id
    /// changed or refreshChat is set.
    /// </summary>
    public void RefreshChatList()
    {
        ChatListFiltering();
        ChatSortList();
    }

    #region Chat
    private ChatList pList;

    /// <summary>
    /// pList is cleared and refilled on every call, keeping source order. For example, 5 messages
    /// with two of type 15 give 5 entries unfiltered and 3 filtered.
    /// </summary>
    private void ChatListFiltering()
    {
        if (pList == null)
        {
            pList = new ChatList();
        }

        if (!guildChatFiltering)
        {
            pList.Clear();

            for (int i = 0; i < Global.Manager.UI.Data.GuildChat.chatList.Count; i++)
            {
                pList.Add(Global.Manager.UI.Data.GuildChat.chatList[i]);
            }
        }
        else
        {
            pList.Clear();
            ChatList list = Global.Manager.UI.Data.GuildChat.chatList;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].info.type == 15)
                    continue;

                pList.Add(list[i]);
            }
        }

    }

    /// <summary>
    /// Holds the mid of pList[0] at the last layout, used by ChatSortList to detect new messages.
    /// </summary>
    public string lastMid = string.Empty;
    public int nowChatCnt;

    private GameObject chatGrid;
    public EFUIWrapContent chatWrap;
    List<GameObject> chatPrefabPool;

    private void ChatSetList()
    {
        if (chatWrap == null)
        {
            chatGrid = nodes["GOChatItemGrid"].GameObject;
            chatWrap = chatGrid.GetComponent<EFUIWrapContent>();
            chatPrefabPool = new List<GameObject>();
        }

        // The 35 items are created only while the pool is empty. With 10 messages, 10 are
        // initialised and shown and 25 are hidden; later calls reuse the pool unchanged.
        if (chatPrefabPool.Count < 1)
        {
            for (int i = 0; i < 35; i++)
            {
                if (pList.Count > i)
                {
                    ChatAllcateIcon(pList[i]);
                }
                else
                {
                    ChatAllcateIcon(null);
                }
            }
        }

        chatWrap.onInitializeItem = ChatOnInitializeItem;
        ChatSortList();
    }

    /// <summary>
    /// Loads one item under chatGrid and adds it to the pool; a null item yields a hidden
    /// placeholder. Type 2 items get a click that calls OpenJoinReqPanel on the item, bound by
    /// method name.
    /// </summary>
    private void ChatAllcateIcon(Item item)
    {
        GameObject go;
        var itemPrefab = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildChatItem", true);
        go = itemPrefab;
        Global.Manager.UI.Util.SetChild(chatGrid, go);
        GuildChatItem itemBase = go.GetComponent<GuildChatItem>();
        UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
        if (item != null)
        {
            itemBase.Init(item);
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }

        if (item != null && item.info.type == 2)
        {
            EventDelegate del = new EventDelegate();
            del.Set(go.GetComponent<GuildChatItem>(), "OpenJoinReqPanel");
            trigger.onClick.Add(del);
        }

        chatPrefabPool.Add(go);
    }

    /// <summary>
    /// Called by the wrap content when it repositions an item. realIndex may be negative, so its
    /// absolute value indexes pList: realIndex -3 reads pList[3]; indexes at or past the count hide
    /// the object.
    /// </summary>
    private void ChatOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (pList.Count > Mathf.Abs(realIndex))
        {
            Item item = pList[Mathf.Abs(realIndex)];
            GuildChatItem itemBase = go.GetComponent<GuildChatItem>();
            itemBase.Init(item);
            go.SetActive(true);

            UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
            // Recycled objects may carry the join-request click from a previous type 2 message, so
            // the trigger is cleared before the optional re-add.
            trigger.onClick.Clear();
            if (item.info.type == 2)
            {
                EventDelegate del = new EventDelegate();
                del.Set(go.GetComponent<GuildChatItem>(), "OpenJoinReqPanel");
                trigger.onClick.Add(del);
            }
        }
        else
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Layout is skipped only when refreshChat is false, the list is non-empty and its first mid
    /// equals lastMid; an empty list is always laid out.
    /// </summary>
    private void ChatSortList()
    {
        int nowCnt = pList.Count;

        //채팅 리스트가 갱신되야하거나 채팅리스트에 추가된게 있을 경우에만 갱신한다.
        if (!refreshChat && nowCnt > 0 && lastMid == pList[0].info.mid)
            return;

        // Sets the wrap range to the message count, then resets clipping and re-sorts so visible
        // items are refilled through ChatOnInitializeItem.
        chatWrap.SetMinMaxIndex(pList.Count);
        chatWrap.ResetClipping();
        chatWrap.SortBasedOnScrollMovement();
        nowChatCnt = nowCnt;

        if (nowCnt > 0)
        {
            lastMid = pList[0].info.mid;
        }
        refreshChat = false;
    }

    /// <summary>
    /// Finds the joins entry whose uuid matches the user's GuildUUID; grade below 4 shows the
    /// button and binds the click, otherwise it is hidden and unbound. Any exception is logged and
    /// leaves the button as it was.
    /// </summary>
    private void SetMsgBtn()
    {
        try
        {
            var member = Global.Data.Guild.Data.joins.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
            if (member.grade < 4)
            {
                nodes["GOMsgBtn"].GameObject.SetActive(true);
                // Assigning onClick replaces any earlier listener rather than adding one.
                UIEventListener.Get(nodes["GOMsgBtn"].GameObject).onClick = ClickMsgBtn;
            }
            else
            {
                nodes["GOMsgBtn"].GameObject.SetActive(false);
                UIEventListener.Get(nodes["GOMsgBtn"].GameObject).onClick = null;
            }
        }
        catch (Exception e)
        {
            AppLogger.Error("GuildPanel.SetMsgBtn : {0}", e.Message);
        }
    }

    private void ClickMsgBtn(GameObject go)
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_MSG_PANEL);
    }

    /// <summary>
    /// 채팅 Input에서 엔터키 눌렀을때 호출됨
    /// </summary>
    public void SendChatEnter()
    {
        // Reads the label's text; an empty string returns without sending or clearing the input.
        string text = nodes["LBGuildChat"].Label.text;

        if (text.Length < 1)
            return;

        Global.Data.Guild.SendChat(text);

        nodes["GOGuildChatInput"].transform.GetComponent<UIInput>().value = string.Empty;
    }

    private void SetFilter()
    {
        if (guildChatFiltering)
        {
            nodes["GOCheckOn"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOCheckOn"].GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Setting refreshChat makes ChatSortList relayout even when the first mid is unchanged;
    /// ChatSetList finds the pool already filled and only rebinds and re-sorts.
    /// </summary>
    private void OnClickFilter()
    {
        guildChatFiltering = !guildChatFiltering;
        refreshChat = true;
        SetFilter();
        ChatListFiltering();
        ChatSetList();
    }
    #endregion
}
