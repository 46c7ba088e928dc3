/*
 * Shows one pet slot through two states: empty when the id is not in the user's Pets, and "exist"
 * otherwise. Init stores the owning GameInfoPanel, a character index and the pet id, then Refresh
 * picks the state. Entering ExistState fills the name, grade, leader, equip, deck, stat list and
 * button states from the user's pet inventory and the data tables. To do this it reads petId and
 * tableIndex from the owning PetInfo through StateBehaviour. Button clicks either open another
 * panel with a callback or forward directly to GameInfoPanel, which carries out leader, level-up,
 * release and effect-change actions. Lock toggling is a server request whose success reply updates
 * the local pet and the lock icons. After the exist state is entered, a delayed call re-lays out
 * the stat grid and refreshes an open change-effect panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TBL.Data;
using App.Net;
using Core.Utils;
using UnityEngine;
using App.Enum;
using Table;

public class PetInfo : StateBehaviour<PetInfo>
{
    [Serializable]
    private class EmptyState : StateBase
    {
    }

    [Serializable]
    private class ExistState : StateBase
    {
        /// <summary>
        /// Exposed so the outer DelayedRefresh can re-lay out the stat grid.
        /// </summary>
        public UIGrid TableEffect
        {
            get { return gridStats; }
        }

        private readonly List<GameObject> effectTitleObjects = new List<GameObject>();
        private readonly List<GameObject> effectDescObjects = new List<GameObject>();
        /// <summary>
        /// Pooled rows currently under gridStats, despawned and cleared at the start of each
        /// LoadStats so rows do not pile up across entries.
        /// </summary>
        private readonly List<PetStatsListItem> petStatsListItems = new List<PetStatsListItem>();
        [SerializeField] private UISprite spriteNameBackground;
        [SerializeField] private UISprite iconGrade;
        [SerializeField] private UILabel labelPetName;
        [SerializeField] private UILabel labelPetGrade;
        [SerializeField] private UIButton buttonInfo;
        [SerializeField] private GameObject objLeader;
        [SerializeField] private UIButton buttonLeader;
        [SerializeField] private UILabel labelLeader;
        [SerializeField] private GameObject objLeaderCheckMark;
        [SerializeField] private GameObject objDisableLeader;
        [SerializeField] private UISprite spriteIconColorBackground;
        [SerializeField] private UISprite spriteIcon;
        [SerializeField] private GameObject objEquipped;
        [SerializeField] private UILabel labelLevel;
        [SerializeField] private UITweener tweenLevelUp;
        [SerializeField] private UIGrid gridDeck;
        [SerializeField] private UIGrid gridStats;
        [SerializeField] private UIButton buttonChangeEffect;
        [SerializeField] private UILabel labelChangeEffectCost;
        [SerializeField] private UIButton buttonRelease;
        [SerializeField] private UIButton buttonLevelUp;
        [SerializeField] private GameObject objLevelUpNormal;
        [SerializeField] private GameObject objLevelUpMax;
        [SerializeField] private UILabel labelLevelUpCost;

        public override void OnCreate()
        {
            // EventDelegate.Set replaces any existing handlers, so binding here happens once per
            // state.
            EventDelegate.Set(buttonInfo.onClick, OnClickInfo);
            EventDelegate.Set(buttonLeader.onClick, OnClickLeader);
            EventDelegate.Set(buttonChangeEffect.onClick, OnClickChangeEffectButton);
            EventDelegate.Set(buttonRelease.onClick, OnClickReleaseButton);
            EventDelegate.Set(buttonLevelUp.onClick, OnClickLevelUpButton);
        }

        public override void OnEnter()
        {
            // StateBehaviour is the owning PetInfo; tableIndex must already be set by Refresh,
            // which happens before SetState.
            Pet          pet        = Global.Data.User.PetInven[StateBehaviour.petId];
            TBL.Data.CPets petTable = Singleton<Table.Manager>.Inst.Reader.Pets[StateBehaviour.tableIndex];

            // 등급에 따른 이름 배경
            spriteNameBackground.spriteName = PetUtil.GetPetNameBackgroundIconName(StateBehaviour.petId);

            // 등급아이콘
            iconGrade.spriteName = PetUtil.GetGradeIconName(StateBehaviour.petId);

            // 펫이름
            labelPetName.text = petTable.Name;

            // 펫등급
            labelPetGrade.text = PetUtil.GetLocalizedGradeName(StateBehaviour.petId);
            // Grade info is indexed by the pet's grade number, for both the name color here and
            // the circle color below.
            labelPetGrade.color = Global.Manager.UI.Data.GradeInfo[pet.grade.ToInt()].gradeName;

            // 리더 체크마크
            objLeaderCheckMark.SetActive(pet.leader);

            // 가림막
            objDisableLeader.SetActive(!pet.equip);

            // 리더 버튼
            labelLeader.text = pet.leader ?
                Singleton<Table.Manager>.Inst.Reader.UIText["UI_Pet_Leader"].Text :
                Singleton<Table.Manager>.Inst.Reader.UIText["UI_Pet_Leader_Select"].Text;

            // 테두리 동그라미 색
            spriteIconColorBackground.color = Global.Manager.UI.Data.GradeInfo[pet.grade.ToInt()].outCir;

            // 펫 아이콘
            spriteIcon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + petTable.AtlasName);
            spriteIcon.spriteName = petTable.PetIcon;
            spriteIcon.MakePixelPerfect();

            // 장착 체크마크
            objEquipped.SetActive(pet.equip);

            // 레벨
            labelLevel.text = string.Format("Lv.{0}/{1}", pet.level.ToInt(), PetUtil.GetMaxLevel(StateBehaviour.petId));

            // 덱 아이콘
            ToggleDeckIcons();

            // 스탯
            LoadStats();

            // 이펙트 변경 버튼
            int cost = PetUtil.GetChangeEffectCost(StateBehaviour.petId);
            // A cost of 0 or less disables the button and shows "-", matching the change-effect
            // panel.
            buttonChangeEffect.isEnabled = 0 < cost;
            labelChangeEffectCost.text = (0 < cost) ? cost.ToString() : "-";

            // 놓아주기 버튼
            buttonRelease.isEnabled = !pet.equip && !pet.isLock;

            // 레벨업 버튼
            buttonLevelUp.isEnabled = PetUtil.CanLevelUp(StateBehaviour.petId);
            // Exactly one of the normal and max-level graphics is shown.
            objLevelUpNormal.SetActive(!PetUtil.IsMaxLevel(StateBehaviour.petId));
            objLevelUpMax.SetActive(PetUtil.IsMaxLevel(StateBehaviour.petId));

            // 강화 비용
            Core.BigInt.BigInteger cost2 = new Core.BigInt.BigInteger((long)PetUtil.GetLevelUpCost(StateBehaviour.petId));
            labelLevelUpCost.text = cost2.ToDisplay();
        }

        private void OnClickInfo()
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_INFO_PANEL);
        }

        private void OnClickLeader()
        {
            Pet pet = Global.Data.User.PetInven[StateBehaviour.petId];
            // Only an equipped pet that is not already leader can be made leader; the check mark
            // and label change before GameInfoPanel is told.
            if(!pet.equip || pet.leader)
            {
                return;
            }

            objLeaderCheckMark.SetActive(true);
            labelLeader.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Pet_Leader"].Text;

            StateBehaviour.gameInfoPanel.OnSetLeader();
        }

        private void OnClickChangeEffectButton()
        {
            // The data order, pet id then Action, is what PetChangeEffectPanel.Init reads as
            // data[0] and data[1].
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_CHANGE_DRUG_PANEL, new object[] { 
                StateBehaviour.petId,
                new System.Action(() => {
                    StateBehaviour.gameInfoPanel.OnChangeEffectPet();
                })
            });
        }

        private void OnClickReleaseButton()
        {
            // 보상
            Pet pet = Global.Data.User.PetInven[StateBehaviour.petId];
            // The reward row is indexed by pet level, and the drug amount by grade minus one, so
            // grade 1 reads index 0.
            var release_reward = Singleton<Table.Manager>.Inst.Reader.PetReleaseReward[pet.level.ToInt()];
            var changeDrug = release_reward.ChangeDrugReward(pet.grade.ToInt() - 1);

            RewardList rewards = new RewardList();
            // The pet box is always offered; the change-drug asset is added only when its amount
            // is positive.
            rewards.Add(new RewardItem { type = (int)REWARD_TYPE.BAG_PET, count = 1, value = release_reward.BoxID });
            if ( 0 < changeDrug)
                rewards.Add(new RewardItem { type = (int)REWARD_TYPE.ASSET, count = changeDrug });

            // Reward Open Panel
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_RELEASE_PANEL, new object[] { StateBehaviour.petId, rewards, new System.Action(() => {
                StateBehaviour.gameInfoPanel.OnReleasePet();
            })});
        }

        private void OnClickLevelUpButton()
        {
            // Checked again at click time; when the pet cannot level up, the click does nothing.
            if(!PetUtil.CanLevelUp(StateBehaviour.petId))
            {
                return;
            }

            // Resetting before playing restarts the tween on every click, even mid-animation.
            tweenLevelUp.ResetToBeginning();
            tweenLevelUp.PlayForward();

            StateBehaviour.gameInfoPanel.OnLevelUpPet();
        }

        private void ToggleDeckIcons()
        {
            // Groups are named SetGrp1, SetGrp2, and so on, in DECK_SLOT declaration order, so the
            // third enum value maps to "SetGrp3"; missing groups are skipped.
            int i = 1;
            foreach(var deckSlot in (DECK_SLOT[])Enum.GetValues(typeof(DECK_SLOT)))
            {
                bool equipped = PetUtil.IsEquippedDeck((int)deckSlot, StateBehaviour.petId);

                var setGrp = gridDeck.transform.Find("SetGrp" + i);
                if(setGrp != null)
                {
                    setGrp.gameObject.SetActive(equipped);
                }

                ++i;
            }

            gridDeck.Reposition();
        }

        private void LoadStats()
        {
            // Despawn last entry's rows before rebuilding, since the list is rebuilt on every
            // enter.
            petStatsListItems.ForEach(statsItem => SimplePool.Despawn(statsItem.gameObject));
            petStatsListItems.Clear();

            Pet pet = Global.Data.User.PetInven[StateBehaviour.petId];

            // Leader Effect
            SetStatsTitle("UI_Pet_Leader_Effect");
            // Leader effects are passives whose table entry has IsLeader above 0; at least one row
            // is reserved, empty if none exist.
            PopulateEffectDescObjTillCount(pet.passiveList.Where(passive => Singleton<Table.Manager>.Inst.Reader.PetsPassive.ContainsKey(passive.id) &&  0 < Singleton<Table.Manager>.Inst.Reader.PetsPassive[passive.id].IsLeader), 1);

            // Basic Skill
            SetStatsTitle("UI_Equip_Effect");
            // Base-skill, non-leader passives get at least two rows.
            PopulateEffectDescObjTillCount(pet.passiveList.Where(passive => passive.baseSkill && Singleton<Table.Manager>.Inst.Reader.PetsPassive.ContainsKey(passive.id) && Singleton<Table.Manager>.Inst.Reader.PetsPassive[passive.id].IsLeader == 0), 2);

            // Added Effect
            SetStatsTitle("UI_Add_Equip_Effect");
            // Extra effects are listed with no padding.
            pet.passiveList.Where(passive => !passive.baseSkill).ForEach(effect =>
            {
                AddEffectDescObject(effect);
            });

            var petGrade = Singleton<Table.Manager>.Inst.Reader.Pet_Grade[pet.grade.ToInt()];
            // Each unlock level not yet reached adds a row: a "needs level" text when it is within
            // the grade's level cap, or an empty row beyond the cap. For example, at level 10 with
            // unlock levels 20 and 40 and a cap of 30, the list gets one "needs 20" row and one
            // empty row.
            for(int i = 0; i < petGrade.AddEffectNeedLevelLength; ++i)
            {
                int needLevel = petGrade.AddEffectNeedLevel(i);
                if(pet.level.ToInt() < needLevel)
                {
                    if(needLevel <= petGrade.LvCap)
                    {
                        SetStatsDesc(string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), needLevel), string.Empty);
                    }
                    else
                    {
                        SetStatsDescEmpty();
                    }
                }
            }

			// Lay out only after every row is added; DelayedRefresh repeats this after a short
			// delay.
			gridStats.Reposition();
        }

        private void SetStatsTitle(string code)
        {
            var item = CreatePetStatsListItem();
            item.SetTitle(code);
            petStatsListItems.Add(item);
        }

        private void SetStatsDesc(string type, string value)
        {
            var item = CreatePetStatsListItem();
            item.SetDesc(type, value);
            petStatsListItems.Add(item);
        }

        private void SetStatsDesc(PetPassive effect)
        {
            // Ids missing from the passive table add no row.
            if(!Singleton<Table.Manager>.Inst.Reader.PetsPassive.ContainsKey(effect.id))
            {
                return;
            }

            var target = (STAT_TARGET)Singleton<Table.Manager>.Inst.Reader.PetsPassive[effect.id].Target;
            var stat = (STATS)Singleton<Table.Manager>.Inst.Reader.PetsPassive[effect.id].Type;

            SetStatsDesc(PetUtil.GetStatTypeString(target, stat), PetUtil.GetStatValueString(target, stat, effect.value));
        }

        private void SetStatsDescEmpty()
        {
            var item = CreatePetStatsListItem();
            item.SetEmptyDesc();
            petStatsListItems.Add(item);
        }

        private PetStatsListItem CreatePetStatsListItem()
        {
			// The prefab is loaded by path and spawned from the pool; SetParent with false keeps
			// the prefab's local transform under the grid.
			GameObject petStatsListItem = Resources.Load("UI/Pet/PetStatsListItem") as GameObject;
            var item = SimplePool.Spawn(petStatsListItem, Vector3.zero, Quaternion.identity).GetComponent<PetStatsListItem>();
			item.transform.SetParent(gridStats.transform, false);
            // Moved last so rows follow creation order among the grid's children.
            item.transform.SetAsLastSibling();
            item.gameObject.SetActive(true);
            return item;
        }

        private void PopulateEffectDescObjTillCount(IEnumerable<PetPassive> effects, int reservedCount)
        {
            effects.ForEach(effect => {
                AddEffectDescObject(effect);
            });

            // Pads with empty rows up to reservedCount: no effects with a reserve of 1 gives one
            // empty row, and 3 effects with a reserve of 2 gives none. The count includes effects
            // skipped for missing table ids.
            Enumerable.Range(0, Mathf.Max(0, reservedCount - effects.Count())).ForEach(_ =>
            {
                SetStatsDescEmpty();
            });
        }

        private void AddEffectDescObject(PetPassive effect)
        {
            if(!Singleton<Table.Manager>.Inst.Reader.PetsPassive.ContainsKey(effect.id))
            {
                return;
            }

            var target = (STAT_TARGET)Singleton<Table.Manager>.Inst.Reader.PetsPassive[effect.id].Target;
            var stat = (STATS)Singleton<Table.Manager>.Inst.Reader.PetsPassive[effect.id].Type;

            SetStatsDesc(PetUtil.GetStatTypeString(target, stat), PetUtil.GetStatValueString(target, stat, effect.value));
        }
    }

    /// <summary>
    /// Lock and unlock indicators; PetLockReflashEvent keeps exactly one of them visible.
    /// </summary>
    [SerializeField] private GameObject m_petLockObject = null;
    [SerializeField] private GameObject m_petUnLockObject = null;

    [SerializeField] private EmptyState emptyState = null;
    [SerializeField] private ExistState existState = null;

    /// <summary>
    /// Set by Init and read by both states through StateBehaviour.
    /// </summary>
    private GameInfoPanel gameInfoPanel;
    private int characterIndex;
    private long petId;
    private int tableIndex;

    public void DisActive()
    {
        gameObject.SetActive(false);
    }

    public void OnActive()
    {
        gameObject.SetActive(true);
    }

    public void Init(GameInfoPanel gameInfoPanel, int characterIndex, long petId)
    {
        this.gameInfoPanel = gameInfoPanel;
        this.characterIndex = characterIndex;
        this.petId = petId;

        Refresh();
    }

    public void Refresh()
    {
        // Presence is checked in Pets, while display code reads PetInven by the same id.
        if(!Global.Data.User.Pets.ContainsKey(petId))
        {
            SetState(emptyState);
        }
        else
        {
			PetLockReflashEvent();
            // Must be set before SetState, because ExistState.OnEnter reads the table row by this
            // index.
            tableIndex = Global.Data.User.Pets[petId].Idx;
            SetState(existState);
            // Invoke finds the method by name string, so renaming DelayedRefresh would silently
            // stop this call.
            Invoke( "DelayedRefresh", 0.1f);
        }
    }
    
    public void OnClickPetLockButton()
    {
      Pet pet = Global.Data.User.PetInven[petId];
      // Requests the opposite of the current lock state; local data changes only when the reply
      // arrives.
      var req = new PetLockUnlock.Req(petId, !pet.isLock);
      Singleton<App.Net.ApiTrans>.Inst.Push(req, PetLockRecv);
    }

    private void PetLockRecv(string result, string reply, ReqBase reqBase)
    {
        // Any result other than "success" leaves the local data and icons unchanged.
        if(result.Equals("success") == false)
            return;

        var ack = NJson.Decode<PetLockUnlock.Ack>(reply);

        if (ack.resultCode == PetLockUnlock.ResultCode.SUCCESS)
        {
            // The pet is updated by the id in the reply, then the icons are refreshed for this
            // slot's pet and an event is sent so scroll lists can redraw.
            Global.Data.User.PetInven[ack.petId].isLock = ack.isLock;

            PetLockReflashEvent();

            Singleton<GameEventManager>.Inst.DispatchEventWithoutData(CALL_EVENT_TYPE.PET_LOCK_SCROLL_REFLASH);
            return ;
        }
        else if (ack.resultCode == PetLockUnlock.ResultCode.NOT_FIND_PET)
        {

        }
    }
    /// <summary>
    /// 새로고침후 UI포지션 재조정
    /// </summary>
    private void DelayedRefresh()
    {
        // If the change-effect panel is open, its Refresh runs here, letting its particles play
        // when the drug count changed.
        existState.TableEffect.Reposition();
        if (Global.Manager.UI.Panel.IsActive(UI_PANEL.PET_CHANGE_DRUG_PANEL))
        {
            var panel = Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.PET_CHANGE_DRUG_PANEL);
            panel.GetComponent<PetChangeEffectPanel>().Refresh();
        }
    }

	private void PetLockReflashEvent()
	{
		Pet pet = Global.Data.User.PetInven[petId];

		m_petLockObject.SetActive(pet.isLock);
		m_petUnLockObject.SetActive(!pet.isLock);
	}

    protected override void RegisterStates()
    {
        // Both states must be registered before SetState can switch between them.
        RegisterState(emptyState);
        RegisterState(existState);
    }
}
