/*
 * Lets the player set or change a nickname. SetData shows the title, the price, the description
 * and the submit button state. An empty current nickname shows a cost of 0 and always enables
 * submit; otherwise submit needs diamonds of at least NickName_Price. A click checks the input
 * length, special characters and sameness before pushing the request. NickUpdateResp turns two
 * known result codes into warnings and throws on other errors. On success it applies the remaining
 * diamonds, updates the nickname and rewards, and refreshes this panel and the account info panel.
 */
using System;
using System.Collections.Generic;
using Core.BigInt;
using Firebase.Analytics;
using Table;
using UnityEngine;

public class NickNamePanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        // Nodes and the close event are bound once; SetData runs on every Init.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            SetEvent();
        }

        SetData();
    }

    #region SetData

    private void SetData()
    {
        SetTitle();
        SetPrice();
        SetDesc();
        SetSubmitBtn();
    }

    private void SetTitle()
    {
        nodes["LBTilte"].Label.text = Manager.Inst.Reader.UIText["UI_ETC_131"].Text;
    }

    private void SetPrice()
    {
        // An empty nickname is shown with a cost of "0".
        if (Global.Data.User.Nick == string.Empty)
            nodes["LBCost"].Label.text = @"0";
        else
            nodes["LBCost"].Label.text = Manager.Inst.Reader.CONST["NickName_Price"].Value.ToString("n0");
    }

    private void SetDesc()
    {
        nodes["LBNickName"].Label.color = new Color32(89, 154, 174, 255);
        nodes["LBNickName"].Label.text = Manager.Inst.Reader.UIText["UI_ETC_132"].Text;

        string buyTxt = Manager.Inst.Reader.UIText["UI_ETC_133"].Text
                        + "\n" +
                        Manager.Inst.Reader.UIText["UI_ETC_134"].Text;
        
        // The extra line UI_ETC_138 is added only when no nickname is set yet.
        if (Global.Data.User.Nick == string.Empty)
        {
            buyTxt +=
                "\n" +
                Manager.Inst.Reader.UIText["UI_ETC_138"].Text;
        }

        nodes["LBDesc"].Label.text = buyTxt;
    }

    private void SetSubmitBtn()
    {
        // With a price of 100 and 80 diamonds, a player who already has a nickname gets the cover
        // and no click handler; with an empty nickname the button stays enabled regardless of
        // diamonds.
        if (Global.Data.User.Nick == string.Empty ||
            Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value >= (BigInteger) Manager.Inst.Reader.CONST["NickName_Price"].Value)
        {
            UIEventListener.Get(nodes["GONickUpdateBtn"].GameObject).onClick = ClickNickUpdateBtn;
            nodes["GOCoverBtn"].GameObject.SetActive(false);
        }
        else
        {
            UIEventListener.Get(nodes["GONickUpdateBtn"].GameObject).onClick = null;
            nodes["GOCoverBtn"].GameObject.SetActive(true);
        }
    }

    #endregion

    private void ClickNickUpdateBtn(GameObject go)
    {
        var input = nodes["GOInputBox"].transform.GetComponent<UIInput>().value;

        // Covers an empty input as well; this warning leaves the typed text in place.
        if (input.Length < 2) // 제한 글자수 미만
        {
            WarningMinNickName();
            return;
        }

        if (Global.Manager.UI.Util.CheckSpecialText(input))
        {
            WarningSpecialText();
            return;
        }

        // The comparison is exact and case-sensitive.
        if (Global.Data.User.Nick == input) // 동일한 닉네임
        {
            WarningMyName(); //  현재 닉네임과 동일
            return;
        }

        var req = new App.Net.NickUpdate.Req(input);
        Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(req, NickUpdateResp);
    }

    private void NickUpdateResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        // These two codes become warnings and return before the general error check.
        switch (result)
        {
            case "__nick_already_existed":
                WarningSameNick();
                return;
            case "__nick_banned":
                WarningBanNick();
                return;
        }

        // Any other error result throws here, so the code below runs only on success.
        Core.Utils.Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);

        var ack = Core.Utils.NJson.Decode<App.Net.NickUpdate.Ack>(reply);
        // A null remain means no diamond balance is sent back; otherwise the balance is set and
        // the absolute cost is logged.
        if (ack.remain != null)
        {
            Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(ack.remain.value);
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Parameter(FirebaseAnalytics.ParameterItemName, "NickUpdate"), new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, App.Enum.ASSET.DIAMOND.ToString()), new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.remain.cost))));
        }

        // The new nickname is taken from the original request rather than from the reply.
        var req = (App.Net.NickUpdate.Req) reqBase;

        Global.Data.User.UpdateNick(req.nick);

        // Rebuilt because the price, description and button all depend on the nickname, which is
        // now set.
        SetData();

        if (ack.rewardList != null)
        {
            Global.Box.Arms.ApplyRewardList(ack.rewardList);
        }

        // Loads the account info panel so its nickname label shows the new name.
        GameObject go = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.ACCOUNT_INFO_PANEL);

        go.GetComponent<AccountInfoPanel>().SetNickName();

        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;

        SuccesUpdateName();
    }

    /// <summary>
    /// Each warning colours the status label red; all of them except the length warning also clear
    /// the input.
    /// </summary>
    private void WarningMyName()
    {
        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["LBNickName"].Label.color = new Color32(255, 0, 0, 255);
        nodes["LBNickName"].Label.text = Global.Manager.UI.Util.UIText("__nick_same");
    }

    private void WarningMinNickName()
    {
        nodes["LBNickName"].Label.color = new Color32(255, 0, 0, 255);

        nodes["LBNickName"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_135");
    }

    private void WarningSameNick()
    {
        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["LBNickName"].Label.color = new Color32(255, 0, 0, 255);
        nodes["LBNickName"].Label.text = Global.Manager.UI.Util.UIText("__nick_already_existed");
    }

    private void WarningBanNick()
    {
        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["LBNickName"].Label.color = new Color32(255, 0, 0, 255);
        nodes["LBNickName"].Label.text = Global.Manager.UI.Util.UIText("__nick_banned");
    }

    private void SuccesUpdateName()
    {
        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;
        // Yellow marks success, as opposed to the red used for warnings.
        nodes["LBNickName"].Label.color = new Color32(255, 255, 0, 255);
        nodes["LBNickName"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_137");
    }

    private void WarningSpecialText()
    {
        nodes["GOInputBox"].transform.GetComponent<UIInput>().value = string.Empty;
        nodes["LBNickName"].Label.color = new Color32(255, 0, 0, 255);
        nodes["LBNickName"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_136");
    }

    #region SetEvent

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

    #endregion
}
