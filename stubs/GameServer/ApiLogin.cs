// Stand-in for the game server (online service): session, login and account apis.
using App.Enum;
using App.Net;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		/// <summary>_heart_beat's eventVersion equals _event_get's version, so the client asks once.</summary>
		const int EventVersion = 1;

		void RegisterLogin()
		{
			handlers["_queue_process"] = QueueProcess;
			handlers["_client_login"] = ClientLogin;
			handlers["_client_reconnect"] = ClientReconnect;
			handlers["_heart_beat"] = HeartBeat;
			handlers["_device_login"] = DeviceLogin;
			handlers["_user_login"] = DeviceLogin;
			handlers["_platform_auth_get"] = PlatformAuthGet;
			handlers["_account_get"] = AccountGet;
			handlers["_tutorial_set"] = TutorialSet;
			handlers["_push_key_set"] = delegate(Call c) { c.Player.Account["agreement"] = 1; };
		}

		/// <summary>
		/// A new session on this socket; uid 1 when the userKey names a stored account (the client
		/// then asks for it), else 0 (the client logs the device in first). agreement is 1 once the
		/// account has agreed to the terms: the terms panel's confirm sends _push_key_set, the only
		/// request that follows the agreement.
		/// </summary>
		void ClientLogin(Call c)
		{
			ClientLogin.Req req = c.Req<ClientLogin.Req>();
			store.NewSession(c.Session);
			c.Session.Player = store.Find(req.userKey);
			c.Session.Replies.Clear();

			c.Set("session", c.Session.Id);
			c.Set("uid", c.Session.Player != null ? 1L : 0L);
			c.Set("table", Cdn.TableVersion);
			c.Set("language", string.IsNullOrEmpty(req.language) ? "EN" : req.language);
			c.Set("cdn", HttpBase);
			c.Set("serverTime", Call.Now());
			c.Set("agreement", c.Session.Player != null ? J.Int(c.Session.Player.Account, "agreement") : 0);
			JsonData etc = J.Obj();
			etc["email"] = string.Empty;
			c.Set("etc", etc);
		}

		/// <summary>The socket takes over a known session (its account and its answered tids).</summary>
		void ClientReconnect(Call c)
		{
			if (!store.Resume(c.Req<ClientReconnect.Req>().session, c.Session))
				throw new ApiError("__expired_session");
			c.Set("serverTime", Call.Now());
		}

		/// <summary>
		/// The new mail since the account's last heartbeat (inboxSeen: the last mail gid answered):
		/// its count (the client then shows the mail badge), and whether a guild gift (category 15,
		/// 16) is among it (the client then reloads the inbox).
		/// </summary>
		void HeartBeat(Call c)
		{
			int count = 0;
			bool gift = false;
			if (c.Session.Player != null)
			{
				JsonData acc = c.Session.Player.Account;
				long seen = J.Long(acc, "inboxSeen");
				foreach (JsonData mail in Inbox(c.Session.Player))
				{
					if (J.Long(mail, "gid") <= seen || J.Int(mail, "state") != 1)
						continue;
					count++;
					gift |= J.Int(mail, "category") == 15 || J.Int(mail, "category") == 16;
				}
				acc["inboxSeen"] = J.Long(acc, "nextMail");
			}
			c.Set("serverTime", Call.Now());
			c.Set("inbox", count);
			c.Set("eventVersion", EventVersion);
			c.Set("guildGiftInboxCheck", gift);
		}

		/// <summary>_device_login and _user_login: a new account, bound to this session at once.</summary>
		void DeviceLogin(Call c)
		{
			Player p = store.Create();
			c.Session.Player = p;
			c.Set("uid", long.Parse(p.Uid));
			c.Set("userKey", p.UserKey);
		}

		/// <summary>No platform account is known here: uid 0 makes the client log the device in.</summary>
		void PlatformAuthGet(Call c)
		{
			c.Set("authType", c.Req<PlatformAuthGet.Req>().authType);
			c.Set("uid", 0L);
			c.Set("nick", string.Empty);
			c.Set("level", 0);
		}

		void AccountGet(Call c)
		{
			c.Set("account", c.Player.Account);
			c.Set("season", Season());
		}

		void TutorialSet(Call c)
		{
			JsonData list = J.Has(c.Player.Account, "tutorial") ? c.Player.Account["tutorial"] : null;
			if (list == null || !list.IsArray)
				c.Player.Account["tutorial"] = list = J.Arr();
			list.Add(c.Req<TutorialSet.Req>().idx);
			c.Set("boxID", 0);
		}

		/// <summary>
		/// The guild season: the running week (numbered from 1970, the same for everyone; it ends
		/// at end). It collects candy for CONST Guild_Season_Collect_Time seconds from its begin,
		/// calculates for Guild_Season_Calc_Time seconds more and pays its rewards until its end.
		/// next is the time the state changes next (the client counts down to it while collecting
		/// and calculating, and to end in the reward time).
		/// </summary>
		JsonData Season()
		{
			long now = Call.Now();
			long begin = now - now % 604800;
			long calc = begin + Const("Guild_Season_Collect_Time");
			long reward = calc + Const("Guild_Season_Calc_Time");
			JsonData s = J.Obj();
			s["idx"] = (int)(now / 604800);
			s["begin"] = begin;
			s["end"] = begin + 604800;
			s["mimic"] = begin;
			s["next"] = now < calc ? calc : (now < reward ? reward : begin + 604800);
			s["state"] = (int)(now < calc ? GUILD_SEASON_STATE.COLLECT : (now < reward ? GUILD_SEASON_STATE.CALCULATING : GUILD_SEASON_STATE.REWARD));
			return s;
		}
	}
}
