/*
 * One pooled row of the weapon upgrade list, switched between three states: a category heading, a
 * stat row with its current and next value, or a blank padding row. Because the same instance is
 * reused from a pool, every setter sets both the title set and the stats set active or inactive,
 * and sets the arrow and lock state, so nothing from a previous use stays visible.
 */
using static Global;
using UnityEngine;

public class WeaponUpgradeStatsListItem : MonoBehaviour
{
	[SerializeField]
	private GameObject statsSet;

	[SerializeField]
	private GameObject categoryTitleSet;

	[SerializeField]
	private GameObject lockedObj;

	[SerializeField]
	private UISprite iconStar;

	[SerializeField]
	private UISprite iconArrow;

	[SerializeField]
	private UILabel labelStatTitle;

	[SerializeField]
	private UILabel labelStatValue;

	[SerializeField]
	private UILabel labelUpgradeStatValue;

	[SerializeField]
	private UILabel labelCategoryTitle;

	[SerializeField]
	private UILabel labelLocked;

	/// <summary>
	/// Colours the heading by key: UI_Arm_03, UI_Arm_04 and UI_Arm_12 each get their own colour,
	/// and any other key keeps whatever colour the label last had.
	/// </summary>
	public void SetTitle(string s)
	{
		this.categoryTitleSet.SetActive(true);
		this.statsSet.SetActive(false);
		this.labelCategoryTitle.text = Manager.UI.Util.UIText(s);
		string text = s;
		if (text != null)
		{
			if (!(text == "UI_Arm_03"))
			{
				if (!(text == "UI_Arm_04"))
				{
					if (text == "UI_Arm_12")
					{
						this.labelCategoryTitle.color = new Color32(byte.MaxValue, 171, 216, byte.MaxValue);
					}
				}
				else
				{
					this.labelCategoryTitle.color = new Color32(byte.MaxValue, 237, 173, byte.MaxValue);
				}
			}
			else
			{
				this.labelCategoryTitle.color = new Color32(173, 223, byte.MaxValue, byte.MaxValue);
			}
		}
		this.iconArrow.gameObject.SetActive(false);
	}

	/// <summary>
	/// The star sprite name is set even when the star is hidden. A locked row plays the "UI_block"
	/// animation and repositions its table so the lock text lays out.
	/// </summary>
	public void SetStats(string text, string valStr, string valUpStr, int reforgeCount = 0, bool isLocked = false, string strLocked = "")
	{
		this.categoryTitleSet.SetActive(false);
		this.statsSet.SetActive(true);
		this.iconStar.gameObject.SetActive(reforgeCount >= 1);
		this.iconStar.spriteName = "icon_star_state_" + reforgeCount.ToString("00");
		this.labelStatTitle.text = Manager.UI.Util.UIText(text);
		this.labelStatValue.text = valStr;
		this.labelUpgradeStatValue.text = valUpStr;
		this.iconArrow.gameObject.SetActive(true);
		this.lockedObj.SetActive(isLocked);
		if (this.lockedObj.activeSelf)
		{
			this.lockedObj.GetComponent<Animator>().Play("UI_block");
			this.labelLocked.text = Manager.UI.Util.UIText(strLocked);
			this.lockedObj.GetComponentInChildren<UITable>().Reposition();
		}
	}

	/// <summary>
	/// Shows a stat with "-" as its current value and valStr as the upgraded value, always
	/// unlocked.
	/// </summary>
	public void SetNewReforgeStats(string text, string valStr, int reforgeCount = 0)
	{
		this.categoryTitleSet.SetActive(false);
		this.statsSet.SetActive(true);
		this.iconStar.gameObject.SetActive(reforgeCount >= 1);
		this.iconStar.spriteName = "icon_star_state_" + reforgeCount.ToString("00");
		this.labelStatTitle.text = Manager.UI.Util.UIText(text);
		this.labelStatValue.text = "-";
		this.labelUpgradeStatValue.text = valStr;
		this.iconArrow.gameObject.SetActive(true);
		this.lockedObj.SetActive(false);
	}

	/// <summary>
	/// Clears every label and hides the star, arrow and lock so the row only fills space.
	/// </summary>
	public void SetEmptyStats()
	{
		this.categoryTitleSet.SetActive(false);
		this.statsSet.SetActive(true);
		this.iconStar.gameObject.SetActive(false);
		this.labelStatTitle.text = string.Empty;
		this.labelStatValue.text = string.Empty;
		this.labelUpgradeStatValue.text = string.Empty;
		this.lockedObj.SetActive(false);
		this.iconArrow.gameObject.SetActive(false);
	}
}
