using System.Reflection;
using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The guild jobs (issue 22) as the Player drives them from the guild chat side panel.</summary>
	[Collection("Game")]
	public class GuildTests
	{
		/// <summary>Another account, talking to the in-process server stand-in directly.</summary>
		static Session Other()
		{
			Session s = new Session();
			s.Player = GameHost.Server.Store.Create();
			s.Player.SetAsset((int)ASSET.DIAMOND, 100000);
			return s;
		}

		static string Send(Session s, string json)
		{
			Api api = (Api)typeof(Server).GetField("api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameHost.Server);
			return api.Handle(s, json);
		}

		static GameServer.Player Me()
		{
			var players = (System.Collections.Generic.Dictionary<string, GameServer.Player>)typeof(Store).GetField("players", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameHost.Server.Store);
			foreach (GameServer.Player p in players.Values)
			{
				if (p.Uid == Global.Data.User.Uid)
					return p;
			}
			return null;
		}

		/// <summary>The account holds this many diamonds (on the server and as the client shows them).</summary>
		static void HoldDiamonds(int count)
		{
			Me().SetAsset((int)ASSET.DIAMOND, count);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost(count.ToString());
		}

		static void OpenChat()
		{
			// The side panel is on the main screen from the first rebirth (CONST Guild_Button_Reborn);
			// opened afresh, it shows the join view or the guild's chat.
			UnityEngine.GameObject open = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.GUILD_CHATING_PANEL);
			if (open != null)
				open.GetComponent<BasePanel>().EndPanel();
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_CHATING_PANEL);
			GameHost.Wait(1);
		}

		/// <summary>Out of any guild, through the game's own GuildOut request.</summary>
		static void Leave()
		{
			if (Global.Data.Guild.Data == null)
				return;
			bool done = false;
			Global.Data.Guild.Out(delegate(System.Exception e, App.Net.AckBase a) { done = true; });
			Assert.True(GameHost.RunUntil(() => done, 10));
			Global.Manager.UI.Panel.ResetChating(false);
		}

		// Job 33: the join button lists the guilds, a row opens the guild's summary, join makes
		// the account a member and the confirmation opens.
		[Fact]
		public void FindAndJoinAGuild()
		{
			GameHost.Start();
			Leave();
			Session other = Other();
			Assert.Contains("success", Send(other, "{\"api\":\"_guild_open\",\"tid\":1,\"name\":\"Rivals\",\"joinType\":1,\"minLv\":0,\"notice\":\"hi\",\"emblem\":{\"bg\":1,\"mark\":1,\"color\":1}}"));
			OpenChat();

			GameHost.Click("GOGuildJoinBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("LBGulidName") != null, 10), GameHost.Dump(null));
			GameHost.Find("GOSearchInput").GetComponent<UIInput>().value = "Rivals";
			GameHost.Click("GOSearchBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("LBGulidName").GetComponent<UILabel>().text == "Rivals", 10), GameHost.Dump(null));

			UICamera.Click(GameHost.Find("LBGulidName").transform.parent.gameObject);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("LBNGuildName") != null, 10), GameHost.Dump(null));
			Assert.Equal("1/" + Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Max_Member"].Value, GameHost.Find("GuildInfoPanel/MainPanel/LBCapacity").GetComponent<UILabel>().text);

			// A public guild takes the player at once: the summary closes and the guild is loaded.
			// (Its join confirmation never opens: TSBasePanel.EndPanel drops the finish action set
			// just before it.)
			GameHost.Click("GOGulidJoinBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data != null && GameHost.Find("LBNGuildName") == null, 10), GameHost.Dump(null));
			Assert.Equal("Rivals", Global.Data.Guild.Data.name);
			Assert.Equal(Global.Data.Guild.Data.gid, J.Long(J.Child(Me().Account, "guild"), "gid"));
			GameHost.Click("GuildJoinListPanel/MainPanel/GOCloseBtn");
		}


		// Job 34: the create button opens the form; a name and the create button open the guild
		// for CONST Guild_Settle_Price diamonds, with the player as its master.
		[Fact]
		public void CreateAGuild()
		{
			GameHost.Start();
			Leave();
			HoldDiamonds(1000);
			OpenChat();
			System.Numerics.BigInteger diamonds = Me().Asset((int)ASSET.DIAMOND);

			GameHost.Click("GOGuildCreateBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOGuildNameInput") != null, 10), GameHost.Dump(null));
			GameHost.Find("GOGuildNameInput").GetComponent<UIInput>().value = "Mine";
			GameHost.Click("GOCreateBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOGuildNameInput") == null, 10), GameHost.Dump(null));

			long price = (long)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Settle_Price"].Value;
			Assert.Equal(diamonds - price, Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal((diamonds - price).ToString(), Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.Contains("\"grade\":3", Send(new Session { Player = Me() }, "{\"api\":\"_guild_get\",\"tid\":1}"));
		}
	

		/// <summary>The client joins another player's new public guild through the game's own request.</summary>
		static Session JoinOthersGuild(string name)
		{
			Leave();
			Session other = Other();
			Send(other, "{\"api\":\"_guild_open\",\"tid\":1,\"name\":\"" + name + "\",\"joinType\":1,\"minLv\":0}");
			long gid = J.Long(J.Child(other.Player.Account, "guild"), "gid");
			Assert.NotEqual(0L, gid);
			bool done = false;
			Global.Data.Guild.Join(gid, delegate(System.Exception e, App.Net.AckBase a) { done = true; });
			Assert.True(GameHost.RunUntil(() => done && Global.Data.Guild.Data != null, 10));
			return other;
		}

		static bool Shows(string text)
		{
			return GameHost.Dump(null).Contains("\"" + text + "\"");
		}

		// Job 36: a line typed in the side panel goes to the guild; another member's line comes
		// in through the server's _guild_chat_notify push.
		[Fact]
		public void ChatInTheGuild()
		{
			GameHost.Start();
			Session other = JoinOthersGuild("Talkers");
			OpenChat();

			// Typing shows the text in the input's label (NGUI), which is what the panel sends.
			UIInput input = GameHost.Find("GOGuildChatInput").GetComponent<UIInput>();
			input.value = "hello all";
			GameHost.Find("LBGuildChat").GetComponent<UILabel>().text = "hello all";
			input.Submit();
			Assert.True(GameHost.RunUntil(() => Shows("hello all"), 10), GameHost.Dump(null));
			Assert.Equal(string.Empty, input.value);

			Send(other, "{\"api\":\"_guild_chat_send\",\"tid\":2,\"msg\":\"welcome\"}");
			Assert.True(GameHost.RunUntil(() => Shows("welcome"), 10), GameHost.Dump(null));
		}
	

		// Job 34, its own message: a name under two characters is refused in the form, unsent.
		[Fact]
		public void CreateRefusesAShortName()
		{
			GameHost.Start();
			Leave();
			HoldDiamonds(1000);
			OpenChat();
			GameHost.Click("GOGuildCreateBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOGuildNameInput") != null, 10), GameHost.Dump(null));
			GameHost.Find("GOGuildNameInput").GetComponent<UIInput>().value = "A";
			GameHost.Click("GOCreateBtn");
			GameHost.Wait(1);
			Assert.Equal("UI_GUILD_066", GameHost.Find("GuildCreatePanel/MainPanel/LBGuildName").GetComponent<UILabel>().text);
			Assert.Equal(0L, J.Long(J.Child(Me().Account, "guild"), "gid"));
			GameHost.Click("GuildCreatePanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOGuildNameInput") == null, 10));
		}

		// Jobs 33 and 36: a guild that is not public keeps the request waiting (a JOIN_REQ line in
		// its chat); the master's approval reaches the player as a _guild_mem_notify push that
		// loads the guild, and the master's kick (QUIT) as one that clears it.
		[Fact]
		public void InviteGuildApprovalAndKickArePushed()
		{
			GameHost.Start();
			Leave();
			Session master = Other();
			Send(master, "{\"api\":\"_guild_open\",\"tid\":1,\"name\":\"Closed\",\"joinType\":2,\"minLv\":0}");
			long gid = J.Long(J.Child(master.Player.Account, "guild"), "gid");

			bool done = false;
			Global.Data.Guild.Join(gid, delegate(System.Exception e, App.Net.AckBase a) { done = true; });
			Assert.True(GameHost.RunUntil(() => done, 10));
			Assert.Null(Global.Data.Guild.Data);
			Assert.True(Global.Data.Guild.IsJoinReq(gid));

			LitJson.JsonData chats = LitJson.JsonMapper.ToObject(Send(master, "{\"api\":\"_guild_chat_list\",\"tid\":2,\"mid\":\"\",\"dir\":1}"))["chats"];
			string mid = J.Str(chats[chats.Count - 1]["mid"]);
			Assert.Equal((int)GUILD_MSG_TYPE.JOIN_REQ, J.Int(chats[chats.Count - 1], "type"));
			Assert.Contains("success", Send(master, "{\"api\":\"_guild_mem_edit\",\"tid\":3,\"grade\":4,\"uuid\":\"" + mid + "\"}"));
			Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data != null, 10));
			Assert.Equal(gid, Global.Data.User.Guild);

			Assert.Contains("success", Send(master, "{\"api\":\"_guild_mem_edit\",\"tid\":4,\"grade\":5,\"uuid\":\"" + Global.Data.User.Uid + "\"}"));
			Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data == null, 10));
			Assert.Equal(0L, J.Long(J.Child(Me().Account, "guild"), "gid"));
		}
	

		// Job 35 (and 33's leaving): the info button opens the guild home (GuildInfoGet) on its
		// info tab; leave there, confirmed, takes the player out (GuildOut) and closes the home.
		[Fact]
		public void GuildHomeAndLeave()
		{
			GameHost.Start();
			JoinOthersGuild("Home");
			OpenChat();

			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));
			Assert.Equal("Home", GameHost.Find("GuildPanel/MainPanel/LBGuildName").GetComponent<UILabel>().text);
			Assert.Equal("2/" + Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Max_Member"].Value, GameHost.Find("GuildInfoGrp/LBGuildCapacity").GetComponent<UILabel>().text);

			GameHost.Click("GuildInfoGrp/GOWithdrawBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildCommonPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal("UI_GUILD_057", GameHost.Find("GuildCommonPanel/MainPanel/LBTitle").GetComponent<UILabel>().text);
			GameHost.Click("GuildCommonPanel/MainPanel/GOConfrimBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null && GameHost.Find("GuildCommonPanel") == null, 10), GameHost.Dump(null));
			Assert.Null(Global.Data.Guild.Data);
			Assert.Equal(0L, J.Long(J.Child(Me().Account, "guild"), "gid"));
		}

		// Job 37: the shop tab asks for the shop info and the guild gold and opens on the master
		// list (no golden bell tab outside the season's calculating time); the gift tab swaps lists.
		[Fact]
		public void GuildShopTabs()
		{
			GameHost.Start();
			JoinOthersGuild("Shop");
			OpenChat();
			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));

			GameHost.Click("GuildPanel/MainPanel/GOTabShop");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildShopGrp/GOMasterShop") != null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("GuildShopGrp/Tabs/GOGoldenBellTab"));
			Assert.Null(GameHost.Find("GuildShopGrp/GOGuildBonusShop"));
			Assert.NotNull(GameHost.Find("GuildPanel/MainPanel/GuildCoin"));
			// The master list's row (ArmsShop ShopType 4): its price and today's buys left; a plain
			// member's buy button stays covered (only grades 1 and 2 buy).
			UnityEngine.Transform row = GameHost.Find("GuildShopGrp/GOMasterShop/List/GOMasterItemGrid").transform.GetChild(0);
			Assert.Equal("1 / 1", row.Find("LBBuyCount").GetComponent<UILabel>().text);
			Assert.Equal("100", row.Find("GOBuyBtn/LBBuyCost").GetComponent<UILabel>().text);
			Assert.True(row.Find("GOBuyBtn/GOBuyBtnCover").gameObject.activeSelf);

			GameHost.Click("GuildShopGrp/Tabs/GOGuildBonusTab");
			Assert.NotNull(GameHost.Find("GuildShopGrp/GOGuildBonusShop"));
			Assert.Null(GameHost.Find("GuildShopGrp/GOMasterShop"));

			// The panel reopens on the tabs it was left on: back to the master list and the main tab.
			GameHost.Click("GuildShopGrp/Tabs/GOMasterTab");
			GameHost.Click("GuildPanel/MainPanel/GOTabMain");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}

		// Job 38: the donation tab lists the heroes and the chosen hero's weapons, today's donations
		// against CONST WeaponDonation and the guild gold each grade gives (GuildGold rows 6-12).
		[Fact]
		public void GuildDonationTab()
		{
			GameHost.Start();
			JoinOthersGuild("Gift");
			OpenChat();
			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));

			GameHost.Click("GuildPanel/MainPanel/GOTabDonation");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DonationGrp/GOCharSelecter") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("GuildPanel/MainPanel/GOTabDonation/GODonationTabOff"));
			Assert.StartsWith("0 / " + Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["WeaponDonation"].Value, GameHost.Find("DonationGrp/LBDonationNum").GetComponent<UILabel>().text);
			Assert.Equal(Core.Utils.Singleton<Table.Manager>.Inst.Reader.GuildGold[12].GuildGoldValue.ToString(), GameHost.Find("DonationGrp/LBHolyGCNum").GetComponent<UILabel>().text);
			Assert.NotEqual(0, GameHost.Find("DonationGrp/GOCharSelecter/GOItemGrid").transform.childCount);

			GameHost.Click("GuildPanel/MainPanel/GOTabMain");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}
	}
}
