/*
 * Renders one character cell of the kingdom party list and turns clicks on it into party edits or
 * recovery requests. The owning panel assigns the delegates and then calls Init. Init registers
 * the button handler and calls ResetListItem, which recomputes ownership, ban and death from the
 * unit data and the user's kingdom characters. ResetListItem then pushes that state into the
 * nested FaceIcon, DisabledStateGroup and HPGroup helpers. Selection markers come from the
 * isSelectItem delegate, so it must be set before Init whenever the cell is drawn in party-edit
 * mode; a click either adds or removes the unit through the panel's delegates and redraws, or asks
 * the panel to open recovery.
 */
using System.Collections.Generic;
using static App.Net.Kingdom;
using Core.Utils;

public class CKPartyListItem : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField] private CKPartyListItem.FaceIcon faceIcon;
	[UnityEngine.SerializeField] private CKPartyListItem.DisabledStateGroup disabledStateGroup;
	[UnityEngine.SerializeField] private UnityEngine.GameObject selectedOnGroup;
	[UnityEngine.SerializeField] private UnityEngine.GameObject selectedOffGroup;
	[UnityEngine.SerializeField] private UnityEngine.GameObject deadGroup;
	[UnityEngine.SerializeField] private CKPartyListItem.HPGroup hpGroup;
	/// <summary>
	/// Unit record fetched by index in Init; ownership, helper status, grade and the Base.Idx
	/// passed to every delegate all come from it.
	/// </summary>
	private App.UI.Unit unit;
	public delegate bool IsSelectItem(int idx);
	/// <summary>
	/// Asked with the unit's Base.Idx whether it is in the panel's pending party; called without a
	/// null check whenever a normal, living unit is drawn in party-edit mode.
	/// </summary>
	public CKPartyListItem.IsSelectItem isSelectItem;
	public delegate void EditPartyList(int idx);
	public CKPartyListItem.EditPartyList AddPartyList;
	public CKPartyListItem.EditPartyList RemovePartyList;
	/// <summary>
	/// Invoked only in Recover mode, and only if the unit appears in the user's kingdom characters.
	/// </summary>
	public CKPartyListItem.EditPartyList RecoverCharacter;
	public delegate void ClickItem(bool isSelect);
	public CKPartyListItem.ClickItem OnClickPartyItem;
	/// <summary>
	/// Cached result of isSelectItem from the last redraw; the click handler reads it to choose
	/// between adding and removing.
	/// </summary>
	private bool isParty;
	private int nowIdx;
	public int NowIdx {
		get {
			return this.nowIdx;
		}
	}
	private CKPartyListItem.UIType curUIType;
	private CKPartyListItem.CharacterState state;
	private bool isBanned;
	private bool isDead;
	/// <summary>
	/// Item-side mirror of the panel's mode; Init converts the panel's value into this one.
	/// </summary>
	public enum UIType
	{
		PartyEdit,
		Recover
	}
	[global::System.Serializable]
	public class FaceIcon
	{
		[UnityEngine.SerializeField] private UISprite charIcon;
		[UnityEngine.SerializeField] private UnityEngine.GameObject gradeGroup;
		[UnityEngine.SerializeField] private UILabel labelGrade;
		public void SetData(int idx, App.UI.Unit unit, CKPartyListItem.CharacterState state, bool isDead = false)
		{
			// The second argument is true for unowned, banned or dead units, so they get the
			// alternate icon variant.
			this.charIcon.spriteName = Global.Manager.UI.Util.GetCharcterIcon(idx, state != CKPartyListItem.CharacterState.Normal || isDead);
			// The grade is shown for every owned unit, whether or not it is banned.
			this.gradeGroup.SetActive(state != CKPartyListItem.CharacterState.UnOwned);
			if (this.gradeGroup.activeSelf)
			{
				this.labelGrade.text = unit.Base.Grade.ToString();
			}
		}
	}
	public void Init(int charIdx, CKPartyListPanel.UIType parentType, bool isBanned = false)
	{
		// Any panel type other than PartyEdit maps to Recover.
		this.curUIType = ((parentType != CKPartyListPanel.UIType.PartyEdit) ? CKPartyListItem.UIType.Recover : CKPartyListItem.UIType.PartyEdit);
		this.nowIdx = charIdx;
		this.unit = Global.Manager.UI.Data.Unit[charIdx];
		this.isBanned = isBanned;
		this.SetData();
	}
	private void SetState()
	{
		// Unowned wins over banned, so an unowned banned unit is reported as UnOwned. Death is
		// tracked separately in isDead, so a unit can be both Banned and dead.
		this.state = CKPartyListItem.CharacterState.Normal;
		if (!this.unit.isHave)
		{
			this.state = CKPartyListItem.CharacterState.UnOwned;
		}
		else if (this.isBanned)
		{
			this.state = CKPartyListItem.CharacterState.Banned;
		}
		this.isDead = false;
		List<Character> kingdomCharacters = Global.Data.User.KingdomCharacters;
		if (kingdomCharacters != null)
		{
			for (int i = 0; i < kingdomCharacters.Count; i++)
			{
				// A unit is dead when its kingdom entry has hpRatio at or below zero; a unit with
				// no entry counts as alive.
				if (kingdomCharacters[i].idx == this.nowIdx && kingdomCharacters[i].hpRatio <= 0f)
				{
					this.isDead = true;
					break;
				}
			}
		}
	}
	private void SetData()
	{
		// Clearing first keeps repeated Init calls on a pooled item from stacking duplicate click
		// handlers.
		base.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(base.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.ClickInPartyBtn));
		this.ResetListItem(this.curUIType);
	}
	public void ResetListItem(CKPartyListItem.UIType parentType)
	{
		this.curUIType = parentType;
		// State must be recomputed before any helper is drawn, since all of them read state and
		// isDead.
		this.SetState();
		this.faceIcon.SetData(this.nowIdx, this.unit, this.state, this.isDead);
		this.disabledStateGroup.SetData(this.state, this.isDead, this.curUIType);
		// The HP bar appears only in Recover mode, and only for owned units.
		this.hpGroup.SetActive(this.curUIType == CKPartyListItem.UIType.Recover && this.state != CKPartyListItem.CharacterState.UnOwned);
		if (this.hpGroup.IsActive())
		{
			// Defaults to full when the unit has no kingdom entry, which draws the full bar.
			float hpRatio = 1f;
			List<Character> kingdomCharacters = Global.Data.User.KingdomCharacters;
			if (kingdomCharacters != null)
			{
				for (int i = 0; i < kingdomCharacters.Count; i++)
				{
					if (kingdomCharacters[i].idx == this.nowIdx)
					{
						hpRatio = kingdomCharacters[i].hpRatio;
						break;
					}
				}
			}
			this.hpGroup.SetData(hpRatio);
		}
		this.deadGroup.SetActive(this.isDead);
		// Recover mode and any unit that cannot be selected hide both selection markers and skip
		// isSelectItem, leaving isParty at its previous value.
		if (this.curUIType == CKPartyListItem.UIType.Recover || this.state != CKPartyListItem.CharacterState.Normal || this.isDead)
		{
			this.selectedOnGroup.SetActive(false);
			this.selectedOffGroup.SetActive(false);
			return;
		}
		this.isParty = this.isSelectItem(this.unit.Base.Idx);
		this.selectedOnGroup.SetActive(this.isParty);
		this.selectedOffGroup.SetActive(!this.isParty);
	}
	public void ClickInPartyBtn()
	{
		// Unowned and helper units never react. Banned or dead units are blocked only in
		// party-edit mode, so they can still be clicked in Recover mode.
		if (!this.unit.isHave)
		{
			return;
		}
		if (this.isBanned && this.curUIType == CKPartyListItem.UIType.PartyEdit)
		{
			return;
		}
		if (this.isDead && this.curUIType == CKPartyListItem.UIType.PartyEdit)
		{
			return;
		}
		if (this.unit.isHelper)
		{
			return;
		}
		switch (this.curUIType)
		{
		case CKPartyListItem.UIType.PartyEdit:
			// The panel may refuse the change when the party is full or only one member is left.
			// The redraw below therefore re-reads membership instead of flipping isParty, and
			// OnClickPartyItem receives that re-read value.
			if (this.isParty)
			{
				this.RemovePartyList(this.unit.Base.Idx);
			}
			else
			{
				this.AddPartyList(this.unit.Base.Idx);
			}
			this.ResetListItem(this.curUIType);
			if (this.OnClickPartyItem != null)
			{
				this.OnClickPartyItem(this.isParty);
			}
			break;
		case CKPartyListItem.UIType.Recover:
			List<Character> kingdomCharacters = Global.Data.User.KingdomCharacters;
			if (kingdomCharacters != null)
			{
				for (int i = 0; i < kingdomCharacters.Count; i++)
				{
					// Recovery is requested only for units that have a kingdom entry.
					if (kingdomCharacters[i].idx == this.unit.Base.Idx)
					{
						if (this.RecoverCharacter != null)
						{
							this.RecoverCharacter(this.unit.Base.Idx);
						}
						break;
					}
				}
			}
			break;
		}
	}
	/// <summary>
	/// Possible results of SetState; death is not one of these values but the separate isDead flag.
	/// </summary>
	public enum CharacterState
	{
		Normal,
		UnOwned,
		Banned
	}
	[global::System.Serializable]
	public class DisabledStateGroup
	{
		[UnityEngine.SerializeField] private UnityEngine.GameObject go;
		[UnityEngine.SerializeField] private UnityEngine.GameObject deadStateObj;
		[UnityEngine.SerializeField] private UILabel label;
		/// <summary>
		/// In party edit the cover shows for any non-normal or dead unit; in Recover only unowned
		/// units are covered. The label follows the priority UnOwned, then dead, then Banned; for
		/// example, an owned, banned, dead unit in party edit shows the dead text.
		/// </summary>
		public void SetData(CKPartyListItem.CharacterState state, bool isDead, CKPartyListItem.UIType uiType)
		{
			// The dead marker is only used in party edit.
			this.deadStateObj.SetActive(isDead && uiType == CKPartyListItem.UIType.PartyEdit);
			if (uiType == CKPartyListItem.UIType.PartyEdit)
			{
				this.go.SetActive(state != CKPartyListItem.CharacterState.Normal || isDead);
			}
			else
			{
				this.go.SetActive(state == CKPartyListItem.CharacterState.UnOwned);
			}
			if (!this.go.activeSelf)
			{
				return;
			}
			if (state == CKPartyListItem.CharacterState.UnOwned)
			{
				this.label.text = Global.Manager.UI.Util.UIText("UI_Arm_07");
				return;
			}
			if (isDead)
			{
				this.label.text = Global.Manager.UI.Util.UIText("UI_KINGDOM_019");
				return;
			}
			if (state == CKPartyListItem.CharacterState.Banned)
			{
				this.label.text = Global.Manager.UI.Util.UIText("UI_Kindom_7");
				return;
			}
		}
	}
	[global::System.Serializable]
	public class HPGroup
	{
		[UnityEngine.SerializeField] private UnityEngine.GameObject go;
		[UnityEngine.SerializeField] private UnityEngine.GameObject fullBarObj;
		[UnityEngine.SerializeField] private UIProgressBar barYellow;
		[UnityEngine.SerializeField] private UIProgressBar barRed;
		public void SetActive(bool b)
		{
			this.go.SetActive(b);
		}
		public bool IsActive()
		{
			return this.go.activeSelf;
		}
		/// <summary>
		/// Does nothing while the group is hidden. A value of 1 or more shows only the full bar;
		/// otherwise exactly one of yellow (0.3 and above) or red is shown, and both get the value.
		/// For example, 0.25 hides the full and yellow bars and shows red at 0.25, while 0.3 shows
		/// yellow.
		/// </summary>
		public void SetData(float value)
		{
			if (this.go.activeSelf)
			{
				this.fullBarObj.SetActive(value >= 1f);
				if (this.fullBarObj.activeSelf)
				{
					this.barYellow.gameObject.SetActive(false);
					this.barRed.gameObject.SetActive(false);
					return;
				}
				this.barYellow.gameObject.SetActive(value >= 0.3f);
				this.barRed.gameObject.SetActive(!this.barYellow.gameObject.activeSelf);
				this.barYellow.value = value;
				this.barRed.value = value;
			}
		}
	}
}
