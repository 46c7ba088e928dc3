/// <summary>
/// Confirms a golden bell purchase, opened from a list row with that row and its table entry.
/// SetData fills the title and icon, the reward text, the diamond balance and the buy buttons.
/// SetBuyBtn picks the layout by the user's join grade: grade 1 or 2 get separate diamond and guild
/// gold buttons, while other grades get a single diamond button. Both buttons call Guild.GoldenBell
/// with asset code 2 or 10. onRecv then starts the row's bell animation, refreshes the guild
/// panel's assets and closes, or shows a popup on error.
/// </summary>
public class GoldenBuyPanel : TSBasePanel
{
    private System.Collections.Generic.Dictionary<string, App.UI.UnityNode> nodes;
    private TBL.Data.CGoldenbell item;
    private GoldenBellItem parent;
    private App.Net.Guild.Join myGuildInfo;
    
    public GoldenBuyPanel()
    {
        return;
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        // The base Init runs first, and the node lookup is built only on the first open.
        base.Init(panel, data);
        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
        }
        // data must hold the row at index 0 and the entry at index 1, as
        // GoldenBellItem.ClickBuyBtn sends them; any other shape throws on the cast or the index.
        this.parent = (GoldenBellItem)data[0];
        this.item = (TBL.Data.CGoldenbell)data[1];
        this.SetData();
        return;
    }

    private void SetData()
    {
        this.SetBellIcon();
        this.SetGoldenBellInfo();
        this.SetAsset();
        this.SetBuyBtn();
        // Handlers are cleared before being added, so reopening the panel does not register
        // OnClickEndPanel twice.
        this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.OnClickEndPanel));
        return;
    }

    private void SetBellIcon()
    {
        this.nodes["LBTitle"].Label.text = this.item.ItemName;
        this.nodes["SPBellIcon"].Sprite.spriteName = this.item.Icon;
        return;
    }

    private void SetGoldenBellInfo()
    {
        string format = Global.Manager.UI.Util.UIText("UI_GUILD_108");
        // This is the same last-to-first slot scan as the list row. It also builds a grade-name
        // key from the ArmID and appends the count with no separator; for example, ArmID 4 with
        // reward 3 reads key "UI_ArmGradeName_004_02" followed by "3".
        for (int index = this.item.ArmIDLength - 1; index >= 0; index--)
        {
            if (this.item.ArmReward(index) > 0)
            {
                this.nodes["SPRewardIcon"].Sprite.spriteName = WeaponUtil.GetGradeIconName(this.item.ArmID(index));
                string rewardCount = this.item.ArmReward(index).ToString();
                string gradeName = Global.Manager.UI.Util.UIText("UI_ArmGradeName_00" + this.item.ArmID(index) + "_02");
                this.nodes["LBRewardLabel"].Label.text = gradeName + rewardCount;
                if (this.item.ArmID(index) == 4)
                {
                    this.nodes["LBGoldenBellInfo"].Label.text = System.String.Format(format, Global.Manager.UI.Util.UIText("UI_ArmGradeName_004_02"));
                }
                else if (this.item.ArmID(index) == 5)
                {
                    string grade = Global.Manager.UI.Util.UIText("UI_GUILD_109") + " " + Global.Manager.UI.Util.UIText("UI_ArmGradeName_005_02");
                    this.nodes["LBGoldenBellInfo"].Label.text = System.String.Format(format, grade);
                }
                else if (this.item.ArmID(index) == 6)
                {
                    string info = Global.Manager.UI.Util.UIText("UI_GUILD_137");
                    this.nodes["LBGoldenBellInfo"].Label.text = info;
                }
                break;
            }
        }
        return;
    }

    private void SetAsset()
    {
        this.nodes["LBAsset"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
        this.nodes["GOPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.OnClickAssetPlusBtn));
        return;
    }

    public void ResetDiaCost()
    {
        this.nodes["LBAsset"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
        return;
    }

    /// <summary>
    /// Only diamond changes refresh the balance label, so it stays current while the panel is open,
    /// for example after topping up in the shop.
    /// </summary>
    public override void UpdateAsset(App.Enum.ASSET type)
    {
        base.UpdateAsset(type);
        if (type == App.Enum.ASSET.DIAMOND)
        {
            this.ResetDiaCost();
        }
        return;
    }

    private void OnClickAssetPlusBtn()
    {
        // All sub panels are closed before the shop panel opens with argument 2.
        Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHOP_PANEL, new object[]{2});
        return;
    }

    private void SetBuyBtn()
    {
        System.Collections.Generic.List<App.Net.Guild.Join> joins = Global.Data.Guild.Data.joins;
        this.myGuildInfo = joins.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
        // Join grade 1 or 2 gets the two-button layout; any other grade gets the single diamond
        // button.
        if (this.myGuildInfo.grade == 1 || this.myGuildInfo.grade == 2)
        {
            this.SetMasterBtn();
        }
        else
        {
            this.nodes["GOBuyDiaBtnGrp"].GameObject.SetActive(false);
            this.nodes["GOBuyGuildGoldBtnGrp"].GameObject.SetActive(false);
            this.nodes["GOBuyDiaBtnGrpNormal"].GameObject.SetActive(true);
            App.Net.StringMap<App.Net.Guild.Bell> bells = Global.Data.Guild.Data.bell;
            System.Collections.Generic.Dictionary<string, App.Net.Guild.Bell>.Enumerator enumerator = bells.GetEnumerator();
            bool hasDiamondBell = false;
            while (enumerator.MoveNext())
            {
                App.Net.Guild.Bell bell = enumerator.Current.Value;
                if (bell.uuid == Global.Data.User.GuildUUID && bell.asset == 2)
                {
                    hasDiamondBell = true;
                }
            }
            this.nodes["LBDiaCostNormal"].Label.text = this.item.Price.ToString("n0");
            // The cover is shown when the balance is below the price, or when the guild already
            // has an asset-2 bell. The click handler is still attached under the cover.
            if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < (Core.BigInt.BigInteger)this.item.Price || hasDiamondBell)
            {
                this.nodes["GODiaBtnDisCoverNormal"].GameObject.SetActive(true);
            }
            else
            {
                this.nodes["GODiaBtnDisCoverNormal"].GameObject.SetActive(false);
            }
            this.nodes["GOBuyDiaBtnGrpNormal"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(this.nodes["GOBuyDiaBtnGrpNormal"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.ClickBuyBtn));
        }
        return;
    }

    private void SetMasterBtn()
    {
        this.nodes["GOBuyDiaBtnGrp"].GameObject.SetActive(true);
        this.nodes["GOBuyGuildGoldBtnGrp"].GameObject.SetActive(true);
        this.nodes["GOBuyDiaBtnGrpNormal"].GameObject.SetActive(false);
        App.Net.StringMap<App.Net.Guild.Bell> bells = Global.Data.Guild.Data.bell;
        System.Collections.Generic.Dictionary<string, App.Net.Guild.Bell>.Enumerator enumerator = bells.GetEnumerator();
        bool hasDiamondBell = false;
        while (enumerator.MoveNext())
        {
            App.Net.Guild.Bell bell = enumerator.Current.Value;
            if (bell.uuid == Global.Data.User.GuildUUID && bell.asset == 2)
            {
                hasDiamondBell = true;
            }
        }
        this.nodes["LBDiaCost"].Label.text = this.item.Price.ToString("n0");
        if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < (Core.BigInt.BigInteger)this.item.Price || hasDiamondBell)
        {
            this.nodes["GODiaBtnDisCover"].GameObject.SetActive(true);
        }
        else
        {
            this.nodes["GODiaBtnDisCover"].GameObject.SetActive(false);
        }
        this.nodes["GOBuyDiaBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOBuyDiaBtnGrp"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.ClickBuyBtn));
        // The guild gold price goes through long into a BigInteger only for ToDisplay; the
        // comparison below casts the raw price directly.
        Core.BigInt.BigInteger guildGoldPrice = new Core.BigInt.BigInteger((long)this.item.GuildGoldPrice);
        this.nodes["LBGuildGoldCost"].Label.text = guildGoldPrice.ToDisplay(true);
        // The guild gold cover depends only on the guild's gold balance, not on any existing bell.
        if (Global.Data.Guild.GuildGold.Value < (Core.BigInt.BigInteger)this.item.GuildGoldPrice)
        {
            this.nodes["GOGuildGoldDisCover"].GameObject.SetActive(true);
        }
        else
        {
            this.nodes["GOGuildGoldDisCover"].GameObject.SetActive(false);
        }
        this.nodes["GOBuyGuildGoldBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOBuyGuildGoldBtnGrp"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.ClickBuyGuildGoldBtn));
        return;
    }

    private void OnClickEndPanel()
    {
        this.EndPanel();
        return;
    }

    private void ClickBuyBtn()
    {
        // Asset code 2 is the same value the asset-2 bell scans look for.
        Global.Data.Guild.GoldenBell(this.item.ItemID, 2, new App.Data.Guild.OnRecv(this.onRecv));
        return;
    }

    private void ClickBuyGuildGoldBtn()
    {
        Global.Data.Guild.GoldenBell(this.item.ItemID, 10, new App.Data.Guild.OnRecv(this.onRecv));
        return;
    }

    /// <summary>
    /// A received error is rethrown into the catch, so one path handles both a failed request and
    /// an exception thrown while handling success.
    /// </summary>
    private void onRecv(System.Exception error, App.Net.AckBase pAck)
    {
        try
        {
            if (error != null)
            {
                throw error;
            }
            // The coroutine runs on the row, not on this panel, so it keeps going after EndPanel
            // below.
            this.parent.InitGoldenbell();
            GuildPanel guildPanel = (GuildPanel)Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.GUILD_PANEL];
            if (guildPanel != null)
            {
                guildPanel.SetAsset();
            }
            this.EndPanel();
        }
        catch (System.Exception ex)
        {
            // The small connecting panel is closed if it is loaded. The exception message is then
            // passed to UIText as a text key for the popup.
            UnityEngine.GameObject connectingPanel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
            if (connectingPanel != null)
            {
                connectingPanel.GetComponent<SubBasePanel>().EndPanel();
            }
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[]{Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message)});
        }
        return;
    }
}
