using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Data
{
	/// <summary>
	/// The player's account as the client holds it (Global.Data.User). Init fills it from the
	/// AccountGet reply; later replies update it through the methods below. While a planet is being
	/// played, Stage, NowMax, MaxLv, Reborn, Slots, Rage and StageReward are that planet's; the
	/// Scenario* members are always the main campaign's.
	/// </summary>
	public class User
	{
		public delegate void OnRecv(Exception ex, App.Net.AckBase pAck = null);

		// Event ==================================================================================
		public delegate void LevelUpDelegate(int charIdx, int level, int type);
		public event LevelUpDelegate LevelUpEvt;

		public delegate void GradeUpDelegate(int charIdx, object param);
		public event GradeUpDelegate GradeUpEvt;

		public delegate void SkillUpDelegate(int charIdx, object param);
		public event SkillUpDelegate SkillUpEvt;

		public delegate void WeaponSwapDelegate(int charIdx, object param);
		public event WeaponSwapDelegate WeaponSwapEvt;

		public delegate void AssetDelegate(App.Enum.ASSET type, Core.BigInt.BigInteger value);
		public event AssetDelegate AssetEvt;

		public delegate void AddUnitDeletatee(int charIdx, int unitType);
		public event AddUnitDeletatee AddUnitEvt;

		public delegate void AddWeaponDeletatee(int idx, int count);
		public event AddWeaponDeletatee AddWeaponEvt;

		public delegate void AddBoxDelegatee(int idx, int count);
		public event AddBoxDelegatee AddBoxEvt;

		public delegate void InboxDelegate(int cnt);
		public event InboxDelegate InboxEvt;

		public delegate void AchienementDelegatee();
		public event AchienementDelegatee AddAchiEvt;

		/// <summary>
		/// Drops every listener; a new scene binds its own.
		/// </summary>
		public void ResetEvent()
		{
			LevelUpEvt = null;
			GradeUpEvt = null;
			SkillUpEvt = null;
			WeaponSwapEvt = null;
			AssetEvt = null;
			AddUnitEvt = null;
			AddWeaponEvt = null;
			AddBoxEvt = null;
			InboxEvt = null;
			AddAchiEvt = null;
		}

		public void OnLevelUp(int charIdx, int level, int type)
		{
			if (LevelUpEvt != null)
				LevelUpEvt(charIdx, level, type);
		}

		/// <summary>
		/// grade -1 tells the listeners that the unit was rebuilt (karma reset).
		/// </summary>
		public void OnGradeUp(int charIdx, int grade)
		{
			if (GradeUpEvt != null)
				GradeUpEvt(charIdx, grade);
		}

		public void OnSkillUp(int charIdx, int skillIdx)
		{
			if (SkillUpEvt != null)
				SkillUpEvt(charIdx, skillIdx);
		}

		public void OnWeaponSwap(int charIdx, int weaponIdx)
		{
			if (WeaponSwapEvt != null)
				WeaponSwapEvt(charIdx, weaponIdx);
		}

		/// <summary>
		/// Raised by Asset on every change.
		/// </summary>
		public void OnAsset(App.Enum.ASSET type, Core.BigInt.BigInteger value)
		{
			if (AssetEvt != null)
				AssetEvt(type, value);
		}

		public void OnAddUnit(int charIdx, int unitType)
		{
			if (AddUnitEvt != null)
				AddUnitEvt(charIdx, unitType);
		}

		public void OnAddBox(int idx, int count)
		{
			if (AddBoxEvt != null)
				AddBoxEvt(idx, count);
		}

		public void OnInbox(int cnt)
		{
			if (InboxEvt != null)
				InboxEvt(cnt);
		}

		public void OnAchieve()
		{
			if (AddAchiEvt != null)
				AddAchiEvt();
		}
		// ========================================================================================

		/// <summary>
		/// Options kept on the device only (Global.Info.LocalOption, saved as JSON).
		/// </summary>
		public class LocalOpiton
		{
			public bool FBShareOndayDeny;
			public bool FBShareEveryDeny;
		}

		/// <summary>
		/// Rebirth booked for a stage: Planet/Scenario Load rebirths on its own when the stage is
		/// reached, with the bonus (diamond) reward when isBonus.
		/// </summary>
		public class ReturnReservation
		{
			public bool isReturnReservation;
			public int reservationStage;
			public bool isBonus;
		}

		// ActionLimitCount types of the gold dungeon reward re-roll.
		protected const int ACTION_LIMIT_REROLL_GEM = 1;
		protected const int ACTION_LIMIT_REROLL_ADS = 2;
		// App.Net.Mileage types of the weapon reforge mileages.
		protected const int MILEAGE_REFORGE = 1;
		protected const int MILEAGE_REFORGE_HOLY = 2;

		protected App.Net.Account account;
		protected Dictionary<App.Enum.ASSET, Asset> assets = new Dictionary<App.Enum.ASSET, Asset>();
		protected Dictionary<long, App.Data.Pet> pets = new Dictionary<long, App.Data.Pet>();
		protected Dictionary<int, App.Data.PC> party = new Dictionary<int, App.Data.PC>();
		protected List<int> partySlots = new List<int>();
		protected Dictionary<int, App.Game.GameStats.Result> gameStats = new Dictionary<int, App.Game.GameStats.Result>();
		protected ShopBuffMap shopBuff = new ShopBuffMap();
		protected Core.BigInt.BigInteger totalHP;
		protected ReturnReservation returnReservation = new ReturnReservation();
		protected App.Net.MineMember[] frontLines;
		protected App.Net.MineMember[] backLines;
		protected App.Net.MineRanking defModeRankPrevious;
		protected App.Net.MineRanking defModeRankCurrent;

		public bool IsLoaded { get; protected set; }

		// Play state kept by the screens and game modes between scenes.
		public int CurrentDungeon;
		public int RaidIndex;
		public App.Net.RaidBossInfo.Ack RaidInfo;
		public App.Net.RaidBossBegin.Ack RaidBegin;
		public App.Net.KingdomBegin.Ack CKBegin;
		public App.Net.Kingdom KingdomInfo;
		public App.Net.PvPNextGet.Ack pvpNext;
		public App.Net.PvPGameStart.Ack pvpInfo;
		public App.Net.MineData DefenseBattleInfo;
		public int DefenseBattleRevivalCount;
		public bool isDefenseBattleFirstLevelStart;
		public int eggIdxLatest;
		public List<App.Net.InBox> InboxList;
		public string GuildUUID = string.Empty;

		/// <summary>
		/// Takes the account of the AccountGet reply. Every asset kind exists afterwards (0 when the
		/// server sent none), and each character, helper and pet gets its game-side object as Tag.
		/// </summary>
		public void Init(App.Net.Account account)
		{
			this.account = account;

			assets = new Dictionary<App.Enum.ASSET, Asset>();
			foreach (App.Enum.ASSET type in System.Enum.GetValues(typeof(App.Enum.ASSET)))
			{
				assets[type] = new Asset(type, new Core.BigInt.BigInteger("0"));
			}
			foreach (var kv in account._assets)
			{
				App.Enum.ASSET type = (App.Enum.ASSET)Convert.ToInt32(kv.Key);
				assets[type] = new Asset(type, new Core.BigInt.BigInteger(kv.Value));
			}

			if (account.nick == null) account.nick = string.Empty;
			if (account.stageReward == null) account.stageReward = new App.Net.StringMap<App.Net.StageReward>();
			if (account.tutorial == null) account.tutorial = new List<int>();
			if (account.startDash == null) account.startDash = new App.Net.StringMap<App.Net.StartDash>();
			if (account.waitGuild == null) account.waitGuild = new App.Net.StringMap<long>();
			if (account.mythWeaponPoint == null) account.mythWeaponPoint = new App.Net.MythWeaponPointMap();
			if (account.fbPost == null) account.fbPost = new App.Net.Account.JoinItem();
			if (account.transcendence == null) account.transcendence = new App.Net.Transcendence();
			if (account.guild.donation == null) account.guild.donation = new App.Net.Account.Guild.Donation();
			totalHP = new Core.BigInt.BigInteger(string.IsNullOrEmpty(account.totalHp) ? "0" : account.totalHp);

			foreach (var kv in account.characters)
			{
				kv.Value.SetTag(new App.Data.PC(kv.Value));
			}
			foreach (var kv in account.helpers)
			{
				kv.Value.SetTag(new App.Data.Helper(kv.Value));
			}
			pets = new Dictionary<long, App.Data.Pet>();
			foreach (var kv in account.pets)
			{
				App.Data.Pet pet = new App.Data.Pet(kv.Value);
				kv.Value.SetTag(pet);
				pets[kv.Value.petId] = pet;
			}
			foreach (var kv in account.weaponInven)
			{
				kv.Value.SetMap(account.weaponInven);
				kv.Value.Init();
			}

			partySlots = new List<int>();
			party = new Dictionary<int, App.Data.PC>();
			frontLines = null;
			backLines = null;
			ModifyStats();
			IsLoaded = true;
			// A member's guild is loaded at login (the panels tell membership by GuildUUID, which its reply sets).
			if (account.guild.gid != 0)
				Global.Data.Guild.Get(null);
		}

		// Account ================================================================================
		public string Uid { get { return account != null ? account.uid : null; } }
		public string Nick { get { return account.nick; } }
		public int PartyLv { get { return account.partyLv; } }
		public int Market { get { return App.Const.Market; } }
		public string Nation { get { return Global.Info.Language; } }
		public List<int> Tutorial { get { return account.tutorial; } }
		public App.Net.Option Option { get { return account.option; } }
		public App.Net.StringMap<int> Platforms { get { return account.platform; } }
		public App.Net.Sleep Sleep { get { return account.sleep; } }
		public App.Net.Account.JoinItem FbPost { get { return account.fbPost; } set { account.fbPost = value; } }
		public App.Net.AchievementMap Achievements { get { return account.achieves; } }
		public App.Net.StringMap<App.Net.StartDash> StartDash { get { return account.startDash; } }
		public long GoldFeverBonusDate { get { return account.goldFeverBonusDate; } set { account.goldFeverBonusDate = value; } }
		public long GoldFeverUpgradeBonusDate { get { return account.goldFeverUpgradeBonusDate; } set { account.goldFeverUpgradeBonusDate = value; } }
		public long PetFoodFeverBonusDate { get { return account.petFoodFeverBonusDate; } set { account.petFoodFeverBonusDate = value; } }

		public void UpdateNick(string nick)
		{
			account.nick = nick;
		}

		public App.Enum.ACCOUNT_STATE GetAccountState()
		{
			return account.accountState;
		}

		public void SetAccountState(App.Enum.ACCOUNT_STATE state)
		{
			account.accountState = state;
		}

		/// <summary>
		/// Stores the link only when the server linked this account (uid 0); another uid means the
		/// platform id already belongs to another account.
		/// </summary>
		public void PlatformAuthLinkResp(string result, string reply, App.Net.ReqBase reqBase)
		{
			if (result != "success" || reply == null)
				return;
			App.Net.PlatformAuthLink.Ack ack = Core.Utils.NJson.Decode<App.Net.PlatformAuthLink.Ack>(reply);
			if (ack.uid != 0)
				return;
			App.Net.PlatformAuthLink.Req req = (App.Net.PlatformAuthLink.Req)reqBase;
			account.platform[req.authType] = 1;
		}

		/// <summary>
		/// Device notifications (sleep mode end) are not part of this build.
		/// </summary>
		public void RegisterNotification(bool flag)
		{
		}

		// Assets =================================================================================
		public Dictionary<App.Enum.ASSET, Asset> Assets { get { return assets; } }

		public Core.BigInt.BigInteger TotalHP { get { return totalHP; } set { totalHP = value; } }

		/// <summary>
		/// Diamonds for the bonus rebirth: the rebirth karma in REBORN_REWARD_UNIT steps (rounded up)
		/// times REBORN_REWARD_PRICE, at most REBORN_REWARD_MAX; a running karma shop event sets its
		/// own price.
		/// </summary>
		public Core.BigInt.BigInteger GetPrice()
		{
			Core.BigInt.BigInteger karma = Global.Manager.Battle.Now.RebornReward(false, true);
			float unit = Table.Manager.Inst.Reader.CONST["REBORN_REWARD_UNIT"].Value;
			int price = (int)Table.Manager.Inst.Reader.CONST["REBORN_REWARD_PRICE"].Value;
			int max = (int)Table.Manager.Inst.Reader.CONST["REBORN_REWARD_MAX"].Value;

			Core.BigInt.BigInteger sum = (karma / unit).Ceil() * price;
			if (sum > max)
				sum = max;

			if (Global.Info.Events != null)
			{
				int eventPrice = Global.Info.Events.GetPrice(App.Enum.SHOP_EVENT.KARMA, 0, sum.IntValue());
				if (eventPrice != 0)
					sum = eventPrice;
			}
			return sum;
		}

		// Scenario / planet progress =============================================================
		protected App.Net.Account.Planet PlayingPlanet
		{
			get { return account.planets.Find(p => p.state == App.Enum.PLANET_STATE_TYPE.PLAYING); }
		}

		public bool IsPlayingPlanet { get { return PlayingPlanet != null; } }

		public int CurrentPlanetIndex
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				return planet != null ? planet.planetIndex : 0;
			}
		}

		public App.Enum.PLANET_TYPE GetCurrentPlanetType()
		{
			return (App.Enum.PLANET_TYPE)CurrentPlanetIndex;
		}

		public App.Net.PlanetFuel PlanetFuel { get { return account.planetFuel; } }

		public App.Net.Account.Planet GetPlanetData(int planetIndex)
		{
			return account.planets.Find(p => p.planetIndex == planetIndex);
		}

		/// <summary>
		/// Puts the planet of a PlanetIn reply in place of the stored one of the same index.
		/// </summary>
		public void ReplacePlanetData(App.Net.Account.Planet planet)
		{
			int i = account.planets.FindIndex(p => p.planetIndex == planet.planetIndex);
			if (i < 0)
				account.planets.Add(planet);
			else
				account.planets[i] = planet;
		}

		/// <summary>
		/// The heroes last sent to the planet, or the campaign party for a planet not played yet.
		/// </summary>
		public List<int> GetPlanetSlots(int planetIndex)
		{
			App.Net.Account.Planet planet = GetPlanetData(planetIndex);
			if (planet != null && planet.slots != null && planet.slots.Count > 0)
				return planet.slots;
			return new List<int>(account.slots);
		}

		public App.Net.Account.Reborn ScenarioReborn { get { return account.reborn; } }
		public int ScenarioMaxLv { get { return account.maxLv; } }

		public App.Net.Account.Reborn Reborn
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				if (planet == null)
					return account.reborn;
				if (planet.reborn == null)
					planet.reborn = new App.Net.Account.Reborn();
				return planet.reborn;
			}
		}

		/// <summary>
		/// Setting the stage also raises MaxLv when it goes past it, and NowMax (the best stage
		/// passed: the stages at or below it show no guild mimic) to the stage before it.
		/// </summary>
		public int Stage
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				return planet != null ? planet.stage : account.stage;
			}
			set
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				if (planet != null)
				{
					planet.stage = value;
					if (planet.nowMax < value - 1) planet.nowMax = value - 1;
					if (planet.maxLv < value) planet.maxLv = value;
				}
				else
				{
					account.stage = value;
					if (account.nowMax < value - 1) account.nowMax = value - 1;
					if (account.maxLv < value) account.maxLv = value;
				}
			}
		}

		public int NowMax
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				return planet != null ? planet.nowMax : account.nowMax;
			}
		}

		public int MaxLv
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				return planet != null ? planet.maxLv : account.maxLv;
			}
		}

		public List<int> Slots
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				if (planet == null)
					return account.slots;
				if (planet.slots == null)
					planet.slots = new List<int>();
				return planet.slots;
			}
		}

		public App.Net.Rage Rage
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				if (planet == null)
					return account.rage;
				if (planet.rage == null)
					planet.rage = new App.Net.Rage();
				return planet.rage;
			}
		}

		public App.Net.StringMap<App.Net.StageReward> StageReward
		{
			get
			{
				App.Net.Account.Planet planet = PlayingPlanet;
				if (planet == null)
					return account.stageReward;
				if (planet.stageReward == null)
					planet.stageReward = new App.Net.StringMap<App.Net.StageReward>();
				return planet.stageReward;
			}
		}

		/// <summary>
		/// Adds the stage rewards (mimic candy, boxes) of a reply to the ones already known.
		/// </summary>
		public void ApplyStageReward(App.Net.StringMap<App.Net.StageReward> stageReward)
		{
			if (stageReward == null)
				return;
			App.Net.StringMap<App.Net.StageReward> map = StageReward;
			foreach (var kv in stageReward)
			{
				map[kv.Key] = kv.Value;
			}
		}

		/// <summary>
		/// Applies the offline reward of a begin or double-reward reply: gold, boxes, candies and
		/// stage rewards; it stays in Global.Data.OffRewards for the reward panel, which is opened
		/// when bShow is set. A double-reward reply's stage is where the bonus's jump lands
		/// (OnJumpEnd loads User.Stage).
		/// </summary>
		public void ApplyOffReward(App.Net.CheckOffReward.Ack offs, bool bShow)
		{
			if (offs == null || offs.rewards == null)
				return;

			App.Net.OffRewards rewards = offs.rewards;
			if (!string.IsNullOrEmpty(rewards.golds))
				assets[App.Enum.ASSET.GOLD].Calculator(rewards.golds);
			if (rewards.box != null)
			{
				foreach (var kv in rewards.box)
					AddBoxInven(Convert.ToInt32(kv.Key), kv.Value, 0);
			}
			if (offs.candyList != null)
			{
				for (int i = 0; i < offs.candyList.Count; ++i)
					assets[(App.Enum.ASSET)offs.candyList[i].idx].SetCost(offs.candyList[i].value);
			}
			ApplyStageReward(offs.stageReward);
			if (!bShow && offs.stageNo > Stage)
				Stage = offs.stageNo;
			Global.Data.OffRewards = rewards;

			if (bShow && rewards.offTime > 0)
				Global.Manager.Battle.Now.OnOffReward();
		}

		public App.Net.DanceReward DanceReward { get { return account.danceReward; } }

		/// <summary>
		/// Daily diamond cap of the helper dance, from the shop buffs.
		/// </summary>
		public int DanceMaxReward { get { return (int)ShopBuff[App.Enum.SHOP_BUFF.DANCE_MAX_JEM]; } }

		public ReturnReservation GetReturnReservation()
		{
			return returnReservation;
		}

		public void SetReturnReservation(int stage, bool isBonus)
		{
			returnReservation.isReturnReservation = true;
			returnReservation.reservationStage = stage;
			returnReservation.isBonus = isBonus;
		}

		public void CancelReturnReservation()
		{
			returnReservation.isReturnReservation = false;
			returnReservation.reservationStage = 0;
			returnReservation.isBonus = false;
		}

		/// <summary>
		/// Campaign rebirth (_game_reborn). The request carries the plain karma reward; bDouble (paid
		/// with price diamonds) and bTicket (a rebirth ticket, time warp) ask the server for more.
		/// onRecv (may be null) gets the reply after it is applied and the scenario has started its
		/// rebirth.
		/// </summary>
		public void GameRebornReq(string price, bool isDouble, App.Net.OnNetRecv onRecv, int firebaseParam = 0, bool is_time_warp = false)
		{
			App.Net.GameReborn.Req req = new App.Net.GameReborn.Req();
			req.reward = Global.Manager.Battle.Now.RebornReward(false, true).ToNet();
			req.reborn = account.reborn.count;
			req.bDouble = isDouble ? 1 : 0;
			req.bTicket = is_time_warp ? 1 : 0;
			req.price = price;
			req.SetTags(onRecv);
			App.Net.ApiTrans.Inst.PushSync(req, GameRebornAck);
		}

		protected void GameRebornAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			App.Net.OnNetRecv onRecv = (App.Net.OnNetRecv)reqBase.Tags;
			try
			{
				if (result != "success")
					return;

				App.Net.GameReborn.Req req = (App.Net.GameReborn.Req)reqBase;
				App.Net.GameReborn.Ack ack = Core.Utils.NJson.Decode<App.Net.GameReborn.Ack>(reply);
				SetAsset(ack.remain);
				SetAsset(ack.karma);
				SetAsset(ack.accum);
				SetAsset(ack.ticket);
				SetAsset(ack.karma10xBuffItem);

				account.stage = ack.stageNo;
				account.nowMax = ack.stageNo;
				account.stageReward = ack.stageReward != null ? ack.stageReward : new App.Net.StringMap<App.Net.StageReward>();
				if (ack.reborn != null)
					account.reborn.Set(ack.reborn);
				if (ack.pvp != null)
					account.pvp.Set(ack.pvp);
				if (ack.season != null)
					Global.Data.Guild.Season = ack.season;
				if (ack.level > 0)
				{
					foreach (var kv in account.characters)
						kv.Value.level.SetValue(ack.level);
					foreach (var kv in account.helpers)
						kv.Value.level.SetValue(ack.level);
				}
				ModifyStats();

				Core.BigInt.BigInteger reward = new Core.BigInt.BigInteger(ack.karma != null && !string.IsNullOrEmpty(ack.karma.cost) ? ack.karma.cost : req.reward);
				Global.Manager.Battle.Scenario.Reborn(ack.stageNo, reward);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
			finally
			{
				if (onRecv != null)
					onRecv(result, reply, reqBase);
			}
		}

		/// <summary>
		/// Planet rebirth (_planet_game_reborn): ends the planet run and gives back the campaign
		/// state (stage, stage rewards, hero and helper levels) the reply carries.
		/// </summary>
		public void GameRebornReqForPlanet(string price, bool isDouble, App.Net.OnNetRecv onRecv, int firebaseParam = 0)
		{
			App.Net.PlanetGameReborn.Req req = new App.Net.PlanetGameReborn.Req();
			req.reward = Global.Manager.Battle.Now.RebornReward(false, true).ToNet();
			req.reborn = Reborn.count;
			req.bDouble = isDouble ? 1 : 0;
			req.bTicket = 0;
			req.price = price;
			req.SetTags(onRecv);
			App.Net.ApiTrans.Inst.PushSync(req, GameRebornForPlanetAck);
		}

		protected void GameRebornForPlanetAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			App.Net.OnNetRecv onRecv = (App.Net.OnNetRecv)reqBase.Tags;
			try
			{
				if (result != "success")
					return;

				App.Net.PlanetGameReborn.Req req = (App.Net.PlanetGameReborn.Req)reqBase;
				App.Net.PlanetGameReborn.Ack ack = Core.Utils.NJson.Decode<App.Net.PlanetGameReborn.Ack>(reply);
				SetAsset(ack.remain);
				SetAsset(ack.karma);
				SetAsset(ack.accum);
				SetAsset(ack.ticket);
				SetAsset(ack.gold);

				App.Net.Account.Planet planet = PlayingPlanet;
				if (planet != null)
				{
					if (ack.reborn != null)
						planet.reborn = ack.reborn;
					planet.state = App.Enum.PLANET_STATE_TYPE.NONE;
				}

				account.stage = ack.stageNo;
				if (ack.scenarioStageReward != null)
					account.stageReward = ack.scenarioStageReward;
				if (ack.pvp != null)
					account.pvp.Set(ack.pvp);
				if (ack.season != null)
					Global.Data.Guild.Season = ack.season;
				if (ack.petMileages != null)
					account.petMileages = ack.petMileages;
				if (ack.scenarioCharacterInfoList != null)
				{
					foreach (var info in ack.scenarioCharacterInfoList)
					{
						if (!account.characters.ContainsKey(info.idx)) continue;
						App.Net.Character character = account.characters[info.idx];
						character.level.SetValue(info.level.ToInt());
						character.param = info.param;
					}
				}
				if (ack.scenarioHelperInfoList != null)
				{
					foreach (var info in ack.scenarioHelperInfoList)
					{
						if (!account.helpers.ContainsKey(info.idx)) continue;
						App.Net.Helper helper = account.helpers[info.idx];
						helper.level.SetValue(info.level.ToInt());
						helper.lastDiaGen = info.lastDiaGen;
						helper.count = info.count;
						helper.progress = info.progress;
					}
				}
				ModifyStats();

				Core.BigInt.BigInteger reward = new Core.BigInt.BigInteger(ack.karma != null && !string.IsNullOrEmpty(ack.karma.cost) ? ack.karma.cost : req.reward);
				Global.Manager.Battle.Planet.Reborn(ack.stageNo, reward);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
			finally
			{
				if (onRecv != null)
					onRecv(result, reply, reqBase);
			}
		}

		protected void SetAsset(App.Net.Asset asset)
		{
			if (asset == null)
				return;
			assets[(App.Enum.ASSET)asset.idx].SetCost(asset.value);
		}

		// Heroes, helper and party ===============================================================
		public App.Net.CharacterMap CharacterInven { get { return account.characters; } }
		public App.Net.HelperMap HelperInven { get { return account.helpers; } }

		/// <summary>
		/// The party helper, or null when none is set.
		/// </summary>
		public App.Data.Helper Helper
		{
			get
			{
				if (account.helper == 0 || !account.helpers.ContainsKey(account.helper))
					return null;
				return account.helpers[account.helper].Tag;
			}
		}

		/// <summary>
		/// The heroes of the current party (Slots) by character idx. A new dictionary is built when
		/// the slots have changed, so a caller still enumerating the old one is not disturbed.
		/// </summary>
		public Dictionary<int, App.Data.PC> PC
		{
			get
			{
				List<int> slots = Slots;
				if (!partySlots.SequenceEqual(slots))
				{
					partySlots = new List<int>(slots);
					party = new Dictionary<int, App.Data.PC>();
					foreach (int idx in partySlots)
					{
						if (account.characters.ContainsKey(idx))
							party[idx] = account.characters[idx].Tag;
					}
				}
				return party;
			}
		}

		public bool IsHaveCharacter(int idx)
		{
			return account.characters.ContainsKey(idx) || account.helpers.ContainsKey(idx);
		}

		public void AddPartyUnit(int idx)
		{
			List<int> slots = Slots;
			if (!slots.Contains(idx))
				slots.Add(idx);
			ModifyStats();
		}

		public void DelPartyUnit(int idx)
		{
			Slots.Remove(idx);
			ModifyStats();
		}

		/// <summary>
		/// 0 leaves the helper slot empty.
		/// </summary>
		public void SetPartyHelper(int idx)
		{
			account.helper = idx;
			ModifyStats();
		}

		/// <summary>
		/// A bought hero joins the inventory at level 1.
		/// </summary>
		public void AddPC(int idx)
		{
			if (!account.characters.ContainsKey(idx))
			{
				App.Net.Character character = new App.Net.Character();
				character.idx = idx;
				character.level.SetValue(1);
				character.grade.SetValue(1);
				account.characters[idx] = character;
				character.SetTag(new App.Data.PC(character));
			}
			ModifyStats();
			OnAddUnit(idx, 1);
		}

		/// <summary>
		/// Karma reset of one hero (or the helper): the server sends the rebuilt unit.
		/// </summary>
		public void InitKarma(int idx, App.Net.KarmaInit.Ack ack)
		{
			SetAsset(ack.karma);
			SetAsset(ack.remain);
			if (ack.character != null && account.characters.ContainsKey(idx))
			{
				App.Net.Character character = account.characters[idx];
				character.Set(ack.character);
				character.SetTag(new App.Data.PC(character));
			}
			if (ack.helper != null && account.helpers.ContainsKey(idx))
			{
				App.Net.Helper helper = account.helpers[idx];
				helper.Set(ack.helper);
				helper.SetTag(new App.Data.Helper(helper));
			}
			// The party is rebuilt with the new game-side object on its next read.
			partySlots = new List<int>();
			ModifyStats();
			OnGradeUp(idx, -1);
		}

		public App.Net.CostumeMap CostumeMap { get { return account.costumeMap; } }

		// Stats ==================================================================================
		/// <summary>
		/// Drops the computed stats; the next read computes them again.
		/// </summary>
		public void ModifyStats()
		{
			gameStats.Clear();
		}

		public void ApplyGameStats()
		{
			ModifyStats();
			GetGameStats();
		}

		/// <summary>
		/// Stats with the weapons and pets of the given deck (0: the equipped ones; 1001: PvP,
		/// 2001: planet).
		/// </summary>
		public App.Game.GameStats.Result GetGameStats(int deck = 0)
		{
			App.Game.GameStats.Result result;
			if (!gameStats.TryGetValue(deck, out result))
			{
				result = new App.Game.GameStats().Calculate(account, deck);
				gameStats[deck] = result;
				if (deck == 0)
					shopBuff = new ShopBuffMap(result.shops);
			}
			return result;
		}

		public App.Game.GameStats.Result GetGameStats(App.Enum.GAME_MODE mode)
		{
			switch (mode)
			{
				case App.Enum.GAME_MODE.PVP:
					return GetGameStats(1001);
				case App.Enum.GAME_MODE.PLANET:
					return GetGameStats(2001);
			}
			return GetGameStats(0);
		}

		public App.Game.GameStats.Result GameStats { get { return GetGameStats(); } }

		public App.Net.Stats GetPlayerStats(int deck = 0)
		{
			return GetGameStats(deck).account;
		}

		public App.Net.Stats GetPlayerReadStats()
		{
			return GetGameStats().account;
		}

		// Shop buffs =============================================================================
		public App.Net.ShopMap Shops { get { return account.shops; } }

		/// <summary>
		/// Shop buff values as floats, as the game modes use them. TIME_SCALE_UP reads 1 when not
		/// bought, the others 0.
		/// </summary>
		public class ShopBuffMap : Dictionary<App.Enum.SHOP_BUFF, float>
		{
			public ShopBuffMap() { }

			public ShopBuffMap(App.Net.ShopBuff shops)
			{
				foreach (var kv in shops)
					base[kv.Key] = (float)kv.Value;
			}

			new public float this[App.Enum.SHOP_BUFF key]
			{
				get
				{
					float v;
					if (!TryGetValue(key, out v))
						v = 0f;
					if (key == App.Enum.SHOP_BUFF.TIME_SCALE_UP && v == 0f)
						v = 1f;
					return v;
				}
			}
		}

		/// <summary>
		/// Shop buff values as of the last stats computation (the stats computation itself reads
		/// them, so they are not computed here).
		/// </summary>
		public ShopBuffMap ShopBuff { get { return shopBuff; } }

		/// <summary>
		/// Recomputes the buffs after the shops changed.
		/// </summary>
		public void ResetShopBuff()
		{
			ApplyGameStats();
		}

		/// <summary>
		/// The bought buffs that last for a time and are running.
		/// </summary>
		public List<App.Net.Shop> ShopTimeBuff
		{
			get
			{
				List<App.Net.Shop> list = new List<App.Net.Shop>();
				foreach (var kv in account.shops)
				{
					App.Net.Shop shop = kv.Value;
					if (!Table.Manager.Inst.Reader.Shop.ContainsKey(shop.Index)) continue;
					if (Table.Manager.Inst.Reader.Shop[shop.Index].Lifetime <= 0 || shop.TTL <= 0) continue;
					list.Add(shop);
				}
				return list;
			}
		}

		public App.Net.ShopBoxMap ShopBoxMap { get { return account.shopBoxMap; } }
		public App.Net.HotDeal HotDeal { get { return account.hotDeal; } }

		// IAP ====================================================================================
		public App.Net.IAPMap IAPHistory { get { return account.iapHistory; } }

		/// <summary>
		/// Buys through the store (Global.Platform.IAP); the store answers onRecv, nothing is given
		/// here.
		/// </summary>
		public void Purchase(int productId, App.Net.OnNetRecv onRecv)
		{
			if (Global.Platform.IAP == null)
			{
				onRecv("__iap_not_ready", null, null);
				return;
			}
			Global.Platform.IAP.BuyGoods(productId, onRecv);
		}

		/// <summary>
		/// Purchases counted against a billing condition group: each bought product of the group
		/// counts its ConditionCount per buy.
		/// </summary>
		public int GetIAPLimit(int conditionGroup)
		{
			int count = 0;
			foreach (var kv in account.iapHistory)
			{
				App.Net.IAP iap = kv.Value;
				if (!Table.Manager.Inst.Reader.Billing.ContainsKey(iap.ProuctId)) continue;
				TBL.Data.CBilling billing = Table.Manager.Inst.Reader.Billing[iap.ProuctId];
				if (billing.ConditionGroup != conditionGroup) continue;
				count += iap.Buy * billing.ConditionCount;
			}
			return count;
		}

		/// <summary>
		/// The period bonus of the fever packages (67 upgraded gold fever, 68 gold fever, 278 pet food
		/// fever) runs until its bonus date.
		/// </summary>
		public bool IsPeriodBonusActive(int productId)
		{
			long now = Global.Utils.Secs();
			switch (productId)
			{
				case 67:
					return now < account.goldFeverUpgradeBonusDate;
				case 68:
					return now < account.goldFeverBonusDate;
				case 278:
					return now < account.petFoodFeverBonusDate;
			}
			return false;
		}

		public App.Net.StringMap<App.Net.AdFreeBoxOpenNum> AdFreeBoxOpenNum { get { return account.adFreeBoxes; } }

		public void SetAdFreeBoxOpenNum(int idx, string nowDate)
		{
			if (account.adFreeBoxes == null)
				account.adFreeBoxes = new App.Net.StringMap<App.Net.AdFreeBoxOpenNum>();
			if (!account.adFreeBoxes.ContainsKey(idx))
			{
				App.Net.AdFreeBoxOpenNum item = new App.Net.AdFreeBoxOpenNum();
				item.type = idx;
				account.adFreeBoxes[idx] = item;
			}
			account.adFreeBoxes[idx].date = nowDate;
		}

		// Inbox ==================================================================================
		/// <summary>
		/// Keeps the mail list and lets the listeners redraw the mail badge from it.
		/// </summary>
		public void SetInBox(App.Net.InBoxList.Ack ack)
		{
			InboxList = ack.iList;
			OnInbox(InboxList != null ? InboxList.Count : 0);
		}

		// Weapons ================================================================================
		public App.Net.WeaponInven WeaponInven { get { return account.weaponInven; } }
		public App.Net.StringMap<App.Net.Deck> Decks { get { return account.decks; } }
		public App.Net.Transcendence Transcendence { get { return account.transcendence; } }
		public App.Net.MythWeaponPointMap MythWeaponPoint { get { return account.mythWeaponPoint; } }
		public int DayReforgeCount { get { return account.dayReforgeCount; } }

		public App.Net.Mileage WeaponReforgeMileage
		{
			get { return account.mileages.ContainsKey(MILEAGE_REFORGE) ? account.mileages[MILEAGE_REFORGE] : null; }
		}

		public App.Net.Mileage HolyWeaponReforgeMileage
		{
			get { return account.mileages.ContainsKey(MILEAGE_REFORGE_HOLY) ? account.mileages[MILEAGE_REFORGE_HOLY] : null; }
		}

		/// <summary>
		/// A negative count takes weapons away (donation); a weapon not held yet joins at level 1.
		/// </summary>
		public void AddWeaponInven(int idx, int count)
		{
			if (account.weaponInven.ContainsKey(idx))
			{
				account.weaponInven[idx].AddCount(count);
			}
			else
			{
				account.weaponInven[idx] = new App.Net.WeaponItem(idx, 1, count);
			}
			account.weaponInven.Update();
			ModifyStats();
			if (AddWeaponEvt != null)
				AddWeaponEvt(idx, count);
		}

		/// <summary>
		/// Called by WeaponItem after its level, grade or reforge passives changed.
		/// </summary>
		public void WeaponLevelUp(App.Net.WeaponItem item)
		{
			ModifyStats();
		}

		public bool IsAbleUseDeck(int idx)
		{
			return account.decks.ContainsKey(idx);
		}

		public void AddDeck(int idx, App.Net.Deck deck)
		{
			account.decks[idx] = deck;
		}

		/// <summary>
		/// Applies a _reforge_weapon reply; callback gets the newest reforge passive (0 for none).
		/// </summary>
		public void WeaponReforge(int weaponIdx, App.Net.ReforgeWeapon.Ack ack, Action<int> callback)
		{
			int latest = 0;
			if (ack != null && ack.weapon != null && account.weaponInven.ContainsKey(weaponIdx))
			{
				account.weaponInven[weaponIdx].SetReforgePassives(ack.weapon._r);
				if (ack.weapon._r.Count > 0)
					latest = ack.weapon._r[ack.weapon._r.Count - 1];
			}
			if (ack != null)
				SetAsset(ack.remainAsset);
			if (callback != null)
				callback(latest);
		}

		/// <summary>
		/// Applies a _reset_reforge_weapon_option reply.
		/// </summary>
		public void WeaponChangeReforgeStatInfo(int weaponIdx, App.Net.ResetReforgeWeaponOption.Ack ack)
		{
			if (ack.weapon != null && account.weaponInven.ContainsKey(weaponIdx))
				account.weaponInven[weaponIdx].SetReforgePassives(ack.weapon._r);
			SetAsset(ack.remainAsset);
			if (ack.mileage != null)
				account.mileages[ack.mileage.type] = ack.mileage;
			account.dayReforgeCount = ack.dayReforgeCount;
		}

		/// <summary>
		/// _obtain_myth_weapon; callback gets null on success, else the error result.
		/// </summary>
		public void ObtainMythWeapon(int idx, Action<string> callback)
		{
			App.Net.ObtainMythWeapon.Req req = new App.Net.ObtainMythWeapon.Req();
			req.idx = idx;
			req.SetTags(callback);
			App.Net.ApiTrans.Inst.PushSync(req, ObtainMythWeaponAck);
		}

		protected void ObtainMythWeaponAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			Action<string> callback = (Action<string>)reqBase.Tags;
			try
			{
				if (result != "success")
				{
					callback(result);
					return;
				}
				App.Net.ObtainMythWeapon.Ack ack = Core.Utils.NJson.Decode<App.Net.ObtainMythWeapon.Ack>(reply);
				if (ack.weapon != null)
					PutWeapon(ack.weapon);
				SetAsset(ack.magicStone);
				callback(null);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				callback(ex.Message);
			}
		}

		/// <summary>
		/// _obtain_myth_point: the materials of the reply are taken from the inventory and the
		/// weapon's point is set to the total the server holds.
		/// </summary>
		public void ObtainMythPoint(int idx, List<App.Net.ObtainMythPoint.MaterialWeapon> material, Action<string> callback)
		{
			App.Net.ObtainMythPoint.Req req = new App.Net.ObtainMythPoint.Req();
			req.target_idx = idx;
			req.material = material;
			req.SetTags(callback);
			App.Net.ApiTrans.Inst.PushSync(req, ObtainMythPointAck);
		}

		protected void ObtainMythPointAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			Action<string> callback = (Action<string>)reqBase.Tags;
			try
			{
				if (result != "success")
				{
					callback(result);
					return;
				}
				App.Net.ObtainMythPoint.Ack ack = Core.Utils.NJson.Decode<App.Net.ObtainMythPoint.Ack>(reply);
				if (ack.material != null)
				{
					foreach (var mat in ack.material)
					{
						if (account.weaponInven.ContainsKey(mat.mat_idx))
							account.weaponInven[mat.mat_idx].AddCount(-mat.mat_count);
					}
					account.weaponInven.Update();
				}
				if (ack.targetWeapon != null)
				{
					int target = ack.targetWeapon.target_idx;
					if (!account.mythWeaponPoint.ContainsKey(target))
					{
						App.Net.MythWeaponPoint point = new App.Net.MythWeaponPoint();
						point.idx = target;
						account.mythWeaponPoint[target] = point;
					}
					account.mythWeaponPoint[target].exp = ack.targetWeapon.target_point;
				}
				ModifyStats();
				callback(null);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				callback(ex.Message);
			}
		}

		/// <summary>
		/// _weapon_trans_get (daily transcendence draw).
		/// </summary>
		public void WeaponTransGet(int reset, int ticketType, OnRecv onRecv)
		{
			App.Net.WeaponTransGet.Req req = new App.Net.WeaponTransGet.Req(reset, ticketType);
			req.SetTags(onRecv);
			App.Net.ApiTrans.Inst.PushSync(req, WeaponTransGetAck);
		}

		protected void WeaponTransGetAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)reqBase.Tags;
			try
			{
				if (result != "success")
				{
					onRecv(new Exception(result));
					return;
				}
				App.Net.WeaponTransGet.Ack ack = Core.Utils.NJson.Decode<App.Net.WeaponTransGet.Ack>(reply);
				account.transcendence.Set(ack.trans);
				SetAsset(ack.remain);
				onRecv(null, ack);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		/// <summary>
		/// _weapon_trans_refresh (new cards for the draw).
		/// </summary>
		public void WeaponTransRefresh(OnRecv onRecv)
		{
			App.Net.WeaponTransRefresh.Req req = new App.Net.WeaponTransRefresh.Req();
			req.SetTags(onRecv);
			App.Net.ApiTrans.Inst.PushSync(req, WeaponTransRefreshAck);
		}

		protected void WeaponTransRefreshAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)reqBase.Tags;
			try
			{
				if (result != "success")
				{
					onRecv(new Exception(result));
					return;
				}
				App.Net.WeaponTransRefresh.Ack ack = Core.Utils.NJson.Decode<App.Net.WeaponTransRefresh.Ack>(reply);
				account.transcendence.Set(ack.trans);
				SetAsset(ack.remain);
				onRecv(null, ack);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		/// <summary>
		/// _weapon_trans_buy: the reply carries the weapon with its raised transcendence grade.
		/// </summary>
		public void WeaponTransBuy(int weaponIdx, OnRecv onRecv)
		{
			App.Net.WeaponTransBuy.Req req = new App.Net.WeaponTransBuy.Req(weaponIdx);
			req.SetTags(onRecv);
			App.Net.ApiTrans.Inst.PushSync(req, WeaponTransBuyAck);
		}

		protected void WeaponTransBuyAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)reqBase.Tags;
			try
			{
				if (result != "success")
				{
					onRecv(new Exception(result));
					return;
				}
				App.Net.WeaponTransBuy.Ack ack = Core.Utils.NJson.Decode<App.Net.WeaponTransBuy.Ack>(reply);
				if (ack.trans != null)
					account.transcendence.Set(ack.trans);
				if (ack.weapon != null)
					PutWeapon(ack.weapon);
				SetAsset(ack.remain);
				onRecv(null, ack);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		/// <summary>
		/// Takes a weapon record of a reply: a held weapon takes its grade and level, a new one joins
		/// the inventory.
		/// </summary>
		protected void PutWeapon(App.Net.WeaponItem weapon)
		{
			if (account.weaponInven.ContainsKey(weapon.Idx))
			{
				App.Net.WeaponItem item = account.weaponInven[weapon.Idx];
				if (item.Grade != weapon.Grade)
					item.SetGrade(weapon.Grade);
				if (item.Level != weapon.Level)
					item.SetLevel(weapon.Level);
			}
			else
			{
				account.weaponInven[weapon.Idx] = weapon;
				weapon.Init();
				ModifyStats();
				if (AddWeaponEvt != null)
					AddWeaponEvt(weapon.Idx, weapon.Count);
			}
		}

		// Boxes and pets =========================================================================
		public App.Net.BoxMap BoxInven { get { return account.boxInven; } }

		/// <summary>
		/// evt 0 adds without telling the listeners (the caller reports the box itself).
		/// </summary>
		public void AddBoxInven(int idx, int count = 1, int evt = 1)
		{
			int now = account.boxInven.ContainsKey(idx) ? account.boxInven[idx] : 0;
			account.boxInven[idx] = now + count;
			if (evt != 0)
				OnAddBox(idx, count);
		}

		public App.Net.PetMap PetInven { get { return account.pets; } }
		/// <summary>
		/// The game-side pets by pet id; pets that reached PetInven from a reply (hatching, box
		/// rewards) get theirs on the next read.
		/// </summary>
		public Dictionary<long, App.Data.Pet> Pets
		{
			get
			{
				if (pets.Count != account.pets.Count)
				{
					pets = new Dictionary<long, App.Data.Pet>();
					foreach (var kv in account.pets)
					{
						if (kv.Value.Tag == null)
							kv.Value.SetTag(new App.Data.Pet(kv.Value));
						pets[kv.Value.petId] = kv.Value.Tag;
					}
				}
				return pets;
			}
		}
		public App.Net.PetMileageMap PetMileageMap { get { return account.petMileages; } set { account.petMileages = value; } }

		public App.Data.Pet GetPet(long petId)
		{
			App.Data.Pet pet;
			return Pets.TryGetValue(petId, out pet) ? pet : null;
		}

		public void AddPet(App.Net.Pet pet)
		{
			App.Data.Pet data = new App.Data.Pet(pet);
			pet.SetTag(data);
			account.pets.Add(pet.petId, pet);
			pets[pet.petId] = data;
			ModifyStats();
		}

		public void RemovePet(long petId)
		{
			account.pets.Remove(petId);
			pets.Remove(petId);
			ModifyStats();
		}

		public App.Data.Pet GetLeaderPet()
		{
			App.Net.Pet leader = account.pets.Values.FirstOrDefault(p => p.leader);
			return leader != null ? GetPet(leader.petId) : null;
		}

		public int GetLeaderPetPreferredDealer()
		{
			App.Net.Pet leader = account.pets.Values.FirstOrDefault(p => p.leader);
			return leader != null ? leader.preferredDealer : 0;
		}

		// Dungeon ================================================================================
		public App.Net.DungeonMap Dungeons { get { return account.dungeons; } }
		public App.Net.DungeonTicket DungeonTicket { get { return account.dungeonTicket; } }
		public App.Net.GoldDungeonTicket GoldDungeonTicket { get { return account.goldDungeonTicket; } }

		/// <summary>
		/// A dungeon never entered gets a fresh record.
		/// </summary>
		public App.Net.Dungeon GetDungeon(int idx)
		{
			if (!account.dungeons.ContainsKey(idx))
				account.dungeons[idx] = new App.Net.Dungeon(idx);
			return account.dungeons[idx];
		}

		/// <summary>
		/// The gold dungeon keys refill once a day; the time of the next refill is kept as the
		/// ticket's last generation time.
		/// </summary>
		public long GetGoldDungeonTicketRegenTime()
		{
			return account.goldDungeonTicket.LastGen;
		}

		public void SetGoldDungeonTicketRegenTime(long time)
		{
			account.goldDungeonTicket.SetLastGen(time);
		}

		public void SetCountLimitedAction(App.Net.ActionLimitCount item)
		{
			account.actionLimitCount[item.type] = item;
		}

		/// <summary>
		/// Gold dungeon reward re-rolls done today, by ad or by gems.
		/// </summary>
		public int GetNumOfDungeonRerollsToday(bool isAds)
		{
			int type = isAds ? ACTION_LIMIT_REROLL_ADS : ACTION_LIMIT_REROLL_GEM;
			if (!account.actionLimitCount.ContainsKey(type))
				return 0;
			App.Net.ActionLimitCount item = account.actionLimitCount[type];
			if (!IsToday(item.date) || string.IsNullOrEmpty(item.count))
				return 0;
			return Convert.ToInt32(item.count);
		}

		/// <summary>
		/// Zeroes the counts of a past day; true when one was reset.
		/// </summary>
		public bool ResetCountLimitedActions()
		{
			bool reset = false;
			foreach (var kv in account.actionLimitCount)
			{
				App.Net.ActionLimitCount item = kv.Value;
				if (item.count == "0" || IsToday(item.date)) continue;
				item.count = "0";
				reset = true;
			}
			return reset;
		}

		protected bool IsToday(string date)
		{
			DateTime day;
			if (string.IsNullOrEmpty(date) || !DateTime.TryParse(date, out day))
				return false;
			return day.Date == Global.Utils.ToLocalTime().Date;
		}

		// PvP ====================================================================================
		public App.Net.PvP PvP { get { return account.pvp; } }
		public App.Net.PvPTicket PvPTicket { get { return account.pvpTicket; } }

		public void SetPvPTeam(List<int> team)
		{
			account.pvp.team = new List<int>(team);
		}

		/// <summary>
		/// Season clearing: the record of the past season no longer counts.
		/// </summary>
		public void ResetPvP()
		{
			account.pvp.league = 0;
			account.pvp.points = 0;
			account.pvp.win = 0;
			account.pvp.lose = 0;
			account.pvp.tie = 0;
		}

		/// <summary>
		/// _pvp_next_get: finds the next opponent; the next stage load then goes to the PvP scene.
		/// </summary>
		public void PvPGetNext(OnRecv onRecv)
		{
			App.Net.PvPNextGet.Req req = new App.Net.PvPNextGet.Req();
			req.SetTags(onRecv);
			App.Net.ApiTrans.Inst.Push(req, PvPGetNextAck);
		}

		protected void PvPGetNextAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)reqBase.Tags;
			try
			{
				if (result != "success")
				{
					onRecv(new Exception(result));
					return;
				}
				pvpNext = Core.Utils.NJson.Decode<App.Net.PvPNextGet.Ack>(reply);
				onRecv(null, pvpNext);
			}
			catch (Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		// Raid, capsule kingdom ==================================================================
		public App.Net.StringMap<App.Net.Account.RaidJoin> RaidJoins { get { return account.raids; } }

		public int CapsuleKingdomStage { get { return account.capsuleKingdomStage; } }

		public List<App.Net.Kingdom.Character> KingdomCharacters
		{
			get { return KingdomInfo != null ? KingdomInfo.characters : null; }
		}

		public void SetKingdomCharactersHP(List<App.Net.Kingdom.Character> characters)
		{
			if (KingdomInfo != null)
				KingdomInfo.characters = characters;
		}

		public void RecoverKingdomCharacter(int charIdx)
		{
			List<App.Net.Kingdom.Character> characters = KingdomCharacters;
			if (characters == null)
				return;
			App.Net.Kingdom.Character character = characters.Find(c => c.idx == charIdx);
			if (character != null)
				character.hpRatio = 1f;
		}

		// Defense battle (mine) ==================================================================
		public App.Net.Mine Mine { get { return account.mine; } }
		public App.Net.MineTicket MineTicket { get { return account.mineTicket; } }
		public App.Net.MineRevivalTicket MineRevivalTicket { get { return account.mineRevivalTicket; } }

		public App.Net.MineMember[] DefenseBattleFrontLines
		{
			get
			{
				if (frontLines == null)
					frontLines = new App.Net.MineMember[(int)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryMembers"].Value];
				return frontLines;
			}
		}

		public App.Net.MineMember[] DefenseBattleBackLines
		{
			get
			{
				if (backLines == null)
					backLines = new App.Net.MineMember[(int)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryMembers"].Value];
				return backLines;
			}
		}

		public void SetDefenseBattleFrontLines(int[] idxs)
		{
			frontLines = ToMineMembers(idxs);
		}

		public void SetDefenseBattleBackLines(int[] idxs)
		{
			backLines = ToMineMembers(idxs);
		}

		/// <summary>
		/// Empty slots (0) stay null; heroes start a defense run at level 1.
		/// </summary>
		protected App.Net.MineMember[] ToMineMembers(int[] idxs)
		{
			App.Net.MineMember[] members = new App.Net.MineMember[idxs.Length];
			for (int i = 0; i < idxs.Length; ++i)
			{
				if (idxs[i] <= 0) continue;
				members[i] = new App.Net.MineMember();
				members[i].idx = idxs[i];
				members[i].Level = 1;
			}
			return members;
		}

		public void SetDEFModeUserRankInfo(App.Net.MineRanking previous, App.Net.MineRanking current)
		{
			defModeRankPrevious = previous;
			defModeRankCurrent = current;
		}

		public App.Net.MineRanking GetDEFModeUserRank(bool isPrevious)
		{
			return isPrevious ? defModeRankPrevious : defModeRankCurrent;
		}

		// Guild ==================================================================================
		public long Guild { get { return account.guild.gid; } set { account.guild.gid = value; } }
		public long Mimic { get { return account.guild.mimic; } set { account.guild.mimic = value; } }
		public App.Net.StringMap<long> WaitGuild { get { return account.waitGuild; } }
		public App.Net.Account.Guild.Donation ArmsDonation { get { return account.guild.donation; } }
		public App.Net.Account.OreChallenge OreChallenge { get { return account.oreChallenge; } set { account.oreChallenge = value; } }
		public int BestCandyRecord { get { return account.bestCandyRecord; } set { account.bestCandyRecord = value; } }

		/// <summary>
		/// Guild mimic candies drop only for a member of the guild the mimic belongs to.
		/// </summary>
		public bool IsMimic { get { return account.guild.gid != 0 && account.guild.mimic == account.guild.gid; } }

		public int GetTodayArmsDonationCount()
		{
			App.Net.Account.Guild.Donation donation = account.guild.donation;
			if (Global.Utils.ToLocalTime(donation.date).Date != Global.Utils.ToLocalTime().Date)
				return 0;
			return donation.count;
		}
	}
}
