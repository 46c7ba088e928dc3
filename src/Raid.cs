using UnityEngine;
using App.Enum;
using Core.Utils;

/// <summary>
/// Scene controller of the guild raid ("Raid"): runs App.Game.Raid, which opens its own panels.
/// </summary>
public class Raid : GameBase
{
	protected App.Game.Raid game;

	private void Awake()
	{
		eMode = GAME_MODE.RAID;
	}

	protected override void OnGameStart()
	{
		game = new App.Game.Raid();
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
