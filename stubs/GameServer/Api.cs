// Stand-in for the game server (online service): decodes what ApiTrans sends (AES + zlib + JSON
// with the client's own Core.Utils classes), runs the api and answers with the reply JSON (plain
// text, which the client also reads). No game rules: a handler answers "success" with the fields
// the client reads, computed from the request and the stored account, and stores what changed.
using System;
using System.Collections.Generic;
using App.Net;
using Core.Utils;
using LitJson;

namespace GameServer
{
	/// <summary>A failed request: the result code the client gets.</summary>
	public class ApiError : Exception
	{
		public ApiError(string code) : base(code) { }
	}

	/// <summary>One request being answered.</summary>
	public class Call
	{
		public Session Session;
		public string Api;
		public long Tid;
		public string Json;
		public JsonData Request;
		public JsonData Reply;
		public Type AckType;

		/// <summary>The request as its client class, e.g. c.Req&lt;PcLevelUp.Req&gt;().</summary>
		public T Req<T>()
		{
			return NJson.Decode<T>(Json);
		}

		/// <summary>Request fields by name (some Req classes have no parameterless constructor).</summary>
		public int Int(string name) { return J.Int(Request, name); }
		public long Long(string name) { return J.Long(Request, name); }
		public string Str(string name) { return J.Has(Request, name) ? J.Str(Request[name]) : null; }

		/// <summary>The account of the session; a request before login gets __expired_session.</summary>
		public Player Player
		{
			get
			{
				if (Session.Player == null)
					throw new ApiError("__expired_session");
				return Session.Player;
			}
		}

		/// <summary>Sets a reply field; the name must be a field of the api's Ack class.</summary>
		public void Set(string name, object value)
		{
			if (AckType != null && AckType.GetField(name) == null)
				throw new InvalidOperationException(AckType.FullName + " has no field " + name);
			Reply[name] = J.From(value);
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}

	public partial class Api
	{
		delegate void Handler(Call c);

		readonly Store store;
		readonly Tables tables;
		readonly Dictionary<string, Handler> handlers = new Dictionary<string, Handler>();

		/// <summary>This server's http://address:port: the cdn of the login reply.</summary>
		public string HttpBase;

		public Api(Store store, Tables tables)
		{
			this.store = store;
			this.tables = tables;
			RegisterLogin();
			RegisterStage();
			RegisterMore();
			RegisterHeroes();
			RegisterWeapons();
			RegisterShop();
			RegisterMeta();
			RegisterPets();
			RegisterPlanet();
			RegisterKingdom();
			RegisterGuild();
			RegisterDungeon();
			RegisterPvP();
			RegisterMyth();
			RegisterRaid();
			RegisterReforge();
			RegisterEvents();
		}

		/// <summary>
		/// One message from the client; returns the reply text. A repeated tid (the client's
		/// resend after a timeout) gets the first answer again.
		/// </summary>
		public string Handle(Session session, string text)
		{
			string json;
			JsonData req;
			try
			{
				json = text.TrimStart().StartsWith("{") ? text : Zlib.UnZip(Aes128.Inst.DecryptText(text, Keys.Net));
				req = JsonMapper.ToObject(json);
			}
			catch (Exception e)
			{
				// Not a message of the client's: no answer (the client would resend it).
				Console.Error.WriteLine("GameServer: unreadable message: {0}", e.Message);
				return null;
			}
			long tid = J.Long(req, "tid");
			lock (store.Sync)
			{
				string cached;
				if (tid > 0 && session.Replies.TryGetValue(tid, out cached))
					return cached;
				string reply = Run(session, req, json).ToJson();
				if (tid > 0)
				{
					if (session.Replies.Count > 200)
						session.Replies.Clear();
					session.Replies[tid] = reply;
				}
				return reply;
			}
		}

		JsonData Run(Session session, JsonData req, string json)
		{
			Call c = new Call();
			c.Session = session;
			c.Api = J.Has(req, "api") ? J.Str(req["api"]) : null;
			c.Tid = J.Long(req, "tid");
			c.Json = json;
			c.Request = req;
			c.AckType = AckType(c.Api);
			c.Reply = DefaultAck(c.AckType);
			c.Reply["tid"] = c.Tid;
			c.Reply["api"] = c.Api;
			c.Reply["result"] = "success";
			try
			{
				Handler h;
				if (c.Api != null && handlers.TryGetValue(c.Api, out h))
					h(c);
				if (session.Player != null)
					store.Save(session.Player);
			}
			catch (ApiError e)
			{
				c.Reply["result"] = e.Message;
			}
			catch (Exception e)
			{
				// A request the handler cannot read: an error answer, and the cause on the console.
				Console.Error.WriteLine("GameServer: {0} tid {1}: {2}", c.Api, c.Tid, e);
				c.Reply["result"] = "__invalid_request";
			}
			return c.Reply;
		}

		/// <summary>The Ack's fields as a new Ack object has them (null members stay null).</summary>
		static JsonData DefaultAck(Type ackType)
		{
			if (ackType == null)
				return J.Obj();
			return JsonMapper.ToObject(NJson.Encode(Activator.CreateInstance(ackType)));
		}

		static Type AckType(string api)
		{
			Type t;
			return api != null && AckTypes.TryGetValue(api, out t) ? t : typeof(AckBase);
		}

		/// <summary>_queue_process: each sub-request answered on its own, replies as text by tid.</summary>
		void QueueProcess(Call c)
		{
			JsonData pAck = J.Obj();
			JsonData list = J.Has(c.Request, "pList") ? c.Request["pList"] : null;
			for (int i = 0; list != null && i < list.Count; i++)
			{
				JsonData sub = list[i];
				JsonData reply = Run(c.Session, sub, sub.ToJson());
				pAck[J.Long(sub, "tid").ToString()] = reply.ToJson();
			}
			c.Set("pAck", pAck);
		}
	}
}
