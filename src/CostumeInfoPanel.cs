/*
 * Shows one costume's details and lets the player buy, wear or take it off. Init looks up the
 * costume row by index, with its abilities and helper flag. On the first open only, it caches the
 * child nodes, hooks up the clicks and sets the static texts. Then, on every open, it chooses
 * which buy-button layout the shared fields point to and fills in the info, cost, buttons and
 * period text. Each button sends a request; on reply it updates user data, refreshes the costume
 * panel, sets PartyFlags and closes this panel. CheckSalePeriod decides, at setup and again at
 * click time, whether the cash purchase is offered.
 */
using System;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using App.UI;
using Core.BigInt;
using Core.Utils;
using Firebase;
using Firebase.Analytics;
using static Global;
using Platform;
using Table;
using TBL;
using TBL.Data;
using UnityEngine;

public class CostumeInfoPanel : TSBasePanel
{
    /// <summary>
    /// Child nodes keyed by name, built by SetObject. While it is null the panel has not been set
    /// up yet, and Init uses that to run the one-time setup only once.
    /// </summary>
    Dictionary<string, UnityNode> nodesGrp;

    UILabel        titleLabel;
    GameObject     closeBtn;
    UISprite       costumeImage;
    UISprite       costumeEffectBg;
    UILabel        useTimeLabel;
    GameObject     buyBtn;
    GameObject     cashBtn;
    GameObject     leftBuyBtn;
    GameObject     wearingBtn;
    GameObject     wearBtn;
    GameObject     buyUnableBtnCover;
    UILabel        buyDesc;
    UILabel        buyCost;
    UISprite       costIcon;
    GameObject     costGrp;
    /// <summary>
    /// Stat rows filled in order by SetInfo. Each row needs "title" and "statValue" children with a
    /// UILabel, or SetStat fails on them.
    /// </summary>
    public List<GameObject> statList;
    GameObject     statGrp;

    CCostume        costumeInfo;
    List<CCostume_Ability> costumeAbilityInfos;
    int             costumeIdx;
    /// <summary>
    /// Decides whether wear state is read from and written to User.Helper or to the character
    /// inventory entry.
    /// </summary>
    bool isHelper;
    private Color bgColor;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // data must hold the costume index as an int at position 0 and a Color at position 1; any
        // other type makes these casts throw.
        costumeIdx = (int)data[0];
        bgColor = (Color)data[1];

        costumeInfo = Singleton<Manager>.Inst.Reader.Costume[costumeIdx];
        costumeAbilityInfos = Global.Manager.UI.Data.GetCostumeAbilitys(costumeInfo.CostumeGID);
        isHelper = Global.Manager.UI.Data.Unit[costumeInfo.Character].isHelper;

        // Setup is skipped on reopen, so click handlers are not added twice to the same buttons.
        if (nodesGrp == null)
        {
            SetObject();
            SetClickEvent();
            SetText();
        }
        // Must run before SetButton, because it re-points buyUnableBtnCover, buyDesc, buyCost and
        // costIcon, which SetButton and SetCostIcon then write to.
        SetBuyBtnObject();
        SetInfo();
        ResetCurrentAssetsCost();
        SetButton();
        SetUseTimeDesc();
        SetCostumeOverlapText();
    }

    //===========================================================
    #region Set Panel Info
    void SetInfo()
    {
        if (titleLabel)
        {
            titleLabel.text = costumeInfo.Name;
        }
        if (costumeImage)
        {
            costumeImage.atlas = Global.Manager.UI.Data.AtlasPool.Get(costumeInfo.SaleImgPath);
            costumeImage.spriteName = costumeInfo.SaleImg;
        }
        if (costumeEffectBg)
        {
            costumeEffectBg.color = bgColor;
        }
        // stat
        if(statList != null)
        {
            // Rows beyond the ability count show as empty. For example, with 3 rows and 2
            // abilities, rows 0 and 1 get ability data and row 2 shows "-".
            for(int i = 0; i < statList.Count; i++)
            {
                if(costumeAbilityInfos.Count > i)
                {
                    SetStat(statList[i], costumeAbilityInfos[i].Target, costumeAbilityInfos[i].Type, costumeAbilityInfos[i].Parameter, false);
                }
                else
                {
                    SetStat(statList[i], 0, 0, 0, true);
                }
            }            
        }
    }

    /// <summary>
    /// Scans every costume in the table for others with the same CostumeGID but a different
    /// CostumeID. If two such costumes are named A and B, the label shows the UI_ETC_217 format
    /// filled with "A, B"; if none exist, the label is hidden.
    /// </summary>
    private void SetCostumeOverlapText()
    {
        List<string> overlapCostumes = new List<string>();
        foreach (var costumeEntry in Singleton<Manager>.Inst.Reader.Costume)
        {
            CCostume overlapCostume = costumeEntry.Value;
            if (overlapCostume.CostumeID != costumeInfo.CostumeID && overlapCostume.CostumeGID == costumeInfo.CostumeGID)
            {
                overlapCostumes.Add(overlapCostume.Name);
            }
        }
        if (overlapCostumes.Count > 0)
        {
            nodesGrp["LBSubInfo"].GameObject.SetActive(true);
            string talkEffectString = string.Empty;
            for (int i = 0; i < overlapCostumes.Count; i++)
            {
                if (i > 0)
                {
                    talkEffectString += ", ";
                }
                talkEffectString += overlapCostumes[i];
            }
            nodesGrp["LBSubInfo"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_217"), talkEffectString);
        }
        else
        {
            nodesGrp["LBSubInfo"].GameObject.SetActive(false);
        }
    }

    private void SetUseTimeDesc()
    {
        // The label is optional in the prefab; without it the method does nothing.
        if(useTimeLabel == null)
        {
            return;
        }

        string useTimeString = string.Empty;
        // An owned, valid costume shows its actual remaining use. Otherwise the table's use period
        // is shown, followed by the sale period.
        if(Global.Data.User.CostumeMap.IsValiate(costumeIdx))
        {
            switch(costumeInfo.UseperiodType)
            {
                case 0:
                    useTimeString = Singleton<Manager>.Inst.Reader.UIText["UI_Costume_06"].Text;
                    break;
                case 1:
                    // Type 1 shows the days left on the player's copy, taken from CostumeMap.
                    useTimeString = Singleton<Manager>.Inst.Reader.UIText["UI_Costume_02"].Text + " : " + Global.Data.User.CostumeMap.GetRemainDay(costumeIdx);
                    break;
                case 2:
                    DateTime useTime;
                    // Type 2 holds an end date as text in UseperiodOpt, shown as "yyyy-MM-dd
                    // HH:mm" followed by the UI_ETC_210 text.
                    DateTime.TryParse(costumeInfo.UseperiodOpt, out useTime);
                    useTimeString = Singleton<Manager>.Inst.Reader.UIText["UI_Costume_02"].Text + " : " + useTime.ToString("yyyy-MM-dd HH:mm") + " " + Singleton<Manager>.Inst.Reader.UIText["UI_ETC_210"].Text;
                    break;
            }
        }
        else
        {
            switch (costumeInfo.UseperiodType)
            {
                case 0:
                    useTimeString += Singleton<Manager>.Inst.Reader.UIText["UI_Costume_06"].Text + "\n";
                    break;
                case 1:
                    // For an unowned costume, type 1 shows the raw UseperiodOpt value followed by
                    // the UI_ETC_121 text, not a remaining count.
                    useTimeString += Singleton<Manager>.Inst.Reader.UIText["UI_Costume_02"].Text + " : " + costumeInfo.UseperiodOpt + Global.Manager.UI.Util.UIText("UI_ETC_121") + "\n";
                    break;
                case 2:
                    DateTime useTime;
                    DateTime.TryParse(costumeInfo.UseperiodOpt, out useTime);
                    useTimeString += Singleton<Manager>.Inst.Reader.UIText["UI_Costume_02"].Text + " : " + useTime.ToString("yyyy-MM-dd HH:mm") + " " + Singleton<Manager>.Inst.Reader.UIText["UI_ETC_210"].Text + "\n";
                    break;
            }

            // Sale period 1 adds the UI_Costume_07 text and 2 adds the sale end date; any other
            // value adds nothing.
            switch(costumeInfo.Saleperiod)
            {
                case 1:
                    useTimeString += Singleton<Manager>.Inst.Reader.UIText["UI_Costume_07"].Text;
                    break;
                case 2:
                    DateTime saleTime;
                    DateTime.TryParse(costumeInfo.SaleEnd, out saleTime);
                    useTimeString += Singleton<Manager>.Inst.Reader.UIText["UI_Costume_03"].Text + " : " + saleTime.ToString("yyyy-MM-dd HH:mm") + " " + Singleton<Manager>.Inst.Reader.UIText["UI_ETC_210"].Text;
                    break;
            }
        }


            useTimeLabel.text = useTimeString;
    }
    
    /// <summary>
    /// Fills one stat row. When isEmpty is set, the value shows "-" and the title gets UIText of an
    /// empty key. Otherwise the name comes from StatsName by target and type, and the value is
    /// formatted with the WEAPON unit type.
    /// </summary>
    void SetStat(GameObject go, int target, int type, BigInteger statValue, bool isEmpty)
    {
        string statTypeString = string.Empty;
        string statValueString = string.Empty;
        if(isEmpty)
        {
            statValueString = "-";
        }
        else
        {
            statTypeString = Global.Manager.UI.Data.StatsName[(STAT_TARGET)target][(STATS)type];
            statValueString = Global.Manager.UI.Data.GetStatsString((STAT_TARGET)target, (STATS)type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, statValue, false);
        }

        go.transform.Find("title").GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(statTypeString);
        go.transform.Find("statValue").GetComponent<UILabel>().text = statValueString;
    }
    #endregion

    //========================================================
    // Set Btn Action
    //========================================================
    void SetClickEvent()
    {
        // The plus button next to the currency display leads to the shop.
        EventDelegate.Add(nodesGrp["GOPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick, onClickDiaPlusBtn);

        EventDelegate.Add(closeBtn.GetComponent<UIButton>().onClick, ClosePanel);
        EventDelegate.Add(buyBtn.GetComponent<UIButton>().onClick, OnClickBuyBtn);
        // Both the single buy button and the left button of the two-button layout send the same
        // currency purchase.
        EventDelegate.Add(leftBuyBtn.GetComponent<UIButton>().onClick, OnClickBuyBtn);
        EventDelegate.Add(cashBtn.GetComponent<UIButton>().onClick, OnClickCashBuyBtn);
        EventDelegate.Add(wearBtn.GetComponent<UIButton>().onClick, OnClickWearBtn);
        EventDelegate.Add(wearingBtn.GetComponent<UIButton>().onClick, OnClickWearingBtn);
    }

    public void onClickDiaPlusBtn()
    {
        // Closes every sub panel first, then opens the shop panel with the argument 2.
        Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 2);
    }

    public void OnClickCashBuyBtn()
    {
        try
        {
            // The sale window is checked again at click time, since it can end while the panel is
            // open. If the product is no longer on sale, the costume panel is refreshed and no
            // purchase starts.
            if (!CheckSalePeriod(Singleton<Manager>.Inst.Reader.Billing[costumeInfo.BillingID]))
            {
                Global.Manager.UI.Panel.RefreshCostumePanelInfo();
                return;
            }

            // This connecting panel is closed in the finally block of IAPResp.
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONNECTING_PANEL);

            Global.Data.User.Purchase(costumeInfo.BillingID, IAPResp);
        }
        catch (Exception ex)
        {
            AppLogger.OnException(ex);
        }
    }

    public void OnClickBuyBtn()
    {
        // Buys the costume with in-game currency. On success the returned costume goes into
        // CostumeMap. On failure the panel closes and a popup shows the result string used as a
        // text key.
        Singleton<ApiTrans>.Inst.Push(new CostumeBuy.Req(costumeIdx), delegate (string result, string reply, ReqBase reqBase)
        {
            if (result == "success" )
            {
                CostumeBuy.Ack ack = NJson.Decode<CostumeBuy.Ack>(reply);
                Global.Data.User.CostumeMap.Set(ack.costume);
                // The remaining asset may be missing from the reply; only when it is present are
                // the balance and the spend analytics event updated.
                if (ack.remain != null)
                    Global.Data.User.Assets[(ASSET)ack.remain.idx].SetCost(ack.remain.value);
                Global.Manager.UI.Panel.RefreshCostumePanelInfo();
                Global.Manager.UI.Panel.PartyFlags = true;
                ClosePanel();
                if(ack.remain != null)
                {
                    FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(ack.remain, "CostumeBuy");
                }
            }
            else
            {
                ClosePanel();
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                Global.Manager.UI.Panel.RefreshCostumePanelInfo();
                Global.Manager.UI.Panel.PartyFlags = true;
                return;
            }
        });
    }

    /// <summary>
    /// Callback for the store purchase started in OnClickCashBuyBtn.
    /// </summary>
    private void IAPResp(string result, string reply, ReqBase reqBase)
    {
        try
        {
            AppLogger.Debug("CashShopItem.IAPResp. result:{0}, reply:{1}", result, reply);
            if (result != "success")   // server or gpgs error
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                // This may throw for the given result; the catch below logs it, and the finally
                // still runs.
                Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
                EndPanel();
                return;
            }

            IapEndProcess.Ack ack = NJson.Decode<IapEndProcess.Ack>(reply);
            RewardList pkgReward = ack.rewardList;
            if (ack.iap != null)
            {
                // Stores the purchase record under its product id, replacing any earlier entry for
                // that id.
                Global.Data.User.IAPHistory[ack.iap.ProuctId] = ack.iap;
            }

            // The rewards from the server reply are applied to the user's data before the refresh.
            Box.Arms.ApplyRewardList(pkgReward);
            Global.Manager.UI.Panel.RefreshCostumePanelInfo();
            Global.Manager.UI.Panel.PartyFlags = true;
            ClosePanel();
        }
        catch (Exception ex)
        {
            AppLogger.OnException(ex);
        }
        finally
        {
            // The finally block runs on every path, including the early return and exceptions, so
            // the connecting panel opened before the purchase is always closed.
            GameObject panelGo = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.CONNECTING_PANEL);
            SubBasePanel subBasePanel = panelGo.GetComponent<SubBasePanel>();
            subBasePanel.EndPanel();   //메시지 박스의 닫힘 처리
        }
    }

    /// <summary>
    /// Puts this costume on its character. The request carries the character and this costume
    /// index.
    /// </summary>
    public void OnClickWearBtn()
    {
        var req = new CostumeSet.Req();
        req.charIdx = costumeInfo.Character;
        req.idx = costumeIdx;

        Singleton<ApiTrans>.Inst.Push(req, delegate (string result, string reply, ReqBase reqBase)
        {
            if (result == "success")
            {
                // User stats are recalculated before the local costume field changes.
                Global.Data.User.ModifyStats();

                var ack = NJson.Decode<CostumeSet.Ack>(reply);
                // A helper keeps its costume on User.Helper; other characters keep it in
                // CharacterInven. If the character is missing from the inventory, nothing local
                // changes.
                if (isHelper)
                {
                    Global.Data.User.Helper.Costume = req.idx;
                }
                else if (Global.Data.User.CharacterInven.ContainsKey(req.charIdx))
                {
                    Global.Data.User.CharacterInven[req.charIdx].costume = req.idx;
                }

                Global.Manager.UI.Panel.RefreshCostumePanelInfo();
                Global.Manager.UI.Panel.PartyFlags = true;
                ClosePanel();
            }
            else
            {
                ClosePanel();
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                Global.Manager.UI.Panel.RefreshCostumePanelInfo();
                Global.Manager.UI.Panel.PartyFlags = true;
                return;
            }
        }
        );
    }

    /// <summary>
    /// Takes the costume off by sending the same request with index 0. On success, 0 is stored as
    /// the worn costume.
    /// </summary>
    public void OnClickWearingBtn()
    {
        var req = new CostumeSet.Req();
        req.charIdx = costumeInfo.Character;
        req.idx = 0;

        Singleton<ApiTrans>.Inst.Push(req, delegate (string result, string reply, ReqBase reqBase)
        {
            if (result == "success")
            {
                Global.Data.User.ModifyStats();

                var ack = NJson.Decode<CostumeSet.Ack>(reply);

                if (isHelper)
                {
                    Global.Data.User.Helper.Costume = req.idx;
                }
                else if (Global.Data.User.CharacterInven.ContainsKey(req.charIdx))
                {
                    Global.Data.User.CharacterInven[req.charIdx].costume = req.idx;
                }

                Global.Manager.UI.Panel.RefreshCostumePanelInfo();
                Global.Manager.UI.Panel.PartyFlags = true;
                ClosePanel();
            }
            else
            {
                ClosePanel();
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                Global.Manager.UI.Panel.RefreshCostumePanelInfo();
                Global.Manager.UI.Panel.PartyFlags = true;
                return;
            }
        });
    }

    //========================================================
    #region AssetsPanel Event 처리
    public override void UpdateAsset(ASSET type)
    {
        // Only a DIAMOND update refreshes the cost display; updates to other assets only go
        // through the base handling.
        base.UpdateAsset(type);
        if (type == ASSET.DIAMOND)
        {
            ResetCurrentAssetsCost();
        }
    }

    /// <summary>
    /// Shows the player's current balance in the costume's price currency. Diamonds use "n0"
    /// grouping (12345 shows as "12,345" in an English culture) and PVP coins use ToDisplay. Other
    /// price types leave the nodes unchanged.
    /// </summary>
    void ResetCurrentAssetsCost()
    {
        switch ((ASSET)costumeInfo.PriceType)
        {
            case ASSET.DIAMOND:
                nodesGrp["SPCostGrpIcon"].Sprite.spriteName = "icon_dia_01";
                nodesGrp["LBCostGrpcost"].Label.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
                break;
            case ASSET.PVP_COIN:
                nodesGrp["SPCostGrpIcon"].Sprite.spriteName = "icon_pcoin02";
                nodesGrp["LBCostGrpcost"].Label.text = Global.Data.User.Assets[ASSET.PVP_COIN].Value.ToDisplay();
                break;
        }
    }
    #endregion

    //========================================================
    private void ClosePanel()
    {
        EndPanel();
    }

    void SetButton()
    {
        // Every button is hidden first, so exactly the buttons picked below end up visible.
        buyBtn.SetActive(false);
        cashBtn.SetActive(false);
        leftBuyBtn.SetActive(false);
        buyUnableBtnCover.SetActive(false);
        wearBtn.SetActive(false);
        wearingBtn.SetActive(false);
        nodesGrp["GOCashUnableBtn"].GameObject.SetActive(false);

        // 캐릭터 구입여부
        bool isOwn = true;
        // The character must be in either the character or the helper inventory. Otherwise the
        // unable covers are shown and the costume cannot be worn.
        if(!Global.Data.User.CharacterInven.ContainsKey(costumeInfo.Character) && !Global.Data.User.HelperInven.ContainsKey(costumeInfo.Character))
        {
            buyUnableBtnCover.SetActive(true);
            nodesGrp["GOCashUnableBtn"].GameObject.SetActive(true);
            isOwn = false;
        }

        // check validiate
        if (isOwn && Global.Data.User.CostumeMap.IsValiate(costumeIdx))
        {
            if (isHelper)
            {
                // The wearing button (take off) shows when this costume is the worn one; otherwise
                // the wear button shows.
                if (Global.Data.User.Helper.Costume == costumeIdx) { wearingBtn.SetActive(true); }
                else { wearBtn.SetActive(true); }
            }
            else
            {
                if (Global.Data.User.CharacterInven[costumeInfo.Character].costume == costumeIdx) { wearingBtn.SetActive(true); }
                else { wearBtn.SetActive(true); }
            }
        }
        else
        {
            // check billing
            if (costumeInfo.BillingID != 0 && CheckSalePeriod(Singleton<Manager>.Inst.Reader.Billing[costumeInfo.BillingID]))
            {
                cashBtn.SetActive(true);
                leftBuyBtn.SetActive(true);
                SetCashBtn();
            }
            else
            {
                buyBtn.SetActive(true);
            }

            if (buyDesc)
            {
                buyDesc.text = Singleton<Manager>.Inst.Reader.UIText["UI_ArmShop_004"].Text;
            }

            SetCostIcon();
            // The currency button is covered when the balance is below the price. For example, a
            // price of 500 with a balance of 300 shows the cover.
            if (Global.Data.User.Assets[(ASSET)costumeInfo.PriceType].Value < costumeInfo.Price)
            {
                buyUnableBtnCover.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Sets the price icon and the price text in the layout chosen by SetBuyBtnObject. Diamonds use
    /// "n0" grouping and PVP coins use ToDisplay.
    /// </summary>
    void SetCostIcon()
    {
        if (costIcon == null)
        {
            return;
        }
        switch ((ASSET)costumeInfo.PriceType)
        {
            case ASSET.DIAMOND:
                costIcon.spriteName = "icon_dia_01";
                if (buyCost)
                {
                    buyCost.text = costumeInfo.Price.ToString("n0");
                }
                break;
            case ASSET.PVP_COIN:
                costIcon.spriteName = "icon_pcoin02";
                if (buyCost)
                {
                    buyCost.text = new BigInteger(costumeInfo.Price).ToDisplay();
                }
                break;
        }
    }

    void SetCashBtn()
    {
        // Repeats the checks from SetButton, so the method can be called on its own.
        if (costumeInfo.BillingID == 0 || !CheckSalePeriod(Singleton<Manager>.Inst.Reader.Billing[costumeInfo.BillingID]))
        {
            return;
        }

        nodesGrp["LBCashBuyDesc"].Label.text = Singleton<Manager>.Inst.Reader.UIText["UI_ArmShop_004"].Text;
        CBilling item = Singleton<Manager>.Inst.Reader.Billing[costumeInfo.BillingID];
        // When the store metadata knows the product, it gives the currency icon ("icon_money_"
        // plus the ISO code) and the localized price. Otherwise the price comes from
        // GetGoodsCountryPrice.
        if (IAPBase.Meta.ContainsKey(item.ProductCode))
        {
            IAPBase.IAPDesc iapDesc = IAPBase.Meta[item.ProductCode];
            nodesGrp["SPCashCostIcon"].Sprite.spriteName = "icon_money_" + iapDesc.isoCurrencyCode;
            nodesGrp["LBCashBuyCost"].Label.text = iapDesc.localizedPrice.ToString();
        }
        else
        {
            nodesGrp["LBCashBuyCost"].Label.text = Global.Manager.UI.Util.GetGoodsCountryPrice(item.ProductID);
        }
    }

    void SetObject()
    {
        // Any node name missing from the prefab makes the lookups below throw.
        nodesGrp = Global.Manager.UI.Util.GetAllChild(transform);
        titleLabel = nodesGrp["LBTitle"].Label;
        closeBtn = nodesGrp["GOCloseBtn"].GameObject;
        costumeImage = nodesGrp["SPIcon_Costume"].Sprite;
        costumeEffectBg = nodesGrp["SPEffectBg"].Sprite;
        useTimeLabel = nodesGrp["LBLBPartyBonusInfo"].Label;
        buyBtn = nodesGrp["GOOnlyBuyBtnGrp"].GameObject;
        wearingBtn = nodesGrp["GOWearingBtn"].GameObject;
        wearBtn = nodesGrp["GOWearBtn"].GameObject;
        costGrp = nodesGrp["GOCostGrp"].GameObject;
        statGrp = nodesGrp["GOStatInfo"].GameObject;
        buyUnableBtnCover = nodesGrp["GOOnlyUnableBtn"].GameObject;
        buyDesc = nodesGrp["LBOnlyBuyDesc"].Label;
        buyCost = nodesGrp["LBOnlyBuyCost"].Label;
        costIcon = nodesGrp["SPOnlyCostIcon"].Sprite;
        cashBtn = nodesGrp["GOCashBuyBtnGrp"].GameObject;
        leftBuyBtn = nodesGrp["GOBuyBtnGrp"].GameObject;
    }

    /// <summary>
    /// There are two buy layouts: one paired with a cash button and one with the currency button
    /// alone. This method points the shared fields at the right one each time the panel opens,
    /// because the sale status can change between opens.
    /// </summary>
    void SetBuyBtnObject()
    {
        if (costumeInfo.BillingID != 0 && CheckSalePeriod(Singleton<Manager>.Inst.Reader.Billing[costumeInfo.BillingID]))
        {
            buyUnableBtnCover = nodesGrp["GOUnableBtn"].GameObject;
            buyDesc = nodesGrp["LBBuyDesc"].Label;
            buyCost = nodesGrp["LBBuyCost"].Label;
            costIcon = nodesGrp["SPCostIcon"].Sprite;
        }
        else
        {
            buyUnableBtnCover = nodesGrp["GOOnlyUnableBtn"].GameObject;
            buyDesc = nodesGrp["LBOnlyBuyDesc"].Label;
            buyCost = nodesGrp["LBOnlyBuyCost"].Label;
            costIcon = nodesGrp["SPOnlyCostIcon"].Sprite;
        }
    }

    /// <summary>
    /// Button captions are read from the UI text table once, at setup.
    /// </summary>
    void SetText()
    {
        wearBtn.transform.Find("Label").GetComponent<UILabel>().text = Singleton<Manager>.Inst.Reader.UIText["UI_Costume_04"].Text;
        wearingBtn.transform.Find("Label").GetComponent<UILabel>().text = Singleton<Manager>.Inst.Reader.UIText["UI_Costume_05"].Text;
    }

    #region SalePeriod
    /// <summary>
    /// Sale period 0 means not for sale and 1 means always on sale. Value 2 means on sale only
    /// between SaleStart and SaleEnd, compared with Utils.ToLocalTime(). Any other value counts as
    /// on sale.
    /// </summary>
    public bool CheckSalePeriod(CBilling item)
    {
        switch (item.Saleperiod)
        {
            case 0:
                return false;
            case 1:
                return true;
            case 2:
                int statDate = DateTime.Compare(Convert.ToDateTime(item.SaleStart), Utils.ToLocalTime());
                int endDate = DateTime.Compare(Convert.ToDateTime(item.SaleEnd), Utils.ToLocalTime());
                // A start later than now, or an end earlier than now, is outside the window. For
                // example, a sale that ended yesterday gives endDate below 0 and returns false.
                if (statDate > 0 || endDate < 0)
                {
                    return false;
                }
                break;
        }
        return true;
    }
    #endregion
}
