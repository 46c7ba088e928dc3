/*
 * Shows a panel for buying one ticket, priced from content-price table entry 11. Init stores an
 * optional refresh callback and the shop-button visibility, then SetData fills in the buy-count
 * text, the cost and the button states. Pressing buy sends a one-ticket request. OnRespBuy applies
 * the server's diamond balance, server time and ticket state, runs SetData again and invokes the
 * callback. Diamond changes that arrive through UpdateAsset refresh the balance label.
 */
using System;
using App.Net;
using Core.BigInt;
using Core.Utils;
using UnityEngine;

public class DefenseBattleEnterTicketBuyPanel : TSBasePanel
{
	#region Inspector
	[SerializeField]
	private UIButton closeButton;
	[SerializeField]
	private UIButton buyButton;
	[SerializeField]
	private UILabel userAssetAmountLabel;
	[SerializeField]
	private UIButton userAssetBuyButton;
	[SerializeField]
	private UILabel buyChancesLabel;
	[SerializeField]
	private GameObject buyButtonCoverObj;
	[SerializeField]
	private GameObject buyButtonCompleteObj;
	[SerializeField]
	private GameObject eventIconObj;
	[SerializeField]
	private UILabel buyButtonCostLabel;
	#endregion
	
	private long						eventEndTime						= 0L;
	private Action						onRefreshAsset;
	
	/// <summary>
	/// Set to 1 on the first Init, so the button handlers are registered only once even when the
	/// panel is initialized again.
	/// </summary>
	private int							isInit								= 0;
	
	public override void Init(App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		
		if(isInit.Equals(0))
		{
			isInit										= 1;
			SetEvents();
		}
		
		// When present, data[0] must be an Action and data[1] a bool. If data has no first
		// element, the callback from an earlier Init is kept. A missing data[1] leaves the shop
		// shortcut button visible.
		if(null != data && 0 < data.Length)
		{
			onRefreshAsset								= (Action)data[0];
		}
		
		if(null != data && 1 < data.Length)
		{
			userAssetBuyButton.gameObject.SetActive((bool)data[1]);
		}
		else
		{
			userAssetBuyButton.gameObject.SetActive(true);
		}
		
		eventEndTime									= 0L;
		
		SetData();
		ResetUserAssetInfo();
	}
	
	public void Update()
	{
		ResetEventIcon();
	}
	
	public override void UpdateAsset(App.Enum.ASSET type)
	{
		base.UpdateAsset(type);
		
		if(type == App.Enum.ASSET.DIAMOND)
		{
			// 현재 보유량
			ResetUserAssetInfo();
		}
	}
	
	private void SetData()
	{
		buyChancesLabel.text							= string.Format(Global.Manager.UI.Util.UIText("UI_Buy_Fuel"), Global.Data.User.MineTicket.BuyCount, Singleton<Table.Manager>.Inst.Reader.ContentPrice[11].BuyMax);
		buyButtonCompleteObj.SetActive(Global.Data.User.MineTicket.BuyCount >= Singleton<Table.Manager>.Inst.Reader.ContentPrice[11].BuyMax);
		int cost										= CalculatePurchasingCostMineEnterTicket();
		buyButtonCostLabel.text							= cost.ToString();
		// The cover blocks buying when diamonds are below the cost or the buy count has reached
		// BuyMax. At BuyMax the complete marker also replaces the buy button entirely.
		buyButtonCoverObj.SetActive(Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < (BigInteger)cost || !(Global.Data.User.MineTicket.BuyCount < Singleton<Table.Manager>.Inst.Reader.ContentPrice[11].BuyMax));
		buyButton.gameObject.SetActive(!buyButtonCompleteObj.activeSelf);
	}
	
	private void ResetUserAssetInfo()
	{
		userAssetAmountLabel.text						= Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
	}
	
	private void ResetEventIcon()
	{
	}
	
	private void SetEvents()
	{
		EventDelegate.Add(closeButton.onClick, OnClickCloseButton);
		EventDelegate.Add(buyButton.onClick, OnClickBuyButton);
		EventDelegate.Add(userAssetBuyButton.onClick, OnClickUserAssetBuyButton);
	}
	
	private void OnClickCloseButton()
	{
		EndPanel();
	}
	
	private void OnClickBuyButton()
	{
		int cost										= CalculatePurchasingCostMineEnterTicket();
		
		// Repeats the checks behind the cover, so a click cannot send a request the player cannot
		// afford or has no chances left for.
		if(Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < (BigInteger)cost)
			return;
		
		if(buyButtonCoverObj.activeSelf == true)
			return;
		
		// 구매요청
		Req();
	}
	
	private void OnClickUserAssetBuyButton()
	{
		// Closes the defense panel first if it is open, then every sub panel, before showing the
		// shop panel.
		GameObject compPanel							= Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.DEFENSE_PANEL);
		
		if(null != compPanel)
		{
			compPanel.GetComponent<DefenseBattlePanel>().OnClickButtonClose();
		}
		
		Global.Manager.UI.Panel.CloseAllSubPanel();
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHOP_PANEL, 2);
	}
	
	private void Req()
	{
		TicketBuy.Req req								= new()
		{
			idx											= 11,
			count										= 1,
		};
		
		// The reply is handled in OnRespBuy.
		Singleton<ApiTrans>.Inst.PushSync(req, OnRespBuy);
	}

	private void OnRespBuy(string result, string reply, ReqBase reqBase)
	{
		try
		{
			// A reported error and any result other than "success" both end in the catch, which
			// logs the exception and leaves the panel unchanged.
			Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
			
			if(result != "success")
				throw new Exception(result);
			
			TicketBuy.Ack ack							= NJson.Decode<TicketBuy.Ack>(reply);
			
			Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(ack.remain.value);
			Global.Utils.ServerTime						= ack.serverTime;
			Global.Data.User.MineTicket.Set(ack.ticket);
			
			// Runs after the ticket state is set, so the label, cost and cover reflect the new buy
			// count. onRefreshAsset then lets the opener refresh its own display.
			SetData();
			
			if(null != onRefreshAsset)
				onRefreshAsset();
		}
		catch(Exception ex)
		{
			AppLogger.OnException(ex, false);
		}
	}
	
	/// <summary>
	/// Each ticket costs Price + PriceInc * buyCount, capped at PriceMax, and buyCount grows per
	/// ticket. For example, with Price 50, PriceInc 10, PriceMax 60 and buyCount 1, two tickets
	/// cost 60 (50+10) plus 60 (50+20=70, capped), giving 120.
	/// </summary>
	private int CalculatePurchasingCostMineEnterTicket(int count = 1)
	{
		int contentPriceType							= 11;
		
		TBL.Data.CContentPrice contentPriceTable		= Singleton<Table.Manager>.Inst.Reader.ContentPrice[contentPriceType];
		int buyCount									= Global.Data.User.MineTicket.BuyCount;
		
		float price										= 0.0f;
		for(int i = 0; i < count; ++i)
		{
			float curPrice								= contentPriceTable.Price + (contentPriceTable.PriceInc * buyCount);
			if(curPrice > contentPriceTable.PriceMax)
				curPrice								= contentPriceTable.PriceMax;
			
			price										+= curPrice;
			++buyCount;
		}
		
		// The cast truncates the float sum toward zero.
		return (int)price;
	}
}
