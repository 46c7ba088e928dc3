/*
 * A pet unit that moves around the living player-group units and needs no attack logic. Its own
 * GetNext loop steps the jump routine during a stage JUMP. Otherwise it repeatedly approaches the
 * leftmost living non-stand-by player, steps back a little and approaches again. With no such
 * player left it runs off to the left, and in scenario or planet mode the stage fails after about
 * 2 seconds. GetNext and the movement helpers share nextMove, moveStep and moveX as a small state
 * machine. SetAni maps unit states to animation names from the unit's Ani data, and runaway reuses
 * the die animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Core;
using Table;
using static Global;
using App.Data;
using App.Enum;
using App.Game;
using TBL.Data;
namespace App.Unit
{
    public class Pet : GameUnit
    {
        protected bool bRunAway = false;
        /// <summary>
        /// Seconds left before the stage is set to FAIL while running away; reset to 2 each time
        /// IDLE finds no target.
        /// </summary>
        protected float runTime = 0f;
        protected Vector3 runaway = new Vector3(-100, 0f, 0f);
        /// <summary>
        /// Pause countdown: while it is 0 or more, the movement helpers stand still instead of
        /// moving.
        /// </summary>
        protected float nextMove = 0f;
        /// <summary>
        /// 1 means approaching the target; any other value means stepping back toward moveX.
        /// </summary>
        protected int moveStep = 0;
        /// <summary>
        /// X position the pet steps back to; set 1 to 2 units left of where it stopped near the
        /// target.
        /// </summary>
        protected float moveX = 0;
        private string aniPrefix = string.Empty;

        public Pet()
            : base()
        {
            // The generic kind is fixed here rather than read from unit data.
            eGENERIC = UNIT_GENERIC.PET_UNIT;
        }

        public override void Init(Data.Unit _unit, GameMode manager)
        {
            base.Init(_unit, manager);
            this.manager = manager;
            unit = _unit;
            Spawn();
            LookAt(Vector3.zero);
        }

        public override void Free()
        {
            base.Free();
        }

        protected override System.Collections.IEnumerator GetNext()
        {
            while (true)
            {
                yield return null;

                // pJump is created lazily and stepped once per frame, and continue skips the state
                // switch while it still runs. Once it finishes, or the pet is dead, it is cleared
                // and the switch runs on the same frame.
                if (manager.State == STAGE_STATE.JUMP)
                {
                    if (State != UNIT_STATE.DEAD)
                    {
                        if (pJump == null)
                        {
                            pJump = BeginJump();
                        }

                        if (pJump.MoveNext())
                            continue;
                    }

                    pJump = null;
                }

                switch (State)
                {
                    case UNIT_STATE.IDLE:
                        SetAni(UNIT_ANI.IDLE);
                        // With no target the pet waits 1 second, then runs away with a 2 second
                        // failure budget, so the stage fails about 1 second after it starts
                        // running.
                        target = FindNext();
                        if (target == null)
                        {
                            nextMove = 1.0f;
                            runTime = 2.0f;
                            SetState(UNIT_STATE.RUN_AWAY);
                            bRunAway = true;
                        }
                        else
                        {
                            // Random 0.5 to 1.5 second pause before the first approach.
                            nextMove = UnityEngine.Random.Range(0.5f, 1.5f);
                            SetState(UNIT_STATE.MOVE);
                            moveStep = 1;
                        }
                        break;
                    case UNIT_STATE.MOVE:
                        if (moveStep == 1) MoveToTarget();
                        else MoveToBack();
                        break;
                    case UNIT_STATE.DANCE:
                        break;
                    case UNIT_STATE.RUN_AWAY:
                        RunAway();
                        if (manager.Mode == GAME_MODE.SCENARIO || manager.Mode == GAME_MODE.PLANET)
                        {
                            // Counts down with UnityEngine.Time.deltaTime, not manager.DeltaTime
                            // or the unit's TimeScale, unlike the movement code.
                            runTime = runTime - UnityEngine.Time.deltaTime;
                            // Checking for FAIL first keeps the state from being assigned again on
                            // later frames.
                            if (runTime < 0f && manager.State != STAGE_STATE.FAIL)
                                manager.State = STAGE_STATE.FAIL;
                        }
                        break;
                }

            }
        }

        protected override void CheckTimer(float tick)
        {
            timers.CheckTimeOut(tick);
        }

        /// <summary>
        /// Picks the living, non-stand-by player unit with the smallest x; ties keep the earlier
        /// one. Example: units at x -3, -5 and -1 give the one at -5. The initial 100 is replaced
        /// by the first candidate.
        /// </summary>
        protected GameUnit FindNext()
        {
            UnitList list = manager.GetUnitList(UNIT_GROUP.PLAYER);
            GameUnit find = null;
            float minX = 100;
            for (int i = 0; i < list.Count; i++)
            {
                GameUnit unit = list[i];
                if (unit.State == UNIT_STATE.DEAD || unit.Data.IsStandBy) continue;
                if (find == null)
                {
                    find = unit;
                    minX = unit.Position.x;
                }
                else
                {
                    float x = unit.Position.x;
                    if (x < minX)
                    {
                        minX = x;
                        find = unit;
                    }
                }
            }
            return find;
        }
        /// <summary>
        /// Falls back to IDLE when the target is gone or dead. Within 2 units it switches to
        /// stepping back. Example: pet at x 0 with a roll of 1.4 gives moveX -1.4.
        /// </summary>
        protected void MoveToTarget()
        {
            try
            {
                if (target == null || target.State == UNIT_STATE.DEAD)
                {
                    SetState(UNIT_STATE.IDLE);
                    return;
                }
                nextMove = nextMove - deltaTime;
                if (nextMove >= 0f)
                {
                    SetAni(UNIT_ANI.IDLE);
                    return;
                }
                SetAni(UNIT_ANI.RUN);
                float distance = Mathf.Abs(target.Position.x - Position.x);
                float move = manager.MOVSPD(unit) * manager.DeltaTime * TimeScale;
                if (distance < 2f)
                {
                    moveStep = 2;
                    nextMove = 1.0f;
                    moveX = Position.x - UnityEngine.Random.Range(1.0f, 2.0f);
                    return;
                }
                float dir = (Position.x < target.Position.x ? 1 : -1);
                LookAt(target.Position);
                goViewer.transform.Translate(move * dir, 0f, 0f);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Speed is scaled by a fresh 0 to 1 random factor each frame, so the step back moves
        /// unevenly. It uses unit.Desc.MOVSPD rather than manager.MOVSPD. Within 1 unit of moveX it
        /// pauses 1 second and approaches again.
        /// </summary>
        protected void MoveToBack()
        {
            if (target == null || target.State == UNIT_STATE.DEAD)
            {
                SetState(UNIT_STATE.IDLE);
                return;
            }
            nextMove = nextMove - deltaTime;
            if (nextMove >= 0f)
            {
                SetAni(UNIT_ANI.IDLE);
                return;
            }
            SetAni(UNIT_ANI.RUN);
            float distance = Mathf.Abs(Position.x - moveX);
            if (distance < 1f)
            {
                moveStep = 1;
                nextMove = 1.0f;
                return;
            }
            float move = unit.Desc.MOVSPD * manager.DeltaTime * TimeScale * UnityEngine.Random.Range(0.0f, 1.0f);
            float dir = (Position.x < moveX ? 1 : -1);
            goViewer.transform.Translate(move * dir, 0f, 0f);
        }

        /// <summary>
        /// After the nextMove pause it faces the runaway point and moves at twice the description
        /// speed along local -x.
        /// </summary>
        protected void RunAway()
        {
            nextMove = nextMove - deltaTime;
            if (nextMove >= 0f)
            {
                return;
            }
            SetAni(UNIT_ANI.RUNAWAY);
            float move = unit.Desc.MOVSPD * manager.DeltaTime * TimeScale * 2f;
            LookAt(runaway);
            goViewer.transform.Translate(move * -1, 0f, 0f);
        }

        /// <summary>
        /// Matches rows by the pet's own group number, where PC uses fixed group 1, and writes the
        /// position directly without mirroring X.
        /// </summary>
        public override void Spawn()
        {
            if (unit.Desc.Pos == -1)
                return;
            foreach (KeyValuePair<int, CSpwan> kv in Singleton<Table.Manager>.Inst.Reader.Spwan)
            {
                if (kv.Value.Group != (int)unit.Group)
                    continue;
                if (unit.Desc.Pos != kv.Value.Pos)
                    continue;
                goViewer.transform.position = new UnityEngine.Vector3(kv.Value.PosX, kv.Value.PosY, kv.Value.PosZ);
                break;
            }
        }

        /// <summary>
        /// Only target, state, animation and position are reset; timers and the runaway counters
        /// are left as they are.
        /// </summary>
        public void Reset()
        {
            target = null;
            SetState(UNIT_STATE.IDLE);
            SetAni(UNIT_ANI.IDLE);
            Spawn();
            LookAt(Vector3.zero);
        }

        public override int CritValue()
        {
            return critRandom.Next;
        }

        /// <summary>
        /// Asking for the animation already playing returns 0 without restarting it. An unhandled
        /// value keeps the current name but still updates aniNow and returns that animation's
        /// length. Any exception inside returns 0.
        /// </summary>
        public override float SetAni(UNIT_ANI ani, int idx = 0)
        {
            try
            {
                if (aniNow == ani)
                    return 0;

                if (aniMgr.timeScale != TimeScale)
                    aniMgr.timeScale = TimeScale;

                switch (ani)
                {
                    case UNIT_ANI.IDLE:
                        aniMgr.loop = true;
                        aniMgr.AnimationName = aniPrefix + unit.Ani.Idle;
                        break;
                    case UNIT_ANI.RUN:
                        aniMgr.loop = true;
                        aniMgr.AnimationName = aniPrefix + unit.Ani.Run;
                        break;
                    case UNIT_ANI.DIE:
                    case UNIT_ANI.RUNAWAY:
                        aniMgr.loop = true;
                        aniMgr.AnimationName = aniPrefix + unit.Ani.Die;
                        break;
                    case UNIT_ANI.DANCE:
                        aniMgr.loop = true;
                        aniMgr.AnimationName = unit.Ani.Skills(0);
                        break;
                }
                aniNow = ani;
                aniName = aniMgr.AnimationName;
                return aniPlayTime[aniMgr.AnimationName];
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Pets do nothing on animation key events.
        /// </summary>
        protected override void AniKeyEvent(string name)
        {
        }
    }

}
