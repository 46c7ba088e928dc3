/*
 * Lets the user buy planet fuel with diamonds, one unit per click. Init takes an optional refresh
 * callback from data[0], caches the nodes and binds the close and plus buttons once. SetData then
 * shows the buy count against the maximum and the price, and enables the buy button only when the
 * user has enough diamonds and has not reached the maximum. A buy sends PlanetFuelBuy. A
 * successful reply updates diamonds, server time and fuel, logs a currency-spend event, redraws,
 * and calls the callback so the opening panel can refresh. Update checks an event end time every
 * frame, but Init sets it to 0, which makes that check return at once.
 */
using System;
using UnityEngine;
using Core.Utils;
using Core.BigInt;
using static Global;
using App.Enum;
using App.Net;

public class PlanetFuelBuyPanel : TSBasePanel
{
    System.Collections.Generic.Dictionary<string, App.UI.UnityNode> nodes;

    long eventEndTime;
    /// <summary>
    /// Set from the first Init argument.
    /// </summary>
    Action onRefreshFuel = null;

    bool isOneTicketBuy = false;

    #region Overrides

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (null != data && 0 < data.Length)
        {
            // The cast throws if data[0] is not an Action.
            onRefreshFuel = (Action)data[0];
        }

        // Node lookup and the close and plus bindings happen on the first Init only. The buy
        // button is rebound by every SetData.
        if (null == nodes)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent();
        }

        eventEndTime = 0;

        SetData();

        ResetDiaCost();
    }

    void SetData()
    {
        // Fills the UI_Buy_Fuel text with the current BuyCount and the BuyMax of ContentPrice row
        // 8.
        nodes["LBFuelBuyNum"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_Buy_Fuel"), Global.Data.User.PlanetFuel.BuyCount, 
            Singleton<Table.Manager>.Inst.Reader.ContentPrice[8].BuyMax);

        // Price of a single unit, as computed by PlanetUtil.
        int cost = PlanetUtil.CalculatePurchasingFuelCost(1);
        nodes["LBBuyCost"].Label.text = cost.ToString();

        // Disabled when diamonds < cost or BuyCount >= BuyMax; for example, with BuyMax 5 and
        // BuyCount 5 the cover shows even if diamonds are plentiful. Nulling onClick removes the
        // handler, so the cover is not just visual.
        if (Global.Data.User.Assets[ASSET.DIAMOND].Value < cost ||
           Singleton<Table.Manager>.Inst.Reader.ContentPrice[8].BuyMax <= Global.Data.User.PlanetFuel.BuyCount
           )
        {
            UIEventListener.Get(nodes["GOBuyBtnGrp"].GameObject).onClick = null;
            nodes["SPBuyBtnCover"].GameObject.SetActive(true);
        }
        else
        {
            UIEventListener.Get(nodes["GOBuyBtnGrp"].GameObject).onClick = ClickBuyBtn;
            nodes["SPBuyBtnCover"].GameObject.SetActive(false);
        }
    }

    void ResetDiaCost()
    {
        // "n0" formats with group separators and no decimals, for example 12345 as 12,345 under an
        // English culture.
        nodes["LBCostGrpcost"].Label.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
    }

    /// <summary>
    /// Keeps the diamond label in step when the diamond asset changes from anywhere else.
    /// </summary>
    public override void UpdateAsset(ASSET type)
    {
        base.UpdateAsset(type);

        if (type == ASSET.DIAMOND)
        {
            ResetDiaCost();
        }
    }

    void ResetEventIcon()
    {
        // 0 means no event end time is set.
        if (eventEndTime == 0)
        {
            return;
        }
        DateTime totalEndTime = Global.Utils.ToLocalTime(eventEndTime);
        DateTime nowTime = Global.Utils.ToLocalTime();

        // Compare returns > 0 once the current local time is past the end time. SetData then
        // redraws, and it keeps doing so on each later frame because eventEndTime stays set.
        int resultCompare = DateTime.Compare(nowTime, totalEndTime);

        if (resultCompare > 0)
        {
            SetData();
        }
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GOPlusBtnGrp"].GameObject).onClick = ClickDiaPlusBtn;
    }

    void ClickBuyBtn(GameObject go)
    {
        isOneTicketBuy = true;
        // PushSync sends the request and routes the reply to OnBuyResp.
        Singleton<ApiTrans>.Inst.PushSync(new PlanetFuelBuy.Req(), OnBuyResp);
    }

    void OnBuyResp(string result, string reply, ReqBase reqBase)
    {
        try
        {
            // IfErrorThrowException is followed by an explicit check, so any result other than
            // "success" ends in the catch, where it is logged and the panel is left unchanged.
            Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

            if (result != "success")
                throw new Exception(result);

            var ack = NJson.Decode<PlanetFuelBuy.Ack>(reply);

            // When the server reports the buy limit, the method returns without touching local
            // data.
            if (ack.maximumBuyLimit == true)
                return;

            // The diamond balance is updated only when the reply carries remain.
            if (ack.remain != null)
                Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value);
            Global.Utils.ServerTime = ack.serverTime;
            Global.Data.User.PlanetFuel.Set(ack.ticket);

            if (ack.remain != null)
            {
                // Mathf.Abs makes the logged value positive whatever the sign of remain.cost;
                // Convert.ToInt64 converts it first.
                Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
                           new Firebase.Analytics.Parameter(
                               Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "PlanetFuelBuy"),
                           new Firebase.Analytics.Parameter(
                               Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, ASSET.DIAMOND.ToString()),
                           new Firebase.Analytics.Parameter(
                               Firebase.Analytics.FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.remain.cost)))
                      );
            }

            // Redraws after the count and fuel changed, then refreshes the diamond label, then
            // notifies the opener.
            SetData();

            ResetDiaCost();

            onRefreshFuel();
        }
        catch (Exception e)
        {
            AppLogger.OnException(e);
        }
    }

    public void Update()
    {
        ResetEventIcon();
    }

    void ClickDiaPlusBtn(GameObject go)
    {
        // Before opening the shop with argument 2, closes the planet selection panel and every sub
        // panel.
        Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.PLANET_SELECTION_PANEL).EndPanel();
        Global.Manager.UI.Panel.CloseAllSubPanel();

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 2);
    }

    #endregion
}
