using UnityEngine;
using App.Enum;
using Core.Utils;

/// <summary>
/// Scene controller of the planet stages ("Planet"): runs App.Game.Planet on the planet the user
/// is playing.
/// </summary>
public class Planet : GameBase
{
	protected App.Game.Planet game;

	private void Awake()
	{
		eMode = GAME_MODE.PLANET;
	}

	protected override void OnGameStart()
	{
		game = new App.Game.Planet();
		game.SetCamera(Camera.main.transform);
		game.Audio = bgPlay;
		Global.Manager.Battle.SetMode(game);
		Global.Manager.UI.SetMode();
		Global.Manager.UI.SetBattleEvt();
		Global.Manager.UI.Panel.StartPanel("Planet");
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
				game.RemoveAll();
		}
		catch(System.Exception e)
		{
			AppLogger.OnException(e, false);
		}
	}
}
