/*
 * Runs a timed boss raid in which the user's chosen heroes fight one boss taken from the stage
 * table matching the user's kingdom stage. Load builds the stage, and GetNextTick then drives a
 * state machine from BATTLE through TIMEOUT or END/FAIL to WAIT, after which the stage scene is
 * reloaded. Battle events from the base mode (boss death, hero death, run-away, battle end) set
 * the kill flag, per-hero damage and the end state that GameEndReq turns into a clear or fail
 * request. In fixed-difficulty stages, hero HP ratios are sent to the server at set times during
 * the fight and again at its end, and saved ratios are restored when heroes are placed.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using App.Data;
using App.Enum;
using App.Net;
using App.Unit;
using Core.BigInt;
using Core.Utils;
using TBL.Data;
using UnityEngine;
using PC = App.Unit.PC;
using Character = App.Net.Kingdom.Character;

#endregion

namespace App.Game
{
    /// <summary>
    /// 보스 레이드
    /// </summary>
    public class CapsuleKingdom : GameMode
    {
        /// <summary>
        /// Rage charge state: count of usable charges, the last clock reading in milliseconds, and
        /// the time accumulated toward the next charge.
        /// </summary>
        private Rage rage;
        /// <summary>
        /// HP ratios captured once when a fixed-difficulty fight ends; they are sent with the clear
        /// or fail request. They stay empty in other stages.
        /// </summary>
        private List<Character> remainHpInfoList = new List<Character>();

        /// <summary>
        /// Remaining-time thresholds, in descending order. Each time RemainTime drops below the
        /// entry at timeIndex, the index advances by one and, in fixed stages, an HP snapshot is
        /// sent. Advancing by one per frame keeps the checks in order.
        /// </summary>
        private readonly int[] timeToSendHpArray =
        {
            119, 118, 117, 116, 115, 114, 113, 112, 111, 110, 100, 90, 80, 70, 60, 50, 40, 30, 20, 10
        };

        /// <summary>
        /// Stage description row for the current kingdom stage; it supplies the boss, its gear and
        /// the fixed enemy HIT, CRIT, CPOW and DOD values.
        /// </summary>
        private CCapsuleKingdom pDesc;

        /// <summary>
        /// Seconds, in scaled time, between entering END or FAIL and sending the end request.
        /// </summary>
        private float waitForEndTime;
        private PC pBoss;
        /// <summary>
        /// Boss max HP captured at load, so the UI ratio has a stable denominator.
        /// </summary>
        private BigInteger pBossMax = BigInteger.Zero;

        public CapsuleKingdom() : base(GAME_MODE.CAPSULEKINGDOM)
        {
            damage   = new StringMap<string>();
            IsLoaded = false;
            destX    = 3.0f;
        }

        public bool IsLoaded { get; set; }
        public float RemainTime { get; private set; }
        public bool IsFixed { get { return isFixed; } }
        private bool bKillBoss   = false;    // 보스를 잡았는지?
        private StringMap<string> damage = null;    // 캐릭터의 데미지량을 서버로 보낼 목적

        bool isFixed;
        int timeIndex;

        /// <summary>
        /// Any exception, including a missing kingdom or stage row, leaves IsLoaded false and
        /// returns to the stage scene. State stays IDLE until every step has succeeded, so the tick
        /// loop does not run the battle on a half-built stage.
        /// </summary>
        public void Load()
        {
            try
            {
                State = STAGE_STATE.IDLE;
                var kingdom = Global.Data.User.KingdomInfo;

                if (kingdom == null) throw new Exception("Kingdom INFO or BEGIN IS NULL..");

                remainHpInfoList.Clear();
                // pDesc starts as a new instance, so the ByteBuffer check below has an object to
                // test when no table row has a Stage equal to the kingdom index.
                pDesc = new CCapsuleKingdom();
                foreach(var data in Singleton<Table.Manager>.Inst.Reader.CapsuleKingdom)
                {
                    if(data.Value.Stage == kingdom.idx)
                    {
                        pDesc = data.Value;
                        break;
                    }
                }
                if(pDesc.ByteBuffer == null) throw new Exception("Kingdom DESC IS NULL..");

                // Stages at or past the configured change stage use fixed difficulty. That
                // switches the background, forces player level 1 in MaxHP and turns on HP ratio
                // syncing.
                isFixed = (pDesc.Stage >= (int)Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value);

                if (isFixed) bg.Load(STRING.BG_ANI_STR_KINGDOM, null);
                else bg.Load(STRING.BG_ANI_STR_CAPSULE_KINGDOM, null);

                timeIndex = 0;
                RemainTime = Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Time"].Value;
                bKillBoss = false;
                waitForEndTime = 1.0f;

                // Heroes are placed before the boss, and the boss's max HP is read only after
                // InitBoss has initialised its data.
                InitJoinParty(kingdom.joins);
                pBoss = InitBoss(pDesc.BossID);
                pBossMax = MaxHP(pBoss.Data);

                rage = new Rage();
                rage.last = Global.Utils.MSecs();
                rage.count = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Rage_Init"].Value;

                Global.Manager.UI.Panel.StartPanel("CapsuleKingdom");
                
                // Camera zoom is started 0.2 seconds later on a timer rather than immediately.
                timers.AddTimer(.2f, Global.Manager.Battle.Now.Bg.InitCameraZoom);

                var camera = UnityEngine.Camera.main;
                // The visible width is derived from the orthographic camera and padded by 3 units
                // on each side. For example, orthographicSize 5 with aspect 1.6 at camera x 0
                // gives h 10 and w 16, so MinX is -11 and MaxX is 11.
                float h = 2.0f * camera.orthographicSize;
                float w = h * camera.aspect;
                MinX = camera.transform.position.x - w / 2.0f - 3.0f;
                MaxX = camera.transform.position.x + w / 2.0f + 3.0f;

                IsLoaded = true;
                State = STAGE_STATE.BATTLE;
            }
            catch(Exception e)
            {
                IsLoaded = false;
                Global.Manager.UI.Panel.LoadStageScene(false);
            }
        }

        /// <summary>
        /// The loop first waits one second of scaled time, then runs once per frame. Any exception
        /// inside a frame sends the user back to the stage scene, but the loop itself keeps going.
        /// </summary>
        protected override IEnumerator GetNextTick()
        {
            var waitForTick = 1.0f;

            while(waitForTick > 0.0f) { waitForTick -= DeltaTime * TimeScale; yield return null; }

            var waitForTime = 0.0f;

            while(true)
            {
                yield return null;

                try
                {
                    switch(State)
                    {
                        case STAGE_STATE.BATTLE:
                            // If RemainTime crosses below 119, entry 0, timeIndex becomes 1 and
                            // one snapshot is sent. The next entry, 118, is checked on the
                            // following frame.
                            RemainTime -= DeltaTime * TimeScale;
                            if(timeIndex < timeToSendHpArray.Length && RemainTime < timeToSendHpArray[timeIndex])
                            {
                                timeIndex++;
                                if (isFixed) ReqKingdomCharacterSet();
                            }
                            // The timeout is checked after the snapshot, so a snapshot due in the
                            // same frame is still sent.
                            if(RemainTime < 0.0f) {State = STAGE_STATE.TIMEOUT; break; }

                            Works();
                            break;

                        case STAGE_STATE.END:
                        case STAGE_STATE.FAIL:

                            // The HP snapshot is taken before units move or the request is sent.
                            // If the snapshot comes back empty, it is retried on the next frame.
                            if (isFixed && remainHpInfoList.Count <= 0) remainHpInfoList = GetCharactersHpInfo();

                            waitForEndTime -= DeltaTime * TimeScale;
                            if(waitForEndTime < 0.0f)
                            {
                                State = STAGE_STATE.WAIT;
                                // The WAIT phase lasts 5 seconds and counts down with unscaled
                                // Time.deltaTime, unlike the other phases.
                                waitForTime = 5.0f;

                                GameEndReq();
                            }
                            break;

                        case STAGE_STATE.TIMEOUT:

                            if (isFixed && remainHpInfoList.Count <= 0) remainHpInfoList = GetCharactersHpInfo();

                            // Units are collected first and removed afterwards, so ctrlList is not
                            // changed while it is being iterated. PCs and NPCs are frozen in IDLE,
                            // player summons are kept, and everything else is removed.
                            var removeList = new List<BaseCtrl>();
                            for(var i = 0; i < ctrlList.Count; i++)
                            {
                                var unit = ctrlList[i];
                                if(unit.GENERIC == UNIT_GENERIC.PC_UNIT || unit.GENERIC == UNIT_GENERIC.NPC_UNIT)
                                {
                                    ((GameUnit) unit).SetState(UNIT_STATE.IDLE);
                                    continue;
                                }

                                if(unit.GENERIC == UNIT_GENERIC.SUMMON_UNIT)
                                    if(((Summon) unit).Data.Group == UNIT_GROUP.PLAYER) continue;

                                removeList.Add(unit);
                            }
                            while (removeList.Count > 0)
                            {
                                var ctrl = removeList[0];
                                RemoveUnit(ctrl);
                                removeList.RemoveAt(0);
                            }
                            // The boss leaves through its own coroutine while the state moves
                            // straight to END, which then starts the end countdown.
                            GameManager.Inst.StartCoroutine(pBoss.RunAway());
                            State = STAGE_STATE.END;
                            break;

                        case STAGE_STATE.WAIT:
                            waitForTime -= Time.deltaTime;
                            // During the wait, player units are forced to MOVE and ticked by hand
                            // each frame so they keep walking while the result is pending.
                            var units = GetUnitList(UNIT_GROUP.PLAYER);
                            if(units != null)
                            {
                                for(var i = 0; i < units.Count; i++)
                                {
                                    var unit = units[i];
                                    unit.SetState(UNIT_STATE.MOVE);
                                    unit.NextTick(DeltaTime);
                                }
                            }

                            // Once the wait has run out, the stage scene is reloaded on every
                            // later frame in this state.
                            if(waitForTime < 0.0f) { Global.Manager.UI.Panel.LoadStageScene(false); }
                            break;
                    }
                }
                catch(Exception e)
                {
                    Global.Manager.UI.Panel.LoadStageScene(false);
                }
            }
        }

        /// <summary>
        /// 대표로 뛰는 케릭터 2명 초기화
        /// </summary>
        /// <param name="pList"></param>
        protected void InitJoinParty(List<int> pList)
        {
            // Tracks the rightmost hero x position, starting from -10, so the camera can be moved
            // to frame the party after placement.
            var maxX = -10.0f;
            for(var i = 0; i < pList.Count; i++)
            {
                var id = pList[i];
                // IDs that are not in the user's character inventory are skipped without placing a
                // unit.
                if(!Global.Data.User.CharacterInven.ContainsKey(id)) continue;

                var desc = Global.Data.User.CharacterInven[id];
                var pc   = Global.Pool.AllocPC(id);
                var data = new App.Data.PC(desc);
                data.IsStandBy = false;

                pc.Init(data, this);
                ctrlList.AddUnit(pc);

                if(maxX < pc.Position.x) maxX = pc.Position.x;

                var savedHpList = Global.Data.User.KingdomCharacters;
                if(savedHpList != null)
                {
                    for(var j = 0; j < savedHpList.Count; j++)
                    {
                        // A saved ratio is applied only when it is below 1, so heroes saved at
                        // full health keep the max HP they start with.
                        if (savedHpList[j].idx == id && savedHpList[j].hpRatio < 1.0f)
                        {
                            BigInteger hp = pc.MaxHP * (BigInteger)savedHpList[j].hpRatio;
                            pc.SetHP(hp.ToNet());
                        }
                    }
                }
            }

            MoveCamera(maxX, true);
        }

        /// <summary>
        /// 보스 몬스터 초기화
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        protected PC InitBoss(int idx)
        {
            // The local pDesc is the boss unit data, built with the stage's monster level
            // increase; this.pDesc is the stage row that also supplies the costume and equipment.
            var pDesc = new App.Data.NPC(idx, this.pDesc.MonsterLevelInc, UNIT_GROUP.ENEMY);
            var pBoss = Global.Pool.AllocPC(pDesc.Ani.Idx);
            
            pDesc.Costume = this.pDesc.CostumID;
            pBoss.Init(pDesc, this);
            pBoss.SetEquip(this.pDesc.Weapon, this.pDesc.Sprite);

            // The spawn table is scanned for a group 5 row whose Pos matches the boss index. If no
            // row matches, Spawn is not called here.
            foreach(var data in Singleton<Table.Manager>.Inst.Reader.Spwan)
            {
                if(data.Value.Group != 5) continue;  // 보스
                if(data.Value.Pos == pDesc.Idx)
                {
                    pBoss.Spawn(new Vector3(data.Value.PosX, data.Value.PosY, data.Value.PosZ));
                    break;
                }
            }

            ctrlList.AddUnit(pBoss);
            return pBoss;
        }

        #region KINGDOM FUNCTION
        /// <summary>
        /// Only the boss's own death sets the flag; GameEndReq later uses it to choose between a
        /// clear request and a fail request.
        /// </summary>
        public override void OnBossDead(int idx)
        {
            if(pBoss.Data.Idx == idx)
            {
                bKillBoss = true;
            }
        }

        /// <summary>
        /// A hero's damage is recorded when it dies. GameEndReq later skips keys already present,
        /// so these death-time values are not overwritten. Errors are ignored.
        /// </summary>
        public override void OnPcDead(PC pc)
        {
            try
            {
                damage[pc.Data.Idx.ToString()] = pc.DamageMeter.ToNet();
            }
            catch(Exception e)
            {
                // NOOP
            }
        }

        /// <summary>
        /// Marks the battle as ended and treats it as a loss, which leads to the FAIL state.
        /// </summary>
        public override void RunAway()
        {
            base.RunAway();
            bEnd = true;
            OnBattleEnd(false);
        }

        protected override void OnBattleEnd(bool pcWin)
        {
            try
            {
                // On a loss, the state becomes FAIL after 0.3 seconds and the boss dances. On a
                // win, non-PC units are cleared at once, and after 0.2 seconds the state becomes
                // END and OnClear runs.
                if(!pcWin)
                {
                    timers.AddTimer(0.3f, (obj, st) =>
                    {
                        State = STAGE_STATE.FAIL;
                        pBoss.SetState(UNIT_STATE.DANCE);
                        pBoss.SetAni(UNIT_ANI.DANCE);
                        return;
                    });
                }
                else
                {
                    ClearWithoutPC(true);
                    timers.AddTimer(0.2f, (obj, st) =>
                    {
                        State = STAGE_STATE.END;
                        OnClear(stageNo);
                        return;
                    });
                }

                EFXAttachment.ClearActiveList();

                ArrageGameObject(Global.Manager.Scene.GoLocal);
            }
            catch(Exception ex)
            {
                AppLogger.OnException(ex);
            }
        }
        
        /// <summary>
        /// Fills in damage for any surviving player PC that has no entry yet, then sends a clear
        /// request with the game key if the boss was killed, or a fail request otherwise. Both
        /// requests carry the end-of-fight HP ratios.
        /// </summary>
        protected void GameEndReq()
        {
            try
            {
                var pUnits = GetUnitList(UNIT_GROUP.PLAYER);
                for(var i = 0; i < pUnits.Count; i++)
                {
                    var unit = pUnits[i];
                    if(unit.GENERIC != UNIT_GENERIC.PC_UNIT) continue;

                    var udesc = (PC) unit;
                    var key   = udesc.Data.Idx.ToString();
                    if(damage.ContainsKey(key)) continue;
                    damage[key] = udesc.DamageMeter.ToNet();
                }

                if(!bKillBoss)
                {
                    var reqMsg = new KingdomFail.Req
                    {
                        characters = this.remainHpInfoList
                    };
                    Singleton<ApiTrans>.Inst.Push(reqMsg, OnGameFailAck);
                }
                else
                {
                    var stageReq = new KingdomClear.Req
                    {
                        gameKey = Global.Data.User.CKBegin.gameKey,
                        characters = this.remainHpInfoList
                    };
                    Singleton<ApiTrans>.Inst.Push(stageReq, OnGameEndAck);
                }
            }
            catch(Exception e)
            {
                Global.Manager.UI.Panel.LoadStageScene(false);
            }
        }

        /// <summary>
        /// The state is set to IDLE before anything else, so the tick loop stops acting on END
        /// while the response is handled. A non-success result or any error returns to the stage
        /// scene.
        /// </summary>
        protected void OnGameEndAck(string result, string reply, ReqBase reqBase)
        {
            try
            {
                State = STAGE_STATE.IDLE;
                if(result != "success") throw new Exception(result);
                var ack =  NJson.Decode<KingdomClear.Ack>(reply);
                Global.Box.Arms.ApplyRewardList(ack.baseList);
                Global.Box.Arms.ApplyRewardList(ack.randList);
                // The kingdom info from the response replaces the user's copy before the result
                // panel opens.
                Global.Data.User.KingdomInfo = ack.kingdom;
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CK_RESULT_PANEL, ack, true);
            }
            catch(Exception e)
            {
                Global.Manager.UI.Panel.LoadStageScene(false);
            }
        }

        protected void OnGameFailAck(string result, string reply, ReqBase reqBase)
        {
            try
            {
                State = STAGE_STATE.IDLE;
                var req = (KingdomFail.Req) reqBase;
                if(result != "success") throw new Exception(result);

                State = STAGE_STATE.IDLE;
                // A fail shows the same result panel with empty reward lists, and the HP ratios
                // sent in the request are stored as the user's saved hero HP.
                var ack = new KingdomClear.Ack();
                ack.baseList = new RewardList();
                ack.randList = new RewardList();
                Global.Data.User.SetKingdomCharactersHP(req.characters);
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CK_RESULT_PANEL, ack, false);
            }
            catch(Exception e)
            {
                Global.Manager.UI.Panel.LoadStageScene(false);
            }
        }

        /// <summary>
        /// Sends the current HP ratios with no callback, so the response is not handled here.
        /// </summary>
        private void ReqKingdomCharacterSet()
        {
            var req = new KingdomCharacterSet.Req { characters = GetCharactersHpInfo() };
            Singleton<ApiTrans>.Inst.Push(req, null);
        }

        #endregion KINGDOM FUNCTION

        #region GET VALUE
        public StringMap<string> GetDamage()
        {
            return damage;
        }

        public BigInteger GetBossMaxHp()
        {
            return pBossMax;
        }

        /// <summary>
        /// Reports zero once the boss has been killed, whatever NowHP still holds.
        /// </summary>
        public BigInteger GetBossHp()
        {
            if(bKillBoss) return BigInteger.Zero;
            return pBoss.NowHP;
        }
        #endregion GET VALUE
        #region VALUE
        /// <summary>
        /// In fixed stages, player units are computed at level 1 while keeping their grade; enemies
        /// use their own level. Max-HP buffs are applied afterwards.
        /// </summary>
        public override BigInteger MaxHP(App.Data.Unit unit, BuffList buffs)
        {

            int lv = (unit.Group == UNIT_GROUP.PLAYER && this.isFixed) ? 1 : unit.Level;
            BigInteger hp = maxHp(unit, lv, unit.Grade);
            return buffs.ApplyBuff(hp, (int) EFFECT_FUNC.MAX_HP);
        }
        /// <summary>
        /// Player hit is the base desc value plus the game stat; enemy hit comes from the stage row
        /// instead. The value is clamped at zero before buffs are added.
        /// </summary>
        public override float HIT(App.Data.Unit unit, BuffList buffs = null)
        {
            float hit = unit.Desc.HIT;
            if(unit.Group == UNIT_GROUP.PLAYER)
                hit += unit.GameStats[STATS.HIT];
            else hit = pDesc.HIT;

            if(hit < 0.0f) hit = 0.0f;

            if(buffs != null && buffs.Count > 0) hit += buffs.GetBuffValue((int) EFFECT_FUNC.HIT);

            return hit;
        }

        /// <summary>
        /// Player units use the base-mode calculation, while enemies take the stage row's CRIT and
        /// CPOW values directly.
        /// </summary>
        public override float CRIT(App.Data.Unit unit, BuffList buffs, float evd)
        {
            if(unit.Group == UNIT_GROUP.PLAYER)
                return base.CRIT(unit, buffs, evd);
            return pDesc.CRIT;
        }

        public override float CPOW(App.Data.Unit unit, int option = 0, BuffList buffs = null)
        {
            if(unit.Group == UNIT_GROUP.PLAYER)
                return base.CPOW(unit, option, buffs);
            return pDesc.CPOW;
        }

        /// <summary>
        /// Player dodge is built in the same way as HIT, from the base value plus the stat. Buffs
        /// are applied through BigInteger and the result is converted back to float.
        /// </summary>
        public override float DOD(App.Data.Unit unit, BuffList buffs = null)
        {
            float dod = unit.Desc.DOD;
            if(unit.Group == UNIT_GROUP.PLAYER)
                dod += unit.GameStats[STATS.DOD];
            else dod = pDesc.DOD;

            if(buffs != null && buffs.Count > 0)
            {
                var value = new BigInteger(dod);
                return buffs.ApplyBuff(value, (int) EFFECT_FUNC.DOD).ToFloat();
            }

            return dod;
        }

        #endregion VALUE

        #region OVERRIDE FUNC
        protected override void OnUnitDead(GameUnit unit)
        {
            if(unit.Data.Group == UNIT_GROUP.PLAYER)
                OnPcDead(unit.Data.Idx);
        }

        /// <summary>
        /// Charges are earned from scaled elapsed time, at most one per call, up to the configured
        /// maximum. A gap of more than 10 seconds, a capped count or a non-battle state only resets
        /// the clock, so that time is never banked. Example: with a recovery time of 30 seconds and
        /// 65000 ms accumulated, recv is floor(65 / 30), which is 2, clamped to 1. The count rises
        /// by one and 35000 ms remain.
        /// </summary>
        protected override int GetRageCount()
        {
            var maxRageCount = (int) Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Rage_Count"].Value;

            var now = Global.Utils.MSecs();
            if(now - rage.last > 10000)
            {
                rage.last = now;
                return rage.count;
            }
            // No time is added while the clock has not advanced or while OffPauseTime is positive,
            // and rage.last is also left unchanged.
            if(now == rage.last || 0 < Global.Info.OffPauseTime) return rage.count;
            if(rage.count >= maxRageCount || State != STAGE_STATE.BATTLE)
            {
                rage.last = now;
                return rage.count;
            }

            var diff = (now - rage.last) * TimeScale;
            if(diff < 0)
            {
                rage.last = now;
                return rage.count;
            }

            rage.time += diff;
            rage.last = now;

            var recoverSecs    = (int) Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Rage_Recover"].Value;
            var recv = (int) Mathf.Floor((float) (rage.time / 1000 / recoverSecs));
            if(recv < 1) return rage.count;
            if(recv > 1) recv = 1;

            rage.count += recv;
            rage.time  -= recv * recoverSecs * 1000;
            if(rage.time < 0) rage.time = 0;
            if(rage.count >= maxRageCount)
            {
                rage.count = maxRageCount;
                rage.time  = 0;
            }

            return rage.count;
        }

        /// <summary>
        /// Progress toward the next charge as a percentage, using whole seconds. For example, 15000
        /// ms with a 30-second recovery gives 15 / 30 * 100, which is 50.
        /// </summary>
        protected override float GetRageGuage()
        {
            if(rage.time == 0) return 0;

            var recoverSecs = (float) Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Rage_Recover"].Value;
            return (int) (rage.time / 1000) / recoverSecs * 100;
        }

        /// <summary>
        /// A charge is spent only when the unit actually enters rage mode.
        /// </summary>
        public override void BeginRageMode(GameUnit unit)
        {
            if(RageCount < 1 || State != STAGE_STATE.BATTLE) return;

            if(unit.BeginRageMode(0.0f)) rage.count--;
        }
        #endregion OVERRIDE FUNC
        /// <summary>
        /// One entry is made for each joined hero ID whose ratio is below 0.99; heroes at or near
        /// full health are left out. A hero with no live player unit keeps a ratio of 0.
        /// </summary>
        private List<Character> GetCharactersHpInfo()
        {
            List<Character> hpInfoList = new List<Character>();
            var ids = Global.Data.User.KingdomInfo.joins;

            var units = GetUnitList(UNIT_GROUP.PLAYER);
            
            for(var i = 0; i < ids.Count; i++)
            {
                var id = ids[i];
                var ratio = 0f;
                for(var j = 0; j < units.Count; j++)
                {
                    if (units[j].Data.Idx == id)
                    {
                        ratio = (units[j].NowHP / units[j].MaxHP).ToFloat();
                        break;
                    }
                }
                if(ratio < 0.99f)
                {
                    Character info = new Character()
                    {
                        idx = id,
                        hpRatio = ratio
                    };
                    hpInfoList.Add(info);
                }

            }
    
            // Entries stored from earlier fights for heroes not in this fight are carried over, so
            // heroes keep their saved ratio. Fresh values always win over stored ones.
            var remainList = Global.Data.User.KingdomCharacters;
            // A saved entry is skipped if its ID is already listed with a fresh value or is one of
            // the heroes joined in this fight.
            if(remainList != null)
            {
                for(var i = 0; i < remainList.Count; i++)
                {
                    bool isListed = false;
                    for(var j = 0; j < hpInfoList.Count; j++)
                    {
                        if(remainList[i].idx == hpInfoList[j].idx)
                        {
                            isListed = true;
                            break;
                        }
                    }
                    if (!isListed && !ids.Contains(remainList[i].idx))
                        hpInfoList.Add(remainList[i]);
                }
            }

            return hpInfoList;
        }
    }
}
