/*
 * Drives the battle HUD: the player's gold and diamond totals, the stage number and a strip
 * showing progress through the current stage cycle, the three-slot rage meter, a row of utility
 * buttons gated by reborn count, and the notification dots on those buttons. Init looks up the
 * button transforms and builds the stage strip once, then rebuilds the icon helpers and calls
 * SetData, which refreshes every display and rebinds click handlers. FixedUpdate polls the running
 * battle so the rage meter follows it without events. Every button click goes through
 * EventController, which picks a handler by the clicked GameObject's name. Other code pushes later
 * changes through the public setters such as SetStageInfo, SetRushStageInfo, UpdateAsset and the
 * Notify and Set...Notify methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Table;
using DG.Tweening;
using TBL;
using App.Net;
using Core;
using Core.Utils;
using App.Enum;
using Core.BigInt;

/// <summary>
/// Most members read the button transforms and stageDP that Init assigns, so Init must have run
/// before SetData, SetStageInfo, CheckDisplay or any Notify method is called.
/// </summary>
public class AssetPanel : BasePanel
{
    #region STAGE ROOT
    [SerializeField]
    private GameObject container;
    [SerializeField]
    private GameObject normalStageSet;
    [SerializeField]
    private GameObject macroStageSet;
    [SerializeField]
    private UILabel labelNormalStage;
    [SerializeField]
    private UILabel labelMacroStage1;
    [SerializeField]
    private UILabel labelMacroStage2;
    public UILabel gold;
    public UILabel cash;
    public GameObject accouontIconGrp;
    public GameObject planetIconGrp;
    public AccountIcon accountIcon;
    public PlanetIcon planetIcon;
    public GameObject weaponSelectGrp;
    public GameObject rageGrp;
    protected Transform rageBtnGrp;
    public GameObject StageGrp;
    public GameObject StageInfoGrp;
    public GameObject RushStageScale1;
    public GameObject RushStageScale2;
    public UILabel RushStageText;
    public GameObject StageDpGrp;
    public StageDP stageDP;
    public GameObject utilGrp;
    public GameObject tfGoogleGrp;
    public Transform diaPlusBtn;

    protected Transform optionBtn;
    protected Transform achiBtn;
    protected Transform googleBtn;
    protected Transform postBtn;
    protected Transform communityBtn;
    protected Transform rankBtn;
    protected Transform eventBtn;
    protected Transform blackoutBtn;
    protected Transform startdashBtn;
    public GameObject leftAnchorPivotObject;

    private static Dictionary<string, int> ais;

    public StartDashAlarmPanel TipAlarmGrp;

    /// <summary>
    /// Builds the stage-cycle strip by cloning template children into containers, then shows the
    /// current position in the cycle with lit points, connecting lines, a sword marker on the
    /// current point and a big or small boss marker on the last point.
    /// </summary>
    public class StageDP
    {
        protected GameObject root;
        Dictionary<string, Transform> childTFs;
        protected int maxStage;
        protected GameObject swordIcon;
        protected GameObject bossIcon;
        protected GameObject smallBassIcon;

        public StageDP(GameObject stageDpGrp)
        {
            // The children of the inner "LineGrp" are indexed by name. Every later lookup by key
            // throws if a child is missing, and Add throws if two children share a name.
            root = stageDpGrp.transform.Find("LineGrp").gameObject;
            // This is the number of stages in one cycle, which is also the number of points
            // SetLine creates.
            maxStage = (int)Singleton<Table.Manager>.Inst.Reader.CONST["STAGE_CYCLE_COUNT"].Value;
            childTFs = new Dictionary<string, Transform>();
            foreach (Transform tf in root.transform)
            {
                childTFs.Add(tf.name, tf);
            }
            // SetBg and SetLine run only here. The strip is built once per StageDP, which is why
            // Init creates StageDP only on its first pass.
            SetBg();
            SetLine();
        }

        public void SetStageNo(int stageNo)
        {
            // Maps any stage number onto 1..maxStage, with an exact multiple mapping to the last
            // point. With maxStage 10, stage 23 gives 3 and stage 20 gives 10.
            var stage = (stageNo % maxStage);
            stage = stage == 0 ? maxStage : stage;

            var lineTF = childTFs["LineGrp"];

            foreach (Transform pointTF in lineTF)
            {
                // Point names are the numbers SetLine assigned, so Convert parses them back to
                // positions. Any other child name here would throw.
                int idx = Convert.ToInt32(pointTF.name);
                if (stage >= idx)
                {
                    pointTF.Find("Point").gameObject.SetActive(true);
                }
                else
                {
                    pointTF.Find("Point").gameObject.SetActive(false);
                }

                if (stage > idx)
                {
                    pointTF.Find("Line").gameObject.SetActive(true);
                }
                else
                {
                    pointTF.Find("Line").gameObject.SetActive(false);
                }

                if (stage == idx)
                {
                    CheckSwordIcon(pointTF);
                }

                // Runs once per pass, on point "1". SetLine creates the points in ascending order,
                // so this normally comes before the last point's sword check, which reads the boss
                // icons fetched here.
                if (idx == 1)
                {
                    CheckBossIcon(stageNo);
                }
            }
        }

        protected void CheckBossIcon(int stageNo)
        {
            // Integer arithmetic gives the end of the following cycle boundary. With maxStage 10,
            // stage 23 gives 33/10*10 = 30. Stage 20 also gives 30, because 30/10*10 = 30.
            int nextBossNo = (stageNo + maxStage) / maxStage * maxStage;

            // Both boss icons are fetched together on the first call and kept. After that they
            // live under the last point, not in childTFs' parent.
            if (bossIcon == null)
            {
                bossIcon = childTFs["BossIcon"].gameObject;
                smallBassIcon = childTFs["SmallBossIcon"].gameObject;
            }
            // The boss marker always sits on the last point, which is named after maxStage.
            Transform boosStage = childTFs["LineGrp"].Find(maxStage.ToString());
            smallBassIcon.SetActive(false);
            bossIcon.SetActive(false);

            switch (GetBossSize(nextBossNo))
            {
                case "Big":
                    bossIcon.transform.parent = boosStage;
                    bossIcon.transform.position = boosStage.position;
                    bossIcon.SetActive(true);
                    break;
                default:
                    smallBassIcon.transform.parent = boosStage;
                    smallBassIcon.transform.position = boosStage.position;
                    smallBassIcon.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// The sword marker is fetched and activated once, then reparented to the current point on
        /// every call. On the last point it replaces the boss marker, which is hidden.
        /// </summary>
        protected void CheckSwordIcon(Transform tf)
        {
            if (swordIcon == null)
            {
                swordIcon = childTFs["SwordIcon"].gameObject;
                swordIcon.SetActive(true);
            }
            if (Convert.ToInt32(tf.name) == maxStage)
            {
                bossIcon.SetActive(false);
                smallBassIcon.SetActive(false);
            }
            swordIcon.transform.parent = tf;
            swordIcon.transform.position = tf.transform.position;
        }

        /// <summary>
        /// Lays out maxStage background pieces: Start, maxStage-2 Mid pieces, and End. With
        /// maxStage 10 that is Start, Mid1 to Mid8, and End. Any exception is printed and
        /// swallowed, so a missing template leaves a partial background instead of failing the
        /// constructor.
        /// </summary>
        protected void SetBg()
        {
            try
            {
                LoadItem(childTFs["BgGrp"].gameObject, childTFs["BgStart"].gameObject, "Start");

                for (int i = 0; i < maxStage - 2; i++)
                {
                    LoadItem(childTFs["BgGrp"].gameObject, childTFs["BgMid"].gameObject, "Mid" + (i + 1));
                }

                var endBG = LoadItem(childTFs["BgGrp"].gameObject, childTFs["BgEnd"].gameObject, "End");
                endBG.transform.rotation = new Quaternion(0, 0, 180, 0);
                // UIGrid positions the clones only when Reposition runs, so it comes after all
                // pieces are added.
                childTFs["BgGrp"].GetComponent<UIGrid>().Reposition();
            }
            catch (Exception e)
            {
                print(e.Message);
            }
        }

        /// <summary>
        /// Names the clones "1" to maxStage. These are the names SetStageNo parses and
        /// CheckBossIcon finds by maxStage.
        /// </summary>
        protected void SetLine()
        {
            for (int i = 0; i < maxStage; i++)
            {
                LoadItem(childTFs["LineGrp"].gameObject, childTFs["Line"].gameObject, (i + 1).ToString());
            }
            childTFs["LineGrp"].GetComponent<UIGrid>().Reposition();
        }


        /// <summary>
        /// Returns "Big" when the stage has a StageRewardDesc entry, or a StageReward row with a
        /// non-zero BoxID whose Reborn is -1 or equals the user's current reborn count. Every other
        /// case, including a stage absent from both tables, returns "Small".
        /// </summary>
        protected string GetBossSize(int stageNo)
        {
            if (Singleton<Table.Manager>.Inst.GenData.StageRewardDesc.ContainsKey(stageNo))
            {
                return "Big";
            }
            else if (Singleton<Table.Manager>.Inst.GenData.StageReward.ContainsKey(stageNo))
            {
                var datas = Singleton<Table.Manager>.Inst.GenData.StageReward[stageNo];

                for (int i = 0; i < datas.Count; i++)
                {
                    if (datas[i].BoxID != 0 && datas[i].Reborn == -1)
                    {
                        return "Big";
                    }
                    if (datas[i].BoxID != 0 && datas[i].Reborn == Global.Data.User.ScenarioReborn.count)
                    {
                        return "Big";
                    }
                }
                return "Small";
            }
            else
            {
                return "Small";
            }
        }

        /// <summary>
        /// NGUITools.AddChild instantiates a copy of the template under parent. The copy is
        /// activated and renamed, and the template itself is left unchanged.
        /// </summary>
        protected GameObject LoadItem(GameObject parent, GameObject child, string name)
        {
            var tf = NGUITools.AddChild(parent, child);
            tf.SetActive(true);
            tf.name = name;
            return tf;
        }
    }

    /// <summary>
    /// Shows party level and account icon and background, and is visible only while no planet is
    /// being played. PlanetIcon uses the opposite test, so exactly one of the two is active after
    /// both Init calls.
    /// </summary>
    public class AccountIcon
    {
        protected GameObject root;
        UILabel level;
        UISprite accountIcon;
        UISprite accountBg;

        public AccountIcon(GameObject obj)
        {
            root = obj;
            accountIcon = root.transform.Find("Icon").GetComponent<UISprite>();
            level = root.transform.Find("LevelGrp").Find("Label").GetComponent<UILabel>();
            accountBg = root.transform.Find("Bg").GetComponent<UISprite>();

            Init();
        }

        public void Init()
        {
            SetAcountLevel();
            SetAccountIcon();
            // Init can be called again to refresh the level, sprites and visibility from current
            // user data.
            root.gameObject.SetActive(!Global.Data.User.IsPlayingPlanet);
        }

        protected void SetAcountLevel()
        {
            level.text = Global.Data.User.PartyLv.ToString();
        }

        protected void SetAccountIcon()
        {
            accountIcon.spriteName = Global.Manager.UI.Data.GetAccountIcon();
            accountBg.spriteName = Global.Manager.UI.Data.GetAccountBg();
        }
    }

    public class PlanetIcon
    {
        protected GameObject root;
        UISprite planetIcon;

        public PlanetIcon(GameObject obj)
        {
            root = obj;
            planetIcon = root.transform.Find("Icon").GetComponent<UISprite>();

            Init();
        }

        public void Init()
        {
            SetPlanetIcon();
            root.gameObject.SetActive(Global.Data.User.IsPlayingPlanet);
        }

        protected void SetPlanetIcon()
        {
            // Outside planet play the sprite is left as it was. The root is hidden in that case
            // anyway.
            if (Global.Data.User.IsPlayingPlanet)
            {
                var planetData = Singleton<Table.Manager>.Inst.Reader.Planet[Global.Data.User.CurrentPlanetIndex];
                planetIcon.spriteName = planetData.IconName;
            }
        }
    }

    #endregion

    #region STAGE Rage
    [SerializeField]
    private UISprite[] rageFills;
    [SerializeField]
    private UISprite[] rageIcons;
    public EFUIPartclePlay rushSatgePartcle;
    #endregion

    #region Stage Common Methotds
    /// <summary>
    /// Reads Battle.Now every physics step and pushes its rage count and gauge into the meter.
    /// </summary>
    public void FixedUpdate()
    {
        SetRageInfo(Global.Manager.Battle.Now.RageCount, Global.Manager.Battle.Now.RageGuage);
    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        // A null postBtn marks the first Init. Lookups and the StageDP build run only once, so
        // repeated Init calls don't duplicate the generated line points.
        if (postBtn == null)
        {
            // Sets the panel type once alongside the one-time lookups. Everything after the if
            // block runs on every Init.
            panelType = PANEL_TYPE.SUB_PAGE;
            stageDP = new StageDP(StageDpGrp);

            if (tfGoogleGrp != null)
            {
                googleBtn = tfGoogleGrp.transform.Find("GoogleBtnGrp");
            }
            postBtn = utilGrp.transform.Find("PostBtnGrp");
            optionBtn = utilGrp.transform.Find("OptionBtnGrp");
            achiBtn = utilGrp.transform.Find("AchiBtnGrp");
            rageBtnGrp = rageGrp.transform.Find("RageBtnGrp");
            communityBtn = utilGrp.transform.Find("CommunityBtnGrp");
            rankBtn = utilGrp.transform.Find("RankBtnGrp");
            eventBtn = utilGrp.transform.Find("EventBtnGrp");
            blackoutBtn = utilGrp.transform.Find("BlackoutBtnGrp");
            startdashBtn = utilGrp.transform.Find("StartDashBtnGrp");
        }

        // The icon helpers are recreated on each Init, so they re-read user data such as level,
        // icons and planet state.
        accountIcon = new AccountIcon(accouontIconGrp);
        planetIcon = new PlanetIcon(planetIconGrp);
        SetScreenResolution();
        SetData();

        SetTipAlarm();
    }

    /// <summary>
    /// The achievement dot is cleared first so SetAchiNotify below decides its final state. The
    /// Google button stays hidden except on the test, dev and qa branches.
    /// </summary>
    public void SetData()
    {
        if (googleBtn != null) googleBtn.gameObject.SetActive(false);
        NotifyAchienement(false, false);

        if (googleBtn != null && (Global.Info.Branch == "test" || Global.Info.Branch == "dev" || Global.Info.Branch == "qa"))
        {
            googleBtn.gameObject.SetActive(true);
        }

        SetUtilBtnGrp();
        SetAsset();
        SetStageInfo(Global.Manager.Battle.Now.StageNo);
        SetEvent();
        SetAchiNotify();
        SetInboxNotify();
        SetEventNotify();

    }
    /// <summary>
    /// Every button is shown first, then hidden by reborn-count gates. Post and achievements need
    /// at least one reborn, and rank needs the Guild_Button_Reborn constant. Event, blackout and
    /// start-dash need Event_UI_Open; for example, with Event_UI_Open at 3, a count of 2 hides all
    /// three.
    /// </summary>
    private void SetUtilBtnGrp()
    {
        postBtn.gameObject.SetActive(true);
        achiBtn.gameObject.SetActive(true);
        rankBtn.gameObject.SetActive(true);
        eventBtn.gameObject.SetActive(true);
        blackoutBtn.gameObject.SetActive(true);
        startdashBtn.gameObject.SetActive(true);
        communityBtn.gameObject.SetActive(true);

        if (Global.Data.User.ScenarioReborn.count < 1)
        {
            postBtn.gameObject.SetActive(false);
            achiBtn.gameObject.SetActive(false);
        }

        // An empty community link for the current language keeps that button hidden, as does a
        // missing language. CommunityBtnClick opens this same string.
        TBL.Data.CLanguage communityLang;
        if (Global.Info.Language == null || !Singleton<Table.Manager>.Inst.Reader.Language.TryGetValue(Global.Info.Language, out communityLang) || communityLang.Community == string.Empty)
        {
            communityBtn.gameObject.SetActive(false);
        }

        if (Global.Data.User.ScenarioReborn.count < Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Button_Reborn"].Value)
        {
            rankBtn.gameObject.SetActive(false);
        }

        if (Global.Data.User.ScenarioReborn.count < Singleton<Table.Manager>.Inst.Reader.CONST["Event_UI_Open"].Value)
        {
            eventBtn.gameObject.SetActive(false);
            blackoutBtn.gameObject.SetActive(false);
            startdashBtn.gameObject.SetActive(false);
        }

        // The grid is re-enabled and repositioned so its layout follows the visibility just set.
        var aGrid = utilGrp.GetComponent<UIGrid>();

        if (aGrid) { aGrid.enabled = true; aGrid.repositionNow = true; aGrid.Reposition(); }
    }

    /// <summary>
    /// Only gold and diamond changes refresh the labels. Other asset types reach only the base
    /// handler.
    /// </summary>
    public override void UpdateAsset(ASSET type)
    {
        base.UpdateAsset(type);

        switch (type)
        {
            case ASSET.GOLD:
            case ASSET.DIAMOND:
                SetAsset();
                break;
        }
    }

    #endregion

    #region SetData
    /// <summary>
    /// There are three slots. Slots below count are filled and show their icon. The slot at index
    /// count shows the gauge as a percent, and later slots are empty. With count 1 and gauge 40
    /// this gives 1, 0.4 and 0. A count of 3 or more fills all three slots.
    /// </summary>
    public void SetRageInfo(int count, float RageGuage)
    {
        var guagePer = RageGuage;

        for (int i = 0; i < 3; i++)
        {
            if (i < count)
            {
                rageFills[i].fillAmount = 1f;
                rageIcons[i].gameObject.SetActive(true);
            }
            else
            {
                rageIcons[i].gameObject.SetActive(false);
                rageFills[i].fillAmount = 0f;

                if (i.Equals(count))
                    rageFills[i].fillAmount = guagePer * 0.01f;
            }
        }
    }


    /// <summary>
    /// Gold uses the BigInt display formatter. Diamonds choose between two format strings by sign.
    /// </summary>
    private void SetAsset()
    {
        gold.text = Global.Data.User.Assets[ASSET.GOLD].Value.ToDisplay(false);

        cash.text = Global.Data.User.Assets[ASSET.DIAMOND].Value >= (BigInteger)0
            ? Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0")
            : Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("-n0");
    }

    #endregion

    #region Event
    /// <summary>
    /// Handlers are assigned with = and the rage button's list is cleared before Add, so repeated
    /// SetData calls replace the handlers instead of stacking them.
    /// </summary>
    private void SetEvent()
    {
        if (googleBtn != null) UIEventListener.Get(googleBtn.gameObject).onClick = EventController;
        UIEventListener.Get(accouontIconGrp.gameObject).onClick = EventController;
        UIEventListener.Get(planetIconGrp.gameObject).onClick = EventController;
        UIEventListener.Get(achiBtn.gameObject).onClick = EventController;
        UIEventListener.Get(optionBtn.gameObject).onClick = EventController;
        UIEventListener.Get(optionBtn.gameObject).onClick = EventController;
        UIEventListener.Get(diaPlusBtn.gameObject).onClick = EventController;

        UIEventListener.Get(communityBtn.gameObject).onClick = EventController;
        UIEventListener.Get(rankBtn.gameObject).onClick = EventController;
        UIEventListener.Get(postBtn.gameObject).onClick = EventController;
        UIEventListener.Get(eventBtn.gameObject).onClick = EventController;
        UIEventListener.Get(blackoutBtn.gameObject).onClick = EventController;
        UIEventListener.Get(startdashBtn.gameObject).onClick = EventController;


        rageBtnGrp.gameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(rageBtnGrp.GetComponent<UIButton>().onClick, OnClickRageBtn);
    }

    /// <summary>
    /// Dispatch depends on GameObject names, so renaming a button object in the scene silently
    /// disables its click. Names that match no case are ignored.
    /// </summary>
    private void EventController(GameObject go)
    {
        switch (go.name)
        {
            case "GoogleBtnGrp":
                GoogleBtnClick();
                break;
            case "AccountIconGrp":
                AccountIconClick();
                break;
            case "PlanetIconGrp":
                PlanetIconClick();
                break;
            case "AchiBtnGrp":
                AchiBtnClick();
                break;
            case "PostBtnGrp":
                PostBtnClick();
                break;
            case "OptionBtnGrp":
                OptionBtnClick();
                break;
            case "DiaPlusBtnGrp":
                DiaBtnClick();
                break;
            case "CommunityBtnGrp":
                CommunityBtnClick();
                break;
            case "RankBtnGrp":
                RankBtnClick();
                break;

            case "EventBtnGrp":
                EventBtnClick();
                break;

            case "BlackoutBtnGrp":
                BlackoutBtnClick();
                break;

            case "StartDashBtnGrp":
                StartDashBtnClick();
                break;
        }

    }

    /// <summary>
    /// Each click handler plays the EFUISoundPlay component it fetches, then opens its panel.
    /// </summary>
    public void OptionBtnClick()
    {
        var se = optionBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.OPTION_PANEL);
    }
    /// <summary>
    /// The inbox panel is not opened here. It opens in InBoxGetResp once the server reply arrives.
    /// </summary>
    public void PostBtnClick()
    {
        var se = postBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Singleton<ApiTrans>.Inst.Push(new InBoxList.Req(), InBoxGetResp);
    }

    /// <summary>
    /// Errors are thrown before decoding, and the list is stored on the user before the reward
    /// panel is shown, so the panel reads fresh data.
    /// </summary>
    protected void InBoxGetResp(string result, string reply, ReqBase reqBase)
    {
        Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

        var ack = NJson.Decode<InBoxList.Ack>(reply);
        Global.Data.User.SetInBox(ack);
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_PANEL);
    }

    public void GoogleBtnClick()
    {
        var se = googleBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CHAET_PANEL);
    }

    private void AccountIconClick()
    {
        var se = accouontIconGrp.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.ACCOUNT_INFO_PANEL);
    }

    /// <summary>
    /// Opens the same account info panel as the account icon.
    /// </summary>
    private void PlanetIconClick()
    {
        var se = planetIconGrp.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.ACCOUNT_INFO_PANEL);
    }

    private void AchiBtnClick()
    {
        var se = achiBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.ACHI_PANEL);
    }

    private void RankBtnClick()
    {
        var se = achiBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RANK_PANEL);
    }


    private void EventBtnClick()
    {
        var se = achiBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.EVENT_PANEL);
    }
    /// <summary>
    /// The blackout panel is shown through a coroutine that runs on this MonoBehaviour.
    /// </summary>
    private void BlackoutBtnClick()
    {
        var se = achiBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        StartCoroutine(Global.Manager.UI.Panel.ShowBlackoutPanel());
    }

    private void StartDashBtnClick()
    {
        var se = achiBtn.GetComponent<EFUISoundPlay>();
        se.OnApply();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.STARTDASH_PANEL);
    }

    private void DiaBtnClick()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 2);
    }

    /// <summary>
    /// Indexes the same Language entry that SetUtilBtnGrp checks. The button is hidden when the
    /// entry is missing or its link is empty.
    /// </summary>
    private void CommunityBtnClick()
    {
        var url = Singleton<Table.Manager>.Inst.Reader.Language[Global.Info.Language].Community;

        Application.OpenURL(url);
    }
    #endregion



    #region ControlPanelPosition
    /// <summary>
    /// Plays the util group's TweenPosition forward to open it and in reverse to close it.
    /// </summary>
    public void SwtichHideUtilGrp(bool isOpen)
    {
        var tp = utilGrp.GetComponent<TweenPosition>();

        if (isOpen) tp.PlayForward();
        else tp.PlayReverse();
    }
    #endregion

    #region Rage
    /// <summary>
    /// The click is ignored while a UI rage event is pending, when there is no battle, while the
    /// helper's GainBonus is set, while paused, or outside the BATTLE state.
    /// </summary>
    private void OnClickRageBtn()
    {
        if (Global.Manager.UI.Panel.RageEvnet > 0)
            return;

        if (Global.Manager.Battle.Now == null)
            return;

        if (Global.Manager.Battle.Now.Helper != null && Global.Manager.Battle.Now.Helper.GainBonus)
            return;

        if (Global.Manager.Battle.Now.IsPause || Global.Manager.Battle.Now.State != STAGE_STATE.BATTLE)
            return;

        Global.Manager.Battle.Now.BeginRageMode(null);
    }
    #endregion

    #region RushStage
    /// <summary>
    /// The stage display changes only after delay seconds, which default to 2, have passed.
    /// </summary>
    public void SetRushStageInfo(int stage, float delay = 2.0f)
    {
        StartCoroutine(CRRushImpatect(stage, delay));
    }

    //러시시작
    IEnumerator CRRushImpatect(int stage, float delay)
    {
        // Sums Time.deltaTime on each resume after WaitForFixedUpdate until the total passes
        // delay, then runs the rush display once and exits.
        var time = 0f;
        while (true)
        {
            time += Time.deltaTime;
            if (time > delay)
            {
                // The particle effect is created on first use and reused by later rushes.
                if (rushSatgePartcle == null)
                    rushSatgePartcle = new EFUIPartclePlay(this.StageGrp.transform, "Effects/UI/eff_UI_rush");
                RushStageText.text = stage.ToString();

                StageInfoGrp.gameObject.SetActive(false);
                var scaleT = RushStageScale1.transform.GetComponent<TweenScale>();
                // Old finish callbacks are cleared and the tween rewound, so each rush replays the
                // scale animation with exactly one callback.
                scaleT.onFinished.Clear();
                scaleT.ResetToBeginning();

                // When the scale tween ends, the rush banner is hidden and the normal or
                // anti-macro stage labels are restored with the rush stage. The stage strip is not
                // updated here.
                scaleT.AddOnFinished(
                    () =>
                    {
                        RushStageScale1.SetActive(false);
                        SetStageDisplaySet(stage);//정상 스테이지 셋팅
                        StageInfoGrp.gameObject.SetActive(true);
                    });

                RushStageScale1.SetActive(true);
                scaleT.PlayForward();

                rushSatgePartcle.Play(false);
                break;
            }
            yield return new WaitForFixedUpdate();
        }
    }


    #endregion
    public void SetStageInfo(int stage)
    {
        SetStageDisplaySet(stage);

        stageDP.SetStageNo(stage);
    }


    /// <summary>
    /// The anti-macro set is shown when the local hour h satisfies AntiMacro_Begin &lt;= h &lt;
    /// AntiMacro_End. With 1 and 6, hours 1 to 5 qualify, and a Begin at or above End never shows
    /// it. Only the active set's labels are written.
    /// </summary>
    private void SetStageDisplaySet(int stage)
    {
        //macro사용 상황 체크
        DateTime localDataTime = Global.Utils.ToLocalTime();
        macroStageSet.SetActive(Singleton<Table.Manager>.Inst.Reader.CONST["AntiMacro_Begin"].Value <= localDataTime.Hour && Singleton<Table.Manager>.Inst.Reader.CONST["AntiMacro_End"].Value > localDataTime.Hour);

        if (macroStageSet.activeSelf == true)
        {
            labelMacroStage1.text = stage.ToString();
            labelMacroStage2.text = stage.ToString();
        }

        normalStageSet.gameObject.SetActive(!macroStageSet.activeSelf);

        if (normalStageSet.activeSelf == true)
        {
            labelNormalStage.text = stage.ToString();
        }
    }
    #region Alarm
    /// <summary>
    /// Sets the achievement dot's visibility. When turning it on, isTuto starts its tweens
    /// directly. Otherwise, the tutorial table is scanned for an entry other than index 1 whose
    /// reborn and stage conditions the user meets but which is not in the user's Tutorial list. A
    /// match starts the tweens, and no match rewinds and disables them so the dot is static.
    /// </summary>
    public void NotifyAchienement(bool sw, bool isTuto = false)
    {
        achiBtn.Find("Noti").gameObject.SetActive(sw);
        if (sw)
        {
            if (isTuto)
            {
                var objAch = achiBtn.Find("Noti").gameObject;
                var tps = objAch.GetComponents<UITweener>();
                for (int i = 0; i < tps.Length; i++)
                {
                    // Only disabled tweeners are restarted, so one already playing is not reset.
                    if (!tps[i].enabled)
                    {
                        tps[i].enabled = true;
                        tps[i].ResetToBeginning();
                        tps[i].PlayForward();
                    }
                }
            }
            else
            {
                // The tutorial scan runs only outside planet play, so there the dot never
                // animates.
                bool isForceOpen = false;
                if (!Global.Data.User.IsPlayingPlanet)
                {
                    var tutorintTable = Singleton<Table.Manager>.Inst.Reader.Tutorial;
                    foreach (var tutoData in tutorintTable)
                    {
                        var temp = tutoData.Value;

                        if (Global.Data.User.ScenarioReborn.count >= temp.RewardConditionReborn && Global.Data.User.MaxLv >= temp.RewardConditionStage)
                        {
                            if (temp.Index == 1) continue;

                            if (Global.Data.User.Tutorial.IndexOf(temp.Index) < 0)
                            {
                                isForceOpen = true;
                                break;
                            }
                        }
                    }
                }
                if (isForceOpen)
                {
                    var objAch = achiBtn.Find("Noti").gameObject;
                    var tps = objAch.GetComponents<UITweener>();
                    for (int i = 0; i < tps.Length; i++)
                    {
                        if (!tps[i].enabled)
                        {
                            tps[i].enabled = true;
                            tps[i].ResetToBeginning();
                            tps[i].PlayForward();
                        }
                    }
                }
                else
                {
                    var objAch = achiBtn.Find("Noti").gameObject;
                    var tps = objAch.GetComponents<UITweener>();
                    for (int i = 0; i < tps.Length; i++)
                    {
                        tps[i].ResetToBeginning();
                        tps[i].enabled = false;
                    }
                }
            }
        }
    }

    public void NotifyInbox(bool sw)
    {
        postBtn.Find("Noti").gameObject.SetActive(sw);
    }

    /// <summary>
    /// Turns the dot on when any achievement below its MaxLevel has a value reaching the threshold
    /// for its current level. Failing that, it turns the dot on with animation when a tutorial
    /// entry qualifies as in NotifyAchienement, and otherwise turns it off. Any exception is
    /// swallowed, leaving the dot as it was.
    /// </summary>
    public void SetAchiNotify()
    {
        try
        {
            foreach (var ach in Global.Data.User.Achievements.Values)
            {
                if (Singleton<Table.Manager>.Inst.Reader.Achievement[ach.idx].MaxLevel > ach.level)
                {
                    if (ach.value >= Singleton<Table.Manager>.Inst.Reader.Achievement[ach.idx].AchLevel(ach.level))
                    {
                        NotifyAchienement(true);
                        return;
                    }
                }
            }

            bool isForceOpen = false;
            if (!Global.Data.User.IsPlayingPlanet)
            {
                var tutorintTable = Singleton<Table.Manager>.Inst.Reader.Tutorial;
                foreach (var tutoData in tutorintTable)
                {
                    var temp = tutoData.Value;

                    if (Global.Data.User.ScenarioReborn.count >= temp.RewardConditionReborn && Global.Data.User.MaxLv >= temp.RewardConditionStage)
                    {
                        if (temp.Index == 1) continue;

                        if (Global.Data.User.Tutorial.IndexOf(temp.Index) < 0)
                        {
                            isForceOpen = true;
                            break;
                        }
                    }
                }
            }
            if (isForceOpen)
            {
                NotifyAchienement(true, true);
                return;
            }

            NotifyAchienement(false);
        }
        catch (Exception e)
        { }
    }
    /// <summary>
    /// A null list leaves the inbox dot untouched. Otherwise the dot is cleared, then set if any
    /// mail has state 1.
    /// </summary>
    public void SetInboxNotify()
    {
        try
        {
            if (Global.Data.User.InboxList == null)
                return;

            NotifyInbox(false);

            foreach (var mail in Global.Data.User.InboxList)
            {
                if (mail.state == 1)
                {
                    NotifyInbox(true);
                    return;
                }
            }
        }
        catch (Exception e)
        { }
    }

    public void SetEventNotify()
    {
        eventBtn.Find("Noti").gameObject.SetActive(CheckShowEventNotify());
    }

    /// <summary>
    /// The dot shows unless the stored timestamp falls on today's local date and the alphabet flag
    /// is not 1. A zero timestamp, or ticks the DateTime constructor rejects, leaves sw true.
    /// </summary>
    private bool CheckShowEventNotify()
    {
        var ticks = GetAttendEventTTL();
        var sw = true;

        if (ticks != 0)
        {
            try
            {
                var oldDay = new DateTime(ticks);
                var curr = Global.Utils.ToLocalTime();

                if ((curr.Year == oldDay.Year) && (curr.Month == oldDay.Month) && (curr.Day == oldDay.Day))
                    sw = false;
            }
            catch (Exception e) { }
        };

        var alpha = GetAlphabetSetCollected();

        return sw || alpha;
    }

    /// <summary>
    /// The key is per user Uid. A missing or unparsable value leaves ticks at 0.
    /// </summary>
    private long GetAttendEventTTL()
    {
        var data = PlayerPrefs.GetString("AttendEventTTL" + Global.Data.User.Uid);
        long ticks = 0;
        long.TryParse(data, out ticks);
        return ticks;
    }

    /// <summary>
    /// The default of 1 means a user with no stored value counts as collected, which keeps the
    /// event dot on.
    /// </summary>
    private bool GetAlphabetSetCollected()
    {
        var temp = PlayerPrefs.GetInt("AlphabetEventCollect" + Global.Data.User.Uid, 1);
        return temp == 1;
    }
    #endregion

    #region ScreenResolution
    /// <summary>
    /// On iPhone X devices the widget's left anchor is pushed right and its right anchor pushed
    /// left by the same offset.
    /// </summary>
    private void SetScreenResolution()
    {
        if (Global.IsIPhoneX())
        {
            var widget = this.leftAnchorPivotObject.GetComponent<UIWidget>();
            widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
            widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1);
        }
    }

    #endregion
    #region TipAlarm
    /// <summary>
    /// Each tip-alarm wrapper checks for null, because TipAlarmGrp is optional on this panel.
    /// </summary>
    public void ShowTipAlarm()
    {
        if (TipAlarmGrp != null)
        {
            TipAlarmGrp.Show();
        }
    }

    public void SetTipAlarmStep()
    {
        if (TipAlarmGrp != null)
        {
            TipAlarmGrp.SetStep();
        }
    }

    private void SetTipAlarm()
    {
        if (TipAlarmGrp != null)
        {
            TipAlarmGrp.Init();
        }
    }

    public void VisibleTipAlarm()
    {
        if (TipAlarmGrp != null)
        {
            TipAlarmGrp.Refresh();
        }
    }
    #endregion

    /// <summary>
    /// Re-runs only the reborn-count button gating and grid layout, without the rest of SetData.
    /// </summary>
    public void CheckDisplay()
    {
        SetUtilBtnGrp();
    }

    public void SetPanelEnabled(bool b)
    {
        container.SetActive(b);
    }
}
