/*
 * Shows one selectable egg box in the hatch panel's grid. SetData stores the box id and picks the
 * egg sprite, planet sprite and upgraded mark from fixed box-id switches, and any unknown id falls
 * back to the first case. A click flips the cell's own focus mark and reports the box id through
 * onClickAction, which the panel uses to toggle its selection list.
 */
using UnityEngine;
using System;

public class PetHatchPanelEggItem : MonoBehaviour
{
    [SerializeField] UISprite iconEgg;
    [SerializeField] UISprite iconPlanet;

    [SerializeField] UILabel labelAmount;
    [SerializeField] GameObject objUpgraded;
    [SerializeField] GameObject objFocused;

    [SerializeField] UIButton buttonSelect;

    /// <summary>
    /// Must be assigned before the first click, since invoking a null delegate throws.
    /// </summary>
    public Action<int> onClickAction;
    int boxId;

    /// <summary>
    /// The amount arrives as ready-made text, and isFocused sets the starting highlight that later
    /// clicks flip.
    /// </summary>
    public void SetData(int idx, string amount, bool isFocused)
    {
        boxId = idx;

        iconEgg.spriteName = GetIconEggName(boxId);
        iconPlanet.spriteName = GetIconPlanetName(boxId);
        labelAmount.text = amount;
        objUpgraded.SetActive(IsUpgraded(boxId));
        objFocused.SetActive(isFocused);

        EventDelegate.Add(buttonSelect.onClick, onClickCallBack);
    }

    void onClickCallBack()
    {
        // The highlight is flipped locally rather than read back from the panel, so it stays in
        // step only while both start out matching.
        objFocused.SetActive(!objFocused.activeSelf);
        onClickAction.Invoke(boxId);
    }

    string GetIconEggName(int boxId)
    {
        switch (boxId)
        {
            case 1000001:
            default:
                return "icon_pet_egg_bronze";

            case 1000002:
                return "icon_pet_egg_gold";

            case 1000003:
                return "icon_pet_egg03";

            case 1000004:
                return "icon_pet_egg04";

            case 1000005:
                return "icon_pet_egg05";

            case 1000006:
                return "icon_pet_egg06";
        }
    }

    /// <summary>
    /// Box ids are grouped in pairs, one planet sprite per pair.
    /// </summary>
    string GetIconPlanetName(int boxId)
    {
        switch (boxId)
        {
            case 1000001:
            case 1000002:
            default:
                return "icon_planet_01";

            case 1000003:
            case 1000004:
                return "icon_planet_02";

            case 1000005:
            case 1000006:
                return "icon_planet_03";
        }
    }

    /// <summary>
    /// Only 1000002, 1000004 and 1000006 show the upgraded mark; every other id, including unknown
    /// ones, does not.
    /// </summary>
    bool IsUpgraded(int boxId)
    {
        switch (boxId)
        {
            case 1000001:
            default:
                return false;

            case 1000002:
            case 1000004:
            case 1000006:
                return true;
        }
    }
}
