/*
 * Defines a bear summon that switches skills by HP. Above the SkillCastHPRate of its Active[2]
 * skill it uses Active[1] at normal scale with its effect hidden. At or below that rate it shows
 * effect 6026, scales itself up by that skill's Parameter(0), and uses Active[2]. Free releases
 * the effect.
 */
using UnityEngine;
using Table;
using App.Data;
using App.Enum;
using Core.BigInt;
using Core.Utils;

namespace App.Unit
{
    public class SummonBearUnit : Summon
    {
        private float skillCastRate;
        private float rangeModeScale;
        GameObject EffectObject = null;

        public SummonBearUnit()
        {

        }

        protected override void InitSummon()
        {
            // Both values come from Active[2] and are read once when the summon initializes.
            rangeModeScale = unit.Active[2].Desc.Parameter(0);
            skillCastRate = unit.Active[2].Desc.SkillCastHPRate;
        }

        public override App.Data.Unit.CActive NextSkill()
        {
            // HP is compared as a percentage. For example, a proportion of 40 against a rate of 30
            // keeps skill 1, while 25 switches to skill 2.
            float proportionHP = (NowHP / MaxHP).ToFloat() * 100;
            if (proportionHP > skillCastRate)
            {
                goViewer.transform.localScale = Vector3.one;
                if (EffectObject != null)
                {
                    EffectObject.SetActive(false);
                    EffectObject.transform.localScale = Vector3.one;
                }

                pSkill = unit.Active[1];
                return pSkill;
            }//기본
            else
            {
                if (EffectObject == null)
                    EffectObject = ApplyEffect(6026, Vector3.zero);
                EffectObject.SetActive(true);
                EffectObject.transform.localScale = Vector3.one;
                goViewer.transform.localScale = new Vector3(rangeModeScale, rangeModeScale, rangeModeScale);
                pSkill = unit.Active[2];
                return pSkill;
            }
        }

        public override void Free()
        {
            base.Free();

            if (EffectObject != null)
                Global.Manager.Resource.Release(EffectObject, false);
        }
    }
}
