/*
 * Drives one weapon slot in the myth weapon screens. The MonoBehaviour holds one of several nested
 * strategy objects, chosen by panel type, and each strategy repaints the shared BasicItem child
 * hierarchy from the Arms table and the player's weapon collection. Callers first call
 * InitCurrentItem to pick the strategy and store the click callback. They then call Init, Refresh
 * or RefreshWithCount, which set WeaponIndex and the helper and character fields before delegating
 * to the strategy. Strategies read WeaponIndex back through their GainItem reference, so it must
 * be set before each repaint.
 */
using App.Enum;
using App.Net;
using App.UI;
using Core.BigInt;
using static Global;
using TBL.Data;
using UnityEngine;
using WeaponItem = App.Net.WeaponItem;

namespace  MythWeapon 
{ 
public class MythWeaponGainItem : MonoBehaviour
{
    
    /// <summary>
    /// Strategy set by InitCurrentItem and null until then; Init, Refresh and RefreshWithCount call
    /// through it directly, so InitCurrentItem must run first.
    /// </summary>
    private ItemBase curItem;

    public int CharacterIndex;
    /// <summary>
    /// Key into both the Arms table and the player's weapon collection, read again by the strategy
    /// on every repaint.
    /// </summary>
    public int WeaponIndex;
    public int SlotIndex;
    public bool isHelper;

    /// <summary>
    /// Each value is matched against a strategy's Type property in InitCurrentItem.
    /// </summary>
    public enum ItemType
    {
        MagicStone = 0,
        GainPanel = 1,
        SelectPanel = 2,
        MaterialPanel = 3
    }

    /// <summary>
    /// Base of the per-panel strategies. Both Refresh overloads default to doing nothing, so each
    /// subclass overrides only the overloads its panel uses.
    /// </summary>
    private abstract class ItemBase
    {
        public abstract ItemType Type { get; }

        protected MythWeaponGainItem GainItem;

        public ItemBase(MythWeaponGainItem gainItem)
        {
            GainItem = gainItem;
        }

        public virtual int ItemCount { get { return 0; } }

        public virtual void Refresh(){}

        public virtual void Refresh(int count) { }

        /// <summary>
        /// Looks up the weapon's Grade in the Arms table and tints the background with that grade's
        /// icon colour from the UI grade info.
        /// </summary>
        protected void SetBg(bool isSimple)
        {
            var weapon = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[GainItem.WeaponIndex];
            this.SetBg(isSimple, Global.Manager.UI.Data.GradeInfo[weapon.Grade].icon);
        }

        /// <summary>
        /// Shows exactly one of SimpleBg and FullBg, hides the other, and tints the shown one; both
        /// children must exist under BasicItem.
        /// </summary>
        protected void SetBg(bool isSimple, Color color)
        {
            var basicItem = GainItem.transform.Find("BasicItem");
            UISprite bgSprite;
            if (isSimple)
            {
                bgSprite = basicItem.Find("SimpleBg").GetComponent<UISprite>();
                basicItem.Find("FullBg").gameObject.SetActive(false);
            }
            else
            {
                bgSprite = basicItem.Find("FullBg").GetComponent<UISprite>();
                basicItem.Find("SimpleBg").gameObject.SetActive(false);
            }
            bgSprite.gameObject.SetActive(true);
            bgSprite.color = color;
        }
    }

    /// <summary>
    /// Adds the weapon painters that the three panel strategies share, plus a per-strategy atlas
    /// cache.
    /// </summary>
    private abstract class WeaponItemBase : ItemBase
    {
        /// <summary>
        /// Kept across repaints and reloaded from the pool only when the weapon's AtlasName
        /// changes.
        /// </summary>
        private UIAtlas atlas;

        protected WeaponItemBase(MythWeaponGainItem gainItem) : base(gainItem) { }  
        
        /// <summary>
        /// Paints a weapon the player owns: full-colour icon, grade frame, guild flag,
        /// transcendence mark, reforge stars and craft marker. It indexes the weapon collection
        /// without a ContainsKey check, so it must only run for an owned weapon.
        /// </summary>
        protected void SetActiveWeapon()
        {
            var weapon = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[GainItem.WeaponIndex];
            int reforge = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex].Base.Grade;
            // Reloads when nothing is cached or the cached atlas has a different name.
            if(null == this.atlas || (null != this.atlas && this.atlas.name != weapon.AtlasName))
            {
                this.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + weapon.AtlasName);
            }

            var basicItem = GainItem.transform.Find("BasicItem");

            var infoGrp = basicItem.Find("InfoGrp");

            var activeIcon = infoGrp.Find("WeaponIcon").GetComponent<UISprite>();
            activeIcon.transform.localScale = new Vector3(weapon.SelectIconSize, weapon.SelectIconSize, 0f);
            activeIcon.atlas = this.atlas;
            activeIcon.spriteName = weapon.ArmIcon;
            activeIcon.color = Color.white;

            UISprite levelbg = basicItem.Find("Icon").GetComponent<UISprite>();
            levelbg.gameObject.SetActive(true);

            levelbg.spriteName = WeaponUtil.GetGradeIconName(weapon.Grade);

            var guildflagGrp = basicItem.Find("GuildFlagGrp");
            guildflagGrp.gameObject.SetActive(weapon.Guild == 1);

            var spTransMark = basicItem.Find("SPTransMark").GetComponent<UISprite>();
            // There is no else branch, so this only turns the mark on. Every strategy calls
            // SetActiveInfoGrp before this method, and SetActiveInfoGrp hides the mark first.
            if (reforge > 0)
            {
                spTransMark.gameObject.SetActive(true);
                spTransMark.spriteName = Global.Manager.UI.Data.GetTransGradeFrameName(reforge);
            }

            //StarGrp
            var starIcon = basicItem.transform.Find("StarGrp/StarIcon").GetComponent<UISprite>();
            var curWeapon = Global.Manager.UI.Data.Weapon.items[this.GainItem.WeaponIndex];
            int countReforge = curWeapon.Base.ReforgeCount;
            // The sprite name is zero-padded to two digits. For example, ReforgeCount 3 selects
            // icon_star_state_03, and a count of 0 hides the star.
            starIcon.gameObject.SetActive(countReforge >= 1);
            if(countReforge >= 1)
            {
                starIcon.spriteName = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("icon_star_state_"), countReforge.ToString("00")));
            }

            //WpointGrp
            var wPoint = basicItem.transform.Find("WpointGrp").gameObject;
            wPoint.SetActive(WeaponUtil.IsCraftWeapon(this.GainItem.WeaponIndex));
        }

        /// <summary>
        /// Paints a weapon the player may not own. The icon is tinted solid black and the level and
        /// transcendence mark are hidden. The reforge count falls back to 0 when the weapon is
        /// absent from the collection.
        /// </summary>
        protected void SetDisActiveWeapon()
        {
            var weapon = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[GainItem.WeaponIndex];
            var basicItem = GainItem.transform.Find("BasicItem");
            var infoGrp = basicItem.Find("InfoGrp");

            var activeIcon = infoGrp.Find("WeaponIcon").GetComponent<UISprite>();
            var defaultIcon = basicItem.Find("Icon").GetComponent<UISprite>();
         
            basicItem.Find("SPTransMark").gameObject.SetActive(false);
            basicItem.Find("LevelLabelGrp").gameObject.SetActive(false);

            if (null == this.atlas || (null != this.atlas && this.atlas.name != weapon.AtlasName))
            {
                this.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + weapon.AtlasName);
            }

            defaultIcon.spriteName = WeaponUtil.GetGradeIconName(weapon.Grade);

            activeIcon.color = new Color32(0, 0, 0, 255);
            activeIcon.transform.localScale = new Vector3(weapon.SelectIconSize, weapon.SelectIconSize, 0f);
            activeIcon.atlas = this.atlas;
            activeIcon.spriteName = weapon.ArmIcon;

            //StarGrp
            var starIcon = basicItem.transform.Find("StarGrp/StarIcon").GetComponent<UISprite>();
            int countReforge = Global.Manager.UI.Data.Weapon.ContainsKey(this.GainItem.WeaponIndex)
                ? Global.Manager.UI.Data.Weapon.items[this.GainItem.WeaponIndex].Base.ReforgeCount
                : 0;
            starIcon.gameObject.SetActive(countReforge >= 1);
            if (countReforge >= 1)
            {
                starIcon.spriteName = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("icon_star_state_"), countReforge.ToString("00")));
            }
            //WpointGrp
            var wPoint = basicItem.transform.Find("WpointGrp").gameObject;
            wPoint.SetActive(WeaponUtil.IsCraftWeapon(this.GainItem.WeaponIndex));
        }

        /// <summary>
        /// Shows LBMax instead of a number when the owned weapon reports max level; otherwise it
        /// prints Base.Level. The collection is indexed directly, so the weapon must be owned.
        /// </summary>
        protected void SetLevel()
        {
            var basicItem = GainItem.transform.Find("BasicItem");
            var levelLabelGrp = basicItem.Find("LevelLabelGrp");
            levelLabelGrp.gameObject.SetActive(true);

            var lbMaxObject = levelLabelGrp.Find("LBMax").gameObject;
            var levelLabelObject = levelLabelGrp.Find("Label").gameObject;

            var weapon = Global.Manager.UI.Data.Weapon.items[this.GainItem.WeaponIndex];
            if(weapon.IsMaxLv())
            {
                lbMaxObject.SetActive(true);
                levelLabelObject.SetActive(false);
            } else
            {
                levelLabelObject.SetActive(true);
                lbMaxObject.SetActive(false);

                var levelLabel = levelLabelObject.GetComponent<UILabel>();
                levelLabel.text = weapon.Base.Level.ToString();
            }
            
        }

        /// <summary>
        /// Besides toggling InfoGrp, it always hides the transcendence mark, which SetActiveWeapon
        /// may turn back on afterwards.
        /// </summary>
        protected void SetActiveInfoGrp(bool isActive)
        {
            var basicItem = GainItem.transform.Find("BasicItem");
            basicItem.Find("InfoGrp").gameObject.SetActive(isActive);
            basicItem.Find("SPTransMark").gameObject.SetActive(false);
        }
        protected void SetProgress(int count = -1)
        {
            var basicItem = GainItem.transform.Find("BasicItem");
            var processGrp = basicItem.Find("ProcessGrp");

            processGrp.gameObject.SetActive(true);
            var progress = processGrp.Find("Label").GetComponent<UILabel>();
            var weapon = Global.Manager.UI.Data.Weapon.items[this.GainItem.WeaponIndex];
            WeaponItem wi = weapon.Base;
            // Remaining copies are the owned Count minus those already counted by MythWeaponPoint.
            // For example, Count 5 with 2 counted shows 3, and a result of 0 or below also shows
            // EmptyGrp.
            int propressValue = wi.Count - MythWeapon.MythWeaponPoint.GetGainCountByWeapon(GainItem.WeaponIndex);
            var empty = basicItem.Find("EmptyGrp");
            empty.gameObject.SetActive(propressValue <= 0);
            progress.text = propressValue.ToString();
        }

        /// <summary>
        /// Progress for a weapon with no collection entry: the bar front is scaled to zero width
        /// and the label reads 0/0.
        /// </summary>
        protected void SetProgressVoid()
        {
            var basicItem = GainItem.transform.Find("BasicItem");
            var processGrp = basicItem.Find("ProcessGrp");

            processGrp.gameObject.SetActive(true);
            var processBar = processGrp.Find("ProcessBar/Front").gameObject;

            var progress = processGrp.Find("Label").GetComponent<UILabel>();

            var scale = 0.0f;

            processBar.transform.localScale = new Vector3(scale, 1, 0);
            progress.text = "0/0";
        }
    }

    /// <summary>
    /// Material slot. Refresh() shows it as an empty clickable slot, and Refresh(count) shows the
    /// chosen weapon with a cancel button.
    /// </summary>
    private sealed class MaterialPanelItem : WeaponItemBase
    {
        public override ItemType Type { get { return ItemType.MaterialPanel; } }

        public MaterialPanelItem(MythWeaponGainItem gainItem) : base(gainItem) { }

        /// <summary>
        /// Hides weapon info, level, progress, cancel group, grade icon and guild flag, shows the
        /// empty icon, and sends clicks on the whole item to the callback with false.
        /// </summary>
        public override void Refresh()
        {
            this.SetActiveInfoGrp(false);

            var basicItem = GainItem.transform.Find("BasicItem");

            var lvGrp = basicItem.Find("LevelLabelGrp");
            lvGrp.gameObject.SetActive(false);

            var emptyIcon = basicItem.Find("EmptyIcon");
            emptyIcon.gameObject.SetActive(true);
            // Refresh(count) leaves this root handler in place and only wires the cancel button.
            UIEventListener.Get(GainItem.gameObject).onClick = OnClickEmpty;

            basicItem.Find("FullBg").gameObject.SetActive(false);
            basicItem.Find("SimpleBg").gameObject.SetActive(false);
            basicItem.Find("ProcessGrp").gameObject.SetActive(false);
            basicItem.Find("SelectCancelGrp").gameObject.SetActive(false);
            // Both backgrounds were just hidden; this shows SimpleBg again, tinted plain white
            // rather than by grade.
            this.SetBg(true, Color.white);
            basicItem.Find("Icon").gameObject.SetActive(false);
            basicItem.Find("GuildFlagGrp").gameObject.SetActive(false);
        }

        /// <summary>
        /// The chosen weapon must be owned, because SetActiveWeapon, SetProgress and SetLevel all
        /// index the collection directly.
        /// </summary>
        public override void Refresh(int count)
        {
            var basicItem = GainItem.transform.Find("BasicItem");

            var emptyIcon = basicItem.Find("EmptyIcon");
            emptyIcon.gameObject.SetActive(false);
            var selectCancelGrp = basicItem.Find("SelectCancelGrp");
            selectCancelGrp.gameObject.SetActive(true);
            // Cancel reports true, so the callback can tell a removal apart from a click on the
            // empty slot.
            UIEventListener.Get(selectCancelGrp.Find("GOSelectCancelBtn").gameObject).onClick = OnClickCancel;
            this.SetBg(true);

            this.SetActiveInfoGrp(true);
            this.SetActiveWeapon();

            this.SetProgress(count);

            this.SetLevel();
        }

        private void OnClickEmpty(GameObject go)
        {
            GainItem.clickCallback(GainItem, false);
        }

        private void OnClickCancel(GameObject go)
        {
            GainItem.clickCallback(GainItem, true);
        }
    }

    /// <summary>
    /// Entry in the selectable list. Owned weapons are drawn in colour and stay clickable while
    /// copies remain. Weapons missing from the collection are drawn black with 0/0 progress and no
    /// click handler.
    /// </summary>
    private sealed class SelectPanelItem : WeaponItemBase
    {
        public override ItemType Type { get { return ItemType.SelectPanel; } }

        public SelectPanelItem(MythWeaponGainItem gainItem) : base(gainItem)
        {
            GainItem.transform.Find("BasicItem/EmptyIcon").gameObject.SetActive(false);
        }

        public override void Refresh()
        {
            this.SetActiveInfoGrp(true);
            this.SetBg(true);

            if (Global.Manager.UI.Data.Weapon.ContainsKey(GainItem.WeaponIndex))
            {
                App.UI.WeaponItem weapon = Global.Manager.UI.Data.Weapon.items[GainItem.WeaponIndex];
                this.SetProgress();
                this.SetActiveWeapon();
                this.SetLevel();
                // This is the same remaining figure that SetProgress displays. At 0 or below the
                // handler is cleared, so an exhausted weapon cannot be picked again.
                int remain = weapon.Base.Count - MythWeaponPoint.GetGainCountByWeapon(GainItem.WeaponIndex);
                if (remain > 0)
                {
                    UIEventListener.Get(GainItem.gameObject).onClick = OnClickItem;
                } else
                {
                    UIEventListener.Get(GainItem.gameObject).onClick = null;
                }
            }
            else
            {
                this.SetProgressVoid();
                this.SetDisActiveWeapon();
                UIEventListener.Get(GainItem.gameObject).onClick = null;
            }
        }

        private void OnClickItem(GameObject go)
        {
            GainItem.clickCallback(GainItem, false);
        }
    }

    /// <summary>
    /// Display-only slot for an owned weapon on the full grade background; it installs no click
    /// handler.
    /// </summary>
    private sealed class GainPanelItem : WeaponItemBase
    {
        public override ItemType Type { get { return ItemType.GainPanel; } }
   
        public GainPanelItem(MythWeaponGainItem gainItem) : base(gainItem)
        {
            GainItem.transform.Find("BasicItem/EmptyIcon").gameObject.SetActive(false);
        }

        public override void Refresh()
        {
            this.SetActiveInfoGrp(true);
            this.SetBg(false);
            this.SetProgress();
            App.UI.WeaponItem weapon = Global.Manager.UI.Data.Weapon.items[this.GainItem.WeaponIndex];
            this.SetActiveWeapon();
            this.SetLevel();
        }
    }

    //----------ITEM_CLASS_END
    
    
    public void InitCurrentItem(ItemType itemType, System.Action<MythWeaponGainItem, bool> clickCallback)
    {
        // Once a strategy exists, a call with a different type is ignored and the first choice
        // stays. A call with the same type stores the new callback and builds a fresh strategy,
        // which starts with an empty atlas cache.
        if (null != this.curItem && this.curItem.Type != itemType)
        {
            return;
        }
        this.clickCallback = clickCallback;
        // MagicStone matches none of these branches, so curItem is left as it was, while the
        // callback is still stored above.
        if(itemType == ItemType.GainPanel)
        {
            this.curItem = new GainPanelItem(this);
        }
        else if(itemType == ItemType.SelectPanel)
        {
            this.curItem = new SelectPanelItem(this);
        }
        else if (itemType == ItemType.MaterialPanel)
        {
            this.curItem = new MaterialPanelItem(this);
        }
    }

    public void Init()
    {
        // Weapon 0 is what gets painted, so it needs an Arms entry, and also a collection entry
        // for the owned-weapon painters.
        WeaponIndex = 0;
        this.curItem.Refresh();
    }

    public void Init(bool isHelper, int characterIndex)
    {
        this.isHelper = isHelper;
        CharacterIndex = characterIndex;
        WeaponIndex = 0;
        this.curItem.Refresh();
    }

    public void Init(bool isHelper, int characterIndex, int weaponIndex)
    {
        this.isHelper = isHelper;
        CharacterIndex = characterIndex;
        WeaponIndex = weaponIndex;
        this.curItem.Refresh();
    }

    public void Refresh(int weaponIndex)
    {
        WeaponIndex = weaponIndex;
        this.curItem.Refresh(); 
    }

    /// <summary>
    /// Only MaterialPanelItem overrides the counted Refresh, so for the other strategies this
    /// stores the count and paints nothing.
    /// </summary>
    public void RefreshWithCount(int weaponIndex, int count)
    {
        WeaponIndex = weaponIndex;
        this.SelectItemCount = count;
        this.curItem.Refresh(count);
    }

    /// <summary>
    /// Receives this component and a flag that is true only for the material slot's cancel button.
    /// </summary>
    private System.Action<MythWeaponGainItem, bool> clickCallback;
    /// <summary>
    /// Set only by RefreshWithCount and exposed for callers.
    /// </summary>
    public int SelectItemCount = 0;
}
} // namespace MythWeapon
