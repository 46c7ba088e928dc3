/*
 * Shows a revival prompt for one fallen character in a defense battle. It is driven by four values
 * passed to Init: the character index, revivals already used, a gold amount and a close callback.
 * UpdateTickets fills the ticket, revival and description labels. It also shows a cover object
 * whenever no ticket or no revival is left, and the revive handler checks that cover before
 * sending anything. A successful revive request stores the server's counts, revives the character
 * in the running battle, calls the close callback and ends the panel. Buying tickets opens a
 * second panel that calls back into UpdateTickets.
 */
using App.Enum;
using App.Game;
using App.Net;
using App.UI;
using Core.BigInt;
using Core.Utils;
using static Global;
using System;
using TBL;
using TBL.Data;
using UnityEngine;

public class DefenseBattleRevivalPanel : TSBasePanel
{
    [SerializeField]
    UIButton buttonClose;

    [SerializeField]
    UIButton buttonRevive;

    [SerializeField]
    GameObject buttonReviveCoverObj;

    [SerializeField]
    UISprite iconCharacter;

    [SerializeField]
    UILabel labelTicketAmount;

    [SerializeField]
    UIButton buttonTicketBuy;

    [SerializeField]
    UILabel labelRevivals;

    [SerializeField]
    UILabel labelDesc;


    /// <summary>
    /// Becomes 1 after the first Init so the button handlers are registered only once, while the
    /// remaining setup runs on every Init.
    /// </summary>
    int isInit = 0;

    int charIdx;
    int revivalCount;
    BigInteger getGold;
    Action onClose;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (isInit.Equals(0))
        {
            isInit = 1;
            //init.

            SetEvents();
        }

        // The data array must hold at least four entries in exactly this order and with these
        // boxed types, or the casts throw.
        charIdx = (int)data[0];
        revivalCount = (int)data[1];
        getGold = (BigInteger)data[2];
        onClose = (Action)data[3];

        iconCharacter.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx);

        UpdateTickets();
    }


    private void UpdateTickets()
    {
        labelTicketAmount.text = string.Format("{0}/{1}", Global.Data.User.MineRevivalTicket.Count, Global.Data.User.MineRevivalTicket.Max);
        // Remaining revivals are the configured limit minus those already used; with a limit of 3
        // and revivalCount 1 the labels receive 2 and 3.
        labelRevivals.text = string.Format(Manager.UI.Util.UIText("UI_DefMod_065"),
                                          (int)Table.Manager.Inst.Reader.CONST["Mine_MemRevivalCount"].Value - revivalCount,
                                          (int)Table.Manager.Inst.Reader.CONST["Mine_MemRevivalCount"].Value);
        labelDesc.text = string.Format(Manager.UI.Util.UIText("UI_DefMod_064"), getGold.ToDisplay());

        // The cover is shown when the user has zero tickets or remaining revivals reach zero or
        // below, e.g. limit 3 with revivalCount 3.
        buttonReviveCoverObj.SetActive(Global.Data.User.MineRevivalTicket.Count <= 0 ||
                                       !((int)Table.Manager.Inst.Reader.CONST["Mine_MemRevivalCount"].Value - revivalCount > 0));
    }

    private void SetEvents()
    {
        EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
        EventDelegate.Add(buttonRevive.onClick, OnClickButtonRevive);
        EventDelegate.Add(buttonTicketBuy.onClick, OnClickButtonTicketBuy);
    }


    public void OnClickButtonClose()
    {
        if (onClose != null)
        {
            onClose();
        }

        EndPanel();
    }

    private void OnClickButtonRevive()
    {
        // The button stays clickable under the cover, so this check is what actually stops the
        // request.
        if (buttonReviveCoverObj.activeSelf)
        {
            //graying.
            return;
        }

        ReqMineCharacterRevival();
    }

    private void OnClickButtonTicketBuy()
    {
        // OnChangeTickets becomes the buy panel's refresh callback, and false hides that panel's
        // diamond-shop button.
        Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_REVIVAL_TICKET_BUY_PANEL, new Action(OnChangeTickets), false);
    }

    private void OnChangeTickets()
    {
        UpdateTickets();
    }

    private void ReqMineCharacterRevival()
    {
        // The connecting indicator is ended first in the callback, so it closes on success and on
        // failure alike.
        Manager.UI.Panel.ShowSmallConnectingPanel();

        ApiTrans.Inst.Push(new MineCharacterRevival.Req(), (result, reply, reqBase) =>
        {
            Manager.UI.Panel.EndSmallConnectingPanel();

            if (result == "success")
            {
                MineCharacterRevival.Ack ack = NJson.Decode<MineCharacterRevival.Ack>(reply);

                // Only user data is updated here; the local revivalCount is not changed because
                // the panel ends below.
                Global.Data.User.DefenseBattleRevivalCount = ack.revivalCount;

                //revive.
                App.Game.DefenseBattle battle = Manager.Battle.DefenseBattle;
                if (battle != null)
                {
                    battle.ReviveCharacter(charIdx);
                }

                //ticket.
                Global.Data.User.MineRevivalTicket.Set((TicketBase)ack.remainTicket);

                // onClose runs before EndPanel, the same order as the close button uses.
                if (onClose != null)
                {
                    onClose();
                }

                EndPanel();
            }
            else
            {
                // On failure the result string is used as a UI text key for the popup body, and
                // the panel stays open.
                Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Manager.UI.Util.UIText("UI_ETC_140"), Manager.UI.Util.UIText(result));
            }
        });
    }
}
