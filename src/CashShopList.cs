/*
 * Builds the cash shop screen from the Billing tables: a scrolling list of products fed to a
 * wrap-content grid, and a separate special package box. SetShopList rebuilds nowBillingList from
 * standalone and series rows, sorts it, brackets it with two extra entries and moves active
 * period-bonus products to the front. The grid rows read entries by index through getBillingItem
 * and OnInitializeItem. SetSpecialBox picks one Tab 1 product or, when none qualifies, shows a
 * sold-out box whose countdown SoldOutInfo advances. Buying the special product goes through
 * Purchase and IAPResp, which stores the returned IAP record, applies rewards and rebuilds both
 * areas.
 */
using App.Enum;
using App.UI;
using Core.Utils;
using static Global;
using System;
using System.Collections.Generic;
using System.Linq;
using TBL.Data;
using UnityEngine;

public class CashShopList
{
	private GameObject parent;

	private Transform specialBox;

	private Transform soldOut;

	private Transform panel;

	private GameObject grid;

	private EFUIWrapContent wrap;

	/// <summary>
	/// Cleared and refilled on every SetShopList call. Its indexes are the real indexes the grid
	/// rows pass to getBillingItem.
	/// </summary>
	public List<BillingItem> nowBillingList;

	/// <summary>
	/// Holds the row instances created by AllcateIcon. While it is non-empty, SetIcon creates no
	/// more rows, so at most five are ever made.
	/// </summary>
	private List<GameObject> prefabPool;

	private List<CBilling> rightTabs;

	/// <summary>
	/// Unix seconds of the midnight after the daily special's purchase date. 0 means no sold-out
	/// countdown is running.
	/// </summary>
	private long ttl;

	/// <summary>
	/// Reset to default(CBilling) before each selection. A null ByteBuffer means no product was
	/// chosen.
	/// </summary>
	private CBilling specialItem;

	/// <summary>
	/// Set to the last Tab 1 row with SaleType 2, before any sale checks run. Its purchase date is
	/// the base of the sold-out countdown.
	/// </summary>
	private CBilling daySpcialItem;

	public CashShopList(GameObject parent)
	{
		this.parent = parent;
		// These fixed child paths must exist under the parent; Find returns null for a missing one
		// and the constructor then throws.
		panel = parent.transform.Find("CashListGrp").Find("ItemGrp").Find("ItemList");
		grid = panel.Find("ItemGrid").gameObject;
		specialBox = parent.transform.Find("SpecialBox").Find("PackageItem");
		soldOut = parent.transform.Find("SpecialBox").Find("SoldOutIcon");
		wrap = grid.GetComponent<EFUIWrapContent>();
		nowBillingList = new List<BillingItem>();
		prefabPool = new List<GameObject>();
	}

	public void Init()
	{
		SetShopList();
		SetSpecialBox();
		SetIcon();
	}

	public void DisActive()
	{
		parent.SetActive(false);
	}

	public void OnActive()
	{
		parent.SetActive(true);
	}

	public void SetShopList()
	{
		nowBillingList.Clear();
		Global.Manager.UI.Data.IAPInfo.SetData();
		nowBillingList.AddRange(GetNoneSerise());
		nowBillingList.AddRange(GetSerise());
		// Sorts ascending by Sorting before the extra entries and bonus products are inserted, so
		// those keep their forced positions.
		nowBillingList.Sort((BillingItem x, BillingItem y) => x.item.Sorting.CompareTo(y.item.Sorting));
		// Entries built from -99999 at the head and 99999 at the tail bracket the products. Bonus
		// products moved afterwards land before the head entry.
		nowBillingList.Insert(0, new BillingItem(-99999));
		// Each call moves its product to index 0. When all three are active the order becomes 278,
		// 68, 67, then the -99999 entry.
		CheckPeriodBonusActivationAndInsertFirst(67);
		CheckPeriodBonusActivationAndInsertFirst(68);
		CheckPeriodBonusActivationAndInsertFirst(278);
		nowBillingList.Add(new BillingItem(99999));
		SortList();
	}

	private void CheckPeriodBonusActivationAndInsertFirst(int id)
	{
		bool num = Global.Data.User.IsPeriodBonusActive(id);
		if (num)
		{
			// The ByteBuffer check skips entries with no table row behind them before ProductID is
			// read. Only the first match is moved.
			BillingItem billingItem = nowBillingList.Where((BillingItem i) => i.item.ByteBuffer != null && i.item.ProductID == id).FirstOrDefault();
			if (billingItem != null)
			{
				nowBillingList.Remove(billingItem);
				nowBillingList.Insert(0, billingItem);
			}
		}
	}

	/// <summary>
	/// Collects standalone products: rows with no character conditions, not on Tab 1 or 3, with no
	/// series, and passing the sale period, sale condition and purchase-history checks.
	/// </summary>
	private List<BillingItem> GetNoneSerise()
	{
		List<BillingItem> billingItems = new List<BillingItem>();
		Dictionary<int, CBilling>.Enumerator enumerator = Singleton<Table.Manager>.Inst.Reader.Billing.GetEnumerator();
		while (enumerator.MoveNext())
		{
			CBilling value = enumerator.Current.Value;
			if (value.ConditionNoneChar != 0)
			{
				continue;
			}
			if (value.ConditionChar != 0)
			{
				continue;
			}
			if (value.Tab == 1)
			{
				continue;
			}
			if (value.Tab == 3)
			{
				continue;
			}
			if (value.SeriesID > 0)
			{
				continue;
			}
			if (!Global.Manager.UI.Util.CheckSalePeriod(value))
			{
				continue;
			}
			if (!Global.Manager.UI.Util.CheckSaleCondition(value))
			{
				continue;
			}
			if (!Global.Manager.UI.Util.CheckHistoryBuy(value))
			{
				continue;
			}
			billingItems.Add(new BillingItem(value));
		}
		enumerator.Dispose();
		return billingItems;
	}

	/// <summary>
	/// The first row of each series gates the whole series on Tab, preceding purchase and user
	/// type. Every row of a passing series is then checked on its own, so one series can add
	/// several rows.
	/// </summary>
	private List<BillingItem> GetSerise()
	{
		List<BillingItem> billingItems = new List<BillingItem>();
		Dictionary<int, Table.Ganerate.BillingSeries>.Enumerator enumerator = Singleton<Table.Manager>.Inst.GenData.BillingSeries.GetEnumerator();
		while (enumerator.MoveNext())
		{
			CBilling cBilling = enumerator.Current.Value[0];
			if (cBilling.Tab == 1)
			{
				continue;
			}
			if (!Global.Manager.UI.Util.CheckPrecedBuy(cBilling))
			{
				continue;
			}
			if (cBilling.ConditionUserType != 0)
			{
				continue;
			}
			int i = 0;
			for (int count = enumerator.Current.Value.Count; i < count; i++)
			{
				CBilling cBilling2 = enumerator.Current.Value[i];
				if (cBilling2.ConditionNoneChar != 0)
				{
					continue;
				}
				if (cBilling2.ConditionChar != 0)
				{
					continue;
				}
				if (!Global.Manager.UI.Util.CheckSalePeriod(cBilling2))
				{
					continue;
				}
				if (!Global.Manager.UI.Util.CheckSaleCondition(cBilling2))
				{
					continue;
				}
				if (!Global.Manager.UI.Util.CheckHistoryBuy(cBilling2))
				{
					continue;
				}
				if (!Global.Manager.UI.Util.CheckUnionBuy(cBilling2))
				{
					continue;
				}
				billingItems.Add(new BillingItem(cBilling2));
			}
		}
		enumerator.Dispose();
		return billingItems;
	}

	public void SetIcon()
	{
		// Rows are allocated only while the pool is empty: five of them, or fewer when the list is
		// shorter. The wrap content then reuses these rows by index.
		if (prefabPool.Count < 1)
		{
			if (nowBillingList.Count < 5)
			{
				for (int i = 0; i < nowBillingList.Count; i++)
				{
					AllcateIcon(i);
				}
			}
			else
			{
				for (int j = 0; j < 5; j++)
				{
					AllcateIcon(j);
				}
			}
		}
		SetShopList();
		// Assigning the callback replaces any earlier one, so repeated SetIcon calls do not stack
		// handlers.
		wrap.onInitializeItem = OnInitializeItem;
		SortList();
	}

	private void AllcateIcon(int realIndex)
	{
		GameObject row = Global.Manager.Resource.LoadUiResource("UI/Shop/CashShopItem");
		Global.Manager.UI.Util.SetChild(grid, row);
		CashShopItem shopItem = row.GetComponent<CashShopItem>();
		shopItem.getBillingItem = getBillingItem;
		shopItem.resetList = ResetCashShopList;
		shopItem.setShopList = SetShopList;
		shopItem.listInit = Init;
		shopItem.Init(realIndex);
		prefabPool.Add(row);
	}

	public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		// A negative real index is mapped through Abs, so -3 shows entry 3. A row beyond the end
		// of the list is hidden.
		if (nowBillingList.Count > Mathf.Abs(realIndex))
		{
			CashShopItem shopItem = go.GetComponent<CashShopItem>();
			shopItem.Init(Mathf.Abs(realIndex));
			go.SetActive(value: true);
		}
		else
		{
			go.SetActive(value: false);
		}
	}

	public void SortList()
	{
		// The count includes the two extra entries and any bonus products moved to the front.
		wrap.SetMinMaxIndex(nowBillingList.Count);
		wrap.ResetClipping();
		wrap.SortBasedOnScrollMovement();
	}

	public void ResetList()
	{
		wrap.SetMinMaxIndex(nowBillingList.Count);
	}

	private void SetSpecialBox()
	{
		specialItem = default(CBilling);
		// rightTabs is built once, from Tab 1 rows with a non-zero Saleperiod, and is reused on
		// every later call.
		if (rightTabs == null)
		{
			rightTabs = new List<CBilling>();
			Dictionary<int, CBilling>.Enumerator enumerator = Singleton<Table.Manager>.Inst.Reader.Billing.GetEnumerator();
			while (enumerator.MoveNext())
			{
				CBilling value = enumerator.Current.Value;
				if (value.Tab == 1 && value.Saleperiod != 0)
				{
					rightTabs.Add(value);
				}
			}
			enumerator.Dispose();
		}
		int i = 0;
		for (int count = rightTabs.Count; i < count; i++)
		{
			CBilling cBilling = rightTabs[i];
			if (cBilling.SaleType == 2)
			{
				daySpcialItem = cBilling;
			}
			if (!Global.Manager.UI.Util.CheckSalePeriod(cBilling))
			{
				continue;
			}
			if (!Global.Manager.UI.Util.CheckSaleCondition(cBilling))
			{
				continue;
			}
			if (!Global.Manager.UI.Util.CheckHistoryBuy(cBilling))
			{
				continue;
			}
			// Keeps the candidate with the lowest SeriesID and breaks ties on the lowest
			// SeriesSequence. For example, series 2 sequence 3 beats series 3 sequence 1, and
			// series 2 sequence 1 beats series 2 sequence 3.
			if (specialItem.ByteBuffer != null)
			{
				if (specialItem.SeriesID > cBilling.SeriesID)
				{
					specialItem = cBilling;
				}
				else if (specialItem.SeriesID == cBilling.SeriesID && specialItem.SeriesSequence > cBilling.SeriesSequence)
				{
					specialItem = cBilling;
				}
			}
			else
			{
				specialItem = cBilling;
			}
		}
		if (specialItem.ByteBuffer == null)
		{
			specialBox.gameObject.SetActive(value: false);
			soldOut.gameObject.SetActive(value: true);
			// The countdown target is midnight after the daily special's recorded purchase date,
			// counted in seconds since 1970-01-01. A purchase at 14:20 on day D gives 00:00 on day
			// D+1.
			DateTime date = Global.Manager.UI.Data.IAPInfo[daySpcialItem.ProductID].Date;
			DateTime dateTime = date.AddDays(1.0);
			DateTime d = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
			TimeSpan timeSpan = d - new DateTime(1970, 1, 1);
			ttl = Convert.ToInt64(timeSpan.TotalSeconds);
		}
		else
		{
			SetPackageInfo(specialItem.ProductID);
			SetPackageBtn(specialItem.ProductID);
		}
	}

	private void SetPackageInfo(int idx)
	{
		specialBox.gameObject.SetActive(value: true);
		soldOut.gameObject.SetActive(value: false);
		CBilling cBilling = Singleton<Table.Manager>.Inst.Reader.Billing[idx];
		CArmsBoxDesc cArmsBoxDesc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[cBilling.ArmsBoxID];
		UILabel titleLabel = specialBox.transform.Find("Title").GetComponent<UILabel>();
		Transform itemBoxGrp = specialBox.transform.Find("ItemBoxGrp");
		UISprite boxIcon = itemBoxGrp.Find("BoxIcon").GetComponent<UISprite>();
		UILabel boxLabel = itemBoxGrp.Find("Label").GetComponent<UILabel>();
		Transform goodsGrp = specialBox.transform.Find("GoodsGrp");
		boxLabel.text = cArmsBoxDesc.ItemDesc1(0);
		boxIcon.spriteName = cArmsBoxDesc.ItemIcon(0);
		int i = 0;
		// Goods child i shows box entry i+1, because entry 0 is used by the box icon and label
		// above.
		for (int childCount = goodsGrp.childCount; i < childCount; i++)
		{
			Transform child = goodsGrp.GetChild(i);
			child.Find("Icon").GetComponent<UISprite>().spriteName = cArmsBoxDesc.ItemIcon(i + 1);
			child.Find("Label").GetComponent<UILabel>().text = cArmsBoxDesc.ItemDesc2(i + 1);
		}
		titleLabel.text = cBilling.ProductName;
	}

	private void SetPackageBtn(int idx)
	{
		CBilling cBilling = Singleton<Table.Manager>.Inst.Reader.Billing[idx];
		Transform btnGrp = specialBox.transform.Find("BtnGrp");
		Transform buyBtnGrp = btnGrp.Find("BuyBtnGrp");
		Transform rewardBtnGrp = btnGrp.Find("RewardBtnGrp");
		Transform infoBtn = btnGrp.Find("Btn_Info");
		// State 2 shows the reward button instead of the buy button. Both buttons route to
		// BuyBtnClick.
		if (Global.Manager.UI.Data.IAPInfo.ContainsKey(idx) && Global.Manager.UI.Data.IAPInfo[cBilling.ProductID].State == 2)
		{
			rewardBtnGrp.gameObject.SetActive(value: true);
			buyBtnGrp.gameObject.SetActive(value: false);
			UIEventListener.Get(rewardBtnGrp.gameObject).onClick = BuyBtnClick;
		}
		else
		{
			rewardBtnGrp.gameObject.SetActive(value: false);
			buyBtnGrp.gameObject.SetActive(value: true);
			UIEventListener.Get(buyBtnGrp.gameObject).onClick = BuyBtnClick;
		}
		UILabel priceLabel = buyBtnGrp.Find("Label").GetComponent<UILabel>();
		UISprite currencyIcon = buyBtnGrp.Find("Icon").GetComponent<UISprite>();
		// The store-provided price and currency are used when present; otherwise a price string is
		// looked up by product ID.
		if (Platform.IAPBase.Meta.ContainsKey(cBilling.ProductCode))
		{
			Platform.IAPBase.IAPDesc iAPDesc = Platform.IAPBase.Meta[cBilling.ProductCode];
			currencyIcon.spriteName = "icon_money_" + iAPDesc.isoCurrencyCode;
			priceLabel.text = iAPDesc.localizedPrice.ToString();
		}
		else
		{
			priceLabel.text = Global.Manager.UI.Util.GetGoodsCountryPrice(cBilling.ProductID);
		}
		// Cleared first so repeated calls leave the info button with a single handler.
		infoBtn.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(infoBtn.GetComponent<UIButton>().onClick, delegate
		{
			// The info panel is given a callback that starts the same purchase as the buy button.
			Action onIapEnd = delegate
			{
				BuyBtnClick(null);
			};
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.BUY_PACKAGE_INFO_PANEL, cBilling.ProductID, onIapEnd, true);
		});
	}

	private void SetSpecialItem()
	{
		SetPackageInfo(specialItem.ProductID);
		SetPackageBtn(specialItem.ProductID);
	}

	public void SoldOutInfo()
	{
		if (ttl == 0L)
		{
			return;
		}
		// Remaining seconds are ttl minus the current seconds and the TzBySec offset. Nothing is
		// shown while more than one day (86400 s) remains.
		long secsLeft = ttl - Global.Utils.Secs() - Global.Utils.TzBySec;
		if (secsLeft > 86400)
		{
			return;
		}
		UILabel timerLabel = soldOut.Find("TimerGrp").Find("Label").GetComponent<UILabel>();
		timerLabel.text = Global.Manager.UI.Util.ConvertSecToTimeString(secsLeft, 1);
		// When the countdown ends, ttl is reset so the check stops. The special box is then
		// rebuilt, which may pick a product or start a new countdown.
		if (secsLeft <= 0)
		{
			ttl = 0L;
			SetSpecialBox();
		}
	}

	private void BuyBtnClick(GameObject go)
	{
		try
		{
			// Re-checks the sale period at click time. An expired product triggers a full Init
			// instead of a purchase.
			if (!Global.Manager.UI.Util.CheckSalePeriod(Singleton<Table.Manager>.Inst.Reader.Billing[specialItem.ProductID]))
			{
				Init();
				return;
			}
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONNECTING_PANEL);
			// The connecting panel opened here is closed in IAPResp's finally block on both
			// success and failure.
			Global.Data.User.Purchase(specialItem.ProductID, IAPResp);
		}
		catch (Exception ex)
		{
			AppLogger.OnException(ex);
		}
	}

	private void IAPResp(string result, string reply, App.Net.ReqBase reqBase)
	{
		try
		{
			// An error result throws into the catch below. The finally block still closes the
			// connecting panel.
			Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);
			App.Net.IapEndProcess.Ack ack = NJson.Decode<App.Net.IapEndProcess.Ack>(reply);
			App.Net.RewardList rewardList = ack.rewardList;
			if (ack.iap != null)
			{
				// The stored record is what SetPackageBtn reads, so a State of 2 switches the box
				// to the reward button.
				Global.Manager.UI.Data.IAPInfo[ack.iap.ProuctId] = ack.iap;
			}
			if (rewardList != null)
			{
				Global.Box.Arms.ApplyRewardList(rewardList);
				CBilling cBilling = Singleton<Table.Manager>.Inst.Reader.Billing[specialItem.ProductID];
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.BOX_OPEN_PANEL, rewardList, cBilling.ArmsBoxID);
				Global.Info.IsShowIapPopUp = false;
				Global.Manager.UI.Panel.ForceRefrashWeapon();
			}
			// Rebuilds the special box, then the list, then the rows, so the purchase shows in
			// both areas.
			SetSpecialBox();
			SetShopList();
			SetIcon();
		}
		catch (Exception ex)
		{
			AppLogger.OnException(ex);
			return;
		}
		finally
		{
			GameObject connectingPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.CONNECTING_PANEL);
			connectingPanelObject.GetComponent<SubBasePanel>().EndPanel();
		}
	}

	private BillingItem getBillingItem(int idx)
	{
		// Rows call this with their real index, which must lie within nowBillingList.
		return nowBillingList[idx];
	}

	private void ResetCashShopList()
	{
		SetShopList();
		SetIcon();
		ResetList();
	}
}
