using UnityEngine;
using App.Enum;
using Core.Utils;

/// <summary>
/// Scene controller of the PvP battle ("PvP"): runs App.Game.PvP, which opens its own panels.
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
