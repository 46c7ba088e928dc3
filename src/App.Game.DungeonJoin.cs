/*
 * Sets up the lobby shown before entering a dungeon. On start it loads a background chosen by
 * dungeon type and checks that generated data exists for the current dungeon and level. It then
 * lines up the joining characters and the helper across the screen, opens the DungeonJoin panel
 * and queues a DungeonIn request. While the scene runs it listens for weapon swaps and re-equips
 * the matching character. OnLeave removes that listener and returns the units to their pools.
 */
using System;
using System.Collections.Generic;
using App.Data;
using App.Enum;
using App.Net;
using App.Unit;
using Core.Utils;
using UnityEngine;
using PC = App.Unit.PC;

public class DungeonJoin : GameBase
{
	// Data
	protected App.Net.Dungeon dungeon;
	
	protected TBL.Data.CDungeonData desc;
	protected List<PC> units;
	protected App.Unit.Helper helper;
	protected Background bg;

	// Events
	public User.WeaponSwapDelegate WeaponSwap;

	protected float posY = -1.5f;

	/// <summary>
	/// Returns the instance stored by the latest OnGameStart, or null before any has run.
	/// </summary>
	public static DungeonJoin Inst
	{
		get
		{
			if (instance == null)
			{
				return null;
			}
			return instance;
		}
	}

	private static DungeonJoin instance = null;

	protected override void OnGameStart()
	{
		instance = this;

		dungeon = Global.Data.User.GetDungeon( Global.Data.User.CurrentDungeon);

		TBL.Data.CDungeonData desc = Core.Utils.Singleton<Table.Manager>.Inst.Reader.DungeonData[Global.Manager.UI.Data.Dungeon.idx];
		// DungeonType 1 picks the gold-dungeon lobby map from the CONST table; any other type
		// picks the regular lobby map.
		int bgIDX = desc.DungeonType == 1 ? (int)Singleton<Table.Manager>.Inst.Reader.CONST["GoldDungeon_Lobby_MapID"].Value : (int)Singleton<Table.Manager>.Inst.Reader.CONST["Dungeon_Lobby_MapID"].Value;

		this.bg = new Background();
		bg.Load(bgIDX);

		var bytes = Core.Utils.Singleton<Table.Manager>.Inst.GenData.Dungeon.Get(dungeon.Index, dungeon.NowLevel).ByteBuffer;
		// Missing data for the dungeon's index and level aborts the start before any unit is
		// created.
		if(bytes == null)
		{
			throw new Exception(string.Format("Invalid Dungeon. Idx:{0}, Level:{1}", dungeon.Index, dungeon.NowLevel));
		}
		
		// The list must exist before CreateCharacter, which first destroys and clears whatever it
		// holds.
		units = new List<PC>();

		this.CreateCharacter();

		Global.Manager.UI.Panel.StartPanel("DungeonJoin");

		// Queued with a null callback, so no reply handler runs here.
		Singleton<ApiTrans>.Inst.AddWaitQueue(new DungeonIn.Req(), null);
	}

	public void CreateCharacter()
	{
		for(int i=0; i<units.Count; i++)
		{
			Destroy(units[i].Viewer);
		}
		units.Clear();

		// Calculate Location
		// 간격, 비율
		int unitCount = dungeon.Joins.Count + 1;
		// Each joining character gets a slot 2.5 wide, plus one slot for the helper, centred on 0.
		// With 2 joins: unitCount 3, width 7.5, begin -3.75, end 3.75, range 2.5; the characters
		// land at x 2.5 and 0, and the helper at -2.5.
		float increace = unitCount * 2.5f;
		float begin = increace/2f * -1;
		float end = increace/2f;
		float range = (end - begin)/unitCount;
		
		// Load PC
		this.WeaponSwap = new User.WeaponSwapDelegate(this.PCWeaponSwapEvent);
		// This subscription is added on every call; the stored reference is what OnLeave removes.
		Global.Data.User.WeaponSwapEvt += this.WeaponSwap;

		// 정렬된 인벤토리에서만 출력하도록 변경
		foreach(int idx in Global.Manager.UI.Data.SortedCharInven)
		{
			// Following the sorted inventory sets the on-screen order, from right to left; entries
			// not in the party or not owned are skipped and take no slot.
			if( dungeon.Joins.Contains(idx) == false )
				continue;

			if(!Global.Data.User.CharacterInven.ContainsKey(idx)) continue;
			
			PC unit = Global.Pool.AllocPC(idx);
			App.Data.PC data = Global.Data.User.CharacterInven[idx].Tag;

			unit.Init(data, Global.Manager.Battle.Dungeon);
			unit.StopKnockBackState();
			unit.SetAni(UNIT_ANI.IDLE);
			// This value is always half of range, so each unit sits at the centre of the slot that
			// ends at end. Air units are raised by 3.
			float increaseCenter = (end - (end - range))/2f;
			if(data.Desc.AirGround == UNIT_TYPE_AIRGROUND.GROUD)
				unit.Spawn( new Vector3(end - increaseCenter, posY, 0) );
			else
				unit.Spawn( new Vector3(end - increaseCenter, posY + 3, 0) );

			// Moves the right edge one slot left for the next unit; the helper takes the slot left
			// over after the loop.
			end -= range;

			units.Add(unit);
		}
		
		// Heler 
        if (helper == null)
        {
            // The helper is allocated only once; later calls just move it into the new last slot.
            helper = Global.Pool.Helper.GetObject();
            helper.Init(Global.Data.User.Helper, Global.Manager.Battle.Dungeon);
            float increaseCenter = (end - (end - range)) / 2f;
            helper.Spawn(new Vector3(end - increaseCenter, posY, 0));
            helper.SetAni(UNIT_ANI.IDLE);
        }
        else
        {
            // Set New Move
            float increaseCenter = (end - (end - range)) / 2f;
            helper.Viewer.transform.position = new Vector3(end - increaseCenter, posY, 0);
        }
	}

	protected override void OnLeave()
	{
		Global.Data.User.WeaponSwapEvt -= this.WeaponSwap;

		this.helper.FreeGameObject();
		Global.Pool.Helper.ReleaseObject(this.helper);

		foreach(PC unit in this.units)
		{
			unit.FreeGameObject();
			Global.Pool.ReleasePC(unit);
		}
	}

	public void PCWeaponSwapEvent(int charIdx, object param)
	{

		// Only the first unit whose character index matches is re-equipped, and no match changes
		// nothing. param must be a boxed int or the cast throws.
		for(int i=0; i<units.Count; i++)
		{
			PC pc = this.units[i];
			if(pc.Data.Idx == charIdx)
			{
				pc.EquipWeapon((int)param);
				break;
			}
		}
	}
}
