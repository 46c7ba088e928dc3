/*
 * Shows one reward slot inside a RewardInventoryPanel: either a box item with an icon and amount
 * or, when a pet id of zero or more is given, a pet icon tinted by grade. SetData fills the slot
 * and its background effect, and OpenItem and OpenItemSequence later play the opening effect and
 * swap sprites. Clicks are forwarded to the nearest parent panel, which also creates and removes
 * effects through AddFx and RemoveFx. A negative petId marks an item slot in SetData, OpenItem and
 * OnClickItem.
 */
using System;
using Table;
using UnityEngine;

public class RewardInventoryItem : MonoBehaviour
{
	#region ObjectField
	[SerializeField]
	private GameObject itemGroup = null;
	[SerializeField]
	private GameObject petGroup = null;
	[SerializeField]
	private UISprite iconReward = null;
	[SerializeField]
	private UILabel labelAmount = null;
	[SerializeField]
	private UISprite iconPet = null;
	[SerializeField]
	private UISprite petGradeLight1 = null;
	[SerializeField]
	private UISprite petGradeLight2 = null;
	[SerializeField]
	private GameObject backgroundEffectContainer = null;
	[SerializeField]
	private GameObject openingEffectContainer = null;
	[SerializeField]
	private GameObject focusedObj = null;
	#endregion // ObjectField

	#region CommonField
	[SerializeField]
	private int index;
	[SerializeField]
	private int itemIndex;
	/// <summary>
	/// Set only by SetData; in OnClickItem an egg with a visible icon focuses the slot instead of
	/// opening the box.
	/// </summary>
	bool isEgg = false;
	[SerializeField]
	private long petId;
	#endregion // CommonField

	#region VariableField
	[SerializeField]
	private EFUIPartclePlay backgroundEffect = null;
	private EFUIPartclePlay openingEffect = null;
	#endregion // VariableField

	public int Index {
		get { return index; }
	}
	public int ItemIndex {
		get { return itemIndex; }
	}

	/// <summary>
	/// For example, SetData(3, 7, 0) shows an item slot with neither icon nor label, sets itemIndex
	/// to 3 and leaves no background effect.
	/// </summary>
	public void SetData(int item_index, int index, int amount, bool is_egg = false, bool is_focused = false, long pet_id = -1)
	{
		petId = pet_id;
		itemGroup.SetActive(pet_id < 0);
		petGroup.SetActive(!itemGroup.activeSelf);
		// The focus highlight and its entrance tweens run only for a focused item slot; otherwise
		// the item group is snapped back to the origin.
		focusedObj.SetActive(is_focused && petId < 0);
		if(focusedObj.activeSelf) {
			// Entrance Animation
			(focusedObj.GetComponent<TweenPosition>() as TweenPosition).enabled = true;
			(focusedObj.GetComponent<TweenPosition>() as TweenPosition).ResetToBeginning();
			(focusedObj.GetComponent<TweenPosition>() as TweenPosition).PlayForward();

			(itemGroup.GetComponent<TweenPosition>() as TweenPosition).enabled = true;
			(itemGroup.GetComponent<TweenPosition>() as TweenPosition).ResetToBeginning();
			(itemGroup.GetComponent<TweenPosition>() as TweenPosition).PlayForward();
		} else {
			itemGroup.transform.localPosition = Vector3.zero;
		}

		// A negative item_index keeps the previous itemIndex.
		if (item_index >= 0) {
			itemIndex = item_index;
		}
		this.index = index;
		this.isEgg = is_egg;
		iconReward.gameObject.SetActive(amount > 0);
		labelAmount.gameObject.SetActive(!is_egg && amount > 0);

		// The box table lookup happens before the pet check, so pet slots still need a valid
		// index.
		TBL.Data.CArmsBoxDesc desc = Table.Manager.Inst.GenData.ArmsBoxDesc[index];
		iconReward.spriteName = desc.SmallIconSprite;

		// The text is set even while the label is hidden; amount 5 gives "x5".
		labelAmount.text = "x" + amount.ToString();

		if(petId >= 0) 
		{
			// The pet icon comes from the inventory entry's idx, while the grade colors come from
			// GetPet.
			var equip_pet = Global.Data.User.PetInven[petId];
			if(petGroup.activeSelf) {
				var pet = Global.Data.User.GetPet(petId);
				iconPet.spriteName = Table.Manager.Inst.Reader.Pets[equip_pet.idx].PetIcon;			
				petGradeLight1.color = Global.Manager.UI.Data.GradeInfo[pet.Grade].icon;
				petGradeLight2.color = Global.Manager.UI.Data.GradeInfo[pet.Grade].icon;
			}
		}				

		SetBgEffect(amount);
	}	

	/// <summary>
	/// Pet slots focus with their pet id, eggs with a visible icon focus with -1, and other slots
	/// with a visible icon open through BoxItemClick; item slots with a hidden icon ignore the
	/// click.
	/// </summary>
	public void OnClickItem()
	{
		RewardInventoryPanel panel = base.GetComponentInParent<RewardInventoryPanel>();

		if (petId >= 0) {
			panel.SetFocusItem(itemIndex, petId);
		} else if (isEgg && iconReward.gameObject.activeSelf) {
			if (null != panel) {
				panel.SetFocusItem(itemIndex, -1);
			}
		} else if (null != panel && iconReward.gameObject.activeSelf) {
			panel.BoxItemClick(index, itemIndex);
		}
	}

	/// <summary>
	/// Hatching uses the same BoxItemClick path as a plain box click, as long as the icon shows.
	/// </summary>
	public void OnClickHatchButton()
	{
		RewardInventoryPanel panel = base.GetComponentInParent<RewardInventoryPanel>();
		if (null != panel && iconReward.gameObject.activeSelf) {
			panel.BoxItemClick(index, itemIndex);
		}
	}

	/// <summary>
	/// The old background effect is removed before a new one may be added, so repeated SetData
	/// calls do not stack effects; an amount of 0 leaves none.
	/// </summary>
	void SetBgEffect(int amount)
	{
		RewardInventoryPanel panel = base.GetComponentInParent<RewardInventoryPanel>();
		if (null != panel) {
			panel.RemoveFx(backgroundEffect);
		}
		TBL.Data.CArmsBoxDesc desc = Table.Manager.Inst.GenData.ArmsBoxDesc[index];
		if (null != panel && amount > 0) {
			backgroundEffect = panel.AddFx(desc.DisplayType, backgroundEffectContainer.transform, true) as EFUIPartclePlay;
		}
	}

	/// <summary>
	/// Passing pet_id of zero or more switches the slot to the pet view and replays every UITweener
	/// under petGroup from the start.
	/// </summary>
	public void OpenItem(long pet_id = -1, bool is_skip_fx = false)
	{		
		RewardInventoryPanel panel = base.GetComponentInParent<RewardInventoryPanel>();
		if(null != panel && !iconReward.gameObject.activeSelf)
			panel.RemoveFx(backgroundEffect);
		if (null != panel) {
			panel.RemoveFx(openingEffect);
		}
		TBL.Data.CArmsBoxDesc desc = Table.Manager.Inst.GenData.ArmsBoxDesc[index];
		// An empty OpenDisplayType or is_skip_fx leaves the slot without an opening effect after
		// the removal above.
		if (desc.OpenDisplayType != string.Empty && !is_skip_fx) {
			openingEffect = panel.AddFx(desc.OpenDisplayType, openingEffectContainer.transform, false) as EFUIPartclePlay;
		}

		petId = pet_id;
		if(petId >= 0) {
			petGroup.SetActive(true);			
			var pet = Global.Data.User.GetPet(pet_id);
			iconPet.spriteName = Table.Manager.Inst.Reader.Pets[pet.Idx].PetIcon;
			petGradeLight1.color = Global.Manager.UI.Data.GradeInfo[pet.Grade].icon;
			petGradeLight2.color = Global.Manager.UI.Data.GradeInfo[pet.Grade].icon;

			var tweens = petGroup.GetComponentsInChildren<UITweener>();
			foreach(var e in tweens) {				
				e.enabled = true;
				e.ResetToBeginning();
				e.PlayForward();
			}
		}
	}

	/// <summary>
	/// Shows the open sprite for 1.2 seconds, then restores the closed sprite; the background
	/// effect is dropped at that point only if the icon was hidden meanwhile.
	/// </summary>
	public System.Collections.IEnumerator OpenItemSequence()
	{
		RewardInventoryPanel panel = GetComponentInParent<RewardInventoryPanel>();
		TBL.Data.CArmsBoxDesc desc = Table.Manager.Inst.GenData.ArmsBoxDesc[index];

		iconReward.spriteName = desc.SmallOpenIconSprite;

		yield return new WaitForSeconds(1.2f);

		if (!iconReward.gameObject.activeSelf && null != panel) {
			panel.RemoveFx(backgroundEffect);
		}
		iconReward.spriteName = desc.SmallIconSprite;

		// Waits one more frame before the sequence ends.
		yield return null;
	}
	private void OnDisable()
	{
		StopCoroutine(OpenItemSequence());
	}
}
