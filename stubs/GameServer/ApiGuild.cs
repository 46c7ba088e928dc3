// Stand-in for the game server (online service): the guild apis (jobs 33-39). The guilds are kept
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
		long nextGid;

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
			handlers["_guild_gold_get"] = delegate(Call c) { MyGuild(c.Player); c.Set("golds", 0L); };
			handlers["_guild_mem_edit"] = GuildMemEdit;
			handlers["_guild_chat_send"] = GuildChatSend;
			handlers["_guild_chat_list"] = GuildChatList;
			handlers["_guild_inbox_send"] = delegate(Call c) { RequireGrade(c.Player, 3); };
			handlers["_guild_vote"] = delegate(Call c) { MyGuild(c.Player); };
			handlers["_guild_contribution"] = delegate(Call c) { MyGuild(c.Player); c.Set("season", 0); c.Set("data", J.Obj()); };
			handlers["_guild_shop_info"] = delegate(Call c) { MyGuild(c.Player); c.Set("shops", J.Arr()); };
			handlers["_user_summary"] = UserSummary;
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

		/// <summary>The member's grade (App.Enum.GUILD_MEM_GRD: 0 normal .. 3 master); a lower one is refused.</summary>
		void RequireGrade(Player p, int grade)
		{
			JsonData m = Member(MyGuild(p), p.Uid);
			if (m == null || J.Int(m, "grade") != grade)
				throw new ApiError("__guild_not_permission");
		}

		static JsonData NewMember(Player p, int grade)
		{
			JsonData m = J.Obj();
			m["uuid"] = p.Uid;
			m["nick"] = J.Has(p.Account, "nick") ? p.Account["nick"] : (JsonData)string.Empty;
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
			c.Set("version", J.Long(g, "version"));
		}

		/// <summary>The guilds whose name holds the text asked for, 20 a page (pageNo from 1).</summary>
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
			c.Set("iList", list);
		}

		/// <summary>
		/// Joins as a member (grade 0) when the guild has room (CONST Guild_Max_Member) and the
		/// party level reaches its minLv.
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
			g["joins"].Add(NewMember(p, 0));
			J.Child(p.Account, "guild")["gid"] = J.Long(g, "gid");
			c.Set("grade", 0);
		}

		/// <summary>Leaves the guild; the last member out closes it.</summary>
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
			if (joins.Count == 0)
				guilds.Remove(J.Long(g, "gid"));
			J.Child(p.Account, "guild")["gid"] = 0;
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
			g["version"] = 1;
			g["joins"] = J.Arr();
			g["joins"].Add(NewMember(p, 3));
			guilds[J.Long(g, "gid")] = g;
			guildChats[J.Long(g, "gid")] = J.Arr();
			J.Child(p.Account, "guild")["gid"] = J.Long(g, "gid");
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, price));
		}

		/// <summary>The master's edit: each field the request sets (emblem, notice, joinType, minLv).</summary>
		void GuildInfoEdit(Call c)
		{
			RequireGrade(c.Player, 3);
			JsonData g = MyGuild(c.Player);
			if (J.Has(c.Request, "emblem") && c.Request["emblem"] != null) g["emblem"] = c.Request["emblem"];
			if (c.Str("notice") != null) g["notice"] = c.Str("notice");
			if (c.Int("joinType") >= 0) g["joinType"] = c.Int("joinType");
			if (c.Int("minLv") >= 0) g["minLv"] = c.Int("minLv");
			g["version"] = J.Long(g, "version") + 1;
		}

		void GuildInfoGet(Call c)
		{
			JsonData m = Member(MyGuild(c.Player), c.Player.Uid);
			c.Set("grade", J.Int(m, "grade"));
			c.Set("boss", J.Obj());
			c.Set("openDate", 0L);
			c.Set("openNum", 0);
			c.Set("golds", 0L);
		}

		/// <summary>The master sets a member's grade.</summary>
		void GuildMemEdit(Call c)
		{
			RequireGrade(c.Player, 3);
			JsonData m = Member(MyGuild(c.Player), c.Str("uuid"));
			if (m == null)
				throw new ApiError("__guild_not_member");
			m["grade"] = c.Int("grade");
		}

		/// <summary>A chat line (type 0) with a new message id; also the guild's lastMid.</summary>
		void GuildChatSend(Call c)
		{
			Player p = c.Player;
			JsonData g = MyGuild(p);
			JsonData item = J.Obj();
			item["date"] = Call.Now();
			item["type"] = 0;
			item["mid"] = Guid.NewGuid().ToString("N");
			item["uuid"] = p.Uid;
			item["nick"] = J.Has(p.Account, "nick") ? p.Account["nick"] : (JsonData)string.Empty;
			item["msg"] = c.Str("msg") ?? string.Empty;
			item["argv"] = J.Arr();
			guildChats[J.Long(g, "gid")].Add(item);
			g["lastMid"] = item["mid"];
			c.Set("mid", item["mid"]);
		}

		/// <summary>The chat lines after mid (dir 1), or before it (else); all of them without a mid.</summary>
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
				if (at < 0 || (c.Int("dir") == 1 ? i > at : i < at))
					chats.Add(all[i]);
			}
			c.Set("chats", chats);
		}

		/// <summary>Another player's card; only this account is known here.</summary>
		void UserSummary(Call c)
		{
			Player p = c.Player;
			if (c.Str("nick") != (J.Has(p.Account, "nick") ? J.Str(p.Account["nick"]) : null))
				throw new ApiError("__user_not_found");
			c.Set("nick", c.Str("nick"));
			c.Set("reborn", J.Int(J.Child(p.Account, "reborn"), "count"));
			c.Set("assets", J.Child(p.Account, "_assets"));
			c.Set("lastAccess", Call.Now());
			c.Set("stats", J.Obj());
			c.Set("partyLv", J.Int(p.Account, "partyLv"));
			c.Set("maxLv", J.Int(p.Account, "maxLv"));
		}
	}
}
