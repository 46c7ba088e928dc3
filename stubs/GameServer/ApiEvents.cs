// Stand-in for the game server (online service): the event apis beyond the attendance
// take (ApiMeta.cs): the attendance reset, the welcome / returning user reward, the start-dash step,
// the alphabet collection.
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
			handlers["_start_dash_set"] = StartDashSet;
			handlers["_alphabet_get_reward"] = AlphaBetGetReward;
		}

		/// <summary>
		/// Account.alphabetEvent (UserAlphabetEvent: eventIndex, count "[n,...]" per letter in the
		/// AlphabetEvent rows' order, rewardCount, exitDate): the collection the account takes part
		/// in, while its exitDate is ahead; else null.
		/// </summary>
		static JsonData AlphabetEvent(Player p)
		{
			if (!J.Has(p.Account, "alphabetEvent") || p.Account["alphabetEvent"] == null)
				return null;
			JsonData e = p.Account["alphabetEvent"];
			return DateTime.Parse(J.Str(e["exitDate"]), System.Globalization.CultureInfo.InvariantCulture) > DateTime.Now ? e : null;
		}

		/// <summary>
		/// A full set (every letter held) is traded in: one of each letter goes, and the box of the
		/// first letter's row (RewardBoxID[0] for the first set, [1] for later ones) is given.
		/// </summary>
		void AlphaBetGetReward(Call c)
		{
			Player p = c.Player;
			JsonData e = AlphabetEvent(p);
			if (e == null || J.Int(e, "eventIndex") != c.Int("eventId"))
				throw new ApiError("__not_event_time");
			JsonData rows = J.Arr();
			JsonData all = tables.Rows("AlphabetEvent");
			for (int i = 0; i < all.Count; i++)
			{
				if (J.Int(all[i], "EventIndex") == J.Int(e, "eventIndex"))
					rows.Add(all[i]);
			}
			string[] counts = J.Str(e["count"]).Trim('[', ']').Split(',');
			if (rows.Count == 0 || counts.Length < rows.Count)
				throw new ApiError("__not_enough_alphabet");
			for (int i = 0; i < rows.Count; i++)
			{
				int n = int.Parse(counts[i]);
				if (n <= 0)
					throw new ApiError("__not_enough_alphabet");
				counts[i] = (n - 1).ToString();
			}
			JsonData boxes = rows[0]["RewardBoxID"];
			int boxID = J.Int(boxes[Math.Min(J.Int(e, "rewardCount") == 0 ? 0 : 1, boxes.Count - 1)]);
			e["count"] = "[" + string.Join(",", counts) + "]";
			e["rewardCount"] = J.Int(e, "rewardCount") + 1;
			c.Set("alphabetEvent", e);
			c.Set("boxID", boxID);
			c.Set("rewardList", Grant(p, BoxItems(boxID)));
		}

		/// <summary>What a box gives: its ArmsBox rows, each its least count.</summary>
		JsonData BoxItems(int boxID)
		{
			JsonData items = J.Arr();
			JsonData boxes = tables.Rows("ArmsBox");
			for (int i = 0; i < boxes.Count; i++)
			{
				JsonData r = boxes[i];
				if (J.Int(r, "BoxID") == boxID)
					items.Add(RewardItem(J.Int(r, "EventType"), J.Has(r, "ClassType") && r["ClassType"].Count > 0 ? J.Int(r["ClassType"][0]) : 0, J.Int(r, "RewardCountMin")));
			}
			return items;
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

		/// <summary>
		/// The next start-dash step of a world (mapId; 0 the scenario, else that planet): the
		/// StartDash rows of the map for the account's state (ConditionUserType 1 normal, 2 new,
		/// 3 returning, others all) in Stage order; the row at the stored step, once the world's
		/// maxLv reaches its Stage, gives its box's ArmsBox rows, and the step moves on.
		/// </summary>
		void StartDashSet(Call c)
		{
			Player p = c.Player;
			int mapId = c.Int("mapId");
			JsonData dash = p.Map("startDash");
			string key = mapId.ToString();
			int step = J.Has(dash, key) ? J.Int(dash[key], "step") : 0;
			int userType = J.Int(p.Account, "accountState");
			var steps = new System.Collections.Generic.List<JsonData>();
			JsonData rows = tables.Rows("StartDash");
			for (int i = 0; i < rows.Count; i++)
			{
				int type = J.Int(rows[i], "ConditionUserType");
				if (J.Int(rows[i], "MapID") == mapId && (type < (int)ACCOUNT_STATE.NORMAL || type > (int)ACCOUNT_STATE.RETURN_USER || type == userType))
					steps.Add(rows[i]);
			}
			steps.Sort((a, b) => J.Int(a, "Stage").CompareTo(J.Int(b, "Stage")));
			int maxLv = mapId < 1 ? J.Int(p.Account, "maxLv") : 0;
			JsonData planets = J.Has(p.Account, "planets") ? p.Account["planets"] : J.Arr();
			for (int i = 0; mapId > 0 && i < planets.Count; i++)
			{
				if (J.Int(planets[i], "planetIndex") == mapId)
					maxLv = J.Int(planets[i], "maxLv");
			}
			if (step >= steps.Count || maxLv < J.Int(steps[step], "Stage"))
				throw new ApiError("__no_start_dash_data");
			int boxID = J.Int(steps[step], "BoxID");
			JsonData items = BoxItems(boxID);
			JsonData s = J.Obj();
			s["step"] = step + 1;
			dash[key] = s;
			c.Set("boxID", boxID);
			c.Set("rewardList", Grant(p, items));
		}
	}
}
