/*
 * Shows a purchase-confirmation panel for one of two kinds of product: a real-money billing
 * product or an in-game shop item paid with a game currency. Init reads its arguments, picks the
 * branch, loads the product's table row and box description, and hands off to SetBillingData or
 * SetArmShopData. Each branch first hides every button and info group, then turns on only the
 * group, icons, price label and buy button that fit the product. Both buy buttons run the caller's
 * callback and close the panel. The panel does not make the purchase itself.
 */
using System;
using System.Collections.Generic;
using App.Enum;
using App.UI;
using Core.BigInt;
using Core.Utils;
using Platform;
using Table;
using TBL.Data;
using UnityEngine;
using Utils = Core.Utils;

public class BuyPackageInfoPanel : TSBasePanel {
    /// <summary>
    /// Index into the Billing table, kept only for billing products.
    /// </summary>
    int nowBillingIdx;
    /// <summary>
    /// Shop table row for the current in-game item. Only the shop branch sets it; billing products
    /// leave it unchanged.
    /// </summary>
    CArmsShop item;
    /// <summary>
    /// Box description for the current product. Both branches fill it, from the billing row's
    /// ArmsBoxID or the shop row's BoxID, and every Set method reads its name, atlas, icons and
    /// texts.
    /// </summary>
    CArmsBoxDesc desc;

    CBilling billingTableInfo;
    /// <summary>
    /// Chosen by the caller in data[2]. True takes the billing branch and false takes the shop
    /// branch.
    /// </summary>
    bool isBillingItem;

    /// <summary>
    /// Caller callback run by both buy buttons just before the panel closes. It may be null, and
    /// then a buy click only closes the panel.
    /// </summary>
    Action buyAction;
    /// <summary>
    /// Optional extra condition from the caller. Only SetArmShopButton reads it, to enable or
    /// disable the shop buy button.
    /// </summary>
    Func<bool> buyCheckFunc;

    /// <summary>
    /// Child nodes by name, built on the first Init and reused when the panel is shown again. Every
    /// lookup below assumes its key exists.
    /// </summary>
    Dictionary<string, UnityNode> nodes;
    /// <summary>
    /// Stays null until SetParticle creates the buy effect. Once it is set, the effect is not
    /// created again for this panel instance.
    /// </summary>
    List<ParticleSystem> effects;

    public override void Init(UI_PANEL panel, params object[] data) {
        base.Init(panel, data);

        // The node map and the close handler are set up only once. Clearing onClick before adding
        // drops any handlers already on the button, so a click runs OnClickCloseBtn exactly once.
        if (nodes == null) {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
        }

        // Expected arguments: data[0] int table index, data[1] Action or null, data[2] bool
        // isBillingItem, and an optional data[3] Func<bool>. With fewer than three arguments the
        // panel closes right away.
        if (data.Length < 3) {
            EndPanel();
            return;
        }

        var idx = (int)data[0];
        if (data[1] != null)
            buyAction = (Action)data[1];
        else
            buyAction = null;

        isBillingItem = (bool)data[2];

        // Reset on every Init so that a check passed to an earlier showing of this reused panel
        // does not carry over.
        buyCheckFunc = null;
        if (data.Length >= 4)
            buyCheckFunc = (Func<bool>)data[3];

        if (isBillingItem) {
            nowBillingIdx = idx;

            var reader = Utils.Singleton<Manager>.Inst.Reader;
            billingTableInfo = reader.Billing[nowBillingIdx];

            var genData = Utils.Singleton<Manager>.Inst.GenData;
            desc = genData.ArmsBoxDesc[billingTableInfo.ArmsBoxID];

            SetBillingData();
        } else {
            item = Utils.Singleton<Manager>.Inst.Reader.ArmsShop[idx];
            var genData = Utils.Singleton<Manager>.Inst.GenData;
            desc = genData.ArmsBoxDesc[item.BoxID];

            SetArmShopData();
        }
    }

    void SetBillingData() {
        // The panel is reused, so everything the other branch may have turned on is hidden first.
        // Then only the group for this GoodsType is turned on.
        DisableAllBtn();
        DisableInfoGrp();

        // GoodsType chooses the layout: 2 is a package, 4 uses the EP package group, and 3, 5 and
        // 6 are period products. Any other value closes the panel.
        if (billingTableInfo.GoodsType == 2) {
            nodes["GOPackageInfoGrp"].GameObject.SetActive(true);
            SetPackageInfo();
        } else if (billingTableInfo.GoodsType == 4) {
            nodes["GOEPPackageInfoGrp"].GameObject.SetActive(true);
            SetPenguinData();
        } else if (billingTableInfo.GoodsType == 3) {
            // If the period bonus for this product is active, the package layout is shown in bonus
            // mode. Otherwise the period layout is used.
            var is_period_bonus = Global.Data.User.IsPeriodBonusActive(billingTableInfo.ProductID);
            if (is_period_bonus) {
                nodes["GOPackageInfoGrp"].GameObject.SetActive(true);
                SetPackageInfo(is_period_bonus);
            } else {
                nodes["GOPeriodPackageInfoGrp"].GameObject.SetActive(true);
                SetPeriodItemData();
            }
        } else if (billingTableInfo.GoodsType == 5 || billingTableInfo.GoodsType == 6) {
            var is_period_bonus = Global.Data.User.IsPeriodBonusActive(billingTableInfo.ProductID);
            if (is_period_bonus) {
                nodes["GOPackageInfoGrp"].GameObject.SetActive(true);
                SetPackageInfo(is_period_bonus);
            } else {
                nodes["GOPeriodPackageInfoGrp"].GameObject.SetActive(true);
                SetPeriodItemData();
            }
        } else {
            EndPanel();
        }

        // The buy or reward button is set up after the layout, whichever GoodsType branch ran.
        SetBillingButton();

        var reader = Utils.Singleton<Manager>.Inst.Reader;
        // Scans the billing reward table for the first entry whose Price equals this product's
        // price. The first match fills the tip label with that reward box's name, and the loop
        // stops there. If nothing matches, the tip stays hidden by DisableInfoGrp.
        foreach (var value in reader.BillingReward) {
            CBillingReward billingReward = value.Value;
            if (billingTableInfo.ProductPrice == billingReward.Price) {
                nodes["LB_Tip"].GameObject.SetActive(true);
                nodes["LB_Tip"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_GUILD_PRESENT_001"), Utils.Singleton<Manager>.Inst.GenData.ArmsBoxDesc[billingReward.RewardBoxID].Name);
                break;
            }
        }
    }

    void SetPenguinData() {
        nodes["LBTitle"].Label.text = desc.Name;

        // The localized Total text is a format string, and GoodsOption(1) fills its placeholder.
        // The same option is shown as the level, e.g. 5 becomes "Lv.5".
        var descText = string.Format(Global.Manager.UI.Util.UIText(desc.Total), billingTableInfo.GoodsOption(1));
        nodes["LBPenguinDesc"].Label.text = descText;
        nodes["LBPenguinLv"].Label.text = "Lv." + billingTableInfo.GoodsOption(1);
    }

    void SetPeriodItemData() {
        nodes["LBTitle"].Label.text = billingTableInfo.ProductName;

        // The period icon takes its atlas from the description and its sprite from icon slot 0,
        // then resizes to the sprite's native pixel size.
        nodes["SPPeriodIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
        nodes["SPPeriodIcon"].Sprite.spriteName = desc.ItemIcon(0);
        nodes["SPPeriodIcon"].Sprite.MakePixelPerfect();

        var descText = string.Format(Global.Manager.UI.Util.UIText(desc.Total), billingTableInfo.GoodsOption(1));
        nodes["LBPeriodDesc"].Label.text = descText;
    }

    void SetBillingButton() {
        // A product counts as bought only when the IAP history has its ProductID and that entry's
        // State is 2. In that case the reward button replaces the buy button and just closes the
        // panel.
        var is_bought = Global.Data.User.IAPHistory.ContainsKey(billingTableInfo.ProductID) && Global.Data.User.IAPHistory[billingTableInfo.ProductID].State == 2;
        if (is_bought) {
            nodes["GOBuyBtnGrp"].GameObject.SetActive(false);
            nodes["GORewardBtnGrp"].GameObject.SetActive(true);
            nodes["GORewardBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GORewardBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
        } else {
            nodes["GOBuyBtnGrp"].GameObject.SetActive(true);
            nodes["GORewardBtnGrp"].GameObject.SetActive(false);

            // If the store's metadata has this product code, the label shows the store's localized
            // price and the icon name is built from the ISO currency code, e.g. "icon_money_" plus
            // the code. Otherwise the price text comes from GetGoodsCountryPrice by ProductID.
            if (IAPBase.Meta.ContainsKey(billingTableInfo.ProductCode)) {
                var desc = IAPBase.Meta[billingTableInfo.ProductCode];
                nodes["SPBuyBtnIcon"].Sprite.spriteName = "icon_money_" + desc.isoCurrencyCode;
                nodes["LBBuyBtnLabel"].Label.text = desc.localizedPrice.ToString();
            } else
                nodes["LBBuyBtnLabel"].Label.text = Global.Manager.UI.Util.GetGoodsCountryPrice(billingTableInfo.ProductID);

            nodes["GOBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GOBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickBuyBtn);
        }
    }

    /// <summary>
    /// Fills the package layout. is_period_bonus is true when a period product is shown with its
    /// bonus active. Then three box IDs get bonus sprites and the sub-info text stays empty.
    /// </summary>
    void SetPackageInfo(bool is_period_bonus = false) {
        nodes["LBTitle"].Label.text = desc.Name;

        // All four main icon slots are hidden first so that the atlas checks below turn on exactly
        // one of them.
        nodes["SPBox"].GameObject.SetActive(false);
        nodes["SPWeaponIcon"].GameObject.SetActive(false);
        nodes["SPHolyIcon"].GameObject.SetActive(false);
        nodes["SPCharacterIcon"].GameObject.SetActive(false);

        // The atlas path picks the slot. Shop Icon gives the box slot, Weapon gives the weapon
        // slot, and HolyIcon gives the holy slot unless icon 0 contains "HolyIcon_1000". Anything
        // else, including that excluded holy icon, goes to the character slot.
        if (desc.ItemAtlas.Contains("Atlas/Common/Shop Icon")) {
            nodes["SPBox"].GameObject.SetActive(true);
            nodes["SPBox"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            nodes["SPBox"].Sprite.spriteName = desc.ItemIcon(0);
            if (is_period_bonus) {
                var boxId = desc.BoxID;
                if (boxId == 20003) {
                    nodes["SPBox"].Sprite.spriteName = "icon_gigan_03_bonus";
                } else if (boxId == 20002) {
                    nodes["SPBox"].Sprite.spriteName = "icon_gigan_02_bonus";
                } else if (boxId == 1002004) {
                    nodes["SPBox"].Sprite.spriteName = "icon_gigan_07_bonus";
                }
            }
        } else if (desc.ItemAtlas.Contains("Atlas/Common/Weapon")) {
            nodes["SPWeaponIcon"].GameObject.SetActive(true);
            nodes["SPWeaponIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            nodes["SPWeaponIcon"].Sprite.spriteName = desc.ItemIcon(0);
        } else if (desc.ItemAtlas.Contains("Atlas/Common/HolyIcon") && !desc.ItemIcon(0).Contains("HolyIcon_1000")) {
            nodes["SPHolyIcon"].GameObject.SetActive(true);
            nodes["SPHolyIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            nodes["SPHolyIcon"].Sprite.spriteName = desc.ItemIcon(0);
        } else {
            nodes["SPCharacterIcon"].GameObject.SetActive(true);
            nodes["SPCharacterIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            nodes["SPCharacterIcon"].Sprite.spriteName = desc.ItemIcon(0);
            nodes["SPCharacterIcon"].Sprite.MakePixelPerfect();
        }

        var tmpSprite = "SPPackage";
        var tmpLabel = "LBPackage";

        // Slot i (1-based) shows ItemIcon(i), since icon 0 is the main icon shown above. Example:
        // with ItemIconLength 4 and 5 child slots, slots 1 to 3 are shown and slots 4 and 5 are
        // hidden.
        var childCount = nodes["GOInBoxInfo"].GameObject.transform.childCount;
        for (var i = 1; i <= childCount; i++) {
            var itemSpriteNodeKey = tmpSprite + i.ToString();
            var itemLabelNodeKey = tmpLabel + i.ToString();

            if (desc.ItemIconLength <= i) {
                nodes[itemSpriteNodeKey].GameObject.SetActive(false);
                nodes[itemLabelNodeKey].GameObject.SetActive(false);
                continue;
            }

            nodes[itemSpriteNodeKey].GameObject.SetActive(true);
            nodes[itemLabelNodeKey].GameObject.SetActive(true);
            nodes[itemSpriteNodeKey].Sprite.spriteName = desc.ItemIcon(i);

            var itemDesc = desc.ItemDesc1(i);
            // Item texts that contain "{" are format strings, and their placeholder gets the CONST
            // table value "Holy_Season".
            if (desc.ItemDesc1(i).Contains("{")) {
                itemDesc = string.Format(itemDesc, Utils.Singleton<Manager>.Inst.Reader.CONST["Holy_Season"].Value);
            }
            nodes[itemLabelNodeKey].Label.text = itemDesc + "\n" + desc.ItemDesc2(i);
        }

        // The party bonus line appears only when the current party level's ArmsboxLv is above 1
        // and the box allows level bonuses (BoxLvBonus == 1). The percent is ArmsboxDesc times
        // 100, so 0.15 shows as 15 inside the color tag.
        var partyLevel = Utils.Singleton<Manager>.Inst.GenData.AccountLv.PartyLv;
        nodes["LBPartyBonusInfo"].Label.text = string.Empty;
        if (Utils.Singleton<Manager>.Inst.GenData.AccountLv[partyLevel].ArmsboxLv > 1 && desc.BoxLvBonus == 1) {
            var desc = Utils.Singleton<Manager>.Inst.GenData.AccountLv[partyLevel].ArmsboxDesc * 100;
            nodes["LBPartyBonusInfo"].Label.text = Utils.Singleton<Manager>.Inst.Reader.UIText["UI_ETC_001"].Text + " " + partyLevel + " [FFEE5DFF]" + Utils.Singleton<Manager>.Inst.Reader.UIText["UI_ETC_109"].Text + " " + desc + "%[-] " + Utils.Singleton<Manager>.Inst.Reader.UIText["UI_ETC_110"].Text;
        } else
            nodes["LBPartyBonusInfo"].Label.text = string.Empty;

        if (is_period_bonus) {
            nodes["LBSubInfo"].Label.text = string.Empty;
        } else {
            nodes["LBSubInfo"].Label.text = desc.Total;
        }

        // Text slot 0 holds the product name, matching icon slot 0 as the main item.
        nodes["LBProductName"].Label.text = desc.ItemDesc1(0);
    }

    void SetArmShopData() {
        // The shop layout in order: reset every group, show the arm box group, then fill the info,
        // the currency balance, the buy button and, for Type 3, the effect.
        DisableAllBtn();
        DisableInfoGrp();

        nodes["GOArmBoxInfoGrp"].GameObject.SetActive(true);

        SetArmBoxInfo();
        SetAsset();
        SetArmShopButton();
        SetParticle();
    }

    /// <summary>
    /// Shows the player's current balance of the currency the item is sold for. Diamond, raid point
    /// and PvP coin use grouped digits ("n0", e.g. 1234567 as 1,234,567 under a culture that uses
    /// commas), and guild gold and karma use ToDisplay. Other currencies show the icon but leave
    /// the value label as it was.
    /// </summary>
    void SetAsset() {
        nodes["GOAssetIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName((ASSET)item.SellType);
        nodes["GOAssetGrp"].GameObject.SetActive(true);

        nodes["GOAssetPlusBtnGrp"].GameObject.SetActive(false);

        switch ((ASSET)item.SellType) {
        case ASSET.DIAMOND: {
                // Only diamonds get the plus button, which leads to the shop.
                nodes["GOAssetPlusBtnGrp"].GameObject.SetActive(true);

                BigInteger value = Global.Data.User.Assets[(ASSET)item.SellType].Value;
                nodes["LBAssetValue"].Label.text = value.ToString("n0");
                nodes["GOAssetPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
                EventDelegate.Add(nodes["GOAssetPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick, DiaPlusBtnClick);
            }
            break;
        case ASSET.RAID_POINT: {
                BigInteger value = Global.Data.User.Assets[(ASSET)item.SellType].Value;
                nodes["LBAssetValue"].Label.text = value.ToString("n0");
            }
            break;
        case ASSET.PVP_COIN: {
                BigInteger value = Global.Data.User.Assets[(ASSET)item.SellType].Value;
                nodes["LBAssetValue"].Label.text = value.ToString("n0");
            }
            break;
        case ASSET.GUILD_GOLD: {
                // Guild gold comes from the guild's data, not from the user's asset map.
                BigInteger value = Global.Data.Guild.GuildGold.Value;
                nodes["LBAssetValue"].Label.text = value.ToDisplay(true);
            }
            break;
        case ASSET.KARMA: {
                BigInteger value = Global.Data.User.Assets[(ASSET)item.SellType].Value;
                nodes["LBAssetValue"].Label.text = value.ToDisplay(false);
            }
            break;
        default:
            break;
        }
    }

    void DiaPlusBtnClick() {
        // All sub panels close before the shop opens with argument 2, so this panel closes too.
        Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, new object[] { 2 });
    }

    void SetArmBoxInfo() {
        // The title and icons come from the description. The list area depends on the shop row's
        // Type and TypeOption.
        nodes["LBTitle"].Label.text = desc.Name;

        SetArmShopIcon();
        SetListInfo();

        var partyLevel = Utils.Singleton<Manager>.Inst.GenData.AccountLv.PartyLv;
        nodes["LBABPartyBonusInfo"].Label.text = string.Empty;
        if (Utils.Singleton<Manager>.Inst.GenData.AccountLv[partyLevel].ArmsboxLv > 1 && desc.BoxLvBonus == 1) {
            var desc = Utils.Singleton<Manager>.Inst.GenData.AccountLv[partyLevel].ArmsboxDesc * 100;
            nodes["LBABPartyBonusInfo"].Label.text = Utils.Singleton<Manager>.Inst.Reader.UIText["UI_ETC_001"].Text + " " + partyLevel + " [FFEE5DFF]" + Utils.Singleton<Manager>.Inst.Reader.UIText["UI_ETC_109"].Text + " " + desc + "%[-] " + Utils.Singleton<Manager>.Inst.Reader.UIText["UI_ETC_110"].Text;
        } else
            nodes["LBABPartyBonusInfo"].Label.text = string.Empty;

        nodes["LBSubInfoAB"].Label.text = desc.Total;

        // The back and front effect colors are set only when CircleEffectColor is given, and the
        // background tint only when InfoColor is given. Otherwise the sprites keep the colors they
        // had before.
        if (!string.IsNullOrEmpty(desc.CircleEffectColor)) {
            nodes["GOABInfoBack"].Sprite.color = Global.Manager.UI.Util.ConvertColor(desc.CircleEffectColor);
            nodes["GOABInfoFront"].Sprite.color = Global.Manager.UI.Util.ConvertColor(desc.FocusEffectColor);
        }

        if (!string.IsNullOrEmpty(desc.InfoColor)) {
            nodes["GOABInBg"].Sprite.color = Global.Manager.UI.Util.ConvertColor(desc.InfoColor);

        }

    }

    void SetListInfo() {
        // Both list groups are hidden first, so a Type outside 0 to 3 shows neither.
        nodes["GOInfoTextGrp"].GameObject.SetActive(false);
        nodes["GOInfoGrp"].GameObject.SetActive(false);

        switch (item.Type) {
        case 0: // 패키지
            SetArmBoxList();
            break;
        case 1: // 무기
            SetArmBoxList();
            break;
        case 2: // 캐릭터
            SetCharList();
            break;
        case 3:
            SetArmBoxList();
            break;
        }
    }

    // 무기 및 패키지.
    void SetArmBoxList() {
        var tmpSprite = "SPPackageAB";
        var tmpLabel = "LBPackageAB";

        var childCount = nodes["GOABBoxInfo"].GameObject.transform.childCount;

        // TypeOption 1 uses 1-based slots like SetPackageInfo and skips icon 0. TypeOption 2 shows
        // only the shop row's text. Any other option fills slot i+1 from icon i and starts at icon
        // 0.
        if (item.TypeOption == 1) {
            nodes["GOInfoGrp"].GameObject.SetActive(true);

            for (var i = 1; i <= childCount; i++) {
                var itemSpriteNodeKey = tmpSprite + i.ToString();
                var itemLabelNodeKey = tmpLabel + i.ToString();

                if (desc.ItemIconLength <= i) {
                    nodes[itemSpriteNodeKey].GameObject.SetActive(false);
                    nodes[itemLabelNodeKey].GameObject.SetActive(false);
                    continue;
                }

                nodes[itemSpriteNodeKey].GameObject.SetActive(true);
                nodes[itemLabelNodeKey].GameObject.SetActive(true);
                nodes[itemSpriteNodeKey].Sprite.spriteName = desc.ItemIcon(i);
                var itemDesc = desc.ItemDesc1(i);
                if (desc.ItemDesc1(i).Contains("{")) {
                    itemDesc = string.Format(itemDesc, Utils.Singleton<Manager>.Inst.Reader.CONST["Holy_Season"].Value.ToString());
                }
                nodes[itemLabelNodeKey].Label.text = itemDesc + "\n" + desc.ItemDesc2(i);
            }

            return;
        }
        if (item.TypeOption == 2)
        {
            nodes["GOInfoTextGrp"].GameObject.SetActive(true);
            nodes["LBInfoTextDesc"].Label.text = item.Desc;
            return;
        }
        nodes["GOInfoGrp"].GameObject.SetActive(true);

        // Example for the 0-based path: with ItemIconLength 2 and 4 slots, slots 1 and 2 show
        // icons 0 and 1, and slots 3 and 4 are hidden.
        for (var i = 0; i < childCount; i++) {
            var itemSpriteNodeKey = tmpSprite + (i + 1).ToString();
            var itemLabelNodeKey = tmpLabel + (i + 1).ToString();

            if (desc.ItemIconLength <= i) {
                nodes[itemSpriteNodeKey].GameObject.SetActive(false);
                nodes[itemLabelNodeKey].GameObject.SetActive(false);
                continue;
            }

            nodes[itemSpriteNodeKey].GameObject.SetActive(true);
            nodes[itemLabelNodeKey].GameObject.SetActive(true);
            nodes[itemSpriteNodeKey].Sprite.spriteName = desc.ItemIcon(i);

            var itemDesc = desc.ItemDesc1(i);
            if (desc.ItemDesc1(i).Contains("{")) {
                itemDesc = string.Format(itemDesc, Utils.Singleton<Manager>.Inst.Reader.CONST["Holy_Season"].Value);
            }
            nodes[itemLabelNodeKey].Label.text = itemDesc + "\n" + desc.ItemDesc2(i);
        }
    }

    // 캐릭터.
    void SetCharList() {
        nodes["GOInfoTextGrp"].GameObject.SetActive(true);
        nodes["LBInfoTextDesc"].Label.text = item.Desc;
    }

    void SetArmShopIcon() {
        // The seven possible icon nodes are hidden so that only the one chosen below is shown. A
        // Type outside 0 to 3 leaves them all hidden.
        nodes["SPABBoxIcon"].GameObject.SetActive(false);
        nodes["SPABWeaponIcon"].GameObject.SetActive(false);
        nodes["SPABHolyIcon"].GameObject.SetActive(false);
        nodes["SPABCharacterIcon"].GameObject.SetActive(false);
        nodes["GOABOneCharPackageGrp"].GameObject.SetActive(false);
        nodes["GOABAllCharPackageGrp"].GameObject.SetActive(false);
        nodes["SPABHolyGachaIcon"].GameObject.SetActive(false);

        switch (item.Type) {
        case 0:
            SetPackageItem();
            break;
        case 1:
            SetArmsItem();
            break;
        case 2:
            SetCharacterItem();
            break;
        case 3:
            SetPackageItem();
            break;
        }
    }

    // 패키지
    void SetPackageItem() {
        // TypeOption 0 sets the atlas only for weapon icons. The box icon keeps whatever atlas the
        // node already has.
        switch (item.TypeOption) {
        case 0:
            if (desc.ItemAtlas.Contains("Atlas/Common/Weapon")) {
                nodes["SPABWeaponIcon"].GameObject.SetActive(true);
                nodes["SPABWeaponIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
                nodes["SPABWeaponIcon"].Sprite.spriteName = desc.IconSprite;
            } else {
                nodes["SPABBoxIcon"].GameObject.SetActive(true);
                nodes["SPABBoxIcon"].Sprite.spriteName = desc.IconSprite;
            }
            break;
        case 1: // 캐릭터픽업 상자.
            // A HolyIcon atlas uses the holy gacha slot, and icon names containing "face" switch
            // the all-character group to the Character Icon atlas. Other names keep the group's
            // existing atlas.
            if (desc.ItemAtlas.Contains("Atlas/Common/HolyIcon")) {
                nodes["SPABHolyGachaIcon"].GameObject.SetActive(true);
                nodes["SPABHolyGachaIcon"].Sprite.spriteName = desc.ItemIcon(0);
            } else if (desc.ItemIcon(0).Contains("face")) {
                nodes["GOABAllCharPackageGrp"].GameObject.SetActive(true);
                nodes["GOABAllCharPackageGrp"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Character Icon");
                nodes["GOABAllCharPackageGrp"].Sprite.spriteName = desc.ItemIcon(0);
            } else {
                nodes["GOABAllCharPackageGrp"].GameObject.SetActive(true);
                nodes["GOABAllCharPackageGrp"].Sprite.spriteName = desc.ItemIcon(0);
            }
            break;
        case 2: // 한명 캐릭터 상자.
            nodes["GOABOneCharPackageGrp"].GameObject.SetActive(true);
            // For a single-character box, CharCondition is the Character table key whose icon is
            // shown.
            var charIdx = item.CharCondition;
            nodes["SPABOnePackageIcon"].Sprite.spriteName = Utils.Singleton<Manager>.Inst.Reader.Character[charIdx].CharacterIcon;
            break;
        }
    }

    // 무기.
    void SetArmsItem() {
        nodes["SPABWeaponIcon"].GameObject.SetActive(true);
        nodes["SPABWeaponIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
        nodes["SPABWeaponIcon"].Sprite.spriteName = desc.IconSprite;
    }

    // 캐릭터.
    void SetCharacterItem() {
        nodes["SPABCharacterIcon"].GameObject.SetActive(true);

        // With no atlas in the description, the big sale image comes from the Character table,
        // keyed by the shop row's BoxID.
        if(string.IsNullOrEmpty(desc.ItemAtlas))
        {
            var atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Big Icon");
            nodes["SPABCharacterIcon"].Sprite.atlas = atlas;
            nodes["SPABCharacterIcon"].Sprite.spriteName = Utils.Singleton<Manager>.Inst.Reader.Character[item.BoxID].SaleImg;
        }
        else
        {       
            nodes["SPABCharacterIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);
            nodes["SPABCharacterIcon"].Sprite.spriteName = desc.ItemIcon(0);
        }
    }

    void SetArmShopButton() {
        nodes["GOShopBuyBtnGrp"].GameObject.SetActive(true);

        // The price comes from the user's shop box map, not straight from the table. The balance
        // goes through its string form to a double so it can be compared with that price.
        var sellPrice = Global.Data.User.ShopBoxMap.GetBuyPrice(item.Index);
        BigInteger curVal = Global.Data.User.Assets[(ASSET)item.SellType].Value;
        var cur = Convert.ToDouble(curVal.ToString());

        nodes["SPArmShopIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName((ASSET)item.SellType);

        switch ((ASSET)item.SellType) {
        case ASSET.DIAMOND:            
            nodes["LBArmShopValue"].Label.text = sellPrice.ToString("n0");
            break;
        case ASSET.PVP_COIN:
        case ASSET.RAID_POINT:
            // Non-diamond prices are wrapped in BigInteger only so that they can use ToDisplay
            // formatting.
            var bigPrice = new BigInteger((BigInteger)sellPrice);
            nodes["LBArmShopValue"].Label.text = bigPrice.ToDisplay(true);
            break;
        case ASSET.GUILD_GOLD:
            var bigSiegePrice = new BigInteger((BigInteger)sellPrice);
            nodes["LBArmShopValue"].Label.text = bigSiegePrice.ToDisplay(true);

            // Guild gold replaces the user-asset balance read above, so the affordability check
            // uses the guild's gold.
            curVal = Global.Data.Guild.GuildGold.Value;
            cur = Convert.ToDouble(curVal.ToString());
            break;
        case ASSET.KARMA:
            var bigKarmaPrice = new BigInteger((BigInteger)sellPrice);
            nodes["LBArmShopValue"].Label.text = bigKarmaPrice.ToDisplay(true);
            break;
        default:
            break;
        }

        // With no caller check, only the balance decides. Example: balance 500 and price 300
        // enables the button, while balance 200 shows the disabled cover and leaves the button
        // with no click handler.
        var is_bought_check = true;
        if (buyCheckFunc != null)
            is_bought_check = buyCheckFunc();

        if (cur >= sellPrice && is_bought_check) {
            nodes["SPDisableCover"].GameObject.SetActive(false);
            nodes["GOShopBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GOShopBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickBuyArmsShopBtn);
        } else {
            nodes["GOShopBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
            nodes["SPDisableCover"].GameObject.SetActive(true);
        }
    }

    void SetParticle() {
        if (effects != null)
            return;

        // Only Type 3 shop items get the effect. Other types return before the list is created, so
        // a later Type 3 showing can still create it.
        var tableItem = item;
        if (tableItem.Type != 3)
            return;

        effects = new List<ParticleSystem>();

        var parent = nodes["GOArmsBoxBuyEff"].GameObject;
        // The effect prefab is placed under the effect node, and each direct child's
        // ParticleSystem is collected in effects.
        var eff = NGUITools.AddChild(parent, Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_trans", true)).transform;
        eff.name = "BuyEffect";

        for (int i = 0, length = eff.childCount; i < length; i++) {
            var effect = eff.GetChild(i).GetComponent<ParticleSystem>();
            effects.Add(effect);
        }
    }

    /// <summary>
    /// GOPackageInfoGrp is hidden both here and in DisableInfoGrp, so it is hidden whichever reset
    /// runs.
    /// </summary>
    void DisableAllBtn() {
        nodes["GOBuyBtnGrp"].GameObject.SetActive(false);
        nodes["GORewardBtnGrp"].GameObject.SetActive(false);
        nodes["GOShopBuyBtnGrp"].GameObject.SetActive(false);
        nodes["GOPackageInfoGrp"].GameObject.SetActive(false);
    }

    void DisableInfoGrp() {
        nodes["LB_Tip"].GameObject.SetActive(false);
        nodes["GOPackageInfoGrp"].GameObject.SetActive(false);
        nodes["GOEPPackageInfoGrp"].GameObject.SetActive(false);
        nodes["GOPeriodPackageInfoGrp"].GameObject.SetActive(false);
        nodes["GOAssetGrp"].GameObject.SetActive(false);
        nodes["GOArmBoxInfoGrp"].GameObject.SetActive(false);
    }

    void OnClickCloseBtn() {
        EndPanel();
    }

    /// <summary>
    /// The billing and shop buy buttons both run the caller's callback and then close the panel.
    /// </summary>
    void OnClickBuyBtn() {
        if (buyAction != null)
            buyAction();

        EndPanel();
    }

    void OnClickBuyArmsShopBtn() {
        if (buyAction != null)
            buyAction();

        EndPanel();
    }
}
