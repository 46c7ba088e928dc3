// Stand-in for the game server (online service): the guild apis. The guilds are kept
// in memory for the server's life, as the JSON of the client's App.Net.Guild with its chat list;
// the account keeps its guild id (account.guild.gid).
using System;
using System.Collections.Generic;
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		readonly Dictionary<long, JsonData> guilds = new Dictionary<long, JsonData>();
		readonly Dictionary<long, JsonData> guildChats = new Dictionary<long, JsonData>();
		long nextGid, nextMid;
		// Each guild's gold and its master shop buys of today (idx -> {idx, count, date}).
		readonly Dictionary<long, BigInteger> guildGolds = new Dictionary<long, BigInteger>();
		readonly Dictionary<long, JsonData> guildShops = new Dictionary<long, JsonData>();
		// The members ("gid/uid") who took their mimic reward.
		readonly HashSet<string> mimicRewards = new HashSet<string>();

		void RegisterGuild()
		{
			handlers["_guild_get"] = GuildGet;
			handlers["_guild_list"] = GuildList;
			handlers["_guild_summary"] = delegate(Call c) { c.Set("guild", FindGuild(c.Long("gid"))); };
			handlers["_guild_join"] = GuildJoin;
			handlers["_guild_out"] = GuildOut;
			handlers["_guild_open"] = GuildOpen;
			handlers["_guild_info_edit"] = GuildInfoEdit;
			handlers["_guild_info_get"] = GuildInfoGet;
			handlers["_guild_gold_get"] = delegate(Call c) { c.Set("golds", (long)GuildGold(c.Player)); };
			handlers["_guild_mem_edit"] = GuildMemEdit;
			handlers["_guild_chat_send"] = GuildChatSend;
			handlers["_guild_chat_list"] = GuildChatList;
			handlers["_guild_inbox_send"] = GuildInboxSend;
			handlers["_guild_vote"] = GuildVote;
			handlers["_guild_contribution"] = GuildContribution;
			handlers["_guild_shop_info"] = GuildShopInfo;
			handlers["_guild_shop_buy"] = GuildShopBuy;
			handlers["_guild_arm_donation"] = GuildArmDonation;
			handlers["_guild_golden_bell"] = GuildGoldenBell;
			handlers["_ore_challenge_set"] = OreChallengeSet;
			handlers["_user_summary"] = UserSummary;
			handlers["_guild_mimic_candy"] = GuildMimicCandy;
			// The members new in the season's recruiting time: the stand-in keeps no join times, so all.
			handlers["_guild_mimic_joins"] = delegate(Call c) { c.Set("count", MyGuild(c.Player)["joins"].Count); };
			handlers["_guild_mimic_reward"] = GuildMimicReward;
		}

		/// <summary>Account.guild.gid: 0 outside a guild.</summary>
		static long GuildId(Player p)
		{
			return J.Long(J.Child(p.Account, "guild"), "gid");
		}

		JsonData FindGuild(long gid)
		{
			JsonData g;
			if (!guilds.TryGetValue(gid, out g))
				throw new ApiError("__guild_not_found");
			return g;
		}

		JsonData MyGuild(Player p)
		{
			long gid = GuildId(p);
			if (gid == 0 || !guilds.ContainsKey(gid))
				throw new ApiError("__guild_not_joined");
			return guilds[gid];
		}

		static JsonData Member(JsonData guild, string uid)
		{
			JsonData joins = guild["joins"];
			for (int i = 0; i < joins.Count; i++)
			{
				if (J.Str(joins[i]["uuid"]) == uid)
					return joins[i];
			}
			return null;
		}

		/// <summary>The member's grade (App.Enum.GUILD_MEM_GRD: 1 master .. 4 normal); a lower one is refused.</summary>
		void RequireGrade(Player p, int grade)
		{
			JsonData m = Member(MyGuild(p), p.Uid);
			if (m == null || J.Int(m, "grade") != grade)
				throw new ApiError("__guild_not_permission");
		}

		static string Nick(Player p)
		{
			return J.Has(p.Account, "nick") ? J.Str(p.Account["nick"]) : string.Empty;
		}

		static JsonData NewMember(Player p, int grade)
		{
			JsonData m = J.Obj();
			m["uuid"] = p.Uid;
			m["nick"] = Nick(p);
			m["grade"] = grade;
			m["partyLv"] = J.Int(p.Account, "partyLv");
			m["maxLv"] = J.Int(p.Account, "maxLv");
			return m;
		}

		void GuildGet(Call c)
		{
			JsonData g = MyGuild(c.Player);
			c.Set("guild", g);
			c.Set("uuid", c.Player.Uid);
			// The guild the player gathers mimic candy for: its own.
			c.Set("mimicGid", J.Long(g, "gid"));
			c.Set("bReward", mimicRewards.Contains(J.Long(g, "gid") + "/" + c.Player.Uid) ? 1 : 0);
			c.Set("impeach", J.Long(Member(g, c.Player.Uid), "impeach"));
			c.Set("version", J.Long(g, "version"));
		}

		/// <summary>
		/// The guilds whose name holds the text asked for, 20 a page (pageNo from 1). A search that
		/// finds none answers __guild_no_rows (GuildJoinListPanel shows UI_GUILD_006); the plain
		/// list (no text: GuildChatingPanel's join button, which takes any error for a failure) is
		/// answered even when empty.
		/// </summary>
		void GuildList(Call c)
		{
			string name = c.Str("name") ?? string.Empty;
			int page = Math.Max(1, c.Int("pageNo"));
			JsonData list = J.Arr();
			int n = 0;
			foreach (JsonData g in guilds.Values)
			{
				if (!J.Str(g["name"]).Contains(name) || n++ < (page - 1) * 20 || list.Count >= 20)
					continue;
				JsonData item = J.Obj();
				item["gid"] = g["gid"];
				item["name"] = g["name"];
				item["emblem"] = g["emblem"];
				item["joinType"] = g["joinType"];
				item["minLv"] = g["minLv"];
				item["joinNum"] = g["joins"].Count;
				item["points"] = g["points"];
				list.Add(item);
			}
			if (list.Count == 0 && name.Length > 0)
				throw new ApiError("__guild_no_rows");
			c.Set("iList", list);
		}

		/// <summary>
		/// A public guild (GUILD_JOIN_TYPE.PUBLIC) with room (CONST Guild_Max_Member) takes the player at once
		/// as a member (GUILD_MEM_GRD.NORMAL) and answers APPROVE; any other guild keeps the
		/// request waiting for its master (a JOIN_REQ chat line; answered with NORMAL).
		/// </summary>
		void GuildJoin(Call c)
		{
			Player p = c.Player;
			if (GuildId(p) != 0)
				throw new ApiError("__guild_already_joined");
			JsonData g = FindGuild(c.Long("gid"));
			if (g["joins"].Count >= Const("Guild_Max_Member"))
				throw new ApiError("__guild_member_full");
			if (J.Int(p.Account, "partyLv") < J.Int(g, "minLv"))
				throw new ApiError("__guild_not_enough_level");
			if (J.Int(g, "joinType") != (int)GUILD_JOIN_TYPE.PUBLIC)
			{
				J.Child(p.Account, "waitGuild")[J.Long(g, "gid").ToString()] = Call.Now() + 259200;
				Chat(g, p, GUILD_MSG_TYPE.JOIN_REQ, string.Empty);
				c.Set("grade", (int)GUILD_MEM_GRD.NORMAL);
				return;
			}
			g["joins"].Add(NewMember(p, (int)GUILD_MEM_GRD.NORMAL));
			J.Child(p.Account, "guild")["gid"] = J.Long(g, "gid");
			Chat(g, p, GUILD_MSG_TYPE.JOIN, string.Empty);
			c.Set("grade", (int)GUILD_MEM_GRD.APPROVE);
		}

		/// <summary>Leaves the guild (a QUIT chat line).</summary>
		void GuildOut(Call c)
		{
			Player p = c.Player;
			JsonData g = MyGuild(p);
			JsonData joins = J.Arr();
			for (int i = 0; i < g["joins"].Count; i++)
			{
				if (J.Str(g["joins"][i]["uuid"]) != p.Uid)
					joins.Add(g["joins"][i]);
			}
			g["joins"] = joins;
			J.Child(p.Account, "guild")["gid"] = 0;
			Chat(g, p, GUILD_MSG_TYPE.QUIT, string.Empty, Nick(p), Nick(p));
		}

		/// <summary>A new guild with the player as master, for CONST Guild_Settle_Price diamonds.</summary>
		void GuildOpen(Call c)
		{
			Player p = c.Player;
			if (GuildId(p) != 0)
				throw new ApiError("__guild_already_joined");
			string name = c.Str("name");
			if (string.IsNullOrEmpty(name))
				throw new ApiError("__invalid_param");
			foreach (JsonData other in guilds.Values)
			{
				if (J.Str(other["name"]) == name)
					throw new ApiError("__guild_name_exist");
			}
			BigInteger price = Const("Guild_Settle_Price");
			Spend(p, (int)ASSET.DIAMOND, price);
			JsonData g = J.Obj();
			g["gid"] = ++nextGid;
			g["name"] = name;
			g["joinType"] = c.Int("joinType");
			g["minLv"] = c.Int("minLv");
			g["level"] = 1;
			g["notice"] = c.Str("notice") ?? string.Empty;
			g["emblem"] = J.Has(c.Request, "emblem") ? c.Request["emblem"] : J.Obj();
			g["points"] = 0;
			g["candy"] = J.Obj();
			g["bell"] = J.Obj();
			g["version"] = 1;
			g["joins"] = J.Arr();
			g["joins"].Add(NewMember(p, (int)GUILD_MEM_GRD.MASTER));
			guilds[J.Long(g, "gid")] = g;
			guildChats[J.Long(g, "gid")] = J.Arr();
			J.Child(p.Account, "guild")["gid"] = J.Long(g, "gid");
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, price));
		}

		/// <summary>The master's edit: each field the request sets (emblem, notice, joinType, minLv).</summary>
		void GuildInfoEdit(Call c)
		{
			RequireGrade(c.Player, (int)GUILD_MEM_GRD.MASTER);
			JsonData g = MyGuild(c.Player);
			if (J.Has(c.Request, "emblem") && c.Request["emblem"] != null) g["emblem"] = c.Request["emblem"];
			if (c.Str("notice") != null) g["notice"] = c.Str("notice");
			if (c.Int("joinType") >= 0) g["joinType"] = c.Int("joinType");
			if (c.Int("minLv") >= 0) g["minLv"] = c.Int("minLv");
			g["version"] = J.Long(g, "version") + 1;
		}

		/// <summary>
		/// The guild raid as stored (RaidBossOpen): the open raid's grade and its bosses' HP (grade
		/// 0, no boss when none is being fought), the last open's date and the opens of that day.
		/// </summary>
		void GuildInfoGet(Call c)
		{
			JsonData g = MyGuild(c.Player);
			bool active = RaidActive(g);
			c.Set("grade", active ? J.Int(g["raidBoss"], "grade") : 0);
			c.Set("boss", active ? g["raidBoss"]["boss"] : J.Obj());
			c.Set("openDate", J.Long(g, "raidOpenDate"));
			c.Set("openNum", J.Int(g, "raidOpenNum"));
			c.Set("golds", (long)GuildGold(c.Player));
		}

		/// <summary>
		/// A guild mail (title, body; from the sender's nick) into the inbox of every member; the
		/// client offers it to every grade but the plain member's.
		/// </summary>
		void GuildInboxSend(Call c)
		{
			JsonData g = MyGuild(c.Player);
			if (J.Int(Member(g, c.Player.Uid), "grade") == (int)GUILD_MEM_GRD.NORMAL)
				throw new ApiError("__guild_not_permission");
			foreach (JsonData m in g["joins"])
			{
				Player to = PlayerByUid(J.Str(m["uuid"]));
				if (to == null)
					continue;
				SendMail(to, 0, c.Str("title") ?? string.Empty, c.Str("body") ?? string.Empty, J.Arr());
				JsonData inbox = Inbox(to);
				inbox[inbox.Count - 1]["name"] = Nick(c.Player);
			}
		}

		/// <summary>The member's vote (idx, value) on the master, kept with its time (GuildGet's impeach).</summary>
		void GuildVote(Call c)
		{
			JsonData m = Member(MyGuild(c.Player), c.Player.Uid);
			J.Child(m, "votes")[c.Int("idx").ToString()] = c.Int("value");
			m["impeach"] = Call.Now();
		}

		/// <summary>
		/// Each member's contribution of this week (prevIdx 0) by kind (1 candy, 2 raid, 3 return,
		/// 4 weapon), as the members keep it; none is kept for the weeks before.
		/// </summary>
		void GuildContribution(Call c)
		{
			JsonData g = MyGuild(c.Player);
			JsonData data = J.Obj();
			foreach (JsonData m in g["joins"])
				data[J.Str(m["uuid"])] = c.Int("prevIdx") == 0 ? J.Child(m, "contribution") : J.Obj();
			c.Set("season", J.Int(Season(), "idx") - c.Int("prevIdx"));
			c.Set("data", data);
		}

		/// <summary>
		/// The master's member edit: APPROVE takes in the player of a JOIN_REQ chat line (uuid is
		/// that line's mid), QUIT puts a member out; each is told with a _guild_mem_notify push.
		/// Any other grade is set on the member (an EDIT_MEM chat line).
		/// </summary>
		void GuildMemEdit(Call c)
		{
			RequireGrade(c.Player, (int)GUILD_MEM_GRD.MASTER);
			JsonData g = MyGuild(c.Player);
			long gid = J.Long(g, "gid");
			int grade = c.Int("grade");
			string uuid = c.Str("uuid");
			if (grade == (int)GUILD_MEM_GRD.APPROVE)
			{
				JsonData req = null;
				foreach (JsonData line in guildChats[gid])
				{
					if (J.Str(line["mid"]) == uuid && J.Int(line, "type") == (int)GUILD_MSG_TYPE.JOIN_REQ)
						req = line;
				}
				Player joiner = req != null ? PlayerByUid(J.Str(req["uuid"])) : null;
				if (joiner == null || GuildId(joiner) != 0)
					throw new ApiError("__guild_not_member");
				g["joins"].Add(NewMember(joiner, (int)GUILD_MEM_GRD.NORMAL));
				J.Child(joiner.Account, "guild")["gid"] = gid;
				joiner.Account["waitGuild"] = J.Obj();
				MemNotify(joiner, gid, grade);
				Chat(g, joiner, GUILD_MSG_TYPE.JOIN, string.Empty);
				return;
			}
			JsonData m = Member(g, uuid);
			if (m == null)
				throw new ApiError("__guild_not_member");
			if (grade != (int)GUILD_MEM_GRD.QUIT)
			{
				m["grade"] = grade;
				Chat(g, c.Player, GUILD_MSG_TYPE.EDIT_MEM, string.Empty, Nick(c.Player), J.Str(m["nick"]), grade.ToString());
				return;
			}
			JsonData joins = J.Arr();
			foreach (JsonData other in g["joins"])
			{
				if (J.Str(other["uuid"]) != uuid)
					joins.Add(other);
			}
			g["joins"] = joins;
			Player quit = PlayerByUid(uuid);
			if (quit != null)
			{
				J.Child(quit.Account, "guild")["gid"] = 0;
				MemNotify(quit, gid, grade);
				Chat(g, quit, GUILD_MSG_TYPE.QUIT, string.Empty, Nick(c.Player), Nick(quit));
			}
		}

		/// <summary>A stored player, by uid.</summary>
		Player PlayerByUid(string uid)
		{
			foreach (Player p in store.Players)
			{
				if (p.Uid == uid)
					return p;
			}
			return null;
		}

		void MemNotify(Player p, long gid, int grade)
		{
			JsonData n = J.Obj();
			n["api"] = "_guild_mem_notify";
			n["tid"] = 0;
			n["result"] = "success";
			n["gid"] = gid;
			n["grade"] = grade;
			PushTo(delegate(Player q) { return q == p; }, n.ToJson());
		}

		/// <summary>Sends text to the sockets of the players that match.</summary>
		void PushTo(Predicate<Player> to, string text)
		{
			foreach (Session s in store.Sessions)
			{
				if (s.Player != null && s.Push != null && to(s.Player))
					s.Push(text);
			}
		}

		/// <summary>
		/// A line of the guild's chat from player p; the guild's members get a _guild_chat_notify
		/// push (their client then asks for the new lines).
		/// </summary>
		JsonData Chat(JsonData g, Player p, GUILD_MSG_TYPE type, string msg, params string[] argv)
		{
			long gid = J.Long(g, "gid");
			JsonData item = J.Obj();
			item["date"] = Call.Now() * 1000;
			item["type"] = (int)type;
			// "<gid>.<n>": the client orders lines of the same second by the number after the dot.
			item["mid"] = gid + "." + (++nextMid);
			item["uuid"] = p.Uid;
			item["nick"] = Nick(p);
			item["msg"] = msg;
			item["argv"] = J.Arr();
			foreach (string a in argv)
				item["argv"].Add(a);
			guildChats[gid].Add(item);
			g["lastMid"] = item["mid"];
			JsonData n = J.Obj();
			n["api"] = "_guild_chat_notify";
			n["tid"] = 0;
			n["result"] = "success";
			n["gid"] = gid;
			n["mid"] = item["mid"];
			PushTo(delegate(Player q) { return GuildId(q) == gid; }, n.ToJson());
			return item;
		}

		void GuildChatSend(Call c)
		{
			Player p = c.Player;
			c.Set("mid", Chat(MyGuild(p), p, GUILD_MSG_TYPE.TEXT, c.Str("msg") ?? string.Empty)["mid"]);
		}

		/// <summary>The chat lines after mid (dir 1), or up to it (else); all of them without a mid.</summary>
		void GuildChatList(Call c)
		{
			JsonData g = MyGuild(c.Player);
			JsonData all = guildChats[J.Long(g, "gid")];
			string mid = c.Str("mid");
			int at = -1;
			for (int i = 0; i < all.Count; i++)
			{
				if (J.Str(all[i]["mid"]) == mid)
					at = i;
			}
			JsonData chats = J.Arr();
			for (int i = 0; i < all.Count; i++)
			{
				if (at < 0 || (c.Int("dir") == 1 ? i > at : i <= at))
					chats.Add(all[i]);
			}
			c.Set("chats", chats);
		}

		/// <summary>A player's card, by nick, among the stored players.</summary>
		void UserSummary(Call c)
		{
			Player p = null;
			foreach (Player q in store.Players)
			{
				if (Nick(q) == c.Str("nick"))
					p = q;
			}
			if (p == null)
				throw new ApiError("__user_not_found");
			c.Set("nick", Nick(p));
			c.Set("reborn", J.Int(J.Child(p.Account, "reborn"), "count"));
			c.Set("assets", J.Child(p.Account, "_assets"));
			// The last stage begin (the idle battle runs while the player is on); now without one.
			c.Set("lastAccess", J.Has(p.Account, "lastStage") ? J.Long(p.Account, "lastStage") : Call.Now());
			c.Set("stats", J.Obj());
			c.Set("partyLv", J.Int(p.Account, "partyLv"));
			c.Set("maxLv", J.Int(p.Account, "maxLv"));
		}

		BigInteger GuildGold(Player p)
		{
			MyGuild(p);
			BigInteger g;
			guildGolds.TryGetValue(GuildId(p), out g);
			return g;
		}

		/// <summary>Today's buys of the guild's master shop (an item bought on an earlier day counts 0).</summary>
		JsonData GuildShopToday(Player p)
		{
			MyGuild(p);
			JsonData shops;
			if (!guildShops.TryGetValue(GuildId(p), out shops))
				guildShops[GuildId(p)] = shops = J.Obj();
			foreach (string k in new List<string>(shops.Keys))
			{
				if (J.Long(shops[k], "date") / 86400 != Call.Now() / 86400)
					shops[k]["count"] = 0;
			}
			return shops;
		}

		void GuildShopInfo(Call c)
		{
			JsonData shops = GuildShopToday(c.Player);
			JsonData list = J.Arr();
			foreach (string k in shops.Keys)
				list.Add(shops[k]);
			c.Set("shops", list);
		}

		/// <summary>
		/// A master shop item (ArmsShop ShopType 4) bought by the guild's leaders (GUILD_MEM_GRD 1, 2,
		/// as the client checks) with guild gold (Price), DayLimit a day; answers the gold left and
		/// today's count. Its box contents go to every member as a guild gift mail (category 15).
		/// </summary>
		void GuildShopBuy(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData row = tables.Row("ArmsShop", "Index", idx);
			if (row == null || J.Int(row, "ShopType") != 4)
				throw new ApiError("__invalid_param");
			int grade = J.Int(Member(MyGuild(p), p.Uid), "grade");
			if (grade != (int)GUILD_MEM_GRD.MASTER && grade != (int)GUILD_MEM_GRD.ADMIN)
				throw new ApiError("__guild_not_permission");
			JsonData shops = GuildShopToday(p);
			JsonData item = shops.ContainsKey(idx.ToString()) ? shops[idx.ToString()] : J.Obj();
			int count = J.Int(item, "count");
			if (count >= J.Int(row, "DayLimit"))
				throw new ApiError("__shop_day_limit");
			BigInteger gold = GuildGold(p);
			if (gold < J.Long(row, "Price"))
				throw new ApiError("__not_enough_asset");
			guildGolds[GuildId(p)] = gold -= J.Long(row, "Price");
			item["idx"] = idx;
			item["count"] = count + 1;
			item["date"] = Call.Now();
			shops[idx.ToString()] = item;
			foreach (JsonData m in MyGuild(p)["joins"])
			{
				Player to = PlayerByUid(J.Str(m["uuid"]));
				if (to != null)
					SendMail(to, 15, J.Str(row["Name"]), string.Empty, BoxItems(row));
			}
			JsonData golds = J.Obj();
			golds["idx"] = (int)ASSET.GUILD_GOLD;
			golds["value"] = gold.ToString();
			golds["cost"] = J.Long(row, "Price").ToString();
			c.Set("golds", golds);
			c.Set("dayLimit", count + 1);
		}

		/// <summary>
		/// count of the weapon armIdx given to the guild: each gives the GuildGold row (GuildGoldType 4)
		/// of its RealGrade: GuildGoldValue points to today's donation (at most CONST WeaponDonation)
		/// and to the guild's gold, StoneValue stones to the giver.
		/// </summary>
		void GuildArmDonation(Call c)
		{
			Player p = c.Player;
			MyGuild(p);
			int count = c.Int("count");
			JsonData inven = p.Map("weaponInven");
			string key = c.Int("armIdx").ToString();
			JsonData arm = tables.Row("Arms", "ID", c.Int("armIdx"));
			if (count <= 0 || arm == null || !inven.ContainsKey(key) || J.Int(inven[key], "_c") < count)
				throw new ApiError("__invalid_param");
			JsonData gold = null;
			JsonData rows = tables.Rows("GuildGold");
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Int(rows[i], "GuildGoldType") == 4 && J.Int(rows[i], "GuildGoldOpt") == J.Int(arm, "RealGrade"))
					gold = rows[i];
			}
			if (gold == null)
				throw new ApiError("__invalid_param");
			JsonData donation = J.Child(J.Child(p.Account, "guild"), "donation");
			int points = J.Long(donation, "date") / 86400 == Call.Now() / 86400 ? J.Int(donation, "count") : 0;
			points += J.Int(gold, "GuildGoldValue") * count;
			if (points > (int)J.Long(tables.Row("CONST", "Const", "WeaponDonation"), "Value"))
				throw new ApiError("__donation_limit");
			inven[key]["_c"] = J.Int(inven[key], "_c") - count;
			guildGolds[GuildId(p)] = GuildGold(p) + J.Int(gold, "GuildGoldValue") * count;
			JsonData given = J.Child(Member(MyGuild(p), p.Uid), "contribution");
			given["4"] = J.Int(given, "4") + J.Int(gold, "GuildGoldValue") * count;
			long stone = (long)J.Int(gold, "StoneValue") * count;
			p.AddAsset((int)ASSET.STONE, stone);
			donation["count"] = points;
			donation["date"] = Call.Now();
			c.Set("donation", points);
			c.Set("remain", J.Int(inven[key], "_c"));
			c.Set("date", Call.Now());
			c.Set("stone", p.AssetAck((int)ASSET.STONE, stone));
		}

		/// <summary>
		/// A golden bell (Goldenbell row idx) bought for the guild, each bell once: with Price diamonds
		/// (asset 2; one such bell per member), or by the guild's leaders (grades 1, 2) with
		/// GuildGoldPrice guild gold (asset 10, as the client sends it). The guild keeps its buyer
		/// (a GOLDEN_BELL chat line).
		/// </summary>
		void GuildGoldenBell(Call c)
		{
			Player p = c.Player;
			JsonData g = MyGuild(p);
			int idx = c.Int("idx");
			int asset = c.Int("asset");
			JsonData row = tables.Row("Goldenbell", "ItemID", idx);
			JsonData bells = J.Child(g, "bell");
			if (row == null || bells.ContainsKey(idx.ToString()))
				throw new ApiError("__invalid_param");
			JsonData remain;
			if (asset == (int)ASSET.DIAMOND)
			{
				foreach (string k in bells.Keys)
				{
					if (J.Str(bells[k]["uuid"]) == p.Uid && J.Int(bells[k], "asset") == asset)
						throw new ApiError("__invalid_param");
				}
				Spend(p, asset, J.Long(row, "Price"));
				remain = p.AssetAck(asset, J.Long(row, "Price"));
			}
			else if (asset == 10)
			{
				int grade = J.Int(Member(g, p.Uid), "grade");
				if (grade != (int)GUILD_MEM_GRD.MASTER && grade != (int)GUILD_MEM_GRD.ADMIN)
					throw new ApiError("__guild_not_permission");
				BigInteger price = J.Long(row, "GuildGoldPrice");
				BigInteger gold = GuildGold(p);
				if (gold < price)
					throw new ApiError("__not_enough_asset");
				guildGolds[GuildId(p)] = gold -= price;
				remain = J.Obj();
				remain["idx"] = (int)ASSET.GUILD_GOLD;
				remain["value"] = gold.ToString();
				remain["cost"] = price.ToString();
			}
			else
				throw new ApiError("__invalid_param");
			JsonData bell = J.Obj();
			bell["uuid"] = p.Uid;
			bell["asset"] = asset;
			bells[idx.ToString()] = bell;
			Chat(g, p, GUILD_MSG_TYPE.GOLDEN_BELL, string.Empty, idx.ToString(), asset.ToString());
			c.Set("remain", remain);
			c.Set("bell", bell);
			c.Set("candyList", J.Arr());
		}

		/// <summary>
		/// The season's ore challenge of a guild member: a goal (a CandyReward row above the best
		/// candy record) for CONST OreChallenge_EntryFee diamonds; set in the reward period, it is
		/// the next season's.
		/// </summary>
		void OreChallengeSet(Call c)
		{
			Player p = c.Player;
			JsonData g = MyGuild(p);
			JsonData goal = tables.Row("CandyReward", "Index", c.Int("goalIndex"));
			int best = J.Int(p.Account, "bestCandyRecord");
			if (goal == null || J.Int(goal, "Artifact") <= best)
				throw new ApiError("__invalid_param");
			BigInteger fee = J.Long(tables.Row("CONST", "Const", "OreChallenge_EntryFee"), "Value");
			Spend(p, (int)ASSET.DIAMOND, fee);
			JsonData season = Season();
			JsonData ore = J.Obj();
			ore["seasonIdx"] = J.Int(season, "idx") + (J.Int(season, "state") == (int)GUILD_SEASON_STATE.REWARD ? 1 : 0);
			ore["goalIndex"] = c.Int("goalIndex");
			ore["previousBestCandyRecord"] = best;
			p.Account["oreChallenge"] = ore;
			Member(g, p.Uid)["oreChallengeGoalIdx"] = c.Int("goalIndex");
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, fee));
			c.Set("oreChallenge", ore);
		}

		/// <summary>
		/// A stage begin of a guild member while the season collects: the first stage above the
		/// account's best that a StageReward2 row names (StageMin, then every EverynStage up to
		/// StageMax; the first row naming it) carries the candy of the GuildCandy row in that row's
		/// place, in the account's stageReward (_m), unless it has its entry already.
		/// </summary>
		void CandyStage(Player p)
		{
			if (GuildId(p) == 0 || J.Int(Season(), "state") != (int)GUILD_SEASON_STATE.COLLECT)
				return;
			JsonData rows = tables.Rows("StageReward2");
			JsonData candies = tables.Rows("GuildCandy");
			JsonData map = p.Map("stageReward");
			int last = 0;
			for (int i = 0; i < rows.Count; i++)
				last = Math.Max(last, J.Int(rows[i], "StageMax"));
			for (int stage = J.Int(p.Account, "nowMax") + 1; stage <= last; stage++)
			{
				for (int i = 0; i < rows.Count && i < candies.Count; i++)
				{
					int min = J.Int(rows[i], "StageMin"), every = J.Int(rows[i], "EverynStage");
					if (stage < min || stage > J.Int(rows[i], "StageMax") || every <= 0 || (stage - min) % every != 0)
						continue;
					if (!map.ContainsKey(stage.ToString()))
					{
						JsonData r = J.Obj();
						r["_m"] = J.Int(candies[i], "CandyID");
						r["_b"] = 0;
						map[stage.ToString()] = r;
					}
					return;
				}
			}
		}

		/// <summary>
		/// A cleared stage's candy (its stageReward _m, then gone): one more of that asset on the
		/// account, on the member's and on the guild's candy counts; null when it has none.
		/// </summary>
		JsonData GatherCandy(Player p, int stageNo)
		{
			JsonData map = p.Map("stageReward");
			string key = stageNo.ToString();
			if (!map.ContainsKey(key))
				return null;
			int candy = J.Int(map[key], "_m");
			((System.Collections.IDictionary)map).Remove(key);
			if (candy == 0 || !guilds.ContainsKey(GuildId(p)))
				return null;
			JsonData g = guilds[GuildId(p)];
			foreach (JsonData counts in new JsonData[] { J.Child(Member(g, p.Uid), "candy"), J.Child(g, "candy") })
				counts[candy.ToString()] = J.Int(counts, candy.ToString()) + 1;
			p.AddAsset(candy, 1);
			return p.AssetAck(candy, 1);
		}

		/// <summary>The guild's candy counts, the member's own and the season.</summary>
		void GuildMimicCandy(Call c)
		{
			JsonData g = MyGuild(c.Player);
			c.Set("candy", J.Child(g, "candy"));
			c.Set("join", J.Child(Member(g, c.Player.Uid), "candy"));
			c.Set("season", Season());
		}

		/// <summary>
		/// The member's mimic reward, once, in the season's reward period: for each candy, as the
		/// guild's reward info shows it, the Index of the last CandyReward row whose count it reaches
		/// (GUILD_CANDY1: Epic, grade 3; GUILD_CANDY2: Legendry, grade 4; GUILD_CANDY3: Artifact,
		/// grade 5) of the guild weapon (Arms Guild 1) of that grade.
		/// </summary>
		void GuildMimicReward(Call c)
		{
			Player p = c.Player;
			JsonData m = Member(MyGuild(p), p.Uid);
			JsonData candy = J.Child(m, "candy");
			if (J.Int(Season(), "state") != (int)GUILD_SEASON_STATE.REWARD)
				throw new ApiError("__guild_not_reward_period");
			if (candy.Count == 0 || !mimicRewards.Add(GuildId(p) + "/" + p.Uid))
				throw new ApiError("__invalid_param");
			string[] column = { "Epic", "Legendry", "Artifact" };
			ASSET[] kinds = { ASSET.GUILD_CANDY1, ASSET.GUILD_CANDY2, ASSET.GUILD_CANDY3 };
			JsonData gains = J.Obj();
			for (int k = 0; k < column.Length; k++)
			{
				int have = J.Int(candy, ((int)kinds[k]).ToString());
				int count = 0;
				JsonData rows = tables.Rows("CandyReward");
				for (int i = 0; have > 0 && i < rows.Count && have >= J.Int(rows[i], column[k]); i++)
					count = J.Int(rows[i], "Index");
				JsonData arms = tables.Rows("Arms");
				for (int i = 0; count > 0 && i < arms.Count; i++)
				{
					if (J.Int(arms[i], "Grade") != 3 + k || J.Int(arms[i], "Guild") != 1)
						continue;
					AddWeapon(p, J.Int(arms[i], "ID"), count);
					gains[J.Int(arms[i], "ID").ToString()] = count;
					break;
				}
			}
			c.Set("gains", gains);
			c.Set("bestCandyRecord", J.Int(p.Account, "bestCandyRecord"));
		}
	}
}

