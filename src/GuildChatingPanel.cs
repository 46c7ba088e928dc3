/*
 * GuildChatingPanel is a slide-out guild side panel. A user without a guild sees a join/create
 * prompt; a member sees candy counts, a message button and the chat list. Init builds nodes, mimic
 * animations and handlers once, then refreshes the view, filtered list, rows, screen layout and
 * filter checkbox on every call. Chat items are copied from the shared GuildChat.chatList into
 * pList, without DONATION_ARMS when filtering is on. They are shown through a pool of 35
 * GuildChatItem rows that EFUIWrapContent recycles through OnInitializeItem. ClickChatOpenBtn
 * toggles isOpen; opening starts candy polling every 10 seconds and tweens the panel in, and
 * closing stops both.
 */
using System.Collections;
using System.Collections.Generic;

using TBL;
using App.Enum;
using App.UI;
using App.Data;

using static App.Net.Guild;

using Core.Utils;
using Core.BigInt;

using Spine.Unity;
using UnityEngine;
using DG.Tweening;

using Net = App.Net;
using UI_PANEL = App.Enum.UI_PANEL;
using GUILD_MEM_GRD = App.Enum.GUILD_MEM_GRD;

public class GuildChatingPanel : VerticalBasePanel
{
    /// <summary>
    /// Shown or hidden as a whole by SetPanelEnabled.
    /// </summary>
    [SerializeField]
    GameObject container;

    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Flipped by each ClickChatOpenBtn call that gets past its active-panel check. Several
    /// handlers call ClickChatOpenBtn(null), which toggles the panel rather than only closing it.
    /// </summary>
    bool isOpen = false;

    public bool IsOpen
    {
        get { return this.isOpen; }
    }

    /// <summary>
    /// mid of pList[0] at the last SortList that reset the wrap. SortList compares against it to
    /// skip a reset when nothing changed.
    /// </summary>
    public string lastMid = string.Empty;
    GameObject guildMimic;
    GameObject adviceMimic;
    public GameObject grid;
    public EFUIWrapContent wrap;
    UIPanel mPanel;

    /// <summary>
    /// Filled by AllcateIcon only while it is empty, so the panel builds exactly 35 rows once and
    /// reuses them.
    /// </summary>
    List<GameObject> prefabPool;

    public GameObject leftAnchorPivotObject;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        // First-call setup. The mimics must exist before SetData, because SetData picks nowAni
        // from their controllers.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            SetAdviceMimic();
            SetGuildMimic();
            SetEvent();
            prefabPool = new List<GameObject>();
            this.mPanel = nodes["GOItemList"].transform.GetComponent<UIPanel>();
            this.grid = nodes["GOItemGrid"].GameObject;
            this.wrap = nodes["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
            this.isFirst = true;
            this.guildChatFiltering = false;
            this.refreshChat = true;
        }

        base.Init(panel, data);

        // ChatListFiltering must fill pList before SetList reads pList.Count to fill the first
        // rows.
        SetData();
        ChatListFiltering();
        SetList();
        SetScreenResolution();
        SetFilter();
    }

    /// <summary>
    /// The filtered copy that every row reads through index. It is rebuilt by ChatListFiltering.
    /// </summary>
    App.UI.GuildChat.ChatList pList;
    bool guildChatFiltering;
    /// <summary>
    /// When true, the next SortList resets the wrap even if the first mid is unchanged. It is set
    /// on the first Init and on every filter toggle.
    /// </summary>
    bool refreshChat;
    public int nowChatCnt;
    public bool isFristOpen;
    private void ChatListFiltering()
    {
        if (pList == null)
        {
            pList = new App.UI.GuildChat.ChatList();
        }

        // pList is cleared on each call, so repeated calls rebuild it instead of appending
        // duplicates.
        if (guildChatFiltering == false)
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

            var chatList = Global.Manager.UI.Data.GuildChat.chatList;
            for (int i = 0; i < chatList.Count; i++)
            {
                // With filtering on, only DONATION_ARMS entries are dropped; all other types are
                // kept in order.
                if (chatList[i].info.type == (int)GUILD_MSG_TYPE.DONATION_ARMS)
                    continue;

                pList.Add(chatList[i]);
            }
        }
    }

    void SetData()
    {
        // Guild 0 or an empty GuildUUID counts as having no guild. Either case gives the
        // join/create view and the guild mimic animation.
        if (Global.Data.User.Guild == 0 || Global.Data.User.GuildUUID == string.Empty)
        {
            nowAni = this.guildMimicAni;
            nowAni.OnStart();
            SetJoinerPanel();
            SetBtn();
        }
        else
        {
            nowAni = this.adviceMimicAni;
            nowAni.OnStart();
            SetCandyInfo();
            SetMemberPanel();
            SetMsgBtn();
            SetDonationNotify();
        }
    }

    void SetEvent()
    {
        // Handlers are set with "=", and the filter list is cleared before Add, so a repeated call
        // would not stack handlers.
        UIEventListener.Get(nodes["GOOpenBtn"].GameObject).onClick = ClickChatOpenBtn;
        UIEventListener.Get(nodes["GOGuildInfoBtn"].GameObject).onClick = ClickGuildInfoBtn;
        UIEventListener.Get(nodes["GOCharacterGrp"].GameObject).onClick = ClickCandyInfoBtn;
        UIEventListener.Get(nodes["GOGuildRaidBtn"].GameObject).onClick = this.ClickRaidBtn;

        nodes["GOChatFilterGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOChatFilterGrp"].GameObject.GetComponent<UIButton>().onClick, this.OnClickFilter);
    }

    void SetMsgBtn()
    {
        var arJoins = Global.Data.Guild.Data.joins;
        var joins = arJoins.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
        // With no join record for the current GuildUUID, the message button is left as it was.
        if(joins == null)
        {
            return;
        }

        // A grade below 4 shows the button: grade 3 shows it, grade 4 hides it and removes its
        // handler.
        if (joins.grade < 4)
        {
            nodes["GOMsgBtn"].GameObject.SetActive(true);
            UIEventListener.Get(nodes["GOMsgBtn"].GameObject).onClick = ClickMsgBtn;
        }
        else
        {
            nodes["GOMsgBtn"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GOMsgBtn"].GameObject).onClick = null;
        }
    }

    void SetBtn()
    {
        // At or above the "Guild_Limit" value, the covers are hidden and the join/create handlers
        // are attached. Below it, the covers show and the handlers are removed.
        if (Global.Data.User.PartyLv >= Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Limit"].Value)
        {
            nodes["GOGuildJoinBtn"].transform.Find("Cover").gameObject.SetActive(false);
            nodes["GOGuildCreateBtn"].transform.Find("Cover").gameObject.SetActive(false);
            UIEventListener.Get(nodes["GOGuildJoinBtn"].GameObject).onClick = ClickGuildJoinBtn;
            UIEventListener.Get(nodes["GOGuildCreateBtn"].GameObject).onClick = ClickGuildCreateBtn;
        }
        else
        {
            nodes["GOGuildJoinBtn"].transform.Find("Cover").gameObject.SetActive(true);
            nodes["GOGuildCreateBtn"].transform.Find("Cover").gameObject.SetActive(true);
            UIEventListener.Get(nodes["GOGuildJoinBtn"].GameObject).onClick = null;
            UIEventListener.Get(nodes["GOGuildCreateBtn"].GameObject).onClick = null;
        }
    }

    void ClickChatOpenBtn(GameObject go)
    {
        // While any of these six panels is active, the toggle is ignored, including calls made by
        // the other click handlers here.
        if (Global.Manager.UI.Panel.IsActive(UI_PANEL.GAME_INFO_PANEL) || Global.Manager.UI.Panel.IsActive(UI_PANEL.DUNGEON_PANEL) || Global.Manager.UI.Panel.IsActive(UI_PANEL.CK_PANEL) || Global.Manager.UI.Panel.IsActive(UI_PANEL.PLANET_SELECTION_PANEL) || Global.Manager.UI.Panel.IsActive(UI_PANEL.RAID_PANEL) || Global.Manager.UI.Panel.IsActive(UI_PANEL.DEFENSE_PANEL))
            return;

        // isOpen flips before SetData. The callback below reads the field when ShowBotMenuBtn runs
        // it, not when it was created.
        this.isOpen = !this.isOpen;
        SetData();

        MainPanel panel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
        panel.ShowBotMenuBtn(this.isOpen, new System.Action(() => {
            if (isOpen == true)
            {
                nowAni.OnStart();
                SortList(); // here: 오픈시에 리스트 정렬한다
                // The coroutine is registered under this key, and the close branch deletes it by
                // the same key.
                Global.Manager.UI.Panel.CoroutineManager.Add("GuildChatingPanel_CRCandyUpdate", IEUpdateMimicCandy());
                SetGuildNotify(false);

               
                nodes["GOChatPanel"].TweenPosition.PlayForward();
                nodes["GOOpenArrow"].transform.rotation = new Quaternion(0f, 0f, 180f, 0);
                nodes["GOOpenArrow"].transform.localPosition = new Vector3(11, 0, 0);

                var mainMenu = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.MAIN_PANEL);
                mainMenu.GetComponent<MainPanel>().HideMainMenu();

                // On opening, the reward inventory is hidden and its button scale turned off. On
                // closing, only the button scale is turned back on.
                UI_PANEL invenPanel = Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.REWARD_INVENTORY_PANEL);
                if (invenPanel != UI_PANEL.NONE)
                {
                    Global.Manager.UI.Panel.GetPanel(UI_PANEL.REWARD_INVENTORY_PANEL).GetComponent<RewardInventoryPanel>().HideInventory();
                    Global.Manager.UI.Panel.GetPanel(UI_PANEL.REWARD_INVENTORY_PANEL).GetComponent<RewardInventoryPanel>().SetButtonScale(false);
                }

            }
            else
            {

                nowAni.OnStop();
                Global.Manager.UI.Panel.CoroutineManager.Del("GuildChatingPanel_CRCandyUpdate");
                nodes["GOChatPanel"].TweenPosition.PlayReverse();
                nodes["GOOpenArrow"].transform.rotation = Quaternion.identity;
                nodes["GOOpenArrow"].transform.localPosition = new Vector3(0, 0, 0);    

                UI_PANEL invenPanel = Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.REWARD_INVENTORY_PANEL);
                if (invenPanel != UI_PANEL.NONE)
                {
                    Global.Manager.UI.Panel.GetPanel(UI_PANEL.REWARD_INVENTORY_PANEL).GetComponent<RewardInventoryPanel>().SetButtonScale(true);
                }
            }
        }));
    }

    void ClickGuildInfoBtn(GameObject go)
    {
        // The catch covers exceptions thrown while the request is being pushed. Errors in the
        // reply come through the result string inside the callback.
        try
        {
            ClickChatOpenBtn(null);

            Global.Data.Guild.Visible = true;
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
            Singleton<Net.ApiTrans>.Inst.Push(new Net.GuildInfoGet.Req(), (string result, string reply, Net.ReqBase reqbase) => {
                // The connecting panel is closed before the result check, so it goes away on both
                // success and failure.
                GameObject obj = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
                obj.GetComponent<SubBasePanel>().EndPanel();

                if (result != "success")
                {
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                    return;
                }

                var ack = NJson.Decode<Net.GuildInfoGet.Ack>(reply);
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_PANEL, ack);
            });
        }
        catch (System.Exception ex)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
        }

    }

    void ClickCandyInfoBtn(GameObject go)
    {
        Global.Data.Guild.MimicJoins(OnRecvMimiJoins);
    }

    void ClickRaidBtn(GameObject go)
    {
        // launch raid panel
        Global.Data.Guild.Visible = true;

        Net.RaidBossInfo.Req req = new Net.RaidBossInfo.Req();

        Singleton<Net.ApiTrans>.Inst.Push(req, (string result, string reply, Net.ReqBase reqBase) =>
        {
            // The chat panel is toggled only on "success" or "__raid_closed". In every case the
            // result and reply are passed on to the main panel's LoadRaidPanel.
            if (result == "success")
            {
                this.ClickChatOpenBtn(null);
            }
            else if (result == "__raid_closed")
            {
                this.ClickChatOpenBtn(null);
            }

            MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
            if (mainPanel)
            {
                mainPanel.LoadRaidPanel(result, reply);
            }
        });
    }

    void OnRecvMimiJoins(System.Exception error, Net.ReqBase req)
    {
        try
        {
            // Rethrowing sends a request error and any exception from ShowPanel through the same
            // popup.
            if (error != null)
                throw error;

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_REWARD_INFO_PANEL);

        }
        catch (System.Exception ex)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
        }
    }

    void ClickMsgBtn(GameObject go)
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_MSG_PANEL);
    }

    void SetMemberPanel()
    {
        nodes["GOTitleGrp"].GameObject.SetActive(false);
        nodes["GOAdviceGrp"].GameObject.SetActive(false);
        nodes["GOJoinGrp"].GameObject.SetActive(false);

        nodes["GOCandyDisplayGrp"].GameObject.SetActive(true);
        nodes["GOMsgBtnGrp"].GameObject.SetActive(true);
        nodes["GOChatingGrp"].GameObject.SetActive(true);
    }

    void SetJoinerPanel()
    {
        nodes["GOCandyDisplayGrp"].GameObject.SetActive(false);
        nodes["GOMsgBtnGrp"].GameObject.SetActive(false);
        nodes["GOChatingGrp"].GameObject.SetActive(false);

        nodes["GOTitleGrp"].GameObject.SetActive(true);
        nodes["GOAdviceGrp"].GameObject.SetActive(true);
        nodes["GOJoinGrp"].GameObject.SetActive(true);
    }

    void ClickGuildCreateBtn(GameObject go)
    {
        this.ClickChatOpenBtn(null);

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_CREATE_PANEL, GuildCreatePanel.PANEL_TYPE.CREATE);
    }

    void ClickGuildJoinBtn(GameObject go)
    {
        // Runs FindFirst with an empty string, and the outcome goes to RecvGuildFind.
        Global.Data.Guild.FindFirst(string.Empty, RecvGuildFind);
    }

    void RecvGuildFind(System.Exception error, Net.AckBase pAck = null)
    {
        try
        {
            if (error != null)
                throw error;

            // Toggles the chat panel and opens the join panel only when no error was reported.
            this.ClickChatOpenBtn(null);
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_JOIN_PANEL);
        }
        catch (System.Exception ex)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
        }
    }

    public void SendChatEnter()
    {
        string str = nodes["LBGuildChat"].Label.text;

        // Empty text is ignored. After sending, the input is cleared through its UIInput value.
        if (str.Length < 1)
        {
            return;
        }

        Global.Data.Guild.SendChat(str);

        nodes["GOGuildChatInput"].transform.GetComponent<UIInput>().value = string.Empty;
    }

    public void SetGuildInOutEvt(GUILD_MEM_GRD grade)
    {
        // The notify mark is set for every grade. Opening the panel clears it through
        // SetGuildNotify(false).
        SetGuildNotify(true);

        if (grade == GUILD_MEM_GRD.QUIT)
        {
            // When the user quits, the panel is toggled only if open. Any other grade rebuilds the
            // view through SetData.
            if (isOpen == true)
            {
                ClickChatOpenBtn(null);
            }
        }
        else
        {
            SetData();
        }
    }

    public void SetGuildNotify(bool sw)
    {
        nodes["GONotify"].GameObject.SetActive(sw);
    }

    private void SetCandyInfo()
    {
        // Table entries fill LBCandy1, LBCandy2 and so on in enumeration order. For example, three
        // entries fill LBCandy1 to LBCandy3, so the labels must outnumber the table entries.
        var itr = Singleton<Table.Manager>.Inst.Reader.GuildCandy.GetEnumerator();
        // If no join matches the current GuildUUID, every label shows 0. A null candy dictionary
        // or a missing key also shows 0.
        var guildJoins = Global.Data.Guild.Data.joins.Find(x => x.uuid == Global.Data.User.GuildUUID);

        int i = 1;
        while (itr.MoveNext())
        {
            int key = itr.Current.Key;

            var candyDic = guildJoins != null ? guildJoins.candy : null;
            float cnt = candyDic != null && candyDic.ContainsKey(key) ? candyDic[key] : 0;

            // The float count is turned into a BigInteger and formatted with "n0". Example: 12345
            // becomes "12,345" under a culture that groups digits with commas.
            nodes["LBCandy" + i++].Label.text = new BigInteger(cnt).ToString("n0");
        }

        itr.Dispose();
    }

    /// <summary>
    /// here: 채팅 리스트를 갱신하는 곳
    /// </summary>
    public void RefreshChatList()
    {
        // Reloads the shared chat data, rebuilds pList and sorts. It does not touch the row pool.
        Global.Manager.UI.Data.GuildChat.SetData();
        ChatListFiltering();
        SortList(); // here: 갱신시에 리스트 정렬한다
    }

    private void SetList()
    {
        // With 10 items, rows 0 to 9 are initialised and shown, and rows 10 to 34 are created
        // hidden. Later calls skip this because the pool is not empty.
        if (prefabPool.Count < 1)
        {
            for (int i = 0; i < 35; i++)
            {
                if (pList.Count > i)
                {
                    AllcateIcon(pList[i]);
                }
                else
                {
                    AllcateIcon(null);
                }
            }
        }

        // The wrap fills recycled rows through this callback. SetList reassigns it on every call.
        wrap.onInitializeItem = OnInitializeItem;
        SortList();
    }

    void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // The absolute value of realIndex is used as the pList index, so realIndex -3 and 3 both
        // show pList[3]. Indices past the end hide the row.
        if (pList.Count > Mathf.Abs(realIndex))
        {
            App.UI.GuildChat.Item obj = pList[Mathf.Abs(realIndex)];
            GuildChatItem item = go.GetComponent<GuildChatItem>();
            item.Init(obj);
            go.SetActive(true);

            UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
            trigger.onClick.Clear();

            // The delegate is bound by method name to the private GuildChatItem.OpenJoinReqPanel.
            if (obj.info.type == (int)GUILD_MSG_TYPE.JOIN_REQ) // if the chat-item is support request..
            {
                EventDelegate eventDelegate = new EventDelegate();
                eventDelegate.Set(go.GetComponent<GuildChatItem>(), "OpenJoinReqPanel");
                trigger.onClick.Add(eventDelegate);
            }
        }
        else
        {
            go.SetActive(false);
        }
    }

    private void AllcateIcon(App.UI.GuildChat.Item item)
    {
        // Each row is a new instance of the "UI/Guild/GuildChatItem" resource, parented under
        // grid.
        GameObject go = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildChatItem", true);
        Global.Manager.UI.Util.SetChild(grid, go);
        GuildChatItem t = go.GetComponent<GuildChatItem>();
        UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();

        if (item != null)
        {
            t.Init(item);
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }

        if (item != null && item.info.type == (int)GUILD_MSG_TYPE.JOIN_REQ) // if the chat-item is support request..
        {
            EventDelegate eventDelegate = new EventDelegate();
            eventDelegate.Set(go.GetComponent<GuildChatItem>(), "OpenJoinReqPanel");
            trigger.onClick.Add(eventDelegate);
        }

        prefabPool.Add(go);
    }

    private void SortList() // here: 리스트 정렬, 리스트를 스크롤로 이동시키는 곳
    {
        int Count = pList.Count;

        // 새로 온 채팅이 없으면 리셋하지 않는다.
        if (this.refreshChat == false && Count > 0 && this.lastMid == this.pList[0].info.mid)
            return;

        // The wrap is given the item count, its clipping is reset and it is re-sorted, so rows
        // pick up their items again through OnInitializeItem.
        wrap.SetMinMaxIndex(pList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
        nowChatCnt = Count;
        if(Count > 0)
            this.lastMid = this.pList[0].info.mid;
        this.refreshChat = false;
    }

    void SetGuildMimic()
    {
        // Both mimics load the same resource. This one uses scale 66 and MimicBoxAni entry 2; the
        // advice mimic uses scale 110 and entry 1.
        this.guildMimic = Global.Manager.Resource.LoadUiResource("Effects/UI/Guild", true);
        Global.Manager.UI.Util.SetChild(this.nodes["GOCharacterGrp"].GameObject, guildMimic);
        this.guildMimic.transform.localScale = new Vector3(66f, 66f, 1f);
        this.guildMimic.GetComponent<MeshRenderer>().sortingOrder = 10;
        var anim = this.guildMimic.GetComponent<SkeletonAnimation>();

        var aniData = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[2];
        this.guildMimicAni = new UIAnimationCtrl(anim, Global.Utils.ToKeyName(aniData), Global.Utils.ToKeyTime(aniData));
        this.guildMimicAni.OnStart();
    }

    void SetAdviceMimic()
    {
        this.adviceMimic = Global.Manager.Resource.LoadUiResource("Effects/UI/Guild", true);
        Global.Manager.UI.Util.SetChild(this.nodes["GOAdviceChar"].GameObject, adviceMimic);
        this.adviceMimic.transform.localScale = new Vector3(110f, 110f, 1f);
        this.adviceMimic.GetComponent<MeshRenderer>().sortingOrder = 10;
        var anim = this.adviceMimic.GetComponent<SkeletonAnimation>();

        var aniData = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[1];
        this.adviceMimicAni = new UIAnimationCtrl(anim, Global.Utils.ToKeyName(aniData), Global.Utils.ToKeyTime(aniData));
        this.adviceMimicAni.OnStart();
    }

    private UIAnimationCtrl guildMimicAni;
    private UIAnimationCtrl adviceMimicAni;
    private UIAnimationCtrl nowAni;

    /// <summary>
    /// Set before MimicCandy is sent and cleared in RecvMimiCandy, so the poller never starts a
    /// second request while one is pending.
    /// </summary>
    private bool isCandyUpdating = false; // here: 길드의 미믹 캔디 정보를 업데이트 중에 있는가 체크하는 변수
    /// <summary>
    /// The error argument is not read. It refreshes the guild panel's candy cost if that panel is
    /// active, and the labels only while this panel is open.
    /// </summary>
    private void RecvMimiCandy(System.Exception ex, Net.ReqBase req)
    {
        if(Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.GUILD_PANEL) != UI_PANEL.NONE)
            Global.Manager.UI.Panel.loadedPanel[UI_PANEL.GUILD_PANEL].GetComponent<GuildPanel>().SetCandyCost();

        if(this.isOpen == true)
            SetCandyInfo();

        this.isCandyUpdating = false;
    }

    IEnumerator IEUpdateMimicCandy()
    {
        while(true)
        {
            // Every 10 seconds it requests candy data, but only while the user is in a guild and
            // no request is pending.
            if (Global.Data.User.Guild != 0 && Global.Data.User.GuildUUID != string.Empty && this.isCandyUpdating == false)
            {
                this.isCandyUpdating = true;
                Global.Data.Guild.MimicCandy(RecvMimiCandy);
            }

            yield return new WaitForSeconds(10.0f);
        }
    }

    /// <summary>
    /// Keeps the original positions saved only once, so repeated Init calls do not stack the
    /// offset.
    /// </summary>
    private bool isFirst = true;

    private float originalChatOffset = 0f;
    private float originalChatBtnOffset = 0f;
    private void SetScreenResolution()
    {
        // Example: with an original button x of -20 and an IPhoneXOffset of 30, the button moves
        // to -50 and the tween target becomes the original x minus 30.
        if (Global.IsIPhoneX())
        {
            TweenPosition chatPanel = this.nodes["GOChatPanel"].GameObject.GetComponent<TweenPosition>();
            Vector3 tempOpenButton = this.nodes["GOOpenBtn"].GameObject.transform.localPosition;

            if (this.isFirst)
            {
                this.isFirst = false;

                // 처음에 원본 좌표를 백업해놓는다
                if (chatPanel)
                {
                    this.originalChatOffset = chatPanel.to.x;
                }
                this.originalChatBtnOffset = tempOpenButton.x;

                // The notify mark uses "-=", so it is moved only on the first call to avoid adding
                // the shift again.
                this.nodes["GONotify"].GameObject.transform.localPosition -= new Vector3(Global.IPhoneXOffset, 0);
            }
            
            var widget = this.leftAnchorPivotObject.GetComponent<UIWidget>();
            // Both anchors are inset by the offset: the left by +offset and the right by -offset.
            widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
            widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1.0f);
            this.nodes["GOIPhoneXBg"].GameObject.SetActive(true);
            
            float chatBtnOffset = this.originalChatBtnOffset + Global.IPhoneXOffset * -1.0f;
            this.nodes["GOOpenBtn"].GameObject.transform.localPosition = new Vector3(chatBtnOffset, tempOpenButton.y, tempOpenButton.z);

            // 아이폰 베젤을 침법하지 않도록 패널 위치 조절
            if (chatPanel)
                chatPanel.to = new Vector3(this.originalChatOffset - Global.IPhoneXOffset, 0);

            return;
        }
        
        // On other devices only the background is hidden; positions are not restored.
        this.nodes["GOIPhoneXBg"].GameObject.SetActive(false);
    }

    void SetFilter()
    {
        if (this.guildChatFiltering)
        {
            this.nodes["GOCheckOn"].GameObject.SetActive(true);
        }
        else
        {
            this.nodes["GOCheckOn"].GameObject.SetActive(false);
        }
    }

    void OnClickFilter()
    {
        this.guildChatFiltering = !this.guildChatFiltering;
        // Forcing a refresh makes SortList reset even when pList[0] keeps the same mid. SetList
        // reuses the existing pool.
        this.refreshChat = true;

        SetFilter();
        ChatListFiltering();
        SetList();
    }

    void SetDonationNotify()
    {
        // Hidden by default. Shown only when today's arms donation count is 0 and the stored
        // notify date is not today by year, month and day. The date is not written here.
        nodes["GODonationNotify"].GameObject.SetActive(false);
        int count = Global.Data.User.GetTodayArmsDonationCount();

        if(count > 0)
        {
            return;
        }

        var now = Global.Utils.ToLocalTime();
        var lastNotifyDate = Global.Manager.UI.Data.GetDonationNotifyDate();
        if (now.Year == lastNotifyDate.Year && now.Month == lastNotifyDate.Month && now.Day == lastNotifyDate.Day)
        {
            return;
        }

        nodes["GODonationNotify"].GameObject.SetActive(true);
    }

    public void SetPanelEnabled(bool b)
    {
        this.container.SetActive(b);
    }
}
