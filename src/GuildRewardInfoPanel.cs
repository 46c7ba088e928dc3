/*
 * Shows a guild reward panel with three tabs: candy discovery rewards, mimic box info and a candy
 * ranking. Only one content group is visible at a time. The first Init does one-time setup: node
 * lookup, click handlers, the spine character and BOX_INFO as the default tab. That Init, every
 * later Init and every tab click then run SetData, which sets the title, the tab highlight and the
 * content for nowType. The reward tab checks the user's own join entry and the guild's candy
 * totals against the CandyReward and Candy_Sum_Reward tables. The ranking tab copies and sorts
 * guild joins and feeds them to a wrap content through a pool of eight rows.
 */
using Core;
using Core.Utils;
using DG.Tweening;
using Spine.Unity;
using System.Collections.Generic;
using TBL;
using TBL.Data;
using UnityEngine;
using Table;
using static App.Net.Guild;
using App.Enum;
using static Global;

public class GuildRewardInfoPanel : TSBasePanel
{
    /// <summary>
    /// Child nodes of mainPanel keyed by object name. It is null until the first Init, and Init
    /// uses that to tell first-time setup apart from a reopen.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Controller for the spine character animation built in SetSpain and started once there.
    /// </summary>
    private App.UI.UIAnimationCtrl mimicAni;

    /// <summary>
    /// Tab kinds. Each value picks one title text, one highlighted tab button and one visible
    /// content group.
    /// </summary>
    public enum TYPE
    {
        CANDY_FIND_INFO = 0,
        BOX_INFO = 1,
        CANDY_RANK = 2
    }

    /// <summary>
    /// Current tab. It is set to BOX_INFO only on the first Init and afterwards changed by
    /// ClickTopBtn, so it is kept when the panel opens again.
    /// </summary>
    private TYPE nowType;
    /// <summary>
    /// Index into mimicDesc of the text now shown. SetMimicInfo resets it to 0 and NextDesc
    /// advances it with wrap-around.
    /// </summary>
    private int nowDesc = 0;
    private GameObject mimicSpain;
    /// <summary>
    /// Text ids shown one at a time in this order; each press of the description button moves to
    /// the next one.
    /// </summary>
    private List<string> mimicDesc = new List<string>() { "UI_GUILD_111", "UI_GUILD_112", "UI_GUILD_122", "UI_GUILD_113", "UI_GUILD_123", "UI_GUILD_114", };
    /// <summary>
    /// Node keys of the tab buttons. SetTapBtn resets all of them, and ClickTopBtn compares clicked
    /// object names against these same strings.
    /// </summary>
    private string[] SwapBtnGrps = new string[] { "GOFindInfoBtn", "GOBoxInfoBtn", "GORankBtn" };

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // First call only. Later calls go straight to SetData, so handlers are not bound twice and
        // the spine object is not created again.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            grid = nodes["GOItemGrid"].GameObject;
            wrap = grid.GetComponent<EFUIWrapContent>();
            prefabPool = new List<GameObject>();

            // SetEvent and SetSpain need nodes filled, since everything they touch is found by
            // node key.
            SetEvent();
            SetSpain();

            nowType = TYPE.BOX_INFO;
        }

        // Runs on every Init, so texts and data for the current tab are refreshed each time the
        // panel opens.
        SetData();
    }

    private void SetData()
    {
        SetTitle();
        SetTapBtn();
        SetPanel();
    }

    /// <summary>
    /// タイプによってのパネル表示
    /// </summary>
    private void SetPanel()
    {
        // Each branch activates its own group and deactivates the other two, so exactly one group
        // is visible afterwards.
        switch (nowType)
        {
            case TYPE.CANDY_FIND_INFO:
                {
                    SetCandyFindInfo();
                }
                break;

            case TYPE.BOX_INFO:
                {
                    SetMimicInfo();
                }
                break;

            case TYPE.CANDY_RANK:
                {
                    SetRankList();
                }
                break;
        }
    }

    /// <summary>
    /// ミミック情報
    /// </summary>
    private void SetMimicInfo()
    {
        nodes["GOMimicInfoGrp"].GameObject.SetActive(true);
        nodes["GORewardInfoGrp"].GameObject.SetActive(false);
        nodes["GOCandyRankListGrp"].GameObject.SetActive(false);

        // Restarts the description cycle at its first text whenever this tab is shown.
        nowDesc = 0;
        SetMimicDesc();
    }

    /// <summary>
    /// ランキング
    /// </summary>
    private void SetRankList()
    {
        nodes["GOMimicInfoGrp"].GameObject.SetActive(false);
        nodes["GORewardInfoGrp"].GameObject.SetActive(false);
        nodes["GOCandyRankListGrp"].GameObject.SetActive(true);

        SetList();
    }

    /// <summary>
    /// キャンディ発見情報
    /// </summary>
    private void SetCandyFindInfo()
    {
        nodes["GOMimicInfoGrp"].GameObject.SetActive(false);
        nodes["GORewardInfoGrp"].GameObject.SetActive(true);
        nodes["GOCandyRankListGrp"].GameObject.SetActive(false);

        // The order below matters. SetGroupRewardInfo resets every group reward row to its
        // unselected look and tier colour. Only after that does SetSelectGroupReward mark one row
        // white with its check and background.
        SetRewardCandyTitle();
        SetRewardCandyDesc();

        SetGroupRewardInfo();
        SetCandyTotal();
        SetSelectGroupReward();
        SetCandyCallengeInfo();
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        // All three tab buttons share one handler, which tells them apart by GameObject name.
        UIEventListener.Get(nodes["GOFindInfoBtn"].GameObject).onClick = ClickTopBtn;
        UIEventListener.Get(nodes["GOBoxInfoBtn"].GameObject).onClick = ClickTopBtn;
        UIEventListener.Get(nodes["GORankBtn"].GameObject).onClick = ClickTopBtn;
        UIEventListener.Get(nodes["GOMimicDescBtn"].GameObject).onClick = NextDesc;
    }

    private void SetTitle()
    {
        switch (nowType)
        {
            case TYPE.CANDY_FIND_INFO:
                {
                    nodes["LBTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_040"].Text;
                }
                break;

            case TYPE.BOX_INFO:
                {
                    nodes["LBTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_035"].Text;
                }
                break;

            case TYPE.CANDY_RANK:
                {
                    nodes["LBTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_039"].Text;
                }
                break;
        }
    }

    private void ClickTopBtn(GameObject go)
    {
        // Names must equal the keys in SwapBtnGrps. An unknown name leaves nowType unchanged, but
        // the panel is still redrawn.
        switch (go.name)
        {
            case "GOFindInfoBtn":
                {
                    nowType = TYPE.CANDY_FIND_INFO;
                }
                break;

            case "GOBoxInfoBtn":
                {
                    nowType = TYPE.BOX_INFO;
                }
                break;

            case "GORankBtn":
                {
                    nowType = TYPE.CANDY_RANK;
                }
                break;
        }

        SetData();
    }

    private void SetTapBtn()
    {
        // Every tab gets its deselected look first, so only the current tab ends up selected.
        for (int i = 0; i < SwapBtnGrps.Length; ++i)
        {
            nodes[SwapBtnGrps[i]].transform.Find("SelectedBg").gameObject.SetActive(false);
            nodes[SwapBtnGrps[i]].transform.Find("DeselectedBg").gameObject.SetActive(true);
        }

        string nodeKey = string.Empty;

        switch (nowType)
        {
            case TYPE.CANDY_FIND_INFO:
                {
                    nodeKey = "GOFindInfoBtn";
                }
                break;

            case TYPE.BOX_INFO:
                {
                    nodeKey = "GOBoxInfoBtn";
                }
                break;

            case TYPE.CANDY_RANK:
                {
                    nodeKey = "GORankBtn";
                }
                break;
        }

        nodes[nodeKey].transform.Find("SelectedBg").gameObject.SetActive(true);
        nodes[nodeKey].transform.Find("DeselectedBg").gameObject.SetActive(false);
    }

    private void NextDesc(GameObject go)
    {
        // Pre-increment, then wrap: with six ids, index 5 goes back to 0.
        if (++nowDesc >= mimicDesc.Count)
        {
            nowDesc = 0;
        }

        SetMimicDesc();
    }

    private void SetMimicDesc()
    {
        string id = mimicDesc[nowDesc];
        string desc = Global.Manager.UI.Util.UIText(id);

        // Only UI_GUILD_123 goes through string.Format, with the user's nickname, and it gets two
        // trailing line breaks. The other ids are shown as their text reads.
        switch (id)
        {
            case "UI_GUILD_123":
                {
                    desc = string.Format(desc, Global.Data.User.Nick) + "\n\n";
                }
                break;
        }

        nodes["LBMimicDesc"].Label.text = desc;
    }

    /// <summary>
    /// 小箱スパイン
    /// </summary>
    private void SetSpain()
    {
        // Called only from the first-time block of Init, so the character is loaded once per panel
        // instance.
        if (mimicSpain == null)
        {
            var ani = Global.Manager.Resource.LoadUiResource("Effects/UI/Guild");
            ani = Global.Manager.UI.Util.SetChild(nodes["GOCharacter"].GameObject, ani);
            ani.transform.localScale = new Vector3(130, 130, 1);
            ani.GetComponent<MeshRenderer>().sortingOrder = 250;

            var skeleton = ani.GetComponent<SkeletonAnimation>();
            var aniRow = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[6];
            // Key name and timing both come from MimicBoxAni row 6, and playback starts right
            // away.
            mimicAni = new App.UI.UIAnimationCtrl(skeleton, Global.Utils.ToKeyName(aniRow), Global.Utils.ToKeyTime(aniRow));
            mimicAni.OnStart();
        }
    }

    /// <summary>
    /// 発見したキャンディ
    /// </summary>
    private void SetCandyTotal()
    {
        string subValueText = Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_044"].Text;
        string subItemText = Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_045"].Text;

        // Only the user's own join entry counts. If the guild UUID has no entry or the entry has
        // no candy map, every amount below is 0.
        var guildJoinData = Global.Data.Guild.Data.joins.Find(x => x.uuid == Global.Data.User.GuildUUID);
        var candy = guildJoinData != null && guildJoinData.candy != null ? guildJoinData.candy : new App.Net.StringMap<int>();

        // Label numbering runs opposite to asset numbering: label 1 shows GUILD_CANDY3, label 2
        // shows GUILD_CANDY2 and label 3 shows GUILD_CANDY1. The map is keyed by the enum's int
        // value as a string, and a missing key counts as 0.
        float candyValue1 = candy.ContainsKey(((int)ASSET.GUILD_CANDY3).ToString()) ? candy[((int)ASSET.GUILD_CANDY3).ToString()] : 0;
        float candyValue2 = candy.ContainsKey(((int)ASSET.GUILD_CANDY2).ToString()) ? candy[((int)ASSET.GUILD_CANDY2).ToString()] : 0;
        float candyValue3 = candy.ContainsKey(((int)ASSET.GUILD_CANDY1).ToString()) ? candy[((int)ASSET.GUILD_CANDY1).ToString()] : 0;

        string candyRewardValue1 = GetCandyRewardCnt(ASSET.GUILD_CANDY3, candyValue1).ToString("n0");
        string candyRewardValue2 = GetCandyRewardCnt(ASSET.GUILD_CANDY2, candyValue2).ToString("n0");
        string candyRewardValue3 = GetCandyRewardCnt(ASSET.GUILD_CANDY1, candyValue3).ToString("n0");

        string nextCandyRewardValue1 = GetNextCandyRewardCnt(ASSET.GUILD_CANDY3, candyValue1).ToString("n0");
        string nextCandyRewardValue2 = GetNextCandyRewardCnt(ASSET.GUILD_CANDY2, candyValue2).ToString("n0");
        string nextCandyRewardValue3 = GetNextCandyRewardCnt(ASSET.GUILD_CANDY1, candyValue3).ToString("n0");

        // Each line shows the current count, then the reached tier index after the weapon grade
        // name that belongs to that candy.
        nodes["LBCandy1NowCnt"].Label.text = subValueText + " " + candyValue1.ToString("n0") + " " + subItemText + " ▶ " + Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmGradeName_005_02"].Text + "  " + candyRewardValue1 + " " + subItemText;
        nodes["LBCandy2NowCnt"].Label.text = subValueText + " " + candyValue2.ToString("n0") + " " + subItemText + " ▶ " + Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmGradeName_004_02"].Text + "  " + candyRewardValue2 + " " + subItemText;
        nodes["LBCandy3NowCnt"].Label.text = subValueText + " " + candyValue3.ToString("n0") + " " + subItemText + " ▶ " + Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmGradeName_003_02"].Text + "  " + candyRewardValue3 + " " + subItemText;

        nodes["LBCandy1NextCnt"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_125") + " ▶ " + nextCandyRewardValue1 + " " + subItemText;
        nodes["LBCandy2NextCnt"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_125") + " ▶ " + nextCandyRewardValue2 + " " + subItemText;
        nodes["LBCandy3NextCnt"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_125") + " ▶ " + nextCandyRewardValue3 + " " + subItemText;
    }

    /// <summary>
    /// Finds the reward tier that cnt reaches for one candy type. Rows are read in table order
    /// against the column for the type: Epic for GUILD_CANDY1, Legendry for GUILD_CANDY2 and
    /// Artifact for GUILD_CANDY3. The Index of the last row whose threshold cnt reaches is kept.
    /// Example with thresholds 10, 30 and 60 at indexes 1, 2 and 3: cnt 35 returns 2, cnt 5 returns
    /// 0 and cnt 70 returns 3.
    /// </summary>
    private int GetCandyRewardCnt(ASSET type, float cnt)
    {
        // No candy means no tier, and the table is not read.
        if (cnt == 0)
        {
            return 0;
        }

        TBL.CandyReward rwDataList = Singleton<Table.Manager>.Inst.Reader.CandyReward;
        var enumerator = rwDataList.GetEnumerator();
        int rewarEpic = 0;
        // Other asset types match no branch and leave the result at 0.
        while (enumerator.MoveNext())
        {
            var data = enumerator.Current.Value;

            if (type == ASSET.GUILD_CANDY1)
            {
                if (cnt < data.Epic)
                {
                    // The first row above cnt ends the walk, which assumes thresholds rise row by
                    // row in table order.
                    break;
                }

                rewarEpic = data.Index;
                continue;
            }
            else if (type == ASSET.GUILD_CANDY2)
            {
                if (cnt < data.Legendry)
                {
                    break;
                }

                rewarEpic = data.Index;
                continue;
            }
            else if (type == ASSET.GUILD_CANDY3)
            {
                if (cnt < data.Artifact)
                {
                    break;
                }

                rewarEpic = data.Index;
                continue;
            }
        }

        enumerator.Dispose();
        return rewarEpic;
    }

    /// <summary>
    /// Returns the threshold of the first row cnt has not reached, using the same column as
    /// GetCandyRewardCnt. With thresholds 10, 30 and 60, cnt 35 gives 60 and cnt 0 gives 10. Cnt 70
    /// gives 0, because no row lies above it.
    /// </summary>
    private int GetNextCandyRewardCnt(ASSET type, float cnt)
    {
        TBL.CandyReward rwDataList = Singleton<Table.Manager>.Inst.Reader.CandyReward;
        var enumerator = rwDataList.GetEnumerator();
        int rewarEpic = 0;
        while (enumerator.MoveNext())
        {
            var data = enumerator.Current.Value;
            if (type == ASSET.GUILD_CANDY1)
            {
                if (cnt < data.Epic)
                {
                    rewarEpic = data.Epic;
                    break;
                }
            }
            else if (type == ASSET.GUILD_CANDY2)
            {
                if (cnt < data.Legendry)
                {
                    rewarEpic = data.Legendry;
                    break;
                }
            }
            else if (type == ASSET.GUILD_CANDY3)
            {
                if (cnt < data.Artifact)
                {
                    rewarEpic = data.Artifact;
                    break;
                }
            }
        }

        enumerator.Dispose();

        return rewarEpic;
    }

    /// <summary>
    /// 個人報酬タイトル
    /// </summary>
    private void SetRewardCandyTitle()
    {
        string desc = Global.Manager.UI.Util.UIText("UI_GUILD_116");
        nodes["LBPlayerRewardTitle"].Label.text = string.Format(desc, Global.Data.User.Nick);
    }

    /// <summary>
    /// 個人報酬説明文
    /// </summary>
    private void SetRewardCandyDesc()
    {
        // The group text gets two bullet lines joined by a line break; the personal text gets one
        // bullet line.
        string desc = "▶ " + Global.Manager.UI.Util.UIText("UI_GUILD_118") + "\n";
        desc += "▶ " + Global.Manager.UI.Util.UIText("UI_GUILD_119");
        nodes["LBGroupRewardDesc"].Label.text = desc;

        string desc2 = "▶ " + Global.Manager.UI.Util.UIText("UI_GUILD_121");
        nodes["LBPlayerRewardDesc"].Label.text = desc2;
    }

    /// <summary>
    /// グループ報酬情報
    /// </summary>
    private void SetGroupRewardInfo()
    {
        // Row n of Candy_Sum_Reward, counted from 1 in table order, drives the child of
        // GORwInfoDescGrp named n. That group therefore needs one child per table row.
        var rwDataList = Singleton<Table.Manager>.Inst.Reader.Candy_Sum_Reward;
        var enumerator = rwDataList.GetEnumerator();

        int count = 1;
        while (enumerator.MoveNext())
        {
            var data = enumerator.Current.Value;
            var nodePar = nodes["GORwInfoDescGrp"].transform.Find(count.ToString());
            var nodeLabelCnt = nodePar.Find("LabelCnt").GetComponent<UILabel>();
            var nodeLabelReward = nodePar.Find("LabelReward").GetComponent<UILabel>();
            var sprArrow = nodePar.Find("Arrow").GetComponent<UISprite>();
            var checkPar = nodePar.Find("Check").gameObject;
            var selectPar = nodePar.Find("Bg").gameObject;

            // Clears any earlier selection mark; SetSelectGroupReward sets one again afterwards.
            checkPar.SetActive(false);
            selectPar.SetActive(false);

            nodeLabelCnt.text = data.CandySum.ToString();
            // Scans reward slots from the last one down, uses the first slot with a positive
            // amount, then stops.
            for (int i = data.ArmIDLength - 1; i >= 0; --i)
            {
                if (data.ArmReward(i) > 0)
                {
                    string txt = string.Format(Global.Manager.UI.Util.UIText("UI_GUILD_117"), data.ArmReward(i));

                    // ArmID 4 and ArmID 5 get their grade name and colour. For any other id, the
                    // reward label and colours keep what they had.
                    if (data.ArmID(i) == 4)
                    {
                        nodeLabelReward.text = Global.Manager.UI.Util.UIText("UI_ArmGradeName_004_02") + " " + txt;
                        nodeLabelCnt.color = new Color32(254, 133, 255, 255);
                        nodeLabelReward.color = new Color32(254, 133, 255, 255);
                        sprArrow.color = new Color32(254, 133, 255, 255);
                    }
                    else if (data.ArmID(i) == 5)
                    {
                        nodeLabelReward.text = Global.Manager.UI.Util.UIText("UI_ArmGradeName_005_02") + " " + txt;
                        nodeLabelCnt.color = new Color32(254, 140, 89, 255);
                        nodeLabelReward.color = new Color32(254, 140, 89, 255);
                        sprArrow.color = new Color32(254, 140, 89, 255);
                    }

                    break;
                }
            }

            count++;
        }

        enumerator.Dispose();
    }

    /// <summary>
    /// グループ報酬：現在の選択
    /// </summary>
    private void SetSelectGroupReward()
    {
        // Marks the row for the guild's current candy total, where writeCount counts rows already
        // passed. A total below a row's CandySum marks the previous row; a total above the last
        // row's CandySum marks the last row. Example with sums 100, 300 and 600: a total of 350
        // passes rows 1 and 2, then is below 600, so child 2 is marked. A total of 700 marks child
        // 3, and 50 marks none.
        var rwDataList = Singleton<Table.Manager>.Inst.Reader.Candy_Sum_Reward;
        var enumerator = rwDataList.GetEnumerator();

        int targetCount = rwDataList.Count;
        int writeCount = 0;

        while (enumerator.MoveNext())
        {
            var data = enumerator.Current.Value;
            // A row whose CandyID is missing from the guild's candy map ends the search with
            // nothing marked.
            if (Global.Data.Guild.Data.candy.ContainsKey(data.CandyID))
            {
                int GuildsumCandy = Global.Data.Guild.Data.candy[data.CandyID];
                int count = 0;

                if (GuildsumCandy < data.CandySum)
                {
                    // A total below the first row's sum has no reached row to mark.
                    if (writeCount < 1)
                    {
                        break;
                    }

                    count = writeCount;
                }
                // A total exactly equal to CandySum takes neither branch, so that row counts as
                // passed and the loop moves on.
                if (GuildsumCandy > data.CandySum)
                {
                    if (writeCount + 1 == targetCount)
                    {
                        count = ++writeCount;
                    }
                }
                if (count > 0)
                {
                    // count is 1-based, matching the child names that SetGroupRewardInfo uses.
                    var nodePar = nodes["GORwInfoDescGrp"].transform.Find(count.ToString());
                    var nodeLabelCnt = nodePar.Find("LabelCnt").GetComponent<UILabel>();
                    var nodeLabelReward = nodePar.Find("LabelReward").GetComponent<UILabel>();
                    var sprArrow = nodePar.Find("Arrow").GetComponent<UISprite>();
                    var checkPar = nodePar.Find("Check").gameObject;
                    var selectPar = nodePar.Find("Bg").gameObject;

                    checkPar.SetActive(true);
                    selectPar.SetActive(true);

                    // White replaces the tier colour that SetGroupRewardInfo gave the marked row.
                    nodeLabelCnt.color = new Color32(255, 255, 255, 255);
                    nodeLabelReward.color = new Color32(255, 255, 255, 255);
                    sprArrow.color = new Color32(255, 255, 255, 255);

                    break;
                }
                else
                {
                    writeCount++;
                }
            }
            else
            {
                break;
            }
        }

        enumerator.Dispose();
    }

    /// <summary>
    /// 挑戦情報
    /// </summary>
    private void SetCandyCallengeInfo()
    {
        // The no-goal group shows outside the season challenge. Goal and reward texts are written
        // only inside it, so otherwise they keep their earlier text.
        nodes["GONoneCandyGoalGrp"].GameObject.SetActive(!GuildUtil.IsInSeasonChallenge());
        if (GuildUtil.IsInSeasonChallenge())
        {
            nodes["LBCandy1Goal"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_183") + " ▶ " + GuildUtil.GetAmountSeasonGoal().ToString("n0") + Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_045"].Text;
            // Both bonus amounts are looked up with the user's current challenge goal index.
            nodes["LBCandy1Reward"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_010") + " ▶ " + Global.Manager.UI.Util.UIText("UI_ArmGradeName_005_02") + " " + GuildUtil.GetBonusRewardAmountWeapon(Global.Data.User.OreChallenge.goalIndex).ToString("n0") + Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_045"].Text + " + " + Global.Manager.UI.Util.UIText("UI_ETC_057") + " " + GuildUtil.GetBonusRewardAmountGem(Global.Data.User.OreChallenge.goalIndex).ToString("n0") + Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_045"].Text;
        }

        // The completion mark is set whether or not a challenge is running.
        nodes["GOCompleteGrp"].GameObject.SetActive(GuildUtil.IsSuccessChallenge());
    }

    #region リスト部分
    /// <summary>
    /// Wrap content on the item grid; it calls OnInitializeItem to fill rows.
    /// </summary>
    private EFUIWrapContent wrap;
    private GameObject grid;
    /// <summary>
    /// Row objects made by AllcateIcon. Its size keeps SetList from creating rows again.
    /// </summary>
    private List<GameObject> prefabPool;
    /// <summary>
    /// Guild members in rank order. The list is rebuilt by each SetListItem and read by index in
    /// OnInitializeItem.
    /// </summary>
    private List<Join> nowItems;

    private void SetList()
    {
        SetListItem();

        // Rows are created only while fewer than eight exist, so the first call makes eight and
        // later calls reuse them through the wrap callback. Slots past the member count start
        // hidden.
        if (prefabPool.Count < 8)
        {
            for (int i = 0; i < 8; ++i)
            {
                if (nowItems.Count > i)
                {
                    AllcateIcon(nowItems[i], i);
                }
                else
                {
                    AllcateIcon(null, i);
                }
            }
        }
    }

    private void SetListItem()
    {
        // The reused list is cleared, so it holds only the current joins.
        if (nowItems == null)
        {
            nowItems = new List<Join>();
        }
        else
        {
            nowItems.Clear();
        }

        var enumerator = Global.Data.Guild.Data.joins.GetEnumerator();
        while (enumerator.MoveNext())
        {
            nowItems.Add(enumerator.Current);
        }
        enumerator.Dispose();

        // Sorts members in descending order of candy plus accumulated amount for GUILD_CANDY3.
        // Ties are broken by GUILD_CANDY2, then by GUILD_CANDY1. Example: A and B both have 5 of
        // CANDY3, A has 2 of CANDY2 and B has 4, so B comes first.
        nowItems.Sort((x, y) =>
        {
            int ret = 0;
            int UP_num = 0;
            int DOWN_num = 0;

            UP_num = GetSumAccumCandy(x, ASSET.GUILD_CANDY3);
            DOWN_num = GetSumAccumCandy(y, ASSET.GUILD_CANDY3);
            // Negating the comparison gives descending order.
            ret = -1 * UP_num.CompareTo(DOWN_num);
            if (ret != 0)
            {
                return ret;
            }

            UP_num = GetSumAccumCandy(x, ASSET.GUILD_CANDY2);
            DOWN_num = GetSumAccumCandy(y, ASSET.GUILD_CANDY2);
            ret = -1 * UP_num.CompareTo(DOWN_num);
            if (ret != 0)
            {
                return ret;
            }

            UP_num = GetSumAccumCandy(x, ASSET.GUILD_CANDY1);
            DOWN_num = GetSumAccumCandy(y, ASSET.GUILD_CANDY1);
            ret = -1 * UP_num.CompareTo(DOWN_num);

            return ret;
        });

        // Bound before SortList, which works from the list just sorted.
        wrap.onInitializeItem = OnInitializeItem;

        SortList();
    }

    /// <summary>
    /// Adds zero entries for a missing type into the member's candy and accum dictionaries, so
    /// later lookups always find the key. A member without a candy dictionary counts 0 candy.
    /// </summary>
    private int GetSumAccumCandy(Join join, ASSET type)
    {
        if (join.candy != null && !join.candy.ContainsKey((int)type))
        {
            join.candy[(int)type] = 0;
        }

        if (!join.accum.ContainsKey((int)type))
        {
            join.accum[(int)type] = 0;
        }

        return (join.candy != null ? join.candy[(int)type] : 0) + join.accum[(int)type];
    }

    /// <summary>
    /// Creates one ranking row under the grid; rank is the 0-based position passed to the row.
    /// </summary>
    private void AllcateIcon(Join item, int rank)
    {
        var icon = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildRankStageItem");
        Global.Manager.UI.Util.SetChild(grid, icon);

        if (item != null)
        {
            var stageItem = icon.GetComponent<GuildRankStageItem>();
            stageItem.Init(item, GuildRankStageItem.CANDY_TYPE.ACCUM, rank);

            icon.SetActive(true);
        }
        else
        {
            icon.SetActive(false);
        }

        prefabPool.Add(icon);
    }

    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // realIndex may be negative, so its absolute value is used as the position. Positions past
        // the member list hide the row.
        if (nowItems.Count > Mathf.Abs(realIndex))
        {
            var item = nowItems[Mathf.Abs(realIndex)];
            var stageItem = go.GetComponent<GuildRankStageItem>();
            stageItem.Init(item, GuildRankStageItem.CANDY_TYPE.ACCUM, Mathf.Abs(realIndex));
            // The row object is renamed to the member's nickname.
            go.name = item.nick.ToString();

            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    private void SortList()
    {
        // Uses nowItems.Count, so it must follow SetListItem's rebuild.
        wrap.SetMinMaxIndex(nowItems.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }
    #endregion リスト部分
}
