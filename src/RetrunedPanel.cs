/*
 * Two NGUI panels built on TSBasePanel drive a return flow. RetrunedPanel picks a view from the
 * length and contents of its params array: a normal karma result, the same view closing itself
 * after five seconds, or a sleep-mode summary of karma, box and candy counts. Each view switches
 * between the GONomalGrp and GOGoodnightGrp groups. RetrunPanel fills stage, reward, buff, sleep
 * statistics, reservation and hyperspace-jump widgets from global user and battle data. Its reborn
 * request goes out through a scenario or planet begin call, whose callback stores the request in
 * reservedMethod for Update to run and clear. The nested HyperspaceJumpGroup keeps a locally saved
 * fuel flag in step with character ownership and food cost, and GameRebornReq reads that flag when
 * it builds the request.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using App.Net;

/// <summary>
/// Result panel shown after a return; which view it builds is decided only by Init's params, and
/// both close buttons end in EndPanel.
/// </summary>
public class RetrunedPanel : TSBasePanel
{
    /// <summary>
    /// Read from params index 1. With two params only AutoEndMode does anything; with four params
    /// only SleepMode does, and Normal fills nothing in either case.
    /// </summary>
    public enum ReturnedPanelType
    {
        Normal,
        SleepMode,
        AutoEndMode,
    }
    public RetrunedPanel()
        : base()
    {
    }

    /// <summary>
    /// 파라메터 첫번째 - 카마의 양
    /// 파라메터 1개  ---> 일반모드
    /// 파라메터 두번째 - 패널 타입
    /// 파라메터 2개  ---> 자동 종료 모드일 경우
    /// 파라메터 4개  ---> 수면모드일 경우
    /// 파라메터 3번째 - 상자 수
    /// 파라메터 4번째 - 캔디 수
    /// </summary>
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

		// Branches on data.Length. One element gives the normal view; two or four elements read
		// the enum at index 1. Any other length, e.g. three, sets up nothing beyond base.Init.
		// Index 0 must hold a Core.BigInt.BigInteger or the cast throws.
		if (data.Length == 1)
		{
			SetNormalMode((Core.BigInt.BigInteger)data[0]);
		}
		else if (data.Length == 2)
		{
			ReturnedPanelType type = (ReturnedPanelType)data[1];
			switch (type)
			{
				// Normal (and SleepMode, through default) leaves the panel unfilled when only two
				// params are given.
				case ReturnedPanelType.Normal:
					break;
				case ReturnedPanelType.AutoEndMode:
					SetNormalMode((Core.BigInt.BigInteger)data[0]);
                    // CRQuit waits five seconds and then closes through CloseSleepPanel, so this
                    // mode dismisses itself even without a click.
                    StartCoroutine(CRQuit());                    
					break;
				default:
					break;
			}
		}
		else if (data.Length == 4)
        {
            ReturnedPanelType type = (ReturnedPanelType)data[1];
            switch (type)
            {
                case ReturnedPanelType.Normal:
                    break;
                case ReturnedPanelType.SleepMode:
                    // Index 2 is the box map and index 3 the candy map. Candy may be null and then
                    // shows zeros; SetBox calls ContainsKey on box, so box may not be null.
                    SetSleepInfo((Core.BigInt.BigInteger)data[0], (StringMap<int>)data[2], (StringMap<int>)data[3]);
                    break;
                default:
                    break;
            }

        }
    }


    /// <summary>
    /// Every close path in this class ends here: the base close runs first, then EventUtil decides
    /// whether to show an event popup.
    /// </summary>
    public override void EndPanel()
    {
        base.EndPanel();
        EventUtil.ShowEventPopupConditionally();
    }

    #region [ 일반모드 ]
    private void SetNormalMode(Core.BigInt.BigInteger karmaValue)
    {
        SetInfo(karmaValue);
        // Only the normal path raises this guild refresh flag; SetSleepInfo leaves it alone.
        Global.Data.Guild.GuildContributionListRefresh = true;
    }

    /// <summary>
    /// 일반 모드 셋팅
    /// 타이틀을 먼저 셋팅하고.
    /// 카마에 관한 설명 셋팅
    /// 보상에 관한 내용 셋팅 
    /// </summary>
    private void SetInfo(Core.BigInt.BigInteger cost)
    {
        SetTitle();
        SetDesc();
        SerRewardDesc(cost);
        SetBtn();

        // Transform.Find returns null for a missing child, so the prefab must hold both groups
        // under mainPanel. This shows the normal group and hides the sleep group, the reverse of
        // SetSleepInfo.
        Transform normalGrp = mainPanel.transform.Find("GONomalGrp");
        normalGrp.gameObject.SetActive(true);

        Transform goodnightGrp = mainPanel.transform.Find("GOGoodnightGrp");
        goodnightGrp.gameObject.SetActive(false);
    }

    /// <summary>
    /// 타이틀을 셋팅해준다.
    /// </summary>
    private void SetTitle()
    {
        var title = mainPanel.transform.Find("Title");
        UILabel titleLabel = title.Find("Label").GetComponent<UILabel>();
        // The title text comes from the UIText table by key; the sleep view writes a different key
        // into the same Title/Label.
        titleLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_008"].Text; //동료들과 모험을 떠나 있었습니다. 
    }

    /// <summary>
    /// 카마에 대한 설명
    /// </summary>
    private void SetDesc()
    {
        UILabel descLabel = mainPanel.transform.Find("GONomalGrp").Find("DescGrp").Find("DescGrp").Find("Label").GetComponent<UILabel>();
        descLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_009"].Text; //카마의 사용내역에 대한 값

    }

    /// <summary>
    /// 보상에대한 설명
    /// </summary>
    private void SerRewardDesc(Core.BigInt.BigInteger cost)
    {
        var rewardGrp = mainPanel.transform.Find("GONomalGrp").Find("RewardGrp");
        UILabel rewardTitleLabel = rewardGrp.Find("TitleGrp").Find("Label").GetComponent<UILabel>();
        UILabel costValueLabel = rewardGrp.Find("CostGrp").Find("Label").GetComponent<UILabel>();

        rewardTitleLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_010"].Text;
        // The karma amount is formatted with ToDisplay(false), the same call SerSleepRewardDesc
        // uses.
        costValueLabel.text = cost.ToDisplay(false);
    }

    /// <summary>
    /// 버튼 초기화 셋팅
    /// </summary>
    private void SetBtn()
    {
        var btnGrp = mainPanel.transform.Find("GONomalGrp").Find("BtnGrp");
        var confirmBtnGrp = btnGrp.Find("ConfirmBtnGrp");
        UILabel btnTxt = confirmBtnGrp.Find("Label").GetComponent<UILabel>();
        btnTxt.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_011"].Text;

        // Assigning onClick replaces any earlier handler instead of adding one, so repeated Init
        // calls leave a single close handler.
        UIEventListener.Get(confirmBtnGrp.gameObject).onClick = ClosePanel;
    }

    private void ClosePanel(GameObject go)
    {
        // Same two steps as CloseSleepPanel: the scenario jump effect first, then EndPanel.
        SetJumpStartingStagesFx();
        EndPanel();
    }
    #endregion

    #region [ 수면 모드 ]
    /// <summary>
    /// Fills the sleep view's title, karma, button, boxes and candies, then hides the normal group
    /// and shows the goodnight group.
    /// </summary>
    private void SetSleepInfo(Core.BigInt.BigInteger cost, App.Net.StringMap<int> box, App.Net.StringMap<int> candy)
    {
        SetSleepTitle();
        SerSleepRewardDesc(cost);
        SetSleepBtn();
        SetBox(box);
        SetCandy(candy);

        Transform normalGrp = mainPanel.transform.Find("GONomalGrp");
        normalGrp.gameObject.SetActive(false);

        Transform goodnightGrp = mainPanel.transform.Find("GOGoodnightGrp");
        goodnightGrp.gameObject.SetActive(true);
    }

    private void SetSleepTitle()
    {
        var title = mainPanel.transform.Find("Title");
        UILabel titleLabel = title.Find("Label").GetComponent<UILabel>();
        titleLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_SLEEPMODE_34"].Text; //잘자요!좋은 꿈.. 
    }



    private void SerSleepRewardDesc(Core.BigInt.BigInteger cost)
    {
        var rewardGrp = mainPanel.transform.Find("GOGoodnightGrp").Find("KarmaGrp");
        UILabel costValueLabel = rewardGrp.Find("CostGrp").Find("Label").GetComponent<UILabel>();
        costValueLabel.text = cost.ToDisplay(false);
    }

    private void SetBox(StringMap<int> box)
    {
        var boxGrp = mainPanel.transform.Find("GOGoodnightGrp").Find("BoxGrp");

        // Looks up Grid children named "1" to "5", each holding a label LBBox0 plus the index. For
        // example, i = 3 reads Grid/3/LBBox03. Indexes missing from box show "0".
        for (int i = 1; i <= 5; i++)
        {
            UILabel boxLabel = boxGrp.transform.Find("CostGrp").Find("Grid").Find(i + "").Find("LBBox" + "0" + i).GetComponent<UILabel>();
           
          
			if (box.ContainsKey(i))
			{
                boxLabel.text = box[i] + "";
			}
			else
			{
                boxLabel.text = "0";
			}

        }

    }

    private void SetCandy(StringMap<int> candy)
    {
        // Walks the GuildCandy table in its enumeration order and writes the n-th entry to
        // Candy{n}/LBCandy{n}. The prefab therefore needs one slot per table entry, or Find
        // returns null and GetComponent throws.
        var guildCandyType = Core.Utils.Singleton<Table.Manager>.Inst.Reader.GuildCandy.GetEnumerator();
        var candyGrp = mainPanel.transform.Find("GOGoodnightGrp").Find("CandyGrp");
        int idx = 1;
        while (guildCandyType.MoveNext())
        {
            var type = guildCandyType.Current.Key;
            // A type missing from candy, or a null candy map, counts as 0. The int goes through
            // float into a BigInteger only so it can be formatted with "n0".
            float candyLv = (candy != null && candy.ContainsKey(type)) ? candy[type] : 0;

            UILabel candyLabel = candyGrp.transform.Find("CostGrp").Find("Candy").Find("Candy" + idx).Find("LBCandy" + idx).GetComponent<UILabel>();
            idx++;
            candyLabel.text = new Core.BigInt.BigInteger(candyLv).ToString("n0");

        }

        // The enumerator is disposed by hand because a while loop stands in for foreach.
        guildCandyType.Dispose();
    }

    private void SetSleepBtn()
    {
        var btnGrp = mainPanel.transform.Find("GOGoodnightGrp").Find("BtnGrp");

        var confirmBtnGrp = btnGrp.Find("ConfirmBtnGrp");

        // Unlike SetBtn, no button text is written here; only the click handler is replaced.
        UIEventListener.Get(confirmBtnGrp.gameObject).onClick = CloseSleepPanel;
    }

    private void CloseSleepPanel(GameObject go)
    {
        SetJumpStartingStagesFx();
        EndPanel();
    }

    IEnumerator CRQuit()
    {
        yield return new WaitForSeconds(5.0f);
		// Passes the panel's own gameObject where a click handler expects the clicked object.
		CloseSleepPanel(this.gameObject);
    }

	void SetJumpStartingStagesFx()
	{
		// Runs only in scenario mode and only when no planet is being played; a null Scenario is
		// skipped.
		if (Global.Manager.Battle.Now.Mode == App.Enum.GAME_MODE.SCENARIO)
		{
			if (!Global.Data.User.IsPlayingPlanet)
			{
				var scenario = Global.Manager.Battle.Scenario;
				if (scenario != null)
					scenario.SetJumpStartingStagesFxIdle();
			}
		}
	}
    #endregion
}

/// <summary>
/// Return confirmation panel: shows stage and reward data, sends the reborn request, and manages
/// return reservation and the hyperspace jump option.
/// </summary>
public class RetrunPanel : TSBasePanel
{
    #region [ Inspector 연결 ]
    [SerializeField]
    private UIButton goReturnButton;

    [SerializeField]
    private UIButton goBonusRewardButton;

    [SerializeField]
    private GameObject goReturnButtonCoverBg;

    [SerializeField]
    private GameObject goBonusRewardBtnCoverBg;

    [SerializeField]
    private GameObject normalStageSet;

    [SerializeField]
    private GameObject macroStageSet;

    [SerializeField]
    private UILabel labelStageTitle;

    [SerializeField]
    private UILabel labelStage;

    [SerializeField]
    private UILabel labelStage1;

    [SerializeField]
    private UILabel labelStage2;

    [SerializeField]
    private HyperspaceJumpGroup hyperspaceJumpGroup;

    [SerializeField]
    private UIButton btnHyperJump;
    #endregion

    #region [ 변수 ]
    /// <summary>
    /// Child nodes of mainPanel keyed by name, built on the first Init and reused afterwards; every
    /// nodes[...] lookup relies on these names existing.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;
    /// <summary>
    /// Set when a reborn request starts so later clicks are ignored; only Init resets it to false.
    /// </summary>
    private bool isAction;
    /// <summary>
    /// Request queued by a begin callback; Update runs it once and then sets it back to null.
    /// </summary>
    private System.Action reservedMethod;
    /// <summary>
    /// Stays 0 until the first Init, so the hyper-jump handler is added to btnHyperJump.onClick
    /// only once.
    /// </summary>
    private int isInit;
    /// <summary>
    /// End time of the karma shop event. It is 0 when no event data exists or the event has ended,
    /// and ResetEventIcon polls it every frame.
    /// </summary>
    private long eventEndTime;
    #endregion

    public RetrunPanel() : base() { }

    #region [ Override ]
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);


        // 이벤트리스너 등록은 콜백 내에서 처리함. 해당 콜백자체가 중복 등록 될 필요가 없음.
        if (isInit.Equals(0))
        {
            this.isInit = 1;
            EventDelegate.Add(btnHyperJump.onClick, OnClickBtnHyperJump);
           
        }

        // Added on every Init and removed through onFinshed when the panel finishes. The event
        // re-runs ButtonStateCheck so the buttons follow the jump state while the panel is open.
        Core.Utils.Singleton<GameEventManager>.Inst.AddEventListener(CALL_EVENT_TYPE.JUMP_RETURNPANEL_STATE_ON, JumpReturnPanelStateOn);
        onFinshed.Add(new EventDelegate(() => {  Core.Utils.Singleton<GameEventManager>.Inst.DelEventListener(CALL_EVENT_TYPE.JUMP_RETURNPANEL_STATE_ON, JumpReturnPanelStateOn); }));
        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
        }

        // Reopening the panel clears the in-flight guard from any earlier request.
        this.isAction = false;

        SetData();
    }


    private void JumpReturnPanelStateOn(BaseEvent<CALL_EVENT_TYPE> evt)
    {
        ButtonStateCheck();
    }
    #endregion

    #region [ 인스펙터 설정 시 셋팅 ]
    private void SetData()
    {
        SetInfo();
        SetBuffInfo();
        SetBtn();
       
        SetReturnInfo(); // 귀환 정보
        SetEventIcon(); // 다이아 이벤트 아이콘

        SetReservationBtn();
        SetTipImage();
        hyperspaceJumpGroup.Init();

    }

    /// <summary>
    /// 스테이지 점보 셋팅
    /// </summary>
    private void SetInfo()
    {
        // 현재 스테이지에서 + 1이 되어져 있는데. 
        // 이유는 현재 스테이지가 max L : 1 - 0, max 스테이지 :1을 클리어 하였다고 해도
        // 아직 다음 스테이지로 넘어가지 않았기 때문에  + 1을 하게 되면  max 스테이지 : 2가 나온다
        // 궁극적으로 max L :2 , 스테이지 :1을 보여 줄수 있도록 함
        int stageMax = Global.Data.User.NowMax + 1;
        labelStageTitle.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_013"].Text + " : ";

        // 매크로 방지 기능 관련
        System.DateTime localTime = Global.Utils.ToLocalTime();
        // The local hour is tested against a half-open window, Begin <= hour < End. For example,
        // Begin 1 and End 6 show the macro set from 01:00 through 05:59. With Begin at or above
        // End, the set is never shown.
        this.macroStageSet.SetActive(Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["AntiMacro_Begin"].Value <= localTime.Hour &&
            Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["AntiMacro_End"].Value > localTime.Hour);

        if (this.macroStageSet.activeSelf)
        {
            this.labelStage1.text = stageMax.ToString();
            this.labelStage2.text = stageMax.ToString();
        }

        // Exactly one of the two stage sets is active, and both display the same stageMax.
        this.normalStageSet.gameObject.SetActive(!this.macroStageSet.activeSelf);

        if (this.normalStageSet.activeSelf)
        {
            this.labelStage.text = stageMax.ToString();
        }

        nodes["LBRewardTitle"].Label.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_014"].Text + " : ";
        nodes["LBRewardCostInfo"].Label.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_015"].Text + " + " + Global.Data.User.GetPrice().ToDisplay(false);
        nodes["LBDesc"].Label.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_016"].Text;
        // The scenario and planet images follow the battle mode; in any other mode both pairs are
        // hidden.
        nodes["GOScenario"].GameObject.SetActive(Global.Manager.Battle.Now.Mode == App.Enum.GAME_MODE.SCENARIO);
        nodes["GOPlanet"].GameObject.SetActive(Global.Manager.Battle.Now.Mode == App.Enum.GAME_MODE.PLANET);
        nodes["GOScenarioReturnImage"].GameObject.SetActive(Global.Manager.Battle.Now.Mode == App.Enum.GAME_MODE.SCENARIO);
        nodes["GOPlanetReturnImage"].GameObject.SetActive(Global.Manager.Battle.Now.Mode == App.Enum.GAME_MODE.PLANET);
    }

    private void SetBuffInfo()
    {
        // The buff group appears only while KarmaX10 has uses left and no planet is being played.
        if (0 < BuffUtil.KarmaX10.RemainCount && !Global.Data.User.IsPlayingPlanet)
        {
            nodes["GOBuffGrp"].GameObject.SetActive(true);
            nodes["LBBuffGuide"].Label.text = BuffUtil.KarmaX10.LocalizedTextOnApply;
        }
        else
        {
            nodes["GOBuffGrp"].GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 버튼 셋팅
    /// </summary>
    private void SetBtn()
    {
        Core.BigInt.BigInteger rewardValue = Global.Manager.Battle.Now.RebornReward(false, true);
        nodes["LBRewardCostInfo"].Label.text = " + " + rewardValue.ToDisplay(false);
        nodes["LBTitleRewardCostInfo"].Label.text = " + " + rewardValue.ToDisplay(false);
        // The bonus label shows twice the reward fetched above, matching the diamond-paid double
        // return.
        nodes["LBBonusRewardCostInfo"].Label.text = " + " + (rewardValue * 2).ToDisplay(false);

        ButtonStateCheck();

        UIEventListener.Get(nodes["GORetrunBtn"].GameObject).onClick = this.ReturnBtnClick;

        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = this.ClickCloseBtn;

        // onClick is cleared before adding, so repeated Init or Refresh calls keep a single
        // reservation handler.
        this.nodes["GOReservationBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOReservationBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickReservationBtn);
        
    }

    /// <summary>
    /// 버튼 상태 체크
    /// </summary>
    private void ButtonStateCheck()
    {
        Core.BigInt.BigInteger diamondValue = Global.Data.User.GetPrice();
        // The price is read again here because the jump-state event calls this method on its own,
        // outside SetBtn.
        nodes["LBBounsDiaCost"].Label.text = diamondValue.ToString();

        // During JUMP both buttons are disabled and covered, and the bonus click handler is
        // removed.
        if (Global.Manager.Battle.Now.State == App.Enum.STAGE_STATE.JUMP)
        {
            this.goReturnButton.isEnabled = false;
            this.goBonusRewardButton.isEnabled = false;
            this.goReturnButtonCoverBg.SetActive(true);
            this.goBonusRewardBtnCoverBg.SetActive(true);
            UIEventListener.Get(nodes["GOBonusRewardBtn"].GameObject).onClick = null;
        }
        else
        {
            this.goReturnButton.isEnabled = true;
            this.goReturnButtonCoverBg.SetActive(false);

            // 2배보상버튼 처리
            if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value >= diamondValue)
            {
                this.goBonusRewardButton.isEnabled = true;
                this.goBonusRewardBtnCoverBg.SetActive(false);

                UIEventListener.Get(nodes["GOBonusRewardBtn"].GameObject).onClick = BounsReturnBtnClick;
            }
            else
            {
                this.goBonusRewardButton.isEnabled = true;
                this.goBonusRewardBtnCoverBg.SetActive(true);

                UIEventListener.Get(nodes["GOBonusRewardBtn"].GameObject).onClick = null;
            }
        }
    }

    private void SetReturnInfo()
    {
        string returnInfoStr = string.Empty;

        // 수면모드에 과련
        returnInfoStr += "[7BCCFFFF]" + Global.Manager.UI.Util.UIText("UI_SLEEPMODE_32") + "\n[FFFFFF]";

        long nowTime = Global.Utils.Secs();
        long lastTime = Global.Data.User.Reborn.last;
        // Seconds since the last reborn. A last value of 0 or less forces 0, and a zero or
        // negative difference takes the dash branch below.
        long diffTime = nowTime - lastTime;

        diffTime = lastTime > 0 ? diffTime : 0;

        if (diffTime > 0)
        {
            returnInfoStr += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_01") + " : " + Global.Manager.UI.Util.ConvertSecToTimeTypeString(diffTime, 1) + "\n";

             Core.BigInt.BigInteger karmaReward = Global.Manager.Battle.Now.RebornReward(false, false);
            double karmaReward_d = System.Convert.ToDouble(karmaReward.ToString());
            // Karma per minute is reward divided by elapsed seconds, times 60. For example, 3000
            // karma over 600 seconds gives 5 * 60 = 300. The reward passes through its string form
            // to become a double.
            double karmaPerMin = (karmaReward_d / diffTime) * 60;
            returnInfoStr += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_02") + " : " + "+ " + new Core.BigInt.BigInteger(karmaPerMin).ToDisplay(false) + " " + string.Format(Global.Manager.UI.Util.UIText("UI_SLEEPMODE_03"), new Core.BigInt.BigInteger(Global.Data.User.Reborn.karmaPerMin).ToDisplay(false)) + "\n";

            int nowMax = Global.Data.User.NowMax;
            // playTime is whole minutes, never below 1. nowMax / playTime divides whole numbers
            // before widening to double, so nowMax 120 over 7 minutes shows 17.
            long playTime = diffTime/60;
            if (playTime == 0) playTime = 1;  // 1분의 의미는 수면모드로 바로 진입한 경우. 수면모드 진입한 시간과 실제 수면모드로 귀환한 시간이 1분 이내인 경우를 말함.
            double stageLvSpeedPerMin = nowMax / playTime;
            returnInfoStr += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_04") + " : " + stageLvSpeedPerMin + "\n\n";
        }
        else
        {
            // With no elapsed time, all three lines show fixed placeholder values instead of
            // computed ones.
            returnInfoStr += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_01") + " : " + "- " + "\n";
            returnInfoStr += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_02") + " : " + "+ 0 " + string.Format(Global.Manager.UI.Util.UIText("UI_SLEEPMODE_03"), 0) + "\n";
            returnInfoStr += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_04") + " : 0 " + "\n\n";
        }

        // The string mixes an NGUI colour tag on the header with plain lines, and ends with a
        // closing text line.
        returnInfoStr += Global.Manager.UI.Util.UIText("UI_SLEEPMODE_33");

        nodes["LBReturnInfo"].Label.text = returnInfoStr;
    }


    void ReturnBtnClick(GameObject go)
    {
        GameRebornReq(false);
    }

    void BounsReturnBtnClick(GameObject go)
    {
        int checkAreaType = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["AUTO_CHECK_REBORN_AREATYPE"].Value;

        //컨텐츠에 보상을 2배로 하여 받을 수 있는 시간(Contents Table에서 해당하는 컨텐츠 보상 타입이 1인 컨텐츠 중 하나라도 진행 중일때만 적용. )
        //0일 때는 검사 하지 않음.
        if (checkAreaType == 0)
        {
            GameRebornReq(true);
        }
        else
        {
            // When the area check is on, the panel closes and the auto-prevention popup opens
            // instead of any request being sent.
            EndPanel();
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.AUTO_PREVENTION_POPUP_PANEL, false, true);
        }
    }
  
    private void GameRebornReq(bool isDouble)
    {
        // Returns silently below the minimum reborn stage, using the same NowMax + 1 shown as the
        // stage number.
        if ((Global.Data.User.NowMax + 1) < Global.Info.RebornMinStage) return;

        // isAction is never cleared in this method or its response, so one request per opening;
        // only the next Init allows another.
        if (isAction == true) return;
        isAction = true;

        // Keeps only the text before the first '.', e.g. "250.5" becomes "250".
        string price = Global.Data.User.GetPrice().ToString().Split('.')[0];
        if (Global.Data.User.IsPlayingPlanet)
        {
            // The reborn request is not sent inside the begin callback; it is stored in
            // reservedMethod, which Update runs once and clears.
            Global.Manager.Battle.Planet.SendPlanetBegin(true, () =>
            {
                this.reservedMethod = () =>
                {
                    Global.Data.User.GameRebornReqForPlanet(price, isDouble, GameRebornResp);
                };
            });
        }
        else
        {
            // The fuel flag is read at click time and captured by the lambda, so later toggles do
            // not change this request.
            bool is_time_warp = LocalSaveInfoUtil.GetUserUseNuclearFuel();
            Global.Manager.Battle.Scenario.SendScenarioBegin(true, () =>
            {
                this.reservedMethod = () =>
                {
                    Global.Data.User.GameRebornReq(price, isDouble, GameRebornResp, is_time_warp: is_time_warp);
                };
            });
        }
    }

	void GameRebornResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        // Closes the panel whatever result or reply holds.
        EndPanel();
    }

    #region [ 이벤트 상태 처리 ]
    private void SetEventIcon()
    {
        this.eventEndTime = 0;

        // 이벤트 정보 미수신 상태 처리
        if (Global.Info.Events.GetEvent(App.Enum.SHOP_EVENT.KARMA, 0).ByteBuffer == null)
        {
            nodes["GOEventIcon"].GameObject.SetActive(false);
            return;
        }

        // 유효한 정보 수신 시 이벤트 정보 저장 (Update에서 endTime과 비교하여 초과인 경우 Icon 끄는데 사용함)
        nodes["GOEventIcon"].GameObject.SetActive(true);
        this.eventEndTime = Global.Info.Events.GetEventEndTime(App.Enum.SHOP_EVENT.KARMA, 0);
    }

    private void ResetEventIcon()
    {
        // An eventEndTime of 0 means nothing to watch, so the per-frame check returns at once.
        if (this.eventEndTime == 0) return;

        DateTime endTime = Global.Utils.ToLocalTime(this.eventEndTime);
        DateTime currTime = Global.Utils.ToLocalTime();

        // 이벤트 끝나는 시점에 Icon 끄기 수행
        if (DateTime.Compare(currTime, endTime) > 0)
        {
            this.eventEndTime = 0;
            nodes["GOEventIcon"].GameObject.SetActive(false);
            SetBtn();
            return;
        }
    }

    public void Update()
    {
        // 파산 재화에 대한 이벤트 종료 즉시 확인 루틴 수행

        ResetEventIcon();

        // 재화량 갱신 버튼 처리 가능 유무 판단 Update 루틴에서 Reservation (재화량 갱신 중에는 재시도 금지)
        if (this.reservedMethod != null)
        {
            // Runs the queued request on Unity's main thread during Update, then clears it so it
            // fires exactly once.
            this.reservedMethod();
            this.reservedMethod = null;
        }
    }
    #endregion

    public void Refresh()
    {
        // Re-runs the whole fill, including hyperspaceJumpGroup.Init, without Init's listener
        // registration or isAction reset.
        this.SetData();
    }
    #endregion

    public void SetReservationBtn()
    {
        // At or above MaxEnableLv the reservation group is hidden entirely.
        if (Global.Info.MaxEnableLv <= Global.Data.User.Stage) //최대치 도달했을 시,
        {
            this.nodes["GOReservationBtnGrp"].GameObject.SetActive(false);
            return;
        }
        
        //최대치 미도달 시.
        this.nodes["GOReservationBtnGrp"].GameObject.SetActive(true);

        if (Global.Data.User.GetReturnReservation().isReturnReservation)
        {
            this.nodes["GORvBtn"].GameObject.SetActive(false);
            this.nodes["GORvCancleBtn"].GameObject.SetActive(true);

            // With a reservation, the cancel button shows the reserved stage through UI_ETC_291.
            // Otherwise the ticket count is shown over 1, and the button is covered when fewer
            // than one ticket is held.
            this.nodes["LBRvCancelDesc"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_291"), Global.Data.User.GetReturnReservation().reservationStage);
        }
        else
        {
            this.nodes["GORvCancleBtn"].GameObject.SetActive(false);
            this.nodes["GORvBtn"].GameObject.SetActive(true);

            nodes["LBReservationCount"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.REBORN_TICKET].Value.ToDisplay(false) + " / 1";
            if (Global.Data.User.Assets[App.Enum.ASSET.REBORN_TICKET].Value < 1)
            {
                //티켓이 없다.
                this.nodes["GORVCoverBg"].GameObject.SetActive(true);
            }
            else
            {
                this.nodes["GORVCoverBg"].GameObject.SetActive(false);
            }
        }
    }

    private void SetTipImage()
    {
        this.nodes["GOCharacterGrp"].GameObject.SetActive(!Global.Data.User.IsPlayingPlanet);
        this.nodes["GOPlanetGrp"].GameObject.SetActive(Global.Data.User.IsPlayingPlanet);
    }

    private void OnClickReservationBtn()
    {
        if (Global.Data.User.GetReturnReservation().isReturnReservation)
        {
            //귀환 예약을 취소한다.
            Global.Data.User.CancelReturnReservation();

            // After cancelling, the reservation group is rebuilt and the main panel's return
            // button is redrawn for the current stage.
            this.SetReservationBtn();

            GameObject mainPanelObject = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.MAIN_PANEL);
            MainPanel mainPanel = mainPanelObject.GetComponent<MainPanel>();
            mainPanel.SetRetrunBtnDisplay(Global.Data.User.Stage);
        }
        else
        {
            //귀환 예약을 설정한다.

            //조건을 확인한다.
            if (Global.Data.User.Assets[App.Enum.ASSET.REBORN_TICKET].Value < (Core.BigInt.BigInteger)1 || Global.Info.MaxEnableLv <= Global.Data.User.Stage)
            {
                //보유 티켓 1장 미만인 경우
                //또는, 최대치 도달했을 경우
                return;
            }

            //1. 티켓이 1장 이상 확부등 되어 있있는 상태이고, 
            //2. 최대치 도달하지 않았다면, 귀환 예약창 오픈. 
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.RETURN_RESERVATION_PANEL);
        }
    }

    private void OnClickBtnHyperJump()
    {
        hyperspaceJumpGroup.SetCheck();
    }

    /// <summary>
    /// Serializable, so Unity fills its fields through RetrunPanel's inspector. The fuel flag it
    /// saves through LocalSaveInfoUtil is the state it shares with GameRebornReq.
    /// </summary>
    [System.Serializable]
    public class HyperspaceJumpGroup
    {
        [SerializeField]
        private GameObject go;

        [SerializeField]
        private GameObject enabledSet;

        [SerializeField]
        private GameObject disabledSet;

        [SerializeField]
        private GameObject checkGroup;

        [SerializeField]
        private GameObject disabledCoverObj;

        [SerializeField]
        private GameObject checkObj;

        [SerializeField]
        private UISprite iconCharacter;

        [SerializeField]
        private UILabel labelEnabled;

        [SerializeField]
        private UILabel labelAsset;

        [SerializeField]
        private UILabel labelDisebled;

        public void Init()
        {
            bool isExistCharacter = Global.Data.User.IsHaveCharacter(1017);
            bool isPlayingPlanat = Global.Data.User.IsPlayingPlanet;
            // enabledSet and disabledSet are mutually exclusive, and planet play selects the
            // disabled set.
            enabledSet.SetActive(!isPlayingPlanat);
            disabledSet.SetActive(!enabledSet.activeSelf);

            if (disabledSet.activeSelf)
            {
                if (isPlayingPlanat)
                {
                    labelDisebled.text = Global.Manager.UI.Util.UIText("UI_ETC_304");
                }

                // In the disabled set the check mark is hidden, but the saved flag is cleared only
                // when character 1017 is missing. Playing a planet while owning it leaves the flag
                // as it was.
                checkObj.SetActive(false);
                if (!isExistCharacter)
                {
                    LocalSaveInfoUtil.SetUserUseNuclearFuel(false);
                }
            }

            if (enabledSet.activeSelf)
            {
                // The enabled label shows owned food over cost. A missing character shows its sale
                // condition, hides the check group and clears the flag. Too little food greys the
                // text and clears the flag.
                int cost = GameStatUtil.CalculateStartStageFoodCost();
                labelAsset.text = string.Format("{0}/{1}", Global.Data.User.Assets[App.Enum.ASSET.DRAGON_FOOD].Value, cost);
                labelEnabled.text = Global.Manager.UI.Util.UIText("UI_ETC_303");
                labelEnabled.color = Color.white;
                disabledCoverObj.SetActive(false);
                checkGroup.SetActive(true);

                if (!isExistCharacter)
                {
                    var targetUnit = Global.Manager.UI.Data.Unit[1017];
                    labelEnabled.text = targetUnit.Desc.UI_SaleCondition;
                    LocalSaveInfoUtil.SetUserUseNuclearFuel(false);
                    disabledCoverObj.SetActive(true);
                    checkGroup.SetActive(false);
          
                }
                else if (Global.Data.User.Assets[App.Enum.ASSET.DRAGON_FOOD].Value < cost)
                {
                    labelEnabled.color = new Color32(100, 100, 100, 255);
                    LocalSaveInfoUtil.SetUserUseNuclearFuel(false);
                }

                // The check mark is set from the saved flag after the clears above, so it never
                // shows on when a condition failed.
                bool isChecked = LocalSaveInfoUtil.GetUserUseNuclearFuel();
                checkObj.SetActive(isChecked);
            }
        }

        public void SetCheck()
        {
            // Clicks are ignored while food is below cost, in either direction. Otherwise the
            // check mark and the saved flag toggle together.
            if (Global.Data.User.Assets[App.Enum.ASSET.DRAGON_FOOD].Value < GameStatUtil.CalculateStartStageFoodCost())
                return;

            checkObj.SetActive(!checkObj.activeSelf);
            LocalSaveInfoUtil.SetUserUseNuclearFuel(checkObj.activeSelf);

            if (!Global.Data.User.IsPlayingPlanet)
            {
                // Outside planet play, with a return reservation active, the main panel's return
                // button is redrawn for the current stage after the change.
                if (Global.Data.User.GetReturnReservation().isReturnReservation)
                {
                    var mainpanel = (MainPanel)Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.MAIN_PANEL];
                    mainpanel.SetRetrunBtnDisplay(Global.Data.User.Stage);
                }
            }
        }
    }
}
