/*
 * Drives the event panels (attendance, welcome reward, start-dash, payment event, alphabet
 * collection) through the running client against the in-process server. Each test calls
 * GameHost.Start, then writes the needed state into both the server account and the client's copy
 * in Global.Data, because the client shows its own copy. It then opens the panel by clicks, waits
 * with RunUntil for server records or UI paths, and checks the server values and the labels. The
 * panels it opened are ended at the close, so the next test in the shared "Game" collection begins
 * on the main screen.
 */
using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The event panel's parts beyond the attendance take (MetaTests).</summary>
	[Collection("Game")]
	public class EventTests
	{
		/// <summary>
		/// The server-side account matching the device's user key, for seeding and reading what the
		/// server stores.
		/// </summary>
		static GameServer.Player Me()
		{
			return GameHost.Server.Store.Find(Global.Info.UserKey);
		}

		/// <summary>The event button shows from the first rebirth: the top bar redrawn after one.</summary>
		static void OpenEvents()
		{
			// Only the client's rebirth count is written; SetData then redraws the top bar, and
			// Click fails the test with a UI dump if the event button is still not active.
			Global.Data.User.ScenarioReborn.count = 1;
			((AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL]).SetData();
			GameHost.Click("AssetPanel/Container/UtilGrp/EventBtnGrp");
		}

		// The attendance reset spins the reels for ContentPrice 7's diamonds (10, then 20);
		// the server counts the reset and the button shows the next cost.
		[Fact]
		public void AttendanceResetCostsDiamondsAndRaisesTheCost()
		{
			// Brings the game up the first time; later calls restore the swapped globals and the
			// main screen.
			GameHost.Start();
			((System.Collections.IDictionary)Me().Account).Remove("attend");
			// The "attend" record was just removed, so the wait below sees it only once the
			// panel's request has rebuilt it on the server.
			Me().SetAsset((int)ASSET.DIAMOND, 100);
			// Both sides hold 100 so the balance after the reset is 100 - 10 = 90 on each.
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("100");
			OpenEvents();
			// Both conditions are needed: the record on the server and the cost label drawn. The
			// dump is the failure message.
			Assert.True(GameHost.RunUntil(() => J.Has(Me().Account, "attend") && GameHost.Find("OneDayEventGrp/GORewardResetBtn/LBRewardResetCost") != null, 10), GameHost.Dump(null));
			GameHost.Wait(1);
			// The first reset costs 10 diamonds.
			Assert.Equal("10", GameHost.Find("OneDayEventGrp/GORewardResetBtn/LBRewardResetCost").GetComponent<UILabel>().text);

			GameHost.Click("OneDayEventGrp/GORewardResetBtn");
			// The server's reset counter goes from none to 1 once the reset reply is handled.
			Assert.True(GameHost.RunUntil(() => J.Int(Me().Account["attend"], "reset") == 1, 10), GameHost.Dump(null));
			// Leaves game time for the reel spin to end before the balances and labels are read.
			GameHost.Wait(3);
			Assert.Equal(new System.Numerics.BigInteger(90), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("90", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			// The reset leaves three rewards in the attendance record.
			Assert.Equal(3, Me().Account["attend"]["rewards"].Count);
			// After one reset the button shows the second cost, 20.
			Assert.Equal("20", GameHost.Find("OneDayEventGrp/GORewardResetBtn/LBRewardResetCost").GetComponent<UILabel>().text);
			// The ?. lets cleanup pass when a panel has already closed.
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.SMALL_CONNECTING_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}

		// A new user's welcome reward (AccountReward rows of NEW_USER: 100 diamonds) opens
		// first in the event panel, is taken once, and its tab goes away.
		[Fact]
		public void WelcomeRewardIsTakenOnce()
		{
			GameHost.Start();
			// The server marks the account as a new user whose welcome reward is not yet taken.
			Me().Account["accountState"] = (int)ACCOUNT_STATE.NEW_USER;
			Me().Account["accountStateRewarded"] = false;
			Me().SetAsset((int)ASSET.DIAMOND, 0);
			// Zero on both sides, so the 100-diamond reward reads as exactly 100.
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("0");
			OpenEvents();
			// The welcome reward is shown in the ReturnUserRewardGrp, titled with UI_Event_45.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnUserRewardGrp/LBEventTitle") != null, 10), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_Event_45"), GameHost.Find("ReturnUserRewardGrp/LBEventTitle").GetComponent<UILabel>().text);

			GameHost.Click("ReturnUserRewardGrp/GORewardGetBtn");
			// The reward panel opening marks that the claim reply has arrived.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(new System.Numerics.BigInteger(100), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("100", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.True((bool)Me().Account["accountStateRewarded"]);
			// Once rewarded, the welcome tab disappears from the event panel.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnUserRewardGrp/LBEventTitle") == null, 10), GameHost.Dump(null));

			// The account goes back to NORMAL on both sides so later tests do not open as a new
			// user.
			Me().Account["accountState"] = (int)ACCOUNT_STATE.NORMAL;
			Global.Data.User.SetAccountState(ACCOUNT_STATE.NORMAL);
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.REWARD_INFO_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}

		// Start-dash: the first step of the scenario world (StartDash 1, stage 1) reached and
		// a rebirth past its snapshot is claimed from its reward panel: box 601 gives 50 diamonds,
		// the server's step moves on and the row shows complete.
		[Fact]
		public void StartDashStepIsClaimedOnce()
		{
			GameHost.Start();
			((System.Collections.IDictionary)Me().Map("startDash")).Remove("0");
			// Step record "0" is dropped on both sides so the first start-dash step is unclaimed.
			Global.Data.User.StartDash.Remove("0");
			Me().Account["accountState"] = (int)ACCOUNT_STATE.NORMAL;
			Me().SetAsset((int)ASSET.DIAMOND, 0);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("0");
			// The stored rebirth snapshot for step 1 is 0, and the count of 1 set next is past it,
			// so the step counts as reached.
			Global.Manager.UI.Util.UID_SaveData("startDash_reborn_cnt_1", 0);
			Global.Data.User.ScenarioReborn.count = 1;
			((AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL]).SetData();
			GameHost.Click("AssetPanel/Container/UtilGrp/StartDashBtnGrp");
			// The Noti badge on the row's reward button shows the step is claimable.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("StartDashPanel/MainPanel/Scroll/Grid/StartDashItem(Clone)/ButtonReward/Noti") != null, 10), GameHost.Dump(null));
			GameHost.Wait(1);

			GameHost.Click("StartDashPanel/MainPanel/Scroll/Grid/StartDashItem(Clone)/ButtonReward");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("StartDashRewardPanel/MainPanel/GORewardBtn") != null, 10), GameHost.Dump(null));
			GameHost.Click("StartDashRewardPanel/MainPanel/GORewardBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			// The server's step moves from 0 to 1 after the claim.
			Assert.Equal(1, J.Int(Me().Map("startDash")["0"], "step"));
			// 0 + 50 from box 601.
			Assert.Equal(new System.Numerics.BigInteger(50), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("50", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.NotNull(GameHost.Find("StartDashPanel/MainPanel/Scroll/Grid/StartDashItem(Clone)/Complete"));

			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.REWARD_INFO_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.STARTDASH_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}

		// The payment event the server runs (EventItem 1, weekend group: purchases worth 10,000
		// give 100 diamonds), joined and still running (join state 0), shows on its tab with the
		// purchases counted so far and its help; its row's info lists the reward.
		[Fact]
		public void PaymentEventShowsTheCountedPurchasesAndItsReward()
		{
			GameHost.Start();
			// Join record: event 1, 3000 counted so far, state 0 (still running).
			LitJson.JsonData join = J.Obj();
			join["idx"] = 1;
			join["value"] = 3000;
			join["state"] = 0;
			// eventJoin is replaced by an array holding only this record.
			Me().Account["eventJoin"] = J.Arr();
			Me().Account["eventJoin"].Add(join);
			OpenEvents();
			// The panel opens on the attendance tab; the payment tab is picked next.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("SmallConnectPanel") == null && GameHost.Find("OneDayEventGrp") != null, 10), GameHost.Dump(null));
			// The tab is picked by child index, so the grid's children must follow the order of
			// EventPanel.EventType.
			UICamera.Click(GameHost.Find("EventPanel/MainPanel/GOEventBtnGrid").transform.GetChild((int)EventPanel.EventType.WeekendsPaymentEvent).gameObject);
			const string row = "PaymentEventGrp/GORewardGrid/1/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(row + "LBPaymentCnt") != null, 10), GameHost.Dump(null));
			// Both numbers are formatted with "n0" as the panel formats them, so the check holds
			// under any culture (for example "3,000/10,000").
			Assert.Equal(3000.ToString("n0") + "/" + 10000.ToString("n0"), GameHost.Find(row + "LBPaymentCnt").GetComponent<UILabel>().text);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_Event_7"), GameHost.Find(row + "LBPaymentCheck").GetComponent<UILabel>().text);
			GameHost.Click("PaymentEventGrp/GOInfoBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PaymentInfoPanel/MainPanel/LBInfoContent") != null, 5), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_Event_9"), GameHost.Find("PaymentInfoPanel/MainPanel/LBInfoContent").GetComponent<UILabel>().text);
			GameHost.Click("PaymentInfoPanel/MainPanel/GOCloseBtn");

			GameHost.Click(row + "GOInfoBtnGrp");
			const string info = "EventRewardInfoPanel/MainPanel/GOInBoxInfo/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info + "1/Label") != null, 10), GameHost.Dump(null));
			// One reward row: the diamond name and its count, 100.
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_ETC_057") + " 100", GameHost.Find(info + "1/Label").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find(info + "2/Label"));

			// A box reward shows the box's picture on its box icon.
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_REWARD_INFO_PANEL).EndPanel();
			// A box reward is added only for the click and removed right after, so the panel must
			// read the reward list during the click.
			Global.Info.Events["1"].rewards.Add(new App.Net.RewardItem { type = (int)REWARD_TYPE.ARMS_BOX, value = 701, count = 1 });
			GameHost.Click(row + "GOInfoBtnGrp");
			// RemoveAt(1) relies on the event having exactly one reward (checked above); it puts
			// the shared event data back for later tests.
			Global.Info.Events["1"].rewards.RemoveAt(1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info + "2/BoxIcon") != null, 10), GameHost.Dump(null));
			// The icon must use the box's small sprite from the ArmsBoxDesc row 701.
			Assert.Equal(Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[701].SmallIconSprite, GameHost.Find(info + "2/BoxIcon").GetComponent<UISprite>().spriteName);

			((System.Collections.IDictionary)Me().Account).Remove("eventJoin");
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_REWARD_INFO_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}

		// The alphabet collection (AlphabetEvent 1: A, B, C) with every letter held opens
		// first, its info shows box 701's items; the claim trades one of each for the box (100
		// diamonds) on the box panel, and the letters count down until the button is covered.
		[Fact]
		public void AlphabetSetIsTradedForItsBox()
		{
			GameHost.Start();
			// Server alphabet record: letter counts A, B, C as a JSON string "[1,2,1]", no trades
			// yet, and an exit far ahead.
			LitJson.JsonData e = J.Obj();
			e["eventIndex"] = 1;
			e["count"] = "[1,2,1]";
			e["rewardCount"] = 0;
			e["exitDate"] = "2099-12-31 00:00:00";
			Me().Account["alphabetEvent"] = e;
			Me().SetAsset((int)ASSET.DIAMOND, 0);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("0");
			OpenEvents();
			const string btn = "CollectTypeEventGrp/BtnGrp/GORewardGetBtn";
			// With every letter held, the claim button shows FirstGrp and no cover.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("SmallConnectPanel") == null && GameHost.Find(btn + "/FirstGrp") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find(btn + "/CoverGrp"));
			GameHost.Click("CollectTypeEventGrp/BtnGrp/GOInfoBtnGrp");
			const string info = "CollectTypeEventInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info + "GOInBoxInfo/1/Label") != null, 5), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_APB_REWARD_1"), GameHost.Find(info + "LBTitle").GetComponent<UILabel>().text);
			// Box 701 holds 100 diamonds, shown as "x100".
			Assert.Equal("x100", GameHost.Find(info + "GOInBoxInfo/1/Label").GetComponent<UILabel>().text);
			// The item's icon is drawn from the box's atlas.
			Assert.Same(Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Shop Icon"), GameHost.Find(info + "GOInBoxInfo/1/Icon").GetComponent<UISprite>().atlas);
			GameHost.Click(info + "GOCloseBtn");

			// Claiming trades one of each letter for the box.
			GameHost.Click(btn);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BoxOpenPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(new System.Numerics.BigInteger(100), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("100", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			// Each count drops by one: [1,2,1] becomes [0,1,0].
			Assert.Equal("[0,1,0]", J.Str(Me().Account["alphabetEvent"]["count"]));
			// A and C are now at 0, so the claim button is covered.
			Assert.NotNull(GameHost.Find(btn + "/CoverGrp"));
			string counts = "";
			// Concatenates each letter's name and count label in grid order, e.g. "A" + "x0".
			foreach (UnityEngine.Transform letter in GameHost.Find("CollectTypeEventGrp/GOCollectType/GOItemGrid1").transform)
				counts += letter.Find("LBCollectType").GetComponent<UILabel>().text + letter.Find("LBCount").GetComponent<UILabel>().text;
			Assert.Equal("Ax0Bx1Cx0", counts);

			((System.Collections.IDictionary)Me().Account).Remove("alphabetEvent");
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.BOX_OPEN_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}

		// The attendance info (EVENT_ONEDAY_INFO_PANEL) lists the days of the group
		// (CapsuleAttend group 2: days 1 and 2) with their rewards; on day 2, day 1 shows as taken.
		[Fact]
		public void AttendanceInfoListsTheGroupsDaysWithTheTakenOnes()
		{
			GameHost.Start();
			// Attendance record: group 2, today is day 2, today not yet taken, no resets, no
			// rewards.
			LitJson.JsonData a = J.Obj();
			a["group"] = 2;
			a["dayNum"] = 2;
			a["isReward"] = 0;
			a["reset"] = 0;
			a["rewards"] = J.Arr();
			// Today as a day count (seconds divided by 86400), so day 2 falls on the current day.
			a["date"] = GameServer.Call.Now() / 86400;
			Me().Account["attend"] = a;
			OpenEvents();
			// Waits for the connecting panel to close and the info button to show.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("SmallConnectPanel") == null && GameHost.Find("OneDayEventGrp/GOInfoBtn") != null, 10), GameHost.Dump(null));
			GameHost.Click("OneDayEventGrp/GOInfoBtn");
			const string info = "OneDayInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info + "LBTitle") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_Event_11", GameHost.Find(info + "LBTitle").GetComponent<UILabel>().text);
			Assert.Equal("UI_Event_17", GameHost.Find(info + "LBInfoContent").GetComponent<UILabel>().text);
			string days = "";
			// Each active day row adds its day label, "+" if its taken mark shows or "-" if not,
			// its reward count, and a space.
			foreach (UnityEngine.Transform day in GameHost.Find(info + "ScrollView/GORewardGrid").transform)
				if (day.gameObject.activeSelf)
					days += day.Find("LBDay").GetComponent<UILabel>().text + (day.Find("GOCompleteGrp").gameObject.activeSelf ? "+" : "-") + day.Find("GORewardGrid").childCount + " ";
			string suffix = Global.Manager.UI.Util.UIText("UI_ETC_121");
			// Day 1 taken with one reward, day 2 open with one reward.
			Assert.Equal("1" + suffix + "+1 2" + suffix + "-1 ", days);
			GameHost.Click(info + "GOCloseBtn");
			// Closing must remove the info panel before the event panel is ended.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("OneDayInfoPanel") == null, 5), GameHost.Dump(null));
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}
	}
}
