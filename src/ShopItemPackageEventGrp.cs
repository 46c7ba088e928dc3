/*
 * Fills one event package entry in the shop and runs its purchase. The constructor caches the
 * root's children by name. Init looks up the billing row, then SetData fills the title,
 * backgrounds, icons, item rows and bonus text, and SetClickEvent sets the price and wires the buy
 * button. BuyCashItem checks the sale period, shows a waiting panel and sends the purchase with
 * IAPResp as its callback. IAPResp applies the server's rewards, refunds and shop changes, and
 * closes the waiting panel in its finally block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using static Global;
using App.Enum;
using Table;
using TBL;
using TBL.Data;
using Core.Utils;
using App.Net;

/// <summary>
/// 상점이벤트그룹
/// </summary>
public class ShopItemPackageEventGrp{

	#region UI노드

	/// <summary>
	/// Child nodes keyed by object name; every lookup below assumes the prefab has that name.
	/// </summary>
	Dictionary<string, App.UI.UnityNode> nodes;
	#endregion UI노드

	private GameObject gameObject;

	//상품정보
	CBilling item;


	public delegate void CashShopItemAction();
	/// <summary>
	/// Called only when BuyCashItem finds the sale period over; Init clears it, so the owner must
	/// assign it after each Init.
	/// </summary>
	public CashShopItemAction listInit;

	/// <summary>
	/// 생성자 : root노드를 넘겨받아 하위 노드를 검색해 놓는다
	/// </summary>
	/// <param name="gameObject"></param>
	public ShopItemPackageEventGrp(GameObject gameObject)
	{
		// The root is kept so SetActive can toggle the whole entry.
		this.gameObject = gameObject;

		//UI노드 출력
		nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);

	}
	/// <summary>
	/// 준비
	/// </summary>
	/// <param name="id"></param>
	public void Init(int id)
	{
		// Cleared so a callback set for an earlier item does not carry over to this one.
		listInit = null;

		// item must be set first, because SetData, SetClickEvent and the purchase path all read
		// it.
		item = Singleton<Table.Manager>.Inst.Reader.Billing[id];

		SetData();
		SetClickEvent();
	}

	void SetData()
	{
		CArmsBoxDesc BoxDesc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[item.ArmsBoxID];

		nodes["LBEventTitle"].Label.text = BoxDesc.Name;

		ACCOUNT_STATE state = Global.Data.User.GetAccountState();

		// One background and character is shown for NORMAL, NEW_USER or RETURN_USER; any other
		// state hides all three.
		nodes["GOInBg0"].GameObject.SetActive(state == ACCOUNT_STATE.NORMAL);
		nodes["GOInBg1"].GameObject.SetActive(state == ACCOUNT_STATE.NEW_USER);
		nodes["GOInBg2"].GameObject.SetActive(state == ACCOUNT_STATE.RETURN_USER);

		nodes["GOChar0"].GameObject.SetActive(state == ACCOUNT_STATE.NORMAL);
		nodes["GOChar1"].GameObject.SetActive(state == ACCOUNT_STATE.NEW_USER);
		nodes["GOChar2"].GameObject.SetActive(state == ACCOUNT_STATE.RETURN_USER);


		// All four icon nodes are hidden first, so only the branch chosen below turns one on and a
		// reused entry keeps no stale icon.
		nodes["SPBox"].GameObject.SetActive(false);
		nodes["SPWeaponIcon"].GameObject.SetActive(false);
		nodes["SPHolyIcon"].GameObject.SetActive(false);
		nodes["SPCharacterIcon"].GameObject.SetActive(false);

		//아이콘
		if (BoxDesc.ItemAtlas.Contains("Atlas/Common/Shop Icon")){
			nodes["SPBox"].GameObject.SetActive(true);
			nodes["SPBox"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(BoxDesc.ItemAtlas);
			nodes["SPBox"].Sprite.spriteName = BoxDesc.ItemIcon(0);

		}else if (BoxDesc.ItemAtlas.Contains("Atlas/Common/Weapon")){
			nodes["SPWeaponIcon"].GameObject.SetActive(true);
			nodes["SPWeaponIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(BoxDesc.ItemAtlas);
			nodes["SPWeaponIcon"].Sprite.spriteName = BoxDesc.ItemIcon(0);
		}else if (BoxDesc.ItemAtlas.Contains("Atlas/Common/HolyIcon") &&
		    		BoxDesc.ItemIcon(0).Contains("HolyIcon_1000") == false){
			nodes["SPHolyIcon"].GameObject.SetActive(true);
			nodes["SPHolyIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(BoxDesc.ItemAtlas);
			nodes["SPHolyIcon"].Sprite.spriteName = BoxDesc.ItemIcon(0);	
		}else{
			nodes["SPCharacterIcon"].GameObject.SetActive(true);
			nodes["SPCharacterIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(BoxDesc.ItemAtlas);
			nodes["SPCharacterIcon"].Sprite.spriteName = BoxDesc.ItemIcon(0);
		}


		//하위 아이템
		string packageName = "SPPackage";
		string packageLabelName = "LBPackage";	
		// The row count is the child count of GOInBoxInfo; rows are named SPPackage1..N and
		// LBPackage1..N, and index 0 of the box data is left for the main icon.
		int infotext = nodes["GOInBoxInfo"].GameObject.transform.childCount;
		for(int i = 1; i <= infotext; i++)
		{
			string sprChildName = packageName + i.ToString();
			string labelChildName = packageLabelName + i.ToString();	
			// Row i shows only when i < ItemIconLength; with ItemIconLength 3 and four rows, rows
			// 1 and 2 show and rows 3 and 4 hide.
			if(BoxDesc.ItemIconLength <= i)
			{
				nodes[sprChildName].GameObject.SetActive(false);
				nodes[labelChildName].GameObject.SetActive(false);
			}
			else
			{				
				nodes[sprChildName].GameObject.SetActive(true);
				nodes[labelChildName].GameObject.SetActive(true);
				nodes[sprChildName].Sprite.spriteName = BoxDesc.ItemIcon(i);

				string custum = BoxDesc.ItemDesc1(i);
				// A description containing a brace is used as a format string, with the
				// Holy_Season constant as its argument.
				if(BoxDesc.ItemDesc1(i).Contains("{")){
					custum = string.Format(custum, Singleton<Table.Manager>.Inst.Reader.CONST["Holy_Season"].Value.ToString());
				}

				// An empty first description leaves only the second; otherwise the two are joined
				// with a newline.
				if(string.IsNullOrEmpty(custum))
				{
					nodes[labelChildName].Label.text = BoxDesc.ItemDesc2(i);
				}
				else
				{
					nodes[labelChildName].Label.text = custum + "\n" +BoxDesc.ItemDesc2(i);
				}
			}
		}


		//파티레벨 상자 보너스
		int partyLv = Singleton<Table.Manager>.Inst.GenData.AccountLv.PartyLv;

		nodes["LBPartyBonusInfo"].Label.text = string.Empty;

		// Bonus text appears only when the party level's ArmsboxLv is above 1 and the box has
		// BoxLvBonus 1; an ArmsboxDesc of 0.15 becomes 15 and is shown as "15%" inside the color
		// tag.
		if(Singleton<Table.Manager>.Inst.GenData.AccountLv[partyLv].ArmsboxLv > 1 && BoxDesc.BoxLvBonus == 1){
			float per = Singleton<Table.Manager>.Inst.GenData.AccountLv[partyLv].ArmsboxDesc * 100f;
			nodes["LBPartyBonusInfo"].Label.text =  Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_001"].Text + " " + partyLv + " [FFEE5DFF]"
				+ Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_109"].Text + " " + per + "%[-] " 
					+Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_110"].Text;
		}else{		
			nodes["LBPartyBonusInfo"].Label.text = string.Empty;
		}

		//상품명
		nodes["LBProductName"].Label.text = BoxDesc.ItemDesc1(0);
	}


	/// <summary>
	/// UI이벤트
	/// </summary>
	void SetClickEvent()
	{
		//결제에서는 정보 버튼을 숨김
		nodes["GOInfoBtnGrp"].GameObject.SetActive(false);

		UISprite spriteMoney = nodes["SPBuyBtnIcon"].Sprite;
		UILabel labelPrice = nodes["LBBuyBtnLabel"].Label;

		// The store's localized price and currency icon are used when available; otherwise the
		// price comes from the product's country price.
		if (Platform.IAPBase.Meta.ContainsKey(item.ProductCode)) {
			Platform.IAPBase.IAPDesc iapDesc = Platform.IAPBase.Meta [item.ProductCode];
			spriteMoney.spriteName = "icon_money_" + iapDesc.isoCurrencyCode;
			labelPrice.text = iapDesc.localizedPrice.ToString();
		} else {
			labelPrice.text = Global.Manager.UI.Util.GetGoodsCountryPrice(item.ProductID);
		}

		// Clearing before adding keeps repeated Init calls from stacking handlers, so one click
		// sends only one purchase.
		nodes["GOBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickBuyBtn);
	}

	void OnClickInfoBtn()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.EVENT_PAYMENT_INFO_PANEL);
	}

	void OnClickBuyBtn()
	{
		BuyCashItem();
	}


	/// <summary>
	/// 상품을 구매한다
	/// </summary>
	public void BuyCashItem() 
	{
		try 
		{
			//구매제한을 검증한다
			if(Global.Manager.UI.Util.CheckSalePeriod(Singleton<Table.Manager>.Inst.Reader.Billing[item.ProductID]) ==false)
			{
				// When the period check fails, no purchase is sent and the owner is told so it can
				// rebuild its list.
				if (listInit != null)	listInit();
				return;
			}

			//결제 대기창 
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONNECTING_PANEL);

			//데이터 업데이트
			Global.Data.User.Purchase(item.ProductID, IAPResp);
		}  
		catch (Exception e) 
		{
			AppLogger.OnException(e);
		}
	}	

	/// <summary>
	/// 상품 구매 응답
	/// </summary>
	void IAPResp(string result, string reply, ReqBase reqBase)
	{
		try {
			// Any error result throws here and goes to the catch; the finally block still closes
			// the waiting panel.
			AppLogger.Debug("CashShopItem.IAPResp. result:{0}, reply:{1}", result, reply);

			//응답 확인
			ApiTrans.Inst.IfErrorThrowException(result);

			IapEndProcess.Ack ack = reply.Decode<IapEndProcess.Ack> ();
			RewardList list = ack.rewardList;

			if (ack.iap != null) {
				// The purchase record replaces any earlier one stored under the same product id.
				Global.Data.User.IAPHistory[ack.iap.ProuctId] = ack.iap;
			}

			//리스트를 이용한 보상 처리
			Global.Box.Arms.ApplyRewardList(list);

			//환불이 있을 경우 처리
			if (ack.refunds != null) {
				// The refund index is cast to an asset type, that asset is set to the returned
				// value, and a popup shows the refunded cost.
				Global.Data.User.Assets [(ASSET)ack.refunds.idx].SetCost (ack.refunds.value);

				Global.Manager.UI.Panel.ShowPanel (UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText ("UI_ETC_140"), 
					string.Format (Global.Manager.UI.Util.UIText ("UI_ETC_269"), ack.refunds.cost) });
			}


			if (ack.shops != null) {
				for (int i = 0; i < ack.shops.Count; i++) {
					// Each returned shop entry replaces the stored entry at its own index.
					Global.Data.User.Shops [ack.shops [i].Index] = ack.shops [i];
				}
			}

			//상자일 경우 연출
			if (item.GoodsType == 2 && list != null) {
				//처리 연출
				Global.Manager.UI.Panel.ShowPanel (UI_PANEL.BOX_OPEN_PANEL, new object[] { list,item.ArmsBoxID });
			
				//처리 이후
				//팝업이 보여지도록 설정한다.
				Info.IsShowIapPopUp = false;

				//홀리 아이템 갯수 연출 때문에 다시 그려준다.
				Global.Manager.UI.Panel.ForceRefrashWeapon();
			}

			//기간제상점을 구매한 경우 배속 버튼을 표시한다.
			if (Singleton<Table.Manager>.Inst.GenData.PeriodIap.ContainsKey(item.ProductID))
			{
				// The speed is raised to Game_Speed_2 only when it is at or below that value, so a
				// higher current speed is kept.
				if(Global.Manager.Battle.Now.TimeScale <= Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value){
					Global.Manager.Battle.Now.TimeScale = Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value;
					
					// The main panel's speed display is refreshed only while that panel is active.
					if(Global.Manager.UI.Panel.IsActive(UI_PANEL.MAIN_PANEL)){
						(Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL] as MainPanel).SetGameSpdData();
						(Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL] as MainPanel).ProcessGameSpdTimer();
					}
				} 
			}

			// NONE means the event panel is not active; otherwise a join request is sent for the
			// event.
			UI_PANEL act = Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.EVENT_PANEL);
			if (act != UI_PANEL.NONE)
			{
				Global.Manager.UI.Panel.GetPanel(UI_PANEL.EVENT_PANEL).GetComponent<EventPanel>().EventJoinGet();	// 구매한 것으로 판단했으니 참여 요청을 한다.
			}	
		}
		catch (Exception e) 
		{
			AppLogger.OnException(e);
		} finally {
			//결제 대기 연출 종료
			GameObject objConnPanel = Global.Manager.UI.Panel.LoadPanel (UI_PANEL.CONNECTING_PANEL);
			// This runs on success, error and exception alike, ending the waiting panel that
			// BuyCashItem opened.
			objConnPanel.GetComponent<SubBasePanel> ().EndPanel ();
		}
	}


	/// <summary>
	/// 루트 오브젝트의 활성 상태를 설정
	/// </summary>
	/// <param name="isActive">활성 여부</param>
	public void SetActive(bool isActive)
	{
		// Only the root's active state changes; the cached nodes and item stay as they are.
		gameObject.SetActive(isActive);
	}
}
