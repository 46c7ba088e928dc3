/*
 * Fills a weapon summary block from the weapon's table row and the player's weapon item: name,
 * grade icon and colors, weapon and character icons, and a star badge for the reforge count.
 * SetInfo can be called again and again. Its first call also wires the help button and
 * instantiates two effect prefabs, caching their child particle systems so that later calls only
 * switch them on or off. The help button opens infoListGroup, and HideInfoList closes it.
 */
using Core;
using Core.BigInt;
using Core.Utils;
using App.UI;
using static App.UI.Data;
using static Global;
using System;
using System.Collections.Generic;
using TBL;
using TBL.Data;
using Table;
using UnityEngine;
using Data = TBL.Data;
using DG.Tweening;

public class WeaponReforgePanelWeaponInfoGroup : MonoBehaviour {
    [SerializeField]
    private WeaponReforgePanelInfoListGroup infoListGroup;

    [SerializeField]
    private UILabel labelName;
    [SerializeField]
    private UILabel labelGrade;
    [SerializeField]
    private GameObject fxGroup;
    [SerializeField]
    private UISprite iconGrade;
    [SerializeField]
    private UISprite iconChar;
    [SerializeField]
    private UISprite iconCharShadow;
    [SerializeField]
    private UISprite iconNameBg;
    [SerializeField]
    private UISprite iconWeapon;
    [SerializeField]
    private UISprite imgFxBack;
    [SerializeField]
    private UISprite imgFxFront;
    [SerializeField]
    private UIButton btnHelp;
    [SerializeField]
    private UISprite iconStar;
    [SerializeField]
    private UILabel labelStar;

    /// <summary>
    /// Works as a flag: it is 0 until SetInfo has done its one-time setup and 1 afterwards, so the
    /// click listener and the effect prefabs are added only once.
    /// </summary>
    private int isInit = 0;

    /// <summary>
    /// Particle systems taken from the direct children of the two effect instances. starFxList runs
    /// for any reforge count of 1 or more, and starIconFxList runs from 3 reforges up.
    /// </summary>
    private List<ParticleSystem> starFxList = new List<ParticleSystem>();
    private List<ParticleSystem> starIconFxList = new List<ParticleSystem>();

    /// <summary>
    /// The atlas last given to iconWeapon, kept so that a new pool lookup happens only when the
    /// weapon's atlas name changes.
    /// </summary>
    private UIAtlas atlas;

    public void SetInfo(int weaponIndex) {
        if (isInit.Equals(0)) {
            isInit = 1;

            EventDelegate.Add(btnHelp.onClick, new EventDelegate.Callback(OnClickBtnHelp));

            GameObject fx = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_WeaponInfoGrp_EffectGrp", true);
            Global.Manager.UI.Util.SetChild(fxGroup.gameObject, fx);
            fx.transform.localPosition = Vector3.zero;

            for (int i = 0, max = fx.transform.childCount; i < max; i++) {
                starFxList.Add(fx.transform.GetChild(i).GetComponent<ParticleSystem>());
            }

            GameObject fx2 = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_weapon_star_icon", true);
            Global.Manager.UI.Util.SetChild(iconStar.gameObject, fx2);
            fx2.transform.localPosition = Vector3.zero;

            for (int i = 0, max = fx2.transform.childCount; i < max; i++) {
                starIconFxList.Add(fx2.transform.GetChild(i).GetComponent<ParticleSystem>());
            }
        }

        CArms weapon = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex];

        labelName.text = weapon.Name;
        iconGrade.spriteName = WeaponUtil.GetGradeIconName(weapon.Grade);
        iconNameBg.spriteName = WeaponUtil.GetGradeBackground(weapon.Grade);

        // The atlas fetch and the icon scale are both applied only when no atlas is cached or the
        // cached one has another name. Weapons that share an atlas reuse the cached atlas and
        // whatever scale was last set.
        if (atlas == null || (atlas != null && atlas.name != weapon.AtlasName)) {
            atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + weapon.AtlasName);
            iconWeapon.transform.localScale = new Vector3(weapon.InfoIconSize, weapon.InfoIconSize);
        }

        iconWeapon.atlas = atlas;
        iconWeapon.spriteName = weapon.ArmIcon;

        // The character row id is the weapon type plus 1000; for example, Type 3 reads
        // Character[1003].
        int charId = (weapon.Type + 1000);

        CCharacter character = Singleton<Table.Manager>.Inst.Reader.Character[charId];

        iconChar.spriteName = character.CharacterIcon;
        iconCharShadow.spriteName = character.CharacterIcon;

        imgFxFront.color = Global.Manager.UI.Data.GradeInfo[weapon.Grade].inCir;
        imgFxBack.color = Global.Manager.UI.Data.GradeInfo[weapon.Grade].outCir;

        string gradeTextId = (Global.Manager.UI.Data.GradeInfo[weapon.Grade].text);

        labelGrade.text = Global.Manager.UI.Util.UIText(gradeTextId);
        labelGrade.color = Global.Manager.UI.Data.GradeInfo[weapon.Grade].gradeName;

        // The reforge count comes from the player's item data, not from the table row. It drives
        // the star badge and both effect lists below.
        WeaponItem item = Global.Manager.UI.Data.Weapon.items[weaponIndex];
        int reforgeCount = item.Base.ReforgeCount;

        iconStar.gameObject.SetActive(reforgeCount >= 1);
        labelStar.gameObject.SetActive(reforgeCount >= 1);

        if (reforgeCount >= 1) {
            // The sprite name is the prefix plus the count padded to two digits: a count of 2
            // gives icon_star_state_02, and 12 gives icon_star_state_12.
            iconStar.spriteName = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("icon_star_state_"), reforgeCount.ToString("00")));
            labelStar.text = string.Format(Global.Manager.UI.Util.UIText("UI_REFORGE_003"), reforgeCount); // 재련 {0}회

            starFxList.ForEach(i => {
                i.gameObject.SetActive(true);
                i.Play();
            });
        } else {
            starFxList.ForEach(i => {
                i.gameObject.SetActive(false);
                i.Stop();
            });
        }

        // The star icon effect has its own higher threshold. Counts 1 and 2 show the badge and
        // play starFxList, but they stop starIconFxList.
        if (reforgeCount >= 3) {
            starIconFxList.ForEach(i => {
                i.gameObject.SetActive(true);
                i.Play();
            });
        } else {
            starIconFxList.ForEach(i => {
                i.gameObject.SetActive(false);
                i.Stop();
            });
        }
    }

    public void HideInfoList() {
        infoListGroup.HideUI();
    }

    private void OnClickBtnHelp() {
        infoListGroup.OpenUI();
    }
}
