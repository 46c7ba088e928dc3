/*
 * Builds a scrolling weapon grid for one character and keeps it in step with selection, equip and
 * refresh calls. It filters the Arms table, by the character's unit type or, in helper mode, to
 * grade-6 or guild-2 rows. It splits the result into a normal list and a myth list and feeds them
 * row by row to an EFUIWrapContent through OnInitializeItem. weaponRows maps each weapon ID to the
 * object currently showing it. Init must run first, since it sets the character, the mode and the
 * lists the other calls read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Data;
using Core;
using App;
using App.Enum;
using Table;
using TBL;
using static Global;
using TBL.Data;
using App.UI;
using App.Net;
using Core.Utils;
using DG.Tweening;

public class WeaponList
{
	public class WeaponItemForSorting
	{
		public long flag;
		public CArms data;
	}

	private GameObject parent;
	private List<WeaponGroup> weaponGroups = new List<WeaponGroup>();
	int nowCharIdx = 0;
	/// <summary>
	/// ID of the selected weapon; 0 means nothing is selected, so UnselectWeapon skips the lookup.
	/// </summary>
	int nowSelectWeaponIdx = 0;
	int nowEquipWeaponIdx = 0;
	/// <summary>
	/// When true, rows come from grade-6 or guild-2 Arms entries regardless of unit type, and the
	/// collection button is hidden.
	/// </summary>
	bool helper = false;
	/// <summary>
	/// When false, the unit-type path drops myth-grade rows entirely, while the helper path keeps
	/// them in the normal list.
	/// </summary>
	bool useMythWeapon = false;

	Transform panel;
	EFUIWrapContent weaponWrap;
	GameObject grid;
	/// <summary>
	/// Weapon ID to the item object now displaying it; rewritten whenever the wrap content fills a
	/// row.
	/// </summary>
	Dictionary<int, GameObject> weaponRows;
	List<GameObject> prefabPool;
	List<CArms> curWeaponList;
	List<CArms> curMythWeaponList = new List<CArms>();	
	
	Action<int> itemSelectAction;																						

	public WeaponList(GameObject parent, bool useMythWeapon)
	{
		this.parent = parent;
		this.useMythWeapon = useMythWeapon;

		panel = parent.transform.Find("WeaponItemGrp").Find("WeaponItemList");
		grid = panel.Find("WeaponItemGrid").gameObject;
		weaponWrap = panel.Find("WeaponItemGrid").GetComponent<EFUIWrapContent> ();

		curWeaponList = new List<CArms> ();
		
		prefabPool = new List<GameObject>();
		weaponRows = new Dictionary<int, GameObject>();
	}

	/// <summary>
	/// Records the equipped weapon from the unit data, builds the list, then sets up the collection
	/// and transcendence buttons and the alarm badge.
	/// </summary>
	public void Init(int charIdx, bool helper = false)
	{
		this.nowCharIdx = charIdx;
		this.helper = helper;
		this.nowEquipWeaponIdx = Global.Manager.UI.Data.Unit [charIdx].Base.Weapon;

		SetWeaponIcon(charIdx);

		SetCollectionBtn ();
		SetWeaponTransBtn ();
		CheckTransWeaponAlarm ();
	}

	public void Init(int charIdx, Action<int> action, bool helper = false)
	{
		this.nowCharIdx = charIdx;
		this.helper = helper;
		this.itemSelectAction = action;

		SetWeaponIcon (charIdx);
	}

	public void DisActive ()
	{
		parent.SetActive (false);
	}

	public void OnActive ()
	{
		parent.SetActive (true);
	}

	/// <summary>
	/// Clears the highlight on the previous item only if it is still mapped, then stores the new ID
	/// even if it has no row.
	/// </summary>
	public void UnselectWeapon(int weaponIdx) 
	{
		if (nowSelectWeaponIdx != 0)
		{
			if (weaponRows.ContainsKey (nowSelectWeaponIdx)) 
			{
				weaponRows [nowSelectWeaponIdx].GetComponent<WeaponListItem>().UnselectItem();
			}
		}

		nowSelectWeaponIdx = weaponIdx;			
	}

	/// <summary>
	/// A forced refresh only resets the character index to 0. Otherwise every group is told to
	/// refresh the weapon, but only when that weapon has a displayed row.
	/// </summary>
	public void RefreshWeapon(int weaponIdx, bool isForce)
	{
		if (isForce)
		{
			nowCharIdx = 0;

			return;
		}

		if (weaponRows.ContainsKey (weaponIdx))
		{
			foreach (var group in weaponGroups)
			{
				group.RefreshWeapon (weaponIdx);
			}
		}
	}

	/// <summary>
	/// Rebuilds both lists for the current unit type; myth-grade rows reach the myth list only when
	/// useMythWeapon is set.
	/// </summary>
	void SetCurWeaponList()
	{
		int unitType = Table.Manager.Inst.Reader.Character[nowCharIdx].UnitType;

		curWeaponList.Clear ();
		curMythWeaponList.Clear();

	
		foreach (var row in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms)
		{
			if (row.Value.Type != unitType)
			{
				continue;
			}
			
			if (row.Value.Grade == 6)
			{
				if (row.Value.Guild == 2)	// 프롯 갑옷은 리스트에서는 가림
				{
					continue;
				}
			}

			if(WeaponUtil.IsMythArmsByGrade(row.Value.Grade))
			{
				if(useMythWeapon)
				{
					curMythWeaponList.Add(row.Value);
				}
			}
			else
			{
				curWeaponList.Add(row.Value);
			}

		}
	}

	/// <summary>
	/// Keeps rows with grade 6 or guild 2 and orders them by the packed flag.
	/// </summary>
	void SetHolyWeaponList()
	{
		curWeaponList.Clear ();
		curMythWeaponList.Clear();

		List<WeaponItemForSorting> sortingItems = new List<WeaponItemForSorting> ();

		// Season 2, type 3 and ID 1005 give 10,000,000,000 + 2,000,000,000 + 1,000,000,000 +
		// 30,000,000 + 10,000,000 + 1005 = 13,040,001,005. The constant terms are equal for every
		// row, so the order is season, then type, then ID, as long as type and ID don't carry into
		// the field above.
		long overFlag = 10000000000;
		long seasonOverFlag = 1000000000;
		long typeOverFlag = 10000000;
		foreach (var row in Table.Manager.Inst.Reader.Arms)
		{
			if (row.Value.Grade != 6)
			{
				if (row.Value.Guild != 2)
				{
					continue;
				}
			}

			var item = new WeaponItemForSorting () {
				flag = overFlag + row.Value.HolySeason * seasonOverFlag + (seasonOverFlag + row.Value.Type * typeOverFlag) + (typeOverFlag + row.Value.ID),
				data = row.Value
			};

			sortingItems.Add (item);
		}

		sortingItems.Sort ((item1, item2) =>
		{
			return item1.flag.CompareTo(item2.flag);
		});

		foreach (var item in sortingItems)
		{
			if(useMythWeapon && WeaponUtil.IsMythArmsByGrade(item.data.Grade))
			{
				curMythWeaponList.Add(item.data);
			}
			else
			{
				curWeaponList.Add (item.data);
			}
		}

	}

	public void EqiupWeapon(int weaponIdx)
	{
		foreach (var group in weaponGroups)
		{
			group.EquipWeapon (nowEquipWeaponIdx);
		}

		nowEquipWeaponIdx = weaponIdx;
	}

	/// <summary>
	/// Pre-allocates item objects for the first matching rows, up to 12, using the same filter as
	/// the list that will be shown. It then rebuilds the data lists and resets the wrap content.
	/// </summary>
	void SetWeaponIcon(int charIdx)
	{
		if (!helper)
		{
			if(!Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character.ContainsKey(charIdx))
			{
				return;
			}

			int unitType = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[charIdx].UnitType;

			int count = 0;

			weaponRows.Clear ();

			if (prefabPool.Count < 12)
			{
				foreach (var row in Table.Manager.Inst.Reader.Arms)
				{
					if (row.Value.Type != unitType)
					{
						continue;
					}
					
					if (row.Value.Grade == 6)
					{
						if (row.Value.Guild == 2)	// 프롯 갑옷은 리스트에서는 가림
						{
							continue;
						}
					}
				

					// count is the 1-based position among matching rows, and positions the pool
					// already covers are skipped. With 5 pooled, rows 1–5 are skipped and rows 6
					// to 12 are allocated, then the loop stops.
					count++;

					if (prefabPool.Count >= count)
					{
						continue;
					}

					AllcateIcon (count, charIdx, row.Value.ID);

					if (count > 11)
					{
						break;
					}
				}
			}
		}
		else
		{
			if (!Core.Utils.Singleton<Table.Manager>.Inst.Reader.Helper.ContainsKey(charIdx))
			{
				return;
			}
				
			int count = 0;

			weaponRows.Clear ();

			if (prefabPool.Count < 12)
			{
				foreach (var row in Table.Manager.Inst.Reader.Arms)
				{
					if (row.Value.Grade != 6)
					{
						if (row.Value.Guild != 2)
						{
							continue;
						}
					}

					count++;

					if (prefabPool.Count >= count)
					{
						continue;
					}

					AllcateIcon (count, charIdx, row.Value.ID);

					if (count > 11)
					{
						break;
					}
				}
			}
		}

		if (helper) 
		{
			SetHolyWeaponList ();
		} 
		else 
		{
			SetCurWeaponList ();
		}

		weaponWrap.onInitializeItem = OnInitializeItem;

		SortList ();
	}

	void SortList ()
	{
		// Row count is the normal rows rounded up by the first group's slot count, plus one row
		// per myth weapon. For example, 10 normal and 2 myth weapons with 4 slots give 3 + 2 = 5.
		// This needs weaponGroups[0], which AllcateIcon creates.
		weaponWrap.SetMinMaxIndex(Mathf.CeilToInt(curWeaponList.Count / (float)weaponGroups[0].ItemCount) + Mathf.CeilToInt(curMythWeaponList.Count));

		weaponWrap.ResetClipping();
		weaponWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Finds the group for the 1-based position, creating and initialising a WeaponGroup from the
	/// UI resource past the existing ones. It then records the slot object in the pool and under
	/// weaponIdx.
	/// </summary>
	void AllcateIcon(int loopIndex, int charIdx, int weaponIdx)
	{
		WeaponGroup group;

		int groupIndex = GetGroupIndex (loopIndex);

		if (weaponGroups.Count > groupIndex)
		{
			group = weaponGroups[groupIndex];
		}
		else
		{
			var groupObj = Global.Manager.Resource.LoadUiResource ("UI/Weapon/WeaponItemGroup");
			Global.Manager.UI.Util.SetChild (grid, groupObj);

			group = groupObj.GetComponent<WeaponGroup> ();
			group.Init ();
			weaponGroups.Add (group);
		}

		var item = group.GetWeaponItemFromLoopIndex (loopIndex);
		prefabPool.Add (item.gameObject);
		weaponRows.Add (weaponIdx, item.gameObject);
	}

	/// <summary>
	/// The absolute realIndex times the group's slot count gives the first list entry. Rows past
	/// the end of the normal list are remapped into the myth list.
	/// </summary>
	public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		var group = go.GetComponent<WeaponGroup> ();

		int itemCount = group.ItemCount;
		int startIndex = Mathf.Abs (realIndex) * itemCount;

		if (curWeaponList.Count > startIndex)
		{
			UpdateWeaponItem (curWeaponList, group, itemCount, startIndex);
		}
		else
		{
			realIndex = Mathf.CeilToInt(curWeaponList.Count / (float)WeaponUtil.WeaponGroupItemCount) - Mathf.Abs (realIndex);
			startIndex = Mathf.Abs (realIndex) * itemCount;

			UpdateWeaponItem (curMythWeaponList, group, itemCount, startIndex);
		}
	}

	/// <summary>
	/// Resets the group, then fills slots in order and stops at itemCount or at the end of the
	/// list.
	/// </summary>
	void UpdateWeaponItem(List<CArms> weaponList, WeaponGroup weaponGroup, int itemCount, int startIndex) 
	{
		weaponGroup.Reset ();

		for (int i = 0; i < itemCount; i++) 
		{
			int itemIndex = startIndex + i;

			if (weaponList.Count <= itemIndex) 
			{
				return;
			}

			CArms arms = weaponList [itemIndex];
			WeaponListItem item;

			bool isMythWeapon = WeaponUtil.IsMythArms(arms, 0);
			if (isMythWeapon)
			{
				item = weaponGroup.GetMythWeaponItem (i);
			} 
			else
			{
				item = weaponGroup.GetWeaponItem (i);
			}


			var itemObj = item.gameObject;
			item.Init (nowCharIdx, arms.ID, weaponWrap);
			itemObj.name = arms.ID.ToString ();
			item.UnselectItem ();
			
			itemObj.SetActive (true);
			
			if (itemSelectAction != null) 
			{
				item.SetSelectAcion (itemSelectAction);
			}
			
			weaponGroup.UseWeaponItem (i, arms.ID);
			
			// A recycled row may show an ID that is already mapped, so the mapping is overwritten
			// and the latest object wins.
			if (weaponRows.ContainsKey (arms.ID)) 
			{
				weaponRows [arms.ID] = itemObj;
			} 
			else 
			{
				weaponRows.Add (arms.ID, itemObj);
			}
		}
	}

	/// <summary>
	/// Maps a 1-based position to a 0-based group; with 4 slots, positions 1–4 give 0 and position
	/// 5 gives 1.
	/// </summary>
	public int GetGroupIndex(int index)
	{
		return (index - 1) / WeaponUtil.WeaponGroupItemCount;
	}

	public void SetCollectionBtn()
	{
		Transform btnGrp = parent.transform.Find ("CollectionBtnGrp");
		if (helper) {
			btnGrp.gameObject.SetActive (false);
		} else {
			btnGrp.gameObject.SetActive (true);
			UILabel weaponCollectionLabel = btnGrp.Find ("Label").GetComponent<UILabel> ();
			weaponCollectionLabel.text = Global.Manager.UI.Util.UIText ("UI_Arm_08");

			UIEventListener.Get (btnGrp.gameObject).onClick = OpenColletion;
		}
	}

	private void OpenColletion(GameObject go)
	{
		Global.Manager.UI.Panel.ShowPanel (UI_PANEL.COLLECTION_PANEL, nowCharIdx);
	}

	public void SetWeaponTransBtn()
	{
		Transform btnGrp = parent.transform.Find ("TransBtnGrp");

		int userLv = Global.Data.User.PartyLv;
		int weaponTransNeedLv = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST ["Transcendence_Need_Lv"].Value;

		if (userLv < weaponTransNeedLv)
		{
			btnGrp.gameObject.SetActive (false);
		} 
		else 
		{
			btnGrp.gameObject.SetActive (true);
			UILabel weaponTransLabel = btnGrp.Find (
				"Label").GetComponent<UILabel> ();
			weaponTransLabel.text = Global.Manager.UI.Util.UIText ("UI_TRANS_01");

			UIEventListener.Get (btnGrp.gameObject).onClick = OpenWeaponTrans;
		}
	}

	private void OpenWeaponTrans(GameObject go)
	{
		Global.Manager.UI.Panel.ShowPanel (UI_PANEL.WEAPONTRANS_PANEL);
	}

	public void CheckTransWeaponAlarm()
	{
		Transform btnGrp = parent.transform.Find ("TransBtnGrp");
		Transform alarmGrp = btnGrp.Find ("AlarmGrp");

		if (Global.Manager.UI.Util.CheckWeaponTransAlarm ()) {
			alarmGrp.gameObject.SetActive (true);
		} else {
			alarmGrp.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Steps a candidate ID (nowIdx − 1 or + 1) through the lists and returns -1 when nothing
	/// matches. The candidate moves only when an entry with that ID is met, so the search follows a
	/// run of consecutive IDs in scan order. Example for the previous weapon from 105: 104 is
	/// listed but unowned, so the candidate becomes 103. If the backward scan then meets an owned
	/// 103, it returns 103.
	/// </summary>
	public int GetPrevNextIdx(int nowIdx, bool isPrev, bool isReforge = false)
	{
		int checkIdx = 0;
		//리포지 될 경우 체크 업그레이드 횟수를 뒤짐. 
		if (isPrev) 
		{
			checkIdx = nowIdx - 1;

			for (int i = curWeaponList.Count - 1; i >= 0; i--) 
			{
				if (checkIdx == curWeaponList[i].ID) 
				{
					// In reforge mode, an owned weapon with no reforges is passed over.
					if (isReforge) 
					{
						int idx = curWeaponList [i].ID;
						if (Global.Manager.UI.Data.Weapon.ContainsKey (idx)) 
						{
							App.Net.WeaponItem item = Global.Manager.UI.Data.Weapon.items [idx].Base;

							if (item.ReforgeCount <= 0) 
							{
								checkIdx--;
								continue;
							}
						}
					}

					if (Global.Manager.UI.Data.Weapon.ContainsKey (checkIdx)) 
					{
						return curWeaponList [i].ID;
					} 
					else
					{
						checkIdx--;
					}
				}
			}

			// The myth list continues from the candidate the normal list left, scanned forward
			// even in the previous direction.
			foreach (var row in curMythWeaponList)
			{
				if (checkIdx == row.ID) 
				{
					if (isReforge) 
					{
						int idx = row.ID;
						if (Global.Manager.UI.Data.Weapon.ContainsKey (idx)) 
						{
							App.Net.WeaponItem item = Global.Manager.UI.Data.Weapon.items [idx].Base;

							if (item.ReforgeCount <= 0) {
								checkIdx--;
								continue;
							}
						}
					}

					if (Global.Manager.UI.Data.Weapon.ContainsKey (checkIdx)) 
					{
						return row.ID;
					} 
					else 
					{
						checkIdx--;
					}
				}
			}
		} else {
			checkIdx = nowIdx + 1;

			for (int i = 0; i < curWeaponList.Count; i++) 
			{
				if (checkIdx == curWeaponList[i].ID) 
				{
					if (isReforge) 
					{
						int idx = curWeaponList [i].ID;
						if (Global.Manager.UI.Data.Weapon.ContainsKey (idx)) 
						{
							App.Net.WeaponItem item = Global.Manager.UI.Data.Weapon.items [idx].Base;

							if (item.ReforgeCount <= 0) 
							{
								checkIdx++;
								continue;
							}
						}
					}

					if (Global.Manager.UI.Data.Weapon.ContainsKey (checkIdx)) 
					{
						return curWeaponList [i].ID;
					} 
					else
					{
						checkIdx++;
					}
				}
			}

			for (int i = 0; i < curMythWeaponList.Count; i++) 
			{
				if (checkIdx == curMythWeaponList[i].ID) 
				{
					if (isReforge) 
					{
						int idx = curMythWeaponList [i].ID;
						if (Global.Manager.UI.Data.Weapon.ContainsKey (idx)) 
						{
							App.Net.WeaponItem item = Global.Manager.UI.Data.Weapon.items [idx].Base;

							if (item.ReforgeCount <= 0) 
							{
								checkIdx++;
								continue;
							}
						}
					}

					if (Global.Manager.UI.Data.Weapon.ContainsKey (checkIdx)) 
					{
						return curMythWeaponList [i].ID;
					} 
					else
					{
						checkIdx++;
					}
				}
			}
		}

		return -1;
	}

}
