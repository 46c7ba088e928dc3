/*
 * Shows the guild-gift part of the user's inbox as a scrolling list and sends claim requests for
 * it. Init hooks up the claim-all button once and then calls SetData. SetData copies the category
 * 15 and 16 entries from Global.Data.User.InboxList into inBoxList, makes six row objects on first
 * use, and gives the count to the wrap content, whose OnInitializeItem fills each row from
 * inBoxList. Each row calls OnClickItem to claim one gift, while the button claims them all in one
 * request. After a successful reply, rewards are applied and shown, local states are set to 2, the
 * list is rebuilt, and the guild and main panels are refreshed if they are open.
 */
using System.Collections.Generic;
using UnityEngine;
using TBL;
using App;
using Core.Utils;
using App.Net;

public class GuildGiftGrp : MonoBehaviour
{
    [SerializeField] EFUIWrapContent wrap;
    [SerializeField] UIButton buttonClaimAll;

    /// <summary>
    /// Set to 1 on the first Init so the button handler is attached only once; Init itself can run
    /// any number of times.
    /// </summary>
    int isInit = 0;

    List<GameObject> itemList = null; // 오브젝트 생성 관리

    List<InBox> inBoxList = new List<InBox>(); // 길드 선물 리스트

    public void Init()
    {
        if (isInit.Equals(0))
        {
            isInit = 1;
            InitEvents();
        }

        // Runs on every Init, so reopening the group re-reads the inbox.
        SetData();
    }

    public void Visible(bool b)
    {
        gameObject.SetActive(b);
    }

    private void SetData()
    {
        SetList();
        // The callback is assigned before SortList, so by the time the wrap lays out rows it has
        // both the rebuilt inBoxList and this handler.
        wrap.onInitializeItem = OnInitializeItem;
        SortList();
    }

    private void SetList()
    {
        SetInBoxList();
        // Rows are made only once for the life of this component. Later calls only refresh
        // inBoxList and reuse the same six objects, whose contents are set by OnInitializeItem.
        if (this.itemList==null)
        {
            this.itemList = new List<GameObject>();
            for (int index = 0; index < 6; index++)
            {
                if (itemList.Count>index)
                {
                    this.AllcateListItem(this.inBoxList[index]);
                } else
                {
                    this.AllcateListItem(null);
                }
            }
        }
    }

    void SetInBoxList()
    {
        // Cleared first so that repeated calls, for example after a claim, do not append the same
        // entries twice.
        inBoxList.Clear();
        List<InBox> _inboxList = Global.Data.User.InboxList;
        for (int index = 0; index < _inboxList.Count; index++)
        {
            // Only categories 15 and 16 are kept; GuildGiftListItem has a layout for each of these
            // two.
            if (_inboxList[index].category.Equals(15) || _inboxList[index].category.Equals(16))
            {
                inBoxList.Add(_inboxList[index]);
            }
        }
    }

    private void AllcateListItem(InBox item)
    {
        // Each row is instantiated from the GuildBonusItem UI resource and parented under the wrap
        // object so the wrap content can place it.
        GameObject listItem = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildBonusItem", true);
        Global.Manager.UI.Util.SetChild(wrap.gameObject, listItem, -1);

        // A null item leaves the row hidden; a non-null one is bound with OnClickItem as its click
        // callback.
        if (item != null)
        {
            GuildGiftListItem guildGiftListItem = listItem.GetComponent<GuildGiftListItem>();
            guildGiftListItem.Init(item, OnClickItem);
            listItem.SetActive(true);
        } else
        {
            listItem.SetActive(false);
        }

        itemList.Add(listItem);
    }

    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // realIndex is read as an absolute value, so -2 and 2 both read inBoxList[2]. An index at
        // or past the end hides the row: with 4 gifts, realIndex 4 and 5 hide their rows.
        if (inBoxList.Count > UnityEngine.Mathf.Abs(realIndex))
        {
            InBox inBoxitem = this.inBoxList[UnityEngine.Mathf.Abs(realIndex)];
            GuildGiftListItem guildGiftListItem = go.GetComponent<GuildGiftListItem>();
            guildGiftListItem.Init(inBoxitem, this.OnClickItem);
            go.SetActive(true);
        } else
        {
            go.SetActive(false);
        }
    }

    private void SortList()
    {
        // The count passed here is the filtered list size, the same bound that OnInitializeItem
        // checks.
        wrap.SetMinMaxIndex(this.inBoxList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    private int GetEnabledCount()
    {
        // Counts guild-gift entries in state 1 straight from the global inbox rather than from
        // inBoxList, so it reflects any state change made since the last SetData.
        int itemCount = 0;

        List<InBox> _inboxList = Global.Data.User.InboxList;
        for (int index = 0; index < _inboxList.Count; index++)
        {
            if (_inboxList[index].category.Equals(15) || _inboxList[index].category.Equals(16))
            {
                if (_inboxList[index].state.Equals(1))
                {
                    itemCount++;
                }
            }
        }

        return itemCount;
    }

    void InitEvents()
    {
        EventDelegate.Add(buttonClaimAll.onClick, OnClickButtonClaimAll);
    }

    void OnClickButtonClaimAll()
    {
        int enabledCount = GetEnabledCount();

        // No request is sent when nothing is in state 1, for example when every guild gift is
        // already 2.
        if (enabledCount <= 0) { return; }

        // The connecting panel stays up until the reply callback ends it, in both the success
        // branch and the error branch.
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();

        InBoxAccept.Req req = new InBoxAccept.Req();
        // The request carries group = 2 instead of a gift id, unlike the one OnClickItem builds.
        req.group = 2;

        Singleton<ApiTrans>.Inst.Push(req, (string result, string reply, ReqBase reqBase) => {
            if (result == "success")
            {
                InBoxAccept.Ack ack = NJson.Decode<InBoxAccept.Ack>(reply);

                // Each reward's items are first applied to local data, then the same items are
                // gathered for the reward panel. A null rewardList skips both steps, and the panel
                // opens with an empty list.
                if (ack.rewardList != null)
                {
                    for (int index = 0; index < ack.rewardList.Count; index++)
                    {
                        InBoxAccept.InboxReward reward = ack.rewardList[index];
                        Global.Box.Arms.ApplyRewardList(reward.items);
                    }
                }

                List<RewardList> rewardList = new List<RewardList>();
                if (ack.rewardList != null)
                {
                    for (int index = 0; index < ack.rewardList.Count; index++)
                    {
                        rewardList.Add(ack.rewardList[index].items);
                    }
                }

                // The first panel argument is -1 here, whereas a single claim passes the gift's
                // category.
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.REWARD_INFO_PANEL, new object[] { -1, rewardList });

                // Every category 15 or 16 entry is marked 2 locally, including ones that were not
                // in state 1, so the rebuilt rows show their completed buttons.
                List<InBox> _inboxList = Global.Data.User.InboxList;
                for (int index = 0; index < _inboxList.Count; index++)
                {
                    if (_inboxList[index].category.Equals(15) || _inboxList[index].category.Equals(16))
                    {
                        _inboxList[index].state = 2;
                    }
                }
                // SetData re-reads the inbox, so it must follow the state update for the rows to
                // show it.
                SetData();

                GameObject _guildPanel = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.GUILD_PANEL);
                if (_guildPanel != null)
                {
                    _guildPanel.GetComponent<GuildPanel>().SetAsset();
                }

                GameObject _mainPanel = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.MAIN_PANEL);
                if (_mainPanel != null)
                {
                    _mainPanel.GetComponent<MainPanel>().SetGuildGiftInfo();
                }
            }
            else
            {
                // On failure the result string itself is used as the text key for the popup
                // message, under the UI_ETC_140 title.
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
            }
            Global.Manager.UI.Panel.EndSmallConnectingPanel();
        });
    }

    void OnClickItem(InBox box)
    {
        // Called by a GuildGiftListItem row, which already ignores entries in state 2.
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();

        InBoxAccept.Req req = new InBoxAccept.Req(box.gid);

        Singleton<ApiTrans>.Inst.Push(req, (string result, string reply, ReqBase reqBase) => {
            if (result == "success")
            {
                InBoxAccept.Ack ack = NJson.Decode<InBoxAccept.Ack>(reply);

                if (ack.rewardList != null)
                {
                    for (int index = 0; index < ack.rewardList.Count; index++)
                    {
                        InBoxAccept.InboxReward reward = ack.rewardList[index];
                        Global.Box.Arms.ApplyRewardList(reward.items);
                    }
                }

                List<RewardList> rewardList = new List<RewardList>();
                if (ack.rewardList != null)
                {
                    for (int index = 0; index < ack.rewardList.Count; index++)
                    {
                        rewardList.Add(ack.rewardList[index].items);
                    }
                }

                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.REWARD_INFO_PANEL, new object[] { box.category, rewardList });

                // Only the claimed box is marked 2. It is the same object held in the global inbox
                // list, so SetData picks up the new state when it re-reads that list.
                box.state = 2;
                SetData();

                GameObject _guildPanel = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.GUILD_PANEL);
                if (_guildPanel != null)
                {
                    _guildPanel.GetComponent<GuildPanel>().SetAsset();
                }
                GameObject _mainPanel = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.MAIN_PANEL);
                if (_mainPanel != null)
                {
                    _mainPanel.GetComponent<MainPanel>().SetGuildGiftInfo();
                }
            }
            else
            {
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
            }
            Global.Manager.UI.Panel.EndSmallConnectingPanel();
        });

    }

}
