/*
 * Reports spending of diamonds, PvP coins and raid points to Firebase Analytics as a
 * spend-virtual-currency event. Other asset kinds are not logged.
 */
using Firebase.Analytics;
using UnityEngine;

public static class FirebaseLogEventUtil
{
	public static void LogEvent_EventSpendVirtualCurrency(App.Net.Asset asset, string item_name)
	{
		App.Enum.ASSET idx = (App.Enum.ASSET)asset.idx;
		if (idx == App.Enum.ASSET.DIAMOND || idx == App.Enum.ASSET.PVP_COIN || idx == App.Enum.ASSET.RAID_POINT)
		{
			// Abs logs a positive amount whatever the sign of cost.
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Parameter(FirebaseAnalytics.ParameterItemName, item_name), new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, idx.ToString()), new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(System.Convert.ToInt64(asset.cost))));
		}
	}
}
