/*
 * Fills a character icon widget with a face sprite, a grade badge and an order badge, and hides
 * everything for an empty slot. Child nodes are collected once in the constructor. Either Init
 * overload resets the widget with SetEmpty before filling it, so an item can be reused for another
 * character. One overload reads the grade from unit data through SetGrade, and the other takes it
 * as an argument.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using App.UI;
using Core.BigInt;

/// <summary>
/// NGUI에서 캐릭터 아이콘에 쓰이는 클래스
/// </summary>
public class CharIconItem {
	private GameObject gameObject;

	private Dictionary<string, App.UI.UnityNode> nodes;
	private int charIdx;
	private int charGrade;

	/// <summary>
	/// -1 means no order badge. The order constructor stores a number that each Init shows in
	/// LBOrder.
	/// </summary>
	private int itemOrder;

	public CharIconItem(GameObject go) {
		this.gameObject = go;
		if (this.nodes == null) {
			this.nodes = Global.Manager.UI.Util.GetAllChild(go.transform);
		}

		itemOrder = -1;

	}

	public CharIconItem(GameObject go, int order) {
		this.gameObject = go;
		if (this.nodes == null) {
			this.nodes = Global.Manager.UI.Util.GetAllChild(go.transform);
		}

		itemOrder = order;
	}

	/// <summary>
	/// 캐릭터 인덱스로 초기화
	/// </summary>
	/// <param name="charIdx"> 캐릭터 인덱스 </param>
	public void Init(int charIdx) {		
		this.charIdx = charIdx;		
		// SetEmpty runs first so a reused item drops the previous character's groups, and charIdx
		// 0 leaves it blank.
		this.SetEmpty();

		if (charIdx == 0) {
			return;
		}

		this.nodes["GOFaceIconGrp"].GameObject.SetActive(true);
		this.nodes["SPCharterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx, false);
		
		// The grade is shown only when the unit exists in UI data, is owned and has grade 1 or
		// higher.
		this.SetGrade();
	
		if (itemOrder == -1)
		{
			this.nodes["GOOrderGrp"].GameObject.SetActive(false);
		}
		else
		{
			this.nodes["GOOrderGrp"].GameObject.SetActive(true);
			this.nodes["LBOrder"].Label.text = itemOrder.ToString();
		}

		this.nodes["GOSelectAniGrp"].GameObject.SetActive(false);
	}

	/// <summary>
	/// 캐릭터 인덱스와 등급으로 초기화
	/// </summary>
	/// <param name="charIdx"> 캐릭터 인덱스 </param>
	/// <param name="charGrade"> 캐릭터 등급 </param>
	public void Init(int charIdx, int charGrade) {
		this.charIdx = charIdx;
		this.charGrade = charGrade;
		
		this.SetEmpty();

		if(charIdx == 0) {
			return;
		}

		this.nodes["GOFaceIconGrp"].GameObject.SetActive(true);
		// Unlike the other overload, this one uses GetCharacterIconOnly and shows the passed grade
		// directly, without looking up unit data. A grade of 0 or below hides the badge.
		this.nodes["SPCharterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharacterIconOnly(charIdx, false);
		
		if (this.charGrade < 1)
		{
			this.nodes["GOGradeGrp"].GameObject.SetActive(false);
		}
		else
		{
			this.nodes["GOGradeGrp"].GameObject.SetActive(true);
			this.nodes["LBGrade"].Label.text = charGrade.ToString();
		}

		
		if (itemOrder == -1)
		{
			this.nodes["GOOrderGrp"].GameObject.SetActive(false);
		}
		else
		{
			this.nodes["GOOrderGrp"].GameObject.SetActive(true);
			this.nodes["LBOrder"].Label.text = itemOrder.ToString();
		}

		this.nodes["GOSelectAniGrp"].GameObject.SetActive(false);
	}

	private void SetEmpty() {
        this.nodes["GOFaceIconGrp"].GameObject.SetActive(false);
        this.nodes["GOGradeGrp"].GameObject.SetActive(false);
        this.nodes["GOOrderGrp"].GameObject.SetActive(false);
        this.nodes["GOSelectAniGrp"].GameObject.SetActive(false);
    }

	/// <summary>
	/// Hides the grade group when the unit is missing from Data.Unit, is not owned, or has a base
	/// grade below 1. For example, grade 3 on an owned unit shows "3".
	/// </summary>
	private void SetGrade() {
		if (!Global.Manager.UI.Data.Unit.ContainsKey(charIdx)) {
			this.nodes["GOGradeGrp"].GameObject.SetActive(false);
			return;
		}
		
		if(Global.Manager.UI.Data.Unit[charIdx].isHave == false) {
			this.nodes["GOGradeGrp"].GameObject.SetActive(false);
			return;
		}
		
		this.nodes["GOGradeGrp"].GameObject.SetActive(true);

		int grade = Global.Manager.UI.Data.Unit[charIdx].Base.Grade;
		
		if (grade < 1)
		{
			this.nodes["GOGradeGrp"].GameObject.SetActive(false);
		}
		else
		{
			this.nodes["GOGradeGrp"].GameObject.SetActive(true);
			this.nodes["LBGrade"].Label.text = grade.ToString();
		}
	}	

	/// <summary>
	/// Disables the BoxCollider on GOButtonGrp when one exists, so the icon stops receiving clicks.
	/// An item without one is left as is.
	/// </summary>
	public void RemoveCollider() {
		BoxCollider col = this.nodes["GOButtonGrp"].GameObject.GetComponent<BoxCollider>();

		if(col) {
			col.enabled = false;
		}
	}
}
