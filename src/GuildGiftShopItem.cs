/*
 * Fills a shop row from an arms shop entry with its title, one of three icons chosen from the
 * box's atlas path, the buy price, and whether the user can afford it. Init can be called again
 * with new data; only the button handlers are wired once. Both buttons open the buy-item info
 * panel with the entry, but the purchase button does nothing while the price cover is shown.
 */
using UnityEngine;
using App;
using TBL;
using TBL.Data;
using Core.Utils;

public class GuildGiftShopItem : MonoBehaviour
{
    [SerializeField] UIButton btnPurchase;
    [SerializeField] UIButton btnInfo;

    [SerializeField] UILabel labelTitle;
    [SerializeField] UILabel labelBtnPurchase;
    [SerializeField] UILabel labelCost;

    [SerializeField] UISprite iconWeapon;
    [SerializeField] UISprite iconBox;
    [SerializeField] UISprite iconItem;

    [SerializeField] GameObject btnPurchseCoverObj;

    int isInit = 0;

    CArmsShop item;

    public void Init(CArmsShop data)
    {
        if (this.isInit.Equals(0))
        {
            this.isInit = 1;
            this.InitEvents();
        }
        this.item = data;

        this.SetData();
    }

    private void SetData()
    {
        this.labelTitle.text = item.Name;

        // All three icons are hidden first, and the rules below then turn exactly one of them on.
        iconWeapon.gameObject.SetActive(false);
        iconBox.gameObject.SetActive(false);
        iconItem.gameObject.SetActive(false);

        CArmsBoxDesc boxDesc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[item.BoxID];

        // Order matters, because the box and item checks read activeSelf of the icons set just
        // before them. A path containing both Atlas/Common/Shop and Atlas/Common/Holy gives the
        // weapon icon, and a path containing none of the three gives the item icon.
        iconWeapon.gameObject.SetActive(boxDesc.ItemAtlas.Contains("Atlas/Common/Weapon") || boxDesc.ItemAtlas.Contains("Atlas/Common/Holy"));
        iconBox.gameObject.SetActive(boxDesc.ItemAtlas.Contains("Atlas/Common/Shop") && !iconWeapon.gameObject.activeSelf);
        iconItem.gameObject.SetActive(!iconWeapon.gameObject.activeSelf && !iconBox.gameObject.activeSelf);

        // Only the weapon icon gets its atlas replaced; the box and item icons keep their current
        // atlas and change just the sprite name.
        if (iconWeapon.gameObject.activeSelf)
        {
            iconWeapon.atlas = Global.Manager.UI.Data.AtlasPool.Get(boxDesc.ItemAtlas);
            iconWeapon.spriteName = boxDesc.IconSprite;
        }
        if (iconBox.gameObject.activeSelf)
        {            
            iconBox.spriteName = boxDesc.IconSprite;
        }
        if (iconItem.gameObject.activeSelf)
        {
            iconItem.spriteName = boxDesc.IconSprite;
        }


        long buyPrice = Global.Data.User.ShopBoxMap.GetBuyPrice(item.Index);
        // The cover is shown when the user's asset of the entry's sell type is below the price.
        // Holding 900 against a price of 1,000 shows it, while an equal amount leaves it hidden.
        btnPurchseCoverObj.SetActive(Global.Data.User.Assets[(App.Enum.ASSET)item.SellType].Value < buyPrice);
        // The n0 format groups thousands and drops decimals, so 12500 becomes 12,500 under an
        // English culture.
        labelCost.text = buyPrice.ToString("n0");

        if (!btnPurchseCoverObj.activeSelf)
        {
            labelBtnPurchase.text = Global.Manager.UI.Util.UIText("UI_ArmShop_004");
        }
        else
        {
            labelBtnPurchase.text = Global.Manager.UI.Util.UIText("UI_ArmShop_004");
        }
    }

    private void InitEvents()
    {
        EventDelegate.Add(btnPurchase.onClick, OnClickBtnPurchase);
        EventDelegate.Add(btnInfo.onClick, OnClickBtnInfo);
    }

    private void OnClickBtnPurchase()
    {
        // The purchase press is ignored while the cover is shown; the info button opens the same
        // panel without this check.
        if (btnPurchseCoverObj.activeSelf) { return; }

        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BUY_ITEM_INFO_PNAEL, new object[] { item });
    }

    private void OnClickBtnInfo()
    {
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BUY_ITEM_INFO_PNAEL, new object[] { item });
    }
}
