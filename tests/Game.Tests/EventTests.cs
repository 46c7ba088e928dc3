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

		// Job 44: the attendance reset spins the reels for ContentPrice 7's diamonds (10, then 20);
		// the server counts the reset and the button shows the next cost.
		[Fact]
		public void AttendanceResetCostsDiamondsAndRaisesTheCost()
		{
			GameHost.Start();
			Global.Data.User.ScenarioReborn.count = 1;
			((AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL]).SetData();
			((System.Collections.IDictionary)Me().Account).Remove("attend");
			Me().SetAsset((int)ASSET.DIAMOND, 100);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("100");
			GameHost.Click("AssetPanel/Container/UtilGrp/EventBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("OneDayEventGrp/GORewardResetBtn/LBRewardResetCost") != null, 10), GameHost.Dump(null));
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
	}
}
