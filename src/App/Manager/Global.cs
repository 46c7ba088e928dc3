/*
 * Global holds the app-wide static singletons: settings and persisted local state (CInfo), player
 * data, platform services, managers, object pools, the arms box, time utilities and a PlayerPrefs
 * helper, all created by static initializers in declaration order. CInfo loads its saved files
 * from persistent storage in its constructor and writes them back through SaveGuild and
 * SaveLocalOption. CUtils keeps a server clock that ServerTime resynchronizes, and every
 * local-time helper derives from that clock with a fixed hour offset. App.Manager.Background
 * caches loaded background prefabs by name. Battle tracks the active game mode and moves the
 * user's level, grade, skill, weapon and asset event subscriptions to it on each SetMode.
 */
using UnityEngine;

using System;
using System.IO;
using System.Collections.Generic;
using Table;
using Core.Utils;
using App;
using App.Net;
using App.Data;
using App.Enum;
using App.Game;

/// <summary>
/// Global 외부 클래스 참조는 Strong네임을 지원하지 않기때문에 Global->클래스로 접근
/// </summary>
public class Global
{
	/// <summary>
	/// Global Variables
	/// </summary>
	public class CInfo
	{
		/// <summary>
		/// One-shot override for OffLimitTime: a non-zero value is returned once and then reset to
		/// zero.
		/// </summary>
		public int         NextOffLimit;
		/// <summary>
		/// Backing value for PvPAuto, written only through SetPvPAuto.
		/// </summary>
		public int         _a = 0;
		protected string   cdn = string.Empty;
		protected string   s3 = "http://tables.example";
		protected string   url = "ws://events.example/api-event-socket";
		protected string   branch = "live";
		protected long     resumeTime;
		protected string   userKeyFile;
		/// <summary>
		/// Key/value store persisted as JSON in guildFile; it holds GuildMid and MimicSeason as
		/// strings.
		/// </summary>
		protected StringMap<string> guildMap;
		protected string   guildFile;
		public    bool     MimicReward;
		private   bool     goodnightAlarmActive = true;
		/// <summary>
		/// Built lazily on the first LocalOption access from the user's Uid, then reused even if
		/// the Uid changes.
		/// </summary>
		protected string   localOptionFile;
		protected App.Data.User.LocalOpiton localOption;
		protected bool     displayLog;
		private string localPath;
		
		public System.Collections.Generic.Dictionary<int, bool> EventNotify = new System.Collections.Generic.Dictionary<int, bool>();
		
		/// <summary>
		/// HttpHeader returns this same instance, so callers add headers by mutating it.
		/// </summary>
		protected System.Collections.Generic.Dictionary<string, string> httpHeader = new System.Collections.Generic.Dictionary<string, string>();
		public class LocalData
		{
			public bool oriGameSpd = false;
		}

		public LocalData Local = new LocalData();

		public float EffectMusicVolume = 0.6f;

		/// <summary>
		/// Reads saved local data and the guild map from persistent storage, then picks a language
		/// code. Any exception aborts the rest silently, and the catch then supplies defaults for
		/// Language, Events and guildMap.
		/// </summary>
		public CInfo()
		{
			try
			{
				// The local and guild files live under the USER folder in persistent data;
				// creating the folder first lets later writes there succeed.
				string dataDir = string.Format("{0}{1}{2}", Application.persistentDataPath, Path.DirectorySeparatorChar, "USER");
				if(!Directory.Exists(dataDir)){
					Directory.CreateDirectory(dataDir);
				}
				
				localPath = string.Format("{0}{1}{2}.dat", dataDir, Path.DirectorySeparatorChar, ".local.property");
				if(File.Exists(localPath))
				{	
					string plainText  = File.ReadAllText(localPath);
					// When the file is missing, Local keeps the default LocalData from its field
					// initializer.
					Local = NJson.Decode<LocalData>(plainText);
				}
				
				// Unlike the other files, the user key file sits directly in the persistent data
				// folder, not under USER.
				userKeyFile = string.Format("{0}{1}{2}", Application.persistentDataPath, Path.DirectorySeparatorChar, ".userKey.dat");

				
				guildFile = string.Format("{0}{1}{2}", dataDir, Path.DirectorySeparatorChar, ".guildMap.dat");
				if(File.Exists(guildFile))
				{
					string plainText  = File.ReadAllText(guildFile);
					guildMap = NJson.Decode<StringMap<string>>(plainText);
				}
				// Covers both a missing file and a file that decodes to null, so GuildMid and
				// MimicSeason can index the map without null checks.
				if(guildMap == null)
				{
					guildMap = new StringMap<string>();
				}

				Events = new EventMap();
				IsPeriodPackageAlarm = false;
				
				// Maps the device language name to the code used as the key into the Language
				// table (see BasicFont); Chinese and every unlisted language yield EN.
				switch(Application.systemLanguage.ToString())
				{
				case "Korean":
					Language = "KO";
					break;
				case "Japanese":
					Language = "JP";
					break;
				case "Chinese":
					Language = "EN";
					break;
				case "ChineseTraditional":
					Language = "CT";
					break;
				default:
					Language = "EN";
					break;
				}
			}
			catch(Exception)
			{
				if(guildMap == null)
				{
					guildMap = new StringMap<string>();
				}
				if(Events == null)
				{
					Events = new EventMap();
				}
				if(Language == null)
				{
					Language = "EN";
				}
			}
		}



		/// <summary>
		/// 런처의 오토패치 서버 경로
		/// </summary>
		public string CDN
		{
			get { return cdn; }
			set{ cdn = value;  }
		}
		
		public string S3
		{
			get { return s3; }
			set { s3 = value; }
		}
		/// <summary>
		/// 게임의 제제 체크 경로
		/// </summary>
		public string Maintenance
		{
			// The file-time query value changes on every read, so each call yields a distinct URL;
			// branch selects the folder under s3.
			get{ return string.Format("{0}/{1}/game.json?version={2}", s3, branch, DateTime.Now.ToFileTime()); }
		}

		public string ReviewURL
		{
			// Uses the same per-call version query as Maintenance, but the folder is fixed to live
			// regardless of branch.
			get{ return string.Format("{0}/live/review_aos.dat?version={1}", s3, DateTime.Now.ToFileTime()); }
		}

		/// <summary>
		/// 서버 URL
		/// </summary>
		public string URL
		{
			get { return url; }
			set{ url = value; }
		}

		/// <summary>
		/// IAP Zone 명
		/// </summary>
		public string Branch
		{
			get { return branch; }
			set{ branch = value; }
		}

		/// <summary>
		/// 언어 설정
		/// </summary>
		public string Language
		{
			get;
			set;
		}
		
		/// <summary>
		/// 푸쉬 Key설정
		/// </summary>
		public string PushKey
		{
			get;
			set;
		}

		/// <summary>
		/// 앱의 마지막 종료 시간
		/// </summary>
		public long ResumeTime
		{
			get { return resumeTime; }
			set{ resumeTime = value; }
		}

		/// <summary>
		/// 디버깅 메시지 On/Off
		/// </summary>
		public bool DisplayLog
		{
			get { return displayLog; }
			set{ displayLog = value; }
		}

		/// <summary>
		/// Device의 IDFA 식별자
		/// </summary>
		public string ADID
		{
			get;
			set;
		}

		/// <summary>
		/// 갱신된 테이블 버전
		/// </summary>
		public string TableVersion
		{
			get;
			set;
		}

		/// <summary>
		/// 디바이스의 해상도 정보
		/// </summary>
		public float Zoom
		{
			get;
			set;
		}

		public bool FullRageMode
		{
			get;
			set;
		}

		/// <summary>
		/// 튜토리얼 성별 선택후 가능한 최대 계정 레벨
		/// </summary>
		public int MaxEnableLv
		{
			get;
			set;
		}

		public int IgnoreFever
		{
			get; 
			set;
		}

		public bool IsAllocMem
		{
			get;
			set;
		}
		
		public bool IsShowIapPopUp
		{
			get;
			set;
		}

		/// <summary>
		/// 기간제 패키지 알림 On/Off
		/// </summary>
		public bool IsPeriodPackageAlarm
		{
			get;
			set;
		}

		/// <summary>
		/// 기간제 골드 패키지 사용 여부 
		/// </summary>
		public bool IsUsePeriodGoldFeverPackage
		{
			get;
			set;
		}

		/// <summary>
		/// 기간제 펫 먹이 패키지 사용 여부
		/// </summary>
		public bool IsUsePeriodPetfoodFeverPackage
		{
			get;
			set;
		}

		/// <summary>
		/// Http 접속 인증 Header
		/// </summary>
		public Dictionary<string, string> HttpHeader
		{
			get{ return httpHeader; }
		}

		/// <summary>
		/// UserKey Path
		/// </summary>
		public string UserKeyFile
		{
			get{ return userKeyFile; }
		}


		public bool Agreement
		{
			get; set;
		}
		
		/// <summary>
		/// UserKey 암호화 Key
		/// </summary>
		public string UserKeyEnc
		{
			get{ return "YOUR_USER_KEY_ENCRYPTION_KEY"; }
		}

		/// <summary>
		/// 기타 정보
		/// </summary>
		public Dictionary<string, string> Etc
		{
			get; set;
		}

		/// <summary>
		/// 이벤트 관리
		/// </summary>
		public EventMap Events
		{
			get; set;
		}

		public int EventVersion
		{
			get; set;
		}

		public int RebornMinStage
		{
			get
			{
				// Planet play reads a separate minimum from the CONST table; both values are cast
				// from the table's stored value to int.
				if (Global.Data.User.IsPlayingPlanet)
					return (int)Singleton<Table.Manager>.Inst.Reader.CONST["PLANET_REBORN_MIN_STAGE"].Value;
				
				return (int)Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_MIN_STAGE"].Value;
			}
		}

		/// <summary>
		/// Server에서 받은 유일한 유저 고유번호
		/// </summary>
		public string UserKey
		{
			get
			{
				try
				{
					// Goes through the static Global.Info rather than this instance; returns empty
					// when no key has been saved yet.
					if(!File.Exists(Info.UserKeyFile))
					{
						return string.Empty;
					}
					string cipherText = File.ReadAllText(Info.UserKeyFile);
					// Decrypts the stored cipher text with UserKeyEnc; any read or decrypt failure
					// is swallowed and also yields an empty string.
					return Singleton<Aes128>.Inst.DecryptText(cipherText, Info.UserKeyEnc);
				}
				catch
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// 오프라인 보상 지연 시간 설정
		/// </summary>
		public long OffPauseTime
		{
			get;
			set;
		}

		/// <summary>
		/// 기본 폰트
		/// </summary>
		public string BasicFont
		{
			// Falls back to a fixed font resource path before the table reader exists; once it
			// does, Language must be a key in the Language table or the lookup fails.
			get{ return Singleton<Table.Manager>.Inst.Reader !=  null ? Singleton<Table.Manager>.Inst.Reader.Language[Language].Font : "Font/NanumBarunGothicBold"; }
		}

		/// <summary>
		/// 제제 공지사항 폰트
		/// </summary>
		public string InfoFont
		{
			get
			{
				return "SDKukdetopokki-bBd";
			}
		}

		/// <summary>
		/// 오프라인 보상 호출 갱신 시간설정
		/// </summary>
		public int OffLimitTime
		{
			get
			{
				// Reading this property has a side effect. Zero means no override, so the delay
				// comes from OFFLINE_REWARD_DELAY; otherwise the stored value is returned once and
				// cleared. With NextOffLimit 30, the first read yields 30 and later reads return
				// the table value.
				if(this.NextOffLimit == 0)
				{
					return (int)Singleton<Table.Manager>.Inst.Reader.CONST["OFFLINE_REWARD_DELAY"].Value;
				}
				else
				{
					int ret = this.NextOffLimit;
					this.NextOffLimit = 0;
					return ret;
				}
			}
		}

		public int PvPAuto
		{
			get{ return _a; }
		}


		public bool GoodnightAlarmActive {
			get
			{
				return goodnightAlarmActive;
			}
			set
			{
				goodnightAlarmActive = value;
			}
		}

		public void SetPvPAuto(int value)
		{
			this._a = value;
		}


		#region Guild Management

		public string GuildMid
		{
			get
			{
				// A missing key reads as an empty string; the setter writes through to disk
				// immediately via SaveGuild.
				if(this.guildMap.ContainsKey("GuildMid")){
					return this.guildMap["GuildMid"];
				}
				return string.Empty;
			}
			set
			{
				this.guildMap["GuildMid"] = value;
				this.SaveGuild();
			}
		}

		/// <summary>
		/// 하루 기간제 패키지 생성 거부.
		/// </summary>
		public bool PeriodPackageOnedayDeny
		{
			get
			{
				// Stores only the day of the month, under a key suffixed with the user's Uid, so
				// each account has its own flag; 0 means never set.
				int day = PlayerPrefs.GetInt("PeriodPackageOnedayDeny" + Global.Data.User.Uid, 0);

				if (day == 0)
					return false;

				var coreTime = Global.Utils.ToLocalTime();

				// Compares the stored day with the day of the server-based local time; for
				// example, a stored 15 on the 15th returns true.
				if (day == coreTime.Day)
					return true;
				
				return false;
			}
			set
			{
				// Assigning false writes nothing, so an already stored day stays in effect.
				if (value == true)
				{
					System.DateTime coreTime = Global.Utils.ToLocalTime();

					PlayerPrefs.SetInt("PeriodPackageOnedayDeny" + Global.Data.User.Uid, coreTime.Day);
					PlayerPrefs.Save();
				}
			}
		}

		/// <summary>
		/// 미믹 보상 체크
		/// </summary>
		public int MimicSeason
		{
			get
			{
				if(this.guildMap.ContainsKey("MimicSeason")){
					// The value is stored as a string in guildMap; a non-numeric entry makes
					// Convert.ToInt32 throw.
					return Convert.ToInt32(this.guildMap["MimicSeason"]);
				}
				return 0;
			}
			set
			{
				this.guildMap["MimicSeason"] = value.ToString();
				this.SaveGuild();
			}
		}
		#endregion


		#region Local Option
		public App.Data.User.LocalOpiton LocalOption
		{
			get
			{
				// Data.User.Uid must be set before the first access, because the path is fixed
				// from it here and never rebuilt.
				if (localOptionFile == null)
				{
					localOptionFile = string.Format("{0}{1}{2}.localOption.dat", Application.persistentDataPath, Path.DirectorySeparatorChar, Data.User.Uid);
				}

				// Loaded once and cached; a missing file yields fresh defaults that are not
				// written until SaveLocalOption.
				if (localOption == null)
				{
					if(File.Exists(localOptionFile))
					{
						string plain = File.ReadAllText(localOptionFile);
						localOption = NJson.Decode<App.Data.User.LocalOpiton>(plain);
					}
					else
					{
						localOption = new App.Data.User.LocalOpiton();
					}
				}
				return localOption;
			}
		}

		protected void SaveGuild()
		{
			try
			{
				// Serializes the whole map on each change; failures are logged through AppLogger
				// and not rethrown.
				string plainText = NJson.Encode(this.guildMap);
				File.WriteAllText(this.guildFile, plainText);
			}
			catch(Exception e)
			{
				AppLogger.OnException(e, false);
			}
		}

		public void ResetGuild()
		{
			try
			{
				// Only the file is deleted; the in-memory guildMap keeps its entries until CInfo
				// is constructed again.
				File.Delete(this.guildFile);
			}
			catch(Exception e)
			{
				AppLogger.OnException(e, false);
			}
		}
		#endregion


		#region Account Manager
		public void SaveLocalOption()
		{
			try
			{
				// Reading LocalOption first ensures localOptionFile is set before the write, even
				// if nothing had loaded the options yet.
				string plainText = NJson.Encode(LocalOption);
				File.WriteAllText(localOptionFile, plainText);
			}
			catch(Exception e)
			{
				AppLogger.OnException(e, false);
			}
		}
		#endregion
	}

	/// <summary>
	/// Game User Data
	/// </summary>
	public class CData
	{
		public User  User = new User();
		public App.Data.Guild Guild = new App.Data.Guild();
		public Ranking Ranking = new Ranking();
		public OffRewards OffRewards = new OffRewards();
	}

	/// <summary>
	/// Game Service
	/// </summary>
	public class CPlatform
	{
		public Platform.IAPBase       IAP;
		public Platform.FBAuth        FBAuth;
		public Platform.Ads           Ads;
	}

	/// <summary>
	/// Game Manager
	/// </summary>
	public class CManager
	{
		public App.Manager.Resource   Resource = new App.Manager.Resource();
		public App.Manager.Scene      Scene = new App.Manager.Scene();
		public App.Manager.Battle     Battle = new App.Manager.Battle();
		public App.Manager.Random     Random = new App.Manager.Random();
		
		public App.Manager.UI         UI = new App.Manager.UI();
		public App.Manager.Background Background = new App.Manager.Background();
	}


	/// <summary>
	/// Repeatedly allocated resource pool
	/// </summary>
	public class CPool
	{
		public Pool<App.ApplySkill>   ApplySkill = new Pool<App.ApplySkill>();
		public Pool<App.Data.Unit.CActive> ActiveSkill = new Pool<App.Data.Unit.CActive>();
		public Pool<App.UnitDesc>     UnitDesc = new Pool<App.UnitDesc>();
		public Pool<App.Stats>        Stats = new Pool<App.Stats>();
		public Pool<WaitTimer>        Timer = new Pool<WaitTimer>();
		public Pool<RewardItem>       RewardItem = new Pool<RewardItem>();
		public Pool<App.Buff>         Buff = new Pool<App.Buff>();
		public Pool<WaitMsg>          WaitMsg = new Pool<WaitMsg>();
		public Pool<App.Unit.Helper>  Helper = new Pool<App.Unit.Helper>();
		public Pool<App.Unit.Pet>     Pet = new Pool<App.Unit.Pet>();
		public Pool<App.Unit.NPC>     NPC = new Pool<App.Unit.NPC>();
		public Pool<App.Unit.Projectile> Projectile = new Pool<App.Unit.Projectile>();
		protected Pool<App.Unit.PC>   PC = new Pool<App.Unit.PC>();
		protected Pool<App.Unit.Shaman> Shaman = new Pool<App.Unit.Shaman>();
		protected Pool<App.Unit.SheepKnight> SheepKnight = new Pool<App.Unit.SheepKnight>();
		protected Pool<App.Unit.MudoUnit> Mudo = new Pool<App.Unit.MudoUnit>();
		protected Pool<App.Unit.DwarfUnit> Dwarf = new Pool<App.Unit.DwarfUnit>();
		protected Pool<App.Unit.IronPrinceUnit> IronPrince = new Pool<App.Unit.IronPrinceUnit>();
		protected Pool<App.Unit.DinoUnit> DinoUnit = new Pool<App.Unit.DinoUnit>();
		protected Pool<App.Unit.GamblerUnit> Gambler = new Pool<App.Unit.GamblerUnit>();
		protected Pool<App.Unit.Summon>         Summon = new Pool<App.Unit.Summon>();
		protected Pool<App.Unit.SummonBearUnit> SummonBear = new Pool<App.Unit.SummonBearUnit>();
		
		/// <summary>
		/// Empties the timer pool and the unit pools named below; each Clear is independent, so
		/// their order does not matter.
		/// </summary>
		public void Reset()
		{
			this.Timer.Clear();
			this.PC.Clear();
			this.NPC.Clear();
			this.Summon.Clear();
			this.Helper.Clear();
			this.Projectile.Clear();
			this.SheepKnight.Clear();
			this.Shaman.Clear();
			this.Mudo.Clear();
			this.Dwarf.Clear();
			this.IronPrince.Clear();
			this.Gambler.Clear();
		}

		/// <summary>
		/// Chooses a pool by idx, with the pairs 1010/41010 and 1012/41012 each sharing one pool
		/// and any other id falling to the generic PC pool; ReleasePC must keep the same mapping.
		/// </summary>
		public App.Unit.PC AllocPC(int idx)
		{
			switch(idx) {
			case 1006: return Shaman.GetObject(idx);
			case 1007: return SheepKnight.GetObject(idx);
			case 1010: 
			case 41010: return Mudo.GetObject(idx);
			case 1011: return Dwarf.GetObject(idx);
			case 1012: 
			case 41012: return IronPrince.GetObject(idx);
			case 1014: return DinoUnit.GetObject(idx);
			case 1015: return Gambler.GetObject(idx);
			default:   return PC.GetObject(idx);
			}
		}

		/// <summary>
		/// Each cast requires that pc came from AllocPC with the same idx; a Data.Idx that names a
		/// pool different from the object's type throws InvalidCastException.
		/// </summary>
		public void ReleasePC(App.Unit.PC pc)
		{
			// Routes by Data.Idx, using the same id-to-pool rules as AllocPC.
			switch(pc.Data.Idx)
			{
			case 1006: Shaman.ReleaseObject((App.Unit.Shaman)pc); break;
			case 1007: SheepKnight.ReleaseObject((App.Unit.SheepKnight)pc); break;
			case 1010:
			case 41010: Mudo.ReleaseObject((App.Unit.MudoUnit)pc); break;
			case 1011: Dwarf.ReleaseObject((App.Unit.DwarfUnit)pc); break;
			case 1012:
			case 41012: IronPrince.ReleaseObject((App.Unit.IronPrinceUnit)pc); break;
			case 1014: DinoUnit.ReleaseObject((App.Unit.DinoUnit)pc); break;
			case 1015: Gambler.ReleaseObject((App.Unit.GamblerUnit)pc); break;
			default: PC.ReleaseObject(pc);break;
			}
		}

		/// <summary>
		/// Only idx 10111 uses the SummonBearUnit pool; every other id comes from the generic
		/// Summon pool.
		/// </summary>
		public App.Unit.Summon AllocSummon(int idx) {
			switch (idx) {
				case 10111: return SummonBear.GetObject(idx);
			}
			
			return Summon.GetObject(idx);	
		}
		
		public void ReleaseSummon(App.Unit.Summon summon) {
			// Release routes by Data.Idx, so it must still match the idx given to AllocSummon for
			// the cast to succeed.
			int idx = summon.Data.Idx;
			
			switch (idx) {
				case 10111: 
					SummonBear.ReleaseObject((App.Unit.SummonBearUnit)summon);
					break;
				default:
					Summon.ReleaseObject(summon);
					break;
			}
		}
	}


	/// <summary>
	/// Excute Unit Actions
	/// </summary>
	public class CBox
	{
		public App.Game.ArmBox Arms = new ArmBox();
	}


	/// <summary>
	/// Global Methods
	/// </summary>
	public class CUtils
	{
		/// <summary>
		/// Server epoch seconds captured at the last resync, paired with clientTime.
		/// </summary>
		protected long  serverTime;
		/// <summary>
		/// Time.realtimeSinceStartup at that resync, used to measure the time elapsed since.
		/// </summary>
		protected float clientTime;
		protected int tz = 9; //한국시간
		protected int tzBySec = 9 * 60 * 60; // tz 시각의 초단위

		/// <summary>
		/// 서버에서 가져온 시간을 기초로 현시간 계산
		/// </summary>
		public long Secs()
		{
			// Adds the whole seconds elapsed since the last resync: serverTime 1000 with 2.7 s
			// elapsed gives 1002. Before any resync both fields are 0, so it returns seconds since
			// startup.
			int local = Mathf.FloorToInt(Time.realtimeSinceStartup - clientTime);
			return serverTime + local;
		}

		/// <summary>
		/// 서버에서 가져온 시간을 기초로 현시간 계산
		/// </summary>
		public long MSecs()
		{
			float local = Time.realtimeSinceStartup - clientTime;
			// Millisecond variant: serverTime 1000 with 2.7 s elapsed gives 1,000,000 + 2,700 =
			// 1,002,700.
			long tick = serverTime * 1000 + (long)Mathf.FloorToInt(local * 1000f);
			return tick;
		}


		public long ServerTime
		{
			get { return this.serverTime; }
			set
			{
				// Non-positive values are ignored.
				if(value > 0)
				{
					// Compares against the current estimate, not the last stored value: if Secs()
					// is 1000, setting 1001 keeps the clock (gap 1), while 1002 resets both
					// serverTime and clientTime.
					float gap =  Mathf.Abs(this.Secs() - value);
					if(gap > 1)// 서버– 단말 시간차이가 1초 이상 발생시 갱신
					{
						this.serverTime = value;
						this.clientTime = Time.realtimeSinceStartup;
					}
				}
			}
		}

		public long TzBySec
		{
			get {return tzBySec;}
		}
		/// <summary>
		/// 테이블에 정의된 포맷을 적용
		/// </summary>
		public string ToRichTextFmt(System.Text.RegularExpressions.MatchCollection mc, string text, float value)
		{
			// Requires at least one match; only the first match is checked for the :P percent
			// marker and replaced.
			string key = mc[0].ToString();
			if(key.IndexOf(":P") >= 0)
			{
				// In the percent path the value is scaled by 100 and formatted with two decimals.
				// Below 10, a .00 tail is dropped (0.05 gives "5", 0.055 gives "5.50"); at 10 or
				// more, the decimals are cut (0.123 gives "12").
				value = value * 100f;
				
				string rValue = string.Format("{0:F}", value);
				string[] str = rValue.Split(new char[]{'.'});
				
				if(value < 10) {
					if(str.Length > 1 && str[1] == "00")
					{
						rValue = str[0];
					}
				}
				else
				{
					rValue = str[0];
				}
				
				text = text.Replace(key, rValue);
				return text;
			}

			// Without :P, text is used as a composite format string, with value as argument {0}.
			return string.Format(text, value);

		}

		public System.DateTime ToLocalTime(DateTime dt)
		{
			// Adds a fixed offset of tz hours regardless of the device time zone.
			return dt.AddHours(tz);
		}
		
		public System.DateTime GlobalTime
		{
			get
			{
				// Builds a DateTime from the synced clock's Unix epoch seconds, then shifts it by
				// tz hours; the parameterless ToLocalTime gives the same result.
				DateTime orign = new System.DateTime(1970, 1, 1).AddSeconds(this.Secs());
				return ToLocalTime(orign);
			}
		}

		public System.DateTime ToLocalTime(long secs) //Client Local Time
		{
			DateTime globaltime = new System.DateTime(1970, 1, 1).AddSeconds(secs);
			return ToLocalTime(globaltime);
		}
		
		public System.DateTime ToLocalTime() //Client Local Time
		{
			long uts = this.Secs();
			DateTime globaltime = new System.DateTime(1970, 1, 1).AddSeconds(uts);
			return ToLocalTime(globaltime);
		}
		
		public string GetPrefabName(string name)
		{
			string[] strArr = name.Split(new char[]{'/'});
			// Returns the segment after the last '/', so "Unit/Hero/Knight" gives "Knight"; a name
			// without '/' is returned whole.
			return strArr[strArr.Length - 1];
		}
		
		public bool IsEqualDate(DateTime d1, DateTime d2)
		{
			// Compares calendar dates only; the time of day is ignored.
			return d1.Year == d2.Year && d1.Month == d2.Month && d1.Date == d2.Date;
		}
		
		public int GetWeekNum(DateTime d)
		{
			// Counts weeks from January 1, shifted by its weekday. For a date 10 days after a
			// Wednesday (3) Jan 1, (10 + 3) / 7 ≈ 1.86 rounds up to 2. Jan 1 itself gives 1, or 0
			// when it falls on a Sunday.
			DateTime orign = Convert.ToDateTime(string.Format("{0}-01-01", d.Year));
			return Mathf.CeilToInt(((float)d.Subtract(orign).TotalSeconds / 86400 + (int)orign.DayOfWeek) / 7 );
		}
		
		/// <summary>
		/// Copies the table entry's indexed KeyName accessor into a list; the three converters
		/// below follow the same pattern for key times and stage backgrounds.
		/// </summary>
		public List<string> ToKeyName(TBL.Data.CMimicBoxAni info)
		{
			List<string> list = new List<string>();
			
			for(int idx = 0; idx < info.KeyNameLength; idx++)
			{
				list.Add(info.KeyName(idx));
			}
			return list;
		}
		
		public List<int> ToKeyTime(TBL.Data.CMimicBoxAni info)
		{
			List<int> list = new List<int>();
			
			for(int idx = 0; idx < info.KeyTimeLength; idx++)
			{
				list.Add(info.KeyTime(idx));
			}
			return list;
		}
		
		
		public List<string> ToKeyName(TBL.Data.CStageBG info)
		{
			List<string> list = new List<string>();
			
			for(int idx = 0; idx < info.KeyNameLength; idx++)
			{
				list.Add(info.KeyName(idx));
			}
			return list;
		}
		
		public List<int> ToKeyTime(TBL.Data.CStageBG info)
		{
			List<int> list = new List<int>();
			
			for(int idx = 0; idx < info.KeyTimeLength; idx++)
			{
				list.Add(info.KeyTime(idx));
			}
			return list;
		}
	}

    /// <summary>
    /// Wraps PlayerPrefs reads and writes. The UID_ methods prefix the key with the current user's
    /// Uid, so uid 42 and key "Opt" store under "42_Opt". Every save calls PlayerPrefs.Save
    /// immediately.
    /// </summary>
    public class PlayerPrefsManager
    {
        /// <summary>
        /// UID 적용 UID_ 파라미터 삽입
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void UID_SaveData(string key, string value)
        {
            string uid_key = string.Format("{0}_{1}", Global.Data.User.Uid, key);
            PlayerPrefs.SetString(uid_key, value);
            PlayerPrefs.Save();
        }

        public string UID_GetData(string key)
        {
            string uid_key = string.Format("{0}_{1}", Global.Data.User.Uid, key);
            string ret_value = string.Empty;

            // A missing key yields an empty string.
            if (PlayerPrefs.HasKey(uid_key))
                ret_value = PlayerPrefs.GetString(uid_key);

            return ret_value;
        }

        public void UID_SaveClassData(string key, object value)
        {
            string uid_key = string.Format("{0}_{1}", Global.Data.User.Uid, key);
            // Objects are stored as JsonUtility JSON strings, so only fields that JsonUtility
            // serializes survive a round trip.
            PlayerPrefs.SetString(uid_key, JsonUtility.ToJson(value));
            PlayerPrefs.Save();
        }

        public T UID_GetClassData<T>(string key) where T : class
        {
            string uid_key = string.Format("{0}_{1}", Global.Data.User.Uid, key);
            T ret_value = null;

            // Returns null when the key is absent.
            if (PlayerPrefs.HasKey(uid_key))
                ret_value = JsonUtility.FromJson<T>(PlayerPrefs.GetString(uid_key));

            return ret_value;
        }


        /// <summary>
        /// Same as the UID_ variants but with the key used as given, so the values are shared
        /// across accounts.
        /// </summary>
        public void SaveData(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        public string GetData(string key)
        {
            string ret_value = string.Empty;

            if (PlayerPrefs.HasKey(key))
                ret_value = PlayerPrefs.GetString(key);

            return ret_value;
        }

        public void SaveClassData(string key, object value)
        {
            PlayerPrefs.SetString(key, JsonUtility.ToJson(value));
            PlayerPrefs.Save();
        }

        public T GetClassData<T>(string key) where T : class
        {
            T ret_value = null;

            if (PlayerPrefs.HasKey(key))
                ret_value = JsonUtility.FromJson<T>(PlayerPrefs.GetString(key));

            return ret_value;
        }
    }

    /// <summary>
    /// These three click dictionaries start as null and must be assigned before use.
    /// </summary>
    public static Dictionary<Vector3, double> ClickPositionTime;
	public static Dictionary<Vector3, List<float>> ClickTimeInterval;
	public static Dictionary<float, int> ClickTimeIntervalCount;
	/// <summary>
	/// Static initializers run in order, so Info is constructed, and reads its files, before Data
	/// exists; CInfo's constructor must not touch Global.Data.
	/// </summary>
	public static CInfo      Info = new CInfo();
	public static CData      Data = new CData();
	public static CPlatform  Platform = new CPlatform();
	public static CManager   Manager = new CManager();
	public static CPool      Pool = new CPool();
	public static CBox       Box = new CBox();
	public static CUtils     Utils = new CUtils();
    
    public static int wrongInputCount = 0;

    public static PlayerPrefsManager playerPrefsManager = new PlayerPrefsManager();

    public static bool IsIPhoneX()
    {
		//*** 임시조치: False
		return false;
	}
	
	public static float IPhoneXOffset = 90f;

	private static int deviceIdx = -100; // Unknown platform
}


namespace App.Manager
{
	using Scenario = App.Game.Scenario;
	using Dungeon = App.Game.Dungeon;
	using PvP = App.Game.PvP;
	using Raid = App.Game.Raid;
	using Planet = App.Game.Planet;
	using CapsuleKingdom = App.Game.CapsuleKingdom;
	using DefenseBattle = App.Game.DefenseBattle;

	/// <summary>
	/// Caches background prefabs loaded from Resources under "Background/", keyed by name.
	/// </summary>
	public class Background
	{
		protected Dictionary<string, Item> prefabs;
		protected string path = "Background/";
		public Background()
		{
			prefabs = new Dictionary<string, Item>();
		}

		public GameObject LoadResource(string name)
		{
			// Locks the cache so concurrent callers cannot both load and insert the same name.
			lock(prefabs)
			{
				if(!prefabs.ContainsKey(name))
				{
					// A failed load throws instead of caching null, so a bad name fails on every
					// call; the returned object is the shared loaded asset, not an instance.
					GameObject uob = Resources.Load(path + name) as GameObject;
					if(uob == null)
					{
						throw new Exception(string.Format("__not_found_texture:{0}", name));
					}
					prefabs[name] =  new Item(name, uob);
				}
				return prefabs[name].Get();
			}
		}

		public class Item
		{
			protected string name;
			protected GameObject texture;
			public Item(string name, GameObject texture)
			{
				this.name = name;
				this.texture =  texture;
			}
			
			public string Name
			{
				get{ return name; }
			}
			
			public GameObject Texture
			{
				get{ return texture; }
			}
			
			/// <summary>
			/// Returns the same object as Texture.
			/// </summary>
			public GameObject Get()
			{
				return texture;
			}
		}
	}

	public class Battle
	{
		protected Scenario        scenario;
		protected Dungeon         dungeon;
		protected PvP             pvp;
		protected Raid            raid;
		protected Planet          planet;
		protected CapsuleKingdom  capsuleKingdom;
		protected DefenseBattle   defenseBattle;
		
		/// <summary>
		/// The active mode; its event methods receive the user's level, grade, skill, weapon and
		/// asset events.
		/// </summary>
		protected GameMode        now;

		/// 레벨업
		public User.LevelUpDelegate    LevelUp;
		
		/// 진화
		public User.GradeUpDelegate    GradeUp;
		
		/// 스킬
		public User.SkillUpDelegate    SkillUp;
		
		/// 무기교체
		public User.WeaponSwapDelegate WeaponSwap;
		
		/// 자산, 포인트 등 
		public User.AssetDelegate      AssetEvt;
		
		public Battle()
		{
			scenario = new Scenario();
			dungeon = new Dungeon();
			// Scenario becomes the first active mode, so Now is never null after construction;
			// pvp, raid and the other modes stay null until SetMode receives them.
			SetMode(scenario);
		}
		
		public GameMode Now
		{
			get{ return now; }
		}

		public Scenario Scenario
		{
			get{ return scenario; }
		}
		
		public Dungeon Dungeon
		{
			get{ return dungeon;}
		}

		public PvP PvP
		{
			get{ return pvp;}
		}

		public Raid Raid
		{
			get{ return raid;}
		}

		public Planet Planet
		{
			get{ return planet;}
		}
		
		public CapsuleKingdom CapsuleKingdom
		{
			get{ return capsuleKingdom;}
		}
		
		public DefenseBattle DefenseBattle
		{
			get{ return defenseBattle;}
		}

		public void SetMode(GameMode mode)
		{
			// Unsubscribes the handlers created for the previous mode before replacing them, so
			// each user event reaches only the current mode; on the first call now is null and
			// this step is skipped.
			if(this.now != null)
			{
				Global.Data.User.LevelUpEvt -= this.LevelUp;
				Global.Data.User.GradeUpEvt -= this.GradeUp;
				Global.Data.User.SkillUpEvt -= this.SkillUp;
				Global.Data.User.WeaponSwapEvt -= this.WeaponSwap;
				Global.Data.User.AssetEvt -= this.AssetEvt;
			}

			now  = mode;


			// Also stores the mode in its typed field, so properties such as PvP return the latest
			// instance. The cast requires the mode's runtime type to match its Mode value, and
			// modes not listed still become Now.
			switch(mode.Mode)
			{
			case GAME_MODE.SCENARIO:
				scenario = (Scenario)mode;
				break;
			case GAME_MODE.DUNGEON:
				dungeon = (Dungeon)mode;
				break;
			case GAME_MODE.PVP:
				pvp = (PvP)mode;
				break;
			case GAME_MODE.RAID:
				raid = (Raid)mode;
				break;
			case GAME_MODE.CAPSULEKINGDOM:
				capsuleKingdom = (CapsuleKingdom) mode;
				break;
			case GAME_MODE.PLANET:
				planet = (Planet) mode;
				break;
			case GAME_MODE.DEFENSE:
				defenseBattle = (DefenseBattle) mode;
				break;
			}



			// New delegates bound to the current mode are kept in the public fields so the next
			// SetMode can remove exactly these.
			this.LevelUp = new User.LevelUpDelegate(this.now.PCLevelUpEvent);
			this.GradeUp = new User.GradeUpDelegate(this.now.PCGradeUpEvent);
			this.SkillUp = new User.SkillUpDelegate(this.now.PCSkillUpEvent);
			this.WeaponSwap = new User.WeaponSwapDelegate(this.now.PCWeaponSwapEvent);
			this.AssetEvt = new User.AssetDelegate(this.now.UserAssetEvnet);

			Global.Data.User.LevelUpEvt += this.LevelUp;
			Global.Data.User.GradeUpEvt += this.GradeUp;
			Global.Data.User.SkillUpEvt += this.SkillUp;
			Global.Data.User.WeaponSwapEvt += this.WeaponSwap;
			Global.Data.User.AssetEvt += this.AssetEvt;
		}
	}

}
