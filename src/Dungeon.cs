/*
 * Loads the user's current dungeon into an App.Game.Dungeon after checking that generated data
 * exists for its index and level. It ticks the game each frame and lets mouse presses drag the
 * camera.
 */
using UnityEngine;
using System;
using App.Enum;
using Core.Utils;

public class Dungeon : GameBase
{
	protected App.Net.Dungeon data;
	protected App.Game.Dungeon game;

	private void Awake()
	{
		eMode = GAME_MODE.DUNGEON;
	}

	protected override void OnGameStart()
	{
		data = Global.Data.User.GetDungeon(Global.Data.User.CurrentDungeon);
		if(Singleton<Table.Manager>.Inst.GenData.Dungeon.Get(data.Index, data.NowLevel).ByteBuffer == null)
		{
			throw new Exception(string.Format("Invalid Dungeon. Idx:{0}, Level:{1}", data.Index, data.NowLevel));
		}

		game = new App.Game.Dungeon();
		game.SetCamera(Camera.main.transform);
		game.Audio = bgPlay;
		Global.Manager.Battle.SetMode(game);
		Global.Manager.UI.SetMode();
		Global.Manager.UI.SetBattleEvt();
		Global.Manager.UI.Panel.StartPanel("Dungeon");
		game.Load(data);
	}

	protected override void OnGameTick(float tick)
	{
		game.Next(tick);
	}

	protected override void OnMouseDown()
	{
		DragCameraMouseDown();
	}

	protected override void OnMouseUp()
	{
		DragCameraMouseUp();
	}

	protected override void OnLeave()
	{
		try{
			// game is still null when OnGameStart threw on missing dungeon data.
			if(game != null)
				game.RemoveAll();
		}
		catch(System.Exception e)
		{
			AppLogger.OnException(e, false);
		}
	}
}
