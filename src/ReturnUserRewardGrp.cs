/*
 * Shows the account-state reward panel. It sets title and guide text for the target account state,
 * fills the child ReturnUserRewardItem components from AccountReward table rows whose
 * ConditionUserType matches that state, and sends a claim request when the get button is clicked.
 * The constructor caches the node lookup and the item components once, so Init can be called again
 * with another state or karma value. Init also wires the button, so it must run before a click
 * does anything. On success the returned karma values are stored, rewards applied, an open event
 * panel refreshed and a reward info panel shown; on failure a popup shows the result.
 */
using System;
using System.Collections.Generic;
using App.UI;
using App.Enum;
using Core.Utils;
using UnityEngine;

public class ReturnUserRewardGrp
{
  Dictionary<string, UnityNode> nodes = null;
  GameObject gameObject;

  /// <summary>
  /// Table rows are mapped onto these items by position, in the order the table enumerates them,
  /// not by any key.
  /// </summary>
  ReturnUserRewardItem[] items;
  ulong rewardKarma;
  ACCOUNT_STATE targetUserState = ACCOUNT_STATE.RETURN_USER;

  public ReturnUserRewardGrp(GameObject gameObject)
  {
    this.gameObject = gameObject;
    this.nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);
    items = this.gameObject.transform.GetComponentsInChildren<ReturnUserRewardItem>();
  }

  /// <summary>
  /// karma_value is only passed to rows whose EventType is 10000; every other row gets 0 karma.
  /// </summary>
  public void Init(ulong karma_value, ACCOUNT_STATE target_user = ACCOUNT_STATE.RETURN_USER)
  {
    this.rewardKarma = karma_value;
    targetUserState = target_user;
    SetData();
    SetClickEvent();
  }

  void SetData()
  {
    // Any other state leaves the title and guide labels unchanged.
    switch (targetUserState)
    {
      case ACCOUNT_STATE.NORMAL:
        nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_49");
        nodes["LBGuide"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_50");
        break;
      case ACCOUNT_STATE.NEW_USER:
        nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_45");
        nodes["LBGuide"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_46");
        break;
      case ACCOUNT_STATE.RETURN_USER:
        nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_30");
        nodes["LBGuide"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_31");
        break;
    }

    // check counts every matching row, even past items.Length, so surplus rows are skipped instead
    // of overwriting. For example, with three items and five matching rows, rows four and five are
    // not shown.
    int check = 0;
    foreach (var item in Core.Utils.Singleton<Table.Manager>.Inst.Reader.AccountReward)
    {
      if (item.Value.ConditionUserType == (int)targetUserState)
      {
        if (item.Value.EventType == 10000)
        {
          if (items.Length > check)
          {
            items[check].Init(item.Value.EventType, 0, item.Value.ClassType, rewardKarma);
          }
        }
        else
        {
          if (items.Length > check)
          {
            items[check].Init(item.Value.EventType, item.Value.RewardCount, item.Value.ClassType, 0);
          }
        }
        check++;
      }
    }
  }

  /// <summary>
  /// Clearing first keeps repeated Init calls from stacking several handlers on the same button.
  /// </summary>
  void SetClickEvent()
  {
    // Event 설정 전 모든 이벤트 제거
    nodes["GORewardGetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
    // 보상 받기
    EventDelegate.Add(nodes["GORewardGetBtn"].GameObject.GetComponent<UIButton>().onClick,
      new EventDelegate.Callback(OnClickRewardGetBtn));
  }

  void OnClickRewardGetBtn()
  {
    // This panel is closed at the start of the callback, whether the request succeeded or not.
    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
    Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(new App.Net.GetRewardForAccountState.Req(), (result, reply, reqBase) =>
    {
      GameObject gameObj = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
      gameObj.GetComponent<SubBasePanel>().EndPanel();
      if (result == "success")
      {
        App.Net.GetRewardForAccountState.Ack ack = Core.Utils.NJson.Decode<App.Net.GetRewardForAccountState.Ack>(reply);
        if (ack.karma != null)
        {
          Global.Data.User.Assets[App.Enum.ASSET.KARMA].SetCost(ack.karma.value);
        }
        if (ack.accumKarma != null)
        {
          Global.Data.User.Assets[App.Enum.ASSET.KARMA_ACCUM].SetCost(ack.accumKarma.value);
        }

        Global.Box.Arms.ApplyRewardList(ack.rewards);

        UI_PANEL panel = Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.EVENT_PANEL);
        // A NONE result means the event panel is not open, so there is nothing to refresh.
        if (panel != UI_PANEL.NONE)
        {
          GameObject eventObj = Global.Manager.UI.Panel.GetPanel(UI_PANEL.EVENT_PANEL);
          EventPanel eventPanel = eventObj.GetComponent<EventPanel>();

          if (ack.karma != null)
          {
            // Without karma in the reply the panel is refreshed with an empty string.
            eventPanel.RefreshPanel(ack.karma.cost);
          }
          else
          {
            eventPanel.RefreshPanel(string.Empty);
          }
        }

        // The single reward list from the reply is passed as a one-element list.
        List<App.Net.RewardList> rewards = new List<App.Net.RewardList>();
        rewards.Add(ack.rewards);
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_INFO_PANEL, (int)REWARD_INFO_TYPE.NONE, rewards);
      }
      else
      {
        // The failure result string is itself used as the text key for the popup body.
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
      }
    });
  }

  public void SetActive(bool isActive)
  {
    this.gameObject.SetActive(isActive);
  }
}
