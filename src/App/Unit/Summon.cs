/*
 * Defines a summoned NPC tied to a parent unit. Init builds the summon's data from the parent: on
 * the player side or in PVP it copies the parent's level and grade and keeps a parent link;
 * otherwise it uses the stage monster level with no parent. Init then places the summon, applies
 * the parent's costume and calls the InitSummon hook for subclasses. Its startup coroutine plays a
 * summon animation and, in raid or defense mode, waits for the parent before spawning. Damage it
 * deals is credited to the parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Data;
using App.Enum;
using App.Game;
using Core.BigInt;
using Core.Utils;
using Table;
using TBL;

namespace App.Unit
{
    public class Summon : NPC
    {
        public Summon() : base()
		{
            // The isSummon flag is set at construction, before any Init call.
            isSummon = true;
        }
        
        public void Init(GameUnit parent, int monId, GameMode manager, int spawnIdx = 0)
        {
            // In PVP, enemy summons also copy the parent's level and grade, so both sides scale
            // the same way.
            if (parent.Data.Group == UNIT_GROUP.PLAYER ||
                manager.Mode == GAME_MODE.PVP)
            {
                unit = new App.Data.NPC(monId, parent.Data.Level, parent.Data.Group);
                App.Data.NPC npc = (App.Data.NPC)unit;
                npc.SetGrade(parent.Data.Grade);
                npc.Parent = parent;
            }
            else
            {
                unit = new App.Data.NPC(monId, manager.MonLv, parent.Data.Group);
                ((App.Data.NPC)unit).Parent = null;
            }

            base.Init(unit, manager);
            eGENERIC = UNIT_GENERIC.SUMMON_UNIT;

            // raid모드에서 소환할 위치가 정해져 있을 경우.
            if (spawnIdx != 0 && parent.Data.Group == UNIT_GROUP.PLAYER)
            {
                foreach (var spawn in Singleton<Table.Manager>.Inst.Reader.Spwan)
                {
                    if (spawn.Value.Idx == spawnIdx)
                    {
                        goViewer.transform.position = new Vector3(spawn.Value.PosX, spawn.Value.PosY, spawn.Value.PosZ);
                        break;
                    }
                }
            }
            else
            {
                // Otherwise the summon starts at the parent, takes the parent's target, and faces
                // it.
                goViewer.transform.position = parent.Position;
                target = parent.Target;
                if (target != null)
                {
                    LookAt(target.Position);
                    // The offset moves the summon one unit along x toward its target: -1 when the
                    // target lies at a smaller x, +1 otherwise.
                    float offset = target.Position.x < Position.x ? -1 : 1;
                    goViewer.transform.position += new Vector3(offset, 0, Position.z);
                }

                // For non-player parents the z coordinate is cleared.
                if (parent.Data.Group != UNIT_GROUP.PLAYER)
                    goViewer.transform.position -= new Vector3(0, 0, goViewer.transform.position.z);
            }

            // 레이드는 스폰위치로 날라온다.
            if (manager.Mode == GAME_MODE.RAID || manager.Mode == GAME_MODE.DEFENSE)
            {
                // In raid and defense modes, a summon whose parent is in standby is spawned at x =
                // -300, keeping its y and z.
                if (parent.Data.IsStandBy)
                {
                    Vector3 pos = Position;
                    Spawn(new Vector3(-300f, pos.y, pos.z));
                }
            }


            ApplyCostume();
            // InitSummon runs after base Init and the costume, so overrides can read the unit's
            // active skills.
            InitSummon();


            // 디펜스게임 일때
            if (Global.Manager.Battle.Now.Mode == GAME_MODE.DEFENSE)
            {
                // In defense battles, summons with a parent are registered with the defense battle
                // under the parent's Idx; those without a parent, or with no defense battle, are
                // not registered.
                App.Data.NPC summon = (App.Data.NPC)this.unit;
                if(summon.Parent != null)
                {
                    App.Game.DefenseBattle defenseBattle = Global.Manager.Battle.DefenseBattle;
                    if(defenseBattle != null)
                        defenseBattle.AddSummonBattleUnit(this, summon.Parent.Data.Idx);
                }
            }
        }

        protected virtual void InitSummon()
        {

        }



        /// 재싱시 Reset
        public void ResetBattle()
        {
            // Clears per-battle state and timers and sets the _FillAlpha shader value back to 0,
            // reapplying the property block so the renderer shows the change.
            target = null;
            pFlashRoutine = null;
            targetFailCnt = 0;
            ignoreKeyEvent = false;
            isClearStage = false;

            timers.CancelAllTimer();
            mpBlock.SetFloat(Shader.PropertyToID("_FillAlpha"), 0.0f);
            meshRenderer.SetPropertyBlock(mpBlock);
        }

        public void ResetClearStage()
        {
            isClearStage = false;
        }


        public override void AddDamageValue(BigInteger damage)
        {
            try
            {
                // Damage is not kept on the summon; it is forwarded to the parent, and any
                // exception is swallowed.
                GameUnit parent = ((App.Data.NPC)unit).Parent;

                if (parent != null)
                    parent.AddDamageValue(damage);
            }
            catch (System.Exception)
            {// 부모유닛이 죽는 순간 null오류가 나는 것 같다.
            }
        }
        // ACTIONS


        protected override IEnumerator GetNext()
        {
            // The "summon" clip is used only if the unit has its play time; otherwise "idle" is
            // set and no wait happens.
            if (aniPlayTime.ContainsKey("summon"))
                aniMgr.AnimationName = "summon";
            else
                aniMgr.AnimationName = "idle";

            aniMgr.loop = false;
            if (aniMgr.AnimationName == "summon")
            {
                float playTime = aniPlayTime[aniMgr.AnimationName];
                // The wait counts the clip length down by deltaTime once per frame.
                while (playTime > 0.0f)
                {
                    yield return null;
                    playTime -= deltaTime;
                }
            }

            // 소환수 소환이 종료되면 RAID일 경우 보스몹과 겹칠수 있다. 이때, 구하를 본인 부모가 스폰되고 10m후에 스폰시킨다.
            if (manager.Mode == GAME_MODE.RAID || manager.Mode == GAME_MODE.DEFENSE)
            {
                App.Data.NPC npc = (App.Data.NPC)unit;
                if (npc.Parent != null)
                {
                    // With a parent in raid or defense mode, the summon faces the origin, waits
                    // until the parent leaves standby, then spawns at x = -13, keeping y and z.
                    LookAt(Vector3.zero);
                    while (npc.Parent.Data.IsStandBy)
                        yield return null;

                    Vector3 pos = Position;
                    Spawn(new Vector3(-13f, pos.y, pos.z));
                }
            }

            // Control passes to the base coroutine only after the summon animation and any spawn
            // wait.
            iNext = base.GetNext();
        }


        /// <summary>
        /// Overrides the base dead-event handling with no action.
        /// </summary>
        public override void OnDeadEvent(float duration)
        {
        }


        protected override IEnumerator BeginDance()
        {
            // 보스몹의 경우 출발은 했으나 미니언 애니가 재생되지 않는 문제가 있어서 싱크로나이즈 되는 미니언 애니 전 춤을 추는 버그가 발생한다.
            // 이에 대해서 보낼경우 보스몹과 싱크로나이즈 되도록 막아둔다.
            if (Data.Group == UNIT_GROUP.ENEMY)
                pDance = base.BeginDance();
            else if (manager.State == STAGE_STATE.DANCE)
                pDance = PCDance();
            else
            {
                // When the summon is neither an enemy nor on a stage in DANCE state, this
                // coroutine yields forever, so it never finishes and no dance is set.
                while (true)
                    yield return null;
            }

            yield return null;
        }

        public override void ApplyCostume()
        {
            try
            {
                App.Data.NPC npc = (App.Data.NPC)unit;
                // The costume follows the parent; without a parent, or when the parent's costume
                // is already applied, nothing changes.
                if (npc.Parent == null)
                    return;
                int costumeIdx = npc.Parent.CostumeIdx;
                if (this.costumeIdx == costumeIdx)
                    return;

                // Costume index 0 means the unit's default skin from its description; any other
                // index is looked up in the costume table.
                if (costumeIdx == 0)
                {
                    aniMgr.skeleton.SetSkin(unit.Desc.Skin);
                }
                else
                {
                    TBL.Data.CCostume costume = Singleton<Table.Manager>.Inst.Reader.Costume[costumeIdx];
                    aniMgr.skeleton.SetSkin(costume.SkinName);
                }
                // The index is recorded only after the skin is set, so a failed lookup, whose
                // exception is swallowed, leaves the old index and is retried on the next call.
                this.costumeIdx = costumeIdx;
            }
            catch (System.Exception)
            {
            }
        }






    }
}
