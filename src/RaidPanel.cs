/*
 * Drives the guild raid screen: it picks one row of the guild raid table from the server's boss
 * reply passed to Init, then fills the boss, reward, timer and button widgets from that row and
 * the reply. Init resolves nowRaidIdx, SetData loads the table row and this user's guild entry and
 * starts a half-second coroutine, and SetRaidInfo repaints the left side, the right side and the
 * buttons. The coroutine keeps the timer, the alerts and the end button current. Button handlers
 * either step through grades and levels of the table locally or send open, cancel and begin
 * requests, store the reply in raidBossInfo and repaint. raidBossInfo, raidTableInfo, nowRaidIdx
 * and myGuildInfo are shared by the paint methods, so SetData must run before any of them.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.BigInt;
using Core.Utils;
using UnityEngine;
using App.Enum;
using static Global;
using App.UI;
using System;
using System.Linq;
using App.Net;
using TBL.Data;

public class RaidPanel : TSBasePanel
{
	/// <summary>
	/// Maps each child object name to its widget wrapper. It is filled on the first Init only, and
	/// being non-null is what makes later Init calls skip label, click and close-callback setup.
	/// </summary>
	private Dictionary<string, App.UI.UnityNode>	nodesGrp;
	/// <summary>
	/// Server reply for the guild's raid. It is null when Init got no data, which hides the open,
	/// practice, party and battle buttons. Open and begin replies update it, and a cancel reply
	/// replaces it.
	/// </summary>
	private RaidBossInfo.Ack						raidBossInfo = null;
	/// <summary>
	/// Index of the guild raid table row on screen. It is also the key into the user's RaidJoins
	/// party map and is passed to the party and practice panels.
	/// </summary>
	private int										nowRaidIdx = -1;
	/// <summary>
	/// Table row read by every paint method. The grade, level and open handlers keep it in step
	/// with nowRaidIdx.
	/// </summary>
	private CGuild_Raid								raidTableInfo = default(CGuild_Raid);
	/// <summary>
	/// This user's membership entry in the guild. Its grade gates opening and cancelling, and its
	/// RaidNum is compared with the battle limit. It is looked up again whenever SetData runs or an
	/// open succeeds.
	/// </summary>
	private Guild.Join								myGuildInfo = null;

	public GameObject		leftAnchorPivotObject;
	/// <summary>
	/// Event end time, written only when SetEventIcon finds an active raid event.
	/// </summary>
	private long			eventEndTime = 0;
	/// <summary>
	/// Selects which of the three boss speech lines the next character click shows. It wraps back
	/// to 0 after 2.
	/// </summary>
	private int				charBubbleOrder = 0;
	public	float			showTime = 3.0f;
	/// <summary>
	/// Seconds left before the speech bubble starts hiding. Update counts it down, and a value of 0
	/// or less means no countdown is running.
	/// </summary>
	private float			showDeltaTime = 0;
	/// <summary>
	/// Tweener of the bubble group, fetched on the first character click and reused after that.
	/// </summary>
	private UITweener		tweenBubble = null;
	
	public override void	Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		// Setup that must happen once per panel instance. Later Init calls reuse the same nodes
		// and handlers and only refresh the data below.
		if (nodesGrp == null)
		{
			nodesGrp = Global.Manager.UI.Util.GetAllChild(transform);

			SetLabel();
			SetClickEvent();
			this.charBubbleOrder = 0;

			// When the panel's finish event fires, the timer coroutine is stopped and the panel
			// hidden. The callback then clears the list it lives in so it runs only once.
			onFinshed.Add(new EventDelegate(() =>
			{
				Global.Manager.UI.Panel.CoroutineManager.Del("RaidPanel_Timer");

				this.gameObject.SetActive(false);
				this.onFinshed.Clear();
			}));
		}

		if(data != null)
		{
			// data[0] is expected to be a RaidBossInfo.Ack. Any other type makes this cast throw.
			this.raidBossInfo = (RaidBossInfo.Ack)data[0];
			if (this.raidBossInfo.raid == null)
			{
				// Example: with maxLv 4 and a grade 5 in the table, level 1 of grade 5 is shown.
				// If grade 5 is missing, level 1 of grade 4 is shown instead.
				if (Singleton<Table.Manager>.Inst.GenData.GuildRaid.ContainsKey(this.raidBossInfo.maxLv + 1)) //처음 여는 레이드는 maxLv + 1로.
				{
					this.nowRaidIdx = Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidBossInfo.maxLv+1][1].Index;
				}
				else
				{
					this.nowRaidIdx = Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidBossInfo.maxLv][1].Index;
				}
			}
			else
			{
				// Starts at 1 and adds one per boss whose remaining HP is 0 or less, giving the
				// level of the next boss to fight. Example: HP values "0", "0", "500" give 3.
				int killBossCnt = 1;
				if (this.raidBossInfo.raid.boss != null)
				{
					foreach (KeyValuePair<string, string> statePair in this.raidBossInfo.raid.boss)
					{
						// Each boss entry's value is an HP number sent as a string and converted
						// to BigInteger.
						BigInteger		enableHp = (BigInteger)statePair.Value;
						if(enableHp <= 0)
						{
							killBossCnt++;
						}
					}
				}

				//오픈된 보스
				if(this.raidBossInfo.raid.state == 1)
				{
					//KILL_COUNT로 이번 보스 찾으면됨.
					if(Singleton<Table.Manager>.Inst.GenData.GuildRaid.ContainsKey(this.raidBossInfo.raid.grade)
						&& Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidBossInfo.raid.grade].ContainsKey(killBossCnt))
					{
						// If the grade or that level is missing from the table, nowRaidIdx keeps
						// the value it had before this call.
						this.nowRaidIdx = Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidBossInfo.raid.grade][killBossCnt].Index;
					}
				}
				else if(this.raidBossInfo.raid.state == 3)
				{
					//레이드 끝나면 무조건 1
					if(Singleton<Table.Manager>.Inst.GenData.GuildRaid.ContainsKey(this.raidBossInfo.raid.grade))
					{
						// Only the grade's presence is checked here, and the level-1 entry is then
						// read directly.
						this.nowRaidIdx = Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidBossInfo.raid.grade][1].Index;
                    }
				}
                //딱히 오픈된 레이드가 없으면
				else
				{
					// Table row 1 is the fallback when the raid is in any state other than 1 or 3.
					this.nowRaidIdx = 1;
				}
			}
		}
		else
		{
			// With no server data at all, row 1 is shown.
			this.nowRaidIdx = 1;
		}

		// SetData reads nowRaidIdx, so it must run after the branches above.
		SetData();

		SetScreenResolution();
	}

	private void	SetData()
	{
		// Loads the row chosen by Init or by a reset, then refreshes this user's guild entry from
		// the cached guild member list. List.Find leaves myGuildInfo null when no entry's uuid
		// matches.
		this.raidTableInfo = Singleton<Table.Manager>.Inst.Reader.Guild_Raid[this.nowRaidIdx];
		List<Guild.Join> guildJoinData = Global.Data.Guild.Data.joins;
        this.myGuildInfo = guildJoinData.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
		
		this.SetRaidInfo();

		// The coroutine is registered under the name that the close button, the finish callback
		// and StartRaidBattle remove.
		Global.Manager.UI.Panel.CoroutineManager.Add("RaidPanel_Timer", this.RaidTimer());
		// The timer waits half a second before its first pass, so these three calls fill the time,
		// notice and end button right away.
		SetRaidStartTime();
		SetRaidCancleBtn();
		SetRaidNotice();
	}

	/// <summary>
	/// Static texts taken from UI text keys. They run once, from the first Init.
	/// </summary>
	private void	SetLabel()
	{
		this.nodesGrp["LBTopTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_01");

		this.nodesGrp["LBRaidEndBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_10");
		this.nodesGrp["LBPartyEditBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_11");
		this.nodesGrp["LBRaidBattleBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_12");

		//left
		this.nodesGrp["LBRaidName"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_01");
		this.nodesGrp["LBLv"].Label.text = Global.Manager.UI.Util.UIText("UI_Character_004");

		//right
		this.nodesGrp["LBStarLvTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_02");

		this.nodesGrp["LBDesc2"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_04");
	}

	/// <summary>
	/// Every button's list is cleared before its handler is added, so each button ends up with
	/// exactly one handler from this method. The grade and level buttons share a handler each and
	/// pass the direction as a bool.
	/// </summary>
	private void	SetClickEvent()
	{
		this.nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickCloseBtn);

		this.nodesGrp["GORankingBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GORankingBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickRankBtn);

		this.nodesGrp["GORaidEndBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GORaidEndBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickRaidCancleBtn);

		this.nodesGrp["GOGradeDownBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOGradeDownBtn"].GameObject.GetComponent<UIButton>().onClick, () => this.OnClickGradeBtn(false));

		this.nodesGrp["GOGradeUpBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOGradeUpBtn"].GameObject.GetComponent<UIButton>().onClick, () => this.OnClickGradeBtn(true));

		this.nodesGrp["GONext"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GONext"].GameObject.GetComponent<UIButton>().onClick, () => this.OnClickLevelBtn(true));

		this.nodesGrp["GOPrev"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOPrev"].GameObject.GetComponent<UIButton>().onClick, () => this.OnClickLevelBtn(false));

		this.nodesGrp["GOOpenRaidBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOOpenRaidBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickRaidOpenBtn);

		this.nodesGrp["GOPartyEditBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOPartyEditBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickPartyEditBtn);

		this.nodesGrp["GORaidBattleBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GORaidBattleBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickRaidBattleStartBtn);

		this.nodesGrp["GOCharacterGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOCharacterGrp"].GameObject.GetComponent<UIButton>().onClick, this.OnClickCharacter);

		this.nodesGrp["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOInfoBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickInfoBtn);

		this.nodesGrp["GOPracticeBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodesGrp["GOPracticeBtn"].GameObject.GetComponent<UIButton>().onClick, this.OnClickPraticeBtn);
	}

	/// <summary>
	/// Repaint order is left side, right side, buttons. The grade, level, open and cancel handlers
	/// call this alone, without SetData.
	/// </summary>
	private void		SetRaidInfo()
	{
		SetRaidLeftInfo();
		SetRaidRightInfo();
		SetButton();

		//랭킹은 레이드가 시작 되고 나서만 나옴.
		if(this.raidBossInfo == null || this.raidBossInfo.raid == null)
		{
			// No raid reply or no raid in it means no ranking yet.
			this.nodesGrp["GORankingBtn"].GameObject.SetActive(false);
        }
		else
		{
			this.nodesGrp["GORankingBtn"].GameObject.SetActive(true);
		}
	}

	private void		SetRaidLeftInfo()
	{
		// Boss stats come from the monster table, keyed by the row's BossID.
		CMonster		monsterInfo = Singleton<Table.Manager>.Inst.Reader.Monster[this.raidTableInfo.BossID];

		this.nodesGrp["LBBossName"].Label.text = monsterInfo.Name;
		this.nodesGrp["LBRaidLevel"].Label.text = this.raidTableInfo.RaidGrade.ToString();
		this.nodesGrp["SPBossIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(this.raidTableInfo.CharacterBigIconPath);
		this.nodesGrp["SPBossIcon"].Sprite.spriteName = this.raidTableInfo.CharacterBigIcon;

		//Grade Up, Down
		SetGradeBtn();

		//Level Up, Down
		SetLevelBtn();

		string			levelName = string.Empty;
		// Levels 1 to 3 each get their own text, and any other level shares one default text.
		switch(this.raidTableInfo.RaidLevel)
		{
			case 1:		levelName = Global.Manager.UI.Util.UIText("UI_RAID_05");		break;
			case 2:		levelName = Global.Manager.UI.Util.UIText("UI_RAID_06");		break;

			case 3:		levelName = Global.Manager.UI.Util.UIText("UI_RAID_07");		break;
			default:	levelName = Global.Manager.UI.Util.UIText("UI_RAID_08");		break;
		}

		this.nodesGrp["LBBossNum"].Label.text = levelName;

		UISlider		raidHpSlider = this.nodesGrp["GOHPSlider"].GameObject.GetComponent<UISlider>();
		// Full HP is the monster's base HP times the row's HPRate. Example: 1000 × 2.5 = 2500.
		double			bossMaxHp = (double)monsterInfo.HP * (double)this.raidTableInfo.HPRate;

		// Starts at full HP. It is replaced only when the raid is in state 1 and the server lists
		// this row's boss.
		BigInteger		enableHp = (BigInteger)bossMaxHp;
		if(this.raidBossInfo != null)
		{
			if(this.raidBossInfo.raid != null)
			{
				if(this.raidBossInfo.raid.boss != null)
				{
					if(this.raidBossInfo.raid.boss.ContainsKey(this.raidTableInfo.BossID.ToString())
						&& this.raidBossInfo.raid.state == 1)
					{
						enableHp = (BigInteger)this.raidBossInfo.raid.boss[this.raidTableInfo.BossID.ToString()];
					}
				}
			}
		}


		// The BigInteger goes through its string form to get a double, and the rate is capped at
		// 1. Example: 500 / 2500 = 0.2, shown as "20.00%" with the slider at 0.2.
		double			hpRate = System.Convert.ToDouble(enableHp.ToString()) / bossMaxHp;
		if(hpRate > 1.0d)
		{
			hpRate = 1.0d;
		}

		this.nodesGrp["LBHPValue"].Label.text = new BigInteger(enableHp).ToDisplay(false) + " (" + (hpRate*100.0d).ToString("0.00") + "%)";
		raidHpSlider.value = (float)hpRate;


		//보스 체력이 0 이하면 어으..
		if(enableHp <= 0f)
		{
			// A boss at 0 HP or less swaps the live icon group for the dead group, drawn with the
			// same sprite.
			this.nodesGrp["GOCharacterDeadGrp"].GameObject.SetActive(true);
			this.nodesGrp["GOCharIconGrp"].GameObject.SetActive(false);

			this.nodesGrp["SPDeadBossIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(this.raidTableInfo.CharacterBigIconPath);
			this.nodesGrp["SPDeadBossIcon"].Sprite.spriteName = this.raidTableInfo.CharacterBigIcon;
		}
		//아니면 살아있을때
		else
		{
			this.nodesGrp["GOCharacterDeadGrp"].GameObject.SetActive(false);
			this.nodesGrp["GOCharIconGrp"].GameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Shows the buttons for stepping to a neighbouring grade. Both buttons are hidden while a raid
	/// is in state 1.
	/// </summary>
	private void	SetGradeBtn()
	{
		//진행중인 레이드 있으면 그레이드 변경 불가능.
		if (this.raidBossInfo != null && this.raidBossInfo.raid != null && this.raidBossInfo.raid.state == 1)
		{
			this.nodesGrp["GOGradeUpBtn"].GameObject.SetActive(false);
			this.nodesGrp["GOGradeDownBtn"].GameObject.SetActive(false);
			return;
		}


		//Grade Down
		if (Singleton<Table.Manager>.Inst.GenData.GuildRaid.ContainsKey(this.raidTableInfo.RaidGrade - 1))
		{
			// Grade down needs only the lower grade to exist in the table. At the lowest grade the
			// button is hidden.
			this.nodesGrp["GOGradeDownBtn"].GameObject.SetActive(true);
		}
		else
		{
			this.nodesGrp["GOGradeDownBtn"].GameObject.SetActive(false);
		}

		//Grade Up
		if (Singleton<Table.Manager>.Inst.GenData.GuildRaid.ContainsKey(this.raidTableInfo.RaidGrade + 1))
		{
			// Grade up is allowed only as far as maxLv + 1, one grade past the highest cleared.
			// With no raid info, grade up stays hidden.
			if(this.raidBossInfo == null || this.raidBossInfo.maxLv + 1 < this.raidTableInfo.RaidGrade + 1)
			{
				// Example: with maxLv 3, grade 4 can step up to 5 but grade 5 cannot step up to 6.
				this.nodesGrp["GOGradeUpBtn"].GameObject.SetActive(false);
            }
			else
			{
				this.nodesGrp["GOGradeUpBtn"].GameObject.SetActive(true);
			}
		}
		else
		{
			this.nodesGrp["GOGradeUpBtn"].GameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the prev and next level arrows only where the current grade has a row for level −1 or
	/// level +1. This assumes the current grade is in GuildRaid.
	/// </summary>
	private void	SetLevelBtn()
	{
		//Level Down
		if (Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidTableInfo.RaidGrade].ContainsKey(this.raidTableInfo.RaidLevel - 1))
		{
			this.nodesGrp["GOPrev"].GameObject.SetActive(true);
		}
		else
		{
			this.nodesGrp["GOPrev"].GameObject.SetActive(false);
		}

		//Level Up
		if (Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidTableInfo.RaidGrade].ContainsKey(this.raidTableInfo.RaidLevel + 1))
		{
			this.nodesGrp["GONext"].GameObject.SetActive(true);
		}
		else
		{
			this.nodesGrp["GONext"].GameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fills the reward and description column: star text, reward rate, event icon, air note, level
	/// description and stone count. It then lays out the grid again.
	/// </summary>
	private void	SetRaidRightInfo()
	{
		//StarLabelSetting
		this.nodesGrp["LBStarLv"].Label.text = this.raidTableInfo.DescNeedStar;

		// The holy-stone clear rates are summed and divided by 100 for display. Example: 1500 +
		// 500 = 2000, shown as "20.00%".
		double		totalRate = 0;
		for(int i = 0; i < this.raidTableInfo.ClearRewardRateHolyLength; i++)
		{
			totalRate += this.raidTableInfo.ClearRewardRateHoly(i);
		}

		double		drawTotalRate = totalRate/100;

		this.nodesGrp["LBDesc1"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_03") + " : " + string.Format("{0:F}", drawTotalRate) + "%";

		//EventIconSetting
		SetEventIcon();

		// Airable equal to 1 shows the LBDesc2 text set in SetLabel.
		if (this.raidTableInfo.Airable == 1)
		{
			this.nodesGrp["LBDesc2"].GameObject.SetActive(true);
		}
		else
		{
			this.nodesGrp["LBDesc2"].GameObject.SetActive(false);
		}

		CMonster		bossInfo = Singleton<Table.Manager>.Inst.Reader.Monster[this.raidTableInfo.BossID];
		// LevelDesc is used as a format string with LevelDesc2 as {0} and the boss name as {1}.
		this.nodesGrp["LBRaidDesc"].Label.text = string.Format(this.raidTableInfo.LevelDesc, this.raidTableInfo.LevelDesc2, bossInfo.Name);

		List<CArmsBox>		boxData = Singleton<Table.Manager>.Inst.GenData.ArmBox.GetBox(this.raidTableInfo.ClearRewardBox);
		// Hidden when the reward box has no entries, so the loop below runs only for non-empty
		// boxes.
		this.nodesGrp["LBDesc3"].GameObject.SetActive(boxData.Count > 0);
		if(this.nodesGrp["LBDesc3"].GameObject.activeSelf == true)
		{
			int			minClear = 0;
			int			maxClear = 0;

			for(int i = 0; i < boxData.Count; i++)
			{
				// Entries without a backing buffer are skipped.
				if(boxData[i].ByteBuffer == null)
				{
					continue;
				}

				// Only ITEM_25 entries count. Their min and max amounts are summed separately.
				if(boxData[i].EventType == (int)ARMBOX_EVENT_TYPE.ITEM_25)
				{
					minClear += boxData[i].RewardCountMin;
					maxClear += boxData[i].RewardCountMax;
				}
			}

			// Stays hidden if both sums are 0, even when the box had entries.
			this.nodesGrp["LBDesc3"].GameObject.SetActive((minClear > 0 || maxClear > 0));
			if(this.nodesGrp["LBDesc3"].GameObject.activeSelf == true)
			{
				this.nodesGrp["LBDesc3"].Label.text = Global.Manager.UI.Util.UIText("HolyStone_Name_01");

				// Example: entries 2–4 and 3–6 give "5 ~ 10개"; equal sums show a single number.
				if(minClear == maxClear)
				{
					this.nodesGrp["LBHolyStones"].Label.text = string.Format("{0}개", minClear);
				}
				else
				{
					this.nodesGrp["LBHolyStones"].Label.text = string.Format("{0} ~ {1}개", minClear, maxClear);
				}
			}
		}


		//리포지션
		UIGrid			descGrid = this.nodesGrp["GORightDescGrid"].GameObject.GetComponent<UIGrid>();
		// Lays the grid out again after its rows were shown or hidden above.
		if(descGrid)
		{
			descGrid.Reposition();
		}
	}

	//이벤트 진행중이면 아이콘이 표시되도록 셋팅하고, 이벤트 종료 시간을 저장한다.
	private void	SetEventIcon()
	{
		// Any exception thrown while reading the event leaves the icon's active state and
		// eventEndTime as they were.
		try
		{
			// An event whose ByteBuffer is null is treated as no raid event running.
			if ((Global.Info.Events.GetEvent(SHOP_EVENT.CONTENTS, (int)BasisType.RAID)).ByteBuffer == null)
			{
				this.nodesGrp["GOEventIcon"].GameObject.SetActive(false);
				return;
			}

			this.nodesGrp["GOEventIcon"].GameObject.SetActive(true);
			eventEndTime = Global.Info.Events.GetEventEndTime(SHOP_EVENT.CONTENTS, (int)BasisType.RAID);
		}
		catch (Exception)
		{
		}
	}
	/// <summary>
	/// Chooses between the open-raid mode and the fight mode. Fight mode is used only when the raid
	/// is in state 1.
	/// </summary>
	private void		SetButton()
	{
		//오픈 정보 없으면 모든 버튼 비활성화..
		if(this.raidBossInfo == null)
		{
			this.nodesGrp["GOOpenRaidBtn"].GameObject.SetActive(false);
			this.nodesGrp["GOPracticeBtn"].GameObject.SetActive(false);
			this.nodesGrp["GOPartyEditBtn"].GameObject.SetActive(false);
			this.nodesGrp["GORaidBattleBtn"].GameObject.SetActive(false);
		}
		else
		{
			if(this.raidBossInfo.raid == null || this.raidBossInfo.raid.state != 1)
			{
				// With no raid or an inactive raid, only the open button is shown.
				this.nodesGrp["GOOpenRaidBtn"].GameObject.SetActive(true);
				this.nodesGrp["GOPracticeBtn"].GameObject.SetActive(false);
				this.nodesGrp["GOPartyEditBtn"].GameObject.SetActive(false);
				this.nodesGrp["GORaidBattleBtn"].GameObject.SetActive(false);

				// Shows remaining opens over the limit. Example: Raid_Open_Count 3 and RaidOpenNum
				// 1 give "( 2/3 )".
				int			RAID_OPEN_COUNT = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Open_Count"].Value;
				int			remainCount = 0;
				if(this.raidBossInfo != null)
				{
					remainCount = this.raidBossInfo.RaidOpenNum;
				}
				remainCount = RAID_OPEN_COUNT - remainCount;

				this.nodesGrp["LBOpenRaidBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_09") + "\n( " + remainCount + "/" + RAID_OPEN_COUNT + " )";

				//레이드이고, 오픈 가능횟수 초과하거나 레벨빠르면 버튼 비활성화
				SetRaidOpenBtn();
			}
			else
			{
				this.SetRaidBattleStartBtn();
				SetPracticeBtn();
			}
		}
	}

	/// <summary>
	/// Only the dimming overlay changes. The button stays clickable, and OnClickRaidOpenBtn repeats
	/// the check.
	/// </summary>
	private void	SetRaidOpenBtn()
	{
		if(CheckRaidOpen() == false)
		{
			this.nodesGrp["SPOpenRaidDeactivate"].GameObject.SetActive(true);
		}
		else
		{
			this.nodesGrp["SPOpenRaidDeactivate"].GameObject.SetActive(false);
        }
    }

	/// <summary>
	/// True only when the raid is in state 1, battles are left, no recent battle is still inside
	/// Raid_Time, the row's grade is at most maxLv + 1, the row's level is the next boss, and this
	/// row has a party. Any other case gives false.
	/// </summary>
	public bool		IsBattleStart()
	{
		if(this.raidBossInfo == null || this.raidBossInfo.raid == null || this.raidBossInfo.raid.boss == null)
		{
			return false;
        }

		// Same counting as in Init: 1 plus the number of bosses at 0 HP or less. Example: two
		// defeated bosses give 3, so only the level-3 row can start.
		int		aliveBossCount	= 1;
		foreach(KeyValuePair<string, string> statePair in this.raidBossInfo.raid.boss)
		{
			BigInteger		enableHp = (BigInteger)statePair.Value;
			if(enableHp <= 0)
			{
				aliveBossCount++;
			}
		}

		if(this.raidBossInfo.raid.state == 1)
		{
			// Compares the guild entry's RaidNum with Raid_Battle_Count, so myGuildInfo must be
			// set here.
			if(this.myGuildInfo.RaidNum < Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Battle_Count"].Value)
			{
				if(this.raidBossInfo.now != null)
				{
					// Seconds since the current battle's ttl. Example: Raid_Time 300, ttl 1000,
					// now 1200 gives 200, which is still inside the window, so the result is
					// false.
					long		timeSec	= Global.Utils.Secs();
					long		ttl		= this.raidBossInfo.now.ttl;
					long		timeSub	= timeSec - ttl;

					float		Raid_Time = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Time"].Value;
					if ((long)Raid_Time > timeSub)
					{
						return false;
					}
				}

				//이번 레이드 보스의 등급이 최대 등급보다 높으면 못켜야하니까.
				if(this.raidBossInfo.maxLv + 1 < this.raidTableInfo.RaidGrade)
				{
					return false;
				}

				//레이드 보스 HP가 보스 idx와 다르면 안켜지게.
				if(aliveBossCount != this.raidTableInfo.RaidLevel)
				{
					return false;
				}

				//레이드 보스의 파티가 없으면 시작할 수 없다.
				if(!Global.Data.User.RaidJoins.ContainsKey(this.nowRaidIdx) || Global.Data.User.RaidJoins[this.nowRaidIdx].join.Count <= 0)
				{
					// A party needs at least one member in this row's RaidJoins entry.
					return false;
				}

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Practice needs an active raid in state 1, a grade of at most maxLv + 1 and a party for this
	/// row. The battle count, the time window and the next-boss level are not checked here.
	/// </summary>
	private bool	IsPracticeStart()
	{
		if(this.raidBossInfo == null || this.raidBossInfo.raid == null)
		{
			return false;
        }

		//레이드가 활성화 되어있지 않으면 안켜져~
		if(this.raidBossInfo.raid.state != 1)
		{
			return false;
		}

		//이번 레이드 보스의 등급이 최대 등급보다 높으면 못켜야하니까.
		if(this.raidBossInfo.maxLv + 1 < this.raidTableInfo.RaidGrade)
		{
			return false;
		}

		//레이드 파티가 없으면 
		if(!Global.Data.User.RaidJoins.ContainsKey(this.nowRaidIdx) || Global.Data.User.RaidJoins[this.nowRaidIdx].join.Count <= 0)
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Shows the fight-mode buttons. The battle button is dimmed rather than hidden when
	/// IsBattleStart is false.
	/// </summary>
	private void	SetRaidBattleStartBtn()
	{
		this.nodesGrp["GOOpenRaidBtn"].GameObject.SetActive(false);
		this.nodesGrp["GOPartyEditBtn"].GameObject.SetActive(true);
		this.nodesGrp["GORaidBattleBtn"].GameObject.SetActive(true);
		this.nodesGrp["GOPracticeBtn"].GameObject.SetActive(true);

		if(this.IsBattleStart() == true)
		{
			this.nodesGrp["SPRaidBattleBtnDeactivate"].GameObject.SetActive(false);
		}
		else
		{
			this.nodesGrp["SPRaidBattleBtnDeactivate"].GameObject.SetActive(true);
		}

		int			curEnterCount = this.myGuildInfo.RaidNum;
		int			maxCount = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Battle_Count"].Value;
		// Remaining battles are floored at 0. Example: a limit of 2 with RaidNum 3 shows "( 0/2
		// )".
		int			remainCount = maxCount - curEnterCount;
		if(remainCount < 0)
		{
			remainCount = 0;
		}

		this.nodesGrp["LBRaidBattleBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_12") + "( " + remainCount + "/" + maxCount + " )";
	}

	private void	SetPracticeBtn()
	{
		//메모리 모드는 통과. 파티 짰는지만 체크함.
		this.nodesGrp["SPPracticeBtnDeactivate"].GameObject.SetActive(this.IsPracticeStart() == false);
	}

	/// <summary>
	/// Both groups are hidden first, then at most one is shown: the battle alarm when a battle
	/// record exists, or the party message when none does.
	/// </summary>
	private void	SetRaidNotice()
	{
		this.nodesGrp["GOAlarmGrp"].GameObject.SetActive(false);
		this.nodesGrp["GOmessageGrp"].GameObject.SetActive(false);

		//레이드 정보가 없다면 경고와 메세지를 모두 비활성화.
		//레이드가 오픈되지 않았거나 시간만료/정상처리된 상태.
		if(this.raidBossInfo == null || this.raidBossInfo.raid == null)
		{
			this.nodesGrp["GOAlarmGrp"].GameObject.SetActive(false);
			this.nodesGrp["GOmessageGrp"].GameObject.SetActive(false);
			return;
		}

		//현재 레이드 보고있는 유저가 없다.
		if(this.raidBossInfo.now == null)
		{
			// With no battle record, the alarm stays off and the party reminder is checked.
			this.nodesGrp["GOAlarmGrp"].GameObject.SetActive(false);
			SetMessageAlarm();
			return;
		}
		else
		{
			SetRaidAlarm();
		}		
	}

	/// <summary>
	/// Runs every half second through the timer. While the battle window is open, the alarm and the
	/// battle overlay are switched on once, and later passes return early instead of rebuilding the
	/// label.
	/// </summary>
	private void	SetRaidAlarm()
	{
		long		timeSec	= Global.Utils.Secs();
		long		ttl		= this.raidBossInfo.now.ttl;
		long		timeSub	= timeSec - ttl;

		float		Raid_Time = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Time"].Value;
		// Once more than Raid_Time seconds have passed since ttl, the alarm is hidden and the
		// battle overlay cleared. Because this writes the same overlay as SetRaidBattleStartBtn,
		// whichever of the two ran last decides the overlay.
		if ((long)Raid_Time < timeSub)
		{
			this.nodesGrp["GOAlarmGrp"].GameObject.SetActive(false);
			this.nodesGrp["SPRaidBattleBtnDeactivate"].GameObject.SetActive(false);
		}
		else
		{
			if(this.nodesGrp["GOAlarmGrp"].GameObject.activeSelf == true)
			{
				return;
			}

			this.nodesGrp["GOAlarmGrp"].GameObject.SetActive(true);
			this.nodesGrp["SPRaidBattleBtnDeactivate"].GameObject.SetActive(true);

			// UI_RAID_13 is formatted with the nickname from the battle record.
			string		alarmMessage = string.Format(Global.Manager.UI.Util.UIText("UI_RAID_13"), this.raidBossInfo.now.nick);
			this.nodesGrp["LBRaidAlarm"].Label.text = alarmMessage;
		}
	}

	/// <summary>
	/// The party reminder appears only when a battle cannot start, this row has no party, and the
	/// guild still has opens left.
	/// </summary>
	private void	SetMessageAlarm()
	{
		this.nodesGrp["GOmessageGrp"].GameObject.SetActive(false);

		//레이드가 진행가능한 상태이다. 보스 파티원 설정이 될때까지 경고가 되어야함.
		if (this.IsBattleStart() == true)
		{
			return;
		}

		if(!Global.Data.User.RaidJoins.ContainsKey(this.nowRaidIdx) || Global.Data.User.RaidJoins[this.nowRaidIdx].join.Count <= 0)
		{
			//오픈횟수 남았을때만
			if (this.raidBossInfo.RaidOpenNum < Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Open_Count"].Value)
			{
				this.nodesGrp["GOmessageGrp"].GameObject.SetActive(true);
				this.nodesGrp["LBMessage"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_39");
			}
		}
	}














	//callback function
	private void 	OnClickCloseBtn()
	{
		// The coroutine is removed before EndPanel so no timer pass runs on the closing panel.
		Global.Manager.UI.Panel.CoroutineManager.Del("RaidPanel_Timer");
		EndPanel();

		this.gameObject.SetActive(false);
	}

	private void	OnClickRankBtn()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_DAMAGE_RANK_PANEL);
	}

	/// <summary>
	/// Cancels the active raid for guild grades 1 and 2. The local checks run first, then the
	/// server is asked for the current battle before the user is asked to confirm.
	/// </summary>
	private void	OnClickRaidCancleBtn()
	{
		//레이드가 없거나 끝난건 취소
		if(this.raidBossInfo == null || this.raidBossInfo.raid == null)
		{
			return;
		}

		//권한없으면 취소안됨.
		if(this.myGuildInfo.grade != 1 && this.myGuildInfo.grade != 2)
		{
			return;
		}

		//이미 종료되었으면 취소 할 필요 없음.
		if(this.raidBossInfo.raid.state != (int)RaidState.ACTIVE)
		{
			return;
		}

		//진행중인 레이드가 있으면 중단 할 수 없음.
		if(this.raidBossInfo.now != null)
		{
			// While another member's battle is inside Raid_Time, the request is not sent and only
			// the notice is refreshed.
			long		timeSec	= Global.Utils.Secs();
			long		ttl		= this.raidBossInfo.now.ttl;
			long		timeSub	= timeSec-ttl;

			float		Raid_Time = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Time"].Value;
			//유효시간 안지났으면 중단 할 수 없다.
			if((long)Raid_Time > timeSub)
			{
				this.SetRaidNotice();

				return;
			}
		}


		RaidBossNow.Req		reqNow = new RaidBossNow.Req();
		// The battle record is fetched again because another member may have begun a fight since
		// the last refresh.
		Singleton<ApiTrans>.Inst.Push(reqNow, (result, reply, reqBase) =>
		{
			if(result == "success")
			{
				var		recvNow = NJson.Decode<RaidBossNow.Ack>(reply);
				// The fresh record replaces the stored one, so the timer's notice pass uses it as
				// well.
				this.raidBossInfo.now = recvNow.now;

				//가능하면 머 물어볼 필요도 없이 바로 캔슬
				if(this.raidBossInfo.now == null)
				{
					Action		okAction = () =>
					{
						this.SetRaidCancel();
					};


					// The confirm panel gets a title key, a text key and the action to run on OK,
					// which sends the cancel.
					Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, new object[]{ "UI_ETC_223", "UI_ETC_224", okAction });
				}
				//그 사이 누가 전투 시작했으면 할 필요 없음.
				else
				{
					this.SetRaidNotice();
				}
			}
			else
			{
				// On failure, the result string is used as a UI text key for the popup body.
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,
					new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
			}
		});
	}

	//레이드 보스 취소하기
	private void	SetRaidCancel()
	{
		// Sends the cancel. On success the reply replaces raidBossInfo entirely, and only
		// SetRaidInfo repaints; the timer refreshes the notice, time and end button on its next
		// pass.
		RaidBossCancel.Req			reqOpen = new RaidBossCancel.Req();
		Singleton<ApiTrans>.Inst.Push(reqOpen, (result, reply, reqBase) =>
		{
			if(result == "success")
			{
				var		raidBossAck				= NJson.Decode<RaidBossCancel.Ack>(reply);

				//Cancel던진 보스의 정보는 null일거니까. 재세팅 해줘어.
				this.raidBossInfo = raidBossAck;
				this.SetRaidInfo();
			}
			else
			{
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,
					new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
			}
		});
	}

	/// <summary>
	/// Without raid info only grade 1 may open. With raid info, the user's guild grade must be 1 or
	/// 2, no raid may be active, opens must remain, and the row's grade must be at most maxLv + 1.
	/// </summary>
	private bool	CheckRaidOpen()
	{
		//유저의 레이드 오픈 정보가 하나도 없으면, 1등급만 켤수있고 무조건 켜져야한다.
		if(this.raidBossInfo == null)
		{
			if(this.raidTableInfo.RaidGrade != 1)
			{
				return false;
            }
		}
		else
		{
			//권한없으면 오픈안됨.
			if(this.myGuildInfo.grade != 1 && this.myGuildInfo.grade != 2)
			{
				return false;
			}

			//이미 활성화 되어 있다면 못 켜지게..
			if(this.raidBossInfo.raid != null && this.raidBossInfo.raid.state == (int)RaidState.ACTIVE)
			{
				return false;
			}

			//보스 시작 최대 횟수 초과시..
			if(this.raidBossInfo.RaidOpenNum >= Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Open_Count"].Value)
			{
				return false;
			}

			//최대 등급 레이드 보다 높은 레이드를 여는 경우		
			if(this.raidBossInfo.maxLv + 1 < this.raidTableInfo.RaidGrade)
			{
				return false;
			}
		}

		return true;
	}

	//레이드 열기 버튼
	private void	OnClickRaidOpenBtn()
	{
		// Repeats the open check because the dimmed button still receives clicks.
		if(this.CheckRaidOpen() == false)
		{
			return;
		}

		RaidBossOpen.Req		reqOpen = new RaidBossOpen.Req();
		// The request carries the grade, not the table index.
		reqOpen.idx = this.raidTableInfo.RaidGrade;
		Singleton<ApiTrans>.Inst.Push(reqOpen, (result, reply, reqBase) =>
		{
			if(result == "success")
			{
				var		recvOpen = NJson.Decode<RaidBossOpen.Ack>(reply);
				// If the panel opened without data, a local reply is built so the paint methods
				// have something to read. It records one open at the current time with maxLv 0.
				if(this.raidBossInfo == null)
				{
					this.raidBossInfo = new RaidBossInfo.Ack();
					this.raidBossInfo.openDate = Global.Utils.Secs();
					this.raidBossInfo.openNum = 1;
					this.raidBossInfo.maxLv = 0;
					this.raidBossInfo.now = null;
				}

				this.raidBossInfo.raid = recvOpen.raid;

				// After opening, the view jumps to level 1 of the grade the server returned.
				this.raidTableInfo = Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidBossInfo.raid.grade][1];
				this.nowRaidIdx = this.raidTableInfo.Index;

				List<Guild.Join> guildJoinData = Global.Data.Guild.Data.joins;
				// The guild entry is looked up again before repainting with the new raid.
				this.myGuildInfo = guildJoinData.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
				this.SetRaidInfo();
			}
			else
			{
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,
					new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
			}
		});
	}

	/// <summary>
	/// Confirms with the user before sending the begin request. Nothing is shown unless
	/// IsBattleStart passes.
	/// </summary>
	private void	OnClickRaidBattleStartBtn()
	{
		//레이드가 없다!
		if(this.raidBossInfo == null)
		{
			return;
		}

		//진행조건을 충족하지 못함.
		if(this.IsBattleStart() == false)
		{
			return;
		}

		//현재 레이드 보스에 보고있는 유저가 없음. 시작해라!
		Action		okAction = () => 
		{
			this.StartRaidBattle();
		};


		CMonster		bossInfo = Singleton<Table.Manager>.Inst.Reader.Monster[this.raidTableInfo.BossID];
		string			title = Global.Manager.UI.Util.UIText("UI_ETC_140");	//Information
		// UI_ETC_273 is formatted with the boss name.
		string			desc = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_273"), bossInfo.Name);

		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, new object[]{ title, desc, okAction, null, true });
	}

	/// <summary>
	/// Sends the begin request. A battle in the reply means someone else is fighting, so only the
	/// notice is updated; otherwise the game switches to the raid scene.
	/// </summary>
	private void	StartRaidBattle()
	{
		RaidBossBegin.Req			reqBegin = new RaidBossBegin.Req();
		reqBegin.idx = this.raidTableInfo.RaidGrade;
		Singleton<ApiTrans>.Inst.Push(reqBegin, (result, reply, reqBase) =>
		{
			if(result == "success")
			{
				var		response = NJson.Decode<RaidBossBegin.Ack>(reply);
				

				//현재 보고 있다고 표시.
				if(response.battle != null)
				{
					// The returned battle record is stored so the alarm and the battle overlay
					// reflect the other fight.
					this.raidBossInfo.now = response.battle;

					//라벨들 갱신.
					this.SetRaidNotice();
				}
				//배틀 정보가 없으면 진입 할 수 있는 상태가 된것.
				else
				{
					// Finds the first table row whose BossID equals the reply's boss and stores
					// its index. If none matches, RaidIndex keeps its previous value.
					foreach(KeyValuePair<int, CGuild_Raid> record in Singleton<Table.Manager>.Inst.Reader.Guild_Raid)
					{
						if(record.Value.BossID == response.boss)
						{
							Global.Data.User.RaidIndex = record.Value.Index;
							break;
						}
					}

					//레이드 중에는 레이드 정보를 갱신할 필요가 없다. 갱신하지 말자.
					//이전 정보 그대로 유지.

					Global.Data.User.RaidBegin = response;
					//지속적인 RaidJoinNum 증가
					Global.Data.Guild.AddRaidJoinNum(Global.Data.User.GuildUUID);



					//타이머 중지.
					Global.Manager.UI.Panel.CoroutineManager.Del("RaidPanel_Timer");

					//전투 시작!
					Global.Manager.UI.Panel.LoadScene("Raid", false);
				}
			}
			else
			{
				// Failure shows the result key as popup text and leaves the panel state unchanged.
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,
					new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
			}
		});
	}

	private void	OnClickPraticeBtn()
	{
		//레이드 파티가 존재 하지 않음.
		if(this.IsPracticeStart() == false)
		{
			// The click is ignored unless IsPracticeStart passes, matching the dimmed button.
			return;
		}
		
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_PRACTICEINFO_PANEL, new object[]{ this.nowRaidIdx });
	}


	/// <summary>
	/// Public entry point for refreshing from outside. A non-null record replaces the stored
	/// battle, and SetData then reloads the row and guild entry and registers the timer again.
	/// </summary>
	public void		ResetRaidScene(RaidBoss.Battle now = null)
	{
		//신선한게 왔따!
		if(now != null)
		{
			this.raidBossInfo.now = now;
		}

		this.SetData();
	}

























	//내 레이드 파티 설정 변경 창으로 넘어감.
	private void OnClickPartyEditBtn()
	{
		// The party panel receives this row's index and the raid reply.
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_PARTY_PANEL, new object[]{ this.nowRaidIdx, this.raidBossInfo });
	}

	/// <summary>
	/// Moves one grade up or down while keeping the same level. The target is forced to 1 without
	/// raid info and capped at maxLv + 1. Example: maxLv 4 at grade 5 pressing up targets 6, which
	/// is capped back to 5.
	/// </summary>
	private void	OnClickGradeBtn(bool isPlus)
	{
		int		chagedGrade = 1;

		if(isPlus == true)
		{
			chagedGrade = this.raidTableInfo.RaidGrade+1;
		}
		else
		{
			chagedGrade = this.raidTableInfo.RaidGrade-1;
		}

		if(this.raidBossInfo == null)
		{
            chagedGrade = 1;
		}
		else if(this.raidBossInfo.maxLv + 1 < chagedGrade)
		{
			chagedGrade = this.raidBossInfo.maxLv + 1;
		}

		if(Singleton<Table.Manager>.Inst.GenData.GuildRaid.ContainsKey(chagedGrade) == true)
		{
			// If the target grade lacks the current level, the row stays the same, but the panel
			// is still repainted.
			if(Singleton<Table.Manager>.Inst.GenData.GuildRaid[chagedGrade].ContainsKey(this.raidTableInfo.RaidLevel) == true)
			{
				this.raidTableInfo = Singleton<Table.Manager>.Inst.GenData.GuildRaid[chagedGrade][this.raidTableInfo.RaidLevel];
				this.nowRaidIdx = this.raidTableInfo.Index;
			}
		}

		this.SetRaidInfo();
	}

	/// <summary>
	/// Moves one level within the current grade. An out-of-range step keeps the row and still
	/// repaints.
	/// </summary>
	private void	OnClickLevelBtn(bool isNext)
	{
		int		nowLevel = 0;

		if(isNext == true)
		{
			nowLevel = this.raidTableInfo.RaidLevel+1;
		}
		else
		{
			nowLevel = this.raidTableInfo.RaidLevel-1;
		}

		if(Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidTableInfo.RaidGrade].ContainsKey(nowLevel) == true)
		{
			this.raidTableInfo = Singleton<Table.Manager>.Inst.GenData.GuildRaid[this.raidTableInfo.RaidGrade][nowLevel];
			this.nowRaidIdx = this.raidTableInfo.Index;
		}

		this.SetRaidInfo();
	}

	private void	OnClickInfoBtn()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_INFO_PANEL);
	}

	/// <summary>
	/// Cycles the three speech lines in the order 0, 1, 2, 0 on each click.
	/// </summary>
	private void	OnClickCharacter()
	{
		//보스 채팅 클릭.
		if(this.charBubbleOrder >= 3)
		{
			this.charBubbleOrder = 0;
        }

		string		bubbleMessage = string.Empty;
		switch(this.charBubbleOrder)
		{
			case 0:		bubbleMessage = this.raidTableInfo.Speech1;		break;
			case 1:		bubbleMessage = this.raidTableInfo.Speech2;		break;
			case 2:		bubbleMessage = this.raidTableInfo.Speech3;		break;

			default:	bubbleMessage = this.raidTableInfo.Speech1;		break;
		}

		this.nodesGrp["LBBossBubble"].Label.text = bubbleMessage;

		// Every click restarts the countdown, so repeated clicks keep the bubble visible. Only a
		// click while the group is hidden turns it on and plays the tween.
		this.showDeltaTime = this.showTime;
		//동시에 3개 이상 뭉치는걸 방지하기 위해서 2번 째 부터는 그냥 막자.
		//root를 계속 키면 버블 하나에 Tweener가 계속 중첩된다.
		if(this.nodesGrp["GOBubbleGrp"].GameObject.activeSelf == false)
		{
			this.nodesGrp["GOBubbleGrp"].GameObject.SetActive(true);

			if(this.tweenBubble == null)
			{
				this.tweenBubble =  this.nodesGrp["GOBubbleGrp"].GameObject.GetComponent<UITweener>();
			}

			//강제로 다시 시작시켜야한다.
			this.tweenBubble.onFinished.Clear();
			// The previous hide callback is cleared first, so it cannot fire when this forward
			// play ends.
			this.tweenBubble.PlayForward();
		}
	}

	/// <summary>
	/// Called every frame from Update. Once the countdown crosses 0, it plays the tween in reverse
	/// and hides the group when that finishes. Example: showTime 3 at 60 frames per second gives
	/// about 180 frames.
	/// </summary>
	private void	RunCharacterBubble()
	{
		if(this.showDeltaTime <= 0.0f)
		{
			return ;
		}

		this.showDeltaTime-=Time.deltaTime;

		// The value is clamped to 0 so later frames return at the first check.
		if(this.showDeltaTime <= 0.0f)
		{
			this.showDeltaTime = 0.0f;


			//다 됐으면 비활성화 해주어야한다.
			if(this.tweenBubble)
			{
				this.tweenBubble.onFinished.Clear();
				this.tweenBubble.onFinished.Add(new EventDelegate(() =>
				{
					this.nodesGrp["GOBubbleGrp"].GameObject.SetActive(false);
				}));

				this.tweenBubble.PlayReverse();
			}
		}
	}

	private void	SetRaidStartTime()
	{
		// The label starts hidden and is shown only by the branches below.
		this.nodesGrp["LBTime"].GameObject.SetActive(false);

		//데이터가 없다면 초기 시작 값 표시
		if(this.raidBossInfo == null)
		{
			return ;
		}
		
		//레이드가 오픈되지 않았거나 끝났다면
		if(this.raidBossInfo.raid == null || this.raidBossInfo.raid.state != (int)RaidState.ACTIVE)
		{
			//오픈 횟수 남아있으면 오픈 시간 보여줌.
			int			RAID_OPEN_COUNT = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Open_Count"].Value;
			// RaidOpenNum is compared with the limit directly here.
			int			remainCount = this.raidBossInfo.RaidOpenNum;
			if(remainCount <= RAID_OPEN_COUNT )
			{
				this.nodesGrp["LBTime"].GameObject.SetActive(true);

				this.nodesGrp["LBTimeTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_26");
				//오픈 시간은 자정으로 통일.
				DateTime		nextTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				// Counts down to the next local midnight. Example: at 22:30 the label gets 5400
				// seconds.
				nextTime = nextTime.AddDays(1);
				TimeSpan		timeSpan = nextTime - DateTime.Now;

				this.nodesGrp["LBTime"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeTypeString((long)timeSpan.TotalSeconds, 1);
			}
		}
		else
		{
			this.nodesGrp["LBTime"].GameObject.SetActive(true);


			//진행된 시간 노출
			long		timeSec		= Global.Utils.Secs();
			long		openTime	= this.raidBossInfo.raid.openDate;
			// For an active raid, shows the seconds elapsed since the raid's openDate.
			long		timeSub		= timeSec-openTime;

			this.nodesGrp["LBTimeTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_RAID_28");
			this.nodesGrp["LBTime"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeTypeString(timeSub, 1);
		}
	}

	//레이드 중단하기 버튼 노출 조건 설정.
	private void	SetRaidCancleBtn()
	{
		//레이드가 없거나 끝난건 중단 할 필요가 없음.
		if(this.raidBossInfo == null || this.raidBossInfo.raid == null)
		{
			// Shows the end button only for an active raid and a guild grade of 1 or 2. When the
			// battle record is missing or has no nickname, the disabled overlay is left as it was.
			this.nodesGrp["GORaidEndBtn"].GameObject.SetActive(false);
			return;
		}

		//권한없으면 중단 안됨.
		if(this.myGuildInfo.grade != 1 && this.myGuildInfo.grade != 2)
		{
			this.nodesGrp["GORaidEndBtn"].GameObject.SetActive(false);
			return;
		}

		//이미 종료되었으면 중단 할 필요 없음.
		if(this.raidBossInfo.raid.state != (int)RaidState.ACTIVE)
		{
			this.nodesGrp["GORaidEndBtn"].GameObject.SetActive(false);
			return;
		}

		//진행중인 레이드가 없으면 바로 중단 가능.
		if(this.raidBossInfo.now == null || string.IsNullOrEmpty(this.raidBossInfo.now.nick) == true)
		{
			this.nodesGrp["GORaidEndBtn"].GameObject.SetActive(true);
			return ;
		}
		else
		{
			this.nodesGrp["GORaidEndBtn"].GameObject.SetActive(true);
			long		timeSec	= Global.Utils.Secs();
			long		ttl		= this.raidBossInfo.now.ttl;
			long		timeSub	= timeSec-ttl;
			float		Raid_Time = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Time"].Value;
			// The overlay is lifted once more than Raid_Time seconds have passed since the
			// battle's ttl, the same window the cancel handler checks.
			if ((long)Raid_Time < timeSub)
			{
				this.nodesGrp["SPRaidEndBtnDisable"].GameObject.SetActive(false);
			}
			else
			{
				this.nodesGrp["SPRaidEndBtnDisable"].GameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Repaints the time, the notice and the end button every half second until the coroutine is
	/// removed by name.
	/// </summary>
	private IEnumerator RaidTimer()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.5f);

			try
			{
				SetRaidStartTime();

				SetRaidNotice();

				SetRaidCancleBtn();
			}
			catch(Exception e)
			{
				// Exceptions are logged inside the loop, so one failed pass does not end the
				// coroutine.
				AppLogger.OnException(e, false);
			}
		}
	}

	void	Update()
	{
		RunCharacterBubble();
	}

	private void	SetScreenResolution()
	{
		// On iPhone X the left and right anchors are inset by the same offset in opposite
		// directions. Example: an offset of 44 gives left 44 and right −44.
		if(Global.IsIPhoneX())
		{
			UIWidget		widget = this.leftAnchorPivotObject.GetComponent<UIWidget>();

			widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
			widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1);
		}
	}
}
