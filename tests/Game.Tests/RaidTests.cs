using System.Reflection;
using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The guild raid as the Player drives it from the guild chat side panel's raid button.</summary>
	[Collection("Game")]
	public class RaidTests
	{
		static string Send(Session s, string json)
		{
			Api api = (Api)typeof(Server).GetField("api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameHost.Server);
			return api.Handle(s, json);
		}

		/// <summary>
		/// The client joins a new public guild of another account (as GuildTests does), whose master
		/// then makes the player an ADMIN (the grade that may open a raid); the game's own GuildGet loads that.
		/// </summary>
		static Session JoinAGuildAsAdmin()
		{
			Session master = JoinAGuild();
			MakeAdmin(master);
			return master;
		}

		static void MakeAdmin(Session master)
		{
			Assert.Contains("success", Send(master, "{\"api\":\"_guild_mem_edit\",\"tid\":2,\"uuid\":\"" + Global.Data.User.GuildUUID + "\",\"grade\":2}"));
			bool done = false;
			Global.Data.Guild.Get(delegate(System.Exception e, App.Net.AckBase a) { done = true; });
			Assert.True(GameHost.RunUntil(() => done, 10));
		}

		static Session JoinAGuild()
		{
			if (Global.Data.Guild.Data != null)
			{
				bool left = false;
				Global.Data.Guild.Out(delegate(System.Exception e, App.Net.AckBase a) { left = true; });
				Assert.True(GameHost.RunUntil(() => left, 10));
				Global.Manager.UI.Panel.ResetChating(false);
			}
			Session master = new Session();
			master.Player = GameHost.Server.Store.Create();
			master.Player.SetAsset((int)ASSET.DIAMOND, 100000);
			Send(master, "{\"api\":\"_guild_open\",\"tid\":1,\"name\":\"Raid" + master.Player.Uid + "\",\"joinType\":1,\"minLv\":0}");
			long gid = J.Long(J.Child(master.Player.Account, "guild"), "gid");
			bool done = false;
			Global.Data.Guild.Join(gid, delegate(System.Exception e, App.Net.AckBase a) { done = true; });
			Assert.True(GameHost.RunUntil(() => done && Global.Data.Guild.Data != null, 10));
			return master;
		}

		/// <summary>The raid panel through the chat side panel's raid button (which closes the chat).</summary>
		static void OpenRaidPanel()
		{
			UnityEngine.GameObject chat = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.GUILD_CHATING_PANEL);
			if (chat != null)
				chat.GetComponent<BasePanel>().EndPanel();
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_CHATING_PANEL);
			GameHost.Wait(1);
			GameHost.Click("GOGuildRaidBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPanel/MainPanel/LeftGrp/LBBossName") != null, 10), GameHost.Dump(null));
		}

		static void CloseRaidPanel()
		{
			GameHost.Click("RaidPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.RAID_PANEL) == null, 10), GameHost.Dump(null));
		}

		// The raid button shows the guild's first boss at full HP; an ADMIN's open button
		// opens grade 1 on the guild (one of the day's opens); the party is set and saved; the
		// fight in the Raid scene kills the boss (the grade is cleared) and the result goes back to the stage.
		[Fact]
		public void OpenARaidSetThePartyAndFight()
		{
			GameHost.Start();
			JoinAGuildAsAdmin();
			OpenRaidPanel();
			Assert.Equal("Slime", GameHost.Find("RaidPanel/MainPanel/LeftGrp/LBBossName").GetComponent<UILabel>().text);
			Assert.NotNull(GameHost.Find("RaidPanel/MainPanel/BtnGrp/GOOpenRaidBtn"));

			GameHost.Click("RaidPanel/MainPanel/BtnGrp/GOOpenRaidBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPanel/MainPanel/BtnGrp/GOOpenRaidBtn") == null && GameHost.Find("RaidPanel/MainPanel/BtnGrp/GORaidBattleBtn") != null, 10), GameHost.Dump(null));
			string info = Send(new Session { Player = GameHost.Account }, "{\"api\":\"_raid_boss_info\",\"tid\":9}");
			Assert.Contains("\"state\":1", info);
			Assert.Contains("\"openNum\":1", info);
			Assert.Contains("\"2001\":\"1000\"", info);

			// The party: the edit button opens the editor, a hero of the list goes into main slot 1,
			// save stores it on the account (under the Guild_Raid row's Index) and the battle button wakes.
			GameHost.Click("RaidPanel/MainPanel/BtnGrp/GOPartyEditBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPartyPanel/MainPanel/GOCharGrid") != null, 10), GameHost.Dump(null));
			UnityEngine.GameObject hero = GameHost.Find("RaidPartyPanel/MainPanel/GOCharGrid").transform.GetChild(0).gameObject;
			UICamera.Click(hero);
			GameHost.Wait(1);
			Assert.Equal("1/5", GameHost.Find("RaidPartyPanel/MainPanel/MainPartyGrp/LBMainPartyNum").GetComponent<UILabel>().text);
			GameHost.Click("RaidPartyPanel/MainPanel/GOPartyEditBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPartyPanel/MainPanel") == null, 10), GameHost.Dump(null));
			Assert.Equal(1, GameHost.Account.Account["raids"]["1"]["join"].Count);
			Assert.Null(GameHost.Find("RaidPanel/MainPanel/BtnGrp/GORaidBattleBtn/SPRaidBattleBtnDeactivate"));

			// The fight: battle and yes (RaidBossBegin) load the Raid scene and its HUD; the end
			// (RaidBossEnd) stores the boss's HP and the hero's damage, the result panel shows and its
			// quit goes back to the stage.
			GameHost.Click("RaidPanel/MainPanel/BtnGrp/GORaidBattleBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ConfirmPanel/MainPanel/GOBtnGrpReverse/GOYesBtnGrpReverse") != null, 10), GameHost.Dump(null));
			GameHost.Click("ConfirmPanel/MainPanel/GOBtnGrpReverse/GOYesBtnGrpReverse");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidMainPanel") != null, 120), GameHost.Dump(null));
			Assert.Equal("Raid", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidResultPanel/MainPanel/GOQuitBtnGrp") != null, 240), GameHost.Dump(null));
			info = Send(new Session { Player = GameHost.Account }, "{\"api\":\"_raid_boss_info\",\"tid\":10}");
			Assert.Contains("\"2001\":\"0\"", info);
			Assert.Contains("\"state\":2", info);
			Assert.Contains("\"maxLv\":1", info);
			GameHost.Click("RaidResultPanel/MainPanel/GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 60), GameHost.Dump(null));
		}

		// Opening and cancelling: a plain member's open button is covered and sends nothing (the
		// server refuses it too); an ADMIN opens, cancels (RaidBossNow finds no fight, then yes sends
		// RaidBossCancel: the raid failed) and the day's one open is spent, so the button is covered again.
		[Fact]
		public void OnlyElitesAndAdminsOpenAndCancelOncePerDay()
		{
			const string Open = "RaidPanel/MainPanel/BtnGrp/GOOpenRaidBtn";
			GameHost.Start();
			Session master = JoinAGuild();
			OpenRaidPanel();
			Assert.NotNull(GameHost.Find(Open + "/SPOpenRaidDeactivate"));
			GameHost.Click(Open);
			GameHost.Wait(1);
			Assert.Contains("__guild_not_permission", Send(new Session { Player = GameHost.Account }, "{\"api\":\"_raid_boss_open\",\"tid\":9,\"idx\":1}"));
			Assert.Contains("\"raid\":null", Send(master, "{\"api\":\"_raid_boss_info\",\"tid\":9}"));
			CloseRaidPanel();

			MakeAdmin(master);
			OpenRaidPanel();
			Assert.Null(GameHost.Find(Open + "/SPOpenRaidDeactivate"));
			GameHost.Click(Open);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPanel/MainPanel/BtnGrp/GORaidEndBtn") != null, 10), GameHost.Dump(null));
			GameHost.Click("RaidPanel/MainPanel/BtnGrp/GORaidEndBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ConfirmPanel/MainPanel/GOBtnGrp/GOYesBtnGrp") != null, 10), GameHost.Dump(null));
			GameHost.Click("ConfirmPanel/MainPanel/GOBtnGrp/GOYesBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Open + "/SPOpenRaidDeactivate") != null, 10), GameHost.Dump(null));
			string info = Send(master, "{\"api\":\"_raid_boss_info\",\"tid\":10}");
			Assert.Contains("\"state\":3", info);
			Assert.Contains("\"openNum\":1", info);
			CloseRaidPanel();
		}

		// The guild home's raid: after an ADMIN's open from the raid panel, the guild home
		// (GuildInfoGet: the stored raid) shows the raid on with its boss's grade, and the day's one
		// open spent (its ticket gone).
		[Fact]
		public void GuildHomeShowsTheOpenRaidAndTheDaysOpens()
		{
			GameHost.Start();
			JoinAGuildAsAdmin();
			OpenRaidPanel();
			GameHost.Click("RaidPanel/MainPanel/BtnGrp/GOOpenRaidBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPanel/MainPanel/BtnGrp/GORaidEndBtn") != null, 10), GameHost.Dump(null));
			CloseRaidPanel();

			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_CHATING_PANEL);
			GameHost.Wait(1);
			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp/GORaidOnGrp") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("GuildInfoGrp/GORaidOffGrp"));
			Assert.Equal("Lv.1", GameHost.Find("GuildInfoGrp/GORaidOnGrp/LBRaidLevel").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find("GuildInfoGrp/SPOpenTicket01"));
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null, 10), GameHost.Dump(null));
		}

		/// <summary>A fight of a member sent straight to the server: its begin, and its end leaving the boss hp.</summary>
		static void Fight(Session s, string hp)
		{
			string begin = Send(s, "{\"api\":\"_raid_boss_begin\",\"tid\":20,\"idx\":1}");
			string key = LitJson.JsonMapper.ToObject(begin)["gameKey"].ToString();
			Assert.Contains("success", Send(s, "{\"api\":\"_raid_boss_end\",\"tid\":21,\"gameKey\":\"" + key + "\",\"boss\":2001,\"hp\":\"" + hp + "\"}"));
		}

		// Side panels: the info button pages through the rules (UI_RAID_31..34, back to the
		// first); the ranking button shows only once a raid is open, and lists the members by their
		// damage to it (RaidBossInfo joins), the largest first.
		[Fact]
		public void RaidInfoPagesAndTheDamageRankListsTheMembers()
		{
			const string Info = "RaidInfoPanel/MainPanel/";
			GameHost.Start();
			Session master = JoinAGuildAsAdmin();
			OpenRaidPanel();
			GameHost.Click("RaidPanel/MainPanel/GOInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "LBInfoContent") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_RAID_31", HeroTests.Text(Info + "LBInfoContent"));
			GameHost.Click(Info + "GOInfoContentNextBtnGrp");
			Assert.Equal("UI_RAID_32", HeroTests.Text(Info + "LBInfoContent"));
			for (int i = 0; i < 3; i++)
				GameHost.Click(Info + "GOInfoContentNextBtnGrp");
			Assert.Equal("UI_RAID_31", HeroTests.Text(Info + "LBInfoContent"));
			GameHost.Click(Info + "GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info) == null, 5), GameHost.Dump(null));

			Assert.Null(GameHost.Find("RaidPanel/MainPanel/GORankingBtn"));
			GameHost.Click("RaidPanel/MainPanel/BtnGrp/GOOpenRaidBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPanel/MainPanel/GORankingBtn") != null, 10), GameHost.Dump(null));
			CloseRaidPanel();
			Fight(master, "700");
			Fight(new Session { Player = GameHost.Account }, "200");

			OpenRaidPanel();
			GameHost.Click("RaidPanel/MainPanel/GORankingBtn");
			string rows = "RaidDamageRankPanel/MainPanel/GORankGrid/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(rows + GameHost.Account.Uid) != null, 5), GameHost.Dump(null));
			Assert.Equal("1", HeroTests.Text(rows + GameHost.Account.Uid + "/LBRank"));
			Assert.Equal(Global.Data.User.Nick, HeroTests.Text(rows + GameHost.Account.Uid + "/LBName"));
			Assert.Equal("500", HeroTests.Text(rows + GameHost.Account.Uid + "/LBDamage"));
			Assert.Equal("2", HeroTests.Text(rows + master.Player.Uid + "/LBRank"));
			Assert.Equal("300", HeroTests.Text(rows + master.Player.Uid + "/LBDamage"));
			Assert.Equal(2, GameHost.Find(rows).GetComponentsInChildren<RaidDamageRankItem>(false).Length);
			GameHost.Click("RaidDamageRankPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidDamageRankPanel/MainPanel") == null, 5), GameHost.Dump(null));
			CloseRaidPanel();
		}

		// Practice: with an open raid and a party, the practice button shows the boss at full
		// HP; its start fights it in the Raid scene without the server (no RaidBossEnd: the boss keeps
		// its HP) and the result shows the practice note in place of the rewards.
		[Fact]
		public void PracticeFightsTheBossWithoutTheServer()
		{
			const string Btn = "RaidPanel/MainPanel/BtnGrp/";
			GameHost.Start();
			JoinAGuildAsAdmin();
			OpenRaidPanel();
			GameHost.Click(Btn + "GOOpenRaidBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Btn + "GOPracticeBtn") != null, 10), GameHost.Dump(null));
			bool party = GameHost.Find(Btn + "GOPracticeBtn/SPPracticeBtnDeactivate") != null;
			if (party)
			{
				GameHost.Click(Btn + "GOPracticeBtn");
				GameHost.Wait(1);
				Assert.Null(GameHost.Find("RaidPracticeInfoPanel/MainPanel"));
				GameHost.Click(Btn + "GOPartyEditBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPartyPanel/MainPanel/GOCharGrid") != null, 10), GameHost.Dump(null));
				UICamera.Click(GameHost.Find("RaidPartyPanel/MainPanel/GOCharGrid").transform.GetChild(0).gameObject);
				GameHost.Click("RaidPartyPanel/MainPanel/GOPartyEditBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidPartyPanel/MainPanel") == null, 10), GameHost.Dump(null));
			}
			Assert.Null(GameHost.Find(Btn + "GOPracticeBtn/SPPracticeBtnDeactivate"));
			GameHost.Click(Btn + "GOPracticeBtn");
			string info = "RaidPracticeInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info + "GOStartRaidBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_Character_0041 Slime", HeroTests.Text(info + "LBBossName"));
			Assert.Equal("1A (100.00%)", HeroTests.Text(info + "GOBossHP/LBHPNum"));

			GameHost.Click(info + "GOStartRaidBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidMainPanel") != null, 120), GameHost.Dump(null));
			Assert.Equal(1, Global.Data.User.RaidBegin.practice);
			// Rage: a charge spent on the hero comes back after one frame longer than two recovery
			// periods (Raid_Rage_Recover 1 s), as after a busy device.
			App.Game.Raid raid = (App.Game.Raid)Global.Manager.Battle.Now;
			Assert.True(GameHost.RunUntil(() => raid.State == STAGE_STATE.BATTLE && raid.RageCount == 1, 30), GameHost.Dump(null));
			GameHost.Click("RaidMainPanel/GOPartyGrp/1/GOFaceIconGrp");
			Assert.Equal(0, raid.RageCount);
			GameHost.LongFrame(3);
			Assert.True(GameHost.RunUntil(() => raid.RageCount == 1, 5), "the spent rage charge did not come back");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RaidResultPanel/MainPanel/GOQuitBtnGrp") != null, 240), GameHost.Dump(null));
			Assert.NotNull(GameHost.Find("RaidResultPanel/MainPanel/LBDes"));
			Assert.Null(GameHost.Find("RaidResultPanel/MainPanel/GOItemGrid"));
			Assert.Contains("\"2001\":\"1000\"", Send(new Session { Player = GameHost.Account }, "{\"api\":\"_raid_boss_info\",\"tid\":30}"));
			GameHost.Click("RaidResultPanel/MainPanel/GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 60), GameHost.Dump(null));
			// The party set here goes again (the fight test picks its own).
			if (party)
			{
				Global.Data.User.RaidJoins.Remove(1);
				GameHost.Account.Account["raids"].Remove("1");
			}
		}
	}
}
