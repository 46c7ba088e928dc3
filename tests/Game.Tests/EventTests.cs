using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The event panel's parts of job 44 beyond the attendance take (MetaTests).</summary>
	[Collection("Game")]
	public class EventTests
	{
		static GameServer.Player Me()
		{
			return GameHost.Server.Store.Find(Global.Info.UserKey);
		}

		/// <summary>The event button shows from the first rebirth: the top bar redrawn after one.</summary>
		static void OpenEvents()
		{
			Global.Data.User.ScenarioReborn.count = 1;
			((AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL]).SetData();
			GameHost.Click("AssetPanel/Container/UtilGrp/EventBtnGrp");
		}

		// Job 44: the attendance reset spins the reels for ContentPrice 7's diamonds (10, then 20);
		// the server counts the reset and the button shows the next cost.
		[Fact]
		public void AttendanceResetCostsDiamondsAndRaisesTheCost()
		{
			GameHost.Start();
			((System.Collections.IDictionary)Me().Account).Remove("attend");
			Me().SetAsset((int)ASSET.DIAMOND, 100);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("100");
			OpenEvents();
			Assert.True(GameHost.RunUntil(() => J.Has(Me().Account, "attend") && GameHost.Find("OneDayEventGrp/GORewardResetBtn/LBRewardResetCost") != null, 10), GameHost.Dump(null));
			GameHost.Wait(1);
			Assert.Equal("10", GameHost.Find("OneDayEventGrp/GORewardResetBtn/LBRewardResetCost").GetComponent<UILabel>().text);

			GameHost.Click("OneDayEventGrp/GORewardResetBtn");
			Assert.True(GameHost.RunUntil(() => J.Int(Me().Account["attend"], "reset") == 1, 10), GameHost.Dump(null));
			GameHost.Wait(3);
			Assert.Equal(new System.Numerics.BigInteger(90), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("90", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.Equal(3, Me().Account["attend"]["rewards"].Count);
			Assert.Equal("20", GameHost.Find("OneDayEventGrp/GORewardResetBtn/LBRewardResetCost").GetComponent<UILabel>().text);
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.SMALL_CONNECTING_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}

		// Job 44: a new user's welcome reward (AccountReward rows of NEW_USER: 100 diamonds) opens
		// first in the event panel, is taken once, and its tab goes away.
		[Fact]
		public void WelcomeRewardIsTakenOnce()
		{
			GameHost.Start();
			Me().Account["accountState"] = (int)ACCOUNT_STATE.NEW_USER;
			Me().Account["accountStateRewarded"] = false;
			Me().SetAsset((int)ASSET.DIAMOND, 0);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("0");
			OpenEvents();
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnUserRewardGrp/LBEventTitle") != null, 10), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_Event_45"), GameHost.Find("ReturnUserRewardGrp/LBEventTitle").GetComponent<UILabel>().text);

			GameHost.Click("ReturnUserRewardGrp/GORewardGetBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(new System.Numerics.BigInteger(100), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("100", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.True((bool)Me().Account["accountStateRewarded"]);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnUserRewardGrp/LBEventTitle") == null, 10), GameHost.Dump(null));

			Me().Account["accountState"] = (int)ACCOUNT_STATE.NORMAL;
			Global.Data.User.SetAccountState(ACCOUNT_STATE.NORMAL);
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.REWARD_INFO_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.EVENT_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}

		// Job 44: start-dash: the first step of the scenario world (StartDash 1, stage 1) reached and
		// a rebirth past its snapshot is claimed from its reward panel: box 601 gives 50 diamonds,
		// the server's step moves on and the row shows complete.
		[Fact]
		public void StartDashStepIsClaimedOnce()
		{
			GameHost.Start();
			((System.Collections.IDictionary)Me().Map("startDash")).Remove("0");
			Global.Data.User.StartDash.Remove("0");
			Me().Account["accountState"] = (int)ACCOUNT_STATE.NORMAL;
			Me().SetAsset((int)ASSET.DIAMOND, 0);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("0");
			Global.Manager.UI.Util.UID_SaveData("startDash_reborn_cnt_1", 0);
			Global.Data.User.ScenarioReborn.count = 1;
			((AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL]).SetData();
			GameHost.Click("AssetPanel/Container/UtilGrp/StartDashBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("StartDashPanel/MainPanel/Scroll/Grid/StartDashItem(Clone)/ButtonReward/Noti") != null, 10), GameHost.Dump(null));
			GameHost.Wait(1);

			GameHost.Click("StartDashPanel/MainPanel/Scroll/Grid/StartDashItem(Clone)/ButtonReward");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("StartDashRewardPanel/MainPanel/GORewardBtn") != null, 10), GameHost.Dump(null));
			GameHost.Click("StartDashRewardPanel/MainPanel/GORewardBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(1, J.Int(Me().Map("startDash")["0"], "step"));
			Assert.Equal(new System.Numerics.BigInteger(50), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("50", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.NotNull(GameHost.Find("StartDashPanel/MainPanel/Scroll/Grid/StartDashItem(Clone)/Complete"));

			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.REWARD_INFO_PANEL)?.EndPanel();
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.STARTDASH_PANEL)?.EndPanel();
			GameHost.Wait(1);
		}
	}
}
