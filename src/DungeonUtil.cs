/*
 * Looks up dungeon limits and reward-reset costs from the loaded tables. Dungeons of type 1 take
 * their maximum level from a formula on the user's party level instead of the table column. They
 * take their reset cost from the reroll level bands instead of the cost held in the UI's dungeon
 * data.
 */
using System.Collections.Generic;
using App.Enum;
using App.Game;
using DG.Tweening;
using Platform;
using TBL.Data;
using UnityEngine;
using App;
using Core.Utils;

public static class DungeonUtil
{
	public static int GetDungeonMaxLevel(int idx)
	{
		CDungeonData cDungeonData = Table.Manager.Inst.Reader.DungeonData[idx];
		if (cDungeonData.DungeonType == 1)
		{
			return GetGoldenDungeonMaxLevel();
		}
		return cDungeonData.MaxDungeonLevel;
	}

	public static int GetDungeonMaxLevel(CDungeonData data)
	{
		if (data.DungeonType == 1)
		{
			return GetGoldenDungeonMaxLevel();
		}
		return data.MaxDungeonLevel;
	}

	public static int GetGoldenDungeonMaxLevel()
	{
		// Default maximum plus the party levels above the threshold divided by the step, truncated
		// to int. Example: default 100, party level 60, threshold 50, divisor 5 gives 100 + 10 / 5
		// = 102. A party level below the threshold makes the added term negative.
		return (int)((int)Table.Manager.Inst.Reader.CONST["GoldDungeon_MaxLV_Default"].Value + (Global.Data.User.PartyLv - (int)Table.Manager.Inst.Reader.CONST["GoldDungeon_Possible_PartyLV"].Value) / Table.Manager.Inst.Reader.CONST["GoldDungeon_MaxLV_Div_Par"].Value);
	}

	public static bool IsGoldenDungeonNow()
	{
		int idx = Global.Manager.UI.Data.Dungeon.idx;
		if (!Table.Manager.Inst.Reader.DungeonData.ContainsKey(idx))
		{
			return false;
		}
		return Table.Manager.Inst.Reader.DungeonData[idx].DungeonType == 1;
	}

	public static int GetDungeonResetRewardsCostNow()
	{
		bool isGoldenDungeon = IsGoldenDungeonNow();
		if (isGoldenDungeon)
		{
			int level = Global.Manager.UI.Data.Dungeon.level;
			foreach (KeyValuePair<int, CGoldDungeonReroll> item in Table.Manager.Inst.Reader.GoldDungeonReroll)
			{
				CGoldDungeonReroll value = item.Value;
				// Bands are half-open, with LevelMin inclusive and LevelMax exclusive, and the
				// first matching row in enumeration order wins.
				if (value.LevelMin <= level && value.LevelMax > level)
				{
					return value.Cost;
				}
			}
			// Fixed fallback cost used when no reroll band covers the current level.
			return 2650;
		}
		return (int)Global.Manager.UI.Data.Dungeon.resetRewardCost;
	}
}
