using UnityEngine;
using App.Enum;
using Core.Utils;

/// <summary>
/// Scene controller of sleep mode ("Goodnight"): no battle runs here. GOODNIGHT_PANEL needs the
/// SleepGet reply as its data (StartPanel("Goodnight") opens it without any), so the controller asks
/// the server for the sleep and opens GOODNIGHT_PANEL with the reply, which does the rest.
/// </summary>
public class Goodnight : GameBase
{
	protected override void OnGameStart()
	{
		Global.Manager.UI.SetMode();
		Singleton<App.Net.ApiTrans>.Inst.PushSync(new App.Net.SleepGet.Req(), OnSleepGetRecv);
	}

	private void OnSleepGetRecv(string result, string reply, App.Net.ReqBase reqBase)
	{
		if (result != "success")
		{
			return;
		}
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GOODNIGHT_PANEL, NJson.Decode<App.Net.SleepGet.Ack>(reply));
	}
}
