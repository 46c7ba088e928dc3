/*
 * Draws one entry of a mixed character and weapon shop list, choosing its layout from the item
 * type. Init stores the info, caches child nodes, hides the object when the info is null and
 * otherwise calls SetData. SetData hides all four groups, then fills exactly one. Weapon, cash and
 * PvP entries create their sub-item prefab once and reuse it, while character entries fill labels
 * directly and wire the buy button. A character purchase goes through a confirmation panel, then a
 * ShopBuyBox request; the response applies rewards, updates the spent asset, logs the spend, may
 * show the box-open panel and calls refreshAction.
 */
using UnityEngine;
using System.Collections.Generic;
using App.UI;
using TBL;
using TBL.Data;
using App.Enum;
using Core.Utils;
using Core.BigInt;

public class CharWeaponShopItem : MonoBehaviour
{
    /// <summary>
    /// Filled on the first Init and kept for later calls.
    /// </summary>
    Dictionary<string, App.UI.UnityNode> nodes;

    private CharWeaponItemInfo nowItemInfo;

    private WeaponShopItem weaponItem; // armbox, armpackage 용
    private CashShopItem cashShopItem;
    private PvPShopItem pvpShopItem;

    /// <summary>
    /// Set by SetRefreshAction. Purchases call it afterwards, and SetPvPItem passes it on each
    /// time.
    /// </summary>
    private System.Action refreshAction;

    public void Init(CharWeaponItemInfo itemInfo)
    {
        nowItemInfo = itemInfo;
        
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
        }

        if (itemInfo == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        gameObject.SetActive(true);

        SetData();
    }

    public void SetData()
    {
        // Hiding every group first means a reused item that changes type shows only its new group.
        ObjectDisable();

        switch (nowItemInfo.type)
        {
            // Both character types share the same layout and purchase path.
            case CharWeaponItemInfo.CharWeaponType.Char_ArmBox:
                SetCharBuyItem();
                break;
            case CharWeaponItemInfo.CharWeaponType.Char_PvPCoin:
                SetCharBuyItem();
                break;
            case CharWeaponItemInfo.CharWeaponType.ArmBox:
                SetWeaponItem();
                break;
            case CharWeaponItemInfo.CharWeaponType.CashPackage:
                SetCashItem();
                break;
            case CharWeaponItemInfo.CharWeaponType.PvPPackage:
                SetPvPItem();
                break;
        }
    }

    private void ObjectDisable()
    {
        nodes["GOCharGrp"].GameObject.SetActive(false);
        nodes["GOWeaponItemGrp"].GameObject.SetActive(false);
        nodes["GOCashItemGrp"].GameObject.SetActive(false);
        nodes["GOPvPItemGrp"].GameObject.SetActive(false);
    }
    
    private void SetWeaponItem()
    {
        nodes["GOWeaponItemGrp"].GameObject.SetActive(true);

        // The sub-item is created once, then reinitialized on every later SetData.
        if (weaponItem == null)
        {
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/WeaponShopItem");
            Global.Manager.UI.Util.SetChild(nodes["GOWeaponItemGrp"].GameObject, go);

            weaponItem = go.GetComponent<WeaponShopItem>();
        }

        CArmsShop shopTable = Table.Manager.Inst.Reader.ArmsShop[nowItemInfo.idx];

        weaponItem.Init(shopTable);
    }

    private void SetCashItem()
    {
        nodes["GOCashItemGrp"].GameObject.SetActive(true);

        if (cashShopItem == null)
        {
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/CashShopItem");
            Global.Manager.UI.Util.SetChild(nodes["GOCashItemGrp"].GameObject, go);

            cashShopItem = go.GetComponent<CashShopItem>();
            cashShopItem.getBillingItem = getBillingItem;
            // This binds the delegate held at creation time, so it throws if refreshAction is
            // still null, and a later SetRefreshAction does not reach this cash item.
            cashShopItem.setShopList = refreshAction.Invoke;
        }
        cashShopItem.Init(nowItemInfo.idx);
    }

    private void SetPvPItem()
    {
        nodes["GOPvPItemGrp"].GameObject.SetActive(true);

        if (pvpShopItem == null)
        {
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/PvPShopItem");
            Global.Manager.UI.Util.SetChild(nodes["GOPvPItemGrp"].GameObject, go);

            pvpShopItem = go.GetComponent<PvPShopItem>();
        }

        CArmsShop shopTable = Table.Manager.Inst.Reader.ArmsShop[nowItemInfo.idx];

        pvpShopItem.Init(shopTable, refreshAction);
    }

    private void SetCharBuyItem()
    {
        nodes["GOCharGrp"].GameObject.SetActive(true);

        CArmsShop shopTable = Table.Manager.Inst.Reader.ArmsShop[nowItemInfo.idx];
        CArmsBoxDesc boxDesc = Table.Manager.Inst.Reader.ArmsBoxDesc[shopTable.BoxID];
        // The first box for the shop entry's BoxID supplies the character whose sale image is
        // shown.
        CArmsBox box = Table.Manager.Inst.GenData.ArmBox.GetBox(shopTable.BoxID)[0];

        nodes["SPCharSellIcon"].Sprite.spriteName = Table.Manager.Inst.Reader.Character[box.ClassType(0)].SaleImg;
        nodes["LBCharSellDesc"].Label.text = shopTable.Desc;
        nodes["LBSingleTitle"].Label.text = shopTable.Name;
        nodes["SPBuyIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName((ASSET)shopTable.SellType);
        // gem 의 경우에는 그냥 숫자 노출
        if (shopTable.SellType == 2)
        {
            nodes["LBBuyCost"].Label.text = shopTable.Price.ToString();
        }
        else
        {
            // Non-gem prices go through BigInteger.ToDisplay for formatting.
            nodes["LBBuyCost"].Label.text = new BigInteger(shopTable.Price).ToDisplay();
        }

        // Example: a balance of 900 against a price of 1000 shows the cover over the buy button.
        if (Global.Data.User.Assets[(ASSET)shopTable.SellType].Value < shopTable.Price)
        {
            nodes["GOBuyBtnCover"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOBuyBtnCover"].GameObject.SetActive(false);
        }

        // Clearing before adding keeps a reused item from firing one purchase per earlier redraw.
        nodes["GOBuyBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOBuyBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCharBuyItem);
    }

    private void OnClickCharBuyItem()
    {
        System.Action callBack = () =>
        {
            BuyBoxItem();
        };

        // The panel receives the shop index, the callback that sends the purchase, and false.
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.BUY_PACKAGE_INFO_PANEL, new object[] { nowItemInfo.idx, callBack, false});
    }

    //ARMBOX 상점 구매
    private void BuyBoxItem()
    {
        App.Net.ShopBuyBox.Req req = new App.Net.ShopBuyBox.Req();
        req.idx = nowItemInfo.idx;
        App.UI.UIApiList.ShopBuyBox api = new App.UI.UIApiList.ShopBuyBox();
        api.Req(req, BuyBoxResp);
    }

    /// <summary>
    /// A null ack ends here, so nothing is applied or refreshed.
    /// </summary>
    protected void BuyBoxResp(App.Net.ShopBuyBox.Ack ack)
    {
        if (ack == null)
        {
            return;
        }

        var rewardList = ack.rewardList;

        Global.Box.Arms.ApplyRewardList(rewardList);

        // The shop row is read from the index this item holds when the response arrives.
        var table = Table.Manager.Inst.Reader.ArmsShop[nowItemInfo.idx];

        ASSET assetType = (ASSET)table.SellType;
        // The spent asset is set from the server's value rather than by subtracting the price.
        if (ack.asset != null)
            Global.Data.User.Assets[assetType].SetCost(ack.asset.value);

        if(ack.asset != null)
        {
            FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(ack.asset, "ShopBuyBox");
        }
        
        if (rewardList != null)
        {
            // Type 3 entries skip the box-open panel, but weapons and the list are still
            // refreshed.
            if (table.Type != 3)
            {
                var shopData = Table.Manager.Inst.Reader.ArmsShop[nowItemInfo.idx];
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.BOX_OPEN_PANEL, new object[] { rewardList, shopData.BoxID, table });
            }
            Global.Manager.UI.Panel.ForceRefrashWeapon();

            if (refreshAction != null)
            {
                refreshAction();
            }    
        }
    }

    /// <summary>
    /// Wraps the Billing table row for the given index; this is handed to the cash item as its
    /// lookup.
    /// </summary>
    private App.UI.BillingItem getBillingItem(int idx)
    {
        return new BillingItem(Table.Manager.Inst.Reader.Billing[idx]);
    }

    //패널 전체 갱신용
    public void SetRefreshAction(System.Action action)
    {
        this.refreshAction = action;
    }
}
