/*
 * Shows a scrolling banner for the user's current planet that announces the next StartDash
 * milestone, as either a reward notice or a ready notice, and toggles a notification marker. Init
 * reads banner timings from the CONST table, collects the StartDash rows that match the current
 * map and account state, computes the marker in RefreshState and calls Show. Show picks the
 * pending row with IsCheckIndex and slides the banner in with tweenAni, after which SetData fills
 * three labels and lays them out. FixedUpdate then scrolls the labels and alternates between a
 * display period and a cool-down, reopening through Show each time the cool-down ends.
 */
using Core.Utils;
using System.Collections.Generic;

using UnityEngine;

public class StartDashAlarmPanel : MonoBehaviour
{
    /// <summary>
    /// Set by IsCheckIndex and read by SetData to pick the text key.
    /// </summary>
    public enum DP_STATE { REWARD_ALARM=0, READY_ALARM }

    /// <summary>
    /// Labels that scroll in a row inside textClipPanel; the loops run to LABEL_COUNT, so the array
    /// needs at least three entries.
    /// </summary>
    [SerializeField]
    UILabel[] displayList = null;

    [SerializeField]
    UIPanel textClipPanel = null;

    [SerializeField]
    UITweener tweenAni = null;

    [SerializeField]
    GameObject noti = null;

    /// <summary>
    /// Horizontal spacing between neighbouring labels in local units, used by SetDisplayPosition.
    /// </summary>
    readonly float GAP = 30.0f;
    readonly int LABEL_COUNT = 3;

    /// <summary>
    /// SetInitData replaces these defaults with CONST table values; moveSpeed is in local units per
    /// second, and closeTime and coolTime are in seconds because they are compared against summed
    /// Time.deltaTime.
    /// </summary>
    float moveSpeed = 0.3f;
    float closeTime = 10.0f;
    float coolTime = 10.0f;
    /// <summary>
    /// Stage bucket size for IsCheckCycle: with 2, stages 0–1 share a bucket, 2–3 share the next,
    /// and so on.
    /// </summary>
    int displayCycle = 2;
    int currentIdx = 1;
    /// <summary>
    /// SetList replaces this with the number of matching rows; a value of 0 makes Show deactivate
    /// the object, and currentStep at or above it stops Show, RefreshState and FixedUpdate.
    /// </summary>
    int maxiumCount = 100; // Banner_Level 숫자를 초과해서는 안됨.(고정스테이지 요구사항)

    /// <summary>
    /// Row chosen by IsCheckIndex for the banner text; SetData checks its ByteBuffer to skip
    /// filling when no row has been chosen.
    /// </summary>
    protected TBL.Data.CStartDash dashTableInfo = default(TBL.Data.CStartDash);
    List<TBL.Data.CStartDash> dashList = new List<TBL.Data.CStartDash>();
    
    Vector3 startPos;
    Vector3 endPos;
    /// <summary>
    /// Set once SetDisplayPosition has laid out the labels; MoveDisplay scrolls only while it is
    /// set, and Show uses it to tell an open banner from a closed one.
    /// </summary>
    bool isMove;
    /// <summary>
    /// Stage number at the last banner fill, compared by IsCheckCycle.
    /// </summary>
    int alarmPreStage;

    float deltaTime;
    float coolDeltaTime;
    /// <summary>
    /// Switches CheckTimer between counting display time and counting cool-down; Show returns early
    /// while it is set.
    /// </summary>
    bool IsCoolTime;
    DP_STATE dpState;

    /// <summary>
    /// Per-map counts of rows whose reborn count has risen past the saved value; RefreshState
    /// resets them, and CheckNotifiy compares them with the user's step.
    /// </summary>
    int map1, map2, map3, map4;
    /// <summary>
    /// The user's StartDash step for currentIdx, or 0 when there is no entry.
    /// </summary>
    private int currentStep;

    /// <summary>
    /// The order matters: currentIdx must be set before SetInitData reads the step, and SetList
    /// must fill dashList and maxiumCount before RefreshState and Show test against them.
    /// </summary>
    public void Init()
    {
        gameObject.SetActive(true);

        currentIdx = Global.Data.User.CurrentPlanetIndex;

        SetInitData();

        SetList();

        RefreshState();

        Show();
    }

    /// <summary>
    /// 로그인 1회와 화면 Move방향이 끝났을때 호출.
    /// </summary>
    public void Show()
    {
        // The first guard hides the whole banner object when no rows match; the later guards only
        // skip this call.
        if (maxiumCount <= 0) { gameObject.SetActive(false); return; }
        if (currentStep >= maxiumCount) return; // Max이면 디스플레이 하지 않음.
        if (Global.Data.User.ScenarioReborn.count < 1) return;  // 환생이 최초 이므로 환생횟수가 1보다 작을때는 로직을 수행하지 않음.
        
        if (IsCoolTime) return;
        // When a row is pending and the banner is closed, the labels are hidden and the tween
        // plays forward, filling the labels when it finishes; when the banner is already moving,
        // the text is refilled at once without replaying the tween.
        if (IsCheckIndex())
        {
            if (!isMove)
            {
                for (int i = 0; i < LABEL_COUNT; i++)
                {
                    displayList[i].gameObject.SetActive(false);
                }

                tweenAni.enabled = true;
                tweenAni.onFinished.Clear();
                tweenAni.onFinished.Add(new EventDelegate(() => {
                    SetData();
                }));

                tweenAni.PlayForward();
            }
            else
            {
                isMove = false;
                SetData();
            }
        }
        else
        {
            // With no pending row, an open banner is closed.
            if (isMove) Close();
        }
    }

    /// <summary>
    /// Recomputes only the notification marker; dashList and currentStep are not read again.
    /// </summary>
    public void Refresh()
    {
        RefreshState();
    }

    /// <summary>
    /// Tweener Event로 Move 종료.
    /// </summary>
    public void Close()
    {
        // Resets the display timer and enters the cool-down before reversing the tween; clearing
        // onFinished keeps the reverse from triggering SetData.
        deltaTime = 0f;
        IsCoolTime = true;
        isMove = false;

        tweenAni.onFinished.Clear();
        tweenAni.PlayReverse();
    }

    void SetInitData()
    {
        // The marker starts hidden until RefreshState finds a row to notify about, and
        // alarmPreStage starts at the current stage.
        noti.SetActive(false);
        alarmPreStage = Global.Manager.Battle.Now.StageNo;
        deltaTime = 0;
        coolDeltaTime = 0;
        IsCoolTime = false;
        closeTime = Singleton<Table.Manager>.Inst.Reader.CONST["Banner_Duration"].Value;
        coolTime = Singleton<Table.Manager>.Inst.Reader.CONST["Banner_Cool"].Value;
        moveSpeed = Singleton<Table.Manager>.Inst.Reader.CONST["Banner_MoveSpeed"].Value;

        SetStep();
    }

    /// <summary>
    /// Reads the step for currentIdx, so it relies on Init having set currentIdx; a planet without
    /// an entry counts as step 0.
    /// </summary>
    public void SetStep()
    {
        currentStep = Global.Data.User.StartDash.ContainsKey(currentIdx) ? Global.Data.User.StartDash[currentIdx].step : 0;
    }

    /// <summary>
    /// Keeps rows for the current map whose ConditionUserType matches the account state (1 normal,
    /// 2 new, 3 returning; any other value matches every state), in table enumeration order.
    /// IsCheckIndex treats the list index as a step number, so this order matters.
    /// </summary>
    void SetList()
    {
        dashList.Clear();

        var iter = Singleton<Table.Manager>.Inst.Reader.StartDash.GetEnumerator();
        while (iter.MoveNext())
        {
            // 현재 맵 확인
            var data = iter.Current;

            if (data.Value.MapID != currentIdx) continue;

            // 계정 상태 확인이 필요.
            if (data.Value.ConditionUserType == 1 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NORMAL) continue;
            if (data.Value.ConditionUserType == 2 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NEW_USER) continue;
            if (data.Value.ConditionUserType == 3 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.RETURN_USER) continue;

            dashList.Add(data.Value);
        }

        // Example: four matching rows give 4, so a user at step 4 no longer sees the banner.
        maxiumCount = dashList.Count;
    }

    /// <summary>
    /// 환생상태를 확인하고 보상을 받았는지 확인하고 State를 결정한다.
    /// </summary>
    void RefreshState()
    {
        // set count default value
        noti.SetActive(false);
        if (currentStep >= maxiumCount) return; // Max이면 디스플레이 하지 않음.

        // The counters restart on each call, so the marker reflects only the current data.
        map1 = map2 = map3 = map4 = 0;

        int currWave = 0;
        int curReboirthCount = 0;
        var iter = Singleton<Table.Manager>.Inst.Reader.StartDash.GetEnumerator();

        while (iter.MoveNext())
        {
            // 현재 맵 확인
            var data = iter.Current;

            if (data.Value.MapID != currentIdx) continue;

            // 계정 상태 확인이 필요.
            if (data.Value.ConditionUserType == 1 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NORMAL) continue;
            if (data.Value.ConditionUserType == 2 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.NEW_USER) continue;
            if (data.Value.ConditionUserType == 3 && Global.Data.User.GetAccountState() != App.Enum.ACCOUNT_STATE.RETURN_USER) continue;

            currWave = 0;
            curReboirthCount = 0;
            int mapID = data.Value.MapID;

            // A MapID below 1 reads the scenario max level and reborn count; other maps read that
            // planet's data, and a missing planet counts as level 0 with 0 reborns.
            if (mapID < 1)
            {
                currWave = Global.Data.User.ScenarioMaxLv;
                curReboirthCount = Global.Data.User.ScenarioReborn.count;
            }
            else if (Global.Data.User.GetPlanetData(mapID) != null)
            {
                currWave = Global.Data.User.GetPlanetData(mapID).maxLv;
                curReboirthCount = Global.Data.User.GetPlanetData(mapID).reborn.count;
            }
            else
            {
                currWave = 0;
                curReboirthCount = 0;
            }

            // 스테이지 넘으면 보여주기
            if (currWave >= data.Value.Stage)
            {
                // Each row's saved reborn count is kept in UI user data under a key built from the
                // row ID.
                string uiUserDataKey = string.Format("startDash_reborn_cnt_{0}", data.Value.ID.ToString());
                int tempReboirthCount = Global.Manager.UI.Util.UID_GetData(uiUserDataKey);

                // 보상 Update
                if(tempReboirthCount < 0)
                {
                    // A negative saved value is treated as no record: the current reborn count is
                    // saved as a baseline, and the row is not counted.
                    Global.Manager.UI.Util.UID_SaveData(uiUserDataKey, curReboirthCount);
                    continue;
                }
                else if (curReboirthCount > tempReboirthCount)
                {
                    // 보상 Check
                    switch (mapID)
                    {
                        // Any mapID other than 1, 2 or 3 falls through the default label into case
                        // 0 and counts toward map1. For example, two qualifying rows on map 2 give
                        // map3 = 2, and the marker shows if the user's step for map 2 is below 2.
                        default:                    
                        case 0:
                            map1 ++;
                            CheckNotifiy(map1, mapID);
                            continue;

                        case 1:
                            map2 ++;
                            CheckNotifiy(map2, mapID);
                            continue;

                        case 2:
                            map3 ++;
                            CheckNotifiy(map3, mapID);
                            continue;

                        case 3:
                            map4 ++;
                            CheckNotifiy(map4, mapID);
                            continue;
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Shows the marker when the count exceeds the user's step for that map, or is positive when
    /// the user has no entry; it never hides the marker, because RefreshState does that at its
    /// start.
    /// </summary>
    void CheckNotifiy(int mapCount, int mapId)
    {
        // 유저 데이터에 Shop Step이 있는지 확인
        if(Global.Data.User.StartDash.ContainsKey(mapId))
        {
            if (Global.Data.User.StartDash[mapId].step < mapCount)
            {
                noti.SetActive(true);
                return;
            }
        }
        else
        {
            if (0 < mapCount)
            {
                noti.SetActive(true);
                return;
            }
        }   
    }

    /// <summary>
    /// Picks the first index i where the user's step is below i + 1, which is the index equal to
    /// the step when an entry exists and index 0 otherwise; for example, step 2 with five rows
    /// picks dashList[2]. The state is REWARD_ALARM only when a saved reborn count exists and the
    /// current count is higher, otherwise READY_ALARM. Returns false when the list is empty or the
    /// step has reached the row count.
    /// </summary>
    bool IsCheckIndex()
    {
        int currWave = 0;
        int curReboirthCount = 0;

        for (int i = 0, count = dashList.Count; i < count; i++)
        {
            int mapID = dashList[i].MapID;

            curReboirthCount = 0;
            currWave = 0;
            if (mapID < 1)
            {
                currWave = Global.Data.User.ScenarioMaxLv;
                curReboirthCount = Global.Data.User.ScenarioReborn.count;
            }
            else if (Global.Data.User.GetPlanetData(mapID) != null)
            {
                currWave = Global.Data.User.GetPlanetData(mapID).maxLv;
                curReboirthCount = Global.Data.User.GetPlanetData(mapID).reborn.count;
            }
            else
            {
                currWave = 0;
                curReboirthCount = 0;
            }

            // Ref Keys: UIManager.Util.UID, ST.Data.DSavedService
            //           떡상 정보를 유지하기 위한 저장소이므로 구 버전이 있으면 대체 가능성 확인이 필요하다.

            string uiUserDataKey = string.Format("startDash_reborn_cnt_{0}", dashList[i].ID.ToString());
            int tempReboirthCount = Global.Manager.UI.Util.UID_GetData(uiUserDataKey);

            if (Global.Data.User.StartDash.ContainsKey(mapID))
            {
                if (Global.Data.User.StartDash[mapID].step < i + 1)
                {
                    // 보상을 줘야함.
                    if (tempReboirthCount < 0)
                    {
                        dpState = DP_STATE.READY_ALARM;
                        dashTableInfo = dashList[i];

                        return true;
                    }
                    else if (curReboirthCount > tempReboirthCount)
                    {
                        // 보상을 줄 수 있다.
                        dpState = DP_STATE.REWARD_ALARM;
                        dashTableInfo = dashList[i];

                        return true;
                    }

                    dpState = DP_STATE.READY_ALARM;
                    dashTableInfo = dashList[i];

                    return true;
                }
            }
            else
            {
                if (tempReboirthCount < 0)
                {
                    dpState = DP_STATE.READY_ALARM;
                    dashTableInfo = dashList[i];

                    return true;
                }
                else if (curReboirthCount > tempReboirthCount)
                {
                    dpState = DP_STATE.REWARD_ALARM;
                    dashTableInfo = dashList[i];

                    return true;
                }

                dpState = DP_STATE.READY_ALARM;
                dashTableInfo = dashList[i];

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when the current stage and alarmPreStage fall in different displayCycle buckets, e.g.
    /// stages 3 and 4 give buckets 1 and 2; false when tweenAni is unassigned.
    /// </summary>
    bool IsCheckCycle()
    {
        if(tweenAni == null) return false;
        
        int nowCheck = Global.Manager.Battle.Now.StageNo / displayCycle;
        int preCheck = alarmPreStage / displayCycle;

        if ( nowCheck != preCheck ) return true;

        return false;
    }


    /// <summary>
    /// All three labels get the same text: the localized format string with the row's Stage as {0}
    /// and its BannerDesc as {1}. SetDisplayPosition then sets isMove, which starts the scrolling.
    /// </summary>
    void SetData()
    {
        // 다른 경로로 진입
        if (dashTableInfo.ByteBuffer == null) return;

        string desc = string.Empty;

        switch (dpState)
        {
            case DP_STATE.REWARD_ALARM:
                desc = "Banner_Desc";
                break;

            case DP_STATE.READY_ALARM:
                desc = "Banner_Desc_1";
                break;
        }

        for (int i = 0; i < LABEL_COUNT; i++)
        {
            displayList[i].gameObject.SetActive(true);
            displayList[i].text = string.Format(Global.Manager.UI.Util.UIText(desc), dashTableInfo.Stage, dashTableInfo.BannerDesc);
        }

        alarmPreStage = Global.Manager.Battle.Now.StageNo;

        SetDisplayPosition();
    }

    /// <summary>
    /// Places the labels side by side from the right edge of the clip view, using the first label's
    /// width for all three. Example: with a clip width of 500 and a label width of 200, 500 is
    /// below 600 but not below 200, so endPos.x = -(2*200 + 2*30) = -460 and the labels start at x
    /// 500, 730 and 960.
    /// </summary>
    void SetDisplayPosition()
    {
        float clipXsize = textClipPanel.GetViewSize().x;
        float labelXsize = 0;

        if (displayList.Length < 1) return;
        labelXsize = displayList[0].localSize.x;

        startPos = Vector3.right * clipXsize;

        if (clipXsize < (labelXsize * LABEL_COUNT))
        {
            if (clipXsize < labelXsize)
            {
                endPos = Vector3.left * ((labelXsize * (LABEL_COUNT - 1)) + (labelXsize - clipXsize) + (GAP * LABEL_COUNT));
            }
            else
            {
                endPos = Vector3.left * ((labelXsize * (LABEL_COUNT - 1)) + (GAP * (LABEL_COUNT - 1)));
            }
        }
        else
        {
            endPos = Vector3.left * (labelXsize);
        }

        for (int i = 0; i < LABEL_COUNT; i++)
        {
            displayList[i].transform.localPosition = Vector3.right * (clipXsize + ((GAP + labelXsize) * i));
        }

        isMove = true;
    }

    /// <summary>
    /// Moves each label left at moveSpeed per second and snaps any label reaching endPos back to
    /// startPos, so the labels wrap one after another in a loop.
    /// </summary>
    void MoveDisplay()
    {
        if (!isMove) return;

        for (int i = 0; i < LABEL_COUNT; i++)
        {
            displayList[i].transform.Translate(Vector3.left * moveSpeed * Time.deltaTime);

            if (displayList[i].transform.localPosition.x <= endPos.x)
                displayList[i].transform.localPosition = startPos;
        }
    }

    /// <summary>
    /// 출력 시간을 체크하여 Banner를 Close하고
    /// Banner간격을 체크하여 Banner를 Open한다.
    /// </summary>
    void CheckTimer()
    {
        if (IsCoolTime)
        {
            coolDeltaTime += Time.deltaTime;

            // When the cool-down ends, the banner reopens through Show, which can still skip if no
            // row is pending.
            if(coolDeltaTime > coolTime)
            {
                coolDeltaTime = 0;
                IsCoolTime = false;
                Show();
            }
        }
        else
        {
            // Display time counts whenever no cool-down is running; once it passes closeTime,
            // Close starts the cool-down.
            deltaTime += Time.deltaTime;

            if(deltaTime > closeTime)
            {
                Close();
            }
        }
    }

    void OnClickStartDash()
    {
        Global.Manager.UI.Panel.ShowPanel ( App.Enum.UI_PANEL.STARTDASH_PANEL );
    }

    /// <summary>
    /// Runs at the fixed update rate, where Time.deltaTime returns the fixed step; the timer and
    /// scrolling stop once the step reaches maxiumCount.
    /// </summary>
    void FixedUpdate()
    {
        if (currentStep >= maxiumCount) return; // Max이면 디스플레이 하지 않음.
        CheckTimer();
        MoveDisplay();
    }
}
