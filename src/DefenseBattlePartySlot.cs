/*
 * One line-up spot on the party panel. It shows a character's icon and grade, or hides its content
 * when the index is 0 or below. Tapping an unfocused slot either asks the panel to swap in the
 * selected character or focuses this slot. Tapping a focused slot removes its character through
 * the RemovePartyList callback the panel assigns.
 */
using UnityEngine;
using System;

using TBL;
using TBL.Data;
using App.Enum;

public class DefenseBattlePartySlot : MonoBehaviour {
	/// <summary>
	/// Set in the inspector. ChangePartyList finds the swap target by this number.
	/// </summary>
	[SerializeField] int slotIdx = 0; public int SlotIdx {	get { return slotIdx;	}	}
	[SerializeField] GameObject container = null;
	[SerializeField] GameObject focusedObj = null;
	
	[SerializeField] UIButton button = null;
	[SerializeField] UISprite icon = null;
	[SerializeField] UILabel labelGrade = null;
	
	public delegate void EditPartyList(int idx);
	public EditPartyList RemovePartyList;
	public EditPartyList ChangePartyList;
	
	private int charIdx;	public int CharIdx {	get { return charIdx;	}	}
	
	private int isInit = 0;
	
	public void Init(int char_idx) {
		if(0 == isInit) {
			isInit = 1;
			SetEvents();
		}
		
		focusedObj.SetActive(false);
		
		SetData(char_idx);
	}
	
	public void SetData(int idx) {
		charIdx = idx;
		// Renames the GameObject to the index, "0" when the slot is empty.
		name = charIdx.ToString();
		
		
		if(0 >= charIdx) {
			SetEmpty();
			return;
		}
		
		container.SetActive(true);
		
		icon.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx, false);
		labelGrade.text = Global.Manager.UI.Data.Unit[charIdx].Base.Grade.ToString();
	}
	
	public void SetFocus(int s) {
		// Only a positive matching index lights the slot, so selection 0 never highlights empty
		// slots.
		focusedObj.SetActive((s == charIdx && s > 0));
	}
	
	private void SetEmpty() {
		charIdx = 0;
		container.SetActive(false);
	}
	
	
	

	//----------------------- UI Action ------------------------

	private void SetEvents() {
		EventDelegate.Add(button.onClick, OnClickButton);
	}
	
	/// <summary>
	/// A focused slot with a character removes it. An unfocused slot swaps if the panel has a
	/// selection, otherwise it becomes the selection.
	/// </summary>
	private void OnClickButton() {
		if(focusedObj.activeSelf) {
			if(0 >= charIdx) {
				focusedObj.SetActive(false);
				return;
			}
			
			focusedObj.SetActive(false);
			RemovePartyList(charIdx);
			
		} else {
			int idx = 0;
			GameObject i_slotObj = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.DEFENSE_PARTY_PANEL);
			// Does nothing unless the party panel is open.
			if(null == i_slotObj) { return; }
			DefenseBattlePartyPanel i_p = i_slotObj.GetComponent<DefenseBattlePartyPanel>();
			idx = i_p.SelectedCharIdx;
			
			if(idx > 0) {
				ChangePartyList(slotIdx);
			} else {
				focusedObj.SetActive(true);
				// For an empty slot, charIdx is 0, so the panel's SetFocus turns every highlight
				// off again, this one included.
				i_p.SetFocus(charIdx);
			}
		}
		
	}
}
