/*
 * Fills one reward slot of a box-opening result view from a BoxOpenPanel.BoxGoods entry. Init
 * builds the child-node lookup once, hides the grade particles, stores the reward and then runs
 * SetData, whose setters each switch on the reward type to show, hide and fill nodes in the shared
 * nodes map. Every setter reads the stored reward and nodes, so none can run before Init. Weapon
 * rewards also read the arms table and the owned weapon data to show level-up progress, grade
 * particles and a holy season badge. Loaded particles and the cached atlas stay on the component
 * across Init calls, so one instance can show one reward after another.
 */
using System.Collections.Generic;
using App.Enum;
using App.Net;
using App.UI;
using Core;
using Core.BigInt;
using Core.Utils;
using TBL.Data;
using Table;
using UnityEngine;

public class OpenBoxGoodsItem : MonoBehaviour
{
    /// <summary>
    /// Child nodes keyed by strings such as "SPIcon" or "LBTitle"; built on the first Init and
    /// reused after that, so every key used below must exist under this transform.
    /// </summary>
    private Dictionary<string, UnityNode> nodes;
    /// <summary>
    /// The reward being shown; null before the first Init and after ClearData.
    /// </summary>
    private BoxOpenPanel.BoxGoods reward;
    /// <summary>
    /// Atlas last assigned to the weapon icon, kept so SetItem reloads only when a weapon needs a
    /// different atlas.
    /// </summary>
    private UIAtlas atlas;

    /// <summary>
    /// Gives -1 when no reward is held, so callers can tell an empty slot from a filled one.
    /// </summary>
    public int idx
    {
        get{ return  reward == null ? -1 : reward.idx; }
    }

    /// <summary>
    /// Created together with nodes on the first Init, using the GOEffectGrp child as its parent.
    /// </summary>
    public EFUIPartclePlay partclePlay;

    /// <summary>
    /// The four grade particles may be assigned in the inspector or loaded on demand by
    /// SetParticel; once set they are kept and reused.
    /// </summary>
    public GameObject partcleArtifact;
    public GameObject partcleLegendary;
    public GameObject particleHoly;
    public GameObject particleMyth;

    /// <summary>
    /// The node lookup and partclePlay are created only when nodes is null, so later calls reuse
    /// them. All four particles are hidden before the new reward is drawn; without this, a grade
    /// effect from the previous reward would stay visible, because SetParticel only ever turns an
    /// effect on. The reward must be stored before SetData, since every setter reads it.
    /// </summary>
    public void Init(BoxOpenPanel.BoxGoods reward)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            partclePlay = new EFUIPartclePlay(nodes["GOEffectGrp"].transform, "Effects/UI/eff_box_open");
        }
        
        if (partcleArtifact != null)
            partcleArtifact.SetActive(false);

        if (partcleLegendary != null)
            partcleLegendary.SetActive(false);

        if (particleHoly != null)
            particleHoly.SetActive(false);

        if (particleMyth != null)
            particleMyth.SetActive(false);

        this.reward = reward;
        SetData();
    }

    /// <summary>
    /// Only drops the reward so idx returns -1; the nodes keep showing the last reward until Init
    /// runs again.
    /// </summary>
    public void ClearData()
    {
        reward = null;
    }
    
    /// <summary>
    /// The setters do not depend on each other's results, but each one handles only its own nodes,
    /// and together they overwrite the state left by an earlier reward.
    /// </summary>
    void SetData()
    {
        SetIcon();
        SetProcess();
        SetSubInfoLabel();
        SetNameLabel();
        SetRewardCount();
        SetItem();
        SetParticel();
        SetHolySeaonIcon();
    }

    /// <summary>
    /// Shows the grade icon only for weapon rewards. The guild flag and craft badges are hidden
    /// first so a non-weapon reward never keeps a badge from a weapon shown before. Types outside
    /// both lists leave SPIcon as it was.
    /// </summary>
    private void SetIcon()
    {
        nodes["SPIconGuildFlag"].GameObject.SetActive(false);
        nodes["SPIconCraft"].GameObject.SetActive(false);

        switch ((REWARD_TYPE)reward.type)
        {
            case REWARD_TYPE.STONE:
            case REWARD_TYPE.DIAMOND:
            case REWARD_TYPE.GOLD:
            case REWARD_TYPE.CHARACTER:
            case REWARD_TYPE.DUNGEON_TICKET:
            case REWARD_TYPE.PVP_COIN:
            case REWARD_TYPE.SHOP_BUFF:
            case REWARD_TYPE.COSTUME:
            case REWARD_TYPE.RAID_POINT:
            case REWARD_TYPE.FUEL:
            case REWARD_TYPE.PET_FOOD_COMMON:
            case REWARD_TYPE.PET_EGG_POTION:
            case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
            case REWARD_TYPE.MAGIC_STONE:
            case REWARD_TYPE.HOLY_STONE:
            case REWARD_TYPE.MINE_TICKET:
            case REWARD_TYPE.MINE_REVIVAL:
            case REWARD_TYPE.DRAGON_FOOD:
            case REWARD_TYPE.TIME_STONE:
            case REWARD_TYPE.GIFT_POINT:
            case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
            case REWARD_TYPE.DUNGEON_GOLD_KEY:
            case REWARD_TYPE.EGG_BOX:
                nodes["SPIcon"].GameObject.SetActive(false);
                break;
            case REWARD_TYPE.ARMS:
                nodes["SPIcon"].GameObject.SetActive(true);
                // Looks up the arms table by reward.value, so for ARMS the value is the weapon id.
                CArms db = Singleton<Manager>.Inst.Reader.Arms[reward.value];
                nodes["SPIcon"].Sprite.spriteName = WeaponUtil.GetGradeIconName(db.Grade);
                // The two badges test RealGrade against 15 and 17, not Grade; at most one of them
                // is shown.
                nodes["SPIconGuildFlag"].GameObject.SetActive(db.RealGrade == 15);
                nodes["SPIconCraft"].GameObject.SetActive(db.RealGrade == 17);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows the level-up progress bar only for weapons and tints the background by grade.
    /// Non-weapon rewards use fixed grade entries: currencies and items use entry 1, characters and
    /// costumes entry 6.
    /// </summary>
    void SetProcess()
    {
        switch ((REWARD_TYPE)reward.type)
        {
            case REWARD_TYPE.STONE:
            case REWARD_TYPE.DIAMOND:
            case REWARD_TYPE.GOLD:
            case REWARD_TYPE.DUNGEON_TICKET:
            case REWARD_TYPE.PVP_COIN:
            case REWARD_TYPE.SHOP_BUFF:
            case REWARD_TYPE.RAID_POINT:
            case REWARD_TYPE.FUEL:
            case REWARD_TYPE.PET_FOOD_COMMON:
            case REWARD_TYPE.PET_EGG_POTION:
            case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
            case REWARD_TYPE.MAGIC_STONE:
            case REWARD_TYPE.HOLY_STONE:
            case REWARD_TYPE.MINE_TICKET:
            case REWARD_TYPE.MINE_REVIVAL:
            case REWARD_TYPE.DRAGON_FOOD:
            case REWARD_TYPE.TIME_STONE:
            case REWARD_TYPE.GIFT_POINT:
            case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
            case REWARD_TYPE.DUNGEON_GOLD_KEY:
            case REWARD_TYPE.EGG_BOX:
                nodes["GOProcessGrp"].GameObject.SetActive(false);
                nodes["SPBg"].Sprite.color = Global.Manager.UI.Data.GradeInfo[1].icon;
                break;
            case REWARD_TYPE.ARMS:
                nodes["GOProcessGrp"].GameObject.SetActive(true);
                // Reads the player's owned weapon entry for this id; this assumes the weapon is
                // already in the collection when the box result is shown.
                App.Net.WeaponItem item = Global.Manager.UI.Data.Weapon.items[reward.value].Base;

                bool isCraftWeapon = WeaponUtil.IsCraftWeapon(reward.value);

                // Craft weapons have no level-up target: the bar is scaled to zero width, the up
                // arrow is hidden and the counter shows "/-" in place of a maximum.
                if (isCraftWeapon)
                {
                    nodes["SPFront"].transform.localScale = new Vector3(0, 1, 0);
                    nodes["GOUpIcon"].GameObject.SetActive(false);
                    nodes["SPBg"].Sprite.color = Global.Manager.UI.Data.GradeInfo[Global.Manager.UI.Data.Weapon.items[reward.value].GetGrade()].icon;
                    nodes["LBNowCount"].Label.text = item.Count + "/-";
                }
                else
                {
                    // Example: 3 owned out of 5 needed gives progress 0.6 and "3/5"; 7 out of 5
                    // gives 1.4, clamped to 1 so the bar never draws wider than full, and the up
                    // arrow is shown.
                    int MaxCount = Global.Manager.UI.Data.Weapon.items[reward.value].GetLevelUpItemCount();
                    float progress = ((float) item.Count/MaxCount);
                    progress = progress > 1 ? 1 : progress;
                    nodes["SPFront"].transform.localScale = new Vector3(progress, 1, 0);

                    if (item.Count >= MaxCount)
                    {
                        nodes["GOUpIcon"].GameObject.SetActive(true);
                    }
                    else
                    {
                        nodes["GOUpIcon"].GameObject.SetActive(false);
                    }

                    nodes["SPBg"].Sprite.color = Global.Manager.UI.Data.GradeInfo[Global.Manager.UI.Data.Weapon.items[reward.value].GetGrade()].icon;
                    nodes["LBNowCount"].Label.text = item.Count + "/" + MaxCount;
                }
                break;
            case REWARD_TYPE.CHARACTER:
            case REWARD_TYPE.COSTUME:
                nodes["GOProcessGrp"].GameObject.SetActive(false);
                nodes["SPBg"].Sprite.color = Global.Manager.UI.Data.GradeInfo[6].icon;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows "LV.n ▲" only for non-craft weapons whose owned count has reached the level-up count;
    /// every other case hides LBLevel. It uses the same count test as the up arrow in SetProcess,
    /// so the two stay in step.
    /// </summary>
    void SetSubInfoLabel()
    {
        if ((REWARD_TYPE)reward.type == REWARD_TYPE.ARMS)
        {
            bool isCraftWeapon = WeaponUtil.IsCraftWeapon(reward.value);

            if (isCraftWeapon)
            {
                nodes["LBLevel"].GameObject.SetActive(false);
            }
            else
            {
                int MaxCount = Global.Manager.UI.Data.Weapon.items[reward.value].GetLevelUpItemCount();
                App.Net.WeaponItem item = Global.Manager.UI.Data.Weapon.items[reward.value].Base;

                if (item.Count >= MaxCount)
                {
                    nodes["LBLevel"].GameObject.SetActive(true);
                    // Shows the level the weapon would reach: a weapon at level 4 with enough
                    // copies shows "LV.5 ▲".
                    nodes["LBLevel"].Label.text = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Str("LV."), (item.Level + 1).ToString()), " ▲"));
                }
                else
                {
                    nodes["LBLevel"].GameObject.SetActive(false);
                }
            }
        }
        else
        {
            nodes["LBLevel"].GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks a title string per reward type and always writes it to LBTitle, even when empty, so
    /// dungeon tickets, gold keys and unlisted types clear the previous title.
    /// </summary>
    void SetNameLabel()
    {
        string label = string.Empty;
        switch ((REWARD_TYPE)reward.type)
        {
            case REWARD_TYPE.ARMS:
                // The weapon name is looked up by the owned item's Idx, not reward.value, and is
                // joined through AddLine with the grade name text.
                App.Net.WeaponItem item = Global.Manager.UI.Data.Weapon.items[reward.value].Base;
                string grade = WeaponUtil.GetGradeNameUIText(Global.Manager.UI.Data.Weapon.items[reward.value].GetGrade());
                label = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.AddLine(StringBuilderManager.Str(Singleton<Manager>.Inst.Reader.Arms[item.Idx].Name)), grade));
                break;
            case REWARD_TYPE.DUNGEON_TICKET:
            case REWARD_TYPE.DUNGEON_GOLD_KEY:
                break;
            case REWARD_TYPE.CHARACTER:
                label = Singleton<Manager>.Inst.Reader.Character[reward.value].Name;
                break;
            case REWARD_TYPE.SHOP_BUFF:
                label = Singleton<Manager>.Inst.Reader.Shop[reward.value].Name;
                break;
            case REWARD_TYPE.COSTUME:
                label = Singleton<Manager>.Inst.Reader.Costume[reward.value].Name;
                break;
            // For EGG_BOX, reward.value indexes the generated box description data, not the arms
            // table.
            case REWARD_TYPE.EGG_BOX:
                label = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[reward.value].Name;
                break;
            case REWARD_TYPE.STONE:
            case REWARD_TYPE.DIAMOND:
            case REWARD_TYPE.GOLD:
            case REWARD_TYPE.PVP_TICKET:
            case REWARD_TYPE.PVP_COIN:
            case REWARD_TYPE.RAID_POINT:
            case REWARD_TYPE.FUEL:
            case REWARD_TYPE.PET_FOOD_COMMON:
            case REWARD_TYPE.PET_EGG_POTION:
            case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
            case REWARD_TYPE.MAGIC_STONE:
            case REWARD_TYPE.HOLY_STONE:
            case REWARD_TYPE.MINE_TICKET:
            case REWARD_TYPE.MINE_REVIVAL:
            case REWARD_TYPE.DRAGON_FOOD:
            case REWARD_TYPE.TIME_STONE:
            case REWARD_TYPE.GIFT_POINT:
            case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
                // The name helper is given a throwaway RewardItem that carries only the type, so
                // these names depend on the type alone and not on the amount or value.
                RewardItem tmp = new RewardItem();
                tmp.type = reward.type;
                label = Global.Manager.UI.Util.GetRewardItemNameText(tmp, 0);
                break;
            default:
                break;
        }

        nodes["LBTitle"].Label.text = label;
    }

    /// <summary>
    /// Writes the amount text and sizes the count label. Stackable rewards show a BigInteger
    /// display string in a 105x34 label with the unit hidden; ARMS and the ticket-like types show
    /// the plain count in a 32x34 label with the unit visible.
    /// </summary>
    void SetRewardCount()
    {
        string label = string.Empty;
        switch ((REWARD_TYPE)reward.type)
        {
            case REWARD_TYPE.STONE:
            case REWARD_TYPE.DIAMOND:
            case REWARD_TYPE.GOLD:
            case REWARD_TYPE.PVP_TICKET:
            case REWARD_TYPE.PVP_COIN:
            case REWARD_TYPE.RAID_POINT:
            case REWARD_TYPE.FUEL:
            case REWARD_TYPE.PET_FOOD_COMMON:
            case REWARD_TYPE.PET_EGG_POTION:
            case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
            case REWARD_TYPE.MAGIC_STONE:
            case REWARD_TYPE.HOLY_STONE:
            case REWARD_TYPE.DRAGON_FOOD:
            case REWARD_TYPE.TIME_STONE:
            case REWARD_TYPE.GIFT_POINT:
            case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
            case REWARD_TYPE.EGG_BOX:
                nodes["LBUnit"].GameObject.SetActive(false);
                // The count is wrapped in BigInteger so ToDisplay can format large amounts for
                // display.
                label = new BigInteger(reward.count).ToDisplay(false);
                nodes["LBItemCount"].Label.SetDimensions(105,34);
                nodes["LBUnit"].GameObject.SetActive(false);
                break;
            case REWARD_TYPE.ARMS:
            case REWARD_TYPE.DUNGEON_TICKET:
            case REWARD_TYPE.MINE_TICKET:
            case REWARD_TYPE.MINE_REVIVAL:
            case REWARD_TYPE.DUNGEON_GOLD_KEY:
                nodes["LBUnit"].GameObject.SetActive(true);
                label += reward.count.ToString();
                nodes["LBItemCount"].Label.SetDimensions(32,34);
                nodes["LBUnit"].GameObject.SetActive(true);
                break;
            // Characters and costumes always show "1" whatever reward.count holds; SHOP_BUFF and
            // unlisted types write an empty string.
            case REWARD_TYPE.CHARACTER:
            case REWARD_TYPE.COSTUME:
                label = "1";
                break;
            case REWARD_TYPE.SHOP_BUFF:
                nodes["LBUnit"].GameObject.SetActive(false);
                break;
            default:
                break;
        }

        nodes["LBItemCount"].Label.text = label;
    }

    /// <summary>
    /// All icon holders are hidden first and then at most one is turned on, so an icon left from a
    /// previous reward never shows through.
    /// </summary>
    void SetItem()
    {
        nodes["GOAssetGrp"].GameObject.SetActive(false);
        nodes["SPCharIcon"].GameObject.SetActive(false);
        nodes["SPWeaponIcon"].GameObject.SetActive(false);
        nodes["SPSingeAsset"].GameObject.SetActive(false);
        nodes["SPShopBuff"].GameObject.SetActive(false);

        switch ((REWARD_TYPE)reward.type)
        {
            case REWARD_TYPE.DIAMOND:
                // Currency-like rewards fill every child of GOAssetGrp via SetAssetIcon; single
                // items use the one SPSingeAsset sprite instead.
                SetAssetIcon("icon_dia_01");
                break;
            case REWARD_TYPE.GOLD:
                SetAssetIcon("icon_gold_01");
                break;
            case REWARD_TYPE.STONE:
                SetAssetIcon("icon_wup_01");
                break;
            case REWARD_TYPE.PVP_TICKET:
                SetAssetIcon("icon_pvp01");
                break;
            case REWARD_TYPE.PVP_COIN:
                SetAssetIcon("icon_pcoin02");
                break;
            case REWARD_TYPE.CHARACTER:
                nodes["SPCharIcon"].GameObject.SetActive(true);
                nodes["SPCharIcon"].Sprite.spriteName = Singleton<Manager>.Inst.Reader.Character[reward.value].CharacterIcon;
                // MakePixelPerfect resizes the sprite to the native size of the new character
                // icon, because icons can differ in size.
                nodes["SPCharIcon"].Sprite.MakePixelPerfect();
                break;
            case REWARD_TYPE.DUNGEON_TICKET:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = "icon_key01";
                break;
            case REWARD_TYPE.DUNGEON_GOLD_KEY:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.DUNGEON_GOLD_KEY);
                break;
            case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.WEAPON_TRANS_CHANCE_TICKET);
                break;
            case REWARD_TYPE.PET_EGG_POTION:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = "icon_upgrade_drug";
                break;
            case REWARD_TYPE.FUEL:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = "icon_fuel";
                break;
            case REWARD_TYPE.PET_FOOD_COMMON:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = "icon_pet_foods_01";
                break;
            case REWARD_TYPE.EGG_BOX:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[reward.value].IconSprite;
                break;
            case REWARD_TYPE.ARMS:
                nodes["SPWeaponIcon"].GameObject.SetActive(true);
                CArms armsDB = Singleton<Manager>.Inst.Reader.Arms[reward.value];
                // The atlas is fetched from the pool only when none is cached or the cached one
                // has a different name. The icon scale is applied in the same branch, so it is
                // updated only when the atlas changes.
                if (atlas == null
                    || (atlas != null && atlas.name != armsDB.AtlasName))
                {
                    atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + armsDB.AtlasName);
                    nodes["SPWeaponIcon"].Sprite.atlas = atlas;
                    nodes["SPWeaponIcon"].transform.localScale = new Vector3(armsDB.SelectIconSize, armsDB.SelectIconSize, 0);
                }
                // The sprite name is set every time, since weapons sharing one atlas still have
                // different icons.
                nodes["SPWeaponIcon"].Sprite.spriteName = armsDB.ArmIcon;
                break;
            case REWARD_TYPE.SHOP_BUFF:
                nodes["SPShopBuff"].GameObject.SetActive(true);
                break;
            case REWARD_TYPE.COSTUME:
                nodes["SPCharIcon"].GameObject.SetActive(true);
                nodes["SPCharIcon"].Sprite.spriteName = Singleton<Manager>.Inst.Reader.Costume[reward.value].CharacterIcon;
                nodes["SPCharIcon"].Sprite.MakePixelPerfect();
                break;
            case REWARD_TYPE.RAID_POINT:
                SetAssetIcon("icon_Rcoin02");
                break;

            case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
                nodes["SPSingeAsset"].GameObject.SetActive(true);
                nodes["SPSingeAsset"].Sprite.spriteName = "icon_goods_19";
                break;

            case REWARD_TYPE.MAGIC_STONE:
                SetAssetIcon(Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.MAGIC_STONE));
                break;
            case REWARD_TYPE.HOLY_STONE:
                SetAssetIcon(Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.HOLY_STONE));
                break;
            case REWARD_TYPE.MINE_TICKET:
                SetAssetIcon(Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.MINE_TICKET));
                break;
            case REWARD_TYPE.MINE_REVIVAL:
                SetAssetIcon(Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.MINE_REVIVAL));
                break;
            case REWARD_TYPE.DRAGON_FOOD:
                SetAssetIcon(Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.DRAGON_FOOD));
                break;
            case REWARD_TYPE.TIME_STONE:
                SetAssetIcon(Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.TIME_STONE));
                break;
            case REWARD_TYPE.GIFT_POINT:
                SetAssetIcon(Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.GIFT_POINT));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Turns the asset group on and gives each of its children the same sprite; every child must
    /// carry a UISprite, or GetComponent returns null and the assignment throws.
    /// </summary>
    private void SetAssetIcon(string spriteName)
    {
        nodes["GOAssetGrp"].GameObject.SetActive(true);
        for (int i = 0, len = nodes["GOAssetGrp"].transform.childCount; i < len; ++i)
        {
            nodes["GOAssetGrp"].transform.GetChild(i).GetComponent<UISprite>().spriteName = spriteName;
        }
    }


    /// <summary>
    /// Turns on one grade particle for weapon rewards whose table grade is Legendary, Artifact,
    /// Holy or Mythic; other grades and non-weapons show none, because Init already hid them all.
    /// </summary>
    void SetParticel()
    {
        if ((REWARD_TYPE)reward.type == REWARD_TYPE.ARMS)
        {
            WEAPON_GRADE grade = (WEAPON_GRADE)Singleton<Manager>.Inst.Reader.Arms[reward.value].Grade;

            switch (grade)
            {
                case WEAPON_GRADE.Legendary:
                {
                    // Each effect is loaded and parented under GOEffectGrp only the first time it
                    // is needed, then kept in its field, so later rewards of the same grade just
                    // reactivate it instead of creating a second copy.
                    if (partcleLegendary == null)
                    {
                        partcleLegendary = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_item_legendary", true);
                        Global.Manager.UI.Util.SetChild(nodes["GOEffectGrp"].GameObject, partcleLegendary, -1);
                    }
                    partcleLegendary.SetActive(true);
                }
                    break;
                case WEAPON_GRADE.Artifact:
                {
                    if (partcleArtifact == null)
                    {
                        partcleArtifact = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_item_artifact", true);
                        Global.Manager.UI.Util.SetChild(nodes["GOEffectGrp"].GameObject, partcleArtifact, -1);
                    }
                    partcleArtifact.SetActive(true);
                }
                    break;
                case WEAPON_GRADE.Holy:
                {
                    if (particleHoly == null)
                    {
                        particleHoly = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_item_holy", true);
                        Global.Manager.UI.Util.SetChild(nodes["GOEffectGrp"].GameObject, particleHoly, -1);
                    }
                    particleHoly.SetActive(true);
                }
                    break;
                case WEAPON_GRADE.Mythic:
                {
                    if (null == particleMyth)
                    {
                        particleMyth = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_item_myth", true);
                        Global.Manager.UI.Util.SetChild(nodes["GOEffectGrp"].GameObject, particleMyth, -1);
                    }
                    particleMyth.SetActive(true);
                }
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the holy season badge only for weapons whose table grade equals 6; all other rewards
    /// hide the group.
    /// </summary>
    void SetHolySeaonIcon()
    {
        if ((REWARD_TYPE)reward.type == REWARD_TYPE.ARMS)
        {
            CArms n_ArmsDatabase = Singleton<Manager>.Inst.Reader.Arms[reward.value];

            if (n_ArmsDatabase.Grade != 6)
            {
                nodes["GOHolySeasonGrp"].GameObject.SetActive(false);
                return;
            }

            nodes["GOHolySeasonGrp"].GameObject.SetActive(true);
            // The sprite name is built from the season number: season 3 gives "Icon_HolyS03".
            nodes["SPHolySeason"].Sprite.spriteName = "Icon_HolyS0" + n_ArmsDatabase.HolySeason;
            // The colour table is indexed from zero while seasons start at 1, so season 3 reads
            // entry 2; a season of 0 or one past the table size would be out of range.
            nodes["SPHolySeasonBg"].Sprite.color = Global.Manager.UI.Data.UIDatabaseInst.holySeasonColor[n_ArmsDatabase.HolySeason - 1];
        }
        else
        {
            nodes["GOHolySeasonGrp"].GameObject.SetActive(false);
        }
    }
}
