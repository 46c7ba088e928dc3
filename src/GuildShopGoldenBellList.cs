/*
 * Fills a UIGrid among the parent's children with one GoldenBellItem per Goldenbell table row,
 * handing each item its row and this list. The first Init looks up nodes and creates the pool.
 * Later calls refresh the existing items through SetData instead of creating them again.
 */
using static App.Net.Guild;
using Core.Utils;
using System.Collections.Generic;
using System.Linq;
using TBL;
using TBL.Data;
using UnityEngine;

/// <summary>
/// ギルドパネル：囲まれた金の鐘タブのリスト
/// </summary>
public class GuildShopGoldenBellList
{
    private GameObject parent;
    private Dictionary<string, App.UI.UnityNode> nodes;
    private List<GameObject> prefabPool;
    private UIGrid grid;

    private const int scrollMaxItem = 5;

    public GuildShopGoldenBellList(GameObject parent)
    {
        this.parent = parent;
    }

    public void Init()
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
            prefabPool = new List<GameObject>();
            grid = nodes["GOGoldenBellItemGrid"].GameObject.GetComponent<UIGrid>();
        }
        SetGoldenBellListItem();
    }

    private void SetGoldenBellListItem()
    {
        // An empty pool marks the first build. With an empty table the pool stays empty, and each
        // call tries again.
        if (prefabPool.Count < 1)
        {
            var reader = Singleton<Table.Manager>.Inst.Reader.Goldenbell;
            var enumerator = reader.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var data = enumerator.Current.Value;
                var icon = Global.Manager.Resource.LoadUiResource("UI/Guild/GoldenBellItem");
                Global.Manager.UI.Util.SetChild(grid.gameObject, icon);
                prefabPool.Add(icon);

                var item = icon.GetComponent<GoldenBellItem>();
                item.Init(data, this);
            }
        }
        else
        {
            for (int i = 0, max = prefabPool.Count; i < max; ++i)
            {
                var icon = prefabPool[i];
                var item = icon.GetComponent<GoldenBellItem>();
                // No row is passed here, so each item works from the row it got in Init.
                item.SetData();
            }
        }
    }
}
