/*
 * Shows the result of a finished kingdom battle: clear or fail text, the boss portrait, title and
 * remaining health, the top three damage dealers and, on success, the base and random rewards.
 * Init reads the server reply and a success flag from its data array and derives the stage row
 * index and the difficulty. SetData then runs the four section setters, each of which reads the
 * kingdomIdx and difficulty fields set just before. Rank rows and reward slots are created on
 * first use and reused on later Init calls. A coroutine leaves the panel after five seconds the
 * same way the quit button does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Global;
using Core.BigInt;
using Core.Utils;
using App.Net;
using App.Game;

using TBL.Data;
using Table;

using App.Enum;

using App.UI;

public class CKResultPanel : TSBasePanel {
    /// <summary>
    /// One serialized title variant. SetBossInfo shows only the variant whose array index equals
    /// the difficulty's integer value.
    /// </summary>
    [Serializable]
    public class Title {
        [SerializeField] private GameObject go;
        [SerializeField] private UILabel label;

        public void SetActive(bool b) {
            this.go.SetActive(b);
        }

        /// <summary>
        /// Puts the boss name on its own line, followed by a text chosen by difficulty.
        /// </summary>
        public void SetData(string boss_name, CapsuleKingdomDifficulty difficulty) {
            if(difficulty == CapsuleKingdomDifficulty.Bug) {
                label.text = StringBuilderManager.GetStr(
                    StringBuilderManager.Add(StringBuilderManager.AddLine(StringBuilderManager.Str(boss_name)), Global.Manager.UI.Util.UIText("UI_Kindom_18"))
                );
            }else {
                label.text = StringBuilderManager.GetStr(
                    StringBuilderManager.Add(StringBuilderManager.AddLine(StringBuilderManager.Str(boss_name)), Global.Manager.UI.Util.UIText("UI_KINGDOM_017"))
                );
            }
        }
    }

    /// <summary>
    /// Indexed by the difficulty's integer value. If the array is shorter than that value, no title
    /// is shown.
    /// </summary>
    [SerializeField] Title[] uiSetTitles;
    /// <summary>
    /// Fail visuals, one per difficulty, indexed the same way and shown only on failure.
    /// </summary>
    [SerializeField] GameObject[] uiSetFailObjs;
    [SerializeField] UISprite bossBackgroundFxImg;
    [SerializeField] private UILabel labelStage;

    Dictionary<string, App.UI.UnityNode> nodes;
    /// <summary>
    /// The server reply to the clear. On success, baseList and randList supply the rewards shown.
    /// </summary>
    KingdomClear.Ack resultData;
    private List<GameObject> damageRankItems;
    private List<CKResultItem> rewardItems;
    private CKResultItem baseRewardItem;
    bool success;
    /// <summary>
    /// Row index into the CapsuleKingdom table for the stage being reported.
    /// </summary>
    int kingdomIdx;
    CapsuleKingdomDifficulty difficulty;
    /// <summary>
    /// Damage per user, keyed by the integer form of each damage entry's key. It is rebuilt on
    /// every call to SetDamageRankList.
    /// </summary>
    Dictionary<int, Core.BigInt.BigInteger> damageMap;
    Core.BigInt.BigInteger totalDamage;
    List<CCapsuleKingdomReward> ckTableInfos;
    /// <summary>
    /// Tints for the boss background effect, one per difficulty.
    /// </summary>
    readonly Color difficultyColorBug = new Color(0.47843137f, 0.1764706f, 1f);
    readonly Color difficultyColorNormal = new Color(0.3882353f, 0.08627451f, 1f);
    /// <summary>
    /// data[0] is the clear reply and data[1] the success flag. If the array is shorter, the values
    /// from the previous Init are kept.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data) {
        base.Init(panel, data);

        // A null nodes field marks the first run: child lookups, the two lists and the click
        // handler are set up once per panel instance.
        if (nodes == null) {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            this.damageRankItems = new List<GameObject>();
            this.rewardItems = new List<CKResultItem>();
            SetClickEvent();
        }
        if(data.Length > 0) {
            this.resultData = (KingdomClear.Ack)data[0];
        }
        if(data.Length > 1) {
            this.success = (bool)data[1];
        }
        // On success the row before the user's current idx is shown; on failure, the current row.
        // For example, idx 8 gives row 7 after a clear and row 8 after a loss.
        if(this.success) {
            this.kingdomIdx = Global.Data.User.KingdomInfo.idx - 1;
        }else {
            this.kingdomIdx = Global.Data.User.KingdomInfo.idx;
        }

        // Rows at or above the Kingdom_Difficulty_Change_Stage constant are Normal and rows below
        // it are Bug. With a constant of 11, row 10 is Bug and row 11 is Normal.
        difficulty = CapsuleKingdomDifficulty.Bug;
        if(this.kingdomIdx >= (int)Singleton<Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value) {
            difficulty = CapsuleKingdomDifficulty.Normal;
        }
        this.bossBackgroundFxImg.color = (difficulty == CapsuleKingdomDifficulty.Bug) ? this.difficultyColorBug : this.difficultyColorNormal;
        SetData();

        // Started on every Init, so the panel leaves after five seconds even without input.
        this.StartCoroutine(CRQuit());
    }

    void SetData() {
        SetResult();
        SetBossInfo();
        SetDamageRankList();
        SetRewardInfo();
    }

    void SetResult() {
        if(success == true) {
            nodes["LBClear"].Label.text = Global.Manager.UI.Util.UIText("UI_Kindom_9");
        }else {
            nodes["LBClear"].Label.text = Global.Manager.UI.Util.UIText("UI_Kindom_10");
        }
    }

    /// <summary>
    /// A nonzero CostumID takes the portrait atlas and sprite from the costume row instead of the
    /// kingdom row.
    /// </summary>
    void SetBossInfo() {
        CCapsuleKingdom capsuleKingdomInfo = Singleton<Manager>.Inst.Reader.CapsuleKingdom[this.kingdomIdx];
        if(capsuleKingdomInfo.CostumID == 0) {
            nodes["SPCharacterIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(capsuleKingdomInfo.CharacterBigIconPath);
            nodes["SPCharacterIcon"].Sprite.spriteName = capsuleKingdomInfo.CharacterBigIcon;
        }else {
            CCostume costumeInfo = Singleton<Manager>.Inst.Reader.Costume[capsuleKingdomInfo.CostumID];
            nodes["SPCharacterIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(costumeInfo.CharacterBigIconPath);
            nodes["SPCharacterIcon"].Sprite.spriteName = costumeInfo.CharacterBigIcon;
        }
        var bossInfo = Singleton<Manager>.Inst.Reader.Monster[capsuleKingdomInfo.BossID];
        // Every title variant receives the name, but only the one that matches the difficulty is
        // visible.
        for(int i = 0; i < this.uiSetTitles.Length; i++) {
            this.uiSetTitles[i].SetActive(i == (int)(this.difficulty));
            this.uiSetTitles[i].SetData(bossInfo.Name, this.difficulty);
        }
        int stage = capsuleKingdomInfo.Stage;
        if(difficulty == CapsuleKingdomDifficulty.Bug) {
            this.labelStage.text = Global.Manager.UI.Util.UIText("UI_Kindom_5") + " " + stage.ToString();
        }else {
            // Normal stages are numbered from 1. With a constant of 11, stage 11 shows 11 - 10 = 1
            // and stage 15 shows 5.
            this.labelStage.text = Global.Manager.UI.Util.UIText("UI_Kindom_5") + " " + (stage - ((int)Singleton<Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value - 1)).ToString();
        }

        // The running battle must be a CapsuleKingdom; otherwise the cast throws
        // InvalidCastException.
        App.Game.CapsuleKingdom ck = (App.Game.CapsuleKingdom)Global.Manager.Battle.Now;
        Core.BigInt.BigInteger currHp = ck.GetBossHp();
        double hpRate                           = MonsterUtil.GetMonsterHPRate(currHp, ck.GetBossMaxHp(), capsuleKingdomInfo.MonsterLevelInc);

        var hpBarImg = nodes["GOSliderHp"].GameObject.GetComponent<UISlider>();
        // A clear forces zero health and 0% regardless of the value stored in the battle.
        if(success == true) {
            currHp = new Core.BigInt.BigInteger(0L);
            hpRate = 0;
        }

        // The rate is printed as a percentage with two decimals; a rate of 0.1234 prints 12.34%.
        nodes["LBHPNum"].Label.text = currHp.ToDisplay(false) + " (" + (hpRate * 100).ToString("0.00") + "%)";
        hpBarImg.value = (float)hpRate;
    }

    /// <summary>
    /// Copies the battle's damage per user into damageMap while summing totalDamage, then fills up
    /// to three rank rows in descending order of damage.
    /// </summary>
    void SetDamageRankList() {
        CCapsuleKingdom capsuleKingdomInfo = Singleton<Manager>.Inst.Reader.CapsuleKingdom[this.kingdomIdx];
        this.totalDamage = new Core.BigInt.BigInteger();
        this.damageMap = new Dictionary<int, Core.BigInt.BigInteger>();
        App.Game.CapsuleKingdom ck = (App.Game.CapsuleKingdom)Global.Manager.Battle.Now;
        foreach(var item in ck.GetDamage()) {
            int uidx = Convert.ToInt32(item.Key);
            // If a key converts to a user index that is already present, only the first entry
            // counts. Later duplicates are skipped and are not added to the total.
            if(this.damageMap.ContainsKey(uidx)) {
                continue;
            }else {
                // Stores a new BigInteger built from the entry's value, and adds that copy to the
                // total.
                Core.BigInt.BigInteger value = new Core.BigInt.BigInteger((Core.BigInt.BigInteger)item.Value);
                this.damageMap.Add(uidx, value);
                this.totalDamage += value;
            }
        }

        // Hides every existing row first, so a shorter list than last time leaves no old rows
        // visible.
        for(int i = 0; i < this.damageRankItems.Count; i++) {
            this.damageRankItems[i].gameObject.SetActive(false);
        }
        List<KeyValuePair<int, Core.BigInt.BigInteger>> sortedDamageList = new List<KeyValuePair<int, Core.BigInt.BigInteger>>(this.damageMap);
        // CompareDamage places the larger value first, so the list is in descending order.
        sortedDamageList.Sort((KeyValuePair<int, Core.BigInt.BigInteger> first, KeyValuePair<int, Core.BigInt.BigInteger> next) => this.CompareDamage(first.Value, next.Value));

        var e = sortedDamageList.GetEnumerator();
        int count = 0;
        while(e.MoveNext()) {
            // At most three entries are shown.
            if(count >= 3) {
                break;
            }
            // A row is instantiated only when the pool has none free at this position. Both
            // branches pass rank count + 1, the user's damage, the total and the level increment
            // to Init.
            if(count >= this.damageRankItems.Count) {
                var item = Global.Manager.Resource.LoadUiResource("UI/Raid/RaidResultDamageItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GODamageRankGrid"].GameObject, item, -1);
                this.damageRankItems.Add(item);
                var raidDamageItem = item.GetComponent<RaidResultDamageItem>();
                raidDamageItem.Init(e.Current.Key, count + 1, e.Current.Value, this.totalDamage, capsuleKingdomInfo.MonsterLevelInc);
            }else {
                var item = this.damageRankItems[count];
                item.SetActive(true);
                var raidDamageItem = item.GetComponent<RaidResultDamageItem>();
                raidDamageItem.Init(e.Current.Key, count + 1, e.Current.Value, this.totalDamage, capsuleKingdomInfo.MonsterLevelInc);
            }
            count++;
        }
        e.Dispose();
        // Lays the grid out again after rows were shown, hidden or added.
        nodes["GODamageRankGrid"].GameObject.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Returns 1 when x is not greater than y and -1 otherwise. For example, x 50 and y 20 gives
    /// -1, so 50 sorts ahead of 20.
    /// </summary>
    public int CompareDamage(Core.BigInt.BigInteger x, Core.BigInt.BigInteger y) {
        if(x <= y) {
            return 1;
        }

        return -1;
    }

    /// <summary>
    /// On failure, hides the rewards and shows only the fail object for the current difficulty. On
    /// success, fills the base slot from baseList[0] and up to three random slots from randList.
    /// </summary>
    void SetRewardInfo() {
        if(success == false) {
            nodes["GOReward"].GameObject.SetActive(false);

            for(int i = 0; i < this.uiSetFailObjs.Length; i++) {
                this.uiSetFailObjs[i].SetActive(i == (int)(this.difficulty));
            }
            return;
        }

        CCapsuleKingdom capsuleKingdomInfo = Singleton<Manager>.Inst.Reader.CapsuleKingdom[this.kingdomIdx];
        this.ckTableInfos = Singleton<Manager>.Inst.GenData.CKReward[capsuleKingdomInfo.Reward];

        for(int i = 0; i < this.uiSetFailObjs.Length; i++) {
            this.uiSetFailObjs[i].SetActive(false);
        }
        this.nodes["GOReward"].GameObject.SetActive(true);

        // The three random slots are built once under the grid and reused on later calls.
        if(this.rewardItems.Count <= 0) {
            for(int i = 0; i < 3; i++) {
                var item = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKResultItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GORewardItemGrid"].GameObject, item, -1);
                CKResultItem resultItem = new CKResultItem(item);
                this.rewardItems.Add(resultItem);
            }
        }
        if(baseRewardItem == null) {
            var item = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKResultItem", true);
            Global.Manager.UI.Util.SetChild(nodes["GORewardItem"].GameObject, item, -1);
            baseRewardItem = new CKResultItem(item);
        }

        baseRewardItem.SetActive(true);
        // On success, baseList must hold at least one entry; index 0 is read without a check.
        RewardItem rewardItem_1 = this.resultData.baseList[0];
        baseRewardItem.Init(rewardItem_1, true);

        int k = 0;
        // Slots beyond randList.Count are hidden.
        for(int j = 0; j < this.resultData.randList.Count; j++) {
            // Once all three slots are used, the remaining randList entries are skipped. With five
            // entries, only the first three appear.
            if(rewardItems.Count <= k) {
                continue;
            }
            rewardItems[k].SetActive(true);
            RewardItem rewardItem_2 = this.resultData.randList[j];
            rewardItems[k].Init(rewardItem_2, false);
            k++;
        }
        // With one random reward, slots 1 and 2 are hidden here.
        for(; k < rewardItems.Count; k++) {
            rewardItems[k].SetActive(false);
        }

        nodes["GORewardItemGrid"].GameObject.GetComponent<UIGrid>().Reposition();
    }

    void SetClickEvent() {
        nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
    }

    /// <summary>
    /// Sets the guild contribution refresh flag, then loads the stage scene.
    /// </summary>
    void OnClickCloseBtn() {
        Global.Data.Guild.GuildContributionListRefresh = true;
        Global.Manager.UI.Panel.LoadStageScene(false);
    }

    /// <summary>
    /// Waits five seconds of scaled time, then leaves exactly as the quit button does.
    /// </summary>
    IEnumerator CRQuit() {
        yield return new WaitForSeconds(5f);
        OnClickCloseBtn();
    }
}
