/*
 * Shows a read-only panel for one event. It holds an icon chosen from the event's image number, up
 * to six reward slots, and a bonus line made from a UI text plus the event's value. Init caches
 * the child nodes and wires both close buttons once, then takes the EventItem from the first data
 * argument. It then runs SetDate, which calls SetIcon and SetRewardList and fills the bonus label.
 * SetRewardList hands each slot to SetRewardItem, which picks the atlas, sprite and label for each
 * reward type.
 */
using App.Enum;
using App.Net;
using App.UI;
using System.Collections.Generic;
using UnityEngine;

public class EventRewardInfoPanel : TSBasePanel
{
    /// <summary>
    /// Child nodes keyed by name, looked up once and kept across reuses of the panel; null means
    /// Init has not run yet.
    /// </summary>
    private Dictionary<string, UnityNode> nodes;
    /// <summary>
    /// The event being shown; it survives between Init calls, so an Init with no data shows the
    /// previous event again.
    /// </summary>
    private EventItem eventItem;

    public EventRewardInfoPanel()
    {

    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Node lookup and click wiring happen only on the first Init, so opening the panel again
        // does not attach the close handler twice.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            SetClickEvent();
        }

        // Only the first data argument is read; it must be an EventItem or the cast throws.
        if (data.Length > 0)
        {
            eventItem = (EventItem)data[0];
        }

        // With no event from this call or an earlier one there is nothing to display, so the panel
        // closes itself before any node is written.
        if (eventItem == null)
        {
            EndPanel();
            return;
        }
        SetDate();

    }

    private void SetDate()
    {
        SetIcon();
        SetRewardList();
        // The bonus text is the localized prefix followed directly by the value with no separator,
        // so a value of 20 is appended as "20".
        nodes["LBPartyBonusInfo"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_24") + eventItem.value;
    }

    private void SetIcon()
    {
        string iconSpriteName = "Icon_Event_01";
        // Image numbers 1 to 6 get their own sprite by appending the digit, so image 4 gives
        // Icon_Event_04. Zero, negatives and anything above 6 fall back to the first icon, and the
        // range keeps the single zero padding correct.
        if (0 < eventItem.image && eventItem.image <= 6)
        {
            iconSpriteName = "Icon_Event_0" + eventItem.image;
        }
        nodes["SPBoxIcon"].Sprite.spriteName = iconSpriteName;
    }

    private void SetRewardList()
    {
        // The panel has exactly six fixed slots, children of GOInBoxInfo named 1 to 6, and rewards
        // beyond the sixth are not shown. With 4 rewards, slots 5 and 6 receive null and are
        // emptied.
        for(int i = 0; i < 6; i++)
        {
            string itemName = (i + 1).ToString();
            // Find returns null when a slot child is missing, and reading gameObject from it then
            // throws, so the panel's layout must contain all six slots.
            GameObject rewardItem = nodes["GOInBoxInfo"].GameObject.transform.Find(itemName).gameObject;
            if (eventItem.rewards.Count <= i)
            {
                SetRewardItem(rewardItem, null);
            }
            else
            {
                SetRewardItem(rewardItem, eventItem.rewards[i]);
            }
        }
    }

    private void SetRewardItem(GameObject go, RewardItem reward)
    {
        string name = string.Empty;
        // Each slot must have Icon, Label and BoxIcon children; they are looked up on every call
        // rather than cached.
        UISprite icon = go.transform.Find("Icon").GetComponent<UISprite>();
        UILabel label = go.transform.Find("Label").GetComponent<UILabel>();
        UISprite boxIcon = go.transform.Find("BoxIcon").GetComponent<UISprite>();

        // An empty slot hides its three parts, not the slot object itself, which stays active.
        if (reward == null)
        {
            icon.gameObject.SetActive(false);
            label.gameObject.SetActive(false);
            boxIcon.gameObject.SetActive(false);
            return;
        }

        // Visibility is reset before the switch because slots are reused between rewards and
        // between openings; the box case below then swaps icon for boxIcon.
        icon.gameObject.SetActive(true);
        label.gameObject.SetActive(true);
        boxIcon.gameObject.SetActive(false);

        // Most cases load the common icon atlas and pick a sprite for the matching asset type.
        // They then build the label as localized name, a space and the count, so a count of 50
        // ends in " 50". A type with no case keeps whatever atlas and sprite the icon had before
        // and gets an empty label.
        switch ((REWARD_TYPE)reward.type)
        {
            case REWARD_TYPE.STONE:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.STONE);
                name = Global.Manager.UI.Util.UIText("UI_ETC_056") + " " + reward.count;
                break;
            case REWARD_TYPE.ARMS:
            case REWARD_TYPE.WEAPON:
                // Arms and weapon rewards share one branch. Here reward.value is the key into the
                // Arms table, and the icon shows the item's grade rather than the item itself. The
                // count is appended straight after the name.
                var weaponData = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[reward.value];
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = WeaponUtil.GetGradeIconName(weaponData.Grade);
                name = weaponData.Name + reward.count;
                break;
            case REWARD_TYPE.DIAMOND:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.DIAMOND);
                name = Global.Manager.UI.Util.UIText("UI_ETC_057") + " " + reward.count;
                break;
            case REWARD_TYPE.GOLD:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.GOLD);
                name = Global.Manager.UI.Util.UIText("UI_ETC_043") + " " + reward.count;
                break;
            case REWARD_TYPE.DUNGEON_TICKET:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.DUNGEON_KEY);
                name = Global.Manager.UI.Util.UIText("UI_ETC_078") + " " + reward.count;
                break;
            case REWARD_TYPE.PVP_TICKET:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                // PVP tickets use a fixed sprite name instead of the asset-type lookup.
                icon.spriteName = "icon_pvp01";
                name = Global.Manager.UI.Util.UIText("UI_ETC_182") + " " + reward.count;
                break;
            case REWARD_TYPE.PVP_COIN:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.PVP_COIN);
                name = Global.Manager.UI.Util.UIText("UI_ETC_181") + " " + reward.count;
                break;
            case REWARD_TYPE.RAID_POINT:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.RAID_POINT);
                name = Global.Manager.UI.Util.UIText("UI_ETC_222") + " " + reward.count;
                break;
            case REWARD_TYPE.GOODNIGHT_TICKET:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.GOODNIGHT_TICKET);
                name = Global.Manager.UI.Util.UIText("UI_ETC_234") + " " + reward.count;
                break;
            case REWARD_TYPE.WEAPON_TRANS_TICKET:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.WEAPON_TRANS_TICKET);
                name = Global.Manager.UI.Util.UIText("UI_ETC_236") + " " + reward.count;
                break;
            case REWARD_TYPE.REBORN_TICKET:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.REBORN_TICKET);
                name = Global.Manager.UI.Util.UIText("UI_ETC_281") + " " + reward.count;
                break;
            case REWARD_TYPE.FUEL:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.FUEL);
                name = Global.Manager.UI.Util.UIText("UI_Fuel") + " " + reward.count;
                break;
            case REWARD_TYPE.PET_EGG_POTION:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.PET_EGG_POTION);
                name = Global.Manager.UI.Util.UIText("Egg_Potion_Name") + " " + reward.count;
                break;
            case REWARD_TYPE.ARMS_BOX:
                // Box rewards show boxIcon instead of icon. The atlas is left unchanged and the
                // sprite name is written to boxIcon.
                icon.gameObject.SetActive(false);
                boxIcon.gameObject.SetActive(true);

                // reward.value keys into the arms box description table, which supplies both the
                // small icon sprite and the display name.
                var weaponBoxData = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[reward.value];
                boxIcon.spriteName = weaponBoxData.SmallIconSprite;
                name = weaponBoxData.Name + " " + reward.count;
                break;
            case REWARD_TYPE.PET_FOOD_COMMON:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.PET_FOOD);
                name = Global.Manager.UI.Util.UIText("Pet_Food") + " " + reward.count;
                break;
            case REWARD_TYPE.CHANGE_DRUG:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.CHANGE_DRUG);
                name = Global.Manager.UI.Util.UIText("UI_Change_Drug_Name") + " " + reward.count;
                break;
            case REWARD_TYPE.MAGIC_STONE:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.MAGIC_STONE);
                name = Global.Manager.UI.Util.UIText("MagicStone_Name") + " " + reward.count;
                break;
            case REWARD_TYPE.HOLY_STONE:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.HOLY_STONE);
                name = Global.Manager.UI.Util.UIText("HolyStone_Name_01") + " " + reward.count;
                break;
            case REWARD_TYPE.MINE_TICKET:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.MINE_TICKET);
                name = Global.Manager.UI.Util.UIText("UI_DefMod_050") + " " + reward.count;
                break;
            case REWARD_TYPE.MINE_REVIVAL:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.MINE_REVIVAL);
                name = Global.Manager.UI.Util.UIText("UI_DefMod_051") + " " + reward.count;
                break;
            case REWARD_TYPE.DRAGON_FOOD:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.DRAGON_FOOD);
                name = Global.Manager.UI.Util.UIText("UI_DefMod_052") + " " + reward.count;
                break;
            case REWARD_TYPE.TIME_STONE:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.TIME_STONE);
                name = Global.Manager.UI.Util.UIText("UI_DefMod_053") + " " + reward.count;
                break;
            case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.WEAPON_TRANS_CHANCE_TICKET);
                // This name comes from the reward-name helper, called with the reward itself and
                // 0, instead of from a fixed text key.
                name = Global.Manager.UI.Util.GetRewardItemNameText(reward, 0)  + " " + reward.count;
                break;
            case REWARD_TYPE.COSTUME:
                icon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
                icon.spriteName = "icon_go_costume01";
                // Costume rewards show only the costume's table name, keyed by reward.value; no
                // count is added and the sprite is fixed.
                name = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[reward.value].Name;
                break;
        }
        // Written once after the switch, so each branch only has to set name.
        label.text = name;

    }

    /// <summary>
    /// Both the close button and the bottom button group close the panel; clearing onClick first
    /// drops any handlers already on the buttons before this one is added.
    /// </summary>
    private void SetClickEvent()
    {
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GOBottomBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOBottomBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
    }

    /// <summary>
    /// Shared handler for both buttons; EndPanel is the same exit Init uses when no event is given.
    /// </summary>
    private void OnClickCloseBtn()
    {
        EndPanel();
    }
}
