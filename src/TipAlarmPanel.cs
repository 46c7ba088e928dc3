/*
 * Shows a tip banner taken from the tutorial table, with text that scrolls inside a clipped panel.
 * Init finds the child widgets once, hides the object and picks a starting row through
 * GetCurrentTipIndex. CheckTipAlarm decides whether the banner should appear, and ShowTipAlarm
 * fills it through SetData, plays the tween forward and records the stage. Update then counts the
 * time the banner has been visible and scrolls the two labels. Once VisibleTime has passed it
 * calls HideTipAlarm, which plays the tween in reverse and deactivates the object when the tween
 * ends. A default tutorialTableInfo, whose ByteBuffer is null, means that no tip applies.
 */
using UnityEngine;
using System;
using static Global;
using Table;
using TBL;

public class TipAlarmPanel : MonoBehaviour
{
    private UITweener tweenAni;
    private UISprite rewardIcon;
    private UILabel rewardLabel;
    private UILabel rewardLabel_2;
    private UIPanel textClipPanel;

    private int currentTipIdx;
    private TBL.Data.CTutorial tutorialTableInfo;
    /// <summary>
    /// Local x where both labels are placed before scrolling starts.
    /// </summary>
    private float labelStartPositionX = 262;
    /// <summary>
    /// Label width minus clip view width, so a positive value means the text is wider than the
    /// visible area.
    /// </summary>
    private float textMoveLength;
    private bool isTextAniPlay = false;
    /// <summary>
    /// When this is 0, rewardLabel leads and rewardLabel_2 trails one label width to its right.
    /// When it is 1, the two labels swap roles.
    /// </summary>
    private int PreTextOrder = 0;

    public float TextMoveSpeed = 2f;

    public float VisibleTime = 10f;

    /// <summary>
    /// Stage number at the last show. CheckTipAlarm compares its delay bucket with the current
    /// stage's bucket.
    /// </summary>
    private int alarmPreStage = 0;
    /// <summary>
    /// Seconds accumulated since ShowTipAlarm, compared against VisibleTime in Update.
    /// </summary>
    private float deltaTime = 0;

    private bool isVisible;
    public void Init()
    {
        // Child lookups run only on the first call. Later calls only reset the state.
        if (tweenAni == null)
        {
            tweenAni = gameObject.GetComponent<UITweener>();
            rewardIcon = gameObject.transform.Find("Icon_Character").gameObject.GetComponent<UISprite>();

            rewardLabel = gameObject.transform.Find("LableClipPanel").Find("Label").gameObject.GetComponent<UILabel>();
            rewardLabel_2 = gameObject.transform.Find("LableClipPanel").Find("Label_2").gameObject.GetComponent<UILabel>();
            textClipPanel = gameObject.transform.Find("LableClipPanel").gameObject.GetComponent<UIPanel>();
        }
        isVisible = false;
        isTextAniPlay = false;
        gameObject.SetActive(false);
        currentTipIdx = 1;
        // Loads row 1 first, so that tutorialTableInfo is set even when GetCurrentTipIndex returns
        // early, for example while IsPlayingPlanet is true.
        tutorialTableInfo = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Tutorial[currentTipIdx];

        GetCurrentTipIndex();
        alarmPreStage = 0;
    }
    private void SetData()
    {
        // A default row has a null ByteBuffer, so nothing is filled when no tip is selected.
        if (tutorialTableInfo.ByteBuffer == null)
            return;

        Vector3 labelStartPosition = new Vector3(labelStartPositionX, rewardLabel.transform.localPosition.y, rewardLabel.transform.localPosition.z);
        rewardLabel.transform.localPosition = labelStartPosition;
        rewardLabel_2.transform.localPosition = labelStartPosition;

        // Uses the row's own icon when it has one. Otherwise it uses the small icon of the
        // ArmsBoxDesc entry keyed by the row's Reward.
        if (tutorialTableInfo.Icon.Length > 0)
        {
            rewardIcon.atlas = Global.Manager.UI.Data.AtlasPool.Get(tutorialTableInfo.AtlasName);
            rewardIcon.spriteName = tutorialTableInfo.Icon;
            rewardIcon.MakePixelPerfect();
            rewardIcon.gameObject.transform.localScale = new Vector3(tutorialTableInfo.SmallScale, tutorialTableInfo.SmallScale, 1f);
        }
        else
        {
            var BoxTable = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[tutorialTableInfo.Reward];
            rewardIcon.atlas = Global.Manager.UI.Data.AtlasPool.Get(BoxTable.ItemAtlas);
            rewardIcon.spriteName = BoxTable.SmallIconSprite;
            rewardIcon.MakePixelPerfect();
            rewardIcon.gameObject.transform.localScale = new Vector3(tutorialTableInfo.SmallScale, tutorialTableInfo.SmallScale, 1f);
        }
        rewardLabel.text = Global.Manager.UI.Util.UIText(tutorialTableInfo.RewardNotice);
        // Both labels get the same text, so the trailing copy continues the leading one seamlessly
        // during scrolling.
        rewardLabel_2.text = Global.Manager.UI.Util.UIText(tutorialTableInfo.RewardNotice);

        SetTextMoveAni();
    }
    private void SetTextMoveAni()
    {
        if (rewardLabel == null || textClipPanel == null)
            return;

        float text = rewardLabel.localSize.x;
        float clip = textClipPanel.GetViewSize().x;

        // For example, a label 500 wide in a clip 300 wide gives 200, so scrolling is enabled. A
        // label 250 wide gives -50, so scrolling is disabled.
        textMoveLength = text - clip;

        if (textMoveLength <= 0)
            isTextAniPlay = false;
        else
            isTextAniPlay = true;
    }
    private void PlayTextMoveAni()
    {
        if (!isTextAniPlay)
            return;

        // The negative sign moves the text left at TextMoveSpeed local units per second.
        float moveAmount = TextMoveSpeed * Time.deltaTime * -1f;

        if (PreTextOrder == 0)
        {
            rewardLabel.transform.localPosition += new Vector3(moveAmount, 0f, 0f);
            // Keeps the follower exactly one label width right of the leader, forming a continuous
            // strip.
            rewardLabel_2.transform.localPosition = rewardLabel.transform.localPosition + new Vector3(rewardLabel.localSize.x, 0f, 0f);
        }
        else
        {
            rewardLabel_2.transform.localPosition += new Vector3(moveAmount, 0f, 0f);
            rewardLabel.transform.localPosition = rewardLabel_2.transform.localPosition + new Vector3(rewardLabel.localSize.x, 0f, 0f);
        }

        if (PreTextOrder == 0)
        {
            // With a label 400 wide, once rewardLabel reaches x <= -400 the follower sits at x <=
            // 0 and becomes the leader. The width of rewardLabel is used for both labels because
            // they hold the same text.
            if (rewardLabel.transform.localPosition.x <= rewardLabel.localSize.x * -1f)
                PreTextOrder = 1;
        }
        else
        {
            if (rewardLabel_2.transform.localPosition.x <= rewardLabel.localSize.x * -1f)
                PreTextOrder = 0;
        }
    }
    public bool CheckTipAlarm()
    {
        if (tutorialTableInfo.ByteBuffer == null)
            return false;

        if (Global.Data.User.IsPlayingPlanet == true)
            return false;

        // Once the current row's reward condition is met, this moves on to another row. That row
        // may be the default, and then the check fails.
        if (Global.Data.User.ScenarioReborn.count >= tutorialTableInfo.RewardConditionReborn && Global.Data.User.MaxLv >= tutorialTableInfo.RewardConditionStage)
        {
            GetCurrentTipIndex();
            if (tutorialTableInfo.ByteBuffer == null)
                return false;
        }

        if (Global.Data.User.ScenarioReborn.count >= tutorialTableInfo.TutoConditionReborn && Global.Data.User.MaxLv >= tutorialTableInfo.TutoConditionStage)
        {
            // Integer division groups stages into buckets of TutoConditionDelay. With a delay of 5
            // and a last show at stage 12 (bucket 2), stage 14 returns false and stage 15 (bucket
            // 3) returns true.
            int curStageNo = Global.Manager.Battle.Now.StageNo / tutorialTableInfo.TutoConditionDelay;
            int preStageNo = alarmPreStage / tutorialTableInfo.TutoConditionDelay;

            if (curStageNo != preStageNo)
            {
                return true;
            }
        }

        return false;
    }
    public void GetCurrentTipIndex()
    {
        // When the index is past the table count, or while a planet is being played, the current
        // row is kept.
        if (currentTipIdx > Core.Utils.Singleton<Table.Manager>.Inst.Reader.Tutorial.Count || Global.Data.User.IsPlayingPlanet == true)
            return;

        if (Global.Data.User.ScenarioReborn.count <= 0)
        {
            currentTipIdx = 1;
            tutorialTableInfo = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Tutorial[currentTipIdx];
            return;
        }

        // Takes the first row, in enumeration order, whose tutorial reborn and stage thresholds
        // are reached, whose reward reborn count is reached, and whose reward stage MaxLv has not
        // passed. For example, with reborn 2 and MaxLv 80, a row needing 1 reborn, stage 50 and
        // reward stage 100 matches.
        foreach (var info in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Tutorial)
        {
            if (Global.Data.User.ScenarioReborn.count >= info.Value.TutoConditionReborn)
            {
                if (Global.Data.User.MaxLv >= info.Value.TutoConditionStage)
                {
                    if (Global.Data.User.ScenarioReborn.count >= info.Value.RewardConditionReborn)
                    {
                        if (Global.Data.User.MaxLv <= info.Value.RewardConditionStage)
                        {
                            currentTipIdx = info.Value.Index;
                            tutorialTableInfo = info.Value;
                            return;
                        }
                    }
                }
            }
        }

        // When no row matches, index 0 and the default row are stored. CheckTipAlarm and SetData
        // treat that as no tip.
        currentTipIdx = 0;
        tutorialTableInfo = default(TBL.Data.CTutorial);
    }

    public void ShowTipAlarm()
    {
        if (!CheckTipAlarm())
            return;

        if (tweenAni == null)
            return;
        SetData();
        gameObject.SetActive(true);
        // Clears callbacks so that a pending deactivation queued by HideTipAlarm cannot hide the
        // banner just shown.
        tweenAni.onFinished.Clear();
        tweenAni.PlayForward();

        Vector3 a = rewardLabel.transform.localPosition;
        rewardLabel.transform.localPosition = new Vector3(labelStartPositionX, a.y, a.z);
        rewardLabel_2.transform.localPosition = new Vector3(labelStartPositionX, a.y, a.z);

        PreTextOrder = 0;
        deltaTime = 0;
        isVisible = true;
        // Scrolling is switched on here after SetData, and PlayTextMoveAni moves the labels
        // whenever this flag is true.
        isTextAniPlay = true;
        // Recording the stage means the next show needs the stage to reach a new delay bucket.
        alarmPreStage = Global.Manager.Battle.Now.StageNo;
    }
    public void HideTipAlarm()
    {
        if (tweenAni == null)
            return;
        tweenAni.onFinished.Clear();
        // The object is deactivated only after the reverse tween finishes, so the hide animation
        // stays visible.
        tweenAni.onFinished.Add(new EventDelegate(() => { FinishAniTween(); }));
        tweenAni.PlayReverse();
    }
    public void FinishAniTween()
    {
        gameObject.SetActive(false);
    }
    void Update()
    {
        if (!isVisible)
            return;

        // Clearing isVisible stops later Update work until ShowTipAlarm runs again.
        if (deltaTime > VisibleTime)
        {
            isVisible = false;
            HideTipAlarm();
            return;
        }

        deltaTime += Time.deltaTime;
        PlayTextMoveAni();
    }
}
