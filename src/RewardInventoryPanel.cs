/*
 * Lists the user's unopened reward boxes from Global.Data.User.BoxInven in two tabs: plain items,
 * and eggs, which are boxes whose first ArmBox row has event type RANDOM_EGG, 83 or 84. SetBoxList
 * rebuilds both local lists, with eggs expanded to one entry per unit, and wires the current tab's
 * DDDScrollView to the OnUpdateItem and OnGetItemCount callbacks. Single-box, hatch and grade-up
 * clicks send requests through ApiTrans behind the shared isSender flag, which a reply handler or
 * the OpeningBox coroutine clears. Replies write server counts back into BoxInven and the lists.
 * Reward text is queued in msgs, which Update shows in labelRewardInfo a few lines at a time, and
 * Update also ages the pooled effects in fxList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Data;
using App.Net;
using Core;
using Core.BigInt;
using App.Enum;
using AppNet = App.Net;
using Core.Utils;
using Table;
using TBL = Table;
using UnityEngine;

public class RewardInventoryPanel : TSBasePanel
{
	/// <summary>
	/// Chooses which list, scroll view and set of widgets the shared callbacks and Display methods
	/// serve.
	/// </summary>
	public enum TapState
	{
		Normal,
		Egg
	}
	
	[SerializeField] private GameObject container;
	[SerializeField] private DDDScrollView scrollView;
	[SerializeField] DDDScrollView eggScrollView;
	[SerializeField] GameObject inventorySet;
	[SerializeField] UILabel labelRewardInfo;
	[SerializeField] TweenPosition rightSideTween;
	[SerializeField] TweenPosition AlarmTween;

	[SerializeField] GameObject tap1EnabledObj;
	[SerializeField] GameObject tap1DisabledObj;
	[SerializeField] GameObject tap2EnabledObj;
	[SerializeField] GameObject tap2DisabledObj;

	[SerializeField] GameObject tap11AlramIcon;
	[SerializeField] GameObject tap12AlramIcon;
	[SerializeField] GameObject tap21AlramIcon;
	[SerializeField] GameObject tap22AlramIcon;

	[SerializeField] GameObject normalSet;
	[SerializeField] GameObject eggSet;

	[SerializeField] GameObject eggUpgradeInfoSet;
	[SerializeField] GameObject eggTipSet;
	[SerializeField] GameObject petInfoSet;

	[SerializeField] UISprite GradeIcon;

	[SerializeField] GameObject upgradedEggInfoObj;
	[SerializeField] UILabel labelCurrentEggInfoGradeS;
	[SerializeField] UILabel labelUpgradedEggInfoGradeS;
	[SerializeField] UILabel labelCurrentEggInfoGradeA;
	[SerializeField] UILabel labelUpgradedEggInfoGradeA;
	[SerializeField] UILabel labelEggTip;
	[SerializeField] UILabel labelPetName;
	[SerializeField] UILabel labelPetGrade;
	[SerializeField] UILabel labelPetOwner;
	[SerializeField] UISprite eggUpgradeInfoIcon;
	[SerializeField] UISprite petInfoPetIcon;
	[SerializeField] UISprite petInfoPetIconFrame;

	[SerializeField] UILabel labelUpgrade;
	[SerializeField] UILabel labelUpgradeCost;
	[SerializeField] UILabel labelAllUpgradeCost;
	[SerializeField] UILabel labelAllHatchNum;
	[SerializeField] GameObject upgradeDisabledObj;
	[SerializeField] GameObject upgradedCompleteObj;
	[SerializeField] GameObject allUpgradeDisabledObj;
	/// <summary>
	/// DisplayTaps shows each object in itemGroup only on the Normal tab and each object in
	/// eggGroup only on the Egg tab.
	/// </summary>
	[SerializeField] GameObject[] itemGroup;
	[SerializeField] GameObject[] eggGroup;

	[SerializeField] EggSummary eggSummary;
	[SerializeField] UIWidget anchorBottomMid;

	[Serializable]
	public class EggSummary
	{
		[SerializeField] GameObject go;
		[SerializeField] UILabel[] labelEgg0;
		[SerializeField] UILabel[] labelEgg1;
		[SerializeField] UILabel[] labelEgg2;

		public void SetActive(bool b)
		{
			go.SetActive(b);
		}

		public void SetData()
		{
			// Reads BoxInven directly rather than the panel's lists, so the counts follow user
			// data even when those lists have been edited locally.
			var m = Global.Data.User.BoxInven;
			var ie = m.GetEnumerator();
			var boxes = new List<InventoryItem>();

			while (ie.MoveNext())
			{
				var c = ie.Current;

				// Zero or negative counts are skipped, and so are ids missing from ArmsBoxDesc,
				// because the InventoryItem constructor indexes that table.
				if (c.Value > 0)
				{
					int idx = Convert.ToInt32(c.Key);

					if (Singleton<Manager>.Inst.GenData.ArmsBoxDesc.ContainsKey(idx))
					{
						var item = new InventoryItem(idx, c.Value);
						var box = Singleton<Manager>.Inst.GenData.ArmBox.GetBox(idx);

						if (box != null && 0 < box.Count)
						{
							var row = box[0];

							// The same egg test SetBoxList and SetAlram use; boxes without ArmBox
							// rows are never counted.
							if (row.EventType == 21 || row.EventType == 83 || row.EventType == 84)
							{
								boxes.Add(item);
							}
						}
					}
				}
			}
			ie.Dispose();

			// Resets every label first, so a BoxID the user no longer holds shows x0 rather than
			// an old count.
			labelEgg0.ForEach(item => { item.text = "x0"; });
			labelEgg1.ForEach(item => { item.text = "x0"; });
			labelEgg2.ForEach(item => { item.text = "x0"; });

			// i counts table rows. Only rows 0 to 2 reach a case in the switch, so a fourth or
			// later row changes no label.
			int i = 0;
			var eggUpgradeTable = Singleton<Manager>.Inst.Reader.Pet_EggUpgrade;
			var ie2 = eggUpgradeTable.GetEnumerator();

			while (ie2.MoveNext())
			{
				var eggUpgradeRow = ie2.Current;

				// Example: if the second table row lists BoxID(0)=P and BoxID(1)=Q and the user
				// holds 3 of Q, labelEgg1[1] gets "x" followed by 3 as formatted by ToDisplay.
				// Each label array needs at least BoxIDLength entries for any row that matches.
				for (int j = 0, dt = eggUpgradeRow.Value.BoxIDLength; j < dt; j++)
				{
					for (int k = 0; k < boxes.Count; k++)
					{
						if (eggUpgradeRow.Value.BoxID(j) == boxes[k].idx)
						{
							var q = new BigInteger(boxes[k].amount);

							switch (i)
							{
								case 0:
									labelEgg0[j].text = "x" + q.ToDisplay();
									break;

								case 1:
									labelEgg1[j].text = "x" + q.ToDisplay();
									break;

								case 2:
									labelEgg2[j].text = "x" + q.ToDisplay();
									break;
							}
						}
					}
				}

				++i;
			}

			ie2.Dispose();
		}

		public string[] GetNumEggByCat()
		{
			string[] eggSummary = new string[6];
			eggSummary[0] = labelEgg0[0].text;
			eggSummary[1] = labelEgg0[1].text;
			eggSummary[2] = labelEgg1[0].text;
			eggSummary[3] = labelEgg1[1].text;
			eggSummary[4] = labelEgg2[0].text;
			eggSummary[5] = labelEgg2[1].text;
			return eggSummary;
		}
	}

	/// <summary>
	/// ShowInventory and HideInventory both set this, and only OnCompleteShowAnimation clears it.
	/// Until that callback arrives, any further show or hide is ignored.
	/// </summary>
	bool isPlayingShowAnimation;
	TapState currentTapState = TapState.Normal;
	List<RewardInventoryItem> items = new List<RewardInventoryItem>();

	/// <summary>
	/// Box id, a BoxInven key, that the next open, hatch or upgrade targets.
	/// OnClickUpgradeEggButton and OpenAllBoxes treat 0 or less as nothing selected.
	/// </summary>
	int nowBoxIdx;
	/// <summary>
	/// One list row: box id, held amount, the ArmsBoxDesc.DisplaySequence used as its sort key, and
	/// the pet id from a hatch reply, which stays -1 until then.
	/// </summary>
	public class InventoryItem
	{
		public int idx;
		public int displaySequence;
		public int amount;
		public long petId;

		public InventoryItem(int idx, int amount)
		{
			// Indexing throws when idx is not in ArmsBoxDesc. SetBoxList and EggSummary.SetData
			// check ContainsKey before building an item.
			global::TBL.Data.CArmsBoxDesc boxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[idx];
			this.idx = idx;
			this.amount = amount;
			displaySequence = boxDesc.DisplaySequence;
			petId = -1;
		}

		/// <summary>
		/// An entry stops counting as an egg once a hatch gives it a pet id or a release sets its
		/// amount to 0. GetTotalEggs, GetNumEgg and GetEggsListItemIndex then skip it.
		/// </summary>
		public bool isEgg()
		{
			return petId < 0 && amount > 0;
		}
	}

	/// <summary>
	/// inventoryItems holds one entry per box id with its full count. inventoryEggs holds one entry
	/// per single egg, each created with amount 1.
	/// </summary>
	List<InventoryItem> inventoryItems = new List<InventoryItem>();
	List<InventoryItem> inventoryEggs = new List<InventoryItem>();

	public List<InventoryItem> InventoryEggs
	{
		get { return inventoryEggs; }
	}

	/// <summary>
	/// Index into inventoryEggs of the selected egg, or -1 for none. Together with curFocusedPetId
	/// it decides whether the tip, the upgrade info or the pet info set is shown.
	/// </summary>
	int currentFocusedEggIndex = -1;
	long curFocusedPetId = -1;
	/// <summary>
	/// Scroll-list position of the entry being acted on. Reply handlers use it to find both the
	/// list entry and its row object.
	/// </summary>
	int curItemIndex;

	/// <summary>
	/// Effect instances pooled by resource name. AddFx reuses an inactive one before loading a new
	/// one.
	/// </summary>
	private Dictionary<string, List<EFUIPartclePlay>> fxList = new Dictionary<string, List<EFUIPartclePlay>>();
	/// <summary>
	/// Cap shown on the all-hatch label. Init overwrites it from CONST Num_Hatch_Multi.
	/// </summary>
	int maxHatch = 10;
	/// <summary>
	/// Box id to positive count, filled by SetBoxList. Reply handlers store the new count and
	/// remove entries that drop below 1.
	/// </summary>
	private Dictionary<int, int> rewards = new Dictionary<int, int>();
	/// <summary>
	/// Reward lines waiting to be shown. Each row starts with a time budget that BoxPanel use
	/// spends in steps of broadcastTime.
	/// </summary>
	List<StrRow> msgs = new List<StrRow>();
	bool isBroadcast;
	/// <summary>
	/// Accumulates frame time while broadcasting. A broadcast step runs whenever it exceeds
	/// broadcastTime.
	/// </summary>
	private float broadcastTick = 0.3f;
	private float broadcastTime = 0.3f;
	/// <summary>
	/// How many queued lines BroadcastPanel shows at once. It grows by one each step up to 5 and
	/// returns to 0 when the queue runs dry.
	/// </summary>
	private float totalCnt = 0;
	
	/// <summary>
	/// Per box id egg counts sent in the last grade-up-all request. OnPetEggGradeUpAllRecv reads
	/// these counts and then uses them up.
	/// </summary>
	List<AppNet.PetEggGradeUpAll.EggUpgradeInfo> allUpgradeRequiredList = new List<AppNet.PetEggGradeUpAll.EggUpgradeInfo>();
	List<AppNet.EggHatchingMulti.Req.EggBoxInfo> hatchingMultiEggs = new List<AppNet.EggHatchingMulti.Req.EggBoxInfo>();
	/// <summary>
	/// True while a request is outstanding or an opening sequence runs. It blocks BoxItemClick,
	/// UpgradeEgg and OnClickUpgradeAllButton until cleared.
	/// </summary>
	bool isSender;
	/// <summary>
	/// Set only around ApplyRewardList in the grade-up replies. InsertReward returns early while it
	/// is set, so rewards inserted during those calls add no list entry; the handlers instead
	/// rewrite the existing entry's idx.
	/// </summary>
	bool isUpgradingEgg;
	/// <summary>
	/// Makes SetScreenResolution capture the tween's original x once, so calling it again does not
	/// add the offset twice.
	/// </summary>
	bool isFirst = true;

	[SerializeField] GameObject leftAnchorPivotObject;
	private float originalOffset;

	/// <summary>
	/// time is the remaining display budget. BroadcastPanel shows rows with time above 0 and
	/// removes the rest.
	/// </summary>
	private class StrRow
	{
		public float time;
		public string str;

		public StrRow(float time, string str)
		{
			this.time = time;
			this.str = str;
		}
	}

	/// <summary>
	/// Copies count, value and type into a new RewardItem, so later edits to the source item do not
	/// reach this entry.
	/// </summary>
	private class BroadcastItem
	{
		public int idx;
		public RewardItem item;

		public BroadcastItem(int idx, RewardItem item)
		{
			this.idx = idx;
			this.item = new RewardItem()
			{
				count = item.count,
				value = item.value,
				type = item.type
			};
		}
	}

	/// <summary>
	/// Example cadence: rows are queued with time broadcastTime*4 = 1.2, so each row appears on
	/// four steps about 0.3 s apart, while the window of visible lines grows 1, 2, 3, 4, 5.
	/// </summary>
	private void Update()
	{
		UpdateFx();

		if (!isBroadcast)
			return;

		// 대기 조건이 충족했으나 보상 데이터가 끝났으면 자신도 끝내고,
		// 아직 보상 데이터가 남았으면 대기를 계속 진행
		if (broadcastTick > broadcastTime)
		{
			if (totalCnt < 5)
			{
				totalCnt += 1;
			}

			// BroadcastPanel returns false when no row had time left, and that ends broadcasting
			// until a reply queues more rows.
			bool b = BroadcastPanel(true);
			// Subtracting instead of resetting keeps the leftover time, so the step rhythm does
			// not drift with frame length.
			broadcastTick -= broadcastTime;
			
			if (b == false)
			{
				totalCnt = 0;
				isBroadcast = false;
			}
		}

		broadcastTick += Time.deltaTime;
	}

	/// <summary>
	/// maxHatch is read before SetBoxList because SetBoxList ends in DisplayMultiHatchingNumbers,
	/// which uses it. The HideInventory call then sets isPlayingShowAnimation, so the first
	/// ShowInventory works only after OnCompleteShowAnimation has fired.
	/// </summary>
	public override void Init(App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		maxHatch = Convert.ToInt32(Singleton<Manager>.Inst.Reader.CONST["Num_Hatch_Multi"].Value);

		SetBoxList();
		HideInventory();
		SetScreenResolution();
	}

	public void ShowInventory()
	{
		// Does nothing while IsActivePanel reports anything other than NONE for GAME_INFO_PANEL.
		if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
			return;

		if (isPlayingShowAnimation)
			return;

		anchorBottomMid.alpha = 1f;
		isPlayingShowAnimation = true;
		
		// DisplayTaps runs before SetBoxList so the current tab's set is active, because
		// OnUpdateItem and the Display methods check activeSelf.
		DisplayTaps();
		SetBoxList();
		DisplayNumOfEggPotions();

		// Notifies the main panel in scenario and planet modes or the dungeon main panel in
		// dungeon mode. Any other mode notifies neither.
		if (Global.Manager.Battle.Now.Mode == GAME_MODE.SCENARIO || Global.Manager.Battle.Now.Mode == GAME_MODE.PLANET)
		{
			Global.Manager.UI.Panel.GetPanel(UI_PANEL.MAIN_PANEL).GetComponent<MainPanel>().OnShowRewardInventory(true);
		}
		else if (Global.Manager.Battle.Now.Mode == GAME_MODE.DUNGEON)
		{
			Global.Manager.UI.Panel.GetPanel(UI_PANEL.DUNGEON_MAIN_PANEL).GetComponent<DgMainPanel>().OnShowRewardInventory(true);
		}

		// All child tweens in group 30 play forward together. HideInventory plays the same group
		// in reverse.
		var tweens = gameObject.transform.GetComponentsInChildren<TweenPosition>();

		foreach (var tween in tweens)
		{
			if (tween.tweenGroup == 30)
			{
				tween.enabled = true;
				tween.PlayForward();
			}
		}

		rightSideTween.enabled = true;
		rightSideTween.PlayForward();
		barrier.gameObject.SetActive(true);
		
		DisplayEggTip();
	}

	private void DisplayNumOfEggPotions()
	{
		// The upgrade-all button is covered when there is no gradeable egg or no egg potion.
		allUpgradeDisabledObj.SetActive(GetTotalNormalEggs() <= 0 || Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value <= 0);
	}

	private void DisplayEggTip()
	{
		if (PlanetUtil.IsContentsUnlocked())
		{
			// Integer Random.Range excludes its upper bound, so idx is 1 to 5 and one of the tips
			// UI_Egg_Tip_01 to UI_Egg_Tip_05 is picked.
			int idx = UnityEngine.Random.Range(1, 6);
			labelEggTip.text = Global.Manager.UI.Util.UIText("UI_Egg_Tip_0" + idx);
		}
		else
		{
			// While PlanetUtil.IsContentsUnlocked() is false, tip 03 is always shown, followed by
			// the unlock condition filled with RequiredClearCapsuleKingdomStage.
			string tipText = Global.Manager.UI.Util.UIText("UI_Egg_Tip_03");
			tipText += "\n";
			tipText += string.Format(
				Global.Manager.UI.Util.UIText("UI_Planet_Open_Condition"),
				PlanetUtil.RequiredClearCapsuleKingdomStage
			);
			labelEggTip.text = tipText;
		}
	}

	/// <summary>
	/// Scroll-view row callback. index points into the list of the current tab. On the Egg tab it
	/// also passes whether this row is the focused one and its pet id, so the row can draw a
	/// selected or hatched state.
	/// </summary>
	public void OnUpdateItem(int index, GameObject go)
	{
		switch (currentTapState)
		{
			case TapState.Normal:
				if (normalSet.activeSelf)
				{
					go.GetComponent<RewardInventoryItem>().SetData(
						index,
						inventoryItems[index].idx,
						inventoryItems[index].amount
					);
				}

				break;
			
			case TapState.Egg:
				if (eggSet.activeSelf)
				{
					go.GetComponent<RewardInventoryItem>().SetData(
						index,
						inventoryEggs[index].idx,
						inventoryEggs[index].amount,
						true,
						currentFocusedEggIndex == index,
						inventoryEggs[index].petId
					);
				}

				break;
		}
	}

	/// <summary>
	/// Tells the scroll view how many rows to build for the current tab; an unknown state yields an
	/// empty list.
	/// </summary>
	public int OnGetItemCount()
	{
		switch (currentTapState)
		{
			case TapState.Normal:
				return inventoryItems.Count;

			case TapState.Egg:
				return inventoryEggs.Count;

			default:
				return 0;
		}
	}

	/// <summary>
	/// Besides reversing the tweens, clears the egg focus so the next show starts with the tip
	/// view.
	/// </summary>
	public void HideInventory()
	{
		if (isPlayingShowAnimation)
			return;

		anchorBottomMid.alpha = 0f;
		isPlayingShowAnimation = true;
		
		if (Global.Manager.Battle.Now.Mode == GAME_MODE.SCENARIO || Global.Manager.Battle.Now.Mode == GAME_MODE.PLANET)
		{
			Global.Manager.UI.Panel.GetPanel(UI_PANEL.MAIN_PANEL).GetComponent<MainPanel>().OnShowRewardInventory(false);
		}
		else if (Global.Manager.Battle.Now.Mode == GAME_MODE.DUNGEON)
		{
			Global.Manager.UI.Panel.GetPanel(UI_PANEL.DUNGEON_MAIN_PANEL).GetComponent<DgMainPanel>().OnShowRewardInventory(false);
		}

		var tweens = gameObject.transform.GetComponentsInChildren<TweenPosition>();
		foreach (var tween in tweens)
		{
			if (tween.tweenGroup == 30)
			{
				tween.enabled = true;
				tween.PlayReverse();
			}
		}

		rightSideTween.enabled = true;
		rightSideTween.PlayReverse();
		barrier.gameObject.SetActive(false);

		currentFocusedEggIndex = -1;
		curFocusedPetId = -1;
	}

	public void SetButtonScale(bool b)
	{
		// Scaling to zero hides the buttons without deactivating them, which leaves the active
		// flag to SetRightSideButtonStateByItemCount.
		rightSideTween.gameObject.transform.localScale = (b ? Vector3.one : Vector3.zero);
	}

	public void OnCompleteShowAnimation()
	{
		isPlayingShowAnimation = false;
	}

	/// <summary>
	/// The right-side buttons stay active while any entry in either list has a positive amount. A
	/// hatched egg keeps amount 1 and still counts.
	/// </summary>
	private void SetRightSideButtonStateByItemCount()
	{
		bool hasItems = false;

		for (int i = 0; i < inventoryItems.Count; i++)
		{
			if (inventoryItems[i].amount > 0)
			{
				hasItems = true;
				break;
			}
		}

		if (!hasItems)
		{
			for (int i = 0; i < inventoryEggs.Count; i++)
			{
				if (inventoryEggs[i].amount > 0)
				{
					hasItems = true;
					break;
				}
			}
		}

		rightSideTween.gameObject.SetActive(hasItems);
	}

	private void SetTapState(TapState target_state)
	{
		// Returns early on the same state, so DisplayTaps is not rerun. The tab click handlers
		// still call SetBoxList either way.
		if (currentTapState == target_state)
			return;

		currentTapState = target_state;

		DisplayTaps();
	}

	/// <summary>
	/// Each tab-bound object mirrors currentTapState. On the Egg tab the detail sets follow the
	/// focus: the tip set with no focus, upgrade info for a focused unhatched egg, pet info for a
	/// focused hatched one.
	/// </summary>
	private void DisplayTaps()
	{
		normalSet.SetActive(currentTapState == TapState.Normal);
		eggSet.SetActive(currentTapState == TapState.Egg);
		eggSummary.SetActive(currentTapState == TapState.Egg);

		for (int i = 0; i < itemGroup.Length; i++)
		{
			itemGroup[i].SetActive(currentTapState == TapState.Normal);
		}

		for (int i = 0; i < eggGroup.Length; i++)
		{
			eggGroup[i].SetActive(currentTapState == TapState.Egg);
		}

		tap1EnabledObj.SetActive(currentTapState == TapState.Normal);
		tap2EnabledObj.SetActive(currentTapState == TapState.Egg);
		tap1DisabledObj.SetActive(currentTapState == TapState.Egg);
		tap2DisabledObj.SetActive(currentTapState == TapState.Normal);

		if (eggSet.activeSelf)
		{
			eggTipSet.SetActive(currentFocusedEggIndex < 0);
			eggUpgradeInfoSet.SetActive(curFocusedPetId < 0 && currentFocusedEggIndex >= 0);
			petInfoSet.SetActive(curFocusedPetId >= 0 && currentFocusedEggIndex >= 0);
			eggSummary.SetData();
		}

		DisplayMultiHatchingNumbers();
	}

	private void DisplayMultiHatchingNumbers()
	{
		SetAlram();

		// The label shows the smaller of the unhatched egg count and maxHatch. With 14 eggs and
		// maxHatch 10 it shows 10; with 3 eggs it shows 3. SetAlram runs first to refresh the tab
		// icons and cost labels.
		int totalEggs = GetTotalEggs();
		labelAllHatchNum.text = totalEggs < maxHatch
			? string.Format(Global.Manager.UI.Util.UIText("UI_All_Hatch"), totalEggs)
			: string.Format(Global.Manager.UI.Util.UIText("UI_All_Hatch"), maxHatch);

		eggSummary.SetData();
	}

	public void OnClickTap1()
	{
		SetTapState(TapState.Normal);
		SetBoxList();
	}

	public void OnClickTap2()
	{
		SetTapState(TapState.Egg);
		SetBoxList();
	}

	/// <summary>
	/// Adds newly gained boxes to the local lists without rereading BoxInven. Example: 3 of an egg
	/// box adds three entries of amount 1, while 3 of an item box already held as 2 makes that
	/// entry 5. Non-positive counts are ignored, and so is any call made while a grade-up reply is
	/// applying rewards.
	/// </summary>
	public void InsertReward(int index, int count)
	{
		if (count <= 0)
			return;

		if (isUpgradingEgg == true)
			return;

		// GetBox(index)[0] needs the box to have at least one ArmBox row.
		var row = Singleton<Manager>.Inst.GenData.ArmBox.GetBox(index)[0];

		if (row.EventType == (int) EVENT_TYPE.RANDOM_EGG || row.EventType == 83 || row.EventType == 84)
		{
			for (int i = 0; i < count; i++)
			{
				inventoryEggs.Add(new InventoryItem(index, 1));
			}
		}
		else
		{
			var item = inventoryItems.Where(i => i.idx == index).FirstOrDefault();

			if (item == null)
			{
				inventoryItems.Add(new InventoryItem(index, count));
			}
			else
			{
				item.amount += count;
			}
		}

		// Only the scroll view of the current tab is refreshed. The other one is rebuilt by
		// SetBoxList when its tab is chosen.
		switch (currentTapState)
		{
			case TapState.Normal:
				if (null != scrollView.GetScrollView())
				{
					scrollView.GetScrollView().enabled = true;
				}

				scrollView.Refresh2();
				break;

			case TapState.Egg:
				if (null != eggScrollView.GetScrollView())
				{
					eggScrollView.GetScrollView().enabled = true;
				}

				eggScrollView.Refresh2();
				break;
		}

		SetRightSideButtonStateByItemCount();
		DisplayMultiHatchingNumbers();
		DisplayNumOfEggPotions();
	}

	public void OnCompleteGetItemAnimation()
	{
	}

	/// <summary>
	/// Rebuilds rewards and both lists from BoxInven. Ids missing from ArmsBoxDesc or with no
	/// ArmBox rows are skipped. Both lists are sorted by displaySequence; OrderBy is stable, so
	/// ties keep enumeration order.
	/// </summary>
	public void SetBoxList()
	{
		var boxMap = Global.Data.User.BoxInven;
		var ie = boxMap.GetEnumerator();

		rewards.Clear();
		inventoryItems.Clear();
		inventoryEggs.Clear();
		List<InventoryItem> tempItems = new List<InventoryItem>();
		List<InventoryItem> tempBoxes = new List<InventoryItem>();

		while (ie.MoveNext())
		{
			var c = ie.Current;

			if (c.Value > 0)
			{
				int idx = Convert.ToInt32(c.Key);

				if (Singleton<Manager>.Inst.GenData.ArmsBoxDesc.ContainsKey(idx))
				{
					// The rewards map records every id accepted here, egg or not, with its full
					// count.
					rewards.Add(idx, c.Value);
					var item = new InventoryItem(idx, c.Value);
					var box = Singleton<Manager>.Inst.GenData.ArmBox.GetBox(idx);

					if (box != null && 0 < box.Count)
					{
						var row = box[0];

						if (row.EventType == (int) EVENT_TYPE.RANDOM_EGG || row.EventType == 83 || row.EventType == 84)
						{
							tempBoxes.Add(item);
						}
						else
						{
							tempItems.Add(item);
						}
					}
				}
			}
		}
		ie.Dispose();

		var orderedItems = tempItems.OrderBy(i_item => i_item.displaySequence);

		foreach (var item in orderedItems)
		{
			inventoryItems.Add(item);
		}

		var orderedBoxes = tempBoxes.OrderBy(i_item => i_item.displaySequence);

		foreach (var item in orderedBoxes)
		{
			for (int i = 0; i < item.amount; i++)
			{
				// amount값에 상관없이 inentoryEggs는 1개만 들어가도록 해서 이후 서버 전달시에도 하나씩만 열릴 수 있도록 함.
				// 여러개 오픈시에는 EggMultiHatching 쪽으로 호출해서 개별로 처리. 
				var addItem = new InventoryItem(item.idx, 1);
				inventoryEggs.Add(addItem);
			}
		}

		// Indices change with the rebuild, so the old focus could point at a different egg.
		// Clearing it makes DisplayEggInfo show the tip.
		currentFocusedEggIndex = -1;
		curFocusedPetId = -1;
		DisplayEggInfo();

		// Only the current tab's scroll view is wired to the callbacks and initialised.
		switch (currentTapState)
		{
			case TapState.Normal:
				scrollView.OnUpdateItem = OnUpdateItem;
				scrollView.OnGetItemCount = OnGetItemCount;
				scrollView.Init();
				break;

			case TapState.Egg:
				eggScrollView.OnUpdateItem = OnUpdateItem;
				eggScrollView.OnGetItemCount = OnGetItemCount;
				eggScrollView.Init();
				// The single-upgrade label reads potions held over CONST GoldEgg_Need_EggPotion.
				// The upgrade-all label reads potions held over the gradeable egg count.
				labelUpgradeCost.text = Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value.ToDisplay() +
				                        "/" + Convert.ToInt32(Singleton<Manager>.Inst.Reader.CONST["GoldEgg_Need_EggPotion"].Value).ToString();
				labelAllUpgradeCost.text = Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value.ToDisplay() +
				                           "/" + GetTotalNormalEggs().ToString();
				break;
		}

		// Set from the list counts here, then overwritten from BoxInven by SetAlram inside
		// DisplayMultiHatchingNumbers below.
		tap11AlramIcon.SetActive(inventoryItems.Count > 0);
		tap12AlramIcon.SetActive(inventoryItems.Count > 0);
		tap21AlramIcon.SetActive(inventoryEggs.Count > 0);
		tap22AlramIcon.SetActive(inventoryEggs.Count > 0);

		SetRightSideButtonStateByItemCount();
		DisplayMultiHatchingNumbers();
		// With no box selected, the upgrade button does nothing until SetFocusItem picks an egg.
		nowBoxIdx = 0;
	}

	/// <summary>
	/// Counts box ids, not units, with a positive BoxInven count in each category. The tab alarm
	/// icons therefore follow user data rather than the local lists.
	/// </summary>
	void SetAlram()
	{
		int alramCnt1 = 0;
		int alramCnt2 = 0;
		var boxMap = Global.Data.User.BoxInven;
		var ie = boxMap.GetEnumerator();

		while (ie.MoveNext())
		{
			var kv = ie.Current;

			if (kv.Value > 0)
			{
				var box = Singleton<Manager>.Inst.GenData.ArmBox.GetBox(Convert.ToInt32(kv.Key));
				if (box != null && 0 < box.Count)
				{
					var row = box[0];
					if (row.EventType == (int)EVENT_TYPE.RANDOM_EGG || row.EventType == 83 || row.EventType == 84)
					{
						alramCnt2++;
					}
					else
					{
						alramCnt1++;
					}
				}
			}
		}
		ie.Dispose();

		switch (currentTapState)
		{
			case TapState.Normal:
				break;

			case TapState.Egg:
				labelUpgradeCost.text = Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value.ToDisplay() +
				                        "/" + Convert.ToInt32(Singleton<Manager>.Inst.Reader.CONST["GoldEgg_Need_EggPotion"].Value).ToString();
				labelAllUpgradeCost.text = Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value.ToDisplay() +
				                           "/" + GetTotalNormalEggs().ToString();
				break;
		}

		tap11AlramIcon.SetActive(alramCnt1 > 0);
		tap12AlramIcon.SetActive(alramCnt1 > 0);
		tap21AlramIcon.SetActive(alramCnt2 > 0);
		tap22AlramIcon.SetActive(alramCnt2 > 0);
		SetRightSideButtonStateByItemCount();
	}

	public void OnClickHatchEggButton()
	{
		// Acts on the egg last chosen through SetFocusItem, or on whatever nowBoxIdx and
		// curItemIndex the previous action left.
		BoxItemClick(nowBoxIdx, curItemIndex);
	}

	// The all-hatch button: PET_HATCH_PANEL (its title is this button's UI_All_Hatch) hatches the
	// chosen eggs and reports back through OnRecvEggHatchingMulti.
	public void OnClickAllHatchButton()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_HATCH_PANEL);
	}

	public void OnClickUpgradeEggButton()
	{
		// Nothing happens until SetFocusItem has set a box id.
		if (nowBoxIdx <= 0)
			return;

		var row = Singleton<Manager>.Inst.GenData.ArmBox.GetBox(nowBoxIdx)[0];

		// Only boxes whose first row's BoxID is a Pet_EggUpgrade key can be graded up; any other
		// box leaves the click with no effect.
		if (Singleton<Manager>.Inst.Reader.Pet_EggUpgrade.ContainsKey(row.BoxID))
		{
			UpgradeEgg(nowBoxIdx, curItemIndex);
		}
		else
		{
			// GradeUp할 수 없는 유물인 경우
		}
	}

	/// <summary>
	/// Allows one request at a time. isSender stays set until the reply handler, or the opening
	/// coroutine it starts, clears it.
	/// </summary>
	public void BoxItemClick(int idx, int item_index)
	{
		if (isSender)
			return;

		isSender = true;
		nowBoxIdx = idx;
		curItemIndex = item_index;
		OpenBox();
	}

	/// <summary>
	/// item_index must be a valid index into inventoryEggs. Refresh2 redraws the rows so the focus
	/// highlight moves, and a pet id of 0 or more selects the pet view.
	/// </summary>
	public void SetFocusItem(int item_index, long pet_id = -1)
	{
		currentFocusedEggIndex = item_index;
		curFocusedPetId = pet_id;
		nowBoxIdx = inventoryEggs[currentFocusedEggIndex].idx;
		curItemIndex = currentFocusedEggIndex;
		eggScrollView.Refresh2();

		if (curFocusedPetId >= 0)
		{
			DisplayPetInfo();
		}
		else
		{
			DisplayEggInfo();
		}
	}

	void OpenBox()
	{
		// The request always carries the full held count from BoxInven, or 0 when the key is
		// absent. Eggs go to EggHatching and everything else to OpenBox.
		int count = 0;

		if (Global.Data.User.BoxInven.ContainsKey(nowBoxIdx))
		{
			count = Global.Data.User.BoxInven[nowBoxIdx];
		}

		var row = Singleton<Manager>.Inst.GenData.ArmBox.GetBox(nowBoxIdx)[0];

		if (row.EventType == (int)EVENT_TYPE.RANDOM_EGG || row.EventType == 83 || row.EventType == 84)
		{
			// 알일 경우
			AppNet.EggHatching.Req req = new AppNet.EggHatching.Req(nowBoxIdx, count);
			Singleton<ApiTrans>.Inst.Push(req, OnEggHatchingRecv);
		}
		else
		{
			var req = new AppNet.OpenBox.Req(nowBoxIdx, count);
			Singleton<ApiTrans>.Inst.Push(req, OnBoxOpenRecv);
		}
	}

	/// <summary>
	/// On failure only isSender is released. On success it stores the server count, applies the
	/// rewards, queues one broadcast line per positive reward, syncs rewards and the list entry,
	/// then plays the row's open animation.
	/// </summary>
	private void OnBoxOpenRecv(string result, string reply, ReqBase req_base)
	{
		if (result != "success")
		{
			isSender = false;
			return;
		}

		var req = req_base as AppNet.OpenBox.Req;
		var ack = NJson.Decode<AppNet.OpenBox.Ack>(reply);
		Global.Data.User.BoxInven[req.boxID] = ack.count;

		if (ack.rewardList != null)
		{
			Global.Box.Arms.ApplyRewardList(ack.rewardList);

			for (int i = 0, imax = ack.rewardList.Count; i < imax; ++i)
			{
				if (0 < ack.rewardList[i].count)
				{
					msgs.Add(new StrRow(broadcastTime * 4, BroadcastInfo(ack.rewardList[i])));
				}
			}

			isBroadcast = true;
		}

		rewards[nowBoxIdx] = ack.count;
		if (rewards[nowBoxIdx] < 1)
		{
			rewards.Remove(nowBoxIdx);
		}

		var item = GetInventoryItem(nowBoxIdx);

		if (item != null)
		{
			item.amount = ack.count;
		}

		// The row object can be null or inactive when scrolled out of view. In that case no
		// animation plays and isSender is released at once.
		scrollView.Refresh2();
		var itemObj = scrollView.GetItem(curItemIndex);

		if (null != itemObj && itemObj && itemObj.activeSelf)
		{
			var rii = itemObj.GetComponent<RewardInventoryItem>();
			rii.SetData(-1, nowBoxIdx, ack.count);
			var boxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];
			rii.OpenItem();

			// With OpenEffect 0 no opening sequence is started, so the lock is released here.
			// Otherwise OpeningBox releases it once OpenItemSequence finishes.
			if (boxDesc.OpenEffect == 0)
			{
				isSender = false;
			}
			else
			{
				StartCoroutine(OpeningBox(rii));
			}
		}
		else
		{
			isSender = false;
		}

		SetAlram();
	}

	/// <summary>
	/// Searches only the plain item list, so an egg box id returns null.
	/// </summary>
	private InventoryItem GetInventoryItem(int idx)
	{
		for (int i = 0; i < inventoryItems.Count; i++)
		{
			if (inventoryItems[i].idx == idx)
			{
				return inventoryItems[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Handles three hatch results. SUCCESS gives the current entry a pet id, which takes it out of
	/// the egg totals while it stays listed with amount 1. PET_SLOT_FULL changes nothing but shows
	/// UI_Hatch_Fail. RELEASED applies the release rewards and sets the entry's amount to 0.
	/// </summary>
	private void OnEggHatchingRecv(string result, string reply, ReqBase req_base)
	{
		if (result != "success")
		{
			isSender = false;
			return;
		}

		var req = req_base as AppNet.EggHatching.Req;
		var ack = NJson.Decode<AppNet.EggHatching.Ack>(reply);
		// Pet mileage is replaced from every successful reply, whatever the hatch result.
		Global.Data.User.PetMileageMap = ack.petMileages;

		switch (ack.hatchingResult)
		{
			case App.Net.EggHatching.Ack.EggHatchingResult.SUCCESS:
				Global.Data.User.BoxInven[req.boxID] = ack.count;

				if (ack.pet != null)
				{
					// 새로운 펫이 부화했을 때만 보내주기.
					var reward = new RewardItem();
					// The broadcast line is built from a PET-type reward plus ack.pet.idx, and
					// only when the reply carries a pet.
					reward.type = (int)REWARD_TYPE.PET;
					reward.count = ack.count;
					Global.Box.Arms.ApplyReward(ack.pet);
					msgs.Add(new StrRow(broadcastTime * 4, BroadcastInfo(reward, ack.pet.idx)));
					isBroadcast = true;
				}

				rewards[nowBoxIdx] = ack.count;

				if (rewards[nowBoxIdx] < 1)
				{
					rewards.Remove(nowBoxIdx);
				}

				// curItemIndex must still point at the egg that was sent, since the pet id is
				// written into that entry.
				var invItem = inventoryEggs[curItemIndex];
				invItem.petId = ack.pet != null ? ack.pet.petId : -1;

				eggScrollView.Refresh2();
				curFocusedPetId = invItem.petId;
				DisplayPetInfo();

				var itemObj = eggScrollView.GetItem(curItemIndex);
				if (null != itemObj && itemObj && itemObj.activeSelf)
				{
					var rii = itemObj.GetComponent<RewardInventoryItem>();
					rii.SetData(-1, nowBoxIdx, 0);
					var boxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];

					rii.OpenItem(ack.pet != null ? ack.pet.petId : -1);
					if (boxDesc.OpenEffect == 0)
					{
						isSender = false;
					}
					else
					{
						StartCoroutine(OpeningBox(rii));
					}
				}
				else
				{
					isSender = false;
				}

				break;

			case App.Net.EggHatching.Ack.EggHatchingResult.PET_SLOT_FULL:

				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHORT_TIME_PANEL,
					Global.Manager.UI.Util.UIText("UI_Hatch_Fail"));

				isSender = false;
				break;

			case App.Net.EggHatching.Ack.EggHatchingResult.RELEASED:

				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHORT_TIME_PANEL,
					Global.Manager.UI.Util.UIText("UI_Auto_Release_Description"));
				Global.Data.User.BoxInven[req.boxID] = ack.count;

				if (ack.releasedRewardList != null)
				{
					Global.Box.Arms.ApplyRewardList(ack.releasedRewardList);

					for (int i = 0, imax = ack.releasedRewardList.Count; i < imax; ++i)
					{
						if (0 < ack.releasedRewardList[i].count)
						{
							msgs.Add(new StrRow(broadcastTime * 4, BroadcastInfo(ack.releasedRewardList[i])));
						}
					}

					isBroadcast = true;
				}

				rewards[nowBoxIdx] = ack.count;

				if (rewards[nowBoxIdx] < 1)
				{
					rewards.Remove(nowBoxIdx);
				}

				// A released pet leaves nothing to show, so the focus is cleared back to the tip
				// view.
				currentFocusedEggIndex = -1;
				curFocusedPetId = -1;
				DisplayEggInfo();

				var eggItem = inventoryEggs[curItemIndex];
				eggItem.amount = 0;

				eggScrollView.Refresh2();
				var eggItemObj = eggScrollView.GetItem(curItemIndex);
				if (null != eggItemObj && eggItemObj && eggItemObj.activeSelf)
				{
					var rii = eggItemObj.GetComponent<RewardInventoryItem>();
					rii.SetData(-1, nowBoxIdx, 0);
					var boxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];
					rii.OpenItem();

					if (boxDesc.OpenEffect == 0)
					{
						isSender = false;
					}
					else
					{
						StartCoroutine(OpeningBox(rii));
					}
				}
				else
				{
					isSender = false;
				}

				break;
		}

		// Runs after every branch, including the slot-full one, so the hatch count label stays
		// current.
		DisplayMultiHatchingNumbers();
	}

	/// <summary>
	/// Waits for the row's opening sequence and only then releases isSender. StopAllCoroutines in
	/// OnDisable would skip this last line, which is why OnDisable clears the flag as well.
	/// </summary>
	IEnumerator OpeningBox(RewardInventoryItem item)
	{
		if (null != item)
		{
			yield return StartCoroutine(item.OpenItemSequence());
		}

		isSender = false;
	}

	// 알 정보
	private void DisplayEggInfo()
	{
		// Refreshes the detail sets from the focus. For a gradeable box it shows the current odds
		// with max grade 4 and the odds of the upgraded box uv.BoxID(1) with max grade 5; for any
		// other box it shows max-grade-5 odds and the upgrade-complete marker.
		if (eggSet.activeSelf)
		{
			eggTipSet.SetActive(currentFocusedEggIndex < 0);
			eggUpgradeInfoSet.SetActive(curFocusedPetId < 0 && currentFocusedEggIndex >= 0);
			petInfoSet.SetActive(curFocusedPetId >= 0 && currentFocusedEggIndex >= 0);

			if (eggUpgradeInfoSet.activeSelf)
			{
				// The focused row object must exist in the scroll view, and its Index is used as
				// the box id.
				var focusedItemObj = eggScrollView.GetItem(currentFocusedEggIndex);
				var rewardInventoryItem = focusedItemObj.GetComponent<RewardInventoryItem>();
				int boxID = rewardInventoryItem.Index;
				var row = Singleton<Manager>.Inst.GenData.ArmBox.GetBox(boxID)[0];

				if (Singleton<Manager>.Inst.Reader.Pet_EggUpgrade.ContainsKey(boxID))
				{
					var uv = Singleton<Manager>.Inst.Reader.Pet_EggUpgrade[boxID];
					labelCurrentEggInfoGradeS.text = GetEggInfoString(boxID, 4)[0];
					labelCurrentEggInfoGradeA.text = GetEggInfoString(boxID, 4)[1];
					upgradedEggInfoObj.SetActive(true);
					labelUpgradedEggInfoGradeS.text = GetEggInfoString(uv.BoxID(1), 5)[0];
					labelUpgradedEggInfoGradeA.text = GetEggInfoString(uv.BoxID(1), 5)[1];

					var armsBoxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[boxID];
					eggUpgradeInfoIcon.spriteName = armsBoxDesc.SmallIconSprite;

					upgradedCompleteObj.SetActive(false);
				}
				else
				{
					labelCurrentEggInfoGradeS.text = GetEggInfoString(boxID, 5)[0];
					labelCurrentEggInfoGradeA.text = GetEggInfoString(boxID, 5)[1];
					upgradedEggInfoObj.SetActive(false);

					var armsBoxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[boxID];
					eggUpgradeInfoIcon.spriteName = armsBoxDesc.SmallIconSprite;

					upgradedCompleteObj.SetActive(true);
				}
			}

			// Fewer than one potion shows the disabled cover and the UI_EggPotion_Short label;
			// otherwise UI_EggPotion_Use.
			upgradeDisabledObj.SetActive(new BigInteger(1) > Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value);

			if (upgradeDisabledObj.activeSelf)
			{
				labelUpgrade.text = Global.Manager.UI.Util.UIText("UI_EggPotion_Short");
			}
			else
			{
				labelUpgrade.text = Global.Manager.UI.Util.UIText("UI_EggPotion_Use");
			}
		}
	}

	/// <summary>
	/// Fills the pet view from the user's pet data. The owner label reads the Helper or the
	/// Character table depending on Unit[preferredDealer].isHelper.
	/// </summary>
	private void DisplayPetInfo()
	{
		if (eggSet.activeSelf)
		{
			eggTipSet.SetActive(currentFocusedEggIndex < 0);
			eggUpgradeInfoSet.SetActive(curFocusedPetId < 0 && currentFocusedEggIndex >= 0);
			petInfoSet.SetActive(curFocusedPetId >= 0 && currentFocusedEggIndex >= 0);

			if (petInfoSet.activeSelf)
			{
				var petData = Global.Data.User.GetPet(curFocusedPetId);
				petInfoPetIcon.spriteName = Singleton<Manager>.Inst.Reader.Pets[petData.Idx].PetIcon;
				petInfoPetIconFrame.color = Global.Manager.UI.Data.GradeInfo[petData.Grade].icon;

				var petInven = Global.Data.User.PetInven[curFocusedPetId];

				labelPetName.text = Singleton<Manager>.Inst.Reader.Pets[petData.Idx].Name;
				labelPetGrade.text = PetUtil.GetLocalizedGradeName(curFocusedPetId);
				labelPetGrade.color = Global.Manager.UI.Data.GradeInfo[petInven.grade.ToInt()].gradeName;

				GradeIcon.spriteName = PetUtil.GetGradeIconName(curFocusedPetId);

				labelPetOwner.text = Global.Manager.UI.Util.UIText("UI_My_Dealer") + ": " +
				                     (Global.Manager.UI.Data.Unit[petInven.preferredDealer].isHelper
					                     ? Singleton<Manager>.Inst.Reader.Helper[petInven.preferredDealer].Name
					                     : Singleton<Manager>.Inst.Reader.Character[petInven.preferredDealer].Name);
			}
		}
	}

	// max_grade 5: SS-> < max_grade 4: S->
	private List<string> GetEggInfoString(int box_id, int max_grade)
	{
		var eggInfoTexts = new List<string>();
		var s = string.Empty;
		int ratioSum = 0;
		int lowerGradeRatio = 0;
		int higherGradeRatio = 0;
		var ie = Singleton<Manager>.Inst.Reader.Pet_GradeRatio.GetEnumerator();

		while (ie.MoveNext())
		{
			var kv = ie.Current;

			if (kv.Key == box_id)
			{
				if (max_grade == 5)
				{
					lowerGradeRatio = kv.Value.Ratio(3);
					higherGradeRatio = kv.Value.Ratio(4);
					ratioSum = kv.Value.Ratio(0) + kv.Value.Ratio(1) + kv.Value.Ratio(2) + kv.Value.Ratio(3) + kv.Value.Ratio(4);
				}
				else if (max_grade == 4)
				{
					lowerGradeRatio = kv.Value.Ratio(2);
					higherGradeRatio = kv.Value.Ratio(3);
					ratioSum = kv.Value.Ratio(0) + kv.Value.Ratio(1) + kv.Value.Ratio(2) + kv.Value.Ratio(3) + kv.Value.Ratio(4);
				}
			}
		}

		ie.Dispose();

		if (max_grade == 5)
		{
			eggInfoTexts.Add(PetUtil.ToLocalizedGradeName(PET_GRADE.S) + ": " + ((float)higherGradeRatio / ratioSum * 100f).ToString("n1") + "%");
			eggInfoTexts.Add(PetUtil.ToLocalizedGradeName(PET_GRADE.A) + ": " + ((float)lowerGradeRatio / ratioSum * 100).ToString("n1") + "%");
		}
		else if (max_grade == 4)
		{
			eggInfoTexts.Add(PetUtil.ToLocalizedGradeName(PET_GRADE.A) + ": " + ((float)higherGradeRatio / ratioSum * 100f).ToString("n1") + "%");
			eggInfoTexts.Add(PetUtil.ToLocalizedGradeName(PET_GRADE.B) + ": " + ((float)lowerGradeRatio / ratioSum * 100).ToString("n1") + "%");
		}

		return eggInfoTexts;
	}
	
	public void UpgradeEgg(int idx, int item_index)
	{
		// Needs at least one potion, compared as a BigInteger, and no pending request.
		if (1 > Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value)
			return;

		if (isSender)
			return;

		isSender = true;
		nowBoxIdx = idx;
		curItemIndex = item_index;
		AppNet.PetEggGradeUp.Req req = new AppNet.PetEggGradeUp.Req(nowBoxIdx);
		Singleton<ApiTrans>.Inst.Push(req, OnPetEggGradeUpRecv);
	}

	/// <summary>
	/// Stores the old box count, then applies the reward while isUpgradingEgg blocks InsertReward.
	/// It rewrites the same list entry's idx to rewardList[0].value, so the upgraded egg keeps its
	/// slot and its focus. nowBoxIdx follows, so a further click targets the new box, and the
	/// potion asset is then adjusted by ack.petEggPotion.cost.
	/// </summary>
	private void OnPetEggGradeUpRecv(string result, string reply, ReqBase req_base)
	{
		if (result != "success")
		{
			isSender = false;
			return;
		}

		var req = req_base as AppNet.PetEggGradeUp.Req;
		var ack = NJson.Decode<AppNet.PetEggGradeUp.Ack>(reply);
		Global.Data.User.BoxInven[req.boxID] = ack.count;
		rewards[nowBoxIdx] = ack.count;

		if (rewards[nowBoxIdx] < 1)
		{
			rewards.Remove(nowBoxIdx);
		}

		isUpgradingEgg = true;

		if (ack.rewardList != null)
		{
			Global.Box.Arms.ApplyRewardList(ack.rewardList);
		}

		isUpgradingEgg = false;

		var invItem = inventoryEggs[curItemIndex];
		invItem.idx = ack.rewardList[0].value;
		nowBoxIdx = invItem.idx;
		eggScrollView.Refresh2();
		DisplayEggInfo();

		var itemObj = eggScrollView.GetItem(curItemIndex);
		if (null != itemObj && itemObj && itemObj.activeSelf)
		{
			var rii = itemObj.GetComponent<RewardInventoryItem>();
			rii.SetData(-1, nowBoxIdx, 1, true, true, -1);
			AddFx("eff_Donation", rii.transform, false);
		}

		Global.Data.User.Assets[ASSET.PET_EGG_POTION].Calculator(ack.petEggPotion.cost);

		DisplayNumOfEggPotions();
		DisplayMultiHatchingNumbers();
		isSender = false;
	}

	public void OnClickUpgradeAllButton()
	{
		// The request covers the smaller of potions held and gradeable eggs. Example: 3 potions
		// and 5 eggs give count 3. Since each egg entry has amount 1, entries are added until the
		// summed counts reach 3.
		int eggCount = GetTotalNormalEggs();
		if (eggCount <= 0)
			return;

		if (Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value <= 0)
			return;

		if (isSender)
			return;

		isSender = true;

		var req = new AppNet.PetEggGradeUpAll.Req();
		req.eggUpgradeInfoList = new List<AppNet.PetEggGradeUpAll.EggUpgradeInfo>();

		allUpgradeRequiredList.Clear();

		// ToFloat and the int cast drop any fraction of the potion amount.
		int numPotions = (int) Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value.ToFloat();
		int count = numPotions < eggCount ? numPotions : eggCount;

		for (int i = 0; i < inventoryEggs.Count; i++)
		{
			if (allUpgradeRequiredList.Sum(item => item.count) >= count)
			{
				break;
			}

			MakePetEggGradeUpAllInfoList(inventoryEggs[i]);
		}

		for (int i = 0; i < allUpgradeRequiredList.Count; i++)
		{
			req.eggUpgradeInfoList.Add(allUpgradeRequiredList[i]);
		}

		Singleton<ApiTrans>.Inst.Push(req, OnPetEggGradeUpAllRecv);
	}

	/// <summary>
	/// Ignores boxes that PetUtil.IsNormalEgg rejects and merges repeated box ids into one info
	/// entry, adding amounts.
	/// </summary>
	void MakePetEggGradeUpAllInfoList(InventoryItem item)
	{
		if (!PetUtil.IsNormalEgg(item.idx))
			return;

		for (int i = 0; i < allUpgradeRequiredList.Count; i++)
		{
			if (allUpgradeRequiredList[i].eggArmBoxID == item.idx)
			{
				allUpgradeRequiredList[i].count += item.amount;
				return;
			}
		}

		var info = new AppNet.PetEggGradeUpAll.EggUpgradeInfo();
		info.eggArmBoxID = item.idx;
		info.count = item.amount;
		allUpgradeRequiredList.Add(info);
	}

	/// <summary>
	/// Totals the requested count for one box id. It must be read before the reply handler's loop
	/// uses the counts up.
	/// </summary>
	int GetPetEggCountRequiredGradeUpAll(int idx)
	{
		int count = 0;

		for (int i = 0; i < allUpgradeRequiredList.Count; i++)
		{
			if (allUpgradeRequiredList[i].eggArmBoxID == idx)
			{
				count += allUpgradeRequiredList[i].count;
			}
		}

		return count;
	}

	/// <summary>
	/// Sets BoxInven for each normal egg id to its local unhatched count minus the requested count;
	/// for example 4 eggs of box P with 3 requested leaves 1. It then claims one free unhatched
	/// slot per requested unit and rewrites each claimed entry's idx to rewardList[0].value.
	/// </summary>
	private void OnPetEggGradeUpAllRecv(string result, string reply, ReqBase req_base)
	{
		if (result != "success")
		{
			isSender = false;
			return;
		}

		var req = req_base as App.Net.PetEggGradeUpAll.Req;
		var ack = NJson.Decode<App.Net.PetEggGradeUpAll.Ack>(reply);

		for (int i = 0; i < inventoryEggs.Count; i++)
		{
			int idx = inventoryEggs[i].idx;

			if (PetUtil.IsNormalEgg(idx))
			{
				Global.Data.User.BoxInven[idx] = GetNumEgg(idx) - GetPetEggCountRequiredGradeUpAll(idx);
			}
		}

		isUpgradingEgg = true;

		if (ack.rewardList != null)
		{
			Global.Box.Arms.ApplyRewardList(ack.rewardList);
		}

		isUpgradingEgg = false;
		var claimedSlots = new List<int>();

		// Every pass either drops an exhausted front entry or decrements it, so the loop ends. A
		// unit for which no free slot is found (idx -1) still uses up its count.
		while (allUpgradeRequiredList.Count > 0)
		{
			if (allUpgradeRequiredList[0].count <= 0)
			{
				allUpgradeRequiredList.RemoveAt(0);
			}

			if (allUpgradeRequiredList.Count > 0)
			{
				int idx = GetEggsListItemIndex(allUpgradeRequiredList[0].eggArmBoxID, claimedSlots);

				if (idx >= 0 && !claimedSlots.Contains(idx))
				{
					claimedSlots.Add(idx);
				}

				allUpgradeRequiredList[0].count--;
			}
		}

		for (int i = 0; i < claimedSlots.Count; i++)
		{
			var invItem = inventoryEggs[claimedSlots[i]];
			invItem.idx = ack.rewardList[0].value;
			var itemObj = eggScrollView.GetItem(claimedSlots[i]);

			if (null != itemObj && itemObj && itemObj.activeSelf)
			{
				var rii = itemObj.GetComponent<RewardInventoryItem>();
				rii.SetData(-1, invItem.idx, 1, true);
				AddFx("eff_Donation", itemObj.transform, false);
			}
		}

		eggScrollView.Refresh2();

		Global.Data.User.Assets[ASSET.PET_EGG_POTION].Calculator(ack.petEggPotion.cost);

		DisplayNumOfEggPotions();
		isSender = false;
		currentFocusedEggIndex = -1;
		curFocusedPetId = -1;
		DisplayEggInfo();
		DisplayMultiHatchingNumbers();
	}

	/// <summary>
	/// Returns the first unhatched entry with this box id that is not already in list_prev, or -1
	/// if none.
	/// </summary>
	int GetEggsListItemIndex(int box_id, List<int> list_prev)
	{
		for (int i = 0; i < inventoryEggs.Count; i++)
		{
			if (inventoryEggs[i].isEgg() && inventoryEggs[i].idx == box_id && !list_prev.Contains(i))
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// The first egg of a box id starts its info entry with count 1 whatever its amount; later eggs
	/// of that id add their amount.
	/// </summary>
	void MakeMultiHatchingEggInfo(InventoryItem egg_item)
	{
		for (int i = 0; i < hatchingMultiEggs.Count; i++)
		{
			if (hatchingMultiEggs[i].boxID == egg_item.idx)
			{
				hatchingMultiEggs[i].count += egg_item.amount;
				return;
			}
		}

		var info = new AppNet.EggHatchingMulti.Req.EggBoxInfo();
		info.boxID = egg_item.idx;
		info.count = 1; // 1개만 들어가도록
		hatchingMultiEggs.Add(info);
	}

	int GetMultiHatchingEggNum(int target_idx)
	{
		int total = 0;

		for (int i = 0; i < hatchingMultiEggs.Count; i++)
		{
			if (hatchingMultiEggs[i].boxID == target_idx)
			{
				total += hatchingMultiEggs[i].count;
			}
		}

		return total;
	}

	/// <summary>
	/// Walks resultMap per box id, splitting pets and released pets by whether PetUtil.IsNormalEgg
	/// accepts the id. Each hatched or released unit adds its box id to boxIdList, so BoxInven
	/// drops by one per unit and is clamped at 0. res_boxIdx starts at the first requested box and
	/// ends at the last rejected box id seen.
	/// </summary>
	void OnEggHatchingMultiRecv(string result, string reply, ReqBase req_base)
	{
		if (result != "success")
		{
			isSender = false;
			return;
		}

		var req = req_base as AppNet.EggHatchingMulti.Req;
		var ack = NJson.Decode<App.Net.EggHatchingMulti.Ack>(reply);
		Global.Data.User.PetMileageMap = ack.petMileages;

		var completeList = new List<long>();
		var relicPetIds = new List<long>();
		var eggReleasedPets = new List<EggOpenReleasedPetInfo>();
		var relicReleasedPets = new List<EggOpenReleasedPetInfo>();
		var boxIdList = new List<int>();

		// Reads the first entry of req.eggList, so the request must have held at least one egg.
		int res_boxIdx = req.eggList[0].boxID;

		var ie = ack.resultMap.GetEnumerator();
		while (ie.MoveNext())
		{
			var kv = ie.Current;
			int boxID = System.Convert.ToInt32(kv.Key);

			if (!PetUtil.IsNormalEgg(boxID))
			{
				// 유물
				res_boxIdx = boxID;
				for (int i = 0; i < kv.Value.petList.Count; i++)
				{
					relicPetIds.Add(kv.Value.petList[i].petId);
					Global.Box.Arms.ApplyReward(kv.Value.petList[i]);
					boxIdList.Add(boxID);
				}

				for (int i = 0; i < kv.Value.releasedPetInfoList.Count; i++)
				{
					var info = new EggOpenReleasedPetInfo();
					info.tableId = kv.Value.releasedPetInfoList[i].tablePetId;
					info.dealerId = kv.Value.releasedPetInfoList[i].preferredDealerId;
					relicReleasedPets.Add(info);
					boxIdList.Add(boxID);
				}
            }
			else
			{
				// 알
				for (int i = 0; i < kv.Value.petList.Count; i++)
				{
					completeList.Add(kv.Value.petList[i].petId);
					Global.Box.Arms.ApplyReward(kv.Value.petList[i]);
					boxIdList.Add(boxID);
				}

				for (int i = 0; i < kv.Value.releasedPetInfoList.Count; i++)
				{
					var info = new EggOpenReleasedPetInfo();
					info.tableId = kv.Value.releasedPetInfoList[i].tablePetId;
					info.dealerId = kv.Value.releasedPetInfoList[i].preferredDealerId;
					eggReleasedPets.Add(info);
					boxIdList.Add(boxID);
				}
            }

            if (kv.Value.releasedRewardList != null)
			{
				Global.Box.Arms.ApplyRewardList(kv.Value.releasedRewardList);
			}
		}
		ie.Dispose();

		int totalHatchingCount = completeList.Count + relicPetIds.Count + eggReleasedPets.Count + relicReleasedPets.Count;

		if (totalHatchingCount > 0)
		{
			// 알 일괄부화 시 부화수 감소
			for (int i = 0; i < boxIdList.Count; ++i)
			{
				int boxId = boxIdList[i];
				Global.Data.User.BoxInven[boxId]--;

				if (Global.Data.User.BoxInven[boxId] <= 0)
					Global.Data.User.BoxInven[boxId] = 0;
			}

            // The open panel receives the pets and releases of both groups, and SetBoxList then
            // rebuilds both lists from the reduced counts.
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.EGG_OPEN_PANEL, res_boxIdx, completeList, eggReleasedPets, relicPetIds, relicReleasedPets);

            // UI 갱신
            SetBoxList();
		}
		else
		{
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHORT_TIME_PANEL, Global.Manager.UI.Util.UIText("UI_Hatch_Fail"));
		}

		isSender = false;
		DisplayEggInfo();
		DisplayMultiHatchingNumbers();
	}

	// 일괄 부화 시 클라이언트에서 직접 부화수를 조정
	public void OnRecvEggHatchingMulti(List<int> hatched)
	{
		for (int i = 0; i < hatched.Count; ++i)
		{
			int boxId = hatched[i];
			Global.Data.User.BoxInven[boxId]--;

			if (Global.Data.User.BoxInven[boxId] <= 0)
				Global.Data.User.BoxInven[boxId] = 0;
		}

		// UI 갱신
		DisplayEggInfo();
		DisplayMultiHatchingNumbers();
	}

	public void OnClickButtonClaimAll()
	{
		// 수령 버튼 클릭 시 수량이 존재하면 전부 오픈 요청 send
		if (inventoryItems.Count <= 0) return;
		
		// The connecting panel stays up while OpenAllBoxes chains requests and is closed when none
		// remain or a request fails.
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
		OpenAllBoxes();
	}

	/// <summary>
	/// Picks the first item with a positive amount and requests its whole BoxInven count.
	/// OnRecvOpenBox sets that amount from the server count and calls back here, so the chain ends
	/// only once every entry's amount is 0 or less.
	/// </summary>
	void OpenAllBoxes()
	{
		nowBoxIdx = 0;

		for (int i = 0; i < inventoryItems.Count; i++)
		{
			if (inventoryItems[i].amount > 0)
			{
				nowBoxIdx = inventoryItems[i].idx;
				// boxinventory slot 인덱스
				break;
			}
		}
		
		if (nowBoxIdx <= 0)
		{
			GameObject waitPanel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
			if (waitPanel)
			{
				var panel = waitPanel.GetComponent<SubBasePanel>();
				panel.EndPanel();
			}
			return; // 열 물품이 없음
		}
		
		int count = 0;

		if (Global.Data.User.BoxInven.ContainsKey(nowBoxIdx))
		{
			count = Global.Data.User.BoxInven[nowBoxIdx];
		}

		var req = new AppNet.OpenBox.Req(nowBoxIdx, count);
		Singleton<ApiTrans>.Inst.Push(req, OnRecvOpenBox);
	}

	/// <summary>
	/// On failure it closes the connecting panel and the chain stops. On success it applies and
	/// queues the rewards like OnBoxOpenRecv, then continues with OpenAllBoxes without waiting on
	/// any animation.
	/// </summary>
	void OnRecvOpenBox(string result, string reply, ReqBase req_base)
	{
		if (result != "success")
		{
			GameObject waitPanel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
			if (waitPanel)
			{
				var panel = waitPanel.GetComponent<SubBasePanel>();
				panel.EndPanel();
			}

			return;
		}

		var req = req_base as AppNet.OpenBox.Req;
		var ack = NJson.Decode<AppNet.OpenBox.Ack>(reply);
		Global.Data.User.BoxInven[req.boxID] = ack.count;

		if (ack.rewardList != null)
		{
			Global.Box.Arms.ApplyRewardList(ack.rewardList);

			for (int i = 0, imax = ack.rewardList.Count; i < imax; ++i)
			{
				if (0 < ack.rewardList[i].count)
				{
					msgs.Add(new StrRow(broadcastTime * 4, BroadcastInfo(ack.rewardList[i])));
				}
			}

			isBroadcast = true;
		}

		rewards[nowBoxIdx] = ack.count;

		if (rewards[nowBoxIdx] < 1)
		{
			rewards.Remove(nowBoxIdx);
		}

		var item = GetInventoryItem(nowBoxIdx);

		if (item != null)
		{
			item.amount = ack.count;
		}

		scrollView.Refresh2();
		var itemObj = scrollView.GetItem(curItemIndex);

		if (null != itemObj && itemObj && itemObj.activeSelf)
		{
			var rii = itemObj.GetComponent<RewardInventoryItem>();
			rii.SetData(-1, nowBoxIdx, ack.count);
			var boxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[nowBoxIdx];
			rii.OpenItem(-1, true);
		}

		SetAlram();
		
		OpenAllBoxes();
	}

	/// <summary>
	/// Besides formatting the line, it refreshes the upgrade-all cover when the reward is egg
	/// potions.
	/// </summary>
	string BroadcastInfo(RewardItem reward, int pet_idx = 0)
	{
		string rewardText = Global.Manager.UI.Util.GetRewardString(reward, pet_idx, false);

		if (reward.type == (int)REWARD_TYPE.PET_EGG_POTION)
		{
			DisplayNumOfEggPotions();
		}

		return rewardText;
	}

	/// <summary>
	/// Joins up to totalCnt live rows in queue order with line breaks between them, and charges
	/// each shown row one broadcastTime. Expired rows are removed, with i-- so the next row is not
	/// skipped. Example: totalCnt 2 and three live rows shows the first two and leaves the third
	/// untouched this step.
	/// </summary>
	bool BroadcastPanel(bool isNew = true)
	{
		StringBuilder s = StringBuilderManager.Str(string.Empty);
		int cnt = 0;

		for (int i = 0; i < msgs.Count; ++i)
		{
			if (msgs[i].time > 0)
			{
				StringBuilderManager.Add(s, msgs[i].str);
				msgs[i].time -= broadcastTime;
				cnt += 1;

				if (cnt < totalCnt)
				{
					StringBuilderManager.AddLine(s);
				}
				
				if (cnt == totalCnt) break;
			}
			else
			{
				msgs.Remove(msgs[i]);
				i--;
			}
		}

		labelRewardInfo.text = StringBuilderManager.GetStr(s);

		if (cnt > 0)
			return true;

		return false;
	}

	/// <summary>
	/// Sums amounts of unhatched entries with a positive amount; hatched and released ones are left
	/// out.
	/// </summary>
	public int GetTotalEggs()
	{
		int n = 0;

		for (int i = 0; i < inventoryEggs.Count; ++i)
		{
			if (inventoryEggs[i].isEgg())
			{
				n += inventoryEggs[i].amount;
			}
		}

		return n;
	}

	/// <summary>
	/// Counts unhatched eggs whose box id is a Pet_EggUpgrade key, which are the ones that can
	/// still be graded up.
	/// </summary>
	public int GetTotalNormalEggs()
	{
		int n = 0;

		for (int i = 0; i < inventoryEggs.Count; ++i)
		{
			if (inventoryEggs[i].isEgg() && Singleton<Manager>.Inst.Reader.Pet_EggUpgrade.ContainsKey(inventoryEggs[i].idx))
			{
				n += inventoryEggs[i].amount;
			}
		}

		return n;
	}

	public int GetNumEgg(int idx)
	{
		int n = 0;

		for (int i = 0; i < inventoryEggs.Count; ++i)
		{
			if (inventoryEggs[i].isEgg() && inventoryEggs[i].idx == idx)
			{
				n += inventoryEggs[i].amount;
			}
		}

		return n;
	}

	public string[] GetNumEggByCat()
	{
		return eggSummary.GetNumEggByCat();
	}

	/// <summary>
	/// An empty name returns null. Otherwise the first inactive pooled instance under this name is
	/// moved under trans; if none is free, a new one is loaded from Effects/UI/ plus the name and
	/// added to the pool.
	/// </summary>
	public EFUIPartclePlay AddFx(string desc, Transform trans, bool is_loop)
	{
		if (desc == string.Empty)
		{
			return null;
		}

		EFUIPartclePlay ep = null;

		if (!fxList.ContainsKey(desc))
		{
			ep = new EFUIPartclePlay(trans, "Effects/UI/" + desc);
			List<EFUIPartclePlay> plist = new List<EFUIPartclePlay>();
			plist.Add(ep);
			fxList.Add(desc, plist);
		}
		else
		{
			var vList = fxList[desc];

			for (int i = 0; i < vList.Count; i++)
			{
				if (!vList[i].Go.activeSelf)
				{
					ep = vList[i];
					Global.Manager.UI.Util.SetChild(trans.gameObject, ep.Go);
					break;
				}
			}

			if (ep == null)
			{
				ep = new EFUIPartclePlay(trans, "Effects/UI/" + desc);
				vList.Add(ep);
			}
		}

		ep.Play(is_loop);
		return ep;
	}

	/// <summary>
	/// Stops and deactivates the instance but keeps it pooled, so AddFx can reuse it. Does nothing
	/// while this panel's object is inactive.
	/// </summary>
	public void RemoveFx(EFUIPartclePlay particle)
	{
		if (!gameObject.activeSelf)
			return;

		if (particle == null)
			return;

		var ie = fxList.GetEnumerator();

		while (ie.MoveNext())
		{
			var kv = ie.Current;
			var vList = kv.Value;

			for (int i = 0; i < vList.Count; ++i)
			{
				if (vList[i] == particle)
				{
					vList[i].Stop();

					if (null != vList[i].Go)
					{
						vList[i].Go.SetActive(false);
					}

					break;
				}
			}
		}

		ie.Dispose();
	}

	/// <summary>
	/// Drops instances whose GameObject no longer exists, and stops non-looping ones once PlayTime
	/// reaches LifeTime. Removal happens in a second loop so the index loop over the list is not
	/// disturbed.
	/// </summary>
	private void UpdateFx()
	{
		if (!gameObject.activeSelf)
			return;

		var ie = fxList.GetEnumerator();

		while (ie.MoveNext())
		{
			List<EFUIPartclePlay> removeList = new List<EFUIPartclePlay>();
			var kv = ie.Current;
			var vList = kv.Value;

			for (int i = 0, dt = vList.Count; i < dt; ++i)
			{
				if (null == vList[i].Go)
				{
					removeList.Add(vList[i]);
					continue;
				}

				if (!vList[i].IsLoop)
				{
					vList[i].UpdatePlayTime(Time.deltaTime);

					if (vList[i].PlayTime >= vList[i].LifeTime)
					{
						vList[i].Stop();
					}
				}
			}

			for (int i = 0; i < removeList.Count; ++i)
			{
				vList.Remove(removeList[i]);
			}
		}

		ie.Dispose();
	}
	
	/// <summary>
	/// Runs only when Global.IsIPhoneX() is true. Example: an original tween x of 100 with an
	/// offset of 40 moves the tween target to 140, and the left widget's anchors to +40 and -40.
	/// </summary>
	void SetScreenResolution()
	{
		// 아이폰X인 경우 비율에 맞게 위치 조정
		if (Global.IsIPhoneX())
		{
			if (isFirst)
			{
				isFirst = false;
				originalOffset = rightSideTween.to.x;
			}
			
			var widget = leftAnchorPivotObject.GetComponent<UIWidget>();
			widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
			widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1f);

			rightSideTween.to = new Vector3(originalOffset + Global.IPhoneXOffset, 0f);
		}
	}
	
	void OnDisable()
	{
		// Any running OpeningBox coroutine is stopped here before it can clear isSender.
		StopAllCoroutines();
		isSender = false; // 도중에 menu 등에서 큐브 배틀 종료 건 isSender 원복
	}

	public void SetPanelEnabled(bool b)
	{
		// Toggles only the container. This component stays enabled, so Update keeps running
		// broadcasts and effects.
		container.SetActive(b);
	}
}
