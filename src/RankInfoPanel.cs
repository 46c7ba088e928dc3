/*
 * Drives a ranking screen with five tabs (user candy, guild candy, user stage, CK and defense
 * mode), showing one content group at a time. Init resolves child nodes and wires buttons once,
 * then SetData hides every group, shows the group for nowType and starts its load; choosing an
 * entry in the pop-up list changes nowType and reruns SetData. Each tab loads asynchronously
 * behind the small connecting panel, filling a GOMyRank row for the player and a top list fetched
 * through Global.Data.Ranking, and the final callback closes that panel. Lists are drawn through
 * an EFUIWrapContent whose initialize callback binds nine pooled rows to list entries by
 * realIndex.
 */
using System;
using System.Collections.Generic;
using App.Data;
using static App.Data.Ranking;
using App.Enum;
using App.Net;
using static App.Net.RankTopList;
using App.UI;
using Core.Utils;
using Table;
using TBL;
using UnityEngine;

public class RankInfoPanel : TSBasePanel
{
	/// <summary>
	/// Ranking tabs; the value selects the content group, selector icon, pop-up marker and load
	/// routine in every switch below.
	/// </summary>
	public enum TYPE
	{
		USER_CANDY,
		GUILD_CANDY,
		USER_STAGE,
		USER_CK,
		USER_DEF_MODE
	}

	/// <summary>
	/// Active tab. It is set to USER_STAGE only on the first Init, so reopening without data keeps
	/// the last tab chosen.
	/// </summary>
	private RankInfoPanel.TYPE nowType;

	public Transform btnGrp;

	public Transform titleGrp;

	public Transform contentUserCandyGrp;

	public Transform contentGuildCandyGrp;

	public Transform contentUserStageGrp;

	public Transform contentUserCKGrp;

	public Transform contentUserDefModeGrp;

	public UILabel titleLabel;

	public UILabel rankDescLabel;

	/// <summary>
	/// Child nodes of btnGrp keyed by object name. Every key used below must exist in the prefab,
	/// or the dictionary indexer throws KeyNotFoundException.
	/// </summary>
	private Dictionary<string, UnityNode> btnGrpNodes;

	private Dictionary<string, UnityNode> titleGrpNodes;

	/// <summary>
	/// Tracks whether GORankPoplist is showing, so ClickSwapBtn can toggle it; Init and
	/// ClickSelectList both reset it to false when they hide the list.
	/// </summary>
	private bool isOpenRankSelectList;

	/// <summary>
	/// Text keys per tab, used for the pop-up button labels and for the name shown on the selector
	/// button.
	/// </summary>
	private Dictionary<RankInfoPanel.TYPE, string> typeTxt = new Dictionary<RankInfoPanel.TYPE, string>
	{
		{
			RankInfoPanel.TYPE.USER_CANDY,
			"UI_RANKING_02"
		},
		{
			RankInfoPanel.TYPE.GUILD_CANDY,
			"UI_RANKING_03"
		},
		{
			RankInfoPanel.TYPE.USER_STAGE,
			"UI_RANKING_09"
		},
		{
			RankInfoPanel.TYPE.USER_CK,
			"UI_Kindom_13"
		},
		{
			RankInfoPanel.TYPE.USER_DEF_MODE,
			"UI_DefMod_074"
		}
	};

	/// <summary>
	/// Node map for the user candy group, built on first use by SetUserCandykList; a null value
	/// means that tab has not been opened yet.
	/// </summary>
	private Dictionary<string, UnityNode> userCandyNodes;

	/// <summary>
	/// Pooled row objects for the user candy grid; a non-null list means the rows were already
	/// created and must not be created again.
	/// </summary>
	private List<GameObject> userCandyPrefab;

	private EFUIWrapContent userCandyWrap;

	/// <summary>
	/// Top list backing the user candy wrap content; UserCandyOnInitializeItem indexes into it by
	/// realIndex.
	/// </summary>
	private List<CandyUserAck.Summary> nowUserCandyList;

	private Dictionary<string, UnityNode> guildCandyNode;

	private List<GameObject> guildCandyPrefab;

	private EFUIWrapContent guildCandyWrap;

	/// <summary>
	/// Guild top list after entries with no name or no emblem were removed, so wrap indexes refer
	/// to the filtered list.
	/// </summary>
	private List<CandyGuildAck.Summary> nowGuildCandyList;

	private Dictionary<string, UnityNode> userStageNodes;

	private List<GameObject> userStagePrefab;

	private EFUIWrapContent userStageWrap;

	/// <summary>
	/// Player's stage rank from Global.Data.Ranking; 0 hides the stage GOMyRank row.
	/// </summary>
	private int userStageRank;

	private Dictionary<string, UnityNode> userCKNodes;

	private List<GameObject> userCKPrefab;

	private EFUIWrapContent userCKWrap;

	/// <summary>
	/// Starts empty rather than null, so Count is readable even before the CK list has loaded.
	/// </summary>
	private List<KingdomAck.Summary> nowUserCKList = new List<KingdomAck.Summary>();

	private Dictionary<string, UnityNode> userDefModNodes;

	private List<GameObject> userDefModPrefab;

	private EFUIWrapContent userDefModWrap;

	/// <summary>
	/// Player's defense mode entry; null hides the defense GOMyRank row.
	/// </summary>
	private MineRanking userDefModRank;

	/// <summary>
	/// Defense mode top list; it backs both the row count and the row binding for the defense wrap
	/// content.
	/// </summary>
	private List<MineRanking> prevRankingList = new List<MineRanking>();

	/// <summary>
	/// Builds node maps, button events and labels only on the first call (btnGrpNodes is null until
	/// then), so repeated opens do not stack handlers. data[0], when given, must be a
	/// RankInfoPanel.TYPE and overrides the tab. The pop-up list is always closed on open, and
	/// RankSelectMark runs after SetData so the marker matches the tab loaded.
	/// </summary>
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		if (this.btnGrpNodes == null)
		{
			this.nowType = RankInfoPanel.TYPE.USER_STAGE;
			this.btnGrpNodes = Global.Manager.UI.Util.GetAllChild(this.btnGrp);
			this.titleGrpNodes = Global.Manager.UI.Util.GetAllChild(this.titleGrp);
			this.SetEvent();
			this.SetLabel();
		}
		if (data != null && data.Length > 0)
		{
			this.nowType = (RankInfoPanel.TYPE)data[0];
		}
		this.VisibleCK();
		this.isOpenRankSelectList = false;
		this.btnGrpNodes["GORankPoplist"].GameObject.SetActive(false);
		this.SetData();
		this.RankSelectMark();
	}

	/// <summary>
	/// Hides all five content groups before showing one, so switching tabs never leaves the
	/// previous group visible. SetRankSelecter runs first, so the selector icon and name change
	/// even while the new tab is still loading. Titles and descriptions come from UIText keys; the
	/// CK tab clears the description.
	/// </summary>
	private void SetData()
	{
		this.SetRankSelecter();
		this.contentUserCandyGrp.gameObject.SetActive(false);
		this.contentGuildCandyGrp.gameObject.SetActive(false);
		this.contentUserStageGrp.gameObject.SetActive(false);
		this.contentUserCKGrp.gameObject.SetActive(false);
		this.contentUserDefModeGrp.gameObject.SetActive(false);
		switch (this.nowType)
		{
		case RankInfoPanel.TYPE.USER_CANDY:
			this.contentUserCandyGrp.gameObject.SetActive(true);
			this.SetUserCandykList();
			this.titleLabel.text = Global.Manager.UI.Util.UIText("UI_RANKING_01");
			this.rankDescLabel.text = Global.Manager.UI.Util.UIText("UI_RANKING_05");
			break;
		case RankInfoPanel.TYPE.GUILD_CANDY:
			this.contentGuildCandyGrp.gameObject.SetActive(true);
			this.SetGuildCandyList();
			this.titleLabel.text = Global.Manager.UI.Util.UIText("UI_RANKING_01");
			this.rankDescLabel.text = Global.Manager.UI.Util.UIText("UI_RANKING_05");
			break;
		case RankInfoPanel.TYPE.USER_STAGE:
			this.contentUserStageGrp.gameObject.SetActive(true);
			this.SetUserStageList();
			this.titleLabel.text = Global.Manager.UI.Util.UIText("UI_RANKING_09");
			this.rankDescLabel.text = Global.Manager.UI.Util.UIText("UI_RANKING_13");
			break;
		case RankInfoPanel.TYPE.USER_CK:
			this.contentUserCKGrp.gameObject.SetActive(true);
			this.SetUserCKList();
			this.titleLabel.text = Global.Manager.UI.Util.UIText("UI_Kindom_13");
			this.rankDescLabel.text = string.Empty;
			break;
		case RankInfoPanel.TYPE.USER_DEF_MODE:
			this.contentUserDefModeGrp.gameObject.SetActive(true);
			this.SetUserDefModList();
			this.titleLabel.text = Global.Manager.UI.Util.UIText("UI_DefMod_074");
			this.rankDescLabel.text = Global.Manager.UI.Util.UIText("UI_RANKING_13");
			break;
		}
	}

	/// <summary>
	/// Each tab button closes the pop-up list and switches through ClickSelectList; the close and
	/// selector buttons route to ClickCloseBtn and ClickSwapBtn.
	/// </summary>
	private void SetEvent()
	{
		UIEventListener.Get(this.btnGrpNodes["GOCloseBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickCloseBtn);
		UIEventListener.Get(this.btnGrpNodes["GORankSeleteBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickSwapBtn);
		UIEventListener.Get(this.btnGrpNodes["LBUserRank"].GameObject).onClick = delegate(GameObject a)
		{
			this.ClickSelectList(RankInfoPanel.TYPE.USER_CANDY);
		};
		UIEventListener.Get(this.btnGrpNodes["LBGuildRank"].GameObject).onClick = delegate(GameObject a)
		{
			this.ClickSelectList(RankInfoPanel.TYPE.GUILD_CANDY);
		};
		UIEventListener.Get(this.btnGrpNodes["LBStageRank"].GameObject).onClick = delegate(GameObject a)
		{
			this.ClickSelectList(RankInfoPanel.TYPE.USER_STAGE);
		};
		UIEventListener.Get(this.btnGrpNodes["LBCKRank"].GameObject).onClick = delegate(GameObject a)
		{
			this.ClickSelectList(RankInfoPanel.TYPE.USER_CK);
		};
		UIEventListener.Get(this.btnGrpNodes["LBDefModeRank"].GameObject).onClick = delegate(GameObject a)
		{
			this.ClickSelectList(RankInfoPanel.TYPE.USER_DEF_MODE);
		};
	}

	private void SetLabel()
	{
		this.btnGrpNodes["LBUserRank"].Label.text = Global.Manager.UI.Util.UIText(this.typeTxt[RankInfoPanel.TYPE.USER_CANDY]);
		this.btnGrpNodes["LBGuildRank"].Label.text = Global.Manager.UI.Util.UIText(this.typeTxt[RankInfoPanel.TYPE.GUILD_CANDY]);
		this.btnGrpNodes["LBStageRank"].Label.text = Global.Manager.UI.Util.UIText(this.typeTxt[RankInfoPanel.TYPE.USER_STAGE]);
		this.btnGrpNodes["LBCKRank"].Label.text = Global.Manager.UI.Util.UIText(this.typeTxt[RankInfoPanel.TYPE.USER_CK]);
		this.btnGrpNodes["LBDefModeRank"].Label.text = Global.Manager.UI.Util.UIText(this.typeTxt[RankInfoPanel.TYPE.USER_DEF_MODE]);
	}

	/// <summary>
	/// Toggles the pop-up list. Opening refreshes the selection marker and restarts the UITweener
	/// from its start, so the open animation plays every time; closing only hides the object with
	/// no tween.
	/// </summary>
	private void ClickSwapBtn(GameObject go)
	{
		UITweener poplistTween = this.btnGrpNodes["GORankPoplist"].GameObject.GetComponent<UITweener>();
		if (this.isOpenRankSelectList)
		{
			this.btnGrpNodes["GORankPoplist"].GameObject.SetActive(false);
			this.isOpenRankSelectList = false;
		}
		else
		{
			this.btnGrpNodes["GORankPoplist"].GameObject.SetActive(true);
			this.RankSelectMark();
			this.isOpenRankSelectList = true;
			poplistTween.ResetToBeginning();
			poplistTween.PlayForward();
		}
	}

	/// <summary>
	/// A CONST value of exactly 0 hides the CK tab button and swaps GOBg4 for GOBg3; any other
	/// value shows the button with GOBg4. Init calls this on every open, so a changed CONST applies
	/// the next time the panel opens.
	/// </summary>
	private void VisibleCK()
	{
		if (Singleton<Manager>.Inst.Reader.CONST["Kingdom_Ranking_View"].Value == 0f)
		{
			this.btnGrpNodes["GOBg4"].GameObject.SetActive(false);
			this.btnGrpNodes["GOBg3"].GameObject.SetActive(true);
			this.btnGrpNodes["LBCKRank"].GameObject.SetActive(false);
		}
		else
		{
			this.btnGrpNodes["GOBg3"].GameObject.SetActive(false);
			this.btnGrpNodes["GOBg4"].GameObject.SetActive(true);
			this.btnGrpNodes["LBCKRank"].GameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Closes the list before reloading, so the list is hidden while the connecting panel shows.
	/// The marker is not updated here; ClickSwapBtn refreshes it the next time the list opens.
	/// </summary>
	private void ClickSelectList(RankInfoPanel.TYPE selectType)
	{
		this.btnGrpNodes["GORankPoplist"].GameObject.SetActive(false);
		this.isOpenRankSelectList = false;
		this.nowType = selectType;
		this.ChangeRankType();
	}

	/// <summary>
	/// Marks the active tab inside the pop-up list: all five markers are hidden, then the one for
	/// nowType is shown.
	/// </summary>
	private void RankSelectMark()
	{
		this.btnGrpNodes["SPUserBGSelect"].GameObject.SetActive(false);
		this.btnGrpNodes["SPGuildBGSelect"].GameObject.SetActive(false);
		this.btnGrpNodes["SPStageBGSelect"].GameObject.SetActive(false);
		this.btnGrpNodes["SPCKBGSelect"].GameObject.SetActive(false);
		this.btnGrpNodes["SPDefModeBGSelect"].GameObject.SetActive(false);
		switch (this.nowType)
		{
		case RankInfoPanel.TYPE.USER_CANDY:
			this.btnGrpNodes["SPUserBGSelect"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.GUILD_CANDY:
			this.btnGrpNodes["SPGuildBGSelect"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.USER_STAGE:
			this.btnGrpNodes["SPStageBGSelect"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.USER_CK:
			this.btnGrpNodes["SPCKBGSelect"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.USER_DEF_MODE:
			this.btnGrpNodes["SPDefModeBGSelect"].GameObject.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Same hide-all-then-show-one pattern for the icon on the selector button, then writes the tab
	/// name from typeTxt into LBRankSelecteName.
	/// </summary>
	private void SetRankSelecter()
	{
		this.btnGrpNodes["SPGuildCandyIcon"].GameObject.SetActive(false);
		this.btnGrpNodes["SPUserCandyIcon"].GameObject.SetActive(false);
		this.btnGrpNodes["SPStageRankIcon"].GameObject.SetActive(false);
		this.btnGrpNodes["SPCKRankIcon"].GameObject.SetActive(false);
		this.btnGrpNodes["SPDefModeIcon"].GameObject.SetActive(false);
		switch (this.nowType)
		{
		case RankInfoPanel.TYPE.USER_CANDY:
			this.btnGrpNodes["SPUserCandyIcon"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.GUILD_CANDY:
			this.btnGrpNodes["SPGuildCandyIcon"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.USER_STAGE:
			this.btnGrpNodes["SPStageRankIcon"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.USER_CK:
			this.btnGrpNodes["SPCKRankIcon"].GameObject.SetActive(true);
			break;
		case RankInfoPanel.TYPE.USER_DEF_MODE:
			this.btnGrpNodes["SPDefModeIcon"].GameObject.SetActive(true);
			break;
		}
		string text = Global.Manager.UI.Util.UIText(this.typeTxt[this.nowType]);
		this.btnGrpNodes["LBRankSelecteName"].Label.text = text;
	}

	/// <summary>
	/// Public entry for switching tabs: it reruns SetData with the current nowType.
	/// </summary>
	public void ChangeRankType()
	{
		string text = this.btnGrpNodes["LBRankSelecteName"].Label.text;
		this.SetData();
	}

	/// <summary>
	/// Binds the candy group nodes and wrap callback once, then hides the grid and GOMyRank row
	/// until data arrives. RankDataGet.Req(2) fetches the player's own candy rank; its callback
	/// then asks Global.Data.Ranking for the top list, so the connecting panel shown here stays up
	/// across both steps.
	/// </summary>
	private void SetUserCandykList()
	{
		if (this.userCandyNodes == null)
		{
			this.userCandyNodes = Global.Manager.UI.Util.GetAllChild(this.contentUserCandyGrp);
			this.userCandyWrap = this.userCandyNodes["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			this.userCandyWrap.onInitializeItem = new EFUIWrapContent.OnInitializeItem(this.UserCandyOnInitializeItem);
		}
		// The content title is the UI_RANKING_08 format string with the user-candy tab name
		// inserted as argument {0}.
		this.titleGrpNodes["LBContentTitle"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_RANKING_08"), Global.Manager.UI.Util.UIText("UI_RANKING_02"));
		this.userCandyNodes["GOItemGrid"].GameObject.SetActive(false);
		this.userCandyNodes["GOMyRank"].GameObject.SetActive(false);
		RankDataGet.Req reqBase = new RankDataGet.Req(2);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL, new object[0]);
		Singleton<ApiTrans>.Inst.Push(reqBase, new OnNetRecv(this.OnRankUserCandyListInfo));
	}

	/// <summary>
	/// On any result other than "success" it shows a popup with the result text and closes the
	/// connecting panel; the top-list request is not started then. On success it fills the player's
	/// own row first, then requests the top list.
	/// </summary>
	private void OnRankUserCandyListInfo(string result, string reply, ReqBase reqBase)
	{
		if (result != "success")
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(result)
			});
			Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL).GetComponent<SubBasePanel>().EndPanel();
			return;
		}
		RankDataGet.CandyAck candyAck = NJson.Decode<RankDataGet.CandyAck>(reply);
		this.SetMyUserCandykData(candyAck);
		Global.Data.Ranking.GetCandyUserTop(new App.Data.Ranking.OnRecv(this.OnRankUserCandyList));
	}

	/// <summary>
	/// Ends the user candy load: closes the connecting panel, shows the grid, stores the ranker
	/// list and hands its count to the wrap content.
	/// </summary>
	private void OnRankUserCandyList(Exception ex, object ack)
	{
		if (ex != null)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(ex.Message)
			});
			Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL).GetComponent<SubBasePanel>().EndPanel();
			return;
		}
		// The connecting panel is closed on both the error path and the success path.
		GameObject connectingPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		SubBasePanel connectingPanel = connectingPanelObject.GetComponent<SubBasePanel>();
		connectingPanel.EndPanel();
		this.userCandyNodes["GOItemGrid"].GameObject.SetActive(true);
		CandyUserAck candyUserAck = (CandyUserAck)ack;
		this.nowUserCandyList = candyUserAck.ranker;
		this.SetUserCandyInfoList();
		this.UserCandyList();
	}

	/// <summary>
	/// Creates the nine pooled user candy rows on the first load only. Later loads reuse them, and
	/// the wrap content rebinds them through UserCandyOnInitializeItem.
	/// </summary>
	private void SetUserCandyInfoList()
	{
		if (this.userCandyPrefab == null)
		{
			this.userCandyPrefab = new List<GameObject>();
			for (int i = 0; i < 9; i++)
			{
				if (this.userCandyPrefab.Count > i)
				{
					this.UserCandyAllcateIcon(this.nowUserCandyList[i]);
				}
				else
				{
					this.UserCandyAllcateIcon(null);
				}
			}
		}
	}

	/// <summary>
	/// Gives the wrap content the entry count, then resets clipping and re-sorts, so rows rebind
	/// from the top of the new list.
	/// </summary>
	private void UserCandyList()
	{
		this.userCandyWrap.SetMinMaxIndex(this.nowUserCandyList.Count);
		this.userCandyWrap.ResetClipping();
		this.userCandyWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Loads one row prefab and parents it under GOItemGrid. A null item leaves the row hidden
	/// until the wrap callback fills it. Each row is added to userCandyPrefab.
	/// </summary>
	private void UserCandyAllcateIcon(CandyUserAck.Summary item)
	{
		GameObject row = Global.Manager.Resource.LoadUiResource("UI/Rank/UserCandyRankItem", true);
		Global.Manager.UI.Util.SetChild(this.userCandyNodes["GOItemGrid"].GameObject, row, -1);
		if (item != null)
		{
			UserCandyRankItem rankItem = row.GetComponent<UserCandyRankItem>();
			rankItem.Init(item);
			row.SetActive(true);
		}
		else
		{
			row.SetActive(false);
		}
		this.userCandyPrefab.Add(row);
	}

	/// <summary>
	/// Binds one pooled row to list entry |realIndex|; an index at or past the end hides the row.
	/// The row is renamed after the player's nick.
	/// </summary>
	private void UserCandyOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (this.nowUserCandyList.Count > Math.Abs(realIndex))
		{
			// Math.Abs turns a negative realIndex into a non-negative list index.
			CandyUserAck.Summary item = this.nowUserCandyList[Math.Abs(realIndex)];
			UserCandyRankItem rankItem = go.GetComponent<UserCandyRankItem>();
			rankItem.Init(item);
			go.name = item.nick.ToString();
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Fills the player's own candy row. A null candy map hides the row. Without a guild the name
	/// shows "-" and the flag is hidden. Rank 0 shows "-", a missing candy key shows "0", and the
	/// medal sprite appears only when GetStageRankMedalIconName returns a non-empty name for the
	/// stored stage rank.
	/// </summary>
	private void SetMyUserCandykData(RankDataGet.CandyAck ack)
	{
		if (ack.candy == null)
		{
			this.userCandyNodes["GOMyRank"].GameObject.SetActive(false);
			return;
		}
		this.userCandyNodes["GOMyRank"].GameObject.SetActive(true);
		if (Global.Data.Guild.Data != null)
		{
			global::App.Net.Guild data = Global.Data.Guild.Data;
			GuildIcon guildIcon = Singleton<Manager>.Inst.Reader.GuildIcon;
			this.userCandyNodes["GOFlagGrp"].GameObject.SetActive(true);
			this.userCandyNodes["LBGuildName"].Label.text = Global.Data.Guild.Data.name;
			// Emblem bg, color and mark are used directly as GuildIcon keys here, with no lower
			// bound applied as in SetMyGuidCandyData.
			this.userCandyNodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.bg].BGColor);
			this.userCandyNodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.color].IconColor);
			this.userCandyNodes["GOMark"].Sprite.spriteName = guildIcon[data.emblem.mark].Icon;
		}
		else
		{
			this.userCandyNodes["LBGuildName"].Label.text = "-";
			this.userCandyNodes["GOFlagGrp"].GameObject.SetActive(false);
		}
		this.userCandyNodes["LBRanking"].Label.text = ((ack.ranking != 0) ? ack.ranking.ToString() : "-");
		this.userCandyNodes["LBCandy1"].Label.text = ((!ack.candy.ContainsKey(7030L)) ? "0" : ack.candy[7030L].ToString());
		this.userCandyNodes["LBCandy2"].Label.text = ((!ack.candy.ContainsKey(7020L)) ? "0" : ack.candy[7020L].ToString());
		this.userCandyNodes["LBName"].Label.text = Global.Data.User.Nick;
		this.userCandyNodes["LBLevel"].Label.text = Global.Data.User.PartyLv.ToString();
		this.userCandyNodes["SPMedal"].Sprite.gameObject.SetActive(false);
		string stageRankMedalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(Global.Data.Ranking.GetMyStageRank());
		if (!string.IsNullOrEmpty(stageRankMedalIconName))
		{
			this.userCandyNodes["SPMedal"].Sprite.gameObject.SetActive(true);
			this.userCandyNodes["SPMedal"].Sprite.spriteName = stageRankMedalIconName;
		}
	}

	/// <summary>
	/// Guild counterpart of SetUserCandykList: RankDataGet.Req(3) fetches the guild's own candy
	/// rank, then the guild top list follows.
	/// </summary>
	private void SetGuildCandyList()
	{
		if (this.guildCandyNode == null)
		{
			this.guildCandyNode = Global.Manager.UI.Util.GetAllChild(this.contentGuildCandyGrp);
			this.guildCandyWrap = this.guildCandyNode["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			this.guildCandyWrap.onInitializeItem = new EFUIWrapContent.OnInitializeItem(this.GuildCandyOnInitializeItem);
		}
		this.titleGrpNodes["LBContentTitle"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_RANKING_08"), Global.Manager.UI.Util.UIText("UI_RANKING_03"));
		this.guildCandyNode["GOItemGrid"].GameObject.SetActive(false);
		this.guildCandyNode["GOMyRank"].GameObject.SetActive(false);
		RankDataGet.Req reqBase = new RankDataGet.Req(3);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL, new object[0]);
		Singleton<ApiTrans>.Inst.Push(reqBase, new OnNetRecv(this.OnReqkGuildCandyListInfo));
	}

	/// <summary>
	/// A failed result shows the error popup, closes the connecting panel and skips the top-list
	/// request; success fills the guild's own row before requesting GetCandyGuildTop.
	/// </summary>
	private void OnReqkGuildCandyListInfo(string result, string reply, ReqBase reqBase)
	{
		if (result != "success")
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(result)
			});
			Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL).GetComponent<SubBasePanel>().EndPanel();
			return;
		}
		RankDataGet.CandyAck candyAck = NJson.Decode<RankDataGet.CandyAck>(reply);
		this.SetMyGuidCandyData(candyAck);
		Global.Data.Ranking.GetCandyGuildTop(new App.Data.Ranking.OnRecv(this.OnReqGuildCandyList));
	}

	/// <summary>
	/// Unlike the user candy callback, this closes the connecting panel before checking the error,
	/// so both paths share one close.
	/// </summary>
	private void OnReqGuildCandyList(Exception ex, object ack)
	{
		GameObject connectingPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		SubBasePanel connectingPanel = connectingPanelObject.GetComponent<SubBasePanel>();
		connectingPanel.EndPanel();
		if (ex != null)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(ex.Message)
			});
			return;
		}
		this.guildCandyNode["GOItemGrid"].GameObject.SetActive(true);
		CandyGuildAck candyGuildAck = (CandyGuildAck)ack;
		if (candyGuildAck != null && candyGuildAck.ranker != null)
		{
			// Drops entries with an empty guild name or a null emblem before display.
			// GuildCandyOnInitializeItem uses guildName for the row name, and the filtered count
			// becomes the wrap size.
			candyGuildAck.ranker.RemoveAll((CandyGuildAck.Summary rank) => string.IsNullOrEmpty(rank.guildName) || rank.guildEmblem == null);
		}
		// A null ack or null ranker list becomes an empty list, so the wrap gets zero rows and no
		// row is bound.
		this.nowGuildCandyList = (candyGuildAck != null && candyGuildAck.ranker != null) ? candyGuildAck.ranker : new List<CandyGuildAck.Summary>();
		this.SetGuildCandyInfoList();
		this.GuildCandySortList();
	}

	/// <summary>
	/// Creates the nine pooled guild rows on the first load only; later loads reuse them.
	/// </summary>
	private void SetGuildCandyInfoList()
	{
		if (this.guildCandyPrefab == null)
		{
			this.guildCandyPrefab = new List<GameObject>();
			for (int i = 0; i < 9; i++)
			{
				if (this.guildCandyPrefab.Count > i)
				{
					this.GuildCandyAllcateIcon(this.nowGuildCandyList[i]);
				}
				else
				{
					this.GuildCandyAllcateIcon(null);
				}
			}
		}
	}

	private void GuildCandySortList()
	{
		this.guildCandyWrap.SetMinMaxIndex(this.nowGuildCandyList.Count);
		this.guildCandyWrap.ResetClipping();
		this.guildCandyWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Like UserCandyAllcateIcon, but when the prefab has a UIEventTrigger it also adds a click
	/// delegate that calls CallDetailInfo, by name, on the row's GuildCandyRankItem.
	/// </summary>
	private void GuildCandyAllcateIcon(CandyGuildAck.Summary item)
	{
		GameObject row = Global.Manager.Resource.LoadUiResource("UI/Rank/GuildCandyRankItem", true);
		Global.Manager.UI.Util.SetChild(this.guildCandyNode["GOItemGrid"].GameObject, row, -1);
		UIEventTrigger trigger = row.GetComponent<UIEventTrigger>();
		if (item != null)
		{
			GuildCandyRankItem rankItem = row.GetComponent<GuildCandyRankItem>();
			rankItem.Init(item);
			row.SetActive(true);
		}
		else
		{
			row.SetActive(false);
		}
		if (trigger != null)
		{
			EventDelegate eventDelegate = new EventDelegate();
			eventDelegate.Set(row.GetComponent<GuildCandyRankItem>(), "CallDetailInfo");
			trigger.onClick.Add(eventDelegate);
		}
		this.guildCandyPrefab.Add(row);
	}

	/// <summary>
	/// Binds one guild row to entry |realIndex| and renames it after the guild name; an index past
	/// the end hides the row.
	/// </summary>
	private void GuildCandyOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (this.nowGuildCandyList.Count > Math.Abs(realIndex))
		{
			// Math.Abs maps a negative realIndex to a non-negative index.
			CandyGuildAck.Summary item = this.nowGuildCandyList[Math.Abs(realIndex)];
			GuildCandyRankItem rankItem = go.GetComponent<GuildCandyRankItem>();
			rankItem.Init(item);
			go.name = item.guildName.ToString();
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the guild row when the player has no guild or the ack has no candy map. Emblem indexes
	/// below 1 are raised to 1 before the GuildIcon lookup, e.g. bg 0 reads GuildIcon[1], while bg
	/// 3 reads GuildIcon[3].
	/// </summary>
	private void SetMyGuidCandyData(RankDataGet.CandyAck ack)
	{
		if (Global.Data.Guild.Data == null || ack.candy == null)
		{
			this.guildCandyNode["GOMyRank"].GameObject.SetActive(false);
			return;
		}
		this.guildCandyNode["GOMyRank"].GameObject.SetActive(true);
		global::App.Net.Guild data = Global.Data.Guild.Data;
		GuildIcon guildIcon = Singleton<Manager>.Inst.Reader.GuildIcon;
		int bgIndex = (data.emblem.bg >= 1) ? data.emblem.bg : 1;
		int colorIndex = (data.emblem.color >= 1) ? data.emblem.color : 1;
		int markIndex = (data.emblem.mark >= 1) ? data.emblem.mark : 1;
		this.guildCandyNode["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(Singleton<Manager>.Inst.Reader.GuildIcon[bgIndex].BGColor);
		this.guildCandyNode["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[colorIndex].IconColor);
		this.guildCandyNode["GOMark"].Sprite.spriteName = guildIcon[markIndex].Icon;
		this.guildCandyNode["LBRanking"].Label.text = ((ack.ranking != 0) ? ack.ranking.ToString() : "-");
		this.guildCandyNode["LBGuildName"].Label.text = data.name;
		// Shows member count over the Guild_Max_Member constant, e.g. 12 joins and a constant of
		// 30 display as "12/30".
		this.guildCandyNode["LBCapacity"].Label.text = data.joins.Count.ToString() + "/" + Singleton<Manager>.Inst.Reader.CONST["Guild_Max_Member"].Value;
		this.guildCandyNode["LBCandy1"].Label.text = ((!ack.candy.ContainsKey(7030L)) ? "0" : ack.candy[7030L].ToString());
		this.guildCandyNode["LBCandy2"].Label.text = ((!ack.candy.ContainsKey(7020L)) ? "0" : ack.candy[7020L].ToString());
	}

	/// <summary>
	/// The stage tab makes no RankDataGet request. A null return from GetStageTopRanker is treated
	/// as "data still loading": the connecting panel is shown and OnRankUserStageList finishes
	/// later. A non-null return builds the list at once.
	/// </summary>
	private void SetUserStageList()
	{
		if (this.userStageNodes == null)
		{
			this.userStageNodes = Global.Manager.UI.Util.GetAllChild(this.contentUserStageGrp);
			this.userStageWrap = this.userStageNodes["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			this.userStageWrap.onInitializeItem = new EFUIWrapContent.OnInitializeItem(this.UserStageOnInitializeItem);
		}
		this.titleGrpNodes["LBContentTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_RANKING_10");
		this.userStageNodes["GOItemGrid"].GameObject.SetActive(false);
		this.userStageNodes["GOMyRank"].GameObject.SetActive(false);
		if (Global.Data.Ranking.GetStageTopRanker(new App.Data.Ranking.OnRecv(this.OnRankUserStageList)) == null)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL, new object[0]);
		}
		else
		{
			this.SetUserStageRank();
		}
	}

	/// <summary>
	/// On error, shows the popup and closes the connecting panel; on success, closes it and builds
	/// the stage list from the data now held by Global.Data.Ranking.
	/// </summary>
	private void OnRankUserStageList(Exception ex, object ack)
	{
		if (ex != null)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(ex.Message)
			});
			Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL).GetComponent<SubBasePanel>().EndPanel();
			return;
		}
		GameObject connectingPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		SubBasePanel connectingPanel = connectingPanelObject.GetComponent<SubBasePanel>();
		connectingPanel.EndPanel();
		this.SetUserStageRank();
	}

	/// <summary>
	/// Shows the grid, sizes the wrap from GetStageRankCount, then reads the player's stage rank
	/// before filling the own-rank row, which depends on it.
	/// </summary>
	private void SetUserStageRank()
	{
		this.userStageNodes["GOItemGrid"].GameObject.SetActive(true);
		this.SetUserStageInfoList();
		this.UserStageList();
		this.userStageRank = Global.Data.Ranking.GetMyStageRank();
		this.SetMyUserStageData();
	}

	/// <summary>
	/// Creates the nine pooled stage rows on the first load only; their data comes later from
	/// UserStageOnInitializeItem.
	/// </summary>
	private void SetUserStageInfoList()
	{
		if (this.userStagePrefab == null)
		{
			this.userStagePrefab = new List<GameObject>();
			for (int i = 0; i < 9; i++)
			{
				if (this.userStagePrefab.Count > i)
				{
					this.UserStageAllcateIcon(Global.Data.Ranking.GetStageRankInfo(i, true));
				}
				else
				{
					this.UserStageAllcateIcon(null);
				}
			}
		}
	}

	private void UserStageList()
	{
		this.userStageWrap.SetMinMaxIndex(Global.Data.Ranking.GetStageRankCount());
		this.userStageWrap.ResetClipping();
		this.userStageWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Loads a stage row prefab under GOItemGrid; a null item leaves it hidden until the wrap
	/// callback binds it.
	/// </summary>
	private void UserStageAllcateIcon(DailyStageAck.Summary item)
	{
		GameObject row = Global.Manager.Resource.LoadUiResource("UI/Rank/UserStageRankItem", true);
		Global.Manager.UI.Util.SetChild(this.userStageNodes["GOItemGrid"].GameObject, row, -1);
		if (item != null)
		{
			UserStageRankItem rankItem = row.GetComponent<UserStageRankItem>();
			rankItem.Init(item);
			row.SetActive(true);
		}
		else
		{
			row.SetActive(false);
		}
		this.userStagePrefab.Add(row);
	}

	/// <summary>
	/// The bound entry is read through GetStageRankInfo with |realIndex| and the flag true, and the
	/// row is renamed after the entry's nick.
	/// </summary>
	private void UserStageOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (Global.Data.Ranking.GetStageRankCount() > realIndex)
		{
			DailyStageAck.Summary stageRankInfo = Global.Data.Ranking.GetStageRankInfo(Math.Abs(realIndex), true);
			UserStageRankItem rankItem = go.GetComponent<UserStageRankItem>();
			rankItem.Init(stageRankInfo);
			go.name = stageRankInfo.nick.ToString();
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Rank 0 means the player is unranked, and the row is hidden. The two value labels reuse the
	/// candy label nodes to show maxLv and dayNum of the player's own entry, read with the flag
	/// false.
	/// </summary>
	private void SetMyUserStageData()
	{
		if (this.userStageRank == 0)
		{
			this.userStageNodes["GOMyRank"].GameObject.SetActive(false);
			return;
		}
		this.userStageNodes["GOMyRank"].GameObject.SetActive(true);
		if (Global.Data.Guild.Data != null)
		{
			global::App.Net.Guild data = Global.Data.Guild.Data;
			GuildIcon guildIcon = Singleton<Manager>.Inst.Reader.GuildIcon;
			this.userStageNodes["GOFlagGrp"].GameObject.SetActive(true);
			this.userStageNodes["LBGuildName"].Label.text = Global.Data.Guild.Data.name;
			this.userStageNodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.bg].BGColor);
			this.userStageNodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.color].IconColor);
			this.userStageNodes["GOMark"].Sprite.spriteName = guildIcon[data.emblem.mark].Icon;
		}
		else
		{
			this.userStageNodes["LBGuildName"].Label.text = "-";
			this.userStageNodes["GOFlagGrp"].GameObject.SetActive(false);
		}
		this.userStageNodes["LBRanking"].Label.text = this.userStageRank.ToString();
		this.userStageNodes["LBCandy1"].Label.text = Global.Data.Ranking.GetStageRankInfo(this.userStageRank, false).maxLv.ToString();
		this.userStageNodes["LBCandy2"].Label.text = Global.Data.Ranking.GetStageRankInfo(this.userStageRank, false).dayNum.ToString();
		this.userStageNodes["LBName"].Label.text = Global.Data.User.Nick;
		this.userStageNodes["LBLevel"].Label.text = Global.Data.User.PartyLv.ToString();
		this.userStageNodes["SPMedal"].Sprite.gameObject.SetActive(false);
		string stageRankMedalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(this.userStageRank);
		if (!string.IsNullOrEmpty(stageRankMedalIconName))
		{
			this.userStageNodes["SPMedal"].Sprite.gameObject.SetActive(true);
			this.userStageNodes["SPMedal"].Sprite.spriteName = stageRankMedalIconName;
		}
	}

	/// <summary>
	/// CK counterpart of the candy tabs: RankDataGet.Req(5) fetches the player's own CK rank, then
	/// GetKingdomTop loads the top list.
	/// </summary>
	private void SetUserCKList()
	{
		if (this.userCKNodes == null)
		{
			this.userCKNodes = Global.Manager.UI.Util.GetAllChild(this.contentUserCKGrp);
			this.userCKWrap = this.userCKNodes["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			this.userCKWrap.onInitializeItem = new EFUIWrapContent.OnInitializeItem(this.UserCKOnInitializeItem);
		}
		this.titleGrpNodes["LBContentTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Kindom_13");
		this.userCKNodes["GOItemGrid"].GameObject.SetActive(false);
		this.userCKNodes["GOMyRank"].GameObject.SetActive(false);
		RankDataGet.Req reqBase = new RankDataGet.Req(5);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL, new object[0]);
		Singleton<ApiTrans>.Inst.Push(reqBase, new OnNetRecv(this.OnReqUserCKListInfo));
	}

	/// <summary>
	/// Failure shows the popup and closes the connecting panel; success decodes a KingdomAck, fills
	/// the player's row, then requests the top list.
	/// </summary>
	private void OnReqUserCKListInfo(string result, string reply, ReqBase reqBase)
	{
		if (result != "success")
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(result)
			});
			GameObject connectingPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
			SubBasePanel connectingPanel = connectingPanelObject.GetComponent<SubBasePanel>();
			connectingPanel.EndPanel();
			return;
		}
		RankDataGet.KingdomAck kingdomAck = NJson.Decode<RankDataGet.KingdomAck>(reply);
		this.SetMyUserCKData(kingdomAck);
		Global.Data.Ranking.GetKingdomTop(new App.Data.Ranking.OnRecv(this.OnRankUserCKList));
	}

	/// <summary>
	/// Replaces null nicks with empty strings before binding, because UserCKOnInitializeItem calls
	/// item.nick.ToString() to name each row and would throw on null.
	/// </summary>
	private void OnRankUserCKList(Exception ex, object ack)
	{
		if (ex != null)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(ex.Message)
			});
			GameObject errorConnectingPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
			SubBasePanel errorConnectingPanel = errorConnectingPanelObject.GetComponent<SubBasePanel>();
			errorConnectingPanel.EndPanel();
			return;
		}
		GameObject connectingPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		SubBasePanel connectingPanel = connectingPanelObject.GetComponent<SubBasePanel>();
		connectingPanel.EndPanel();
		this.userCKNodes["GOItemGrid"].GameObject.SetActive(true);
		KingdomAck kingdomAck = (KingdomAck)ack;
		this.nowUserCKList = kingdomAck.ranker;
		for (int i = 0; i < this.nowUserCKList.Count; i++)
		{
			if (this.nowUserCKList[i].nick == null)
			{
				this.nowUserCKList[i].nick = string.Empty;
			}
		}
		this.SetUserCKInfoList();
		this.UserCKList();
	}

	/// <summary>
	/// Creates the nine pooled CK rows on the first load only; later loads reuse them.
	/// </summary>
	private void SetUserCKInfoList()
	{
		if (this.userCKPrefab == null)
		{
			this.userCKPrefab = new List<GameObject>();
			for (int i = 0; i < 9; i++)
			{
				if (this.userCKPrefab.Count > i)
				{
					this.UserCKAllcateIcon(this.nowUserCKList[i]);
				}
				else
				{
					this.UserCKAllcateIcon(null);
				}
			}
		}
	}

	/// <summary>
	/// Sizes the CK wrap to the loaded ranker count and re-sorts it from the start.
	/// </summary>
	private void UserCKList()
	{
		this.userCKWrap.SetMinMaxIndex(this.nowUserCKList.Count);
		this.userCKWrap.ResetClipping();
		this.userCKWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Loads a CK row prefab under GOItemGrid; a null item leaves it hidden until the wrap callback
	/// binds it.
	/// </summary>
	private void UserCKAllcateIcon(KingdomAck.Summary item)
	{
		GameObject row = Global.Manager.Resource.LoadUiResource("UI/Rank/UserCKRankItem", true);
		Global.Manager.UI.Util.SetChild(this.userCKNodes["GOItemGrid"].GameObject, row, -1);
		if (item != null)
		{
			UserCKRankItem rankItem = row.GetComponent<UserCKRankItem>();
			rankItem.Init(item);
			row.SetActive(true);
		}
		else
		{
			row.SetActive(false);
		}
		this.userCKPrefab.Add(row);
	}

	/// <summary>
	/// Binds one CK row to entry |realIndex| and renames it after the nick, which OnRankUserCKList
	/// has already made non-null.
	/// </summary>
	private void UserCKOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (this.nowUserCKList.Count > Math.Abs(realIndex))
		{
			// Math.Abs maps a negative realIndex to a non-negative index.
			KingdomAck.Summary item = this.nowUserCKList[Math.Abs(realIndex)];
			UserCKRankItem rankItem = go.GetComponent<UserCKRankItem>();
			rankItem.Init(item);
			go.name = item.nick.ToString();
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Rank 0 hides the CK row. The medal uses userStageRank, the value stored by the stage tab,
	/// not a CK value.
	/// </summary>
	private void SetMyUserCKData(RankDataGet.KingdomAck ack)
	{
		if (ack.ranking == 0)
		{
			this.userCKNodes["GOMyRank"].GameObject.SetActive(false);
			return;
		}
		this.userCKNodes["GOMyRank"].GameObject.SetActive(true);
		if (Global.Data.Guild.Data != null)
		{
			global::App.Net.Guild data = Global.Data.Guild.Data;
			GuildIcon guildIcon = Singleton<Manager>.Inst.Reader.GuildIcon;
			this.userCKNodes["GOFlagGrp"].GameObject.SetActive(true);
			this.userCKNodes["LBGuildName"].Label.text = Global.Data.Guild.Data.name;
			this.userCKNodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.bg].BGColor);
			this.userCKNodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.color].IconColor);
			this.userCKNodes["GOMark"].Sprite.spriteName = guildIcon[data.emblem.mark].Icon;
		}
		else
		{
			this.userCKNodes["LBGuildName"].Label.text = "-";
			this.userCKNodes["GOFlagGrp"].GameObject.SetActive(false);
		}
		this.userCKNodes["LBRanking"].Label.text = ack.ranking.ToString();
		// Stages at or above Kingdom_Difficulty_Change_Stage show in the high group, renumbered
		// from 1. With the constant at 50, stage 53 shows 53 - (50 - 1) = 4 and stage 50 shows 1;
		// stage 49 stays in the normal group as 49.
		if (ack.stageNo >= (int)Singleton<Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value)
		{
			this.userCKNodes["GOHighRankGrp"].GameObject.SetActive(true);
			this.userCKNodes["GONormalRankGrp"].GameObject.SetActive(false);
			this.userCKNodes["LBHighRank"].Label.text = (ack.stageNo - ((int)Singleton<Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value - 1)).ToString();
		}
		else
		{
			this.userCKNodes["GOHighRankGrp"].GameObject.SetActive(false);
			this.userCKNodes["GONormalRankGrp"].GameObject.SetActive(true);
			this.userCKNodes["LBNormalRank"].Label.text = ack.stageNo.ToString();
		}
		this.userCKNodes["LBName"].Label.text = Global.Data.User.Nick;
		this.userCKNodes["LBLevel"].Label.text = Global.Data.User.PartyLv.ToString();
		this.userCKNodes["SPMedal"].Sprite.gameObject.SetActive(false);
		string stageRankMedalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(this.userStageRank);
		if (!string.IsNullOrEmpty(stageRankMedalIconName))
		{
			this.userCKNodes["SPMedal"].Sprite.gameObject.SetActive(true);
			this.userCKNodes["SPMedal"].Sprite.spriteName = stageRankMedalIconName;
		}
	}

	/// <summary>
	/// The defense tab loads in a chain: GetDefenseBattleTop(false) gives the top list, then
	/// MineRankingGet gives the player's previous and current entries. The connecting panel is
	/// shown and closed through the ShowSmallConnectingPanel and EndSmallConnectingPanel helpers,
	/// not through LoadPanel.
	/// </summary>
	private void SetUserDefModList()
	{
		if (this.userDefModNodes == null)
		{
			this.userDefModNodes = Global.Manager.UI.Util.GetAllChild(this.contentUserDefModeGrp);
			this.userDefModWrap = this.userDefModNodes["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			this.userDefModWrap.onInitializeItem = new EFUIWrapContent.OnInitializeItem(this.UserDefModOnInitializeItem);
		}
		this.titleGrpNodes["LBContentTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_DefMod_075");
		this.userDefModNodes["GOItemGrid"].GameObject.SetActive(false);
		this.userDefModNodes["GOMyRank"].GameObject.SetActive(false);
		Global.Manager.UI.Panel.ShowSmallConnectingPanel();
		Global.Data.Ranking.GetDefenseBattleTop(false, new App.Data.Ranking.OnRecv(this.OnGetPreviousMineRankings));
	}

	/// <summary>
	/// Stores the top list before sending MineRankingGet, so prevRankingList is set before
	/// SetUserDefModRank reads it. On error the chain stops and the connecting panel closes.
	/// </summary>
	private void OnGetPreviousMineRankings(Exception ex, object ack)
	{
		if (ex != null)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(ex.Message)
			});
			Global.Manager.UI.Panel.EndSmallConnectingPanel();
			return;
		}
		MineRankingAck mineRankingAck = (MineRankingAck)ack;
		this.prevRankingList = mineRankingAck.ranker;
		MineRankingGet.Req reqBase = new MineRankingGet.Req();
		Singleton<ApiTrans>.Inst.Push(reqBase, new OnNetRecv(this.OnReqMineRankingGet));
	}

	/// <summary>
	/// Stores the previous and current entries in Global.Data.User before SetUserDefModRank reads
	/// them back with GetDEFModeUserRank(false). The connecting panel closes only after the list is
	/// drawn.
	/// </summary>
	private void OnReqMineRankingGet(string result, string reply, ReqBase reqBase)
	{
		if (result != "success")
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
			{
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(result)
			});
			Global.Manager.UI.Panel.EndSmallConnectingPanel();
			return;
		}
		MineRankingGet.Ack ack = NJson.Decode<MineRankingGet.Ack>(reply);
		Global.Data.User.SetDEFModeUserRankInfo(ack.previous, ack.current);
		this.SetUserDefModRank();
		Global.Manager.UI.Panel.EndSmallConnectingPanel();
	}

	/// <summary>
	/// Shows the grid, sizes the wrap from prevRankingList, then reads the player's entry for the
	/// own-rank row.
	/// </summary>
	private void SetUserDefModRank()
	{
		this.userDefModNodes["GOItemGrid"].GameObject.SetActive(true);
		this.SetUserDefModInfoList();
		this.UserDefModList();
		this.userDefModRank = Global.Data.User.GetDEFModeUserRank(false);
		this.SetMyUserDefModData();
	}

	/// <summary>
	/// Creates the nine pooled defense rows on the first load only; later loads reuse them.
	/// </summary>
	private void SetUserDefModInfoList()
	{
		if (this.userDefModPrefab == null)
		{
			this.userDefModPrefab = new List<GameObject>();
			for (int i = 0; i < 9; i++)
			{
				if (this.userDefModPrefab.Count > i)
				{
					this.UserDefModAllcateIcon(this.prevRankingList[i]);
				}
				else
				{
					this.UserDefModAllcateIcon(null);
				}
			}
		}
	}

	/// <summary>
	/// Sizes the defense wrap to the top-list count and re-sorts it from the start.
	/// </summary>
	private void UserDefModList()
	{
		this.userDefModWrap.SetMinMaxIndex(this.prevRankingList.Count);
		this.userDefModWrap.ResetClipping();
		this.userDefModWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Loads a defense row prefab under GOItemGrid; a null item leaves it hidden until the wrap
	/// callback binds it.
	/// </summary>
	private void UserDefModAllcateIcon(MineRanking item)
	{
		GameObject row = Global.Manager.Resource.LoadUiResource("UI/DefenseBattle/DefenseBattleRankInfoItem", true);
		Global.Manager.UI.Util.SetChild(this.userDefModNodes["GOItemGrid"].GameObject, row, -1);
		if (item != null)
		{
			DefenseBattleRankListItem rankItem = row.GetComponent<DefenseBattleRankListItem>();
			rankItem.Init(item);
			row.SetActive(true);
		}
		else
		{
			row.SetActive(false);
		}
		this.userDefModPrefab.Add(row);
	}

	/// <summary>
	/// Binds one defense row to entry |realIndex|, using Mathf.Abs, and names it after
	/// context.nick.
	/// </summary>
	private void UserDefModOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (this.prevRankingList.Count > Mathf.Abs(realIndex))
		{
			MineRanking item = this.prevRankingList[Mathf.Abs(realIndex)];
			DefenseBattleRankListItem rankItem = go.GetComponent<DefenseBattleRankListItem>();
			rankItem.Init(item);
			go.name = item.context.nick.ToString();
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// A null entry hides the row. The candy label nodes are reused: LBCandy1 shows context.idx and
	/// LBCandy2 shows playTime formatted by ConvertSecToTimeString with argument 2.
	/// </summary>
	private void SetMyUserDefModData()
	{
		if (this.userDefModRank == null)
		{
			this.userDefModNodes["GOMyRank"].GameObject.SetActive(false);
			return;
		}
		this.userDefModNodes["GOMyRank"].GameObject.SetActive(true);
		if (Global.Data.Guild.Data != null)
		{
			global::App.Net.Guild data = Global.Data.Guild.Data;
			GuildIcon guildIcon = Singleton<Manager>.Inst.Reader.GuildIcon;
			this.userDefModNodes["GOFlagGrp"].GameObject.SetActive(true);
			this.userDefModNodes["LBGuildName"].Label.text = Global.Data.Guild.Data.name;
			this.userDefModNodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.bg].BGColor);
			this.userDefModNodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIcon[data.emblem.color].IconColor);
			this.userDefModNodes["GOMark"].Sprite.spriteName = guildIcon[data.emblem.mark].Icon;
		}
		else
		{
			this.userDefModNodes["LBGuildName"].Label.text = "-";
			this.userDefModNodes["GOFlagGrp"].GameObject.SetActive(false);
		}
		this.userDefModNodes["LBRanking"].Label.text = this.userDefModRank.ranking.ToString();
		this.userDefModNodes["LBCandy1"].Label.text = this.userDefModRank.context.idx.ToString();
		this.userDefModNodes["LBCandy2"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString(this.userDefModRank.context.playTime, 2);
		this.userDefModNodes["LBName"].Label.text = Global.Data.User.Nick;
		this.userDefModNodes["LBLevel"].Label.text = Global.Data.User.PartyLv.ToString();
	}
}
