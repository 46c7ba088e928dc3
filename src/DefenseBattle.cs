/*
 * Runs an App.Game.DefenseBattle the same way as the other modes and turns clicks into actions:
 * using the ads capsule, or starting rage mode by tapping a player unit.
 */
using UnityEngine;
using System;
using static Global;
using App.Net;
using App.Unit;
using App.Data;
using Game = App.Game;
using App.Enum;
using Core.Utils;

public class DefenseBattle : GameBase
{
	protected Game.DefenseBattle game;

	private void Awake()
	{
		eMode = GAME_MODE.DEFENSE;
	}

	protected override void OnGameStart()
	{
		game = new Game.DefenseBattle();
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
		catch(System.Exception)
		{
		}
	}
	
	protected override void OnMouseDown()
	{
		if(Camera.main == null)
			return;

		Vector3 clickPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		// Clicks below world y -2.31 are ignored, as is input while paused or outside the battle
		// state.
		if (clickPos.y < -2.31f)
			return;

		// 일시정지 상태
		// 로딩중
		// 일반 상태가 아니라도 입력 막음
		if(game.IsPause || game.State != STAGE_STATE.BATTLE)
			return;		
		// The capsule is checked before the rage-event guard, so it works during a rage event.
		// Otherwise the first player unit hit that is neither a summon nor on standby starts rage
		// mode.
		if(null!=game.AdsCapsule)
		{
			DEFModeAdsCapsule adsCapsule = game.AdsCapsule;
			if(adsCapsule.IsCollision(clickPos))
			{
				game.TryUseAdsCapsule();
				return;
			}
		}
		if(Global.Manager.UI.Panel.RageEvnet>0)
		{
			return;
		}

		Game.UnitList list = game.GetUnitList(UNIT_GROUP.PLAYER);
		foreach(GameUnit PCUnit in list)
		{
			if(PCUnit.IsSummon || PCUnit.Data.IsStandBy)
				continue;

			if(PCUnit.IsCollision(clickPos, true))
			{
				game.BeginRageMode(null);
				return;
			}
		}
	}
}
