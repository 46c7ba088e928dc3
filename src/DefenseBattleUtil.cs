/*
 * Provides static table helpers for the mine defense mode. It covers cumulative character level-up
 * gold, per-wave gold totals, random level selection within a group, the starting wave from the
 * best record, weekday bonus characters, and monster and hero modifiers by remaining life. The
 * cumulative cost table must be built by InitLevelUpCostReferences before the two-argument gold
 * lookup is used.
 */
using System;
using System.Linq;
using UnityEngine;

using System.Collections.Generic;
using Core.Utils;
using Core.BigInt;
using App.Enum;
using App.Net;

using Table;

public static class DefenseBattleUtil
{
    /// <summary>
    /// Maps each enhance row's Idx to the running total of EnhanceGold up to and including that
    /// row.
    /// </summary>
    public static Dictionary<int, BigInteger> levelUpCostReferences = null;
    public static void InitLevelUpCostReferences()
    {
        // The table is built once; later calls return immediately.
        if (levelUpCostReferences != null)
            return;

        levelUpCostReferences = new Dictionary<int, BigInteger>();

        int maxLevel = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_MaxLevel"].Value;
        BigInteger sum = BigInteger.Zero;
        for (int i = 0; i < maxLevel; i++)
        {
            var cost = Singleton<Table.Manager>.Inst.Reader.MineCharEnhance[i + 1];
            // For example, EnhanceGold values of 10, 20 and 30 for rows 1 to 3 store 1 → 10, 2 →
            // 30 and 3 → 60.
            sum += new BigInteger(cost.EnhanceGold);

            if(!levelUpCostReferences.ContainsKey(i+1))
                levelUpCostReferences.Add(cost.Idx, sum);
        }
    }

    public static BigInteger GetNeedGoldCharLvUp(int level)
    {
        // Returns the single-step cost stored for this level; a level with no row uses the max
        // level's row.
        if (Singleton<Table.Manager>.Inst.Reader.MineCharEnhance.ContainsKey(level))
        {
            BigInteger gold = new BigInteger(Singleton<Table.Manager>.Inst.Reader.MineCharEnhance[level].EnhanceGold);
            return gold;
        }

        level = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_MaxLevel"].Value;
        BigInteger gold2 = new BigInteger(Singleton<Table.Manager>.Inst.Reader.MineCharEnhance[level].EnhanceGold);
        return gold2;
    }

    public static BigInteger GetNeedGoldCharLvUp(int level, int del)
    {
        int next = level + del;

        // The target level is capped at Mine_MaxLevel.
        if (next > (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_MaxLevel"].Value)
            next = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_MaxLevel"].Value;

        // No total is stored under key 0, so levels at or below 1 take the full total up to next -
        // 1. With the example costs, level 2 plus 1 gives 30 - 10 = 20, and level 1 plus 2 gives
        // 30.
        if (level <= 1)
            return levelUpCostReferences[next - 1];
        else
            return levelUpCostReferences[next - 1] - levelUpCostReferences[level - 1];
    }


    public static BigInteger GetTotalWaveGolds(int wave_idx)
    {
        BigInteger total = new BigInteger();
        foreach (var info in Singleton<Table.Manager>.Inst.Reader.Mine)
        {
            var tbl = info.Value;
            // Every Mine row whose Idx is at most wave_idx contributes its gold. For example, wave
            // 3 sums rows 1 to 3.
            if (wave_idx >= tbl.Idx)
            {
                BigInteger gold = new BigInteger(tbl.GetGold);
                total += gold;
            }
        }
        return total;
    }

    public static int GetRandomLevelId(int groupId)
    {
        List<int> level_ids = new List<int>();
        foreach (var info in Singleton<Table.Manager>.Inst.Reader.MineLevelInfo)
        {
            var tbl = info.Value;
            if (groupId == tbl.LevelGroupID)
                level_ids.Add(tbl.LevelID);
        }

        // A group with no levels returns 0.
        if (level_ids.Count <= 0)
            return 0;

        // UnityEngine.Random.Range with ints excludes the upper bound, so each collected level is
        // equally likely.
        return level_ids[UnityEngine.Random.Range(0, level_ids.Count)];
    }

    public static TBL.Data.CMineLevelInfo GetMineLevelInfo(int level_id)
    {
        // When no row has this LevelID, a newly constructed default info object is returned
        // instead of null.
        TBL.Data.CMineLevelInfo infoItem = new TBL.Data.CMineLevelInfo();
        foreach (var info in Singleton<Table.Manager>.Inst.Reader.MineLevelInfo)
        {
            var tbl = info.Value;
            if (level_id == tbl.LevelID)
            {
                infoItem = tbl;
                break;
            }
        }
        return infoItem;
    }

    public static int GetStartWaveIdx()
    {
        // The first-level-start flag forces wave 1.
        if (Global.Data.User.isDefenseBattleFirstLevelStart)
            return 1;

        int max_wave_idx = 0;
        if (Global.Data.User.Mine != null)
            max_wave_idx = Global.Data.User.Mine.bestWaveRecord;

        if (max_wave_idx > 0)
        {
            int wave_idx1 = max_wave_idx - (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_StartWaveAdjust"].Value;
            int wave_idx2 = (int)(max_wave_idx * Singleton<Table.Manager>.Inst.Reader.CONST["Mine_StartWavePer"].Value);
            // The start is the smaller of the best record minus Mine_StartWaveAdjust and the best
            // record times Mine_StartWavePer, truncated. For example, best 50, adjust 5 and 0.8
            // give min(45, 40) = 40.
            int start_idx = Mathf.Min(wave_idx1, wave_idx2);


            // A result of 0 or below, or no best record, falls back to wave 1.
            if (start_idx > 0)
                return start_idx;


        }

        return 1;
    }

    public static bool IsTodayBonusChar(int char_idx)
    {
        System.DateTime date_time = Global.Utils.ToLocalTime();
        // The bonus table is keyed by the local weekday number, with Sunday as 0.
        var tbl = Singleton<Table.Manager>.Inst.Reader.MineBonusChar[(int)date_time.DayOfWeek];

        for (int i = 0; i < tbl.RewardCharLength; ++i)
        {
            if (char_idx == tbl.RewardChar(i))
            {
                return true;
            }
        }

        return false;
    }

    public static List<float> GetTodayBonusCharStatInfo(int char_idx)
    {
        List<float> stat_info = new List<float>();

        System.DateTime date_time = Global.Utils.ToLocalTime();
        var tbl = Singleton<Table.Manager>.Inst.Reader.MineBonusChar[(int)date_time.DayOfWeek];

        for (int i = 0; i < tbl.RewardCharLength; ++i)
        {
            if (char_idx == tbl.RewardChar(i))
            {
                // For the first matching character, the list holds its stat index followed by the
                // stat value; if the character is not a bonus character today, the list is empty.
                stat_info.Add(tbl.StatIdx(i));
                stat_info.Add(tbl.Value(i));
                break;
            }
        }

        return stat_info;
    }

    public static Vector3 GetMonsterSizeByLife(int l)
    {
        Vector3 nma_scale = Vector3.one;

        // Lives of 3 or more keep the unit scale; 2, 1 and 0 or below each use their own size
        // constant.
        if (l == 2)
            nma_scale *= Singleton<Table.Manager>.Inst.Reader.CONST["Mine_NPC_Size_Heart2"].Value;
        else if (l == 1)
            nma_scale *= Singleton<Table.Manager>.Inst.Reader.CONST["Mine_NPC_Size_Heart1"].Value;
        else if (l <= 0)
            nma_scale *= Singleton<Table.Manager>.Inst.Reader.CONST["Mine_NPC_Size_Heart0"].Value;

        return nma_scale;
    }

    public static float GetMonsterAtkByLife(int l)
    {
        float fmapower = 1.0f;
        if (l == 2)
            fmapower = Singleton<Table.Manager>.Inst.Reader.CONST["Mine_NPC_Att_Heart2"].Value;
        else if (l == 1)
            fmapower = Singleton<Table.Manager>.Inst.Reader.CONST["Mine_NPC_Att_Heart1"].Value;
        else if (l <= 0)
            fmapower = (1 - l) * Singleton<Table.Manager>.Inst.Reader.CONST["Mine_NPC_Att_Heart0"].Value;

        return fmapower;
    }

    public static float GetHeroDodgeByLife(int l)
    {
        // Lives of 3 or more leave the value at 1; lower lives take their constant directly.
        float hitprob = 1;
        if (l == 2)
            hitprob = Singleton<Table.Manager>.Inst.Reader.CONST["Mine_PC_Dodge_Heart2"].Value;
        else if (l == 1)
            hitprob = Singleton<Table.Manager>.Inst.Reader.CONST["Mine_PC_Dodge_Heart1"].Value;
        else if (l <= 0)
            hitprob = Singleton<Table.Manager>.Inst.Reader.CONST["Mine_PC_Dodge_Heart0"].Value;

        return hitprob;
    }
}
