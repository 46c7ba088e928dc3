/*
 * Shows up to two character face icons in a row, in the child slots "CharIcon_1" and "CharIcon_2".
 * AllcateCharIcon claims the next free slot for a character ID, sets its face, lock, grade and
 * party mark from the UI unit data, and wires its click to refresh that character's info.
 * SetInParty, OpenCharFace, SetGrade and SelectIcon find the slot again by that ID.
 */
using App.Enum;
using App.UI;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class CharIconRow : MonoBehaviour
{
	/// <summary>
	/// Slot transform per character ID; its count picks the next child slot. Created together with
	/// charIdxInfo on the first allocation.
	/// </summary>
	private Dictionary<int, Transform> charIcons;

	/// <summary>
	/// Slot object back to character ID, for the click handler.
	/// </summary>
	private Dictionary<GameObject, int> charIdxInfo;

	public bool SetCharIcon(CCharacter item)
	{
		return this.AllcateCharIcon(item.ID, item.CharacterIcon);
	}

	public bool SetCharIcon(CHelper item)
	{
		return this.AllcateCharIcon(item.ID, item.CharacterIcon);
	}

	/// <summary>
	/// Returns false once two slots are taken; the first call fills "CharIcon_1", the second
	/// "CharIcon_2". A repeated ID throws from Dictionary.Add after the slot has already been
	/// shown. Without unit data the slot stays locked; otherwise the party mark is only ever
	/// switched on here.
	/// </summary>
	public bool AllcateCharIcon(int charIdx, string charFace)
	{
		if (this.charIcons == null)
		{
			this.charIcons = new Dictionary<int, Transform>();
			this.charIdxInfo = new Dictionary<GameObject, int>();
		}
		int count = this.charIcons.Count;
		if (count >= 2)
		{
			return false;
		}
		Transform transform = base.transform.Find("CharIcon_" + (count + 1));
		this.SetEvent(transform.gameObject);
		this.charIdxInfo[transform.gameObject] = charIdx;
		transform.gameObject.SetActive(true);
		this.charIcons.Add(charIdx, transform);
		this.SetCharFace(transform, charFace);
		if (!Global.Manager.UI.Data.Unit.ContainsKey(charIdx))
		{
			this.LockIcon(transform, true);
		}
		else
		{
			this.LockIcon(transform, false);
			this.SetGrade(charIdx);
			if (Global.Manager.UI.Data.SortedPC.Find((int x) => x == charIdx) != 0 || (Global.Data.User.Helper != null && Global.Data.User.Helper.Idx == charIdx))
			{
				this.SetInParty(charIdx, true);
			}
		}
		return true;
	}

	public void SetInParty(int charIdx, bool inParty)
	{
		Transform transform = this.charIcons[charIdx];
		Transform child = transform.Find("CharIconGrp").Find("PartyCheckIcon");
		child.gameObject.SetActive(inParty);
	}

	/// <summary>
	/// Unlocks a slot after the character is obtained. The party mark is shown only when the unit
	/// exists and is in the party.
	/// </summary>
	public void OpenCharFace(int charIdx)
	{
		Transform icon = this.charIcons[charIdx];
		this.LockIcon(icon, false);
		this.SetGrade(charIdx);
		if (Global.Manager.UI.Data.Unit.ContainsKey(charIdx))
		{
			this.SetInParty(charIdx, Global.Manager.UI.Data.SortedPC.Find((int x) => x == charIdx) != 0 || (Global.Data.User.Helper != null && Global.Data.User.Helper.Idx == charIdx));
		}
	}

	/// <summary>
	/// The ID must be in the unit data. Grade 0 or less hides the reborn group; grade 3 shows it
	/// labelled "3".
	/// </summary>
	public void SetGrade(int charIdx)
	{
		int grade = Global.Manager.UI.Data.Unit[charIdx].Base.Grade;
		Transform transform = this.charIcons[charIdx];
		Transform transform2 = transform.Find("CharIconGrp").Find("FaceIconGrp").Find("RebornGrp");
		if (grade < 1)
		{
			transform2.gameObject.SetActive(false);
		}
		else
		{
			transform2.gameObject.SetActive(true);
			Transform child = transform2.Find("Label");
			child.GetComponent<UILabel>().text = grade.ToString();
		}
	}

	private void SetCharFace(Transform icon, string charFace)
	{
		Transform transform = icon.Find("CharIconGrp");
		transform.gameObject.SetActive(true);
		Transform child = transform.Find("FaceIconGrp").Find("Icon");
		this.LockIcon(icon, false);
		child.GetComponent<UISprite>().spriteName = charFace;
	}

	/// <summary>
	/// The face group and the lock icon are always shown opposite each other.
	/// </summary>
	private void LockIcon(Transform icon, bool isLock)
	{
		Transform child = icon.Find("CharIconGrp");
		child.gameObject.SetActive(!isLock);
		Transform child2 = icon.Find("LockIcon");
		child2.gameObject.SetActive(isLock);
	}

	/// <summary>
	/// IDs without unit data are ignored; otherwise exactly one of SelectBg and DisSelectBg is
	/// shown.
	/// </summary>
	public void SelectIcon(int charIdx, bool isSelect)
	{
		if (!Global.Manager.UI.Data.Unit.ContainsKey(charIdx))
		{
			return;
		}
		Transform transform = this.charIcons[charIdx];
		Transform transform2 = transform.Find("BgGrp");
		if (isSelect)
		{
			Transform child = transform2.Find("DisSelectBg");
			child.gameObject.SetActive(false);
			Transform child2 = transform2.Find("SelectBg");
			child2.gameObject.SetActive(true);
		}
		else
		{
			Transform child3 = transform2.Find("DisSelectBg");
			child3.gameObject.SetActive(true);
			Transform child4 = transform2.Find("SelectBg");
			child4.gameObject.SetActive(false);
		}
	}

	public void SetTooltip(int charIdx)
	{
		if (!Global.Manager.UI.Data.Unit.ContainsKey(charIdx))
		{
			return;
		}
	}

	private void SetEvent(GameObject go)
	{
		UIEventListener.Get(go).onClick = new UIEventListener.VoidDelegate(this.SetCharInfo);
	}

	private void SetCharInfo(GameObject go)
	{
		// Clicks on slots whose character has no unit data do nothing.
		int charIdx = this.charIdxInfo[go];
		if (!Global.Manager.UI.Data.Unit.ContainsKey(charIdx))
		{
			return;
		}
		Global.Manager.UI.Panel.RefreshCharPanelInfo(charIdx, true);
	}
}
