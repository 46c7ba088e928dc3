// Stand-in for the game server (online service): the hero and weapon apis (skill level-up,
// grade-up, karma reset, weapon level-up). The prices are the design tables' (data/tables), read the way the client reads them.
using System;
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		static readonly string[] skillMaps = { "active", "passive", "standby" };

		void RegisterHeroes()
		{
			handlers["_pc_skill_level_up"] = SkillLevelUp;
			handlers["_pc_grade_up"] = GradeUp;
			handlers["_karma_init"] = KarmaInit;
			handlers["_weapon_level_up"] = WeaponLevelUp;
			handlers["_costume_buy"] = CostumeBuy;
			handlers["_costume_set"] = CostumeSet;
		}

		/// <summary>
		/// One level more for a skill (kind: SKILL_KIND; skill: the active's SeqNo, the passive's ID,
		/// the standby's Index), paid in karma as its row and SkillLvUp say.
		/// </summary>
		void SkillLevelUp(Call c)
		{
			Player p = c.Player;
			int kind = c.Int("kind");
			int charIdx = c.Int("idx");
			int seq = c.Int("skill");
			JsonData row = kind >= 0 && kind < skillMaps.Length ? SkillRow(kind, charIdx, seq) : null;
			if (row == null)
				throw new ApiError("__invalid_param");
			JsonData skills = J.Child(Unit(p, charIdx, false), skillMaps[kind]);
			int level = J.Has(skills, seq.ToString()) ? J.Int(skills[seq.ToString()], "level") : 0;
			if (c.Int("after") != level + 1)
				throw new ApiError("__invalid_param");
			BigInteger cost = SkillCost(kind, row, level);
			if (cost < 0)
				throw new ApiError("__max_level");
			Spend(p, (int)ASSET.KARMA, cost);
			JsonData skill = J.Obj();
			skill["idx"] = seq;
			skill["level"] = level + 1;
			skills[seq.ToString()] = skill;
			c.Set("remain", p.AssetAck((int)ASSET.KARMA, cost));
			c.Set("level", level + 1);
		}

		/// <summary>The next grade, paid in karma as its Reborn row says (no row: no next grade).</summary>
		void GradeUp(Call c)
		{
			Player p = c.Player;
			JsonData unit = Unit(p, c.Int("idx"), c.Int("isHelper") == 1);
			int grade = J.Int(unit, "grade") + 1;
			JsonData row = tables.Row("Reborn", "Grade", grade);
			if (row == null || c.Int("grade") != grade)
				throw new ApiError("__invalid_param");
			BigInteger cost = J.Big(J.Str(row["Cost"]));
			Spend(p, (int)ASSET.KARMA, cost);
			unit["grade"] = grade;
			c.Set("remain", p.AssetAck((int)ASSET.KARMA, cost));
			c.Set("grade", grade);
		}

		/// <summary>
		/// Karma reset of a hero out of the party: the karma its grades and skill levels cost comes
		/// back, paid with the diamonds of its grade's Reborn row (KarmaInitPrice); the hero is back
		/// at grade 0 with its skills unlearned.
		/// </summary>
		void KarmaInit(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			bool helper = p.Map("helpers").ContainsKey(idx.ToString());
			JsonData unit = Unit(p, idx, helper);
			int grade = J.Int(unit, "grade");
			JsonData gradeRow = tables.Row("Reborn", "Grade", grade);
			BigInteger price = gradeRow == null ? BigInteger.Zero : J.Long(gradeRow, "KarmaInitPrice");
			Spend(p, (int)ASSET.DIAMOND, price);

			BigInteger refund = BigInteger.Zero;
			for (int g = 1; g <= grade; g++)
			{
				JsonData row = tables.Row("Reborn", "Grade", g);
				if (row != null)
					refund += J.Big(J.Str(row["Cost"]));
			}
			for (int kind = 0; kind < skillMaps.Length; kind++)
			{
				JsonData skills = J.Child(unit, skillMaps[kind]);
				foreach (string key in skills.Keys)
				{
					JsonData row = SkillRow(kind, idx, int.Parse(key));
					int from = kind == 0 && row != null && J.Int(row, "OpenGrade") == 0 ? 1 : 0;
					for (int l = from; row != null && l < J.Int(skills[key], "level"); l++)
					{
						if (kind == 0 && J.Int(row, "IsSkill") == 0)
							break;
						BigInteger cost = SkillCost(kind, row, l);
						if (cost > 0)
							refund += cost;
					}
					skills[key]["level"] = from;
				}
			}
			unit["grade"] = 0;
			p.AddAsset((int)ASSET.KARMA, refund);

			c.Set("karma", p.AssetAck((int)ASSET.KARMA, refund));
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, price));
			c.Set(helper ? "helper" : "character", unit);
		}

		/// <summary>
		/// One level more for a weapon held (level: the level it has now), paid with the stones and
		/// pieces (count) the client names.
		/// </summary>
		void WeaponLevelUp(Call c)
		{
			Player p = c.Player;
			string key = c.Int("idx").ToString();
			JsonData inven = p.Map("weaponInven");
			if (!inven.ContainsKey(key))
				throw new ApiError("__not_has_weapon");
			JsonData weapon = inven[key];
			int count = c.Int("count");
			if (J.Int(weapon, "_l") != c.Int("level") || count <= 0 || J.Int(weapon, "_c") < count)
				throw new ApiError("__invalid_param");
			BigInteger stone = J.Big(c.Str("stone"));
			Spend(p, (int)ASSET.STONE, stone);
			weapon["_l"] = J.Int(weapon, "_l") + 1;
			weapon["_c"] = J.Int(weapon, "_c") - count;
			c.Set("weapon", weapon);
			c.Set("stone", p.AssetAck((int)ASSET.STONE, stone));
		}

		/// <summary>
		/// A costume, paid as its Costume row says (PriceType is the asset, Price the amount), held
		/// until its ttl: for good (UseperiodType 0), UseperiodOpt days (1) or the UseperiodOpt date (2).
		/// </summary>
		void CostumeBuy(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData row = tables.Row("Costume", "CostumeID", idx);
			if (row == null)
				throw new ApiError("__invalid_param");
			int asset = J.Int(row, "PriceType");
			BigInteger price = J.Long(row, "Price");
			Spend(p, asset, price);
			long now = Call.Now();
			long ttl = 4102444800; // 2100-01-01
			DateTime until;
			if (J.Int(row, "UseperiodType") == 1)
				ttl = now + J.Long(row, "UseperiodOpt") * 86400;
			else if (J.Int(row, "UseperiodType") == 2 && J.Has(row, "UseperiodOpt") && DateTime.TryParse(J.Str(row["UseperiodOpt"]), out until))
				ttl = new DateTimeOffset(until).ToUnixTimeSeconds();
			JsonData costume = J.Obj();
			costume["idx"] = idx;
			costume["ttl"] = ttl;
			costume["buyDate"] = now;
			p.Map("costumeMap")[idx.ToString()] = costume;
			c.Set("remain", p.AssetAck(asset, price));
			c.Set("costume", costume);
		}

		/// <summary>The hero wears a costume it holds (idx 0: none).</summary>
		void CostumeSet(Call c)
		{
			Player p = c.Player;
			int charIdx = c.Int("charIdx");
			int idx = c.Int("idx");
			JsonData costumes = p.Map("costumeMap");
			if (idx != 0 && (!costumes.ContainsKey(idx.ToString()) || J.Long(costumes[idx.ToString()], "ttl") <= Call.Now()))
				throw new ApiError("__not_has_costume");
			Unit(p, charIdx, p.Map("helpers").ContainsKey(charIdx.ToString()))["costume"] = idx;
		}

		/// <summary>The Active (by CharIdx and SeqNo), Passive (ID) or Standby (Index) row.</summary>
		JsonData SkillRow(int kind, int charIdx, int seq)
		{
			if (kind == 1)
				return tables.Row("Passive", "ID", seq);
			if (kind == 2)
				return tables.Row("Standby", "Index", seq);
			JsonData rows = tables.Rows("Active");
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Int(rows[i], "CharIdx") == charIdx && J.Int(rows[i], "SeqNo") == seq)
					return rows[i];
			}
			return null;
		}

		/// <summary>
		/// Karma for level+1: SkillLvUp row StartPrice + level, column PriceGroup - 1; -1 at the
		/// skill's last level (MaxLevel - StartGrade).
		/// </summary>
		BigInteger SkillCost(int kind, JsonData row, int level)
		{
			int start = J.Int(row, "StartGrade");
			if (kind == 1 && start == -1)
				start = 0;
			if (level >= J.Int(row, "MaxLevel") - start)
				return BigInteger.MinusOne;
			int priceLevel = J.Int(row, "StartPrice") + level;
			if (kind == 0 && priceLevel < 1)
				priceLevel = 1;
			JsonData price = tables.Row("SkillLvUp", "Level", priceLevel);
			int column = J.Int(row, "PriceGroup") - 1;
			if (price == null || !J.Has(price, "Cost") || column < 0 || column >= price["Cost"].Count)
				throw new ApiError("__invalid_param");
			return J.Big(J.Str(price["Cost"][column]));
		}
	}
}
