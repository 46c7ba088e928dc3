/*
 * Lists ArmsShop table rows whose ShopType is 5, ordered by their Sort value, in a wrap-content
 * list of BonusShopItem rows. Init and Refresh do the same work: they rebuild the filtered list,
 * attach OnInitializeItem to the wrap and pass it the item count. The six row objects are created
 * only on the first call. OnInitializeItem then fills each row with the entry at the absolute real
 * index, or hides the row past the end.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Table;
using TBL;
using TBL.Data;
using static App.Net.Guild;

public class GuildShopGiftList : MonoBehaviour
{
    [SerializeField]
    private EFUIWrapContent wrap;
    /// <summary>
    /// Null until the first SetList; once set, later refreshes skip creating rows.
    /// </summary>
    private List<GameObject> itemList;
    private List<CArmsShop> shopItems;

    public void Init()
    {
        SetData();
    }

    public void Refresh()
    {
        SetData();
    }

    private void SetData()
    {
        SetList();

        wrap.onInitializeItem = OnInitializeItem;

        SortList();
    }

    private void SetList()
    {
        SetShopItemList();

        if (itemList == null)
        {
            itemList = new List<GameObject>();

            for (int i = 0; i < 6; ++i)
            {
                if (itemList.Count > i)
                {
                    AllcateListItem(shopItems[i]);
                }
                else
                {
                    AllcateListItem(new CArmsShop());
                }
            }
        }
    }

    private void SetShopItemList()
    {
        if (shopItems == null)
        {
            shopItems = new List<CArmsShop>();
        }

        shopItems.Clear();

        var enumerator = Singleton<Table.Manager>.Inst.Reader.ArmsShop.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var s = enumerator.Current.Value;

            if (s.ShopType != 5)
            {
                continue;
            }

            shopItems.Add(s);
        }

        enumerator.Dispose();

        // Ascending by Sort; the subtraction comparer returns a negative, zero or positive
        // difference.
        shopItems.Sort( (x, y) =>
            {
                return x.Sort - y.Sort;
            }
        );
    }

    private void AllcateListItem(CArmsShop item)
    {
        var icon = Global.Manager.Resource.LoadUiResource("UI/Guild/BonusShopItem");
        Global.Manager.UI.Util.SetChild(wrap.gameObject, icon);

        // An item with no buffer gives a hidden row until the wrap callback fills it.
        if (item.ByteBuffer != null)
        {
            var shopItem = icon.GetComponent<GuildGiftShopItem>();
            shopItem.Init(item);

            icon.SetActive(true);
        }
        else
        {
            icon.SetActive(false);
        }

        itemList.Add(icon);
    }

    private void SortList()
    {
        wrap.SetMinMaxIndex(shopItems.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // Negative indexes use their absolute value, and positions beyond the list hide the row.
        if (shopItems.Count > Mathf.Abs(realIndex))
        {
            var item = shopItems[Mathf.Abs(realIndex)];
            var shopItem = go.GetComponent<GuildGiftShopItem>();
            shopItem.Init(item);

            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }
}
