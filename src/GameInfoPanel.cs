/*
 * Drives a tabbed character screen with four modes: character stats and skills, weapons, costumes
 * and pets. Each mode has its own sub-views, and they share one selected character (nowIdx),
 * weapon (nowWeaponIdx) and pet (nowPetId). Init builds the sub-views once, then an Init*Info
 * method switches mode: it shows that mode's views, hides the others, and refreshes the tab
 * buttons, asset counter and title. Tab clicks and selection callbacks from the sub-views route
 * back through SelectedCharacter, Refresh and the pet handlers. Pet actions update local data
 * first and send a server request; the reply handlers then write the server's values.
 */
using System;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using App.UI;
using Core.BigInt;
using Core.Utils;
using UnityEngine;

public class GameInfoPanel : TSBasePanel
{
	public GameObject panelSelecterGrp;

	public GameObject charterSelecterGrp;

	public GameObject skillSelecterGrp;

	/// <summary>
	/// Separate from panelSelecterGrp: SetAsset looks for AssetGrp under this object, while
	/// SetTitle and the close button use panelSelecterGrp.
	/// </summary>
	public GameObject panelSeleterGrp;

	public GameObject charInfoGrp;

	public GameObject weaponInfoGrp;

	public GameObject weaponSelecterGrp;

	public GameObject costumSelecterGrp;

	public GameObject petInfoGrp;

	public GameObject petSelecterGrp;

	private string icNameWeapon = "icon_go_weapon01";

	private string icNameSkill = "icon_go_skill01";

	private Vector2 icSizeWeapon = new Vector2(52f, 58f);

	private Vector2 icSizeSkill = new Vector2(52f, 58f);

	private Dictionary<string, UnityNode> nodesTab;

	public GameObject TabGrp;

	/// <summary>
	/// Set only by the Init*Info methods, and read by nearly every method to decide which sub-views
	/// to touch. SHOP is handled only by SetTitle.
	/// </summary>
	public CHAR_INFO_PANEL_TYPE curPanelType;

	/// <summary>
	/// Character key into Global.Manager.UI.Data.Unit and the table readers for the character
	/// currently shown in every mode.
	/// </summary>
	private int nowIdx;

	private int nowWeaponIdx;

	/// <summary>
	/// Pet key into Global.Data.User.PetInven. The pet action handlers all act on this id.
	/// </summary>
	private long nowPetId;

	public int NowIdx
	{
		get
		{
			return nowIdx;
		}
	}

	public CharIcon charIcon;

	public CharInfo charInfo;

	public SkillList skillList;

	private WeaponInfo weaponInfo;

	private WeaponList weaponList;

	private CostumeList costumList;

	[SerializeField]
	private PetInfo petInfo;

	[SerializeField]
	private PetList petList;

	/// <summary>
	/// data[0] must be a boxed CHAR_INFO_PANEL_TYPE. data[1], if present, is a boxed int character
	/// index to select after the mode is built.
	/// </summary>
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		// Both event listeners are removed in the onFinshed delegate below, so each Init adds one
		// pair and each finish removes it.
		Singleton<GameEventManager>.Inst.AddEventListener(CALL_EVENT_TYPE.PET_ALLRELEASE_SUC, OnPetAllReleaseReflash);
		Singleton<GameEventManager>.Inst.AddEventListener(CALL_EVENT_TYPE.PET_LOCK_SCROLL_REFLASH, PetLockReflash);
		onFinshed.Add(new EventDelegate(delegate
		{
			Singleton<GameEventManager>.Inst.DelEventListener(CALL_EVENT_TYPE.PET_ALLRELEASE_SUC, OnPetAllReleaseReflash);
			Singleton<GameEventManager>.Inst.DelEventListener(CALL_EVENT_TYPE.PET_LOCK_SCROLL_REFLASH, PetLockReflash);
		}));
		// charIcon doubles as the first-run flag: the sub-views and nodesTab are built only once,
		// and later Inits reuse them and keep the previous selection. petInfo and petList come
		// from the serialized scene fields instead.
		if (charIcon == null)
		{
			// The first run starts on the character id from the CONST table and takes that unit's
			// equipped weapon and pet.
			nowIdx = (int)Singleton<global::Table.Manager>.Inst.Reader.CONST["Init_Character_ID"].Value;
			nowWeaponIdx = Global.Manager.UI.Data.Unit[nowIdx].Base.Weapon;
			nowPetId = Global.Manager.UI.Data.Unit[nowIdx].Base.EquippedPetId;
			charIcon = new CharIcon(charterSelecterGrp, false);
			skillList = new SkillList(skillSelecterGrp);
			charInfo = new CharInfo(charInfoGrp);
			weaponInfo = new WeaponInfo(weaponInfoGrp);
			weaponList = new WeaponList(weaponSelecterGrp, true);
			costumList = new CostumeList(costumSelecterGrp);
			nodesTab = Global.Manager.UI.Util.GetAllChild(TabGrp.transform);
			// Must run after nodesTab is filled, because it looks up tab nodes by name.
			SetEventListener();
		}
		SetAsset();
		// A type without a case here, such as SHOP, leaves every sub-view in its previous state.
		switch ((CHAR_INFO_PANEL_TYPE)data[0])
		{
		case CHAR_INFO_PANEL_TYPE.PET:
			InitPetInfo();
			break;
		case CHAR_INFO_PANEL_TYPE.CHAR:
			InitCharInfo();
			break;
		case CHAR_INFO_PANEL_TYPE.WEAPON:
			InitWeaponInfo();
			break;
		case CHAR_INFO_PANEL_TYPE.COSTUME:
			InitCostumeInfo();
			break;
		}
		// Runs after the mode is built, so SelectedCharacter acts on the mode just chosen.
		if (data.Length > 1)
		{
			SelectedCharacter((int)data[1]);
		}
	}

	public CHAR_INFO_PANEL_TYPE GetCurrentPanelType()
	{
		return curPanelType;
	}

	/// <summary>
	/// The pet view is refreshed again once the open animation ends. Other modes are not refreshed
	/// here.
	/// </summary>
	public override void OpenAniEndEvent()
	{
		if (curPanelType == CHAR_INFO_PANEL_TYPE.PET)
		{
			petInfo.Refresh();
		}
	}

	public void RefreshPetinfo()
	{
		if (curPanelType == CHAR_INFO_PANEL_TYPE.PET)
		{
			petList.Refresh(-1);
			petInfo.Refresh();
			charIcon.SetRefreshPetLeader(true);
		}
	}

	/// <summary>
	/// Falls back to the CONST default character if the selected unit is not owned, so the pet
	/// views never open on a unit the player lacks.
	/// </summary>
	private void InitPetInfo()
	{
		curPanelType = CHAR_INFO_PANEL_TYPE.PET;
		if (!Global.Manager.UI.Data.Unit[nowIdx].isHave)
		{
			nowIdx = (int)Singleton<global::Table.Manager>.Inst.Reader.CONST["Init_Character_ID"].Value;
		}
		nowPetId = Global.Manager.UI.Data.Unit[nowIdx].Base.EquippedPetId;
		SetTopButton();
		charIcon.OnActive();
		petInfo.OnActive();
		petList.OnActive();
		charInfo.DisActive();
		skillList.DisActive();
		weaponInfo.DisActive();
		weaponList.DisActive();
		costumList.DisActive();
		SetAsset();
		SetTitle();
		// petInfo and petList take this panel so they can call OnSelectPet, OnEquipPet and the
		// other pet handlers back.
		petInfo.Init(this, nowIdx, nowPetId);
		petList.Init(this, nowIdx);
		charIcon.SelectIcon(nowIdx);
		charIcon.SetRefreshPetLeader(true);
		charIcon.SetRefreshCostume(false);
	}

	/// <summary>
	/// Keeps nowIdx as is; unlike the weapon and pet modes it does not check ownership.
	/// </summary>
	private void InitCharInfo()
	{
		curPanelType = CHAR_INFO_PANEL_TYPE.CHAR;
		SetTopButton();
		charIcon.OnActive();
		charInfo.OnActive();
		skillList.OnActive();
		weaponInfo.DisActive();
		weaponList.DisActive();
		costumList.DisActive();
		petInfo.DisActive();
		petList.DisActive();
		charIcon.SelectIcon(nowIdx);
		charInfo.Init(nowIdx);
		skillList.Init(nowIdx);
		SetAsset();
		SetTitle();
		// Scrolling is turned on only when the icon and skill lists are taller than their windows;
		// see IsAbleScrollView.
		IsAbleScrollView(charterSelecterGrp);
		IsAbleScrollView(skillSelecterGrp);
		charIcon.RefrashIcon();
		charIcon.SetRefreshPetLeader(false);
		charIcon.SetRefreshCostume(false);
	}

	/// <summary>
	/// Characters found in the Helper table get a weapon picked by SetHolyItem instead of their
	/// Base.Weapon.
	/// </summary>
	private void InitWeaponInfo()
	{
		curPanelType = CHAR_INFO_PANEL_TYPE.WEAPON;
		if (!Global.Manager.UI.Data.Unit[nowIdx].isHave)
		{
			nowIdx = (int)Singleton<global::Table.Manager>.Inst.Reader.CONST["Init_Character_ID"].Value;
		}
		bool isHelper = Singleton<Table.Manager>.Inst.Reader.Helper.ContainsKey(nowIdx);
		if (isHelper)
		{
			SetHolyItem();
			Global.Manager.UI.Data.Weapon.Refreash(nowIdx);
		}
		else
		{
			Global.Manager.UI.Data.Weapon.Refreash(nowIdx);
			nowWeaponIdx = Global.Manager.UI.Data.Unit[nowIdx].Base.Weapon;
		}
		SetTopButton();
		charIcon.OnActive();
		weaponInfo.OnActive();
		weaponList.OnActive();
		charInfo.DisActive();
		skillList.DisActive();
		costumList.DisActive();
		petInfo.DisActive();
		petList.DisActive();
		SetAsset();
		SetTitle();
		charIcon.SelectIcon(nowIdx);
		charIcon.SetRefreshCostume(false);
		charIcon.SetRefreshPetLeader(false);
		// The lists are built after the icon selection, with the isHelper flag worked out above.
		weaponList.Init(nowIdx, isHelper);
		weaponInfo.Init(nowIdx, nowWeaponIdx, isHelper);
	}

	private void InitCostumeInfo()
	{
		curPanelType = CHAR_INFO_PANEL_TYPE.COSTUME;
		SetTopButton();
		charIcon.OnActive();
		costumList.OnActive();
		weaponInfo.DisActive();
		weaponList.DisActive();
		charInfo.DisActive();
		skillList.DisActive();
		petInfo.DisActive();
		petList.DisActive();
		SetAsset();
		SetTitle();
		charIcon.SelectIcon(nowIdx);
		charIcon.SetRefreshPetLeader(false);
		charIcon.SetRefreshCostume(true);
		costumList.Init(nowIdx);
	}

	/// <summary>
	/// The asset counters are always redrawn. Only the views of the active mode that use that
	/// currency are told to update.
	/// </summary>
	public override void UpdateAsset(ASSET type)
	{
		SetAsset();
		switch (type)
		{
		case ASSET.KARMA:
			if (curPanelType == CHAR_INFO_PANEL_TYPE.CHAR)
			{
				skillList.UpdateAsset();
				charInfo.UpdateAsset();
			}
			break;
		case ASSET.STONE:
			if (curPanelType == CHAR_INFO_PANEL_TYPE.WEAPON)
			{
				weaponInfo.UpdateAsset();
			}
			break;
		case ASSET.DIAMOND:
		case ASSET.PVP_COIN:
			if (curPanelType == CHAR_INFO_PANEL_TYPE.COSTUME)
			{
				costumList.UpdateAsset();
			}
			break;
		}
	}

	/// <summary>
	/// Rebuilds the stat and skill views only when the changed character is the one on screen. With
	/// resetList the icon strip is redrawn for any character.
	/// </summary>
	public override void UpdateCharInfo(object charIdx, bool resetList = true)
	{
		if ((int)charIdx == nowIdx)
		{
			charInfo.Init(nowIdx);
			if (resetList)
			{
				skillList.Init(nowIdx);
			}
		}
		if (resetList)
		{
			charIcon.RefrashIcon();
		}
	}

	/// <summary>
	/// charInfo is rebuilt for charIdx even when it is already selected, and then the method stops.
	/// </summary>
	public void Refresh(int charIdx, bool isSkill)
	{
		charInfo.Init(charIdx);
		if (nowIdx == charIdx)
		{
			return;
		}
		// In weapon mode, a helper charIdx gets a weapon from SetHolyItem and the info is rebuilt
		// for the current nowIdx, and the method returns before nowIdx changes.
		if (curPanelType == CHAR_INFO_PANEL_TYPE.WEAPON)
		{
			if (Singleton<Table.Manager>.Inst.Reader.Helper.ContainsKey(charIdx))
			{
				SetHolyItem();
				weaponInfo.Init(nowIdx, nowWeaponIdx, true);
				return;
			}
			weaponInfo.Init(charIdx, Global.Manager.UI.Data.Unit[charIdx].Base.Weapon, false);
		}
		nowIdx = charIdx;
		charIcon.SelectIcon(charIdx);
		weaponList.Init(nowIdx, false);
		if (curPanelType == CHAR_INFO_PANEL_TYPE.CHAR)
		{
			if (isSkill)
			{
				skillList.Init(charIdx);
			}
			IsAbleScrollView(charterSelecterGrp);
		}
		// Handler assignment replaces the previous one, so calling this again does not add
		// duplicate clicks.
		SetEventListener();
	}

	public void RefreshCostume()
	{
		charIcon.RefrashIcon();
		charIcon.SetRefreshCostume(true);
		costumList.RefreshList();
	}

	/// <summary>
	/// Does nothing in character or pet mode. If nowIdx has no Character table row, only grade-6
	/// weapons are unselected; otherwise only weapons whose Arms Type matches the character's
	/// UnitType.
	/// </summary>
	public void UnselectWeapon(int weaponIdx)
	{
		if (curPanelType == CHAR_INFO_PANEL_TYPE.CHAR || curPanelType == CHAR_INFO_PANEL_TYPE.PET)
		{
			return;
		}
		if (!Singleton<Table.Manager>.Inst.Reader.Character.ContainsKey(nowIdx))
		{
			if (Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Grade == 6)
			{
				weaponList.UnselectWeapon(weaponIdx);
			}
			return;
		}
		int unitType = Singleton<Table.Manager>.Inst.Reader.Character[nowIdx].UnitType;
		int type = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Type;
		if (unitType == type)
		{
			weaponList.UnselectWeapon(weaponIdx);
		}
	}

	public void SetWeaponInfo(int weaponIdx)
	{
		if (Global.Manager.UI.Data.Unit[nowIdx].isHelper)
		{
			weaponInfo.Init(nowIdx, weaponIdx, true);
		}
		else
		{
			weaponInfo.Init(nowIdx, weaponIdx, false);
		}
	}

	/// <summary>
	/// Acts only in weapon or shop mode and when nowIdx is not 3001. A weapon whose Arms Type
	/// differs from the character's UnitType is ignored.
	/// </summary>
	public void EquipWeapon(int weaponIdx)
	{
		if (curPanelType != CHAR_INFO_PANEL_TYPE.CHAR && curPanelType != CHAR_INFO_PANEL_TYPE.PET && curPanelType != CHAR_INFO_PANEL_TYPE.COSTUME && nowIdx != 3001)
		{
			int unitType = Singleton<Table.Manager>.Inst.Reader.Character[nowIdx].UnitType;
			int type = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Type;
			if (unitType == type)
			{
				nowWeaponIdx = weaponIdx;
				charInfo.SetStatsInfo(nowIdx);
				weaponList.EqiupWeapon(nowWeaponIdx);
				weaponInfo.Init(nowIdx, weaponIdx, false);
				weaponList.EqiupWeapon(weaponIdx);
			}
		}
	}

	public void RefrashWeapon(int weaponIdx, bool isForce = false)
	{
		weaponInfo.Refresh(weaponIdx, isForce);
		weaponList.RefreshWeapon(weaponIdx, isForce);
	}

	public void RefreshWeaponCurrent()
	{
		weaponInfo.RefreshForceCurrent();
	}

	public void RefreshWeaponTransAlarm()
	{
		weaponList.CheckTransWeaponAlarm();
		SetActiveWpAlarm();
	}

	/// <summary>
	/// Hides all four cost groups, writes the current amount into each label, then shows only the
	/// group for the active mode. SHOP leaves all four hidden. Diamonds use ToString("n0"); the
	/// other assets use ToDisplay(false).
	/// </summary>
	private void SetAsset()
	{
		Transform assetGrp = panelSeleterGrp.transform.Find("AssetGrp");
		Transform karmaCostGrp = assetGrp.Find("KarmaCostGrp");
		Transform stoneCostGrp = assetGrp.Find("StoneCostGrp");
		Transform diaCostGrp = assetGrp.Find("DiaCostGrp");
		Transform petFoodCostGrp = assetGrp.Find("PetFoodCostGrp");
		karmaCostGrp.gameObject.SetActive(false);
		stoneCostGrp.gameObject.SetActive(false);
		diaCostGrp.gameObject.SetActive(false);
		petFoodCostGrp.gameObject.SetActive(false);
		UILabel karmaLabel = karmaCostGrp.Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		karmaLabel.text = Global.Data.User.Assets[ASSET.KARMA].Value.ToDisplay(false);
		UILabel stoneLabel = stoneCostGrp.Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		stoneLabel.GetComponent<UILabel>().text = Global.Data.User.Assets[ASSET.STONE].Value.ToDisplay(false);
		UILabel diaLabel = diaCostGrp.Find("LabelGrp/Label").GetComponent<UILabel>();
		diaLabel.GetComponent<UILabel>().text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
		UILabel petFoodLabel = petFoodCostGrp.Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		petFoodLabel.text = Global.Data.User.Assets[ASSET.PET_FOOD].Value.ToDisplay(false);
		switch (curPanelType)
		{
		case CHAR_INFO_PANEL_TYPE.CHAR:
			karmaCostGrp.gameObject.SetActive(true);
			break;
		case CHAR_INFO_PANEL_TYPE.WEAPON:
			stoneCostGrp.gameObject.SetActive(true);
			break;
		case CHAR_INFO_PANEL_TYPE.COSTUME:
			diaCostGrp.gameObject.SetActive(true);
			break;
		case CHAR_INFO_PANEL_TYPE.PET:
			petFoodCostGrp.gameObject.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Size and position are reset every call because the SHOP branch enlarges the icon to 88x64
	/// and moves it to -210. Without the reset those values would stay after leaving shop mode.
	/// </summary>
	private void SetTitle()
	{
		Transform infoGrp = panelSelecterGrp.transform.Find("InfoGrp");
		Transform iconGrp = infoGrp.Find("Icon");
		UILabel titleLabel = infoGrp.Find("Info").Find("Label").GetComponent<UILabel>();
		UISprite iconSprite = iconGrp.Find("Icon").GetComponent<UISprite>();
		UISprite iconBgSprite = iconGrp.Find("Bg").GetComponent<UISprite>();
		iconSprite.SetDimensions(52, 58);
		iconBgSprite.SetDimensions(66, 66);
		iconGrp.localPosition = new Vector3(-200f, 0f, 0f);
		switch (curPanelType)
		{
		case CHAR_INFO_PANEL_TYPE.CHAR:
			titleLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_001"].Text;
			iconSprite.spriteName = "icon_go_skill01";
			break;
		case CHAR_INFO_PANEL_TYPE.WEAPON:
			titleLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Arm_01"].Text;
			iconSprite.spriteName = "icon_go_weapon01";
			break;
		case CHAR_INFO_PANEL_TYPE.SHOP:
			iconSprite.SetDimensions(88, 64);
			iconBgSprite.SetDimensions(93, 66);
			iconGrp.localPosition = new Vector3(-210f, 0f, 0f);
			titleLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ArmShop_001"].Text;
			iconSprite.spriteName = "icon_w_market01";
			break;
		case CHAR_INFO_PANEL_TYPE.COSTUME:
			titleLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Costume_01"].Text;
			iconSprite.spriteName = "icon_go_costume01";
			break;
		case CHAR_INFO_PANEL_TYPE.PET:
			titleLabel.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Pet"].Text;
			iconSprite.spriteName = "icon_go_pet01";
			break;
		}
	}

	/// <summary>
	/// Compares the grid's total height with the panel window. For example, cellHeight 100 with 5
	/// rows gives 500; a 600-high window is taller, so scrolling is disabled, while a 400-high one
	/// enables it. Does nothing if the first child has no UIGrid.
	/// </summary>
	private void IsAbleScrollView(GameObject parent)
	{
		Transform child = parent.transform.GetChild(0);
		UIGrid grid = child.GetComponent<UIGrid>();
		if (!(grid == null))
		{
			float contentHeight = grid.cellHeight;
			contentHeight *= (float)child.childCount;
			float y = parent.GetComponent<UIPanel>().GetWindowSize().y;
			parent.GetComponent<UIScrollView>().enabled = !(y > contentHeight);
		}
	}

	/// <summary>
	/// Selecting the same character again is ignored unless isForce is set. In weapon mode a
	/// character the player does not own is ignored.
	/// </summary>
	public void SelectedCharacter(int idx, bool isForce = false)
	{
		if (nowIdx == idx && !isForce)
		{
			return;
		}
		if (curPanelType == CHAR_INFO_PANEL_TYPE.WEAPON && !Global.Manager.UI.Data.Unit[idx].isHave)
		{
			return;
		}
		nowIdx = idx;
		charIcon.SelectIcon(idx);
		if (curPanelType == CHAR_INFO_PANEL_TYPE.CHAR)
		{
			charInfo.Init(idx);
			skillList.Init(idx);
		}
		else if (curPanelType == CHAR_INFO_PANEL_TYPE.WEAPON)
		{
			// The weapon is read from Base.Weapon first. For a helper, SetHolyItem then replaces
			// it before the views are built.
			nowWeaponIdx = Global.Manager.UI.Data.Unit[nowIdx].Base.Weapon;
			bool isHelper = Global.Manager.UI.Data.Unit[idx].isHelper;
			if (isHelper)
			{
				SetHolyItem();
			}
			weaponInfo.Init(idx, nowWeaponIdx, isHelper);
			weaponList.Init(idx, isHelper);
		}
		else if (curPanelType == CHAR_INFO_PANEL_TYPE.COSTUME)
		{
			costumList.Init(idx);
		}
		else if (curPanelType == CHAR_INFO_PANEL_TYPE.PET)
		{
			nowPetId = Global.Manager.UI.Data.Unit[nowIdx].Base.EquippedPetId;
			petInfo.Init(this, idx, nowPetId);
			petList.Init(this, idx);
		}
	}

	/// <summary>
	/// Shows exactly one tab in its On state for the four modes. SHOP leaves the tabs as they were.
	/// </summary>
	private void SetTopButton()
	{
		if (curPanelType == CHAR_INFO_PANEL_TYPE.CHAR)
		{
			OnActiveWpSet(false);
			OnActiveCostumeBtn(false);
			OnActiveCharSetBtn(true);
			OnActivePetSetBtn(false);
		}
		else if (curPanelType == CHAR_INFO_PANEL_TYPE.WEAPON)
		{
			OnActiveWpSet(true);
			OnActiveCostumeBtn(false);
			OnActiveCharSetBtn(false);
			OnActivePetSetBtn(false);
		}
		else if (curPanelType == CHAR_INFO_PANEL_TYPE.COSTUME)
		{
			OnActiveWpSet(false);
			OnActiveCostumeBtn(true);
			OnActiveCharSetBtn(false);
			OnActivePetSetBtn(false);
		}
		else if (curPanelType == CHAR_INFO_PANEL_TYPE.PET)
		{
			OnActiveWpSet(false);
			OnActiveCostumeBtn(false);
			OnActiveCharSetBtn(false);
			OnActivePetSetBtn(true);
		}
	}

	private void OnActiveWpSet(bool isActive)
	{
		nodesTab["GOWeaponTabOn"].GameObject.SetActive(isActive);
		nodesTab["GOWeaponTabOff"].GameObject.SetActive(!isActive);
		SetActiveWpAlarm();
	}

	/// <summary>
	/// The weapon alarm follows CheckWeaponTransAlarm every time the weapon tab state is set or
	/// RefreshWeaponTransAlarm runs.
	/// </summary>
	private void SetActiveWpAlarm()
	{
		if (Global.Manager.UI.Util.CheckWeaponTransAlarm())
		{
			nodesTab["GOWPAlamGrp"].GameObject.SetActive(true);
		}
		else
		{
			nodesTab["GOWPAlamGrp"].GameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The costume alarm stays visible while IsAllCostumeBuy returns false, whichever tab is
	/// active.
	/// </summary>
	private void OnActiveCostumeBtn(bool isActive)
	{
		nodesTab["GOCostumeTabOn"].GameObject.SetActive(isActive);
		nodesTab["GOCostumeTabOff"].GameObject.SetActive(!isActive);
		if (Global.Manager.UI.Data.IsAllCostumeBuy())
		{
			nodesTab["GOAlamGrp"].GameObject.SetActive(false);
		}
		else
		{
			nodesTab["GOAlamGrp"].GameObject.SetActive(true);
		}
	}

	private void OnActiveCharSetBtn(bool isActive)
	{
		nodesTab["GOCharacterTabOn"].GameObject.SetActive(isActive);
		nodesTab["GOCharacterTabOff"].GameObject.SetActive(!isActive);
	}

	private void OnActivePetSetBtn(bool isActive)
	{
		nodesTab["GOPetTabOn"].GameObject.SetActive(isActive);
		nodesTab["GOPetTabOff"].GameObject.SetActive(!isActive);
	}

	private void SetEventListener()
	{
		UIEventListener.Get(panelSelecterGrp.transform.Find("Close").gameObject).onClick = ClickCloseBtn;
		UIEventListener.Get(nodesTab["GOTabWPSelect"].GameObject).onClick = ClickOpenBtn;
		Transform assetGrp = panelSeleterGrp.transform.Find("AssetGrp");
		GameObject diaPlusBtn = assetGrp.Find("DiaCostGrp/PlusBtnGrp").gameObject;
		UIEventListener.Get(diaPlusBtn).onClick = onClickDiaPlusBtn;
		UIEventListener.Get(nodesTab["GOTabCostume"].GameObject).onClick = OpenCostumeInfoPanel;
		UIEventListener.Get(nodesTab["GOTabWeapon"].GameObject).onClick = OpenWeaponInfoPanel;
		UIEventListener.Get(nodesTab["GOTabCharacter"].GameObject).onClick = OpenCharInfoPanel;
		UIEventListener.Get(nodesTab["GOTabPet"].GameObject).onClick = OpenPetInfoPanel;
	}

	/// <summary>
	/// Restores the main panel's alpha, if the main panel is active, before the base class closes
	/// this panel.
	/// </summary>
	public override void ClickCloseBtn(GameObject go)
	{
		if (Global.Manager.UI.Panel.IsActive(UI_PANEL.MAIN_PANEL))
		{
			MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
			mainPanel.SetAlphaPanel(true);
		}
		base.ClickCloseBtn(go);
	}

	private void UpdateCharInfo(GameObject go)
	{
		charIcon.SelectIcon(nowIdx);
		charInfo.Init(nowIdx);
		skillList.Init(nowIdx);
	}

	/// <summary>
	/// The click sound plays even when this tab is already open. The mode is rebuilt only when it
	/// changes.
	/// </summary>
	private void OpenPetInfoPanel(GameObject go)
	{
		EFUISoundPlay soundPlay = go.GetComponent<EFUISoundPlay>();
		if (soundPlay != null)
		{
			soundPlay.OnApply();
		}
		if (curPanelType != CHAR_INFO_PANEL_TYPE.PET)
		{
			InitPetInfo();
		}
	}

	private void OpenCharInfoPanel(GameObject go)
	{
		EFUISoundPlay soundPlay = go.GetComponent<EFUISoundPlay>();
		if (soundPlay != null)
		{
			soundPlay.OnApply();
		}
		if (curPanelType != CHAR_INFO_PANEL_TYPE.CHAR)
		{
			InitCharInfo();
		}
	}

	private void OpenWeaponInfoPanel(GameObject go)
	{
		EFUISoundPlay soundPlay = go.GetComponent<EFUISoundPlay>();
		if (soundPlay != null)
		{
			soundPlay.OnApply();
		}
		if (curPanelType != CHAR_INFO_PANEL_TYPE.WEAPON)
		{
			InitWeaponInfo();
		}
	}

	private void ClickOpenBtn(GameObject go)
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SAVE_PANEL);
	}

	private void OpenCostumeInfoPanel(GameObject go)
	{
		EFUISoundPlay soundPlay = go.GetComponent<EFUISoundPlay>();
		if (soundPlay != null)
		{
			soundPlay.OnApply();
		}
		if (curPanelType != CHAR_INFO_PANEL_TYPE.COSTUME)
		{
			InitCostumeInfo();
		}
	}

	/// <summary>
	/// Closes every sub-panel before opening the shop, passing 2 as its argument.
	/// </summary>
	public void onClickDiaPlusBtn(GameObject go)
	{
		Global.Manager.UI.Panel.CloseAllSubPanel();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 2);
	}

	/// <summary>
	/// Resets nowWeaponIdx to 0, then takes the first inventory weapon with grade 6 or guild 2. The
	/// order follows the WeaponInven dictionary. If none matches, it stays 0.
	/// </summary>
	private void SetHolyItem()
	{
		nowWeaponIdx = 0;
		foreach (KeyValuePair<string, App.Net.WeaponItem> item in Global.Data.User.WeaponInven)
		{
			TBL.Data.CArms cArms = Singleton<Table.Manager>.Inst.Reader.Arms[item.Value.Idx];
			if (cArms.Grade != 6 && cArms.Guild != 2)
			{
				continue;
			}
			nowWeaponIdx = item.Value.Idx;
			break;
		}
	}

	public void PetAllReleaseButtonOnClick()
	{
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_ALL_RELEASE_PANEL);
	}

	/// <summary>
	/// The nowIdx parameter is a weapon index and hides the field of the same name. Returns 0
	/// before the weapon list exists.
	/// </summary>
	public int GetPrevNextWeaponIdx(int nowIdx, bool isPrev)
	{
		if (weaponList == null)
		{
			return 0;
		}
		return weaponList.GetPrevNextIdx(nowIdx, isPrev, false);
	}

	public int GetPrevNextWeaponIdxReforgeEnabled(int nowIdx, bool isPrev)
	{
		if (weaponList == null)
		{
			return 0;
		}
		return weaponList.GetPrevNextIdx(nowIdx, isPrev, true);
	}

	/// <summary>
	/// Only the detail view is rebuilt. The list keeps its own selection.
	/// </summary>
	public void OnSelectPet(long petId)
	{
		nowPetId = petId;
		petInfo.Init(this, nowIdx, petId);
	}

	public void OnEquipPet()
	{
		Global.Manager.UI.Data.Unit[nowIdx].Base.EquipPet(nowPetId, true);
		petInfo.Refresh();
	}

	/// <summary>
	/// A pet that is already leader is left alone. Otherwise it is set as leader and the icon strip
	/// redraws leader marks.
	/// </summary>
	public void OnSetLeader()
	{
		if (!Global.Data.User.PetInven[nowPetId].leader)
		{
			Global.Manager.UI.Data.Unit[nowIdx].Base.SetLeaderPet(nowPetId, true);
			charIcon.SetRefreshPetLeader(true);
		}
	}

	public void OnChangeEffectPet()
	{
		if (PetUtil.CanChangeEffect(nowPetId))
		{
			Singleton<ApiTrans>.Inst.PushSync(new PetChangePassiveSkills.Req(nowPetId), OnPetChangeEffectRecv);
		}
	}

	/// <summary>
	/// Only a "success" result with a decodable reply is applied. The server's change-drug count
	/// and passive list replace local ones, and ModifyStats recomputes the totals.
	/// </summary>
	private void OnPetChangeEffectRecv(string result, string reply, ReqBase reqBase)
	{
		if (!(result != "success"))
		{
			PetChangePassiveSkills.Ack ack = NJson.Decode<PetChangePassiveSkills.Ack>(reply);
			if (ack != null)
			{
				Global.Data.User.Assets[ASSET.CHANGE_DRUG].SetCost(ack.changeDrug.value);
				Pet pet = Global.Data.User.PetInven[nowPetId];
				pet.passiveList = new List<PetPassive>(ack.petPassives);
				petInfo.Refresh();
				Global.Data.User.ModifyStats();
			}
		}
	}

	public void OnReleasePet()
	{
		Singleton<ApiTrans>.Inst.Push(new PetRelease.Req(nowPetId), OnPetReleaseRecv);
	}

	/// <summary>
	/// "__equipped_pet" shows a release-failed popup and changes no data.
	/// </summary>
	private void OnPetReleaseRecv(string result, string reply, ReqBase reqBase)
	{
		if (result == "__equipped_pet")
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Singleton<Table.Manager>.Inst.Reader.UIText["UI_Release_Fail"].Text);
		}
		else if (!(result != "success"))
		{
			PetRelease.Ack ack = NJson.Decode<PetRelease.Ack>(reply);
			if (ack != null)
			{
				// If the server no longer has the pet, it is removed locally and the list
				// refreshed, without mileage or rewards.
				if (ack.resultCode == PetRelease.ResultCode.NOT_FIND_PET)
				{
					Global.Data.User.RemovePet(nowPetId);
					petList.Refresh(petList.SelectedPetItemIndex);
					return;
				}
				Global.Data.User.PetMileageMap = ack.petMileages;
				Global.Box.Arms.ApplyRewardList(ack.rewardList);
				// The selected list index is read before RemovePet, so the list refreshes at the
				// same position after the pet is gone.
				int selectedPetItemIndex = petList.SelectedPetItemIndex;
				Global.Data.User.RemovePet(nowPetId);
				petList.Refresh(selectedPetItemIndex);
			}
		}
	}

	/// <summary>
	/// Forces SelectedCharacter on the current character so the pet views reload after a mass
	/// release, bypassing the same-index check.
	/// </summary>
	private void OnPetAllReleaseReflash(BaseEvent<CALL_EVENT_TYPE> evt)
	{
		if (curPanelType == CHAR_INFO_PANEL_TYPE.PET)
		{
			SelectedCharacter(nowIdx, true);
		}
	}

	private void PetLockReflash(BaseEvent<CALL_EVENT_TYPE> evt)
	{
		petList.Refresh(petList.SelectedPetItemIndex);
	}

	/// <summary>
	/// Pet food is spent and the level raised locally before the request is sent, so the view
	/// updates at once. OnLevelUpPetRecv then writes the server's food and level over the local
	/// values.
	/// </summary>
	public void OnLevelUpPet()
	{
		if (PetUtil.CanLevelUp(nowPetId))
		{
			Global.Data.User.Assets[ASSET.PET_FOOD].Calculator((BigInteger)(-PetUtil.GetLevelUpCost(nowPetId)), string.Empty);
			Pet pet = Global.Data.User.PetInven[nowPetId];
			pet.level.SetValue(pet.level.ToInt() + 1);
			Singleton<ApiTrans>.Inst.Push(new PetLevelUp.Req(nowPetId), OnLevelUpPetRecv);
		}
	}

	private void OnLevelUpPetRecv(string result, string reply, ReqBase reqBase)
	{
		if (!(result != "success"))
		{
			PetLevelUp.Ack ack = NJson.Decode<PetLevelUp.Ack>(reply);
			if (ack != null)
			{
				Global.Data.User.Assets[ASSET.PET_FOOD].SetCost(ack.petFood.value);
				Pet pet = Global.Data.User.PetInven[nowPetId];
				pet.level.SetValue(ack.petLevel);
				pet.passiveList = new List<PetPassive>(ack.petPassives);
				petInfo.Refresh();
				petList.Refresh(petList.SelectedPetItemIndex);
				Global.Data.User.ModifyStats();
			}
		}
	}

	/// <summary>
	/// The unlock count and diamond cost are applied locally first. A helper's count is kept in
	/// HelperInven, any other unit's in CharacterInven.
	/// </summary>
	public void OnUnlockPetSlot(int unlockCost)
	{
		if (Global.Manager.UI.Data.Unit[nowIdx].isHelper)
		{
			Global.Data.User.HelperInven[nowIdx].petSlotUnlockCount++;
		}
		else
		{
			Global.Data.User.CharacterInven[nowIdx].petSlotUnlockCount++;
		}
		Global.Data.User.Assets[ASSET.DIAMOND].Calculator((BigInteger)(-unlockCost), string.Empty);
		Singleton<ApiTrans>.Inst.Push(new PetSlotUnlock.Req(nowIdx), OnUnlockPetSlotRecv);
	}

	/// <summary>
	/// Only the diamond total is corrected from a successful reply, when present, and the spend is
	/// logged to Firebase. The unlock count set locally is not changed here.
	/// </summary>
	private void OnUnlockPetSlotRecv(string result, string reply, ReqBase reqBase)
	{
		if (!(result != "success"))
		{
			PetSlotUnlock.Ack ack = NJson.Decode<PetSlotUnlock.Ack>(reply);
			if (ack != null)
			{
				if (ack.diamond != null)
				{
					Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.diamond.value);
					FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(ack.diamond, "PetSlotUnlock");
				}
			}
		}
	}
}
