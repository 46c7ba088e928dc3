/*
 * Holds the client's copy of the player's guild and wraps each guild server call in a request and
 * reply pair. A public method builds a request, stores the caller's OnRecv callback in the
 * request's Tags, and pushes it through ApiTrans with a matching protected ...Ack handler. Each
 * handler casts Tags back to OnRecv, turns any non-"success" result into an exception for the
 * callback, decodes the JSON reply, and updates the cached guild data, the global user fields or
 * assets. Get is the central reload: it only goes to the server while bRefreshInfo is set, and
 * several handlers set that flag and then call Get. Chat is pulled incrementally from lastMid,
 * de-duplicated by message id, sorted and capped, while leaving the guild on any path goes through
 * Init, which clears this state and raises the QUIT member notification.
 */
#pragma warning disable 0219
namespace App.Data
{
	public class Guild
	{
		/// <summary>
		/// Callback shape shared by the requests here: ex is null on success, and pAck carries the
		/// decoded reply when the handler has one; some success paths call it with null alone, so
		/// pAck can be null even when ex is null.
		/// </summary>
		public delegate void OnRecv(System.Exception ex, App.Net.AckBase pAck = null);
		// Event ==================================================================================
		public delegate void OnUpdateDataDelegatee();
		public event OnUpdateDataDelegatee UpdateDataEvt;

		/// <summary>
		/// Invoked at the end of each successful GetAck, after Data and the global user fields have
		/// been replaced; the null check lets it run with no subscribers.
		/// </summary>
		public void OnUpdateData()
		{
			if (UpdateDataEvt != null)
			{
				UpdateDataEvt();
			}
		}

		public delegate void OnChatRecvDelegatee();
		/// <summary>
		/// ChatAck raises this only when at least one new message other than EDIT_INFO was added to
		/// the chat list.
		/// </summary>
		public event OnChatRecvDelegatee ChatRecvEvt;

		public void OnChatRecv()
		{
			if (ChatRecvEvt != null)
			{
				ChatRecvEvt();
			}
		}

		public delegate void OnMemNotifyDelegatee(App.Enum.GUILD_MEM_GRD grade);
		public event OnMemNotifyDelegatee MemNotifyEvt;

		/// <summary>
		/// Init raises this with QUIT, and ApproveRecv raises it with APPROVE once the guild reload
		/// for a newly approved member has answered without error.
		/// </summary>
		public void OnMemNotify(App.Enum.GUILD_MEM_GRD grade)
		{
			if (MemNotifyEvt != null)
			{
				MemNotifyEvt(grade);
			}
		}
		// ========================================================================================
		
		protected bool visible;
		/// <summary>
		/// Setting true forces a server reload by raising bRefreshInfo before calling Get; setting
		/// false only stores the flag. ChatAck also reads this, so a reload triggered by chat only
		/// runs while the guild view is visible.
		/// </summary>
		public bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				if (visible)
				{
					bRefreshInfo = true;
					Get(null);
				}
			}
		}
		/// <summary>
		/// Gate for Get: while false, Get answers its callback at once without a request. Get
		/// clears it before sending; Init, Visible, JoinAck on approval, EditMemAck, and ChatAck
		/// for newer messages whose type is not in pIgnoreEvt set it again.
		/// </summary>
		protected bool bRefreshInfo = true;

		protected Net.Guild data;
		public App.Net.Guild Data { get { return data; } }

		/// <summary>
		/// Id of the newest chat message held; GetChatList asks the server for messages relative to
		/// it, and ChatAck moves it to the last message after sorting.
		/// </summary>
		protected string lastMid;

		/// <summary>
		/// Reused search request, so FindNext continues from the name and page number that
		/// FindFirst set.
		/// </summary>
		protected App.Net.GuildList.Req pListReq = new App.Net.GuildList.Req();
		/// <summary>
		/// Search results keyed by page number, filled by ListAck and cleared by FindFirst.
		/// </summary>
		protected System.Collections.Generic.Dictionary<int, App.Net.GuildList.ItemList> findMap = new System.Collections.Generic.Dictionary<int, App.Net.GuildList.ItemList>();
		protected string localFile = System.String.Empty;

		protected App.Net.GuildChatList.ChatList chatList = new App.Net.GuildChatList.ChatList();
		/// <summary>
		/// Ids of messages already merged, so a message returned by overlapping chat fetches is
		/// added to chatList only once.
		/// </summary>
		protected System.Collections.Generic.Dictionary<string, bool> chatMap = new System.Collections.Generic.Dictionary<string, bool>();
		
		/// <summary>
		/// Message types that do not trigger a guild reload when they arrive in a direction 1 chat
		/// fetch; the constructor puts JOIN_REQ and TEXT here.
		/// </summary>
		protected System.Collections.Generic.Dictionary<App.Enum.GUILD_MSG_TYPE, bool> pIgnoreEvt;
		/// <summary>
		/// The lastMid of the chat request in flight; GetChatList skips sending while it equals
		/// lastMid, and ChatAck's finally block resets it so the next call can send.
		/// </summary>
		protected string sendMid = System.String.Empty;
		
		protected App.Net.Guild.Season season;
		private int contributionRankSeason;
		/// <summary>
		/// Previous season's contribution ranking and the season index it was stored for, reused by
		/// GetContributionLastWeekRank.
		/// </summary>
		private App.Net.StringMap<App.Net.GuildContribution.Ack.Data> contributionLastWeekRanks;
		public App.Net.StringMap<App.Net.GuildContribution.Ack.Data> contributionNowRanks;
		private bool guildContributionListRefresh = true;
		/// <summary>
		/// Season index the cached current ranking was fetched for; when Season.idx differs,
		/// GetNowContribution fetches again.
		/// </summary>
		private int nowSeason;
		/// <summary>
		/// Time in seconds from Global.Utils.Secs of the last current-ranking request;
		/// GetNowContribution fetches again once 600 seconds have passed.
		/// </summary>
		public double guildContributionRefreshTime;
		public double guildRefreshBtnTime;
		
		/// <summary>
		/// Purchase counts per shop idx; null until SetGuildShopInfo runs, and the count getter
		/// treats null as zero purchases.
		/// </summary>
		private System.Collections.Generic.List<App.Net.GuildShopInfo.Ack.Item> guildShopInfo;
		/// <summary>
		/// Guild gold asset, created with a value of 0 by InitGuildGold; GoldenBellAck updates it
		/// when a bell is paid in GUILD_GOLD.
		/// </summary>
		private Asset guildGold;

		public Guild()
		{
			pIgnoreEvt = new System.Collections.Generic.Dictionary<App.Enum.GUILD_MSG_TYPE, bool>();
			pIgnoreEvt[App.Enum.GUILD_MSG_TYPE.JOIN_REQ] = true;
			pIgnoreEvt[App.Enum.GUILD_MSG_TYPE.TEXT] = true;
		}

		/// <summary>
		/// Resets membership state, here and in Global.Data.User and Global.Info, to the not-joined
		/// form. It runs on a __guild_not_joined result, after leaving, on a QUIT member push, and
		/// when a QUIT chat message names this user. bRefreshInfo is set so the next Get reloads.
		/// </summary>
		protected void Init()
		{
			chatList.Clear();
			chatMap.Clear();
			Global.Data.User.Guild = 0;
			Global.Data.User.GuildUUID = System.String.Empty;
			data = null;
			lastMid = System.String.Empty;
			Global.Info.GuildMid = System.String.Empty;
			bRefreshInfo = true;
			LastImpeach = 0;
			Global.Info.ResetGuild();

			// Raised after the fields are cleared, so listeners already see the not-joined values.
			OnMemNotify(App.Enum.GUILD_MEM_GRD.QUIT);
			
			InitGuildGold();
		}

		/// <summary>
		/// Only __guild_not_joined changes state here; any other result is left to the caller.
		/// </summary>
		protected void CheckAckResult(string result)
		{
			if (result == "__guild_not_joined")
			{
				Init();
			}
		}

		public App.Net.Guild.Season Season
		{
			set { season = value; }
			get { return season; }
		}
		// 길드 미미크가 사용이 가능한지 판단.
		public bool IsEnableMimic(int stageNo)
		{
			try
			{
				// A stage at or below the user's NowMax gets no mimic, so only stages beyond that
				// value qualify.
				if (stageNo <= Global.Data.User.NowMax)
				{
					return false;
				}
				// Needs both the season set by MimicCandyAck and the guild set by GetAck.
				if (season == null || data == null)
				{
					return false;
				}
				// 유저.길드가_미가입이라면 아니다
				if (Global.Data.User.Guild == 0)
				{
					return false;
				}
				// 해당 스테이지에 미미크 사탕이 없다면 아니다
				if (!Global.Data.User.StageReward.ContainsKey(stageNo)
					|| Global.Data.User.StageReward[stageNo].MimicCandy == 0)
				{
					return false;
				}

				// Seconds from Global.Utils.Secs, compared with season.end below.
				var now = Global.Utils.Secs();

				switch (GetSeasonState())
				{
						// 수집 기간에는 현재 길드에 가입한 유저만 사용 가능
					case App.Enum.GUILD_SEASON_STATE.COLLECT:
						// With season.end 1000 and now 999, a user whose Mimic gid equals Guild
						// gets true; at now 1000 the result is false.
						return now < season.end && Global.Data.User.Mimic == Global.Data.User.Guild;
						// 계산중일때는 사용불가
					case App.Enum.GUILD_SEASON_STATE.CALCULATING:
						return false;
						// 보상 기간에는 길드에 가입 한 유저만 사용 가능
					case App.Enum.GUILD_SEASON_STATE.REWARD:
						// In REWARD the mimic is usable only after season.end has passed, and at
						// that point the user's Mimic is set to the current guild; before
						// season.end the result is false.
						if (season.end < now)
						{
							Global.Data.User.Mimic = Global.Data.User.Guild;
						}
						return (season.end < now);
				}
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}

			// Reached for any season state not listed in the switch and after a caught exception.
			return false;
		}

		//길드원이지만 미미크 보상 미받음(길원초기화 or 보상획득)
		public bool IsMimicReward { get; set; }

		//길드원이지만 시즌에 미미크 보상받을수있는 조건인지
		public bool EnableMimicReward
		{
			get
			{
				// A reward already taken gives false before any lookup. Otherwise the user's own
				// entry must exist in Data.joins and carry a candy map, which MimicCandyAck fills.
				if (IsMimicReward == true)
				{
					return false;
				}

				App.Net.Guild.Join userGuildNum = Global.Data.Guild.Data.joins.Find(x => x.uuid == Global.Data.User.GuildUUID);
				if (userGuildNum == null)
				{
					return false;
				}

				if (userGuildNum.candy == null)
				{
					return false;
				}

				return true;
			}

		}
		
		//임페치 대상
		public long LastImpeach { get; set; }

		public App.Enum.GUILD_SEASON_STATE GetSeasonState()
		{
			// Reads season directly, so season must be set before the call; IsEnableMimic checks
			// it first.
			return (App.Enum.GUILD_SEASON_STATE)season.state; 
		} 

		public void FindFirst(string name, OnRecv onRecv)
		{
			try
			{
				// A new search always restarts at page 1; findMap is cleared after the request is
				// queued, and ListAck stores each page under pListReq.pageNo.
				pListReq.name = name;
				pListReq.pageNo = 1;
				pListReq.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(pListReq, this.ListAck);
				findMap.Clear();
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		public void FindNext(OnRecv onRecv)
		{
			try
			{
				// pageNo is advanced on the shared request before sending, so FindPageNo and
				// FindList move to the new page before the reply arrives, and stay there if the
				// send fails; after FindFirst and two FindNext calls the page is 3.
				pListReq.pageNo++;
				pListReq.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(pListReq, this.ListAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		public int FindPageNo { get { return pListReq.pageNo; } }
		public App.Net.GuildList.ItemList GetFindList(int pageNo)
		{
			try
			{
				// Returns null for a page not yet received.
				if (findMap.ContainsKey(pageNo))
				{
					return findMap[pageNo];
				}
				return null;
			}
			catch (System.Exception)
			{
				return null;
			}
		}
		public App.Net.GuildList.ItemList FindList { get { return GetFindList(FindPageNo); } }
		protected void ListAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					onRecv(new System.Exception(result));
					return;
				}
				App.Net.GuildList.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildList.Ack>(reply);
				// The page is stored under pListReq.pageNo as it is when the reply is handled, not
				// under a page number carried by the reply.
				findMap[pListReq.pageNo] = ack.iList;
				onRecv(null, ack);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void SummaryReq(System.Int64 gid, OnRecv onRecv)
		{
			try
			{
				App.Net.GuildSummary.Req req = new App.Net.GuildSummary.Req(gid);
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, SummaryAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void SummaryAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					onRecv(new System.Exception(result));
					return;
				}
				App.Net.GuildSummary.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildSummary.Ack>(reply);
				// Sorts the summary's member list by level before the caller sees it; the cached
				// Data is not touched.
				ack.guild.joins.SortByLv(ack.guild);
				onRecv(null, ack);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void OpenReq(App.Net.GuildOpen.Req req, OnRecv onRecv)
		{
			try
			{
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, OpenAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void OpenAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					onRecv(new System.Exception(result));
					return;
				}
				App.Net.GuildOpen.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildOpen.Ack>(reply);
				// On success the diamond balance is set from the server's remaining value, and Get
				// then answers the caller, with a request only if bRefreshInfo is set.
				Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(ack.remain.value);
				// The cost is converted to Int64, then to float for Mathf.Abs, then to double, so
				// a negative cost is logged to Firebase Analytics as a positive spend.
				Firebase.Analytics.FirebaseAnalytics.LogEvent(
					Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
					new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "GuildOpen"),
					new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, (App.Enum.ASSET.DIAMOND).ToString()),
					new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (double)UnityEngine.Mathf.Abs((float)System.Convert.ToInt64(ack.remain.cost))));

				Get(onRecv);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public bool IsJoinReq(System.Int64 gid)
		{
			try
			{
				// WaitGuild maps a guild id to an expiry time in seconds, set by JoinAck; the
				// request counts as pending only while now is before that time.
				if (Global.Data.User.WaitGuild.ContainsKey(gid) == false)
				{
					return false;
				}
				System.Int64 expired = Global.Data.User.WaitGuild[gid];
				System.Int64 now = Global.Utils.Secs();
				return (now < expired);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				return false;
			}
		}
		public void Join(System.Int64 gid, OnRecv onRecv)
		{
			try
			{
				App.Net.GuildJoin.Req req = new App.Net.GuildJoin.Req(gid);
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, JoinAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void JoinAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					onRecv(new System.Exception(result));
					return;
				}
				App.Net.GuildJoin.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildJoin.Ack>(reply);
				// APPROVE means the join took effect at once, so the guild is reloaded and the
				// callback gets its answer from Get.
				if (ack.grade == (int)App.Enum.GUILD_MEM_GRD.APPROVE)
				{
					bRefreshInfo = true;
					Get(onRecv);
				}
				else
				{
					// For any other grade the request is pending: with now at 1,000,000 the entry
					// for gid expires at 1,259,200, and the callback is called with no ack. The
					// gid comes from the original request object.
					App.Net.GuildJoin.Req sugarReq = (App.Net.GuildJoin.Req)reqBase;
					App.Net.StringMap<System.Int64> waitGuild = Global.Data.User.WaitGuild;
					waitGuild[sugarReq.gid] = Global.Utils.Secs() + 259200L;
					onRecv(null);
				}
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void OnMemNotify(App.Net.GuildMemNotify.Ack notify)
		{
			try
			{
				// A server push about this user's membership: APPROVE sets the guild id, drops all
				// pending join requests and reloads, raising MemNotifyEvt through ApproveRecv;
				// QUIT resets through Init; other grades are ignored.
				switch ((App.Enum.GUILD_MEM_GRD)notify.grade)
				{
					case App.Enum.GUILD_MEM_GRD.APPROVE:
						// 나를 승인했다면 자동 전환
						Global.Data.User.Guild = notify.gid;
						Global.Data.User.WaitGuild.Clear();
						Get(ApproveRecv);
						break;
					case App.Enum.GUILD_MEM_GRD.QUIT:
						Init();
						break;
				}
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
		}
		protected void ApproveRecv(System.Exception ex, App.Net.AckBase pAck = null)
		{
			try
			{
				// A failed reload is logged and no APPROVE event is raised.
				if (ex != null)
				{
					Core.Utils.AppLogger.OnException(ex);
					return;
				}
				OnMemNotify(App.Enum.GUILD_MEM_GRD.APPROVE);
			}
			catch (System.Exception ex1)
			{
				Core.Utils.AppLogger.OnException(ex1);
			}
		}
		public void Get(OnRecv onRecv)
		{
			try
			{
				// While a request is pending bRefreshInfo is already false, so repeated calls
				// answer at once with no ack.
				if (bRefreshInfo == false)
				{
					if (onRecv != null)
					{
						onRecv(null);
					}
					return;
				}
				// Built with 0; GetAck copies the reply's version onto this request object.
				App.Net.GuildGet.Req req = new App.Net.GuildGet.Req(0);
				bRefreshInfo = false;
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.Push(req, GetAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				// If building or sending throws, the exception is logged and the callback is
				// called with no exception and no ack.
				if (onRecv != null)
				{
					onRecv(null);
				}
			}
		}
		protected void GetAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				// Runs before the success test so a __guild_not_joined reply resets membership
				// before the caller hears the error.
				CheckAckResult(result);
				if (result != "success")
				{
					if (onRecv != null)
					{
						onRecv(new System.Exception(result));
					}
					return;
				}
				App.Net.GuildGet.Req req = (App.Net.GuildGet.Req)reqBase;
				App.Net.GuildGet.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildGet.Ack>(reply);
				Global.Data.User.Guild = ack.guild.gid;
				Global.Data.User.Mimic = ack.mimicGid;
				Global.Data.User.GuildUUID = ack.uuid;
				req.version = ack.version;
				// Taken before data is overwritten, so only the first load after start or Init
				// fetches chat history and mimic candy state.
				bool isNull = (data == null);
				data = ack.guild;
				data.joins.SortByLv(data);
				
				IsMimicReward = (ack.bReward == 1);
				LastImpeach = ack.impeach;

				if (onRecv != null)
				{
					// The callback runs before the first-load work and before UpdateDataEvt.
					onRecv(null, ack);
				}

				if (isNull)
				{
					lastMid = ack.guild.lastMid;
					// Direction 2 for the first fetch; ChatAck only lets direction 1 replies
					// trigger a guild reload.
					GetChatList(direction: 2);
					
					// The empty callback exists because MimicCandyAck calls onRecv on both its
					// success and error paths; the call is made for its side effect of loading the
					// season and candy data.
					MimicCandy((System.Exception ex, App.Net.AckBase pAck) =>
					{
						//새로 접속했을때 선거조회를 해둬야 처음에 시즌스테이지별 사탕 달린 스테이지 및 보상 받을수 있다.
					});
				}
				OnUpdateData();
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				if (onRecv != null)
				{
					onRecv(ex);
				}
			}
		}
		public void Out(OnRecv onRecv)
		{
			try
			{
				App.Net.GuildOut.Req req = new App.Net.GuildOut.Req();
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, OutAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void OutAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					onRecv(new System.Exception(result));
					return;
				}
				// Local state is reset only after the server confirms the leave.
				Init();
				onRecv(null);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void EditMem(App.Enum.GUILD_MEM_GRD grade, System.String uuid, OnRecv onRecv)
		{
			try
			{
				App.Net.GuildMemEdit.Req req = new App.Net.GuildMemEdit.Req();
				req.uuid = uuid;
				req.grade = (int)grade;
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, EditMemAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void EditMemAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					CheckAckResult(result);
					onRecv(new System.Exception(result));
					return;
				}
				// A successful member edit sets bRefreshInfo before Get, so the callback receives
				// the reloaded guild.
				bRefreshInfo = true;
				Get(onRecv);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		public void EditInfo(App.Net.GuildInfoEdit.Req req, OnRecv onRecv)
		{
			try
			{
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, EditMemAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void EditInfoAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					CheckAckResult(result);
					onRecv(new System.Exception(result));
					return;
				}
				Get(onRecv);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public App.Net.GuildChatList.ChatList ChatList { get { return chatList; } }
		public void SendChat(string message)
		{
			try
			{
				App.Net.GuildChatSend.Req req = new App.Net.GuildChatSend.Req(message);
				// No callback is attached; nothing here adds the message to chatList, which
				// receives it through a later GetChatList.
				App.Net.ApiTrans.Inst.Push(req);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
		}
		
		//포션요청
		public void PotionReq()
		{
			try
			{
				// Sent without a reply handler, like SendChat.
				App.Net.GuildPotionReq.Req req = new App.Net.GuildPotionReq.Req();
				App.Net.ApiTrans.Inst.Push(req);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
		}

		public void GetChatList(int direction = 1)
		{
			try
			{
				// Nothing is fetched until a guild has been loaded.
				if (data == null)
				{
					return;
				}
				// The lock on data makes the sendMid check and update a single step for callers on
				// different threads.
				lock (data)
				{
					if (sendMid != lastMid)
					{
						App.Net.GuildChatList.Req req = new App.Net.GuildChatList.Req();
						req.dir = direction;
						req.mid = lastMid;
						sendMid = lastMid;
						App.Net.ApiTrans.Inst.Push(req, ChatAck);
					}
				}
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
		}
		protected void ChatAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			try
			{
				if (result != "success")
				{
					CheckAckResult(result);
					return;
				}
				// Merges a page of messages. Each new id is recorded in chatMap; EDIT_INFO
				// messages are recorded but not listed, and for direction 1 a type outside
				// pIgnoreEvt marks the guild for reload.
				App.Net.GuildChatList.Req req = (App.Net.GuildChatList.Req)reqBase;
				App.Net.GuildChatList.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildChatList.Ack>(reply);
				bool bNotify = false;
				for (int i = 0; i < ack.chats.Count; ++i)
				{
					App.Net.GuildChatList.Item chat = ack.chats[i];
					if (chatMap.ContainsKey(chat.mid))
					{
						continue;
					}
					chatMap[chat.mid] = true;
					App.Enum.GUILD_MSG_TYPE type = (App.Enum.GUILD_MSG_TYPE)(chat.type);
					if (req.dir == 1)
					{
						if (pIgnoreEvt.ContainsKey(type) == false)
						{
							bRefreshInfo = true;
						}
					}
					switch (type)
					{
						case App.Enum.GUILD_MSG_TYPE.EDIT_INFO:
							break;
						default:
						{
							bNotify = true;
							chatList.Add(chat);
							break;
						}
					}
					switch (type)
					{
						case App.Enum.GUILD_MSG_TYPE.QUIT:
							// A QUIT naming this user's uuid resets through Init and returns at
							// once, so later messages in the page are dropped and no sort or event
							// follows.
							if (chat.uuid == Global.Data.User.GuildUUID)
							{
								Init();
								return;
							}
							break;
					}
				}
				if (ack.chats.Count > 0 && chatList.Count > 0)
				{
					// Sorted by date, with ties broken by the integer after the first dot in mid;
					// with equal dates, mids "a.7" and "a.12" order 7 before 12. Every mid must
					// contain a dot followed by an integer for this comparer to work.
					chatList.Sort((x, y) =>
					{
						int retCode = x.date.CompareTo(y.date);
						if (retCode != 0)
						{
							return retCode;
						}
						int xCount = System.Convert.ToInt32(x.mid.Split(new[] { '.' })[1]);
						int yCount = System.Convert.ToInt32(y.mid.Split(new[] { '.' })[1]);
						return xCount - yCount;
					});
					// Keeps the newest 200 after sorting: with 203 messages, the three oldest at
					// the front are removed, and lastMid then points at the newest one.
					while (chatList.Count > 200)
					{
						chatList.RemoveAt(0);
					}
					lastMid = chatList[chatList.Count - 1].mid;
					if (bNotify)
					{
						OnChatRecv();
					}
				}
				// A reload flagged by newer messages only runs while the guild view is visible;
				// otherwise the flag waits for the next Get.
				if (bRefreshInfo && Visible)
				{
					Get(null);
				}
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
			finally
			{
				// Runs on every path, including errors and the QUIT return, so GetChatList can
				// send again.
				sendMid = System.String.Empty;
			}
		}

		public void SendInbox(System.String title, System.String body, OnRecv onRecv)
		{
			try
			{
				App.Net.GuildInboxSend.Req req = new App.Net.GuildInboxSend.Req();
				req.title = title;
				req.body = body;
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, SendInboxAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void SendInboxAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					CheckAckResult(result);
					onRecv(new System.Exception(result));
					return;
				}
				// The decoded reply goes to the caller; no cached state changes.
				App.Net.GuildInboxSend.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildInboxSend.Ack>(reply);
				onRecv(null, ack);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void GoldenBell(int idx, int asset, OnRecv onRecv)
		{
			try
			{
				App.Net.GuildGoldenBell.Req req = new App.Net.GuildGoldenBell.Req(idx, asset);
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, GoldenBellAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void GoldenBellAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					CheckAckResult(result);
					onRecv(new System.Exception(result));
					return;
				}
				App.Net.GuildGoldenBell.Req req = (App.Net.GuildGoldenBell.Req)reqBase;
				App.Net.GuildGoldenBell.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildGoldenBell.Ack>(reply);
				// The balance that paid for the bell is updated: HEART sets the asset named by the
				// reply's remain.idx, GUILD_GOLD sets guildGold, and any other asset value changes
				// no balance.
				if(req.asset == (int)App.Enum.ASSET.HEART)
				{
					Global.Data.User.Assets[(App.Enum.ASSET)ack.remain.idx].SetCost(ack.remain.value);
				}
				else if (req.asset == (int)App.Enum.ASSET.GUILD_GOLD)
				{
					guildGold.SetCost(ack.remain.value);
				}
				// The bell slot at req.idx is replaced before Get, which only requests again if
				// bRefreshInfo is set.
				data.bell[req.idx] = ack.bell;
				Get(onRecv);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void MimicReward(OnRecv onRecv)
		{
			try
			{
				App.Net.GuildMimicReward.Req req = new App.Net.GuildMimicReward.Req();
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, MimicRewardAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void MimicRewardAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				if (result != "success")
				{
					CheckAckResult(result);
					onRecv(new System.Exception(result));
					return;
				}
				App.Net.GuildMimicReward.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildMimicReward.Ack>(reply);
				// Each gain key is a numeric string converted to the weapon id passed to
				// AddWeaponInven with its amount; IsMimicReward is then set, which makes
				// EnableMimicReward false.
				foreach (var item in ack.gains)
				{
					Global.Data.User.AddWeaponInven(System.Convert.ToInt32(item.Key), item.Value);
				}
				IsMimicReward = true;
				onRecv(null, ack);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void MimicCandy(OnRecv onRecv)
		{
			try
			{
				App.Net.GuildMimicCandy.Req req = new App.Net.GuildMimicCandy.Req();
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.Push(req, MimicCandyAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void MimicCandyAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				// __guild_not_reward_period is treated like success only far enough to take the
				// season from the reply; that path returns without calling onRecv.
				if (result != "__guild_not_reward_period" && result != "success")
				{
					CheckAckResult(result);
					onRecv(new System.Exception(result));
					return;
				}
				App.Net.GuildMimicCandy.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildMimicCandy.Ack>(reply);
				season = ack.season;
				if (result == "__guild_not_reward_period")
				{
					return;
				}
				// Cleared before the copy so candy left from an earlier reply does not survive; a
				// null candy map in the reply leaves it empty.
				data.candy.Clear();
				if(ack.candy != null)
				{
					foreach (var item in ack.candy)
					{
						data.candy[item.Key] = item.Value;
					}
				}
				// The user's own member entry gets the reply's join map, and each entry of that
				// map then sets the user asset whose numeric key it holds.
				App.Net.Guild.Join candyMem = data.joins.Find(x => x.uuid.Equals(Global.Data.User.GuildUUID));
				if(candyMem != null)
				{
					candyMem.candy = ack.join;
				}
				foreach (var item in ack.join)
				{
					App.Enum.ASSET asset = (App.Enum.ASSET)System.Convert.ToInt32(item.Key);
					Global.Data.User.Assets[asset].SetCost(item.Value.ToString());
				}
				onRecv(null, ack);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		
		public void MimicCandyClear()
		{
			// Empties each member's candy map in place; the maps remain non-null, which
			// EnableMimicReward still accepts.
			foreach (var item in this.data.joins)
			{
				var candy = item.candy;
				candy.Clear();
			}
		}

		public void MimicJoins(OnRecv onRecv)
		{
			try
			{
				// Outside CALCULATING the answer is built locally with count 0, and no request is
				// sent.
				if(GetSeasonState() != App.Enum.GUILD_SEASON_STATE.CALCULATING)
				{
					App.Net.GuildMimicJoins.Ack ack = new App.Net.GuildMimicJoins.Ack();
					ack.count = 0;
					onRecv(null, ack);
					return;
				}
				// When the cached count belongs to the current season index it is returned without
				// a request; otherwise MimicJoinsAck caches the server's count for this season.
				if (data.mimicJoinsSeason == season.idx)
				{
					App.Net.GuildMimicJoins.Ack ack = new App.Net.GuildMimicJoins.Ack();
					ack.count = data.mimicJoins;
					onRecv(null, ack);
					return;
				}
				App.Net.GuildMimicJoins.Req req = new App.Net.GuildMimicJoins.Req();
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.PushSync(req, MimicJoinsAck);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}
		protected void MimicJoinsAck(string result, string reply, App.Net.ReqBase reqBase)
		{
			OnRecv onRecv = (OnRecv)(reqBase.Tags);
			try
			{
				//한번 호출 끝난 시즌 정보 로컬로 저장
				App.Net.GuildMimicJoins.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildMimicJoins.Ack>(reply);
				data.mimicJoins = ack.count;
				data.mimicJoinsSeason = season.idx;
				onRecv(null, ack);
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
				onRecv(ex);
			}
		}

		public void Vote(int idx, int value)
		{
			try
			{
				App.Net.GuildVote.Req req = new App.Net.GuildVote.Req();
				req.idx = idx;
				req.value = value;
				// Sent without a reply handler; LastImpeach is set to the current time right away.
				App.Net.ApiTrans.Inst.Push(req);
				LastImpeach = Global.Utils.Secs();
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
		}

		//하루에 한번 누적 태그 지원하기
		public void AddRaidJoinNum(string uuid)
		{
			try
			{
				App.Net.Guild.Join joinMem = Global.Data.Guild.Data.joins.Find(x => x.uuid == uuid);
				if (joinMem == null)
				{
					return;
				}
				// raidNum restarts when raidDate falls on a different local day from now, then
				// this call is counted; a raidNum of 3 from yesterday becomes 1.
				var lastDate = Global.Utils.ToLocalTime(joinMem.raidDate);
				var nowDate = Global.Utils.ToLocalTime();
				if (lastDate.Year != nowDate.Year || lastDate.Month != nowDate.Month ||
					lastDate.Date != nowDate.Date)
				{
					joinMem.raidNum = 0;
				}
				joinMem.raidNum++;
			}
			catch (System.Exception ex)
			{
				Core.Utils.AppLogger.OnException(ex);
			}
		}
		// 지난주 기여도
		public void SaveContributionLastWeekRank(int season, App.Net.StringMap<App.Net.GuildContribution.Ack.Data> data)
		{
			this.contributionRankSeason = season;
			this.contributionLastWeekRanks = data;
		}
		
		public void GetContributionLastWeekRank(OnRecv onRecv)
		{
			// The cache is used only when stored for season idx minus 1 and holding one entry per
			// current member; in season 8, a cache saved for 7 with as many entries as Data.joins
			// is returned without a request.
			int nExpectedLastWeekSeason = Global.Data.Guild.Season.idx - 1;
			if(nExpectedLastWeekSeason == contributionRankSeason && contributionLastWeekRanks != null && Data.joins.Count == contributionLastWeekRanks.Count)
			{
				Net.GuildContribution.Ack ack = new App.Net.GuildContribution.Ack();
				ack.season = nExpectedLastWeekSeason;
				ack.data = contributionLastWeekRanks;
				onRecv(null, ack);
				return;
			}
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
			App.Net.GuildContribution.Req req = new App.Net.GuildContribution.Req();
			// prevIdx 1 asks for the previous ranking; GetNowContribution sends 0 for the current
			// one.
			req.prevIdx = 1;
			req.SetTags(onRecv);
			App.Net.ApiTrans.Inst.Push(req, this.OnRecvContributionLastWeek);
		}

		public void OnRecvContributionLastWeek(string result, string reply, App.Net.ReqBase reqBase)
		{
			try
			{
				// The connecting panel is closed first, so it goes away on every outcome.
				UnityEngine.GameObject panel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
				SubBasePanel subPanel = panel.GetComponent<SubBasePanel>();
				subPanel.EndPanel();
				
				if (result != "success")
				{
					throw new System.Exception(result);
				}
				OnRecv onRecv = (OnRecv)(reqBase.Tags);
				App.Net.GuildContribution.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildContribution.Ack>(reply);
				Global.Data.Guild.SaveContributionLastWeekRank(Global.Data.Guild.Season.idx-1, ack.data);
				onRecv(null, ack);
			}
			catch (System.Exception )
			{
				// A failed or undecodable reply shows a popup with the result text through UIText,
				// and the callback is not called.
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
					Global.Manager.UI.Util.UIText("UI_ETC_140"),
					Global.Manager.UI.Util.UIText(result.ToString()));
			}
		}
		// 이번주 기여도
		public bool GuildContributionListRefresh
		{
			get { return guildContributionListRefresh; }
			set { guildContributionListRefresh = value; }
		}
		public void GetNowContribution(OnRecv onRecv)
		{
			// The first call only stamps the time; the null cache below still forces the first
			// fetch.
			if (guildContributionRefreshTime <= 0)
			{
				guildContributionRefreshTime = Global.Utils.Secs();
			}

			long now = Global.Utils.Secs();
			double lastRequestTime = Global.Data.Guild.guildContributionRefreshTime;

			// 10분 타이머 or 리프레쉬 버튼 확인
			bool bRefresh = this.guildContributionListRefresh;
			if(nowSeason != this.Season.idx)
			{
				bRefresh = true;
			}
			// Fetches when the flag is set, the season changed, 600 seconds passed, nothing is
			// cached, or the cached count differs from the member count; after a request at 1000,
			// a call at 1500 reuses the cache and a call at 1600 fetches again.
			if (bRefresh || now - lastRequestTime >= 600.0f || contributionNowRanks == null || Data.joins.Count != contributionNowRanks.Count)
			{
				nowSeason = this.Season.idx;
				
				// Flag and timestamp are reset before sending, so calls made while the reply is
				// pending do not meet the flag or time conditions.
				this.guildContributionListRefresh = false;
				guildContributionRefreshTime = Global.Utils.Secs();
				
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
				
				App.Net.GuildContribution.Req req = new App.Net.GuildContribution.Req();
				req.prevIdx = 0;
				req.SetTags(onRecv);
				App.Net.ApiTrans.Inst.Push(req, this.OnRecvContributionNowWeek);
			}
			else
			{
				// The cached answer carries no season value.
				App.Net.GuildContribution.Ack ack = new App.Net.GuildContribution.Ack();
				ack.data = this.contributionNowRanks;
				onRecv(null, ack);
			}
		}
		void OnRecvContributionNowWeek(string result, string reply, App.Net.ReqBase reqBase)
		{
			try
			{
				UnityEngine.GameObject panel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
				SubBasePanel subPanel = panel.GetComponent<SubBasePanel>();
				subPanel.EndPanel();

				if (result != "success")
				{
					throw new System.Exception(result);
				}
				OnRecv onRecv = (OnRecv)(reqBase.Tags);
				App.Net.GuildContribution.Ack ack = Core.Utils.NJson.Decode<App.Net.GuildContribution.Ack>(reply);
				// Same panel and error handling as the last-week handler; on success the reply
				// replaces contributionNowRanks.
				contributionNowRanks = ack.data;
				onRecv(null, ack);
			}
			catch (System.Exception)
			{
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
					Global.Manager.UI.Util.UIText("UI_ETC_140"),
					Global.Manager.UI.Util.UIText(result.ToString()));
			}
		}

		public void SetGuildShopInfo(System.Collections.Generic.List<App.Net.GuildShopInfo.Ack.Item> list)
		{
			if(guildShopInfo == null)
			{
				guildShopInfo = new System.Collections.Generic.List<App.Net.GuildShopInfo.Ack.Item>();
			}
			// Copies the items into its own list, replacing earlier contents, so later changes to
			// the argument list do not affect it; the item objects themselves are shared.
			guildShopInfo.Clear();

			for(int i = 0; i < list.Count; i++)
			{
				guildShopInfo.Add(list[i]);
			}
		}
		//idx에 해당하는 구매 횟수
		public int GetGuildShopCount(int idx)
		{
			if (guildShopInfo == null)
			{
				return 0;
			}

			// Linear search returning the count of the first matching idx, or 0 when absent.
			for (int i = 0; i < guildShopInfo.Count; i++)
			{
				if(guildShopInfo[i].idx == idx)
				{
					return guildShopInfo[i].count;
				}
			}

			return 0;
		}
		//idx에 해당하는 구매 횟수 Set
		public void SetGuildShopCount(int idx, int count)
		{
			// Before SetGuildShopInfo runs this does nothing; afterwards an idx not yet present is
			// appended, so setting idx 5 to 2 adds a new item with count 2.
			if (guildShopInfo == null)
			{
				return;
			}
			
			for(int i = 0; i < guildShopInfo.Count; i++)
			{
				if (guildShopInfo[i].idx == idx)
				{
					guildShopInfo[i].count = count;
					return;
				}
			}

			App.Net.GuildShopInfo.Ack.Item item = new App.Net.GuildShopInfo.Ack.Item();
			item.idx = idx;
			item.count = count;
			guildShopInfo.Add(item);

		}

		public Asset GuildGold
		{
			get
			{
				// Creates the zero-value asset on first read.
				if(guildGold == null)
				{
					InitGuildGold();
				}
				return guildGold;
			}
		}

		public void InitGuildGold()
		{
			// An existing asset is left unchanged, so Init does not reset the guild gold balance.
			if(guildGold != null)
			{
				return;
			}
			App.Enum.ASSET GUILD_GOLD = App.Enum.ASSET.GUILD_GOLD;
			guildGold = new Asset(GUILD_GOLD, new Core.BigInt.BigInteger("0"));
		}
	}
}
