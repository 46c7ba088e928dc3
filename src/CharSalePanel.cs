/*
 * Shows a purchase panel for the character whose ID is passed in data[0], with a diamond price and
 * a karma price. SetPrice enables a buy button only while the user holds at least that price in
 * the matching asset; otherwise it shows a cover and removes the click handler. Both buttons send
 * the same shop request, with 1 for diamonds or 2 for karma as the second argument, and share
 * OnShopBuyResp. That handler updates the spent asset, adds the character, selects it in the game
 * info panel and closes this panel.
 */
using App.UI;
using Core.BigInt;
using Core.Utils;
using static Global;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class CharSalePanel : TSBasePanel
{
	private Dictionary<string, UnityNode> nodes;

	private CCharacter item;

	public override void Init(App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		// Child nodes and the close handler are set up only once. Later Init calls only reload the
		// character and refresh the display.
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(base.transform);
			SetEvent();
		}
		item = Singleton<Table.Manager>.Inst.Reader.Character[(int)data[0]];
		SetData();
	}

	public void SetData()
	{
		SetTitle();
		SetPrice();
		SetCharImg();
	}

	private void SetTitle()
	{
		nodes["LBCharName"].Label.text = item.Name;
	}

	private void SetPrice()
	{
		if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < item.PriceCash)
		{
			nodes["SPDiaBtnCorver"].GameObject.SetActive(value: true);
			// With no handler, the covered button does nothing when clicked.
			UIEventListener.Get(nodes["GODiaBuyBtnGrp"].GameObject).onClick = null;
		}
		else
		{
			nodes["SPDiaBtnCorver"].GameObject.SetActive(value: false);
			UIEventListener.Get(nodes["GODiaBuyBtnGrp"].GameObject).onClick = ClickBuyDiaBtn;
		}
		if (Global.Data.User.Assets[App.Enum.ASSET.KARMA].Value < item.PriceSoul)
		{
			nodes["SPKarmaBtnCorver"].GameObject.SetActive(value: true);
			UIEventListener.Get(nodes["GOKarmaBtnGrp"].GameObject).onClick = null;
		}
		else
		{
			nodes["SPKarmaBtnCorver"].GameObject.SetActive(value: false);
			UIEventListener.Get(nodes["GOKarmaBtnGrp"].GameObject).onClick = ClickBuyKaramaBtn;
		}
		nodes["LBDiaCost"].Label.text = item.PriceCash.ToString();
		nodes["LBKarmaCost"].Label.text = BigInteger.ToDisplay(item.PriceSoul);
	}

	private void SetCharImg()
	{
		nodes["SPIcon"].Sprite.spriteName = item.SaleImg;
	}

	private void SetEvent()
	{
		UIEventListener.Get(nodes["GOCloseBtnGrp"].GameObject).onClick = ClickCloseBtn;
	}

	private void ClickBuyDiaBtn(GameObject go)
	{
		Singleton<App.Net.ApiTrans>.Inst.PushSync(new App.Net.PcShopBuy.Req(item.ID, 1), OnShopBuyResp);
	}

	private void OnShopBuyResp(string result, string reply, App.Net.ReqBase reqBase)
	{
		// An error result throws here, so no asset or character change is applied.
		Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);
		App.Net.PcShopBuy.Ack ack = NJson.Decode<App.Net.PcShopBuy.Ack>(reply);
		if (ack.remain != null)
		{
			// The remaining balance from the reply replaces the local value of the asset named by
			// the returned idx.
			Global.Data.User.Assets[(App.Enum.ASSET)ack.remain.idx].SetCost(ack.remain.value);
			FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(ack.remain, "PcShopBuy");
		}
		Global.Data.User.AddPC(ack.pc.idx);
		Global.Manager.UI.Panel.PCUpdate(1004, 1);
		GameInfoPanel gameInfoPanel = (GameInfoPanel)Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.GAME_INFO_PANEL];
		gameInfoPanel.SelectedCharacter(item.ID, isForce: true);
		EndPanel();
	}

	private void ClickBuyKaramaBtn(GameObject go)
	{
		Singleton<App.Net.ApiTrans>.Inst.PushSync(new App.Net.PcShopBuy.Req(item.ID, 2), OnShopBuyResp);
	}
}
