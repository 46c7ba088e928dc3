/*
 * Shows one release reward as an icon and an "x" count, e.g. a count of 3 reads "x3".
 */
using UnityEngine;
using Table;
using App.Net;
using App;
using App.Enum;
using Core.Utils;

public class PetReleaseRewardItem : MonoBehaviour
{
    [SerializeField] private UISprite spriteIcon;
    [SerializeField] private UILabel labelCount;

    public void Init(RewardItem rewardItem)
    {
        // Only arms boxes, with the icon taken from the ArmsBoxDesc entry keyed by value, and
        // change drugs set the sprite; any other type keeps the sprite already on the item.
        switch ((REWARD_TYPE)rewardItem.type)
        {
            case REWARD_TYPE.ARMS_BOX: spriteIcon.spriteName = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[rewardItem.value].SmallIconSprite; break;
            case REWARD_TYPE.CHANGE_DRUG: spriteIcon.spriteName = "icon_change_drug"; break;
        }

        labelCount.text = "x" + rewardItem.count;
    }
}
