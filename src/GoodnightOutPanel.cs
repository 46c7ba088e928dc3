/*
 * Shows the result screen after sleep mode ends and sends the end request. Init takes the karma,
 * reborn count, box and candy maps, max level and total stage from its data, then fills labels and
 * prices. SetCost derives diamond and ticket prices from the stage ratio and a party-level weight,
 * and enables each bonus button only when the player holds enough. It reruns on server events, and
 * when a karma shop event expires, which Update checks every frame. Each return button calls
 * SleepEnd, which posts the request and, on success, applies the reply to user data and opens the
 * returned panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Table;
using Core.BigInt;
using App.Enum;
using App.UI;
using App.Net;
using TBL.Data;

public class GoodnightOutPanel : TSBasePanel
{
	private Dictionary<string, UnityNode> nodesGrp;

	private long currentKarmaValue;

	private int reborn;

	private int maxLv;

	private int totalstage;

	/// <summary>
	/// Set by SetCost from the level-range table and reused by ClickBonusTicketReturnBtn, so the
	/// ticket count sent matches the one shown; it stays 0 until a range matches.
	/// </summary>
	private float weight = 0;

	private StringMap<int> box;

	private StringMap<int> candy;

	private const int goodnightShopIdx = 16;

	/// <summary>
	/// Karma event end timestamp, or 0 when no event is active; ResetEventIcon does nothing while
	/// it is 0.
	/// </summary>
	private long eventEndTime = 0;
	//============================================================
	// Function
	//============================================================
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		if(nodesGrp == null)
		{
			nodesGrp = Global.Manager.UI.Util.GetAllChild(this.transform);
		}
		// Data must hold six entries in this order with these exact types, data[0] being a numeric
		// string; empty data closes the panel before the event handler is attached.
		if(data.Length > 0)
		{
			currentKarmaValue = Convert.ToInt64((string)data[0]);
			reborn = (int)data[1];
			box = (StringMap<int>)data[2];
			candy = (StringMap<int>)data[3];
			maxLv = (int)data[4];
			totalstage = (int)data[5];
		}
		else
		{
			EndPanel();
			return;
		}
		// Detached again in OnClickCloseBtn and in the SleepEnd success path.
		Singleton<ApiTrans>.Inst.OnEventRecv += ResetPanel;
		SetLabel();
		SetClickEvent();
		SetCost();
		SetKarmaValue();
		SetEventIcon();
		SetAssetValue();
		SetBoxCount();
	}

	private void ResetPanel()
	{
		SetCost();
		SetEventIcon();
	}

	private void SetCost()
	{
		float DiaCost = Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_BoxReward_Price"].Value;
		float TicketCost = Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_BoxReward_RewardRate"].Value;
		

		int partyLv = Global.Data.User.PartyLv;

		foreach (var temp in Singleton<Table.Manager>.Inst.Reader.BonusCostWeight)
		{
			CBonusCostWeight bonusWeightTable = temp.Value;

			// LevelMin is inclusive and LevelMax exclusive; if several rows match, the last one
			// iterated wins.
			if(bonusWeightTable.LevelMin <= partyLv && bonusWeightTable.LevelMax > partyLv)
			{
				weight = bonusWeightTable.Weight;
			}
		}



		// Worked example: 300 stages over max level 100 with rate 2 and weight 1.5 gives 3 × 2 ×
		// 1.5 = 9 tickets; with a diamond price of 10 the diamond cost is 90, both rounded up.
		float iContentTicketCost = Mathf.Ceil(((float)totalstage / (float)maxLv) * TicketCost * weight);
		BigInteger contentCost = new BigInteger((float)totalstage / (float)maxLv * DiaCost * TicketCost * weight).Ceil();

		if(Global.Info.Events != null)
		{
			int eventPrice = Global.Info.Events.GetPrice(SHOP_EVENT.KARMA, 0, contentCost.IntValue());
			// Any nonzero event price replaces the computed cost; zero keeps it.
			if(eventPrice != 0)
			{
				contentCost = new BigInteger(eventPrice);
			}
		}
		nodesGrp["LBDiaCost"].Label.text = contentCost.ToString("n0");

		// With too few diamonds the cover shows and the button is left with no handler, so
		// clicking it does nothing.
		if (Global.Data.User.Assets[ASSET.DIAMOND].Value < contentCost)
		{
			nodesGrp["GOCorverBG"].GameObject.SetActive(true);
			nodesGrp["GOBonusRewardBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		}
		else
		{
			nodesGrp["GOCorverBG"].GameObject.SetActive(false);
			nodesGrp["GOBonusRewardBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add(nodesGrp["GOBonusRewardBtnGrp"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(ClickBonusReturnBtn));
		}

		if (Global.Data.User.Assets[ASSET.GOODNIGHT_TICKET].Value < (BigInteger)iContentTicketCost)
		{
			nodesGrp["GOTicketCorverBG"].GameObject.SetActive(true);
			nodesGrp["LBTicketCost"].Label.text = iContentTicketCost.ToString();
			nodesGrp["GOBonusTicketBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		}
		else
		{
			nodesGrp["GOTicketCorverBG"].GameObject.SetActive(false);
			nodesGrp["LBTicketCost"].Label.text = iContentTicketCost.ToString();
			nodesGrp["GOBonusTicketBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add(nodesGrp["GOBonusTicketBtnGrp"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(ClickBonusTicketReturnBtn));
		}
	}

	private void SetKarmaValue()
	{
		BigInteger currentValue = new BigInteger(currentKarmaValue);
		// The bonus figure is the karma times a table factor, e.g. 1000 × 1.5 = 1500, computed in
		// floating point before conversion.
		BigInteger bounsValue = new BigInteger(currentKarmaValue * Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_EXPReward_Bonus"].Value);

		nodesGrp["LBBaseKarmaLabel"].Label.text = currentValue.ToDisplay();
		nodesGrp["LBUpgradeKarmaLabel"].Label.text = bounsValue.ToDisplay();
	}

	private void SetLabel()
	{
		nodesGrp["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_15");
		nodesGrp["LBReturnBtnDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_17");
	}

	private void SetClickEvent()
	{
		nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodesGrp["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickCloseBtn));

		nodesGrp["GORetrunBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodesGrp["GORetrunBtnGrp"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(ClickReturnBtn));


	}

	private void SetAssetValue()
	{
		nodesGrp["LBDiaGrpcost"].Label.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
		nodesGrp["LBGoodNightGrpcost"].Label.text = Global.Data.User.Assets[ASSET.GOODNIGHT_TICKET].Value.ToString();
	}

	private void SetBoxCount()
	{
		// Slots 1 to 5 each get a label; a slot missing from the map shows 0.
		for (int i = 1; i <= 5; i++)
		{
			UILabel temp = nodesGrp["LBboxGrp" + i].Label;
			if(box.ContainsKey(i))
			{
				temp.text = string.Empty + box[i];
			}
			else
			{
				temp.text = "0";
			}
				
		}

		for (int i = 1; i <= 5; i++)
		{
			UILabel temp = nodesGrp["LBboxGrpUp" + i].Label;
			if(box.ContainsKey(i))
			{
				// Rounded down, so 3 boxes with a factor of 1.5 show 4.
				temp.text = string.Empty + Mathf.Floor(box[i] * Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_BoxReward_Bonus"].Value);
			}
			else
			{
				temp.text = "0";
			}
				
		}
	}

	private void ClickReturnBtn()
	{
		SleepEnd(false);
	}

	private void ClickBonusReturnBtn()
	{
		SleepEnd(true);
	}

	private void ClickBonusTicketReturnBtn()
	{
		float TicketCost = Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_BoxReward_RewardRate"].Value;

		// Uses the same formula and stored weight as SetCost, so the request carries the ticket
		// count shown.
		float iContentTicketCost = Mathf.Ceil(((float)totalstage / (float)maxLv) * TicketCost * weight);

		SleepEnd(true, (int)iContentTicketCost);

	}
	private void OnClickCloseBtn()
	{
		Singleton<ApiTrans>.Inst.OnEventRecv -= ResetPanel;
		EndPanel();
	}

	protected void SleepEnd(bool isDouble, int useTicket = 0)
	{
		App.Net.SleepEnd.Req req = new App.Net.SleepEnd.Req();
		// The box map is overwritten in place with the same floored bonus counts SetBoxCount
		// shows, so the returned panel receives the boosted numbers.
		if(isDouble == true)
		{
			req.bDouble = 1;
			for (int i = 1; i <= 5; i++)
			{
				if(box.ContainsKey(i))
				{
					box[i] = (int)Mathf.Floor(box[i] * Singleton<Table.Manager>.Inst.Reader.CONST["Sleep_BoxReward_Bonus"].Value);
				}
			}
		}
		else
		{
			req.bDouble = 0;
		}
		req.bTicket = useTicket;
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		Singleton<ApiTrans>.Inst.Push(req, (result, reply, reqBase) =>
		{
			try
			{
				UnityEngine.GameObject obj = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
				obj.GetComponent<SubBasePanel>().EndPanel();
				// Throwing sends a failed call to the catch, which logs it, and none of the reply
				// is applied to user data.
				if (result != "success")
				{
					throw new Exception(result);
				}
				var ack = NJson.Decode<App.Net.SleepEnd.Ack>(reply);


				Global.Data.User.Sleep.Set(ack.sleep);

				

				foreach (var pair in ack.box)
				{
					Global.Data.User.AddBoxInven(Convert.ToInt32(pair.Key), pair.Value);
				}


				Global.Data.User.PvPTicket.Set(ack.ticket);

				if(ack.remain != null)
				{
					Global.Data.User.Assets[(ASSET)ack.remain.idx].SetCost(ack.remain.value);
				}


				if (ack.karma != null)
				{
					Global.Data.User.Assets[ASSET.KARMA].SetCost(ack.karma.value);
					Global.Data.User.Assets[ASSET.KARMA_ACCUM].SetCost(ack.accum.value);
				}

				if (ack.iaps != null)
				{
					foreach (var pair in ack.iaps)
						Global.Data.User.IAPHistory[pair.ProuctId.ToString()] = pair;
				}
				Global.Data.User.ResetShopBuff();

				// After the stage reload the handler is detached, and the returned panel gets the
				// reply's karma cost, or zero when the reply has no karma, plus the box and candy
				// maps.
				Global.Manager.UI.Panel.LoadStageScene(false);
				Singleton<ApiTrans>.Inst.OnEventRecv -= ResetPanel;

				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RETRUNED_PANEL, new BigInteger(ack.karma != null ? (BigInteger)ack.karma.cost : BigInteger.Zero), RetrunedPanel.ReturnedPanelType.SleepMode, box, candy);

			}
			catch (Exception e)
			{
				AppLogger.OnException(e, false);
			}
		});
	}

	private void SetEventIcon()
	{
		eventEndTime = 0;

		if(Global.Info.Events.GetEvent(SHOP_EVENT.KARMA, 0).ByteBuffer == null)
		{
			nodesGrp["GOEventIcon"].GameObject.SetActive(false);
			return;
		}
		nodesGrp["GOEventIcon"].GameObject.SetActive(true);
		eventEndTime = Global.Info.Events.GetEventEndTime(SHOP_EVENT.KARMA, 0);
	}


	private void ResetEventIcon()
	{
		// Called every frame; once local time passes the event end, the icon hides and costs are
		// recalculated.
		if(eventEndTime == 0)
		{
			return;
		}

		DateTime endTime = Global.Utils.ToLocalTime(eventEndTime);
		DateTime currentTime = Global.Utils.ToLocalTime();
		if(DateTime.Compare(currentTime, endTime) > 0)
		{
			nodesGrp["GOEventIcon"].GameObject.SetActive(false);
			SetCost();
		}
	}
	//============================================================
	// Event
	//============================================================
	public void Update()
	{
		ResetEventIcon();
	}
}
