/*
 * Shows the upcoming kingdom stage before a battle: boss name, portrait and health, the stage
 * number and the reward list, plus a button that asks the server to begin. Init looks up the table
 * row for the user's current idx and derives the difficulty. SetData then fills the boss, reward
 * and stage sections from that row. Reward slots are kept in a list across calls and reused by
 * position. A successful begin reply is stored on the user data, the kingdom panel is pushed onto
 * the panel stack and the battle scene loads. Any other result shows a popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TBL.Data;
using Table;
using static Global;
using Core.Utils;
using Core.BigInt;
using App.Enum;
using App.Net;
using App.UI;

public class CKRewardConfirmPanel : TSBasePanel {
    [Serializable]
    public class TitleInfo {
        [SerializeField] private GameObject go;
        [SerializeField] private UILabel labelStage;

        public void SetActive(bool b) {
            this.go.SetActive(b);
        }

        /// <summary>
        /// Writes the label only when this variant is active, so SetActive must come first, as it
        /// does in SetStageInfo. Normal stages are numbered from 1 relative to the change constant.
        /// </summary>
        public void SetData(int n, CapsuleKingdomDifficulty difficulty) {
            if(this.go.activeSelf) {
                if(difficulty == CapsuleKingdomDifficulty.Bug) {
                    this.labelStage.text = Global.Manager.UI.Util.UIText("UI_Kindom_5") + " " + n.ToString();
                }else {
                    this.labelStage.text = Global.Manager.UI.Util.UIText("UI_Kindom_5") + " " + (n - ((int)Singleton<Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value - 1)).ToString();
                }
            }
        }
    }

    [Serializable]
    public class BossInfo {
        [SerializeField] private GameObject go;
        [SerializeField] private UISprite iconBoss;

        public void SetActive(bool b) {
            this.go.SetActive(b);
        }

        /// <summary>
        /// Also writes only when this variant is active, so the same call order applies.
        /// </summary>
        public void SetData(string sp) {
            if(this.go.activeSelf) {
                this.iconBoss.spriteName = sp;
            }
        }
    }

    [SerializeField] TitleInfo[] uiSetTitleInfos;
    [SerializeField] BossInfo [] uiSetBossInfos;

    Dictionary<string, App.UI.UnityNode> nodes;
    CCapsuleKingdom ckTableInfo;
    CapsuleKingdomDifficulty difficulty;
    /// <summary>
    /// Reward slots that are reused across Init calls. The list is created on the first
    /// SetRewardInfo.
    /// </summary>
    private List<CKRewardItem> rewardItems;

    public override void Init(UI_PANEL panel, params object[] data) {
        base.Init(panel, data);
        if(nodes == null) {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            SetClickEvent();
        }

        // The user's current idx is used with no offset.
        ckTableInfo = Singleton<Manager>.Inst.Reader.CapsuleKingdom[Global.Data.User.KingdomInfo.idx];

        difficulty = CapsuleKingdomDifficulty.Bug;
        // idx at or above the change constant means Normal; below it means Bug.
        if(Global.Data.User.KingdomInfo.idx >= (int)Singleton<Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value) {
            difficulty = CapsuleKingdomDifficulty.Normal;
        }

        SetData();
    }

    void SetData() {
        SetBossInfo();
        SetRewardInfo();
        SetStageInfo();
    }

    void SetBossInfo() {
        CMonster bossMonster = Singleton<Manager>.Inst.Reader.Monster[this.ckTableInfo.BossID];
        nodes["LBBossName"].Label.text = bossMonster.Name;

        // The costume icon replaces the kingdom icon when CostumID is nonzero.
        string iconName = this.ckTableInfo.CharacterIcon;
        if(this.ckTableInfo.CostumID != 0) {
            var costume = Singleton<Manager>.Inst.Reader.Costume[this.ckTableInfo.CostumID];
            iconName = costume.CharacterIcon;
        }
        for(int i = 0; i < this.uiSetBossInfos.Length; i++) {
            this.uiSetBossInfos[i].SetActive(i == (int)(this.difficulty));
            this.uiSetBossInfos[i].SetData(iconName);
        }

        CMonster monsterInfo = Singleton<Manager>.Inst.Reader.Monster[ckTableInfo.BossID];

        // HP and curHP both come from the monster's base HP, its HPinc and the stage's level
        // increment. No battle state is read here.
        Core.BigInt.BigInteger HP               = MonsterUtil.GetMonsterHP((Core.BigInt.BigInteger)(monsterInfo.HP), monsterInfo.HPinc, ckTableInfo.MonsterLevelInc);
        Core.BigInt.BigInteger curHP            = MonsterUtil.GetMonsterHP((Core.BigInt.BigInteger)(monsterInfo.HP), monsterInfo.HPinc, ckTableInfo.MonsterLevelInc);
        double hpRate                           = MonsterUtil.GetMonsterHPRate((Core.BigInt.BigInteger)(monsterInfo.HP), (Core.BigInt.BigInteger)(monsterInfo.HP), monsterInfo.HPinc, ckTableInfo.MonsterLevelInc);

        var hpRateStr = (hpRate * 100).ToString("0.00");

        nodes["LBHPNum"].Label.text = curHP.ToDisplay(false) + " / " + HP.ToDisplay(false) + " ( " + hpRateStr + " % )";
    }

    void SetStageInfo() {
        for(int i = 0; i < this.uiSetTitleInfos.Length; i++) {
            this.uiSetTitleInfos[i].SetActive(i == (int)(this.difficulty));
            this.uiSetTitleInfos[i].SetData(ckTableInfo.Stage, this.difficulty);
        }
    }

    /// <summary>
    /// Lists rewards in two passes over the stage's reward rows: first every row whose RewardType
    /// is not 1, then every row whose RewardType is not 2. A row of any other type appears in both
    /// passes. All slots are hidden first and then reused by position n; new ones are created when
    /// the list runs out.
    /// </summary>
    void SetRewardInfo() {
        if(this.rewardItems == null) {
            this.rewardItems = new List<CKRewardItem>();
        }

        for(int i = 0; i < this.rewardItems.Count; i++) {
            this.rewardItems[i].SetActive(false);
        }

        List<CCapsuleKingdomReward> rewardTableInfos = Singleton<Manager>.Inst.GenData.CKReward[this.ckTableInfo.Reward];
        int n = 0;
        for(int i = 0; i < rewardTableInfos.Count; i++) {
            if(rewardTableInfos[i].RewardType == 1) {
                continue;
            }
            if(this.rewardItems.Count <= n) {
                var item = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKRewardItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GORewardGrid"].GameObject, item, -1);
                CKRewardItem rewardItem = new CKRewardItem(item, true);
                rewardItem.SetActive(true);
                rewardItem.Init(rewardTableInfos[i].EventType, rewardTableInfos[i].RewardCount, rewardTableInfos[i].ClassType);
                this.rewardItems.Add(rewardItem);
                // Only first-pass slots get a multiplier: the user's rewards entry at the same
                // position n, or 1 when that list is shorter. For example, with two entries, the
                // third slot gets 1.
                if(Global.Data.User.KingdomInfo.rewards.Count > n) {
                    this.rewardItems[n].SetMultiply(Global.Data.User.KingdomInfo.rewards[n]);
                }else {
                    this.rewardItems[n].SetMultiply(1);
                }
            }else {
                this.rewardItems[n].SetActive(true);
                this.rewardItems[n].Init(rewardTableInfos[i].EventType, rewardTableInfos[i].RewardCount, rewardTableInfos[i].ClassType);
                if(Global.Data.User.KingdomInfo.rewards.Count > n) {
                    this.rewardItems[n].SetMultiply(Global.Data.User.KingdomInfo.rewards[n]);
                }else {
                    this.rewardItems[n].SetMultiply(1);
                }
            }
            n++;
        }
        // Second-pass slots continue at the n where the first pass stopped, and they are
        // initialised without a SetMultiply call.
        for(int i = 0; i < rewardTableInfos.Count; i++) {
            if(rewardTableInfos[i].RewardType == 2) {
                continue;
            }
            if(this.rewardItems.Count <= n) {
                var item = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKRewardItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GORewardGrid"].GameObject, item, -1);
                CKRewardItem rewardItem = new CKRewardItem(item, true);
                this.rewardItems.Add(rewardItem);
            }
            this.rewardItems[n].SetActive(true);
            this.rewardItems[n].Init(rewardTableInfos[i].EventType, rewardTableInfos[i].RewardCount, rewardTableInfos[i].ClassType);
            n++;
        }

        var uiGrid = nodes["GORewardGrid"].GameObject.GetComponent<UIGrid>();
        // Unity's object truth check treats a missing grid component as false, so Reposition is
        // skipped when there is no grid.
        if(uiGrid) {
            uiGrid.Reposition();
        }
    }

    /// <summary>
    /// Each button's handlers are cleared before adding, so repeated setup does not stack
    /// callbacks.
    /// </summary>
    void SetClickEvent() {
        nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GOStartRaidBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOStartRaidBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickStartBtn);
    }

    void OnClickCloseBtn() {
        EndPanel();
    }

    void OnClickStartBtn() {
        StartCKBattle();
    }

    /// <summary>
    /// Sends the current idx and joins list and shows a connecting panel while waiting. The
    /// callback closes that panel whatever the result.
    /// </summary>
    void StartCKBattle() {
        KingdomBegin.Req req = new KingdomBegin.Req();
        req.idx = Global.Data.User.KingdomInfo.idx;
        req.joins = Global.Data.User.KingdomInfo.joins;

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
        Singleton<ApiTrans>.Inst.Push(req, (result, reply, reqBase) => {
            var panel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
            var connecting = panel.GetComponent<SubBasePanel>();
            connecting.EndPanel();
            // Only the literal "success" decodes the reply. Any other result string is passed
            // through UIText as the body of the popup.
            if (result == "success") {
                KingdomBegin.Ack ack = NJson.Decode<KingdomBegin.Ack>(reply);
                // CK_PANEL is pushed onto the panel stack before the battle scene loads.
                Global.Manager.UI.Panel.stackPanel.Push(UI_PANEL.CK_PANEL);

                Global.Data.User.CKBegin = ack;
                Global.Manager.UI.Panel.LoadScene("CapsuleKingdom", false);
                
            }else {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            }
        });
    }
}
