// Stand-in for the WebSocket client plugin (network library), Core.Utils.WebSocket: a working
// client on System.Net.WebSockets.ClientWebSocket. Connect() is stepped once per frame by its
// caller until IsConnected (open and receiving), IsClosed or Error; a background loop queues each
// received message (text or binary, read as UTF-8) and RecvString hands out one per call;
// SendString sends text frames in order.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utils
{
	public class WebSocket
	{
		private readonly Uri url;
		private readonly ClientWebSocket socket = new ClientWebSocket();
		private readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
		private readonly object sendLock = new object();
		private Task sending = Task.CompletedTask;
		private volatile string error;
		private volatile bool closed;
		private bool receiving;

		public WebSocket(Uri url)
		{
			this.url = url;
		}

		public bool IsConnected { get { return receiving && !closed && socket.State == WebSocketState.Open; } }
		public bool IsClosed { get { return closed; } }
		public string Error { get { return error; } }

		public IEnumerator Connect()
		{
			Task connect = null;
			try
			{
				connect = socket.ConnectAsync(url, CancellationToken.None);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			if (connect == null)
				yield break;
			while (!connect.IsCompleted)
				yield return null;
			if (connect.IsFaulted || connect.IsCanceled)
			{
				error = connect.Exception == null ? "connect canceled" : connect.Exception.GetBaseException().Message;
				yield break;
			}
			receiving = true;
			Task.Run(Receive);
		}

		private async Task Receive()
		{
			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			try
			{
				while (true)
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
					received.Enqueue(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
					message.SetLength(0);
				}
			}
			catch (Exception e)
			{
				if (!closed)
					error = e.Message;
			}
			closed = true;
		}

		public void SendString(string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			lock (sendLock)
			{
				sending = sending.ContinueWith(delegate(Task previous)
				{
					return socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
				}).Unwrap().ContinueWith(delegate(Task sent)
				{
					if (sent.IsFaulted && !closed)
						error = sent.Exception.GetBaseException().Message;
				});
			}
		}

		public string RecvString()
		{
			string message;
			return received.TryDequeue(out message) ? message : null;
		}

		public void Close()
		{
			closed = true;
			if (socket.State == WebSocketState.Open)
				socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None)
					.ContinueWith(delegate(Task t) { socket.Dispose(); });
			else
				socket.Dispose();
		}
	}
}
