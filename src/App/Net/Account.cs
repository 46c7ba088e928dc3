/*
 * Describes a player account as exchanged over the network, with nested record types for guild,
 * daily counters, rebirth, raids, planets and the ore challenge. Asset amounts arrive as strings
 * in _assets. The first read of assets turns them, under a lock, into a cached map of BigInteger
 * values keyed by the same strings. Several nested types offer a Set method that copies another
 * instance's fields, and JoinItem reports its stored count only while its date string is today's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;

namespace App.Net
{
    public class Account
    {
        public class AssetMap : Dictionary<string, Core.BigInt.BigInteger>
        {

            /// <summary>
            /// The enum value is turned into its decimal string: a member whose value is 3 reads
            /// key "3". A key that is absent throws from the base dictionary indexer.
            /// </summary>
            public Core.BigInt.BigInteger this[App.Enum.ASSET key]
            {
                get {
                    string TKey = Convert.ToString((int)key);
                    return base[TKey];
                }
                set
                {
                    string TKey = Convert.ToString((int)key);
                    base[TKey] = value;
                }
            }
        }

        /// <summary>
        /// String-keyed map of Mileage records.
        /// </summary>
        public class MileageMap : StringMap<Mileage> { }

        public class Guild
        {
            public class Donation {
                public Int64 date;
                public int count;
            }

            public Int64 gid;
            public Int64 mimic;
            public Guild.Donation donation;
        }

        public class JoinItem
        {
            public string _d;
            public int _c;

            /// <summary>
            /// Compares the stored date string to today's local date formatted as two-digit year,
            /// month and day; on any other day the count reads as 0, without changing _c.
            /// </summary>
            public int Count
            {
                get
                {
                    DateTime now = Global.Utils.ToLocalTime();
                    string today = String.Format("{0:yyMMdd}", now);

                    if (today != _d)
                    {
                        return 0;
                    }
                    return _c;
                }
            }

            /// <summary>
            /// Copies both the date string and the count from another record.
            /// </summary>
            public void Set(JoinItem value)
            {
                _d = value._d;
                _c = value._c;
            }
        }

        public class Reborn
        {
            public int count;
            public Int64 last;
            public float karmaPerMin;
            public float stagePerMin;

            /// <summary>
            /// Copies all four fields from another record.
            /// </summary>
            public void Set(Reborn data)
            {
                count = data.count;
                last = data.last;
                karmaPerMin = data.karmaPerMin;
                stagePerMin = data.stagePerMin;
            }
        }

        public class RaidJoin
        {
            /// <summary>
            /// Both lists are created with the object, so they are empty rather than null by
            /// default.
            /// </summary>
            public List<int> join = new List<int>();
            public List<int> standBy = new List<int>();
        }

        /// <summary>
        /// Per-planet record holding its own stage, limits, slots, rage, stage rewards and rebirth
        /// data, alongside the same-named account-level fields.
        /// </summary>
        public class Planet
        {
            public int planetIndex;
            public PLANET_STATE_TYPE state;
            public Account.Reborn reborn;
            public int stage;
            public int nowMax;
            public int maxLv;
            public List<int> slots;
            public Rage rage;
            public StringMap<StageReward> stageReward;
            public List<int> joins;


        }

        public class OreChallenge {

            public int seasonIdx;
            public int goalIndex;
            public int previousBestCandyRecord;

        }
        

        public string                       uid;
        public Reborn                       reborn;
        public int                          stage;
        public string                       nick;
        public int                          nowMax;
        public int                          maxLv;
        public int                          partyLv;
        public List<int>                    slots;
        public CharacterMap                 characters;
        public int                          helper;
        public HelperMap                    helpers;
        public WeaponInven                  weaponInven;
        public MythWeaponPointMap           mythWeaponPoint;
        public BoxMap                       boxInven;
        public AchievementMap               achieves;
        public Rage                         rage;
        public HotDeal                      hotDeal;
        public IAPMap                       iapHistory;
        public string                       totalHp;
        public Option                       option;
        public DungeonMap                   dungeons;
        public DungeonTicket                dungeonTicket;
        public GoldDungeonTicket            goldDungeonTicket;
        public DanceReward                  danceReward;
        public StringMap<StageReward>       stageReward;
        public StringMap<Deck>              decks;
        /// <summary>
        /// Raw asset strings; the source that assets parses from.
        /// </summary>
        public Dictionary<string,string>    _assets;
        public PvP                          pvp;
        public PvPTicket                    pvpTicket;
        public ShopMap                      shops;
        public ShopBoxMap                   shopBoxMap;
        public CostumeMap                   costumeMap;
        /// <summary>
        /// Stays null until assets is first read, then holds the parsed map.
        /// </summary>
        AssetMap                            assetMap = null;
        public Guild                        guild;
        public StringMap<long>              waitGuild;
        public StringMap<int>               platform;
        public Transcendence                transcendence;
        public JoinItem                     fbPost;
        public Sleep                        sleep;
        public StringMap<RaidJoin>          raids;
        public List<int>                    tutorial;
        public PetMap                       pets;
        public PetMileageMap                petMileages;
        public PlanetFuel                   planetFuel;
        public List<Planet>                 planets;
        public int                          capsuleKingdomStage;
        public StringMap<StartDash>         startDash;
        public ACCOUNT_STATE                accountState;
        public int                          bestCandyRecord;
        public OreChallenge                 oreChallenge;
        public Mine                         mine;
        public MineTicket                   mineTicket;
        public MineRevivalTicket            mineRevivalTicket;
        public RankingReward                mineRankingReward;
        public int                          dayReforgeCount;
        public MileageMap                   mileages;
        public StringMap<AdFreeBoxOpenNum>  adFreeBoxes;
        public StringMap<ActionLimitCount>  actionLimitCount;
        public Int64                        goldFeverBonusDate;
        public Int64                        goldFeverUpgradeBonusDate;
        public Int64                        petFoodFeverBonusDate;
        public UserAlphabetEvent            userAlphabetEvent;
        /// <summary>
        /// Lock object that keeps two threads from building the asset map at the same time.
        /// </summary>
        private object _assetMap = new object();
        public AssetMap assets
        {
            get {

                lock (_assetMap)
                {
                    // Built only once; later changes to _assets are not reflected in the cached
                    // map.
                    if (assetMap == null)
                    {
                        assetMap = new AssetMap();
                        
                        foreach (KeyValuePair<string, string> pair in _assets)
                        {
                            // Each value string is parsed into a BigInteger under the same key.
                            assetMap[pair.Key] = new Core.BigInt.BigInteger(pair.Value);
                        }
                    }
                }


                return assetMap;
            }
        }

        /// <summary>
        /// Several reference fields, among them uid, nick, fbPost, tutorial, stageReward,
        /// oreChallenge and adFreeBoxes, are not created here and stay null until assigned.
        /// </summary>
        public Account()
        {
            reborn      = new Reborn();
            slots       = new List<int>();
            characters  = new CharacterMap();
            helpers     = new HelperMap();
            weaponInven     = new WeaponInven();
            _assets     = new Dictionary<string, string>();
            boxInven    = new BoxMap();
            rage        = new Rage();
            hotDeal     = new HotDeal();
            achieves    = new AchievementMap();
            shops       = new ShopMap();
            shopBoxMap  = new ShopBoxMap();
            iapHistory  = new IAPMap();
            option      = new Option();
            dungeons    = new DungeonMap();
            dungeonTicket = new DungeonTicket();
            goldDungeonTicket = new GoldDungeonTicket();
            platform    = new StringMap<int>();
            danceReward = new DanceReward();
            guild       = new Guild();
            decks       = new StringMap<Deck>();
            pvp         = new PvP();
            pvpTicket   = new PvPTicket();
            costumeMap  = new CostumeMap();
            sleep       = new Sleep();
            raids       = new StringMap<RaidJoin>();
            pets        = new PetMap();
            petMileages = new PetMileageMap();
            planetFuel  = new PlanetFuel();
            planets     = new List<Planet>();
            mine        = new Mine();
            mineTicket  = new MineTicket();
            mineRevivalTicket = new MineRevivalTicket();
            mileages    = new MileageMap();
            actionLimitCount = new StringMap<ActionLimitCount>();
            goldFeverBonusDate = 0;
            goldFeverUpgradeBonusDate = 0;
            petFoodFeverBonusDate = 0;
            userAlphabetEvent = new UserAlphabetEvent();
        }
    }
}
