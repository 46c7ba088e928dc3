/*
 * Shows one reward on the battle result panel. The label always comes from GetRewardString, and
 * exactly one of four sprites is enabled, chosen by reward type. Diamonds, arms boxes and other
 * rewards take their sprite name from GetRewardIconName; arms take the ArmIcon of the Arms table
 * row keyed by the reward value.
 */
using System;
using UnityEngine;
using Random = System.Random;
using App.Net;
using App.Enum;
using Core.Utils;

public class DefenseBattleResultListItem : MonoBehaviour
{
    [SerializeField]
    private UISprite iconBox;
    [SerializeField]
    private UISprite iconDiamonds;
    [SerializeField]
    private UISprite iconItem;
    [SerializeField]
    private UISprite HolyIcon;
    [SerializeField]
    private UILabel label;

    public void SetData(RewardItem data)
    {
        label.text = Global.Manager.UI.Util.GetRewardString(data);
        // data.type is cast to REWARD_TYPE, and any type not matched below uses the generic item
        // icon.
        var type = (REWARD_TYPE)data.type;
        if (type == REWARD_TYPE.DIAMOND)
        {
            iconBox.gameObject.SetActive(false);
            iconDiamonds.gameObject.SetActive(true);
            iconItem.gameObject.SetActive(false);
            HolyIcon.gameObject.SetActive(false);
            iconDiamonds.spriteName = Global.Manager.UI.Util.GetRewardIconName(data);
        }
        else if(type == REWARD_TYPE.ARMS_BOX)
        {
            iconBox.gameObject.SetActive(true);
            iconDiamonds.gameObject.SetActive(false);
            iconItem.gameObject.SetActive(false);
            HolyIcon.gameObject.SetActive(false);
            iconBox.spriteName = Global.Manager.UI.Util.GetRewardIconName(data);
        }
        else if (type == REWARD_TYPE.ARMS)
        {
            iconBox.gameObject.SetActive(false);
            iconDiamonds.gameObject.SetActive(false);
            iconItem.gameObject.SetActive(false);
            HolyIcon.gameObject.SetActive(true);
            // For arms, value is used as the Arms table key.
            var armData = Singleton<Table.Manager>.Inst.Reader.Arms[data.value];
            HolyIcon.spriteName = armData.ArmIcon;
        }
        else
        {
            iconBox.gameObject.SetActive(false);
            iconDiamonds.gameObject.SetActive(false);
            iconItem.gameObject.SetActive(true);
            HolyIcon.gameObject.SetActive(false);
            iconItem.spriteName = Global.Manager.UI.Util.GetRewardIconName(data);
        }
    }
}
