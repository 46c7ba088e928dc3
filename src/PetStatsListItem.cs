/*
 * A stats list row that is either a category header or a stat line; each setter toggles the two
 * child groups so that only one is visible. Headers take a UI text code, stat lines take already
 * formatted strings, and the empty variant shows the same UI_Kindom_14 placeholder the detail
 * panel uses for unfilled rows.
 */
using Core.Utils;
using Table;
using UnityEngine;

public class PetStatsListItem : MonoBehaviour
{
    [SerializeField] private GameObject statsSet;
    [SerializeField] private GameObject categoryTitleSet;
    [SerializeField] private UILabel labelCategoryTitle;
    [SerializeField] private UILabel labelStatTitle;
    [SerializeField] private UILabel labelStatValue;

    public void SetTitle(string code)
    {
        categoryTitleSet.SetActive(true);
        statsSet.SetActive(false);
        labelCategoryTitle.text = Singleton<Manager>.Inst.Reader.UIText[code].Text;
        // Only the three category codes recolor the header; any other code keeps the label's
        // current color.
        switch (code)
        {
            case "UI_Pet_Leader_Effect": labelCategoryTitle.color = new Color32(173, 223, 255, 255); break;
            case "UI_Equip_Effect": labelCategoryTitle.color = new Color32(255, 237, 173, 255); break;
            case "UI_Add_Equip_Effect": labelCategoryTitle.color = new Color32(255, 171, 216, 255); break;
        }
    }

    public void SetDesc(string type, string value)
    {
        categoryTitleSet.SetActive(false);
        statsSet.SetActive(true);
        labelStatTitle.text = type;
        labelStatValue.text = value;
    }

    public void SetEmptyDesc()
    {
        categoryTitleSet.SetActive(false);
        statsSet.SetActive(true);
        labelStatTitle.text = Global.Manager.UI.Util.UIText("UI_Kindom_14");
        labelStatValue.text = string.Empty;
    }
}
