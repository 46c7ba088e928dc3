/*
 * Runs the panel for choosing a party. It is opened with a UIData that sets the slot count, the
 * tip text, a ban list, an optional helper and a confirm callback. Init works on a copy of the
 * requested member IDs, which defaults to the first entries of the sorted character inventory.
 * List items call IsSelectItem, AddJoinList and RemoveJoinList to edit that working list, and each
 * click redraws the slots through ResetParty. The first open builds the list and wires the
 * buttons, and later opens reuse the list items.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Utils;
using Table;
using TBL.Data;
using UnityEngine;

public class PartyListPanel : TSBasePanel
{
	private UILabel tipLabel = null;
	private UILabel partyCountLabel = null;
	private UIGrid partyGrid = null;
	private UIGrid charListGrid = null;
	private GameObject PenguinSlot = null;
	
	public List<DgPartyItem> partyCharObjList = null;
	public List<DgPartyListItem> invenCharObjList = null;
	public DgPartyItem penguinPartyItem = null;
	/// <summary>
	/// Slot root objects created by this panel, kept so that SetPartyList can destroy them when the
	/// slot layout changes.
	/// </summary>
	private List<Transform> partySlotTransList = new List<Transform>();
	private Transform penguinSlotTrans = null;
	/// <summary>
	/// Null until the first Init, so it also marks whether the list has been built and the buttons
	/// wired.
	/// </summary>
	private Dictionary<string, App.UI.UnityNode> nodesGrp = null;
	/// <summary>
	/// Options passed by the opener as data[0].
	/// </summary>
	public class UIData
	{
		public int partySlotCount;
		public string tipMessage;
		public bool showHelper;
		/// <summary>
		/// Receives the chosen IDs on confirm. OnClickConfirmBtn invokes it directly, so openers
		/// must set it.
		/// </summary>
		public System.Action<List<int>> onConfirm;
		public List<int> joinDealerIDs = new List<int>();
		public List<int> banDealerIDs = new List<int>();
	}

	UIData uiData;
	private List<int> currentJoinDealerIDs; 

	public override void Init(App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		uiData = (UIData)data[0];
		// A copy, so toggling members does not change the caller's list before confirm.
		currentJoinDealerIDs = Enumerable.ToList(uiData.joinDealerIDs);
		// Example: with 3 slots, sorted inventory [5, 8, 2, 9] and ban list [8], the default is
		// [5, 2, 9]. With 2 slots it is [5, 2].
		if (currentJoinDealerIDs.Count == 0)
		{
			currentJoinDealerIDs.AddRange(Global.Manager.UI.Data.SortedCharInven);
			
			uiData.banDealerIDs.ForEach(banDealerID => currentJoinDealerIDs.Remove(banDealerID));
			
			currentJoinDealerIDs = currentJoinDealerIDs.Take(uiData.partySlotCount).ToList();
		}
		// The buttons are wired only on this first pass, so EventDelegate.Add does not stack a
		// second confirm handler when the panel reopens.
		if (null == nodesGrp)
		{
			partyCharObjList = new List<DgPartyItem>();
			invenCharObjList = new List<DgPartyListItem>();	
			SetObject();
			SetCharList();
		}
		else
		{
			ResetCharList();
		}
		SetPartyCount();
		SetTipText();
		SetPartyList();
	}
	private void SetObject()
	{
		nodesGrp = Global.Manager.UI.Util.GetAllChild(transform);
		tipLabel = nodesGrp["LBTipText"].Label;
		partyCountLabel = nodesGrp["LBPartyCapacity"].Label;
		partyGrid = nodesGrp["GOPartyItemGrid"].GameObject.GetComponent<UIGrid>();
		charListGrid = nodesGrp["GOCharGrid"].GameObject.GetComponent<UIGrid>();
		PenguinSlot = nodesGrp["GOPenguinSlot"].GameObject;

		var confirmBtnUI = nodesGrp["GOBtnConfirm"].GameObject.GetComponent<UIButton>();
		EventDelegate.Add(confirmBtnUI.onClick, OnClickConfirmBtn);
		UIEventListener.Get(nodesGrp["GOCloseBtn"].GameObject).onClick = this.ClickCloseBtn;
	}
	
	private void SetTipText()
	{
		if (tipLabel)
			tipLabel.text = Global.Manager.UI.Util.UIText(uiData.tipMessage);
	}

	
	/// <summary>
	/// Clears every slot, then walks the sorted inventory and fills a slot for each ID in the
	/// working list, so slot order follows inventory order and not the order in which members were
	/// picked.
	/// </summary>
	public void ResetParty()
	{
		SetPartyCount();
		
		for (int i = 0; i < partyCharObjList.Count; i++)
		{
			DgPartyItem party = partyCharObjList[i];
			party.Init(0 , null);
		}
		int inven_index = 0;
		int party_index = currentJoinDealerIDs.Count - 1;
		foreach (var idx in Global.Manager.UI.Data.SortedCharInven )
		{
			if (inven_index >= currentJoinDealerIDs.Count)
				break;
			if (!currentJoinDealerIDs.Contains(idx))
				continue;
			// Slots fill from the highest member index downwards. Example: 2 members with 3 slots
			// fill slots 1 and then 0, and slot 2 stays empty.
			var partyItem = partyCharObjList[party_index - inven_index];
			partyItem.Init(idx, null);
			++inven_index;
		}
		
		partyGrid.Reposition();
	}
	
	/// <summary>
	/// Reuses the existing list items in table order and creates new ones only when the pool runs
	/// short. Items left over after bans shrink the list stay hidden. The helper, when shown, takes
	/// the next position after the characters.
	/// </summary>
	private void ResetCharList()
	{
		foreach (var partyItem in invenCharObjList)
		{
			partyItem.gameObject.SetActive(false);
		}
		int count = 0;
		foreach (var characterEntry in Singleton<Manager>.Inst.Reader.Character)
		{
			// Banned IDs get no list item, so they can never be added to the party.
			bool isBannedDealer = false;
			for (int i = 0; i < uiData.banDealerIDs.Count; i++)
			{
				if (uiData.banDealerIDs[i] == characterEntry.Value.ID)
				{
					isBannedDealer = true;
					break;
				}
			}
			if (isBannedDealer)
			{
				continue;
			}
			
			CCharacter chInfo = characterEntry.Value;
			if (count >= invenCharObjList.Count)
			{
				var partyItem = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGPartyListItem");
				charListGrid.AddChild(partyItem.transform);
				partyItem.transform.localPosition = Vector3.zero;
				partyItem.transform.localRotation = Quaternion.identity;
				partyItem.transform.localScale = Vector3.one;
				DgPartyListItem partyListItem = partyItem.GetComponent<DgPartyListItem>();
				
				CCharacter ch = characterEntry.Value;
				partyListItem.isSelectItem = IsSelectItem;
				partyListItem.AddPartyList = AddJoinList;
				partyListItem.RemovePartyList = RemoveJoinList;
				partyListItem.OnClickPartyItem = ClickPartyItem;
				partyListItem.Init(ch.ID, false);
				invenCharObjList.Add(partyListItem);
			}
			else
			{
				var ch = characterEntry.Value;
				invenCharObjList[count].gameObject.SetActive(true);
				invenCharObjList[count].Init(ch.ID, false);
			}
			++count;
		}
		if (uiData.showHelper)
		{
			if (count >= invenCharObjList.Count)
			{
				var partyItem = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGPartyListItem");
				Global.Manager.UI.Util.SetChild(charListGrid.gameObject, partyItem, -1);
				var partyListItem = partyItem.GetComponent<DgPartyListItem>();
				
				partyListItem.isSelectItem = IsSelectItem;
				partyListItem.AddPartyList = AddJoinList;
				partyListItem.RemovePartyList = RemoveJoinList;
				partyListItem.OnClickPartyItem = ClickPartyItem;
				partyListItem.Init(Global.Data.User.Helper.Idx, false);
				invenCharObjList.Add(partyListItem);
			}
			else
			{
				invenCharObjList[count].gameObject.SetActive(true);
				invenCharObjList[count].Init(Global.Data.User.Helper.Idx, false);
			}
			++count;
		}
		charListGrid.Reposition();
	}
	
	/// <summary>
	/// First-time build: one list item per table character that is not banned, plus an optional
	/// helper item at the end. Each item is wired to this panel's selection callbacks.
	/// </summary>
	private void SetCharList()
	{
		invenCharObjList.Clear();
		foreach (var characterEntry in Singleton<Manager>.Inst.Reader.Character)
		{
			bool isBannedDealer = false;
			for (int i = 0; i < uiData.banDealerIDs.Count; i++)
			{
				if (uiData.banDealerIDs[i] == characterEntry.Value.ID)
				{
					isBannedDealer = true;
					break;
				}
			}
			if (isBannedDealer)
			{
				continue;
			}
		
			var partyItem = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGPartyListItem");
			
			charListGrid.AddChild(partyItem.transform);
			partyItem.transform.localPosition = Vector3.zero;
			partyItem.transform.localRotation = Quaternion.identity;
			partyItem.transform.localScale = Vector3.one;
			
			var partyListItem = partyItem.GetComponent<DgPartyListItem>();
			
			CCharacter ch = characterEntry.Value;
			partyListItem.isSelectItem = IsSelectItem;
			partyListItem.AddPartyList = AddJoinList;
			partyListItem.RemovePartyList = RemoveJoinList;
			partyListItem.OnClickPartyItem = ClickPartyItem;
			partyListItem.Init(ch.ID, false);
			invenCharObjList.Add(partyListItem);
		}
		if (uiData.showHelper)
		{
			var partyItem = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGPartyListItem");
			
			Global.Manager.UI.Util.SetChild(charListGrid.gameObject, partyItem, -1);

			var partyListItem = partyItem.GetComponent<DgPartyListItem>();
			
			partyListItem.isSelectItem = IsSelectItem;
			partyListItem.AddPartyList = AddJoinList;
			partyListItem.RemovePartyList = RemoveJoinList;
			partyListItem.OnClickPartyItem = ClickPartyItem;
			partyListItem.Init(Global.Data.User.Helper.Idx, false);
			invenCharObjList.Add(partyListItem);
		}
		charListGrid.Reposition();
	}
	
	private void SetPartyList()
	{				
		// Slots from an earlier open that still match the slot count and helper flag are only refilled.
		if (0 < partyCharObjList.Count && partyCharObjList.Count == uiData.partySlotCount && uiData.showHelper == (null != penguinPartyItem))
		{
			ResetParty();
			return;
		}
		// Otherwise every old slot and the helper slot are rebuilt. SetParent(null) detaches each
		// slot first so the grid stops counting it at once, because Destroy only takes effect at
		// the end of the frame.
		foreach (var slotTrans in partySlotTransList)
		{
			slotTrans.SetParent(null);
			Destroy(slotTrans.gameObject);
		}
		partySlotTransList.Clear();
		partyCharObjList.Clear();
		if (null != penguinSlotTrans)
			Destroy(penguinSlotTrans.gameObject);
		penguinSlotTrans = null;
		penguinPartyItem = null;
		
		for (int i = 0; i < uiData.partySlotCount; i++)
		{
			var partyItem = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgPartyItem");
			
			partyGrid.AddChild(partyItem.transform);
			partyItem.transform.localPosition = Vector3.zero;
			partyItem.transform.localRotation = Quaternion.identity;
			partyItem.transform.localScale = Vector3.one;
			
			// DgPartyItem is created with new and bound to the spawned transform through Init, not
			// fetched as a component.
			DgPartyItem dgParty = new DgPartyItem();
			dgParty.Init(0, partyItem.transform);
			partyCharObjList.Add(dgParty);
			partySlotTransList.Add(partyItem.transform);
		}		
		int inven_index = 0;
		
		int party_index = currentJoinDealerIDs.Count - 1;
		foreach (var idx in Global.Manager.UI.Data.SortedCharInven )
		{
			if (inven_index>= currentJoinDealerIDs.Count)
				break;
			if (!currentJoinDealerIDs.Contains(idx))
				continue;
			
			var partyItem = partyCharObjList[party_index-inven_index];
			partyItem.Init(idx, null);
			++inven_index;
		}
		partyGrid.Reposition();
		
		// The helper goes into its own PenguinSlot object, outside the grid, and it does not count
		// toward the slot count.
		if (uiData.showHelper)
		{
			var partyItem = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgPartyItem");

			Global.Manager.UI.Util.SetChild(PenguinSlot, partyItem, -1);

			penguinPartyItem = new DgPartyItem();
			penguinPartyItem.Init(Global.Data.User.Helper.Idx, partyItem.transform);
			penguinSlotTrans = partyItem.transform;
		}
	}
	
	private void SetPartyCount()
	{
		int currentJoinDealerCount = currentJoinDealerIDs.Count;
		
		// Example: 2 members with 3 slots shows "2 / 3" after the localized caption.
		var partyCount = currentJoinDealerCount.ToString() + " / " + uiData.partySlotCount.ToString();
		var partyText = Global.Manager.UI.Util.UIText("UI_ETC_146") + " : " + partyCount;

		if (partyCountLabel)
			partyCountLabel.text = partyText;
	}
	
	public override void ClickCloseBtn(GameObject go)
	{
		EndPanel();
	}

	public void OnClickConfirmBtn()
	{
		uiData.onConfirm(currentJoinDealerIDs);
		
		EndPanel();
	}

	#region Party Select
	//파티 체크
	private bool IsSelectItem(int idx)
	{
		// Find returns 0 when nothing matches, so an ID of 0 is always reported as not selected.
		var tmp = currentJoinDealerIDs.Find( x => x == idx);
		return tmp != 0;
	}
	
	private void AddJoinList(int idx)
	{
		// Once the party is full, further additions are ignored without notice.
		if (currentJoinDealerIDs.Count >= uiData.partySlotCount)
			return;
		currentJoinDealerIDs.Add(idx);
	}
	
	private void RemoveJoinList(int idx)
	{
		// The last remaining member cannot be removed, so the party never becomes empty from list
		// clicks.
		if (1 == currentJoinDealerIDs.Count)
			return;
		currentJoinDealerIDs.Remove(idx);
	}
	#endregion
	/// <summary>
	/// The flag is ignored. Any list click just redraws the slots from the working list.
	/// </summary>
	private void ClickPartyItem(bool isParty)
	{
		ResetParty();
	}
}
