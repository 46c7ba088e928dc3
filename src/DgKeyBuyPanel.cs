/*
 * Lets the player buy dungeon tickets with diamonds, either one at a time or numOfMultiBuy at
 * once. SetData enables or covers each buy button from the diamond balance, the ticket cost and
 * the cap in ContentPrice[1].BuyMax. It also shows the event icons while a TICKET shop event
 * exists and records that event's end time. A click sends a DungeonTicketBuy request, and
 * OnBuyResp stores the returned diamonds, server time and ticket data, plays the matching cover
 * tween and re-runs SetData. Update polls the event end time each frame and refreshes the panel
 * once it has passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Core.BigInt;

public class DgKeyBuyPanel : TSBasePanel {

    [SerializeField]
    private UILabel labelDayCount;
    /// <summary>
    /// Child nodes by name, built on the first Init only; null marks a panel not yet set up, so
    /// SetEvent also runs just once.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;
    /// <summary>
    /// 0 means there is no event to watch, and ResetEventIcon returns early on 0.
    /// </summary>
    private long eventEndTime = 0;
    /// <summary>
    /// Set by the click handler and read in OnBuyResp to choose which cover tween to play.
    /// </summary>
    private bool isOneTicketBuy = false;
    /// <summary>
    /// Count sent in the multi-buy request and added to BuyCount in its cap check.
    /// </summary>
    private int numOfMultiBuy = 10;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data) {
        base.Init(panel, data);

        if (nodes == null) {
            nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
            this.SetEvent();
        }
        // Cleared before SetData so an end time from an earlier opening is not watched when no
        // event is running now.
        eventEndTime = 0;

        SetData();
        ResetDiaCost();
    }

    private void SetData() {

        int oneBoxCost = Global.Manager.UI.Data.Dungeon.ticketCost;
        nodes["LBBuyCost"].Label.text = Global.Manager.UI.Data.Dungeon.ticketCost.ToString();

        // Single buy is blocked when diamonds are below one ticket's cost or the buy count has
        // already reached BuyMax.
        if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < oneBoxCost || Global.Data.User.DungeonTicket.BuyCount >= Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].BuyMax) {
            // Removing the handler and showing the cover sprite together disable the button.
            UIEventListener.Get(nodes["GOBuyBtnGrp"].GameObject).onClick = null;
            nodes["SPBuyBtnCover"].GameObject.SetActive(true);
        }
        else {
            UIEventListener.Get(nodes["GOBuyBtnGrp"].GameObject).onClick = this.ClickBuyBtn;
            nodes["SPBuyBtnCover"].GameObject.SetActive(false);
        }


        int tenBoxCost = Global.Manager.UI.Data.Dungeon.multibuyTicketCost;
        nodes["LBBuyCostTen"].Label.text = tenBoxCost.ToString("n0");

        // Multi buy needs room for every ticket: with BuyMax 20, a count of 10 still allows it (10
        // + 10 = 20), while 11 blocks it (21 > 20).
        if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < tenBoxCost ||  Global.Data.User.DungeonTicket.BuyCount+numOfMultiBuy > Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].BuyMax) {
            UIEventListener.Get(nodes["GOBuyBtnGrpTen"].GameObject).onClick = null;
            nodes["SPBuyBtnCoverTen"].GameObject.SetActive(true);
        }
        else
        {
            UIEventListener.Get(nodes["GOBuyBtnGrpTen"].GameObject).onClick = this.ClickTenBuyBtn;
            nodes["SPBuyBtnCoverTen"].GameObject.SetActive(false);
        }

        if (Global.Info.Events.GetEvent(App.Enum.SHOP_EVENT.TICKET, 1).ByteBuffer != null) {
            nodes["GOEventIcon"].GameObject.SetActive(true);
            nodes["GOEventIconTen"].GameObject.SetActive(true);
            eventEndTime = Global.Info.Events.GetEventEndTime(App.Enum.SHOP_EVENT.TICKET, 1);
        }
        else {
            nodes["GOEventIcon"].GameObject.SetActive(false);
            nodes["GOEventIconTen"].GameObject.SetActive(false);
        }

        // Fills the UI_Buy_Fuel format with the current buy count and the cap as arguments 0 and
        // 1.
        labelDayCount.text = string.Format(Global.Manager.UI.Util.UIText("UI_Buy_Fuel"),Global.Data.User.DungeonTicket.BuyCount , Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].BuyMax);
    }

    private void ResetDiaCost() {
        nodes["LBCostGrpcost"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
    }

    /// <summary>
    /// Only a diamond change refreshes the balance label; button states are recomputed only by
    /// SetData.
    /// </summary>
    public override void UpdateAsset(App.Enum.ASSET type) {
        base.UpdateAsset(type);

        if (type == App.Enum.ASSET.DIAMOND) {
            ResetDiaCost();
        }
    }

    private void ResetEventIcon() {
        if (eventEndTime == 0) {
            return;
        }
        DateTime end = Global.Utils.ToLocalTime(eventEndTime);
        DateTime now = Global.Utils.ToLocalTime();
        // Once local now is later than the event end, SetData re-evaluates the event and hides the
        // icons if it has ended.
        if (DateTime.Compare(now, end) > 0) {
            SetData();
        }
    }

    #region event

    private void SetEvent() {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = this.ClickCloseBtn;
        UIEventListener.Get(nodes["GOPlusBtnGrp"].GameObject).onClick = this.ClickDiaPlusBtn;

        // Hides the diamond shortcut while the dungeon party panel is active; since SetEvent runs
        // only on the first Init, this is decided once.
        if (Global.Manager.UI.Panel.IsActivePanel(App.Enum.UI_PANEL.DUNGEON_PARTY_PANEL) != App.Enum.UI_PANEL.NONE)
        {
            nodes["GOPlusBtnGrp"].GameObject.SetActive(false);
        }
        else
        {
            nodes["GOPlusBtnGrp"].GameObject.SetActive(true);
        }
    }

    private void ClickBuyBtn(GameObject go) {
        
        isOneTicketBuy = true;
        var Req = new App.Net.DungeonTicketBuy.Req();
        Singleton<App.Net.ApiTrans>.Inst.PushSync(Req, OnBuyResp);

    }

    private void ClickTenBuyBtn(GameObject go)
    {
        isOneTicketBuy = false;
        var Req = new App.Net.DungeonTicketBuy.Req();
        // The single-buy request leaves count unset, while this one sets it to numOfMultiBuy.
        Req.count = numOfMultiBuy;

        Singleton<App.Net.ApiTrans>.Inst.PushSync(Req, OnBuyResp);
    }


	private void OnBuyResp(string result, string reply, App.Net.ReqBase reqBase)
	{
		try
		{
			// Both the ApiTrans error check and any result other than "success" throw into the
			// catch, which logs the error and leaves the panel unchanged.
			Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);

			if (result != "success")
				throw new Exception(result);

			var Ack = NJson.Decode<App.Net.DungeonTicketBuy.Ack>(reply);

			// Diamonds, server time and ticket state are stored before SetData, so the button
			// checks below use post-purchase values.
			Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(Ack.remain.value);
			Global.Utils.ServerTime = Ack.serverTime;
			Global.Data.User.DungeonTicket.Set(Ack.ticket);

			if (Ack.remain != null) {
                FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(Ack.remain, "DungeonTicketBuy");
            }

            if (isOneTicketBuy) {
                nodes["SPActionCover"].GameObject.SetActive(true);
                TweenAlpha actionTween = nodes["SPActionCover"].transform.GetComponent<TweenAlpha>();
                // Resetting before PlayForward replays the fade from its start on every purchase.
                actionTween.ResetToBeginning();
                actionTween.PlayForward();
            }
            else {
                nodes["SPActionCoverTen"].GameObject.SetActive(true);
                TweenAlpha actionTween = nodes["SPActionCoverTen"].transform.GetComponent<TweenAlpha>();
                actionTween.ResetToBeginning();
                actionTween.PlayForward();
            }

            // Recomputes buttons and labels with the new buy count; ResetDiaCost then shows the
            // new balance.
            SetData();
            ResetDiaCost();

            Global.Manager.UI.Panel.GetDungeonTicket();
        }
        catch (Exception e)
        {
			AppLogger.OnException(e);
        }
    }
    #endregion

    /// <summary>
    /// Runs every frame; ResetEventIcon returns at once while eventEndTime is 0.
    /// </summary>
    public void Update() {
        ResetEventIcon();
    }

    private void ClickDiaPlusBtn(GameObject go) {
        // Closes the sub panels before opening the shop on its diamond tab.
        Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHOP_PANEL, (int)App.Enum.SHOP_TAP.DIAMOND);
    }
}
