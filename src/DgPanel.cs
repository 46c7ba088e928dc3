/*
 * Runs a dungeon selection screen with three parts: a scrolling list of dungeons, a golden dungeon
 * card and the dungeon key counter with its timer. Init builds the node lookup once, picks one of
 * two layouts depending on whether the party level unlocks the golden dungeon, and calls SetData.
 * SetData builds the list, which also picks out the golden dungeon, then fills the card and starts
 * a coroutine under the key "DgPanel_DungeonTimer". Every half second that coroutine updates the
 * key timer and refills golden dungeon tickets when their regen time has passed. Closing the panel
 * removes the coroutine by the same key and refreshes the main panel's notifications.
 */
using Core.BigInt;
using System;
using System.Collections;
using App.Enum;
using App.UI;
using static Global;
using System.Collections.Generic;
using UnityEngine;
using Table;
using TBL;
using TBL.Data;


public class DgPanel : TSBasePanel
{
    [SerializeField]
    UIAssetGroup assetGroupDungeonKey;

    /// <summary>
    /// Groups the golden dungeon card's widgets; SetData returns the level that the enter and info
    /// buttons later use.
    /// </summary>
    [Serializable]
    public class GoldenDungeonInfo
    {
        [SerializeField] private GameObject container;
        [SerializeField] private GameObject btnEnterBgObj;
        [SerializeField] private GameObject btnEnterContinueBgObj;
        [SerializeField] private UILabel labelTitle;
        [SerializeField] private UILabel labelLv;
        [SerializeField] private UILabel labelRewardType;
        [SerializeField] private UILabel labelKeys;
        [SerializeField] private UILabel labelButtonEnter;

        public void SetActive(bool b)
        {
            container.SetActive(b);
        }

        public int SetData(CDungeonData item)
        {
            labelTitle.text = item.DungeonName;

            // A dungeon with no user record is shown at level 1.
            int nowLevel = 1;
            if (Global.Data.User.Dungeons.ContainsKey(item.DungeonID))
            {
                nowLevel = Global.Data.User.Dungeons[item.DungeonID].NowLevel;
            }

            labelLv.text = nowLevel.ToString();
            labelRewardType.text = item.DungeonRewardText;
            // Shows current count over the maximum of content price entry 14, each formatted with
            // n0 group separators.
            labelKeys.text = StringBuilderManager.GetStr(
                                StringBuilderManager.Add(
                                    StringBuilderManager.Add(
                                        StringBuilderManager.Str(Global.Data.User.GoldDungeonTicket.Count.ToString("n0"))
                                        , "/")
                                    , Table.Manager.Inst.Reader.ContentPrice[14].Max.ToString("n0")));

            // The continue label and background appear only for a recorded state of FOCUS_ON or
            // BATTLING; no record and every other state get the enter label.
            if (!Global.Data.User.Dungeons.ContainsKey(item.DungeonID))
            {
                labelButtonEnter.text = Table.Manager.Inst.Reader.UIText["UI_Dungeon_018"].Text;
                btnEnterBgObj.SetActive(true);
                btnEnterContinueBgObj.SetActive(false);
            }
            else if (Global.Data.User.Dungeons[item.DungeonID].State == (int)DUNGEON_STATE.FOCUS_ON ||
                Global.Data.User.Dungeons[item.DungeonID].State == (int)DUNGEON_STATE.BATTLING)
            {
                labelButtonEnter.text = Table.Manager.Inst.Reader.UIText["UI_Dungeon_019"].Text;
                btnEnterBgObj.SetActive(false);
                btnEnterContinueBgObj.SetActive(true);
            }
            else
            {
                labelButtonEnter.text = Table.Manager.Inst.Reader.UIText["UI_Dungeon_018"].Text;
                btnEnterBgObj.SetActive(true);
                btnEnterContinueBgObj.SetActive(false);
            }

            return nowLevel;
        }

        /// <summary>
        /// Redraws only the key label, used after tickets regenerate.
        /// </summary>
        public void UpdateTicket()
        {
            labelKeys.text = StringBuilderManager.GetStr(
                                StringBuilderManager.Add(
                                    StringBuilderManager.Add(
                                        StringBuilderManager.Str(Global.Data.User.GoldDungeonTicket.Count.ToString("n0"))
                                        , "/")
                                    , Table.Manager.Inst.Reader.ContentPrice[14].Max.ToString("n0")));
        }
    }

    [SerializeField]
    GoldenDungeonInfo goldenDungeonInfo;

    [SerializeField]
    private UIButton buttonEnterGoldenDungeon;

    [SerializeField]
    private UIButton buttonInfoGoldenDungeon;

    [SerializeField]
    private UIButton buttonInfoGoldenKey;

    [SerializeField]
    private GameObject bg1;
    [SerializeField]
    private GameObject bg2;

    [SerializeField]
    UIPanel scrollViewPanel;

    /// <summary>
    /// A null node map marks the first Init, so lookup, pools and handler registration happen once.
    /// </summary>
    Dictionary<string, UnityNode> nodes;
    GameObject grid;
    EFUIWrapContent wrap;
    List<GameObject> prefabPool;

    List<CDungeonData> nowItems;
    CDungeonData goldenDungeonData;
    int nowGoldenDungeonLv;
    bool isOpenGoldenDungeon;

    /// <summary>
    /// Grid x positions for the two layouts: wrapPos1 with the full-width clip region when the
    /// golden dungeon is locked, wrapPos2 with the narrower, shifted region when it is open.
    /// </summary>
    const float wrapPos1 = -454f;
    const float wrapPos2 = -104f;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        if (null == nodes)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            grid = nodes["GOItemGrid"].GameObject;
            wrap = grid.GetComponent<EFUIWrapContent>();
            prefabPool = new List<GameObject>();
            nowItems = new List<CDungeonData>();
            SetEvent();
            assetGroupDungeonKey.Init(Table.Manager.Inst.Reader.CONST["Dungeon_Ticket_Max"].Value, OnClickButtonBuyDungeongKey);
        }

        // The golden dungeon opens once party level is at or above the configured constant.
        isOpenGoldenDungeon = Global.Data.User.PartyLv >= (int)Table.Manager.Inst.Reader.CONST["GoldDungeon_Possible_PartyLV"].Value;

        bg1.SetActive(!isOpenGoldenDungeon);
        bg2.SetActive(isOpenGoldenDungeon);
        if (isOpenGoldenDungeon == false)
        {
            scrollViewPanel.baseClipRegion = new Vector4(0, -40, 1240, 590);
            grid.transform.localPosition = new Vector3(wrapPos1, grid.transform.localPosition.y, grid.transform.localPosition.z);
        }
        else
        {
            scrollViewPanel.baseClipRegion = new Vector4(178, -40, 890, 590);
            grid.transform.localPosition = new Vector3(wrapPos2, grid.transform.localPosition.y, grid.transform.localPosition.z);
        }
        // The regen time is cleared here and read again from user data in SetData.
        goldKeyRegenTime = 0;
        SetData();
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClosePanel;
        EventDelegate.Add(buttonEnterGoldenDungeon.onClick, OnClickButtonEnterGoldenDungeon);
        EventDelegate.Add(buttonInfoGoldenDungeon.onClick, OnClickButtonGoldenDungeonInfo);
        EventDelegate.Add(buttonInfoGoldenKey.onClick, OnClickButtonGoldenKeyInfo);
    }

    private void OnClickButtonBuyDungeongKey()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_KEY_BUY_PANEL);
    }

    void ClosePanel(GameObject go)
    {
        // The key must match the one used in SetData, or the timer would keep running after the
        // panel ends.
        Global.Manager.UI.Panel.CoroutineManager.Del("DgPanel_DungeonTimer");
        EndPanel();
        MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
        mainPanel.SetNotify();
    }

    private void OnClickButtonEnterGoldenDungeon()
    {
        // Uses the level stored by the last SetData before loading the join scene.
        Global.Manager.UI.Data.Dungeon.SetDungeon(goldenDungeonData.DungeonID, nowGoldenDungeonLv);
        //Sound effect
        var sound = buttonEnterGoldenDungeon.GetComponent<EFUISoundPlay>();
        if (sound != null) sound.OnApply();
        Global.Manager.UI.Panel.LoadScene("DungeonJoin");
    }

    private void OnClickButtonGoldenDungeonInfo()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_GOLD_REWARD_INFO_PANEL, goldenDungeonData, nowGoldenDungeonLv);
    }

    private void OnClickButtonGoldenKeyInfo()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.COMMON_HELP_PANEL, 34);
    }

    long goldKeyRegenTime;

    void SetData()
    {
        // SetList has to run before the golden card is filled, because building the list is what
        // assigns goldenDungeonData.
        goldKeyRegenTime = Global.Data.User.GetGoldDungeonTicketRegenTime();
        SetList();
        SetDungeonKey();
        goldenDungeonInfo.SetActive(isOpenGoldenDungeon);
        if (isOpenGoldenDungeon)
        {
            nowGoldenDungeonLv = goldenDungeonInfo.SetData(goldenDungeonData);
        }

        Global.Manager.UI.Panel.CoroutineManager.Add("DgPanel_DungeonTimer", CRTimer());
    }

    void SetDungeonKey()
    {
        assetGroupDungeonKey.Refresh();
    }

    void SetList()
    {
        SetListItem();
        // The pool is filled only on the first call, with the first six list entries, so the list
        // needs at least six dungeons then.
        if (prefabPool.Count < 1)
        {
            for (int i = 0; i < 6; i++)
            {
                AllcateIcon(nowItems[i]);
            }
        }
    }

    // List SubItem Refresh
    void SetListItem()
    {
        nowItems.Clear();

        foreach (var d in Table.Manager.Inst.Reader.DungeonData)
        {
            var item = d.Value;
            // A hidden dungeon is listed only while an event exists for its ID or for the entry
            // looked up with ID 0, detected by a non-null ByteBuffer.
            if (item.Visible == 0)
            {
                CEvent ev = Global.Info.Events.GetEvent(SHOP_EVENT.DUNGEON, item.ID);
                CEvent eventAll = Global.Info.Events.GetEvent(SHOP_EVENT.DUNGEON, 0);

                if (ev.ByteBuffer != null || eventAll.ByteBuffer != null)
                {
                    nowItems.Add(item);
                }
            }
            else
            {
                // Visible dungeons of type 1 become the golden dungeon instead of list rows; if
                // several exist, the last one enumerated wins.
                if (item.DungeonType == 1) //gold dungeon
                {
                    goldenDungeonData = item;
                }
                else
                {
                    nowItems.Add(item);
                }
            }
        }
        // Sorted ascending by Sorting; List.Sort is not stable, so equal values may appear in any
        // order.
        nowItems.Sort((x, y) => x.Sorting.CompareTo(y.Sorting));

        // The callback is set before SortList so the wrap fills rows from the rebuilt list.
        wrap.onInitializeItem = OnInitializeItem;
        SortList();
    }

    void AllcateIcon(CDungeonData item)
    {
        GameObject pref = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgSelecterItem");
        Global.Manager.UI.Util.SetChild(grid, pref, -1);
        DgSelecterItem comp = pref.GetComponent<DgSelecterItem>();
        comp.Init(item);
        prefabPool.Add(pref);
    }

    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // realIndex may be negative, so its absolute value is used; indices past the list end hide
        // the row.
        if (nowItems.Count > UnityEngine.Mathf.Abs(realIndex))
        {
            CDungeonData data = nowItems[UnityEngine.Mathf.Abs(realIndex)];
            DgSelecterItem comp = go.GetComponent<DgSelecterItem>();
            comp.Init(data);
            go.name = data.DungeonID.ToString();
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    void SortList()
    {
        // Bounds scrolling to the current number of dungeons before rows are repositioned.
        wrap.SetMinMaxIndex(nowItems.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    void SetTimeCounter()
    {
        // A positive remaining time shows the time and a text; zero or less shows a highlighted
        // text inside an NGUI color tag closed by [-].
        int time = Global.Manager.UI.Data.Dungeon.TicketRemain();
        if (time > 0)
        {
            assetGroupDungeonKey.UpdateTimer(
                StringBuilderManager.GetStr(
                    StringBuilderManager.Add(
                        StringBuilderManager.Add(
                            StringBuilderManager.Str(
                                Global.Manager.UI.Util.ConvertSecToTimeString(time, 1)), " "),
                        Table.Manager.Inst.Reader.UIText["UI_Dungeon_002"].Text)));
        }
        else
        {
            assetGroupDungeonKey.UpdateTimer(
                StringBuilderManager.GetStr(
                    StringBuilderManager.Add(
                        StringBuilderManager.Add(
                            StringBuilderManager.Str("[FFC300FF]  "), Table.Manager.Inst.Reader.UIText["UI_ETC_067"].Text
                        ), "[-]")));
        }

        SetDungeonKey();

        // A regen time of 0 skips the golden ticket refill.
        if (goldKeyRegenTime != 0)
        {
            int maxCount = Table.Manager.Inst.Reader.ContentPrice[14].Max;
            if (Global.Data.User.GoldDungeonTicket.Count < maxCount && Global.Utils.Secs() > goldKeyRegenTime)
            {
                // The next regen is the first whole-day (86400 s) step after the previous due time
                // that lies in the future. This keeps the daily schedule fixed even when the check runs late.
                long oneDay = (long)new TimeSpan(1, 0, 0, 0).TotalSeconds;//1day
                // With a due time of 1000 and a current time of 200000, the next time steps 87400,
                // 173800, then stops at 260200.
                long nextRegenTime = goldKeyRegenTime + oneDay;
                while (Global.Utils.Secs() >= nextRegenTime) nextRegenTime += oneDay;
                Global.Data.User.SetGoldDungeonTicketRegenTime(nextRegenTime);
                // Reads back the stored value so the local copy matches user data.
                goldKeyRegenTime = Global.Data.User.GetGoldDungeonTicketRegenTime();

                // Refills up to the maximum in one step; with a maximum of 3 and a count of 1 it
                // adds 2.
                int regenCount = maxCount - Global.Data.User.GoldDungeonTicket.Count;
                Global.Data.User.GoldDungeonTicket.AddTicket(regenCount);
                goldenDungeonInfo.UpdateTicket();
            }
        }
    }

    /// <summary>
    /// The loop never ends on its own; it stops when ClosePanel deletes it from the coroutine
    /// manager.
    /// </summary>
    IEnumerator CRTimer()
    {
        while (true)
        {
            SetTimeCounter();
            yield return new WaitForSeconds(0.5f);
        }
    }
}
