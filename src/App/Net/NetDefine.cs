/*
 * Declares the request and reply message types for raid boss, egg and pet, planet, mine, reforge
 * and cheat calls. Each call is an outer class that nests a Req deriving from ReqBase and an Ack
 * deriving from AckBase. The outer class holds only an empty constructor and, in some cases, enums
 * or helper types shared by its Req and Ack. Every Req constructor assigns the api string that
 * names its call, and the public fields carry the payload. Some Acks reuse other Acks by
 * inheritance or by embedding, so a change to RaidBossInfo.Ack or CheckOffReward.Ack also changes
 * the replies built on them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace App.Net
{
    public class SleepReset {
        public SleepReset() { }

        /// <summary>
        /// Carries no payload beyond the api string set in its constructor, and its Ack adds no
        /// fields either.
        /// </summary>
        public class Req : ReqBase {
            public Req() {
                api = "_sleep_reset";
            }
        }
        public class Ack : AckBase {
            public Ack() { }
        }
    }

    /// <summary>
    /// 레이드 보스 정보 요청
    /// </summary>
    public class RaidBossInfo {
        public RaidBossInfo() { }

        public class Req : ReqBase {
            public Req() {
                api = "_raid_boss_info";
            }
        }
        /// <summary>
        /// Also the base of RaidBossOpen.Ack and RaidBossCancel.Ack, so its fields and RaidOpenNum
        /// apply to those replies too.
        /// </summary>
        public class Ack : AckBase {
            public RaidBoss         raid;
            public long             openDate;   // 레이드 열림 시간
            public int              openNum;    // 현재까지 열린 횟수
            public int              maxLv;
            public RaidBoss.Battle  now;
            public Ack() { }

            /// <summary>
            /// Returns openNum only when openDate falls on the same calendar day as the
            /// parameterless ToLocalTime() result, and returns 0 otherwise, so a count from an
            /// earlier day reads as zero. For example, openNum 3 with openDate on the same date
            /// gives 3, while an openDate on the previous date gives 0.
            /// </summary>
            public int RaidOpenNum {
                get {
                    DateTime openTime = Global.Utils.ToLocalTime();
                    DateTime serverTime = Global.Utils.ToLocalTime(openDate);
                    // Year, month and Date must all match. Time of day is ignored because
                    // DateTime.Date drops the time part.
                    if (openTime.Year == serverTime.Year && openTime.Month == serverTime.Month && openTime.Date == serverTime.Date) {
                        return openNum;
                    }
                    else {
                        return 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 레이드 보스 현재 정보 요청 (start 직후 timer로 갱신)
    /// </summary>
    public class RaidBossNow {
        public RaidBossNow() { }

        public class Req : ReqBase {
            public Req() {
                api = "_raid_boss_now";
            }
        }
        /// <summary>
        /// Carries only a RaidBoss.Battle, the same type as RaidBossInfo.Ack.now, so a refreshed
        /// value has the same shape as that field.
        /// </summary>
        public class Ack : AckBase {
            public RaidBoss.Battle now;
            public Ack() { }
        }
    }

    /// <summary>
    /// 레이드 보스 팀 변경
    /// </summary>
    public class RaidBossTeam {
        public RaidBossTeam() { }

        public class Req : ReqBase {
            public int                   idx;
            public int                   boss;
            /// <summary>
            /// team starts as an empty Account.RaidJoin, so it is not null on a freshly built
            /// request and can be filled in place.
            /// </summary>
            public Account.RaidJoin      team = new Account.RaidJoin();
            public Req() {
                api = "_raid_boss_team";
            }
        }
        public class Ack : AckBase {
            public Ack() { }
        }
    }

    /// <summary>
    /// 레이드 보스 수동 오픈
    /// </summary>
    public class RaidBossOpen {
        public RaidBossOpen() { }

        /// <summary>
        /// The open request sends only idx and the cancel request sends nothing, yet both reply
        /// with the full RaidBossInfo.Ack shape.
        /// </summary>
        public class Req : ReqBase {
            public int idx;
            public Req() {
                api = "_raid_boss_open";
            }
        }
        /// <summary>
        /// Inherits every RaidBossInfo.Ack field and RaidOpenNum, so an open reply is read the same
        /// way as an info reply.
        /// </summary>
        public class Ack : RaidBossInfo.Ack {
            public Ack() { }
        }
    }

    /// <summary>
    /// 레이드 보스 수동 오픈 취소
    /// </summary>
    public class RaidBossCancel {
        public RaidBossCancel() { }

        public class Req : ReqBase {
            public Req() {
                api = "_raid_boss_cancel";
            }
        }
        /// <summary>
        /// Cancelling also returns the full raid info shape, through inheritance from
        /// RaidBossInfo.Ack.
        /// </summary>
        public class Ack : RaidBossInfo.Ack {
            public Ack() { }
        }
    }

    public class RaidBossBegin {
        public RaidBossBegin() { }

        public class Req : ReqBase {
            public int                   idx;
            /// <summary>
            /// team has no initializer here, unlike RaidBossTeam.Req, so it stays null until the
            /// caller assigns it.
            /// </summary>
            public Account.RaidJoin      team;
            public Req() {
                api = "_raid_boss_begin";
            }
        }
        /// <summary>
        /// gameKey, boss and hp match by name and type the fields that RaidBossEnd.Req sends.
        /// </summary>
        public class Ack : AckBase {
            public int                   practice;
            public string                gameKey;
            public long                  ttl;
            public RaidBoss.Battle         battle;
            public int boss;
            /// <summary>
            /// hp travels as a string rather than a numeric type, here and in RaidBossEnd.Req.
            /// </summary>
            public string hp;
            public Ack() { }
        }
    }

    public class RaidBossEnd {
        public RaidBossEnd() { }

        public class Req : ReqBase {
            public string        gameKey;
            public int           boss;
            public string        hp;
            /// <summary>
            /// damage starts as an empty map, so entries can be added without a null check.
            /// </summary>
            public StringMap<string>    damage = new StringMap<string>();
            public Req() {
                api = "_raid_boss_end";
            }
        }
        /// <summary>
        /// killed and bossNum together give progress. For example, killed 2 with bossNum 5 means
        /// two of five bosses are down.
        /// </summary>
        public class Ack : AckBase {
            public Asset         point;
            public Asset         diamond;
            public int           boxID;
            public Shop          buff;
            public int           killed;    // 죽인 보스 수
            public int           bossNum;   // 총 보스 수
            public Ack() { }
        }
    }

    /// <summary>
    /// 알 부화 요청
    /// </summary>
    public class EggHatching
    {
        public EggHatching() { }

        public class Req : ReqBase
        {
            public int boxID;           // 부화할 알의 식별 ID
            public int count;

            /// <summary>
            /// There is no parameterless constructor, so every request must be built with both the
            /// box id and the hatch count.
            /// </summary>
            public Req(int boxID, int count)
            {
                api = "_egg_hatching";
                this.boxID = boxID;
                this.count = count;
            }
        }

        public class Ack : AckBase
        {
            /// <summary>
            /// Declared inside Ack, so its full name is EggHatching.Ack.EggHatchingResult.
            /// PetMileageExchangePet.Ack declares its own enum with the same members, but the two
            /// are distinct types and need a cast to convert.
            /// </summary>
            public enum EggHatchingResult
            {
                SUCCESS,
                PET_SLOT_FULL,
                RELEASED,
            }
            
            public EggHatchingResult hatchingResult;        // 부화 결과
            public Pet pet;                                 // 새로 얻게된 펫 정보
            public int count;
            public RewardList releasedRewardList;
            public PetMileageMap petMileages;               // 펫 마일리지 정보

            public Ack() { }
        }
    }
    
    public class EggHatchingMulti
    {
        public EggHatchingMulti() { }

        public class Req : ReqBase
        {
            /// <summary>
            /// Pairs one egg box id with a hatch count. The list lets several boxes go in one call.
            /// </summary>
            public class EggBoxInfo
            {
                public int boxID;                           // 부화할 알의 식별 ID
                public int count;                           // 부화 횟수
            }

            /// <summary>
            /// The constructor does not create eggList, so it is null until the caller assigns a
            /// list.
            /// </summary>
            public List<EggBoxInfo> eggList;                        // EggBoxInfo List

            public Req()
            {
                api = "_egg_hatching_multi";
            }
        }

        public class Ack : AckBase
        {
            public class ReleasedPetInfo
            {
                public int tablePetId;
                public int preferredDealerId;
            }
            
            /// <summary>
            /// This named subclass fixes the map's value type to the nested EggHatchingResult
            /// class.
            /// </summary>
            public class EggHatchingResultMap : StringMap<EggHatchingResult> { }
            
            /// <summary>
            /// Unlike EggHatching.Ack.EggHatchingResult, which is an enum, this is a class that
            /// holds lists, so the single-egg and multi-egg replies are read differently.
            /// </summary>
            public class EggHatchingResult
            {
                public List<Pet> petList;                                    // 새로 얻게된 펫 정보
                public List<ReleasedPetInfo> releasedPetInfoList;
                public RewardList releasedRewardList;
            }
            
            public EggHatchingResultMap resultMap;                      // EggHatchingResult List
            public PetMileageMap petMileages;                           // 펫 마일리지 정보

            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 방생 요청
    /// </summary>
    public class PetRelease
    {
        /// <summary>
        /// PetRelease and PetReleaseMulti declare separate ResultCode enums with the same members
        /// in the same order. Their underlying values line up, but converting between them still
        /// needs a cast.
        /// </summary>
        public enum ResultCode
        {
            SUCCESS,
            NOT_FIND_PET,
            FAIL_EQUIPED_PET,
        }
        
        public PetRelease() { }

        public class Req : ReqBase
        {
            public long petId;

            /// <summary>
            /// The only constructor takes one pet id, so a request of this type always names
            /// exactly one pet.
            /// </summary>
            public Req(long petId)
            {
                api = "_pet_release";
                this.petId = petId;
            }
        }

        public class Ack : AckBase
        {
            public ResultCode resultCode;
            public RewardList rewardList;
            public PetMileageMap petMileages;               // 펫 마일리지 정보

            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 일괄 방생 요청
    /// </summary>
    public class PetReleaseMulti
    {
        public enum ResultCode
        {
            SUCCESS,
            NOT_FIND_PET,
            FAIL_EQUIPED_PET,
        }
        public PetReleaseMulti() { }

        public class Req : ReqBase
        {
            public List<long> petIdList;
            public List<int> releaseRangePetGradeList;  // int 형으로 PetGrade.Name으로 보낸다.
            public int releaseRangePetLevel;
            

            /// <summary>
            /// Stores the caller's list references as they are, so any change to those lists before
            /// sending also changes the request.
            /// </summary>
            public Req(List<long> petIDList, List<int> gradeList, int selectLv)
            {
                api = "_pet_release_multi";
                petIdList = petIDList;
                releaseRangePetGradeList = gradeList;
                releaseRangePetLevel = selectLv;
            }
        }

        /// <summary>
        /// Each entry in the reply pairs a pet id with that pet's own ResultCode, so each pet's
        /// outcome can be read separately.
        /// </summary>
        public class PetReleaseResult
        {
            public long petId;
            public ResultCode resultCode;
        }

        public class Ack : AckBase
        {
            /// <summary>
            /// Despite its name, this list holds PetReleaseResult entries, each with an id and a
            /// result code, not bare ids.
            /// </summary>
            public List<PetReleaseResult> releasedPetIdList;
            public RewardList rewardList;
            public PetMileageMap petMileages;               // 펫 마일리지 정보

            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 잠금 해제 요청
    /// </summary>
    public class PetLockUnlock
    {
        public enum ResultCode
        {
            SUCCESS,
            NOT_FIND_PET,
        }
        
        public PetLockUnlock() { }

        public class Req : ReqBase
        {
            public long petId;
            public bool isLock;

            public Req(long petId, bool isLock)
            {
                api = "_pet_lock_unlock";
                this.petId = petId;
                this.isLock = isLock;
            }
        }

        /// <summary>
        /// Echoes petId and isLock alongside resultCode, so the reply states which pet and which
        /// state it refers to.
        /// </summary>
        public class Ack : AckBase
        {
            public ResultCode resultCode;
            public long petId;
            public bool isLock;

            public Ack() { }
        }
    }

    /// <summary>
    /// 펫 레벨 업
    /// </summary>
    public class PetLevelUp
    {
        public PetLevelUp() { }

        public class Req : ReqBase
        {
            public long petId;

            public Req(long petId)
            {
                api = "_pet_level_up";
                this.petId = petId;
            }
        }

        public class Ack : AckBase
        {
            public int petLevel;
            public Asset petFood;
            public List<PetPassive> petPassives;
            
            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 리더 변경
    /// </summary>
    public class PetChangeLeader
    {
        public PetChangeLeader() { }

        public class Req : ReqBase
        {
            public long petId;

            public Req(long petId)
            {
                api = "_pet_change_leader";
                this.petId = petId;
            }
        }

        public class Ack : AckBase
        {
            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 장착
    /// </summary>
    public class PetEquip
    {
        public PetEquip() { }

        public class Req : ReqBase
        {
            public long petId;

            public Req(long petId)
            {
                api = "_pet_equip";
                this.petId = petId;
            }
        }

        public class Ack : AckBase
        {
            public bool leaderChanged;     // 장착된 펫을 교체해 스테이지를 초기화해야하면 true로 설정된다.
            
            public Ack() { }
        }
    }
    
    
    /// <summary>
    /// 펫 슬롯 해제
    /// </summary>
    public class PetSlotUnlock
    {
        public PetSlotUnlock() { }

        public class Req : ReqBase
        {
            public int characterIdx;          // 펫 슬롯을 해제 하고자 하는 캐릭터의 index

            public Req(int characterIdx)
            {
                api = "_pet_slot_unlock";
                this.characterIdx = characterIdx;
            }
        }

        public class Ack : AckBase
        {
            public Asset diamond;
            public int unlockCount;

            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 알 등급 업그레이드
    /// </summary>
    public class PetEggGradeUp
    {
        public PetEggGradeUp() { }

        public class Req : ReqBase
        {
            public int boxID;           // 부화할 알의 식별 ID

            /// <summary>
            /// Takes only a box id. Unlike EggHatching.Req it sends no count, and the count comes
            /// back in the Ack.
            /// </summary>
            public Req(int boxID)
            {
                api = "_pet_egg_grade_up";
                this.boxID = boxID;
            }
        }

        public class Ack : AckBase
        {
            public int count;
            public Asset petEggPotion;
            public RewardList rewardList;

            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 알 전체 등급 업그레이드
    /// </summary>
    public class PetEggGradeUpAll
    {
        public PetEggGradeUpAll() { }
        
        /// <summary>
        /// Request item type. ResultEgg has the same two fields but is a separate class, used in
        /// the reply.
        /// </summary>
        public class EggUpgradeInfo
        {
            public int eggArmBoxID;     // Key로 사용되는 boxedId
            public int count;
        }

        public class Req : ReqBase
        {
            public List<EggUpgradeInfo> eggUpgradeInfoList;        // StringMap type으로 하면 모든 등급에 대해 정보를 보내야 해서 List로 한다.

            public Req()
            {
                api = "_pet_egg_grade_up_all";
            }
        }
        
        public class ResultEgg
        {
            public int eggArmBoxID; // Key로 사용되는 boxedId
            public int count;
        }

        public class Ack : AckBase
        {
            public Asset petEggPotion;
            public RewardList rewardList;
            /// <summary>
            /// Holds a single ResultEgg, not a list, despite its name.
            /// </summary>
            public ResultEgg resultEggArmBoxInfoList;

            public Ack() { }
        }
    }
    
    /// <summary>
    /// 펫 패시브 변경
    /// </summary>
    public class PetChangePassiveSkills
    {
        public PetChangePassiveSkills() { }

        public class Req : ReqBase
        {
            public long petId;

            /// <summary>
            /// Takes only the pet id. The reply returns the changeDrug asset and the pet's passive
            /// list.
            /// </summary>
            public Req(long petId)
            {
                api = "_pet_change_passive_skills";
                this.petId = petId;
            }
        }

        public class Ack : AckBase
        {
            public Asset changeDrug;
            public List<PetPassive> petPassives;
            
            public Ack() { }
        }
    }
    
    /// <summary>
    /// Fuel 쿨 타임 구입
    /// </summary>
    public class PlanetFuelBuy
    {
        public PlanetFuelBuy() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "_planet_buy_fuel";
            }
        }

        public class Ack : AckBase
        {
            public PlanetFuel ticket;
            public Asset remain;
            public long serverTime;
            public bool maximumBuyLimit;   // 구매 제한 횟수에 도달했다.

            public Ack() { }
        }
    }

    /// <summary>
    /// 복치 더블 선택
    /// </summary>
    public class PlanetDoubleOffReward
    {
        public PlanetDoubleOffReward() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "_planet_off_double_reward";
            }
        }

        /// <summary>
        /// Extends CheckOffReward.Ack, so this reply carries every field of that reply plus remain.
        /// </summary>
        public class Ack : CheckOffReward.Ack
        {
            public Asset remain;

            public Ack() { }
        }
    }

    public class PlanetIn
    {
        public PlanetIn() { }

        public class Req : ReqBase
        {
            public int planetIndex;
            public List<int> joins;


            public Req()
            {
                api = "_planet_in";
                // joins is created empty here, so callers can add planet entries to it directly.
                joins = new List<int>();
            }
        }

        public class Ack : AckBase
        {
            public PlanetFuel fuel;
            public Account.Planet planet;

            public Ack() { }
        }
    }
    public class PlanetBegin
    {
        public PlanetBegin() { }

        public class Req : ReqBase
        {
            /// <summary>
            /// Timing entry for one buff, stored in buffs by AddBuffTime.
            /// </summary>
            public class BuffTime
            {
                public int ttl;
                public int coolTime;
                public float time;
            }
            public int reborn;
            public int stageNo;
            public string totalHp;
            public string golds;
            public string quest;
            public float coolTime;
            public float speed;
            public int playTime;
            public int maxLv;
            public StringMap<float> stats;   //기존에는 character.Idx를 key로 사용했으나 이것을 사용하질 못하는 상황이 발생했음. stats name + idx key  ex) key = "auto_Idx" ;  value = "1" //캐릭터 편지함에서 사용
            public StringMap<BuffTime> buffs;
            public int gainStone; // 돌 획득 정보.
            public List<int> slots;
            public StringMap<string> param;

            /// <summary>
            /// Creates buffs, stats and param as empty maps so that AddBuffTime and direct indexing
            /// work on a fresh request. slots is left null.
            /// </summary>
            public Req()
            {
                api = "_planet_begin";
                buffs = new StringMap<BuffTime>();
                stats = new StringMap<float>();
                param = new StringMap<string>();
            }

            /// <summary>
            /// Builds a new BuffTime from the three values and stores it in buffs under idx. buffs
            /// is created by the constructor, so this can be called right after construction. For
            /// example, AddBuffTime(2, 30, 60, 12.5f) stores ttl 30, coolTime 60 and time 12.5
            /// under key 2.
            /// </summary>
            public void AddBuffTime(int idx, int ttl, int coolTime, float time)
            {
                BuffTime buff = new BuffTime();
                buff.ttl = ttl;
                buff.coolTime = coolTime;
                buff.time = time;
                buffs[idx] = buff;
            }
        }

        public class Ack : AckBase
        {
            public StringMap<StageReward> stageReward;
            public Asset stone;
            public Guild.Season season;
            /// <summary>
            /// Embeds a full CheckOffReward.Ack as a field rather than inheriting from it, unlike
            /// PlanetDoubleOffReward.Ack.
            /// </summary>
            public CheckOffReward.Ack offs;

            public Ack() { }
        }
    }

    public class PlanetEnd
    {
        public PlanetEnd() { }
        /// <summary>
        /// Static, so one counter is shared by all code for the whole run. Nothing in this class
        /// changes or resets it.
        /// </summary>
        public static int count = 0;

        public class Req : ReqBase
        {
            public int reborn;
            public int stageNo;   //목표로하는 스테이지 넘버. 최초 1에서 시작.테라의 별 최초 진입시.
            public int bClear;    //테라의 별 클리어 여부 판단하는 플래그 
            public int bDance;
            /// <summary>
            /// Embeds a full AssetApplyGold.Req. It is not assigned here and stays null until set.
            /// </summary>
            public AssetApplyGold.Req goldSync;

            public Req()
            {
                api = "_planet_end";
            }
        }

        public class Ack : AckBase
        {
            public int boxID;           // boxID
            public int isOpen;         // 0 이면 false, 1 이면 true
            public Asset candy;     // mystery candy count(-1 not exist candy)
            public RewardList rewardList;

            public Ack() { }
        }
    }
    /// <summary>
    /// 댄서 일일 보상 요청.
    /// </summary>
    public class PlanetHelperDanceReward
    {
        public PlanetHelperDanceReward() { }

        public class Req : ReqBase
        {
            public string golds; //1일 주기보상 골드 수량
            public int asset;     // 9999 : Diamond , [2023.09.27] - 코인(Golds)은 제외.
            public int count;    // 1안 10    2안 1

            /// <summary>
            /// Sets golds to "0" and asset and count to 0, so a request sent without setting them
            /// carries zeros instead of a null golds.
            /// </summary>
            public Req()
            {
                api = "_planet_helper_dance_reward";
                golds = "0";
                 asset = 0;
                 count = 0;
            }
        }

        public class Ack : AckBase
        {
            public DanceReward daily;
            public Asset remain;    // 변경된 remain.
            public Ack() { }
        }
    }

     /// <summary>
    /// 재화 사용 이어하기.(reborn전용)
    /// </summary>
    public class PlanetGameReborn
    {
        public PlanetGameReborn() { }

        public class Req : ReqBase
        {
            public string reward;
            public int reborn;
            public int bDouble;
            public int bTicket;
            public string price;

            public Req()
            {
                api = "_planet_game_reborn";
            }
        }

        public class Ack : AckBase
        {
            /// <summary>
            /// level starts as a new Core.Data.CText, so it is not null on a freshly built entry.
            /// </summary>
            public class ScenarioCharacterInfo
            {
                public int idx;
                public string param;
                public Core.Data.CText level = new Core.Data.CText();
            }

            /// <summary>
            /// Follows the same pattern as ScenarioCharacterInfo: level is pre-created, and this
            /// entry adds count, progress and a DateTime lastDiaGen.
            /// </summary>
            public class ScenarioHelperInfo
            {
                public int idx;
                public DateTime lastDiaGen;
                public int count;
                public int progress;
                public Core.Data.CText level = new Core.Data.CText();
            }

            public Asset remain;       // remain
            public Asset karma;        // karma
            public Asset accum;     // accumkarma. 
            public Asset ticket;    // Refresh ticket

            public int stageNo;
            public StringMap<StageReward> scenarioStageReward;
            public Guild.Season season;
            public PvP pvp;
            public Asset gold;
            public Account.Reborn reborn;
            public List<ScenarioCharacterInfo> scenarioCharacterInfoList;         // StringMap에서 복합 데이터 전달이 가능하지 않아 List로 대체
            public List<ScenarioHelperInfo> scenarioHelperInfoList;
            public PetMileageMap petMileages;               // 펫 마일리지 정보

            public Ack() { }
        }

    }
    
    /// <summary>
    /// 즉시 보상 요청
    /// </summary>
    public class PlanetGameRebornImmediately  {
        public PlanetGameRebornImmediately() { }
        /// <summary>
        /// Shares reward, bDouble and price with PlanetGameReborn.Req, adds planetIndex, playCount
        /// and offlineMaxStage, and has no reborn or bTicket.
        /// </summary>
        public class Req : ReqBase
        {
            public string reward;
            public int bDouble;
            public string price;
            public int planetIndex;
            public int playCount;
            public int offlineMaxStage;
            public Req() { api = "_planet_game_reborn_immediately"; }
        }
        
        /// <summary>
        /// Returns fuel, rewardList, candyList and boxCount in addition to the remain, karma and
        /// accum assets that PlanetGameReborn.Ack also carries.
        /// </summary>
        public class Ack : AckBase
        {
            public Asset remain;
            public Asset karma;
            public Asset accum;
            public Guild.Season season;
            public PvP pvp;
            public PetMileageMap petMileages;               // 펫 마일리지 정보
            public PlanetFuel fuel;
            public RewardList rewardList;
            public List<Asset> candyList;
            public int boxCount;
            public Ack() { }
        }
    }
    
    public class PetMileageExchangePet
    {
        public PetMileageExchangePet() { }
        
        public class Req : ReqBase
        {
            public int gainPlanetIndex;
            public int gainPetIndex;
            public Req() { api = "_pet_mileage_exchange_pet"; }
        }
        
        public class Ack : AckBase
        {
            /// <summary>
            /// Has the same members as EggHatching.Ack.EggHatchingResult but is a separate type, so
            /// values from the two replies are not directly assignable to each other.
            /// </summary>
            public enum EggHatchingResult
            {
                SUCCESS,
                PET_SLOT_FULL,
                RELEASED,
            }
            
            public PetMileageMap petMileages;               // 펫 마일리지 정보
            public Pet gainPet;
            public EggHatchingResult hatchingResult;        // 부화 결과
            public RewardList releasedRewardList;
            
            public Ack() { }
        }
    }
    
    /// <summary>
    /// 계정상태 확인을 위한 chet. 
    /// </summary>
    public class CheatChangeAccountState
    {
        public CheatChangeAccountState() { }

        public class Req : ReqBase
        {
            public App.Enum.ACCOUNT_STATE targetAccountState;
            public int returnDay;

            public Req()
            {
                api = "_cheat_change_account_state";
            }
        }

        public class Ack : AckBase
        {
            public App.Enum.ACCOUNT_STATE resultAccountState;

            public Ack() { }
        }
    }

    /// <summary>
    /// 다음날 출석..한정
    /// </summary>
    public class CheatNextDayAttend
    {
        public CheatNextDayAttend() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "_cheat_next_day_attend";
            }
        }

        public class Ack : AckBase
        {
            public Ack() { }
        }
    }

    /// <summary>
    /// 상태확인후 보상지급 루틴.
    /// </summary>
    public class GetRewardForAccountState
    {
        public GetRewardForAccountState() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "_get_reward_for_account_state";
            }
        }

        public class Ack : AckBase
        {
            public RewardList rewards;
            public Asset karma;
            public Asset accumKarma;

            public Ack() { }
        }
    }

    /// <summary>
    /// 분노 사용 신고 기록 
    /// </summary>
    public class UseRage
    {
        public UseRage() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "_use_rage";
            }
        }

        public class Ack : AckBase
        {
            public Ack() { }
        }
    }

    /// <summary>
    /// 특정도전과제 목표 설정.
    /// </summary>
    public class OreChallengeSet
    {
        public OreChallengeSet() { }

        public class Req : ReqBase
        {
            public int goalIndex;


            public Req()
            {
                api = "_ore_challenge_set";
            }
        }

        public class Ack : AckBase
        {
            public Asset remain;
            public Account.OreChallenge oreChallenge;

            public Ack() { }
        }
    }

    /// <summary>
    /// 캡슐왕국 스테이지 바로클리어 
    /// </summary>
    public class CheatCapsuleKingdomClear
    {
        public CheatCapsuleKingdomClear() { }

        public class Req : ReqBase
        {
            public int clearStage;


            public Req()
            {
                api = "_cheat_capsule_kingdom_clear";
            }
        }

        public class Ack : AckBase
        {
            public Kingdom kingdom;

            public Ack() { }
        }
    }

    /// <summary>
    /// 2배 무료보상 Ready-To-Go
    /// </summary>
    public class StartDashSet
    {
        public StartDashSet() { }

        public class Req : ReqBase
        {
            public int mapId;

            public Req()
            {
                api = "_start_dash_set";
            }
        }

        public class Ack : AckBase
        {
            public int boxID;
            public RewardList rewardList;

            public Ack() { }
        }
    }

    /// <summary>
    /// 테라의 별 이용권 구매.
    /// </summary>
    public class TicketBuy
    {
        public TicketBuy() { }

        public class Req : ReqBase
        {
            public int idx;
            public int count;
            public Req()
            {
                api = "_buy_ticket";
            }
        }

        public class Ack : AckBase
        {
            /// <summary>
            /// Like PlanetFuelBuy.Ack, pairs the purchased item with remain and serverTime.
            /// </summary>
            public TicketBuyResult ticket;
            public Asset remain;
            public long serverTime;
            public Ack() { }
        }
    }
	
	
    /// <summary>
    /// 광산 웨이브 정보 요청
    /// </summary>
    public class MineWaveGet
    {
        public MineWaveGet() { }

        public class Req : ReqBase
        {
            public Req()
            {
                // The mine api strings begin with two underscores, unlike the other calls here.
                // Keep each string exactly as written, because it is the only per-call value the
                // constructor sets.
                api = "__mine_wave_get";
            }
        }
        public class Ack : AckBase
        {
            public int revivalCount;
            /// <summary>
            /// Same MineData type that MineIn.Req and MineWaveSave.Req send, so a fetched value has
            /// the shape those requests expect.
            /// </summary>
            public MineData data;

            public Ack() { }
        }
    }

    /// <summary>
    /// 광산 진입 요청
    /// </summary>
    public class MineIn
    {
        public MineIn() { }

        public class Req : ReqBase
        {
            public MineData data;
            public Req()
            {
                api = "__mine_in";
            }
        }
        public class Ack : AckBase
        {
            public Ack() { }
        }
    }

    /// <summary>
    /// 광산 웨이브 저장 요청
    /// </summary>
    public class MineWaveSave
    {
        public MineWaveSave() { }

        public class Req : ReqBase
        {
            public int idx;
            /// <summary>
            /// Sends idx with the full MineData. MineReward.Req and MineRewardByTicket.Req also
            /// send an int idx.
            /// </summary>
            public MineData data;
            public Req()
            {
                api = "__mine_wave_save";
            }
        }
        public class Ack : AckBase
        {
            public Ack() { }
        }
    }

    /// <summary>
    /// 광산 보상 요청
    /// </summary>
     public class MineReward
    {
        public MineReward() { }

        public class Req : ReqBase
        {
            public int idx;

            public Req()
            {
                api = "__mine_reward";
            }
        }
        public class Ack : AckBase
        {
            public RewardList rewardList;
            public MineTicket remainTicket;

            public Ack() { }
        }
    }


    /// <summary>
    /// 캐릭터 부활
    /// </summary>
    public class MineCharacterRevival
    {
        public MineCharacterRevival() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "__mine_character_revival";
            }

        }
        public class Ack : AckBase
        {
            public int revivalCount;
            /// <summary>
            /// revivalCount matches the field in MineWaveGet.Ack. The remaining ticket here is a
            /// MineRevivalTicket, not the MineTicket returned by the reward calls.
            /// </summary>
            public MineRevivalTicket remainTicket;
            public Ack() { }
        }
    }

    /// <summary>
    /// 내 랭킹 & 시즌 정보 요청
    /// </summary>
    public class MineRankingGet
    {
        public MineRankingGet() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "__mine_ranking_get";
            }

        }
        public class Ack : AckBase
        {
            public MineRanking current;
            public MineRanking previous;
            public Ack() { }
        }
    }

    /// <summary>
    /// 광산 랭킹 요청
    /// </summary>
    public class MineRankingAck : AckBase
    {
        public MineRankingAck() { }

        /// <summary>
        /// This reply has no Req or outer class, and ranker starts as an empty list, so it is not
        /// null on a new object.
        /// </summary>
        public List<MineRanking> ranker = new List<MineRanking>();
    }


    /// <summary>
    /// 광산 랭킹 보상 요청
    /// </summary>
    public class MineRankingReward
    {
        public MineRankingReward() { }

        public class Req : ReqBase
        {
            public Req()
            {
                api = "__mine_ranking_reward";
            }

        }
        public class Ack : AckBase
        {
            public RewardList rewardList;
            public Ack() { }
        }
    }

    /// <summary>
    /// 티켓을 이용한 광산 보상받기
    /// </summary>
     public class MineRewardByTicket
    {
        public MineRewardByTicket() { }

        public class Req : ReqBase
        {
            public int idx;

            public Req()
            {
                api = "__mine_reward_by_ticket";
            }
        }
        public class Ack : AckBase
        {
            public RewardList rewardList;
            public MineTicket remainTicket;

            public Ack() { }
        }
    }
	
	/// <summary>
    /// 합금로
    /// </summary>
    public class ReforgeWeapon
    {
        public ReforgeWeapon() { }

        /// <summary>
        /// Names a weapon by weaponIdx together with characterIdx, the same pair that
        /// ResetReforgeWeaponOption.Req starts with.
        /// </summary>
        public class Req : ReqBase
        {
            public int weaponIdx;
            public int characterIdx;
            public Req()
            {
                api = "_reforge_weapon";
            }
        }
        public class Ack : AckBase
        {
            public WeaponItem weapon;
            public Asset remainAsset;
            public Ack() { }
        }
    }

    public class ResetReforgeWeaponOption
    {
        public ResetReforgeWeaponOption() { }

        /// <summary>
        /// Adds optionIdx, optionGroupIdx and resetLevel to the same weapon and character pair.
        /// </summary>
        public class Req : ReqBase
        {
            public int weaponIdx;
            public int characterIdx;
            public int optionIdx;
            public int optionGroupIdx;
            public int resetLevel;
            public Req()
            {
                api = "_reset_reforge_weapon_option";
            }
        }
        /// <summary>
        /// Returns the updated WeaponItem and remainAsset as ReforgeWeapon.Ack does, plus mileage
        /// and dayReforgeCount.
        /// </summary>
        public class Ack : AckBase
        {
            public WeaponItem weapon;
            public Asset remainAsset;
            public Mileage mileage;
            public int dayReforgeCount;
            public Ack() { }
        }
    }
}
