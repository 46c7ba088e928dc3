/*
 * Shows one reward entry. Init stores the reward's type, count, table index and large amount, then
 * calls SetData. SetData chooses which icon group to show, fills its sprite and the name label,
 * and writes the amount label. Every call first hides all three icon groups, so a reused item
 * shows only the icon for its current reward. Most rewards use the single iconAsset sprite with a
 * fixed or looked-up sprite name and a localized label. Arms boxes and weapons read their sprite
 * and name from data tables keyed by rewardIdx.
 */
using App.Enum;
using Core;
using Core.BigInt;
using static Global;
using TBL.Data;
using UnityEngine;

public class ReturnUserRewardItem : MonoBehaviour
{
	[SerializeField]
	private GameObject weaponGroup;

	[SerializeField]
	private UISprite iconAsset;

	[SerializeField]
	private UISprite iconShopItem;

	[SerializeField]
	private UISprite iconWeapon;

	[SerializeField]
	private UISprite iconWeaponShadow;

	[SerializeField]
	private UISprite weaponEffectSprite;

	[SerializeField]
	private UILabel labelAmount;

	[SerializeField]
	private UILabel labelName;

	/// <summary>
	/// Kept as an int. SetData casts it to REWARD_TYPE for the switch and also compares it with
	/// 10000 to pick the amount format.
	/// </summary>
	private int rewardType;

	private int rewardIdx;

	private int rewardCount;

	/// <summary>
	/// Read only when rewardType is 10000. It defaults to 0, so callers for other types can leave
	/// it out.
	/// </summary>
	private ulong rewardKarma;

	/// <summary>
	/// Multiplies each arm's SelectIconSize. At 1 the table value is used unchanged.
	/// </summary>
	private float initWeaponSpriteSize = 1f;

	/// <summary>
	/// Overwrites all four fields before SetData runs, so calling Init again on the same item
	/// redraws it in full.
	/// </summary>
	public void Init(int rewardType, int rewardCount, int rewardIdx, ulong rewardKarma = 0uL)
	{
		this.rewardType = rewardType;
		this.rewardIdx = rewardIdx;
		this.rewardCount = rewardCount;
		this.rewardKarma = rewardKarma;
		SetData();
	}

	/// <summary>
	/// Hides the asset icon, the shop item icon and the weapon group first, and only the branch
	/// that matches rewardType turns one back on. A type with no case leaves every icon hidden and
	/// the name empty, but the amount label is still written.
	/// </summary>
	private void SetData()
	{
		((Component)iconAsset).gameObject.SetActive(false);
		((Component)iconShopItem).gameObject.SetActive(false);
		weaponGroup.SetActive(false);
		try
		{
			// Starts empty, so the += used in most branches and the = used in others give the same
			// result.
			string text = string.Empty;
			switch ((REWARD_TYPE)rewardType)
			{
			case REWARD_TYPE.RETURN_USER_KARMA:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_spirit_01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_015");
				break;
			case REWARD_TYPE.STONE:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_wup_01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_056");
				break;
			case REWARD_TYPE.DIAMOND:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_dia_01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_057");
				break;
			case REWARD_TYPE.PVP_TICKET:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_pvp01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_182");
				break;
			case REWARD_TYPE.PVP_COIN:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.PVP_COIN);
				text += Global.Manager.UI.Util.UIText("UI_ETC_181");
				break;
			case REWARD_TYPE.DUNGEON_TICKET:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_key01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_078");
				break;
			case REWARD_TYPE.DUNGEON_GOLD_KEY:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.DUNGEON_GOLD_KEY);
				text += Global.Manager.UI.Util.UIText("UI_GOLDDUNGEON_KEY");
				break;
			case REWARD_TYPE.ARMS_BOX:
			{
				// Here rewardIdx is a key into the arms box table, not a count. The box entry
				// supplies both the small icon sprite and the display name.
				CArmsBoxDesc cArmsBoxDesc = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[rewardIdx];
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = cArmsBoxDesc.SmallIconSprite;
				text += cArmsBoxDesc.Name;
				break;
			}
			// Both types share the weapon layout and read the same arms table.
			case REWARD_TYPE.ARMS:
			case REWARD_TYPE.WEAPON:
			{
				CArms cArms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[rewardIdx];
				weaponGroup.SetActive(true);
				// The icon and its shadow get the same atlas, sprite name and scale, so the shadow
				// matches the icon. The scale is SelectIconSize times initWeaponSpriteSize on x
				// and y, with z set to 0. For example, a SelectIconSize of 0.8 gives (0.8, 0.8,
				// 0).
				iconWeapon.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + cArms.AtlasName);
				iconWeaponShadow.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + cArms.AtlasName);
				iconWeapon.spriteName = cArms.ArmIcon;
				iconWeaponShadow.spriteName = cArms.ArmIcon;
				((Component)iconWeapon).transform.localScale = new Vector3(cArms.SelectIconSize * initWeaponSpriteSize, cArms.SelectIconSize * initWeaponSpriteSize, 0f);
				((Component)iconWeaponShadow).transform.localScale = new Vector3(cArms.SelectIconSize * initWeaponSpriteSize, cArms.SelectIconSize * initWeaponSpriteSize, 0f);
				// Tints the effect sprite with the outCir color of the arm's grade entry in the
				// grade table.
				weaponEffectSprite.color = Global.Manager.UI.Data.GradeInfo[cArms.Grade].outCir;
				text = cArms.Name;
				break;
			}
			case REWARD_TYPE.RAID_POINT:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.RAID_POINT);
				text += Global.Manager.UI.Util.UIText("UI_ETC_222");
				break;
			case REWARD_TYPE.GOODNIGHT_TICKET:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_ticket_gn01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_234");
				break;
			case REWARD_TYPE.WEAPON_TRANS_TICKET:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_ticket_cw01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_236");
				break;
			case REWARD_TYPE.REBORN_TICKET:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_ticket_cb01";
				text += Global.Manager.UI.Util.UIText("UI_ETC_281");
				break;
			case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_goods_19";
				text += Global.Manager.UI.Util.UIText("UI_Event_43");
				break;
			case REWARD_TYPE.FUEL:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_fuel";
				text = Global.Manager.UI.Util.UIText("UI_Fuel");
				break;
			case REWARD_TYPE.PET_FOOD_COMMON:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_pet_foods_01";
				text = Global.Manager.UI.Util.UIText("UI_Pet_Food");
				break;
			case REWARD_TYPE.PET_EGG_POTION:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = "icon_upgrade_drug";
				text = Global.Manager.UI.Util.UIText("UI_Egg_Potion_Name");
				break;
			case REWARD_TYPE.MAGIC_STONE:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.MAGIC_STONE);
				text += Global.Manager.UI.Util.UIText("MagicStone_Name");
				break;
			case REWARD_TYPE.HOLY_STONE:
				((Component)iconAsset).gameObject.SetActive(true);
				iconAsset.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.HOLY_STONE);
				text += Global.Manager.UI.Util.UIText("HolyStone_Name_01");
				break;
			}
			// A rewardType of 10000 shows rewardKarma, wrapped in a BigInteger and formatted by
			// ToDisplay. Every other type shows rewardCount with an X prefix, so a count of 5
			// becomes "X5".
			if (rewardType == 10000)
			{
				BigInteger bigInteger = new BigInteger(rewardKarma);
				labelAmount.text = bigInteger.ToDisplay(false);
			}
			else
			{
				labelAmount.text = "X" + rewardCount;
			}
			// Takes the name from whichever branch ran. It stays empty when no case matched.
			labelName.text = text;
		}
		catch (global::System.Exception)
		{
		}
	}
}
