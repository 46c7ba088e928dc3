/*
 * Shows one discounted weapon offer whose weapon index comes from the user's hot-deal data,
 * filling the title, stat, icon, progress, diamond and button widgets from the arms table and the
 * user's weapon data. Init builds the name-to-node map once and then calls SetData, which closes
 * the panel if the arms table lacks the weapon and otherwise runs the Set* steps in order. The buy
 * button sends a purchase request. Its success response updates inventory, hot-deal state and
 * diamonds, logs the spend to Firebase Analytics and redraws progress, icon and buttons. An
 * expired-deal reply or a -1 return from BuyGoods fetches the deal again and rebuilds the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using App;
using App.UI;
using App.Net;
using TBL;
using TBL.Data;
using Core.Utils;
using Core.BigInt;
using Firebase.Analytics;

public class HotDealPanel : TSBasePanel
{
    /// <summary>
    /// Child nodes keyed by name, built on the first Init and reused on later opens; every lookup
    /// such as "SPWpIcon" relies on the panel containing a child of that name.
    /// </summary>
    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Effect player rooted at the GOEffectGrp node; it is played once after each successful
    /// purchase.
    /// </summary>
    EFUIPartclePlay partyclePlay;

    /// <summary>
    /// Weapon index of the current deal, copied from the user's hot-deal data in SetData; every
    /// Set* method reads it and the buy request sends it, so SetData must run before them.
    /// </summary>
    int nowWeaponIdx = 0;

    public HotDealPanel() { }

    /// <summary>
    /// The null check keeps the node map and effect player from being rebuilt on reopen, while
    /// SetData runs on every Init so the display follows the current deal.
    /// </summary>
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            partyclePlay = new EFUIPartclePlay(nodes["GOEffectGrp"].transform, "Effects/UI/eff_UI_weaponup");
        }
        SetData();
    }

    /// <summary>
    /// Only a diamond change redraws the diamond label; other asset types go to the base handler
    /// alone.
    /// </summary>
    public override void UpdateAsset(App.Enum.ASSET type)
    {
        base.UpdateAsset(type);
        if(type == App.Enum.ASSET.DIAMOND)
        {
            SetAsset();
        }
    }

    /// <summary>
    /// SetTitle, SetIcon and SetHolySeasonIcon index the arms table without checking, so this guard
    /// has to run before them.
    /// </summary>
    void SetData()
    {
        nowWeaponIdx = Global.Data.User.HotDeal.Weapon;

        if (!Singleton<Table.Manager>.Inst.Reader.Arms.ContainsKey(nowWeaponIdx))
        {
            EndPanel();
            return;
        }

        SetTitle();
        SetDetailInfo();
        SetIcon();
        SetProcess();
        SetAsset();
        SetBtn();
        
    }

    /// <summary>
    /// 타이틀 세팅
    /// </summary>
    void SetTitle()
    {
        // SetData has already checked that Arms holds this index before calling here.
        int Grade = Singleton<Table.Manager>.Inst.Reader.Arms[nowWeaponIdx].Grade;

        UISprite Title_Icon = nodes["SPWpTitleIcon"].Sprite;
        UISprite Title_Icon_BG = nodes["SPWpTitleBg"].Sprite;
        UILabel Title_Name = nodes["LBWpTitleName"].Label;
        UILabel Title_Grade = nodes["LBWpTitleGrade"].Label;

        Title_Icon.spriteName = WeaponUtil.GetGradeIconName(Grade);
        Title_Icon_BG.spriteName = WeaponUtil.GetGradeBackground(Grade);
        Title_Name.text = Singleton<Table.Manager>.Inst.Reader.Arms[nowWeaponIdx].Name;
        // The grade number indexes GradeInfo, and its text key is resolved through UIText.
        Title_Grade.text = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.GradeInfo[Grade].text);
    }

    /// <summary>
    /// 무기 스탯 정보 표시
    /// </summary>
    void SetDetailInfo()
    {
        // Repeats the guard from SetData, so this method does not depend on being reached only
        // through SetData.
        if (!Singleton<Table.Manager>.Inst.Reader.Arms.ContainsKey(nowWeaponIdx))
        {
            EndPanel();
            return;
        }

        int Grade = Singleton<Table.Manager>.Inst.Reader.Arms[nowWeaponIdx].Grade;

        // Grade 6 hides the regular detail group and shows the holy group and season icon. Every
        // other grade hides both holy parts and shows the equip and collection stats taken from
        // hot-deal data.
        if (Grade == 6)
        {
            SetHolyStatsInfo();
            SetHolySeasonIcon(true);
        }
        else
        {
            SetHolySeasonIcon(false);
            Transform DetailInfoRoot = mainPanel.transform.Find("DetailInfoGrp");
            Transform EquipStatsInfoRoot = DetailInfoRoot.Find("EquipStats").Find("DescGrp");
            Transform HaveStatsInfoRoot = DetailInfoRoot.Find("ColletionStats").Find("DescGrp");

            DetailInfoRoot.gameObject.SetActive(true);
            nodes["GOHolyDetailInfoGrp"].GameObject.SetActive(false);

            App.UI.HotDeal.StatsList HaveStatsList = Global.Manager.UI.Data.HotDeal.GetWeaponStats(App.Enum.WEAPON_APPLY.HAVE);
            App.UI.HotDeal.StatsList EquipStatsList = Global.Manager.UI.Data.HotDeal.GetWeaponStats(App.Enum.WEAPON_APPLY.EQUIP);

            // Each list fills up to four rows through SetInfo.
            SetInfo(EquipStatsInfoRoot, 1, EquipStatsList);
            SetInfo(HaveStatsInfoRoot, 1, HaveStatsList);
        }
    }
    /// <summary>
    /// 무기 아이템 아이콘 정보 표시
    /// </summary>
    void SetIcon()
    {
        UISprite Icon_Img = nodes["SPWpIcon"].Sprite;
        UISprite Item_In = nodes["SPWpEffectFront"].Sprite;
        UISprite Item_Out = nodes["SPWpEffectBack"].Sprite;
        UILabel Remain_txt = nodes["LBCount"].Label;

        CArms arms = Singleton<Table.Manager>.Inst.Reader.Arms[nowWeaponIdx];
        Icon_Img.spriteName = arms.ArmIcon;
        CArms data = Singleton<Table.Manager>.Inst.Reader.Arms[nowWeaponIdx];

        // The atlas is swapped only when the icon's current atlas has a different name. It is
        // loaded from "Atlas/Common/" plus the weapon's atlas name. The scale from UpgradeIconSize
        // is set in the same branch, so it changes only when the atlas changes.
        if (Icon_Img.atlas.name != arms.AtlasName)
        {
            UIAtlas atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + arms.AtlasName);
            Icon_Img.atlas = atlas;
            Icon_Img.transform.localScale = new Vector3(data.UpgradeIconSize, data.UpgradeIconSize, 0);
        }

        // Purchases left are the deal count minus the bought count; for example, Count 3 and Buy 1
        // show "2".
        int remainBuyCount = Global.Data.User.HotDeal.Count - Global.Data.User.HotDeal.Buy;

        // The inner and outer effect sprites take their colours from the weapon's grade entry.
        Item_In.color = Global.Manager.UI.Data.GradeInfo[arms.Grade].inCir;
        Item_Out.color = Global.Manager.UI.Data.GradeInfo[arms.Grade].outCir;

        Remain_txt.text = remainBuyCount.ToString();


    }

    /// <summary>
    /// Shows the copies of the weapon the user holds against the count needed to level it up, as a
    /// bar width and "cur/need" text.
    /// </summary>
    void SetProcess()
    {
        UILabel Process_txt = nodes["LBProcess"].Label;
        UISprite Process_Front = nodes["SPProcessFront"].Sprite;
        GameObject UpIcon = nodes["GOUpIcon"].GameObject;

        int NeedCount = 0;
        int CurCount = 0;

        // A weapon the user does not own is shown as 0/1.
        if (!Global.Manager.UI.Data.Weapon.ContainsKey(nowWeaponIdx))
        {
            CurCount = 0;
            NeedCount = 1;
        }
        else
        {
            CurCount = Global.Manager.UI.Data.Weapon.items[nowWeaponIdx].Base.Count;
            NeedCount = Global.Manager.UI.Data.Weapon.items[nowWeaponIdx].GetLevelUpItemCount();
        }

        // Float division followed by a clamp at 1. Cur 1 with Need 4 gives a bar width of 0.25.
        // Cur 5 with Need 4 gives 1.25, clamped to 1, with the text still "5/4".
        float value = (float)CurCount / (float)NeedCount;
        value = value > 1f ? 1f : value;//1넘어가면 1로
        Process_Front.transform.localScale = new Vector3(value, 1f, 0);
        Process_txt.text = CurCount + "/" + NeedCount;

        // The up icon appears once the held count reaches the needed count.
        if (CurCount >= NeedCount)
        {
            UpIcon.SetActive(true);
        }
        else
        {
            UpIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the rows named "1" to "4" under go, one per stat in list order. Rows left over are
    /// then filled with an empty title and "-". For example, two stats fill rows 1 and 2, and rows
    /// 3 and 4 show "-".
    /// </summary>
    void SetInfo(Transform go, int level, App.UI.HotDeal.StatsList statsList)
    {
        int tag = 1;

        foreach (var stat in statsList)
        {            
            // The stat name key is looked up by target, then by type; GetStatsLabel turns it into
            // the row's title text.
            string se = Global.Manager.UI.Data.StatsName[stat.target][stat.type];
            UILabel stats = GetStatsLabel(go, tag.ToString(), se);
            // The stat value is wrapped in a BigInteger and formatted as a weapon-unit stat.
            stats.text = Global.Manager.UI.Data.GetStatsString(stat.target, stat.type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, new Core.BigInt.BigInteger(stat.GetValue()), false);
            tag++;
        }
        // Continues from the row after the last stat, so only unused rows are reset.
        for(; tag<=4; tag++)
        {
            UILabel stats = GetStatsLabel(go, tag.ToString(), string.Empty);
            stats.text = "-";
        }
    }

    /// <summary>
    /// Sets the title label of row tag to the localized text when the key exists in the UIText
    /// table, and clears it otherwise. It then resets the row's value label to "-" and returns that
    /// label for the caller to overwrite.
    /// </summary>
    UILabel GetStatsLabel(Transform go, string tag, string text)
    {
        Transform LabelTitle = go.Find(tag).Find("Title").Find("Label");

        if (Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(text))
        {
            LabelTitle.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(text);
        }
        else { LabelTitle.GetComponent<UILabel>().text = string.Empty; }

        UILabel LabelValue = go.Find(tag).Find("Upgrade").Find("Label").GetComponent<UILabel>();
        LabelValue.text = "-";
        return LabelValue;
    }
    
    /// <summary>
    /// The "n0" format adds group separators with no decimals, so 12345 shows as "12,345" in
    /// cultures that use commas.
    /// </summary>
    void SetAsset()
    {
        Transform AssetRoot = mainPanel.transform.Find("DiaGrp").Find("LabelGrp");
        UILabel Assset_label = AssetRoot.Find("Label").GetComponent<UILabel>();
        Assset_label.text = Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
    }
    
    /// <summary>
    /// The buy and can't-buy buttons are chosen by isCanBuy. The sold-out check runs afterwards and
    /// overrides either one. For example, Count 3 with Buy 3 leaves only the sold-out button
    /// active, even if isCanBuy returned true.
    /// </summary>
    void SetBtn()
    {
        Transform BtnGrpRoot = mainPanel.transform.Find("BtnGrp");
        Transform CloseBtn = BtnGrpRoot.Find("CloseBtn");
        Transform BuyBtn = BtnGrpRoot.Find("BuyBtn");
        Transform CantBtn = BtnGrpRoot.Find("CantBuyBtn");
        Transform SlodOutBtn = BtnGrpRoot.Find("SlodOutBtn");

        bool isCanbuy = Global.Manager.UI.Data.HotDeal.isCanBuy();
        bool isSlodOut = Global.Data.User.HotDeal.Buy >= Global.Data.User.HotDeal.Count;

        if (isCanbuy)
        {
            UILabel Buytitle = BuyBtn.Find("Title").GetComponent<UILabel>();
            UILabel Buylabel = BuyBtn.Find("Label").GetComponent<UILabel>();
            Buytitle.text = Global.Manager.UI.Util.UIText("UI_ArmShop_015");
            Buylabel.text = Global.Manager.UI.Data.HotDeal.GetPrice().ToString();

            BuyBtn.gameObject.SetActive(true);
            SlodOutBtn.gameObject.SetActive(false);
            CantBtn.gameObject.SetActive(false);
        }
        else
        {
            UILabel Cantitle = CantBtn.Find("Title").GetComponent<UILabel>();
            UILabel Cantlabel = CantBtn.Find("Label").GetComponent<UILabel>();
            Cantlabel.text = Global.Manager.UI.Data.HotDeal.GetPrice().ToString("n0");
            Cantitle.text = Global.Manager.UI.Util.UIText("UI_ArmShop_013");

            BuyBtn.gameObject.SetActive(false);
            SlodOutBtn.gameObject.SetActive(false);
            CantBtn.gameObject.SetActive(true);
        }

        if (isSlodOut)
        {
            UILabel Solditle = SlodOutBtn.Find("Title").GetComponent<UILabel>();
            Solditle.text = Global.Manager.UI.Util.UIText("UI_ArmShop_014");

            BuyBtn.gameObject.SetActive(false);
            SlodOutBtn.gameObject.SetActive(true);
            CantBtn.gameObject.SetActive(false);
        }

        // Handlers are assigned with "=", not added, so repeated SetBtn calls after each buy or
        // refresh do not stack callbacks.
        UIEventListener.Get(CloseBtn.gameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(BuyBtn.gameObject).onClick = BuyBtnClick;
        UIEventListener.Get(nodes["GODiaPlusBtnGrp"].GameObject).onClick = DiaPlusBtnClick;
    }

    /// <summary>
    /// Closes every sub-panel before opening the shop panel with argument 2.
    /// </summary>
    void DiaPlusBtnClick(GameObject go)
    {
        Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHOP_PANEL, 2);
    }

    /// <summary>
    /// BuyGoods receives the weapon index and the response callback; a return of -1 fetches the
    /// deal again instead of waiting for a purchase response.
    /// </summary>
    void BuyBtnClick(GameObject go)
    {
        int res = Global.Manager.UI.Data.HotDeal.BuyGoods(nowWeaponIdx, HotDealBuyResp);

        if (res == -1) { HotDealRefresh(); }
    }

    /// <summary>
    /// An expired-deal result fetches the deal again, and any other non-success result returns
    /// without changing anything. On success, one copy of the weapon is added, the hot-deal state
    /// is replaced, which moves the bought count, and diamonds are set to the remaining value.
    /// </summary>
    void HotDealBuyResp(string result, string reply, ReqBase req)
    {
        if (result == "__expired_hot_deal")
        {
            HotDealRefresh();
            return;
        }
        
        if (result != "success") { return; }


        HotDealBuy.Ack ack = NJson.Decode<HotDealBuy.Ack>(reply);
        Global.Data.User.AddWeaponInven(ack.weapon.Idx, 1);
        Global.Data.User.HotDeal.Set(ack.hotDeal);
        Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(ack.remain.value);

        // The logged value is the absolute cost, going through Int64, then float, then double; a
        // cost of -300 is logged as 300.
        FirebaseAnalytics.LogEvent(
            FirebaseAnalytics.EventSpendVirtualCurrency,
            new Parameter(FirebaseAnalytics.ParameterItemName, "HotDealBuy"),
            new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, App.Enum.ASSET.DIAMOND.ToString()),
            new Parameter(FirebaseAnalytics.ParameterValue, (double)Mathf.Abs((float)System.Convert.ToInt64(ack.remain.cost))));

        // Redraws only what a purchase changes: the progress bar (one more copy held), the
        // remaining count on the icon, and the buttons, which may switch to sold out. It then
        // plays the effect and asks the panel manager to refresh this weapon.
        SetProcess();
        SetIcon();
        SetBtn();
        partyclePlay.Play(false);
        Global.Manager.UI.Panel.RefrashWeapon(Global.Data.User.HotDeal.Weapon);
    }

    /// <summary>
    /// Queues a HotDealGet request on ApiTrans; HotDealGetResp handles the reply.
    /// </summary>
    void HotDealRefresh()
    {
        HotDealGet.Req req = new HotDealGet.Req();
        Singleton<ApiTrans>.Inst.AddWaitQueue(req, HotDealGetResp);
    }

    void HotDealGetResp(string result, string reply, ReqBase req)
    {
        // Throws on an error result before decoding. It then replaces the hot-deal state and
        // reruns SetData, which closes the panel if the new weapon is not in the arms table.
        Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
        HotDealGet.Ack ack = NJson.Decode<HotDealGet.Ack>(reply);

        Global.Data.User.HotDeal.Set(ack.hotDeal);

        SetData();
    }

    /// <summary>
    /// Swaps from the regular detail group to the holy group and splits the weapon's holy stats
    /// into collection and level lists. Both lists are shown for the owned weapon's level, or level
    /// 1 when the user does not own it.
    /// </summary>
    void SetHolyStatsInfo()
    {
        Transform DetailInfoRoot = mainPanel.transform.Find("DetailInfoGrp");
        DetailInfoRoot.gameObject.SetActive(false);
        nodes["GOHolyDetailInfoGrp"].GameObject.SetActive(true);

        Transform StatsRoot_1 = nodes["GOHolyDetailInfoGrp"].GameObject.transform.Find("CollectionStats").Find("DescGrp");
        Transform StatsRoot_2 = nodes["GOHolyDetailInfoGrp"].GameObject.transform.Find("LevelStats").Find("DescGrp");

        App.StatsList ColStatsList = new App.StatsList();
        App.StatsList LevelStatusList = new App.StatsList();

        Global.Manager.UI.Util.SeparateHolyStat(nowWeaponIdx, ref ColStatsList, ref LevelStatusList);

        int Level = 1;
        if (Global.Manager.UI.Data.Weapon.items.ContainsKey(nowWeaponIdx))
        {
            Level = Global.Manager.UI.Data.Weapon.items[nowWeaponIdx].Base.Level; // 홀리무기의 레벨을 받아옴
        }
        SetHolyCollectionStatsInfoList(Level, StatsRoot_1, ColStatsList);
        SetHolyStatsInfoList(Level, StatsRoot_2, LevelStatusList);
    }

    /// <summary>
    /// The sprite name is "Icon_HolyS0" followed by the weapon's HolySeason value, so season 3
    /// gives "Icon_HolyS03".
    /// </summary>
    void SetHolySeasonIcon(bool isVisible)
    {
        nodes["GOHolySeasonGrp"].GameObject.SetActive(isVisible);

        if (isVisible)
        {
            nodes["SPHolySeason"].Sprite.spriteName = "Icon_HolyS0" + Singleton<Table.Manager>.Inst.Reader.Arms[nowWeaponIdx].HolySeason;
        }
    }

    #region [ 홀리 무기 전용 ] 공격력 영역에 들어갈 정보 뿌리기

    /// <summary>
    /// After the clearing pass, stats are written in list order to rows "1", "2" and so on, with
    /// values computed for the given level.
    /// </summary>
    void SetHolyCollectionStatsInfoList(int level, Transform go, App.StatsList statsList)
    {
        int tag = 1;
        GameObject Title;
        GameObject Value;
        // This loop clears every slot first, from slot "1" up to the child count.
        for (int sindex = 0; sindex < go.childCount; sindex++)
        {
            Title = go.Find((sindex + 1).ToString()).Find("Title").gameObject;
            Value = go.Find((sindex + 1).ToString()).Find("StatValue").gameObject;
            Transform titleString = Title.transform.Find("Label");
            titleString.GetComponent<UILabel>().text = string.Empty;

            Transform valueString = Value.transform.Find("Label");
            valueString.GetComponent<UILabel>().text = string.Empty;
        }
        foreach (var stat in statsList)
        {
            // Reforge stats are skipped without advancing tag, so they take no row.
            if (stat.IsReforgeStat) { continue; }

            Title = go.Find(tag.ToString()).Find("Title").gameObject;
            Value = go.Find(tag.ToString()).Find("StatValue").gameObject;

            string se = Global.Manager.UI.Data.StatsName[stat.Target][stat.Type];

            Transform StsString = Title.transform.Find("Label");

            if (Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(se))
            {
                StsString.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(se);
            }
            else { StsString.GetComponent<UILabel>().text = string.Empty; }

            Transform StsValue = Value.transform.Find("Label");
            StsValue.GetComponent<UILabel>().text = Global.Manager.UI.Data.GetStatsString(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)stat.GetValue(nowWeaponIdx, level, 0, 0), false);

            tag++;
        }
    }
    #endregion

    #region [ 홀리 무기 전용 ] 스텟 영역에 들어갈 정보 뿌리기

    /// <summary>
    /// Writes one row per stat in order, hiding its Des node and showing the title and value. A
    /// Block overlay with the "UI_block" animation is shown when the stat's OpenLevel is above the
    /// current level. For example, level 5 with OpenLevel 10 is blocked, and its label shows the
    /// UI_ETC_231 text formatted with 10.
    /// </summary>
    void SetHolyStatsInfoList(int level, Transform go, App.StatsList statsList)
    {
        int tag = 1;
        GameObject DesNode;
        GameObject TitleNode;
        GameObject ValueNode;
        GameObject BlockNode;

        foreach (var stat in statsList)
        {
            DesNode = go.Find(tag.ToString()).Find("Des").gameObject;
            TitleNode = go.Find(tag.ToString()).Find("Title").gameObject;
            ValueNode = go.Find(tag.ToString()).Find("StatValue").gameObject;
            BlockNode = go.Find(tag.ToString()).Find("Block").gameObject;

            DesNode.SetActive(false);
            TitleNode.SetActive(true);
            ValueNode.SetActive(true);

            string value = Global.Manager.UI.Data.StatsName[stat.Target][stat.Type];
            Transform titleString = TitleNode.transform.Find("Label");

            if (Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(value))
            {
                titleString.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(value);
            }
            else { titleString.GetComponent<UILabel>().text = string.Empty; }

            Transform valueString = ValueNode.transform.Find("Label");
            valueString.GetComponent<UILabel>().text = Global.Manager.UI.Data.GetStatsString(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)stat.GetValue(nowWeaponIdx, level, 0, 0), false);

            // Block starts hidden and is activated only for locked stats, before its Animator is
            // told to play.
            BlockNode.SetActive(false);
            if (stat.OpenLevel > level)
            {
                BlockNode.SetActive(true);
                BlockNode.GetComponent<Animator>().Play("UI_block");
                Transform blockParent = go.Find(tag.ToString()).Find("Block").Find("Grid");
                Transform labelTrans = go.Find(tag.ToString()).Find("Block").Find("Grid").Find("Label");
                if (labelTrans != null) // 강화 레벨 수치 출력
                {
                    // The UI_ETC_231 template is formatted with OpenLevel, and the result is
                    // passed through UIText again.
                    string title = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), stat.OpenLevel);
                    labelTrans.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(title);
                }

                if (blockParent != null)
                {
                    // Repositions the grid's table after its label text changes so the layout fits
                    // the new text.
                    blockParent.GetComponent<UITable>().Reposition();
                }

            }
            else
            {
                BlockNode.SetActive(false);
            }
            tag++;
        }
    }
    #endregion
}
