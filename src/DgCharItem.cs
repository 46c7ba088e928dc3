/*
 * Drives one character's rage-mode button during a dungeon battle. Update runs each frame and
 * copies the battle's rage count and gauge into five charge sprites. When the count first becomes
 * positive, the button switches into a charged look, and clicking it in that state starts rage
 * mode for the matching player unit. Init must run before Update so the node map exists. DeadPc
 * stops further updates and empties the gauges.
 */
using UnityEngine;
using Core.Utils;
using App.Enum;
using App.Game;
using App.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Dg char item.
/// 연금동굴 케릭터 홀드 버튼
/// </summary>
public class DgCharItem : MonoBehaviour
{
	/// <summary>
	/// Map from child name to node, filled once on the first Init, so Init can be called again to
	/// show a different unit.
	/// </summary>
	private Dictionary<string, UnityNode> nodes;
	private Unit unit;
	private bool isCharing;
	/// <summary>
	/// Once set by DeadPc, Update returns at once and the gauges stay empty.
	/// </summary>
	private bool isDead;

	public DgCharItem ()
	{
	}

	public void Update ()
	{
		if (isDead == true) {
			return;
		}

		// An exception while reading or drawing the battle state is logged and only that frame is
		// skipped.
		try {
			if (Global.Manager.Battle.Now != null) {
				SetRageInfo (Global.Manager.Battle.Now.RageCount, Global.Manager.Battle.Now.RageGuage);
			}
		} catch (Exception e) {
			AppLogger.OnException (e);
		}
	}

	/// <summary>
	/// The node lookup and the click binding are done only on the first call; later calls just swap
	/// the unit and clear isDead.
	/// </summary>
	public void Init (Unit unit)
	{
		if (nodes == null) {
			nodes = Global.Manager.UI.Util.GetAllChild (this.transform);

			this.SetEvent ();
		}

		this.unit = unit;
		this.isDead = false;

		this.SetData ();

	}

	public void DeadPc ()
	{
		this.isDead = true;
		// A count of 0 empties all five sprites and turns off the charged look if it was on.
		this.SetRageInfo (0, 0.0f);
	}

	private void SetData ()
	{

		this.SetIcon ();
		this.SetGrade ();
	}

	private void SetEvent ()
	{
		UIEventListener.Get (this.nodes ["GOFaceIconGrp"].GameObject).onClick = UseRageMode;
	}

	private void SetIcon ()
	{
		this.nodes ["SPIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon (this.unit.Base.Idx, false);
	}

	private void SetGrade ()
	{

		this.nodes ["LBGrade"].Label.text = unit.Base.Grade.ToString ();
	}

	private void SetCharing (bool isAble)
	{
		if (isAble) {
			this.nodes ["GOFaceIconGrp"].TweenPosition.PlayForward ();

			this.nodes ["SPBg"].Sprite.SetDimensions (117, 179);

			this.nodes ["SPBg"].Sprite.color = new Color32 (246, 205, 0, 255);
			isCharing = true;
		} else {
			this.nodes ["GOFaceIconGrp"].TweenPosition.PlayReverse ();

			this.nodes ["SPBg"].Sprite.SetDimensions (117, 154);

			this.nodes ["SPBg"].Sprite.color = new Color32 (58, 93, 121, 255);
			isCharing = false;
		}
	}

	/// <summary>
	/// With count 2 and gauge 40, slots 1 and 2 are full, slot 3 is filled to 0.4 and slots 4 and 5
	/// are empty.
	/// </summary>
	private void SetRageInfo (int count, float RageGuage)
	{
		for (int i = 1; i <= 5; i++) {
			string spName = "SPCharging_" + i;

			if (i <= count) {
				nodes [spName].Sprite.fillAmount = 1;
			} else {
				nodes [spName].Sprite.fillAmount = 0;
				if (i == count + 1) {
					nodes [spName].Sprite.fillAmount = RageGuage / 100;
				}
			}
		}

		// The look changes only on a transition, so the tween is not restarted every frame.
		if (count > 0 && !isCharing) {
			SetCharing (true);
		} else if (count < 1 && isCharing) {
			SetCharing (false);
		}
	}

	private void UseRageMode (UnityEngine.GameObject go)
	{
		if (isCharing == false) {//버튼의 충전값을 체크
			return;
		}

		UnitList unitList = Global.Manager.Battle.Now.GetUnitList (UNIT_GROUP.PLAYER);
		//파티 List의 인덱스를 받아 분노모드를 발동시킴.
		for (int i = 0, max = unitList.Count; i < max; i++) {
			// Uses the first player unit whose Data.Idx equals this unit's Base.Idx; if none
			// matches, nothing happens.
			if (unitList [i].Data.Idx == this.unit.Base.Idx) {
				Global.Manager.Battle.Now.BeginRageMode (unitList [i]);
				break;
			}
		}
	}
}
