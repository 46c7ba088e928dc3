/*
 * Drives startup from the title screen to the first scene. The Start coroutine walks a small state
 * machine: state 1 hooks Firebase messaging, readies the platform login and checks a maintenance
 * notice; state 2 waits for the API connection; then the tables are loaded and DeviceLoginReq
 * starts a chain of request callbacks. That chain runs through platform or device login to
 * AccountGet, which fills the user data and requests the inbox. InBoxGetResp finally picks the
 * scene to load. Each step reports progress out of pTotal on the title panel, and auth failures
 * end in a popup that quits the app.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using Core.Utils;
using App.Net;
using App.Enum;
using App.Data;
using TBL.Data;
using Firebase.Analytics;

public class AppMain : MonoBehaviour
{
	public UILabel label;
	/// <summary>
	/// 1 runs the platform and maintenance checks, 2 waits for the API link, and 3 means ready for
	/// table loading. It starts at 3 when the tables are already loaded.
	/// </summary>
	protected int state = 1;
	/// <summary>
	/// Number of title progress steps; 99 is shown instead when table loading does not reach END.
	/// </summary>
	private int pTotal = 14;
	/// <summary>
	/// Set by the first inbox reply so that the next scene is loaded once.
	/// </summary>
	protected bool IsLoadedScene;

	static Ranking.OnRecv actRankRecv;
	static Action actRankCheck;

	IEnumerator Start ()
	{
    	Application.targetFrameRate = GameOption.FrameRate;

		if( Singleton<Table.Manager>.Instance.State == TABLE_LOAD.END )
        {
			state = 3;
		}

		Global.Manager.UI.Panel.ShowTitle();
		Global.Manager.UI.Panel.ShowTitleProcess(1, pTotal);

		// This runs asynchronously; ADID is filled in whenever the callback fires, and the
		// maintenance check below reads it.
		Application.RequestAdvertisingIdentifierAsync(
		(string advertisingId, bool trackingEnabled, string error) => {
			Global.Info.ADID = advertisingId;

			AppLogger.Debug("AppMain.AdvertisingID :" + advertisingId + " " + trackingEnabled + " " + error);
		});

		if(state == 1)
		{
			// Subscribe for firebase notification
			GetDeviceInfo();
			Global.Manager.UI.Panel.ShowTitleProcess(2, pTotal);

			// A failure to hook Firebase is logged and startup goes on.
			try {
				Firebase.Messaging.FirebaseMessaging.TokenReceived += this.OnTokenReceived;
				Firebase.Messaging.FirebaseMessaging.MessageReceived += this.OnMessageReceived;
			}
			catch(Exception ex) {
				AppLogger.Warn("Firebase.Messaging.FirebaseMessaging:{0}", ex.Message);
			}
			Global.Manager.UI.Panel.ShowTitleProcess(3, pTotal);
			
			try { 
				GameManager.Inst.Platform.Ready();
			}
			catch(Exception ex){
				// A platform that fails to get ready is marked loaded, so the login wait below
				// does not hold up startup.
				GameManager.Inst.Platform.IsLoaded = true;
				AppLogger.Warn("Platform:{0}", ex.Message);
			}

			Global.Manager.UI.Panel.ShowTitleProcess(4, pTotal);
		}

		Global.Manager.UI.Panel.ShowTitleProcess(5, pTotal);

		// Creates a bare 24-point UILabel named Text under the UI root only if one is not already
		// there.
		if(Global.Manager.UI.Panel.UIRoot.transform.Find("Text") == null)
		{
			GameObject textObj = new GameObject();
			textObj.name = "Text";
			NGUITools.AddChild(Global.Manager.UI.Panel.UIRoot, textObj);
			label = textObj.AddComponent<UILabel>();
			label.fontSize = 24;
			label.SetDimensions(1280, 500);
			Font fontType = Resources.Load<Font>("Font/SDKukdetopokki-bBd");
			label.trueTypeFont = fontType;
		}

		// waitTime is the API connection timeout in seconds, and waitLogin caps the one-second
		// waits spent on the platform login.
		float waitTime = 30f;
		bool bShowPanel = false;
		int waitLogin = 3;
		while(state < 3)
		{
			yield return null;
			
			if(state == 1)
			{
				Global.Manager.UI.Panel.ShowTitleProcess(6, pTotal);

				// The counter is decremented on every check, so at most three waits happen (at 3,
				// 2 and 1) before startup continues, whether or not the platform has loaded.
				if ( waitLogin-- > 0 && !GameManager.Inst.Platform.IsLoaded)
				{
					yield return new WaitForSeconds(1f);

					AppLogger.Debug("Waiting for Platform Login Result...");
					continue;
				}

				Global.Manager.UI.Panel.ShowTitleProcess(7, pTotal);
				// Only a reply whose text starts with '{' is decoded; an empty or other reply
				// moves on to state 2.
				WWW wwwInfo = new WWW(Global.Info.Maintenance);
				yield return wwwInfo;

				try {
					if(!string.IsNullOrEmpty(wwwInfo.text) && '{' == wwwInfo.text[ 0 ]) {
						Maintenance maintenance = NJson.Decode<Maintenance>(wwwInfo.text);
						if(maintenance != null && maintenance.flag == 1)
						{
							bool bBlock = false;
							// Each listed adid is stored Base64-encoded. A device whose ADID
							// matches one skips the notice and carries on to state 2.
							if(maintenance.adid != null)
							{
								string adid = Global.Info.ADID.ToString();
								for(int i = 0; i < maintenance.adid.Count; i++)
								{
									string text = Encoding.UTF8.GetString(System.Convert.FromBase64String(maintenance.adid[i]));
									if(adid.Equals(text))
									{
										bBlock = true;
										break;
									}
								}
							}

							if(!bBlock)
							{
								string text;
								// The notice text is looked up by the current language, falling
								// back to the EN entry, and is itself Base64-encoded UTF-8.
								if(maintenance.langs.ContainsKey(Global.Info.Language))
								{
									text = maintenance.langs[ Global.Info.Language ];
								}
								else
								{
									text = maintenance.langs[ "EN" ];
								}

								text = Encoding.UTF8.GetString(System.Convert.FromBase64String(text));
								Global.Manager.UI.Panel.ShowPanel( UI_PANEL.APPLICATION_QUIT, string.Empty, text );
								// Leaves the wait loop with state still 1 after showing the quit
								// panel.
								break;
							}

							state = 2; //ok
						}
						else
						{
							state = 2; //ok
						}
					}
					else
					{
						state = 2;
					}
				}
				catch(Exception) {
					state = 2;
				}
			}
		
			if(state == 2)
			{
				// Begin is called again on each frame spent in state 2 while waiting for the
				// connection.
				Singleton<ApiTrans>.Inst.Begin();
				Global.Manager.UI.Panel.ShowTitleProcess(8, pTotal);

				// A terminated connection is reported through CheckCriticalResult and ends the
				// wait loop.
				if(Singleton<ApiTrans>.Inst.IsTerminated) {
					Singleton<ApiTrans>.Inst.CheckCriticalResult( Singleton<ApiTrans>.Inst.LastError );
					break;
				}

				if(!Singleton<ApiTrans>.Inst.IsReady)
				{
					// The 30 seconds count down in frame time. Below 0 the connection-failed
					// notice is shown once, guarded by bShowPanel; below -10 the app quits, so the
					// limit is 40 seconds in all.
					waitTime -= Time.deltaTime;

					if(waitTime < 0f)
					{
						if(!bShowPanel)
						{
							Singleton<ApiTrans>.Inst.QuitByServer("AppMain", new System.Exception("__connection_failed"));
							bShowPanel = true;
						}

						if(waitTime < -10f)
						{
							Application.Quit();
						}
					}

					continue;
				}

				state = 3;	//ok
				Global.Manager.UI.Panel.ShowTitleProcess(9, pTotal);
				break;
			}
		}

		// The table loader is advanced by hand with MoveNext, so its yielded values are ignored.
		// Loading runs within the frame except for a half-second wait each time the state reads
		// END.
		IEnumerator pNext = Singleton<Table.Manager>.Inst.Init();
		while (  pNext.MoveNext() )
		{
			switch (Singleton<Table.Manager>.Instance.State) {
				case TABLE_LOAD.TBL:
					Global.Manager.UI.Panel.ShowTitleProcess(10, pTotal);
					break;
				case TABLE_LOAD.READY:
					Global.Manager.UI.Panel.ShowTitleProcess(11, pTotal);
					break;
				case TABLE_LOAD.END:
					yield return new WaitForSeconds(0.5f);
					Global.Manager.UI.Panel.ShowTitleProcess(12, pTotal);
					Global.Manager.UI.Panel.ShowTitleLoadEnd();
					break;
			}
		}

		// Login starts only if the tables finished loading.
		if(Singleton<Table.Manager>.Instance.State == TABLE_LOAD.END)
		{
			Global.Manager.UI.Panel.ShowTitleProcess(13, pTotal);
			DeviceLoginReq();
			Global.Manager.UI.Panel.ShowTitleProcess(14, pTotal);
		}
		else
		{
			Global.Manager.UI.Panel.ShowTitleProcess(99, pTotal);
		}
	}

	private void GetDeviceInfo()
	{
		AppLogger.Debug("SystemInfo.deviceModel : {0}", SystemInfo.deviceModel);
		AppLogger.Debug("SystemInfo.deviceName : {0}", SystemInfo.deviceName);
		AppLogger.Debug("SystemInfo.deviceUniqueIdentifier : {0}",SystemInfo.deviceUniqueIdentifier);
		AppLogger.Debug("SystemInfo.deviceType : {0}",SystemInfo.deviceType);
		AppLogger.Debug("SystemInfo.graphicsShaderLevel : {0}",SystemInfo.graphicsShaderLevel);
		AppLogger.Debug("Application.persistentDataPath : {0}", Application.persistentDataPath);
		AppLogger.Debug("Application.systemLanguage : {0}", Application.systemLanguage.ToString());
	}

	/// <summary>
	/// Subscribes to a per-language topic (language EN gives /en/notify) and stores the token as
	/// the push key. Errors are logged, not rethrown.
	/// </summary>
	public void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
	{
		try
		{
			AppLogger.Debug("FCM. Received Registration Token: " + token.Token);
			string topic = string.Format("/{0}/notify", Global.Info.Language).ToLower();
			AppLogger.Debug ("FirebaseMessaging.Subscribe:{0}", topic);
			Firebase.Messaging.FirebaseMessaging.Subscribe(topic);
			Global.Info.PushKey = token.Token;
		}
		catch(Exception ex)
		{
			AppLogger.Error("OnTokenReceived. ex:{0}", ex.Message);
			AppLogger.OnException(ex, false);
		}
	}
	
	/// <summary>
	/// Only logs the sender of an incoming message.
	/// </summary>
	public void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
	{

		try
		{
			AppLogger.Debug("FCM. Received a new message from: " + e.Message.From);
		}
		catch(Exception ex)
		{
			AppLogger.Error("OnMessageReceived. ex:{0}", ex.Message);
			AppLogger.OnException(ex, false);
		}
	}

	/// <summary>
	/// Chooses the login path. With IsAllocMem set, the account is fetched directly; a logged-in
	/// platform account is looked up by auth type and user ID; otherwise a plain device login is
	/// sent.
	/// </summary>
	protected void DeviceLoginReq()
	{
		AppLogger.Debug("DeviceLoginReq. IsAllocMem:{0}, Platform:{1}", Global.Info.IsAllocMem, GameManager.Inst.Platform.IsLogin);

		if(Global.Info.IsAllocMem)
		{
			AccountGet.Req req = new AccountGet.Req();
			Singleton<ApiTrans>.Inst.Push(req, this.AccountGetResp);
		}
		else if(GameManager.Inst.Platform.IsLogin)
		{
			PlatformAuthGet.Req req = new PlatformAuthGet.Req();
			req.authType = GameManager.Inst.Platform.AuthType;
			req.platformKey = GameManager.Inst.Platform.UserID;

			Singleton<ApiTrans>.Inst.Push(req, this.PlatformAuthGetResp);
		}
		else
		{
			DeviceLogin.Req req = new DeviceLogin.Req();
			Singleton<ApiTrans>.Inst.Push(req, this.DeviceLoginResp);
		}
	}

	/// <summary>
	/// A zero uid or auth type 90 leads to a fresh device login. Any other result shows the found
	/// level and nickname and lets the player either connect to that account or start a new device
	/// login.
	/// </summary>
	protected void PlatformAuthGetResp(string result, string reply, ReqBase reqBase)
	{
		try
		{
			Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

			PlatformAuthGet.Ack response = NJson.Decode<PlatformAuthGet.Ack>(reply);

			//신규 사용자	
			if(response.uid == 0L || response.authType == 90)
			{
				this.InitDeviceLogin();
			}
			else
			{
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), string.Format(Global.Manager.UI.Util.UIText("UI_ETC_179"), response.level, response.nick), new Action(()=>
				{
					this.ConnectPlatformID(response);
				}),
				new Action(()=>
				{
					this.InitDeviceLogin();
				}), true );
			}
		}
        catch (Exception ex)
        {
            this.OnAuthException(ex);
        }
	}

	/// <summary>
	/// Sends a device login that carries the platform auth type and user ID.
	/// </summary>
	protected void InitDeviceLogin()
	{
		DeviceLogin.Req req = new DeviceLogin.Req();
		req.userType = GameManager.Inst.Platform.AuthType;
		req.userId = GameManager.Inst.Platform.UserID;

		Singleton<ApiTrans>.Inst.Push(req, this.DeviceLoginResp);
	}

	/// <summary>
	/// Logs in to the existing account found by PlatformAuthGet; DeviceLoginResp handles the reply
	/// and parses it as DeviceLogin.Ack.
	/// </summary>
	private void ConnectPlatformID(PlatformAuthGet.Ack ack)
	{
		UserLogin.Req req = new UserLogin.Req();
		req.target = ack.uid;
		req.authType = GameManager.Inst.Platform.AuthType;
		req.platformKey = GameManager.Inst.Platform.UserID;
		req.userInfo = GameManager.Inst.Platform.UserName;
		
		Singleton<ApiTrans>.Inst.Push(req, this.DeviceLoginResp);
	}

	protected void DeviceLoginResp(string result, string reply, ReqBase req)
	{
		try
		{
			Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

			DeviceLogin.Ack response = NJson.Decode<DeviceLogin.Ack>(reply);

			// Stores the returned user key, AES-encrypted, in the user key file, then sets
			// IsAllocMem so that DeviceLoginReq can go straight to AccountGet.
			string userKeyEnc = Singleton<Aes128>.Inst.EncryptText(response.userKey, Global.Info.UserKeyEnc);
			File.WriteAllText(Global.Info.UserKeyFile, userKeyEnc);

			Global.Info.IsAllocMem = true;
            Singleton<ApiTrans>.Inst.Push(new AccountGet.Req(), this.AccountGetResp);
		}
        catch (Exception ex)
        {
            this.OnAuthException(ex);
        }
	}
	
	protected void AccountGetResp(string result, string reply, ReqBase reqBase)
	{
        try
        {
			Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

            AccountGet.Ack response = NJson.Decode<AccountGet.Ack>(reply);
			// A null decode resends AccountGet, with no limit on retries.
			if(null == response)
			{
				Singleton<ApiTrans>.Inst.Push(new AccountGet.Req(), AccountGetResp);
				return;
			}

			Global.Data.User.Init(response.account);
			Global.Data.Guild.Season = response.season;
			
			DateTime now = Global.Utils.ToLocalTime();
			// Each fever flag is true if any of the listed IAP entries exists with a Date not
			// before the local now.
			Global.Info.IsUsePeriodGoldFeverPackage = Global.Manager.UI.Data.IAPInfo.ContainsKey(132) && Global.Manager.UI.Data.IAPInfo[132].Date >= now
													|| Global.Manager.UI.Data.IAPInfo.ContainsKey(66) && Global.Manager.UI.Data.IAPInfo[66].Date >= now
													|| Global.Manager.UI.Data.IAPInfo.ContainsKey(67) && Global.Manager.UI.Data.IAPInfo[67].Date >= now
													|| Global.Manager.UI.Data.IAPInfo.ContainsKey(68) && Global.Manager.UI.Data.IAPInfo[68].Date >= now
													|| Global.Manager.UI.Data.IAPInfo.ContainsKey(81) && Global.Manager.UI.Data.IAPInfo[81].Date >= now;
			Global.Info.IsUsePeriodPetfoodFeverPackage = Global.Manager.UI.Data.IAPInfo.ContainsKey(278) && Global.Manager.UI.Data.IAPInfo[278].Date >= now;

            // The inbox reply drives the scene load, and the ranking callback does nothing with
            // its result.
            Singleton<ApiTrans>.Inst.Push(new InBoxList.Req(), this.InBoxGetResp);

			Ranking.OnRecv callback = (err, rankAck)=>
			{
			};
			Global.Data.Ranking.GetStageTop(callback);

            Singleton<ApiTrans>.Inst.Push(new EventGet.Req(), Singleton<ApiTrans>.Inst.EventResp);
            
            // Records the app-open event and tags analytics with the account uid.
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventAppOpen);
            FirebaseAnalytics.SetUserId(response.account.uid);
        }
        catch (Exception ex)
        {
            this.OnAuthException(ex);
        }
    }

	protected void InBoxGetResp(string result, string reply, ReqBase reqBase)
	{
		// Unlike the handlers above, errors here are not routed to OnAuthException.
		Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

		InBoxList.Ack response = NJson.Decode<InBoxList.Ack>(reply);
		Global.Data.User.SetInBox(response);
		
		// Only the first inbox reply loads a scene; later replies just refresh the inbox.
		if(IsLoadedScene) return;
		IsLoadedScene = true;
		var language = Singleton<Table.Manager>.Inst.Reader.Language[Global.Info.Language];
		// In order of priority: the terms panel when not yet agreed and the language has Trems1
		// text, then the Goodnight scene when sleep state is 1, otherwise the stage scene.
		if( !Global.Info.Agreement && language.Trems1 != string.Empty )
		{
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.TERMS_PANEL);
			Global.Info.Agreement = true;
		}
		else if(Global.Data.User.Sleep.state == 1) {
			Global.Manager.UI.Panel.LoadScene ("Goodnight", false);
			Global.Data.User.RegisterNotification (false);
		} else {
			Global.Manager.UI.Panel.LoadStageScene ( false );
		}
	}

    protected void OnAuthException(Exception ex)
    {
        // The popup's button quits the app.
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), ex.Message, new Action(()=>
        {
            Application.Quit();
        }), false );
    }
}
