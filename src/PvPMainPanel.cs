/*
 * Drives the in-battle PvP HUD. On its first Init it resolves the panel's named child nodes,
 * attaches the game speed button and wires the give-up handler. Every Init then starts a repeating
 * coroutine and fills the static parts through SetData. The coroutine refreshes the countdown
 * label and the rage gauge every tenth of a second from the current battle state. The roster comes
 * from the user's PvP team in sorted-inventory order, and live counts come from the battle's
 * player and opponent maps, where a value of "0" marks a dead unit. SetDeadPC re-reads those maps
 * and relies on SetCharItem having named each roster item after its unit index.
 */
using System.Collections;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using Core.Utils;
using TBL.Data;
using UnityEngine;
using System;

public class PvPMainPanel : BasePanel
{
    [SerializeField]
    private UIButton buttonGiveUp;

    /// <summary>
    /// Child nodes keyed by name. A null value is what tells Init that the roster pool, the speed
    /// button and the click handler have not been set up yet.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Pooled roster items under GOPartyGrp. The list only grows; entries beyond the current team
    /// size are hidden rather than destroyed.
    /// </summary>
    private List<GameObject> prefabs;
    private GameObject gameSpd;

    /// <summary>
    /// Widget whose left anchor SetScreenResolution moves on iPhone X layouts.
    /// </summary>
    public GameObject leftAnchorPivotObject;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Setup runs only on the first Init, so re-opening the panel does not load a second speed
        // button or add a duplicate click listener.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            prefabs = new List<GameObject>();

            SetBasePrefab();

            EventDelegate.Add(buttonGiveUp.onClick, OnClickGiveUpButton);
        }

        // The timer coroutine is registered under a fixed key on every Init, not only the first.
        Global.Manager.UI.Panel.CoroutineManager.Add("PvPMainPanel_Timer", CRPvPTimer());

        this.SetScreenResolution();

        // SetData comes last because it needs gameSpd and the prefabs list created during
        // first-time setup.
        SetData();
    }

    protected override void SetBasePrefab()
    {
        base.SetBasePrefab();

        // GameSpd
        Transform tr = nodes["GOGameSpdGrp"].transform;
        gameSpd = Global.Manager.Resource.LoadUiResource("UI/Button/GameSpd");
        Global.Manager.UI.Util.SetChild(tr.gameObject, gameSpd);
    }

    void SetData()
    {
        SetMyTeam();
        SetOpponentTeam();
        SetMyTeamStageRankMedal();
        SetOpponentStageRankMedal();
        SetCharItem();
        SetDisplayCharInfo();
        SetAccountInfo();
        UpdateGameSpdIcon();
    }

    void SetTimer()
    {
        // The remaining time is truncated to whole seconds before formatting; for example, 65.9
        // becomes 65.
        nodes["LBTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)Global.Manager.Battle.PvP.RemainTime, 2);
    }

    public void SetDeadPC()
    {
        // A death changes only the live counts and the dead markers, so the roster, names and
        // account info are left as they are.
        SetDisplayCharInfo();
    }

    void SetAccountInfo()
    {
        nodes["SPAccountIcon"].Sprite.spriteName = Global.Manager.UI.Data.GetAccountIcon();
        nodes["SPAccountBg"].Sprite.spriteName = Global.Manager.UI.Data.GetAccountBg();
        nodes["LBPartyLv"].Label.text = Global.Data.User.PartyLv.ToString();
    }

    public void UpdateGameSpdIcon()
    {
        gameSpd.GetComponent<GameSpdBtn>().ResetGameSpeed();
    }

    void SetCharItem()
    {
        int count = Global.Data.User.PvP.team.Count;

        // Grows the pool to the team size. For example, with 3 pooled items and a 5-unit team, two
        // more items are loaded and parented under GOPartyGrp.
        if (prefabs.Count < count)
        {
            for (int i = prefabs.Count; i < count; i++)
            {
                GameObject item = Global.Manager.Resource.LoadUiResource("UI/PvP/PvPCharItem");
                Global.Manager.UI.Util.SetChild(nodes["GOPartyGrp"].GameObject, item);
                prefabs.Add(item);
            }
        }

        List<int> guildSort = Global.Manager.UI.Data.SortedCharInven;
        List<int> myPartyData = Global.Data.User.PvP.team;

        int filledCount = 0;

        // Walking the sorted inventory rather than the team list makes the roster follow inventory
        // order. Each matching unit takes the next free pooled item.
        foreach (int idx in guildSort)
        {
            // Membership is checked directly, so a unit index of 0 is shown like any other team
            // member.
            if (myPartyData.Contains(idx))
            {
                var charItem = prefabs[filledCount].GetComponent<PvPCharItem>();
                charItem.Init(Global.Manager.UI.Data.Unit[idx]);
                // The item is renamed to its unit index so SetDisplayCharInfo can find it with
                // Transform.Find using a player map key.
                prefabs[filledCount].name = idx.ToString();
                prefabs[filledCount].SetActive(true);
                filledCount++;
            }
        }

        // Pooled items left over after filling the team are hidden, so a smaller team shows no
        // stale entries.
        for (int i = filledCount, max = prefabs.Count; i < max; i++)
        {
            prefabs[i].SetActive(false);
        }

        // The grid is repositioned after the activation changes so the hidden items leave no gaps.
        nodes["GOPartyGrp"].Grid.Reposition();
    }

    void SetDisplayCharInfo()
    {
        int myTeamCnt = 0;
        int opTeamCnt = 0;

        var myTeamData = Global.Manager.Battle.PvP.Info.player.GetEnumerator();
        var opTeamData = Global.Manager.Battle.PvP.Info.opponent.GetEnumerator();

        while (myTeamData.MoveNext())
        {
            string value = myTeamData.Current.Value;
            string key = myTeamData.Current.Key;

            // A value of "0" marks the unit as dead and greys out its roster item; every other
            // value counts toward the live total.
            if (value != "0")
            {
                myTeamCnt++;
            }
            else
            {
                // Requires a roster item named after this key; it exists when SetCharItem listed
                // the unit.
                PvPCharItem item = nodes["GOPartyGrp"].transform.Find(key).GetComponent<PvPCharItem>();
                item.DeadPc();
            }

        }

        // Opponent units are only counted, because this panel has no opponent roster to mark.
        while (opTeamData.MoveNext())
        {
            string value = opTeamData.Current.Value;
            string key = opTeamData.Current.Key;

            if (value != "0")
            {
                opTeamCnt++;
            }
        }

        SetScore(myTeamCnt, opTeamCnt);
    }

    void SetScore(int myTeamCnt, int opTeamCnt)
    {
        // Each side has five icon slots named "1" to "5", and slots up to the live count are
        // shown. For example, 3 live units shows slots 1 to 3 and hides 4 and 5.
        for (int i = 1; i <= 5; i++)
        {
            if (i <= myTeamCnt)
            {
                nodes["GOMyTeamIconGrp"].transform.Find(i.ToString()).gameObject.SetActive(true);
            }
            else
            {
                nodes["GOMyTeamIconGrp"].transform.Find(i.ToString()).gameObject.SetActive(false);
            }

            if (i <= opTeamCnt)
            {
                nodes["GOOpponentIconGrp"].transform.Find(i.ToString()).gameObject.SetActive(true);
            }
            else
            {
                nodes["GOOpponentIconGrp"].transform.Find(i.ToString()).gameObject.SetActive(false);
            }
        }
    }

    void SetMyTeam()
    {
        nodes["LBMyTeamName"].Label.text = Global.Data.User.Nick;
    }

    void SetOpponentTeam()
    {
        nodes["LBOpponentName"].Label.text = Global.Data.User.pvpInfo.account.nick;
    }

    void SetMyTeamStageRankMedal()
    {
        // The medal is hidden first, so it stays hidden when the rank is 0 or no icon name is
        // found.
        nodes["SPMyTeamMedal"].GameObject.SetActive(false);

        int stageRank = Global.Data.Ranking.GetMyStageRank();
        if (stageRank != 0)
        {
            var medalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(stageRank);
            if (!string.IsNullOrEmpty(medalIconName))
            {
                nodes["SPMyTeamMedal"].Sprite.gameObject.SetActive(true);
                nodes["SPMyTeamMedal"].Sprite.spriteName = medalIconName;
            }
        }
    }

    void SetOpponentStageRankMedal()
    {
        nodes["SPOpponentMedal"].GameObject.SetActive(false);

        // The opponent's rank is looked up by the nickname stored in the user's pvpInfo.
        int stageRank = Global.Data.Ranking.GetStageRank(Global.Data.User.pvpInfo.account.nick);
        if (stageRank != 0)
        {
            var medalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(stageRank);
            if (!string.IsNullOrEmpty(medalIconName))
            {
                nodes["SPOpponentMedal"].Sprite.gameObject.SetActive(true);
                nodes["SPOpponentMedal"].Sprite.spriteName = medalIconName;
            }
        }
    }

    void SetRageInfo(int count, float RageGuage)
    {
        // There are three charge bars. Bars up to count are full with their icons shown, the next
        // bar shows the gauge out of 100, and the rest are empty. For example, count 1 with gauge
        // 40 gives bar 1 full, bar 2 at 0.4 and bar 3 at 0.
        for (int i = 1; i <= 3; i++)
        {
            string rageName = "SPCharingFront_" + i;
            string iconName = "SPCharingIcon_" + i;

            if (i <= count)
            {
                nodes[rageName].Sprite.fillAmount = 1f;
                nodes[iconName].GameObject.SetActive(true);
            }
            else
            {
                nodes[iconName].GameObject.SetActive(false);
                nodes[rageName].Sprite.fillAmount = 0f;

                if (i == (count + 1))
                {
                    nodes[rageName].Sprite.fillAmount = RageGuage / 100f;
                }
            }
        }
    }

    #region Update

    /// <summary>
    /// Loops with no exit of its own; each pass waits 0.1 seconds, then refreshes the rage bars and
    /// the timer.
    /// </summary>
    IEnumerator CRPvPTimer()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            // Exceptions are caught inside the loop so one failed refresh does not end the
            // coroutine.
            try
            {
                if (nodes == null)
                {
                    nodes = Global.Manager.UI.Util.GetAllChild(transform);
                }
                // Rage bars are skipped while there is no current battle, but the timer still
                // updates.
                if (Global.Manager.Battle.Now != null)
                {
                    SetRageInfo(Global.Manager.Battle.Now.RageCount, Global.Manager.Battle.Now.RageGuage);
                }
                SetTimer();
            }
            catch (Exception e)
            {
                AppLogger.OnException(e, false);
            }
        }
    }

    #endregion

    void SetScreenResolution()
    {
        if (Global.IsIPhoneX())
        {
            UIWidget widget = leftAnchorPivotObject.GetComponent<UIWidget>();
            widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
        }
    }

    void OnClickGiveUpButton()
    {
        // Giving up is offered only in the BATTLE stage state; clicks in any other state do
        // nothing.
        if (Global.Manager.Battle.Now.State == STAGE_STATE.BATTLE)
        {
            // The give-up request is sent only after the player confirms in the confirmation
            // panel.
            System.Action onConfirm = () =>
            {
                Global.Manager.Battle.PvP.OnConfirmGiveUp();
            };

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, "UI_ETC_140", Global.Manager.UI.Util.UIText("UI_Exit_Confirm"), onConfirm);
        }
    }
}
