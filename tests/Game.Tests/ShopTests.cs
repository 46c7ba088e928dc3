using System.Numerics;
using App.Enum;
using GameServer;
using LitJson;
using Xunit;

namespace Game.Tests
{
	/// <summary>The shop jobs as the Player drives them from the top bar's diamond button.</summary>
	[Collection("Game")]
	public class ShopTests
	{
		static GameServer.Player Me()
		{
			return GameHost.Server.Store.Find(Global.Info.UserKey);
		}

		static void SetDiamonds(long value)
		{
			Me().SetAsset((int)ASSET.DIAMOND, value);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost(value.ToString());
		}

		static void OpenShop()
		{
			GameHost.Click("AssetPanel/Container/AssetGrp/DiaPlusBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ShopPanel") != null, 10), GameHost.Dump(null));
		}

		static void CloseShop()
		{
			GameHost.Click("ShopPanel/MainPanel/PanelTopGrp/Close");
			GameHost.Wait(1);
		}

		// The cash tab lists the diamond pack (Billing 1) with its store price; the store
		// stand-in does not take the payment, so nothing is given and the connecting panel closes.
		// A purchase the test itself marks paid runs the server's three steps and gives the diamonds.
		[Fact]
		public void CashPackIsGivenOnlyWhenPaid()
		{
			GameHost.Start();
			SetDiamonds(0);
			OpenShop();
			string buy = "CashGrp/BtnGrp/GOOnSaleBtnGrp/BuyBtnGrp";
			Assert.Equal("$0.99", GameHost.Find(buy + "/Label").GetComponent<UILabel>().text);

			GameHost.Click(buy);
			GameHost.Wait(2);
			Assert.Null(GameHost.Find("ConnectPanel"));
			Assert.Equal(BigInteger.Zero, Me().Asset((int)ASSET.DIAMOND));
			Assert.False(Me().Map("iapHistory").ContainsKey("1"));

			Stores.Store.SetPaid("dia_100", "receipt-1");
			GameHost.Click(buy);
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "100", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(100), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(1, J.Int(Me().Map("iapHistory")["1"], "_b"));
			Assert.Equal("100", GameHost.Find("ShopPanel/MainPanel/PanelTopGrp/AssetGrp/DiaCostGrp/LabelGrp/Label").GetComponent<UILabel>().text);
			CloseShop();
		}

		// The cash tab's featured package (Billing 2, GoodsType 2) opens its info panel with
		// the box's contents and the store price; its buy runs the purchase, which the store
		// stand-in does not take: the panel closes and nothing is given.
		[Fact]
		public void PackageInfoBuysThroughTheStore()
		{
			GameHost.Start();
			OpenShop();
			GameHost.Click("CashShopGrp/SpecialBox/PackageItem/BtnGrp/Btn_Info");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuyPackageInfoPanel") != null, 5), GameHost.Dump(null));
			string main = "BuyPackageInfoPanel/MainPanel/";
			Assert.Equal("Shop_Starter", GameHost.Find(main + "LBTitle").GetComponent<UILabel>().text);
			Assert.Equal("icon_box01", GameHost.Find(main + "GOPackageInfoGrp/SPBox").GetComponent<UISprite>().spriteName);
			Assert.Equal("Shop_Dia_100\nx100", GameHost.Find(main + "GOPackageInfoGrp/GOInBoxInfo/1/LBPackage1").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find(main + "GOPackageInfoGrp/GOInBoxInfo/2/LBPackage2"));
			Assert.Equal("$4.99", GameHost.Find(main + "GOBuyBtnGrp/LBBuyBtnLabel").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find(main + "GOArmBoxInfoGrp"));

			GameHost.Click(main + "GOBuyBtnGrp");
			GameHost.Wait(2);
			Assert.Null(GameHost.Find("BuyPackageInfoPanel"));
			Assert.Null(GameHost.Find("ConnectPanel"));
			Assert.False(Me().Map("iapHistory").ContainsKey("2"));
			CloseShop();
		}

		// A gold fever package (Billing 68) that ran out while its bonus time still runs:
		// the next stage begin asks the server for the bonus dates and offers the monthly VIP
		// panel; its info lists the box, its buy goes to the store, which does not take the payment:
		// the code's own cancel message shows and nothing is given.
		[Fact]
		public void MonthlyVipOfferAfterTheFeverPackageRanOut()
		{
			GameHost.Start();
			JsonData iap = J.Obj();
			iap["_p"] = 68;
			iap["_d"] = System.DateTime.UtcNow.AddDays(-1).ToString("o");
			iap["_s"] = 3;
			iap["_t"] = "fever";
			iap["_b"] = 1;
			Me().Map("iapHistory")["68"] = iap;
			Me().Account["goldFeverBonusDate"] = Call.Now() + 3600;
			// The client's copy as the login leaves it while the package runs.
			Global.Data.User.IAPHistory[68] = Core.Utils.NJson.Decode<App.Net.IAP>(iap.ToJson());
			Global.Manager.UI.Data.IAPInfo.SetData();
			Global.Info.IsUsePeriodGoldFeverPackage = true;
			Me().Account["lastStage"] = Call.Now();  // a begin with no offline reward to show first
			((App.Game.Scenario)Global.Manager.Battle.Now).SendScenarioBegin(false);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MonthlyVIPShowPanel") != null, 10), GameHost.Dump(null));
			string main = "MonthlyVIPShowPanel/MainPanel/";
			Assert.Equal("Shop_GoldFever", GameHost.Find(main + "Title").GetComponent<UILabel>().text);
			Assert.Equal("icon_gigan_03_bonus", GameHost.Find(main + "Icon").GetComponent<UISprite>().spriteName);
			Assert.Equal("$9.99", GameHost.Find(main + "BuyBtn/Label").GetComponent<UILabel>().text);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(main + "Time").GetComponent<UILabel>().text != "", 2), "no bonus countdown");

			GameHost.Click(main + "InfoBtn");
			string info = "MonthlyVIPInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MonthlyVIPInfoPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Shop_GoldFever_Gold", GameHost.Find(info + "GOInBoxInfo/2/Label").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find(info + "GOInBoxInfo/3/Label"));
			GameHost.Click(info + "GOBottomBtnGrp");
			GameHost.Click(main + "BuyBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PopupPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("__iap_cancel"), GameHost.Find("PopupPanel/MainPanel/LBMsg").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find("MonthlyVIPShowPanel"));
			Assert.Null(GameHost.Find("ConnectPanel"));
			Assert.Equal(1, J.Int(Me().Map("iapHistory")["68"], "_b"));
			GameHost.Click("PopupPanel/MainPanel/GOAlertBtn");
			GameHost.Wait(1);

			((System.Collections.IDictionary)Me().Map("iapHistory")).Remove("68");
			Me().Account["goldFeverBonusDate"] = 0;
			Global.Data.User.IAPHistory.Remove(68);
			Global.Manager.UI.Data.IAPInfo.Remove(68);
			Global.Data.User.GoldFeverBonusDate = 0;
		}

		// The free ad box (ADShop row for the party level) is open to a click, but the ad
		// stand-in never has an ad: the code's own failure message shows and no box is asked for.
		[Fact]
		public void FreeAdBoxWithoutAnAdGivesNothing()
		{
			GameHost.Start();
			OpenShop();
			int boxes = Me().Map("weaponInven").Count;
			Assert.Null(GameHost.Find("FreeAdsSet/Button/Cover"));
			Assert.Equal("icon_box02", GameHost.Find("FreeAdsSet/Items/1/Icon").GetComponent<UISprite>().spriteName);
			// Music off: the host's scenes have no background music source (GameBase.Sound unset)
			// for the ad's mute to reach.
			int music = Global.Data.User.Option.BackMusic;
			Global.Data.User.Option.SetBackMusic(0);
			GameHost.Click("FreeAdsSet/Button");
			Global.Data.User.Option.SetBackMusic(music);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_ADSHOP_04"), GameHost.Find("ShortTimeMsgPanel/MainPanel/LBMsg").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find("ConnectPanel"));
			Assert.Equal(boxes, Me().Map("weaponInven").Count);
			GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") == null, 10);
			CloseShop();
		}

		// At speed 1 the main screen's speed button opens the speed shop (Shop rows
		// of type 11); a speed buff bought with diamonds runs on the server's shop record and costs its
		// price, and the battle runs at its ShopPar (CONST Game_Speed_2). The speed button then
		// toggles the bought speed off (speed 1 and its icon) and on again.
		[Fact]
		public void SpeedBuffIsBoughtWithDiamondsAndToggled()
		{
			GameHost.Start();
			SetDiamonds(500);
			NoSpeedBuff();
			string button = "MainPanel/Container/LTGrp/GameSpd";
			GameHost.Click(button);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GameSpdSalePanel") != null, 10), GameHost.Dump(null));
			Assert.Equal("Shop_Speed_2x", GameHost.Find("GameSpdSalePanel/MainPanel/GOGoodsGrp/GameSpdSaleItem/LBLFTitle").GetComponent<UILabel>().text);

			GameHost.Click("GameSpdSalePanel/MainPanel/GOGoodsGrp/GameSpdSaleItem/GOOnSaleBtnGrp/GOOnSaleBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "400", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(400), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(1, J.Int(Me().Map("shops")["11"], "_l"));
			Assert.Equal(1, Global.Data.User.Shops["11"].Level);
			UISprite icon = GameHost.Find(button + "/SPGameSpdIcon").GetComponent<UISprite>();
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GameSpdSalePanel") == null, 5), GameHost.Dump(null));
			Assert.Equal("icon_speed_02", icon.spriteName);
			Assert.Equal(2f, Global.Manager.Battle.Now.TimeScale);

			GameHost.Click(button);
			Assert.Null(GameHost.Find("GameSpdSalePanel"));
			Assert.Equal("icon_speed_01", icon.spriteName);
			Assert.Equal(1f, Global.Manager.Battle.Now.TimeScale);
			GameHost.Click(button);
			Assert.Equal("icon_speed_02", icon.spriteName);
			Assert.Equal(2f, Global.Manager.Battle.Now.TimeScale);
			// The other tests run at speed 1.
			NoSpeedBuff();
		}

		/// <summary>No speed buff on the account and the client (a PvP match pays time on the x3 one): speed 1.</summary>
		internal static void NoSpeedBuff()
		{
			foreach (string shop in new[] { "11", "12" })
			{
				if (Me().Map("shops").ContainsKey(shop))
					Me().Map("shops").Remove(shop);
				Global.Data.User.Shops.Remove(shop);
			}
			Global.Data.User.ResetShopBuff();
			Global.Manager.Battle.Now.IgnoreTimeBuff = false;
			Global.Manager.UI.Panel.UpdateGameSpdBuff();
		}

		// A buff of the buff tab sold for diamonds (Shop 10, BuyingCash 2: the code's
		// ASSET.CASH) shows its buy button; its panel buys it with diamonds on the shop record,
		// which the account file written after it holds (a server with an accounts folder).
		[Fact]
		public void BuffIsBoughtWithDiamondsFromTheBuffTab()
		{
			GameHost.Start();
			SetDiamonds(500);
			int level = Global.Data.User.Shops.ContainsKey("10") ? Global.Data.User.Shops["10"].Level : 0;
			OpenShop();
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/BuffShopBtn");
			string item = "BuffShopGrp/BuffListGrp/ItemGrp/ItemList/ItemGrid/10/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(item + "GOOnSaleBtnGrp/GOBuyBtnGrp") != null, 5), GameHost.Dump(null));
			Assert.Null(GameHost.Find(item + "GOADGrp"));
			GameHost.Click(item + "GOOnSaleBtnGrp/GOBuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuffShopBuyPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Shop_Power", GameHost.Find("BuffShopBuyPanel/MainPanel/LBTitle").GetComponent<UILabel>().text);

			// The file as written after the last request, the stage requests held off by a paused battle.
			Global.Manager.Battle.Now.Pause();
			GameHost.Wait(1);
			string folder = System.IO.Path.Combine(GameHost.DataPath, "accounts");
			Store store = new Store(folder);
			store.Save(Me());
			GameHost.Click("BuffShopBuyPanel/MainPanel/GOBuyBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "400", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(400), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(level + 1, J.Int(Me().Map("shops")["10"], "_l"));
			Assert.Equal(level + 1, Global.Data.User.Shops["10"].Level);
			store.Save(Me());
			GameServer.Player stored = new Store(folder).Find(Me().UserKey);
			Assert.Equal(new BigInteger(400), stored.Asset((int)ASSET.DIAMOND));
			Assert.Equal(level + 1, J.Int(stored.Map("shops")["10"], "_l"));
			Global.Manager.Battle.Now.Resume();
			Global.Manager.UI.Panel.CloseAllSubPanel();
			GameHost.Wait(1);
		}

		// The weapon tab's hot deal (Account.hotDeal, HotDeal row 1 at 50 diamonds) opens its
		// panel; one buy takes the price, gives one of the weapon and lowers the stock shown.
		[Fact]
		public void HotDealWeaponIsBought()
		{
			GameHost.Start();
			SetDiamonds(100);
			int left = J.Int(Me().Map("hotDeal"), "_c") - J.Int(Me().Map("hotDeal"), "_b");
			int before = Global.Data.User.WeaponInven.ContainsKey("102") ? Global.Data.User.WeaponInven["102"].Count : 0;
			OpenShop();
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/WeaponBtn");
			GameHost.Click("HotDealGrp/SaleIcon/BtnGrp/BuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("HotDealPanel") != null, 5), GameHost.Dump(null));
			string main = "HotDealPanel/MainPanel/";
			Assert.Equal(left.ToString(), GameHost.Find(main + "LBCount").GetComponent<UILabel>().text);
			Assert.Equal("50", GameHost.Find(main + "BtnGrp/BuyBtn/Label").GetComponent<UILabel>().text);

			GameHost.Click(main + "BtnGrp/BuyBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "50", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(50), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(before + 1, J.Int(Me().Map("weaponInven")["102"], "_c"));
			Assert.Equal((left - 1).ToString(), GameHost.Find(main + "LBCount").GetComponent<UILabel>().text);
			GameHost.Click(main + "BtnGrp/CloseBtn");
			GameHost.Wait(1);
			CloseShop();
		}

		// A running hot deal (the new account's lasts until 2100) puts the alarm on the main
		// screen's shop button at the alarm refresh of a stage begin; an expired one takes it off.
		[Fact]
		public void RunningHotDealShowsTheShopButtonsAlarm()
		{
			GameHost.Start();
			const string alarm = "MainPanel/Container/LBBtnGrp/ShopInfoBtn/AlarmGrp";
			App.Net.HotDeal deal = Global.Data.User.HotDeal;
			long ttl = deal.TTL;
			bool goodnight = Global.Info.GoodnightAlarmActive;
			try
			{
				// The goodnight alarm shares the object: it is off, as after a look at the buff tab.
				Global.Info.GoodnightAlarmActive = false;
				Global.Manager.UI.Panel.RefreshMainPanelAlarm();
				Assert.NotNull(GameHost.Find(alarm));
				deal.TTL = Global.Utils.Secs() - 1;
				Global.Manager.UI.Panel.RefreshMainPanelAlarm();
				Assert.Null(GameHost.Find(alarm));
			}
			finally
			{
				deal.TTL = ttl;
				Global.Info.GoodnightAlarmActive = goodnight;
				Global.Manager.UI.Panel.RefreshMainPanelAlarm();
			}
		}

		// The PvP-coin tab (the player has a league) lists the boxes sold for PvP coins
		// (ArmsShop ShopType 1); one is bought for its coins through the box info panel. The
		// raid-point tab, shown to guild members, lists the raid-point boxes: too dear without points.
		[Fact]
		public void PvPCoinAndRaidPointTabsSellTheirBoxes()
		{
			GameHost.Start();
			Me().SetAsset((int)ASSET.PVP_COIN, 150);
			Global.Data.User.Assets[ASSET.PVP_COIN].SetCost("150");
			Me().SetAsset((int)ASSET.RAID_POINT, 0);
			Global.Data.User.Assets[ASSET.RAID_POINT].SetCost("0");
			int before = Global.Data.User.WeaponInven.ContainsKey("102") ? Global.Data.User.WeaponInven["102"].Count : 0;
			OpenShop();
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/PvPShopBtn");
			string row = "PvPShopGrp/GOItemGrid/101/BtnGrp/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(row + "BuyBtnGrp") != null, 5), GameHost.Dump(null));
			Assert.Equal("100", GameHost.Find(row + "BuyBtnGrp/Label").GetComponent<UILabel>().text);
			GameHost.Click(row + "BuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuyItemInfoPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("BuyItemInfoPanel/MainPanel/BtnGrp/BuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.PVP_COIN].Value.ToString() == "50", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(50), Me().Asset((int)ASSET.PVP_COIN));
			Assert.Equal(before + 1, J.Int(Me().Map("weaponInven")["102"], "_c"));
			Global.Manager.UI.Panel.CloseAllSubPanel();
			GameHost.Wait(1);

			// The tab shows for a guild member (gid and uuid, as the guild join leaves them).
			long gid = Global.Data.User.Guild;
			string uuid = Global.Data.User.GuildUUID;
			if (gid == 0)
			{
				Global.Data.User.Guild = 1;
				Global.Data.User.GuildUUID = "guild";
			}
			OpenShop();
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/RaidShopBtn");
			row = "RaidShopGrp/GOItemGrid/201/BtnGrp/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(row + "CantBuyBtnGrp") != null, 5), GameHost.Dump(null));
			Assert.Equal("200", GameHost.Find(row + "CantBuyBtnGrp/Label").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find(row + "BuyBtnGrp"));
			Global.Data.User.Guild = gid;
			Global.Data.User.GuildUUID = uuid;
			CloseShop();
		}

		// A holy weapon (Arms 611, grade 6) with one piece, short of the two its next level
		// needs: the helper's weapon view offers the smith's buy (ArmsShop 301, ShopType SMITH),
		// whose panel buys one more piece for diamonds (ShopBuyBox gives the weapon itself).
		[Fact]
		public void HolyWeaponPieceIsBoughtFromTheSmith()
		{
			GameHost.Start();
			SetDiamonds(500);
			if (!Global.Data.User.WeaponInven.ContainsKey("611"))
			{
				JsonData w = JsonMapper.ToObject("{\"_i\":611,\"_c\":1,\"_l\":1,\"_e\":1,\"_g\":0,\"_r\":[]}");
				Me().Map("weaponInven")["611"] = w;
				Global.Box.Arms.ApplyReward(new App.Net.RewardItem { type = (int)REWARD_TYPE.ARMS, count = 1, value = 611 });
			}
			int before = Global.Data.User.WeaponInven["611"].Count;
			GameHost.Click("MainPanel/Container/LBBtnGrp/WeaponPanelBtn");
			string buy = HeroTests.Info + "WeaponInfoGrp/BuyGrp/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(HeroTests.Info + "WeaponInfoGrp/WeaponInfo") != null, 5), GameHost.Dump(null));
			GameHost.Click("CharSelecterGrp/GOItemGrid/3001");
			GameHost.Click("611");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(buy + "BtnBuy") != null, 5), GameHost.Dump(null));
			Assert.Equal(before + "/2", GameHost.Find(buy + "ProcessGrp/Label").GetComponent<UILabel>().text);
			GameHost.Click(buy + "BtnBuy");
			string main = "SingleWeaponBuyPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find("SingleWeaponBuyPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Holy Sword", GameHost.Find(main + "LBWpTitleName").GetComponent<UILabel>().text);
			Assert.NotNull(GameHost.Find(main + "GOHolyDetailInfoGrp"));
			Assert.Equal("300", GameHost.Find(main + "BtnGrp/BuyBtn/Label").GetComponent<UILabel>().text);

			GameHost.Click(main + "BtnGrp/BuyBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "200", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(200), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(before + 1, J.Int(Me().Map("weaponInven")["611"], "_c"));
			Assert.Equal((before + 1) + "/2", GameHost.Find(main + "LBProcess").GetComponent<UILabel>().text);
			GameHost.Click(main + "BtnGrp/CloseBtn");
			GameHost.Click("CharSelecterGrp/GOItemGrid/1");
			GameHost.Click(HeroTests.Info + "PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		// The weapon tab's shared box row (999) lists the weapon boxes (ArmsShop); its info
		// panel buys one for its price (ShopBuyBox), and the box's weapon is in both inventories.
		// With too few diamonds the can't-buy button shows instead.
		[Fact]
		public void WeaponBoxIsBoughtFromTheBoxShop()
		{
			GameHost.Start();
			SetDiamonds(50);
			OpenShop();
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/WeaponBtn");
			GameHost.Click("CharShopGrp/GOItemGrid/999/GOBuyBtnGrp");
			string row = "GOShopItemGrid/1/GOWeaponItemGrp/WeaponShopItem/BtnGrp/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(row + "CantBuyBtnGrp") != null, 5), GameHost.Dump(null));
			Assert.Null(GameHost.Find(row + "BuyBtnGrp"));
			CloseShop();

			SetDiamonds(500);
			int before = Global.Data.User.WeaponInven.ContainsKey("102") ? Global.Data.User.WeaponInven["102"].Count : 0;
			OpenShop();
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/WeaponBtn");
			GameHost.Click("CharShopGrp/GOItemGrid/999/GOBuyBtnGrp");
			GameHost.Click(row + "BuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuyItemInfoPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("100", GameHost.Find("BuyItemInfoPanel/MainPanel/BtnGrp/BuyBtnGrp/LabelGrp/Label").GetComponent<UILabel>().text);

			GameHost.Click("BuyItemInfoPanel/MainPanel/BtnGrp/BuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "400", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(400), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(before + 1, J.Int(Me().Map("weaponInven")["102"], "_c"));
			Assert.Equal(before + 1, Global.Data.User.WeaponInven["102"].Count);
			Assert.Equal(1, J.Int(Me().Map("shopBoxMap")["1"], "count"));

			// The box opens on what it gave; once shown, the same box can be bought again from there.
			string open = "BoxOpenPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(open + "GOReopenBtnGrp") != null, 10), GameHost.Dump(null));
			Assert.Equal("1", GameHost.Find(open + "GOItemList/GOItemGrid/102/LBItemCount").GetComponent<UILabel>().text);
			Assert.Null(GameHost.Find(open + "GOReopenBtnGrp/GOCoverBtn"));
			GameHost.Click(open + "GOReopenBtnGrp");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "300" && GameHost.Find(open + "GOReopenBtnGrp") != null, 10), GameHost.Dump(null));
			Assert.Equal("300", GameHost.Find(open + "LBCost").GetComponent<UILabel>().text);
			Assert.Equal(new BigInteger(300), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(before + 2, Global.Data.User.WeaponInven["102"].Count);
			GameHost.Click(open + "GOCloseBtn");
			Global.Manager.UI.Panel.CloseAllSubPanel();
			GameHost.Wait(1);
		}

		// A high-grade box card: the raid-point box (ArmsShop 201, box 22) gives the holy
		// sword (Arms 611, grade 6, season 1); its card in the box opening has the holy glow and the
		// season mark tinted from the UI colour list (UIDatabase.holySeasonColor).
		[Fact]
		public void RaidBoxOpensItsHolyWeaponWithGlowAndSeasonMark()
		{
			GameHost.Start();
			if (!Global.Data.User.WeaponInven.ContainsKey("611"))
			{
				Me().Map("weaponInven")["611"] = JsonMapper.ToObject("{\"_i\":611,\"_c\":1,\"_l\":1,\"_e\":1,\"_g\":0,\"_r\":[]}");
				Global.Box.Arms.ApplyReward(new App.Net.RewardItem { type = (int)REWARD_TYPE.ARMS, count = 1, value = 611 });
			}
			int before = Global.Data.User.WeaponInven["611"].Count;
			Me().SetAsset((int)ASSET.RAID_POINT, 200);
			Global.Data.User.Assets[ASSET.RAID_POINT].SetCost("200");
			long gid = Global.Data.User.Guild;
			string uuid = Global.Data.User.GuildUUID;
			if (gid == 0)
			{
				Global.Data.User.Guild = 1;
				Global.Data.User.GuildUUID = "guild";
			}
			OpenShop();
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/RaidShopBtn");
			string row = "RaidShopGrp/GOItemGrid/201/BtnGrp/BuyBtnGrp";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(row) != null, 5), GameHost.Dump(null));
			GameHost.Click(row);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuyItemInfoPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("BuyItemInfoPanel/MainPanel/BtnGrp/BuyBtnGrp");
			string card = "BoxOpenPanel/MainPanel/GOItemList/GOItemGrid/611/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BoxOpenPanel/MainPanel/GOReopenBtnGrp") != null, 10), GameHost.Dump(null));
			Assert.Equal(before + 1, J.Int(Me().Map("weaponInven")["611"], "_c"));
			Assert.NotNull(GameHost.Find(card + "GOEffectGrp/eff_item_holy"));
			Assert.Equal("Icon_HolyS01", GameHost.Find(card + "GOHolySeasonGrp/SPHolySeason").GetComponent<UISprite>().spriteName);
			Assert.Equal(new UnityEngine.Color(1f, 0.8f, 0.2f, 1f), GameHost.Find(card + "GOHolySeasonGrp/SPHolySeasonBg").GetComponent<UISprite>().color);

			Me().Map("weaponInven")["611"]["_c"] = before;
			Global.Data.User.AddWeaponInven(611, -1);
			Global.Data.User.Guild = gid;
			Global.Data.User.GuildUUID = uuid;
			Global.Manager.UI.Panel.CloseAllSubPanel();
			GameHost.Wait(1);
		}
	}
}
