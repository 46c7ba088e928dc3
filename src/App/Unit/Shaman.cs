/*
 * Defines the shaman player unit. Its startup coroutine waits until the unit leaves standby, then
 * scans the learned active skills. The skill with SeqNo 5 spawns a summon through the game mode.
 * In scenario and planet modes, the skill with SeqNo 4 buffs each group member in turn, with a
 * sound and short delays, before control passes to the base coroutine. When the current skill has
 * SeqNo 3, targeting picks the highest-ATK ally that does not already hold that skill's buff
 * group.
 */
using UnityEngine;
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

namespace App.Unit
{
    public class Shaman : PC
    {
        protected Summon            	summon          = null;

        public Shaman() : base()
		{
        }

        public override void Init(App.Data.Unit unit, App.Game.GameMode manager)
        {
            base.Init(unit, manager);
        }

        public override void Reset(App.Game.GameMode mgr)
        {
            base.Reset(mgr);

            summon = null;
        }


        protected override System.Collections.IEnumerator GetNext()
        {
            // 소환수 생성
            while (unit.IsStandBy)
                yield return null;

            // Only skills with Level 1 or higher are considered, so an unlearned summon or party
            // buff does nothing; if several actives share a SeqNo, the last one enumerated wins.
            App.Data.Unit.CActive levelUp = null;
            App.Data.Unit.CActive summon = null;
            Dictionary<int, App.Data.Unit.CActive>.Enumerator it = unit.Active.GetEnumerator();

            while (it.MoveNext())
            {
                var a = it.Current;
                if (a.Value.Level < 1)
                    continue;

                if (a.Value.Desc.SeqNo == 4)
                    levelUp = it.Current.Value;
                if (a.Value.Desc.SeqNo == 5)
                    summon = it.Current.Value;
            }
            // The dictionary enumerator is a struct held in a local, so it is disposed by hand
            // once the scan ends.
            it.Dispose();

            if (summon != null)
            {
                // The summon's monster id comes from the skill's KeyEvent(0), and the spawned
                // NPC's data receives the summoning skill as its ActiveSkill so the summon uses
                // it.
                var s = manager.AddSummon(this, (int)summon.Desc.KeyEvent(0));
                ((App.Data.NPC)s.Data).ActiveSkill = summon;
            }
            if (levelUp != null)
            {
                // The party buff pass runs only in scenario and planet modes; in other modes the
                // coroutine goes straight to the base behaviour.
                if (manager.Mode == GAME_MODE.SCENARIO || manager.Mode == GAME_MODE.PLANET) { 

                yield return new WaitForSeconds(0.2f);   
                while (true) 
                {
                    // The loop body runs a single pass, ending at the break. For example, with 4
                    // group members the buff pass takes about 0.2 + 0.5 + 4 × 0.5 = 2.7 seconds.
                    yield return new WaitForSeconds(0.5f);
                    NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10008));
                    var pList = manager.GetUnitList(this.unit.Group);
                    for (int i = 0; i < pList.Count; ++i)
                    {
                        GameUnit unit = pList[i];
                        if (unit.Data.IsStandBy && manager.Mode == GAME_MODE.RAID)
                            continue;

                        // Every listed unit receives the party buff and the visual effect of the
                        // skill's first buff entry.
                        unit.ApplySkillBuff(BUFF_TARGET.PARTY, levelUp, null);
                        unit.ApplyEffect(levelUp.ApplySkill.BuffList[0].Effect, Vector3.zero);
                        yield return new WaitForSeconds(0.5f);
                    }
                    break;
                }}
            }
            // The base coroutine is chained only after the summon and buff steps, so normal combat
            // starts after them.
            iNext = base.GetNext();
        }

        
        /// ATK 비교
        public int CompareATK(GameUnit x, GameUnit y)
        {
            // Both units' ATK is taken with index 0, and the method never returns 0, so equal ATK
            // sorts x after y. For example, 500 against 300 gives c = 200 and returns 1.
            BigInteger c1 = manager.ATK(x.Data, 0);
            BigInteger c2 = manager.ATK(y.Data, 0);
            BigInteger c = c1 - c2;
            if (c < 0)
                return -1;
            return 1;
        }


        /// 공격 대상 찾기
        protected override void FindTarget(bool bOnly = false)
        {
			if(pSkill == null)
			{
				base.FindTarget(bOnly);
				return;
			}
			
            // active2의 경우 버프 상태가 아닌 것 중 최대ATK로 타겟을 지정한다.
            if (pSkill.Desc.SeqNo == 3)
            {
                // Allies come from the caster's own group; a null list logs a warning and leaves
                // the state unchanged.
                var pList = manager.GetUnitList(unit.Group);
                if (pList == null)
                {
                    Debug.LogWarningFormat("Shaman.FindTarget.SeqNo.3. pList is null");
                    return;
                }
                // The returned list is sorted in place, ascending by ATK, so the strongest unit is
                // last.
                pList.Sort(CompareATK);
                // The buff definition is the first table entry for the skill's BuffPar(0); its
                // BuffGroup is used to skip units that already carry a buff of that group.
                TBL.Data.CBuff buff = Singleton<Table.Manager>.Inst.GenData.Buff[(int)pSkill.Desc.BuffPar(0)][0];

                GameUnit target = null;
                // The walk runs from the highest ATK downward. For example, with ATKs 100, 300 and
                // 500 where the 500 unit already holds the group, the 300 unit is chosen.
                for (int i = pList.Count - 1; i >= 0; --i)
                {
                    GameUnit a = pList[i];
                    if (a.Data.IsStandBy)
                        continue;
                    if (a.Buffs.FindBuffGroup(buff.BuffGroup) >= 0)
                        continue;
                    target = a;
                    break;
                }
                if (target == null)
                {
                    // When no ally qualifies, the skill is skipped and the unit returns to idle
                    // instead of attacking.
                    NextSkill();
					SetAni(UNIT_ANI.IDLE);
					SetState(UNIT_STATE.IDLE);
                    return;
                }
                else
                {
                    this.target = target;
					SetState(UNIT_STATE.ATTACK_BEGIN);
                }
            }
            else
                base.FindTarget(bOnly);
        }

        protected override float UseStandBySkill()
        {
            if(pSkill != null)
            {
                // The sound plays and the base standby skill runs only when a skill is selected;
                // the return value is 1.0 either way.
                NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10008));
                base.UseStandBySkill();
            }

            return 1.0f;
        }
    }
}
