/*
 * Base class for the UI's playable characters and helpers. It holds the owned data object, a
 * display description copied from the table row and a pending gold level-up. LevelUpCheck gathers
 * one or more level steps into a single pending Item after checking the level cap and the gold for
 * the running total. LevelUp then applies the last level, deducts the summed gold, queues a gold
 * report and notifies the game manager. Subclasses override the virtual hooks to reach their own
 * inventory; the base versions do nothing or return 0.
 */
using System;
using UnityEngine;
using Core.BigInt;
using TBL.Data;
using Core.Utils;
using Table;

namespace App.UI
{
	public class Unit
	{
		/// <summary>
		/// Copies the fields shared by character and helper rows so the UI can treat both the same
		/// way.
		/// </summary>
		public class Description
		{
			public string CharacterIcon;
			public string CharacterIcon_Close;
			public string Name;
            public string UI_Dialogue2;
            public string UI_Dialogue3;
            public string UI_SaleCondition;
            public int SaleCondition_Reborn;
            public int SaleCondition_Stage;
            public int Prices_Cash;
            public long Price_Soul;
            public int isSale;

			public Description(CCharacter item)
			{
				CharacterIcon = item.CharacterIcon;
				CharacterIcon_Close = item.CharacterIconClose;
				Name = item.Name;
				UI_Dialogue2 = item.UIDialogue2;
                UI_Dialogue3 = item.UIDialogue3;
                UI_SaleCondition = item.UISaleCondition;
                SaleCondition_Reborn = item.SaleConditionReborn;
                SaleCondition_Stage = item.SaleConditionStage;
                Prices_Cash = item.PriceCash;
                Price_Soul = item.PriceSoul;
                isSale = item.IsSale;
			}

			public Description(CHelper item)
			{
                CharacterIcon = item.CharacterIcon;
				CharacterIcon_Close = item.CharacterIconClose;
				Name = item.Name;
                UI_Dialogue2 = item.UIDialogue2;
                UI_Dialogue3 = item.UIDialogue3;
                UI_SaleCondition = item.UISaleCondition;
                SaleCondition_Reborn = item.SaleConditionReborn;
                SaleCondition_Stage = item.SaleConditionStage;
                Prices_Cash = item.PriceCash;
                Price_Soul = item.PriceSoul;
                isSale = item.IsSale;
            }
		}

		/// <summary>
		/// Pending level-up: the character index, the target level and the gold cost summed over
		/// all checked steps.
		/// </summary>
		protected class Item
		{
			public int idx;
			public int level;
			public BigInteger cost;

			public Item(int idx, int level, BigInteger cost)
			{
				this.idx = idx;
				this.level = level;
				this.cost = cost;
			}
		}
		public bool isHelper = false;
		public bool isHave = false;
		protected Item item;
		protected App.Data.PC iBase;
		public App.Data.PC Base { get { return iBase; } }
		protected Description desc;
		public Description Desc { get { return desc; } }
		/// <summary>
		/// The table row the unit was built from, which subclasses cast back to their row type.
		/// </summary>
		public object tag;

		public int Grade
		{
			get
			{
				if (Base == null) return 0;
				return Base.Grade;
			}
		}

		public virtual void LevelUp()
		{
			// Without a successful LevelUpCheck beforehand there is nothing to apply.
			if (item == null) return;

			SetLevel(item);

			// The cost is negated so that Calculator subtracts it from gold.
			BigInteger cost = item.cost * -1;
			Global.Data.User.Assets[App.Enum.ASSET.GOLD].Calculator(cost);
			App.Net.AssetApplyGold.Inst.Add(4, item.idx, cost.ToNet(), item.level);

			// Clearing the pending item lets the next LevelUpCheck start a new batch.
			item = null;

			GameManager.Inst.OnPcLevelUp();
		}

		private int charMaxLevelCheckValue = 0;

		public virtual bool LevelUpCheck(int charIdx, int level)
		{
			// A pending batch belongs to one character. A check for another index fails until
			// LevelUp clears the batch.
			if (item != null && item.idx != charIdx) return false;

			// CHAR_MAX_LEVEL is read from the table once and cached. A value of 0 or less is read
			// again on each call.
			if ( charMaxLevelCheckValue <= 0)
			{
				charMaxLevelCheckValue = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["CHAR_MAX_LEVEL"].Value;
			}

			// For example, CHAR_MAX_LEVEL 100 plus a MAX_CHAR_LV stat of 20 rejects level 121 and
			// above. The cost of reaching a level is taken at level - 1.
			if ((charMaxLevelCheckValue + Global.Data.User.GetPlayerReadStats()[Enum.STATS.MAX_CHAR_LV]) <= (level - 1)) return false;

			BigInteger cost = GetLevelUpCost(level - 1);
			BigInteger checkCost = item == null ? 0 : item.cost;
			// Gold must cover the pending total plus this step, so repeated checks stop once the
			// running total is unaffordable.
			if (!Global.Data.User.Assets[App.Enum.ASSET.GOLD].CheckCost(checkCost + cost)) return false;

			if (item == null)
			{
				item = new Item(charIdx, level, cost);
			}
			else
			{
				item.level = level;
				item.cost += cost;
			}
			return true;
		}

		protected virtual void SetLevel(Item item) { }

		/// <summary>
		/// Only checks that a grade cost exists, with -1 meaning none, and that KARMA covers it.
		/// Nothing is spent or changed here.
		/// </summary>
		public bool GradeUp(int charIdx, int grade)
		{
			BigInteger cost = Core.Utils.Singleton<Table.Manager>.Inst.GetGradeCost(grade);
			if (cost == -1) return false;
			if (!Global.Data.User.Assets[App.Enum.ASSET.KARMA].CheckCost(cost)) return false;

			return true;
		}

		public virtual void Check() { }
		public virtual void ResetBase() {}
		public virtual void SetGrade(int grade) { }
		public virtual void SkillUp(int skillIdx, int level, App.Enum.SKILL_KIND skillType) { }
		public virtual void EquipWeapon(int weaponIdx) {}
		public virtual void SetInPatry() { }
		public virtual void SetOutPatry() { }

		public virtual Core.BigInt.BigInteger GetLevelUpCost()
		{
			return new Core.BigInt.BigInteger(0);
		}

		public virtual Core.BigInt.BigInteger GetLevelUpCost(int level)
		{
			return new Core.BigInt.BigInteger(0);
		}

		public virtual float GetGameStatValue(Enum.STATS stat)
		{
			return 0f;
		}
	}
}
