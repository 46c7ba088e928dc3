/*
 * Wraps a network unit record (player character, monster, helper or pet) together with its table
 * data: a pooled description, an animation set and pooled runtime skills. Each constructor looks
 * up its table rows by index, throws if a row is missing, and caches a grade multiplier equal to
 * CONST["CHAR_GRADEUP_INC_PAR1"] raised to the grade. SetGrade and OnGradeUp change the grade and
 * recompute that multiplier; OnGradeUp also unlocks skills for each grade gained. Free returns the
 * description to its pool. Level-up cost accumulates until GetLevelUpCost reports it and resets
 * it.
 */
using System;
using System.Collections.Generic;
using Core.BigInt;
using Core.Utils;
using Table;
using TBL.Data;
using UnityEngine;

namespace App.Data
{
    public class Unit
    {
        protected App.Net.Unit iBase;
        protected App.Enum.UNIT_GENERIC eGeneric;
        protected App.Net.Stats gameStats = new App.Net.Stats();
        /// <summary>
        /// Table skills of this character that it does not yet own, keyed by SeqNo; assigned only
        /// by the character constructor, so it stays null for monster, helper and pet units.
        /// </summary>
        public readonly Dictionary<int, TBL.Data.CActive> InActive;
        protected int type;

        protected App.Enum.UNIT_GROUP eGrp;
        public bool IsStandBy;
        /// <summary>
        /// Each instance takes the next value of the shared static counter, so the first unit
        /// created gets 1.
        /// </summary>
        protected long uuid = ++_uuid;
        protected readonly UnitDesc desc;
        protected readonly CAni ani;
        static protected long _uuid = 0;

        /// <summary>
        /// Grade up to which skills have been unlocked; OnGradeUp starts from the grade after it.
        /// The monster constructor leaves it at 0.
        /// </summary>
        private int pGrade;
        /// <summary>
        /// Cached multiplier for the current Grade only; set by the constructors and recomputed by
        /// SetGrade or OnGradeUp.
        /// </summary>
        protected float gradeParam = 1f;
        /// <summary>
        /// Runtime skills keyed by skill index, which is the table SeqNo.
        /// </summary>
        protected Dictionary<int, CActive> active;
        protected BigInteger iLvCost = new BigInteger();

        /// <summary>
        /// Pooled runtime skill: Init binds it to a network skill and a table row and rents an
        /// ApplySkill, which CleanUp returns to its pool.
        /// </summary>
        public class CActive : PooledObject
        {
            protected App.Net.Skill iBase;
            public CActive() { }
            public override void CleanUp()
            {
                Global.Pool.ApplySkill.ReleaseObject(apply);
            }

            public int Idx { get { return iBase.idx; } }
            public int Level { 
                get { return iBase.level; } 
                set { iBase.level = value; } 
            }

            public TBL.Data.CActive Desc;
            public int ParamIdx;
            public int LoopCnt;
            public object Tag;
            protected ApplySkill apply;
            public ApplySkill ApplySkill { get { return apply; } }
            public float Distance;

            /// <summary>
            /// Scans the Active table for the first row whose CharIdx matches and whose SeqNo
            /// equals this skill's index, then throws if there is none. iBase must be assigned
            /// first because Idx reads it.
            /// </summary>
            public void Init(int charIdx, App.Net.Skill iBase)
            {
                this.iBase = iBase;
                var iter = Table.Manager.Inst.Reader.Active.GetEnumerator();
                while (iter.MoveNext())
                {
                    var kv = iter.Current;
                    if ((kv.Value.CharIdx != charIdx) || (kv.Value.SeqNo != Idx)) continue;
                    Desc = kv.Value;
                    ParamIdx = 0;
                    apply = Global.Pool.ApplySkill.GetObject();
                    apply.Init(kv.Value, this);
                    // The early return skips the Dispose after the loop, so the enumerator is
                    // disposed here too.
                    iter.Dispose();
                    return;
                }
                iter.Dispose();
                throw new Exception(string.Format("idx:{0}, skill:{1}. ex:__not_existed_skill", charIdx, Idx));
            }
        }

        public Unit(App.Net.Character unit)
        {
            eGeneric = App.Enum.UNIT_GENERIC.PC_UNIT;
            iBase = unit;
            // iBase is assigned just above because Idx reads it.
            if (!Table.Manager.Inst.Reader.Character.ContainsKey(Idx))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_pc_data", Idx));
            }
            CCharacter dex = Table.Manager.Inst.Reader.Character[Idx];
            if (!Table.Manager.Inst.Reader.Ani.ContainsKey(dex.Ani))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_ani_data", dex.Ani));
            }
            ani = Table.Manager.Inst.Reader.Ani[dex.Ani];
            eGrp = App.Enum.UNIT_GROUP.PLAYER;
            desc = Global.Pool.UnitDesc.GetObject();
            desc.Init(dex);
            type = dex.UnitType;
            active = new Dictionary<int, CActive>();
            foreach (var kv in unit.active)
            {
                active[kv.Value.idx] = Global.Pool.ActiveSkill.GetObject();
                active[kv.Value.idx].Init(Idx, kv.Value);
            }

            {
                // Keeps every table skill of this character whose SeqNo is not a key of active, so
                // owned and not-yet-owned skills never overlap.
                var iter = Table.Manager.Inst.Reader.Active.GetEnumerator();
                InActive = new Dictionary<int, TBL.Data.CActive>();
                while (iter.MoveNext())
                {
                    var kv = iter.Current;
                    if (kv.Value.CharIdx != unit.idx) continue;
                    if (active.ContainsKey(kv.Value.SeqNo)) continue;
                    InActive[kv.Value.SeqNo] = kv.Value;
                }
                iter.Dispose();
            }

            // Starts the unlock point at the stored grade, so OnGradeUp only unlocks skills for
            // grades above it.
            pGrade = unit.grade.ToInt();
            // For example, a constant of 1.1 at grade 3 gives 1.1^3 = 1.331.
            gradeParam = Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, Grade);
        }

        /// <summary>
        /// Builds a unit from the monster table with a new network record at the given level and
        /// grade 1.
        /// </summary>
        public Unit(int npc, int level, App.Enum.UNIT_GROUP eGrp)
        {
            eGeneric = App.Enum.UNIT_GENERIC.NPC_UNIT;
            if (!Table.Manager.Inst.Reader.Monster.ContainsKey(npc))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_npc_data", npc));
            }
            CMonster dex = Table.Manager.Inst.Reader.Monster[npc];
            if (!Table.Manager.Inst.Reader.Ani.ContainsKey(dex.Ani))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_ani_data", dex.Ani));
            }
            ani = Table.Manager.Inst.Reader.Ani[dex.Ani];
            this.eGrp = eGrp;
            iBase = new App.Net.Unit();
            iBase.idx = npc;
            iBase.level.SetValue(level);
            iBase.grade.SetValue(1);
            // Must follow grade.SetValue(1), because Grade reads the network record.
            gradeParam = Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, Grade);
            desc = Global.Pool.UnitDesc.GetObject();
            desc.Init(dex);
            active = new Dictionary<int, CActive>();
            for (int i = 0; i < desc.SkillSeq.Count; i++)
            {
                int activeIdx = desc.SkillSeq[i];
                // A zero ends the skill list, so SkillSeq [101, 102, 0, 105] yields only skills
                // 101 and 102.
                if (activeIdx == 0) break;
                // These network skills are kept only by their CActive and are not added to
                // iBase.active.
                var cActive = new App.Net.Skill();
                cActive.idx = activeIdx;
                cActive.level = 1;
                active[activeIdx] = Global.Pool.ActiveSkill.GetObject();
                active[activeIdx].Init(Idx, cActive);
            }
        }

        /// <summary>
        /// Same steps as the character constructor, but using the Helper table and the HELPER
        /// group, and without building InActive.
        /// </summary>
        public Unit(App.Net.Helper helper)
        {
            eGeneric = App.Enum.UNIT_GENERIC.HELP_UNIT;
            iBase = helper;
            if (!Table.Manager.Inst.Reader.Helper.ContainsKey(Idx))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_pc_data", Idx));
            }
            CHelper dex = Table.Manager.Inst.Reader.Helper[Idx];
            if (!Table.Manager.Inst.Reader.Ani.ContainsKey(dex.Ani))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_ani_data", dex.Ani));
            }
            ani = Table.Manager.Inst.Reader.Ani[dex.Ani];
            eGrp = App.Enum.UNIT_GROUP.HELPER;
            desc = Global.Pool.UnitDesc.GetObject();
            desc.Init(dex);
            active = new Dictionary<int, CActive>();
            foreach (var kv in helper.active)
            {
                active[kv.Value.idx] = Global.Pool.ActiveSkill.GetObject();
                active[kv.Value.idx].Init(Idx, kv.Value);
            }
            pGrade = helper.grade.ToInt();
            gradeParam = Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, Grade);
        }

        /// <summary>
        /// Same steps using the Pets table and the PET group.
        /// </summary>
        public Unit(App.Net.Pet pet)
        {
            eGeneric = App.Enum.UNIT_GENERIC.PET_UNIT;
            iBase = pet;
            if (!Table.Manager.Inst.Reader.Pets.ContainsKey(Idx))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_pet_data", Idx));
            }
            CPets dex = Table.Manager.Inst.Reader.Pets[Idx];
            if (!Table.Manager.Inst.Reader.Ani.ContainsKey(dex.Ani))
            {
                throw new Exception(string.Format("idx:{0}. not_existed_ani_data", dex.Ani));
            }
            ani = Table.Manager.Inst.Reader.Ani[dex.Ani];
            eGrp = App.Enum.UNIT_GROUP.PET;
            desc = Global.Pool.UnitDesc.GetObject();
            desc.Init(dex);
            active = new Dictionary<int, CActive>();
            foreach (var kv in pet.active)
            {
                active[kv.Value.idx] = Global.Pool.ActiveSkill.GetObject();
                active[kv.Value.idx].Init(Idx, kv.Value);
            }
            pGrade = pet.grade.ToInt();
            gradeParam = Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, Grade);
        }

        public int Idx { get { return iBase.idx; } }
        /// <summary>
        /// Read from the network record on every call, so it can be ahead of pGrade until OnGradeUp
        /// runs.
        /// </summary>
        public int Grade { get { return iBase.grade.ToInt(); } }
        public int Level { get { return iBase.level.ToInt(); } }

        public Dictionary<int, CActive> Active { get { return active; } }

        public App.Enum.UNIT_GENERIC GENERIC { get { return eGeneric; } }

        /// <summary>
        /// Updates the grade and the cached multiplier only; pGrade and the skills are left as they
        /// are.
        /// </summary>
        public void SetGrade(int value)
        {
            iBase.grade.SetValue(value);
            gradeParam = Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, Grade);
        }

        public App.Net.Stats GameStats { get { return GetStats(); } }

        /// <summary>
        /// Returns the user's stored stats for this index, or a new empty Stats when there are
        /// none; that new object is not kept, so changes made to it are lost.
        /// </summary>
        protected virtual App.Net.Stats GetStats()
        {
            if (Global.Data.User.GameStats.chars.ContainsKey(Idx))
            {
                return Global.Data.User.GameStats.chars[Idx].stats;
            }
            return new App.Net.Stats();
        }

        public int Type { get { return type; } }
        public long UUID { get { return uuid; } }
        /// <summary>
        /// After this call Active returns null.
        /// </summary>
        public void Free()
        {
            Global.Pool.UnitDesc.ReleaseObject(desc);
            active = null;
        }

        public App.Enum.UNIT_GROUP Group
        {
            get { return eGrp; }
            set { eGrp = value; }
        }

        public UnitDesc Desc { get { return desc; } }
        public CAni Ani { get { return ani; } }

        /// <summary>
        /// For each grade above pGrade up to Grade, adds the skill at SkillOpen[grade - 1] to both
        /// the network record (under a string key) and the runtime dictionary. For example, pGrade
        /// 2 and Grade 4 read SkillOpen[2] and SkillOpen[3]. A zero stops the loop, yet pGrade
        /// still moves to Grade.
        /// </summary>
        protected void OnGradeUp()
        {
            for (int grade = pGrade + 1; grade <= Grade; ++grade)
            {
                int activeIdx = Desc.SkillOpen[grade - 1];
                if (activeIdx == 0) break;
                var cActive = new App.Net.Skill();
                cActive.idx = activeIdx;
                cActive.level = 1;
                iBase.active[activeIdx.ToString()] = cActive;
                active[activeIdx] = Global.Pool.ActiveSkill.GetObject();
                active[activeIdx].Init(Idx, cActive);
            }
            pGrade = Grade;
            gradeParam = Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, Grade);
        }

        public int Costume { get { return getCostume(); } set { iBase.costume = value; } }
        /// <summary>
        /// Returns the costume only when it is positive and the user's costume map accepts it;
        /// otherwise it returns 0.
        /// </summary>
        protected virtual int getCostume()
        {
            if (iBase.costume > 0 && Global.Data.User.CostumeMap.IsValiate(iBase.costume)) return iBase.costume;
            return 0;
        }

        /// <summary>
        /// Uses the cached value for the current grade and computes the power for any other grade.
        /// </summary>
        public float GetGradeParam(int grade)
        {
            if (grade == Grade) return gradeParam;
            return Mathf.Pow(Table.Manager.Inst.Reader.CONST["CHAR_GRADEUP_INC_PAR1"].Value, grade);
        }

        public void AddLevelUpCost(BigInteger val)
        {
            iLvCost += val;
        }

        /// <summary>
        /// Converts the total to its network string and resets it to zero, so each added amount is
        /// reported once.
        /// </summary>
        public string GetLevelUpCost()
        {
            string str = iLvCost.ToNet();
            iLvCost = 0;
            return str;
        }

    }
}
