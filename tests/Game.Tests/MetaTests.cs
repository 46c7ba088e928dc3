using System.Numerics;
using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The inbox and the meta jobs as the Player drives them from the top bar.</summary>
	[Collection("Game")]
	public class MetaTests
	{
		static GameServer.Player Me()
		{
			return GameHost.Server.Store.Find(Global.Info.UserKey);
		}

		static string Text(string path)
		{
			return GameHost.Find(path).GetComponent<UILabel>().text;
		}

		static string UIText(string key)
		{
			return Global.Manager.UI.Util.UIText(key);
		}

		static void Open(string button, string panel)
		{
			GameHost.Click(button);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(panel) != null, 10), GameHost.Dump(null));
		}

		static void Close(UI_PANEL panel)
		{
			Global.Manager.UI.Panel.GetActiveBasePanel(panel)?.EndPanel();
			GameHost.Wait(1);
		}

		/// <summary>Both sides hold the same diamonds (the server's answers set the client's).</summary>
		static void SetDiamonds(long value)
		{
			Me().SetAsset((int)ASSET.DIAMOND, value);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost(value.ToString());
		}

		/// <summary>The first mail row shown (the wrap names rows by mail gid once it lays them out).</summary>
		static string Mail()
		{
			foreach (UnityEngine.Transform row in GameHost.Find("RewardPanel/MainPanel/GOItemGrid").transform)
			{
				if (row.gameObject.activeSelf)
					return "RewardPanel/MainPanel/GOItemGrid/" + row.name;
			}
			return null;
		}

		/// <summary>Mail and achievements show from the first rebirth: the top bar redrawn after one.</summary>
		static void Reborn()
		{
			Global.Data.User.ScenarioReborn.count = 1;
			((AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL]).SetData();
		}

		// The option panel's music switch goes off and the server keeps it; the account link
		// needs a platform sign-in.
		[Fact]
		public void OptionsKeepTheMusicSwitch()
		{
			GameHost.Start();
			Open("AssetPanel/Container/UtilGrp/OptionBtnGrp", "OptionPanel");
			int before = Global.Data.User.Option.BackMusic;

			GameHost.Click("OptionPanel/MainPanel/GOMusicBtn");
			GameHost.Wait(1);

			Assert.Equal(UIText(before == 1 ? "UI_ETC_029" : "UI_ETC_028"), Text("LBMusicSwitch"));
			Assert.Equal(1 - before, J.Int(J.Child(Me().Account, "option"), "_b"));

			// The account link: the sign-in stand-in never signs in, so nothing is linked.
			string link = Text("LBMarketConnect");
			GameHost.Click("OptionPanel/MainPanel/GOMarketBtn");
			GameHost.Wait(1);
			Assert.Equal(link, Text("LBMarketConnect"));
			Assert.Equal(0, Global.Data.User.Platforms.Count);
			GameHost.Click("OptionPanel/MainPanel/GOCloseBtnGrp/CloseBtn");
			GameHost.Wait(1);
			Assert.Null(GameHost.Find("OptionPanel"));
		}

		// Account info -> nickname; the first nickname is free, a later one costs
		// CONST NickName_Price diamonds, and without them the button is covered.
		[Fact]
		public void FirstNicknameIsFreeTheNextCostsDiamonds()
		{
			GameHost.Start();
			Me().Account["nick"] = string.Empty;
			Global.Data.User.UpdateNick(string.Empty);
			SetDiamonds(0);
			Open("AssetPanel/Container/AccountIconGrp", "AccountInfoPanel2");
			Open("AccountInfoPanel2/MainPanel/GONickNameGrp/GONickUpdateBtn", "NickNamePanel");
			Assert.Equal("0", Text("NickNamePanel/MainPanel/LBCost"));

			GameHost.Find("NickNamePanel/MainPanel/GOInputBox").GetComponent<UIInput>().value = "Hero";
			GameHost.Click("NickNamePanel/MainPanel/GONickUpdateBtn");
			GameHost.Wait(2);
			Assert.Equal("Hero", J.Str(Me().Account["nick"]));
			Assert.Equal("Hero", Text("AccountInfoPanel2/MainPanel/GONickNameGrp/LBNickName"));
			Assert.Equal(UIText("UI_ETC_137"), Text("NickNamePanel/MainPanel/LBNickName"));

			// Now a rename costs diamonds: with none the button is covered.
			int price = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["NickName_Price"].Value;
			Assert.Equal(price.ToString("n0"), Text("NickNamePanel/MainPanel/LBCost"));
			Assert.NotNull(GameHost.Find("NickNamePanel/MainPanel/GOCoverBtn"));

			Close(UI_PANEL.NICK_NAME_PANEL);
			SetDiamonds(price + 5);
			Open("AccountInfoPanel2/MainPanel/GONickNameGrp/GONickUpdateBtn", "NickNamePanel");
			Assert.Null(GameHost.Find("NickNamePanel/MainPanel/GOCoverBtn"));
			GameHost.Find("NickNamePanel/MainPanel/GOInputBox").GetComponent<UIInput>().value = "Hero";
			GameHost.Click("NickNamePanel/MainPanel/GONickUpdateBtn");
			GameHost.Wait(1);
			Assert.Equal(UIText("__nick_same"), Text("NickNamePanel/MainPanel/LBNickName"));

			GameHost.Find("NickNamePanel/MainPanel/GOInputBox").GetComponent<UIInput>().value = "Queen";
			GameHost.Click("NickNamePanel/MainPanel/GONickUpdateBtn");
			GameHost.Wait(2);
			Assert.Equal("Queen", J.Str(Me().Account["nick"]));
			Assert.Equal(new BigInteger(5), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("5", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Close(UI_PANEL.NICK_NAME_PANEL);
			Close(UI_PANEL.ACCOUNT_INFO_PANEL);
		}

		// The mail button lists the inbox; a coupon sends a mail, its claim gives the
		// diamonds and shows what came; a used or unknown code shows the quiz panel's messages.
		[Fact]
		public void CouponMailIsClaimedFromTheInbox()
		{
			GameHost.Start();
			Reborn();
			SetDiamonds(0);
			Open("AssetPanel/Container/UtilGrp/PostBtnGrp", "RewardPanel");
			Open("RewardPanel/MainPanel/GOQuizGrp", "QuizPanel");

			GameHost.Find("QuizPanel/MainPanel/GOInputBox").GetComponent<UIInput>().value = "test$12$";
			GameHost.Click("QuizPanel/MainPanel/GOUseCouponBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("QuizPanel") == null, 10), GameHost.Dump(null));
			Assert.Equal("test$12$", Text(Mail() + "/LBContents"));

			GameHost.Click(Mail() + "/GOPresent/GOPsCfBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(100), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("100", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.NotNull(GameHost.Find(Mail() + "/GOGotPresent"));
			Close(UI_PANEL.REWARD_INFO_PANEL);

			Open("RewardPanel/MainPanel/GOQuizGrp", "QuizPanel");
			GameHost.Find("QuizPanel/MainPanel/GOInputBox").GetComponent<UIInput>().value = "test$12$";
			GameHost.Click("QuizPanel/MainPanel/GOUseCouponBtn");
			GameHost.Wait(2);
			Assert.Equal(UIText("UI_ETC_178"), Text("QuizPanel/MainPanel/LBAnswer"));
			GameHost.Find("QuizPanel/MainPanel/GOInputBox").GetComponent<UIInput>().value = "nothing";
			GameHost.Click("QuizPanel/MainPanel/GOUseCouponBtn");
			GameHost.Wait(2);
			Assert.Equal(UIText("UI_ETC_159"), Text("QuizPanel/MainPanel/LBAnswer"));
			Close(UI_PANEL.QUIZ_PANEL);
			Close(UI_PANEL.REWARD_PANEL);
		}

		// An achievement whose goal is reached shows its reward button; the claim raises
		// its level on the server and in the list, and the next goal is not reached yet.
		[Fact]
		public void ReachedAchievementIsClaimed()
		{
			GameHost.Start();
			Reborn();
			LitJson.JsonData ach = J.Obj();
			ach["idx"] = 1;
			ach["value"] = 3;
			ach["level"] = 0;
			Me().Map("achieves")["1"] = ach;
			App.Net.StringMap<int> changed = new App.Net.StringMap<int>();
			changed["1"] = 3;
			App.Achievement.OnEvent(changed);
			Global.Data.User.Achievements["1"].level = 0;
			Open("AssetPanel/Container/UtilGrp/AchiBtnGrp", "AchiPanel");
			Assert.Equal("3/1", Text("AchiPanel/MainPanel/GOItemGrid/1/LBProgress"));

			// A claim the server turns down (its count is still behind) does not block the next one.
			Me().Map("achieves")["1"]["value"] = 0;
			GameHost.Click("AchiPanel/MainPanel/GOItemGrid/1/GORewardBtn");
			GameHost.Wait(1);
			Assert.Equal(0, J.Int(Me().Map("achieves")["1"], "level"));
			Me().Map("achieves")["1"]["value"] = 3;

			GameHost.Click("AchiPanel/MainPanel/GOItemGrid/1/GORewardBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(1, J.Int(Me().Map("achieves")["1"], "level"));
			Assert.Equal("1/3", Text("AchiPanel/MainPanel/GOItemGrid/1/LBLevel"));
			Assert.Equal("3/10", Text("AchiPanel/MainPanel/GOItemGrid/1/LBProgress"));
			Assert.Null(GameHost.Find("AchiPanel/MainPanel/GOItemGrid/1/GORewardBtn"));
			Close(UI_PANEL.REWARD_INFO_PANEL);
			Close(UI_PANEL.ACHI_PANEL);
		}

		// The rank button opens the daily stage board, read from the S3 ranking file the
		// server stand-in writes from its accounts; the player's own row shows its rank.
		[Fact]
		public void StageRankingListsThePlayer()
		{
			GameHost.Start();
			Reborn();
			if (string.IsNullOrEmpty(Global.Data.User.Nick))
			{
				Me().Account["nick"] = "Ranker";
				Global.Data.User.UpdateNick("Ranker");
			}
			Me().Account["maxLv"] = 7;
			foreach (string cache in new[] { "topRankMap", "stageRankMap" })
			{
				object map = typeof(App.Data.Ranking).GetField(cache, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Global.Data.Ranking);
				((System.Collections.IDictionary)map).Clear();
			}
			// The first open fetches the file (plain HTTP, which the game-time frames do not wait
			// for); the board is told before the client caches it, so it shows from the next open.
			Open("AssetPanel/Container/UtilGrp/RankBtnGrp", "RankInfoPanel");
			for (int i = 0; i < 100 && Global.Data.Ranking.GetStageRankCount() == 0; i++)
			{
				GameHost.Wait(0.1f);
				System.Threading.Thread.Sleep(20);
			}
			GameHost.Click("RankInfoPanel/MainPanel/BtnGrp/GOCloseBtn");
			GameHost.Wait(1);
			Open("AssetPanel/Container/UtilGrp/RankBtnGrp", "RankInfoPanel");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("UserStageGrp/GOMyRank") != null, 5), GameHost.Dump(null));
			Assert.Equal(Global.Data.User.Nick, Text("UserStageGrp/GOMyRank/LBName"));
			Assert.Equal("7", Text("UserStageGrp/GOMyRank/LBCandy1"));
			Assert.Equal("7", Text("UserStageGrp/GOItemGrid/" + Global.Data.User.Nick + "/LBStage1"));
			GameHost.Click("RankInfoPanel/MainPanel/BtnGrp/GOCloseBtn");
			GameHost.Wait(1);
		}

		// The pop list switches the rank panel to its other boards, each read from its own
		// file: the capsule kingdom board lists the player at its cleared stage (on the high track from
		// Kingdom_Difficulty_Change_Stage 1); the defense board and the candy boards show theirs.
		[Fact]
		public void RankPanelSwitchesToItsOtherBoards()
		{
			GameHost.Start();
			Reborn();
			if (string.IsNullOrEmpty(Global.Data.User.Nick))
			{
				Me().Account["nick"] = "Ranker";
				Global.Data.User.UpdateNick("Ranker");
			}
			Me().Account["capsuleKingdomStage"] = 3;
			object cache = typeof(App.Data.Ranking).GetField("topRankMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Global.Data.Ranking);
			((System.Collections.IDictionary)cache).Clear();
			Open("AssetPanel/Container/UtilGrp/RankBtnGrp", "RankInfoPanel");
			string[,] boards = { { "LBCKRank", "UserCKGrp", "UI_Kindom_13" }, { "LBDefModeRank", "UserDefModeGrp", "UI_DefMod_074" }, { "LBUserRank", "UserCandyGrp", "UI_RANKING_02" }, { "LBGuildRank", "GuildCandyGrp", "UI_RANKING_03" } };
			for (int i = 0; i < 4; i++)
			{
				GameHost.Click("RankInfoPanel/MainPanel/BtnGrp/GORankSeleteBtn");
				GameHost.Click("RankInfoPanel/MainPanel/BtnGrp/GORankPoplist/" + boards[i, 0]);
				string grid = boards[i, 1] + "/GOItemGrid";
				// The files come by plain HTTP, which the game-time frames do not wait for.
				for (int n = 0; n < 100 && (GameHost.Find(grid) == null || GameHost.Find("SmallConnectPanel") != null); n++)
				{
					GameHost.Wait(0.1f);
					System.Threading.Thread.Sleep(20);
				}
				Assert.True(GameHost.Find(grid) != null && GameHost.Find("SmallConnectPanel") == null, GameHost.Dump(null));
				Assert.Equal(UIText(boards[i, 2]), Text("RankInfoPanel/MainPanel/BtnGrp/GORankSeleteBtn/LBRankSelecteName"));
				if (i == 0)
					Assert.Equal("3", Text(grid + "/" + Global.Data.User.Nick + "/GOHighRankGrp/LBHighRank"));
			}
			// The panel opens next on the board it shows last: the stage board, as at first.
			GameHost.Click("RankInfoPanel/MainPanel/BtnGrp/GORankSeleteBtn");
			GameHost.Click("RankInfoPanel/MainPanel/BtnGrp/GORankPoplist/LBStageRank");
			GameHost.Click("RankInfoPanel/MainPanel/BtnGrp/GOCloseBtn");
			GameHost.Wait(1);
		}

		// The back key on the main screen asks before quitting (the quit itself would end
		// the shared game loop, so the question is closed).
		[Fact]
		public void BackKeyAsksToQuit()
		{
			GameHost.Start();
			UnityEngine.Input.keysHeld.Add(UnityEngine.KeyCode.Escape);
			bool shown = GameHost.RunUntil(() => GameHost.Find("GameQuitPanel") != null, 5);
			UnityEngine.Input.keysHeld.Remove(UnityEngine.KeyCode.Escape);
			Assert.True(shown, GameHost.Dump(null));
			GameHost.Click("GameQuitPanel/MainPanel/GOCloseBtn");
			GameHost.Wait(1);
			Assert.Null(GameHost.Find("GameQuitPanel"));
		}

		// The cheat button shows on a test branch only; its panel's send does what the empty
		// SubmitInput does: nothing.
		[Fact]
		public void CheatPanelOnlyOnATestBranch()
		{
			GameHost.Start();
			AssetPanel top = (AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL];
			string branch = Global.Info.Branch;
			try
			{
				top.SetData();
				Assert.Null(GameHost.Find("AssetPanel/Container/GoogleGrp/GoogleBtnGrp"));
				Global.Info.Branch = "test";
				top.SetData();
				Open("AssetPanel/Container/GoogleGrp/GoogleBtnGrp", "CheatPanel");
				string before = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString();
				GameHost.Find("CheatPanel/Popup/Input").GetComponent<UIInput>().value = "AddArm 101 1";
				GameHost.Click("CheatPanel/Popup/SendBtn");
				GameHost.Wait(1);
				Assert.Equal(before, Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
				GameHost.Click("CheatPanel/Popup/CloseBtn");
				GameHost.Wait(1);
				Assert.Null(GameHost.Find("CheatPanel"));
			}
			finally
			{
				Global.Info.Branch = branch;
				top.SetData();
			}
		}

		// The share offer after a party-level milestone (as Scenario's rebirth shows it):
		// the Facebook stand-in never signs in, so share posts nothing and the offer stays; "not
		// today" closes it and keeps later offers away.
		[Fact]
		public void ShareOfferWithoutFacebookPostsNothing()
		{
			GameHost.Start();
			int posts = Global.Data.User.FbPost.Count;
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.FACEBOOK_SHARE_PANEL, FackbookSharePanel.TYPE.PARTY_LV, Global.Data.User.PartyLv);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("FackbookSharePanel") != null, 5), GameHost.Dump(null));
			Assert.Equal(string.Format(UIText("FB_SHARE_02"), Global.Data.User.PartyLv), Text("FackbookSharePanel/MainPanel/LBTitleInfo"));

			GameHost.Click("FackbookSharePanel/MainPanel/GOFacebackShare");
			GameHost.Wait(2);
			Assert.NotNull(GameHost.Find("FackbookSharePanel"));
			Assert.Equal(posts, Global.Data.User.FbPost.Count);
			Assert.Equal(0, J.Int(J.Child(Me().Account, "fbPost"), "_c"));

			bool deny = Global.Info.LocalOption.FBShareEveryDeny;
			GameHost.Click("FackbookSharePanel/MainPanel/GOOneDay");
			GameHost.Wait(1);
			Assert.Null(GameHost.Find("FackbookSharePanel"));
			Assert.False(Global.Manager.UI.Panel.CheckFacebook(0, 0, 1000000));
			// The choice is saved in the device folder, where the next start reads it.
			string saved = System.IO.Path.Combine(GameHost.DataPath, Global.Data.User.Uid + ".localOption.dat");
			Assert.Contains("\"FBShareEveryDeny\":true", System.IO.File.ReadAllText(saved));
			Global.Info.LocalOption.FBShareEveryDeny = deny;
		}

		// The event button opens the event panel on today's attendance; its reward is
		// taken once (the server counts it for today), a second take is refused by the cover.
		[Fact]
		public void AttendanceRewardIsTakenOncePerDay()
		{
			GameHost.Start();
			Reborn();
			((System.Collections.IDictionary)Me().Account).Remove("attend");
			SetDiamonds(0);
			Open("AssetPanel/Container/UtilGrp/EventBtnGrp", "EventPanel");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("OneDayEventGrp/GORewardGrid/CKRewardItem") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("OneDayEventGrp/GORewardGetBtn/SPGetBtnCover"));

			GameHost.Click("OneDayEventGrp/GORewardGetBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInfoPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(10), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("10", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.Equal(1, J.Int(Me().Account["attend"], "isReward"));
			Assert.NotNull(GameHost.Find("OneDayEventGrp/GORewardGetBtn/SPGetBtnCover"));
			Close(UI_PANEL.REWARD_INFO_PANEL);
			Close(UI_PANEL.EVENT_PANEL);
		}

		// The account reset asks first; its yes withdraws the account (the server forgets
		// it) and the app quits. The account and the running app are put back for the next tests.
		[Fact]
		public void AccountResetWithdrawsTheAccountAndQuits()
		{
			GameHost.Start();
			GameServer.Player me = Me();
			GameServer.Session session = null;
			foreach (GameServer.Session s in GameHost.Server.Store.Sessions)
				session = s.Player == me ? s : session;
			Open("AssetPanel/Container/UtilGrp/OptionBtnGrp", "OptionPanel");
			GameHost.Click("OptionPanel/MainPanel/GOResetBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ConfirmPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal(UIText("UI_ETC_143"), Text("ConfirmPanel/MainPanel/LBMsg"));

			GameHost.Click("ConfirmPanel/MainPanel/GOBtnGrp/GOYesBtnGrp");
			bool quit = GameHost.RunUntil(() => !UnityEngine.Engine.Running, 10);
			lock (GameHost.Server.Store.Sync)
			{
				Assert.Null(Me());
				((System.Collections.IDictionary)typeof(Store).GetField("players", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameHost.Server.Store))[me.UserKey] = me;
				session.Player = me;
			}
			UnityEngine.Engine.Running = true;
			Assert.True(quit, "the app did not quit");
			Close(UI_PANEL.OPTION_PANEL);
		}

		// The shared help (COMMON_HELP_PANEL; the dungeon's gold key info, the kingdom and guild info
		// buttons): the pages of Help group 34 in order with their image, the title icon only where the
		// page has one; Next wraps back to the first page.
		[Fact]
		public void CommonHelpShowsItsGroupsPagesAndWraps()
		{
			GameHost.Start();
			string help = "CommonHelpPanel/MainPanel/";
			if (GameHost.Find("DgPanel/MainPanel/GoldenDungeon/KeyInfoBtn") == null)
			{
				Global.Data.User.ScenarioReborn.count = 1;
				((MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL]).SetRetrunBtnDisplay(Global.Data.User.Stage);
				Open("MainPanel/Container/MenuGrp/Dungeon", "DgPanel/MainPanel/GoldenDungeon/KeyInfoBtn");
			}
			Open("DgPanel/MainPanel/GoldenDungeon/KeyInfoBtn", help + "LBPageDesc");
			Assert.Equal("UI_Help_Title_34", Text(help + "LBTitle"));
			Assert.Equal(UIText("UI_Help_34_1"), Text(help + "LBPageDesc"));
			Assert.NotNull(GameHost.Find(help + "LBPageTitle/SPIcon"));
			Assert.NotNull(GameHost.Find(help + "ImagePivot/Help_GoldenKey"));
			GameHost.Click(help + "BtnNext");
			Assert.Equal(UIText("UI_Help_34_2"), Text(help + "LBPageDesc"));
			Assert.Null(GameHost.Find(help + "LBPageTitle/SPIcon"));
			GameHost.Click(help + "BtnNext");
			Assert.Equal(UIText("UI_Help_34_1"), Text(help + "LBPageDesc"));
			GameHost.Click(help + "BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("CommonHelpPanel") == null, 5), GameHost.Dump(null));
			GameHost.Click("DgPanel/MainPanel/GOCloseBtn");
			GameHost.Wait(1);
		}
	}
}
