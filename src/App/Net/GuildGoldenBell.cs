/*
 * Rings the golden bell via _guild_golden_bell with an index and an asset value. The reply returns
 * the remaining assets, the bell state and a candy list.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class GuildGoldenBell
	{
		public class Req : ReqBase
		{
			public int idx;
			public int asset;
			public Req(int idx, int asset)
			{
				api = "_guild_golden_bell";
				this.idx = idx;
				this.asset = asset;
			}
		}

		public class Ack : AckBase
		{
			public Asset remain;
			public Guild.Bell bell;
			public List<Asset> candyList;
		}
	}
}
