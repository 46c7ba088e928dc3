/// <summary>
/// 설명 : 행성 귀환시 패널
/// 
/// </summary>


using UnityEngine;

using App.Enum;
using App.Net;
using Core;
using Core.BigInt;

public class ReturnedPlanetPanel : TSBasePanel
{
    [SerializeField] UILabel labelReward1;
    [SerializeField] UILabel labelReward2;
    [SerializeField] UISprite iconReward1;
    [SerializeField] UISprite iconReward2;

    /// <summary>
    /// data[0] must be a REWARD_TYPE array and data[1] a BigInteger array, each with at least two
    /// entries; entry 0 fills the first label and icon, entry 1 the second.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        SetInfo((REWARD_TYPE[])data[0], (BigInteger[])data[1]);
    }

    public override void EndPanel()
    {
        // The event popup check runs before the base panel ends.
        EventUtil.ShowEventPopupConditionally();

        base.EndPanel();
    }

    private void SetInfo(REWARD_TYPE[] types, BigInteger[] values)
    {
        // Both amounts are shown with a leading plus sign.
        labelReward1.text = "+" + values[0].ToDisplay(false);
        labelReward2.text = "+" + values[1].ToDisplay(false);

        SetPetFoodIcon(types[0], iconReward1);
        SetPetFoodIcon(types[1], iconReward2);
    }

    private void SetPetFoodIcon(REWARD_TYPE type, UISprite sprite)
    {
        // Only the four pet food types set a sprite; any other type leaves the sprite name as it
        // was.
        switch (type)
        {
            case REWARD_TYPE.PET_FOOD_COMMON:
                sprite.spriteName = "icon_pet_food_01";
                break;
            case REWARD_TYPE.PET_FOOD_1:
                sprite.spriteName = "icon_pet_food_02";
                break;
            case REWARD_TYPE.PET_FOOD_2:
                sprite.spriteName = "icon_pet_food_03";
                break;
            case REWARD_TYPE.PET_FOOD_3:
                sprite.spriteName = "icon_pet_food_04";
                break;
        }
    }

    /// <summary>
    /// 창 닫기.
    /// </summary>
    public void ClosePanel(GameObject go)
    {
        // Ignores the clicked object and just ends the panel, which also runs the event popup
        // check.
        EndPanel();
    }
}
