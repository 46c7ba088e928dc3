/*
 * Unit controller whose special skill, SeqNo 5, is a gamble. The first step keeps the last active
 * with level 1 or more and SeqNo 5. In scenario or planet mode outside bonus stages it makes that
 * skill pending, then hands stepping to PC. Target finding for the skill walks the viewer toward
 * the camera, at most once per user stage, and then rolls; UseStandBySkill rolls directly. The
 * roll starts a coroutine that plays a success or fail clip and counts down its length while
 * unpaused. Success switches on the battle's time skill and refreshes the main panel's speed
 * display; both outcomes then advance to the next skill.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using UserData = App.Data;
using Enum = App.Enum;
using System.Collections;
using App.Game;
using TBL.Data;
using App.Manager;
using Table;
using App.Data;
using UnityEngine;

namespace App.Unit
{
    public class GamblerUnit : PC
    {
        /// <summary>
        /// Supplies the draw that UseSpecialSkill compares against GamblerRate scaled by 10000.
        /// </summary>
        public IntRandom random = new IntRandom(1, 10000, 1);

        #region methods
        public GamblerUnit()
        {
        }

        private UserData.Unit.CActive specialActive = null;
        /// <summary>
        /// SeqNo of the skill GetNext last made pending. While it equals the special skill's SeqNo,
        /// the skill is not made pending again.
        /// </summary>
        protected int nowSeq = 0;
        private readonly int SPECIAL_SKILL_SEQUENCE = 5;
        public override void Init(UserData.Unit unit, GameMode manager)
        {
            base.Init(unit, manager);
        }

        public override void Reset(GameMode mgr)
        {
            base.Reset(mgr);

            // Reset and Free clear the same three fields, so a reused instance can arm the special
            // skill and walk again.
            nowSeq = 0;
            currentStage = 0;
            specialActive = null;
        }

        public override void Free()
        {
            base.Free();

            nowSeq = 0;
            currentStage = 0;
            specialActive = null;
        }

        #endregion methods

        protected override IEnumerator GetNext()
        {
            using (Dictionary<int, UserData.Unit.CActive>.Enumerator it = unit.Active.GetEnumerator())
            {
                while (it.MoveNext())
                {
                    var kv = it.Current;
                    if (kv.Value.Level < 1)
                        continue;
                    if (kv.Value.Desc.SeqNo == SPECIAL_SKILL_SEQUENCE)
                    {
                        this.specialActive = it.Current.Value;
                    }
                }
            }

            if (this.specialActive != null)
            {
                // The special skill is armed only in scenario or planet mode, only off bonus
                // stages, and only if its SeqNo isn't already recorded in nowSeq.
                if ((this.manager.Mode == Enum.GAME_MODE.SCENARIO || this.manager.Mode == Enum.GAME_MODE.PLANET)
                    && this.nowSeq != this.specialActive.Desc.SeqNo && !this.manager.IsBonusStage)
                {
                    nowSeq = specialActive.Desc.SeqNo;
                    this.pSkill = this.specialActive;
                    // The skill's Distance is refreshed from its description when it is armed.
                    this.pSkill.Distance = this.pSkill.Desc.Distance;
                }
            }
            
            // After this single pass, later ticks step PC's sequence.
            iNext = GetNext_();
            yield return null;
        }

        IEnumerator GetNext_()
        {
            return base.GetNext();
        }

        public override float SetAni(Enum.UNIT_ANI ani, int idx = 0)
        {
            try
            {
                // Requesting the current animation returns 0 and restarts nothing.
                if (this.aniNow == ani)
                {
                    return 0;
                }

                // Only the two gamble outcomes are played here; every other animation goes to PC.
                if ((ani != Enum.UNIT_ANI.SKILL_SUCCESS) && (ani != Enum.UNIT_ANI.SKILL_FAIL))
                {
                    return base.SetAni(ani, idx);
                }

                if( ani == Enum.UNIT_ANI.SKILL_SUCCESS )
                {
                    // The clip plays at this unit's time scale and does not loop.
                    if(aniMgr.timeScale != this.TimeScale) aniMgr.timeScale = this.TimeScale;
                    aniMgr.loop = false;
                    aniMgr.AnimationName = "skill03_succ";
                }
                else if( ani == Enum.UNIT_ANI.SKILL_FAIL )
                {
                    if(aniMgr.timeScale != this.TimeScale) aniMgr.timeScale = this.TimeScale;
                    aniMgr.loop = false;
                    aniMgr.AnimationName = "skill03_fail";
                }

                this.aniNow = ani;


                this.aniName = this.aniMgr.AnimationName;
                // Returns the clip length recorded for that name. Any exception here, including a
                // failed lookup, makes the method return 0.
                return this.aniPlayTime[this.aniMgr.AnimationName];
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// User stage on which the walk and roll last ran, so FindTarget does it at most once per
        /// stage; it is 0 after Reset or Free.
        /// </summary>
        private int currentStage;

        override protected void FindTarget(bool bOnly = false)
        {
            if (this.pSkill == null)
            {
                base.FindTarget(bOnly);
                return;
            }

            // Walks and rolls only for the SeqNo 5 skill, only while the time skill is off, and
            // only on a stage not yet handled; otherwise PC's targeting runs.
            if(pSkill.Desc.SeqNo.Equals(5) && !Global.Manager.Battle.Now.IsTimeSkill && currentStage != Global.Data.User.Stage)
            {
                SetAni(Enum.UNIT_ANI.RUN);
                currentStage = Global.Data.User.Stage;
                // The whole walk happens inside this one call. Each pass moves by MOVSPD ×
                // DeltaTime × TimeScale and draws a fresh threshold between 1 and 4. The walk ends
                // once the viewer is within that distance of the camera's x or beyond it.
                while (true)
                {
                    var value = manager.MOVSPD(unit) * manager.DeltaTime * TimeScale;
                    goViewer.transform.Translate(value, 0f, 0f);
                    var targetPos = UnityEngine.Random.Range(1f, 4f);
                    if(Math.Abs(manager.CameraPos.x - goViewer.transform.position.x) < targetPos || manager.CameraPos.x < goViewer.transform.position.x)
                    {
                        this.UseSpecialSkill();
                        break;
                    }
                }
            }
            else
            {
                base.FindTarget(bOnly);
            }
        }

        protected override float UseStandBySkill()
        {
            if(pSkill.Desc.SeqNo.Equals(5) && !Global.Manager.Battle.Now.IsTimeSkill)
            {
                this.UseSpecialSkill();
            }
            
            // Returns 1 whether or not a roll happened.
            return 1;
        }

        private void UseSpecialSkill()
        {
            float baseValue = manager.GamblerRate(unit, true);
            int valueWillCompare = random.Next;

            // Success needs a draw no higher than rate × 10000. A rate of 0.3 gives 3000, so draws
            // above 3000 fail.
            if (baseValue * 10000 < valueWillCompare)
            {
                GameManager.Inst.StartCoroutine(SpecialSkillMotion(false));
            }
            else
            {
                GameManager.Inst.StartCoroutine(SpecialSkillMotion(true));
            }
        }

        private float aniTime = 0;
        IEnumerator SpecialSkillMotion(bool isSuccess)
        {
            float journeyTime;
            // Above 3x speed, the clip time is divided by the table constant under that key
            // instead of the scale. At TimeScale 2 the wait is 2.1667 / 2 ≈ 1.08 seconds.
            if (TimeScale > 3f)
            {
                journeyTime = 2.1667f / Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_3"].Value;
            }
            else
            {
                journeyTime = 2.1667f / TimeScale;
            }

            aniTime = journeyTime;
                       
            SetState(Enum.UNIT_STATE.SPECIAL_SKILL);
            if (isSuccess)
            {
                SetAni(Enum.UNIT_ANI.SKILL_SUCCESS, 0);
            }
            else
            {
                SetAni(Enum.UNIT_ANI.SKILL_FAIL, 0);
            }

            while (aniTime > 0)
            {
                // Each loop waits a frame first, then stops early if the unit died or the stage is
                // jumping. The countdown uses Unity's frame delta and pauses while the manager is
                // paused.
                yield return null;
                try
                {
                    #region Exception
                    if (this.State == Enum.UNIT_STATE.DEAD) break;
                    if (this.manager.State == Enum.STAGE_STATE.JUMP) break;
                    #endregion Exception
                    
                    if (!this.manager.IsPause)
                    {
                        this.aniTime -= UnityEngine.Time.deltaTime;
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.OnException(ex);
                    break;
                }
            }

            // A dead unit keeps its state. Otherwise, success also sets IsTimeSkill and, if the
            // main panel is open, updates its game-speed data and timer.
            if (State != Enum.UNIT_STATE.DEAD)
            {
                if (isSuccess)
                {
                    Global.Manager.Battle.Now.IsTimeSkill = true;
                    if (Global.Manager.UI.Panel.IsActive(Enum.UI_PANEL.MAIN_PANEL))
                    {
                        var mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[Enum.UI_PANEL.MAIN_PANEL];
                        mainPanel.SetGameSpdData();
                        mainPanel.ProcessGameSpdTimer();
                    }
                    this.NextSkill();
                    // A unit standing by goes to STAND_BY_BACKWARD without switching to the idle
                    // animation.
                    if (!unit.IsStandBy)
                    {
                        SetAni(Enum.UNIT_ANI.IDLE, 0);
                        SetState(Enum.UNIT_STATE.IDLE);
                    }
                    else
                    {
                        SetState(Enum.UNIT_STATE.STAND_BY_BACKWARD);
                    }
                }
                else
                {
                    this.NextSkill();
                    if (!unit.IsStandBy)
                    {
                        SetAni(Enum.UNIT_ANI.IDLE, 0);
                        SetState(Enum.UNIT_STATE.IDLE);
                    }
                    else
                    {
                        SetState(Enum.UNIT_STATE.STAND_BY_BACKWARD);
                    }
                }
            }
            // The countdown is cleared on every exit, including an early break.
            this.aniTime = 0;
        }
    }
}
