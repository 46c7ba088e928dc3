/*
 * Runs the kingdom party screen, which has a grid of every table character as CKPartyListItem
 * cells, a row of party slots, and a toggle between party editing and recovery mode. Init copies
 * the saved party into joinTemp and builds nodes, lists and button wiring on first use only. It
 * then draws the mode, the character list, the count and the slots, in that order. Cells edit
 * joinTemp through delegates wired in SetCharList, and the saved KingdomInfo.joins changes only on
 * confirm, so closing without confirming drops the edit because the next Init copies joins again.
 * Switching mode goes through SetUIType and DisplayUIType, which redraws every cell.
 */
using System.Collections.Generic;
using System.Linq;
using App.Enum;
using Core.Utils;
using DG.Tweening;
using Table;
using TBL.Data;
using UnityEngine;
using static App.Net.Kingdom;

public class CKPartyListPanel : TSBasePanel
{
	[SerializeField] private UILabel labelTitle;
	[SerializeField] private UIButton buttonRecoverMode;
	[SerializeField] private UIButton buttonEditMode;
	[SerializeField] private GameObject[] uiSetUITypeObjs;
	[SerializeField] private UISprite iconButtonRecoverMode;
	private UIGrid partyGrid;
	private UIGrid charListGrid;
	public List<DgPartyItem> partyCharObjList;
	public List<CKPartyListItem> invenCharObjList;
	/// <summary>
	/// Child lookup by name, filled on the first Init; a null value here marks the panel as not yet
	/// built.
	/// </summary>
	private Dictionary<string, App.UI.UnityNode> nodes;
	/// <summary>
	/// Pending party as character indexes; adding is capped by the Char_Slot_Kingdom constant, and
	/// removal never drops the last member.
	/// </summary>
	private List<int> joinTemp;
	/// <summary>
	/// Tint for the recover button icon while any kingdom character is down.
	/// </summary>
	private readonly Color iconButtonRecoverModeActiveColor = new Color(0f, 1f, 0.047058824f, 1f);
	private TBL.Data.CCapsuleKingdom ckTableInfo;
	public enum UIType
	{
		PartyEdit,
		Recover
	}
	private CKPartyListPanel.UIType curUIType;
	private App.Enum.CapsuleKingdomDifficulty curDifficulty;
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		// Table row for the user's current kingdom, read here so SetCharList can check its ban
		// list.
		ckTableInfo = Singleton<Table.Manager>.Inst.Reader.CapsuleKingdom[Global.Data.User.KingdomInfo.idx];
		this.CreateJoinTemp();
		// Lists and handlers are built once; later Init calls reuse the pooled cells and only
		// redraw them.
		if (this.nodes == null)
		{
			this.partyCharObjList = new List<DgPartyItem>();
			this.invenCharObjList = new List<CKPartyListItem>();
			this.nodes = Global.Manager.UI.Util.GetAllChild(base.transform);
			this.partyGrid = this.nodes["GOPartyItemGrid"].GameObject.GetComponent<UIGrid>();
			this.charListGrid = this.nodes["GOCharGrid"].GameObject.GetComponent<UIGrid>();
			this.SetClickEvent();
		}
		else
		{
			this.ResetCharList();
		}
		// nodes must already be filled here, because SetPartyCount and SetPartyList read from it.
		this.DisplayUIType();
		this.SetCharList();
		this.SetPartyCount();
		this.SetPartyList();
	}
	private void SetUIType(CKPartyListPanel.UIType type)
	{
		if (this.curUIType == type)
		{
			return;
		}
		this.curUIType = type;
	}
	private void DisplayUIType()
	{
		// Difficulty is set to Normal only once the kingdom index reaches the
		// Kingdom_Difficulty_Change_Stage constant. Below that, curDifficulty keeps its earlier
		// value, and both mode buttons stay hidden unless it is Normal.
		if (Global.Data.User.KingdomInfo != null && Global.Data.User.KingdomInfo.idx >= (int)Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value)
		{
			this.curDifficulty = App.Enum.CapsuleKingdomDifficulty.Normal;
		}
		// Only the button leading to the other mode is shown: the edit button in Recover, the
		// recover button in PartyEdit.
		this.buttonEditMode.gameObject.SetActive(this.curUIType == CKPartyListPanel.UIType.Recover && this.curDifficulty == App.Enum.CapsuleKingdomDifficulty.Normal);
		this.buttonRecoverMode.gameObject.SetActive(this.curUIType == CKPartyListPanel.UIType.PartyEdit && this.curDifficulty == App.Enum.CapsuleKingdomDifficulty.Normal);
		if (this.buttonRecoverMode.gameObject.activeSelf)
		{
			bool hasDownedCharacter = false;
			List<App.Net.Kingdom.Character> kingdomCharacters = Global.Data.User.KingdomCharacters;
			if (kingdomCharacters != null)
			{
				for (int i = 0; i < kingdomCharacters.Count; i++)
				{
					if (kingdomCharacters[i].hpRatio <= 0f)
					{
						hasDownedCharacter = true;
						break;
					}
				}
			}
			// When any kingdom character has hpRatio at or below zero, the icon is tinted and its
			// tweener restarts from the beginning; otherwise the icon is white and the tweener is
			// disabled.
			this.iconButtonRecoverMode.color = ((!hasDownedCharacter) ? UnityEngine.Color.white : this.iconButtonRecoverModeActiveColor);
			UITweener recoverModeTween = this.iconButtonRecoverMode.GetComponent<UITweener>();
			if (null != recoverModeTween)
			{
				if (hasDownedCharacter)
				{
					recoverModeTween.enabled = true;
					recoverModeTween.ResetToBeginning();
					recoverModeTween.PlayForward();
				}
				else
				{
					recoverModeTween.enabled = false;
				}
			}
		}
		// uiSetUITypeObjs is indexed by the UIType value, so element 0 belongs to PartyEdit and
		// element 1 to Recover.
		for (int j = 0; j < this.uiSetUITypeObjs.Length; j++)
		{
			this.uiSetUITypeObjs[j].SetActive(j == (int)this.curUIType);
		}
		// Redraws every existing cell so its cover, HP bar and markers match the new mode.
		this.ResetCharList();
	}
	private void SetClickEvent()
	{
		this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.OnClickCloseBtn));
		this.nodes["GOBtnConfirm"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(this.nodes["GOBtnConfirm"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.OnClickConfirmBtn));
		// SetClickEvent runs only on the first build, so these mode handlers are added once.
		EventDelegate.Add(this.buttonRecoverMode.onClick, new EventDelegate.Callback(this.OnClickButtonGoRight));
		EventDelegate.Add(this.buttonEditMode.onClick, new EventDelegate.Callback(this.OnClickButtonGoLeft));
	}
	/// <summary>
	/// Copies the saved joins into joinTemp one element at a time, so editing joinTemp leaves
	/// KingdomInfo.joins untouched until confirm. With no saved joins, joinTemp stays empty.
	/// </summary>
	private void CreateJoinTemp()
	{
		if (this.joinTemp == null)
		{
			this.joinTemp = new List<int>();
		}
		else
		{
			this.joinTemp.Clear();
		}
		if (Global.Data.User.KingdomInfo.joins == null)
		{
			return;
		}
		for (int i = 0; i < Global.Data.User.KingdomInfo.joins.Count; i++)
		{
			this.joinTemp.Add(Global.Data.User.KingdomInfo.joins[i]);
		}
	}
	/// <summary>
	/// Public so the recovery panel can refresh cells after a cure; maps the panel mode one to one
	/// onto the item mode.
	/// </summary>
	public void ResetCharList()
	{
		int count = this.invenCharObjList.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.curUIType == CKPartyListPanel.UIType.Recover)
			{
				this.invenCharObjList[i].ResetListItem(CKPartyListItem.UIType.Recover);
			}
			else
			{
				this.invenCharObjList[i].ResetListItem(CKPartyListItem.UIType.PartyEdit);
			}
		}
	}
	private void SetPartyCount()
	{
		// With a slot constant of 4 and two pending members, the label reads the UI_ETC_146 text
		// followed by " : 2 / 4".
		int slotCount = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Char_Slot_Kingdom"].Value;
		int count = this.joinTemp.Count;
		string countText = count.ToString() + " / " + slotCount.ToString();
		string capacityText = Global.Manager.UI.Util.UIText("UI_ETC_146") + " : " + countText;
		this.nodes["LBPartyCapacity"].Label.text = capacityText;
	}
	private void SetPartyList()
	{
		// Slots are created once, one per Char_Slot_Kingdom; later calls only refill them through
		// ResetParty.
		if (this.partyCharObjList.Count > 0)
		{
			this.ResetParty();
			return;
		}
		int count = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Char_Slot_Kingdom"].Value;
		for (int i = 0; i < count; i++)
		{
			UnityEngine.GameObject slotObject = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgPartyItem", true);
			this.partyGrid.AddChild(slotObject.transform);
			slotObject.transform.localPosition = UnityEngine.Vector3.zero;
			slotObject.transform.localRotation = UnityEngine.Quaternion.identity;
			slotObject.transform.localScale = UnityEngine.Vector3.one;
			DgPartyItem dgPartyItem = new DgPartyItem();
			// Index 0 marks an empty slot; the fill below overwrites the slots that hold party
			// members.
			dgPartyItem.Init(0, slotObject.transform);
			this.partyCharObjList.Add(dgPartyItem);
		}
		// Members are placed in SortedCharInven order, not joinTemp order, filling slots from the
		// last used one backwards. For example, with three members, the first found lands in slot
		// 2, the next in slot 1 and the last in slot 0, while slots 3 onward stay empty. A member
		// missing from SortedCharInven leaves the lowest slot empty.
		int placedCount = 0;
		int lastSlotIndex = this.joinTemp.Count - 1;
		foreach (int current in Global.Manager.UI.Data.SortedCharInven)
		{
			if (placedCount >= this.joinTemp.Count)
			{
				break;
			}
			if (this.joinTemp.Contains(current))
			{
				DgPartyItem slotItem = this.partyCharObjList[lastSlotIndex - placedCount];
				slotItem.Init(current, null);
				placedCount++;
			}
		}
		this.partyGrid.Reposition();
	}
	/// <summary>
	/// Uses the same placement as SetPartyList, but first empties every slot so removed members
	/// disappear, and it refreshes the count label.
	/// </summary>
	public void ResetParty()
	{
		this.SetPartyCount();
		for (int i = 0; i < this.partyCharObjList.Count; i++)
		{
			DgPartyItem dgPartyItem = this.partyCharObjList[i];
			dgPartyItem.Init(0, null);
		}
		int placedCount = 0;
		int lastSlotIndex = this.joinTemp.Count - 1;
		foreach (int current in Global.Manager.UI.Data.SortedCharInven)
		{
			if (placedCount >= this.joinTemp.Count)
			{
				break;
			}
			if (this.joinTemp.Contains(current))
			{
				DgPartyItem slotItem = this.partyCharObjList[lastSlotIndex - placedCount];
				slotItem.Init(current, null);
				placedCount++;
			}
		}
		this.partyGrid.Reposition();
	}
	/// <summary>
	/// Hides all pooled cells, then walks the Character table and skips rows with ID 0. Cells are
	/// reused by position, and new ones are created only when the pool runs out; surplus cells stay
	/// hidden.
	/// </summary>
	private void SetCharList()
	{
		for (int i = 0; i < this.invenCharObjList.Count; i++)
		{
			this.invenCharObjList[i].gameObject.SetActive(false);
		}
		Dictionary<int, TBL.Data.CCharacter>.Enumerator enumerator = Singleton<Table.Manager>.Inst.Reader.Character.GetEnumerator();
		int rowIndex = 0;
		while (enumerator.MoveNext())
		{
			bool isBanned = false;
			// A character is banned when its ID equals any nonzero entry of the kingdom's ban
			// list; zero entries are skipped.
			for (int j = 0; j < this.ckTableInfo.BanCharLength; j++)
			{
				if (this.ckTableInfo.BanChar(j) != 0L)
				{
					if (this.ckTableInfo.BanChar(j) == (long)enumerator.Current.Value.ID)
					{
						isBanned = true;
						break;
					}
				}
			}
			TBL.Data.CCharacter charRow = enumerator.Current.Value;
			if (charRow.ID != 0)
			{
				if (this.invenCharObjList.Count <= rowIndex)
				{
					UnityEngine.GameObject itemObject = Global.Manager.Resource.LoadUiResource("UI/CapsuleKingdom/NMCKPartyListItem", true);
					this.charListGrid.AddChild(itemObject.transform);
					itemObject.transform.localPosition = UnityEngine.Vector3.zero;
					itemObject.transform.localRotation = UnityEngine.Quaternion.identity;
					itemObject.transform.localScale = UnityEngine.Vector3.one;
					CKPartyListItem listItem = itemObject.GetComponent<CKPartyListItem>();
					// Delegates are assigned before Init because Init draws the cell and may call
					// isSelectItem right away.
					listItem.isSelectItem = new CKPartyListItem.IsSelectItem(this.IsSelectItem);
					listItem.AddPartyList = new CKPartyListItem.EditPartyList(this.AddJoinList);
					listItem.RemovePartyList = new CKPartyListItem.EditPartyList(this.RemoveJoinList);
					listItem.RecoverCharacter = new CKPartyListItem.EditPartyList(this.RecoverCharacter);
					listItem.OnClickPartyItem = new CKPartyListItem.ClickItem(this.ClickPartyItem);
					listItem.Init(charRow.ID, this.curUIType, isBanned);
					this.invenCharObjList.Add(listItem);
				}
				else
				{
					this.invenCharObjList[rowIndex].gameObject.SetActive(true);
					// Reused cells keep the delegates set when they were created.
					this.invenCharObjList[rowIndex].Init(charRow.ID, this.curUIType, isBanned);
				}
				rowIndex++;
			}
		}
		this.charListGrid.Reposition();
	}
	private bool IsSelectItem(int idx)
	{
		// Find returns the default 0 when idx is absent, so membership is read as a nonzero match.
		int foundIdx = this.joinTemp.Find((int x) => x == idx);
		return foundIdx != 0;
	}
	private void AddJoinList(int idx)
	{
		// A full party ignores the add without notice, and the cell's redraw then shows it
		// unselected.
		if (this.joinTemp.Count >= Singleton<Table.Manager>.Inst.Reader.CONST["Char_Slot_Kingdom"].Value)
		{
			return;
		}
		this.joinTemp.Add(idx);
	}
	private void RemoveJoinList(int idx)
	{
		// The last remaining member cannot be removed, so a non-empty pending party never becomes
		// empty.
		if (this.joinTemp.Count == 1)
		{
			return;
		}
		this.joinTemp.Remove(idx);
	}
	private void RecoverCharacter(int idx)
	{
		// Opens the recovery panel with the character index as its only argument, and only in
		// Recover mode.
		if (this.curUIType == CKPartyListPanel.UIType.Recover)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CK_RECOVER_CHARACTER_PANEL, new object[]
			{
				idx
			});
		}
	}
	private void ClickPartyItem(bool isParty)
	{
		// Refreshes the slot row after a cell click in party edit.
		if (this.curUIType == CKPartyListPanel.UIType.PartyEdit)
		{
			this.ResetParty();
		}
	}
	private void OnClickCloseBtn()
	{
		base.EndPanel();
	}
	public void OnClickConfirmBtn()
	{
		// KingdomInfo.joins is created if missing, then cleared and refilled; only here does the
		// edited party replace the saved one.
		if (Global.Data.User.KingdomInfo.joins == null)
		{
			Global.Data.User.KingdomInfo.joins = new List<int>();
		}
		Global.Data.User.KingdomInfo.joins.Clear();
		for (int i = 0; i < this.joinTemp.Count; i++)
		{
			Global.Data.User.KingdomInfo.joins.Add(this.joinTemp[i]);
		}
		// Tells the kingdom panel, if it loads, to refresh its start button for the new party.
		UnityEngine.GameObject ckPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.CK_PANEL);
		if (ckPanelObject)
		{
			ckPanelObject.GetComponent<CKPanel>().SetStartBtn();
		}
		base.EndPanel();
	}
	private void OnClickButtonGoRight()
	{
		// GoRight switches to Recover and GoLeft back to PartyEdit; clicks in the current mode are
		// ignored.
		if (this.curUIType == CKPartyListPanel.UIType.Recover)
		{
			return;
		}
		this.SetUIType(CKPartyListPanel.UIType.Recover);
		this.DisplayUIType();
	}
	private void OnClickButtonGoLeft()
	{
		if (this.curUIType == CKPartyListPanel.UIType.PartyEdit)
		{
			return;
		}
		this.SetUIType(CKPartyListPanel.UIType.PartyEdit);
		this.DisplayUIType();
	}
}
