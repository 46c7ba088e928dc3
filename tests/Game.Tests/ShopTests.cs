using System.Numerics;
using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The shop jobs (issue 23) as the Player drives them from the top bar's diamond button.</summary>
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

		// Job 40: the cash tab lists the diamond pack (Billing 1) with its store price; the store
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

		// Job 40: the free ad box (ADShop row for the party level) is open to a click, but the ad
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

		// Job 42: the main screen's speed button opens the speed shop (Shop rows of type 11); a
		// speed buff bought with diamonds runs on the server's shop record and costs its price.
		[Fact]
		public void SpeedBuffIsBoughtWithDiamonds()
		{
			GameHost.Start();
			SetDiamonds(500);
			GameHost.Click("MainPanel/Container/LTGrp/GameSpd");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GameSpdSalePanel") != null, 10), GameHost.Dump(null));
			Assert.Equal("Shop_Speed_2x", GameHost.Find("GameSpdSalePanel/MainPanel/GOGoodsGrp/GameSpdSaleItem/LBLFTitle").GetComponent<UILabel>().text);

			GameHost.Click("GameSpdSalePanel/MainPanel/GOGoodsGrp/GameSpdSaleItem/GOOnSaleBtnGrp/GOOnSaleBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "400", 10), GameHost.Dump(null));
			Assert.Equal(new BigInteger(400), Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(1, J.Int(Me().Map("shops")["11"], "_l"));
			Assert.Equal(1, Global.Data.User.Shops["11"].Level);
		}

		// Job 41: the weapon tab's hot deal (Account.hotDeal, HotDeal row 1 at 50 diamonds) opens its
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

		// Job 41: the weapon tab's shared box row (999) lists the weapon boxes (ArmsShop); its info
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
	}
}
