/*
 * Previews the rewards for an automatic release, given only a list of pet grades as the first Init
 * argument. SetRewardInfoData reads release reward row 1 for every grade, sums ChangeDrugReward
 * over each grade minus one, and lays out one pooled item per reward in the grid; the close button
 * just ends the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Table;
using TBL.Data;
using Enum = App.Enum;
using Net = App.Net;
using static Global;

public class PetAutoReleaseResultPanel : TSBasePanel
{
	#region INSPECTOR

	[SerializeField] private UIGrid gridReward;				
	[SerializeField] private GameObject objRewardItemSource;	// 프리팹

	#endregion

	private List<int> releasePetGradeList;
	private List<PetReleaseRewardItem> rewardItemUIs = new List<PetReleaseRewardItem>();
	public override void Init(Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		releasePetGradeList = (List<int>)data[0];
		SetRewardInfoData();
	}

	private void SetRewardInfoData()
	{
		// Pooled items from any earlier build are despawned first.
		rewardItemUIs.ForEach(rewardItem => { SimplePool.Despawn(rewardItem.gameObject); });
		rewardItemUIs.Clear();

		Net.RewardList rewardList = new Net.RewardList();
		int totalDrugReward = 0;
		int boxId = 0;
		for (int i = 0; i < releasePetGradeList.Count; i++)
		{
			CPetReleaseReward petReleaseReward = Singleton<Table.Manager>.Inst.Reader.PetReleaseReward[1];
			totalDrugReward += petReleaseReward.ChangeDrugReward(releasePetGradeList[i] - 1);
			boxId = petReleaseReward.BoxID;
		}

		// The type 99 entry counts one per grade in the list and carries the last row's BoxID, or
		// 0 when the list is empty; the type 20 entry appears only when the sum is positive.
		rewardList.Add(new Net.RewardItem { type = 99, count = releasePetGradeList.Count, value = boxId }); // 펫 방출 보상박스
		if (0 < totalDrugReward)
			rewardList.Add(new Net.RewardItem { type = 20, count = totalDrugReward }); // 방출 보상 리스트에 모두 담아 보여줌

		foreach (Net.RewardItem rewardItem in rewardList)
		{
			PetReleaseRewardItem ri = SimplePool.Spawn(objRewardItemSource, Vector3.zero, Quaternion.identity).GetComponent<PetReleaseRewardItem>();
			ri.transform.SetParent(gridReward.transform, false);
			ri.transform.SetAsLastSibling();
			ri.gameObject.SetActive(true);
			ri.Init(rewardItem);
			rewardItemUIs.Add(ri);
		}

		gridReward.Reposition();
	}

    public void CloseButtonOnClick()
    {
        EndPanel();
    }
}
