using Core.Utils;
using Xunit;
using BigInteger = Core.BigInt.BigInteger;

namespace Game.Tests
{
	[Collection("Game")]
	public class ScenarioTests
	{
		[Fact]
		public void RebornRewardGrowsWithTheStageReached()
		{
			// Constants (Tables.LoadGame): min stage 50; PAR1 + PAR2 * s^PAR3 up to PAR4 = 100, then
			// PAR1_1 + PAR2_1 * (s - PAR4_1)^PAR3_1 on the rest; plus s * PAR0; s = stage + 1.
			Tables.LoadGame();
			Global.Data.User.Init(NJson.Decode<App.Net.AccountGet.Ack>(UserTests.AccountGetReply).account);
			var scenario = new App.Game.Scenario();

			Assert.Equal(BigInteger.Zero, scenario.RebornReward(48, false, false));
			Assert.Equal(new BigInteger(10 + 50 * 50 + 50 * 2), scenario.RebornReward(49, false, false));
			Assert.Equal(new BigInteger((10 + 50 * 50 + 50 * 2) * 2), scenario.RebornReward(49, true, false));
			Assert.Equal(new BigInteger(10 + 100 * 100 + 5 + 3 * 50 + 150 * 2), scenario.RebornReward(149, false, false));
			// Without a stage: the best stage reached (NowMax 120 -> s 121).
			Assert.Equal(scenario.RebornReward(120, false, false), scenario.RebornReward(false));
		}
	}
}
