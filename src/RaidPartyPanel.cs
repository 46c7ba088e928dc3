/*
 * Lets the player build a raid team of up to five main and five standby characters for one guild
 * raid, then save it, start a battle or start a practice run. Init resets both slot lists to five
 * zeros, fills them from the user's stored RaidJoins entry, builds the eligible character list and
 * the reusable UI rows once, and draws everything. The public selection and placement methods edit
 * mainPartyLists and subPartyLists, where 0 marks an empty slot, and each edit ends in
 * RefreshItem, which redraws rows, counts and buttons. Requests pack out empty slots before
 * sending and pad back to five slots if the panel stays open. Update polls the current battle
 * every frame to drive the alarm.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using App.Net;
using System.Linq;
using Core.Utils;
using Core.BigInt;

/// <summary>
/// 파티 수정 UI
/// </summary>
public class RaidPartyPanel : TSBasePanel
{
    /// <summary>
    /// Picks which slot list AddSelectPartyList writes into when an explicit slot index is given.
    /// </summary>
    public enum ListType
    {
        Main,
        Sub
    }

    /// <summary>
    /// Child nodes keyed by name, gathered once on the first Init and reused on every later Init.
    /// </summary>
    Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Scrolling grid that recycles the rows in partyListPrefabs; PartyOnInitializeItem fills each
    /// row as it comes into view.
    /// </summary>
    EFUIWrapContent partyListWrap;
    /// <summary>
    /// Pool of 16 row objects, created on the first Init only and never rebuilt.
    /// </summary>
    List<GameObject> partyListPrefabs;
    /// <summary>
    /// Five slot widgets per list, one for each entry of mainPartyLists or subPartyLists.
    /// </summary>
    List<RaidPartyItem> mainSelectPartyPrefabs;
    List<RaidPartyItem> subSelectPartyPrefabs;

    /// <summary>
    /// Character idx values eligible for this raid, in inventory enumeration order; this is the
    /// data behind the scrolling grid.
    /// </summary>
    List<int> partyListItems;

    /// <summary>
    /// Always five entries while the panel is idle, with 0 for an empty slot; RemoveEmptyItem packs
    /// them only for the length of a request.
    /// </summary>
    List<int> mainPartyLists;
    List<int> subPartyLists;

    /// <summary>
    /// Character idx picked by the first tap in SetSelectPartyItem; 0 means nothing is picked.
    /// </summary>
    int selectPartyItem;

    /// <summary>
    /// Key into the Guild_Raid table, passed in as data[0].
    /// </summary>
    int nowRaidIdx;

    /// <summary>
    /// Optional boss state passed as data[1]; when it or its raid is null, battle, practice,
    /// ranking and the alarm all stay disabled.
    /// </summary>
    App.Net.RaidBossInfo.Ack raidBossInfo;

    /// <summary>
    /// The entry in the guild's joins whose uuid equals the user's GuildUUID; its RaidNum is
    /// compared with Raid_Battle_Count.
    /// </summary>
    App.Net.Guild.Join myGuildInfo;

    TBL.Data.CGuild_Raid raidTableInfo;

    const int selectItemNum = 5;

    /// <summary>
    /// data[0] must be an int raid index; data[1], if present, must be a RaidBossInfo.Ack. The call
    /// order matters: slots are filled before the rows and widgets are drawn, and buttons are
    /// updated only after the slots exist.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Lookup, grid hook, list and click handlers are set up only once, so reopening the panel
        // does not register the handlers again.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);

            partyListWrap = nodes["GOCharGrid"].GameObject.GetComponent<EFUIWrapContent>();
            partyListWrap.onInitializeItem = PartyOnInitializeItem;

            partyListItems = new List<int>();

            SetClickEvent();
        }

        if (mainPartyLists == null)
        {
            mainPartyLists = new List<int>();
            subPartyLists = new List<int>();
        }

        // Every Init starts from five empty slots per list, so nothing is left over from an
        // earlier opening.
        mainPartyLists.Clear();
        subPartyLists.Clear();

        for (int i = 0; i < selectItemNum; i++)
        {
            mainPartyLists.Add(0);
            subPartyLists.Add(0);
        }

        nowRaidIdx = (int)data[0];

        raidTableInfo = Singleton<Table.Manager>.Inst.Reader.Guild_Raid[nowRaidIdx];

        // Saved teams are copied in from slot 0 onward; any slot past the saved count stays 0.
        if (Global.Data.User.RaidJoins.ContainsKey(nowRaidIdx))
        {
            for (int i = 0; i < Global.Data.User.RaidJoins[nowRaidIdx].join.Count; i++)
            {
                mainPartyLists[i] = Global.Data.User.RaidJoins[nowRaidIdx].join[i];
            }

            for (int i = 0; i < Global.Data.User.RaidJoins[nowRaidIdx].standBy.Count; i++)
            {
                subPartyLists[i] = Global.Data.User.RaidJoins[nowRaidIdx].standBy[i];
            }
        }

        List<App.Net.Guild.Join> memberList = Global.Data.Guild.Data.joins;
        myGuildInfo = memberList.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));

        // With a single data argument, raidBossInfo is left unchanged by this call.
        if (data.Length >= 2)
        {
            raidBossInfo = (App.Net.RaidBossInfo.Ack)data[1];
        }

        SetPartyListSetting();

        PartyListSortList();

        InitSelectParty();

        SetSelectParty();

        // Clears any pending pick after the slot widgets are drawn.
        selectPartyItem = 0;

        SetRaidBattleStartBtn();

        SetPracticeBtn();

        SetPartyCountLabel();

        SetData();
    }

    /// <summary>
    /// Shared redraw after every slot change: drops the pending pick, re-lays the grid, redraws the
    /// slot widgets, lets each row update its mark, then refreshes counts and both buttons.
    /// </summary>
    void RefreshItem()
    {
        selectPartyItem = 0;

        PartyListSortList();

        SetSelectParty();

        for (int i = 0; i < partyListPrefabs.Count; ++i)
        {
            partyListPrefabs[i].GetComponent<RaidPartyListItem>().SetMark();
        }

        SetPartyCountLabel();

        SetRaidBattleStartBtn();

        SetPracticeBtn();
    }

    /// <summary>
    /// Counts the non-zero slots; for example, main [4,0,8,0,0] shows "2/5".
    /// </summary>
    void SetPartyCountLabel()
    {
        var mainParty = 0;
        var subParty = 0;

        for (int i = 0; i < selectItemNum; i++)
        {
            if (mainPartyLists[i] != 0)
                ++mainParty;

            if (subPartyLists[i] != 0)
                ++subParty;
        }

        nodes["LBMainPartyNum"].Label.text = mainParty + "/" + selectItemNum;
        nodes["LBSubPartyNum"].Label.text = subParty + "/" + selectItemNum;
    }

    void SetData()
    {
        // The tip text receives the Raid_Char_Enter_Time constant as its format argument.
        nodes["LBTip"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_RAID_25"), Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Char_Enter_Time"].Value);

        // The ranking button appears only when boss info with a raid was passed in.
        if (raidBossInfo == null || raidBossInfo.raid == null)
            nodes["GORankingBtn"].GameObject.SetActive(false);
        else
            nodes["GORankingBtn"].GameObject.SetActive(true);

        SetBossInfo();
    }
    void SetBossInfo()
    {
        nodes["SPBossIcon"].Sprite.spriteName = raidTableInfo.CharacterIcon;

        nodes["LBLevel"].Label.text = Global.Manager.UI.Util.UIText("UI_Character_004") + raidTableInfo.RaidGrade.ToString();

        var bossCharTable = Singleton<Table.Manager>.Inst.Reader.Monster[raidTableInfo.BossID];

        nodes["LBBossName"].Label.text = bossCharTable.Name;
    }

    void SetPartyListSetting()
    {
        SetPartyListItem();
        SetPartyList();
    }

    /// <summary>
    /// Rebuilds partyListItems from the user's character inventory.
    /// </summary>
    void SetPartyListItem()
    {
        var characterInven = Global.Data.User.CharacterInven.GetEnumerator();

        partyListItems.Clear();

        while (characterInven.MoveNext())
        {
            var personChar = characterInven.Current.Value;

            // For raids with Airable == 1, characters whose table AirGround is 2 are left out;
            // characters missing from the Character table are always kept.
            if (raidTableInfo.Airable == 1 &&
                Singleton<Table.Manager>.Inst.Reader.Character.ContainsKey(personChar.idx))
            {
                if (Singleton<Table.Manager>.Inst.Reader.Character[personChar.idx].AirGround == 2)
                {
                    continue;
                }
            }

            partyListItems.Add(personChar.idx);
        }

        // The enumerator is disposed by hand because it is walked with MoveNext instead of
        // foreach.
        characterInven.Dispose();
    }

    /// <summary>
    /// Creates 16 rows on the first call only; later calls keep the rows, and the grid's item
    /// callback fills them.
    /// </summary>
    void SetPartyList()
    {
        if (partyListPrefabs == null)
        {
            partyListPrefabs = new List<GameObject>();

            // Row i shows partyListItems[i] if it exists; the rest are created hidden with idx 0.
            for (int i = 0; i < 16; i++)
            {
                if (partyListItems.Count > i)
                {
                    PartyListAllcatelon(partyListItems[i]);
                }
                else
                {
                    PartyListAllcatelon(0);
                }
            }
        }
    }

    /// <summary>
    /// Loads one row prefab under the character grid and adds it to the pool; an idx of 0 or less
    /// leaves the row hidden and uninitialised.
    /// </summary>
    void PartyListAllcatelon(int charIdx)
    {
        GameObject go = Global.Manager.Resource.LoadUiResource("UI/Raid/RaidPartyListItem", true);
        Global.Manager.UI.Util.SetChild(nodes["GOCharGrid"].GameObject, go, -1);

        if (charIdx > 0)
        {
            RaidPartyListItem item = go.GetComponent<RaidPartyListItem>();
            item.Init(charIdx);
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
        partyListPrefabs.Add(go);
    }

    /// <summary>
    /// Grid callback for a recycled row: realIndex is taken as an absolute value and used as the
    /// position in partyListItems. A position past the end hides the row.
    /// </summary>
    public void PartyOnInitializeItem(GameObject go, int warpIndex, int realIndex)
    {
        if (partyListItems.Count > Mathf.Abs(realIndex))
        {
            int charIdx = partyListItems[Mathf.Abs(realIndex)];

            RaidPartyListItem item = go.GetComponent<RaidPartyListItem>();
            item.Init(charIdx);
            go.name = charIdx.ToString();
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Limits the scroll range to the number of eligible characters, then re-lays the visible rows.
    /// </summary>
    void PartyListSortList()
    {
        partyListWrap.SetMinMaxIndex(partyListItems.Count);
        partyListWrap.ResetClipping();
        partyListWrap.SortBasedOnScrollMovement();
    }

    /// <summary>
    /// Builds the five main and five sub slot widgets once. Each widget gets its 1-based slot
    /// number, and the main ones get the extra true flag; all start empty.
    /// </summary>
    void InitSelectParty()
    {
        if (mainSelectPartyPrefabs == null)
        {
            mainSelectPartyPrefabs = new List<RaidPartyItem>();

            for (int i = 0; i < selectItemNum; i++)
            {
                GameObject go = Global.Manager.Resource.LoadUiResource("UI/Raid/RaidPartyItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GOMainPartyItemGrid"].GameObject, go, -1);
                RaidPartyItem item = new RaidPartyItem(go, i + 1, true);
                item.Init(0);
                mainSelectPartyPrefabs.Add(item);
            }

            nodes["GOMainPartyItemGrid"].GameObject.GetComponent<UIGrid>().Reposition();
        }

        if (subSelectPartyPrefabs == null)
        {
            subSelectPartyPrefabs = new List<RaidPartyItem>();

            for (int i = 0; i < selectItemNum; i++)
            {
                GameObject go = Global.Manager.Resource.LoadUiResource("UI/Raid/RaidPartyItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GOSubPartyItemGrid"].GameObject, go, -1);
                RaidPartyItem item = new RaidPartyItem(go, i + 1);
                item.Init(0);
                subSelectPartyPrefabs.Add(item);
            }

            nodes["GOSubPartyItemGrid"].GameObject.GetComponent<UIGrid>().Reposition();
        }
    }

    void SetSelectParty()
    {
        SetMainSelectParty();
        SetSubSelectParty();
    }

    /// <summary>
    /// Walks mainPartyLists.Count, so it also works while the list is packed below five entries.
    /// </summary>
    void SetMainSelectParty()
    {
        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            mainSelectPartyPrefabs[i].Init(mainPartyLists[i]);
        }
    }

    void SetSubSelectParty()
    {
        for (int i = 0; i < subPartyLists.Count; i++)
        {
            subSelectPartyPrefabs[i].Init(subPartyLists[i]);
        }
    }

    /// <summary>
    /// True if charIdx is in either list. Because 0 marks empty slots, passing 0 returns true
    /// whenever any slot is empty.
    /// </summary>
    public bool IsSelectItem(int charIdx)
    {
        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] == charIdx)
                return true;
        }

        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] == charIdx)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True only when all slots in both lists hold a character.
    /// </summary>
    public bool IsPartyListFull()
    {
        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] == 0)
                return false;
        }

        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] == 0)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true only when charIdx is in the main list; the standby scan returns false just as
    /// the fall-through does.
    /// </summary>
    public bool IsMainParty(int charIdx)
    {
        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] == charIdx)
                return true;
        }

        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] == charIdx)
                return false;
        }

        return false;
    }

    /// <summary>
    /// 1-based position in the standby list, or 0 if absent; for example, standBy [5,9,0,0,0] with
    /// 9 gives 2.
    /// </summary>
    public int GetSubPartyOrder(int charIdx)
    {
        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] == charIdx)
                return i + 1;
        }

        return 0;
    }

    /// <summary>
    /// Clears every slot holding charIdx in both lists, then redraws.
    /// </summary>
    public void DeleteSelectPartyList(int charIdx)
    {
        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] == charIdx)
            {
                mainPartyLists[i] = 0;
            }
        }

        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] == charIdx)
            {
                subPartyLists[i] = 0;
            }
        }

        RefreshItem();
    }

    /// <summary>
    /// With addIndex -1, the character goes into the first empty main slot, or else the first empty
    /// standby slot, and type is ignored. If all ten slots are full, nothing changes and nothing is
    /// redrawn. With an explicit index, the character is placed at that slot of the chosen list by
    /// swapping.
    /// </summary>
    public void AddSelectPartyList(int charIdx, ListType type = ListType.Main, int addIndex = -1)
    {
        if (addIndex == -1)
        {
            for (int i = 0; i < mainPartyLists.Count; i++)
            {
                if (mainPartyLists[i] == 0)
                {
                    mainPartyLists[i] = charIdx;
                    SetMainSelectParty();
                    RefreshItem();
                    return;
                }
            }

            for (int i = 0; i < subPartyLists.Count; i++)
            {
                if (subPartyLists[i] == 0)
                {
                    subPartyLists[i] = charIdx;
                    SetSubSelectParty();
                    RefreshItem();
                    return;
                }
            }
        }
        else
        {
            if (type == ListType.Main)
            {
                ChangeSelectPartyList(charIdx, mainPartyLists, addIndex);
            }

            if (type == ListType.Sub)
            {
                ChangeSelectPartyList(charIdx, subPartyLists, addIndex);
            }

            RefreshItem();
            return;
        }
    }

    /// <summary>
    /// Swaps charIdx into selectList[addIndex]. Wherever charIdx already sits, it is replaced by
    /// the slot's old occupant. Example: main [3,7,0,0,0], charIdx 7, addIndex 0 gives temp 3, then
    /// main[1]=3 and main[0]=7, so main becomes [7,3,0,0,0]. If charIdx was in no slot, the old
    /// occupant is simply dropped.
    /// </summary>
    void ChangeSelectPartyList(int charIdx, List<int> selectList, int addIndex)
    {
        int tempId = selectList[addIndex];

        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] == charIdx)
            {
                mainPartyLists[i] = tempId;
            }
        }

        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] == charIdx)
            {
                subPartyLists[i] = tempId;
            }
        }

        selectList[addIndex] = charIdx;
    }

    /// <summary>
    /// Decides whether a real battle may start. Each check must pass: boss info exists, raid state
    /// is 1, the guild entry's RaidNum is below Raid_Battle_Count, the current battle's time window
    /// has passed, the grade is reachable, this raid's level matches the next living boss, and at
    /// least one main slot is filled.
    /// </summary>
    bool IsBattleStart()
    {
        if (raidBossInfo == null || raidBossInfo.raid == null)
        {
            return false;
        }

        // bossOrder is 1 plus the number of bosses with HP at or below 0; for example, two
        // defeated bosses give 3, so only a raid with RaidLevel 3 qualifies.
        int bossOrder = 1;
        var curHp = raidBossInfo.raid.boss.GetEnumerator();

        while (curHp.MoveNext())
        {
            double hp = Convert.ToDouble(curHp.Current.Value);
            if (hp <= 0)
            {
                bossOrder++;
            }
        }

        if (raidBossInfo.raid.state == 1)
        {
            if (myGuildInfo.RaidNum < Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Battle_Count"].Value)
            {
                if (raidBossInfo.now != null)
                {
                    // Blocks while Secs() minus now.ttl is below Raid_Time as a truncated long.
                    // For example, Raid_Time 300 and a difference of 120 block the start, while
                    // 300 or more allows it.
                    long nowTime = Global.Utils.Secs();
                    long endTime = raidBossInfo.now.ttl;
                    long resTime = nowTime - endTime;
                    float raidBattleTime = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Time"].Value;

                    if ((long)raidBattleTime > resTime)
                    {
                        return false;
                    }
                }

                // RaidGrade may be at most one above maxLv; for example, maxLv 4 allows grades up
                // to 5.
                if (raidBossInfo.maxLv + 1 < raidTableInfo.RaidGrade)
                {
                    return false;
                }

                if (bossOrder != raidTableInfo.RaidLevel)
                {
                    return false;
                }

                List<int> mainPartys = new List<int>();

                for (int i = 0; i < mainPartyLists.Count; i++)
                {
                    if (mainPartyLists[i] != 0)
                        mainPartys.Add(mainPartyLists[i]);
                }

                if (mainPartys.Count <= 0)
                {
                    return false;
                }

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Looser check than IsBattleStart: it needs boss info, raid state 1, a reachable grade and a
    /// non-empty main list, with no battle count, time window or boss order check.
    /// </summary>
    bool IsPracticeStart()
    {
        if (raidBossInfo == null || raidBossInfo.raid == null)
        {
            return false;
        }

        if (raidBossInfo.raid.state != 1)
        {
            return false;
        }

        if (raidBossInfo.maxLv + 1 < raidTableInfo.RaidGrade)
        {
            return false;
        }

        List<int> mainPartys = new List<int>();

        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] != 0)
                mainPartys.Add(mainPartyLists[i]);
        }

        if (mainPartys.Count <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The deactivate overlay covers the button whenever IsBattleStart fails. The label shows the
    /// remaining count clamped at 0; for example, max 3 with RaidNum 5 shows "( 0/3 )".
    /// </summary>
    void SetRaidBattleStartBtn()
    {
        if (IsBattleStart())
        {
            nodes["SPRaidBattleBtnDeactivate"].GameObject.SetActive(false);
        }
        else
        {
            nodes["SPRaidBattleBtnDeactivate"].GameObject.SetActive(true);
        }

        int nowRaidNum = myGuildInfo.RaidNum;
        int maxRaidNum = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Battle_Count"].Value;
        int resRaidNum = maxRaidNum - nowRaidNum;

        if (resRaidNum < 0)
            resRaidNum = 0;

        nodes["LBRaidBattleBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_12")
                                                + "( " + resRaidNum + "/" + maxRaidNum + " )";
    }

    void SetPracticeBtn()
    {
        nodes["SPPracticeBtnDeactivate"].GameObject.SetActive(!IsPracticeStart());
    }


    /// <summary>
    /// Runs every frame from Update. The alarm is hidden when there is no current battle. Once
    /// Secs() minus now.ttl passes Raid_Time, the alarm is hidden and the battle overlay removed.
    /// Otherwise the alarm is shown with the battle's nick and the overlay is set.
    /// </summary>
    void SetRaidAlarm()
    {
        if (raidBossInfo == null || raidBossInfo.raid == null)
        {
            nodes["GOAlarmGrp"].GameObject.SetActive(false);
            return;
        }

        if (raidBossInfo.now == null)
        {
            nodes["GOAlarmGrp"].GameObject.SetActive(false);
            return;
        }

        long nowTime = Global.Utils.Secs();
        long endTime = raidBossInfo.now.ttl;
        long resTime = nowTime - endTime;
        float raidBattleTime = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Time"].Value;

        if ((long)raidBattleTime < resTime)
        {
            nodes["GOAlarmGrp"].GameObject.SetActive(false);
            nodes["SPRaidBattleBtnDeactivate"].GameObject.SetActive(false);
            return;
        }
        else
        {
            // Once the alarm is visible, later frames return here, so the overlay and text are
            // written only on the frame the alarm first appears.
            if (nodes["GOAlarmGrp"].GameObject.activeSelf)
            {
                return;
            }

            nodes["GOAlarmGrp"].GameObject.SetActive(true);
            nodes["SPRaidBattleBtnDeactivate"].GameObject.SetActive(true);
            nodes["LBRaidAlarm"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_RAID_13"), raidBossInfo.now.nick);
        }
    }

    /// <summary>
    /// 각종 버튼 클릭 이벤트들
    /// </summary>
    void SetClickEvent()
    {
        // Each button's onClick is cleared before the handler is added, leaving exactly one
        // handler per button.
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GOPartyEditBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOPartyEditBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickSaveBtn);

        nodes["GORaidBattleBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GORaidBattleBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickBattleStartBtn);

        nodes["GORankingBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GORankingBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickRankBtn);

        nodes["GOPracticeBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOPracticeBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickPraticeBtn);

        nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickInfoBtn);
    }

    void OnClickCloseBtn()
    {
        EndPanel();
    }

    void OnClickRankBtn()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_DAMAGE_RANK_PANEL);
    }

    /// <summary>
    /// Replaces both lists with new packed lists holding only the non-zero entries; for example,
    /// [5,0,9,0,0] becomes [5,9]. Until RestoreEmptyItem runs, the lists may be shorter than five,
    /// so methods that index up to selectItemNum must not run in between.
    /// </summary>
    void RemoveEmptyItem()
    {
        List<int> tempMainParty = new List<int>();
        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] != 0)
                tempMainParty.Add(mainPartyLists[i]);
        }

        List<int> tempSubParty = new List<int>();
        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] != 0)
                tempSubParty.Add(subPartyLists[i]);
        }

        mainPartyLists = tempMainParty;
        subPartyLists = tempSubParty;
    }

    /// <summary>
    /// Pads the packed lists back to selectItemNum slots when the panel stays open after a request.
    /// </summary>
    void RestoreEmptyItem()
    {
        while (mainPartyLists.Count < selectItemNum)
            mainPartyLists.Add(0);
        while (subPartyLists.Count < selectItemNum)
            subPartyLists.Add(0);
        RefreshItem();
    }

    /// <summary>
    /// 파티 저장하기
    /// </summary>
    void OnClickSaveBtn()
    {
        // The request is given the packed lists themselves, not copies, so it sends no empty
        // slots.
        RemoveEmptyItem();

        RaidBossTeam.Req bossTeam = new RaidBossTeam.Req();
        bossTeam.idx = raidTableInfo.RaidGrade;
        bossTeam.boss = raidTableInfo.BossID;
        bossTeam.team.join = mainPartyLists;
        bossTeam.team.standBy = subPartyLists;

        Singleton<ApiTrans>.Inst.Push(bossTeam, (result, reply, reqBase) =>
        {
            RaidTeamSaveAck(result, reply, bossTeam);
        });
    }

    /// <summary>
    /// On "success", the team is saved into the user's RaidJoins under the table Index, the raid
    /// panel is reset with null, and this panel closes. On any other result, the slots are padded
    /// back and a popup shows the result string as a text key.
    /// </summary>
    void RaidTeamSaveAck(string result, string reply, RaidBossTeam.Req bossTeam)
    {
        if (result == "success")
        {
            SaveGlobalRaidJoins(raidTableInfo.Index, bossTeam.team);

            // Indexes loadedPanel directly, so RAID_PANEL must be in that dictionary when the
            // reply arrives.
            RaidPanel raidPanel = Global.Manager.UI.Panel.loadedPanel[UI_PANEL.RAID_PANEL].GetComponent<RaidPanel>();
            if (raidPanel)
            {
                raidPanel.ResetRaidScene(null);
            }

            EndPanel();
        }
        else
        {
            RestoreEmptyItem();

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            return;
        }
    }

    /// <summary>
    /// Creates the RaidJoins entry if needed, then clears join and standBy, so the stored lists
    /// become copies of the team's entries in order.
    /// </summary>
    void SaveGlobalRaidJoins(int index, App.Net.Account.RaidJoin team)
    {
        if (!Global.Data.User.RaidJoins.ContainsKey(index))
        {
            Global.Data.User.RaidJoins.Add(index, new App.Net.Account.RaidJoin());
        }

        Global.Data.User.RaidJoins[index].join.Clear();
        for (int i = 0; i < team.join.Count; i++)
        {
            if (Global.Data.User.RaidJoins[index].join.Count > i)
            {
                Global.Data.User.RaidJoins[index].join[i] = team.join[i];
            }
            else
            {
                Global.Data.User.RaidJoins[index].join.Add(team.join[i]);
            }
        }

        Global.Data.User.RaidJoins[index].standBy.Clear();
        for (int i = 0; i < team.standBy.Count; i++)
        {
            if (Global.Data.User.RaidJoins[index].standBy.Count > i)
            {
                Global.Data.User.RaidJoins[index].standBy[i] = team.standBy[i];
            }
            else
            {
                Global.Data.User.RaidJoins[index].standBy.Add(team.standBy[i]);
            }
        }
    }

    /// <summary>
    /// Checks IsBattleStart again at click time, because the overlay only changes the button's
    /// look.
    /// </summary>
    void OnClickBattleStartBtn()
    {
        if (raidBossInfo == null)
        {
            return;
        }

        if (!IsBattleStart())
        {
            return;
        }

        RemoveEmptyItem();

        RaidBossBegin.Req bossBegin = new RaidBossBegin.Req();
        bossBegin.idx = raidTableInfo.RaidGrade;
        bossBegin.team = new App.Net.Account.RaidJoin();
        bossBegin.team.join = mainPartyLists;
        bossBegin.team.standBy = subPartyLists;

        Singleton<ApiTrans>.Inst.Push(bossBegin, (result, reply, reqBase) =>
        {
            if (result == "success")
            {
                RaidBossBegin.Ack bossBeginAck = NJson.Decode<RaidBossBegin.Ack>(reply);

                // A reply carrying battle keeps the panel open: the battle is stored as
                // raidBossInfo.now, the slots are padded back, the alarm and raid panel are
                // updated, and the next Update keeps the alarm going. A reply without battle saves
                // the team, records RaidIndex and RaidBegin, and loads the Raid scene.
                if (bossBeginAck.battle != null)
                {
                    raidBossInfo.now = bossBeginAck.battle;

                    RestoreEmptyItem();
                    SetRaidAlarm();
                    RaidPanel raidPanel = Global.Manager.UI.Panel.loadedPanel[UI_PANEL.RAID_PANEL].GetComponent<RaidPanel>();
                    if (raidPanel)
                    {
                        raidPanel.ResetRaidScene(bossBeginAck.battle);
                    }
                }
                else
                {
					SaveGlobalRaidJoins(raidTableInfo.Index, bossBegin.team);
					Global.Data.User.RaidIndex = raidTableInfo.Index;
                    Global.Data.User.RaidBegin = bossBeginAck;
                    Global.Manager.UI.Panel.LoadScene("Raid", false);
                }
            }
            else
            {
                RestoreEmptyItem();
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                return;
            }
        });
    }

    /// <summary>
    /// Opens the practice info panel with this raid index and a callback; that panel runs
    /// GoPraticeMode when its start button is pressed.
    /// </summary>
    void OnClickPraticeBtn()
    {
        if (!IsPracticeStart())
        {
            return;
        }

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_PRACTICEINFO_PANEL, nowRaidIdx, new System.Action(() => {
            GoPraticeMode();
        }));
    }

    /// <summary>
    /// Checks IsPracticeStart again, since the state may have changed while the info panel was
    /// open. It saves the packed team through the same request and reply handling as
    /// OnClickSaveBtn, then sets a local begin record with practice = 1 and loads the Raid scene.
    /// </summary>
    public void GoPraticeMode()
    {
        if (!IsPracticeStart())
        {
            return;
        }

        RemoveEmptyItem();

        RaidBossTeam.Req bossTeam = new RaidBossTeam.Req();
        bossTeam.idx = raidTableInfo.RaidGrade;
        bossTeam.boss = raidTableInfo.BossID;
        bossTeam.team.join = mainPartyLists;
        bossTeam.team.standBy = subPartyLists;

        Singleton<ApiTrans>.Inst.Push(bossTeam, (result, reply, reqBase) =>
        {
            RaidTeamSaveAck(result, reply, bossTeam);

            RaidBossBegin.Ack ack = new RaidBossBegin.Ack();
            ack.boss = raidTableInfo.BossID;
            ack.practice = 1;

            Global.Data.User.RaidBegin = ack;
            Global.Data.User.RaidIndex = raidTableInfo.Index;

            Global.Manager.UI.Panel.LoadScene("Raid", false);
        });
    }

    void OnClickInfoBtn()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_INFO_PANEL);
    }

    /// 라이드 파티 아이템 선택 관련
    public bool IsHaveSelect()
    {
        if (selectPartyItem == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Two-tap selection. The first tap stores the character and returns true. A second tap on the
    /// same character removes it from the team, and a tap on another character swaps the two. Both
    /// second-tap paths end with selectPartyItem back at 0 and return false.
    /// </summary>
    public bool SetSelectPartyItem(int selectPartyCharIdx)
    {
        if (selectPartyItem == 0)
        {
            selectPartyItem = selectPartyCharIdx;
            return true;
        }

        if (selectPartyItem == selectPartyCharIdx)
        {
            DeleteSelectPartyList(selectPartyCharIdx);
        }
        else
        {
            ChangeSelectPartyList(selectPartyCharIdx);
        }

        RefreshItem();

        return false;
    }

    /// <summary>
    /// Places the pending character at partyIndex in the chosen list, using the swap in
    /// ChangeSelectPartyList.
    /// </summary>
    public void ChangeSelectPartyItem(bool isMain, int partyIndex)
    {
        AddSelectPartyList(selectPartyItem, isMain ? ListType.Main : ListType.Sub, partyIndex);
    }

    /// <summary>
    /// Swaps the slots of the pending character and changeCharIdx. Standby matches override main
    /// matches. A character found in neither list keeps the defaults of false and 0, so its write
    /// lands on standby slot 0. Example: main [3,7,...], sub [9,...], pending 7, target 9 gives
    /// main[1]=9 and sub[0]=7.
    /// </summary>
    public void ChangeSelectPartyList(int changeCharIdx)
    {
        bool isMainSelect = false;
        int selectIndex = 0;

        bool isMainTarget = false;
        int targetIndex = 0;

        for (int i = 0; i < mainPartyLists.Count; i++)
        {
            if (mainPartyLists[i] == selectPartyItem)
            {
                isMainSelect = true;
                selectIndex = i;
            }

            if (mainPartyLists[i] == changeCharIdx)
            {
                isMainTarget = true;
                targetIndex = i;
            }
        }

        for (int i = 0; i < subPartyLists.Count; i++)
        {
            if (subPartyLists[i] == selectPartyItem)
            {
                isMainSelect = false;
                selectIndex = i;
            }

            if (subPartyLists[i] == changeCharIdx)
            {
                isMainTarget = false;
                targetIndex = i;
            }
        }

        if (isMainSelect)
        {
            mainPartyLists[selectIndex] = changeCharIdx;
        }
        else
        {
            subPartyLists[selectIndex] = changeCharIdx;
        }

        if (isMainTarget)
        {
            mainPartyLists[targetIndex] = selectPartyItem;
        }
        else
        {
            subPartyLists[targetIndex] = selectPartyItem;
        }

        selectPartyItem = 0;
    }

    /// <summary>
    /// Polling each frame lets the alarm and battle overlay follow the time window without any
    /// event.
    /// </summary>
    private void Update()
    {
        SetRaidAlarm();
    }
}
