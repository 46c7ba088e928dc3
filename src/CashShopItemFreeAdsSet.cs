/*
 * Drives one free-ad shop slot. Init records the slot state, fills or blanks the item rows, shows
 * or hides the cooldown timer and the button cover together, and stores the click callback. In the
 * DEACTIVE and COOLTIME states every item row is hidden and the timer and cover are shown. In any
 * other state each row is filled from the ArmsBoxDesc entry keyed by the table row's BoxID.
 * RefreshCoolTime only rewrites the timer text, and does so only while Init has left the timer
 * visible; clicks reach the stored callback only in the ACTIVE state.
 */
using static Global;
using System;
using UnityEngine;

public class CashShopItemFreeAdsSet : MonoBehaviour
{
	[Serializable]
	public class Item
	{
		[SerializeField]
		private UISprite iconItem;

		[SerializeField]
		private UILabel labelDesc;

		public void SetEmpty()
		{
			iconItem.gameObject.SetActive(false);
			labelDesc.gameObject.SetActive(false);
		}

		public void SetData(string iconName, string desc)
		{
			iconItem.gameObject.SetActive(true);
			labelDesc.gameObject.SetActive(true);
			iconItem.spriteName = iconName;
			labelDesc.text = desc;
		}
	}

	[Serializable]
	public class CoolTimeSet
	{
		[SerializeField]
		private GameObject go;

		[SerializeField]
		private UILabel labelTime;

		public bool ActiveSelf => go.activeSelf;

		public void SetActive(bool b)
		{
			go.SetActive(b);
		}

		public void SetData(string str)
		{
			labelTime.text = str;
		}
	}

	[Serializable]
	public class ButtonCover
	{
		[SerializeField]
		private GameObject go;

		[SerializeField]
		private UILabel labelInfo;

		public void SetActive(bool b)
		{
			go.SetActive(b);
		}
	}

	[SerializeField]
	private UILabel labelTitle;

	[SerializeField]
	private UIButton button;

	[SerializeField]
	private Item[] items;

	[SerializeField]
	private CoolTimeSet coolTimeSet;

	[SerializeField]
	private ButtonCover buttonCover;

	/// <summary>
	/// Once-only flag: it is 0 until the first Init registers OnClickButton on the button, so later
	/// Init calls do not add the handler a second time.
	/// </summary>
	private int isInit;

	private App.Enum.FreeAdsShopItemState curState;

	private Action onClick;

	public void Init(App.Enum.FreeAdsShopItemState state, TBL.Data.CADShop tb, float time, Action onClick = null)
	{
		if (isInit.Equals(0))
		{
			isInit = 1;
			EventDelegate.Add(button.onClick, OnClickButton);
		}
		curState = state;
		for (int i = 0; i < items.Length; i++)
		{
			if (curState == App.Enum.FreeAdsShopItemState.DEACTIVE || curState == App.Enum.FreeAdsShopItemState.COOLTIME)
			{
				items[i].SetEmpty();
				continue;
			}
			// The row index i is used as the index into the box description, so row 0 shows entry
			// 0, row 1 shows entry 1, and so on.
			TBL.Data.CArmsBoxDesc cArmsBoxDesc = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[tb.BoxID];
			items[i].SetData(cArmsBoxDesc.ItemIcon(i), cArmsBoxDesc.ItemDesc2(i));
		}
		coolTimeSet.SetActive(curState == App.Enum.FreeAdsShopItemState.DEACTIVE || curState == App.Enum.FreeAdsShopItemState.COOLTIME);
		buttonCover.SetActive(curState == App.Enum.FreeAdsShopItemState.DEACTIVE || curState == App.Enum.FreeAdsShopItemState.COOLTIME);
		// Reads the timer visibility set just above, so the text is written only in the DEACTIVE
		// or COOLTIME case. A time of zero or less clears the label rather than formatting it.
		if (coolTimeSet.ActiveSelf)
		{
			if (time > 0f)
			{
				// The cast truncates fractional seconds; for example, 59.9 is formatted as 59.
				coolTimeSet.SetData(Global.Manager.UI.Util.ConvertSecToTimeString((long)time, 1));
			}
			else
			{
				coolTimeSet.SetData(string.Empty);
			}
		}
		this.onClick = onClick;
	}

	/// <summary>
	/// Called repeatedly with the remaining seconds. It uses the same formatting and blanking rules
	/// as Init but leaves visibility and state unchanged.
	/// </summary>
	public void RefreshCoolTime(float time)
	{
		if (coolTimeSet.ActiveSelf)
		{
			if (time > 0f)
			{
				coolTimeSet.SetData(Global.Manager.UI.Util.ConvertSecToTimeString((long)time, 1));
			}
			else
			{
				coolTimeSet.SetData(string.Empty);
			}
		}
	}

	private void OnClickButton()
	{
		// Clicks in any other state are ignored, as is a null callback, which is Init's default.
		if (curState == App.Enum.FreeAdsShopItemState.ACTIVE && onClick != null)
		{
			onClick();
		}
	}
}
