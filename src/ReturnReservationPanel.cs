/*
 * Lets the player pick a target stage between the current NowMax and MaxEnableLv with a slider,
 * plus and minus buttons, and hold-to-repeat. It shows the reward and diamond price for that pick
 * and records it with SetReturnReservation. reservationStage holds the pick, and every input path
 * goes through SetStageValue, which range-checks it and refreshes the labels, buttons and slider.
 * isClickEvent is raised around code-driven slider writes so OnChange ignores them. The last pick
 * is saved in PlayerPrefs per planet index and restored on the next open.
 */
using System.Collections.Generic;
using Core.BigInt;
using Core.Utils;
using UnityEngine;

using App;
using App.Enum;
using App.UI;
using App.Net;

using TBL.Data;



public class ReturnReservationPanel : TSBasePanel
{

    #region - Variable -

    // Objects
    Dictionary<string, UnityNode> nodes = null;

    // Local Variable
    private int reservationStage = 0;
    /// <summary>
    /// Always reservationStage - 1. Both the shown reward and the price are computed for this
    /// stage.
    /// </summary>
    private int calculationStage = 0;
    private int nowStage = 0;

    /// <summary>
    /// While true, OnChange returns at once, so setting the slider from code does not feed back
    /// into the selection.
    /// </summary>
    private bool isClickEvent = false;
    /// <summary>
    /// Hold-to-repeat state shared between the press handlers and Update.
    /// </summary>
    private float time = 0f;
    private int timeCount = 0;
    private float multiValue = 0f;
    private bool isPress = false;
    private bool isUpPress = false;
    #endregion

    #region - Init -

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (null == nodes)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        SetClickEvent();
        SetData();
    }

    void SetData()
    {
        nowStage = Global.Data.User.NowMax;
        reservationStage = Global.Info.MaxEnableLv;

        nodes["LBNowStageCount"].Label.text = nowStage.ToString();

        float value = 1.0f;
        bool isOwn = false;
        int planetIdx = 0;

        if (Global.Data.User.IsPlayingPlanet)
        {
            planetIdx = Global.Data.User.CurrentPlanetIndex;
        }

        // The key uses planet index 0 whenever no planet is being played, so that case shares one
        // saved value.
        int seletedLatestStage = 
            PlayerPrefs.GetInt("LATEST_RETURN_SCHEDULED_STAGE_MAP_" + planetIdx.ToString());

        // A saved stage is restored only when it is positive and above the current stage.
        // Otherwise the selection stays at MaxEnableLv and the slider is set to its full value 1
        // under the guard.
        if (0 < seletedLatestStage
            && 0 < seletedLatestStage
            && seletedLatestStage > nowStage)
        {
            isOwn = true;
        }

        if (isOwn)
        {
            // SetStageValue rejects a saved stage above MaxEnableLv, leaving the selection at
            // MaxEnableLv.
            SetStageValue(seletedLatestStage, false);
        }
        else
        {
            isClickEvent = true;
            UISlider bar = nodes["GOReservationStageBarBG"].GameObject.GetComponent<UISlider>();
            bar.value = value;
            isClickEvent = false;
        }
        

        nodes["LBReservationStageCount"].Label.text = reservationStage.ToString();

        nodes["LBNumMin"].Label.text = nowStage.ToString();
        nodes["LBNumMax"].Label.text = Global.Info.MaxEnableLv.ToString();

        // 부스팅 적용중일 때
        SetBuffInfo();
        SetReservationBtn();
    }

    void SetBuffInfo()
    {
        // The buff group appears only while KarmaX10 has uses left and no planet is being played.
        if ((0 < BuffUtil.KarmaX10.RemainCount)
            && !Global.Data.User.IsPlayingPlanet)
        {
            nodes["GOBuffGrp"].GameObject.SetActive(true);

            nodes["LBBuffGuide"].Label.text
                = BuffUtil.KarmaX10.LocalizedTextOnApply;
        }
        else
        {
            nodes["GOBuffGrp"].GameObject.SetActive(false);
        }
    }
    #endregion

    #region - Set Component -
    void SetReservationBtn()
    {
        // With a pick of 120, reward and price are taken for stage 119.
        calculationStage = reservationStage - 1;
        BigInteger sumG = GetReturnPrice();

        BigInteger karma = Global.Manager.Battle.Now.RebornReward(calculationStage, false, true);
        nodes["LBRewardCostInfo"].Label.text = " + " + karma.ToDisplay(false);
        // The bonus line shows twice the regular reward.
        nodes["LBBonusRewardCostInfo"].Label.text = " + " + (karma * 2).ToDisplay(false);
        nodes["LBReturnDiaCost"].Label.text = sumG.ToString();

        // The regular button is covered only when there is no stage above NowMax. The bonus button
        // is also covered when the price exceeds the diamond balance.
        nodes["GOReturnBtnCoverBg"].GameObject.SetActive(Global.Info.MaxEnableLv <= Global.Data.User.NowMax);
        nodes["GOBonusReturnBtnCoverBg"].GameObject.SetActive(sumG > Global.Data.User.Assets[ASSET.DIAMOND].Value || Global.Data.User.NowMax >= Global.Info.MaxEnableLv);
    }

    void SetClickEvent()
    {
        // Each handler list is cleared before adding, so calling Init again does not stack
        // duplicate handlers.
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GOReservationBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOReservationBtn"].GameObject.GetComponent<UIButton>().onClick, () => OnClickReservation());

        nodes["GOBonusReservationBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOBonusReservationBtn"].GameObject.GetComponent<UIButton>().onClick, () => OnClickReservation(true));


        UISlider bar = nodes["GOReservationStageBarBG"].GameObject.GetComponent<UISlider>();
        bar.onChange.Clear();
        EventDelegate.Add(bar.onChange, OnChange);

        // A click moves one stage, while the press handlers start and stop the hold-to-repeat run
        // in Update.
        UIEventListener.Get(nodes["GOPlusBtn"].GameObject).onClick = delegate (GameObject go) { OnClickWeaponCountBtn(true); };
        UIEventListener.Get(nodes["GOMinusBtn"].GameObject).onClick = delegate (GameObject go) { OnClickWeaponCountBtn(false); };
        UIEventListener.Get(nodes["GOPlusBtn"].GameObject).onPress = OnPressPlusBtn;
        UIEventListener.Get(nodes["GOMinusBtn"].GameObject).onPress = OnPressMinusBtn;
    }

    /// <summary>
    /// Maps the slider's 0..1 value onto the stage range and truncates. With nowStage 100,
    /// MaxEnableLv 150 and value 0.5, it gives 25 + 100 = 125; value 1 gives 150.
    /// </summary>
    void OnChange()
    {
        if (isClickEvent)
            return;

        UISlider bar = nodes["GOReservationStageBarBG"].GameObject.GetComponent<UISlider>();

        float select = bar.value;
        int nowStage = this.nowStage;
        int maxEnableStage = Global.Info.MaxEnableLv;

        // 선택할 수 있는 스테이지가 없을 때
        if (nowStage >= maxEnableStage)
        {
            SetReservationBtn();
            return;
        }

        select = (maxEnableStage - nowStage) * select;
        SetStageValue((int)select + nowStage, true);

        // These refreshes also run when SetStageValue rejected the value.
        SetChangeEvent();
        SetReservationBtn();
    }

    void SetChangeEvent()
    {
        nodes["LBReservationStageCount"].Label.text = reservationStage.ToString();
    }

    /// <summary>
    /// Raises the guard so the slider write inside SetStageValue does not re-enter OnChange;
    /// out-of-range steps are dropped by SetStageValue.
    /// </summary>
    void OnClickWeaponCountBtn(bool isUp)
    {
        isClickEvent = true;

        if (isUp)
        {
            SetStageValue(reservationStage + 1);
        }
        else
        {
            SetStageValue(reservationStage - 1);
        }

        isClickEvent = false;
    }

    /// <summary>
    /// Accepts only values from nowStage to MaxEnableLv inclusive. The slider is written back only
    /// when the call did not come from the slider itself; for example, stage 125 in a 100..150
    /// range sets it to 0.5.
    /// </summary>
    void SetStageValue(int stageValue, bool isChangeEvent = false)
    {
        // 현재 스테이지보다 낮은 곳으로, 만렙 스테이까지
        if (stageValue < nowStage
            || stageValue > Global.Info.MaxEnableLv)
            return;

        reservationStage = stageValue;

        SetChangeEvent();
        SetReservationBtn();

        if (!isChangeEvent)
        {
            float value = (float)(reservationStage - nowStage) / (Global.Info.MaxEnableLv - nowStage);

            UISlider barBg = nodes["GOReservationStageBarBG"].GameObject.GetComponent<UISlider>();
            barBg.value = value;
        }
    }

    /// <summary>
    /// If the user's Stage has already reached MaxEnableLv, the panel is only refreshed and nothing
    /// is reserved.
    /// </summary>
    void OnClickReservation(bool isBonus = false)
    {
        if (Global.Info.MaxEnableLv <= Global.Data.User.Stage)
        {
            SetData();
            return;
        }

        Global.Data.User.SetReturnReservation(reservationStage, isBonus);

        // Loads the RETRUN_PANEL to update its reservation button, then ends it; the main panel's
        // return button is updated from the current stage.
        GameObject go = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.RETRUN_PANEL);
        go.GetComponent<RetrunPanel>().SetReservationBtn();
        go.GetComponent<RetrunPanel>().EndPanel();

        GameObject go2 = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.MAIN_PANEL);
        go2.GetComponent<MainPanel>().SetRetrunBtnDisplay(Global.Data.User.Stage);
        OnClickCloseBtn();

        int planetIdx = 0;
        if (Global.Data.User.IsPlayingPlanet)
        {
            planetIdx = Global.Data.User.CurrentPlanetIndex;
        }

        // Saved after closing so the next open can restore this pick for the same planet index.
        PlayerPrefs.SetInt("LATEST_RETURN_SCHEDULED_STAGE_MAP_" + planetIdx.ToString(), reservationStage);
    }
    #endregion

    void OnClickCloseBtn()
    {
        // Resets the slider to its full value under the guard before closing, so OnChange does not
        // alter reservationStage.
        float value = 1.0f;

        isClickEvent = true;
        UISlider bar = nodes["GOReservationStageBarBG"].GameObject.GetComponent<UISlider>();
        bar.value = value;
        isClickEvent = false;
        EndPanel();
    }

    #region - Plus Btn, Minus Btn -
    /// <summary>
    /// While a button is held, steps every 0.2 s, carrying the leftover time. The first four ticks
    /// move 1 stage, and from the fifth tick on the step grows by 1 each tick: 0.2-0.8 s move 1,
    /// 1.0 s moves 2, 1.2 s moves 3. The result is clamped to the range.
    /// </summary>
    private void Update()
    {
        if (isPress)
        {
            time += Time.deltaTime;

            if (time > 0.2f)
            {
                time -= 0.2f;

                if (timeCount > 3)
                {
                    multiValue += 1.0f;
                }

                timeCount++;
                isClickEvent = true;

                int stage = 0;

                if (isUpPress)
                {
                    stage = reservationStage + (int)multiValue;

                    if(stage > Global.Info.MaxEnableLv)
                    {
                        stage = Global.Info.MaxEnableLv;
                    }
                }
                else
                {
                    stage = reservationStage - (int)multiValue;

                    if(stage < nowStage)
                    {
                        stage = nowStage;
                    }
                }

                SetStageValue(stage);
                isClickEvent = false;
            }
        }
    }

    void OnPressPlusBtn(GameObject go, bool press)
    {
        // The run is reset only when nothing is held. Pressing the other button during a hold does
        // not reset it, and releasing either button stops the run.
        if (!isPress)
        {
            isUpPress = true;
            time = 0f;
            multiValue = 1.0f;
            timeCount = 0;
        }

        isPress = press;
    }

    void OnPressMinusBtn(GameObject go, bool press)
    {
        if (!isPress)
        {
            isUpPress = false;
            time = 0f;
            multiValue = 1.0f;
            timeCount = 0;
        }

        isPress = press;
    }
    #endregion

    // 공통
    BigInteger GetReturnPrice()
    {
        // Price is ceil(reward / REBORN_REWARD_UNIT) * REBORN_REWARD_PRICE, capped at
        // REBORN_REWARD_MAX. For example, a reward of 2500 with unit 1000 and price 10 gives
        // ceil(2.5) * 10 = 30.
        BigInteger karma = Global.Manager.Battle.Now.RebornReward(calculationStage, false, true);
        float unit = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_UNIT"].Value;
        int price = (int)Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PRICE"].Value;
        int maxPrice = (int)Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_MAX"].Value;

        BigInteger sumG = (karma / unit).Ceil() * price;
        if (sumG > maxPrice)
            sumG = maxPrice;

        if(Global.Info.Events != null)
        {
            // A nonzero event price replaces the computed one; 0 leaves it unchanged.
            int eventPrice = Global.Info.Events.GetPrice(SHOP_EVENT.KARMA, 0, sumG.IntValue());
            if(eventPrice != 0)
            {
                sumG = eventPrice;
            }
        }

        return sumG;
    }
}
