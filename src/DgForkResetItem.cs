/*
 * Shows the reward reset buttons for a fork stage. The panel calls Init with its two reset
 * actions; Init binds button events once, stores the actions, reads the current reset cost and
 * lays out the buttons for golden or normal dungeons. Refresh recomputes only the labels and
 * click-blocking covers, using the cost read at the last Init. A click reaches its stored action
 * only while that button's cover is hidden, and the info button opens the reward-reset panel.
 */
using System;
using UnityEngine;

using static Global;
using App;
using App.UI;
using App.Net;
using App.Enum;
using Core;
using Core.BigInt;
using Core.Utils;
using TBL;
using TBL.Data;
using AssetType = App.Enum.ASSET;

public class DgForkResetItem : MonoBehaviour
{
	[SerializeField] private UIGrid buttonGrid;
	[SerializeField] private GameObject buttonResetByAdsGroup = null;
	[SerializeField] private GameObject buttonInfoGroup = null;
	[SerializeField] private UIButton buttonReset = null;
	[SerializeField] private UIButton buttonResetByAds = null;
	[SerializeField] private UIButton buttonInfo = null;
	[SerializeField] private UILabel labelButtonReset = null;
	[SerializeField] private UILabel labelButtonResetByAds = null;
	[SerializeField] private UILabel labelResetCost = null;
	[SerializeField] private GameObject buttonResetCoverObj = null;
	[SerializeField] private GameObject buttonResetByAdsCoverObj = null;

	/// <summary>
	/// Stays 0 until the first Init, so button events are bound once even when the item is reused.
	/// </summary>
	private int isInit =0;
	private Action onClickResetRewards;
	private Action onClickResetRewardsByAds;

	private int resetCost;

	public void Init(Action cbResetRewards, Action cbResetRewardsByAds)
	{
		if(isInit.Equals(0))
		{
			isInit =1;
			SetEvents();
		}

		onClickResetRewards = cbResetRewards;
		onClickResetRewardsByAds = cbResetRewardsByAds;

		// The cost is read only here; Refresh and SetCost reuse this value.
		resetCost = DungeonUtil.GetDungeonResetRewardsCostNow();

		SetData();
	}

	public void Refresh(){
		SetCost();
	}

	/// <summary>
	/// 컴포넌트에 데이터를 설정한다.
	/// </summary>
	private void SetData()
	{
		bool isGoldenDungeonNow = DungeonUtil.IsGoldenDungeonNow();

		// Golden dungeons show the ad button and other dungeons show the info button instead;
		// Reposition lays the grid out again after the toggle.
		buttonResetByAdsGroup.SetActive(isGoldenDungeonNow);
		buttonInfoGroup.SetActive(!isGoldenDungeonNow);
		buttonGrid.Reposition();

		SetCost();
	}

	private void SetCost(){
		if (DungeonUtil.IsGoldenDungeonNow())
		{
			// Remaining count is the table limit minus today's count. For example, a limit of 5
			// with 2 gem rerolls used gives 3. The ad count uses its own limit, with true passed.
			int remainResetCountByGem = (int)Singleton<Table.Manager>.Inst.Reader.CONST["GoldDungeon_Reroll_Limit_Gem"].Value - Global.Data.User.GetNumOfDungeonRerollsToday(false);
			int remainResetCountByAds = (int)Singleton<Table.Manager>.Inst.Reader.CONST["GoldDungeon_Reroll_Limit_Ads"].Value - Global.Data.User.GetNumOfDungeonRerollsToday(true);

			labelButtonReset.text = string.Format(Manager.UI.Util.UIText("UI_GOLDDUNGEON_RESET_BY_GEM"), remainResetCountByGem.ToString(), Singleton<Table.Manager>.Inst.Reader.CONST["GoldDungeon_Reroll_Limit_Gem"].Value.ToString());
			labelButtonResetByAds.text = string.Format(Manager.UI.Util.UIText("UI_GOLDDUNGEON_RESET_BY_ADS"), remainResetCountByAds.ToString(), Singleton<Table.Manager>.Inst.Reader.CONST["GoldDungeon_Reroll_Limit_Ads"].Value.ToString());

			// The cover blocks clicks (see OnClickButtonReset). It shows when gems are short, or
			// when no re-roll is left today.
			buttonResetCoverObj.SetActive(remainResetCountByGem <= 0
				|| Global.Data.User.Assets[AssetType.DIAMOND].Value < (BigInteger)resetCost);
			// The ad cover depends only on remaining ad rerolls, not on diamonds.
			buttonResetByAdsCoverObj.SetActive((remainResetCountByAds <= 0));
		}
		else
		{
			labelButtonReset.text = Manager.UI.Util.UIText("UI_Dungeon_031");
			// In a normal dungeon, only the diamond balance against the cost decides the cover.
			buttonResetCoverObj.SetActive((Global.Data.User.Assets[AssetType.DIAMOND].Value < (BigInteger)resetCost));
		}

		labelResetCost.text = resetCost.ToString("n0"); // e.g. 1,500
	}

	/// <summary>
	/// 사용자 상호작용 이벤트를 등록한다.
	/// </summary>
	private void SetEvents()
	{
		EventDelegate.Add(buttonReset.onClick, OnClickButtonReset);
		EventDelegate.Add(buttonResetByAds.onClick, OnClickButtonResetByAds);
		EventDelegate.Add(buttonInfo.onClick, OnClickButtonInfo);
    }

	private void OnClickButtonReset()
	{
		// The cover's active state doubles as the disabled state for the button.
		if (buttonResetCoverObj.activeSelf) { return; }
		if (onClickResetRewards != null) { onClickResetRewards(); }
	}

	private void OnClickButtonResetByAds()
	{
		if (buttonResetByAdsCoverObj.activeSelf) { return; }
		if (onClickResetRewardsByAds != null) { onClickResetRewardsByAds(); }
	}

	private void OnClickButtonInfo()
	{
		// Opens the panel with a single data item, 0.
		Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_REWARD_RESET_PANEL, new object[] { 0 });
	}
}
