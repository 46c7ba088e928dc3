/*
 * Builds an App.Game.CapsuleKingdom game and gives it the camera and music. It registers the game
 * with the battle and UI managers before loading, advances it each tick, and clears it on leave,
 * logging any error.
 */
using UnityEngine;
using App.Net;
using App.Unit;
using App.Enum;
using Core.Utils;

public class CapsuleKingdom : GameBase
{
	protected App.Game.CapsuleKingdom	game;

	private void Awake()
	{
		eMode = GAME_MODE.CAPSULEKINGDOM;
	}

	protected override void OnGameStart()
	{
		game = new App.Game.CapsuleKingdom();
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
			game.RemoveAll();
		}
		catch(System.Exception e)
		{
			AppLogger.OnException(e, false);
		}
	}
}
