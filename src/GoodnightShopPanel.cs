/*
 * Shows the sleep-mode shop screen and its start button, which has three states. The button is
 * either available with the remaining default time, waiting for a cooldown measured from the last
 * sleep begin, or used up until the server reset time. Init fills the labels from table constants
 * and calls SetButton. Each frame, Update calls RunTimerSleepMode, which counts down whichever
 * label SetButton stored and calls SetButton again when a countdown ends. Starting sleep sends a
 * begin request, stores the returned sleep state and loads the Goodnight scene.
 */
using System.Collections.Generic;
using App.UI;
using App.Enum;

public class GoodnightShopPanel : TSBasePanel
{
    private Dictionary<string, UnityNode> nodesGrp;
    private static App.Net.OnNetRecv ale;
    private TBL.Data.CContentPrice contentPrice;

    private UILabel timeLabel;
    private UILabel timeLabel2;
    private bool isGoodnightTimer;

    public GoodnightShopPanel()
    {
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        contentPrice = Table.Manager.Inst.Reader.ContentPrice[5];

        // Reset before SetButton, which sets it again for whichever state it finds.
        isGoodnightTimer = false;

        if (nodesGrp == null)
        {
            nodesGrp = Global.Manager.UI.Util.GetAllChild(transform);
        }

        SetLabel();
        SetClickEvent();
        SetButton();
    }

    private void SetLabel()
    {
        float INT_SleepReborn = Table.Manager.Inst.Reader.CONST["Sleep_Reborn_Max"].Value;
        // Rate constants are shown as percentages, and sleep minutes as whole hours by integer
        // division (480 becomes 8).
        float nINT_SleepStage = Table.Manager.Inst.Reader.CONST["Sleep_StagePerMin_Default"].Value * 100;
        float newINT_SleepEXP = Table.Manager.Inst.Reader.CONST["Sleep_EXPReward_Default"].Value * 100;
        int INT_SleepGoodnightTime = (int)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value;
        int INT_SleepAutoMax = (int)Table.Manager.Inst.Reader.CONST["Sleep_InSleepTime_Max"].Value;
        INT_SleepGoodnightTime = (INT_SleepGoodnightTime / 60);
        INT_SleepAutoMax = (INT_SleepAutoMax / 60);

        nodesGrp["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("Shop_Name_016");
        nodesGrp["LBBubble"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_26");
        nodesGrp["LBDesc"].Label.text = string.Format(Global.Manager.UI.Util.UIText("Shop_Description_016_1"), INT_SleepReborn, nINT_SleepStage, newINT_SleepEXP, INT_SleepGoodnightTime, INT_SleepAutoMax);

        nodesGrp["LBSleepBtnTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_37");
        nodesGrp["LBSleepBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_05");
    }

    private void SetClickEvent()
    {
        nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
    }

    /// <summary>
    /// Picks the button state from two checks: the default time left after used minutes, and the
    /// time since the last sleep began compared with the cooldown constant (minutes times 60).
    /// </summary>
    private void SetButton()
    {
        float INT_StageTime = (contentPrice.Max * contentPrice.RecoverTime);
        long CurrentDate = Global.Utils.Secs();                             // 현재시간(초)
        long BeginDate = Global.Data.User.Sleep.begin;                      // 시작날짜(초)
        long AddSleepTimeMin = Global.Data.User.Sleep.usedTimeMinute * 60;  // 잠수함 구매 시간(초)
        long MaxSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value * 60;  // 휴식 시간(초)
        long RemainSleepTime = MaxSleepTime - AddSleepTimeMin;              // 휴식 가능한 시간(초)
        long coolTime = (long)Table.Manager.Inst.Reader.CONST["sleep_cooltime_test"].Value * 60;

        if (0 < RemainSleepTime)
        {
            nodesGrp["GOsleepBtn"].GameObject.SetActive(true);
            nodesGrp["GOBgEnable"].GameObject.SetActive(true);
            // Cooldown passed: the overlay is hidden, the remaining time is shown and a click
            // starts sleep. The flag stays false, so Update calls SetButton every frame, and the
            // handler is cleared and re-added each time.
            if (CurrentDate - BeginDate > coolTime)
            {
                isGoodnightTimer = false;

                nodesGrp["GOBgEnable"].GameObject.SetActive(false);
                nodesGrp["LBSleepBtnTimer"].GameObject.SetActive(true);
				nodesGrp["LBSleepBtnTitle1"].GameObject.SetActive(true);
                nodesGrp["LBSleepBtnTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString(RemainSleepTime, 1);
                nodesGrp["GOsleepBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
                EventDelegate.Add(nodesGrp["GOsleepBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickGoodNightStart);

                nodesGrp["LBSleepBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_05");
                nodesGrp["LBSleepBtnTitle1"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEP_REMAINTIME");
            }
            else
            {
                // Still cooling down: the click handler is removed, and timeLabel2 is kept for
                // RunTimerSleepMode to count down.
                isGoodnightTimer = true;
                timeLabel2 = nodesGrp["LBSleepBtnTimer"].Label;

                nodesGrp["GOsleepBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();

                nodesGrp["LBSleepBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_05");
                nodesGrp["LBSleepBtnTitle1"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_30");
            }
        }
        else
        {
            // No default time left: the button label itself becomes the countdown to the reset
            // date.
            isGoodnightTimer = true;
            timeLabel = nodesGrp["LBSleepBtn"].Label;

            nodesGrp["GOsleepBtn"].GameObject.SetActive(true);
            nodesGrp["LBSleepBtnTimer"].Label.gameObject.SetActive(false);
            nodesGrp["LBSleepBtnTitle1"].Label.gameObject.SetActive(false);
            nodesGrp["GOBgEnable"].GameObject.SetActive(true);
            nodesGrp["GOsleepBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        }
    }

    private void OnClickCloseBtn()
    {
        EndPanel();
    }

    private void OnClickGoodNightStart()
    {
        // The response handler runs later; on failure, the result string is used as a UI text key
        // for the popup.
        Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.SleepBegin.Req(0), (result, reply, reqBase) =>
        {
            if (result != "success")
            {
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
                    Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                return;
            }

            var msg = Core.Utils.NJson.Decode<App.Net.SleepBegin.Ack>(reply);
            // Sleep state is stored before the Goodnight scene loads, because its panel reads the
            // begin time and used minutes from it.
            Global.Data.User.Sleep.Set(msg.sleep);
            Global.Data.User.RegisterNotification(false);

            Global.Manager.UI.Panel.LoadScene("Goodnight", false);
        }
        );
    }

    // check sleep item
    protected TBL.Data.CShop GetShopItem()
    {
        // Returns the first SLEEP-type shop row in enumeration order, or a newly constructed CShop
        // if there is none.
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

    private void RunTimerSleepMode()
    {
        // While no countdown runs, SetButton is called every frame to recheck availability.
        if (!isGoodnightTimer)
        {
            SetButton();
            return;
        }

        float INT_StageTime = (contentPrice.Max * contentPrice.RecoverTime);
        long CurrentDate = Global.Utils.Secs();                            // 현재시간(초)
        long BeginDate = Global.Data.User.Sleep.begin;                      // 시작날짜(초)
        long AddSleepTimeMin = Global.Data.User.Sleep.usedTimeMinute * 60;  // 잠수함 구매 시간(초)
        long MaxSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value * 60;  // 휴식 시간(초)
        long RemainSleepTime = MaxSleepTime - AddSleepTimeMin;              // 휴식 가능한 시간(초)
        long resetDate = Global.Data.User.Sleep.resetDate;                  // 리셋날짜(초)
        long coolTime = (long)Table.Manager.Inst.Reader.CONST["sleep_cooltime_test"].Value * 60;

        if (0 < RemainSleepTime)
        {
            // Shows coolTime minus the time since begin; a 30-minute cooldown checked 600 s after
            // begin shows 1200 s.
            if (CurrentDate - BeginDate < coolTime)
            {
                if (timeLabel2)
                {
                    timeLabel2.text = Global.Manager.UI.Util.ConvertSecToTimeString(coolTime - (CurrentDate - BeginDate), 1);
                }
            }
            else    // cooltime이 끝나면 가능해지는 시간계산
            {
                isGoodnightTimer = false;
                SetButton();
            }
        }
        else
        {
            // Counts down to the reset date; the label is checked because SetButton assigns it
            // only in the used-up state.
            if (resetDate - CurrentDate > 0)
            {
                if (timeLabel)
                {
                    timeLabel.text = Global.Manager.UI.Util.ConvertSecToTimeString(resetDate - CurrentDate, 1);
                }
            }
            else
            {
                // The used sleep time is cleared on the client before the reset request, as the
                // buff shop list does, so the request is sent once and SetButton on the next frame
                // shows the full time again.
                isGoodnightTimer = false;
                Global.Data.User.Sleep.resetDate = 0;
                Global.Data.User.Sleep.usedTimeMinute = 0;
                Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.SleepReset.Req(), null);
            }
        }
    }

    public void Update()
    {
        RunTimerSleepMode();
    }
}
