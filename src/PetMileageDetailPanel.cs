/*
 * Shows details of one owned pet, opened with the pet id as the first Init argument. SetData fills
 * name, grade, preferred dealer and icon from the user's pet inventory and the pet table. It then
 * splits the pet's passives into leader, base and additional groups and hands each group to
 * SetEffectDescObjects with its own preset row objects. That method writes one row per effect up
 * to the row count. It then either marks leftover rows empty or, for additional effects, shows the
 * level at which each unreached slot opens according to the grade table.
 */
using Table;
using App;
using App.Enum;
using System.Collections.Generic;
using UnityEngine;
using App.Net;
using System.Linq;
using Core.Utils;
using System;

public class PetMileageDetailPanel : TSBasePanel
{
    [SerializeField] private UISprite spriteNameBackground;
    [SerializeField] private UISprite spriteGrade;
    [SerializeField] private UILabel labelPetName;
    [SerializeField] private UILabel labelPetGrade;
    [SerializeField] private UISprite spritePreferredDealer;

    [SerializeField] private UISprite spritePetBackground1;
    [SerializeField] private UISprite spritePetBackground2;
    [SerializeField] private UISprite spritePetIcon;

    [SerializeField] private UILabel labelLeaderEffectTitle;
    [SerializeField] private GameObject[] objLeaderEffects;
    [SerializeField] private UILabel labelBaseEffectTitle;
    [SerializeField] private GameObject[] objBaseEffects;
    [SerializeField] private UILabel labelAdditionalEffectTitle;
    [SerializeField] private GameObject[] objAdditionalEffects;

    private long petId;

    public override void Init(UI_PANEL panel, params object[] arguments)
    {
        base.Init(panel, arguments);

        // The argument must be a boxed long; an int box would fail this unboxing cast.
        petId = (long)arguments[0];

        SetData();
    }

    private void SetData()
    {
        var pet = Global.Data.User.PetInven[petId];

        // The inventory entry supplies grade, level, dealer and passives, while the Pets entry
        // gives the Idx that keys the static pet table row.
        var petBaseData = Singleton<Manager>.Inst.Reader.Pets[Global.Data.User.Pets[petId].Idx];

        spriteNameBackground.spriteName = PetUtil.GetPetNameBackgroundIconName(petId);
        spriteGrade.spriteName = PetUtil.GetGradeIconName(petId);
        labelPetName.text = petBaseData.Name;
        labelPetGrade.text = PetUtil.GetLocalizedGradeName(petId);
        // The grade row supplies two colors: gradeName for the grade label and outCir for both
        // icon backgrounds.
        labelPetGrade.color = Global.Manager.UI.Data.GradeInfo[pet.grade.ToInt()].gradeName;

        spritePreferredDealer.spriteName = Global.Manager.UI.Util.GetCharcterIcon(pet.preferredDealer, false);

        spritePetBackground1.color = Global.Manager.UI.Data.GradeInfo[pet.grade.ToInt()].outCir;
        spritePetBackground2.color = Global.Manager.UI.Data.GradeInfo[pet.grade.ToInt()].outCir;
        spritePetIcon.spriteName = petBaseData.PetIcon;

        // Resizes the icon to the new sprite's native size.
        spritePetIcon.MakePixelPerfect();

        labelLeaderEffectTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_Pet_Leader_Effect"].Text;
        // Leader rows take any passive found in the table with IsLeader above 0, regardless of
        // baseSkill.
        SetEffectDescObjects(
            pet.passiveList.Where(passive => Singleton<Manager>.Inst.Reader.PetsPassive.ContainsKey(passive.id)
                && 0 < Singleton<Manager>.Inst.Reader.PetsPassive[passive.id].IsLeader),
            objLeaderEffects,
            false);

        labelBaseEffectTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_Equip_Effect"].Text;
        // Base effects also skip passives missing from the table before the lookup.
        SetEffectDescObjects(pet.passiveList.Where(passive => passive.baseSkill && Singleton<Manager>.Inst.Reader.PetsPassive.ContainsKey(passive.id) && Singleton<Manager>.Inst.Reader.PetsPassive[passive.id].IsLeader == 0), objBaseEffects, false);

        labelAdditionalEffectTitle.text = Singleton<Manager>.Inst.Reader.UIText["UI_Add_Equip_Effect"].Text;
        // Every non-base passive lands here with no IsLeader check, so a non-base leader passive
        // appears in both the leader and the additional rows.
        SetEffectDescObjects(pet.passiveList.Where(passive => !passive.baseSkill), objAdditionalEffects, true);
    }

    private void SetEffectDescObjects(IEnumerable<PetPassive> effects, GameObject[] descObjects, bool additional)
    {
        // Rows beyond descObjects.Length are never written, so extra effects are dropped.
        var maxEffectCount = Mathf.Min(effects.Count(), descObjects.Length);

        var effectCount = 0;
        // index is the effect's position in the sequence, so each written row matches that
        // position even when an earlier entry is skipped.
        effects.ForEach((effect, index) =>
        {
            if (maxEffectCount <= index
                || !Singleton<Manager>.Inst.Reader.PetsPassive.ContainsKey(effect.id))
            {
                return;
            }

            var statTarget = (STAT_TARGET)Singleton<Manager>.Inst.Reader.PetsPassive[effect.id].Target;
            var statType = (STATS)Singleton<Manager>.Inst.Reader.PetsPassive[effect.id].Type;
            descObjects[index].transform.Find("Title/Label").GetComponent<UILabel>().text = PetUtil.GetStatTypeString(statTarget, statType);
            descObjects[index].transform.Find("Upgrade/Label").GetComponent<UILabel>().text = PetUtil.GetStatValueString(statTarget, statType, effect.value);

            ++effectCount;
        });

        // Leftover rows start at effectCount: 3 rows and 1 written effect leave rows 1 and 2.
        var remainCount = descObjects.Length - effectCount;
        if (0 < remainCount)
        {
            if (!additional)
            {
                Enumerable.Range(0, remainCount).ForEach(index =>
                {
                    descObjects[effectCount + index].transform.Find("Title/Label").GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText("UI_Kindom_14");
                    descObjects[effectCount + index].transform.Find("Upgrade/Label").GetComponent<UILabel>().text = string.Empty;
                });
            }
            else
            {
                var pet = Global.Data.User.PetInven[petId];
                var gradeTableData = Singleton<Manager>.Inst.Reader.Pet_Grade[pet.grade.ToInt()];
                // Walks the grade's need levels from row 0, not from effectCount, and leaves rows
                // whose level is already reached as written above. Example: needs 10, 20, 30, cap
                // 25, level 15: row 0 is untouched, row 1 shows level 20, and row 2 gets the
                // placeholder because 30 exceeds the cap.
                for (var i = 0; i < gradeTableData.AddEffectNeedLevelLength && i < descObjects.Length; ++i)
                {
                    var needLevel = gradeTableData.AddEffectNeedLevel(i);
                    if (pet.level.ToInt() < needLevel)
                    {
                        if (needLevel <= gradeTableData.LvCap)
                        {
                            // The need level is formatted into the UI_ETC_231 text.
                            descObjects[i].transform.Find("Title/Label").GetComponent<UILabel>().text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), needLevel);
                            descObjects[i].transform.Find("Upgrade/Label").GetComponent<UILabel>().text = string.Empty;
                        }
                        else
                        {
                            descObjects[i].transform.Find("Title/Label").GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText("UI_Kindom_14");
                            descObjects[i].transform.Find("Upgrade/Label").GetComponent<UILabel>().text = string.Empty;
                        }
                    }
                }
            }
        }
    }

    public void ClosePanel(GameObject go)
    {
        EndPanel();
    }
}
