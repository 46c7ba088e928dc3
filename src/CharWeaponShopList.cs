/*
 * Builds the scrollable shop list for one character, or a general box list, from the arms-shop and
 * billing tables plus the user's data. Init stores the character index, and SetData picks the list
 * type, wires the close button, updates the header tab and the character selector, then SetList
 * fills nowCharWeaponShops. That list is the shared state: the wrap content's OnInitializeItem
 * callback reads it by scroll index to bind recycled item objects, and SortList sets the scroll
 * bounds from its count. Five item objects are created on the first fill and reused after that.
 * Each item calls back after a purchase to rebuild either everything or just the list.
 */
using App.Enum;
using App.UI;
using Core.Utils;
using System;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

/// <summary>
/// One list entry. For CashPackage, idx holds a billing ProductID; for the other types it holds an
/// arms-shop Index.
/// </summary>
public class CharWeaponItemInfo
{
    public enum CharWeaponType { ArmBox, CashPackage, PvPPackage, Char_PvPCoin, Char_ArmBox }
    public CharWeaponType type;
    public int idx;

    public CharWeaponItemInfo(CharWeaponType type, int idx)
    {
        this.type = type;
        this.idx = idx;
    }
}

public class CharWeaponShopList
{
    /// <summary>
    /// Chosen in SetData, it decides which builder SetList runs and what SetEmpty shows.
    /// </summary>
    public enum ListType { Char, CharWeapon, Box }

    /// <summary>
    /// Keyed by child object name and filled once in the constructor. Every lookup in this class
    /// expects the named child to exist; a missing name throws KeyNotFoundException.
    /// </summary>
    Dictionary<string, UnityNode> nodes;
    GameObject parent;

    ListType listType;

    List<CharWeaponItemInfo> nowCharWeaponShops;
    int nowCharIdx;

    /// <summary>
    /// Filled by AllcateIcon only while it is empty, so it holds the five objects from the first
    /// SetList.
    /// </summary>
    List<GameObject> prefabPool;
    EFUIWrapContent wrap;
    CharIcon charList;

    const string bigIconAtlas = "Atlas/Common/Big Icon";

    /// <summary>
    /// Created on first use, then cleared and refilled by SetCashShopList on each rebuild rather
    /// than replaced.
    /// </summary>
    public List<BillingItem> nowBillingList;
    List<CArmsShop> nowWpShopList;
    static Comparison<BillingItem> asr;
    static Comparison<CArmsShop> ass;


    /// <summary>
    /// The parent must contain children named GOShopItemGrid and GOCharSelecter, because both are
    /// read here before anything else runs.
    /// </summary>
    public CharWeaponShopList(GameObject parent)
    {
        this.parent = parent;
        nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
        nowCharWeaponShops = new List<CharWeaponItemInfo>();
        prefabPool = new List<GameObject>();
        wrap = nodes["GOShopItemGrid"].GameObject.GetComponent<EFUIWrapContent>();
        charList = new CharIcon(nodes["GOCharSelecter"].GameObject, true);
    }

    public int GetNowCharIdx()
    {
        return nowCharIdx;
    }

    /// <summary>
    /// Entry point that sets the character and runs the full rebuild; the list stays empty until
    /// this or a character click runs.
    /// </summary>
    public void Init(int idx)
    {
        nowCharIdx = idx;
        SetData();
    }
    private void SetData()
    {
        // The value 999 always selects the box list. A unit the user owns gets its weapon list,
        // and an index that is unknown or not owned gets the character purchase list.
        if (nowCharIdx == 999)
        {
            listType = ListType.Box;
        }
        else if (Global.Manager.UI.Data.Unit.ContainsKey(nowCharIdx) == true && Global.Manager.UI.Data.Unit[nowCharIdx].isHave == true)
        {
            listType = ListType.CharWeapon;
        }
        else
        {
            listType = ListType.Char;
        }

        // SetList runs last because SetEmpty and the refresh actions read listType and the header
        // state set before it.
        SetEvent();
        SetCharTab();
        SetCharList();
        SetList();
    }

    private void SetEvent()
    {
        // Clearing first keeps repeated SetData calls from stacking several close handlers on the
        // same button.
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
    }

    /// <summary>
    /// Rebuilds only the list, keeping the header and selector, and does nothing while the panel is
    /// hidden.
    /// </summary>
    public void RefrashItems()
    {
        if (parent.activeSelf == false) return;
        SetList();
    }

    public void DisActive()
    {
        parent.SetActive(false);
    }

    public void OnActive()
    {
        parent.SetActive(true);
    }

    public void SetCharTab()
    {
        // Indices missing from the Character table, such as 999, show the box icon and a fixed
        // text key instead of a character.
        if (!Singleton<Table.Manager>.Inst.Reader.Character.ContainsKey(nowCharIdx))
        {
            nodes["SPCharIcon"].GameObject.SetActive(false);
            nodes["SPBoxIcon"].GameObject.SetActive(true);
            nodes["LBNameLabel"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_292");
        }
        else
        {
            nodes["SPCharIcon"].GameObject.SetActive(true);
            nodes["SPBoxIcon"].GameObject.SetActive(false);

            CCharacter cCharacter = Singleton<Table.Manager>.Inst.Reader.Character[nowCharIdx];
            nodes["SPCharIcon"].Sprite.spriteName = cCharacter.CharacterIcon;
            nodes["LBNameLabel"].Label.text = cCharacter.Name;
        }
    }

    private void SetList()
    {
        switch (listType)
        {
            case ListType.Char:
                SetCharBuyList();
                break;

            case ListType.CharWeapon:
                SetCharWeaponList();
                break;


            case ListType.Box:
                SetBoxList();
                break;
        }
        SetEmpty();

        // On the first fill, five objects are created, and slots past the list length get null
        // info. For example, with 3 entries, slots 0 to 2 get entries and slots 3 and 4 get null.
        // Later fills with any count reuse these five through OnInitializeItem.
        if (prefabPool.Count < 1)
        {
            for (int i = 0; i < 5; i++)
            {
                if (nowCharWeaponShops.Count <= i)
                {
                    AllcateIcon(null);
                }
                else
                {
                    AllcateIcon(nowCharWeaponShops[i]);
                }
            }
        }

        // The callback is assigned again on every fill, and SortList then applies the new count.
        wrap.onInitializeItem = OnInitializeItem;
        SortList();
    }

    /// <summary>
    /// Both placeholders are hidden first and shown again only when the list is empty. For the Char
    /// type, it indexes the Unit and Character tables directly with nowCharIdx, so the character
    /// must exist in both.
    /// </summary>
    private void SetEmpty()
    {
        nodes["GOCharCondition"].GameObject.SetActive(false);
        nodes["GOEmpty"].GameObject.SetActive(false);
        if (nowCharWeaponShops.Count > 0) return;

        if (listType == ListType.Char)
        {
            nodes["GOCharCondition"].GameObject.SetActive(true);

            string script = Global.Manager.UI.Data.Unit[nowCharIdx].Desc.UI_Dialogue3;
            App.UI.Unit unit = Global.Manager.UI.Data.Unit[nowCharIdx];
            string condition = unit.Desc.UI_SaleCondition;

            CCharacter cCharacter = Singleton<Table.Manager>.Inst.Reader.Character[nowCharIdx];

            nodes["LBCharScript"].Label.text = script;
            nodes["LBCondition"].Label.text = condition;
            nodes["GOCharIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(bigIconAtlas);
            nodes["GOCharIcon"].Sprite.spriteName = cCharacter.SaleImg;
        }
        else
        {
            nodes["GOEmpty"].GameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The refresh action rebuilds everything through SetData for the Char type, so the list type
    /// is recomputed, for example switching to CharWeapon once the unit is owned. Other types
    /// refresh only the list.
    /// </summary>
    private void AllcateIcon(CharWeaponItemInfo itemInfo)
    {
        GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/CharWeaponShopItem");
        Global.Manager.UI.Util.SetChild(nodes["GOShopItemGrid"].GameObject, go);
        CharWeaponShopItem shopItem = go.GetComponent<CharWeaponShopItem>();

        Action refreshAction = () => { if (listType == ListType.Char) SetData(); else RefrashItems(); };
        shopItem.SetRefreshAction(refreshAction);

        shopItem.Init(itemInfo);
        prefabPool.Add(go);
    }

    /// <summary>
    /// realIndex can be negative, so its absolute value is used. For example, realIndex -2 with 5
    /// entries binds entry 2. Indices at or past the count hide the object. The object name is set
    /// to the entry's idx.
    /// </summary>
    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (nowCharWeaponShops.Count > Mathf.Abs(realIndex))
        {
            CharWeaponItemInfo item = nowCharWeaponShops[Mathf.Abs(realIndex)];
            CharWeaponShopItem shopItem = go.GetComponent<CharWeaponShopItem>();

            shopItem.Init(item);
            go.name = item.idx.ToString();
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    void SortList()
    {
        // The scroll range comes from the list count. Clipping is reset before reordering so
        // recycled items are laid out against the new bounds.
        wrap.SetMinMaxIndex(nowCharWeaponShops.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    /// <summary>
    /// Keeps arms-shop rows with ShopType 0 or 1 (1 only when the user has a nonzero PvP league)
    /// and Type 2, whose box exists and whose first box's ClassType(0) equals this character. For a
    /// character with IsSale 1, the user also needs at least the unit's reborn and stage
    /// thresholds. For example, with thresholds 2 and 50, a user at reborn 3 and stage 40 is
    /// excluded.
    /// </summary>
    private void SetCharBuyList()
    {
        nowCharWeaponShops.Clear();
        foreach (var aShop in Singleton<Table.Manager>.Inst.Reader.ArmsShop)
        {
            CArmsShop cArmsShop = aShop.Value;
            if (cArmsShop.ShopType != 0 && cArmsShop.ShopType != 1) continue;
            if (cArmsShop.ShopType == 1 && (Global.Data.User.PvP == null || Global.Data.User.PvP.league == 0)) continue;

            if (cArmsShop.Type != 2) continue;
            
            if (!Singleton<Table.Manager>.Inst.GenData.ArmBox.ContainsKey(cArmsShop.BoxID)) continue;


            // Only the first box entry for this BoxID is checked against the character.
            CArmsBox cArmsBox = Singleton<Table.Manager>.Inst.GenData.ArmBox.GetBox(cArmsShop.BoxID)[0];


            if (cArmsBox.ClassType(0) != nowCharIdx) continue;
            if (!Singleton<Table.Manager>.Inst.Reader.Character.ContainsKey(nowCharIdx)) continue;
            if (Singleton<Table.Manager>.Inst.Reader.Character[nowCharIdx].IsSale == 1)
            {
                bool isSaleCondition = false;

                if(Global.Data.User.ScenarioReborn.count >= Global.Manager.UI.Data.Unit[nowCharIdx].Desc.SaleCondition_Reborn &&
                    Global.Data.User.ScenarioMaxLv >= Global.Manager.UI.Data.Unit[nowCharIdx].Desc.SaleCondition_Stage)
                {
                    isSaleCondition = true;
                }
                
                if (!isSaleCondition) continue;
            }
            
            CharWeaponItemInfo item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.Char_ArmBox, cArmsShop.Index);
            nowCharWeaponShops.Add(item);
        }

        // Cash packages are appended after the arms-shop rows, so they follow them in the list.
        SetCashShopList();
        for (int i = 0; i < nowBillingList.Count; i++)
        {
            CharWeaponItemInfo item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.CashPackage, nowBillingList[i].item.ProductID);
            nowCharWeaponShops.Add(item);
        }
    }

    /// <summary>
    /// Cash packages come first, then this character's weapon boxes in their Sort order.
    /// </summary>
    private void SetCharWeaponList()
    {
        nowCharWeaponShops.Clear();
        SetCashShopList();

        for (int i = 0; i < nowBillingList.Count; i++)
        {
            CharWeaponItemInfo item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.CashPackage, nowBillingList[i].item.ProductID);
            nowCharWeaponShops.Add(item);
        }

        SetWeaponBoxList();

        for (int i = 0; i < nowWpShopList.Count; i++)
        {
            CharWeaponItemInfo item;

            // ShopType 1 maps to PvPPackage; 0 and any other value map to ArmBox.
            if (nowWpShopList[i].ShopType == 0)
            {
                item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.ArmBox, nowWpShopList[i].Index);
            }
            else if (nowWpShopList[i].ShopType == 1)
            {
                item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.PvPPackage, nowWpShopList[i].Index);
            }
            else
            {
                item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.ArmBox, nowWpShopList[i].Index);
            }

            nowCharWeaponShops.Add(item);
        }
    }

    /// <summary>
    /// Same mapping as the weapon list, but with no cash packages.
    /// </summary>
    private void SetBoxList()
    {
        nowCharWeaponShops.Clear();
        SetWeaponBoxList();

        for (int i = 0; i < nowWpShopList.Count; i++)
        {
            CharWeaponItemInfo item;

            if (nowWpShopList[i].ShopType == 0)
            {
                item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.ArmBox, nowWpShopList[i].Index);
            }
            else if (nowWpShopList[i].ShopType == 1)
            {
                item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.PvPPackage, nowWpShopList[i].Index);
            }
            else
            {
                item = new CharWeaponItemInfo(CharWeaponItemInfo.CharWeaponType.ArmBox, nowWpShopList[i].Index);
            }

            nowCharWeaponShops.Add(item);
        }
    }

    private void SetCashShopList()
    {
        if (nowBillingList == null)
        {
            nowBillingList = new List<BillingItem>();
        }

        nowBillingList.Clear();
        // IAPInfo.SetData runs before the table scans. The combined non-series and series entries
        // are then sorted ascending by Sorting. List.Sort is not stable, so entries with equal
        // Sorting values have no fixed order.
        Global.Manager.UI.Data.IAPInfo.SetData();

        nowBillingList.AddRange(GetNoneSerise());
        nowBillingList.AddRange(GetSerise());

        nowBillingList.Sort(
            (BillingItem x, BillingItem y) =>
            {
                return x.item.Sorting.CompareTo(y.item.Sorting);
            }
        );
    }

    /// <summary>
    /// Keeps billing rows tied to this character through ConditionNoneChar or ConditionChar. Tabs 1
    /// and 3 and any row with a positive SeriesID are excluded. A row must also pass the period,
    /// condition and purchase-history checks.
    /// </summary>
    private List<BillingItem> GetNoneSerise()
    {
        List<BillingItem> result = new List<BillingItem>();

        foreach (var billing in Singleton<Table.Manager>.Inst.Reader.Billing)
        {
            CBilling cBilling = billing.Value;

            if (cBilling.ConditionNoneChar != nowCharIdx && cBilling.ConditionChar != nowCharIdx) continue;
            if (cBilling.Tab == 1) continue;
            if (cBilling.Tab == 3) continue;
            if (cBilling.SeriesID > 0) continue;
            if (!Global.Manager.UI.Util.CheckSalePeriod(cBilling)) continue;
            if (!Global.Manager.UI.Util.CheckSaleCondition(cBilling)) continue;
            if (!Global.Manager.UI.Util.CheckHistoryBuy(cBilling)) continue;

            result.Add(new BillingItem(cBilling));
        }

        return result;
    }

    /// <summary>
    /// Each series is accepted or skipped by its first entry's Tab and preceding-purchase check.
    /// Members are then filtered one by one, including the union check, so several members of one
    /// series can be added.
    /// </summary>
    private List<BillingItem> GetSerise()
    {
        List<BillingItem> result = new List<BillingItem>();

        foreach (var billing in Singleton<Table.Manager>.Inst.GenData.BillingSeries)
        {
            CBilling cBilling = billing.Value[0];

            if (cBilling.Tab == 1) continue;
            if (!Global.Manager.UI.Util.CheckPrecedBuy(cBilling)) continue;

            for (int i = 0, cnt = billing.Value.Count; i < cnt; i++)
            {
                CBilling child = billing.Value[i];
                if (child.ConditionNoneChar != nowCharIdx && child.ConditionChar != nowCharIdx) continue;
                if (!Global.Manager.UI.Util.CheckSalePeriod(child)) continue;
                if (!Global.Manager.UI.Util.CheckSaleCondition(child)) continue;
                if (!Global.Manager.UI.Util.CheckHistoryBuy(child)) continue;
                if (!Global.Manager.UI.Util.CheckUnionBuy(child)) continue;

                result.Add(new BillingItem(child));
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the same ShopType and PvP filter as SetCharBuyList. Box mode keeps only rows with
    /// CharCondition 0 and Type other than 2; other modes keep rows whose CharCondition equals this
    /// character.
    /// </summary>
    private void SetWeaponBoxList()
    {
        if (nowWpShopList == null)
        {
            nowWpShopList = new List<CArmsShop>();
        }

        nowWpShopList.Clear();
        foreach (var aShop in Singleton<Table.Manager>.Inst.Reader.ArmsShop)
        {
            CArmsShop cArmsShop = aShop.Value;
            if (cArmsShop.ShopType != 0 && cArmsShop.ShopType != 1) continue;
            if (cArmsShop.ShopType == 1 && (Global.Data.User.PvP == null || Global.Data.User.PvP.league == 0)) continue;

            if (listType == ListType.Box)
            {
                if (cArmsShop.CharCondition != 0) continue;
                if (cArmsShop.Type == 2) continue;
            }
            else if(cArmsShop.CharCondition != nowCharIdx) continue;


            // Rows tied to a character are added only if the Unit data shows it owned. That entry
            // is indexed directly, so it must exist.
            if (cArmsShop.CharCondition == 0 || Global.Manager.UI.Data.Unit[cArmsShop.CharCondition].isHave == true)
            {
                nowWpShopList.Add(cArmsShop);
            }
        }

        nowWpShopList.Sort((CArmsShop x, CArmsShop y) =>
        {
            // Orders by Sort ascending; for example, Sort 3 against 7 gives -4, so 3 comes first.
            return x.Sort - y.Sort;
        });

    }

    private void SetCharList()
    {
        Action<int> charListClickAction = (int idx) => OnClickCharListItem(idx);
        // Clicks are routed to OnClickCharListItem, and the current character is highlighted
        // before the icons redraw.
        charList.SetListItemClickAction(charListClickAction);

        charList.SelectIcon(nowCharIdx);
        charList.RefrashIcon();
    }

    private void OnClickCharListItem(int charIdx)
    {
        // Clicking the character already shown does nothing; any other choice reruns the full
        // SetData rebuild.
        if (nowCharIdx == charIdx) return;
        nowCharIdx = charIdx;

        charList.SelectIcon(nowCharIdx);
        SetData();
    }

    private void OnClickCloseBtn()
    {
        // Closing loads the main shop panel and switches it to its weapon shop view.
        GameObject shopPanel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SHOP_PANEL);
        shopPanel.GetComponent<ShopPanel>().ShowWeaponShop();
    }
}
