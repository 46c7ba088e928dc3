/*
 * Lets the player type a code and redeem it as a coupon through the server. Init caches the child
 * nodes and wires the close and use buttons once, then resets the prompt texts on every open. The
 * use button sends the typed text as a CouponUse request. A failed result is mapped to a warning
 * text key. Success reloads the inbox list, refreshes the reward panel and closes the panel, after
 * a particle effect and closeDelay seconds when an effect exists. With isTest set, the server
 * result is ignored and the success path with the effect runs directly.
 */
using System.Collections;
using System.Collections.Generic;
using App.Net;
using Core.Utils;
using App.Enum;
using static Global;
using Table;
using UnityEngine;
using TBL.Data;

public class QuizPanel : TSBasePanel
{
    Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Effect name appended to "Effects/UI/". When it is not empty, the particle player is created
    /// on the first coupon reply and reused after that.
    /// </summary>
    public string eff;
    private EFUIPartclePlay effPaly = null;
    public bool isTest;
    /// <summary>
    /// Seconds SuccessEff waits after playing the effect before it closes the panel.
    /// </summary>
    public float closeDelay;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        // Button wiring happens together with the node lookup, so handlers are attached only once
        // even when Init runs again.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            SetEvent();
        }
        SetData();
    }

    void SetData()
    {
        SetTitle();
        SetDesc();
        SetAnswerDesc();
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GOUseCouponBtn"].GameObject).onClick = ClickUseCouponBtn;
    }

    void SetTitle()
    {
        nodes["LBTilte"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_157"].Text;
    }

    void SetDesc()
    {
        nodes["LBDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_158");
        // The input is cleared on every open, so a previously typed code is not sent again.
        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["LBAnswer"].Label.color = new Color32(89, 154, 174, 255);
        nodes["LBAnswer"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_157"].Text;
    }

    void SetAnswerDesc()
    {
        nodes["LBAnswer"].Label.color = new Color32(89, 154, 174, 255);
        nodes["LBAnswer"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_158");
    }

    void ClickUseCouponBtn(GameObject go)
    {
        // The request is built with an empty code, then given the typed text, with isSpecialCoupon
        // set to false.
        var couponReq = new CouponUse.Req(string.Empty, false);
        couponReq.code = nodes["GOInputBox"].transform.GetComponent<UIInput>().value;
        couponReq.isSpecialCoupon = false;
        Singleton<ApiTrans>.Inst.Push(couponReq, CouponUserResp);
    }

    void WarningMsg(string code)
    {
        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["LBAnswer"].Label.color = new Color32(255, 0, 0, 255);
        nodes["LBAnswer"].Label.text = Global.Manager.UI.Util.UIText(code);
    }

    void CouponUserResp(string result, string reply, ReqBase reqBase)
    {
        if (eff != string.Empty && effPaly == null)
        {
            effPaly = new EFUIPartclePlay(nodes["GOUseCouponBtn"].transform, "Effects/UI/" + eff);
        }
        if (isTest)
        {
            if (effPaly != null)
            {
                effPaly.Play(false);
            }
            StartCoroutine(SuccessEff());
        }
        else
        {
            // Any result other than "success" shows a warning. Results not listed in the switch
            // reach WarningMsg with code left as string.Empty.
            if (result != "success")
            {
                string code = string.Empty;
                switch (result)
                {
                    case "__no_coupon":
                    case "__coupon_expired":
                        code = "UI_ETC_159";
                        break;
                    case "__coupon_joined":
                        code = "UI_ETC_160";
                        break;
                    case "__coupon_used":
                        code = "UI_ETC_178";
                        break;
                }
                WarningMsg(code);
            }
            else
            {
                // On success the inbox is fetched again, so the user's inbox data includes
                // whatever the coupon granted.
                Singleton<ApiTrans>.Inst.Push(new InBoxList.Req(), InBoxGetResp);
            }
        }
    }

    protected void InBoxGetResp(string result, string reply, ReqBase reqBase)
    {
        Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
        var al = NJson.Decode<InBoxList.Ack>(reply);
        // The new inbox list is stored, then the reward panel is refreshed. Its cast result is
        // used unchecked, so that panel must be registered.
        Global.Data.User.SetInBox(al);
        RewardPanel rewardPanel = Global.Manager.UI.Panel.Control[UI_PANEL.REWARD_PANEL] as RewardPanel;
        rewardPanel.SetData();
        // With an effect player, closing waits for SuccessEff. Without one, the panel closes at
        // once.
        if (effPaly != null)
        {
            effPaly.Play(false);
            StartCoroutine(SuccessEff());
        }
        else
        {
            EndPanel();
        }
    }

    IEnumerator SuccessEff()
    {
        if(effPaly != null)
        {
            effPaly.Play(false);
        }
        yield return new WaitForSeconds(closeDelay);
        EndPanel();
    }
}
