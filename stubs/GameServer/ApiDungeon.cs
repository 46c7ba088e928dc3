// Stand-in for the game server (online service): the dungeon apis (lobby: open, level up, keys;
// run: begin, clear, route rewards). A dungeon record is the client's App.Net.Dungeon (wire names
// _i, _t state, _l max level, _l2 level, _j party, _c cleared stages, _s last stage, _r route,
// _rr route rewards, _cr cleared routes); its stages are the DungeonLevelData rows of its DungeonID.
using System;
using System.Collections.Generic;
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterDungeon()
		{
			handlers["_dungeon_open"] = DungeonOpen;
			handlers["_dungeon_level_up"] = DungeonOpen;
			handlers["_dungeon_buy_ticket"] = DungeonTicketBuy;
			handlers["_dungeon_begin"] = DungeonBegin;
			handlers["_dungeon_clear"] = DungeonClear;
			handlers["_dungeon_reset"] = DungeonReset;
			handlers["_dungeon_reward_get"] = DungeonRewardGet;
			handlers["_dungeon_reset_reward"] = DungeonResetReward;
		}

		JsonData DungeonRow(int idx)
		{
			JsonData row = tables.Row("DungeonData", "DungeonID", idx);
			if (row == null)
				throw new ApiError("__invalid_param");
			return row;
		}

		/// <summary>The stored record of dungeon idx (a fresh one at level 1 for a dungeon never entered).</summary>
		static JsonData DungeonRecord(Player p, int idx)
		{
			JsonData map = p.Map("dungeons");
			string key = idx.ToString();
			if (!map.ContainsKey(key))
			{
				JsonData d = J.Obj();
				d["_i"] = idx;
				d["_l"] = 1;
				d["_l2"] = 1;
				map[key] = d;
				DungeonRestart(d);
				d["_t"] = (int)EDungeonState.None;
			}
			return map[key];
		}

		/// <summary>A new run: nothing cleared, no route, no route rewards.</summary>
		static void DungeonRestart(JsonData d)
		{
			d["_t"] = (int)EDungeonState.Progress;
			d["_c"] = J.Arr();
			d["_r"] = 0;
			d["_rr"] = J.Obj();
			d["_cr"] = J.Arr();
			d["_s"] = 0;
			d["continueCnt"] = 0;
			if (J.Has(d, "continueRwd"))
				d.Remove("continueRwd");
		}

		/// <summary>
		/// _dungeon_open / _dungeon_level_up: a run of the dungeon with the party sent, from its
		/// first stage, for one key (a gold key for the gold dungeon, DungeonType 1).
		/// </summary>
		void DungeonOpen(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			bool gold = J.Int(DungeonRow(idx), "DungeonType") == 1;
			JsonData ticket = J.Child(p.Account, gold ? "goldDungeonTicket" : "dungeonTicket");
			// A chained run (level up with continueCnt) takes a key per run.
			int runs = Math.Max(1, c.Int("continueCnt"));
			if (TicketCount(ticket, (int)(gold ? CONTENT_PRICE_TYPE.DUNGEON_GOLD : CONTENT_PRICE_TYPE.DUNGEON)) < runs)
				throw new ApiError("__not_enough_ticket");
			for (int i = 0; i < runs; i++)
				SpendTicket(ticket, (int)(gold ? CONTENT_PRICE_TYPE.DUNGEON_GOLD : CONTENT_PRICE_TYPE.DUNGEON));

			JsonData d = DungeonRecord(p, idx);
			DungeonRestart(d);
			d["_j"] = J.Has(c.Request, "joins") ? c.Request["joins"] : J.Arr();
			d["continueCnt"] = runs > 1 ? runs : 0;
			JsonData first = tables.Row("DungeonLevelData", "DungeonID", idx);
			d["_s"] = first == null ? 0 : J.Int(first, "ID");
			RollRouteRewards(d, idx);

			c.Set("dungeon", d);
			if (gold)
				c.Set("goldTicket", ticket);
			else
				c.Set("ticket", ticket);
		}

		/// <summary>One ticket (TicketBase _c count, _g last refill), of the count after its refill (TicketCount).</summary>
		void SpendTicket(JsonData ticket, int priceType)
		{
			int count = TicketCount(ticket, priceType);
			if (count <= 0)
				throw new ApiError("__not_enough_ticket");
			ticket["_c"] = count - 1;
		}

		/// <summary>
		/// The count of a ticket refilled as the client's TicketBase.Count: one per
		/// ContentPrice[type].RecoverTime seconds since _g up to Max, _g moved by the refills (at
		/// Max pinned to now, so a full stack starts its refill clock now); RecoverTime 0 refills none.
		/// </summary>
		int TicketCount(JsonData ticket, int priceType)
		{
			JsonData row = tables.Row("ContentPrice", "Index", priceType);
			int max = J.Int(row, "Max");
			long recover = J.Long(row, "RecoverTime");
			long now = Call.Now();
			int have = J.Int(ticket, "_c");
			if (recover == 0)
				return have;
			if (have >= max)
				ticket["_g"] = now;
			else
			{
				long gen = (now - J.Long(ticket, "_g")) / recover;
				ticket["_c"] = have = (int)Math.Min(max, have + gen);
				ticket["_g"] = have >= max ? now : J.Long(ticket, "_g") + gen * recover;
			}
			return have;
		}

		/// <summary>Keys for diamonds, priced from ContentPrice 1 (see BuyTickets).</summary>
		void DungeonTicketBuy(Call c)
		{
			BuyTickets(c, "dungeonTicket", (int)CONTENT_PRICE_TYPE.DUNGEON);
		}

		/// <summary>
		/// Tickets for diamonds (count, or one; the single buy sends no count): each costs the
		/// ContentPrice row's Price plus PriceInc per ticket bought before, at most PriceMax.
		/// </summary>
		void BuyTickets(Call c, string member, int priceRow)
		{
			Player p = c.Player;
			int count = Math.Max(1, c.Int("count"));
			JsonData price = tables.Row("ContentPrice", "Index", priceRow);
			JsonData ticket = J.Child(p.Account, member);
			// Buys count on the day of the last buy only, as the client's BuyCount (its days: UTC+9).
			bool today = ClientDay(J.Long(ticket, "_d2")) == ClientDay(Call.Now());
			int bought = today ? J.Int(ticket, "_b") : 0;
			BigInteger cost = 0;
			for (int i = 0; i < count; i++)
				cost += Math.Min(J.Long(price, "Price") + J.Long(price, "PriceInc") * (bought + i), J.Long(price, "PriceMax"));
			Spend(p, (int)ASSET.DIAMOND, cost);
			ticket["_c"] = J.Int(ticket, "_c") + count;
			ticket["_b"] = bought + count;
			ticket["_d2"] = Call.Now();
			c.Set("ticket", ticket);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, cost));
			c.Set("serverTime", Call.Now());
		}

		/// <summary>A stage begins: its level and party as sent, and the key its clear must carry.</summary>
		void DungeonBegin(Call c)
		{
			JsonData d = DungeonRecord(c.Player, c.Int("idx"));
			d["_t"] = (int)EDungeonState.Progress;
			d["_s"] = c.Int("stageNo");
			if (c.Int("level") > 0)
				d["_l2"] = c.Int("level");
			if (J.Has(c.Request, "joins") && c.Request["joins"].Count > 0)
				d["_j"] = c.Request["joins"];
			d["gameKey"] = Guid.NewGuid().ToString("N");
			c.Set("gameKey", J.Str(d["gameKey"]));
		}

		/// <summary>
		/// A stage cleared (gameKey of its begin): the stage joins the cleared ones and the run
		/// goes on at next. A stage that ends its route (RewardArm 1) clears the route (state 2),
		/// raises the level as the client's Dungeon.AddClear does and pays its reward weapon (_rr)
		/// and the dungeon's box; the clears left are those of the cleared routes, and with no
		/// route reward left the run ends (state 3, no cleared route).
		/// </summary>
		void DungeonClear(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData d = DungeonRecord(p, idx);
			if (!J.Has(d, "gameKey") || J.Str(d["gameKey"]) != c.Str("gameKey"))
				throw new ApiError("__invalid_game_key");
			d.Remove("gameKey");
			int stage = c.Int("clear");
			JsonData level = tables.Row("DungeonLevelData", "ID", stage);
			if (level == null)
				throw new ApiError("__invalid_param");
			if (!InList(d["_c"], stage))
				d["_c"].Add(stage);
			int arm = 0, count = 0, box = 0;
			if (J.Int(level, "RewardArm") == 1)
			{
				int route = J.Int(level, "Route");
				if (!InList(d["_cr"], route))
					d["_cr"].Add(route);
				JsonData rr = J.Child(d, "_rr");
				int runs = J.Int(d, "continueCnt");
				if (runs >= 2)
				{
					// A chained run ends here: its runs' rewards wait (continueRwd) for the chain
					// panel's take (DungeonRewardGet): the dungeon's box per run, a weapon per run.
					JsonData rwd = ContinueReward();
					int chainBox = DungeonBox(idx);
					if (chainBox > 0)
						rwd["box"][chainBox.ToString()] = runs;
					List<int> arms = RewardArms(idx);
					for (int i = 0; i < runs && arms != null && arms.Count > 0; i++)
						rwd["arms"].Add(i == 0 && rr.ContainsKey(route.ToString()) ? J.Int(rr[route.ToString()]) : arms[routeRandom.Next(arms.Count)]);
					rwd["count"] = 1;
					d["continueRwd"] = rwd;
					d["_rr"] = J.Obj();
					d["_t"] = (int)EDungeonState.LastBossClear;
					if (c.Int("next") > 0)
						d["_s"] = c.Int("next");
					c.Set("item", d);
					c.Set("boxID", 0);
					c.Set("arm", 0);
					c.Set("count", 0);
					return;
				}
				if (rr.ContainsKey(route.ToString()))
				{
					arm = J.Int(rr[route.ToString()]);
					count = 1;
					AddWeapon(p, arm, count);
					rr.Remove(route.ToString());
				}
				// The route's end also pays the dungeon's box (RewardBoxInfo).
				box = DungeonBox(idx);
				if (box > 0)
				{
					JsonData inven = p.Map("boxInven");
					inven[box.ToString()] = J.Int(inven, box.ToString()) + 1;
				}
				d["_t"] = (int)EDungeonState.PassedWMidBoss;
				if (J.Int(d, "_l") < DungeonMaxLevel(p, idx) && J.Int(d, "_l") == J.Int(d, "_l2"))
				{
					d["_l"] = J.Int(d, "_l") + 1;
					d["_l2"] = J.Int(d, "_l");
				}
				if (rr.Count == 0)
				{
					d["_t"] = (int)EDungeonState.PassedNotBoss;
					d["_cr"] = J.Arr();
				}
				else
				{
					JsonData clears = J.Arr();
					for (int id = idx * 100 + 1; ; id++)
					{
						JsonData row = tables.Row("DungeonLevelData", "ID", id);
						if (row == null || J.Int(row, "DungeonID") != idx)
							break;
						if (InList(d["_cr"], J.Int(row, "Route")))
							clears.Add(id);
					}
					d["_c"] = clears;
				}
			}
			if (c.Int("next") > 0)
				d["_s"] = c.Int("next");
			c.Set("item", d);
			c.Set("boxID", box);
			c.Set("arm", arm);
			c.Set("count", count);
		}

		/// <summary>
		/// The route rewards rolled again (the fork's re-roll): for CONST Dungeon_Reward_Reset_Price
		/// diamonds, or after an ad (useAd). The gold dungeon's re-roll costs the GoldDungeonReroll
		/// row of the run's level and is counted (actionLimitCount 1 by gems, 2 by ad; done on the
		/// day) up to CONST GoldDungeon_Reroll_Limit_Gem / _Ads a day.
		/// </summary>
		void DungeonReset(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData d = DungeonRecord(p, idx);
			bool ad = J.Has(c.Request, "useAd") && (bool)c.Request["useAd"];
			bool gold = J.Int(DungeonRow(idx), "DungeonType") == 1;
			BigInteger cost = 0;
			if (!ad)
				cost = gold ? GoldRerollCost(J.Int(d, "_l2")) : Const("Dungeon_Reward_Reset_Price");
			JsonData limit = gold ? J.Child(J.Child(p.Account, "actionLimitCount"), ad ? "2" : "1") : null;
			string today = ClientDay(Call.Now());
			int done = J.Has(limit, "date") && J.Str(limit["date"]) == today ? J.Int(limit, "count") : 0;
			if (gold && done >= Const(ad ? "GoldDungeon_Reroll_Limit_Ads" : "GoldDungeon_Reroll_Limit_Gem"))
				throw new ApiError("__limit_count_over");
			if (cost > 0)
				Spend(p, (int)ASSET.DIAMOND, cost);
			if (gold)
			{
				limit["type"] = ad ? 2 : 1;
				limit["date"] = today;
				limit["count"] = (done + 1).ToString();
				c.Set("limitCount", limit);
			}
			RollRouteRewards(d, idx);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, cost));
			c.Set("dungeon", d);
		}

		/// <summary>
		/// The dungeon's top level (DungeonUtil.GetDungeonMaxLevel): its MaxDungeonLevel; the gold
		/// dungeon's grows with the party level (CONST GoldDungeon_MaxLV_Default, _Possible_PartyLV,
		/// _MaxLV_Div_Par).
		/// </summary>
		int DungeonMaxLevel(Player p, int idx)
		{
			JsonData row = DungeonRow(idx);
			if (J.Int(row, "DungeonType") != 1)
				return J.Int(row, "MaxDungeonLevel");
			double div = Num(tables.Row("CONST", "Const", "GoldDungeon_MaxLV_Div_Par"), "Value");
			return (int)(Const("GoldDungeon_MaxLV_Default") + (J.Int(p.Account, "partyLv") - Const("GoldDungeon_Possible_PartyLV")) / div);
		}

		/// <summary>The GoldDungeonReroll row's Cost for a level (LevelMin up to, not with, LevelMax).</summary>
		int GoldRerollCost(int level)
		{
			foreach (JsonData row in tables.Rows("GoldDungeonReroll"))
			{
				if (J.Int(row, "LevelMin") <= level && J.Int(row, "LevelMax") > level)
					return J.Int(row, "Cost");
			}
			throw new ApiError("__invalid_param");
		}

		/// <summary>
		/// Each route not yet cleared (the routes of the Stage 2 rows) gets a reward weapon drawn
		/// of the dungeon's RewardArmInfo grades.
		/// </summary>
		void RollRouteRewards(JsonData d, int idx)
		{
			List<int> arms = RewardArms(idx);
			JsonData rr = J.Obj();
			for (int id = idx * 100 + 1; ; id++)
			{
				JsonData row = tables.Row("DungeonLevelData", "ID", id);
				if (row == null || J.Int(row, "DungeonID") != idx)
					break;
				int route = J.Int(row, "Route");
				if (J.Int(row, "Stage") == 2 && !InList(d["_cr"], route) && arms != null && arms.Count > 0)
					rr[route.ToString()] = arms[routeRandom.Next(arms.Count)];
			}
			d["_rr"] = rr;
		}

		static readonly Random routeRandom = new Random();

		/// <summary>The reward weapons of dungeon idx: the Arms rows of a grade its RewardArmInfo lists.</summary>
		List<int> RewardArms(int idx)
		{
			JsonData grades = DungeonRow(idx)["RewardArmInfo"];
			List<int> arms = new List<int>();
			foreach (JsonData row in tables.Rows("Arms"))
				if (InList(grades, J.Int(row, "Grade")))
					arms.Add(J.Int(row, "ID"));
			return arms;
		}

		/// <summary>The box of dungeon idx: its FinalRewardBoxID at RewardBoxInfo (counted from 1; 0 for none).</summary>
		int DungeonBox(int idx)
		{
			JsonData row = DungeonRow(idx);
			int i = J.Int(row, "RewardBoxInfo");
			return i > 0 ? J.Int(row["FinalRewardBoxID"][i - 1]) : 0;
		}

		/// <summary>
		/// The run's rewards taken: a chained run's continueRwd is paid (boxes, count of each
		/// weapon) and the record goes back to no run.
		/// </summary>
		void DungeonRewardGet(Call c)
		{
			Player p = c.Player;
			JsonData d = DungeonRecord(p, c.Int("idx"));
			JsonData rwd = J.Has(d, "continueRwd") ? d["continueRwd"] : ContinueReward();
			JsonData inven = p.Map("boxInven");
			foreach (string box in rwd["box"].Keys)
				inven[box] = J.Int(inven, box) + J.Int(rwd["box"][box]);
			for (int i = 0; i < rwd["arms"].Count; i++)
				AddWeapon(p, J.Int(rwd["arms"][i]), J.Int(rwd, "count"));
			DungeonRestart(d);
			d["_t"] = (int)EDungeonState.None;
			c.Set("dungeon", d);
			c.Set("rewards", rwd);
		}

		/// <summary>
		/// A chained run's weapons drawn again, but those at the locked positions (locks): for the
		/// Price of DungeonHold row (locks + 1) in diamonds.
		/// </summary>
		void DungeonResetReward(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData d = DungeonRecord(p, idx);
			if (!J.Has(d, "continueRwd"))
				throw new ApiError("__invalid_param");
			JsonData locks = J.Has(c.Request, "locks") ? c.Request["locks"] : J.Arr();
			JsonData hold = tables.Row("DungeonHold", "Index", locks.Count + 1);
			if (hold == null)
				throw new ApiError("__invalid_param");
			BigInteger cost = J.Long(hold, "Price");
			Spend(p, (int)ASSET.DIAMOND, cost);
			List<int> arms = RewardArms(idx);
			JsonData old = d["continueRwd"]["arms"];
			for (int i = 0; i < old.Count; i++)
				if (!InList(locks, i))
					old[i] = arms[routeRandom.Next(arms.Count)];
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, cost));
			c.Set("rewards", d["continueRwd"]);
		}

		static JsonData ContinueReward()
		{
			JsonData r = J.Obj();
			r["box"] = J.Obj();
			r["arms"] = J.Arr();
			r["count"] = 0;
			return r;
		}

		static bool InList(JsonData list, int value)
		{
			for (int i = 0; list != null && i < list.Count; i++)
				if (J.Int(list[i]) == value)
					return true;
			return false;
		}
	}
}
