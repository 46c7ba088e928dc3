/*
 * Runs one battlefield unit as a per-frame state machine that GetNext steps. FindTarget picks a
 * target for the current skill, and MoveToTarget walks toward it until CheckUseSkill reports
 * range. UseSkill, the Spine animation callbacks and the WaitTimer callbacks then carry the skill
 * through cast, loop and hit clips into ApplySkillEvent. Incoming hits go through OnDamaged, which
 * rolls hit and crit from the game mode's formulas, lowers HP and applies knockback, buffs and
 * dispels. CheckAppliedBuff ticks buffs each frame and feeds the stun, mutation and bind timers.
 * Init must run before stepping, because it builds or reuses the pooled view and subscribes
 * animation events; Free undoes both.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Spine;
using Spine.Unity;
using Core.Utils;
using BigInt = Core.BigInt;

namespace App.Unit
{
	/// <summary>
	/// Abstract base shared by battle units. CompareTo orders units by world x, so a sorted list
	/// runs from left to right. Subclasses supply CritValue and can override hooks such as
	/// BeginDance, BeginJump, SkillING, onAniEndEvent, AniKeyEvent, OnDeadEvent and
	/// OnAttackEndEvent.
	/// </summary>
	public abstract class GameUnit : BaseCtrl, System.IComparable<GameUnit>
	{
		#region [Common Variable]
		/// <summary>
		/// 캠포커싱 무시
		/// </summary>
		protected bool ignoreCamFocus = false;
		/// <summary>
		/// 매니져 컨트롤러
		/// </summary>
		protected Game.GameMode manager = null;
		/// <summary>
		/// 소환 여부
		/// </summary>
		protected bool isSummon = false;
		/// <summary>
		/// 유닛 정보
		/// </summary>
		protected Data.Unit unit = null;
		/// <summary>
		/// HP GAUGE
		/// </summary>
		protected HpBar hpBar;
		/// <summary>
		/// 유닛의 현재 상태
		/// </summary>
		protected Enum.UNIT_STATE _state = Enum.UNIT_STATE.IDLE;
		/// <summary>
		/// 스테이지 클리어?
		/// </summary>
		protected bool isClearStage = false;
		/// <summary>
		/// 목표 유닛
		/// </summary>
		protected GameUnit target = null;
		/// <summary>
		/// Chase target used only when FindTarget finds no skill target while in rage mode.
		/// MoveToTarget falls back to it when target is null, and it becomes target once
		/// CheckUseSkill succeeds against it. FindTarget clears it at every search.
		/// </summary>
		protected GameUnit moveTarget = null;
		/// <summary>
		/// 타겟을 못찾았을때 증가되는 값, 계속 발동되면 분노모드돌입
		/// </summary>
		protected int targetFailCnt = 0;
		/// <summary>
		/// Realtime of the last refresh search made from MoveToTarget. Comparing whole seconds
		/// limits refreshes to one per second, and the initial -1 makes the first comparison always
		/// differ.
		/// </summary>
		protected float lastFindTime = -1f;

        /// <summary>
        /// Last known position. Position returns it when goViewer is null or reading the transform
        /// throws, so callers still get a value after the view is gone.
        /// </summary>
        protected Vector3 _position = Vector3.zero;
		/// <summary>
		/// 유닛을 잡는 GameObject
		/// <para>발사체와 유닛에 해당하는 Root</para>
		/// </summary>
		protected GameObject goViewer = null;
		/// <summary>
		/// 유닛 GameObject
		/// </summary>
		protected GameObject goUnit = null;
		/// <summary>
		/// Alternate skeleton shown while mutationTime is above zero. It is found under a pooled
		/// viewer in InitGameObject or created lazily in CheckAppliedCC, and it is hidden again on
		/// each frame the unit is not under crowd control.
		/// </summary>
		protected GameObject goMutationUnit;
		/// <summary>
		/// Hp GameObject
		/// </summary>
		protected GameObject goHp = null;

		/// <summary>
		/// Renderer of goUnit; FlashRoutine and SetPvPFlash push mpBlock into it to tint the whole
		/// skeleton.
		/// </summary>
		protected MeshRenderer meshRenderer = null;
		/// <summary>
		/// Property block holding the _FillAlpha and _FillColor shader values. A change only shows
		/// after SetPropertyBlock is called again with it.
		/// </summary>
		protected MaterialPropertyBlock mpBlock = null;

		/// <summary>
		/// Spine.Unity.MeshGeneratorSettingModifier 에서 HP Pivot || Head Pivot
		/// 용도로 사용
		/// </summary>
		protected Transform tpRoot = null;
		/// <summary>
		/// <see cref="Unit.CharacterBase.AniKeyEvent"/>
		/// </summary>
		protected Transform tpHead = null;
		#endregion [Common Variable]

		#region [Override]
		/// <summary>
		/// Game Mode 에서 타임스케일 값이 변경되었을경우
		/// </summary>
		protected override void OnTimeScale()
		{
			// Skips the write when the Spine time scale already matches, so repeated time scale
			// notifications change nothing.
			if (aniMgr.timeScale == TimeScale) return;
			aniMgr.timeScale = TimeScale;
		}
		#endregion [Override]

		/// <summary>
		/// Flash coroutine that GetNext advances by hand, one MoveNext per frame. OnDamaged only
		/// starts a new one when this is null, so hits during a running flash do not restart it,
		/// and GetNext clears it once finished.
		/// </summary>
		protected System.Collections.IEnumerator pFlashRoutine = null;

		#region [Cost]
		/// <summary>
		/// 코스튬 인덱스
		/// </summary>
		protected int costumeIdx = 0;
		#endregion [Cost]

		#region [Ani]
		/// <summary>
		/// 애니매이션
		/// </summary>
		protected SkeletonAnimation aniMgr;
		/// <summary>
		/// 각 애님 플레이타임
		/// </summary>
		protected Dictionary<string, float> aniPlayTime;
		/// <summary>
		/// 현제 애니메이션
		/// </summary>
		protected Enum.UNIT_ANI aniNow = Enum.UNIT_ANI.NONE;
		/// <summary>
		/// Name of the clip SetAni last chose; the Spine callbacks compare it with track.ToString()
		/// to ignore events from other tracks. On the enum side, SetAni returns early when aniNow
		/// already equals the request, so the state loop can call SetAni every frame without
		/// restarting clips.
		/// </summary>
		protected string aniName = null;
		/// <summary>
		/// 애님 이벤트 받지 않음
		/// </summary>
		protected bool ignoreKeyEvent = false;
		/// <summary>
		/// 애니메이션 이벤트
		/// </summary>
		protected Spine.AnimationState.TrackEntryDelegate aniComplete;
		/// <summary>
		/// InitAnimation subscribes aniEnd (OnAniEnd) to the Spine Complete event and aniComplete
		/// (OnAniComplete) to End. Single delegate instances built in the constructor let
		/// FreeAnimation unsubscribe exactly the handlers that were added.
		/// </summary>
		protected Spine.AnimationState.TrackEntryDelegate aniEnd;
		/// <summary>
		/// Receives Spine key events; OnAniEvent routes them by name to sounds or to AniKeyEvent.
		/// </summary>
		protected Spine.AnimationState.TrackEntryEventDelegate aniEvent;
		#endregion [Ani]

		/// <summary>
		/// 유닛이 적을 바라보도록
		/// </summary>
		protected bool LastLookAt = false;

		/// <summary>
		/// 크리대미지처리 난수 발생기
		/// </summary>
		protected Manager.IntRandom critRandom = null;

		/// <summary>
		/// 적용된 이펙트
		/// </summary>
		protected List<GameObject> effects = new List<GameObject>();

		#region [Skill]
		/// <summary>
		/// Desc ID of the previously chosen skill. NextSkill removes the buffs tied to that ID
		/// through RemoveSkillApply before recording the new one, so those buffs last only while
		/// their skill is current.
		/// </summary>
		protected int lastSkillIdx = 0;
		/// <summary>
		/// 스킬 이터레이터
		/// </summary>
		protected System.Collections.IEnumerator iSkill = null;
		/// <summary>
		/// 스킬
		/// </summary>
		protected Data.Unit.CActive pSkill = null;
		/// <summary>
		/// 적용 스킬 이벤트
		/// </summary>
		protected WaitTimer.TimeOutDelegate applySkillEvt;
		/// <summary>
		/// 적용 딜레이
		/// </summary>
		protected WaitTimer.TimeOutDelegate applyDelayEvt;
		/// <summary>
		/// 적용 사망 이벤트
		/// </summary>
		protected WaitTimer.TimeOutDelegate applyDeadEvt;
		/// <summary>
		/// 대미지 스킬 이벤트
		/// </summary>
		protected WaitTimer.TimeOutDelegate applyDamagedEvt;

		/// <summary>
		/// Realtime at which the current skill clip ends, set in BeginSkill as now plus the clip
		/// length.
		/// </summary>
		protected float nextUseSkill = 0f;

		/// <summary>
		/// 스테이터스 재설정
		/// </summary>
		protected bool bResetStats = false;
		/// <summary>
		/// 스킬로 죽었는가
		/// </summary>
		protected bool deadBySkill = false;
#endregion [Skill]

		#region [KnockBack]
		/// <summary>
		/// Countdown for KnockBackMotion, which loops while it is above zero; StopKnockBackState
		/// zeroes it to end the motion early.
		/// </summary>
		private float knockBackTime = 0f;
		#endregion [KnockBack]

		#region [RageMode]
		/// <summary>
		/// 분노모드 인가
		/// </summary>
		protected bool bRageMode = false;
		/// <summary>
		/// 분노모드 진행시간
		/// </summary>
		protected float rageTime = 0f;
		/// <summary>
		/// 분노모드시에 발생하는 이펙트
		/// </summary>
		protected GameObject rageEffect = null;
		#endregion [RageMode]

		#region [LevelUp]
		/// <summary>
		/// Non-null while a level-up effect is showing. A second OnLevelUp then extends this timer
		/// to two seconds instead of spawning another effect, and the timer callback clears it.
		/// </summary>
		WaitTimer lvlUpTimeOut = null;
		/// <summary>
		/// Level-up effect that the timer above releases.
		/// </summary>
		GameObject lvlUpEffect = null;
		#endregion [LevelUp]

		#region [UI]
		/// <summary>
		/// 대사
		/// </summary>
		protected System.Collections.IEnumerator pDialogue = null;
		/// <summary>
		/// Seconds left for the speech bubble, counted down by BeginDialogue with deltaTime times
		/// TimeScale.
		/// </summary>
		protected float dialogueTime = 0f;
		/// <summary>
		/// Current speech bubble. It is released when replaced by ShowDialogue, by ResetDialogue,
		/// or when BeginDialogue's countdown ends.
		/// </summary>
		protected GameObject dialogue = null;
		#endregion [UI]

		#region [State]
		/// <summary>
		/// Dance routine from BeginDance, created and advanced by GetNext while the stage is in
		/// DANCE.
		/// </summary>
		protected IEnumerator pDance = null;
		/// <summary>
		/// Jump routine from BeginJump. It is advanced only while the stage is in JUMP, so one left
		/// unfinished resumes at the next JUMP stage.
		/// </summary>
		protected IEnumerator pJump = null;
		#endregion [State]
		
		#region [Applied Buff, Debuff]
		/// <summary>
		/// 버프
		/// </summary>
		protected BuffList buffs = new BuffList();
		/// <summary>
		/// 디버프
		/// </summary>
		protected BuffList debuffs = new BuffList();
		#endregion [Applied Buff, Debuff]

		#region [Dispel]
		/// <summary>
		/// 디스펠로 제거될 버프
		/// </summary>
		protected List<Buff> deletedList = new List<Buff>();
		/// <summary>
		/// 디스펠 확률 난수 발생기
		/// </summary>
		protected Manager.IntRandom dispelRandom = new Manager.IntRandom(1, 10000, 1);
		#endregion [Dispel]

		#region [Apply Buff Event Handler]
		/// <summary>
		/// 게임 스텟 재설정
		/// </summary>
		protected Core.Utils.WaitTimer.TimeOutDelegate applyStatsEvt;
		#endregion [Apply Buff Event Handler]

		#region [Stats]
		/// <summary>
		/// 현재 스텟
		/// </summary>		
		protected Net.Stats stats = new Net.Stats();
		#endregion [Stats]
		/// <summary>
		/// Cleared by ApplyGameStats.
		/// </summary>
		protected WaitTimer waitEvt = null;

		#region [생성]
		/// <summary>
		/// Builds the animation and timer delegates once, so the same instances can be subscribed,
		/// scheduled and removed across many Init/Free cycles of a pooled unit.
		/// </summary>
		public GameUnit()
			: base()
		{
			// Filled per skeleton in InitAnimation; created here so it can be cleared and refilled
			// on reuse.
			aniPlayTime = new Dictionary<string, float>();

			InitAniEvent();
			eGENERIC = Enum.UNIT_GENERIC.GAME_UNIT;
			applySkillEvt = new WaitTimer.TimeOutDelegate(ApplySkillEvent);
			applyDelayEvt = new WaitTimer.TimeOutDelegate(ApplyDelayEvent);
			applyDeadEvt = new WaitTimer.TimeOutDelegate(ApplyDeadEvent);
			applyDamagedEvt = new WaitTimer.TimeOutDelegate(ApplyDamagedEvent);

			isSummon = false;
		}
		#endregion [생성]

		/// <summary>
		/// 크리티컬 판정값
		/// </summary>
		public abstract int CritValue();

		/// <summary>
		/// GC 정리
		/// </summary>
		public override void CleanUp()
		{
			// RemoveBuff releases each buff's effect first, then RemoveEffect releases every
			// tracked effect and empties the list.
			RemoveBuff();
			RemoveEffect();
		}
		#region [SetWeapon]
		/// <summary>
		/// No weapon image by default; subclasses override this.
		/// </summary>
		public virtual Sprite GetWeaponSprite()
		{
			return null;
		}
		#endregion [SetWeapon]

		/// <summary>
		/// Sum of mutationTime and stunTime, recomputed in CheckAppliedCC. Above zero means the
		/// unit is out of control for this frame.
		/// </summary>
		protected float oocTime = 0f;
		/// <summary>
		/// mutationTime, bindTime and stunTime mirror the Remain of the matching buff each frame in
		/// CheckAppliedBuff. They are zeroed on death, dispel, RemoveBuff and Init.
		/// </summary>
		protected float mutationTime = 0f;
		/// <summary>
		/// While bindTime is above zero, MoveToTarget uses a step of zero and FindTarget does not
		/// count failed searches.
		/// </summary>
		protected float bindTime = 0f;
		protected float stunTime = 0f;
		/// <summary>
		/// Effect shown during a stun started by ApplyStun; SetStun ends or destroys it when the
		/// stun runs out.
		/// </summary>
		protected GameObject stunEffect = null;
		/// <summary>
		/// Ani table key of the mutation model, copied from the mutation buff's ApplyValue. The
		/// initial -100 is also used as a key; when the table has no such row, CheckAppliedCC falls
		/// back to a fixed prefab.
		/// </summary>
		int mutationIdx = -100;

		#region [GameUnit Ignore Cam Forcesing]
		/// <summary>
		/// Becomes true only in OnAniEnd, after a type 4 skill cast moves the unit next to its
		/// target; Init resets it.
		/// </summary>
		public bool IgnoreCamFocus
		{
			get { return ignoreCamFocus; }
		}
		#endregion [GameUnit Iginore Cam Forcesing]

		#region [GameUnit Cam Forcesing]
		/// <summary>
		/// Camera focus flag; in this class it is only reset, by Init.
		/// </summary>
		public bool IsCamFocus
		{
			set;
			get;
		}
		#endregion [GameUnit Cam Forcesing]		

		#region [GameUnit IsSummon]
		public bool IsSummon { get { return isSummon; } }
		#endregion [GameUnit IsSummon]

		#region [초기화 / 정리]
		#region [initialize]
		/// <summary>
		/// 초기화
		/// </summary>
		public virtual void Init(Data.Unit unit, Game.GameMode manager)
		{
			float tick = Time.realtimeSinceStartup;
			this.manager = manager;
			this.unit = unit;
			// Resetting aniNow to NONE makes the SetAni(IDLE) below take effect even if the pooled
			// unit last showed IDLE.
			aniNow = Enum.UNIT_ANI.NONE;
			costumeIdx = 0;

			target = null;
			ignoreCamFocus = false;
			IsCamFocus = false;
			// Zero is the MaxHP getter's recompute marker. The getter therefore asks manager.MaxHP
			// with the current buffs, and the next line starts the unit at full HP.
			maxHp = (BigInt.BigInteger)0;
			nowHp = MaxHP;
			// Must run before InitAnimation, which reads the SkeletonAnimation of the goUnit set
			// here. Both must run before SetAni, which needs aniMgr.
			InitGameObject();
			InitAnimation();
			// Random generator obtained per unit index from the global random manager.
			critRandom = Global.Manager.Random.GetCritical(unit.Idx);

			SetState(Enum.UNIT_STATE.IDLE);
			SetAni(Enum.UNIT_ANI.IDLE, 0);
			
			// Clearing pSkill and iSkill makes the first FindTarget call NextSkill, which starts a
			// fresh rotation from the beginning of SkillSeq2.
			pSkill = null;
			iSkill = null;
			isClearStage = false;
			// Cleared so a reused unit does not start out terminated.
			isTerminated = false;
			deadBySkill = false;
			pFlashRoutine = null;
			stunTime = 0f;
			mutationTime = 0f;
			bindTime = 0f;
			// Copies the game mode's time scale; SetAni and OnTimeScale then keep the Spine time
			// scale in step with it.
			SetTimeScale(manager.TimeScale);

			if (null != hpBar) hpBar.Init(this);
		}
		#endregion [initialize]

		#region [Free]
		/// <summary>
		/// 유닛 정리
		/// </summary>
		public override void Free()
		{
			try
			{
				// A costume swapped the skeleton skin, so the base skin from unit.Desc.Skin is
				// restored before the view goes back to the pool. The next Init then starts from
				// the base skin.
				if (costumeIdx != 0)
				{
					aniMgr.skeleton.SetSkin(unit.Desc.Skin);
					costumeIdx = 0;
				}
				RemoveBuff();
				RemoveEffect();

				// Clears the failed-search count that leads to running away, so a reused unit
				// starts fresh.
				targetFailCnt = 0;

				// Stops pending skill, delay, damaged, dead and level-up callbacks, so none of
				// them fire on a freed unit.
				timers.CancelAllTimer(false);
				// Zeroes the flash alpha in the property block.
				mpBlock.SetFloat(Shader.PropertyToID("_FillAlpha"), 0f);
				ResetDialogue();

				// Unsubscribes the Spine handlers before the view is pooled. InitAnimation adds
				// them again on the next Init, so the two calls must stay paired.
				FreeAnimation();
				FreeGameObject();
			}
			catch (Exception ex)
			{
				// A failure is logged and the rest of the clean-up inside the try is skipped.
				AppLogger.OnException(ex);
			}
		}
		#endregion [Free]

		#region [END]
		public virtual void OnGameEnd()
		{
			try
			{                
				// Gives each tracked effect's EFXAttachment a chance to destroy itself. Null and
				// inactive entries are skipped, and the inner try keeps one failing effect from
				// stopping the rest.
				for (int j = 0; j < effects.Count; ++j)
				{
					try
					{
						var eff = effects[j];
						if (null == eff || !eff.gameObject.activeSelf) continue;
						var efxCtrl = eff.GetComponent<EFXAttachment>();
						if (null == efxCtrl) continue;
						efxCtrl.OnDestroyObject();
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}
				// Buffs are removed inside the outer try, while RemoveEffect below still runs if
				// that throws.
				RemoveBuff();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			RemoveEffect();
		}
		#endregion [END]
		#endregion [초기화 / 정리]

		#region [CompareTo IComparable<GameUnit>]
		/// <summary>
		/// 리스트 정렬
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(GameUnit obj)
		{
			// Orders by world x only. A unit at x 2 compared with one at x 5 returns -1, and equal
			// x returns 0. obj must not be null.
			float A = Position.x;
			float B = obj.Position.x;
			if (A > B)
			{
				return 1;
			}
			else if (A < B)
			{
				return -1;
			}
			return 0;
		}
		#endregion [CompareTo IComparable<GameUnit>]

		#region [data]
		/// <summary>
		/// 정보
		/// </summary>
		public Data.Unit Data
		{
			get
			{
				return unit;
			}
		}
		#endregion [data]

		#region [hpBar]
		public HpBar HpBar
		{
			get
			{
				return hpBar;
			}
		}
        #endregion [hpBar]

        /// <summary>
        /// Tint that SetPvPFlash puts on enemy units in PVP mode, both at setup and after each hit
        /// flash.
        /// </summary>
        protected Color pvpColor = new Color(255, 0, 255);

        #region [상태]
        /// <summary>
        /// 현재 상태
        /// </summary>
        public Enum.UNIT_STATE State
		{
			get
			{
				// A unit without its unit GameObject reports DEAD, so every State check treats a
				// freed or unloaded unit as dead.
				if (null == goUnit) return Enum.UNIT_STATE.DEAD;
				return _state;
			}
		}
        #endregion [상태]

        #region [SetState]
        /// <summary>
        /// Setter for _state; every state change in this class goes through it.
        /// </summary>
        public void SetState(Enum.UNIT_STATE value)
        {
            // While waiting out the attack delay, a late ATTACK_END request is dropped. Otherwise
            // the ATTACK_END branch of GetNext would run again, scheduling a second delay timer
            // and advancing the skill rotation twice.
            if (_state == Enum.UNIT_STATE.ATTACK_DELAY && value == Enum.UNIT_STATE.ATTACK_END) return;
            _state = value;
        }
        #endregion [SetState]

        #region [IEnumerator 상태를 통제]
        /// <summary>
        /// Update coroutine for the unit, stepped once per frame. Each frame it first runs side
        /// routines (rage end, flash, dialogue), then mode-wide situations that pre-empt normal
        /// play (defense standby, stage clear or end, dance, jump), then buffs and crowd control.
        /// Only after all that does it run the state switch.
        /// </summary>
        protected override System.Collections.IEnumerator GetNext()
        {
            // Starts from IDLE, so the first frame that reaches the state switch searches for a
            // target.
            SetState(Enum.UNIT_STATE.IDLE);
            while (true)
            {
                // Yields before any work, so each pass of the loop is exactly one frame and the
                // first real update happens on the next step.
                yield return null;
                
                try
                {
                    // Runs before the skip checks below, so rage can expire even while the unit is
                    // on standby, dancing or jumping.
                    CheckEndRageMode();
                    // Side routines are advanced here and dropped once MoveNext returns false.
                    if (null != pFlashRoutine && !pFlashRoutine.MoveNext()) pFlashRoutine = null;
                    if (null != pDialogue && !pDialogue.MoveNext()) pDialogue = null;

                    // 방어전에서 대기유닛은 스킵한다.
                    if (Global.Manager.Battle.Now.Mode == Enum.GAME_MODE.DEFENSE)
                    {
                        // 방어전에서 대기유닛은 스킵한다.
                        if (this.Data.IsStandBy) continue;

                        // 방어전에서 소환유닛이면 대기상태인 부모와 동일하게 스킵한다.
                        if (isSummon)
                        {
                            // A summon's data is cast to App.Data.NPC to reach its parent. In
                            // defense mode a summon whose parent is on standby idles along with
                            // it.
                            App.Data.NPC unitNPC = (App.Data.NPC)unit;
                            if (unitNPC != null && unitNPC.Parent != null && unitNPC.Parent.Data.IsStandBy) continue;
                        }
                    }

                    // Once the stage is cleared or the mode has ended, normal fighting stops. In
                    // scenario and planet modes enemies are marked terminated, and every unit runs
                    // MoveToTarget, which walks non-enemy units to the goal and ends the stage
                    // when one arrives.
                    if (isClearStage || manager.IsEnd)
                    {
                        if (manager.Mode == Enum.GAME_MODE.SCENARIO || manager.Mode == Enum.GAME_MODE.PLANET)
                        {
                            if (unit.Group == Enum.UNIT_GROUP.ENEMY) isTerminated = true;
                        }

                        MoveToTarget();
                        continue;
                    }
                    // During the DANCE stage the dance routine is created once and advanced every
                    // frame; while it keeps yielding, the rest of the frame is skipped. Dead units
                    // skip dancing. After the stage leaves DANCE, an unfinished routine is still
                    // advanced while normal logic resumes.
                    if (manager.State == Enum.STAGE_STATE.DANCE)
                    {
                        if (State != Enum.UNIT_STATE.DEAD)
                        {
                            if (null == pDance) pDance = BeginDance();
                            if (pDance.MoveNext()) continue;
                        }
                        pDance = null;
                    }
                    else
                    {
                        if (null != pDance && !pDance.MoveNext()) pDance = null;
                    }

                    // JUMP works like DANCE, but the routine is not advanced outside the JUMP
                    // stage. The base BeginJump never finishes, so with it a living unit does
                    // nothing else for the whole stage.
                    if (manager.State == Enum.STAGE_STATE.JUMP)
                    {
                        if (State != Enum.UNIT_STATE.DEAD)
                        {
                            if (null == pJump) pJump = BeginJump();
                            if (pJump.MoveNext()) continue;
                        }

                        pJump = null;
                    }

                    // Buffs are ticked before the crowd-control check, so this frame's stun,
                    // mutation and bind timers are current. While under control, the state switch
                    // is skipped.
                    CheckAppliedBuff();
                    if (CheckAppliedCC())
                        continue;

                    // Reached only when not under control. The normal skeleton is shown and the
                    // mutation model hidden and re-centred, undoing CheckAppliedCC's swap after a
                    // mutation ends.
                    goUnit.SetActive(true);
                    if (null != goMutationUnit)
                    {
                        goMutationUnit.transform.localPosition = Vector3.zero;
                        goMutationUnit.SetActive(false);
                    }
                    switch (_state)
                    {
                        // IDLE searches every frame; FindTarget moves the state on to MOVE or
                        // ATTACK_BEGIN when it finds something.
                        case Enum.UNIT_STATE.IDLE:
                            SetAni(Enum.UNIT_ANI.IDLE);
                            FindTarget();
                            break;
                        // MOVE plays the run clip and takes one movement step per frame.
                        case Enum.UNIT_STATE.MOVE:
                            SetAni(Enum.UNIT_ANI.RUN);
                            MoveToTarget();
                            break;
                        // ATTACK_BEGIN and ATTACK_ING hand over to the skill pipeline. Animation
                        // and timer callbacks move the state on from there; SkillING is only a
                        // per-frame hook.
                        case Enum.UNIT_STATE.ATTACK_BEGIN:
                            UseSkill();
                            break;
                        case Enum.UNIT_STATE.ATTACK_ING:
                            SkillING();
                            break;
                        case Enum.UNIT_STATE.ATTACK_END:
                            SetAni(Enum.UNIT_ANI.IDLE);
                            // The attack delay comes from the game mode with the unit's buffs. A
                            // value below 0.01 skips the wait and goes straight to IDLE with a
                            // warning. For example, 0.005 goes to IDLE, while 0.8 enters
                            // ATTACK_DELAY until ApplyDelayEvent fires.
                            float attDelay = manager.ATTDELAY(unit, 0, buffs);
                            if (attDelay < 0.01f)
                            {
                                SetState(Enum.UNIT_STATE.IDLE);
                                AppLogger.Warn("ATTDELAY >>>> Idx:{0}, duration:{1}", unit.Idx, attDelay);
                            }
                            else
                            {
                                SetState(Enum.UNIT_STATE.ATTACK_DELAY);
                                timers.AddTimer(attDelay, applyDelayEvt, null);
                            }
                            // After every attack end the subclass hook runs and the rotation
                            // advances, so the next attack uses the next skill in SkillSeq2.
                            OnAttackEndEvent();
                            NextSkill();
                            break;
                        case Enum.UNIT_STATE.ATTACK_DELAY:
                            // ATTACK_DELAY waits for ApplyDelayEvent; the timer, not this loop,
                            // moves it on.
                            break;
                        case Enum.UNIT_STATE.DEAD:
                            // On the first DEAD frame the death clip starts and ApplyDeadEvent is
                            // scheduled for its length. aniNow then equals DIE, so later frames
                            // only count deadTTL down. Whichever finishes first marks the unit
                            // terminated: with deadTTL 3 and TimeScale 1, that is about three
                            // seconds even for a longer clip.
                            if (aniNow != Enum.UNIT_ANI.DIE)
                            {
                                // A death by skill moves the HP bar under the skeleton root;
                                // FreeGameObject puts it back under the viewer.
                                if (deadBySkill) goHp.transform.SetParent(tpRoot.transform);
                                float duration = SetAni(Enum.UNIT_ANI.DIE);

                                timers.AddTimer(duration, applyDeadEvt, null);
                                OnDeadEvent(duration);
                            }
                            deadTTL -= deltaTime * TimeScale;
                            if (deadTTL < 0)
                            {
                                deadTTL = 0;
                                isTerminated = true;
                            }
                            break;
                        // RUN_AWAY is set up once: the RUNAWAY clip plays, the unit faces negative
                        // x, and the shared goal is set ten units to its left. MoveToTarget then
                        // walks it backward each frame until it passes the goal and
                        // manager.RunAway is called.
                        case Enum.UNIT_STATE.RUN_AWAY:
                            if(aniNow != Enum.UNIT_ANI.RUNAWAY) {
                                SetAni(Enum.UNIT_ANI.RUNAWAY);
                                LookAt(new Vector3(-100f, 0, 0));
                                manager.SetGoalX(Position.x - 10);  //목표설정
                            }

                            MoveToTarget();
                            break;
                        // Reached only after CheckAppliedCC returned false, so the stun or
                        // mutation has ended and the unit returns to IDLE to search again.
                        case Enum.UNIT_STATE.STUN:
                        case Enum.UNIT_STATE.OUTOFCONTROL:
                            SetState(Enum.UNIT_STATE.IDLE);
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    // Errors are passed on to whoever steps this enumerator.
                    throw ex;
                }
            }
        }
        #endregion	[IEnumerator 상태를 통제]

        #region [GameUnit Target]
        public GameUnit Target
        {
            get { return target; }
        }
        #endregion [GameUnit Target]

        #region [FindTarget]
        /// <summary>
        /// Chooses a target for the current skill and sets the next state. With bOnly true, only
        /// the final state decision is skipped. The stage-clear, run-away and rage branches still
        /// change state; MoveToTarget and ApplySkillEvent call it this way to re-aim.
        /// </summary>
        protected virtual void FindTarget(bool bOnly = false)
        {
            // pSkill에 대한 체크를 하지 않음..모든 유닛이 스킬을 가지고 있으므로....
            try
            {
                // Targeting rules come from the current skill; when none is chosen yet, the
                // rotation advances first.
                Data.Unit.CActive skill = pSkill;
                if (skill == null) skill = NextSkill();
                int x = 0;

                // NONE, SELF and PLAYER_ALL ask the game mode for a unit. PLAYER_SINGLE and
                // ENEMY_SINGLE pick the best-ranked ally or opponent through StatGrouping only
                // when the skill sets a target order or stat; otherwise target keeps its previous
                // value, as it does for other indicators.
                switch ((Enum.TARGET_INDICATOR)skill.Desc.TargetIndicator)
                {
                    case Enum.TARGET_INDICATOR.NONE:
                    case Enum.TARGET_INDICATOR.SELF:
                        target = manager.FindUnit(this);
                        break;
                    case Enum.TARGET_INDICATOR.PLAYER_ALL:
                        target = manager.FindUnit(this);
                        break;
                    case Enum.TARGET_INDICATOR.PLAYER_SINGLE:
                        if (skill.Desc.TargetOrder > 0 || skill.Desc.TargetRfStat > 0)
                        {
                            target = StatGrouping(skill.Desc, unit.Group);
                        }
                        break;
                    case Enum.TARGET_INDICATOR.ENEMY_SINGLE:
                        if (skill.Desc.TargetOrder > 0 || skill.Desc.TargetRfStat > 0)
                        {
                            target = StatGrouping(skill.Desc, AttackGroup);
                        }
                        break;
                    default:
                        break;
                }

                // moveTarget is cleared on every search and is only refilled by the rage branch
                // below.
                moveTarget = null;
                if (target == null)
                {
                    // x stays 0 unless target is null, in which case it becomes the opposing
                    // group's unit count. A count of zero outside a bonus stage clears the stage:
                    // the unit requests ATTACK_END, and player units face +x and start running.
                    if ((x = manager.GetUnitCount(AttackGroup)) == 0)
					{
						//보너스 스테이지에서는 이거 넘김.
						if (manager.IsBonusStage == false)
						{
							target = null;
							isClearStage = true;
							SetState(Enum.UNIT_STATE.ATTACK_END);
							if (this.Data.Group == Enum.UNIT_GROUP.PLAYER)
							{
								LookAt(new Vector3(100f, 0, 0));
								SetAni(Enum.UNIT_ANI.RUN);
							}
							return;
						}
					}
                }


                // A player unit that has failed more than eight searches in a row, with opponents
                // still present, checks whether any non-standby party member has a learned active
                // skill whose AirGround is not 1. If none has, the unit switches to RUN_AWAY
                // outside defense mode, and the search stops either way.
                if (target == null && x > 0 && unit.Group == Enum.UNIT_GROUP.PLAYER && targetFailCnt > 8)
                {
                    Game.UnitList lstTarget = manager.GetUnitList(Enum.UNIT_GROUP.PLAYER);
                    bool bFinded = false;
                    for (int j = 0; j < lstTarget.Count; ++j)
                    {
                        GameUnit unit = lstTarget[j];
                        if (unit.Data.IsStandBy) continue;

                        // The enumerator is disposed by hand after the inner loop.
                        var enumerator = unit.Data.Active.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            var kv = enumerator.Current;
                            if (kv.Value.Level <= 0) continue;
                            if (kv.Value.Desc.AirGround == 1) continue;

                            bFinded = true;
                            break;
                        }
                        enumerator.Dispose();
                        if (bFinded) break;
                    }
                    
                    if (!bFinded)
                    {
                        if (manager.Mode != Enum.GAME_MODE.DEFENSE)
                            SetState(Enum.UNIT_STATE.RUN_AWAY);
                        return;
                    }
                }
                // In rage mode outside defense, with no skill target, the first opposing unit with
                // HP left whose AirGround matches the skill's becomes the chase target, and the
                // state goes to MOVE. A skill AirGround of 3 matches any unit.
                if (target == null && bRageMode && manager.Mode != Enum.GAME_MODE.DEFENSE)
                {
                    Game.UnitList lstMoveTarget = manager.GetUnitList(AttackGroup);
                    if (lstMoveTarget != null)
                    {
                        for (int j = 0; j < lstMoveTarget.Count; ++j)
                        {
                            if (lstMoveTarget[j].NowHP < 1) continue;

                            GameUnit ut = lstMoveTarget[j];
                            if (skill.Desc.AirGround != 3 && skill.Desc.AirGround != (int)ut.Data.Desc.AirGround) continue;

                            moveTarget = ut;
                            SetState(Enum.UNIT_STATE.MOVE);
                            return;
                        }
                    }
                }

                // Refresh-only calls stop here, after target and moveTarget are updated.
                if (bOnly) return;
                // No target: stay IDLE and advance the rotation so the next search can try another
                // skill's targeting. The failure is counted unless raging or bound.
                if (target == null)
                {
                    SetState(Enum.UNIT_STATE.IDLE);
                    NextSkill();
                    if (false == bRageMode && bindTime <= 0) targetFailCnt++;
                    return;
                }

                // A target was found, so the failure count resets. The unit attacks at once when
                // in range and otherwise walks toward the target.
                targetFailCnt = 0;
                if (CheckUseSkill())
                {
                    SetState(Enum.UNIT_STATE.ATTACK_BEGIN);
                    return;
                }
                SetState(Enum.UNIT_STATE.MOVE);
            }
            catch (System.Exception ex)
            {
                // Any exception drops the current skill, so the next search starts by calling
                // NextSkill.
                pSkill = null;
            }
        }
        #endregion [FindTarget]

        #region [AttackGroup]
        /// <summary>
        /// Opposing group: PLAYER fights ENEMY and ENEMY fights PLAYER; any other group, HELPER
        /// included, maps to NONE.
        /// </summary>
        public Enum.UNIT_GROUP AttackGroup
        {
            get
            {
                if (unit.Group == Enum.UNIT_GROUP.PLAYER) return Enum.UNIT_GROUP.ENEMY;
                else if (unit.Group == Enum.UNIT_GROUP.ENEMY) return Enum.UNIT_GROUP.PLAYER;

                return Enum.UNIT_GROUP.NONE;
            }
        }
        #endregion [AttackGroup]

        #region [Move]
        /// <summary>
        /// 스킬 목표 지점까지 이동
        /// </summary>
        protected void MoveToTarget()
        {
            try
            {
                // Walks toward the target, toward the goal or away from the fight; dead units
                // never move.
                if (State == Enum.UNIT_STATE.DEAD) return;
                // step is this frame's distance: the game mode's MOVSPD times its DeltaTime times
                // the unit's TimeScale, or 0 while bound. For example, MOVSPD 2, DeltaTime 0.02
                // and TimeScale 1 give 0.04.
                float step = 0f;
                if (bindTime > 0f) step = 0f;
                else step = manager.MOVSPD(unit, 0) * manager.DeltaTime * TimeScale;

                // After a clear or end, non-enemy units face the goal while left of it and run to
                // it; in defense mode they idle instead. The first to reach GoalX with no speech
                // bubble showing ends the stage as won. Enemies fall through to normal movement.
                if (isClearStage || manager.IsEnd)
                {
                    if (this.Data.Group != Enum.UNIT_GROUP.ENEMY)
                    {
                        if (Position.x < manager.GoalX) LookAt(manager.Goal);
                        if (manager.Mode == Enum.GAME_MODE.DEFENSE)
                        {
                            // Defense Game End Idle Motion
                            SetAni(Enum.UNIT_ANI.IDLE);                            
                        }
                        else
                        {
                            SetAni(Enum.UNIT_ANI.RUN);
                            Move(step);
                        }
                        if (Position.x >= manager.GoalX && null == pDialogue) manager.StageEnd(true);
                        return;
                    }
                }

                // Running away moves toward negative x. Once the unit passes the goal set when
                // RUN_AWAY began, the game mode is told it ran away.
                if (State == Enum.UNIT_STATE.RUN_AWAY)
                {
                    Move(step * -1);
                    if (Position.x < manager.GoalX) manager.RunAway();
                    return;
                }

                // Follows the skill target when there is one, else the rage chase target. With
                // neither, or a dead one, the unit returns to IDLE.
                GameUnit ut = target != null ? target : moveTarget;
                if (ut == null || ut.State == Enum.UNIT_STATE.DEAD)
                {
                    SetState(Enum.UNIT_STATE.IDLE);
                    return;
                }

                // Re-aims at most once per whole second of realtime. For example, lastFindTime 3.7
                // and now 4.1 floor to 3 and 4, so a refresh runs; at 4.6 it would not.
                if (Mathf.FloorToInt(lastFindTime) != Mathf.FloorToInt(Time.realtimeSinceStartup))
                {
                    FindTarget(true);
                    lastFindTime = Time.realtimeSinceStartup;
                }

                // In rage mode range is measured to the chased unit. When that unit is within
                // reach it becomes the skill target, so the attack that follows has one.
                if (CheckUseSkill(RageMode ? ut : null))
                {
                    if (RageMode && target == null) target = moveTarget;
                    SetState(Enum.UNIT_STATE.ATTACK_BEGIN);
                    return;
                }

                LookAt(ut.Position);
                // Moves right when the target is to the right of the unit, and left otherwise.
                float dir = Position.x < ut.Position.x ? 1 : -1;
                Move(step * dir);
            }
            catch (System.Exception ex)
            {
                // On any error the unit drops both targets and returns to IDLE to search again.
                SetState(Enum.UNIT_STATE.IDLE);
                target = null;
                moveTarget = null;
                AppLogger.OnException(ex, false);
            }
        }

        /// <summary>
        /// Translates the viewer along x. In defense mode, player units only advance while the
        /// viewer is left of x 12.85, so they stop there; all other units move freely.
        /// </summary>
        private void Move(float step)
        {
            if (this.Data.Group == Enum.UNIT_GROUP.PLAYER && manager.Mode == Enum.GAME_MODE.DEFENSE)
            {
                if (this.goViewer.transform.position.x < 12.85f)
                {
                    goViewer.transform.Translate(step, 0, 0);
                }
            }
            else
            {
                goViewer.transform.Translate(step, 0, 0);
            }
        }
        #endregion [Move]

        #region [StatGrouping]
        /// <summary>
        /// Returns the non-standby unit of unitGrp that ranks first by the skill's TargetRfStat:
        /// lowest for ASCENDING, highest for DESCENDING, with ties keeping the earlier unit. For
        /// example, HP values 500, 200 and 800 with ASCENDING give the 200 unit. A single candidate
        /// is returned without comparison; an empty list gives null.
        /// </summary>
        protected GameUnit StatGrouping(TBL.Data.CActive active, Enum.UNIT_GROUP unitGrp)
        {
            Game.UnitList uList = manager.GetUnitList(unitGrp);
            // Standby units are filtered out up front.
            List<GameUnit> result = uList.FindAll(x => { return !x.Data.IsStandBy; });
            GameUnit target = null;
            if (result != null && result.Count > 0)
            {
                target = result[0];
                for (int x = 1; x < result.Count; ++x)
                {
                    GameUnit ut = result[x];
                    if (ut.Data.IsStandBy) continue;
                    // For BUFF skills, units that already carry the buff group of the current
                    // pSkill's first buff parameter are passed over, so a single-target buff goes
                    // to a unit without it.
                    if (((Enum.SKILL_TYPE)active.Type).Equals(Enum.SKILL_TYPE.BUFF))
                    {
                        TBL.Data.CBuff cDesc = Table.Manager.Inst.GenData.Buff[(int)pSkill.Desc.BuffPar(0)][0];
                        if (ut.Buffs.FindBuffGroup(cDesc.BuffGroup) >= 0) continue;
                    }

                    // An order other than ASCENDING or DESCENDING never replaces the first
                    // candidate.
                    Enum.TARGET_ORDER order = (Enum.TARGET_ORDER)active.TargetOrder;
                    switch ((Enum.STATS)active.TargetRfStat)
                    {
                        case Enum.STATS.HP:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (ut.NowHP < target.NowHP) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (ut.NowHP > target.NowHP) target = ut;
                            }
                            break;
                        case Enum.STATS.ATK:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.ATK(ut.unit, 0, 0) < manager.ATK(target.unit, 0, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.ATK(ut.unit, 0, 0) > manager.ATK(target.unit, 0, 0)) target = ut;
                            }
                            break;
                        case Enum.STATS.DEF:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.DEF(ut.unit, 0, 0) < manager.DEF(target.unit, 0, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.DEF(ut.unit, 0, 0) > manager.DEF(target.unit, 0, 0)) target = ut;
                            }
                            break;
                        case Enum.STATS.CRIT:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.CRIT(ut.unit, 0) < manager.CRIT(target.unit, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.CRIT(ut.unit, 0) > manager.CRIT(target.unit, 0)) target = ut;
                            }
                            break;
                        case Enum.STATS.CPOW:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.CPOW(ut.unit, 0, null) < manager.CPOW(target.unit, 0, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.CPOW(ut.unit, 0, null) > manager.CPOW(target.unit, 0, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.HIT:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.HIT(ut.unit, null) < manager.HIT(target.unit, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.HIT(ut.unit, null) > manager.HIT(target.unit, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.DOD:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.DOD(ut.unit, null) < manager.DOD(target.unit, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.DOD(ut.unit, null) > manager.DOD(target.unit, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.ATTDELAY:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.ATTDELAY(ut.unit, 0, null) < manager.ATTDELAY(target.unit, 0, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.ATTDELAY(ut.unit, 0, null) > manager.ATTDELAY(target.unit, 0, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.MOVSPD:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.MOVSPD(ut.unit, 0) < manager.MOVSPD(target.unit, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.MOVSPD(ut.unit, 0) > manager.MOVSPD(target.unit, 0)) target = ut;
                            }
                            break;
                        default:
                            // An unsupported stat sets the result to null.
                            target = null;
                            break;
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// Same ranking as the skill overload, but driven by the buff row's ApplyOrder and RfStat
        /// and without the buff-group skip. It picks the single receiver of PARTY_SINGLE and TARGET
        /// buffs.
        /// </summary>
        protected GameUnit StatGrouping(TBL.Data.CBuff buff, Enum.UNIT_GROUP unitGrp)
        {
            Game.UnitList uList = manager.GetUnitList(unitGrp);
            List<GameUnit> result = uList.FindAll(x => { return !x.Data.IsStandBy; });
            GameUnit target = null;
            if (result != null && result.Count > 0)
            {
                target = result[0];
                for (int x = 1; x < result.Count; ++x)
                {
                    GameUnit ut = result[x];
                    if (ut.Data.IsStandBy) continue;

                    Enum.TARGET_ORDER order = (Enum.TARGET_ORDER)buff.ApplyOrder;
                    switch ((Enum.STATS)buff.RfStat)
                    {
                        case Enum.STATS.HP:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (ut.NowHP < target.NowHP) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (ut.NowHP > target.NowHP) target = ut;
                            }
                            break;
                        case Enum.STATS.ATK:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.ATK(ut.unit, 0, 0) < manager.ATK(target.unit, 0, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.ATK(ut.unit, 0, 0) > manager.ATK(target.unit, 0, 0)) target = ut;
                            }
                            break;
                        case Enum.STATS.DEF:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.DEF(ut.unit, 0, 0) < manager.DEF(target.unit, 0, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.DEF(ut.unit, 0, 0) > manager.DEF(target.unit, 0, 0)) target = ut;
                            }
                            break;
                        case Enum.STATS.CRIT:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.CRIT(ut.unit, 0) < manager.CRIT(target.unit, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.CRIT(ut.unit, 0) > manager.CRIT(target.unit, 0)) target = ut;
                            }
                            break;
                        case Enum.STATS.CPOW:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.CPOW(ut.unit, 0, null) < manager.CPOW(target.unit, 0, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.CPOW(ut.unit, 0, null) > manager.CPOW(target.unit, 0, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.HIT:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.HIT(ut.unit, null) < manager.HIT(target.unit, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.HIT(ut.unit, null) > manager.HIT(target.unit, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.DOD:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.DOD(ut.unit, null) < manager.DOD(target.unit, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.DOD(ut.unit, null) > manager.DOD(target.unit, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.ATTDELAY:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.ATTDELAY(ut.unit, 0, null) < manager.ATTDELAY(target.unit, 0, null)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.ATTDELAY(ut.unit, 0, null) > manager.ATTDELAY(target.unit, 0, null)) target = ut;
                            }
                            break;
                        case Enum.STATS.MOVSPD:
                            if (order.Equals(Enum.TARGET_ORDER.ASCENDING))
                            {
                                if (manager.MOVSPD(ut.unit, 0) < manager.MOVSPD(target.unit, 0)) target = ut;
                            }
                            else if (order.Equals(Enum.TARGET_ORDER.DESCENDING))
                            {
                                if (manager.MOVSPD(ut.unit, 0) > manager.MOVSPD(target.unit, 0)) target = ut;
                            }
                            break;
                        default:
                            target = null;
                            break;
                    }
                }
            }

            return target;
        }
        #endregion [StatGrouping]

        #region [Position]
        /// <summary>
        /// World position of the viewer; each successful read also refreshes the cached copy.
        /// </summary>
        public Vector3 Position
		{
			get
			{
				try
				{
					if (null == goViewer) return _position;
					_position = goViewer.transform.position;
					return goViewer.transform.position;
				}
				catch (Exception ex)
				{
					AppLogger.OnException(ex);
				}
				return _position;
			}
		}
		#endregion [Position]

		#region [Viewer]
		public GameObject Viewer
		{
			get { return goViewer; }
		}
		#endregion [Viewer]

		#region [InstanceGO]
		/// <summary>
		/// Gets or builds the unit's view. A pooled viewer named after the desc ID under GoPool is
		/// reused together with its unit, mutation and HP bar children; otherwise an empty viewer
		/// is created and the unit prefab loaded into it. Facing options, the HP bar and the flash
		/// property block are then set up.
		/// </summary>
		protected void InitGameObject()
		{
			string strID = Convert.ToString(unit.Desc.ID);
			// Pooled viewers are looked up by name, which is the desc ID as text.
			var trViewer = Global.Manager.Scene.GoPool.transform.Find(strID);
			if (null != trViewer)
			{
				goViewer = trViewer.gameObject;

				trViewer = goViewer.transform.Find(Global.Utils.GetPrefabName(unit.Ani.Prefab));
				if (null != trViewer)
				{
					goUnit = trViewer.gameObject;
				}

				// mutationIdx still holds the value from the unit's last mutation buff, or -100,
				// so a mutation model is only picked up here when the table knows that key.
				if (Table.Manager.Inst.Reader.Ani.ContainsKey(mutationIdx))
				{
					string strMutationPrefab = Table.Manager.Inst.Reader.Ani[mutationIdx].Prefab;
					trViewer = goViewer.transform.Find(Global.Utils.GetPrefabName(strMutationPrefab));
					if (null != trViewer)
					{
						goMutationUnit = trViewer.gameObject;
					}
				}

				trViewer = goViewer.transform.Find(Global.Utils.GetPrefabName("HpBar"));
				if (null != trViewer)
				{
					goHp = trViewer.gameObject;
				}

				goViewer.SetActive(true);
				// Unity only moves root objects between scenes, so the viewer is first detached
				// from the pool and then moved into the active scene.
				goViewer.transform.SetParent(null);
				UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(goViewer, UnityEngine.SceneManagement.SceneManager.GetActiveScene());
			}
			else
			{
				// No pooled viewer: an empty one named by ID is created and every child reference
				// is cleared, so the code below loads what is needed.
				goViewer = new GameObject(strID);
				goUnit = null;
				goMutationUnit = null;
				goHp = null;
			}

			// No pooled unit model: the prefab is loaded, parented to the viewer and given the
			// table scale on x and y.
			if (null == goUnit)
			{
				goUnit = Global.Manager.Resource.LoadResource(unit.Ani.Prefab, true);
				goUnit.transform.SetParent(goViewer.transform);
				goUnit.transform.localScale = new Vector3(unit.Ani.Scale, unit.Ani.Scale, 1f);
			}
			// LookAt needs an ObjectOption on the model, so one is added when the prefab lacks it.
			lookAtOpt = goUnit.GetComponent<ObjectOption>();
			if (null == lookAtOpt) lookAtOpt = goUnit.AddComponent<ObjectOption>();
			

			if (null == goHp)
			{
				var pos = Vector3.zero;
				// A new HP bar is only set up when the skeleton has the
				// SkeletonUtility-Root/root/eff_head bone path; without it, no HP bar object is
				// found or created.
				if (goUnit.transform.Find("SkeletonUtility-Root")
					&& goUnit.transform.Find("SkeletonUtility-Root").Find("root")
					&& goUnit.transform.Find("SkeletonUtility-Root").Find("root").Find("eff_head"))
				{
					tpRoot = goUnit.transform.Find("SkeletonUtility-Root").Find("root");
					tpHead = tpRoot.Find("eff_head");

					// An HP bar already under the root bone is reused. Otherwise one is loaded and
					// placed 0.5 below the head bone's local position, taken through the viewer's
					// transform.
					if (null != tpRoot.Find("HpBar")) goHp = tpRoot.Find("HpBar").gameObject;
					else
					{
						goHp = Global.Manager.Resource.LoadResource("UI/Character/HpBar", true);
						goHp.name = "HpBar";

						pos = tpHead.localPosition;
						pos -= new Vector3(0, 0.5f, 0);
						goHp.transform.SetParent(goViewer.transform);
						goHp.transform.position = goHp.transform.parent.TransformPoint(pos);
					}
				}
			}
			else
			{
				goHp.SetActive(true);

				// A pooled HP bar relies on the bone path existing; tpRoot and tpHead are fetched
				// again for the effect and death code.
				tpRoot = goUnit.transform.Find("SkeletonUtility-Root").Find("root");
				tpHead = tpRoot.Find("eff_head");
			}

			if (null != goHp)
			{
				hpBar = goHp.GetComponent<HpBar>();
				hpBar.Init(this);
                // The bar is enlarged to 1.5 by 2.5 in PVP and set to unit scale otherwise, which
                // resets an earlier PVP scale on a pooled object.
                if (manager.Mode == Enum.GAME_MODE.PVP)
                {
                    goHp.transform.localScale = new Vector3(1.5f, 2.5f, 1);
                }
                else
                {
                    goHp.transform.localScale = new Vector3(1, 1, 1);
                }
            }

            // for node Damage flash
            meshRenderer = goUnit.GetComponent<MeshRenderer>();
			// A fresh property block with zero fill alpha removes any leftover flash; PVP enemies
			// get their tint at once.
			mpBlock = new MaterialPropertyBlock();
			meshRenderer.SetPropertyBlock(mpBlock);

			mpBlock.SetFloat(Shader.PropertyToID("_FillAlpha"), 0f);

            if (manager.Mode == Enum.GAME_MODE.PVP && unit.Group == Enum.UNIT_GROUP.ENEMY)
            {
                SetPvPFlash();
            }
		}

		/// <summary>
		/// 게임오브젝트 반환
		/// </summary>
		public void FreeGameObject()
		{
			// Returns the view to the pool. The HP bar goes back under the viewer in case a skill
			// death moved it, the viewer is hidden and re-parented under GoPool, and floating
			// damage texts are cleared. If any of this fails, the viewer is destroyed instead.
			try
			{
				if (null != goHp)
				{
					goHp.transform.SetParent(goViewer.transform);
				}
				goViewer.SetActive(false);
				goViewer.transform.SetParent(Global.Manager.Scene.GoPool.transform);
				txtList.ClearAll();
			}
			catch (System.Exception ex)
			{
				GameObject.Destroy(goViewer);
			}
		}

		/// <summary>
		/// 게임obj 삭제
		/// </summary>
		public void DestoryGameObject()
		{
			try
			{
				// Destroys the whole view; errors are ignored.
				GameObject.Destroy(goViewer);
			}
			catch (System.Exception ex)
			{
			}
		}
		#endregion [InstanceGO]

		/// <summary>
		/// 플레쉬되는 처리
		/// </summary>
		/// <param name="alpha">0 <=  x <= 1</param>
		/// <param name="color"></param>
		/// <returns></returns>
		private IEnumerator FlashRoutine(float alpha, Color color)
        {
            // One hit flash: the fill alpha and colour are applied and held, then either the PVP
            // enemy tint or no fill is restored. GetNext advances it once per frame.
            int fillAlpha = Shader.PropertyToID("_FillAlpha");
            int fillColor = Shader.PropertyToID("_FillColor");
            mpBlock.SetFloat(fillAlpha, alpha);
            mpBlock.SetColor(fillColor, color);
            meshRenderer.SetPropertyBlock(mpBlock);

            yield return null;

            // The hold counts down by deltaTime times TimeScale, so the 0.08 lasts half as long at
            // TimeScale 2.
            float duration = 0.08f;
			while (duration >= 0f)
			{
				duration -= deltaTime * TimeScale;
				yield return null;
			}

            if (manager.Mode == Enum.GAME_MODE.PVP && unit.Group == Enum.UNIT_GROUP.ENEMY)
            {
                SetPvPFlash();
            }
            else
            {
                mpBlock.SetFloat(fillAlpha, 0f);
                meshRenderer.SetPropertyBlock(mpBlock);
            }

			yield return null;
		}

        /// <summary>
        /// PvP 모드에서 Enemy 의 Flash 효과를 적용한다
        /// </summary>
        protected void SetPvPFlash()
        {
            // Fixed faint fill in pvpColor; FlashRoutine reapplies it after each hit flash on PVP
            // enemies.
            int fillAlpha = Shader.PropertyToID("_FillAlpha");
            int fillColor = Shader.PropertyToID("_FillColor");
            mpBlock.SetFloat(fillAlpha, 0.0017f);
            mpBlock.SetColor(fillColor, pvpColor);
            meshRenderer.SetPropertyBlock(mpBlock);
        }

        #region [Cost]
        /// <summary>
        /// 코스튬 idx
        /// </summary>
        public int CostumeIdx
		{
			get { return costumeIdx; }
		}

        #region [ApplyCost]
        /// <summary>
        /// 코스튬 적용
        /// </summary>
		public virtual void ApplyCostume()
		{
			try
			{
				// Switches the skin to unit.Costume: 0 means the base skin from unit.Desc.Skin,
				// and any other value the Costume table row's SkinName. Nothing happens when it is
				// already applied; a missing row throws, is logged, and costumeIdx keeps its old
				// value.
				int idx = unit.Costume;
				if (costumeIdx == idx) return;
				if (idx == 0)
				{
					aniMgr.skeleton.SetSkin(unit.Desc.Skin);
				}
				else
				{
					TBL.Data.CCostume desc = Table.Manager.Inst.Reader.Costume[idx];
					aniMgr.skeleton.SetSkin(desc.SkinName);
				}
				costumeIdx = idx;
			}
			catch (Exception ex)
			{
				AppLogger.OnException(ex);
			}
		}
		#endregion [ApplyCost]

        #region [ResetCost]
        /// <summary>
        /// 코스튬 초기화
        /// <seealso cref="unit.Costume"/>
        /// <seealso cref="unit.Desc.Skin"/>
        /// </summary>
        public virtual void ResetCostume()
		{
			try
			{
				// Only positive indexes count as a costume; the base skin is restored and the
				// index reset.
				if (costumeIdx > 0)
				{
					costumeIdx = 0;
					aniMgr.skeleton.SetSkin(unit.Desc.Skin);
				}
			}
			catch (Exception ex)
			{
				AppLogger.OnException(ex);
			}
		}
        #endregion [ResetCost]
        #endregion [Cost]

        #region [Ani]
        #region [InitAniEvent]
        /// <summary>
        /// <seealso cref="GetNext"/> 에서 처리
        /// </summary>
        protected void InitAniEvent()
		{
			aniComplete = new Spine.AnimationState.TrackEntryDelegate(OnAniComplete);
			aniEnd = new Spine.AnimationState.TrackEntryDelegate(OnAniEnd);
			aniEvent = new Spine.AnimationState.TrackEntryEventDelegate(OnAniEvent);
		}
        #endregion [InitAniEvent]

        #region [InitAnimation]
        /// <summary>
        /// <seealso cref="Init"/>
        /// </summary>
        protected void InitAnimation()
		{
			// Throws when the unit model has no SkeletonAnimation, so Init fails for a prefab
			// without one.
			aniMgr = goUnit.GetComponent<SkeletonAnimation>();
			if(aniMgr == null)
				throw new Exception(string.Format("idx:{0}. empty_skeleton_animation", unit.Desc.ID));

			// Caches every clip's length by name. SetAni returns these lengths, and callers
			// schedule timers with them.
			aniPlayTime.Clear();
			foreach (Spine.Animation ani in aniMgr.skeleton.Data.Animations.ToArray())
			{
				aniPlayTime[ani.Name] = ani.Duration;
			}

			// Added on every Init and removed in FreeAnimation; an Init without a matching Free
			// would add the handlers twice.
			aniMgr.state.Event += aniEvent;
			aniMgr.state.Complete += aniEnd;
			aniMgr.state.End += aniComplete;

			ignoreKeyEvent = false;
		}
        #endregion [InitAnimation]

        #region [FreeAnimation]
        /// <summary>
        /// <seealso cref="Free"/>
        /// </summary>
        protected void FreeAnimation()
		{
			aniMgr.state.Event -= aniEvent;
			aniMgr.state.Complete -= aniEnd;
			aniMgr.state.End -= aniComplete;
		}
        #endregion [FreeAnimation]

        #region [SetAni]
        /// <summary>
        /// 애니메이션 설정
        /// </summary>
        /// <param name="ani"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        public virtual float SetAni(Enum.UNIT_ANI ani, int idx = 0)
		{
			// Switches the Spine clip for a unit animation and returns the clip's length from
			// aniPlayTime, which callers use as a timer length. It returns 0 when the request is
			// already current or anything fails, including a clip name missing from aniPlayTime.
			// idx is the skill's SeqNo, read from the tables as idx - 1.
			try
			{
				if (aniNow.Equals(ani)) return 0;
				// Keeps Spine speed in step with the unit's TimeScale on every real switch.
				if (aniMgr.timeScale != TimeScale) aniMgr.timeScale = TimeScale;  // 타임 스케일값이 다르면 변경함.
				switch (ani)
				{
					case Enum.UNIT_ANI.IDLE:
						aniMgr.loop = true;
						aniMgr.AnimationName = unit.Ani.Idle;
						break;
					case Enum.UNIT_ANI.RUN:
						aniMgr.loop = true;
						aniMgr.AnimationName = unit.Ani.Run;
						break;
					case Enum.UNIT_ANI.DAMAGED:
						aniMgr.loop = false;
						aniMgr.AnimationName = unit.Ani.Damaged;
						break;
					case Enum.UNIT_ANI.DIE:
						aniMgr.loop = false;
						// A death by skill uses the second death clip; two NPC prefabs also play
						// their own death sound.
						aniMgr.AnimationName = deadBySkill ? unit.Ani.Die2 : unit.Ani.Die;
                        // 16ML_B_A 죽을때 사운드
                        if (this.unit.GENERIC == Enum.UNIT_GENERIC.NPC_UNIT)
                        {
                            if (this.unit.Ani.Prefab == "NPC/04_ML_B_A")
                            {
                                NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10016));
                            }
                        }
                        // 17RA_B_A 죽을때 사운드
                        if (this.unit.GENERIC == Enum.UNIT_GENERIC.NPC_UNIT)
                        {
                            if (this.unit.Ani.Prefab == "NPC/05_RA_B_A")
                            {
                                NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10018));
                            }
                        }
                        break;
					case Enum.UNIT_ANI.RUNAWAY:
						aniMgr.loop = true;
						// NPC and helper units play their Die clip while running away; other units
						// play Run.
						if (GENERIC == Enum.UNIT_GENERIC.NPC_UNIT || GENERIC == Enum.UNIT_GENERIC.HELP_UNIT)
						{
							aniMgr.AnimationName = unit.Ani.Die;
						}
						else
						{
							aniMgr.AnimationName = unit.Ani.Run;
						}
						break;
					case Enum.UNIT_ANI.SKILL:
						aniMgr.loop = false;

						// Rows with IsSkill other than 1 use Yattack, when the unit has one, if
						// the vertical gap to the target is more than 1; for example, y 0 against
						// a target at y 1.5 picks Yattack. Skills, units without Yattack, and any
						// failure such as a missing target use the normal skill clip.
						if (pSkill.Desc.IsSkill == 1 || unit.Ani.Yattack == string.Empty)
						{
							aniMgr.AnimationName = unit.Ani.Skills(idx - 1);
						}
						else
						{
							try
							{
								//Spine Object Position인 Y값만
								var differenceBetweenY = Mathf.Abs(Position.y - target.Position.y);
								if (differenceBetweenY > 1.0f)
								{
									aniMgr.AnimationName = unit.Ani.Yattack;
								}
								else
								{
									aniMgr.AnimationName = unit.Ani.Skills(idx - 1);
								}
							}
							catch (Exception e)
							{
								aniMgr.AnimationName = unit.Ani.Skills(idx - 1);
							}
						}
						break;
					case Enum.UNIT_ANI.SKILL_CAST:
						aniMgr.loop = false;
						aniMgr.AnimationName = unit.Ani.Casts(idx - 1);
						break;
					case Enum.UNIT_ANI.SKILL_LOOP:
						aniMgr.loop = true;
						aniMgr.AnimationName = unit.Ani.Loops(idx - 1);
						
						// A looping skill clip also sets how many loops run before the hit clip;
						// the Spine callbacks count it down.
						pSkill.LoopCnt = unit.Ani.LoopCount(idx - 1);
						break;
					case Enum.UNIT_ANI.DANCE:
						aniMgr.loop = true;
						// Players and helpers dance with their Dance clip, and in raid mode so do
						// enemies that have a non-empty one. Other units keep the clip that was
						// playing, while aniNow still becomes DANCE.
						if (unit.Group == Enum.UNIT_GROUP.PLAYER || unit.Group == Enum.UNIT_GROUP.HELPER)
						{
							aniMgr.AnimationName = unit.Ani.Dance;
						}
						if(manager.Mode == Enum.GAME_MODE.RAID && unit.Group == Enum.UNIT_GROUP.ENEMY)
						{
							if(unit.Ani.Dance != null)
							{
								if(unit.Ani.Dance.Length > 0)
								{
									aniMgr.AnimationName = unit.Ani.Dance;
								}
							}
						}
						break;
					case Enum.UNIT_ANI.KNOCK_BACK:
						aniMgr.loop = true;
						aniMgr.AnimationName = unit.Ani.Back;
						break;
					case Enum.UNIT_ANI.SHEEP_NIGHT_JUMP:
						aniMgr.loop = true;
                        // 07_SN_B_C 는 ani.Run 대신 skill03_run 출력해야 합니다
                        if (this.Data.Idx == 1007)        // 07_SN_B_C
                        {
                            // This unit index uses the fixed clip name skill03_run here instead of
                            // its Run clip.
                            aniMgr.AnimationName = "skill03_run";
                        }
                        else
                        {
						    aniMgr.AnimationName = unit.Ani.Run;
                        }
						break;
					case Enum.UNIT_ANI.STUN:
						aniMgr.loop = true;
						aniMgr.AnimationName = unit.Ani.Stun;
						break;
					// SKILL_SUCCESS and SKILL_FAIL change no clip; aniNow still changes and the
					// length of the current clip is returned.
					case Enum.UNIT_ANI.SKILL_SUCCESS:
						break;
					case Enum.UNIT_ANI.SKILL_FAIL:
						break;
				}
				// aniNow and aniName are only updated after the switch succeeds.
				aniNow = ani;
				aniName = aniMgr.AnimationName;
				return aniPlayTime[aniMgr.AnimationName];
			}
			catch (Exception ex)
			{
				return 0f;
			}
		}
        #endregion [SetAni]

        #region [Anigomaions Evnet Callbacks]
        /// <summary>
        /// Handler for the Spine End event. During a looping skill clip it counts one loop per
        /// event and starts the hit clip with BeginSkill once the count reaches zero; LoopCnt 3
        /// starts it on the third event.
        /// </summary>
        protected void OnAniComplete(Spine.TrackEntry track)
		{
			if (ignoreKeyEvent) return;

			// Events from other clips or other animation states are ignored.
			if (aniNow != Enum.UNIT_ANI.SKILL_LOOP || track.ToString() != aniName) return;

			Data.Unit.CActive skill = pSkill;
			if ((skill.LoopCnt = skill.LoopCnt - 1) <= 0)
			{
				BeginSkill();
			}
		}
		/// <summary>
		/// Handler for the Spine Complete event. It always calls the subclass hook first, then
		/// counts looping skill clips down like OnAniComplete. When the cast clip completes, it
		/// moves on to the skill's loop clip or straight to BeginSkill.
		/// </summary>
		protected void OnAniEnd(Spine.TrackEntry track)
		{
			onAniEndEvent(track);
			if (ignoreKeyEvent) return;

			if (aniNow == Enum.UNIT_ANI.SKILL_LOOP && track.ToString() == aniName)
			{
				Data.Unit.CActive skill = pSkill;
				if ((skill.LoopCnt = skill.LoopCnt - 1) <= 0)
				{
					BeginSkill();
					return;
				}
			}

			if (aniNow != Enum.UNIT_ANI.SKILL_CAST || track.ToString() != aniName) return;

			try
			{
				// A type 4 skill ends its cast by placing the unit one unit beside the target, on
				// the side given by the target's reverse flag, and facing it. A target at x 5 with
				// reverse set puts the unit at x 4. Camera focus is then ignored.
				if (pSkill.Desc.Type == 4 && target != null)
				{
					float m = 1f;
					if (target.LookAtOpt.GetReverse())
					{
						m *= -1;
					}
					goViewer.transform.position = new Vector3(target.Position.x + m, Position.y, Position.z);
					LookAt(target.Position);
					ignoreCamFocus = true;
				}
			}
			catch (System.Exception ex)
			{
				AppLogger.OnException(ex, false);
			}

			// The loop clip is used only when the animation table has one for this SeqNo and it is
			// not empty.
			if (unit.Ani.LoopsLength >= pSkill.Desc.SeqNo)
			{
				if (unit.Ani.Loops(pSkill.Desc.SeqNo - 1).Length > 0)
				{
					SetAni(Enum.UNIT_ANI.SKILL_LOOP, pSkill.Desc.SeqNo);
				}
				else
				{
					BeginSkill();
				}
			}
			else
			{
				BeginSkill();
			}
		}

		/// <summary>
		/// Routes key events of the current clip by name: names containing run play the unit's run
		/// sound, names containing sound go to AniPlaySound, and all others go to AniKeyEvent. The
		/// run test comes first, so a name containing both plays the run sound.
		/// </summary>
		protected void OnAniEvent(TrackEntry track, Spine.Event e)
		{
			if (ignoreKeyEvent) return;
			if (track.ToString() != aniMgr.AnimationName) return;

			if (e.Data.Name.IndexOf("run") >= 0)
			{
				if (unit.Desc.RunSound.Length > 0)
					NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(unit.Desc.RunSound), 1f);
				return;
			}
			else if (e.Data.Name.IndexOf("sound") >= 0)
			{
				AniPlaySound(e.Data.Name);
				return;
			}
			AniKeyEvent(e.Data.Name);
		}
		#endregion [Anigomaions Evnet Callbacks]

		#region [AniPlaySound]
		/// <summary>
		/// <seealso cref="OnAniEvent"/>
		/// </summary>
		/// <param name="name"></param>
		protected void AniPlaySound(string name)
		{
			// Looks up the Sound table by skill ID and event name joined with a dot, so skill 3001
			// and event sound1 give 3001.sound1, and plays the clip at half volume. Without a
			// current skill nothing plays.
			if (pSkill == null) return;
			string key = string.Format("{0}.{1}", pSkill.Desc.ID, name);
			if (Table.Manager.Inst.GenData.Sound.ContainsKey(key))
			{
				var cData = Table.Manager.Inst.GenData.Sound[key];
				NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(cData.Idx), 0.5f);
			}
		}
		#endregion [AniPlaySound]
		/// <summary>
		/// Hook called on every Complete event, before the ignoreKeyEvent check.
		/// </summary>
		protected virtual void onAniEndEvent(TrackEntry track) { }
		/// <summary>
		/// Key event of the current clip. A dead unit only spawns a death effect, keyed by unit
		/// index and event name, under its skeleton root. A living unit first replaces a lost
		/// target, then plays the skill's effect for this event and applies one hit through
		/// ApplySkillEvent.
		/// </summary>
		protected virtual void AniKeyEvent(string name)
		{
			if (State == Enum.UNIT_STATE.DEAD)
			{
				string key = string.Format("{0}.{1}", unit.Idx, name);
				if (Table.Manager.Inst.GenData.Effect.ContainsKey(key))
				{
					var cData = Table.Manager.Inst.GenData.Effect[key];
					var eff = Global.Manager.Resource.LoadResource(cData.Prefab, true);
					eff.transform.SetParent(tpRoot);
					eff.transform.position = eff.transform.parent.TransformPoint(0, 0, 0);
				}
				return;
			}

			if (pSkill == null) return;

			// With the target gone, a move-attack skill is abandoned and the unit goes to IDLE.
			// Other skills take the game mode's chosen unit if it is within Distance2, or
			// regardless of distance when this unit is on standby, and widen their range to
			// Distance2 until NextSkill resets it.
			if (target == null || target.State == Enum.UNIT_STATE.DEAD)
			{
				if (pSkill.Desc.Type == (int)Enum.SKILL_TYPE.MOVE_ATTACK)
				{
					NextSkill();
					SetAni(Enum.UNIT_ANI.IDLE);
					SetState(Enum.UNIT_STATE.IDLE);
					return;
				}
				else
				{
					GameUnit ut = manager.FindUnit(this);
					if (unit.IsStandBy || (null != ut && Mathf.Abs(ut.Position.x - Position.x) <= pSkill.Desc.Distance2))
					{
						pSkill.Distance = pSkill.Desc.Distance2;
						target = ut;
					}
				}
			}

            try
            {
                string effectKey = string.Format("{0}.{1}", pSkill.Desc.ID, name);
                if (Table.Manager.Inst.GenData.Effect.ContainsKey(effectKey))
                {
                    var cData = Table.Manager.Inst.GenData.Effect[effectKey];
                    // Effects with IsChild other than 2 are placed by this unit at the target's
                    // position. IsChild 2 effects are attached by the target to itself, and only
                    // while it is alive.
                    if (cData.IsChild != 2 && target != null)
                    {
                        ApplyEffect(cData, target.Position, null);
                    }
                    else
                    {
                        if (target != null && target.State != Enum.UNIT_STATE.DEAD)
                            target.ApplyEffect(cData, target.Position, null);
                    }

                }
            }
            catch (Exception e) { }

			// Each key event that reaches here applies one hit directly, in addition to the hit
			// timer set by BeginSkill; errors are ignored so the clip keeps playing.
			try
			{
				ApplySkillEvent(pSkill.Idx, WaitTimer.eState.WORK);
			}
			catch (Exception e)
			{

			}
		}

		#region [AniDamageEffect / AniHitSound _By ApplySkillEvent]
		/// <summary>
		/// Hit feedback on this unit: the apply's damaged effect, placed using the sender's
		/// position, and its damaged sound. An effect index missing from the table returns null
		/// before the sound plays.
		/// </summary>
		public GameObject AniDamageEffect(ApplySkill apply, GameUnit sender)
		{
			GameObject eff = null;
			if (apply.DamagedEffect > 0)
			{
				if (!Table.Manager.Inst.Reader.Effects.ContainsKey(apply.DamagedEffect)) return eff;
				var desc = Table.Manager.Inst.Reader.Effects[apply.DamagedEffect];
				eff = ApplyEffect(desc, sender.Position, null);
			}
			if (!apply.DamagedSound.Equals(string.Empty))
			{
				NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(apply.DamagedSound));
			}
			return eff;
		}
        #endregion [AniDamageEffect / AniHitSound _By ApplySkillEvent]

        #region [ApplyEffect]
        /// <summary>
        /// Effect by table index at pos; an unknown index or an error gives null.
        /// </summary>
        public GameObject ApplyEffect(int idx, Vector3 pos)
        {
            try
            {
                if (!Table.Manager.Inst.Reader.Effects.ContainsKey(idx)) return null;
                var desc = Table.Manager.Inst.Reader.Effects[idx];
                return ApplyEffect(desc, pos, null);
            }
            catch (Exception ex)
            {
                AppLogger.OnException(ex);
                return null;
            }
        }

		/// <summary>
		/// Spawns a table effect, orients it to the unit's facing and places it according to
		/// IsChild. It returns null on error, or when an attached copy already exists.
		/// </summary>
		public GameObject ApplyEffect(TBL.Data.CEffects desc, Vector3 pos, EFXAttachment.OnEFXEnd onEndEvt = null)
        {
            try
            {
                // m is the facing sign: -1 after looking toward +x, else 1. Effects whose Skill
                // column is 0 and that get a non-zero pos flip it; LastLookAt true with Skill 0
                // and pos (3,0,0) gives m = 1.
                int m = LastLookAt ? -1 : 1;
                if (desc.Skill == 0 && pos != Vector3.zero) m *= -1;             // "Skill" Colume 값이 0 인 Dataset이항상 Target으로 날아감.
                                                                                //0 : 사용하지 않음으로 적용, 1 : 사용 으로 적용 함.

                //이펙트를 부모로 설정하지 않음..
                Transform parent = null;
                // IsChild 1 uses the unit model as parent and any higher value uses the skeleton
                // root; that parent drives the duplicate check below.
                if (desc.IsChild > 0)
                {
                    parent = desc.IsChild == 1 ? goUnit.transform : tpRoot;
                }
                var path = desc.Prefab.Split('/');

                // If the parent already has a child named like the prefab's last path segment, no
                // second copy is made and null is returned.
                if (parent != null && parent.Find(path[path.Length - 1]) != null)
                {
                    return null;
                }

                GameObject effectObj = Global.Manager.Resource.LoadResource(desc.Prefab, true);
                // Effects are hidden when the effect option is off, unless an end callback is
                // given, which keeps them active.
                if (GameOption.ShowEffect || onEndEvt != null) effectObj.SetActive(true);
                else effectObj.SetActive(false);

                effectObj.transform.position = Vector3.zero;
                effectObj.transform.localScale = Vector3.one;
                var efxCtrl = effectObj.GetComponent<EFXAttachment>();
                // Only effects with an EFXAttachment are tracked in effects, so only those are
                // released by RemoveEffect and OnGameEnd.
                if (null != efxCtrl)
                {
                    if (null != onEndEvt) efxCtrl.OnEndEvent = onEndEvt;
                    effects.Add(effectObj);
                }
                var opt = effectObj.GetComponent<ObjectOption>();
                if (null != opt)
                {
                    // RotationY models turn 180 degrees by facing, reversed when the row's
                    // RotationY is 1. After turning, m flips, so the x scale and offsets below use
                    // the mirrored sign.
                    if (opt.RotationY)
                    {
                        switch (desc.RotationY)
                        {
                            case 1:
                                effectObj.transform.rotation = Quaternion.Euler(new Vector3(0, m > 0 ? 180f : 0, 0));
                                break;
                            default:
                                effectObj.transform.rotation = Quaternion.Euler(new Vector3(0, m < 0 ? 180f : 0, 0));
                                break;
                        }
                        m *= -1;
                    }
                    if (opt.ScaleX) effectObj.transform.localScale = new Vector3(m < 0 ? -1f : 1f, 1f, 1f);
                }

                switch (desc.IsChild)
                {
                    // IsChild 1 becomes a child of the unit model at its origin, plus the offset
                    // mirrored by -m. During a mutation the model is hidden, so the viewer is used
                    // as parent instead.
                    case 1:
                        //변이 중에는 뷰어에 붙임
                        parent = mutationTime > 0f ? goViewer.transform : parent;
                        effectObj.transform.SetParent(parent);
                        effectObj.transform.position = effectObj.transform.parent.TransformPoint(Vector3.zero);
                        effectObj.transform.position += new Vector3(desc.PosX * m * -1, desc.PosY, desc.PosZ);
                        break;
                    // IsChild 3 is placed at pos with the row's z.
                    case 3:
                        //x의 위치는 타겟의 x위치와 같음..?
                        effectObj.transform.position = new Vector3(pos.x, pos.y, desc.PosZ);
                        break;
                    // IsChild 4 uses the row's x and y, except that a 0 in either takes that
                    // coordinate from pos.
                    case 4:
                        {
                            float axisX = desc.PosX == 0 ? pos.x : desc.PosX;
                            float axisY = desc.PosY == 0 ? pos.y : desc.PosY;
                            effectObj.transform.position = new Vector3(axisX, axisY, desc.PosZ);
                        }
                        break;
                    // Any other IsChild, 2 included, is left unparented at the model's position
                    // plus the offset times m. PosX 0.5 with m -1 lands 0.5 to the left.
                    default:
                        effectObj.transform.SetParent(null);
                        effectObj.transform.position = goUnit.transform.position;
                        effectObj.transform.position += new Vector3(desc.PosX * m, desc.PosY, desc.PosZ);
                        break;
                }
                return effectObj;
            }
            catch (System.Exception ex)
            {
                AppLogger.OnException(ex);
                return null;
            }
        }
        #endregion [ApplyEffect]

        #region [SetAni]
        /// <summary>
		/// 등장 애니메이션
		/// </summary>
		public virtual void Spawn()
		{
		}

        #region [Spawn]
        /// <summary>
        /// Places the viewer at the spawn point.
        /// </summary>
        public virtual void Spawn(Vector3 pos)
		{
			goViewer.transform.position = pos;
		}
		#endregion [Spawn]

		/// <summary>
		/// 보는 방향으로 바라보도록
		/// </summary>
		public void LookAt(Vector3 target)
		{
			try
			{
				// bLeft is true when the target has greater x. RotationY models turn 180 degrees,
				// and ScaleX models get a negative x scale times the table scale. The facing is
				// stored in ObjectOption and LastLookAt for effect placement. Errors, such as a
				// call before InitGameObject, are ignored.
				bool bLeft = goViewer.transform.position.x < target.x;
				if (lookAtOpt.RotationY)
					goUnit.transform.rotation = Quaternion.Euler(new Vector3(0, bLeft ? 180f : 0, 0));
				if (lookAtOpt.ScaleX)
				{
					float m = bLeft ? -1f : 1f;
					goUnit.transform.localScale = new Vector3(m * unit.Ani.Scale, unit.Ani.Scale, 1f);
				}
				lookAtOpt.SetReverse(bLeft);
				LastLookAt = bLeft;
			}
			catch (System.Exception ex)
			{
			}
		}
		#endregion [SetAni]
		#endregion [Ani]

		#region [Skill]
		/// <summary>
		/// 현재 스킬
		/// </summary>
		public Data.Unit.CActive NowSkill
        {
            get { return pSkill; }
        }
        #region [GetNextSkill]
        /// <summary>
        /// Endless skill rotation over a snapshot of SkillSeq2. Each pass yields, in order, the
        /// active skills whose grade requirement the unit meets and whose level is at least 1. A
        /// pass that yields nothing ends the iterator, and an entry whose idx is missing from
        /// unit.Active throws.
        /// </summary>
        protected IEnumerator GetNextSkill()
        {
            var ary = unit.Desc.SkillSeq2.ToArray();
            while (true)
            {
                bool bFind = false;
                for (int j = 0; j < ary.Length; ++j)
                {
                    var data = ary[j];
                    if (unit.Grade < data.grade) continue;
                    var skill = unit.Active[data.idx];
                    if (skill.Level < 1) continue;

                    bFind = true;
                    yield return skill;
                }
                if (!bFind) break;
            }
        }
        #endregion [GetNextSkill]

        #region [GetSkillLevel]
        /// <summary>
        /// 0 when the unit does not own the skill.
        /// </summary>
        public int GetSkillLevel(int idx)
        {
            if (unit.Active.ContainsKey(idx))
            {
                return unit.Active[idx].Level;
            }
            return 0;
        }
        #endregion [GetSkillLevel]

        #region [NextSkill]
        /// <summary>
        /// 다음 스킬 보기
        /// </summary>
        public virtual Data.Unit.CActive NextSkill()
        {
            // Picks pSkill. A defense-mode player unit whose in-battle skill was just triggered
            // uses its MineSkill and drops its target. A raging non-summon uses its RageSkill
            // without advancing the rotation. All other units take the next rotation entry.
            if (null == iSkill) iSkill = GetNextSkill();

            bool bMySkill = false;
            if (Global.Manager.Battle.Now.Mode == Enum.GAME_MODE.DEFENSE
                && this.unit.Group == Enum.UNIT_GROUP.PLAYER)
            {
                var battle = Global.Manager.Battle.DefenseBattle;
                if (battle != null)
                {
                    bMySkill = battle.IsUseInBattleSkillNow(this.unit.Idx);
                    // The pending entry is removed whether or not it matched, so one trigger
                    // affects only one call.
                    battle.RemoveUseEnterSkillCharIdx(this.unit.Idx);
                }
            }

            if (bMySkill)
            {
                target = null;
                pSkill = this.unit.Active[this.unit.Desc.MineSkill];
            }
            else if (this.bRageMode && !isSummon)
            {
                this.pSkill = this.unit.Active[this.unit.Desc.RageSkill];
            }
            else
            {
                iSkill.MoveNext();
                pSkill = (Data.Unit.CActive)iSkill.Current;
            }

            // Range is reset to the row's Distance, undoing any Distance2 widening from
            // AniKeyEvent.
            pSkill.Distance = pSkill.Desc.Distance;

            // Buffs tied to the previous skill's ID are removed before the new ID is recorded.
            buffs.RemoveSkillApply(lastSkillIdx);
            lastSkillIdx = pSkill.Desc.ID;
            return pSkill;
        }
        #endregion [NextSkill]

        #region [CheckUseSkillPossible]
        /// <summary>
        /// 스킬 사용 가능 체크
        /// </summary>
        protected bool CheckUseSkill(GameUnit _target = null)
        {
            // True when _target, by default the current target, is within reach: the x gap must be
            // below the skill distance plus both units' Width. Distance 1.5 with widths 0.5 and
            // 0.4 allows gaps under 2.4. Dead units never attack, RangeType 1 needs a living
            // target, standby units count as in range, and errors count as out of range.
            if (State == Enum.UNIT_STATE.DEAD) return false;
            if (_target == null) _target = target;

            if (pSkill.Desc.RangeType == 1)  // 적 단일 지정..
            {
                // 스킬에서는 sender의 target을 getter로 참조해시...
                if (_target == null || _target.State == Enum.UNIT_STATE.DEAD)
                {
                    return false;
                }
            }
            try
            {
                if (_target == null) return false;
                if (unit.IsStandBy) return true;

                var dist = Mathf.Abs(_target.Position.x - Position.x);

                return dist < (pSkill.Distance + unit.Desc.Width + _target.Data.Desc.Width);
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion [CheckUseSkill]

        #region [UseSkill]
        /// <summary>
        /// 스킬 사용
        /// </summary>
        protected virtual void UseSkill()
        {
            // Starts the current skill if it can still reach. Otherwise the attack ends and the
            // target is dropped, so the next search starts clean.
            if (!CheckUseSkill())
            {
                SetState(Enum.UNIT_STATE.ATTACK_END);
                target = null;
                return;
            }

            // 스페쥴 조정...
            LookAt(target.Position);
            // ParamIdx counts the key events ApplySkillEvent has consumed and restarts at 0 for
            // each use.
            SetState(Enum.UNIT_STATE.ATTACK_ING);
            pSkill.ParamIdx = 0;

            //캐스팅 때 발동하는 버프가 있다..           
            ApplySkillBuff(pSkill, 1);
            // When-1 dispels run with the When-1 buffs above, at cast start.
            ApplySkillDispel(pSkill, 1);

            // A non-empty cast clip for this SeqNo plays first, and OnAniEnd continues from it;
            // otherwise the hit clip starts at once.
            if (unit.Ani.CastsLength >= pSkill.Desc.SeqNo)
            {
                if (unit.Ani.Casts(pSkill.Desc.SeqNo - 1).Length > 0)
                {
                    SetAni(Enum.UNIT_ANI.SKILL_CAST, pSkill.Desc.SeqNo);
                }
                else
                {
                    BeginSkill();
                }
            }
            else
            {
                BeginSkill();
            }
        }
        #endregion [UseSkill]

        #region [SkillING]
        /// <summary>
        /// 스킬 모션 중단 예외처리용
        /// </summary>
        protected virtual void SkillING()
        {
        }
        #endregion [SkillING]

        #region [BeginSkill]
        /// <summary>
        /// Plays the hit clip and schedules ApplySkillEvent 0.2 before it ends, passing the skill
        /// Idx so a stale timer can be recognised; a 1.0 clip fires at 0.8. The timer is kept in
        /// Tag so ApplySkillEvent can cancel it.
        /// </summary>
        protected void BeginSkill()
        {
            float at = SetAni(Enum.UNIT_ANI.SKILL, pSkill.Desc.SeqNo);
            pSkill.Tag = timers.AddTimer(at - 0.2f, applySkillEvt, (object)pSkill.Idx);
            nextUseSkill = Time.realtimeSinceStartup + at;
        }
        #endregion [BeginSkill]

        #region [ApplySkillDamage]
        /// <summary>
        /// Deals the apply's damage around tg, which is the given unit or else the current target.
        /// </summary>
        public void ApplySkillDamage(ApplySkill apply, float atkRate, GameUnit pTarget = null, int iLevel = 0)
        {
            GameUnit tg = pTarget == null ? target : pTarget;
            if (tg == null) return;

            float minX = 0f, maxX = 0f;
            bool bLeft = Position.x < tg.Position.x;
            // Area window in world x, placed past the target away from the attacker. With the
            // attacker on the left, target x 10 and RangeValue (0, 3) give 10 to 13; from the
            // right they give 7 to 10.
            if (apply.RangeType != Enum.SKILL_RANGE.SINGLE)
            {
                //방향...

                if (bLeft)
                {
                    minX = apply.RangeValue[0] + tg.Position.x;
                    maxX = apply.RangeValue[1] + tg.Position.x;
                }
                else
                {
                    maxX = tg.Position.x - apply.RangeValue[0];
                    minX = tg.Position.x - apply.RangeValue[1];
                }
            }

            // Level 0 means the skill's own level. Each level above 1 adds Value_Level to the
            // rate, so rate 1.0 at level 3 with Value_Level 0.1 becomes 1.2.
            if (iLevel == 0) iLevel = apply.Parent.Level;
            atkRate *= 1f + ((iLevel - 1) * apply.Value_Level);

            switch (apply.RangeType)
            {
                // SINGLE hits only tg.
                case Enum.SKILL_RANGE.SINGLE:
                    tg.OnDamaged(this, apply, atkRate, true);
                    break;
                // RANGE_AT_ONCE hits tg in full and every other opponent with HP left inside the
                // window at Parameter[0] of the rate, without hit effects.
                case Enum.SKILL_RANGE.RANGE_AT_ONCE:
                    tg.OnDamaged(this, apply, atkRate, true);
                    Game.UnitList attackGroupUnits = manager.GetUnitList(AttackGroup);
                    for (int j = 0; j < attackGroupUnits.Count; ++j)
                    {
                        // The local unit hides the field of the same name inside this loop.
                        var unit = attackGroupUnits[j];
                        if (unit.NowHP <= 0 || unit.Data.UUID == tg.Data.UUID) continue;
                        if (minX <= unit.Position.x && unit.Position.x <= maxX)
                        {
                            unit.OnDamaged(this, apply, atkRate * apply.Parameter[0], false);
                        }
                    }
                    break;
                // RANGE_BY_DIST hits every opponent with HP left inside the window in full; tg is
                // included only if it lies inside.
                case Enum.SKILL_RANGE.RANGE_BY_DIST:
                    Game.UnitList uList = manager.GetUnitList(AttackGroup);
                    for (int j = 0; j < uList.Count; ++j)
                    {
                        var unit = uList[j];
                        if (unit.NowHP <= 0) continue;
                        if (minX <= unit.Position.x && unit.Position.x <= maxX)
                        {
                            unit.OnDamaged(this, apply, atkRate, true);
                        }
                    }
                    break;
            }
        }
        #endregion [ApplySkillDamage]

        #region [ApplySkillEvent]			
        /// <summary>
        /// Hit callback, called by the BeginSkill timer and by each key event; param is the skill
        /// Idx it was scheduled for.
        /// </summary>
        protected void ApplySkillEvent(object param, WaitTimer.eState st)
        {
            try
            {
                if (State == Enum.UNIT_STATE.DEAD || null == pSkill) return;
                // A cancelled timer ends the attack only when the unit is not in knockback and the
                // same skill is still current.
                if (st == WaitTimer.eState.CANCEL)
                {
                    if (State == Enum.UNIT_STATE.DAMAGED
                        || (int)param != pSkill.Idx)
                        return;
                    int curSkillIdx = (int)param;
                    if (curSkillIdx == pSkill.Idx) SetState(Enum.UNIT_STATE.ATTACK_END);
                    return;
                }

                // Each call consumes one key event; once all are used, the attack ends.
                if (pSkill.Desc.KeyEventLength <= pSkill.ParamIdx)
                {
                    SetState(Enum.UNIT_STATE.ATTACK_END);
                    return;
                }
                var eventIdx = (pSkill.ParamIdx++);
                var keyEventValue = pSkill.Desc.KeyEvent(eventIdx);					
                // Only positive key event values act; zero or negative ones are consumed without
                // effect.
                if (keyEventValue > 0)
                {
                    // Out of reach: the unit re-aims once with FindTarget(true). If it is still
                    // out of reach, or the re-aim changed the skill (compared by SeqNo), the hit
                    // timer is cancelled and the attack ends.
                    if (!CheckUseSkill())
                    {
                        var beforeSeqNo = pSkill.Desc.SeqNo;

                        WaitTimer tag = (WaitTimer)(pSkill.Tag);

                        // 타겟 포상 살피기
                        FindTarget(true);

                        if (!CheckUseSkill() || beforeSeqNo != pSkill.Desc.SeqNo)
                        {
                            // 타겟을 찾을수 없거나 스킬애니돌린 동안 스킬이 변경될경우 스킬 종료
                            if (null != tag) tag.CancelWaitTime();

                            SetState(Enum.UNIT_STATE.ATTACK_END);
                            return;
                        }
                    }

                    // The key event value is the damage rate for NEAR and MOVE_ATTACK, and the
                    // summon or projectile index for SUMMON and PROJECTILE.
                    switch ((Enum.SKILL_TYPE)pSkill.Desc.Type)
                    {
                        case Enum.SKILL_TYPE.NEAR:
                        case Enum.SKILL_TYPE.MOVE_ATTACK:
                            ApplySkillDamage(pSkill.ApplySkill, keyEventValue);
                            break;
                        case Enum.SKILL_TYPE.SUMMON:
                            manager.AddSummon(this, (int)keyEventValue);
                            break;
                        case Enum.SKILL_TYPE.PROJECTILE:
                            AddProjectile((int)keyEventValue);
                            break;
                        case Enum.SKILL_TYPE.BUFF: break;
                    }

                    // When-3 buffs and dispels run after each acting key event.
                    ApplySkillBuff(pSkill, 3);
                    ApplySkillDispel(pSkill, 3);
                }
                // A timer in END state calls this again, consuming the remaining key events in one
                // go until the attack ends. With three key events and one already used, the other
                // two are processed now.
                if (st == WaitTimer.eState.END) ApplySkillEvent(param, st);
            }
            catch (System.Exception ex)
            {
                AppLogger.OnException(ex);
            }
        }

		/// <summary>
		/// Projectile spawning is passed to the game mode; subclasses may change it.
		/// </summary>
		protected virtual void AddProjectile(int value)
		{
			manager.AddProjectile(this, value);
		}
		#endregion [ApplySkillEvent]

		#region [ApplyDelayEvent]
		/// <summary>
		/// 공격 딜레이 종료 처리
		/// </summary>
		/// <param name="param"></param>
		/// <param name="st"></param>
		protected void ApplyDelayEvent(object param, WaitTimer.eState st)
		{
			// The attack delay is over. Dead units stay put, and a cancel during knockback is
			// ignored. With the target gone the unit returns to IDLE; otherwise FindTarget
			// decides. While the state is still ATTACK_DELAY, SetState blocks FindTarget's
			// stage-clear ATTACK_END, so the last line returns the unit to IDLE.
			if (State == Enum.UNIT_STATE.DEAD) return;
			if (st == WaitTimer.eState.CANCEL && State == Enum.UNIT_STATE.DAMAGED) return;
			if (target == null || target.State == Enum.UNIT_STATE.DEAD)
			{
				SetState(Enum.UNIT_STATE.IDLE);
				return;
			}

			FindTarget();
			if (State == Enum.UNIT_STATE.ATTACK_DELAY) SetState(Enum.UNIT_STATE.IDLE);
		}

		#endregion [ApplyDelayEvent]
		#endregion [Skill]

		#region [HP]
		/// <summary>
		/// 최대 HP
		/// </summary>
		/// 
		protected BigInt.BigInteger maxHp = (BigInt.BigInteger)0;
		/// <summary>
		/// Cached maximum HP. Zero marks it as stale, so the next read asks the game mode with the
		/// current buffs; a real maximum of 0 is therefore recomputed on every read.
		/// </summary>
		public BigInt.BigInteger MaxHP
		{
			get
			{
				if (maxHp == (BigInt.BigInteger)0)
				{
					maxHp = manager.MaxHP(unit, buffs);
				}
				return maxHp;
			}
		}
		/// <summary>
		/// Current HP, changed by damage, buff max-HP changes, ApplyGameStats and ForceDie.
		/// </summary>
		protected BigInt.BigInteger nowHp = (BigInt.BigInteger)0;
		/// <summary>
		/// 현재 HP
		/// </summary>
		public BigInt.BigInteger NowHP
		{
			get { return nowHp; }
		}

		/// <summary>
		/// Floating damage texts of this unit, capped by maxFloatingValueCount.
		/// </summary>
		protected FloatingValueList txtList = new FloatingValueList();
		/// <summary>
		/// At most this many texts stay; adding a fifth releases the oldest.
		/// </summary>
		protected int maxFloatingValueCount = 4;

		#region [DisplayDamage]
		/// <summary>
		/// Shows a floating number above the unit when effects are on. Callers pass damage as a
		/// negative value, shown as its size; zero or positive values show Miss.
		/// </summary>
		public void DisplayDamage(ApplySkill apply, BigInt.BigInteger value, bool bCritical)
		{
			try
			{
                if (!GameOption.ShowEffect) return;
                GameObject ftmObj = Global.Manager.Resource.LoadResource("Effects/Common/eff_floating_value", true);

				ftmObj.transform.SetParent(goViewer.transform);
				ftmObj.transform.position = ftmObj.transform.parent.TransformPoint(0, 2f, -2f);
				ftmObj.transform.localScale = new Vector3(0.3f, 0.3f, 1f);


				Color color = Color.white;
				int fontSize = 40;
				// On player units text is red at size 35, or 52 on a crit (35 × 1.5 truncated). On
				// others it is white, yellow for skills, at 40, or 80 on a crit.
				if (unit.Group == Enum.UNIT_GROUP.PLAYER)
				{
					fontSize = 35;
					color = Color.red;
					if (apply.IsSkill) color = Color.red;
					if (bCritical) fontSize = (int)(fontSize * 1.5f);
				}
				else
				{
					if (apply.IsSkill) color = Color.yellow;
					if (bCritical) fontSize = (int)(fontSize * 2f);
				}

				if (value < (BigInt.BigInteger)0)
				{
					value *= -1;
					ftmObj.GetComponent<FloatingValue>().DisplayValue(value.ToDisplay(false), color, fontSize, 1.0f, txtList);
				}
				else
				{
					ftmObj.GetComponent<FloatingValue>().DisplayValue("Miss", color, fontSize, 1.0f, txtList);
				}
				txtList.Add(ftmObj);

				// Only the newest texts are kept.
				if (txtList.Count > maxFloatingValueCount)
				{
					var oldestText = txtList[0];
                    if (null != oldestText.gameObject)
                    {
                        Global.Manager.Resource.Release(oldestText.gameObject);
                    }
                    txtList.RemoveAt(0);
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Hook told the damage this unit dealt to an NPC.
		/// </summary>
		public virtual void AddDamageValue(BigInt.BigInteger damage){}
		#endregion [DisplayDamage]

		#region [OnDamaged]
		/// <summary>
		/// 피격 처리
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="apply"></param>
		/// <param name="atkRate"></param>
		/// <param name="bApplyEffect"></param>
		public void OnDamaged(GameUnit sender, ApplySkill apply, float atkRate, bool bApplyEffect = true)
		{
			// Resolves one incoming hit from sender. Dead units ignore it, and a raging unit shows
			// Miss and takes nothing. Otherwise the hit roll, crit, DEF and minimum damage are
			// applied, followed by knockback and after-hit buffs and dispels.
			if (State == Enum.UNIT_STATE.DEAD) return;
			if (RageMode)
			{
				DisplayDamage(apply, 0, false);
				return;
			}
			// Every hit that gets past rage mode, landed or missed, resets the game mode's TTL.
			manager.ResetGameTTL();

			// hit is the sender's HIT minus this unit's DOD, at least 0.01. With 0.9 − 0.3 = 0.6,
			// the hit misses when the roll is above 0.6.
			float hit = manager.HIT(sender.Data, sender.Buffs) - manager.DOD(unit, buffs);
			if (hit < 0.01f) hit = 0.01f;
			float r = UnityEngine.Random.Range(0f, 1f);
			if (hit < r)
			{
				DisplayDamage(apply, 0, false);
				if (bApplyEffect) AniDamageEffect(apply, sender);
				return;
			}

			bool bCritical = false;
			// Raw attack is the sender's ATK times the rate, before DEF.
			BigInt.BigInteger atk = manager.ATK(sender.Data, sender.Buffs) * (BigInt.BigInteger)atkRate;
            BigInt.BigInteger def = manager.DEF(unit, buffs);

            // Crits are only rolled when attack minus DEF does not exceed this unit's cached max
            // HP.
            if (atk - def <= maxHp)
			{
				// A crit happens when CritValue()/100 is at most crt; CritValue 35 gives 0.35,
				// which crits against 0.4. crt is the game mode's CRIT for the sender, computed
				// with this unit's EVD_CRIT, then adjusted by trigger rows of stat 4.
				float cr = sender.CritValue() / 100f;
				float evdCri = manager.EVD_CRIT(this.Data, buffs);
				float crt = manager.CRIT(sender.Data, sender.Buffs, evdCri);
				float c = 0f;
				//Critical BuffList
				crt = CalcTriggerBuff(crt, 4, apply.BuffList);
				if (bCritical = cr <= crt)
				{
					// The crit multiplier is the sender's CPOW plus trigger rows of stat 5, minus
					// this unit's CPOW_DEF, never below 1.05. For example, 1.5 − 0.6 = 0.9 becomes
					// 1.05.
					c = manager.CPOW(sender.Data, 0, sender.buffs);
					c = CalcTriggerBuff(c, 5, apply.BuffList);
					c -= manager.CPOW_DEF(this.Data, 0, buffs);
					if (c < 1.05f) c = 1.05f;
					atk *= (BigInt.BigInteger)c;
				}
			}

			// DEF is subtracted after the crit multiplier, then damage is raised to at least 1.
			atk -= def;

			//최소데미지..
			if (atk < 1) atk = 1;
			// Damage to NPCs is reported to the sender; in CAPSULEKINGDOM it is first capped at
			// the NPC's max HP.
			if (eGENERIC == Enum.UNIT_GENERIC.NPC_UNIT)
			{
				if(manager.Mode == Enum.GAME_MODE.CAPSULEKINGDOM && atk >= maxHp )
                {
					atk = maxHp;
				}
				sender.AddDamageValue(atk);
			}

			GameObject eff = OnDamaged(apply, atk, bCritical, sender, bApplyEffect);
			if(null != eff)
            {
				// This one effect by name is kept on this unit's viewer.
				if (eff.name.Contains("eff_PC13_skill02_t")) eff.transform.SetParent(goViewer.transform);
            }
			// A unit killed by this hit gets no knockback and no after-hit buffs.
			if (State == Enum.UNIT_STATE.DEAD) return;

            switch (apply.Buff)
            {
                case Enum.SKILL_BUFF.KNOCK_BACK_FAST:
                case Enum.SKILL_BUFF.KNOCK_BACK_MOTION:
                    // Knockback is skipped during another knockback and against bosses.
                    if (State == Enum.UNIT_STATE.DAMAGED) break;

					//대상이 보스인 경우 넉백 무시
					if(unit.Desc.Type2 == Enum.UNIT_TYPE_SIZE.BOSS)	break;

                    // All timers are cancelled so the interrupted attack or delay cannot fire. A
                    // row with IsSkill 0 restarts its key events; any other row makes NextSkill
                    // pick the next skill.
                    timers.CancelAllTimer(false);
                    // Every state numbered from ATTACK_BEGIN up to, but not including, ATTACK_END
                    // counts as mid-attack.
                    if ((int)Enum.UNIT_STATE.ATTACK_BEGIN <= (int)_state && (int)_state < (int)Enum.UNIT_STATE.ATTACK_END)
                    {
                        if (pSkill.Desc.IsSkill == 0)
                        {
                            pSkill.ParamIdx = 0;
                        }
                        else
                        {
                            NextSkill();
                        }
                    }
					// The push goes away from the sender: a sender at x 2 and this unit at x 5
					// give +1, so Buff_Par[0] of 1.5 pushes toward x 6.5.
					int pushDirection = sender.Position.x < Position.x ? 1 : -1;
                    float dest = apply.Buff_Par[0] * pushDirection;
					// FAST moves at once; MOTION arcs over time in KnockBackMotion, run on
					// GameManager.
					if (apply.Buff == Enum.SKILL_BUFF.KNOCK_BACK_FAST)
					{
						goViewer.transform.Translate(dest, 0, 0);
					}
					else
					{
						GameManager.Inst.StartCoroutine(KnockBackMotion(dest));
					}
                    // DAMAGED lasts for the damaged clip; ApplyDamagedEvent then starts an attack
                    // delay.
                    SetState(Enum.UNIT_STATE.DAMAGED);
                    float duration = SetAni(Enum.UNIT_ANI.DAMAGED);
                    timers.AddTimer(duration, applyDamagedEvt, null);
                    break;
                case Enum.SKILL_BUFF.BUFF: break;
                case Enum.SKILL_BUFF.STUN: break;
            }

			// Buffs and dispels triggered by landing the hit, with the final damage as value.
			ApplySkillBuff(sender, apply, atk);
			ApplySkillDispel(sender, apply);
		}

		/// <summary>
		/// Moves the viewer from its position to dest further along x on an arc. Each unpaused
		/// frame lowers the arc centre by 1 and slerps between the two end points taken relative to
		/// it, at the fraction of journeyTime elapsed.
		/// </summary>
		protected IEnumerator KnockBackMotion(float dest)
        {
			Vector3 pos = goViewer.transform.position;

			Vector3 begin = new Vector3(pos.x, pos.y, pos.z);
			Vector3 end = new Vector3(pos.x + dest, pos.y, pos.z);
			Vector3 center = (begin + end) * 0.5F;
			float startTime = 0;
			
			// The journey lasts 3 / TimeScale: 3 at TimeScale 1, 1.5 at 2. knockBackTime counts
			// down with Time.deltaTime, while the fraction uses the unit's deltaTime.
			float journeyTime = 3f / TimeScale;
			knockBackTime = journeyTime;

            //중앙에서 y축으로 -1만큼 오프셋
            float minX = manager.MinX;
			float maxX = manager.MaxX;
			Vector3 pFirst = goViewer.transform.position;
			while (knockBackTime > 0)
			{
				yield return null;
				try
				{
					if(State == Enum.UNIT_STATE.DEAD) break;
					if (!manager.IsPause)
					{
						SetAni(Enum.UNIT_ANI.KNOCK_BACK);

						center -= new Vector3(0, 1f, 0);
						Vector3 start = begin - center;
						Vector3 target = end - center;

						startTime += deltaTime;
						float fracJourney = startTime / journeyTime;
						goViewer.transform.position = Vector3.Slerp(start, target, fracJourney);
						goViewer.transform.position += center;

						// When the game mode gives bounds, leaving them stops the motion and
						// restores the starting y and z at the current x.
						if (minX != maxX)
                        {
							if(goViewer.transform.position.x < minX || goViewer.transform.position.x > maxX )
                            {
								pFirst.x = goViewer.transform.position.x;
								goViewer.transform.position = pFirst;
                                break;
							}
                        }
						// The motion also stops on death, on reaching the end x exactly, or on any
						// error. The unit then returns to IDLE unless dead.
						if (goViewer.transform.position.x == end.x) break;

						knockBackTime -= Time.deltaTime;
					}
				}
				catch (Exception ex)
				{
					AppLogger.OnException(ex);
					break;
				}
			}
			if(State != Enum.UNIT_STATE.DEAD) SetState(Enum.UNIT_STATE.IDLE);
			knockBackTime = 0f;
		}

		/// <summary>
		/// Ends a running KnockBackMotion at its next frame and returns the unit to IDLE unless
		/// dead.
		/// </summary>
		public void StopKnockBackState()
        {
			knockBackTime = 0f;
			if(State != Enum.UNIT_STATE.DEAD) SetState(Enum.UNIT_STATE.IDLE);
        }

		/// <summary>
		/// Applying Damage
		/// </summary>
		/// <param name="apply"></param>
		/// <param name="damage"></param>
		/// <param name="bCritical"></param>
		/// <param name="sender"></param>
		/// <returns></returns>
		protected GameObject OnDamaged(ApplySkill apply, BigInt.BigInteger damage, bool bCritical, GameUnit sender, bool bApplyEffect = false)
		{
			// Applies damage already worked out: hit effect, one flash, at least 1 HP taken, the
			// floating number and the HP bar. In rage mode nothing is taken.
			if (RageMode) return null;
			//데미지 이펙트 할당.
			GameObject eff = null;
			if (bApplyEffect)
            {
                eff = AniDamageEffect(apply, sender);
            }
			//히트 FlashFlag & Skill
			if (null == pFlashRoutine) pFlashRoutine = FlashRoutine(apply.FillAlpha, apply.FillColor);
			if (damage < 1) damage = 1;
			nowHp -= damage;
			DisplayDamage(apply, damage * -1, bCritical);
			// On death HP is pinned at 0, and deadTTL is set to 3 as the fallback for GetNext's
			// DEAD branch. The death clip choice is recorded, all timers stop and crowd-control
			// timers are cleared.
			if (nowHp <= 0)
			{
				nowHp = 0;
				deadTTL = 3f;
				deadBySkill = apply.IsSkill;
				SetState(Enum.UNIT_STATE.DEAD);
				timers.CancelAllTimer(false);

				stunTime = 0f;
				mutationTime = 0f;
				bindTime = 0f;
			}
			hpBar.MoveBar((NowHP / MaxHP).ToFloat());
			return eff;
		}

		/// <summary>
		/// The death clip finished; GetNext's deadTTL countdown does the same if this never fires.
		/// </summary>
		protected void ApplyDeadEvent(object param, WaitTimer.eState st)
		{
			try
			{
				isTerminated = true;
				deadTTL = 0f;
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// After the damaged clip the unit waits out one attack delay in ATTACK_DELAY and then
		/// returns to IDLE; dead units stay as they are.
		/// </summary>
		protected void ApplyDamagedEvent(object param, WaitTimer.eState st)
		{
			if (State == Enum.UNIT_STATE.DEAD) return;
			SetAni(Enum.UNIT_ANI.IDLE);

			SetState(Enum.UNIT_STATE.ATTACK_DELAY);
			timers.AddTimer(manager.ATTDELAY(unit, 0, null), new WaitTimer.TimeOutDelegate((param1, st1) => {
				SetState(Enum.UNIT_STATE.IDLE);
			}), null);
        }
        #endregion [OnDamaged]

        #region [IsCollision]
        /// <summary>
        /// 유닛과 충돌 체크
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsCollision(Vector3 pos, bool expand = false)
		{
			// True when pos lies within Width on x and Height on y of the unit's position; expand
			// widens both by 0.5. With unit x 2, Width 1 and pos x 3.4, the point is outside, but
			// inside with expand.
			if (expand)
			{
				if (unit.Idx == 1003)
				{
					if (pos.x < Position.x - unit.Desc.Width - 0.5f
					|| pos.x > Position.x + unit.Desc.Width + 0.5f
					|| pos.y < Position.y - unit.Desc.Height - 0.5f
					|| pos.y > Position.y + unit.Desc.Height + 0.5f)
						return false;
				}
				else
				{
					if (pos.x < Position.x - unit.Desc.Width - 0.5f
					|| pos.x > Position.x + unit.Desc.Width + 0.5f
					|| pos.y < Position.y - unit.Desc.Height - 0.5f
					|| pos.y > Position.y + unit.Desc.Height + 0.5f)
						return false;
				}
				return true;
			}
			else
			{
				if (pos.x < Position.x - unit.Desc.Width
				|| pos.x > Position.x + unit.Desc.Width
				|| pos.y < Position.y - unit.Desc.Height
				|| pos.y > Position.y + unit.Desc.Height)
					return false;
				return true;
			}
		}
		#endregion [IsCollision]

		#region [강제 죽임, biggest 이벤트]
		/// <summary>
		/// Kills without damage: HP goes to 0, the bar empties and deadTTL is set to 3. Setting
		/// IDLE first means aniNow is not DIE, so GetNext's DEAD branch plays the death clip next
		/// frame. Pending timers keep running.
		/// </summary>
		public void ForceDie()
		{
			nowHp = 0;
			hpBar.MoveBar((NowHP / MaxHP).ToFloat());
			SetAni(Enum.UNIT_ANI.IDLE);

			deadTTL = 3f;
			SetState(Enum.UNIT_STATE.DEAD);
		}
		#endregion [강제 죽임, biggest 이벤트]
		#endregion [HP]

		#region [Buff / Effect]
		#region [BuffList]
		public BuffList Buffs
		{
			get { return buffs; }
		}
		#endregion [BuffList]

		#region [ApplySkillBuff]
		/// <summary>
		/// 버프를 만든다.
		/// </summary>
		/// <param name="cbuff">버프 테이블 번들러 스키마(CBuffValueType.cs)</param>
		/// <param name="effGo">스킬에 연결된 Buff에서 Effect가 붙기전에...
		/// 1. SetEffect로  이펙트를 붙이거나
		/// 2. 설정된 이펙트를 가져와서 붙여준다.
		/// </param>
		public void ApplySkillBuff(Enum.BUFF_TARGET eTarget, TBL.Data.CBuff cbuff, ApplySkill applySkill, int skillLv, GameObject effGo = null)
		{
			// Adds one buff row to this unit. The row applies only if its Target matches eTarget
			// and, with Trigger 1, this unit already has the TriggerValue buff group. Mutation is
			// refused for unit index 1016 and in raids; stun and bind are refused in raids.
			try
			{
				// An empty row has no ByteBuffer and is ignored.
				if (cbuff.ByteBuffer == null) { return; }

				bool bMaxHP = false; //MaxHP가 변경된다

				TBL.Data.CBuff desc = cbuff;
				//타겟이 다르면 버프 부여x
				if (desc.Target != (int)eTarget)
				{
					return;
				}
				//Trigger에 조건이 있으면
				if (desc.Trigger > 0)
				{
					switch (desc.Trigger)
					{
						//0 : 사용하지 않음, 1 : 특정한 버프에 걸렸을때로 체크함.
						case 1:
							if (buffs.FindBuffGroup(desc.TriggerValue) < 0)
							{
								return;
							}
							break;
					}
				}

				#region [버프가 유니크한지 체크]
				switch ((Enum.BUFF_TYPE)cbuff.Type)
				{
					case Enum.BUFF_TYPE.MUTATION:
						if (unit.Idx.Equals(1016)) return;
						if (manager.Mode == Enum.GAME_MODE.RAID) return;
						break;
					case Enum.BUFF_TYPE.STUN:
					case Enum.BUFF_TYPE.BIND:
						if (manager.Mode == Enum.GAME_MODE.RAID) return;
						break;
				}

				#region Apply 체크
				//버프가 겹칠수 있는지 체크(동일 버프 ID)
				if (desc.Overlap == 0)
				{
					// A non-overlapping row whose Index and SeqNo are already present only
					// refreshes the existing buff's Remain and its effect's lifetime.
					int count = buffs.FindAll(x =>
					{
						return (x.Desc.Index == desc.Index) && (x.Desc.SeqNo == desc.SeqNo);
					}).Count;
					if (count > 0)
					{
						var existingBuff = buffs.Find(x => (x.Desc.Index == desc.Index) && (x.Desc.SeqNo == desc.SeqNo));
						existingBuff.Remain = desc.ApplyTime;
						if(null != existingBuff.Effect)
						{
							var efxCtrl = existingBuff.Effect.GetComponent<EFXAttachment>();
							if(null != efxCtrl)
							{
								efxCtrl.ResetAccumTime();
								if (existingBuff.Desc.ApplyTime > 0) efxCtrl.fLifeTime = existingBuff.Desc.ApplyTime;
							}
						}
						return;
					}
				}
				#endregion Apply 체크
				#endregion [버프가 유니크한지 체크]

				// New buffs come from the shared pool, tagged with the skill ID and level.
				Buff buff = Global.Pool.Buff.GetObject(null);
				buff.Init(desc, applySkill.ID, skillLv);

                // Without a given effect, the row's table effect is spawned and attached through
                // ApplyEffectBuff.
                if (null == effGo)
                {
                    if (!Table.Manager.Inst.Reader.Effects.ContainsKey(desc.Effect))
                    {
                        buff.Effect = null;
                    }
                    else
                    {
                        buff.Effect = ApplyEffectBuff(desc, Table.Manager.Inst.Reader.Effects[desc.Effect], Vector3.zero, null);
                    }
                }
                else
                {
                    buff.Effect = effGo;
                }

                buffs.Add(buff);
				// Stat types 1 and 16 change max HP. It is recomputed and current HP moves by the
				// same amount, so 700 of 1000 becomes 900 of 1200.
				if (!bMaxHP)
				{
					if (desc.StatType == 1 || desc.StatType == 16)
						bMaxHP = true;
				}
				hpBar.ApplyBuffIcon();
				//HP GAUGE를 변경해주자.
				if (bMaxHP)
				{
					BigInt.BigInteger maxHP = manager.MaxHP(unit, buffs);
					nowHp += (maxHP - maxHp);
					maxHp = maxHP;
				}
			}
			catch (Exception ex)
            {
				Debug.LogException(ex);
            }
		}
		/// <summary>
		/// Same as the overload above, except the buff's value is the given value times the row's
		/// ApplyValue.
		/// </summary>
		public void ApplySkillBuff(Enum.BUFF_TARGET eTarget, TBL.Data.CBuff cbuff, ApplySkill applySkill, int skillLv, BigInt.BigInteger value, GameObject effGo = null)
		{
			try
			{
				if (cbuff.ByteBuffer == null) { return; }

				bool bMaxHP = false; //MaxHP가 변경된다

				TBL.Data.CBuff desc = cbuff;
				//타겟이 다르면 버프 부여x
				if (desc.Target != (int)eTarget)
				{
					return;
				}
				//Trigger에 조건이 있으면
				if (desc.Trigger > 0)
				{
					switch (desc.Trigger)
					{
						//0 : 사용하지 않음, 1 : 특정한 버프에 걸렸을때로 체크함.
						case 1:
							if (buffs.FindBuffGroup(desc.TriggerValue) < 0)
							{
								return;
							}
							break;
					}
				}

				#region [버프가 유니크한지 체크]
				switch ((Enum.BUFF_TYPE)cbuff.Type)
				{
					case Enum.BUFF_TYPE.MUTATION:
						if (unit.Idx.Equals(1016)) return;
						if (manager.Mode == Enum.GAME_MODE.RAID) return;
						break;
					case Enum.BUFF_TYPE.STUN:
					case Enum.BUFF_TYPE.BIND:
						if (manager.Mode == Enum.GAME_MODE.RAID) return;
						break;
				}
				#region Apply 체크
				//버프가 겹칠수 있는지 체크(동일 버프 ID)
				if (desc.Overlap == 0)
				{
					int count = buffs.FindAll(x =>
					{
						return (x.Desc.Index == desc.Index) && (x.Desc.SeqNo == desc.SeqNo);
					}).Count;
					if (count > 0)
					{
						var existingBuff = buffs.Find(x => (x.Desc.Index == desc.Index) && (x.Desc.SeqNo == desc.SeqNo));
						existingBuff.Remain = desc.ApplyTime;
						if (null != existingBuff.Effect)
						{
							var efxCtrl = existingBuff.Effect.GetComponent<EFXAttachment>();
							if (null != efxCtrl)
							{
								efxCtrl.ResetAccumTime();
								if (existingBuff.Desc.ApplyTime > 0) efxCtrl.fLifeTime = existingBuff.Desc.ApplyTime;
							}
						}
						return;
					}
				}
				#endregion Apply 체크
				#endregion [버프가 유니크한지 체크]

				Buff buff = Global.Pool.Buff.GetObject(null);
				buff.Init(desc, value * (BigInt.BigInteger)(desc.ApplyValue));

                if (null == effGo)
                {
                    if (!Table.Manager.Inst.Reader.Effects.ContainsKey(desc.Effect))
                    {
                        buff.Effect = null;
                    }
                    else
                    {
                        buff.Effect = ApplyEffectBuff(desc, Table.Manager.Inst.Reader.Effects[desc.Effect], Vector3.zero, null);
                    }
                }
                else
                {
                    buff.Effect = effGo;
                }

                buffs.Add(buff);
				if (!bMaxHP)
				{
					if (desc.StatType == 1 || desc.StatType == 16)
						bMaxHP = true;
				}
				hpBar.ApplyBuffIcon();
				if (bMaxHP)
				{
					BigInt.BigInteger maxHP = manager.MaxHP(unit, buffs);
					nowHp += (maxHP - maxHp);
					maxHp = maxHP;
				}
			}
			catch(Exception ex)
            {
				Debug.LogException(ex);
            }
		}

		/// <summary>
		/// Runs on the unit that was hit, with sender the attacker and value the damage. When-2
		/// rows of Type 2 carry the value; When-3 rows of other types go out without it. Both route
		/// by Target: MYSELF to the sender, PARTY to the sender's non-standby group, single kinds
		/// to a StatGrouping pick when order and stat are set (else sender or this unit),
		/// INHERITANCE by the skill's targeting.
		/// </summary>
		private void ApplySkillBuff(GameUnit sender, ApplySkill apply, BigInt.BigInteger value)
        {
            if (apply == null || apply.BuffList == null) return;

            Table.Ganerate.BuffList buffList = apply.BuffList;
            for (int j = 0; j < buffList.Count; ++j)
            {
                TBL.Data.CBuff buff = buffList[j];
                if (buff.When.Equals(2))
                {
                    if (buff.Type.Equals(2))    //디버프
                    {
						switch ((Enum.BUFF_TARGET)buff.Target)
						{
							case Enum.BUFF_TARGET.MYSELF:		//시전 했으니 자신...유니티 채력 바에 뜸..			
								sender.ApplySkillBuff(Enum.BUFF_TARGET.MYSELF, buff, apply, sender.GetSkillLevel(apply.SeqNo), value);
								break;
							case Enum.BUFF_TARGET.PARTY:		//파티							
								Game.UnitList uList = manager.GetUnitList(sender.unit.Group);
								for (int i = 0; i < uList.Count; ++i)
								{
									GameUnit ut = uList[i];
									if (ut.Data.IsStandBy) continue;    //대기유닛은 스킵
									ut.ApplySkillBuff(Enum.BUFF_TARGET.PARTY, buff, apply, sender.GetSkillLevel(apply.SeqNo), value);
								}
								break;
							case Enum.BUFF_TARGET.PARTY_SINGLE:	//파티 한명에게								
								if (buff.ApplyOrder > 0 && buff.RfStat > 0)
								{
									GameUnit newTarget = StatGrouping(buff, sender.unit.Group);
									newTarget.ApplySkillBuff(Enum.BUFF_TARGET.PARTY_SINGLE, buff, apply, sender.GetSkillLevel(apply.SeqNo), value);
								}
								else
								{
									//시전자에게 부여?..
									sender.ApplySkillBuff(Enum.BUFF_TARGET.MYSELF, buff, apply, sender.GetSkillLevel(apply.SeqNo), value);
								}
								break;
							case Enum.BUFF_TARGET.TARGET:		//상대,,						
								if (buff.ApplyOrder > 0 && buff.RfStat > 0)
								{
									GameUnit newTarget = StatGrouping(buff, sender.AttackGroup);
									newTarget.ApplySkillBuff(Enum.BUFF_TARGET.TARGET, buff, apply, sender.GetSkillLevel(apply.SeqNo), value);
								}
								else
								{
									ApplySkillBuff(Enum.BUFF_TARGET.TARGET, buff, apply, sender.GetSkillLevel(apply.SeqNo), value);
								}
								break;
							case Enum.BUFF_TARGET.INHERITANCE:  //상속..								
								InheritanceSkillTarget(apply.Parent.Desc, sender, value, buff, apply);
								break;
						}
					}
                }

                //When 3:데미지 이후콜 이므로 onDamaged에서 처리..
                if (buff.When.Equals(3) && buff.Type!=2)
                {
                    switch ((Enum.BUFF_TARGET)buff.Target)
                    {
                        case Enum.BUFF_TARGET.MYSELF:
                            sender.ApplySkillBuff(Enum.BUFF_TARGET.MYSELF, buff, apply, sender.GetSkillLevel(apply.SeqNo));
                            break;
                        case Enum.BUFF_TARGET.PARTY:
                            Game.UnitList uList = manager.GetUnitList(sender.unit.Group);
                            for (int i = 0; i < uList.Count; ++i)
                            {
                                GameUnit ut = uList[i];
                                if (ut.Data.IsStandBy) continue;
                                ut.ApplySkillBuff(Enum.BUFF_TARGET.PARTY, buff, apply, sender.GetSkillLevel(apply.SeqNo));
                            }
                            break;
                        case Enum.BUFF_TARGET.PARTY_SINGLE:
                            if (buff.ApplyOrder > 0 && buff.RfStat > 0)
                            {
                                GameUnit newTarget = StatGrouping(buff, sender.unit.Group);
                                newTarget.ApplySkillBuff(Enum.BUFF_TARGET.PARTY_SINGLE, buff, apply, sender.GetSkillLevel(apply.SeqNo));
                            }
                            else
                            {
                                sender.ApplySkillBuff(Enum.BUFF_TARGET.MYSELF, buff, apply, sender.GetSkillLevel(apply.SeqNo));
                            }
                            break;
                        case Enum.BUFF_TARGET.TARGET:
                            if (buff.ApplyOrder > 0 && buff.RfStat > 0)
                            {
                                GameUnit newTarget = StatGrouping(buff, sender.AttackGroup);
                                newTarget.ApplySkillBuff(Enum.BUFF_TARGET.TARGET, buff, apply, sender.GetSkillLevel(apply.SeqNo));
                            }
                            else if (buff.Type == 3)
                            {
								// Type 3 rows aimed at the hit unit are not applied to bosses.
								if(unit.Desc.Type2 != Enum.UNIT_TYPE_SIZE.BOSS)
								{
									ApplySkillBuff(Enum.BUFF_TARGET.TARGET, buff, apply, sender.GetSkillLevel(apply.SeqNo));
								}
							}
                            else
                            {
                                ApplySkillBuff(Enum.BUFF_TARGET.TARGET, buff, apply, sender.GetSkillLevel(apply.SeqNo));
                            }
                            break;
                        case Enum.BUFF_TARGET.INHERITANCE:
                            InheritanceSkillTarget(apply.Parent.Desc, sender, buff, apply);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Caster-side buffs of a skill for one timing: When 1 at cast start from UseSkill, 3 after
        /// each acting key event. TARGET rows without a ranking go to the current target, if any.
        /// </summary>
        public void ApplySkillBuff(Data.Unit.CActive skill, int when)
        {
            if (skill.ApplySkill == null || skill.ApplySkill.BuffList == null) return;

            Table.Ganerate.BuffList buffList = skill.ApplySkill.BuffList;
            
            for (int j = 0; j < buffList.Count; ++j)
            {
                TBL.Data.CBuff buff = buffList[j];
                if (buff.When != when) continue;

                switch ((Enum.BUFF_TARGET)buff.Target)
                {
                    case Enum.BUFF_TARGET.MYSELF:
                        ApplySkillBuff(Enum.BUFF_TARGET.MYSELF, buff, skill.ApplySkill, skill.Level);
                        break;
                    case Enum.BUFF_TARGET.PARTY:
                        Game.UnitList uList = manager.GetUnitList(unit.Group);
                        for (int i = 0; i < uList.Count; ++i)
                        {
                            GameUnit ut = uList[i];
                            if (ut.Data.IsStandBy) continue;
                            ut.ApplySkillBuff(Enum.BUFF_TARGET.PARTY, buff, skill.ApplySkill, skill.Level);
                        }
                        break;
                    case Enum.BUFF_TARGET.PARTY_SINGLE:
                        if (buff.ApplyOrder > 0 && buff.RfStat > 0)
                        {
                            GameUnit newTarget = StatGrouping(buff, unit.Group);
                            newTarget.ApplySkillBuff(Enum.BUFF_TARGET.PARTY_SINGLE, buff, skill.ApplySkill, skill.Level);
                        }
                        else
                        {
                            ApplySkillBuff(Enum.BUFF_TARGET.MYSELF, buff, skill.ApplySkill, skill.Level);
                        }
                        break;
                    case Enum.BUFF_TARGET.TARGET:
                        if (buff.ApplyOrder > 0 && buff.RfStat > 0)
                        {
                            GameUnit newTarget = StatGrouping(buff, AttackGroup);
                            newTarget.ApplySkillBuff(Enum.BUFF_TARGET.TARGET, buff, skill.ApplySkill, skill.Level);
                        }
                        else if (target != null)
                        {
                            target.ApplySkillBuff(Enum.BUFF_TARGET.TARGET, buff, skill.ApplySkill, skill.Level);
                        }
                        break;
                    case Enum.BUFF_TARGET.INHERITANCE:
                        InheritanceSkillTarget(skill, buff);
                        break;
                }
            }
        }
        #endregion [ApplySkillBuff]

        #region [Visual _ApplyEffect]
        /// <summary>
        /// Limited Using:
        /// <seealso cref="ApplySkillBuff(GameUnit, ApplySkill, BigInt.BigInteger)"/>
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="onEndEvt"></param>
        /// <param name="onCallbackEvt"></param>
        /// <returns></returns>
        public GameObject ApplyEffectBuff(TBL.Data.CBuff buff, TBL.Data.CEffects desc, Vector3 pos, EFXAttachment.OnEFXEnd onEndEvt = null, EFXAttachment.OnEFXEnd onCallbackEvt = null)
		{
			// Like ApplyEffect, but for a buff. An attached copy already present is refreshed and
			// returned, so buffs keep a reference to it. New and refreshed effects live for the
			// buff's ApplyTime.
			try
			{
				int m = LastLookAt ? -1 : 1;
				if (desc.Skill.Equals(0) && pos != Vector3.zero) m *= -1;				// 0 : 사용하지 않음으로 적용, 1 : 사용 으로 적용 함.

				//이펙트를 부모로 설정하지 않음..
				Transform parent = null;
				// Parents are only used when both the model and the skeleton root exist.
				if (desc.IsChild > 0 && null != goUnit && null != tpRoot)
				{
					parent = desc.IsChild.Equals(1) ? goUnit.transform : tpRoot;
				}
				var path = desc.Prefab.Split('/');
				if (parent != null && parent.Find(path[path.Length - 1]) != null)
				{
					GameObject currentEffect = parent.Find(path[path.Length - 1]).gameObject;
					var efxCtrl = currentEffect.GetComponent<EFXAttachment>();
					if (null != efxCtrl)
					{
						efxCtrl.ResetAccumTime();
						if (buff.ApplyTime > 0) efxCtrl.fLifeTime = buff.ApplyTime;
					}
					return currentEffect;
				}

				GameObject effectObj = Global.Manager.Resource.LoadResource(desc.Prefab, true);
				// Hidden when effects are off, unless a callback needs the effect active.
				if (GameOption.ShowEffect || onEndEvt != null || onCallbackEvt != null) effectObj.SetActive(true);
				else effectObj.SetActive(false);
				effectObj.transform.position = Vector3.zero;
				effectObj.transform.localScale = Vector3.one;
				var efxCtrl2 = effectObj.GetComponent<EFXAttachment>();
				if (null != efxCtrl2)
				{
					if (buff.ApplyTime > 0) efxCtrl2.fLifeTime = buff.ApplyTime;
					if (null != onEndEvt) efxCtrl2.OnEndEvent = onEndEvt;
					if (null != onCallbackEvt) efxCtrl2.OnCallbackEvent = onCallbackEvt;
					effects.Add(effectObj);
				}
				var opt = effectObj.GetComponent<ObjectOption>();

				if (null != opt)
				{
					if (opt.RotationY)
					{
						switch (desc.RotationY)
						{
							case 1:
								effectObj.transform.rotation = Quaternion.Euler(new Vector3(0, m > 0 ? 180f : 0, 0));
								break;
							default:
								effectObj.transform.rotation = Quaternion.Euler(new Vector3(0, m < 0 ? 180f : 0, 0));
								break;
						}
						m *= -1;
					}
					if (opt.ScaleX) effectObj.transform.localScale = new Vector3(m < 0 ? -1f : 1f, 1f, 1f);
				}

				switch (desc.IsChild)
				{
					case 1:
						//혹시 모르니 해제.
						effectObj.transform.SetParent(parent);
						effectObj.transform.position = effectObj.transform.parent.TransformPoint(Vector3.zero);
						effectObj.transform.position += new Vector3(desc.PosX * m * -1, desc.PosY, desc.PosZ);
						break;
					case 3:
						//x의 위치는 타겟의 x위치와 같음..?
						effectObj.transform.position = new Vector3(pos.x, pos.y, desc.PosZ);
						break;
					case 4:
						{
							float axisX = desc.PosX == 0 ? pos.x : desc.PosX;
							float axisY = desc.PosY == 0 ? pos.y : desc.PosY;
							effectObj.transform.position = new Vector3(axisX, axisY, desc.PosZ);
						}
						break;
					default:
						effectObj.transform.SetParent(null);
						effectObj.transform.position = goUnit.transform.position;
						effectObj.transform.position += new Vector3(desc.PosX * m, desc.PosY, desc.PosZ);
						break;
				}

				return effectObj;
			}
			catch (System.Exception ex)
			{
				AppLogger.OnException(ex);
				return null;
			}
		}
		#endregion [ApplyEffect]

        #region [Buff - ApplyCC_Ani]
        #region [ApplyStun]
        /// <summary>
        /// 기절 / 변이 상태인가?
        /// </summary>
        private bool CheckAppliedCC()
        {
            // Returns true while stunned or mutated, after setting OUTOFCONTROL. Mutation hides
            // the model and shows the mutation model, built once from the Ani row for mutationIdx
            // or a fixed prefab, looping its idle clip. A stun plays the STUN clip. Bind alone
            // does not count.
            oocTime = mutationTime + stunTime;
            if (oocTime > 0)
            {
                SetState(Enum.UNIT_STATE.OUTOFCONTROL);
                if (mutationTime > 0f)
                {
                    goUnit.SetActive(false);
                    if (null == goMutationUnit)
                    {
                        string strMutationPrefab = string.Empty;
                        float fScale = 0f;
                        if (Table.Manager.Inst.Reader.Ani.ContainsKey(mutationIdx))
                        {
                            strMutationPrefab = Table.Manager.Inst.Reader.Ani[mutationIdx].Prefab;
                            goMutationUnit = Global.Manager.Resource.LoadResource(strMutationPrefab, true);
                            fScale = Table.Manager.Inst.Reader.Ani[mutationIdx].Scale;
                        }
                        else
                        {
                            goMutationUnit = Global.Manager.Resource.LoadResource("NPC/04_ML_M_G", true);
                            fScale = 1f;
                        }
                        goMutationUnit.transform.SetParent(goViewer.transform);
                        goMutationUnit.transform.localScale = new Vector3(fScale, fScale, 1f);
                        goMutationUnit.transform.localPosition = Vector3.zero;
                        goMutationUnit.GetComponent<SkeletonAnimation>().loop = true;
                        if (Table.Manager.Inst.Reader.Ani.ContainsKey(mutationIdx))
                        {
                            goMutationUnit.GetComponent<SkeletonAnimation>().AnimationName = Table.Manager.Inst.Reader.Ani[mutationIdx].Idle;
                        }
                        else
                        {
                            goMutationUnit.GetComponent<SkeletonAnimation>().AnimationName = "idle";
                        }
                    }
                    goMutationUnit.SetActive(true);
                }
                else
                {
                    // Stun only: the normal model is shown and the mutation model hidden.
                    goUnit.SetActive(true);
                    if (null != goMutationUnit)
                    {
                        goMutationUnit.transform.localPosition = Vector3.zero;
                        goMutationUnit.SetActive(false);
                    }
                }
                if (stunTime > 0)
                    SetAni(Enum.UNIT_ANI.STUN);
                return true;
            }
            return false;
        }
        #endregion [ApplyStun]
        #endregion [Buff - ApplyCC_Ani]

        #region [Dispel]
        /// <summary>
        /// 조건에 맞는 버프를 해제한다.
        /// </summary>
        public void ApplySkillDispel(Enum.DISPEL_TARGET eTarget, TBL.Data.CDispel desc, int skillLv, GameObject effGo = null)
        {
            // Removes this unit's buffs that match a dispel row. Each dispellable buff needs the
            // row's Target to equal eTarget, must pass the random draw, and must match the row's
            // main attribute (0 matches any) and, when set, its detail attribute. Nothing is
            // removed in raids.
            int count = buffs.Count;
            // Matches are collected first and removed after the loop, because removal changes
            // buffs.
            deletedList.Clear();
            for (int j = 0; j < count; ++j)
            {
                Buff buff = buffs[j];
                if (buff.Desc.IsDispelled.Equals(0)) continue;

                //레이드에서는 해제하지 않음
                if (manager.Mode == Enum.GAME_MODE.RAID) continue;

                if (desc.Target != (int)eTarget) continue;

                //해제 확률
                if (desc.RateDefault >= 0)
                {
                    // With RateDefault of 0 or more, the chance is RateDefault plus RateBonus for
                    // each full RatebonusTerm of skill level, using integer division. For example,
                    // 3000, level 5, term 2 and bonus 500 give 4000. The buff goes on only if the
                    // chance exceeds the draw; a negative RateDefault skips the draw.
                    int rnd = dispelRandom.Next;
                    int rate = desc.RateDefault + skillLv / desc.RatebonusTerm * desc.RateBonus;
                    if (rate <= rnd) continue;
                }

                if (!buff.Desc.AttributeMain.Equals(desc.DispelledMain))
                {
                    if (!desc.DispelledMain.Equals(0)) continue;
                }

                if (desc.DispelledDetail > 0)
                {
                    if (buff.Desc.AttributeDetail.Equals(desc.DispelledDetail)) deletedList.Add(buff);
                }
                else
                {
                    deletedList.Add(buff);
                }
            }

            // The row's effect plays whenever the table has it, even if nothing was removed.
            if (Table.Manager.Inst.Reader.Effects.ContainsKey(desc.Effect))
            {
                ApplyEffect(Table.Manager.Inst.Reader.Effects[desc.Effect], Vector3.zero, null);
            }

            for (int j = 0; j < deletedList.Count; ++j)
            {
                ApplyRemoveBuffByDispel(deletedList[j]);
            }
        }

        /// <summary>
        /// 피격 후(When 3) 디스펠 처리
        /// </summary>
        private void ApplySkillDispel(GameUnit sender, ApplySkill apply)
        {
            // After-hit dispels of the attacker's apply, When 3 only. SELF works on the attacker,
            // PLAYER_ALL on the attacker's non-standby group and ENEMY_SINGLE on this hit unit;
            // PLAYER_SINGLE does nothing.
            if (apply == null) return;
            if (apply.DispelGroup.Equals(0)) return;

            Table.Ganerate.DispelList dispelList = Table.Manager.Inst.GenData.Dispel[apply.DispelGroup];
            for (int j = 0; j < dispelList.Count; ++j)
            {
                TBL.Data.CDispel dispel = dispelList[j];
                if (dispel.When != 3) continue;

                switch ((Enum.DISPEL_TARGET)dispel.Target)
                {
                    case Enum.DISPEL_TARGET.SELF:
                        sender.ApplySkillDispel(Enum.DISPEL_TARGET.SELF, dispel, sender.GetSkillLevel(apply.SeqNo));
                        break;
                    case Enum.DISPEL_TARGET.PLAYER_ALL:
                        Game.UnitList uList = manager.GetUnitList(sender.unit.Group);
                        for (int i = 0; i < uList.Count; ++i)
                        {
                            GameUnit ut = uList[i];
                            if (ut.Data.IsStandBy) continue;
                            ut.ApplySkillDispel(Enum.DISPEL_TARGET.PLAYER_ALL, dispel, sender.GetSkillLevel(apply.SeqNo));
                        }
                        break;
                    case Enum.DISPEL_TARGET.PLAYER_SINGLE:
                        break;
                    case Enum.DISPEL_TARGET.ENEMY_SINGLE:
                        ApplySkillDispel(Enum.DISPEL_TARGET.ENEMY_SINGLE, dispel, sender.GetSkillLevel(apply.SeqNo));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 스킬 시점(when)별 디스펠 처리
        /// </summary>
        public void ApplySkillDispel(Data.Unit.CActive skill, int when)
        {
            // Caster-side dispels for one timing, routed like ApplySkillBuff(skill, when).
            // ENEMY_SINGLE needs a current target, and a dispel group missing from the table is
            // skipped.
            if (skill.ApplySkill == null) return;
            if (skill.ApplySkill.DispelGroup.Equals(0)) return;
            if (!Table.Manager.Inst.GenData.Dispel.ContainsKey(skill.ApplySkill.DispelGroup)) return;

            Table.Ganerate.DispelList dispelList = Table.Manager.Inst.GenData.Dispel[skill.ApplySkill.DispelGroup];
            for (int j = 0; j < dispelList.Count; ++j)
            {
                TBL.Data.CDispel dispel = dispelList[j];
                if (dispel.When != when) continue;

                switch ((Enum.DISPEL_TARGET)dispel.Target)
                {
                    case Enum.DISPEL_TARGET.SELF:
                        ApplySkillDispel(Enum.DISPEL_TARGET.SELF, dispel, skill.Level);
                        break;
                    case Enum.DISPEL_TARGET.PLAYER_ALL:
                        Game.UnitList uList = manager.GetUnitList(unit.Group);
                        for (int i = 0; i < uList.Count; ++i)
                        {
                            GameUnit ut = uList[i];
                            if (ut.Data.IsStandBy) continue;
                            ut.ApplySkillDispel(Enum.DISPEL_TARGET.PLAYER_ALL, dispel, skill.Level);
                        }
                        break;
                    case Enum.DISPEL_TARGET.PLAYER_SINGLE:
                        break;
                    case Enum.DISPEL_TARGET.ENEMY_SINGLE:
                        if (target != null)
                        {
                            target.ApplySkillDispel(Enum.DISPEL_TARGET.ENEMY_SINGLE, dispel, skill.Level);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 디스펠된 버프 제거
        /// </summary>
        private void ApplyRemoveBuffByDispel(Buff currentBuff)
        {
            // A dispelled stun, mutation or bind ends at once by zeroing its timer and Remain; the
            // effect is released and the buff removed by Index.
            switch ((Enum.BUFF_TYPE)currentBuff.Desc.Type)
            {
                case Enum.BUFF_TYPE.STUN:
                    stunTime = 0f;
                    currentBuff.Remain = stunTime;
                    break;
                case Enum.BUFF_TYPE.MUTATION:
                    mutationTime = 0f;
                    currentBuff.Remain = mutationTime;
                    break;
                case Enum.BUFF_TYPE.BIND:
                    bindTime = 0f;
                    currentBuff.Remain = bindTime;
                    break;
            }
            Global.Manager.Resource.Release(currentBuff.Effect, false);
            buffs.RemoveSkillApplyByDispel(currentBuff.Index);
        }
        #endregion [Dispel]

        #region [캐릭터 정보 / UI]
        #region [InheritanceSkillTarget]
        /// <summary>
        /// Routes an INHERITANCE buff carrying value by the skill's TargetIndicator. NONE and SELF
        /// give it to the sender, PLAYER_ALL to the sender's non-standby group, and the single
        /// kinds to a StatGrouping pick when order and stat are both set.
        /// </summary>
        protected void InheritanceSkillTarget(TBL.Data.CActive act, GameUnit _sender, BigInt.BigInteger value, TBL.Data.CBuff _buff, ApplySkill _apply)
        {
            switch ((Enum.TARGET_INDICATOR)act.TargetIndicator)
            {
                case Enum.TARGET_INDICATOR.NONE:
                    _sender.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo), value);
                    break;
                case Enum.TARGET_INDICATOR.SELF:
                    _sender.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo), value);
                    break;
                case Enum.TARGET_INDICATOR.PLAYER_ALL:
                    Game.UnitList uList = manager.GetUnitList(_sender.unit.Group);
                    for (int i = 0; i < uList.Count; ++i)
                    {
                        GameUnit ut = uList[i];
                        if (ut.Data.IsStandBy) continue;
                        ut.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo), value);
                    }
                    break;
                case Enum.TARGET_INDICATOR.PLAYER_SINGLE:
                    if (act.TargetOrder > 0 && act.TargetRfStat > 0)
                    {
                        GameUnit newTarget = StatGrouping(act, _sender.unit.Group);
                        newTarget.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo), value);
                    }
                    break;
                case Enum.TARGET_INDICATOR.ENEMY_SINGLE:
                    if (act.TargetOrder > 0 && act.TargetRfStat > 0)
                    {
                        GameUnit newTarget = StatGrouping(act, _sender.AttackGroup);
                        newTarget.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo), value);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion [InheritanceSkillTarget]
		#region [InheritanceSkillTarget / Type : when-3]
		/// <summary>
		/// Same routing without a value, for When-3 rows; NONE gives nothing.
		/// </summary>
		protected void InheritanceSkillTarget(TBL.Data.CActive act, GameUnit _sender, TBL.Data.CBuff _buff, ApplySkill _apply)
        {
            switch ((Enum.TARGET_INDICATOR)act.TargetIndicator)
            {
                case Enum.TARGET_INDICATOR.NONE:
                    break;
                case Enum.TARGET_INDICATOR.SELF:
                    _sender.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo));
                    break;
                case Enum.TARGET_INDICATOR.PLAYER_ALL:
                    Game.UnitList uList = manager.GetUnitList(_sender.unit.Group);
                    for (int i = 0; i < uList.Count; ++i)
                    {
                        GameUnit ut = uList[i];
                        if (ut.Data.IsStandBy) continue;
                        ut.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo));
                    }
                    break;
                case Enum.TARGET_INDICATOR.PLAYER_SINGLE:
                    if (act.TargetOrder > 0 && act.TargetRfStat > 0)
                    {
                        GameUnit newTarget = StatGrouping(act, _sender.unit.Group);
                        newTarget.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo));
                    }
                    break;
                case Enum.TARGET_INDICATOR.ENEMY_SINGLE:
                    if (act.TargetOrder > 0 && act.TargetRfStat > 0)
                    {
                        GameUnit newTarget = StatGrouping(act, _sender.AttackGroup);
                        newTarget.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _apply, _sender.GetSkillLevel(_apply.SeqNo));
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion [InheritanceSkillTarget / Type : when-3]
        #region [InheritanceSkillTarget / Type : when-x]
        /// <summary>
        /// Caster-side routing for ApplySkillBuff(skill, when): SELF is this unit, and groups are
        /// taken from its own side.
        /// </summary>
        protected void InheritanceSkillTarget(App.Data.Unit.CActive _skill, TBL.Data.CBuff _buff)
        {
            switch ((Enum.TARGET_INDICATOR)_skill.Desc.TargetIndicator)
            {
                case Enum.TARGET_INDICATOR.NONE:
                    break;
                case Enum.TARGET_INDICATOR.SELF:
                    ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _skill.ApplySkill, _skill.Level);
                    break;
                case Enum.TARGET_INDICATOR.PLAYER_ALL:
                    Game.UnitList uList = manager.GetUnitList(unit.Group);
                    for (int i = 0; i < uList.Count; ++i)
                    {
                        GameUnit ut = uList[i];
                        if (ut.Data.IsStandBy) continue;
                        ut.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _skill.ApplySkill, _skill.Level);
                    }
                    break;
                case Enum.TARGET_INDICATOR.PLAYER_SINGLE:
                    if (_skill.Desc.TargetOrder > 0 && _skill.Desc.TargetRfStat > 0)
                    {
                        GameUnit newTarget = StatGrouping(_skill.Desc, unit.Group);
                        newTarget.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _skill.ApplySkill, _skill.Level);
                    }
                    break;
                case Enum.TARGET_INDICATOR.ENEMY_SINGLE:
                    if (_skill.Desc.TargetOrder > 0 && _skill.Desc.TargetRfStat > 0)
                    {
                        GameUnit newTarget = StatGrouping(_skill.Desc, AttackGroup);
                        newTarget.ApplySkillBuff(Enum.BUFF_TARGET.INHERITANCE, _buff, _skill.ApplySkill, _skill.Level);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion [InheritanceSkillTarget / Type : when-x]

        #region [ApplySkillBuff / Type = when-x]
        /// <summary>
        /// Shortcut that passes the skill's apply and level.
        /// </summary>
        public void ApplySkillBuff(Enum.BUFF_TARGET eTarget, Data.Unit.CActive skill, GameObject effGo = null) { if (skill.ApplySkill.BuffList == null) { return; } ApplySkillBuff(eTarget, skill.ApplySkill, skill.Level, effGo); }
        /// <summary>
        /// Adds every Type 1 row of the apply that targets eTarget in one pass, all sharing effGo.
        /// It skips the trigger, overlap and table-effect handling of the single-row overloads;
        /// icons and max HP are updated once at the end.
        /// </summary>
        public void ApplySkillBuff(Enum.BUFF_TARGET eTarget, ApplySkill applySkill, int skillLv, GameObject effGo = null)
        {
			try
			{
				if (applySkill.BuffList == null) { return; }

				Table.Ganerate.BuffList buffList = applySkill.BuffList;
				bool bMaxHP = false;

				for (int j = 0; j < buffList.Count; ++j)
				{
					TBL.Data.CBuff desc = buffList[j];
					if (desc.Type != 1) continue;
					if (desc.Target != (int)eTarget) continue;

					Buff buff = Global.Pool.Buff.GetObject(null);
					buff.Init(desc, applySkill.ID, skillLv);
					buff.Effect = effGo;

					//버프 보유 리스트로 옴기기
					buffs.Add(buff);

                    //maxHp에 영향을 주는 버프가 있는지
                    if (!bMaxHP)
                    {
                        if (desc.StatType == 1 || desc.StatType == 16)
                            bMaxHP = true;
                    }
                }
                hpBar.ApplyBuffIcon();

                //HP GAUGE를 변경해주자.
                if (bMaxHP)
                {
                    BigInt.BigInteger maxHP = manager.MaxHP(unit, buffs);
                    nowHp += (maxHP - maxHp);
                    maxHp = maxHP;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        #endregion [ApplySkillBuff / Type = when-x]
        #region [ApplySkill_DeBUFF _by ApplySkillEvent]
        /// <summary>
        /// Every time `onDamaged` will invoked, this function invoked.
        /// </summary>
        /// <param name="applySkill"></param>
        /// <param name="value"></param>
        protected void ApplySkillDeBuff(ApplySkill applySkill, BigInt.BigInteger value)
        {
            // Stores Type 2 rows as debuffs whose value is value times ApplyValue. A
            // non-overlapping row is skipped when a debuff with the same Index exists.
            // CheckAppliedBuff does not tick debuffs.
            if (applySkill.BuffList == null) { return; }

            Table.Ganerate.BuffList buffList = applySkill.BuffList;
            for (int j = 0; j < buffList.Count; ++j)
            {
                TBL.Data.CBuff desc = buffList[j];
                if (desc.Type != 2) continue;
                if (desc.Overlap == 0)
                {
                    Buff dbuff = debuffs.Find(x => x.Desc.Index == desc.Index);
                    if (dbuff != null) continue;
                }

                Buff buff = Global.Pool.Buff.GetObject(null);
                buff.Init(desc, value * (BigInt.BigInteger)((float)desc.ApplyValue));
                debuffs.Add(buff);
            }
        }
        #endregion [ApplySkill_DeBUFF _by ApplySkillEvent]
        #region [CheckAppliedBuff]
        /// <summary>
        /// 버프들 적용
        /// </summary>
        protected void CheckAppliedBuff()
        {
            // Ticks buffs once per frame unless dead.
            if (State == Enum.UNIT_STATE.DEAD) return;
            CheckAppliedBuff(buffs, true);
        }
        /// <summary>
        /// Advances each buff by the unit's scaled deltaTime.
        /// </summary>
        protected void CheckAppliedBuff(BuffList buffList, bool isBuff)
        {
            for (int j = 0; j < buffList.Count; ++j)
            {
                Buff buff = buffList[j];

                //틱 타임 처리
                if (buff.Desc.Period > 0f)
                {
                    // Periodic rows fire every Period; Type 2 rows damage this unit by the buff's
                    // value, with itself as sender. Adding Period back keeps the cadence: a period
                    // of 1 at -0.02 becomes 0.98.
                    buff.Period -= deltaTime * TimeScale;
                    if (buff.Period <= 0f)
                    {
                        if (buff.Desc.Type.Equals(2))
                        {
                            //데미지라면~
                            OnDamaged(buff.Apply, buff.Value, false, this, true);
                        }

                        buff.Period += buff.Desc.Period;
                    }
                }

                //묀가 있다.
                if (buff.Desc.ApplyTime > 0f)
                {
                    // Timed rows count Remain down. Stun, mutation and bind copy it into their
                    // timers, and mutation also takes its model index from ApplyValue. Rows
                    // without ApplyTime never expire here.
                    buff.Remain -= deltaTime * TimeScale;

                    //어플을
                    switch ((Enum.BUFF_TYPE)buff.Desc.Type)
                    {
                        //기절
                        case Enum.BUFF_TYPE.STUN:
                            stunTime = buff.Remain;
                            if (buff.Remain <= 0)
                            {
                                stunTime = 0f;
                            }
                            break;
                        //변이
                        case Enum.BUFF_TYPE.MUTATION:
                            mutationTime = buff.Remain;
                            if(mutationIdx != (int)buff.Desc.ApplyValue)
                            {
                                mutationIdx = (int)buff.Desc.ApplyValue;
                            }
                            if (buff.Remain <= 0)
                            {
                                mutationTime = 0f;
                            }
                            break;
                        //속박
                        case Enum.BUFF_TYPE.BIND:
                            bindTime = buff.Remain;
                            if (buff.Remain <= 0)
                            {
                                bindTime = 0f;
                            }
                            break;
                        case Enum.BUFF_TYPE.BUFF: break;
                        case Enum.BUFF_TYPE.DAMAGE: break;
                    }

                    bool bMax = false;
                    //묀가 끝났다.
                    if (buff.Remain <= 0f)
                    {
                        // An expired buff releases its effect and is removed. If it affected max
                        // HP, max HP is recomputed and current HP is clamped to it rather than
                        // shifted.
                        if (buff.Desc.StatType == 1 || buff.Desc.StatType == 16)
                            bMax = true;
                        //현재까지 참여하고 있던 이펙트가 있으면 반환한다.
                        if (null != buff.Effect)
                        {
                            Global.Manager.Resource.Release(buff.Effect);
                        }
                        // After RemoveAt the loop still advances j, so the entry that moved into
                        // this slot is visited on the next frame.
                        buffList.RemoveAt(j);
                        if (bMax)
                        {
                            BigInt.BigInteger h = manager.MaxHP(unit, buffs);
                            if (h < nowHp) nowHp = h;
                            maxHp = h;
                        }

                        //버프 UI처리
                        hpBar.ApplyBuffIcon();
                    }
                }
            }
        }
        #endregion [CheckAppliedBuff]
        #region [Trigger]
        /// <summary>
        /// Adjusts value with the rows of buffList whose StatType equals stats and whose Trigger 1
        /// condition holds on this unit's buffs: ApplyCalc 1 or 3 multiplies, 2 or 4 adds. In
        /// OnDamaged it runs on the hit unit, so that unit's buffs decide; crt 0.2 with an adding
        /// row of 0.1 becomes 0.3.
        /// </summary>
        protected float CalcTriggerBuff(float value, int stats, Table.Ganerate.BuffList buffList)
        {
            if (buffList == null) return value;

            for (int j = 0; j < buffList.Count; ++j)
            {
                TBL.Data.CBuff desc = buffList[j];
                if (desc.StatType != stats) continue;

                bool bApply = false;
                switch (desc.Trigger)
                {
                    case 1:
                        if (buffs.FindBuffGroup(desc.TriggerValue) >= 0) bApply = true;
                        break;
                }
                if (!bApply) continue;
                switch (desc.ApplyCalc)
                {
                    case 1:
                    case 3:
                        value *= desc.ApplyValue;
                        break;
                    case 2:
                    case 4:
                        value += desc.ApplyValue;
                        break;
                }

            }
            return value;
        }
		#endregion [Trigger]

		#region [ApplyNoneSkillBuff]
		/// <summary>
		/// 스킬과 무관한 버프를 부여한다.
		/// </summary>
		public void ApplyNoneSkillBuff(TBL.Data.CBuff cbuff, GameObject effGo = null)
		{
			// Adds a buff not tied to a skill, with skill ID 0 and level 1. It checks trigger and
			// overlap like ApplySkillBuff, but not target or buff type.
			try
			{
				if (cbuff.ByteBuffer == null) { return; }

				bool bMaxHP = false; //MaxHP가 변경된다

				TBL.Data.CBuff desc = cbuff;
				//Trigger에 조건이 있으면
				if (desc.Trigger > 0)
				{
					switch (desc.Trigger)
					{
						case 1:
							if (buffs.FindBuffGroup(desc.TriggerValue) < 0)
							{
								return;
							}
							break;
					}
				}

				//버프가 겹칠수 있는지 체크(동일 버프 ID)
				if (desc.Overlap == 0)
				{
					int count = buffs.FindAll(x =>
					{
						return (x.Desc.Index == desc.Index) && (x.Desc.SeqNo == desc.SeqNo);
					}).Count;
					if (count > 0)
					{
						var existingBuff = buffs.Find(x => (x.Desc.Index == desc.Index) && (x.Desc.SeqNo == desc.SeqNo));
						existingBuff.Remain = desc.ApplyTime;
						if (null != existingBuff.Effect)
						{
							var efxCtrl = existingBuff.Effect.GetComponent<EFXAttachment>();
							if (null != efxCtrl)
							{
								efxCtrl.ResetAccumTime();
								if (existingBuff.Desc.ApplyTime > 0) efxCtrl.fLifeTime = existingBuff.Desc.ApplyTime;
							}
						}
						return;
					}
				}

				Buff buff = Global.Pool.Buff.GetObject(null);
				buff.Init(desc, 0, 1);

				if (null == effGo)
				{
					if (!Table.Manager.Inst.Reader.Effects.ContainsKey(desc.Effect))
					{
						buff.Effect = null;
					}
					else
					{
						buff.Effect = ApplyEffectBuff(desc, Table.Manager.Inst.Reader.Effects[desc.Effect], Vector3.zero, null);
					}
				}
				else
				{
					buff.Effect = effGo;
				}

				buffs.Add(buff);
				if (!bMaxHP)
				{
					if (desc.StatType == 1 || desc.StatType == 16)
						bMaxHP = true;
				}
				hpBar.ApplyBuffIcon();
				if (bMaxHP)
				{
					BigInt.BigInteger maxHP = manager.MaxHP(unit, buffs);
					nowHp += (maxHP - maxHp);
					maxHp = maxHP;
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		#endregion [ApplyNoneSkillBuff]

		/// <summary>
		/// 대사 설정
		/// </summary>
		/// <param name="text"></param>
		public virtual void ShowDialogue(string text)
		{ //일단 대사 삭제
			// Replaces any current bubble with a new one above the unit, kept for the CONST
			// Dialogue_Sustain time. Its height is the desc Height × 1.5 × model scale + 0.4, so
			// Height 2 at scale 1 gives 3.4. Players get x -1 and enemies and helpers +1; other
			// groups get no message.
			if (null != dialogue)
			{
				pDialogue = null;
				Global.Manager.Resource.Release(dialogue, true);
			}
			dialogue = Global.Manager.Resource.LoadResource("UI/SpeechBubble", true);
			var SB = dialogue.GetComponent<DialogueText>();
			switch (unit.Group)
			{
				case Enum.UNIT_GROUP.PLAYER:
					SB.ShowMessage(text, goViewer,
						new Vector3(-1f, unit.Desc.Height * 1.5f * unit.Ani.Scale + 0.4f, 1f));
					break;
				case Enum.UNIT_GROUP.ENEMY:
				case Enum.UNIT_GROUP.HELPER:
					SB.ShowMessage(text, goViewer,
						new Vector3(1f, unit.Desc.Height * 1.5f * unit.Ani.Scale + 0.4f, 1f));
					break;
			}
			// GetNext advances this countdown, which releases the bubble when time runs out.
			pDialogue = BeginDialogue();
			dialogueTime = Table.Manager.Inst.Reader.CONST["Dialogue_Sustain"].Value;
		}

		/// <summary>
		/// 비활성화되는 대화창 리셋(_Dialog가 없어지도록)
		/// </summary>
		public void ResetDialogue()
		{
			// Stops the countdown and releases the bubble.
			if (null != dialogue)
			{
				pDialogue = null;
				Global.Manager.Resource.Release(dialogue, true);
			}
		}

		/// <summary>
		/// 레벨업 _by Buff
		/// </summary>
		public void OnLevelUp()
		{
			if (null == lvlUpTimeOut)
			{
				// Shows the level-up effect for two seconds; a repeat call within that time resets
				// the timer instead.
				lvlUpEffect = ApplyEffect(8004, Vector3.zero);
				lvlUpTimeOut = timers.AddTimer(2.0f, (a, b) =>
				{
					if (null != lvlUpEffect) Global.Manager.Resource.Release(lvlUpEffect);
					lvlUpTimeOut = null;
				}, null);
			}
			else
			{
				lvlUpTimeOut.SetTimer(2.0f);
			}
		}
		#endregion [캐릭터 정보 / UI]
		#endregion [Buff / Effect]

		#region [Etc..]
		#region [분노 상태]
		/// <summary>
		///  분노 상태인가?
		/// </summary>
		public bool RageMode
		{
			get { return bRageMode; }
		}
		/// <summary>
		/// 분노 상태 시간
		/// </summary>
		public float RageTime
		{
			get { return rageTime; }
		}

        #region [Rage Mode]
        /// <summary>
        /// 분노모드 진입
        /// <seealso cref="App.Game.Scenario"/>
        /// </summary>
        /// <param name="pTime"></param>
        public bool BeginRageMode(float pTime = 0f)
        {
            // Enters rage unless already raging or dead. The length is pTime if given, else CONST
            // RAGEMODE_DURATION plus the user's RAGE_TIME_UP shop buff, for example 10 + 5 = 15.
            // Rage is not entered when the rage effect cannot be made.
            if (bRageMode || State == Enum.UNIT_STATE.DEAD) return false;

            if (pTime == 0f)
            {
                rageTime = Table.Manager.Inst.Reader.CONST["RAGEMODE_DURATION"].Value;
                rageTime += Global.Data.User.ShopBuff[Enum.SHOP_BUFF.RAGE_TIME_UP];
            }
            else
            {
                rageTime = pTime;
            }
            int rageEffectIdx = (int)Table.Manager.Inst.Reader.CONST["RAGEMODE_EFFECT"].Value;
            rageEffect = ApplyEffect(Table.Manager.Inst.Reader.Effects[rageEffectIdx], Vector3.zero);
            if (null == rageEffect) return false;

            bRageMode = true;
            NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(20018));
            
            // All timers stop, the target is dropped, NextSkill picks the RageSkill and a search
            // runs. The state is then forced to MOVE, whatever the search chose.
            timers.CancelAllTimer(false);
            target = null;
            NextSkill();
            FindTarget(false);

            SetState(Enum.UNIT_STATE.MOVE);
            return true;
        }

        /// <summary>
        /// 분노 모드 종료 체크(update)
        /// </summary>
        protected void CheckEndRageMode()
        {
            // Scenario and planet modes end rage by the game mode's shared RemainRageTime; other
            // modes count the unit's own rageTime down by scaled deltaTime.
            if (!bRageMode) return;
            switch (manager.Mode)
            {
                case Enum.GAME_MODE.SCENARIO:
                    Game.Scenario sceRageMode = ((Game.Scenario)manager);
                    if (0 < sceRageMode.RemainRageTime) return;
                    break;
                case Enum.GAME_MODE.PLANET:
                    Game.Planet plaRageMode = ((Game.Planet)manager);
                    if (0 < plaRageMode.RemainRageTime) return;
                    break;
                default:
                    rageTime -= deltaTime * TimeScale;
                    if (0 < rageTime) return;
                    break;
            }
            rageTime = 0f;
            bRageMode = false;
            Global.Manager.Resource.Release(rageEffect, false);
        }

        /// <summary>
        /// 분노모드 리셋
        /// </summary>
        public void FreeRageMode()
        {
            // Ends rage at once and releases its effect.
            if (!bRageMode) return;

            rageTime = 0f;
            bRageMode = false;
            Global.Manager.Resource.Release(rageEffect, false);
        }
        #endregion [Rage Mode]
        #endregion 분노 상태
        /// <summary>
        /// Called when OnDeadEvent Callback
        /// </summary> 
        public virtual void OnDeadEvent(float duration)
        {
        }
        /// <summary>
        /// Called when OnAttackEndEvent Callback
        /// </summary> 
        public virtual void OnAttackEndEvent()
        {
        }
        /// <summary>
        /// Recomputes stats now, through the same method a timer callback would use.
        /// </summary>
        public void ResetStats()
        {
            ApplyGameStats(null, WaitTimer.eState.WORK);
        }
        /// <summary>
        /// 게임 스텟을 가져온다.
        /// </summary>
        public void ApplyGameStats(object param, WaitTimer.eState st)
        {
            // Forces a max HP recompute and shifts current HP by the difference, so 900 of 1000
            // becomes 700 of 800.
            BigInt.BigInteger oldMaxHp = maxHp;
            maxHp = (BigInt.BigInteger)0;
            BigInt.BigInteger newMaxHp = MaxHP;
            nowHp += (newMaxHp - oldMaxHp);
            waitEvt = null;
        }
        #region [Stun / Bind] 
        /// <summary>
        /// Stun countdown coroutine. It sets the STUN state and clip, then stunTime drops by
        /// TimeScale per one-second WaitForSeconds, so 2.5 at TimeScale 1 takes three waits.
        /// Afterwards the unit goes to IDLE unless dead, and the stun effect is ended or destroyed.
        /// </summary>
        protected virtual System.Collections.IEnumerator SetStun()
        {
            SetState(Enum.UNIT_STATE.STUN);
            SetAni(Enum.UNIT_ANI.STUN);
            yield return null;
            while (stunTime > 0f)
            {
                float deltaT = 1f * TimeScale;
                stunTime -= deltaT;
                yield return new WaitForSeconds(1f);
            }
            if (State != Enum.UNIT_STATE.DEAD) SetState(Enum.UNIT_STATE.IDLE);
            try
            {
                var efxCtrl = stunEffect.GetComponent<EFXAttachment>();
                if (null != efxCtrl) efxCtrl.End();
                else GameObject.Destroy(stunEffect);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Stun from an apply: Buff_Par[0] is the length and Buff_Par[1] the effect index. The
        /// countdown runs on GameManager.
        /// </summary>
        protected virtual void ApplyStun(ApplySkill apply)
        {
            SetState(Enum.UNIT_STATE.STUN);
            stunTime = apply.Buff_Par[0];
            stunEffect = ApplyEffect((int)apply.Buff_Par[1], Vector3.zero);
            GameManager.Inst.StartCoroutine(SetStun());
        }
        #endregion [Stun / Bind] 
        #region [Reset / Clear]
        /// <summary>
        /// 버프를 모두 제거
        /// <para>Free / FreeRageMode 에서 동일한 처리</para>
        /// </summary>
        protected void RemoveBuff()
        {
            // Clears the crowd-control timers and releases every buff's effect before emptying the
            // list.
            stunTime = 0;
            mutationTime = 0;
            bindTime = 0;
            for (int i = 0; i < buffs.Count; ++i)
            {
                if(null != buffs[i].Effect)
                {
                    Global.Manager.Resource.Release(buffs[i].Effect, false);
                }
            }
            buffs.Clear();
        }
        /// <summary>
        /// 이펙트를 모두 제거
        /// <para>Free 에서 동일한 처리</para>
        /// </summary>
        protected void RemoveEffect()
        {
            // Releases every tracked effect and empties the list.
            for (int i = 0; i < effects.Count; ++i)
            {
                Global.Manager.Resource.Release(effects[i], false);
            }
            effects.Clear();
        }
        #endregion [Reset / Clear]
		#region [Dialog]
		/// <summary>
		/// 설정된 시간동안 대사 표시
		/// </summary>
		/// <returns></returns>
		protected IEnumerator BeginDialogue()
		{
			// Counts dialogueTime down by scaled deltaTime, one step per frame, then releases the
			// bubble.
			while (dialogueTime > 0f)
			{
				yield return null;
				dialogueTime -= deltaTime * TimeScale;
			}
			Global.Manager.Resource.Release(dialogue, true);
			dialogue = null;
			yield return null;
		}
		#endregion [Dialog]

		#region [RunAway]
		/// <summary>
		/// 도망치는 상태
		/// </summary>
		/// <returns></returns>
		public virtual System.Collections.IEnumerator RunAway()
		{
			// Run-away coroutine: the unit faces +x and runs at 1.5 times the desc MOVSPD while
			// the RUN clip is current. After 5 units of scaled time the viewer is hidden. It ends
			// early when terminated or on an error. MOVSPD 2 with DeltaTime 0.02 moves 0.06 per
			// frame.
			float delayTime = 5f;
			LookAt(new Vector3(100f, 0, 0));
			SetAni(Enum.UNIT_ANI.RUN);
			bool bRun = true;
			while (bRun && !isTerminated)
			{
				yield return null;
				delayTime -= deltaTime * TimeScale;
				if (delayTime < 0)
				{
					goViewer.SetActive(false);
					break;
				}
				switch (aniNow)
				{
					case Enum.UNIT_ANI.RUN:
						try
						{
							float step = unit.Desc.MOVSPD * manager.DeltaTime * TimeScale * 1.5f;
							LookAt(new Vector3(100f, 0, 0));
							goViewer.transform.Translate(step, 0, 0);
						}
						catch (Exception ex)
						{
							bRun = false;
						}
						break;
				}
			}
			yield return null;
		}
		#endregion RunAway

		#region [Dance]
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		protected virtual System.Collections.IEnumerator BeginDance()
		{
			// The default dance finishes after one frame, so GetNext returns to normal logic.
			yield return null;
		}

		/// <summary>
		/// PC Dance 로직
		/// </summary>
		/// <returns></returns>
		protected virtual System.Collections.IEnumerator PCDance()
		{
			// Runs to a spot offset from the helper by GetNextDancePos for the unit's AirGround,
			// switches to DANCE once past it, and keeps yielding until the stage leaves DANCE.
			Vector3 next = manager.Helper.Position;
			float posX = next.x + manager.GetNextDancePos(unit.Desc.AirGround);

			LookAt(new Vector3(posX, 0, 0));
			SetAni(Enum.UNIT_ANI.RUN);			
			while (manager.State == Enum.STAGE_STATE.DANCE)
			{
				switch (aniNow)
				{
					case Enum.UNIT_ANI.RUN:
						int dir = posX < Position.x ? -1 : 1;
						float step = unit.Desc.MOVSPD * manager.DeltaTime * TimeScale * 1.5f;
						goViewer.transform.Translate(step * dir, 0, 0);

						if ((dir < 0 && Position.x < posX) || (dir > 0 && Position.x > posX))
						{
							SetAni(Enum.UNIT_ANI.DANCE, 0);
							dir = 1;
						}
						break;
				}
				yield return null;
			}
			yield return null;
		}
		#endregion [Dance]

		#region [Jump]
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		protected virtual System.Collections.IEnumerator BeginJump()
		{
			// Never finishes; while the stage is in JUMP the unit only yields.
			while (true)
            {
				yield return null;
            }
		}
        #endregion [Jump]
        #endregion [Etc..]
    }
}
