/*
 * Builds and drives a recycled scroll list of character select icons under the "GOItemGrid" node.
 * Building reads the tables into a list of units (a shop box, helpers and characters) and, on the
 * first build only, creates ten pooled icons. The wrap component then calls OnInitializeItem to
 * rebind those same objects as the list scrolls. Each pooled GameObject's name is its lookup key:
 * "0" for an empty slot, "999" for the box, otherwise the character or helper ID. RefrashIcon,
 * SelectIcon and SetInParty find icons by matching that name.
 */
using App.Enum;
using App.UI;
using Core.Utils;
using System;
using System.Collections.Generic;
using TBL;
using TBL.Data;
using UnityEngine;

public class CharIcon
{
	private Dictionary<string, UnityNode> nodes;
	private GameObject parent;
	/// <summary>
	/// Data behind the scroll list, read at the absolute wrap index; SetList refills it on every
	/// SetData.
	/// </summary>
	private List<CharIcon.Unit> nowList;
	private int nowIdx;
	private EFUIWrapContent wrap;
	/// <summary>
	/// Icon objects the wrap recycles; filled only while empty, so later SetData calls reuse them.
	/// </summary>
	private List<GameObject> prefabPools;
	/// <summary>
	/// Reattached to each icon that OnInitializeItem rebinds; null until SetListItemClickAction
	/// runs.
	/// </summary>
	private Action<int> charAction = null;
	private bool isShopList = false;

	public CharIcon(GameObject parent, bool isShopList = false)
	{
		this.parent = parent;
		this.nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
		this.wrap = this.nodes["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
		this.nowList = new List<CharIcon.Unit>();
		this.prefabPools = new List<GameObject>();
		this.charAction = null;
		this.isShopList = isShopList;
		this.SetData();
	}

	/// <summary>
	/// Applies the action to the icons already pooled as well as storing it for icons rebound
	/// later.
	/// </summary>
	public void SetListItemClickAction(Action<int> action)
	{
		this.charAction = action;
		if (this.prefabPools != null)
		{
			for (int i = 0; i < this.prefabPools.Count; i++)
			{
				GameObject iconObject = this.prefabPools[i];
				CharSelectIcon selectIcon = iconObject.GetComponent<CharSelectIcon>();
				selectIcon.SetSelectAction(action);
			}
		}
	}

	public void SetData()
	{
		this.SetIcon();
	}

	public void DisActive()
	{
		this.parent.SetActive(false);
	}

	public void OnActive()
	{
		this.parent.SetActive(true);
	}

	/// <summary>
	/// nowList is cleared first, so every call rebuilds the full set from the tables.
	/// </summary>
	private void SetList()
	{
		this.nowList.Clear();
		if (this.isShopList)
		{
			// A shop list begins with one box entry, which has a null tag, and leaves helpers out.
			this.nowList.Add(new CharIcon.Unit(null, false, true));
		}
		else
		{
			Dictionary<int, CHelper>.Enumerator helperEnum = Singleton<Table.Manager>.Inst.Reader.Helper.GetEnumerator();
			while (helperEnum.MoveNext())
			{
				KeyValuePair<int, CHelper> helperEntry = helperEnum.Current;
				CHelper helper = helperEntry.Value;
				this.nowList.Add(new CharIcon.Unit(helper, true, false));
			}
		}
		Dictionary<int, CCharacter>.Enumerator characterEnum = Singleton<Table.Manager>.Inst.Reader.Character.GetEnumerator();
		while (characterEnum.MoveNext())
		{
			KeyValuePair<int, CCharacter> characterEntry = characterEnum.Current;
			CCharacter character = characterEntry.Value;
			this.nowList.Add(new CharIcon.Unit(character, false, false));
		}
	}

	private void SetIcon()
	{
		this.SetList();
		// Icons are created only on the first call, always ten of them: with a four-row character
		// table a shop list gives one box, four character icons and five empty icons named "0".
		if (this.prefabPools.Count < 1)
		{
			for (int i = 0; i < 10; i++)
			{
				if (this.nowList.Count <= i)
				{
					this.AllcateIcon();
				}
				else if (this.nowList[i].isBox)
				{
					this.AllcateIcon(0);
				}
				else if (!this.nowList[i].isHepler)
				{
					this.AllcateIcon((CCharacter)this.nowList[i].tag);
				}
				else
				{
					this.AllcateIcon((CHelper)this.nowList[i].tag);
				}
			}
		}
		this.wrap.onInitializeItem = new EFUIWrapContent.OnInitializeItem(this.OnInitializeItem);
		this.SortList();
	}

	private void AllcateIcon(int box)
	{
		GameObject iconObject = Global.Manager.Resource.LoadUiResource("UI/Character/CharSelectIcon", true);
		Global.Manager.UI.Util.SetChild(this.nodes["GOItemGrid"].GameObject, iconObject, -1);
		CharSelectIcon selectIcon = iconObject.GetComponent<CharSelectIcon>();
		selectIcon.InitBox();
		iconObject.name = 999.ToString();
		this.prefabPools.Add(iconObject);
	}

	private void AllcateIcon()
	{
		GameObject iconObject = Global.Manager.Resource.LoadUiResource("UI/Character/CharSelectIcon", true);
		Global.Manager.UI.Util.SetChild(this.nodes["GOItemGrid"].GameObject, iconObject, -1);
		CharSelectIcon selectIcon = iconObject.GetComponent<CharSelectIcon>();
		selectIcon.init();
		iconObject.name = 0.ToString();
		this.prefabPools.Add(iconObject);
	}

	private void AllcateIcon(CCharacter item)
	{
		GameObject iconObject = Global.Manager.Resource.LoadUiResource("UI/Character/CharSelectIcon", true);
		Global.Manager.UI.Util.SetChild(this.nodes["GOItemGrid"].GameObject, iconObject, -1);
		CharSelectIcon selectIcon = iconObject.GetComponent<CharSelectIcon>();
		selectIcon.init(item);
		iconObject.name = item.ID.ToString();
		this.prefabPools.Add(iconObject);
	}

	private void AllcateIcon(CHelper item)
	{
		GameObject iconObject = Global.Manager.Resource.LoadUiResource("UI/Character/CharSelectIcon", true);
		Global.Manager.UI.Util.SetChild(this.nodes["GOItemGrid"].GameObject, iconObject, -1);
		CharSelectIcon selectIcon = iconObject.GetComponent<CharSelectIcon>();
		selectIcon.init(item);
		iconObject.name = item.ID.ToString();
		this.prefabPools.Add(iconObject);
	}

	/// <summary>
	/// The absolute value of realIndex picks the unit, so -3 shows nowList[3]. In range, the icon
	/// is rebuilt for that unit, given the stored click action and switched on; past the end it
	/// becomes an empty icon named "0".
	/// </summary>
	private void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (this.nowList.Count > Mathf.Abs(realIndex))
		{
			CharSelectIcon selectIcon = go.GetComponent<CharSelectIcon>();
			CharIcon.Unit unit = this.nowList[Mathf.Abs(realIndex)];
			if (unit.isBox)
			{
				selectIcon.InitBox();
				go.name = 999.ToString();
			}
			else if (!unit.isHepler)
			{
				CCharacter cCharacter = (CCharacter)unit.tag;
				selectIcon.init(cCharacter);
				go.name = cCharacter.ID.ToString();
			}
			else
			{
				CHelper item = (CHelper)unit.tag;
				selectIcon.init(item);
				go.name = item.ID.ToString();
			}
			selectIcon.SetSelectAction(this.charAction);
			go.SetActive(true);
			// Pet and costume marks apply only when the game info panel is registered and showing
			// that tab.
			if (Global.Manager.UI.Panel.Control.ContainsKey(UI_PANEL.GAME_INFO_PANEL))
			{
				GameInfoPanel gameInfoPanel = (GameInfoPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GAME_INFO_PANEL];
				if (gameInfoPanel && gameInfoPanel.curPanelType == CHAR_INFO_PANEL_TYPE.PET)
				{
					selectIcon.SetPetLeader(Global.Data.User.GetLeaderPetPreferredDealer(), true);
				}
			}
			if (Global.Manager.UI.Panel.Control.ContainsKey(UI_PANEL.GAME_INFO_PANEL))
			{
				GameInfoPanel gameInfoPanel2 = (GameInfoPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GAME_INFO_PANEL];
				if (gameInfoPanel2 && gameInfoPanel2.curPanelType == CHAR_INFO_PANEL_TYPE.COSTUME)
				{
					selectIcon.SetCosutmeAlarm(true);
				}
			}
		}
		else if (realIndex <= Mathf.Abs(realIndex))
		{
			CharSelectIcon selectIcon = go.GetComponent<CharSelectIcon>();
			selectIcon.init();
			go.name = 0.ToString();
		}
		else
		{
			go.SetActive(false);
			go.name = 0.ToString();
		}
	}

	/// <summary>
	/// Reinitialises pooled icons from the unit data for the ID in each name, skipping empty icons.
	/// Any other name must be numeric and a key in Global.Manager.UI.Data.Unit, as it is converted
	/// and indexed without checks.
	/// </summary>
	public void RefrashIcon()
	{
		int i = 0;
		int count = this.prefabPools.Count;
		while (i < count)
		{
			string name = this.prefabPools[i].name;
			if (!(name == 0.ToString()))
			{
				if (name == 999.ToString())
				{
					this.prefabPools[i].GetComponent<CharSelectIcon>().InitBox();
				}
				else if (Global.Manager.UI.Data.Unit[Convert.ToInt32(name)].isHelper)
				{
					this.prefabPools[i].GetComponent<CharSelectIcon>().init((CHelper)Global.Manager.UI.Data.Unit[Convert.ToInt32(name)].tag);
				}
				else
				{
					this.prefabPools[i].GetComponent<CharSelectIcon>().init((CCharacter)Global.Manager.UI.Data.Unit[Convert.ToInt32(name)].tag);
				}
			}
			i++;
		}
	}

	public void SortList()
	{
		// SetList must run first so the wrap's range matches the new list length.
		this.wrap.SetMinMaxIndex(this.nowList.Count);
		this.wrap.ResetClipping();
		this.wrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// If nextIdx equals nowIdx the first branch wins and the icon stays selected; going from 1001
	/// to 1002 selects "1002" and deselects "1001".
	/// </summary>
	public void SelectIcon(int nextIdx)
	{
		int i = 0;
		int count = this.prefabPools.Count;
		while (i < count)
		{
			if (this.prefabPools[i].name == nextIdx.ToString())
			{
				this.prefabPools[i].GetComponent<CharSelectIcon>().SelectIcon(true);
			}
			else if (this.prefabPools[i].name == this.nowIdx.ToString())
			{
				this.prefabPools[i].GetComponent<CharSelectIcon>().SelectIcon(false);
			}
			i++;
		}
		this.nowIdx = nextIdx;
	}

	/// <summary>
	/// Changes nothing when no pooled icon currently carries that ID as its name.
	/// </summary>
	public void SetInParty(int idx)
	{
		int i = 0;
		int count = this.prefabPools.Count;
		while (i < count)
		{
			if (this.prefabPools[i].name == idx.ToString())
			{
				this.prefabPools[i].GetComponent<CharSelectIcon>().SetInParty();
			}
			i++;
		}
	}

	public void SetRefreshCostume(bool isVisible = true)
	{
		int i = 0;
		int count = this.prefabPools.Count;
		while (i < count)
		{
			this.prefabPools[i].GetComponent<CharSelectIcon>().SetCosutmeAlarm(isVisible);
			i++;
		}
	}

	public void SetRefreshPetLeader(bool isVisible = true)
	{
		int i = 0;
		int count = this.prefabPools.Count;
		while (i < count)
		{
			int charIdx = 0;
			// When hiding, 0 is passed instead of the preferred dealer's index.
			if (isVisible)
			{
				charIdx = Global.Data.User.GetLeaderPetPreferredDealer();
			}
			this.prefabPools[i].GetComponent<CharSelectIcon>().SetPetLeader(charIdx, isVisible);
			i++;
		}
	}

	/// <summary>
	/// One list entry: tag holds a CHelper or CCharacter row, or null for the box; isBox is tested
	/// before isHepler, which picks the cast.
	/// </summary>
	private class Unit
	{
		public object tag;

		public bool isHepler;

		public bool isBox;

		public Unit(object tag, bool isHepler, bool isBox = false)
		{
			this.tag = tag;
			this.isHepler = isHepler;
			this.isBox = isBox;
		}
	}
}
