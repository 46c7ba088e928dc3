/*
 * Runs one session of a wave-defense game mode: it restores a saved run from user data, builds the
 * player's front-line and standby characters, queues enemy waves from tables, and drives the
 * battle frame by frame from the GetNextTick coroutine. Load must run first, because it allocates
 * the slot arrays, spawn positions, rage state and helper object that the tick and every public
 * action read. Shared state is the pair of slot arrays (character idx per slot), battleUnitList
 * (per-character level and swap cooldown), the run's gold, the queue of prepared level ids and the
 * list of waves still holding living enemies. Enemy deaths pay gold and clear waves, gold buys
 * level-ups, and wave timeouts cost a life and start the next wave early. Progress is written into
 * user data and sent to the server after load and after each cleared wave, and a reward request
 * finishes the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core.Utils;
using TBL;
using App.Unit;
using Table;
using App.Net;
using App.Enum;
using Core.BigInt;
using DG.Tweening;

namespace App.Game
{
    /// <summary>
    /// Game mode for the defense battle; the base GameMode supplies State, the unit controller
    /// list, timers, pause and the stat formula hooks overridden near the end of this class.
    /// </summary>
    public class DefenseBattle : GameMode
    {
        /// <summary>
        /// Per-character record for this mode. charIdx matches a value in frontLines/backLines (or
        /// a summon's Data.Idx), level is the in-mode enhancement level used by the stat overrides
        /// and the gold cost, changeCoolTime blocks further swaps until the tick counts it down to
        /// 0, and summonerIdx links a summon to the character that owns it (0 for regular
        /// characters).
        /// </summary>
        public class BattleUnit
        {
            public int charIdx;
            public GameUnit unit;
            public int level;
            public float changeCoolTime;
            public int summonerIdx;

            // BubbleBonus
            public int dayBonusStat;
            /// <summary>
            /// dayBonusStat picks which stat gets the daily bonus: maxHp checks 1, atk checks 2 and
            /// def checks 3, and 0 gives none. dayBonusValue is the multiplier applied to that stat
            /// when it is above 0, e.g. 1.2 raises the final value by a fifth.
            /// </summary>
            public float dayBonusValue;
        }
        /// <summary>
        /// One enemy wave. tableIdx is the wave number used to index the Mine table (gold, enemy
        /// enhancement, ad rate) and levelId selects the list of monsters. Several waves can be
        /// active at once because a timed-out wave stays in the list while the next one starts.
        /// </summary>
        public class WaveInfo
        {
            /// <summary>
            /// A queued monster: the level-data row it comes from, its spawn time within the wave
            /// and the NPC already created for it in standby.
            /// </summary>
            public class Monster
            {
                public int levelDataIdx;
                /// <summary>
                /// Seconds after the wave starts at which this monster leaves standby; the BATTLE
                /// tick compares it with the elapsed part of Mine_WaveLimitTime.
                /// </summary>
                public float timeline;
                public NPC unit;
            }

            public int tableIdx;
            public int levelId;

            public int numOfUnits;
            /// <summary>
            /// Gold paid for each kill, set in CreateNPCs as the wave's table gold divided by its
            /// unit count, e.g. 1000 gold over 4 units pays 250 per kill.
            /// </summary>
            public BigInteger goldPerUnit;

            /// <summary>
            /// Living NPCs of the wave; OnUnitDead removes each one as it dies and drops the wave
            /// from waveInfoList when this becomes empty.
            /// </summary>
            public List<NPC> units = new List<NPC>();

            public List<Monster> monsters = new List<Monster>(); // temp
        }
        public class CharacterRevivalJob
        {
            public int revivalCountExpected;
            public int revivalTicketCountExpected;
        }
        /// <summary>
        /// Set to true at the end of a successful Load; stays false when Load returns early because
        /// no saved data exists.
        /// </summary>
        private bool isLoaded = false;
        public bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }
        /// <summary>
        /// Rage charge state used by GetRageCount: the last clock reading in ms, the charges held
        /// and the ms accumulated toward the next charge.
        /// </summary>
        private Rage rage;
        /// <summary>
        /// Number of slots in each line, read from the table at construction and used in Load to
        /// size both slot arrays.
        /// </summary>
        int deckNumSlots = (int)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryMembers"].Value;

        // formation change
        int[] frontLines;
        /// <summary>
        /// Each slot array holds a character idx per slot, 0 meaning empty. A front slot index also
        /// selects that unit's X position in initPos; backLines holds the standby characters.
        /// </summary>
        int[] backLines;
        /// <summary>
        /// Seconds counted down in the END (final wave) and FAIL states before the run is closed
        /// and the reward request is sent.
        /// </summary>
        float waitForEndTime = 2;

        /// <summary>
        /// Every character and summon taking part, whichever line it is in; lookups by idx go
        /// through GetBattleUnit and GetBattleUnitSummon.
        /// </summary>
        List<BattleUnit> battleUnitList = new List<BattleUnit>();
        public List<BattleUnit> BattleUnitList { get { return battleUnitList; } }
        public int[] FrontLines { get { return frontLines; } }
        public int[] BackLines { get { return backLines; } }

        /// <summary>
        /// Queue of prepared level ids; the head is the level used by the next StartWave, which
        /// removes it, and CreateWaves tops the queue back up.
        /// </summary>
        List<int> waveLevelIdList = new List<int>();
        /// <summary>
        /// Waves whose enemies are still alive. The last entry is the most recently started wave,
        /// which CharacterRecommended and the gold capsule read.
        /// </summary>
        List<WaveInfo> waveInfoList = new List<WaveInfo>();

        /// <summary>
        /// Four X positions filled in Load from table constants, indexed by front slot number.
        /// </summary>
        private float[] initPos; // left/right PC position fix
        private DEFModeAdsCapsule adsCapsule;
        private DEFModePenguin penguinAnim;
        private TBL.Data.CMineADCapsule adsData;

        /// <summary>
        /// Scaled seconds spent paused; reset to 0 on each unpaused frame. GetRageCount subtracts
        /// it from the clock so that rage charging sees no time pass while paused.
        /// </summary>
        private float pauseTime;
        /// <summary>
        /// Seconds of rage mode still running; while above 0 BeginRageMode refuses to start
        /// another, and CheckRageMode counts it down.
        /// </summary>
        protected float remainRageTime;
        /// <summary>
        /// Set while an ad is being shown so that a second request is ignored; cleared in
        /// GetAdsCapsuleEffect.
        /// </summary>
        private bool isReqAds;

        /// <summary>
        /// Gold of the current run: earned per kill and from the gold capsule, spent on level-ups,
        /// and saved as a decimal string by SetMineData.
        /// </summary>
        private Core.BigInt.BigInteger curUserGold;
        public BigInteger CurUserGold { get { return curUserGold; } }

        /// <summary>
        /// Number of the wave most recently started. Load sets it one below the first wave to play,
        /// and it is incremented right before each StartWave call.
        /// </summary>
        private int curWaveLevel;
        public int CurWaveLevel { get { return curWaveLevel; } }

        /// <summary>
        /// Highest wave number whose enemies were all killed; starts equal to curWaveLevel in Load
        /// and is the value sent in the reward request.
        /// </summary>
        private int clearWaveLevel;

        /// <summary>
        /// Lets the first StartWave skip the automatic member change; cleared after each StartWave.
        /// </summary>
        private bool isFirstWave;
        private bool isAutoMode = true;

        /// <summary>
        /// Scaled seconds spent in READY and BATTLE, resumed from the saved play time and stored
        /// back as a whole number of seconds.
        /// </summary>
        private float accPlayTime;
        public float AccPlayTime { get { return accPlayTime; } }

        /// <summary>
        /// Seconds left in the running wave, reset from Mine_WaveLimitTime in StartWave; spawn
        /// times are measured against it and reaching 0 times the wave out.
        /// </summary>
        private float wavePlayTime;
        public float WavePlayTime { get { return wavePlayTime; } }

        /// <summary>
        /// Countdown in READY; when it passes 0 the tick increments curWaveLevel and starts the
        /// next wave.
        /// </summary>
        private float waitForWaveTime;

        /// <summary>
        /// Revival count copied from user data; ReviveCharacter refuses once it reaches
        /// Mine_MemRevivalCount and reloads it afterwards.
        /// </summary>
        private int curUserNumOfRevivals;
        /// <summary>
        /// Lives of the run, set to 3 in Load and lowered by 1 each time a wave times out. It is
        /// passed to the helpers that scale enemy size and attack and hero dodge.
        /// </summary>
        private int curUserLifePoints;
        public int CurUserLifePoints { get { return curUserLifePoints; } }

        /// <summary>
        /// Character idxs that entered the front line through a swap; no duplicates are stored, and
        /// IsUseInBattleSkillNow reports membership.
        /// </summary>
        private List<int> useEnterSkillList = new List<int>();

        public DEFModeAdsCapsule AdsCapsule
        {
            get { return adsCapsule; }
        }

        /// <summary>
        /// When false, both LevelUpCharacterAutomatically and ChangeMembersAutomatically return
        /// immediately, leaving level-ups and swaps to the player.
        /// </summary>
        public bool IsAutoMode
        {
            get { return isAutoMode; }
            set
            {
                isAutoMode = value;
            }
        }

        /// <summary>
        /// Growth rate used for player characters in maxHp, atk and def instead of each unit's own
        /// table rate.
        /// </summary>
        private float mineCharStatUpRatio = (float)Table.Manager.Inst.Reader.CONST["Mine_CharEnhStatRatio"].Value;
        /// <summary>
        /// NPC level from which HIT and DOD start to grow; both HIT and DOD compare against this
        /// same value.
        /// </summary>
        private float mineMonsterHITIncreaseLv = (float)Table.Manager.Inst.Reader.CONST["Mine_Mon_Hit_Inc_Start_Lv"].Value;

        /// <summary>
        /// Registers the mode type with the base class; all real setup happens later in Load.
        /// </summary>
        public DefenseBattle() : base(GAME_MODE.DEFENSE)
        {
            isLoaded = false;
        }
        /// <summary>
        /// Builds the whole session from saved user data. The order matters: slot arrays and spawn
        /// positions must exist before the characters are created, the wave level must be settled
        /// before the save snapshot and the first CreateWaves, and the state ends in READY so the
        /// tick starts the first wave after its countdown.
        /// </summary>
        public void Load()
        {
            DefenseBattleUtil.InitLevelUpCostReferences();

            // get mine info
            MineData mineInfo = Global.Data.User.DefenseBattleInfo;

            // Without saved mode data the scene falls back to the stage screen and the session
            // stays unloaded.
            if (mineInfo == null)
            {
                Global.Manager.UI.Panel.LoadStageScene(false);
                return;
            }
            // Allocated before InitPlayerDeck copies the saved members into them.
            frontLines = new int[deckNumSlots];
            backLines = new int[deckNumSlots];

            // Kept IDLE during setup; it becomes READY only after everything below is in place.
            this.State = STAGE_STATE.IDLE;

            bg.Load(30);
            OnLoad(0);

            // Rage charging starts from the current clock, with the initial number of charges
            // taken from the table.
            rage = new Rage();
            rage.last = Global.Utils.MSecs();
            rage.count = (int)Table.Manager.Inst.Reader.CONST["Mine_Rage_Init"].Value;

            // The four front-slot X positions; CreatePC, EndWave, ChangeCharacter and
            // ReviveCharacter read them by slot index.
            float pcPosLeft = (float)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryPos_1"].Value;
            float pcPosLmid = (float)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryPos_2"].Value;
            float pcPosRmid = (float)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryPos_3"].Value;
            float pcPosRight = (float)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryPos_4"].Value;
            initPos = new float[] { pcPosLeft, pcPosLmid, pcPosRmid, pcPosRight };

            // InitPlayerDeck fills the slot arrays that InitPlayerCharacters then walks; both
            // depend on initPos already being set.
            InitPlayerDeck();
            InitPlayerCharacters();
            useEnterSkillList.Clear();

            // stage info
            curUserLifePoints = 3;
            // Lives start at 3 for every load, while the revival count comes from user data.
            curUserNumOfRevivals = Global.Data.User.DefenseBattleRevivalCount;

            accPlayTime = mineInfo.playTime;
            pauseTime = 0;

            // Picks the larger of the start wave from DefenseBattleUtil and the saved wave, both
            // stored one below the first wave to play. Example: start wave 5 gives 4; a saved idx
            // of 8 gives 7, which is higher, so the run resumes with the saved gold and the first
            // StartWave plays wave 8. A saved idx of 3 gives 2, so the run uses 4 and the
            // accumulated gold of waves up to 4.
            int startWaveIdx = DefenseBattleUtil.GetStartWaveIdx() - 1;

            // check which is the higher stage between client and server, take the higher one
            int infoWaveIdx = mineInfo.idx - 1;
            if ((mineInfo.idx > 1) && (infoWaveIdx > startWaveIdx))
            {
                curWaveLevel = infoWaveIdx;
                // An empty or missing saved gold string counts as 0.
                curUserGold = (string.IsNullOrEmpty(mineInfo.gold)) ? 0 : new BigInteger(mineInfo.gold);
            }
            else
            {
                curWaveLevel = startWaveIdx;
                // When the run starts past the first wave, the gold those skipped waves would have
                // paid is granted up front.
                if (curWaveLevel > 0)
                {
                    curUserGold = DefenseBattleUtil.GetTotalWaveGolds(curWaveLevel);
                }
                else
                {
                    curUserGold = 0;
                }
            }

            // Nothing has been cleared yet in this session, so the cleared wave starts at the
            // resume point.
            clearWaveLevel = curWaveLevel;
            // Emptied before CreateWaves refills the queue for this session.
            waveLevelIdList.Clear();
            waveInfoList.Clear();

            // SetMineData must come first: ReqMineWaveSave sends whatever is in
            // Global.Data.User.DefenseBattleInfo.
            SetMineData();
            ReqMineWaveSave();

            Global.Manager.UI.Panel.StartPanel("DefenseBattle");

            // The camera position and size are captured before being overridden; the intro
            // animation is started with PlayStartAnimation as its finishing callback.
            Vector3 oriPos = Camera.main.gameObject.transform.position;
            float oriSize = Camera.main.orthographicSize;

            Global.Manager.Battle.Now.Bg.PlayCameraInitAnimationDefeneseBattle(0.5f, 1.2f, new Action(PlayStartAnimation));
            Camera.main.gameObject.transform.position = new Vector3(-6, oriPos.y, oriPos.z);
            Camera.main.orthographicSize = oriSize * 0.8f;

            // MinX/MaxX span the visible width plus 3 units on each side. Example: original size 5
            // becomes 4, height 8, aspect 16:9 gives width about 14.2, so with the camera at x -6
            // the range is about -16.1 to 4.1.
            var mainCamera = Camera.main;
            float height = 2f * mainCamera.orthographicSize;
            float width = height * mainCamera.aspect;
            MinX = mainCamera.transform.position.x - width / 2 - 3;
            MaxX = mainCamera.transform.position.x + width / 2 + 3;

            isLoaded = true;
            isFirstWave = true;

            // Delay before the first wave, counted down by the READY branch of the tick.
            waitForWaveTime = 3.6f * timeScale;

            this.State = STAGE_STATE.READY;

            // Prepares level ids for the waves after curWaveLevel, which is why the preview below
            // labels entry i as wave curWaveLevel + i + 1.
            CreateWaves(curWaveLevel + 1);

            // The panel is optional; every UI update in this class is skipped when it is not
            // enabled.
            GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
            if (null != go)
            {
                DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();

                panel.SetWaveInfo(0, 0);

                List<WaveInfo> waveInfosPreview = new List<WaveInfo>();
                // Shows up to Mine_NextWavesPrepared upcoming waves, limited by how many ids were
                // actually prepared.
                for (int i = 0; i < (int)Table.Manager.Inst.Reader.CONST["Mine_NextWavesPrepared"].Value; i++)
                {
                    if (waveLevelIdList.Count > i)
                    {
                        WaveInfo info = new WaveInfo();
                        info.tableIdx = curWaveLevel + (i + 1);
                        info.levelId = waveLevelIdList[i];

                        waveInfosPreview.Add(info);
                    }
                }
                panel.ShowWaveInfos(waveInfosPreview, true);

                panel.SetGoldInfo(curUserGold, battleUnitList);
            }
        }
        /// <summary>
        /// Callback of the camera intro; plays the panel's start animation if the panel is enabled.
        /// </summary>
        private void PlayStartAnimation()
        {
            GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
            if (null != go)
            {
                DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();

                panel.PlayStartAnimation();
            }
        }
        /// <summary>
        /// Copies the saved front and back members into idx arrays, storing 0 for null members. The
        /// counter advances for every element, so slot positions match the saved arrays.
        /// </summary>
        private void InitPlayerDeck()
        {
            MineMember[] lineFront = Global.Data.User.DefenseBattleFrontLines;
            int count = 0;
            lineFront.ForEach(i => { frontLines[count] = i != null ? i.idx : 0; count++; });

            MineMember[] lineBack = Global.Data.User.DefenseBattleBackLines;
            count = 0;
            lineBack.ForEach(i => { backLines[count] = i != null ? i.idx : 0; count++; });
        }
        /// <summary>
        /// Clears battleUnitList so a reload does not duplicate entries, creates the front
        /// characters and then the standby ones, and finally (re)creates the helper object.
        /// </summary>
        private void InitPlayerCharacters()
        {
            battleUnitList.Clear();
            for (int slot = 0; slot < frontLines.Length; slot++)
            {
                CreatePC(slot, frontLines[slot]);
            }
            for (int slot = 0; slot < backLines.Length; slot++)
            {
                CreatePC(slot, backLines[slot], true);
            }

            CreateHelper();
        }
        /// <summary>
        /// Creates one character for a slot. idx 0 marks an empty slot and is skipped. The unit
        /// comes from the pool and its level from the saved run, then it is registered in
        /// battleUnitList and with the controller.
        /// </summary>
        private void CreatePC(int slot, int idx, bool is_standby = false)
        {
            if (idx <= 0) // 0 is default value
            {
                return;
            }

            // Looks up the owned character by idx, so idx must exist in the inventory.
            App.Net.Character character = Global.Data.User.CharacterInven[idx];
            PC unit = Global.Pool.AllocPC(idx);
            Data.PC data = new Data.PC(character)
            {
                IsStandBy = is_standby,
            };

            BattleUnit battleUnit = new BattleUnit()
            {
                charIdx = idx,
                unit = unit,
                level = 1,
                summonerIdx = 0,

                dayBonusStat = 0,
                dayBonusValue = 0,
            };

            // A saved idx of 0 or less means no wave was saved, so every character starts at the
            // table's initial enhancement level.
            MineData mineInfo = Global.Data.User.DefenseBattleInfo;
            if (mineInfo.idx <= 0)
            {
                battleUnit.level = (int)(Table.Manager.Inst.Reader.CONST["Mine_CharEnh_Init"].Value);
            }
            else
            {
                // Standby characters take their level from holdList and front ones from playList;
                // with no matching entry the level stays at 1.
                if (is_standby == true)
                {
                    for (int i = 0; i < mineInfo.holdList.Count; i++)
                    {
                        if (mineInfo.holdList[i].idx == idx)
                        {
                            battleUnit.level = mineInfo.holdList[i].Level;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < mineInfo.playList.Count; i++)
                    {
                        if (mineInfo.playList[i].idx == idx)
                        {
                            battleUnit.level = mineInfo.playList[i].Level;
                            break;
                        }
                    }
                }
            }

            // bonus stat apply for today bonus feature
            List<float> statInfo = DefenseBattleUtil.GetTodayBonusCharStatInfo(idx);
            // The helper must return both a stat code and a multiplier; with fewer values the
            // character gets no daily bonus.
            if (statInfo.Count > 1)
            {
                battleUnit.dayBonusStat = (int)statInfo[0];
                battleUnit.dayBonusValue = statInfo[1];
            }

            // Added before unit.Init so that maxHp, atk and def, which find a player unit's level
            // by scanning battleUnitList, can find it from this point on.
            battleUnitList.Add(battleUnit);

            unit.Init(data, this);

            // Standby units are parked far off-screen at x -300; front units stand at the X of
            // their slot.
            if (is_standby)
            {
                unit.Viewer.transform.position = new Vector3(-300,
                     unit.Viewer.transform.position.y,
                     unit.Viewer.transform.position.z);
            }
            else
            {

                unit.Viewer.transform.position = new Vector3(initPos[slot],
                    unit.Viewer.transform.position.y,
                    unit.Viewer.transform.position.z);
            }
            // Registering with the controller makes the unit visible to GetUnitList and GetPC.
            this.ctrlList.AddUnit(unit);
        }
        /// <summary>
        /// Replaces the helper object: any previous one is destroyed, the prefab is loaded at a
        /// fixed position, and it is initialised with ShowAdsCapsule as its callback.
        /// CreateAdsCapsule later drives its pop animation.
        /// </summary>
        private void CreateHelper()
        {
            if (null != penguinAnim)
            {
                UnityEngine.Object.DestroyObject(penguinAnim.gameObject);
                penguinAnim = null;
            }

            GameObject mineObj = Global.Manager.Resource.LoadResource("PC/mine", true);
            if (null != mineObj)
            {
                mineObj.transform.position = new Vector3(-11f, -0.88f, -0.1f);
                mineObj.transform.localScale = Vector3.one;

                penguinAnim = mineObj.GetComponent<DEFModePenguin>();
                penguinAnim.Init(ShowAdsCapsule);
            }
        }
        /// <summary>
        /// Starts wave curWaveLevel, so the caller must increment curWaveLevel first. The queue is
        /// topped up, its head becomes a new WaveInfo appended to waveInfoList (older waves stay
        /// until their units die), player units are reset, the wave's monsters are created in
        /// standby, the wave timer restarts and the state becomes BATTLE.
        /// </summary>
        private void StartWave()
        {
            // Here the queue head already stands for curWaveLevel, so topping up from this level
            // keeps queue entry i matched to wave curWaveLevel + i.
            CreateWaves(curWaveLevel);

            // If no level id could be prepared, nothing below runs and the state is left as it
            // was.
            if (waveLevelIdList.Count > 0)
            {
                WaveInfo waveLeft = new WaveInfo()
                {
                    tableIdx = curWaveLevel,
                    levelId = waveLevelIdList[0],
                };
                waveInfoList.Add(waveLeft);

                // Built before the head is removed, so the first preview entry is the wave now
                // starting.
                List<WaveInfo> waveInfosPreview = new List<WaveInfo>();
                for (int i = 0; i < (int)Table.Manager.Inst.Reader.CONST["Mine_NextWavesPrepared"].Value; i++)
                {
                    if (waveLevelIdList.Count > i)
                    {
                        WaveInfo info = new WaveInfo();
                        info.tableIdx = curWaveLevel + i;
                        info.levelId = waveLevelIdList[i];

                        waveInfosPreview.Add(info);
                    }
                }
                // The head is consumed only after both the new wave and the preview have read it.
                waveLevelIdList.RemoveAt(0);

                // Player characters and summons are both reset for the new stage; the PC reset
                // looks the unit up by idx in the controller list.
                UnitList unitList = GetUnitList(UNIT_GROUP.PLAYER);
                for (int i = 0; i < unitList.Count; i++)
                {
                    GameUnit summon = unitList[i];

                    PC unit = null;
                    unit = (PC)this.ctrlList.GetPC(summon.Data.Idx);
                    if (null != unit)
                    {
                        unit.ResetClearStage();
                    }

                    if (summon.IsSummon == true)
                    {
                        Summon summonedUnit = null;
                        summonedUnit = summon as Summon;
                        if (null != summonedUnit)
                        {
                            summonedUnit.ResetClearStage();
                        }
                    }
                }
                // PrepareNPCs must run first because CreateNPCs walks the monster queue it builds.
                PrepareNPCs(waveLeft);
                CreateNPCs(waveLeft);

                // Full wave duration; the BATTLE branch counts it down and spawns monsters against
                // it.
                wavePlayTime = Table.Manager.Inst.Reader.CONST["Mine_WaveLimitTime"].Value;

                // Members are swapped automatically from the second wave on, using the new wave's
                // recommendations since it is now last in waveInfoList.
                if (isFirstWave == false)
                {
                    ChangeMembersAutomatically();
                }

                isFirstWave = false;

                // The READY branch of the tick reaches this with the state still READY; a timeout
                // through EndWave arrives already in BATTLE.
                if (this.State != STAGE_STATE.BATTLE)
                {
                    this.State = STAGE_STATE.BATTLE;
                }

                GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
                if (null != go)
                {
                    DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                    panel.SetWaveInfo(curWaveLevel, waveLeft.levelId);
                    panel.ShowWaveInfos(waveInfosPreview, false);
                    panel.StopStartAnimation();
                }

                // May trigger the ad capsule, using this wave's ad rate.
                CreateAdsCapsule(waveLeft.tableIdx);
            }
        }
        /// <summary>
        /// Tops the queue up to Mine_NextWavesPrepared ids, reading Mine rows from cur_wave_level
        /// onward, without going past Mine_MaxWave. Example: 3 prepared, max 50, cur 49: 49 + 3
        /// exceeds 50, so the count becomes 50 - 49 + 1 = 2 and rows 49 and 50 are read.
        /// </summary>
        private void CreateWaves(int cur_wave_level)
        {
            int loadCnt = (int)Table.Manager.Inst.Reader.CONST["Mine_NextWavesPrepared"].Value;
            if (cur_wave_level + loadCnt > (int)Table.Manager.Inst.Reader.CONST["Mine_MaxWave"].Value)
            {
                loadCnt = (int)Table.Manager.Inst.Reader.CONST["Mine_MaxWave"].Value - cur_wave_level + 1;
            }

            // Enough ids are already queued, so nothing is read.
            if (waveLevelIdList.Count >= loadCnt)
            {
                // a wave is already loaded
                return;
            }

            // Entries already in the queue are kept; the loop resumes at the next position so
            // queue index i stays tied to row bias + i.
            int bias = cur_wave_level;
            for (int i = waveLevelIdList.Count; i < loadCnt; i++)
            {
                TBL.Data.CMine mine = Table.Manager.Inst.Reader.Mine[bias + i];
                // Random-level rows draw an id from the helper and fall back to the row's own
                // LevelID when it returns 0 or less.
                if (mine.IsRandomLevel == 1)
                {
                    int randomLevelId = DefenseBattleUtil.GetRandomLevelId(mine.LevelID);
                    if (randomLevelId > 0)
                    {
                        waveLevelIdList.Add(randomLevelId);
                    }
                    else
                    {
                        waveLevelIdList.Add(mine.LevelID);
                    }
                }
                else
                {
                    waveLevelIdList.Add(mine.LevelID);
                }
            }
        }
        /// <summary>
        /// Fills the wave's monster queue from the level data of its levelId, ordered by spawn
        /// time. The BATTLE branch relies on this order when it removes the head of the queue after
        /// a spawn.
        /// </summary>
        private void PrepareNPCs(WaveInfo w)
        {
            w.monsters.Clear();
            TBL.Data.CMine mine = Table.Manager.Inst.Reader.Mine[w.levelId];
            List<TBL.Data.CMineLevelData> monsterList = Table.Manager.Inst.GenData.MineLevelData[w.levelId];
            // Sorts ascending by Timeline only; rows with equal Timeline compare as 0, so their
            // relative order is not fixed by List.Sort.
            monsterList.Sort((xData, yData) =>
            {
                int order = 0;

                order = xData.Timeline.CompareTo(yData.Timeline);
                if (order != 0) { return order; }

                return order;
            });

            // Each queued entry keeps just the level-data idx and spawn time; CreateNPCs attaches
            // the unit afterwards.
            for (int i = 0; i < monsterList.Count; i++)
            {
                WaveInfo.Monster m = new WaveInfo.Monster()
                {
                    levelDataIdx = monsterList[i].Idx,
                    timeline = monsterList[i].Timeline,
                };
                w.monsters.Add(m);
            }
        }
        /// <summary>
        /// Creates every queued monster as a standby NPC parked off-screen at x 300, then sets the
        /// wave's unit count and gold per kill. Units are pooled by monster id and registered with
        /// the controller, and each queued monster keeps a reference to its NPC for SpawnNPC.
        /// </summary>
        private void CreateNPCs(WaveInfo w)
        {
            TBL.Data.CMine mine = Table.Manager.Inst.Reader.Mine[w.tableIdx];
            // Enemy level is the wave number plus the row's enhancement, e.g. wave 12 with
            // MobEnhance 3 gives level 15; this value sets monLv from the base class.
            monLv = this.curWaveLevel + mine.MobEnhance;
            for (int i = 0; i < w.monsters.Count; i++)
            {
                WaveInfo.Monster m = w.monsters[i];
                TBL.Data.CMineLevelData monsterInfo = Table.Manager.Inst.Reader.MineLevelData[m.levelDataIdx];

                Data.NPC data = new Data.NPC(monsterInfo.MonsterID, monLv, UNIT_GROUP.ENEMY);
                NPC unit = Global.Pool.NPC.GetObject(data.Idx);
                unit.Init(data, this);
                unit.Data.IsStandBy = true;

                // A spawn row supplies Y and Z when present; otherwise air units wait at height
                // 1.5 and ground units at -1.74. X is 300 in every case, keeping them out of view
                // until SpawnNPC.
                if (Table.Manager.Inst.Reader.Spwan.ContainsKey(monsterInfo.PosID))
                {
                    TBL.Data.CSpwan spawnPos = Table.Manager.Inst.Reader.Spwan[monsterInfo.PosID];
                    unit.Viewer.transform.localPosition = new Vector3(300,
                        spawnPos.PosY,
                        spawnPos.PosZ);
                }
                else if (unit.Data.Desc.AirGround == UNIT_TYPE_AIRGROUND.AIR)
                {
                    unit.Viewer.transform.localPosition = new Vector3(300, 1.5f, 0f);
                }
                else
                {
                    unit.Viewer.transform.localPosition = new Vector3(300, -1.74f, 0f);
                }
                // Enemy scale follows the lives left; EndWave rescales living enemies when a life
                // is lost.
                unit.Viewer.transform.localScale = DefenseBattleUtil.GetMonsterSizeByLife(curUserLifePoints);
                this.ctrlList.AddUnit(unit);

                m.unit = unit;
                w.units.Add(unit);
            }
            // Recorded after creation so the gold split below uses the number of units actually
            // made.
            w.numOfUnits = w.units.Count;

            // Divides the wave's table gold across its units; OnUnitDead pays one share per kill.
            BigInteger waveGold = new BigInteger(mine.GetGold);
            w.goldPerUnit = waveGold / w.numOfUnits;
        }
        /// <summary>
        /// Brings a queued monster into play: clears standby, moves it to its spawn row position or
        /// to x 11 (air) / x 10 (ground), and applies each buff set listed on its level-data row.
        /// </summary>
        private void SpawnNPC(WaveInfo.Monster monster)
        {
            TBL.Data.CMineLevelData monsterInfo = Table.Manager.Inst.Reader.MineLevelData[monster.levelDataIdx];

            // Units on standby are skipped by EndWave's player walk and by the enemy capsule buff;
            // clearing the flag makes this monster a normal participant.
            monster.unit.Data.IsStandBy = false;

            if (Table.Manager.Inst.Reader.Spwan.ContainsKey(monsterInfo.PosID))
            {
                TBL.Data.CSpwan spawnPos = Table.Manager.Inst.Reader.Spwan[monsterInfo.PosID];
                monster.unit.Viewer.transform.localPosition = new Vector3(spawnPos.PosX,
                    spawnPos.PosY,
                    spawnPos.PosZ);
            }
            else if (monster.unit.Data.Desc.AirGround == UNIT_TYPE_AIRGROUND.AIR)
            {
                monster.unit.Viewer.transform.localPosition =
                    new Vector3(11f, 1.5f, 0f);
            }
            else
            {
                monster.unit.Viewer.transform.localPosition =
                    new Vector3(10f, -1.74f, 0f);
            }

            // monsterInfo has multiple buff info (look up buff table)
            for (int i = 0; i < monsterInfo.MobBuffLength; i++)
            {
                // Buff set ids missing from the Buff table are ignored, as are entries whose
                // ByteBuffer is null.
                int buffSetId = monsterInfo.MobBuff(i);
                if (Table.Manager.Inst.GenData.Buff.ContainsKey(buffSetId) == true)
                {
                    var buffInfos = Table.Manager.Inst.GenData.Buff[buffSetId];
                    buffInfos.ForEach(item =>
                    {
                        if (item.ByteBuffer != null)
                            monster.unit.ApplyNoneSkillBuff(item);
                    });
                }
            }
        }

        /// <summary>
        /// Ends a wave on one of two paths. In END (enemies cleared) it saves progress, switches to
        /// READY with a fresh countdown and walks every active player unit back to its front-slot
        /// X. In BATTLE (wave timed out) it costs a life, rescales the enemies and starts the next
        /// wave at once.
        /// </summary>
        private void EndWave()
        {
            switch (State)
            {
                case STAGE_STATE.END:
                    SetMineData();
                    ReqMineWaveSave();

                    // Countdown in real seconds scaled by TimeScale, e.g. 3 s at TimeScale 1.5
                    // gives 2; a table value of 0 or less falls back to 1 / TimeScale.
                    waitForWaveTime = Table.Manager.Inst.Reader.CONST["Mine_WaveClearInitTime"].Value / TimeScale;
                    if (waitForWaveTime <= 0)
                    {
                        waitForWaveTime = 1f / TimeScale;
                    }
                    this.State = STAGE_STATE.READY;

                    // Every player unit gets its run animation and battle reset, but only those
                    // not on standby are walked back.
                    UnitList pcUnitList = GetUnitList(UNIT_GROUP.PLAYER);
                    for (int i = 0; i < pcUnitList.Count; i++)
                    {
                        GameUnit unit = pcUnitList[i];

                        // have to start after other setting
                        unit.SetAni(UNIT_ANI.RUN);

                        PC pcUnit = null;
                        pcUnit = (PC)this.ctrlList.GetPC(unit.Data.Idx);
                        if (null != pcUnit)
                        {
                            pcUnit.ResetBattle();
                        }

                        if (unit.IsSummon == true)
                        {
                            Summon summonedUnit = null;
                            summonedUnit = unit as Summon;
                            if (null != summonedUnit)
                            {
                                summonedUnit.ResetBattle();
                            }
                        }

                        // A summon walks to its summoner's slot and is skipped when the summoner
                        // is on standby.
                        if (unit.Data.IsStandBy == false)
                        {
                            int idx = unit.Data.Idx;
                            if (unit.IsSummon == true)
                            {
                                Summon summonUnit = unit as Summon;
                                if (null != summonUnit)
                                {
                                    Data.NPC summonData = (Data.NPC)summonUnit.Data;
                                    if (null != summonData)
                                    {
                                        if (summonData.Parent.Data.IsStandBy == true)
                                        {
                                            continue;
                                        }

                                        idx = summonData.Parent.Data.Idx;
                                    }
                                }
                            }

                            // A unit not found in the front line gets slot 0, because
                            // GetSlotNumInFrontLines falls back to 0.
                            int slotNumInFrontLines = GetSlotNumInFrontLines(idx);
                            float moveTargetPosX = initPos[slotNumInFrontLines];
                            // Summons stand half a unit to the left of their summoner's slot.
                            if (unit.IsSummon == true)
                            {
                                // offset
                                moveTargetPosX = moveTargetPosX - 0.5f;
                            }

                            // The unit first faces its direction of travel, then turns right when
                            // the move completes.
                            if (unit.Viewer.transform.position.x > moveTargetPosX)
                            {
                                unit.LookAt(new Vector3(-100f, 0f, 0f)); // PC move to left side
                            }
                            else
                            {
                                unit.LookAt(new Vector3(100f, 0f, 0f)); // PC move to right side
                            }

                            // Move time leaves a second to spare when the countdown is over 2 s: 3
                            // s gives a 2 s walk, while 1.5 s gives a walk of the full 1.5 s.
                            var waitingTime = waitForWaveTime > 2
                                ? waitForWaveTime - 1
                                : waitForWaveTime;

                            unit.Viewer.transform.DOMoveX(moveTargetPosX, waitingTime)
                                .OnComplete(() => unit.LookAt(new Vector3(100f, 0f, 0f)));
                        }
                    }
                    break;
                // Timeout path, reached from the BATTLE branch of the tick after the remaining
                // monsters were spawned.
                case STAGE_STATE.BATTLE:
                    curUserLifePoints--;

                    UnitList unitList = GetUnitList(UNIT_GROUP.ENEMY);
                    for (int i = 0; i < unitList.Count; i++)
                    {
                        unitList[i].Viewer.transform.localScale = DefenseBattleUtil.GetMonsterSizeByLife(curUserLifePoints);
                    }

                    // The timed-out wave stays in waveInfoList while the next one starts, so both
                    // waves' enemies are fought together.
                    curWaveLevel++;
                    StartWave();
                    break;
            }
        }

        /// <summary>
        /// Returns the first front slot holding idx, or 0 when idx is not found, which is
        /// indistinguishable from slot 0.
        /// </summary>
        private int GetSlotNumInFrontLines(int idx)
        {
            for (int i = 0; i < frontLines.Length; i++)
            {
                if (frontLines[i] == idx)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Main loop coroutine. After about one scaled second it runs every frame: while paused it
        /// only tracks paused time; otherwise it cools down swap timers and handles the current
        /// state. READY waits for the next wave, BATTLE spawns monsters and times the wave, and END
        /// or FAIL close the run.
        /// </summary>
        protected override IEnumerator GetNextTick()
        {
            // Initial delay of one second scaled by timeScale before the loop begins.
            float waitForTick = 1;
            while (waitForTick > 0)
            {
                waitForTick -= this.DeltaTime * timeScale;
                yield return null;
            }
            float waitForTime = 0;

            // The yield at the top of each pass makes every iteration one frame.
            while (true)
            {
                yield return null;

                // While paused the helper's animation is frozen and pauseTime grows so rage
                // charging sees a stopped clock.
                if (bPause == true)
                {
                    pauseTime += (this.DeltaTime * this.TimeScale);
                    penguinAnim.PauseAnimation();
                }
                else
                {
                    pauseTime = 0;
                    penguinAnim.ResumeAnimation();

                    // Cooldowns are clamped at 0, which is the value GetProperUnitIdxFromBackLine
                    // and OnBattleEnd check for.
                    if (this.State != STAGE_STATE.FAIL) // processing time out of end battle
                    {
                        for (int i = 0; i < battleUnitList.Count; i++)
                        {
                            if (battleUnitList[i].changeCoolTime > 0)
                            {
                                battleUnitList[i].changeCoolTime -= (this.DeltaTime * this.TimeScale);
                                if (battleUnitList[i].changeCoolTime <= 0)
                                {
                                    battleUnitList[i].changeCoolTime = 0;
                                }
                            }
                        }
                    }

                    // waitForTime is shared by READY and BATTLE and triggers an automatic level-up
                    // attempt every 0.2 scaled seconds, e.g. about every 13 frames at 60 fps and
                    // TimeScale 1.
                    switch (this.State)
                    {
                        // Between waves: play time keeps counting, auto level-up keeps running and
                        // the base end flag is cleared; when the countdown crosses 0 the wave
                        // number advances and StartWave runs.
                        case STAGE_STATE.READY:
                            accPlayTime += this.DeltaTime * this.TimeScale;
                            waitForTime += this.DeltaTime * this.TimeScale;
                            if (waitForTime > 0.2f)
                            {
                                waitForTime = 0;
                                LevelUpCharacterAutomatically();
                            }

                            bEnd = false;

                            if (waitForWaveTime > 0)
                            {
                                waitForWaveTime -= this.DeltaTime * this.TimeScale;

                                if (waitForWaveTime <= 0)
                                {
                                    curWaveLevel++;
                                    StartWave();
                                }
                            }
                            break;
                        // During a wave the timer runs down; monsters leave standby as their spawn
                        // time arrives, and the base Works step and the rage countdown run each
                        // frame.
                        case STAGE_STATE.BATTLE:
                            accPlayTime += this.DeltaTime * this.TimeScale;
                            waitForTime += this.DeltaTime * this.TimeScale;
                            if (waitForTime > 0.2f)
                            {
                                waitForTime = 0;
                                LevelUpCharacterAutomatically();
                            }

                            // On timeout every still-queued monster of every active wave is
                            // spawned at once and the queues are emptied before EndWave takes the
                            // timeout path.
                            if (wavePlayTime > 0)
                            {
                                wavePlayTime -= this.DeltaTime * this.TimeScale;
                                if (wavePlayTime <= 0)
                                {
                                    for (int i = 0; i < waveInfoList.Count; i++)
                                    {
                                        waveInfoList[i].monsters.ForEach(item => { SpawnNPC(item); });
                                        waveInfoList[i].monsters.Clear();
                                    }

                                    EndWave();
                                }

                                // A monster spawns once the elapsed wave time reaches its
                                // timeline: with a 60 s limit and timeline 10, the trigger is 50,
                                // reached 10 s into the wave. Queues are sorted ascending, so when
                                // any entry is due the head is due, and RemoveAt(0) drops the one
                                // spawned. At most one monster per wave spawns per frame because
                                // of the break.
                                for (int i = 0; i < waveInfoList.Count; i++)
                                {
                                    WaveInfo w = waveInfoList[i];
                                    for (int j = 0; j < w.monsters.Count; j++)
                                    {
                                        WaveInfo.Monster m = w.monsters[j];
                                        float triggerTime = Table.Manager.Inst.Reader.CONST["Mine_WaveLimitTime"].Value - m.timeline;
                                        if (wavePlayTime <= triggerTime)
                                        {
                                            SpawnNPC(m);
                                            w.monsters.RemoveAt(0);
                                            break;
                                        }
                                    }
                                }
                            }

                            // Works and CheckRageMode are only reached in the BATTLE state.
                            Works();

                            CheckRageMode();
                            break;
                        // A won wave: at the final wave the active heroes dance and, after
                        // waitForEndTime, the run closes; otherwise EndWave takes the cleared
                        // path.
                        case STAGE_STATE.END:
                            {
                                int max = (int)Table.Manager.Inst.Reader.CONST["Mine_MaxWave"].Value;
                                if (curWaveLevel >= max)
                                {
                                    UnitList pcUnitList = GetUnitList(UNIT_GROUP.PLAYER);
                                    for (int i = 0; i < pcUnitList.Count; i++)
                                    {
                                        GameUnit unit = pcUnitList[i];

                                        // Summons and standby units do not dance.
                                        if ((unit.IsSummon == true) || (unit.Data.IsStandBy == true))
                                        {
                                            continue;
                                        }

                                        unit.SetAni(UNIT_ANI.DANCE);
                                    }
                                    waitForEndTime -= this.DeltaTime * this.TimeScale;
                                    if (waitForEndTime < 0)
                                    {
                                        // Moving to WAIT stops further state handling here and
                                        // blocks the public actions that check for WAIT.
                                        this.State = STAGE_STATE.WAIT;

                                        waitForTime = 5;
                                        PauseBattle(true); // pause when end
                                        SetMineData();

                                        // The panel timer coroutine is removed before the reward
                                        // request is sent; the request then opens the result
                                        // panel.
                                        Global.Manager.UI.Panel.CoroutineManager.Del("DefenseBattleMainPanel_Timer");
                                        ReqMineReward(); // DefenseBattle_Reward_Req_UI
                                    }
                                }
                                else
                                {
                                    EndWave();
                                }
                            }
                            break;
                        // A lost run closes the same way as the final wave, after the same end
                        // delay but without the dance.
                        case STAGE_STATE.FAIL:
                            {
                                waitForEndTime -= this.DeltaTime * this.TimeScale;
                                if (waitForEndTime < 0)
                                {
                                    this.State = STAGE_STATE.WAIT;

                                    waitForTime = 5;
                                    PauseBattle(true); // pause when end
                                    SetMineData();

                                    Global.Manager.UI.Panel.CoroutineManager.Del("DefenseBattleMainPanel_Timer");
                                    ReqMineReward(); // DefenseBattle_Reward_Req_UI
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles deaths. A dead player unit is passed to the base handler and marked on the
        /// panel. A dead enemy pays its wave's gold share; when that wave has no units left it is
        /// dropped and clearWaveLevel rises to its number. Example: cleared 7, wave 9 emptied gives
        /// 9; an older wave 8 emptied afterwards leaves 9.
        /// </summary>
        protected override void OnUnitDead(GameUnit unit)
        {
            if (unit.Data.Group == UNIT_GROUP.PLAYER)
            {
                OnPcDead(unit.Data.Idx);

                GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
                if (null != go)
                {
                    DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                    panel.SetDeadPC(unit.Data.Idx);
                }
            }
            else // NPC
            {
                // Only NPCs contained in a tracked wave pay gold; the search stops at the first
                // wave holding the unit.
                NPC npcUnit = unit as NPC;
                if (null != npcUnit)
                {
                    for (int i = 0; i < waveInfoList.Count; i++)
                    {
                        WaveInfo wave = waveInfoList[i];
                        if (wave.units.Contains(npcUnit))
                        {
                            wave.units.Remove(npcUnit);

                            this.curUserGold += wave.goldPerUnit;

                            GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
                            if (null != go)
                            {
                                DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                                panel.SetGoldInfo(curUserGold, battleUnitList);
                            }

                            if (wave.units.Count <= 0)
                            {
                                waveInfoList.Remove(wave);

                                // clearWaveLevel only increases, because several waves can clear
                                // out of order.
                                int newIdx = wave.tableIdx;
                                if (newIdx > clearWaveLevel)
                                {
                                    clearWaveLevel = newIdx;
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Decides what follows a finished fight. A loss becomes a swap when any standby character
        /// in a back slot is alive and off cooldown; it replaces the front character in the same
        /// slot index and fighting resumes. With no such character the run fails after 0.2 s. A win
        /// sets END after 0.2 s, and the tick then clears the wave or ends the run. Exceptions are
        /// logged rather than thrown.
        /// </summary>
        protected override void OnBattleEnd(bool pcWin)
        {
            try
            {
                #region local battle
                // Swaps pair slots by index, so backLines[i] replaces whatever is in
                // frontLines[i].
                if (!pcWin)
                {
                    bool is_change = false;
                    for (int i = 0; i < backLines.Length; i++) // find whether there are PC who can be change
                    {
                        BattleUnit backLineUnit = GetBattleUnit(backLines[i]);
                        if ((backLineUnit != null) && 
                            (backLineUnit.unit.NowHP > 0) && 
                            (backLineUnit.changeCoolTime <= 0))
                        {
                            ChangeCharactersAutomatically(backLines[i], frontLines[i]);
                            is_change = true;
                        }
                    }

                    // Clearing bEnd and setting BATTLE lets the same wave continue with the
                    // swapped-in characters.
                    if (is_change == true)
                    {
                        bEnd = false; // restart battle directly when have standby PCs for change

                        if (this.State != STAGE_STATE.BATTLE)
                        {
                            this.State = STAGE_STATE.BATTLE;
                        }
                    }
                    else // not exist standby PCs -> lose battle
                    {
                        // The state change is deferred through the base timers by 0.2 s.
                        timers.AddTimer(0.2f, (param, st) =>
                        {
                            this.State = STAGE_STATE.FAIL;
                        });
                    }
                }
                else // win battle
                {
                    timers.AddTimer(0.2f, (param, st) =>
                    {
                        this.State = STAGE_STATE.END;
                    });
                }
                #endregion
            }
            catch (Exception ex)
            {
                AppLogger.OnException(ex);
            }
        }

        /// <summary>
        /// Registers a summon as its own battle unit linked to its summoner. An entry with the same
        /// idx is removed first, so re-summoning does not leave duplicates. The new entry starts at
        /// level 1 whatever its summoner's level.
        /// </summary>
        public void AddSummonBattleUnit(Summon summon, int summoner)
        {
            // No changes are accepted once the run has failed or is closing.
            if ((State == STAGE_STATE.FAIL) || (State == STAGE_STATE.WAIT))
            {
                return;
            }

            BattleUnit battleUnit = this.GetBattleUnit(summon.Data.Idx);
            if (battleUnit != null)
            {
                battleUnitList.Remove(battleUnit);
            }

            BattleUnit newBattleUnit = new BattleUnit()
            {
                charIdx = summon.Data.Idx,
                unit = summon,
                level = 1,
                summonerIdx = summoner
            };
            battleUnitList.Add(newBattleUnit);
        }
        /// <summary>
        /// Swaps a standby character into a front slot and sends the front one to standby. The
        /// incoming unit takes the slot position, or the outgoing unit's current X when that unit
        /// exists, and its summon follows half a unit to the left. The outgoing unit is reset, its
        /// tweens killed, it is parked at x -300 and given the swap cooldown. Both slot arrays are
        /// rewritten.
        /// </summary>
        public void ChangeCharacter(int back_idx, int front_idx)
        {
            if ((State == STAGE_STATE.FAIL) || (State == STAGE_STATE.WAIT))
            {
                return;
            }

            // When an idx is not found, the slot index stays 0.
            int frontLine = 0;
            for (int i = 0; i < frontLines.Length; i++)
            {
                if (frontLines[i] == front_idx)
                {
                    frontLine = i;
                    break;
                }
            }

            int backLine = 0;
            for (int i = 0; i < backLines.Length; i++)
            {
                if (backLines[i] == back_idx)
                {
                    backLine = i;
                    break;
                }
            }

            BattleUnit battleUnitBack = GetBattleUnit(back_idx);
            BattleUnit battleUnitFront = GetBattleUnit(front_idx);

            GameUnit unitBack = battleUnitBack == null ? null : GetBattleUnit(back_idx).unit;
            GameUnit unitFront = battleUnitFront == null ? null : GetBattleUnit(front_idx).unit;
            // A null incoming unit leaves the front slot unchanged; only the outgoing half of the
            // swap then runs.
            if (unitBack != null)
            {
                // line switch
                unitBack.Data.IsStandBy = false;
                // PC position fix to current line when in lobby mode or battle is end
                if (unitFront == null)
                {
                    // With no unit in the front slot (empty slot or no entry), the incoming
                    // character is placed at the slot's fixed X.
                    int slotNumInFrontLines = GetSlotNumInFrontLines(front_idx);
                    unitBack.Viewer.transform.position =
                        new Vector3(initPos[slotNumInFrontLines],
                        unitBack.Viewer.transform.position.y,
                        unitBack.Viewer.transform.position.z);
                }
                // PC position fix to battle mode
                else
                {
                    // With a unit already fighting there, the incoming one takes its current X, so
                    // it appears where the fight is.
                    unitBack.Viewer.transform.position =
                        new Vector3(unitFront.Position.x,
                        unitBack.Viewer.transform.position.y,
                        unitBack.Viewer.transform.position.z);
                }

                BattleUnit battelUnitSummon = GetBattleUnitSummon(back_idx);
                if (battelUnitSummon != null)
                {
                    // use the same logic as above
                    if (unitFront == null)
                    {
                        int slotNumInFrontLines = GetSlotNumInFrontLines(front_idx);

                        battelUnitSummon.unit.Viewer.transform.position =
                            new Vector3(initPos[slotNumInFrontLines] - 0.5f,
                            unitBack.Viewer.transform.position.y,
                            unitBack.Viewer.transform.position.z);
                    }
                    else
                    {
                        battelUnitSummon.unit.Viewer.transform.position =
                            new Vector3(unitFront.Position.x - 0.5f,
                            unitBack.Viewer.transform.position.y,
                            unitBack.Viewer.transform.position.z);
                    }

                    battelUnitSummon.unit.Data.IsStandBy = false;
                }

                // Marks the character as entering through a swap, which IsUseInBattleSkillNow
                // reports.
                AddUseEnterSkillCharIdx(back_idx);

                // change back to front
                frontLines[frontLine] = back_idx;

                unitBack.ApplyEffect(25013, Vector3.zero);
            }

            if (unitFront != null)
            {
                // line switch
                unitFront.Data.IsStandBy = true;

                PC pcFront = unitFront as PC;
                if (null != pcFront)
                {
                    pcFront.ResetBattle();
                }

                // Killing the tween without completing it stops a walk started in EndWave from
                // moving the parked unit back on screen, and skips its OnComplete.
                unitFront.Viewer.transform.DOKill(false);
                unitFront.Viewer.transform.position = new Vector3(-300,
                    unitFront.Viewer.transform.position.y,
                    unitFront.Viewer.transform.position.z);

                BattleUnit battelUnitSummon = GetBattleUnitSummon(front_idx);
                if (battelUnitSummon != null)
                {
                    battelUnitSummon.unit.Viewer.transform.DOKill(false);
                    battelUnitSummon.unit.Viewer.transform.position = new Vector3(-300,
                        unitFront.Viewer.transform.position.y,
                        unitFront.Viewer.transform.position.z);

                    battelUnitSummon.unit.Data.IsStandBy = true;
                }

                // The cooldown is put on the outgoing character, so it cannot be swapped back in
                // until the tick counts it to 0.
                BattleUnit battleUnit = GetBattleUnit(front_idx);
                if (battleUnit != null)
                {
                    battleUnit.changeCoolTime = (float)Table.Manager.Inst.Reader.CONST["Mine_MemChangeCooltime"].Value;
                }

                // change front to back
                backLines[backLine] = front_idx;
            }
        }

        /// <summary>
        /// Adds a character idx once; repeated calls leave a single entry.
        /// </summary>
        public void AddUseEnterSkillCharIdx(int char_idx)
        {
            if (useEnterSkillList.Contains(char_idx) == true)
                return;

            useEnterSkillList.Add(char_idx);
        }
        /// <summary>
        /// Removing an idx that is not present does nothing.
        /// </summary>
        public void RemoveUseEnterSkillCharIdx(int char_idx)
        {
            if (useEnterSkillList.Contains(char_idx) == false)
                return;

            useEnterSkillList.Remove(char_idx);
        }

        /// <summary>
        /// Spends gold to raise a character by del levels and returns true on success. It refuses
        /// when the run is failing or closing, the idx is unknown, the unit is dead, the new level
        /// would exceed Mine_MaxLevel (e.g. level 8 + 10 with max 15), or the gold does not cover
        /// the cost. A linked summon gains the same number of levels.
        /// </summary>
        public bool LevelUpCharacter(int idx, int del = 1)
        {
            if ((State == STAGE_STATE.FAIL) || (State == STAGE_STATE.WAIT))
            {
                return false;
            }

            BattleUnit playerCharacter = GetBattleUnit(idx);
            if (playerCharacter == null)
            {
                return false;
            }

            if (playerCharacter.unit.State == UNIT_STATE.DEAD)
            {
                return false;
            }

            // The check uses the target level, so a multi-level step that would overshoot the cap
            // is refused rather than clamped.
            int maxLevel = (int)Table.Manager.Inst.Reader.CONST["Mine_MaxLevel"].Value;
            int newLevel = playerCharacter.level + del;
            if (newLevel > maxLevel)
            {
                // max level
                return false;
            }

            // The cost depends on the current level and step size; the same helper decides
            // candidates in GetCurAutoLevelUpCharacterIdx.
            BigInteger needGold = DefenseBattleUtil.GetNeedGoldCharLvUp(playerCharacter.level, del);
            if (curUserGold < needGold)
            {
                // not enough gold
                return false;
            }

            // Gold is taken and the level raised together; the stat overrides read the new level
            // from battleUnitList when they next run.
            curUserGold = curUserGold - needGold;
            playerCharacter.level = playerCharacter.level + del;

            BattleUnit battelUnitSummon = GetBattleUnitSummon(idx);
            if (battelUnitSummon != null)
            {
                battelUnitSummon.level = battelUnitSummon.level + del;
            }

            GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
            if (null != go)
            {
                DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                panel.SetGoldInfo(curUserGold, battleUnitList);
            }

            return true;
        }

        /// <summary>
        /// Pauses the battle and opens the revival popup with the character, the revival count and
        /// the price (the current wave's table gold times Mine_MemRevivalGoldRatio, e.g. 2000 × 0.5
        /// = 1000). The cancel action resumes the battle.
        /// </summary>
        public void TryReviveCharacter(int idx)
        {
            if ((State == STAGE_STATE.FAIL) || (State == STAGE_STATE.WAIT))
            {
                return;
            }

            BigInteger revivalCost = 0;
            revivalCost = new BigInteger(Table.Manager.Inst.Reader.Mine[curWaveLevel].GetGold);
            revivalCost = revivalCost * Table.Manager.Inst.Reader.CONST["Mine_MemRevivalGoldRatio"].Value;

            // The battle stays paused while the popup is open; the popup receives the action that
            // resumes it.
            PauseBattle(true);

            Action cancelResume = new Action(() =>
            {
                PauseBattle(false);
            });

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_REVIVAL_POPUP_PANEL, idx, curUserNumOfRevivals, revivalCost, cancelResume);
        }

        /// <summary>
        /// Brings a character back with a fresh pooled unit in the same line and slot it occupies.
        /// It refuses when the run is failing or closing, the revival limit is reached, or no
        /// revival tickets are held. The existing battle unit keeps its level and gets the new unit
        /// object.
        /// </summary>
        public void ReviveCharacter(int idx)
        {
            if ((State == STAGE_STATE.FAIL) || (State == STAGE_STATE.WAIT))
            {
                return;
            }

            if (curUserNumOfRevivals >= (int)Table.Manager.Inst.Reader.CONST["Mine_MemRevivalCount"].Value)
            {
                return;
            }

            if (Global.Data.User.MineRevivalTicket.Count <= 0)
            {
                return;
            }

            // Both lines are searched, and a match in the back line decides the result even after
            // a front match; with no match the slot stays 0 in the front line.
            bool isBack = false;
            int slotNumInLine = 0;

            for (int i = 0; i < frontLines.Length; i++)
            {
                if (frontLines[i] == idx)
                {
                    isBack = false;
                    slotNumInLine = i;
                    break;
                }
            }

            for (int i = 0; i < backLines.Length; i++)
            {
                if (backLines[i] == idx)
                {
                    isBack = true;
                    slotNumInLine = i;
                    break;
                }
            }

            // The unit is rebuilt from the inventory entry and placed like in CreatePC: standby
            // off-screen at x -300, front at its slot X.
            App.Net.Character character = Global.Data.User.CharacterInven[idx];
            PC unit = Global.Pool.AllocPC(idx);
            Data.PC data = new Data.PC(character)
            {
                IsStandBy = isBack,
            };
            unit.Init(data, this);

            if (isBack == true)
            {
                unit.Viewer.transform.position = new Vector3(-300,
                        unit.Viewer.transform.position.y,
                        unit.Viewer.transform.position.z);
            }
            else
            {

                unit.Viewer.transform.position = new Vector3(initPos[slotNumInLine],
                    unit.Viewer.transform.position.y,
                    unit.Viewer.transform.position.z);
            }

            this.ctrlList.AddUnit(unit);

            // Replacing the unit reference keeps the level and cooldown stored for this character.
            BattleUnit battleUnit = GetBattleUnit(idx);
            battleUnit.unit = unit;

            NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(20520));
            unit.ApplyEffect(25014, Vector3.zero);

            TBL.Data.CMine mine = Table.Manager.Inst.Reader.Mine[curWaveLevel];
            BigInteger revivalCost = new BigInteger(mine.GetGold);
            revivalCost = revivalCost * Table.Manager.Inst.Reader.CONST["Mine_MemRevivalGoldRatio"].Value;
            curUserGold += revivalCost;

            GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
            if (null != go)
            {
                DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                panel.SetGoldInfo(curUserGold, battleUnitList);
                panel.SetRevivePC(unit.Data.Idx);
            }
            // Reloaded from user data rather than counted here.
            curUserNumOfRevivals = Global.Data.User.DefenseBattleRevivalCount;
        }

        // get data
        public BattleUnit GetBattleUnit(int tar_idx)
        {
            // Linear search by charIdx returning the first match, or null. Summons are registered
            // under their own Data.Idx, so they are found here too.
            for (int i = 0; i < battleUnitList.Count; i++)
            {
                if (battleUnitList[i].charIdx == tar_idx)
                {
                    return battleUnitList[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Same search as GetBattleUnit, returning level 1 for an unknown idx.
        /// </summary>
        public int GetCharacterLevel(int tar_idx)
        {
            for (int i = 0; i < battleUnitList.Count; i++)
            {
                if (battleUnitList[i].charIdx == tar_idx)
                {
                    return battleUnitList[i].level;
                }
            }
            return 1; // return default level
        }

        /// <summary>
        /// Finds the summon owned by a character. Regular characters are stored with summonerIdx 0,
        /// so a positive summoner_idx matches only summon entries.
        /// </summary>
        public BattleUnit GetBattleUnitSummon(int summoner_idx)
        {
            for (int i = 0; i < battleUnitList.Count; i++)
            {
                if (battleUnitList[i].summonerIdx == summoner_idx)
                {
                    return battleUnitList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// True for characters added by AddUseEnterSkillCharIdx and not removed since.
        /// </summary>
        public bool IsUseInBattleSkillNow(int char_idx)
        {
            return useEnterSkillList.Contains(char_idx);
        }

        /// <summary>
        /// Rates a character for the most recently started wave using its level info: listed as
        /// suitable gives RECOMMENDED, as unsuitable NOT_RECOMMENED, otherwise NORMAL. A character
        /// in both lists counts as recommended, because that list is checked first. With no active
        /// wave the result is NORMAL.
        /// </summary>
        public DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE CharacterRecommended(int char_idx)
        {
            if (waveInfoList.Count <= 0)
            {
                // dummy when not recommended and not excluded
                return DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.NORMAL;
            }

            // The last entry is the newest wave, since StartWave appends and OnUnitDead removes
            // cleared ones.
            WaveInfo currentWave = waveInfoList[waveInfoList.Count - 1]; // select current wave base
            TBL.Data.CMineLevelInfo mineInfo = Table.Manager.Inst.Reader.MineLevelInfo[currentWave.levelId];

            for (int i = 0; i < mineInfo.SuitableCharLength; i++)
            {
                if (mineInfo.SuitableChar(i) == char_idx)
                {
                    return DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.RECOMMENDED;
                }
            }

            for (int i = 0; i < mineInfo.UnsuitableCharLength; i++)
            {
                if (mineInfo.UnsuitableChar(i) == char_idx)
                {
                    return DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.NOT_RECOMMENED;
                }
            }

            // dummy when not recommended and not excluded
            return DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.NORMAL;
        }

        /// <summary>
        /// Lowest level among front characters, starting from Mine_MaxLevel, so an empty front line
        /// returns the max; e.g. levels 4 and 9 with max 30 give 4.
        /// </summary>
        public int GetCharactersMinLevelInFrontLines()
        {
            int minLv = (int)Table.Manager.Inst.Reader.CONST["Mine_MaxLevel"].Value;
            for (int i = 0; i < battleUnitList.Count; i++)
            {
                for (int j = 0; j < frontLines.Length; j++)
                {
                    if (frontLines[j] == battleUnitList[i].charIdx)
                    {
                        if (minLv > battleUnitList[i].level)
                        {
                            minLv = battleUnitList[i].level;
                        }
                    }
                }
            }
            return minLv;
        }

        /// <summary>
        /// Same as the front-line version for the standby characters.
        /// </summary>
        public int GetCharactersMinLevelInBackLines()
        {
            int minLv = (int)Table.Manager.Inst.Reader.CONST["Mine_MaxLevel"].Value;
            for (int i = 0; i < battleUnitList.Count; i++)
            {
                for (int j = 0; j < backLines.Length; j++)
                {
                    if (backLines[j] == battleUnitList[i].charIdx)
                    {
                        if (minLv > battleUnitList[i].level)
                        {
                            minLv = battleUnitList[i].level;
                        }
                    }
                }
            }
            return minLv;
        }

        // etc
        public void WaitAndSetStateFail()
        {
            // Same 0.2 s deferred failure that OnBattleEnd uses when no swap is possible.
            timers.AddTimer(0.2f, (param, st) =>
            {
                this.State = STAGE_STATE.FAIL;
            });
        }
        // for pause/end same call(set pause, and stop current battle)
        public void PauseBattle(bool is_pause)
        {
            // Pause and Resume come from the base mode.
            if (is_pause == true)
            {
                Pause();
            }
            else
            {
                Resume();
            }
        }

        /// <summary>
        /// Writes the run into user data: current wave, gold as a decimal string, whole seconds of
        /// play time, and each slot's character with its level. Empty slots are written as idx 0
        /// with level 1. Load reads idx - 1, so restoring this snapshot replays wave curWaveLevel.
        /// </summary>
        private void SetMineData()
        {
            MineData info = new MineData()
            {
                playList = new List<MineMember>(),
                holdList = new List<MineMember>(),
            };

            // curWaveLevel is the wave being played or just cleared, depending on when this runs.
            info.idx = curWaveLevel;
            info.gold = curUserGold.ToString();
            info.playTime = (int)accPlayTime;

            // Both lines are written slot by slot in order, so saved positions match the slot
            // arrays when InitPlayerDeck reads them back.
            for (int i = 0; i < frontLines.Length; i++)
            {
                BattleUnit battleUnit = GetBattleUnit(frontLines[i]);
                MineMember charInfo = new MineMember()
                {
                    idx = frontLines[i],
                    Level = (battleUnit == null) ? 1 : battleUnit.level,
                };
                info.playList.Add(charInfo);
            }
            for (int i = 0; i < backLines.Length; i++)
            {
                BattleUnit battleUnit = GetBattleUnit(backLines[i]);
                MineMember charInfo = new MineMember()
                {
                    idx = backLines[i],
                    Level = (battleUnit == null) ? 1 : battleUnit.level,
                };
                info.holdList.Add(charInfo);
            }

            // The new object replaces the old one, and ReqMineWaveSave sends this same reference.
            Global.Data.User.DefenseBattleInfo = info;
        }

        /// <summary>
        /// Sends the saved snapshot with the current wave to the server. A result other than
        /// "success" shows an error popup; the local data stays as written.
        /// </summary>
        private void ReqMineWaveSave()
        {
            MineWaveSave.Req req = new MineWaveSave.Req()
            {
                idx = curWaveLevel,
                data = Global.Data.User.DefenseBattleInfo, // same data where we are changed locally
            };
            Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(req, (result, reply, reqBase) =>
            {
                if (result != "success")
                {
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText(Localization.KEY.UI_ETC_140), Global.Manager.UI.Util.UIText(result));
                }
            });
        }

        /// <summary>
        /// Closes the run on the server with the highest cleared wave. On success the rewards are
        /// applied, the ticket count is updated, the best record is raised if beaten, and the
        /// result panel shows the wave, play time, lives left and rewards; on failure an error
        /// popup appears. The connecting panel is closed in both cases.
        /// </summary>
        private void ReqMineReward()
        {
            Global.Manager.UI.Panel.ShowSmallConnectingPanel();

            MineReward.Req req = new MineReward.Req()
            {
                idx = clearWaveLevel // result wave level
            };

            Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(req, (result, reply, reqBase) =>
            {
                if (result == "success")
                {
                    MineReward.Ack ack = NJson.Decode<MineReward.Ack>(reply);

                    // The reply is decoded only on success, and its reward list feeds both the
                    // inventory and the result panel.
                    Global.Box.Arms.ApplyRewardList(ack.rewardList);
                    Global.Data.User.MineTicket.Set(ack.remainTicket);
                    // The best record is only raised, never lowered.
                    if (clearWaveLevel > Global.Data.User.Mine.bestWaveRecord)
                    {
                        Global.Data.User.Mine.bestWaveRecord = clearWaveLevel;
                    }

                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_RESULT_PANEL, clearWaveLevel, accPlayTime, curUserLifePoints, ack.rewardList);
                }
                else
                {
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText(Localization.KEY.UI_ETC_140), Global.Manager.UI.Util.UIText(result));
                }
                Global.Manager.UI.Panel.EndSmallConnectingPanel();
            });
        }

        // auto
        private void ChangeMembersAutomatically()
        {
            // Auto swap, run at the start of each wave after the first, for each front slot. A
            // dead character is replaced by the best recommended standby, else the best standby of
            // any kind. An unsuitable one is replaced by a recommended standby, else by the best
            // non-unsuitable standby if it has a higher grade, or equal grade and higher level. A
            // normal one is replaced by a recommended standby, else by the best standby under the
            // same grade and level rule. Recommended characters stay.
            if (isAutoMode == false)
            {
                return;
            }

            for (int i = 0; i < frontLines.Length; i++)
            {
                BattleUnit battleUnit = GetBattleUnit(frontLines[i]);
                if (battleUnit != null)
                {
                    // A dead front character is swapped for any usable standby even if it is
                    // weaker.
                    if (battleUnit.unit.NowHP <= 0)
                    {
                        int idx = GetProperUnitIdxFromBackLine(true);
                        if (idx > 0)
                        {
                            ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                        }
                        else
                        {
                            idx = GetProperUnitIdxFromBackLine(false);
                            if (idx > 0)
                            {
                                ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                            }
                        }
                    }
                    else
                    {
                        // Recommendation is judged against the wave that just started.
                        DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE type = CharacterRecommended(battleUnit.charIdx);
                        if (type == DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.NOT_RECOMMENED)
                        {
                            // For an unsuitable character the fallback excludes standby characters
                            // that are also unsuitable for this wave.
                            int idx = GetProperUnitIdxFromBackLine(true, true);
                            if (idx > 0)
                            {
                                ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                            }
                            else
                            {
                                idx = GetProperUnitIdxFromBackLine(false, true);
                                if (idx > 0)
                                {
                                    BattleUnit candidate = GetBattleUnit(idx);
                                    if (candidate != null)
                                    {
                                        // Grade decides first; level matters only when grades are
                                        // equal, so a higher-level candidate of lower grade is not
                                        // swapped in.
                                        if (candidate.unit.Data.Grade > battleUnit.unit.Data.Grade)
                                        {
                                            ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                                        }
                                        else if (candidate.unit.Data.Grade == battleUnit.unit.Data.Grade &&
                                            candidate.level > battleUnit.level)
                                        {
                                            ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                                        }
                                    }
                                }
                            }
                        }
                        else if (type == DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.NORMAL)
                        {
                            // For a normal character the fallback may pick any standby, including
                            // an unsuitable one, if it beats the current character on grade or
                            // level.
                            int idx = GetProperUnitIdxFromBackLine(true);
                            if (idx > 0)
                            {
                                ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                            }
                            else
                            {
                                idx = GetProperUnitIdxFromBackLine(false);
                                if (idx > 0)
                                {
                                    BattleUnit candidate = GetBattleUnit(idx);
                                    if (candidate != null)
                                    {
                                        if (candidate.unit.Data.Grade > battleUnit.unit.Data.Grade)
                                        {
                                            ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                                        }
                                        else if (candidate.unit.Data.Grade == battleUnit.unit.Data.Grade &&
                                            candidate.level > battleUnit.level)
                                        {
                                            ChangeCharactersAutomatically(idx, battleUnit.charIdx);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors the swap on the panel before applying it. The panel takes the front idx first,
        /// while ChangeCharacter takes the back idx first.
        /// </summary>
        private void ChangeCharactersAutomatically(int b_idx, int f_idx)
        {
            // Swapping a character with itself does nothing.
            if (b_idx == f_idx)
                return;

            GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
            if (null != go)
            {
                DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                panel.ChangeItems(f_idx, b_idx);
            }

            ChangeCharacter(b_idx, f_idx);
        }
        /// <summary>
        /// Picks the best usable standby character and returns its idx, or 0 when none fits.
        /// Candidates must be alive and off cooldown; with is_recommended only RECOMMENDED ones
        /// count, otherwise all count, or all but NOT_RECOMMENED when excluded_not_recommended is
        /// set. Example: (grade 3, lv 10), (grade 4, lv 2) and (grade 4, lv 7) give the grade 4, lv
        /// 7 one.
        /// </summary>
        private int GetProperUnitIdxFromBackLine(bool is_recommended, bool excluded_not_recommended = false)
        {
            int targetIdx = 0;

            List<BattleUnit> targetBattleUnitList = new List<BattleUnit>();
            for (int i = 0; i < backLines.Length; i++)
            {
                BattleUnit battleUnit = GetBattleUnit(backLines[i]);
                if (battleUnit != null)
                {
                    // Characters just swapped out cannot be picked until their cooldown reaches 0.
                    if (battleUnit.changeCoolTime > 0)
                    {
                        continue;
                    }
                    if (battleUnit.unit.NowHP <= 0)
                    {
                        continue;
                    }
                    DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE type = CharacterRecommended(battleUnit.charIdx);

                    if (is_recommended == true)
                    {
                        if (type == DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.RECOMMENDED)
                        {
                            targetBattleUnitList.Add(battleUnit);
                        }
                    }
                    else
                    {
                        // excluded_not_recommended only has effect when is_recommended is false.
                        if (excluded_not_recommended)
                        {
                            // normal in here, not pick not recommended
                            if (type != DEFENSE_BATTLE_CHARACTER_RECOMMENDED_TYPE.NOT_RECOMMENED)
                            {
                                targetBattleUnitList.Add(battleUnit);
                            }
                        }
                        else
                        {
                            targetBattleUnitList.Add(battleUnit);
                        }
                    }
                }
            }
            // grade is first priority, level is second priority
            targetBattleUnitList.Sort((x, y) =>
            {
                int order = 0;

                int xGrade = x.unit.Data.Grade;
                int yGrade = y.unit.Data.Grade;
                order = -1 * xGrade.CompareTo(yGrade);
                if (order != 0) { return order; }

                order = -1 * x.level.CompareTo(y.level);
                if (order != 0) { return order; }

                return order;
            });

            // After the sort by grade then level, both descending, the first entry is the pick;
            // its idx is read from the unit's data.
            if (targetBattleUnitList.Count > 0)
            {
                targetIdx = targetBattleUnitList[0].unit.Data.Idx;
            }

            return targetIdx;
        }
        /// <summary>
        /// Runs every 0.2 s from the tick when auto mode is on. It first looks for a character that
        /// can take 10 levels at once and otherwise one that can take 1, then buys those levels and
        /// plays the panel animation. Example: gold that covers one level but not ten buys a single
        /// level.
        /// </summary>
        private void LevelUpCharacterAutomatically()
        {
            if (isAutoMode == false)
            {
                return;
            }

            if ((State == STAGE_STATE.FAIL) || (State == STAGE_STATE.WAIT))
            {
                return;
            }

            // A step of 10 is tried first so large gold reserves are spent in fewer, bigger
            // purchases.
            int levelUpCount = 10;
            int charIdx = GetCurAutoLevelUpCharacterIdx(levelUpCount);
            if (charIdx <= 0)
            {
                levelUpCount = 1;
                charIdx = GetCurAutoLevelUpCharacterIdx(1);
            }

            if (charIdx <= 0)
            {
                return;
            }

            bool leveledUp = LevelUpCharacter(charIdx, levelUpCount);
            if (leveledUp == true)
            {
                GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
                if (null != go)
                {
                    DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                    panel.PlayLevelUpAnimation(charIdx);
                }
            }
        }
        /// <summary>
        /// Chooses who gets the next automatic level-up: front-line characters first, back-line
        /// only when no front one qualifies. A candidate must be alive, affordable at the given
        /// step and stay within Mine_MaxLevel. Among them the highest grade wins, then the highest
        /// level. Returns 0 when nobody qualifies.
        /// </summary>
        private int GetCurAutoLevelUpCharacterIdx(int del = 1)
        {
            // first priority - front line
            // priority - grade, level
            {
                // get pc 1 data from front line
                List<BattleUnit> cpList = new List<BattleUnit>();
                // Affordability is checked against the current gold with the same cost helper
                // LevelUpCharacter uses, so a returned idx should pass that method's gold check.
                for (int i = 0; i < frontLines.Length; i++)
                {
                    BattleUnit cp = GetBattleUnit(frontLines[i]);
                    if (cp != null)
                    {
                        if (cp.unit.State == UNIT_STATE.DEAD)
                        {
                            continue;
                        }

                        BigInteger upgradeCost = DefenseBattleUtil.GetNeedGoldCharLvUp(cp.level, del);
                        int maxLevel = (int)Table.Manager.Inst.Reader.CONST["Mine_MaxLevel"].Value;
                        int newLevel = cp.level + del;
                        if (curUserGold >= upgradeCost && newLevel <= maxLevel)
                        {
                            cpList.Add(cp);
                        }
                    }
                }

                // first, compare grade, second compare level
                if (cpList.Count > 0)
                {
                    cpList.Sort((x, y) =>
                    {
                        int order = 0;

                        int xGrade = x.unit.Data.Grade;
                        int yGrade = y.unit.Data.Grade;
                        order = -1 * xGrade.CompareTo(yGrade);
                        if (order != 0) { return order; }

                        order = -1 * x.level.CompareTo(y.level);
                        if (order != 0) { return order; }

                        return order;
                    });

                    return cpList[0].charIdx;
                }
            }

            // second priority - back line
            // priority - grade, level
            {
                // get pc 1 data from back line
                List<BattleUnit> cpList = new List<BattleUnit>();
                // Standby characters are considered only after no front character qualified.
                for (int i = 0; i < backLines.Length; i++)
                {
                    BattleUnit cp = GetBattleUnit(backLines[i]);
                    if (cp != null)
                    {
                        if (cp.unit.State == UNIT_STATE.DEAD)
                        {
                            continue;
                        }

                        BigInteger upgradeCost = DefenseBattleUtil.GetNeedGoldCharLvUp(cp.level, del);
                        int maxLevel = (int)Table.Manager.Inst.Reader.CONST["Mine_MaxLevel"].Value;
                        int newLevel = cp.level + del;
                        if (curUserGold >= upgradeCost && newLevel <= maxLevel)
                        {
                            cpList.Add(cp);
                        }
                    }
                }

                // first, compare grade, second compare level
                if (cpList.Count > 0)
                {
                    cpList.Sort((x, y) =>
                    {
                        int order = 0;

                        int xGrade = x.unit.Data.Grade;
                        int yGrade = y.unit.Data.Grade;
                        order = -1 * xGrade.CompareTo(yGrade);
                        if (order != 0) { return order; }

                        order = -1 * x.level.CompareTo(y.level);
                        if (order != 0) { return order; }

                        return order;
                    });
                    return cpList[0].charIdx;
                }
            }
            // 0 signals that no character can be levelled; the caller then tries a smaller step or
            // stops.
            return 0;
        }

        // base stats in here
        protected override BigInteger maxHp(Data.Unit unit, int level, int grade)
        {
            // Max HP in this mode. For player characters the table growth rate is replaced by
            // mineCharStatUpRatio and the passed level by the level stored in battleUnitList (1 if
            // the unit is not found), and the day bonus applies when its code is 1. NPCs keep
            // their table rate and their data level.
            float increaseRate = unit.Desc.HP_inc;
            float bonusStatRate = 0;

            // PC
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                // The level argument is overwritten for players, so callers' level values do not
                // affect player stats here.
                increaseRate = mineCharStatUpRatio;
                level = 1;

                for (int i = 0; i < battleUnitList.Count; i++)
                {
                    if (battleUnitList[i].charIdx == unit.Idx)
                    {
                        // PC ebable level apply
                        level = battleUnitList[i].level;

                        // bubbule bonus stat apply
                        if (battleUnitList[i].dayBonusStat == 1) // 1 is hp
                        {
                            bonusStatRate = battleUnitList[i].dayBonusValue;
                        }

                        break;
                    }
                }
            }
            else // NPC
            {
                // NPC enable level apply
                level = unit.Level;
            }

            // Base HP plus flat base bonus; for players it is then scaled by the grade factor and
            // by 1 plus the HP stat, e.g. a +0.2 stat gives ×1.2.
            BigInteger hp = unit.Desc.HP + unit.GameStats[STATS.BASE_HP];
            // PC enable grade and passive upgrade apply
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                // NPCs skip the grade and stat multipliers.
                hp = hp * unit.GetGradeParam(grade);
                hp = hp * (1 + unit.GameStats[STATS.HP]);
            }

            // line - battle_formular
            BigInteger output = calculateByLevel(hp, increaseRate, level - 1, false);
            // calculateByLevel receives level - 1, so a level-1 unit passes 0 levels of growth;
            // the day bonus multiplies the result when set.
            if (bonusStatRate > 0)
                output = output * bonusStatRate;
            return output;
        }
        protected override BigInteger atk(Data.Unit unit, int level, int grade)
        {
            // Attack, built like maxHp with day bonus code 2. Enemy attack is multiplied last by a
            // factor based on the lives left.
            float increaseRate = unit.Desc.ATT_inc;
            float bonusStatRate = 0;

            // PC
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                increaseRate = mineCharStatUpRatio;
                level = 1;

                for (int i = 0; i < battleUnitList.Count; i++)
                {
                    if (battleUnitList[i].charIdx == unit.Idx)
                    {
                        // PC ebable level apply
                        level = battleUnitList[i].level;

                        // bubbule bonus stat apply
                        if (battleUnitList[i].dayBonusStat == 2) // 2 is atk
                        {
                            bonusStatRate = battleUnitList[i].dayBonusValue;
                        }

                        break;
                    }
                }
            }
            else // NPC
            {
                // NPC enable level apply
                level = unit.Level;
            }

            BigInteger atk = unit.Desc.ATK + unit.GameStats[STATS.BASE_ATK];
            // PC enable grade and passive upgrade apply
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                atk = atk * unit.GetGradeParam(grade);
                atk = atk * (1 + unit.GameStats[STATS.ATK]);
            }

            // line - battle_formular
            BigInteger output = calculateByLevel(atk, increaseRate, level - 1, false);
            if (bonusStatRate > 0)
                output = output * bonusStatRate;

            // do last
            if (unit.Group == UNIT_GROUP.ENEMY) // from this calc, monster
                output = output * DefenseBattleUtil.GetMonsterAtkByLife(curUserLifePoints);

            // The lives-based factor is applied after the day bonus and to enemies only.
            return output;
        }
        protected override BigInteger def(Data.Unit unit, int level, int grade)
        {
            // Defense, built like maxHp with day bonus code 3 and no lives-based factor.
            float increaseRate = unit.Desc.DEF_inc;
            float bonusStatRate = 0;

            // PC
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                increaseRate = mineCharStatUpRatio;
                level = 1;

                for (int i = 0; i < battleUnitList.Count; i++)
                {
                    if (battleUnitList[i].charIdx == unit.Idx)
                    {
                        // PC ebable level apply
                        level = battleUnitList[i].level;

                        // bubbule bonus stat apply
                        if (battleUnitList[i].dayBonusStat == 3) // 3 is def
                        {
                            bonusStatRate = battleUnitList[i].dayBonusValue;
                        }

                        break;
                    }
                }
            }
            else // NPC
            {
                // NPC enable level apply
                level = unit.Level;
            }

            BigInteger def = unit.Desc.DEF + unit.GameStats[STATS.BASE_DEF];
            // PC enable grade and passive upgrade apply
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                def = def * unit.GetGradeParam(grade);
                def = def * (1 + unit.GameStats[STATS.DEF]);
            }

            // line - battle_formular
            BigInteger output = calculateByLevel(def, increaseRate, level - 1, false);
            if (bonusStatRate > 0)
                output = output * bonusStatRate;

            return output;
        }
        /// <summary>
        /// Hit chance. Players add their HIT stat; NPCs at or above the level threshold gain
        /// HIT_inc per level over it, e.g. threshold 20, level 25 and HIT_inc 0.5 add 2.5. The sum
        /// is floored at 0 before buffs are added.
        /// </summary>
        public override float HIT(Data.Unit unit, BuffList buffs = null)
        {
            // base
            float output = unit.Desc.HIT;

            // PC
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                output += unit.GameStats[STATS.HIT];
            }
            else // NPC
            {
                if (unit.Level >= mineMonsterHITIncreaseLv)
                {
                    // increase value set by level
                    output += (unit.Level - mineMonsterHITIncreaseLv) * unit.Desc.HIT_inc;
                }
            }

            // Check minimum value
            if (output < 0)
            {
                output = 0;
            }

            // enable buff apply
            if (buffs != null && buffs.Count > 0)
            {
                // Buff values are added after the floor at 0.
                output += buffs.GetBuffValue(6); // from DefindeType tabel
            }

            return output;
        }
        /// <summary>
        /// Move speed: players are scaled by 1 plus their MOVSPD stat, and every unit is capped at
        /// its table maximum.
        /// </summary>
        public override float MOVSPD(Data.Unit unit, int option = 0)
        {
            // base
            float output = unit.Desc.MOVSPD;

            // PC
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                output *= (1 + unit.GameStats[STATS.MOVSPD]);
            }

            // check maximum value
            if (output > unit.Desc.Max_MOVSPD)
            {
                output = unit.Desc.Max_MOVSPD;
            }

            return output;
        }
        /// <summary>
        /// Dodge. Players add their DOD stat; NPCs use the same level threshold as HIT with
        /// DOD_inc. Buffs are applied through a BigInteger round trip, players are then scaled by a
        /// lives-based factor, and the result is floored at 0.
        /// </summary>
        public override float DOD(Data.Unit unit, BuffList buffs = null)
        {
            // base
            float output = unit.Desc.DOD;

            // PC
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                output += unit.GameStats[STATS.DOD];
            }
            else // NPC
            {
                if (unit.Level >= mineMonsterHITIncreaseLv)
                {
                    // increase value set by level
                    output += (unit.Level - mineMonsterHITIncreaseLv) * unit.Desc.DOD_inc;
                }
            }

            // enable buff apply
            if (buffs != null && buffs.Count > 0)
            {
                // from DefineType tabel
                BigInteger outputValue = new BigInteger(output);
                // The buff helper works on BigInteger, so the float is converted there and back.
                output = buffs.ApplyBuff(outputValue, 7).ToFloat();
            }

            // PC
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                // The lives-based factor applies to player units only, after buffs.
                output = output * DefenseBattleUtil.GetHeroDodgeByLife(curUserLifePoints);
            }

            // check minimum value
            return output < 0 ? 0 : output;
        }

        /// <summary>
        /// Seconds left of the current rage mode.
        /// </summary>
        public float RemainRageTime
        {
            get { return remainRageTime; }
        }

        /// <summary>
        /// Adds rage charges from elapsed battle time and returns the count. The clock excludes
        /// paused time, and charging happens only in BATTLE below the cap; elapsed ms are scaled by
        /// TimeScale and each Mine_Rage_Charge seconds gives one charge. Example: charge 5 and
        /// 12000 ms accumulated give 12 / 5 = 2 charges (capped by the room left), leaving 2000 ms.
        /// </summary>
        protected override int GetRageCount()
        {
            int capa = (int)Table.Manager.Inst.Reader.CONST["Mine_Rage_Capa"].Value;

            // Subtracting paused time keeps this clock still while the battle is paused.
            long curMSecs = Global.Utils.MSecs() - Mathf.FloorToInt(pauseTime * 1000);

            // A gap of more than 10 s since the last reading is dropped by moving the reference
            // forward.
            if (curMSecs - rage.last > 10000)
            {
                rage.last = curMSecs;
            }

            // No time passed, or a global off-pause period is active: nothing is charged.
            if (curMSecs == rage.last || Global.Info.OffPauseTime > 0)
                return rage.count;

            // At the cap or outside BATTLE the reference moves forward, so that time is never
            // charged later.
            if (rage.count >= capa || this.State != STAGE_STATE.BATTLE)
            {
                rage.last = curMSecs;
                return rage.count;
            }

            // A negative interval only resets the reference.
            double deltaTime = (curMSecs - rage.last) * this.TimeScale;
            if (deltaTime < 0)
            {
                rage.last = curMSecs;
                return rage.count;
            }

            rage.time += deltaTime;
            rage.last = curMSecs;

            int charge = (int)Table.Manager.Inst.Reader.CONST["Mine_Rage_Charge"].Value;

            // Integer division drops partial seconds and partial charges; the remainder stays in
            // rage.time.
            int tick = Mathf.FloorToInt((long)rage.time / 1000 / charge);
            if (tick < 1)
                return rage.count;
            // Several charges at once are limited to the room left under the cap.
            if (tick > 1)
                tick = Mathf.Min(tick, capa - rage.count);

            rage.count += tick;
            // Only the time spent on granted charges is removed, keeping progress toward the next
            // one.
            rage.time -= tick * charge * 1000;
            if (rage.time < 0)
                rage.time = 0;

            // At the cap the accumulated time is discarded.
            if (rage.count >= capa)
            {
                rage.count = capa;
                rage.time = 0;
            }

            return rage.count;
        }

        /// <summary>
        /// Progress toward the next charge as a percentage, 0 when nothing has accumulated.
        /// </summary>
        protected override float GetRageGuage()
        {
            if (rage.time == 0) return 0;

            float charge = Table.Manager.Inst.Reader.CONST["Mine_Rage_Charge"].Value;

            // The ms are first reduced to whole seconds: 2500 ms with a 5 s charge gives 2 / 5 ×
            // 100 = 40.
            return ((long)rage.time / 1000 / charge) * 100.0f;
        }

        /// <summary>
        /// Starts rage mode when a charge is held, the state is BATTLE and no rage mode is running.
        /// Every active non-summon player unit is asked to enter rage for Mine_Rage_Duration, and
        /// one charge is consumed if at least one unit accepted. The argument is not used.
        /// </summary>
        public override void BeginRageMode(GameUnit dummy)
        {
            if (RageCount < 1 ||
                this.State != STAGE_STATE.BATTLE ||
                remainRageTime > 0)
            {
                return;
            }

            // The duration is set before the units are asked, and is passed to each of them.
            remainRageTime = Table.Manager.Inst.Reader.CONST["Mine_Rage_Duration"].Value;
            int succCount = 0;

            UnitList pcUnitList = GetUnitList(UNIT_GROUP.PLAYER);
            for (int i = 0; i < pcUnitList.Count; i++)
            {
                GameUnit unit = pcUnitList[i];

                // Summons and standby characters are not put into rage mode.
                if ((unit.IsSummon == true) || (unit.Data.IsStandBy == true))
                {
                    continue;
                }

                if (unit.BeginRageMode(remainRageTime))
                {
                    succCount++;
                }
            }

            // The charge is spent only if at least one unit entered rage.
            if (succCount > 0)
            {
                rage.count--;
            }
        }

        /// <summary>
        /// Counts the rage time down by DeltaTime and clamps it at 0; it is called from the BATTLE
        /// branch of the tick, so the countdown stops outside battle.
        /// </summary>
        protected void CheckRageMode()
        {
            if (remainRageTime == 0)
            {
                return;
            }

            remainRageTime -= DeltaTime;
            if (remainRageTime < 0)
            {
                remainRageTime = 0;
            }
        }

        /// <summary>
        /// Rolls whether the ad capsule appears for a wave. Random.Range with two ints returns 0 to
        /// 9999, and the capsule appears when the roll is at most the wave's AdRate, e.g. AdRate
        /// 2500 gives 2501 chances in 10000. On success any old capsule is removed and the helper
        /// plays its pop animation.
        /// </summary>
        private void CreateAdsCapsule(int table_idx)
        {
            float coinResult = UnityEngine.Random.Range(0, 10000);
            if (coinResult > Table.Manager.Inst.Reader.Mine[table_idx].AdRate)
                return;

            DestroyAdsCapsule();
            penguinAnim.SetAnimation(DEFModePenguin.State.pop2);
        }
        /// <summary>
        /// Clears the stored effect data and destroys the capsule object if one exists.
        /// </summary>
        private void DestroyAdsCapsule()
        {
            adsData = default(TBL.Data.CMineADCapsule);
            if (null != adsCapsule)
            {
                UnityEngine.Object.DestroyObject(adsCapsule.gameObject);
                adsCapsule = null;
            }
        }
        /// <summary>
        /// Helper callback: replaces any capsule with a freshly loaded one at a fixed position and
        /// stores its effect data for UseAdsCapsule.
        /// </summary>
        private void ShowAdsCapsule()
        {
            DestroyAdsCapsule();

            GameObject adsCapsuleObj = Global.Manager.Resource.LoadResource("PC/DEFModeAdsCapsule", true);
            if (null != adsCapsuleObj)
            {
                adsCapsuleObj.transform.position = new Vector3(-6.58f, -0.96f, -1);
                adsCapsuleObj.transform.localScale = Vector3.one;

                adsCapsule = adsCapsuleObj.GetComponent<DEFModeAdsCapsule>();
                adsCapsule.Init();
                adsData = adsCapsule.EffectData;
            }
        }

        /// <summary>
        /// Player tap on the capsule. It is ignored when no capsule exists or the game is already
        /// paused; otherwise it pauses and asks for confirmation, where OK starts the ad and cancel
        /// resumes.
        /// </summary>
        public void TryUseAdsCapsule()
        {
            if (null == adsCapsule)
                return;

            if (IsPause == true)
                return;

            // The battle stays paused until the ad callback or the cancel action resumes it.
            PauseBattle(true);

            Action okGoToShop = new Action(() =>
            {
                ShowAds();
            });

            Action cancelResume = new Action(() =>
            {
                PauseBattle(false);
            });

            Global.Manager.UI.Panel.ShowPanel
                (UI_PANEL.CONFRIM_PANEL,
                Localization.KEY.UI_ETC_140,
                Global.Manager.UI.Util.UIText(Localization.KEY.UI_DefMod_068),
                okGoToShop, cancelResume, true);
        }

        /// <summary>
        /// Applies the capsule's effect after an ad. On success the effect data is copied and the
        /// capsule destroyed, then type 1 buffs all player units, type 2 buffs enemies that are not
        /// on standby, and type 3 grants gold. The battle is resumed afterwards whether or not the
        /// ad succeeded.
        /// </summary>
        public void UseAdsCapsule(bool isSuccess)
        {
            if (isSuccess == true)
            {
                TBL.Data.CMineADCapsule data = adsData;

                // The data was copied first because DestroyAdsCapsule clears adsData.
                DestroyAdsCapsule();

                if (data.ByteBuffer != null)
                {
                    switch (data.Type)
                    {
                        case 1: // Type of Buff Effect is Player
                            {
                                int buffSetId = (int)data.Value;

                                // Player buffs go to every player unit, including standby
                                // characters and summons.
                                UnitList pcUnitList = GetUnitList(UNIT_GROUP.PLAYER);
                                for (int i = 0; i < pcUnitList.Count; i++)
                                {
                                    GameUnit unit = pcUnitList[i];

                                    if (Table.Manager.Inst.GenData.Buff.ContainsKey(buffSetId) == true)
                                    {
                                        var buffInfos = Table.Manager.Inst.GenData.Buff[buffSetId];
                                        buffInfos.ForEach(item =>
                                        {
                                            if (item.ByteBuffer != null)
                                                unit.ApplyNoneSkillBuff(item);
                                        });
                                    }
                                }
                            }
                            break;
                        case 2: // Type of Buff Effect is Monster
                            {
                                int buffSetId = (int)data.Value;

                                UnitList NpcUnitList = GetUnitList(UNIT_GROUP.ENEMY);
                                for (int i = 0; i < NpcUnitList.Count; i++)
                                {
                                    GameUnit unit = NpcUnitList[i];

                                    // Enemies still waiting in the wave queue do not get the buff.
                                    if (unit.Data.IsStandBy == true)
                                    {
                                        continue;
                                    }

                                    if (Table.Manager.Inst.GenData.Buff.ContainsKey(buffSetId) == true)
                                    {
                                        var buffInfos = Table.Manager.Inst.GenData.Buff[buffSetId];
                                        buffInfos.ForEach(item =>
                                        {
                                            if (item.ByteBuffer != null)
                                                unit.ApplyNoneSkillBuff(item);
                                        });
                                    }
                                }
                            }
                            break;
                        case 3: // Type of Reward Gold
                            {
                                int tblIdx;

                                // Gold is based on the newest active wave's table gold times the
                                // capsule Value, e.g. 4000 × 2 adds 8000; with no active wave
                                // nothing is added but the panel still refreshes.
                                if (waveInfoList.Count > 0)
                                {
                                    tblIdx = waveInfoList[waveInfoList.Count - 1].tableIdx;

                                    if (Table.Manager.Inst.Reader.Mine.ContainsKey(tblIdx) == true)
                                    {
                                        TBL.Data.CMine mineData = Table.Manager.Inst.Reader.Mine[tblIdx];

                                        BigInteger rewardGold = new BigInteger(mineData.GetGold);
                                        rewardGold = rewardGold * data.Value;
                                        curUserGold = curUserGold + rewardGold;
                                    }
                                }

                                // refresh gold
                                GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_MAIN_PANEL);
                                if (null != go)
                                {
                                    DefenseBattleMainPanel panel = go.GetComponent<DefenseBattleMainPanel>();
                                    panel.SetGoldInfo(curUserGold, battleUnitList);
                                }
                            }
                            break;
                    }
                }
            }

            // Always resumes, which also ends the pause started by TryUseAdsCapsule after a failed
            // or skipped ad.
            PauseBattle(false);
        }

        /// <summary>
        /// Starts one ad at a time behind the isReqAds flag and shows the connecting panel until
        /// the ad callback closes it.
        /// </summary>
        private void ShowAds()
        {
            if (isReqAds == true)
            {
                return;
            }

            isReqAds = true;
            Global.Manager.UI.Panel.ShowConnectingPanel();

            ShowAdsMobileDevice();
        }

        /// <summary>
        /// Requests a rewarded video with GetAdsCapsuleEffect as the result callback and mutes the
        /// audio while it plays if BGM is enabled.
        /// </summary>
        private void ShowAdsMobileDevice()
        {
            Global.Platform.Ads.Show(GetAdsCapsuleEffect, "rewardedVideo", "iron");

            if (GameOption.Bgm)
            {
                Audio.volume = 0f;
            }
        }

        /// <summary>
        /// Invokes the ad callback directly with a success result, without showing an ad.
        /// </summary>
        private void ShowAdsUnityEditor()
        {
            // Edit mode -> Direct Call
            GetAdsCapsuleEffect(ADS_RESULT.SUCCESS);
        }

        /// <summary>
        /// Ad result handler: restores audio, closes the connecting panel, tells the player about a
        /// failed or skipped ad, applies the capsule only on SUCCESS and reopens ad requests.
        /// </summary>
        private void GetAdsCapsuleEffect(ADS_RESULT result)
        {
            if (GameOption.Bgm)
            {
                Audio.volume = 1f;
            }

            Global.Manager.UI.Panel.EndConnectingPanel();

            if (result == ADS_RESULT.FAILED)
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.AD_FREE_PANEL);
            }
            else if (result == ADS_RESULT.SKIPPED)
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, Global.Manager.UI.Util.UIText(Localization.KEY.UI_ETC_306));
            }

            // UseAdsCapsule is called for every result, so the battle resumes even when no reward
            // is given.
            UseAdsCapsule(result == ADS_RESULT.SUCCESS);

            // Cleared last so that a new ad request cannot start until this result has been
            // applied.
            isReqAds = false;
        }
    }
}
