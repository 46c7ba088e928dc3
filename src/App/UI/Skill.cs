/*
 * Wraps one active, passive or standby skill table row together with the unit that owns it. From
 * the unit's owned data it derives the skill's current level, its upgrade cost and the grade
 * needed to open its next level. Each constructor fills only the table field matching its kind and
 * sets skillType. Every property then switches on skillType to read the matching row. SkillUp
 * spends KARMA for the cost, notifies the game manager and forwards the new level to the unit.
 */
using UnityEngine;
using Core.Utils;
using Table;
using TBL.Data;
using TBL;
using Core.BigInt;

namespace App.UI
{
	public class Skill
	{
		public Unit unit;
		public CActive _active;
		public CPassive _passive;
		public CStandby _standby;

		public int charIdx;
		public int idx;
		public int seqNo;
		public string name;
		public string skillIcon;
		public string desc;
		public App.Enum.SKILL_KIND skillType;

		/// <summary>
		/// Active skills are keyed in the unit's data by SeqNo. Passive and standby skills use
		/// their ID or Index as seqNo.
		/// </summary>
		public Skill(CActive item)
		{
			_active = item;

			charIdx = item.CharIdx;
			// The unit is looked up by the row's character index, so the UI unit collection must
			// already hold it when the skill is built.
			unit = Global.Manager.UI.Data.Unit[charIdx];
			idx = item.ID;
			seqNo = item.SeqNo;
			name = item.Name;
			desc = item.Description;
			skillIcon = item.SkillIcon;
			skillType = Enum.SKILL_KIND.ACTIVE;
		}
		public Skill(CPassive item)
		{
			_passive = item;
			
			charIdx = item.CharIdx;
			unit = Global.Manager.UI.Data.Unit[charIdx];
			idx = item.ID;
			seqNo = item.ID;
			name = item.Name;
			desc = item.Description;
			skillIcon = item.SkillIcon;
			skillType = Enum.SKILL_KIND.PASSIVE;
		}

		public Skill(CStandby item)
		{
			_standby = item;

			charIdx = item.CharIdx;
			unit = Global.Manager.UI.Data.Unit[charIdx];
			idx = item.Index;
			seqNo = item.Index;
			name = item.Name;
			desc = item.Description;
			skillIcon = item.SkillIcon;
			skillType = Enum.SKILL_KIND.STANDBY;
		}

		/// <summary>
		/// -1 means the unit is not owned or the skill is not in its data. The cost property reads
		/// such a level as 0.
		/// </summary>
		public int level
		{
			get
			{
				switch (skillType)
				{
					case Enum.SKILL_KIND.ACTIVE:
						if (!unit.isHave) return -1;
						if (!unit.Base.Active.ContainsKey(seqNo)) return -1;
						return unit.Base.Active[seqNo].Level;
					case Enum.SKILL_KIND.PASSIVE:
						if (!unit.isHave) return -1;
						if (!unit.Base.Passive.ContainsKey(seqNo)) return -1;
						return unit.Base.Passive[seqNo].level;
					case Enum.SKILL_KIND.STANDBY:
						if(!unit.isHave) return -1;
						if(!unit.Base.Standby.ContainsKey(seqNo)) return -1;
						return unit.Base.Standby[seqNo].level;
				}
				return -1;
			}
		}

		public int startGrade
		{
			get
			{
				switch (skillType)
				{
					case Enum.SKILL_KIND.ACTIVE:
						if (_active.StartGrade == 0) return 0;
						return _active.StartGrade;
					case Enum.SKILL_KIND.PASSIVE:
						if (_passive.StartGrade == 0) return 0;
						// A passive StartGrade of -1 is read as 0 here, and openGrade also returns
						// 0 for it.
						if (_passive.StartGrade == -1) return 0;
						return _passive.StartGrade;
					case Enum.SKILL_KIND.STANDBY:
						if (_standby.StartGrade == 0) return 0;
						return _standby.StartGrade;
				}
				return 0;
			}
		}

		public BigInteger cost
		{
			get
			{
				switch( skillType )
				{
					case Enum.SKILL_KIND.ACTIVE:
						return Core.Utils.Singleton<Table.Manager>.Inst.GetActiveUpCost(idx, level < 0 ? 0 : level);
					case Enum.SKILL_KIND.PASSIVE:
						return Core.Utils.Singleton<Table.Manager>.Inst.GetPassiveUpCost(idx, level < 0 ? 0 : level);
					case Enum.SKILL_KIND.STANDBY:
						return Core.Utils.Singleton<Table.Manager>.Inst.GetStandbyUpCost(idx, level < 0 ? 0 : level);
				}
				return -1;
			}
		}

		/// <summary>
		/// Once the skill's level plus its start grade reaches the unit's grade, the next level
		/// needs one grade higher. For example, level 2, start grade 1 and unit grade 3 give 4.
		/// Below that point, the table's OpenGrade is returned.
		/// </summary>
		public int openGrade
		{
			get
			{
				switch (skillType)
				{
					case Enum.SKILL_KIND.ACTIVE:
						if (unit.Base == null) return _active.OpenGrade;
						if (!unit.Base.Active.ContainsKey(seqNo)) return _active.OpenGrade;
						if (unit.Base.Active[seqNo].Level + startGrade >= unit.Base.Grade)
							return unit.Base.Active[seqNo].Level + startGrade + 1;
						return _active.OpenGrade;
					case Enum.SKILL_KIND.PASSIVE:
						if (unit.Base == null) return _passive.OpenGrade;
						if (!unit.Base.Passive.ContainsKey(seqNo)) return _passive.OpenGrade;
						if (_passive.StartGrade == -1) return 0;
						if (unit.Base.Passive[seqNo].level + startGrade >= unit.Base.Grade)
							return unit.Base.Passive[seqNo].level + startGrade + 1;
						return _passive.OpenGrade;
					case Enum.SKILL_KIND.STANDBY:
						if (unit.Base == null) return _standby.OpenGrade;
						if (!unit.Base.Standby.ContainsKey(seqNo)) return _standby.OpenGrade;
						if (unit.Base.Standby[seqNo].level + startGrade >= unit.Base.Grade)
							return unit.Base.Standby[seqNo].level + startGrade + 1;
						return _standby.OpenGrade;
				}
				return 0;
			}
		}

		/// <summary>
		/// Returns the table value without the level-based adjustment that openGrade applies.
		/// </summary>
		public int TableOpenGrade
		{
			get
			{
				switch (skillType)
				{
					case Enum.SKILL_KIND.ACTIVE:
						return _active.OpenGrade;
					case Enum.SKILL_KIND.PASSIVE:
						return _passive.OpenGrade;
					case Enum.SKILL_KIND.STANDBY:
						return _standby.OpenGrade;
				}
				return 0;
			}
		}

		public bool SkillUp()
		{
			// KARMA is checked and deducted at the current level's cost. Nothing is charged or
			// changed when the check fails.
			if(!Global.Data.User.Assets[Enum.ASSET.KARMA].CheckCost(cost)) return false;

			Global.Data.User.Assets[Enum.ASSET.KARMA].Calculator(cost * -1);
			GameManager.Inst.OnSkillLvUp(charIdx, seqNo, skillType, level + 1);
			Global.Manager.UI.Data.Unit[charIdx].SkillUp(seqNo, level + 1, skillType);
			return true;
		}
	}
}
