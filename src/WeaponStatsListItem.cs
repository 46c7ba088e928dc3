/*
 * Fills one row of a weapon stats list, either as a category title or as a stat line with a
 * reforge star and an optional locked cover. SetNewReforgeStatsLocked loads a star-blocked overlay
 * once and reuses it. Every other setter hides that overlay again.
 */
using UnityEngine;

public class WeaponStatsListItem : MonoBehaviour
{
    [SerializeField]
    private GameObject statsSet; //스텟.

    [SerializeField]
    private GameObject categoryTitleSet; // 카테고리 타이틀.

    [SerializeField]
    private GameObject lockedObj;

    [SerializeField]
    private UISprite iconStar;

    [SerializeField]
    private UILabel labelStatTitle;

    [SerializeField]
    private UILabel labelStatValue;

    [SerializeField]
    private UILabel labelCategoryTitle;

    [SerializeField]
    private UILabel labelLocked;

    /// <summary>
    /// Created on first use by SetNewReforgeStatsLocked, and null until then.
    /// </summary>
    private GameObject starBlockedObj;

    public void SetTitle(string s)
    {
        categoryTitleSet.SetActive(true);
        statsSet.SetActive(false);

        this.labelCategoryTitle.text = Global.Manager.UI.Util.UIText(s);

        // Only these three keys change the colour. Any other key keeps whatever colour the label
        // last had.
        switch(s)
        {
            case "UI_Arm_03":
                labelCategoryTitle.color = new Color32(173, 223, 255, 255);
                break;
            case "UI_Arm_04":
                labelCategoryTitle.color = new Color32(255, 237, 173, 255);
                break;
            case "UI_Arm_12":
                labelCategoryTitle.color = new Color32(255, 171, 216, 255);
                break;
        }

        if (null != starBlockedObj)
            starBlockedObj.SetActive(false);

    }

    public void SetStats(string text, string valStr, int reforgeCount = 0, bool isLocked = false, string strLocked = "")
    {
        categoryTitleSet.SetActive(false);
        statsSet.SetActive(true);

        this.iconStar.gameObject.SetActive(reforgeCount >= 1);
        // The count is padded to two digits, so 3 gives "icon_star_state_03". The sprite is set
        // even when the star is hidden.
        this.iconStar.spriteName = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("icon_star_state_"), reforgeCount.ToString("00")));

        this.labelStatTitle.text = Global.Manager.UI.Util.UIText(text);
        this.labelStatValue.text = valStr;


        lockedObj.SetActive(isLocked);

        // The block animation and the lock text are applied only to a row that is locked.
        if (lockedObj.activeSelf)
        {
            lockedObj.GetComponent<Animator>().Play("UI_block");
            this.labelLocked.text = Global.Manager.UI.Util.UIText(strLocked);
        }

        if (null != starBlockedObj)
            starBlockedObj.SetActive(false);
    }

    public void SetEmptyStats()
    {
        categoryTitleSet.SetActive(false);
        statsSet.SetActive(true);

        iconStar.gameObject.SetActive(false);
        labelStatTitle.text = string.Empty;
        labelStatValue.text = string.Empty;

        lockedObj.SetActive(false);

        if (null != starBlockedObj)
            starBlockedObj.SetActive(false);
    }

    public void SetNewReforgeStatsLocked()
    {
        // The overlay is loaded once, parented under statsSet and reset to unit scale at the
        // origin.
        if(null == starBlockedObj)
        {
            starBlockedObj = Global.Manager.Resource.LoadUiResource("UI/Weapon/WeaponStatsListStarBlockedItem");
            Global.Manager.UI.Util.SetChild(this.statsSet, starBlockedObj);
            starBlockedObj.transform.localScale = Vector3.one;
            starBlockedObj.transform.localPosition = Vector3.zero;
        }

        // SetEmptyStats hides the overlay, so it has to be activated after this call.
        SetEmptyStats();

        starBlockedObj.SetActive(true);

        var parentPanel = GetComponentInParent<UIPanel>();
        if (null != parentPanel)
        {
            UIPanel blockPanel = starBlockedObj.GetComponentInChildren<UIPanel>();
            // Drawing one step above the parent panel in depth and sorting order keeps the overlay
            // in front of the row.
            blockPanel.depth = parentPanel.depth + 1;
            blockPanel.sortingOrder = parentPanel.sortingOrder + 1;
        }
    }

    public void SetCraftStat(string text, string valStr)
    {
        categoryTitleSet.SetActive(false);
        statsSet.SetActive(true);

        this.iconStar.gameObject.SetActive(false);
        // The text is shown as given, not looked up through UIText as SetStats does.
        this.labelStatTitle.text = text;
        this.labelStatValue.text = valStr;

        lockedObj.SetActive(false);

        if (null != starBlockedObj)
            starBlockedObj.SetActive(false);
    }
}
