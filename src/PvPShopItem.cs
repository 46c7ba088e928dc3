using System;
using UnityEngine;
using TBL.Data;

/// <summary>
/// One box on sale for PvP coins (the raid shop uses it for raid points). The price comes from the
/// player's buy history, as in the buy panel the info and buy buttons open.
/// </summary>
public class PvPShopItem : MonoBehaviour
{
    private CArmsShop item;

    /// <summary>
    /// refreshAction belongs to the list that holds this row; the row does not call it.
    /// </summary>
    public void Init(CArmsShop item, Action refreshAction = null)
    {
        this.item = item;
        SetData();
    }

    /// <summary>
    /// Redraws the stored row with the current assets and buy counts.
    /// </summary>
    public void SetData()
    {
        CArmsBoxDesc desc = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[item.BoxID];

        transform.Find("Title").GetComponent<UILabel>().text = desc.Name;
        transform.Find("ItemBoxGrp/BoxIcon").GetComponent<UISprite>().spriteName = desc.IconSprite;

        Transform btnGrp = transform.Find("BtnGrp");
        GameObject btnBuy = btnGrp.Find("BuyBtnGrp").gameObject;
        GameObject btnCantBuy = btnGrp.Find("CantBuyBtnGrp").gameObject;

        long price = Global.Data.User.ShopBoxMap.GetBuyPrice(item.Index);
        int buied = Global.Data.User.ShopBoxMap.GetBuyCount(item.Index);
        // A DayLimit of 0 means no daily limit.
        bool inStock = item.DayLimit == 0 || item.DayLimit > buied;
        bool isEnoughAsset = Global.Data.User.Assets[(App.Enum.ASSET)item.SellType].Value >= price;

        btnBuy.SetActive(inStock && isEnoughAsset);
        btnCantBuy.SetActive(!(inStock && isEnoughAsset));

        GameObject btnShown = btnBuy.activeSelf ? btnBuy : btnCantBuy;
        btnShown.transform.Find("Label").GetComponent<UILabel>().text = price.ToString("n0");
        btnShown.transform.Find("Title").GetComponent<UILabel>().text = item.DayLimit == 0
            ? Global.Manager.UI.Util.UIText("UI_ArmShop_004")
            : string.Format(Global.Manager.UI.Util.UIText("UI_Buy_Fuel"), buied, item.DayLimit);

        UIEventListener.Get(btnBuy).onClick = ClickBuyBtn;
        UIEventListener.Get(btnGrp.Find("InfoBtnGrp").gameObject).onClick = ClickBuyBtn;
    }

    private void ClickBuyBtn(GameObject go)
    {
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BUY_ITEM_INFO_PNAEL, new object[] { item });
    }
}
