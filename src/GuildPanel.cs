/*
 * Hosts the guild screen with three tabs (main, shop and donation), each backed by a group that is
 * built once from a UI resource and parented under the same node. Init caches the child nodes and
 * click handlers on first use, then reads the guild info reply and an optional starting main
 * sub-tab from its arguments. It then builds the groups, and SetData shows the title, asset
 * counters and current tab; a guild gold request refreshes the coin counter when it answers.
 * SetTab is the one place that switches tabs, and the title, asset bar and donation badge all read
 * nowGuildTab, so they must be refreshed after it changes.
 */
using App.Enum;
using App.Net;
using App.UI;
using Core.Utils;
using Core.BigInt;
using static Global;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildPanel : TSBasePanel
{
	#region SerializeField
	[SerializeField] private GameObject assetGuildCoinGroup;
	[SerializeField] private GameObject assetGiftPointGroup;
	[SerializeField] private UIButton btnHelpGuildCoin;
	[SerializeField] private UIButton btnHelpGiftPoint;
	[SerializeField] private UILabel labelGuildCoin;
    [SerializeField] private UILabel labelGiftPoint;
    #endregion

    #region Enum
    private enum GuildTab
	{
		None,
		GuildMain,
		GuildShop,
		GuildDonation,
    }
	#endregion

	#region Variables
	/// <summary>
	/// Child objects found by name under mainPanel; every lookup below assumes these names exist.
	/// </summary>
	private Dictionary<string, UnityNode> nodes;

	/// <summary>
	/// Only set to GuildMain on the first Init, so a reopened panel returns to the last tab used.
	/// </summary>
	private GuildTab nowGuildTab;

	/// <summary>
	/// Taken from the main group each time the main tab is selected, and null until that has
	/// happened; SetCandyCost, SetGulidTitle and RefreshGuildInfoGroup rely on it being set.
	/// </summary>
	private GuildInfoGrp guildInfoGrp;
	private GuildRankGrp guildRankGrp;
	private GuildMainGrp guildMainGrp;
	private GuildShopGrp guildShopGrp;
	private DonationGrp guildDonationGrp;

	private GuildInfoGet.Ack guildInfoAck;

	/// <summary>
	/// While true, SetData refreshes the title and assets but leaves the tab as it is; EndPanel
	/// clears it.
	/// </summary>
	public bool isGoldenBell;
	#endregion

	private GuildMainGrp.GuildMainTab initialGuildMainTab;

	#region Delegate
	public delegate void EndPanelDel();
	public event EndPanelDel OnEndPanelEvt;
	#endregion

	#region Public Method
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		// One-time setup: the node map, default tab and click handlers survive between openings of
		// the panel.
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);

			nowGuildTab = GuildTab.GuildMain;

			SetClickEvent();

			isGoldenBell = false;
		}

		// Without the guild info reply there is nothing to show, so the panel closes at once.
		if (data.Length <= 0)
		{
			EndPanel();
			return;
		}

		guildInfoAck = (GuildInfoGet.Ack)data[0];

        initialGuildMainTab = GuildMainGrp.GuildMainTab.None;
        // Optional second argument: an int used as the main group's starting sub-tab, e.g. new
        // object[] { ack, 2 } casts 2 to GuildMainTab.
        if (2 <= data.Length)
        {
            initialGuildMainTab = (GuildMainGrp.GuildMainTab)(int)data[1];
        }

        // The groups must exist before HideObject and SetData, which call into all three.
        SetGuildMainGrp();

		SetShopGrp();

		SetDonationGrp();

		HideObject();

		VisibleBGCollider(false);

		SetData();

		GetGuildGold();
	}

    public override void UpdateAsset(ASSET type)
    {
        // Only the gift point asset is handled: it redraws the counters and the shop gift list.
        if (type == ASSET.GIFT_POINT)
        {
            SetAsset();
            
            guildShopGrp.RefreshGuildShopGiftList();
        }
    }

    public void HideObject()
	{
		guildMainGrp.SetActive(false);
		guildShopGrp.SetActive(false);
		guildDonationGrp.SetActive(false);
	}

	public void SetData()
	{
		SetTitle();
		SetAsset();

		if (isGoldenBell)
			return;

		// SetTab re-runs the chosen group's Init, so SetData also reloads the tab contents.
		SetTab(nowGuildTab);
	}

	private void SetTitle()
	{
		Guild guildData = Global.Data.Guild.Data;
		nodes["LBGuildName"].Label.text = guildData.name;

		if (nowGuildTab == GuildTab.GuildMain)
		{
			nodes["LBGuildName"].Label.text = guildData.name;
		}
		else if (nowGuildTab == GuildTab.GuildShop)
		{
			nodes["LBGuildName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_198");
		}
		else if (nowGuildTab == GuildTab.GuildDonation)
		{
			nodes["LBGuildName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_169");
		}
	}

	/// <summary>
	/// mainTab 0, 1 and 2 select main, shop and donation; subTab goes to the main or shop group and
	/// is ignored for donation. Any other mainTab does nothing.
	/// </summary>
	public void MoveTab(int mainTab, int subTab)
	{
		switch (mainTab)
		{
			case 0:
				SetTab(GuildTab.GuildMain);
				guildMainGrp.MoveTab(subTab);
				break;
			case 1:
				SetTab(GuildTab.GuildShop);
				guildShopGrp.MoveTab(subTab);
				break;
			case 2:
				SetTab(GuildTab.GuildDonation);
				break;
		}
	}
	#endregion Public Method

	#region Private Method
	private void SetTab(GuildTab tab)
	{
		nowGuildTab = tab;

		// Every tab is first reset to its off look and every group hidden; then only the chosen
		// tab is turned back on below.
		nodes["GOMainTabOff"].GameObject.SetActive(true);
		nodes["GOShopTabOff"].GameObject.SetActive(true);
		nodes["GODonationTabOff"].GameObject.SetActive(true);

		guildMainGrp.SetActive(false);
		guildShopGrp.SetActive(false);
		guildDonationGrp.SetActive(false);

		SetTitle();


		switch (tab)
		{
			case GuildTab.GuildMain:
                nodes["GOMainTabOff"].GameObject.SetActive(false);
                guildMainGrp.SetActive(true);
				guildMainGrp.Init(this, guildInfoAck, initialGuildMainTab);
				guildInfoGrp = guildMainGrp.guildInfoGrp;
				guildRankGrp = guildMainGrp.guildRankGrp;
			break;

			case GuildTab.GuildShop:
				nodes["GOShopTabOff"].GameObject.SetActive(false);
				guildShopGrp.SetActive(true);
				guildShopGrp.Init(this);
			break;

			case GuildTab.GuildDonation:
				nodes["GODonationTabOff"].GameObject.SetActive(false);
				guildDonationGrp.SetActive(true);
				guildDonationGrp.Init(this);
			break;
		}

		SetDonationNotify();
	}

	private void SetGuildMainGrp()
	{
		// Loaded once and reused; the three groups share the GOGuildMainGrp parent and are shown
		// one at a time by SetTab.
		if (guildMainGrp == null)
		{
			GameObject guildMainObj = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildMainGrp", true);
			guildMainGrp = new GuildMainGrp(guildMainObj);
			guildMainObj.transform.SetParent(nodes["GOGuildMainGrp"].GameObject.transform);
			guildMainObj.transform.localPosition = Vector3.zero;
			guildMainObj.transform.localScale = Vector3.one;
		}
	}

	private void SetShopGrp()
	{
		if (guildShopGrp == null)
		{
			GameObject guildMainObj = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildShopGrp", true);
			guildShopGrp = new GuildShopGrp(guildMainObj);
			guildMainObj.transform.SetParent(nodes["GOGuildMainGrp"].GameObject.transform);
			guildMainObj.transform.localPosition = Vector3.zero;
			guildMainObj.transform.localScale = Vector3.one;
		}
	}

	private void SetDonationGrp()
	{
		if (guildDonationGrp == null)
		{
			GameObject guildDonationObj = Global.Manager.Resource.LoadUiResource("UI/Guild/DonationGrp", true);
			guildDonationGrp = new DonationGrp(guildDonationObj);
			guildDonationObj.transform.SetParent(nodes["GOGuildMainGrp"].GameObject.transform);
			guildDonationObj.transform.localPosition = Vector3.zero;
			guildDonationObj.transform.localScale = Vector3.one;
		}
	}

	public void SetAsset()
	{
		// The guild coin counter shows everywhere except on gift pages. For example, on the shop
		// tab with GiftShop selected it is hidden and the gift point counter shows instead, since
		// that counter is always set to the opposite.
		this.assetGuildCoinGroup.SetActive((this.nowGuildTab == GuildTab.GuildMain && this.guildMainGrp.NowTab != GuildMainGrp.GuildMainTab.Gift) || 
            (this.nowGuildTab == GuildTab.GuildShop && this.guildShopGrp.NowTab != GuildShopGrp.ShopTab.GiftShop) || 
            this.nowGuildTab == GuildTab.GuildDonation );
        this.assetGiftPointGroup.SetActive(!this.assetGuildCoinGroup.activeSelf );

        labelGuildCoin.text = Global.Data.Guild.GuildGold.Value.ToDisplay(true);
		labelGiftPoint.text = Global.Data.User.Assets[ASSET.GIFT_POINT].Value.ToDisplay(false);
	}
	#endregion Private Method

	#region Click Event
	private void SetClickEvent()
	{
		UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickClosePanelBtn;

		// Each tab button goes through ClickTab rather than SetTab, so that it plays its sound
		// first.
		UIEventListener.Get(nodes["GOTabMain"].GameObject).onClick = (go) => ClickTab(GuildTab.GuildMain);
		UIEventListener.Get(nodes["GOTabShop"].GameObject).onClick = (go) => ClickTab(GuildTab.GuildShop);
		UIEventListener.Get(nodes["GOTabDonation"].GameObject).onClick = (go) => ClickTab(GuildTab.GuildDonation);

		btnHelpGuildCoin.onClick.Clear();
		EventDelegate.Add(btnHelpGuildCoin.onClick, OnClickInfoPanel);

		btnHelpGiftPoint.onClick.Clear();
		EventDelegate.Add(btnHelpGiftPoint.onClick, OnClickGiftPointInfoPanel);
	}

	public void SetCandyCost()
	{
		guildInfoGrp.SetCandyCost();
	}

	public void SetGulidTitle()
	{
		guildInfoGrp.SetEditRefresh();
	}

	public void RefreshChatList()
	{
		Global.Manager.UI.Data.GuildChat.SetData();
		guildMainGrp.RefreshChatList();
	}

	public void ResetChating()
	{
		guildMainGrp.nowChatCnt = 0;
		guildMainGrp.chatWrap.ResetClipping();
	}

	private void ClickClosePanelBtn(GameObject go)
	{
		EndPanel();
	}

	public override void EndPanel()
	{
		Global.Data.Guild.Visible = false;
		isGoldenBell = false;


		// guildInfoGrp is null if the main tab was never shown.
		if (guildInfoGrp != null)
		{
			guildInfoGrp.EndPanel();
		}

		// Listeners are told before base.EndPanel closes the panel.
		if (OnEndPanelEvt != null)
			OnEndPanelEvt();

		base.EndPanel();
	}

	private void ClickTab(GuildTab tab)
	{
		GameObject sound = null;

		switch(tab)
		{
			case GuildTab.GuildMain:
				sound = nodes["GOTabMain"].GameObject;
				break;
			case GuildTab.GuildShop:
				sound = nodes["GOTabShop"].GameObject;
				break;
			case GuildTab.GuildDonation:
				sound = nodes["GOTabDonation"].GameObject;
				break;
		}

		if (sound != null)
		{
			sound.GetComponent<EFUISoundPlay>().OnApply();
		}

		// The click sound still plays on the current tab, but selecting it again skips SetTab so
		// the group is not reloaded.
		if (nowGuildTab == tab)
			return;

		SetTab(tab);
	}

	/// <summary>
	/// 길드 재료 관련 패널
	/// </summary>
	private void OnClickInfoPanel()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_GOLD_INFO_PANEL);
	}

	private void OnClickGiftPointInfoPanel()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.COMMON_HELP_PANEL, new object[] { 31 });		// 선물포인트 설명
	}
	#endregion Click Event

	#region Server
	private void GetGuildGold()
	{
		// The small connecting panel stays up until OnRecvGetGuildGold closes it.
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);

		ApiTrans.Inst.Push(new GuildGoldGet.Req(), OnRecvGetGuildGold);
	}

	private void OnRecvGetGuildGold(string result, string reply, ReqBase reqBase)
	{
		try
		{
			GameObject connectingPanel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
			connectingPanel.GetComponent<SubBasePanel>().EndPanel();

			
			// Any non-success result just closes the connecting panel and keeps the old gold
			// value.
			if (result != "success")
				return;


			GuildGoldGet.Ack ack = NJson.Decode<GuildGoldGet.Ack>(reply);

			// The gold is stored from its string form, then SetAsset redraws the coin label.
			Global.Data.Guild.GuildGold.SetCost(ack.golds.ToString());
			SetAsset();
		}
		catch (Exception e)
		{
			// Decode or display errors are shown in a popup with the exception text.
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText((e.ToString())) });
		}
	}
	#endregion Server

	#region UI
	public void VisibleBGCollider(bool isVisible)
	{
		nodes["GOHider"].GameObject.SetActive(isVisible);
	}

	public int GetDonationNowCharIdx()
	{
		return guildDonationGrp.nowCharIdx;
	}

	private void SetDonationNotify()
	{
		// The donation badge shows only when the user has made no donation today and the stored
		// notify date is not today's calendar day; time of day is ignored in the comparison.
		nodes["GODonationNotify"].GameObject.SetActive(false);

		int todayCount = Global.Data.User.GetTodayArmsDonationCount();
		if (todayCount > 0)
			return;

		DateTime nowDate = Global.Utils.ToLocalTime();
		DateTime needDate = Global.Manager.UI.Data.GetDonationNotifyDate();

		if (nowDate.Year == needDate.Year &&
			nowDate.Month == needDate.Month &&
			nowDate.Day == needDate.Day)
			return;

		nodes["GODonationNotify"].GameObject.SetActive(true);
	}

	public void RefreshGuildInfoGroup()
	{
		SetAsset();
		guildInfoGrp.RefreshMimicSeason();
	}
    #endregion
}
