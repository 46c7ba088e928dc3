/*
 * Lists the reward tiers of the mine rank table in a scrolling wrap. Init reloads the tier indexes
 * from the table, builds nine row objects on first use, then RankSortList resets the wrap.
 * OnInitializeItem fills each row by passing its tier index to
 * DefenseBattleRankInfoRewardGroupListItem.Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TBL;
using TBL.Data;
using UnityEngine;
using Random = System.Random;
using App.Net;
using Core.Utils;

public class DefenseBattleRankInfoRewardGroup : MonoBehaviour
{
    
    [SerializeField]
    private EFUIWrapContent wrap;

    // data
    private List<GameObject> itemList;
    /// <summary>
    /// MineRank row indexes in the table's enumeration order; Init clears the list first so
    /// repeated calls do not append duplicates.
    /// </summary>
    private List<int> dataList = new List<int>();

    public void Init()
    {
        dataList.Clear();
        wrap.onInitializeItem = OnInitializeItem;
        SetData();
    }

    private void SetData()
    {
        // Each table entry contributes its Value.Index.
        var enums = Singleton<Table.Manager>.Inst.Reader.MineRank.GetEnumerator();
        while (enums.MoveNext())
        {
            dataList.Add(enums.Current.Value.Index);
        }
        enums.Dispose();
        SetList();
        RankSortList();
    }

    private void SetList()
    {
        if (itemList == null)
        {
            itemList = new List<GameObject>();
            for (int index = 0; index < 9; index++)
            {
                if (itemList.Count > index)
                {
                    RankAllcateIcon(dataList[(index)]);
                }
                else
                {
                    RankAllcateIcon(0);
                }
            }
        }
    }

    /// <summary>
    /// An index of 0 marks an empty slot and leaves the row inactive; positive indexes are passed
    /// to the list item's Init.
    /// </summary>
    private void RankAllcateIcon(int idx)
    {
        var prefab = Global.Manager.Resource.LoadUiResource("UI/DefenseBattle/DefenseBattleRewardInfoItem", true);
        Global.Manager.UI.Util.SetChild(wrap.gameObject, prefab);
        if (idx > 0)
        {
            var itemPrefab = prefab.GetComponent<DefenseBattleRankInfoRewardGroupListItem>();
            itemPrefab.Init(idx);
            prefab.SetActive(true);
        }
        else
        {
            prefab.SetActive(false);
        }
        itemList.Add(prefab);
    }

    private void RankSortList()
    {
        wrap.SetMinMaxIndex(dataList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    /// <summary>
    /// The absolute realIndex picks the position in dataList, so -2 reads dataList[2]; positions
    /// past the end hide the row.
    /// </summary>
    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (dataList.Count > Mathf.Abs(realIndex))
        {
            var itemData = dataList[(Mathf.Abs(realIndex))];
            var item = go.GetComponent<DefenseBattleRankInfoRewardGroupListItem>();
            item.Init(itemData);
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }
}
