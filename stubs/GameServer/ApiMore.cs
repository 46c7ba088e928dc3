// Stand-in for the game server (online service): the other apis.
// Apis without a handler answer "success" with their Ack's defaults.
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterMore()
		{
			handlers["_deck_save"] = DeckSave;
			handlers["_hot_deal_get"] = delegate(Call c) { c.Set("hotDeal", J.Child(c.Player.Account, "hotDeal")); };
			handlers["_pvp_team_set"] = delegate(Call c) { J.Child(c.Player.Account, "pvp")["team"] = J.Has(c.Request, "team") ? c.Request["team"] : J.Arr(); };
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
