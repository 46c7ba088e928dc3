using UnityEngine;
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using Core.Utils;
using App.Net;
using GPresto.Protector.Common;

namespace App.Net
{
    public class ApiTrans : Singleton<ApiTrans>
    {
        protected object			iLock;
        protected readonly string	NetKey = "REPLACE_WITH_NET_KEY";
        public	 event OnEventRecv	OnEventRecv;

        protected List<DateTime>	errorTime = new List<DateTime> ();

        protected WebSocket			client;
        protected List<WaitMsg>		waitList;
        protected Dictionary<long, WaitMsg>		    waitMap;
        protected float				retryTime;
        protected int				retryCount;
        protected float				heartTime;
        protected HeartBeat.Req		heartBeat = new HeartBeat.Req();
        protected bool				waitHeartBeat;
        protected STATE				_st;
        protected bool				isReady;
        protected bool				bTerminated;
        protected long				tid = Global.Utils.Secs()*1000L;

        private long				lastWait = 0;
        private OnNetRecv			syncWait;
        protected IEnumerator		pWork;
        private IEnumerator			pTry;
        private long				iLastTime;
        private float				connectTTL;
        protected long				authTid;
        protected string			sessionKey;
        public string				LastError = string.Empty;
        protected bool bShowEvent;
        protected OnNetRecv			pNoResp;
        private Dictionary<string, string>
                                    critical = new Dictionary<string, string>() {
                                        { "__update_app", "UI_ETC_096"},
                                        { "__expired_session", "UI_ETC_097"},
                                        { "__in_maintenance", "UI_ETC_082"},
										{ "__block", "UI_ETC_139"},
										{ "__abuse_block", "UI_ETC_243"}
                                    };

        public ApiTrans()
        {
            iLock = new object();
            waitList = new List<WaitMsg>();
            waitMap = new Dictionary<long, WaitMsg>();
            State = STATE.INIT;
            retryCount = 0;
            bTerminated = true;
            pNoResp = NoResp;
        }

        public enum STATE
        {
            INIT, TRY_CONNECT, DISCONNECTED, CONNTECTED
        }

        protected STATE State {
            get { return _st; }
            set
            {
                switch(value)
                {
                    case STATE.DISCONNECTED:
                        retryTime = 3.0f;
                        isReady = false;
                        if (retryCount > 2)
                            QuitByServer("State", new Exception(string.Format("retryCount:{0}", retryCount)));
                        break;
                }
                _st = value;
            }
        }

        public bool IsReady { get { return isReady; } }

        public bool IsTerminated { get { return bTerminated; } }

        public void QuitByServer(string caller, Exception ex)
        {
            try
            {
                if(ex != null)
                    AppLogger.OnException (ex, false);
                bTerminated = true;
                retryCount = -1;
                string title = null;
                DateTime now = DateTime.Now;
                int total = 0;
                foreach (var err in errorTime)
                {
                    if (now.Subtract(err).TotalMinutes < 5)
                        ++total;
                }
                try { Global.Manager.Battle.Now.Pause(); } catch (Exception) {}
                title = Global.Manager.UI.Util.UIText("UI_ETC_153");
                AppLogger.Debug("ApiTrans.QuitByServer. Total:{0}, Now:{1}", errorTime.Count, total);
                if (total > 3)
                {
                    Global.Manager.UI.Util.InitInquiry ();
                    errorTime.Clear ();
                }
                else
                {
                    errorTime.Add (now);
                }
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), title,
                    (Action)delegate() {
                        waitList.Clear ();
                        waitMap.Clear ();
                        pWork = null; syncWait = null;
                        bTerminated = false;
                        Global.Manager.UI.Panel.LoadScene("Logo", false);
                    }
                    , true});
            }
            catch(Exception ex2)
            {
                Core.Utils.AppLogger.OnException (ex2, false);
            }
        }

        public void PushSync(ReqBase req, OnNetRecv recv)
        {
            try
            {
                if(syncWait != null)
                {
                    long now = Global.Utils.Secs ();
                    if(now - lastWait < 30)
                        throw new Exception ("__waiting_message");
                }
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
                syncWait = recv;
                lastWait = Global.Utils.Secs ();
                SendWaitQueue ();
                AddQueue(req, OnSyncRecv);
                SendWaitPacket();
            }
            catch(Exception ex) {
                recv(ex.Message, null, req);
            }
        }

        protected void OnSyncRecv(string result, string reply, ReqBase reqBase)
        {
            try
            {
                if(result == "__expire_api_time")
                {
                    // 접속지연
                    Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText("UI_GUILD_078") });
                }
                try { syncWait(result, reply, reqBase); }
                catch(Exception ex) { AppLogger.OnException (ex, false); }
                var go = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
                if(go != null)
                    go.GetComponent<SubBasePanel>().EndPanel();
            }
            catch(Exception ex) { AppLogger.OnException (ex, false); }
            finally{syncWait = null;}
        }

        protected void AddQueue(ReqBase req, OnNetRecv recv = null)
        {
            var wait = Global.Pool.WaitMsg.GetObject ();
            req.tid = ++tid;
            wait.req = req;
            wait.recv = recv == null ? NoResp : recv;
            wait.ttl = Global.Utils.Secs () + 3L;
            wait.retry = 0;
            wait.__t1 = Global.Utils.MSecs ();
            waitList.Add(wait);
        }

        public void Push(ReqBase req, OnNetRecv recv = null)
        {
            try
            {
                SendWaitQueue ();
                AddQueue(req, recv);
                SendWaitPacket();
            }
            catch(Exception ex) { AppLogger.OnException (ex, false); }
        }

        public void SendPacket(ReqBase req)
        {
            lock(iLock)
            {
                if(State == STATE.CONNTECTED && client.IsConnected)
                    Send(NJson.Encode(req));
            }
        }

        public void SendWaitPacket()
        {
            lock(iLock)
            {
                if(State == STATE.CONNTECTED && client.IsConnected && waitMap.Count == 0 && waitList.Count > 0)
                {
                    var wait = waitList[0];
                    var msg = NJson.Encode(wait.req);
                    wait.__t2 = Global.Utils.MSecs ();
                    Send(msg);
                    waitList.RemoveAt(0);
                    if(!wait.req.IgnoreQueue)
                    {
                        wait.ttl = Global.Utils.Secs() + 5L;
                        waitMap[wait.req.tid] = wait;
                    }
                }
            }
        }

        protected void Send(string json)
        {
            var zip = Zlib.Zip (json);
            var enc = Aes128.Inst.EncryptText (zip, NetKey);
            client.SendString (enc);
        }

        protected void CheckExpireQueue()
        {
            var now = Global.Utils.Secs ();
            lock(iLock)
            {
                var e = waitMap.GetEnumerator ();
                while(e.MoveNext())
                {
                    if(e.Current.Value.ttl <= now)
                    {
                        try
                        {
                            if (e.Current.Value.retry < 3)
                            {
                                ++e.Current.Value.retry;
                                waitList.Insert(0, e.Current.Value);
                            }
                            else
                            {
                                e.Current.Value.recv ("__expire_api_time", null, e.Current.Value.req);
                            }
                        }catch(Exception) {}
                        waitMap.Remove(e.Current.Key);
                        break;
                    }
                }
            }
            // 후폭풍 방지용
            if (waitList.Count > 50)
            {
                AppLogger.Error(string.Format("CheckExpireQueue. retryCount.{0}, waitList.Count:{1}", retryCount, waitList.Count));
                GameManager.Inst.Reload ();
            }
        }

        public void Begin()
        {
            bTerminated = false;
        }

        public void Reconnect()
        {
            try 
            {
                if(client != null)
                    client.Close ();
                State = STATE.INIT;
                bTerminated = false;
                var list2 = new List<WaitMsg>();
                foreach (var wait in waitList)
                {
                    if (wait.req.api == "_shop_buy_goods")
                        list2.Add(wait);
                }
                waitList.Clear();
                waitMap.Clear();
                waitList.AddRange(list2);
                AppLogger.Debug("ApiTrans.Reconnect({0})", waitList.Count);
            }
            catch(Exception ex) { QuitByServer ("Reconnect", ex); }
        }

        public void Work()
        {
            if(bTerminated)
                return;
            if (pWork == null)
                pWork = GetNext();
            pWork.MoveNext();
        }

        protected IEnumerator GetNext()
        {
            iLastTime = Global.Utils.Secs();
            while(!bTerminated)
            {
                yield return null;
                doWork ();
            }
        }

        protected void doWork()
        {
            try
            {
                switch(State)
                {
                    case STATE.INIT:
                        client = new WebSocket(new Uri(Global.Info.URL));
                        pTry = client.Connect ();
                        ++retryCount;
                        connectTTL = 5.0f;
                        AppLogger.Debug ("client.Connecting...");
                        State = STATE.TRY_CONNECT;
                        break;
                    case STATE.TRY_CONNECT:
                        pTry.MoveNext ();
                        if(client.Error != null || client.IsClosed)
                        {
                            AppLogger.Warn(string.Format("client.ConnectionFailed({0})... error:{1}", retryCount, client.Error == null ? "closed_by_server" : client.Error));
                            State = STATE.DISCONNECTED;
                            pTry = null;
                            client = null;
                            break;
                        }
                        if(client.IsConnected)
                        {
                            State = STATE.CONNTECTED;
                            pTry = null;
                            retryCount = 0;
                            AppLogger.Debug ("client.Connected...");
                            AuthRequest ();
                        }
                        else
                        {
                            connectTTL -= Time.deltaTime;
                            if(connectTTL < 0.0f)
                            {
                                client.Close ();
                                AppLogger.Warn ("client.Timeout to try connection... retryCount:{0}", retryCount);
                                State = STATE.DISCONNECTED;
                                pTry = null;
                                client = null;
                            }
                        }
                        break;
                    case STATE.CONNTECTED:
                        if(client.Error != null || client.IsClosed)
                        {
                            AppLogger.Warn (string.Format("client.Disconnected... error:{0}", client.Error == null ? "closed_by_server" : client.Error));
                            State = STATE.DISCONNECTED;
                            break;
                        }
                        var msg = client.RecvString ();
                        if (msg != null)
                            OnRecvMessage (msg);
                        if(IsReady)
                        {
                            CheckHeartBeat ();
                            SendWaitPacket ();
                        }
                        var now = Global.Utils.Secs ();
                        if(iLastTime != now)
                        {
                            SendWaitQueue ();
                            CheckExpireQueue ();
                        }
                        break;
                    case STATE.DISCONNECTED:
                        if(retryTime <= 0.0f)
                            State = STATE.INIT;
                        else
                            retryTime -= Time.deltaTime;
                        break;
                }
            }
            catch(Exception ex) { AppLogger.OnException (ex, false); }
        }

        protected void OnRecvMessage(string json)
        {
            try
            {
                if (json.Length > 1 && json[0] != '{')
                {
                    var decrypt = Singleton<Aes128>.Inst.DecryptText (json, NetKey);
                    json = Zlib.UnZip (decrypt);
                }
                var ack = NJson.Decode<AckBase>(json);
                if (this.CheckCriticalResult (ack.result)) return;
                App.Achievement.OnEvent (ack._achieve); // 컴플릿 체크
                WaitMsg wait = null;
                if(ack.tid > 0L)
                {
                    if(waitMap.ContainsKey(ack.tid))
                    {
                        wait = waitMap[ack.tid];
                        waitMap.Remove(ack.tid);
                        OnParseForAck (wait, ack, json);
                    } else {
                        throw new Exception(string.Format("Network. ApiName:{0}, Tid:{1}. Json:{2} Ex:Invalid Tid", ack.api, ack.tid, json));
                    }
                } else {
                    switch(ack.api)
                    {
                        case "_client_login":  AuthResp (NJson.Decode<ClientLogin.Ack>(json)); break;
                        case "_client_reconnect": AuthResp (NJson.Decode<ClientReconnect.Ack>(json)); break;
                        case "_heart_beat": HeartBeatResp (NJson.Decode<HeartBeat.Ack>(json)); break;
                        case "_session_notify": break;
                        case "_guild_chat_notify": Global.Data.Guild.GetChatList (1); break;
                        case "_guild_mem_notify": Global.Data.Guild.OnMemNotify (NJson.Decode<GuildMemNotify.Ack> (json)); break;
                        case "_inbox_refresh": break;
                        default: break;
                    }
                }
            }
            catch(Exception ex)
            {
                if (!isReady)
                    QuitByServer ("OnRecvMessage", ex);
                else
                    AppLogger.OnException (ex, false);
            }
        }

        protected void OnParseForAck(WaitMsg wait, AckBase ack, string reply)
        {
            try
            {
                if(wait == null)
                    return;
                long now = Global.Utils.MSecs ();
                if(now - wait.__t1 > 1000L)
                {}
                wait.recv(ack.result, reply, wait.req);
            }
            catch(Exception ex) { AppLogger.OnException (ex, false); }
        }

        protected void AuthRequest()
        {
#if (UNITY_ANDROID && UNITY_5_6_OR_NEWER && RELEASE && (!UNITY_EDITOR && !HMD_BUILD)) || (RELEASE && LIVE_BUILD) || (REVIEW_BUILD && RELEASE)
            string sData = string.Empty;
            if( Global.Info.Branch == "live" || Global.Info.Branch == "review" )
            {
                AndroidJavaClass cs = new AndroidJavaClass("com.bishopsoft.Presto.SDK.Presto");
                sData = cs.CallStatic<string>("getsData");
                AppLogger.Debug("sData length : " + (sData == null ? 0 : sData.Length));
            }
#else
            string sData = string.Empty;
#endif

            if(sessionKey == null || !Global.Info.IsAllocMem)
            {
                var key = string.Empty;
                if(System.IO.File.Exists(Global.Info.UserKeyFile))
                {
                    var read = System.IO.File.ReadAllText(Global.Info.UserKeyFile);
                    key = Singleton<Aes128>.Inst.DecryptText(read, Global.Info.UserKeyEnc);
                }
                var req = new ClientLogin.Req ();
                req.market = Const.Market;
                req.appKey = Const.AppKey;
                req.userKey = key;
                req.model = SystemInfo.deviceModel;
                req.deviceId = SystemInfo.deviceUniqueIdentifier;
                req.version = String.Format("{0}.{1}.{2}", Const.Version, Const.Bundle, Const.Build);
                req.language = Global.Info.Language;
                req.userKey = Global.Info.UserKey;
                req.uuid = GPUtils.GPUUID();
                req.presto = sData;
                SendPacket (req);

            }
            else
            {
                var req = new ClientReconnect.Req ();
                req.session = sessionKey;
                req.presto = sData;
                SendPacket(req);
            }
        }

        protected void AuthResp(ClientLogin.Ack ack)
        {
            IfErrorThrowException (ack);
            heartTime = 5.0f;
            waitHeartBeat = false;
            Global.Info.TableVersion = ack.table;
            Global.Info.Language = ack.language;
            Global.Info.CDN = ack.cdn;
            Global.Info.Etc = ack.etc;
            Global.Info.IsAllocMem = ack.uid == 1L;
            Global.Info.Agreement = (ack.agreement == 1);
            Global.Utils.ServerTime = ack.serverTime;
            sessionKey = ack.session;
            isReady = true;
            EventUtil.EventPopupEnabled = true;
            AppLogger.Debug ("AuthResp.ClientLogin. success");
        }

        protected void AuthResp(ClientReconnect.Ack ack)
        {
            IfErrorThrowException (ack);
            isReady = true;
            heartTime = 5.0f;
            waitHeartBeat = false;
            Global.Utils.ServerTime = ack.serverTime;
            AppLogger.Debug ("AuthResp.ClientReconnect. success");
        }

        protected void HeartBeatResp(HeartBeat.Ack ack)
        {
            IfErrorThrowException (ack);
            Global.Utils.ServerTime = ack.serverTime;
            heartTime = 5.0f;
            waitHeartBeat = false;

            if (ack.inbox > 0)
                Global.Data.User.OnInbox(ack.inbox);

            if(Global.Info.Events == null || Global.Info.EventVersion != ack.eventVersion)
            {
                Push (new EventGet.Req (), EventResp);
            }

            if (ack.guildGiftInboxCheck)
                Push (new InBoxList.Req (), InBoxGetResp);
        }

		/// <summary>
		/// 이벤트
		/// </summary>
		/// <param name="result">Result.</param>
		/// <param name="reply">Reply.</param>
		/// <param name="reqBase">Request base.</param>
        public void EventResp(string result, string reply, ReqBase reqBase)
        {
            try
            {
                if(result != "success")
                    throw new Exception (result);
                var ack = NJson.Decode<EventGet.Ack>(reply);
                Global.Info.Events = ack.events;
                Global.Info.EventVersion = ack.version;
                if (OnEventRecv != null)
                    OnEventRecv();

                if (this.bShowEvent)
                    return;

                bShowEvent = true;
				GameManager.Inst.StartCoroutine (ShowEventNotify ());
            }
            catch(System.Exception ex) { AppLogger.OnException (ex, false); }
        }

        protected IEnumerator ShowEventNotify()
        {
            while (!Global.Data.User.IsLoaded)
                yield return new WaitForSeconds (1);
            yield return new WaitForSeconds (2);
            while (true)
            {
                var pList = Global.Info.Events.GetList ();
                foreach (var desc in pList) {
                    if (Global.Info.EventNotify.ContainsKey (desc.Index))
						continue;
                    Global.Info.EventNotify[desc.Index] = true;
                    try{Global.Manager.Battle.Now.OnSystemPopup(App.Enum.SYSTEMPOPUP_TYPE.EVENTNOTICE, desc.Index);}catch(Exception){}
                    yield return new WaitForSeconds (3);
                }
                yield return new WaitForSeconds (2);
            }
        }

		/// <summary>
		/// 메일함 정보
		/// </summary>
		/// <param name="result">Result.</param>
		/// <param name="reply">Reply.</param>
		/// <param name="reqBase">Request base.</param>
        protected void InBoxGetResp(string result, string reply, ReqBase reqBase)
        {
            Core.Utils.Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

            var ack = NJson.Decode<InBoxList.Ack>(reply);
            Global.Data.User.SetInBox(ack);
            var objMainPanel = Global.Manager.UI.Panel.GetPanelEnabled (App.Enum.UI_PANEL.MAIN_PANEL);
            if (null != objMainPanel)
            {
                var mainPanelComponent = objMainPanel.GetComponent<MainPanel> ();
                mainPanelComponent.SetGuildGiftInfo ();
            }
        }

        protected void CheckHeartBeat()
        {
            if (!this.isReady) return;
            this.heartTime -= Time.deltaTime;
            if(this.heartTime > 0.0f || Global.Info.OffPauseTime > 0L)
                return;
            if(waitHeartBeat)
            {
                client.Close ();
                AppLogger.Warn("CheckHeartBeat. Closed by HeartBeat timeout");
            }
            heartTime = 5.0f;
            waitHeartBeat = true;
            SendPacket (heartBeat);
        }

        protected void NoResp(string result, string reply, ReqBase req)
        {
            Core.Utils.Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
        }

        public void IfErrorThrowException(AckBase ack)
        {
            if(ack.result == "success")
                return;
            throw new Exception (string.Format("{0} : {1}", ack.api, ack.result));
        }

        public void IfErrorThrowException(string result)
        {
            if(result == "success" ||
               result == null)
                return;
            if (result == "__expire_api_time")
                return;
            this.CheckCriticalResult (result);
            throw new Exception (string.Format("{0}", result));
        }

        public bool CheckCriticalResult(string result)
        {
            try
            {
                if (result == "__reload_client")
                {
                    GameManager.Inst.Reload();
                    return true;
                }
                if (result == null)
                    return false;
                string[] args = result.Split('.');
                if (!this.critical.ContainsKey(args[0]))
                    return false;
                LastError = result;

                if(Global.Manager.Scene.Now == "Logo")
                    return true;
                string textKey = critical[args[0]];
                string text = textKey;
                if (Singleton<Table.Manager>.Inst.State == App.Enum.TABLE_LOAD.END &&
                    Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(textKey))
                {
                    text = Global.Manager.UI.Util.UIText(textKey);
                    if(args[0] == "__block")
                    {
                        DateTime period0 = Global.Utils.ToLocalTime(Convert.ToInt64(args[1]));
                        DateTime period1 = Global.Utils.ToLocalTime(Convert.ToInt64(args[2]));
                        text = string.Format("{0} {1} ~ {2}", text, period0.ToString("yyyy-MM-dd"), period1.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    switch (args[0])
                    {
                        case "__update_app": text = Global.Manager.UI.Util.UIText("UI_ETC_155"); break;
                        case "__block":
                            DateTime period0 = Global.Utils.ToLocalTime(Convert.ToInt64(args[1]));
                            DateTime period1 = Global.Utils.ToLocalTime(Convert.ToInt64(args[2]));
                            text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_154"), period0.ToString("yyyy-MM-dd"), period1.ToString("yyyy-MM-dd"));
                            break;
                        case "__in_maintenance":
                            text = Global.Manager.UI.Util.UITextEarly("UI_ETC_082");
                            break;
                    }
                }

                App.Enum.UI_PANEL panel = App.Enum.UI_PANEL.APPLICATION_QUIT;
                switch (args[0])
                {
                    case "__update_app":
                        panel = App.Enum.UI_PANEL.APPLICATION_UPGRADE;
                        break;
                    case "__block":
                        var acc = new Account ();
                        acc.uid = args [3]; // uid
                        Global.Data.User.Init (acc);
                        panel = App.Enum.UI_PANEL.BLOCK_PANEL;
                        break;
                }
                Global.Manager.Battle.Now.Pause ();
                Global.Manager.UI.Panel.ShowPanel(panel, new object[] { string.Empty, text });
                client.Close ();
                bTerminated = true;
                return true;
            }
            catch (Exception ex) {
                AppLogger.OnException (ex, false);
                return false;
            }
        }




        protected Dictionary<long, OnNetRecv> waitAsync = new Dictionary<long, OnNetRecv>();
        protected List<ReqBase> waitQueue = new List<ReqBase>();

        public void AddWaitQueue(ReqBase req, OnNetRecv onRecv = null)
        {
            lock (waitQueue)
            {
                req.tid = ++tid;
                waitQueue.Add(req);
                if (onRecv != null)
                    waitAsync[req.tid] = onRecv;
            }
        }

        public void SendWaitQueue()
        {
            lock(waitQueue)
            {
                if (waitQueue.Count < 1) return;
                var req = new QueueProcess.Req();
                for (int i = 0; i < waitQueue.Count; ++i)
                    req.pList.Add(waitQueue[i]);
                waitQueue.Clear();
                AddQueue(req, new OnNetRecv(OnRecvWaitQueue));
            }
        }

        void OnRecvWaitQueue(string result, string reply, ReqBase reqBase)
        {
            var pReq = (QueueProcess.Req)reqBase;
            var ack = string.IsNullOrEmpty(reply) ? null : NJson.Decode<QueueProcess.Ack> (reply);
            for(int i=0; i<pReq.pList.Count; ++i)
            {
                var req = pReq.pList [i];
                if (waitAsync.ContainsKey(req.tid))
                {
                    try {
                        if (ack == null)
                        {
                            waitAsync[req.tid](result, null, req);
                        }
                        else if (ack.pAck.ContainsKey(req.tid))
                        {
                            waitAsync[req.tid](result, ack.pAck[req.tid], req);
                        }
                    } catch (System.Exception) { }
                    waitAsync.Remove(req.tid);
                }
            }
        }
    }
}
