/*
 * Shows a user's profile, stats and assets in one of three modes, and lets the viewer act on that
 * user from the same panel. Init caches the child node map and loads the icon and close button
 * once. On every call it hides all groups, reads the mode and its arguments from data, and lets
 * SetData turn on and fill the groups for that mode. The fill methods share summaryInfo,
 * memberInfo and chatItem, which ParameterSet sets. Action buttons send guild requests whose
 * callbacks either update memberInfo, or close the panel and refresh an open guild panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using App;
using App.UI;
using static App.Data.Guild;
using App.Enum;
using App.Net;
using Core.Utils;
using Table;
using Core.BigInt;
using Enum = App.Enum;
using Net = App.Net;

public class GuildUserInfoPanel : TSBasePanel
{

    /// <summary>
    /// Mode passed as data[0] to Init; it decides which extra arguments ParameterSet reads and
    /// which groups SetData shows.
    /// </summary>
    public enum VIEW_TYPE
    {
        VIEW,
        COMMEND,
        JOIN,
    }




    //Common
    Dictionary<string, UnityNode> nodes = null;
    /// <summary>
    /// Instance loaded in SetBasePrefab under AccountIconGrp; SetMainIcon reaches its Icon, Bg and
    /// LevelGrp/Label children by path.
    /// </summary>
    GameObject goActIcon;
    GameObject goCloseBtn;
    GameObject nowBubble;
    IEnumerator nowCoroutine;

    /// <summary>
    /// Set from data[0] on each Init, before ParameterSet and SetData, which both switch on it.
    /// </summary>
    VIEW_TYPE nowView;


    //Use Data
    Net.UserSummary.Ack summaryInfo = null;
    /// <summary>
    /// Roster entry of the viewed member in COMMEND mode; JOIN mode sets it to null, which SetCandy
    /// checks so the contribution total stays zero.
    /// </summary>
    Net.Guild.Join memberInfo = null;
    /// <summary>
    /// Set only in JOIN mode; its mid is the id sent with the approve request.
    /// </summary>
    Net.GuildChatList.Item chatItem = null;


    /// <summary>
    /// Target grade computed when a grade button is clicked, held until RecvMemEdit copies it into
    /// memberInfo on success.
    /// </summary>
    int editGrade = 0;



    /// <summary>
    /// Node lookup, prefab loading, close button wiring and title text run only while nodes is
    /// still null, so only on the first call. Each call then hides every group before the mode's
    /// setter turns its own groups back on, so nothing from a previous mode stays visible.
    /// base.Init runs last, after the labels are filled.
    /// </summary>
    public override void Init(Enum.UI_PANEL panel, params object[] data)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetBasePrefab();
            SetEvent();
            SetSubTitleLabel();
        }
        // Casting throws if data[0] is not a VIEW_TYPE, and data must hold at least three items
        // for JOIN and COMMEND.
        nowView = (VIEW_TYPE)data[0];
        UnableGrp();
        ParameterSet(data);
        SetData();
        base.Init(panel, data);
    }

    /// <summary>
    /// After the open animation ends, the table is enabled and laid out again and the scroll view
    /// reset, so rows are arranged around the label text that Init already filled.
    /// </summary>
    public override void OpenAniEndEvent()
    {
        var uitable = nodes["GOUITable"].GameObject.GetComponent<UITable>();
        if(uitable)
        {
            uitable.gameObject.SetActive(true);
            uitable.repositionNow = true;
            uitable.Reposition();
        }
        var scrollview = nodes["GODragScollView"].GameObject.GetComponent<UIScrollView>();
        if (scrollview)
        {
            scrollview.ResetPosition();
        }
    }


    /// <summary>
    /// Called once from Init; the loaded icon and close button are parented under AccountIconGrp
    /// and BtnGrp/CloseBtnGrp. SetEvent depends on goCloseBtn being set here first.
    /// </summary>
    protected override void SetBasePrefab()
    {
        base.SetBasePrefab();

        var iconBg = mainPanel.transform.Find("AccountIconGrp");
        var btnGrp = mainPanel.transform.Find("BtnGrp").Find("CloseBtnGrp");

        goActIcon = Global.Manager.Resource.LoadUiResource("UI/Account/AccountIcon");
        goCloseBtn = Global.Manager.Resource.LoadUiResource("UI/Button/CloseBtn");
        

        Global.Manager.UI.Util.SetChild(iconBg.gameObject, goActIcon);
        Global.Manager.UI.Util.SetChild(btnGrp.gameObject, goCloseBtn);
        
    }


    /// <summary>
    /// Casts the extra Init arguments per mode: JOIN expects a chat item then a user summary,
    /// COMMEND a roster entry then a user summary. VIEW reads neither.
    /// </summary>
    void ParameterSet(params object[] data)
    {
        switch (nowView)
        {
            case VIEW_TYPE.VIEW :
                break;
            case VIEW_TYPE.JOIN:
                chatItem = (Net.GuildChatList.Item)data[1];
                memberInfo = null;
                summaryInfo = (Net.UserSummary.Ack)data[2];
                break;
            case VIEW_TYPE.COMMEND:
                memberInfo = (Net.Guild.Join)data[1];
                summaryInfo = (Net.UserSummary.Ack)data[2];
                break;
        }
    }





    /// <summary>
    /// Public so the vote confirmation can redraw the current mode after sending.
    /// </summary>
    public void SetData()
    {
        switch (nowView)
        {
            case VIEW_TYPE.VIEW:
                SetViewType();
                break;
            case VIEW_TYPE.JOIN:
                SetJoinType();
                break;
            case VIEW_TYPE.COMMEND:
                SetCommendType();
                break;
        }
    }

    /// <summary>
    /// Hides every mode group and the medal; SetStageRankMedal may turn the medal back on.
    /// </summary>
    void UnableGrp()
    {
        nodes["GOGuildCommederGrp"].GameObject.SetActive(false);
        nodes["GOUserInfoGrp"].GameObject.SetActive(false);
        nodes["GOIconGrp"].GameObject.SetActive(false);
        nodes["GOGulidJoinGrp"].GameObject.SetActive(false);
        nodes["SPMedal"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Turns on the info and icon groups without filling any labels.
    /// </summary>
    void SetViewType()
    {
        nodes["GOUserInfoGrp"].GameObject.SetActive(true);
        nodes["GOIconGrp"].GameObject.SetActive(true);
    }

    /// <summary>
    /// Needs both summaryInfo and memberInfo, because SetGuildInfo and SetCommendBtn read
    /// memberInfo.grade and uuid.
    /// </summary>
    void SetCommendType()
    {
        nodes["GOUserInfoGrp"].GameObject.SetActive(true);
        nodes["GOGuildCommederGrp"].GameObject.SetActive(true);

        SetMainIcon(summaryInfo.partyLv);
        SetGuildInfo();
        SetNickName();
        SetCommendBtn();
        SetBasicInfo();
        SetBattleInfo();
        SetEcononmy();
        SetCandy();
        SetStageRankMedal();

    }

    /// <summary>
    /// Writes the last-access line to the same LBGuildInfo label that SetGuildInfo fills in commend
    /// mode, and wires the apply button instead of the grade buttons.
    /// </summary>
    void SetJoinType()
    {
        nodes["GOUserInfoGrp"].GameObject.SetActive(true);
        nodes["GOGulidJoinGrp"].GameObject.SetActive(true);

        SetMainIcon(summaryInfo.partyLv);
        SetNickName();
        SetLastAccessTime();
        SetJoinBtn();
        SetBasicInfo();
        SetBattleInfo();
        SetEcononmy();
        SetCandy();
        SetStageRankMedal();
    }

    /// <summary>
    /// Builds three lines: the viewer's guild name, the member's grade text, and a localized label
    /// with the time since last access. The time is computed from current local time and the
    /// converted lastAccess, passed in that order.
    /// </summary>
    void SetGuildInfo()
    {
        string GuildInfo = string.Empty;
        GuildInfo += Global.Data.Guild.Data.name + "\n";
        GuildInfo += Global.Manager.UI.Util.GetStrGuildGrade(memberInfo.grade) + "\n";
        GuildInfo += Global.Manager.UI.Util.UIText("UI_GUILD_069");
        GuildInfo += " : ";
        GuildInfo += Global.Manager.UI.Util.ConvertTimeToLang(Global.Utils.ToLocalTime(), Global.Utils.ToLocalTime(summaryInfo.lastAccess));

        nodes["LBGuildInfo"].Label.text = GuildInfo;
    }

    /// <summary>
    /// Produces only the last-access line, matching the third line of SetGuildInfo.
    /// </summary>
    void SetLastAccessTime()
    {
        string s = string.Empty;
       
        s += Global.Manager.UI.Util.UIText("UI_GUILD_069");
        s += " : ";
        s += Global.Manager.UI.Util.ConvertTimeToLang(Global.Utils.ToLocalTime(), Global.Utils.ToLocalTime(summaryInfo.lastAccess));
        
        nodes["LBGuildInfo"].Label.text = s;

    }

    void SetNickName()
    {
        nodes["LBUserNick"].Label.text = summaryInfo.nick;
    }

    /// <summary>
    /// Starts fully locked: all handlers cleared, all covers shown, kick shown and vote hidden, so
    /// each check below unlocks one button. A lower grade number outranks a higher one, so the
    /// viewer may act only on members whose grade is larger than their own. Example: a viewer at
    /// grade 2 and a member at grade 3 unlocks promote, demote and kick. A member at grade 4
    /// unlocks promote and kick but not demote.
    /// </summary>
    void SetCommendBtn()
    {
        //버튼 끄기
        UIEventListener.Get(nodes["GORankUpBtn"].GameObject).onClick = null;
        UIEventListener.Get(nodes["GORankDownBtn"].GameObject).onClick = null;
        UIEventListener.Get(nodes["GOKickOutBtn"].GameObject).onClick = null;
        UIEventListener.Get(nodes["GOVoteBtn"].GameObject).onClick = null;

        nodes["GORankUpBtnCover"].GameObject.SetActive(true);
        nodes["GORankDownBtnCover"].GameObject.SetActive(true);
        nodes["GOKickOutBtnCover"].GameObject.SetActive(true);
        nodes["GOVoteBtnCover"].GameObject.SetActive(true);
        nodes["GOKickOutBtn"].GameObject.SetActive(true);
        nodes["GOVoteBtn"].GameObject.SetActive(false);

        //셀프체크
        if (Global.Data.User.GuildUUID == memberInfo.uuid)
        {
            return;
        }

        List<Net.Guild.Join> joins = Global.Data.Guild.Data.joins;

        // Finds the viewer's own roster entry by GuildUUID; if none exists, every button stays
        // locked.
        Net.Guild.Join mainUser = joins.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));

        if (mainUser == null)
        {
            return;
        }

        //승급
        if (mainUser.grade < memberInfo.grade)
        {
            nodes["GORankUpBtnCover"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GORankUpBtn"].GameObject).onClick = ClickMemGradeEdit;
        }

        //강등
        if (mainUser.grade < memberInfo.grade && memberInfo.grade < 4)
        {
            // Demotion also needs the member's grade to be below 4, so a member at 4 or above
            // cannot be moved further down.
            nodes["GORankDownBtnCover"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GORankDownBtn"].GameObject).onClick = ClickMemGradeEdit;
        }
        
        // 추방
        if (mainUser.grade < memberInfo.grade)
        {
            nodes["GOKickOutBtnCover"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GOKickOutBtn"].GameObject).onClick = ClickKickOutBtn;
        }

        // 마스터일 경우 투표
        if(memberInfo.grade == 1)
        {
            // At grade 1 the vote button replaces kick, and it stays covered unless both checks
            // below pass.
            nodes["GOKickOutBtn"].GameObject.SetActive(false);
            nodes["GOVoteBtn"].GameObject.SetActive(true);

            // 탄핵에 대한 내용 추가
            if(Global.Data.Guild.LastImpeach < summaryInfo.lastAccess)
            {
                // Reached only when lastAccess is later than the guild's LastImpeach value. Counts
                // whole days between now and lastAccess: last access 10 days and 3 hours ago gives
                // 10, which unlocks voting when Guild_Master_Ban_Time is 10 or less.
                double beforeDay = (Global.Utils.ToLocalTime() - Global.Utils.ToLocalTime(summaryInfo.lastAccess)).Days;
                if(beforeDay >= Singleton<Manager>.Inst.Reader.CONST["Guild_Master_Ban_Time"].Value )
                {
                    nodes["GOVoteBtnCover"].GameObject.SetActive(false);
                    UIEventListener.Get(nodes["GOVoteBtn"].GameObject).onClick = ClickMasterVoteEdit;
                }
            }
            

        }
       
    }

    /// <summary>
    /// Looks the user up in the roster by nickname rather than id. If an entry with that nick
    /// exists, the apply button stays covered with no handler; otherwise it sends the approval.
    /// </summary>
    void SetJoinBtn()
    {
        List<Net.Guild.Join> joins = Global.Data.Guild.Data.joins;
        Net.Guild.Join user = joins.Find(x => x.nick.Equals(summaryInfo.nick));

        
        if (user == null)
        {
            nodes["GOApplyBtnCover"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GOApplyBtn"].GameObject).onClick = ClickJoinApplyBtn;
        }
        else
        {
            nodes["GOApplyBtnCover"].GameObject.SetActive(true);
            UIEventListener.Get(nodes["GOApplyBtn"].GameObject).onClick = null;
        }
    }


    /// <summary>
    /// Derives the target grade from the clicked button's GameObject name: GORankUpBtn lowers the
    /// number by one, and any other name raises it. Example: a member at grade 3 goes to 2 on
    /// promote and 4 on demote. Moving to grade 1 asks for confirmation and sends only when
    /// confirmed; any other grade sends at once.
    /// </summary>
    void ClickMemGradeEdit(UnityEngine.GameObject go)
    {
        editGrade = memberInfo.grade;
        if (go.name == "GORankUpBtn")
        {
            editGrade -= 1;
        }
        else
        {
            editGrade += 1;
        }

        //사운드
        go.GetComponent<EFUISoundPlay>().OnApply();

        // The request uses memberInfo.uuid and reports to RecvMemEdit, which reads editGrade, so
        // editGrade must not change before the reply arrives.
        Action sendReq = delegate {
            Global.Data.Guild.EditMem((Enum.GUILD_MEM_GRD)editGrade, memberInfo.uuid, RecvMemEdit);
        };

        if(editGrade == 1)
        {
            Global.Manager.UI.Panel.ShowPanel(Enum.UI_PANEL.CONFRIM_PANEL, "UI_ETC_140", "UI_ETC_144", sendReq);
        }
        else
        {
            sendReq();
        }
        
    }

    /// <summary>
    /// Errors are rethrown into the catch so that one path shows them, using the exception message
    /// as a UI text key in the popup. On success only the local memberInfo.grade changes; the
    /// buttons are not rebuilt here.
    /// </summary>
    protected void RecvMemEdit(Exception error, Net.ReqBase reqBase)
    {   
        try
        {
            if (error != null)
            {
                throw error;
            }
            
            memberInfo.grade = editGrade;
        }
        catch (Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
        }
    }



    /// <summary>
    /// Kicks by sending the QUIT grade for the member's uuid, and only after the confirm panel,
    /// whose message formats the member's nick into a localized template.
    /// </summary>
    void ClickKickOutBtn(UnityEngine.GameObject go)
    {
        //사운드
        go.GetComponent<EFUISoundPlay>().OnApply();

        Action sendReq = delegate {
            Global.Data.Guild.EditMem(Enum.GUILD_MEM_GRD.QUIT, memberInfo.uuid, RecvMemKickOut);
        };

        string kikcoutMsg = string.Format(Global.Manager.UI.Util.UIText("UI_GUILD_138"), summaryInfo.nick);
        Global.Manager.UI.Panel.ShowPanel(Enum.UI_PANEL.CONFRIM_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), kikcoutMsg, sendReq);
    }

    /// <summary>
    /// The confirm message inserts the Guild_Master_Ban_Need_Member constant into a localized
    /// template; confirming calls Vote and then redraws through SetData.
    /// </summary>
    void ClickMasterVoteEdit(UnityEngine.GameObject go)
    {
        Action sendReq = delegate {
            Global.Data.Guild.Vote(1,1);
            this.SetData();
        };

        string strChangeMAsterMsg = Global.Manager.UI.Util.UIText("UI_GUILD_126");
        float beforeDay = Singleton<Manager>.Inst.Reader.CONST["Guild_Master_Ban_Need_Member"].Value;
        string strChangeFinalMsg = string.Format(strChangeMAsterMsg, beforeDay.ToString() );
        Global.Manager.UI.Panel.ShowPanel(Enum.UI_PANEL.CONFRIM_PANEL, "UI_ETC_140", strChangeFinalMsg, sendReq);
    }

    

    /// <summary>
    /// On success this panel closes first. If the guild panel is active, it is fetched through
    /// LoadPanel and its SetData runs again to show the change. Errors go to the same popup as in
    /// RecvMemEdit.
    /// </summary>
    protected void RecvMemKickOut(Exception error, Net.ReqBase reqBase)
    {
        try
        {
            if (error != null)
            {
                throw error;
            }

            //닫고
            EndPanel();

            //화면 리프레쉬
            if (Global.Manager.UI.Panel.IsActive(Enum.UI_PANEL.GUILD_PANEL))
            {
                GameObject go = Global.Manager.UI.Panel.LoadPanel(Enum.UI_PANEL.GUILD_PANEL);
                GuildPanel guild = go.GetComponent<GuildPanel>();
                guild.SetData();
            }

        }
        catch (Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
        }
    }


    /// <summary>
    /// Sends the APPROVE grade keyed by the chat item's mid rather than a roster uuid, so it
    /// depends on chatItem set in JOIN mode.
    /// </summary>
    void ClickJoinApplyBtn(UnityEngine.GameObject go)
    {

        //사운드
        go.GetComponent<EFUISoundPlay>().OnApply();

        Global.Data.Guild.EditMem(GUILD_MEM_GRD.APPROVE, chatItem.mid, RecvJoinApply);
    }

    /// <summary>
    /// Same close-then-refresh flow as RecvMemKickOut, with the same error popup.
    /// </summary>
    void RecvJoinApply(Exception error, Net.ReqBase reqBase)
    {   
        try
        {
            if (error != null)
            {
                throw error;
            }

            //닫고
            EndPanel();

            //화면 리프레쉬
            if (Global.Manager.UI.Panel.IsActive(Enum.UI_PANEL.GUILD_PANEL))
            {
                GameObject go = Global.Manager.UI.Panel.LoadPanel(Enum.UI_PANEL.GUILD_PANEL);
                GuildPanel guild = go.GetComponent<GuildPanel>();
                guild.SetData();
            }

        }
        catch (Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
        }
    }

    /// <summary>
    /// Fills LBCandy1, LBCandy2 and so on in the order the GuildCandy table enumerates, one label
    /// per entry, so the panel needs a numbered label for every row. Missing assets show 0.
    /// Example: with three entries and assets only for the second key, the labels read 0, that
    /// value with thousands separators, then 0.
    /// </summary>
    void SetCandy()
    {
        //사탕 세팅
        int totalIndex = 1;
        foreach(var candy in Singleton<Manager>.Inst.Reader.GuildCandy )
        {
            int assetKey = candy.Key;
            var assetsValue = summaryInfo.assets.ContainsKey(assetKey) ? summaryInfo.assets[assetKey] : "0";

            nodes["LBCandy" + totalIndex++].Label.text = ((BigInteger)assetsValue).ToString("n0");
        }

        // Sums every value in contributionNowRanks for the roster entry matching memberInfo.uuid.
        // With no memberInfo, as in JOIN mode, or no ranks entry, the total stays 0.
        double totGold = 0;
        foreach(var join in Global.Data.Guild.Data.joins)
        {
            string uuid = join.uuid;
            if(memberInfo != null && uuid == memberInfo.uuid  && Global.Data.Guild.contributionNowRanks.ContainsKey(uuid) )
            {
                foreach( var contribute  in Global.Data.Guild.contributionNowRanks[uuid])
                {
                    totGold +=  contribute.Value;
                }
                break;
            }
        }

        //길드 기여도 세팅
        BigInteger bigInpt = new BigInteger(totGold.ToString());
        // The double total reaches BigInteger through its string form before display.
        nodes["LBGuildGold"].Label.text =  bigInpt.ToDisplay();
    }

    /// <summary>
    /// Three lines: max level, reborn count, and the asset under key 103, which falls back to "0"
    /// when absent; asset values are strings cast to BigInteger.
    /// </summary>
    void SetBasicInfo()
    {
        string strInfo = string.Empty;
        strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_003"].Text + " : " + summaryInfo.maxLv+"\n";
        strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_004"].Text + " : " + summaryInfo.reborn+"\n";

        string goldValue = "0";
        if(summaryInfo.assets.ContainsKey(103))
        {
            goldValue = summaryInfo.assets[103];
        }

        strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_ETC_005"].Text + " : " + ((BigInteger)goldValue).ToDisplay(false) + "\n";

        nodes["LBBasic"].Label.text = strInfo;
    }

    /// <summary>
    /// Each stat line is added only when its value is non-zero, so a missing key, which
    /// GetSummaryStats reads as 0, and a real zero both hide the line. Every line ends with a
    /// newline except the last one.
    /// </summary>
    void SetBattleInfo()
    {
        string strInfo = string.Empty;

        float value = GetSummaryStats("ATK");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_017"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.ATK, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value)+"\n";
        }

        value = GetSummaryStats("DEF");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_018"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.DEF, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) +"\n";
        }

        value = GetSummaryStats("HP");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_016"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.HP, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) +"\n";
        }

        value = GetSummaryStats("PVP_ATK");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_045"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.PVP_ATK, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value)+"\n";
        }

        value = GetSummaryStats("PVP_DEF");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_046"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.PVP_DEF, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) +"\n";
        }

        value = GetSummaryStats("PVP_HP");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_047"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.PVP_HP, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) +"\n";
        }

        value = GetSummaryStats("CRIT");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_019"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.CRIT, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) + "\n";
        }

        value = GetSummaryStats("CPOW");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_020"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.CPOW, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) +"\n";
        }

        value = GetSummaryStats("EVD_CRIT");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_043"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.EVD_CRIT, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value)+"\n";
        }

        value = GetSummaryStats("CPOW_DEF");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_044"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.EVD_CRIT, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) +"\n";
        }

        value = GetSummaryStats("HIT");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_021"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.HIT, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) + "\n";
        }

        value = GetSummaryStats("DOD");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_022"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.DOD, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value)+"\n";
        }

        value = GetSummaryStats("ATTDELAY");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_023"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.ATTDELAY, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value)+"\n";
        }

        value = GetSummaryStats("MOVSPD");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_024"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.ATTDELAY, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) + "\n";
        }

        value = GetSummaryStats("LEVEL_UP");
        if(value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_027"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.LEVEL_UP, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value) +"\n";
        }

        value = GetSummaryStats("LEVEL_DOWN");
        if (value != 0)
        {
            strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_032"].Text + " : " + Global.Manager.UI.Data.GetStatsString(STAT_TARGET.GROUP, STATS.LEVEL_DOWN, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value);
        }

        nodes["LBBattle"].Label.text = strInfo;
    }

    /// <summary>
    /// Unlike SetBattleInfo, all four lines are always written, and missing stats show as formatted
    /// zero.
    /// </summary>
    void SetEcononmy()
    {
        string strInfo = string.Empty;

        //수입
        strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_010"].Text + " : ";
        strInfo += Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.QUEST_REWARD, App.UI.Data.STATS_UNIT_TYPE.WEAPON, GetSummaryStats("QUEST_REWARD")) + "\n";

        strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_011"].Text + " : ";
        strInfo += Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.QUEST_PRICE, App.UI.Data.STATS_UNIT_TYPE.WEAPON, GetSummaryStats("QUEST_PRICE")) + "\n";

        //영웅 비용
        strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_012"].Text + " : ";
        strInfo += Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.HERO_PRICE, App.UI.Data.STATS_UNIT_TYPE.WEAPON, GetSummaryStats("HERO_PRICE")) + "\n";

        //지급 쿨타임
        strInfo += Singleton<Manager>.Inst.Reader.UIText["UI_StatName_013"].Text + " : ";
        strInfo += Global.Manager.UI.Data.GetStatsString(STAT_TARGET.PRICE, STATS.QUEST_TIME, App.UI.Data.STATS_UNIT_TYPE.WEAPON, GetSummaryStats("QUEST_TIME"));


        nodes["LBEcononmy"].Label.text = strInfo;
    }


    /// <summary>
    /// Returns 0 for keys missing from summaryInfo.stats instead of throwing.
    /// </summary>
    float GetSummaryStats(string key)
    {
        if(summaryInfo.stats.ContainsKey(key))
        {
            return summaryInfo.stats[key];
        }

        return 0f;
    }


    /// <summary>
    /// Both modes pass partyLv; the icon and background sprite names are looked up from the level,
    /// and the level is printed too.
    /// </summary>
    void SetMainIcon(int level)
    {
        UISprite icon = goActIcon.transform.Find("Icon").GetComponent<UISprite>();
        UISprite bg = goActIcon.transform.Find("Bg").GetComponent<UISprite>();
        UILabel lbLevel = goActIcon.transform.Find("LevelGrp").Find("Label").GetComponent<UILabel>();

        icon.spriteName = Global.Manager.UI.Data.GetAccountIcon(level);
        bg.spriteName = Global.Manager.UI.Data.GetAccountBg(level);
        lbLevel.text = level.ToString();
    }

    /// <summary>
    /// Depends on goCloseBtn, which SetBasePrefab assigns before Init calls this.
    /// </summary>
    void SetEvent()
    {
        UIEventListener.Get(goCloseBtn).onClick = ClickCloseBtn;
    }

    /// <summary>
    /// Runs once, from the first Init; the guild and party titles both use the same text key.
    /// </summary>
    void SetSubTitleLabel()
    {
        UILabel lbGuildInfoTitle = nodes["LBGuildInfoTitle"].Label;
        UILabel lbPartyInfoTitle = nodes["LBPartyInfoTitle"].Label;
        UILabel lbEconomyInfoTitle = nodes["LBEconomyInfoTitle"].Label;
        UILabel lbBattleTitle = nodes["LBBattleTitle"].Label;


        lbGuildInfoTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_GUILD_022"].Text;
        lbPartyInfoTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_GUILD_022"].Text;
        lbEconomyInfoTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_ETC_007"].Text;
        lbBattleTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_ETC_006"].Text;
    }


    /// <summary>
    /// A rank of 0 leaves the medal hidden; a non-zero rank shows it only if a sprite name is found
    /// for that rank.
    /// </summary>
    void SetStageRankMedal()
    {
        nodes["SPMedal"].GameObject.SetActive(false);
        int rank = Global.Data.Ranking.GetStageRank(summaryInfo.nick);

        if (rank != 0)
        {
            string iconSpriteName = Global.Manager.UI.Util.GetStageRankMedalIconName(rank);
            if (!string.IsNullOrEmpty(iconSpriteName))
            {
                nodes["SPMedal"].Sprite.gameObject.SetActive(true);
                nodes["SPMedal"].Sprite.spriteName = iconSpriteName;
            }
        }
    }

    void ClickAccountIcon(GameObject go)
    {
        if (nowBubble != null)
        {
            nowBubble.SetActive(false);
            StopCoroutine(nowCoroutine);
            nowCoroutine = null;
        }

        nowBubble = go.transform.Find("GOBubble").gameObject;
        nowBubble.SetActive(true);
        nowCoroutine = UnActive();
        StartCoroutine(nowCoroutine);
    }

    IEnumerator UnActive()
    {
        while(true)
        {
            yield return new WaitForSeconds(2.5f);
            nowBubble.SetActive(false);
            nowCoroutine = null;
            nowBubble = null;
            yield break;
        }
    }
}
