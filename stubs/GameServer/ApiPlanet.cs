// Stand-in for the game server (online service): the planet apis (enter with fuel, stage
// begin/end, helper dance, rebirth out of the planet, warp runs, fuel purchase, offline double)
// and sleep mode (begin, get, end, reset). The planet played is kept in the account's "planets"
// list, fuel in "planetFuel" (_c count, _b buys), sleep in "sleep".
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		const int FuelContentPrice = (int)CONTENT_PRICE_TYPE.PLANET;

		void RegisterPlanet()
		{
			handlers["_planet_in"] = PlanetIn;
			handlers["_planet_begin"] = PlanetBegin;
			handlers["_planet_end"] = PlanetEnd;
			handlers["_planet_helper_dance_reward"] = HelperDanceReward;
			handlers["_planet_game_reborn"] = PlanetGameReborn;
			handlers["_planet_game_reborn_immediately"] = PlanetGameRebornImmediately;
			handlers["_planet_buy_fuel"] = PlanetFuelBuy;
			handlers["_planet_off_double_reward"] = delegate(Call c)
			{
				CheckOffReward(c);
				c.Set("remain", c.Player.AssetAck((int)ASSET.DIAMOND, 0));
			};
			handlers["_sleep_begin"] = SleepBegin;
			handlers["_sleep_get"] = SleepGet;
			handlers["_sleep_end"] = SleepEnd;
			handlers["_sleep_reset"] = delegate(Call c) { J.Child(c.Player.Account, "sleep")["usedTimeMinute"] = 0; };
		}

		/// <summary>Entering a planet: its Planet.RequiredFuel fuel, then a new run at stage 1 with the joined party.</summary>
		void PlanetIn(Call c)
		{
			Player p = c.Player;
			int index = c.Int("planetIndex");
			JsonData row = tables.Row("Planet", "Index", index);
			if (row == null)
				throw new ApiError("__invalid_param");
			SpendFuel(p, J.Int(row, "RequiredFuel"));
			JsonData joins = J.Has(c.Request, "joins") ? c.Request["joins"] : J.Arr();
			JsonData planet = J.Obj();
			planet["planetIndex"] = index;
			planet["state"] = (int)PLANET_STATE_TYPE.PLAYING;
			JsonData reborn = J.Obj();
			reborn["count"] = 0;
			planet["reborn"] = reborn;
			planet["stage"] = 1;
			planet["nowMax"] = 0;
			planet["maxLv"] = 1;
			planet["slots"] = joins;
			planet["rage"] = J.Obj();
			planet["stageReward"] = J.Obj();
			planet["joins"] = joins;
			// The heroes start the planet at level 1; their campaign levels come back on the rebirth out.
			JsonData earth = J.Obj();
			foreach (string map in new string[] { "characters", "helpers" })
			{
				foreach (string key in p.Map(map).Keys)
				{
					earth[map + key] = J.Int(p.Map(map)[key], "level");
					p.Map(map)[key]["level"] = 1;
				}
			}
			p.Account["earthLevels"] = earth;
			JsonData planets = J.Arr();
			planets.Add(planet);
			p.Account["planets"] = planets;
			c.Set("fuel", p.Map("planetFuel"));
			c.Set("planet", planet);
		}

		/// <summary>The planet stage the client enters (its golds is the stage's gold rate; the balance comes with the end's goldSync).</summary>
		void PlanetBegin(Call c)
		{
			Player p = c.Player;
			JsonData planet = Playing(p);
			SetStage(planet, c.Int("stageNo"));
			int stone = c.Int("gainStone");
			p.AddAsset((int)ASSET.STONE, stone);
			c.Set("stageReward", J.Child(planet, "stageReward"));
			c.Set("stone", p.AssetAck((int)ASSET.STONE, stone));
			c.Set("season", Season());
		}

		/// <summary>
		/// A planet stage fought: the gold sync it carries, and the next stage after a clear. A
		/// cleared stage with a box in PlanetStageReward (the row of the planet's rebirth count,
		/// else the stage's row for every rebirth count, Reborn -1, as the client's GetPlanetReward picks it) puts
		/// the box in the inventory and answers it as the reward list (isOpen 0: applied at once).
		/// </summary>
		void PlanetEnd(Call c)
		{
			Player p = c.Player;
			JsonData planet = Playing(p);
			if (J.Has(c.Request, "goldSync"))
				ApplyGold(p, c.Request["goldSync"]);
			int stageNo = c.Int("stageNo");
			SetStage(planet, c.Int("bClear") == 1 ? stageNo + 1 : stageNo);
			int box = 0;
			foreach (JsonData row in tables.Rows("PlanetStageReward"))
			{
				if (c.Int("bClear") != 1 || J.Int(row, "Stage") != stageNo)
					continue;
				if (J.Int(row, "Reborn") == J.Int(J.Child(planet, "reborn"), "count") || (J.Int(row, "Reborn") == (int)REBORN_REWARD.DEFAULT && box == 0))
					box = J.Int(row, "BoxID");
			}
			StageEndBox(c, p, box);
		}

		/// <summary>
		/// Rebirth out of the planet: the karma reward (PayRebornReward), back to the campaign stage
		/// the account had.
		/// </summary>
		void PlanetGameReborn(Call c)
		{
			Player p = c.Player;
			JsonData acc = p.Account;
			JsonData planet = Playing(p);
			PayRebornReward(c);
			// The run ends; the planet's record (best stage, for warps) stays.
			planet["state"] = (int)PLANET_STATE_TYPE.NONE;
			JsonData earth = J.Child(acc, "earthLevels");
			foreach (string map in new string[] { "characters", "helpers" })
			{
				foreach (string key in p.Map(map).Keys)
				{
					if (earth.ContainsKey(map + key))
						p.Map(map)[key]["level"] = J.Int(earth, map + key);
				}
			}

			JsonData chars = J.Arr();
			foreach (string key in p.Map("characters").Keys)
			{
				JsonData u = J.Obj();
				u["idx"] = int.Parse(key);
				u["param"] = J.Has(p.Map("characters")[key], "param") ? J.Str(p.Map("characters")[key]["param"]) : string.Empty;
				u["level"] = J.Int(p.Map("characters")[key], "level");
				chars.Add(u);
			}
			JsonData helpers = J.Arr();
			foreach (string key in p.Map("helpers").Keys)
			{
				JsonData u = J.Obj();
				u["idx"] = int.Parse(key);
				u["level"] = J.Int(p.Map("helpers")[key], "level");
				helpers.Add(u);
			}
			c.Set("gold", p.AssetAck((int)ASSET.GOLD, 0));
			c.Set("stageNo", J.Int(acc, "stage"));
			c.Set("scenarioStageReward", p.Map("stageReward"));
			c.Set("season", Season());
			c.Set("pvp", J.Child(acc, "pvp"));
			c.Set("reborn", J.Child(acc, "reborn"));
			c.Set("scenarioCharacterInfoList", chars);
			c.Set("scenarioHelperInfoList", helpers);
			c.Set("petMileages", p.Map("petMileages"));
		}

		/// <summary>
		/// Warp: playCount runs of the planet at once for playCount * RequiredFuel fuel, paid with
		/// the karma reward the client computed (price diamonds with bDouble).
		/// </summary>
		void PlanetGameRebornImmediately(Call c)
		{
			Player p = c.Player;
			JsonData row = tables.Row("Planet", "Index", c.Int("planetIndex"));
			int runs = c.Int("playCount");
			if (row == null || runs <= 0)
				throw new ApiError("__invalid_param");
			BigInteger price = c.Int("bDouble") == 1 ? J.Big(c.Str("price")) : BigInteger.Zero;
			if (p.Asset((int)ASSET.DIAMOND) < price)
				throw new ApiError("__not_enough_asset");
			SpendFuel(p, runs * J.Int(row, "RequiredFuel"));
			Spend(p, (int)ASSET.DIAMOND, price);
			BigInteger reward = J.Big(c.Str("reward"));
			p.AddAsset((int)ASSET.KARMA, reward);
			p.AddAsset((int)ASSET.KARMA_ACCUM, reward);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, price));
			c.Set("karma", p.AssetAck((int)ASSET.KARMA, reward));
			c.Set("accum", p.AssetAck((int)ASSET.KARMA_ACCUM, reward));
			c.Set("season", Season());
			c.Set("pvp", J.Child(p.Account, "pvp"));
			c.Set("petMileages", p.Map("petMileages"));
			c.Set("fuel", p.Map("planetFuel"));
			// The karma comes in karma/accum; the runs' stage boxes are not rolled here.
			c.Set("rewardList", J.Arr());
			c.Set("candyList", J.Arr());
			c.Set("boxCount", 0);
		}

		/// <summary>
		/// One fuel for ContentPrice[8] diamonds (BuyTickets: Price + PriceInc per buy of the day,
		/// at most PriceMax); at BuyMax buys of the day nothing is bought and maximumBuyLimit says
		/// so (the client then leaves all as is).
		/// </summary>
		void PlanetFuelBuy(Call c)
		{
			JsonData fuel = c.Player.Map("planetFuel");
			bool today = ClientDay(J.Long(fuel, "_d2")) == ClientDay(Call.Now());
			bool limit = today && J.Int(fuel, "_b") >= J.Int(tables.Row("ContentPrice", "Index", FuelContentPrice), "BuyMax");
			c.Set("maximumBuyLimit", limit);
			if (!limit)
				BuyTickets(c, "planetFuel", FuelContentPrice);
		}

		/// <summary>Sleep begins now (state 1).</summary>
		void SleepBegin(Call c)
		{
			Player p = c.Player;
			JsonData sleep = J.Child(p.Account, "sleep");
			if (J.Int(sleep, "state") == 1)
				throw new ApiError("__already_sleep");
			sleep["state"] = 1;
			sleep["begin"] = Call.Now();
			c.Set("sleep", sleep);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, 0));
		}

		/// <summary>The sleep's state: the best stage, no reward boxes earned yet.</summary>
		void SleepGet(Call c)
		{
			Player p = c.Player;
			if (J.Int(J.Child(p.Account, "sleep"), "state") != 1)
				throw new ApiError("__not_sleep");
			c.Set("maxLv", J.Int(p.Account, "maxLv"));
			// The client reads two reward tables (normal "1" and late "2" sleep) by stage; no
			// stage gives a box here.
			JsonData rewards = J.Arr();
			for (int i = 0; i < 2; i++)
			{
				JsonData r = J.Obj();
				r["1"] = J.Obj();
				r["2"] = J.Obj();
				rewards.Add(r);
			}
			c.Set("rewards", rewards);
		}

		/// <summary>
		/// Waking up: normal, or the bonus collect (bDouble) for diamonds or, with bTicket, for
		/// goodnight tickets; the sleep's minutes are counted as used.
		/// </summary>
		void SleepEnd(Call c)
		{
			Player p = c.Player;
			JsonData acc = p.Account;
			JsonData sleep = J.Child(acc, "sleep");
			if (J.Int(sleep, "state") != 1)
				throw new ApiError("__not_sleep");
			int asset = (int)ASSET.DIAMOND;
			BigInteger cost = 0;
			// The bonus collect's price as GoodnightOutPanel shows it: stages slept / best stage
			// * CONST Sleep_BoxReward_RewardRate * the BonusCostWeight of the party level, in
			// goodnight tickets, or times Sleep_BoxReward_Price in diamonds; rounded up.
			double ratio = (double)SleepStages(acc, sleep) / J.Int(acc, "maxLv") * TableConstF("Sleep_BoxReward_RewardRate") * CostWeight(J.Int(acc, "partyLv"));
			if (c.Int("bTicket") > 0)
			{
				asset = (int)ASSET.GOODNIGHT_TICKET;
				cost = (long)System.Math.Ceiling((float)ratio);
			}
			else if (c.Int("bDouble") == 1)
				cost = (long)System.Math.Ceiling((float)(ratio * TableConstF("Sleep_BoxReward_Price")));
			Spend(p, asset, cost);
			// Karma as GoodnightPanel.GetRewards shows it (in floats, rounded): the account's reborn
			// karmaPerMin for each minute slept, up to CONST Sleep_AvailableTime_Default minutes less
			// those already used, times Sleep_EXPReward_Default, plus each late minute past them (up
			// to Sleep_LateSleep_Max) at Sleep_LateSleep_Penalty_EXP, both times 1 + the SLEEP_KARMA
			// stat the stage begin reported; doubled or by ticket, that figure times
			// Sleep_EXPReward_Bonus (GoodnightOutPanel).
			long minutes = (Call.Now() - J.Long(sleep, "begin")) / 60;
			long allowed = System.Math.Max(0, TableConst("Sleep_AvailableTime_Default") - J.Long(sleep, "usedTimeMinute"));
			long late = System.Math.Min(System.Math.Max(0, J.Long(sleep, "usedTimeMinute") + minutes - TableConst("Sleep_AvailableTime_Default")), TableConst("Sleep_LateSleep_Max"));
			JsonData rb = J.Child(acc, "reborn");
			float sleepKarma = 1f + (float)Num(J.Child(acc, "stats"), "SLEEP_KARMA");
			long karma = System.Convert.ToInt64((float)Num(rb, "karmaPerMin") * System.Math.Min(minutes, allowed) * (float)TableConstF("Sleep_EXPReward_Default") * sleepKarma)
				+ System.Convert.ToInt64((float)Num(rb, "karmaPerMin") * late * (float)TableConstF("Sleep_LateSleep_Penalty_EXP") * sleepKarma);
			BigInteger gained = c.Int("bDouble") == 1 ? new BigInteger(karma * (float)TableConstF("Sleep_EXPReward_Bonus")) : karma;
			p.AddAsset((int)ASSET.KARMA, gained);
			p.AddAsset((int)ASSET.KARMA_ACCUM, gained);
			sleep["state"] = 0;
			sleep["usedTimeMinute"] = J.Long(sleep, "usedTimeMinute") + minutes;
			sleep["begin"] = 0;
			c.Set("sleep", sleep);
			c.Set("reborn", J.Int(J.Child(acc, "reborn"), "count"));
			c.Set("stageNo", J.Int(acc, "stage"));
			c.Set("totalstage", J.Int(acc, "maxLv"));
			c.Set("remain", p.AssetAck(asset, cost));
			c.Set("ticket", J.Child(acc, "pvpTicket"));
			c.Set("iaps", J.Arr());
			c.Set("karma", p.AssetAck((int)ASSET.KARMA, gained));
			c.Set("accum", p.AssetAck((int)ASSET.KARMA_ACCUM, gained));
			c.Set("box", J.Obj());
			c.Set("candy", J.Obj());
		}

		/// <summary>
		/// The stages the sleep has gone through as GoodnightPanel counts them (from 1): each
		/// minute slept adds the reborn's stagePerMin up to the best stage, where a rebirth starts
		/// again from 1, until CONST Sleep_Reborn_Max rebirths; the minutes past
		/// Sleep_AvailableTime_Default count up to Sleep_LateSleep_Max more.
		/// </summary>
		long SleepStages(JsonData acc, JsonData sleep)
		{
			long used = J.Long(sleep, "usedTimeMinute") * 60;
			long elapsed = Call.Now() - J.Long(sleep, "begin");
			long avail = TableConst("Sleep_AvailableTime_Default") * 60;
			long late = System.Math.Min(System.Math.Max(0, used + elapsed - avail), TableConst("Sleep_LateSleep_Max") * 60) / 60;
			long minutes = System.Math.Min(avail - used, elapsed) / 60 + late;
			JsonData rb = J.Child(acc, "reborn");
			double perMin = Num(rb, "stagePerMin");
			int maxLv = J.Int(acc, "maxLv");
			long total = 1, stage = 1, reborns = 0;
			double before = 0;
			for (long i = 1; i <= minutes; i++)
			{
				before = System.Math.Min(before + perMin, maxLv);
				for (; stage < before; stage++)
					total++;
				if (before >= maxLv)
				{
					stage = 1;
					before = 0;
					if (++reborns == TableConst("Sleep_Reborn_Max"))
						break;
				}
			}
			return total;
		}

		/// <summary>BonusCostWeight's Weight for the party level (LevelMin inclusive, LevelMax exclusive), 0 for none.</summary>
		double CostWeight(int partyLv)
		{
			double weight = 0;
			foreach (JsonData row in tables.Rows("BonusCostWeight"))
			{
				if (J.Int(row, "LevelMin") <= partyLv && J.Int(row, "LevelMax") > partyLv)
					weight = Num(row, "Weight");
			}
			return weight;
		}

		/// <summary>A number field that may hold a fraction; 0 when absent.</summary>
		static double Num(JsonData d, string key)
		{
			return !J.Has(d, key) ? 0 : d[key].IsDouble ? (double)d[key] : J.Long(d, key);
		}

		/// <summary>The planet being played; __not_in_planet when none is.</summary>
		static JsonData Playing(Player p)
		{
			JsonData planets = J.Has(p.Account, "planets") ? p.Account["planets"] : J.Arr();
			for (int i = 0; planets.IsArray && i < planets.Count; i++)
			{
				if (J.Int(planets[i], "state") == (int)PLANET_STATE_TYPE.PLAYING)
					return planets[i];
			}
			throw new ApiError("__not_in_planet");
		}

		/// <summary>
		/// Fuel refills as a ticket (TicketCount, ContentPrice[8]; the client's PlanetFuel.Count does
		/// the same); __not_enough_fuel when less than count is left.
		/// </summary>
		void SpendFuel(Player p, int count)
		{
			JsonData fuel = p.Map("planetFuel");
			int have = TicketCount(fuel, FuelContentPrice);
			if (have < count)
				throw new ApiError("__not_enough_fuel");
			fuel["_c"] = have - count;
		}
	}
}
