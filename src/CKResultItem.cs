/*
 * Fills one reward slot of a result screen from a reward item sent by the server. The constructor
 * caches every named child under the given root once. Init stores the reward and calls SetData,
 * which hides the icon groups, turns on the one group that matches the reward type, sets its
 * sprite and builds the name label, then writes the count. WeaponSize is read only in the weapon
 * branch of SetData, so it must be set before Init to take effect.
 */
using Core.Utils;
using UnityEngine;


public class CKResultItem {
    /// <summary>
    /// Multiplier applied on top of the table's icon size for weapon icons. With SelectIconSize 1.2
    /// and the default 1, the x and y scale become 1.2.
    /// </summary>
    public float WeaponSize = 1f;
    /// <summary>
    /// Children of the root, keyed by name. Every lookup below throws KeyNotFoundException if the
    /// prefab has no child with that name.
    /// </summary>
    System.Collections.Generic.Dictionary<string, App.UI.UnityNode> nodes;
    GameObject parent;
    /// <summary>
    /// The reward last passed to Init. SetData reads its type, value and count.
    /// </summary>
    private App.Net.RewardItem rewardItem;

    /// <summary>
    /// Takes the root of a slot that is already instantiated. The child map is built only here, so
    /// children added later cannot be looked up.
    /// </summary>
    public CKResultItem(GameObject parent) {
        this.parent = parent;
        nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
    }

    /// <summary>
    /// The result panel passes true for its base reward and false for its random rewards. True
    /// hides the SPPlus node.
    /// </summary>
    public void Init(App.Net.RewardItem rewardItem, bool isEnd) {
        this.rewardItem = rewardItem;
        SetData();

        // SPPlus is switched on first so that a reused slot is reset before the isEnd check.
        nodes["SPPlus"].GameObject.SetActive(true);
        if (isEnd == true)
            nodes["SPPlus"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Toggles the whole slot root, not just its contents.
    /// </summary>
    public void SetActive(bool isActive) {
        parent.SetActive(isActive);
    }

    /// <summary>
    /// Hides the icon groups so that a reused slot shows only the group the new reward turns on.
    /// GOHolyStoneGrp is not in this list; SetData sets it directly from the raw type.
    /// </summary>
    void DisableIcon() {
        nodes["GODiaGrp"].GameObject.SetActive(false);
        nodes["GOBoxGrp"].GameObject.SetActive(false);
        nodes["GOWeaponGrp"].GameObject.SetActive(false);
        nodes["GOCoinGrp"].GameObject.SetActive(false);
        nodes["GOTicketGrp"].GameObject.SetActive(false);
        nodes["GOCostumeGrp"].GameObject.SetActive(false);
        nodes["GOWupGrp"].GameObject.SetActive(false);
        nodes["GOMupGrp"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Switches on the raw type cast to REWARD_TYPE. A type with no matching case leaves every
    /// listed icon group hidden and the name as the bare prefix.
    /// </summary>
    void SetData() {
        DisableIcon();

        // Prefix that most branches append a localized or table name to. The weapon branch
        // replaces it instead.
        string displayName = "[-]";

        // Shown only when the raw type is 25 and hidden for every other type, independent of the
        // switch below.
        nodes["GOHolyStoneGrp"].GameObject.SetActive(rewardItem.type == 25);
        switch ((App.Enum.REWARD_TYPE)rewardItem.type) {
            case App.Enum.REWARD_TYPE.STONE:
                nodes["GOWupGrp"].GameObject.SetActive(true);
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_056");
                break;
            case App.Enum.REWARD_TYPE.DIAMOND:
                nodes["GODiaGrp"].GameObject.SetActive(true);
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_057");
                break;
            case App.Enum.REWARD_TYPE.PVP_TICKET:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                // Ticket-like rewards share GOTicketGrp and differ only in the sprite name.
                nodes["SPTicketIcon"].Sprite.spriteName = "icon_pvp01";
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_182");
                break;
            case App.Enum.REWARD_TYPE.PVP_COIN:
                nodes["GOCoinGrp"].GameObject.SetActive(true);
                nodes["SPCoinIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(App.Enum.ASSET.PVP_COIN);
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_181");
                break;
            case App.Enum.REWARD_TYPE.DUNGEON_TICKET:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = "icon_key01";
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_078");
                break;
            case App.Enum.REWARD_TYPE.DUNGEON_GOLD_KEY:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = "icon_key02";
                displayName += Global.Manager.UI.Util.UIText("UI_GOLDDUNGEON_KEY");
                break;

            case App.Enum.REWARD_TYPE.ARMS_BOX:
                // For box rewards, value is a key into the box table, and that row supplies both
                // the icon and the name.
                TBL.Data.CArmsBoxDesc armBoxTbl = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[this.rewardItem.value];
                nodes["GOBoxGrp"].GameObject.SetActive(true);
                nodes["SPBoxIcon"].Sprite.spriteName = armBoxTbl.IconSprite;
                displayName += armBoxTbl.Name;
                break;
            case App.Enum.REWARD_TYPE.ARMS:
            case App.Enum.REWARD_TYPE.WEAPON:
                // Both cases read the same arms row, keyed by value.
                TBL.Data.CArms arm = Singleton<Table.Manager>.Inst.Reader.Arms[this.rewardItem.value];
                nodes["GOWeaponGrp"].GameObject.SetActive(true);
                // The atlas path is built from the arm's AtlasName, e.g. "Atlas/Common/" followed
                // by that name. The sprite name is then set within that atlas.
                nodes["SPWeaponIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + arm.AtlasName);
                nodes["SPWeaponIcon"].Sprite.spriteName = arm.ArmIcon;
                // The z scale is 0. The x and y scale are SelectIconSize times WeaponSize.
                nodes["SPWeaponIcon"].transform.localScale = new Vector3(arm.SelectIconSize * WeaponSize, arm.SelectIconSize * WeaponSize, 0f);

                // The shadow repeats the icon's atlas, sprite and scale so that the two stay
                // aligned.
                nodes["SPWeaponShadow"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + arm.AtlasName);
                nodes["SPWeaponShadow"].Sprite.spriteName = arm.ArmIcon;
                nodes["SPWeaponShadow"].transform.localScale = new Vector3(arm.SelectIconSize * WeaponSize, arm.SelectIconSize * WeaponSize, 0f);
                // The effect tint is the outCir colour of the grade entry for the arm's grade.
                nodes["SPEffect"].Sprite.color = Global.Manager.UI.Data.GradeInfo[arm.Grade].outCir;
                // Assigned rather than appended, so weapon names carry no prefix.
                displayName = arm.Name;

                break;

            case App.Enum.REWARD_TYPE.RAID_POINT:
                nodes["GOCoinGrp"].GameObject.SetActive(true);
                nodes["SPCoinIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(App.Enum.ASSET.RAID_POINT);
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_222");
                break;

            case App.Enum.REWARD_TYPE.GOODNIGHT_TICKET:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = "icon_ticket_gn01";
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_234");
                break;
            case App.Enum.REWARD_TYPE.WEAPON_TRANS_TICKET:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = "icon_ticket_cw01";
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_236");
                break;
            case App.Enum.REWARD_TYPE.REBORN_TICKET:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = "icon_ticket_cb01";
                displayName += Global.Manager.UI.Util.UIText("UI_ETC_281");
                break;
            case App.Enum.REWARD_TYPE.FUEL:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(App.Enum.ASSET.FUEL);
                displayName += Global.Manager.UI.Util.UIText("Fuel");
                break;
            case App.Enum.REWARD_TYPE.PET_FOOD_COMMON:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(App.Enum.ASSET.PET_FOOD);
                displayName += Global.Manager.UI.Util.UIText("UI_Pet_Food");
                break;
            case App.Enum.REWARD_TYPE.PET_EGG_POTION:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(App.Enum.ASSET.PET_EGG_POTION);
                displayName += Global.Manager.UI.Util.UIText("Egg_Potion_Name");
                break;
            case App.Enum.REWARD_TYPE.MAGIC_STONE:
                nodes["GOMupGrp"].GameObject.SetActive(true);
                displayName += Global.Manager.UI.Util.UIText("MagicStone_Name");
                break;
            // Enables no group itself. The only group that can be visible here is GOHolyStoneGrp,
            // which was set before the switch.
            case App.Enum.REWARD_TYPE.HOLY_STONE:
                displayName += Global.Manager.UI.Util.UIText("HolyStone_Name_01");
                break;
            // These types pass the whole reward item and 0 to shared helpers, which supply both
            // the icon and the name.
            case App.Enum.REWARD_TYPE.MINE_TICKET:
            case App.Enum.REWARD_TYPE.MINE_REVIVAL:
            case App.Enum.REWARD_TYPE.DRAGON_FOOD:
            case App.Enum.REWARD_TYPE.TIME_STONE:
            case App.Enum.REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
                nodes["GOTicketGrp"].GameObject.SetActive(true);
                nodes["SPTicketIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetRewardIconName(this.rewardItem, 0);
                displayName += Global.Manager.UI.Util.GetRewardItemNameText(this.rewardItem, 0);
                break;
        }

        // The count is written as the reward's plain integer.
        nodes["LBRewardName"].Label.text = displayName;
        nodes["LBRewardCnt"].Label.text = this.rewardItem.count.ToString();
    }
}
