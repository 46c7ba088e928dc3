/*
 * Shows the reward from clearing a dungeon level in a continuous run. The player can claim it and
 * leave, claim it and start the next level, or pay diamonds to reroll the weapon rewards while
 * keeping chosen ones held. Init looks up the named child nodes once, wires the buttons and calls
 * SetData, which reads the user's entry for the dungeon index in UI data and fills each part of
 * the panel. The holdItems list is shared state: AddHoldItems toggles its entries, and both the
 * weapon ordering and the reroll cost read it. Each button callback writes the server reply into
 * user data, then refreshes the panel or loads a scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using Core.Utils;

public class DgClearChainPanel : TSBasePanel
{
    /// <summary>
    /// Child nodes of mainPanel keyed by name; filled on the first Init only and reused when the
    /// panel is shown again.
    /// </summary>
    Dictionary<string, UnityNode> nodes;
    /// <summary>
    /// Held weapon rewards, stored as each arm's position in dungeon.continueRwd.arms rather than
    /// as an arms index, so duplicate arms can be held separately.
    /// </summary>
    List<int> holdItems;
    /// <summary>
    /// Pooled box reward objects; extra ones are hidden rather than destroyed when a reward has
    /// fewer boxes.
    /// </summary>
    List<GameObject> boxItems;
    /// <summary>
    /// Pooled weapon reward items, reused the same way as boxItems.
    /// </summary>
    List<DgClearWeaponItem> weaponItems;

    public DgClearChainPanel() { }

    /// <summary>
    /// The labels are set only together with the first node lookup because their text does not
    /// depend on the dungeon. Holds start empty on each Init.
    /// </summary>
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetLabel();
        }
        holdItems = new List<int>();

        // Each onClick list is cleared before adding, so calling Init again does not stack
        // duplicate handlers.
        SetClickEvent();
        SetData();
    }

    /// <summary>
    /// The order matters: holds are cleared before SetWeaponItemList sorts by them and before
    /// SetRewardResetBtn prices the next hold.
    /// </summary>
    void SetData()
    {
        App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);

        if (holdItems != null)
            holdItems.Clear();

        SetDgName(dungeon);
        SetDgCount(dungeon);
        SetBoxItemList(dungeon);
        SetWeaponItemList(dungeon);
        SetRetryBtn(dungeon);
        SetRewardResetBtn();
        ResetDiaCost();
    }

    /// <summary>
    /// The label reads as name, the level text from UI_Character_002, the current level, a space
    /// and the UI_Dungeon_039 text.
    /// </summary>
    void SetDgName(App.Net.Dungeon dungeon)
    {
        int dgIdx = Global.Manager.UI.Data.Dungeon.idx;
        int nowLv = dungeon.NowLevel;
        string dgName = Singleton<Table.Manager>.Inst.Reader.DungeonData[dgIdx].DungeonName;

        // Line breaks in the table name are turned into spaces so the name fits on one label line.
        dgName = string.Join(" ", dgName.Split('\n'));
        nodes["LBClearDgInfo"].Label.text = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Str(dgName), " "), Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_002"].Text), nowLv.ToString()), " "), Singleton<Table.Manager>.Inst.Reader.UIText["UI_Dungeon_039"].Text));
    }

    void SetDgCount(App.Net.Dungeon dungeon)
    {
        string strCount = "";
        // UI_Dungeon_046 is a format string whose {0} receives the number of levels cleared in
        // this run.
        strCount = string.Format(Global.Manager.UI.Util.UIText("UI_Dungeon_046"), dungeon.continueCnt);
        nodes["LBClearCount"].Label.text = strCount;
    }

    void ResetDiaCost()
    {
        // "n0" prints the diamond total with no decimals and with the current culture's group
        // separators, so 12345 shows as "12,345" in en-US.
        nodes["LBDiaCost"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
    }

    void SetClickEvent()
    {
        nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GORetryBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GORetryBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickRetryBtn);

        nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickRewardResetBtn);

        nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickInfoBtn);
    }

    /// <summary>
    /// Fixed button captions, set once per node lookup.
    /// </summary>
    void SetLabel()
    {
        nodes["LBCloseBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_Dungeon_049");
        nodes["LBRetryBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_Dungeon_050");
    }

    /// <summary>
    /// Fills the box grid from continueRwd.box, reusing pooled objects by position and cloning the
    /// prefab only when the reward has more boxes than the pool.
    /// </summary>
    void SetBoxItemList(App.Net.Dungeon dungeon)
    {
        if (boxItems == null)
            boxItems = new List<GameObject>();

        // Hide every pooled box first; only the first continueRwd.box.Count are shown again below.
        for (int a = 0; a < boxItems.Count;a++)
            boxItems[a].gameObject.SetActive(false);
        
        int cnt = 0;
        foreach(KeyValuePair<string, int> box in dungeon.continueRwd.box)
        {
            // With three pooled boxes and a fourth entry, cnt is 3, so a new clone is parented to
            // the grid and added to the pool.
            if (boxItems.Count <= cnt)
            {
                GameObject clone = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGClearBoxItem");

                Global.Manager.UI.Util.SetChild(nodes["GOBoxGrid"].GameObject, clone);
                boxItems.Add(clone);
                SetBoxItem(clone, box.Key, box.Value);
            } else
            {
                boxItems[cnt].SetActive(true);
                SetBoxItem(boxItems[cnt], box.Key, box.Value);
            }

            cnt++;
        }
        
        // Reposition lays out the active children again after objects are shown, hidden or added.
        UIGrid grid = nodes["GOBoxGrid"].GameObject.GetComponent<UIGrid>();
        grid.Reposition();
    }

    /// <summary>
    /// Reads the ArmsBoxDesc row for the box and shows its small icon with an "X" count, so a count
    /// of 2 reads "X2".
    /// </summary>
    void SetBoxItem(GameObject go, string rewardIdx, int rewardCount)
    {
        UISprite boxSprite = go.transform.Find("SPIconBox").GetComponent<UISprite>();
        UILabel boxCount = go.transform.Find("LBNum").GetComponent<UILabel>();
        // The reward key is a string; Convert.ToInt32 throws if it is not numeric.
        int idx = Convert.ToInt32(rewardIdx);
        TBL.Data.CArmsBoxDesc boxData = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[idx];

        boxSprite.spriteName = boxData.SmallIconSprite;
        boxCount.text = "X" + rewardCount;

        // Box 10001 is drawn at 0.8 scale. Every other box is set back to 1, because a pooled
        // object may still carry the smaller scale from an earlier use.
        if (boxData.BoxID == 10001)
            boxSprite.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        else
            boxSprite.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Builds the weapon rewards and lays them out with held entries first. Table lookups keep each
    /// arm's position in continueRwd.arms as order; arms missing from the Arms table are skipped.
    /// </summary>
    void SetWeaponItemList(App.Net.Dungeon dungeon)
    {
        if (weaponItems == null)
            weaponItems = new List<DgClearWeaponItem>();
        
        for (int a = 0; a < weaponItems.Count;a++)
            weaponItems[a].itemObject.SetActive(false);
        
        List<DungeonRewardWeaponItem> sortResult = new List<DungeonRewardWeaponItem>();

        for (int a = 0; a < dungeon.continueRwd.arms.Count;a++)
        {
            if (Singleton<Table.Manager>.Inst.Reader.Arms.ContainsKey(dungeon.continueRwd.arms[a]))
            {
                DungeonRewardWeaponItem item = new DungeonRewardWeaponItem();
                item.order = a;
                item.data = Singleton<Table.Manager>.Inst.Reader.Arms[dungeon.continueRwd.arms[a]];

                sortResult.Add(item);
            }
            
        }

        // Sorts by grade, highest first. List.Sort is not stable, so arms with equal grade may not
        // keep their server order.
        sortResult.Sort((xData, yData) => {
            int result = 0;

            result = xData.data.Grade.CompareTo(yData.data.Grade) * -1;
            if (result != 0)
                return result;
            
            return result;
        });

        // Held entries come first, in the order they were held. For arms A(grade 3), B(grade 5),
        // C(grade 4), sorting gives B, C, A; with holdItems [0], A is placed first, giving A, B,
        // C.
        List<DungeonRewardWeaponItem> itemResult = new List<DungeonRewardWeaponItem>();
        for(int a = 0; a < holdItems.Count;a++)
        {
            for (int b = 0; b < sortResult.Count;b++)
            {
                if (sortResult[b].order == holdItems[a])
                {
                    itemResult.Add(sortResult[b]);
                    break;
                }
            }
        }

        // The remaining unheld entries follow in grade order.
        for (int a= 0; a < sortResult.Count;a++)
        {
            if (holdItems.Contains(sortResult[a].order) == false)
                itemResult.Add(sortResult[a]);
        }

        // Each ordered entry is bound to the pooled item at the same position; the item receives
        // the arm data, the shared reward count and the order index.
        for (int a = 0; a< itemResult.Count;a++)
        {
            if (weaponItems.Count <= a)
            {
                GameObject clone = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGClearWeaponItem");
                Global.Manager.UI.Util.SetChild(nodes["GOWeaponItemGrid"].GameObject, clone);

                DgClearWeaponItem item = new DgClearWeaponItem(clone);
                weaponItems.Add(item);

                item.Init(itemResult[a].data, dungeon.continueRwd.count, itemResult[a].order);
            }
            else
            {
                weaponItems[a].itemObject.SetActive(true);
                weaponItems[a].Init(itemResult[a].data, dungeon.continueRwd.count, itemResult[a].order);
            }
        }
        
        UIGrid grid = nodes["GOWeaponItemGrid"].GameObject.GetComponent<UIGrid>();
        grid.Reposition();
    }

    /// <summary>
    /// The price of holding one more item comes from the DungeonHold row keyed by the current hold
    /// count plus one, so with 2 holds row 3 is read.
    /// </summary>
    public int GetRewardResetCost()
    {
        int cnt = holdItems.Count;
        TBL.Data.CDungeonHold hold = new TBL.Data.CDungeonHold();
        if (Singleton<Table.Manager>.Inst.Reader.DungeonHold.ContainsKey(cnt + 1))
        {
            hold = Singleton<Table.Manager>.Inst.Reader.DungeonHold[cnt + 1];
        }

        // A default-constructed row has no ByteBuffer, so a missing table row gives a cost of 0.
        return hold.ByteBuffer == null? 0 : hold.Price;
    }

    /// <summary>
    /// A reroll is allowed only if the player has enough diamonds and at least one weapon is left
    /// unheld. With 3 arms and 3 holds, nothing would change, so it returns false.
    /// </summary>
    public bool CheckRewardReset()
    {
        int rewardResetCost = GetRewardResetCost();
        App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);
       

        if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < rewardResetCost ||
            dungeon.continueRwd.arms.Count <= holdItems.Count)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows the current reroll price and covers the button whenever CheckRewardReset fails.
    /// </summary>
    void SetRewardResetBtn()
    {
        int rewardResetCost = GetRewardResetCost();
        nodes["LBResetDiaCost"].Label.text = rewardResetCost.ToString();
        
        if (CheckRewardReset() == false)
        {
            nodes["GOResetBtnCover"].GameObject.SetActive(true);
        } else
        {
            nodes["GOResetBtnCover"].GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The run's next level costs continueCnt tickets. The button is covered when the player has
    /// none or fewer than that, so with continueCnt 3 and 2 tickets it is covered and shows "2/3".
    /// </summary>
    void SetRetryBtn(App.Net.Dungeon dungeon)
    {
        int ticket = dungeon.continueCnt;
        if (Global.Data.User.DungeonTicket.Count < 1 || Global.Data.User.DungeonTicket.Count < ticket)
        {
            nodes["GORetryBtnCover"].GameObject.SetActive(true);
        } else
        {
            nodes["GORetryBtnCover"].GameObject.SetActive(false);
        }

        string ticketStr = Global.Data.User.DungeonTicket.Count + "/" + ticket;
        nodes["LBRetryCost"].Label.text = ticketStr;
    }

    /// <summary>
    /// Toggles a hold by order index. It returns true when the index was added and false when it
    /// was removed. The reset button is refreshed each time because the price depends on the hold
    /// count.
    /// </summary>
    public bool AddHoldItems(int holdIdx)
    {
        if (holdItems.Contains(holdIdx))
        {
            holdItems.Remove(holdIdx);
            SetRewardResetBtn();
            return false;
        }

        holdItems.Add(holdIdx);
        SetRewardResetBtn();
        return true;
    }

    public bool CheckHoldItem(int holdIdx)
    {
        return holdItems.Contains(holdIdx);
    }
    
    #region EVent

    /// <summary>
    /// Claims the pending rewards, then returns to the DungeonJoin scene. GetRewardResp catches its
    /// own errors, so the scene loads whatever the result.
    /// </summary>
    void OnClickCloseBtn()
    {
        App.Net.DungeonRewardGet.Req req = new App.Net.DungeonRewardGet.Req();
        req.idx = Global.Manager.UI.Data.Dungeon.idx;
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
        Singleton<App.Net.ApiTrans>.Inst.Push(req, (string result, string reply, App.Net.ReqBase reqBase) =>
        {
            GetRewardResp(result, reply, reqBase);

            App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);
            Global.Manager.UI.Data.Dungeon.level = dungeon.NowLevel;
            Global.Manager.UI.Panel.LoadScene("DungeonJoin");

        });
    }

    /// <summary>
    /// The same ticket check as SetRetryBtn is repeated here, so a click does nothing when the
    /// player cannot pay.
    /// </summary>
    void OnClickRetryBtn()
    {
        App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);

        int ticket = dungeon.continueCnt;
        // The reward is claimed first; only after a successful claim is the level-up request
        // queued.
        if (Global.Data.User.DungeonTicket.Count < 1 || Global.Data.User.DungeonTicket.Count < ticket)
            return;

        App.Net.DungeonRewardGet.Req req = new App.Net.DungeonRewardGet.Req();
        req.idx = Global.Manager.UI.Data.Dungeon.idx;
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
        Singleton<App.Net.ApiTrans>.Inst.Push(req, (string result, string reply, App.Net.ReqBase reqBase) =>
        {
            // GetRewardResp catches and logs its own failures, so the result is checked here
            // before going on.
            GetRewardResp(result, reply, reqBase);
            if (result != "success")
                return;

            App.Net.Dungeon dng = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);
            Global.Manager.UI.Data.Dungeon.level = dng.NowLevel;
            Global.Manager.UI.Data.Dungeon.SetDungeonLevel();
            
            App.Net.DungeonLevelUp.Req reqLevelUp = new App.Net.DungeonLevelUp.Req();
            reqLevelUp.idx = Global.Manager.UI.Data.Dungeon.idx;
            reqLevelUp.joins = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon].Joins;
            
            // The reply is decoded a second time to read the arms count. continueCnt is sent only
            // when more than one arm was granted, otherwise the request keeps its default.
            var ack = reply.Decode<App.Net.DungeonRewardGet.Ack>();
            if (ack.rewards.arms.Count > 1)
            {
                reqLevelUp.continueCnt = ack.rewards.arms.Count;
            }
            
            // The level-up request goes onto the wait queue, and a connecting panel is shown until
            // OnOpenResp closes it.
            Singleton<App.Net.ApiTrans>.Inst.AddWaitQueue(reqLevelUp, OnOpenResp);
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
        });
    }

    /// <summary>
    /// Closes the connecting panel before checking the result, so it is dismissed on failure too. A
    /// non-success result is thrown and caught below, so callers receive no error.
    /// </summary>
    void GetRewardResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        try
        {
            GameObject obj = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
            obj.GetComponent<SubBasePanel>().EndPanel();

            if (result != "success")
                throw new Exception(result);
            App.Net.DungeonRewardGet.Ack ack = reply.Decode<App.Net.DungeonRewardGet.Ack>();
            // The dungeon entry from the reply replaces the stored one, which updates NowLevel and
            // continueRwd before callers read them.
            Global.Data.User.Dungeons[ack.dungeon.Index] = ack.dungeon;
            //아이템 갱신
            foreach (KeyValuePair<string, int> each in ack.rewards.box)
            {
                int idx = Convert.ToInt32(each.Key);
                Global.Data.User.AddBoxInven(idx, each.Value);
                Global.Data.User.OnAddBox(idx, each.Value);
            }
            

            // Each granted arm is added with the shared count from rewards.count.
            for (int a = 0; a < ack.rewards.arms.Count; a++)
            {
                int armsIdx = ack.rewards.arms[a];
                Global.Data.User.AddWeaponInven(armsIdx, ack.rewards.count);
            }
        }
        catch (Exception e)
        {
            AppLogger.OnException(e);
        }
    }

    /// <summary>
    /// Handles the queued level-up reply. It stores the returned dungeon as current, updates either
    /// ticket type only when present in the reply, resets the dungeon level data and loads the
    /// Dungeon scene.
    /// </summary>
    private void OnOpenResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        GameObject go = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
        go.GetComponent<SubBasePanel>().EndPanel();

        Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);
        App.Net.DungeonOpen.Ack ack = reply.Decode<App.Net.DungeonOpen.Ack>();

        Global.Data.User.CurrentDungeon = ack.dungeon.Index;
        Global.Data.User.Dungeons[ack.dungeon.Index] = ack.dungeon;
        if (ack.ticket != null)
            Global.Data.User.DungeonTicket.Set(ack.ticket);

        if (ack.goldTicket != null)
            Global.Data.User.GoldDungeonTicket.Set(ack.goldTicket);

        Global.Manager.UI.Data.Dungeon.SetDungeonLevel();
        Global.Manager.UI.Panel.LoadScene("Dungeon");
    }

    /// <summary>
    /// Sends the hold indices as locks and asks the server to reroll the other weapon rewards.
    /// </summary>
    public void OnClickRewardResetBtn()
    {
        int cnt = holdItems.Count;
        TBL.Data.CDungeonHold hold = new TBL.Data.CDungeonHold();
        if (Singleton<Table.Manager>.Inst.Reader.DungeonHold.ContainsKey(cnt + 1))
        {
             hold = Singleton<Table.Manager>.Inst.Reader.DungeonHold[cnt + 1];
        }

        int resetCost = hold.ByteBuffer == null ?  99999999 : hold.Price;

        // The same check that covers the button also blocks the request, so a covered button
        // cannot be bypassed.
        if (CheckRewardReset() == false)
        {
            return;
        }

        App.Net.DungeonResetReward.Req req = new App.Net.DungeonResetReward.Req();
        req.idx = Global.Manager.UI.Data.Dungeon.idx;
        req.locks = holdItems;
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);

        Singleton<App.Net.ApiTrans>.Inst.Push(req, (string result, string reply, App.Net.ReqBase reqBase) =>
        {
            // On success the new rewards replace continueRwd and the spent asset is set from
            // remain. holdItems is not cleared, so held weapons stay at the top of the rebuilt
            // list.
            if (result == "success")
            {
                GameObject go = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
                go.GetComponent<SubBasePanel>().EndPanel();

                App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(req.idx);
                App.Net.DungeonResetReward.Ack ack = reply.Decode<App.Net.DungeonResetReward.Ack>();
                dungeon.continueRwd = ack.rewards;
                if (ack.remain != null)
                {
                    Global.Data.User.Assets[(App.Enum.ASSET)ack.remain.idx].SetCost(ack.remain.value);
                    FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(ack.remain, "DungeonResetReward");
                }


                // Only the parts that a reroll can change are redrawn; the title and box list stay
                // as they are.
                SetWeaponItemList(dungeon);
                SetRetryBtn(dungeon);
                SetRewardResetBtn();
                ResetDiaCost();

            }
            else
            {
                // On failure the panel leaves for DungeonJoin instead of redrawing possibly stale
                // rewards.
                App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);
                Global.Manager.UI.Data.Dungeon.level = dungeon.NowLevel;
                Global.Manager.UI.Panel.LoadScene("DungeonJoin");
            }
        });
    }

    /// <summary>
    /// Opens the reward reset info panel, passing 1 as its data.
    /// </summary>
    void OnClickInfoBtn()
    {
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.DUNGEON_REWARD_RESET_PANEL,1);
    }

    #endregion

    /// <summary>
    /// Pairs an arms table row with its position in continueRwd.arms; the position is what
    /// holdItems stores.
    /// </summary>
    public class DungeonRewardWeaponItem
    {
        public int order;
        public TBL.Data.CArms data;
    }
}
