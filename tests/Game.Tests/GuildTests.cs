using System.Reflection;
using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The guild jobs as the Player drives them from the guild chat side panel.</summary>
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

		// The join button lists the guilds, a row opens the guild's summary, join makes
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
			// A name no guild has: the search answers __guild_no_rows, which the panel shows as UI_GUILD_006.
			GameHost.Find("GOSearchInput").GetComponent<UIInput>().value = "Nobody";
			GameHost.Click("GOSearchBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("LBSearchName").GetComponent<UILabel>().text == "UI_GUILD_006", 10), GameHost.Dump(null));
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


		// The create button opens the form; a name and the create button open the guild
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
			Assert.Contains("\"grade\":" + (int)GUILD_MEM_GRD.MASTER, Send(new Session { Player = Me() }, "{\"api\":\"_guild_get\",\"tid\":1}"));
		}
	

		// The edit: the settings button on the guild home opens the form on the guild's
		// notice; the master's new notice and join type go out (GuildInfoEdit) and show at home.
		[Fact]
		public void EditTheGuild()
		{
			GameHost.Start();
			Leave();
			HoldDiamonds(1000);
			App.Net.GuildOpen.Req open = new App.Net.GuildOpen.Req();
			open.name = "Edits";
			open.notice = "old";
			open.joinType = 1;
			open.emblem = new App.Net.Guild.Emblem();
			Global.Data.Guild.OpenReq(open, delegate(System.Exception e, App.Net.AckBase a) { });
			Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data != null, 10));
			OpenChat();
			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));

			GameHost.Click("GuildInfoGrp/GOSettingBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOEditBtn") != null, 10), GameHost.Dump(null));
			Assert.Equal("Edits", GameHost.Find("LBHoldGuildName").GetComponent<UILabel>().text);
			Assert.Equal("old", GameHost.Find("GOContextInput").GetComponent<UIInput>().value);
			GameHost.Find("GOContextInput").GetComponent<UIInput>().value = "Welcome all";
			GameHost.Click("GOTypeNextBtn");
			GameHost.Click("GOEditBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOEditBtn") == null, 10), GameHost.Dump(null));
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp/LBGulidDesc").GetComponent<UILabel>().text == "Welcome all", 10), GameHost.Dump(null));
			string guild = Send(new Session { Player = Me() }, "{\"api\":\"_guild_get\",\"tid\":1}");
			Assert.Contains("\"notice\":\"Welcome all\"", guild);
			Assert.Contains("\"joinType\":2", guild);
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}

		/// <summary>The client joins another player's new public guild through the game's own request.</summary>
		static Session JoinOthersGuild(string name, string nick = "")
		{
			Leave();
			Session other = Other();
			other.Player.Account["nick"] = nick;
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

		// A line typed in the side panel goes to the guild; another member's line comes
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
	

		// The guild mail without a relaunch: the master's mail (GuildInboxSend) reaches the
		// member's inbox, and the member's next heartbeat counts it as new (the mail badge lights);
		// a guild gift (category 15) arrived since makes the next heartbeat reload the inbox.
		[Fact]
		public void GuildMailAndGiftsShowOnTheNextHeartbeat()
		{
			GameHost.Start();
			Session master = JoinOthersGuild("Mailers");
			UnityEngine.GameObject badge = GameHost.Find("AssetPanel").transform.Find("Container/UtilGrp/PostBtnGrp/Noti").gameObject;
			GameHost.Wait(6);
			badge.SetActive(false);
			Assert.Contains("success", Send(master, "{\"api\":\"_guild_inbox_send\",\"tid\":2,\"title\":\"Raid\",\"body\":\"at nine\"}"));
			Assert.True(GameHost.RunUntil(() => badge.activeSelf, 10), "no new mail shown");
			Assert.Equal(J.Long(Me().Account, "nextMail"), J.Long(Me().Account, "inboxSeen"));
			GameHost.Wait(6);
			badge.SetActive(false);
			GameHost.Wait(6);
			Assert.False(badge.activeSelf);

			typeof(Api).GetMethod("SendMail", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Me(), 15, "Gift", "", LitJson.JsonMapper.ToObject("[]") });
			long gift = J.Long(Me().Account, "nextMail");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.InboxList != null && Global.Data.User.InboxList.Exists(m => m.gid == gift && m.category == 15), 10), "no inbox reload");
			Leave();
		}

		// Its own message: a name under two characters is refused in the form, unsent.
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

		// A guild that is not public keeps the request waiting (a JOIN_REQ line in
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
			Assert.Contains("success", Send(master, "{\"api\":\"_guild_mem_edit\",\"tid\":3,\"grade\":" + (int)GUILD_MEM_GRD.APPROVE + ",\"uuid\":\"" + mid + "\"}"));
			Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data != null, 10));
			Assert.Equal(gid, Global.Data.User.Guild);

			Assert.Contains("success", Send(master, "{\"api\":\"_guild_mem_edit\",\"tid\":4,\"grade\":" + (int)GUILD_MEM_GRD.QUIT + ",\"uuid\":\"" + Global.Data.User.Uid + "\"}"));
			Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data == null, 10));
			Assert.Equal(0L, J.Long(J.Child(Me().Account, "guild"), "gid"));
		}
	

		// The guild home and leaving: the info button opens the guild home (GuildInfoGet) on its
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

		// After a relaunch: the login loads the account's guild, so the side panel opens on
		// the member view (the way to the guild home and its leave).
		[Fact]
		public void RelaunchedMemberSeesTheGuild()
		{
			GameHost.Start();
			JoinOthersGuild("Again");
			// A new run keeps no guild in memory; GameManager.Reload logs in again from the Logo scene.
			Global.Data.Guild = new App.Data.Guild();
			Global.Data.User.GuildUUID = string.Empty;
			GameManager.Inst.Reload();
			Assert.True(GameHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Scenario" && GameHost.Find("MainPanel") != null, 60), GameHost.Dump(null));
			OpenChat();
			Assert.NotNull(GameHost.Find("GOChatingGrp"));
			Assert.Null(GameHost.Find("GOJoinGrp"));
			Assert.Equal("Again", Global.Data.Guild.Data.name);
			Leave();
		}

		// The shop tab asks for the shop info and the guild gold and opens on the master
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
			Assert.Equal("5", row.Find("GOBuyBtn/LBBuyCost").GetComponent<UILabel>().text);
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

		// The donation tab lists the heroes and the chosen hero's weapons, today's donations
		// against CONST WeaponDonation and the guild gold each grade gives (GuildGold rows 6-12); a
		// weapon picked there, confirmed, goes to the guild (GuildArmDonation).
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

			// The hero's sword picked: at most what today's points leave (1 a sword) goes to the guild.
			Me().Map("weaponInven")["101"]["_c"] = 3;
			Global.Data.User.WeaponInven["101"].SetCount(3);
			GameHost.Click("GuildPanel/MainPanel/GOTabMain");
			GameHost.Click("GuildPanel/MainPanel/GOTabDonation");
			GameHost.Click("DonationGrp/GOWeaponSeleter/WeaponItemGrp/WeaponItemList/WeaponItemGrid/WeaponItemGroup/1/101");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DonationDetailGrp/GODonationBtn") != null, 10), GameHost.Dump(null));
			int max = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["WeaponDonation"].Value;
			int count = System.Math.Min(3, max);
			Assert.Equal(count.ToString(), GameHost.Find("DonationDetailGrp/LBDonationNum").GetComponent<UILabel>().text);
			GameHost.Click("DonationDetailGrp/GODonationBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOYesBtnGrpReverse") != null, 10), GameHost.Dump(null));
			GameHost.Click("GOYesBtnGrpReverse");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DonationDetailGrp") == null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
			Assert.Equal(3 - count, J.Int(Me().Map("weaponInven")["101"], "_c"));
			Assert.StartsWith(count + " / " + max, GameHost.Find("DonationGrp/LBDonationNum").GetComponent<UILabel>().text);

			GameHost.Click("GuildPanel/MainPanel/GOTabMain");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}

		/// <summary>
		/// The guild home, opened from the side panel with the server's season in the state given
		/// (its schedule set so), which the game's candy request (GuildMimicCandy) brings first.
		/// </summary>
		static void OpenHomeInSeason(GUILD_SEASON_STATE state)
		{
			GameHost.SeasonSchedule(state);
			bool done = false;
			Global.Data.Guild.MimicCandy(delegate(System.Exception e, App.Net.AckBase a) { done = true; });
			Assert.True(GameHost.RunUntil(() => done, 10));
			Assert.Equal((int)state, Global.Data.Guild.Season.state);
			OpenChat();
			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));
		}

		/// <summary>The guild home's shop tab, opened from the side panel in the season state given.</summary>
		static void OpenShop(GUILD_SEASON_STATE state)
		{
			OpenHomeInSeason(state);
			GameHost.Click("GuildPanel/MainPanel/GOTabShop");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildShopGrp/GOMasterShop") != null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
		}

		static void CloseShop()
		{
			GameHost.SeasonSchedule(GUILD_SEASON_STATE.COLLECT);
			GameHost.Click("GuildShopGrp/Tabs/GOMasterTab");
			GameHost.Click("GuildPanel/MainPanel/GOTabMain");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}

		// While the server's season is calculating (by its schedule) the shop shows the golden
		// bell tab (Goldenbell rows); a member buys a bell for Price diamonds in GOLDEN_BELL_BUY_PANEL
		// (GuildGoldenBell), the bell rings, the top bar shows the diamonds left and its row shows
		// the buyer; the member's one diamond bell covers the rest.
		[Fact]
		public void BuyAGoldenBell()
		{
			GameHost.Start();
			JoinOthersGuild("Bell");
			HoldDiamonds(1000);
			OpenShop(GUILD_SEASON_STATE.CALCULATING);
			GameHost.Click("GuildShopGrp/Tabs/GOGoldenBellTab");
			UnityEngine.Transform grid = GameHost.Find("GOGoldenBellItemGrid").transform;
			Assert.Equal(2, grid.childCount);
			UICamera.Click(grid.GetChild(0).Find("GOBuyBtn").gameObject);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoldenBuyPanel/MainPanel/GOBuyDiaBtnGrpNormal") != null, 10), GameHost.Dump(null));
			Assert.Equal("500", GameHost.Find("GoldenBuyPanel/MainPanel/GOBuyDiaBtnGrpNormal/LBDiaCostNormal").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find("GoldenBuyPanel/MainPanel/GOBuyGuildGoldBtnGrp"));

			GameHost.Click("GoldenBuyPanel/MainPanel/GOBuyDiaBtnGrpNormal");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoldenBuyPanel") == null && grid.GetChild(0).Find("GOSoldOutGrp").gameObject.activeSelf, 10), GameHost.Dump(null));
			Assert.Equal(500, (int)Me().Asset((int)ASSET.DIAMOND));
			// The reply's remain (ASSET.HEART: the diamond the bell buttons send) shows in the top bar.
			Assert.Equal("500", GameHost.Find("AssetPanel/Container/AssetGrp/Cash").GetComponent<UILabel>().text);
			Assert.Equal(Global.Data.User.Nick, grid.GetChild(0).Find("GOSoldOutGrp/LBAccountName").GetComponent<UILabel>().text);
			Assert.True(grid.GetChild(1).Find("GOBuyBtn/SPBuyBtnCover").gameObject.activeSelf);
			CloseShop();
		}
	
		// The master shop: a member the master made a leader (grade 2; the guild home
		// reloads the guild) buys a master shop row for guild gold in BUY_PACKAGE_INFO_PANEL
		// (GuildShopBuy); the row counts today's buy and covers its button, and each member gets
		// the row's box as a guild gift mail.
		[Fact]
		public void LeaderBuysFromTheMasterShop()
		{
			GameHost.Start();
			Session master = JoinOthersGuild("Leaders");
			Assert.Contains("success", Send(master, "{\"api\":\"_guild_mem_edit\",\"tid\":5,\"grade\":2,\"uuid\":\"" + Global.Data.User.Uid + "\"}"));
			Api api = (Api)typeof(Server).GetField("api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameHost.Server);
			var golds = (System.Collections.Generic.Dictionary<long, System.Numerics.BigInteger>)typeof(Api).GetField("guildGolds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(api);
			golds[Global.Data.User.Guild] = 150;
			OpenShop(GUILD_SEASON_STATE.COLLECT);
			Assert.Equal(2, Global.Data.Guild.Data.joins.Find(j => j.uuid == Global.Data.User.GuildUUID).grade);

			UnityEngine.Transform row = GameHost.Find("GuildShopGrp/GOMasterShop/List/GOMasterItemGrid").transform.GetChild(0);
			Assert.True(GameHost.RunUntil(() => !row.Find("GOBuyBtn/GOBuyBtnCover").gameObject.activeSelf, 10), GameHost.Dump(null));
			UICamera.Click(row.Find("GOBuyBtn").gameObject);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuyPackageInfoPanel/MainPanel/GOShopBuyBtnGrp") != null, 10), GameHost.Dump(null));
			GameHost.Click("BuyPackageInfoPanel/MainPanel/GOShopBuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PopupPanel/MainPanel/GOAlertBtn") != null, 10), GameHost.Dump(null));
			Assert.Equal("UI_ETC_280", GameHost.Find("PopupPanel/MainPanel/LBMsg").GetComponent<UILabel>().text);
			Assert.Equal(145, (int)golds[Global.Data.User.Guild]);
			// The row's box (ArmsBox 21: one weapon 102) goes to each member as a guild gift mail.
			foreach (GameServer.Player member in new[] { master.Player, Me() })
			{
				LitJson.JsonData mail = member.Account["inbox"][member.Account["inbox"].Count - 1];
				Assert.Equal(15, J.Int(mail, "category"));
				Assert.Equal("[{\"type\":" + (int)REWARD_TYPE.ARMS + ",\"value\":102,\"count\":1}]", mail["items"].ToJson());
				((System.Collections.IList)member.Account["inbox"]).Remove(mail);
			}
			Global.Data.User.SetInBox(Core.Utils.NJson.Decode<App.Net.InBoxList.Ack>(Send(new Session { Player = Me() }, "{\"api\":\"_inbox_list\",\"tid\":1}")));
			Assert.Equal("0 / 1", row.Find("LBBuyCount").GetComponent<UILabel>().text);
			Assert.True(row.Find("GOBuyBtn/GOBuyBtnCover").gameObject.activeSelf);
			GameHost.Click("PopupPanel/MainPanel/GOAlertBtn");
			CloseShop();
		}
	
		// The season news: a rebirth's stage begin in a guild, with a season the device has
		// not seen, queues MIMIC_NOTIFY in SYSTEM_POPUP_PANEL, which shows MIMICEVENT_POPUP_PANEL
		// with the collecting season's text; it closes itself after CONST Event_Notify_LifeTime.
		[Fact]
		public void NewSeasonShowsTheMimicNews()
		{
			GameHost.Start();
			JoinOthersGuild("News");
			GameHost.Wait(1);
			Global.Info.MimicSeason = 0;
			((App.Game.Scenario)Global.Manager.Battle.Now).SendScenarioBegin(true);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MimicEventPopupPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(Global.Data.Guild.Season.idx, Global.Info.MimicSeason);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_128"), GameHost.Find("MimicEventPopupPanel/MainPanel/LBPopupTitle").GetComponent<UILabel>().text);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_129"), GameHost.Find("LBMimicBubble").GetComponent<UILabel>().text);
			float life = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Event_Notify_LifeTime"].Value;
			// (The system popup, its own MainPanel hidden for the mimic, closes with its close tween
			// never played: its object stays there, hidden.)
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MimicEventPopupPanel") == null && !Global.Manager.UI.Panel.IsActive(UI_PANEL.SYSTEM_POPUP_PANEL), life + 5), GameHost.Dump(null));
			Leave();
		}
	
		// The ore challenge: in the server's season reward period (by its schedule) the goal
		// button of the guild home opens GUILD_CANDY_CHALLENGE_PANEL with the goals above the best
		// record (CandyReward); the challenge on a picked goal (OreChallengeSet) costs CONST
		// OreChallenge_EntryFee diamonds and is the next season's, which the home then shows.
		[Fact]
		public void SetAnOreChallenge()
		{
			GameHost.Start();
			JoinOthersGuild("Ores");
			HoldDiamonds(1000);
			OpenHomeInSeason(GUILD_SEASON_STATE.REWARD);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp/GOGoalBtn") != null, 5), GameHost.Dump(null));
			GameHost.Click("GuildInfoGrp/GOGoalBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildGoalInfoPanel/MainPanel/BtnChallenge") != null, 10), GameHost.Dump(null));
			UnityEngine.Transform grid = GameHost.Find("GuildGoalInfoPanel/MainPanel/List/Grid").transform;
			Assert.Equal(3, grid.childCount);
			Assert.NotNull(GameHost.Find("BtnChallenge/DisabledCover"));
			UICamera.Click(grid.GetChild(1).gameObject);
			Assert.Null(GameHost.Find("BtnChallenge/DisabledCover"));

			GameHost.Click("GuildGoalInfoPanel/MainPanel/BtnChallenge");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildGoalInfoPanel") == null, 10), GameHost.Dump(null));
			long fee = (long)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["OreChallenge_EntryFee"].Value;
			Assert.Equal(1000 - fee, (long)Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(2, J.Int(Me().Account["oreChallenge"], "goalIndex"));
			Assert.Equal(Global.Data.Guild.Season.idx + 1, J.Int(Me().Account["oreChallenge"], "seasonIdx"));
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOGoalDisableGrp/Label") != null && GameHost.Find("GOGoalDisableGrp/Label").GetComponent<UILabel>().text == "Goal: 300 candies", 5), GameHost.Dump(null));
			GameHost.SeasonSchedule(GUILD_SEASON_STATE.COLLECT);
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}
	
		// The season's info: the mimic of the chat side panel (MimicJoins) opens
		// GUILD_REWARD_INFO_PANEL on the mimic's pages, which its button turns; the find tab shows
		// the player's candies of the season.
		[Fact]
		public void CandySeasonInfo()
		{
			GameHost.Start();
			JoinOthersGuild("Candy");
			OpenChat();
			GameHost.Click("GOCharacterGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildRewardInfoPanel/MainPanel/GOMimicInfoGrp") != null, 10), GameHost.Dump(null));
			UILabel desc = GameHost.Find("GOMimicInfoGrp/LBMimicDesc").GetComponent<UILabel>();
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_035"), GameHost.Find("GuildRewardInfoPanel/MainPanel/LBTitle").GetComponent<UILabel>().text);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_111"), desc.text);
			GameHost.Click("GOMimicInfoGrp/GOMimicDescBtn");
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_112"), desc.text);

			GameHost.Click("GuildRewardInfoPanel/MainPanel/GOFindInfoBtn");
			Assert.Null(GameHost.Find("GuildRewardInfoPanel/MainPanel/GOMimicInfoGrp"));
			Assert.StartsWith(Global.Manager.UI.Util.UIText("UI_GUILD_044") + " 0 ", GameHost.Find("GORewardInfoGrp/LBCandy1NowCnt").GetComponent<UILabel>().text);
			GameHost.Click("GuildRewardInfoPanel/MainPanel/GOBoxInfoBtn");
			GameHost.Click("GuildRewardInfoPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildRewardInfoPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}
		/// <summary>The best stage passed, on the account and on the client (the mimic shows above it).</summary>
		static void SetNowMax(int stage)
		{
			Me().Account["nowMax"] = stage;
			((App.Net.Account)typeof(App.Data.User).GetField("account", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Global.Data.User)).nowMax = stage;
		}

		/// <summary>The first candy on the account and on the client.</summary>
		static void HoldCandy(int count)
		{
			Me().SetAsset((int)ASSET.GUILD_CANDY1, count);
			Global.Data.User.Assets[ASSET.GUILD_CANDY1].SetCost(count.ToString());
		}

		// The mimic in battle: a member's stage begin in the collecting season puts the next
		// StageReward2 stage's candy (stage 5: GuildCandy row 1) in the stage rewards; on that new
		// stage the mimic runs to the candy, and the clear, reported at once, gathers it.
		[Fact]
		public void MimicGathersAStagesCandy()
		{
			GameHost.Start();
			JoinOthersGuild("Mimic");
			int nowMax = Global.Data.User.NowMax;
			HoldCandy(0);
			SetNowMax(3);
			Global.Manager.Battle.Scenario.LoadForce(4);
			Assert.True(GameHost.RunUntil(() => Global.Data.User.StageReward.ContainsKey(5) && Global.Data.User.StageReward[5].MimicCandy == (int)ASSET.GUILD_CANDY1, 30), GameHost.Dump(null));
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Stage == 5 && GameHost.Find("Guild_mascot") != null, 120), GameHost.Dump(null));
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.GUILD_CANDY1].Value.ToString() == "1", 120), GameHost.Dump(null));
			Assert.Equal(1, (int)Me().Asset((int)ASSET.GUILD_CANDY1));
			Assert.Contains("\"join\":{\"" + (int)ASSET.GUILD_CANDY1 + "\":1}", Send(new Session { Player = Me() }, "{\"api\":\"_guild_mimic_candy\",\"tid\":1}"));

			// No candy left behind: out of the guild, the stage rewards and the candy gone.
			Leave();
			GameHost.Wait(1);
			((System.Collections.IDictionary)Me().Map("stageReward")).Clear();
			Global.Data.User.StageReward.Clear();
			SetNowMax(System.Math.Max(nowMax, Global.Data.User.NowMax));
			HoldCandy(0);
		}
		// The mimic reward: with a candy gathered, in the season's reward period the guild
		// home's mimic shows its open button; the reward (GuildMimicReward) is the guild weapon (Arms
		// Guild 1) of the candy's grade, as many as the CandyReward rows reached (row 1: Epic 1), drawn
		// as that weapon in BOX_OPEN_PANEL, and the button goes.
		[Fact]
		public void MimicRewardForTheGatheredCandy()
		{
			GameHost.Start();
			JoinOthersGuild("Reward");
			Api api = (Api)typeof(Server).GetField("api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameHost.Server);
			LitJson.JsonData joins = ((LitJson.JsonData)typeof(Api).GetMethod("MyGuild", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(api, new object[] { Me() }))["joins"];
			for (int i = 0; i < joins.Count; i++)
				J.Child(joins[i], "candy")[((int)ASSET.GUILD_CANDY1).ToString()] = J.Str(joins[i]["uuid"]) == Me().Uid ? 1 : 0;
			OpenHomeInSeason(GUILD_SEASON_STATE.REWARD);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp/GOMimicOpenBtn") != null, 10), GameHost.Dump(null));

			GameHost.Click("GuildInfoGrp/GOMimicOpenBtn");
			string item = "BoxOpenPanel/MainPanel/GOItemList/GOItemGrid/301/LBItemCount";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(item) != null, 10), GameHost.Dump(null));
			Assert.Equal("1", GameHost.Find(item).GetComponent<UILabel>().text);
			Assert.StartsWith("Guild Blade", GameHost.Find("BoxOpenPanel/MainPanel/GOItemList/GOItemGrid/301/LBTitle").GetComponent<UILabel>().text);
			Assert.Equal("1/1", GameHost.Find("BoxOpenPanel/MainPanel/GOItemList/GOItemGrid/301/GOProcessGrp/LBNowCount").GetComponent<UILabel>().text);
			Assert.Equal(1, Global.Data.User.WeaponInven["301"].Count);
			Assert.Equal(1, J.Int(Me().Map("weaponInven")["301"], "_c"));
			Assert.Null(GameHost.Find("GuildInfoGrp/GOMimicOpenBtn"));
			GameHost.Click("BoxOpenPanel/MainPanel/GOCloseBtn");
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null && GameHost.Find("BoxOpenPanel") == null, 10), GameHost.Dump(null));
			((System.Collections.IDictionary)Me().Map("weaponInven")).Remove("301");
			Global.Data.User.WeaponInven.Remove("301");
			GameHost.SeasonSchedule(GUILD_SEASON_STATE.COLLECT);
			Leave();
		}

		/// <summary>The guild home of the player's guild (another's, or a new one of its own), opened from the side panel.</summary>
		static void OpenHome(string guild, bool own)
		{
			if (own)
			{
				Leave();
				HoldDiamonds(1000);
				App.Net.GuildOpen.Req open = new App.Net.GuildOpen.Req();
				open.name = guild;
				open.joinType = (int)GUILD_JOIN_TYPE.PUBLIC;
				open.emblem = new App.Net.Guild.Emblem();
				Global.Data.Guild.OpenReq(open, delegate(System.Exception e, App.Net.AckBase a) { });
				Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data != null, 10));
			}
			else
				JoinOthersGuild(guild);
			OpenChat();
			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));
		}

		static void CloseHome()
		{
			GameHost.Click("GuildMainGrp/GOGuildInfoBtn");
			GameHost.Click("GuildPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildPanel") == null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
			Leave();
		}

		// The members: the rank tab asks for this and last week's contributions
		// (GuildContribution) and lists the members by best stage; a row opens the member's card
		// (UserSummary, GUILD_USER_INFO_PANEL); the picker shows the week's contribution rows, which
		// the refresh button asks for again.
		[Fact]
		public void RankTabOpensAMembersCard()
		{
			GameHost.Start();
			// Rows are named after the members' nicks, and the card finds the member by nick.
			Me().Account["nick"] = "Ranker";
			Global.Data.User.UpdateNick("Ranker");
			OpenHome("Ranks", false);
			// At the stand-in's season 1 the client takes last week's list (season 0) as cached before
			// it ever had one: it is given an empty one, as an earlier visit leaves it.
			Global.Data.Guild.SaveContributionLastWeekRank(0, new App.Net.StringMap<App.Net.GuildContribution.Ack.Data>());
			// I have 5 candies given this week; the best stages rise along the join order (the stage
			// list is the join order reversed).
			Api api = (Api)typeof(Server).GetField("api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameHost.Server);
			foreach (LitJson.JsonData m in ((LitJson.JsonData)typeof(Api).GetMethod("MyGuild", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(api, new object[] { Me() }))["joins"])
				J.Child(m, "contribution")["1"] = J.Str(m["uuid"]) == Me().Uid ? 5 : 0;
			Global.Data.Guild.GuildContributionListRefresh = true;
			int lv = 0;
			foreach (App.Net.Guild.Join j in Global.Data.Guild.Data.joins)
				j.maxLv = ++lv;
			GameHost.Click("GuildMainGrp/GOGuildRankBtn");
			string row = "GOStageRankGrid/" + Global.Data.User.Nick;
			Assert.True(GameHost.RunUntil(() => GameHost.Find(row) != null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));

			UICamera.Click(GameHost.Find(row));
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildUserInfoPanel2/MainPanel/LBUserNick") != null, 10), GameHost.Dump(null));
			Assert.Equal(Global.Data.User.Nick, GameHost.Find("GuildUserInfoPanel2/MainPanel/LBUserNick").GetComponent<UILabel>().text);
			Assert.Equal("0", GameHost.Find("GuildUserInfoPanel2/MainPanel/GODragScollView/GOUITable/LBCandy1").GetComponent<UILabel>().text);
			Assert.True(GameHost.Find("GORankUpBtnCover").activeSelf);
			GameHost.Click("GuildUserInfoPanel2/MainPanel/BtnGrp/CloseBtnGrp/CloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildUserInfoPanel2") == null, 10), GameHost.Dump(null));

			GameHost.Click("GuildRankGrp/GORankDropdownBtn");
			GameHost.Click("GuildRankGrp/GORankDropDownList/LBWeekRank");
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_151"), GameHost.Find("LBSelectRankName").GetComponent<UILabel>().text);
			Assert.Equal("5", GameHost.Find("GOMemberItemGrid/" + Global.Data.User.Nick + "/LBTotal").GetComponent<UILabel>().text);
			// Candies given meanwhile show up on the refresh button (GuildContribution again).
			foreach (LitJson.JsonData m in ((LitJson.JsonData)typeof(Api).GetMethod("MyGuild", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(api, new object[] { Me() }))["joins"])
				J.Child(m, "contribution")["1"] = J.Str(m["uuid"]) == Me().Uid ? 8 : 0;
			GameHost.Click("GuildRankGrp/GORefreshBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOMemberItemGrid/" + Global.Data.User.Nick + "/LBTotal").GetComponent<UILabel>().text == "8", 10), GameHost.Dump(null));
			GameHost.Click("GuildRankGrp/GORankDropdownBtn");
			GameHost.Click("GuildRankGrp/GORankDropDownList/LBStageRank");
			CloseHome();
		}

		// The guild mail: a member above the plain grade writes a mail in GUILD_MSG_PANEL;
		// sent (GuildInboxSend), it reaches the members' inboxes from the sender.
		[Fact]
		public void SendAGuildMail()
		{
			GameHost.Start();
			OpenHome("Mails", true);
			GameHost.Click("GuildMainGrp/GOMsgBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildMsgPanel/MainPanel/GOSendBtn") != null, 10), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_053"), GameHost.Find("LBMsgTitleDefualt").GetComponent<UILabel>().text);
			// Typing shows the text in the inputs' labels (NGUI), which is what the panel sends.
			GameHost.Find("LBMsgTitle").GetComponent<UILabel>().text = "Raid";
			GameHost.Find("LBMsgContext").GetComponent<UILabel>().text = "at nine";
			GameHost.Find("GuildMsgPanel/MainPanel/GOContextInput").GetComponent<UIInput>().value = "at nine";
			GameHost.Click("GuildMsgPanel/MainPanel/GOSendBtn");
			LitJson.JsonData inbox = null;
			Assert.True(GameHost.RunUntil(() => (inbox = Me().Account["inbox"]) != null && inbox.Count > 0 && J.Str(inbox[inbox.Count - 1]["title"]) == "Raid", 10), GameHost.Dump(null));
			Assert.Equal("at nine", J.Str(inbox[inbox.Count - 1]["body"]));
			Assert.Equal(Global.Data.User.Nick, J.Str(inbox[inbox.Count - 1]["name"]));
			// Sent, the panel closes itself (RecvSendMail).
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildMsgPanel") == null, 10), GameHost.Dump(null));
			// Opened again, the emptied fields show their hints.
			GameHost.Click("GuildMainGrp/GOMsgBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildMsgPanel/MainPanel/GOSendBtn") != null, 10), GameHost.Dump(null));
			Assert.NotNull(GameHost.Find("LBMsgTitleDefualt"));
			Assert.NotNull(GameHost.Find("LBMsgContextDefault"));
			GameHost.Click("GuildMsgPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildMsgPanel") == null, 10), GameHost.Dump(null));
			CloseHome();
		}

		// The guild gold: the coin's help opens GUILD_GOLD_INFO_PANEL; its next button turns
		// to the page filled from the GuildGold rows 1-5.
		[Fact]
		public void GuildGoldHelpPages()
		{
			GameHost.Start();
			OpenHome("Golds", false);
			GameHost.Click("GuildPanel/MainPanel/GuildCoin/BtnHelp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildGoldInfoPanel/MainPanel/LBTitle") != null, 10), GameHost.Dump(null));
			UILabel title = GameHost.Find("GuildGoldInfoPanel/MainPanel/LBTitle").GetComponent<UILabel>();
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_172"), title.text);
			GameHost.Click("GuildGoldInfoPanel/MainPanel/GONextBtn");
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_174"), title.text);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_175"), GameHost.Find("LBDesMimic").GetComponent<UILabel>().text);
			GameHost.Click("GuildGoldInfoPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildGoldInfoPanel") == null, 10), GameHost.Dump(null));
			CloseHome();
		}

		// The gift tab: the guild gifts of the inbox (category 15) are listed; a row's claim
		// (InBoxAccept) pays its items, shows them and marks the row claimed.
		[Fact]
		public void ClaimAGuildGift()
		{
			GameHost.Start();
			HoldDiamonds(0);
			LitJson.JsonData items = LitJson.JsonMapper.ToObject("[]");
			items.Add(typeof(Api).GetMethod("RewardItem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { (int)REWARD_TYPE.DIAMOND, 0, 30 }));
			typeof(Api).GetMethod("SendMail", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Me(), 15, "gift", "", items });
			Global.Data.User.SetInBox(Core.Utils.NJson.Decode<App.Net.InBoxList.Ack>(Send(new Session { Player = Me() }, "{\"api\":\"_inbox_list\",\"tid\":1}")));
			OpenHome("Gifts", false);

			GameHost.Click("GuildMainGrp/GOGuildBonusBtn");
			UnityEngine.Transform row = GameHost.Find("GuildBonusGrp/List/Grid").transform.GetChild(0);
			Assert.True(row.Find("GiftSet").gameObject.activeSelf);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_GUILD_PRESENT_002"), row.Find("LBDesc").GetComponent<UILabel>().text);
			UICamera.Click(row.Find("BtnGetReward").gameObject);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(30, (int)Me().Asset((int)ASSET.DIAMOND));
			Assert.True(row.Find("CompleteSet").gameObject.activeSelf);
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.REWARD_INFO_PANEL).EndPanel();
			CloseHome();
		}

		// The gift tab's claim-all (InBoxAccept group 2): the guild gift and guild points
		// (categories 15, 16) are paid and shown as one claim, both rows claimed; an ordinary mail stays new.
		[Fact]
		public void ClaimAllGuildGifts()
		{
			GameHost.Start();
			HoldDiamonds(0);
			Me().Account["inbox"] = LitJson.JsonMapper.ToObject("[]");
			MethodInfo send = typeof(Api).GetMethod("SendMail", BindingFlags.NonPublic | BindingFlags.Static);
			MethodInfo item = typeof(Api).GetMethod("RewardItem", BindingFlags.NonPublic | BindingFlags.Static);
			foreach (int[] mail in new[] { new[] { 15, 30 }, new[] { 1, 100 }, new[] { 16, 20 } })
			{
				LitJson.JsonData items = LitJson.JsonMapper.ToObject("[]");
				items.Add(item.Invoke(null, new object[] { (int)REWARD_TYPE.DIAMOND, 0, mail[1] }));
				send.Invoke(null, new object[] { Me(), mail[0], "gift", "", items });
			}
			Global.Data.User.SetInBox(Core.Utils.NJson.Decode<App.Net.InBoxList.Ack>(Send(new Session { Player = Me() }, "{\"api\":\"_inbox_list\",\"tid\":1}")));
			OpenHome("Gift Box", false);

			GameHost.Click("GuildMainGrp/GOGuildBonusBtn");
			GameHost.Click("GuildBonusGrp/BtnClaimAll");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(50, (int)Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(new[] { 2, 1, 2 }, new[] { J.Int(Me().Account["inbox"][0], "state"), J.Int(Me().Account["inbox"][1], "state"), J.Int(Me().Account["inbox"][2], "state") });
			Assert.Equal(1, Global.Data.User.InboxList.Find(m => m.category == 1).state);
			// One panel titled for the whole group (category -1) lists both rewards.
			Assert.Equal("UI_ETC_263", GameHost.Find("RewardInfoPanel/MainPanel/LBTitle").GetComponent<UILabel>().text);
			Assert.Matches("x30\n.*x20", GameHost.Find("RewardInfoPanel/MainPanel/LBRewardShort").GetComponent<UILabel>().text);
			UnityEngine.Transform grid = GameHost.Find("GuildBonusGrp/List/Grid").transform;
			Assert.True(grid.GetChild(0).Find("CompleteSet").gameObject.activeSelf && grid.GetChild(1).Find("CompleteSet").gameObject.activeSelf);
			Global.Manager.UI.Panel.GetActiveBasePanel(UI_PANEL.REWARD_INFO_PANEL).EndPanel();
			CloseHome();
		}

		// The master's member edit: on a member's card (from the rank tab) the master ranks
		// the member up (GuildMemEdit, the guild reloaded) and kicks the member out, confirmed.
		[Fact]
		public void MasterRanksUpAndKicksAMember()
		{
			GameHost.Start();
			Me().Account["nick"] = "Boss";
			Global.Data.User.UpdateNick("Boss");
			OpenHome("Masters", true);
			Session other = Other();
			other.Player.Account["nick"] = "Newbie";
			Assert.Contains("success", Send(other, "{\"api\":\"_guild_join\",\"tid\":1,\"gid\":" + Global.Data.User.Guild + "}"));
			// The JOIN line comes in by the chat push and marks the guild for reloading.
			Assert.True(GameHost.RunUntil(() => { Global.Data.Guild.Get(null); return Global.Data.Guild.Data.joins.Count == 2; }, 10));
			Global.Data.Guild.SaveContributionLastWeekRank(0, new App.Net.StringMap<App.Net.GuildContribution.Ack.Data>());
			GameHost.Click("GuildMainGrp/GOGuildRankBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOStageRankGrid/Newbie") != null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
			UICamera.Click(GameHost.Find("GOStageRankGrid/Newbie"));
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildUserInfoPanel2/MainPanel/LBUserNick") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("GORankUpBtnCover"));

			GameHost.Click("GOGuildCommederGrp/GORankUpBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.Guild.Data.joins.Find(j => j.nick == "Newbie").grade == (int)GUILD_MEM_GRD.ELITE, 10), GameHost.Dump(null));
			Assert.Contains("\"grade\":" + (int)GUILD_MEM_GRD.ELITE, Send(other, "{\"api\":\"_guild_get\",\"tid\":2}"));

			GameHost.Click("GOGuildCommederGrp/GOKickOutBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ConfirmPanel/MainPanel/GOBtnGrp/GOYesBtnGrp") != null, 10), GameHost.Dump(null));
			GameHost.Click("ConfirmPanel/MainPanel/GOBtnGrp/GOYesBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildUserInfoPanel2") == null && Global.Data.Guild.Data.joins.Count == 1, 10), GameHost.Dump(null));
			Assert.DoesNotContain("Newbie", Send(new Session { Player = Me() }, "{\"api\":\"_guild_get\",\"tid\":3}"));
			CloseHome();
		}

		// The vote: a member's card of a master not seen for CONST Guild_Master_Ban_Time days
		// offers the vote; confirmed, it goes out (GuildVote) and the card covers it again.
		[Fact]
		public void VoteOnAnAbsentMaster()
		{
			GameHost.Start();
			Session master = JoinOthersGuild("Votes", "Absent");
			master.Player.Account["lastStage"] = Call.Now() - 3 * 86400;
			Global.Data.Guild.SaveContributionLastWeekRank(0, new App.Net.StringMap<App.Net.GuildContribution.Ack.Data>());
			OpenChat();
			GameHost.Click("GOGuildInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GuildInfoGrp") != null, 10), GameHost.Dump(null));
			GameHost.Click("GuildMainGrp/GOGuildRankBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOStageRankGrid/Absent") != null && GameHost.Find("SmallConnectPanel") == null, 10), GameHost.Dump(null));
			UICamera.Click(GameHost.Find("GOStageRankGrid/Absent"));
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GOGuildCommederGrp/GOVoteBtn") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("GOVoteBtnCover"));
			GameHost.Click("GOGuildCommederGrp/GOVoteBtn");
			GameHost.Click("ConfirmPanel/MainPanel/GOBtnGrp/GOYesBtnGrp");
			Assert.True(GameHost.RunUntil(() => !Send(new Session { Player = Me() }, "{\"api\":\"_guild_get\",\"tid\":5}").Contains("\"impeach\":0"), 10), GameHost.Dump(null));
			Assert.NotNull(GameHost.Find("GOVoteBtnCover"));
			GameHost.Click("GuildUserInfoPanel2/MainPanel/BtnGrp/CloseBtnGrp/CloseBtn");
			CloseHome();
		}
	}
}
