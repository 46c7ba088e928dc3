/// <summary>
/// Lets the user pick a candy reward goal above their best record and pay an entry fee to set it as
/// their challenge. The first Init wires the buttons. Every Init resets the selection, shows a
/// target score, rebuilds up to 15 goal rows from the reward table, and updates the disabled cover.
/// Rows report a selection through SetChallangeIndex. The challenge button sends an OreChallengeSet
/// request with the selected index; on success it stores the remaining diamonds and the new
/// challenge, refreshes the guild panel and closes, and otherwise it shows a popup.
/// </summary>
public class GuildCandyChallengePanel : TSBasePanel
{
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject buttonChallengeDisabledCoverObj;
    [UnityEngine.SerializeField]
    private UIGrid itemGrid;
    [UnityEngine.SerializeField]
    private UIButton buttonChallenge;
    [UnityEngine.SerializeField]
    private UIButton buttonClose;
    [UnityEngine.SerializeField]
    private UILabel labelBestScore;
    [UnityEngine.SerializeField]
    private UILabel labelCost;
    private System.Collections.Generic.List<GuildOreChallengeListItem> items;
    /// <summary>
    /// 0 until the first Init, which sets it to 1 so events are wired only once.
    /// </summary>
    private int isInit;
    private System.Collections.Generic.List<TBL.Data.CCandyReward> targetList;
    /// <summary>
    /// Selected goal index; 0 means nothing is selected.
    /// </summary>
    private int targetIndex;
    
    public GuildCandyChallengePanel()
    {
        this.items = new System.Collections.Generic.List<GuildOreChallengeListItem>();
        this.targetList = new System.Collections.Generic.List<TBL.Data.CCandyReward>();
        return;
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        if (this.isInit.Equals(0))
        {
            this.isInit = 1;
            this.SetEvents();
        }
        this.targetIndex = 0;
        int bestScore = Global.Data.User.BestCandyRecord;
        // When the best record is positive, or zero with an existing OreChallenge, the shown score
        // becomes the Artifact of the first reward, in enumeration order, that exceeds it. For
        // example, a best of 120 with Artifacts 100, 150, 200 shows 150. If no reward exceeds it,
        // the raw best is shown.
        if (bestScore > 0 || (bestScore == 0 && Global.Data.User.OreChallenge != null))
        {
            System.Collections.Generic.Dictionary<int, TBL.Data.CCandyReward>.Enumerator enumerator = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CandyReward.GetEnumerator();
            while (enumerator.MoveNext())
            {
                TBL.Data.CCandyReward reward = enumerator.Current.Value;
                if (reward.Artifact > bestScore)
                {
                    bestScore = reward.Artifact;
                    break;
                }
            }
            enumerator.Dispose();
        }
        this.labelBestScore.text = System.String.Format(Global.Manager.UI.Util.UIText("UI_GUILD_193"), bestScore);
        this.SetListItems();
        this.buttonChallengeDisabledCoverObj.SetActive(!this.IsEnableOreChallengeSet());
        return;
    }

    private void SetListItems()
    {
        // Previous rows go back to the pool before the list is rebuilt.
        this.items.ForEach(item => Core.Utils.SimplePool.Despawn(item.gameObject));
        this.items.Clear();
        // The cap is checked before each entry, so at most 15 rewards above the best record are
        // kept, in enumeration order.
        int remaining = 15;
        this.targetList.Clear();
        System.Collections.Generic.Dictionary<int, TBL.Data.CCandyReward>.Enumerator enumerator = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CandyReward.GetEnumerator();
        while (enumerator.MoveNext())
        {
            TBL.Data.CCandyReward reward = enumerator.Current.Value;
            if (remaining <= 0)
            {
                break;
            }
            if (reward.Artifact > Global.Data.User.BestCandyRecord)
            {
                this.targetList.Add(reward);
                remaining--;
            }
        }
        enumerator.Dispose();
        for (int index = 0; index < this.targetList.Count; index++)
        {
            GuildOreChallengeListItem listItem = this.CreateGuildOreChallengeListItem();
            // The local scale is forced to one, because SetParent with false keeps whatever local
            // scale the spawned object had.
            listItem.transform.localScale = UnityEngine.Vector3.one;
            listItem.Init(this.targetList[index]);
            this.items.Add(listItem);
        }
        this.itemGrid.Reposition();
        return;
    }

    private GuildOreChallengeListItem CreateGuildOreChallengeListItem()
    {
        UnityEngine.GameObject prefab = (UnityEngine.GameObject)UnityEngine.Resources.Load("UI/Guild/GuildGoalItem");
        GuildOreChallengeListItem listItem = Core.Utils.SimplePool.Spawn(prefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity).GetComponent<GuildOreChallengeListItem>();
        listItem.transform.SetParent(this.itemGrid.transform, false);
        listItem.transform.SetAsLastSibling();
        listItem.gameObject.SetActive(true);
        return listItem;
    }

    /// <summary>
    /// Each row compares its own Idx with the selection to set its focus, so at most the matching
    /// rows are focused.
    /// </summary>
    public void SetChallangeIndex(int idx)
    {
        this.targetIndex = idx;
        this.items.ForEach(i => i.SetFocus(this.targetIndex == i.Idx));
        this.buttonChallengeDisabledCoverObj.SetActive(!this.IsEnableOreChallengeSet());
        return;
    }

    private void SetEvents()
    {
        EventDelegate.Add(this.buttonChallenge.onClick, new EventDelegate.Callback(this.OnClickButtonChallenge));
        EventDelegate.Add(this.buttonClose.onClick, new EventDelegate.Callback(this.OnClickButtonClose));
        return;
    }

    private void OnClickButtonChallenge()
    {
        this.ReqOreChallengeSet();
        return;
    }

    private void OnClickButtonClose()
    {
        this.EndPanel();
        return;
    }

    /// <summary>
    /// The challenge is enabled only when the diamonds cover the CONST entry fee, a nonzero index
    /// is selected, and the selected reward in targetList has a non-null ByteBuffer.
    /// </summary>
    private bool IsEnableOreChallengeSet()
    {
        if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < (Core.BigInt.BigInteger)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["OreChallenge_EntryFee"].Value)
        {
            return false;
        }
        if (this.targetIndex == 0)
        {
            return false;
        }
        if (this.targetList.Find(x => x.Index == this.targetIndex).ByteBuffer == null)
        {
            return false;
        }
        return true;
    }

    private void ReqOreChallengeSet()
    {
        // The same check behind the cover is repeated, so no request is sent while it fails.
        if (!this.IsEnableOreChallengeSet())
        {
            return;
        }
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();
        App.Net.OreChallengeSet.Req req = new App.Net.OreChallengeSet.Req();
        req.goalIndex = this.targetIndex;
        Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(req, new App.Net.OnNetRecv((string result, string reply, App.Net.ReqBase reqBase) =>
        {
            // The selection is cleared on every reply, success or failure.
            this.targetIndex = 0;
            Global.Manager.UI.Panel.EndSmallConnectingPanel();
            if (result == "success")
            {
                App.Net.OreChallengeSet.Ack ack = Core.Utils.NJson.Decode<App.Net.OreChallengeSet.Ack>(reply);
                // remain is optional in the reply; the diamond cost is set only when it is
                // present.
                if (ack.remain != null)
                {
                    Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(ack.remain.value);
                }
                Global.Data.User.OreChallenge = ack.oreChallenge;
                UnityEngine.GameObject guildPanel = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.GUILD_PANEL);
                if (null != guildPanel)
                {
                    guildPanel.GetComponent<GuildPanel>().RefreshGuildInfoGroup();
                }
                this.EndPanel();
            }
            else
            {
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[]{Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result)});
            }
        }));
        return;
    }
}
