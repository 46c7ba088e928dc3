/*
 * Holds the data one skill application needs (ranges, parameters, hit effect and sound, buff,
 * distances, target filters), filled from table rows and reused through an object pool. Each Init
 * overload fits one row kind: an active-skill row, a projectile row combined with the active row
 * that fired it, or a buff row. The two skill overloads build fresh lists from the row and may
 * cache a generated buff list. CleanUp runs when the object returns to the pool and resets only
 * the fill and buff fields, so every reuse must start with an Init.
 */
using UnityEngine;
using System.Collections.Generic;
using static App.Data.Unit;
using Core.BigInt;
using Core.Utils;
using Table;
using TBL.Data;
using App.Enum;

namespace App
{
    /// <summary>
    /// 스킬 적용 데이터
    /// </summary>
	public class ApplySkill : PooledObject
    {
        /// <summary>
        /// 스킬번호.
        /// </summary>
        protected int _ID;

        /// <summary>
        /// 순번.
        /// </summary>
        protected int _SeqNo;

        /// <summary>
        /// 적용 형태
        /// </summary>
        protected SKILL_RANGE _RangeType;
        /// <summary>
        /// 적용 범위
        /// </summary>
        /// <value>The range value.</value>
        protected List<float> _RangeValue;

        /// <summary>
        /// 스킬계산 수치
        /// </summary>
        /// <value>The parameter.</value>
        protected List<float> _Parameter;

        /// <summary>
        /// 피격 연출
        /// </summary>
		protected int _DamagedEffect;

        /// <summary>
        /// 피격 사운드
        /// </summary>
        protected string _DamagedSound;

        /// <summary>
        /// 버프 종류
        /// </summary>
        /// <value>The buff.</value>
        protected SKILL_BUFF _Buff;

        protected List<float> _Buff_Par;

        /// <summary>
        /// 상호버프 중복제거
        /// </summary>
        protected int _DispelGroup;

        /// <summary>
        /// 유닛 FIXED시 사거리
        /// </summary>
		protected float _Distance;

        /// <summary>
        /// 원거리 사거리
        /// </summary>
		protected float _Distance2;

        /// <summary>
        /// 스킬 / 일반공격 여부
        /// </summary>
		protected bool _IsSkill;

        /// <summary>
        /// 타겟 타입
        /// </summary>
        protected List<int> _Target;

        /// <summary>
        /// 타겟팅 유닛 상태
        /// </summary>
        protected List<UNIT_TYPE_AIRGROUND> _AirGround;

        /// <summary>
        /// 가중치
        /// </summary>
        protected float _Value_Level;

        /// <summary>
        /// 대상
        /// </summary>
        protected App.Data.Unit.CActive parent;

        /// <summary>
        /// Set only when the buff kind is 2 and the first buff parameter, truncated to int, is a
        /// key in the generated buff table; otherwise null, so readers must check it before use.
        /// </summary>
        protected Table.Ganerate.BuffList buffList;
        /// <summary>
        /// Both skill Init overloads reset the fill to alpha 1 and white; Init(CBuff) replaces them
        /// only when the buff row gives a positive FillAlpha.
        /// </summary>
        public float FillAlpha;
        public Color FillColor;
        public float Scale;

        public ApplySkill()
        {
        }

        public int ID { get { return _ID; } }
        public int SeqNo { get { return _SeqNo; } }
        public SKILL_RANGE RangeType { get { return _RangeType; } }
        public List<float> RangeValue { get { return _RangeValue; } }
        public List<float> Parameter { get { return _Parameter; } }
        public int DamagedEffect { get { return _DamagedEffect; } }
        public string DamagedSound { get { return _DamagedSound; } }
        public SKILL_BUFF Buff { get { return _Buff; } }
        public List<float> Buff_Par { get { return _Buff_Par; } }
        public int DispelGroup { get { return _DispelGroup; } }
        public float Distance { get { return _Distance; } }
        public float Distance2 { get { return _Distance2; } }
        public bool IsSkill { get { return _IsSkill; } }
        public List<int> Target { get { return _Target; } }
        public List<UNIT_TYPE_AIRGROUND>AirGround { get { return _AirGround; } }
        public float Value_Level { get { return _Value_Level; } }
        public App.Data.Unit.CActive Parent { get { return parent; } }
        public Table.Ganerate.BuffList BuffList { get { return buffList; } }

        /// <summary>
        /// Copies an active-skill row into this object, building new lists on every call so a
        /// pooled instance never keeps list contents from an earlier use; parent is the unit the
        /// skill belongs to.
        /// </summary>
        public void Init(TBL.Data.CActive data, App.Data.Unit.CActive parent)
        {
            _ID = data.ID;
            _SeqNo = data.SeqNo;

            _RangeType = (SKILL_RANGE)data.RangeType;
            _RangeValue = new List<float>();
            for (int i = 0; i < data.RangeValueLength; ++i)
            {
                _RangeValue.Add(data.RangeValue(i));
            }

            _DamagedEffect = data.DamagedEffect;
            // Active-skill rows supply no hit sound here; only the projectile overload reads one
            // from its row.
            _DamagedSound = string.Empty;

            _Distance = data.Distance;
            _Distance2 = data.Distance2;

            _Parameter = new List<float>();
            for (int i = 0; i < data.ParameterLength; ++i)
            {
                _Parameter.Add(data.Parameter(i));
            }

            _Buff = (SKILL_BUFF)data.Buff;
            _Buff_Par = new List<float>();
            _DispelGroup = data.Dispel;
            for (int i = 0; i < data.BuffParLength; ++i)
            {
                _Buff_Par.Add(data.BuffPar(i));
            }

            // The row stores this as a number: only 1 marks a skill, and every other value counts
            // as a normal attack.
            _IsSkill = data.IsSkill == 1;

            _AirGround = new List<UNIT_TYPE_AIRGROUND>();
            _Value_Level = data.ValueLevel;
            FillAlpha = 1f;
            FillColor = Color.white;

            // AirGround 3 is expanded into both AIR and GROUD entries, so a membership test on the
            // list matches either kind of unit; any other value is cast and stored as the only
            // entry.
            if (data.AirGround == 3)
            {
                _AirGround.Add(UNIT_TYPE_AIRGROUND.AIR);
                _AirGround.Add(UNIT_TYPE_AIRGROUND.GROUD);
            }
            else
            {
                _AirGround.Add((UNIT_TYPE_AIRGROUND)data.AirGround);
            }

            // The target list stops at the first 0, so row targets [2, 5, 0, 4] give [2, 5].
            _Target = new List<int>();
            for (int i = 0; i < data.TargetLength; ++i)
            {
                int type = data.Target(i);
                if (type == 0)
                {
                    break;
                }

                _Target.Add(type);
            }

            this.parent = parent;
            if (data.Buff == 2 && Table.Manager.Inst.GenData.Buff.ContainsKey((int)data.BuffPar(0)))
            {
                this.buffList = Table.Manager.Inst.GenData.Buff[(int)data.BuffPar(0)];
            }
            else
            {
                this.buffList = null;
            }
        }

        /// <summary>
        /// Mixes two rows: the ID, range, hit effect, hit sound and buff come from the projectile
        /// row, while the sequence number, parameters, skill flag, weight, air/ground filter and
        /// targets come from the owning active row.
        /// </summary>
        public void Init(CProjectile data, TBL.Data.CActive owner, App.Data.Unit.CActive parent)
        {
            _ID = data.Idx;
            _SeqNo = owner.SeqNo;

            _RangeType = (SKILL_RANGE)data.RangeType;
            _RangeValue = new List<float>();
            for (int i = 0; i < data.RangeValueLength; ++i)
            {
                _RangeValue.Add(data.RangeValue(i));
            }

            _DamagedEffect = data.DamagedEffect;
            // Both distances come from the parent unit's description, not from either row.
            _Distance = parent.Desc.Distance;
            _Distance2 = parent.Desc.Distance2;

            _Parameter = new List<float>();
            for (int i = 0; i < owner.ParameterLength; ++i)
            {
                _Parameter.Add(owner.Parameter(i));
            }

            _Buff = (SKILL_BUFF)data.Buff;
            _Buff_Par = new List<float>();
            for (int i = 0; i < data.BuffParLength; ++i)
            {
                _Buff_Par.Add(data.BuffPar(i));
            }

            _IsSkill = owner.IsSkill == 1;

            _AirGround = new List<UNIT_TYPE_AIRGROUND>();
            if (owner.AirGround == 3)
            {
                _AirGround.Add(UNIT_TYPE_AIRGROUND.AIR);
                _AirGround.Add(UNIT_TYPE_AIRGROUND.GROUD);
            }
            else
            {
                _AirGround.Add((UNIT_TYPE_AIRGROUND)owner.AirGround);
            }
            _DamagedSound = data.DamagedSound;
            _Value_Level = owner.ValueLevel;
            FillAlpha = 1f;
            FillColor = Color.white;

            _Target = new List<int>();
            for (int i = 0; i < owner.TargetLength; ++i)
            {
                int type = owner.Target(i);
                if (type == 0)
                {
                    break;
                }

                _Target.Add(type);
            }

            this.parent = parent;

            if (data.Buff == 2 && Table.Manager.Inst.GenData.Buff.ContainsKey((int)data.BuffPar(0)))
            {
                this.buffList = Table.Manager.Inst.GenData.Buff[(int)data.BuffPar(0)];
            }
            else
            {
                this.buffList = null;
            }
        }

        /// <summary>
        /// Sets up the object for a buff's own effect: it marks it as not a skill and sets the
        /// effect, an empty sound and optionally the fill. Every other field keeps the value it
        /// already had.
        /// </summary>
        public void Init(CBuff data)
        {
            _IsSkill = false;

            _DamagedEffect = data.Effect;
            _DamagedSound = string.Empty;

            if (data.FillAlpha > 0)
            {
                FillAlpha = data.FillAlpha;

                // FillColor is expected as three comma-separated numbers, for example "1,0.5,0", read
                // in the invariant culture. Fewer than three parts, or a part that is not a number, throws.
                string[] vals = data.FillColor.Split(',');
                FillColor = new Color
                (
                    (float)System.Convert.ToDouble(vals[0], System.Globalization.CultureInfo.InvariantCulture),
                    (float)System.Convert.ToDouble(vals[1], System.Globalization.CultureInfo.InvariantCulture),
                    (float)System.Convert.ToDouble(vals[2], System.Globalization.CultureInfo.InvariantCulture)
                );
            }
        }

        /// <summary>
        /// After this, FillAlpha is 0 and the buff is NONE with no parameters; ranges, targets,
        /// parent and the cached buff list stay as they were until the next Init.
        /// </summary>
        public override void CleanUp()
        {
            FillAlpha = 0f;
            FillColor = Color.white;

            _Buff = SKILL_BUFF.NONE;
            _Buff_Par = null;
        }
    }
}
