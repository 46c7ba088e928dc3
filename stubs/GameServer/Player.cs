// Stand-in for the game server (online service): one stored account, kept as the JSON of the
// client's App.Net.Account (the wire names), so replies hand its parts out as they are.
using System.Numerics;
using LitJson;

namespace GameServer
{
	public class Player
	{
		public readonly string UserKey;
		public readonly JsonData Account;

		public Player(string userKey, JsonData account)
		{
			UserKey = userKey;
			Account = account;
		}

		public string Uid { get { return J.Str(Account["uid"]); } }

		/// <summary>Account._assets["idx"]: a decimal text; absent reads as 0.</summary>
		public BigInteger Asset(int idx)
		{
			JsonData assets = J.Child(Account, "_assets");
			string key = idx.ToString();
			return J.Has(assets, key) ? J.Big(J.Str(assets[key])) : BigInteger.Zero;
		}

		public void SetAsset(int idx, BigInteger value)
		{
			J.Child(Account, "_assets")[idx.ToString()] = J.Text(value < 0 ? BigInteger.Zero : value);
		}

		/// <summary>Adds (or with a negative amount, takes) and returns the new value.</summary>
		public BigInteger AddAsset(int idx, BigInteger amount)
		{
			SetAsset(idx, Asset(idx) + amount);
			return Asset(idx);
		}

		/// <summary>App.Net.Asset {idx, value, cost}: the value now held and what was spent or gained.</summary>
		public JsonData AssetAck(int idx, BigInteger cost)
		{
			JsonData a = J.Obj();
			a["idx"] = idx;
			a["value"] = J.Text(Asset(idx));
			a["cost"] = J.Text(cost);
			return a;
		}

		/// <summary>A map member of the account ("characters", "helpers", "weaponInven"...).</summary>
		public JsonData Map(string name)
		{
			return J.Child(Account, name);
		}
	}
}
