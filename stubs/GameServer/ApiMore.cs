// Stand-in for the game server (online service): the other apis, in the order of the jobs
// (shared/notes/jobs.md). Apis without a handler answer "success" with their Ack's defaults.
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterMore()
		{
			handlers["_costume_buy"] = CostumeBuy;
			handlers["_costume_set"] = delegate(Call c) { Unit(c.Player, c.Int("charIdx"), false)["costume"] = c.Int("idx"); };
			handlers["_weapon_level_up"] = WeaponLevelUp;
			handlers["_deck_save"] = DeckSave;
			handlers["_hot_deal_get"] = delegate(Call c) { c.Set("hotDeal", J.Child(c.Player.Account, "hotDeal")); };
			handlers["_pvp_team_set"] = delegate(Call c) { J.Child(c.Player.Account, "pvp")["team"] = J.Has(c.Request, "team") ? c.Request["team"] : J.Arr(); };
		}

		/// <summary>A costume, paid as its Costume row says (PriceType is the asset, Price the amount).</summary>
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
			JsonData costume = J.Obj();
			costume["idx"] = idx;
			costume["ttl"] = 0;
			costume["buyDate"] = Call.Now();
			p.Map("costumeMap")[idx.ToString()] = costume;
			c.Set("remain", p.AssetAck(asset, price));
			c.Set("costume", costume);
		}

		/// <summary>The weapon at its new level, paid with the stones the client names.</summary>
		void WeaponLevelUp(Call c)
		{
			Player p = c.Player;
			string key = c.Int("idx").ToString();
			JsonData inven = p.Map("weaponInven");
			if (!inven.ContainsKey(key))
				throw new ApiError("__not_has_weapon");
			BigInteger stone = J.Big(c.Str("stone"));
			Spend(p, (int)ASSET.STONE, stone);
			inven[key]["_l"] = c.Int("level");
			c.Set("weapon", inven[key]);
			c.Set("stone", p.AssetAck((int)ASSET.STONE, stone));
		}

		/// <summary>Account.decks[idx] = Deck {name, items, _savedPets}.</summary>
		void DeckSave(Call c)
		{
			JsonData deck = J.Obj();
			deck["name"] = c.Str("name");
			deck["items"] = J.Has(c.Request, "items") ? c.Request["items"] : J.Obj();
			deck["_savedPets"] = J.Has(c.Request, "pets") ? c.Request["pets"] : J.Obj();
			c.Player.Map("decks")[c.Int("idx").ToString()] = deck;
		}
	}
}
