// Stand-in for the game server (online service): the event apis of job 44 beyond the attendance
// take (ApiMeta.cs): the attendance reset.
using System;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		static readonly Random attendRandom = new Random();

		void RegisterEvents()
		{
			handlers["_attend_reset"] = AttendReset;
		}

		/// <summary>
		/// Spins today's reels again for diamonds: the ContentPrice row of the group (9 new users,
		/// 10 returning users, 7 the rest) gives Price + PriceInc per earlier reset, at most
		/// PriceMax; only while today's reward is not taken. Each of the three reels stops on 1-5.
		/// </summary>
		void AttendReset(Call c)
		{
			Player p = c.Player;
			JsonData a = Attend(p);
			if (J.Int(a, "isReward") == 1)
				throw new ApiError("__attend_already");
			int group = J.Int(a, "group");
			int index = 7;
			if (group == J.Long(tables.Row("CONST", "Const", "NewUserRewardGroupId"), "Value"))
				index = 9;
			else if (group == J.Long(tables.Row("CONST", "Const", "ReturnUserRewardGroupId"), "Value"))
				index = 10;
			JsonData row = tables.Row("ContentPrice", "Index", index);
			int reset = J.Int(a, "reset");
			int price = Math.Min(J.Int(row, "Price") + J.Int(row, "PriceInc") * reset, J.Int(row, "PriceMax"));
			Spend(p, (int)ASSET.DIAMOND, price);
			JsonData reels = J.Arr();
			for (int i = 0; i < 3; i++)
				reels.Add(attendRandom.Next(1, 6));
			a["rewards"] = reels;
			a["reset"] = reset + 1;
			c.Set("attend", a);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, price));
		}
	}
}
