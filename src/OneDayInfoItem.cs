/*
 * Fills one day's row in an attendance reward list with a day label, the rewards set up for that
 * group and day, and a completion marker. Init hides the row for day 0. Otherwise it sets the
 * label, rebuilds the reward grid from the AttendEvent table and toggles completion.
 */
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using TBL.Data;
using App.Enum;
using Table;
using Core.Utils;

public class OneDayInfoItem : MonoBehaviour
{
	private Dictionary<string, UnityNode> nodes;
	private List<CKRewardItem> rewardItems;
	public void Init(int rewardGroup,int rewardDay, bool complete)
	{
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
			rewardItems = new List<CKRewardItem>();
		}

		// Day 0 marks an unused row, so it is hidden and left unfilled.
		if (rewardDay == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		SetDayLable(rewardDay);
		SetRewardGrid(rewardGroup, rewardDay);
		SetComplete(complete);
	}

	private void SetDayLable(int rewardDay)
	{
		nodes["LBDay"].Label.text = rewardDay + Global.Manager.UI.Util.UIText("UI_ETC_121");
	}

	private void SetRewardGrid(int rewardGroup, int rewardDay)
	{
		if (rewardItems == null)
		{
			rewardItems = new List<CKRewardItem>();
		}

		// Reward items are pooled: all are hidden first, then only as many as the table lists are
		// shown again, and new ones are created only when the pool is short. With 3 pooled and 2
		// table rows, the third stays hidden.
		for (int i = 0; i < rewardItems.Count; i++)
		{
			rewardItems[i].SetActive(false);
		}


		List<CCapsuleAttend> data = Singleton<Manager>.Inst.GenData.AttendEvent.GetList(rewardGroup, rewardDay);
		for (int i = 0; i < data.Count; i++)
		{
			if (rewardItems.Count <= i)
			{
				GameObject prefab = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKRewardItem", true);
				Global.Manager.UI.Util.SetChild(nodes["GORewardGrid"].GameObject, prefab, -1);
				CKRewardItem item = new CKRewardItem(prefab, true);
				rewardItems.Add(item);
			}

			rewardItems[i].SetActive(true);
			rewardItems[i].Init(data[i].EventType, data[i].RewardCount, data[i].ClassType);
		}
	}

	private void SetComplete(bool isComplete)
	{
		nodes["GOCompleteGrp"].GameObject.SetActive(isComplete);

		if (isComplete)
		{
			string lan = Global.Info.Language;
			// For language CT or CS the completion label is shown instead of the sprite.
			if (lan == "CT"|| lan == "CS")
			{
				nodes["SPComplete"].GameObject.SetActive(false);
				nodes["LBComplete"].GameObject.SetActive(true);
			}
			else
			{
				nodes["SPComplete"].GameObject.SetActive(true);
				nodes["LBComplete"].GameObject.SetActive(false);
			}
		}
	}
}
