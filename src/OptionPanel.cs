/*
 * Runs the settings panel. Init builds the child node map once, loads the close button and wires
 * the button handlers. On every open it refreshes the labels from the user's option data,
 * Global.Info and GameOption. Most switch handlers flip a 0/1 value, redraw the matching label and
 * push the shared applyReq through ApiTrans. Other handlers start account withdrawal, store
 * linking and Facebook auth, a language change that moves the Firebase push topic, and an event
 * coupon request that refreshes the inbox on success.
 */
using Core;
using Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using App;
using App.Data;
using App.Enum;
using App.Net;
using App.UI;
using Platform;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.SceneManagement;

// 메인씬 설정 버튼으로 나타나는 설정 UI 입니다.
public class OptionPanel : TSBasePanel
{
    //--------------------------------------------------
    // UI
    //--------------------------------------------------
    // UI 맵
    private Dictionary<string, UnityNode> nodes;

    //--------------------------------------------------
    // 프리팹
    //--------------------------------------------------
    // 닫기 버튼
    private GameObject goCloseBtn;

    /// <summary>
    /// Coupon code that OnClickButtonAIMode sends in its CouponUse request; a value set in the
    /// Inspector replaces this default.
    /// </summary>
    [SerializeField]
    private string eventQuizCode = "test$12$";

    //--------------------------------------------------
    // 설정 관련
    //--------------------------------------------------
    private App.Net.OptionSet.Req applyReq = new App.Net.OptionSet.Req();

    /// <summary>
    /// Holds the toggles for 30, 45 and 60 fps, in index order. An empty list marks them as not yet
    /// looked up and hooked.
    /// </summary>
    private List<UIToggle> frameRateToggles = new List<UIToggle>();

    //--------------------------------------------------
    // 인게임 설정
    //--------------------------------------------------
    public OptionPanel() : base() { }

    /// <summary>
    /// Splits setup into a one-time part, guarded by nodes, and a per-open part that redraws the
    /// labels and reassigns the request's option.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // nodes is null only before the first Init, so the node map, the close button and the
        // click handlers are built once and then reused on later opens.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);

            // Must run before SetEvent, which hooks the click on the goCloseBtn created here.
            SetBasePrefab();
            SetEvent();
        }

        // Runs on every Init, so the labels show the current settings each time the panel opens.
        SetData();

        // Reassigned on every open; ApplyOption pushes applyReq as it stands, with this option
        // value.
        applyReq.option = Global.Data.User.Option;
    }


    public override void EndPanel()
    {
        base.EndPanel();

    }

    protected override void SetBasePrefab()
    {
        base.SetBasePrefab();

        // 닫기버튼 짊어주기
        goCloseBtn = Global.Manager.Resource.LoadUiResource("UI/Button/CloseBtn", true);
        // Places the loaded close button under the GOCloseBtnGrp node; SetEvent later attaches its
        // click handler.
        Global.Manager.UI.Util.SetChild(nodes["GOCloseBtnGrp"].GameObject, goCloseBtn, -1);
    }

    //--------------------------------------------------
    // UI 변경
    //--------------------------------------------------
    private void SetData()
    {
        SetLanguageSelecter();
        SetBackMusic();
        SetEffecSound();
        SetFx();
        SetPush();
        SetVersionInfo();
        SetNickName();
        SetMarketIcon();
        SetFBIcon();
        SetPvPAutoBtn();

        // Does its work only while frameRateToggles is empty, so later opens leave the toggles as
        // the user last set them.
        SetFrameRateToggle();
    }

    /// <summary>
    /// Fills the popup with every CountryName in the table's enumeration order and shows the name
    /// whose CountryCode matches Global.Info.Language, with KO used when that is null. If no entry
    /// matches, LBLanguageName keeps its previous text.
    /// </summary>
    private void SetLanguageSelecter()
    {
        string nowLanguage = Global.Info.Language ?? "KO";

        var iter = Singleton<Table.Manager>.Inst.Reader.Language.GetEnumerator();

        // Cleared first because this runs on every open; without it the names would be appended
        // again each time.
        nodes["GOLanguagePoplist"].PopupList.items.Clear();

        while (iter.MoveNext())
        {
            var item = iter.Current.Value;
            if (item.CountryCode == nowLanguage)
            {
                nodes["LBLanguageName"].Label.text = item.CountryName;
            }

            nodes["GOLanguagePoplist"].PopupList.items.Add(item.CountryName);
        }
        // The manual while loop does not dispose the enumerator the way foreach would, so it is
        // disposed here.
        iter.Dispose();
    }

    /// <summary> 배경음넣음필드출력 </summary>
    private void SetBackMusic()
    {
        int backMusicField = Global.Data.User.Option.BackMusic;

        // Only 1 shows the white UI_ETC_028 label; 0 and any other value show the black UI_ETC_029
        // label. The effect, push and PvP auto labels follow the same rule.
        if (backMusicField == 1)
        {
            nodes["LBMusicSwitch"].Label.color = new Color32(255, 255, 255, 255);
            nodes["LBMusicSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_028"].Text;
        }
        else
        {
            nodes["LBMusicSwitch"].Label.color = new Color32(0, 0, 0, 255);
            nodes["LBMusicSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_029"].Text;
        }
    }

    /// <summary> 효과음필드출력 </summary>
    private void SetEffecSound()
    {
        int effectMusicField = Global.Data.User.Option.EffectMusic;

        if (effectMusicField == 1)
        {
            nodes["LBSoundEffSwitch"].Label.color = new Color32(255, 255, 255, 255);
            nodes["LBSoundEffSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_028"].Text;
        }
        else
        {
            nodes["LBSoundEffSwitch"].Label.color = new Color32(0, 0, 0, 255);
            nodes["LBSoundEffSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_029"].Text;
        }
    }

    /// <summary> 푸쉬필드출력 </summary>
    private void SetPush()
    {
        int lcField = Global.Data.User.Option.Push;

        if (lcField == 1)
        {
            nodes["LBPushSwitch"].Label.color = new Color32(255, 255, 255, 255);
            nodes["LBPushSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_028"].Text;
        }
        else
        {
            nodes["LBPushSwitch"].Label.color = new Color32(0, 0, 0, 255);
            nodes["LBPushSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_029"].Text;
        }
    }

    /// <summary>FX 필드출력 </summary>
    private void SetFx()
    {
        // The sense is reversed against the other switches. Here 0 gets the white UI_ETC_028 label
        // that a value of 1 gets elsewhere, and any nonzero value gets the black UI_ETC_029.
        int fxField = GameOption.GetOptionSavedShowFxOff();

        if (fxField == 0)
        {
            nodes["LBFxSwitch"].Label.color = new Color32(255, 255, 255, 255);
            nodes["LBFxSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_028"].Text;
        }
        else
        {
            nodes["LBFxSwitch"].Label.color = new Color32(0, 0, 0, 255);
            nodes["LBFxSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_029"].Text;
        }
    }

    /// <summary> 버전정보출력 </summary>
    private void SetVersionInfo()
    {
        // Example: with Version 1, Bundle 2 and Build 3 the label reads the UI_ETC_040 text, a
        // space, then 1.2.3. The char '.' joins as text because the left side is already a string.
        nodes["LBVersion"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_040"].Text + " " + Const.Version + '.' + Const.Bundle + '.' + Const.Build;
    }

    private void SetMarketIcon()
    {
        // When Market is 2, the app store icon is shown and Platforms key 2 is checked. Any other
        // Market value shows the Google icon and checks key 1. A present key shows UI_ETC_034,
        // otherwise UI_ETC_033.
        if (Const.Market == 2)
        {
            nodes["SPMarketIcon"].Sprite.spriteName = "icon_appstore";
            if (Global.Data.User.Platforms.ContainsKey(2))
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_034"].Text;
            }
            else
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_033"].Text;
            }
        }
        else
        {
            nodes["SPMarketIcon"].Sprite.spriteName = "icon_google";
            if (Global.Data.User.Platforms.ContainsKey(1))
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_034"].Text;
            }
            else
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_033"].Text;
            }
        }
    }

    private void SetFBIcon()
    {
        // Platforms key 3 decides this label, using the same UI_ETC_034 and UI_ETC_033 pair as the
        // market label.
        if (Global.Data.User.Platforms.ContainsKey(3))
        {
            nodes["LBFbConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_034"].Text;
        }
        else
        {
            nodes["LBFbConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_033"].Text;
        }
    }

    /// <summary>닉네임 출력 </summary>
    private void SetNickName()
    {
        // Shows the UI_ETC_024 text followed by the user's Uid.
        nodes["LBPlayID"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_024"].Text + " " + Global.Data.User.Uid;
    }

    /// <summary> PvP자동버튼출력 </summary>
    private void SetPvPAutoBtn()
    {
        // Read from Global.Info rather than from the user option object; 1 shows the on label.
        int pvpField = Global.Info.PvPAuto;

        if (pvpField == 1)
        {
            nodes["LBPvPAtuoSwitch"].Label.color = new Color32(255, 255, 255, 255);
            nodes["LBPvPAtuoSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_028"].Text;
        }
        else
        {
            nodes["LBPvPAtuoSwitch"].Label.color = new Color32(0, 0, 0, 255);
            nodes["LBPvPAtuoSwitch"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_029"].Text;
        }
    }

    private void SetFrameRateToggle()
    {
        // The count acts as a guard: the toggles are looked up, hooked and preselected only on the
        // first call, and later calls leave them alone.
        if (frameRateToggles.Count <= 0)
        {
            // Node names GOFrameRate0, 1 and 2 map in order to 30, 45 and 60 fps.
            for (int i = 0; i < 3; i++)
            {
                UIToggle toggle = nodes[$"GOFrameRate{i}"].GameObject.GetComponent<UIToggle>();

                EventDelegate.Add(toggle.onChange, ChangeFrameRate);

                // If GameOption.FrameRate is none of 30, 45 or 60, no toggle is set to true here.
                if (GameOption.FrameRate == 30 && i == 0)
                    toggle.value = true;
                else if (GameOption.FrameRate == 45 && i == 1)
                    toggle.value = true;
                else if (GameOption.FrameRate == 60 && i == 2)
                    toggle.value = true;

                frameRateToggles.Add(toggle);
            }
        }
    }

    //--------------------------------------------------
    // 이벤트 연결
    //--------------------------------------------------
    private void SetEvent()
    {
        // 닫기 버튼
        UIEventListener.Get(goCloseBtn).onClick = ClickCloseBtn;

        // 계정 초기화 버튼
        UIEventListener.Get(nodes["GOResetBtn"].GameObject).onClick = ClickAccountResetBtn;

        // 배경 음악 ON/OFF
        UIEventListener.Get(nodes["GOMusicBtn"].GameObject).onClick = ClickMusicBtn;

        // FB 버튼
        UIEventListener.Get(nodes["GOFbBtn"].GameObject).onClick = ClickFaceBookBtn;

        // 사운드 효과 넣습니다
        UIEventListener.Get(nodes["GOSoundEffBtn"].GameObject).onClick = ClickSoundEffBtn;

        // 푸쉬버튼
        UIEventListener.Get(nodes["GOPushBtn"].GameObject).onClick = ClickPushBtn;

        //FX필드
        UIEventListener.Get(nodes["GOSetFxBtn"].GameObject).onClick = ClickFxBtn;

        // 스토버튼
        UIEventListener.Get(nodes["GOMarketBtn"].GameObject).onClick = ClickMarketBtn;

        // PvP자동버튼
        UIEventListener.Get(nodes["GOPvPAutoBtn"].GameObject).onClick = ClickPvPAuto;

        // 문의하기 버튼
        UIEventListener.Get(nodes["GOInquiryBtn"].GameObject).onClick = ClickInquiryBtn;

        // 커뮤니티 버튼
        TBL.Data.CLanguage communityLang;
        // The null check comes first because Dictionary.TryGetValue throws on a null key. SetEvent
        // runs only on the first Init, so a later language change does not re-enable or disable
        // the button.
        if (Global.Info.Language == null || !Singleton<Table.Manager>.Inst.Reader.Language.TryGetValue(Global.Info.Language, out communityLang) || communityLang.Community == string.Empty)
        {
            // A community URL that is exactly empty disables the button and shows its cover. A
            // missing language key is treated the same way.
            UIEventListener.Get(nodes["GOCommnityBtn"].GameObject).onClick = null;

            nodes["GOCommnityBtn"].transform.Find("Cover").gameObject.SetActive(true);
        }
        else
        {
            UIEventListener.Get(nodes["GOCommnityBtn"].GameObject).onClick = ClickCafeBtn;
            nodes["GOCommnityBtn"].transform.Find("Cover").gameObject.SetActive(false);
        }

        // buttonAIMode is a serialized field and may be left unassigned; the AI mode handler is
        // attached only when it is set.
        if (null != buttonAIMode)
        {
            EventDelegate.Add(buttonAIMode.onClick, OnClickButtonAIMode);
        }
    }

    /// <summary>
    /// Runs on any toggle change and scans all three toggles. Index 0 maps to 30, 1 to 45 and 2 to
    /// 60, and if several are on the last one wins. If none is on, GameOption.FrameRate keeps its
    /// value.
    /// </summary>
    void ChangeFrameRate()
    {
        for (int i = 0; i < frameRateToggles.Count; i++)
        {
            if (frameRateToggles[i].value && i == 0)
                GameOption.FrameRate = 30;
            else if (frameRateToggles[i].value && i == 1)
                GameOption.FrameRate = 45;
            else if (frameRateToggles[i].value && i == 2)
                GameOption.FrameRate = 60;
        }
    }

    //--------------------------------------------------
    // 버튼 이벤트 연결
    //--------------------------------------------------
    /// <summary> 계정 초기화 </summary> 
    private void ClickAccountResetBtn(GameObject go)
    {

        // The action is handed to the confirm panel, which decides when it runs; the Withdraw
        // request is built and sent only then.
        Action action = () =>
        {
            App.Net.Withdraw.Req withdrawReq = new App.Net.Withdraw.Req();
            Singleton<ApiTrans>.Inst.Push(withdrawReq, OnWithdraw);
        };

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, "UI_ETC_142", "UI_ETC_143", action);

    }

    /// <summary>
    /// Success quits the application. Any other result is thrown as an exception whose message is
    /// the result code, so the catch shows it as a UI text key under the UI_ETC_140 title and logs
    /// it.
    /// </summary>
    private void OnWithdraw(string result, string reply, ReqBase reqBase)
    {
        try
        {
            switch (result)
            {
                case "success":
                    Application.Quit();
                    break;
                default:
                    throw new Exception(result);
            }
        }
        catch (Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));

            AppLogger.OnException(e, false);
        }
    }

    /// <summary> 배경 음악 ON/OFF </summary>
    private void ClickMusicBtn(GameObject go)
    {
        int request = Global.Data.User.Option.BackMusic;

        // value Rev
        request = request == 0 ? 1 : 0;
        // 0 becomes 1 and any other value becomes 0. The label and the server are updated before
        // the BGM is stopped or started to match.
        Global.Data.User.Option.SetBackMusic(request);

        SetBackMusic();
        ApplyOption();

        if (request == 0)
            GameManager.Inst.StopBGM();
        else
            GameManager.Inst.StartBGM();
    }

    private void ClickFaceBookBtn(GameObject go)
    {
        // CallbackFb gets the auth result and updates only the label text.
        Global.Platform.FBAuth.AuthRequest(CallbackFb);
    }

    private void ClickCafeBtn(GameObject go)
    {
        // Indexes with Global.Info.Language directly. This handler is attached only when SetEvent
        // found a non-empty Community entry for that key.
        string crk = Singleton<Table.Manager>.Inst.Reader.Language[Global.Info.Language].Community;
        Application.OpenURL(crk);
    }

    /// <summary> 사운드버튼이벤트적용 </summary>
    private void ClickSoundEffBtn(GameObject go)
    {
        // Same flip as the music button, with no audio call.
        int request = Global.Data.User.Option.EffectMusic;

        // value Rev
        request = request == 0 ? 1 : 0;
        Global.Data.User.Option.SetEffectMusic(request);

        SetEffecSound();
        ApplyOption();
    }

    /// <summary> 푸쉬버튼이벤트적용 </summary>
    private void ClickPushBtn(GameObject go)
    {
        int request = Global.Data.User.Option.Push;

        //value Rev
        request = request == 0 ? 1 : 0;
        Global.Data.User.Option.SetPush(request);

        SetPush();
        ApplyOption();
    }

    /// <summary> FX 필드이벤트적용 </summary>
    private void ClickFxBtn(GameObject go)
    {
        // Flips the saved value (0 to 1, anything else to 0) and stores it through GameOption;
        // unlike the other switches, no server request is pushed.
        int fxField = GameOption.GetOptionSavedShowFxOff();

        //value Rev
        fxField = fxField == 0 ? 1 : 0;
        GameOption.SetShowFx(fxField);

        SetFx();
    }

    private void ClickMarketBtn(GameObject go)
    {
        // Returns at once if Platforms already holds the current Const.Market key.
        if (Global.Data.User.Platforms.ContainsKey(Const.Market)) return; // 연동X

        // 연동요청
        if (GameManager.Inst.Platform.IsLogin)
        {
            // Only reached when the platform reports a login; otherwise the click does nothing.
            var req = new App.Net.PlatformAuthLink.Req();
            req.authType = GameManager.Inst.Platform.AuthType;
            req.userId = GameManager.Inst.Platform.UserID;
            req.userInfo = GameManager.Inst.Platform.UserName;

            Singleton<ApiTrans>.Inst.Push(req, (string result, string reply, ReqBase reqBase) =>
            {
                try
                {
                    // User data processes the response first, whatever the result.
                    Global.Data.User.PlatformAuthLinkResp(result, reply, reqBase);

                    if ("success" == result && reply != null)
                    {
                        var ack = NJson.Decode<App.Net.PlatformAuthLink.Ack>(reply);
                        
                        // The label shows linked only when the ack's uid is 0. A nonzero uid, a
                        // failed result or a null reply leaves the label as it was, and any
                        // exception in this callback is caught and ignored.
                        CallbackMarket((result == "success" && ack.uid == 0L));
                    }
                }catch(Exception){

                }
            });
        }
    }

    /// <summary> PvP자동버튼이벤트적용 </summary>
    private void ClickPvPAuto(GameObject go)
    {
        int request = Global.Info.PvPAuto;

        //value Rev
        request = request == 0 ? 1 : 0;
        // Same flip as the other switches, stored through Global.Info.SetPvPAuto before the label
        // is redrawn and applyReq is pushed.
        Global.Info.SetPvPAuto(request);

        SetPvPAutoBtn();
        ApplyOption();
    }

    /// <summary>
    /// Language code from before the latest change. OnRevLanguage unsubscribes its push topic and
    /// then replaces it with the new code.
    /// </summary>
    string nowLang = string.Empty;
    /// <summary>
    /// Maps the name shown in LBLanguageName back to a country code by matching CountryName. It
    /// then stores the code and saves the options with OnRevLanguage as the callback. Only the
    /// first match is used, and with no match nothing is saved.
    /// </summary>
    public void SetLanguage()
    {
        string nowLangTxt = nodes["LBLanguageName"].Label.text;
        Dictionary<string, TBL.Data.CLanguage>.Enumerator tt = Singleton<Table.Manager>.Inst.Reader.Language.GetEnumerator();

        // Captured before SetLanguage changes the option, so OnRevLanguage can still see the
        // previous code.
        nowLang = Global.Data.User.Option.Languge;

        while (tt.MoveNext())
        {
            TBL.Data.CLanguage item = tt.Current.Value;

            if (nowLangTxt == item.CountryName)
            {
                Global.Data.User.Option.SetLanguage(item.CountryCode);
                ApplyOption(OnRevLanguage);

                break;
            }
        }
        tt.Dispose();
    }

    public void OnRevLanguage(string result, string reply, ReqBase reqBase = null)
    {

        try
        {
            // A non-success result jumps to the catch, which shows the result as a UI text key;
            // the topics and nowLang then stay unchanged.
            if ("success" != result)
                throw new Exception(result);

            string pushsubId = string.Empty;
            if (nowLang != string.Empty)
            {
                // Skipped while nowLang is empty, its initial value. Example: with nowLang "EN"
                // the topic is "/en/notify", since ToLower applies to the whole string.
                pushsubId = $@"/{nowLang}/notify".ToLower();
                FirebaseMessaging.Unsubscribe(pushsubId);
                AppLogger.Debug("FirebaseMessaging.Unsubscribe:{0}", pushsubId);
            }

            pushsubId = $@"/{Global.Data.User.Option.Languge}/notify".ToLower();
            FirebaseMessaging.Subscribe(pushsubId);
            AppLogger.Debug("FirebaseMessaging.Subscribe:{0}", pushsubId);

            nowLang = Global.Data.User.Option.Languge;
        }
        catch (Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"),
                Global.Manager.UI.Util.UIText(e.Message));
        }
    }

    /// <summary> 콜백 페이스북 로그인 </summary>
    public void CallbackFb(bool isSuccess)
    {
        if (isSuccess)
        {
            nodes["LBFbConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_034"].Text;
        }
        else
        {
            nodes["LBFbConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_033"].Text;
        }
    }

    /// <summary> 콜백 스토어 로그인 </summary>
    public void CallbackMarket(bool isSuccess)
    {
        // Uses the same icon choice as SetMarketIcon, but the label follows isSuccess instead of
        // Platforms.
        if (Const.Market == 2)
        {
            nodes["SPMarketIcon"].Sprite.spriteName = "icon_appstore";
            if (isSuccess)
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_034"].Text;
            }
            else
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_033"].Text;
            }
        }
        else
        {
            nodes["SPMarketIcon"].Sprite.spriteName = "icon_google";
            if (isSuccess)
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_034"].Text;
            }
            else
            {
                nodes["LBMarketConnect"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_033"].Text;
            }
        }
    }

    /// <summary> 옵션 저장 요청 </summary>
    protected void ApplyOption(OnNetRecv req = null)
    {
        // Both branches push the same shared applyReq; only the callback differs, the given one or
        // null.
        if (req != null)
        {
            Singleton<ApiTrans>.Inst.Push(applyReq, req);
        }
        else
        {
            Singleton<ApiTrans>.Inst.Push(applyReq, null);
        }
    }

    /// <summary> 문의하기 버튼 </summary>
    private void ClickInquiryBtn(GameObject go)
    {
        SendGmail();

    }

    /// <summary>
    /// Starts the tooltip coroutine and then calls InitInquiry; the coroutine keeps running after
    /// this method returns.
    /// </summary>
    void SendGmail()
    {
        // Init And Show Message
        ShowInquiryTooltip();

        Global.Manager.UI.Util.InitInquiry();
    }

    void ShowInquiryTooltip()
    {
        StartCoroutine(HideInquiryTooltip());
    }

    /// <summary>
    /// Shows the tooltip 1 second after the click and hides it 2 seconds later; break ends the loop
    /// after one pass. Each click starts its own coroutine, so quick repeated clicks overlap their
    /// show and hide steps.
    /// </summary>
    IEnumerator HideInquiryTooltip()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            nodes["GOInquiryToolTipGrp"].GameObject.SetActive(true);

            yield return new WaitForSeconds(2f);

            nodes["GOInquiryToolTipGrp"].GameObject.SetActive(false);

            break;
        }
    }






    //------------------------------------------------------------------
    // ButtonAIMode
    //------------------------------------------------------------------

    [SerializeField]
    UIButton buttonAIMode;

    /// <summary>
    /// Shows the small connecting panel, which CouponUserResp closes first on any reply, then sends
    /// eventQuizCode in a CouponUse request.
    /// </summary>
    void OnClickButtonAIMode()
    {
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();

        Singleton<ApiTrans>.Inst.Push(new App.Net.CouponUse.Req(eventQuizCode, true), CouponUserResp);
    }

    void CouponUserResp(string result, string reply, ReqBase reqBase)
    {
        Global.Manager.UI.Panel.EndSmallConnectingPanel();

        // Only the four listed failure codes get a popup. Other failures just close the connecting
        // panel and return.
        if (result != "success")
        {
            // 코드체크
            string msgCode = string.Empty;
            switch (result)
            {
                case "__no_coupon":
                case "__coupon_expired":
                    // 만료된 이벤트 입니다
                    msgCode = "UI_Quiz_Event_Desc_1";
                    break;

                case "__coupon_joined":
                case "__coupon_used":
                    // 이미 이벤트에 참여한 유저입니다
                    msgCode = "UI_Quiz_Event_Desc_3";
                    break;
            }

            // 에러메세지
            if (!string.IsNullOrEmpty(msgCode))
            {
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(msgCode));
            }

            return;
        }

        // 성공메세지
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText("UI_Quiz_Event_Desc_2"));

        // 개인우편함갱신
        Singleton<ApiTrans>.Inst.Push(new App.Net.InBoxList.Req(), InBoxGetResp);
    }

    /// <summary>
    /// The result check comes before the reply is decoded into the inbox. The reward panel is
    /// refreshed only if GetPanelEnabled returns it.
    /// </summary>
    void InBoxGetResp(string result, string reply, ReqBase reqBase)
    {
        Singleton<ApiTrans>.Inst.IfErrorThrowException(result);

        Global.Data.User.SetInBox(NJson.Decode<App.Net.InBoxList.Ack>(reply));
        
        // 보상창 갱신..
        var goRwdPanel = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.REWARD_PANEL);
        if (null != goRwdPanel)
        {
            goRwdPanel.GetComponent<RewardPanel>().SetData();
        }
    }    
}
