/*
 * Shows the offline reward summary in one of two layouts, chosen by the first Init argument, and
 * lets the player either confirm it or request the doubled reward. Init caches the child nodes of
 * both groups, dims the main panel if it is active, and SetData shows only the matching group and
 * fills its labels from the shared offline reward data. The bonus button sends a double-reward
 * request, and its reply updates the diamond balance and applies the reward. Both buttons end in
 * ClosePanel, which clears the offline reward data before ending the panel.
 */
using Core.BigInt;
using Core.Utils;
using App.Enum;
using DG.Tweening;
using Firebase.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UNI = App.UI;
using App;
using TBL = Table;

public class OfflineRewardPanel : TSBasePanel
{
    public Transform tfNormalGrp;
    public Transform tfJumpGrp;
    /// <summary>
    /// Child nodes keyed by name. The fill methods look up fixed keys such as "LBBox01" or
    /// "LBCandy3", so a missing child makes the dictionary indexer throw.
    /// </summary>
    Dictionary<string, UNI.UnityNode> normalGrpNode;
    Dictionary<string, UNI.UnityNode> jumpGrpNode;
    /// <summary>
    /// Set from data[0] on every Init and read by SetData to pick the layout.
    /// </summary>
    TYPE nowType;
    public enum TYPE
    {
        NOMRAL,
        JUMP,
    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Both maps are filled together, so checking one is enough. A reused panel keeps the maps
        // from its first Init.
        if (normalGrpNode == null)
        {
            normalGrpNode = Global.Manager.UI.Util.GetAllChild(tfNormalGrp);
            jumpGrpNode = Global.Manager.UI.Util.GetAllChild(tfJumpGrp);
        }

        // data must hold at least one element, and that element must be a boxed TYPE. Otherwise
        // this line throws.
        nowType = (TYPE)data[0];

        if (Global.Manager.UI.Panel.IsActive(UI_PANEL.MAIN_PANEL))
        {
            MainPanel mainPanel = (MainPanel)(Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL]);
            mainPanel.SetAlphaPanel(true);
        }

        SetData();
    }

    public override void EndPanel()
    {
        // The follow-up popups are requested before the base class ends the panel.
        EventUtil.ShowEventPopupConditionally();
        EventUtil.ShowMonthlyVipPopup(false, true, true);
        base.EndPanel();
    }

    void SetData()
    {
        // Both groups are hidden first, so a reused panel never keeps the previous layout visible.
        // A type that matches neither branch leaves both hidden.
        tfNormalGrp.gameObject.SetActive(false);
        tfJumpGrp.gameObject.SetActive(false);

        if (nowType == TYPE.NOMRAL)
        {
            tfNormalGrp.gameObject.SetActive(true);
            SetNormalData();
        }
        else if (nowType == TYPE.JUMP)
        {
            tfJumpGrp.gameObject.SetActive(true);
            SetJumpData();
        }

    }

    void SetNormalData()
    {
        var offReward = Global.Data.OffRewards;

        normalGrpNode["LBStage"].Label.text = offReward.stage.ToString();
        normalGrpNode["LBGold"].Label.text = offReward.gainGolds.ToDisplay();
        // Box rewards are grouped by the BoxType of the first ArmBox entry for each id, and ids
        // missing from the table are skipped. For example, ids with counts 2 and 3 that share
        // BoxType 200 give "+5" on LBBox02.
        var iter1 = offReward.box.GetEnumerator();
        var boxDict = new Dictionary<int, int>();
        while (iter1.MoveNext())
        {
            int id = Convert.ToInt32(iter1.Current.Key);
            int value = iter1.Current.Value;
            if (!Singleton<Table.Manager>.Inst.GenData.ArmBox.ContainsKey(id))
                continue;
            var table = Singleton<Table.Manager>.Inst.GenData.ArmBox.GetBox(id)[0];
            if (!boxDict.ContainsKey(table.BoxType))
            {
                boxDict.Add(table.BoxType, value);
            }
            else
            {
                boxDict[table.BoxType] += value;
            }
        }
        // Only the five labels LBBox01 to LBBox05 exist. They map to box types 100 to 500 (i *
        // 100), so any other box type is never shown.
        for (int i = 1; i <= 5; i++)
        {
            UILabel lb = normalGrpNode["LBBox0" + i].Label;
            int boxType = i * 100;
            if (boxDict.ContainsKey(boxType))
            {
                lb.text = "+" + boxDict[boxType];
            }
            else
            {
                lb.text = "0";
            }
        }
        // Candy labels are numbered from 1 in the enumeration order of the GuildCandy table, so
        // there must be one label per table row. Candy with no reward entry shows 0.
        var iter = Singleton<Table.Manager>.Inst.Reader.GuildCandy.GetEnumerator();
        int startId = 1;
        while (iter.MoveNext())
        {
            int key = iter.Current.Key;
            float value = (offReward.candy != null && offReward.candy.ContainsKey(key)) ? (int)offReward.candy[key] : 0;
            normalGrpNode["LBCandy" + startId++].Label.text = new BigInteger(value).ToString("n0");
        }
        var cost = Global.Manager.Battle.Now.GetOffDoubleCost();
        normalGrpNode["LBCost"].Label.text = cost.ToDisplay();
        // When diamonds fall short of the doubling cost, the cover is shown and the click handler
        // is removed, so the button does nothing.
        if (Global.Data.User.Assets[ASSET.DIAMOND].Value < cost)
        {
            normalGrpNode["GOCoverBg"].GameObject.SetActive(true);
            UIEventListener.Get(normalGrpNode["GOGoldBonusBtn"].GameObject).onClick = null;
        }
        else
        {
            normalGrpNode["GOCoverBg"].GameObject.SetActive(false);
            UIEventListener.Get(normalGrpNode["GOGoldBonusBtn"].GameObject).onClick = BonusBtnClick;
        }
        UIEventListener.Get(normalGrpNode["GOConfirmBtn"].GameObject).onClick = ClosePanel;
    }

    void SetJumpData()
    {
        var offReward = Global.Data.OffRewards;
        jumpGrpNode["LBStage"].Label.text = string.Format("{0} (+{1})", offReward.stageNo, offReward.stage);
        jumpGrpNode["LBGold"].Label.text = offReward.gainGolds.ToDisplay();
        // Stages gained by the paid jump beyond the current stage, clamped at zero. With stageNo
        // 40 and doubleJump 55 the label reads "55 (+15)". With doubleJump 30 it reads "30 (+0)".
        int stage = offReward.doubleJump - offReward.stageNo;
        if (stage < 0) stage = 0;
        jumpGrpNode["LBJumpStage"].Label.text = string.Format("{0} (+{1})", offReward.doubleJump, stage);
        jumpGrpNode["LBJumpGold"].Label.text = offReward.gainGolds.ToDisplay();
        var iter1 = offReward.box.GetEnumerator();
        var boxDict = new Dictionary<int, int>();
        while (iter1.MoveNext())
        {
            int id = Convert.ToInt32(iter1.Current.Key);
            int value = iter1.Current.Value;
            if (!Singleton<Table.Manager>.Inst.GenData.ArmBox.ContainsKey(id)) continue;
            var table = Singleton<Table.Manager>.Inst.GenData.ArmBox.GetBox(id)[0];
            if (!boxDict.ContainsKey(table.BoxType))
            {
                boxDict.Add(table.BoxType, value);
            }
            else
            {
                boxDict[table.BoxType] += value;
            }
        }
        for (int i = 1; i <= 5; i++)
        {
            UILabel lb = jumpGrpNode["LBBox0" + i].Label;
            int boxType = i * 100;
            if (boxDict.ContainsKey(boxType))
            {
                lb.text = string.Format("+{0}", boxDict[boxType]);
            }
            else
            {
                lb.text = "0";
            }
        }
        var iter = Singleton<Table.Manager>.Inst.Reader.GuildCandy.GetEnumerator();
        int startId = 1;
        while (iter.MoveNext())
        {
            int key = iter.Current.Key;
            float value = (offReward.candy != null && offReward.candy.ContainsKey(key)) ? (int)offReward.candy[key] : 0;
            jumpGrpNode["LBCandy" + startId++].Label.text = new BigInteger(value).ToString("n0");
        }
        var cost = Global.Manager.Battle.Now.GetOffDoubleCost();
        jumpGrpNode["LBCost"].Label.text = cost.ToDisplay();
        // In the jump layout, the button is disabled only when diamonds are short and the gold
        // gain is also zero or less. If either condition fails, the button stays active.
        if (Global.Data.User.Assets[ASSET.DIAMOND].Value < cost && offReward.gainGolds <= (BigInteger)0)
        {
            jumpGrpNode["GOCoverBg"].GameObject.SetActive(true);
            UIEventListener.Get(jumpGrpNode["GOBonusBtn"].GameObject).onClick = null;
        }
        else
        {
            jumpGrpNode["GOCoverBg"].GameObject.SetActive(false);
            UIEventListener.Get(jumpGrpNode["GOBonusBtn"].GameObject).onClick = BonusBtnClick;
        }
        UIEventListener.Get(jumpGrpNode["GOConfirmBtn"].GameObject).onClick = ClosePanel;
    }

    void BonusBtnClick(GameObject go)
    {
        var offReward = Global.Data.OffRewards;
        // The jump is applied locally only when a jump target exists and lies beyond the current
        // stage.
        if (offReward.doubleJump > 0 && offReward.stageNo < offReward.doubleJump)
        {
            Global.Manager.Battle.Now.JumpOffReward();
        }
        if (Global.Data.User.IsPlayingPlanet)
        {
            // The request type follows IsPlayingPlanet. RewardResp reads the same flag to choose
            // the matching ack type.
            Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.PlanetDoubleOffReward.Req(), RewardResp);
        }
        else
        {
            Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.DoubleOffReward.Req(), RewardResp);
        }
        // The panel closes and clears OffRewards right after the request is queued, so RewardResp
        // works only from the server reply.
        ClosePanel(go);
    }

    void RewardResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        // This result is dropped silently. Any other error is raised before the reply is decoded.
        if (result == "__not_existed_reward") return;
        Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);
        if (Global.Data.User.IsPlayingPlanet)
        {
            var ack = NJson.Decode<App.Net.PlanetDoubleOffReward.Ack>(reply);
            // The diamond balance is updated only when the reply carries a remain block. The
            // analytics event logs the absolute value of its cost as the amount spent.
            if (ack.remain != null)
                Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value);
            Global.Data.User.ApplyOffReward(ack, false);
            if (ack.remain != null)
            {
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Parameter(FirebaseAnalytics.ParameterItemName, "PlanetDoubleOffReward"),
                    new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, ASSET.DIAMOND.ToString()),
                    new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.remain.cost))));
            }
        }
        else
        {
            var ack = NJson.Decode<App.Net.DoubleOffReward.Ack>(reply);
            if (ack.remain != null)
                Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value);
            Global.Data.User.ApplyOffReward(ack, false);
            if (ack.remain != null)
            {
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Parameter(FirebaseAnalytics.ParameterItemName, "DoubleOffReward"),
                    new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, ASSET.DIAMOND.ToString()),
                    new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.remain.cost))));
            }
        }
    }

    void ClosePanel(GameObject go)
    {
        // The shared reward data is cleared before the panel ends, so a later open does not reuse
        // stale values.
        Global.Data.OffRewards.Clear();
        EndPanel();
    }
}
