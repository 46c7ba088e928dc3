/*
 * Builds the character shop screen: a scrolling list of character shop items and a hot-deal panel.
 * The constructor caches child nodes, the wrap grid and the hot-deal group, then fills nowList
 * with a fixed first entry and every character table ID. Init creates one pooled item prefab per
 * list entry on first use, hooks the wrap's item callback and draws the hot deal as either on sale
 * or sold out. SetHotDealTTL updates the countdown label; once the TTL has passed it queues a
 * HotDealGet request, and the response stores the new deal, redraws it and updates the main and
 * hot-deal panels. RefrashItems redraws the pooled items and the hot deal, but only while the
 * screen is active.
 */
using App.UI;
using App.Net;
using Core.BigInt;
using Core.Utils;
using TBL;
using TBL.Data;
using App.Enum;
using UnityEngine;
using System.Collections.Generic;
using static Global;

public class CharShopList 
{
    /// <summary>
    /// Holds one character index; nowList keeps these in display order.
    /// </summary>
    private class Unit
    {
        public int charIdx;
        public Unit(int charIdx)
        {
            this.charIdx = charIdx;
        }
    }

    private GameObject gameObject;
    private Dictionary<string, UnityNode> nodes;
    private List<Unit> nowList;
    private List<GameObject> prefabPool;

    private GameObject goHotDeal = null;

    private EFUIWrapContent wrap;

    private UIAtlas wpAtlas;

    public CharShopList(GameObject parent)
    {
        gameObject = parent;

        // In the constructor nodes is still null, so this block runs on every construction and
        // sets both nodes and wrap.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
            wrap = nodes["GOItemGrid"].GameObject.GetComponent<EFUIWrapContent>();
        }

        prefabPool = new List<GameObject>();

        goHotDeal = parent.transform.Find("HotDealGrp").gameObject;
        // Filling nowList here means it is already non-null before Init or OnInitializeItem read
        // it.
        SetCharBoxList();
    }

    public void Init()
    {
        SetShopIcon();

        SetHotDealItem();
    }

    public void DisActive()
    {
        gameObject.SetActive(false);
    }

    public void OnActive()
    {
        gameObject.SetActive(true);
    }

    private void SetCharBoxList()
    {
        if (nowList == null)
        {
            nowList = new List<Unit>();
        }
        nowList.Clear();

        // The entry with index 999 goes in first, so it sits at position 0, ahead of the table
        // characters.
        nowList.Add(new Unit(999));

        // The enumerator is disposed by hand after the loop, because no foreach is used.
        var charDic = Table.Manager.Inst.Reader.Character.GetEnumerator();
        while (charDic.MoveNext())
        {
            var chardata = charDic.Current.Value;
            nowList.Add(new Unit(chardata.ID));
        }
        charDic.Dispose();
    }

    private void SetShopIcon()
    {
        // The list is rebuilt from the table on each Init, but prefabs are only created while the
        // pool is empty, so later calls reuse the existing objects.
        SetCharBoxList();

        if (prefabPool.Count < 1)
        {
            for (int i = 0; i < nowList.Count; ++i)
            {
                AllcateIcon(nowList[i].charIdx);
            }
        }

        wrap.onInitializeItem = OnInitializeItem;

        SortList();
    }

    void SortList()
    {
        // The wrap's index range is the list length. OnInitializeItem then hides any row whose
        // index falls outside nowList.
        wrap.SetMinMaxIndex(nowList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    /// <summary>
    /// Pool order matches nowList order, because Init loops over nowList when it calls this.
    /// </summary>
    private void AllcateIcon(int charIdx)
    {
        GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/CharShopItem");
        Global.Manager.UI.Util.SetChild(nodes["GOItemGrid"].GameObject, go);

        CharShopItem charItem = go.GetComponent<CharShopItem>();

        charItem.Init(charIdx);

        prefabPool.Add(go);
    }

    /// <summary>
    /// Example with 10 entries: realIndex -3 shows nowList[3], and realIndex 12 hides the row.
    /// </summary>
    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        //Show or hide items based on index
        if (nowList.Count > Mathf.Abs(realIndex))
        {
            CharShopItem charItem = go.GetComponent<CharShopItem>();
            
            // Abs maps a negative realIndex to its positive counterpart.
            int charIdx = nowList[Mathf.Abs(realIndex)].charIdx;
            charItem.Init(charIdx);
            go.name = charIdx.ToString();
            go.SetActive(true);
        }
        else
            go.SetActive(false);
    }

    // HOTDEAL
    public void SetHotDealItem()
    {
        // Example: with Count 3, Buy 2 shows the sale view and Buy 3 shows the sold-out view.
        App.Net.HotDeal hd = Global.Data.User.HotDeal;

        if (hd.Buy < hd.Count)
        {
            SetSaleHotDeal();
        }
        else
        {
            SetSoldOutHotDeal();
        }
    }

    void SetSaleHotDeal()
    {
        Transform saleGo = goHotDeal.transform.Find("SaleIcon");
        Transform soldoutGo = goHotDeal.transform.Find("SoldOutIcon");

        saleGo.gameObject.SetActive(true);
        soldoutGo.gameObject.SetActive(false);

        UILabel title = saleGo.Find("Title").GetComponent<UILabel>();
        UISprite hotDealBg = saleGo.Find("ItemGrp").Find("BoxIcon").GetComponent<UISprite>();
        UISprite hotDealShodow = saleGo.Find("ItemGrp").Find("Shodow").GetComponent<UISprite>();

        UILabel itemNameLabel = saleGo.Find("ItemDecsGrp").Find("ItemLabel").GetComponent<UILabel>();
        UILabel gradeLabel = saleGo.Find("ItemDecsGrp").Find("GradeLabel").GetComponent<UILabel>();
        UISprite gradeIcon = saleGo.Find("ItemDecsGrp").Find("Icon").GetComponent<UISprite>();

        GameObject buyBtn = saleGo.Find("BtnGrp").Find("BuyBtnGrp").gameObject;

        UILabel timer_title = saleGo.Find("timerGrp").Find("Title").GetComponent<UILabel>();

        int itemIdx = Global.Data.User.HotDeal.Weapon;
        CArms table = Table.Manager.Inst.Reader.Arms[itemIdx];

        title.text = Global.Manager.UI.Util.UIText("UI_ArmShop_006");

        // The atlas is reloaded, and the icon scale reset, only when no atlas is cached or when
        // the background sprite's object name differs from the weapon's atlas name. Otherwise the
        // cached atlas is reused.
        if (wpAtlas == null || (wpAtlas != null && hotDealBg.name != Table.Manager.Inst.Reader.Arms[itemIdx].AtlasName))
        {
            wpAtlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + table.AtlasName);

            hotDealBg.transform.localScale = new Vector3(table.InfoIconSize, table.InfoIconSize, 0);
            hotDealShodow.transform.localScale = new Vector3(table.InfoIconSize, table.InfoIconSize, 0);
        }
        hotDealBg.atlas = wpAtlas;
        hotDealShodow.atlas = wpAtlas;

        hotDealBg.spriteName = table.ArmIcon;
        hotDealShodow.spriteName = table.ArmIcon;

        itemNameLabel.text = table.Name;
        // GradeInfo for the weapon's grade supplies both the label text key and its colour.
        gradeLabel.text = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.GradeInfo[table.Grade].text);
        gradeLabel.color = Global.Manager.UI.Data.GradeInfo[table.Grade].gradeName;

        timer_title.text = Global.Manager.UI.Util.UIText("UI_ArmShop_007") + " :";
        gradeIcon.spriteName = WeaponUtil.GetGradeIconName(table.Grade);

        // Assigning onClick replaces the previous handler, so redrawing does not stack click
        // handlers.
        UIEventListener.Get(buyBtn).onClick = BuyHotDealClick;
    }

    void SetSoldOutHotDeal()
    {
        Transform saleGo = goHotDeal.transform.Find("SaleIcon");
        Transform soldoutGo = goHotDeal.transform.Find("SoldOutIcon");

        saleGo.gameObject.SetActive(false);
        soldoutGo.gameObject.SetActive(true);

        UILabel infoLabel = soldoutGo.Find("InfoGrp").Find("Label").GetComponent<UILabel>();
        UILabel title = soldoutGo.Find("TimerGrp").Find("Title").GetComponent<UILabel>();

        title.text = Global.Manager.UI.Util.UIText("UI_ArmShop_010");
        infoLabel.text = Global.Manager.UI.Util.UIText("UI_ArmShop_009");
    }
    
    /// <summary>
    /// Example: TTL 1000 and now 1005 gives -5, so a new deal is requested. Setting TTL to 0 stops
    /// the next call from queuing the request again before the response arrives.
    /// </summary>
    public void SetHotDealTTL()
    {
        App.Net.HotDeal hd = Global.Data.User.HotDeal;

        if (hd.TTL > 0 && hd.TTL - Global.Utils.Secs() <= 0)
        {
            hd.TTL = 0;
            ApiTrans.Inst.AddWaitQueue(new App.Net.HotDealGet.Req(), HotDealGetResp);
        }

        // The timer labels are still redrawn in the same call, using whatever TTL is stored at
        // that moment.
        if (hd.Buy < hd.Count)
        {
            SetSaleTTL();
        }
        else
        {
            SetSoldOutTTL();
        }
    }

    /// <summary>
    /// A failed result throws before the reply is decoded. On success the new deal is stored and
    /// redrawn, the main panel receives the new TTL if it is active, and an open hot-deal panel is
    /// closed.
    /// </summary>
    void HotDealGetResp(string result, string reply, App.Net.ReqBase req)
    {
        ApiTrans.Inst.IfErrorThrowException(result);

        var ack = Core.Utils.NJson.Decode<App.Net.HotDealGet.Ack>(reply);

        Global.Data.User.HotDeal.Set(ack.hotDeal);

        SetHotDealItem();

        if (Global.Manager.UI.Panel.IsActivePanel(App.Enum.UI_PANEL.MAIN_PANEL) != 0)
        {
            MainPanel panel = (MainPanel) Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.MAIN_PANEL];
            panel.SaveHotDealTTL(ack.hotDeal.TTL);
        }

        if (Global.Manager.UI.Panel.IsActivePanel(App.Enum.UI_PANEL.HOTDEAL_PANEL) != 0)
        {
            HotDealPanel hdp = (HotDealPanel)Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.HOTDEAL_PANEL];
            hdp.EndPanel();
        }
    }

    void SetSaleTTL()
    {
        Transform saleGo = goHotDeal.transform.Find("SaleIcon");
        UILabel ttlLabel = saleGo.Find("timerGrp").Find("Label").GetComponent<UILabel>();

        // Remaining time is TTL minus the current seconds. For example, TTL 5000 at time 4400
        // shows 600 seconds.
        long secs = (Global.Data.User.HotDeal.TTL - Global.Utils.Secs());
        ttlLabel.text = Global.Manager.UI.Util.ConvertSecToTimeString(secs, 1);
    }

    void SetSoldOutTTL()
    {
        Transform soldoutGo = goHotDeal.transform.Find("SoldOutIcon");
        UILabel ttlLabel = soldoutGo.Find("TimerGrp").Find("Label").GetComponent<UILabel>();

        long secs = (Global.Data.User.HotDeal.TTL - Global.Utils.Secs());
        ttlLabel.text = Global.Manager.UI.Util.ConvertSecToTimeString(secs, 1);
    }

    void BuyHotDealClick(UnityEngine.GameObject go)
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.HOTDEAL_PANEL);
    }

    public void RefrashItems()
    {
        // A hidden screen is skipped; its items are redrawn the next time this runs while it is
        // active.
        if (gameObject.activeSelf == false)
            return;

        for (int i = 0, max = prefabPool.Count; i < max; ++i)
        {
            var go = prefabPool[i];
            CharShopItem shopItem = go.GetComponent<CharShopItem>();
            // Each pooled item redraws from the index it was last given, either at creation or in
            // OnInitializeItem.
            shopItem.SetData();
        }

        SetHotDealItem();
    }
}
