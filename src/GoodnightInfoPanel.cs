/*
 * Fills a static info panel: each Init writes a title, a description formatted from five table
 * constants and a tip built from a refresh constant, then binds the close button to end the panel.
 * The child-node lookup and the shop row are fetched only on the first Init and kept when the
 * panel is initialised again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Core.BigInt;
using Table;
using App.Enum;
using App.UI;
using App.Net;
using TBL.Data;

public class GoodnightInfoPanel : TSBasePanel
{
	private Dictionary<string, UnityNode> nodesGrp;

	private CShop shopItemInfo;

	//============================================================
	// Function
	//============================================================
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		if(nodesGrp == null)
		{
			nodesGrp = Global.Manager.UI.Util.GetAllChild(this.transform);
			shopItemInfo = GetShopItem();
		}

		SetInfo();
		SetClickEvent();
	}

	private void SetInfo()
	{
		float maxReborn = Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_Reborn_Max"].Value;
		float defaultStagePerMin = Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_StagePerMin_Default"].Value * 100;
		float defaultKarmaPerMin = Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_EXPReward_Default"].Value * 100;
		int defaultInSleepTime = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value;
		int maxInSleepTime = (int) Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_InSleepTime_Max"].Value;

		// Integer division drops any remainder, so 90 becomes 1 and 3600 becomes 60 before being
		// shown.
		defaultInSleepTime = defaultInSleepTime / 60;
		maxInSleepTime = maxInSleepTime / 60;

		nodesGrp["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_20");
		nodesGrp["LBDesc"].Label.text = string.Format(Global.Manager.UI.Util.UIText("Shop_Description_016_1"), maxReborn, defaultStagePerMin, defaultKarmaPerMin, defaultInSleepTime, maxInSleepTime);
		
		float refreshTime = Singleton<Table.Manager>.Inst.Reader.CONST["SleepMode_Refresh_Time"].Value;
		// The cast applies before the division, so only the whole part of the float is divided:
		// 150.5 becomes 150, then 2.
		int min = (int)refreshTime / (int)60;

		string tip = string.Format(Global.Manager.UI.Util.UIText("UI_SLEEPMODE_31"), min, 1);
		nodesGrp["LBTip"].Label.text = tip;
	}

	private void SetClickEvent()
	{
		// Clearing first keeps repeated Init calls from stacking duplicate close handlers.
		nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickCloseBtn));
	}

	private void OnClickCloseBtn()
	{
		EndPanel();
	}

	protected CShop GetShopItem()
	{
		CShop result = default(CShop);

		// Returns the first row in table iteration order whose Type matches, or null when none
		// does.
		foreach (var iter in Singleton<Table.Manager>.Inst.Reader.Shop)
		{
			CShop item = iter.Value;
			if ((SHOP)item.Type == SHOP.SAVED_SLEEP_TIME)
			{
				result = item;
				break;
			}
		}
		return result;
	}
}
