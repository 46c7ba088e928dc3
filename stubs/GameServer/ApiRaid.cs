// Stand-in for the game server (online service): the guild raid apis (the guild's raid boss:
// open, cancel, who fights now, the member's team, a fight's begin and end). The raid is kept on
// the guild (raidBoss, raidOpenNum, raidOpenDate, raidMaxLv); a boss's HP is its Monster HP times
// the Guild_Raid row's HPRate.
using System;
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterRaid()
		{
			handlers["_raid_boss_info"] = delegate(Call c) { RaidInfo(c, MyGuild(c.Player)); };
			handlers["_raid_boss_open"] = RaidBossOpen;
			handlers["_raid_boss_cancel"] = RaidBossCancel;
			handlers["_raid_boss_now"] = delegate(Call c) { MyGuild(c.Player); c.Set("now", null); };
			handlers["_raid_boss_team"] = RaidBossTeam;
			handlers["_raid_boss_begin"] = RaidBossBegin;
			handlers["_raid_boss_end"] = RaidBossEnd;
		}

		/// <summary>The RaidBossInfo payload: the guild's raid (null when none is open) and its counts.</summary>
		void RaidInfo(Call c, JsonData g)
		{
			c.Set("raid", J.Has(g, "raidBoss") ? g["raidBoss"] : null);
			c.Set("openDate", J.Long(g, "raidOpenDate"));
			c.Set("openNum", J.Int(g, "raidOpenNum"));
			c.Set("maxLv", J.Int(g, "raidMaxLv"));
			c.Set("now", null);
		}

		/// <summary>The member may open or cancel a raid: grade ELITE or ADMIN (the panel's own check).</summary>
		static void RequireRaidGrade(JsonData g, Player p)
		{
			int grade = J.Int(Member(g, p.Uid), "grade");
			if (grade != (int)GUILD_MEM_GRD.ELITE && grade != (int)GUILD_MEM_GRD.ADMIN)
				throw new ApiError("__guild_not_permission");
		}

		static bool RaidActive(JsonData g)
		{
			return J.Has(g, "raidBoss") && J.Int(g["raidBoss"], "state") == (int)RaidState.ACTIVE;
		}

		/// <summary>Opens grade idx: every level's boss at full HP; one of the day's CONST Raid_Open_Count opens.</summary>
		void RaidBossOpen(Call c)
		{
			JsonData g = MyGuild(c.Player);
			RequireRaidGrade(g, c.Player);
			int grade = c.Int("idx");
			bool today = ClientDay(J.Long(g, "raidOpenDate")) == ClientDay(Call.Now());
			int opened = today ? J.Int(g, "raidOpenNum") : 0;
			if (RaidActive(g) || opened >= J.Long(tables.Row("CONST", "Const", "Raid_Open_Count"), "Value") || grade > J.Int(g, "raidMaxLv") + 1)
				throw new ApiError("__raid_not_open");
			JsonData boss = J.Obj();
			foreach (JsonData row in tables.Rows("Guild_Raid"))
			{
				if (J.Int(row, "RaidGrade") == grade)
					boss[J.Long(row, "BossID").ToString()] = J.Text(J.Long(tables.Row("Monster", "ID", J.Long(row, "BossID")), "HP") * (BigInteger)J.Long(row, "HPRate"));
			}
			if (boss.Count == 0)
				throw new ApiError("__invalid_param");
			JsonData raid = J.Obj();
			raid["grade"] = grade;
			raid["state"] = (int)RaidState.ACTIVE;
			raid["openDate"] = Call.Now();
			raid["opener"] = c.Player.Uid;
			raid["boss"] = boss;
			raid["joins"] = J.Arr();
			g["raidBoss"] = raid;
			g["raidOpenNum"] = opened + 1;
			g["raidOpenDate"] = Call.Now();
			RaidInfo(c, g);
		}

		/// <summary>Ends the open raid (state 3, failed); the opens of the day stay spent.</summary>
		void RaidBossCancel(Call c)
		{
			JsonData g = MyGuild(c.Player);
			RequireRaidGrade(g, c.Player);
			if (!RaidActive(g))
				throw new ApiError("__raid_closed");
			g["raidBoss"]["state"] = 3;
			RaidInfo(c, g);
		}

		/// <summary>
		/// The member's party (join, standBy) for the boss of grade idx: kept in the account's raids under
		/// that Guild_Raid row's Index (as the client keeps it), and the boss counted among the member's joins.
		/// </summary>
		void RaidBossTeam(Call c)
		{
			JsonData g = MyGuild(c.Player);
			JsonData row = null;
			foreach (JsonData r in tables.Rows("Guild_Raid"))
			{
				if (J.Int(r, "RaidGrade") == c.Int("idx") && J.Int(r, "BossID") == c.Int("boss"))
					row = r;
			}
			if (row == null)
				throw new ApiError("__invalid_param");
			J.Child(c.Player.Account, "raids")[J.Long(row, "Index").ToString()] = J.Child(c.Request, "team");
			if (RaidActive(g))
				J.Child(RaidJoin(g["raidBoss"], c.Player.Uid), "joins")[c.Int("boss").ToString()] = 1;
		}

		static JsonData RaidJoin(JsonData raid, string uid)
		{
			foreach (JsonData j in raid["joins"])
			{
				if (J.Str(j["uuid"]) == uid)
					return j;
			}
			JsonData join = J.Obj();
			join["uuid"] = uid;
			join["damage"] = "0";
			raid["joins"].Add(join);
			return join;
		}

		/// <summary>The first boss still alive, with its HP and a key the end must carry.</summary>
		void RaidBossBegin(Call c)
		{
			JsonData g = MyGuild(c.Player);
			if (!RaidActive(g))
				throw new ApiError("__raid_closed");
			JsonData raid = g["raidBoss"];
			string boss = null;
			foreach (string id in raid["boss"].Keys)
			{
				if (boss == null && J.Big(J.Str(raid["boss"][id])) > 0)
					boss = id;
			}
			JsonData join = RaidJoin(raid, c.Player.Uid);
			join["gameKey"] = Guid.NewGuid().ToString("N");
			join["lastJoin"] = Call.Now();
			c.Set("practice", 0);
			c.Set("gameKey", J.Str(join["gameKey"]));
			c.Set("ttl", Call.Now() + 3600);
			c.Set("battle", null);
			c.Set("boss", int.Parse(boss));
			c.Set("hp", J.Str(raid["boss"][boss]));
		}

		/// <summary>The fight's end: the boss's HP and the member's damage are stored; all bosses down clears the grade.</summary>
		void RaidBossEnd(Call c)
		{
			JsonData g = MyGuild(c.Player);
			if (!RaidActive(g))
				throw new ApiError("__raid_closed");
			JsonData raid = g["raidBoss"];
			JsonData join = RaidJoin(raid, c.Player.Uid);
			if (!J.Has(join, "gameKey") || J.Str(join["gameKey"]) != c.Str("gameKey"))
				throw new ApiError("__invalid_param");
			join["gameKey"] = string.Empty;
			string boss = c.Int("boss").ToString();
			BigInteger hp = BigInteger.Max(0, J.Big(c.Str("hp") ?? "0"));
			BigInteger dealt = BigInteger.Max(0, J.Big(J.Str(raid["boss"][boss])) - hp);
			raid["boss"][boss] = J.Text(hp);
			join["damage"] = J.Text(J.Big(J.Str(join["damage"])) + dealt);
			int killed = 0;
			foreach (string id in raid["boss"].Keys)
			{
				if (J.Big(J.Str(raid["boss"][id])) <= 0)
					killed++;
			}
			if (killed == raid["boss"].Count)
			{
				raid["state"] = 2;
				g["raidMaxLv"] = Math.Max(J.Int(g, "raidMaxLv"), J.Int(raid, "grade"));
			}
			// The fight pays the Guild_Raid row's battle box and minutes on the x3 game speed buff
			// (Shop 12), as the result panel shows them; no raid points or diamonds here.
			JsonData row = null;
			foreach (JsonData r in tables.Rows("Guild_Raid"))
			{
				if (J.Int(r, "RaidGrade") == J.Int(raid, "grade") && J.Long(r, "BossID").ToString() == boss)
					row = r;
			}
			Player p = c.Player;
			int box = J.Int(row, "BattleRewardBox");
			JsonData inven = p.Map("boxInven");
			inven[box.ToString()] = J.Int(inven, box.ToString()) + 1;
			JsonData buff = J.Child(p.Map("shops"), "12");
			buff["_i"] = 12;
			if (!J.Has(buff, "_l")) buff["_l"] = 1;
			buff["_t"] = J.Long(buff, "_t") + long.Parse(J.Str(row["BattleRewardSpeedx3"]) ?? "0") * 60;
			if (!J.Has(buff, "_c")) buff["_c"] = 0;
			if (!J.Has(buff, "time")) buff["time"] = 0;
			c.Set("point", p.AssetAck((int)ASSET.RAID_POINT, 0));
			c.Set("diamond", p.AssetAck((int)ASSET.DIAMOND, 0));
			c.Set("boxID", box);
			c.Set("buff", buff);
			c.Set("killed", killed);
			c.Set("bossNum", raid["boss"].Count);
		}
	}
}
