/*
 * Shows a purchase popup for one weapon shop entry. Init caches the panel's named child nodes
 * once, stores the CArmsShop passed as data[0], then SetData fills the title, the player's balance
 * in the selling currency, the buy or can't-buy button, stat details, the icon and the collection
 * gauge. Grade 6 weapons switch the detail area to a separate group with collection stats,
 * level-up stats and a season icon. Clicking buy sends a ShopBuyBox request, and its reply applies
 * the rewards, overwrites the balance, plays an effect and reruns SetData.
 */
using UnityEngine;
using System.Collections.Generic;
using App.UI;
using static App.UI.HotDeal;
using Core;
using Core.Utils;
using Table;
using TBL.Data;
using Core.BigInt;
using static App.UI.UIApiList;
using App.Net;

public class SingleWeaponBuyPanel : TSBasePanel
{	
	/// <summary>
	/// Name-to-node lookup for every child of mainPanel. It is built on the first Init and reused
	/// when the panel is opened again.
	/// </summary>
	Dictionary<string, UnityNode> nodes;
	private EFUIPartclePlay partyclePlay;

	/// <summary>
	/// The shop entry being shown. Every Set method reads it, so Init assigns it before calling
	/// SetData.
	/// </summary>
	CArmsShop item;

	public override void Init (App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init (panel, data);

		// Nodes and the particle player are created only once. Later Inits reuse them and only
		// swap the item.
		if(nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
			partyclePlay = new EFUIPartclePlay(nodes["GOEffectGrp"].transform, "Effects/UI/eff_UI_weaponup");
		}
		
		// data[0] must be a CArmsShop, or the cast throws.
		item = (CArmsShop)data[0];

		SetData();
	}

	public override void UpdateAsset (App.Enum.ASSET type)
	{
		base.UpdateAsset (type);
		// Only a change to the currency this item is sold for touches the balance label and
		// buttons. Other asset updates are ignored here.
		if((int)type!=item.SellType)
			return;
		SetAsset();
		SetBtn();
	}

	void SetData()
	{
		SetTitle();
		SetAsset();
		SetBtn();
		SetDetailInfo();
		SetIcon();
		SetProcess();
	}

	void SetAsset()
	{
		// DIAMOND shows the raw value with thousands separators, while PVP_COIN and RAID_POINT go
		// through BigInteger.ToDisplay. Any other sell type leaves the label as it was, but the
		// icon below is still set.
		switch((App.Enum.ASSET)item.SellType)
		{
			case App.Enum.ASSET.DIAMOND:
				nodes["LBAssetCost"].Label.text = Global.Data.User.Assets[(App.Enum.ASSET)item.SellType].Value.ToString("n0");
				break;
			case App.Enum.ASSET.PVP_COIN:
			case App.Enum.ASSET.RAID_POINT:
				var assetBI = new BigInteger(Global.Data.User.Assets[(App.Enum.ASSET)item.SellType].Value);
				nodes["LBAssetCost"].Label.text = assetBI.ToDisplay(false);
				break;
		}
		nodes["SPAssetIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName((App.Enum.ASSET)item.SellType);
	}
	void SetTitle()
	{
		int grade = Singleton<Manager>.Inst.Reader.Arms[item.BoxID].Grade;

		UISprite icon = nodes["SPWpTitleIcon"].Sprite;
		UISprite back = nodes["SPWpTitleBg"].Sprite;
		UILabel name = nodes["LBWpTitleName"].Label;
		UILabel gradeLabel = nodes["LBWpTitleGrade"].Label;

		icon.spriteName = WeaponUtil.GetGradeIconName(grade);
		back.spriteName = WeaponUtil.GetGradeBackground(grade);
		name.text = Singleton<Manager>.Inst.Reader.Arms[item.BoxID].Name;

		// The grade indexes GradeInfo to get a text key, which is then localized for the grade
		// label.
		var key = Global.Manager.UI.Data.GradeInfo[grade].text;
		gradeLabel.text = Global.Manager.UI.Util.UIText(key);
	}
	
	void SetDetailInfo()
	{
		// If the weapon table has no row for this BoxID, the panel closes and no details are
		// drawn.
		if(!Singleton<Manager>.Inst.Reader.Arms.ContainsKey(item.BoxID))
		{
			EndPanel();
			return;
		}

		int grade = Singleton<Manager>.Inst.Reader.Arms[item.BoxID].Grade;
		// Grade 6 uses the holy layout and returns early. Every other grade hides the season icon
		// and uses the normal layout.
		if(grade == 6)
		{
			SetHolyStatsInfo();
			SetHolySeasonIcon(true);
			return;
		}
		
		// 시즌 아이콘 숨김
		SetHolySeasonIcon(false);

		Transform go = mainPanel.transform.Find("DetailInfoGrp");
		Transform equipgo = go.Find("EquipStats").Find("DescGrp");
		Transform collectgo = go.Find("ColletionStats").Find("DescGrp");

		go.gameObject.SetActive(true);
		nodes["GOHolyDetailInfoGrp"].GameObject.SetActive(false);

		// Passives are grouped by EquipPossess, so equip bonuses and collection bonuses go to
		// separate lists.
		var StatsInfo = new Dictionary<App.Enum.WEAPON_APPLY, StatsList>();
		var passiveList = Singleton<Manager>.Inst.GenData.ArmsPassive[item.BoxID];

		for(int i = 0; i < passiveList.Count; i++)
		{
			var passive = passiveList[i];

			var type =  (App.Enum.WEAPON_APPLY)passive.EquipPossess;

			if(!StatsInfo.ContainsKey(type))
			{
				StatsInfo[type] = new StatsList();
			}

			var stats = new App.UI.HotDeal.Stats();
			stats.Init(passive);

			StatsInfo[type].Add(stats);
		}

		// Both HAVE and EQUIP groups must exist for this BoxID, because the Dictionary indexer
		// throws KeyNotFoundException for a missing key.
		var sList = StatsInfo[App.Enum.WEAPON_APPLY.HAVE];
		var eList = StatsInfo[App.Enum.WEAPON_APPLY.EQUIP];

		SetInfo(equipgo, 1, eList);
		
		SetInfo(collectgo, 1,sList);
	}

	void SetHolyStatsInfo()
	{
		// 일반 표시 숨김
		Transform go = mainPanel.transform.Find("DetailInfoGrp");
		go.gameObject.SetActive(false);
		
		// 신성 표시
		nodes["GOHolyDetailInfoGrp"].GameObject.SetActive(true);
		
		// The holy group has its own CollectionStats and LevelStats slot containers, separate from
		// DetailInfoGrp.
		Transform collectgo = nodes["GOHolyDetailInfoGrp"].GameObject.transform.Find("CollectionStats").Find("DescGrp");
		Transform levelgo = nodes["GOHolyDetailInfoGrp"].GameObject.transform.Find("LevelStats").Find("DescGrp");

		// 신성 효과 설명
		var collectStatList = new App.StatsList();
		var levelupStatList = new App.StatsList();
		// SeparateHolyStat fills the two lists passed by ref, one for collection stats and one for
		// level-up stats.
		Global.Manager.UI.Util.SeparateHolyStat(item.BoxID, ref collectStatList, ref levelupStatList);
		
		// 획득 레벨
		int level = 1;
		if(Global.Manager.UI.Data.Weapon.items.ContainsKey(item.BoxID))
			level = Global.Manager.UI.Data.Weapon.items[item.BoxID].Base.Level;

		SetHolyCollectionStatsInfoList(level, collectgo, collectStatList);
		
		// 레벨업 시 강화
		SetHolyStatsInfoList(level, levelgo, levelupStatList);
	}

	void SetHolySeasonIcon(bool isVisible)
	{
		nodes["GOHolySeasonGrp"].GameObject.SetActive(isVisible);

		if(isVisible)
		{
			// The sprite name is the prefix with the weapon's HolySeason number appended.
			nodes["SPHolySeason"].Sprite.spriteName = "Icon_HolyS0" + Singleton<Manager>.Inst.Reader.Arms[item.BoxID].HolySeason;
		}
	}

	void SetProcess()
	{
		var label = nodes["LBProcess"].Label;
		var gage = nodes["SPProcessFront"].Sprite;
		var go = nodes["GOUpIcon"].GameObject;

		int gageMax = 0;
		int gageValue = 0;

		// A weapon the player does not own shows 0/1, so the bar is empty and the division below
		// has a non-zero divisor.
		if(!Global.Manager.UI.Data.Weapon.ContainsKey(item.BoxID))
		{
			gageValue = 0;
			gageMax = 1;
		}
		else
		{
			gageValue = Global.Manager.UI.Data.Weapon.items[item.BoxID].Base.Count;
			gageMax = Global.Manager.UI.Data.Weapon.items[item.BoxID].GetLevelUpItemCount();
		}

		// The ratio is clamped to 1. For example, 7 owned against 5 needed gives 1.4, which
		// becomes 1, with the label "7/5" and the up icon shown.
		float x = (float)gageValue / (float)gageMax;
		x = x > 1 ? 1 : x;

		// Scaling x fills the bar sprite horizontally in proportion to progress.
		gage.transform.localScale = new Vector3(x, 1, 0);

		label.text = gageValue + "/" + gageMax;

		if(gageValue >= gageMax)
		{
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	void SetInfo(Transform go, int level, StatsList statsList)
	{
		// Slots are children named "1" upward. Stats fill them in list order, and any slot left up
		// to "4" gets "-" as its value.
		int index = 1;

		foreach (var item in statsList) 
		{
			var key = Global.Manager.UI.Data.StatsName[item.target][item.type];
			var label = GetStatsLabel(go, index.ToString(), key);
			label.text = Global.Manager.UI.Data.GetStatsString(item.target, item.type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, new BigInteger(item.GetValue()), false);

			++index;
		}

		for(; index <= 4; ++index)
		{
			var label = GetStatsLabel(go, index.ToString(), string.Empty);

			label.text = "-";
		}
	}

	/// <summary>
	/// Sets the title label under "&lt;tag&gt;/Title/Label" to localized text, or clears it when
	/// the key is not in the UIText table. It then resets "&lt;tag&gt;/Upgrade/Label" to "-" and
	/// returns that label for the caller to fill.
	/// </summary>
	UILabel GetStatsLabel(Transform go, string tag, string text)
	{
		var textTrans = go.Find(tag).Find("Title").Find("Label");

		if(Singleton<Manager>.Inst.Reader.UIText.ContainsKey(text))
			textTrans.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(text);
		else
			textTrans.GetComponent<UILabel>().text = string.Empty;

		var valueTrans = go.Find(tag).Find("Upgrade").Find("Label");
		var valueLabel = valueTrans.GetComponent<UILabel>();

		valueLabel.text = "-";

		return valueLabel;
	}

	private void SetHolyCollectionStatsInfoList(int level, Transform go, App.StatsList statsList)
	{
		int index = 1;
		GameObject titlego;
		GameObject valuego;

		// Every slot is cleared first, so slots left unused after skipped or fewer stats show
		// nothing.
		for(int i = 0; i < go.childCount; ++i)
		{
			titlego = go.Find( (i + 1).ToString()).Find("Title").gameObject;
			valuego = go.Find( (i + 1).ToString()).Find("StatValue").gameObject;

			var titleText = titlego.transform.Find("Label");
			titleText.GetComponent<UILabel>().text = string.Empty; 

			var valueText = valuego.transform.Find("Label"); 
			valueText.GetComponent<UILabel>().text = string.Empty; 
		}

		foreach (var stat in statsList) 
		{
			// Reforge stats are skipped without taking a slot, because index advances only for
			// stats that are shown.
			if(stat.IsReforgeStat)
				continue;

			titlego = go.Find( index.ToString()).Find("Title").gameObject;
			valuego = go.Find( index.ToString()).Find("StatValue").gameObject;

			var key = Global.Manager.UI.Data.StatsName[stat.Target][stat.Type];
			var titleText = titlego.transform.Find("Label");
			if(Singleton<Manager>.Inst.Reader.UIText.ContainsKey(key))
				titleText.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(key);
			else
				titleText.GetComponent<UILabel>().text = string.Empty;

			var valueText = valuego.transform.Find("Label");
			// The value is computed for this BoxID at the given level and formatted as a weapon
			// stat.
			valueText.GetComponent<UILabel>().text = Global.Manager.UI.Data.GetStatsString(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, 
			                                                                               (BigInteger)stat.GetValue(item.BoxID, level, 0, 0), false);

			++index;
		}
	}
	
	private void SetHolyStatsInfoList(int level, Transform go, App.StatsList statsList)
	{
		int index = 1;
		GameObject descgo;
		GameObject titlego;
		GameObject valuego;
		GameObject unlockgo;

		foreach (var stat in statsList) 
		{
			// Each slot has Des, Title, StatValue and Block children. Des is hidden and title and
			// value are shown for every listed stat.
			descgo = go.Find( index.ToString()).Find("Des").gameObject;
			titlego = go.Find( index.ToString()).Find("Title").gameObject;
			valuego = go.Find( index.ToString()).Find("StatValue").gameObject;
			unlockgo = go.Find(index.ToString()).Find("Block").gameObject;

			// 영향받는 곳을 체인지
			descgo.SetActive(false);
			titlego.SetActive(true);
			valuego.SetActive(true);

			var key = Global.Manager.UI.Data.StatsName[stat.Target][stat.Type];
			var titleText = titlego.transform.Find("Label");
			if(Singleton<Manager>.Inst.Reader.UIText.ContainsKey(key))
				titleText.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(key);
			else
				titleText.GetComponent<UILabel>().text = string.Empty;

			var valueText = valuego.transform.Find("Label");
			valueText.GetComponent<UILabel>().text = Global.Manager.UI.Data.GetStatsString(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, 
			                                                                               (BigInteger)stat.GetValue(item.BoxID, level, 0, 0), false);


			// Unlock 보이기
			unlockgo.SetActive(false);
			// A stat whose OpenLevel is above the current level is drawn locked. For example, at
			// level 1 a stat with OpenLevel 3 shows the Block overlay and plays its "UI_block"
			// animation.
			if(stat.OpenLevel > level)
			{
				unlockgo.SetActive(true);
				go.Find(index.ToString()).Find("Block").GetComponent<Animator>().Play("UI_block");

				var gridtrans = go.Find(index.ToString()).Find("Block").Find("Grid");
				var txtTrans = go.Find(index.ToString()).Find("Block").Find("Grid").Find("Label");
				if(txtTrans != null)
				{
					// The OpenLevel is formatted into the UI_ETC_231 text, and the result is
					// passed through UIText again as a key.
					var langKey = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), stat.OpenLevel);
					txtTrans.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(langKey);
				}
				// The grid is repositioned after its text changes so its layout follows the new
				// label size.
				if(gridtrans != null)
					gridtrans.GetComponent<UITable>().Reposition();
			}
			else
			{
				unlockgo.SetActive(false);
			}

			++index;
		}

	}

	void SetIcon()
	{
		UISprite icon = nodes["SPWpIcon"].Sprite;
		UISprite frontEffect = nodes["SPWpEffectFront"].Sprite;
		UISprite backEffect = nodes["SPWpEffectBack"].Sprite;
		var table = Singleton<Manager>.Inst.Reader.Arms[item.BoxID];

		icon.spriteName = table.ArmIcon;

		//어쩔 수 없다이.. 신성,유물,고대 무기 구분 이슈.
		var armTable = Singleton<Manager>.Inst.Reader.Arms[item.BoxID];
		
		// The atlas and the UpgradeIconSize scale change only when the atlas name differs. If the
		// names match, the icon keeps its current scale.
		if(icon.atlas.name != table.AtlasName)
		{
			var atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + table.AtlasName);
			icon.atlas = atlas;
			icon.transform.localScale = new Vector3(armTable.UpgradeIconSize, armTable.UpgradeIconSize, 0);
		}

		// The front and back effect tints come from the grade's inner and outer circle colors.
		frontEffect.color = Global.Manager.UI.Data.GradeInfo[table.Grade].inCir;
		backEffect.color = Global.Manager.UI.Data.GradeInfo[table.Grade].outCir;
	}

	void SetBtn()
	{
		Transform btnGrp = mainPanel.transform.Find("BtnGrp");

		Transform closeBtn = btnGrp.Find("CloseBtn");
		Transform buyBtn = btnGrp.Find("BuyBtn");
		Transform cantBuyBtn = btnGrp.Find("CantBuyBtn");

		// The balance and the price are compared as BigInteger, which decides which of the two
		// buttons is shown.
		bool isMoneyEnough = Global.Data.User.Assets[(App.Enum.ASSET)item.SellType].Value >= (BigInteger)item.Price;

		if (isMoneyEnough)
		{
			UILabel title = buyBtn.Find("Title").GetComponent<UILabel> ();
			UILabel price = buyBtn.Find("Label").GetComponent<UILabel> ();
			UISprite icon = buyBtn.Find("Icon").GetComponent<UISprite> ();
			title.text = Global.Manager.UI.Util.UIText ("UI_ArmShop_015");
			price.text = item.Price.ToString();
			icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName((App.Enum.ASSET)item.SellType);

			buyBtn.gameObject.SetActive (true);
			cantBuyBtn.gameObject.SetActive (false);
		}
		else if (!isMoneyEnough)
		{
			UILabel title = cantBuyBtn.Find("Title").GetComponent<UILabel> ();
			UILabel price = cantBuyBtn.Find("Label").GetComponent<UILabel> ();
			UISprite icon = cantBuyBtn.Find("Icon").GetComponent<UISprite> ();

			// The can't-buy price uses thousands separators, while the buy price uses plain
			// ToString.
			price.text = item.Price.ToString("n0");

			// A title is set only for SellType 2, 6 or 7. For any other type the label keeps its
			// previous text.
			if (item.SellType == 2)
			{
				title.text = Global.Manager.UI.Util.UIText ("UI_ArmShop_013");
			}

			else if (item.SellType == 6)
			{
				title.text = Global.Manager.UI.Util.UIText ("UI_ETC_194");
			}

			else if (item.SellType == 7)
			{
				title.text = Global.Manager.UI.Util.UIText ("UI_ArmShop_015");
			}
			icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName((App.Enum.ASSET)item.SellType);

			buyBtn.gameObject.SetActive (false);
			cantBuyBtn.gameObject.SetActive (true);
		}

		// Assigning rather than adding replaces the handlers, so calling SetBtn again after a
		// purchase does not stack clicks. Only the buy button gets a purchase handler.
		UIEventListener.Get (closeBtn.gameObject).onClick = ClickCloseBtn;
		UIEventListener.Get (buyBtn.gameObject).onClick = BuyBtnClick;
	}

	//버튼 이벤트
	void BuyBtnClick( GameObject go )
	{
		// The request identifies the shop entry by item.Index, not by the weapon's BoxID.
		var req = new App.Net.ShopBuyBox.Req();
		req.idx = item.Index;
		new App.UI.UIApiList.ShopBuyBox().Req( req, BuyBoxResp );
	}

	protected void BuyBoxResp( App.Net.ShopBuyBox.Ack ack )
	{
		// A null reply leaves the panel and the balance unchanged.
		if ( ack == null )		return;

		var rewardList = ack.rewardList;

		Global.Box.Arms.ApplyRewardList(rewardList);


		var type = (App.Enum.ASSET)item.SellType;

		// The balance is overwritten with the server's value, not reduced locally by the price.
		Global.Data.User.Assets[ type ].SetCost( ack.asset.value );

		// The effect plays before the full refresh redraws the panel with the new count, level and
		// balance.
		partyclePlay.Play( false );

		SetData ();
	}
}
