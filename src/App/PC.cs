/*
 * A player character's data, wrapping a Net.Character record. It keeps that record's skill maps in
 * step with the base unit's live active skills. It also applies grade, level and skill changes,
 * and handles weapon and pet equipping. Each change updates the local record first, then notifies
 * Global.Data.User. Some changes also queue a request to the server. SetTempWeapon and
 * RestoreTempWeapon change only local state and are meant to be used as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Utils;
using App.Net;
using Table;
using UnityEngine;

namespace App
{
    namespace Data
    {
        public class PC : Unit
        {
            /// <summary>
            /// The same object passed to the base constructor, so edits here change the record the
            /// unit reads from.
            /// </summary>
            protected Net.Character character;

            /// <summary>
            /// Passed to OnLevelUp so the user data can tell a player character from a helper.
            /// </summary>
            protected int unitType; // 1 pc, 2 helper
            /// <summary>
            /// Calling GradeUp with the stored grade fills in any skills that grade unlocks but the
            /// record lacks. The helper constructor below skips this step.
            /// </summary>
            public PC(Net.Character iBase) : base(iBase)
            {
                character           = iBase;

                GradeUp(character.grade.ToInt());
                
                unitType = 1;
            }
            
            public PC(Net.Helper helper) : base(helper)
            {
                character = helper;
                unitType = 2;
            }

            public string Param
            {
                get { return character.param; }
                set { character.param = value; }
            }
            
            public void LevelUp(int level)
            {
                // Guards against a missing record: nothing is stored and no event is raised.
                if ( character == null ) { return ; }
                character.level.SetValue(level);
                Global.Data.User.OnLevelUp(Idx, level, unitType);
            }

            protected bool bModified = true;
            // 승급작업 : 경험치, 패시브, 액티브
            public void GradeUp(int grade)
            {
                // Each of the three queries keeps only the table rows whose CharIdx matches this
                // character, keyed as in the table.
                Dictionary<int, TBL.Data.CActive> activeSkills = Table.Manager.Inst.Reader.Active
                    .Where(p => p.Value.CharIdx == Idx)
                    .ToDictionary(p => p.Key, p => p.Value);
                
                Dictionary<int, TBL.Data.CPassive> passiveSkills = Table.Manager.Inst.Reader.Passive
                    .Where(p => p.Value.CharIdx == Idx)
                    .ToDictionary(p => p.Key, p => p.Value);
                
                Dictionary<int, TBL.Data.CStandby> standbySkills = Table.Manager.Inst.Reader.Standby
                    .Where(p => p.Value.CharIdx == Idx)
                    .ToDictionary(p => p.Key, p => p.Value);

                int activeCount = activeSkills.Count;
                int passiveCount = passiveSkills.Count;
                int standbyCount = standbySkills.Count;
                // The loop runs from 0 to grade inclusive. A skill is added at the first index
                // that reaches its OpenGrade and is skipped afterwards because it is then present.
                // For example, with grade 2, a skill with OpenGrade 1 is added at index 1 and
                // skipped at index 2. A skill with OpenGrade 3 is never added.
                for (int index = 0; index <= grade; index++)
                {
                    foreach (var v in activeSkills)
                    {
                        // 같은 캐릭터이고 오만값이 같아야 하고 기본 보유 하고 있어야 skip
                        if (v.Value.CharIdx  != Idx || index < v.Value.OpenGrade ||
                            active.ContainsKey(v.Value.SeqNo)) { continue; }
                        Net.Skill newSkill = new Net.Skill();
                        newSkill.idx = v.Value.SeqNo;
                        // Skills open from grade 0 start at level 1, and all others start at level
                        // 0.
                        newSkill.level = (v.Value.OpenGrade == 0 ? 1 : 0);
                        // The record's active map is keyed by the skill number as a string, while
                        // the live active map is keyed by the integer.
                        character.active[newSkill.idx.ToString()] = newSkill;

                        // The live skill object comes from a shared pool and is initialised with
                        // the same index and level as the record entry.
                        active[v.Value.SeqNo] = Global.Pool.ActiveSkill.GetObject();
                        active[v.Value.SeqNo].Init(Idx, new Net.Skill(v.Value.SeqNo, newSkill.level));
                    }
                
                    foreach (var v in passiveSkills)
                    {
                        // 같은 캐릭터이고 오만값이 같아야 하고 기본 보유 하고 있어야 skip
                        if (v.Value.CharIdx  != Idx || index < v.Value.OpenGrade ||
                            character.passive.ContainsKey(v.Value.ID)) { continue; }
                        // Passive and standby skills exist only in the record maps, with no live
                        // object created for them.
                        Net.Skill newPassive = new Net.Skill(v.Value.ID, (v.Value.OpenGrade == 0 ? 1 : 0));
                        character.passive[v.Value.ID] = newPassive;
                    }
                
                    foreach (var v in standbySkills)
                    {
                        // 같은 캐릭터이고 오만값이 같아야 하고 기본 보유 하고 있어야 skip
                        if (v.Value.CharIdx  != Idx || index < v.Value.OpenGrade ||
                            character.standby.ContainsKey(v.Value.Index)) { continue; }
                        Net.Skill newStandby = new Net.Skill(v.Value.Index, (v.Value.OpenGrade == 0 ? 1 : 0));
                        character.standby[v.Value.Index] = newStandby;
                    }
                }
                
                character.grade.SetValue(grade);
                // The grade multiplier is the table constant raised to the power Grade. A constant
                // of 1.1 at grade 2 gives 1.21, and grade 0 gives 1.
                gradeParam = Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, Grade);
                Global.Data.User.OnGradeUp(Idx, grade);
            }

            public void SkillUp(int idx, int lvl, Enum.SKILL_KIND skillType)
            {
                // Each branch runs only when the kind matches and the skill is already present. An
                // unknown idx or mismatched kind changes nothing.
                if (skillType == Enum.SKILL_KIND.ACTIVE && Active.ContainsKey(idx))
                {
                    Active[idx].Level = lvl;
                    Global.Data.User.OnSkillUp(Idx, idx);
                
                    // The record entry is read, given the new level and stored back under the
                    // string key, so the record matches the live skill.
                    Net.Skill activeSkill = character.active[idx.ToString()];
                    activeSkill.level = lvl;
                    character.active[idx.ToString()] = activeSkill;
                }

                if (skillType == Enum.SKILL_KIND.PASSIVE && Passive.ContainsKey(idx))
                {
                    Passive[idx].level = lvl;
                    // Only a passive change triggers a user-wide stats recalculation here.
                    Global.Data.User.ModifyStats();
                    Net.Skill passive = character.passive[idx.ToString()];
                    passive.level = lvl;
                    character.passive[idx.ToString()] = passive;
                }

                if (skillType == Enum.SKILL_KIND.STANDBY && Standby.ContainsKey(idx))
                {
                    Standby[idx].level = lvl;
                    Net.Skill standby = character.standby[idx.ToString()];
                    standby.level = lvl;
                    character.standby[idx.ToString()] = standby;
                }
            }

            protected int pWeapon;
            /// <summary>
            /// A nonzero pWeapon is a temporary or fixed weapon that overrides the stored one.
            /// </summary>
            public int Weapon { get { return pWeapon == 0 ? character.weapon : pWeapon; } }
            public void SetWeapon(int idx)
            {
                // Both checks throw before any state changes, so a rejected weapon leaves the old
                // equip flags intact.
                if ( !Global.Data.User.WeaponInven.ContainsKey(idx) ) { throw new Exception(string.Format("__not_has_weapon. idx:{0}", idx)); }
                if ( Table.Manager.Inst.Reader.Arms[idx].Type != this.Type ) { throw new Exception(string.Format("__not_match_type. idx:{0}, pc:{1}", idx, Idx)); }
                // A weapon index of 0 or less means nothing is equipped, so there is nothing to
                // unequip.
                if ( 0 < character.weapon ) { Global.Data.User.WeaponInven[character.weapon].SetEquip(false); } 
                
                character.weapon = idx;
                Global.Data.User.WeaponInven[character.weapon].SetEquip(true);
                Global.Data.User.OnWeaponSwap(Idx, idx);
                ModifyStats();
                ApplyGameStats();
                Global.Data.User.ModifyStats();

                // The server request is queued with no callback after the local state has already
                // changed.
                Core.Utils.Singleton<Net.ApiTrans>.Inst.AddWaitQueue( new PcEquipWeapon.Req(Idx, idx), null );
            }

            /// <summary>
            /// Unlike SetWeapon, this path has no ownership or type check and sends no server
            /// request. character.weapon stays as it was, and Weapon returns idx until
            /// RestoreTempWeapon clears pWeapon. WeaponInven must contain idx, or the indexer
            /// fails.
            /// </summary>
            public void SetTempWeapon(int idx)
            {
                pWeapon = idx;
                
                if ( 0 < character.weapon ) { Global.Data.User.WeaponInven[character.weapon].SetEquip(false); }
                Global.Data.User.WeaponInven[pWeapon].SetEquip(true);
                ModifyStats();
                ApplyGameStats();
                Global.Data.User.ModifyStats();
            }

            public void RestoreTempWeapon()
            {
                // Reverses SetTempWeapon's flags. It relies on pWeapon still holding the temporary
                // index, so it must follow a SetTempWeapon call.
                Global.Data.User.WeaponInven[pWeapon].SetEquip(false);
                if ( 0 < character.weapon ) { Global.Data.User.WeaponInven[character.weapon].SetEquip(true); }
                pWeapon = 0;
                
                ModifyStats();
                ApplyGameStats();

                Global.Data.User.ModifyStats();
            }

            /// <summary>
            /// This method and ApplyGameStats both delegate to the user-wide recalculation, so a
            /// sequence like the one in SetWeapon recalculates three times.
            /// </summary>
            public void ModifyStats()
            {
                Global.Data.User.ModifyStats();
            }

            public void ApplyGameStats()
            {
                Global.Data.User.ModifyStats();
            }

            public Net.SkillMap Passive { get { return character.passive; } }
            public Net.SkillMap Standby { get { return character.standby; } }

            public long EquippedPetId { get { return character.equipPetId; } }
            /// <summary>
            /// True when any inventory pet is flagged leader and prefers this character.
            /// </summary>
            public bool HasLeaderPet { get { return Global.Data.User.PetInven.Values.Any(pet => pet.leader && pet.preferredDealer == character.idx); } }

            /// <summary>
            /// A petId of 0 or less skips the checks and simply clears the current leader. A
            /// positive id must belong to an owned pet that is currently equipped, or it throws
            /// before any change.
            /// </summary>
            public void SetLeaderPet(long petId, bool syncToServer = true)
            {
                if (0 < petId)
                {
                    if (!Global.Data.User.PetInven.ContainsKey(petId))
                        throw new Exception(string.Format("__not_has_pet. petId:{0}", petId));

                    if(!Global.Data.User.PetInven[petId].equip)
                        throw new Exception("동행중인 펫만 리더펫으로 설정할 수 있음");
                }

                
                // Only the first pet found with the leader flag is cleared before the new one is
                // set.
                Net.Pet prevLeader = Global.Data.User.PetInven.Values.FirstOrDefault(p => p.leader);
                if (null != prevLeader)
                    prevLeader.SetLeader(false);

                
                if(0 < petId)
                    Global.Data.User.PetInven[petId].SetLeader(true);

                ModifyStats();
                ApplyGameStats();

                // Uses Push rather than the wait queue used for weapons, and is skipped when the
                // caller syncs through another request.
                if (syncToServer)
                    Core.Utils.Singleton<Net.ApiTrans>.Inst.Push(new PetChangeLeader.Req(petId), null);
            }

            public void EquipPet(long petId, bool syncToServer = true)
            {
                if ( !Global.Data.User.Pets.ContainsKey(petId) ) { throw new Exception(string.Format("__not_has_pet. petId:{0}", petId )); }
                
                // 이미 가진 것이 있을 때는.. 가진 것을 지우고...
                if ( 0 < character.equipPetId && Global.Data.User.PetInven.ContainsKey(character.equipPetId) ) { Global.Data.User.PetInven[character.equipPetId].SetEquip(false); }
                
                // The new id is stored before setting the flag. PetInven must contain petId, or
                // the indexer fails.
                character.equipPetId = petId;
                Global.Data.User.PetInven[character.equipPetId].SetEquip(true);

                // equipped pet is leader pet
                if (this.HasLeaderPet)
                    SetLeaderPet(petId, false);

                ModifyStats();
                ApplyGameStats();

                if ( syncToServer ) { Core.Utils.Singleton<Net.ApiTrans>.Inst.Push( new PetEquip.Req(petId), null ); }
            }
        
        }//class
    }//Data
}//App
