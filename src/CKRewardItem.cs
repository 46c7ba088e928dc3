/*
 * Fills one reward slot from a reward type, a count and a table index. The constructor indexes
 * every child under the parent by name once. Init stores the reward, turns all icon nodes off,
 * enables the node that matches the type along with its sprite, and writes the name label,
 * optionally followed by the count. SetMultiply is a separate step that must come after Init,
 * because Init hides the bonus label. Nodes are reached by dictionary key, so a child missing from
 * the prefab makes the lookup throw.
 */
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using Core.Utils;
using Table;
using static Global;
using DG.Tweening;
using TBL.Data;
using System;
using App.Enum;
using App.Net;

public class CKRewardItem
{
    /// <summary>
    /// Child nodes of parent keyed by name. Built once in the constructor and reused for every
    /// Init.
    /// </summary>
    private Dictionary<string, UnityNode> nodes = null;
    private GameObject parent = null;
    private int rewardType = 0;
    private int rewardIdx = 0;
    private int rewardCount = 0;
    /// <summary>
    /// Multiplier on a weapon's own icon size, and it only takes effect on the next Init. For
    /// example, SelectIconSize 0.8 with WeaponSize 1.5 gives a scale of 1.2 on x and y.
    /// </summary>
    public float WeaponSize = 1f;
    public bool showCount;


    public CKRewardItem(GameObject parent, bool showCount = true)
    {
        this.parent = parent;
        this.showCount = showCount;
        this.nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
    }

    public void Init(int rewardType, int rewardCount, int rewardIdx)
    {
        this.rewardType = rewardType;
        this.rewardIdx = rewardIdx;
        this.rewardCount = rewardCount;
        SetData();
        // Hidden after SetData, so a bonus from an earlier SetMultiply does not carry over to a
        // new reward.
        this.nodes["LBBonus"].GameObject.SetActive(false);
    }

    public void SetActive(bool isActive)
    {
        this.parent.SetActive(isActive);
    }

    private void SetData()
    {
        // Runs before the try block, so a missing icon node throws out of SetData instead of being
        // caught.
        this.DisableIcon();
        try
        {
            //릴레이 패키지 보상이 변경되면서 종류가 많아짐에 따라 Switch에 Type별 UI셋팅 방식을 적용합니다.
            string itemName = "[-]";
            // Wraps the reward so the shared UI helpers can resolve its icon name and display
            // text.
            RewardItem rewardItem = new RewardItem
            {
                type = rewardType,
                count = rewardCount,
                value = rewardIdx
            };

            //리뉴얼 버전 홀리스톤(신성석)
            this.nodes["SPHolyStone"].GameObject.SetActive(rewardType == 25);

            // Each case enables one icon node and builds itemName, which starts as "[-]". Most
            // cases append to it, while the arms and weapon case replaces it with the weapon name.
            // Types not listed get no icon and keep the bare prefix.
            switch ((REWARD_TYPE)this.rewardType)
            {
                case REWARD_TYPE.STONE:
                    {
                        this.nodes["SPWup"].GameObject.SetActive(true);
                        itemName += Global.Manager.UI.Util.GetRewardItemNameText(rewardItem, 0);
                        break;
                    }
                case REWARD_TYPE.DIAMOND:
                    {
                        this.nodes["SPDia"].GameObject.SetActive(true);
                        itemName += Global.Manager.UI.Util.GetRewardItemNameText(rewardItem, 0);
                        break;
                    }

                case REWARD_TYPE.PVP_COIN:
                case REWARD_TYPE.RAID_POINT:
                    {
                        this.nodes["SPCoin"].GameObject.SetActive(true);
                        this.nodes["SPCoin"].Sprite.spriteName = Global.Manager.UI.Util.GetRewardIconName(rewardItem, 0);
                        itemName += Global.Manager.UI.Util.GetRewardItemNameText(rewardItem, 0);
                        break;
                    }
                case REWARD_TYPE.ARMS_BOX:
                    // The box icon and name come straight from the box description row at
                    // rewardIdx.
                    CArmsBoxDesc armsBoxDesc = Table.Manager.Inst.GenData.ArmsBoxDesc[rewardIdx];
                    this.nodes["SPBox"].GameObject.SetActive(true);
                    this.nodes["SPBox"].Sprite.spriteName = armsBoxDesc.IconSprite;
                    itemName += armsBoxDesc.Name;
                    break;
                case REWARD_TYPE.ARMS:
                case REWARD_TYPE.WEAPON:
                    CArms arms = Table.Manager.Inst.Reader.Arms[rewardIdx];
                    this.nodes["GOWeaponGrp"].GameObject.SetActive(true);
                    // The main icon and its shadow use the same atlas and sprite, and the effect
                    // ring is tinted with the outer colour of the weapon's grade.
                    this.nodes["SPWeapon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + arms.AtlasName);
                    this.nodes["SPWeapon"].Sprite.spriteName = arms.ArmIcon;
                    this.nodes["SPWeapon"].transform.localScale = new Vector3(arms.SelectIconSize * WeaponSize, arms.SelectIconSize * WeaponSize, 0);
                    this.nodes["SPWeaponShadow"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + arms.AtlasName);
                    this.nodes["SPWeaponShadow"].Sprite.spriteName = arms.ArmIcon;
                    this.nodes["SPWeaponShadow"].transform.localScale = new Vector3(arms.SelectIconSize * WeaponSize, arms.SelectIconSize * WeaponSize, 0);
                    this.nodes["SPEffect"].Sprite.color = Global.Manager.UI.Data.GradeInfo[arms.Grade].outCir;
                    itemName = arms.Name;
                    break;
                case REWARD_TYPE.WEAPON_TRANS_TICKET:
                    {
                        this.nodes["SPTicket"].GameObject.SetActive(true);
                        this.nodes["SPTicket"].Sprite.spriteName = Global.Manager.UI.Util.GetRewardIconName(rewardItem, 0);
                        itemName += Global.Manager.UI.Util.GetRewardItemNameText(rewardItem, 0);
                        break;
                    }
                case REWARD_TYPE.MAGIC_STONE:
                    {
                        this.nodes["SPMup"].GameObject.SetActive(true);
                        itemName += Global.Manager.UI.Util.UIText("MagicStone_Name");
                        break;
                    }
                case REWARD_TYPE.HOLY_STONE:
                    {
                        itemName += Global.Manager.UI.Util.UIText("HolyStone_Name_01");
                        break;
                    }
                case REWARD_TYPE.DUNGEON_TICKET:
                case REWARD_TYPE.GOODNIGHT_TICKET:
                case REWARD_TYPE.PVP_TICKET:
                case REWARD_TYPE.REBORN_TICKET:
                case REWARD_TYPE.FUEL:
                case REWARD_TYPE.MINE_TICKET:
                case REWARD_TYPE.MINE_REVIVAL:
                case REWARD_TYPE.DRAGON_FOOD:
                case REWARD_TYPE.PET_FOOD_COMMON:
                case REWARD_TYPE.PET_EGG_POTION:
                case REWARD_TYPE.TIME_STONE:
                case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
                    {
                        this.nodes["SPTicket"].GameObject.SetActive(true);
                        this.nodes["SPTicket"].Sprite.spriteName = Global.Manager.UI.Util.GetRewardIconName(rewardItem, 0);
                        itemName += Global.Manager.UI.Util.GetRewardItemNameText(rewardItem, 0);
                        break;
                    }
            }

            // With showCount on, the label reads the name, then " x", then the count; for example,
            // a count of 3 ends in " x3".
            if (showCount)
            {
                this.nodes["LBText"].Label.text = itemName + " x" + rewardCount;
            }
            else
            {
                this.nodes["LBText"].Label.text = itemName;
            }
        }
        catch (Exception)
        {
            
        }
    }

    /// <summary>
    /// Shows the bonus label as "x" plus multiply, so 2 gives "x2".
    /// </summary>
    public void SetMultiply(int multiply)
    {
        this.nodes["LBBonus"].GameObject.SetActive(true);
        this.nodes["LBBonus"].Label.text = "x" + multiply.ToString();
    }

    private void DisableIcon()
    {
        // Resets every icon node that SetData may enable. The holy-stone node is left out because
        // SetData sets it directly from the type on each call.
        this.nodes["SPDia"].GameObject.SetActive(false);
        this.nodes["SPCoin"].GameObject.SetActive(false);
        this.nodes["GOWeaponGrp"].GameObject.SetActive(false);
        this.nodes["SPWup"].GameObject.SetActive(false);
        this.nodes["SPTicket"].GameObject.SetActive(false);
        this.nodes["SPBox"].GameObject.SetActive(false);
        this.nodes["SPCostume"].GameObject.SetActive(false);
        this.nodes["SPMup"].GameObject.SetActive(false);
    }
}
