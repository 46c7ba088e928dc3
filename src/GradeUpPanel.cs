/*
 * Shows a character's stats at its current grade beside the next grade, along with the karma
 * balance and the upgrade cost, and sends the grade-up request. Init caches child lookups on first
 * use, reads the character index from data[0], then InitGo fills both sides, the karma label, the
 * close button, the one-time upgrade effect and the upgrade button. A click passes a local GradeUp
 * check and then pushes a synchronous network request. OnReqGradeUp applies the server's grade and
 * remaining karma, may open a share panel, and plays particles and a scale tween. isAbleUp blocks
 * repeat clicks while a request or animation is in progress.
 */
using System;
using System.Collections.Generic;
using Core.BigInt;
using Firebase.Analytics;
using Table;
using UnityEngine;

public class GradeUpPanel : TSBasePanel
{
    /// <summary>
    /// Named child nodes, collected once by GetAllChild and read by keys such as "LBKarmaInfo" and
    /// "GOActiveBtn".
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;

    private GameObject leftInfo;
    private GameObject rightInfo;
    private GameObject btnGrp;

    /// <summary>
    /// Click guard: false from the moment an upgrade click is accepted until the request or the
    /// tween finishes.
    /// </summary>
    private bool isAbleUp;

    /// <summary>
    /// One ParticleSystem per child of the instantiated grade-up effect; null until SetParticle has
    /// run for the first time.
    /// </summary>
    private List<ParticleSystem> effects;
    private GameObject upIcon;
    private TweenScale tsGrade;

    /// <summary>
    /// Unit index taken from data[0], used to index both Global.Manager.UI.Data.Unit and
    /// CharacterInven.
    /// </summary>
    private int charIdx;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // A null leftInfo marks the first Init; the transform lookups are kept for later Init
        // calls.
        if (leftInfo == null)
        {
            Transform infoGrp_tf = mainPanel.transform.Find("InfoGrp");
            leftInfo = infoGrp_tf.Find("LeftInfo").gameObject;
            rightInfo = infoGrp_tf.Find("RightInfo").gameObject;

            btnGrp = mainPanel.transform.Find("BtnGrp").gameObject;

            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
        }

        // data[0] must be a boxed int, or this unboxing cast throws.
        charIdx = (int) data[0];

        isAbleUp = true;

        InitGo();
        gameObject.SetActive(true);
    }

    public override void UpdateAsset(App.Enum.ASSET type)
    {
        if (type == App.Enum.ASSET.KARMA)
        {
            SetAsset();
            SetUpgardeBtn();
        }
    }

    /// <summary>
    /// The charIdx parameter is not read; both sides are rebuilt from the field, with the current
    /// grade on the left and grade + 1 on the right.
    /// </summary>
    public override void UpdateCharInfo(object charIdx, bool resetList = true)
    {
        SetCharInfo(leftInfo, Global.Manager.UI.Data.Unit[this.charIdx].Base.Grade);
        SetCharInfo(rightInfo, Global.Manager.UI.Data.Unit[this.charIdx].Base.Grade + 1);
    }

    #region Init

    private void InitGo()
    {
        SetCharInfo(leftInfo, Global.Manager.UI.Data.Unit[charIdx].Base.Grade);
        SetCharInfo(rightInfo, Global.Manager.UI.Data.Unit[charIdx].Base.Grade + 1);

        SetAsset();
        SetEvent();
        SetParticle();
        SetUpgardeBtn();
    }

    /// <summary>
    /// Fills one side for the given grade; the stats are computed at level 1 for that grade, so
    /// both sides compare grades only.
    /// </summary>
    private void SetCharInfo(GameObject go, int grade)
    {
        Transform faceIcon_tf = go.transform.Find("FaceIconGrp");
        Transform info_tf = go.transform.Find("InfoGrp").Find("Info");

        UILabel gradeLb = faceIcon_tf.Find("GradeGrp").Find("Label").GetComponent<UILabel>();
        UISprite icon = faceIcon_tf.Find("Icon").GetComponent<UISprite>();
        
        icon.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx, false);

        gradeLb.text = grade.ToString();
        
        string atk = "-";
        string def = "-";
        string shp = "-";

        // A character not in the inventory keeps "-" for all three stats, while the icon and grade
        // label are still set.
        if (Global.Data.User.CharacterInven.ContainsKey(charIdx))
        {
            App.Data.PC pc = Global.Data.User.CharacterInven[charIdx].Tag;
            atk = Global.Manager.Battle.Now.ATK(pc, 1 ,grade).ToDisplay();
            def = Global.Manager.Battle.Now.DEF(pc, 1, grade).ToDisplay();
            shp = Global.Manager.Battle.Now.MaxHP(pc, 1, grade).ToDisplay();
        }

        Transform atkInfo = info_tf.Find("Atk");
        atkInfo.Find("Label").GetComponent<UILabel>().text = atk;

        Transform defInfo = info_tf.Find("Def");
        defInfo.Find("Label").GetComponent<UILabel>().text = def;

        Transform hpInfo = info_tf.Find("Hp");
        hpInfo.Find("Label").GetComponent<UILabel>().text = shp;
    }

    public void SetAsset()
    {
        nodes["LBKarmaInfo"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.KARMA].Value.ToDisplay(false);
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClosePanel;
    }

    private void SetUpgardeBtn()
    {
        Transform gradeUpBtn_tf = btnGrp.transform.Find("GradeUpBtn");
        Transform act_tf = gradeUpBtn_tf.Find("ActiveBtn");
        Transform inact_tf = gradeUpBtn_tf.Find("InactiveBtn");

        int grade = Global.Manager.UI.Data.Unit[charIdx].Base.Grade;
        // The cost is for the next grade; a value of -1 is shown as "-" and always leads to the
        // inactive button.
        BigInteger cost = Manager.Inst.GetGradeCost(grade + 1);

        string txt = cost == -1 ? "-" : cost.ToDisplay(false);

        // The explicit -1 check is needed because -1 is never larger than a non-negative balance;
        // for example, a cost of 500 with 300 karma gives the inactive button titled
        // UI_Character_005.
        if (cost > Global.Data.User.Assets[App.Enum.ASSET.KARMA].Value || cost == -1)
        {
            nodes["GOActiveBtn"].GameObject.SetActive(false);
            nodes["GOInactiveBtn"].GameObject.SetActive(true);

            if (cost == -1)
                nodes["LBInactiveTitle"].Label.text = Manager.Inst.Reader.UIText["UI_ETC_065"].Text;
            else
                nodes["LBInactiveTitle"].Label.text = Manager.Inst.Reader.UIText["UI_Character_005"].Text;

            nodes["LBInactiveKaramCost"].Label.text = txt;
            // Clearing onClick keeps the hidden active button from triggering an upgrade.
            UIEventListener.Get(nodes["GOActiveBtn"].GameObject).onClick = null;
        }
        else
        {
            nodes["GOActiveBtn"].GameObject.SetActive(true);
            nodes["GOInactiveBtn"].GameObject.SetActive(false);

            nodes["LBKarmaCost"].Label.text = txt;
            UIEventListener.Get(nodes["GOActiveBtn"].GameObject).onClick = ClickUpgradeBtn;
        }
    }

    private void SetParticle()
    {
        // A non-null list means the effect prefab was already added; without this check every Init
        // would add another copy.
        if (effects != null) return;

        effects = new List<ParticleSystem>();
        Transform eff_tf = rightInfo.transform.Find("FaceIconGrp").Find("EffectGrp");

        GameObject effPrefab = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_gradeup");
        Transform eff = NGUITools.AddChild(eff_tf.gameObject, effPrefab).transform;

        Transform grade_tf = rightInfo.transform.Find("FaceIconGrp").Find("GradeGrp");
        tsGrade = rightInfo.transform.Find("FaceIconGrp").Find("GradeGrp").GetComponent<TweenScale>();
        upIcon = grade_tf.Find("UpIcon").gameObject;
        upIcon.SetActive(false);

        for (int i = 0, cnt = eff.childCount; i < cnt; ++i)
        {
            effects.Add(eff.GetChild(i).GetComponent<ParticleSystem>());
        }

        // Registered only once because later calls return early; it re-enables clicks and hides
        // the up icon when the grade tween ends.
        tsGrade.onFinished.Add(new EventDelegate(() =>
        {
            isAbleUp = true;
            upIcon.SetActive(false);
        }));
    }

    #endregion

    private void ClosePanel(GameObject go)
    {
        EndPanel();
    }

    private void ClickUpgradeBtn(GameObject go)
    {
        if (isAbleUp == false)
            return;

        isAbleUp = false;

        int curGrade = Global.Manager.UI.Data.Unit[charIdx].Base.Grade;
        // A false result from the local GradeUp check ends the click before any request is sent
        // and restores the guard.
        bool isGradeUp = Global.Manager.UI.Data.Unit[charIdx].GradeUp(charIdx, curGrade + 1);

        if (isGradeUp == false)
        {
            isAbleUp = true;
            return;
        }

        App.UI.Unit c = Global.Manager.UI.Data.Unit[charIdx];
        // The request carries the unit's Base.Idx, Base.Grade + 1 and its isHelper flag.
        var req = new App.Net.PcGradeUp.Req(c.Base.Idx, c.Base.Grade + 1, c.isHelper);
        Core.Utils.Singleton<App.Net.ApiTrans>.Inst.PushSync(req, OnReqGradeUp);
    }

    private void OnReqGradeUp(string result, string reply, App.Net.ReqBase reqBase)
    {
        try
        {
            // Any result other than "success" is thrown into the catch below, which logs it and
            // shows the error panel.
            if (result != "success") throw new Exception(result);

            var ack = Core.Utils.NJson.Decode<App.Net.PcGradeUp.Ack>(reply);

            // The grade and karma balance come from the server reply, not from local arithmetic.
            Global.Manager.UI.Data.Unit[charIdx].SetGrade(ack.grade);
            Global.Data.User.Assets[App.Enum.ASSET.KARMA].SetCost(ack.remain.value);

            int grade = Global.Manager.UI.Data.Unit[charIdx].Base.Grade;
            // Passes the grade just left (grade - 1) and the new grade to decide whether to open
            // the share panel.
            bool isShowFackPanel = Global.Manager.UI.Panel.CheckFacebook(2, grade - 1, grade);

            if (isShowFackPanel == true)
            {
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.FACEBOOK_SHARE_PANEL, FackbookSharePanel.TYPE.GRADE, charIdx, grade);
            }

            // Replays every particle, shows the up icon and restarts the scale tween from its
            // start.
            for (int i = 0, cnt = effects.Count; i < cnt; ++i)
            {
                effects[i].Play();    
            }
            
            upIcon.SetActive(true);
            tsGrade.ResetToBeginning();
            tsGrade.PlayForward();

            isAbleUp = true;
            // Logs a level-up event with the new grade and the character index as a string.
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp, new Parameter(FirebaseAnalytics.ParameterLevel, ack.grade), new Parameter(FirebaseAnalytics.ParameterCharacter, charIdx.ToString()));   
        }
        catch (Exception e)
        {
            Core.Utils.AppLogger.OnException(e);
            Global.Manager.UI.Panel.ShowErrorPanel(e);
        }
    }
}
