/*
 * Result panel shown after a myth weapon is completed. It shows the weapon's icon and name,
 * replays an intro tween and particle effects, and enables a get-weapon button only when the
 * player has enough magic stones and myth experience. Init wires button events and gathers the
 * effects once, then reloads data on every open. The get-weapon button hands off to the open
 * materials panel and repaints this panel when that completes.
 */
using static Global;
using UnityEngine;
using System.Collections.Generic;
using App.Enum;

public class MythWeaponCompletePanel : TSBasePanel
{
    [SerializeField]
    private GameObject mainContainer;

    [SerializeField]
    private GameObject fxContainer;

    [SerializeField]
    private UIButton buttonConfirm;

    [SerializeField]
    private UISprite weaponIcon;

    [SerializeField]
    private UILabel labelWeapon;

    [SerializeField]
    private UIButton buttonGetWeapon;

    [SerializeField]
    private ButtonSetGetWeapon buttonGetWeaponSet;

    [System.Serializable]
    public class ButtonSetGetWeapon
    {
        [SerializeField]
        private UILabel labelCost;

        [SerializeField]
        private GameObject cover;

        public bool IsEnabled
        {
            // The enabled state is read back from the cover: a hidden cover means enabled.
            get { return !cover.activeSelf; }
        }

        public void SetButtonState(bool isEnabled, int cost)
        {
            cover.SetActive(!isEnabled);
            labelCost.text = cost.ToString();
        }
    }

    /// <summary>
    /// Stays 0 until the first Init, so button delegates are added only once even when the panel is
    /// reopened.
    /// </summary>
    private int isInit = 0;
    private int weaponIdx = 0;
    private List<ParticleSystem> fxList = new List<ParticleSystem>();

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (isInit.Equals(0))
        {
            isInit = 1;
            SetEvents();

            for (int i = 0, size = fxContainer.transform.childCount; i < size; ++i)
            {
                fxList.Add(fxContainer.transform.GetChild(i).GetComponent<ParticleSystem>());
            }
        }

        // Without data, the weapon index from the previous open is kept.
        if(data.Length > 0)
        {
            weaponIdx = (int)data[0];
        }
        SetData();
    }

    private void SetData()
    {
        // An unknown index leaves the previous contents on screen and skips the animation.
        if(!Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms.ContainsKey(weaponIdx))
        {
            return;
        }

        var arms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];

        weaponIcon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + arms.AtlasName);
        weaponIcon.spriteName = arms.ArmIcon;
        labelWeapon.text = string.Format(Global.Manager.UI.Util.UIText("UI_ArmsMyth_22"), arms.Name, 1);

        var needExp = WeaponUtil.MythWeapon.GetNeedExp(weaponIdx);
        var curExp = MythWeapon.MythWeaponPoint.CurrentExp;

        var needMagicStone = WeaponUtil.MythWeapon.GetNeedMagicStone(weaponIdx);

        // Both conditions must hold. For example, 40 stones against 50 needed disables the button
        // even with enough experience. The cost label is shown either way.
        this.buttonGetWeaponSet.SetButtonState(Global.Data.User.Assets[ASSET.MAGIC_STONE].Value >= needMagicStone && curExp >= needExp, needMagicStone);

        PlayAnimation();
    }

    private void PlayAnimation()
    {
        var tw = mainContainer.GetComponent<UITweener>();
        tw.enabled = true;
        // Resetting before PlayForward replays the tween from its start on each SetData, not only
        // on the first open.
        tw.ResetToBeginning();
        tw.PlayForward();

        for (int i = 0, size = this.fxList.Count; i < size; ++i)
        {
            fxList[i].Play();
        }
    }

    private void SetEvents()
    {
        EventDelegate.Add(this.buttonConfirm.onClick, OnClickButtonConfirm);
        EventDelegate.Add(this.buttonGetWeapon.onClick, OnClickButtonGetWeapon);
    }

    private void OnClickButtonConfirm()
    {
        this.EndPanel();
    }

    private void OnClickButtonGetWeapon()
    {
        // Relies on the cover state that SetData computed.
        if (!this.buttonGetWeaponSet.IsEnabled)
        {
            return;
        }

        // Acts only while the materials panel is enabled; otherwise the click does nothing.
        var panel = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.MYTHWEAPON_MATERIALS_PANEL);
        if (null != panel)
        {
            System.Action completeAction = () => { OnCompleteObtainWeapon(); };
            panel.GetComponent<MythWeapon.MythWeaponMaterialPanel>().ObtainMythWeapon(completeAction);
        }
    }

    private void OnCompleteObtainWeapon()
    {
        // Re-runs the affordability check and replays the animation after the weapon is obtained.
        SetData();
    }
}
