/*
 * A player-side battle unit built on GameUnit. Init places it at a point read from the spawn table
 * and builds a sprite map from the folder named by its description. It then equips the weapon
 * stored on Data.PC and stores the per-frame routine in iNext. Stand-by units in scenario or
 * planet mode get StandByNext: they run in from the left, use one table-assigned skill and run
 * back out. Every other unit gets GetNext. Reset and ResetBattle clear targeting, timers and
 * shader fill between rounds, and AddDamageValue accumulates into damageMeter. InitWeapon has to
 * run before EquipWeapon, because EquipWeapon reads weaponMap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using Core.Utils;
using Core.BigInt;
using Core;
using Table;
using static Global;
using App.Data;
using Spine.Unity.Modules;
using App.Game;
using Firebase.Analytics;
using TBL.Data;
namespace App.Unit
{
    public class PC : GameUnit
    {
        /// <summary>
        /// Point at x = -100 that a leaving stand-by unit turns toward, and where MoveBackward
        /// places it once it is more than 10 units from the camera.
        /// </summary>
        private Vector3 dest = new Vector3(-100, 0, 0);
        /// <summary>
        /// Filled by Spawn. It keeps its previous value (zero at first) when Desc.Pos is -1 or no
        /// spawn row matches, and Init and Reset still move the viewer there.
        /// </summary>
        protected Vector3 spawn;
        protected SpriteAttacher weapon;
        protected Dictionary<string, Sprite> weaponMap;
        protected Sprite weaponSprite;

        /// <summary>
        /// Running damage total; Init and Reset zero it, ResetBattle does not.
        /// </summary>
        protected BigInteger damageMeter;
        /// <summary>
        /// Distance from the camera x at which a stand-by unit stops running in; StandByNext rolls
        /// it between 1 and 4 each time it starts.
        /// </summary>
        private float forwardLimit;
        /// <summary>
        /// Countdown in scaled seconds shared by the StandByNext states: idle delay, stand-by skill
        /// animation length, or the 1 second hold after an attack.
        /// </summary>
        private float waitTime;

        public PC()
            : base()
        {
            // Puts ApplyGameStats in the applyStatsEvt delegate for this unit.
            applyStatsEvt = ApplyGameStats;
        }

        public override void Init(Data.Unit unit, GameMode manager)
        {
            // Set before base.Init, so the generic kind is already in place while base
            // initialisation runs.
            eGENERIC = unit.GENERIC;
            base.Init(unit, manager);
            Spawn();
            goViewer.transform.position = spawn;
            LookAt(Vector3.zero);
            // Fills weaponMap, which EquipWeapon below reads to resolve the sprite.
            InitWeapon();
            ApplyCostume();
            damageMeter = 0;
            Data.PC pc = unit as Data.PC;
            // Only Data.PC carries a weapon id, and an id of zero or less leaves the unit unarmed.
            if (pc != null)
            {
                int weaponId = pc.Weapon;
                if (weaponId > 0)
                    EquipWeapon(weaponId);
            }
            // NPC units always get GetNext. StandByNext is chosen only for stand-by units in
            // scenario or planet mode, so a stand-by PC in any other mode still gets GetNext.
            if (unit.GENERIC == UNIT_GENERIC.NPC_UNIT)
            {
                iNext = GetNext();
            }
            else if (manager.Mode == GAME_MODE.SCENARIO || manager.Mode == GAME_MODE.PLANET)
            {
                if (unit.IsStandBy)
                {
                    iNext = StandByNext();
                }
                else
                {
                    iNext = GetNext();
                }
            }
            else
                iNext = GetNext();
        }

        /// <summary>
        /// Returns the unit to its spawn point with full HP under the given manager. Unlike Init,
        /// the stand-by choice here does not look at the game mode.
        /// </summary>
        public virtual void Reset(GameMode mgr)
        {
            goViewer.transform.position = spawn;
            manager = mgr;
            maxHp = 0;
            nowHp = MaxHP;
            target = null;
            pFlashRoutine = null;
            targetFailCnt = 0;
            ignoreKeyEvent = false;
            damageMeter = 0;
            SetState(UNIT_STATE.IDLE);
            SetAni(UNIT_ANI.IDLE);
            isClearStage = false;
            timers.CancelAllTimer();
            goHp.SetActive(true);
            hpBar.Init(this);
            // Changing mpBlock alone does not reach the renderer; SetPropertyBlock on the next
            // line applies the zeroed fill alpha.
            mpBlock.SetFloat(Shader.PropertyToID("_FillAlpha"), 0);
            meshRenderer.SetPropertyBlock(mpBlock);
            ResetDialogue();
            ApplyCostume();
            if (unit.Idx == 1005)
            {
                pSkill = null;
                iSkill = null;
            }
            if (unit.IsStandBy)
            {
                iNext = StandByNext();
            }
            else
            {
                iNext = GetNext();
            }
        }

        /// <summary>
        /// Lighter than Reset: position, HP, damageMeter and iNext are kept, and a dead unit is
        /// left in DEAD.
        /// </summary>
        public void ResetBattle()
        {
            target = null;
            pFlashRoutine = null;
            targetFailCnt = 0;
            ignoreKeyEvent = false;
            if (State != UNIT_STATE.DEAD)
            {
                SetState(UNIT_STATE.IDLE);
            }
            isClearStage = false;
            timers.CancelAllTimer();
            mpBlock.SetFloat(Shader.PropertyToID("_FillAlpha"), 0);
            meshRenderer.SetPropertyBlock(mpBlock);
            if (unit.Idx == 1005)
            {
                pSkill = null;
                iSkill = null;
            }
        }

        public void ResetClearStage()
        {
            isClearStage = false;
        }

        /// <summary>
        /// Takes the first spawn row with group 1 and the same Pos, so duplicate rows after it are
        /// ignored. Enemy-group units mirror X: a row PosX of 3 gives spawn x -3.
        /// </summary>
        public override void Spawn()
        {
            if (unit.Desc.Pos == -1)
                return;
            foreach (KeyValuePair<int, CSpwan> kv in Singleton<Table.Manager>.Inst.Reader.Spwan)
            {
                if (kv.Value.Group != 1)
                    continue;
                if (unit.Desc.Pos != kv.Value.Pos)
                    continue;
                float x = unit.Group == UNIT_GROUP.ENEMY ? kv.Value.PosX * -1f : kv.Value.PosX;
                spawn = new Vector3(x, kv.Value.PosY, kv.Value.PosZ);
                break;
            }
        }

        /// <summary>
        /// Keeps y and z and moves the viewer to x = -20.
        /// </summary>
        public void SpawnStandby()
        {
            Vector3 pos = Position;
            pos.x = -20f;
            goViewer.transform.position = pos;
        }

        public override int CritValue()
        {
            return critRandom.Next;
        }

        /// <summary>
        /// weapon may be null here if goUnit has no SpriteAttacher. The map is rebuilt from every
        /// sprite under the folder named by Desc.Weapon, keyed by sprite name, and a later sprite
        /// with the same name overwrites an earlier one.
        /// </summary>
        protected void InitWeapon()
        {
            weapon = goUnit.GetComponent<SpriteAttacher>();

            if (weaponMap == null)
                weaponMap = new Dictionary<string, Sprite>();
            else
                weaponMap.Clear();

            if (unit.Desc.Weapon != null)
            {
                foreach (var i in Resources.LoadAll<Sprite>(unit.Desc.Weapon))
                {
                    weaponMap[i.name] = i;
                }
            }
        }
        /// <summary>
        /// Always removes the current attacher first. Zero or an unowned id (outside PVP) then
        /// returns before ResetStats. When desc.Sprite is not in weaponMap, the new attacher gets
        /// no sprite and weaponSprite keeps its old value, but ResetStats still runs.
        /// </summary>
        public void EquipWeapon(int idx)
        {

            weapon = goUnit.GetComponent<SpriteAttacher>();
            if (weapon != null)
                GameObject.Destroy(weapon);
            if (idx == 0)
                return;
            // In PVP mode the id is used without checking Global.Manager.UI.Data.Weapon.
            if (manager.Mode != GAME_MODE.PVP && Global.Manager.UI.Data.Weapon.ContainsKey(idx) == false)
                return;
            CArms desc = Singleton<Table.Manager>.Inst.Reader.Arms[idx];
            weapon = goUnit.AddComponent<SpriteAttacher>();
            weapon.slot = "weapon";
            if (weaponMap.ContainsKey(desc.Sprite))
            {
                weapon.sprite = weaponMap[desc.Sprite];
                weaponSprite = weaponMap[desc.Sprite];
            }
            else
            {
                foreach (KeyValuePair<string, Sprite> kv in weaponMap)
                {

                }
            }
            ResetStats();
        }

        /// <summary>
        /// Loads the sprites under the name folder and attaches the first one whose name equals
        /// spirte. If none match, weapon ends null while any existing attacher stays on goUnit and
        /// weaponSprite is unchanged. ResetStats is not called.
        /// </summary>
        public void SetEquip(string name, string spirte)
        {
            if (name == null || name.Length < 1)
                return;
            weapon = null;
            foreach (var i in Resources.LoadAll<Sprite>(name))
            {
                if (i.name == spirte)
                {
                    weapon = goUnit.GetComponent<SpriteAttacher>();
                    if (weapon != null)
                        GameObject.Destroy(weapon);

                    weapon = goUnit.AddComponent<SpriteAttacher>();
                    weapon.slot = "weapon";
                    weapon.sprite = i;
                    weaponSprite = i;
                    break;
                }
            }
        }
        /// <summary>
        /// Replaces current HP with a BigInteger built from the string, without touching maxHp.
        /// </summary>
        public void SetHP(string hp)
        {
            nowHp = new BigInteger(hp);
        }

        public override Sprite GetWeaponSprite()
        {
            return weaponSprite;
        }

        /// <summary>
        /// NPC units in raid or capsule-kingdom mode report OnBossDead and return, skipping the
        /// sound and OnPcDead. Other units play a sound chosen by unit index, then report OnPcDead
        /// in those same two modes. Exceptions are logged and not rethrown.
        /// </summary>
        public override void OnDeadEvent(float duration)
        {
            try
            {
                if (unit.GENERIC == UNIT_GENERIC.NPC_UNIT)
                {
                    if (manager.Mode == GAME_MODE.RAID || manager.Mode == GAME_MODE.CAPSULEKINGDOM)
                    {
                        manager.OnBossDead(unit.Idx);
                        return;
                    }
                }

                switch(unit.Idx)
                {
                    case 1005:
                        NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10006));
                        break;
                    case 1008:
                        NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10012));
                        break;
                    case 1009:
                        NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10013));
                        break;
                    case 1012:
                        NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10015));
                        break;
                    case 1014:
                        NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10019));
                        break;
                    case 1015:
                        NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10020));
                        break;
                }

                if (manager.Mode == GAME_MODE.RAID || manager.Mode == GAME_MODE.CAPSULEKINGDOM)
                {
                    manager.OnPcDead(this);
                }
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        /// <summary>
        /// Only stores the PCDance routine in pDance and yields once; the dance advances wherever
        /// pDance is stepped.
        /// </summary>
        protected override System.Collections.IEnumerator BeginDance()
        {
            pDance = PCDance();
            yield return null;
        }

        public BigInteger DamageMeter
        {
            get
            {
                return damageMeter;
            }
        }
        public override void AddDamageValue(BigInteger damage)
        {
            damageMeter += damage;
        }

        /// <summary>
        /// Runs one step per frame while the stage is in BATTLE and ends when it leaves. The path
        /// is STAND_BY_IDLE, then STAND_BY_FORWARD, then STAND_BY_SKILL or RUN_AWAY, then back out
        /// through STAND_BY_BACKWARD. STAND_BY_END has no case, so the unit stays put after
        /// MoveBackward sets it.
        /// </summary>
        protected virtual System.Collections.IEnumerator StandByNext()
        {
            // With waitTime 0, STAND_BY_IDLE ends on the first frame with nonzero scaled delta. If
            // manager.DeltaTime * TimeScale is 0, then 0 - 0 is not below 0 and the unit waits.
            waitTime = 0f;
            SetState(UNIT_STATE.STAND_BY_IDLE);
            forwardLimit = UnityEngine.Random.Range(1f, 4f);
            while (manager.State == STAGE_STATE.BATTLE)
            {
                // Yielding first means every state set below is acted on the next frame.
                yield return null;

                switch (this._state)
                {
                    // This routine never sets IDLE itself; an IDLE set from elsewhere is moved
                    // straight to ATTACK_ING.
                    case UNIT_STATE.IDLE:
                        SetState(UNIT_STATE.ATTACK_ING);
                        break;
                    case UNIT_STATE.STAND_BY_IDLE:
                        waitTime = waitTime - (manager.DeltaTime * TimeScale);
                        if (waitTime < 0f)
                        {
                            SetState(UNIT_STATE.STAND_BY_FORWARD);
                            LookAt(Vector3.zero);
                        }
                        break;
                    case UNIT_STATE.STAND_BY_FORWARD:
                        SetAni(UNIT_ANI.RUN);
                        MoveForward();
                        break;
                    // ATTACK_ING and ignoreKeyEvent = true are set before UseStandBySkill, which
                    // may override both for some unit indices. Its return value becomes the wait
                    // time.
                    case UNIT_STATE.STAND_BY_SKILL:
                        SetState(UNIT_STATE.ATTACK_ING);
                        ignoreKeyEvent = true;
                        waitTime = UseStandBySkill();
                        break;
                    // With ignoreKeyEvent the skill animation plays directly and its length
                    // becomes the countdown; otherwise the regular UseSkill path runs.
                    case UNIT_STATE.ATTACK_BEGIN:
                        if (ignoreKeyEvent)
                        {
                            waitTime = SetAni(UNIT_ANI.SKILL, pSkill.Desc.SeqNo);
                            SetState(UNIT_STATE.ATTACK_ING);
                        }
                        else
                        {
                            UseSkill();
                        }
                        break;
                    case UNIT_STATE.ATTACK_ING:
                        // On the key-event path, waitTime is reset to 1 on every SkillING frame.
                        // ATTACK_END therefore holds about 1 scaled second: roughly 60 frames at
                        // 60 fps with TimeScale 1.
                        if (ignoreKeyEvent)
                        {
                            waitTime = waitTime - (manager.DeltaTime * TimeScale);
                            if (waitTime < 0f)
                            {
                                SetState(UNIT_STATE.STAND_BY_BACKWARD);
                            }
                        }
                        else
                        {
                            SkillING();
                            waitTime = 1f;
                        }
                        break;
                    case UNIT_STATE.ATTACK_END:
                        waitTime = waitTime - (manager.DeltaTime * TimeScale);
                        if (waitTime < 0f)
                        {
                            SetState(UNIT_STATE.STAND_BY_BACKWARD);
                        }
                        break;
                    // Running away without a skill and backing off after one share the same exit
                    // movement.
                    case UNIT_STATE.RUN_AWAY:
                    case UNIT_STATE.STAND_BY_BACKWARD:
                        LookAt(dest);
                        SetAni(UNIT_ANI.RUNAWAY);
                        MoveBackward();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs toward +x at 1.5 times the manager's move speed. It stops once within forwardLimit
        /// of the camera x or past it. Example: camera x 0, forwardLimit 2.5, unit at -2.4 gives
        /// dist 2.4, which stops it. A found skill then leads to STAND_BY_SKILL, otherwise
        /// RUN_AWAY.
        /// </summary>
        protected void MoveForward()
        {
            float spd = manager.MOVSPD(unit) * manager.DeltaTime * TimeScale * 1.5f;
            goViewer.transform.Translate(spd, 0f, 0f);
            float dist = Mathf.Abs(manager.CameraPos.x - goViewer.transform.position.x);
            if (dist < forwardLimit || manager.CameraPos.x < goViewer.transform.position.x)
            {
                Data.Unit.CActive skill = GetStandBySkill();
                if (skill != null)
                {
                    pSkill = skill;
                    SetState(UNIT_STATE.STAND_BY_SKILL);
                }
                else
                {
                    SetState(UNIT_STATE.RUN_AWAY);
                }
            }
        }

        /// <summary>
        /// Translates by a negative amount each frame. Past 10 units from the camera x it marks
        /// STAND_BY_END and snaps to dest.
        /// </summary>
        protected void MoveBackward()
        {
            float spd = manager.MOVSPD(unit) * manager.DeltaTime * TimeScale * -1f;
            goViewer.transform.Translate(spd, 0f, 0f);
            float dist = Mathf.Abs(manager.CameraPos.x - goViewer.transform.position.x);
            if (dist > 10f)
            {
                SetState(UNIT_STATE.STAND_BY_END);
                goViewer.transform.position = dest;
            }
        }

        /// <summary>
        /// Returns the first active skill, in unit.Active enumeration order, whose ApplySkill.ID
        /// equals the stand-by table's SkillID for this unit index, or null if none matches.
        /// </summary>
        protected Data.Unit.CActive GetStandBySkill()
        {
            CStandby standby = Singleton<Table.Manager>.Inst.GenData.Standby[unit.Idx];
            Data.Unit.CActive skill = null;
            foreach (KeyValuePair<int, Data.Unit.CActive> kv in unit.Active)
            {
                Data.Unit.CActive active = kv.Value;
                if (active.ApplySkill.ID == standby.SkillID)
                {
                    skill = active;
                    break;
                }
            }
            return skill;
        }

        /// <summary>
        /// For indices 1003, 1004, 1009 and 1012 with a skill, it switches to the normal attack
        /// flow, or RUN_AWAY if FindTarget leaves no target. Those indices still call
        /// StandBySkillWithBuff afterwards. Index 1006 applies the buff without animation, so it
        /// returns 0.
        /// </summary>
        protected virtual float UseStandBySkill()
        {
            Data.Unit.CActive skill = GetStandBySkill();
            switch (unit.Idx)
            {
                case 1003:
                case 1004:
                case 1009:
                case 1012:
                    if (skill != null)
                    {
                        pSkill = skill;
                        ignoreKeyEvent = false;
                        FindTarget(false);
                        if (target == null)
                        {
                            SetState(UNIT_STATE.RUN_AWAY);
                        }
                        else
                        {
                            SetState(UNIT_STATE.ATTACK_BEGIN);
                        }
                    }
                    return StandBySkillWithBuff(skill);
                case 1006:
                    return StandBySkillWithBuff(skill, false);
                default:
                    return StandBySkillWithBuff(skill);
            }
        }

        /// <summary>
        /// Acts only when the skill's Buff equals 2 and BuffPar(0) is a key in the buff table. It
        /// then applies buff and dispel with argument 1. Returns the skill animation length when
        /// isAni is set, otherwise 0.
        /// </summary>
        private float StandBySkillWithBuff(Data.Unit.CActive act, bool isAni = true)
        {
            if (act != null)
            {
                if (act.Desc.Buff.Equals(2))
                {
                    if (Singleton<Table.Manager>.Inst.GenData.Buff.ContainsKey((int)act.Desc.BuffPar(0)))
                    {
                        if (isAni)
                        {
                            float wait = SetAni(UNIT_ANI.SKILL, act.Desc.SeqNo);
                            ApplySkillBuff(act, 1);
                            ApplySkillDispel(act, 1);
                            return wait;
                        }
                        else
                        {
                            ApplySkillBuff(act, 1);
                            ApplySkillDispel(act, 1);
                        }
                    }
                }
            }
            return 0;
        }
    }

}
