/*
 * Drives one slot in a pet list that is in one of four states: reserve, locked, empty, or holding
 * a pet. The Init methods store the owning PetList and slot data and then switch state, and each
 * nested state reads those values back through StateBehaviour when it is entered. Clicks go back
 * to PetList: selecting works only while a pet is shown, unlocking only when the diamond balance
 * covers the cost, and equipping from the pet state. Selecting an item also raises its panel above
 * its siblings under the parent panel.
 */
using App;
using static Global;
using Core.BigInt;
using UnityEngine;
using App.Enum;
using System;
using Table;
using Core.Utils;
using App.Net;


public class PetItem : StateBehaviour<PetItem>
{
    [SerializeField] ReserveState      reserveState;
    [SerializeField] LockState         lockState;
    [SerializeField] EmptyState        emptyState;
    [SerializeField] ExistState        existState;
    [SerializeField] UIPanel           panel;
    [SerializeField] UIPanel           parentPanel;

    PetList    petList;
    int        characterIndex;
    /// <summary>
    /// Zero marks a slot with no pet; InitForEmpty and InitForLock set it, while InitForReserve
    /// leaves all stored values as they were.
    /// </summary>
    long       petId;
    int        unlockCost;

    public long PetId => petId;
    public bool Selected { get => existState.Selected; set => existState.Selected = value; }
    public bool Equipped { get => existState.Equipped; set => existState.Equipped = value; }

    public void InitForPet(PetList petList, int characterIndex, long petId)
    {
        this.petList = petList;
        this.characterIndex = characterIndex;
        this.petId = petId;
        SetState(this.existState);
    }

    public void InitForEmpty(PetList petList)
    {
        this.petList = petList;
        petId = 0;
        SetState(this.emptyState);
    }

    public void InitForLock(PetList petList, int unlockCost)
    {
        this.petList = petList;
        this.unlockCost = unlockCost;
        petId = 0;
        SetState(this.lockState);
    }

    public void InitForReserve()
    {
        SetState(this.reserveState);
    }

    /// <summary>
    /// Every state must be registered here before SetState can switch to it.
    /// </summary>
    protected override void RegisterStates()
    {
        RegisterState(reserveState);
        RegisterState(lockState);
        RegisterState(emptyState);
        RegisterState(existState);
    }


    public void OnClickSelect()
    {
        // Clicks in the reserve, locked or empty states are ignored.
        if (CurrentState == existState)
        {
            petList.OnSelectPetItem(this);
        }
    }


    [Serializable]
    private class ReserveState : StateBase { }


    [Serializable]
    private class LockState : StateBase
    {
        [SerializeField] UIButton buttonUnlock;
        [SerializeField] UILabel labelUnlockCost;

        public override void OnCreate()
        {
            EventDelegate.Set(buttonUnlock.onClick, OnClickUnlockButton);
        }

        public override void OnEnter()
        {
            // Enables the button only if diamonds are at least the cost, checked when the locked
            // state is entered.
            buttonUnlock.isEnabled = (BigInteger)StateBehaviour.unlockCost <= Data.User.Assets[ASSET.DIAMOND].Value;
            labelUnlockCost.text = StateBehaviour.unlockCost.ToString();
        }

        private void OnClickUnlockButton()
        {
            // Checks the balance again at click time, since it can change after OnEnter enabled
            // the button.
            if (Data.User.Assets[ASSET.DIAMOND].Value < (BigInteger)StateBehaviour.unlockCost)
                return;

            StateBehaviour.petList.OnUnlockSlot(StateBehaviour);
        }
    }


    [Serializable]
    private class EmptyState : StateBase { }


    [Serializable]
    private class ExistState : StateBase
    {
        [SerializeField] UISprite        spriteBackground;
        [SerializeField] UISprite        spritePlanetIconBG;
        [SerializeField] UISprite        spriteGrade;
        [SerializeField] UISprite        spritePlanet;
        [SerializeField] UISprite        spriteIcon;
        [SerializeField] UILabel         labelLevel;
        [SerializeField] UIProgressBar   progressLevelUp;
        [SerializeField] UILabel         labelLevelUpCost;
        [SerializeField] GameObject lockObject;
        [SerializeField] GameObject objSelect;
        [SerializeField] GameObject objEquipBtnGrp;
        [SerializeField] GameObject objUnequipBtnGrp;
        [SerializeField] GameObject objEquipped;
        [SerializeField] UIButton   buttonEquip;

        /// <summary>
        /// A selected item draws two above the parent panel and an unselected one draws one above
        /// it, so with a parent order of 10 the selected item gets 12 and the others 11. Selecting
        /// also refreshes the equip buttons.
        /// </summary>
        public bool Selected { get => objSelect.activeSelf; set { objSelect.SetActive(value); if (value){ StateBehaviour.panel.sortingOrder = StateBehaviour.parentPanel.sortingOrder + 2; StateBehaviour.panel.depth = StateBehaviour.parentPanel.depth + 2; RefreshEquipUI(Equipped); } else { StateBehaviour.panel.sortingOrder = StateBehaviour.parentPanel.sortingOrder + 1; StateBehaviour.panel.depth = StateBehaviour.parentPanel.depth + 1;} } }
        public bool Equipped { get => objEquipped.activeSelf; set { objEquipped.SetActive(value); RefreshEquipUI(value);} }

        public override void OnCreate()
        {
            EventDelegate.Set(buttonEquip.onClick, OnClickEquipButton);
            // Starting unselected sets the panel's order and depth to parent plus one.
            Selected = false;
        }

        public override void OnEnter()
        {
            // The inventory is keyed by petId, and pet.idx then selects the pet's table row.
            var pet = Data.User.PetInven[StateBehaviour.petId];
            var gPet = Singleton<Table.Manager>.Inst.Reader.Pets[pet.idx];

            lockObject.SetActive(pet.isLock);
            
            spriteBackground.color = Global.Manager.UI.Data.GradeInfo[pet.grade.ToInt()].icon;
            spritePlanetIconBG.color = Global.Manager.UI.Data.GradeInfo[pet.grade.ToInt()].icon;
            spriteGrade.spriteName = PetUtil.GetGradeIconName(StateBehaviour.petId);
            PetUtil.SetPlanetIcon(StateBehaviour.petId, spritePlanet);
            PetUtil.SetPetIcon(StateBehaviour.petId, spriteIcon);
            spriteIcon.MakePixelPerfect();
            labelLevel.text = pet.level.ToInt().ToString();

            // A pet at max level or with a zero cost shows a full bar and no cost text. This
            // branch also keeps the division below from using a zero divisor.
            if (PetUtil.IsMaxLevel(StateBehaviour.petId) || PetUtil.GetLevelUpCost(StateBehaviour.petId) == 0)
            {
                progressLevelUp.value = 1f;
                labelLevelUpCost.text = string.Empty;
            }
            else
            {
                // For example, 30 food against a cost of 120 gives 0.25, and 200 food clamps to 1.
                progressLevelUp.value = Mathf.Clamp01(Data.User.Assets[ASSET.PET_FOOD].Value.ToFloat() / PetUtil.GetLevelUpCost(StateBehaviour.petId));
                labelLevelUpCost.text = string.Format("{0}/{1}", Data.User.Assets[ASSET.PET_FOOD].Value.ToDisplay(false), new BigInteger(PetUtil.GetLevelUpCost(StateBehaviour.petId)).ToDisplay(false));
            }
            
            // Going through the setter shows the equipped marker and swaps the equip and unequip
            // button groups.
            Equipped = Data.User.PetInven[StateBehaviour.petId].equip;
        }

        private void OnClickEquipButton()
        {
            StateBehaviour.petList.OnEquipPetItem(StateBehaviour);
        }

        /// <summary>
        /// An equipped pet shows the unequip group and disables the equip button; otherwise the
        /// equip group is shown and the button is enabled.
        /// </summary>
        private void RefreshEquipUI(bool equipped)
        {
            if (equipped)
            {
                objEquipBtnGrp.SetActive(false);
                objUnequipBtnGrp.SetActive(true);
                buttonEquip.isEnabled = false;
            }
            else
            {
                objEquipBtnGrp.SetActive(true);
                objUnequipBtnGrp.SetActive(false);
                buttonEquip.isEnabled = true;
            }
        }
    }
}
