/*
 * Builds and runs a purchase popup for one shop entry. Init stores the CArmsShop item passed in,
 * then SetInfo looks up the box description by the item's BoxID and fills in the title, the
 * currency balance, the icon, the contents list, the background, the buttons and, for type 3
 * items, a buy particle effect. Pressing buy sends a ShopBuyBox request. Its reply applies the
 * rewards and the new balance, then opens the box-open panel or plays the particles, and reruns
 * SetInfo so the price and limit text refresh. Every Set method reads the shared desc field, so
 * SetInfo must load it before calling them.
 */
using System.Collections.Generic;

using App.Enum;
using App.Net;
using static App.UI.UIApiList;
using Core.BigInt;
using Core.Utils;
using static Global;
using Firebase.Analytics;

using TBL;
using TBL.Data;
using Table;
using UnityEngine;

public class BuyItemInfoPanel : TSBasePanel
{
	/// <summary>
	/// Copied from item.BoxID in Init; it keys the ArmsBoxDesc table and is passed on to the
	/// box-open panel after a purchase.
	/// </summary>
	private int boxIdx;
	private CArmsShop item;
	/// <summary>
	/// Table row for the current box, reloaded on every SetInfo call; all the Set methods read from
	/// it.
	/// </summary>
	private CArmsBoxDesc desc;

    /// <summary>
    /// Set only when Init receives a second data element; otherwise it stays null.
    /// </summary>
    private PvPShopList parent;

    /// <summary>
    /// Not assigned in this class; SetBtnGrp attaches DiaPlusBtnClick to it on every call, whether
    /// or not its group is visible.
    /// </summary>
    public GameObject diaPlusBtn;
    /// <summary>
    /// Stays null until SetParticle builds it for type 3 items; that null check keeps the effect
    /// from being instantiated again when SetInfo reruns after a purchase.
    /// </summary>
    private List<ParticleSystem> effects;

    //--------------------------------------------------------------------------------------------------
    public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		// data[0] must be a CArmsShop; the cast throws if it is another type.
		item = (CArmsShop)data[0];
        if (data.Length > 1)
        {
            parent = (PvPShopList)data[1];
        }

        boxIdx = item.BoxID;

        SetInfo();
    }

	//--------------------------------------------------------------------------------------------------
	public override void EndPanel()
	{
		base.EndPanel();
	}

    //--------------------------------------------------------------------------------------------------
    public override void UpdateAsset(ASSET type)
    {
        base.UpdateAsset(type);

        // Only a change in the currency this item sells for triggers a refresh of the balance and
        // the buy buttons; SellType is cast to ASSET, so both must share the same numbering.
        if (type == (ASSET)item.SellType)
        {
            SetAsset();
            SetBtnGrp();
        }
    }

	//--------------------------------------------------------------------------------------------------
	void SetInfo()
	{
		// Loaded before the setters below, which all read desc.
		desc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxIdx];

		SetTitle();
		SetAsset();
		SetBoxIcon();
		SetInfoPanel();
		SetBg();
		SetBtnGrp();
        SetParticle();
	}

	//--------------------------------------------------------------------------------------------------
	void SetTitle()
	{
		UILabel label = mainPanel.transform.Find("Title").Find("Label").GetComponent<UILabel>();
		label.text = desc.Name;
	}

    //--------------------------------------------------------------------------------------------------
    void SetAsset()
    {
        Transform costGrp = mainPanel.transform.Find("CostGrp");
        Transform label = costGrp.Find("LabelGrp").Find("Label");
        UISprite icon = costGrp.Find("LabelGrp").Find("Icon").GetComponent<UISprite>();
        UILabel valueLabel = label.GetComponent<UILabel>();

        UISprite assetBgSprite = costGrp.Find("BgGrp").Find("Bg").GetComponent<UISprite>();

        ASSET sellType = (ASSET)item.SellType;

        // Only diamond purchases show the plus button, and the cost background is widened from 155
        // to 184 alongside it; every other currency hides the button and keeps width 155.
        if (sellType == ASSET.DIAMOND)
        {
            costGrp.Find("PlusBtnGrp").gameObject.SetActive(true);
            assetBgSprite.SetDimensions(184, 41);
            icon.spriteName = "icon_dia_01";
        }
        else if (sellType == ASSET.RAID_POINT)
        {
            costGrp.Find("PlusBtnGrp").gameObject.SetActive(false);
            assetBgSprite.SetDimensions(155, 41);
            icon.spriteName = "icon_Rcoin02";
        }
        else if (sellType == ASSET.GIFT_POINT)
        {
            costGrp.Find("PlusBtnGrp").gameObject.SetActive(false);
            assetBgSprite.SetDimensions(155, 41);
            icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(sellType);
        }
        else
        {
            costGrp.Find("PlusBtnGrp").gameObject.SetActive(false);
            assetBgSprite.SetDimensions(155, 41);
            icon.spriteName = "icon_pcoin02";
        }

        // The "n0" format adds group separators and no decimals, e.g. 12345 becomes "12,345" under
        // an English culture.
        valueLabel.text = Global.Data.User.Assets[sellType].Value.ToString("n0");
    }

    //--------------------------------------------------------------------------------------------------
    void SetBoxIcon()
	{
        Transform boxIconGrp = mainPanel.transform.Find("BoxIconGrp");
        UISprite boxSprite = boxIconGrp.Find("Box").GetComponent<UISprite>();  
        UISprite weaponSprite = boxIconGrp.Find("WeaponIcon").GetComponent<UISprite>();

        UISprite circleEffect = boxIconGrp.Find("EffectGrp").Find("Back").GetComponent<UISprite>();
        UISprite focusEffect = boxIconGrp.Find("EffectGrp").Find("Front").GetComponent<UISprite>();

        UILabel bonusInfoLabel = boxIconGrp.Find("LBPartyBonusInfo").GetComponent<UILabel>();

        // The atlas path picks which of the two sprites is active: weapon atlases use the
        // WeaponIcon slot, any other atlas uses Box, and the other slot is hidden.
        if (desc.ItemAtlas.Contains("Atlas/Common/Weapon"))
        {
            weaponSprite.gameObject.SetActive(true);
            boxSprite.gameObject.SetActive(false);

            weaponSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            weaponSprite.spriteName = desc.IconSprite;
        }
        else
        {
            weaponSprite.gameObject.SetActive(false);
            boxSprite.gameObject.SetActive(true);

            boxSprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            boxSprite.spriteName = desc.IconSprite;
        }

        int partyLv = Singleton<Table.Manager>.Inst.GenData.AccountLv.PartyLv;

        bonusInfoLabel.text = string.Empty;

        // The bonus line appears only when the party level row has ArmsboxLv above 1 and the box
        // sets BoxLvBonus to 1; anything else leaves the label empty.
        if (Singleton<Table.Manager>.Inst.GenData.AccountLv[partyLv].ArmsboxLv > 1 && desc.BoxLvBonus == 1)
        {
            // The stored rate is a fraction scaled to percent, e.g. 0.5 gives 50 and the text
            // shows "50%".
            float bonusRate = Singleton<Table.Manager>.Inst.GenData.AccountLv[partyLv].ArmsboxDesc * 100;
            // The text joins UI_ETC_001, a space and the party level, then an NGUI color tag that
            // wraps the UI_ETC_109 text and the percent up to the closing [-] tag, and ends with
            // UI_ETC_110.
            bonusInfoLabel.text = StringBuilderManager.GetStr(StringBuilderManager.Add(
                                                              StringBuilderManager.Add(
                                                              StringBuilderManager.Add(
                                                              StringBuilderManager.Add(
                                                              StringBuilderManager.Add(
                                                              StringBuilderManager.Add(
                                                              StringBuilderManager.Add(
                                                              StringBuilderManager.Add(
                                                              StringBuilderManager.Str(Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_001"].Text), " "), partyLv.ToString()), " [FFEE5DFF]"), Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_109"].Text), " "), bonusRate.ToString()), "%[-] "), Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_110"].Text));
        }
        else
        {
            bonusInfoLabel.text = string.Empty;
        }

        // An empty color string hides the effect by setting its alpha to 0 rather than
        // deactivating it; a later call with a color sets the color again.
        if (!string.IsNullOrEmpty(desc.CircleEffectColor))
        {
            circleEffect.color = (UnityEngine.Color)Global.Manager.UI.Util.ConvertColor(desc.CircleEffectColor);
        }
        else
        {
            circleEffect.alpha = 0f;
        }

        if (!string.IsNullOrEmpty(desc.FocusEffectColor))
        {
            focusEffect.color = (UnityEngine.Color)Global.Manager.UI.Util.ConvertColor(desc.FocusEffectColor);
        }
        else
        {
            focusEffect.alpha = 0f;
        }
    }

	//--------------------------------------------------------------------------------------------------
	void SetInfoPanel()
	{
		Transform infoGrp = mainPanel.transform.Find("InfoGrp");

		UILabel subTitleLabel = infoGrp.Find("Title").GetComponent<UILabel>();
		UILabel subInfoLabel = infoGrp.Find("SubInfo").GetComponent<UILabel>();

		Transform boxInfoGrp = infoGrp.Find("InBoxInfo");

		subTitleLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmShop_008"].Text;
		subInfoLabel.text = desc.Total;

		SetBoxInInfo(boxInfoGrp);
	}

	//--------------------------------------------------------------------------------------------------
	void SetBg()
	{
		Transform bgGrp = mainPanel.transform.Find("BgGrp");
		UISprite inBgSprite = bgGrp.Find("CenterBgGrp").Find("InBg").GetComponent<UISprite>();

		// Boxes without an InfoColor get a fixed, fully opaque Color32 fallback.
		if (!string.IsNullOrEmpty(desc.InfoColor))
		{
			inBgSprite.color = (UnityEngine.Color)Global.Manager.UI.Util.ConvertColor(desc.InfoColor);
		}
		else
		{
			inBgSprite.color = (UnityEngine.Color)new UnityEngine.Color32(71, 120, 1, 255);
		}
    }

    //--------------------------------------------------------------------------------------------------
    void SetBtnGrp()
	{
		Transform btnGrp = mainPanel.transform.Find("BtnGrp");
		Transform closeBtn = btnGrp.Find("CloseBtn");
		Transform buyGrp = btnGrp.Find("BuyBtnGrp");
        Transform cantBuyGrp = btnGrp.Find("CantBuyBtnGrp");

        ASSET assetType = (ASSET)item.SellType;

        BigInteger value = Global.Data.User.Assets[assetType].Value;
        // The price is looked up by item index in ShopBoxMap rather than read from the shop item.
        long cost = Global.Data.User.ShopBoxMap.GetBuyPrice(item.Index);

        int sell_limit = item.DayLimit;
        int buy_count = Global.Data.User.ShopBoxMap.GetBuyCount(item.Index);

        // The long cost is widened to BigInteger so it can be compared with the balance.
        bool canBuy = value >= (BigInteger)cost;
        // A limit of 0 means unlimited; a positive limit needs buy_count below it, e.g. limit 3
        // with 2 bought passes and with 3 bought fails; a negative limit always fails.
        bool stockCheck = (sell_limit == 0 || (sell_limit > 0 && sell_limit > buy_count));

        // Both branches fill their group with the same limit text, price and icon; they differ
        // only in which group is shown and whether the buy click is attached.
        if (canBuy && stockCheck)
        {
            buyGrp.gameObject.SetActive(true);
            cantBuyGrp.gameObject.SetActive(false);

            UILabel limitLabel = buyGrp.Find("Title").GetComponent<UILabel>();

            if (sell_limit == 0)
            {
                limitLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmShop_004"].Text;
            }
            else
            {
                // UI_Buy_Fuel is used as a format string, with buy_count as {0} and sell_limit as
                // {1}.
                limitLabel.text = string.Format(Global.Manager.UI.Util.UIText("UI_Buy_Fuel"), buy_count, sell_limit);
            }

            UILabel costLabel = buyGrp.Find("LabelGrp").Find("Label").GetComponent<UILabel>();
            costLabel.text = cost.ToString("n0");

            UISprite buyAssetIcon = buyGrp.Find("LabelGrp").Find("Icon").GetComponent<UISprite>();
            if (assetType == ASSET.DIAMOND)
            {
                buyAssetIcon.spriteName = "icon_dia_01";
            }
            else if (assetType == ASSET.GIFT_POINT)
            {
                buyAssetIcon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(assetType);
            }
            else
            {
                buyAssetIcon.spriteName = "icon_pcoin02";
            }

            UIEventListener.Get(buyGrp.gameObject).onClick = ClickBuyItem;
        }
        else
        {
            buyGrp.gameObject.SetActive(false);
            cantBuyGrp.gameObject.SetActive(true);

            UILabel limitLabel = cantBuyGrp.Find("Title").GetComponent<UILabel>();

            if (sell_limit == 0)
            {
                limitLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmShop_004"].Text;
            }
            else
            {
                limitLabel.text = string.Format(Global.Manager.UI.Util.UIText("UI_Buy_Fuel"), buy_count, sell_limit);
            }

            UILabel costLabel = cantBuyGrp.Find("LabelGrp").Find("Label").GetComponent<UILabel>();
            costLabel.text = cost.ToString("n0");

            UISprite buyAssetIcon = cantBuyGrp.Find("LabelGrp").Find("Icon").GetComponent<UISprite>();
            if (assetType == ASSET.DIAMOND)
            {
                buyAssetIcon.spriteName = "icon_dia_01";
            }
            else if (assetType == ASSET.GIFT_POINT)
            {
                buyAssetIcon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(assetType);
            }
            else
            {
                buyAssetIcon.spriteName = "icon_pcoin02";
            }

            // Clears the handler on the hidden buy group so a ClickBuyItem set by an earlier
            // refresh does not stay attached.
            UIEventListener.Get(buyGrp.gameObject).onClick = null;
        }

        UIEventListener.Get(closeBtn.gameObject).onClick = ClickCloseBtn;

        UIEventListener.Get(diaPlusBtn).onClick = DiaPlusBtnClick;
    }

    //--------------------------------------------------------------------------------------------------
    void SetBoxInInfo(Transform boxInfo)
	{
        int i = 0;
        // Slots are children named "1" to "5"; this loop fills the first ItemIconLength of them
        // and leaves i at the first unused slot for the loop below.
        for (; i < desc.ItemIconLength; i++)
		{
			var spriteName = desc.ItemIcon(i);
			var label1 = desc.ItemDesc1(i);
			var label2 = desc.ItemDesc2(i);

			Transform itemGrp = boxInfo.Find((i + 1).ToString());

			UISprite icon = itemGrp.Find("Icon").GetComponent<UISprite>();
			UILabel item = itemGrp.Find("Label").GetComponent<UILabel>();

			// A description that contains "{" is treated as a format string, and the Holy_Season
			// constant is put in as {0}.
			if (label1.Contains("{"))
            {
                label1 = string.Format(label1, Singleton<Table.Manager>.Inst.Reader.CONST["Holy_Season"].Value.ToString());
            }

			icon.spriteName = spriteName;
			// The slot label shows label1, then a line break, then label2.
			item.text = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.AddLine(StringBuilderManager.Str(label1)), label2));

			itemGrp.gameObject.SetActive(true);
		}

        // 안쓰는것 숨기기.
        for (; i < 5; i++)
        {
            Transform itemGrp = boxInfo.Find((i + 1).ToString());

            itemGrp.gameObject.SetActive(false);
        }
    }

	//--------------------------------------------------------------------------------------------------
	void ClickBuyItem(GameObject go)
	{
		// The request carries only the shop item's Index; BuyBoxResp handles the reply.
		var req = new App.Net.ShopBuyBox.Req();
		req.idx = item.Index;
        var api = new App.UI.UIApiList.ShopBuyBox();
		api.Req(req, BuyBoxResp);
	}

    //--------------------------------------------------------------------------------------------------
    protected void BuyBoxResp(App.Net.ShopBuyBox.Ack ack)
    {
        // A null ack ends handling and leaves the panel and the local data as they were.
        if (ack == null)
        {
            return;
        }

		RewardList rewardList = ack.rewardList;
		// Rewards are applied to the arms box data before any panel is shown.
		Global.Box.Arms.ApplyRewardList(rewardList);

		// 무슨 재화로 구매했는가?
		ASSET assetType = (ASSET)item.SellType;
		// The value from the server replaces the local balance of the currency this item sells
		// for.
		Global.Data.User.Assets[assetType].SetCost(ack.asset.value);

        if (ack.asset != null)
        {
            FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(ack.asset, "ShopBuyBox");
        }

        // Without a reward list, no panel opens and SetInfo does not rerun.
        if (rewardList != null)
        {
            if (item.Type != 3) // 공략북 아닌 상품일 때
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.BOX_OPEN_PANEL, new object[] { rewardList, boxIdx, item });
            }
            else // 공략북이면
			{
                // Type 3 items do not open the box-open panel; they play the particles that
                // SetParticle loaded.
                foreach (var effect in effects)
                {
                    effect.Play();
                }
			}

			Global.Manager.UI.Panel.ForceRefrashWeapon();
			// Rerunning SetInfo refreshes the balance, the price and the purchase count after the
			// buy.
			SetInfo();
        }
    }

    //--------------------------------------------------------------------------------------------------
    void DiaPlusBtnClick(GameObject go)
    {
        // Sub panels are closed before the shop panel opens with the argument 2.
        Global.Manager.UI.Panel.CloseAllSubPanel();

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, new object[] { 2 });
    }

    //--------------------------------------------------------------------------------------------------
    void SetParticle()
    {
        // The effect is loaded only once per panel instance, even though SetInfo runs again after
        // each purchase.
        if (effects != null)
        {
            return;
        }

        // 공략북 아니면 패스
        if (item.Type != 3)
        {
            return;
        }

        effects = new List<ParticleSystem>();

        GameObject goBuyEff = mainPanel.transform.Find("BoxIconGrp").Find("GOBuyEff").gameObject;

        // The loaded prefab is instantiated under GOBuyEff through NGUITools.AddChild and renamed
        // BuyEffect.
        GameObject goEffects = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_trans", true);
        Transform EffectsTr = NGUITools.AddChild(goBuyEff, goEffects).transform;

        EffectsTr.name = "BuyEffect";

        int count = EffectsTr.childCount;
        // Each direct child adds its ParticleSystem; a child without one adds null, since
        // GetComponent returns null when the component is missing.
        for (int i = 0; i < count; i++)
        {
            effects.Add(EffectsTr.GetChild(i).GetComponent<ParticleSystem>());
        }
    }
}
