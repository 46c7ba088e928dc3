/*
 * Runs the defense battle result screen. It shows the reached wave, time and rewards, and offers a
 * quick game that spends a mine ticket to claim rewards for the same wave again. Init reads the
 * panel data and calls SetData, which merges the rewards and lists them in pooled rows. A quick
 * game goes from a confirm popup to StartQuickGame and ReqMineRewardByTicket; on success,
 * CompleteQuickGame plays the penguin animation and Refresh redraws with the new rewards. isAction
 * blocks a second request while one is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using Core.Utils;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Random = UnityEngine.Random;

public class DefenseBattleResultPanel : TSBasePanel
{
    [SerializeField]
    private GameObject newRecordGroup;

    [SerializeField]
    private GameObject rewardContentsGroup;

    [SerializeField]
    private GameObject penguinAnimGroup;

    [SerializeField]
    private UIScrollView scrollView;

    [SerializeField]
    private UIButton buttonClose;

    [SerializeField]
    private UIButton buttonQuickGame;

    [SerializeField]
    private UILabel labelWave;

    [SerializeField]
    private UILabel labelTime;

    [SerializeField]
    private UILabel labelQuickGameCost;


    [SerializeField]
    private UIGrid itemGrid;

    // data
    private int isInit = 0;
    private int waveLevel;
    private float waveTime;
    private int lifePoints;
    private RewardList rewardList;


    /// <summary>
    /// Spine animation created once in Init and reused for every quick game.
    /// </summary>
    private SkeletonAnimation penguinAnim;
    /// <summary>
    /// True from StartQuickGame until the request fails or Refresh runs after a success.
    /// </summary>
    private bool isAction = false;

    /// <summary>
    /// Scratch list of merged rewards, cleared at the end of each SetData.
    /// </summary>
    private List<RewardItem> rewardList2 = new List<RewardItem>();
    /// <summary>
    /// Pooled rows currently shown; SetData despawns them before spawning new ones.
    /// </summary>
    private List<DefenseBattleResultListItem> itemList = new List<DefenseBattleResultListItem>();


    /// <summary>
    /// data must hold, in order, an int wave level, a float wave time, an int life point count and
    /// a RewardList. Unboxing a value of another type throws InvalidCastException.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Events and the penguin animation are set up only on the first Init; later opens reuse
        // them.
        if (isInit.Equals(0))
        {
            isInit = 1;
            SetEvents();
            if (null == penguinAnim)
            {
                GameObject ani = Global.Manager.Resource.LoadUiResource("PC/mine");
                ani = Global.Manager.UI.Util.SetChild(penguinAnimGroup, ani);
                // Moves every child, including inactive ones, to the UI layer. The animation is
                // then scaled by 45, offset and given sorting order 14.
                foreach (var tmpTransform in ani.GetComponentsInChildren<Transform>(true))
                {
                    tmpTransform.gameObject.layer = LayerMask.NameToLayer("UI");
                }

                ani.transform.localScale = new Vector3(45f, 45f, 1f);
                ani.transform.localPosition = new Vector3(20f, -20f, 0f);

                var render = ani.GetComponent<MeshRenderer>();
                render.sortingOrder = 14;
                penguinAnim = ani.GetComponent<SkeletonAnimation>();
            }
        }

        this.waveLevel = (int) data[0];
        this.waveTime = (float) data[1];
        this.lifePoints = (int) data[2];
        this.rewardList = (RewardList) data[3];

        // Each open starts on the reward view, with the animation hidden and no request pending.
        rewardContentsGroup.SetActive(true);
        penguinAnimGroup.SetActive(false);

        isAction = false;

        SetData();
        transform.GetComponent<UIPlaySound>().Play();
    }
    

    /// <summary>
    /// The grid and scroll view are laid out again once the open animation has finished.
    /// </summary>
    public override void OpenAniEndEvent()
    {
        base.OpenAniEndEvent();
        itemGrid.Reposition();
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Replays the panel's open tween and redraws with the rewardList from the last quick game. It
    /// also clears isAction so another quick game can start.
    /// </summary>
    private void Refresh()
    {
        // 오픈 애니
        UITweener openAni = mainPanel.GetComponent<UITweener>();
        openAni.enabled = true;
        openAni.ResetToBeginning();
        openAni.PlayForward();

        rewardContentsGroup.SetActive(true);
        penguinAnimGroup.SetActive(false);

        isAction = false;

        SetData();
        transform.GetComponent<UIPlaySound>().Play();
    }

    private void SetData()
    {
        // best is 0 when no mine data exists, so any wave above 0 shows the new record mark.
        int best = 0;
        if (Global.Data.User.Mine != null)
        {
            best = Global.Data.User.Mine.bestWaveRecord;
        }

        this.newRecordGroup.SetActive(waveLevel > best);
        this.labelWave.text = waveLevel.ToString();
        // Wave time is truncated to whole seconds, so 12.9 becomes 12.
        this.labelTime.text = Global.Manager.UI.Util.ConvertSecToTimeString((long) waveTime, 2);
        itemList.ForEach(i => SimplePool.Despawn(i.gameObject));
        itemList.Clear();

        // After this assignment myRewardList refers to the same RewardList as rewardList, so the
        // merge below changes the stored list.
        var myRewardList = new RewardList();
        myRewardList = rewardList;
        // Type-2 entries that share a value are merged into entry i: its count rises by one per
        // match, and the matching entry is passed to CleanUp. Only entries whose type is not 0 are
        // copied into rewardList2 for display.
        for (int i = 0; i < myRewardList.Count; i++)
        {
            for (int j = 0; j < myRewardList.Count; j++)
            {
                if (myRewardList[i].type != 0 && myRewardList[j].type != 0 && i != j &&
                    myRewardList[i].type == 2 && myRewardList[j].type == 2 &&
                    myRewardList[i].value == myRewardList[j].value)
                {
                    myRewardList[i].count++;
                    myRewardList[j].CleanUp();
                }
            }

            if (myRewardList[i].type != 0)
            {
                rewardList2.Add(myRewardList[i]);
            }
        }

        for (int i = 0; i < rewardList2.Count; i++)
        {
            DefenseBattleResultListItem item = CreateListItem();
            item.SetData(rewardList2[i]);
            itemList.Add(item);
        }
        itemGrid.Reposition();
        scrollView.ResetPosition();

        // Shows the ticket count over a fixed cost of 1, for example "3/1".
        labelQuickGameCost.text = Global.Data.User.MineTicket.Count.ToString() + "/" + 1;
        myRewardList.Clear();
        rewardList2.Clear();
    }

    /// <summary>
    /// Spawns a row from SimplePool and parents it under the grid without keeping world position.
    /// Moving it to the last sibling keeps the rows in reward order.
    /// </summary>
    DefenseBattleResultListItem CreateListItem()
    {
        GameObject itemPrefab = (GameObject) Resources.Load("UI/DefenseBattle/DefenseBattleRewardItem");
        GameObject item = SimplePool.Spawn(itemPrefab, Vector3.zero, Quaternion.identity);
        DefenseBattleResultListItem temp = item.GetComponent<DefenseBattleResultListItem>();
        temp.transform.SetParent(itemGrid.transform, false);
        temp.transform.SetAsLastSibling();
        temp.gameObject.SetActive(true);
        return temp;
    }

    void SetEvents()
    {
        EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
        EventDelegate.Add(buttonQuickGame.onClick, OnClickButtonQuickGame);
    }

    public void OnClickButtonClose()
    {
        EndPanel();
        Global.Manager.UI.Panel.LoadStageScene(false);
    }

    /// <summary>
    /// Needs at least one mine ticket; with none, the click does nothing. When accepted, the
    /// confirm popup runs StartQuickGame.
    /// </summary>
    private void OnClickButtonQuickGame()
    {
        if (isAction)
            return;
        if (Global.Data.User.MineTicket.Count >= 1)
        {
            System.Action action = delegate ()
            {
                StartQuickGame();
            };

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, new object[]
            {
            "UI_ETC_140", 
            Global.Manager.UI.Util.UIText("UI_DefMod_073"), 
            action,
            null,
            true
            });
        }
        
    }

    void BuyMineTicket()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_ENTER_TICKET_BUY_PANEL, new object[] { new System.Action(OnChangeTickets), false });
    }

    void OnChangeTickets()
    {
        labelQuickGameCost.text = Global.Data.User.MineTicket.Count.ToString() + "/" + 1;
    }

    /// <summary>
    /// Switches to the looping idle animation before sending the request, so it plays while the
    /// server answers.
    /// </summary>
    void StartQuickGame()
    {
        if (isAction)
        {
            return;
        }
        isAction = true;
        penguinAnimGroup.SetActive(true);
        rewardContentsGroup.SetActive(false);
        penguinAnim.loop = true;
        penguinAnim.AnimationName = "idle";
        ReqMineRewardByTicket();
        
    }

    /// <summary>
    /// Requests rewards for the current wave level. On success it stores and applies the returned
    /// rewards, updates the ticket count and starts the completion sequence. On failure it shows
    /// the result string as a UI text key and clears isAction. The connecting panel is closed in
    /// both cases.
    /// </summary>
    void ReqMineRewardByTicket()
    {
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();

        MineRewardByTicket.Req req = new MineRewardByTicket.Req()
        {
            idx = this.waveLevel,
        };

        Singleton<ApiTrans>.Inst.Push((ReqBase)req, delegate (string result, string reply, ReqBase reqBase)
        {
            if (result == "success")
            {
                var ack = NJson.Decode<MineRewardByTicket.Ack>(reply);
                if (ack.rewardList != null)
                {
                    this.rewardList = ack.rewardList;
                    Global.Box.Arms.ApplyRewardList(this.rewardList);
                }

                if (ack.remainTicket != null)
                {
                    Global.Data.User.MineTicket.Set(ack.remainTicket);
                }

                OnCompleteQuickGame();
            }
            else
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
                    {Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result)});
                isAction = false;
            }

            Global.Manager.UI.Panel.EndSmallConnectingPanel();
        });
    }


    void OnCompleteQuickGame()
    {
        StartCoroutine(CompleteQuickGame());
    }

    /// <summary>
    /// Holds idle for one second, then plays the non-looping reward animation for 1.55 seconds
    /// before Refresh shows the new rewards.
    /// </summary>
    IEnumerator CompleteQuickGame()
    {
        yield return new WaitForSeconds(1f);
        penguinAnim.loop = false;
        penguinAnim.AnimationName = "reward";
        yield return new WaitForSeconds(1.55f);
        Refresh();
    }
}
