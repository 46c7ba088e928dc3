/*
 * Runs the main battle screen's HUD. It covers the bottom row of character buttons, which level
 * units up on a tap, on a hold or under an auto-level buff, and the top-left strip of speed and
 * buff icons with their countdowns. It also runs the PvP entry button's state machine, the
 * slide-out menu, and the shop, return, guild-gift and alarm badges. Each character button carries
 * a nested LevelUpJob that pushes itself into the panel's shared jobs queue, and the panel's
 * Update runs queued jobs one coroutine at a time. Init wires events, builds the buttons and
 * starts two long-running coroutines: a one-second tick for timers and PvP status, and the
 * auto-level-up loop. Most display state is read from global managers on each refresh; the flags
 * kept here mainly stop tweens replaying or requests repeating.
 */
using App.Data;
using App.Enum;
using App.Net;
using App.UI;
using Core.BigInt;
using Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Table;
using TBL.Data;
using UnityEngine;

public class MainPanel : BasePanel
{
	/// <summary>
	/// Display states chosen in SetPvPBtnStats: CLEARING_TIME near the PvP start hour, WATING when
	/// a ticket can be used, SEARCH after a successful match request, and CHARGING while no tickets
	/// remain.
	/// </summary>
	public enum PVP_STAT
	{
		CLEARING_TIME,
		WATING,
		SEARCH,
		CHARGING
	}

	/// <summary>
	/// Values double as indexes into menuBtns, so the scene's button list must follow this order.
	/// Max equals six, the count SetMenuBtn loops over.
	/// </summary>
	public enum MENU_ORDER
	{
		Pet,
		Dungeon,
		Planet,
		CapsuleKingdom,
		DefenseBattle,
		PvP,
		Max
	}

	/// <summary>
	/// Added to each character button by AllocateCharInfoBtn. Clicks and held presses do not level
	/// up directly: they only enqueue this component in the panel's shared queue, and the panel
	/// later runs LevelUp for it. Holding the button builds up totalTime, which makes each queued
	/// run try a larger jump.
	/// </summary>
	public class LevelUpJob : MonoBehaviour
	{
		private int idx;

		private GameObject go;

		public bool nowPress;

		private float time;

		private float totalTime;

		public bool isAutoLevelUp;

		public float AutoLevelUpTotalTime;

		private LevelUpNumMgr effectNumber;

		private Queue<LevelUpJob> jobs;

		/// <summary>
		/// Cached Char_Max_GoldLevelup limit for one weighted run. The value -1 means it has not
		/// been read yet, so the table is read once per job.
		/// </summary>
		private int pMax = -1;

		/// <summary>
		/// Each auto call adds 0.3 seconds to AutoLevelUpTotalTime before a weighted LevelUp, so
		/// repeated auto runs grow the jump. From 0.3 to 0.9, ceil of t squared gives 1; 1.2 gives
		/// 2 and 1.5 gives 3. AutoLevelUp(bool) resets the total to zero. A button that is not
		/// active in the hierarchy reports false at once without trying.
		/// </summary>
		public IEnumerator ProcessAutoLevelUp(Action<bool> cb)
		{
			if (gameObject.activeInHierarchy)
			{
				AutoLevelUpTotalTime += 0.3f;
				yield return StartCoroutine(LevelUp(AutoLevelUpTotalTime, isWeight: true, delegate(bool isSuccess)
				{
					cb(isSuccess);
				}));
			}
			else
			{
				cb(obj: false);
			}
		}

		/// <summary>
		/// While the button is held, enqueues this job every 0.2 seconds of held time. Subtracting
		/// 0.2 rather than zeroing keeps the leftover, so a long frame still counts toward the next
		/// enqueue, though at most one enqueue happens per frame. totalTime keeps growing for the
		/// whole press and is the weight used by LevelUp(cb).
		/// </summary>
		private void Update()
		{
			if (nowPress)
			{
				time += Time.deltaTime;
				totalTime += Time.deltaTime;
				if (time > 0.2f)
				{
					jobs.Enqueue(this);
					time -= 0.2f;
				}
			}
		}

		/// <summary>
		/// Must run before the button is used. It supplies the unit index, the button object, and
		/// the panel queue that Update and LvlUpBtnClick push into.
		/// </summary>
		public void Init(int idx, GameObject go, Queue<LevelUpJob> jobs)
		{
			this.idx = idx;
			this.go = go;
			this.jobs = jobs;
			isAutoLevelUp = false;
			effectNumber = new LevelUpNumMgr();
		}

		/// <summary>
		/// Queued path run by MainPanel.ActionJob. A plain click has nowPress false, so the run is
		/// unweighted and tries one level; during a hold, the held time so far sets the jump size.
		/// </summary>
		public IEnumerator LevelUp(Action<bool> cb)
		{
			yield return StartCoroutine(LevelUp(totalTime, nowPress, cb));
		}

		/// <summary>
		/// Finds how many levels the unit can gain in this run, applies the level-up and plays
		/// effects. The target upLevel is 1 when unweighted; weighted, it is ceil(time squared)
		/// clamped to 1..pMax, so time 2.5 asks for 7. An exception while reading the button, unit
		/// or table skips the run. At the end, the callback receives whether at least one level
		/// check passed, which is what the queue and the auto loop wait on.
		/// </summary>
		public IEnumerator LevelUp(float time, bool isWeight, Action<bool> cb)
		{
			bool isLevUp = false;
			int upLevel = 1;
			int upCnt = 0;
			int level = 0;
			bool isLoaded = true;
			BaseCharItem item = null;
			try
			{
				item = go.GetComponent<BaseCharItem>();
				level = Global.Manager.UI.Data.Unit[idx].Base.Level;
				if (isWeight)
				{
					if (pMax < 0)
					{
						pMax = Convert.ToInt32(Singleton<Manager>.Inst.Reader.CONST["Char_Max_GoldLevelup"].Value);
					}
					upLevel = Convert.ToInt32(Mathf.Ceil(Mathf.Pow(time, 2f)));
					upLevel = ((upLevel >= 1) ? upLevel : 1);
					upLevel = ((upLevel <= pMax) ? upLevel : pMax);
				}
			}
			catch (Exception)
			{
				isLoaded = false;
			}
			if (isLoaded && item != null && level != 0)
			{
				// Each pass steps in units of multiply, trying 1x to 10x multiply. It stops at the
				// first failed LevelUpCheck or once the target is reached, and upCnt keeps the
				// largest passed step. Take upLevel 25: the first pass reaches 10, then the second
				// pass tries 10, 20 and 30 and stops at 30, which can exceed the target. A step
				// past level 25000 throws and ends the search, which bounds how far multiply
				// grows.
				int loopCount = 0;
				int multiply = 1;
				while (true)
				{
					try
					{
						int lastUp = 0;
						int i = 0;
						while (i < 10 && lastUp < upLevel)
						{
							int nextUp = (1 + i) * multiply;
							if (level + nextUp > 25000)
							{
								throw new Exception();
							}
							bool canLevelUp = Global.Manager.UI.Data.Unit[item.Idx].LevelUpCheck(item.Idx, level + nextUp);
							if (!canLevelUp)
							{
								break;
							}
							lastUp = nextUp;
							isLevUp = true;
							loopCount++;
							i++;
						}
						upCnt = ((lastUp != 0) ? lastUp : upCnt);
					}
					catch (Exception)
					{
						break;
					}
					// The loop stops when nothing passed or the target is reached. It also stops
					// when the last passed step is not a multiple of ten, which means the pass
					// ended at a failed check.
					if (!isLevUp || upCnt >= upLevel)
					{
						break;
					}
					if (upCnt % 10 == 0)
					{
						multiply *= 10;
					}
					else
					{
						break;
					}
					// Yields a frame when the running count of passed checks, counted across
					// passes, is a multiple of 30 at the end of a pass. This spreads long searches
					// over frames.
					if (loopCount % 30 == 0)
					{
						yield return null;
					}
				}
				// Only the unit's LevelUp call happens here; upCnt goes only to the floating
				// number effect. The sound, number and button text refresh run in the
				// ScaleParticle callback. Exceptions from this step are swallowed so the callback
				// below still fires.
				try
				{
					if (isLevUp)
					{
						Global.Manager.UI.Data.Unit[idx].LevelUp();
						item.ScaleParticle(delegate
						{
							go.GetComponent<EFUISoundPlay>().OnApply();
							ActionEffect(item, upCnt);
							SetUnitLevelUp();
						});
					}
				}
				catch (Exception)
				{
				}
			}
			cb(isLevUp);
		}

		/// <summary>
		/// Registered as the button's onClick; each click queues one run.
		/// </summary>
		public void LvlUpBtnClick(GameObject go)
		{
			jobs.Enqueue(this);
		}

		/// <summary>
		/// Registered as onPress, and also driven by MainPanel for the all-characters hold. Both
		/// press and release reset the timers, so each hold starts its weight from zero.
		/// </summary>
		public void LvlUpBtnPress(GameObject go, bool press)
		{
			nowPress = press;
			totalTime = 0f;
			time = 0f;
		}

		/// <summary>
		/// Resets the auto weight, so each auto session restarts from single-level jumps.
		/// </summary>
		public void AutoLevelUp(bool isAuto)
		{
			isAutoLevelUp = isAuto;
			AutoLevelUpTotalTime = 0f;
		}

		private void ActionEffect(BaseCharItem item, int crowLevel)
		{
			effectNumber.Action(item.faceGrp, crowLevel);
		}

		/// <summary>
		/// Refreshes this unit's button through the main panel looked up in the panel controller,
		/// which must be registered under MAIN_PANEL.
		/// </summary>
		private void SetUnitLevelUp()
		{
			MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
			mainPanel.SetBtnLevelUp(idx);
		}
	}

	/// <summary>
	/// Spawns a new UpAndFadeNum object under the given parent on every call and plays it with the
	/// given number. Each LevelUpJob owns one instance.
	/// </summary>
	public class LevelUpNumMgr
	{
		private List<GameObject> items;

		private GameObject prefab;

		public LevelUpNumMgr()
		{
			items = new List<GameObject>();
		}

		public void Action(GameObject go)
		{
			Action(go, 1);
		}

		/// <summary>
		/// The object's position is set after SetChild parents it. Play is skipped if the loaded
		/// object has no UpAndFadeNum component.
		/// </summary>
		public void Action(GameObject go, int level)
		{
			GameObject numObj = Global.Manager.Resource.LoadUiResource("UI/Common/UpAndFadeNum");
			Global.Manager.UI.Util.SetChild(go, numObj);
			numObj.transform.position = new Vector3(0f, 0f, 0f);
			if (numObj.GetComponent<UpAndFadeNum>() != null)
			{
				numObj.GetComponent<UpAndFadeNum>().Play(level);
			}
		}
	}

	/// <summary>
	/// Badge for guild gifts, with its parts assigned in the scene. SetData hides the container for
	/// zero or negative counts and writes the number into the label either way.
	/// </summary>
	[Serializable]
	public class GuildGiftInfo
	{
		[SerializeField]
		private GameObject container;

		[SerializeField]
		private UILabel label;

		[SerializeField]
		private UIButton button;

		public UIButton Button => button;

		public void SetData(int n)
		{
			container.SetActive(n > 0);
			label.text = n.ToString();
		}
	}

	[SerializeField]
	private GameObject container;

	/// <summary>
	/// Set from outside to hold every character button at once. Update compares it with
	/// isCharLevelUp and forwards only a change to each LevelUpJob.
	/// </summary>
	public bool allCharLvlUp;

	private bool isCharLevelUp;

	public GameObject speedBtnObj;

	/// <summary>
	/// Last speed read by SetGameSpdData. A value above 1 makes the per-second tick refresh the
	/// speed timer, and makes the speed button toggle the buff instead of opening the shop.
	/// </summary>
	private int nowGameSpd = 1;

	public UIGrid buffGrid;

	public GameObject powerBuffObj;

	public GameObject runBuffObj;

	public GameObject foodBuffObj;

	public GameObject magicStoneBuffObj;

	public GameObject stageNext;

	public GameObject lbBtnGrp;

	public GameObject shopInfoPanelBtn;

	public GameObject returnBtn;

	public GameObject returnBtnPlanet;

	public GameObject pvpBtnGrp;

	public GameObject botMidPos;

	public GameObject charInfoBtnGrp;

	/// <summary>
	/// Character buttons keyed by unit Idx. They are kept across SetCharInfoBtnGrp calls, so
	/// existing buttons are reused rather than loaded again.
	/// </summary>
	public Dictionary<int, GameObject> unitBtns;

	private List<BaseCharItem> charItems;

	/// <summary>
	/// Shared with every LevelUpJob, which enqueue themselves; only ActionJob dequeues.
	/// </summary>
	public Queue<LevelUpJob> jobs = new Queue<LevelUpJob>();

	/// <summary>
	/// Every button created by AllocateCharInfoBtn, used to forward press state to their LevelUpJob
	/// components.
	/// </summary>
	private List<GameObject> btnIcons = new List<GameObject>();

	public GameObject rbBtnGrp;

	public GameObject GameBtnManuGrp;

	public GameObject charPanelBtn;

	public GameObject weaponPanelBtn;

	public GameObject menuBtnGrp;

	private GameObject helperGo;

	private GameObject weaponTransAlarm;

	private GameObject hotDealAlarm;

	public GameObject leftAnchorPivotObject;

	public GameObject feverEffect;

	public ParticleSystem psFeverEffect;

	public List<GameObject> menuBtns;

	public UIPanel uiPanel;

	private Dictionary<string, UnityNode> gameSpdNodes;

	private Dictionary<string, UnityNode> powerBuffNodes;

	private Dictionary<string, UnityNode> runBuffNodes;

	private Dictionary<string, UnityNode> foodBuffNodes;

	private Dictionary<string, UnityNode> magicStoneBuffNodes;

	private bool prevIgnoreSpd;

	private bool isRunBuff;

	private Dictionary<string, UnityNode> pvpBtnNodes;

	public PVP_STAT pvpStat;

	/// <summary>
	/// True while a PvP match request is in flight, so repeated taps send no second request.
	/// </summary>
	private bool isPvPGetNextData;

	/// <summary>
	/// True while a dequeued LevelUpJob coroutine runs; its callback clears it.
	/// </summary>
	private bool isJobing;

	/// <summary>
	/// Set when the auto buff first turns on any job's auto mode, so that expiry resets all jobs
	/// only once.
	/// </summary>
	private bool isAutoLevelUp;

	private UITweener[] mTweens;

	private bool isMainMenuVisible;

	private bool isFirst = true;

	/// <summary>
	/// These alarm flags record what is shown, so tweens replay only on a change. The hot-deal and
	/// goodnight flags share one AlarmGrp object.
	/// </summary>
	private bool currentTransAlarmState;

	private bool currentHotDealAlarmState;

	private bool currentGoodnightAlarmState;

	private CShop info;

	/// <summary>
	/// PvP tween end x, read once so that repeated SetScreenResolution calls subtract the inset
	/// from the same base.
	/// </summary>
	private float originalOffset;

	private List<MENU_ORDER> menus;

	/// <summary>
	/// Spacing between menu buttons, measured once from the first two buttons and 0 until then.
	/// </summary>
	private float menuButtonGapX;

	[SerializeField]
	private GuildGiftInfo guildGiftInfo;

	/// <summary>
	/// 0 until the guild gift click handler has been added, then 1.
	/// </summary>
	private int isGuildGiftInfoInit;

	private void Awake()
	{
		panelType = PANEL_TYPE.PAGE;
	}

	/// <summary>
	/// Runs queued level-up jobs each frame, then broadcasts any change of allCharLvlUp as a press
	/// or release to every character button.
	/// </summary>
	private void Update()
	{
		ActionJob();
		if (allCharLvlUp != isCharLevelUp)
		{
			foreach (GameObject btnIcon in btnIcons)
			{
				btnIcon.GetComponent<LevelUpJob>().LvlUpBtnPress(null, allCharLvlUp);
			}
			isCharLevelUp = allCharLvlUp;
		}
	}

	/// <summary>
	/// Builds the menu and character buttons before reading buffs and binding events, so later
	/// steps find their objects. The PvP state is set to waiting before it is refreshed. The
	/// one-second tick is registered with the coroutine manager under a fixed key, and the
	/// auto-level-up loop starts on this panel. The queue is cleared and isJobing reset last, so no
	/// job left from an earlier session runs.
	/// </summary>
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		isMainMenuVisible = false;
		SetMenuBtn();
		SetCharInfoBtnGrp();
		SetTopLeftData();
		SetEvent();
		SetNotify();
		SetRetrunBtnDisplay(Global.Manager.Battle.Now.StageNo);
		pvpStat = PVP_STAT.WATING;
		SetPvPBtnStats();
		Global.Manager.UI.Panel.CoroutineManager.Add("MainPanel_SecWorking", CRMainPaenlSecWorking());
		StartCoroutine("AutoLevelUp", this);
		SetTransAlarm();
		SetScreenResolution();
		ResetReturnBtn();
		jobs.Clear();
		isJobing = false;
	}

	/// <summary>
	/// Refreshes only buffs and PvP state; character buttons and events keep their Init setup.
	/// </summary>
	public override void Reload()
	{
		base.Reload();
		SetGameBuffData();
		pvpStat = PVP_STAT.WATING;
		SetPvPBtnStats();
	}

	/// <summary>
	/// Unbinds the click listeners and deactivates the panel before the base teardown.
	/// </summary>
	public override void EndPanel()
	{
		RemoveEvent();
		base.transform.gameObject.SetActive(value: false);
		base.EndPanel();
	}

	/// <summary>
	/// Releases every button's press, so no held job keeps enqueuing after the scene ends.
	/// </summary>
	public override void EndScene()
	{
		base.EndScene();
		foreach (GameObject btnIcon in btnIcons)
		{
			btnIcon.GetComponent<LevelUpJob>().LvlUpBtnPress(null, press: false);
		}
	}

	/// <summary>
	/// Gold changes re-evaluate whether each character can level up.
	/// </summary>
	public override void UpdateAsset(ASSET type)
	{
		base.UpdateAsset(type);
		if (type == ASSET.GOLD)
		{
			IsAbleCharacterLevelUp();
		}
	}

	/// <summary>
	/// Coordinates the bottom tween groups. Showing plays the left, right and PvP groups forward;
	/// once the right group finishes, it plays the character group forward and only then runs
	/// action. Hiding reverses the character group first and runs action at once; when that reverse
	/// finishes, the other three groups reverse and the asset panel's util group is switched.
	/// Clearing onFinished first stops handlers from earlier calls firing again.
	/// </summary>
	public void ShowBotMenuBtn(bool sw, Action action)
	{
		TweenPosition rbtp = rbBtnGrp.GetComponent<TweenPosition>();
		TweenPosition pvptp = pvpBtnGrp.GetComponent<TweenPosition>();
		TweenPosition lbtp = lbBtnGrp.GetComponent<TweenPosition>();
		TweenPosition mbtp = charInfoBtnGrp.GetComponent<TweenPosition>();
		AssetPanel ap = (AssetPanel)Global.Manager.UI.Panel.Control[UI_PANEL.ASSET_PANEL];
		rbtp.onFinished.Clear();
		lbtp.onFinished.Clear();
		mbtp.onFinished.Clear();
		if (sw)
		{
			rbtp.AddOnFinished(delegate
			{
				mbtp.PlayForward();
				action();
			});
			lbtp.PlayForward();
			rbtp.PlayForward();
			pvptp.PlayForward();
			ap.SwtichHideUtilGrp(sw);
		}
		else
		{
			mbtp.AddOnFinished(delegate
			{
				lbtp.PlayReverse();
				rbtp.PlayReverse();
				pvptp.PlayReverse();
				ap.SwtichHideUtilGrp(sw);
			});
			mbtp.PlayReverse();
			action();
		}
	}

	/// <summary>
	/// Each node dictionary is fetched once and reused. The run-buff bubble starts hidden until the
	/// run buff is tapped.
	/// </summary>
	private void SetTopLeftData()
	{
		if (gameSpdNodes == null)
		{
			gameSpdNodes = Global.Manager.UI.Util.GetAllChild(speedBtnObj.transform);
		}
		if (powerBuffNodes == null)
		{
			powerBuffNodes = Global.Manager.UI.Util.GetAllChild(powerBuffObj.transform);
		}
		if (runBuffNodes == null)
		{
			runBuffNodes = Global.Manager.UI.Util.GetAllChild(runBuffObj.transform);
			runBuffNodes["GOBubble"].GameObject.SetActive(value: false);
		}
		if (foodBuffNodes == null)
		{
			foodBuffNodes = Global.Manager.UI.Util.GetAllChild(foodBuffObj.transform);
		}
		if (magicStoneBuffNodes == null)
		{
			magicStoneBuffNodes = Global.Manager.UI.Util.GetAllChild(magicStoneBuffObj.transform);
		}
		SetGameBuffData();
	}

	/// <summary>
	/// Ignored during a time skill. At speed 1 the button opens the speed shop; above 1 it flips
	/// IgnoreTimeBuff and redraws the icon.
	/// </summary>
	private void GameSpeendBtnClick()
	{
		if (!Global.Manager.Battle.Now.IsTimeSkill)
		{
			if (nowGameSpd > 1)
			{
				if (Global.Manager.Battle.Now.IgnoreTimeBuff)
				{
					Global.Manager.Battle.Now.IgnoreTimeBuff = false;
				}
				else
				{
					Global.Manager.Battle.Now.IgnoreTimeBuff = true;
				}
				SetGameSpdData();
			}
			else
			{
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GAMESPEED_SHOP_PANEL);
			}
		}
	}

	/// <summary>
	/// Refreshes the top-left strip. The grid is repositioned last because the calls above hide and
	/// show its children.
	/// </summary>
	public void SetGameBuffData()
	{
		SetGameSpdData();
		SetPowerBuffData();
		SetRunBuffData();
		SetFoodBuffData();
		buffGrid.Reposition();
	}

	/// <summary>
	/// Branch order matters. Speed 5 is checked before IgnoreTimeBuff, so speed 5 shows the 05 icon
	/// and the fever effect even when the buff is ignored. Other speeds above 1 are drawn like
	/// speed 1 when the buff is ignored. Any speed other than 1, 2 and 5 uses the 03 icon.
	/// </summary>
	public void SetGameSpdData()
	{
		nowGameSpd = Global.Manager.UI.Data.GameSpeed.GetSpeed();
		if (nowGameSpd == 5)
		{
			gameSpdNodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_05";
			gameSpdNodes["LBGameSpdTimer"].GameObject.SetActive(value: true);
			feverEffect.SetActive(value: true);
			psFeverEffect.Play();
		}
		else if (nowGameSpd == 1)
		{
			gameSpdNodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_01";
			gameSpdNodes["LBGameSpdTimer"].GameObject.SetActive(value: false);
			feverEffect.SetActive(value: false);
		}
		else if (Global.Manager.Battle.Now.IgnoreTimeBuff)
		{
			gameSpdNodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_01";
			gameSpdNodes["LBGameSpdTimer"].GameObject.SetActive(value: false);
			feverEffect.SetActive(value: false);
		}
		else if (nowGameSpd == 2)
		{
			gameSpdNodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_02";
			gameSpdNodes["LBGameSpdTimer"].GameObject.SetActive(value: true);
			feverEffect.SetActive(value: false);
		}
		else
		{
			gameSpdNodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_03";
			gameSpdNodes["LBGameSpdTimer"].GameObject.SetActive(value: true);
			feverEffect.SetActive(value: false);
		}
	}

	/// <summary>
	/// Called each second while the speed is above 1. It redraws the icon only when IgnoreTimeBuff
	/// has changed since the last tick. The timer shows only while time remains and the buff is in
	/// effect, with a time skill counting as in effect. Errors are logged, and the food buff
	/// refresh after the try still runs when the timer part fails.
	/// </summary>
	public void ProcessGameSpdTimer()
	{
		try
		{
			string timerText = string.Empty;
			long time = (long)Global.Manager.UI.Data.GameSpeed.GetTime();
			if (prevIgnoreSpd != Global.Manager.Battle.Now.IgnoreTimeBuff)
			{
				prevIgnoreSpd = Global.Manager.Battle.Now.IgnoreTimeBuff;
				SetGameSpdData();
			}
			if (time > 0 && (Global.Manager.Battle.Now.IsTimeSkill || !Global.Manager.Battle.Now.IgnoreTimeBuff))
			{
				gameSpdNodes["LBGameSpdTimer"].GameObject.SetActive(value: true);
			}
			else
			{
				gameSpdNodes["LBGameSpdTimer"].GameObject.SetActive(value: false);
			}
			timerText = Global.Manager.UI.Util.ConvertSecToTimeUnitString(time);
			gameSpdNodes["LBGameSpdTimer"].Label.text = timerText;
		}
		catch (Exception ex)
		{
			AppLogger.Error("ProceesGameSpdTimer : {0}", ex.Message);
		}
		SetFoodBuffData();
	}

	/// <summary>
	/// Shown only when buff 10 has an item with level above 0 and no planet is being played. The
	/// label shows the entry's Level times 100, so level 3 reads 300.
	/// </summary>
	private void SetPowerBuffData()
	{
		if (Global.Manager.UI.Data.BuffShop.ContainsKey(10) && Global.Manager.UI.Data.BuffShop[10].BuffShopItem != null && Global.Manager.UI.Data.BuffShop[10].BuffShopItem.Level > 0 && !Global.Data.User.IsPlayingPlanet)
		{
			powerBuffNodes["LBPowerLv"].Label.text = (Global.Manager.UI.Data.BuffShop[10].Level * 100).ToString();
			powerBuffObj.SetActive(value: true);
		}
		else
		{
			powerBuffObj.SetActive(value: false);
		}
	}

	/// <summary>
	/// Buff 15 is checked before 19, and either one with TTL above 0 shows the icon. isRunBuff is
	/// only ever set to true in this class, so the per-second tick keeps calling
	/// ProcessRunBuffTimer, which rechecks the icon once TTL drops below 1.
	/// </summary>
	private void SetRunBuffData()
	{
		if (Global.Manager.UI.Data.BuffShop.ContainsKey(15) && Global.Manager.UI.Data.BuffShop[15].BuffShopItem != null && Global.Manager.UI.Data.BuffShop[15].BuffShopItem.TTL > 0f)
		{
			runBuffObj.SetActive(value: true);
			isRunBuff = true;
		}
		else if (Global.Manager.UI.Data.BuffShop.ContainsKey(19) && Global.Manager.UI.Data.BuffShop[19].BuffShopItem != null && Global.Manager.UI.Data.BuffShop[19].BuffShopItem.TTL > 0f)
		{
			runBuffObj.SetActive(value: true);
			isRunBuff = true;
		}
		else
		{
			runBuffObj.SetActive(value: false);
		}
	}

	/// <summary>
	/// Scans the purchase history for products 277 or 278 in state 3 whose Date has not yet passed.
	/// The end time comes from the last such entry in dictionary order. The food and magic stone
	/// icons share that result, and both labels show the seconds from now to the end; an end 90
	/// seconds away gives 90.
	/// </summary>
	private void SetFoodBuffData()
	{
		bool hasBuff = false;
		DateTime endTime = Global.Utils.ToLocalTime();
		DateTime now = Global.Utils.ToLocalTime();
		foreach (KeyValuePair<string, App.Net.IAP> item in Global.Data.User.IAPHistory)
		{
			if (item.Value.ProuctId != 277 && item.Value.ProuctId != 278)
			{
				continue;
			}
			if (item.Value.State != 3)
			{
				continue;
			}
			if (!(item.Value.Date < now))
			{
				hasBuff = true;
				endTime = item.Value.Date;
			}
		}
		foodBuffObj.SetActive(hasBuff);
		magicStoneBuffObj.SetActive(hasBuff);
		if (hasBuff)
		{
			long time = (long)(endTime - now).TotalSeconds;
			foodBuffNodes["LBFoodBuffTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeUnitString(time);
			magicStoneBuffNodes["LBBuffTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeUnitString(time);
		}
	}

	/// <summary>
	/// Uses buff 15's TTL when its item exists, else buff 19's. Below one second, the icon's
	/// visibility is rechecked through SetRunBuffData and the label is left as it is.
	/// </summary>
	private void ProcessRunBuffTimer()
	{
		try
		{
			string timerText = string.Empty;
			long time;
			if (Global.Manager.UI.Data.BuffShop[15].BuffShopItem != null)
			{
				time = Convert.ToInt64(Global.Manager.UI.Data.BuffShop[15].BuffShopItem.TTL);
			}
			else if (Global.Manager.UI.Data.BuffShop[19].BuffShopItem != null)
			{
				time = Convert.ToInt64(Global.Manager.UI.Data.BuffShop[19].BuffShopItem.TTL);
			}
			else
			{
				time = 0L;
			}
			if (time < 1)
			{
				SetRunBuffData();
				return;
			}
			timerText = Global.Manager.UI.Util.ConvertSecToTimeUnitString(time);
			runBuffNodes["LBGameRunTimer"].Label.text = timerText;
		}
		catch (Exception ex)
		{
			AppLogger.Error("ProcessRunBuffTimer : {0}", ex.Message);
		}
	}

	private void GameRunBtnClick()
	{
		Global.Manager.UI.Panel.CoroutineManager.Add("MainPanel_RunBuffDesc", CRRunBuffBtnDesc());
	}

	/// <summary>
	/// Shows the run-buff bubble for two seconds. The coroutine is registered under a fixed key and
	/// removes its own entry when done.
	/// </summary>
	private IEnumerator CRRunBuffBtnDesc()
	{
		runBuffNodes["GOBubble"].GameObject.SetActive(value: true);
		yield return new WaitForSeconds(2f);
		runBuffNodes["GOBubble"].GameObject.SetActive(value: false);
		Global.Manager.UI.Panel.CoroutineManager.Del("MainPanel_RunBuffDesc");
	}

	/// <summary>
	/// Runs once per second for the panel's lifetime. The speed timer updates only above speed 1,
	/// the run timer only once a run buff has been seen, and the PvP status on every tick.
	/// </summary>
	private IEnumerator CRMainPaenlSecWorking()
	{
		while (true)
		{
			if (nowGameSpd > 1)
			{
				ProcessGameSpdTimer();
			}
			if (isRunBuff)
			{
				ProcessRunBuffTimer();
			}
			SetPvPTimer();
			yield return new WaitForSeconds(1f);
		}
	}

	public void SetNextStage(bool isView)
	{
		stageNext.SetActive(isView);
	}

	/// <summary>
	/// Shows the return controls once the player's best stage plus one reaches RebornMinStage, e.g.
	/// NowMax 49 with RebornMinStage 50. The planet button has no hyper jump group, so on a planet
	/// a reservation just shows ReservationIcon. In scenario mode, a reservation shows the hyper
	/// jump group when the saved nuclear-fuel flag is set, and the reservation icon otherwise. The
	/// menu is rebuilt afterwards because the Planet entry depends on IsPlayingPlanet.
	/// </summary>
	public void SetRetrunBtnDisplay(int stage)
	{
		if (Global.Data.User.NowMax + 1 >= Global.Info.RebornMinStage)
		{
			ShowReturnBtn(show: true);
			GameObject parentGo = (!Global.Data.User.IsPlayingPlanet) ? returnBtn : returnBtnPlanet;
			GameObject reservationIcon = parentGo.transform.Find("ReservationIcon").gameObject;
			GameObject icon = parentGo.transform.Find("Icon").gameObject;
			GameObject hyperJumpGroup = null;
			if (!Global.Data.User.IsPlayingPlanet)
			{
				hyperJumpGroup = parentGo.transform.Find("UseHyperJumpGroup").gameObject;
			}
			if (Global.Data.User.GetReturnReservation().isReturnReservation)
			{
				icon.SetActive(value: false);
				if (null != hyperJumpGroup)
				{
					bool userUseNuclearFuel = LocalSaveInfoUtil.GetUserUseNuclearFuel();
					hyperJumpGroup.SetActive(userUseNuclearFuel);
					reservationIcon.SetActive(!userUseNuclearFuel);
				}
				else
				{
					reservationIcon.SetActive(value: true);
				}
			}
			else
			{
				reservationIcon.SetActive(value: false);
				icon.SetActive(value: true);
				if (null != hyperJumpGroup)
				{
					hyperJumpGroup.SetActive(value: false);
				}
			}
		}
		else
		{
			ShowReturnBtn(show: false);
		}
		SetMenuBtn();
		AssetPanel assetPanel = Global.Manager.UI.Panel.loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>();
		if (assetPanel != null)
		{
			assetPanel.CheckDisplay();
		}
	}

	/// <summary>
	/// Runs on every one-second tick through SetPvPTicketTimeCounter and after each PvP action. The
	/// group stays hidden without a league, and nodes and click handlers are bound on the first
	/// visible call. Entering clearing time clears the pending opponent and resets PvP data once,
	/// guarded by the current state; leaving it returns to waiting. The ticket count then toggles
	/// between waiting and charging: waiting with 0 tickets becomes charging, and charging with 1
	/// becomes waiting. SEARCH is left alone.
	/// </summary>
	public void SetPvPBtnStats()
	{
		if (Global.Data.User.PvP == null || Global.Data.User.PvP.league == 0)
		{
			pvpBtnGrp.SetActive(value: false);
			return;
		}
		pvpBtnGrp.SetActive(value: true);
		if (pvpBtnNodes == null)
		{
			pvpBtnNodes = Global.Manager.UI.Util.GetAllChild(pvpBtnGrp.transform);
			UIEventListener.Get(pvpBtnNodes["GOPvPStartGrp"].GameObject).onClick = ClickPvPStartBtn;
			UIEventListener.Get(pvpBtnNodes["GOSearchIconGrp"].GameObject).onClick = ClickPvPCancelBtn;
			UIEventListener.Get(pvpBtnNodes["GOChargeIconGrp"].GameObject).onClick = ClickPvPTicketBuyBtn;
			// IsActivePanel returns a number here; any nonzero value refreshes the asset panel.
			if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.ASSET_PANEL) != 0)
			{
				Global.Manager.UI.Panel.loadedPanel[UI_PANEL.ASSET_PANEL].GetComponent<AssetPanel>().SetData();
			}
		}
		if (IsPvPClearingTime() && pvpStat != PVP_STAT.CLEARING_TIME)
		{
			Global.Data.User.pvpNext = null;
			Global.Data.User.ResetPvP();
			pvpStat = PVP_STAT.CLEARING_TIME;
		}
		if (!IsPvPClearingTime() && pvpStat == PVP_STAT.CLEARING_TIME)
		{
			pvpStat = PVP_STAT.WATING;
		}
		int count = Global.Data.User.PvPTicket.Count;
		if (pvpStat == PVP_STAT.WATING && count < 1)
		{
			pvpStat = PVP_STAT.CHARGING;
		}
		if (pvpStat == PVP_STAT.CHARGING && count > 0)
		{
			pvpStat = PVP_STAT.WATING;
		}
		switch (pvpStat)
		{
		case PVP_STAT.CLEARING_TIME:
			pvpBtnNodes["GOPvPStartGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOSearchIconGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOChargeIconGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOPvPClearingTimeGrp"].GameObject.SetActive(value: true);
			break;
		case PVP_STAT.WATING:
			pvpBtnNodes["GOPvPStartGrp"].GameObject.SetActive(value: true);
			pvpBtnNodes["GOSearchIconGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOChargeIconGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOPvPClearingTimeGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOPvPStartGrp"].GameObject.SetActive(value: true);
			pvpBtnNodes["LBPvPTicketCnt"].Label.text = "X " + count;
			break;
		case PVP_STAT.SEARCH:
			pvpBtnNodes["GOPvPStartGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOSearchIconGrp"].GameObject.SetActive(value: true);
			pvpBtnNodes["GOChargeIconGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOPvPClearingTimeGrp"].GameObject.SetActive(value: false);
			break;
		case PVP_STAT.CHARGING:
			pvpBtnNodes["GOPvPStartGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOChargeIconGrp"].GameObject.SetActive(value: true);
			pvpBtnNodes["GOSearchIconGrp"].GameObject.SetActive(value: false);
			pvpBtnNodes["GOPvPClearingTimeGrp"].GameObject.SetActive(value: false);
			break;
		}
	}

	private void SetPvPTimer()
	{
		SetPvPTicketTimeCounter();
	}

	/// <summary>
	/// True during the hour before PvP_StartTime, from delayMinute onward. delayMinute is 60 minus
	/// (the delay constant times 2, divided by 60); a delay of 300 gives 60 - 10 = 50, so with
	/// start hour 10 the window is 09:50 to 09:59. A start hour of 0 is treated as 24, so the
	/// window falls in hour 23. The minute and second checks hold for every clock time, so the hour
	/// and delayMinute decide the result.
	/// </summary>
	private bool IsPvPClearingTime()
	{
		DateTime now = Global.Utils.ToLocalTime();
		int startHour = (int)Singleton<Manager>.Inst.Reader.CONST["PvP_StartTime"].Value;
		int delayMinute = 60 - (int)Singleton<Manager>.Inst.Reader.CONST["PvP_Time_Delay"].Value * 2 / 60;
		if (startHour == 0)
		{
			startHour = 24;
		}
		bool isAfterDelay = now.Hour == startHour - 1 && !(now.Minute < delayMinute);
		bool isInHour = now.Hour == startHour - 1 && now.Minute <= 59 && !(now.Second > 59);
		return isAfterDelay && isInHour;
	}

	/// <summary>
	/// Refreshes the state first, so the label chosen matches the current state. While waiting, the
	/// label shows the remaining regen time as a countdown, or, when none remains, the UI_ETC_067
	/// text wrapped in an NGUI color tag. While charging, the countdown goes to the charge label
	/// instead.
	/// </summary>
	private void SetPvPTicketTimeCounter()
	{
		int remain = (int)Global.Data.User.PvPTicket.Remain;
		SetPvPBtnStats();
		if (pvpBtnNodes == null)
		{
			return;
		}
		if (pvpStat == PVP_STAT.WATING)
		{
			if (remain > 0)
			{
				pvpBtnNodes["LBPvPTicketTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString(Global.Data.User.PvPTicket.Remain, 2);
			}
			else
			{
				pvpBtnNodes["LBPvPTicketTimer"].Label.text = "[FFC300FF]" + Singleton<Manager>.Inst.Reader.UIText["UI_ETC_067"].Text + "[-]";
			}
		}
		else if (pvpStat == PVP_STAT.CHARGING)
		{
			pvpBtnNodes["LBChargeTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString(Global.Data.User.PvPTicket.Remain, 2);
		}
	}

	/// <summary>
	/// Does nothing without a league, without tickets, while a request is pending, or while the
	/// offline reward panel is open. A reply without error moves the state to SEARCH; on error only
	/// the pending flag is cleared and the button stays as it was.
	/// </summary>
	public void ClickPvPStartBtn(GameObject go)
	{
		if (Global.Data.User.PvP != null && Global.Data.User.PvP.league != 0)
		{
			if (Global.Data.User.PvPTicket.Count < 1)
			{
				return;
			}
			if (isPvPGetNextData)
			{
				return;
			}
			if (Global.Manager.UI.Panel.IsActive(UI_PANEL.OFFLINE_REWARD_PANEL))
			{
				return;
			}
			isPvPGetNextData = true;
			Global.Data.User.PvPGetNext(delegate(Exception ex, AckBase pAck)
			{
				isPvPGetNextData = false;
				if (ex == null)
				{
					pvpStat = PVP_STAT.SEARCH;
					SetPvPBtnStats();
				}
			});
		}
	}

	/// <summary>
	/// Drops the found opponent and returns to waiting without a server call.
	/// </summary>
	private void ClickPvPCancelBtn(GameObject go)
	{
		Global.Data.User.pvpNext = null;
		pvpStat = PVP_STAT.WATING;
		SetPvPBtnStats();
	}

	private void ClickPvPTicketBuyBtn(GameObject go)
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PVP_TICKET_BUY_PANEL);
	}

	private void PlanetBtnClick()
	{
		HideMainMenu();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PLANET_SELECTION_PANEL);
	}

	private void PetBtnClick()
	{
		HideMainMenu();
		SetAlphaPanel(isVal: false);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GAME_INFO_PANEL, CHAR_INFO_PANEL_TYPE.PET);
	}

	/// <summary>
	/// Starts at most one queued job at a time; isJobing stays true until that job's callback runs.
	/// If starting throws, the flag is reset so the queue is not left blocked.
	/// </summary>
	private void ActionJob()
	{
		try
		{
			if (!isJobing)
			{
				if (jobs.Count >= 1)
				{
					isJobing = true;
					LevelUpJob job = jobs.Dequeue();
					StartCoroutine(job.LevelUp(delegate
					{
						isJobing = false;
					}));
				}
			}
		}
		catch (Exception)
		{
			isJobing = false;
		}
	}

	/// <summary>
	/// Hides all existing buttons, then activates one per unit in SortedPC order. Each button's
	/// sibling index is set to its sort position, so the grid shows that order. The helper, if any,
	/// goes last. Buttons for units no longer listed stay hidden rather than destroyed.
	/// </summary>
	public void SetCharInfoBtnGrp()
	{
		if (unitBtns == null)
		{
			unitBtns = new Dictionary<int, GameObject>();
			charItems = new List<BaseCharItem>();
		}
		else
		{
			foreach (KeyValuePair<int, GameObject> unitBtn in unitBtns)
			{
				unitBtn.Value.SetActive(value: false);
			}
		}
		int i = 0;
		int count = Global.Manager.UI.Data.SortedPC.Count;
		while (i < count)
		{
			App.Data.PC unit = Global.Data.User.PC[Global.Manager.UI.Data.SortedPC[i]];
			GameObject btn = AllocateCharInfoBtn("UI/Character/PCItem", unit);
			btn.transform.SetSiblingIndex(i);
			i++;
		}
		App.Data.Helper helper = Global.Data.User.Helper;
		if (helper != null)
		{
			helperGo = AllocateCharInfoBtn("UI/Character/HelperItem", helper);
			helperGo.transform.SetAsLastSibling();
		}
		charInfoBtnGrp.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>
	/// Reuses the button stored under unit.Idx, reparenting and re-initialising it. Otherwise it
	/// loads the prefab at path, names it after the Idx, and attaches a LevelUpJob wired to the
	/// shared queue and to the button's click and press events. Only new buttons join charItems and
	/// btnIcons, so each unit appears there once. A Helper is passed here as a PC.
	/// </summary>
	private GameObject AllocateCharInfoBtn(string path, App.Data.PC unit)
	{
		if (unitBtns.ContainsKey(unit.Idx))
		{
			Global.Manager.UI.Util.SetChild(charInfoBtnGrp, unitBtns[unit.Idx]);
			unitBtns[unit.Idx].GetComponent<BaseCharItem>().Init(unit.Idx);
			unitBtns[unit.Idx].SetActive(value: true);
			return unitBtns[unit.Idx];
		}
		GameObject source = Global.Manager.Resource.LoadUiResource(path);
		GameObject btn = Global.Manager.UI.Util.SetChild(charInfoBtnGrp, source);
		btn.name = unit.Idx.ToString();
		btn.GetComponent<BaseCharItem>().Init(unit.Idx);
		unitBtns.Add(unit.Idx, btn);
		charItems.Add(btn.GetComponent<BaseCharItem>());
		LevelUpJob levelUpJob = btn.AddComponent<LevelUpJob>();
		btnIcons.Add(btn);
		levelUpJob.Init(unit.Idx, btn, jobs);
		UIEventListener.Get(btn).onClick = levelUpJob.LvlUpBtnClick;
		UIEventListener.Get(btn).onPress = levelUpJob.LvlUpBtnPress;
		unitBtns[unit.Idx].SetActive(value: true);
		return unitBtns[unit.Idx];
	}

	public void HelperProcess(float process, float CoolTime, bool isReward)
	{
		if (helperGo != null)
		{
			helperGo.GetComponent<HelperItem>().ProcessBar(process, CoolTime, isReward);
		}
	}

	public void SetRefrashCharBtn(int charIdx)
	{
		if (unitBtns.ContainsKey(charIdx))
		{
			unitBtns[charIdx].GetComponent<BaseCharItem>().Init(charIdx);
		}
	}

	/// <summary>
	/// Helpers get a full Init; other units only redraw their level text.
	/// </summary>
	public void SetBtnLevelUp(int charIdx)
	{
		if (unitBtns.ContainsKey(charIdx))
		{
			if (Global.Manager.UI.Data.Unit[charIdx].isHelper)
			{
				unitBtns[charIdx].GetComponent<BaseCharItem>().Init(charIdx);
			}
			else
			{
				unitBtns[charIdx].GetComponent<BaseCharItem>().SetLevelText();
			}
		}
	}

	public void SetBtnGradeUp(int charIdx)
	{
		if (unitBtns.ContainsKey(charIdx))
		{
			if (Global.Manager.UI.Data.Unit[charIdx].isHelper)
			{
				unitBtns[charIdx].GetComponent<BaseCharItem>().Init(charIdx);
			}
			else
			{
				unitBtns[charIdx].GetComponent<BaseCharItem>().SetGradeText();
			}
		}
	}

	/// <summary>
	/// Hides the panel through alpha while info panels are open, leaving its objects active.
	/// </summary>
	public void SetAlphaPanel(bool isVal)
	{
		if (isVal)
		{
			uiPanel.alpha = 1f;
		}
		else
		{
			uiPanel.alpha = 0f;
		}
	}

	public void IsAbleCharacterLevelUp()
	{
		for (int i = 0; i < charItems.Count; i++)
		{
			charItems[i].IsAbleLevelUp();
		}
	}

	/// <summary>
	/// Loops for as long as the panel lives. While buff 17's end time is ahead, it first tries the
	/// button with Idx 3001 after 0.07 seconds, and on success loops again at once without the
	/// one-second wait. Otherwise it tries the other active buttons in ascending Idx, skipping
	/// units at max level or lacking gold for the next level and switching off their auto mode. The
	/// first success restarts the loop at once. After the buff ends, every job's auto mode is reset
	/// a single time.
	/// </summary>
	private IEnumerator AutoLevelUp()
	{
		while (true)
		{
			if (Global.Manager.UI.Data.BuffShop[17] != null && Global.Manager.UI.Data.BuffShop[17].BuffShopItem != null)
			{
				DateTime now = Global.Utils.ToLocalTime();
				DateTime endTime = Global.Utils.ToLocalTime((long)Global.Manager.UI.Data.BuffShop[17].BuffShopItem.TTL);
				if (endTime.CompareTo(now) > 0)
				{
					bool? isSuccessLevelUp = null;
					if (unitBtns.TryGetValue(3001, out GameObject helper))
					{
						yield return StartCoroutine(ProcessAutoLevelUp(helper, delegate(bool success)
						{
							isSuccessLevelUp = success;
						}, 0.07f));
						while (!isSuccessLevelUp.HasValue)
						{
							yield return null;
						}
						if (isSuccessLevelUp.Value)
						{
							continue;
						}
					}
					// Button 3001 is left out because it was tried above, and hidden buttons are
					// skipped.
					List<GameObject> unitBtnList = (from o in unitBtns.Values
						where o.GetComponent<BaseCharItem>().Idx != 3001 && o.activeInHierarchy
						select o).ToList();
					unitBtnList.Sort((GameObject o, GameObject o1) => o.GetComponent<BaseCharItem>().Idx.CompareTo(o1.GetComponent<BaseCharItem>().Idx));
					isSuccessLevelUp = null;
					foreach (GameObject go in unitBtnList)
					{
						int idx = go.GetComponent<BaseCharItem>().Idx;
						LevelUpJob levelUpJop = go.GetComponent<LevelUpJob>();
						int level = Global.Manager.UI.Data.Unit[idx].Base.Level;
						// A table cap of 1000 with a stat bonus of 200 stops auto level-up at
						// level 1200.
						int max_level = (int)Singleton<Manager>.Inst.Reader.CONST["CHAR_MAX_LEVEL"].Value + (int)Global.Data.User.GetPlayerReadStats()[STATS.MAX_CHAR_LV];
						if (max_level <= level)
						{
							if (levelUpJop.isAutoLevelUp)
							{
								levelUpJop.AutoLevelUp(isAuto: false);
							}
						}
						else
						{
							BigInteger curCost = Global.Data.User.Assets[ASSET.GOLD].Value;
							BigInteger cost = Global.Manager.UI.Data.Unit[idx].GetLevelUpCost(level);
							if (curCost >= cost)
							{
								yield return StartCoroutine(ProcessAutoLevelUp(go, delegate(bool success)
								{
									isSuccessLevelUp = success;
								}, 0f));
								while (!isSuccessLevelUp.HasValue)
								{
									yield return null;
								}
								if (isSuccessLevelUp.Value)
								{
									break;
								}
							}
							else if (levelUpJop.isAutoLevelUp)
							{
								levelUpJop.AutoLevelUp(isAuto: false);
							}
						}
					}
					// A success in the list loops again immediately; otherwise the loop waits one
					// second.
					if (isSuccessLevelUp.HasValue && isSuccessLevelUp.Value)
					{
						continue;
					}
				}
				else if (isAutoLevelUp)
				{
					isAutoLevelUp = false;
					foreach (KeyValuePair<int, GameObject> unitBtn in unitBtns)
					{
						unitBtn.Value.GetComponent<LevelUpJob>().AutoLevelUp(isAuto: false);
					}
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Turns on the job's auto mode the first time, which also resets its auto weight. It then
	/// waits waitTime and runs the job's own weighted auto step, passing its result to cb.
	/// </summary>
	private IEnumerator ProcessAutoLevelUp(GameObject go, Action<bool> cb, float waitTime)
	{
		LevelUpJob levelUpJop = go.GetComponent<LevelUpJob>();
		if (!levelUpJop.isAutoLevelUp)
		{
			isAutoLevelUp = true;
			levelUpJop.AutoLevelUp(isAuto: true);
		}
		yield return new WaitForSeconds(waitTime);
		yield return StartCoroutine(levelUpJop.ProcessAutoLevelUp(cb));
	}

	/// <summary>
	/// Toggles every tweener in group 20 together, fetching the tweener list again on each call.
	/// Does nothing while no menu entries exist.
	/// </summary>
	private void MainMenuBtnClick()
	{
		if (menus.Count <= 0)
		{
			return;
		}
		mTweens = base.gameObject.GetComponentsInChildren<UITweener>();
		if (mTweens.Length != 0)
		{
			int i = 0;
			for (int count = mTweens.Length; i < count; i++)
			{
				UITweener tweener = mTweens[i];
				if (tweener.tweenGroup == 20)
				{
					if (isMainMenuVisible)
					{
						tweener.PlayReverse();
					}
					else
					{
						tweener.PlayForward();
					}
				}
			}
			isMainMenuVisible = !isMainMenuVisible;
		}
	}

	private void CharInfoPanelBtnClick()
	{
		HideMainMenu();
		SetAlphaPanel(isVal: false);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GAME_INFO_PANEL, CHAR_INFO_PANEL_TYPE.CHAR);
	}

	private void ArmsInfoPanelBtnClick()
	{
		HideMainMenu();
		SetAlphaPanel(isVal: false);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GAME_INFO_PANEL, CHAR_INFO_PANEL_TYPE.WEAPON);
	}

	private void DungeonInfoBtnClick()
	{
		HideMainMenu();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_PANEL);
	}

	private void PvPBtnClick()
	{
		HideMainMenu();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PVP_PANEL);
	}

	private void CapsuleKingdomBtnClick()
	{
		HideMainMenu();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CK_PANEL);
	}

	/// <summary>
	/// The first open after the hot deal TTL changes saves the new TTL and passes 0 to the shop
	/// panel. Later opens pass 1 while the goodnight alarm is on, and no argument otherwise.
	/// </summary>
	private void ShopInfoBtnClick()
	{
		HideMainMenu();
		SetAlphaPanel(isVal: false);
		App.Net.HotDeal data = Global.Data.User.HotDeal;
		if (data.TTL != GetHotDealTTL())
		{
			SaveHotDealTTL(data.TTL);
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 0);
		}
		else if (currentGoodnightAlarmState)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 1);
		}
		else
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL);
		}
	}

	private void RetrunBtnClick()
	{
		HideMainMenu();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RETRUN_PANEL);
	}

	/// <summary>
	/// Closes the menu through the same toggle, only when it is open, so calling it when closed has
	/// no effect.
	/// </summary>
	public void HideMainMenu()
	{
		if (isMainMenuVisible)
		{
			MainMenuBtnClick();
		}
	}

	/// <summary>
	/// Plays tween group 30 forward to show and in reverse to hide, reusing the cached tweener list
	/// when one was already fetched.
	/// </summary>
	public void OnShowRewardInventory(bool is_show)
	{
		if (mTweens == null || mTweens.Length <= 0)
		{
			mTweens = base.gameObject.GetComponentsInChildren<UITweener>();
		}
		if (mTweens.Length != 0)
		{
			int i = 0;
			for (int count = mTweens.Length; i < count; i++)
			{
				UITweener tweener = mTweens[i];
				if (tweener.tweenGroup == 30)
				{
					if (is_show)
					{
						tweener.PlayForward();
					}
					else
					{
						tweener.PlayReverse();
					}
				}
			}
		}
	}

	/// <summary>
	/// Plays the button's sound if it has one, then dispatches on the clicked object's name, so
	/// these scene object names must stay as listed.
	/// </summary>
	private void EventController(GameObject go)
	{
		EFUISoundPlay soundPlay = go.GetComponent<EFUISoundPlay>();
		if (soundPlay != null)
		{
			soundPlay.OnApply();
		}
		switch (go.name)
		{
		case "GameSpd":
			GameSpeendBtnClick();
			break;
		case "RunSpd":
			GameRunBtnClick();
			break;
		case "ShopInfoBtn":
			ShopInfoBtnClick();
			break;
		case "ReturnBtn":
		case "PlanetReturnBtn":
			RetrunBtnClick();
			break;
		}
	}

	/// <summary>
	/// UIButton onClick lists are cleared before adding, so repeated Init calls do not stack
	/// handlers.
	/// </summary>
	private void SetEvent()
	{
		UIEventListener.Get(speedBtnObj).onClick = EventController;
		UIEventListener.Get(runBuffObj).onClick = EventController;
		UIEventListener.Get(shopInfoPanelBtn).onClick = EventController;
		UIEventListener.Get(returnBtn).onClick = EventController;
		UIEventListener.Get(returnBtnPlanet).onClick = EventController;
		charPanelBtn.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(charPanelBtn.GetComponent<UIButton>().onClick, CharInfoPanelBtnClick);
		weaponPanelBtn.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(weaponPanelBtn.GetComponent<UIButton>().onClick, ArmsInfoPanelBtnClick);
		menuBtnGrp.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(menuBtnGrp.GetComponent<UIButton>().onClick, MainMenuBtnClick);
		InitGuildGiftInfo();
	}

	private void RemoveEvent()
	{
		UIEventListener.Get(speedBtnObj).onClick = null;
		UIEventListener.Get(shopInfoPanelBtn).onClick = null;
		UIEventListener.Get(returnBtn).onClick = null;
		UIEventListener.Get(returnBtnPlanet).onClick = null;
	}

	/// <summary>
	/// The tween restarts only when the alarm turns on after being off; while it stays on, later
	/// calls return early.
	/// </summary>
	public void SetTransAlarm()
	{
		if (weaponTransAlarm == null)
		{
			weaponTransAlarm = weaponPanelBtn.transform.Find("AlarmGrp").gameObject;
		}
		if (!Global.Manager.UI.Util.CheckWeaponTransAlarm())
		{
			weaponTransAlarm.SetActive(value: false);
			currentTransAlarmState = false;
		}
		else
		{
			if (currentTransAlarmState)
			{
				return;
			}
			currentTransAlarmState = true;
			weaponTransAlarm.SetActive(value: true);
			UITweener tweener = weaponTransAlarm.GetComponent<UITweener>();
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}

	public void SetHotDealAlarm()
	{
		if (hotDealAlarm == null)
		{
			hotDealAlarm = shopInfoPanelBtn.transform.Find("AlarmGrp").gameObject;
		}
		App.Net.HotDeal hotDeal = Global.Data.User.HotDeal;
		// The alarm starts once when a deal has a TTL that is still ahead of the current time. The
		// state flag keeps the tween from restarting on later calls.
		if (hotDeal.TTL > 0 && hotDeal.TTL - Global.Utils.Secs() > 0)
		{
			if (currentHotDealAlarmState)
			{
				return;
			}
			currentHotDealAlarmState = true;
			hotDealAlarm.SetActive(value: true);
			UITweener tweener = hotDealAlarm.GetComponent<UITweener>();
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
		else
		{
			// The hot-deal and goodnight alarms share one AlarmGrp, so it is hidden only when the
			// goodnight alarm is off as well.
			currentHotDealAlarmState = false;
			if (!currentGoodnightAlarmState)
			{
				hotDealAlarm.SetActive(value: false);
			}
		}
	}

	public void SaveHotDealTTL(long ttl)
	{
		// The key includes the user Uid, so each account keeps its own last-seen TTL.
		PlayerPrefs.SetString("HotDealTTL" + Global.Data.User.Uid, ttl.ToString());
	}

	/// <summary>
	/// Returns 0 when nothing was saved or the saved text does not parse.
	/// </summary>
	private long GetHotDealTTL()
	{
		string saved = PlayerPrefs.GetString("HotDealTTL" + Global.Data.User.Uid);
		long result = 0L;
		long.TryParse(saved, out result);
		return result;
	}

	/// <summary>
	/// The hot deal alarm has priority: while it is shown, this returns without changing the
	/// goodnight flag. Otherwise it follows CheckGoodnight, replaying the tween on each call that
	/// finds it true.
	/// </summary>
	public void SetGoodnightAlarm()
	{
		if (hotDealAlarm == null)
		{
			hotDealAlarm = shopInfoPanelBtn.transform.Find("AlarmGrp").gameObject;
		}
		if (!Global.Info.GoodnightAlarmActive)
		{
			currentGoodnightAlarmState = false;
			if (!currentHotDealAlarmState)
			{
				hotDealAlarm.SetActive(value: false);
			}
		}
		else
		{
			if (currentHotDealAlarmState)
			{
				return;
			}
			if (CheckGoodnight())
			{
				currentGoodnightAlarmState = true;
				hotDealAlarm.SetActive(value: true);
				UITweener tweener = hotDealAlarm.GetComponent<UITweener>();
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
			else
			{
				currentGoodnightAlarmState = false;
				hotDealAlarm.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Requires party level of at least SleepMode_Level_Limit, then compares the default available
	/// minutes with the used minutes, both converted to seconds. Default 480 and used 300 leave
	/// 10800 seconds, so the result is true. The shop entry is looked up when info has no
	/// ByteBuffer, but it does not enter the result.
	/// </summary>
	private bool CheckGoodnight()
	{
		int levelLimit = (int)Singleton<Manager>.Inst.Reader.CONST["SleepMode_Level_Limit"].Value;
		int partyLv = Global.Data.User.PartyLv;
		if (levelLimit > partyLv)
		{
			return false;
		}
		if (info.ByteBuffer == null)
		{
			info = GetShopItem();
		}
		long usedTime = Global.Data.User.Sleep.usedTimeMinute * 60;
		long availableTime = (long)Singleton<Manager>.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value * 60;
		long remainTime = availableTime - usedTime;
		if (0 < remainTime)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the first INSTANT_TIME entry in the table's enumeration order, or a default CShop
	/// when there is none.
	/// </summary>
	private CShop GetShopItem()
	{
		CShop result = default(CShop);
		foreach (KeyValuePair<int, CShop> shop in Singleton<Manager>.Inst.Reader.Shop)
		{
			CShop value = shop.Value;
			if ((StoreType)value.Type == StoreType.INSTANT_TIME)
			{
				result = value;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Success decodes and stores the raid data and opens the raid panel with it. __raid_closed
	/// opens the panel with no data. Any other result shows an error popup using result as a text
	/// key.
	/// </summary>
	public void LoadRaidPanel(string result, string reply)
	{
		if (result == "success")
		{
			RaidBossInfo.Ack ack = NJson.Decode<RaidBossInfo.Ack>(reply);
			Global.Data.User.RaidInfo = ack;
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_PANEL, ack);
		}
		else if (result == "__raid_closed")
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_PANEL);
		}
		else
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
		}
	}

	/// <summary>
	/// Applies only on iPhone X layouts. It insets the left anchor by the offset and the right
	/// anchor by its negative, and moves the PvP tween end left by the offset from the x read on
	/// the first call.
	/// </summary>
	private void SetScreenResolution()
	{
		if (Global.IsIPhoneX())
		{
			TweenPosition tween = pvpBtnGrp.GetComponent<TweenPosition>();
			if (isFirst)
			{
				isFirst = false;
				if ((bool)tween)
				{
					originalOffset = tween.to.x;
				}
			}
			UIWidget widget = leftAnchorPivotObject.GetComponent<UIWidget>();
			widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
			widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1f);
			if ((bool)tween)
			{
				tween.to = new Vector3(originalOffset - Global.IPhoneXOffset, 0f);
			}
		}
	}

	/// <summary>
	/// Builds menus in enum order, leaving out Planet while a planet is played. Each button's index
	/// equals its MENU_ORDER value, and buttons without an entry are hidden. Visible buttons are
	/// then packed leftward from the Pet button's x, one gap per slot; without Planet,
	/// CapsuleKingdom is placed two gaps left of Pet. Tween from and to x are set to the new x, so
	/// slide tweens keep the packed layout. Needs at least two buttons.
	/// </summary>
	private void SetMenuBtn()
	{
		if (menus == null)
		{
			menus = new List<MENU_ORDER>();
		}
		menus.Clear();
		for (int i = 0; i < 6; i++)
		{
			switch ((MENU_ORDER)i)
			{
			case MENU_ORDER.Pet:
				menus.Add(MENU_ORDER.Pet);
				break;
			case MENU_ORDER.Dungeon:
				menus.Add(MENU_ORDER.Dungeon);
				break;
			case MENU_ORDER.Planet:
				if (!Global.Data.User.IsPlayingPlanet)
				{
					menus.Add(MENU_ORDER.Planet);
				}
				break;
			case MENU_ORDER.CapsuleKingdom:
				menus.Add(MENU_ORDER.CapsuleKingdom);
				break;
			case MENU_ORDER.DefenseBattle:
				menus.Add(MENU_ORDER.DefenseBattle);
				break;
			case MENU_ORDER.PvP:
				menus.Add(MENU_ORDER.PvP);
				break;
			}
		}
		for (int btnCount = 0; btnCount < menuBtns.Count; btnCount++)
		{
			menuBtns[btnCount].SetActive(value: false);
			// Looks for the entry whose enum value equals this button's index.
			int menuIndex = menus.FindIndex((MENU_ORDER order) => (int)order == btnCount);
			if (menuIndex < 0)
			{
				continue;
			}
			menuBtns[btnCount].SetActive(value: true);
			MakeMenuBtn(menuBtns[btnCount].gameObject, menus[menuIndex]);
		}
		if (menuButtonGapX == 0f)
		{
			menuButtonGapX = Mathf.Abs(menuBtns[0].transform.localPosition.x - menuBtns[1].transform.localPosition.x);
		}
		int j = 0;
		int position = 0;
		for (; j < menus.Count; j++)
		{
			Transform transform = menuBtns[(int)menus[j]].transform;
			transform.localPosition = new Vector3(menuBtns[(int)menus[0]].transform.localPosition.x - menuButtonGapX * (float)position, transform.localPosition.y, transform.localPosition.z);
			transform.GetComponent<TweenPosition>().from = new Vector3(transform.localPosition.x, transform.GetComponent<TweenPosition>().from.y, transform.GetComponent<TweenPosition>().from.z);
			transform.GetComponent<TweenPosition>().to = new Vector3(transform.localPosition.x, transform.GetComponent<TweenPosition>().to.y, transform.GetComponent<TweenPosition>().to.z);
			position++;
		}
	}

	/// <summary>
	/// Binds the click handler for each entry and passes the entry itself to Init.
	/// </summary>
	private void MakeMenuBtn(GameObject go, MENU_ORDER menu)
	{
		MainPanelMenuButton menuButton = go.GetComponent<MainPanelMenuButton>();
		switch (menu)
		{
		case MENU_ORDER.Pet:
			menuButton.Init(menu, PetBtnClick);
			break;
		case MENU_ORDER.Dungeon:
			menuButton.Init(menu, DungeonInfoBtnClick);
			break;
		case MENU_ORDER.CapsuleKingdom:
			menuButton.Init(menu, CapsuleKingdomBtnClick);
			break;
		case MENU_ORDER.Planet:
			menuButton.Init(menu, PlanetBtnClick);
			break;
		case MENU_ORDER.DefenseBattle:
			menuButton.Init(menu, OnClickButtonDefenseBattle);
			break;
		case MENU_ORDER.PvP:
			menuButton.Init(menu, PvPBtnClick);
			break;
		}
	}

	public void CloseMenuGuideTextSpeechBubbles()
	{
		for (int i = 0; i < menuBtns.Count; i++)
		{
			if (menuBtns[i].activeSelf)
			{
				MainPanelMenuButton menuButton = menuBtns[i].GetComponent<MainPanelMenuButton>();
				if ((bool)menuButton)
				{
					menuButton.HideGuideText();
				}
			}
		}
	}

	/// <summary>
	/// The badge stays off until the ScenarioReborn count is at least 1. After that, it shows while
	/// dungeon tickets are at or above Dungeon_Ticket_Max.
	/// </summary>
	public void SetNotify()
	{
		if (Global.Data.User.ScenarioReborn.count < 1)
		{
			if ((bool)menuBtnGrp)
			{
				menuBtnGrp.transform.Find("AlarmGrp").gameObject.SetActive(value: false);
			}
		}
		else if ((bool)menuBtnGrp)
		{
			menuBtnGrp.transform.Find("AlarmGrp").gameObject.SetActive(Global.Manager.UI.Data.Dungeon.ticket >= Singleton<Manager>.Inst.Reader.CONST["Dungeon_Ticket_Max"].Value);
		}
	}

	public void ResetReturnBtn()
	{
		ShowReturnBtn(Global.Data.User.NowMax + 1 >= Global.Info.RebornMinStage);
	}

	/// <summary>
	/// Only the button for the current battle mode can show; in other modes both stay hidden.
	/// </summary>
	public void ShowReturnBtn(bool show)
	{
		returnBtn.gameObject.SetActive(show && Global.Manager.Battle.Now.Mode == GAME_MODE.SCENARIO);
		returnBtnPlanet.gameObject.SetActive(show && Global.Manager.Battle.Now.Mode == GAME_MODE.PLANET);
	}

	/// <summary>
	/// Shows the connecting overlay and fetches defense wave data. The defense panel opens only on
	/// success, and the overlay is closed whenever the reply callback runs.
	/// </summary>
	private void OnClickButtonDefenseBattle()
	{
		Global.Manager.UI.Panel.ShowSmallConnectingPanel();
		Singleton<ApiTrans>.Inst.Push(new MineWaveGet.Req(), delegate(string result, string reply, ReqBase reqBase)
		{
			if (result == "success")
			{
				MineWaveGet.Ack ack = NJson.Decode<MineWaveGet.Ack>(reply);
				Global.Data.User.DefenseBattleInfo = ack.data;
				Global.Data.User.DefenseBattleRevivalCount = ack.revivalCount;
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_PANEL);
			}
			Global.Manager.UI.Panel.EndSmallConnectingPanel();
		});
	}

	public void SetPanelEnabled(bool b)
	{
		container.SetActive(b);
	}

	/// <summary>
	/// Adds the click handler once, then refreshes the count on every call.
	/// </summary>
	private void InitGuildGiftInfo()
	{
		if (isGuildGiftInfoInit.Equals(0))
		{
			isGuildGiftInfoInit = 1;
			EventDelegate.Add(guildGiftInfo.Button.onClick, OnClickButtonGuildGiftInfo);
		}
		SetGuildGiftInfo();
	}

	/// <summary>
	/// Marks guild data visible before requesting guild info. A failed reply shows a popup keyed by
	/// the result; a good one opens the guild panel with the decoded data and 3. Exceptions thrown
	/// while sending are shown the same way.
	/// </summary>
	private void OnClickButtonGuildGiftInfo()
	{
		try
		{
			Global.Data.Guild.Visible = true;
			Global.Manager.UI.Panel.ShowSmallConnectingPanel();
			Singleton<ApiTrans>.Inst.Push(new GuildInfoGet.Req(), delegate(string result, string reply, ReqBase reqbase)
			{
				Global.Manager.UI.Panel.EndSmallConnectingPanel();
				if (result != "success")
				{
					Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
				}
				else
				{
					GuildInfoGet.Ack guildInfo = NJson.Decode<GuildInfoGet.Ack>(reply);
					Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_PANEL, guildInfo, 3);
				}
			});
		}
		catch (Exception e)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
		}
	}

	/// <summary>
	/// Counts inbox entries of category 15 or 16 in state 1. Without a guild id or UUID, the count
	/// stays 0, which hides the badge.
	/// </summary>
	public void SetGuildGiftInfo()
	{
		int count = 0;
		if (Global.Data.User.Guild == 0L || Global.Data.User.GuildUUID == string.Empty)
		{
			guildGiftInfo.SetData(count);
			return;
		}
		List<InBox> inboxList = Global.Data.User.InboxList;
		for (int i = 0; inboxList != null && i < inboxList.Count; i++)
		{
			if (inboxList[i].category == 15 || inboxList[i].category == 16)
			{
				if (inboxList[i].state == 1)
				{
					count++;
				}
			}
		}
		guildGiftInfo.SetData(count);
	}
}
