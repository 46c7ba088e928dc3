// Stand-in for the game server (online service): the capsule kingdom apis and the
// defense battle ("mine") apis. The kingdom state is kept in the stored account as
// "kingdom" (an App.Net.Kingdom; the client ignores the member in the account it reads).
using System;
using System.Collections.Generic;
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		static readonly Random slotRandom = new Random();

		void RegisterKingdom()
		{
			handlers["_kingdom_get"] = delegate(Call c) { c.Set("kingdom", Kingdom(c.Player)); };
			handlers["_kingdom_reset"] = KingdomReset;
			handlers["_kingdom_character_set"] = delegate(Call c) { Kingdom(c.Player)["characters"] = List(c.Request, "characters"); };
			handlers["_kingdom_cure_character"] = KingdomCure;
			handlers["_kingdom_begin"] = KingdomBegin;
			handlers["_kingdom_clear"] = KingdomClear;
			handlers["_kingdom_fail"] = delegate(Call c) { Kingdom(c.Player)["characters"] = List(c.Request, "characters"); };

			handlers["__mine_wave_get"] = MineWaveGet;
			handlers["__mine_in"] = MineIn;
			handlers["__mine_wave_save"] = delegate(Call c) { if (J.Has(c.Request, "data")) c.Player.Account["mineData"] = c.Request["data"]; };
			handlers["__mine_reward"] = MineReward;
			handlers["__mine_reward_by_ticket"] = MineReward;
			handlers["__mine_character_revival"] = MineRevival;
			handlers["__mine_ranking_get"] = delegate(Call c) { c.Set("current", MineRanking(ClientDay(Call.Now()), c.Player)); c.Set("previous", MineRanking(ClientDay(Call.Now() - 86400), c.Player)); };
			handlers["__mine_ranking_reward"] = delegate(Call c) { c.Set("rewardList", J.Arr()); };
			handlers["_buy_ticket"] = TicketBuy;
		}

		/// <summary>The account's kingdom: the stage after the last cleared one, three reward slots.</summary>
		JsonData Kingdom(Player p)
		{
			JsonData acc = p.Account;
			if (!J.Has(acc, "kingdom"))
			{
				JsonData k = J.Obj();
				k["idx"] = J.Int(acc, "capsuleKingdomStage") + 1;
				k["joins"] = J.Arr();
				k["rewards"] = Slots();
				k["characters"] = J.Arr();
				acc["kingdom"] = k;
			}
			return acc["kingdom"];
		}

		static JsonData Slots()
		{
			JsonData s = J.Arr();
			for (int i = 0; i < 3; i++)
				s.Add(slotRandom.Next(1, 6));
			return s;
		}

		static JsonData List(JsonData req, string name)
		{
			return J.Has(req, name) && req[name] != null ? req[name] : J.Arr();
		}

		/// <summary>New reward slots for ContentPrice[6] diamonds (13 from CONST Kingdom_Difficulty_Change_Stage on).</summary>
		void KingdomReset(Call c)
		{
			Player p = c.Player;
			JsonData k = Kingdom(p);
			BigInteger cost = 0;
			if (J.Has(c.Request, "useAds") && c.Request["useAds"].IsBoolean && (bool)c.Request["useAds"])
				throw new ApiError("__not_watched_ads");
			int priceRow = J.Int(k, "idx") >= Const("Kingdom_Difficulty_Change_Stage") ? 13 : 6;
			JsonData row = tables.Row("ContentPrice", "Index", priceRow);
			if (row != null)
				cost = J.Int(row, "PriceMax");
			Spend(p, (int)ASSET.DIAMOND, cost);
			k["rewards"] = Slots();
			c.Set("next", k["rewards"]);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, cost));
		}

		/// <summary>A hero back to full hp for the diamonds the client names.</summary>
		void KingdomCure(Call c)
		{
			Player p = c.Player;
			int dia = c.Int("diaCount");
			Spend(p, (int)ASSET.DIAMOND, dia);
			JsonData chars = Kingdom(p)["characters"];
			for (int i = 0; i < chars.Count; i++)
			{
				if (J.Int(chars[i], "idx") == c.Int("idx"))
					chars[i]["hpRatio"] = 1.0;
			}
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, dia));
		}

		/// <summary>The party the client sends for the kingdom's current stage; a key for the result.</summary>
		void KingdomBegin(Call c)
		{
			Player p = c.Player;
			JsonData k = Kingdom(p);
			if (c.Int("idx") != J.Int(k, "idx"))
				throw new ApiError("__invalid_param");
			k["joins"] = List(c.Request, "joins");
			string key = Guid.NewGuid().ToString("N");
			k["gameKey"] = key;
			c.Set("gameKey", key);
		}

		/// <summary>The stage cleared (with the key of its begin): its base reward given, on to the next stage.</summary>
		void KingdomClear(Call c)
		{
			Player p = c.Player;
			JsonData k = Kingdom(p);
			if (!J.Has(k, "gameKey") || c.Str("gameKey") != J.Str(k["gameKey"]))
				throw new ApiError("__invalid_game_key");
			int stage = J.Int(k, "idx");
			// The stage's CapsuleKingdomReward rows: RewardType 1 the base reward, RewardType 2 the
			// slot rewards, the n-th one times the n-th reward slot.
			JsonData row = tables.Row("CapsuleKingdom", "Stage", stage);
			JsonData items = J.Arr();
			JsonData rand = J.Arr();
			JsonData slots = k["rewards"];
			JsonData rows = tables.Rows("CapsuleKingdomReward");
			for (int i = 0; i < rows.Count; i++)
			{
				JsonData r = rows[i];
				if (row == null || J.Int(r, "RewardID") != J.Int(row, "Reward"))
					continue;
				if (J.Int(r, "RewardType") == 1)
					items.Add(RewardItem(J.Int(r, "EventType"), J.Int(r, "ClassType"), J.Int(r, "RewardCount")));
				else
					rand.Add(RewardItem(J.Int(r, "EventType"), J.Int(r, "ClassType"), J.Int(r, "RewardCount") * (rand.Count < slots.Count ? (int)slots[rand.Count] : 1)));
			}
			JsonData baseList = Grant(p, items);
			JsonData randList = Grant(p, rand);
			p.Account["capsuleKingdomStage"] = stage;
			k["idx"] = stage + 1;
			k["rewards"] = Slots();
			k["characters"] = List(c.Request, "characters");
			((System.Collections.IDictionary)k).Remove("gameKey");
			c.Set("kingdom", k);
			c.Set("baseList", baseList);
			c.Set("randList", randList);
		}

		/// <summary>The saved run (playList/holdList/gold/wave), or a new one at wave 1.</summary>
		void MineWaveGet(Call c)
		{
			Player p = c.Player;
			if (!J.Has(p.Account, "mineData"))
			{
				JsonData d = J.Obj();
				d["idx"] = 1;
				d["gold"] = "0";
				d["playTime"] = 0;
				d["playList"] = J.Arr();
				d["holdList"] = J.Arr();
				p.Account["mineData"] = d;
			}
			c.Set("data", p.Account["mineData"]);
			c.Set("revivalCount", J.Int(p.Account, "mineRevivalCount"));
		}

		/// <summary>A run begins: one entry ticket (account.mineTicket._c) taken.</summary>
		void MineIn(Call c)
		{
			Player p = c.Player;
			SpendTicket(J.Child(p.Account, "mineTicket"), (int)CONTENT_PRICE_TYPE.MINE);
			if (J.Has(c.Request, "data")) p.Account["mineData"] = c.Request["data"];
			p.Account["mineRevivalCount"] = 0;
		}

		/// <summary>
		/// The run ends at wave idx: the MineRewardData row of every wave up to idx (Index the wave)
		/// paid, the best record kept; a run (not a ticket replay) with a better wave than today's
		/// also becomes the account's entry on today's board (mineDay: its day, wave, saved time and lines).
		/// </summary>
		void MineReward(Call c)
		{
			Player p = c.Player;
			int wave = c.Int("idx");
			JsonData mine = J.Child(p.Account, "mine");
			if (wave > J.Int(mine, "bestWaveRecord"))
				mine["bestWaveRecord"] = wave;
			JsonData t = J.Child(p.Account, "mineTicket");
			if (c.Api == "__mine_reward_by_ticket")
				SpendTicket(t, (int)CONTENT_PRICE_TYPE.MINE);
			JsonData items = J.Arr();
			JsonData rows = tables.Rows("MineRewardData");
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Int(rows[i], "Index") <= wave)
					items.Add(RewardItem(J.Int(rows[i], "EventType"), J.Int(rows[i], "ClassType"), J.Int(rows[i], "RewardCount")));
			}
			if (J.Has(p.Account, "mineData"))
			{
				JsonData day = J.Has(p.Account, "mineDay") ? p.Account["mineDay"] : null;
				if (day == null || J.Str(day["day"]) != ClientDay(Call.Now()) || wave > J.Int(day, "idx"))
				{
					JsonData d = p.Account["mineData"];
					day = J.Obj();
					day["day"] = ClientDay(Call.Now());
					day["idx"] = wave;
					day["playTime"] = J.Int(d, "playTime");
					day["playList"] = List(d, "playList");
					day["holdList"] = List(d, "holdList");
					p.Account["mineDay"] = day;
				}
				((System.Collections.IDictionary)p.Account).Remove("mineData");
			}
			c.Set("rewardList", Grant(p, items));
			c.Set("remainTicket", t);
		}

		/// <summary>The day of a time as the client names its boards and counts its daily limits (yyyy-MM-dd at its UTC+9).</summary>
		static string ClientDay(long secs)
		{
			return DateTimeOffset.FromUnixTimeSeconds(secs).UtcDateTime.AddHours(9).ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// The board mine/mine.{day} (MineRankingAck): the entries of that day of the accounts with a
		/// nickname, best wave first: ranking, score (the wave) and context (nick, party level, wave, time, lines).
		/// With an account given, only that account's entry (MineRankingGet), or null when it has none.
		/// </summary>
		JsonData MineRanking(string day, Player mine = null)
		{
			List<Player> players = Ranked("partyLv").FindAll(p => J.Has(p.Account, "mineDay") && J.Str(p.Account["mineDay"]["day"]) == day);
			players.Sort((a, b) => J.Int(b.Account["mineDay"], "idx").CompareTo(J.Int(a.Account["mineDay"], "idx")));
			JsonData ranker = J.Arr();
			foreach (Player p in players)
			{
				JsonData d = p.Account["mineDay"];
				JsonData context = J.Obj();
				context["nick"] = J.Str(p.Account["nick"]);
				context["partyLv"] = J.Int(p.Account, "partyLv");
				context["idx"] = J.Int(d, "idx");
				context["playTime"] = J.Int(d, "playTime");
				context["playList"] = List(d, "playList");
				context["holdList"] = List(d, "holdList");
				JsonData r = J.Obj();
				r["ranking"] = ranker.Count + 1;
				r["score"] = J.Int(d, "idx");
				r["context"] = context;
				ranker.Add(r);
				if (p == mine)
					return r;
			}
			return mine == null ? ranker : null;
		}

		/// <summary>A fallen hero back: one revival ticket taken.</summary>
		void MineRevival(Call c)
		{
			Player p = c.Player;
			JsonData t = J.Child(p.Account, "mineRevivalTicket");
			SpendTicket(t, (int)CONTENT_PRICE_TYPE.MINE_REVIVAL);
			p.Account["mineRevivalCount"] = J.Int(p.Account, "mineRevivalCount") + 1;
			c.Set("revivalCount", J.Int(p.Account, "mineRevivalCount"));
			c.Set("remainTicket", t);
		}

		/// <summary>
		/// _buy_ticket: count tickets of ContentPrice row idx (11 entry, 12 revival), each at
		/// Price + PriceInc per ticket bought today, at most PriceMax; BuyMax a day.
		/// </summary>
		void TicketBuy(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			int count = c.Int("count");
			JsonData row = tables.Row("ContentPrice", "Index", idx);
			string member = idx == (int)CONTENT_PRICE_TYPE.MINE ? "mineTicket" : idx == (int)CONTENT_PRICE_TYPE.MINE_REVIVAL ? "mineRevivalTicket" : null;
			if (row == null || member == null || count <= 0)
				throw new ApiError("__invalid_param");
			JsonData t = J.Child(p.Account, member);
			long now = Call.Now();
			int bought = now / 86400 == J.Long(t, "_d2") / 86400 ? J.Int(t, "_b") : 0;
			if (bought + count > J.Int(row, "BuyMax"))
				throw new ApiError("__buy_max");
			BigInteger cost = 0;
			for (int i = 0; i < count; i++)
				cost += Math.Min(J.Int(row, "Price") + J.Int(row, "PriceInc") * (bought + i), J.Int(row, "PriceMax"));
			Spend(p, (int)ASSET.DIAMOND, cost);
			t["_c"] = J.Int(t, "_c") + count;
			t["_b"] = bought + count;
			t["_d2"] = now;
			c.Set("ticket", t);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, cost));
			c.Set("serverTime", now);
		}
	}
}
