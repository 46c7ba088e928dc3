/*
 * Buys a single revival ticket with diamonds, with price and purchase limit read from content
 * price entry 12. Init reads an optional refresh callback and an optional flag for the
 * diamond-shop button, then SetData draws the purchase count, the cost and the enabled, covered or
 * completed state of the buy button. A buy click rechecks diamonds and the cover, then sends a
 * TicketBuy request. The response updates diamonds, server time and the ticket, redraws the panel
 * and calls the refresh callback. The cost rises with each earlier purchase up to a cap.
 */
using App.Enum;
using App.Game;
using App.Net;
using App.UI;
using Core.BigInt;
using Core.Utils;
using static Global;
using System;
using TBL;
using UnityEngine;

public class DefenseBattleRevivalTicketBuyPanel : TSBasePanel
{
    [SerializeField]
    private UIButton closeButton;

    [SerializeField]
    private UIButton buyButton;
    
    [SerializeField]
    private UILabel userAssetAmountLabel;

    [SerializeField]
    private UIButton userAssetBuyButton;
    
    [SerializeField]
    private UILabel buyChancesLabel;

    [SerializeField]
    private GameObject buyButtonCoverObj;

    [SerializeField]
    private GameObject buyButtonCompleteObj;

    [SerializeField]
    private GameObject eventIconObj;

    [SerializeField]
    private UILabel buyButtonCostLabel;

    private long eventEndTime;
    private Action onRefreshAsset;

    private int isInit = 0;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (isInit.Equals(0))
        {
            isInit = 1;
            //init.
            SetEvents();
        }

        // Both entries are optional; with no data, the callback and button state from an earlier
        // Init stay as they were.
        if (data != null && data.Length > 0)
        {
            onRefreshAsset = (Action)data[0];
        }

        if (data != null && data.Length > 1)
        {
            userAssetBuyButton.gameObject.SetActive((bool)data[1]);
        }

        eventEndTime = 0;

        SetData();
        ResetUserAssetInfo();
    }

    public void Update()
    {
        ResetEventIcon();
    }

    public override void UpdateAsset(ASSET type)
    {
        base.UpdateAsset(type);

        // Only diamond changes refresh the balance label.
        if (type == ASSET.DIAMOND)
        {
            ResetUserAssetInfo();
        }
    }

    private void SetData()
    {
        buyChancesLabel.text = string.Format(Manager.UI.Util.UIText("UI_Buy_Fuel"), Global.Data.User.MineRevivalTicket.BuyCount, Table.Manager.Inst.Reader.ContentPrice[12].BuyMax);

        // The completed marker appears once BuyCount reaches BuyMax; with BuyMax 5 and BuyCount 5
        // it shows and the buy button is hidden below.
        buyButtonCompleteObj.SetActive(Global.Data.User.MineRevivalTicket.BuyCount >= Table.Manager.Inst.Reader.ContentPrice[12].BuyMax);

        int cost = CalculatePurchasingCostMineRevivalTicket();
        buyButtonCostLabel.text = cost.ToString();

        // The cover is shown when diamonds are below the current cost or no purchases remain.
        buyButtonCoverObj.SetActive(Global.Data.User.Assets[ASSET.DIAMOND].Value < cost || !(Global.Data.User.MineRevivalTicket.BuyCount < Table.Manager.Inst.Reader.ContentPrice[12].BuyMax));
        buyButton.gameObject.SetActive(!buyButtonCompleteObj.activeSelf);
    }

    private void ResetUserAssetInfo()
    {
        userAssetAmountLabel.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
    }

    private void ResetEventIcon()
    {
    }

    private void SetEvents()
    {
        EventDelegate.Add(closeButton.onClick, OnClickCloseButton);
        EventDelegate.Add(buyButton.onClick, OnClickBuyButton);
        EventDelegate.Add(userAssetBuyButton.onClick, OnClickUserAssetBuyButton);
    }

    private void OnClickCloseButton()
    {
        EndPanel();
    }

    private void OnClickBuyButton()
    {
        int cost = CalculatePurchasingCostMineRevivalTicket();
        // Diamonds are checked again at click time, since the balance may have changed after
        // SetData last ran.
        if (Global.Data.User.Assets[ASSET.DIAMOND].Value < cost)
        {
            return;
        }

        if (buyButtonCoverObj.activeSelf)
        {
            return;
        }

        Req();
    }

    private void OnClickUserAssetBuyButton()
    {
        // Before opening the diamond shop, the defense panel is closed through its own close
        // handler if it is enabled, and sub panels are closed.
        GameObject defensePanelObj = Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_PANEL);

        if (defensePanelObj != null)
        {
            defensePanelObj.GetComponent<DefenseBattlePanel>().OnClickButtonClose();
        }

        Manager.UI.Panel.CloseAllSubPanel();

        Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, (int)ShopMode.BUY_DIAMOND);
    }

    private void Req()
    {
        // idx 12 and count 1 match the price entry and default count used for the displayed cost.
        TicketBuy.Req newReq = new TicketBuy.Req()
        {
            idx = 12,
            count = 1,
        };
        ApiTrans.Inst.PushSync(newReq, OnRespBuy);
    }

    private void OnRespBuy(string result, string reply, ReqBase reqBase)
    {
        try
        {
            // Errors and any result other than "success" are turned into exceptions, so the catch
            // below logs them and panel state is left unchanged.
            ApiTrans.Inst.IfErrorThrowException(result);
            if (result != "success")
            {
                throw new Exception(result);
            }

            var ack = NJson.Decode<TicketBuy.Ack>(reply);
            // The diamond balance is set from the server's remaining value rather than by
            // subtracting the cost locally.
            Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value);
            Global.Utils.ServerTime = ack.serverTime;
            Global.Data.User.MineRevivalTicket.Set(ack.ticket);

            SetData();
            ResetUserAssetInfo();

            if (onRefreshAsset != null)
            {
                onRefreshAsset();
            }
        }
        catch (Exception e)
        {
            AppLogger.OnException(e);
        }
    }

    /// <summary>
    /// Each unit costs Price + PriceInc × purchases so far, capped at PriceMax; with Price 10,
    /// PriceInc 5, PriceMax 30, BuyCount 3 and count 2 the units are 25 and 30, total 55. The float
    /// sum is truncated to int.
    /// </summary>
    private int CalculatePurchasingCostMineRevivalTicket(int count = 1)
    {
        var contPrice = Table.Manager.Inst.Reader.ContentPrice[12];

        int buyCount = Global.Data.User.MineRevivalTicket.BuyCount;
        float cost = 0;

        for (int i = 0; i < count; ++i)
        {
            float now = (contPrice.Price) + (contPrice.PriceInc * buyCount);
            if (now > contPrice.PriceMax)
            {
                now = contPrice.PriceMax;
            }
            cost += now;
            ++buyCount;
        }

        return (int)cost;
    }
}
