/*
 * Lets the player choose how many copies of one weapon to commit as material toward a myth
 * weapon's experience, previewing the resulting experience as the count changes. Init reads the
 * material slot, the selected gain item, the myth weapon index and a result callback from its
 * arguments, then starts SetUis a frame later to wire widgets and restore any count already stored
 * in MythWeaponPoint.Materials. The +/- buttons, the slider and Point all share curCount, which
 * Point clamps to 0..maxCount. Apply writes the count back into MythWeaponPoint.Materials, reports
 * it through the callback and closes the panel.
 */
namespace MythWeapon
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class MythWeaponGainPanel : TSBasePanel
    {
        public MythWeaponGainPanel() { }

        UILabel curLabel;
        UISlider slider;
        UIProgressBar mythWeaponExpProgressBar;
        UILabel mythWeaponExpLabel;

        int mythWeaponIndex;
        int weaponIndex;
        int curCount;

        /// <summary>
        /// Upper bound for curCount: how many copies of this weapon the player holds, read in Init
        /// from the weapon's Base.Count.
        /// </summary>
        int maxCount;
        MythWeaponGainItem gainItem;
        Action<bool, int, int> selectItemAction;
        MythWeaponMaterialItem materialPanelItem;
        MythWeaponGainItem selectPanelItem;

        /// <summary>
        /// Expects data[0] to be a MythWeaponMaterialItem, data[1] a MythWeaponGainItem, data[2] an
        /// int myth weapon index and data[3] an Action&lt;bool, int, int&gt;. Any other type or
        /// order throws on the casts.
        /// </summary>
        public override void Init(App.Enum.UI_PANEL panel, params object[] data)
        {
            base.Init(panel, data);
            materialPanelItem = (MythWeaponMaterialItem)data[0];
            selectPanelItem = (MythWeaponGainItem)data[1];
            weaponIndex = selectPanelItem.WeaponIndex;
            mythWeaponIndex = (int)data[2];

            App.UI.WeaponItem wp = Global.Manager.UI.Data.Weapon.items[weaponIndex];
            int materialExp = WeaponUtil.GetMaterialExp(weaponIndex);
            int haveExp = MythWeaponPoint.GainExp(weaponIndex) + MythWeaponPoint.CurrentExp;
            int upExp = WeaponUtil.MythWeapon.GetNeedExp(mythWeaponIndex);
            int rsExp = (upExp - haveExp);
            maxCount = wp.Base.Count;

            // The gain item prefab is loaded and parented only on the first Init. Later Inits on
            // the same panel reuse it and just re-initialise it below.
            if (gainItem == null)
            {
                GameObject go = Global.Manager.Resource.LoadUiResource("UI/Weapon/MythWeaponGainItem");
                gainItem = go.GetComponent<MythWeaponGainItem>();
                gainItem.InitCurrentItem(MythWeaponGainItem.ItemType.GainPanel, null);
                Global.Manager.UI.Util.SetChild(mainPanel.transform.Find("WeaponItemRoot").gameObject, go, -1);
            }

            gainItem.Init(selectPanelItem.isHelper, selectPanelItem.CharacterIndex, weaponIndex);
            selectItemAction = (Action<bool, int, int>)data[3];
            StartCoroutine(SetUis());
        }

        /// <summary>
        /// Runs one frame after Init because of the initial yield, so widget lookups, handler
        /// hookups and the restored count all take effect a frame after the panel opens.
        /// </summary>
        IEnumerator SetUis()
        {
            yield return null;
            App.UI.WeaponItem wp = Global.Manager.UI.Data.Weapon.items[weaponIndex];

            UILabel title = mainPanel.transform.Find("TitleGrp/TitleLabel").GetComponent<UILabel>();

            title.text = wp.Desc.Name;

            Transform btn = mainPanel.transform.Find("BtnGrp");

            UIEventListener.Get(btn.Find("CloseBtn").gameObject).onClick = ClickCloseBtn;

            UIEventListener.Get(btn.Find("ApplyBtn").gameObject).onClick = OnClickApply;

            Transform gainProcessGrp = mainPanel.transform.Find("GainProcessGrp");

            slider = gainProcessGrp.Find("ProgressBar").GetComponent<UISlider>();
            EventDelegate.Add(slider.onChange, OnGainProgressChange);
            UILabel maxLabel = gainProcessGrp.Find("MaxLabel").GetComponent<UILabel>();
            curLabel = gainProcessGrp.Find("CurLabel").GetComponent<UILabel>();

            Transform gainProcessBtn = gainProcessGrp.Find("BtnGrp");

            UIEventListener.Get(gainProcessBtn.Find("+").gameObject).onPress = OnPressPlusCount;

            UIEventListener.Get(gainProcessBtn.Find("-").gameObject).onPress = OnPressMinusCount;

            slider.GetComponent<BoxCollider>().enabled = (maxCount > 0);

            Transform mythProcessGrp = mainPanel.transform.Find("MythPointProcessGrp");

            mythWeaponExpProgressBar = mythProcessGrp.Find("ProgressBar").GetComponent<UIProgressBar>();
            mythWeaponExpLabel = mythProcessGrp.Find("Label").GetComponent<UILabel>();

            MythWeaponPoint.Material material = MythWeaponPoint.Materials.Find(mat => mat.WeaponIndex == weaponIndex);

            // A count already stored for this weapon becomes the starting value. For example, a
            // stored Count of 3 with maxCount 6 puts the slider at 0.5.
            if (material != null)
            {
                curCount = material.Count;
                slider.value = (float)material.Count / maxCount;
            }
            else
            {
                slider.value = 0;
                curCount = 0;
            }
            curLabel.text = curCount.ToString();
            maxLabel.text = maxCount.ToString();


            int materialExp = WeaponUtil.GetMaterialExp(weaponIndex);

            // Starting experience is the other committed materials plus the current experience
            // plus this weapon's copies. For example, base 50, materialExp 10 and curCount 3
            // against upExp 200 show "80 / 200" with the bar at 0.4.
            int haveExp = MythWeaponPoint.GainExp(weaponIndex, materialPanelItem.WeaponIndex) + MythWeaponPoint.CurrentExp;
            haveExp += (materialExp * curCount);
            int upExp = WeaponUtil.MythWeapon.GetNeedExp(mythWeaponIndex);


            mythWeaponExpProgressBar.value = (float)haveExp / upExp;
            mythWeaponExpLabel.text = string.Format("{0} / {1}", haveExp, upExp);
        }

        void OnClickApply(GameObject go)
        {
            // A count of zero removes both the selected weapon's entry and the material slot's
            // entry, so the slot becomes empty.
            if (curCount < 1)
            {
                MythWeaponPoint.Materials.RemoveAll(m => m.WeaponIndex == selectPanelItem.WeaponIndex
                    || m.WeaponIndex == materialPanelItem.WeaponIndex);

            }
            else
            {

                MythWeaponPoint.Material newMaterial = new MythWeaponPoint.Material()
                {
                    Count = curCount,
                    WeaponIndex = weaponIndex
                };

                // When the selected weapon differs from the one already in the slot, its older
                // entries elsewhere in the list are removed first, so the same weapon is not
                // listed twice.
                if(selectPanelItem.WeaponIndex != materialPanelItem.WeaponIndex)
                {
                    MythWeaponPoint.Materials.RemoveAll(m => m.WeaponIndex == selectPanelItem.WeaponIndex);
                }

                // The new entry takes the slot's position if the slot's weapon is already listed.
                // Otherwise it is appended.
                int findMaterialIndex = MythWeaponPoint.Materials.FindIndex((m) => {

                    return (m.WeaponIndex == materialPanelItem.WeaponIndex);
                });
                if(findMaterialIndex != -1)
                {
                    MythWeaponPoint.Materials[findMaterialIndex] = newMaterial;
                }
                else
                {
                    MythWeaponPoint.Materials.Add(newMaterial);
                }
            }
            selectItemAction(true, weaponIndex, curCount);
            EndPanel();
        }

        /// <summary>
        /// A press stops any running repeat routine and starts a new one. On release, isPress
        /// becomes false and the loop ends after its current wait.
        /// </summary>
        void OnPressPlusCount(GameObject go, bool state)
        {
            isPress = state;
            if (state == true)
            {
                if (countRoutine != null) StopCoroutine(countRoutine);
                countRoutine = StartCoroutine(ProcessCount(1));
            }
        }

        void OnPressMinusCount(GameObject go, bool state)
        {
            isPress = state;
            if (state == true)
            {
                if (countRoutine != null) StopCoroutine(countRoutine);
                countRoutine = StartCoroutine(ProcessCount(-1));
            }
        }

        /// <summary>
        /// Shared between the press handlers and ProcessCount. It is the only thing that ends the
        /// repeat loop.
        /// </summary>
        bool isPress;
        Coroutine countRoutine;

        /// <summary>
        /// Steps the count by the given amount at once, then again after waits of 0.5 s, 0.25 s,
        /// 0.125 s and so on, so holding a button speeds up. The slider handler is detached for the
        /// whole run, so slider changes made by Point do not feed back into OnGainProgressChange.
        /// </summary>
        IEnumerator ProcessCount(int count)
        {
            float waitTime = 0.5f;
            EventDelegate.Remove(slider.onChange, OnGainProgressChange);

            while (isPress)
            {
                Point(curCount + count);
                yield return new WaitForSeconds(waitTime);

                // Halving stops once the wait reaches about 0.00098 s (0.5 halved nine times).
                // From then on, the loop steps roughly once per frame.
                if (waitTime > 0.001f)
                {
                    waitTime *= 0.5f;
                }
            }
            EventDelegate.Add(slider.onChange, OnGainProgressChange);
        }

        /// <summary>
        /// Single-step versions of the press handlers. They detach the slider handler around Point
        /// for the same reason ProcessCount does.
        /// </summary>
        void OnClickPlusCount(GameObject go)
        {
            EventDelegate.Remove(slider.onChange, OnGainProgressChange);

            Point(curCount + 1);
            EventDelegate.Add(slider.onChange, OnGainProgressChange);
        }

        void OnClickMinusCount(GameObject go)
        {
            EventDelegate.Remove(slider.onChange, OnGainProgressChange);
            Point(curCount - 1);
            EventDelegate.Add(slider.onChange, OnGainProgressChange);
        }

        /// <summary>
        /// Clamps the requested count to 0..maxCount, stores it in curCount, and refreshes the
        /// count label and the experience bar and label. For example, with maxCount 5, a request of
        /// 7 becomes 5 and a request of -1 becomes 0.
        /// </summary>
        void Point(int value, bool changeSliderValue = true)
        {

            int materialExp = WeaponUtil.GetMaterialExp(weaponIndex);

            int alreadyExp = MythWeaponPoint.GainExp(weaponIndex, materialPanelItem.WeaponIndex) + MythWeaponPoint.CurrentExp;

            int upExp = WeaponUtil.MythWeapon.GetNeedExp(mythWeaponIndex);


            if (value < 0)
            {
                value = 0;
            }
            curCount = value;

            int gainExp = (curCount * materialExp);

            if (curCount > maxCount)
            {
                curCount = maxCount;
                gainExp = (curCount * materialExp);
                slider.value = (float)curCount / maxCount;
            }


            gainExp = alreadyExp + gainExp;
            curLabel.text = curCount.ToString();
            mythWeaponExpProgressBar.value = (float)gainExp / upExp;
            mythWeaponExpLabel.text = string.Format("{0} / {1}", gainExp, upExp);

            // Called with false from the slider's own change handler, so a drag is not snapped
            // back to the truncated count while it is in progress.
            if (changeSliderValue)
            {
                slider.value = (float)curCount / maxCount;
            }
        }

        /// <summary>
        /// Converts the slider position to a count by truncation. For example, slider 0.5 with
        /// maxCount 5 gives (int)2.5 = 2.
        /// </summary>
        void OnGainProgressChange()
        {
            App.UI.WeaponItem wp = Global.Manager.UI.Data.Weapon.items[weaponIndex];
            Point((int)(slider.value * maxCount), false);
        }
    }
}
