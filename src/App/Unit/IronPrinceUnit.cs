/*
 * Fires missile-type projectiles as a burst of six, 0.05 seconds apart, from a coroutine on
 * GameManager, and passes every other type to the base. The burst stops early if the unit dies or
 * the battle mode changes from the one at launch.
 */
using Core.Utils;
using App.Enum;
using UnityEngine;

namespace App.Unit
{
    public class IronPrinceUnit : PC
    {
        private GAME_MODE currentGameMode;
        private int missaileCount;

        protected override void AddProjectile(int value)
        {
            if (Singleton<Table.Manager>.Inst.Reader.Projectile[value].Type != (int)ProjectileType.Missile)
            {
                base.AddProjectile(value);
                return;
            }
            // Both fields are shared, so a new missile launch resets the index and mode for any
            // burst still running.
            missaileCount = 0;
            currentGameMode = Global.Manager.Battle.Now.Mode;
            GameManager.Inst.StartCoroutine(MultiMissaile(value));
        }

        private System.Collections.IEnumerator MultiMissaile(int value)
        {
            while (true)
            {
                if (State == UNIT_STATE.DEAD)
                {
                    yield break;
                }

                if (currentGameMode != Global.Manager.Battle.Now.Mode)
                {
                    yield break;
                }

                manager.AddProjectile(this, value, missaileCount);
                missaileCount++;
                if (missaileCount >= 6)
                {
                    yield break;
                }
                yield return new WaitForSeconds(.05f);
            }
        }
    }
}
