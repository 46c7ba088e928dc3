// Stand-in for the game server (online service): the event apis of job 44 beyond the attendance
// take (ApiMeta.cs): the attendance reset, the welcome / returning user reward.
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
			handlers["_get_reward_for_account_state"] = GetRewardForAccountState;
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

		/// <summary>
		/// Account.accountStateRewarded false (set when the account becomes a new or returning user)
		/// means the AccountReward rows of its accountState wait; they are given once.
		/// </summary>
		void GetRewardForAccountState(Call c)
		{
			Player p = c.Player;
			if (AccountStateRewarded(p))
				throw new ApiError("__already_rewarded");
			JsonData rows = tables.Rows("AccountReward");
			JsonData items = J.Arr();
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Int(rows[i], "ConditionUserType") == J.Int(p.Account, "accountState"))
					items.Add(RewardItem(J.Int(rows[i], "EventType"), J.Int(rows[i], "ClassType"), J.Int(rows[i], "RewardCount")));
			}
			p.Account["accountStateRewarded"] = true;
			c.Set("rewards", Grant(p, items));
		}

		static bool AccountStateRewarded(Player p)
		{
			return !J.Has(p.Account, "accountStateRewarded") || (bool)p.Account["accountStateRewarded"];
		}
	}
}
