/*
 * Shows the defense battle ranking with two tabs, yesterday and today, each with its own ranking
 * list, wrap content and player entry. Init stores the four data sets, wires the tab buttons once
 * and opens the today tab. Every tab change goes through SetData, which toggles the tab highlights
 * and wraps, builds that wrap's row objects the first time, fills the player's row through
 * MyRankInfo, and calls RankSortList to reset the wrap for the selected list. The OnInitialize
 * callbacks then fill rows from the matching list. curPanelType is the shared state that each of
 * these steps branches on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;
using App.Net;
using Core.Utils;

public class DefenseBattleRankInfoRankGroup : MonoBehaviour
{
    /// <summary>
    /// Fills the player's own rank row; its labels and sprites are assigned in the inspector on the
    /// group.
    /// </summary>
    [Serializable]
    public class MyRankInfo
    {
        [SerializeField]
        private GameObject go;
        [SerializeField]
        private GameObject guildFlagObj;
        [SerializeField]
        private UILabel labelRank;
        [SerializeField]
        private UILabel labelLv;
        [SerializeField]
        private UILabel labelName;
        [SerializeField]
        private UILabel labelGuild;
        [SerializeField]
        private UILabel labelWave;
        [SerializeField]
        private UILabel labelTime;
        [SerializeField]
        private UISprite iconGuildMark;
        [SerializeField]
        private UISprite iconGuildFlag;

        /// <summary>
        /// With null, the row is built from the local user and guild data, and rank, wave and time
        /// show "-". Otherwise every field comes from r and r.context, which must both be non-null.
        /// </summary>
        public void SetData(MineRanking r)
        {
            if (r == null)
            {
                labelRank.text = "-";
                labelLv.text = Global.Data.User.PartyLv.ToString();
                if (string.IsNullOrEmpty(Global.Data.User.Nick))
                {
                    labelName.text = string.Empty;
                }
                else
                {
                    labelName.text = Global.Data.User.Nick;
                }

                // In the null path the guild flag is shown only when the local user has guild
                // data; with none, the guild label is emptied.
                if (Global.Data.Guild.Data == null)
                {
                    guildFlagObj.SetActive(false);
                    labelGuild.text = string.Empty;
                }
                else
                {
                    guildFlagObj.SetActive(true);
                    labelGuild.text = Global.Data.Guild.Data.name;

                    App.Net.Guild.Emblem emblem = Global.Data.Guild.Data.emblem;
                    if (emblem != null)
                    {
                        var guildIconTable = Singleton<Table.Manager>.Inst.Reader.GuildIcon;
                        // Emblem values below 1 are raised to 1 before the GuildIcon lookup, so bg
                        // 0 reads row 1's BGColor. Values are not capped above.
                        int bgIndex = emblem.bg < 1 ? 1 : emblem.bg;
                        int clolrIndex = emblem.color < 1 ? 1 : emblem.color;
                        int markIndex = emblem.mark < 1 ? 1 : emblem.mark;
                        iconGuildFlag.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTable[bgIndex].BGColor);
                        iconGuildMark.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTable[clolrIndex].IconColor);
                        iconGuildMark.spriteName = guildIconTable[markIndex].Icon;
                    }
                }

                labelWave.text = "-";
                labelTime.text = "-";
            }
            else
            {
                labelRank.text = r.ranking.ToString();
                labelLv.text = r.context.partyLv.ToString();
                if (string.IsNullOrEmpty(r.context.nick))
                {
                    labelName.text = string.Empty;
                }
                else
                {
                    labelName.text = r.context.nick;
                }

                // In this path guild membership is judged by a non-empty guild name, not by guild
                // data.
                if (string.IsNullOrEmpty(r.context.guildName))
                {
                    guildFlagObj.SetActive(false);
                    labelGuild.text = string.Empty;
                }
                else
                {
                    guildFlagObj.SetActive(true);
                    labelGuild.text = r.context.guildName;
                    App.Net.Guild.Emblem emblem = r.context.emblem;
                    // Without an emblem the flag is still shown and keeps whatever colors and
                    // sprite it last had.
                    if(emblem != null)
                    {
                        var guildIconTable = Singleton<Table.Manager>.Inst.Reader.GuildIcon;
                        int bgIndex = emblem.bg < 1 ? 1 : emblem.bg;
                        int clolrIndex = emblem.color < 1 ? 1 : emblem.color;
                        int markIndex = emblem.mark < 1 ? 1 : emblem.mark;
                        iconGuildFlag.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTable[bgIndex].BGColor);
                        iconGuildMark.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTable[clolrIndex].IconColor);
                        iconGuildMark.spriteName = guildIconTable[markIndex].Icon;
                    }
                    
                }

                // The wave label shows context.idx; playTime is formatted as seconds with argument
                // 2.
                labelWave.text = r.context.idx.ToString();
                labelTime.text = Global.Manager.UI.Util.ConvertSecToTimeString(r.context.playTime, 2);
            }
        }
        
    }
    /// <summary>
    /// Selects the shown tab. Invalid is the value before Init, and no tab branch in SetData or
    /// RankSortList matches it.
    /// </summary>
    public enum PanelType : int
    {
        Invalid = 0
        , Yesterday
        , Today
    }

    /// <summary>
    /// Scroll rows for the yesterday tab, fed from prevRankingList; wrapCurrent does the same for
    /// today and currRankingList.
    /// </summary>
    [SerializeField]
    private EFUIWrapContent wrapPrevious;
    [SerializeField]
    private EFUIWrapContent wrapCurrent;
    [SerializeField]
    UnityEngine.GameObject emptyRankingObj;

    [SerializeField]
    private MyRankInfo myRankInfo;
    [SerializeField]
    private UIButton btnTabYesterday;
    [SerializeField]
    private UIButton btnTabToday;

    [SerializeField]
    private GameObject tabYesterdaySelectedObj;
    [SerializeField]
    private GameObject tabTodaySelectedObj;


    // data
    private int isInit = 0;
    /// <summary>
    /// prev fields hold yesterday's data and curr fields hold today's; Init replaces all four
    /// references.
    /// </summary>
    private List<MineRanking> prevRankingList = new List<MineRanking>();
    private List<MineRanking> currRankingList = new List<MineRanking>();
    private MineRanking prevMyRanking;
    private MineRanking currMyRanking;

    private PanelType curPanelType = PanelType.Invalid;

    /// <summary>
    /// Row objects for each wrap. Each list is null until its tab is first shown, and the SetList
    /// methods use that null check to build rows only once.
    /// </summary>
    private List<GameObject> prevItemList;
    private List<GameObject> currItemList;

    /// <summary>
    /// Tab handlers are attached only on the first call, while every call resets the view to the
    /// today tab. The lists are stored by reference.
    /// </summary>
    public void Init(List<MineRanking> prevRankingList, List<MineRanking> currRankingList, MineRanking prevMyRanking, MineRanking currMyRanking)
    {
        if (isInit.Equals(0))
        {
            isInit = 1;
            SetEvents();
        }
        this.prevRankingList = prevRankingList;
        this.currRankingList = currRankingList;
        this.prevMyRanking = prevMyRanking;
        this.currMyRanking = currMyRanking;
        curPanelType = PanelType.Today;
        SetData();
    }

    /// <summary>
    /// Callbacks are assigned and the active wrap is enabled before the rows are built and
    /// RankSortList re-sorts. emptyRankingObj shows when the selected list has no entries.
    /// </summary>
    private void SetData()
    {
        wrapPrevious.onInitializeItem = OnInitializePreviousItem;
        wrapCurrent.onInitializeItem = OnInitializeCurrentItem;
        tabYesterdaySelectedObj.SetActive(curPanelType == PanelType.Yesterday);
        tabTodaySelectedObj.SetActive(curPanelType == PanelType.Today);
        wrapPrevious.gameObject.SetActive(curPanelType == PanelType.Yesterday);
        wrapCurrent.gameObject.SetActive(curPanelType == PanelType.Today);


        switch (curPanelType)
        {
            case PanelType.Yesterday:
                SetListPrevious();
                myRankInfo.SetData(prevMyRanking);
                emptyRankingObj.SetActive(prevRankingList.Count <= 0);
                break;
            case PanelType.Today:
                SetListCurrent();
                myRankInfo.SetData(currMyRanking);
                emptyRankingObj.SetActive(currRankingList.Count <= 0);
                break;

        }
        
        RankSortList();
    }
    
    /// <summary>
    /// Creates nine row objects under the yesterday wrap the first time this tab opens. The row
    /// count is fixed and does not depend on the list length.
    /// </summary>
    private void SetListPrevious()
    {
        if (prevItemList == null)
        {
            prevItemList = new List<GameObject>();
            for (int index = 0; index < 9; index++)
            {
                if (prevItemList.Count > index)
                {
                    RankAllcateIcon(prevRankingList[(index)]);
                }
                else
                {
                    RankAllcateIcon(null);
                }
            }
        }
    }

    /// <summary>
    /// Same as SetListPrevious, but for the today wrap and currItemList.
    /// </summary>
    private void SetListCurrent()
    {
        if (currItemList == null)
        {
            currItemList = new List<GameObject>();
            for (int index = 0; index < 9; index++)
            {
                if (currItemList.Count > index)
                {
                    RankAllcateIcon(currRankingList[(index)]);
                }
                else
                {
                    RankAllcateIcon(null);
                }
            }
        }
    }

    /// <summary>
    /// Creates a row under the wrap of the current tab and records it in that tab's item list, so
    /// curPanelType must already be set. A null item leaves the row inactive.
    /// </summary>
    private void RankAllcateIcon(MineRanking item)
    {
        var prefab = Global.Manager.Resource.LoadUiResource("UI/DefenseBattle/DefenseBattleRankInfoItem", true);
        switch (curPanelType)
        {
            case PanelType.Yesterday:
                Global.Manager.UI.Util.SetChild(wrapPrevious.gameObject, prefab);
                if (item != null)
                {
                    var itemPrefab = prefab.GetComponent<DefenseBattleRankListItem>();
                    itemPrefab.Init(item);
                    prefab.SetActive(true);
                }
                else
                {
                    prefab.SetActive(false);
                }
                prevItemList.Add(prefab);
                break;
            case PanelType.Today:
                Global.Manager.UI.Util.SetChild(wrapCurrent.gameObject, prefab);
                if (item != null)
                {
                    var itemPrefab = prefab.GetComponent<DefenseBattleRankListItem>();
                    itemPrefab.Init(item);
                    prefab.SetActive(true);
                }
                else
                {
                    prefab.SetActive(false);
                }
                currItemList.Add(prefab);
                break;
        }
        
    }

    /// <summary>
    /// Does nothing while another tab is active. realIndex can be negative, so its absolute value
    /// is the list position: realIndex -3 reads prevRankingList[3]. Positions past the end hide the
    /// row, which lets the nine rows serve short lists.
    /// </summary>
    public void OnInitializePreviousItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (curPanelType != PanelType.Yesterday)
            return;

        if (prevRankingList.Count > Mathf.Abs(realIndex))
        {
            MineRanking itemData = prevRankingList[(Mathf.Abs(realIndex))];
            var item = go.GetComponent<DefenseBattleRankListItem>();
            item.Init(itemData);
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }
    /// <summary>
    /// Mirrors OnInitializePreviousItem for the today tab and currRankingList.
    /// </summary>
    public void OnInitializeCurrentItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (curPanelType != PanelType.Today)
            return;

        if (currRankingList.Count > Mathf.Abs(realIndex))
        {
            MineRanking itemData = currRankingList[(Mathf.Abs(realIndex))];
            var item = go.GetComponent<DefenseBattleRankListItem>();
            item.Init(itemData);
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the active wrap's index range to its list count, then resets clipping and re-sorts the
    /// rows for the new data.
    /// </summary>
    private void RankSortList()
    {
        switch (curPanelType)
        {
            case PanelType.Yesterday:
                wrapPrevious.SetMinMaxIndex(prevRankingList.Count);
                wrapPrevious.ResetClipping();
                wrapPrevious.SortBasedOnScrollMovement();
                break;
            case PanelType.Today:
                wrapCurrent.SetMinMaxIndex(currRankingList.Count);
                wrapCurrent.ResetClipping();
                wrapCurrent.SortBasedOnScrollMovement();
                break;
        }        
    }
    
    #region event
    private void SetEvents()
    {
        EventDelegate.Add(btnTabYesterday.onClick, OnClickBtnTabYesterday);
        EventDelegate.Add(btnTabToday.onClick, OnClickBtnTabToday);
    }

    /// <summary>
    /// A click on the tab already shown is ignored; otherwise the tab switches and SetData rebuilds
    /// the view.
    /// </summary>
    private void OnClickBtnTabYesterday()
    {
        if (curPanelType == PanelType.Yesterday)
            return;

        curPanelType = PanelType.Yesterday;
        SetData();
    }

    private void OnClickBtnTabToday()
    {
        if (curPanelType == PanelType.Today)
            return;

        curPanelType = PanelType.Today;
        SetData();
    }
    #endregion
}
