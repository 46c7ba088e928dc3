using System.Collections;
using UnityEngine;
using Core.Utils;
using Enum = App.Enum;

namespace App.Unit
{
    /// <summary>
    /// A shot of a projectile skill (Projectile table row idx), fired by GameMode.AddProjectile: it
    /// flies from the sender to the sender's target and, on reaching it, hits with the row's range,
    /// hit effect, hit sound and buff through the sender (GameUnit.ApplySkillDamage). Pooled in
    /// Global.Pool.Projectile; it ends when it hits or when sender or target is gone.
    /// </summary>
    public class Projectile : BaseCtrl
    {
        /// <summary>
        /// Flight speed in world units per second of game time.
        /// </summary>
        protected const float SPEED = 20f;

        protected Game.GameMode manager;
        protected GameUnit sender;
        protected GameUnit target;
        protected ApplySkill apply;
        protected int skillLevel;
        protected float posX;

        public Projectile()
            : base()
        {
            eGENERIC = Enum.UNIT_GENERIC.PROJECTILE;
        }

        /// <summary>
        /// count is the shot's number within a burst (IronPrince fires up to six); every shot of a
        /// burst hits alike.
        /// </summary>
        public void Init(Game.GameMode mode, GameUnit sender, int idx, int count)
        {
            manager = mode;
            this.sender = sender;
            target = sender.Target;
            posX = sender.Position.x;
            isTerminated = false;
            iNext = GetNext();
            SetTimeScale(mode.TimeScale);

            Data.Unit.CActive skill = FindSkill(sender, idx);
            if (skill == null || target == null)
            {
                isTerminated = true;
                return;
            }

            apply = Global.Pool.ApplySkill.GetObject();
            apply.Init(Singleton<Table.Manager>.Inst.Reader.Projectile[idx], skill.Desc, skill);
            skillLevel = skill.Level;
        }

        /// <summary>
        /// The sender's projectile skill whose key events fire this row; any projectile skill of the
        /// sender when none names it.
        /// </summary>
        protected Data.Unit.CActive FindSkill(GameUnit sender, int idx)
        {
            Data.Unit.CActive found = null;
            foreach (var skill in sender.Data.Active.Values)
            {
                if (skill.Desc.Type != (int)Enum.SKILL_TYPE.PROJECTILE)
                {
                    continue;
                }
                for (int i = 0; i < skill.Desc.KeyEventLength; ++i)
                {
                    if ((int)skill.Desc.KeyEvent(i) == idx)
                    {
                        return skill;
                    }
                }
                if (found == null)
                {
                    found = skill;
                }
            }
            return found;
        }

        protected override IEnumerator GetNext()
        {
            while (true)
            {
                if (sender == null || target == null
                    || sender.State == Enum.UNIT_STATE.DEAD || target.State == Enum.UNIT_STATE.DEAD)
                {
                    isTerminated = true;
                    yield break;
                }

                float destX = target.Position.x;
                float step = SPEED * manager.DeltaTime * TimeScale;
                if (Mathf.Abs(destX - posX) <= step)
                {
                    sender.ApplySkillDamage(apply, 1f, target, skillLevel);
                    isTerminated = true;
                    yield break;
                }

                posX += destX > posX ? step : -step;
                yield return null;
            }
        }

        public override void Free()
        {
            isTerminated = true;
            sender = null;
            target = null;
            manager = null;
        }

        /// <summary>
        /// Runs twice on removal (GameMode, then the pool); the skill data goes back once.
        /// </summary>
        public override void CleanUp()
        {
            if (apply != null)
            {
                Global.Pool.ApplySkill.ReleaseObject(apply);
                apply = null;
            }
        }

        protected override void OnTimeScale()
        {
        }
    }
}
