/*
 * Builds and caches the lookup data that UI screens read: units, weapon wrappers, shop entries,
 * stat names and unit suffixes, sorted party lists, costume lists and collection stat totals. Most
 * properties create their backing object on first read and return the same object afterwards.
 * UnitClear, WeaponClear and SetUnitInfo drop or rebuild some of these objects. Table rows come
 * from the Table.Manager singleton's Reader and player state from Global.Data.User, so each cached
 * result reflects those sources as they were at its first read or last rebuild. Nested types hold
 * the weapon cache and transcendence counts, grade colors, stat suffixes, and the buff shop with
 * its one-at-a-time purchase flow.
 */
namespace App.UI {
    public class Data {
        /// <summary>
        /// Keyed by Character or Helper table ID. Stays null until Unit is first read or InitUnit
        /// runs, and UnitClear sets it back to null.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, Unit> unitMap;
        private App.UI.Data.UIWeapon weaponMap;
        protected HotDeal hotDeal;
        protected App.UI.Data.BuffShopMap _buffShopMap;
        protected Dungeon dungeon;
        protected Achievement achievement;
        /// <summary>
        /// PC Idx values ordered by spawn X position, highest first. Null until SortedPC is read or
        /// SetSortedPC runs.
        /// </summary>
        protected System.Collections.Generic.List<int> sortedPC;
        /// <summary>
        /// Same ordering as sortedPC, but built from the character inventory instead of the PC
        /// collection.
        /// </summary>
        protected System.Collections.Generic.List<int> sortedCharInven;
        private System.Collections.Generic.Dictionary<int, App.UI.Data.GradeItem> gradeInfo;
        private System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, System.Collections.Generic.Dictionary<App.@Enum.STATS, string>> statsName;
        /// <summary>
        /// Public field behind StatsUnitInfo. Reading the field directly skips the lazy build, so
        /// it can still be null.
        /// </summary>
        public App.UI.Data.StatsUnitMap statsUnitInfo;
        private System.Collections.Generic.List<string> weekText;
        private System.Collections.Generic.Dictionary<int, string> dgRewardInfo;
        private GameSpeed gameSpeed;
        private GuildChat guildChat;
        private IAPInfo iapInfo;
        private AtlasPool atlasPool;
        private PvP pvp;
        private UIDatabase uiDatabase;

        /// <summary>
        /// Builds the unit map on first access. Later reads return the same dictionary without
        /// re-reading the tables, until UnitClear resets it.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, Unit> Unit {
            get {
                if (unitMap == null) {
                    InitUnit();
                }
                return unitMap;
            }
        }

        /// <summary>
        /// The dictionary is emptied before the field is nulled, so any caller still holding the
        /// reference returned by Unit also sees it empty. The next read of Unit rebuilds it from
        /// the tables.
        /// </summary>
        public void UnitClear() {
            if (unitMap != null) {
                unitMap.Clear();
                unitMap = null;
            }
        }

        /// <summary>
        /// Merges Character rows as PC entries, then Helper rows as Helper entries. When the map
        /// already exists, an ID that is present keeps its entry and gets a Check call instead of
        /// being replaced, and new IDs are added. Entries whose rows no longer exist in the tables
        /// stay in the map.
        /// </summary>
        protected void InitUnit() {
            if (unitMap == null) {
                unitMap = new System.Collections.Generic.Dictionary<int, Unit>();
            }
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character) {
                TBL.Data.CCharacter character = entry.Value;
                if (!unitMap.ContainsKey(character.ID)) {
                    unitMap[character.ID] = new PC(character);
                } else {
                    unitMap[character.ID].Check();
                }
            }
            // Helper rows run after Character rows. An ID present in both tables therefore keeps
            // its PC entry, and that entry receives a second Check call.
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Helper) {
                TBL.Data.CHelper helper = entry.Value;
                if (!unitMap.ContainsKey(helper.ID)) {
                    unitMap[helper.ID] = new Helper(helper);
                } else {
                    unitMap[helper.ID].Check();
                }
            }
        }

        /// <summary>
        /// Creates the UIWeapon cache on first access. WeaponClear drops it, so the next read
        /// builds fresh wrappers and transcendence counts from the current weapon inventory.
        /// </summary>
        public App.UI.Data.UIWeapon Weapon {
            get {
                if (weaponMap == null) {
                    InitWeapon();
                }
                return weaponMap;
            }
        }

        public void WeaponClear() {
            weaponMap = null;
        }

        /// <summary>
        /// Creates the cache only when it is absent. Calling this again keeps the existing cache,
        /// including the TransCount totals computed when it was built.
        /// </summary>
        public void InitWeapon() {
            if (weaponMap == null) {
                weaponMap = new App.UI.Data.UIWeapon();
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards; this class never resets it.
        /// </summary>
        public HotDeal HotDeal {
            get {
                if (hotDeal == null) {
                    hotDeal = new HotDeal();
                }
                return hotDeal;
            }
        }

        public App.UI.Data.BuffShopMap BuffShop {
            get {
                if (_buffShopMap == null) {
                    _buffShopMap = new App.UI.Data.BuffShopMap();
                }
                return _buffShopMap;
            }
        }

        /// <summary>
        /// Runs eagerly the builds the properties would otherwise do lazily. It merges table units,
        /// rebuilds both sorted lists from current user data, and creates the weapon cache only if
        /// it is missing.
        /// </summary>
        public void SetUnitInfo() {
            InitUnit();
            SetSortedPC();
            SetSortedCharacterInven();
            InitWeapon();
        }

        public Dungeon Dungeon {
            get {
                if (dungeon == null) {
                    dungeon = new Dungeon();
                }
                return dungeon;
            }
        }

        public Achievement Achievement {
            get {
                if (achievement == null) {
                    achievement = new Achievement();
                }
                return achievement;
            }
        }

        /// <summary>
        /// Built on first read. This getter never rebuilds a non-null list, so SetSortedPC must be
        /// called again to pick up later party changes.
        /// </summary>
        public System.Collections.Generic.List<int> SortedPC {
            get {
                if (sortedPC == null) {
                    SetSortedPC();
                }
                return sortedPC;
            }
        }

        /// <summary>
        /// For each PC, finds the spawn rows whose Group is 1 and whose Pos equals the PC's Pos,
        /// and records each row's PosX with the PC's Idx. The pairs are sorted by PosX descending
        /// and their Idx values become the list. A PC with no matching spawn row is left out of the
        /// result.
        /// </summary>
        public void SetSortedPC() {
            System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<App.UI.Data.SortItem> items = new System.Collections.Generic.List<App.UI.Data.SortItem>();
            foreach (var pc in Global.Data.User.PC) {
                foreach (var spawn in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Spwan) {
                    // Pos links a PC description to a spawn slot, and that slot's PosX becomes the
                    // sort key.
                    if (spawn.Value.Group != 1 || spawn.Value.Pos != pc.Value.Desc.Pos) {
                        continue;
                    }
                    items.Add(new App.UI.Data.SortItem(pc.Value.Idx, spawn.Value.PosX));
                }
            }
            // Negating CompareTo reverses the order, so PosX values 1, 3, 2 come out as 3, 2, 1.
            // List.Sort is not stable, so entries with equal PosX may come out in any order.
            items.Sort((x, y) => -1 * x.pos.CompareTo(y.pos));
            foreach (App.UI.Data.SortItem item in items) {
                result.Add(item.idx);
            }
            sortedPC = result;
        }

        /// <summary>
        /// Same lazy pattern as SortedPC, backed by the character inventory.
        /// SetSortedCharacterInven is protected, so outside callers refresh it through SetUnitInfo.
        /// </summary>
        public System.Collections.Generic.List<int> SortedCharInven {
            get {
                if (sortedCharInven == null) {
                    SetSortedCharacterInven();
                }
                return sortedCharInven;
            }
        }

        protected void SetSortedCharacterInven() {
            System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<App.UI.Data.SortItem> items = new System.Collections.Generic.List<App.UI.Data.SortItem>();
            foreach (var character in Global.Data.User.CharacterInven) {
                // Each inventory entry's Tag supplies the PC whose Pos and Idx are used. Matching
                // and sorting then follow SetSortedPC exactly.
                App.Data.PC pc = character.Value.Tag;
                foreach (var spawn in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Spwan) {
                    if (spawn.Value.Group != 1 || spawn.Value.Pos != pc.Desc.Pos) {
                        continue;
                    }
                    items.Add(new App.UI.Data.SortItem(pc.Idx, spawn.Value.PosX));
                }
            }
            items.Sort((x, y) => -1 * x.pos.CompareTo(y.pos));
            foreach (App.UI.Data.SortItem item in items) {
                result.Add(item.idx);
            }
            sortedCharInven = result;
        }

        /// <summary>
        /// Maps a grade number to display colors and a text key; built once on first read.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, App.UI.Data.GradeItem> GradeInfo {
            get {
                if (gradeInfo == null) {
                    InitGradeInfo();
                }
                return gradeInfo;
            }
        }

        /// <summary>
        /// Fills grades 1 through 7 only, so indexing with any other grade throws
        /// KeyNotFoundException. Each entry passes four colors in constructor order: inner circle,
        /// outer circle, icon, grade name.
        /// </summary>
        private void InitGradeInfo() {
            gradeInfo = new System.Collections.Generic.Dictionary<int, App.UI.Data.GradeItem>();
            gradeInfo.Add(1, new App.UI.Data.GradeItem(new UnityEngine.Color32(225, 201, 140, 255), new UnityEngine.Color32(161, 143, 52, 255), new UnityEngine.Color32(172, 172, 97, 255), new UnityEngine.Color32(255, 249, 181, 255), "UI_ArmGradeName_001"));
            gradeInfo.Add(2, new App.UI.Data.GradeItem(new UnityEngine.Color32(72, 162, 0, 255), new UnityEngine.Color32(38, 127, 0, 255), new UnityEngine.Color32(121, 215, 31, 255), new UnityEngine.Color32(173, 255, 0, 255), "UI_ArmGradeName_002"));
            gradeInfo.Add(3, new App.UI.Data.GradeItem(new UnityEngine.Color32(0, 209, 215, 255), new UnityEngine.Color32(42, 164, 255, 255), new UnityEngine.Color32(33, 192, 238, 255), new UnityEngine.Color32(116, 255, 248, 255), "UI_ArmGradeName_003"));
            gradeInfo.Add(4, new App.UI.Data.GradeItem(new UnityEngine.Color32(255, 77, 195, 255), new UnityEngine.Color32(183, 86, 255, 255), new UnityEngine.Color32(214, 135, 255, 255), new UnityEngine.Color32(255, 201, 240, 255), "UI_ArmGradeName_004"));
            gradeInfo.Add(5, new App.UI.Data.GradeItem(new UnityEngine.Color32(255, 227, 10, 255), new UnityEngine.Color32(255, 113, 0, 255), new UnityEngine.Color32(255, 99, 58, 255), new UnityEngine.Color32(255, 187, 89, 255), "UI_ArmGradeName_005"));
            gradeInfo.Add(6, new App.UI.Data.GradeItem(new UnityEngine.Color32(173, 223, 255, 255), new UnityEngine.Color32(255, 13, 144, 255), new UnityEngine.Color32(255, 106, 192, 255), new UnityEngine.Color32(173, 223, 255, 255), "UI_ArmGradeName_006"));
            // Grade 7 uses one color for all four slots.
            gradeInfo.Add(7, new App.UI.Data.GradeItem(new UnityEngine.Color32(255, 228, 0, 255), new UnityEngine.Color32(255, 228, 0, 255), new UnityEngine.Color32(255, 228, 0, 255), new UnityEngine.Color32(255, 228, 0, 255), "UI_ArmGradeName_007"));
        }

        /// <summary>
        /// Two-level lookup from stat target and stat type to a UI text key; built once on first
        /// read.
        /// </summary>
        public System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, System.Collections.Generic.Dictionary<App.@Enum.STATS, string>> StatsName {
            get {
                if (statsName == null) {
                    InitStatsName();
                }
                return statsName;
            }
        }

        /// <summary>
        /// The three inner dictionaries are stored in the outer map before they are filled; they
        /// are references, so the later writes land in the map. A stat can map to different keys
        /// per target: HP is UI_StatName_001 under UNIT but UI_StatName_016 under GROUP. The
        /// sheep-knight and buster stats use the same keys in both targets. Indexing a stat missing
        /// from a target's dictionary throws KeyNotFoundException.
        /// </summary>
        private void InitStatsName() {
            statsName = new System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, System.Collections.Generic.Dictionary<App.@Enum.STATS, string>>();
            System.Collections.Generic.Dictionary<App.@Enum.STATS, string> unit = new System.Collections.Generic.Dictionary<App.@Enum.STATS, string>();
            System.Collections.Generic.Dictionary<App.@Enum.STATS, string> price = new System.Collections.Generic.Dictionary<App.@Enum.STATS, string>();
            System.Collections.Generic.Dictionary<App.@Enum.STATS, string> group = new System.Collections.Generic.Dictionary<App.@Enum.STATS, string>();
            statsName[App.@Enum.STAT_TARGET.UNIT] = unit;
            statsName[App.@Enum.STAT_TARGET.PRICE] = price;
            statsName[App.@Enum.STAT_TARGET.GROUP] = group;
            unit[App.@Enum.STATS.HP] = "UI_StatName_001";
            unit[App.@Enum.STATS.ATK] = "UI_StatName_002";
            unit[App.@Enum.STATS.DEF] = "UI_StatName_003";
            unit[App.@Enum.STATS.CRIT] = "UI_StatName_004";
            unit[App.@Enum.STATS.CPOW] = "UI_StatName_005";
            unit[App.@Enum.STATS.HIT] = "UI_StatName_006";
            unit[App.@Enum.STATS.DOD] = "UI_StatName_007";
            unit[App.@Enum.STATS.ATTDELAY] = "UI_StatName_008";
            unit[App.@Enum.STATS.MOVSPD] = "UI_StatName_009";
            unit[App.@Enum.STATS.LEVEL_UP] = "UI_StatName_026";
            unit[App.@Enum.STATS.SHEEP_KNIGHT_GAUGE_RATE] = "UI_StatName_028";
            unit[App.@Enum.STATS.SHEEP_KNIGHT_GAUGE_UP] = "UI_StatName_029";
            unit[App.@Enum.STATS.SHEEP_KNIGHT_MOVE_MIN] = "UI_StatName_030";
            unit[App.@Enum.STATS.SHEEP_KNIGHT_MOVE_MAX] = "UI_StatName_031";
            unit[App.@Enum.STATS.BUSTER_PER] = "UI_StatName_057";
            unit[App.@Enum.STATS.BUSTER_SEC] = "UI_StatName_058";
            price[App.@Enum.STATS.QUEST_REWARD] = "UI_StatName_010";
            price[App.@Enum.STATS.QUEST_PRICE] = "UI_StatName_011";
            price[App.@Enum.STATS.HERO_PRICE] = "UI_StatName_012";
            price[App.@Enum.STATS.QUEST_TIME] = "UI_StatName_013";
            price[App.@Enum.STATS.REBIRTH_REWARD] = "UI_StatName_014";
            price[App.@Enum.STATS.MOVSPD_NON] = "UI_StatName_015";
            group[App.@Enum.STATS.MAX_CHAR_LV] = "UI_StatName_033";
            group[App.@Enum.STATS.HP] = "UI_StatName_016";
            group[App.@Enum.STATS.ATK] = "UI_StatName_017";
            group[App.@Enum.STATS.DEF] = "UI_StatName_018";
            group[App.@Enum.STATS.CRIT] = "UI_StatName_019";
            group[App.@Enum.STATS.CPOW] = "UI_StatName_020";
            group[App.@Enum.STATS.HIT] = "UI_StatName_021";
            group[App.@Enum.STATS.DOD] = "UI_StatName_022";
            group[App.@Enum.STATS.ATTDELAY] = "UI_StatName_023";
            group[App.@Enum.STATS.MOVSPD] = "UI_StatName_024";
            group[App.@Enum.STATS.LEVEL_UP] = "UI_StatName_027";
            group[App.@Enum.STATS.LEVEL_DOWN] = "UI_StatName_032";
            group[App.@Enum.STATS.MOV_SPD_OFFLINE_UP] = "UI_StatName_034";
            unit[App.@Enum.STATS.BASE_ATK] = "UI_StatName_035";
            unit[App.@Enum.STATS.BASE_DEF] = "UI_StatName_036";
            unit[App.@Enum.STATS.BASE_HP] = "UI_StatName_037";
            unit[App.@Enum.STATS.EVD_CRIT] = "UI_StatName_038";
            unit[App.@Enum.STATS.CPOW_DEF] = "UI_StatName_039";
            unit[App.@Enum.STATS.PVP_ATK] = "UI_StatName_040";
            unit[App.@Enum.STATS.PVP_DEF] = "UI_StatName_041";
            unit[App.@Enum.STATS.PVP_HP] = "UI_StatName_042";
            group[App.@Enum.STATS.EVD_CRIT] = "UI_StatName_043";
            group[App.@Enum.STATS.CPOW_DEF] = "UI_StatName_044";
            group[App.@Enum.STATS.PVP_ATK] = "UI_StatName_045";
            group[App.@Enum.STATS.PVP_DEF] = "UI_StatName_046";
            group[App.@Enum.STATS.PVP_HP] = "UI_StatName_047";
            group[App.@Enum.STATS.RAID_ATK] = "UI_StatName_053";
            group[App.@Enum.STATS.RAID_DEF] = "UI_StatName_054";
            group[App.@Enum.STATS.RAID_HP] = "UI_StatName_055";
            price[App.@Enum.STATS.OFF_LIMIT] = "UI_StatName_051";
            price[App.@Enum.STATS.SLEEP_KARMA] = "UI_StatName_052";
            unit[App.@Enum.STATS.RAID_ATK] = "UI_StatName_048";
            unit[App.@Enum.STATS.RAID_DEF] = "UI_StatName_049";
            unit[App.@Enum.STATS.RAID_HP] = "UI_StatName_050";
            group[App.@Enum.STATS.FEVER_STAT] = "UI_StatName_056";
            group[App.@Enum.STATS.SHEEP_KNIGHT_GAUGE_RATE] = "UI_StatName_028";
            group[App.@Enum.STATS.SHEEP_KNIGHT_GAUGE_UP] = "UI_StatName_029";
            group[App.@Enum.STATS.SHEEP_KNIGHT_MOVE_MIN] = "UI_StatName_030";
            group[App.@Enum.STATS.SHEEP_KNIGHT_MOVE_MAX] = "UI_StatName_031";
            group[App.@Enum.STATS.BUSTER_PER] = "UI_StatName_057";
            group[App.@Enum.STATS.BUSTER_SEC] = "UI_StatName_058";
            group[App.@Enum.STATS.START_STAGE_MIN] = "UI_StatName_059";
            group[App.@Enum.STATS.START_STAGE_MAX] = "UI_StatName_060";
            group[App.@Enum.STATS.FOOD_COST_REDUCTION] = "UI_StatName_061";
        }

        /// <summary>
        /// Looks up the suffix for the target, stat and unit type, then formats the value. If the
        /// value is flagged as a rate, or its suffix is "%", it is multiplied by 100 and "%" is
        /// appended. Otherwise the suffix, possibly empty, is appended unchanged. Example: HP under
        /// UNIT has suffix "%" for WEAPON, so a weapon HP value is scaled by 100; its CHAR suffix
        /// is empty, so a character HP value is shown as is.
        /// </summary>
        public string GetStatsString(App.@Enum.STAT_TARGET target, App.@Enum.STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, Core.BigInt.BigInteger value, bool isRateValue = false) {
            string unit = StatsUnitInfo.Get(target, type, unitType, value);
            if (isRateValue || unit == "%") {
                Core.BigInt.BigInteger percent = value * (Core.BigInt.BigInteger)100;
                return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str(percent.ToDisplay(true)), "%"));
            }
            return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str(value.ToDisplay(true)), unit));
        }

        /// <summary>
        /// Never scales by 100, even when the suffix is "%"; it just appends the suffix to the
        /// formatted float. The float is converted to BigInteger only to fit the lookup signature,
        /// and StatsUnitMap.Get ignores that argument.
        /// </summary>
        public string GetStatsStringFloat(App.@Enum.STAT_TARGET target, App.@Enum.STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, float value, bool isRateValue = false) {
            string unit = StatsUnitInfo.Get(target, type, unitType, (Core.BigInt.BigInteger)value);
            // Above 1 the "##.###" pattern is used, so 12.5 prints "12.5" and 3 prints "3". At or
            // below 1, "0.###" keeps the leading digit, so 0.5 prints "0.5" rather than ".5" and 0
            // prints "0". Both patterns keep at most three decimals, so 0.12345 prints "0.123".
            if (value > 1f) {
                return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str(string.Format("{0:##.###}", value)), unit));
            }
            return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str(string.Format("{0:0.###}", value)), unit));
        }

        /// <summary>
        /// Built on first read. The seconds text inside is resolved at that point and kept for the
        /// life of the map.
        /// </summary>
        public App.UI.Data.StatsUnitMap StatsUnitInfo {
            get {
                if (statsUnitInfo == null) {
                    InitStatsUnitInfo();
                }
                return statsUnitInfo;
            }
        }

        /// <summary>
        /// Registers, for each target and stat, a suffix for character display and one for weapon
        /// display. StatsUnitMap.Set ignores a key that already exists, so for a repeated target
        /// and stat the first call wins. Stats not registered here get an empty suffix from Get.
        /// </summary>
        private void InitStatsUnitInfo() {
            statsUnitInfo = new App.UI.Data.StatsUnitMap();
            // Localized seconds suffix, looked up once. It is shared by the quest time, the
            // MOVSPD_NON entry and the buster seconds entries.
            string sec = Global.Manager.UI.Util.UIText("UI_Character_024");
            App.@Enum.STAT_TARGET unit = App.@Enum.STAT_TARGET.UNIT;
            App.@Enum.STAT_TARGET price = App.@Enum.STAT_TARGET.PRICE;
            App.@Enum.STAT_TARGET group = App.@Enum.STAT_TARGET.GROUP;
            // HP, ATK, DEF, ATTDELAY and MOVSPD under UNIT have no character suffix but "%" for
            // weapons. GetStatsString therefore scales only the weapon values of these stats by
            // 100.
            statsUnitInfo.Set(unit, App.@Enum.STATS.HP, string.Empty, "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.ATK, string.Empty, "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.DEF, string.Empty, "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.CRIT, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.CPOW, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.HIT, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.DOD, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.ATTDELAY, string.Empty, "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.MOVSPD, string.Empty, "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.SHEEP_KNIGHT_GAUGE_RATE, "%", "%");
            statsUnitInfo.Set(price, App.@Enum.STATS.QUEST_REWARD, "%", "%");
            statsUnitInfo.Set(price, App.@Enum.STATS.QUEST_PRICE, "%", "%");
            statsUnitInfo.Set(price, App.@Enum.STATS.HERO_PRICE, "%", "%");
            statsUnitInfo.Set(price, App.@Enum.STATS.QUEST_TIME, sec, sec);
            statsUnitInfo.Set(price, App.@Enum.STATS.REBIRTH_REWARD, "%", "%");
            statsUnitInfo.Set(price, App.@Enum.STATS.MOVSPD_NON, sec, sec);
            statsUnitInfo.Set(group, App.@Enum.STATS.HP, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.ATK, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.DEF, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.CRIT, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.CPOW, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.HIT, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.DOD, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.ATTDELAY, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.MOVSPD, "%", "%");
            // BASE_* and LEVEL_* entries have empty suffixes for both display types, so their
            // values print as plain numbers.
            statsUnitInfo.Set(unit, App.@Enum.STATS.BASE_ATK, string.Empty, string.Empty);
            statsUnitInfo.Set(unit, App.@Enum.STATS.BASE_DEF, string.Empty, string.Empty);
            statsUnitInfo.Set(unit, App.@Enum.STATS.BASE_HP, string.Empty, string.Empty);
            statsUnitInfo.Set(unit, App.@Enum.STATS.EVD_CRIT, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.CPOW_DEF, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.PVP_ATK, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.PVP_DEF, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.PVP_HP, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.MOV_SPD_OFFLINE_UP, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.EVD_CRIT, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.CPOW_DEF, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.PVP_ATK, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.PVP_DEF, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.PVP_HP, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.MOV_SPD_OFFLINE_UP, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.LEVEL_DOWN, string.Empty, string.Empty);
            statsUnitInfo.Set(group, App.@Enum.STATS.LEVEL_UP, string.Empty, string.Empty);
            statsUnitInfo.Set(unit, App.@Enum.STATS.RAID_ATK, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.RAID_DEF, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.RAID_HP, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.MAX_CHAR_LV, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.RAID_ATK, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.RAID_DEF, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.RAID_HP, "%", "%");
            statsUnitInfo.Set(price, App.@Enum.STATS.OFF_LIMIT, "%", "%");
            statsUnitInfo.Set(price, App.@Enum.STATS.SLEEP_KARMA, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.SHEEP_KNIGHT_GAUGE_RATE, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.BUSTER_PER, "%", "%");
            statsUnitInfo.Set(unit, App.@Enum.STATS.BUSTER_SEC, sec, sec);
            statsUnitInfo.Set(group, App.@Enum.STATS.BUSTER_PER, "%", "%");
            statsUnitInfo.Set(group, App.@Enum.STATS.BUSTER_SEC, sec, sec);
        }

        /// <summary>
        /// Sums the "have" stats of every owned weapon whose Arms table Type equals the character's
        /// UnitType, grouped by stat target and then by stat type. Weapons with no stat list are
        /// skipped. An empty inventory, or no matching weapon, returns an empty dictionary.
        /// </summary>
        public System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, App.Net.Stats> GetWeaponColletionStats(int idx) {
            System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, App.Net.Stats> result = new System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, App.Net.Stats>();
            int unitType = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[idx].UnitType;
            foreach (var weapon in Global.Data.User.WeaponInven) {
                if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weapon.Value.Idx].Type != unitType) {
                    continue;
                }
                StatsList statList = weapon.Value.GetStatList(App.@Enum.WEAPON_APPLY.HAVE);
                if (statList == null) {
                    continue;
                }
                foreach (Stats stat in statList) {
                    if (!result.ContainsKey(stat.Target)) {
                        result.Add(stat.Target, new App.Net.Stats());
                    }
                    // Each value is computed from the weapon's table index, stat level and grade.
                    // A target seen for the first time gets a fresh Stats before += adds to its
                    // type slot.
                    result[stat.Target][stat.Type] += stat.GetValue(weapon.Value.Idx, weapon.Value.StatLevel, weapon.Value.Grade, 0);
                }
            }
            return result;
        }

        /// <summary>
        /// Computes the weapon totals exactly as GetWeaponColletionStats does, then adds the
        /// abilities of every owned costume of this character. The result is weapon plus costume
        /// bonuses per target and type.
        /// </summary>
        public System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, App.Net.Stats> GetColletionStats(int idx) {
            System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, App.Net.Stats> result = new System.Collections.Generic.Dictionary<App.@Enum.STAT_TARGET, App.Net.Stats>();
            int unitType = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[idx].UnitType;
            foreach (var weapon in Global.Data.User.WeaponInven) {
                if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weapon.Value.Idx].Type != unitType) {
                    continue;
                }
                StatsList statList = weapon.Value.GetStatList(App.@Enum.WEAPON_APPLY.HAVE);
                if (statList == null) {
                    continue;
                }
                foreach (Stats stat in statList) {
                    if (!result.ContainsKey(stat.Target)) {
                        result.Add(stat.Target, new App.Net.Stats());
                    }
                    result[stat.Target][stat.Type] += stat.GetValue(weapon.Value.Idx, weapon.Value.StatLevel, weapon.Value.Grade, 0);
                }
            }
            // Costume IDs with no Costume table row are skipped rather than throwing.
            System.Collections.Generic.List<int> costumes = Global.Data.User.CostumeMap.GetList(idx);
            for (int i = 0; i < costumes.Count; i++) {
                if (!Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume.ContainsKey(costumes[i])) {
                    continue;
                }
                System.Collections.Generic.List<TBL.Data.CCostume_Ability> abilities = Global.Manager.UI.Data.GetCostumeAbilitys(Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[costumes[i]].CostumeGID);
                for (int j = 0; j < abilities.Count; j++) {
                    App.@Enum.STAT_TARGET target = (App.@Enum.STAT_TARGET)abilities[j].Target;
                    if (!result.ContainsKey(target)) {
                        result.Add(target, new App.Net.Stats());
                    }
                    // Ability Target and Type are integers in the table and are cast straight to
                    // the STAT_TARGET and STATS enums. Parameter is added to the matching slot.
                    result[target][(App.@Enum.STATS)abilities[j].Type] += abilities[j].Parameter;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the current user's party level.
        /// </summary>
        public string GetAccountIcon() {
            return GetAccountIcon(Global.Data.User.PartyLv);
        }

        /// <summary>
        /// Walks the account level rows and keeps the icon of the last usable row at or below the
        /// given level, stopping at the first higher row. This relies on the rows being enumerated
        /// in ascending level order. Rows with Use 0 are skipped. Example: usable levels 1, 10 and
        /// 20 with level 15 give the level-10 icon; a level below every usable row gives an empty
        /// string.
        /// </summary>
        public string GetAccountIcon(int level) {
            string icon = string.Empty;
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.AccountLv) {
                TBL.Data.CAccountLv accountLv = entry.Value;
                if (accountLv.Use == 0) {
                    continue;
                }
                if (accountLv.AccountLevel <= level) {
                    icon = accountLv.IconName;
                } else {
                    break;
                }
            }
            return icon;
        }

        public string GetAccountBg() {
            return GetAccountBg(Global.Data.User.PartyLv);
        }

        /// <summary>
        /// Same walk as GetAccountIcon but without the Use filter. A row with Use 0 can still
        /// supply the background, and a higher such row also ends the walk.
        /// </summary>
        public string GetAccountBg(int level) {
            string bg = string.Empty;
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.AccountLv) {
                TBL.Data.CAccountLv accountLv = entry.Value;
                if (accountLv.AccountLevel <= level) {
                    bg = accountLv.BGStyle;
                } else {
                    break;
                }
            }
            return bg;
        }

        /// <summary>
        /// Seven text keys in a fixed order; an index is linked to its key only by position.
        /// </summary>
        public System.Collections.Generic.List<string> WeekText {
            get {
                if (weekText == null) {
                    InitWeekText();
                }
                return weekText;
            }
        }

        private void InitWeekText() {
            weekText = new System.Collections.Generic.List<string> { "UI_Dungeon_012", "UI_Dungeon_006", "UI_Dungeon_007", "UI_Dungeon_008", "UI_Dungeon_009", "UI_Dungeon_010", "UI_Dungeon_011" };
        }

        /// <summary>
        /// Text keys for reward values 0 through 4; indexing with any other key throws
        /// KeyNotFoundException.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, string> DgRewardInfo {
            get {
                if (dgRewardInfo == null) {
                    InitDgRewardInfo();
                }
                return dgRewardInfo;
            }
        }

        private void InitDgRewardInfo() {
            dgRewardInfo = new System.Collections.Generic.Dictionary<int, string> {
                { 0, "UI_Dungeon_013" },
                { 1, "UI_Dungeon_014" },
                { 2, "UI_Dungeon_015" },
                { 3, "UI_Dungeon_016" },
                { 4, "UI_Dungeon_017" }
            };
        }

        public GameSpeed GameSpeed {
            get {
                if (gameSpeed == null) {
                    gameSpeed = new GameSpeed();
                }
                return gameSpeed;
            }
        }

        /// <summary>
        /// SetData runs once, when the instance is created, not on later reads.
        /// </summary>
        public GuildChat GuildChat {
            get {
                if (guildChat == null) {
                    guildChat = new GuildChat();
                    guildChat.SetData();
                }
                return guildChat;
            }
        }

        /// <summary>
        /// Like GuildChat, created and filled with SetData on the first read only.
        /// </summary>
        public IAPInfo IAPInfo {
            get {
                if (iapInfo == null) {
                    iapInfo = new IAPInfo();
                    iapInfo.SetData();
                }
                return iapInfo;
            }
        }

        public AtlasPool AtlasPool {
            get {
                if (atlasPool == null) {
                    atlasPool = new AtlasPool();
                }
                return atlasPool;
            }
        }

        public PvP PvP {
            get {
                if (pvp == null) {
                    pvp = new PvP();
                }
                return pvp;
            }
        }

        /// <summary>
        /// Returns the costume IDs this character's list should show, ordered by ascending
        /// CostumeIndex because they are collected in a SortedDictionary. Rows with Saleperiod 0
        /// are never listed. Saleperiod 2 rows are listed when held as valid or when the current
        /// local time lies between SaleStart and SaleEnd. Saleperiod 3 rows are listed only when
        /// the ID is in the owned list. Any remaining row is listed if valid; otherwise it is
        /// listed only when no owned costume shares its CostumeGID.
        /// </summary>
        public System.Collections.Generic.List<int> GetCharCostumeList(int charIdx) {
            System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();
            // Group IDs of the costumes this character owns. A costume not held as valid is hidden
            // when its group appears here.
            System.Collections.Generic.List<int> ownedGroups = new System.Collections.Generic.List<int>();
            // CostumeIndex must be unique among the listed rows, because SortedDictionary.Add
            // throws ArgumentException on a repeated key.
            System.Collections.Generic.SortedDictionary<int, int> sorted = new System.Collections.Generic.SortedDictionary<int, int>();
            System.Collections.Generic.List<int> owned = Global.Data.User.CostumeMap.GetList(charIdx);
            for (int i = 0; i < owned.Count; i++) {
                if (!Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume.ContainsKey(owned[i])) {
                    continue;
                }
                ownedGroups.Add(Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[owned[i]].CostumeGID);
            }
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume) {
                TBL.Data.CCostume costume = entry.Value;
                if (costume.Character != charIdx) {
                    continue;
                }
                if (costume.Saleperiod == 0) {
                    continue;
                }
                if (costume.Saleperiod == 2) {
                    // A valid costume is listed at once, before the date checks, so it stays
                    // visible outside its sale window.
                    if (Global.Data.User.CostumeMap.IsValiate(costume.CostumeID)) {
                        sorted.Add(costume.CostumeIndex, costume.CostumeID);
                        continue;
                    }
                    // TryParse leaves DateTime.MinValue when a string does not parse. An
                    // unparsable SaleStart therefore never blocks the row, while an unparsable
                    // SaleEnd lies before now and hides it.
                    System.DateTime saleStart;
                    System.DateTime.TryParse(costume.SaleStart, out saleStart);
                    System.DateTime saleEnd;
                    System.DateTime.TryParse(costume.SaleEnd, out saleEnd);
                    // A start later than now means the sale has not opened; an end earlier than
                    // now means it has closed. A start or end exactly equal to now passes.
                    if (saleStart.CompareTo(Global.Utils.ToLocalTime()) > 0) {
                        continue;
                    }
                    if (saleEnd.CompareTo(Global.Utils.ToLocalTime()) < 0) {
                        continue;
                    }
                } else if (costume.Saleperiod == 3) {
                    // Membership is checked against the list from CostumeMap.GetList,
                    // independently of IsValiate.
                    bool isOwned = false;
                    for (int i = 0; i < owned.Count; i++) {
                        if (owned[i] == costume.CostumeID) {
                            isOwned = true;
                            break;
                        }
                    }
                    if (!isOwned) {
                        continue;
                    }
                }
                // Reached by Saleperiod 2 rows inside their window, by owned Saleperiod 3 rows,
                // and by rows with any other nonzero Saleperiod.
                if (Global.Data.User.CostumeMap.IsValiate(costume.CostumeID)) {
                    sorted.Add(costume.CostumeIndex, costume.CostumeID);
                } else {
                    if (ownedGroups.Contains(costume.CostumeGID)) {
                        continue;
                    }
                    sorted.Add(costume.CostumeIndex, costume.CostumeID);
                }
            }
            // SortedDictionary enumerates keys in ascending CostumeIndex, which fixes the output
            // order.
            foreach (var entry in sorted) {
                result.Add(entry.Value);
            }
            return result;
        }

        /// <summary>
        /// Returns false at the first inventory character for which IsAllCostumeBuy is false.
        /// Returns true when every character passes, including when the inventory is empty.
        /// </summary>
        public bool IsAllCostumeBuy() {
            foreach (var character in Global.Data.User.CharacterInven) {
                if (!IsAllCostumeBuy(character.Value.idx)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same listing filter as GetCharCostumeList, but collects nothing. It returns
        /// false at the first listed row that is neither held as valid nor covered by an owned
        /// costume of its group. If no such row exists, it returns true.
        /// </summary>
        public bool IsAllCostumeBuy(int charIdx) {
            System.Collections.Generic.List<int> ownedGroups = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> owned = Global.Data.User.CostumeMap.GetList(charIdx);
            for (int i = 0; i < owned.Count; i++) {
                if (!Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume.ContainsKey(owned[i])) {
                    continue;
                }
                ownedGroups.Add(Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[owned[i]].CostumeGID);
            }
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume) {
                TBL.Data.CCostume costume = entry.Value;
                if (costume.Character != charIdx) {
                    continue;
                }
                if (costume.Saleperiod == 0) {
                    continue;
                }
                // A valid Saleperiod 2 costume counts as bought and is skipped before the date
                // checks.
                if (costume.Saleperiod == 2) {
                    if (Global.Data.User.CostumeMap.IsValiate(costume.CostumeID)) {
                        continue;
                    }
                    System.DateTime saleStart;
                    System.DateTime.TryParse(costume.SaleStart, out saleStart);
                    System.DateTime saleEnd;
                    System.DateTime.TryParse(costume.SaleEnd, out saleEnd);
                    if (saleStart.CompareTo(Global.Utils.ToLocalTime()) > 0) {
                        continue;
                    }
                    if (saleEnd.CompareTo(Global.Utils.ToLocalTime()) < 0) {
                        continue;
                    }
                } else if (costume.Saleperiod == 3) {
                    bool isOwned = false;
                    for (int i = 0; i < owned.Count; i++) {
                        if (owned[i] == costume.CostumeID) {
                            isOwned = true;
                            break;
                        }
                    }
                    if (!isOwned) {
                        continue;
                    }
                }
                if (Global.Data.User.CostumeMap.IsValiate(costume.CostumeID)) {
                    continue;
                }
                if (ownedGroups.Contains(costume.CostumeGID)) {
                    continue;
                }
                // This row would be listed and is held in no form, so the character still has
                // something left to buy.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans the whole Costume_Ability table and returns every row whose CostumeID equals the
        /// argument, in table enumeration order. No match gives an empty list.
        /// </summary>
        public System.Collections.Generic.List<TBL.Data.CCostume_Ability> GetCostumeAbilitys(int costumeIdx) {
            System.Collections.Generic.List<TBL.Data.CCostume_Ability> result = new System.Collections.Generic.List<TBL.Data.CCostume_Ability>();
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume_Ability) {
                if (entry.Value.CostumeID == costumeIdx) {
                    result.Add(entry.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// The grade is appended after a fixed "0", so 3 gives "chowal_frame_03" and 12 gives
        /// "chowal_frame_012".
        /// </summary>
        public string GetTransGradeFrameName(int transGrade) {
            return "chowal_frame_0" + transGrade.ToString();
        }

        /// <summary>
        /// True when the user holds any costume of the given group as valid. In the worst case it
        /// scans the whole Costume table.
        /// </summary>
        public bool IsHaveGroupCostume(int CostumeGID) {
            foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume) {
                TBL.Data.CCostume costume = entry.Value;
                if (CostumeGID == costume.CostumeGID && Global.Data.User.CostumeMap.IsValiate(costume.CostumeID)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads PriceLength from row 1 of ArmsTranscendence. TransCount uses this as the trans
        /// grade of any weapon with ReforgeCount above zero.
        /// </summary>
        public int GetTransNum() {
            return Core.Utils.Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[1].PriceLength;
        }

        /// <summary>
        /// On first access, loads the UI resource and takes its UIDatabase component. The resource
        /// is not loaded again while the cached reference is non-null.
        /// </summary>
        public UIDatabase UIDatabaseInst {
            get {
                if (uiDatabase == null) {
                    UnityEngine.GameObject go = Global.Manager.Resource.LoadUiResource("UI/UIDatadase", true);
                    uiDatabase = go.GetComponent<UIDatabase>();
                }
                return uiDatabase;
            }
        }

        public void SaveDonationNotifyDate() {
            System.DateTime now = Global.Utils.ToLocalTime();
            // The key is the fixed prefix joined with the user's Uid, so each account on the
            // device keeps its own date. The value is written in the current culture's DateTime
            // format and read back with DateTime.Parse in GetDonationNotifyDate.
            UnityEngine.PlayerPrefs.SetString("Donation_Notify" + Global.Data.User.Uid, now.ToString());
        }

        public System.DateTime GetDonationNotifyDate() {
            string saved = UnityEngine.PlayerPrefs.GetString("Donation_Notify" + Global.Data.User.Uid);
            if (string.IsNullOrEmpty(saved)) {
                // With nothing stored for this user, returns midnight of yesterday, which is
                // earlier than any time today.
                return System.DateTime.Today.AddDays(-1d);
            }
            return System.DateTime.Parse(saved);
        }

        /// <summary>
        /// Pairs a PC Idx with the spawn X position used as its sort key in SetSortedPC and
        /// SetSortedCharacterInven.
        /// </summary>
        private class SortItem {
            public int idx;
            public float pos;

            public SortItem(int idx, float pos) {
                this.idx = idx;
                this.pos = pos;
            }
        }

        /// <summary>
        /// Cache of WeaponItem wrappers over the user's weapon inventory. It also holds per-grade
        /// transcendence counts, computed when the cache is created.
        /// </summary>
        public class UIWeapon {
            public App.UI.Data.UIWeapon.Items items;
            public App.UI.Data.UIWeapon.TransCount transCount;
            /// <summary>
            /// Inventory size at the last recount. nowWeaponCountNotHoly is reused for as long as
            /// the size is unchanged.
            /// </summary>
            private int nowWeaponTotalCount;
            private int nowWeaponCountNotHoly;

            public UIWeapon() {
                items = new App.UI.Data.UIWeapon.Items();
                transCount = new App.UI.Data.UIWeapon.TransCount();
            }

            /// <summary>
            /// Adds a wrapper for idx only when the inventory has that weapon and no wrapper is
            /// cached yet. An existing wrapper is not rebuilt.
            /// </summary>
            public void Refreash(int idx) {
                if (Global.Data.User.WeaponInven.ContainsKey(idx) && !items.ContainsKey(idx)) {
                    items[idx] = new WeaponItem(Global.Data.User.WeaponInven[idx]);
                }
            }

            /// <summary>
            /// Creates a wrapper on demand for an inventory weapon. It therefore answers true for
            /// any weapon the user holds, not only for ones already cached.
            /// </summary>
            public bool ContainsKey(int idx) {
                if (!items.ContainsKey(idx) && Global.Data.User.WeaponInven.ContainsKey(idx)) {
                    items[idx] = new WeaponItem(Global.Data.User.WeaponInven[idx]);
                }
                return items.ContainsKey(idx);
            }

            /// <summary>
            /// Counts inventory weapons whose Arms table Grade is not 6. The count is cached
            /// against the inventory size and recomputed only when the number of weapons changes.
            /// Both cached fields start at zero, so an empty inventory returns 0 without a scan.
            /// </summary>
            public int GetWeaponTotalCount() {
                if (Global.Data.User.WeaponInven.Count == nowWeaponTotalCount) {
                    return nowWeaponCountNotHoly;
                }
                nowWeaponTotalCount = Global.Data.User.WeaponInven.Count;
                nowWeaponCountNotHoly = 0;
                foreach (var weapon in Global.Data.User.WeaponInven) {
                    int weaponIdx = weapon.Value.Idx;
                    if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Grade != 6) {
                        nowWeaponCountNotHoly++;
                    }
                }
                return nowWeaponCountNotHoly;
            }

            /// <summary>
            /// Dictionary whose indexer fills a missing entry from the user's weapon inventory when
            /// the entry is read.
            /// </summary>
            public class Items : System.Collections.Generic.Dictionary<int, WeaponItem> {
                public Items() {
                }

                /// <summary>
                /// Hides the base indexer only when the static type is Items; through a Dictionary
                /// reference the plain lookup runs. Reading a key that is neither cached nor in the
                /// inventory reaches the final base lookup, which throws KeyNotFoundException.
                /// </summary>
                public new WeaponItem this[int key] {
                    get {
                        if (base.ContainsKey(key)) {
                            return base[key];
                        }
                        if (Global.Data.User.WeaponInven.ContainsKey(key)) {
                            base[key] = new WeaponItem(Global.Data.User.WeaponInven[key]);
                        }
                        return base[key];
                    }
                    set {
                        base[key] = value;
                    }
                }
            }

            /// <summary>
            /// Maps an Arms table grade to a dictionary from trans level to the number of owned
            /// weapons that have reached at least that level. It is filled once from the inventory
            /// at construction.
            /// </summary>
            public class TransCount : System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>> {
                public TransCount() {
                    foreach (var entry in Global.Data.User.WeaponInven) {
                        App.Net.WeaponItem weapon = entry.Value;
                        try {
                            TBL.Data.CArms arms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weapon.Idx];
                            int transGrade = weapon.Grade;
                            // A weapon with ReforgeCount above zero is counted at the level from
                            // GetTransNum instead of its own Grade.
                            if (weapon.ReforgeCount > 0) {
                                transGrade = Global.Manager.UI.Data.GetTransNum();
                            }
                            // Every level from 1 up to the weapon's trans grade is counted.
                            // Example: a weapon whose Arms Grade is 3 and whose own Grade is 2
                            // adds one to [3][1] and one to [3][2]; a Grade of 0 adds nothing.
                            for (int grade = 1; grade <= transGrade; grade++) {
                                if (!ContainsKey(arms.Grade)) {
                                    this[arms.Grade] = new System.Collections.Generic.Dictionary<int, int>();
                                }
                                if (!this[arms.Grade].ContainsKey(grade)) {
                                    this[arms.Grade][grade] = 0;
                                }
                                this[arms.Grade][grade]++;
                            }
                        } catch (System.Exception ex) {
                            // A weapon whose lookup or counting throws is logged and skipped, so
                            // the remaining weapons are still counted.
                            UnityEngine.Debug.LogWarningFormat("TransCount. Idx:{0}, Ex:{1}", weapon.Idx, ex.Message);
                        }
                    }
                }

                /// <summary>
                /// Reads the wrapper through Global.Manager.UI.Data.Weapon.items and adds one at
                /// its Base.Grade under its Desc.Grade. Weapons whose Base.Grade is below 1 are not
                /// counted. Only that single level is incremented, whereas the constructor counts
                /// every level up to the grade.
                /// </summary>
                public void PlusTransCount(int idx, int transGrade = 1) {
                    WeaponItem item = Global.Manager.UI.Data.Weapon.items[idx];
                    if (item.Base.Grade < 1) {
                        return;
                    }
                    if (!ContainsKey(item.Desc.Grade)) {
                        this[item.Desc.Grade] = new System.Collections.Generic.Dictionary<int, int>();
                    }
                    if (!this[item.Desc.Grade].ContainsKey(item.Base.Grade)) {
                        this[item.Desc.Grade][item.Base.Grade] = 0;
                    }
                    this[item.Desc.Grade][item.Base.Grade]++;
                }

                /// <summary>
                /// Returns 0 for an unknown weapon grade or trans level instead of throwing.
                /// </summary>
                public int GetCount(int wpGrade, int transGrade) {
                    if (!ContainsKey(wpGrade)) {
                        return 0;
                    }
                    if (!this[wpGrade].ContainsKey(transGrade)) {
                        return 0;
                    }
                    return this[wpGrade][transGrade];
                }
            }
        }

        /// <summary>
        /// Display colors and text key for one grade. The Color32 arguments are converted to Color,
        /// so each 0–255 channel becomes a 0–1 float.
        /// </summary>
        public class GradeItem {
            public UnityEngine.Color inCir;
            public UnityEngine.Color outCir;
            public UnityEngine.Color icon;
            public UnityEngine.Color gradeName;
            public string text;

            public GradeItem(UnityEngine.Color32 inCir, UnityEngine.Color32 outCir, UnityEngine.Color32 icon, UnityEngine.Color32 gradeName, string text) {
                this.inCir = inCir;
                this.outCir = outCir;
                this.icon = icon;
                this.gradeName = gradeName;
                this.text = text;
            }
        }

        /// <summary>
        /// Keys are the target and stat enum names joined by an underscore, for example "UNIT_HP".
        /// </summary>
        public class StatsUnitMap : System.Collections.Generic.Dictionary<string, App.UI.Data.StatsUnit> {
            public StatsUnitMap() {
            }

            /// <summary>
            /// Keeps the first registration for a key; later calls with the same target and stat
            /// are ignored.
            /// </summary>
            public void Set(App.@Enum.STAT_TARGET target, App.@Enum.STATS stats, string charUnit, string wpUnit) {
                string key = target + "_" + stats;
                if (!ContainsKey(key)) {
                    Add(key, new App.UI.Data.StatsUnit(target, stats, charUnit, wpUnit));
                }
            }

            /// <summary>
            /// Returns the weapon or character suffix for the key. Returns an empty string when the
            /// key is unknown or the type is neither value. The value argument is not read.
            /// </summary>
            public string Get(App.@Enum.STAT_TARGET target, App.@Enum.STATS stats, App.UI.Data.STATS_UNIT_TYPE type, Core.BigInt.BigInteger value) {
                string key = target + "_" + stats;
                if (ContainsKey(key)) {
                    if (type == App.UI.Data.STATS_UNIT_TYPE.WEAPON) {
                        return this[key].wpUnit;
                    }
                    if (type == App.UI.Data.STATS_UNIT_TYPE.CHAR) {
                        return this[key].charUnit;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Holds one stat's two suffixes. Note that the constructor takes charUnit before wpUnit.
        /// </summary>
        public class StatsUnit {
            public App.@Enum.STAT_TARGET target;
            public App.@Enum.STATS stats;
            public string wpUnit;
            public string charUnit;

            public StatsUnit(App.@Enum.STAT_TARGET target, App.@Enum.STATS stats, string charUnit, string wpUnit) {
                this.target = target;
                this.stats = stats;
                this.wpUnit = wpUnit;
                this.charUnit = charUnit;
            }
        }

        /// <summary>
        /// Buff shop entries keyed by Shop table ID, plus the state of one purchase at a time.
        /// isReq marks a request in flight, next is the caller's result callback, and nowIdx is the
        /// shop ID being bought.
        /// </summary>
        public class BuffShopMap : System.Collections.Generic.Dictionary<int, BuffShop> {
            private bool isReq;
            private ActionIsSuccess next;
            private int nowIdx;

            /// <summary>
            /// Creates one BuffShop per Shop table row when the map is built.
            /// </summary>
            public BuffShopMap() {
                foreach (var entry in Core.Utils.Singleton<Table.Manager>.Inst.Reader.Shop) {
                    TBL.Data.CShop shop = entry.Value;
                    this[shop.ID] = new BuffShop(shop);
                }
            }

            /// <summary>
            /// Pays with diamonds. Returns without calling next when a request is already in flight
            /// or the balance is below the price; for example, a price of 50 with 49 diamonds
            /// returns silently. Otherwise it records the request and goes straight to the send
            /// step.
            /// </summary>
            public void BuyGoodsByAsset(int idx, ActionIsSuccess next) {
                if (isReq) {
                    return;
                }
                int price = this[idx].GetPrice();
                Core.BigInt.BigInteger diamond = Global.Data.User.Assets[App.@Enum.ASSET.DIAMOND].Value;
                if (diamond < (Core.BigInt.BigInteger)price) {
                    return;
                }
                this.next = next;
                isReq = true;
                nowIdx = idx;
                // Passing SUCCESS skips the ad outcome branches and sends the server request.
                BuyGoods(App.@Enum.ADS_RESULT.SUCCESS);
            }

            /// <summary>
            /// Shared completion step for ad and diamond purchases. It first closes the connecting
            /// panel if that panel is showing. On an ad FAILED or SKIPPED result it reports failure
            /// through OnRecv and shows the matching panel. For any other result it sends the
            /// purchase request, with OnRecv as the reply handler.
            /// </summary>
            private void BuyGoods(App.@Enum.ADS_RESULT result) {
                if (Global.Manager.UI.Panel.IsActive(App.@Enum.UI_PANEL.CONNECTING_PANEL)) {
                    UnityEngine.GameObject panel = Global.Manager.UI.Panel.LoadPanel(App.@Enum.UI_PANEL.CONNECTING_PANEL);
                    panel.GetComponent<SubBasePanel>().EndPanel();
                }
                if (result == App.@Enum.ADS_RESULT.FAILED) {
                    // "FAILED" is not "success", so OnRecv ends with next(false) and clears isReq
                    // whether IfErrorThrowException throws or returns.
                    OnRecv(result.ToString(), string.Empty, null);
                    Global.Manager.UI.Panel.ShowPanel(App.@Enum.UI_PANEL.AD_FREE_PANEL);
                } else if (result == App.@Enum.ADS_RESULT.SKIPPED) {
                    OnRecv(result.ToString(), string.Empty, null);
                    Global.Manager.UI.Panel.ShowPanel(App.@Enum.UI_PANEL.SHORT_TIME_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_306") });
                } else {
                    App.Net.ShopBuyGoods.Req req = new App.Net.ShopBuyGoods.Req();
                    req.idx = nowIdx;
                    // The stage gold gain is sent as text with everything from the first '.' cut
                    // off, so "1234.56" becomes "1234". A value with no '.' is sent unchanged.
                    req.golds = Global.Manager.Battle.Now.StageGainGolds().ToString().Split('.')[0];
                    Core.Utils.Singleton<App.Net.ApiTrans>.Inst.PushSync(req, OnRecv);
                }
            }

            /// <summary>
            /// Ad-funded purchase. Shows the connecting panel, records the callback and shop ID,
            /// and lets the ad result drive BuyGoods.
            /// </summary>
            public void BuyGoodByAD(int idx, ActionIsSuccess next) {
                Global.Manager.UI.Panel.ShowPanel(App.@Enum.UI_PANEL.CONNECTING_PANEL);
                this.next = next;
                isReq = true;
                nowIdx = idx;
                Global.Platform.Ads.Show(BuyGoods, "rewardedVideo", "iron");
            }

            /// <summary>
            /// Handles the server reply. On success it decodes the ack, stores the shop record,
            /// updates diamonds, rebuilds the shop buffs and applies the side effect for the bought
            /// type. The success path, the failure path and the exception handler each call next
            /// and then clear isReq. Because next runs while isReq is still true, a BuyGoodsByAsset
            /// call made from inside the callback returns immediately.
            /// </summary>
            private void OnRecv(string result, string reply, App.Net.ReqBase req) {
                try {
                    Core.Utils.Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);
                    // IfErrorThrowException sees the raw result first. Any result other than
                    // "success" that gets past it still ends here as a failure.
                    if (result != "success") {
                        next(false);
                        isReq = false;
                        next = null;
                        return;
                    }
                    // ack.shop.Index selects both the user's shop record and the Shop table row
                    // used in the switch below.
                    App.Net.ShopBuyGoods.Ack ack = Core.Utils.NJson.Decode<App.Net.ShopBuyGoods.Ack>(reply);
                    Global.Data.User.Shops[ack.shop.Index] = ack.shop;
                    if (ack.remain != null) {
                        Global.Data.User.Assets[App.@Enum.ASSET.DIAMOND].SetCost(ack.remain.value);
                    }
                    // Buffs are rebuilt before the switch, so the TIME_SCALE_UP case reads
                    // ShopBuff after the rebuild.
                    Global.Data.User.ResetShopBuff();
                    // The bought row's Shop table Type is cast to SHOP_BUFF to choose the side
                    // effect. AUTO_LEVEL_UP and types with no case change nothing further.
                    switch ((App.@Enum.SHOP_BUFF)Core.Utils.Singleton<Table.Manager>.Inst.Reader.Shop[ack.shop.Index].Type) {
                        case App.@Enum.SHOP_BUFF.GOLD_BUY:
                            // The gold balance is set from the amount returned inside the shop
                            // record.
                            Global.Data.User.Assets[App.@Enum.ASSET.GOLD].SetCost(ack.shop.golds.value);
                            break;
                        case App.@Enum.SHOP_BUFF.TIME_SCALE_UP:
                            // Sets the battle time scale from the rebuilt TIME_SCALE_UP buff
                            // value, then refreshes the speed display.
                            Global.Manager.Battle.Now.TimeScale = (float)Global.Data.User.ShopBuff[App.@Enum.SHOP_BUFF.TIME_SCALE_UP];
                            Global.Manager.UI.Panel.UpdateGameSpdBuff();
                            break;
                        case App.@Enum.SHOP_BUFF.CHAR_LVL_UP:
                            Global.Manager.UI.Panel.UpdateGameSpdBuff();
                            break;
                        case App.@Enum.SHOP_BUFF.AUTO_LEVEL_UP:
                            break;
                        case App.@Enum.SHOP_BUFF.REBORN_TICKET:
                            // The reborn ticket balance is updated only when the ack includes a
                            // gain.
                            if (ack.gain != null) {
                                Global.Data.User.Assets[App.@Enum.ASSET.REBORN_TICKET].SetCost(ack.gain.value);
                            }
                            break;
                    }
                    // Logs a Firebase spend event only when the ack reports a remaining balance.
                    // The logged value is the absolute cost, so a cost of -50 is reported as 50.
                    if (ack.remain != null) {
                        Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency, new Firebase.Analytics.Parameter[] {
                            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "ShopBuyGoods"),
                            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, App.@Enum.ASSET.DIAMOND.ToString()),
                            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (double)UnityEngine.Mathf.Abs((float)System.Convert.ToInt64(ack.remain.cost)))
                        });
                    }
                    // Success is reported before isReq is cleared.
                    next(true);
                    isReq = false;
                    next = null;
                } catch (System.Exception) {
                    next(false);
                    isReq = false;
                    next = null;
                }
            }
        }

        /// <summary>
        /// Selects which suffix StatsUnitMap.Get returns: WEAPON gives wpUnit and CHAR gives
        /// charUnit.
        /// </summary>
        public enum STATS_UNIT_TYPE {
            WEAPON,
            CHAR,
        }
    }
}
