// Stand-in for the game server (online service): the PvP apis (tickets, opponent, match start and
// end). There is no matchmaking here: the opponent is the account's own stored team (a mirror
// match), answered with the account's own data.
using System;
using System.Numerics;
using System.Text;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterPvP()
		{
			handlers["_pvp_buy_ticket"] = PvPTicketBuy;
			handlers["_pvp_next_get"] = PvPNextGet;
			handlers["_pvp_game_start"] = PvPGameStart;
			handlers["_pvp_game_end"] = PvPGameEnd;
			handlers["_rank_data_get"] = RankDataGet;
		}

		/// <summary>
		/// Tickets for diamonds, priced from ContentPrice 2 (see BuyTickets). The lobby counts the
		/// day's buys by the ticket's _g, so the buy sets it to now.
		/// </summary>
		void PvPTicketBuy(Call c)
		{
			J.Child(c.Player.Account, "pvpTicket")["_g"] = Call.Now();
			BuyTickets(c, "pvpTicket", (int)CONTENT_PRICE_TYPE.PVP);
		}

		/// <summary>An opponent for a player with a ticket and a team: the account itself.</summary>
		void PvPNextGet(Call c)
		{
			Player p = c.Player;
			if (TicketCount(J.Child(p.Account, "pvpTicket"), (int)CONTENT_PRICE_TYPE.PVP) <= 0)
				throw new ApiError("__not_enough_ticket");
			if (!J.Has(J.Child(p.Account, "pvp"), "team") || p.Account["pvp"]["team"].Count == 0)
				throw new ApiError("__not_set_pvp_team");
			c.Set("isUse", false);
			c.Set("uid", long.Parse(p.Uid));
		}

		/// <summary>
		/// The match begins (next: the opponent's uid in base64): one ticket is spent and the reply
		/// carries the opponent's account, a key the end must carry and the time it must end by.
		/// </summary>
		void PvPGameStart(Call c)
		{
			Player p = c.Player;
			string uid = Encoding.UTF8.GetString(Convert.FromBase64String(c.Str("next") ?? string.Empty));
			if (uid != p.Uid)
				throw new ApiError("__invalid_param");
			JsonData ticket = J.Child(p.Account, "pvpTicket");
			SpendTicket(ticket, (int)CONTENT_PRICE_TYPE.PVP);
			JsonData pvp = J.Child(p.Account, "pvp");
			pvp["gameKey"] = Guid.NewGuid().ToString("N");
			c.Set("gameKey", J.Str(pvp["gameKey"]));
			c.Set("ttl", Call.Now() + 3600);
			c.Set("account", JsonMapper.ToObject(J.Json(p.Account)));
			// GameStats.Result of the opponent's team: no stat bonuses on top of the heroes' own.
			JsonData stats = J.Obj();
			JsonData chars = J.Obj();
			JsonData team = pvp["team"];
			for (int i = 0; i < team.Count; i++)
			{
				JsonData ch = J.Obj();
				ch["stats"] = J.Obj();
				ch["passive"] = J.Obj();
				chars[J.Int(team[i]).ToString()] = ch;
			}
			stats["account"] = J.Obj();
			stats["chars"] = chars;
			stats["shops"] = J.Obj();
			stats["costume"] = J.Obj();
			stats["pets"] = J.Obj();
			c.Set("stats", stats);
			c.Set("ticket", ticket);
			c.Set("ranking", PvPRanking(p));
		}

		/// <summary>
		/// The match ends: win (1) when every opponent hero is down and a player hero stands, loss
		/// (2) when every player hero is down, else a draw (3). The record keeps the count, the
		/// points move by the result (PvPPoints), and the box is the PvPReward row's of the
		/// player's league and new ranking.
		/// </summary>
		void PvPGameEnd(Call c)
		{
			Player p = c.Player;
			JsonData pvp = J.Child(p.Account, "pvp");
			if (!J.Has(pvp, "gameKey") || J.Str(pvp["gameKey"]) != c.Str("gameKey"))
				throw new ApiError("__invalid_game_key");
			pvp.Remove("gameKey");
			bool playerUp = Standing(c.Request, "player");
			bool opponentUp = Standing(c.Request, "opponent");
			int result = playerUp && !opponentUp ? 1 : (!playerUp ? 2 : 3);
			string field = result == 1 ? "win" : (result == 2 ? "lose" : "tie");
			pvp[field] = J.Int(pvp, field) + 1;
			// The opponent is the account's own team here: its points are the player's own.
			int before = J.Int(pvp, "points");
			pvp["points"] = PvPPoints(before, before, result);
			int ranking = PvPRanking(p);

			// The match also pays time on the x3 game speed buff (Shop 12): CONST
			// PvP_Reward_Speedx3_time minutes more on its TTL (seconds).
			JsonData buff = J.Child(p.Map("shops"), "12");
			buff["_i"] = 12;
			if (!J.Has(buff, "_l")) buff["_l"] = 1;
			buff["_t"] = J.Long(buff, "_t") + Const("PvP_Reward_Speedx3_time") * 60;
			if (!J.Has(buff, "_c")) buff["_c"] = 0;
			if (!J.Has(buff, "time")) buff["time"] = 0;
			c.Set("pvpResult", result);
			c.Set("point", J.Int(pvp, "points") - before);
			c.Set("pvp", pvp);
			c.Set("diamond", p.AssetAck((int)ASSET.DIAMOND, 0));
			int box = PvPBox(J.Int(pvp, "league"), ranking);
			JsonData inven = p.Map("boxInven");
			inven[box.ToString()] = J.Int(inven, box.ToString()) + 1;
			c.Set("boxID", box);
			c.Set("buff", buff);
			c.Set("ranking", ranking);
		}

		/// <summary>
		/// The points after a match (the Elo rule, factor 32): the result's score (win 1, draw
		/// 1/2, loss 0) less the expected one for the two players' points; never below 0.
		/// </summary>
		static int PvPPoints(int own, int opponent, int result)
		{
			double score = result == 1 ? 1 : (result == 2 ? 0 : 0.5);
			double expected = 1 / (1 + Math.Pow(10, (opponent - own) / 400.0));
			return Math.Max(0, own + (int)Math.Round(32 * (score - expected)));
		}

		/// <summary>The player's PvP place among the stored accounts: 1 + those with more points.</summary>
		int PvPRanking(Player p)
		{
			int points = J.Int(J.Child(p.Account, "pvp"), "points");
			int ranking = 1;
			foreach (Player q in store.Players)
			{
				if (J.Int(J.Child(q.Account, "pvp"), "points") > points)
					ranking++;
			}
			return ranking;
		}

		/// <summary>
		/// The first box (RewardBox) of the league's PvPReward row whose RankMin..RankMax holds the
		/// ranking; below every row, the league's last row's.
		/// </summary>
		int PvPBox(int league, int ranking)
		{
			JsonData last = null;
			foreach (JsonData row in tables.Rows("PvPReward"))
			{
				if (J.Int(row, "League") != league)
					continue;
				last = row;
				if (J.Int(row, "RankMin") <= ranking && ranking <= J.Int(row, "RankMax"))
					break;
			}
			if (last == null)
				throw new ApiError("__invalid_param");
			return J.Int(last["RewardBox"][0]);
		}

		/// <summary>
		/// The player's ranking (RankDataGet; 0: not ranked): for PvP (rankType 1) its place once it
		/// has played (PvPRanking, as the match results say), its league and group, whose top list
		/// the client reads from the S3 files; for the kingdom (5) its place.
		/// </summary>
		void RankDataGet(Call c)
		{
			c.Set("ranking", 0);
			if (c.Int("rankType") == (int)App.Net.RankDataGet.Req.RankType.PvP)
			{
				// RankDataGet.PvPAck: the reply type depends on rankType (Apis.cs names the base Ack).
				JsonData pvp = J.Child(c.Player.Account, "pvp");
				if (J.Int(pvp, "win") + J.Int(pvp, "lose") + J.Int(pvp, "tie") > 0)
					c.Reply["ranking"] = PvPRanking(c.Player);
				c.Reply["league"] = J.Int(pvp, "league");
				c.Reply["group"] = 0;
			}
			else if (c.Int("rankType") == 5)
			{
				// The capsule kingdom board: the player's place among the stored accounts.
				c.Reply["ranking"] = Ranked("capsuleKingdomStage").IndexOf(c.Player) + 1;
				c.Reply["stageNo"] = J.Int(c.Player.Account, "capsuleKingdomStage");
				c.Reply["level"] = J.Int(c.Player.Account, "partyLv");
			}
		}

		/// <summary>Whether a hero of the side (player or opponent: idx -> hp text) still has hp.</summary>
		static bool Standing(JsonData req, string side)
		{
			if (!J.Has(req, side))
				return false;
			foreach (string key in req[side].Keys)
			{
				if (J.Big(J.Str(req[side][key])) > 0)
					return true;
			}
			return false;
		}
	}
}
