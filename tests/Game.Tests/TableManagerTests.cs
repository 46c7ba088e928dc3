using System.Collections.Generic;
using System.Linq;
using Google.FlatBuffers;
using TBL.Data;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class TableManagerTests
	{
		[Fact]
		public void InitReadsPackedRowsAndAccountLvFillsTheGaps()
		{
			var b = new FlatBufferBuilder(256);
			var rows = new[]
			{
				CAccountLv.CreateCAccountLv(b, AccountLevel: 1, ArmsboxLv: 10, Use: 1, IconNameOffset: b.CreateString("Lv01")),
				CAccountLv.CreateCAccountLv(b, AccountLevel: 4, ArmsboxLv: 40, Use: 1),
				CAccountLv.CreateCAccountLv(b, AccountLevel: 7, ArmsboxLv: 70, Use: 1),
				CAccountLv.CreateCAccountLv(b, AccountLevel: 8, ArmsboxLv: 80, Use: 0),
			};
			byte[] accountLv = Tables.Finish(b, AccountLv.CreateAccountLv(b, AccountLv.CreateRowsVector(b, rows)).Value);
			var manager = new Table.Manager();

			Tables.Load(manager, new Dictionary<string, byte[]> { { "AccountLv", accountLv } });

			// The reader keeps all four packed rows, including the unused level 8.
			Assert.Equal(4, manager.Reader.AccountLv.Count);
			// Only the level-1 row was packed with an icon name, so this checks that strings are
			// read.
			Assert.Equal("Lv01", manager.Reader.AccountLv[1].IconName);
			// Levels between used rows take the row below; the unused level 8 is left out.
			var map = manager.GenData.AccountLv;
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, new SortedSet<int>(map.Keys));
			// Level 2 or 3 takes level 1's 10, and 5 or 6 takes level 4's 40.
			Assert.Equal(new[] { 10, 10, 10, 40, 40, 40, 70 }, new[] { 1, 2, 3, 4, 5, 6, 7 }.Select(lv => map[lv].ArmsboxLv));
		}
	}
}
