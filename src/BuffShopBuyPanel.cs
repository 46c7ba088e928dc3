/*
 * Shows a buff-shop item's popup and buys it with an in-game asset. Init reads the CShop entry
 * from data[0], and SetData fills the title, level, description, cost and event icon from the
 * entry and its buff-shop state. CheckEndPanel, called first, closes the panel when the item can't
 * be bought now. After each purchase attempt SetData runs again, and Update watches the event end
 * time to hide the event icon once it has passed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Enum;
using static App.UI.UIApiList;
using Core.Utils;
using Table;
using TBL.Data;
using UnityEngine;
using App.UI;

public class BuffShopBuyPanel : TSBasePanel
{
    private Dictionary<string, UnityNode> nodes;
    private CShop info;
    private long eventEndTime = 0;

    public BuffShopBuyPanel()
    {
    }

    /// <summary>
    /// Nodes are gathered before base.Init and only on the first call; every call takes data[0] as
    /// the CShop entry and refreshes all fields.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent();
        }

        base.Init(panel, data);
        info = (CShop)data[0];
        SetData();
    }

    public void SetData()
    {
        CheckEndPanel();
        SetTitle();
        SetLevel();
        SetDesc();
        SetCost();
        SetEventIcon();
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GOBuyBtn"].GameObject).onClick = ClickBuyItem;
    }

    /// <summary>
    /// Closes the panel when the item isn't available. For BuyingCash 2, the cap check needs the
    /// balance to cover the price, and a level below both the max level and PartyLv times the table
    /// constant (party level 10 and constant 3 block at level 30), unless the max level is 0. For
    /// Type 11, while speed 3 is active, it closes once the remaining time exceeds the limit minus
    /// Lifetime or the balance is short. Any nonzero cooldown closes it, except for ID 12.
    /// </summary>
    private void CheckEndPanel()
    {
        nodes["GOBuyBtn"].GameObject.SetActive(true);
        var price = Global.Manager.UI.Data.BuffShop[info.ID].GetPrice();
        var buffShop = Global.Manager.UI.Data.BuffShop[info.ID];
        if (info.BuyingCash == 2)
        {
            if (buffShop.CoolTime() == 0 || info.Type == 10 || info.ID != 12)
            {
                var isEnough = Global.Data.User.Assets[(ASSET)info.BuyingCash].Value >= price;
                var isLimitOverPartyLv = (buffShop.Level >= Global.Data.User.PartyLv *
                                          Singleton<Table.Manager>.Inst.Reader.CONST["Shop_AccLv_Condition"].Value);
                var isMaxLevel = (buffShop.Level >= info.MaxLevel);
                var isInit = buffShop == null;
                var isNoMaxLevel = info.MaxLevel == 0;

                // && binds tighter than ||, so this is ((under both caps) || isInit ||
                // isNoMaxLevel) && isEnough.
                var isBuyable = (!isLimitOverPartyLv && !isMaxLevel || isInit || isNoMaxLevel) && isEnough;

                if (isLimitOverPartyLv || !isBuyable)
                {
                    nodes["GOBuyBtn"].GameObject.SetActive(false);
                    EndPanel();
                }
            }
        }
        
        if (info.Type == 11)
        {
            if (Global.Manager.UI.Data.GameSpeed.GetSpeed() == 3)
            {
                var speed3BuyLimitTime = Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_3_Buy_Limit"].Value;
                var isNotEnough = Global.Data.User.Assets[(ASSET)info.BuyingCash].Value < price;
                
                if (Global.Manager.UI.Data.GameSpeed.GetTime() > (speed3BuyLimitTime - info.Lifetime) || isNotEnough)
                {
                    EndPanel();
                }
            }
        }

        if (buffShop.CoolTime() != 0 && info.ID != 12)
        {
            EndPanel();
        }
    }

    private void SetTitle()
    {
        nodes["LBTitle"].Label.text = info.Name;
    }

    private void SetLevel()
    {
        var data = Global.Manager.UI.Data.BuffShop[info.ID].BuffShopItem;
        var price = Global.Manager.UI.Data.BuffShop[info.ID].GetPrice();
        int lv = 0;
        if (data != null)
        {
            if (price != -1)
            {
                lv = data.Level;
            }
            else
            {
                lv = data.Level;
            }
        }

        nodes["LBLevel"].Label.text = GetInfoLevelStr(lv);
    }

    /// <summary>
    /// Level defaults to 1 and is clamped to at least 1. ID 3 shows two values from linear formulas
    /// rounded to one decimal, so at level 3 with RewardInit 10 and RewardInc(0) 2 the initial rate
    /// is 14. Descriptions with {…} placeholders get rich-text formatting. Otherwise, time-scale ID
    /// 12 appends the remaining time, and gold buy appends the gold balance. Exceptions leave the
    /// label unchanged.
    /// </summary>
    private void SetDesc()
    {
        try
        {
            var data = Global.Manager.UI.Data.BuffShop[info.ID].BuffShopItem;

            MatchCollection matchCollection = Regex.Matches(info.Description, @"{([^}]*)}");
            var level = (data == null ? 1 : data.Level);
            level = (level < 1 ? 1 : level);
            // special case since it displays both value initial and increase in one display 
            if (info.ID == 3)
            {
                var upRate = info.Rewardpar(0) + (level - 1) * info.Rewardpar(1);
                var initRate = info.RewardInit + (level - 1) * info.RewardInc(0);

                var richText = string.Format(info.Description, Math.Round(initRate, 1), Math.Round(upRate, 1));
                nodes["LBDesc"].Label.text = richText;
                return;
            }

            if (matchCollection.Count > 0)
            {
                float value;
                switch ((SHOP_BUFF)info.Type)
                {
                    case SHOP_BUFF.DANCE_RATE_UP:
                        // special case for showing shopbuff values 
                        double d = App.Game.GameStats.GetShopBuffValue(level, info);
                        // Linear in level but capped at Rewardpar(2); the computed shop-buff value
                        // d is then put into the remaining format slot.
                        value = info.Rewardpar(0) + info.Rewardpar(1) * level;
                        if (value > info.Rewardpar(2))
                        {
                            value = info.Rewardpar(2);
                        }

                        var rich = Global.Utils.ToRichTextFmt(matchCollection, info.DescriptionPopup, value);
                        rich = string.Format(rich, d.ToString());
                        nodes["LBDesc"].Label.text = rich;

                        break;
                    default:
                        value = (float)App.Game.GameStats.GetShopBuffValue(level, info);
                        nodes["LBDesc"].Label.text = Global.Utils.ToRichTextFmt(matchCollection, info.DescriptionPopup, value);
                        break;
                }
            }
            else
            {
                string desc = info.DescriptionPopup;
                switch ((SHOP_BUFF)info.Type)
                {
                    case SHOP_BUFF.TIME_SCALE_UP:
                    {
                        if (info.ID == 12)
                        {
                            if (data == null || data.TTL == 0)
                            {
                                desc = desc + " " + 0;
                            }
                            else
                            {
                                long ttl = 0;
                                // With speed 3 running, the live speed timer is shown instead of
                                // the stored TTL.
                                if (Global.Manager.UI.Data.GameSpeed.GetSpeed() == 3)
                                {
                                    ttl = (long)Global.Manager.UI.Data.GameSpeed.GetTime();
                                }
                                else
                                {
                                    ttl = (long)data.TTL;
                                }

                                desc = desc + " " + Global.Manager.UI.Util.ConvertSecToTimeString(ttl);
                            }
                        }
                    }
                        break;
                    case SHOP_BUFF.GOLD_BUY:
                        desc = desc + " " + Global.Data.User.Assets[ASSET.GOLD].Value.ToDisplay(false);
                        break;
                }

                nodes["LBDesc"].Label.text = desc;
            }
        }
        catch (Exception e)
        {
        }
    }

    private void SetCost()
    {
        var data = Global.Manager.UI.Data.BuffShop[info.ID].BuffShopItem;
        var price = Global.Manager.UI.Data.BuffShop[info.ID].GetPrice();
        // A MaxLevel of 0 means no cap, so the price stays visible at any level; at the cap a dash
        // replaces it.
        bool isMax = (data != null && data.Level >= info.MaxLevel) && (info.MaxLevel != 0);
        string costStr = (isMax ? "-" : price.ToString("n0"));
        nodes["LBCost"].Label.text = costStr;
    }

    /// <summary>
    /// Time-scale items get no level text, gold-buy items show stage gold times ShopPar, and others
    /// show the level label or, at level 0, a separate text.
    /// </summary>
    private string GetInfoLevelStr(int level)
    {
        string levelStr = string.Empty;

        switch ((SHOP_BUFF)info.Type)
        {
            case SHOP_BUFF.TIME_SCALE_UP:
                break;
            case SHOP_BUFF.GOLD_BUY:
                levelStr = (Global.Manager.Battle.Now.StageGainGolds() * info.ShopPar).ToDisplay(false);
                break;
            default:
                if (level > 0)
                {
                    levelStr = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_004"].Text + " " + level;
                }
                else
                {
                    levelStr = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_106"].Text;
                }

                break;
        }

        return levelStr;
    }

    private void ClickBuyItem(GameObject go)
    {
        Global.Manager.UI.Data.BuffShop.BuyGoodsByAsset(info.ID, Next);
    }

    /// <summary>
    /// Refreshes every field whether or not the purchase succeeded, so CheckEndPanel may close the
    /// panel after a purchase.
    /// </summary>
    protected void Next(bool isSuccess)
    {
        SetData();
    }
    
    /// <summary>
    /// A lookup result with no ByteBuffer means no active event for this item; otherwise its end
    /// time is kept for ResetEventIcon.
    /// </summary>
    private void SetEventIcon()
    {
        eventEndTime = 0;
        var evt = Global.Info.Events.GetEvent(global::App.Enum.SHOP_EVENT.GOODS, info.ID);
        if (evt.ByteBuffer == null)
        {
            nodes["GOEventIcon"].GameObject.SetActive(false);
            return;
        }
        nodes["GOEventIcon"].GameObject.SetActive(true);
        eventEndTime = Global.Info.Events.GetEventEndTime(global::App.Enum.SHOP_EVENT.GOODS, info.ID);
    }
    
    /// <summary>
    /// Called every frame from Update; 0 means no event. Once the local current time is past the
    /// event's end, the icon is hidden and the cost label refreshed.
    /// </summary>
    private void ResetEventIcon()
    {
        if (eventEndTime == 0)
            return;
        DateTime localEventEndTime = Global.Utils.ToLocalTime(eventEndTime);
        DateTime localCurrentTime = Global.Utils.ToLocalTime();
        
        int intervalEndTime = System.DateTime.Compare(localCurrentTime, localEventEndTime);
        if (intervalEndTime > 0)
        {
            nodes["GOEventIcon"].GameObject.SetActive(false);
            SetCost();
        }
    }

    public void Update()
    {
        ResetEventIcon();
    }
}
