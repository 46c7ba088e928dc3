/*
 * Tracks the buffs applied to a unit and folds matching buffs into stat values. Each Buff wraps a
 * buff row, a lifetime mode and a level, and it takes a pooled ApplySkill that it hands back in
 * CleanUp. BuffList hides Clear and RemoveAt so that buffs removed through it go back to the Buff
 * pool. The ApplyBuff and GetBuffValue methods walk the list in order, and the removal methods
 * strip entries by sequence number or by skill tag.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Enum;
using Core.Utils;
using Core.BigInt;
using TBL.Data;
using App.Game;

namespace App
{
	/// <summary>
	/// Pooled instance of one buff on a unit; Index holds the row's SeqNo and Skill holds the
	/// lifetime tag chosen in Init.
	/// </summary>
	public class Buff : PooledObject
    {
        protected CBuff desc;
        public int Index;
        public float Remain;
        public float Period;
        public int Skill;
        public BigInteger Value;
        public ApplySkill Apply;
        public string Icon;
        public int Overlap;

        private int skillLv;

        public GameObject Effect;

        public Buff()
        {
        }

        /// <summary>
        /// Returns the owned ApplySkill to its pool, so a Buff must not be cleaned up while another
        /// object still uses its Apply.
        /// </summary>
        public override void CleanUp()
        {
            Remain = 0f;
            Period = 0f;
            Skill = 0;

            Global.Pool.ApplySkill.ReleaseObject(Apply);
        }

        public CBuff Desc { get { return desc; } }
        public int Level { get { return skillLv; } }

        public void Init(CBuff desc, int skill, int lv = 1)
        {
            Index = desc.SeqNo;
            this.desc = desc;

            // ApplyTime chooses the lifetime: -1 ties the buff to the given skill id, which
            // RemoveSkillApply can match; -2 tags it -2; any other value tags it -1 and loads
            // Period and Remain from the row.
            if (desc.ApplyTime == -1f)
            {
                Skill = skill;
            }
            else if(desc.ApplyTime == -2f)
            {
                Skill = -2;
            }
            else
            {
                Skill = -1;
                Period = desc.Period;
                Remain = desc.ApplyTime;
            }

            // Each Buff gets its own pooled ApplySkill, set up from the same buff row.
            Apply = Global.Pool.ApplySkill.GetObject();
            Apply.Init(desc);

            skillLv = lv;

            Icon = desc.Icon;
        }

        public void Init(CBuff desc, BigInteger value)
        {
            // Calling the first overload with skill 0 resets the lifetime fields and the level to
            // 1 before the value and overlap count are stored.
            Init(desc, 0, 1);

            Index = desc.SeqNo;
            this.Value = value;

            this.Overlap = desc.Overlap;

            Apply = Global.Pool.ApplySkill.GetObject();
            Apply.Init(desc);

            Icon = desc.Icon;
        }
    }

    public class BuffList : List<Buff>
    {
        public BuffList()
        {
        }

        ~BuffList()
        {
            base.Clear();
        }

        /// <summary>
        /// Removes entries one at a time through the pooling RemoveAt. Because it hides List.Clear,
        /// a call made through a List&lt;Buff&gt; reference reaches the base method and does not
        /// pool the buffs.
        /// </summary>
        public void Clear()
        {
            while (Count > 0)
            {
                this.RemoveAt(0);
            }
        }

        //시작시 넣어준 stat buff
        public BigInteger ApplyBuff(BigInteger value, int stats, bool bOut = false)
        {
            if (this.Count == 0)
            {
                return value;
            }

            for (int i = 0; i < this.Count; ++i)
            {
                Buff buff = this[i];
                // Only buffs with When equal to 1 and a matching stat type take part; all others
                // are skipped.
                if (buff.Desc.When != 1 || buff.Desc.StatType != stats)
                {
                    continue;
                }

                // The value grows linearly with level: ApplyValue 0.1, ApplyLevel 0.05 and Level 3
                // give 0.1 + 0.05 × 2 = 0.2.
                float v = buff.Desc.ApplyValue + (buff.Desc.ApplyLevel * (buff.Level - 1));

                // Buffs are applied in list order, so mixing modes depends on order: with the int
                // overload, 100 then ×1.5 then +10 gives 160, while +10 then ×1.5 gives 165.
                switch (buff.Desc.ApplyCalc)
                {
                    case 1:
                    case 3:
                        // A negative multiplier becomes 1 + v, floored at 0: -0.3 becomes 0.7, and
                        // -1.5 becomes 0.
                        if (v < 0f)
                        {
                            // - %는 1-%로 해서 값이음수로 출력되는것을 방지
                            v = (1f + v) < 0f ? 0f : (1f + v);
                        }

                        value *= (BigInteger)v;
                        break;
                    case 2:
                    case 4:
                        value += (BigInteger)v;
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Returns the passed-in value when the list is empty or no buff matches. Modes 1
        /// and 3 multiply; modes 2 and 4 add.
        /// </summary>
        public float GetBuffValue(int stats, float value = 0f)
        {
            if (this.Count == 0)
            {
                return value;
            }

            for (int i = 0; i < this.Count; ++i)
            {
                Buff buff = this[i];
                if (buff.Desc.When != 1 || buff.Desc.StatType != stats)
                {
                    continue;
                }

                float v = buff.Desc.ApplyValue + (buff.Desc.ApplyLevel * (buff.Level - 1));

                switch (buff.Desc.ApplyCalc)
                {
                    case 1:
                    case 3:
                        value *= v;
                        break;
                    case 2:
                    case 4:
                        // For dash cooldown, the additive modes subtract, so a positive buff value
                        // shortens the cooldown.
                        if (stats == (int)Core.StatManager.STAT.DASH_COOLTIME)
                        {
                            value -= v;
                        }
                        else
                        {
                            value += v;
                        }
                        break;
                }
            }

            return value;
        }

        public int ApplyBuff(int value, int stats)
        {
            if (this.Count == 0)
            {
                return value;
            }

            for (int i = 0; i < this.Count; ++i)
            {
                Buff buff = this[i];
                if (buff.Desc.When != 1 || buff.Desc.StatType != stats)
                {
                    continue;
                }

                // The buff value is kept as a float, so a factor such as 1.4 scales the stat.
                float v = buff.Desc.ApplyValue + (buff.Desc.ApplyLevel * (buff.Level - 1));

                switch (buff.Desc.ApplyCalc)
                {
                    case 1:
                    case 3:
                        // The product is rounded after each buff: 7 × 1.4 = 9.8 becomes 10.
                        value = Mathf.RoundToInt(value * v);
                        break;
                    case 2:
                    case 4:
                        value += Mathf.RoundToInt(v);
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Scans for a buff whose Index equals seqNo, removes it and restarts the scan; the loop
        /// ends only when a full pass removes nothing, so every match is removed.
        /// </summary>
        public void RemoveSkillApplyByDispel(int seqNo)
        {
            bool bChanged = false;

            do
            {
                bChanged = false;

                for (int i = 0; i < this.Count; ++i)
                {
                    Buff buff = this[i];
                    if (buff.Index == seqNo)
                    {
                        bChanged = true;
                        this.RemoveAt(i);
                        break;
                    }
                }
            }
            while (bChanged == true);
        }

        /// <summary>
        /// Matches on the Skill tag, so passing -1 removes every timed buff and -2 removes every
        /// buff whose ApplyTime was -2.
        /// </summary>
        public void RemoveSkillApply(int skill)
        {
            bool bChanged = false;

            do
            {
                bChanged = false;

                for (int i = 0; i < this.Count; ++i)
                {
                    Buff buff = this[i];
                    if (buff.Skill == skill)
                    {
                        bChanged = true;
                        this.RemoveAt(i);
                        break;
                    }
                }
            }
            while (bChanged == true);
        }

        /// <summary>
        /// Hides List.RemoveAt and returns the buff to the pool before removing it; the released
        /// object must no longer be used by callers.
        /// </summary>
        public new void RemoveAt(int idx)
        {
            Buff removeBuff = this[idx];
            Global.Pool.Buff.ReleaseObject(removeBuff);

            base.RemoveAt(idx);
        }

        /// <summary>
        /// Returns the index of the first buff whose row has this buff group, or -1 when none does.
        /// </summary>
        public int FindBuffGroup(int idx)
        {
            int pos = -1;

            for(int i = 0; i < this.Count; ++i)
            {
                if(this[i].Desc.BuffGroup == idx)
                {
                    pos = i;
                    break;
                }
            }

            return pos;
        }

        /// <summary>
        /// Compares against the row's icon, not against the Icon field copied into each Buff.
        /// </summary>
        public bool FindByIcon(string name)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                if (this[i].Desc.Icon == name)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
