/*
 * Lets the player buy PvP tickets with diamonds, one at a time or ten at once. Each Init shows the
 * reset info from ContentPrice entry 2, enables each buy button only when the diamond balance
 * covers its cost, and shows the balance. A buy click records which button was used and sends a
 * PvPTicketBuy request. OnBuyResp applies the returned balance, server time and ticket count, then
 * logs the spend to Firebase Analytics. It then plays the matching reward fade and re-runs
 * SetData, so the buttons reflect the new balance.
 */
using System.Collections.Generic;
using App.Enum;
using App.Net;
using Core.BigInt;
using Core.Utils;
using TBL.Data;
using UnityEngine;

using App.UI;
using System;
using Firebase.Analytics;

public class PvPTicketBuyPanel : TSBasePanel
{
    private Dictionary<string, UnityNode> nodes;
    /// <summary>
    /// Set by each buy click and read in OnBuyResp to pick which reward cover fades in.
    /// </summary>
    private bool isOneTicketBuy;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        // The node map and the close and diamond-plus handlers are set up once, before base.Init
        // runs.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            this.SetEvent();
        }

        base.Init(panel, data);
        SetData();
    }

    void SetData()
    {
        SetDesc();
        SetBtn();
        ResetDiaCost();
    }

    void SetDesc()
    {
        /*
          콘텐츠 정보
          Pvp 입장권 구매 횟수 초기화 시간 (time/60)
        */

        int hour = Convert.ToInt32(Math.Abs(Singleton<Table.Manager>.Inst.Reader.ContentPrice[2].RecoverTime / 60f));
        // RecoverTime divided by 60 is rounded by Convert.ToInt32, so 1440 gives 24 and 90 gives
        // 2. The Max of the same entry fills the second placeholder.
        nodes["LBInfo"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_184"), hour, Singleton<Table.Manager>.Inst.Reader.ContentPrice[2].Max);
    }

    void SetBtn()
    {

        #region One  stuff

        int cost = Global.Manager.UI.Data.PvP.ticketCost;
        nodes["LBCost"].Label.text = cost.ToString();

        // When the balance is below the cost, the cover is shown and the handler cleared, so
        // clicks do nothing. Otherwise the handler is attached again, which re-enables the button
        // after the balance rises and SetData runs.
        if (Global.Data.User.Assets[ASSET.DIAMOND].Value < cost)
        {
            nodes["GOBuyBtnCover"].GameObject.SetActive(true);
            UIEventListener.Get(nodes["GOBuyBtnGrp"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOBuyBtnCover"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GOBuyBtnGrp"].GameObject).onClick = ClickBuyBtn;
        }

        #endregion

        #region Multibuy

        int multibuyCost = Global.Manager.UI.Data.PvP.multibuyTicketCost;
        // The multi-buy cost is shown with group separators, while the single cost uses plain
        // ToString.
        nodes["LBCostTen"].Label.text = multibuyCost.ToString("n0");

        if (Global.Data.User.Assets[ASSET.DIAMOND].Value < multibuyCost)
        {
            nodes["GOBuyBtnCoverTen"].GameObject.SetActive(true);
            UIEventListener.Get(nodes["GOBuyBtnGrpTen"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOBuyBtnCoverTen"].GameObject.SetActive(false);
            UIEventListener.Get(nodes["GOBuyBtnGrpTen"].GameObject).onClick = ClickMultibuyBtn;
        }

        #endregion
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtnGrp"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GOPlusBtnGrp"].GameObject).onClick = ClickDiaPlusBtn;
    }

    //하나 티켓 사기
    void ClickBuyBtn(GameObject go)
    {
        isOneTicketBuy = true;
        Singleton<ApiTrans>.Inst.PushSync(new PvPTicketBuy.Req(), this.OnBuyResp);
    }

    //열개 티켓 사기
    void ClickMultibuyBtn(GameObject go)
    {
        isOneTicketBuy = false;
        PvPTicketBuy.Req request = new PvPTicketBuy.Req();
        // Only the multi-buy request sets count; the single-ticket request leaves it at its
        // default.
        request.count = 10;
        Singleton<ApiTrans>.Inst.PushSync(request, this.OnBuyResp);
    }

    void OnBuyResp(string result, string reply, ReqBase reqBase)
    {
        try
        {
            // Error results throw, either from the ApiTrans check or from the "success"
            // comparison. The catch logs them, and no balance, ticket or UI change is made.
            Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

            if (result != "success")
            {
                throw new Exception(result);
            }

            PvPTicketBuy.Ack ack = NJson.Decode<PvPTicketBuy.Ack>(reply);
            // The diamond balance is only updated when the reply carries a remain object.
            if (ack.remain != null)
            {
                Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value);
            }
            // Server time and the ticket count are applied on every successful reply, with or
            // without a remain object.
            Global.Utils.ServerTime = ack.serverTime;
            Global.Data.User.PvPTicket.Set(ack.ticket);

            if (ack.remain != null)
            {
                // The spend is logged as the absolute value of remain.cost, so a cost of -300 is
                // logged as 300.
                FirebaseAnalytics.LogEvent(
                    FirebaseAnalytics.EventSpendVirtualCurrency,
                    new Parameter(FirebaseAnalytics.ParameterItemName, "PvPTicketBuy"),
                    new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, ASSET.DIAMOND.ToString()),
                    new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.remain.cost)))
                );
            }

            if(this.isOneTicketBuy == true)
            {
                nodes["GORewardCover"].GameObject.SetActive(true);
                TweenAlpha tweenAlpha = nodes["GORewardCover"].transform.GetComponent<TweenAlpha>();
                tweenAlpha.ResetToBeginning();
                tweenAlpha.PlayForward();
            }

            else
            {
                nodes["GORewardCoverTen"].GameObject.SetActive(true);
                TweenAlpha tweenAlpha = nodes["GORewardCoverTen"].transform.GetComponent<TweenAlpha>();
                tweenAlpha.ResetToBeginning();
                tweenAlpha.PlayForward();
            }

            // Re-running SetData updates the balance label and re-checks both buy buttons against
            // the new balance.
            SetData();
        }
        catch (Exception e)
        {
            AppLogger.OnException(e);
        }
    }

    void ClickDiaPlusBtn(GameObject go)
    {
        // Sub-panels are closed before the shop panel opens, with argument 2.
        Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 2);
    }

    /// <summary>
    /// 다이아 수정
    /// </summary>
    void ResetDiaCost()
    {
        nodes["LBCostGrpcost"].Label.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
    }

    public override void UpdateAsset(ASSET type)
    {
        base.UpdateAsset(type);

        // Diamond changes made elsewhere refresh the balance label; other asset types only reach
        // the base handler.
        switch(type)
        {
            case ASSET.DIAMOND:
                this.ResetDiaCost();
                break;
        }
    }
}
