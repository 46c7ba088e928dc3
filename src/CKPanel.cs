/*
 * Shows the player's kingdom stage screen: reward list, three slot reels, banned-character faces,
 * boss card and the start button. Init fetches the kingdom info from the server when it is not
 * cached, then SetData picks a difficulty from the stage index and fills every section from the
 * table row for that stage. The reward reels can be re-rolled by paying diamonds or by watching a
 * rewarded ad; both paths go through ReqKingdomReset. The connecting panel stays open until
 * FinishSlotAni has counted the last reel stopping. Update rotates the character's speech bubble
 * on a timer.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using TBL.Data;
using Table;
using App.Enum;
using static Global;
using Platform;
using Core.BigInt;

public class CKPanel : TSBasePanel
{
	/// <summary>
	/// Widgets for one difficulty's boss card; CKPanel keeps one per difficulty in uiSetBossInfo
	/// and picks it by the difficulty's integer value.
	/// </summary>
	[System.Serializable]
	public class BossInfo
	{
		[SerializeField] private UILabel labelName;
		[SerializeField] private UILabel labelLevel;
		[SerializeField] private UISprite iconBoss;
		[SerializeField] private GameObject guideTextObj;
		public void SetData(CCapsuleKingdom data, CapsuleKingdomDifficulty difficulty)
		{
			labelName.text = data.Name;

			// A CostumID of 0 means the icon comes from the stage row itself; any other value
			// looks up the Costume table and uses that row's atlas path and sprite.
			if (data.CostumID == 0)
			{
				iconBoss.atlas = Global.Manager.UI.Data.AtlasPool.Get(data.CharacterBigIconPath);
				iconBoss.spriteName = data.CharacterBigIcon;
			}
			else
			{
				CCostume costum = Singleton<Table.Manager>.Inst.Reader.Costume[data.CostumID];
				iconBoss.atlas = Global.Manager.UI.Data.AtlasPool.Get(costum.CharacterBigIconPath);
				iconBoss.spriteName = costum.CharacterBigIcon;
			}

			// Bug shows the raw stage number, while Normal renumbers so the change stage reads as
			// 1. For example, with the constant at 31 and Stage 35 the label is 35 - (31 - 1) = 5.
			// Any other difficulty leaves the label untouched.
			switch (difficulty)
			{
				case CapsuleKingdomDifficulty.Bug:
					labelLevel.text = data.Stage.ToString();
					break;
				case CapsuleKingdomDifficulty.Normal:
					labelLevel.text = (data.Stage - ((int)Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value - 1)).ToString();
					break;
			}
		}

		public void SetGuideText(bool isOn)
		{
			guideTextObj.SetActive(isOn);
		}
	}

	//Difficulty
	[SerializeField] private GameObject[] uiSetCharacterObjs = null;
	/// <summary>
	/// These per-difficulty arrays are indexed by (int)difficulty in VisibleObject, which activates
	/// only the matching entry.
	/// </summary>
	[SerializeField] private GameObject[] uiSetSlotFrameObjs = null;
	[SerializeField] private GameObject[] uiSetBossInfoObjs = null;

	[SerializeField] private UIButton buttonShowAds = null;
	/// <summary>
	/// Indexed by (int)difficulty, so it needs an entry for each difficulty SetData can pick.
	/// </summary>
	[SerializeField] private BossInfo[] uiSetBossInfo = null;

	/// <summary>
	/// Named child nodes, collected once in Init; every string lookup in this class depends on
	/// those names existing under this transform.
	/// </summary>
	private Dictionary<string, App.UI.UnityNode> nodes = null;

	private CCapsuleKingdom ckTableInfo;

	public GameObject leftAnchorPivotObject;

	/// <summary>
	/// Pooled reward items, reused across refreshes; baseReward is a single separate item.
	/// </summary>
	List<CKRewardItem> rewardItems;
	CKRewardItem baseReward;
	List<SlotMachineItem> slots;

	CapsuleKingdomDifficulty difficulty = CapsuleKingdomDifficulty.Bug;
	List<GameObject> notUseChars;
	/// <summary>
	/// Number of reels that have reported finishing during the current reset spin.
	/// </summary>
	int AniFinishCount = 0;
	/// <summary>
	/// Index of the next bubble text; it is shared by both bubble lists and wraps in
	/// SetCharaterBubble.
	/// </summary>
	int nowCharBubble = 0;

	[Range(0f, 1f)]
	public float volume = 1f;
	[Range(0f, 2f)]
	public float pitch = 1f;

	/// <summary>
	/// Bubble text keys used when the difficulty's integer value is 0; charBubble2 is used
	/// otherwise.
	/// </summary>
	List<string> charBubble = new List<string> { "Kingdom_SlotTrevor_Dialogue_01", "Kingdom_SlotTrevor_Dialogue_02", "Kingdom_SlotTrevor_Dialogue_03" };

	//Difficulty
	List<string> charBubble2 = new List<string> { "UI_KINGDOM_002", "UI_KINGDOM_003", "UI_KINGDOM_004" };
	public float bubbleChangeTime = 5f;
	/// <summary>
	/// Countdown in seconds until the next automatic bubble change.
	/// </summary>
	float bubbleChangedeltaTime;

	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		nowCharBubble = 0;
		bubbleChangedeltaTime = bubbleChangeTime;
		// Children are collected and buttons bound only on the first Init, so later Inits reuse
		// the same handlers instead of adding duplicates.
		if (nodes == null) {
			this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
			SetClickEvnet();
		}
		// The delegate clears onFinshed after it runs, so each Init leaves exactly one pending
		// close action.
		this.onFinshed.Add(new EventDelegate(() => { CloseEvent(); onFinshed.Clear(); }));
		// Without cached kingdom info, SetData runs later from the request callback; otherwise it
		// runs right away.
		if (Data.User.KingdomInfo == null) {
			ReqKingdomGet();
		} else {
			SetData();
		}
		SetScreenResolution();
	}

	private void VisibleObject(bool visible)
	{
		// The middle anchor is hidden while the request is pending, so unfilled content is not
		// shown.
		transform.Find("Anchor_CtMid").gameObject.SetActive(visible);

		if (visible)
		{
			for (int i = 0; i < uiSetCharacterObjs.Length; i++)
			{
				uiSetCharacterObjs[i].SetActive(i == (int)difficulty);
			}

			for (int i = 0; i < uiSetSlotFrameObjs.Length; i++)
			{
				uiSetSlotFrameObjs[i].SetActive(i == (int)difficulty);
			}

			for (int i = 0; i < uiSetBossInfoObjs.Length; i++)
			{
				uiSetBossInfoObjs[i].SetActive(i == (int)difficulty);
			}
		}
	}

	private void ReqKingdomGet()
	{
		VisibleObject(false);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.KingdomGet.Req(), (result, reply, reqBase) =>
			{
				var conector = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
				conector.GetComponent<SubBasePanel>().EndPanel();
				// The connecting panel is closed first, whatever the outcome.
				if (result == "success")
				{
					var ack = NJson.Decode<App.Net.KingdomGet.Ack>(reply);
					// A missing joins list is replaced with an empty one so later code can use
					// Count, Clear and Add.
					if (ack.kingdom.joins == null)
					{
						ack.kingdom.joins = new List<int>();
					}
					Data.User.KingdomInfo = ack.kingdom;
					SetData();
				}
				else
				{
					// On failure KingdomInfo stays null, so the next Init requests it again.
					Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
					{
						Global.Manager.UI.Util.UIText("UI_ETC_140"),
						Global.Manager.UI.Util.UIText(result)
					});
				}
			});
	}

	//제외 캐릭터 목록이 넘어 오는 문제가 생김.
	private void RemoveNotUseChar()
	{
		// Removes joined ids that appear in the stage's ban columns, and ids of kingdom characters
		// with hpRatio at or below 0. For example, joins [5, 8, 12] with 8 banned and character 12
		// at hpRatio 0 becomes [5].
		if (Data.User.KingdomInfo.joins == null || Data.User.KingdomInfo.joins.Count == 0)
		{
			return;
		}

		List<int> tempChars = new List<int>();
		for (int i = 0; i < Data.User.KingdomInfo.joins.Count; i++)
		{
			tempChars.Add(Data.User.KingdomInfo.joins[i]);
		}

		for (int i = 0; i < tempChars.Count; i++)
		{
			for (int k = 0; k < ckTableInfo.BanCharLength; k++)
			{
				// A ban column of 0 is an empty slot and never matches.
				if (ckTableInfo.BanChar(k) != 0 && ckTableInfo.BanChar(k) == tempChars[i])
				{
					tempChars[i] = 0;
				}
			}

			var myChars = Data.User.KingdomCharacters;
			if (myChars != null) 
			{
				for (int j = 0; j < myChars.Count; j++)
				{
					if (myChars[j].idx == tempChars[i] && myChars[j].hpRatio <= 0)
					{
						tempChars[i] = 0;
					}
				}
			}
		}

		// The list is cleared and refilled in place, so any other holder of this list object sees
		// the filtered result, with order kept and zeros dropped.
		Data.User.KingdomInfo.joins.Clear();

		for (int i = 0; i < tempChars.Count; i++)
		{
			if (tempChars[i] != 0)
			{
				Data.User.KingdomInfo.joins.Add(tempChars[i]);
			}
		}
	}

	private void SetData()
	{
		// Difficulty becomes Normal once the stage index reaches Kingdom_Difficulty_Change_Stage,
		// and stays Bug below it.
		difficulty = CapsuleKingdomDifficulty.Bug;
		//Difficulty
		if (Data.User.KingdomInfo.idx >= (int)Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value)
			difficulty = CapsuleKingdomDifficulty.Normal;

		VisibleObject(true);
		ResetDiaCost();
		// When no playable stage is found, only the block container is shown and the steps below
		// are skipped, so ckTableInfo is not refreshed on this path.
		if (!LastStage())
		{
			this.nodes["GOContainer_Left"].GameObject.SetActive(false);
			this.nodes["GOContainer_Right"].GameObject.SetActive(false);
			this.nodes["GOContainer_Block"].GameObject.SetActive(true);
			return;
		}
		this.nodes["GOContainer_Left"].GameObject.SetActive(true);
		this.nodes["GOContainer_Right"].GameObject.SetActive(true);
		this.nodes["GOContainer_Block"].GameObject.SetActive(false);
		SetCharaterBubble();

		// ckTableInfo must be set before the calls below, since every one of them reads it.
		ckTableInfo = Singleton<Table.Manager>.Inst.Reader.CapsuleKingdom[Data.User.KingdomInfo.idx];
		RemoveNotUseChar();
		SetRewardInfo();
		SetSlot();
		SetSlotBtn();
		SetBossInfo();
		SetNotUseChar();
		SetStartBtn();
	}

	/// <summary>
	/// Returns true only when the stage index has a table row, reward data exists and the row's
	/// Visible is not 0.
	/// </summary>
	private bool LastStage()
	{
		if (!Singleton<Table.Manager>.Inst.Reader.CapsuleKingdom.ContainsKey(Data.User.KingdomInfo.idx))
		{
			return false;
		}

		if (Data.User.KingdomInfo.rewards == null)
		{
			return false;
		}

		if (Singleton<Table.Manager>.Inst.Reader.CapsuleKingdom[Data.User.KingdomInfo.idx].Visible == 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Rows whose RewardType is not 1 fill the reward grid, and rows whose RewardType is not 2 go
	/// to the single base reward slot. The grid items are pooled: all are hidden first, reused by
	/// position, and new ones are created only when the pool runs out. If several rows qualify for
	/// the base slot, the last one is shown.
	/// </summary>
	private void SetRewardInfo()
	{
		if (rewardItems == null)
		{
			rewardItems = new List<CKRewardItem>();
		}
		for (int i = 0; i < rewardItems.Count; i++)
		{
			rewardItems[i].SetActive(false);
		}

		var rewardData = Singleton<Table.Manager>.Inst.GenData.CKReward[ckTableInfo.Reward];

		int used = 0;
		for (int i = 0; i < rewardData.Count; i++)
		{
			if (rewardData[i].RewardType == 1)
			{
				continue;
			}

			if (rewardItems.Count <= used)
			{
				var rewardObj = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKRewardItem");
				Global.Manager.UI.Util.SetChild(nodes["GORewardGrid"].GameObject, rewardObj);
				CKRewardItem item = new CKRewardItem(rewardObj);
				item.SetActive(true);
				item.Init(rewardData[i].EventType, rewardData[i].RewardCount, rewardData[i].ClassType);
				rewardItems.Add(item);
			}
			else
			{
				rewardItems[used].SetActive(true);
				rewardItems[used].Init(rewardData[i].EventType, rewardData[i].RewardCount, rewardData[i].ClassType);
			}
			used++;
		}

		for (int i = 0; i < rewardData.Count; i++)
		{
			if (rewardData[i].RewardType == 2)
			{
				continue;
			}
			if (baseReward == null)
			{
				var rewardObj = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKRewardItem");
				Global.Manager.UI.Util.SetChild(nodes["GOBaseReward"].GameObject, rewardObj);
				CKRewardItem item = new CKRewardItem(rewardObj, false);
				baseReward = item;
			}
			baseReward.SetActive(true);
			baseReward.Init(rewardData[i].EventType, rewardData[i].RewardCount, rewardData[i].ClassType);
			// Shows the count with an x prefix, for example "x3".
			this.nodes["LBBaseRewardCount"].Label.text = "x" + rewardData[i].RewardCount;
		}
		// The grid is re-laid out after children were toggled or added.
		UIGrid grid = this.nodes["GORewardGrid"].GameObject.GetComponent<UIGrid>();
		if (grid)
		{
			grid.Reposition();
		}

	}

	/// <summary>
	/// Three reels are created once; reel i gets slotPlayCount[i] when that entry exists, plus
	/// FinishSlotAni as its finish callback. Every refresh resets each reel to 1, then puts
	/// rewards[i] on reel i.
	/// </summary>
	private void SetSlot()
	{
		if (slots == null)
		{
			slots = new List<SlotMachineItem>();
			for (int i = 0; i < 3; i++)
			{
				var slotObj = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKSlotItem");
				Global.Manager.UI.Util.SetChild(nodes["GOSlotGrid"].GameObject, slotObj);
				SlotMachineItem item = slotObj.GetComponent<SlotMachineItem>();
				item.Init();
				if (slotPlayCount.Length > i)
				{
					item.slotPlayCount = slotPlayCount[i];
				}
				item.AniFinish = FinishSlotAni;
				slots.Add(item);
			}
			UIGrid grid = this.nodes["GOSlotGrid"].GameObject.GetComponent<UIGrid>();
			if (grid)
			{
				grid.Reposition();
			}
		}

		for (int i = 0; i < slots.Count; i++)
		{
			slots[i].SetSlotNum(1);
		}
		for (int i = 0; i < Data.User.KingdomInfo.rewards.Count; i++)
		{
			slots[i].SetSlotNum(Data.User.KingdomInfo.rewards[i]);
		}
	}

	/// <summary>
	/// Read only when the reels are created in SetSlot; entry i goes to reel i.
	/// </summary>
	public int[] slotPlayCount = { 5, 7, 9 };

	//슬롯 초기화 비용, 광고
	private void SetSlotBtn()
	{
		//Difficulty
		int resetCost = (difficulty == CapsuleKingdomDifficulty.Bug) ? 6 : 13;
		// The ContentPrice row is chosen by difficulty (6 for Bug, 13 otherwise), and its PriceMax
		// is the diamond cost shown.
		int reset = Singleton<Table.Manager>.Inst.Reader.ContentPrice[resetCost].PriceMax;
		this.nodes["LBRewardResetCost"].Label.text = reset.ToString();
		// With too few diamonds the cover is shown and the button keeps no handler; otherwise the
		// handler is cleared and re-added, so repeated calls never stack handlers.
		if (Data.User.Assets[ASSET.DIAMOND].Value < reset)
		{
			this.nodes["LBRewardResetCover"].GameObject.SetActive(true);
			this.nodes["GORewardResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		}
		else
		{
			this.nodes["LBRewardResetCover"].GameObject.SetActive(false);
			this.nodes["GORewardResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add(this.nodes["GORewardResetBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickRewardResetBtn);
		}

		// The ad button is bound whatever the diamond balance is.
		buttonShowAds.onClick.Clear();
		EventDelegate.Add(buttonShowAds.onClick, OnClickSuttonShowAds);
	}

	private void PlaySlot()
	{
		for (int i = 0; i < Data.User.KingdomInfo.rewards.Count; i++)
		{
			// Each reel spins and stops on the server's reward value for its position.
			slots[i].stopPos = Data.User.KingdomInfo.rewards[i];
			slots[i].PlaySlot();
		}
	}

	private void ClearSlot()
	{
		if (slots == null)
		{
			return;
		}		

		for (int i = 0; i < slots.Count; i++ )
		{
			slots[i].StopSlot();
		}
	}

	/// <summary>
	/// Fills the boss card chosen by difficulty from the current stage row.
	/// </summary>
	private void SetBossInfo()
	{
		uiSetBossInfo[(int)difficulty].SetData(ckTableInfo, difficulty);
	}

	private void SetNotUseChar()
	{
		if (notUseChars == null)
		{
			notUseChars = new List<GameObject>();
		}

		// Three face items are created once; item i is shown only when ban column i exists and is
		// nonzero.
		if (notUseChars.Count <= 0)
		{
			//셋팅 해주고
			for (int i = 0; i < 3; i++)
			{
				var obj = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKFaceItem");
				Global.Manager.UI.Util.SetChild(nodes["GOFaceIconGrid"].GameObject, obj);
				notUseChars.Add(obj);
			}
		}
		//보여준다.
		for (int i = 0; i < notUseChars.Count; i++)
		{
			if (ckTableInfo.BanCharLength <= i || ckTableInfo.BanChar(i) == 0)
			{
				notUseChars[i].SetActive(false);
			}else
			{
				notUseChars[i].SetActive(true);
				GameObject faceObj = notUseChars[i].transform.Find("SPFace").gameObject;
				UISprite faceSprite = faceObj.GetComponent<UISprite>();
				faceSprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(ckTableInfo.BanChar(i), false);
			}
		}

		UIGrid grid = this.nodes["GOFaceIconGrid"].GameObject.GetComponent<UIGrid>();
		if (grid)
		{
			grid.Reposition();
		}
	}

	//시작버튼
	public void SetStartBtn()
	{ 
		// The guide text is updated first; the start button is then enabled only when
		// SetMessageAlarm reports at least one joined character.
		SetPartyMessageAlarm();
		bool startBtnActive = SetMessageAlarm();

		if (!startBtnActive)
		{
			this.nodes["SPBattleBtnDeactivate"].GameObject.SetActive(true);
			this.nodes["GOCKBattleBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			return;
		}

		this.nodes["SPBattleBtnDeactivate"].GameObject.SetActive(false);
		this.nodes["GOCKBattleBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GOCKBattleBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClckStartBtn);
	}

	//한명도 선택이 안됐을때 
	private bool SetMessageAlarm()
	{
		// The message shows only when joins exists and is empty; a null joins counts as ready.
		this.nodes["GOmessageGrp"].GameObject.SetActive(false);
		if (Data.User.KingdomInfo.joins != null && Data.User.KingdomInfo.joins.Count <= 0)
		{
			this.nodes["GOmessageGrp"].GameObject.SetActive(true);
			this.nodes["LBMessage"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_39");
			return false;
		}

		return true;
	}

	private void SetPartyMessageAlarm()
	{
		int used = Data.User.CharacterInven.Count;
		int banned = 0;
		for (int i = 0; i < ckTableInfo.BanCharLength; i++)
		{
			if (ckTableInfo.BanChar(i) != 0)
			{
				banned++;
			}
		}
		int limitTotalChars = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Char_Slot_Kingdom"].Value;
		int selectedChars = (Data.User.KingdomInfo.joins != null) ? Data.User.KingdomInfo.joins.Count : 0;
		// Example: 20 owned, 2 nonzero ban columns and 3 selected gives 15 available. The guide is
		// shown when that is above 0, unless the selection already equals the Char_Slot_Kingdom
		// limit.
		int availableChars = used - banned - selectedChars;

		if (limitTotalChars == selectedChars)
			uiSetBossInfo[(int)difficulty].SetGuideText(false);
		else
			uiSetBossInfo[(int)difficulty].SetGuideText(availableChars > 0);
	}

	public override void UpdateAsset(ASSET type)
	{
		base.UpdateAsset(type);
		// A diamond change can flip affordability, so the reset button and the balance label are
		// refreshed.
		if (type == ASSET.DIAMOND)
		{
			SetSlotBtn();
			ResetDiaCost();
		}
	}

	//보유 다이아를 표시해보자
	private void ResetDiaCost()
	{
		// "n0" formats with group separators and no decimals, following the current culture.
		this.nodes["LBDia"].Label.text = Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
	}

	private void SetClickEvnet()
	{
		this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickCloseBtn);

		this.nodes["GORankingBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GORankingBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickRankBtn);

		this.nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickInfoBtn);

		this.nodes["GOPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GOPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick, this.OnClickDiaPlusBtn);

		this.nodes["GOPartyEditBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GOPartyEditBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickPartyBtn);

		this.nodes["GOCharIcon"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GOCharIcon"].GameObject.GetComponent<UIButton>().onClick, this.OnClickCharacter);
	}

	/// <summary>
	/// On success the returned rewards replace the current ones and the remaining currency is
	/// applied before the reels spin. The connecting panel stays open until FinishSlotAni closes
	/// it. On failure it is closed here and an error popup is shown.
	/// </summary>
	private void ReqKingdomReset(bool isWachingVideo = false)
	{
		var req = new App.Net.KingdomReset.Req();
		req.useAds = isWachingVideo;
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		Singleton<App.Net.ApiTrans>.Inst.Push(req, (result, reply, reqBase) =>
		{
			if (result == "success")
			{
				var ack = NJson.Decode<App.Net.KingdomReset.Ack>(reply);
				Data.User.KingdomInfo.rewards = ack.next;
				if (ack.remain != null)
				{
					// ack.remain.idx is cast to ASSET, so the server's index chooses which asset
					// gets the new value.
					Data.User.Assets[(ASSET)ack.remain.idx].SetCost(ack.remain.value);
					if ( ack.remain != null ){
						FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency( ack.remain, "KingdomReset" );
					}
				}
				// Starting at 1 makes the last reel close the spin. With 3 rewards, the first two
				// finish callbacks raise the count to 3, and the third reaches FinishSlotAni's
				// else branch.
				AniFinishCount = 1;
				PlaySlot();
				if (GameOption.EffectSound)
				{
					// The slot sound on the reel grid plays during the spin and is stopped in
					// FinishSlotAni.
					AudioSource aud = this.nodes["GOSlotGrid"].GameObject.GetComponent<AudioSource>();
					aud.Play();
				}
				ResetDiaCost();
				SetSlotBtn();
			}
			else
			{
				var conector = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
				conector.GetComponent<SubBasePanel>().EndPanel();

				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
				{
					Global.Manager.UI.Util.UIText("UI_ETC_140"),
					Global.Manager.UI.Util.UIText(result)
				});
			}
		});
	}

	private void ReqKingdomResetByWatchingVideo()
	{
		ReqKingdomReset( true );
	}

	public void OnClickCloseBtn()
	{
		CloseEvent();
		EndPanel();
	}

	private void OnClickDiaPlusBtn()
	{
		Global.Manager.UI.Panel.CloseAllSubPanel();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, new object[] { 2 });
	}

	private void OnClickRewardResetBtn()
	{
		ReqKingdomReset();
	}

	private void OnClickSuttonShowAds()
	{
		ShowAds(ReqKingdomResetByWatchingVideo);
	}

	private void OnClickRankBtn()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RANK_PANEL, new object[] { 3 });
	}

	private void OnClickInfoBtn()
	{
		// The help page index depends on difficulty: 33 for Bug, 32 otherwise.
		int index = (difficulty == CapsuleKingdomDifficulty.Bug) ? 33 : 32;
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.COMMON_HELP_PANEL, index);
	}

	private void OnClickPartyBtn()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CK_PARTY_PANEL);
	}

	private void OnClickCharacter()
	{
		// Clicking the character restarts the countdown and shows the next bubble right away.
		bubbleChangedeltaTime = bubbleChangeTime;
		SetCharaterBubble();
	}

	private void OnClckStartBtn()
	{
		// An empty joins list does nothing even if this handler is reached.
		if( Data.User.KingdomInfo.joins != null && Data.User.KingdomInfo.joins.Count <= 0 )
		{
			return;
		}

		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CK_REWARD_CONFIRM_PANEL);
	}

	//애니메이션 끝나면 연출
	private void FinishSlotAni()
	{
		// Each finish callback below the reward count only increments; the one after that stops
		// the sound and closes the connecting panel.
		if (AniFinishCount < Data.User.KingdomInfo.rewards.Count)
		{
			AniFinishCount++;
		}else
		{
			if (GameOption.EffectSound)
			{
				AudioSource aud = this.nodes["GOSlotGrid"].GameObject.GetComponent<AudioSource>();
				aud.Stop();
			}
			var conector = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
			conector.GetComponent<SubBasePanel>().EndPanel();
		}
	}

	//캐릭터 말풍선
	private void SetCharaterBubble()
	{
		//Difficulty
		if ((int)difficulty == 0)
		{
			// The index wraps before it is read and advances after, so the texts cycle 0, 1, 2, 0
			// for either three-item list.
			if (nowCharBubble >= charBubble.Count)
			{
				nowCharBubble = 0;
			}
			this.nodes["LBCharBubble"].Label.text = Global.Manager.UI.Util.UIText(charBubble[nowCharBubble]);
		}	
		else
		{
			if (nowCharBubble >= charBubble2.Count)
			{
				nowCharBubble = 0;
			}
			this.nodes["LBCharBubble"].Label.text = Global.Manager.UI.Util.UIText(charBubble2[nowCharBubble]);
		}
		nowCharBubble++;
	}



	private void Update()
	{
		// The countdown drops by each frame's time; at or below 0 it resets and the bubble
		// advances, so the first automatic change comes bubbleChangeTime seconds after Init.
		if (bubbleChangedeltaTime <= 0)
		{
			bubbleChangedeltaTime = bubbleChangeTime;
			SetCharaterBubble();
		}
		else
		{
			bubbleChangedeltaTime -= Time.deltaTime;
		}
	}

	private void SetScreenResolution()
	{
		// On iPhone X the left and right anchors are pushed inward by the same offset.
		if(Global.IsIPhoneX()){
			var widget = leftAnchorPivotObject.GetComponent<UIWidget>();
			widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
			widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset*-1);
		}
	}

	/// <summary>
	/// Stops all reels and hides the panel; it runs from the close button and from the onFinshed
	/// delegate set in Init.
	/// </summary>
	private void CloseEvent()
	{
		ClearSlot();
		this.transform.gameObject.SetActive(false);
	}

	/// <summary>
	/// Action to run after a successful ad, held between ShowAds and GetAdsReward.
	/// </summary>
	private System.Action callbackWatchingVideo = null;
	
	/// <summary>
	/// While true, further ShowAds calls are ignored; GetAdsReward clears it on every result.
	/// </summary>
	bool isReqAds = false;
	public void ShowAds(System.Action callback = null)
	{
		if (isReqAds == true)
		{
			return;
		}
		isReqAds = true;
		
		callbackWatchingVideo = callback;
		Global.Manager.UI.Panel.ShowConnectingPanel();
		ShowAdsMobileDevice();	
	}
	
	private void ShowAdsMobileDevice()
	{
		// GetAdsReward is passed as the completion handler; battle audio is muted during the ad if
		// background music is on, and restored there.
		Global.Platform.Ads.Show( GetAdsReward, "rewardedVideo", "iron" );

		// 배경음 임시로 꺼줌
		if (GameOption.Bgm)
		{
			Global.Manager.Battle.Now.Audio.volume = 0f;
		}
	}
	
	//유니티 에디터 테스트용.
	private void ShowAdsUnityEditor()
	{
		// Reports success directly without showing an ad.
		GetAdsReward(App.Enum.ADS_RESULT.SUCCESS);
	}
	
	/// <summary>
	/// Restores the volume and closes the connecting panel, then runs the stored callback only on
	/// SUCCESS. FAILED and SKIPPED open their notice panels. The callback and request flag are
	/// cleared whatever the result, so another ad can be requested.
	/// </summary>
	private void GetAdsReward(App.Enum.ADS_RESULT result)
	{
		if (GameOption.Bgm)
		{
			Global.Manager.Battle.Now.Audio.volume = 1f;
		}

		Global.Manager.UI.Panel.EndConnectingPanel();
		
		if (result == App.Enum.ADS_RESULT.FAILED)
		{
			//대기중인 광고가 없음.
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.AD_FREE_PANEL);  
		}else if(result == App.Enum.ADS_RESULT.SKIPPED)
		{
			//광고 시청을 마치기 전에 미리 창을 닫았음.
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_306")});
		} else if( result == App.Enum.ADS_RESULT.SUCCESS )
		{
			if( callbackWatchingVideo != null )
			{
				callbackWatchingVideo();
			}
		}

		callbackWatchingVideo = null;
		isReqAds = false;
	}
}
