/*
 * Shows a selectable, scrollable list of one character's arms and passes the user's choice back to
 * whoever opened the panel. Init reads its arguments in a fixed order and then builds the list.
 * SetWeaponIcon fills curWeaponList, removes the arms that WeaponUtil.IsMythArms(arms, 7) matches,
 * and sizes a recycling wrap grid to that list. OnInitializeItem refreshes each recycled slot as
 * the list scrolls. Clicking an item opens the gain point panel, and OnClickApply forwards that
 * panel's answer to selectItemAction and ends this panel. Closing the panel reports (false, 0, 0)
 * instead.
 */
using System.Collections.Generic;
using Core.Utils;
using static Global;
using TBL.Data;
using UnityEngine;

namespace MythWeapon
{
    public class MythWeaponSelectItemPanel : TSBasePanel
    {
        /// <summary>
        /// Not used here; it is forwarded unchanged to the gain point panel.
        /// </summary>
        private int mythWeaponIndex;
        private List<CArms> curWeaponList = new List<CArms>();
        private EFUIWrapContent weaponWrap;

        /// <summary>
        /// Called by OnClickApply with the gain point panel's result, and by ClickCloseBtn with
        /// (false, 0, 0).
        /// </summary>
        private System.Action<bool, int, int> selectItemAction;

        private UIScrollView scrollView;
        private MythWeaponMaterialItem materialPanelItem;

        public override void Init(App.Enum.UI_PANEL panel, params object[] data)
        {
            base.Init(panel, data);
            // The data order must be: material item, then the index, then the callback. Any other
            // order fails these casts.
            materialPanelItem = (MythWeaponMaterialItem) data[0];
            mythWeaponIndex = (int) data[1];
            selectItemAction = (System.Action<bool, int, int>) data[2];

            SetWeaponIcon(materialPanelItem.isHelper, materialPanelItem.CharacterIndex);
            SetEvent();
        }

        private void SetWeaponIcon(bool isHelper, int charIdx)
        {
            // If the character index is unknown, the list and the grid stay as they were. If this
            // happens on the first call, weaponWrap is still null.
            if (!Singleton<Table.Manager>.Inst.Reader.Character.ContainsKey(charIdx))
            {
                return;
            }

            curWeaponList.Clear();
            WeaponUtil.GetCArms(isHelper, charIdx, true, curWeaponList);

            curWeaponList.RemoveAll(arms => WeaponUtil.IsMythArms(arms, 7));

            // The pool of 12 slots is created only once. Later calls only reset the wrap bounds.
            if (weaponWrap == null)
            {
                scrollView = mainPanel.transform.Find("WeaponItemList").GetComponent<UIScrollView>();

                weaponWrap = mainPanel.transform.Find("WeaponItemList/WeaponItemGrid").GetComponent<EFUIWrapContent>();
                weaponWrap.onInitializeItem = OnInitializeItem;

                var parent = weaponWrap.gameObject;

                for (int i = 0; i < 12; i++)
                {
                    var gainItem = Manager.Resource.LoadUiResource("UI/Weapon/MythWeaponGainItem", true);
                    Global.Manager.UI.Util.SetChild(parent, gainItem, -1);
                    var mythWeaponItem = gainItem.GetComponent<MythWeaponGainItem>();
                    mythWeaponItem.InitCurrentItem(MythWeaponGainItem.ItemType.SelectPanel, OnClickItem);

                    // Slots beyond the list length are hidden. For example, with 5 arms, slots 5
                    // to 11 are inactive.
                    if (curWeaponList.Count > i)
                    {
                        mythWeaponItem.Init(isHelper, charIdx, curWeaponList[i].ID);
                    }
                    else
                    {
                        gainItem.SetActive(false);
                    }
                }
            }

            weaponWrap.SetMinMaxIndex(curWeaponList.Count);
            weaponWrap.ResetClipping();
            weaponWrap.SortBasedOnScrollMovement();
        }

        private void OnInitializeItem(GameObject go, int wrapindex, int realIndex)
        {
            // realIndex may be negative, so its absolute value is used. A realIndex of -3 shows
            // element 3.
            if (curWeaponList.Count > Mathf.Abs(realIndex))
            {
                var item = go.GetComponent<MythWeaponGainItem>();
                var arms = curWeaponList[Mathf.Abs(realIndex)];
                item.Refresh(arms.ID);
                go.SetActive(true);
                scrollView.UpdateScrollbars(true);
            }
            else
            {
                // Slots that have no list entry are hidden, not cleared.
                go.SetActive(false);
            }
        }


        void SetEvent()
        {
            var contents = mainPanel.transform.Find("BtnGrp");
            UIEventListener.Get(contents.Find("CloseBtn").gameObject).onClick = ClickCloseBtn;
        }

        void OnClickApply(bool isApply, int weaponIndex, int count)
        {
            selectItemAction(isApply, weaponIndex, count);
            EndPanel();
        }

        public override void ClickCloseBtn(GameObject go)
        {
            selectItemAction(false, 0, 0);
            base.ClickCloseBtn(go);
        }

        public void OnClickItem(MythWeaponGainItem item, bool isCancel)
        {
            // OnClickApply is handed to the gain point panel, which uses it to report back.
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.MYTHWEAPON_GAIN_POINT_PANEL, materialPanelItem, item, mythWeaponIndex,
                new System.Action<bool, int, int>(OnClickApply));
        }
    }
}
