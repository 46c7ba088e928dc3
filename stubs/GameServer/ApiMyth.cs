// Stand-in for the game server (online service): the myth weapon apis (points from material weapons,
// the myth weapon for its points and magic stones). Prices are the ArmsMythGain rows.
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterMyth()
		{
			handlers["_obtain_myth_point"] = ObtainMythPoint;
			handlers["_obtain_myth_weapon"] = ObtainMythWeapon;
		}

		/// <summary>The ArmsMythGain row of a weapon's grade (its Grade, or its RealGrade for a material).</summary>
		JsonData MythGain(int idx, string gradeField)
		{
			int grade = J.Int(tables.Row("Arms", "ID", idx), gradeField);
			foreach (JsonData row in tables.Rows("ArmsMythGain"))
				if (J.Int(row, "Grade") == grade)
					return row;
			throw new ApiError("__invalid_param");
		}

		/// <summary>The material weapons leave the inventory; their MaterialExp goes to the target's point.</summary>
		void ObtainMythPoint(Call c)
		{
			Player p = c.Player;
			int target = c.Int("target_idx");
			JsonData inven = p.Map("weaponInven");
			JsonData material = J.Has(c.Request, "material") ? c.Request["material"] : J.Arr();
			int gain = 0;
			for (int i = 0; i < material.Count; i++)
			{
				string key = J.Int(material[i], "mat_idx").ToString();
				int count = J.Int(material[i], "mat_count");
				if (count <= 0 || !inven.ContainsKey(key) || J.Int(inven[key], "_c") < count)
					throw new ApiError("__invalid_param");
				gain += count * J.Int(MythGain(int.Parse(key), "RealGrade"), "MaterialExp");
			}
			for (int i = 0; i < material.Count; i++)
			{
				JsonData w = inven[J.Int(material[i], "mat_idx").ToString()];
				w["_c"] = J.Int(w, "_c") - J.Int(material[i], "mat_count");
			}
			JsonData point = MythPoint(p, target);
			point["exp"] = J.Int(point, "exp") + gain;
			JsonData tw = J.Obj();
			tw["target_idx"] = target;
			tw["target_point"] = J.Int(point, "exp");
			c.Set("targetWeapon", tw);
			c.Set("material", material);
		}

		static JsonData MythPoint(Player p, int idx)
		{
			JsonData points = p.Map("mythWeaponPoint");
			if (!points.ContainsKey(idx.ToString()))
			{
				JsonData point = J.Obj();
				point["idx"] = idx;
				point["exp"] = 0;
				points[idx.ToString()] = point;
			}
			return points[idx.ToString()];
		}

		/// <summary>The row's Point is taken from the weapon's points and its MagicStone from the assets for one more of the weapon.</summary>
		void ObtainMythWeapon(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData row = MythGain(idx, "Grade");
			JsonData point = MythPoint(p, idx);
			int need = J.Int(row, "Point");
			if (J.Int(point, "exp") < need)
				throw new ApiError("__not_enough_point");
			int stone = J.Int(row, "MagicStone");
			Spend(p, (int)ASSET.MAGIC_STONE, stone);
			point["exp"] = J.Int(point, "exp") - need;
			JsonData inven = p.Map("weaponInven");
			if (!inven.ContainsKey(idx.ToString()))
				inven[idx.ToString()] = JsonMapper.ToObject("{\"_i\":" + idx + ",\"_c\":0,\"_l\":1,\"_e\":0,\"_g\":0,\"_r\":[]}");
			JsonData w = inven[idx.ToString()];
			w["_c"] = J.Int(w, "_c") + 1;
			c.Set("weapon", w);
			c.Set("magicStone", p.AssetAck((int)ASSET.MAGIC_STONE, stone));
		}
	}
}
