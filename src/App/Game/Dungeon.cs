using System;
using System.Collections;
using System.Collections.Generic;
using Core.BigInt;
using Core.Utils;
using UnityEngine;
using TBL;
using App.Data;
using App.Enum;
using App.Net;
using App.Unit;

namespace App.Game
{
	/// <summary> 던젼 관리자 </summary>
	public class Dungeon : GameMode
	{
		/// <summary> 던젼 설명서 </summary>
		TBL.Data.CDungeonData desc = default(TBL.Data.CDungeonData);
		/// <summary> 기준이 되는 던젼 단계 </summary>
		TBL.Data.CDungeonLevelData pLevel = default(TBL.Data.CDungeonLevelData);
		/// <summary> 던젼 정보 </summary>
		Net.Dungeon dungeon = null;

		/// <summary> 던젼 보상 </summary>
		protected RewardList rewards = null;

		/// <summary> 지난 전투 시간 </summary>
		double prevTime = 0f;

		/// <summary> 던젼 시간 </summary>
		float remainTime = 0;

		/// <summary> 던젼 시간초과 여부 </summary>
		bool isTimeout = false;

		/// <summary> 이미 클리어를 한 던젼 인가요?? </summary>
		bool bAlreadyEnd = false;

		public Dungeon() : base(App.Enum.GAME_MODE.DUNGEON)
		{
			destX = 0.1f;
		}

		App.Net.DungeonBegin.Req dungeonBegin = new Net.DungeonBegin.Req();
		App.Net.DungeonClear.Req dungeonClear = new Net.DungeonClear.Req();

		public Net.DungeonClear.Req ClearReq { get { return this.dungeonClear; } }

		/// <summary>
		/// 남은 시간.
		/// </summary>
		/// <value>The remain time.</value>
		public float RemainTime { get { return remainTime < 0 ? 0 : remainTime; } }

		/// <summary>
		/// Runs once per frame while the mode is active; only BATTLE, END and FAIL do work, every
		/// other state just waits for the next frame.
		/// </summary>
		protected override IEnumerator GetNextTick()
		{
			isTimeout = false;

			while (true)
			{
				yield return null;

				switch (State)
				{
					case App.Enum.STAGE_STATE.BATTLE:
						// 대사 모션 처리
						if (pDialogue != null)
						{
							if (pDialogue.MoveNext() == false)
							{
								pDialogue = null;
							}
						}

						// The limit shrinks with scaled time, so a faster TimeScale also spends
						// the limit faster.
						remainTime -= Time.deltaTime * TimeScale;
						// isTimeout makes the timeout fire once; without it GameTimeOut would run
						// again every frame while remainTime stays at or below zero.
						if (!isTimeout && remainTime <= 0)
						{
							remainTime = 0;
							GameTimeOut();
							isTimeout = true;
						}

						Works();
						break;
					case App.Enum.STAGE_STATE.END:
						EndProcess();
						break;
					case App.Enum.STAGE_STATE.FAIL:
						// Setting IDLE right after OnEnd keeps the failure from being reported
						// again on the next frame.
						OnEnd(pLevel.ID, false);
						State = STAGE_STATE.IDLE;
						break;
				}
			}
		}		

		/// <summary>
		/// An already cleared stage skips the begin request and the time limit and goes straight to
		/// END, where EndProcess reports it without a clear request.
		/// </summary>
		protected override void OnReady(object sender, WaitTimer.eState st)
		{			
			if (bEnd)
			{
				bAlreadyEnd = true;

				State = STAGE_STATE.END;

				OnClear(stageNo);
			}
			else
			{
				bAlreadyEnd = false;
	
				// -------------------
				// 던전을 시작한다는건 전송해야 합니다.
				// -------------------

				this.dungeonBegin.idx = this.dungeon.Index;
				this.dungeonBegin.stageNo = this.dungeon.LastStage;
				this.dungeonBegin.level = this.dungeon.NowLevel;

				// The request object is reused between runs, so both lists are cleared before
				// refilling to avoid sending the previous run's entries.
				this.dungeonBegin.joins.Clear();
				for (int i = 0; i < this.dungeon.Joins.Count; ++i)
				{
					this.dungeonBegin.joins.Add(this.dungeon.Joins[i]);
				}

				// 시간 버프류를 보낸다.
				this.dungeonBegin.buffs.Clear();
				if (Global.Data.User.IsLoaded)
				{
					var list = Global.Data.User.ShopTimeBuff;
					for (int i = 0; i < list.Count; ++i)
					{
						var shop = list[i];
						this.dungeonBegin.AddBuffTime(shop.Index, (int)shop.TTL, (int)shop.CoolTime, shop.time);
					}
				}

				// The begin request is sent before the countdown starts; the gameKey from its
				// reply is stored on the clear request.
				Singleton<ApiTrans>.Inst.Push(this.dungeonBegin, this.OnBeginRecv);
				// -------------------

				remainTime = Singleton<Table.Manager>.Inst.Reader.CONST["Dungeon_TimeLimit"].Value;

				base.OnReady(sender, st);
			}
		}

		/// <summary>
		/// Any result other than "success" pauses the game and shows an error popup whose callback
		/// reloads the stage scene.
		/// </summary>
		protected void OnBeginRecv(string result, string reply, Net.ReqBase reqBase)
		{
			try
			{
				if (result != "success")
				{
					Pause();

					Action callback = delegate
					{
						Global.Manager.UI.Panel.LoadStageScene(false);
					};

					Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, 
						new object[] { 
							Global.Manager.UI.Util.UIText("UI_ETC_140"), // "에러발생"
							Global.Manager.UI.Util.UIText(result),
							callback
						}
					);
					return;
				}

				var ack = NJson.Decode<App.Net.DungeonBegin.Ack>(reply);
				// The clear request carries this key, so a clear can only match a begin that
				// succeeded.
				this.ClearReq.gameKey = ack.gameKey;

				if (ack.limitAdReroll != null)
				{
					Global.Data.User.SetCountLimitedAction(ack.limitAdReroll);
				}
				if (ack.limitGoldReroll != null)
				{
					Global.Data.User.SetCountLimitedAction(ack.limitGoldReroll);
				}
			}
			catch (Exception e)
			{
				AppLogger.OnException(e);
			}
		}

		/// <summary> 던젼 로딩 </summary>
		/// <param name="data">데이터.</param>
		public void Load(Net.Dungeon data)
		{
			Global.Data.User.ResetShopBuff();

			List<float> ts = new List<float>();
			float t = Time.realtimeSinceStartup;

			dungeon = data;

			desc = Singleton<Table.Manager>.Inst.GenData.Dungeon.Get(data.Index, data.NowLevel);

			// 배경 로딩
			pLevel = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[dungeon.LastStage];
			this.stageNo = pLevel.ID;
			stageId = stageNo;
			bg.Load(pLevel.MapID);

			// Rage Mode 복구.
			if (dungeon.rage.backup.count != -1)
			{
				dungeon.rage.Set(dungeon.rage.backup);
			}
			ResetRageLast();
			// The backup is refreshed after ResetRageLast so a reload starts from this charge and
			// timestamp.
			dungeon.rage.backup.Set(dungeon.rage);

			// PC 로딩
			InitPC(data.Joins);
			InitHelper();

			ts.Add(Time.realtimeSinceStartup);

			// NPC 로딩
			bEnd = (data.Clears.IndexOf(data.LastStage) >= 0);
			if (!bEnd)
			{
				InitNPC();
			}

			ts.Add(Time.realtimeSinceStartup);

			// 레디 카운트 다운
			timers.AddTimer(0.2f, readyEvt);

			UnitList npcs = GetUnitList(App.Enum.UNIT_GROUP.PLAYER);
			for (int i = 0; i < npcs.Count; ++i)
			{
				App.Unit.PC unit = (App.Unit.PC)npcs[i];
				unit.ApplyGameStats(null, WaitTimer.eState.WORK);
			}
			// 펫 적용.
			this.helper.ApplyGameStats(null, WaitTimer.eState.WORK);

			CheckLoadStage();
			OnLoad(pLevel.ID);

			ts.Add(Time.realtimeSinceStartup);

			foreach (var item in ts)
			{
				AppLogger.Debug("Dungeon.Load. ts:{0:F}", item - t);
			}
		}

		/// <summary> PC 초기화 </summary>
		/// <param name="joins">던젼 참가 캐릭터 idx</param>
		protected void InitPC(List<int> joins)
		{
			float lastX = -10f;
			for (int i = 0; i < joins.Count; ++i)
			{
				int idx = joins[i];
				if (Global.Data.User.CharacterInven.ContainsKey(idx) == false)
				{
					continue;
				}

				Net.Character netData = Global.Data.User.CharacterInven[idx];
				global::App.Unit.PC unit = Global.Pool.AllocPC(idx);
	
				// 던전 참가 캐릭터 ID 리스트
				var ch = netData.Tag;
				ch.IsStandBy = false;
				unit.Init(ch, this);
	
				ctrlList.AddUnit(unit);
	
				if (lastX < unit.Position.x)
				{
					lastX = unit.Position.x;
				}
			}

			MoveCamera(lastX, true);
		}

		/// <summary> NPC 초기화 </summary>
		protected void InitNPC()
		{
			float t = Time.realtimeSinceStartup;
			int levelDesign = pLevel.LevelData;

			if (Singleton<Table.Manager>.Inst.Reader.LevelDesign.ContainsKey(levelDesign) == false)
			{
				return;
			}

			this.monLv = desc.MonsterLevel;
			// Each level band adds its own increment for the levels it covers. Example: bands
			// start at 1 and 11 with increments 2 and 3, NowLevel 15: the first band counts levels
			// 1 to 10 for 20, the second 11 to 15 for 15, so monLv rises by 35.
			for (int i = 0; i < desc.DungeonLvLength; ++i)
			{
				if (this.dungeon.NowLevel < desc.DungeonLv(i))
				{
					break;
				}

				int nowLevel = this.dungeon.NowLevel;
				if (i < desc.DungeonLvLength - 1 && desc.DungeonLv(i + 1) <= this.dungeon.NowLevel)
				{
					nowLevel = desc.DungeonLv(i + 1) - 1;
				}

				this.monLv += (nowLevel - desc.DungeonLv(i) + 1) * desc.MonsterLevelInc(i);
			}

			TBL.Data.CLevelDesign lvDesign = Singleton<Table.Manager>.Inst.Reader.LevelDesign[levelDesign];

			// posCount holds the total monsters per position and posNow the index of the next one,
			// so Spawn can spread units sharing a position.
			Dictionary<int, int> posCount = new Dictionary<int, int>();
			Dictionary<int, int> posNow = new Dictionary<int, int>();

			for (int i = 0; i < lvDesign.IDLength; ++i)
			{
				// An ID of 0 is an empty slot and is skipped in both passes so the counts match
				// the spawns.
				if (lvDesign.ID(i) == 0)
					continue;

				int pos = lvDesign.POS(i);
				if (posCount.ContainsKey(pos) == false)
					posCount[pos] = 0;

				posCount[pos]++;
			}

			for (int i = 0; i < lvDesign.IDLength; ++i)
			{
				float t2 = Time.realtimeSinceStartup;

				if (lvDesign.ID(i) == 0)
					continue;

				int pos = lvDesign.POS(i);
				if (posNow.ContainsKey(pos) == false)
					posNow[pos] = 0;

				App.Data.NPC unitDesc = new App.Data.NPC(lvDesign.ID(i), this.monLv, UNIT_GROUP.ENEMY);
	
				// 유닛 풀에서 몬스트 할당.
				global::App.Unit.NPC unit = Global.Pool.NPC.GetObject(unitDesc.Idx);
				unit.Init(unitDesc, this);
				unit.Spawn(pos, posNow[pos], posCount[pos]);

				ctrlList.AddUnit(unit);

				posNow[pos]++;
			}
		}

		/// <summary>
		/// RunAway_Event 연출로 인하여, 소환사 전투용으로 구분해서 사용할 수밖에 없음.
		/// </summary>
		public override void RunAway()
		{
			// FAIL is set after a one second delay instead of at once.
			timers.AddTimer(1f, delegate(object param, WaitTimer.eState st)
			{
				State = STAGE_STATE.FAIL;
			});
		}

		/// <summary> Joins 에 대한 보상 </summary>
		public RewardList Rewards { get { return rewards; } }

		/// <summary> 마무리 작업 처리 </summary>
		protected void EndProcess()
		{
			// An already cleared stage only ends the scene; no clear request is sent.
			if (bAlreadyEnd)
			{
				OnEnd(pLevel.ID, true);
				State = STAGE_STATE.IDLE;
			}
			else
			{
				this.dungeonClear.idx = dungeon.Index;
				this.dungeonClear.clear = dungeon.LastStage;
				this.dungeonClear.next = dungeon.LastStage;
				this.dungeonClear.SetNowLv(dungeon.NowLevel);

				State = STAGE_STATE.IDLE;

				// 던젼 승리한 캐릭터들 대기 모션으로
				UnitList unitlist = GetUnitList(App.Enum.UNIT_GROUP.PLAYER);
				for (int i = 0; i < unitlist.Count; ++i)
				{
					try
					{
						App.Unit.GameUnit unit = unitlist[i];
						unit.SetAni(App.Enum.UNIT_ANI.IDLE);
					}
					catch (Exception e)
					{
						AppLogger.OnException(e);
					}
				}

				// Perfect
				if (dungeon.Joins.Count == unitlist.Count)
				{
					dungeonClear.bPerfect = 1;
				}
				else
				{
					dungeonClear.bPerfect = 0;
				}

				// 선택지에 따른 다음 스테이지 설정.
				if (pLevel.Fork == 0 && pLevel.RewardArm == 0)
				{
					TBL.Data.CDungeonLevelData lv = Singleton<Table.Manager>.Inst.GenData.Dungeon.Levels[desc.DungeonID].Find(dungeon.Route, pLevel.Stage + 1);
					if (lv.ByteBuffer == null)
					{
						// 3-3 전에 선택한 route1에서 3-3을 가지고 있지 않은 경우 route0의 3-3을 찾는다.
						lv = Singleton<Table.Manager>.Inst.GenData.Dungeon.Levels[desc.DungeonID].Find(pLevel.Route, pLevel.Stage + 1);
					}
				
					// 3-3 전에 선택한 route1에서 route0, route1에 모두 4-1이 없는 경우가 있다.
					if (lv.ByteBuffer == null)
					{
						// With no next stage on either route the current stage is kept as the next
						// one.
						lv = pLevel;
					}

					dungeon.SetNext(lv.ID);
				}
				// Read again after SetNext so the request carries the updated stage.
				this.dungeonClear.next = dungeon.LastStage;

				// 던전을 종료할때 queue에 남아있던 Backup 정보를 전부 초기화 한다.
				dungeon.rage.backup.count = -1;
				this.dungeonClear.rage.Set(this.dungeon.rage);

				Singleton<Net.ApiTrans>.Inst.Push(this.dungeonClear, this.OnDungeonClear);
			}
		}

		protected void OnDungeonClear(string result, string reply, ReqBase reqBase)
		{
			try
			{
				if (result != "success")
				{
					// A failed clear is thrown into the catch below, which logs it and ends the
					// stage as not cleared.
					throw new Exception(result);
				}

				var ack = NJson.Decode<App.Net.DungeonClear.Ack>(reply);

				// 클리어 던전을 변경해준다.
				Global.Data.User.Dungeons[ack.item.Index] = ack.item;

				// 즉시 획득
				if (ack.boxID > 0)
				{
					Global.Data.User.AddBoxInven(ack.boxID, 1, 0);
					Global.Data.User.OnAddBox(ack.boxID, 1);
				}

				// 무기 즉시 획득.
				if (ack.arm > 0)
				{
					Global.Data.User.AddWeaponInven(ack.arm, ack.count);
				}

				OnEnd(pLevel.ID, true, ack);
			}
			catch (Exception e)
			{
				AppLogger.OnException(e);
				OnEnd(pLevel.ID, false);
			}
		}

		/// <summary>
		/// Moves the rage clock to now so elapsed time is measured from this point; a negative
		/// stored time is raised to 0.
		/// </summary>
		public void ResetRageLast()
		{
			AppLogger.Debug("ResetRageLast");

			dungeon.rage.last = Global.Utils.MSecs();
			if (dungeon.rage.time < 0)
			{
				dungeon.rage.time = 0;
			}
			
			prevTime = dungeon.rage.last;
		}

		/// <summary>
		/// RageMode 수 를 구한다.
		/// </summary>
		/// <returns>The rage count.</returns>
		protected override int GetRageCount()
		{
			int max = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Dungeon_Rage_Count"].Value;

			long now = Global.Utils.MSecs();
			if (now - prevTime > 10000)
			{ // 10초 이상 차이가 나면, OnPause 를 한 것으로 간주하고 IsPause() 에서 OnPause 처리가 되지 않은 시점에 
				// 게임을 재개했을때에, Rage Mode 재개재 스톱워치가 53 또는 54 초 까지 늘어나는 문제가 있어서 보정하기 위함.
				ResetRageLast();
			}
			prevTime = now;

			if (Global.Info.FullRageMode)
			{
				return max;
			}
			
			// 화면 밖으로 나가면, 중단되도록 기획서에 적혀있으나, 기존 시점에서는 변경하지 않음.
			if (now == dungeon.rage.last || Global.Info.OffPauseTime > 0)
			{
				return dungeon.rage.count;
			}

			// At full charge or outside battle the clock still moves forward so that idle time is
			// not banked.
			if (dungeon.rage.count >= max || State != App.Enum.STAGE_STATE.BATTLE)
			{
				dungeon.rage.last = now;
				return dungeon.rage.count;
			}

			double elapsed = (now - dungeon.rage.last) * TimeScale;
			// A negative gap means the clock went backwards; the clock is reset and no charge is
			// added.
			if (elapsed < 0)
			{
				ResetRageLast();
				return dungeon.rage.count;
			}

			dungeon.rage.time += elapsed;
			dungeon.rage.last = now;
			int term = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Dungeon_Rage_Recover"].Value;
			// Whole seconds divided by the term. Example: term 30 and 65000 ms stored gives 65 /
			// 30 = 2.
			int inc = Mathf.FloorToInt((int)(dungeon.rage.time / 1000) / term);

			if (inc < 1)
			{
				return dungeon.rage.count;
			}

			// When two or more charges have built up, all of them are granted and their time is
			// removed.
			if (inc > 1)
			{
				dungeon.rage.count += inc;
				dungeon.rage.time -= (inc * term * 1000);
			}
			else
			{
				dungeon.rage.count += inc;
				// Only the used part of the time is removed; the rest carries over to the next
				// charge.
				dungeon.rage.time -= (inc * term * 1000);
				if (dungeon.rage.time < 0)
				{
					dungeon.rage.time = 0;
				}
			}

			// Max 처리
			if (dungeon.rage.count >= max)
			{
				dungeon.rage.count = max;
				dungeon.rage.time = 0;
			}

			return dungeon.rage.count;
		}

		protected override float GetRageGuage()
		{
			if (dungeon.rage.time == 0)
			{
				return 0;
			}

			float term = (float)Singleton<Table.Manager>.Inst.Reader.CONST["Dungeon_Rage_Recover"].Value;
			// Percent of the way to the next charge, counting whole seconds only. Example: 15500
			// ms with term 30 gives 15 / 30 * 100 = 50.
			return (int)(dungeon.rage.time / 1000) / term * 100;
		}

		public override void BeginRageMode(GameUnit unit)
		{
			if (this.RageCount < 1 || State != App.Enum.STAGE_STATE.BATTLE)
			{
                return;
			}

			// A charge is spent only when the unit actually enters rage mode.
			if (unit.BeginRageMode(0) == true)
			{
				dungeon.rage.count--;
			}
		}

		/// <summary> 지정된 던젼 단계에 대한 대화 내용을 로딩 한다. </summary>
		protected override void CheckLoadStage()
		{
			startTime = 0;
			pDialogueList = null;

			// Dialogue plays only when the current dungeon level equals the stage's dialogue
			// level.
			if (pLevel.DialogueDungeonLevel == dungeon.NowLevel
				&& Singleton<Table.Manager>.Inst.GenData.Dialogue.ContainsKey(pLevel.DialogueID))
			{
				pDialogueList = Singleton<Table.Manager>.Inst.GenData.Dialogue[pLevel.DialogueID];
				pDialogue = BeginDialogue();
				dialgueIdx = 0;
			}
		}

		/// <summary> 전투시간 경과 </summary>
		protected void GameTimeOut()
		{
			try
			{
				UnitList unitlist = GetUnitList(App.Enum.UNIT_GROUP.PLAYER);
				for (int i = 0; i < unitlist.Count; ++i)
				{
					GameUnit unit = unitlist[i];
					unit.ForceDie();
				}

				bEnd = true;

				OnBattleEnd(false);
			}
			catch (Exception)
			{
			}
		}

		/// <summary> 체력 구하기 </summary>
		/// <returns>체력 값.</returns>
		public override Core.BigInt.BigInteger MaxHP(App.Data.Unit unit, int level = 0, int grade = 0)
		{
			// Player characters are always treated as level 1 here; the level argument is
			// overwritten.
			level = unit.GENERIC == App.Enum.UNIT_GENERIC.PC_UNIT ? 1 : unit.Level;
			grade = grade > 0 ? grade : unit.Grade;

			BigInteger hp = base.MaxHP(unit, level, grade);

			// 몬스터 체력 버프
			if (unit.GENERIC == global::App.Enum.UNIT_GENERIC.NPC_UNIT)
			{
				hp *= desc.MonsterHPRatio;
			}

			return hp;
		}

		public override float HIT(App.Data.Unit unit, App.BuffList buffs = null)
		{
			// 기본 HIT 값
			float hit = unit.Desc.HIT;
			if (unit.Group == App.Enum.UNIT_GROUP.PLAYER)
			{
				hit += unit.GameStats[App.Enum.STATS.HIT];
			}
			else
			{
				// Enemy hit grows linearly from HITincstartLv. Example: start 10, inc 0.5, level
				// 14 gives 2 more hit.
				if (dungeon.NowLevel >= desc.HITincstartLv)
				{
					hit += (dungeon.NowLevel - desc.HITincstartLv) * desc.HITinc;
				}
			}

			// 명중률이 음수면 0으로
			if (hit < 0)
			{
				hit = 0;
			}

			if (buffs != null && buffs.Count > 0)
			{
				hit += buffs.GetBuffValue((int)(App.Enum.UNIT_BUFFS.HIT));
			}

			return hit;
		}

		public override float DOD(App.Data.Unit unit, App.BuffList buffs = null)
		{
			// 기본 DOD 값
			float dod = unit.Desc.DOD;
			if (unit.Group == App.Enum.UNIT_GROUP.PLAYER)
			{
				dod += unit.GameStats[App.Enum.STATS.DOD];
			}
			else
			{
				// Dodge growth begins at the same start level as hit but uses DODinc.
				if (dungeon.NowLevel >= desc.HITincstartLv)
				{
					dod += (dungeon.NowLevel - desc.HITincstartLv) * desc.DODinc;
				}
			}

			if (buffs != null && buffs.Count > 0)
			{
				BigInteger bigDod = new BigInteger(dod);
				return buffs.ApplyBuff(bigDod, (int)App.Enum.UNIT_BUFFS.DOD).ToFloat();
			}

			return dod;
		}
	}
}
