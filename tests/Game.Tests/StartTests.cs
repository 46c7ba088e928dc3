using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class StartTests
	{
		// A new device from the Logo scene: tables from the CDN, device login, the new
		// account, the terms panel agreed by its two checks and confirm, the Scenario main screen.
		[Fact]
		public void NewDeviceAgreesToTheTermsAndReachesTheMainScreen()
		{
			GameHost.Start();

			// The device keeps the userKey of the account its login made, and the terms panel's
			// confirm told the server (the next login does not show the panel again).
			GameServer.Player account = GameHost.Account;
			Assert.NotNull(account);
			Assert.Equal(account.Uid, Global.Data.User.Uid);
			Assert.Equal(1, GameServer.J.Int(account.Account, "agreement"));

			// The main screen as it first showed: the new account's gold (10000) and diamonds
			// (1000), party level 1, stage 1, and the first hero's button.
			string screen = GameHost.StartScreen;
			Assert.Matches(new Regex("\n +AssetGrp\n +Gold \"10A\"\n +Cash \"1,000\"\n"), screen);
			Assert.Matches(new Regex("\n +LevelGrp\n +Label \"1\"\n"), screen);
			Assert.Matches(new Regex("\n +NormalStageSet\n +Stage \"1\"\n"), screen);
			Assert.Matches(new Regex("\n +FaceGrp\n +Icon \\[Char_001\\]\n"), screen);
			foreach (string panel in new[] { "RewardInventoryPanel", "WeaponSetSelecter" })
				Assert.Matches(new Regex("\n  " + panel + "\n"), screen);
		}
	}
}
