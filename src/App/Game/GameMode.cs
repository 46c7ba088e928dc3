using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Core.Utils;
using Core.BigInt;
using App.Data;
using App.Enum;
using App.Unit;
using TBL;
using TBL.Data;
using App.Net;

namespace App.Game
{
    public abstract class GameMode
    {
        public static int __idx = 0;

        #region Delegate
        public delegate void LoadDelegate(int stageNo);
        public delegate void EndDelegate(int stageNo, bool bClear, object argv = null);
        public delegate void ClearDelegate(int stageNo);
        public delegate void OffRewardDelegate();
        public delegate void PcDeadDelegatee(int idx);
        public delegate void PcSkillDelegatee(object sender, object argv = null);
        public delegate void SystemPopupDelegate(SYSTEMPOPUP_TYPE type, int param);
        public delegate void PCBattleEnterDelegate(int charIdx);
        #endregion

        #region Event
        public event LoadDelegate LoadEvent;
        public event EndDelegate EndEvent;
        public event ClearDelegate ClearEvent;
        public event OffRewardDelegate OffRewardEvent;
        public event PcDeadDelegatee PcDeadEvent;
        public event PcSkillDelegatee PcSkill;
        public event SystemPopupDelegate SystemPopup;
        public event PCBattleEnterDelegate PcBattleEnter;
        #endregion

        public int LastStageNo = 0;
        #region Network
        public abstract float HIT(Data.Unit unit, BuffList buffs = null);
        #endregion

        #region Member
        protected int dancePos = 0;
        protected int danceAirPos = 0;
        protected List<float> dancePosList = new List<float>() { 2f, -2f, 4f, -4f, 1f, -1f, 5f, -5f, 3f, -3f };
        protected List<float> danceAirPosList = new List<float>() { 5f, -5f };
        protected readonly GAME_MODE mode;
        protected bool isDanceStage = false;
        protected IEnumerator tick = null;
        protected float timeScale = 1f;
        protected bool bEnd = false;
        private List<BaseCtrl> addList = new List<BaseCtrl>();
        private List<BaseCtrl> delList = new List<BaseCtrl>();
        protected STAGE_STATE state = STAGE_STATE.IDLE;
        protected Vector3 goalX = Vector3.zero;
        protected float destX = 0f;
        protected float gameTTL = 0f;
        protected float deltaTime = 0f;

        protected bool ignoreTimeBuff = false;
        protected bool isTimeSkill = false;

        protected App.Unit.Helper helper = null;
        protected long leaderPetId = -1;
        protected App.Unit.Pet pet = null;
        protected int monLv = 1;
        protected int stageNo = 0;          // 스테이지 넘버
        protected int stageId = 0;          // 스테이지 아이디 (castle_stage 테이블)

        protected Core.Utils.WaitTimer.TimeOutDelegate readyEvt;

        protected float cameraTarget = 0;
        protected Transform camera = null;
        protected Camera mainCam = null;
        protected bool userSelfMove = false;
        protected float cameraWidth = 0f;

        protected MAIN_CAMERA_STATE cameraState = MAIN_CAMERA_STATE.MOVE;
        public float MinX;
        public float MaxX;

        protected GameObject jumpEffect = null;
        protected int npcNum = 0;

        public CtrlList ctrlList = new CtrlList();
        protected TimerList timers = new TimerList();

        private List<GameObject> gameEffects = new List<GameObject>();
        private StringBuilder calculateString = new StringBuilder();
        protected List<CachedCalcStat> cachedCalcStats = new List<CachedCalcStat>();
        public class CachedCalcStat
        {
            public BigInteger val;
            public float inc;
            public float lv;
            public BigInteger result;
        }

        private int tempHelperLvQuestReward = -1;
        private float tempHelperQuestRewardStat = -1f;
        private BigInteger tempQuestReward = BigInteger.Zero;

        private List<CachedLevelUpCost> cachedLevelUpCosts = new List<CachedLevelUpCost>();
        private StringBuilder levelUpCostString = new StringBuilder();
        public class CachedLevelUpCost
        {
            public int level;
            public STATS statType;
            public float statValue;
            public BigInteger result;
        }
        protected Background bg;
        protected AudioSource audio;

        protected bool bPause = false;
        protected float startTime = 0;
        protected Table.Ganerate.DialogueList pDialogueList = null;
        protected int dialgueIdx = 0;
        protected IEnumerator pDialogue = null;
        protected bool isRandomDialogue = false;
        #endregion

        public bool IsShowStill = false;

        public GameMode(GAME_MODE eMode)
        {
            State = STAGE_STATE.IDLE;

            mode = eMode;
            readyEvt = new Core.Utils.WaitTimer.TimeOutDelegate(OnReady);

            var obj = GameObject.Find("GameManager");
            if(obj != null)
            {
                this.bg = obj.AddComponent<Background>();
            }
        }

        public void OnLoad(int stageNo)
        {
            if (LoadEvent != null)
                LoadEvent(stageNo);

            goalX = new Vector3(100, 0, 0);

            if(IsTimeSkill == true)
            {
                TimeScale = Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_4"].Value;
            }
            else
            {
                if(IgnoreTimeBuff == true)
                {
                    if (TimeScale != 1f)
                        TimeScale = 1f;
                }
                else
                {
                    if (TimeScale != Global.Data.User.ShopBuff[SHOP_BUFF.TIME_SCALE_UP])
                        TimeScale = Global.Data.User.ShopBuff[SHOP_BUFF.TIME_SCALE_UP];

                    if (TimeScale == 1f)
                    {
                        var etr1 = Global.Data.User.IAPHistory.GetEnumerator();
                        var now = Global.Utils.ToLocalTime();
                        while(etr1.MoveNext() == true)
                        {
                            var pair = etr1.Current;
                            var iap = pair.Value;

                            if (iap.State != (int)IAP_STATE.Consumption)
                                continue;

                            if (Singleton<Table.Manager>.Inst.GenData.PeriodIap.ContainsKey(iap.ProuctId) == false)
                                continue;

                            if (now < iap.Date)
                            {
                                TimeScale = Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value;
                                break;
                            }
                        }
                        etr1.Dispose();
                    }
                }
            }
            if (Audio != null)
                Audio.volume = 1f;

            dancePos = 0;
            danceAirPos = 0;
        }

        public void OnEnd(int stageNo, bool bClear, object argv = null)
        {
            if (EndEvent != null)
                EndEvent(stageNo, bClear, argv);

            var pcList = GetUnitList(UNIT_GROUP.PLAYER);
            for(var i = 0; i < pcList.Count; i++)
            {
                pcList[i].OnGameEnd();
            }

            Global.Manager.Battle.Now.UnDragMoveCamera();

            cameraState = MAIN_CAMERA_STATE.MOVE;
        }

        public void OnClear(int stageNo)
        {
            if (ClearEvent != null)
                ClearEvent(stageNo);

            cameraState = MAIN_CAMERA_STATE.STOP;
        }

        public void OnOffReward()
        {
            try
            {
                if (OffRewardEvent != null)
                    OffRewardEvent();
            }
            catch(Exception)
            {
                return;
            }
        }

        public void OnPcDead(int idx)
        {
            if (PcDeadEvent != null)
                PcDeadEvent(idx);
        }

        public virtual void OnPcSkill(object sender, object argv = null)
        {
            if (PcSkill != null)
                PcSkill(sender, argv);
        }

        public void OnSystemPopup(SYSTEMPOPUP_TYPE type, int param)
        {
            SystemPopup(type, param);
        }

        public void OnPcBattleEnter(int charIdx)
        {
            PcBattleEnter(charIdx);
        }

        public GAME_MODE Mode { get { return this.mode; } }
        #region Calculate
        #region BaseStat
        public virtual BigInteger MaxHP(Data.Unit unit, int level = 0, int grade = 0)
        {
            level = (level > 0) ? level : unit.Level;
            grade = (grade > 0) ? grade : unit.Grade;

            var val = maxHp(unit, level, grade);
            return val;
        }

        public virtual BigInteger MaxHP(Data.Unit unit, BuffList buffs)
        {
            var level = GetLevel(unit, buffs);

            var val = maxHp(unit, level, unit.Grade);
            return buffs.ApplyBuff(val, (int)STATS.HP);
        }

        public virtual BigInteger MaxOffHP(Data.Unit unit)
        {
            var level = unit.Level + (int)unit.GameStats[STATS.LEVEL_UP];
            var val = maxHp(unit, level, unit.Grade);
            return val;
        }

        protected virtual BigInteger maxHp(Data.Unit unit, int level, int grade)
        {
            var hp = (BigInteger)(unit.Desc.HP + unit.GameStats[STATS.BASE_HP]);

            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                hp *= (BigInteger)unit.GetGradeParam(grade);
                hp *= (BigInteger)(1f + unit.GameStats[STATS.HP]);
                if (mode == GAME_MODE.DUNGEON)
                    level = 1;
            }

            return calculateByLevel(hp, unit.Desc.HP_inc, level - 1); 
        }

        public virtual BigInteger ATK(Data.Unit unit, int level = 0, int grade = 0)
        {
            level = (level > 0) ? level : unit.Level;
            grade = (grade > 0) ? grade : unit.Grade;
            var val = atk(unit, level, grade);
            return val;
        }

        public virtual BigInteger ATK(Data.Unit unit, BuffList buffs)
        {
            var level = GetLevel(unit, buffs);

            var val = atk(unit, level, unit.Grade);
            var app = buffs.ApplyBuff(val, (int)STATS.ATK);
            if(unit.Group == UNIT_GROUP.PLAYER && unit.GENERIC == UNIT_GENERIC.NPC_UNIT)
            {
                var npc = (Data.NPC)unit;
                var valueLevel = npc.ActiveSkill.Desc.ValueLevel * npc.ActiveSkill.Level;
                var plus = valueLevel;
                app *= (BigInteger)(1 + plus);
            }
            return app;
        }

        protected virtual BigInteger atk(Data.Unit unit, int level, int grade)
        {
            var bat = (BigInteger)(unit.Desc.ATK + unit.GameStats[STATS.BASE_ATK]);

            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                bat *= (BigInteger)unit.GetGradeParam(grade);
                bat *= (BigInteger)(1f + unit.GameStats[STATS.ATK]);
                if (mode == GAME_MODE.DUNGEON)
                    level = 1;

                //capsulekingdom 테이블 스탯으로만 보여야 하므로 level 1로 합니다.
                if (mode == GAME_MODE.CAPSULEKINGDOM)
                {
                    var game = Global.Manager.Battle.CapsuleKingdom;
                    if (game != null)
                    {
                        if (game.IsFixed)
                            level = 1;
                    }
                }
            }

            return calculateByLevel(bat, unit.Desc.ATT_inc, level - 1);
        }

        public virtual BigInteger DEF(Data.Unit unit, int level = 0, int grade = 0)
        {
            level = (level > 0) ? level : unit.Level;
            grade = (grade > 0) ? grade : unit.Grade;
            var val = def(unit, level, grade);
            return val;
        }

        public virtual BigInteger DEF(Data.Unit unit, BuffList buffs)
        {
            var level = GetLevel(unit, buffs);

            var val = def(unit, level, unit.Grade);
            return buffs.ApplyBuff(val, (int)STATS.DEF);
        }

        protected virtual BigInteger def(Data.Unit unit, int level, int grade)
        {
            var def = (BigInteger)(unit.Desc.DEF + unit.GameStats[STATS.BASE_DEF]);

            if (unit.Group == UNIT_GROUP.PLAYER)
            {
                def *= (BigInteger)unit.GetGradeParam(grade);
                def *= (BigInteger)(1f + unit.GameStats[STATS.DEF]);
                if (mode == GAME_MODE.DUNGEON)
                    level = 1;

                //capsulekingdom 테이블 스탯으로만 보여야 하므로 level 1로 합니다.
                if (mode == GAME_MODE.CAPSULEKINGDOM)
                {
                    var game = Global.Manager.Battle.CapsuleKingdom;
                    if (game != null)
                    {
                        if (game.IsFixed)
                            level = 1;
                    }
                }
            }

            return calculateByLevel(def, unit.Desc.DEF_inc, level - 1);
        }

        public virtual float CRIT(Data.Unit unit, int option = 0)
        {
            var crt = crit(unit, option);
            return crt;
        }

        public virtual float CRIT(Data.Unit unit, BuffList buffs, float evd)
        {
            var std = (BigInteger)crit(unit);
            var val = buffs.ApplyBuff(std, (int)STATS.CRIT).ToFloat();            
            return val - evd;
        }

        protected virtual float crit(Data.Unit unit, int option = 0)
        {
            float val = unit.Desc.CRIT;
            val += unit.GameStats[STATS.CRIT];

            if (mode != GAME_MODE.PVP)
            {
                if (unit.Group != UNIT_GROUP.PLAYER)
                {
                    if (unit.GameStats[STATS.CRIT] > 0)
                    {
#if DEV_PC
                        val = 0;
#endif
                    }
                }
            }

            return val;
        }

        public virtual float EVD_CRIT(Data.Unit unit, int option = 0)
        {
            var val = evd_crit(unit, option);
            return val;
        }

        public virtual float EVD_CRIT(Data.Unit unit, BuffList buffs)
        {
            var std = (BigInteger)evd_crit(unit, 0);
            return buffs.ApplyBuff(std, (int)STATS.EVD_CRIT).ToFloat();
        }

        protected virtual float evd_crit(Data.Unit unit, int option)
        {
            float val = unit.GameStats[STATS.EVD_CRIT];
            return val;
        }

        public virtual float CPOW(Data.Unit unit, int option = 0, BuffList buffs = null)
        {
            float val = unit.Desc.CPOW;
            val += unit.GameStats[STATS.CPOW];

            if(buffs != null && buffs.Count > 0)
            {
                val = buffs.ApplyBuff((BigInteger)val, (int)STATS.CPOW).ToFloat();
            }

            return val;
        }

        public virtual float CPOW_DEF(Data.Unit unit, int option = 0, BuffList buffs = null)
        {
            var std = unit.GameStats[STATS.CPOW_DEF];

            if(buffs != null && buffs.Count > 0)
            {
                var std_bi = new BigInteger(std);
                var val = buffs.ApplyBuff(std_bi, (int)STATS.CPOW_DEF).ToFloat();
                return val;
            }
            else
            {
                return unit.GameStats[STATS.CPOW_DEF];
            }
        }

        public virtual float CPOW_DEF(Data.Unit unit, BuffList buffs)
        {
            var std = unit.GameStats[STATS.CPOW_DEF];
            return buffs.ApplyBuff((BigInteger)std, (int)STATS.CPOW_DEF).ToFloat();
        }

        public virtual float DOD(Data.Unit unit, BuffList buffs = null)
        {
            float val = unit.Desc.DOD;
            val += unit.GameStats[STATS.DOD];
            if (buffs == null)
                return val;

            var std = new BigInteger(val);
            return buffs.ApplyBuff(std, (int)STATS.DOD).ToFloat();
        }

        public virtual float ATTDELAY(Data.Unit unit, int option = 0, BuffList buffs = null)
        {
            float val = unit.Desc.ATTDELAY;

            if (unit.Group != UNIT_GROUP.PLAYER)
                return val;

            val /= (1f + unit.GameStats[STATS.ATTDELAY]);

            if(buffs != null && buffs.Count > 0)
            {
                val = buffs.GetBuffValue((int)STATS.ATTDELAY, val);
            }

            if(val < unit.Desc.Max_ATTDELAY)
            {
                val = unit.Desc.Max_ATTDELAY;
            }

            return unit.Desc.ATTDELAY < val ? unit.Desc.ATTDELAY : val;
        }

        public virtual float MOVSPD(Data.Unit unit, int option = 0)
        {
            float val = unit.Desc.MOVSPD;

            if(unit.Group == UNIT_GROUP.PLAYER || unit.Group == UNIT_GROUP.HELPER)
            {
                val *= (1f + unit.GameStats[STATS.MOVSPD]);
            }

            return val;
        }
        #endregion

        #region SkillStat
        public virtual float SheepNightRate(Data.Unit unit, bool bPanelty = true)
        {
            return 0f;
        }

        public virtual int SheepNightGauage(Data.Unit unit, float pVal, bool bPanelty = true)
        {
            return 0;
        }
        public virtual float GamblerRate(Data.Unit unit, bool bPanelty = true)
        {
            return 0f;
        }

        public virtual float GamblerTime(Data.Unit unit, bool bPanelty = true)
        {
            return 0f;
        }
        #endregion
        #endregion

        #region Wrong Calculate
        protected virtual BigInteger calculateByLevel(BigInteger std, float val, float step, bool is_log = false)
        {
            if(val == 0f)
            {
                return 0;
            }
            if(is_log == false)
            {
                CachedCalcStat tempCalcStat = GetCachedCalcStat(std, val, step);
                if (tempCalcStat != null)
                {
                    return tempCalcStat.result;
                }
            }
            

            //새로운 계산공식을 사용할지 판단 api로 들어온 테이블값(int)이랑 해당 테이블 name1의 값(float?)이 소수단위까지 일치 하면 새로운 계산공식 사용
            bool isNewBalance = false;
            if (Singleton<Table.Manager>.Inst.Reader.CONST.ContainsKey("USE_NEW_FORMULA"))
            {
                int value = (int)Singleton<Table.Manager>.Inst.Reader.CONST["USE_NEW_FORMULA"].Value;
                if (value == 1) isNewBalance = true;
            }

            //계산식 변경할 시점에 스테이지 언락 체크해서 결과값 다르게 보이는것 방지하기위해 강제로 구계산식을 탑니다.
            if (isNewBalance == true && val != 1)
            {
                var newCalVal = GetCalculatedByLevelValueNew(std, val, step);

                if(is_log == false)
                {
                    AddCashedCalcStat(std, val, step, newCalVal);
                }

                return newCalVal;
            }

            var oldCalVal = GetCalculatedByLevelValueOld(std, val, step);
            if(is_log == false)
            {
                AddCashedCalcStat(std, val, step, oldCalVal);
            }

            return oldCalVal;
        }

        private BigInteger GetCalculatedByLevelValueOld(BigInteger std, float val, float step)
        {
            if (step < 20000)
            {
                var calVal_tempDouble = Math.Pow(val, step);
                return std * (BigInteger)calVal_tempDouble;
            }
            else if (step < 80000)
            {
                int half = (int)Math.Floor(step / 2f);
                float half2 = step - half;

                var calVal_tempbigInteger1 = new BigInteger(((BigInteger)Math.Pow(val, half)));
                var calVal_tempbigInteger2 = new BigInteger(((BigInteger)Math.Pow(val, half2)));

                return std * (calVal_tempbigInteger1 * calVal_tempbigInteger2);
            }
            else
            {
                var subCalc = new BigInteger(std);
                int calVal_first = (int)Math.Round(step / 30000f);
                int calVal_last = (int)Math.Floor(step / calVal_first);

                var calVal_tempbigInteger1 = new BigInteger(((BigInteger)Math.Pow(val, calVal_last)));

                for (int i = 0; i < calVal_first; i++)
                {
                    subCalc *= calVal_tempbigInteger1;
                }
                return subCalc;
            }
        }

        private BigInteger GetCalculatedByLevelValueNew(BigInteger std, float val, float step)
        {
            double tempCal = Math.Log(1000, val);
            double calVal_first = Math.Truncate(step / tempCal);
            double calVal_last = step % tempCal;
            if (step == 0)
            {
                calVal_first = 0;
                calVal_last = 0;
            }
            BigInteger calVal_tempbigInteger1 = std * (BigInteger)Math.Pow(val, calVal_last);
            var result = calVal_tempbigInteger1.ToString().Split('.');
            var calVal_2_left = result[0];

            calculateString.Length = 0;
            calculateString.Append(calVal_2_left);

            for (int i = 0; i < calVal_first; i++)
            {
                calculateString.Append("000");
            }
            BigInteger subCalcNew = new BigInteger((BigInteger)calculateString.ToString());
            return subCalcNew;
        }

        public void ResetCachedCalcStats()
        {
            if (cachedCalcStats.Count > 64)
            {
                cachedCalcStats.Clear();
            }
        }

        private CachedCalcStat GetCachedCalcStat(BigInteger std, float val, float step)
        {
            for (int i = 0; i < cachedCalcStats.Count; i ++)
            {
                if(cachedCalcStats[i].val == std 
                    && cachedCalcStats[i].inc == val
                    && cachedCalcStats[i].lv == step)
                {
                    return cachedCalcStats[i];
                }
            }
            return null;
        }

        private void AddCashedCalcStat(BigInteger std, float val, float step, BigInteger calcVal)
        {
            ResetCachedCalcStats();

            if (Mode == GAME_MODE.SCENARIO || Mode == GAME_MODE.PLANET)
            {
                //메인스테이지에서만 캐쉬에 쌓음... 전용던전에 사용될 수 있음
                //대부분 스냅샷인 account 값과 level, inc 식으로 만들어지는 bi 값으로 상품 스펙을 계산하는데
                //account에 캐쉬가 되기 때문에 메인 스테이지에서만 캐쉬를 쌓아서 문제 없음
                //하지만 기간던전이나 토벌전은 실시간 게임컨텐츠라 잦은 변화에 캐쉬가 꼬임, 어떤 계산이 정확한지 아무도 모름
                //분명한점은 문제가 무조건 생길테니까, 메인 스테이지에서만 캐쉬를 쌓아서 기간던전이나 토벌전에 캐쉬를 사용하지 못하게 함

                //우연히 val*num이 똑같게 만들어지는 기간던전수 * 4가 10000000이 넘지 않기 때문에 캐시 사용중,

                CachedCalcStat tempCalcStat = new CachedCalcStat();
                tempCalcStat.val = std;
                tempCalcStat.inc = val;
                tempCalcStat.lv = step;
                tempCalcStat.result = calcVal;
                cachedCalcStats.Add(tempCalcStat);
            }
        }
        #endregion

        public virtual void OnBossDead(int idx)
        {
        }

        public virtual void OnPcDead(App.Unit.PC pc)
        {
        }

        public virtual void PCLevelUpEvent(int charIdx, int level, int type)
        {
            if (helper != null && helper.Data.Idx == charIdx)
            {
                helper.OnLevelUp();
                helper.ResetStats();
            }
            else
            {
                var pc = (App.Unit.PC)ctrlList.GetPC(charIdx);
                if (pc == null)
                    return;

                pc.OnLevelUp();
                pc.ResetStats();
            }
        }

        public void PCGradeUpEvent(int charIdx, object param)
        {
            if (helper != null && helper.Data.Idx == charIdx)
            {
                helper.OnLevelUp();
                helper.ResetStats();
            }
            else
            {
                var pc = (App.Unit.PC)ctrlList.GetPC(charIdx);
                if (pc == null)
                    return;

                pc.ResetStats();
            }
        }

        public void PCSkillUpEvent(int charIdx, object param)
        {
            if (helper != null && helper.Data.Idx == charIdx)
            {
                helper.OnLevelUp();
                helper.ResetStats();
            }
            else
            {
                var pc = (App.Unit.PC)ctrlList.GetPC(charIdx);
                if (pc == null)
                    return;

                pc.ResetStats();
            }
        }

        public void PCWeaponSwapEvent(int charIdx, object param)
        {
            var pc = (App.Unit.PC)ctrlList.GetPC(charIdx);
            if (pc == null)
                return;

            pc.EquipWeapon((int)param);
        }

        public void UserAssetEvnet(ASSET type, BigInteger value)
        {
        }

        public void Next(float deltaTime)
        {
            this.deltaTime = deltaTime;
            if (tick == null)
                tick = GetNextTick();

            tick.MoveNext();

            timers.CheckTimeOut(deltaTime * TimeScale);
       }

        public bool IsEnd { get { return this.bEnd; } }

        public float GoalX { get { return goalX.x; } }
        public Vector3 Goal { get { return goalX; } }

        public void SetGoalX(float x)
        {
            goalX = new Vector3(x, 0, 0);
        }

        protected abstract IEnumerator GetNextTick();

        protected void Works()
        {
            try
            {
                float maxPosX = -100f;
                float camFocusPosX = -100;
                bool bRunAway = false;
                ctrlList.Units.Sort();

                int limit = ctrlList.Count;
                for (int i = 0; i < limit; i++)
                {
                    if (i >= ctrlList.Count)
                        continue;

                    BaseCtrl ctrl = ctrlList[i];

                    //전투 종료처리시에 value 개체들을 destroy 하는경우 
                    //next로 인해 ref null 에러가 발생하는 문제 때문에 <추가>
                    if (State != STAGE_STATE.BATTLE && State != STAGE_STATE.DANCE && State != STAGE_STATE.JUMP)
                        break;

                    ctrl.NextTick(DeltaTime);
                    if (ctrl.IsTerminated)
                        delList.Add(ctrl);

                    if (ctrl.GENERIC == UNIT_GENERIC.PC_UNIT)
                    {
                        var pc = (GameUnit)ctrl;
                        if (pc.IsCamFocus)
                            camFocusPosX = pc.Position.x;

                        if (pc.State != UNIT_STATE.RUN_AWAY)
                        {
                            if (maxPosX < pc.Position.x && !pc.Data.IsStandBy)                                
                                maxPosX = pc.Position.x;
                        }

                        bRunAway = pc.State == UNIT_STATE.RUN_AWAY;
                    }
                }

                while (delList.Count > 0)
                {
                    BaseCtrl ctrl = delList[0];

                    if (ctrl.GENERIC == UNIT_GENERIC.NPC_UNIT || ctrl.GENERIC == UNIT_GENERIC.PC_UNIT)
                    {
                        GameUnit unit = (GameUnit)ctrl;
                        if (ctrl.GENERIC == UNIT_GENERIC.PC_UNIT)
                            OnPcDead(unit.Data.Idx);
                        OnUnitDead(unit);
                    }

                    RemoveUnit(ctrl);
                    delList.RemoveAt(0);
                }

                while (addList.Count > 0)
                {
                    BaseCtrl ctrl = addList[0];

                    switch ((UNIT_GENERIC)(ctrl.GENERIC - (int)ctrl.GENERIC % 100))
                    {
                        case UNIT_GENERIC.GAME_UNIT:
                            ctrlList.AddUnit((GameUnit)ctrl);
                            break;
                        case UNIT_GENERIC.SUB_UNIT:
                            ctrlList.Add(ctrl);
                            break;
                    }

                    addList.RemoveAt(0);
                }

                if (camFocusPosX != -100)
                    maxPosX = camFocusPosX;

                if (State == STAGE_STATE.DANCE && helper != null)
                    maxPosX = helper.Position.x;

                if (State == STAGE_STATE.JUMP)
                {
                    return;
                }

                if (maxPosX > -100)
                {
                    //メインプレイヤーの位置、カメラを動かす
                    MoveCamera(maxPosX);
                }

                if (State == STAGE_STATE.DANCE || State == STAGE_STATE.JUMP || bRunAway == true)
                    return;

                CheckClear();
            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        public STAGE_STATE State
        {
            get { return state; }
            set
            {
                if (state == value)
                    return;

                STAGE_STATE prevState = state;
                state = value;
                OnChangeState(prevState, state);
            }
        }

        protected virtual void OnChangeState(STAGE_STATE prevState, STAGE_STATE nextState)
        {
            if (!Global.Manager.UI.Panel.Control.ContainsKey(UI_PANEL.MAIN_PANEL))
                return;
            var panel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];

            if (nextState == STAGE_STATE.JUMP)
            {
                Core.Utils.Singleton<GameEventManager>.Inst.DispatchEventWithoutData(CALL_EVENT_TYPE.JUMP_RETURNPANEL_STATE_ON);
            }
            else if (prevState == STAGE_STATE.JUMP)
            {
                panel.ResetReturnBtn();
                Core.Utils.Singleton<GameEventManager>.Inst.DispatchEventWithoutData(CALL_EVENT_TYPE.JUMP_RETURNPANEL_STATE_ON);
            }
        }

        #region Battle
        protected void CheckClear()
        {
            if (bEnd)
                return;

            bool clearEnemy = CheckClearGroup(UNIT_GROUP.ENEMY, UNIT_GENERIC.NPC_UNIT);
            bool clearPlayer = CheckClearGroup(UNIT_GROUP.PLAYER, UNIT_GENERIC.PC_UNIT);
            if (!clearEnemy && !clearPlayer)
                return;

            // 전투지역인지 검사 (턴발생, 전투종료)
            if (Helper != null && Helper.GainBonus && isDanceStage == false)
            {
                Core.Utils.AppLogger.Debug("GameMode.CheckClear. STAGE_STATE.DANCE");
                State = STAGE_STATE.DANCE;
            }
            else
            {
                bEnd = true;
                OnBattleEnd(!clearPlayer);
            }
        }

        public void StageEnd(bool bForce = false)
        {
            // 토벌전은 쓰지 않음
            if (mode == GAME_MODE.RAID || mode == GAME_MODE.CAPSULEKINGDOM || mode == GAME_MODE.DEFENSE)
                return;

            if (!bEnd && !bForce)
                return;

            if (STAGE_STATE.END <= State)
                return;

            // 캠페인, 행성 캠페인 - 전투졍 끝나더라도 다이얼로그가 나온 후에 바로 종료하기 때문에 지연적용
            if (mode == GAME_MODE.SCENARIO || mode == GAME_MODE.PLANET)
            {
                if (Global.Manager.Battle.Now.Dialogue != null)
                    return;
            }

            State = STAGE_STATE.WAIT;

            timers.AddTimer(0.5f, delegate (object param, Core.Utils.WaitTimer.eState st) {
                State = STAGE_STATE.END;
            }, null);
        }

        public virtual void RunAway()
        {
        }

        protected bool CheckClearGroup(UNIT_GROUP eGrp, UNIT_GENERIC eGeneric)
        {
            try
            {
                if (!ctrlList.Map.ContainsKey(eGrp))
                    return true;

                int count = 0;
                UnitList group = ctrlList.Map[eGrp];
                for (int i = 0; i < group.Count; i++)
                {
                    GameUnit ctrl = group[i];
                    if (Global.Manager.Battle.Now.Mode == GAME_MODE.DEFENSE)
                    {
                        if (eGrp != UNIT_GROUP.ENEMY)
                        {
                            if (ctrl.Data.IsStandBy == true)
                                continue;
                        }
                    }
                    else
                    {
                        if (ctrl.Data.IsStandBy == true)
                            continue;
                    }
                    if (eGrp == UNIT_GROUP.ENEMY)
                    {
                        if (ctrl.GENERIC == UNIT_GENERIC.NPC_UNIT)
                            ++count;
                    }
                    if (eGrp == UNIT_GROUP.PLAYER)
                    {
                        if (ctrl.GENERIC == eGeneric)
                            ++count;
                    }
                }
                return count == 0;
            }
            catch (System.Exception)
            {
            }

            return true;
        }

        public virtual void LoadForce(int stageNo, bool bOffMove = false)
        {
        }

        public void ResetGameTTL()
        {
            gameTTL = 60f;
        }

        public float DeltaTime { get { return deltaTime; } }

        protected void SetTimeScale(float value)
        {
            if (timeScale == value)
                return;

            timeScale = value;

            for (int i = 0; i < ctrlList.Count; i++)
            {
                BaseCtrl unit = ctrlList[i];
                unit.SetTimeScale(timeScale);
            }
        }

        #region TimeScale
        public float TimeScale { get { return this.timeScale; } set { SetTimeScale(value); } }

        public bool IgnoreTimeBuff {
            get { return ignoreTimeBuff; }
            set
            {
                ignoreTimeBuff = value;
                if (ignoreTimeBuff == true)
                {
                    TimeScale = 1f;
                }
                else
                {
                    if (TimeScale != Global.Data.User.ShopBuff[SHOP_BUFF.TIME_SCALE_UP])
                        TimeScale = Global.Data.User.ShopBuff[SHOP_BUFF.TIME_SCALE_UP];

                    if (TimeScale == 1f)
                    {
                        var etr1 = Global.Data.User.IAPHistory.GetEnumerator();
                        var now = Global.Utils.ToLocalTime();
                        while (etr1.MoveNext() == true)
                        {
                            var pair = etr1.Current;
                            var iap = pair.Value;

                            if (iap.State != (int)IAP_STATE.Consumption)
                                continue;

                            if (Singleton<Table.Manager>.Inst.GenData.PeriodIap.ContainsKey(iap.ProuctId) == false)
                                continue;

                            if (now < iap.Date)
                            {
                                TimeScale = Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value;
                                break;
                            }
                        }
                        etr1.Dispose();
                    }
                }
            }
        }

        public bool IsTimeSkill {
            get { return isTimeSkill;  }
            set
            {
                isTimeSkill = value;
                if (isTimeSkill == true)
                {
                    TimeScale = Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_4"].Value;
                    Global.Manager.UI.Data.GameSpeed.GetSpeed();
                }
                else
                {
                    if (ignoreTimeBuff == true)
                    {
                        TimeScale = 1f;
                    }
                    else
                    {
                        if (TimeScale != Global.Data.User.ShopBuff[SHOP_BUFF.TIME_SCALE_UP])
                            TimeScale = Global.Data.User.ShopBuff[SHOP_BUFF.TIME_SCALE_UP];

                        if (TimeScale == 1f)
                        {
                            var etr1 = Global.Data.User.IAPHistory.GetEnumerator();
                            var now = Global.Utils.ToLocalTime();
                            while (etr1.MoveNext() == true)
                            {
                                var pair = etr1.Current;
                                var iap = pair.Value;

                                if (iap.State != (int)IAP_STATE.Consumption)
                                    continue;

                                if (Singleton<Table.Manager>.Inst.GenData.PeriodIap.ContainsKey(iap.ProuctId) == false)
                                    continue;

                                if (now < iap.Date)
                                {
                                    TimeScale = Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value;
                                    break;
                                }
                            }
                            etr1.Dispose();
                        }
                    }
                }
            }
        }

        public App.Unit.Helper Helper { get { return helper; } }        
        protected virtual void InitHelper()
        {
            if (Global.Data.User.Helper == null)
                return;

            // 길드원 - 퀘스트
            if (helper == null)
            {
                helper = (App.Unit.Helper)Global.Pool.Helper.GetObject();
                helper.Init(Global.Data.User.Helper, this);

                ctrlList.Add(helper);
                helper.SetAni(UNIT_ANI.IDLE);

                Global.Data.User.OnAddUnit(Global.Data.User.Helper.Idx, (int)GAME_MODE.HELPER_WITH);
            }
            else
                helper.Reset();

            // 펫
            var petData = Global.Data.User.GetLeaderPet();
            if (pet != null)
            {
                if (petData != null)
                {
                    if (leaderPetId == petData.PetId)
                        pet.Reset();
                    else
                    {
                        // 오프라인 보상을 지급받은적이 있어 새로 펫을 등록해야한다면
                        // 예전 펫은 지우고 등록
                        RemoveUnit(pet);
                        leaderPetId = petData.PetId;

                        pet = (App.Unit.Pet)Global.Pool.Pet.GetObject();
                        pet.Init(petData, this);
                        ctrlList.Add(pet);
                        pet.SetAni(UNIT_ANI.IDLE);
                    }
                }
            }
            else
            {
                if (petData != null)
                {
                    leaderPetId = petData.PetId;
                    pet = (App.Unit.Pet)Global.Pool.Pet.GetObject();
                    pet.Init(petData, this);
                    ctrlList.Add(pet);
                    pet.SetAni(UNIT_ANI.IDLE);
                }
            }
        }

        public void InitHelperOnly()
        {
            if (Global.Data.User.Helper == null)
                return;

            // 길드원 - 퀘스트
            if (helper == null)
            {
                helper = (App.Unit.Helper)Global.Pool.Helper.GetObject();
                helper.Init(Global.Data.User.Helper, this);

                ctrlList.Add(helper);
                helper.SetAni(UNIT_ANI.IDLE);

                Global.Data.User.OnAddUnit(Global.Data.User.Helper.Idx, (int)GAME_MODE.HELPER_WITH);
            }
            else
                helper.Reset();
        }

        public bool IsBonusStage { get { return helper != null && helper.GainBonus; } }
        #endregion

        public UnitList GetUnitList(UNIT_GROUP eGrp)
        {
            if (!ctrlList.Map.ContainsKey(eGrp))
                return null;

            return ctrlList.Map[eGrp];
        }

        public int GetUnitCount(UNIT_GROUP eGrp)
        {
            if (!ctrlList.Map.ContainsKey(eGrp))
                throw new System.Exception(string.Format("__not_existed_map. grp:{0}", eGrp));

            int count = 0;
            UnitList list = ctrlList.Map[eGrp];
            for (int i = 0; i < list.Count; i++)
            {
                GameUnit unit = list[i];
                if (unit.State == UNIT_STATE.DEAD)
                    continue;

                ++count;
            }

            return count;
        }

        public GameUnit GetUnit(int idx)
        {
            if (!ctrlList.Map.ContainsKey(UNIT_GROUP.PLAYER))
                return null;

            var units = ctrlList.Map[UNIT_GROUP.PLAYER];
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].Data.Idx == idx)
                    return units[i];
            }

            return null;
        }

        public void ClearWithoutPC(bool bGameEnd = true)
        {
            var removeTarget = new List<BaseCtrl>();
            for (int i = 0; i < ctrlList.Count; i++)
            {
                var ctrl = ctrlList[i];
                if(ctrl.GENERIC == UNIT_GENERIC.PC_UNIT || ctrl.GENERIC == UNIT_GENERIC.HELP_UNIT || ctrl.GENERIC == UNIT_GENERIC.PET_UNIT)
                {
                    var pc = (GameUnit)ctrl;
                    if (!pc.Data.IsStandBy)
                        continue;
                }
                else if(!bGameEnd)
                {
                    if (ctrl.GENERIC == UNIT_GENERIC.SUMMON_UNIT)
                    {
                        var summon = (Summon)ctrl;
                        if (summon.Data.Group == UNIT_GROUP.PLAYER)
                            continue;
                    }                    
                }

                removeTarget.Add(ctrl);
            }

            while (removeTarget.Count > 0)
            {
                var ctrl = removeTarget[0];
                RemoveUnit(ctrl);
                removeTarget.RemoveAt(0);
            }
        }

        public void RemoveAll()
        {
            while (ctrlList.Count > 0)
            {
                BaseCtrl ctrl = ctrlList[0];
                RemoveUnit(ctrl);
            }
        }

        protected void RemoveUnit(BaseCtrl ctrl)
        {
            try
            {
                ctrl.Free();
                UNIT_GENERIC eGen = ctrl.GENERIC;
                if (mode == GAME_MODE.PVP && eGen == UNIT_GENERIC.NPC_UNIT)
                    eGen = UNIT_GENERIC.PC_UNIT;

                switch (eGen)
                {
                    case UNIT_GENERIC.PC_UNIT:
                        {
                            App.Unit.PC pc = (App.Unit.PC)ctrl;
                            pc.FreeRageMode();
                            Global.Pool.ReleasePC(pc);
                            ctrlList.DelUnit((GameUnit)ctrl);
                            break;
                        }
                    case UNIT_GENERIC.NPC_UNIT:
                    {
                            if (mode == GAME_MODE.RAID || mode == GAME_MODE.CAPSULEKINGDOM)
                            {
                                App.Unit.PC pc = (App.Unit.PC)ctrl;
                                pc.FreeRageMode();
                                pc.DestoryGameObject(); //npc는 Free하면서 destory하지만 PC는 destory가 race로 push back 하기 때문에 destory가 필요함

                                ctrlList.DelUnit((GameUnit)ctrl);
                            }
                            else
                            {
                                Global.Pool.NPC.ReleaseObject((App.Unit.NPC)ctrl);
                                ctrlList.DelUnit((GameUnit)ctrl);
                            }
                        }
                        break;
                    case UNIT_GENERIC.SUMMON_UNIT:
                        {
                            Global.Pool.ReleaseSummon((Summon)ctrl);
                            ctrlList.DelUnit((GameUnit)ctrl);
                        }
                        break;
                    case UNIT_GENERIC.HELP_UNIT:
                        {
                            Global.Pool.Helper.ReleaseObject((App.Unit.Helper)ctrl);
                            ctrlList.Remove(ctrl);
                        }
                        break;
                    case UNIT_GENERIC.PROJECTILE:
                        {
                            ctrl.CleanUp();
                            Global.Pool.Projectile.ReleaseObject((App.Unit.Projectile)ctrl);
                            ctrlList.Remove(ctrl);
                        }
                        break;
                    case UNIT_GENERIC.PET_UNIT:
                        {
                            Global.Pool.Pet.ReleaseObject((App.Unit.Pet)ctrl);
                            ctrlList.Remove(ctrl);
                        }
                        break;
                    default:
                        ctrlList.Remove(ctrl);
                        break;
                }
            }
            catch (Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        #region Summon

        public Summon AddSummon(GameUnit parent, int monId, int spawnIdx = 0)
        {
            // 클래스 생성
            Summon summon = Global.Pool.AllocSummon(monId);

            // 초기화
            summon.Init(parent, monId, this, spawnIdx);

            // 개체 등록용 삽입
            addList.Add(summon);
            return summon;
        }
        #endregion
        public void AddProjectile(GameUnit sender, int idx, int count  = 0)
        {
            App.Unit.Projectile projectile = Global.Pool.Projectile.GetObject();
            projectile.Init(this, sender, idx, count);

            addList.Add(projectile);
        }

        public int MonLv { get { return monLv; } }

        public int StageNo { get { return this.stageNo; } }

        public int StageId { get { return this.stageId; } }

        protected virtual void OnReady(object sender, WaitTimer.eState st)
        {
            State = STAGE_STATE.BATTLE;
        }

        protected void CheckEnablePC()
        {
            UnitList list = GetUnitList(UNIT_GROUP.PLAYER);
            bool bRemoved = false;
            do
            {
                bRemoved = false;
                for (int i = 0; i < list.Count; i++)
                {
                    GameUnit unit = list[i];
                    if(Global.Data.User.PC.ContainsKey(unit.Data.Idx) == false)
                    {
                        RemoveUnit(unit);
                        bRemoved = true;
                        break;
                    }
                }
            } while (bRemoved);
        }
        #endregion

        #region Camera 
        public float CameraTarget { get { return this.cameraTarget; } }

        public Vector3 CameraPos { get { return camera.position; } }

        public UnityEngine.Camera Camera { get { return mainCam; } }

        public void SetCamera(Transform camera)
        {
            this.camera = camera;
            mainCam = this.camera.GetComponent<UnityEngine.Camera>();
            cameraWidth = mainCam.orthographicSize * (float)Screen.width / (float)Screen.height * 2f + 1f;
            MinX = -9.3f;
            MaxX = Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_MAP_LENGTH_1"].Value - cameraWidth;
        }

        public void MoveCamera(float posX, bool bInstance = false)
        {
            if (camera == null || Mode == GAME_MODE.PVP || Mode == GAME_MODE.RAID || Mode == GAME_MODE.CAPSULEKINGDOM || Mode == GAME_MODE.DEFENSE)
                return;
            if (userSelfMove == true)
            {
                return;
            }

            cameraTarget = posX;

            float cameraHalf = cameraWidth / 2f;
            float min = MinX;
            float max = MaxX;

            if (posX < min + cameraHalf)
                posX = min + cameraHalf;

            if (posX > max)
                posX = max;

            if (bInstance == true)
            {
                Vector3 pos = new Vector3(posX, camera.transform.position.y, camera.transform.position.z);
                camera.transform.position = pos;
            }
            else
            {
                int dir = (posX < camera.transform.position.x) ? -1 : 1;
                float dist = Mathf.Abs(camera.transform.position.x - posX);
                if (dist < 0.2f)
                    return;

                float factor = 0f;
                factor = Singleton<Table.Manager>.Inst.Reader.CONST["Camera_Idle_Speed"].Value;

                float move = Mathf.Ceil(dist / factor) * Time.deltaTime * dir;
                camera.transform.Translate(move, 0, 0);
                bg.BgMove(move);
            }
        }
        public void DragMoveCamera(float moveSpeed)
        {
            if (camera == null)
            {
                return;
            }
            userSelfMove = true;
            float mapLength = Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_MAP_LENGTH_1"].Value;
            float posX = camera.transform.position.x + moveSpeed;
            if (posX >= mapLength - cameraWidth * 1.4 || posX <= -(cameraWidth / 2))
            {
                return;
            }

            camera.transform.Translate(moveSpeed, 0, 0);

            bg.BgMove(moveSpeed);
        }
        public void UnDragMoveCamera()
        {
            if (camera == null)
            {
                return;
            }

            userSelfMove = false;
        }
        #endregion

        public int GetUnitPos(GameUnit self)
        {
            return ctrlList.Units.IndexOf(self);
        }

        /// <summary>
        /// 타겟팅
        /// </summary>
        public GameUnit FindUnit(GameUnit self)
        {
            var targetOrder = ctrlList.Units.IndexOf(self);
            if (targetOrder < 0)
            {
                throw new System.Exception("something is wrong...");
            }

            GameUnit selectTarget = null;

            var checkNum = 0;
            var start = targetOrder;
            var frontPos = targetOrder;
            var backPos = targetOrder;

            do
            {
                GameUnit frontUnit = null;
                GameUnit backUnit = null;

                if (++frontPos < ctrlList.Units.Count)
                {
                    frontUnit = ctrlList.Units[frontPos];
                    if (CheckInPoolUnit(self, frontUnit) == false)
                    {
                        frontUnit = null;
                    }
                }
                if (--backPos >= 0)
                {
                    backUnit = ctrlList.Units[backPos];
                    if (CheckInPoolUnit(self, backUnit) == false)
                    {
                        backUnit = null;
                    }
                }

                GameUnit enableUnit = null;
                if (frontUnit != null && backUnit != null)
                {
                    int frontUnitChecked = 0;
                    int backUnitChecked = 0;

                    if (self.NowSkill.ApplySkill.Target.Count > 0)
                    {
                        frontUnitChecked = CheckInFavoriteUnit(self, frontUnit);
                        backUnitChecked = CheckInFavoriteUnit(self, backUnit);
                    }
                    if (frontUnitChecked == backUnitChecked)
                    {
                        float frontDistance = Mathf.Abs(self.Position.x - frontUnit.Position.x);
                        float backDistance = Mathf.Abs(self.Position.x - backUnit.Position.x);
                        enableUnit = (frontDistance < backDistance) ? frontUnit : backUnit;
                    }
                    else
                    {
                        enableUnit = frontUnitChecked < backUnitChecked ? backUnit : frontUnit;
                    }
                }
                else
                {
                    enableUnit = frontUnit != null ? frontUnit : backUnit;
                }

                if (enableUnit == null)
                    continue;

                if (selectTarget == null)
                    selectTarget = enableUnit;

                if (self.NowSkill.ApplySkill.Target.Count < 1)
                    break;

                int checkedResult = CheckInFavoriteUnit(self, enableUnit);
                if (checkedResult == 0 || checkNum == checkedResult)
                    continue;

                if (checkNum < checkedResult)
                {
                    checkNum = checkedResult;
                    selectTarget = enableUnit;

                    if (checkNum == 3)
                    {
                        break;
                    }
                }                

            } while (frontPos < ctrlList.Units.Count || backPos > 0);

            return selectTarget;
        }

        /// <summary>
        /// 타겟팅
        /// </summary>
        public GameUnit FindUnit(GameUnit self, int orderCount)
        {
            orderCount--;

            var targetOrder = ctrlList.Units.IndexOf(self);
            if (targetOrder < 0)
            {
                throw new System.Exception("something is wrong...");
            }

            var targetDistances = new Dictionary<float, GameUnit>();
            var keys = new List<float>();

            for (int i = 0; i < ctrlList.Units.Count; i++)
            {
                GameUnit ctrl = ctrlList.Units[i];
                if(CheckInPoolUnit(self, ctrl) == false)
                {
                    continue;
                }

                float distance = Mathf.Abs(self.Position.x - ctrl.Position.x);
                if(keys.Contains(distance) == false)
                    keys.Add(distance);

                if(targetDistances.ContainsKey(distance) == false)
                    targetDistances.Add(distance, ctrl);
            }

            if (targetDistances.Count == 0)
                return null;

            if (orderCount >= targetDistances.Count)
                orderCount = targetDistances.Count - 1;

            keys.Sort();

            GameUnit target = null;
            targetDistances.TryGetValue(keys[orderCount], out target);

            if (target == null)
            {
                var etr1 = targetDistances.GetEnumerator();
                while(etr1.MoveNext() == true)
                {
                    target = etr1.Current.Value;
                    break;
                }
            }

            return target;
        }

        #region Effect

        public void AddEffect(GameObject effect)
        {
            gameEffects.Add(effect);
        }

        public void ClearEffect()
        {
            try
            {
            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }
        }
        #endregion

        #region Targetting
        protected bool CheckInPoolUnit(GameUnit self, GameUnit unit)
        {
            if (unit.Data.IsStandBy == true)
            {
                return false;
            }

            if (unit.State == UNIT_STATE.DEAD || unit.Data.Group != self.AttackGroup)
            {
                return false;
            }

            if (self.NowSkill.ApplySkill.AirGround.IndexOf(unit.Data.Desc.AirGround) < 0)
            {
                return false;
            }

            var distance = Mathf.Abs(unit.Position.x - self.Position.x);
            if (self.NowSkill.Desc.Detect < distance)
            {
                return false;
            }

            return true;
        }

        protected int CheckInFavoriteUnit(GameUnit self, GameUnit unit)
        {
            for (var i = 0; i < self.NowSkill.ApplySkill.Target.Count; i++)
            {
                var skillType = self.NowSkill.ApplySkill.Target[i];
                if (unit.Data.Desc.Type == skillType)
                {
                    return 3;
                }

                var unitType2 = skillType % 100;
                if ((int)unit.Data.Desc.Type2 == unitType2)
                {
                    return 1;
                }

                if ((int)unit.Data.Desc.Type1 == skillType - unitType2)
                {
                    return 2;
                }
            }

            return 0;
        }
        #endregion
        protected int GetLevel(Data.Unit unit, BuffList buffs)
        {
            int level = unit.Level;

            if (Mode == GAME_MODE.SCENARIO || Mode == GAME_MODE.PLANET)
            {
                if(unit.IsStandBy)
                {
                    level = Helper.Data.Level;
                }
            }

            //buff
            var result = buffs.ApplyBuff(level, (int)STATS.LEVEL_UP);
            if (unit.Group != UNIT_GROUP.PLAYER)
                return result;

            var dm = (int)unit.GameStats[STATS.LEVEL_UP];
            var shopBuff = (int)Global.Data.User.ShopBuff[SHOP_BUFF.CHAR_LVL_UP];
            if (Mode == GAME_MODE.PLANET)
                shopBuff = 0;

            return result + dm + shopBuff;
        }

        public int RageCount
        {
            get
            {
                if (!Global.Data.User.IsLoaded)
                    return 0;
                return GetRageCount();
            }
        }

        protected virtual int GetRageCount()
        {
            return 0;
        }

        public float RageGuage
        {
            get
            {
                if (!Global.Data.User.IsLoaded)
                    return 0;
                return GetRageGuage();
            }
        }

        protected virtual float GetRageGuage()
        {
            return 0;
        }

        public virtual void BeginRageMode(GameUnit unit)
        {
        }

        public virtual void SetRageCount(int count)
        {
        }

        #region Jump

        public bool IsJumping { get { return jumpEffect != null; } }

        public GameObject StageJump(GameUnit sender)
        {
            if(Global.Manager.Battle.Now.Mode == GAME_MODE.SCENARIO)
            {
                var scenarioGameMode = Global.Manager.Battle.Scenario;
                if(scenarioGameMode != null)
                {
                    scenarioGameMode.RemoveJumpStartingStagesFx();
                }
            }
            
            try
            {
                Bg.Active = false;
                if (Singleton<Table.Manager>.Inst.Reader.Effects.ContainsKey(9108))
                {
                    //점프 스킬 사운드
                    NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(10010));

                    var tbl = Singleton<Table.Manager>.Inst.Reader.Effects[9108];

                    Vector3 campos = camera.position;
                    campos.x = 0;
                    camera.position = campos;

                    jumpEffect = sender.ApplyEffect(tbl, CameraPos, obj => OnJumpEnd());

                    var effectPoint1 = jumpEffect.transform.Find("point1");
                    var effectPoint2 = jumpEffect.transform.Find("point2");

                    effectPoint1.transform.position = new Vector3(-3, effectPoint1.transform.position.y, effectPoint1.transform.position.z);
                    effectPoint2.transform.position = new Vector3(-6, effectPoint2.transform.position.y, effectPoint2.transform.position.z);

                    var pcList = GetUnitList(UNIT_GROUP.PLAYER);

                    float posX = CameraPos.x - 4f;
                    var vTarget = new Vector3(100f, 0f, 0f);
                    for (int i = 0; i < pcList.Count; i++)
                    {
                        var pc = pcList[i];

                        if (pc.Data.IsStandBy && pc.Data.Idx != 1007)
                        {
                            var temp = pc.Position;
                            pc.Viewer.transform.position = new Vector3(-20, temp.y, temp.z);
                            continue;
                        }

                        var tempPos = pc.Viewer.transform.position;
                        pc.Viewer.transform.position = new Vector3(posX, tempPos.y, tempPos.z);
                        if (pc.Data.Idx == 1007)
                        {
                            pc.Viewer.transform.SetParent(effectPoint1);
                        }
                        else
                        {
                            pc.Viewer.transform.SetParent(effectPoint2);
                        }
                        pc.SetAni(UNIT_ANI.SHEEP_NIGHT_JUMP);
                        posX -= 1;

                        pc.LookAt(vTarget);
                    }
                    if (Helper != null)
                    {
                        var helper = Helper;
                        var tempPos = helper.Viewer.transform.position;
                        helper.Viewer.transform.position = new Vector3(posX, tempPos.y, tempPos.z);
                        helper.Viewer.transform.SetParent(effectPoint2);
                        helper.SetAni(UNIT_ANI.RUNAWAY);

                        helper.LookAt(vTarget);
                    }

                    if (pet != null)
                    {
                        var petitem = pet;
                        var tempPos = petitem.Viewer.transform.position;

                        petitem.Viewer.transform.position = new Vector3(posX - 0.5f, tempPos.y, tempPos.z);
                        petitem.Viewer.transform.SetParent(effectPoint2);
                        petitem.SetAni(UNIT_ANI.RUNAWAY);

                        petitem.LookAt(vTarget);
                    }
                }
            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }

            return jumpEffect;
        }

        protected virtual void OnJumpEnd()
        {
            try
            {
                if (GameOption.Bgm)
                    Audio.volume = 1f;

                Bg.Active = true;

                var pcList = GetUnitList(UNIT_GROUP.PLAYER);
                for (int i = 0; i < pcList.Count; i++)
                {
                    var pc = pcList[i];
                    pc.SetAni(UNIT_ANI.IDLE);

                    pc.Viewer.transform.SetParent(Global.Manager.Scene.GoPool.transform);

                    var tempPos = pc.Viewer.transform.position;
                    pc.Viewer.transform.position = new Vector3(-20, tempPos.y, tempPos.z);
                }

                if (Helper != null)
                {
                    Helper.Viewer.transform.SetParent(Global.Manager.Scene.GoPool.transform);
                    Helper.SetAni(UNIT_ANI.IDLE);

                    var tempPos = Helper.Viewer.transform.position;
                    Helper.Viewer.transform.position = new Vector3(-20, tempPos.y, tempPos.z);
                }

                if (pet != null)
                {
                    pet.Viewer.transform.SetParent(Global.Manager.Scene.GoPool.transform);
                    pet.SetAni(UNIT_ANI.IDLE);

                    var tempPos = pet.Viewer.transform.position;
                    pet.Viewer.transform.position = new Vector3(-20.5f, tempPos.y, tempPos.z);

                }

                if (jumpEffect != null)
                {
                    Global.Manager.Resource.Release(jumpEffect);
                    jumpEffect = null;
                }

                LastStageNo = Global.Data.User.Stage;

                LoadForce(Global.Data.User.Stage);
            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }
        }
        #endregion

        public int NpcNum { get { return npcNum; } }

        protected virtual void OnUnitDead(GameUnit unit)
        {
        }

        protected virtual void OnBattleEnd(bool pcWin)
        {
            try
            {
                if (!pcWin)
                {
                    timers.AddTimer(1f, delegate (object param, Core.Utils.WaitTimer.eState st) {
                        ClearWithoutPC();
                        State = STAGE_STATE.FAIL;
                    }, null);
                }
                else
                {
                    goalX = new Vector3(cameraTarget + destX, 0, 0);
                    OnClear(stageNo);

                    if (isRandomDialogue)
                    {
                        if (helper != null)
                        {
                            helper.ResetDialogue();
                        }
                        var pcList = GetUnitList(UNIT_GROUP.PLAYER);
                        for (int i = 0; i < pcList.Count; i++)
                        {
                            var pc = pcList[i];
                            pc.ResetDialogue();
                        }
                    }
                }

                EFXAttachment.ClearActiveList();

                ArrageGameObject(Global.Manager.Scene.GoLocal);
            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        protected void ArrageGameObject(GameObject parent)
        {
            try
            {
                if (parent == null)
                    return;

                foreach (Transform child in parent.transform)
                {
                    try
                    {
                        var obj = child.gameObject;
                        var efx = obj.GetComponent<EFXAttachment>();
                        if (efx != null)
                            continue;

                        if (!Global.Manager.Resource.Release(obj))
                            UnityEngine.Object.Destroy(obj);
                    }
                    catch (System.Exception e)
                    {
                        AppLogger.OnException(e);
                    }
                }

            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        protected CStageReward GetReward(int no)
        {
            if (!Singleton<Table.Manager>.Inst.GenData.StageReward.ContainsKey(no))
                return new CStageReward();

            var targets = Singleton<Table.Manager>.Inst.GenData.StageReward[no];

            CStageReward obj = new CStageReward();
            int anyMode = -1;
            for (int i = 0; i < targets.Count; i++)
            {
                obj = targets[i];
                
                if (obj.Reborn == (int)REBORN_REWARD.DEFAULT && anyMode == -1)
                    anyMode = i;

                if (targets[i].Reborn == Global.Data.User.ScenarioReborn.count)
                    anyMode = i;
            }

            if (anyMode < 0)
                return new CStageReward();

            return targets[anyMode];
        }

        protected CPlanetStageReward GetPlanetReward(int no)
        {
            if (!Singleton<Table.Manager>.Inst.GenData.PlanetStageReward.ContainsKey(no))
                return new CPlanetStageReward();

            var targets = Singleton<Table.Manager>.Inst.GenData.PlanetStageReward[no];

            CPlanetStageReward obj = new CPlanetStageReward();
            int anyMode = -1;
            for (int i = 0; i < targets.Count; i++)
            {
                obj = targets[i];

                if (obj.Reborn == (int)REBORN_REWARD.DEFAULT && anyMode == -1)
                    anyMode = i;

                if (targets[i].Reborn == Global.Data.User.Reborn.count)
                    anyMode = i;
            }

            if (anyMode < 0)
                return new CPlanetStageReward();

            return targets[anyMode];
        }

        public Background Bg { get { return this.bg; } }

        public AudioSource Audio { get { return audio; } set { audio = value; } }

        public bool IsPause { get { return bPause; } }
        public void Pause()
        {
            bPause = true;
            for (int i = 0; i < ctrlList.Count; i ++)
            {
                BaseCtrl unit = ctrlList[i];
                unit.SetTimeScale(0);
            }
        }

        public void Resume()
        {
            bPause = false;
            for (int i = 0; i < ctrlList.Count; i ++)
            {
                BaseCtrl unit = ctrlList[i];
                unit.SetTimeScale(timeScale);
            }
        }

        #region Dialogue
        public IEnumerator Dialogue { get { return this.pDialogue; } }

        protected virtual void CheckLoadStage()
        {
            startTime = 0;
            pDialogueList = null;
        }

        protected IEnumerator BeginDialogue()
        {
            bool isPause = false;

            while (pDialogueList != null && dialgueIdx < pDialogueList.Count)
            {
                if (bEnd && isRandomDialogue)
                {
                    isPause = true;
                    break;
                }

                startTime += deltaTime * TimeScale;
                yield return null;

                if (pDialogueList == null)
                    break;

                if (startTime < pDialogueList[dialgueIdx].Time)
                    continue;

                var data = pDialogueList[dialgueIdx];
                if (data.CharacterID > 0)
                {
                    GameUnit unit = (GameUnit)ctrlList.GetPC(data.CharacterID);
                    if (unit == null && helper != null)
                    {
                        if (helper.Data.Idx == data.CharacterID)
                        {
                            unit = helper;
                        }
                    }

                    if (unit != null)
                    {
                        unit.ShowDialogue(data.Dialogue);
                    }
                }
                if (data.MonsterID > 0)
                {
                    UnitList list = GetUnitList(UNIT_GROUP.ENEMY);
                    int order = 1;
                    for (int i = 0; i < list.Count; i++)
                    {
                        GameUnit unit = list[i];
                        if (unit.Data.Idx != data.MonsterID)
                            continue;
                        if (data.MonsterNumber != order++)
                            continue;

                        unit.ShowDialogue(data.Dialogue);
                        break;
                    }
                }

                dialgueIdx++;
            }

            if (isPause == false)
            {
                isRandomDialogue = false;
                pDialogue = null;
            }
        }
        #endregion
        public float GetNextDancePos(UNIT_TYPE_AIRGROUND airground)
        {
            if(airground == UNIT_TYPE_AIRGROUND.AIR)
            {
                if (dancePos == dancePosList.Count)
                    dancePos = 0;
                if (danceAirPos == danceAirPosList.Count)
                    danceAirPos = 0;
                ++dancePos;
                return danceAirPosList[danceAirPos++];
            }
            if (dancePos == dancePosList.Count)
                dancePos = 0;
            return dancePosList[dancePos++];
        }

        public virtual BigInteger RebornReward(bool isDoubleReward, bool x10Buff = false)
        {
            return RebornReward(Global.Data.User.NowMax, isDoubleReward, x10Buff);
        }

        public virtual BigInteger RebornReward(int stage, bool isDoubleReward, bool x10Buff = false)
        {
            return 0;
        }

        public BigInteger QuestReward
        {
            get
            {
                if (Global.Data.User.Helper == null)
                    return 0f;
                if (helper == null)
                    InitHelper();

                int helperLv = Global.Data.User.Helper.Level;

                App.Data.PC petData =  Helper.Data as App.Data.Helper;
                var helperStat = petData.GameStats[STATS.QUEST_REWARD] + 1f;

                BigInteger result = BigInteger.Zero;
                if (helperLv == tempHelperLvQuestReward
                    && tempHelperQuestRewardStat == helperStat)
                {
                    result = tempQuestReward;
                }
                else {
                    var stdReward = Singleton<Table.Manager>.Inst.GetQuestReward(Global.Data.User.Helper.Level);            // lv값으로 최초장소에 보상.
                    var calcReward = stdReward * (BigInteger)helperStat;

                    result = calcReward;

                    tempHelperLvQuestReward = helperLv;
                    tempHelperQuestRewardStat = helperStat;
                    tempQuestReward = calcReward;
                }

                return result;
            }
        }

        public BigInteger StageGainGolds()
        {
            BigInteger std = (BigInteger)(Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_REWARD_BASE"].Value + 
                Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_REWARD_PAR1"].Value * stageNo);
            BigInteger inc = 0;

            if (Global.Data.User.Helper != null)
            {
                inc = (QuestReward / (BigInteger)QuestCoolTime) * (BigInteger)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_REWARD_PAR2"].Value;
            }

            return (std > inc) ? std : inc;
        }


        public float QuestCoolTime
        {
            get
            {
                if (Global.Data.User.Helper == null)
                    return 0f;
                float coolTime = (float)Singleton<Table.Manager>.Inst.GetQuestCoolTime(Global.Data.User.Helper.Level);
                float shopDanceTime = (int)Global.Data.User.ShopBuff[SHOP_BUFF.DANCE_TIME_DOWN];
                float addDanceTime = Global.Data.User.Helper.GameStats[STATS.QUEST_TIME];
                coolTime -= shopDanceTime;
                coolTime -= addDanceTime;
                coolTime = coolTime < 1 ? 1 : coolTime;
                return coolTime;
            }
        }

        public BigInteger GetOffDoubleCost()
        {
            return Global.Data.OffRewards.doubleCost;
        }

        public void JumpOffReward()
        {
            try
            {
                var all = GetUnitList(UNIT_GROUP.PLAYER);

                GameUnit findPC = null;
                foreach (var pc in all)
                {
                    if (pc.Data.Idx == (int)HERO.HERO03)
                    {
                        findPC = pc;
                        findPC.SetAni(UNIT_ANI.SHEEP_NIGHT_JUMP);
                        break;
                    }
                }
                ClearWithoutPC(false);
                State = STAGE_STATE.JUMP;
                if (GameOption.Bgm)
                    Audio.volume = 0f;

                StageJump(findPC == null ? all[0] : findPC);
            }
            catch (System.Exception e)
            {
                AppLogger.OnException(e);
            }
        }

        public int MaxEnableLv
        {
            get
            {
                try
                {
                    float limit = Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_PROGRESS_PAR2"].Value;

                    var onlyMGUnlockPercent = Global.Data.User.GetGameStats(0).account[STATS.OFF_LIMIT];
                    limit += onlyMGUnlockPercent;

                    if (limit > 1f)
                        limit = 1f;

                    var result = Mathf.RoundToInt(Global.Data.User.MaxLv * limit);
                    if (result < 1)
                        result = 1;

                    backupMaxLv = result;
                    return result;
                }
                catch (System.Exception e)
                {
                    AppLogger.OnException(e);

                    return backupMaxLv;
                }
            }
        }

        int backupMaxLv = 0;

        #region Calculate

        public BigInteger GetLevelUpCost(int idx, int level)
        {
            var stat = (idx == (int)OPER.OPER03) ? STATS.AMOUNT_GENERAL_LVUP : STATS.AMOUNT_CHAR_LVUP;
            var value = Global.Manager.UI.Data.Unit[idx].GetGameStatValue(stat);

            CachedLevelUpCost tempCost = GetCachedLevelUpCost(level, stat, value);
            if (tempCost != null)
            {
                return tempCost.result;
            }
            else
            {
                levelUpCostString.Length = 0;
                if (idx == (int)OPER.OPER03)
                    levelUpCostString.Append((Singleton<Table.Manager>.Inst.GetNeedHelperLvlUpCost(level)));
                else
                    levelUpCostString.Append((Singleton<Table.Manager>.Inst.GetNeedCharLvlUpCost(level)));

                levelUpCostString.Append("00");
                var result = new BigInteger((BigInteger)levelUpCostString.ToString());

                var subDm = Mathf.RoundToInt((1f + value) * 100);

                var dm = result / (BigInteger)subDm;

                if (dm == (BigInteger)"0")
                    dm = (BigInteger)"1";

                AddCachedLevelUpCost(level, stat, value, dm);
                return dm;
            }
        }

        private CachedLevelUpCost GetCachedLevelUpCost(int level, STATS statType, float stat)
        {
            for (int i = 0; i < cachedLevelUpCosts.Count; i ++)
            {
                if(cachedLevelUpCosts[i].level == level 
                    && cachedLevelUpCosts[i].statType == statType 
                    && cachedLevelUpCosts[i].statValue == stat)
                {
                    return cachedLevelUpCosts[i];
                }
            }
            return null;
        }

        private void AddCachedLevelUpCost(int _level, STATS _statType, float _stat, BigInteger _result)
        {
            if (cachedLevelUpCosts.Count > 64)
            {
                cachedLevelUpCosts.Clear();
            }

            CachedLevelUpCost tempLevelUpCost = new CachedLevelUpCost();
            tempLevelUpCost.level = _level;
            tempLevelUpCost.statType = _statType;
            tempLevelUpCost.statValue = _stat;
            tempLevelUpCost.result = _result;

            cachedLevelUpCosts.Add(tempLevelUpCost);
        }
        #endregion
    }
}
