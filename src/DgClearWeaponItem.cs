/*
 * Draws one reward-weapon slot on the dungeon-clear chain panel. Init caches the slot's child
 * nodes once, stores the weapon row and its reward order, fills the count, icon and grade colour,
 * and then rebinds the button. Whether the slot shows as checked is both read from and toggled
 * through the loaded DgClearChainPanel, keyed by rewardOrder. That panel must therefore be loaded
 * before Init or a click runs, since this object keeps no selection state of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using static Global;
using App.UI;
using Core;
using Core.Utils;
using TBL;
using TBL.Data;

public class DgClearWeaponItem
{
	private GameObject parent;
	private Dictionary<string, UnityNode> nodes;
	private CArms weaponData;
	/// <summary>
	/// The key passed to the chain panel's CheckHoldItem and AddHoldItems; it is set only by Init.
	/// </summary>
	private int rewardOrder; // 보상 순서

	public DgClearWeaponItem(GameObject go)
	{
		parent = go;
	}

	public GameObject itemObject
	{
		get { return parent; }
	}

	// Set Data
	//===============================================================================================
	private Dictionary<int, GradeColor> gradeColor = new Dictionary<int, GradeColor>() { { 1, new GradeColor(new Color32(202, 215, 50, 255), new Color32(0, 0, 0, 0), new Color32(255, 255, 255, 255)) }, { 2, new GradeColor(new Color32(62, 254, 98, 255), new Color32(0, 0, 0, 0), new Color32(0, 255, 12, 255)) }, { 3, new GradeColor(new Color32(19, 116, 236, 255), new Color32(0, 0, 0, 0), new Color32(0, 252, 255, 255)) }, { 4, new GradeColor(new Color32(172, 19, 236, 255), new Color32(176, 0, 255, 255), new Color32(228, 0, 255, 255)) }, { 5, new GradeColor(new Color32(210, 60, 20, 255), new Color32(255, 84, 0, 255), new Color32(255, 54, 0, 255)) }, { 6, new GradeColor(new Color32(255, 169, 106, 255), new Color32(255, 169, 106, 255), new Color32(255, 169, 106, 255)) },  };
	/// <summary>
	/// Grades 1 to 6 only; a weapon of any other grade makes SetData throw a KeyNotFoundException.
	/// </summary>
	private class GradeColor
	{
		public Color bg;
		public Color aura;
		public Color name;
		public GradeColor(Color bg, Color aura, Color name)
		{
			this.bg = bg; this.aura = aura; this.name = name;
		}
	}
	public void Init(CArms weaponData, int count, int rewardOrder)
	{
		this.weaponData = default(CArms);
		// The child lookup runs only on the first Init, so the same node map serves when the slot
		// is reused for another weapon.
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
		}

		this.weaponData = weaponData;
		this.rewardOrder = rewardOrder;
		
		// SetData returns early when the weapon row has no ByteBuffer, leaving the previous
		// visuals in place; the click is still rebound below.
		SetData(count);
		UIButton btn = parent.GetComponent<UIButton>();
		// Clearing first keeps repeated Init calls from stacking OnClickItem handlers, which would
		// toggle the hold state more than once per click.
		btn.onClick.Clear();
		EventDelegate.Add(btn.onClick, OnClickItem);
	}

	private void SetData(int count)
	{
		if (weaponData.ByteBuffer == null) { return; }
		string atlasName = weaponData.AtlasName;
		string armIcon = weaponData.ArmIcon;
		int grade = weaponData.Grade;

		// For example, a count of 3 shows "X3".
		nodes["LBWeaponCount"].Label.text = "X" + count.ToString();

		nodes["SPWeaponIcon"].Sprite.atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + atlasName);
		// The icon and its shadow get the same atlas, sprite and scale so the shadow lines up
		// under the icon.
		nodes["SPWeaponIcon"].transform.localScale = new Vector3(weaponData.InfoIconSize, weaponData.InfoIconSize, 1f);
		nodes["SPWeaponShadow"].Sprite.atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + atlasName);
		nodes["SPWeaponShadow"].transform.localScale = new Vector3(weaponData.InfoIconSize, weaponData.InfoIconSize, 1f);

		nodes["SPWeaponIcon"].Sprite.spriteName = armIcon;
		nodes["SPWeaponShadow"].Sprite.spriteName = armIcon;
		// Only the bg colour of the grade entry is used by this item.
		nodes["SPEffect"].Sprite.color = gradeColor[grade].bg;
		
		CheckItem();
	}

	/// <summary>
	/// Mirrors the panel's current hold state onto the two toggles, so exactly one of GOCheckOn and
	/// LBCheckOff is active.
	/// </summary>
	private void CheckItem()
	{
		DgClearChainPanel panel = Manager.UI.Panel.loadedPanel[App.Enum.UI_PANEL.DUNGEON_CLEAR_CHAIN_PANEL].GetComponent<DgClearChainPanel>();
		
		if (panel.CheckHoldItem(rewardOrder))
		{
			nodes["GOCheckOn"].GameObject.SetActive(true);
			nodes["LBCheckOff"].GameObject.SetActive(false);
		}
		else
		{
			nodes["GOCheckOn"].GameObject.SetActive(false);
			nodes["LBCheckOff"].GameObject.SetActive(true);
		}
	}

	// Click Event
	//===============================================================================================

	private void OnClickItem()
	{
		DgClearChainPanel panel = Manager.UI.Panel.loadedPanel[App.Enum.UI_PANEL.DUNGEON_CLEAR_CHAIN_PANEL].GetComponent<DgClearChainPanel>();

		// AddHoldItems changes the panel's hold state and returns the new checked value, which the
		// two nodes then reflect.
		bool isCheck = panel.AddHoldItems(rewardOrder);
		nodes["GOCheckOn"].GameObject.SetActive(isCheck);
		nodes["LBCheckOff"].GameObject.SetActive(!isCheck);
	}
}
