/*
 * Shows the daily defense battle rewards as up to seven rows, starting from the current local day.
 * Init wires the buttons once, forces a rebuild, then re-runs SetData every 60 seconds so the list
 * rolls over when the local day changes. OnDisable stops that timer. Each rebuild returns the old
 * rows to SimplePool, spawns new ones through CreateListItem and then repositions the grid.
 */
using Core;
using Core.Utils;
using static Global;
using System;
using System.Collections.Generic;
using TBL;
using UnityEngine;


public class DefenseBattleDailyRewardPanel : TSBasePanel
{
    #region Variable

    [SerializeField] private UIButton buttonClose = null;
    [SerializeField] private UIButton buttonConfirm = null; 
    [SerializeField] private UIGrid itemGrid = null;

    private List<DefenseBattleDailyRewardListItem> itemList = new List<DefenseBattleDailyRewardListItem>();

    /// <summary>
    /// Nonzero once the button events are attached, so reopening the panel does not add the
    /// handlers a second time.
    /// </summary>
    private int isInit = 0;
    /// <summary>
    /// Day of the last build as a DayOfWeek number; -1 means nothing is built, so the next SetData
    /// always runs.
    /// </summary>
    private int curDayOfWeeks = -1;

    #endregion

    #region Unity

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (this.isInit.Equals(0)) {
            this.isInit = 1;
            this.SetEvents();
        }

        this.curDayOfWeeks = -1;
        this.SetData();
        this.InvokeRepeating(nameof(SetData), 60.0f, 60.0f);



    }

    private void OnDisable()
    {
        this.CancelInvoke(nameof(SetData));
    }

    #endregion

    #region Set Data

    private void SetData()
    {
        var nowDate = Utils.ToLocalTime();
        var nowDow = nowDate.DayOfWeek;
        // The timer fires every minute, but rows are rebuilt only when the day differs from the
        // last build.
        if (this.curDayOfWeeks == (int)nowDow) return;
        this.curDayOfWeeks = (int)nowDow;
        // 기존 List Item 초기화
        this.itemList.ForEach(i => SimplePool.Despawn(i.gameObject));
        this.itemList.Clear();


        var createDow = (int)nowDow;

        List<int> indexs = new List<int>();
        // Each pass looks for the entry matching createDow and then advances it with wraparound,
        // so Wednesday (3) gives 3, 4, 5, 6, 0, 1, 2. If a day has no entry, that pass adds
        // nothing and createDow stays put, so the later days are not listed either.
        for (var i = 0; i < 7; i++)
        {
            foreach (var itr in Singleton<Table.Manager>.Inst.Reader.MineRewardInfo)
            {
                var tbl = itr.Value;

                if (tbl.Idx == createDow)
                {
                    indexs.Add(tbl.Idx);
                    
                    createDow++;

                    if (createDow >= 7)
                        createDow = 0;

                    break;
                }
            }
        }

        for (var i = 0; i < indexs.Count; i++)
        {
            var item = this.CreateListItem();
            // nowDow goes to every row, so only the row for today shows the today look.
            item.SetData((int)indexs[i], nowDow);
            this.itemList.Add(item);
        }

        this.itemGrid.Reposition();
    }

    private DefenseBattleDailyRewardListItem CreateListItem()
    {
        var prefab = (GameObject)Resources.Load("UI/DefenseBattle/DefenseBattleDailyRewardItem");

        var go = SimplePool.Spawn(prefab, Vector3.zero, Quaternion.identity);
        var item = go.GetComponent<DefenseBattleDailyRewardListItem>();

        // Passing false keeps the prefab's local transform relative to the grid rather than its
        // world position.
        item.transform.SetParent(this.itemGrid.transform, false);
        item.transform.SetAsLastSibling();
        item.gameObject.SetActive(true);

        return item;
    }
    #endregion

    #region Set Events

    private void SetEvents()
    {
        EventDelegate.Add(this.buttonClose.onClick, new EventDelegate.Callback(this.OnClickButtonClose));
        // Both buttons only close the panel.
        EventDelegate.Add(this.buttonConfirm.onClick, new EventDelegate.Callback(this.OnClickButtonClose));
    }

    #endregion

    #region UI Event Handler

    private void OnClickButtonClose()
    {
        this.EndPanel();
    }

    #endregion
}
