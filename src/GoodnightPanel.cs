/*
 * Shows a sleep session in progress. It adds the elapsed time to the used minutes, sorts the total
 * into three modes, and shows timers, sliders and rotating tips. It also works out the rewards on
 * the client from the sleep-get acknowledgement passed to Init. Init caches the child nodes and
 * must get that acknowledgement as data[0], or the panel closes. GetRewards replays the session
 * minute by minute to build a SleepEnd acknowledgement, which SetInfo and SetRewardInfo display.
 * Each frame, Update rotates tips, refreshes the timers and recomputes rewards on refresh
 * boundaries; all time math is in seconds from Global.Utils.Secs and the user's sleep begin time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using App.Enum;

public class GoodnightPanel : TSBasePanel
{
    /// <summary>
    /// Display mode. SetInfo picks it from thresholds, and SetTimeInfo only moves it forward:
    /// Sleeping to LateSleeping to MaxSleeping.
    /// </summary>
    enum SleepTimeMode
    {
        Sleeping,
        MaxSleeping,
        LateSleeping
    };

    /// <summary>
    /// Child nodes keyed by name, filled on the first Init and reused on later Inits of the same
    /// instance.
    /// </summary>
    private Dictionary<string, UnityNode> nodesGrp;
    private UISlider timeSlider;
    private UISlider timeSlider2;
    /// <summary>
    /// Acknowledgement passed in as data[0]; GetRewards returns null while it is null.
    /// </summary>
    private App.Net.SleepGet.Ack sleepGet;
    private App.Net.SleepEnd.Ack reward;
    private TBL.Data.CShop shopItemInfo;
    private SleepTimeMode currentMode;

    private int rotationTipCountMax;    // max count for tip rotation
    private int rotationTipCount;       // tip rotation index
    public float tipRotationOffset;      // tip rotation time
    private float tipRotationDelta;     // tip rotation timer

    public float sleepUpdateOffset;     // sleep update time
    /// <summary>
    /// Elapsed second of the last UpdateSleepInfo refresh, so that several frames inside the same
    /// second trigger only one refresh.
    /// </summary>
    private long saveSleepTime;

    public GoodnightPanel()
    {
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Node lookups, slider components and both period constants are read only on the first
        // Init and stay cached after that.
        if (nodesGrp == null)
        {
            nodesGrp = Global.Manager.UI.Util.GetAllChild(transform);

            timeSlider = nodesGrp["GOSliderGrp"].GameObject.GetComponent<UISlider>();
            timeSlider2 = nodesGrp["GOSliderGrp2"].GameObject.GetComponent<UISlider>();
            sleepUpdateOffset = Table.Manager.Inst.Reader.CONST["SleepMode_Refresh_Time"].Value;
            tipRotationOffset = Table.Manager.Inst.Reader.CONST["SleepMode_TipRotation_Time"].Value;
		}

        // Without the acknowledgement nothing can be computed, so the panel ends before any node
        // is touched.
        if (data.Length > 0)
        {
            sleepGet = (App.Net.SleepGet.Ack)data[0];
        }
        else
        {
            EndPanel();
            return;
        }

        // Rewards must exist before SetInfo runs, because SetRewardInfo reads the reward fields.
        reward = GetRewards();
        shopItemInfo = GetShopItem();

        SetRotationTip();
        SetClickEvent();

        // first set info
        SetInfo();
    }

    private void SetInfo()
    {
        long CurrentDate = Global.Utils.Secs();
        long BeginDate = Global.Data.User.Sleep.begin;
        long TimeDelta = CurrentDate - BeginDate;   // elapsed time

        long MaxDefSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value * 60;
        long MaxSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_InSleepTime_Max"].Value * 60;
        long DeltaSleepTime = MaxSleepTime - MaxDefSleepTime;

        long AddSleepTimeMin = Global.Data.User.Sleep.usedTimeMinute * 60;

        // Total sleep is elapsed time plus used minutes in seconds. With a 480-minute default
        // (28800 s) and a 720-minute max (43200 s), a total of 30000 s is LateSleeping, and 43200
        // s or more is MaxSleeping.
        if (TimeDelta + AddSleepTimeMin < MaxDefSleepTime)
        {
            currentMode = SleepTimeMode.Sleeping;
            SetSleepMode();
        }

        else if (TimeDelta + AddSleepTimeMin >= MaxDefSleepTime && TimeDelta + AddSleepTimeMin < MaxSleepTime)
        {
            currentMode = SleepTimeMode.LateSleeping;
            SetSleepLateMode();
        }
        else
        {
            currentMode = SleepTimeMode.MaxSleeping;
            SetSleepMaxMode();
        }
        
        SetRewardInfo();

        long limitTimeHours = (MaxDefSleepTime / 3600);
        long limitTimeMinutes = (MaxDefSleepTime % 3600) / 60;
        long limitTimeSeconds = (MaxDefSleepTime % 3600) % 60;

        // Adding the int 0 to a string concatenates, so a one-digit value gets a leading zero:
        // 28800 s splits into 8, 0 and 0, and the label reads 08:00:00.
        string strSleepTimeHour = limitTimeHours.ToString().Length < 2 ? 0 + limitTimeHours.ToString() : limitTimeHours.ToString();
        string strSleepTimeMinute = limitTimeMinutes.ToString().Length < 2 ? 0 + limitTimeMinutes.ToString() : limitTimeMinutes.ToString();
        string strSleepTimeSceond = limitTimeSeconds.ToString().Length < 2 ? 0 + limitTimeSeconds.ToString() : limitTimeSeconds.ToString();

        nodesGrp["LBMaxTime"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_29") + " " + strSleepTimeHour + ":" + strSleepTimeMinute + ":" + strSleepTimeSceond;

        // Late modes also show the extra window, max minus default: 43200 - 28800 = 14400 s, shown
        // as 04:00:00.
        if (currentMode == SleepTimeMode.LateSleeping || currentMode == SleepTimeMode.MaxSleeping)
        {
            long lateLimitTimeHours = (DeltaSleepTime / 3600);
            long lateLimitTimeMinutes = (DeltaSleepTime % 3600) / 60;
            long lateLimitTimeSeconds = (DeltaSleepTime % 3600) % 60;

            string strLateSleepTimeHour = lateLimitTimeHours.ToString().Length < 2 ? 0 + lateLimitTimeHours.ToString() : lateLimitTimeHours.ToString();
            string strLateSleepTimeMinute = lateLimitTimeMinutes.ToString().Length < 2 ? 0 + lateLimitTimeMinutes.ToString() : lateLimitTimeMinutes.ToString();
            string strLateSleepTimeSceond = lateLimitTimeSeconds.ToString().Length < 2 ? 0 + lateLimitTimeSeconds.ToString() : lateLimitTimeSeconds.ToString();

			nodesGrp["LBLateMaxTime"].Label.gameObject.SetActive(true);
            nodesGrp["LBLateMaxTime"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_29") + " " + strLateSleepTimeHour + ":" + strLateSleepTimeMinute + ":" + strLateSleepTimeSceond;
        }
    }

    private void SetTimeInfo()
    {
        long CurrentDate = Global.Utils.Secs();
        long BeginDate = Global.Data.User.Sleep.begin;
        long TimeDelta = CurrentDate - BeginDate;                           // current sleep time

        long AddSleepTimeMin = Global.Data.User.Sleep.usedTimeMinute * 60;  // purchesed sleep time

        long MaxDefSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value * 60;
        long MaxSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_InSleepTime_Max"].Value * 60;

        // Seconds of default time left after used minutes and elapsed time. It goes negative once
        // the default window has passed, and is clamped to zero for display below.
        long curSeconds = (MaxDefSleepTime - AddSleepTimeMin) - TimeDelta;

        string curTimeString = Global.Manager.UI.Util.ConvertSecToTimeString(TimeDelta + AddSleepTimeMin, 1);

        nodesGrp["LBTime"].Label.text = curTimeString;
        nodesGrp["LBTime2"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString(curSeconds, 1);

        // Past the default window, the elapsed label turns the same orange as the exhausted
        // countdown.
        if ((TimeDelta + AddSleepTimeMin) >= MaxDefSleepTime)
        {	
            nodesGrp["LBTime"].Label.color = new Color(225 / 255f, 130 / 255f, 17 / 255f, 1);
        }

        if (curSeconds <= 0)
        {
            curSeconds = 0;
            nodesGrp["LBTime2"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString(curSeconds, 1);
            nodesGrp["LBTime2"].Label.color = new Color(225 / 255f, 130 / 255f, 17 / 255f, 1);
        }

        // Both sliders show total sleep as a fraction of the max. The first stops at default/max
        // (28800 / 43200 ≈ 0.67), while the second keeps filling.
        if (timeSlider || timeSlider2)
        {
            timeSlider.value = (TimeDelta + AddSleepTimeMin) / (float)MaxSleepTime;
            timeSlider2.value = (TimeDelta + AddSleepTimeMin) / (float)MaxSleepTime;

            if ((TimeDelta + AddSleepTimeMin) >= MaxDefSleepTime)
            {
                timeSlider.value = (float)MaxDefSleepTime / (float)MaxSleepTime;
            }
        }

        // Update Mode
        if (TimeDelta >= MaxDefSleepTime && TimeDelta < MaxSleepTime && currentMode == SleepTimeMode.Sleeping)
        {
            // These checks compare elapsed time alone, without used minutes. Each fires once,
            // because it requires the previous mode.
            currentMode = SleepTimeMode.LateSleeping;
            SetSleepLateMode();
        }

        if (TimeDelta >= MaxSleepTime && currentMode == SleepTimeMode.LateSleeping)
        {
            currentMode = SleepTimeMode.MaxSleeping;
            SetSleepMaxMode();
        }
    }

    /// <summary>
    /// Karma arrives as a string and is shown through BigInteger display formatting with a plus
    /// sign.
    /// </summary>
    private void SetRewardInfo()
    {
        // karma
        nodesGrp["LBKarmaValue"].Label.text = "+" + new Core.BigInt.BigInteger(reward.karma.value).ToDisplay(false);

        // stage
        nodesGrp["LBStageValue"].Label.text = reward.stageNo.ToString();

        // reborn
        nodesGrp["LBRebornValue"].Label.text = reward.reborn.ToString();

        SetRewardBoxCount();
        SetCandyCount();
    }

    private void SetRewardBoxCount()
    {
        // Box grades 1 to 5 map to labels LBBox01 to LBBox05; a grade absent from reward.box shows
        // 0.
        for (int i = 1; i <= 5; i++)
        {
            UILabel tempLabel = nodesGrp["LBBox0" + i].Label;
            tempLabel.text = reward.box.ContainsKey(i) ? ("+" + reward.box[i]) : ("0");
        }
    }

    private void SetCandyCount()
    {
        // The n-th GuildCandy table entry, in enumeration order, fills label LBCandy n. A null
        // candy map or a missing key shows 0.
        var enumerator = Table.Manager.Inst.Reader.GuildCandy.GetEnumerator();
        int idx = 1;
        while (enumerator.MoveNext())
        {
            var pair = enumerator.Current;
            var candyIdx = pair.Key;

            var guildCandy = reward.candy;
            float candyNum = guildCandy != null && guildCandy.ContainsKey(candyIdx) ? guildCandy[candyIdx] : 0;

            var candyStr = "LBCandy" + idx++;

            nodesGrp[candyStr].Label.text = new Core.BigInt.BigInteger(candyNum).ToString("n0");
        }

        // Disposed by hand, because the enumerator is driven with MoveNext rather than foreach.
        enumerator.Dispose();
    }

    /// <summary>
    /// Each mode setter shows exactly one character group and one of the two exit buttons; only the
    /// Sleeping mode shows GOgoBattleBtn.
    /// </summary>
    private void SetSleepMode()
    {
        // goodnight btn
        nodesGrp["GOgoBattleBtn"].GameObject.SetActive(true);
        nodesGrp["GOgoBattleMaxBtn"].GameObject.SetActive(false);

        nodesGrp["GOCharacterSleepGrp"].GameObject.SetActive(true);
        nodesGrp["GOCharacterLateGrp"].GameObject.SetActive(false);
        nodesGrp["GOCharacterMaxGrp"].GameObject.SetActive(false);
    }

    private void SetSleepLateMode()
    {
        // goodnight btn
        nodesGrp["GOgoBattleBtn"].GameObject.SetActive(false);
        nodesGrp["GOgoBattleMaxBtn"].GameObject.SetActive(true);

        nodesGrp["GOCharacterSleepGrp"].GameObject.SetActive(false);
        nodesGrp["GOCharacterLateGrp"].GameObject.SetActive(true);
        nodesGrp["GOCharacterMaxGrp"].GameObject.SetActive(false);
    }

    private void SetSleepMaxMode()
    {
        // goodnight btn
        nodesGrp["GOgoBattleBtn"].GameObject.SetActive(false);
        nodesGrp["GOgoBattleMaxBtn"].GameObject.SetActive(true);

        nodesGrp["GOCharacterSleepGrp"].GameObject.SetActive(false);
        nodesGrp["GOCharacterLateGrp"].GameObject.SetActive(false);
        nodesGrp["GOCharacterMaxGrp"].GameObject.SetActive(true);
    }

    /// <summary>
    /// Handlers are cleared before being added, so a re-Init of the same panel does not stack
    /// duplicate callbacks. Both exit buttons share ClickGoodnightOutBtn.
    /// </summary>
    private void SetClickEvent()
    {
        nodesGrp["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodesGrp["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick, ClickGoodnightInfoBtn);

        nodesGrp["GOgoBattleBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodesGrp["GOgoBattleBtn"].GameObject.GetComponent<UIButton>().onClick, ClickGoodnightOutBtn);

        nodesGrp["GOgoBattleMaxBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodesGrp["GOgoBattleMaxBtn"].GameObject.GetComponent<UIButton>().onClick, ClickGoodnightOutBtn);
    }

    private void ClickGoodnightInfoBtn()
    {
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GOODNIGHT_INFO_PANEL);
    }

    private void ClickGoodnightOutBtn()
    {
        // Rewards are recomputed at click time, so the out panel gets values for the current
        // second, and the labels are refreshed to match.
        reward = GetRewards();
        SetInfo();

        // Arguments go by position: karma string, reborn count, box map, candy map, max level from
        // the acknowledgement, and total stages.
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GOODNIGHT_OUT_PANEL,
            reward.karma.value,
            reward.reborn,
            reward.box,
            reward.candy,
            sleepGet.maxLv,
            reward.totalstage);
    }

    /// <summary>
    /// Starts the rotation at tip key 1 and leaves the index at 2, so the first timed rotation
    /// searches from the second tip onward.
    /// </summary>
    private void SetRotationTip()
    {
        rotationTipCountMax = Table.Manager.Inst.Reader.SleepTipRotation.Count;
        rotationTipCount = 1;

        var sleepData = Table.Manager.Inst.Reader.SleepTipRotation[rotationTipCount];
        nodesGrp["LBTip"].Label.text = GetTipString(sleepData.RankIcon, rotationTipCount);

        tipRotationDelta = 0.0f;

        rotationTipCount++;
    }

    private void UpdataRotationTip()
    {
		// Adds up frame time until tipRotationOffset seconds have passed; only then is a new tip
		// chosen.
		if (tipRotationDelta < tipRotationOffset)
        {
            tipRotationDelta += UnityEngine.Time.deltaTime;
            return;
        }
        tipRotationDelta = 0.0f;

        TBL.Data.CSleepTipRotation sleepData = new TBL.Data.CSleepTipRotation();

        long CurrentDate = Global.Utils.Secs();
        long BeginDate = Global.Data.User.Sleep.begin;
        long AddSleepTimeMin = Global.Data.User.Sleep.usedTimeMinute * 60;
        long TimeDelta = CurrentDate - BeginDate;

        // Scans at most rotationTipCountMax keys, starting at the current index. It stops at a
        // static tip (TimeMin and TimeMax both 0) or at one whose minute window holds total sleep;
        // TimeMin 60 and TimeMax 120 match totals from 3600 to 7200 s.
        for (int k = 0; k < rotationTipCountMax; k++)
        {
            if (Table.Manager.Inst.Reader.SleepTipRotation.ContainsKey(rotationTipCount))
            {
                sleepData = Table.Manager.Inst.Reader.SleepTipRotation[rotationTipCount];

                // static
                if (sleepData.TimeMin == 0 && sleepData.TimeMax == 0)
                {
                    break;
                }
                // time
                else if (sleepData.TimeMin * 60 <= TimeDelta + AddSleepTimeMin && TimeDelta + AddSleepTimeMin <= sleepData.TimeMax * 60)
                {
                    break;
                }

                // Inside the scan, the index wraps to 1 once it reaches the table count.
                rotationTipCount++;

                if (rotationTipCount >= rotationTipCountMax)
                {
                    rotationTipCount = 1;
                }
            }
        }

        // The label changes only when sleepData has a ByteBuffer; if no row was read, sleepData is
        // still the instance constructed above.
        if (sleepData.ByteBuffer != null)
        {
            nodesGrp["LBTip"].Label.text = GetTipString(sleepData.RankIcon, rotationTipCount);
        }

        // Steps past the shown tip so the next rotation starts at the following key, wrapping to 1
        // after the last.
        rotationTipCount++;

        if (rotationTipCount > rotationTipCountMax)
        {
            rotationTipCount = 1;
        }
    }

    /// <summary>
    /// Fills placeholders in the tip text by tip key: 7 the user stage, 9 the reborn cap, 10 and 12
    /// constants scaled by 100, 13 default and max sleep in whole hours. Key 14 uses a fixed UI
    /// text with the refresh period in minutes, and other keys return the text unchanged.
    /// </summary>
    private string GetTipString(string stringTip, int index)
    {
        string tipString = stringTip;
				
        if (index == 7)
        {
            tipString = string.Format(tipString, Global.Data.User.Stage);
        }
        else if (index == 9)
        {
            float maxReborn = Table.Manager.Inst.Reader.CONST["Sleep_Reborn_Max"].Value;
            tipString = string.Format(tipString, maxReborn);
        }
        else if (index == 10)
        {
            float minStage = Table.Manager.Inst.Reader.CONST["Sleep_StagePerMin_Default"].Value;
            minStage = minStage * 100.0f;
            tipString = string.Format(tipString, minStage);
        }
        else if (index == 12)
        {
            float char_exp = Table.Manager.Inst.Reader.CONST["Sleep_EXPReward_Default"].Value;
            char_exp = char_exp * 100.0f;
            tipString = string.Format(tipString, char_exp);
        }
        else if (index == 13)
        {
            int max_sleepTime = (int)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value;
            int late_sleepTime = (int)Table.Manager.Inst.Reader.CONST["Sleep_InSleepTime_Max"].Value;
            // Integer division turns minutes into whole hours, so 480 becomes 8 and 90 becomes 1.
            max_sleepTime = (max_sleepTime / 60);
            late_sleepTime = (late_sleepTime / 60);
            tipString = string.Format(tipString, max_sleepTime, late_sleepTime);
        }
        else if (index == 14)
        {
            float sleepUpdate = Table.Manager.Inst.Reader.CONST["SleepMode_Refresh_Time"].Value;
            // The cast applies before the division, so a 300-second refresh gives 5.
            int updateMin = (int)sleepUpdate / 60;
            tipString = string.Format(Global.Manager.UI.Util.UIText("UI_SLEEPMODE_31"), updateMin, 1);
        }

        // result
        return tipString;
    }

    private void UpdateSleepInfo()
    {
        long CurrentDate = Global.Utils.Secs();
        long BeginDate = Global.Data.User.Sleep.begin;
        long AddSleepTimeMin = Global.Data.User.Sleep.usedTimeMinute * 60;
        long TimeDelta = CurrentDate - BeginDate;

        long MaxSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_InSleepTime_Max"].Value * 60;

        // Once elapsed time passes the max, rewards are no longer refreshed.
        if (TimeDelta > MaxSleepTime)
        {
            return;
        }
        else
        {
            // A refresh happens only on a frame whose elapsed second is an exact multiple of
            // sleepUpdateOffset. With 300 that is 300, 600 and so on, and a second with no frame
            // is skipped.
            float timeSlot = (TimeDelta) % sleepUpdateOffset;
            if (timeSlot == 0 && saveSleepTime != TimeDelta)
            {
                saveSleepTime = TimeDelta;

                // get reward info
                reward = GetRewards();

                // set info
                SetInfo();
            }
        }
    }

    public void Update()
    {
        // Per-frame work is skipped while shopItemInfo has no ByteBuffer; GetShopItem returns a
        // freshly constructed CShop when the shop table has no SLEEP item.
        if (shopItemInfo.ByteBuffer == null)
        {
            return;
        }

        // tip rotation
        UpdataRotationTip();

        // time set
        SetTimeInfo();

        // update sleep
        UpdateSleepInfo();
    }

    /// <summary>
    /// Replays the session on the client minute by minute and builds a SleepEnd acknowledgement
    /// with boxes, candy, reborns, stages and karma. As a side effect, it also overwrites
    /// currentMode.
    /// </summary>
    protected App.Net.SleepEnd.Ack GetRewards()
    {
        if (sleepGet == null)
        {
            return null;
        }

        int maxReborn = sleepGet.maxLv;   // 최대 환생
        TBL.Data.CShop shopItem = GetShopItem();

        long AddSleepTimeMin = Global.Data.User.Sleep.usedTimeMinute * 60;  // 잠수함 구매 시간(초)
        long BeginDate = Global.Data.User.Sleep.begin;
        long CurrentDate = Global.Utils.Secs();
        long TimeDelta = CurrentDate - BeginDate;   // 진행시간

        long MaxSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value * 60;  // 휴식 시간(초)
        // Default time left after used minutes; normal minutes are capped at this value below.
        long curSeconds = MaxSleepTime - AddSleepTimeMin;

        bool isLate = false;
        long late_addTime = 0;

        currentMode = SleepTimeMode.Sleeping;
        // Example: default 28800 s, used 3600 s and elapsed 27000 s make 30600 s, so late time is
        // 1800 s, capped at Sleep_LateSleep_Max minutes. Elapsed is then clamped to 25200 s, which
        // gives 420 normal minutes and 30 late minutes.
        if (AddSleepTimeMin + TimeDelta > MaxSleepTime)    // 지연휴식
        {
            currentMode = SleepTimeMode.LateSleeping;
            isLate = true;
            late_addTime = AddSleepTimeMin + TimeDelta - MaxSleepTime;
            late_addTime = Math.Min(late_addTime, (long)Table.Manager.Inst.Reader.CONST["Sleep_LateSleep_Max"].Value * 60);
        }

        TimeDelta = Math.Min(curSeconds, TimeDelta);

        if (MaxSleepTime <= AddSleepTimeMin + TimeDelta)
        {
            currentMode = SleepTimeMode.MaxSleeping;
        }

        TimeDelta = Convert.ToInt32(TimeDelta / 60);                // minute 변환
        late_addTime = Convert.ToInt32(late_addTime / 60);          // minute 변환

        var rewardsInfo = sleepGet.rewards;

        var account = Global.Data.User.ScenarioReborn;

        // result
        int stage = 1;          // stage		1스테이지부터 시작			
        int totalStage = 1;		// stageNo
        float beforeStage = 0;

        var currentGuild = Global.Data.Guild.Season;

        int idx = 0;
        App.Net.SleepEnd.Ack ret = new App.Net.SleepEnd.Ack();
        // Each loop turn is one simulated minute. Normal minutes read reward table "1" and late
        // minutes read table "2", and the reward set switches between rewardsInfo[0] and [1] with
        // each reborn.
        for (int i = 1; i <= TimeDelta + late_addTime; i++)
        {
            var rewards = rewardsInfo[idx % 2];

            Dictionary<string, App.Net.Sleep.Reward> table;
            if (i <= TimeDelta)
            {
                table = rewards["1"];
            }
            else
            {
                table = rewards["2"];
            }

            // stagePerMin may be fractional: at 2.5, the first minute reaches 2.5 and awards
            // stages 1 and 2, and the second reaches 5.0 and awards 3 and 4. BeginDate also serves
            // as the simulated clock for the candy season check.
            beforeStage += account.stagePerMin;
            BeginDate += 60;

            // Stage progress is capped at the acknowledgement's max level.
            if (maxReborn < beforeStage)
            {
                beforeStage = maxReborn;
            }

            while (stage < beforeStage)
            {
                var stageKey = stage.ToString();
                if (table.ContainsKey(stageKey))
                {
                    var value = table[stageKey];
                    if (value.b > 0)
                    {
                        var key = value.b.ToString();
                        if (!ret.box.ContainsKey(key)) ret.box[key] = 0;

                        ret.box[key]++;
                    }

                    // Candy counts only with this user flag set. The simulated time must be after
                    // the guild season begin, and either before its mimic time or after its end.
                    if (Global.Data.User.IsMimic)
                    {
                        if (value.c > 0)
                        {
                            if (currentGuild.begin < BeginDate)
                            {
                                if (BeginDate < currentGuild.mimic || currentGuild.end < BeginDate)
                                {
                                    var key = value.c.ToString();
                                    if (!ret.candy.ContainsKey(key)) ret.candy[key] = 0;

                                    ret.candy[key]++;
                                }
                            }
                        }
                    }
                }

                stage++;
                totalStage++;
            }

            // Reaching max level counts one reborn and restarts from stage 1. The replay stops
            // when the reborn count equals Sleep_Reborn_Max, and totalStage is never reset.
            if (beforeStage >= maxReborn)
            {
                stage = 1;      // 초기화
                beforeStage = 0;
                idx++;
                if (idx == Table.Manager.Inst.Reader.CONST["Sleep_Reborn_Max"].Value)
                    break;
            }
        }

        ret.reborn = idx;
        ret.stageNo = stage;
        ret.totalstage = totalStage;

        // 포인트 Result   잠수함 결과 1분당 환생포인트 * 시간(분) * 게임 결과 1분당 환생포인트 비율 * (1 + 잠수함 스탯)
        float sleepKarmaRatio = 1.0f + Global.Data.User.GetGameStats(0).account[STATS.SLEEP_KARMA];

        // Karma is karmaPerMin × normal minutes × EXPReward constant × (1 + sleep-karma stat), and
        // late minutes use the penalty constant instead. Example: 10 per minute, 420 minutes, 0.5
        // and a stat of 0.2 give 10 × 420 × 0.5 × 1.2 = 2520.
        var resultPoint = Convert.ToInt64(account.karmaPerMin * TimeDelta * Table.Manager.Inst.Reader.CONST["Sleep_EXPReward_Default"].Value * sleepKarmaRatio);

        if (isLate)
        {
            var latePoint = Convert.ToInt64(account.karmaPerMin * late_addTime * Table.Manager.Inst.Reader.CONST["Sleep_LateSleep_Penalty_EXP"].Value * sleepKarmaRatio);
            resultPoint += latePoint;
        }
        // Stored as a decimal string, which SetRewardInfo turns into a BigInteger.
        ret.karma.value = resultPoint.ToString();

        return ret;
    }

    // check sleep item
    protected TBL.Data.CShop GetShopItem()
    {
        // Returns the first SLEEP-type row in the shop table's enumeration order, or a newly
        // constructed CShop if there is none.
        TBL.Data.CShop shopItem = new TBL.Data.CShop();
        var shopData = Table.Manager.Inst.Reader.Shop.GetEnumerator();
        while (shopData.MoveNext())
        {
            var item = shopData.Current;
            var itemInfo = item.Value;
            if (itemInfo.Type == (int)GAMEITEM.SLEEP)
            {
                shopItem = itemInfo;
                break;
            }
        }
        shopData.Dispose();

        return shopItem;
    }
}
