/*
 * Runs a one-day attendance event panel: it wraps a UI GameObject, looks up its named child nodes
 * once, and fills them from the attend record passed to Init. SetData rebuilds the title, reward
 * list, three slot reels, the reset and claim buttons and the character bubble. It runs on Init
 * and again after a successful claim. The reset button sends a request, replaces the record and
 * spins the reels, and reel-finish callbacks are counted before the connecting panel closes.
 * Update must be called every frame for the speech bubble to hide on its timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class OneDayEventGrp {
	/// <summary>
	/// Keyed by child name; every lookup below indexes by a literal name, so a missing child throws
	/// KeyNotFoundException.
	/// </summary>
	private Dictionary<string, App.UI.UnityNode> nodes;
	private GameObject gameObject;
	private List<CKRewardItem> rewardItems;
	private List<SlotMachineItem> slots;
	private App.Net.EventJoin.Attend attendInfo;
	private List<TBL.Data.CCapsuleAttend> attendRewards;
	/// <summary>
	/// Counts reel-finish callbacks during a reset spin; only the reset handler sets it, and
	/// FinishSlotAni reads it.
	/// </summary>
	private int AniFinishCount;
	[Range(0.0f, 1.0f)]
	public float volume = 1.0f;
	[Range(0f, 2f)]
	public float pitch = 1.0f;
	/// <summary>
	/// One spin count per reel index, copied into each reel when it is created; a reel past the
	/// array's end keeps its own value.
	/// </summary>
	public int[] slotPlayCount	= { 5, 6, 7	};
	/// <summary>
	/// Localization keys shown in turn by SetCharaterBubble.
	/// </summary>
	private List<string> charBubble = new List<string>() {"UI_Event_20", "UI_Event_21", "UI_Event_22"};
	private int nowCharBubble;
	public float bubbleChangeTime = 5f;
	/// <summary>
	/// Seconds left before Update hides the bubble; it is refilled to bubbleChangeTime on each hide
	/// and on each character click.
	/// </summary>
	private float bubbleChangedeltaTime;
	private bool isBubbleVisible = true;

	public OneDayEventGrp(GameObject gameObject) {
		this.gameObject = gameObject;
		nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
		// Only the info and character buttons are bound here; the reset and claim buttons depend
		// on the attend record, so SetData binds them.
		SetClickEvent();
	}

	public void Init(App.Net.EventJoin.Attend attendInfo) {
		this.attendInfo = attendInfo;
		SetData();
	}

	private void SetData() {
		// Cached so FinishSlotAni knows how many finish callbacks to wait for.
		attendRewards = Core.Utils.Singleton<Table.Manager>.Inst.GenData.AttendEvent.GetList(attendInfo.group, attendInfo.dayNum);
		SetTitle();
		SetRewardInfo(attendInfo.group, attendInfo.dayNum);
		SetSlot();
		SetSlotBtn();
		SetGetBtn();
		SetCharaterBubble();
	}

	public void SetActive(bool isActive) {
		gameObject.SetActive(isActive);
	}

	private void SetTitle() {
		nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText(EventUtil.GetCapsuleAttendInfoByRewardGroupID(attendInfo.group).capsuleAttendTitleLocalizeKey);
	}

	private void SetRewardInfo(int rewardGroup, int rewardDay) {
		if (rewardItems == null) {
			rewardItems = new List<CKRewardItem>();
		}

		// Reward items are pooled: all are hidden first, then reused by index, and new ones are
		// created only when the pool is short. With four pooled items and two rewards, items 0 and
		// 1 are shown and 2 and 3 stay hidden.
		for (int i = 0; i < rewardItems.Count; i++) {
			rewardItems[i].SetActive(false);
		}

		List<TBL.Data.CCapsuleAttend> rewards = Core.Utils.Singleton<Table.Manager>.Inst.GenData.AttendEvent.GetList(rewardGroup, rewardDay);
		for (int i = 0; i < rewards.Count; i++) {
			if (rewardItems.Count <= i) {
				GameObject rewardObject = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKRewardItem", true);
				Global.Manager.UI.Util.SetChild(nodes["GORewardGrid"].GameObject, rewardObject, -1);
				CKRewardItem rewardItem = new CKRewardItem(rewardObject, true);
				rewardItems.Add(rewardItem);
			}

			rewardItems[i].SetActive(true);
			rewardItems[i].Init(rewards[i].EventType, rewards[i].RewardCount, rewards[i].ClassType);
		}

		// The grid layout is redone after children were shown, hidden or added.
		UIGrid grid = nodes["GORewardGrid"].GameObject.GetComponent<UIGrid>();
		if (grid) {
			grid.Reposition();
		}
	}

	private void SetSlot() {
		// Reels are created once; later calls only reset their numbers.
		if (slots == null) {
			slots = new List<SlotMachineItem>();

			for (int i = 0; i < 3; i++) {
				GameObject slotObject = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/CKSlotItem", true);
				Global.Manager.UI.Util.SetChild(nodes["GOSlotGrid"].GameObject, slotObject, -1);
				SlotMachineItem slotItem = slotObject.GetComponent<SlotMachineItem>();
				slotItem.Init();
				if (slotPlayCount.Length > i) {
					slotItem.slotPlayCount = slotPlayCount[i];
				}
				// Every reel reports its finished animation to FinishSlotAni.
				slotItem.AniFinish = new SlotMachineItem.SlotAniFinish(FinishSlotAni);
				slots.Add(slotItem);
			}
		}

		UIGrid grid = nodes["GOSlotGrid"].GameObject.GetComponent<UIGrid>();
		if (grid) {
			grid.Reposition();
		}

		// Each reel is reset to 1 first, so reels with no reward entry show 1.
		for (int i = 0; i < slots.Count; i++) {
			slots[i].SetSlotNum(1);
		}

		for (int i = 0; i < attendInfo.rewards.Count; i++) {
			slots[i].SetSlotNum(attendInfo.rewards[i]);
		}
	}

	private void FinishSlotAni() {
		// Example: a reset sets the count to 1, and with three rewards the callbacks raise it to 2
		// and then 3. The third call fails the test and closes the connecting panel.
		if (AniFinishCount < attendRewards.Count) {
			AniFinishCount++;
			return;
		}

		if (GameOption.EffectSound) {
			AudioSource slotPlayer = nodes["GOSlotGrid"].GameObject.GetComponent<AudioSource>();
			slotPlayer.Stop();
		}
		// Ends the connecting panel that OnClickRewardResetBtn left open while the reels spin.
		GameObject connectingPanel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
		connectingPanel.GetComponent<SubBasePanel>().EndPanel();
	}

	private void PlaySlot() {
		for (int i = 0; i < attendInfo.rewards.Count; i++) {
			// The stop position comes from the new server record before the spin starts, so the
			// reels land on the server's values.
			slots[i].stopPos = attendInfo.rewards[i];
			slots[i].PlaySlot();
		}
	}

	private void ClearSlot() {
		if (slots == null) {
			return;
		}

		for (int i = 0; i < slots.Count; i++) {
			slots[i].StopSlot();
		}
	}

	private void SetSlotBtn() {
		TBL.Data.CContentPrice contentPrice = EventUtil.GetCapsuleAttendInfoByRewardGroupID(attendInfo.group).contentPriceTable;
		int resetPrice = contentPrice.Price;
		int priceInc = contentPrice.PriceInc;

		// The price grows by PriceInc per reset and is capped at PriceMax. With Price 10, PriceInc
		// 5 and three resets it is 25, and with PriceMax 20 it becomes 20.
		int price = resetPrice + (priceInc * attendInfo.reset);
		
		if (price > contentPrice.PriceMax) {
			price = contentPrice.PriceMax;
		}

		nodes["LBRewardResetCost"].Label.text = price.ToString();

		// Reset is offered only while the reward is unclaimed and the diamonds cover the price;
		// otherwise the cover is shown and the listeners are removed. The list is cleared before
		// Add because this method runs again after every reset and refresh.
		if (attendInfo.isReward == 0) {
			if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < price) {
				nodes["LBRewardResetCover"].GameObject.SetActive(true);
				nodes["GORewardResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			}
			else {
				nodes["LBRewardResetCover"].GameObject.SetActive(false);
				nodes["GORewardResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(nodes["GORewardResetBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickRewardResetBtn);
			}
		}
		else {
			nodes["LBRewardResetCover"].GameObject.SetActive(true);
			nodes["GORewardResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		}
	}

	private void SetGetBtn() {
		// Claiming is bound only while isReward is 0, and it is cleared first so repeated SetData
		// calls don't stack handlers.
		if (attendInfo.isReward == 0) {
			nodes["GORewardGetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add(nodes["GORewardGetBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickRewardGet);
			nodes["SPGetBtnCover"].GameObject.SetActive(false);
		}
		else {
			nodes["GORewardGetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			nodes["SPGetBtnCover"].GameObject.SetActive(true);
		}
	}

	private void SetClickEvent() {
		nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickInfoBtn);
		nodes["GOCharIcon"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOCharIcon"].GameObject.GetComponent<UIButton>().onClick, OnClickCharacter);
	}

	private void OnClickRewardResetBtn() {
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);

		App.Net.AttendReset.Req req = new App.Net.AttendReset.Req();
		// On success the asset balance and attend record are replaced and the reels spin. The
		// connecting panel stays open until FinishSlotAni ends it, and only the reset button is
		// refreshed, not the whole panel. On failure the panel is closed and the localized result
		// is shown in a popup.
		Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(req, (result, reply, reqBase) => {
			if (result == "success") {
				App.Net.AttendReset.Ack ack = Core.Utils.NJson.Decode<App.Net.AttendReset.Ack>(reply);
				Global.Data.User.Assets[(App.Enum.ASSET)ack.remain.idx].SetCost(ack.remain.value);
				attendInfo = ack.attend;
				AniFinishCount = 1; //Capsule 카운트 1 추가. (슬롯 횟수와 Capsule 갯수 맞추기)
				PlaySlot();
				if (GameOption.EffectSound) {
					AudioSource slotPlayer = nodes["GOSlotGrid"].GameObject.GetComponent<AudioSource>();
					slotPlayer.Play();
				}
				SetSlotBtn();
			}
			else {
				GameObject connectingPanel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
				connectingPanel.GetComponent<SubBasePanel>().EndPanel();
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
			}
		});
	}

	private void OnClickRewardGet() {
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);

		App.Net.AttendJoin.Req req = new App.Net.AttendJoin.Req();
		Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(req, (result, reply, reqBase) => {
			// The connecting panel is closed before the result is checked, so it closes on both
			// success and failure.
			GameObject connectingPanel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
			connectingPanel.GetComponent<SubBasePanel>().EndPanel();
			if (result == "success") {
				App.Net.AttendJoin.Ack ack = Core.Utils.NJson.Decode<App.Net.AttendJoin.Ack>(reply);
				if (ack.rewards != null) {
					Global.Box.Arms.ApplyRewardList(ack.rewards);
				}

				List<App.Net.RewardList> rewardList = new List<App.Net.RewardList>();
				// The reward panel takes a list, so the single reply is wrapped.
				rewardList.Add(ack.rewards);
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.REWARD_INFO_PANEL, 0, rewardList);

				// The claimed flag is set locally rather than reloaded; the refresh that follows
				// then disables both the reset and claim buttons.
				attendInfo.isReward = 1;
				RefreshGrp();
				SetAttendEventNotify(attendInfo.isReward == 1);
			}
			else {
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
			}
		});
	}

	public void SetAttendEventNotify(bool isReward) {
		if (isReward) {
			// Stores the current local time in ticks under a key tied to the user's uid, then
			// raises the event notification in every case.
			string dateTag = Global.Utils.ToLocalTime().Ticks.ToString();
			PlayerPrefs.SetString("AttendEventTTL" + Global.Data.User.Uid, dateTag);
		}
		Global.Manager.UI.Panel.NotifyUI(App.Enum.UI_NOTIFY.EVENT);
	}

	private void OnClickInfoBtn() {
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.EVENT_ONEDAY_INFO_PANEL, attendInfo);
	}

	private void RefreshGrp() {
		SetData();
	}

	private void CloseEvent() {
		// Does nothing when the reels were never built.
		ClearSlot();
	}

	private void OnClickCharacter() {
		// The timer is refilled so the new bubble stays up for a full bubbleChangeTime.
		bubbleChangedeltaTime = bubbleChangeTime;
		SetCharaterBubble();
	}

	private void SetCharaterBubble() {
		nodes["GOBubbleGrp"].GameObject.SetActive(true);
		isBubbleVisible = true;

		// The index wraps, so the keys cycle in list order and repeat from the first.
		if (nowCharBubble >= charBubble.Count) {
			nowCharBubble = 0;
		}
		string key = charBubble[nowCharBubble];
		string bubble = Global.Manager.UI.Util.UIText(key);
		nodes["LBCharBubble"].Label.text = bubble;
		nowCharBubble++;
	}

	private void SetBubbleVisible() {
		nodes["GOBubbleGrp"].GameObject.SetActive(false);
	}

	public void Update() {
		if (nodes != null) {
			if (isBubbleVisible) {
				// When the countdown reaches zero the bubble hides and the timer refills, and the
				// timer is not checked again until SetCharaterBubble shows it.
				if (bubbleChangedeltaTime <= 0.0f) {
					bubbleChangedeltaTime = bubbleChangeTime;
					SetBubbleVisible();
					isBubbleVisible = false;
				}
				else {
					bubbleChangedeltaTime -= Time.deltaTime;
				}
			}
		}
	}
}
