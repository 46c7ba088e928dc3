/*
 * Fills one row of a pet list with the pet's icon and name and the icon of the pet's first
 * character type. A click is forwarded to the open pet mileage panel as this row's itemIndex, and
 * that panel is expected to call SetFocus on its rows to move the highlight. Init can be called
 * again to reuse the row, but the click binding is made only once.
 */
using UnityEngine;
using static Global;
using Table;

public class PetMileageListItem : MonoBehaviour
{
    [SerializeField]
    UISprite spriteBackground1;
    [SerializeField]
    UISprite spriteBackground2;
    [SerializeField]
    UISprite spriteIcon;
    [SerializeField]
    UILabel labelName;
    [SerializeField]
    GameObject objFocus;
    [SerializeField]
    UIButton buttonSelect;
    [SerializeField]
    UISprite charIcon;

    /// <summary>
    /// Set to 1 after the first Init so SetEvents binds the click only once.
    /// </summary>
    int isInit = 0;

    int itemIndex;
    int planetIndex;
    int petIndex;
    /// <summary>
    /// Set from the pet's CharacterType(0); it selects which table supplies charIcon.
    /// </summary>
    int petpreffereddealer_id;

    public int ItemIndex {
        get { return itemIndex; }
    }

    public int PetIndex {
        get { return petIndex; }
    }


    public void Init (int item_idx, int planet_idx, int pet_idx)
    {
        if (0 == isInit) {
            isInit = 1;
            SetEvents ();
        }

        itemIndex = item_idx;
        petIndex = pet_idx;
        var pet = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Pets [petIndex];
        petpreffereddealer_id = pet.CharacterType (0);

        // When the id is a key in the user's HelperInven, the icon comes from the Helper table;
        // otherwise it comes from the Character table under the same id.
        bool isHelper = Global.Data.User.HelperInven.ContainsKey (petpreffereddealer_id);
        // Both backgrounds always take the outCir colour of GradeInfo entry 5, whatever the pet.
        spriteBackground1.color = Global.Manager.UI.Data.GradeInfo [5].outCir;
        spriteBackground2.color = Global.Manager.UI.Data.GradeInfo [5].outCir;
        spriteIcon.spriteName = pet.PetIcon;
        spriteIcon.MakePixelPerfect ();
        labelName.text = pet.Name;
        if (!isHelper) {
            var character = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character [petpreffereddealer_id];
            charIcon.spriteName = Global.Manager.UI.Util.GetCharcterIcon (character.ID);
        } else {
            var helper = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Helper [petpreffereddealer_id];
            charIcon.spriteName = Global.Manager.UI.Util.GetCharcterIcon (helper.ID);
        }
    }

    public void SetFocus (int selected)
    {
        // The highlight shows only when the selected index equals this row's itemIndex, so calling
        // this on every row leaves just the matching rows lit.
        objFocus.SetActive (selected == itemIndex);
    }

    void SetEvents ()
    {
        EventDelegate.Set (buttonSelect.onClick, OnClickButtonSelect);
    }

    void OnClickButtonSelect ()
    {
        var panelObj = Global.Manager.UI.Panel.GetPanelEnabled (App.Enum.UI_PANEL.PET_MILEAGE_PANEL);
        // When the pet mileage panel is not enabled, the click does nothing.
        if (null != panelObj) {
            panelObj.GetComponent<PetMileagePanel> ().SetFocus (itemIndex);
        }
    }
}
