/*
 * Previews the rewards for releasing a chosen set of pets and, on confirmation, sends one
 * multi-release request and applies its reply. Init stores the pet ids, grade list and level, then
 * SetRewardInfoData builds the preview from the user's pet inventory and the release reward table.
 * AllReleaseButtonOnClick sends the same lists to the server, and AllReleaseRecv updates local
 * pets, mileage and rewards before raising events and closing.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Table;
using TBL.Data;
using Enum = App.Enum;
using Net = App.Net;
using static Global;
using App;


public class PetAllReleaseResultPanel : TSBasePanel
{
	#region INSPECTOR

	[SerializeField] private UIGrid gridReward;				
	[SerializeField] private GameObject objRewardItemSource;

	#endregion

	private List<long> releasePetList;
	private List<PetReleaseRewardItem> rewardItemUIs = new List<PetReleaseRewardItem>();
	private List<int> selectGradeList;
	private int selectLv;

	/// <summary>
	/// data must hold, in order, the pet id list, the grade list and the level as a boxed int; the
	/// preview is built right away.
	/// </summary>
	public override void Init(Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		releasePetList = data[0] as List<long>;
		selectGradeList = data[1] as List<int>;
		selectLv = (int)data[2];
		SetRewardInfoData();
	}

    public void CloseButtonOnClick()
    {
        EndPanel();
    }

	public void AllReleaseButtonOnClick()
	{
		// An empty selection sends nothing and leaves the panel open.
		if (0 < releasePetList.Count)
			Singleton<Net.ApiTrans>.Inst.Push(new Net.PetReleaseMulti.Req(releasePetList, selectGradeList, selectLv), AllReleaseRecv);
	}

	void AllReleaseRecv(string result, string reply, Net.ReqBase reqBase)
	{
		if (result == "__equipped_pet")
		{
            // 장착중인 펫이 있을경우
            Global.Manager.UI.Panel.ShowPanel(
                Enum.UI_PANEL.POPUP_PANEL,
                Global.Manager.UI.Util.UIText("UI_ETC_140"),
                Singleton<Table.Manager>.Inst.Reader.UIText["UI_Release_Fail"].Text);
            return;
		}
        else if (result != "success")
            return;

        var ack = NJson.Decode<Net.PetReleaseMulti.Ack>(reply);
        if (ack == null)
            return;

		// Pets reported as SUCCESS or NOT_FIND_PET are both dropped from the local inventory,
		// while FAIL_EQUIPED_PET entries stay.
		for (int i = 0; i < ack.releasedPetIdList.Count; i++)
		{
			if (ack.releasedPetIdList[i].resultCode == Net.PetReleaseMulti.ResultCode.SUCCESS)
			{
                Global.Data.User.RemovePet(ack.releasedPetIdList[i].petId);
			}
			else if(ack.releasedPetIdList[i].resultCode == Net.PetReleaseMulti.ResultCode.NOT_FIND_PET)
			{
                Global.Data.User.RemovePet(ack.releasedPetIdList[i].petId);
			}
			else if(ack.releasedPetIdList[i].resultCode == Net.PetReleaseMulti.ResultCode.FAIL_EQUIPED_PET)
			{
			}
		}

		// The server's mileage map replaces the local one outright.
		Global.Data.User.PetMileageMap = ack.petMileages;

		Global.Box.Arms.ApplyRewardList(ack.rewardList);
        Singleton<GameEventManager>.Inst.DispatchEventWithoutData(CALL_EVENT_TYPE.PET_ALLRELEASE_SUC);
		Singleton<GameEventManager>.Inst.DispatchEventWithoutData(CALL_EVENT_TYPE.PET_ALLRELEASE_PANEL_CLOSE);
		CloseButtonOnClick();
	}

	private void SetRewardInfoData()
	{
		// Items from an earlier build go back to the pool so that repeated calls don't stack
		// entries in the grid.
		rewardItemUIs.ForEach(rewardItem => { SimplePool.Despawn(rewardItem.gameObject); });
		rewardItemUIs.Clear();

		Net.RewardList rewardList = new Net.RewardList();
		int totalDrugReward = 0;
		int boxId = 0;
		for (int i = 0; i < releasePetList.Count; i++)
		{
			Net.Pet pet = Global.Data.User.PetInven[releasePetList[i]];
			CPetReleaseReward petReleaseReward = Singleton<Table.Manager>.Inst.Reader.PetReleaseReward[pet.level.ToInt()];
			// Each pet's level picks the table row, and its grade minus one is passed to
			// ChangeDrugReward; two pets yielding 5 and 7 give a total of 12.
			totalDrugReward += petReleaseReward.ChangeDrugReward(pet.grade.ToInt() - 1);
			// boxId keeps only the last pet's BoxID, and stays 0 if the list is empty.
			boxId = petReleaseReward.BoxID;
		}

		rewardList.Add(new Net.RewardItem { type = 99, count = releasePetList.Count, value = boxId }); // 펫 방출 보상박스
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
}
