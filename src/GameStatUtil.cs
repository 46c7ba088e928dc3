/*
 * Computes the start-stage range and its food cost from CONST defaults. When the user owns
 * character 1017, its stat bonuses adjust each value; without that character, each method returns
 * the plain default.
 */
using System;
using App.Game;
using Google.FlatBuffers;
using TBL.Data;

public static class GameStatUtil
{
    public static int StartStageMin()
    {
        int itemId = 1017;
        if (Global.Data.User.IsHaveCharacter(itemId))
        {
            var data = Global.Data.User.GetGameStats();
            var bonus = data.chars[itemId].stats;
            // Example: a default of 10 plus a START_STAGE_MIN bonus of 5 gives 15. The outer cast
            // truncates any fraction in the sum.
            return (int)(Table.Manager.Inst.Reader.CONST["StartStageMin_Default"].Value
                + bonus[App.Enum.STATS.START_STAGE_MIN]);
        }
        else
        {
            return (int)Table.Manager.Inst.Reader.CONST["StartStageMin_Default"].Value;
        }
    }

    public static int StartStageMax()
    {
        int itemId = 1017;
        if (Global.Data.User.IsHaveCharacter(itemId))
        {
            var data = Global.Data.User.GetGameStats();
            var bonus = data.chars[itemId].stats;
            return (int)(Table.Manager.Inst.Reader.CONST["StartStageMax_Default"].Value
                + bonus[App.Enum.STATS.START_STAGE_MAX]);
        }
        else
        {
            return (int)Table.Manager.Inst.Reader.CONST["StartStageMax_Default"].Value;
        }

    }

    public static int CalculateStartStageFoodCost()
    {
        int itemId = 1017;
        if (Global.Data.User.IsHaveCharacter(itemId))
        {
            var data = Global.Data.User.GetGameStats();
            var bonus = data.chars[itemId].stats;

            // The bonus is cast to int before the subtraction, so fractional reductions are
            // dropped. For example, a default of 100 with a reduction of 30.7 gives 70.
            int startStageFoodCost = (int)(Table.Manager.Inst.Reader.CONST["StartStageFood_Default"].Value
            - (int)bonus[App.Enum.STATS.FOOD_COST_REDUCTION]);

            // Clamped from below at StartStageFood_Min. The path without the character returns the
            // default without this clamp.
            if (startStageFoodCost < (int)Table.Manager.Inst.Reader.CONST["StartStageFood_Min"].Value)
            {
                startStageFoodCost = (int)Table.Manager.Inst.Reader.CONST["StartStageFood_Min"].Value;
            }

            return startStageFoodCost;
        }
        else
        {
            return (int)Table.Manager.Inst.Reader.CONST["StartStageFood_Default"].Value;
        }
    }
}
