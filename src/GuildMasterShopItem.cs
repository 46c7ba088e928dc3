/*
 * Shows one guild shop entry as a list row and runs its purchase. Init stores the entry and owning
 * list, builds the child-node map once, then SetData redraws the row. A redraw hides the content
 * group, picks a layout from the entry's Type, then sets price, buy-button state and remaining
 * count. A buy click opens a confirmation panel that can re-run BuyCheck. Confirming sends a
 * network request, and its reply updates guild gold and the daily count, redraws the row and asks
 * the parent list to refresh its assets. Init must run before RefreshItem or any click, since
 * every method reads the node map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Table;
using BigInteger = Core.BigInt.BigInteger;
using App.UI;
using App.Enum;
using Core.Utils;
using TBL.Data;

public class GuildMasterShopItem : MonoBehaviour {

	/// <summary>
	/// Child nodes keyed by name; built on the first Init and reused on later Init calls with new
	/// data.
	/// </summary>
	private Dictionary<string, UnityNode> nodes;
	private CArmsShop item;
	private GuildShopMasterList parent;
	private App.Net.Guild.Join myGuildInfo;

	public void Init(CArmsShop data, GuildShopMasterList parent)
	{
		item = data;
		this.parent = parent;

		if (nodes == null) {
			nodes = Global.Manager.UI.Util.GetAllChild (this.transform);
		}

		SetData ();
	}

	void SetData()
	{
		// Skips a redraw before Init has built the node map; RefreshItem has no such check.
		if (nodes == null) {
			return;
		}

		DisActiveInfo ();
		SetItem ();
		SetPrice ();
		SetBuyCount ();
	}

	void DisActiveInfo()
	{
		// Hides every direct child of GOContentGrp so only the groups the chosen layout turns back
		// on stay visible.
		Transform contentGrp = nodes ["GOContentGrp"].transform;
		for (int i = 0, count = contentGrp.childCount; i < count; i++) {
			Transform child = contentGrp.GetChild (i);
			child.gameObject.SetActive (false);
		}
	}

	void SetItem()
	{
		// Types 0 and 3 share the package layout; any other value leaves the content hidden, while
		// price and count are still set.
		switch (item.Type) {
		case 0:
			SetPackageItem ();
			break;
		case 1:
			SetArmsItem ();
			break;
		case 2:
			SetCharacterItem ();
			break;
		case 3:
			SetPackageItem ();
			break;
		}
	}

	void SetPackageItem()
	{
		nodes ["GOPackageGrp"].GameObject.SetActive (true);
		nodes ["LBSingleTitle"].GameObject.SetActive (true);
		nodes ["GOIconWithTitleGrp"].GameObject.SetActive (false);
		nodes ["GOAllCharPackageGrp"].GameObject.SetActive (false);
		nodes ["GOOneCharPackageGrp"].GameObject.SetActive (false);
		nodes ["GOBoxPackageGrp"].GameObject.SetActive (false);
		nodes ["GOPackageDesc"].GameObject.SetActive (true);

		nodes ["LBPackageDesc"].Label.text = item.Desc;

		// Default colours, replaced below by some TypeOption branches; a TypeOption other than 0,
		// 1 or 2 keeps them and the plain description.
		nodes ["SPBg"].Sprite.color = new Color32 (135, 157, 219, 255);
		nodes ["SPInBg"].Sprite.color = new Color32 (54, 75, 129, 255);
		nodes ["SPEffect"].Sprite.color = new Color32 (255, 255, 255, 117);

		int boxId = item.BoxID;

		switch (item.TypeOption) {
		case 0:
			{
				nodes ["GOBoxPackageGrp"].GameObject.SetActive (true);
				nodes ["GOPackageDesc"].GameObject.SetActive (false);
				nodes ["LBSingleTitle"].Label.text = item.Name;

				CArmsBoxDesc boxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc [boxId];
				nodes ["SPBoxPackageIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get (boxDesc.ItemAtlas);
				nodes ["SPBoxPackageIcon"].Sprite.spriteName = boxDesc.IconSprite;

				// Box colours replace the defaults only when IconInBgColor is non-empty, although
				// IconBackBgColor is read too.
				if (!string.IsNullOrEmpty (boxDesc.IconInBgColor)) {
					nodes ["SPBg"].Sprite.color = Global.Manager.UI.Util.ConvertColor (boxDesc.IconBackBgColor);
					nodes ["SPInBg"].Sprite.color = Global.Manager.UI.Util.ConvertColor (boxDesc.IconInBgColor);
				}
			}
			break;
		case 1:
			{
				nodes ["LBSingleTitle"].Label.text = item.Name;
				nodes ["SPPackageDescIcon"].Sprite.spriteName = item.DescIcon;

				CArmsBoxDesc boxDesc = Singleton<Manager>.Inst.GenData.ArmsBoxDesc [boxId];
				// A first item icon whose name contains "face" is taken from the shared character
				// icon atlas; any other comes from the box's own atlas.
				if (boxDesc.ItemIcon (0).Contains ("face")) {
					nodes ["SPAllCharIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get ("Atlas/Common/Character Icon");
				} else {
					nodes ["SPAllCharIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get (boxDesc.ItemAtlas);
				}
				nodes ["SPAllCharIcon"].Sprite.spriteName = boxDesc.ItemIcon (0);

				nodes ["LBPackageDesc"].Label.text = item.Desc;
				nodes ["GOAllCharPackageGrp"].GameObject.SetActive (true);

				// Checked in this order, so a DescIcon containing both "06" and "05" takes only
				// the first branch, which changes just the effect tint.
				if (item.DescIcon.Contains ("06")) {
					nodes ["SPEffect"].Sprite.color = new Color32 (66, 96, 172, 225);
				} else if (item.DescIcon.Contains ("05")) {
					nodes ["SPBg"].Sprite.color = new Color32 (255, 141, 141, 255);
					nodes ["SPInBg"].Sprite.color = new Color32 (121, 43, 56, 255);
					nodes ["SPEffect"].Sprite.color = new Color32 (158, 54, 74, 255);
				}
			}
			break;
		case 2:
			{
				nodes ["GOOneCharPackageGrp"].GameObject.SetActive (true);
				nodes ["LBSingleTitle"].Label.text = item.Name;
				nodes ["SPPackageDescIcon"].Sprite.spriteName = item.DescIcon;
				nodes ["LBPackageDesc"].Label.text = item.Desc;

				// CharCondition is used directly as the index into the Character table.
				int charIndex = item.CharCondition;
				nodes ["SPOnePackageIcon"].Sprite.spriteName = Singleton<Manager>.Inst.Reader.Character [charIndex].CharacterIcon;
			}
			break;
		}
	}

	void SetArmsItem()
	{
		int boxId = item.BoxID;

		nodes ["GOCharSellGrp"].GameObject.SetActive (true);
		nodes ["LBSingleTitle"].GameObject.SetActive (true);
		nodes ["GOIconWithTitleGrp"].GameObject.SetActive (false);

		nodes ["SPBg"].Sprite.color = new Color32 (238, 135, 215, 255);
		nodes ["SPInBg"].Sprite.color = new Color32 (102, 53, 114, 255);
		nodes ["SPEffect"].Sprite.color = new Color32 (127, 54, 132, 255);

		// This layout reads BoxID as an index into the Character table.
		nodes ["SPCharSellIcon"].Sprite.spriteName = Singleton<Manager>.Inst.Reader.Character [boxId].SaleImg;
		nodes ["LBCharSellDesc"].Label.text = item.Desc;
		nodes ["LBSingleTitle"].Label.text = item.Name;
	}

	void SetCharacterItem()
	{
		int boxId = item.BoxID;
		// This layout reads BoxID as an index into the Arms table.
		CArms arms = Singleton<Manager>.Inst.Reader.Arms [boxId];

		nodes ["GOWeaponGrp"].GameObject.SetActive (true);
		nodes ["LBSingleTitle"].GameObject.SetActive (false);
		nodes ["GOIconWithTitleGrp"].GameObject.SetActive (true);

		nodes ["SPBg"].Sprite.color = new Color32 (255, 141, 141, 255);
		nodes ["SPInBg"].Sprite.color = new Color32 (250, 159, 159, 255);
		nodes ["SPEffect"].Sprite.color = new Color32 (255, 255, 255, 100);

		nodes ["LBIconwithTitle"].Label.text = item.Name;
		nodes ["LBWeapon"].Label.text = arms.Name;

		// Atlas and scale change only when the atlas name differs, so a row reused with the same
		// atlas keeps the scale it already had.
		if (nodes ["SPWpIcon"].Sprite.atlas.name != arms.AtlasName) {
			UIAtlas atlas = Global.Manager.UI.Data.AtlasPool.Get ("Atlas/Common/" + arms.AtlasName);
			nodes ["SPWpIcon"].Sprite.atlas = atlas;
			nodes ["SPWpShodow"].Sprite.atlas = atlas;
			nodes ["SPWpIcon"].transform.localScale = new Vector3 (arms.UpgradeIconSize, arms.UpgradeIconSize, 0f);
			nodes ["SPWpShodow"].transform.localScale = new Vector3 (arms.UpgradeIconSize, arms.UpgradeIconSize, 0f);
		}

		nodes ["SPWpIcon"].Sprite.spriteName = arms.ArmIcon;
		nodes ["SPWpShodow"].Sprite.spriteName = arms.ArmIcon;
	}

	void SetPrice()
	{
		// The price comes from the user's ShopBoxMap keyed by the entry's Index, and the cost icon
		// from SellType cast to ASSET.
		long price = Global.Data.User.ShopBoxMap.GetBuyPrice (item.Index);
		nodes ["LBBuyCost"].Label.text = new BigInteger (price).ToDisplay (false);
		nodes ["SPBuyCostIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName ((ASSET)item.SellType);

		// The cover sits over the buy button whenever BuyCheck fails.
		if (!BuyCheck ()) {
			nodes ["GOBuyBtnCover"].GameObject.SetActive (true);
		} else {
			nodes ["GOBuyBtnCover"].GameObject.SetActive (false);
		}

		// SetPrice runs on every Init and RefreshItem, so the old handlers are cleared first;
		// otherwise each redraw would add another OnClickBuyBtn and one click would open several
		// panels.
		nodes ["GOBuyBtn"].GameObject.GetComponent<UIButton> ().onClick.Clear ();
		EventDelegate.Add (nodes ["GOBuyBtn"].GameObject.GetComponent<UIButton> ().onClick, OnClickBuyBtn);

		nodes ["GOBoxPackageBtnGrp"].GameObject.GetComponent<UIButton> ().onClick.Clear ();
		EventDelegate.Add (nodes ["GOBoxPackageBtnGrp"].GameObject.GetComponent<UIButton> ().onClick, OnClickBuyBtn);
	}

	void SetBuyCount()
	{
		int dayLimit = item.DayLimit;
		int remain = Global.Data.Guild.GetGuildShopCount (item.Index);
		// Remaining is DayLimit minus the guild's recorded count, e.g. limit 5 with 2 bought shows
		// "3 / 5".
		remain = dayLimit - remain;

		nodes ["LBBuyCount"].Label.text = remain + " / " + dayLimit;
	}

	void OnClickBuyBtn()
	{
		Action onBuy = () => {
			OnBuyItem ();
		};
		// BuyCheck is passed as a function, not a result, so the confirmation panel can evaluate
		// it again when it needs to.
		Func<bool> check = BuyCheck;

		Global.Manager.UI.Panel.ShowPanel (UI_PANEL.BUY_PACKAGE_INFO_PANEL, item.Index, onBuy, false, check);
	}

	void OnBuyItem()
	{
		// The connecting panel stays up until OnBuyItemRecv closes it.
		Global.Manager.UI.Panel.ShowPanel (UI_PANEL.SMALL_CONNECTING_PANEL);

		App.Net.GuildShopBuy.Req req = new App.Net.GuildShopBuy.Req ();
		req.idx = item.Index;
		Singleton<App.Net.ApiTrans>.Inst.Push (req, OnBuyItemRecv);
	}

	void OnBuyItemRecv(string result, string reply, App.Net.ReqBase reqBase)
	{
		try {
			// The connecting panel is closed before the result is checked, so both the success and
			// failure paths close it.
			GameObject connecting = Global.Manager.UI.Panel.LoadPanel (UI_PANEL.SMALL_CONNECTING_PANEL);
			connecting.GetComponent<SubBasePanel> ().EndPanel ();

			if (result != "success") {
				// A non-success result is thrown so that the catch shows it as an error popup.
				throw new Exception (result);
			}

			App.Net.GuildShopBuy.Ack ack = NJson.Decode<App.Net.GuildShopBuy.Ack> (reply);
			// The server's gold and day count are stored first, so that SetData's redraw shows the
			// new price state, cover and remaining count.
			Global.Data.Guild.GuildGold.SetCost (ack.golds.value.ToString ());
			Global.Data.Guild.SetGuildShopCount (item.Index, ack.dayLimit);

			SetData ();
			parent.SetAsset ();

			Global.Manager.UI.Panel.ShowPanel (UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText ("UI_ETC_279"), Global.Manager.UI.Util.UIText ("UI_ETC_280"));
		} catch (Exception) {
			// The result string is used as the UI text key; a decode failure after "success" lands
			// here as well.
			Global.Manager.UI.Panel.ShowPanel (UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText ("UI_ETC_140"), Global.Manager.UI.Util.UIText (result));
		}
	}

	/// <summary>
	/// Caches the player's join record, matched by GuildUUID, into myGuildInfo. Only grades 1 and 2
	/// may buy, and only if guild gold covers the price and the day count is below DayLimit, e.g.
	/// limit 3 with 3 bought returns false.
	/// </summary>
	bool BuyCheck()
	{
		List<App.Net.Guild.Join> joins = Global.Data.Guild.Data.joins;
		myGuildInfo = joins.Find (x => x.uuid.Equals (Global.Data.User.GuildUUID));

		if (myGuildInfo.grade == 1 || myGuildInfo.grade == 2) {
			long price = Global.Data.User.ShopBoxMap.GetBuyPrice (item.Index);
			if (Global.Data.Guild.GuildGold.Value < (BigInteger)price || item.DayLimit <= Global.Data.Guild.GetGuildShopCount (item.Index)) {
				return false;
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Updates price, button cover and count without rebuilding the layout; needs a prior Init.
	/// </summary>
	public void RefreshItem()
	{
		SetPrice ();
		SetBuyCount ();
	}
}
