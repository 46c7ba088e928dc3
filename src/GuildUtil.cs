/*
 * Derives guild season state and the user's ore challenge progress from guild data, the user
 * record, and the candy reward and ore challenge tables. Challenge success compares the user's
 * candy of one type against the artifact amount of the row whose Index equals the goal index. The
 * bonus helpers take a goal row and find how far its Index lies above the level reached by the
 * user's best candy record. They use that gap as the key into the ore challenge table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Game;
using App.Net;
using UnityEngine;
using App;
using App.Enum;

public static class GuildUtil
{
	public static GUILD_SEASON_STATE GetSeasonState()
	{
		// A missing season maps to NONE, so IsInSeasonChallenge falls through its switch to false
		// without reading Season.idx.
		if (Global.Data.Guild.Season == null)
		{
			return GUILD_SEASON_STATE.NONE;
		}
		return (GUILD_SEASON_STATE)Global.Data.Guild.Season.state;
	}

	public static bool IsSeasonState(GUILD_SEASON_STATE s)
	{
		return GetSeasonState() == s;
	}

	public static bool IsInSeasonChallenge()
	{
		if (Global.Data.User.OreChallenge == null)
		{
			return false;
		}
		switch (GetSeasonState())
		{
		case GUILD_SEASON_STATE.COLLECT:
		case GUILD_SEASON_STATE.CALCULATING:
			// During collection and calculation, the user counts as in the challenge only if the
			// challenge was entered for the guild's current season.
			return Global.Data.User.OreChallenge.seasonIdx == Global.Data.Guild.Season.idx;
		case GUILD_SEASON_STATE.REWARD:
		{
			// Find returns null when the user is not in the joins list, and candy is then
			// treated as absent.
			Guild.Join join = Global.Data.Guild.Data.joins.Find((Guild.Join x) => x.uuid == Global.Data.User.GuildUUID);
			StringMap<int> candy = (join != null) ? join.candy : null;
			// In the reward phase, the current season still matches only if the mimic reward is
			// not yet taken, the user's join entry holds candy, and Mimic equals Guild. Otherwise
			// the user's challenge must be one season ahead of the guild's season index.
			if (!Global.Data.Guild.IsMimicReward && candy != null && candy.Count > 0 && Global.Data.User.Mimic == Global.Data.User.Guild)
			{
				return Global.Data.User.OreChallenge.seasonIdx == Global.Data.Guild.Season.idx;
			}
			return Global.Data.User.OreChallenge.seasonIdx - 1 == Global.Data.Guild.Season.idx;
		}
		}
		return false;
	}

	public static bool IsSuccessChallenge()
	{
		if (!IsInSeasonChallenge())
		{
			return false;
		}
		int amountSeasonGoal = GetAmountSeasonGoal();
		int userCandyForChallenge = GetUserCandyForChallenge();
		return userCandyForChallenge >= amountSeasonGoal;
	}

	/// <summary>
	/// Returns 0 when there is no challenge or no CandyReward row has a matching Index; the first
	/// match in enumeration order wins.
	/// </summary>
	public static int GetAmountSeasonGoal()
	{
		if (Global.Data.User.OreChallenge == null)
		{
			return 0;
		}
		int goalIndex = Global.Data.User.OreChallenge.goalIndex;
		int result = 0;
		foreach (KeyValuePair<int, TBL.Data.CCandyReward> item in Table.Manager.Inst.Reader.CandyReward)
		{
			if (goalIndex == item.Value.Index)
			{
				result = item.Value.Artifact;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Same lookup for another member, taking the goal index from that member's join entry. An
	/// unknown uuid gives 0.
	/// </summary>
	public static int GetAmountSeasonGoal(string uuid)
	{
		List<Guild.Join> joins = Global.Data.Guild.Data.joins;
		Guild.Join join = joins.Find((Guild.Join x) => x.uuid.Equals(uuid));
		if (join == null)
		{
			return 0;
		}
		int goalIndex = join.oreChallengeGoalIdx;
		int result = 0;
		foreach (KeyValuePair<int, TBL.Data.CCandyReward> item in Table.Manager.Inst.Reader.CandyReward)
		{
			if (goalIndex == item.Value.Index)
			{
				result = item.Value.Artifact;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns one less than the Index of the first row, in enumeration order, whose Artifact
	/// exceeds target, or 0 if none does. Example: Artifact 100, 200, 300 at Index 1, 2, 3 with a
	/// target of 250 gives 2.
	/// </summary>
	public static int GetRewardAmountWeapon(int target)
	{
		int result = 0;
		foreach (KeyValuePair<int, TBL.Data.CCandyReward> item in Table.Manager.Inst.Reader.CandyReward)
		{
			TBL.Data.CCandyReward value = item.Value;
			if (value.Artifact > target)
			{
				result = value.Index - 1;
				break;
			}
		}
		return result;
	}

	public static int GetBonusRewardAmountWeapon(TBL.Data.CCandyReward data)
	{
		int result = 0;
		int rewardAmountWeapon = GetRewardAmountWeapon(Global.Data.User.BestCandyRecord);
		int index = data.Index;
		// Example: Index 5 with a reached level of 2 looks up ore challenge row 3. An
		// ArmsBonusRatio of 1.5 then gives RoundToInt(7.5) = 8. With no row for the gap, the
		// result is 0.
		int target = index - rewardAmountWeapon;
		if (Table.Manager.Inst.Reader.OreChallenge.ContainsKey(target))
		{
			TBL.Data.COreChallenge cOreChallenge = Table.Manager.Inst.Reader.OreChallenge[target];
			int weaponBonus = Mathf.RoundToInt((float)index * cOreChallenge.ArmsBonusRatio);
			result = weaponBonus;
		}
		return result;
	}

	public static int GetBonusRewardAmountGem(TBL.Data.CCandyReward data)
	{
		int result = 0;
		int rewardAmountWeapon = GetRewardAmountWeapon(Global.Data.User.BestCandyRecord);
		int index = data.Index;
		int target = index - rewardAmountWeapon;
		if (Table.Manager.Inst.Reader.OreChallenge.ContainsKey(target))
		{
			TBL.Data.COreChallenge cOreChallenge = Table.Manager.Inst.Reader.OreChallenge[target];
			// The goal's Index only selects the row here. The gem bonus is the entry fee times one
			// plus DiaBonusRatio, so a fee of 100 and a ratio of 0.5 give 150.
			int gemBonus = Mathf.RoundToInt((float)Table.Manager.Inst.Reader.CONST["OreChallenge_EntryFee"].Value * (1f + cOreChallenge.DiaBonusRatio));
			result = gemBonus;
		}
		return result;
	}

	public static int GetBonusRewardAmountWeapon(int goalIdx)
	{
		// The int overloads take a CandyReward key instead of a row and return 0 for an unknown
		// key; otherwise they do the same calculation.
		if (!Table.Manager.Inst.Reader.CandyReward.ContainsKey(goalIdx))
		{
			return 0;
		}
		int result = 0;
		int rewardAmountWeapon = GetRewardAmountWeapon(Global.Data.User.BestCandyRecord);
		int index = Table.Manager.Inst.Reader.CandyReward[goalIdx].Index;
		int target = index - rewardAmountWeapon;
		if (Table.Manager.Inst.Reader.OreChallenge.ContainsKey(target))
		{
			TBL.Data.COreChallenge cOreChallenge = Table.Manager.Inst.Reader.OreChallenge[target];
			int weaponBonus = Mathf.RoundToInt((float)index * cOreChallenge.ArmsBonusRatio);
			result = weaponBonus;
		}
		return result;
	}

	public static int GetBonusRewardAmountGem(int goalIdx)
	{
		if (!Table.Manager.Inst.Reader.CandyReward.ContainsKey(goalIdx))
		{
			return 0;
		}
		int result = 0;
		int rewardAmountWeapon = GetRewardAmountWeapon(Global.Data.User.BestCandyRecord);
		int index = Table.Manager.Inst.Reader.CandyReward[goalIdx].Index;
		int target = index - rewardAmountWeapon;
		if (Table.Manager.Inst.Reader.OreChallenge.ContainsKey(target))
		{
			TBL.Data.COreChallenge cOreChallenge = Table.Manager.Inst.Reader.OreChallenge[target];
			int gemBonus = Mathf.RoundToInt((float)Table.Manager.Inst.Reader.CONST["OreChallenge_EntryFee"].Value * (1f + cOreChallenge.DiaBonusRatio));
			result = gemBonus;
		}
		return result;
	}

	/// <summary>
	/// Returns the user's candy for the third GuildCandy key in dictionary enumeration order,
	/// truncated to int. A missing join entry, a missing key, or a Mimic that differs from Guild
	/// gives 0.
	/// </summary>
	public static int GetUserCandyForChallenge()
	{
		int userCandy = 0;
		Dictionary<int, TBL.Data.CGuildCandy>.Enumerator enumerator = Table.Manager.Inst.Reader.GuildCandy.GetEnumerator();
		Guild.Join join = Global.Data.Guild.Data.joins.Find((Guild.Join x) => x.uuid == Global.Data.User.GuildUUID);
		int candyTypeIndex = 0;
		while (enumerator.MoveNext())
		{
			int key = enumerator.Current.Key;
			StringMap<int> candy = (join != null) ? join.candy : null;
			float candyAmount = ((candy != null && candy.ContainsKey(key)) ? join.candy[key] : 0);
			if (Global.Data.User.Mimic != Global.Data.User.Guild)
			{
				candyAmount = 0f;
			}
			if (candyTypeIndex == 2)
			{
				userCandy = (int)candyAmount;
			}
			candyTypeIndex++;
		}
		enumerator.Dispose();
		return userCandy;
	}
}
