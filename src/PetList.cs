/*
 * Builds a scrollable grid of slot items for one character's pets. Items are added in order: one
 * for each owned pet whose preferred dealer is that character, then empty open slots, then one
 * purchasable lock slot, then reserve slots up to the table-defined total. Items come from a pool
 * and are all despawned and respawned on each Refresh, so an index into the list holds only until
 * the next refresh. Selection, equip and unlock events are passed to the owning GameInfoPanel,
 * which Init must supply before Refresh or any selection call runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Table;
using App;
using Core.Utils;
using App.Net;

public class PetList : MonoBehaviour
{
    [SerializeField] private GameObject objPetItemSource;
    [SerializeField] private UIScrollView scrollView;
    [SerializeField] private UIGrid gridPetItems;

    private GameInfoPanel gameInfoPanel;
    private int characterIndex;
    private PetItem selectedPetItem;
    private List<PetItem> petItems = new List<PetItem>();

    public int SelectedPetItemIndex => petItems.IndexOf(selectedPetItem);

    /// <summary>
    /// Deferred query, so each access re-filters the inventory and sees current pet ownership.
    /// </summary>
    private IEnumerable<Pet> Pets => Global.Data.User.PetInven.Values.Where(pet => pet.preferredDealer == characterIndex);
    /// <summary>
    /// Reads the row for the next slot to open: with 2 slots already unlocked this is Pet_Inven key
    /// 3.
    /// </summary>
    private int UnlockCost => Singleton<Manager>.Inst.Reader.Pet_Inven[UnlockSlotCount + 1].OpenDiamondCost;
    private int UnlockSlotCount
        => Global.Manager.UI.Data.Unit[characterIndex].isHelper ? Global.Data.User.HelperInven[characterIndex].petSlotUnlockCount : Global.Data.User.CharacterInven[characterIndex].petSlotUnlockCount;
    private static int DefaultOpenSlotCount => (int)Singleton<Manager>.Inst.Reader.CONST["DefaultPetSlotCount"].Value;
    private static int MaxUnlockSlotCount => Singleton<Manager>.Inst.Reader.Pet_Inven.Keys.Max();
    /// <summary>
    /// Treats the largest Pet_Inven key as the number of unlockable slots, e.g. 4 default plus a
    /// max key of 6 gives 10 slots in all.
    /// </summary>
    private static int TotalSlotCount => DefaultOpenSlotCount + MaxUnlockSlotCount;

    private void Awake()
    {
        // The template stays hidden; only pooled clones are activated in CreatePetItem.
        objPetItemSource.SetActive(false);
    }

    public void Init(GameInfoPanel gameInfoPanel, int characterIndex)
    {
        this.gameInfoPanel = gameInfoPanel;
        this.characterIndex = characterIndex;

        scrollView.ResetPosition();

        Refresh();
    }

    public void Refresh(int slotIndex = -1)
    {
        // Every previous item goes back to the pool before rebuilding, so the list never mixes
        // stale and new items.
        petItems.ForEach(petItem => SimplePool.Despawn(petItem.gameObject));
        petItems.Clear();

        foreach (var pet in Pets)
        {
            var petItem = CreatePetItem();
            petItem.InitForPet(this, characterIndex, pet.petId);
            petItems.Add(petItem);
        }

        // Open slots minus owned pets: 4 default plus 2 unlocked with 3 pets gives 3 empty items.
        var emptyCount = DefaultOpenSlotCount + UnlockSlotCount - Pets.Count();
        Enumerable.Range(0, emptyCount).ForEach(_ =>
        {
            var petItem = CreatePetItem();
            petItem.InitForEmpty(this);
            petItems.Add(petItem);
        });

        // With 10 total and 6 open, lockCount is 4: one lock item showing the next price and three
        // reserve items; once every slot is open it is 0 and neither kind is added.
        var lockCount = TotalSlotCount - (DefaultOpenSlotCount + UnlockSlotCount);
        if (0 < lockCount)
        {
            var petItem = CreatePetItem();
            petItem.InitForLock(this, Singleton<Manager>.Inst.Reader.Pet_Inven[UnlockSlotCount + 1].OpenDiamondCost); ;
            petItems.Add(petItem);
        }

        // Max keeps the range count at zero when lockCount is 0, since the lock item already took
        // one of the locked slots.
        Enumerable.Range(0, Mathf.Max(lockCount - 1, 0)).ForEach(_ =>
        {
            var petItem = CreatePetItem();
            petItem.InitForReserve();
            petItems.Add(petItem);
        });

        gridPetItems.Reposition();

        petItems.ForEach(petItem => petItem.Selected = false);
        // Selection is restored only when a slot index is given; ElementAtOrDefault returns null
        // for an out-of-range index, which clears the selection.
        if (0 <= slotIndex)
        {
            OnSelectPetItem(petItems.ElementAtOrDefault(slotIndex));
        }
    }

    public void OnSelectPetItem(PetItem petItem)
    {
        if (selectedPetItem != null)
        {
            selectedPetItem.Selected = false;
        }

        selectedPetItem = petItem;
        if (selectedPetItem != null)
        {
            selectedPetItem.Selected = true;
            gameInfoPanel.OnSelectPet(petItem.PetId);
        }
        else
            gameInfoPanel.OnSelectPet(0);
    }

    public void OnEquipPetItem(PetItem petItem)
    {
        // Clears the flag on whichever item carries the unit's recorded equipped pet id; if none
        // matches, only the new item changes.
        var oldItem = petItems.Find(item => item.PetId == Global.Manager.UI.Data.Unit[characterIndex].Base.EquippedPetId);
        if (oldItem != null)
        {
            oldItem.Equipped = false;
        }

        petItem.Equipped = true;

        gameInfoPanel.OnEquipPet();
    }

    public void OnRemovePet(long petId)
    {
        var index = petItems.FindIndex(item => item.PetId == petId);
        if (0 <= index)
        {
            SimplePool.Despawn(petItems[index].gameObject);
            petItems.RemoveAt(index);
            // After RemoveAt the next item slides into the same index and becomes selected;
            // removing the last item selects null, which reports pet id 0.
            OnSelectPetItem(petItems.ElementAtOrDefault(index));

            gridPetItems.Reposition();
        }
    }

    public void OnUnlockSlot(PetItem petItem)
    {
        // The panel is told the price for the slot being opened before the item becomes empty.
        gameInfoPanel.OnUnlockPetSlot(UnlockCost);

        petItem.InitForEmpty(this);

        // The item after the unlocked one becomes the new lock slot; UnlockCost is read again
        // here, so it shows the following price only once UnlockSlotCount has grown.
        var lockItem = petItems.ElementAtOrDefault(petItems.IndexOf(petItem) + 1);
        if (lockItem != null)
        {
            lockItem.InitForLock(this, UnlockCost);
        }
    }

    public void DisActive()
    {
        gameObject.SetActive(false);
    }

    public void OnActive()
    {
        gameObject.SetActive(true);
    }

    private PetItem CreatePetItem()
    {
        var petItem = SimplePool.Spawn(objPetItemSource, Vector3.zero, Quaternion.identity).GetComponent<PetItem>();
        // Parenting with worldPositionStays false gives grid-local placement, and SetAsLastSibling
        // keeps the child order the same as the list order for Reposition.
        petItem.transform.SetParent(gridPetItems.transform, false);
        petItem.transform.SetAsLastSibling();
        petItem.gameObject.SetActive(true);
        return petItem;
    }
}
