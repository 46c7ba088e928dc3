/*
 * Defines the sheep knight player unit, whose SeqNo 5 skill can make the stage jump forward.
 * FindTarget rolls against a rate from the game mode and adds to a gauge kept in a small JSON
 * parameter on the PC data. While the gauge is below its cap the skill only reports and saves; at
 * the cap it computes a jump height, starts a dedicated animation and sends a skill-use request
 * after a battle-begin call. OnRecvAck applies the server's parameter and rewards. When the jump
 * animation ends, the animation event triggers the stage jump once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Table;
using TBL;
using Core;
using Core.Utils;
using Core.BigInt;
using App.Data;
using App.Enum;
using App.Net;
using Spine;

using Debug = UnityEngine.Debug;

namespace App.Unit
{
    public class SheepKnight : PC
    {
        /// <summary>
        /// The roll drawn from this generator is compared with jumpRate × 10000 in FindTarget.
        /// </summary>
        public App.Manager.IntRandom random = new App.Manager.IntRandom(1, 10000);
        
        /// <summary>
        /// Holds the gauge and last-rolled stage, decoded from and encoded back into the PC data's
        /// Param string.
        /// </summary>
        protected SheepKnight.CharacterParam myParam;   
        protected JumpReward jumpReward                 = null;
        /// <summary>
        /// Holds the object returned by StageJump; while it is non-null, later animation-end events
        /// do not jump again.
        /// </summary>
        protected GameObject effect                     = null;
        /// <summary>
        /// Set when a full-gauge jump is requested and cleared when the jump animation ends; while
        /// set, FindTarget does nothing.
        /// </summary>
        protected bool isJump                           = false;
        /// <summary>
        /// Holds the SeqNo of the last skill FindTarget handled, so the jump skill cannot run twice
        /// in a row; it is reset to 0 by Reset and Free.
        /// </summary>
        protected int nowIdx                            = 0;
        /// 스킬사용 요청전문
        protected PcSkillUse.Req useReq                 = new PcSkillUse.Req();        
        /// 부모 transform
        protected Transform parent                      = null;



        public SheepKnight() : base()
		{
        }

        public override void Init(App.Data.Unit unit, App.Game.GameMode manager)
        {
            base.Init(unit, manager);
            // The parameter is decoded only when none is held, so repeated Init calls keep
            // in-memory gauge changes. A null decode falls back to an empty parameter with gauge
            // and stage 0.
            if (myParam == null)
                myParam = NJson.Decode<CharacterParam>(((App.Data.PC)unit).Param);
            if (myParam == null)
                myParam = new CharacterParam();
        }

        public override void Reset(App.Game.GameMode mgr)
        {
            base.Reset(mgr);

            jumpReward = null;
            effect = null;
            isJump = false;
            nowIdx = 0;
        }

        public override void Free()
        {
            base.Free();
            nowIdx = 0;
        }


        public override float SetAni(UNIT_ANI ani, int idx = 0)
        {
            try
            {
                // Asking again for the animation already playing does nothing and reports zero
                // duration.
                if (aniNow == ani)
                    return 0.0f;

                // SKILL with index 5 plays the non-looping "skill03_idle" clip and returns its
                // length from aniPlayTime; that clip's end is what onAniEndEvent waits for.
                if (ani == UNIT_ANI.SKILL && ani == UNIT_ANI.SKILL && idx == 5)
                {
                    if (aniMgr.timeScale != TimeScale)
                        aniMgr.timeScale = TimeScale;

                    aniMgr.loop = false;
                    aniMgr.AnimationName = "skill03_idle";
                    aniNow = ani;
                    aniName = aniMgr.AnimationName;
                    return aniPlayTime[aniMgr.AnimationName];
                }
                else
                    return base.SetAni(ani, idx);
            }
            catch (Exception)
            {
                // Any failure while switching animation yields a zero duration instead of
                // propagating.
                return 0.0f;
            }

        }


        protected override void onAniEndEvent(TrackEntry track)
        {
            try
            {
                // Animation ends are ignored unless a jump is pending.
                if (isJump.Equals(false))
                    return;

                // The track is matched by its string form against the clip name set in SetAni, so
                // other animations ending do not trigger the jump.
                if ((track.ToString().Equals("skill03_idle")).Equals(false))
                {
                    return;
                }

                if (effect != null)
                {
                    return;
                }

                isJump = false;
                // isJump is cleared first and the StageJump result is stored in effect, so the
                // stage jump fires at most once per request.
                effect = manager.StageJump(this);
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);              
            }
        }

        protected override void FindTarget(bool bOnly = false)
        {
            try
            {
                // While a jump is pending, targeting is suspended until the animation-end event
                // finishes it.
                if (isJump)
                    return;

                if (pSkill == null)
                {
                    base.FindTarget(bOnly);
                    return;
                }

                if (manager.IsPause) return;


                if (pSkill.Desc.SeqNo == 5)
                {
                    // Because && binds tighter than ||, the skill is skipped when any of these
                    // holds: it was the last skill handled, the mode is neither scenario nor
                    // planet, it is a bonus stage, the manager cannot find this unit, a roll was
                    // already made on the user's current stage, or the stage has reached
                    // MaxEnableLv.
                    if (nowIdx == pSkill.Desc.SeqNo || manager.Mode != GAME_MODE.SCENARIO
                        && manager.Mode != GAME_MODE.PLANET || manager.IsBonusStage
                        || manager.FindUnit(this) == null || myParam.Stage == Global.Data.User.Stage
                        || Global.Data.User.Stage >= Global.Info.MaxEnableLv)
                    {
                        NextSkill();
						SetAni(UNIT_ANI.IDLE);
						SetState(UNIT_STATE.IDLE);
                        return;
                    }
                }

                // This is recorded for every skill, so any other skill in between allows the jump
                // skill to be tried again.
                nowIdx = pSkill.Desc.SeqNo;

                if (pSkill.Desc.SeqNo == 5)
                {
                    float jumpRate = manager.SheepNightRate(unit);

                    int r = random.Next;
                    // For example, a jumpRate of 0.3 gives a threshold of 3000: a roll of 4500
                    // fails and skips to the next skill, while a roll of 2000 goes on to raise the
                    // gauge.
                    if ((jumpRate * 10000) < r)
                    {
                        NextSkill();
                        // A failed roll switches the unit to idle only when it is not in standby;
                        // a standby unit keeps its current animation and state.
                        if (!unit.IsStandBy)
                        {
							SetAni(UNIT_ANI.IDLE);
							SetState(UNIT_STATE.IDLE);
                        }
                        return;
                    }
                    int add = manager.SheepNightGauage(unit, jumpRate);
                    myParam._g += add;

                    // The gauge cap is the smaller of twice the user's MaxLv and the skill's
                    // Parameter(2). For example, MaxLv 40 and Parameter(2) 100 give a cap of 80,
                    // so a gauge of 75 plus 10 is clamped to 80.
                    float gauge = Global.Data.User.MaxLv * 2 < pSkill.Desc.Parameter(2) ? Global.Data.User.MaxLv * 2 : pSkill.Desc.Parameter(2);
                    if (gauge < myParam._g) myParam._g = (int)gauge;

                    // Storing the current stage makes the stage-equality check above block further
                    // rolls on this stage.
                    myParam._s = Global.Data.User.Stage;

                    target = this;

                    // Below the cap, the game mode is notified with no rewards, the new gauge is
                    // saved to the PC data, and the unit attacks itself as target.
                    if (myParam.Gauge < gauge)
                    {
                        useReq.jump = 0;
                        isJump = false;
                        manager.OnPcSkill(this, null);
                        ((App.Data.PC)unit).Param = NJson.Encode(myParam);
                        SetState(UNIT_STATE.ATTACK_BEGIN);
                    }
                    else
                    {
                        // Jump height ranges from Parameter(3) plus the floored
                        // SHEEP_KNIGHT_MOVE_MIN stat up to Parameter(4) plus the floored
                        // SHEEP_KNIGHT_MOVE_MAX stat.
                        float minHigh = pSkill.Desc.Parameter(3) + (Mathf.FloorToInt(unit.GameStats[STATS.SHEEP_KNIGHT_MOVE_MIN]));
                        float maxHigh = pSkill.Desc.Parameter(4) + (Mathf.FloorToInt(unit.GameStats[STATS.SHEEP_KNIGHT_MOVE_MAX]));

                        useReq.jump = (int)minHigh;
                        isJump = true;

                        if (maxHigh - minHigh > 0)
                        {
                            // The same roll picks the extra height. For example, with min 3, max 8
                            // and r = 4501, 4501 % 5 = 1, so the jump is 4; if max does not exceed
                            // min, the jump stays at min.
                            useReq.jump += (int)(r % (maxHigh - minHigh));
                        }

                        effect = null;
                        SetAni(UNIT_ANI.SKILL, 5);
                        // Setting the stage state to JUMP and playing the index-5 skill animation
                        // start the sequence that ends in onAniEndEvent.
                        manager.State = App.Enum.STAGE_STATE.JUMP;
                        LookAt(this.Position);

                        if (GameOption.Bgm)
                        {
                            // The game mode's audio volume is set to zero when the BGM option is
                            // on.
                            this.manager.Audio.volume = 0.0f;
                        }
                        ApplyEffect(9109, Vector3.zero);
                        if (Global.Data.Guild.IsEnableMimic(manager.StageNo))
                        {
                            Mimic.Inst.Close(false);
                        }

                        jumpReward = null;

                        useReq.idx = this.unit.Idx;
                        useReq.skill = pSkill.Desc.SeqNo;
                        // At the cap, the updated parameter travels in the request instead of
                        // being written to the PC data; OnRecvAck stores the server's version.
                        useReq.param = NJson.Encode(myParam);

                        if (Global.Data.User.IsPlayingPlanet)
                        {
                            // The skill-use request is pushed only from inside the battle-begin
                            // callback, so it follows the planet or scenario begin call; its reply
                            // goes to OnRecvAck.
                            Global.Manager.Battle.Planet.SendPlanetBegin(false, () =>
                            {
                                Singleton<ApiTrans>.Inst.Push(useReq, OnRecvAck);
                            });
                        }
                        else
                        {
                            Global.Manager.Battle.Scenario.SendScenarioBegin(false, () =>
                            {
                                Singleton<ApiTrans>.Inst.Push(useReq, OnRecvAck);
                            });
                        }
                    }
                }
                else
                    base.FindTarget(bOnly);
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);              
            }
        }

        protected override IEnumerator GetNext()
        {
            // A reserved action, if any, runs once and is cleared before the base coroutine is
            // returned.
            if (reservedMethod != null)
            {
                reservedMethod();
                reservedMethod = null;
            }

            return base.GetNext();
        }
        protected Action reservedMethod = null;

        protected void OnRecvAck(string result, string reply, ReqBase reqBase)
        {
            try
            {
                if (result != "success")
                {
                    // On failure the in-memory parameter is reloaded from the PC data's last saved
                    // Param, discarding the gauge and stage changes made before sending. The
                    // exception is then thrown into the catch below, which logs it.
                    myParam = NJson.Decode<CharacterParam>(((App.Data.PC)unit).Param);
                    throw new Exception(result);
                }

                PcSkillUse.Ack ack = NJson.Decode<PcSkillUse.Ack>(reply);

                //보상 결과 처리 
                ((App.Data.PC)unit).Param = ack.param;
                myParam = NJson.Decode<SheepKnight.CharacterParam>(ack.param);

                // A reply without rewards still notifies the game mode, with null rewards.
                if (ack.rewards == null)
                {
                    manager.OnPcSkill(this, null);
                    return;
                }

                jumpReward = ack.rewards;

                if (jumpReward.box != null)
                {
                    using (var it = jumpReward.box.GetEnumerator())
                    {
                        while (it.MoveNext())
                        {
                            var v = it.Current;
                            // Box reward keys are converted to int item ids and added to the box
                            // inventory with their counts.
                            Global.Data.User.AddBoxInven(System.Convert.ToInt32(v.Key), v.Value, 0);
                        }
                    }
                }

                if (jumpReward.candy != null)
                {
                    using (var it = jumpReward.candy.GetEnumerator())
                    {
                        while (it.MoveNext())
                        {
                            var v = it.Current;
                            // Candy reward keys are converted to ASSET values, and each matching
                            // asset is adjusted by its amount.
                            Global.Data.User.Assets[(ASSET)System.Convert.ToInt32(v.Key)].Calculator(v.Value);
                        }
                    }
                }

                // The user's stage and stage reward are applied before the game mode is notified;
                // gold from the rewards is added after that notification.
                Global.Data.User.Stage = ack.stageNo;
                Global.Data.User.ApplyStageReward(ack.stageReward);
                manager.OnPcSkill(this, jumpReward);
                Global.Data.User.Assets[ASSET.GOLD].Calculator(ack.rewards.golds);
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);              
            }
        }


        public int Gauge
        {
            get
            {
                try
                {
                    // The parameter is decoded lazily; any failure, including missing PC data,
                    // reports a gauge of 0.
                    if (myParam == null)
                    {
                        myParam = NJson.Decode<CharacterParam>(((App.Data.PC)unit).Param);
                    }

                    return myParam.Gauge;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }


        protected override float UseStandBySkill()
        {
            App.Data.Unit.CActive standBy = GetStandBySkill();

            if (standBy != null)
            {
                // The unit faces toward x = -100 and makes the standby skill current, then runs
                // FindTarget so the jump logic applies to standby use too; the return value is 1.0
                // either way.
                this.LookAt(new Vector3(-100, 0, 0));
                pSkill = standBy;

                FindTarget();
            }

            return 1.0f;
        }

        /// <summary>
        /// Gauge and stage carried in the PC data's Param and in skill-use requests, serialized
        /// with NJson.
        /// </summary>
        public class CharacterParam
        {
            // gauge
            public int _g;
            // stage
            public int _s;

            public int Gauge
            {
                get
                {
                    return _g;
                }
            }

            public int Stage
            {
                get
                {
                    return _s;
                }
            }
        }
    }
}
