/*
 * Runs a helper unit that drives a repeating gold quest timer and an occasional dance bonus event.
 * GetNext is a per-frame coroutine: it skips defense mode, steps any dialogue or jump, then
 * dispatches on State between picking the leftmost living player unit, walking to it and back,
 * dancing, or running away, and in scenario or planet mode ticks HelperWorking each frame.
 * CheckGainBonus must run before a dance: it rolls whether a bonus happens, resets the touch
 * counters and picks a stone or diamond amount. Touches from OnClickEvent or animation key events
 * then feed GainRewards. A timer ends the dance and ApplyDanceReward queues the server request,
 * whose reply OnRewardResp uses to resync the daily and asset totals.
 */
using System.Collections;
using UnityEngine;
using Core.Utils;
using Core.BigInt;
using App.Enum;
using App.Data;
using Table;
using TBL.Data;

namespace App.Unit
{
	public class Helper : GameUnit
	{
		protected float endTime     = 0;
		/// <summary>
		/// Seconds gathered toward the current quest cycle; HelperWorking wraps it by subtracting
		/// the cool time on payout and mirrors it, truncated, into the helper data's Progress.
		/// </summary>
		protected float nowTime     = 0;
		/// <summary>
		/// Set when IDLE finds no living target and the unit switches to RUN_AWAY.
		/// </summary>
		protected bool bRunAway     = false;
		/// <summary>
		/// While true, HelperWorking returns at once, so the quest timer freezes; toggled by
		/// SwitchQuest.
		/// </summary>
		protected bool bStopQuest	= false;
		//--------------------------
		protected float runTime     = 0;
		/// <summary>
		/// Stays at its last value until CheckGainBonus picks STONE or DIAMOND for a new bonus.
		/// </summary>
		protected ASSET gainType    = ASSET.GOLD;   // 획득한 에셋 종류
		/// <summary>
		/// Copied from addedRewards when the bonus pays out, then sent as the count in
		/// ApplyDanceReward; CheckGainBonus resets it to 0.
		/// </summary>
		protected int gainRewards   = 0;            // 획득한 에셋 값
		/// <summary>
		/// In DANCE, each time nextClick runs out this is decremented and a click fires only while
		/// it is still 0 or more; from 9 that gives nine clicks.
		/// </summary>
		protected int autoClick     = 0;            // 화면을 터치하면 도핑의 수만큼 보상 획득
		/// <summary>
		/// Far-left point the unit faces while running away.
		/// </summary>
		protected Vector3 runaway   = new Vector3(-100f, 0f, 0f);
		/// <summary>
		/// Pause before the next move; it counts down by deltaTime and the unit idles while it is 0
		/// or more.
		/// </summary>
		protected float nextMove    = 0f;
		/// <summary>
		/// 1 means walk toward the target, 2 means step back to moveX.
		/// </summary>
		protected int moveStep      = 0;
		protected float moveX       = 0f;

        /// <summary>
        /// Setting this true starts a 2-second delay in GetNext, after which GainStoneEffect plays;
        /// GetNext clears it on the same frame.
        /// </summary>
        public bool GainStone;

        /// <summary>
        /// Set by CheckGainBonus when the bonus roll succeeds; it skips the first idle pause and
        /// sends the unit from MOVE into DANCE after it reaches its target.
        /// </summary>
        protected bool bGainBonus           = false;
        /// <summary>
        /// Total gold for one dance, split into maxCount equal parts, one per counted touch.
        /// </summary>
        protected BigInteger goldRewards    = 0;
        /// <summary>
        /// On the first HelperWorking call nowTime is restored from saved progress instead of
        /// starting at zero.
        /// </summary>
        protected bool firstTimeWorking     = true;
        /// <summary>
        /// -100 is a marker meaning the dance stop point has not been computed yet.
        /// </summary>
        protected float danceX              = -100f;
        /// <summary>
        /// State 1 lasts until the timer set in MoveToBonus fires and moves it to 2.
        /// </summary>
        protected int danceState            = 0;    // 0=move, 1=dancing, 2=move
        /// <summary>
        /// Set when the diamond roll is multiplied; it picks a different reward effect.
        /// </summary>
        protected bool bJacpotGain          = false;
        /// <summary>
        /// True while a confirmed, unexpired period purchase applies; it changes the music, the
        /// dance animation and the auto-click count, and makes the payout come from animation key
        /// events.
        /// </summary>
        protected bool bPeriodIap           = false;
        protected bool bGainStone           = false;

        protected int addedRewards      = 0;        // IAP로 인하여 보상 획득량에 추가되는 수량
        /// <summary>
        /// OnClickEvent never raises this past maxCount.
        /// </summary>
        protected int touchCount        = 0;        // 남은 획득횟수 중 화면 터치로 획득한 개수
        /// <summary>
        /// GainRewards raises this to touchCount after paying gold for the touches in between.
        /// </summary>
        protected int nowCount          = 0;        // 획득횟수 진행 카운트
        protected int maxCount          = 0;        // 전체 획득 횟수 카운트

        /// <summary>
        /// Dance music volume; in dance state 2 it drops by 0.01 per frame while the main audio
        /// rises as 1 minus this, so the fade takes about 100 frames.
        /// </summary>
        protected float volume          = 1f;
        /// <summary>
        /// Set to 2 seconds when the dance ends; the unit returns to IDLE once it drops below zero.
        /// </summary>
        protected float danceToIdle     = 0f;
        protected AudioSource bgPlay    = null;

        /// <summary>
        /// Put before the idle, run and die clip names in SetAni, but not before the dance clips.
        /// </summary>
        private string aniPrefix        = string.Empty;

        public float NowTime { get { return nowTime; } }

        public Helper() { eGENERIC = UNIT_GENERIC.HELP_UNIT; }

        /// <summary>
        /// Sets up the unit in a fixed order: base init, stats, animation prefix by mode, spawn
        /// position, facing the origin, then an AudioSource and the costume.
        /// </summary>
        public override void Init(Data.Unit unit, Game.GameMode manager)
        {
            base.Init(unit, manager);

            this.manager    = manager;
            this.unit       = unit;
            (unit as Data.PC).ApplyGameStats();

            if (manager.Mode == GAME_MODE.SCENARIO || manager.Mode == GAME_MODE.PLANET)
            {
                aniPrefix   = string.Empty;
            }
            else
            {
                aniPrefix   = "D_";
            }

            Spawn();
            LookAt(Vector3.zero);

            // MoveToBonus later fetches this AudioSource with GetComponent to play the dance
            // music.
            goViewer.AddComponent<AudioSource>();
            ApplyCostume();
        }

		/// <summary>
		/// Also silences and drops any dance music still playing, so it does not outlive the unit.
		/// </summary>
		public override void Free()
		{
			base.Free ();

            if (bgPlay != null)
            {
                bgPlay.volume = 0f;
                bgPlay.Stop();
                bgPlay = null;
            }
        }

        protected override IEnumerator GetNext()
        {
			// Read once when the coroutine starts, so a later mode change does not start or stop
			// the quest timer here.
			var bWorking		= Global.Manager.Battle.Now.Mode == GAME_MODE.SCENARIO
								|| Global.Manager.Battle.Now.Mode == GAME_MODE.PLANET;
			// First auto-click waits 0.2 seconds into the dance; later ones come every 0.05
			// seconds.
			var nextClick       = .2f;
            float waitStoneEvent = 0f;

            while( true )
            {
                // Yields before any work, so each loop pass is exactly one frame.
                yield return null;

                // In defense mode the whole pass is skipped, including the quest timer and any
                // pending stone effect.
                if(Global.Manager.Battle.Now != null
                    && Global.Manager.Battle.Now.Mode == GAME_MODE.DEFENSE)
                {
                    continue;
                }

                //-------------------------------------------------
                if (pDialogue != null && !pDialogue.MoveNext())
                    pDialogue = null;

                //-------------------------------------------------
                if(manager.State == STAGE_STATE.JUMP)
                {
                    // A living helper steps its BeginJump enumerator once per frame and skips all
                    // state logic until the jump ends; a dead helper skips the jump.
                    if(State != UNIT_STATE.DEAD)
                    {
                        if(pJump == null)
                            pJump = BeginJump();

                        if(pJump.MoveNext())
                            continue;
                    }

                    // Clearing pJump makes the next JUMP state start a fresh BeginJump.
                    pJump = null;
                }

                //-------------------------------------------------
                // 스톤 획득 연출 딜레이
                if (GainStone)
                {
                    // Setting GainStone again during the delay restarts it from 2 seconds.
                    waitStoneEvent = 2f;
                    GainStone = false;
                }

                if (waitStoneEvent > 0f)
                {
                    // Uses the scaled frame time; the effect fires once, on the frame the
                    // countdown first goes below zero.
                    waitStoneEvent -= deltaTime * TimeScale;
                    if (waitStoneEvent < 0f)
                    {
                        GainStoneEffect();
                    }
                }

                switch(State)
                {
                    case UNIT_STATE.IDLE:
                        SetAni(UNIT_ANI.IDLE, 0);
                        // Idle re-picks the target every frame it stays in this state.
                        target      = FindNext();

                        if (target == null)
                        {
                            // 모든 유닛이 죽으면 픽업 유닛만 돌아온다 >q<
                            nextMove    = 1f;
                            // With no target left, the unit waits 1 second, runs off, and 2
                            // seconds later the stage may fail.
                            runTime     = 2f;
                            SetState(UNIT_STATE.RUN_AWAY);

                            bRunAway    = true;
                        }
                        else
                        {
                            // 최초에 돌아오는게 있으면 가차없이 횡단 시켜줘야지
                            if(bGainBonus)
                            {
                                // A pending bonus skips the pause so the unit crosses the screen
                                // at once.
                                nextMove = 0f;
                            }
                            else
                            {
                                nextMove = Random.Range(0.5f, 1.5f);
                            }
                            SetState(UNIT_STATE.MOVE);
                            // Starts with the approach step; MoveToTarget switches to the step
                            // back when close.
                            moveStep = 1;
                        }
                        break;

                    case UNIT_STATE.MOVE:
                        if (moveStep == 1)
                        {
                            MoveToTarget();
                        }
                        else
                        {
                            // After the approach, a pending bonus goes to the dance instead of
                            // stepping back.
                            if (bGainBonus)
                            {
                                SetState(UNIT_STATE.DANCE);
                                break;
                            }

                            // MoveToBack sets moveStep back to 1, so the unit keeps walking up and
                            // stepping back until its target dies.
                            MoveToBack();
                        }
                        break;

                    case UNIT_STATE.DANCE:
                        // Runs every DANCE frame; GainRewards pays only while danceState is 1.
                        MoveToBonus();
                        if(danceState.Equals(1))
                        {
                            GainRewards();

                            // Unlike most timers here, this uses unscaled Time.deltaTime.
                            nextClick -= Time.deltaTime;
                            if(nextClick < 0f)
                            {
                                autoClick--;
                                if(autoClick >= 0)
                                {
                                    OnClickEvent();
                                    nextClick = .05f;
                                }
                            }
                        }
                        break;

                    // 다음 목표물이 없으면 돌아가야지
                    case UNIT_STATE.RUN_AWAY:
                        // In other modes the unit keeps running left with no stage fail timer.
                        RunAway();

                        if (manager.Mode == GAME_MODE.SCENARIO || manager.Mode == GAME_MODE.PLANET)
                        {
                            runTime     -= Time.deltaTime;
                            // The FAIL check keeps the stage state from being set again on later
                            // frames.
                            if (runTime < 0f && manager.State != STAGE_STATE.FAIL)
                                manager.State = STAGE_STATE.FAIL;
                        }
                        break;
                }

				if(bWorking)
				{
					HelperWorking();
				}
            }
        }

        /// <summary>
        /// Advances the unit's timers, including the dance end timer, by the given tick.
        /// </summary>
        protected override void CheckTimer(float tick) { timers.CheckTimeOut(tick); }

		/// <summary>
		/// Advances the quest cycle by one frame and pays gold each time the cool time is exceeded;
		/// bEffect controls both the payout effect and the progress bar update.
		/// </summary>
		public void HelperWorking(bool bEffect = true)
		{
			// No progress is kept until user data has loaded or while the quest is stopped.
			if(bStopQuest || !Global.Data.User.IsLoaded)
			{
				return;
			}

			var questTime = GetQuestCoolTime();
			var questRewards = GetQuestReward();
			var bGain = false;

			var h = unit as App.Data.Helper;
			if(firstTimeWorking)
			{
				// Saved progress shorter than one cycle is resumed as is; otherwise the UI panel
				// supplies the start value.
				if(h.Progress < questTime)
				{
					nowTime = h.Progress;
				}
				else
				{
					nowTime = Global.Manager.UI.Panel.GetHelperProcess((float)questTime);
				}
				firstTimeWorking = false;
			}

            nowTime     = nowTime + deltaTime;
			// Saved as whole seconds, so fractions are lost in the stored value.
			h.Progress = (int)nowTime;

            // Pays at most once per call and keeps the rest; with a cool time of 10, a nowTime of
            // 10.3 pays and leaves 0.3.
            if (nowTime > questTime)
            {
				nowTime -= (float)questTime;

				// Gold is added locally and also queued to the network with the unit's level.
				Global.Data.User.Assets[ASSET.GOLD].Calculator(questRewards, string.Empty);
				App.Net.AssetApplyGold.Inst.Add(2, Data.Level, questRewards.ToNet());

                if(bEffect)
                {
                    var data = Singleton<Table.Manager>.Inst.Reader.Effects[8001];
                    ApplyEffect(data, Vector3.zero);
                }
                bGain = true;
			}

            if(bEffect)
            {
                // bGain tells the bar that a payout happened on this call.
                Global.Manager.UI.Panel.UpdateProcessBar(nowTime, (float)questTime, bGain);
            }
		}

		/// <summary>
		/// Clamps the cool time to at least 1 second, so 0.4 becomes 1 and a cycle never has zero
		/// length.
		/// </summary>
		public double GetQuestCoolTime()
		{
			var coolDown = Global.Manager.Battle.Now.QuestCoolTime;
			return coolDown > 1 ? coolDown : 1;
		}

		public BigInteger GetQuestReward()
		{
			return Global.Manager.Battle.Now.QuestReward;
		}
        
        /// <summary>
        /// Returns the living, non-standby player unit with the smallest x, keeping the earlier one
        /// on ties, or null if none qualify.
        /// </summary>
        protected GameUnit FindNext()
        {
            // 다음 타겟은 x축이 가장 가까운 놈으로 선정하자
            var list    = manager.GetUnitList(UNIT_GROUP.PLAYER);
            GameUnit targetedPC     = null;
            float findX = 100f;

            for (int i = 0; i < list.Count; i++)
            {
                GameUnit unit      = list[i];
                if (unit.State == UNIT_STATE.DEAD || unit.Data.IsStandBy)
                    continue;

                if(targetedPC == null)
                {
                    // The first candidate seeds findX, so the 100 start value never filters anyone
                    // out.
                    targetedPC  = unit;
                    findX       = unit.Position.x;
                }
                else
                {
                    float dist  = unit.Position.x;
                    if(dist < findX)
                    {
                        findX   = dist;
                        targetedPC  = unit;
                    }
                }
            }

            return targetedPC;
        }

        /// <summary>
        /// After the idle pause, runs toward the target at the manager's move speed until within 2
        /// units, then sets up a step back.
        /// </summary>
        protected void MoveToTarget()
        {
			try
			{
				// A missing or dead target sends the unit back to IDLE to pick a new one.
				if (target == null || target.State == UNIT_STATE.DEAD)
				{
					SetState(UNIT_STATE.IDLE);
					return;
				}

				nextMove -= deltaTime;
				if (nextMove >= 0f)
				{
					SetAni(UNIT_ANI.IDLE, 0);
					return;
				}

				SetAni(UNIT_ANI.RUN, 0);

				var dist    = Mathf.Abs(target.Position.x - Position.x);
				var value   = manager.MOVSPD(unit, 0) * manager.DeltaTime * TimeScale;

				if (dist < 2f)
				{
					moveStep = 2;
					nextMove = 1f;
					// The step-back point is 1 to 2 units lower in x than the current spot,
					// reached after a 1-second pause.
					moveX    = Position.x - Random.Range(1f, 2f);
					return;
				}

				var dir = Position.x < target.Position.x ? 1 : -1;
				LookAt(target.Position);
				goViewer.transform.Translate(value * dir, 0, 0);
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Walks toward moveX at a random fraction of its speed each frame until within 1 unit,
		/// then pauses 1 second and approaches again.
		/// </summary>
		protected void MoveToBack()
        {
            if (target == null || target.State == UNIT_STATE.DEAD)
            {
                SetState(UNIT_STATE.IDLE);
                return;
            }

            nextMove -= deltaTime;
            if(nextMove >= 0f)
            {
                SetAni(UNIT_ANI.IDLE, 0);
                return;
            }

            SetAni(UNIT_ANI.RUN, 0);

            float dist      = Mathf.Abs(Position.x - moveX);
            if (dist < 1f)
            {
                moveStep    = 1;
                nextMove     = 1f;

                return;
            }


            float value     = unit.Desc.MOVSPD * manager.DeltaTime * TimeScale * Random.Range(0f, 1f);
            int dir         = Position.x < moveX ? 1 : -1;

            goViewer.transform.Translate(value * dir, 0, 0);
        }

        
        /// <summary>
        /// After the same pause used for the approach, moves left at twice the move speed while
        /// facing the far-left point.
        /// </summary>
        protected void RunAway()
        {
            // 대기시간도 등장시간과 동일하게 해보자
            nextMove -= deltaTime;
            if (nextMove >= 0f)
                return;

            SetAni(UNIT_ANI.RUNAWAY, 0);

            float value = unit.Desc.MOVSPD * manager.DeltaTime * TimeScale * 2f;
            LookAt(runaway);
            goViewer.transform.Translate(value * -1, 0, 0);
        }

        public override void Spawn()
        {
            // A Pos of -1 leaves the current position unchanged.
            if (unit.Desc.Pos == -1)
                return;

            // Uses the first spawn row whose group and slot match; with no match the position
            // stays as it was.
            foreach(var iter in Singleton<Table.Manager>.Inst.Reader.Spwan)
            {
                if (iter.Value.Group != (int)unit.Group)
                    continue;

                if (unit.Desc.Pos != iter.Value.Pos)
                    continue;

                goViewer.transform.position    = new Vector3(iter.Value.PosX, iter.Value.PosY, iter.Value.PosZ);
                break;
            }
        }

        /// <summary>
        /// Returns the unit to its spawn point, idle and facing the origin, with no target.
        /// </summary>
        public void Reset()
        {
            target      = null;
            SetState(UNIT_STATE.IDLE);
            SetAni(UNIT_ANI.IDLE, 0);
            Spawn();
            ApplyCostume();
            LookAt(Vector3.zero);
        }

        public override int CritValue() { return critRandom.Next; }

        public bool GainBonus { get { return bGainBonus; } }

        /// <summary>
        /// Rolls for a dance bonus and, on success, prepares its gold, touch count and stone or
        /// diamond amount; any exception is logged and ends the roll.
        /// </summary>
        public void CheckGainBonus()
        {
            try
            {
                // Flags are cleared first, so any early return leaves no bonus pending.
                bGainStone  = false;
                bGainBonus = false;

                if (bgPlay != null)
                {
                    bgPlay.volume = 0f;
                    bgPlay.Stop();
                    bgPlay = null;
                }

                int delay   = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_SPAWN_DELAY"].Value;
				// No roll happens until the stage reaches IgnoreFever.
				if (manager.StageNo < Global.Info.IgnoreFever)
				{
					return;
				}

				float ratio			= (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_SPAWN_RATIO"].Value;
				var buff			= (float)Global.Data.User.ShopBuff[SHOP_BUFF.DANCE_RATE_UP ] * 10000f;
								ratio += buff;
				// The bonus needs a random value no larger than ratio; a table value of 300 plus a
				// 0.02 buff gives 500, and a roll of 600 fails.
				if (ratio < Global.Manager.Random.Helper.Open.Next)
					return;

                // Blocks further bonuses for delay stages; at stage 40 with a delay of 5 the next
                // roll can come at stage 45.
                Global.Info.IgnoreFever = manager.StageNo + delay;

                //1회 최대 획득 횟수
                maxCount = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_TOUCH_MAX"].Value;

                gainRewards = 0;
                danceState = 0;
                touchCount = 0;
                nowCount = 0;
                addedRewards = 0;
                bGainBonus = true;              // 춤추는 캐릭터 나옴
                bJacpotGain = false;
                bPeriodIap = false;
                goldRewards = Global.Manager.Battle.Now.StageGainGolds();

                // Dance gold is the stage gold times a table factor.
                goldRewards *= (BigInteger)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_REWARD_PAR1"].Value;
                autoClick = 0;
                danceX = -100f;

                // Only confirmed, unexpired purchases listed in PeriodIap count; each makes the
                // dance tap itself, and the first one with a stone option also sets bGainStone and
                // ends the scan.
                foreach (var iter in Global.Data.User.IAPHistory)
                {
                    if (iter.Value.State != (int)IAP_STATE.CONFIRM)
                        continue;

                    if (!Singleton<Table.Manager>.Inst.GenData.PeriodIap.ContainsKey(iter.Value.ProuctId))
                        continue;

                    if (iter.Value.Date < Global.Utils.ToLocalTime())
                        continue;

                    bPeriodIap = true;

                    //화면 터치해도 추가로 보상 획득안함
                    autoClick = maxCount - 1;

                    if (Singleton<Table.Manager>.Inst.GenData.PeriodIap[iter.Value.ProuctId].GoodsOption(1) > 0)
                    {
                        bGainStone = true;
                        break;
                    }
                }

                int maxReward = Global.Data.User.DanceMaxReward;
                // Once the daily diamond cap is reached, the stone branch is used; otherwise
                // diamonds.
                if (maxReward <= Global.Data.User.DanceReward.Count)
                {
                    int remainStone     = (int)Global.Data.User.GetGameStats(GAME_MODE.IRON_PRINCE).account[STATS.FEVER_STAT];
					// Returning here keeps bGainBonus true, so the dance still runs with only the
					// gold split.
					if(bGainStone == false && remainStone == 0)
                        return;

                    //스톤 획득
                    ratio = Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_STONE_RATE"].Value * 10000f;

                    int rand = Global.Manager.Random.Helper.Diamond.Next;
                    // The stone rate is scaled by 10000 to match the random range; a larger roll
                    // means no stone.
                    if (ratio < rand)
                        return;

                    if (bGainStone == false)    //기본 스톤 획득
                    {
                        // Without a period stone option, the amount is exactly the stored stats
                        // value.
                        addedRewards = remainStone;
                    }
                    else
                    {
                        int iMax    = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_STONE_VALUE_MAX"].Value;
                        int iMin    = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_STONE_VALUE_MIN"].Value;

                        addedRewards    = iMin;
                        try
                        {
                            // With iMin 2, iMax 5 and a roll of 7 this adds 7 % 3 = 1, giving 3
                            // plus the stored value; equal bounds throw on the modulo and leave
                            // iMin, logged.
                            addedRewards += Global.Manager.Random.Helper.Diamond.Next % (iMax - iMin);
                            addedRewards += remainStone;
                        }
                        catch (System.Exception e)
                        {
                            AppLogger.OnException(e);
                            Debug.LogErrorFormat("HelperUnit.CheckGainBonus. iMax:{0}, iMin:{1}", iMax, iMin);
                        }
                    }

                    gainType = ASSET.STONE;
                }
                else
                {
                    //다이아 획득
                    ratio = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_CASH_RATIO"].Value;
                    int rand = Global.Manager.Random.Helper.Diamond.Next;

                    int iMax = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_CASH_VALUE_MAX"].Value;
                    int iMin = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_CASH_VALUE_MIN"].Value;
                    // Same formula as the stone range, rolled with a second draw from the same
                    // random source.
                    addedRewards = iMin + Global.Manager.Random.Helper.Diamond.Next % (iMax - iMin);

                    gainType = ASSET.DIAMOND;
                    // The jackpot multiplier applies when the roll is above ratio.
                    if (ratio < rand)
                    {
                        bJacpotGain = true;
                        addedRewards *= (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_CASH_Lucky_Amount"].Value;
                    }

                    //하루 획득 다이아를 넘지 않도록 보정
                    if (maxReward < Global.Data.User.DanceReward.Count + addedRewards)
                        addedRewards = maxReward - Global.Data.User.DanceReward.Count;
                }
            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        /// <summary>
        /// Plays the dance music and moves the unit through the dance states: run right to the stop
        /// point, dance until the timer fires, then fade out and walk back.
        /// </summary>
        protected void MoveToBonus()
        {
            if(bgPlay == null && GameOption.Bgm)
            {
                // The main audio is muted while dance music plays and is raised again as the music
                // fades in state 2.
                manager.Audio.volume = 0f;
                bgPlay = goViewer.GetComponent<AudioSource>();
                int audioKey = bPeriodIap ? 10007 : 10002;
                bgPlay.clip = Global.Manager.Resource.LoadAudioClip(audioKey);
                bgPlay.loop = true;
                volume = 1f;
                bgPlay.volume = 1f;
                bgPlay.Play();
            }

            // Turning music off mid-dance stops the dance music at once.
            if (bgPlay != null && GameOption.Bgm == false)
            {
                bgPlay.volume = 0f;
                bgPlay.Stop();
                bgPlay = null;
            }

            switch(danceState)
            {
                case 0:
                    if(danceX == -100f)
                        danceX = manager.CameraTarget + 12f;

                    // Runs right at twice its move speed plus 0.5 per scaled frame.
                    float value = (unit.Desc.MOVSPD + 0.5f) * manager.DeltaTime * TimeScale;
                    goViewer.transform.Translate(value * 2, 0, 0);

                    // The dance starts once the unit passes the stop point, or at once if the
                    // stage is already in DANCE.
                    if (danceX < goViewer.transform.position.x || manager.State == STAGE_STATE.DANCE)
                    {
                        danceState = 1;
                        // SetAni returns the clip length; the period case keeps it, while other
                        // dances use the table touch time, halved when there is no bonus or it is
                        // stone, so 6 seconds becomes 3.
                        float aniPlayTime = SetAni(UNIT_ANI.DANCE, 0);

                        var efxData     = Singleton<Table.Manager>.Inst.Reader.Effects[8003];
                        var effects     = ApplyEffect(efxData, Vector3.zero);
                        manager.State   = STAGE_STATE.DANCE;
                        if (bPeriodIap == false)
                        {
                            aniPlayTime = (float)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_BOX_TOUCH_TIME"].Value;
                            if (addedRewards == 0 || gainType == ASSET.STONE)
                            {
                                aniPlayTime /= 2;
                            }
                        }
                        // The timer fires once; its finally block always switches to running and
                        // sends the reward request, even if the body threw.
                        timers.AddTimer(aniPlayTime, (param, st) =>
                        {
                            try
                            {
                                manager.State = STAGE_STATE.BATTLE;
                                Global.Manager.Resource.Release(effects, true);
                                danceToIdle = 2f;
                                danceState  = 2;
                                target      = FindNext();
                                if (target != null)
                                    LookAt(target.Position);
                            }
                            catch (System.Exception e)
                            {
                                AppLogger.OnException(e);
                            }
                            finally
                            {
                                SetAni(UNIT_ANI.RUN, 0);
                                ApplyDanceReward();
                            }
                        });
                    }

                    break;

                case 2:
                    if (bgPlay != null)
                    {
                        // About 100 frames take the music from full to silent.
                        volume -= .01f;
                        manager.Audio.volume = 1f - volume;
                        bgPlay.volume = volume;
                        if (volume <= 0f)
                        {
                            bgPlay.volume = 0f;
                            bgPlay.Stop();
                            bgPlay = null;
                        }
                    }

                    // Re-picks the target each frame; with none left the unit goes straight to
                    // IDLE.
                    target = FindNext();

                    if (target == null)
                    {
                        SetState(UNIT_STATE.IDLE);
                        return;
                    }

                    danceToIdle -= Time.deltaTime;
                    float pos   = target.Position.x - 1.5f;
                    // Walks left at 1.5 times a random fraction of its speed.
                    value       = unit.Desc.MOVSPD * manager.DeltaTime * TimeScale * Random.Range(0f, 1f);
                    goViewer.transform.Translate(value * -1.5f, 0, 0);

                    // 사라진다
                    if (goViewer.transform.position.x < pos || danceToIdle < 0f)
                    {
                        SetState(UNIT_STATE.IDLE);
                    }
                    break;
            }
        }
        /// <summary>
        /// Pays the dance rewards in two phases: gold for touches not yet counted while nowCount is
        /// below maxCount, then the stone or diamond bonus once.
        /// </summary>
        protected void GainRewards()
        {
            if (!danceState.Equals(1))
                return;

            // With all touches counted and no bonus left, a non-period dance cancels its pending
            // timers.
            if (maxCount.Equals(nowCount) && addedRewards.Equals(0))
            {
                if (false == bPeriodIap)
                    timers.CancelAllTimer(false);
                return;
            }

            if (nowCount < maxCount)
            {
                int count = touchCount - nowCount;
                nowCount = touchCount;

                // The gold is split into maxCount parts, one for each touch, whether or not a
                // diamond or stone bonus is pending.
                int maxTouchCount = maxCount;

                // With goldRewards 1000, maxCount 10 and 3 new touches, this pays 100 * 3 = 300
                // gold.
                BigInteger addGold = (goldRewards / (BigInteger)maxTouchCount * (BigInteger)count).Round();
                if (addGold > (BigInteger)0)
                {
                    Global.Data.User.Assets[ASSET.GOLD].Calculator(addGold, string.Empty);
                    App.Net.AssetApplyGold.Inst.Add(3, Data.Level, addGold.ToNet());
                }
            }
            else if (addedRewards >= 0)
            {
                gainRewards = addedRewards;
                // Zeroing addedRewards makes the next call take the early exit above.
                addedRewards = 0;
                Global.Data.User.Assets[gainType].Calculator(gainRewards, string.Empty);

                // Period dances skip the effect here; AniKeyEvent plays its own.
                if (bPeriodIap)
                    return;

                //최종 획득
                GainRewardEffect();
            }
        }

        /// <summary>
        /// Queues the dance result to the server, with golds at "0" because gold was already
        /// applied per touch; count is 0 when no bonus was paid.
        /// </summary>
        protected void ApplyDanceReward()
        {
            if (Global.Data.User.IsPlayingPlanet)
            {
                var req         = new Net.PlanetHelperDanceReward.Req();

                req.golds       = "0";
                req.asset       = (int)gainType;
                req.count       = gainRewards;

                if (gainType == ASSET.DIAMOND)
                {
                    // Diamonds are added to the daily count right away, before the server replies.
                    Global.Data.User.DanceReward.Inc(gainRewards);
                }
                Singleton<Net.ApiTrans>.Inst.AddWaitQueue(req, OnRewardResp);
                bPeriodIap      = false;
            }
            else
            {
                var req         = new Net.HelperDanceReward.Req();

                req.golds       = "0";
                req.asset       = (int)gainType;
                req.count       = gainRewards;

                if (gainType == ASSET.DIAMOND)
                {
                    Global.Data.User.DanceReward.Inc(gainRewards);
                }
                Singleton<Net.ApiTrans>.Inst.AddWaitQueue(req, OnRewardResp);
                bPeriodIap      = false;
            }
        }

        /// <summary>
        /// Throws on an error result before touching any data; otherwise it replaces the daily
        /// count with the server value and sets the asset balance when one is returned.
        /// </summary>
        protected void OnRewardResp(string result, string reply, Net.ReqBase reqBase)
        {
            Singleton<Net.ApiTrans>.Inst.IfErrorThrowException(result);

            // The branch is chosen by planet mode at reply time, not at request time.
            if (Global.Data.User.IsPlayingPlanet)
            {
                var req     = reqBase as Net.PlanetHelperDanceReward.Req;
                var ack     = NJson.Decode<Net.PlanetHelperDanceReward.Ack>(reply);

                Global.Data.User.DanceReward.Set(ack.daily);
                if (ack.remain != null)
                {
                    Global.Data.User.Assets[(ASSET)req.asset].SetCost(ack.remain.value);
                }
            }
            else
            {
                var req     = reqBase as Net.HelperDanceReward.Req;
                var ack     = NJson.Decode<Net.HelperDanceReward.Ack>(reply);

                Global.Data.User.DanceReward.Set(ack.daily);
                if (ack.remain != null)
                {
                    Global.Data.User.Assets[(ASSET)req.asset].SetCost(ack.remain.value);
                }
            }
        }

        /// <summary>
        /// Counts a touch only during the dance itself; touches stop counting at maxCount, but the
        /// effect and sound play on every tap.
        /// </summary>
        public void OnClickEvent()
        {
            if (danceState != 1)
                return;
            
            //획득횟수 증가
            if (touchCount < maxCount)
                touchCount++;

            GainGoldEffect();
        }

        protected void GainGoldEffect()
        {
            var data = Singleton<Table.Manager>.Inst.Reader.Effects[8007];
            ApplyEffect(data, Vector3.zero);

            NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10001));
        }

        /// <summary>
        /// Called by GetNext when the stone delay runs out.
        /// </summary>
        protected void GainStoneEffect()
        {
            try
            {
                // 일단 드라이빙 스톤으로 통일
                var key = 8011;
                var data = Singleton<Table.Manager>.Inst.Reader.Effects[key];
                ApplyEffect(data, Vector3.zero);

                NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10001));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// True stops the quest timer in HelperWorking; false resumes it.
        /// </summary>
        public void SwitchQuest(bool bSwitch)
        {
            bStopQuest = bSwitch;
        }

        protected void GainRewardEffect()
        {
            try
            {

                // Stone rewards use one effect; diamond rewards pick by whether the jackpot hit.
                int key = gainType == ASSET.STONE ? 8043 : bJacpotGain ? 8010 : 8009;
                var data = Singleton<Table.Manager>.Inst.Reader.Effects[key];
                ApplyEffect(data, Vector3.zero);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Switches the clip only when the requested animation differs from the current one;
        /// returns the new clip's play length, or 0 if unchanged or on any exception.
        /// </summary>
        public override float SetAni(UNIT_ANI ani, int idx = 0)
		{
			try
			{
				if (aniNow == ani)
					return 0f;

				// The time scale is synced only when the animation changes.
				if (aniMgr.timeScale != TimeScale)
					aniMgr.timeScale = TimeScale;

				switch (ani)
				{
					case UNIT_ANI.IDLE:
						aniMgr.loop = true;
						aniMgr.AnimationName = aniPrefix + unit.Ani.Idle;
						break;

					case UNIT_ANI.RUN:
						aniMgr.loop = true;
						aniMgr.AnimationName = aniPrefix + unit.Ani.Run;
						break;

					case UNIT_ANI.DIE:
					// RUNAWAY reuses the die clip.
					case UNIT_ANI.RUNAWAY:
						aniMgr.loop = true;
						aniMgr.AnimationName = aniPrefix + unit.Ani.Die;
						break;

					case UNIT_ANI.DANCE:
                        // Dance clips ignore aniPrefix; the period dance plays skill 2 once, the
                        // normal one loops skill 0.
                        if (bPeriodIap)
                        {
                            aniMgr.loop = false;
                            aniMgr.AnimationName = unit.Ani.Skills(2);
                        }
                        else
                        {
                            aniMgr.loop = true;
                            aniMgr.AnimationName = unit.Ani.Skills(0);
                        }
						break;
				}

				aniNow = ani;
				aniName = aniMgr.AnimationName;
				return aniPlayTime[aniMgr.AnimationName];
			}
			catch (System.Exception)
			{
				return 0f;
			}
		}

		protected override void AniKeyEvent(string name)
		{
            // Only key events containing "dia" act, and only during a period dance.
            if (name.IndexOf("dia") < 0 || bPeriodIap.Equals(false))
                return;

            // "dia_end" ends the dance by cancelling its timers.
            if(name == "dia_end")
            {
                timers.CancelAllTimer(false);
                return;
            }
            // Forcing touchCount to max makes the first GainRewards pay all remaining gold and the
            // second pay the bonus; with 9 of 10 touches counted, that is one tenth of the gold,
            // then the bonus.
            if (touchCount < maxCount)
            {
                touchCount = maxCount;
                GainRewards();
            }
            GainRewards();
            if (gainRewards > 0)
            {
                GainRewardEffect();
            }
            else
            {
                GainGoldEffect();
            }
        }
	}
}
