/// <summary>
/// Shows one golden bell table entry as a list row, either on sale or sold out, based on the
/// guild's bell map, the local user's join grade and their diamond balance. Init builds the
/// child-node lookup once, stores the entry and its owning list, then calls SetData. SetData resets
/// every group, picks one state, and wires the buy button to open the buy panel with this row and
/// its entry. After a purchase, the buy panel calls InitGoldenbell. That runs a roughly
/// three-second coroutine which flags the guild panel, plays a sound, a particle and a rotation
/// tween, then re-initializes the owning list so the rows reflect the new bell data.
/// </summary>
public class GoldenBellItem : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Child nodes keyed by name. The lookup is filled in Init, and every other method indexes it,
    /// so Init must run before SetData, SetSaleGrp or the animation.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, App.UI.UnityNode> nodes;
    private TBL.Data.CGoldenbell item;
    /// <summary>
    /// Particle player created on the first animation and reused by later ones.
    /// </summary>
    private EFUIPartclePlay partcle;
    /// <summary>
    /// List that owns this row; Goldenbell calls its Init after the animation so every row is
    /// rebuilt.
    /// </summary>
    private GuildShopGoldenBellList parent;

    public GoldenBellItem()
    {
        return;
    }

    public void Init(TBL.Data.CGoldenbell item, GuildShopGoldenBellList parent)
    {
        // The lookup is built only on the first Init, so a repeated Init on the same row reuses
        // it.
        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
        }
        this.item = item;
        this.parent = parent;
        this.SetData();
        return;
    }

    public void SetData()
    {
        // Every group is reset to a baseline first, because each branch below only turns on what
        // it needs, and a row set up earlier could still show its previous state.
        this.nodes["GOSaleGrp"].GameObject.SetActive(false);
        this.nodes["GOSoldOutGrp"].GameObject.SetActive(false);
        this.nodes["SPBuyBtnCover"].GameObject.SetActive(false);
        this.nodes["GOBuyBtn"].GameObject.SetActive(true);
        App.Net.StringMap<App.Net.Guild.Bell> bells = Global.Data.Guild.Data.bell;
        System.Collections.Generic.Dictionary<string, App.Net.Guild.Bell>.Enumerator enumerator = bells.GetEnumerator();
        bool hasDiamondBell = false;
        System.Collections.Generic.List<App.Net.Guild.Join> joins = Global.Data.Guild.Data.joins;
        App.Net.Guild.Join myJoin = joins.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
        // A key for this entry's ItemID in the bell map means it was already bought. The sold-out
        // group and the cover are shown, the buy button is hidden, and its click handler is
        // removed.
        if (bells.ContainsKey(this.item.ItemID))
        {
            this.nodes["GOSoldOutGrp"].GameObject.SetActive(true);
            this.nodes["SPBuyBtnCover"].GameObject.SetActive(true);
            this.nodes["GOBuyBtn"].GameObject.SetActive(false);
            this.SetSoldOutGrp();
            UIEventListener.Get(this.nodes["GOBuyBtn"].GameObject).onClick = null;
            return;
        }
        // With join grade 1 or 2, the row is shown on sale and clickable without the balance check
        // or the existing-bell scan below.
        if (myJoin.grade == 1 || myJoin.grade == 2)
        {
            this.SetSaleGrp();
            this.nodes["GOSaleGrp"].GameObject.SetActive(true);
            UIEventListener.Get(this.nodes["GOBuyBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickBuyBtn);
            return;
        }
        // Any bell whose uuid equals the user's guild UUID and whose asset is 2, the code the buy
        // panel sends for a diamond purchase, sets the flag.
        while (enumerator.MoveNext())
        {
            App.Net.Guild.Bell bell = enumerator.Current.Value;
            if (bell.uuid == Global.Data.User.GuildUUID && bell.asset == 2)
            {
                hasDiamondBell = true;
            }
        }
        if (!bells.ContainsKey(this.item.ItemID) && !hasDiamondBell)
        {
            this.SetSaleGrp();
            this.nodes["GOSaleGrp"].GameObject.SetActive(true);
            // A low diamond balance only shows the cover; the click handler is still attached
            // below, so the buy panel still opens.
            if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < (Core.BigInt.BigInteger)this.item.Price)
            {
                this.nodes["SPBuyBtnCover"].GameObject.SetActive(true);
            }
            UIEventListener.Get(this.nodes["GOBuyBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickBuyBtn);
            return;
        }
        // When such an asset-2 bell exists, the row stays on sale with the cover shown whatever
        // the balance, and the button still opens the buy panel.
        if (hasDiamondBell)
        {
            this.nodes["GOSaleGrp"].GameObject.SetActive(true);
            this.nodes["SPBuyBtnCover"].GameObject.SetActive(true);
            this.nodes["GOBuyBtn"].GameObject.SetActive(true);
            this.SetSaleGrp();
            UIEventListener.Get(this.nodes["GOBuyBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickBuyBtn);
            return;
        }
        return;
    }

    public void SetSaleGrp()
    {
        this.nodes["LBItemName"].Label.text = this.item.ItemName;
        this.nodes["SPBellIcon"].Sprite.spriteName = this.item.Icon;
        string format = Global.Manager.UI.Util.UIText("UI_GUILD_108");
        // Reward slots are scanned from last to first, and only the first slot with a positive
        // reward is used before breaking. For example, with rewards 5, 0, 0, slots 2 and 1 are
        // skipped and slot 0 sets the icon and "+5".
        for (int index = this.item.ArmIDLength - 1; index >= 0; index--)
        {
            if (this.item.ArmReward(index) > 0)
            {
                this.nodes["SPRewardIcon"].Sprite.spriteName = WeaponUtil.GetGradeIconName(this.item.ArmID(index));
                this.nodes["LBRewardCnt"].Label.text = "+" + this.item.ArmReward(index);
                // ArmID 4, 5 and 6 each choose a different description text; any other ArmID
                // leaves LBDesc with the text it held before.
                if (this.item.ArmID(index) == 4)
                {
                    this.nodes["LBDesc"].Label.text = System.String.Format(format, Global.Manager.UI.Util.UIText("UI_ArmGradeName_004_02"));
                }
                else if (this.item.ArmID(index) == 5)
                {
                    string gradeName = Global.Manager.UI.Util.UIText("UI_GUILD_109") + " " + Global.Manager.UI.Util.UIText("UI_ArmGradeName_005_02");
                    this.nodes["LBDesc"].Label.text = System.String.Format(format, gradeName);
                }
                else if (this.item.ArmID(index) == 6)
                {
                    string desc = Global.Manager.UI.Util.UIText("UI_GUILD_137");
                    this.nodes["LBDesc"].Label.text = desc;
                }
                break;
            }
        }
        return;
    }

    private void SetSoldOutGrp()
    {
        // SetData only calls this when the key exists, so this guard matters only for other
        // callers.
        if (!Global.Data.Guild.Data.bell.ContainsKey(this.item.ItemID))
        {
            this.nodes["GOSaleGrp"].GameObject.SetActive(false);
            return;
        }
        string uuid = Global.Data.Guild.Data.bell[this.item.ItemID].uuid;
        System.Collections.Generic.List<App.Net.Guild.Join> joins = Global.Data.Guild.Data.joins;
        App.Net.Guild.Join buyer = joins.Find(x => x.uuid.Equals(uuid));
        // Asset 10 is the code the buy panel sends for a guild gold purchase. The row then shows
        // the guild emblem and guild name instead of a buyer.
        if (Global.Data.Guild.Data.bell[this.item.ItemID].asset == 10)
        {
            this.nodes["GOAccountIcon"].GameObject.SetActive(false);
            this.nodes["GOGuildFlagGrp"].GameObject.SetActive(true);
            App.Net.Guild guild = Global.Data.Guild.Data;
            TBL.GuildIcon guildIcon = Core.Utils.Singleton<Table.Manager>.Inst.Reader.GuildIcon;
            // Emblem values below 1 are raised to 1 before indexing the icon table; for example,
            // bg 0 reads row 1.
            int bg = guild.emblem.bg < 1 ? 1 : guild.emblem.bg;
            int color = guild.emblem.color < 1 ? 1 : guild.emblem.color;
            int mark = guild.emblem.mark < 1 ? 1 : guild.emblem.mark;
            this.nodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[bg].BGColor);
            this.nodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[color].IconColor);
            this.nodes["GOMark"].Sprite.spriteName = guildIcon[mark].Icon;
            string format = Global.Manager.UI.Util.UIText("UI_GUILD_097");
            this.nodes["LBGoldenDesc"].Label.text = System.String.Format(format, this.item.ItemName);
            this.nodes["LBAccountName"].Label.text = guild.name;
        }
        else
        {
            this.nodes["GOAccountIcon"].GameObject.SetActive(true);
            this.nodes["GOGuildFlagGrp"].GameObject.SetActive(false);
            // The buyer is matched by uuid among the current joins. If nobody matches, the account
            // icon is hidden and a fixed text is shown as the name.
            if (buyer != null)
            {
                this.nodes["SPAccountIcon"].Sprite.spriteName = Global.Manager.UI.Data.GetAccountIcon(buyer.partyLv);
                this.nodes["LBAccountvl"].Label.text = buyer.partyLv.ToString();
                this.nodes["LBAccountName"].Label.text = buyer.nick;
            }
            else
            {
                this.nodes["GOAccountIcon"].GameObject.SetActive(false);
                this.nodes["LBAccountName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_107");
            }
            string format = Global.Manager.UI.Util.UIText("UI_GUILD_097");
            this.nodes["LBGoldenDesc"].Label.text = System.String.Format(format, this.item.ItemName);
        }
        return;
    }

    private void ClickBuyBtn(UnityEngine.GameObject go)
    {
        // The buy panel reads this row as data[0] and the entry as data[1], and calls
        // InitGoldenbell on this row after a successful purchase.
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GOLDEN_BELL_BUY_PANEL, new object[]{this, this.item});
        return;
    }

    public void InitGoldenbell()
    {
        this.StartCoroutine(this.Goldenbell());
        return;
    }

    /// <summary>
    /// The guild panel's background collider is shown and isGoldenBell is set at once. After 0.5 s
    /// the sound, particle and tween (restarted from its beginning) play. After 2.5 s more, the
    /// particle stops, the owning list is rebuilt, and the collider and flag are cleared.
    /// </summary>
    private System.Collections.IEnumerator Goldenbell()
    {
        UnityEngine.GameObject go = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.GUILD_PANEL);
        GuildPanel gp = go.GetComponent<GuildPanel>();
        gp.VisibleBGCollider(true);
        gp.isGoldenBell = true;
        yield return new UnityEngine.WaitForSeconds(0.5f);
        UnityEngine.AudioClip clip = Global.Manager.Resource.LoadAudioClip("Sound/UI/ui_goldenbell");
        NGUITools.PlaySound(clip);
        if (this.partcle == null)
        {
            this.partcle = new EFUIPartclePlay(this.nodes["GOBellIconGrp"].transform, "Effects/UI/eff_UI_goldenbell");
        }
        this.partcle.Play(false);
        TweenRotation tr = this.nodes["SPBellIcon"].TweenRotation;
        tr.ResetToBeginning();
        tr.PlayForward();
        yield return new UnityEngine.WaitForSeconds(2.5f);
        this.nodes["SPBellIcon"].transform.Rotate(new UnityEngine.Vector3(0f, 0f, 0f));
        this.partcle.Stop();
        // Rebuilding the owning list re-runs the row setup so this entry now shows as sold out.
        this.parent.Init();
        UnityEngine.GameObject go1 = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.GUILD_PANEL);
        GuildPanel gp1 = go.GetComponent<GuildPanel>();
        gp1.VisibleBGCollider(false);
        gp.isGoldenBell = false;
    }
}
