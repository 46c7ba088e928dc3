/*
 * Binds a helper table row to the user's owned helper data and implements the unit operations for
 * helpers. Level, grade and skill changes are forwarded to the owned data object, and party entry
 * sets or clears the single party helper slot. The level-up cost is a table value divided by a
 * cost stat, and the last result is cached. The owned data comes from HelperInven when the helper
 * is owned, so the operations that touch iBase expect the constructor or Check to have found it.
 */
namespace App.UI
{
	public class Helper : Unit
	{
		/// <summary>
		/// These fields cache the last level-up cost computation: its level, its rounded cost stat
		/// and its result. A value of -1 means nothing has been cached yet.
		/// </summary>
		private int tempLv = -1;
		private int tempLvUpCostStat = -1;
		private Core.BigInt.BigInteger templvUpCostVal = Core.BigInt.BigInteger.Zero;
		public Helper(TBL.Data.CHelper item)
		{
			isHelper = true;
			
			if (Global.Data.User.HelperInven.ContainsKey(item.ID))
			{
				iBase = Global.Data.User.HelperInven[item.ID].Tag;
				isHave = true;
			}
			tag = item;
			desc = new Description(item);
		}

		public override void Check()
		{
			TBL.Data.CHelper item = (TBL.Data.CHelper)tag;

			if (Global.Data.User.HelperInven.ContainsKey(item.ID))
			{
				iBase = Global.Data.User.HelperInven[item.ID].Tag;
				isHave = true;
			}
		}

		public override void ResetBase()
		{
			TBL.Data.CHelper item = (TBL.Data.CHelper)tag;
			iBase = Global.Data.User.HelperInven[item.ID].Tag;
		}

		protected override void SetLevel(Item item)
		{
			iBase.LevelUp(item.level);
		}

		public override void SetGrade(int grade)
		{
			iBase.GradeUp(grade);
		}

		public override void SkillUp(int skillIdx, int level, Enum.SKILL_KIND skillType)
		{
			iBase.SkillUp(skillIdx, level, skillType);
		}

		public override void SetInPatry()
		{
			base.SetInPatry();
			Global.Data.User.SetPartyHelper(iBase.Idx);
		}

		public override void SetOutPatry()
		{
			base.SetOutPatry();
			// Passing 0 clears the party helper slot that SetInPatry filled with this helper's
			// index.
			Global.Data.User.SetPartyHelper(0);
		}

		public override Core.BigInt.BigInteger GetLevelUpCost()
		{
			return GetLevelUpCost(Base.Level);
		}

		public override Core.BigInt.BigInteger GetLevelUpCost(int level)
		{
			// Appending "00" to the table's cost string multiplies it by 100 before it is divided
			// by the stat percentage. For example, table cost 500 and QUEST_PRICE 0.25 give 50000
			// / 125 = 400.
			Core.BigInt.BigInteger curLvUpVal = new Core.BigInt.BigInteger(StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str(Core.Utils.Singleton<Table.Manager>.Inst.GetNeedHelperLvlUpCost(level)), "00")));
			int curCostStat = UnityEngine.Mathf.RoundToInt((1 + Base.GameStats[Enum.STATS.QUEST_PRICE]) * 100);
			Core.BigInt.BigInteger val = Core.BigInt.BigInteger.Zero;

			if (curCostStat == tempLvUpCostStat && level == tempLv)
			{
				val = templvUpCostVal;
			}
			else
			{
				val = curLvUpVal / curCostStat;

				tempLv = level;
				tempLvUpCostStat = curCostStat;
				templvUpCostVal = val;
			}

			// Integer division can round a small cost down to zero, so the minimum returned is 1.
			if (val == "0") val = 1;

			return val;
		}

		public override float GetGameStatValue(Enum.STATS stat)
		{
			if (Base.GameStats.ContainsKey(stat))
			{
				return Base.GameStats[stat];
			}
			return 0;
		}
	}
}
