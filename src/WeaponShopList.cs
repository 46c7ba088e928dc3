/*
 * Drives the weapon shop tab: a recycled scrolling list of weapon shop entries and a single hot
 * deal card with a countdown. The constructor finds the widgets and builds the filtered, sorted
 * entry list. Init then creates the entry widgets once, hooks the wrap content so reused widgets
 * are refilled from that list, and draws the hot deal. SetHotDealTTL updates the countdown; once
 * the deal expires it requests a fresh hot deal from the server, and the response redraws the
 * card. RefrashItems redraws every pooled entry and the hot deal from current user data.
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

public class WeaponShopList {
    GameObject parent;

    Transform panel;
    GameObject grid;
    EFUIWrapContent wrap;
    /// <summary>
    /// Shop rows currently shown, in ascending Sort order, indexed by the wrap content's real
    /// index.
    /// </summary>
    List<CArmsShop> nowWpShopList;
    /// <summary>
    /// Entry widgets created by AllcateIcon; the pool is filled only while it is empty.
    /// </summary>
    List<GameObject> prefabPool;
    GameObject goHotDeal = null;
    /// <summary>
    /// Atlas last loaded for the hot deal weapon, kept between redraws so it is fetched again only
    /// when the check in SetSaleHotDeal asks for it.
    /// </summary>
    UIAtlas wpAtlas = null;

    public WeaponShopList(GameObject parent) {
        this.parent = parent;
        panel = parent.transform.Find("WeaponListGrp").Find("ItemGrp").Find("ItemList");
        grid = panel.Find("ItemGrid").gameObject;
        wrap = grid.GetComponent<EFUIWrapContent>();
        goHotDeal = parent.transform.Find("HotDealGrp").gameObject;

        nowWpShopList = new List<CArmsShop>();
        prefabPool = new List<GameObject>();

        SetWeaponBoxList();
    }

    public void Init() {
        SetShopIcon();
        SetHotDealItem();
    }

    public void DisActive() {
        parent.SetActive(false);
    }

    public void OnActive() {
        parent.SetActive(true);
    }

    void SetWeaponBoxList() {
        // Clearing first lets the list be rebuilt on each SetShopIcon call without duplicates.
        this.nowWpShopList.Clear();
        foreach (KeyValuePair<int, CArmsShop> data in Singleton<Table.Manager>.Inst.Reader.ArmsShop) {
            CArmsShop shopData = data.Value;

            // Only rows with ShopType 0 and CharCondition 0 pass these two checks and are added.
            if (shopData.ShopType != 0)
                continue;

            if (shopData.CharCondition != 0)
                continue;

            if (shopData.CharCondition == 0 || //캐릭터가 필요 없는 제품일때
                Manager.UI.Data.Unit[shopData.CharCondition].isHave) //혹은 캐릭터를 보유중일때
                this.nowWpShopList.Add(shopData);
        }

        // Subtracting Sort values orders rows ascending; Sort 5 comes before Sort 8 because 5 - 8
        // is negative.
        this.nowWpShopList.Sort(delegate (CArmsShop x, CArmsShop y)
        {
            return x.Sort - y.Sort;
        });
    }

    void SetShopIcon() {
        SetWeaponBoxList();

        // Widgets are created only on the first call, one per row present at that time. Later
        // calls reuse them through the wrap content.
        if (prefabPool.Count < 1) {
            for (int i = 0; i < this.nowWpShopList.Count; i++) {
                AllcateIcon(this.nowWpShopList[i]);
            }
        }

        wrap.onInitializeItem = new EFUIWrapContent.OnInitializeItem(OnInitializeItem);

        SortList();
    }

    void SortList() {
        // Sets the wrap content's index range to the row count before resetting clipping and
        // re-sorting the visible widgets by scroll position.
        wrap.SetMinMaxIndex(nowWpShopList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    void AllcateIcon(CArmsShop item) {
        GameObject prefab = Manager.Resource.LoadUiResource("UI/Shop/WeaponShopItem");
        Manager.UI.Util.SetChild(grid, prefab);

        WeaponShopItem script = prefab.GetComponent<WeaponShopItem>();
        script.Init(item);

        this.prefabPool.Add(prefab);
    }

    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
        // realIndex may be negative, so its absolute value picks the row. With 5 rows, -3 shows
        // row 3 and -7 hides the widget.
        if (nowWpShopList.Count > Mathf.Abs(realIndex)) {

            WeaponShopItem script = go.GetComponent<WeaponShopItem>();
            CArmsShop boxInfo = nowWpShopList[Mathf.Abs(realIndex)];

            script.Init(boxInfo);
            // Naming the widget by box ID shows which row a recycled widget currently holds.
            go.name = boxInfo.BoxID.ToString();

            go.SetActive(true);
        }
        else {
            go.SetActive(false);
        }
    }

    public void SetHotDealItem() {
        App.Net.HotDeal hotDeal = Data.User.HotDeal;

        // The deal is on sale while fewer have been bought than its count. Count 1 with Buy 0
        // shows the sale card; Buy 1 switches to sold out.
        if (hotDeal.Buy < hotDeal.Count) {
            SetSaleHotDeal();
        }
        else {
            SetSoldOutHotDeal();
        }
    }

    void SetSaleHotDeal() {
        Transform saleIcon = goHotDeal.transform.Find("SaleIcon");
        Transform soldOutIcon = goHotDeal.transform.Find("SoldOutIcon");

        saleIcon.gameObject.SetActive(true);
        soldOutIcon.gameObject.SetActive(false);

        UILabel saleTitle = saleIcon.Find("Title").GetComponent<UILabel>();

        UISprite boxIcon = (UISprite)saleIcon.Find("ItemGrp").Find("BoxIcon").GetComponent<UISprite>();
		UISprite boxIconShodow = (UISprite)saleIcon.Find("ItemGrp").Find("Shodow").GetComponent<UISprite>();

        UILabel itemLabel = saleIcon.Find("ItemDecsGrp").Find("ItemLabel").GetComponent<UILabel>();
        UILabel gradeLabel = saleIcon.Find("ItemDecsGrp").Find("GradeLabel").GetComponent<UILabel>();
        UISprite gradeIcon = saleIcon.Find("ItemDecsGrp").Find("Icon").GetComponent<UISprite>();

        GameObject buyBtnGrp = saleIcon.Find("BtnGrp").Find("BuyBtnGrp").gameObject;

        UILabel timer = saleIcon.Find("timerGrp").Find("Title").GetComponent<UILabel>();

        int actualIdx = Data.User.HotDeal.Weapon;
        CArms info = Singleton<Table.Manager>.Inst.Reader.Arms[actualIdx];

        saleTitle.text =  Manager.UI.Util.UIText("UI_ArmShop_006");
		// The atlas and icon scale are reloaded when no atlas is cached yet or when the icon's
		// name differs from the weapon's atlas name; otherwise the cached atlas is reused.
		if (this.wpAtlas == null || (this.wpAtlas != null && boxIcon.name != Singleton<Table.Manager>.Inst.Reader.Arms[actualIdx].AtlasName)) {
            this.wpAtlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + info.AtlasName);
			boxIcon.transform.localScale = new Vector3(info.InfoIconSize, info.InfoIconSize, 0f);
			boxIconShodow.transform.localScale = new Vector3(info.InfoIconSize, info.InfoIconSize, 0f);
        }
        boxIcon.atlas = this.wpAtlas;
        boxIconShodow.atlas = this.wpAtlas;

        boxIcon.spriteName = info.ArmIcon;
        boxIconShodow.spriteName = info.ArmIcon;

        itemLabel.text = info.Name;
        // Grade text and color both come from the GradeInfo entry for the weapon's grade.
        gradeLabel.text = Manager.UI.Util.UIText(Manager.UI.Data.GradeInfo[info.Grade].text);
        gradeLabel.color = Manager.UI.Data.GradeInfo[info.Grade].gradeName;
        timer.text = Manager.UI.Util.UIText("UI_ArmShop_007") + " :";
        gradeIcon.spriteName = WeaponUtil.GetGradeIconName(info.Grade);

        UIEventListener.Get(buyBtnGrp).onClick = this.BuyHotDealClick;
    }

    void SetSoldOutHotDeal() {
        Transform saleIcon = goHotDeal.transform.Find("SaleIcon");
        Transform soldOutIcon = goHotDeal.transform.Find("SoldOutIcon");

        saleIcon.gameObject.SetActive(false);
        soldOutIcon.gameObject.SetActive(true);

        UILabel label = soldOutIcon.Find("InfoGrp").Find("Label").GetComponent<UILabel>();
        UILabel timer = soldOutIcon.Find("TimerGrp").Find("Title").GetComponent<UILabel>();

        timer.text = Manager.UI.Util.UIText("UI_ArmShop_010");
        label.text = Manager.UI.Util.UIText("UI_ArmShop_009");
    }

    public void SetHotDealTTL() {
        App.Net.HotDeal hotDeal = Data.User.HotDeal;
        // TTL is an absolute time in seconds, compared with the current time. Setting it to 0 on
        // expiry means this branch runs once per deal, so only one refresh request is queued.
        if (hotDeal.TTL > 0 && hotDeal.TTL - Global.Utils.Secs() <= 0) {
            hotDeal.TTL = 0;
            Singleton<ApiTrans>.Inst.AddWaitQueue(new HotDealGet.Req(), this.HotDealGetResp);

            if (Manager.UI.Panel.IsPanelEnabled(Enum.UI_PANEL.HOTDEAL_PANEL) == true)
            {
                HotDealPanel panel = (HotDealPanel)Manager.UI.Panel.Control[Enum.UI_PANEL.HOTDEAL_PANEL];

                // An open hot deal panel is closed because the deal it shows has expired.
                panel.EndPanel();
            }
        }


        // The countdown is drawn on whichever card, sale or sold out, is currently showing.
        if (hotDeal.Buy < hotDeal.Count) {
            SetSaleTTL();
        }
        else {
            SetSoldOutTTL();
        }
    }

    void HotDealGetResp(string result, string reply, ReqBase req) {
        // An error result throws before the reply is decoded, so user data and the card stay
        // unchanged.
        Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
        HotDealGet.Ack data = Core.Utils.NJson.Decode<HotDealGet.Ack>(reply);
        Data.User.HotDeal.Set(data.hotDeal);

        SetHotDealItem();
    }

    void SetSaleTTL() {
        Transform saleIcon = goHotDeal.transform.Find("SaleIcon");

        UILabel timer = saleIcon.Find("timerGrp").Find("Label").GetComponent<UILabel>();

        // Remaining seconds; for example, TTL 1000 at time 940 leaves 60.
        long ttl = Data.User.HotDeal.TTL - Global.Utils.Secs();
        timer.text = Manager.UI.Util.ConvertSecToTimeString(ttl, 1);
    }

    void SetSoldOutTTL() {
        Transform soldOutIcon = goHotDeal.transform.Find("SoldOutIcon");

        UILabel timer = soldOutIcon.Find("TimerGrp").Find("Label").GetComponent<UILabel>();

        long ttl = Data.User.HotDeal.TTL - Global.Utils.Secs();
        timer.text = Manager.UI.Util.ConvertSecToTimeString(ttl, 1);
    }

    void BuyHotDealClick(GameObject go) {
        Manager.UI.Panel.ShowPanel(Enum.UI_PANEL.HOTDEAL_PANEL);
    }

    /// <summary>
    /// Redraws each pooled widget from its stored box, so button states follow the current balance
    /// and buy counts.
    /// </summary>
    public void RefrashItems() {
        int itemCount = this.prefabPool.Count;

        for (int i = 0; i < itemCount; i++) {
            WeaponShopItem script = this.prefabPool[i].GetComponent<WeaponShopItem>();
            script.SetData();
        }

        SetHotDealItem();
    }
}
