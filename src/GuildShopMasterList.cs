/*
 * Builds the scrolling list of master shop items. It collects the ArmsShop table entries with
 * ShopType 4, sorts them by their Sort value and feeds them to a wrap-content grid that recycles a
 * small pool of item objects. Init gathers the data, creates the pooled objects on the first call,
 * hooks the wrap's item callback and sets the scroll range. RefreshMastShopList later asks every
 * pooled item to redraw itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Core.Utils;
using Table;
using TBL.Data;

public class GuildShopMasterList
{
    private GameObject parent;

    Dictionary<string, App.UI.UnityNode> nodes;
    private List<GameObject> prefabPool;

    EFUIWrapContent wrap;
    List<CArmsShop> masterShopItems;

    public GuildShopGrp guildShopGrp;

    /// <summary>
    /// Pool size: the grid never holds more than four item objects, which the wrap content reuses
    /// while scrolling.
    /// </summary>
    const int scrollMaxItem = 4;

    public GuildShopMasterList(GameObject parent)
    {
        this.parent = parent;
    }

    public void Init(GuildShopGrp guildShopGrp)
    {
        this.guildShopGrp = guildShopGrp;

        // nodes, the pool and the wrap are built once; later Init calls reuse them.
        if(nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
            prefabPool = new List<GameObject>();
            wrap = nodes["GOMasterItemGrid"].GameObject.GetComponent<EFUIWrapContent>();
        }
        
        SetMasterShopList();
        SetListItem();
        wrap.onInitializeItem = OnInitializeItem;
        MasterShopSortList();
    }

    public void SetAsset()
    {
        guildShopGrp.SetAsset();
    }

    void SetMasterShopList()
    {
        if (masterShopItems == null)
            masterShopItems = new List<CArmsShop>();
        // Cleared and refilled on every Init so table entries are never added twice.
        masterShopItems.Clear();

        foreach (var item in Singleton<Table.Manager>.Inst.Reader.ArmsShop)
        {
            var shopData = item.Value;
            if (shopData.ShopType != 4)
                continue;

            masterShopItems.Add(shopData);
        }

        masterShopItems.Sort((CArmsShop x, CArmsShop y) =>
        {
            // Ascending by Sort, so an entry with Sort 3 comes before one with Sort 5.
            return x.Sort - y.Sort;
        });
    }

    void SetListItem()
    {
        // Items are created only while the pool is empty. With 10 entries, 4 objects are made;
        // with 2 entries, only 2.
        if (prefabPool.Count < 1)
        {
            var maxcount = masterShopItems.Count <= scrollMaxItem ? masterShopItems.Count : scrollMaxItem;
            for (int i = 0; i < maxcount; i++)
            {
                MasterListAllocate(masterShopItems[i]);
            }
        }
    }

    private void MasterListAllocate(CArmsShop item)
    {
        var pan = Global.Manager.Resource.LoadUiResource("UI/Guild/MasterShopItem", true);
        Global.Manager.UI.Util.SetChild(nodes["GOMasterItemGrid"].GameObject, pan, -1);
        // An entry with a null ByteBuffer gets an inactive object, which still joins the pool.
        if (item.ByteBuffer != null)
        {
            GuildMasterShopItem itc = pan.GetComponent<GuildMasterShopItem>();
            itc.Init(item, this);
            pan.SetActive(true);
        }
        else
        {
            pan.SetActive(false);
        }
        prefabPool.Add(pan);
    }

    void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // realIndex may be negative, and its absolute value picks the entry; for example, -2 shows
        // entry 2. Indices past the end hide the object.
        if (masterShopItems.Count > Mathf.Abs(realIndex))
        {
            var item = masterShopItems[Mathf.Abs(realIndex)];
            GuildMasterShopItem itc = go.GetComponent<GuildMasterShopItem>();
            itc.Init(item, this);
            go.name = item.Index.ToString();
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    private void MasterShopSortList()
    {
        // Limits scrolling to the entry count before the wrap re-lays out the pooled objects.
        wrap.SetMinMaxIndex(masterShopItems.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    public void RefreshMastShopList()
    {
        for (int i = 0; i < prefabPool.Count; ++i)
        {
            GameObject go = prefabPool[i];
            GuildMasterShopItem itc = go.GetComponent<GuildMasterShopItem>();
            itc.RefreshItem();
        }
    }
}
