// Stand-in for the game server (online service): the weapon transcendence apis (daily draw, reroll,
// raise). The prices are the design tables' (ContentPrice rows 3 and 4, CONST, ArmsTranscendence).
using System;
using System.Collections.Generic;
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		static readonly Random transRandom = new Random();

		void RegisterWeapons()
		{
			handlers["_weapon_trans_get"] = WeaponTransGet;
			handlers["_weapon_trans_refresh"] = WeaponTransRefresh;
			handlers["_weapon_trans_buy"] = WeaponTransBuy;
		}

		/// <summary>The account's draw; on a new day its counts start again.</summary>
		static JsonData Trans(Player p)
		{
			JsonData trans = J.Child(p.Account, "transcendence");
			long date = J.Has(trans, "date") ? J.Long(trans, "date") : 0;
			if (DateTimeOffset.FromUnixTimeSeconds(date).UtcDateTime.Date != DateTime.UtcNow.Date)
			{
				trans["reset"] = 0;
				trans["refresh"] = 0;
			}
			return trans;
		}

		/// <summary>Up to three held weapons that can still be raised (their grade's ArmsTranscendence row has a price left).</summary>
		JsonData DrawTrans(Player p)
		{
			List<int> can = new List<int>();
			foreach (string key in p.Map("weaponInven").Keys)
			{
				JsonData arms = tables.Row("Arms", "ID", int.Parse(key));
				JsonData row = arms == null ? null : tables.Row("ArmsTranscendence", "Grade", J.Int(arms, "Grade"));
				if (row != null && J.Int(p.Map("weaponInven")[key], "_g") < row["Price"].Count)
					can.Add(int.Parse(key));
			}
			if (can.Count == 0)
				throw new ApiError("__trans_weapon_empty");
			JsonData items = J.Arr();
			while (can.Count > 0 && items.Count < 3)
			{
				int i = transRandom.Next(can.Count);
				items.Add(can[i]);
				can.RemoveAt(i);
			}
			return items;
		}

		/// <summary>
		/// A draw (ticketType 0: free for ContentPrice 3's Max draws a day, then diamonds rising by
		/// PriceInc up to PriceMax; 9: transcendence tickets; 38: one chance ticket).
		/// </summary>
		void WeaponTransGet(Call c)
		{
			Player p = c.Player;
			JsonData trans = Trans(p);
			JsonData price = tables.Row("ContentPrice", "Index", 3);
			int reset = J.Int(trans, "reset");
			int type = c.Int("ticketType");
			int asset = (int)ASSET.DIAMOND;
			long cost = 0;
			if (type == 9)
			{
				asset = (int)ASSET.WEAPON_TRANS_TICKET;
				cost = J.Long(tables.Row("CONST", "Const", reset == 1 ? "Transcendence_Usage_2" : "Transcendence_Usage_3"), "Value");
			}
			else if (type == 38)
			{
				asset = (int)ASSET.WEAPON_TRANS_CHANCE_TICKET;
				cost = 1;
			}
			else
			{
				if (reset >= J.Int(price, "Max") + J.Int(price, "BuyMax"))
					throw new ApiError("__over_max_count");
				if (reset >= J.Int(price, "Max"))
					cost = Math.Min(J.Int(price, "Price") + (reset - J.Int(price, "Max")) * J.Int(price, "PriceInc"), J.Int(price, "PriceMax"));
			}
			JsonData items = DrawTrans(p);
			Spend(p, asset, cost);
			trans["items"] = items;
			trans["reset"] = reset + 1;
			trans["date"] = Call.Now();
			c.Set("trans", trans);
			c.Set("remain", p.AssetAck(asset, cost));
		}

		/// <summary>New cards for today's draw, for ContentPrice 4's diamonds (rising by PriceInc a reroll).</summary>
		void WeaponTransRefresh(Call c)
		{
			Player p = c.Player;
			JsonData trans = Trans(p);
			JsonData price = tables.Row("ContentPrice", "Index", 4);
			int refresh = J.Int(trans, "refresh");
			long cost = Math.Min(J.Int(price, "Price") + J.Int(price, "PriceInc") * refresh, J.Int(price, "PriceMax"));
			JsonData items = DrawTrans(p);
			Spend(p, (int)ASSET.DIAMOND, cost);
			trans["items"] = items;
			trans["refresh"] = refresh + 1;
			c.Set("trans", trans);
			c.Set("remain", p.AssetAck((int)ASSET.DIAMOND, cost));
		}

		/// <summary>
		/// One transcendence grade more for a drawn weapon, at its ArmsTranscendence price for the
		/// grade it has (grade 6 weapons pay holy stones, the others diamonds); the card leaves the draw.
		/// </summary>
		void WeaponTransBuy(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("idx");
			JsonData trans = Trans(p);
			JsonData items = J.Has(trans, "items") ? trans["items"] : J.Arr();
			JsonData left = J.Arr();
			bool drawn = false;
			for (int i = 0; i < items.Count; i++)
			{
				if (J.Int(items[i]) == idx && !drawn)
					drawn = true;
				else
					left.Add(J.Int(items[i]));
			}
			JsonData inven = p.Map("weaponInven");
			if (!drawn || !inven.ContainsKey(idx.ToString()))
				throw new ApiError("__invalid_param");
			JsonData weapon = inven[idx.ToString()];
			int grade = J.Int(tables.Row("Arms", "ID", idx), "Grade");
			JsonData prices = tables.Row("ArmsTranscendence", "Grade", grade)["Price"];
			int g = J.Int(weapon, "_g");
			if (g >= prices.Count)
				throw new ApiError("__max_level");
			int asset = grade == (int)WEAPON_GRADE.Holy ? (int)ASSET.HOLY_STONE : (int)ASSET.DIAMOND;
			BigInteger cost = J.Int(prices[g]);
			Spend(p, asset, cost);
			weapon["_g"] = g + 1;
			trans["items"] = left;
			c.Set("trans", trans);
			c.Set("weapon", weapon);
			c.Set("remain", p.AssetAck(asset, cost));
		}
	}
}
