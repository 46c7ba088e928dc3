// Stand-in for the game server and CDN (online services): the console entry.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// dotnet run --project stubs/GameServer [-- --address 127.0.0.1 --port 8080 --tables data/tables --accounts DIR]
	/// Each setting also comes from the environment: GAMESERVER_ADDRESS, GAMESERVER_PORT,
	/// GAMESERVER_TABLES, GAMESERVER_ACCOUNTS. Without --accounts the accounts live in memory only.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string address = Setting(args, "address", Server.DefaultAddress);
			int port = int.Parse(Setting(args, "port", Server.DefaultPort.ToString()));
			string tables = Setting(args, "tables", null);
			string accounts = Setting(args, "accounts", null);

			Server server = Server.Start(address, port, tables, accounts);
			Console.WriteLine("GameServer: {0} (socket {1}), tables {2}", server.HttpBase, server.SocketUrl, server.TablesDir);

			ManualResetEvent quit = new ManualResetEvent(false);
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				quit.Set();
			};
			// kill's SIGTERM too (the web host's own handler only stops the host, not this wait).
			PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, delegate(PosixSignalContext e)
			{
				e.Cancel = true;
				quit.Set();
			});
			quit.WaitOne();
			term.Dispose();
			server.Stop();
			return 0;
		}

		static string Setting(string[] args, string name, string fallback)
		{
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--" + name)
					return args[i + 1];
			}
			string env = Environment.GetEnvironmentVariable("GAMESERVER_" + name.ToUpperInvariant());
			return string.IsNullOrEmpty(env) ? fallback : env;
		}
	}
}
