using System.Collections.Generic;
using App.Net;
using Xunit;

namespace Game.Tests
{
	public class GuildJoinsTests
	{
		static Guild.Join Member(string uuid, int maxLv)
		{
			var join = new Guild.Join();
			join.uuid = uuid;
			join.maxLv = maxLv;
			return join;
		}

		[Fact]
		public void SortByLvRanksMembersAndTakesTheirCandy()
		{
			var guild = new Guild();
			guild.joins = new Guild.Joins { Member("c", 80), Member("a", 90), Member("b", 90) };
			var candy = new StringMap<int>();
			candy["1"] = 7;
			guild.candyMap = new Dictionary<string, StringMap<int>> { { "c", candy } };
			guild.accumMap = new Dictionary<string, StringMap<int>>();

			guild.joins.SortByLv(guild);

			Assert.Equal(new[] { 90, 90, 80 }, guild.joins.ConvertAll(j => j.maxLv));
			// Equal levels share a rank and the next one skips ahead: 90, 90, 80 gives 1, 1, 3.
			Assert.Equal(new[] { 1, 1, 3 }, guild.joins.ConvertAll(j => j.rank));
			// Candy goes with member "c", who sorts last, and the same map instance is kept.
			Assert.Same(candy, guild.joins[2].candy);
		}
	}
}
