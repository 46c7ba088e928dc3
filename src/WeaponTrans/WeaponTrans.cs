/*
 * Drives a weapon-transcendence screen with two states: a ready state with draw buttons, and a
 * choose state that shows the drawn weapon cards. Init compares today with the stored
 * transcendence date, then either rebuilds the ready buttons or jumps straight to the choose state
 * without animation. A draw goes through ReqWeaponTransGet, and on success three steps run as a
 * chain of tween finish callbacks: the penguin tween, the card tweens, then ItemLastEffect. Button
 * state is rebuilt from user assets, the reset and refresh counters and price tables, and click
 * handlers are cleared whenever the player cannot pay. Update polls a stored event end time to
 * refresh the discount icon and price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WeaponTrans
{
	public class WeaponTrans : MonoBehaviour
	{
		public GameObject TransReadyGrp; 
		public GameObject TransReadyBtnGrp; 
		public GameObject TransRetryReadyBtnGrp;                    
		public GameObject TransTicketReadyBtnGrp;                 
		public GameObject TransChooseGrp; 
											 
		public GameObject PenguinReadyBubble;                       
		public GameObject PenguinChooseBubble;                      
		public GameObject Penguin;                                 
		public GameObject PenguinNoAni;                             

		/// <summary>
		/// Widgets of whichever button set RetryTransWeaponGet picked, normal or retry.
		/// SetTransWeaponDiaCostBtn writes the price and cover through these fields, so it must run
		/// only after they are assigned.
		/// </summary>
		GameObject readyBtnGrp; 
		UILabel readyBtnDesc; 
		UILabel readyBtnDiaCost; 
		UILabel readyBtnLabel; 
		GameObject readyBtnDisableCover; 
		/// <summary>
		/// Child nodes of this object keyed by name, built once in Init. Every lookup below uses
		/// the dictionary indexer, so a renamed child throws on its missing key.
		/// </summary>
		Dictionary<string, App.UI.UnityNode> TransReadyBtnGrpNodes;

		public delegate void ClickTrans();
		public ClickTrans ClickEvent;

		/// <summary>
		/// True when the stored transcendence date falls on today's local date. It decides whether
		/// the reset counter is shown and which ready button set appears.
		/// </summary>
		bool isTodayTrans = false;

		/// <summary>
		/// One WeaponTransItem per slot, created lazily by SetTransItem3. Index i matches
		/// TransItemPositionList3[i] and TransItemBtnList3[i].
		/// </summary>
		List<WeaponTransItem> TransItemList3; 
		public List<Transform> TransItemPositionList3;   
		public List<Transform> TransItemBtnList3;             

		public GameObject TransRefreshBtnGrp; 

		[Serializable]
		public class ButtonSet_UseTransChanceTicket
		{
			[SerializeField] GameObject go;
			[SerializeField] UILabel label;


			public void SetActive(bool b)
			{
				go.SetActive(b);
			}

			public void SetData()
			{
				// Shows held chance tickets over a fixed requirement of 1, e.g. 2 held gives
				// "2/1".
				label.text = string.Format("{0}/{1}", Global.Data.User.Assets[App.Enum.ASSET.WEAPON_TRANS_CHANCE_TICKET].Value, 1);
			}

		}

		[SerializeField] ButtonSet_UseTransChanceTicket buttonSet_UseTransChanceTicket;

		/// <summary> 이벤트 종료시간 저장 </summary>
		long eventEndTime;

		/// <summary>
		/// Dates match only by year, month and day of local time, so a draw stored late yesterday
		/// counts as not today.
		/// </summary>
		public void Init()
		{
			DateTime date = Global.Utils.ToLocalTime();
			DateTime receiveDate = Global.Utils.ToLocalTime(Global.Data.User.Transcendence.date);


			// Cleared first so Update ignores an end time from an earlier open until
			// SetTransEventIcon stores a new one.
			eventEndTime = 0L;

			if (TransReadyBtnGrpNodes == null)
			{
				TransReadyBtnGrpNodes = Global.Manager.UI.Util.GetAllChild(transform);
			}

			InitLabel();

			if (date.Year == receiveDate.Year && date.Month == receiveDate.Month && date.Day == receiveDate.Day)
			{
				isTodayTrans = true;

				// Items already drawn today mean a choice is pending, so the cards appear in their
				// final pose without replaying the draw animation.
				if (Global.Data.User.Transcendence.items.Count > 0)
				{
					SetTransChoose();
					NoAnimationTransChoose();
				}
				else
				{
					SetTransReady();
				}
			}
			else
			{
				isTodayTrans = false;
				SetTransReady();
			}
		}

		void InitLabel()
		{
			UILabel PenguinReadyBubbleLabel = PenguinReadyBubble.transform.Find("LbReadyBubble").GetComponent<UILabel>();
			PenguinReadyBubbleLabel.text = Global.Manager.UI.Util.UIText("UI_TRANS_10");


			UILabel PenguinChooseBubble1Label = PenguinChooseBubble.transform.Find("LBBubble1").GetComponent<UILabel>();
			UILabel PenguinChooseBubble2Label = PenguinChooseBubble.transform.Find("LBBubble2").GetComponent<UILabel>();
			PenguinChooseBubble1Label.text = Global.Manager.UI.Util.UIText("UI_TRANS_11");
			PenguinChooseBubble2Label.text = Global.Manager.UI.Util.UIText("UI_TRANS_12");

		}

		void SetTransReady()
		{
			TransReadyGrp.SetActive(true);
			TransReadyBtnGrp.SetActive(true);
			TransChooseGrp.SetActive(false);

			PenguinReadyBubble.SetActive(true);
			PenguinChooseBubble.SetActive(false);
			PenguinNoAni.SetActive(false);
			Penguin.SetActive(true);

			ReSetPenguinAni();
			// Daily draw limit, e.g. BuyMax 2 plus Max 1 gives 3, shown as "(n/3)".
			int totalCount = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].BuyMax
									+ Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].Max;
			int retryCount = Global.Data.User.Transcendence.reset;

			// The reset counter belongs to the stored date, so a count left from an earlier day is
			// shown as 0.
			if (!isTodayTrans) retryCount = 0;

			// Handlers are cleared before being added because this runs on every Init. The cost
			// checks below may clear them again to disable a button.
			TransReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add(TransReadyBtnGrp.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickTransGetBtn));

			TransRetryReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add(TransRetryReadyBtnGrp.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickTransGetBtn));

			TransTicketReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Add(TransTicketReadyBtnGrp.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickTicketTransGetBtn));

			// 기본 재용뽑기 횟수 0인경우 무료 기준.
			if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].BuyMax == 0)
			{
				// With BuyMax 0, a same-day draw always takes the retry path and never reaches
				// TryEndTransWeaponGet, whatever the counter says.
				if (!isTodayTrans)
					TodayFirstTransWeaponGet(retryCount, totalCount);
				else
					RetryTransWeaponGet();
			}
			else
			{
				// Today and under the limit retries, e.g. 2 of 3. At 3 of 3 the end state is shown
				// instead.
				if (!isTodayTrans)
					TodayFirstTransWeaponGet(retryCount, totalCount);
				else if (isTodayTrans && retryCount < totalCount)
					RetryTransWeaponGet();
				else
					TryEndTransWeaponGet(retryCount, totalCount);
			}
		}

		/// <summary>
		/// First draw of the day: the plain button with its label and no price, cover or event
		/// icon, so a click reaches the OnClickTransGetBtn handler added in SetTransReady.
		/// </summary>
		void TodayFirstTransWeaponGet(int retryCount, int retryMax)
		{
			TransReadyBtnGrp.SetActive(true);
			TransRetryReadyBtnGrp.SetActive(false);
			TransTicketReadyBtnGrp.SetActive(false);

			string readyBtnDesc = Global.Manager.UI.Util.UIText("UI_TRANS_04") + string.Format(" ({0}/{1})", retryCount, retryMax);

			TransReadyBtnGrpNodes["LBReadyBtnDesc"].Label.text = readyBtnDesc;
			TransReadyBtnGrpNodes["LBReadyBtn"].GameObject.SetActive(true);
			TransReadyBtnGrpNodes["LBReadyBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_TRANS_05");
			TransReadyBtnGrpNodes["GODiaGachaGrp"].GameObject.SetActive(false);
			TransReadyBtnGrpNodes["SPGachDisable"].GameObject.SetActive(false);

			buttonSet_UseTransChanceTicket.SetActive(false);

			TransReadyBtnGrpNodes["GOEventIcon"].GameObject.SetActive(false);
		}

		void RetryTransWeaponGet()
		{
			// Holding any transcendence ticket switches to the retry set, which shows a diamond
			// button and a ticket button. Otherwise only the normal button carries the diamond
			// cost.
			if (Global.Data.User.Assets[App.Enum.ASSET.WEAPON_TRANS_TICKET].Value > 0)
			{
				readyBtnGrp = TransReadyBtnGrpNodes["GORetryDiaGachaGrp"].GameObject;
				readyBtnDesc = TransReadyBtnGrpNodes["LBRetryReadyBtnDesc"].Label;
				readyBtnDiaCost = TransReadyBtnGrpNodes["LBRetryDiaValue"].Label;
				readyBtnLabel = TransReadyBtnGrpNodes["LBRetryReadyBtn"].Label;
				readyBtnDisableCover = TransReadyBtnGrpNodes["SPRetryGachDisable"].GameObject;

				TransReadyBtnGrp.SetActive(false);
				TransRetryReadyBtnGrp.SetActive(true);
				TransTicketReadyBtnGrp.SetActive(true);
				SetTicketCost();
			}
			else
			{
				readyBtnGrp = TransReadyBtnGrpNodes["GODiaGachaGrp"].GameObject;
				readyBtnDesc = TransReadyBtnGrpNodes["LBReadyBtnDesc"].Label;
				readyBtnDiaCost = TransReadyBtnGrpNodes["LBDiaValue"].Label;
				readyBtnLabel = TransReadyBtnGrpNodes["LBReadyBtn"].Label;
				readyBtnDisableCover = TransReadyBtnGrpNodes["SPGachDisable"].GameObject;

				TransReadyBtnGrp.SetActive(true);
				TransRetryReadyBtnGrp.SetActive(false);
				TransTicketReadyBtnGrp.SetActive(false);
			}

			int totalCount = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].BuyMax
									+ Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].Max;
			int retryCount = Global.Data.User.Transcendence.reset;

			string readyText = Global.Manager.UI.Util.UIText("UI_TRANS_04") + string.Format(" ({0}/{1})", retryCount, totalCount);
			readyBtnDesc.text = readyText;
			readyBtnGrp.SetActive(true);
			readyBtnLabel.gameObject.SetActive(false);
			// The cover starts shown and the label hidden. SetTransEventIcon then calls
			// SetTransWeaponDiaCostBtn, which removes the cover if diamonds suffice.
			readyBtnDisableCover.SetActive(true);

			buttonSet_UseTransChanceTicket.SetActive(false);

			SetTransEventIcon();
		}

		void SetTicketCost()
		{
			int cost = 0;
			// Ticket cost depends on the reset counter: exactly 1 reads Transcendence_Usage_2, and
			// any other value reads Transcendence_Usage_3.
			if (Global.Data.User.Transcendence.reset == 1)
				cost = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Transcendence_Usage_2"].Value;
			else
				cost = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Transcendence_Usage_3"].Value;

			TransReadyBtnGrpNodes["LBTicketValue"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.WEAPON_TRANS_TICKET].Value.ToString() + "/" + cost.ToString();

			// Too few tickets shows the disabled cover and drops the ticket button's click
			// handler. Otherwise the handler added in SetTransReady stays.
			if (Global.Data.User.Assets[App.Enum.ASSET.WEAPON_TRANS_TICKET].Value < cost)
			{
				TransReadyBtnGrpNodes["SPTicketGachDisable"].GameObject.SetActive(true);
				TransTicketReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
			}
			else
			{
				TransReadyBtnGrpNodes["SPTicketGachDisable"].GameObject.SetActive(false);
			}
		}
		private int GetTransGachaValue()
		{
			int transCount = Global.Data.User.Transcendence.reset;
			// Price grows linearly past Max as Price + (reset - Max) * PriceInc. For example,
			// Price 100, Max 1, PriceInc 50 and reset 3 give 100 + 2 * 50 = 200. A reset below Max
			// lowers the price, so reset 0 gives 50.
			int price = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].Price
				+ (transCount - Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].Max)
				* Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].PriceInc;
			return price;
		}

		void SetTransWeaponDiaCostBtn()
		{
			int price = GetTransGachaValue();
			// Capped at PriceMax before any event price is applied, since GetTransGachaValue
			// itself has no cap.
			if (price > Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].PriceMax)
				price = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[3].PriceMax;

			int eventPrice = Global.Info.Events.GetPrice(App.Enum.SHOP_EVENT.TICKET, 3, price);
			// A zero event price is read as no event and falls back to the capped price.
			if (eventPrice == 0) eventPrice = price;

			readyBtnDiaCost.text = eventPrice.ToString();
			// Too few diamonds clears the handlers of both draw buttons, since either one may be
			// the visible one.
			if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < eventPrice)
			{
				readyBtnDisableCover.SetActive(true);
				TransRetryReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
				TransReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
			}
			else
			{
				readyBtnDisableCover.SetActive(false);
			}
		}

		void TryEndTransWeaponGet(int retryCount, int retryMax)
		{
			TransReadyBtnGrp.SetActive(true);
			TransRetryReadyBtnGrp.SetActive(false);
			TransTicketReadyBtnGrp.SetActive(false);
			TransReadyBtnGrpNodes["GODiaGachaGrp"].GameObject.SetActive(false);

			// At the daily limit, holding a chance ticket rewires the normal button to
			// OnClickChanceTicketTransGetBtn and shows the held/1 counter.
			if (Global.Data.User.Assets[App.Enum.ASSET.WEAPON_TRANS_CHANCE_TICKET].Value >= 1)
			{
				TransReadyBtnGrpNodes["LBReadyBtnDesc"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_ADD_TRANS_TICKET_002"), retryCount, retryMax);
				TransReadyBtnGrpNodes["LBReadyBtn"].GameObject.SetActive(false);
				buttonSet_UseTransChanceTicket.SetActive(true);
				buttonSet_UseTransChanceTicket.SetData();
				TransReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(TransReadyBtnGrp.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickChanceTicketTransGetBtn));
				TransReadyBtnGrpNodes["SPGachDisable"].GameObject.SetActive(false);
			}
			else
			{
				// Without a chance ticket, the button keeps its label but gets the disabled cover
				// and loses its handler.
				TransReadyBtnGrpNodes["LBReadyBtnDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_TRANS_04") + string.Format(" ({0}/{1})", retryCount, retryMax);
				TransReadyBtnGrpNodes["LBReadyBtn"].GameObject.SetActive(true);

				buttonSet_UseTransChanceTicket.SetActive(false);


				TransReadyBtnGrpNodes["LBReadyBtn"].Label.text = Global.Manager.UI.Util.UIText("UI_TRANS_06");
				TransReadyBtnGrp.GetComponent<UIButton>().onClick.Clear();
				TransReadyBtnGrpNodes["SPGachDisable"].GameObject.SetActive(true);

				TransReadyBtnGrpNodes["GOEventIcon"].GameObject.SetActive(false);
			}
		}

		void SetTransEventIcon()
		{
			// No event data for this shop event hides the icon. The price is still rebuilt so the
			// button shows the plain cost.
			if (Global.Info.Events.GetEvent(App.Enum.SHOP_EVENT.TICKET, 3).ByteBuffer == null)
			{
				TransReadyBtnGrpNodes["GOEventIcon"].GameObject.SetActive(false);
				SetTransWeaponDiaCostBtn();
				return;
			}

			// The stored end time lets Update swap the icon and price once the event ends.
			eventEndTime = Global.Info.Events.GetEventEndTime(App.Enum.SHOP_EVENT.TICKET, 3);
			TransReadyBtnGrpNodes["GOEventIcon"].GameObject.SetActive(true);
			SetTransWeaponDiaCostBtn();
		}

		/// <summary>
		/// Runs every frame from Update and compares local time with the stored end time.
		/// </summary>
		void ResetEventIcon()
		{
			// 이벤트 종료시간이 없으면 넘긴다.
			if (eventEndTime == 0)
				return;
			DateTime endDate = Global.Utils.ToLocalTime(eventEndTime);
			DateTime sysDate = Global.Utils.ToLocalTime();

			// change eventbtn
			if (DateTime.Compare(sysDate, endDate) > 0)
			{
				// Zeroed before SetTransEventIcon reruns, so this fires once per stored end time.
				// If event data still exists, a new end time is stored.
				eventEndTime = 0L;
				SetTransEventIcon();
			}
		}

		public void Update()
		{
			ResetEventIcon();
		}

		void ReSetPenguinAni()
		{
			// Rewinds every tweener on the penguin so the ready pose does not keep a finished
			// animation's end state.
			UITweener[] myUITweenerList = Penguin.GetComponents<UITweener>();
			int m_count = myUITweenerList.Length;
			for (int i = 0; i < m_count; i++)
			{
				myUITweenerList[i].ResetToBeginning();
			}
		}

		void OnClickTransGetBtn()
		{
			ReqWeaponTransGet(0);
		}

		void OnClickTicketTransGetBtn()
		{
			ReqWeaponTransGet(9);
		}

		void OnClickChanceTicketTransGetBtn()
		{
			ReqWeaponTransGet(38);
		}

		/// <summary>
		/// Each button passes its own ticket type. The reset counter is collapsed to a flag: 0 when
		/// the counter is 0, and 1 for any other value, e.g. 3 gives 1.
		/// </summary>
		void ReqWeaponTransGet(int ticket_type)
		{
			int reset = (Global.Data.User.Transcendence.reset == 0) ? 0 : 1;

			Global.Data.User.WeaponTransGet(reset, ticket_type, (ex, pAck) =>
			{
				if (ex != null)
				{
					string errStr = ex.Message;

					// This one server message maps to its own text key. Any other message is
					// passed to UIText as a key unchanged.
					if (ex.Message == "__trans_weapon_empty")
					{
						errStr = "UI_TRANS_17";
					}

					Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(errStr) });
				}
				else
				{
					// Success order: the panel is repositioned, the cards are built in the choose
					// state, then the animation chain runs and ends in ItemLastEffect showing the
					// buttons.
					ResetTransPanel();
					SetTransChoose();
					PlayPenguinAnimation();
					Global.Manager.UI.Panel.RefreshWeaponTransAlarm();
				}
			});
		}

		void ResetTransPanel()
		{
			// LoadPanel's result is checked before use, so a missing panel just skips the
			// reposition.
			GameObject weaponTransPanel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.WEAPONTRANS_PANEL);
			if (weaponTransPanel)
			{
				weaponTransPanel.GetComponent<WeaponTransPanel>().RepositWeaponTrans();
			}
		}

		void PlayPenguinAnimation()
		{
			Penguin.SetActive(true);
			UITweener[] penguinUITweenerList = Penguin.GetComponents<UITweener>();
			int m_count = penguinUITweenerList.Length;
			bool m_LinkEffect = true;
			// Only the first tweener gets the finish callback, with its old callbacks cleared, so
			// PlayCardAnimation starts once per play rather than once per tweener.
			for (int i = 0; i < m_count; i++)
			{
				if (m_LinkEffect)
				{
					m_LinkEffect = false;
					penguinUITweenerList[i].onFinished.Clear();
					penguinUITweenerList[i].AddOnFinished(onFinishPenguinAnimation);
				}

				penguinUITweenerList[i].enabled = true;
				penguinUITweenerList[i].PlayForward();
				penguinUITweenerList[i].ResetToBeginning();
			}
		}

		void onFinishPenguinAnimation()
		{
			PlayCardAnimation();
		}

		/// <summary>
		/// Shows one slot per drawn item and restarts its tweeners. The first tweener of the last
		/// shown card triggers ItemLastEffect, so the buttons appear after the final card. With no
		/// items, no slot gets that callback.
		/// </summary>
		void PlayCardAnimation()
		{
			int TransItemListCount = Global.Data.User.Transcendence.items.Count;
			int m_count = TransItemPositionList3.Count;
			for (int i = 0; i < m_count; i++)
			{
				if (i >= TransItemListCount)
				{
					TransItemPositionList3[i].gameObject.SetActive(false);
				}
				else
				{
					TransItemPositionList3[i].gameObject.SetActive(true);

					UITweener[] myUITweenerList = TransItemPositionList3[i].GetComponents<UITweener>();
					int m_score = myUITweenerList.Length;
					bool m_LinkEffect = true;
					for (int j = 0; j < m_score; j++)
					{
						myUITweenerList[j].enabled = true;

						// Clearing every finish list drops an ItemLastEffect hook left from an
						// earlier play with more items.
						myUITweenerList[j].onFinished.Clear();
						if (m_LinkEffect)
						{
							m_LinkEffect = false;
							if (i == (TransItemListCount - 1))
							{
								// NGUI resolves this callback by method name, so ItemLastEffect
								// must keep that name.
								EventDelegate del = new EventDelegate(this, "ItemLastEffect");
								myUITweenerList[j].AddOnFinished(del);
							}
						}

						myUITweenerList[j].PlayForward();
						myUITweenerList[j].ResetToBeginning();
					}
				}
			}
		}

		/// <summary>
		/// Switches to the choose state and rebuilds the cards and the refresh button. Card slots
		/// stay hidden until PlayCardAnimation or NoAnimationTransChoose shows them.
		/// </summary>
		void SetTransChoose()
		{
			TransReadyGrp.SetActive(false);
			TransReadyBtnGrp.SetActive(false);
			TransChooseGrp.SetActive(true);

			PenguinReadyBubble.SetActive(false);
			PenguinChooseBubble.SetActive(false);
			PenguinNoAni.SetActive(false);

			SetWeaponTransItemRefresh();
		}

		void SetAllDisActive()
		{
			// TransItemBtnList3 must be at least as long as TransItemPositionList3, since both
			// share this index.
			for (int i = 0; i < TransItemPositionList3.Count; i++)
			{
				TransItemPositionList3[i].gameObject.SetActive(false);
				TransItemBtnList3[i].gameObject.SetActive(false);
			}
			TransRefreshBtnGrp.gameObject.SetActive(false);
		}

		void SetTransItem3(int itemCount)
		{
			// Card prefabs are created once, one per slot, parented under the slot at zero offset
			// and unit scale. Later calls reuse them.
			if (TransItemList3 == null)
			{
				TransItemList3 = new List<WeaponTransItem>();
				for (int i = 0; i < TransItemPositionList3.Count; i++)
				{
					GameObject go = Global.Manager.Resource.LoadUiResource("UI/Weapon/WeaponTransItem", true);
					go.transform.parent = TransItemPositionList3[i].transform;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;

					TransItemList3.Add(go.GetComponent<WeaponTransItem>());
				}
			}

			SetAllDisActive();

			int m_count = TransItemPositionList3.Count;
			for (int i = 0; i < m_count; i++)
			{
				TransItemPositionList3[i].gameObject.SetActive(false);
				// Slots past the item count keep stale data but stay hidden.
				if (i >= itemCount)
				{
					continue;
				}
				SetTransItemBtn(TransItemBtnList3[i], Global.Data.User.Transcendence.items[i]);
				TransItemList3[i].Init(Global.Data.User.Transcendence.items[i]);
			}
		}
		/// <summary>
		/// Last step of the animation chain: restarts each shown card's effect and reveals its buy
		/// button, then shows the choose bubble and the refresh button.
		/// </summary>
		void ItemLastEffect()
		{
			int itemCount = Global.Data.User.Transcendence.items.Count;
			int m_count = TransItemList3.Count;
			for (int i = 0; i < m_count; i++)
			{
				if (i >= itemCount)
				{
					TransItemBtnList3[i].gameObject.SetActive(false);
				}
				else
				{
					TransItemList3[i].ResetEff();
					TransItemList3[i].PlayEff();
					TransItemBtnList3[i].gameObject.SetActive(true);
				}
			}

			PenguinChooseBubble.SetActive(true);
			TransRefreshBtnGrp.gameObject.SetActive(true);
		}

		void SetTransItemBtn(Transform go, int weaponIdx)
		{
			go.Find("LbReadyBtnDesc").GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText("UI_TRANS_13");
			App.UI.WeaponItem item = Global.Manager.UI.Data.Weapon.items[weaponIdx];
			TBL.Data.CArms armsTable = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];


			// The price comes from the table grade plus the owned weapon's grade and reforge
			// count.
			int price = WeaponUtil.GetTransendencePrice(armsTable.Grade, item.Base.Grade, item.Base.ReforgeCount);
			go.Find("DiaGachaGrp/DiaValueBg/LbDiaValue").GetComponent<UILabel>().text = price.ToString();
			if (armsTable.Grade == 6) //보주
				go.Find("DiaGachaGrp/SpDia").GetComponent<UISprite>().spriteName = "icon_holy_stone_01";
			else
				go.Find("DiaGachaGrp/SpDia").GetComponent<UISprite>().spriteName = "icon_dia_01";

			// The handler is rebuilt by method name with weaponIdx stored as its first parameter,
			// so onClickTransItemBtn must keep that name and a single int parameter.
			go.GetComponent<UIButton>().onClick.Clear();
			EventDelegate ed = new EventDelegate(this, "onClickTransItemBtn");
			EventDelegate.Parameter ptr = new EventDelegate.Parameter();
			ptr.value = weaponIdx;
			ed.parameters[0] = ptr;
			EventDelegate.Add(go.GetComponent<UIButton>().onClick, ed);
		}

		public void onClickTransItemBtn(int weaponIdx)
		{
			List<int> _param = new List<int>() { weaponIdx };
			// The result panel receives the chosen weapon index wrapped in a one-item list.
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.WEAPONTRANS_RESULT_PANEL, new object[] { _param });
		}
		void SetRefreshBtn()
		{
			int price = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[4].Price;
			int incPrice = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[4].PriceInc;

			// Refresh price grows with each refresh, e.g. Price 50, PriceInc 20 and refresh 2 give
			// 50 + 20 * 2 = 90, then the result is capped at PriceMax.
			int transCostPrice = price + (incPrice * Global.Data.User.Transcendence.refresh);
			if (transCostPrice > Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[4].PriceMax)
				transCostPrice = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[4].PriceMax;

			TransRefreshBtnGrp.transform.Find("DiaGachaGrp/DiaValueBg/LbDiaValue").GetComponent<UILabel>().text = transCostPrice.ToString();

			// An unaffordable refresh shows the disabled sprite with no handler. An affordable one
			// re-adds ClickRefreshItemList after clearing, so the handler never stacks.
			if (Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value < transCostPrice)
			{
				TransRefreshBtnGrp.transform.Find("SpReadyDisableBtn").gameObject.SetActive(true);
				TransRefreshBtnGrp.GetComponent<UIButton>().onClick.Clear();
			}
			else
			{
				TransRefreshBtnGrp.transform.Find("SpReadyDisableBtn").gameObject.SetActive(false);

				TransRefreshBtnGrp.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(TransRefreshBtnGrp.GetComponent<UIButton>().onClick, new EventDelegate.Callback(ClickRefreshItemList));
			}
		}

		public void ClickRefreshItemList()
		{
			Global.Data.User.WeaponTransRefresh((ex, pAck) =>
			{
				if (ex != null)
				{
					Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message) });
				}
				else
				{
					// The items are rebuilt, then replayed without the penguin animation. The
					// panel's diamond cost is refreshed after the spend.
					SetWeaponTransItemRefresh();
					PlayCardAnimation();
					GameObject weaponTransPanel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.WEAPONTRANS_PANEL);
					if (weaponTransPanel)
					{
						weaponTransPanel.GetComponent<WeaponTransPanel>().ResetDiaCost();
					}
				}
			});
		}

		/// <summary>
		/// Rebuilds the cards for the current item count and reprices the refresh button, which
		/// depends on the refresh counter.
		/// </summary>
		void SetWeaponTransItemRefresh()
		{
			int itemCount = Global.Data.User.Transcendence.items.Count;

			SetTransItem3(itemCount);


			SetRefreshBtn();
		}

		/// <summary>
		/// Restores the choose state as it looks after the animation, with penguin, bubble, cards,
		/// buttons and refresh shown at once.
		/// </summary>
		void NoAnimationTransChoose()
		{
			Penguin.SetActive(false);
			PenguinNoAni.SetActive(true);
			PenguinChooseBubble.SetActive(true);

			int itemCount = Global.Data.User.Transcendence.items.Count;

			int m_count = TransItemPositionList3.Count;
			for (int i = 0; i < m_count; i++)
			{
				if (i >= itemCount)
				{
					TransItemPositionList3[i].gameObject.SetActive(false);
					TransItemBtnList3[i].gameObject.SetActive(false);
				}
				else
				{
					TweenPosition tp = TransItemPositionList3[i].GetComponent<TweenPosition>();
					TweenRotation tr = TransItemPositionList3[i].GetComponent<TweenRotation>();

					// Cards are placed at their TweenPosition and TweenRotation end values, and
					// their tweeners are disabled so nothing replays. Each shown slot needs both
					// tween components.
					TransItemPositionList3[i].localPosition = tp.to;
					TransItemPositionList3[i].localEulerAngles = tr.to;

					TransItemPositionList3[i].gameObject.SetActive(true);
					TransItemBtnList3[i].gameObject.SetActive(true);

					UITweener[] myUITweenerList = TransItemPositionList3[i].GetComponents<UITweener>();
					int m_score = myUITweenerList.Length;
					for (int j = 0; j < m_score; j++)
					{
						myUITweenerList[j].enabled = false;
					}
				}
			}
			TransRefreshBtnGrp.gameObject.SetActive(true);
		}
	}
}
