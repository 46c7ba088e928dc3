// Stand-in for the game server (online service): the keys it shares with the client.
namespace GameServer
{
	/// <summary>
	/// The client's own placeholder keys, copied as they stand in the code: reading them needs an
	/// ApiTrans or a Table.Manager object, whose constructors touch the client's globals
	/// (Global, the persistent data folder). Change them here and there together.
	/// </summary>
	public static class Keys
	{
		/// <summary>ApiTrans.NetKey: every socket message.</summary>
		public const string Net = "REPLACE_WITH_NET_KEY";

		/// <summary>Table.Manager's Aes128Info: Version.{n}.bin and the table files.</summary>
		public const string TableKey = "YOUR_AES128_KEY";
		public const string TableIV = "YOUR_AES128_IV";
	}
}
