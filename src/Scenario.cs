using UnityEngine;
using App.Enum;
using Core.Utils;

/// <summary>
/// Scene controller of the main stage ("Scenario"): runs the idle stage battle of App.Game.Scenario.
/// </summary>
public class Scenario : GameBase
{
	protected App.Game.Scenario game;

	private void Awake()
	{
		eMode = GAME_MODE.SCENARIO;
	}

	protected override void OnGameStart()
	{
		game = new App.Game.Scenario();
		game.SetCamera(Camera.main.transform);
		game.Audio = bgPlay;
		Global.Manager.Battle.SetMode(game);
		Global.Manager.UI.SetMode();
		Global.Manager.UI.SetBattleEvt();
		Global.Manager.UI.Panel.StartPanel("Scenario");
		game.Load(Global.Data.User.Stage);
	}

	protected override void OnGameTick(float tick)
	{
		game.Next(tick);
	}

	protected override void OnMouseDown()
	{
		// A tap counts for a dancing helper, closes a clickable still image, or starts a camera drag.
		if(game.Helper != null)
			game.Helper.OnClickEvent();
		if(game.IsShowStill)
		{
			game.StopStillImage();
			return;
		}
		DragCameraMouseDown();
	}

	protected override void OnMouseUp()
	{
		DragCameraMouseUp();
	}

	protected override void OnLeave()
	{
		try{
			if(game != null)
			{
				game.RemoveJumpStartingStagesFx();
				game.RemoveAll();
			}
		}
		catch(System.Exception e)
		{
			AppLogger.OnException(e, false);
		}
	}
}
