// Stand-in for the game server (online service): the meta apis:
// nickname, options, coupons, inbox, events, achievements, rankings, share reward.
using System;
using System.Collections.Generic;
using System.Numerics;
using App.Enum;
using App.Net;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		/// <summary>
		/// The coupons this stand-in knows: code -> the diamonds its mail carries. The one code is
		/// the client's own event code (OptionPanel.eventQuizCode). Each account uses a code once.
		/// </summary>
		public static readonly Dictionary<string, int> Coupons = new Dictionary<string, int> { { "test$12$", 100 } };

		void RegisterMeta()
		{
			handlers["_nick_update"] = NickUpdate;
			handlers["_option_set"] = delegate(Call c) { c.Player.Account["option"] = J.From(c.Req<OptionSet.Req>().option); };
			handlers["_coupon_use"] = CouponUse;
			handlers["_inbox_list"] = delegate(Call c) { c.Set("iList", Inbox(c.Player)); };
			handlers["_inbox_accept"] = InboxAccept;
			handlers["_event_get"] = EventGet;
			handlers["_achieve_reward"] = AchieveReward;
			handlers["_event_join"] = EventJoin;
			handlers["_attend_join"] = AttendJoin;
			handlers["_with_draw"] = Withdraw;
		}

		/// <summary>The account reset: the account is gone; the session has none left.</summary>
		void Withdraw(Call c)
		{
			store.Remove(c.Player);
			c.Session.Player = null;
		}

		/// <summary>The first nickname is free; a later one costs CONST NickName_Price diamonds.</summary>
		void NickUpdate(Call c)
		{
			Player p = c.Player;
			string nick = c.Str("nick");
			if (string.IsNullOrEmpty(nick))
				throw new ApiError("__invalid_param");
			if (!string.IsNullOrEmpty(J.Str(p.Account["nick"])))
			{
				BigInteger price = J.Long(tables.Row("CONST", "Const", "NickName_Price"), "Value");
				Spend(p, (int)ASSET.DIAMOND, price);
				c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, price));
			}
			p.Account["nick"] = nick;
		}

		/// <summary>A known code, once per account: a mail with its diamonds goes to the inbox.</summary>
		void CouponUse(Call c)
		{
			Player p = c.Player;
			string code = c.Str("code") ?? string.Empty;
			int diamonds;
			if (!Coupons.TryGetValue(code, out diamonds))
				throw new ApiError("__no_coupon");
			JsonData used = J.Child(p.Account, "couponUsed");
			if (used.ContainsKey(code))
				throw new ApiError("__coupon_used");
			used[code] = Call.Now();
			JsonData items = J.Arr();
			items.Add(RewardItem((int)REWARD_TYPE.DIAMOND, 0, diamonds));
			SendMail(p, 0, "Coupon", code, items);
		}

		/// <summary>Account.inbox: the mails as InBox objects (state 1 new, 2 taken).</summary>
		static JsonData Inbox(Player p)
		{
			JsonData inbox = J.Has(p.Account, "inbox") ? p.Account["inbox"] : null;
			if (inbox == null || !inbox.IsArray)
				p.Account["inbox"] = inbox = J.Arr();
			return inbox;
		}

		static void SendMail(Player p, int category, string title, string body, JsonData items)
		{
			JsonData inbox = Inbox(p);
			JsonData mail = J.Obj();
			mail["gid"] = J.Long(p.Account, "nextMail") + 1;
			p.Account["nextMail"] = J.Long(mail, "gid");
			mail["category"] = category;
			mail["lang"] = 0;
			mail["title"] = title;
			mail["body"] = body;
			mail["state"] = 1;
			mail["date"] = DateTime.UtcNow.ToString("o");
			mail["uid"] = 0;
			mail["name"] = "GM";
			mail["items"] = items;
			inbox.Add(mail);
		}

		/// <summary>One mail by gid, or every new one (bEntire): its items granted, the mail marked taken.</summary>
		void InboxAccept(Call c)
		{
			Player p = c.Player;
			long gid = c.Long("gid");
			bool all = c.Int("bEntire") == 1;
			// Group 2 (the guild gift tab's claim-all) takes only the guild gifts and points (categories 15, 16).
			bool guild = c.Int("group") == 2;
			JsonData inbox = Inbox(p);
			JsonData list = J.Arr();
			for (int i = 0; i < inbox.Count; i++)
			{
				JsonData mail = inbox[i];
				if ((!all && J.Long(mail, "gid") != gid) || J.Int(mail, "state") != 1)
					continue;
				if (guild && J.Int(mail, "category") != 15 && J.Int(mail, "category") != 16)
					continue;
				mail["state"] = 2;
				JsonData reward = J.Obj();
				reward["gid"] = J.Long(mail, "gid").ToString();
				reward["items"] = Grant(p, J.Has(mail, "items") ? mail["items"] : null);
				list.Add(reward);
			}
			if (!all && list.Count == 0)
				throw new ApiError("__invalid_param");
			c.Set("rewardList", list);
		}

		/// <summary>
		/// The events this stand-in runs: one payment event (EventItem 1: category 2 shop event,
		/// the weekend group, from yesterday for 30 days), whose rewards wait for purchases
		/// worth its value.
		/// </summary>
		void EventGet(Call c)
		{
			c.Set("version", EventVersion);
			JsonData payment = J.Obj();
			long today = Call.Now() / 86400 * 86400;
			payment["idx"] = 1;
			payment["begin"] = today - 86400;
			payment["end"] = today + 30 * 86400;
			payment["category"] = 2;
			payment["group"] = (int)PAYMENT_EVENT_GROUP_TYPE.WEEKENDS;
			payment["value"] = 10000;
			payment["image"] = 1;
			payment["rewards"] = J.Arr();
			payment["rewards"].Add(RewardItem((int)REWARD_TYPE.DIAMOND, 0, 100));
			JsonData events = J.Obj();
			events["1"] = payment;
			c.Set("events", events);
		}

		/// <summary>
		/// Account.attend {group, dayNum, rewards, isReward, reset, date}: the attendance of the
		/// CapsuleAttend group 2 (the everyday one); a new day moves to the next RewardDay that has
		/// rows (back to day 1 after the last) and makes today's reward claimable.
		/// </summary>
		JsonData Attend(Player p)
		{
			JsonData a = J.Child(p.Account, "attend");
			long today = Call.Now() / 86400;
			if (!J.Has(a, "group"))
			{
				a["group"] = 2;
				a["dayNum"] = 0;
				a["reset"] = 0;
				a["rewards"] = J.Arr();
			}
			if (J.Long(a, "date") != today)
			{
				int day = J.Int(a, "dayNum") + 1;
				if (AttendRows(J.Int(a, "group"), day).Count == 0)
					day = 1;
				a["dayNum"] = day;
				a["isReward"] = 0;
				a["date"] = today;
			}
			return a;
		}

		JsonData AttendRows(int group, int day)
		{
			JsonData found = J.Arr();
			JsonData rows = tables.Rows("CapsuleAttend");
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Int(rows[i], "RewardGroup") == group && J.Int(rows[i], "RewardDay") == day)
					found.Add(rows[i]);
			}
			return found;
		}

		/// <summary>
		/// The events the account joins: Account.eventJoin (EventJoin.Item: a payment event's idx,
		/// the purchases counted as value, state), today's attendance, its alphabet collection.
		/// </summary>
		void EventJoin(Call c)
		{
			Player p = c.Player;
			c.Set("items", J.Has(p.Account, "eventJoin") ? p.Account["eventJoin"] : J.Arr());
			c.Set("alphabetEvent", AlphabetEvent(p));
			c.Set("attend", Attend(p));
			c.Set("accountState", J.Int(p.Account, "accountState"));
			c.Set("accountStateRewarded", AccountStateRewarded(p));
		}

		/// <summary>Today's attendance reward (the CapsuleAttend rows of the group and day), once a day.</summary>
		void AttendJoin(Call c)
		{
			Player p = c.Player;
			JsonData a = Attend(p);
			if (J.Int(a, "isReward") == 1)
				throw new ApiError("__attend_already");
			JsonData rows = AttendRows(J.Int(a, "group"), J.Int(a, "dayNum"));
			JsonData items = J.Arr();
			for (int i = 0; i < rows.Count; i++)
				items.Add(RewardItem(J.Int(rows[i], "EventType"), J.Int(rows[i], "ClassType"), J.Int(rows[i], "RewardCount")));
			a["isReward"] = 1;
			c.Set("rewards", Grant(p, items));
		}

		/// <summary>
		/// Account.achieves[idx] {idx, value, level}: a level whose goal (Achievement.AchLevel[level])
		/// the value has reached goes up one. The Achievement table names no reward, so none is given.
		/// </summary>
		void AchieveReward(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData row = tables.Row("Achievement", "ID", idx);
			JsonData achieves = p.Map("achieves");
			if (row == null || !achieves.ContainsKey(idx.ToString()))
				throw new ApiError("__invalid_param");
			JsonData ach = achieves[idx.ToString()];
			int level = J.Int(ach, "level");
			if (level >= J.Int(row, "MaxLevel"))
				throw new ApiError("__achieve_max");
			if (J.Int(ach, "value") < J.Int(row["AchLevel"][level]))
				throw new ApiError("__achieve_value");
			ach["level"] = level + 1;
			c.Set("achieve", ach);
			c.Set("rewards", J.Arr());
		}

		/// <summary>
		/// The S3 ranking files ({branch}/rank/...), zipped as the client reads them, made from the
		/// accounts of the known sessions that have a nickname: the daily stage ranking
		/// (stage/stage.rank.{yyMMdd}, RankTopList.DailyStageAck) by highest stage, the capsule
		/// kingdom ranking (kingdom/kingdom.rank, KingdomAck) by cleared kingdom stage, the candy
		/// rankings of the guild season (candy/candy.rank.user.{season}, CandyUserAck: players by the
		/// candy they gathered; candy.rank.guild.{season}, CandyGuildAck: every guild by its candy),
		/// the defense mode boards (mine/mine.{day}, MineRanking). Other files: null (the CDN
		/// answers them empty).
		/// </summary>
		public string RankFile(string path)
		{
			string[] parts = (path ?? string.Empty).Trim('/').Split('/');
			if (parts.Length != 4 || parts[1] != "rank")
				return null;
			string board = parts[2] + "/" + parts[3];
			lock (store.Sync)
			{
				JsonData ranker = J.Arr();
				if (board.StartsWith("stage/stage.rank."))
				{
					foreach (Player p in Ranked("maxLv"))
					{
						JsonData r = Ranker(ranker, p);
						r["maxLv"] = J.Int(p.Account, "maxLv");
						r["dayNum"] = 1;
					}
				}
				else if (board == "kingdom/kingdom.rank")
				{
					foreach (Player p in Ranked("capsuleKingdomStage"))
						Ranker(ranker, p)["stageNo"] = J.Int(p.Account, "capsuleKingdomStage");
				}
				else if (board.StartsWith("candy/candy.rank.user."))
				{
					foreach (Player p in Ranked("candy"))
						Ranker(ranker, p)["candy"] = p.Account["candy"];
				}
				else if (board.StartsWith("candy/candy.rank.guild."))
				{
					List<JsonData> list = new List<JsonData>(guilds.Values);
					list.Sort((a, b) => Candy(b).CompareTo(Candy(a)));
					foreach (JsonData g in list)
					{
						JsonData r = J.Obj();
						r["ranking"] = ranker.Count + 1;
						r["gid"] = J.Long(g, "gid");
						r["guildName"] = J.Str(g["name"]);
						r["guildEmblem"] = g["emblem"];
						r["joinNum"] = g["joins"].Count;
						r["candy"] = g["candy"];
						ranker.Add(r);
					}
				}
				else if (board.StartsWith("mine/mine."))
					ranker = MineRanking(board.Substring(10));
				else
					return null;
				JsonData file = J.Obj();
				file["ttl"] = Call.Now() + 600;
				file["ranker"] = ranker;
				return Core.Utils.Zlib.Zip(file.ToJson());
			}
		}

		/// <summary>The accounts of the known sessions with a nickname and some of what field counts, most first (at most 100).</summary>
		List<Player> Ranked(string field)
		{
			List<Player> players = new List<Player>();
			foreach (Session s in store.Sessions)
			{
				if (s.Player != null && !players.Contains(s.Player) && !string.IsNullOrEmpty(J.Str(s.Player.Account["nick"])) && Score(s.Player, field) > 0)
					players.Add(s.Player);
			}
			players.Sort((a, b) => Score(b, field).CompareTo(Score(a, field)));
			return players.Count > 100 ? players.GetRange(0, 100) : players;
		}

		/// <summary>A number field of the account, or (candy) the sum of its candy map.</summary>
		static long Score(Player p, string field)
		{
			return field == "candy" ? (J.Has(p.Account, "candy") ? Candy(p.Account) : 0) : J.Long(p.Account, field);
		}

		/// <summary>The candy of a guild or an account (its "candy" map: type -> count) summed.</summary>
		static long Candy(JsonData holder)
		{
			long sum = 0;
			JsonData candy = holder["candy"];
			foreach (string key in candy.Keys)
				sum += J.Long(candy, key);
			return sum;
		}

		/// <summary>A player's row of a board: its place, nickname and party level.</summary>
		static JsonData Ranker(JsonData ranker, Player p)
		{
			JsonData r = J.Obj();
			r["ranking"] = ranker.Count + 1;
			r["nick"] = J.Str(p.Account["nick"]);
			r["level"] = J.Int(p.Account, "partyLv");
			ranker.Add(r);
			return r;
		}

		/// <summary>App.Net.RewardItem {type (REWARD_TYPE), value, count}.</summary>
		static JsonData RewardItem(int type, int value, int count)
		{
			JsonData r = J.Obj();
			r["type"] = type;
			r["value"] = value;
			r["count"] = count;
			return r;
		}

		/// <summary>
		/// Gives a reward list's assets (gold, diamonds, stones, or an asset by value; _result is the
		/// asset's total now) and weapons (value: the Arms ID) to the account.
		/// </summary>
		static JsonData Grant(Player p, JsonData items)
		{
			JsonData done = J.Arr();
			for (int i = 0; items != null && i < items.Count; i++)
			{
				JsonData r = RewardItem(J.Int(items[i], "type"), J.Int(items[i], "value"), J.Int(items[i], "count"));
				int asset = 0;
				switch ((REWARD_TYPE)J.Int(r, "type"))
				{
					case REWARD_TYPE.GOLD: asset = (int)ASSET.GOLD; break;
					case REWARD_TYPE.DIAMOND: asset = (int)ASSET.DIAMOND; break;
					case REWARD_TYPE.STONE: asset = (int)ASSET.STONE; break;
					case REWARD_TYPE.ASSET: asset = J.Int(r, "value"); break;
				}
				if (asset != 0)
					r["_result"] = J.Text(p.AddAsset(asset, J.Int(r, "count")));
				if (J.Int(r, "type") == (int)REWARD_TYPE.WEAPON || J.Int(r, "type") == (int)REWARD_TYPE.ARMS)
					AddWeapon(p, J.Int(r, "value"), J.Int(r, "count"));
				done.Add(r);
			}
			return done;
		}
	}
}
