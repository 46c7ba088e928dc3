/*
 * Renders one inbox message as a list row and handles claiming its reward. Init builds the child
 * node lookup once, stores the message and a reference time, and then SetData fills the text
 * labels and the reward area. Every later step reads the same box and nodes fields, so Init must
 * run before any click handler fires. SetText picks the title, body and sender strings by
 * box.category, decoding box.body as a JSON string map for the categories that need values from
 * it. A claim click or the raid button sends a request through ApiTrans. The accept reply reaches
 * InboxReq, which applies the rewards, opens the reward info panel, marks the box as taken and
 * redraws the row.
 */
using System;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using Core.BigInt;
using Core.Data;
using Core.Utils;
using Table;
using TBL.Data;
using UnityEngine;
using static Global;

public class PostItem : MonoBehaviour
{
    /// <summary>
    /// Child nodes under this transform, keyed by object name. The dictionary is filled on the
    /// first Init and reused when the row is initialised again for another message.
    /// </summary>
    Dictionary<string, App.UI.UnityNode> nodes;
    /// <summary>
    /// Message currently shown. InboxReq sets its state to 2 after a successful accept.
    /// </summary>
    InBox box;
    /// <summary>
    /// Reference time supplied by the caller. It is paired with the message date when LBTime shows
    /// how long ago the message arrived.
    /// </summary>
    DateTime now;

    public void Init(InBox box, DateTime now)
    {
        // The transform is walked only on the first call, so a reused row keeps its dictionary and
        // only receives new data.
        if (nodes == null)
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        this.now = now;
        this.box = box;
        SetData();
    }

    void SetData()
    {
        SetText();
        SetRewardInfo();
    }

    void SetText()
    {
        // The server date is converted to local time before ConvertTimeToLang builds the
        // elapsed-time text from it and now.
        DateTime date = Global.Utils.ToLocalTime(box.date);
        nodes["LBTime"].Label.text = Global.Manager.UI.Util.ConvertTimeToLang(now, date, true);
        // Categories with fixed wording take all three labels from UI text keys. Others build them
        // from box.body, box.name or box.items. Any category not listed falls back to the title,
        // body and name sent with the message.
        switch (box.category)
        {
            case 5:
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_165");
                nodes["LBContents"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_166");
                nodes["LBSender"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_126") + " " + Global.Manager.UI.Util.UIText("UI_ETC_156");
                break;
            case 101:
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Quiz_Event_Mail_Title_1");
                nodes["LBContents"].Label.text = Global.Manager.UI.Util.UIText("UI_Quiz_Event_Mail_Desc_1");
                nodes["LBSender"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_126").Str().Append(" ").Append(Global.Manager.UI.Util.UIText("UI_Quiz_Event_Mail_Send_1")).GetStr();
                break;
            case 7:
                // The body is a JSON object with string values. This case reads "league" and
                // "ranking" with the indexer, so a body missing either key throws
                // KeyNotFoundException.
                var bodyData7 = NJson.Decode<Dictionary<string, string>>(box.body);
                var league = Global.Data.User.PvP.league;
                CAccountLv lv = new CAccountLv();
                // Scans every AccountLv row and keeps the last one enumerated whose PvPLeague text
                // equals the body's league value. Later matches overwrite earlier ones. If nothing
                // matches, lv stays the freshly constructed CAccountLv.
                foreach (var item in Table.Manager.Inst.Reader.AccountLv)
                {
                    var it = item.Value;
                    if (bodyData7["league"] == it.PvPLeague.ToString())
                    {
                        lv = it;
                    }
                }
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_189");
                nodes["LBContents"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_190"), lv.PvPLeagueName, bodyData7["ranking"]);
                nodes["LBSender"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_126") + " " + Global.Manager.UI.Util.UIText("UI_PVP_001");
                break;
            case 8:
                // Both keys are optional here. A missing "opener" or "grade" puts an empty string
                // into the formatted contents instead of throwing.
                var bodyData8 = NJson.Decode<Dictionary<string, string>>(box.body);
                var nick = string.Empty;
                if (bodyData8.ContainsKey("opener") == true)
                    nick = bodyData8["opener"];
                var stage = string.Empty;
                if (bodyData8.ContainsKey("grade") == true)
                    stage = bodyData8["grade"];

                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_220");
                nodes["LBContents"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_221"), nick, stage);
                // The sender prefix is read from the table row directly, not through UIText(), and
                // the server-supplied sender name is appended.
                nodes["LBSender"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_126"].Text + " " + box.name;
                break;
            case 9:
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_218");
                var bodyData9 = NJson.Decode<Dictionary<string, string>>(box.body);
                var guildRaidId9 = string.Empty;
                if (bodyData9.ContainsKey("idx") == true)
                    guildRaidId9 = bodyData9["idx"];
                var bossName9 = string.Empty;
                var bossId = 0;
                // A body without "idx" skips the raid lookup and leaves bossId at 0.
                if (string.IsNullOrEmpty(guildRaidId9) == false && Table.Manager.Inst.Reader.Guild_Raid.ContainsKey(Convert.ToInt32(guildRaidId9)) == true)
                {
                    // The id string is parsed once for the ContainsKey check and again for this
                    // lookup. The raid row supplies the boss's monster id.
                    var raidRow = Table.Manager.Inst.Reader.Guild_Raid[Convert.ToInt32(guildRaidId9)];
                    bossId = raidRow.BossID;
                }
                // This lookup also runs when no raid row was found, so bossId 0 is checked too. If
                // Monster has no such key, the boss name stays empty in the formatted contents.
                if (Table.Manager.Inst.Reader.Monster.ContainsKey(bossId) == true)
                {
                    var monsterRow = Table.Manager.Inst.Reader.Monster[bossId];
                    bossName9 = monsterRow.Name;
                }

                nodes["LBContents"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_219"), bossName9);
                nodes["LBSender"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_126"].Text + " " + box.name;
                break;
            case 10:
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_275");
                var bodyData10 = NJson.Decode<Dictionary<string, string>>(box.body);
                // A missing "nick" key leaves the name empty rather than failing.
                var nickname = string.Empty;
                if (bodyData10.ContainsKey("nick") == true)
                    nickname = bodyData10["nick"];
                nodes["LBContents"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_276"), nickname);
                // The sender here is box.name alone, without the prefix that the default case
                // adds.
                nodes["LBSender"].Label.text = box.name;
                break;
            case 11:
                // Title and sender come from fixed table text. The body then supplies dealer,
                // grade, pet and reward values, all read without key checks. So "dealer", "grade",
                // "petTableId", "level", "change_drug_reward" and "pet_food_reward" must all be
                // present.
                nodes["LBTitle"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_299"].Text;
                nodes["LBSender"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_300"].Text;

                var bodyData11 = NJson.Decode<Dictionary<string, string>>(box.body);
                var dealerName = string.Empty;
                // The dealer name comes from Helper when the user's HelperInven holds this id, and
                // from Character otherwise. Either indexer requires the id to exist in that table.
                var dealerId = Convert.ToInt32(bodyData11["dealer"]);
                if (Global.Data.User.HelperInven.ContainsKey(dealerId) == true)
                {
                    CHelper dealerData = Table.Manager.Inst.Reader.Helper[dealerId];
                    dealerName = dealerData.Name;
                }
                else
                {
                    CCharacter dealerData = Table.Manager.Inst.Reader.Character[dealerId];
                    dealerName = dealerData.Name;
                }
                // The grade string is parsed to an int and cast to PET_GRADE before being
                // localised.
                string gradeName = PetUtil.ToLocalizedGradeName((App.Enum.PET_GRADE)Convert.ToInt32(bodyData11["grade"]));
                string petName;
                CPets petData = Table.Manager.Inst.Reader.Pets[Convert.ToInt32(bodyData11["petTableId"])];
                petName = petData.Name;
                var petLevel = bodyData11["level"];
                var changeDrugReward = bodyData11["change_drug_reward"];
                var petFoodReward = bodyData11["pet_food_reward"];

                // Six arguments fill the contents format in this order: dealer, grade, pet name,
                // level, drug reward and food reward.
                nodes["LBContents"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_297"), dealerName, gradeName, petName, petLevel, changeDrugReward, petFoodReward);
                break;
            case 12:
                nodes["LBTitle"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_299"].Text;
                nodes["LBSender"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_300"].Text;

                // Decoded the same way as category 11, but "pet_food_reward" is not read and the
                // contents format takes five arguments.
                var bodyData12 = NJson.Decode<Dictionary<string, string>>(box.body);
                var dealerName12 = string.Empty;
                var dealerId12 = Convert.ToInt32(bodyData12["dealer"]);
                if (Global.Data.User.HelperInven.ContainsKey(dealerId12) == true)
                {
                    CHelper dealerData = Table.Manager.Inst.Reader.Helper[dealerId12];
                    dealerName12 = dealerData.Name;
                }
                else
                {
                    CCharacter dealerData = Table.Manager.Inst.Reader.Character[dealerId12];
                    dealerName12 = dealerData.Name;
                }

                string gradeName2 = PetUtil.ToLocalizedGradeName((App.Enum.PET_GRADE)Convert.ToInt32(bodyData12["grade"]));
                string petName2;
                CPets petData2 = Table.Manager.Inst.Reader.Pets[Convert.ToInt32(bodyData12["petTableId"])];
                petName2 = petData2.Name;
                var petLevel2 = bodyData12["level"];
                var changeDrugReward12 = bodyData12["change_drug_reward"];

                nodes["LBContents"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ETC_298"), dealerName12, gradeName2, petName2, petLevel2, changeDrugReward12);
                break;
            case 13:
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ArmsMyth_17");
                // Shows the count of the first attached item, so this case needs box.items to hold
                // at least one entry.
                nodes["LBContents"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ArmsMyth_18"), box.items[0].count);
                nodes["LBSender"].Label.text = Global.Manager.UI.Util.UIText("UI_ArmsMyth_19");
                break;
            case 17:
                nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Monthly_Mail_Title");
                nodes["LBContents"].Label.text = Global.Manager.UI.Util.UIText("UI_Monthly_Mail_Desc");
                // The sender format is filled with the game title text.
                nodes["LBSender"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_Monthly_Mail_Sender"), Global.Manager.UI.Util.UIText("Game_Title"));
                break;
            default:
                // Unlisted categories show the message's own title and raw body text.
                nodes["LBTitle"].Label.text = box.title;
                nodes["LBContents"].Label.text = box.body;
                nodes["LBSender"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_126"].Text + " " + box.name;
                break;
        }
    }

    void SetRewardInfo()
    {
        // All four reward states are hidden first. When the row is reused or redrawn after a
        // claim, only the one chosen below stays visible.
        nodes["GOPresentNone"].GameObject.SetActive(false);
        nodes["GOPresent"].GameObject.SetActive(false);
        nodes["GOGotPresent"].GameObject.SetActive(false);
        nodes["GORaid"].GameObject.SetActive(false);

        // With no items, category 8 shows the raid button and every other category shows the
        // no-present marker. With items, state 1 shows the claim button and any other state shows
        // the claimed marker. For example, after InboxReq sets state to 2 and calls SetData, a box
        // with items switches from GOPresent to GOGotPresent.
        if (box.items == null)
        {
            switch (box.category)
            {
                case 8:
                    {
                        nodes["GORaid"].GameObject.SetActive(true);
                        // onClick is assigned rather than added, so repeated SetData calls replace
                        // the handler instead of stacking it.
                        UIEventListener.Get(nodes["GORaidBtn"].GameObject).onClick = ClickGoRaid;
                    }
                    break;
                default:
                    {
                        nodes["GOPresentNone"].GameObject.SetActive(true);
                    }
                    break;

            }
        }
        else if (box.state == 1)
        {
            nodes["GOPresent"].GameObject.SetActive(true);
            UIEventListener.Get(nodes["GOPsCfBtn"].GameObject).onClick = ClickGetRewardBtn;
        }
        else
        {
            nodes["GOGotPresent"].GameObject.SetActive(true);
        }
    }

    void SetMessageCheck()
    {
        // Sends an accept only for item-less boxes still in state 1. The reply goes through the
        // same InboxReq handler as a reward claim.
        if (box.items == null && box.state == 1)
        {
            var acceptReq = new InBoxAccept.Req(box.gid);
            Singleton<ApiTrans>.Inst.Push(acceptReq, InboxReq);
        }
    }

    void ClickGetRewardBtn(GameObject go)
    {

        // The accept request carries only the message gid. The outcome is handled in InboxReq.
        InBoxAccept.Req reqObj = new InBoxAccept.Req(box.gid);
        Singleton<ApiTrans>.Inst.Push(reqObj, InboxReq);
    }

    void ClickGoRaid(GameObject go)
    {
        var roB = new RaidBossInfo.Req();
        // On reply, the reward panel is closed when the lookup returns one, and the raw result and
        // reply are handed to MainPanel.LoadRaidPanel.
        Singleton<ApiTrans>.Inst.Push(roB, (res, reply, req) =>
        {
            var rewardPanel = Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.REWARD_PANEL] as RewardPanel;
            if (rewardPanel)
            {
                rewardPanel.EndPanel();
            }
            var mainPanel = Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.MAIN_PANEL] as MainPanel;
            if (mainPanel)
            {
                mainPanel.LoadRaidPanel(res, reply);
            }
        });
    }

    void InboxReq(string result, string reply, ReqBase reqBase)
    {
        // A failed accept throws here, before any reward is applied or the box state changes.
        Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
        var acceptAck = NJson.Decode<InBoxAccept.Ack>(reply);
        if (acceptAck.rewardList != null)
        {
            // Each reward entry's items are applied to the local arms data and then gathered into
            // a separate list for display. A null rewardList skips both loops, and the info panel
            // opens with an empty list.
            for (int i = 0; i < acceptAck.rewardList.Count; i++)
            {
                var reward = acceptAck.rewardList[i];
                Global.Box.Arms.ApplyRewardList(reward.items);
            }
        }
        var rewardList = new List<RewardList>();
        if (acceptAck.rewardList != null)
        {
            for (int i = 0; i < acceptAck.rewardList.Count; i++)
            {
                rewardList.Add(acceptAck.rewardList[i].items);
            }
        }


        // The category and the gathered lists are passed as panel data. RewardInfoPanel.Init reads
        // an int and a List<RewardList> in that order.
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.REWARD_INFO_PANEL, box.category, rewardList);
        // Setting state 2 before SetData makes SetRewardInfo switch the row to the claimed marker.
        box.state = 2;
        SetData();
        AssetPanel assetPanel = Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.ASSET_PANEL] as AssetPanel;
        // The asset panel's inbox notification is refreshed after the claim. The cast result is
        // used without a null check, so that panel must be registered.
        assetPanel.SetInboxNotify();
        RewardPanel repairsPanel = Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.REWARD_PANEL] as RewardPanel;
        if (repairsPanel)
        {
            // ResetPanel is called only when the reward panel lookup returns an instance.
            repairsPanel.ResetPanel();
        }
    }
}
