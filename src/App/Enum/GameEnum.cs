namespace App.Enum
{
    // The ConditionUserType of the tables: StartDashAlarmPanel reads 1 as NORMAL, 2 NEW_USER,
    // 3 RETURN_USER; EventUtil takes 0 as no condition.
    public enum ACCOUNT_STATE
    {
        NORMAL = 1,
        NEW_USER,
        RETURN_USER,
    }

    public enum ACHIEVE_KILL_MON
    {
        AIR,
    }

    public enum ADS_RESULT
    {
        SUCCESS,
        FAILED,
        SKIPPED,
    }

    // ArmsBox.EventType 25, the holy stone (RaidPanel counts ITEM_25 rows as HolyStone_Name_01;
    // CKRewardItem shows the holy stone icon for reward type 25).
    public enum ARMBOX_EVENT_TYPE
    {
        ITEM_25 = 25,
    }

    public enum ARMS_SHOP_TYPE
    {
        SMITH = 2,
    }

    public enum ARM_GRADE
    {
        // Arms.Grade/RealGrade 7: WeaponUtil.IsMythArms / IsMythArmsByGrade (grade == 7).
        MYTH = 7,
        MYTH_TRY,
    }

    public enum ASSET
    {
        GOLD = 1,
        DIAMOND,
        KARMA,
        KARMA_ACCUM,
        STONE,
        PVP_COIN,
        RAID_POINT,
        MINE_TICKET,
        MINE_REVIVAL,
        GOODNIGHT_TICKET,
        WEAPON_TRANS_TICKET,
        REBORN_TICKET,
        REBORN_KARMA_X10_BUFF_ITEM,
        WEAPON_TRANS_CHANCE_TICKET,
        DUNGEON_KEY,
        DUNGEON_GOLD_KEY,
        GUILD_GOLD,
        FUEL,
        PET_EGG_POTION,
        PET_FOOD,
        CHANGE_DRUG,
        MAGIC_STONE,
        HOLY_STONE,
        DRAGON_FOOD,
        TIME_STONE,
        GIFT_POINT,
        // The guild's candy totals are keyed 7010, 7020, 7030 (GuildInfoGrp.SetCandyCost, the rank items).
        GUILD_CANDY1 = 7010,
        GUILD_CANDY2 = 7020,
        GUILD_CANDY3 = 7030,
        AD_SPEED = 30,
        CASH = DIAMOND,
        HEART = DIAMOND,
    }

    public enum BILLING_PROGRESS
    {
        WAIT_LST,
        REWARD,
    }

    public enum BILLING_SALE_TYPE
    {
        PERIOD,
    }

    public enum BUFF_FUNCTION
    {
        HIT = STATS.HIT,
        DOD = STATS.DOD,
    }

    public enum BUFF_INDEX
    {
        ACC = STATS.HIT,
        EVA = STATS.DOD,
        ASPD = STATS.ATTDELAY,
    }

    public enum BUFF_TARGET
    {
        MYSELF = 1,
        PARTY,
        PARTY_SINGLE,
        TARGET,
        INHERITANCE,
    }

    public enum BUFF_TYPE
    {
        BUFF = 1,
        DAMAGE,
        STUN,
        BIND,
        MUTATION,
    }

    public enum CHAR_INFO_PANEL_TYPE
    {
        CHAR,
        WEAPON,
        PET,
        COSTUME,
        SHOP,
    }

    public enum CONST_TYPE
    {
        CHAR_MAX_LEVEL,
    }

    /// <summary>
    /// Row numbers of the ContentPrice table, as the panels also read them by number.
    /// </summary>
    public enum CONTENT_PRICE_TYPE
    {
        DUNGEON = 1,
        PVP = 2,
        PLANET = 8,
        MINE = 11,
        MINE_REVIVAL = 12,
        DUNGEON_GOLD = 14,
    }

    public enum CapsuleKingdomDifficulty
    {
        Normal,
        Bug,
    }

    public enum CharacterCategory
    {
        Heroine,
    }

    public enum DECK_SLOT
    {
        DECK_1 = 1,
        DECK_2,
        DECK_3,
    }

    public enum DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE
    {
        NORMAL,
        RECOMMENDED,
        NOT_RECOMMENED,
    }

    public enum DISPEL_TARGET
    {
        SELF = 1,
        PLAYER_ALL,
        PLAYER_SINGLE,
        ENEMY_SINGLE,
    }

    // Dungeon.State: DgSelecterItem.SetEnterBtnInfo shows the same "continue" text for 1 or 4.
    public enum DUNGEON_STATE
    {
        FOCUS_ON = 1,
        BATTLING = 4,
    }

    public enum EFFECT_FUNC
    {
        MAX_HP = STATS.HP,
        HIT = STATS.HIT,
        DOD = STATS.DOD,
    }

    public enum EVENT_TYPE
    {
        // An egg's ArmsBox.EventType: RewardInventoryPanel.EggSummary tests the same rows for 21.
        RANDOM_EGG = 21,
    }

    public enum FreeAdsShopItemState
    {
        DEACTIVE,
        COOLTIME,
        ACTIVE,
    }

    public enum GAMEITEM
    {
        // The sleep row's Shop Type: BuffShopItem and BuffShopList read it as 16 (SHOP_BUFF.GOODNIGHT_SLEEPMODE).
        SLEEP = 16,
    }

    public enum GAME_MODE
    {
        SCENARIO,
        PLANET,
        DUNGEON,
        PVP,
        RAID,
        CAPSULEKINGDOM,
        DEFENSE,
        IRON_PRINCE,
        HELPER_WITH,
    }

    // From 1: GuildCreatePanel offers joinType 1..2 as UI_GUILD_008 / UI_GUILD_009, the texts the
    // guild rows show for PUBLIC / INVITE.
    public enum GUILD_JOIN_TYPE
    {
        PUBLIC = 1,
        INVITE,
        PRIVATE,
    }

    // GuildUserInfoPanel: the vote button for grade 1 (the master), demotion only below 4, rank-up
    // is grade - 1; Util's grade names UI_GUILD_018..021 run from the master down.
    public enum GUILD_MEM_GRD
    {
        MASTER = 1,
        ADMIN,
        ELITE,
        NORMAL,
        APPROVE,
        QUIT,
    }

    public enum GUILD_MSG_TYPE
    {
        TEXT,
        // A member's chat line: GuildChat formats it as TEXT, GuildChatItem gives it the nick as CHAT.
        CHAT = TEXT,
        JOIN_REQ = 2,
        JOIN,
        OUT,
        QUIT,
        ENTRUST,
        EDIT_MEM,
        EDIT_INFO,
        APPROVE,
        // The chat filter leaves out DONATION_ARMS in GuildChatingPanel and type 15 in GuildMainGrp.
        DONATION_ARMS = 15,
        DONATION_ARMS_REQ,
        GOLDEN_BELL,
        POTION_REQ,
        MIMIC_REWARD,
    }

    public enum GUILD_SEASON_STATE
    {
        NONE,
        COLLECT,
        CALCULATING,
        REWARD,
    }

    public enum HERO
    {
        HERO01 = 1,
        HERO02,
        // GameMode.JumpOffReward gives HERO03 the sheep knight's jump; Global.AllocPC: 1007 is the sheep knight.
        HERO03 = 1007,
    }

    // IAP.State of a running period purchase: GameSpeed.IsPeriodSpd makes the same check as
    // GameMode's IAP_STATE.Consumption, and MainPanel.SetFoodBuffData reads it as 3.
    public enum IAP_RECEIPT
    {
        PURCHASE = 3,
    }

    // IAP.State: Panel.ConfirmIAP looks for 2; a running dated purchase is 3 (MainPanel.SetFoodBuffData).
    public enum IAP_STATE
    {
        CONFIRM = 2,
        Consumption,
    }

    // VALUE_PACK is an IAP.State: a record in state 2 shows the reward button, which buys again
    // (CashShopList.SetPackageBtn, CashShopItem), so Util.CheckSalePeriod/CheckHistoryBuy let it through.
    public enum IAP_TYPE
    {
        VALUE_PACK = 2,
        UNION,
    }

    public enum LEGENDARY_WEAPON
    {
        HOLY = 6,
        DESIRE,
    }

    public enum MAIN_CAMERA_STATE
    {
        STOP,
        MOVE,
    }

    public enum MARKET
    {
        GOOGLE = 1,
        APPLE,
    }

    public enum OPER
    {
        OPER01 = 1,
        OPER02,
        // GameMode.GetLevelUpCost prices OPER03 as the helper, whose unit idx is 3001 (MainPanel.AutoLevelUp).
        OPER03 = 3001,
    }

    public enum PANEL_STATE
    {
        SHOW,
        HIDE,
    }

    public enum PANEL_TYPE
    {
        PAGE,
        SUB_PAGE,
    }

    // Events.GetIAPEvent asks for group 1 by default and folds group-0 events into it.
    public enum PAYMENT_EVENT_GROUP_TYPE
    {
        ORDINARY_TIMES = 1,
        WEEKENDS,
        HOLIDAY,
    }

    public enum PET_GRADE
    {
        Normal = 1,
        // RewardInventoryPanel.GetEggInfoString names the ratios of grades 5, 4, 3 (Ratio(4), (3), (2)) S, A, B.
        B = 3,
        A,
        S,
        Unique,
        Relic,
        Epic,
    }

    public enum PLANET_STATE_TYPE
    {
        NONE,
        PLAYING,
    }

    public enum PLANET_TYPE
    {
        PLANET_1 = 1,
        PLANET_2,
        PLANET_3,
    }

    public enum PROP_TYPE
    {
        PET,
    }

    public enum REBORN_REWARD
    {
        // The row for every rebirth count: AssetPanel reads StageReward's Reborn -1 so.
        DEFAULT = -1,
    }

    public enum REWARD_INFO_TYPE
    {
        NONE,
    }

    // CHARACTER 6: BoxOpenPanel refreshes the hero of a type-6 reward; HOLY_STONE 25: the holy
    // stone icon of CKRewardItem / CKResultItem is shown for type 25.
    public enum REWARD_TYPE
    {
        GOLD = 1,
        DIAMOND,
        STONE,
        DUNGEON_TICKET,
        DUNGEON_GOLD_KEY,
        CHARACTER,
        PVP_COIN,
        RAID_POINT,
        SHOP_BUFF,
        GOODNIGHT_TICKET,
        WEAPON_TRANS_TICKET,
        WEAPON_TRANS_CHANCE_TICKET,
        REBORN_TICKET,
        REBORN_KARMA_X10_BUFF_ITEM,
        RETURN_USER_KARMA,
        FUEL,
        PET_FOOD_COMMON,
        PET_FOOD_1,
        PET_FOOD_2,
        PET_FOOD_3,
        PET_EGG,
        PET_EGG_SILVER,
        PET_EGG_GOLD,
        PET_EGG_POTION,
        HOLY_STONE,
        BAG_PET,
        EGG_BOX,
        CHANGE_DRUG,
        MAGIC_STONE,
        PET,
        MINE_TICKET,
        MINE_REVIVAL,
        DRAGON_FOOD,
        TIME_STONE,
        GIFT_POINT,
        ARMS_BOX,
        ARMS,
        WEAPON,
        COSTUME,
        PVP_TICKET,
        ASSET,
        CHALLENGE_POINT,
        ALPHABET_COLLECTIBLE,
    }

    public enum SHOP
    {
        SAVED_SLEEP_TIME,
    }

    public enum SHOP_BUFF
    {
        ADD_GOLD = 1,
        INSTANT_GOLD,
        GOLD_BUY,
        TIME_UP,
        PEACOCK_DANCE_COOLTIME_DOWN,
        FREE_RANDOM_UPGRADE,
        MON_LVL_DOWN,
        DANCE_TIME_DOWN,
        DANCE_RATE_UP,
        DANCE_MAX_JEM,
        // 11: the speed rows (GameSpdSalePanel, BuffShopBuyPanel Type 11); 12: the speed-3 row
        // (BuffShopBuyPanel ID 12 and BuffShopItem FOR_5_MINUTES both skip the cooldown close).
        TIME_SCALE_UP,
        FOR_5_MINUTES,
        DISCOUNT_RANDOM_UPGRADE,
        DISCOUNT_RANDOM_UPGRADE_TWO,
        LEVEL_ACCUMULATE,
        // 16: BuffShopItem.SetData gives Type 16 (paid with BuyingCash 4) the sleep button.
        GOODNIGHT_SLEEPMODE,
        AUTO_LEVEL_UP,
        RAGE_TIME_UP,
        RAGE_TIME_UP_SCENARIO,
        RAGE_COOL_DOWN,
        MOV_SPD_MOVE_UP,
        MOV_SPD_OFFLINE_UP,
        KARMA_UP,
        REBORN_TICKET,
        GOOD_NIGHT,
        CHAR_LVL_UP,
    }

    public enum SHOP_EVENT
    {
        GOODS,
        TICKET,
        DUNGEON,
        KARMA,
        CONTENTS,
    }

    // The diamond-plus buttons open SHOP_PANEL with this as ShopPanel.PANEL_TYPE: 2 is CASH, as
    // AssetPanel.DiaBtnClick passes.
    public enum SHOP_SUB_TYPE
    {
        OTHERS = 2,
    }

    // As SHOP_SUB_TYPE: ShopPanel.PANEL_TYPE.CASH (AssetPanel.DiaBtnClick passes 2).
    public enum SHOP_TAP
    {
        DIAMOND = 2,
    }

    public enum SKILL_BUFF
    {
        NONE = 0,
        KNOCK_BACK_FAST,
        KNOCK_BACK_MOTION,
        BUFF,
        STUN,
    }

    public enum SKILL_KIND
    {
        ACTIVE,
        PASSIVE,
        STANDBY,
    }

    public enum SKILL_RANGE
    {
        SINGLE = 1,
        RANGE_AT_ONCE,
        RANGE_BY_DIST,
    }

    public enum SKILL_TYPE
    {
        NEAR = 1,
        PROJECTILE,
        MOVE_ATTACK,
        SUMMON,
        BUFF,
    }

    public enum STAGE_STATE
    {
        IDLE,
        READY,
        WAIT,
        BATTLE,
        JUMP,
        DANCE,
        IMAGE,
        FAIL,
        TIMEOUT,
        END,
    }

    /// <summary>
    /// Stat codes, also the StatType of the Buff table. HP 1, ATK 2, DEF 3: MineBonusChar.StatIdx,
    /// named by STATS in DefenseBattlePanel, is "1 is hp, 2 is atk, 3 is def" in DefenseBattle;
    /// HIT 6, DOD 7: DefenseBattle's buff codes; HP..MOVSPD 1..9: UI_StatName_001..009 (UI.Data).
    /// The buff-code enums of the game modes use the same numbers.
    /// </summary>
    public enum STATS
    {
        NONE = 0,
        HP,
        ATK,
        DEF,
        CRIT,
        CPOW,
        HIT,
        DOD,
        ATTDELAY,
        MOVSPD,
        EVD_CRIT,
        CPOW_DEF,
        MOVSPD_NON,
        BASE_ATK,
        BASE_DEF,
        BASE_HP,
        PVP_ATK,
        PVP_DEF,
        PVP_HP,
        RAID_ATK,
        RAID_DEF,
        RAID_HP,
        MAX_CHAR_LV,
        LEVEL_UP,
        LEVEL_DOWN,
        QUEST_TIME,
        QUEST_REWARD,
        QUEST_PRICE,
        HERO_PRICE,
        REBIRTH_REWARD,
        OFF_LIMIT,
        MOV_SPD_OFFLINE_UP,
        SLEEP_KARMA,
        FEVER_STAT,
        BUSTER_PER,
        BUSTER_SEC,
        START_STAGE_MIN,
        START_STAGE_MAX,
        FOOD_COST_REDUCTION,
        SHEEP_KNIGHT_GAUGE_RATE,
        SHEEP_KNIGHT_GAUGE_UP,
        SHEEP_KNIGHT_MOVE_MIN,
        SHEEP_KNIGHT_MOVE_MAX,
        AMOUNT_GENERAL_LVUP,
        AMOUNT_CHAR_LVUP,
    }

    public enum STRING
    {
        BG_ANI_STR_KINGDOM,
        BG_ANI_STR_CAPSULE_KINGDOM,
    }

    public enum TRANS_GRADE
    {
        TRANS,
    }

    public enum UNIT_BUFFS
    {
        HIT = STATS.HIT,
        DOD = STATS.DOD,
    }

    public enum UNIT_SKILL_EXTYPE
    {
        MUDO_TARGET_FIRST_RANGE_MOVE = 1,
        MUDO_STAYING_LONG_RANGE_ATK,
    }
}
