/*
 * Runs the guild raid battle mode. Load builds the fight from the user's cached raid info, the
 * raid begin data and the guild raid table: it spawns the joined party, an off-screen standby
 * queue and the boss, then switches to BATTLE. The GetNextTick coroutine drives a state machine.
 * BATTLE counts down the time limit and feeds standby members in, TIMEOUT clears the field and
 * sends the boss away, END or FAIL wait briefly before GameEndReq, and WAIT walks the party off
 * until the stage scene reloads. Per-character damage collects in one end request shared by death
 * handling, the final report and GetBossHp. Practice runs build the result locally instead of
 * sending it, and a time-based rage charge counter gates rage mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Data = App.Data;
using Net = App.Net;
using App.UI;
using Core.BigInt;
using Core.Utils;
using App.Enum;
using App.Net;
using App.Unit;

namespace App.Game
{
	public class Raid : GameMode
	{
		/// <summary>
		/// Set true only after every Load step succeeds; the catch in Load resets it to false.
		/// </summary>
		public bool IsLoaded { get; set; }
		
		/// <summary>
		/// Seconds left in the raid, set from the Raid_Time constant in Load and reduced by scaled
		/// frame time only while State is BATTLE; dropping below zero triggers TIMEOUT.
		/// </summary>
		private float remainTime;
		
		public float RemainTime { get { return this.remainTime; } }
		
		/// <summary>
		/// Rage charge state: count is the current charges, last is the millisecond clock of the
		/// previous update, and time is the scaled milliseconds banked toward the next charge.
		/// </summary>
		private Net.Rage rage;
		
		/// <summary>
		/// Guild raid table row matched to the boss in Load; its Weapon, Sprite and HP/ATK/DEF
		/// rates feed InitBoss and the enemy branch of the stat overrides, so it must be set before
		/// InitBoss runs.
		/// </summary>
		private TBL.Data.CGuild_Raid raidDesc;
		/// <summary>
		/// Standby members in join order; StandByToActive always takes index 0.
		/// </summary>
		private List<Unit.PC> standBy;
		private Unit.PC raidBoss;
		
		public Raid() : base(GAME_MODE.RAID)
		{
			this.IsLoaded = false;
			// 레이드에서는 나갈때 약간만 가려지도록 수정 요청 (범위 축소)
			this.destX = 3;
		}
		
		public void Load()
		{
            try
            {
                // IDLE matches no branch in GetNextTick, so the loop does nothing until the final
                // switch to BATTLE.
                this.State = STAGE_STATE.IDLE;
                Net.RaidBossInfo.Ack raidInfo = Global.Data.User.RaidInfo;
                Net.RaidBossBegin.Ack raidBegin = Global.Data.User.RaidBegin;
                if (raidInfo == null || raidBegin == null)
                {
                    throw new Exception("RAID INFO or BEGIN IS NULL..");
                }
                this.bg.Load(22);

                this.raidDesc = new TBL.Data.CGuild_Raid();
                // The first row whose BossID matches wins; if none matches, raidDesc stays the
                // fresh instance from the line above and the ByteBuffer check below decides
                // whether it is usable.
                foreach (TBL.Data.CGuild_Raid raid in Singleton<Table.Manager>.Inst.Reader.Guild_Raid.Values)
                {
                    if (raid.BossID == raidBegin.boss)
                    {
                        this.raidDesc = raid;
                        break;
                    }
                }
                if (this.raidDesc.ByteBuffer == null)
                {
                    throw new Exception("RAID DESC IS NULL..");
                }

                this.remainTime = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Time"].Value;
                this.bKillBoss = false;
                // Delay in seconds between reaching END or FAIL and sending the end request;
                // counted down in GetNextTick.
                this.waitForEndTime = 3.0f;

                // Looked up by the matched row's Index, which is why the table search must come
                // first.
                Net.Account.RaidJoin raidJoin = Global.Data.User.RaidJoins[this.raidDesc.Index];
                this.InitJoinParty(raidJoin.join);
                this.InitStandBy(raidJoin.standBy);
                this.raidBoss = this.InitBoss(raidBegin.boss);

                // The end request collects per-character damage from OnPcDead and GameEndReq until
                // it is sent.
                this.endReq = new Net.RaidBossEnd.Req();
                this.endReq.gameKey = raidBegin.gameKey;
                this.endReq.boss = raidBegin.boss;

                this.rage = new Net.Rage();
                this.rage.last = Global.Utils.MSecs();
                // Rage starts at Raid_Rage_Init charges with the clock anchored at load time, so
                // no recharge time is counted from before the raid.
                this.rage.count = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Rage_Init"].Value;

                Global.Manager.UI.Panel.StartPanel("Raid");
                this.timers.AddTimer(0.2f, Global.Manager.Battle.Now.Bg.InitCameraZoom);

                Camera cam = Camera.main;
                float height = 2f * cam.orthographicSize;
                float width = height * cam.aspect;
                // The bounds are the camera's visible width plus a 3 unit margin on each side;
                // e.g. camera x 0, orthographic size 5 and aspect 1.6 give width 16, so MinX is
                // -11 and MaxX is 11.
                this.MinX = cam.transform.position.x - width / 2.0f - 3.0f;
                this.MaxX = cam.transform.position.x + width / 2.0f + 3.0f;
                this.IsLoaded = true;
                this.State = STAGE_STATE.BATTLE;
            }
            catch (Exception)
            {
                // Any failure above, including the null checks, abandons the raid and returns to
                // the stage scene.
                this.IsLoaded = false;
                Global.Manager.UI.Panel.LoadStageScene(false);
            }
		}
		
		protected override IEnumerator GetNextTick()
		{
			// One second of scaled game time passes before the loop starts, and the standby timer
			// is armed only after it.
			float waitForTick = 1f;
			while (waitForTick > 0f)
			{
				waitForTick -= this.DeltaTime * this.TimeScale;
				yield return null;
			}
			this.lastJoinStandy = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Char_Enter_Time"].Value;
			float waitForTime = 0;
			while (true)
			{
				yield return null;

				if (this.State == STAGE_STATE.BATTLE)
				{
					this.remainTime -= this.DeltaTime * this.TimeScale;
					if (this.remainTime < 0f)
					{
						// continue skips the standby timer and Works for this frame; the TIMEOUT
						// branch runs on the next frame.
						this.State = STAGE_STATE.TIMEOUT;
						continue;
					}
					this.lastJoinStandy -= this.DeltaTime * this.TimeScale;
					if (this.lastJoinStandy < 0f)
					{
						// StandByToActive resets lastJoinStandy itself, so members enter one per
						// Raid_Char_Enter_Time interval, and the timer keeps cycling after the
						// queue is empty.
						this.StandByToActive();
					}
					this.Works();
				}
				else if (this.State == STAGE_STATE.END || this.State == STAGE_STATE.FAIL)
				{
					// Reached after OnBattleEnd's delayed timer or the TIMEOUT branch; waits the 3
					// s set in Load before reporting.
					this.waitForEndTime -= this.DeltaTime * this.TimeScale;
					if (this.waitForEndTime < 0f)
					{
						this.State = STAGE_STATE.WAIT;
						waitForTime = 5f;
						// State moves to WAIT first, so this branch sends the request only once;
						// when the ack arrives, OnGameEndAck sets IDLE, which no branch handles,
						// so the loop stops acting.
						this.GameEndReq();
					}
				}
				else if (State == STAGE_STATE.TIMEOUT)
				{
					// PC and NPC units are frozen in IDLE; every other unit is queued for removal
					// except player-group summons, and removal waits until the scan over ctrlList
					// has finished.
					List<BaseCtrl> removeList = new List<BaseCtrl>();
					for (int i=0; i< this.ctrlList.Count; i++)
					{
						BaseCtrl unit = this.ctrlList[i];
						if (unit.GENERIC == UNIT_GENERIC.PC_UNIT || unit.GENERIC == UNIT_GENERIC.NPC_UNIT)
						{
							(unit as Unit.GameUnit).SetState(UNIT_STATE.IDLE);
						}
						else
						{
							if (unit.GENERIC == UNIT_GENERIC.SUMMON_UNIT)
							{
								Unit.Summon sm = (unit as Summon);
								if (sm.Data.Group == UNIT_GROUP.PLAYER) continue;
							}
							removeList.Add(unit);
						}
					}
					while (removeList.Count > 0)
					{
						BaseCtrl unit = removeList[0];
						this.RemoveUnit(unit);
						removeList.RemoveAt(0);
					}
					// The boss leaves through its own coroutine on GameManager while the state
					// moves to END, which then follows the usual 3 s wait and end request.
					GameManager.Inst.StartCoroutine(this.raidBoss.RunAway());
					State = STAGE_STATE.END;
				}
				else if (this.State == STAGE_STATE.WAIT)
				{
					// This countdown uses Unity's Time.deltaTime, not DeltaTime times TimeScale,
					// so the 5 s walk-off is not affected by the game's time scale.
					waitForTime -= Time.deltaTime;
					UnitList pc_list = this.GetUnitList(UNIT_GROUP.PLAYER);
					if (pc_list != null)
					{
						for (int i=0; i<pc_list.Count; i++)
						{
							Unit.GameUnit pc = pc_list[i];
							// Each player unit is forced into MOVE and ticked by hand, so the
							// party keeps walking while Works is no longer called.
							pc.SetState(UNIT_STATE.MOVE);
							pc.NextTick(this.DeltaTime);
						}
					}
					if (waitForTime < 0f)
					{
						Global.Manager.UI.Panel.LoadStageScene(false);
					}
				}
			}
		}
		
		protected void InitJoinParty(List<int> pList)
		{
			// maxX starts at -10, so the camera goes to the rightmost spawned member, or to -10 if
			// none stands further right or the list is empty; e.g. members at -12 and -8 give -8.
			float maxX = -10f;
			for (int i=0; i<pList.Count; i++)
			{
				int index = pList[i];
				// Indices missing from the character inventory are skipped silently.
				if (Global.Data.User.CharacterInven.ContainsKey(index) == false)
				{
					continue;
				}
				Net.Character rawData = Global.Data.User.CharacterInven[index];
				Unit.PC pc = Global.Pool.AllocPC(index);
				Data.PC newPC = new Data.PC(rawData);
				newPC.IsStandBy = false;
				pc.Init(newPC, this);
				this.ctrlList.AddUnit(pc);
				if (maxX < pc.Position.x)
				{
					maxX = pc.Position.x;
				}
			}

			// 전투 시작시 현재 위치 기준으로 스폰지점 이하로 못가게 수정 요청
			this.MoveCamera(maxX, true);
		}
		
		protected void InitStandBy(List<int> pList)
		{
			this.standBy = new List<Unit.PC>();
			for (int i=0; i<pList.Count; i++)
			{
				int index = pList[i];
				if (Global.Data.User.CharacterInven.ContainsKey(index) == false)
				{
					continue;
				}
				Net.Character rawData = Global.Data.User.CharacterInven[index];
				Unit.PC pc = Global.Pool.AllocPC(index);
				Data.PC newPC = new Data.PC(rawData);
				pc.Init(newPC, this);
				newPC.IsStandBy = true;

				// 예비멤버 시작 시간도 화면 밖으로 수정 요청
				Vector3 newPos = pc.Position;
				// x -300 keeps waiting members off screen until StandByToActive moves them in; y
				// and z are kept.
				pc.Spawn(new Vector3(-300f, newPos.y, newPos.z));

				this.ctrlList.AddUnit(pc);
				this.standBy.Add(pc);
			}
		}
		
		protected Unit.PC InitBoss(int idx)
		{
			Data.NPC newBoss = new Data.NPC(idx, 1, UNIT_GROUP.ENEMY);
			// The boss is a PC unit allocated by its animation index; SetEquip then dresses it
			// with the raid row's weapon and sprite.
			Unit.PC boss = Global.Pool.AllocPC(newBoss.Ani.Idx);
			boss.Init(newBoss, this);
			boss.SetEquip(this.raidDesc.Weapon, this.raidDesc.Sprite);
			// 보스 HP 설정
			if (Global.Data.User.RaidBegin.practice != 1)
			{
				// Outside practice (practice == 1) the boss starts from the server's HP value; in
				// practice it keeps the HP from Init.
				boss.SetHP(Global.Data.User.RaidBegin.hp);
			}

			// The first spawn row with Group 4 and Pos equal to the boss index sets the position;
			// with no match, Spawn is not called here.
			foreach (var item in Singleton<Table.Manager>.Inst.Reader.Spwan)
			{
				if (item.Value.Group == 4)
				{
					if (item.Value.Pos == newBoss.Idx)
					{
						boss.Spawn(new Vector3(item.Value.PosX, item.Value.PosY, item.Value.PosZ));
						break;
					}
				}
			}

			this.ctrlList.AddUnit(boss);
			return boss;
		}
		
		public override void OnPcDead(Unit.PC pc)
		{
			try
			{
	            // Damage is fixed at death under the character's index as a string key, so
	            // GameEndReq and GetBossHp skip this character later.
	            this.endReq.damage[pc.Data.Idx.ToString()] = pc.DamageMeter.ToNet();
				// A death brings in the next standby member at once and restarts the entry timer;
				// exceptions in either step are swallowed.
				this.StandByToActive();
			}
			catch (Exception) { }
		}
		
		private bool bKillBoss;
		private float lastJoinStandy;
		public override void OnBossDead(int idx)
		{
			// Only the raid boss's own death counts; any other enemy index is ignored.
			if (this.raidBoss.Data.Idx == idx)
			{
				this.bKillBoss = true;
			}
		}
		
		protected void StandByToActive()
		{
			// The timer is reset before the empty check, so with no standby left the call only
			// restarts the interval.
			this.lastJoinStandy = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Char_Enter_Time"].Value;
			if (this.standBy.Count < 1) return;
			
			var pc = this.standBy[0];
			this.OnPcBattleEnter(pc.Data.Idx);
			this.standBy.RemoveAt(0);
			
			// DK특성 스킬02(등장시 5%확률 위트압) 방어
			Vector3 newPos = pc.Position;
			// The member is moved to x -13, keeping its y and z, and only then flagged active.
			pc.Spawn(new Vector3(-13.0f, newPos.y, newPos.z));
			pc.Data.IsStandBy = false;
		}
		
		public override void RunAway()
		{
			base.RunAway();
			// Running away counts as a loss and takes the same FAIL path.
			this.bEnd = true;
			this.OnBattleEnd(false);
		}
		
		protected override void OnBattleEnd(bool pcWin)
		{
			try
			{
				if (pcWin == false)
				{
					// Loss: after 0.3 s the state becomes FAIL and the boss dances; GetNextTick
					// then waits waitForEndTime before reporting.
					this.timers.AddTimer(0.3f, (object param, WaitTimer.eState st) => {
						this.State = STAGE_STATE.FAIL;
	                    this.raidBoss.SetState(UNIT_STATE.DANCE);
	                    this.raidBoss.SetAni(UNIT_ANI.DANCE, 0);
						});
				}
				else
				{
					// Win: every unit but the PCs is cleared, then after 0.2 s the state becomes
					// END and OnClear runs.
					this.ClearWithoutPC(true);
					this.timers.AddTimer(0.2f, (object param, WaitTimer.eState st) => {
						this.State = STAGE_STATE.END;
						this.OnClear(this.stageNo);
						});
				}

				EFXAttachment.ClearActiveList();
				this.ArrageGameObject(Global.Manager.Scene.GoLocal);
			}
			catch (Exception ex)
			{
				AppLogger.OnException(ex);
			}
		}
		
		private float waitForEndTime;
		private Net.RaidBossEnd.Req endReq;
		
		protected void GameEndReq()
		{
			try
			{
	            UnitList pc_list = this.GetUnitList(UNIT_GROUP.PLAYER);
	            for (int i=0; i<pc_list.Count; i++)
	            {
	            	Unit.GameUnit unit = pc_list[i];
	            	// Only PC units still in the player list are added here; characters already
	            	// recorded at death keep their death-time values.
	            	if (unit.GENERIC != UNIT_GENERIC.PC_UNIT) continue;
	            	Unit.PC pc = (unit as Unit.PC);
	            	string key = pc.Data.Idx.ToString();
	            	if (this.endReq.damage.ContainsKey(key) == true) continue;
		            this.endReq.damage[key] = pc.DamageMeter.ToNet();
	            }
	            // Boss HP is read only after all damage is recorded, since GetBossHp checks
	            // endReq.damage.
	            this.endReq.hp = this.GetBossHp().ToNet();

                // Practice runs build the result locally and never send the request.
                if (Global.Data.User.RaidBegin.practice == 1)
                {
                    this.OnGameEndAck();
                }
                else
                {
                    Singleton<ApiTrans>.Inst.Push(this.endReq, new Net.OnNetRecv(this.OnGameEndAck));
                }
            }
            catch (Exception) { Global.Manager.UI.Panel.LoadStageScene(false); }
		}
		
		protected void OnGameEndAck(string result, string reply, Net.ReqBase reqBase)
		{
			try
			{
				this.State = STAGE_STATE.IDLE;
	            // Any reply other than exactly "success" is thrown and sends the player back to
	            // the stage scene.
	            if (result != "success")
	            {
	                throw new Exception(result);
	            }
	            Net.RaidBossEnd.Ack end = NJson.Decode<Net.RaidBossEnd.Ack>(reply);
	
	            // The reply's values replace the raid point and diamond amounts through SetCost,
	            // the reward box is added, and the returned buff overwrites the shop entry at its
	            // Index.
	            Global.Data.User.Assets[ASSET.RAID_POINT].SetCost(end.point.value);
	            Global.Data.User.Assets[ASSET.DIAMOND].SetCost(end.diamond.value);
	            Global.Data.User.AddBoxInven(end.boxID);
	            Global.Data.User.Shops[end.buff.Index] = end.buff;
	            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_RESULT_PANEL, new object[]{ end });
			}
            catch (Exception) { Global.Manager.UI.Panel.LoadStageScene(false); }
		}
		
		protected void OnGameEndAck()
		{
			this.State = STAGE_STATE.IDLE;
            // Practice result: only killed reflects the fight, while buff, diamond and point are
            // new default objects.
            Net.RaidBossEnd.Ack end = new Net.RaidBossEnd.Ack();
            end.buff = new Net.Shop();
            end.killed = (this.bKillBoss ? 1:0);
            end.diamond = new Net.Asset();
            end.point = new Net.Asset();
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RAID_RESULT_PANEL, new object[]{ end });
		}
		
		public Net.StringMap<string> GetDamage()
		{
			return this.endReq.damage;
		}

		public BigInteger GetBossHp()
		{
			// A recorded boss kill returns zero at once.
			if (this.bKillBoss == true) return BigInteger.Zero;
			
			UnitList raidBosses = this.GetUnitList(UNIT_GROUP.ENEMY);
			if (raidBosses != null)
			{
				for (int i=0; i<raidBosses.Count; i++)
				{
					Unit.GameUnit boss = raidBosses[i];
					// While the boss is still in the enemy list, its live NowHP is the answer.
					if (boss.Data.Idx == Global.Data.User.RaidBegin.boss)
						return boss.NowHP;
				}
			}
	        
			//$ HP는 가시화하지 않고 공격력만 보여줘야 한다고 함
	        BigInteger raidHp = (BigInteger)Global.Data.User.RaidBegin.hp;
	
	        // Otherwise HP is estimated as the start HP minus the damage meters of PCs not yet
	        // recorded in endReq.damage, clamped at zero; e.g. start 1000 with meters 300 and 400
	        // gives 300, and meters 700 and 600 give 0.
	        BigInteger raidDamage = BigInteger.Zero;
	        UnitList pc_list = this.GetUnitList(UNIT_GROUP.PLAYER);
	        for (int i=0; i<pc_list.Count; i++)
	        {
	        	Unit.GameUnit unit = pc_list[i];
	        	if (unit.GENERIC != UNIT_GENERIC.PC_UNIT) continue;
	        	Unit.PC pc = (unit as Unit.PC);
	        	string key = pc.Data.Idx.ToString();
	        	if (this.endReq.damage.ContainsKey(key) == true) continue;
	            raidDamage += pc.DamageMeter;
	        }
	
	        BigInteger subHp = (raidHp - raidDamage);
	        if (subHp < 0) subHp = BigInteger.Zero;
	        return subHp;
		}
		
		protected override BigInteger maxHp(Data.Unit unit, int level, int grade) 
		{
			// The base is table HP plus the BASE_HP stat; players scale it by the grade parameter
			// and by 1 plus the HP and RAID_HP bonuses, while enemies scale it by the raid row's
			// HPRate.
			BigInteger c = (BigInteger)(unit.Desc.HP + unit.GameStats[STATS.BASE_HP]);
			if (unit.Group == UNIT_GROUP.PLAYER)
			{
				c *= (BigInteger)unit.GetGradeParam(grade);
				c *= (BigInteger)(1.0f + unit.GameStats[STATS.HP] + unit.GameStats[STATS.RAID_HP]);
			}
			else
			{
				c *= (BigInteger)this.raidDesc.HPRate;
			}
			return c;
		}

		protected override BigInteger atk(Data.Unit unit, int level, int grade) 
		{
			// Same scheme as maxHp, using ATK, BASE_ATK, RAID_ATK and ATKRate.
			BigInteger c = (BigInteger)(unit.Desc.ATK + unit.GameStats[STATS.BASE_ATK]);
			if (unit.Group == UNIT_GROUP.PLAYER)
			{
				c *= (BigInteger)unit.GetGradeParam(grade);
				c *= (BigInteger)(1.0f + unit.GameStats[STATS.ATK] + unit.GameStats[STATS.RAID_ATK]);
			}
			else
			{
				c *= (BigInteger)this.raidDesc.ATKRate;
			}
			return c;
		}
		
		protected override BigInteger def(Data.Unit unit, int level, int grade)
		{
			// Same scheme as maxHp, using DEF, BASE_DEF, RAID_DEF and DEFRate.
			BigInteger c = (BigInteger)(unit.Desc.DEF + unit.GameStats[STATS.BASE_DEF]);
			if (unit.Group == UNIT_GROUP.PLAYER)
			{
				c *= (BigInteger)unit.GetGradeParam(grade);
				c *= (BigInteger)(1.0f + unit.GameStats[STATS.DEF] + unit.GameStats[STATS.RAID_DEF]);
			}
			else
			{
				c *= (BigInteger)this.raidDesc.DEFRate;
			}
			return c;
		}
		
		public override float HIT(Data.Unit unit, BuffList buffs = null)
		{
			float val = unit.Desc.HIT;
			if (unit.Group == UNIT_GROUP.PLAYER)
			{
				val += unit.GameStats[STATS.HIT];
			}
			// The zero floor applies before buffs, so only the table and stat part is clamped; the
			// HIT buff value is added on top.
			if (val < 0f) val = 0f;

			if (buffs != null && buffs.Count > 0)
			{
				val += buffs.GetBuffValue((int)BUFF_FUNCTION.HIT, 0f);
			}
			return val;
		}
		
		public override float DOD(Data.Unit unit, BuffList buffs = null)
		{
			float val = unit.Desc.DOD;
			if (unit.Group == UNIT_GROUP.PLAYER)
			{
				val += unit.GameStats[STATS.DOD];
			}
			if (buffs != null && buffs.Count > 0)
			{
				// With buffs present, the value passes through ApplyBuff as a BigInteger and back
				// to float; without buffs the raw sum is returned with no lower bound.
				BigInteger returnVal = new BigInteger(val);
				returnVal = buffs.ApplyBuff(returnVal, (int)BUFF_FUNCTION.DOD);
				return returnVal.ToFloat();
			}
			return val;
		}
		
		protected override void OnUnitDead(Unit.GameUnit unit)
		{
			// 여기서 pc가 unit으로 변환까지 해줌
			if (unit.Data.Group == UNIT_GROUP.PLAYER)
			{
				// Only player deaths are forwarded, by the unit's index; enemy deaths are not
				// handled here.
				this.OnPcDead(unit.Data.Idx);
			}
		}

		protected override int GetRageCount()
		{
			int count = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Rage_Count"].Value;

			long curr = Global.Utils.MSecs();
			// A gap of over 10 s re-anchors the clock, and the equality check below then returns
			// without adding time, so long pauses earn nothing.
			if (curr - this.rage.last > 10000)
			{
				this.rage.last = curr;
			}
			if (curr == this.rage.last || Global.Info.OffPauseTime > 0)
			{
				return this.rage.count;
			}

			// At the cap or outside BATTLE the clock moves forward, so no time is banked.
			if (this.rage.count >= count || this.State != STAGE_STATE.BATTLE)
			{
				this.rage.last = curr;
				return this.rage.count;
			}

			// Elapsed milliseconds are scaled by TimeScale; a negative value, such as from a clock
			// going back, only re-anchors the clock.
			double diff = (curr - this.rage.last) * this.TimeScale;
			if (diff < 0)
			{
				this.rage.last = curr;
				return this.rage.count;
			}

			this.rage.time += diff;
			this.rage.last = curr;

			int rageReTime = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Rage_Recover"].Value;
			// Whole seconds of banked time divided by Raid_Rage_Recover seconds, in integer steps;
			// e.g. recover 5 with 12,300 ms banked gives 12 / 5 = 2, cut to 1 below, leaving 7,300
			// ms after the subtraction.
			int rageTickCount = Mathf.FloorToInt((float)((long)this.rage.time / 1000 / rageReTime));
			if (rageTickCount < 1)
			{
				return this.rage.count;
			}
			// More than one tick since the last grant adds one charge and keeps the rest of the
			// stored time, so only exactly one charge can be added per call.
			if (rageTickCount > 1)
			{
				rageTickCount = 1;
			}

			this.rage.count += rageTickCount;
			this.rage.time -= ((rageTickCount) * rageReTime * 1000);
			if (this.rage.time < 0)
			{
				this.rage.time = 0;
			}

			// Reaching the cap drops any leftover time.
			if (this.rage.count >= count)
			{
				this.rage.count = count;
				this.rage.time = 0;
			}

			return this.rage.count;
		}
		
		protected override float GetRageGuage()
		{
			// Progress toward the next charge as a percentage of whole banked seconds; e.g. 2,700
			// ms with recover 5 gives 2 / 5 * 100 = 40.
			if (this.rage.time == 0) return 0f;
			float rageReTime = Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Rage_Recover"].Value;
			float val = ((long)this.rage.time / 1000 / rageReTime * 100f);
			return val;
		}

        public override void BeginRageMode(Unit.GameUnit unit)
        {
            // Needs at least one charge and the BATTLE state; a charge is spent only if the unit
            // reports that rage mode started.
            if (this.RageCount < 1 || this.State != STAGE_STATE.BATTLE) return;
            
            if (unit.BeginRageMode())
            {
                this.rage.count--;
            }
        }
	}
}
