/*
 * Declares the game's shared enumerations: stat targets, system popup kinds, table-loading stages,
 * targeting choices and order, UI notifications and panels, unit animations, kinds, groups,
 * states, movement, attack and size types, and weapon use and grade. Four of them (STAT_TARGET,
 * UNIT_STATE, WEAPON_APPLY, WEAPON_GRADE) have no member equal to 0, so a field of those types
 * left at its C# default of 0 matches no named member. Most members take implicit values that
 * count up from the member above. Inserting or reordering members therefore renumbers every later
 * one.
 */
namespace App.Enum
{
    public enum STAT_TARGET
    {
        UNIT = 1,
        GROUP = 2,
        PRICE = 3,
        ENEMY_UNIT = 4,
    }

    /// <summary>
    /// RECONNECT is pinned to 0, so the rest follow implicitly as 1 through 4, with MIMIC_REWARD at
    /// 4.
    /// </summary>
    public enum SYSTEMPOPUP_TYPE
    {
        RECONNECT = 0,
        CHECKINGSERVER,
        EVENTNOTICE,
        MIMIC_NOTIFY,
        MIMIC_REWARD,
    }

    /// <summary>
    /// Values come only from declaration order, running from INIT = 0 to FAIL = 5.
    /// </summary>
    public enum TABLE_LOAD
    {
        INIT,
        VERSION,
        TBL,
        READY,
        END,
        FAIL,
    }

    /// <summary>
    /// Implicit values run from NONE = 0 to ENEMY_SINGLE = 4.
    /// </summary>
    public enum TARGET_INDICATOR
    {
        NONE = 0,       //타겟없음
        SELF,           //자신
        PLAYER_ALL,     //협력자
        PLAYER_SINGLE,  //협력자 1명
        ENEMY_SINGLE,   //적 단일
    }

    public enum TARGET_ORDER
    {
        NONE = 0,   //순서없음
        ASCENDING,  //오름차순
        DESCENDING, //내림차순
    }

    
    /// <summary>
    /// Values run from 0 to 3 and no member is named NONE, so the default value 0 is DUNGOUN_TICKET
    /// rather than an empty value.
    /// </summary>
    public enum UI_NOTIFY
    {
        DUNGOUN_TICKET,
        ACHIEVEMENT,
        INBOX,
        EVENT,
    }
    
    /// <summary>
    /// Only NONE has an explicit value; each later panel is one more than the panel above it, so
    /// MAIN_PANEL is 1 and ASSET_PANEL is 2. The blank lines that group panels do not affect the
    /// numbering. Adding a panel anywhere but the end shifts the value of every panel below it.
    /// </summary>
    public enum UI_PANEL
    {
        NONE = 0,

        MAIN_PANEL,

        ASSET_PANEL,
        GAME_INFO_PANEL,
        BATTEL_BOX_PANEL,

        TERMS_PANEL,

        GAME_QUIT_PANEL,

        POPUP_PANEL,

        ALERT_PANEL,
        CHAET_PANEL,

        GRADE_UP_PANEL,

        COLLECTION_PANEL,
        HOTDEAL_PANEL,
        RETRUN_PANEL,
        RETRUNED_PANEL,
        ACCOUNT_INFO_PANEL,

        ACHI_PANEL,

        OFFLINE_REWARD_PANEL,
        BOX_OPEN_PANEL,
        OPTION_PANEL,
        AD_FREE_PANEL,
        NICK_NAME_PANEL,

        SHORT_TIME_PANEL,

        RETURN_KARMA_PANEL,
        COSUTME_INFO_PANEL,

        CHARACTER_INFO_PANEL,

        AUTO_PREVENTION_POPUP_PANEL,

        RETURN_RESERVATION_PANEL,

        BLACKOUT_PANEL,

        REWARD_PANEL,

        QUIZ_PANEL,

        REWARD_INFO_PANEL,

        FACEBOOK_SHARE_PANEL,

        SHOP_PANEL,
        GAMESPEED_SHOP_PANEL,
        CHARACTER_SHOP_PANEL,
        BUFF_SHOP_BUY_PANEL,
        BUY_ITEM_INFO_PNAEL,

        PVP_SHOP_SINGLE_INFO_PANEL,
        SINGLE_WEAPON_BUY_PANEL,
        RAID_SHOP_SINGLE_INFO_PANEL,

        BUY_PACKAGE_INFO_PANEL,
        MONTHLY_VIP_SHOW_PANEL,
        MONTHLY_VIP_INFO_PANEL,

        DUNGEON_PANEL,
        DUNGEON_PARTY_PANEL,
        DUNGEON_MAIN_PANEL,
        DUNGEON_REWARD_INFO_PANEL,
        DUNGEON_GOLD_REWARD_INFO_PANEL,
        DUNGEON_KEY_BUY_PANEL,
        DUNGEON_QUIT_PANEL,
        DUNGEON_FORK_PANEL,
        DUNGEON_REWARD_RESET_PANEL,
        DUNGEON_CLEAR_PANEL,
        DUNGEON_PARTY_SELECT_PANEL,
        INFO_POPUP_PANEL,
        DUNGEON_CLEAR_CHAIN_PANEL,

        GUILD_PANEL,
        GUILD_CHATING_PANEL,
        GUILD_CREATE_PANEL,
        GUILD_REWARD_INFO_PANEL,
        GUILD_JOIN_PANEL,
        GUILD_INFO_PANEL,
        GUILD_COMMON_PANEL,
        GUILD_USER_INFO_PANEL,
        GUILD_MSG_PANEL,

        GOLDEN_BELL_SHOP_PANEL,
        GOLDEN_BELL_BUY_PANEL,

        GUILD_GOLD_INFO_PANEL,

        GUILD_CANDY_CHALLENGE_PANEL,

        PVP_PANEL,
        PVP_MAIN_PANEL,
        PVP_TICKET_BUY_PANEL,
        PVP_RESULT_PANEL,

        WEAPON_SELECT_PANEL,
        WEAPON_SAVE_PANEL,
        WEAPON_UPGRADE_PANEL,
        WEAPON_SAVE_INFO_PANEL,
        WEAPONTRANS_PANEL,
        WEAPONTRANS_RESULT_PANEL,
        MYTHWEAPON_GAIN_POINT_PANEL,
        MYTHWEAPON_SELECT_ITEM_PANEL,
        MYTHWEAPON_MATERIALS_PANEL,
        MYTHWEAPON_HELP_PANEL,
        MYTHWEAPON_INFO_PANEL,
        MYTHWEAPON_COMPLETE_PANEL,
        WEAPON_REFORGE_PANEL,
        WEAPON_REFORGE_RESULT_PANEL,
        WEAPON_REFORGE_CHANGE_STAT_PANEL,
        WEAPON_REFORGE_CHANGE_STAT_LIST_PANEL,
        WEAPON_DETAIL_INFO_PANEL,
        WEAPON_REFORGE_HELP_PANEL,

        RANK_PANEL,

        NETWORK_NOT_REACHED,
        APPLICATION_QUIT,
        APPLICATION_UPGRADE,
        CONNECTING_PANEL,
        SMALL_CONNECTING_PANEL,
        CONFRIM_PANEL,
        BLOCK_PANEL,
        SYSTEM_POPUP_PANEL,
        MIMICEVENT_POPUP_PANEL,

        GOODNIGHT_SHOP_PANEL,
        GOODNIGHT_PANEL,
        GOODNIGHT_OUT_PANEL,
        GOODNIGHT_INFO_PANEL,

        RAID_PANEL,
        RAID_PARTY_PANEL,
        RAID_MAIN_PANEL,
        RAID_INFO_PANEL,
        RAID_DAMAGE_RANK_PANEL,
        RAID_RESULT_PANEL,
        RAID_PRACTICEINFO_PANEL,

        CK_PANEL,
        CK_PARTY_PANEL,
        CK_MAIN_PANEL,
        CK_RESULT_PANEL,
        CK_REWARD_CONFIRM_PANEL, //최종 보상까지만 발급 가능한 패널 / 논 로그인 유저의 경우 클리어 다 했어도 떠야함.
        CK_RECOVER_CHARACTER_PANEL,	//쿠키 2종 회복패널

        EVENT_PANEL,
        EVENT_REWARD_INFO_PANEL,
        EVENT_PAYMENT_INFO_PANEL,
        EVENT_ONEDAY_INFO_PANEL,
        COLLECT_TYPE_EVENT_INFO_PANEL,

        PLANET_SELECTION_PANEL,
        PLANET_FUEL_BUY_PANEL,
        RETURN_PLANET_PANEL,
        RETURNED_PLANET_PANEL,
        PLANET_INFO_PANEL,

        PET_MILEAGE_PANEL,
        PET_MILEAGE_DETAIL_PANEL,
        PET_MILEAGE_INFO_PANEL,
        PET_CHANGE_DRUG_PANEL,
        PET_RELEASE_PANEL,
        PET_INFO_PANEL,
        PET_ALL_RELEASE_PANEL,
        PET_ALL_RELEASE_RESULT_PANEL,
        PET_AUTO_RELEASE_RESULT_PANEL,
        PET_HATCH_PANEL,
        REWARD_INVENTORY_PANEL,
        EGG_OPEN_PANEL,

        PARTY_SELECT_PANEL,

        PLANET_WARP_PANEL,
        PLANET_WARP_RESULT_PANEL,

        STARTDASH_PANEL,
        STARTDASH_REWARD_INFO_PANEL,

        DEFENSE_PANEL,
        DEFENSE_MAIN_PANEL,
        DEFENSE_PARTY_PANEL,
        DEFENSE_RESULT_PANEL,
        DEFENSE_ENTER_TICKET_BUY_PANEL,
        DEFENSE_REVIVAL_TICKET_BUY_PANEL,
        DEFENSE_REVIVAL_POPUP_PANEL,
        DEFENSE_INFO_PANEL,
        DEFENSE_DAILY_REWARDS_INFO_PANEL,
        DEFENSE_RANK_PANEL,
        DEFENSE_PAUSE_BATTLE_PANEL,
        DEFENSE_DAILY_RANKING_REWARD_PANEL,

        COMMON_HELP_PANEL,
    }

    /// <summary>
    /// Implicit values run from NONE = 0 to SKILL_SUCCESS = 14, each one above the line before it.
    /// </summary>
    public enum UNIT_ANI
    {
        NONE = 0,
        IDLE,	// 대기
        RUN,	// 이동
        DAMAGED,	// 피격	
        DIE,	// 사망
        SKILL,	// 스킬 사용	
        RUNAWAY,	// 도망
        DANCE,  // 승리
        SKILL_CAST, // 발동시점
        SKILL_LOOP, // 지속시간
        KNOCK_BACK, // 넉백 (스킬사용전으로 돌아감)
        SHEEP_NIGHT_JUMP,   // 그 분이 등장시 점프
        STUN,   // 스턴
        SKILL_FAIL, // 스킬 실패
        SKILL_SUCCESS,  // 스킬 성공
    }

    /// <summary>
    /// Values are grouped by hundreds: GAME_UNIT = 100 is followed implicitly by PC_UNIT = 101
    /// through PET_UNIT = 105, while SUB_UNIT, PROJECTILE and MIMIC are pinned to 200, 201 and 301.
    /// </summary>
    public enum UNIT_GENERIC
    {
        NONE = 0,
        BASE_CTRL = 1,
        GAME_UNIT = 100,
        PC_UNIT,
        NPC_UNIT,
        SUMMON_UNIT,
        HELP_UNIT,
        PET_UNIT,

        SUB_UNIT = 200,
        PROJECTILE = 201,
        MIMIC = 301,
    }

    /// <summary>
    /// PLAYER and ENEMY take 1 and 2 implicitly; HELPER and PET are pinned to 3 and 6, which leaves
    /// 4 and 5 unnamed.
    /// </summary>
    public enum UNIT_GROUP
    {
        NONE = 0,
        PLAYER,
        ENEMY,
        HELPER = 3,
        PET = 6,
    }

    /// <summary>
    /// Starts at IDLE = 1, so MOVE is 2 and the last member, SPECIAL_SKILL, is 19.
    /// </summary>
    public enum UNIT_STATE
    {
        IDLE = 1,
        MOVE,           // 움직임
        ATTACK_BEGIN,   // 공격시작
        ATTACK_ING,     // 공격진행
        ATTACK_END,     // 공격끝
        ATTACK_DELAY,   // 공격딜레이
        DAMAGED,        // 피격당함
        DEAD,           // 죽음
        RUN_AWAY,       // 도망
        DANCE,          // 승리
        STUN,           // 스턴

        OUTOFCONTROL,   // 조작불능
        STAND_BY_IDLE,
        STAND_BY_FORWARD,
        STAND_BY_BACKWARD,
        STAND_BY_SKILL,
        STAND_BY_END,

        SPECIAL_SKILL_FORWARD,  // 특수 스킬 시작
        SPECIAL_SKILL,          // 특수 스킬 사용중
    }

    /// <summary>
    /// BOTH is 3, which equals GROUD | AIR (1 | 2), although the enum carries no Flags attribute.
    /// </summary>
    public enum UNIT_TYPE_AIRGROUND
    {
        NONE = 0,
        GROUD,
        AIR,
        BOTH,
    }

    /// <summary>
    /// Apart from NONE, the attack types sit 100 apart, at 100, 200 and 300.
    /// </summary>
    public enum UNIT_TYPE_ATK
    {
        NONE = 0,
        NEAR = 100,
        LONG = 200,
        AIR = 300,
    }

    /// <summary>
    /// Each value equals the size factor in its comment, so BIG (2) is the 2:2 size.
    /// </summary>
    public enum UNIT_TYPE_SIZE
    {
        NONE = 0,
        NORMAL = 1,	// 1:1사이즈
        BIG = 2,	// 2:2사이즈
        BOSS = 3,	// 3:3사이즈
    }

    public enum WEAPON_APPLY
    {
        EQUIP = 1,   // 장착중
        HAVE = 2,    // 가지고있는상태
    }

    /// <summary>
    /// Grades climb from Normal = 1 to Mythic = 7 in declaration order, so comparing the underlying
    /// integers ranks grades in that order.
    /// </summary>
    public enum WEAPON_GRADE
    {
        Normal = 1,
        Rare,
        Epic,
        Legendary,
        Artifact,
        Holy,
        Mythic,
    }
}
