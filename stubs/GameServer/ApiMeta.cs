// Stand-in for the game server (online service): the meta apis (issue 24 and the inbox of issue 23):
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
			JsonData inbox = Inbox(p);
			JsonData list = J.Arr();
			for (int i = 0; i < inbox.Count; i++)
			{
				JsonData mail = inbox[i];
				if ((!all && J.Long(mail, "gid") != gid) || J.Int(mail, "state") != 1)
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

		void EventGet(Call c)
		{
			c.Set("version", EventVersion);
			c.Set("events", J.Obj());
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

		/// <summary>The events the account joins: today's attendance; no payment or collection events run here.</summary>
		void EventJoin(Call c)
		{
			Player p = c.Player;
			c.Set("items", J.Arr());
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
		/// The S3 ranking files ({branch}/rank/...), zipped as the client reads them. The daily stage
		/// ranking (stage/stage.rank.{yyMMdd}, RankTopList.DailyStageAck) ranks the accounts of the
		/// known sessions that have a nickname by their highest stage. Other boards: null (the CDN
		/// answers them empty).
		/// </summary>
		public string RankFile(string path)
		{
			string[] parts = (path ?? string.Empty).Trim('/').Split('/');
			if (parts.Length != 4 || parts[1] != "rank" || parts[2] != "stage" || !parts[3].StartsWith("stage.rank."))
				return null;
			List<Player> players = new List<Player>();
			lock (store.Sync)
			{
				foreach (Session s in store.Sessions)
				{
					if (s.Player != null && !players.Contains(s.Player) && !string.IsNullOrEmpty(J.Str(s.Player.Account["nick"])))
						players.Add(s.Player);
				}
				players.Sort((a, b) => J.Int(b.Account, "maxLv").CompareTo(J.Int(a.Account, "maxLv")));
				JsonData ranker = J.Arr();
				for (int i = 0; i < players.Count && i < 100; i++)
				{
					JsonData r = J.Obj();
					r["ranking"] = i + 1;
					r["nick"] = J.Str(players[i].Account["nick"]);
					r["level"] = J.Int(players[i].Account, "partyLv");
					r["maxLv"] = J.Int(players[i].Account, "maxLv");
					r["dayNum"] = 1;
					ranker.Add(r);
				}
				JsonData file = J.Obj();
				file["ttl"] = Call.Now() + 600;
				file["ranker"] = ranker;
				return Core.Utils.Zlib.Zip(file.ToJson());
			}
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
