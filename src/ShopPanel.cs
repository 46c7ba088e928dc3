/*
 * Drives a tabbed shop panel with weapon, buff, cash, PvP and raid tabs, plus a per-character
 * weapon view reached from the weapon tab. Init builds the six shop list helpers and wires the tab
 * buttons on its first run. On every call it then reads an optional starting tab and character
 * index from its data array, and shows or hides the PvP and raid tabs from user state. Each tab
 * switch goes through InitPanelSelecter, which records nowPanel, redraws the currency display,
 * highlights the chosen button and activates one list while deactivating the rest. Update and
 * UpdateAsset forward per-frame ticks and currency changes only to the list that matches nowPanel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using Table;

public class ShopPanel : TSBasePanel
{
    /// <summary>
    /// Tab identifiers; SwtichSelect walks every value and looks each one up in dGoSelecterBtn, so
    /// every member needs a button entry added by AlloctateSelectBtn.
    /// </summary>
    private enum PANEL_TYPE
    {
        WEAPON,
        BUFF,
        CASH,
        PVP,
        RAID,
    }
    
    public GameObject panelTopGrp;
    public GameObject selecterGrp;

    public GameObject buffShopGrp;
    public GameObject cashShopGrp;
    public GameObject pvpShopGrp;
    public GameObject raidShopGrp;
    public GameObject charShopGrp;
    public GameObject charWeaponShopGrp;
    public GameObject diaPlusBtn;
    /// <summary>
    /// Currently shown tab; set from Init's data, by InitPanelSelecter and by DiaPlusBtnClick, and
    /// read by Update, UpdateAsset and SetAsset to decide which list and which currency to refresh.
    /// </summary>
    private PANEL_TYPE nowPanel;
    /// <summary>
    /// Maps each tab to its button under selecterGrp; filled once by AlloctateSelectBtn.
    /// </summary>
    private Dictionary<PANEL_TYPE, GameObject> dGoSelecterBtn;

    private BuffShopList buffShop;
    private CashShopList cashShop;
    private PvPShopList pvpShop;
    private RaidShopList raidShop;
    private CharShopList charShop;
    private CharWeaponShopList charWeaponShop;

    /// <summary>
    /// Character index from the second Init argument; a nonzero value makes the weapon tab open
    /// that character's weapon view instead of the general weapon shop, and InitPanelSelecter
    /// resets it to 0 after one use.
    /// </summary>
    private int startSelectCharIdx;

    /// <summary>
    /// Does nothing unless the panel is shown, and ticks only the active tab's list: the hot deal
    /// countdown on the weapon tab, the sold-out state on the cash tab and the buff list on the
    /// buff tab.
    /// </summary>
    public void Update()
    {
        if ( panelState != PANEL_STATE.SHOW )
            return ;

        if ( charShop != null && nowPanel == PANEL_TYPE.WEAPON )
            charShop.SetHotDealTTL();

        if ( cashShop != null && nowPanel == PANEL_TYPE.CASH )
            cashShop.SoldOutInfo();

        if ( buffShop != null && nowPanel == PANEL_TYPE.BUFF )
            buffShop.Update();
    }

    override public void Init(UI_PANEL panel, params object[] data)
    {
        base.Init( panel, data );
        // buffShop doubles as a first-run flag: the lists, button map and listeners are created
        // only on the first Init, so reopening the panel reuses them and does not add the handlers
        // again.
        if ( buffShop == null )
        {
            nowPanel = PANEL_TYPE.WEAPON;
            buffShop = new BuffShopList( buffShopGrp );
            cashShop = new CashShopList( cashShopGrp );
            pvpShop = new PvPShopList( pvpShopGrp );
            raidShop = new RaidShopList( raidShopGrp );
            charShop = new CharShopList( charShopGrp );
            charWeaponShop = new CharWeaponShopList( charWeaponShopGrp );

            AlloctateSelectBtn();
            SetSelecterBtn();

            SetEventListener();

            // Shows the weapon shop as a starting state; SetData at the end of Init then switches
            // to whatever nowPanel holds.
            ShowWeaponShop();
        }

        // data[0] is unboxed to PANEL_TYPE and data[1] to int, so data[1] has to be a boxed int.
        // For example, data {PANEL_TYPE.WEAPON, 3} opens the weapon tab on character 3's weapon
        // view. Without data, nowPanel and startSelectCharIdx keep their previous values.
        if ( data != null && data.Length > 0 )
        {
            nowPanel = (PANEL_TYPE)data[0];
            startSelectCharIdx = 0;
            if ( data.Length > 1 )
            {
                startSelectCharIdx = (int)data[1];
            }
        }

        //PVP 비활성화
        if ( Global.Data.User.PvP == null || Global.Data.User.PvP.league == 0)
        {
            selecterGrp.transform.Find( "PvPShopBtn" ).gameObject.SetActive( false );
        }
        else
        {
            selecterGrp.transform.Find( "PvPShopBtn" ).gameObject.SetActive( true );
        }

        // The raid tab needs both a nonzero Guild and a GuildUUID other than the empty string; the
        // PvP tab above likewise needs PvP data with a nonzero league.
        if ( Global.Data.User.Guild == 0L || Global.Data.User.GuildUUID == string.Empty )
        {
            selecterGrp.transform.Find( "RaidShopBtn" ).gameObject.SetActive( false );
        }
        else
        {
            selecterGrp.transform.Find( "RaidShopBtn" ).gameObject.SetActive( true );
        }

        // Stays true while the shop is open; EndPanel clears it again.
        Global.Info.IsShowIapPopUp = true;

        SetData();
    }

    private void SetData()
    {
        InitPanelSelecter( nowPanel );
    }

    /// <summary>
    /// Redraws the top currency display for diamond, PvP coin and raid point changes, then
    /// refreshes item lists only when the changed asset matters to the active tab. Example: a KARMA
    /// change on the weapon tab refreshes both weapon lists but leaves the currency label
    /// untouched.
    /// </summary>
    public override void UpdateAsset(ASSET type)
    {
        if ( type == ASSET.DIAMOND || type == ASSET.PVP_COIN || type == ASSET.RAID_POINT )
        {
            SetAsset();
        }

        if ( nowPanel == PANEL_TYPE.BUFF && type == ASSET.DIAMOND )
            buffShop.RefrashItems();

        if ( nowPanel == PANEL_TYPE.WEAPON && ( type == ASSET.DIAMOND || type == ASSET.KARMA || type == ASSET.PVP_COIN ) )
        {
            charWeaponShop.RefrashItems();
            charShop.RefrashItems();
        }
        
        if ( nowPanel == PANEL_TYPE.PVP && type == ASSET.PVP_COIN )
            pvpShop.RefrashItems();

        if ( nowPanel == PANEL_TYPE.RAID && type == ASSET.RAID_POINT )
            raidShop.RefrashItems();
    }

    /// <summary>
    /// Each Show method deactivates every other list before activating and initializing its own, so
    /// only one list is visible at a time; all of them except the character weapon view keep the
    /// tab strip visible.
    /// </summary>
    public void ShowWeaponShop()
    {
        selecterGrp.SetActive( true );
        charWeaponShop.DisActive();
        buffShop.DisActive();
        cashShop.DisActive();
        pvpShop.DisActive();
        raidShop.DisActive();

        charShop.OnActive();
        charShop.Init();
    }

    private void ShowBuffShop()
    {
        selecterGrp.SetActive( true );
        buffShop.OnActive();
        charWeaponShop.DisActive();
        cashShop.DisActive();
        pvpShop.DisActive();
        raidShop.DisActive();
        charShop.DisActive();

        buffShop.Init();
    }

    private void ShowCashShop()
    {
        selecterGrp.SetActive( true );
        cashShop.OnActive();
        buffShop.DisActive();
        charWeaponShop.DisActive();
        pvpShop.DisActive();
        raidShop.DisActive();
        charShop.DisActive();

        cashShop.Init();
    }

    private void ShowPvPShop()
    {
        selecterGrp.SetActive( true );
        charWeaponShop.DisActive();
        buffShop.DisActive();
        cashShop.DisActive();
        // The PvP and raid lists are activated through OnAction, while the other lists use
        // OnActive.
        pvpShop.OnAction();
        raidShop.DisActive();
        charShop.DisActive();

        pvpShop.Init();
    }

    private void ShowRaidShop()
    {
        selecterGrp.SetActive( true );
        buffShop.DisActive();
        cashShop.DisActive();
        pvpShop.DisActive();
        raidShop.OnAction();
        charShop.DisActive();
        charWeaponShop.DisActive();

        raidShop.Init();
    }

    /// <summary>
    /// Hides the tab strip, so the tabs cannot be used while this view is up; charIdx is forwarded
    /// to the list's Init.
    /// </summary>
    public void ShowCharWeaponShop( int charIdx )
    {
        selecterGrp.SetActive( false );
        buffShop.DisActive();
        cashShop.DisActive();
        pvpShop.DisActive();
        charShop.DisActive();
        raidShop.DisActive();
        
        charWeaponShop.OnActive();
        charWeaponShop.Init( charIdx );
    }

    /// <summary>
    /// Refreshes the weapon shop's hot deal item through charShop, whichever tab is active.
    /// </summary>
    public void RefreshHotDeal()
    {
        charShop.SetHotDealItem();
    }

    /// <summary>
    /// Finds the five tab buttons by child name; SelectBtnClick dispatches on these same names, so
    /// renaming a child in the scene breaks both the lookup and the dispatch.
    /// </summary>
    private void AlloctateSelectBtn()
    {
        dGoSelecterBtn = new Dictionary<PANEL_TYPE, GameObject>();
        dGoSelecterBtn.Add( PANEL_TYPE.WEAPON, selecterGrp.transform.Find( "WeaponBtn" ).gameObject );
        dGoSelecterBtn.Add( PANEL_TYPE.BUFF, selecterGrp.transform.Find( "BuffShopBtn" ).gameObject );
        dGoSelecterBtn.Add( PANEL_TYPE.CASH, selecterGrp.transform.Find( "CashShopBtn" ).gameObject );
        dGoSelecterBtn.Add( PANEL_TYPE.PVP, selecterGrp.transform.Find( "PvPShopBtn" ).gameObject );
        dGoSelecterBtn.Add( PANEL_TYPE.RAID, selecterGrp.transform.Find( "RaidShopBtn" ).gameObject );
    }

    private void SetSelecterBtn()
    {
        UIEventListener.Get( dGoSelecterBtn[PANEL_TYPE.WEAPON] ).onClick = this.SelectBtnClick;
        UIEventListener.Get( dGoSelecterBtn[PANEL_TYPE.BUFF] ).onClick = this.SelectBtnClick;
        UIEventListener.Get( dGoSelecterBtn[PANEL_TYPE.CASH] ).onClick = this.SelectBtnClick;
        UIEventListener.Get( dGoSelecterBtn[PANEL_TYPE.PVP] ).onClick = this.SelectBtnClick;
        UIEventListener.Get( dGoSelecterBtn[PANEL_TYPE.RAID] ).onClick = this.SelectBtnClick;
    }

    /// <summary>
    /// A single handler serves all tab buttons; it dispatches on the clicked object's name and
    /// ignores unknown names. The click sound plays only when the button carries an EFUISoundPlay
    /// component.
    /// </summary>
    private void SelectBtnClick(GameObject go)
    {
        EFUISoundPlay effectSound = go.GetComponent<EFUISoundPlay>();
        if (effectSound != null)
            effectSound.OnApply();
        
        switch( go.name )
        {
        case "WeaponBtn":
            InitPanelSelecter( PANEL_TYPE.WEAPON );
            break;

        case "BuffShopBtn":
            InitPanelSelecter( PANEL_TYPE.BUFF );
            break;

        case "CashShopBtn":
            InitPanelSelecter( PANEL_TYPE.CASH );
            break;

        case "PvPShopBtn":
            InitPanelSelecter( PANEL_TYPE.PVP );
            break;

        case "RaidShopBtn":
            InitPanelSelecter( PANEL_TYPE.RAID );
            break;
        }
    }

    /// <summary>
    /// nowPanel is set before SetAsset because SetAsset picks the currency to show from it.
    /// </summary>
    private void InitPanelSelecter(PANEL_TYPE type)
    {
        nowPanel = type;
        SetAsset();

        switch( type )
        {
        case PANEL_TYPE.WEAPON:
            SwtichSelect( PANEL_TYPE.WEAPON );
            // A pending character index opens that character's view once; for example,
            // startSelectCharIdx 2 calls ShowCharWeaponShop(2), and the reset below makes the next
            // weapon tab click show the general shop.
            if ( startSelectCharIdx == 0 )
                ShowWeaponShop();
            else
                ShowCharWeaponShop(startSelectCharIdx );

            startSelectCharIdx = 0;
            break;

        case PANEL_TYPE.BUFF:
            SwtichSelect( PANEL_TYPE.BUFF );
            ShowBuffShop();

            break;

        case PANEL_TYPE.CASH:
            SwtichSelect( PANEL_TYPE.CASH );
            ShowCashShop();

            break;

        case PANEL_TYPE.PVP:
            SwtichSelect( PANEL_TYPE.PVP );
            ShowPvPShop();

            break;

        case PANEL_TYPE.RAID:
            SwtichSelect( PANEL_TYPE.RAID );
            ShowRaidShop();

            break;
        }
    }

    /// <summary>
    /// Highlights the chosen tab's button and un-highlights all the others; a PANEL_TYPE member
    /// without a dGoSelecterBtn entry would throw KeyNotFoundException here.
    /// </summary>
    private void SwtichSelect(PANEL_TYPE type)
    {
        foreach(PANEL_TYPE pType in Enum.GetValues( typeof(PANEL_TYPE) ) )
        {
            if ( type == pType )
                AvtiveSelectBtn( dGoSelecterBtn[pType] );
            else
                InAvtiveSelectBtn( dGoSelecterBtn[pType] );
        }
    }

    /// <summary>
    /// Selected style: shows the Effect child and tints the Bg and InBg sprites; InAvtiveSelectBtn
    /// sets the unselected tint, and both expect this child layout on every tab button.
    /// </summary>
    private void AvtiveSelectBtn(GameObject go)
    {
        GameObject effect = go.transform.Find("Effect").gameObject;
        UISprite bg = go.transform.Find("BgGrp").Find("Bg").GetComponent<UISprite>();
        UISprite inBg = go.transform.Find("BgGrp").Find("InBg").GetComponent<UISprite>();
        
        effect.SetActive( true );
        bg.color = new Color32(139, 239 , 255, 255 );
        inBg.color = new Color32(93, 148 , 206, 255 );
    }

    private void InAvtiveSelectBtn(GameObject go)
    {
        GameObject effect = go.transform.Find("Effect").gameObject;
        UISprite bg = go.transform.Find("BgGrp").Find("Bg").GetComponent<UISprite>();
        UISprite inBg = go.transform.Find("BgGrp").Find("InBg").GetComponent<UISprite>();
        
        effect.SetActive( false );
        bg.color = new Color32(55, 101 , 149, 255 );
        inBg.color = new Color32(75, 129 , 186, 255 );
    }
    
    /// <summary>
    /// Hides every child of AssetGrp, then turns on exactly one. The PvP tab shows the PvP coin
    /// balance, the raid tab reuses the same PvPCoinGrp with the raid point balance and a different
    /// icon, and all other tabs show diamonds.
    /// </summary>
    public void SetAsset()
    {
        Transform moneyGrp = panelTopGrp.transform.Find("AssetGrp");
        int gCount = moneyGrp.childCount;
        for ( int i = 0; i < gCount; ++i )
        {
            Transform go = moneyGrp.GetChild( i );
            go.gameObject.SetActive( false );
        }

        switch( nowPanel )
        {
        case PANEL_TYPE.PVP:
            moneyGrp.Find("PvPCoinGrp").gameObject.SetActive( true );
            UILabel pvpLabel = moneyGrp.Find("PvPCoinGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
            UISprite pvpIcon = moneyGrp.Find("PvPCoinGrp").Find("LabelGrp").Find("Icon").GetComponent<UISprite>();
            // PvP and raid balances go through BigInteger.ToDisplay, whereas diamonds below use
            // the n0 format, which groups thousands with no decimals; for example, 12345 shows as
            // 12,345 under an en-US culture.
            pvpLabel.text = new Core.BigInt.BigInteger( Global.Data.User.Assets[ App.Enum.ASSET.PVP_COIN ].Value ).ToDisplay();
            pvpIcon.spriteName = "icon_pcoin01";
            break;
        case PANEL_TYPE.RAID:
            moneyGrp.Find("PvPCoinGrp").gameObject.SetActive( true );
            UILabel raidLabel = moneyGrp.Find("PvPCoinGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
            UISprite raidIcon = moneyGrp.Find("PvPCoinGrp").Find("LabelGrp").Find("Icon").GetComponent<UISprite>();
            raidLabel.text = new Core.BigInt.BigInteger( Global.Data.User.Assets[ App.Enum.ASSET.RAID_POINT ].Value ).ToDisplay();
            raidIcon.spriteName = "icon_Rcoin01";
            break;
        default:
            moneyGrp.Find("DiaCostGrp").gameObject.SetActive( true );
            UILabel diaLabel = moneyGrp.Find("DiaCostGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
            diaLabel.text = Global.Data.User.Assets[ ASSET.DIAMOND ].Value.ToString( "n0" );
            break;
        }
    }

    private void SetEventListener()
    {
        UIEventListener.Get( panelTopGrp.transform.Find( "Close" ).gameObject ).onClick = this.ClickCloseBtn;
        UIEventListener.Get( diaPlusBtn ).onClick = this.DiaPlusBtnClick;
    }

    /// <summary>
    /// Before the base close runs, turns the main panel's alpha panel back on if the main panel is
    /// active.
    /// </summary>
    public override void ClickCloseBtn(GameObject go)
    {
        if ( Global.Manager.UI.Panel.IsActive( UI_PANEL.MAIN_PANEL ) )
        {
            MainPanel main = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
            main.SetAlphaPanel( true );
        }

        base.ClickCloseBtn( go );
    }

    /// <summary>
    /// Jumps to the cash tab through SetData; it returns early when already on the cash tab, so the
    /// cash list is not initialized again.
    /// </summary>
    private void DiaPlusBtnClick(GameObject go)
    {
        if ( this.nowPanel == PANEL_TYPE.CASH )
            return ;

        this.nowPanel = PANEL_TYPE.CASH;

        this.SetData();
    }

    public override void EndPanel()
    {
        base.EndPanel();
        Global.Info.IsShowIapPopUp = false;
    }
    
    /// <summary>
    /// Returns the character index currently held by the character weapon list.
    /// </summary>
    public int GetCharWeaponNowCharIdx()
    {
        return charWeaponShop.GetNowCharIdx();
    }
}
