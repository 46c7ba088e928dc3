// Stand-in for the game server (online service): the accounts (one per device login, by its
// userKey) and the sessions. Accounts live in memory, and also as <userKey>.json files in a folder
// when one is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LitJson;

namespace GameServer
{
	/// <summary>One client socket's state; kept by id so _client_reconnect can resume it.</summary>
	public class Session
	{
		public string Id;
		public Player Player;
		/// <summary>tid -> reply, so a resent request (same tid) gets the same answer.</summary>
		public Dictionary<long, string> Replies = new Dictionary<long, string>();
		/// <summary>Sends a message the client did not ask for (a push) on the session's socket.</summary>
		public Action<string> Push;
	}

	public class Store
	{
		readonly object sync = new object();
		readonly string folder;
		readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
		readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		long nextUid;

		public Store(string folder)
		{
			this.folder = folder;
			if (folder == null)
				return;
			Directory.CreateDirectory(folder);
			foreach (string path in Directory.GetFiles(folder, "*.json"))
			{
				Player p = new Player(Path.GetFileNameWithoutExtension(path), JsonMapper.ToObject(File.ReadAllText(path)));
				players[p.UserKey] = p;
				nextUid = Math.Max(nextUid, long.Parse(p.Uid));
			}
		}

		public object Sync { get { return sync; } }

		/// <summary>The known sessions (for pushes to the players of a guild).</summary>
		public IEnumerable<Session> Sessions { get { return sessions.Values; } }

		/// <summary>The stored accounts (a guild's members, a player's card by nick).</summary>
		public IEnumerable<Player> Players { get { return players.Values; } }

		public Player Find(string userKey)
		{
			Player p;
			return !string.IsNullOrEmpty(userKey) && players.TryGetValue(userKey, out p) ? p : null;
		}

		/// <summary>A new account in its starting state (NewAccount.json) under a new userKey.</summary>
		public Player Create()
		{
			string key = Guid.NewGuid().ToString("N");
			JsonData account = JsonMapper.ToObject(Template());
			account["uid"] = (++nextUid).ToString();
			// The start of the first run (the rebirth's rates count from it while reborn.last is 0).
			account["created"] = Call.Now();
			Player p = new Player(key, account);
			players[key] = p;
			Save(p);
			return p;
		}

		/// <summary>Writes the account file (through J.Json: changes inside its members must reach it).</summary>
		public void Save(Player p)
		{
			if (folder != null)
				File.WriteAllText(Path.Combine(folder, p.UserKey + ".json"), J.Json(p.Account));
		}

		/// <summary>Forgets a withdrawn account and its file.</summary>
		public void Remove(Player p)
		{
			players.Remove(p.UserKey);
			if (folder != null)
				File.Delete(Path.Combine(folder, p.UserKey + ".json"));
		}

		public Session NewSession(Session s)
		{
			s.Id = Guid.NewGuid().ToString("N");
			sessions[s.Id] = s;
			return s;
		}

		/// <summary>The socket's session takes over a known one (its account and answered tids).</summary>
		public bool Resume(string id, Session s)
		{
			Session known;
			if (id == null || !sessions.TryGetValue(id, out known))
				return false;
			s.Id = known.Id;
			s.Player = known.Player;
			s.Replies = known.Replies;
			sessions[id] = s;
			return true;
		}

		static string Template()
		{
			using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("NewAccount.json"))
			using (StreamReader r = new StreamReader(s))
				return r.ReadToEnd();
		}
	}
}
