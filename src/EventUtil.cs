/*
 * Decides when to open the event package panel and the monthly VIP panels, and supplies the
 * helpers those decisions rely on. The event popup is gated by a one-shot flag, a next-show
 * timestamp kept in PlayerPrefs, currently open panels, and a special billing package that matches
 * the user's account state and is present in the loaded store metadata. The VIP popup compares
 * period billing items in the UI's IAP info against their expiry dates and the user's bonus dates,
 * and can chain a second panel through a callback. Capsule attendance texts and prices are chosen
 * from the account state a reward group maps to.
 */
using System;
using System.Collections.Generic;
using App.Enum;
using App.Game;
using DG.Tweening;
using Platform;
using TBL.Data;
using UnityEngine;
using App;
using Core.Utils;


public static class EventUtil
{
    /// <summary>
    /// Cleared once the event panel is shown, so later calls return at once until it is set true
    /// again.
    /// </summary>
    public static bool EventPopupEnabled { get; set; }
    public static bool VipPopupEnabled { get; set; }

    public static void ShowEventPopupConditionally()
    {
        if (!EventPopupEnabled) return;

        // While an event is ongoing, the stored next-show time is ignored, so the popup can appear
        // again on the same day.
        bool isEventTime = Table.Manager.Inst.GenData.AlphabetEvent.IsEventOngoing();
        string time = PlayerPrefs.GetString("NEXT_SHOW_EVENT_TIME");
        if (!string.IsNullOrEmpty(time) && !isEventTime)
        {
            // The stored string holds the seconds value written at the end of this method, and the
            // popup stays hidden until that moment has passed.
            long t = Convert.ToInt64(time);
            DateTime dt = Global.Utils.ToLocalTime(t);
            DateTime dtnow = Global.Utils.ToLocalTime();
            if (dt > dtnow) return;
        }


        // Users whose scenario rebirth count is zero or less never get the popup.
        if (Global.Data.User.ScenarioReborn.count <= 0) return;


        //행사 상자 팝업을 띄우지 않음
        if(Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.RETRUNED_PANEL) != UI_PANEL.NONE) return;
        if(Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.EVENT_PANEL) != UI_PANEL.NONE) return;


        //현재 로컬에 적용된 이벤트 패키지가 있는지?
        if (GetSpecialPackageItem().ByteBuffer == null) return;

        //IAP, 즉 상점처리에 로드가 된 상황인지?
        if (IAPBase.Meta.Count == 0) return;

        //현재 시간으로 판매 기간인지?
        if (!string.IsNullOrEmpty(GetSpecialPackageItem().ProductCode))
        {
            // A package tied to a product code is shown only while the store metadata lists that
            // code; a package without a code skips this check.
            if (!IAPBase.Meta.ContainsKey(GetSpecialPackageItem().ProductCode)) return;
        }

        // Cleared before showing, so the panel opens at most once for each time the flag is
        // enabled.
        EventPopupEnabled = false;
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.EVENT_PANEL);

        //익일 오전 0시에 출력 혹은 판매정지시 오전 0시에 다시보여주기 위한 용도
        DateTime dtnow1 = Global.Utils.ToLocalTime();
        long Today = Global.Utils.Secs();
        // Subtracts the seconds already elapsed in the local day and adds 86400. If Secs() is the
        // current time in seconds, this gives the next local midnight: at 15:30, it subtracts
        // 55800 and adds 86400.
        Today = Today - (long)dtnow1.TimeOfDay.TotalSeconds + (long)new TimeSpan(1, 0, 0, 0).TotalSeconds;
        PlayerPrefs.SetString("NEXT_SHOW_EVENT_TIME", Today.ToString());
    }

    /// <summary>
    /// isForceView bypasses both the alarm flag and the one-day deny flag. Both flags are then set,
    /// so a later unforced call shows nothing while they stay true. At most one panel opens
    /// directly, and a second one may follow through the callback.
    /// </summary>
    public static void ShowMonthlyVipPopup(bool isForceView = false, bool isActiveGold = true, bool isActivePetfood = true)
    {
        if (!Global.Info.IsPeriodPackageAlarm || isForceView)
        {
            if (!Global.Info.PeriodPackageOnedayDeny || isForceView)
            {
                var dtnow = Global.Utils.ToLocalTime();
                var fever = Global.Utils.ToLocalTime(Global.Data.User.GoldFeverBonusDate);
                var petfood = Global.Utils.ToLocalTime(Global.Data.User.PetFoodFeverBonusDate);
                var upgrade = Global.Utils.ToLocalTime(Global.Data.User.GoldFeverUpgradeBonusDate);

                var itemsExpired = IsGoldFeverBillingItemsExpired();
                var itemsFirst = IsHaveOneGoldFeverBillingItems();

                // Deferred follow-up for billing id 278, run after the first panel. Half a second
                // later it opens the 278 panel if that item is absent or expired at that moment
                // and its bonus date is later than the time captured at the start.
                var popup1 = new System.Action(() =>
                {
                    if (CheckPeriodBillingItemExpired(278))
                    {
                        if (petfood > dtnow)
                        {
                            DOVirtual.DelayedCall(0.5f, () =>
                            {
                                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_SHOW_PANEL,
                                    278,
                                    true);
                            });
                        }
                    }
                });


                // The gold path needs every gold-fever id absent or expired, at least one of them
                // present in IAP info, and the bonus date still ahead.
                if(isActiveGold && itemsExpired && itemsFirst && fever > dtnow)
                {
                    // Dropping the callback stops the chained 278 panel when that kind is switched
                    // off.
                    if (!isActivePetfood) popup1 = null;

                    // When id 132 is held, the later of the 68 and 132 dates picks the panel: 68
                    // if its date is later, otherwise 67. IAPInfo[68] is read without a key check,
                    // so this path expects 68 to be present whenever 132 is.
                    if (Global.Manager.UI.Data.IAPInfo.ContainsKey(132))
                    {
                        if (Global.Manager.UI.Data.IAPInfo[68].Date > Global.Manager.UI.Data.IAPInfo[132].Date)
                        {
                            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_SHOW_PANEL,
                                68,
                                true,
                                popup1);
                        }
                        else
                        {
                            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_SHOW_PANEL,
                                67,
                                true,
                                popup1);
                        }
                    }
                    else
                    {
                        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_SHOW_PANEL,
                            68,
                            true,
                            popup1);

                    }


                }
                else if (isActiveGold && itemsExpired && itemsFirst && upgrade > dtnow)
                {
                    if (!isActivePetfood) popup1 = null;

                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_SHOW_PANEL,
                        67,
                        true,
                        popup1);
                }
                else if (isActivePetfood && CheckPeriodBillingItemExpired(278, dtnow) && petfood > dtnow)
                {
                    // Reached only when neither gold path applies. It opens the 278 panel
                    // directly, with no chained callback.
                    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MONTHLY_VIP_SHOW_PANEL,
                        278,
                        true);
                }

                // Set even when no panel was shown, so later unforced calls skip these checks
                // while it stays true.
                Global.Info.PeriodPackageOnedayDeny = true;
            }

            Global.Info.IsPeriodPackageAlarm = true;
        }

        if (!Global.Info.IsPeriodPackageAlarm) Global.Info.IsPeriodPackageAlarm = true;
    }       
    
    /// <summary>
    /// Holds the localization keys, tab icon name and content price row for the capsule attendance
    /// screen, as filled by GetCapsuleAttendInfoByRewardGroupID.
    /// </summary>
    public class CapsuleAttendInfo
    {
        public string capsuleAttendTitleLocalizeKey;
        public string capsuleAttendTabLocalizeKey;
        public string capsuleAttendTabIconName;
        public string capsuleAttendInfoTitleLocalizeKey;
        public string capsuleAttendInfoTipLocalizeKey;
        public CContentPrice contentPriceTable;
    }
    /// <summary>
    /// Compares the reward group against two CONST ids. If both constants held the same id,
    /// NEW_USER would win because it is tested first. Any other id maps to NORMAL.
    /// </summary>
    public static ACCOUNT_STATE RewardGroupIDToAccountState(int rewardGroupID)
    {
        if (rewardGroupID == Table.Manager.Inst.Reader.CONST["NewUserRewardGroupId"].Value)
        {
            return ACCOUNT_STATE.NEW_USER;
        }
        else if (rewardGroupID == Table.Manager.Inst.Reader.CONST["ReturnUserRewardGroupId"].Value)
        {
            return ACCOUNT_STATE.RETURN_USER;
        }
        else
        {
            return ACCOUNT_STATE.NORMAL;
        }
    }

    public static CapsuleAttendInfo GetCapsuleAttendInfoByRewardGroupID(int rewardGroupID)
    {
        CapsuleAttendInfo capsuleAttendInfo = new CapsuleAttendInfo();
        // New and returning users share the info texts and differ only in titles and price rows.
        // Every other group gets the NORMAL set. All three cases use the same tab icon.
        switch (EventUtil.RewardGroupIDToAccountState(rewardGroupID))
        {
            case ACCOUNT_STATE.NEW_USER:
                capsuleAttendInfo.capsuleAttendTitleLocalizeKey = "UI_Event_25";
                capsuleAttendInfo.capsuleAttendTabLocalizeKey = "UI_Event_26";
                capsuleAttendInfo.capsuleAttendTabIconName = "event_btn_002";
                capsuleAttendInfo.capsuleAttendInfoTitleLocalizeKey = "UI_Event_41";
                capsuleAttendInfo.capsuleAttendInfoTipLocalizeKey = "UI_Event_42";
                capsuleAttendInfo.contentPriceTable = Table.Manager.Inst.Reader.ContentPrice[9];
                break;
            case ACCOUNT_STATE.RETURN_USER:
                capsuleAttendInfo.capsuleAttendTitleLocalizeKey = "UI_Event_27";
                capsuleAttendInfo.capsuleAttendTabLocalizeKey = "UI_Event_28";
                capsuleAttendInfo.capsuleAttendTabIconName = "event_btn_002";
                capsuleAttendInfo.capsuleAttendInfoTitleLocalizeKey = "UI_Event_41";
                capsuleAttendInfo.capsuleAttendInfoTipLocalizeKey = "UI_Event_42";
                capsuleAttendInfo.contentPriceTable = Table.Manager.Inst.Reader.ContentPrice[10];
                break;
            default:
                capsuleAttendInfo.capsuleAttendTitleLocalizeKey = "UI_Event_10";
                capsuleAttendInfo.capsuleAttendTabLocalizeKey = "UI_Event_11";
                capsuleAttendInfo.capsuleAttendTabIconName = "event_btn_002";
                capsuleAttendInfo.capsuleAttendInfoTitleLocalizeKey = "UI_Event_17";
                capsuleAttendInfo.capsuleAttendInfoTipLocalizeKey = "UI_Event_18";
                capsuleAttendInfo.contentPriceTable = Table.Manager.Inst.Reader.ContentPrice[7];
                break;
        }
        return capsuleAttendInfo;
    }

    /// <summary>
    /// Returns the billing row for the user's account state that passes the sale period, sale
    /// condition and purchase-history checks. It prefers the lowest SeriesID, then the lowest
    /// SeriesSequence. If nothing qualifies, it returns the default value, whose ByteBuffer is
    /// null, and callers test that to mean no package.
    /// </summary>
    public static CBilling GetSpecialPackageItem()
    {
        CBilling res; res = default(CBilling);

        ACCOUNT_STATE accountState = Global.Data.User.GetAccountState();

        var applicableCBillingList = new List<CBilling>();

        foreach (var item in Table.Manager.Inst.Reader.Billing)
        {
            var billingInfo = item.Value;
            // Rows with ConditionUserType 0 are never candidates; the others must equal the
            // numeric account state.
            if (billingInfo.ConditionUserType != 0 && billingInfo.ConditionUserType == (int)accountState)
            {
                applicableCBillingList.Add(billingInfo);
            }
        }

        for (int idx = 0, cnt = applicableCBillingList.Count; idx < cnt; ++idx)
        {
            var i = applicableCBillingList[idx];
            var id = i.ProductID;
            if (!Global.Manager.UI.Util.CheckSalePeriod(i)) continue;
            if (!Global.Manager.UI.Util.CheckSaleCondition(i)) continue;
            if (!Global.Manager.UI.Util.CheckHistoryBuy(i)) continue;

            // Example: candidates (series 2, seq 1), then (1, 3), then (1, 2) leave (1, 2). A row
            // tying on both keys keeps the earlier one.
            if (res.ByteBuffer != null)
            {
                if (res.SeriesID > i.SeriesID)
                {
                    res = i;
                }
                else if (res.SeriesID == i.SeriesID && res.SeriesSequence > i.SeriesSequence)
                {
                    res = i;
                }
                else
                {
                    continue;
                }
            }
            else
            {
                res = i;
            }
        }

        return res;
    }

    /// <summary>
    /// True only when every gold-fever id is absent from IAP info or past its date, all measured
    /// against one shared time.
    /// </summary>
    public static bool IsGoldFeverBillingItemsExpired()
    {
        var dt = Global.Utils.ToLocalTime();
        for (var i = 0; i < billingItemIds_GoldFever.Length; i++)
        {
            if (!CheckPeriodBillingItemExpired(billingItemIds_GoldFever[i], dt))
                return false;
        }
        return true;
    }

    /// <summary>
    /// True when any gold-fever id has an IAP info entry, whether expired or not.
    /// </summary>
    public static bool IsHaveOneGoldFeverBillingItems()
    {
        for (var i = 0; i < billingItemIds_GoldFever.Length; i++)
        {
            if (Global.Manager.UI.Data.IAPInfo.ContainsKey(billingItemIds_GoldFever[i]))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Ids treated together as the gold-fever period items. Their order does not change the result
    /// of either helper that loops over them.
    /// </summary>
    static int[]    billingItemIds_GoldFever = new int[]    {
                                                                132,
                                                                66,
                                                                67,
                                                                68,
                                                                81
                                                            };
    /// <summary>
    /// Absent ids count as expired. A date equal to now still counts as active, because the test is
    /// strictly less than.
    /// </summary>
    public static bool CheckPeriodBillingItemExpired(int id, DateTime now)
    {
        if (!Global.Manager.UI.Data.IAPInfo.ContainsKey(id))
            return true;

        if (Global.Manager.UI.Data.IAPInfo.ContainsKey(id) && Global.Manager.UI.Data.IAPInfo[id].Date < now)
            return true;

        return false;
    }
    /// <summary>
    /// Same rule as the overload above, but it reads the local time itself on each call.
    /// </summary>
    public static bool CheckPeriodBillingItemExpired(int id)
    {
        if (!Global.Manager.UI.Data.IAPInfo.ContainsKey(id))
            return true;

        var dtnow = Global.Utils.ToLocalTime();
        if (Global.Manager.UI.Data.IAPInfo.ContainsKey(id) && Global.Manager.UI.Data.IAPInfo[id].Date < dtnow)
            return true;

        return false;
    }
}
