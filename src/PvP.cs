using UnityEngine;
using App.Enum;
using Core.Utils;

/// <summary>
/// Scene controller of the PvP battle ("PvP"): starts the match found by PvPNextGet
/// (PvPGameStart: the opponent's account, the game key, the ticket spent), then runs App.Game.PvP,
/// which opens its own panels.
/// </summary>
public class PvP : GameBase
{
	protected App.Game.PvP game;

	private void Awake()
	{
		eMode = GAME_MODE.PVP;
	}

	protected override void OnGameStart()
	{
		game = new App.Game.PvP();
		game.SetCamera(Camera.main.transform);
		game.Audio = bgPlay;
		Global.Manager.Battle.SetMode(game);
		Global.Manager.UI.SetMode();
		Global.Manager.UI.SetBattleEvt();

		game.IsLoaded = false;
		Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.PvPGameStart.Req(Global.Data.User.pvpNext.uid), OnGameStartRecv);
	}

	/// <summary>
	/// A refused start shows the server's message and goes back to the stage scene.
	/// </summary>
	void OnGameStartRecv(string result, string reply, App.Net.ReqBase reqBase)
	{
		if (result != "success")
		{
			Global.Data.User.pvpNext = null;
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[] {
				Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(result),
				(System.Action)delegate { Global.Manager.UI.Panel.LoadStageScene(false); }
			});
			return;
		}
		App.Net.PvPGameStart.Ack ack = NJson.Decode<App.Net.PvPGameStart.Ack>(reply);
		Global.Data.User.pvpInfo = ack;
		if (ack.ticket != null)
			Global.Data.User.PvPTicket.Set(ack.ticket);
		game.Load();
	}

	protected override void OnGameTick(float tick)
	{
		game.Next(tick);
	}

	protected override void OnLeave()
	{
		try{
			if(game != null)
				game.RemoveAll();
		}
		catch(System.Exception e)
		{
			AppLogger.OnException(e, false);
		}
	}
}
