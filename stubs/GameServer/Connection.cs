// Stand-in for the game server (online service): one client socket. Text or binary frames are
// read as UTF-8 text; each message is answered in order with one text frame.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	public class Connection
	{
		readonly Api api;
		readonly WebSocket socket;
		readonly Session session = new Session();

		public Connection(Api api, WebSocket socket)
		{
			this.api = api;
			this.socket = socket;
			session.Push = Send;
		}

		/// <summary>One text frame; replies and pushes (from other sessions' requests) take turns.</summary>
		void Send(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			lock (socket)
			{
				if (socket.State == WebSocketState.Open)
					socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
			}
		}

		public async Task Run()
		{
			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			try
			{
				while (socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
						break;
					}
					message.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage)
						continue;
					string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
					message.SetLength(0);

					string reply = api.Handle(session, text);
					if (reply != null)
						Send(reply);
				}
			}
			catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
			{
				// The client went away; its session stays for _client_reconnect.
			}
		}
	}
}
