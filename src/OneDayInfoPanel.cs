/*
 * Shows the one-day attendance rewards of a single reward group as a scrolling list. Init sets up
 * child nodes and the close button once, then reads an EventJoin.Attend from data[0]. From that
 * record it gathers the group's distinct reward days from the CapsuleAttend table in ascending
 * order, fills the title, info and tip labels, and lays out the list. Four item objects are
 * created on the first build and reused after that, and the wrap content's callback refills them
 * by index. A day counts as rewarded when it is before attendInfo.dayNum, or when it equals dayNum
 * and isReward is 1.
 */
using App.Net;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 해당 그룹 1일 출석 보상 리스트 출력
/// </summary>
public class OneDayInfoPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes = null;

    private List<GameObject> prefabPool = null;
    EFUIWrapContent wrap = null;
    List<int> days = null;

    int nowGroup = 0;
    private EventJoin.Attend attendInfo = null;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Node lookup, the pool and the close handler are built only on the first Init, so later
        // Inits reuse the same item objects.
        if (null == nodes)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            wrap = nodes["GORewardGrid"].GameObject.GetComponent<EFUIWrapContent>();
            prefabPool = new List<GameObject>();

            nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
        }

        // Without data there is no attendance record to read from data[0], so the panel closes at
        // once.
        if (data.Length <= 0)
        {
            this.EndPanel();
            return;
        }

        this.attendInfo = (EventJoin.Attend)data[0];
        // SetRewards has to run before SetData, because SetRewardList and OnInitializeItem read
        // days and nowGroup.
        SetRewards(this.attendInfo.group);
        SetData();


    }

    //label, rewardlist 설정
    private void SetData()
    {
        SetLabels();
        this.SetRewardList();
    }

    private void SetLabels()
    {
        EventUtil.CapsuleAttendInfo info = EventUtil.GetCapsuleAttendInfoByRewardGroupID(attendInfo.group);

        nodes["LBTitle"].Label.text = Table.Manager.Inst.Reader.UIText[info.capsuleAttendTabLocalizeKey].Text;
        nodes["LBInfoContent"].Label.text = Table.Manager.Inst.Reader.UIText[info.capsuleAttendInfoTitleLocalizeKey].Text;
        nodes["LBTip"].Label.text = Table.Manager.Inst.Reader.UIText[info.capsuleAttendInfoTipLocalizeKey].Text;
    }

    private void SetRewards(int rewardGroup)
    {
        if (null == days)
        {
            days = new List<int>();
        }

        // The rebuild is skipped only when the group is unchanged and days holds as many entries
        // as the whole CapsuleAttend table.
        if (days.Count == Table.Manager.Inst.Reader.CapsuleAttend.Count && nowGroup == rewardGroup)
        {
            return;
        }

        days.Clear();
        nowGroup = rewardGroup;

        foreach (TBL.Data.CCapsuleAttend data in Table.Manager.Inst.Reader.CapsuleAttend.Values)
        {
            if (rewardGroup != data.RewardGroup)
            {
                continue;
            }


            // Repeated days within a group are kept once, so rows with days 3, 1, 3 give [1, 3]
            // after the sort.
            if (days.Contains(data.RewardDay))
            {
                continue;
            }

            days.Add(data.RewardDay);
        }
        days.Sort();
    }

    // 리스트에 그리기
    private void SetRewardList()
    {

        // 보상 리스트 출력 부분 설정
        for (int i = 0; i < prefabPool.Count; i++)
        {
            // Every pooled item is hidden first, and only items that get a valid index are shown
            // again.
            prefabPool[i].SetActive(false);
        }

        // Items are created only when the pool is empty: four of them, with day 0 for any slot
        // past days.Count, so days [1, 2] make items for 1, 2, 0, 0.
        if (prefabPool.Count < 1)
        {
            for (int i = 0; i < 4; i++)
            {
                if (days.Count <= i)
                {
                    AllcateIcon(0);
                    continue;
                }

                AllcateIcon(days[i]);
            }
        }

        // The callback is set before SortList, which resets the wrap's index range and clipping
        // and then rearranges the items.
        wrap.onInitializeItem = OnInitializeItem;
        SortList();
    }


    void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // realIndex is taken as an absolute value, so -2 reads days[2], and any index at or past
        // days.Count hides its item.
        if (days.Count > Mathf.Abs(realIndex))
        {
            go.SetActive(true);
            OneDayInfoItem item = go.GetComponent<OneDayInfoItem>();

            int showDay = days[Mathf.Abs(realIndex)];
            bool isReward = false;

            // With dayNum 3, days 1 and 2 are rewarded, day 3 is rewarded only if isReward is 1,
            // and day 4 is not.
            if (attendInfo.dayNum > showDay)
                isReward = true;
            else if (attendInfo.dayNum == showDay && attendInfo.isReward == 1)
                isReward = true;

            item.Init(nowGroup, showDay, isReward);
        }
        else
        {
            go.SetActive(false);
        }
    }
    private void AllcateIcon(int day)
    {
        GameObject prefab;

        prefab = Global.Manager.Resource.LoadUiResource("UI/Event/OneDayInfoItem", true);

        // The new item is placed under the wrap's GameObject so the wrap content arranges it with
        // the others.
        Global.Manager.UI.Util.SetChild(wrap.gameObject, prefab, -1);

        OneDayInfoItem item = prefab.GetComponent<OneDayInfoItem>();

        bool isReward = false;

        // Same rewarded rule as in OnInitializeItem, applied when the item is first created.
        if (attendInfo.dayNum > day)
            isReward = true;
        else if (attendInfo.dayNum == day && attendInfo.isReward == 1)
            isReward = true;

        item.Init(nowGroup, day, isReward);
        prefabPool.Add(prefab);
    }

    /// <summary>
    /// indirector UI 포지션 정렬
    /// </summary>
    private void SortList()
    {
        wrap.SetMinMaxIndex(days.Count); // 이전 최소/최대 색인을 덮어씁니다.
        wrap.ResetClipping(); // 배열이있는 경우 스크롤 뷰의 Clipping Range를 리셋한다.
        wrap.SortBasedOnScrollMovement(); // 스크롤 뷰가 제대로 동작하도록 arrange를다시 실행합니다.
    }



    private void OnClickCloseBtn()
    {
        this.EndPanel();
    }
}
