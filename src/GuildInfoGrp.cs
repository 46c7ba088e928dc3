/*
 * Fills and refreshes the guild information tab from the shared guild and user data: emblem,
 * title, action buttons, the mimic candy season, golden bells and raid tickets. The owner
 * constructs it with the tab's root object and then calls Init, which caches child nodes by name,
 * finds the current user's join entry and runs SetData, which wires every section in order.
 * SetMimicInfo starts two named coroutines on the panel coroutine manager, a half-second season
 * timer and a ten-second candy poll, and EndPanel removes them by those same names. Server
 * callbacks write back into shared fields and the flags isUpdateSeasonTime and isCandyUpdating,
 * which keep the timer and the poll from sending overlapping requests.
 */
using System.Collections;
using System.Collections.Generic;

using System;
using DG.Tweening;
using UnityEngine;

using App.Net;
using Core.BigInt;
using Core.Utils;
using static Global;
using TBL;
using TBL.Data;

using App.Enum;
using App.Data;

public class GuildInfoGrp
{
	/// <summary>
	/// Root object of the tab; Visible toggles it and Init collects its children into nodes.
	/// </summary>
	private GameObject gameObject;

	/// <summary>
	/// Child nodes keyed by object name, filled on the first Init and reused by every setter; a
	/// name that is not present makes the dictionary indexer throw.
	/// </summary>
	private Dictionary<string, App.UI.UnityNode> nodes = null;

	private App.Net.Guild guildInfo;
	/// <summary>
	/// The current user's join entry, found in Init; SetWithdrawBtn, SetSettingBtn and
	/// SetRaidJoinCount read its grade and RaidNum, so SetData depends on Init having set it.
	/// </summary>
	private App.Net.Guild.Join item;

	private GuildPanel parentPanel;
	/// <summary>
	/// Ack passed to Init; its grade, boss map, openDate and openNum drive the raid section.
	/// </summary>
	private GuildInfoGet.Ack guildInfoGet;
	
	/// <summary>
	/// Set once the season deadline has passed and a candy refresh has been sent; while set,
	/// GetTime returns an empty string and SetMimicSeason sends no further request until
	/// OnRecvMimicCandy clears it.
	/// </summary>
	private bool isUpdateSeasonTime;
	/// <summary>
	/// True while a poll from CRUpdateCandy is waiting for its reply; only RecvMimiCandy clears it.
	/// </summary>
	private bool isCandyUpdating;
	private App.UI.UIAnimationCtrl mimicAni;
	/// <summary>
	/// Spine object created by SetMimic on its first call under GOCharacter and kept for later
	/// calls.
	/// </summary>
	private GameObject mimicSpine;

	public GuildInfoGrp( GameObject guildInfoGrpObject )
	{
		gameObject = guildInfoGrpObject;
	}

	/// <summary>
	/// Stores the panel and ack. If the guild data or the user's own join entry is missing, it
	/// closes the parent panel and stops any running mimic animation. Otherwise it builds the whole
	/// tab through SetData.
	/// </summary>
	public void Init( GuildPanel parentPanel, GuildInfoGet.Ack data )
	{
		this.parentPanel = parentPanel;
		guildInfoGet = data;

		if ( nodes == null )
		{
			nodes = Manager.UI.Util.GetAllChild( gameObject.transform );
		}
		if(Global.Data.Guild == null || Global.Data.Guild.Data == null )
		{
			parentPanel.EndPanel();
			if ( mimicAni != null ) mimicAni.OnStop();
			return;
		}
		List<App.Net.Guild.Join> joinList = Global.Data.Guild.Data.joins;
		
		// Matches on uuid against the user's GuildUUID; Find returns null when the user is not in
		// the joins list.
		item = joinList.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));

		if(item == null)
		{
			parentPanel.EndPanel();
			if ( mimicAni != null ) mimicAni.OnStop();
			return;
		}

		SetData();
	}

	public void Visible( bool isVisible )
	{
		gameObject.SetActive( isVisible );
	}

	public void EndPanel()
	{
		Manager.UI.Panel.CoroutineManager.Del( "GuildPanel_Timer" );
		Manager.UI.Panel.CoroutineManager.Del( "GuildPanel_CandyUpdate" );
	}

	#region Set UI
	/// <summary>
	/// Takes a fresh reference to the shared guild data before the setters run. SetMimicInfo
	/// registers the coroutines, so every call to SetData, including the one from OnRecvMimicCandy,
	/// adds them again under the same names.
	/// </summary>
	private void SetData()
	{
		guildInfo = Global.Data.Guild.Data;

		SetGuildEmblem();
		
		SetGuildTitle();

		SetClickEvent();

		SetWithdrawBtn();

		SetSettingBtn();

		SetMimicInfo();

		SetRaid();
	}

	/// <summary>
	/// Lighter refresh after the guild settings are edited: only the emblem and title are redrawn,
	/// and buttons, season and raid state are left as they are.
	/// </summary>
	public void SetEditRefresh()
	{
		guildInfo = Global.Data.Guild.Data;
		
		SetGuildEmblem();
		
		SetGuildTitle();
	}

	private void SetGuildEmblem()
	{
		var guildIconTable = Singleton<Table.Manager>.Inst.Reader.GuildIcon;

		// Emblem indexes below 1 are raised to 1 before the table lookup, so an unset bg of 0
		// reads row 1.
		var bgIndex = guildInfo.emblem.bg < 1 ? 1 : guildInfo.emblem.bg;
		var colorIndex = guildInfo.emblem.color < 1 ? 1 : guildInfo.emblem.color;
		var markIndex = guildInfo.emblem.mark < 1 ? 1 : guildInfo.emblem.mark;

		nodes["GOFlagBg"].Sprite.color = Manager.UI.Util.ConvertColorHex( guildIconTable[bgIndex].BGColor );
		nodes["GOMark"].Sprite.color = Manager.UI.Util.ConvertColorHex( guildIconTable[colorIndex].IconColor );
		nodes["GOMark"].Sprite.spriteName = guildIconTable[markIndex].Icon;
	}
	
	public void SetGuildTitle()
	{
		nodes["LBGuildType"].Label.text = SetGuildType( guildInfo.joinType, guildInfo.minLv );
		// Shows the member count over the table constant, e.g. 12 joins and a cap of 30 gives
		// "12/30".
		nodes["LBGuildCapacity"].Label.text = guildInfo.joins.Count + "/" + Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Max_Member"].Value;

		nodes["LBTotalMaxStage"].Label.text = guildInfo.points.ToString();
		nodes["LBGulidDesc"].Label.text = guildInfo.notice;
	}
	
	/// <summary>
	/// Builds the join-type text. PUBLIC and INVITE append their label, a slash, the level label
	/// and the minimum level. PRIVATE gives its label alone, and any other value yields an empty
	/// string.
	/// </summary>
	private string SetGuildType( int type, int limit )
	{
		string strType = string.Empty;
		
		switch( (GUILD_JOIN_TYPE)type )
		{
			case GUILD_JOIN_TYPE.PUBLIC:
				strType += Manager.UI.Util.UIText( "UI_GUILD_008" );
				strType += "/";
				strType += Manager.UI.Util.UIText( "UI_Character_004" );
				strType += limit;
				break;
			case GUILD_JOIN_TYPE.INVITE:
				strType += Manager.UI.Util.UIText( "UI_GUILD_009" );
				strType += "/";
				strType += Manager.UI.Util.UIText( "UI_Character_004" );
				strType += limit;
				break;
			case GUILD_JOIN_TYPE.PRIVATE:
				strType += Manager.UI.Util.UIText( "UI_GUILD_010" );
				break;
		}

		return strType;
	}
	
	private void SetWithdrawBtn()
	{
		List<App.Net.Guild.Join> joinList = Global.Data.Guild.Data.joins;

		// A grade 1 member cannot withdraw while other members remain: the cover is shown and the
		// button keeps no handler. A member who is alone, or of any other grade, gets the handler.
		if ( item.grade == 1 && joinList.Count > 1 )
		{
			nodes["GOWithdrawBtnCover"].GameObject.SetActive( true );
			nodes["GOWithdrawBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		}
		else
		{
			nodes["GOWithdrawBtnCover"].GameObject.SetActive( false );
			nodes["GOWithdrawBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add( nodes["GOWithdrawBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickWithdrawBtn );
		}
	}

	private void SetSettingBtn()
	{
		// Grades 3 and below get the settings handler; higher grades see the cover and a button
		// with no handler.
		if ( item.grade <= 3 )
		{
			nodes["GOSettingBtnCover"].GameObject.SetActive( false );
			nodes["GOSettingBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add( nodes["GOSettingBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickSettingBtn );
		}
		else
		{
			nodes["GOSettingBtnCover"].GameObject.SetActive( true );
			nodes["GOSettingBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		}
	}

	/// <summary>
	/// Each onClick list is cleared before the handler is added, so repeated SetData calls do not
	/// stack handlers.
	/// </summary>
	private void SetClickEvent()
	{
		nodes["GOGuildRaidBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add( nodes["GOGuildRaidBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickRaidBtn );

		nodes["GOCharacter"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add( nodes["GOCharacter"].GameObject.GetComponent<UIButton>().onClick, OnClickMimicInfoBtn );
	}

	private void OnClickWithdrawBtn()
	{
		nodes["GOWithdrawBtn"].GameObject.GetComponent<EFUISoundPlay>().OnApply();
		Global.Manager.UI.Panel.ShowPanel( UI_PANEL.GUILD_COMMON_PANEL, GuildCommonPanel.PANEL_TYPE.WITHDRAW, Global.Data.User.Guild );
	}

	private void OnClickSettingBtn()
	{
		nodes["GOSettingBtn"].GameObject.GetComponent<EFUISoundPlay>().OnApply();
		Global.Manager.UI.Panel.ShowPanel( UI_PANEL.GUILD_CREATE_PANEL, GuildCreatePanel.PANEL_TYPE.EDIT );
	}

	private void OnClickRaidBtn()
	{
		// Requests raid boss info. When the reply arrives, the guild panel is closed and the
		// result and reply are passed to the main panel taken from the panel control table.
		Singleton<ApiTrans>.Inst.Push(new RaidBossInfo.Req(), (result, reply, reqBase) =>
		{
			parentPanel.EndPanel();
			var mainPanel = (MainPanel)Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
			if (mainPanel != null)
			{
					mainPanel.LoadRaidPanel(result, reply);	
			}
		});
	}
	
	private void SetMimicInfo()
	{
		// Reset so that the first SetMimicSeason call shows countdowns and may send a refresh if
		// the deadline has already passed.
		isUpdateSeasonTime = false;
		SetMimicSeason();
		
		SetCandyCost();

		SetGoldenBellBtn();

		SetMimic();

		// Registered under fixed names that EndPanel uses to remove them.
		Manager.UI.Panel.CoroutineManager.Add( "GuildPanel_Timer", CRGuildTimer() );
		Manager.UI.Panel.CoroutineManager.Add( "GuildPanel_CandyUpdate", CRUpdateCandy() );
	}

	/// <summary>
	/// Picks the countdown label and challenge button for the current season state, then requests a
	/// candy refresh once the deadline is reached. COLLECT and CALCULATING count down to
	/// Season.next, and REWARD counts down to Season.end.
	/// </summary>
	private void SetMimicSeason()
	{
		var now = Global.Utils.ToLocalTime();

		long thief_next;
		// Stays DateTime.MinValue when the state matches no case, which makes the deadline check
		// below true.
		DateTime thief_nextTime = new DateTime();

		switch( Global.Data.Guild.GetSeasonState() )
		{
			case GUILD_SEASON_STATE.COLLECT:
				thief_next = Global.Data.Guild.Season.next;
				thief_nextTime = Global.Utils.ToLocalTime( thief_next );

				// In COLLECT, one label is used when no season challenge is running and the user's
				// Mimic equals their Guild, and the other label is used in all other cases.
				if ( GuildUtil.IsInSeasonChallenge() == false && Global.Data.User.Mimic == Global.Data.User.Guild )
				{
					nodes["LBCandyTime"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_087" ) + GetTime( now, thief_nextTime );
				}
				else
				{
					nodes["LBCandyTime"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_188" ) + GetTime( now, thief_nextTime );
				}
				SetCandyChallengeButton();
				break;
			case GUILD_SEASON_STATE.CALCULATING:
				thief_next = Global.Data.Guild.Season.next;
				thief_nextTime = Global.Utils.ToLocalTime( thief_next );

				nodes["LBCandyTime"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_088" ) + GetTime( now, thief_nextTime );
				SetCandyChallengeButton();
				break;
			case GUILD_SEASON_STATE.REWARD:
				thief_next = Global.Data.Guild.Season.end;
				thief_nextTime = Global.Utils.ToLocalTime( thief_next );

				var myJoin = Global.Data.Guild.Data.joins.Find(x => x.uuid == Global.Data.User.GuildUUID);
				var candy = myJoin != null ? myJoin.candy : null;
				// A reward is still to be claimed when it has not been taken yet, the user's own
				// join entry holds a non-empty candy map, and Mimic equals Guild. SetMimic uses
				// the same test to offer the open button.
				if ( Global.Data.Guild.IsMimicReward == false && candy != null && candy.Count > 0 && Global.Data.User.Mimic == Global.Data.User.Guild)
				{
					nodes["LBCandyTime"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_086" ) + GetTime( now, thief_nextTime );
					SetCandyChallengeButton();
				}
				else
				{
					nodes["LBCandyTime"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_086" ) + GetTime( now, thief_nextTime );
					// When there is nothing to claim and no season challenge is running, the goal
					// button is shown enabled and opens the candy challenge panel.
					if ( GuildUtil.IsInSeasonChallenge() == false && Global.Data.User.Mimic == Global.Data.User.Guild )
					{
						nodes["GOGoalBtn"].GameObject.SetActive( true );
						nodes["GOGoalDisableGrp"].GameObject.SetActive( false );
						nodes["GOGoalBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
						EventDelegate.Add( nodes["GOGoalBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickButtonCandyChallenge );
					}
					else
					{
						SetCandyChallengeButton();
					}
				}
				break;
		}

		// Once the deadline is reached, one candy refresh is requested. If it is more than two
		// seconds past, e.g. 5 seconds after it so ts is -5s, all sub panels close and the flag
		// stays clear. Otherwise the flag is set, so the half-second timer neither sends the
		// request again nor shows a countdown.
		if ( thief_nextTime <= now && isUpdateSeasonTime == false )
		{
			TimeSpan ts = thief_nextTime - now;
			Data.Guild.MimicCandy( OnRecvMimicCandy );
			if ( ts < TimeSpan.FromSeconds( -2 ) )
			{
				Manager.UI.Panel.CloseAllSubPanel();
				return;
			}
			isUpdateSeasonTime = true;
		}
	}

	/// <summary>
	/// Shows the goal button only during a season challenge and clears its click list. When the
	/// disabled group is shown, its label gets the season goal amount through the UI_GUILD_187
	/// format.
	/// </summary>
	private void SetCandyChallengeButton()
	{
		nodes["GOGoalBtn"].GameObject.SetActive( GuildUtil.IsInSeasonChallenge() );
		if ( nodes["GOGoalBtn"].GameObject.activeSelf == true )
		{
			nodes["GOGoalBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
			nodes["GOGoalDisableGrp"].GameObject.SetActive( GuildUtil.IsInSeasonChallenge() );
			if ( nodes["GOGoalDisableGrp"].GameObject.activeSelf == true )
			{
				nodes["GOGoalDisableGrp"].GameObject.transform.Find("Label").GetComponent<UILabel>().text = String.Format( Global.Manager.UI.Util.UIText( "UI_GUILD_187" ), GuildUtil.GetAmountSeasonGoal().ToString() );
			}
		}
	}

	/// <summary>
	/// Re-evaluates the season display every half second until the coroutine is removed by name.
	/// </summary>
	private IEnumerator CRGuildTimer()
	{
		while ( true )
		{
			SetMimicSeason();
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Returns " : " followed by the localized time remaining from now to next, or an empty string
	/// while a season refresh is pending.
	/// </summary>
	private string GetTime( DateTime now, DateTime next )
	{
		if ( isUpdateSeasonTime )
		{
			return string.Empty;
		}

		return " : " + Global.Manager.UI.Util.ConvertLaterTimeToLang( now, next, false );
	}

	/// <summary>
	/// Reply to the deadline refresh: clears the pending flag, redraws the mimic, clears collected
	/// candy when the new state is COLLECT, and rebuilds the whole tab through SetData.
	/// </summary>
	private void OnRecvMimicCandy( Exception error, ReqBase req )
	{
		isUpdateSeasonTime = false;
		SetMimic();
		if ( Data.Guild.GetSeasonState() == GUILD_SEASON_STATE.COLLECT )
		{
			Global.Data.Guild.MimicCandyClear();
		}
		SetData();
	}

	/// <summary>
	/// Reply to the periodic poll: redraws the candy totals and allows the next poll.
	/// </summary>
	private void RecvMimiCandy( Exception ex, ReqBase req )
	{
		SetCandyCost();
		isCandyUpdating = false;
	}

	private IEnumerator CRUpdateCandy()
	{
		while (true)
		{
			// Polls only for a user with a nonzero Guild and a non-empty GuildUUID, and only when
			// no earlier poll is still waiting.
			if (Data.User.Guild != 0 && Data.User.GuildUUID != string.Empty && isCandyUpdating == false)
			{
				isCandyUpdating = true;
				Data.Guild.MimicCandy(RecvMimiCandy);
			}
			yield return new WaitForSeconds(10.0f);
		}
	}

	/// <summary>
	/// Reads the guild candy map at keys 7010, 7020 and 7030; a null map or a missing key shows 0.
	/// Values are formatted with "n0", which groups digits, and then the user's own counts are
	/// drawn.
	/// </summary>
	public void SetCandyCost()
	{
		var mimicCandyInfo = Global.Data.Guild.Data.candy;
		int topCandy = 0;
		int healCandy = 0;
		int artifactCandy = 0;
		
		if ( mimicCandyInfo != null )
		{
			if ( mimicCandyInfo.ContainsKey( 7010 ) == true )
			{
				topCandy = mimicCandyInfo[7010];
			}
			if ( mimicCandyInfo.ContainsKey( 7020 ) == true )
			{
				healCandy = mimicCandyInfo[7020];
			}
			if ( mimicCandyInfo.ContainsKey( 7030 ) == true )
			{
				artifactCandy = mimicCandyInfo[7030];
			}
		}

		nodes["LBCandyInfo1"].Label.text = new Core.BigInt.BigInteger( topCandy ).ToString( "n0" );
		nodes["LBCandyInfo2"].Label.text = new Core.BigInt.BigInteger( healCandy ).ToString( "n0" );
		nodes["LBCandyInfo3"].Label.text = new Core.BigInt.BigInteger( artifactCandy ).ToString( "n0" );

		SetUserCandy();
	}

	public void RefreshMimicSeason()
	{
		Global.Data.Guild.Visible = true;
		SetMimicSeason();
		SetMimic();
	}

	private void SetUserCandy()
	{
		// Walks the GuildCandy table in its enumeration order and writes each count to
		// LBCandyInfoMy1, LBCandyInfoMy2 and so on, so the table rows must line up with the label
		// names.
		var iterator = Singleton<Table.Manager>.Inst.Reader.GuildCandy.GetEnumerator();
		var item = Global.Data.Guild.Data.joins.Find(x => x.uuid == Global.Data.User.GuildUUID);

		var listCount = 1;
		while ( iterator.MoveNext() )
		{
			var candyId = iterator.Current.Key;
			var candyMap = item != null ? item.candy : null;
			// The count is 0 when the user has no join entry, no candy map, or no entry for that
			// id.
			float candyCnt = candyMap != null && candyMap.ContainsKey(candyId) ? candyMap[candyId] : 0;

			// A user whose Mimic differs from Guild is always shown 0.
			if ( Data.User.Mimic != Data.User.Guild )
			{
				candyCnt = 0;
			}
			nodes["LBCandyInfoMy" + listCount++].Label.text = new Core.BigInt.BigInteger( candyCnt ).ToString( "n0" );
		}
		// Disposed explicitly because the enumerator is walked by hand, not by foreach.
		iterator.Dispose();
	}

	/// <summary>
	/// Loads the spine effect on the first call, then picks a MimicBoxAni row by season state and
	/// starts the animation.
	/// </summary>
	private void SetMimic()
	{
		if ( mimicSpine == null )
		{
			mimicSpine = Global.Manager.Resource.LoadUiResource("Effects/UI/Guild");
			mimicSpine = Manager.UI.Util.SetChild( nodes["GOCharacter"].GameObject, mimicSpine );
			mimicSpine.transform.localScale = new Vector3( 90, 90, 1 );
			mimicSpine.GetComponent<MeshRenderer>().sortingOrder = 102;

			var spine = mimicSpine.GetComponent<Spine.Unity.SkeletonAnimation>();
			var boxMimicAni = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[5];
			mimicAni = new App.UI.UIAnimationCtrl( spine, boxMimicAni.ToKeyName(), boxMimicAni.ToKeyTime() );
		}
		// Each call starts from the default position with the open button hidden and its listener
		// removed. Only the claimable REWARD branch moves the character and enables the button.
		nodes["GOCharacter"].transform.localPosition = nodes["GOMimicNotBtn"].transform.localPosition;

		nodes["GOMimicOpenBtn"].GameObject.SetActive( false );
		UIEventListener.Get( nodes["GOMimicOpenBtn"].GameObject ).onClick = null;

		switch ( Data.Guild.GetSeasonState() )
		{
			case GUILD_SEASON_STATE.COLLECT:
				if ( Data.Guild.Data.candy != null && Data.Guild.Data.candy.ContainsKey( 7030 ) )
				{
					int guildCandy = Data.Guild.Data.candy[7030];
					var CandyReward = Singleton<Table.Manager>.Inst.Reader.CandyReward[ 1 ];

					// In COLLECT, row 4 plays once the guild's 7030 candy reaches
					// CandyReward[1].Artifact, e.g. 500 against a threshold of 400. Otherwise, or
					// when there is no such entry, row 3 plays.
					if (guildCandy >= CandyReward.Artifact)
					{
						var boxMimicAni = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[ 4 ];
						mimicAni.OnChange( boxMimicAni.ToKeyName(), boxMimicAni.ToKeyTime() );
					}
					else
					{
						var boxMimicAni = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[ 3 ];
						mimicAni.OnChange( boxMimicAni.ToKeyName(), boxMimicAni.ToKeyTime() );
					}
				}
				else
				{
					var boxMimicAni = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[ 3 ];
					mimicAni.OnChange( boxMimicAni.ToKeyName(), boxMimicAni.ToKeyTime() );
				}

				nodes["GOMimicBubbleGrp"].GameObject.SetActive( true );
				nodes["LBCandyBubble"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_147" );
				break;
			case GUILD_SEASON_STATE.CALCULATING:
				var mimicBoxAni = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[ 7 ];
				mimicAni.OnChange( mimicBoxAni.ToKeyName(), mimicBoxAni.ToKeyTime() );
				nodes["GOMimicBubbleGrp"].GameObject.SetActive( true );
				nodes["LBCandyBubble"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_148" );
				break;
			case GUILD_SEASON_STATE.REWARD:
				var myJoin = Data.Guild.Data.joins.Find(x => x.uuid == Data.User.GuildUUID);
				var candy = myJoin != null ? myJoin.candy : null;
				if ( Data.Guild.IsMimicReward == false && candy != null && candy.Count > 0 && Data.User.Mimic == Data.User.Guild )
				{
					var boxMimicAni = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[ 1 ];
					mimicAni.OnChange( boxMimicAni.ToKeyName(), boxMimicAni.ToKeyTime() );
					nodes["GOCharacter"].transform.localPosition = nodes["GOMimicBtn"].transform.localPosition;
					nodes["GOMimicOpenBtn"].GameObject.SetActive( true );
					UIEventListener.Get( nodes["GOMimicOpenBtn"].GameObject ).onClick = OnClickMimicOpenBtn;
					nodes["GOMimicBubbleGrp"].GameObject.SetActive( true );
					nodes["LBCandyBubble"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_149" );
				}
				else
				{
					var boxMimicAni = Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[ 5 ];
					mimicAni.OnChange( boxMimicAni.ToKeyName(), boxMimicAni.ToKeyTime() );
					nodes["GOMimicBubbleGrp"].GameObject.SetActive( true );

					// When there is no claim, the bubble text is chosen first by whether Mimic
					// differs from Guild and then by whether a season challenge is running.
					if ( Data.User.Mimic != Data.User.Guild )
					{
						nodes["LBCandyBubble"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_197" );
					}
					else if ( GuildUtil.IsInSeasonChallenge() == false )
					{
						nodes["LBCandyBubble"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_184" );
					}
					else
					{
						nodes["LBCandyBubble"].Label.text = Manager.UI.Util.UIText( "UI_GUILD_185" );
					}
				}
				break;
		}
		mimicAni.OnStart();
	}

	/// <summary>
	/// During CALCULATING the bell icon is opaque and opens the join list. In other states it is
	/// dimmed to 0.3 alpha and only shows the description.
	/// </summary>
	private void SetGoldenBellBtn()
	{
		nodes["GODescGrp"].GameObject.SetActive( false );

		if ( Global.Data.Guild.GetSeasonState() == GUILD_SEASON_STATE.CALCULATING )
		{
			nodes["GOGoldenBell"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add( nodes["GOGoldenBell"].GameObject.GetComponent<UIButton>().onClick, OnClickGoldenbellBtn);

			nodes["SPGoldenBellIcon"].Sprite.alpha = 1.0f;
		}
		else
		{
			nodes["SPGoldenBellIcon"].Sprite.alpha = 0.3f;
			nodes["GOGoldenBell"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add( nodes["GOGoldenBell"].GameObject.GetComponent<UIButton>().onClick, OnClickGoldenbellDesc);
		}

		int maxBellCount = Singleton<Table.Manager>.Inst.Reader.Goldenbell.Count;
		int currentBellCount = Global.Data.Guild.Data.bell.Count;

		// Shows remaining bells over the table size, e.g. 5 table rows and 2 used bells gives
		// "3/5".
		nodes["LBGoldBellCnt"].Label.text = ( maxBellCount - currentBellCount ) + "/" + maxBellCount;
	}

	#endregion

	private void OnClickMimicOpenBtn( GameObject go )
	{
		Data.Guild.MimicReward( OnRevMimicReward );
	}

	/// <summary>
	/// Turns each gain into a reward for the box-open panel, updates the diamond balance when
	/// remain is present, stores the best candy record and redraws the mimic. The error is rethrown
	/// so that network errors and a failed cast end in the same popup.
	/// </summary>
	public void OnRevMimicReward( Exception error, ReqBase reqBase )
	{
		try
		{
			if ( error != null )
			{
				throw error;
			}

			GuildMimicReward.Ack ack = ( GuildMimicReward.Ack )reqBase;
			
			RewardList rewards = new RewardList();
			foreach( var gainEntry in ack.gains )
			{
				var key = gainEntry.Key;
				var gainCount = gainEntry.Value;
				RewardItem rewardItem = new RewardItem();
				// Each gain is a weapon: a reward item of type ARMS, keyed by its id converted to an int.
				rewardItem.type = (int)REWARD_TYPE.ARMS;
				rewardItem.value = Convert.ToInt32( key );
				rewardItem.count = gainCount;
				rewards.Add( rewardItem );
			}

			if ( ack.remain != null )
			{
				Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value);
			}

			Global.Data.User.BestCandyRecord = ack.bestCandyRecord;
			Global.Manager.UI.Panel.ShowPanel( UI_PANEL.BOX_OPEN_PANEL, rewards, 99999 );
			SetMimic();
		}
		catch ( Exception e )
		{
			Global.Manager.UI.Panel.ShowPanel( UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText( "UI_ETC_140" ), Global.Manager.UI.Util.UIText( e.Message ) );
		}
	}

	private void OnClickMimicInfoBtn()
	{
		// Fetches mimic join data before opening the reward info panel; on failure a popup shows
		// the localized message instead.
		Data.Guild.MimicJoins( OnRecvMimiJoins );
	}
	
	private void OnRecvMimiJoins( Exception error, ReqBase req)
	{
		try
		{
			if (error != null)
			{
				throw error;
			}

			Global.Manager.UI.Panel.ShowPanel( UI_PANEL.GUILD_REWARD_INFO_PANEL );
		}
		catch ( Exception e )
		{
			Global.Manager.UI.Panel.ShowPanel( UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText( "UI_ETC_140" ), Global.Manager.UI.Util.UIText( e.Message ) );
		}
	}
	
	private void OnClickGoldenbellBtn()
	{
		Data.Guild.MimicJoins( OnRevMimicJoins );
	}

	/// <summary>
	/// After the mimic joins are fetched, switches the guild panel found in loadedPanel with
	/// MoveTab(1, 1); failures show the same popup as the other callbacks.
	/// </summary>
	private void OnRevMimicJoins( Exception error, ReqBase req)
	{
		try
		{
			if (error != null)
			{
				throw error;
			}

			var tribePanel = Global.Manager.UI.Panel.loadedPanel[UI_PANEL.GUILD_PANEL].GetComponent<GuildPanel>();
			if (tribePanel != null)
			{
				tribePanel.MoveTab(1, 1);
			}
		}
		catch ( Exception e )
		{
			Global.Manager.UI.Panel.ShowPanel( UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText( "UI_ETC_140" ), Global.Manager.UI.Util.UIText( e.Message ) );
		}
	}

	private void OnClickGoldenbellDesc()
	{
		nodes["GODescGrp"].GameObject.SetActive( true );
		// This coroutine runs on parentPanel and not on the named coroutine manager, so EndPanel
		// does not remove it. It hides the group after three seconds.
		parentPanel.StartCoroutine( HideGoldenDesc() );
	}

	private IEnumerator HideGoldenDesc()
	{
		yield return new WaitForSeconds( 3 );
		nodes["GODescGrp"].GameObject.SetActive( false );
	}

	private void OnClickButtonCandyChallenge()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_CANDY_CHALLENGE_PANEL);
	}

	private void SetRaid()
	{
		SetRaidInfo();
		SetRaidJoinCount();
	}

	/// <summary>
	/// Returns 0 when the ack grade is 0. Otherwise sortIdx is 1 plus the number of bosses whose
	/// remaining HP is zero or less, e.g. two of three bosses down gives 3. The index is read from
	/// GuildRaid[grade][sortIdx] and stays 0 when either key is missing.
	/// </summary>
	private int GetRaidIdx()
	{
		int idx = 0;
		if ( guildInfoGet.grade == 0 ) 
		{
			idx = 0;
		}
		else
		{
			var sortIdx = 1;
			foreach ( var data in guildInfoGet.boss )
			{
				BigInteger leftHp = ( BigInteger )data.Value;
				if ( leftHp <= 0 )
				{
					sortIdx++;
				}
			}
			
			if(Singleton<Table.Manager>.Inst.GenData.GuildRaid.ContainsKey(guildInfoGet.grade) && 
				Singleton<Table.Manager>.Inst.GenData.GuildRaid[guildInfoGet.grade].ContainsKey(sortIdx))
				idx = Singleton<Table.Manager>.Inst.GenData.GuildRaid[guildInfoGet.grade][sortIdx].Index;
		}

		return idx;
	}

	private void SetRaidInfo()
	{
		int idx = GetRaidIdx();
		// An index of 0 or less shows the off group and leaves the boss icon and level as they
		// were.
		if ( idx <= 0 )
		{
			nodes["GORaidOnGrp"].GameObject.SetActive( false );
			nodes["GORaidOffGrp"].GameObject.SetActive( true );
			return;
		}

		nodes["GORaidOnGrp"].GameObject.SetActive( true );
		nodes["GORaidOffGrp"].GameObject.SetActive( false );

		var info = Singleton<Table.Manager>.Inst.Reader.Guild_Raid[idx];
		nodes["SPBossIcon"].Sprite.spriteName = info.CharacterIcon;
		nodes["LBRaidLevel"].Label.text = "Lv." + info.RaidGrade;
	}

	private void SetRaidJoinCount()
	{
		// Ticket i is shown when i is at least the used count, e.g. a Raid_Battle_Count of 3 and a
		// RaidNum of 1 hide SPRaidTicket01 and show 02 and 03.
		int raidCount = item.RaidNum;
		int battleCount = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Battle_Count"].Value;
		for( int i = 0; i < battleCount; i++ )
		{
			nodes["SPRaidTicket0" + (i+1)].GameObject.SetActive(i >= raidCount);
		}

		int openCount = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Open_Count"].Value;
		int openRaidCount = 0;
		if ( this.guildInfoGet != null )
		{
			DateTime now = Global.Utils.ToLocalTime();
			var thief_openDate = Global.Utils.ToLocalTime( this.guildInfoGet.openDate );
			// openNum counts only when openDate falls on the same local calendar day as now; on
			// any other day all open tickets are shown.
			if ( now.Year == thief_openDate.Year && now.Month == thief_openDate.Month && now.Day == thief_openDate.Day )
			{
				openRaidCount = this.guildInfoGet.openNum;
			}
			else
			{
				openRaidCount = 0;
			}
		}
		for( int i = 0; i < openCount; i++ )
		{
			nodes["SPOpenTicket0" + (i+1)].GameObject.SetActive(i >= openRaidCount);
		}
	}
}
