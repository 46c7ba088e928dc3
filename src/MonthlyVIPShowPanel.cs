/*
 * Shows a purchase panel for one billing item, runs the purchase and applies the server's reply.
 * Init reads a billing index, a flag and an optional close callback from the panel data. When the
 * flag is set it looks up the billing row, which SetBillingData and SetBillingButton turn into
 * title, description, icon and price. Update redraws a countdown each frame from a user bonus end
 * date chosen by nowBillingIdx. The buy button calls Purchase with IAPResp as its callback, and
 * IAPResp stores the reply's history, refunds and shops, then chains an inbox refresh handled by
 * InBoxGetResp.
 */
using App.Enum;
using App.Net;
using Core.Utils;
using DG.Tweening;
using Platform;
using System;
using TBL.Data;
using Table;
using UnityEngine;

public class MonthlyVIPShowPanel : TSBasePanel
{
    [SerializeField]
    private UILabel title;

    [SerializeField]
    private UILabel time;

    [SerializeField]
    private UILabel btnlabel;

    [SerializeField]
    private UILabel infolabel;

    [SerializeField]
    private UIButton closebtn;

    [SerializeField]
    private UIButton buybtn;

    [SerializeField]
    private UIButton infobtn;

    [SerializeField]
    private UISprite mainlcon;

    [SerializeField]
    private UISprite buyIcon;

    /// <summary>
    /// Billing row looked up in Init; SetBillingData, SetBillingButton, OnClickInfo and BuyItem all
    /// read it.
    /// </summary>
    private CBilling billingTableInfo;

    private int nowBillingIdx;

    private bool isBillingItem;

    /// <summary>
    /// Optional third data entry; both close handlers null it after calling, so it runs at most
    /// once per Init.
    /// </summary>
    private Action closeAction;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        closebtn.onClick.Clear();
        EventDelegate.Add(closebtn.onClick, OnClickCloseBtn);
        infobtn.onClick.Clear();
        EventDelegate.Add(infobtn.onClick, OnClickInfo);
        // With fewer than two entries the panel ends before any field is read, but the close and
        // info handlers are already wired.
        if (data.Length < 2)
        {
            EndPanel();
            return;
        }
        // These casts throw if the entries are not a boxed int and a boxed bool.
        int billingIdx = (int)data[0];
        isBillingItem = (bool)data[1];
        // Cleared so that a callback from an earlier Init is not kept when the third entry is
        // absent.
        closeAction = null;
        if (data.Length > 2)
        {
            closeAction = (Action)data[2];
        }
        if (isBillingItem)
        {
            nowBillingIdx = billingIdx;
            billingTableInfo = Singleton<Manager>.Inst.Reader.Billing[nowBillingIdx];
            SetBillingData();
        }
    }

    private void SetBillingData()
    {
        // These are three independent checks. A product ID other than 67, 68 or 278 leaves the
        // title, description and icon unchanged, but the button is still set up.
        if (billingTableInfo.ProductID == 67)
        {
            title.text = billingTableInfo.ProductName;
            // Builds the UI_ETC_147 text, then "+", then the STAGE_BOX_Plus_Value constant, and
            // then the UI_Monthly_Desc text through AddLine. A constant of 10 gives
            // "<UI_ETC_147>+10" followed by the description.
            infolabel.text = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.AddLine(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Str(Global.Manager.UI.Util.UIText("UI_ETC_147")), "+"), Singleton<Manager>.Inst.Reader.CONST["STAGE_BOX_Plus_Value"].Value.ToString())), Global.Manager.UI.Util.UIText("UI_Monthly_Desc")));
            mainlcon.spriteName = "icon_gigan_02_bonus";
        }
        if (billingTableInfo.ProductID == 68)
        {
            title.text = billingTableInfo.ProductName;
            infolabel.text = Global.Manager.UI.Util.UIText("UI_Monthly_Desc");
            mainlcon.spriteName = "icon_gigan_03_bonus";
        }
        if (billingTableInfo.ProductID == 278)
        {
            title.text = billingTableInfo.ProductName;
            infolabel.text = Global.Manager.UI.Util.UIText("UI_Monthly_Desc");
            mainlcon.spriteName = "icon_gigan_07_bonus";
        }
        SetBillingButton();
    }

    private void SetBillingButton()
    {
        buybtn.gameObject.SetActive(value: true);
        // Store metadata keyed by ProductCode supplies the currency icon and localized price.
        // Otherwise the price comes from GetGoodsCountryPrice by ProductID, and buyIcon keeps its
        // previous sprite.
        if (IAPBase.Meta.ContainsKey(billingTableInfo.ProductCode))
        {
            IAPBase.IAPDesc iAPDesc = IAPBase.Meta[billingTableInfo.ProductCode];
            buyIcon.spriteName = "icon_money_" + iAPDesc.isoCurrencyCode;
            btnlabel.text = iAPDesc.localizedPrice.ToString();
        }
        else
        {
            btnlabel.text = Global.Manager.UI.Util.GetGoodsCountryPrice(billingTableInfo.ProductID);
        }
        // Clearing before adding keeps repeated Init calls from stacking handlers, which would
        // start several purchases per click.
        buybtn.onClick.Clear();
        EventDelegate.Add(buybtn.onClick, OnClickBuyBtn);
    }

    private void OnClickBuyBtn()
    {
        // The panel ends right after the request starts; the reply arrives later through IAPResp.
        BuyItem();
        if (closeAction != null)
        {
            closeAction();
            closeAction = null;
        }
        EndPanel();
    }

    private void OnClickCloseBtn()
    {
        if (closeAction != null)
        {
            closeAction();
            closeAction = null;
        }
        EndPanel();
    }

    /// <summary>
    /// Passes ArmsBoxID as the info panel's only data entry.
    /// </summary>
    public void OnClickInfo()
    {
        object[] data = new object[1]
        {
            billingTableInfo.ArmsBoxID
        };
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_INFO_PANEL, data);
    }

    /// <summary>
    /// The label is written only while the chosen end date is still in the future. After that it
    /// keeps its last text.
    /// </summary>
    private void Update()
    {
        long num = Global.Utils.Secs();
        if (nowBillingIdx == 67)
        {
            if (num < Global.Data.User.GoldFeverUpgradeBonusDate)
            {
                // For example, an end date 3600 seconds ahead passes 3600 and mode 1 to
                // ConvertSecToTimeString.
                time.text = Global.Manager.UI.Util.ConvertSecToTimeString(Global.Data.User.GoldFeverUpgradeBonusDate - num, 1);
            }
        }
        else if (nowBillingIdx == 68)
        {
            if (num < Global.Data.User.GoldFeverBonusDate)
            {
                time.text = Global.Manager.UI.Util.ConvertSecToTimeString(Global.Data.User.GoldFeverBonusDate - num, 1);
            }
        }
        else if (nowBillingIdx == 278 && num < Global.Data.User.PetFoodFeverBonusDate)
        {
            time.text = Global.Manager.UI.Util.ConvertSecToTimeString(Global.Data.User.PetFoodFeverBonusDate - num, 1);
        }
    }

    public void BuyItem()
    {
        // Outside the sale period the method returns silently, with no connecting panel and no
        // request.
        if (!Global.Manager.UI.Util.CheckSalePeriod(Singleton<Manager>.Inst.Reader.Billing[billingTableInfo.ProductID]))
        {
            return;
        }
        // The connecting panel is opened here and closed by IAPResp.
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONNECTING_PANEL);
        Global.Data.User.Purchase(billingTableInfo.ProductID, IAPResp);
    }

    private void IAPResp(string result, string reply, ReqBase reqBase)
    {
        try
        {
            if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.CONNECTING_PANEL) != 0)
            {
                GameObject gameObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.CONNECTING_PANEL);
                if ((bool)gameObject)
                {
                    gameObject.GetComponent<SubBasePanel>().EndPanel();
                }
            }
            // An error result throws and jumps to the catch, which shows ex.Message looked up as a
            // UI text key.
            Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
            IapEndProcess.Req req = (IapEndProcess.Req)reqBase;
            IapEndProcess.Ack ack = NJson.Decode<IapEndProcess.Ack>(reply);
            RewardList rewardList = ack.rewardList;
            if (ack.iap != null)
            {
                // Replaces any earlier history entry stored under the same ProuctId.
                Global.Data.User.IAPHistory[ack.iap.ProuctId] = ack.iap;
            }
            if (ack.refunds != null)
            {
                // Sets the asset chosen by refunds.idx to refunds.value, and shows refunds.cost
                // formatted into the UI_ETC_269 text.
                Global.Data.User.Assets[(ASSET)ack.refunds.idx].SetCost(ack.refunds.value);
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), string.Format(Global.Manager.UI.Util.UIText("UI_ETC_269"), ack.refunds.cost));
            }
            if (ack.shops != null)
            {
                for (int i = 0; i < ack.shops.Count; i++)
                {
                    // Each returned shop overwrites the entry with the same Index.
                    Global.Data.User.Shops[ack.shops[i].Index] = ack.shops[i];
                }
            }
            // The rebuild follows the history and shop updates, and the check below reads the
            // rebuilt IAPInfo.
            Global.Manager.UI.Data.IAPInfo.SetData();
            if (req.idx.Equals(67) || req.idx.Equals(68))
            {
                DateTime date = Global.Utils.ToLocalTime();
                // After product 67 or 68 is bought, if entry 278's Date is earlier than local now,
                // this panel reopens for 278 after 0.5 seconds. DOTween's true argument makes the
                // delay ignore time scale.
                if (Global.Manager.UI.Data.IAPInfo.ContainsKey(278) && Global.Manager.UI.Data.IAPInfo[278].Date < date)
                {
                    DOVirtual.DelayedCall(0.5f, delegate
                    {
                        object[] data = new object[2]
                        {
                            278,
                            true
                        };
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_SHOW_PANEL, data);
                    }, true);
                }
            }
            // The inbox refresh is requested for every successful purchase, whatever the product.
            Singleton<ApiTrans>.Inst.Push(new InBoxList.Req(), InBoxGetResp);
            // Product 278 sets the pet food flag, and products 66, 67, 68, 81 and 132 set the gold
            // flag. Any other product sets neither.
            if (req.idx.Equals(278))
            {
                Global.Info.IsUsePeriodPetfoodFeverPackage = true;
            }
            else if (req.idx.Equals(66) || req.idx.Equals(67) || req.idx.Equals(68) || req.idx.Equals(81) || req.idx.Equals(132))
            {
                Global.Info.IsUsePeriodGoldFeverPackage = true;
            }
        }
        catch (Exception ex)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
            AppLogger.OnException(ex, false);
        }
        finally
        {
            // Runs on success and on failure, so the connecting panel opened by BuyItem is closed
            // either way.
            GameObject gameObject2 = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.CONNECTING_PANEL);
            gameObject2.GetComponent<SubBasePanel>().EndPanel();
        }
    }

    protected void InBoxGetResp(string result, string reply, ReqBase reqBase)
    {
        try
        {
            // Decodes the inbox list, stores it and notifies INBOX listeners. Failures show the
            // same popup as IAPResp, and no connecting panel is involved here.
            Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
            InBoxList.Ack data = NJson.Decode<InBoxList.Ack>(reply);
            Global.Data.User.SetInBox(data);
            Global.Manager.UI.Panel.NotifyUI(UI_NOTIFY.INBOX);
        }
        catch (Exception ex)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
            AppLogger.OnException(ex, false);
        }
    }
}
