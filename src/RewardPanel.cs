/*
 * Shows the user's inbox as a recycled scrolling list and lets rewards be claimed, with a single
 * request for every message at once. Init sets up node lookups, button events and a small pool of
 * row prefabs on the first call only. On every call it refreshes the timestamp, rebuilds the
 * filtered list and shows or hides the claim-all button. Both server responses change entries of
 * Global.Data.User.InboxList, setting their state to 2. They then refresh the asset panel's inbox
 * notice.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

using App.Enum;
using App.Net;

using static Global;
using App.UI;

public class RewardPanel : TSBasePanel
{
    private Dictionary<string, UnityNode> nodes = null;

    private GameObject grid;

    private EFUIWrapContent wrap;

    private List<GameObject> prefabPool;

    public List<InBox> nowItems; 

    private DateTime now;

    public bool isFirst = true;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(UI_PANEL.REWARD_PANEL, data);

        // Setup runs only while nodes is still null, so later Init calls reuse the same grid,
        // wrap, pool and click handlers.
        if(nodes == null)
        {
            nodes = Manager.UI.Util.GetAllChild(mainPanel.transform);

            grid    = nodes["GOItemGrid"].GameObject;
            wrap    = grid.GetComponent< EFUIWrapContent >();
            nowItems = new List<InBox>();

            prefabPool = new List<GameObject>();

            SetEvent();     
        }
        // One timestamp is handed to every PostItem.Init, so all rows are judged against the same
        // moment.
        now     = Global.Utils.ToLocalTime();
           
        SetData();
        SetMessageCheck();
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseGrp"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GOQuizGrp"].GameObject).onClick = ClickQuizBtn;
        UIEventListener.Get(nodes["GOAllGrp"].GameObject).onClick = ClickAllRecv;
    }

    public void SetData()
    {        
        SetList();
        SetAllRecvBtn();
    }

    private void SetList()
    {
        SetListItem();

        // The pool is filled only once, with five rows. With two messages, rows 0 and 1 get data
        // and rows 2 to 4 are created hidden. Later refreshes redraw rows only through
        // OnInitializeItem.
        if(prefabPool.Count < 1)
        {
            for (int i = 0; i < 5; i++)
            {
                if(nowItems.Count > i)
                {
                    AllcateIcon(nowItems[i]);
                }
                else
                {
                    AllcateIcon(null);
                }                
            }
        }
    }

    private void SetListItem()
    {  
        nowItems.Clear();
        var itemList = Global.Data.User.InboxList;

        for (int i = 0; itemList != null && i < itemList.Count; i++)
        {
            // Messages of category 15 or 16 are kept out of the list, the accept requests and the
            // claim-all check.
            if(itemList[i].category != 15 && itemList[i].category != 16)
            {
                nowItems.Add(itemList[i]);
            }
        }

        // The callback is set before SortList, so the wrap's re-layout fills rows from the new
        // list.
        wrap.onInitializeItem = OnInitializeItem;

        SortList();
    }

    private void AllcateIcon(InBox item)
    {
        var prefab  = Manager.Resource.LoadUiResource("UI/Reward/PostItem");
        Manager.UI.Util.SetChild(grid, prefab);

        var logic       = prefab.GetComponent<PostItem>();
        var trigger     = prefab.GetComponent<UIEventTrigger>();

        if(item != null)
        {       
            logic.Init(item, now);
            prefab.SetActive(true);
        }
        else
        {
            prefab.SetActive(false);
        }

        prefabPool.Add(prefab);
    }

    public void OnInitializeItem(GameObject go, int warpIndex, int realIndex)
    {
        // realIndex can be negative, and its absolute value picks the message, so -3 reads
        // nowItems[3]. Rows past the message count are hidden.
        if(nowItems.Count > Mathf.Abs(realIndex))
        {
            var inboxData  = nowItems[Mathf.Abs(realIndex)];
            var logic       = go.GetComponent< PostItem >();
        
            logic.Init(inboxData, now);

            go.name = inboxData.gid.ToString();
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }        
    }

    private void SortList()
    {
        wrap.SetMinMaxIndex(nowItems.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    private void SetMessageCheck()
    {
        foreach(InBox item in nowItems)
        {
            // Each state-1 message without items gets its own accept request. The check runs on
            // every Init, so a message whose reply has not yet set state 2 is sent again.
            if(item.items == null && item.state == 1)
            {
                var inbox = new InBoxAccept.Req(item.gid);
                ApiTrans.Inst.Push(inbox, InboxReq);
            }
        }
    }

    private void InboxReq(string result, string reply, ReqBase reqBase)
    {
        ApiTrans.Inst.IfErrorThrowException(result);
        InBoxAccept.Req req = (InBoxAccept.Req)reqBase;
        
        // The lookup uses the full InboxList, not nowItems, and only a matching gid is updated.
        var item = Global.Data.User.InboxList.Find(x => x.gid == req.gid);
        if (item != null)
            item.state = 2;

        var assetPanel = (AssetPanel)Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL];
        assetPanel.SetInboxNotify();
    }

    private void ClickQuizBtn(GameObject go)
    {
        Manager.UI.Panel.ShowPanel(UI_PANEL.QUIZ_PANEL);
    }

    private void SetAllRecvBtn()
    {
        bool needShow = false;

        if (Global.Data.User.InboxList == null)
        {
            // 서버에서 우편 정보를 내려주지 않았을 경우 그냥 패스..
            return;
        }

        foreach (var item in nowItems)
        {
            // The button appears only if some listed message has state 1 and at least one item.
            // One match is enough, so the loop stops there.
            if(item.state == 1 && item.items != null && item.items.Count > 0)
            {
                needShow = true;
                break;
            }
        }

        if(needShow == true)
        {
            nodes["GOAllGrp"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOAllGrp"].GameObject.SetActive(false);
        }
    }

    private void ClickAllRecv(GameObject go)
    {
        InBoxAccept.Req req = new InBoxAccept.Req();
        // No gid is set here, so only the reply's rewardList decides which messages get marked.
        req.group = 1;
        ApiTrans.Inst.Push(req, InAllBoxReq);
    }

    private void InAllBoxReq(string result, string reply, ReqBase reqBase)
    {
        ApiTrans.Inst.IfErrorThrowException(result);
        var ack = NJson.Decode< InBoxAccept.Ack > (reply);

        if( ack.rewardList != null)
        {
            for (int i = 0; i < ack.rewardList.Count; i++)
            {
                InBoxAccept.InboxReward item = ack.rewardList[i];
                // Rewards are applied before the InboxList null check, so they still count when
                // the inbox data is missing.
                Global.Box.Arms.ApplyRewardList(item.items);              
            }
        }

        if (Global.Data.User.InboxList == null)
        {
            // Data.User.InboxList 가 null이 아님에도, 서버에서 InboxList를 null로 줄 수 있다.
            return;
        }

        foreach (var inbox in Global.Data.User.InboxList)
        {
            for (int i = 0; ack.rewardList != null && i < ack.rewardList.Count; i++)
            {
                // The reply's gid is converted to double so it can be compared with the stored
                // gid.
                if (Convert.ToDouble(ack.rewardList[i].gid) == inbox.gid)
                {
                    inbox.state = 2;
                }
            }
        }

        List<RewardList> rewardLists = new List<RewardList>();
        for (int i = 0; ack.rewardList != null && i < ack.rewardList.Count; i++)
            rewardLists.Add(ack.rewardList[i].items);

        // The reward info panel receives -1 and the reward lists collected in reply order.
        Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_INFO_PANEL, new object[]{ -1, rewardLists });

        // Rebuilding from the updated states redraws claimed rows and rechecks the claim-all
        // button.
        SetData();

        var assetPanel = (AssetPanel)Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL];
        assetPanel.SetInboxNotify();
    }

    public void ResetPanel()
    {
        SetList();
        SetAllRecvBtn();
    }
}
