/*
 * Lets the player spend planet fuel to finish several planet runs at once for karma, either at the
 * normal rate or doubled for a diamond price. Init stores the PlanetUIData and optional deck list,
 * and SetData fills the labels, takes the stage from GetMaxEnableLv, caps the fuel count at the
 * owned fuel and the per-warp limit, and computes rewards. The slider and the minus/plus buttons
 * all go through SetFuelValue, which rounds the count down to whole runs and then refreshes
 * rewards and button state. Each claim button ends the panel and sends a request whose response
 * updates assets, fuel, shops and buffs, then opens the result panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using App.Net;
using Core.BigInt;

public class PlanetWarpPanel : TSBasePanel
{
    [Header("List of text in panel")]
    [SerializeField]
    private UILabel[] labelList;
    [Header("List of button in panel")]
    [SerializeField]
    private UIButton[] buttonList;
    [SerializeField]
    private UISlider sliderFuel;
    [Header("List of object in panel")]
    [SerializeField]
    private GameObject[] objectList;
    [SerializeField]
    private UISprite planetIcon;
    [SerializeField]
    private TweenScale infoTween;

    /// <summary>
    /// Stage the reward is computed for; set by SetStage and sent as offlineMaxStage.
    /// </summary>
    private int offStage = 0;
    /// <summary>
    /// Chosen fuel amount; SetProgress may leave it unrounded, but SetFuelValue snaps it to a
    /// multiple of RequiredFuel.
    /// </summary>
    private int currentFuelCount = 0;
    /// <summary>
    /// Number of runs, always currentFuelCount / RequiredFuel with integer division; for example 7
    /// fuel at 3 per run gives 2 runs.
    /// </summary>
    private int needFuelCount = 0;
    /// <summary>
    /// True only while a minus/plus click runs, so that a slider change raised when SetFuelValue
    /// moves the slider is ignored by OnChangeFuelProgress.
    /// </summary>
    private bool isClickEvent = false;
    /// <summary>
    /// Whether the info tween was played forward; the close and shop paths reverse it when set.
    /// </summary>
    private bool isOpen = false;
    /// <summary>
    /// Turns 1 after the first Init so SetEvent wires the handlers once per panel instance.
    /// </summary>
    private int isInit = 0;
    private List<int> deckList = new List<int>();
    private PlanetUIData planetData;
	
    //완료 보상 계산용 1회 사용용
    private BigInteger rewardKarma = new BigInteger();
    /// <summary>
    /// Diamond price of one doubled run, set by SetKarma and multiplied by the run count in
    /// OnClickedDouble.
    /// </summary>
    private BigInteger rewardPrice = new BigInteger();

    private BigInteger prevTotalHp = 0;
    private BigInteger prevNowHp = 0;
    private int prevMaxLv = 1;

    private int backupMaxLv;

    /// <summary>
    /// arguments[0] must be a PlanetUIData on the first Init, because SetData dereferences
    /// planetData right away; later calls without it reuse the previous planet.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] arguments)
    {
        base.Init(panel, arguments);

        if (isInit == 0)
        {
            SetEvent();

            isInit = 1;
        }

        if (arguments.Length > 0)
        { planetData = (PlanetUIData)arguments[0]; }

        if (arguments.Length > 1)
        { deckList = (List<int>)arguments[1]; }

        SetData();
    }

    public override void EndPanel()
    {
		base.EndPanel();
    }
	
	/// <summary>
	/// Besides placing the slider, this rounds the count from SetProgress down to whole runs and
	/// calls SetButton, which SetData never does, so the claim buttons are only enabled or blocked
	/// after the open animation.
	/// </summary>
	public override void OpenAniEndEvent()
	{
		base.OpenAniEndEvent();
		
		//이펙트 오픈 종료시 슬라이더 강제셋팅.
		SetFuelValue(currentFuelCount);
	}

	//데이터 세팅
	private void SetData()
    {
        // SetStage and SetProgress must run before SetKarma, since rewards use offStage and are
        // multiplied by needFuelCount.
        SetLabel();
        SetStage();
        SetProgress();
        SetKarma();
    }

    private void SetLabel()
    {
		labelList[0].text = Global.Manager.UI.Util.UIText("UI_Warp_00");//워프 사용 수량.
		labelList[1].text = Global.Manager.UI.Util.UIText("UI_Warp_01");//사용가능 워프 수량.
		
		labelList[3].text = Global.Manager.UI.Util.UIText("UI_Warp_02");//바로 완료 보상.
		
		labelList[6].text = Global.Manager.UI.Util.UIText("UI_Warp_03");//즉시 바로 완료 보상들
		labelList[7].text = Global.Manager.UI.Util.UIText("UI_Warp_04");

		labelList[14].text = Global.Manager.UI.Util.UIText("UI_Warp_07");//일반보상 옆 - 카르마
		labelList[15].text = Global.Manager.UI.Util.UIText("UI_Warp_06");//더블보상 옆 - x2의 카르마

		// Labels are addressed by fixed index, so the order of labelList in the inspector must
		// match these slots.
		labelList[4].text = "0";
        labelList[12].text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");

		// The cast binds to the constant before multiplying; with a limit of 10 and RequiredFuel
		// 3, at most 30 fuel can be spent in one warp.
		int vAddLimit = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Planet_limit_count"].Value * this.planetData.tableData.RequiredFuel;

		if(Global.Data.User.PlanetFuel.Count <= vAddLimit)
		{ labelList[5].text = Global.Data.User.PlanetFuel.Count.ToString(); }
		else
		{ labelList[5].text = vAddLimit.ToString(); }

		// Only the flag is reset here; the tween is rewound elsewhere, by close or shop clicks.
		isOpen = false;
    }

    private void SetStage()
    {
		planetIcon.spriteName = planetData.planetIcon;

        offStage = GetMaxEnableLv();
		labelList[2].text = offStage.ToString();
    }

    private void SetProgress()
    {
		int vAddLimit = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Planet_limit_count"].Value * this.planetData.tableData.RequiredFuel;

		if(Global.Data.User.PlanetFuel.Count <= vAddLimit)
		{ currentFuelCount = Global.Data.User.PlanetFuel.Count; }
		else
		{ currentFuelCount = vAddLimit; }

		// Partial runs are dropped, so leftover fuel below RequiredFuel earns nothing.
		needFuelCount = currentFuelCount / this.planetData.tableData.RequiredFuel;
    }

    private void SetKarma()
    {
		// The per-run normal reward is kept in rewardKarma for the normal request; doubling is
		// applied by the callers below.
		BigInteger reward = WarpRebornReward(offStage, false, true);//일반 보상.
		rewardKarma = reward;

		// Totals shown are per-run reward times runs; the double label uses twice the per-run
		// value.
		labelList[8].text = (reward * needFuelCount).ToDisplay();

        //이 스테이지의 더블 리워드 계산
        labelList[9].text = ((reward * 2) * needFuelCount).ToDisplay();
		//제공하지 않음.
        labelList[10].text = Global.Manager.UI.Util.UIText("UI_ETC_011");

		float unit = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_UNIT"].Value;
		int price = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PRICE"].Value;
		int max = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_MAX"].Value;

		// Per-run diamond price is ceil(reward / unit) × price, capped at max; for example, reward
		// 2500, unit 1000 and price 5 give ceil(2.5) × 5 = 15, which a max of 10 lowers to 10.
		reward = (reward / unit).Ceil() * price;

		if (reward > max)
		{
			reward = max;
		}

		if (Global.Info.Events != null)
		{
			// An active karma shop event may replace the per-run price; a result of 0 keeps the
			// computed price.
			int trial = Global.Info.Events.GetPrice(SHOP_EVENT.KARMA, 0, reward.IntValue());
			if (trial != 0)
			{
				reward = new BigInteger(trial);
			}
		}

		rewardPrice = reward;
		// Total diamond cost is the per-run price times runs, so the cap above limits each run,
		// not the total.
		labelList[11].text = (reward * needFuelCount).ToString("n0");

        labelList[13].text = this.currentFuelCount.ToString("n0");
    }

    private void SetEvent()
    {
        // Each list is cleared before adding so that handlers are never registered twice.
        sliderFuel.onChange.Clear();
        EventDelegate.Add(sliderFuel.onChange, OnChangeFuelProgress);

        buttonList[0].onClick.Clear();
        EventDelegate.Add(buttonList[0].onClick, () =>
        {
            OnClickedFuelCount(false);
        });

        buttonList[1].onClick.Clear();
        EventDelegate.Add(buttonList[1].onClick, () =>
        {
            OnClickedFuelCount(true);
        });

        buttonList[2].onClick.Clear();
        EventDelegate.Add(buttonList[2].onClick, OnClickedInfo);

        buttonList[3].onClick.Clear();
        EventDelegate.Add(buttonList[3].onClick, OnClickedNormal);

        buttonList[4].onClick.Clear();
        EventDelegate.Add(buttonList[4].onClick, OnClickedDouble);

		// The close button uses UIEventListener instead of onClick; assigning null first leaves
		// exactly one ClickCloseBtn handler.
		UIEventListener.Get(buttonList[5].gameObject).onClick = null;
		UIEventListener.Get(buttonList[5].gameObject).onClick += ClickCloseBtn;

		buttonList[6].onClick.Clear();
        EventDelegate.Add(buttonList[6].onClick, OnClickedBuyDiamond);
    }

    private void SetButton()
    {
		// With zero runs both blocking objects show and the claim handlers are removed.
		if (needFuelCount <= 0)
		{
			buttonList[3].onClick.Clear();
			buttonList[4].onClick.Clear();
			objectList[0].SetActive(true);
			objectList[1].SetActive(true);
			return;
		}
		// Only a negative diamond balance blocks claiming here; the balance is not compared with
		// the price.
		if(Global.Data.User.Assets[ASSET.DIAMOND].Value < 0)
		{
			buttonList[3].onClick.Clear();
			buttonList[4].onClick.Clear();
			objectList[0].SetActive(false);
			objectList[1].SetActive(true);
			return;
		}

		objectList[0].SetActive(false);
		objectList[1].SetActive(false);
		// Handlers are re-added here because the branches above clear them and SetEvent does not
		// run again after the first Init.
		buttonList[3].onClick.Clear();
		EventDelegate.Add(buttonList[3].onClick, OnClickedNormal);
		buttonList[4].onClick.Clear();
		EventDelegate.Add(buttonList[4].onClick, OnClickedDouble);
	}

    private void SetFuelValue(int ticketValue, bool isChangeEvent = false)
	{
		int vAddLimit = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Planet_limit_count"].Value * this.planetData.tableData.RequiredFuel;

		// Out-of-range requests are ignored and change nothing, which is how the minus/plus
		// buttons stop at zero and at the cap.
		if (ticketValue < 0 || ticketValue > vAddLimit || ticketValue > Global.Data.User.PlanetFuel.Count)
		{ return; }

		this.currentFuelCount = ticketValue;
		needFuelCount = currentFuelCount / this.planetData.tableData.RequiredFuel;
		// Snap to whole runs: with RequiredFuel 3, a request for 8 gives 2 runs and a count of 6.
		currentFuelCount = needFuelCount * this.planetData.tableData.RequiredFuel;

		SetKarma();
        SetButton();

		vAddLimit = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Planet_limit_count"].Value * this.planetData.tableData.RequiredFuel;

		int maxFuelCount = 0;

		if (Global.Data.User.PlanetFuel.Count <= vAddLimit)
		{ maxFuelCount = Global.Data.User.PlanetFuel.Count; }
		else
		{ maxFuelCount = vAddLimit; }

		// The slider is repositioned to the snapped count, for example 6 of 10 owned fuel gives
		// 0.6.
		if (isChangeEvent == false)
        {
            float value = (float)currentFuelCount / (float)maxFuelCount;
            sliderFuel.value = value;
        }
    }

    public void RefreshData()
    {
        // Unlike SetLabel, this label shows the owned fuel without the per-warp cap.
        labelList[5].text = Global.Data.User.PlanetFuel.Count.ToString();
        // Sets the count to the owned tickets, capped at the per-warp limit.
        SetProgress();
        // Rounds to whole runs, moves the slider and refreshes rewards and buttons.
        SetFuelValue(currentFuelCount);
    }

    #region Button Click Event
    /// <summary>
    /// Closes the selection panel and all sub panels before opening the shop with argument 2.
    /// </summary>
    private void OnClickedBuyDiamond()
    {
        if (isOpen == true)
        { infoTween.PlayReverse(); }

		Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.PLANET_SELECTION_PANEL).EndPanel();
		Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, new object[] { 2 });
    }

	/// <summary>
	/// The info tween is reversed before the base close runs.
	/// </summary>
	public override void ClickCloseBtn(GameObject go)
	{
        if (isOpen == true)
        { infoTween.PlayReverse(); }

		base.ClickCloseBtn(go);
	}

    private void OnClickedInfo()
    {
        isOpen = !isOpen;

        if (isOpen == true)
        { infoTween.PlayForward(); }
        else
        { infoTween.PlayReverse(); }
    }

    private void OnClickedNormal()
    {
		// The panel ends before the request is built; the request is built from this panel's
		// fields.
		EndPanel();

        PlanetGameRebornImmediately.Req request = new PlanetGameRebornImmediately.Req();

		needFuelCount = currentFuelCount / this.planetData.tableData.RequiredFuel;

		request.offlineMaxStage = offStage;
		request.playCount = needFuelCount;
        // The per-run reward is rounded before multiplying, so 12.6 karma over 3 runs requests 13
        // × 3 = 39.
        request.reward = (rewardKarma.Round() * request.playCount).ToNet();
        request.bDouble = 0;
        // A normal claim costs no diamonds; bDouble 0 also tells the response handler not to
        // update diamonds.
        request.price = "0";
		request.planetIndex = planetData.tableData.Index;

		Core.Utils.Singleton<App.Net.ApiTrans>.Inst.PushSync(request, GameRebornImmediatelyResp);
	}

	private void OnClickedDouble()
	{
		EndPanel();

        PlanetGameRebornImmediately.Req request = new PlanetGameRebornImmediately.Req();

		needFuelCount = (currentFuelCount / this.planetData.tableData.RequiredFuel);

		request.offlineMaxStage = offStage;
		request.playCount = needFuelCount;
        // Doubles the per-run reward, rounds it, then multiplies by runs.
        request.reward = ((rewardKarma * 2).Round() * request.playCount).ToNet();
        request.bDouble = 1;
		// Any decimal part of the total price string is dropped before sending.
		request.price = (rewardPrice * request.playCount).ToString().Split('.')[0];
		request.planetIndex = planetData.tableData.Index;

		Core.Utils.Singleton<App.Net.ApiTrans>.Inst.PushSync(request, GameRebornImmediatelyResp);
	}

    /// <summary>
    /// Converts the slider position to fuel; 0.47 with 10 fuel rounds to 5, which SetFuelValue
    /// lowers to 3 at RequiredFuel 3.
    /// </summary>
    private void OnChangeFuelProgress()
    {
        if (isClickEvent)
        { return; }

        float value = sliderFuel.value;

		int vAddLimit = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Planet_limit_count"].Value * this.planetData.tableData.RequiredFuel;

		int maxFuelCount = 0;

		if (Global.Data.User.PlanetFuel.Count <= vAddLimit)
		{ maxFuelCount = Global.Data.User.PlanetFuel.Count; }
		else
		{ maxFuelCount = vAddLimit; }

		int fuelValue = (int)Mathf.Round(value * maxFuelCount);

        SetFuelValue(fuelValue);
    }

    private void OnClickedFuelCount(bool isUp)
    {
        // Setting the flag for the duration of the call keeps the slider update from feeding back
        // into OnChangeFuelProgress.
        isClickEvent = true;

		if (isUp == true)
		{ SetFuelValue(currentFuelCount + this.planetData.tableData.RequiredFuel); }
		else
		{ SetFuelValue(currentFuelCount - this.planetData.tableData.RequiredFuel); }

		isClickEvent = false;
    }

    #endregion

    #region Response Event Methods
    private void GameRebornImmediatelyResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        try
        {
			// A failed result shows a popup with the localized result text and stops before any
			// data changes.
			if (result != "success")
            {Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) }); return; }

            Core.Utils.Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);

			PlanetGameRebornImmediately.Ack ack = Core.Utils.NJson.Decode<PlanetGameRebornImmediately.Ack>(reply);
            PlanetGameRebornImmediately.Req req = (PlanetGameRebornImmediately.Req)reqBase;

            // Diamonds change only for doubled claims, read back from the request that was sent.
            if (req.bDouble == 1)
            { Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value); }

            Global.Data.User.Assets[ASSET.KARMA].SetCost(ack.karma.value);
            Global.Data.User.Assets[ASSET.KARMA_ACCUM].SetCost(ack.accum.value);
            Global.Data.Guild.Season = ack.season;
            Global.Data.User.PetMileageMap = ack.petMileages;

            // With PvP data present, deck 1001 is created from each PC's index and weapon if the
            // user lacks it.
            if (ack.pvp != null)
            {
                Global.Data.User.PvP.Set(ack.pvp);
                if (Global.Data.User.Decks.ContainsKey(1001) == false)
                {
                    App.Net.Deck deck = new App.Net.Deck();
                    deck.name = string.Empty;
                    foreach (var pc in Global.Data.User.PC)
                    {
                        deck.items.Add(pc.Value.Idx, pc.Value.Weapon);
                    }
                    Global.Data.User.Decks.Add(1001, deck);
                }
            }

            //행성 티켓 처리로 변경.
            if (ack.fuel != null)
			{ Global.Data.User.PlanetFuel.Set(ack.fuel); }

			//사탕 처리.
			for (int i = 0, max = ack.candyList.Count; i < max; ++i)
				Global.Data.User.Assets[(App.Enum.ASSET)ack.candyList[i].idx].SetCost(ack.candyList[i].value);

			//행성 깨면 주사위 초기화하는 부분.
			foreach (var shop in Global.Data.User.Shops.Values)
            {
                // The first shop missing from the Shop table returns from the whole handler, so
                // the buff reset, mileage refresh and result panel below are skipped.
                if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.Shop.ContainsKey(shop.Index) == false) { return; }

				if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.Shop[shop.Index].Type == 10)
				{//type 10은 행성탐사(판매량 2배) BUFF.
					shop.SetTTL(0);
					shop.SetCoolTime(0);
					shop.SetLevel(0);
				}
			}

			//버프 초기화.
			Global.Data.User.ResetShopBuff();

			// The info panel is refreshed only if it is currently active.
			PlanetInfoPanel vPlanetInfo = Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.PLANET_INFO_PANEL) as PlanetInfoPanel;

			//펫 - 마일리지 갱신!
			if (vPlanetInfo != null)
			{ vPlanetInfo.RefreshPetMileage(); }

			// Rewards are applied before the result panel opens with the list and the karma cost.
			if (ack.rewardList != null)
            {
                Global.Box.Arms.ApplyRewardList(ack.rewardList);
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PLANET_WARP_RESULT_PANEL, new object[] { ack.rewardList, ack.karma.cost });
			}
		}
		catch (Exception err)
        { Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(err.Message) }); }
    }
    #endregion
    #region Helper Functions
    private static Dictionary<int, BigInteger> stageHp = new Dictionary<int, BigInteger>();

	/// <summary>
	/// 가중치에 따른 보상 값을 반환합니다.
	/// </summary>
	/// <param name="stage">보상 계산 기준 스테이지.</param>
	/// <param name="isDoubleReward">보상 2배 여부.</param>
	/// <param name="x10Buff">사용하지 않음.</param>
	public BigInteger WarpRebornReward(int stage, bool isDoubleReward, bool x10Buff)
    {
		//행성탐사에서 최소 리워드 스테이지를 깨지 않았으면 보상 없음.
		if (stage + 1< (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["PLANET_REBORN_MIN_STAGE"].Value)
		{
			// Below the minimum stage the reward is zero; with a minimum of 5, stage 3 gives 4 <
			// 5, and SetKarma's price then becomes zero too.
			return 0;
		}

		float P1 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_PLANET_REWARD_PAR1"].Value;
        float P2 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR1"].Value;			//기본 리워드 a1
        float P3 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR2"].Value;			//배율 리워드 b1
        float P4 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR3"].Value;			//배율 승수 c1
        float P5 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR4"].Value;			//배율 감소시작 d1
        // The stage is scaled by a per-planet factor before entering the curve.
        float a = stage * P1;
		// The first curve caps its input at P5: with P2 10, P3 2, P4 2, P5 50 and a of 80, R = 10
		// + 2 × 50² = 5010.
		double R = P2 + P3 * Mathf.Pow(a <= P5 ? a : P5, P4);									//지상파 보상 계산

		if (P5 < a)													//행성 지난 보상 계산
		{
			P2 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR1_1"].Value;         //기본 리워드 a2
			P3 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR2_1"].Value;         //배율 리워드 b2
			P4 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR3_1"].Value;         //배율 승수 c2
			P5 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR4_1"].Value;         //배율 감소시작 d2

			// Past the cap, a second curve on the excess is added; continuing the example, a − P5
			// = 30.
			R += P2 + P3 * Mathf.Pow(a - P5, P4);
		}
		// A linear term in a is added, then the sum is scaled by the final correction constant.
		R += a * Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR0"].Value;              //기본 리워드
		R /= Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_PLANET_REWARD_PAR2"].Value;           //최종 리워드 보정치
        App.Net.Stats stats = Global.Data.User.GetPlayerStats(2001);

        float rate = 0;
        if (stats.ContainsKey(App.Enum.STATS.REBIRTH_REWARD))
        { rate = stats[App.Enum.STATS.REBIRTH_REWARD]; }

        // A rebirth reward stat on the player's stats raises the reward; 0.25 multiplies it by
        // 1.25, and a missing stat leaves it unchanged.
        R *= 1 + rate;
        if (isDoubleReward == true)
        { R *= 2; }

        return new BigInteger((BigInteger)R);
    }

    /// <summary>
    /// Delegates to PlanetUtil with this panel's planet data.
    /// </summary>
    public int GetMaxEnableLv()
    {
        return PlanetUtil.GetMaxEnableLv(planetData);
    }
    #endregion
}
