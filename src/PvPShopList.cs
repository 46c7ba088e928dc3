using System.Collections.Generic;
using UnityEngine;
using App.UI;
using TBL.Data;

/// <summary>
/// Shop tab of the boxes sold for PvP coins (ArmsShop rows of ShopType 1), ordered by Sort. It is a
/// plain class that drives the GameObject passed to the constructor; a few rows are made once and
/// the wrap content rebinds them.
/// </summary>
public class PvPShopList
{
    /// <summary>
    /// Most rows ever made; the wrap content recycles these for the whole list.
    /// </summary>
    private const int scrollMaxItem = 6;

    private GameObject gameObject;
    private Dictionary<string, UnityNode> nodes;
    private EFUIWrapContent wrap;
    private List<CArmsShop> nowList = new List<CArmsShop>();
    private List<GameObject> prefabPool = new List<GameObject>();

    public PvPShopList(GameObject parent)
    {
        gameObject = parent;
        nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
        wrap = nodes["GOItemGrid"].GameObject.GetComponent<EFUIWrapContent>();
    }

    public void Init()
    {
        SetShopList();

        for (int i = prefabPool.Count; i < nowList.Count && i < scrollMaxItem; i++)
        {
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/PvPShopItem");
            Global.Manager.UI.Util.SetChild(wrap.gameObject, go);
            prefabPool.Add(go);
        }

        wrap.onInitializeItem = OnInitializeItem;
        wrap.SetMinMaxIndex(nowList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    public void OnAction()
    {
        gameObject.SetActive(true);
    }

    public void DisActive()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Redraws the shown rows with the current assets and buy counts.
    /// </summary>
    public void RefrashItems()
    {
        for (int i = 0; i < prefabPool.Count; i++)
        {
            if (prefabPool[i].activeSelf)
            {
                prefabPool[i].GetComponent<PvPShopItem>().SetData();
            }
        }
    }

    protected virtual bool IsListed(CArmsShop row)
    {
        return row.ShopType == 1;
    }

    private void SetShopList()
    {
        nowList.Clear();
        foreach (var data in Core.Utils.Singleton<Table.Manager>.Inst.Reader.ArmsShop)
        {
            if (IsListed(data.Value))
            {
                nowList.Add(data.Value);
            }
        }

        nowList.Sort((x, y) => x.Sort.CompareTo(y.Sort));
    }

    private void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (nowList.Count > Mathf.Abs(realIndex))
        {
            CArmsShop item = nowList[Mathf.Abs(realIndex)];
            go.GetComponent<PvPShopItem>().Init(item);
            go.name = item.Index.ToString();
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }
}
