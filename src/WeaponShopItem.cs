/*
 * Fills one shop entry's widget from the box description and shop tables, and decides whether its
 * buy button is usable based on the purchase limit and the user's balance. Init stores the shop
 * row and its box ID and draws the entry. SetData redraws from the stored box ID, so Init must
 * have run first. Both buttons open the purchase info panel with the stored shop row.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using static Global;
using Enum = App.Enum;
using Core.Utils;
using TBL;
using TBL.Data;
using App.Net;

public class WeaponShopItem : MonoBehaviour {
    /// <summary>
    /// Title labels inside the buy and cannot-buy buttons; they are set in the inspector rather
    /// than found by path.
    /// </summary>
    [SerializeField] UILabel labelEnabledButtonTitle = null;
    [SerializeField] UILabel labelDisabledButtonTitle = null;

    int boxIdx;
    CArmsShop item;

    public void Init(CArmsShop item) {
        this.item = item;
        boxIdx = item.BoxID;
        SetBoxItem(boxIdx);
    }

    public void SetData() {
        SetBoxItem(boxIdx);
    }

    void SetBoxItem(int boxIdx) {
        UILabel title = transform.Find("Title").GetComponent<UILabel>();

        UISprite bgUp = transform.Find("BgGrp/Bg").GetComponent<UISprite>();
        UISprite bgDown = transform.Find("BgGrp/InBg").GetComponent<UISprite>();

        UISprite boxIconObj = transform.Find("ItemBoxGrp/BoxIcon").GetComponent<UISprite>();
        UISprite weaponIconObj = transform.Find("ItemBoxGrp/WeaponIcon").GetComponent<UISprite>();

        Transform btnGrp = transform.Find("BtnGrp");
        GameObject btnInfo = btnGrp.Find("InfoBtnGrp").gameObject;
        GameObject btnBuy = btnGrp.Find("BuyBtnGrp").gameObject;
        GameObject btnCantBuy = btnGrp.Find("CantBuyBtnGrp").gameObject;

        CArmsBoxDesc desc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxIdx];
        title.text = desc.Name;
		bgUp.color = Manager.UI.Util.ConvertColor(desc.IconBackBgColor);
		bgDown.color = Manager.UI.Util.ConvertColor(desc.IconInBgColor);

        // Descriptions whose atlas path contains the common weapon atlas show a weapon sprite
        // loaded from that atlas. Others show a box sprite from the widget's own atlas.
        if (desc.ItemAtlas.Contains("Atlas/Common/Weapon"))
        {
            boxIconObj.gameObject.SetActive(false);
            weaponIconObj.gameObject.SetActive(true);

            weaponIconObj.atlas = Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            weaponIconObj.spriteName = desc.IconSprite;
        }
        else
        {
            boxIconObj.gameObject.SetActive(true);
            weaponIconObj.gameObject.SetActive(false);

            boxIconObj.spriteName = desc.IconSprite;
        }


        CArmsShop info = GetShopInfo(boxIdx);

        var dayLimit = info.DayLimit;
        var buied = Data.User.ShopBoxMap.GetBuyCount(info.Index);
        // && binds tighter than ||, so a limit of 0 means unlimited, and a positive limit allows
        // buying while fewer than that many were bought. For example, limit 3 with 2 bought is
        // true and with 3 bought is false; a negative limit is always false.
        var isBeLack = dayLimit == 0 || dayLimit > 0 && dayLimit > buied;
        var isEnoughAsset = Data.User.Assets[(App.Enum.ASSET)info.SellType].Value >= info.Price;

        if (isBeLack && isEnoughAsset)
        {
            // Limited items show the bought count and the limit through the UI_Buy_Fuel format,
            // for example 1 and 3.
            if (dayLimit == 0)
                labelEnabledButtonTitle.text = Manager.UI.Util.UIText("UI_ArmShop_004");
            else
                labelEnabledButtonTitle.text = string.Format(Manager.UI.Util.UIText("UI_Buy_Fuel"), buied, dayLimit);

            // "n0" prints the price with group separators and no decimals, so 12345 appears as
            // 12,345 under an English culture.
            btnBuy.transform.Find("Label").GetComponent<UILabel>().text = info.Price.ToString("n0");

            btnBuy.SetActive(true);
            btnCantBuy.SetActive(false);

            UIEventListener.Get(btnBuy).onClick = this.ClickBuyBtn;
        }
        else
        {
            // Here either the limit is reached or the balance is short. With enough balance the
            // title shows the count against the limit; otherwise it shows the lack-of-balance
            // text.
            if (isEnoughAsset)
                labelDisabledButtonTitle.text = string.Format(Manager.UI.Util.UIText("UI_Buy_Fuel"), buied, dayLimit);
            else
                labelDisabledButtonTitle.text = Manager.UI.Util.UIText("UI_ArmShop_013");

            btnCantBuy.transform.Find("Label").GetComponent<UILabel>().text = info.Price.ToString("n0");

            btnBuy.SetActive(false);
            btnCantBuy.SetActive(true);
        }

        // The info button gets the same handler, so it also opens the purchase info panel.
        UIEventListener.Get(btnInfo).onClick = this.ClickBuyBtn;
    }

    private CArmsShop GetShopInfo(int idx)
    {
        foreach (KeyValuePair<int, CArmsShop> data in Singleton<Table.Manager>.Inst.Reader.ArmsShop)
        {
            if (data.Value.BoxID == idx)
            {
                return data.Value;
            }
        }

        return default(CArmsShop);
    }

    void ClickBuyBtn(GameObject go)
    {
        Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BUY_ITEM_INFO_PNAEL, new object[] { this.item });
    }
}
