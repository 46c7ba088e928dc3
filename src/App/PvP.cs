/*
 * A player character as seen in a PvP match. Its side, weapon and stats come from the match, not
 * from the local player's progress. Level and grade changes do nothing when called through this
 * type.
 */
using Enum = App.Enum;

using UnityEngine;

namespace App
{
    namespace Data
    {
        public class PvP : PC
        {
            public PvP(Net.Character iBase, Enum.UNIT_GROUP group, Game.GameStats.Result stats, int weapon) : base(iBase)
            {
                // Any group other than ENEMY is treated as the player's side.
                if (group == Enum.UNIT_GROUP.ENEMY)
                {
                    this.eGeneric = App.Enum.UNIT_GENERIC.NPC_UNIT;
                    this.eGrp = App.Enum.UNIT_GROUP.ENEMY;
                }
                else
                {
                    this.eGeneric = App.Enum.UNIT_GENERIC.PC_UNIT;
                    this.eGrp = App.Enum.UNIT_GROUP.PLAYER;
                }

                // Setting pWeapon makes the inherited Weapon property return the match weapon
                // instead of the record's.
                pWeapon = weapon;
                // Stats come from the match result's entry for this character's Idx, and GetStats
                // returns them unchanged.
                gameStats = stats.chars[Idx].stats;
            }

            /// <summary>
            /// These hide the PC methods only when called through a PvP-typed reference; a call
            /// through a PC reference still runs the base code.
            /// </summary>
            public new void LevelUp(int level) { return ; }
            public new void GradeUp(int grade) { return ; }

            protected override Net.Stats GetStats()
            {
                return this.gameStats;
            }

            protected override int getCostume()
            {
                if (eGrp == Enum.UNIT_GROUP.ENEMY)
                {
                    // An enemy's costume is kept only when it is positive and the PvP account's
                    // costume map accepts it; otherwise 0 is used.
                    return this.iBase.costume > 0 && Global.Data.User.pvpInfo.account.costumeMap.IsValiate(this.iBase.costume)
                        ? this.iBase.costume : 0;
                }
                else
                    return base.getCostume();
            }
        }//class
    }//Data
}//App
