/*
 * Runs the planet game mode. Each stage load builds enemies from a level-design table, spawns the
 * party and any standby characters, and refills a reusable PlanetBegin request that is sent only
 * when something worth reporting has changed. A per-frame coroutine advances dialogue, rage time
 * and a stage time limit. On END or FAIL it loads the next or previous stage, so Load is
 * re-entered in a loop for as long as the mode runs. Battle results go out as PlanetEnd requests
 * throttled by a shared counter, and server replies apply rewards, stone, candy and offline gains.
 * Stat overrides scale player units by grade, stats and a rage-mode level bonus, and subtract the
 * current stage's penalties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.BigInt;
using Core.Utils;
using App.Data;
using App.Enum;
using App.Net;
using App.Unit;
using Firebase.Analytics;
using Table;
using TBL.Data;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// GameMode subclass for GAME_MODE.PLANET. Its fields carry state from one stage load to the
    /// next, so values such as gainStone, paramMap and playTime persist between stages.
    /// </summary>
    public class Planet : GameMode
    {
        /// <summary>
        /// Reward list from a PlanetEnd reply whose isOpen is 1. It is held until the END state
        /// completes and is then applied and set back to null.
        /// </summary>
        private RewardList clearRewards;
        /// <summary>
        /// One request object reused on every Load. Its fields still hold the previously built
        /// values when Load compares the new total HP and rebirth stat against them to decide
        /// whether a send is needed.
        /// </summary>
        private PlanetBegin.Req planetBegin = new PlanetBegin.Req();
        /// <summary>
        /// True while a mimic is shown for the current stage. Load and OnBattleEnd close it and
        /// reset the flag before a new one can be shown.
        /// </summary>
        private bool isMimic;
        /// <summary>
        /// Dirty flag set by skill events, battle ends, forced loads, reborns and several stage
        /// checks. Load sends the begin request when it is true, and only a successful begin reply
        /// clears it.
        /// </summary>
        private bool isSendBegin = false;
        /// <summary>
        /// Monster-level reduction rebuilt in InitNPC from the shop buff plus a LEVEL_DOWN stat.
        /// </summary>
        private int passiveLevelDown = 0;
        /// <summary>
        /// Count of successful standby stone rolls. Load copies it into the request before
        /// InitStandBy rolls again, so a request carries the rolls from earlier loads. A successful
        /// begin reply resets it to 0.
        /// </summary>
        private int gainStone;
        /// <summary>
        /// Levels added to player units in maxHp, atk and def while rage time remains. It is read
        /// from CONST lazily on Load and defaults to 50 when the key is absent.
        /// </summary>
        private int rageModeLevelUp;
        /// <summary>
        /// Stage row for the current planet and stage. It supplies the map, the level design, the
        /// level offset and every stage penalty used by the stat overrides.
        /// </summary>
        private CPlanetStageData pDesc;
        /// <summary>
        /// Seconds of unpaused, non-idle ticks since the last Load. Load reports it as whole
        /// seconds and then resets it.
        /// </summary>
        private float playTime;

        /// <summary>
        /// paramMap
        /// key: char.idx
        /// value: data.param
        /// </summary>
        private StringMap<string> paramMap = new StringMap<string>();

        /// <summary>
        /// Passes GAME_MODE.PLANET to the base and sets the base field destX to 10.
        /// </summary>
        public Planet() : base(GAME_MODE.PLANET)
        {
            destX = 10;
        }
        /// <summary>
        /// A skill event that carries a non-null argument marks the next Load to send the begin
        /// request.
        /// </summary>
        public override void OnPcSkill(object sender, object argv = null)
        {   
            base.OnPcSkill(sender, argv);
            if (argv != null)
            {
                isSendBegin = true;
            }
        }
        #region PlaneBegin
        /// <summary>
        /// Sends the shared planetBegin request. The reborn path uses PushSync and the normal path
        /// uses Push. Both callbacks run OnBeginRecv with the matching forReborn flag first, then
        /// invoke onSuccess only when the result is "success", so isSendBegin and the other reply
        /// effects are already applied when onSuccess runs.
        /// </summary>
        public void SendPlanetBegin(bool forReborn, Action onSuccess = null)
        {
            if (forReborn == true)
            {
                Singleton<ApiTrans>.Inst.PushSync(planetBegin, delegate(string result, string reply, ReqBase reqBase) {
                    OnBeginRecv(result, reply, reqBase, true);
                    if (onSuccess != null && result == "success")
                    {
                        onSuccess();
                    }
                });
            }
            else
            {
                Singleton<ApiTrans>.Inst.Push(planetBegin, delegate(string result, string reply, ReqBase reqBase) {
                    OnBeginRecv(result, reply, reqBase, false);
                    if (onSuccess != null && result == "success")
                    {
                        onSuccess();
                    }
                });
            }
        }
        #endregion // PlanetBegin

        #region Load
        /// <summary>
        /// Sets up stage `no`. It resets cached stats and shop buffs, may jump to PvP, builds the
        /// map and units, then refreshes every planetBegin field. The begin request is sent at the
        /// end only if isSendBegin ended up true. InitPC must run before the total HP is read
        /// further down, because InitPC writes TotalHP.
        /// </summary>
        public void Load(int no)
        {
            ResetCachedCalcStats();
            Global.Data.User.ResetShopBuff();

            // Switches to the PvP scene once per pvpNext entry, and only when no clicked UI is
            // stacked. isUse is set first so later loads do not switch again. The stage setup
            // below still runs.
            if (Global.Data.User.pvpNext != null && Global.Data.User.pvpNext.isUse == false && 
                 0 == Global.Manager.UI.Panel.stackClickUI.Count)
            {
                Global.Data.User.pvpNext.isUse = true;
                Global.Manager.UI.Panel.LoadScene("PvP", false);
            }
            // Lazy initialisation that runs only while the value is 0. If the CONST value is
            // itself 0, it is read again on every Load.
            if (rageModeLevelUp == 0)
            {
                if (Singleton<Table.Manager>.Inst.Reader.CONST.ContainsKey("RAGEMODE_LEVEL_UP"))
                {
                    rageModeLevelUp = Convert.ToInt32(Singleton<Table.Manager>.Inst.Reader.CONST["RAGEMODE_LEVEL_UP"].Value);
                }
                else
                {
                    rageModeLevelUp = 50;
                }
            }

            stageNo = no;
            // stageId combines the current planet index and the stage number through PlanetUtil.
            stageId = PlanetUtil.ToStageId(Global.Data.User.CurrentPlanetIndex, stageNo);
            string param = "Planet_" + Global.Data.User.CurrentPlanetIndex;
            // Logs a stage-begin analytics event whose parameter name is "Planet_" plus the planet
            // index and whose value is the stage number.
            FirebaseAnalytics.LogEvent("Stage_Begin_Event", param, stageNo);
            isDanceStage = false;

            // pDesc must be set here, before InitNPC reads LevelID and LevelPlus and before any
            // stat override reads the stage penalties.
            pDesc = PlanetUtil.GetStageData(Global.Data.User.CurrentPlanetIndex, stageNo);
            bg.Load(pDesc.MapID, mainCam);

            // NPCs, then party PCs, then the helper are set up in this order. InitNPC looks up
            // unit 1008 among existing units, so on a first load it falls back to the player
            // stats.
            InitNPC();
            InitPC();
            InitHelper();

            // A mimic left over from the previous stage is closed here, before the code below
            // decides whether to show a new one.
            if (isMimic == true)
            {
                App.Unit.Mimic.Inst.Close(true);
                isMimic = false;
            }
            bEnd = false;
            // Reaching a stage above the user's MaxLv forces a send even if nothing else changed.
            isSendBegin = isSendBegin || Global.Data.User.MaxLv < stageNo;

            Global.Data.User.Stage = stageNo;
            Global.Manager.UI.Panel.SetStageInfo(stageNo);
            Global.Data.User.ApplyGameStats();
            // CheckLoadStage may set a scripted dialogue, and CheckRandDialogue returns early when
            // one is set, so a scripted dialogue takes priority over a random one.
            CheckLoadStage();
            CheckRandDialogue();
            OnLoad(stageNo);
            timers.AddTimer(0.2f, readyEvt);

            // MaxEnableLv is copied into Global.Info only while no rage time remains.
            if (RemainRageTime == 0)
            {
                Global.Info.MaxEnableLv = MaxEnableLv;
            }
            planetBegin.reborn = Global.Data.User.Reborn.count;
            planetBegin.stageNo = stageNo;
            // Total HP is sent as the text before its first '.', so "12345.67" becomes "12345".
            // Any difference from the last built value forces a send.
            string _total_hp = Global.Data.User.TotalHP.ToString().Split('.')[0];
            isSendBegin = isSendBegin || _total_hp != planetBegin.totalHp;
            planetBegin.totalHp = _total_hp;
            planetBegin.maxLv = Global.Info.MaxEnableLv;
            // Play time is truncated, so 37.9 seconds is reported as 37, and the counter then
            // restarts from 0.
            planetBegin.playTime = (int)playTime;
            playTime = 0;
            // stats
            {
                App.Net.Stats _stats = Global.Data.User.GetPlayerStats(0);
                // The rebirth-reward comparison reads the entry still held from the previous
                // request. The map is then cleared and refilled from the current stats, keyed by
                // each stat's name.
                isSendBegin = isSendBegin || planetBegin.stats[STATS.REBIRTH_REWARD.ToString()] != _stats[STATS.REBIRTH_REWARD];
                planetBegin.stats[STATS.REBIRTH_REWARD.ToString()] = _stats[STATS.REBIRTH_REWARD];
                planetBegin.stats.Clear();
                foreach (var kv in _stats)
                {
                    planetBegin.stats[kv.Key.ToString()] = kv.Value;
                }
            }
            // quest
            if (Global.Data.User.Helper != null)
            {
                int _lv = Global.Data.User.Helper.Level;
                planetBegin.quest = QuestReward.ToString().Split('.')[0];
                planetBegin.coolTime = QuestCoolTime;
                // Progress speed is the STAGE_PROGRESS_SPEED constant reduced by the offline
                // move-speed shop buff, which is cast to int. These quest fields are filled only
                // when a helper exists.
                planetBegin.speed = Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_PROGRESS_SPEED"].Value;
                planetBegin.speed -= (int)Global.Data.User.ShopBuff[SHOP_BUFF.MOV_SPD_OFFLINE_UP];
            }
            // Stage gold is sent as integer text, with everything from the first '.' onward
            // dropped.
            planetBegin.golds = StageGainGolds().ToString().Split('.')[0];

            // buffs
            planetBegin.buffs.Clear();
            // Each time buff's accumulated time is copied into the request and then zeroed, so the
            // next load reports only time gathered after this point.
            if (Global.Data.User.IsLoaded)
            {
                List<App.Net.Shop> _time_buffs = Global.Data.User.ShopTimeBuff;
                for (int i = 0; i < _time_buffs.Count; i++)
                {
                    App.Net.Shop _buff = _time_buffs[i];
                    planetBegin.AddBuffTime(_buff.Index, (int)_buff.TTL, (int)_buff.CoolTime, _buff.time);
                    _buff.time = 0;
                }
            }
            
            planetBegin.slots = Global.Data.User.Slots;
            // This value is the count from earlier loads. InitStandBy below may add more, and
            // those extra rolls go into the next request.
            planetBegin.gainStone = gainStone;
            // Assigns the guild check to isMimic. A guild mimic takes priority and discards any
            // pending egg index. Otherwise a pending egg index shows a mimic with that index and
            // is consumed by setting it to 0.
            if (isMimic = Global.Data.Guild.IsEnableMimic(stageNo))
            {
                Mimic.Inst.Show(Global.Data.User.StageReward[stageNo].MimicCandy, this);
                if (Global.Data.User.eggIdxLatest > 0)
                {
                    Global.Data.User.eggIdxLatest = 0;
                }
            }
            else if (Global.Data.User.eggIdxLatest > 0)
            {
                isMimic = true;
                Mimic.Inst.Show(Global.Data.User.eggIdxLatest, this);
                Global.Data.User.eggIdxLatest = 0;
            }
            // Standby characters spawn after the party, then the stage time limit restarts.
            InitStandBy();
            ResetGameTTL();

            // param
            planetBegin.param.Clear();

            // paramMap is never cleared, so it remembers each character's last Param across loads.
            // Only characters seen before whose Param has since changed are reported. A first
            // sighting is recorded but not sent.
            foreach (var kv in Global.Data.User.PC)
            {
                if (paramMap.ContainsKey(kv.Key) == true && paramMap[kv.Key] != kv.Value.Param)
                {
                    planetBegin.param[kv.Key] = kv.Value.Param;
                }
                paramMap[kv.Key] = kv.Value.Param;
            }

            // Reaching the reborn minimum stage, MaxEnableLv or the user's MaxLv each force a
            // send. Stage was set to stageNo earlier in Load.
            if (Global.Data.User.Stage.Equals(Global.Info.RebornMinStage))
            {
                isSendBegin = true;
            }
            if(Global.Data.User.Stage.Equals(Global.Info.MaxEnableLv))
            {
                isSendBegin = true;
            }
            if (Global.Data.User.Stage.Equals(Global.Data.User.MaxLv))
            {
                isSendBegin = true;
            }

            // The stage reserved for an automatic return also forces a send, so the server is up
            // to date before AutoReturnReservation runs.
            if (Global.Data.User.GetReturnReservation().isReturnReservation && Global.Data.User.GetReturnReservation().reservationStage.Equals(stageNo))
            {
                isSendBegin = true;
            }

            if (isSendBegin == true)
            {
                SendPlanetBegin(false);
            }

            // Runs after the begin request is queued. It may trigger a reborn when the reserved
            // stage has been reached.
            AutoReturnReservation(stageNo);
            Global.Manager.UI.Panel.RefreshMainPanelAlarm();
        }
        /// <summary>
        /// Handles a begin reply. Expired-time results reload the game. Any other failure leaves
        /// isSendBegin set, so the next Load retries the send. On success it applies stage rewards,
        /// stone, guild season state and offline rewards, or else it checks the event and fever
        /// popups. Exceptions are logged through AppLogger.
        /// </summary>
        protected void OnBeginRecv(string result, string reply, ReqBase reqBase, bool forReborn)
        {
            try
            {
                if (result == "__expire_api_time" || result == "__expired_time")
                {
                    GameManager.Inst.Reload();
                    return;
                }
                if (result != "success")
                {
                    return;
                }

                isSendBegin = false;
                gainStone = 0;
                // LastStageNo comes from the request rather than the current stage, because
                // another Load may have run before the reply arrived.
                LastStageNo = (reqBase as PlanetBegin.Req).stageNo;
                PlanetBegin.Ack _ack = NJson.Decode<PlanetBegin.Ack>(reply);
                // stage reward
                if (_ack.stageReward != null)
                {
                    Global.Data.User.ApplyStageReward(_ack.stageReward);
                }
                // stone
                if (_ack.stone != null)
                {
                    Global.Data.User.Assets[ASSET.STONE].SetCost(_ack.stone.value);
                }
                // guild season
                Global.Data.Guild.Season = _ack.season;
                // Guild season handling runs only when the user has a nonzero guild and a
                // non-empty guild UUID. State 3 sets the mimic-reward flag once. Popups for both
                // the reward and a new season appear only on the reborn path.
                if (Global.Data.User.Guild != 0 && Global.Data.User.GuildUUID != string.Empty)
                {
                    if (_ack.season.state == 3 && Global.Info.MimicReward == false && Global.Data.Guild.EnableMimicReward)
                    {
                        Global.Info.MimicReward = true;
                        if (forReborn == true)
                        {
                            Global.Manager.Battle.Now.OnSystemPopup(SYSTEMPOPUP_TYPE.MIMIC_REWARD, 0);
                        }
                    }
                    // A new season index, outside state 3, resets every candy asset listed in the
                    // GuildCandy table to "0". It records the index so the reset happens once per
                    // season.
                    if (Global.Info.MimicSeason != _ack.season.idx && _ack.season.state != 3)
                    {
                        Global.Info.MimicSeason = _ack.season.idx;
                        if (forReborn == true)
                        {
                            Global.Manager.Battle.Now.OnSystemPopup(SYSTEMPOPUP_TYPE.MIMIC_NOTIFY, 0);
                        }
                        foreach (var kv in Singleton<Table.Manager>.Inst.Reader.GuildCandy)
                        {
                            ASSET _asset = (ASSET)kv.Value.CandyID;
                            Global.Data.User.Assets[_asset].SetCost("0");
                        }
                    }
                }
                // With offline rewards, the reborn path applies them at once with false. The
                // normal path waits one second in a coroutine started on GameManager.
                if (_ack.offs != null)
                {
                    if (forReborn == true)
                    {
                        Global.Data.User.ApplyOffReward(_ack.offs, false);
                    }
                    else
                    {
                        GameManager.Inst.StartCoroutine(WaitForShowOffReward(_ack.offs));
                    }
                }
                else
                {
                    EventUtil.ShowEventPopupConditionally();
                    // Fever-package expiry is checked only while the main panel is active and the
                    // account info panel is not.
                    if (Global.Manager.UI.Panel.IsActive(UI_PANEL.MAIN_PANEL) == true
                        && Global.Manager.UI.Panel.IsActive(UI_PANEL.ACCOUNT_INFO_PANEL) == false)
                    {
                        DateTime date = Global.Utils.ToLocalTime();

                        bool isActiveGoldFever = false;
                        bool isActivePetfoodFever = false;
                        // Each flag is cleared once its period package is found expired, so the
                        // expiry is handled only once. The pet food check uses billing item 278
                        // and the local time.
                        if (Global.Info.IsUsePeriodGoldFeverPackage == true
                            && EventUtil.IsGoldFeverBillingItemsExpired() == true)
                        {
                            isActiveGoldFever = true;
                            Global.Info.IsUsePeriodGoldFeverPackage = false;
                        }
                        if (Global.Info.IsUsePeriodPetfoodFeverPackage == true
                            && EventUtil.CheckPeriodBillingItemExpired(278, date) == true)
                        {
                            isActivePetfoodFever = true;
                            Global.Info.IsUsePeriodPetfoodFeverPackage = false;
                        }
                        // When either package expired, new bonus dates are fetched and the monthly
                        // VIP popup is shown. The last two arguments say which package expired:
                        // gold alone passes (true, true, false), and both pass (true, true, true).
                        if (isActiveGoldFever == true
                            || isActivePetfoodFever == true)
                        {
                            getBilligPeriodBonusDate.Req req = new getBilligPeriodBonusDate.Req();
                            Singleton<ApiTrans>.Inst.Push(req, delegate (string _result, string _reply, ReqBase _reqBase) {
                                if (_result == "success")
                                {
                                    getBilligPeriodBonusDate.Ack ack = NJson.Decode<getBilligPeriodBonusDate.Ack>(_reply);
                                    Global.Data.User.GoldFeverBonusDate = ack.goldFeverDate;
                                    Global.Data.User.PetFoodFeverBonusDate = ack.petFoodFeverDate;
                                    Global.Data.User.GoldFeverUpgradeBonusDate = ack.goldFeverUpgradeDate;
                                    if (isActiveGoldFever == true && isActivePetfoodFever == false)
                                    {
                                        EventUtil.ShowMonthlyVipPopup(true, true, false);
                                    }
                                    else if (isActiveGoldFever == false && isActivePetfoodFever == true)
                                    {
                                        EventUtil.ShowMonthlyVipPopup(true, false, true);
                                    }
                                    else if (isActiveGoldFever == true && isActivePetfoodFever == true)
                                    {
                                        EventUtil.ShowMonthlyVipPopup(true, true, true);
                                    }
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);
            }
        }
        /// <summary>
        /// After a one-second wait, applies the offline reward with true. If offline progress
        /// passed the current stage, it re-enters Load at offs.stageNo, which can send another
        /// begin request.
        /// </summary>
        protected IEnumerator WaitForShowOffReward(CheckOffReward.Ack offs)
        {
            yield return new WaitForSeconds(1);
            Global.Data.User.ApplyOffReward(offs, true);
            if (Global.Data.User.Stage < offs.stageNo)
            {
                Load(offs.stageNo);
            }
        }
        #endregion //Load
        /// <summary>
        /// Spawns the party. Existing units are Reset and reused, and missing ones are taken from
        /// the pool and initialised as idle. MaxOffHP of each unit is summed into TotalHP. Units
        /// enter rage mode when more than 2 seconds of rage remain. The camera moves to the largest
        /// x among newly allocated units; if every unit was reused, it keeps the starting value
        /// -10.
        /// </summary>
        protected void InitPC()
        {
            float _max_pos = -10;
            BigInteger _off_hp = (BigInteger)0f;
            foreach (var kv in Global.Data.User.PC)
            {
                // Party members are never standby units. InitStandBy sets the flag only for
                // characters outside the party.
                kv.Value.IsStandBy = false;
                App.Unit.PC _pc = null;
                if ((_pc = ctrlList.GetPC(kv.Key) as App.Unit.PC) != null)
                {
                    _pc.Reset(this);
                    if (remainRageTime > 2f)
                    {
                        _pc.BeginRageMode(remainRageTime);
                    }
                    _off_hp += MaxOffHP(_pc.Data);
                }
                else
                {
                    _pc = Global.Pool.AllocPC(kv.Key);
                    _pc.Init(kv.Value, this);
                    _pc.SetAni(UNIT_ANI.IDLE);
                    if (remainRageTime > 2f)
                    {
                        _pc.BeginRageMode(remainRageTime);
                    }
                    ctrlList.AddUnit(_pc);
                    if (_max_pos < _pc.Position.x)
                    {
                        _max_pos = _pc.Position.x;
                    }
                    _off_hp += MaxOffHP(_pc.Data);
                }
            }
            Global.Data.User.TotalHP = _off_hp;
            MoveCamera(_max_pos, true);
        }
        /// <summary>
        /// Builds the enemies. Monster level is stageNo + LevelPlus minus the reductions, with a
        /// minimum of 1: stage 120, LevelPlus 5, shop buff 3 and stat 2 give 120. If the
        /// level-design row is missing, it returns after computing the level and spawns nothing.
        /// </summary>
        protected void InitNPC()
        {
            CStageData _stage_data = Singleton<Table.Manager>.Inst.Reader.StageData[stageNo];
            int _level_design_id = pDesc.LevelID;
            monLv = stageNo + pDesc.LevelPlus;
            passiveLevelDown = (int)Global.Data.User.ShopBuff[SHOP_BUFF.MON_LVL_DOWN];
            App.Unit.PC _magician = null;
            // When unit 1008 is already on the field, its own LEVEL_DOWN stat is used. Otherwise
            // the player stats for 0 supply it.
            if ((_magician = GetUnit(1008) as App.Unit.PC) != null)
            {
                passiveLevelDown += (int)_magician.Data.GameStats[STATS.LEVEL_DOWN];
            }
            else
            {
                passiveLevelDown += (int)Global.Data.User.GetPlayerStats(0)[STATS.LEVEL_DOWN];
            }
            monLv -= passiveLevelDown;
            if (monLv <= 0)
                monLv = 1;

            if (Singleton<Table.Manager>.Inst.Reader.PlanetLevelDesign.ContainsKey(_level_design_id) == false)
                return;

            CPlanetLevelDesign _level_design = Singleton<Table.Manager>.Inst.Reader.PlanetLevelDesign[_level_design_id];
            Dictionary<int, int> _pos_cnt = new Dictionary<int, int>();
            Dictionary<int, int> _pos_idx = new Dictionary<int, int>();
            // First pass counts the non-zero IDs at each position, so Spawn knows how many units
            // share a spot. Entries with ID 0 are skipped in both passes.
            for (int i = 0; i < _level_design.IDLength; ++i)
            {
                if (_level_design.ID(i) == 0)
                    continue;

                int _pos = _level_design.POS(i);
                if (_pos_cnt.ContainsKey(_pos) == false)
                {
                    _pos_cnt[_pos] = 0;
                }
                _pos_cnt[_pos]++;
            }

            this.npcNum = 0;
            for (int i = 0; i < _level_design.IDLength; ++i)
            {
                if (_level_design.ID(i) == 0)
                    continue;

                int _pos = _level_design.POS(i);
                if (_pos_idx.ContainsKey(_pos) == false)
                {
                    _pos_idx[_pos] = 0;
                }
                App.Data.NPC _data = new App.Data.NPC(_level_design.ID(i), monLv, UNIT_GROUP.ENEMY);
                App.Unit.NPC _npc = Global.Pool.NPC.GetObject(_data.Idx);
                _npc.Init(_data, this);
                // Spawn receives the position, the slot index and the slot count. Three enemies at
                // position 2 spawn as (2,0,3), (2,1,3) and (2,2,3).
                _npc.Spawn(_pos, _pos_idx[_pos], _pos_cnt[_pos]);
                ctrlList.AddUnit(_npc);
                _pos_idx[_pos]++;
                this.npcNum++;
            }
        }

        /// <summary>
        /// After the base setup, the helper checks its gain bonus only when a helper exists and no
        /// rage time remains.
        /// </summary>
        protected override void InitHelper()
        {
            base.InitHelper();
            if (helper == null)
                return;
            if (remainRageTime > 0)
                return;

            helper.CheckGainBonus();
        }

        /// <summary>
        /// Adds standby characters for characters not in the party, except on bonus stages. For
        /// each standby skill of level 1 or higher that has a table row, type 3 spawns the
        /// character outright; character 1007 is skipped once the stage reaches MaxEnableLv. Other
        /// types roll against a success rate: type 1 adds a stone and type 2 spawns the character.
        /// A character whose skills succeed more than once is added once per success.
        /// </summary>
        protected void InitStandBy()
        {
            if (IsBonusStage == true)
                return;

            Dictionary<string, App.Net.Character>.Enumerator it = Global.Data.User.CharacterInven.GetEnumerator();
            List<string> standby_char = new List<string>();
            while (it.MoveNext())
            {
                KeyValuePair<string, App.Net.Character> _kv = it.Current;
                if (Global.Data.User.PC.ContainsKey(_kv.Value.idx))
                    continue;

                Dictionary<string, Skill>.Enumerator it_standby = _kv.Value.standby.GetEnumerator();
                while (it_standby.MoveNext())
                {
                    Skill t_standby = it_standby.Current.Value;
                    if (t_standby.level < 1)
                        continue;

                    if (Singleton<Table.Manager>.Inst.Reader.Standby.ContainsKey(t_standby.idx) == false)
                        continue;

                    CStandby _st = Singleton<Table.Manager>.Inst.Reader.Standby[t_standby.idx];
                	if (_st.Type == 3)
                    {
                        if (_st.CharIdx == 1007)
                        {
                            if(Global.Data.User.Stage >= Global.Info.MaxEnableLv)
                            {
                                continue;
                            }
                        }
                        standby_char.Add(_kv.Key);
                        continue;
                    }

                    // The rate is scaled to parts per 10000. Parameters 0.1 and 0.02 at level 6
                    // give (0.1 + 0.1) × 10000 = 2000. The roll is an int in 1..9999, so rolls up
                    // to 2000 succeed.
                    int _rate = (int)((_st.Parameter(0) + _st.Parameter(1) * (t_standby.level - 1)) * 10000);
                    int _rand = UnityEngine.Random.Range(1, 10000);
                    if(_rate < _rand)
                        continue;

                    switch (_st.Type)
                    {
                        case 1:     // Stone
                        {
                            gainStone++;
                            break;
                        }
                        case 2:     // CharIdx
                        {
                            standby_char.Add(_kv.Key);
                            break;
                        }
                    }
                }
            }

            for (int i = 0; i < standby_char.Count; i++)
            {
                string _key = standby_char[i];
                App.Net.Character _char = Global.Data.User.CharacterInven[_key];
                // The PC data wrapper is created lazily and stored in the inventory character's
                // Tag, so later loads reuse the same data object.
                if (_char.Tag == null)
                {
                    _char.SetTag(new App.Data.PC(_char));
                }
                App.Data.PC _pc = _char.Tag as App.Data.PC;
                _pc.IsStandBy = true;

                App.Unit.PC _t_pc = null;
                // Reuses a unit already on the field or allocates one from the pool. Either way it
                // is placed through SpawnStandby.
                if ((_t_pc = ctrlList.GetPC(_pc.Idx) as App.Unit.PC) != null)
                {
                    _t_pc.Reset(this);
                    _t_pc.SpawnStandby();
                }
                else
                {
                    _t_pc = Global.Pool.AllocPC(_pc.Idx);
                    _t_pc.Init(_pc, this);
                    _t_pc.SpawnStandby();
                    ctrlList.AddUnit(_t_pc);
                }
            }

            if(Helper != null)
            {
                // The helper's stone flag reflects every unacknowledged stone, including rolls
                // from earlier loads.
                Helper.GainStone = gainStone > 0;
            }
        }
        protected static bool isAdsRewarded = false;

        protected override void OnReady(object sender, WaitTimer.eState _st)
        {
            base.OnReady(sender, _st);
        }

        private void SaveStillImageView(bool isAlreadyView)
        {
            // Stores whether the still image was viewed as 1 or 0 under a PlayerPrefs key.
            PlayerPrefs.SetInt("StillImageView", isAlreadyView ? 1 : 0);
        }

        private bool GetStillImageView()
        {
            // PlayerPrefs.GetInt returns 0 for a missing key, so an unset preference reads as not
            // viewed.
            int _pref = PlayerPrefs.GetInt("StillImageView");
            bool hasViewed = _pref == 1;
            return hasViewed;
        }

        /// <summary>
        /// Frame loop of the mode. The still-image timer runs even while paused. A pause stops
        /// helper work and skips everything else. IDLE frames skip time counting. When the stage
        /// time limit runs out, the state becomes FAIL and is handled in the same frame.
        /// </summary>
        protected override IEnumerator GetNextTick()
        {
            while (true)
            {
                yield return null;
                if (IsShowStill == true)
                {
                    CheckImageExpire();
                }
                if (bPause == true)
                {
                    if (Helper != null)
                        Helper.HelperWorking(false);
                    continue;
                }

                if (State == STAGE_STATE.IDLE)
                    continue;

                playTime += deltaTime;

                gameTTL -= deltaTime;
                if (gameTTL < 0)
                {
                    State = STAGE_STATE.FAIL;
                    ResetGameTTL();
                }

                switch (State)
                {
                    // Dance stages step dialogue once per frame and mark isDanceStage, so a
                    // dance-stage loss still reports a PlanetEnd.
                    case STAGE_STATE.DANCE:
                        {
                            if (pDialogue != null)
                            {
                                if (pDialogue.MoveNext() == false)
                                {
                                    pDialogue = null;
                                }
                            }
                            Works();
                            isDanceStage = true;
                            break;
                        }
                    // Battle and jump frames also count down rage time through CheckRageMode.
                    case STAGE_STATE.BATTLE:
                    case STAGE_STATE.JUMP:
                        {
                            if (pDialogue != null)
                            {
                                if (pDialogue.MoveNext() == false)
                                {
                                    pDialogue = null;
                                }
                            }
                            Works();
                            CheckRageMode();
                            break;
                        }
                    // If a still image is pending, END first shows it: the state becomes IMAGE and
                    // returns to END when the image expires. With no image left, it applies any
                    // held clear rewards and loads the next stage. At the PlanetStage_Max constant
                    // it reloads the same stage instead.
                    case STAGE_STATE.END:
                        {
                            if (pImageList == null)
                            {
                                State = STAGE_STATE.IDLE;
                                OnEnd(stageNo, true, null);
                                if (clearRewards != null)
                                {
                                    Global.Box.Arms.ApplyRewardList(clearRewards);
                                    clearRewards = null;
                                }
                                CheckEnablePC();
                                if (stageNo < Singleton<Table.Manager>.Inst.Reader.CONST["PlanetStage_Max"].Value)
                                {
                                    Load(stageNo + 1);
                                }
                                else
                                {
                                    Load(stageNo);
                                }
                            }
                            else
                            {
                                ShowImage(STAGE_STATE.END);
                            }
                            break;
                        }
                    // Failing drops back one stage, but not below 1, so a failure on stage 1
                    // reloads stage 1.
                    case STAGE_STATE.FAIL:
                        {
                            State = STAGE_STATE.IDLE;
                            pDialogue = null;
                            OnEnd(stageNo, false, null);
                            Load(Mathf.Max(1, stageNo - 1));
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Each enemy death grants an equal share of the stage gold: 1000 gold with 4 enemies gives
        /// 250 per kill. The share is also recorded in AssetApplyGold for a later sync. Deaths of
        /// non-NPC units are ignored.
        /// </summary>
        protected override void OnUnitDead(App.Unit.GameUnit unit)
        {
            if (unit.GENERIC != UNIT_GENERIC.NPC_UNIT)
                return;

            BigInteger _gold = StageGainGolds() / (BigInteger)NpcNum;
            Global.Data.User.Assets[ASSET.GOLD].Calculator(_gold);
            AssetApplyGold.Inst.Add(1, unit.Data.Idx, _gold.ToNet(), 0);
        }

        /// <summary>
        /// Closes any mimic, passing true on a loss. Losses outside dance stages send nothing. Wins
        /// on stages with a weekly raid value (_b or _m above 0) send every time. Other wins
        /// decrement the shared PlanetEnd.count and send only when it reaches 0 or on a dance
        /// stage. With a ScenarioEndDelay of 5, the fifth win after a reset sends.
        /// </summary>
        protected override void OnBattleEnd(bool pcWin)
        {
            if (isMimic == true)
            {
                Mimic.Inst.Close(!pcWin);
                isMimic = false;
            }
            base.OnBattleEnd(pcWin);
            if (pcWin == false && isDanceStage == false)
            {
                return;
            }

            // 주간레이드.
            bool hasWeekRaid = false;
            if (pcWin == true && Global.Data.User.StageReward.ContainsKey(stageNo) == true)
            {
                App.Net.StageReward _sreward = Global.Data.User.StageReward[stageNo];
                hasWeekRaid = _sreward._b > 0 || _sreward._m > 0;
            }

            if (pcWin == true && hasWeekRaid == false)
            {
                if (--PlanetEnd.count > 0 && isDanceStage == false) // check interval.
                {
                    return;
                }
            }
            PlanetEnd.count = GameManager.Inst.ScenarioEndDelay;

            PlanetEnd.Req _req = new PlanetEnd.Req();
            _req.reborn     = Global.Data.User.Reborn.count;
            _req.stageNo    = stageNo;
            _req.bClear     = (pcWin==true)?1:0;
            _req.bDance     = (isDanceStage==true)?1:0;
            // goldSync is null when a sync happened in the last 5 seconds or when no gold actions
            // are pending.
            _req.goldSync   = SyncForGolds(false);
            // Marks the next Load to send a fresh begin request after this end report.
            isSendBegin     = true;
            Singleton<ApiTrans>.Inst.Push(_req, OnEndRecv);
        }

        /// <summary>
        /// Handles a PlanetEnd reply. On failure it forces a reload to the requested stage, but
        /// only for a cleared stage beyond NowMax that has a reward row. On success, box rewards
        /// with isOpen 1 are held until the END state finishes, others are applied at once, and a
        /// candy asset is set when present.
        /// </summary>
        protected void OnEndRecv(string result, string reply, ReqBase reqBase)
        {
            PlanetEnd.Req _req = reqBase as PlanetEnd.Req;
            if (result != "success")
            {
                if (stageNo <= Global.Data.User.NowMax || _req.bClear == 0)
                    return;

                if (GetPlanetReward(stageNo).ByteBuffer == null)
                    return;

                // embeded load process
                LoadForce(_req.stageNo);
                return;
            }

            PlanetEnd.Ack _ack = NJson.Decode<PlanetEnd.Ack>(reply);
            if (_ack.boxID != 0)
            {
                if (_ack.isOpen == 1)
                {
                    clearRewards = _ack.rewardList;
                }
                else
                {
                    Global.Box.Arms.ApplyRewardList(_ack.rewardList);
                }
            }
            if (_ack.candy != null)
            {
                Global.Data.User.Assets[(ASSET)_ack.candy.idx].SetCost(_ack.candy.value);
            }
        }

        /// <summary>
        /// Stops timers, sets IDLE and clears every unit except PCs. After one second it sets
        /// stageNo to one below the target and switches to END, so the next frame's END branch
        /// loads the target stage. LoadForce(30) leads to Load(30), after any pending still image.
        /// </summary>
        public override void LoadForce(int stageNo, bool bOffMove = false)
        {
            isSendBegin     = true;
            State = STAGE_STATE.IDLE;
            timers.CancelAllTimer(false);
            ClearWithoutPC(true);
            timers.AddTimer(1f, delegate(object param, WaitTimer.eState st) {
                this.stageNo    = stageNo - 1;
                State           = STAGE_STATE.END;
                InitPC();
            });
        }

        public override void RunAway()
        {
            // Retreats one stage through LoadForce: from stage 10 the END branch loads stage 9.
            LoadForce(stageNo - 1);
        }

        /// <summary>
        /// Returns to the stage scene after a reborn. It resumes play, shows the returned panel
        /// (the auto-end variant when a return reservation is active or requested), and opens the
        /// share panel when CheckFacebook accepts the party level read before the scene load
        /// together with the level after it.
        /// </summary>
        public void Reborn(int stageNo, BigInteger reward, bool is_return_reservation = false)
        {
            isSendBegin     = true;
            State = STAGE_STATE.IDLE;
            Resume();
            int _pre_lv         = Global.Data.User.PartyLv;
            Global.Manager.UI.Panel.LoadStageScene(true);

            if (Global.Data.User.GetReturnReservation().isReturnReservation || is_return_reservation)
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RETRUNED_PANEL, reward, RetrunedPanel.ReturnedPanelType.AutoEndMode);
            }
            else
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RETRUNED_PANEL, reward);
            }

            if (Global.Manager.UI.Panel.CheckFacebook(0, _pre_lv, Global.Data.User.PartyLv))
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.FACEBOOK_SHARE_PANEL,
                    FackbookSharePanel.TYPE.PARTY_LV, Global.Data.User.PartyLv);
            }
        }

        /// <summary>
        /// Zero when stage + 1 is below RebornMinStage. With s = (stage + 1) ×
        /// REBORN_PLANET_REWARD_PAR1, the reward is PAR1 + PAR2 × min(s, PAR4)^PAR3. Beyond PAR4, a
        /// second curve built from the _1 constants is added. Then s × PAR0 is added, the total is
        /// divided by REBORN_PLANET_REWARD_PAR2, multiplied by 1 plus the REBIRTH_REWARD stat of
        /// 2001, and doubled on request. With planet factors 1 and 1, PAR1 10, PAR2 2, PAR3 1, PAR4
        /// 100, PAR0 0, stage 49 and stat 0.5: s = 50, 10 + 100 = 110, then 165, and 330 when
        /// doubled.
        /// </summary>
        public override BigInteger RebornReward(int stage, bool isDoubleReward,bool x10Buff)
        {
            if (stage + 1 < Global.Info.RebornMinStage)
                return (BigInteger)0f;
            float _par1     = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_PLANET_REWARD_PAR1"].Value;
            float _par2     = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR1"].Value;
            float _par3     = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR2"].Value;
            float _par4     = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR3"].Value;
            float _par5     = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR4"].Value;
            float _stage    = (float)(stage + 1) * _par1;
            double _result  = _par2 + (_par3 * Mathf.Pow((_stage > _par5) ? _par5 : _stage, (float)_par4));
            if (_par5 < _stage)
            {
                _par2 = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR1_1"].Value;
                _par3 = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR2_1"].Value;
                _par4 = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR3_1"].Value;
                _par5 = Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR4_1"].Value;
                _result += _par2 + (_par3 * Mathf.Pow(_stage - _par5, (float)_par4));
            }
            _result += _stage * Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_REWARD_PAR0"].Value;
            _result /= Singleton<Table.Manager>.Inst.Reader.CONST["REBORN_PLANET_REWARD_PAR2"].Value;

            App.Net.Stats _stat = Global.Data.User.GetPlayerStats(2001);
            float _val = 0f;
            if (_stat.ContainsKey(STATS.REBIRTH_REWARD))
            {
                _val = _stat[STATS.REBIRTH_REWARD];
            }
            else if(_stat.ContainsKey(STATS.REBIRTH_REWARD))
            {
                _val = _stat[STATS.REBIRTH_REWARD];
            }
            _result *= 1 + _val;
            if (isDoubleReward == true)
            {
                _result *= 2;
            }
            return new BigInteger((BigInteger)_result);
        }

        public override void PCLevelUpEvent(int charIdx, int level, int type)
        {
            // Type 1 goes to the base handler. Any other type only notifies the helper, when one
            // exists.
            if (type == 1)
            {
                base.PCLevelUpEvent(charIdx, level, type);
            }
            else
            {
                if (helper != null)
                {
                    helper.OnLevelUp();
                }
            }
        }

        /// <summary>
        /// Does nothing while a dialogue is running, so an active dialogue is not replaced.
        /// Otherwise it clears dialogue and image state, and when the stage has a reward row it
        /// loads that row's dialogue and still image by ID from the generated tables. The image is
        /// shown later, by the END state.
        /// </summary>
        protected override void CheckLoadStage()
        {
            if (pDialogue != null)
                return;

            startTime = 0;
            pDialogueList = null;
            pDialogue = null;
            pImageList = null;
            CPlanetStageReward _reward = GetPlanetReward(stageNo);
            if (_reward.ByteBuffer == null)
                return;
            if (Singleton<Table.Manager>.Inst.GenData.Dialogue.ContainsKey(_reward.DialogueID) == true)
            {
                pDialogueList = Singleton<Table.Manager>.Inst.GenData.Dialogue[_reward.DialogueID];
                pDialogue = BeginDialogue();
                dialgueIdx = 0;
            }
            if (Singleton<Table.Manager>.Inst.GenData.StillImage.ContainsKey(_reward.ImageID) == true)
            {
                pImageList = Singleton<Table.Manager>.Inst.GenData.StillImage[_reward.ImageID];
            }
        }

        /// <summary>
        /// Rolls a random dialogue only after enough reborns and when none is set. A rate of 0.05
        /// becomes 500, and the first ArmBox roll must be at most 500. A second roll picks the
        /// dialogue by modulo over the list. Any speaker outside the party cancels it, except
        /// speaker 3001 when a helper exists. Exceptions are logged through AppLogger.
        /// </summary>
        protected void CheckRandDialogue()
        {
            try
            {
                if (pDialogue != null || Global.Data.User.Reborn.count < Singleton<Table.Manager>.Inst.Reader.CONST["Rand_Dialogue_Need_Reborn"].Value)
                    return;

                isRandomDialogue = false;
                int _l_rand = Global.Manager.Random.ArmBox;
                int _rate = (int)(Singleton<Table.Manager>.Inst.Reader.CONST["Rand_Dialogue_Rate"].Value * 10000);
                if (_rate < _l_rand)
                    return;

                _l_rand = Global.Manager.Random.ArmBox;
                int _idx = _l_rand % Singleton<Table.Manager>.Inst.GenData.RandDialogue.Count;

                int _dialogue_id = Singleton<Table.Manager>.Inst.GenData.RandDialogue[_idx];
                Table.Ganerate.DialogueList _dialog = Singleton<Table.Manager>.Inst.GenData.Dialogue[_dialogue_id];

                for (int i = 0; i < _dialog.Count; i++)
                {
                    CDialogue _d = _dialog[i];
                    if (_d.CharacterID == 3001 && Global.Data.User.Helper != null) // special condidtion
                        continue;

                    if (Global.Data.User.PC.ContainsKey(_d.CharacterID) == false)
                    {   // disable.
                        return;
                    }
                }

                pDialogueList = _dialog;
                pDialogue = BeginDialogue();
                isRandomDialogue = true;
                dialgueIdx = 0;
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        public GameObject StillImage { get; set; }
        /// <summary>
        /// Only the first image entry is used. Its Sustain sets the display time, and the state to
        /// restore afterwards is remembered in nextSt.
        /// </summary>
        protected void ShowImage(STAGE_STATE next)
        {
            IsShowStill = true;
            State = STAGE_STATE.IMAGE;
            imageTime = pImageList[0].Sustain;
            Global.Manager.UI.Panel.ShowStillImg(pImageList[0]);

            nextSt = next;
        }
        /// <summary>
        /// Counts the image time down each frame, even while paused. Once it drops below 0, the
        /// image is closed, pImageList is cleared and the remembered state is restored.
        /// </summary>
        protected void CheckImageExpire()
        {
            imageTime -= deltaTime;
            if (imageTime < 0)
            {
                Global.Manager.UI.Panel.CloseStillImg();
                pImageList = null;
                State = nextSt;
                IsShowStill = false;
            }
        }


        /// <summary>
        /// 탭했을 때만 호출되므로 Click-able 체크
        /// </summary>
        public void StopStillImage()
        {
            if (pImageList[0].Clickable < 1)
                return;

            Global.Manager.UI.Panel.CloseStillImg();
            pImageList = null;
            State = nextSt;
            IsShowStill = false;
        }

        /// <summary>
        /// A non-null list means the END state must show an image before it can finish the stage.
        /// </summary>
        protected Table.Ganerate.StillImageList pImageList;
        protected float imageTime = 0f;
        protected STAGE_STATE nextSt;
        /// <summary>
        /// Seconds of rage left. While above 0 it raises player stat levels and applies rage to
        /// newly spawned units. CheckRageMode lowers it only in BATTLE and JUMP frames.
        /// </summary>
        protected float remainRageTime = 0;
        public float RemainRageTime{ get { return remainRageTime; } }

        /// <summary>
        /// Regenerates rage counts from elapsed real seconds. Full-rage mode returns the maximum
        /// directly. At the cap, only `last` is updated, so no time builds up while full. Otherwise
        /// elapsed seconds are added to `time`, whole cooldowns convert to counts and the remainder
        /// is kept. A cooldown of 600 minus a 60 buff is 540, so time 1200 adds 2 counts and leaves
        /// 120. Reaching the cap sets count to the maximum and time to 0.
        /// </summary>
        protected override int GetRageCount()
        {
            Rage _rage = Global.Data.User.Rage;
            int _max_rage = (int)Singleton<Table.Manager>.Inst.Reader.CONST["RAGEMODE_GAUGE_COUNT"].Value;

            long secs = Global.Utils.Secs();
            if (Global.Info.FullRageMode)
            {
                return _max_rage;
            }

            if (secs == _rage.last)
            {
                return _rage.count;
            }
            else if (_rage.count >= _max_rage)
            {
                _rage.last = Global.Utils.Secs();
                return _rage.count;
            }

            long diff = secs - (long)_rage.last;
            _rage.time += diff;
            _rage.last = secs;

            int _cool_time = (int)Singleton<Table.Manager>.Inst.Reader.CONST["RAGEMODE_GAUGE_COOLTIME"].Value;
            _cool_time -= (int)Global.Data.User.ShopBuff[SHOP_BUFF.RAGE_COOL_DOWN];
            int _sec = Mathf.FloorToInt((long)_rage.time / _cool_time);
            if (_sec < 1)
                return _rage.count;

            _rage.count += _sec;
            _rage.time -= _sec * _cool_time;

            if (_rage.count >= _max_rage)
            {
                _rage.count = _max_rage;
                _rage.time = 0;
            }

            return _rage.count;
        }

        /// <summary>
        /// Progress toward the next rage count as a percentage: time 270 out of a 540 cooldown
        /// returns 50. It returns 0 when time is 0.
        /// </summary>
        protected override float GetRageGuage()
        {
            Rage _rage = Global.Data.User.Rage;
            if (_rage.time == 0)
                return 0f;

            float _cool_time = Singleton<Table.Manager>.Inst.Reader.CONST["RAGEMODE_GAUGE_COOLTIME"].Value;
            _cool_time -= (int)Global.Data.User.ShopBuff[SHOP_BUFF.RAGE_COOL_DOWN];
            return ((long)_rage.time / _cool_time) * 100f;
        }

        /// <summary>
        /// Starts rage only with a stored count, in the BATTLE state, and when no rage is active.
        /// The duration is the CONST value plus the shop buff. Summons and standby units are
        /// skipped, and each unit's exception is logged so the rest still get a chance. One count
        /// is spent if at least one unit entered rage, however many did.
        /// </summary>
        public override void BeginRageMode(App.Unit.GameUnit dummy)
        {
            if (RageCount < 1 || State != STAGE_STATE.BATTLE || remainRageTime > 0f)
                return;

            remainRageTime = Singleton<Table.Manager>.Inst.Reader.CONST["RAGEMODE_DURATION"].Value;
            remainRageTime += (float)Global.Data.User.ShopBuff[SHOP_BUFF.RAGE_TIME_UP_SCENARIO];

            int _success_count = 0;
            Rage _rage = Global.Data.User.Rage;
            UnitList _pc_list = GetUnitList(UNIT_GROUP.PLAYER);
            for (int i = 0; i < _pc_list.Count; i++)
            {
                try
                {
                    App.Unit.GameUnit _pc = _pc_list[i];
                    if (_pc.IsSummon == true || _pc.Data.IsStandBy == true)
                        continue;

                    if (_pc.BeginRageMode(remainRageTime) == true)
                    {
                        _success_count++;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (_success_count > 0)
            {
                _rage.count--;
            }
        }

        protected void CheckRageMode()
        {
            if (remainRageTime == 0)
                return;

            // Clamping to 0 keeps the exact-zero checks in Load and CheckRageMode valid.
            remainRageTime -= DeltaTime;
            if (remainRageTime < 0)
            {
                remainRageTime = 0;
            }
        }

        /// <summary>
        /// Seconds timestamp of the last sync attempt, used by SyncForGolds to allow at most one
        /// attempt per 5 seconds.
        /// </summary>
        private long prevSyncTime;
        /// <summary>
        /// Builds a gold-sync request from a clone of the pending AssetApplyGold actions. It
        /// returns null within 5 seconds of the last attempt or when no actions are pending; the
        /// timestamp is updated even for an empty attempt. Helper data is added when the helper
        /// level differs from the level stored in the request. With bForce, it registers a
        /// notification when an INVEN_RECV action exists, pushes the request itself and returns
        /// null. Otherwise it returns the request for the caller to attach.
        /// </summary>
        public AssetApplyGold.Req SyncForGolds(bool bForce = false)
        {
            long _now = Global.Utils.Secs();
            if (_now < prevSyncTime + 5)
            {
                return null;
            }
            prevSyncTime = _now;
            AssetApplyGold.Req req = AssetApplyGold.Inst.Clone();
            if (req.actions.Count < 1)
                return null;
            req.golds = Global.Data.User.Assets[ASSET.GOLD].Value.ToNet();
            if (helper != null && req.HelperLv != helper.Data.Level)
            {
                req.helper = new AssetApplyGold.Req.Helper();
                req.helper.golds = StageGainGolds().ToString().Split('.')[0];
                req.helper.quest = QuestReward.ToString().Split('.')[0];
                req.helper.coolTime = QuestCoolTime;
                req.helper.progress = (int)helper.NowTime;
                req.SetHelperLv(helper.Data.Level);
            }

            if (bForce == true)
            {
                for (int i = 0; i < req.actions.Count; i++)
                {
                    if (req.actions[i].type != (int)AssetApplyGold.Req.Action.Type.INVEN_RECV)
                        continue;

                    Global.Data.User.RegisterNotification(false);
                    break;
                }
                Singleton<ApiTrans>.Inst.Push(req, null);
                return null;
            }

            return req;
        }

        /// <summary>
        /// Base HP is the table HP plus the BASE_HP stat. Player units multiply it by the grade
        /// parameter and by 1 plus the HP stat, and gain rageModeLevelUp levels during rage.
        /// calculateByLevel receives level − 1, so a level 10 player in rage with a bonus of 50
        /// passes 59. Enemies use the base value with their own level.
        /// </summary>
        protected override BigInteger maxHp(App.Data.Unit unit, int level, int grade)
        {
            BigInteger _base_hp = (BigInteger)(unit.Desc.HP + unit.GameStats[STATS.BASE_HP]);
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                _base_hp *= (BigInteger)unit.GetGradeParam(grade);
                _base_hp *= (BigInteger)(1 + unit.GameStats[STATS.HP]);
                if (remainRageTime > 0)
                {
                    level += rageModeLevelUp;
                }
            }
            return calculateByLevel(_base_hp, unit.Desc.HP_inc, level - 1, false);
        }
        /// <summary>
        /// Same steps as maxHp, using ATK, BASE_ATK, the ATK stat and ATT_inc.
        /// </summary>
        protected override BigInteger atk(App.Data.Unit unit, int level, int grade)
        {
            BigInteger _base_atk = (BigInteger)(unit.Desc.ATK + unit.GameStats[STATS.BASE_ATK]);
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                _base_atk *= (BigInteger)unit.GetGradeParam(grade);
                _base_atk *= (BigInteger)(1 + unit.GameStats[STATS.ATK]);
                if (remainRageTime > 0)
                {
                    level += rageModeLevelUp;
                }
            }
            return calculateByLevel(_base_atk, unit.Desc.ATT_inc, level - 1, false);
        }
        /// <summary>
        /// Same steps as maxHp, using DEF, BASE_DEF, the DEF stat and DEF_inc.
        /// </summary>
        protected override BigInteger def(App.Data.Unit unit, int level, int grade)
        {
            BigInteger _base_def = (BigInteger)(unit.Desc.DEF + unit.GameStats[STATS.BASE_DEF]);
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                _base_def *= (BigInteger)unit.GetGradeParam(grade);
                _base_def *= (BigInteger)(1 + unit.GameStats[STATS.DEF]);
                if (remainRageTime > 0)
                {
                    level += rageModeLevelUp;
                }
            }
            return calculateByLevel(_base_def, unit.Desc.DEF_inc, level - 1, false);
        }
        /// <summary>
        /// For option 0 player units, the stage's DecCRIT is subtracted. For every unit the result
        /// is raised to the unit's table CRIT when it falls below it.
        /// </summary>
        protected override float crit(App.Data.Unit unit, int option = 0)
        {
            float _val = base.crit(unit);
            if (unit.Group == UNIT_GROUP.PLAYER && option == 0)
            {
                _val -= pDesc.DecCRIT;
            }
            if (_val < unit.Desc.CRIT)
                _val = unit.Desc.CRIT;

            return _val;
        }
        /// <summary>
        /// The stage's DecCPOW applies only to option 0 player units, and the result is clamped to
        /// 0 or above.
        /// </summary>
        public override float CPOW(App.Data.Unit unit, int option = 0, BuffList buffs = null)
        {
            float _val = base.CPOW(unit, option, buffs);
            if (unit.Group == UNIT_GROUP.PLAYER && option == 0)
            {
                _val -= pDesc.DecCPOW;
            }
            return _val < 0 ? 0 : _val;
        }
        /// <summary>
        /// Enemies keep their table delay. Player delay is divided by 1 plus the ATTDELAY stat,
        /// minus the stage's DecATTDELAY for option 0: table 1.0 with stat 0.25 gives 0.8. The
        /// SPEED buff is applied next, then the value is kept between Max_ATTDELAY and the table
        /// ATTDELAY.
        /// </summary>
        public override float ATTDELAY(App.Data.Unit unit, int option = 0, BuffList buffs = null)
        {
            float _val = unit.Desc.ATTDELAY;
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                if (option == 0)
                {
                    _val /= (1 + unit.GameStats[STATS.ATTDELAY] - pDesc.DecATTDELAY);
                }
                else
                {
                    _val /= (1 + unit.GameStats[STATS.ATTDELAY]);
                }
            }
            else
            {
                return _val;
            }
            if (buffs != null && buffs.Count > 0)
            {
                _val = buffs.GetBuffValue((int)ApplyBuf.SPEED, _val);
            }
            if (_val < unit.Desc.Max_ATTDELAY)
            {
                _val = unit.Desc.Max_ATTDELAY;
            }
            return unit.Desc.ATTDELAY < _val ? unit.Desc.ATTDELAY : _val;
        }
        /// <summary>
        /// Player and helper speed is multiplied by 1 plus the MOVSPD stat minus the stage's
        /// DecMOVSPD. Only player units are capped at Max_MOVSPD, and the result never drops below
        /// the table MOVSPD. Enemies keep their table speed.
        /// </summary>
        public override float MOVSPD(App.Data.Unit unit, int option = 0)
        {
            float _val = unit.Desc.MOVSPD;
            if (unit.Group == UNIT_GROUP.PLAYER || unit.Group == UNIT_GROUP.HELPER)
            {
                _val *= (1 + unit.GameStats[STATS.MOVSPD] - pDesc.DecMOVSPD);
            }
            else
            {
                return _val;
            }
            if (unit.Group == UNIT_GROUP.PLAYER || unit.Group == UNIT_GROUP.HELPER)
            {
                if (unit.Group == UNIT_GROUP.PLAYER && unit.Desc.Max_MOVSPD < _val)
                {
                    _val = unit.Desc.Max_MOVSPD;
                }
            }
            return _val < unit.Desc.MOVSPD ? unit.Desc.MOVSPD : _val;
        }
        /// <summary>
        /// Players add their HIT stat. Enemies gain HIT_inc per level from HIT_inc_start_Lv: level
        /// 30 with start 20 and increment 0.5 adds 5. A negative total becomes 0 before the HIT
        /// buff is added.
        /// </summary>
        public override float HIT(App.Data.Unit unit, BuffList buffs = null)
        {
            float _val = unit.Desc.HIT;
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                _val += unit.GameStats[STATS.HIT];
            }
            else if (unit.Level >= unit.Desc.HIT_inc_start_Lv)
            {
                _val += ((unit.Level - unit.Desc.HIT_inc_start_Lv) * unit.Desc.HIT_inc);
            }

            // 2017.04.07 음수 적용
            if (_val < 0f)
                _val = 0f;

            if (buffs != null && buffs.Count > 0)
            {
                _val += buffs.GetBuffValue((int)ApplyBuf.HIT, 0f);
            }
            return _val;
        }
        /// <summary>
        /// Enemy dodge uses HIT_inc_start_Lv as its start level, with DOD_inc per level. With
        /// buffs, the value goes through a BigInteger ApplyBuff and is returned from there. The
        /// clamp to 0 applies only on the path without buffs.
        /// </summary>
        public override float DOD(App.Data.Unit unit, BuffList buffs = null)
        {
            float _val = unit.Desc.DOD;
            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                _val += unit.GameStats[STATS.DOD];
            }
            else if (unit.Level >= unit.Desc.HIT_inc_start_Lv)
            {
                _val += ((unit.Level - unit.Desc.HIT_inc_start_Lv) * unit.Desc.DOD_inc);
            }

            if (buffs != null && buffs.Count > 0)
            {
                BigInteger _b_val = new BigInteger(_val);
                return buffs.ApplyBuff(_b_val, (int)ApplyBuf.DODGE).ToFloat();
            }

            return _val < 0f ? 0f : _val;
        }

        /// <summary>
        /// Without active skill 5, returns parameter 0 of the inactive skill plus the stat.
        /// Otherwise returns parameter 0 + ValueLevel × level + stat − the stage's
        /// GRASSRatePenalty, floored at parameter 0. Values 0.1, 0.01 × 5, 0.02 and a 0.1 penalty
        /// give 0.07, which is raised to 0.1.
        /// </summary>
        public override float SheepNightRate(App.Data.Unit unit, bool bPanelty = true)
        {
            if (unit.Active.ContainsKey(5) == false)
            {
                return unit.InActive[5].Parameter(0) + unit.GameStats[STATS.SHEEP_KNIGHT_GAUGE_RATE];
            }

            float _penalty = 0f;
            if (bPanelty == true)
            {
                _penalty = pDesc.GRASSRatePenalty;
            }

            float _appendant = 0f;
            App.Data.Unit.CActive _active = unit.Active[5];
            _appendant = _active.Desc.Parameter(0) + (_active.Desc.ValueLevel * _active.Level);
            float _val = unit.GameStats[STATS.SHEEP_KNIGHT_GAUGE_RATE] + _appendant - _penalty;
            if (_val < _active.Desc.Parameter(0))
            {
                _val = _active.Desc.Parameter(0);
            }
            return _val;
        }

        /// <summary>
        /// Active gauge is parameter 1 minus the stage's GRASSPenalty plus the stat, floored at
        /// parameter 1. A pVal above 1 scales it by 1 + (pVal − 1) × GrassValueOverRate; then it is
        /// capped at GrassValueMax and rounded up. A gauge of 10 with pVal 1.5 and rate 0.4 gives
        /// 12. The inactive path only truncates parameter 1 plus the stat.
        /// </summary>
        public override int SheepNightGauage(App.Data.Unit unit, float pVal, bool bPanelty = true)
        {
            if (unit.Active.ContainsKey(5) == false)
            {
                return (int)(unit.InActive[5].Parameter(1) + unit.GameStats[STATS.SHEEP_KNIGHT_GAUGE_UP]);
            }
            App.Data.Unit.CActive _active = unit.Active[5];
            float _val = _active.Desc.Parameter(1);
            if (bPanelty == true)
            {
                _val -= pDesc.GRASSPenalty;
            }
            _val += unit.GameStats[STATS.SHEEP_KNIGHT_GAUGE_UP];
            if (_val < _active.Desc.Parameter(1))
            {
                _val = _active.Desc.Parameter(1);
            }
            if (pVal > 1f)
            {
                _val *= (1 + (pVal - 1) * Singleton<Table.Manager>.Inst.Reader.CONST["GrassValueOverRate"].Value);
            }

            if (_val > Singleton<Table.Manager>.Inst.Reader.CONST["GrassValueMax"].Value)
            {
                _val = Singleton<Table.Manager>.Inst.Reader.CONST["GrassValueMax"].Value;
            }

            int _ret = (int)Mathf.Ceil(_val);
            return _ret;
        }
        /// <summary>
        /// Same rule as SheepNightRate, using parameter 3, the BUSTER_PER stat and the stage's
        /// BusterperPenalty.
        /// </summary>
        public override float GamblerRate(App.Data.Unit unit, bool bPanelty = true)
        {
            if (unit.Active.ContainsKey(5) == false)
            {
                return unit.InActive[5].Parameter(3) + unit.GameStats[STATS.BUSTER_PER];
            }

            float _penalty = 0f;
            if (bPanelty == true)
            {
                _penalty = pDesc.BusterperPenalty;
            }

            float _appendant = 0f;
            App.Data.Unit.CActive _active = unit.Active[5];
            _appendant = _active.Desc.Parameter(3) + (_active.Desc.ValueLevel * _active.Level);
            float _val = unit.GameStats[STATS.BUSTER_PER] + _appendant - _penalty;
            if (_val < _active.Desc.Parameter(3))
            {
                _val = _active.Desc.Parameter(3);
            }
            return _val;
        }
        /// <summary>
        /// Parameter 4 minus the stage's BustersecPenalty plus the BUSTER_SEC stat, floored at
        /// parameter 4. It has no level term, and the inactive path adds only the stat.
        /// </summary>
        public override float GamblerTime(App.Data.Unit unit, bool bPanelty = true)
        {
            if (unit.Active.ContainsKey(5) == false)
            {
                return unit.InActive[5].Parameter(4) + unit.GameStats[STATS.BUSTER_SEC];
            }
            App.Data.Unit.CActive _active = unit.Active[5];
            float _val = _active.Desc.Parameter(4);
            if (bPanelty == true)
            {
                _val -= pDesc.BustersecPenalty;
            }
            _val += unit.GameStats[STATS.BUSTER_SEC];
            if (_val < _active.Desc.Parameter(4))
            {
                _val = _active.Desc.Parameter(4);
            }
            return _val;
        }

        /// <summary>
        /// Triggers a reborn once the stage reaches an active return reservation. The price is sent
        /// as integer text. The bonus option is dropped when diamonds are below the price. The
        /// planet-specific request is used while the user is playing a planet, and the general one
        /// otherwise; both tag the call with the auto-rebirth analytics value.
        /// </summary>
        public void AutoReturnReservation(int stage) 
        {
            try
            {
                App.Data.User.ReturnReservation _reservation = Global.Data.User.GetReturnReservation();
                if (!_reservation.isReturnReservation)
                    return;

                if (_reservation.reservationStage > stage)
                    return;

                string _cost = Global.Data.User.GetPrice().ToString().Split('.')[0];

                if (_reservation.isBonus && Global.Data.User.Assets[ASSET.DIAMOND].Value < Global.Data.User.GetPrice())
                {
                    _reservation.isBonus = false;
                }

                if (Global.Data.User.IsPlayingPlanet)
                {
                    Global.Data.User.GameRebornReqForPlanet(_cost, _reservation.isBonus, null, (int)FirebaseData.PARAMETER.TYPE_1_BENEFIT_REBIRTH.value_autorebirth);
                }
                else
                {
                    Global.Data.User.GameRebornReq(_cost, _reservation.isBonus, null, (int)FirebaseData.PARAMETER.TYPE_1_BENEFIT_REBIRTH.value_autorebirth);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
