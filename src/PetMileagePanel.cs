/*
 * Shows the pets that a planet's mileage can be exchanged for, lets the player pick one, and sends
 * the exchange request to the server. Init stores the planet index and calls SetData, which
 * rebuilds the pooled list items and focuses item 1. SetFocus marks the chosen item and decides
 * which of the two buttons to show, based on the mileage total and whether the pet's first
 * character type is owned. OnClickAcquireButton finds the selected pet by the same item index, and
 * on a decoded reply stores the new mileage map, closes this panel and shows the hatching result.
 */
using System;
using System.Collections.Generic;
using Table;
using static Global;

using UnityEngine;

using App.Net;
using App.Enum;

public class PetMileagePanel : TSBasePanel
{
    [SerializeField]
    UIScrollView scrollView;
    [SerializeField]
    UIGrid gridPetItem;
    [SerializeField]
    GameObject objAcquireDescription;
    
    [SerializeField]
    UIButton buttonAcquire;

    [SerializeField]
    UIButton buttonNotEnoughMileage;

    [SerializeField]
    UILabel EnoughConditionLabel;

    int planetIndex;
    int selectedPetItemIndex;
    int selectedpetpreffereddealer_id;

    List<PetMileageListItem> items = new List<PetMileageListItem>();
    static Action<PetMileageListItem> apt = null;

    public override void Init(UI_PANEL panel, params object[] arguments)
    {
        base.Init(panel, arguments);

        // The first argument must be a boxed int, or this cast throws.
        planetIndex = (int)arguments[0];

        // Item indices are 1-based slot positions (see i + 1 below), so 1 is the first slot.
        selectedPetItemIndex = 1;

        SetData();
    }

    void SetData()
    {
        int charge = App.Manager.PetMileageManager.GetData(planetIndex).mileage;

        // Returning the old items to the pool first keeps repeated SetData calls from stacking
        // duplicates under the grid.
        items.ForEach(i => Core.Utils.SimplePool.Despawn(i.gameObject));
        items.Clear();

        int[] petIndices = App.Manager.PetMileageManager.GetPetIndicesAcquirable(planetIndex);

        for (int i = 0; i < petIndices.Length; i++)
        {
            // A zero entry is skipped, but its slot number is still used up. For example, {0, 7,
            // 9} creates items 2 and 3, and the default focus of 1 then matches no item.
            if (petIndices[i] == 0)
                continue;

            PetMileageListItem item = CreateListItem();
            // ItemIndex is the slot position that SetFocus and OnClickAcquireButton match against.
            item.Init(i + 1, planetIndex, petIndices[i]);

            items.Add(item);
        }

        // Layout runs once, after all children are added, and the scroll view is then reset to the
        // start of the list.
        gridPetItem.Reposition();
        scrollView.ResetPosition();

        SetFocus(selectedPetItemIndex);
    }

    PetMileageListItem CreateListItem()
    {
        GameObject prefab = Resources.Load("UI/Planet/PetMileageListItem") as GameObject;
        PetMileageListItem item = Core.Utils.SimplePool.Spawn(prefab, Vector3.zero, Quaternion.identity).GetComponent<PetMileageListItem>();
        item.transform.SetParent(gridPetItem.transform, false);
        item.transform.SetAsLastSibling();
        item.gameObject.SetActive(true);

        return item;
    }

    public void SetFocus(int itemIdx)
    {
        selectedPetItemIndex = itemIdx;

        for (int i = 0; i < items.Count; i++)
        {
            items[i].SetFocus(selectedPetItemIndex);
        }

        int charge = App.Manager.PetMileageManager.GetData(planetIndex).mileage;
        // Mileage counts as enough at or above MaxMileage. With a max of 100, a charge of 100 is
        // enough and 99 is not.
        bool enoughCharge = (App.Manager.PetMileageManager.MaxMileage <= charge);

        
        int petId = 0;

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].ItemIndex == selectedPetItemIndex)
            {
                petId = items[i].PetIndex;
                break;
            }
        }

        // When no item matches the selection, the buttons and the label keep their previous state.
        if (petId != 0)
        {
            var petData = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Pets[petId];
            selectedpetpreffereddealer_id = petData.CharacterType(0);

            // The pet's first character type counts as owned if it is in either the helper
            // inventory or the character inventory.
            bool hasCharacter = Global.Data.User.HelperInven.ContainsKey(selectedpetpreffereddealer_id) || Global.Data.User.CharacterInven.ContainsKey(selectedpetpreffereddealer_id);
            buttonAcquire.gameObject.SetActive(enoughCharge && hasCharacter);
            // Exactly one of the two buttons is visible.
            buttonNotEnoughMileage.gameObject.SetActive(!buttonAcquire.gameObject.activeSelf);

            if( buttonNotEnoughMileage.gameObject.activeSelf )
            {
                // When the character is owned, only the mileage can be short, so the label shows
                // the mileage text; otherwise it shows the missing-character text.
                EnoughConditionLabel.text = hasCharacter? Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_PetPoint_3"].Text : Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_PET_MILEAGE_NO_PC"].Text; 
            } 
        }
       

        
    }

    public void OnClickAcquireButton()
    {
        if (selectedPetItemIndex == 0)
        {
            return;
        }

        int petId = 0;

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].ItemIndex == selectedPetItemIndex)
            {
                petId = items[i].PetIndex;

                break;
            }
        }

        if (petId == 0)
        {
            return;
        }

        var req = new PetMileageExchangePet.Req()
        {
            gainPlanetIndex = planetIndex,
            gainPetIndex = petId,
        };

        Core.Utils.Singleton<ApiTrans>.Inst.PushSync(req, (string result, string reply, ReqBase reqBase) =>
        {
            // A failed request or an undecodable reply returns silently and leaves this panel
            // open.
            if (result != "success")
            {
                return;
            }

            PetMileageExchangePet.Ack ack = Core.Utils.NJson.Decode<PetMileageExchangePet.Ack>(reply);

            if (ack == null)
            {
                return;
            }

            Global.Data.User.PetMileageMap = ack.petMileages;

            // This panel is closed before any result panel is shown.
            EndPanel();


            // Hatching results not listed here show nothing but still refresh the planet info
            // panel.
            switch (ack.hatchingResult)
            {
                case PetMileageExchangePet.Ack.EggHatchingResult.SUCCESS:
                    {
                        if (ack.gainPet != null)
                        {
                            Global.Box.Arms.ApplyReward(ack.gainPet);
                            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_MILEAGE_DETAIL_PANEL, ack.gainPet.petId);
                        }
                    }
                    break;

                case PetMileageExchangePet.Ack.EggHatchingResult.PET_SLOT_FULL:
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, Global.Manager.UI.Util.UIText("UI_Hatch_Fail"));
                    break;

                case PetMileageExchangePet.Ack.EggHatchingResult.RELEASED:
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, Global.Manager.UI.Util.UIText("UI_Auto_Release_Description"));
                    
                    if (ack.releasedRewardList != null)
                    {
                        Global.Box.Arms.ApplyRewardList(ack.releasedRewardList);
                    }
                    break;
            }

            // The planet info panel is refreshed only if it is active, so its mileage display
            // matches the new map.
            PlanetInfoPanel panel = Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.PLANET_INFO_PANEL) as PlanetInfoPanel;

            if(panel != null)
            {
                panel.RefreshPetMileage();
            }
        });
    }

    public void OnClickInfoButton()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_MILEAGE_INFO_PANEL);
    }
}
