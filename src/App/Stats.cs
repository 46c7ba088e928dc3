/*
 * Describes one passive stat of a weapon, built from a weapon-passive table row and kept in a
 * pool. Init records the row, its stat type and target, whether the type is in the game's ADH
 * list, and whether the row is a reforge stat. It also loads the shared ADH_par constant once.
 * GetValue turns a weapon index, level, grade and reforge count into a number through the weapon's
 * level-up table. StatsList owns its entries and returns them to the pool when cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Enum;
using System;
using App.Game;
using Core.Utils;
using Table;
using TBL.Data;

namespace App
{
	public class Stats : PooledObject
    {
        /// <summary>
        /// Shared by all instances and read from the constant table by the first Init that finds it
        /// at 0; a stored value of 0 therefore makes later calls read it again.
        /// </summary>
        public static float pADH1 = 0;
        //------------------------------------------------
        // Fields
        //------------------------------------------------
        protected STATS _Type;
        protected STAT_TARGET _Target;
        protected List<float> _Parameter;
        protected int _OpenLevel;
        protected int _ID;
        protected bool bADH = false;
        protected CArmsPassive _ArmsPassive;
        protected bool _IsReforgeStat;
        protected int _ReforgeSlotCount;

        public Stats() { }
        //------------------------------------------------
        // Properties
        //------------------------------------------------
        public STATS Type
        {
            get { return _Type; }
        }

        public STAT_TARGET Target
        {
            get { return _Target; }
        }

        public List<float> Parameter
        {
            get { return _Parameter; }
        }

        public int OpenLevel
        {
            get { return _OpenLevel; }
        }

        public int ID
        {
            get { return _ID; }
        }

        public bool IsReforgeStat
        {
            get { return _IsReforgeStat; }
        }

        public int ReforgeSlotCount
        {
            get { return _ReforgeSlotCount; }
        }

        //------------------------------------------------
        // Methods(public)
        //------------------------------------------------

        public void Init(CArmsPassive data, int reforgeSlotCount = 0)
        {
            _Type = (STATS)data.Type;
            _Target = (STAT_TARGET)data.Target;
            _ArmsPassive = data;
            if (Stats.pADH1 == 0)
            {
                Stats.pADH1 = Table.Manager.Inst.Reader.CONST["ADH_par"].Value;
            }

            // True when the stat type appears in GameStats.ADH.
            bADH = GameStats.ADH.IndexOf(_Type) >= 0;
            _OpenLevel = _ArmsPassive.OpenLevel;

            _ID = _ArmsPassive.ID;

            // 재련 스탯 여부
            _IsReforgeStat = data.ArmIdx == 999;
            // An ArmIdx of 999 marks a reforge stat, and only those keep the slot count passed in;
            // all other stats store 0.
            if (_IsReforgeStat == true)
            {
                _ReforgeSlotCount = reforgeSlotCount;
            }
            else
            {
                _ReforgeSlotCount = 0;
            }
        }

        /// <summary>
        /// Returns 0 for a weapon index missing from the arms table or a level below 1. Otherwise
        /// it picks the level-up row from the weapon's table grade and the reforge count, then
        /// hands that row and this stat's row to GameStats.GetWeaponValue.
        /// </summary>
        public float GetValue(int weaponIndex, int level, int grade = 0, int reforgeCount = 0)
        {
            if(!Table.Manager.Inst.Reader.Arms.ContainsKey(weaponIndex))
            {
                return 0f;
            }

            if(level < 1)
            {
                return 0f;
            }

            int lvGroup = Table.Manager.Inst.Reader.Arms[weaponIndex].Grade;
            // The level-up group is the weapon's Grade from the arms table, separate from the
            // grade argument that is passed on to GetWeaponValue.
            CArmsLvUp lvUpData = Table.Manager.Inst.GenData.ArmsLvUp[lvGroup][reforgeCount];
            return GameStats.GetWeaponValue(grade, level, lvUpData, _ArmsPassive, reforgeCount);
        }

        public void ReforgeOpenLevel()
        {
            // Overrides the table's open level, so the stat counts as open from level 1.
            _OpenLevel = 1;
        }

        public override void CleanUp()
        {
        }
    }

    public class StatsList : List<Stats>
    {
        public StatsList()
        {
        }

        /// <summary>
        /// The finalizer only empties the list; it runs on the finalizer thread, so it leaves the
        /// pool alone.
        /// </summary>
        ~StatsList()
        {
            base.Clear();
        }

        /// <summary>
        /// 데이터를 모두 해제합니다.
        /// </summary>
        public void Clear()
        {
            // Each entry is returned to the Stats pool before it is removed, so stats held by this
            // list must not be used after Clear.
            while(Count > 0)
            {
                Global.Pool.Stats.ReleaseObject(this[0]);
                this.RemoveAt(0);
            }
        }

        public override string ToString()
        {
            string content = string.Empty;

            for(int i = 0; i < Count; ++i)
            {
                // Two entries give, for example, "<ID:5, OpenLevel:1><ID:7, OpenLevel:3>"; an
                // empty list gives an empty string.
                content += string.Format("<ID:{0}, OpenLevel:{1}>", this[i].ID, this[i].OpenLevel);
            }

            return content;
        }
    }
}
