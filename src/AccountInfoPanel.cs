/*
 * Builds and refreshes a Unity/NGUI panel showing the local player's account summary: nickname,
 * main icon, level, offline progress, battle and economy stats, guild candies, contribution, guild
 * info and stage rank medal. The first Init call builds the node lookup, loads the icon and
 * close-button prefabs and wires click handlers. Every Init call then hides the groups and
 * rebuilds all labels from Global.Data and the table readers. The icon list pages through
 * AccountIcon groups with a reused pool of 16 items. The click handler, the list rebuild and a
 * 2.5-second coroutine share nowBubble and nowCoroutine to keep at most one icon bubble open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using Core.BigInt;
using Core.Utils;
using Table;
using TBL.Data;
using UnityEngine;

/// <summary>
/// Panel built on TSBasePanel; both overrides call the base version first, so base setup is in
/// place before this class touches mainPanel.
/// </summary>
public class AccountInfoPanel : TSBasePanel
{
    public enum VIEW_TYPE
    {
        NOMARL = 0,
        VIEW = 1,
        COMMEND = 2,
        JOIN = 3,
    }

    /// <summary>
    /// Child nodes keyed by name, gathered once from mainPanel; null means the one-time setup in
    /// Init has not run yet. Lookups use the indexer, so each name used below must exist.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;
    /// <summary>
    /// Key into AccountIcon.items for the page shown in the icon list. It is seeded from PartyLv
    /// only on the first Init, so a reopened panel keeps the last page the user moved to.
    /// </summary>
    private int iconGroup = 1;
    private GameObject goActIcon;
    private GameObject goCloseBtn;
    /// <summary>
    /// Icon item whose bubble is visible, paired with nowCoroutine, the timer that will hide it;
    /// both are null when no bubble is open.
    /// </summary>
    private GameObject nowBubble;
    private IEnumerator nowCoroutine;
    private string nick;
    /// <summary>
    /// Pool of 16 icon item objects created on the first SetAccountIconList call and reused for
    /// every page.
    /// </summary>
    private List<GameObject> AccountIconPrefabs;
    private UIButton prevButton;
    private UIButton nextButton;

    /// <summary>
    /// The data arguments are only forwarded to the base panel; nothing here reads them.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        // One-time setup. GetAllChild runs before SetBasePrefab, so children of the prefabs loaded
        // there are not in nodes and are reached with transform.Find instead. SetEvent needs
        // goCloseBtn, so it must follow SetBasePrefab.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
            SetBasePrefab();
            SetEvent();
            this.AccountIconPrefabs = new List<GameObject>();
            this.iconGroup = Singleton<Manager>.Inst.GenData.AccountIcon.GetIconGrpNum(Global.Data.User.PartyLv);
            // Both buttons are cached before SetNormalType, because SetAccountIconList enables and
            // disables them.
            this.prevButton = nodes["GOPrev"].GameObject.GetComponent<UIButton>();
            this.nextButton = nodes["GONextBtn"].GameObject.GetComponent<UIButton>();
        }
        // Every group is hidden first; SetNormalType then re-shows three of them, so GOUserInfoGrp
        // stays hidden in the normal layout.
        UnableGrp();
        SetNormalType();
        SetSubTitleLabel();
    }

    /// <summary>
    /// Loads the main account icon and the close button, then parents them under AccountIconGrp and
    /// BtnGrp/CloseBtnGrp of mainPanel.
    /// </summary>
    protected override void SetBasePrefab()
    {
        base.SetBasePrefab();
        Transform goIconGrpParent = this.mainPanel.transform.Find("AccountIconGrp");
        Transform goActBtnGrpParent = this.mainPanel.transform.Find("BtnGrp").Find("CloseBtnGrp");
        this.goActIcon = Global.Manager.Resource.LoadUiResource("UI/Account/AccountIcon");
        this.goCloseBtn = Global.Manager.Resource.LoadUiResource("UI/Button/CloseBtn");
        Global.Manager.UI.Util.SetChild(goIconGrpParent.gameObject, this.goActIcon);
        Global.Manager.UI.Util.SetChild(goActBtnGrpParent.gameObject, this.goCloseBtn);
    }

    void UnableGrp()
    {
        nodes["GONickNameGrp"].GameObject.SetActive(false);
        nodes["GOAccountDescGrp"].GameObject.SetActive(false);
        nodes["GOUserInfoGrp"].GameObject.SetActive(false);
        nodes["GOIconGrp"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Fills every section. The icon list and main icon come first; the label builders do not
    /// depend on each other's output.
    /// </summary>
    void SetNormalType()
    {
        nodes["GONickNameGrp"].GameObject.SetActive(true);
        nodes["GOIconGrp"].GameObject.SetActive(true);
        nodes["GOAccountDescGrp"].GameObject.SetActive(true);
        SetAccountIconList();
        SetMainIcon();
        SetLevelLabel();
        SetNickName();

        SetBasicInfo();
        SetBattleInfo();
        SetEcononmy();

        SetCandy();
        SetVpoint();
        SetGuildInfo();
        SetStageRankMedal();
    }

    /// <summary>
    /// The view, commend and join layouts only switch groups on; any group an earlier layout left
    /// active stays active.
    /// </summary>
    void SetViewType()
    {
        nodes["GOIconGrp"].GameObject.SetActive(true);
        nodes["GOUserInfoGrp"].GameObject.SetActive(true);
    }

    void SetCommendType()
    {
        nodes["GOUserInfoGrp"].GameObject.SetActive(true);
    }

    void SetJoinType()
    {
        nodes["GOUserInfoGrp"].GameObject.SetActive(true);
    }

    void SetLevelLabel()
    {
        // Produces "<UI_ETC_001 text> : <PartyLv>", e.g. level 12 gives "... : 12".
        nodes["LBActLevel"].Label.text = Singleton<Manager>.Inst.Reader.UIText["UI_ETC_001"].Text + " : " + Global.Data.User.PartyLv;
    }

    public void SetNickName()
    {
        // GOImpartGrp is shown only while the nickname equals string.Empty. A null Nick does not
        // equal string.Empty, so it takes the else branch.
        if (Global.Data.User.Nick == string.Empty)
        {
            nodes["LBNickName"].Label.text = Singleton<Manager>.Inst.Reader.UIText["UI_ETC_103"].Text;
            nodes["GOImpartGrp"].GameObject.SetActive(true);
        }
        else
        {
            nodes["LBNickName"].Label.text = Global.Data.User.Nick;
            nodes["GOImpartGrp"].GameObject.SetActive(false);
        }
    }

    public void SetStageRankMedal()
    {
        // The medal is hidden first, so an empty or null icon name for the current rank leaves it
        // hidden, even on a refresh after the medal was shown.
        nodes["SPMedal"].GameObject.SetActive(false);
        string medalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(Global.Data.Ranking.GetMyStageRank());
        if (string.IsNullOrEmpty(medalIconName) == false)
        {
            nodes["SPMedal"].Sprite.gameObject.SetActive(true);
            nodes["SPMedal"].Sprite.spriteName = medalIconName;
        }
    }

    void SetCandy()
    {
        // One label per GuildCandy entry, filled in the enumerator's order: the first entry writes
        // LBCandy1, the second LBCandy2, and so on. The panel must contain a numbered label for
        // every entry.
        var iter = Singleton<Manager>.Inst.Reader.GuildCandy.GetEnumerator();
        var idx = 1;
        while (iter.MoveNext())
        {
            var item = (ASSET)iter.Current.Key;
            // Each entry key is read as an ASSET; an asset the user does not hold is shown as 0.
            var cnt = Global.Data.User.Assets.ContainsKey(item)
                ? Global.Data.User.Assets[item].Value
                : new BigInteger("0");
            nodes["LBCandy" + idx++].Label.text = cnt.ToDisplay(isColorDiff: false);
        }
        // The enumerator is driven by hand rather than by foreach, so it is disposed explicitly.
        iter.Dispose();
        // Guild gold shows 0 until OnRecvContribution arrives, and stays 0 when the user has no
        // guild. A guild needs both a nonzero Guild id and a non-empty GuildUUID before the
        // request is sent.
        nodes["LBGuildGold"].Label.text = (0).ToString();
        if (Global.Data.User.Guild != 0 && Global.Data.User.GuildUUID != string.Empty)
        {
            Global.Data.Guild.GetNowContribution(OnRecvContribution);
        }
    }

    /// <summary>
    /// Callback for GetNowContribution. It walks Guild.Data.joins until an entry's uuid equals the
    /// user's GuildUUID. Only if contributionNowRanks has that key does it sum that entry's int
    /// values, then stops at the first match. Values 100 and 250 give 350, shown as "350" in the
    /// diff colour. With no match the label shows 0.
    /// </summary>
    private void OnRecvContribution(Exception error, ReqBase req)
    {
        GuildContribution.Ack reqData = (GuildContribution.Ack)req;
        double contribution = 0;
        var ranks = Global.Data.Guild.Data.joins;
        for (int i = 0; i < ranks.Count; ++i)
        {
            string guildUid = ranks[i].uuid;
            if (guildUid == Global.Data.User.GuildUUID && Global.Data.Guild.contributionNowRanks.ContainsKey(guildUid))
            {
                foreach (KeyValuePair<string, int> contribionValue in Global.Data.Guild.contributionNowRanks[guildUid])
                {
                    contribution += contribionValue.Value;
                }
                break;
            }
        }

        // Core.BigInt's BigInteger is built from a string here, so the double sum goes through
        // ToString first.
        BigInteger c = new BigInteger(contribution.ToString());
        nodes["LBGuildGold"].Label.text = c.ToDisplay(isColorDiff: true);
    }

    void SetVpoint()
    {
    }

    /// <summary>
    /// Assembles LBBasic as lines: max level, reborn count and accumulated karma, a sleep-mode
    /// header with per-minute karma and stage rates, and the max enabled level. A
    /// movement/progress-speed line follows, then a coloured line with the time left until
    /// MaxEnableLv.
    /// </summary>
    void SetBasicInfo()
    {
        string str = string.Empty;
        str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_003"].Text + " : " +Global.Data.User.MaxLv +"\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_004"].Text + " : " + Global.Data.User.Reborn.count + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_005"].Text + " : "+Global.Data.User.Assets[ASSET.KARMA_ACCUM].Value.ToDisplay() + "\n\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_SLEEPMODE_32"].Text + "\n";
        var now = Global.Utils.Secs();
        var last = Global.Data.User.Reborn.last;
        var diff = now - last;

        // A last reborn time above 0 means rates exist; otherwise the two rate lines are written
        // as literal zeros.
        if (last > 0)
        {
            str += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_02") + " : + " + new BigInteger(Global.Data.User.Reborn.karmaPerMin).ToDisplay() + "\n";
            str += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_04") + " : " + Global.Data.User.Reborn.stagePerMin +"\n\n";
        }
        else
        {
            str += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_02") + " : + 0 \n";
            str += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_04") + " : 0 \n\n";
        }

        str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_069"].Text + Global.Info.MaxEnableLv + "\n";

        var stat = Global.Data.User.GetPlayerStats();

        var shopPass = Global.Manager.UI.Data.BuffShop[8].BuffShopItem;
        // Offline move bonus as a percent: stat plus shop buff, times 100. For example, 0.3 + 0.2
        // gives 50, and maxMove becomes 1.5.
        var opmoveUpPer = (stat[STATS.MOV_SPD_OFFLINE_UP] + Global.Data.User.ShopBuff[SHOP_BUFF.MOV_SPD_OFFLINE_UP]) * 100f;
        double maxMove = (1f + opmoveUpPer/100f);
        var progress_speed_max = (float) Convert.ToDouble(Singleton<Manager>.Inst.Reader.CONST["STAGE_PROGRESS_SPEED_MAX"].Value);
        var progress_speed_par1 = (float) Convert.ToDouble(Singleton<Manager>.Inst.Reader.CONST["STAGE_PROGRESS_SPEED_PAR1"].Value);

        // Progress speed is stagePerMin scaled by STAGE_PROGRESS_SPEED_PAR1. It is first raised to
        // at least STAGE_PROGRESS_SPEED_MAX, then capped at maxMove.
        double nowProgressSpd = Global.Data.User.Reborn.stagePerMin* progress_speed_par1;
        var isMax = false;
        // isMax ends false only when the scaled value is at or above STAGE_PROGRESS_SPEED_MAX and
        // above maxMove. Say the constant were 1.2 and maxMove 1.5: a value of 2.0 becomes 1.5
        // with isMax false, while 1.3 stays 1.3 with isMax true.
        if(nowProgressSpd< progress_speed_max)
        {
            nowProgressSpd = progress_speed_max;
            isMax = true;
        }
        if (nowProgressSpd > maxMove)
        {
            nowProgressSpd = maxMove;
        }
        else
        {
            isMax = true;
        }
        // Progress speed is rounded to one decimal and the move percent to two for display.
        var roundProg = Math.Round(nowProgressSpd, 1);
        var roundMoveSpd = Math.Round((double) opmoveUpPer, 2);
        // UI_ETC_207 is a format string whose {0} gets the rounded speed, with " MAX" appended
        // when isMax is set.
        if (isMax)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_034"].Text + " : " + roundMoveSpd + "% " + String.Format(Singleton<Manager>.Inst.Reader.UIText["UI_ETC_207"].Text, roundProg + " MAX") +"\n";
            
        }
        else
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_034"].Text + " : " + roundMoveSpd + "% " + String.Format(Singleton<Manager>.Inst.Reader.UIText["UI_ETC_207"].Text, roundProg ) +"\n";
        }
        // NGUI colour tag (RRGGBBAA) applied to the remaining-time line.
        str += "[FFB172FF]";
        // Once the stage is at or past MaxEnableLv, a fixed text replaces the time estimate.
        if (Global.Info.MaxEnableLv <= Global.Data.User.Stage)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_209"].Text;
        }
        else
        {
            // Remaining stages divided by the speed, times 60, treating the speed as stages per
            // minute and giving seconds. For example, 300 stages at 1.5 gives 200 minutes, or
            // 12000 seconds, which is added to the local time for ConvertLaterTimeToLang.
            var diffStage = Global.Info.MaxEnableLv - Global.Data.User.Stage;
            var diffTime = diffStage / (float) nowProgressSpd * 60f;
            str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_208"].Text + " : " + Global.Manager.UI.Util.ConvertLaterTimeToLang(Global.Utils.ToLocalTime(), Global.Utils.ToLocalTime().AddSeconds(diffTime));
        }
        nodes["LBBasic"].Label.text = str;
    }

    /// <summary>
    /// Builds LBBattle from player stats, each formatted by GetStatsString as a GROUP/WEAPON stat.
    /// Core stats are always listed. The PVP, raid, crit-evasion and crit-defence lines appear only
    /// when their value is above 0. The last line has no trailing newline.
    /// </summary>
    void SetBattleInfo()
    {
        var stat = Global.Data.User.GetPlayerStats();

        string str = string.Empty;
        str += Singleton<Manager>.Inst.Reader
                   .UIText["UI_StatName_017"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.ATK, global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                   new BigInteger(stat[STATS.ATK])) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_018"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.DEF, global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                   new BigInteger(stat[STATS.DEF])) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_016"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.HP, global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                   new BigInteger(stat[STATS.HP])) + "\n";


        if (stat[STATS.PVP_ATK] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_045"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.PVP_ATK,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.PVP_ATK])) + "\n";
        }

        if (stat[STATS.PVP_DEF] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_046"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.PVP_DEF,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.PVP_DEF])) + "\n";
        }

        if (stat[STATS.PVP_HP] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_047"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.PVP_HP,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.PVP_HP])) + "\n";
        }

        if (stat[STATS.RAID_ATK] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_053"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.RAID_ATK,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.RAID_ATK])) + "\n";
        }

        if (stat[STATS.RAID_DEF] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_054"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.RAID_DEF,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.RAID_DEF])) + "\n";
        }

        if (stat[STATS.RAID_HP] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_055"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.RAID_HP,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.RAID_HP])) + "\n";
        }

        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_019"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.CRIT,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(stat[STATS.CRIT])) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_020"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.CPOW,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(stat[STATS.CPOW])) + "\n";

        if (stat[STATS.EVD_CRIT] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_043"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.EVD_CRIT,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.EVD_CRIT])) + "\n";
        }

        if (stat[STATS.CPOW_DEF] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_044"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.CPOW_DEF,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       new BigInteger(stat[STATS.CPOW_DEF])) + "\n";
        }

        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_021"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.HIT,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(stat[STATS.HIT])) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_022"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.DOD,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(stat[STATS.DOD])) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_023"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.ATTDELAY,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(stat[STATS.ATTDELAY])) + "\n";
        var movSpd = stat[STATS.MOVSPD];

        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_024"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.MOVSPD,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(movSpd)) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_027"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.LEVEL_UP,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(stat[STATS.LEVEL_UP])) + "\n";
        // Monster level-down is the only battle stat here that adds a shop buff before formatting.
        var monLvDown = stat[STATS.LEVEL_DOWN] + Global.Data.User.ShopBuff[SHOP_BUFF.MON_LVL_DOWN];
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_032"].Text + " : " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.LEVEL_DOWN,
                   global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(monLvDown));


        nodes["LBBattle"].Label.text = str;
    }

    /// <summary>
    /// Builds LBEcononmy in three coloured blocks: an orange block for rebirth reward, box chance
    /// and character max level, a purple block for dance rewards, and a white block for quest/hero
    /// prices, dance time and optional offline, sleep-karma and fever lines.
    /// </summary>
    void SetEcononmy()
    {
        var stat = Global.Data.User.GetPlayerStats();

        var accountLv = Singleton<Manager>.Inst.GenData.AccountLv.PartyLv;
        // The box chance is stored as a fraction and shown as a percent, e.g. 0.05 shows "5%".
        var lvProb = Singleton<Manager>.Inst.GenData.AccountLv[accountLv].ArmsboxDesc * 100f;
        var charLvMax = Singleton<Manager>.Inst.GenData.AccountLv[accountLv].CharLvMax;
        // Each part is truncated to int before adding, so 1.7 and 0.6 give 1 + 0 = 1.
        var danceCharge = (int)stat[STATS.QUEST_TIME] + (int)Global.Data.User.ShopBuff[SHOP_BUFF.DANCE_TIME_DOWN];

        string str = string.Empty;
        str += "[FFB172FF]";
        var reborn = stat[STATS.REBIRTH_REWARD];
        str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_117"].Text + " " +
               Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.REBIRTH_REWARD,
                   global::App.UI.Data.STATS_UNIT_TYPE.CHAR, (BigInteger)reborn) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_118"].Text + " " + lvProb + "%\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_033"].Text + " : " +
               (Singleton<Manager>.Inst.Reader.CONST["CHAR_MAX_LEVEL"].Value + stat[STATS.MAX_CHAR_LV]) + "[-]\n";

        str += "\n[D2B1FFFF]";
        str += Global.Manager.UI.Util.UIText("UI_ETC_147") + " : " + Global.Data.User.DanceReward.Count + "/" + Global.Data.User.DanceMaxReward;
        // With the dia bonus active, the STAGE_BOX_Plus_Value constant is shown in brackets after
        // the count/max pair.
        if (Global.Manager.UI.Data.GameSpeed.diaBonus)
        {
            str += "(+" + Singleton<Manager>.Inst.Reader.CONST["STAGE_BOX_Plus_Value"].Value + ")";
        }
        str += "[-]";
        str += "\n\n[FFFFFF]";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_010"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.QUEST_REWARD, global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)stat[STATS.QUEST_REWARD]) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_011"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.QUEST_PRICE, global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)stat[STATS.QUEST_PRICE]) + "\n";
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_012"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.HERO_PRICE, global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)stat[STATS.HERO_PRICE]) + "\n";
        // The dance time shown under the QUEST_TIME key is the combined stat-plus-buff value from
        // above, not the raw stat.
        str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_013"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.QUEST_TIME, global::App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)danceCharge) + "\n";

        if (stat[STATS.OFF_LIMIT] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_051"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.OFF_LIMIT,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       (BigInteger)stat[STATS.OFF_LIMIT]) + "\n";
        }

        if (stat[STATS.SLEEP_KARMA] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_052"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.SLEEP_KARMA,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       (BigInteger)stat[STATS.SLEEP_KARMA]) + "\n";
        }

        // FEVER_STAT is formatted as a GROUP stat, unlike the PRICE stats around it.
        if (stat[STATS.FEVER_STAT] > 0)
        {
            str += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_056"].Text + " : " +
                   Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.FEVER_STAT,
                       global::App.UI.Data.STATS_UNIT_TYPE.WEAPON,
                       (BigInteger)stat[STATS.FEVER_STAT]) + "\n";
        }

        str += "[FFB172FF]";
        nodes["LBEcononmy"].Label.text = str;
    }

    /// <summary>
    /// Fills the 16 pooled items with the current group's entries and updates the page buttons. It
    /// is also called after each page change.
    /// </summary>
    void SetAccountIconList()
    {
        var goIconGrp = nodes["GOIconListGrp"].transform;
        var nowLv = Global.Data.User.PartyLv;

        // The enumerator is taken with the indexer, so iconGroup must be an existing key.
        var list = Singleton<Manager>.Inst.GenData.AccountIcon.items[this.iconGroup].GetEnumerator();

        // Groups are paged by adjacent integer keys: with groups 1–3, page 1 disables prev and
        // enables next, and page 3 does the reverse.
        if (Singleton<Manager>.Inst.GenData.AccountIcon.items.ContainsKey(this.iconGroup + 1) == false)
        {
            if (this.nextButton)
            {
                this.nextButton.isEnabled = false;
            }
        }
        else
        {
            if (this.nextButton)
            {
                this.nextButton.isEnabled = true;
            }
        }

        if (Singleton<Manager>.Inst.GenData.AccountIcon.items.ContainsKey(this.iconGroup - 1) == false)
        {
            if (this.prevButton)
            {
                this.prevButton.isEnabled = false;
            }
        }
        else
        {
            if (this.prevButton)
            {
                this.prevButton.isEnabled = true;
            }
        }

        // Items are created once; their onClick is assigned here, so later pages reuse the same
        // handlers.
        if (AccountIconPrefabs.Count < 1)
        {
            for (int i = 0; i < 16; ++i)
            {
                var go = Global.Manager.Resource.LoadUiResource("UI/Account/AccountIconItem");
                Global.Manager.UI.Util.SetChild(nodes["GOIconListGrp"].GameObject, go);
                AccountIconPrefabs.Add(go);
                UIEventListener.Get(go).onClick = ClickAccountIcon;
            }
        }

        // Any open bubble is closed and its timer stopped before the items are re-initialised.
        // This keeps a bubble from the previous page from staying over a slot that now shows
        // another icon.
        if (nowBubble != null)
        {
            nowBubble.GetComponent<AccountIconItem>().SetActiveBubble(false);
            StopCoroutine(nowCoroutine);
            nowCoroutine = null;
            nowBubble = null;
        }

        int idx = 0;
        while (list.MoveNext())
        {
            CAccountLv temp = list.Current;
            // Entries with Use equal to 0 are skipped and take no slot, so usable icons pack from
            // slot 0. A group may hold at most 16 usable entries, since idx indexes the 16-item
            // pool.
            if (temp.Use == 0)
            {
                continue;
            }

            var go = AccountIconPrefabs[idx];
            go.GetComponent<AccountIconItem>().Init(temp);
            ++idx;
        }
        list.Dispose();
        // Slots after the last usable entry, up to index 15, are reset with the default
        // CAccountLv.
        for (int i = idx; i <= 15; ++i)
        {
            var go = AccountIconPrefabs[i];
            go.GetComponent<AccountIconItem>().Init(default(CAccountLv));
        }
    }
    
    /// <summary>
    /// The main icon's parts are found by path under goActIcon, because that prefab was loaded
    /// after nodes was gathered.
    /// </summary>
    void SetMainIcon()
    {
        var icon = goActIcon.transform.Find("Icon").GetComponent<UISprite>();
        var bg = goActIcon.transform.Find("Bg").GetComponent<UISprite>();
        var lv = goActIcon.transform.Find("LevelGrp").Find("Label").GetComponent<UILabel>();

        icon.spriteName = Global.Manager.UI.Data.GetAccountIcon();
        bg.spriteName = Global.Manager.UI.Data.GetAccountBg();
        lv.text = Global.Data.User.PartyLv.ToString();
    }

    /// <summary>
    /// Hidden and emptied when the user has no guild, using the same two-part test as SetCandy.
    /// Otherwise it shows the guild name and the grade text of the joins entry whose uuid equals
    /// the user's GuildUUID.
    /// </summary>
    void SetGuildInfo()
    {
        UILabel lbGuild = nodes["LBGulidInfo"].Label;
        if (Global.Data.User.Guild == 0 || Global.Data.User.GuildUUID == string.Empty)
        {
            lbGuild.text = string.Empty;
            lbGuild.gameObject.SetActive(false);
            return;
        }

        lbGuild.gameObject.SetActive(true);

        string str = string.Empty;
        App.Net.Guild g = Global.Data.Guild.Data;
        var list = Global.Data.Guild.Data.joins;
        var member = list.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
        str += g.name +"\n";
        str += Global.Manager.UI.Util.GetStrGuildGrade(member.grade);
        lbGuild.text = str;
    }

    void SetSubTitleLabel()
    {
        var lbGuildTitle = nodes["LBGuildInfoTitle"].Label;
        var lbPartyTitle = nodes["LBPartyInfoTitle"].Label;
        var lbEcononmyTitle = nodes["LBEconomyInfoTitle"].Label;
        var lbBattle = nodes["LBBattleTitle"].Label;
        lbGuildTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_GUILD_022"].Text;
        // While on a planet, the party title is prefixed with the planet name in brackets.
        lbPartyTitle.text = Global.Data.User.IsPlayingPlanet
            ? $"[{PlanetUtil.GetPlanetData(Global.Data.User.CurrentPlanetIndex).Name}]  {Singleton<Manager>.Inst.Reader.UIText["UI_ETC_211"].Text}"
            : Singleton<Manager>.Inst.Reader.UIText["UI_ETC_211"].Text;
        lbEcononmyTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_ETC_007"].Text;
        lbBattle.text = Singleton<Manager>.Inst.Reader.UIText["UI_ETC_006"].Text;
    }
    /// <summary>
    /// Runs only inside Init's one-time branch. onClick is assigned, not added to, so each handler
    /// replaces any earlier one.
    /// </summary>
    void SetEvent()
    {
        UIEventListener.Get(goCloseBtn).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GONickUpdateBtn"].GameObject).onClick = ClickNickUpdateBtn;
        UIEventListener.Get(nodes["GONextBtn"].GameObject).onClick = ClickNextIconGrpBtn;
        UIEventListener.Get(nodes["GOPrev"].GameObject).onClick = ClickPrevIconGrpBtn;
    }

    /// <summary>
    /// At most one bubble is open. The previous one is hidden and its timer stopped, then the
    /// clicked item's bubble is shown and a fresh 2.5-second timer starts. Clicking the same icon
    /// again restarts the timer.
    /// </summary>
    void ClickAccountIcon(GameObject go)
    {
        if (nowBubble != null)
        {
            nowBubble.GetComponent<AccountIconItem>().SetActiveBubble(false);
            StopCoroutine(nowCoroutine);
            nowCoroutine = null;
        }
        nowBubble = go;
        nowBubble.GetComponent<AccountIconItem>().SetActiveBubble(true);
        nowCoroutine = CRUnactiveBubble();
        StartCoroutine(nowCoroutine);
    }

    void ClickNickUpdateBtn(GameObject go)
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.NICK_NAME_PANEL);
    }

    /// <summary>
    /// Moves to the next group, or wraps to group 1 when there is none. SetAccountIconList then
    /// re-derives both buttons from key existence, so their final state follows the adjacent keys.
    /// </summary>
    void ClickNextIconGrpBtn(GameObject go)
    {
        if (Singleton<Manager>.Inst.GenData.AccountIcon.items.ContainsKey(this.iconGroup + 1))
        {
            ++iconGroup;
            var prevBtn = nodes["GOPrev"].GameObject.GetComponent<UIButton>();
            if (prevBtn)
            {
                prevBtn.isEnabled = true;
            }
        }
        else
        {
            this.iconGroup = 1;
            var prevBtn = nodes["GOPrev"].GameObject.GetComponent<UIButton>();
            if (prevBtn)
            {
                prevBtn.isEnabled = false;
            }
        }
        SetAccountIconList();
    }

    /// <summary>
    /// Moves to the previous group, or falls back to group 1 when there is none. The list rebuild
    /// then sets the final button states.
    /// </summary>
    void ClickPrevIconGrpBtn(GameObject go)
    {
        if (Singleton<Manager>.Inst.GenData.AccountIcon.items.ContainsKey(this.iconGroup - 1))
        {
            --iconGroup;
            var nextBtn = nodes["GONextBtn"].GameObject.GetComponent<UIButton>();
            if (nextBtn)
            {
                nextBtn.isEnabled = true;
            }
        }
        else
        {
            this.iconGroup = 1;
            var nextBtn = nodes["GONextBtn"].GameObject.GetComponent<UIButton>();
            if (nextBtn)
            {
                nextBtn.isEnabled = false;
            }
        }
        SetAccountIconList();
    }

    /// <summary>
    /// Waits 2.5 seconds once, hides nowBubble's bubble and clears both fields; the break ends the
    /// loop after one pass. Every change of nowBubble stops this coroutine first, so on waking
    /// nowBubble is the item it was started for.
    /// </summary>
    IEnumerator CRUnactiveBubble()
    {
        while (true)
        {
            yield return new WaitForSeconds(2.5f);
            nowBubble.GetComponent<AccountIconItem>().SetActiveBubble(false);
            nowCoroutine = null;
            nowBubble = null;
            break;
        }
    }
}
