/*
 * Runs a player-versus-player match. Load builds both teams from the user's roster and the
 * opponent account in pvpInfo, records each unit's starting max HP in an end-of-game request, and
 * starts timers. GetNextTick then counts down the match each frame, drives the enemy's automatic
 * rage, and sends that request once when the match ends. GameEndRecv applies the reply and clears
 * pvpInfo and pvpNext. The stat overrides scale HP, attack and defence by the account-level row
 * that matches the user's league.
 */
using UnityEngine;
using Core.BigInt;
using Core.Utils;
using App.Enum;
using App.Unit;
using App.Data;
using App.Net;
using static Global;
using Object = UnityEngine.Object;
using StringMap = App.Net.StringMap<string>;

namespace App.Game
{
	public class PvP : GameMode
	{
		/// <summary>
		/// Set once the countdown has fired, so the remaining-time test cannot end the match a
		/// second time.
		/// </summary>
		protected bool isTimeout = false;
		protected float remainTime = 0f;
		/// <summary>
		/// Its player and opponent maps are keyed by unit data index and hold max HP as strings; a
		/// death or a give-up overwrites the entry with "0".
		/// </summary>
		protected App.Net.PvPGameEnd.Req endReq = null;
		/// <summary>
		/// For the player, last is a millisecond timestamp and time holds accumulated milliseconds
		/// toward the next charge. For rageEnemy, count is a pending flag, last counts scheduled
		/// rages and time is the seconds left before one fires.
		/// </summary>
		protected Rage rage = null;
		protected Rage rageEnemy = null;
		/// <summary>
		/// Holds the first AccountLv row whose PvPLeague equals the user's league; if none matches,
		/// it stays a default row and its adjust multipliers come from that.
		/// </summary>
		protected TBL.Data.CAccountLv accountLv = default(TBL.Data.CAccountLv);
		/// <summary>
		/// Makes GameEnd send the request only on its first call.
		/// </summary>
		protected bool bSentEndReq = false;

		public PvP() : base(App.Enum.GAME_MODE.PVP)
		{
			this.IsLoaded = false;
		}

		public bool IsLoaded { get; set; }
		public float RemainTime { get { return this.remainTime; } }
		public App.Net.PvPGameEnd.Req Info { get { return this.endReq; } }

		public void Load()
		{
			this.IsLoaded = true;
			this.bg.Load(11);
			this.bSentEndReq = false;

			// account level
			this.accountLv = new TBL.Data.CAccountLv();
			var acLvReader = Core.Utils.Singleton<Table.Manager>.Inst.Reader.AccountLv;
			var it = acLvReader.GetEnumerator();
			while (it.MoveNext()) {
				var lv = it.Current.Value;
				if (lv.PvPLeague == Global.Data.User.PvP.league) {
					this.accountLv = it.Current.Value;
					break;
				}
			}
			it.Dispose();

			// Counted down in seconds by GetNextTick.
			this.remainTime = Singleton<Table.Manager>.Inst.Reader.CONST["PvP_Time"].Value;
			// Must exist before InitOpponent, which writes opponent HP into it.
			this.endReq = new App.Net.PvPGameEnd.Req();

			this.InitPC(Global.Data.User.PvP.team);
			this.InitOpponent();
			this.endReq.gameKey = Global.Data.User.pvpInfo.gameKey;

			Global.Data.User.ModifyStats();
			Global.Data.User.ApplyGameStats();

			// Player max HP is recorded only after the game stats are applied, whereas each
			// opponent's was recorded as it was created.
			var list = this.GetUnitList(App.Enum.UNIT_GROUP.PLAYER);
			for (int i = 0; i < list.Count; i++) {
				var pc = (App.Unit.PC)list[i];
				pc.ApplyGameStats(null, WaitTimer.eState.WORK);
				this.endReq.player[pc.Data.Idx] = pc.MaxHP.ToString();
			}

			this.timers.AddTimer(2.9f, readyEvt);
			this.OnLoad(0);

			// Setting last to now keeps the first GetRageCount call from counting time since zero.
			this.rage = new Rage();
			this.rage.last = Global.Utils.MSecs();
			this.rage.count = (int)Singleton<Table.Manager>.Inst.Reader.CONST["PvP_Rage_Init"].Value;
			Global.Manager.UI.Panel.StartPanel("PvP");

			this.rageEnemy = new Rage();

			this.timers.AddTimer(0.2f, Global.Manager.Battle.Now.Bg.InitCameraZoom);
			this.timers.AddTimer(0.7f, Global.Manager.Battle.Now.Bg.InitStageDirect);

			Camera camera = Camera.main;
			// An orthographic size is half the view height in world units. With size 5, aspect
			// 16/9 and camera x 0, the width is 17.78, so MinX is -11.89 and MaxX is 11.89 after
			// the 3-unit margin.
			float pixelHeight = 2 * camera.orthographicSize;
			float pixelWidth = pixelHeight * camera.aspect; 

			this.MinX = camera.transform.position.x - pixelWidth / 2.0f - 3.0f;
			this.MaxX = camera.transform.position.x + pixelWidth / 2.0f + 3.0f;
		}

		protected override System.Collections.IEnumerator GetNextTick()
		{
			this.isTimeout = false;
			// Unscaled seconds spent in WAIT before the stage scene is loaded without a reply.
			var waitAck = 10f;
			while (true)
			{
				yield return null;

				switch (this.State)
				{
					case STAGE_STATE.BATTLE:
						this.remainTime -= Time.deltaTime * this.TimeScale;
						// The match ends when the local clock runs out or the server ttl, in
						// seconds, has passed. GameEnd reports timeout only in the ttl case. IDLE
						// stops this branch from running again.
						if ((!this.isTimeout && this.remainTime <= 0f) || Global.Data.User.pvpInfo.ttl < Global.Utils.Secs())
						{
							// 타임아웃
							this.remainTime = 0f;
							this.isTimeout = true;
							this.GameEnd(Global.Data.User.pvpInfo.ttl < Global.Utils.Secs());
							this.State = STAGE_STATE.IDLE;
						}
						this.Works();
						this.CheckEnemeyRage();
						break;

					case STAGE_STATE.END:
						this.GameEnd(false);
						this.State = STAGE_STATE.WAIT;
						break;

					// END and FAIL both send the request and then wait; WAIT is left only when a
					// successful reply sets IDLE or the ten seconds run out.
					case STAGE_STATE.FAIL:
						this.GameEnd(false);			// lose
						this.State = STAGE_STATE.WAIT;
						break;

					case STAGE_STATE.WAIT:
						// timeout wait ack
						waitAck -= Time.deltaTime;
						if (waitAck < 0) { 
							Global.Data.User.pvpNext = null;
							Global.Data.User.pvpInfo = null;
							Global.Manager.UI.Panel.LoadStageScene();
						}
						break;
				}
			}
		}

		protected void InitPC(System.Collections.Generic.List<int> joins)
		{
			// Starting at -10 sets the lowest point the camera is moved to, even with no units.
			float maxX = -10f;

			// Stats and deck are both looked up under key 1001; a weapon in that deck replaces the
			// character's own weapon.
			var buffs = Global.Data.User.GetGameStats(1001);
			App.Net.Deck deck = null;
			if (Global.Data.User.Decks.ContainsKey(1001L))
			{
				deck = Global.Data.User.Decks[1001L];
			}

			for (int i = 0; i < joins.Count; i++)
			{
				var idx = joins[i];
				// Team indices missing from the inventory are skipped rather than spawned.
				if (!Global.Data.User.CharacterInven.ContainsKey(idx))
					continue;

				var info = Global.Data.User.CharacterInven[idx];

				var weapon = info.weapon;
				if (deck != null && deck.items.ContainsKey(idx))
				{
					weapon = deck.items[idx];
				}

				var pc = Global.Pool.AllocPC(idx);
				var data = new App.Data.PvP(info, App.Enum.UNIT_GROUP.PLAYER, buffs, weapon);
				pc.Init(data, this);
				this.ctrlList.AddUnit(pc);

				if (maxX < pc.Position.x)
				{
					maxX = pc.Position.x;
				}
			}

			// Places the camera at the rightmost player unit.
			this.MoveCamera(maxX, true);
		}

		protected void InitOpponent()
		{
			var joins = Global.Data.User.pvpInfo.account.pvp.team;
			App.Net.Deck deck = null;
			if (Global.Data.User.pvpInfo.account.decks.ContainsKey(1001L))
			{
				deck = Global.Data.User.pvpInfo.account.decks[1001L];
			}

			for (int i = 0; i < joins.Count; i++)
			{
				var idx = joins[i];
				var info = Global.Data.User.pvpInfo.account.characters[idx];

				var weapon = info.weapon;
				if (deck != null && deck.items.ContainsKey(idx))
				{
					weapon = deck.items[idx];
				}

				var pc = Global.Pool.AllocPC(idx);
				var data = new App.Data.PvP(info, App.Enum.UNIT_GROUP.ENEMY, Global.Data.User.pvpInfo.stats, weapon);
				pc.Init(data, this);
				this.ctrlList.AddUnit(pc);

				this.endReq.opponent[pc.Data.Idx] = pc.MaxHP.ToString();
			}
		}

		protected override void OnUnitDead(GameUnit unit)
		{
			// Units whose GENERIC is PC_UNIT are written to the player map; every other unit goes
			// to the opponent map.
			StringMap stats = (unit.GENERIC == App.Enum.UNIT_GENERIC.PC_UNIT) ? this.endReq.player : this.endReq.opponent;

			stats[unit.Data.Idx] = "0";
			this.OnPcDead(0);
		}

		// 게임 종료 요청
		protected void GameEnd(bool timeout)
		{
			try
			{
				// The timeout flag is written on every call, but only the first call sends the
				// request. Exceptions are logged and not rethrown.
				this.endReq.timeout = timeout ? 1 : 0;

				// 이미 요청한 경우 중복처리할 필요가 없는 것으로 보임.
				if (this.bSentEndReq == true) { return; }
				this.bSentEndReq = true;

				Singleton<App.Net.ApiTrans>.Inst.PushSync(this.endReq, this.GameEndRecv);
			}
			catch (System.Exception exc)
			{
				AppLogger.OnException(exc);
			}
		}

		// 게임 종료 리플라이
		protected void GameEndRecv(string result, string reply, App.Net.ReqBase reqBase)
		{
			// Any result other than "success" drops the match data and shows a popup with the
			// localized result; closing it loads the stage scene.
			if (result != "success")
			{
				Global.Data.User.pvpNext = null;
				Global.Data.User.pvpInfo = null;
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new System.Object[]{
					Global.Manager.UI.Util.UIText("UI_ETC_140"),
					Global.Manager.UI.Util.UIText(result),
					(System.Action) delegate() { Global.Manager.UI.Panel.LoadStageScene(); },
					true
				});
				return;
			}

			// IDLE ends the WAIT countdown in GetNextTick.
			this.State = App.Enum.STAGE_STATE.IDLE;

			App.Net.PvPGameEnd.Ack ack = Core.Utils.NJson.Decode<App.Net.PvPGameEnd.Ack>(reply);


			Global.Data.User.PvP.Set(ack.pvp);
			Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Calculator(ack.diamond.cost, string.Empty);
			Global.Data.User.AddBoxInven(ack.boxID, 1);

			Global.Data.User.Shops[ack.buff.Index] = ack.buff;
			Global.Data.User.ResetShopBuff();

			// A pvpResult of 1 is passed as the win flag.
			this.OnEnd(0, ack.pvpResult == 1, ack);

			Global.Data.User.pvpNext = null;
			Global.Data.User.pvpInfo = null;
		}

		// rage
		protected override int GetRageCount()
		{
			int limit = (int)Singleton<Table.Manager>.Inst.Reader.CONST["PvP_Rage_Count"].Value;
			long now = Global.Utils.MSecs();

			// A gap over ten seconds moves last to now, so that gap adds nothing to the recovery
			// time.
			if ((now - this.rage.last) > (10000))
			{
				this.rage.last = now;
			}

			if (now == this.rage.last || Global.Info.OffPauseTime > 0)
				return this.rage.count;

			// At the cap or outside battle, last keeps moving so no time builds up.
			if (this.rage.count >= limit || this.State != App.Enum.STAGE_STATE.BATTLE)
			{
				this.rage.last = now;
				return this.rage.count;
			}

			// Elapsed milliseconds are scaled by TimeScale.
			double sec = (now - this.rage.last) * this.TimeScale;
			if (sec < 0)
			{
				this.rage.last = now;
				return this.rage.count;
			}

			this.rage.time += sec;
			this.rage.last = now;

			int recover = (int)Singleton<Table.Manager>.Inst.Reader.CONST["PvP_Rage_Recover"].Value;
			// With recover 5 and time 12000, add is 2 and time is left at 2000; whole charges are
			// taken and the rest carries over.
			int add = Mathf.FloorToInt((float)(this.rage.time / 1000 / recover));
			if (add < 1)
				return this.rage.count;

			this.rage.count += add;
			this.rage.time -= (add * recover * 1000);
			if (this.rage.time < 0) { this.rage.time = 0; }
			if (this.rage.count >= limit)
			{
				this.rage.count = limit;
				this.rage.time = 0;
			}

			// Two stored player charges with no enemy rage pending schedule one.
			if (this.rage.count >= 2 && this.rageEnemy.count == 0)
			{
				this.AddEnemyRage();
			}

			return this.rage.count;
		}

		protected override float GetRageGuage()
		{
			if (this.rage.time == 0)
				return 0f;

			float recover = Singleton<Table.Manager>.Inst.Reader.CONST["Dungeon_Rage_Recover"].Value;
			// Integer division gives whole seconds first; with time 2500 and recover 5, this
			// yields 2 / 5 * 100 = 40.
			return (long)this.rage.time / 1000L / recover * 100f;
		}

		public override void BeginRageMode(App.Unit.GameUnit unit)
		{
			if (this.RageCount < 1 || this.State != App.Enum.STAGE_STATE.BATTLE)
				return;

			// A charge is spent only if the unit actually entered rage mode.
			if (unit.BeginRageMode())
			{
				this.rage.count -= 1;
				this.AddEnemyRage();
			}
		}

		protected void AddEnemyRage()
		{
			// Only one enemy rage is pending at a time, and at most three are scheduled per Load.
			// Each one fires after a random delay of 2 to 5 seconds.
			if (this.rageEnemy.count == 0 && this.rageEnemy.last < 3)
			{
				this.rageEnemy.last += 1;
				this.rageEnemy.count = 1;
				this.rageEnemy.time = Random.Range(2f, 5f);
			}
		}

		protected void CheckEnemeyRage()
		{
			try
			{
				if (this.rageEnemy.count == 0) { return; }
				this.rageEnemy.time -= (Time.deltaTime * this.TimeScale);

				if (this.rageEnemy.time <= 0)
				{
					this.rageEnemy.count = 0;
					UnitList list = this.GetUnitList(App.Enum.UNIT_GROUP.ENEMY);
					if (list == null) { return; }

					// The integer Random.Range excludes its upper bound, so idx falls in 0 to
					// Count - 1.
					int idx = Mathf.RoundToInt((float)Random.Range(0, list.Count));
					App.Unit.GameUnit unit = list[idx];
					unit.BeginRageMode();
				}
			}
			catch (System.Exception exc)
			{
				AppLogger.OnException(exc);
				return;
			}
		}

		protected override BigInteger maxHp(Data.Unit unit, int level, int grade)
		{
			// (base HP + BASE_HP) × grade parameter × (1 + HP + PVP_HP).
			BigInteger max = (unit.Desc.HP + unit.GameStats[STATS.BASE_HP]);
			max *= unit.GetGradeParam(grade);
			max *= (1.0f + unit.GameStats[STATS.HP] + unit.GameStats[STATS.PVP_HP]);

			level = 1; // AccountLv.HPadjust으로 레벨 적용
			// With level forced to 1, calculateByLevel receives zero level steps, and PvPHPadjust
			// alone supplies the level scaling.
			BigInteger val = this.calculateByLevel(max, unit.Desc.HP_inc, level - 1, false);

			return val * this.accountLv.PvPHPadjust;
		}

		protected override BigInteger atk(Data.Unit unit, int level, int grade)
		{
			// Same shape as maxHp, with the attack stats and PvPATKadjust.
			BigInteger max = (unit.Desc.ATK + unit.GameStats[STATS.BASE_ATK]);
			max *= unit.GetGradeParam(grade);
			max *= (1.0f + unit.GameStats[STATS.ATK] + unit.GameStats[STATS.PVP_ATK]);

			level = 1; // AccountLv.HPadjust으로 레벨 적용
			BigInteger val = this.calculateByLevel(max, unit.Desc.ATT_inc, level - 1, false);

			return val * this.accountLv.PvPATKadjust;
		}

		protected override BigInteger def(Data.Unit unit, int level, int grade)
		{
			// Same shape as maxHp, with the defence stats and PvPDEFadjust.
			BigInteger max = (unit.Desc.DEF + unit.GameStats[STATS.BASE_DEF]);
			max *= unit.GetGradeParam(grade);
			max *= (1.0f + unit.GameStats[STATS.DEF] + unit.GameStats[STATS.PVP_DEF]);

			level = 1; // AccountLv.HPadjust으로 레벨 적용
			BigInteger val = this.calculateByLevel(max, unit.Desc.DEF_inc, level - 1, false);

			return val * this.accountLv.PvPDEFadjust;
		}

		public override float HIT(Data.Unit unit, BuffList buffs = null)
		{
			float hit = unit.Desc.HIT;
			hit += unit.GameStats[STATS.HIT];
			// The clamp comes before the ACC buff is added, so the buff is added to the clamped
			// base.
			if (hit < 0) { hit = 0; }

			if (buffs != null && buffs.Count > 0)
			{
				hit += buffs.GetBuffValue((int)BUFF_INDEX.ACC);
			}
			return hit;
		}

		public override float DOD(Data.Unit unit, BuffList buffs = null)
		{
			float dod = unit.Desc.DOD;
			dod += unit.GameStats[STATS.DOD];

			if (buffs != null && buffs.Count > 0)
			{
				BigInteger val = new BigInteger(dod);
				return buffs.ApplyBuff(val, (int)BUFF_INDEX.EVA).ToFloat();
			}

			return dod;
		}

		public override float ATTDELAY(Data.Unit unit, int option = 0, BuffList buffs = null)
		{
			float delay = unit.Desc.ATTDELAY;
			delay /= 1.0f + unit.GameStats[STATS.ATTDELAY];

			if (buffs != null && buffs.Count > 0)
			{
				delay = buffs.GetBuffValue((int)BUFF_INDEX.ASPD, delay);
			}

			// Max_ATTDELAY acts as the shortest allowed delay, and the return caps the result at
			// the base delay. With base 1.0 and stat 0.25 the delay is 0.8; with stat -0.5 it
			// would be 2.0 and is cut back to 1.0.
			if (delay < unit.Desc.Max_ATTDELAY) { delay = unit.Desc.Max_ATTDELAY; }

			return (unit.Desc.ATTDELAY < delay) ? unit.Desc.ATTDELAY : delay;
		}

		public override float MOVSPD(Data.Unit unit, int option = 0)
		{
			float speed = unit.Desc.MOVSPD;
			speed *= (1.0f + unit.GameStats[STATS.MOVSPD]);

			// Speed is capped from above only.
			if (unit.Desc.Max_MOVSPD < speed) { speed = unit.Desc.Max_MOVSPD; }

			return speed;
		}

		public void OnConfirmGiveUp()
		{
			// Works only during battle. It zeroes the HP of every unit in the player list and sets
			// END, so the next tick sends the request as a loss.
			if (this.state != App.Enum.STAGE_STATE.BATTLE) { return; }

			var list = this.GetUnitList(App.Enum.UNIT_GROUP.PLAYER);
			for (int i = 0; i < list.Count; i++)
			{
				this.endReq.player[list[i].Data.Idx] = "0";
			}

			this.state = App.Enum.STAGE_STATE.END;
		}
	}
}
