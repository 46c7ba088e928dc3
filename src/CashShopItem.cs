/*
 * Drives one entry of a cash shop list in the UI. Init stores the list index and caches the child
 * nodes. SetData then asks the getBillingItem delegate for the entry's type, picks one of five
 * layouts, shows only that layout's group, and fills labels, icons and buy buttons from billing
 * and arms-box table rows. Purchases go through BuyCashItem to the user purchase call, whose
 * IAPResp callback applies rewards, refreshes state and calls SetData again. Free-ad entries
 * instead play a rewarded video and request a box from the server. Update runs the sale-label
 * fade, the period-bonus countdown and the free-ad cooldown, and each of these can trigger a
 * rebuild through SetData.
 */
using UnityEngine;
using Core;
using App.Net;
using Platform;
using System;
using System.Collections.Generic;
using Table;
using App.UI;
using TBL.Data;

public class CashShopItem : MonoBehaviour
{
    /// <summary>
    /// Child nodes by name, filled on the first Init and reused afterward. SetCashBtn reads
    /// GOOnSaleBtnGrp, GO2xDescGrp and LB2xDesc from it, so Init must run before any Normal entry
    /// is built.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Root objects of the four non-ad layouts. SetData turns on only the one that matches itemType
    /// and turns the others off.
    /// </summary>
    public GameObject cashGrp;
    public GameObject packageGrp;
    public GameObject termsGrp;
    public GameObject penguinPackageGrp;

    /// <summary>
    /// Callbacks supplied by the owning list. Each is invoked only after a null check, except
    /// getBillingItem, which SetData calls directly, so it must be assigned before Init.
    /// </summary>
    public delegate void CashShopItemAction();
    /// <summary>
    /// Returns the BillingItem for a list index. SetData reads its type and, for shop entries, its
    /// item.
    /// </summary>
    public delegate App.UI.BillingItem GetBillingItemInfo(int idx);

    /// <summary>
    /// Layout chosen by SetData from the billing type: 99999 gives Terms, -99999 gives FreeAds, 2
    /// gives Package, 4 gives Penguin, and anything else gives Normal.
    /// </summary>
    public enum ItemType
    {
        Normal,
        Package,
        Terms,
        Penguin,
        FreeAds
    }

    [SerializeField]
    private CashShopItemFreeAdsSet freeAdsSet;
    private ItemType itemType;

    /// <summary>
    /// Seconds the sale-time label stays visible after a tap before Update plays its tween in
    /// reverse.
    /// </summary>
    public float totalTimeLableShowTime = 5;
    /// <summary>
    /// Countdown for that label. Zero means idle, and Update only decrements it while it is
    /// positive.
    /// </summary>
    private float timeLableShowTime = 0;

    /// <summary>
    /// Shown instead of InfoGrp while a period bonus is active. Update only runs the bonus
    /// countdown while this group is active in the hierarchy.
    /// </summary>
    [SerializeField]
    private GameObject CashBonusGrp;
    [SerializeField]
    private UILabel title;
    [SerializeField]
    private UILabel bonusdesc;
    [SerializeField]
    private UILabel time;
    [SerializeField]
    private UISprite icon;

    /// <summary>
    /// List index given to Init. The raw billing type below is also reused later: SetCashBtn checks
    /// it for 3, 5 and 6, and SetPackageBtn checks it for 2.
    /// </summary>
    private int idx;
    private int type;

    /// <summary>
    /// Billing row and its arms-box description. They are assigned only for the Normal, Package and
    /// Penguin layouts, so Terms and FreeAds entries keep whatever values were there before.
    /// </summary>
    private CBilling item;
    private CArmsBoxDesc desc;

    private App.Enum.FreeAdsShopItemState freeAdsState;
    /// <summary>
    /// Remaining free-ad cooldown in seconds. minusCoolTime marks that no countdown is running, and
    /// UpdateFreeAdsCoolTime skips any negative value.
    /// </summary>
    private float coolTime = minusCoolTime;
    private const float minusCoolTime = -10000;
    /// <summary>
    /// Ad-shop row currently shown. A new CADShop with a null ByteBuffer means no row is held,
    /// which makes SetFreeAdsItem look one up.
    /// </summary>
    CADShop freeAdsShopData = new CADShop();

    /// <summary>
    /// Effect played after a purchase response is handled without error.
    /// </summary>
    private EFUIPartclePlay partclePlay;
    /// <summary>
    /// Set by SetSaleIcon when SaleIconType is 1 or 2. The tap handler and the appear and disappear
    /// animations use these fields.
    /// </summary>
    private UILabel timeLabel;
    private UITweener timeLabelTween;

    /// <summary>
    /// Shown, with SaleString2 as its text, only when SaleIconType2 is 3.
    /// </summary>
    public UISprite Saleicon;
    public UILabel SaleLabel;

    public GetBillingItemInfo getBillingItem;

    /// <summary>
    /// resetList runs after a purchase whose GoodsType is not 1. setShopList runs after every
    /// handled purchase response and whenever a bonus countdown ends. listInit runs when the sale
    /// period check in BuyCashItem fails.
    /// </summary>
    public CashShopItemAction resetList;
    public CashShopItemAction setShopList;
    public CashShopItemAction listInit;

    /// <summary>
    /// Builds the shop-open particle player once per component, before any purchase response can
    /// play it.
    /// </summary>
    public void Awake()
    {
        partclePlay = new EFUIPartclePlay(this.transform, "Effects/UI/eff_shop_open");
    }

    /// <summary>
    /// Drops all four callbacks so the entry no longer calls into its list. getBillingItem must be
    /// assigned again before the next Init.
    /// </summary>
    public void ClearDelegate()
    {
        getBillingItem = null;
        resetList = null;
        setShopList = null;
        listInit = null;
    }

    /// <summary>
    /// Entry point for the owning list: stores the index and rebuilds the whole display. It can be
    /// called again with a different index, and the node cache from the first call is reused.
    /// </summary>
    public void Init(int idx)
    {
        this.idx = idx;

        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
        }

        this.SetData();
    }

    /// <summary>
    /// Also called after a purchase response and when a bonus countdown ends, so it recomputes the
    /// type and the layout from scratch each time.
    /// </summary>
    private void SetData()
    {
        // Get type
        this.type = this.getBillingItem(this.idx).type;

        // Terms 처리.
        if(this.type == 99999)
        {
            this.itemType = ItemType.Terms;
        }
        // FreeAds
        else if (this.type == -99999)
        {
            this.itemType = ItemType.FreeAds;
        }
        else
        {
            // getBillingItem is called a second time here. Only the non-special types read a
            // billing row, and that row's ArmsBoxID must exist in the ArmsBoxDesc table.
            this.item = getBillingItem(this.idx).item;
            this.desc = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[this.item.ArmsBoxID];

            if (this.type == 2)
            {
                this.itemType = ItemType.Package;
            }
            else if(this.type == 4)
            {
                this.itemType = ItemType.Penguin;
            }
            else
            {
                this.itemType = ItemType.Normal;
            }
        }

        // item타입에 따른 On/Off 처리.
        termsGrp.SetActive(this.itemType == ItemType.Terms);
        // Because every group is set on or off each time, reusing an entry for a different type
        // hides the previous layout.
        packageGrp.SetActive(this.itemType == ItemType.Package);
        penguinPackageGrp.SetActive(this.itemType == ItemType.Penguin);
        cashGrp.SetActive(this.itemType == ItemType.Normal);
        freeAdsSet.gameObject.SetActive(this.itemType == ItemType.FreeAds);

        switch (this.itemType)
        {
            case ItemType.Normal:
                this.SetCashItemData();
                break;

            case ItemType.Package:
                this.SetPackageData();
                break;

            case ItemType.Penguin:
                this.SetPenguinPackageData();
                break;

            // Terms only needs its group shown, so there is nothing to fill.
            case ItemType.Terms:

                break;

            case ItemType.FreeAds:
                this.SetFreeAdsItem();
                break;
        }
    }

    /// <summary>
    /// Chooses one of three fills for the Normal layout, then always sets the price button.
    /// Example: ProductID 68, with an IAPInfo entry 132 whose Date is still ahead of local time,
    /// takes the special path. That path displays Billing row 67 and skips the period-bonus check,
    /// while the buy button still uses this entry's own item.
    /// </summary>
    private void SetCashItemData()
    {
        // 다이아 특가..    
        if (item.ProductID == 68 
            && Global.Manager.UI.Data.IAPInfo.ContainsKey(132) 
            && Global.Manager.UI.Data.IAPInfo[132].Date > Global.Utils.ToLocalTime())
        {
            this.SetCashItemInfoSpeacial();
            this.SetCashBtn();
            return;
        }

        // Otherwise, a running period bonus for this product switches to the bonus panel, and
        // without one the regular info panel is used.
        if (Global.Data.User.IsPeriodBonusActive(this.item.ProductID))
        {
            this.SetCashBonusItemData();
        }
        else
        {
            this.SetCashItemInfo();
        }

        this.SetCashBtn();
    }

    /// <summary>
    /// Hides InfoGrp and shows CashBonusGrp. Title, description and icon are set only for products
    /// 67, 68 and 278; any other product shows the group with whatever text it held before. The
    /// countdown in time is filled each frame by Update.
    /// </summary>
    private void SetCashBonusItemData()
    {
        //초기화
        Transform infoGrp = cashGrp.transform.Find("InfoGrp");
        infoGrp.gameObject.SetActive(false);
        CashBonusGrp.SetActive(true);

        if(item.ProductID == 67)
        {
            this.title.text = this.item.ProductName;
            // Joins the UI_ETC_147 text, a plus sign and the STAGE_BOX_Plus_Value constant, then
            // adds the monthly description on a new line.
            this.bonusdesc.text = Global.Manager.UI.Util.UIText("UI_ETC_147") + "+" + Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_Plus_Value"].Value.ToString() + "\n" + Global.Manager.UI.Util.UIText("UI_Monthly_Desc");
            this.icon.spriteName = "icon_gigan_02_bonus";
        }
        else if(item.ProductID == 68)
        {
            this.title.text = this.item.ProductName;
            this.bonusdesc.text = Global.Manager.UI.Util.UIText("UI_Monthly_Desc");
            this.icon.spriteName = "icon_gigan_03_bonus";
        }
        else if (item.ProductID == 278)
        {
            this.title.text = this.item.ProductName;
            this.bonusdesc.text = Global.Manager.UI.Util.UIText("UI_Monthly_Desc");
            this.icon.spriteName = "icon_gigan_07_bonus";
        }
    }

    /// <summary>
    /// Fills the regular panel from item and desc and hides the bonus group, undoing
    /// SetCashBonusItemData if this entry was shown in bonus state before.
    /// </summary>
    private void SetCashItemInfo()
    {
        Transform infoGrp = cashGrp.transform.Find("InfoGrp");
        Transform titleGrp = infoGrp.Find("TitleGrp");
        Transform iconGrp = infoGrp.Find("IconGrp");
        Transform descGrp = infoGrp.Find("DescGrp");

        UISprite iconSprite = iconGrp.Find("Icon").GetComponent<UISprite>();

        //초기화
        CashBonusGrp.SetActive(false);
        infoGrp.gameObject.SetActive(true);

        // 아이템 이름.
        titleGrp.Find("Label").GetComponent<UILabel>().text = this.item.ProductName;
        
        // 아이템 이미지.
        iconSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(this.desc.ItemAtlas);
        iconSprite.spriteName = this.desc.ItemIcon(0);
        iconSprite.MakePixelPerfect();

        // 아이콘 위치 조정.
        string[] holyIconPosition = this.desc.IconSpriteposition.Split(',');
        // IconSpriteposition is a comma-separated x,y,z triple of integers, so "10,-5,0" places
        // the icon at (10, -5, 0). Fewer than three parts, or a part that is not an integer, makes
        // this line throw.
        iconSprite.transform.localPosition = new Vector3(Convert.ToInt64(holyIconPosition[0]), Convert.ToInt64(holyIconPosition[1]), Convert.ToInt64(holyIconPosition[2]));

        // 설명 Label
       
        UILabel descLabel = descGrp.Find("Label").GetComponent<UILabel>();
        UILabel bonusLabel = descGrp.Find("LBDesc").GetComponent<UILabel>();

        // ResizeFreely is set before the text so the label's width follows the text, which the
        // width check below relies on.
        descLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
        descLabel.text = this.item.Description;
        bonusLabel.text = string.Empty;

        // GoodsType 1 keeps the side icon and caps the description at 170 wide, shrinking only
        // when it is wider. Example: a 200-wide text becomes 170x35 with ShrinkContent, while a
        // 150-wide text keeps its free size.
        if (item.GoodsType == 1)
        {
            if (descLabel.width > 170)
            {
                descLabel.SetDimensions(170, 35);
                descLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
            }
            descLabel.pivot = UIWidget.Pivot.Center;
            descLabel.transform.localPosition = new Vector3(20, -10, 0);
            descGrp.Find("Icon").gameObject.SetActive(true);
        }
        else
        {
            // Other goods types hide the side icon and always use a fixed 224x35 shrinking label.
            // The bonus line is added only when GoodsOption(1) is positive.
            if (item.GoodsOption(1) > 0)
                bonusLabel.text = Global.Manager.UI.Util.UIText("UI_ETC_147") + " + " + Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_Plus_Value"].Value;

            descLabel.SetDimensions(224, 35);
            descLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
            descLabel.pivot = UIWidget.Pivot.Center;
            descLabel.transform.localPosition = new Vector3(0, -10, 0);
            descGrp.Find("Icon").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the Normal layout's price button. For types 3, 5 and 6 it instead swaps between that
    /// button and a remaining-time description, depending on the IAPInfo end time.
    /// </summary>
    private void SetCashBtn()
    {
        // 가격.
        Transform btnGrp = cashGrp.transform.Find("BtnGrp");
        Transform btnTitleGrp = nodes["GOOnSaleBtnGrp"].GameObject.transform;

        UILabel titleLabel = btnTitleGrp.Find("Title").GetComponent<UILabel>();
        Transform childBtnGrp = btnTitleGrp.Find("BuyBtnGrp");

        UILabel priceLabel = childBtnGrp.Find("Label").GetComponent<UILabel>();
        UISprite iconSprite = childBtnGrp.Find("Icon").GetComponent<UISprite>();
        Transform infoBtn = btnGrp.Find("Btn_Info");

        // A history entry with State 2 shows the UI_ETC_091 title and a dash instead of a price.
        // The click handler below is attached in both cases.
        if (Global.Data.User.IAPHistory.ContainsKey(this.item.ProductID) && Global.Data.User.IAPHistory[this.item.ProductID].State == 2)
        {
            titleLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_091"].Text;
            priceLabel.text = "-";
        }
        else
        {
            titleLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmShop_004"].Text;
            // 가격 라벨.
            // 스토어쪽 설정. 현재 스토어 가격으로 세팅
            if (IAPBase.Meta.ContainsKey(this.item.ProductCode))
            {
                // A price from store metadata keyed by ProductCode wins, along with its currency
                // icon. Without one, the country price for ProductID is shown and the currency
                // sprite keeps its previous name.
                IAPBase.IAPDesc desc = IAPBase.Meta[this.item.ProductCode];
                iconSprite.spriteName = "icon_money_" + desc.isoCurrencyCode;
                priceLabel.text = desc.localizedPrice.ToString();
            }
            else
            {
                priceLabel.text = Global.Manager.UI.Util.GetGoodsCountryPrice(this.item.ProductID);
            }
        }
        // Assigned with = rather than +=, so repeated SetData calls replace the handler instead of
        // stacking purchases.
        UIEventListener.Get(childBtnGrp.gameObject).onClick = BuyBtnClick;

        //서포트팩 0:2배 , 3=7일 / 5=14일 / 6=30일 
        if (this.type == 3 || this.type == 5 || this.type == 6)
        {
            // Stays true only when IAPInfo holds an end time still ahead of local time. In that
            // case the price and info buttons hide and LB2xDesc shows the time left; an absent or
            // past entry restores the buttons.
            bool isActive = true;

            if (Global.Manager.UI.Data.IAPInfo.ContainsKey(this.item.ProductID))
            {
                DateTime endTime = Global.Manager.UI.Data.IAPInfo[item.ProductID].Date;
                //2배 쿠폰 남은시간 표시
                if (endTime > Global.Utils.ToLocalTime())
                {
                    infoBtn.gameObject.SetActive(false);
                    btnTitleGrp.gameObject.SetActive(false);

                    this.nodes["GO2xDescGrp"].GameObject.SetActive(true);
                    this.nodes["LB2xDesc"].Label.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_Shop_007"].Text + "\n" + Global.Manager.UI.Util.ConvertSecToTimeTypeString(endTime, 1);
                }
                else
                {
                    isActive = false;
                }
            }
            else
            {
                isActive = false;
            }

            if (!isActive)
            {
                this.nodes["GO2xDescGrp"].GameObject.SetActive(false);

                btnTitleGrp.gameObject.SetActive(true);
                infoBtn.gameObject.SetActive(true);

                // Clearing before adding keeps a single OnClickInfoBtn on the button across
                // rebuilds.
                infoBtn.gameObject.GetComponent<UIButton>().onClick.Clear();
                EventDelegate.Add(infoBtn.gameObject.GetComponent<UIButton>().onClick, this.OnClickInfoBtn);
            }
        }
        else
        {
            // Types other than 3, 5 and 6 never show the time description or the info button.
            this.nodes["GO2xDescGrp"].GameObject.SetActive(false);

            btnTitleGrp.gameObject.SetActive(true);
            infoBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Uses the same layout as SetCashItemInfo, but reads Billing row 67 and its description
    /// through locals that shadow item and desc, so the fields are left untouched. Unlike
    /// SetCashItemInfo, it never changes the label overflow, and GoodsType 1 uses a left-pivoted
    /// 115-wide label.
    /// </summary>
    private void SetCashItemInfoSpeacial()
    {
        Transform infoGrp = cashGrp.transform.Find("InfoGrp");
        Transform titleGrp = infoGrp.Find("TitleGrp");
        Transform iconGrp = infoGrp.Find("IconGrp");
        Transform descGrp = infoGrp.Find("DescGrp");

        UISprite iconSprite = iconGrp.Find("Icon").GetComponent<UISprite>();

        //초기화
        CBilling item = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Billing[67];
        CArmsBoxDesc desc = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[item.ArmsBoxID];
        CashBonusGrp.SetActive(false);
        infoGrp.gameObject.SetActive(true);
        

        // 아이템 이름.
        titleGrp.Find("Label").GetComponent<UILabel>().text = item.ProductName;
        
        // 아이템 이미지.
        iconSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
        iconSprite.spriteName = desc.ItemIcon(0);
        iconSprite.MakePixelPerfect();

        // 아이콘 위치 조정.
        string[] holyIconPosition = desc.IconSpriteposition.Split(',');
        iconSprite.transform.localPosition = new Vector3(Convert.ToInt64(holyIconPosition[0]), Convert.ToInt64(holyIconPosition[1]), Convert.ToInt64(holyIconPosition[2]));

        // 설명 Label
       
        UILabel descLabel = descGrp.Find("Label").GetComponent<UILabel>();
        UILabel bonusLabel = descGrp.Find("LBDesc").GetComponent<UILabel>();

        descLabel.text = item.Description;
        bonusLabel.text = string.Empty;

        if (item.GoodsType == 1)
        {
            descLabel.SetDimensions(115, 35);
            descLabel.pivot = UIWidget.Pivot.Left;
            descLabel.transform.localPosition = new Vector3(0, -10, 0);
            descGrp.Find("Icon").gameObject.SetActive(true);
        }
        else
        {
            if (item.GoodsOption(1) > 0)
                bonusLabel.text = Global.Manager.UI.Util.UIText("UI_ETC_147") + " + " + Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_Plus_Value"].Value;

            descLabel.SetDimensions(224, 35);
            descLabel.pivot = UIWidget.Pivot.Center;
            descLabel.transform.localPosition = new Vector3(0, -10, 0);
            descGrp.Find("Icon").gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Package layout: content first, then buttons.
    /// </summary>
    private void SetPackageData()
    {
        this.SetPackageInfo();
        this.SetPackageBtn();
    }

    /// <summary>
    /// Chooses the first-row icon by atlas path. The exact shop-icon atlas uses the box sprite, and
    /// weapon atlases use the weapon sprite scaled by IconScale. Holy-icon atlases use the holy
    /// sprite unless icon 0 contains HolyIcon_1000. Everything else, including that exception,
    /// falls to the pixel-perfect character sprite. Only one of the four sprites stays active.
    /// </summary>
    private void SetPackageInfo()
    {
        UILabel title = this.packageGrp.transform.Find("Title").GetComponent<UILabel>();

        Transform itemBoxGrp = this.packageGrp.transform.Find("ItemBoxGrp");
        UISprite boxIconSprite = itemBoxGrp.Find("BoxIcon").GetComponent<UISprite>();
        UISprite characterIconSprite = itemBoxGrp.Find("CharacterIcon").GetComponent<UISprite>();
        UISprite weaponIconSprite = itemBoxGrp.Find("WeaponIcon").GetComponent<UISprite>();
        UISprite holyIconSprite = itemBoxGrp.Find("HolyIcon").GetComponent<UISprite>();
        UILabel itemDesc1 = itemBoxGrp.Find("Label").GetComponent<UILabel>();

        Transform goodsGrp = this.packageGrp.transform.Find("GoodsGrp");

        // Get Desc.
        itemDesc1.text = this.desc.ItemDesc1(0);

        //상품별 첫줄 아이콘
        if(desc.ItemAtlas == "Atlas/Common/Shop Icon")
        {
            characterIconSprite.gameObject.SetActive(false);
            weaponIconSprite.gameObject.SetActive(false);
            holyIconSprite.gameObject.SetActive(false);

            boxIconSprite.gameObject.SetActive(true);
            boxIconSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(this.desc.ItemAtlas);
            boxIconSprite.spriteName = this.desc.ItemIcon(0);
        }
        else if(desc.ItemAtlas.Contains("Atlas/Common/Weapon"))
        {
            boxIconSprite.gameObject.SetActive(false);
            characterIconSprite.gameObject.SetActive(false);
            holyIconSprite.gameObject.SetActive(false);

            weaponIconSprite.gameObject.SetActive(true);
            weaponIconSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(this.desc.ItemAtlas);
            weaponIconSprite.spriteName = this.desc.ItemIcon(0);
            weaponIconSprite.transform.localScale = new Vector3(desc.IconScale, desc.IconScale, 1f);
        }
        else if (desc.ItemAtlas.Contains("Atlas/Common/HolyIcon") && !this.desc.ItemIcon(0).Contains("HolyIcon_1000"))
        {
            boxIconSprite.gameObject.SetActive(false);
            characterIconSprite.gameObject.SetActive(false);
            weaponIconSprite.gameObject.SetActive(false);

            holyIconSprite.gameObject.SetActive(true);
            holyIconSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(this.desc.ItemAtlas);
            holyIconSprite.spriteName = this.desc.ItemIcon(0);
        }
        else
        {
            boxIconSprite.gameObject.SetActive(false);
            weaponIconSprite.gameObject.SetActive(false);
            holyIconSprite.gameObject.SetActive(false);

            characterIconSprite.gameObject.SetActive(true);
            characterIconSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(this.desc.ItemAtlas);
            characterIconSprite.spriteName = this.desc.ItemIcon(0);
            characterIconSprite.MakePixelPerfect();
        }

        // Set Icon        
        for (int i = 0, count = goodsGrp.childCount; i < count; i++)
        {
            // Child i of GoodsGrp reads icon and text index i + 1, because index 0 is used by the
            // first row above. With three children, indices 1, 2 and 3 are read. Each child needs
            // Icon and Label children.
            Transform child = goodsGrp.GetChild(i);
            child.Find("Icon").GetComponent<UISprite>().spriteName = this.desc.ItemIcon(i + 1);
            child.Find("Label").GetComponent<UILabel>().text = this.desc.ItemDesc2(i + 1);
        }

        // 상품 타이틀
        title.text = this.item.ProductName;
    }

    /// <summary>
    /// Sets the price or reward button and the sale badges, then wires both the buy and reward
    /// buttons to the same purchase path. The info button is shown only for type 2.
    /// </summary>
    private void SetPackageBtn()
    {
        Transform btnGrp = this.packageGrp.transform.Find("BtnGrp");
        Transform buyBtnGrp = btnGrp.Find("BuyBtnGrp");
        Transform rewardBtnGrp = btnGrp.Find("RewardBtnGrp");

        Transform infoBtn = btnGrp.Find("Btn_Info");

        // Set Buy btn
        SetBuyBtn(btnGrp);

        SetSaleIcon(btnGrp);

        UIEventListener.Get(buyBtnGrp.gameObject).onClick = BuyBtnClick;
        UIEventListener.Get(rewardBtnGrp.gameObject).onClick = BuyBtnClick;

        //서포트팩 타입인경우 정보버튼 출력.
        if (this.type == 2)
        {
            infoBtn.gameObject.SetActive(true);

            infoBtn.gameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(infoBtn.gameObject.GetComponent<UIButton>().onClick, this.OnClickInfoBtn);
        }
        else
        {
            infoBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shared by the Package and Penguin layouts, and expects BuyBtnGrp and RewardBtnGrp under
    /// btnGrp. A history State of 2 swaps the price button for the reward button; otherwise the
    /// price is resolved as in SetCashBtn.
    /// </summary>
    private void SetBuyBtn(Transform btnGrp)
    {
        Transform buyBtnGrp = btnGrp.Find("BuyBtnGrp");
        Transform rewardBtnGrp = btnGrp.Find("RewardBtnGrp");

        UILabel priceLabel = buyBtnGrp.Find("Label").GetComponent<UILabel>();
        UISprite iconSprite = buyBtnGrp.Find("Icon").GetComponent<UISprite>();

        // 패키지 구매완료 후 추가물품 형태의 버튼으로 체인지.
        if (Global.Data.User.IAPHistory.ContainsKey(this.item.ProductID) 
            && Global.Data.User.IAPHistory[this.item.ProductID].State == 2)
        {
            buyBtnGrp.gameObject.SetActive(false);
            rewardBtnGrp.gameObject.SetActive(true);
        }
        else
        {
            rewardBtnGrp.gameObject.SetActive(false);
            buyBtnGrp.gameObject.SetActive(true);

            // Set Price
            // 스토어쪽 설정. 현재 스토어 가격으로 세팅
            if (IAPBase.Meta.ContainsKey(this.item.ProductCode))
            {
                IAPBase.IAPDesc desc = IAPBase.Meta[this.item.ProductCode];
                iconSprite.spriteName = "icon_money_" + desc.isoCurrencyCode;

                priceLabel.text = desc.localizedPrice.ToString();
            }
            else
            {
                priceLabel.text = Global.Manager.UI.Util.GetGoodsCountryPrice(this.item.ProductID);
            }

        }
    }

    /// <summary>
    /// Handles two independent badges. SaleIconType2 of 3 shows Saleicon with SaleString2.
    /// SaleIconType 1 or 2 shows the time or recommend button, points timeLabel and timeLabelTween
    /// at its Label_Time child, hides that label until a tap and wires the tap. Other values hide
    /// both buttons and leave timeLabel as it was.
    /// </summary>
    private void SetSaleIcon(Transform btnGrp)
    {
        Transform timeBtnGrp = btnGrp.Find("TimeBtnGrp");
        GameObject leftTimeBtn = timeBtnGrp.gameObject;

        Transform recommendBtnGrp = btnGrp.Find("RecommendBtnGrp");
        GameObject recommendBtn = recommendBtnGrp.gameObject;

        switch (item.SaleIconType2)
        {
            case 3:
                   {
                        Saleicon.gameObject.SetActive(true);
                        SaleLabel.text = item.SaleString2;
                    }
                break;

            default:
                {
                    Saleicon.gameObject.SetActive(false);
                }
                break;
        }

        switch (item.SaleIconType)
        {
            case 1:
                {
                    leftTimeBtn.SetActive(true);
                    recommendBtn.gameObject.SetActive(false);
                    timeLabel = leftTimeBtn.transform.Find("Label_Time").GetComponent<UILabel>();
                    timeLabel.text = item.SaleString;
                    timeLabel.gameObject.SetActive(false);
                    timeLabelTween = timeLabel.gameObject.GetComponent<UITweener>();

                    UIEventListener.Get(leftTimeBtn.gameObject).onClick = OnClickTimeBtn;


                }
                break;
            case 2:
                {
                    leftTimeBtn.gameObject.SetActive(false);
                    recommendBtn.gameObject.SetActive(true);
                    timeLabel = recommendBtn.transform.Find("Label_Time").GetComponent<UILabel>();
                    timeLabel.text = item.SaleString;
                    timeLabel.gameObject.SetActive(false);
                    timeLabelTween = timeLabel.gameObject.GetComponent<UITweener>();

                    UIEventListener.Get(recommendBtn.gameObject).onClick = OnClickTimeBtn;

                }
                break;
            default:
                {
                    leftTimeBtn.gameObject.SetActive(false);
                    recommendBtn.gameObject.SetActive(false);
                }
                break;
        }
    }
  

    /// <summary>
    /// Button adapter for UIEventListener. The GameObject argument is not used.
    /// </summary>
    private void BuyBtnClick(GameObject go)
    {       
        BuyCashItem();
    }

    /// <summary>
    /// Purchase entry, also reached through the info panel's confirm action. If the Billing row for
    /// ProductID is outside its sale period, it asks the list to reinitialize and stops. Otherwise
    /// it shows the connecting panel and starts the purchase with IAPResp as the callback.
    /// Exceptions are logged, not rethrown.
    /// </summary>
    public void BuyCashItem()
    {
        try
        {
            if (!Global.Manager.UI.Util.CheckSalePeriod(Core.Utils.Singleton<Table.Manager>.Inst.Reader.Billing[this.item.ProductID]))
            {
                if (listInit != null)
                {
                    listInit();
                }
                return;
            }

            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.CONNECTING_PANEL);
            
            Global.Data.User.Purchase(this.item.ProductID, this.IAPResp);
        }
        catch (Exception e)
        {
            Core.Utils.AppLogger.OnException(e, false);
        }
    }

    /// <summary>
    /// Handles the purchase reply in a fixed order: error check, decode, IAP history, rewards,
    /// refunds, shop rows, box opening, battle speed for period items, inbox request and fever
    /// flags. It then lets the list refresh and rebuilds this entry. The finally block closes the
    /// connecting panel opened in BuyCashItem, whether or not anything threw.
    /// </summary>
    private void IAPResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        try
        {
            Core.Utils.AppLogger.Debug("CashShopItem.IAPResp. result:{0}, reply:{1}", result, reply);
            {
                // 오류 처리.
                Core.Utils.Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

                // 보상 처리.
                IapEndProcess.Ack ret = Core.Utils.NJson.Decode<IapEndProcess.Ack>(reply);
                RewardList rewardList = ret.rewardList;

                // Storing the returned record under its product id lets the SetData call at the
                // end see the new purchase state, such as State 2.
                if (ret.iap != null)
                    Global.Data.User.IAPHistory[ret.iap.ProuctId] = ret.iap;

                if (rewardList != null)
                    Global.Box.Arms.ApplyRewardList(rewardList);

                // A refund sets the asset chosen by refunds.idx to refunds.value, and a popup
                // reports refunds.cost.
                if (ret.refunds != null)
                {
                    (Global.Data.User.Assets[(App.Enum.ASSET)ret.refunds.idx]).SetCost(ret.refunds.value);

                    Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
                        Global.Manager.UI.Util.UIText("UI_ETC_140"),
                        string.Format(Global.Manager.UI.Util.UIText("UI_ETC_269"), ret.refunds.cost));
                }

                // 상점 판매 정보 갱신 받고 스크립트 갱신.
                if (ret.shops != null)
                {
                    // Replaces cached shop rows, keyed by Index, with the rows the server sent.
                    for (int i = 0; i < ret.shops.Count; i++)
                        Global.Data.User.Shops[ret.shops[i].Index] = ret.shops[i];
                }

                // 무기, 성물 상자 오픈.
                if (this.item.GoodsType == 2 && rewardList != null)
                {
                    // GoodsType 2 with rewards opens the box panel for this item's ArmsBoxID and
                    // forces a weapon refresh.
                    Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BOX_OPEN_PANEL, rewardList, this.item.ArmsBoxID);
                    Global.Info.IsShowIapPopUp = false;
                    Global.Manager.UI.Panel.ForceRefrashWeapon();
                }

                // 기간제 상품 구매가 완료되면 현재 배틀 속도 2배 처리.
                if (Core.Utils.Singleton<Table.Manager>.Inst.GenData.PeriodIap.ContainsKey(this.item.ProductID))
                {
                    // For products in PeriodIap, the battle time scale is raised to Game_Speed_2
                    // only when it is at or below that value, so a faster speed is never lowered.
                    // Example: with Game_Speed_2 at 2, a scale of 1 becomes 2 and a scale of 3 is
                    // kept.
                    if (Global.Manager.Battle.Now.TimeScale <= Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value)
                    {
                        Global.Manager.Battle.Now.TimeScale = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value;

                        // 해당 패널이 열려 있으면 여기서 UI 갱신 (배속 표기, 으쌰으쌰 타임)
                        if (Global.Manager.UI.Panel.IsActive(App.Enum.UI_PANEL.MAIN_PANEL))
                        {
                            // The speed display and timer are refreshed only while the main panel
                            // is open.
                            MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.MAIN_PANEL];

                            mainPanel.SetGameSpdData();
                            mainPanel.ProcessGameSpdTimer();
                        }
                    }
                }

                // The inbox is refreshed asynchronously, and InBoxGetResp handles the reply.
                Core.Utils.Singleton<ApiTrans>.Inst.Push(new App.Net.InBoxList.Req(), this.InBoxGetResp);

                if (this.item.ProductID == 278)
                {
                    Global.Info.IsUsePeriodPetfoodFeverPackage = true;
                }
                else if (this.item.ProductID == 66 || this.item.ProductID == 67 || this.item.ProductID == 81 || this.item.ProductID == 68 || this.item.ProductID == 132)
                {
                    Global.Info.IsUsePeriodGoldFeverPackage = true;
                }

                // 패키지 상품 추가.
                if (this.item.GoodsType != 1 && resetList != null)
                {
                    resetList();
                }
            }
            // Reached only when nothing above threw, so a failed reply leaves the entry and the
            // list as they were.
            partclePlay.Play(false);

            if (setShopList != null)
            {
                setShopList();
            }

            SetData();
        }
        catch (Exception e)
        {
            Core.Utils.AppLogger.OnException(e, false);
        }
        finally
        {
            // LoadPanel returns the connecting panel object so EndPanel can close it.
            GameObject panelObj = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.CONNECTING_PANEL);
            SubBasePanel subBasePanel = panelObj.GetComponent<SubBasePanel>();

            subBasePanel.EndPanel();
        }
    }

    /// <summary>
    /// Stores the decoded inbox and notifies UI listeners of the INBOX change. On any error it
    /// shows a popup whose body is the UI text looked up by the exception message, then logs the
    /// error.
    /// </summary>
    protected void InBoxGetResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        try
        {
            Core.Utils.Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

            InBoxList.Ack ret = Core.Utils.NJson.Decode<InBoxList.Ack>(reply);

            Global.Data.User.SetInBox(ret);

            Global.Manager.UI.Panel.NotifyUI(App.Enum.UI_NOTIFY.INBOX);
        }
        catch (Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
            Core.Utils.AppLogger.OnException(e, false);
        }
    }

    //충전 창에서 타이머 콜백
    private void OnClickTimeBtn(GameObject go)
    {
        // Each tap restarts the fade-in and resets the countdown to totalTimeLableShowTime, for
        // example 5 seconds, so repeated taps extend how long the label shows.
        AppearTimeAni();
        timeLableShowTime = totalTimeLableShowTime;
    }

    /// <summary>
    /// Shows the label and replays the tween from its start. Without a tweener the label just
    /// appears and stays visible, because DisappearTimeAni only reverses the tween.
    /// </summary>
    private void AppearTimeAni()
    {
        timeLabel.gameObject.SetActive(true);
        if (timeLabelTween)
        {
            timeLabelTween.enabled = true;
            timeLabelTween.ResetToBeginning();
            timeLabelTween.PlayForward();
        }
    }

    private void DisappearTimeAni()
    {
        if (timeLabelTween)
        {
            timeLabelTween.PlayReverse();
        }
    }

    /// <summary>
    /// Per-frame work in three parts: the sale-label countdown, the period-bonus countdown and the
    /// free-ad cooldown.
    /// </summary>
    private void Update()
    {
        if (timeLableShowTime > 0)
        {
            // Example: with 5 seconds and 0.02-second frames, the label fades out about 250 frames
            // after the tap. The value is clamped to 0 so this block then stays idle.
            timeLableShowTime -= Time.deltaTime;
            if (timeLableShowTime <= 0)
            {
                timeLableShowTime = 0;
                DisappearTimeAni();
            }
        }

        // remainSec is compared with the user's bonus end values and subtracted from them to get
        // the seconds left.
        long remainSec = Global.Utils.Secs();
        // Runs only while the bonus panel is visible and item holds a loaded row.
        if (this.CashBonusGrp.activeInHierarchy && this.item.ByteBuffer != null)
        {
            if (this.item.ProductID == 67)
            {
                // Example: an end value of 1000 with remainSec 940 shows 60 seconds left. Once
                // remainSec reaches the end value, the panel hides, the list refreshes and SetData
                // rebuilds, which checks the period bonus again.
                if (remainSec < Global.Data.User.GoldFeverUpgradeBonusDate)
                {
                    this.time.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)(Global.Data.User.GoldFeverUpgradeBonusDate - remainSec), 1);
                }
                else
                {
                    this.CashBonusGrp.SetActive(false);

                    if (this.setShopList != null)
                    {
                        this.setShopList();
                    }

                    this.SetData();
                }
            }
            else if (this.item.ProductID == 68)
            {
                if (remainSec < Global.Data.User.GoldFeverBonusDate)
                {
                    this.time.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)(Global.Data.User.GoldFeverBonusDate - remainSec), 1);
                }
                else
                {
                    this.CashBonusGrp.SetActive(false);

                    if (this.setShopList != null)
                    {
                        this.setShopList();
                    }

                    this.SetData();
                }
            }
            else if (this.item.ProductID == 278)
            {
                if (remainSec < Global.Data.User.PetFoodFeverBonusDate)
                {
                    this.time.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)(Global.Data.User.PetFoodFeverBonusDate - remainSec), 1);
                }
                else
                {
                    this.CashBonusGrp.SetActive(false);

                    if (this.setShopList != null)
                    {
                        this.setShopList();
                    }

                    this.SetData();
                }
            }
        }

        // 무료 광고 쿨타임 세팅.
        UpdateFreeAdsCoolTime();
    }

    //펭귄 패키지
    private void SetPenguinPackageData()
    {
        // Penguin layout: title, a level label from GoodsOption(1), description, then the same
        // buy, reward and sale handling as packages. Unlike SetPackageBtn, the info button's
        // handler is always wired, but its visibility is left as it is.
        Transform itemRoot = penguinPackageGrp.transform.Find("GoodsGrp");
        Transform btnRoot = penguinPackageGrp.transform.Find("BtnGrp");
        Transform titleRoot = penguinPackageGrp.transform.Find("Title");

        // 상품 이름 출력
        UILabel titleLabel = titleRoot.GetComponent<UILabel>();
        titleLabel.text = item.ProductName;

        //Lv
        UILabel lvLabel = itemRoot.Find("TitleLabel").gameObject.GetComponent<UILabel>();
        // Example: a GoodsOption(1) of 12 shows "Lv.12".
        lvLabel.text = "Lv." + item.GoodsOption(1);

        //설명
        UILabel descLabel = itemRoot.Find("DescLabel").gameObject.GetComponent<UILabel>();
        descLabel.text = item.Description;

        //버튼
        SetBuyBtn(btnRoot);

        SetSaleIcon(btnRoot);

        Transform buyBtnGrp = btnRoot.Find("BuyBtnGrp");
        Transform rewardBtnGrp = btnRoot.Find("RewardBtnGrp");
        Transform infoBtn = btnRoot.Find("Btn_Info");

        UIEventListener.Get(buyBtnGrp.gameObject).onClick = BuyBtnClick;
        UIEventListener.Get(rewardBtnGrp.gameObject).onClick = BuyBtnClick;

        infoBtn.gameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(infoBtn.gameObject.GetComponent<UIButton>().onClick, this.OnClickInfoBtn);
    }

    /// <summary>
    /// Opens the package info panel for this product. Its confirm action calls BuyCashItem, so this
    /// path gets the same sale-period check as a direct tap.
    /// </summary>
    private void OnClickInfoBtn()
    {
        System.Action okACT = () =>
        {
            BuyCashItem();
        };

        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BUY_PACKAGE_INFO_PANEL, item.ProductID, okACT, true);
    }

    //무료 광고쪽
    private void SetFreeAdsItem()
    {
        // Picks an ad-shop row if none is held, then derives the state. No row gives DEACTIVE. A
        // positive cooldown gives COOLTIME with that many seconds. Otherwise the state is ACTIVE
        // and coolTime goes back to the sentinel. The result goes to freeAdsSet together with
        // ShowFreeAds as its action.
        if (this.freeAdsShopData.ByteBuffer == null)
        {
            this.freeAdsShopData = this.GetCurFreeAdsShopData();
        }

        if (this.freeAdsShopData.ByteBuffer == null)
        {
            this.coolTime = minusCoolTime;
            this.freeAdsState = App.Enum.FreeAdsShopItemState.DEACTIVE;
        }
        else
        {
            // Example: a stored date 90 seconds ahead gives a coolTime of 90 and COOLTIME. A date
            // 5 seconds past gives -5, which becomes ACTIVE.
            this.coolTime = this.GetCoolTimeFreeAdsShopData(this.freeAdsShopData);

            if (this.coolTime > 0)
            {
                // 쿨타임 중.
                this.freeAdsState = App.Enum.FreeAdsShopItemState.COOLTIME;
            }
            else
            {
                // 쿨타임 종료.
                this.coolTime = minusCoolTime;
                this.freeAdsState = App.Enum.FreeAdsShopItemState.ACTIVE;
            }
        }

        // UI 갱신.
        this.freeAdsSet.Init(this.freeAdsState, this.freeAdsShopData, this.coolTime, this.ShowFreeAds);
    }

    /// <summary>
    /// Returns the seconds until the row's stored date. It returns 0 when the user has no record
    /// for the row or the record has no date, which SetFreeAdsItem treats as available.
    /// </summary>
    private float GetCoolTimeFreeAdsShopData(CADShop td)
    {
        // 쿨타임 안에 있는 상품일 경우 해당 쿨타임 시간을 리턴.
        if (Global.Data.User.AdFreeBoxOpenNum != null && Global.Data.User.AdFreeBoxOpenNum.ContainsKey(td.Index))
        {
            if (Global.Data.User.AdFreeBoxOpenNum[td.Index].date != null)
            {
                // The string is parsed with the current culture. A date without an offset has an
                // Unspecified kind, which ToLocalTime treats as UTC before local now is
                // subtracted.
                DateTime cooltime = Convert.ToDateTime(Global.Data.User.AdFreeBoxOpenNum[td.Index].date);
                cooltime = cooltime.ToLocalTime(); // localtime 기준으로 만들어줌.
                TimeSpan remainTime = cooltime - Global.Utils.ToLocalTime();

                return (float)remainTime.TotalSeconds;
            }
        }

        return 0.0f;
    }

    /// <summary>
    /// Scans ADShop rows in table order and returns the first one that fits the party level
    /// (ShownLvMin to ShownLvMax, inclusive) and is available: no record, no date, or a date
    /// already passed. Failing that, it returns the in-range row whose cooldown ends soonest. If no
    /// row is in range, it returns an empty CADShop with a null ByteBuffer.
    /// </summary>
    private CADShop GetCurFreeAdsShopData()
    {
        CADShop result = new CADShop();
        int partyLv = Global.Data.User.PartyLv;
        List<CADShop> cooltimeDatas = new List<CADShop>();

        // 처음 접속할 경우 처리.
        if (Global.Data.User.AdFreeBoxOpenNum == null)
        {
            // With no record dictionary at all, every row counts as available, so the first row in
            // level range wins.
            foreach (CADShop item in Core.Utils.Singleton<Table.Manager>.Inst.Reader.ADShop.Values)
            {
                if (Global.Data.User.AdFreeBoxOpenNum == null
                    && partyLv >= item.ShownLvMin
                    && partyLv <= item.ShownLvMax)
                {
                    result = item;
                    break;
                }
            }
        }
        // 접속 해야 할 경우 처리.
        else
        {
            foreach (CADShop item in Core.Utils.Singleton<Table.Manager>.Inst.Reader.ADShop.Values)
            {
                // 구매 정보가 있을 경우.
                if (Global.Data.User.AdFreeBoxOpenNum.ContainsKey(item.Index))
                {
                    // 구매 가능 날짜가 있을 경우 (남아있을 경우).
                    if (Global.Data.User.AdFreeBoxOpenNum[item.Index].date != null)
                    {
                        DateTime cooltime = Convert.ToDateTime(Global.Data.User.AdFreeBoxOpenNum[item.Index].date);
                        cooltime = cooltime.ToLocalTime(); // localtime 기준으로 만들어줌.
                        TimeSpan remainTime = cooltime - Global.Utils.ToLocalTime();

                        float remainTimeSeconds = (float)remainTime.TotalSeconds;

                        // 쿨타임 종료.
                        if (remainTimeSeconds <= 0)
                        {
                            // Lv 제한이 들어오면 처리.
                            if (partyLv >= item.ShownLvMin
                                && partyLv <= item.ShownLvMax)
                            {
                                result = item;
                                break;
                            }
                        }
                        // 아직 쿨타임 중.
                        else
                        {
                            if (partyLv >= item.ShownLvMin
                                && partyLv <= item.ShownLvMax)
                            {
                                // Rows still cooling down are kept as fallbacks, but only when
                                // they are in level range.
                                cooltimeDatas.Add(item);    
                            }                            
                        }
                    }
                    // 구매 가능 날짜가 없을 경우.
                    else
                    {
                        // Lv 제한이 들어오면 처리.
                        if (partyLv >= item.ShownLvMin
                            && partyLv <= item.ShownLvMax)
                        {
                            result = item;
                            break;
                        }
                    }
                }
                // 구매 정보가 없는 경우.
                else
                {
                    // Lv 제한이 들어오면 처리.
                    if (partyLv >= item.ShownLvMin
                        && partyLv <= item.ShownLvMax)
                    {
                        result = item;
                        break;
                    }
                }
            }
        }

        // 쿨타임 데이터 정렬.
        if (result.ByteBuffer == null && cooltimeDatas.Count > 0)
        {
            // Sorted ascending by remaining seconds. Example: rows with 30 and 120 seconds left
            // put the 30-second row first, and that row is returned.
            cooltimeDatas.Sort((x, y) =>
            {
                int compareResult = 0;

                DateTime xCooltime = Convert.ToDateTime(Global.Data.User.AdFreeBoxOpenNum[x.Index].date);
                xCooltime = xCooltime.ToLocalTime(); // localtime 기준으로 만들어줌.
                TimeSpan xCooltimeTerm = xCooltime - Global.Utils.ToLocalTime();
                float xRemainTimeSeconds = (float)xCooltimeTerm.TotalSeconds;

                DateTime yCooltime = Convert.ToDateTime(Global.Data.User.AdFreeBoxOpenNum[y.Index].date);
                yCooltime = yCooltime.ToLocalTime(); // localtime 기준으로 만들어줌.
                TimeSpan yCooltimeTerm = yCooltime - Global.Utils.ToLocalTime();
                float yRemainTimeSeconds = (float)yCooltimeTerm.TotalSeconds;

                compareResult = xRemainTimeSeconds.CompareTo(yRemainTimeSeconds);

                if (compareResult != 0)
                {
                    return compareResult;
                }

                return compareResult;
            });

            result = cooltimeDatas[0];
        }

        return result;
    }

    /// <summary>
    /// Action handed to freeAdsSet. It opens the connecting panel, which BuyItem closes when the ad
    /// reports back.
    /// </summary>
    private void ShowFreeAds()
    {
        Global.Manager.UI.Panel.ShowConnectingPanel();

        this.ShowAdsMobileDevice();
    }

    private void ShowAdsMobileDevice()
    {
        // BuyItem is the completion callback. When the Bgm option is on, battle audio is muted
        // while the ad plays, and BuyItem restores it.
        Global.Platform.Ads.Show(this.BuyItem, "rewardedVideo", "iron");

        if(GameOption.Bgm)
            Global.Manager.Battle.Now.Audio.volume = 0;
    }

    /// <summary>
    /// Reports SUCCESS directly, without showing an ad.
    /// </summary>
    private void ShowAdsUnityEditor()
    {
        this.BuyItem(App.Enum.ADS_RESULT.SUCCESS);
    }

    /// <summary>
    /// Only SUCCESS sends the open request for the held row. FAILED and SKIPPED show short messages
    /// and leave the cooldown unchanged. Any other result only closes the panel and restores the
    /// volume.
    /// </summary>
    private void BuyItem(App.Enum.ADS_RESULT result)
    {
        Global.Manager.UI.Panel.EndConnectingPanel();

        switch (result)
        {
            case App.Enum.ADS_RESULT.SUCCESS:
                // 아이템 구매처리.
                Core.Utils.Singleton<ApiTrans>.Inst.Push(new App.Net.OpenAdFreeBox.Req(this.freeAdsShopData.Index), this.OnOpenAdFreeBoxOpenRecv);
                break;

            case App.Enum.ADS_RESULT.FAILED:
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHORT_TIME_PANEL, Global.Manager.UI.Util.UIText("UI_ADSHOP_04"));
                break;

            case App.Enum.ADS_RESULT.SKIPPED:
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHORT_TIME_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_306"));
                break;
        }

        if (GameOption.Bgm)
            Global.Manager.Battle.Now.Audio.volume = 1;
    }

    private void OnOpenAdFreeBoxOpenRecv(string result, string reply, App.Net.ReqBase reqBase)
    {
        // Any result other than "success" is shown as a popup built from the UI text for that
        // result, and the cooldown state stays unchanged.
        if (result != "success")
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            return;
        }

        App.Net.OpenAdFreeBox.Ack ret = Core.Utils.NJson.Decode<App.Net.OpenAdFreeBox.Ack>(reply);

        // 보상 획득.
        if (ret.rewardList != null)
            Global.Box.Arms.ApplyRewardList(ret.rewardList);

        // 개봉식 출력.
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BOX_OPEN_PANEL, ret.rewardList, freeAdsShopData.BoxID);

        // 서버 시간으로 쿨타임 저장.
        Global.Data.User.SetAdFreeBoxOpenNum(this.freeAdsShopData.Index, ret.nowDate);

        // 다음 무료 개봉 가능 찬스를 설정함.
        this.freeAdsShopData = this.GetCurFreeAdsShopData();
        // The new row must be chosen before this call, because SetFreeAdsItem only looks up a row
        // when the held one is empty. Without the reassignment, it would keep the row that was
        // just opened.
        this.SetFreeAdsItem();
    }

    /// <summary>
    /// Counts coolTime down by frame time while it is non-negative and sends each value to
    /// freeAdsSet. On reaching zero it resets to the sentinel and calls SetFreeAdsItem, which reads
    /// the held row's stored date again and may start a new cooldown if that date is still ahead.
    /// </summary>
    private void UpdateFreeAdsCoolTime()
    {
        if (this.coolTime < 0)
        {
            return;
        }

        if (this.coolTime >= 0)
        {
            this.coolTime -= Time.deltaTime;
            this.freeAdsSet.RefreshCoolTime(this.coolTime);

            // 쿨타임 종료.
            if (this.coolTime <= 0)
            {
                this.coolTime = minusCoolTime;
                this.freeAdsState = App.Enum.FreeAdsShopItemState.ACTIVE;
                this.SetFreeAdsItem();
            }
        }
    }
}
