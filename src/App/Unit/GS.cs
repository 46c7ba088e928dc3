/*
 * Three game units share this file. Mimic is a lazily created single instance that shows a mascot
 * next to a candy effect and walks it to the candy to eat it. MudoUnit is a PC that starts by
 * aiming at a table-chosen Nth target and can run into range for one skill before casting. NPC is
 * a GameUnit with table-driven spawn placement, a weapon sprite, a cycling crit sequence, death
 * effects and timed run-off coroutines. For Mimic, Show loads the idle candy and the mascot and
 * starts GetNext on GameManager, and Close stops it. Both share goCandy, state and bRun.
 */
using Table;
using TBL.Data;
using App.Data;
using App.Enum;
using App.Game;
using Core.Utils;
using Core.BigInt;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;

namespace App.Unit
{
    public class Mimic
    {
        /// <summary>
        /// The mascot object, kept across Show calls. When it is still null, Show's SetActive call
        /// throws and the catch loads the prefab instead.
        /// </summary>
        protected GameObject goViewer;
        /// <summary>
        /// Holds whichever effect object ApplyCandyEffect loaded last: first the idle candy, then
        /// the eat effect once the mascot reaches it.
        /// </summary>
        protected GameObject goCandy;
        protected SkeletonAnimation aniMgr;

        /// <summary>
        /// Only MOVE and ATTACK_BEGIN are used here. MOVE walks toward the candy, and ATTACK_BEGIN
        /// means the candy has been eaten.
        /// </summary>
        protected UNIT_STATE state;
        protected int candyIdle;
        protected int candyEat;
        protected GameMode manager;

        /// <summary>
        /// Keeps the GetNext loop alive. Close and any exception inside the loop clear it.
        /// </summary>
        protected bool bRun = false;
        /// <summary>
        /// When true, Close hides the viewer at once and GetNext skips its delayed hide after the
        /// loop ends.
        /// </summary>
        protected bool bInstance = false;
        protected bool isEgg = false;
        #region Singleton Pattern
        protected Mimic() { }

        private static Mimic _inst = null;
        /// <summary>
        /// Created on first access through the protected constructor, so every caller shares one
        /// Mimic and its fields.
        /// </summary>
        public static Mimic Inst
        {
            get
            {
                if (_inst == null)
                    _inst = new Mimic();
                return _inst;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing unless a run is active. The animation is reset to idle before the loop flag
        /// drops, so the mascot stops running even before the coroutine's next tick notices.
        /// </summary>
        public void Close(bool bInstance)
        {
            try
            {
                if (!bRun)
                    return;

                aniMgr.AnimationName = "idle";
                bRun = false;
                this.bInstance = bInstance;

                if (bInstance)
                {
                    if (null != goViewer)
                        goViewer.SetActive(false);
                }

                // In ATTACK_BEGIN, GetNext has already released the candy the mascot reached, so
                // the release only happens while the mascot is still walking.
                if(state != UNIT_STATE.ATTACK_BEGIN)
                    Global.Manager.Resource.Release(goCandy);
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        /// <summary>
        /// The idx is looked up in GuildCandy first and then in Pet_EggUpgrade. If neither table
        /// has it, the method logs and returns before touching the manager-driven viewer or
        /// starting a run.
        /// </summary>
        public void Show(int idx, GameMode manager)
        {
            this.manager = manager;
            bool egg = false;

            if (!Singleton<Table.Manager>.Inst.Reader.GuildCandy.ContainsKey(idx))
            {
                if (!Singleton<Table.Manager>.Inst.Reader.Pet_EggUpgrade.ContainsKey(idx))
                {
                    AppLogger.Error("Mimic.Show. candy:{0}. Not found effect", idx);
                    return;
                }

                egg = true;
            }

            isEgg = egg;

            // Egg candies take fixed effect ids per planet. On any other planet, only a debug line
            // is logged, and candyIdle and candyEat keep whatever values an earlier call left.
            if (isEgg)
            {
                PLANET_TYPE type = Global.Data.User.GetCurrentPlanetType();
                if (type == PLANET_TYPE.PLANET_1)
                {
                    candyIdle = 10011;
                    candyEat = 10012;
                }
                else if (type == PLANET_TYPE.PLANET_2)
                {
                    candyIdle = 10019;
                    candyEat = 10020;
                }
                else if (type == PLANET_TYPE.PLANET_3)
                {
                    candyIdle = 10021;
                    candyEat = 10022;
                }
                else
                {
                    AppLogger.Debug("Not Find Planet Index");
                }
            }
            else
            {
                candyIdle = Singleton<Table.Manager>.Inst.Reader.GuildCandy[idx].EffectIdle;
                candyEat = Singleton<Table.Manager>.Inst.Reader.GuildCandy[idx].EffectEat;
            }

            // The returned table row positions the mascot 15 units left of the candy. For example,
            // a candy at PosX 3 puts the mascot at x = -12.
            var eff = ApplyCandyEffect(candyIdle);

            try
            {
                goViewer.SetActive(true);
            }
            catch (Exception)
            {
                goViewer = Global.Manager.Resource.LoadResource("PC/Guild_mascot");
            }
            // A negative x scale mirrors the skeleton horizontally.
            goViewer.transform.localScale = new Vector3(-1, 1, 1);
            aniMgr = goViewer.GetComponent<SkeletonAnimation>();
            goViewer.transform.position = new Vector3(eff.PosX - 15f, eff.PosY, eff.PosZ);
            aniMgr.loop = true;
            aniMgr.AnimationName = "idle";

            state = UNIT_STATE.MOVE;
            bRun = true;
            // Mimic is not a MonoBehaviour, so the coroutine is hosted on GameManager.
            GameManager.Inst.StartCoroutine(GetNext());
        }

        /// <summary>
        /// Waits one second in idle, then runs and checks about every 0.01 seconds. Once state
        /// leaves MOVE, the switch has no matching case, so the loop idles until bRun is cleared.
        /// </summary>
        protected IEnumerator GetNext()
        {
            yield return new WaitForSeconds(1.0f);
            aniMgr.loop = true;
            aniMgr.AnimationName = "run";

            while (bRun)
            {
                yield return new WaitForSeconds(0.01F);

                switch (state)
                {
                    case UNIT_STATE.MOVE:
                        {
                            try
                            {
                                // Only horizontal distance counts. Starting at -12 with the candy
                                // at 3, diff is 15, so at 0.15 per tick and TimeScale 1 the mascot
                                // arrives after about 100 ticks.
                                var diff = Mathf.Abs(goViewer.transform.position.x - goCandy.transform.position.x);               
                                if (diff < 0.5f)
                                {
                                    state = UNIT_STATE.ATTACK_BEGIN;
                                    // The idle candy is released before ApplyCandyEffect
                                    // overwrites goCandy with the eat effect.
                                    Global.Manager.Resource.Release(goCandy);
                                    NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10009));
                                    if (candyEat > 0)
                                        ApplyCandyEffect(candyEat);
                                    aniMgr.loop = true;
                                    // Planets 1 and 2 get their egg animations. Any other planet
                                    // leaves the looping "run" animation playing.
                                    if (isEgg)
                                    {
                                        PLANET_TYPE type = Global.Data.User.GetCurrentPlanetType();
                                        if (type == PLANET_TYPE.PLANET_1)
                                        {
                                            aniMgr.AnimationName = "egg";
                                        }
                                        else if (type == PLANET_TYPE.PLANET_2)
                                        {
                                            aniMgr.AnimationName = "egg_2";
                                        }
                                            
                                    }
                                    else
                                    {
                                        aniMgr.AnimationName = "eat_loop";
                                    }
                                        
                                }
                                else
                                {
                                    if (!goViewer.activeSelf)
                                        goViewer.SetActive(true);
                                    // Moves right when the mascot is left of the candy and left
                                    // otherwise, scaled by the game mode's TimeScale.
                                    float dir = (goViewer.transform.position.x < goCandy.transform.position.x) ? 1 : -1;
                                    var MOVSPD = 0.15f * manager.TimeScale * dir;                                
                                    goViewer.transform.Translate(MOVSPD, 0, 0);
                                }
                            }
                            catch (Exception e)
                            {
                                AppLogger.Warn("Mimic. bRun:{0}, bInstance:{1}", bRun, bInstance);
                                AppLogger.OnException(e);
                                // Any failure, such as a released or missing candy object, ends
                                // the walk instead of throwing every tick.
                                bRun = false;
                            }                        
                        }
                        break;
                }
            }

            // Runs only when the loop ended without Close(true), giving the eat animation half a
            // second before the mascot is hidden.
            if (!bInstance)
            {
                yield return new WaitForSeconds(0.5f);
                if (null != goViewer)
                    goViewer.SetActive(false);
            }
        }

        /// <summary>
        /// Reads the Effects row, loads its prefab at the row's position and stores it in goCandy.
        /// Releasing an earlier goCandy is left to the callers.
        /// </summary>
        protected CEffects ApplyCandyEffect(int idx)
        {
            var drpData = Singleton<Table.Manager>.Inst.Reader.Effects[idx];
            goCandy = Global.Manager.Resource.LoadResource(drpData.Prefab);
            goCandy.transform.position = new Vector3(drpData.PosX, drpData.PosY, drpData.PosZ);
            return drpData;
        }
    }

    public class MudoUnit : PC
    {
        enum FindTargetState
        {
            FIND,
            NOTFIND
        };
        /// <summary>
        /// True until the first FindTarget call after Init or Reset, which chooses the opening
        /// skill and the Nth target.
        /// </summary>
        bool isFirst;
        FindTargetState findState;
        /// <summary>
        /// The order index from the CONST table passed to manager.FindUnit when picking a target.
        /// </summary>
        int findTargetOrder;
        /// <summary>
        /// The constructor sets FIND, but Init and Reset both switch to NOTFIND, so a spawned unit
        /// starts by locking onto its Nth target.
        /// </summary>
        public MudoUnit()
        {
            findState = FindTargetState.FIND;
            isFirst = true;
            findTargetOrder = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mudo_First_Target"].Value;
        }
        public override void Init(App.Data.Unit unit, App.Game.GameMode manager)
        {
            findState = FindTargetState.NOTFIND;
            isFirst = true;
            base.Init(unit, manager);
            // iNext is rebuilt after base.Init so the coroutine starts from the freshly reset
            // state.
            iNext = GetNext();
        }

        public override void Reset(App.Game.GameMode mgr)
        {
            findState = FindTargetState.NOTFIND;
            isFirst = true;
            base.Reset(mgr);
            iNext = GetNext();
        }

        public override void Free()
        {
            base.Free();
        }
        /// <summary>
        /// 스킬 사용중일때..
        /// 스킬마다 별도로 체크해야하는 것들
        /// 원텝 해야할 스킬인지,애니 구문이 있는 스킬인지에 따라
        /// </summary>
        protected override void UseSkill()
        {
            // If the skill cannot be used, the attack ends and the target is dropped so FindTarget
            // picks again.
            if (!CheckUseSkill())
            {
                SetState(UNIT_STATE.ATTACK_END);
                target = null;
                return;
            }            

            LookAt(target.Position);

            SetState(UNIT_STATE.ATTACK_ING);
            pSkill.ParamIdx = 0;
            //뮤도타깞공중.(입장으로 추격후 스킬 사용)
            if (pSkill.Desc.SeqNo == (int)UNIT_SKILL_EXTYPE.MUDO_TARGET_FIRST_RANGE_MOVE)
            {
                // Enemies advance toward lower x (SkillING's move is negated). An enemy at or
                // right of the target therefore loops the chase animation, and one already past it
                // casts at once. Allies mirror this toward higher x.
                if(unit.Group == UNIT_GROUP.ENEMY)
                {       
                    if(Position.x >= target.Position.x)
                    {
                        SetAni(UNIT_ANI.SKILL_LOOP, pSkill.Desc.SeqNo);
                    }
                    else
                    {
                        BeginSkill();
                    }       
                }                
                else
                {      
                    if (Position.x <= target.Position.x)
                    {
                        SetAni(UNIT_ANI.SKILL_LOOP, pSkill.Desc.SeqNo);
                    }
                    else
                    {
                        BeginSkill();
                    }          
                }
            }
            else
            {
                // SeqNo is 1-based against the Casts list. A cast animation plays only if an entry
                // exists at SeqNo - 1 and is non-empty, otherwise the skill starts directly.
                if ((unit.Ani.CastsLength >= pSkill.Desc.SeqNo) &&
                    unit.Ani.Casts(pSkill.Desc.SeqNo - 1).Length > 0)
                {
                    SetAni(UNIT_ANI.SKILL_CAST, pSkill.Desc.SeqNo);
                }
                else
                {
                    BeginSkill();
                }
            }
        }
        /// <summary>
        /// Runs per frame, and acts only for the range-move skill while its loop animation plays,
        /// moving the unit until the stop distance is reached.
        /// </summary>
        protected override void SkillING()
        {

            try
            {
                // Skill for loop스킬이 아니면 다음으로.
                if (pSkill.Desc.SeqNo != (int)UNIT_SKILL_EXTYPE.MUDO_TARGET_FIRST_RANGE_MOVE)
                {
                    return;
                }
                if(aniNow != UNIT_ANI.SKILL_LOOP)
                {
                    return;
                }
                if (unit.Group == UNIT_GROUP.ENEMY)
                {         
                    float mov = (manager.MOVSPD(unit, 0) * manager.DeltaTime * TimeScale) * -1;            
                    // 타킷있음 앞으로이동하면서 타겟까지의 계산 뮤도가 있으므로 자신width는 제거            
                    float range = pSkill.Desc.Distance + target.Data.Desc.Width;
                    // Enemy stop point: with Distance 3 and target width 1, range is 4. For a
                    // target at x = 0, the enemy keeps moving left until Position.x <= -5, which
                    // is past the target.
                    if (Position.x + 1 + range <= target.Position.x)
                    {
                        LookAt(target.Position);
                        BeginSkill();
                    }
                    else
                    {                    
                        goViewer.transform.Translate(mov, 0, 0);
                    }
                }
                else
                {             
                    float mov = (manager.MOVSPD(unit, 0) * manager.DeltaTime * TimeScale);
                    // 아군이라면 내 유닛자신의 width만큼을추가.
                    float range = pSkill.Desc.Distance + unit.Desc.Width;
                    // Ally stop point: with Distance 3 and own width 1, range is 4. For a target
                    // at x = 0, the ally stops once Position.x >= 3.
                    if (Position.x >= target.Position.x + range - 1)
                    {
                        LookAt(target.Position);
                        BeginSkill();
                    }
                    else
                    {
                        goViewer.transform.Translate(mov, 0, 0);
                    }
                }            
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);
            }
        }
        /// <summary>
        /// Decides targets in four cases. The first call sets the skill (slot 6 in PVP, otherwise
        /// NextSkill) and the Nth target. An NPC on the staying long-range attack always re-picks
        /// the Nth target and attacks. NOTFIND keeps the current target until it is null or dead.
        /// FIND defers to base. Exceptions are swallowed.
        /// </summary>
        protected override void FindTarget(bool bOnly = false)
        {
            try
            {
                if (isFirst)
                {
                    if (manager.Mode == GAME_MODE.PVP)
                    {
                        pSkill = unit.Active[6];
                        SetState(UNIT_STATE.ATTACK_BEGIN);
                    }
                    else
                    {
                        pSkill = NextSkill();
                        SetState(UNIT_STATE.MOVE);
                    }
                    FindNthTarget();
                    isFirst = false;
                    return;
                }

                if ( eGENERIC == UNIT_GENERIC.NPC_UNIT &&
                    pSkill.Desc.SeqNo == (int)UNIT_SKILL_EXTYPE.MUDO_STAYING_LONG_RANGE_ATK)
                {
                    FindNthTarget();
                    SetState(UNIT_STATE.ATTACK_BEGIN);
                    return;
                }

                // FindTarget이 지정되었다면
                if (findState == FindTargetState.NOTFIND)
                {
                    // 타켓이 없거나
                    // findTarget으로 지정된 target이 죽었으면
                    if (target == null || target.State == UNIT_STATE.DEAD)
                    {
                        FindNthTarget();
                    }
                    // idle - 스킬을 사용하지 못한 상태
                    // 타겟이 있고 스킬을 사용하지 못했다면  => 스킬 사용위치로 이동
                    if (State == UNIT_STATE.IDLE && target != null)
                    {
                        SetState(UNIT_STATE.MOVE);
                    }
                    return;
                }

                base.FindTarget(bOnly);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// In PVP, after the staying long-range attack, the unit stays in NOTFIND, re-picks and
        /// moves. In every other case, FIND hands later target choices to base.FindTarget.
        /// </summary>
        public override void OnAttackEndEvent()
        {
            if (manager.Mode == GAME_MODE.PVP && pSkill.Desc.SeqNo == (int)UNIT_SKILL_EXTYPE.MUDO_STAYING_LONG_RANGE_ATK)
            {
                findState = FindTargetState.NOTFIND;
                FindTarget();
                SetState(UNIT_STATE.MOVE);
            }
            else
                findState = FindTargetState.FIND;
        }

        void FindNthTarget()
        {
            // Falls back to the base search when the manager finds no unit for the configured
            // order.
            target = manager.FindUnit((GameUnit)this, findTargetOrder);
            if ( target == null)
            {
                base.FindTarget();
            }
        }
    }

    //=============================================================
    public class NPC : GameUnit
    {
        protected Spine.Unity.Modules.SpriteAttacher weapon;
        /// <summary>
        /// Cursor into critRandom, wrapped to 0 once it reaches Count.
        /// </summary>
        int _critRandPos = 0;
        /// <summary>
        /// The death effect from OnDeadEvent, released in CleanUp and cleared on Init.
        /// </summary>
        protected GameObject goldEffect;

        public NPC()
        {
            eGENERIC = UNIT_GENERIC.NPC_UNIT;
        }

        /// <summary>
        /// A failed release is ignored so base.CleanUp always runs.
        /// </summary>
        public override void CleanUp()
        {
            try
            {
                if (goldEffect != null)
                {
                    Global.Manager.Resource.Release(goldEffect);
                }          
            }
            catch (Exception)
            {
            }
            base.CleanUp();
        }

        public override void Init(Data.Unit unit, GameMode manager)
        {
            base.Init(unit, manager);
            goldEffect = null;
        }

        public void SetHP(string hp)
        {
            nowHp = new BigInteger(hp);
        }

        /// <summary>
        /// A null or empty name leaves the current weapon untouched. Otherwise weapon is cleared,
        /// and only the first sprite named spirte under that Resources path replaces any existing
        /// SpriteAttacher on the "weapon" slot.
        /// </summary>
        public void SetEquip(string name, string spirte)
        {
            if (name == null || name.Length < 1)
                return;

            weapon = null;
            Sprite[] sprites = Resources.LoadAll<Sprite>(name);

            foreach (Sprite one in sprites)
            {
                if (one.name == spirte)
                {
                    weapon = goUnit.GetComponent<Spine.Unity.Modules.SpriteAttacher>();
                    if (weapon != null)
                        UnityEngine.Object.Destroy(weapon);
                    weapon = goUnit.AddComponent<Spine.Unity.Modules.SpriteAttacher>();
                    weapon.slot = "weapon";
                    weapon.sprite = one;
                    break;
                }
            }
        }

        public override Sprite GetWeaponSprite()
        {
            if (weapon == null)
                return null;

            return weapon.sprite;
        }

        /// <summary>
        /// Uses the first Spwan row whose group and pos both match. If none matches, the position
        /// stays as it was, and the air and stacking offsets are still added.
        /// </summary>
        public void Spawn(int pos, int seqNo, int sum)
        {
            bool bFound = false;
            var drpEnum = Singleton<Table.Manager>.Inst.Reader.Spwan.GetEnumerator();
            while (drpEnum.MoveNext())
            {
                var elem = drpEnum.Current;
                if (elem.Value.Group != (int)unit.Group)
                    continue;
                if (pos != elem.Value.Pos)
                    continue;
                bFound = true;
                goViewer.transform.position = new Vector3(
                    elem.Value.PosX,
                    elem.Value.PosY,
                    elem.Value.PosZ
                    );
                break;
            }
            drpEnum.Dispose();

            if (unit.Desc.Type1 == UNIT_TYPE_ATK.AIR)
            {
                goViewer.transform.position += new Vector3(0, 4f, 0);
            }

            // 같은 좌표에 몹이 있으면 겹쳐보인다. 그래서 고정으로 약간 띄운 상태에서 유닛마다 y값을 조금 추가시킨다.
            if (sum > 1)
            {
                Vector3 forPos = Vector3.zero;
                float yAdd = (0.4f * (sum - 1)) / 2f;
                forPos.x = 0.2f * seqNo;
                forPos.y = yAdd - (0.4f * seqNo);
                forPos.z = 1f * seqNo * -1;

                goViewer.transform.position += forPos;
            }
        }

        public override void Spawn(Vector3 pos)
        {
            base.Spawn(pos);
            // Turns the unit to face the world origin after the base spawn.
            LookAt(Vector3.zero);
        }
      
        /// <summary>
        /// Walks critRandom in order instead of drawing at random, so the crit pattern repeats
        /// every Count calls.
        /// </summary>
        public override int CritValue()
        {
            if (_critRandPos >= critRandom.Count)
                _critRandPos = 0;

            return critRandom.GetValue(_critRandPos++);
        }

        public override void OnDeadEvent(float duration)
        {
            // In these modes, death is reported to the manager as a boss death and no gold effect
            // or sound is played.
            if(manager.Mode == GAME_MODE.RAID || manager.Mode == GAME_MODE.CAPSULEKINGDOM)
            {
                manager.OnBossDead(unit.Idx);
                return;
            }

            int id = 0;
            // The effect id depends on whether the stage is in DANCE or JUMP and on whether the
            // unit is air or ground.
            if(manager.State == STAGE_STATE.DANCE || manager.State == STAGE_STATE.JUMP)
            {
                id = (unit.Desc.AirGround == UNIT_TYPE_AIRGROUND.AIR) ? 8008 : 8007;
            }
            else
            {
                id = (unit.Desc.AirGround == UNIT_TYPE_AIRGROUND.AIR) ? 8006 : 8005;
            }
            goldEffect = ApplyEffect(id, Vector3.zero);
            NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10001), 1f);
        }

        /// <summary>
        /// Counts down duration in scaled time. If nothing terminated the unit meanwhile, it marks
        /// it terminated, zeroes deadTTL and hides it.
        /// </summary>
        protected IEnumerator WaitForOnDeadEvent(float duration)
        {
            float pTime = duration;
            while (pTime > 0 && !isTerminated)
            {
                yield return null;
                pTime -= deltaTime * TimeScale;
            }

            if (!isTerminated)
            {
                isTerminated = true;
                deadTTL = 0;
                goViewer.SetActive(false);
            }
            yield return null;
        }

        /// <summary>
        /// Runs toward +x at 1.5 times move speed for one second of scaled time, then calls
        /// ForceDie.
        /// </summary>
        protected override IEnumerator BeginDance()
        {
            float delayTime = 1f;        
            LookAt(new Vector3(100f, 0f, 0f));
            SetAni(UNIT_ANI.RUN, 0);

            while (true)
            {
                yield return null;
                delayTime -= deltaTime * TimeScale;
                if (delayTime < 0)
                {
                    ForceDie();
                    break;
                }

                switch (aniNow)
                {
                    case UNIT_ANI.RUN:
                        {
                            float shiftX = (unit.Desc.MOVSPD * manager.DeltaTime * TimeScale) * 1.5f;
                            LookAt(new Vector3(100f, 0f, 0f));
                            goViewer.transform.Translate(shiftX, 0, 0);
                            break;
                        }
                }
            }
            yield return null;
        }

        protected override IEnumerator BeginJump()
        {
            // Jumping reuses the dance exit unchanged.
            return BeginDance();
        }

        /// <summary>
        /// Runs toward +x at 1.5 times move speed for up to five seconds of scaled time and then
        /// hides the unit. Termination or a failed move ends the loop early without hiding it.
        /// </summary>
        public override IEnumerator RunAway()
        {
            float delayTime = 5f;   
            LookAt(new Vector3(100f, 0f, 0f));
            SetAni(UNIT_ANI.RUN, 0);
            bool bRun = true;

            while (bRun && !isTerminated)
            {           
                yield return null;
                delayTime -= deltaTime * TimeScale;      
                if (delayTime < 0)
                {
                    goViewer.SetActive(false);
                    break;
                }

                switch (aniNow)
                {
                    case UNIT_ANI.RUN:
                        {
                            try
                            {
                                float shiftX = (unit.Desc.MOVSPD * manager.DeltaTime * TimeScale) * 1.5f;
                                LookAt(new Vector3(100f, 0f, 0f));
                                goViewer.transform.Translate(shiftX, 0, 0);
                            }
                            catch (Exception)
                            {
                                bRun = false;
                            }
                            break;
                        }
                }
            }
            yield return null;
        }
    }
}
