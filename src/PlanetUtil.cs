using System.Collections.Generic;
using System.Linq;
using Core.Utils;
using TBL.Data;

/// <summary>
/// Static helpers over the planet tables (Planet, PlanetStageData) and the player's planet state.
/// A planet opens once the capsule kingdom is cleared past its RequiredGachaWorldLevel.
/// </summary>
public static class PlanetUtil
{
    /// <summary>
    /// PlanetStageData keys hold the planet and the stage: planet 2, stage 15 is 20015.
    /// </summary>
    private const int STAGE_ID_PLANET_UNIT = 10000;

    /// <summary>
    /// ContentPrice row of the fuel purchase (as PlanetFuelBuyPanel reads it).
    /// </summary>
    private const int FUEL_CONTENT_PRICE = 8;

    /// <summary>
    /// The capsule kingdom stage the player has reached (account.capsuleKingdomStage).
    /// </summary>
    public static int CurrentCapsuleKingdomStage
    {
        get { return Global.Data.User.CapsuleKingdomStage; }
    }

    /// <summary>
    /// The lowest open condition among the planets that have one; 0 when no planet has one.
    /// </summary>
    public static int RequiredClearCapsuleKingdomStage
    {
        get
        {
            var levels = Singleton<Table.Manager>.Inst.Reader.Planet.Values
                .Select(planet => planet.RequiredGachaWorldLevel)
                .Where(level => level > 0);
            return levels.Any() ? levels.Min() : 0;
        }
    }

    /// <summary>
    /// Planets whose open condition is set and passed, with the rule of PlanetSelectionPanel: the
    /// stage must be strictly above the condition.
    /// </summary>
    public static IEnumerable<CPlanet> UnlockedPlanetTableDatas
    {
        get
        {
            int stage = CurrentCapsuleKingdomStage;
            return Singleton<Table.Manager>.Inst.Reader.Planet.Values
                .Where(planet => planet.RequiredGachaWorldLevel > 0 && stage > planet.RequiredGachaWorldLevel);
        }
    }

    /// <summary>
    /// Planet adventure is open once any planet is.
    /// </summary>
    public static bool IsContentsUnlocked()
    {
        return UnlockedPlanetTableDatas.Any();
    }

    public static CPlanet GetPlanetData(int planetIndex)
    {
        return Singleton<Table.Manager>.Inst.Reader.Planet[planetIndex];
    }

    public static int ToStageId(int planetIndex, int stageNo)
    {
        return planetIndex * STAGE_ID_PLANET_UNIT + stageNo;
    }

    /// <summary>
    /// The row of the stage, or, past the last row of the planet, the last row at or below it, so
    /// stages beyond the table repeat its last setting.
    /// </summary>
    public static CPlanetStageData GetStageData(int planetIndex, int stageNo)
    {
        var table = Singleton<Table.Manager>.Inst.Reader.PlanetStageData;
        int stageId = ToStageId(planetIndex, stageNo);
        if (table.ContainsKey(stageId))
        {
            return table[stageId];
        }

        int first = ToStageId(planetIndex, 0);
        int key = table.Keys.Where(k => first < k && k <= stageId).Max();
        return table[key];
    }

    /// <summary>
    /// Heroes barred from the planet (Planet.BanDealerID; 0 entries are empty slots).
    /// </summary>
    public static IEnumerable<int> GetBanDealerIDs(int planetIndex)
    {
        CPlanet planet = GetPlanetData(planetIndex);
        List<int> ids = new List<int>();
        for (int i = 0; i < planet.BanDealerIDLength; i++)
        {
            if (planet.BanDealerID(i) != 0)
            {
                ids.Add(planet.BanDealerID(i));
            }
        }
        return ids;
    }

    public static bool IsBanDealerID(int planetIndex, int dealerID)
    {
        return GetBanDealerIDs(planetIndex).Contains(dealerID);
    }

    /// <summary>
    /// Highest stage the warp may finish at once: the best stage reached on the planet, 0 for a
    /// planet not played yet.
    /// </summary>
    public static int GetMaxEnableLv(PlanetUIData uiData)
    {
        var planet = Global.Data.User.GetPlanetData(uiData.tableData.Index);
        return planet != null ? planet.maxLv : 0;
    }

    /// <summary>
    /// Fuel held over its cap, and the time to the next fuel (or the full-charge text), as the
    /// ticket panels show their tickets.
    /// </summary>
    public static void SetFuelToLabel(UILabel fuelLabel, UILabel chargeLabel)
    {
        App.Net.PlanetFuel fuel = Global.Data.User.PlanetFuel;
        fuelLabel.text = string.Format("{0}/{1}", fuel.Count, fuel.Max);

        long remain = fuel.Remain;
        if (remain > 0)
        {
            chargeLabel.text = Global.Manager.UI.Util.ConvertSecToTimeString(remain, 3);
        }
        else
        {
            chargeLabel.text = Global.Manager.UI.Util.UIText("UI_ETC_067");
        }
    }

    /// <summary>
    /// Diamonds for count more fuel purchases today: each costs Price + PriceInc * purchases so far,
    /// capped at PriceMax (as the mine ticket panels count).
    /// </summary>
    public static int CalculatePurchasingFuelCost(int count)
    {
        CContentPrice contentPrice = Singleton<Table.Manager>.Inst.Reader.ContentPrice[FUEL_CONTENT_PRICE];
        int buyCount = Global.Data.User.PlanetFuel.BuyCount;

        float price = 0f;
        for (int i = 0; i < count; ++i)
        {
            float curPrice = contentPrice.Price + (contentPrice.PriceInc * buyCount);
            if (curPrice > contentPrice.PriceMax)
            {
                curPrice = contentPrice.PriceMax;
            }
            price += curPrice;
            ++buyCount;
        }
        return (int)price;
    }
}
