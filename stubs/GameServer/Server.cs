// Stand-in for the game server and CDN (online services): one Kestrel host on a loopback address
// that serves the client's WebSocket (any path, e.g. /api-event-socket) and the plain HTTP files
// (tables, maintenance, rankings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GameServer
{
	public class Server
	{
		public const string DefaultAddress = "127.0.0.1";
		public const int DefaultPort = 8080;
		/// <summary>The path of Global.Info.URL; the socket is answered on any path.</summary>
		public const string SocketPath = "/api-event-socket";

		WebApplication app;
		Cdn cdn;
		Api api;
		readonly List<WebSocket> sockets = new List<WebSocket>();

		/// <summary>http://address:port, also the cdn of the login reply and the S3 base.</summary>
		public string HttpBase { get; private set; }
		public string SocketUrl { get { return "ws" + HttpBase.Substring(4) + SocketPath; } }
		public string TablesDir { get; private set; }
		public Store Store { get; private set; }

		/// <summary>
		/// Starts the server; port 0 takes a free port (see HttpBase). tablesDir defaults to the
		/// data/tables folder above the working or program folder; accountsDir null keeps the
		/// accounts in memory.
		/// </summary>
		public static Server Start(string address, int port, string tablesDir, string accountsDir)
		{
			Server server = new Server();
			server.TablesDir = tablesDir ?? FindTables();
			server.cdn = new Cdn(server.TablesDir);
			server.Store = new Store(accountsDir);
			server.api = new Api(server.Store, new Tables(server.TablesDir));

			WebApplicationBuilder builder = WebApplication.CreateBuilder(new string[] { "--contentRoot", AppContext.BaseDirectory });
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls(string.Format("http://{0}:{1}", address, port));
			server.app = builder.Build();
			server.app.UseWebSockets();
			((IApplicationBuilder)server.app).Run(new RequestDelegate(server.Handle));
			server.app.StartAsync().GetAwaiter().GetResult();

			string bound = server.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			server.HttpBase = bound.TrimEnd('/');
			server.api.HttpBase = server.HttpBase;
			return server;
		}

		/// <summary>Closes the open client sockets at once, then stops the host.</summary>
		public void Stop()
		{
			lock (sockets)
			{
				foreach (WebSocket socket in sockets)
					socket.Abort();
			}
			app.StopAsync().GetAwaiter().GetResult();
			((IDisposable)app).Dispose();
		}

		async Task Handle(HttpContext ctx)
		{
			if (ctx.WebSockets.IsWebSocketRequest)
			{
				WebSocket socket = await ctx.WebSockets.AcceptWebSocketAsync();
				lock (sockets)
					sockets.Add(socket);
				await new Connection(api, socket).Run();
				lock (sockets)
					sockets.Remove(socket);
				return;
			}
			string body = api.RankFile(ctx.Request.Path.Value) ?? cdn.Get(ctx.Request.Path.Value);
			if (body == null)
			{
				ctx.Response.StatusCode = 404;
				return;
			}
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			await ctx.Response.WriteAsync(body);
		}

		static string FindTables()
		{
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string path = Path.Combine(dir.FullName, "data", "tables");
					if (Directory.Exists(path))
						return path;
				}
			}
			throw new DirectoryNotFoundException("data/tables not found; give --tables");
		}
	}
}
