/*
 * Binds a character table row to the user's owned character data and implements the unit
 * operations for playable characters. It mirrors the helper variant but uses CharacterInven,
 * supports weapon equipping, and adds to or removes from a party list by index. The level-up cost
 * comes from the character cost table. It is multiplied by 100 by appending "00", then divided by
 * the HERO_PRICE stat taken as a percentage. The last result is cached by level and stat.
 */
using System;

namespace App.UI
{
	public class PC : Unit
	{
		private int tempLv = -1;
		private int tempLvUpCostStat = -1;
		private Core.BigInt.BigInteger templvUpCostVal = Core.BigInt.BigInteger.Zero;
		public PC(TBL.Data.CCharacter item)
		{
			isHelper = false;

			// For an unowned character, isHave stays false and iBase stays null. Check repeats
			// this lookup later.
			if (Global.Data.User.CharacterInven.ContainsKey(item.ID))
			{
				iBase = Global.Data.User.CharacterInven[item.ID].Tag;
				isHave = true;
			}

			tag = item;
			desc = new Description(item);
		}

		public override void Check()
		{
			TBL.Data.CCharacter item = (TBL.Data.CCharacter)tag;

			if (Global.Data.User.CharacterInven.ContainsKey(item.ID))
			{
				iBase = Global.Data.User.CharacterInven[item.ID].Tag;
				isHave = true;
			}
		}

		public override void ResetBase()
		{
			TBL.Data.CCharacter item = (TBL.Data.CCharacter)tag;
			iBase = Global.Data.User.CharacterInven[item.ID].Tag;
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

		public override void EquipWeapon(int weaponIdx)
		{
			iBase.SetWeapon(weaponIdx);
		}

		public override void SetInPatry()
		{
			base.SetInPatry();
			Global.Data.User.AddPartyUnit(iBase.Idx);
		}

		public override void SetOutPatry()
		{
			base.SetOutPatry();
			Global.Data.User.DelPartyUnit(iBase.Idx);
		}

		public override Core.BigInt.BigInteger GetLevelUpCost()
		{
			return GetLevelUpCost(Base.Level);
		}

		public override Core.BigInt.BigInteger GetLevelUpCost(int level)
		{
			// For example, table cost 1200 and HERO_PRICE 0.5 give 120000 / 150 = 800. When the
			// same level and the same rounded stat come again, the cached value is reused.
			Core.BigInt.BigInteger curLvUpVal = new Core.BigInt.BigInteger(StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str(Core.Utils.Singleton<Table.Manager>.Inst.GetNeedCharLvlUpCost(level)), "00")));
			int curCostStat = UnityEngine.Mathf.RoundToInt((1 + Base.GameStats[Enum.STATS.HERO_PRICE]) * 100);
			Core.BigInt.BigInteger val = Core.BigInt.BigInteger.Zero;

			if ( curCostStat == tempLvUpCostStat && level == tempLv)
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

			// A cost rounded down to zero is replaced by the minimum of 1.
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
