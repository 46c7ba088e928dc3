/*
 * Drives the defense mode lobby panel: it shows the daily update countdown, entry and revival
 * ticket counts and refill timers, the starting wave, today's best record, and the day's bonus and
 * reward characters, and it sends the enter request. Init registers button handlers once, fills
 * every view through SetData, then repeats UpdateTime every 10 seconds until the panel is
 * disabled. UpdateTime recomputes the countdown window at most once per hour, caching it in the
 * genPvP fields, and refreshes the ticket views on every tick. ReqMineIn checks tickets, front
 * line and nickname before pushing MineIn and loading the battle scene on success.
 */
using Core.Utils;
using System;
using App.Enum;
using App.Net;
using Table;
using TBL.Data;
using UnityEngine;

public class DefenseBattlePanel : TSBasePanel
{
    /// <summary>
    /// Copied into Global.Data.User.isDefenseBattleFirstLevelStart just before the enter request is
    /// sent.
    /// </summary>
    [SerializeField]
    private bool isFirstLevelStart;

    [SerializeField]
    private UIButton btnClose;

    [SerializeField]
    private UIButton btnOpenParty;

    [SerializeField]
    private UIButton btnGoBattle;

    [SerializeField]
    private UIButton btnRank;

    [SerializeField]
    private UIButton btnHelp;

    [SerializeField]
    private UIButton btnBuyEnterTicket;

    [SerializeField]
    private UIButton btnBuyRevivalTicket;

    [SerializeField]
    private UIButton btnRewardHelp;

    [SerializeField]
    private UILabel labelTime;

    [SerializeField]
    private UILabel labelMineTicketAmount;

    [SerializeField]
    private UILabel labelMineRevivalTicketAmount;

    [SerializeField]
    private UILabel labelMineTicketTimer;

    [SerializeField]
    private UILabel labelMineRevivalTicketTimer;

    [SerializeField]
    private UILabel labelStartWave;

    [SerializeField]
    private UILabel labelTodayBest;

    [SerializeField]
    private UISprite[] iconTodaysChars;

    [SerializeField]
    private UILabel[] labelTodayChars;

    [SerializeField]
    private UISprite[] iconRewardChars;

    [SerializeField]
    private GameObject rewardCharObj;

    [SerializeField]
    private GameObject rewardAllObj;

    [SerializeField]
    private GameObject btnGoBattleDisabledObj;

    /// <summary>
    /// Set to 1 on the first Init so button handlers are registered only once, however often the
    /// panel is initialised again.
    /// </summary>
    private int isInit;

    /// <summary>
    /// Starts at 99, which no hour (0–23) matches, so the first UpdateTime always computes the
    /// window; afterwards it holds the hour of the last computation, so genPvPStartTime and
    /// genPvPEndTime are recomputed only when the hour changes.
    /// </summary>
    private int genPvPEndHour = 99;

    private DateTime genPvPStartTime;

    private DateTime genPvPEndTime;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if(isInit.Equals(0))
        {
            isInit = 1;
            SetEvents();
        }

        SetData();
       
        // SetData has already called UpdateTime once, so the repeat begins 10 seconds later;
        // OnDisable cancels it.
        InvokeRepeating("UpdateTime", 10, 10);
    }

    private void ReqMineRankingGet()
    {
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();

        MineRankingGet.Req req = new MineRankingGet.Req();
        Singleton<ApiTrans>.Inst.Push(req, new OnNetRecv(OnResMineRankingGet));
    }

    /// <summary>
    /// The connecting panel is closed whether or not the request succeeded; on failure the stored
    /// rank info is left unchanged.
    /// </summary>
    private void OnResMineRankingGet(string result, string reply, ReqBase reqBase)
    {
        if(result == "success")
        {
            MineRankingGet.Ack ack = NJson.Decode<MineRankingGet.Ack>(reply);
            Global.Data.User.SetDEFModeUserRankInfo(ack.previous, ack.current);
        }

        Global.Manager.UI.Panel.EndSmallConnectingPanel();
    }

    private void ReqMineRankingReward()
    {
        MineRankingReward.Req req = new MineRankingReward.Req();
        Singleton<ApiTrans>.Inst.Push(req, new OnNetRecv(OnResMineRankingReward));
    }

    private void OnResMineRankingReward(string result, string reply, ReqBase reqBase)
    {
        Global.Manager.UI.Panel.EndSmallConnectingPanel();

        if(result == "success")
        {
            MineRankingReward.Ack ack = NJson.Decode<MineRankingReward.Ack>(reply);

            // The reward panel is opened even when rewardList is null; only applying the rewards
            // is skipped.
            if(ack.rewardList != null )
                Global.Box.Arms.ApplyRewardList(ack.rewardList);

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_DAILY_RANKING_REWARD_PANEL, new object[] { ack.rewardList });
        }
    }

    void OnDisable()
    {
        // Closing the panel deactivates its GameObject, which reaches here and stops the 10-second
        // refresh.
        CancelInvoke("UpdateTime");
    }

    public override void UpdateAsset(ASSET type)
    {
        base.UpdateAsset(type);
        UpdateAssets(type);
    }

    private void UpdateAssets(ASSET type)
    {
        switch (type)
        {
            case ASSET.MINE_TICKET:
                {
                    labelMineTicketAmount.text = string.Format("{0}/{1}",
                        Global.Data.User.MineTicket.Count,
                        Global.Data.User.MineTicket.Max);

                    // Once the purchase count reaches BuyMax of the price entry at index 11, the
                    // buy button is hidden; it reappears only if BuyCount drops below that again.
                    bool isFull
                        = Global.Data.User.MineTicket.BuyCount >=
                            Singleton<Manager>.Inst.Reader.ContentPrice[11].BuyMax;

                    btnBuyEnterTicket.gameObject.SetActive(!isFull);
                }
                break;

            case ASSET.MINE_REVIVAL:
                {
                    labelMineRevivalTicketAmount.text = string.Format("{0}/{1}",
                        Global.Data.User.MineRevivalTicket.Count,
                        Global.Data.User.MineRevivalTicket.Max);
                }
                break;
        }
    }

    /// <summary>
    /// UpdateTime already refreshes both ticket labels, so the two UpdateAssets calls repeat that
    /// work; SetBtnState needs the current ticket count to decide the enter button state.
    /// </summary>
    private void SetData()
    {
        UpdateTime();
        SetStartWaveInfo();

        UpdateAssets(ASSET.MINE_TICKET);
        UpdateAssets(ASSET.MINE_REVIVAL);

        SetBtnState();

        SetBestRecord();
    }

    void SetStartWaveInfo()
    {
        MineData data = Global.Data.User.DefenseBattleInfo;

        // A saved run with idx above 0 sets the start wave, and the second line names idx - 1 as
        // the last cleared wave: idx 5 shows start wave 5 and last cleared 4, while idx 1 shows
        // only the first line.
        if (data != null && data.idx > 0)
        {
            string startWaveText = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_010"), data.idx);  // {0} 라운드부터 보스에게 도전합니다!

            if (data.idx - 1 > 0)
            {
                startWaveText += "\n";
                startWaveText += string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_067"), data.idx - 1);  // 마지막으로 클리어했던 라운드는 "{0} 라운드" 입니다.
            }

            labelStartWave.text = startWaveText;
        }
        else
        {
            // With no saved run, the start wave comes from DefenseBattleUtil, and the same idx - 1
            // rule decides whether the last-cleared line is added.
            int waveIdx = DefenseBattleUtil.GetStartWaveIdx();
            string startWaveText = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_010"), waveIdx);  // {0} 라운드부터 보스에게 도전합니다!

            if (waveIdx - 1 > 0)
            {
                startWaveText += "\n";
                startWaveText += string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_067"), waveIdx - 1);  // 마지막으로 클리어했던 라운드는 "{0} 라운드" 입니다.
            }

            labelStartWave.text = startWaveText;
        }
    }

    void SetBestRecord()
    {
        // A null Mine record shows the no-participation text instead of a best wave.
        if(Global.Data.User.Mine == null)
        {
            labelTodayBest.text = Global.Manager.UI.Util.UIText("UI_DefMod_056"); // 참여 기록 없음
        }
        else
        {
            labelTodayBest.text = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_005"), Global.Data.User.Mine.bestWaveRecord);
        }
    }

    public void SetBtnState()
    {
        bool isReady = IsReadyFrontBattleDeck();

        // The disabled overlay covers the enter button when the front line has no unit or the
        // entry ticket count is zero or below.
        btnGoBattleDisabledObj.SetActive(!isReady || !(Global.Data.User.MineTicket.Count > 0)); // 파티를 셋팅하지 않았거나, 티켓이 없으면 비활성
    }

    void SetEvents()
    {
        EventDelegate.Add(btnClose.onClick, OnClickButtonClose);
        EventDelegate.Add(btnOpenParty.onClick, OnClickButtonOpenPartyEdit);
        EventDelegate.Add(btnGoBattle.onClick, OnClickButtonGoBattle);
        EventDelegate.Add(btnRank.onClick, OnClickBtnRank);
        EventDelegate.Add(btnHelp.onClick, OnClickBtnHelp);
        EventDelegate.Add(btnRewardHelp.onClick, OnClickButtonDailyRewardsHelp);

        EventDelegate.Add(btnBuyEnterTicket.onClick, OnClickButtonBuyMineTicket);
        EventDelegate.Add(btnBuyRevivalTicket.onClick, OnClickButtonBuyMineRevivalTicket);
    }

    public void OnClickButtonClose()
    {
        EndPanel();
        gameObject.SetActive(false);
    }

    void OnClickButtonOpenPartyEdit()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_PARTY_PANEL);
    }

    void OnClickButtonGoBattle()
    {
        ReqMineIn();
    }

    /// <summary>
    /// Counts front-line slots that are non-null with idx above 0; one such unit is enough for the
    /// deck to count as ready.
    /// </summary>
    bool IsReadyFrontBattleDeck()
    {
        int f_cur = 0; // 전방

        Global.Data.User.DefenseBattleFrontLines.ForEach(i =>
        {
            if (i != null && i.idx > 0)
            {
                ++f_cur;
            }
        });

        return f_cur > 0; // 전방에 유닛이 하나라도 있다면 Go
    }

    /// <summary>
    /// Repeats the button-state checks so a call with no tickets or an empty front line does
    /// nothing, and an empty nickname only shows a notice popup.
    /// </summary>
    public void ReqMineIn()
    {   
        if (Global.Data.User.MineTicket.Count <= 0) return;

        if (!IsReadyFrontBattleDeck()) { return; }

        if (Global.Data.User.Nick == string.Empty)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"),  // 알림
                Global.Manager.UI.Util.UIText("UI_DefMod_070")); //디펜스 모드를 시작하려면 닉네임을 설정해 주세요.
            return;
        }
        
        Global.Data.User.isDefenseBattleFirstLevelStart = isFirstLevelStart;

        Global.Manager.UI.Panel.ShowSmallConnectingPanel();

        MineData data = Global.Data.User.DefenseBattleInfo;

        MineIn.Req req = new MineIn.Req();
        MineData m_data = new MineData();

        // A saved run with idx above 0 is sent as is, resuming it; otherwise a new MineData is
        // built with the front lines as playList and the back lines as holdList, every entry
        // copied without filtering out null or empty slots.
        if (data != null && data.idx > 0)
        {
            m_data = data;
        }
        else
        {
            m_data.playList = new System.Collections.Generic.List<MineMember>(); // 빈값
            m_data.holdList = new System.Collections.Generic.List<MineMember>(); // 빈값

            Global.Data.User.DefenseBattleFrontLines.ForEach(i =>
            {
                m_data.playList.Add(i);
            });

            Global.Data.User.DefenseBattleBackLines.ForEach(i =>
            {
                m_data.holdList.Add(i);
            });
        }
        
        req.data = m_data;

        // On success the sent data becomes the user's DefenseBattleInfo before the DefenseBattle
        // scene loads; on failure the result string is used as a UI text key for the popup. The
        // connecting panel is closed in both cases.
        Singleton<ApiTrans>.Inst.Push(req, (result, reply, reqBase) =>
        {
            if (result == "success")
            {
                Global.Data.User.DefenseBattleInfo = m_data;
                Global.Manager.UI.Panel.LoadScene("DefenseBattle", false);
            }
            else
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"),
                    Global.Manager.UI.Util.UIText(result));
            }

            Global.Manager.UI.Panel.EndSmallConnectingPanel();
        });
    }

    void OnClickBtnRank()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_RANK_PANEL);
    }

    void OnClickBtnHelp()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_INFO_PANEL);
    }

    void OnClickButtonBuyMineTicket()
    {
        // Both buy panels receive OnChangeTickets as a callback, so the ticket counts and the
        // enter button are refreshed after a purchase.
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_ENTER_TICKET_BUY_PANEL, new Action(OnChangeTickets));
    }

    void OnClickButtonBuyMineRevivalTicket()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_REVIVAL_TICKET_BUY_PANEL, new Action(OnChangeTickets));
    }

    void OnChangeTickets()
    {
        UpdateAssets(ASSET.MINE_TICKET);
        UpdateAssets(ASSET.MINE_REVIVAL);

        SetBtnState();
    }

    void OnClickButtonDailyRewardsHelp()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_DAILY_REWARDS_INFO_PANEL);
    }

    void UpdateTime()
    {
        DateTime now = Global.Utils.ToLocalTime();

        // Recomputes the window only when the hour differs from the cached one.
        if (now.Hour != genPvPEndHour)
        {
            int start = (int)Singleton<Manager>.Inst.Reader.CONST["PvP_StartTime"].Value;
            // The cast binds to the constant before the multiply, and the division is integer: a
            // value of 300 gives 600 / 60 = 10, so min is 50. DateTime needs min between 0 and 59.
            int min = 60 - (int)Singleton<Manager>.Inst.Reader.CONST["PvP_Time_Delay"].Value * 2 / 60;

            // A start hour of 0 is treated as 24, so the window begins in hour 23 and ends at the
            // next midnight.
            if (start == 0) start = 24;

            // With start 12 and min 50, at 09:30 the window is 11:50–12:00 today; from 12:00 on,
            // hour 12 is past start - 1, so the window moves to 11:50–12:00 tomorrow.
            if (now.Hour <= start - 1)
            {
                genPvPStartTime = new DateTime(now.Year, now.Month, now.Day, start - 1, min, 0);
                // The end time is at minute 0 of the hour after the start time, when PvP begins.
                genPvPEndTime = genPvPStartTime.Date.AddHours(start);
            }
            else
            {
                DateTime tomorrow = now.AddDays(1);
                genPvPStartTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, start - 1, min, 0);
                genPvPEndTime = genPvPStartTime.Date.AddHours(start);
            }

            genPvPEndHour = now.Hour;
        }

        // Inside the window the season-end text is shown; otherwise the hours and minutes left
        // until the window starts are shown, which stay under 24 hours because the start is at
        // most the next day's.
        if (now >= genPvPStartTime && now < genPvPEndTime)
        {
            labelTime.text = Global.Manager.UI.Util.UIText("UI_PVP_011");  // 시즌 종료
        }
        else
        {
            TimeSpan diffSpan = genPvPStartTime - now;
            labelTime.text = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_004"), diffSpan.Hours, diffSpan.Minutes); //업데이트까지 남은 시간 : {0}시간 {1}분
        }
        
        // Bonus and reward tables are indexed by (int)DayOfWeek, Sunday being 0, so they change at
        // local midnight.
        SetTodayCharacters(now.DayOfWeek);
        SetTodayRewardCharacters(now.DayOfWeek);
       
        SetMineTicketTimer();
        SetMineRevivalTicketTimer();

        UpdateAssets(ASSET.MINE_TICKET);
        UpdateAssets(ASSET.MINE_REVIVAL);
    }

    void SetTodayCharacters(DayOfWeek dow)
    {
        CMineBonusChar todayInfo = Singleton<Manager>.Inst.Reader.MineBonusChar[(int)dow];

        int count = 0;
        // count is captured by the lambda to give each UI slot its table index, and it is reset
        // before the label pass so icons and labels both start at index 0.
        Array.ForEach(iconTodaysChars, i => {
            int code = todayInfo.RewardChar(count);
            i.spriteName = Global.Manager.UI.Util.GetCharacterBigImage(code);
            ++count;
        });

        count = 0;
        Array.ForEach(labelTodayChars, i => {
            int stat_idx = todayInfo.StatIdx(count);
            float stat_value = todayInfo.Value(count);
            string stat_name = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.StatsName[STAT_TARGET.UNIT][(STATS)stat_idx]);
            i.text = stat_name + " x" + stat_value.ToString();
            ++count;
        });
    }

    void SetTodayRewardCharacters(DayOfWeek dow)
    {
        CMineRewardInfo todayInfo = Singleton<Manager>.Inst.Reader.MineRewardInfo[(int)dow];

        // Stays true when no reward character code is above 0, including a zero-length list; the
        // all-reward object then replaces the character icons.
        bool isAllFull = true;

        for (int i = 0; i < todayInfo.RewardCharLength; i++)
        {
            if (todayInfo.RewardChar(i) > 0)
            {
                isAllFull = false;
                break;
            }        
        }

        rewardAllObj.SetActive(isAllFull);
        rewardCharObj.SetActive(!isAllFull);

        // activeSelf reflects the SetActive just above, so the icons are filled only when they are
        // visible.
        if (rewardCharObj.activeSelf)
        {
            int count = 0;
            Array.ForEach(iconRewardChars, i => {
                int code = todayInfo.RewardChar(count);
                i.spriteName = Global.Manager.UI.Util.GetCharcterIcon(code, false);
                ++count;
            });
        }
    }

    void SetMineTicketTimer()
    {
        long remain = Global.Data.User.MineTicket.Remain;

        // A remaining time above 0 is shown as a countdown; 0 or below shows the fully-charged
        // text.
        if (remain > 0)
        {
            labelMineTicketTimer.text = Global.Manager.UI.Util.ConvertSecToTimeString(remain, 3);
        }
        else
        {
            labelMineTicketTimer.text = Global.Manager.UI.Util.UIText("UI_ETC_067"); // 완충
        }
    }

    void SetMineRevivalTicketTimer()
    {
        long remain = Global.Data.User.MineRevivalTicket.Remain;

        if (remain > 0)
        {
            labelMineRevivalTicketTimer.text = Global.Manager.UI.Util.ConvertSecToTimeString(remain, 3);
        }
        else
        {
            labelMineRevivalTicketTimer.text = Global.Manager.UI.Util.UIText("UI_ETC_067"); // 완충
        }
    }

    /// <summary>
    /// Routes the shared close button through the same path as btnClose, so the repeating refresh
    /// is also stopped.
    /// </summary>
    public override void ClickCloseBtn(GameObject go)
    {
        OnClickButtonClose();
    }
}
