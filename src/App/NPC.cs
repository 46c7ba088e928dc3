/*
 * An NPC unit built from a table index, level and group. When a Parent game unit is set, it
 * reports that parent's game stats instead of its own.
 */
using UnityEngine;

namespace App
{
    namespace Data
    {
        public class NPC : Unit
        {
            public NPC(int npc, int level, Enum.UNIT_GROUP eGrp)
                    : base(npc, level, eGrp)
            {
    	        
            }

            public Unit.CActive ActiveSkill { get; set; }

            public App.Unit.GameUnit Parent { get; set; }
            
            protected override Net.Stats GetStats()
            {
                return Parent != null ? Parent.Data.GameStats : base.GetStats();
            }

            protected override int getCostume() { return iBase.costume; }
        }//class
    }//Data
}//App
