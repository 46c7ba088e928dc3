/*
 * Drives one weapon slot in the myth weapon UI by picking a display strategy once and then
 * redrawing on demand. InitCurrentItem creates a private ItemBase subclass for the requested
 * ItemType and stores the click callback. Every Init or Refresh overload then sets WeaponIndex and
 * delegates to that strategy, so InitCurrentItem must run first. The strategies share the host's
 * WeaponIndex and its BasicItem and EmptyGrp hierarchy, and read weapon rows from the Arms table
 * and owned weapons from Global.Manager.UI.Data.Weapon. Material slots report clicks through the
 * callback with a flag telling whether the cancel button was used.
 */
using App.Enum;
using UnityEngine;

namespace MythWeapon
{
    public class MythWeaponMaterialItem : MonoBehaviour
    {
        public enum ItemType
        {
            MagicStone,
            GainPanel,
            SelectPanel,
            MaterialPanel
        }
        /// <summary>
        /// Strategy base that holds the host slot and looks up child objects by path on every call,
        /// so each method expects BasicItem and its named children to exist. The Refresh overloads
        /// and ItemCount do nothing or return zero unless a subclass overrides them.
        /// </summary>
        private abstract class ItemBase
        {
            protected MythWeaponMaterialItem GainItem;
            public abstract ItemType Type { get; }
            public ItemBase(MythWeaponMaterialItem gainItem)
            {
                GainItem = gainItem;
            }
            public virtual int ItemCount
            {
                get
                {
                    return 0;
                }
            }
            public virtual void Refresh()
            {
            }
            public virtual void Refresh(int count)
            {                
            }
            /// <summary>
            /// Tints the background with the weapon's grade colour: the Arms row at the current
            /// WeaponIndex gives the Grade, and that grade's GradeInfo entry gives the icon value
            /// used as the colour.
            /// </summary>
            protected void SetBg(bool isSimple)
            {
                var weaponTbl = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[GainItem.WeaponIndex];
                SetBg(isSimple, Global.Manager.UI.Data.GradeInfo[weaponTbl.Grade].icon);
            }
            /// <summary>
            /// Exactly one of SimpleBg or FullBg ends up visible: the unused one is hidden and the
            /// chosen one is activated and tinted, so switching modes never leaves both showing.
            /// </summary>
            protected void SetBg(bool isSimple, Color color)
            {
                var basicItem = GainItem.transform.Find("BasicItem");
                UISprite bg;
                if (isSimple)
                {
                    bg = basicItem.Find("SimpleBg").GetComponent<UISprite>();
                    basicItem.Find("FullBg").gameObject.SetActive(false);
                }
                else
                {
                    bg = basicItem.Find("FullBg").GetComponent<UISprite>();
                    basicItem.Find("SimpleBg").gameObject.SetActive(false);
                }
                bg.gameObject.SetActive(true);
                bg.color = color;
            }
        }
        /// <summary>
        /// Adds weapon drawing helpers that the concrete slots combine in their Refresh; the cached
        /// atlas lives as long as this strategy instance.
        /// </summary>
        private abstract class WeaponItemBase : ItemBase
        {
            /// <summary>
            /// Last atlas fetched from the pool, reused while its name matches the current weapon's
            /// AtlasName.
            /// </summary>
            private UIAtlas atlas;

            protected WeaponItemBase(MythWeaponMaterialItem gainItem) : base(gainItem)
            {
                
            }

            // 활성화 된 무기
            protected void SetActiveWeapon()
            {                
                // WeaponIndex must be both an Arms table key and an owned-weapon entry, because
                // both collections are indexed directly here.
                var weaponTbl = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[GainItem.WeaponIndex];
                var weaponLv = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex].Base.Grade;

                // The pool is queried only when no atlas is cached or the weapon sits in a
                // different atlas, so refreshing with two weapons from the same atlas fetches it
                // once.
                if (atlas == null || (atlas != null && atlas.name != weaponTbl.AtlasName))
                {
                    atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + weaponTbl.AtlasName);
                }
                
                var basicItem = GainItem.transform.Find("BasicItem");
                var infoGrp = basicItem.Find("InfoGrp");
                var weaponIcon = infoGrp.Find("WeaponIcon").GetComponent<UISprite>();
                weaponIcon.atlas = atlas;
                weaponIcon.spriteName = weaponTbl.ArmIcon;
                weaponIcon.color = Color.white;

                var grayBgIcon = basicItem.Find("Icon").GetComponent<UISprite>();
                grayBgIcon.gameObject.SetActive(true);
                grayBgIcon.spriteName = WeaponUtil.GetGradeIconName(weaponTbl.Grade);

                var guildFlagGrp = basicItem.Find("GuildFlagGrp");
                // The guild flag appears only when the table's Guild value is exactly 1.
                guildFlagGrp.gameObject.SetActive(weaponTbl.Guild == 1);
                var starIcon = basicItem.transform.Find("StarGrp/StarIcon").GetComponent<UISprite>();
                var wItem = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex];
                var reforgeCount = wItem.Base.ReforgeCount;
                // Stars stay hidden at zero reforges; otherwise the sprite name carries a
                // two-digit count, e.g. 3 reforges gives icon_star_state_03.
                starIcon.gameObject.SetActive(reforgeCount >= 1);
                if (reforgeCount >= 1)
                {
                    starIcon.spriteName = $"icon_star_state_{reforgeCount:00}";
                }
            }
            // 비활성화된 무기
            protected void SetDisActiveWeapon()
            {
                // Draws a weapon that is not in the owned data, so only the Arms table is read.
                // The icon becomes an opaque black silhouette, and the level label and every
                // StarGrid child are hidden.
                var weaponTbl = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[GainItem.WeaponIndex];
                var basicItem = GainItem.transform.Find("BasicItem");
                var weaponIcon = basicItem.Find("InfoGrp").Find("WeaponIcon");
                var grayBgIcon = basicItem.Find("Icon").GetComponent<UISprite>();

                var weaponSpr = weaponIcon.GetComponent<UISprite>();

                basicItem.Find("LevelLabelGrp").gameObject.SetActive(false);

                if (atlas == null || (atlas != null && atlas.name != weaponTbl.AtlasName))
                {
                    atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + weaponTbl.AtlasName);
                }
                
                grayBgIcon.spriteName = WeaponUtil.GetGradeIconName(weaponTbl.Grade);

                weaponSpr.color = new Color32(0, 0, 0, 255);
                weaponSpr.atlas = atlas;
                weaponSpr.spriteName = weaponTbl.ArmIcon;

                // The grid is repositioned after its children are hidden so its layout matches the
                // empty star set.
                var starGrid = basicItem.transform.Find("StarGrid").GetComponent<UIGrid>();
                for (int i = 0; i < starGrid.transform.childCount; i++)
                {
                    starGrid.transform.GetChild(i).gameObject.SetActive(false);
                }
                starGrid.Reposition();
            }
            // 레벨 설정
            protected void SetLevel()            
            {
                var basicItem = GainItem.transform.Find("BasicItem");
                var levelLabelGrp = basicItem.Find("LevelLabelGrp");
                levelLabelGrp.gameObject.SetActive(true);

                GameObject max = levelLabelGrp.Find("LBMax").gameObject;
                GameObject levelLabel = levelLabelGrp.Find("Label").gameObject;

                var wItem = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex];
                // At max level only LBMax is shown; otherwise the numeric Level goes into Label,
                // e.g. level 12 shows "12".
                if (wItem.IsMaxLv())
                {
                    max.SetActive(true);
                    levelLabel.SetActive(false);
                }
                else
                {
                    levelLabel.SetActive(true);
                    max.SetActive(false);
                    var label = levelLabel.GetComponent<UILabel>();
                    label.text = $"{wItem.Base.Level}";
                }
            }
            protected void SetActiveInfoGrp(bool isActive)
            {
                var basicItem = GainItem.transform.Find("BasicItem");
                basicItem.Find("InfoGrp").gameObject.SetActive(isActive);
            }
            /// <summary>
            /// The label shows the count argument as given; calls without an argument display the
            /// weapon's stored count.
            /// </summary>
            protected void SetProgress(int count = -1)
            {
                var basicItem = GainItem.transform.Find("BasicItem");

                var progressGrp = basicItem.Find("ProcessGrp");
                progressGrp.gameObject.SetActive(true);
                var label = progressGrp.Find("Label").GetComponent<UILabel>();
                var wItem = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex];
                var needCount = wItem.Base.Count;

                label.text = count == -1 ? $"{needCount}" : $"{count}";
            }
            /// <summary>
            /// Fallback for weapons with no owned entry: it shows a fixed 0/0 without reading any
            /// weapon data.
            /// </summary>
            protected void SetProgressVoid()
            {
                var basicItem = GainItem.transform.Find("BasicItem");

                var progressGrp = basicItem.Find("ProcessGrp");
                progressGrp.gameObject.SetActive(true);
                var label = progressGrp.Find("Label").GetComponent<UILabel>();
                float progress = 0;

                label.text = $"0/0";
            }
        }

        /// <summary>
        /// Slot in the material panel. Refresh() draws it empty with a click handler, and
        /// Refresh(count) draws the chosen weapon with its selected count and a cancel button.
        /// </summary>
        private sealed class MaterialPanelItem : WeaponItemBase
        {
            public MaterialPanelItem(MythWeaponMaterialItem gainItem) : base(gainItem)
            {
                
            }
            public override ItemType Type
            {
                get
                {
                    return ItemType.MaterialPanel;
                }
            }
            public override void Refresh()
            {
                SetActiveInfoGrp(false);
                var basicItem = GainItem.transform.Find("BasicItem");
                var emptyGrp = GainItem.transform.Find("EmptyGrp");

                basicItem.Find("LevelLabelGrp").gameObject.SetActive(false);
                basicItem.gameObject.SetActive(false);
                
                emptyGrp.gameObject.SetActive(true);
                // A click on the empty slot reports isCancel false. Refresh(count) never replaces
                // this root handler, so a filled slot still reports false when its body is tapped.
                UIEventListener.Get(GainItem.gameObject).onClick = OnClickEmpty;

                // Resets both backgrounds, progress, cancel group, grade icon and guild flag so a
                // later Refresh(count) starts from a neutral state; SetBg then re-enables SimpleBg
                // tinted white.
                basicItem.Find("FullBg").gameObject.SetActive(false);
                basicItem.Find("SimpleBg").gameObject.SetActive(false);
                basicItem.Find("ProcessGrp").gameObject.SetActive(false);
                basicItem.Find("SelectCancelGrp").gameObject.SetActive(false);
                SetBg(true, Color.white);
                basicItem.Find("Icon").gameObject.SetActive(false);
                basicItem.Find("GuildFlagGrp").gameObject.SetActive(false);
            }
            /// <summary>
            /// Fills the slot, and count goes straight to the progress label, so the label shows
            /// the selected amount rather than the owned Count. The weapon must be owned because
            /// SetActiveWeapon, SetProgress and SetLevel all index the owned data.
            /// </summary>
            public override void Refresh(int count)
            {
                var basicItem = GainItem.transform.Find("BasicItem");
                var emptyGrp = GainItem.transform.Find("EmptyGrp");

                basicItem.gameObject.SetActive(true);
                emptyGrp.gameObject.SetActive(false);
                var selectCanceGrp = basicItem.Find("SelectCancelGrp");
                selectCanceGrp.gameObject.SetActive(true);                
                // The cancel button reports isCancel true; the panel uses that to drop this weapon
                // from the queued materials and empty the slot.
                UIEventListener.Get(selectCanceGrp.Find("GOSelectCancelBtn").gameObject).onClick = OnClickCancel;

                SetBg(true);
                SetActiveInfoGrp(true);
                SetActiveWeapon();
                SetProgress(count);
                SetLevel();
            }
            private void OnClickEmpty(GameObject go)
            {                
                GainItem.clickCallback(GainItem, false);
            }
            // 비우기 버튼 클릭 시
            private void OnClickCancel(GameObject go)
            {
                GainItem.clickCallback(GainItem, true);
            }
        }
        // 선택시 버튼
        private sealed class SelectPanelItem : WeaponItemBase
        {
            public SelectPanelItem(MythWeaponMaterialItem gainItem) : base(gainItem)
            {
                // BasicItem is shown and EmptyGrp hidden once at construction; Refresh never
                // toggles them again.
                gainItem.transform.Find("BasicItem").gameObject.SetActive(true);
                gainItem.transform.Find("EmptyGrp").gameObject.SetActive(false);
            }
            public override ItemType Type
            {
                get
                {
                    return ItemType.SelectPanel;
                }
            }
            public override void Refresh()
            {
                SetActiveInfoGrp(true);
                SetBg(true);
                // Owned weapons are drawn in full and become clickable only while Count is above
                // zero. Unowned weapons get the silhouette, 0/0 and no handler. The handler is
                // nulled explicitly because the same slot can be refreshed with another weapon.
                if (Global.Manager.UI.Data.Weapon.ContainsKey(GainItem.WeaponIndex))
                {
                    var wItem = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex];
                    SetProgress();
                    SetActiveWeapon();
                    SetLevel();
                    if (wItem.Base.Count > 0)
                    {
                        UIEventListener.Get(GainItem.gameObject).onClick = OnClickItem;
                    }
                    else
                    {
                        UIEventListener.Get(GainItem.gameObject).onClick = null;
                    }
                }
                else
                {
                    SetProgressVoid();
                    SetDisActiveWeapon();
                    UIEventListener.Get(GainItem.gameObject).onClick = null;
                }
            }            
            private void OnClickItem(GameObject go)
            {
                GainItem.clickCallback(GainItem, false);
            }
        }
        /// <summary>
        /// Read-only display with the full background. Refresh indexes the owned entry directly, so
        /// WeaponIndex must be owned, and no click handler is ever set.
        /// </summary>
        private sealed class GainPanelItem : WeaponItemBase
        {
            public GainPanelItem(MythWeaponMaterialItem gainItem) : base(gainItem)
            {
                gainItem.transform.Find("BasicItem").gameObject.SetActive(true);
                gainItem.transform.Find("EmptyGrp").gameObject.SetActive(false);
            }
            public override ItemType Type
            {
                get
                {
                    return ItemType.GainPanel;
                }
            }
            public override void Refresh()
            {
                SetActiveInfoGrp(true);
                SetBg(false);
                SetProgress();
                var wItem = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex];
                SetActiveWeapon();
                SetLevel();
            }
        }

        /// <summary>
        /// CharacterIndex and isHelper are only stored by the Init overloads; the strategies read
        /// WeaponIndex alone.
        /// </summary>
        public int CharacterIndex;
        public int WeaponIndex;
        public int SlotIndex;
        public bool isHelper;

        /// <summary>
        /// Current display strategy: null until InitCurrentItem creates one, and every Init and
        /// Refresh call dereferences it.
        /// </summary>
        private ItemBase curItem;

        private System.Action<MythWeaponMaterialItem, bool> clickCallback;

        /// <summary>
        /// Written only by RefreshWithCount and holds the last count passed in.
        /// </summary>
        public int SelectItemCount;     // 선택 원소 개수

        /// <summary>
        /// A slot keeps the type of its first strategy. A call with a different type returns
        /// without touching the callback, while a call with the same type rebuilds the strategy,
        /// dropping its cached atlas, and replaces the callback. MagicStone matches no branch and
        /// leaves curItem as it was.
        /// </summary>
        public void InitCurrentItem(ItemType itemType, System.Action<MythWeaponMaterialItem, bool> clickCallback)      // 현재 그룹 아이템 
        {
            if (curItem != null && curItem.Type != itemType)
            {
                return;
            }

            this.clickCallback = clickCallback;

            if (itemType == ItemType.GainPanel)
            {
                curItem = new GainPanelItem(this);
            }
            else if (itemType == ItemType.SelectPanel)
            {
                curItem = new SelectPanelItem(this);
            }
            else if (itemType == ItemType.MaterialPanel)
            {
                curItem = new MaterialPanelItem(this);
            }
        }

        /// <summary>
        /// Resets WeaponIndex to 0 and redraws; for a material slot this gives the empty state the
        /// panel uses after a cancel or when another slot takes the same weapon.
        /// </summary>
        public void Init()
        {
            WeaponIndex = 0;
            curItem.Refresh();
        }
        public void Init(bool isHelper, int characterIndex)                // 원소 아이템 넣기
        {
            this.isHelper = isHelper;
            CharacterIndex = characterIndex;
            WeaponIndex = 0;
            curItem.Refresh();
        }
        public void Init(bool isHelper, int characterIndex, int weaponIndex)
        {
            this.isHelper = isHelper;
            CharacterIndex = characterIndex;
            WeaponIndex = weaponIndex;
            curItem.Refresh();
        }
        public void Refresh(int weaponIndex)   // 선택한 무기 넣기
        {
            WeaponIndex = weaponIndex;
            curItem.Refresh();
        }
        /// <summary>
        /// Only MaterialPanelItem overrides Refresh(int), so for the other strategies this call
        /// just stores the fields.
        /// </summary>
        public void RefreshWithCount(int weaponIndex, int count)
        {
            WeaponIndex = weaponIndex;
            SelectItemCount = count;
            curItem.Refresh(count);
        }
    }
}
