namespace App.Data
{
	/// <summary>
	/// One asset of the user (gold, diamonds, karma, tickets, guild gold...). The server sends totals
	/// and changes as decimal strings (App.Net.Asset.value / cost); every change is reported to the
	/// user's AssetEvt listeners.
	/// </summary>
	public class Asset
	{
		protected App.Enum.ASSET type;
		protected Core.BigInt.BigInteger value;

		public Asset(App.Enum.ASSET type, Core.BigInt.BigInteger value)
		{
			this.type = type;
			this.value = value;
		}

		public Core.BigInt.BigInteger Value
		{
			get { return value; }
		}

		/// <summary>
		/// Takes the total the server holds (App.Net.Asset.value).
		/// </summary>
		public void SetCost(string total)
		{
			value = new Core.BigInt.BigInteger(total);
			Global.Data.User.OnAsset(type, value);
		}

		/// <summary>
		/// Adds a change made on the client or reported by the server (a negative cost spends).
		/// </summary>
		public void Calculator(Core.BigInt.BigInteger cost, string reason = null)
		{
			value = value + cost;
			Global.Data.User.OnAsset(type, value);
		}

		public void Calculator(string cost, string reason = null)
		{
			Calculator(new Core.BigInt.BigInteger(cost), reason);
		}

		public bool CheckCost(Core.BigInt.BigInteger cost)
		{
			return value >= cost;
		}
	}
}
