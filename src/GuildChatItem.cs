/*
 * GuildChatItem fills one recycled row of the guild chat list. Init looks up the named child nodes
 * once, stores the item, and calls SetMsg. SetMsg first resets every part it may have switched on
 * for a previous item, then sets the row up by rowNum and message type. The nickname click and the
 * join-request click both send a UserSummary request for the item's nick. Their callbacks decode
 * the reply and open the guild user info panel with different view types.
 */
using System.Collections.Generic;
using App.UI;
using App.Data;
using Core.Utils;
using UnityEngine;

using Net = App.Net;
using GUILD_MSG_TYPE = App.Enum.GUILD_MSG_TYPE;

public class GuildChatItem : MonoBehaviour
{
    /// <summary>
    /// Child nodes keyed by object name. They are filled on the first Init and reused on every
    /// later Init of this row.
    /// </summary>
    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// The item currently shown. The network callbacks read it when the reply arrives, so they use
    /// whatever item was last assigned by Init.
    /// </summary>
    App.UI.GuildChat.Item item;

    /// <summary>
    /// here: 리스트에 추가될 메시지들은 이곳에 초기화로 들어가게 된다.
    /// </summary>
    public void Init(App.UI.GuildChat.Item item)
    {
        // The lookup runs only once because Init is called again each time the wrap content
        // recycles this row for another item.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
        }

        this.item = item;

        SetMsg();
    }

    private void SetMsg()
    {
        // Handlers are cleared before anything else, so a reused row keeps no click handler from
        // its previous item.
        UIEventTrigger trigger = this.GetComponent<UIEventTrigger>();
        trigger.onClick.Clear();
        UIEventListener.Get(nodes["GOSupportBtn"].GameObject).onClick = null;

        nodes["GONickGrp"].GameObject.SetActive(false);
        nodes["LBMsg"].GameObject.SetActive(false);
        nodes["GOPotionGrp"].GameObject.SetActive(false);
        // The collider goes back to the full 330x40 size on every call. Only rows 1 and 2 of a
        // donation request narrow it again below.
        BoxCollider boxCollider = transform.GetComponent<BoxCollider>();
        boxCollider.center = new Vector3(0f, 0f, 0f);
        boxCollider.size = new Vector3(330f, 40f, 1f);
        
        // The date is divided by 1000 before conversion, so a stored 1,700,000,000,000 is passed
        // as 1,700,000,000.
        System.DateTime last = Global.Utils.ToLocalTime(this.item.info.date / 1000);
        nodes["GOTime"].Label.text = last.ToString("yyyy-MM-dd HH:mm");

        // Row 0 of a chat message shows only the nickname header and leaves LBMsg hidden. Its text
        // rows have rowNum 1 or more and fall to the final else.
        if (this.item.rowNum == 0 && this.item.info.type == (int)GUILD_MSG_TYPE.CHAT)
        {
            nodes["GONickName"].Label.text = this.item.info.nick;
            nodes["GONickGrp"].GameObject.SetActive(true);

            // Here the sender is matched by GuildUUID against info.uuid. The text rows below match
            // by nickname instead.
            if (Global.Data.User.GuildUUID == this.item.info.uuid)
            {
                nodes["SPNickBg"].Sprite.color = new Color32(168, 104, 0, 255);
                nodes["GONickName"].Label.color = new Color32(255, 255, 255, 255);
            }
            else
            {
                nodes["SPNickBg"].Sprite.color = new Color32(57, 80, 110, 255);
                nodes["GONickName"].Label.color = new Color32(182, 219, 238, 255);
            }

            // here: 채팅 메시지 닉네임 클릭 이벤트 설정
            EventDelegate evt = new EventDelegate();
            // The delegate is bound by method name, so CallUserInfoDetail must stay public and
            // keep this exact name.
            evt.Set(this.gameObject.GetComponent<GuildChatItem>(), "CallUserInfoDetail");
            trigger.onClick.Add(evt);
        }
        else if (this.item.info.type == (int)GUILD_MSG_TYPE.DONATION_ARMS_REQ)
        {
            if (this.item.rowNum == 0)
            {
                nodes["GOPotionGrp"].GameObject.SetActive(true);
                UIEventListener.Get(nodes["GOSupportBtn"].GameObject).onClick = ClickSupportBtn;
            }
            else
            {
                // Center -55 with width 220 spans x -165 to 55, instead of -165 to 165. The left
                // edge stays where it was and the right 110 units no longer take clicks.
                if (this.item.rowNum == 1 || this.item.rowNum == 2)
                {
                    boxCollider.center = new Vector3(-55f, 0f, 0f);
                    boxCollider.size = new Vector3(220f, 40f, 1f);
                }

                nodes["LBMsg"].GameObject.SetActive(true);
                // These donation rows show an empty label, not item.row.
                nodes["LBMsg"].Label.text = string.Empty;
            }
        }
        else
        {
            // item.row is the text for this single row of the message.
            nodes["LBMsg"].Label.text = item.row;
            nodes["LBMsg"].GameObject.SetActive(true);

            if (this.item.info.type == (int)GUILD_MSG_TYPE.CHAT)
            {
                if (Global.Data.User.Nick == this.item.info.nick)
                {
                    nodes["LBMsg"].Label.color = new Color32(255, 255, 255, 255);
                }
                else
                {
                    nodes["LBMsg"].Label.color = new Color32(182, 219, 238, 255);
                }
            }
            else
            {
                // System messages default to green. Only MIMIC_REWARD and JOIN_REQ override it,
                // and every other type keeps the default.
                Color msgColor = new Color32(194, 255, 135, 255);
                switch ((GUILD_MSG_TYPE)this.item.info.type)
                {
                    case GUILD_MSG_TYPE.MIMIC_REWARD:
                        msgColor = new Color32(255, 186, 210, 255);
                        break;
                    case GUILD_MSG_TYPE.JOIN_REQ:
                        msgColor = new Color32(255, 221, 034, 255);
                        break;
                }

                nodes["LBMsg"].Label.color = msgColor;
            }
        }
    }

    // here: 서포트 요청 채팅을 클릭했을때 오픈하는 창의 정보를 구사하는 곳
    private void OpenJoinReqPanel()
    {
        // No code in this class calls this. GuildChatingPanel attaches it by name to JOIN_REQ
        // rows, and the reply goes to OnRecv.
        Net.UserSummary.Req req = new Net.UserSummary.Req();
        req.nick = this.item.info.nick;
        Singleton<Net.ApiTrans>.Inst.PushSync(req, this.OnRecv);
    }

    //here: 서포트 요청
    void ClickSupportBtn(GameObject go)
    {
        // The support button only writes a log line.
        AppLogger.Info("Click......Support");
    }

    /// <summary>
    /// here: 서포트 요청 채팅을 클릭했을때 오픈하는 창의 서버에서 내려오는 정보를 받는 곳
    /// </summary>
    private void OnRecv(string result, string reply, Net.ReqBase req)
    {
        if (result != "success")
        {
            // Any result other than "success" opens a popup, with the result string used as a UI
            // text key.
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            return;
        }

        // here: 성공시 길드원 정보 패널을 띄운다
        Net.UserSummary.Ack ack = NJson.Decode<Net.UserSummary.Ack>(reply);
        // Opens in JOIN view with item.info. OnRecvInfo opens in COMMEND view with the whole item.
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GUILD_USER_INFO_PANEL, GuildUserInfoPanel.VIEW_TYPE.JOIN, this.item.info, ack);
    }

    // here: 채팅 메시지 닉네임 클릭 이벤트로 실행됨
    public void CallUserInfoDetail()
    {
        Net.UserSummary.Req req = new Net.UserSummary.Req();
        req.nick = this.item.info.nick;
        Singleton<Net.ApiTrans>.Inst.PushSync(req, this.OnRecvInfo);
    }

    // here: 채팅 메시지 닉네임 클릭 이벤트 응답
    private void OnRecvInfo(string result, string reply, Net.ReqBase req)
    {
        if (result != "success")
        {
            // On failure nothing is shown, unlike OnRecv.
            return;
        }

        Net.UserSummary.Ack ack = NJson.Decode<Net.UserSummary.Ack>(reply);
        // here: 정상인 경우 GUILD_USER_INFO_PANEL를 띄우라는 명령이 떨어짐
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GUILD_USER_INFO_PANEL, GuildUserInfoPanel.VIEW_TYPE.COMMEND, this.item, ack);
    }
}
