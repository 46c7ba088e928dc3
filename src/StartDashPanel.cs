/*
 * Shows a four-tab panel of start-dash reward entries, one tab for each map index 0–3. Init reads
 * the user's current planet index. SetData then filters the StartDash table by that map and by
 * account state, sorts the rows by Stage and fills a pooled list of StartDashItem objects under a
 * grid. SetPosition and SetFocus scroll the clipped panel to the user's step, and SetAlarm turns
 * on each tab's noti object. A tab click changes currentIdx and reruns SetData and SetFocus, while
 * originMapId lets a repeated map skip the rebuild.
 */
using App.Net;
using App.UI;
using System.Collections.Generic;
using System.Linq;
using TBL.Data;
using UnityEngine;
using Core.Utils;

public class StartDashPanel : TSBasePanel
{
    [SerializeField] TAB_PLANET[] tabButtonList;
    [SerializeField] GameObject buttonClose;
    [SerializeField] GameObject itemPref;
    [SerializeField] UIPanel mPanel;
    [SerializeField] UILabel labelTitle;
    [SerializeField] UILabel labelDesc;
    [SerializeField] UILabel lbCurStage;
    [SerializeField] UILabel lbCurStageName;
    [SerializeField] UIGrid gridList;

    /// <summary>
    /// SetFocus uses these to scroll: each step moves the panel 222 units left, plus a fixed shift
    /// of 105 units.
    /// </summary>
    private readonly float X_ITEM_GAP = -222f;
    private readonly float X_ITEM_OFFSET = -105f;
    private readonly string START_DASH_ITEM_PATH = "UI/Event/StartDashItem";

    private MAP_TYPE curMapType = MAP_TYPE.MAP_STAGE_01;

    /// <summary>
    /// Set to 1 after the first Init, so click handlers are bound only once.
    /// </summary>
    private int isInit = 0;
    private int currentIdx = 0;
    /// <summary>
    /// Map index that dashList was last built for; -100 matches no tab, so the first CheckList
    /// always rebuilds.
    /// </summary>
    private int originMapId = -100;

    private List<CStartDash> dashList = new List<CStartDash>();
    /// <summary>
    /// Pooled item views; CheckList grows this list and toggles items on and off, but never removes
    /// entries.
    /// </summary>
    private List<StartDashItem> itemList = new List<StartDashItem>();

    private bool mapNoti01;
    private bool mapNoti02;
    private bool mapNoti03;
    private bool mapNoti04;

    /// <summary>
    /// One slot per map index 0–3; CurrentAchieveCount fills it and SetAlarm reads it.
    /// </summary>
    private int[] mapCount = new int[4];
    private int[] dashCount = new int[4];

    public enum MAP_TYPE
    {
        MAP_STAGE_01 = 0,
        MAP_STAGE_02,
        MAP_STAGE_03,
        MAP_STAGE_04
    }

    public enum DASH_STATE
    {
        NO_REFRESH = 0,
        REFRESH = 1,
        ERROR = 100
    }

    [System.Serializable]
    public struct TAB_PLANET
    {
        public GameObject button;
        public GameObject disable;
        public GameObject able;
        public GameObject open;
        public GameObject noti;
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (isInit == 0)
        {
            SetEvent();
            isInit = 1;
        }

        // InitData must run before SetData, because CheckList and SetText read currentIdx.
        InitData();

        SetData();
        SetPosition();
        SetFocus();
        SetAlarm();
    }

    public override void OpenAniEndEvent()
    {
        base.OpenAniEndEvent();

        // Thumbnails are set only after the open animation ends, and for every pooled item, active
        // or not.
        SetThumb();
    }

    private void InitData()
    {
        currentIdx = Global.Data.User.CurrentPlanetIndex;
        // Indexes 1–3 map to stages 02–04. Index 0 and any other value fall back to MAP_STAGE_01,
        // while currentIdx keeps the raw value.
        switch (currentIdx)
        {
            case 1: curMapType = MAP_TYPE.MAP_STAGE_02; break;
            case 2: curMapType = MAP_TYPE.MAP_STAGE_03; break;
            case 3: curMapType = MAP_TYPE.MAP_STAGE_04; break;
            case 0:
            default: curMapType = MAP_TYPE.MAP_STAGE_01; break;
        }
    }

    private void SetText()
    {
        labelTitle.text = Global.Manager.UI.Util.UIText("Banner_Name");
        labelDesc.text = Global.Manager.UI.Util.UIText("Banner_Notice_Bottom");
        lbCurStageName.text = Global.Manager.UI.Util.UIText("Banner_HighStage");

        // Planet tabs 1–3 show that planet's maxLv, or "0" when it has no planet data; index 0 and
        // any other value show ScenarioMaxLv.
        switch (currentIdx)
        {
            case 1:
                {
                    if (Global.Data.User.GetPlanetData(1) != null)
                    {
                        lbCurStage.text = Global.Data.User.GetPlanetData(1).maxLv.ToString();
                    }
                    else
                    {
                        lbCurStage.text = "0";
                    }
                }
                break;

            case 2:
                {
                    if (Global.Data.User.GetPlanetData(2) != null)
                    {
                        lbCurStage.text = Global.Data.User.GetPlanetData(2).maxLv.ToString();
                    }
                    else
                    {
                        lbCurStage.text = "0";
                    }
                }
                break;


            case 3:
                {
                    if (Global.Data.User.GetPlanetData(3) != null)
                    {
                        lbCurStage.text = Global.Data.User.GetPlanetData(3).maxLv.ToString();
                    }
                    else
                    {
                        lbCurStage.text = "0";
                    }
                }
                break;


            case 0:
            default:
            {
                lbCurStage.text = Global.Data.User.ScenarioMaxLv.ToString();
            }
            break;


        }
    }

    private void SetEvent()
    {
        UIEventListener.Get(this.buttonClose).onClick = this.ClickCloseBtn;

        // Each lambda captures a constant, so tab i always calls ClickRewardList(i); tabButtonList
        // needs at least four entries.
        UIEventListener.Get(tabButtonList[0].button).onClick = (a) => { ClickRewardList(0); };
        UIEventListener.Get(tabButtonList[1].button).onClick = (a) => { ClickRewardList(1); };
        UIEventListener.Get(tabButtonList[2].button).onClick = (a) => { ClickRewardList(2); };
        UIEventListener.Get(tabButtonList[3].button).onClick = (a) => { ClickRewardList(3); };
    }

    public void SetData()
    {
        SetText();
        // NO_REFRESH and REFRESH both redraw the tabs and items. On ERROR, when no table row
        // matches, the panel closes and a popup is shown instead.
        switch (CheckList())
        {
            case DASH_STATE.NO_REFRESH:
            case DASH_STATE.REFRESH:
                {
                    SetTabList();
                    SetRewardList();
                }
                break;

            case DASH_STATE.ERROR:
            default:
                {
                    EndPanel();
                    Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText("__no_start_dash_data"));
                }
                break;
        }
    }

    public void SetAlarm()
    {
        int mapIndex = 0;
        // CurrentAchieveCount must run first, because it resets and refills mapCount.
        CurrentAchieveCount();
        mapIndex = 0;
        // A tab shows its noti when the user has no StartDash entry for that map and mapCount is
        // above zero, or has an entry whose step is below mapCount. Example: step 1 and mapCount 3
        // turn it on.
        mapNoti01 = (!Global.Data.User.StartDash.ContainsKey(mapIndex)) ? (mapCount[mapIndex] > 0) : (Global.Data.User.StartDash[mapIndex].step < mapCount[mapIndex]);
        tabButtonList[0].noti.SetActive(mapNoti01);

        mapIndex = 1;
        mapNoti02 = (!Global.Data.User.StartDash.ContainsKey(mapIndex)) ? (mapCount[mapIndex] > 0) : (Global.Data.User.StartDash[1].step < mapCount[mapIndex]);
        tabButtonList[1].noti.SetActive(mapNoti02);

        mapIndex = 2;
        mapNoti03 = (!Global.Data.User.StartDash.ContainsKey(mapIndex)) ? (mapCount[mapIndex] > 0) : (Global.Data.User.StartDash[2].step < mapCount[mapIndex]);
        tabButtonList[2].noti.SetActive(mapNoti03);

        mapIndex = 3;
        mapNoti04 = (!Global.Data.User.StartDash.ContainsKey(mapIndex)) ? (mapCount[mapIndex] > 0) : (Global.Data.User.StartDash[3].step < mapCount[mapIndex]);
        tabButtonList[3].noti.SetActive(mapNoti04);
    }

    public void SetFocus()
    {
        if (mPanel == null && !this.gameObject.activeInHierarchy)
            return;

        Vector3 originPos = Vector3.zero;
        // With no StartDash entry, or with a step at or past dashList.Count, the panel springs
        // back to x = 0. Otherwise x = -222 * step - 105, so step 2 gives -549.
        if (Global.Data.User.StartDash.ContainsKey(currentIdx))
        {
            if(Global.Data.User.StartDash[currentIdx].step >= dashList.Count)
            {
                originPos = Vector3.zero;
            }
            else
            {
                originPos = Vector3.zero + new Vector3(X_ITEM_GAP * Global.Data.User.StartDash[currentIdx].step + X_ITEM_OFFSET, 0f, 0f);
            }
        }

        // SpringPanel animates toward originPos with strength 13, and the strength on the returned
        // component is then set to 8.
        var sp = SpringPanel.Begin(mPanel.gameObject, originPos, 13);
        sp.strength = 8;
    }

    private void SetThumb()
    {
        for(int i = 0; i < itemList.Count; i++)
        {
            itemList[i].SetThumb();
        }
    }

    private void SetPosition()
    {
        // Moves the panel to the origin and shifts clipOffset by the opposite amount, so the
        // clipped view follows. Example: an old x of -300 gives an offset of +300, so clipOffset.x
        // drops by 300.
        var oldPos = mPanel.transform.localPosition;
        var newPos = Vector3.zero;

        mPanel.transform.localPosition = newPos;
        var offset = newPos - oldPos;

        var offsetPos = mPanel.GetComponent<UIPanel>().clipOffset;
        offsetPos.x -= offset.x;
        offsetPos.y -= offset.y;
        mPanel.GetComponent<UIPanel>().clipOffset = offsetPos;
    }

    private void SetTabList()
    {
        var count = tabButtonList.Length;
        for (int i = 0; i < count; ++i)
        {
            // Only the tab that matches currentIdx shows its able object; every other tab shows
            // disable.
            if (i.Equals(currentIdx))
            {
                tabButtonList[i].disable.SetActive(false);
                tabButtonList[i].able.SetActive(true);
            }
            else
            {
                tabButtonList[i].disable.SetActive(true);
                tabButtonList[i].able.SetActive(false);
            }
        }
    }

    private void SetRewardList()
    {
        int count = dashList.Count;
        // Rows that have no pooled item are skipped, and Reposition then lays out the grid's
        // children again.
        for (int i = 0; i < count; i++)
        {
            if (itemList.Count - 1 < i)
            {
                continue;
            }
            itemList[i].SetData(i, dashList);
        }
        gridList.Reposition();
    }

    public override void ClickCloseBtn(GameObject go)
    {
        base.ClickCloseBtn(go);
    }

    private void ClickRewardList(int idx)
    {
        // Clicking the active tab does nothing; otherwise curMapType is cast straight from the tab
        // index.
        if (currentIdx.Equals(idx))
        {
            return;
        }
        currentIdx = idx;
        curMapType = (MAP_TYPE)idx;
        SetData();
        SetFocus();
    }

    private DASH_STATE CheckList()
    {
        // When the map matches the last build, dashList and itemList are reused as they are.
        if (originMapId.Equals(currentIdx))
        {
            originMapId = currentIdx;
            return DASH_STATE.NO_REFRESH;
        }

        dashList.Clear();
        // Keeps rows for the current map whose ConditionUserType fits the account: 1 needs NORMAL,
        // 2 needs NEW_USER and 3 needs RETURN_USER. Rows of any other type are kept for every
        // account.
        foreach (var kv in Singleton<Table.Manager>.Inst.Reader.StartDash)
        {
            if (kv.Value.MapID != currentIdx)
            {
                continue;
            }
            if (kv.Value.ConditionUserType == 1 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NORMAL)
            {
                continue;
            }
            if (kv.Value.ConditionUserType == 2 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NEW_USER)
            {
                continue;
            }

            if (kv.Value.ConditionUserType == 3 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.RETURN_USER)
            {
                continue;
            }
            dashList.Add(kv.Value);
        }

        if (dashList.Count.Equals(0))
        {
            return DASH_STATE.ERROR;
        }

        // Sorting by Stage makes item i match the i-th stage in ascending order.
        dashList = dashList.OrderBy(x => x.Stage).ToList();

        // Example: 5 rows and 3 items create 2 new items. When there are already enough items, the
        // extra ones are switched on from the active count upward, or hidden from the end down to
        // dashList.Count.
        if (dashList.Count > itemList.Count)
        {
            var gap = dashList.Count - itemList.Count;
            CreatePrefabs(gap);
        }
        else
        {
            int activeCount = itemList.FindAll(x => x.gameObject.activeInHierarchy == true).Count;
            if (dashList.Count > activeCount)
            {
                // Starts at the active count, so with no active items the first index is 0.
                for (int i = activeCount; i < dashList.Count; i++)
                {
                    itemList[i].gameObject.SetActive(true);
                }
            }
            else if (dashList.Count < activeCount)
            {
                for (int i = itemList.Count - 1; i >= dashList.Count; i--)
                {
                    itemList[i].gameObject.SetActive(false);
                }
            }
        }
        // Recorded only on success, so after an ERROR result the next call rebuilds again.
        originMapId = currentIdx;
        return DASH_STATE.REFRESH;
    }

    private void CreatePrefabs(int count)
    {
        // The serialized prefab is used when assigned; otherwise it is loaded from
        // START_DASH_ITEM_PATH.
        if (itemPref == null)
        {
            itemPref = Global.Manager.Resource.LoadUiResource(START_DASH_ITEM_PATH, true);
        }

        for (int i = 0; i < count; i++)
        {
            var go = GameObject.Instantiate<GameObject>(itemPref);
            // New items start at zero position and unit scale under the grid; Reposition in
            // SetRewardList lays them out.
            go.transform.SetParent(this.gridList.gameObject.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            itemList.Add(go.GetComponent<StartDashItem>());
        }
    }

    private void ReleasePrefabs(int count)
    {
        var pastCount = itemList.Count ;
        // Hides the last count items, walking back from the end of the list.
        for (int i = pastCount - 1; i >= pastCount - count; i--)
        {
                itemList[i].gameObject.SetActive(false);
        }
    }

    public void CurrentAchieveCount()
    {
        // Both arrays are zeroed first, so each call counts again from scratch.
        for (int i = 0; i < mapCount.Length; i++)
        {
            mapCount [i]= 0;
            dashCount [i] = 0;
        }

        int maxLv =0;
        int rebornCount =0;

        foreach (var kv in Singleton<Table.Manager>.Inst.Reader.StartDash)
        {
            // Uses the same account-type filter as CheckList, but covers every map.
            if (kv.Value.ConditionUserType == 1 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NORMAL)
            {
                continue;
            }
            if (kv.Value.ConditionUserType == 2 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NEW_USER)
            {
                continue;
            }

            if (kv.Value.ConditionUserType == 3 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.RETURN_USER)
            {
                continue;
            }

            var mapIndex = kv.Value.MapID;

             // MapID indexes arrays with four slots, so it has to be 0–3.
             dashCount [mapIndex] += 1;

            maxLv =0;
            rebornCount =0;

            // Map 0 uses the scenario level and reborn count. Other maps use that planet's data,
            // or zeros when the planet has none.
            if (mapIndex < 1)
            {
                maxLv = Global.Data.User.ScenarioMaxLv;
                rebornCount = Global.Data.User.ScenarioReborn.count;
            }
            else if( Global.Data.User.GetPlanetData(mapIndex) != null)
            {
                maxLv = Global.Data.User.GetPlanetData(mapIndex).maxLv;
                rebornCount = Global.Data.User.GetPlanetData(mapIndex).reborn.count;
            }
            else
            {
                maxLv =0;
                rebornCount =0;
            }

            // For a reached stage, a negative stored value under the per-ID key saves the current
            // reborn count. Otherwise the entry counts toward mapCount only when rebornCount is
            // above the stored value. Example: stored 2 and current 3 add one.
            if (maxLv >= kv.Value.Stage)
            {
                var key = string.Format("startDash_reborn_cnt_{0}", kv.Value.ID.ToString());
                var pastReBornCount = Global.Manager.UI.Util.UID_GetData(key);

                if (pastReBornCount < 0)
                {
                    Global.Manager.UI.Util.UID_SaveData(key, rebornCount);
                }
                else if (rebornCount > pastReBornCount)
                {
                    mapCount[mapIndex] += 1;
                }
            }
        }
    }
}
