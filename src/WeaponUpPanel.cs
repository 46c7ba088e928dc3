using App;
using App.Enum;
using App.UI;
using Core.BigInt;
using static Global;
using System;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

/// <summary>
/// Upgrade screen for one weapon; the previous and next buttons and equipping rebuild the whole
/// view through SetInfo.
/// </summary>
public class WeaponUpPanel : TSBasePanel
{
	[SerializeField]
	private UIGrid itemGrid;

	[SerializeField]
	private UISprite iconStar;

	[SerializeField]
	private UILabel labelStar;

	private int weaponIdx;

	private int charIdx;

	private List<ParticleSystem> effects;

	private TweenScale twLevel;

	private GameObject upIcon;

	private bool isLevelUp;

	private List<WeaponUpgradeStatsListItem> weaponStatsListItems = new List<WeaponUpgradeStatsListItem>();

	private bool isFirst;

	private int prevIdx;

	private int nextIdx;

	private int tempWeaponIdx;

	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		// data[0] must be a List<int> holding the character index first and the weapon index
		// second.
		List<int> list = (List<int>)data[0];
		this.charIdx = list[0];
		this.weaponIdx = list[1];
		this.isFirst = true;
		// The stat rows are held back on open and filled in OpenAniEndEvent once the opening
		// animation ends.
		this.SetInfo(true);
		base.transform.gameObject.SetActive(true);
	}

	private void SetInfo(bool isOpen = false)
	{
		// Rows go back to the pool before the rebuild, so repeated refreshes do not pile up rows
		// in the grid.
		this.weaponStatsListItems.ForEach(delegate(WeaponUpgradeStatsListItem statsItem)
		{
			Core.Utils.SimplePool.Despawn(statsItem.gameObject);
		});
		this.weaponStatsListItems.Clear();
		this.SetTitle(this.weaponIdx);
		if (!isOpen)
		{
			this.SetDetailInfo(this.weaponIdx);
		}
		this.SetIcon(this.weaponIdx);
		this.SetParticle();
		this.SetAsset();
		this.SetProcess();
		this.SetBtn();
		this.SetWeaponTrans();
		this.SetPreNextBtn();
	}

	public override void OpenAniEndEvent()
	{
		base.OpenAniEndEvent();
		this.SetDetailInfo(this.weaponIdx);
	}

	private void SetTitle(int weaponIdx)
	{
		int grade = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Grade;
		Transform transform = this.mainPanel.transform.Find("Title");
		UISprite component = transform.Find("Icon").GetComponent<UISprite>();
		UISprite component2 = transform.Find("Bg").GetComponent<UISprite>();
		UILabel component3 = transform.Find("NameLabelGrp").Find("Label").GetComponent<UILabel>();
		UILabel component4 = transform.Find("GradeLabelGrp").Find("Label").GetComponent<UILabel>();
		component.spriteName = WeaponUtil.GetGradeIconName(grade);
		component2.spriteName = WeaponUtil.GetGradeBackground(grade);
		component3.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Name;
		component4.text = Manager.UI.Util.UIText(Manager.UI.Data.GradeInfo[grade].text);
		this.SetHolySeasonMark();
	}

	private void SetHolySeasonMark()
	{
		Transform transform = this.mainPanel.transform.Find("GOHolySeasonGrp");
		CArms cArms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];
		// Only grade 6 shows the season mark; the sprite name adds the season number after
		// "Icon_HolyS0", so season 2 gives "Icon_HolyS02".
		if (cArms.Grade != 6)
		{
			transform.gameObject.SetActive(false);
			return;
		}
		transform.gameObject.SetActive(true);
		Transform transform2 = transform.Find("SPHolySeason");
		UISprite component = transform2.gameObject.GetComponent<UISprite>();
		component.spriteName = "Icon_HolyS0" + cArms.HolySeason;
	}

	private void SetDetailInfo(int weaponIdx)
	{
		int level = Manager.UI.Data.Weapon.items[weaponIdx].Base.Level;
		int grade = Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
		int reforgeCount = Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount;
		// Grade 6 splits its stats into two lists, and only the second list shows level locks;
		// other grades list equip stats and then have stats.
		if (Manager.UI.Data.Weapon.items[weaponIdx].GetGrade() == 6)
		{
			this.SetCategoryTitle("UI_Arm_04");
			StatsList statsList = new StatsList();
			StatsList statsList2 = new StatsList();
			Manager.UI.Util.SeparateHolyStat(weaponIdx, ref statsList, ref statsList2);
			this.SetStatList(statsList, level, grade, reforgeCount, false);
			this.SetCategoryTitle("UI_Arm_12");
			this.SetStatList(statsList2, level, grade, reforgeCount, true);
		}
		else
		{
			this.SetCategoryTitle("UI_Arm_03");
			StatsList statList = Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.EQUIP);
			this.SetStatList(statList, level, grade, reforgeCount, false);
			this.SetCategoryTitle("UI_Arm_04");
			StatsList statList2 = Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.HAVE);
			this.SetStatList(statList2, level, grade, reforgeCount, false);
		}
		this.itemGrid.Reposition();
	}

	private void SetIcon(int weaponIdx)
	{
		Transform transform = this.mainPanel.transform.Find("InfoGrp").Find("WeaponInfo");
		UISprite component = transform.Find("Icon").GetComponent<UISprite>();
		UISprite component2 = transform.Find("EffectGrp").Find("Front").GetComponent<UISprite>();
		UISprite component3 = transform.Find("EffectGrp").Find("Back").GetComponent<UISprite>();
		UILabel component4 = transform.Find("LevelLabelGrp").Find("Label").GetComponent<UILabel>();
		GameObject gameObject = transform.Find("LBMax").gameObject;
		CArms cArms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
		CArms cArms2 = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
		component.spriteName = cArms2.ArmIcon;
		// The atlas is swapped only when the icon comes from a different one, which avoids a pool
		// lookup on each refresh.
		if (component.atlas.name != cArms2.AtlasName)
		{
			UIAtlas atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + cArms2.AtlasName);
			component.atlas = atlas;
		}
		component.transform.localScale = new Vector3(cArms.UpgradeIconSize, cArms.UpgradeIconSize, 0f);
		component2.color = Manager.UI.Data.GradeInfo[cArms2.Grade].inCir;
		component3.color = Manager.UI.Data.GradeInfo[cArms2.Grade].outCir;
		if (Manager.UI.Data.Weapon.items[weaponIdx].IsMaxLv())
		{
			transform.Find("LevelLabelGrp").gameObject.SetActive(false);
			gameObject.SetActive(true);
		}
		else
		{
			transform.Find("LevelLabelGrp").gameObject.SetActive(true);
			gameObject.SetActive(false);
			component4.text = Manager.UI.Data.Weapon.items[weaponIdx].Base.Level.ToString();
		}
		WeaponItem weaponItem = Manager.UI.Data.Weapon.items[weaponIdx];
		int num = weaponItem.Base.ReforgeCount;
		this.iconStar.gameObject.SetActive(num >= 1);
		this.labelStar.gameObject.SetActive(num >= 1);
		if (num >= 1)
		{
			this.iconStar.spriteName = "icon_star_state_" + num.ToString("00");
			this.labelStar.text = string.Format(Manager.UI.Util.UIText("UI_REFORGE_003"), num);
		}
	}

	private void SetParticle()
	{
		// The effect prefab is added only once per panel; later calls reuse the same particles and
		// tween.
		if (this.effects != null)
		{
			return;
		}
		this.effects = new List<ParticleSystem>();
		GameObject gameObject = this.mainPanel.transform.Find("InfoGrp").Find("WeaponInfo").gameObject;
		Transform transform = NGUITools.AddChild(gameObject, Manager.Resource.LoadUiResource("Effects/UI/eff_UI_weaponup", true)).transform;
		this.twLevel = gameObject.transform.Find("LevelLabelGrp").GetComponent<TweenScale>();
		this.upIcon = gameObject.transform.Find("LevelLabelGrp").Find("UpIcon").gameObject;
		transform.name = "WeaponUpEffect";
		int i = 0;
		int childCount = transform.childCount;
		while (i < childCount)
		{
			this.effects.Add(transform.GetChild(i).GetComponent<ParticleSystem>());
			i++;
		}
		// The level tween's end clears isLevelUp and hides the up icon, which lets enhancing run
		// again.
		this.twLevel.onFinished.Add(new EventDelegate(delegate
		{
			this.isLevelUp = false;
			this.upIcon.SetActive(false);
		}));
	}

	private void SetAsset()
	{
		Transform transform = this.mainPanel.transform.Find("StoneGrp").Find("LabelGrp");
		UILabel component = transform.Find("Label").GetComponent<UILabel>();
		component.text = Global.Data.User.Assets[ASSET.STONE].Value.ToDisplay(false);
	}

	private void SetBtn()
	{
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].GetGrade() == 6)
		{
			this.SetHolyBtn();
			return;
		}
		Transform transform = this.mainPanel.transform.Find("BtnGrp");
		Transform transform2 = transform.Find("CloseBtn");
		Transform transform3 = transform.Find("DisableEnchantBtn");
		Transform transform4 = transform.Find("EnchantBtn");
		Transform transform5 = transform.Find("MaxEnchantBtn");
		Transform transform6 = this.mainPanel.transform.Find("HolyBtnGrp");
		transform6.gameObject.SetActive(false);
		transform.gameObject.SetActive(true);
		int count = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
		BigInteger value = Global.Data.User.Assets[ASSET.STONE].Value;
		UILabel component = transform3.Find("Title").GetComponent<UILabel>();
		UILabel component2 = transform4.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		UILabel component3 = transform3.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		transform3.gameObject.SetActive(false);
		transform4.gameObject.SetActive(false);
		transform5.gameObject.SetActive(false);
		// Listeners are assigned, not added, so rebuilding the buttons on each refresh never
		// stacks handlers.
		UIEventListener.Get(transform2.gameObject).onClick = new UIEventListener.VoidDelegate(this.ClosePanel);
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Equipped)
		{
			this.SetEquipBtn(true);
		}
		else
		{
			this.SetEquipBtn(false);
		}
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv())
		{
			transform5.gameObject.SetActive(true);
			return;
		}
		int levelUpItemCount = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpItemCount();
		int levelUpCost = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpCost();
		component2.text = levelUpCost.ToString();
		component3.text = levelUpCost.ToString();
		// Stone is a BigInteger, so the int cost is widened before the compare.
		bool flag = value >= (BigInteger)levelUpCost;
		bool flag2 = count >= levelUpItemCount;
		if (flag && flag2)
		{
			transform4.gameObject.SetActive(true);
		}
		else
		{
			if (!flag2)
			{
				component.text = Manager.UI.Util.UIText("UI_ETC_054");
			}
			// When both stone and materials fall short, this check runs second, so the stone
			// message is the one shown.
			if (!flag)
			{
				component.text = Manager.UI.Util.UIText("UI_Arm_10");
			}
			transform3.gameObject.SetActive(true);
		}
		// The enchant handler is bound even while the button is hidden; the active state alone
		// decides whether it can be pressed.
		UIEventListener.Get(transform4.gameObject).onClick = new UIEventListener.VoidDelegate(this.EchentWeapon);
	}

	private void SetHolyBtn()
	{
		Transform transform = this.mainPanel.transform.Find("BtnGrp");
		transform.gameObject.SetActive(false);
		Transform transform2 = this.mainPanel.transform.Find("HolyBtnGrp");
		transform2.gameObject.SetActive(true);
		Transform transform3 = transform2.Find("DisableEnchantBtn");
		Transform transform4 = transform2.Find("EnchantBtn");
		Transform transform5 = transform2.Find("MaxEnchantBtn");
		Transform transform6 = transform2.Find("CloseBtn");
		UIEventListener.Get(transform6.gameObject).onClick = new UIEventListener.VoidDelegate(this.ClosePanel);
		int count = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
		BigInteger value = Global.Data.User.Assets[ASSET.STONE].Value;
		UILabel component = transform3.Find("Title").GetComponent<UILabel>();
		UILabel component2 = transform4.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		UILabel component3 = transform3.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		transform3.gameObject.SetActive(false);
		transform4.gameObject.SetActive(false);
		transform5.gameObject.SetActive(false);
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv())
		{
			transform5.gameObject.SetActive(true);
			return;
		}
		int levelUpItemCount = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpItemCount();
		int levelUpCost = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpCost();
		component2.text = levelUpCost.ToString();
		component3.text = levelUpCost.ToString();
		bool flag = value >= (BigInteger)levelUpCost;
		bool flag2 = count >= levelUpItemCount;
		if (flag && flag2)
		{
			transform4.gameObject.SetActive(true);
		}
		else
		{
			if (!flag2)
			{
				component.text = Manager.UI.Util.UIText("UI_ETC_054");
			}
			if (!flag)
			{
				component.text = Manager.UI.Util.UIText("UI_Arm_10");
			}
			transform3.gameObject.SetActive(true);
		}
		UIEventListener.Get(transform4.gameObject).onClick = new UIEventListener.VoidDelegate(this.EchentWeapon);
	}

	private void SetEquipBtn(bool isSet)
	{
		Transform transform = this.mainPanel.transform.Find("BtnGrp");
		Transform transform2 = transform.Find("UnequipBtn");
		Transform transform3 = transform.Find("EquipBtn");
		if (isSet)
		{
			transform3.gameObject.SetActive(false);
			transform2.gameObject.SetActive(true);
		}
		else
		{
			transform3.gameObject.SetActive(true);
			transform2.gameObject.SetActive(false);
		}
		UIEventListener.Get(transform3.gameObject).onClick = new UIEventListener.VoidDelegate(this.EquipWeapon);
	}

	private void SetPreNextBtn()
	{
		Transform transform = this.mainPanel.transform.Find("NextBtnGrp");
		Transform transform2 = transform.Find("GONext");
		Transform transform3 = transform.Find("GOPrev");
		try
		{
			// The neighbour indexes come from the game info panel; if that panel is not loaded the
			// lookup throws and the catch hides both arrows.
			this.prevIdx = Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().GetPrevNextWeaponIdx(this.weaponIdx, true);
			this.nextIdx = Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().GetPrevNextWeaponIdx(this.weaponIdx, false);
			// A negative index means there is no weapon in that direction.
			if (this.prevIdx < 0)
			{
				transform3.gameObject.SetActive(false);
			}
			else
			{
				transform3.gameObject.SetActive(true);
			}
			if (this.nextIdx < 0)
			{
				transform2.gameObject.SetActive(false);
			}
			else
			{
				transform2.gameObject.SetActive(true);
			}
			// NGUI onClick lists are added to, so the arrow handlers are bound only on the first
			// build to avoid duplicates.
			if (this.isFirst)
			{
				transform3.gameObject.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(transform3.gameObject.GetComponent<UIButton>().onClick, delegate
				{
					this.OnClickPrevBtn();
				});
				transform3.GetComponent<UIEventListener>().onDrag = new UIEventListener.VectorDelegate(this.OnDragPrevBtn);
				transform3.GetComponent<UIEventListener>().onDragOver = new UIEventListener.VoidDelegate(this.OnDragEndBtns);
				transform2.gameObject.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(transform2.gameObject.GetComponent<UIButton>().onClick, delegate
				{
					this.OnClickNextBtn();
				});
				transform2.GetComponent<UIEventListener>().onDrag = new UIEventListener.VectorDelegate(this.OnDragNextBtn);
				transform2.GetComponent<UIEventListener>().onDragOver = new UIEventListener.VoidDelegate(this.OnDragEndBtns);
				this.isFirst = false;
			}
		}
		catch (Exception)
		{
			transform2.gameObject.SetActive(false);
			transform3.gameObject.SetActive(false);
		}
	}

	private void OnClickPrevBtn()
	{
		this.weaponIdx = this.prevIdx;
		this.SetInfo(false);
	}

	private void OnClickNextBtn()
	{
		this.weaponIdx = this.nextIdx;
		this.SetInfo(false);
	}

	private void OnDragPrevBtn(GameObject go, Vector2 delta)
	{
		// A drag below 10 on x picks the previous weapon; the change applies only when the drag
		// ends.
		if (delta.x < 10f)
		{
			this.tempWeaponIdx = this.prevIdx;
		}
	}

	private void OnDragNextBtn(GameObject go, Vector2 delta)
	{
		if (delta.x > -10f)
		{
			this.tempWeaponIdx = this.nextIdx;
		}
	}

	private void OnDragEndBtns(GameObject go)
	{
		// Zero means no drag target is pending, so index 0 can never be chosen by dragging.
		if (this.tempWeaponIdx != 0)
		{
			this.weaponIdx = this.tempWeaponIdx;
			this.SetInfo(false);
		}
		this.tempWeaponIdx = 0;
	}

	private void SetCategoryTitle(string s)
	{
		WeaponUpgradeStatsListItem weaponUpgradeStatsListItem = this.CreateWeaponStatsListItem();
		weaponUpgradeStatsListItem.SetTitle(s);
		this.weaponStatsListItems.Add(weaponUpgradeStatsListItem);
	}

	private void SetStatList(StatsList statsList, int level, int grade, int reforgeCount = 0, bool isLevelFx = false)
	{
		// At least four rows are always shown; for example 2 stats give 2 stat rows and 2 empty
		// rows, which keeps the grid height steady.
		int num = Mathf.Max(4, statsList.Count);
		for (int i = 0; i < num; i++)
		{
			WeaponUpgradeStatsListItem weaponUpgradeStatsListItem = this.CreateWeaponStatsListItem();
			if (i < statsList.Count)
			{
				Stats stats = statsList[i];
				string text = Manager.UI.Data.StatsName[stats.Target][stats.Type];
				string valStr = "-";
				float value = stats.GetValue(this.weaponIdx, level, grade, reforgeCount);
				// The BUSTER_SEC stat is kept as a float for display; every other stat is cut to
				// an integer BigInteger.
				if (stats.Type == STATS.BUSTER_SEC)
				{
					valStr = Manager.UI.Data.GetStatsStringFloat(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value, false);
				}
				else
				{
					valStr = Manager.UI.Data.GetStatsString(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)value, false);
				}
				string valUpStr = "-";
				// At max level the next-level column stays "-".
				if (!Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv(level))
				{
					float value2 = stats.GetValue(this.weaponIdx, level + 1, grade, reforgeCount);
					if (stats.Type == STATS.BUSTER_SEC)
					{
						valUpStr = Manager.UI.Data.GetStatsStringFloat(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value2, false);
					}
					else
					{
						valUpStr = Manager.UI.Data.GetStatsString(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)value2, false);
					}
				}
				if (isLevelFx)
				{
					// Here a row is locked while the stat's open level is above the weapon's
					// current level.
					weaponUpgradeStatsListItem.SetStats(text, valStr, valUpStr, stats.ReforgeSlotCount, stats.OpenLevel > level, string.Format(Manager.UI.Util.UIText("UI_ETC_231"), stats.OpenLevel));
				}
				else
				{
					weaponUpgradeStatsListItem.SetStats(text, valStr, valUpStr, stats.ReforgeSlotCount, false, string.Empty);
				}
			}
			else
			{
				weaponUpgradeStatsListItem.SetEmptyStats();
			}
			this.weaponStatsListItems.Add(weaponUpgradeStatsListItem);
		}
	}

	private WeaponUpgradeStatsListItem CreateWeaponStatsListItem()
	{
		GameObject original = (GameObject)Resources.Load("UI/Weapon/WeaponUpgradeStatsListItem");
		WeaponUpgradeStatsListItem component = Core.Utils.SimplePool.Spawn(original, Vector3.zero, Quaternion.identity).GetComponent<WeaponUpgradeStatsListItem>();
		component.transform.SetParent(this.itemGrid.transform, false);
		// Rows are placed last in the grid in creation order, so titles and stats show in the
		// order they are made.
		component.transform.SetAsLastSibling();
		component.gameObject.SetActive(true);
		return component;
	}

	private List<UILabel> GetStatsLabel(Transform go, string tag, string text)
	{
		List<UILabel> list = new List<UILabel>();
		go.Find(tag).Find("Title").gameObject.SetActive(true);
		Transform transform = go.Find(tag).Find("Title").Find("Label");
		if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(text))
		{
			transform.GetComponent<UILabel>().text = Manager.UI.Util.UIText(text);
		}
		else
		{
			transform.GetComponent<UILabel>().text = string.Empty;
		}
		go.Find(tag).Find("Info").gameObject.SetActive(true);
		UILabel component = go.Find(tag).Find("Info").Find("Label").GetComponent<UILabel>();
		component.text = "-";
		list.Add(component);
		go.Find(tag).Find("Upgrade").gameObject.SetActive(true);
		UILabel component2 = go.Find(tag).Find("Upgrade").Find("Label").GetComponent<UILabel>();
		component2.text = "-";
		list.Add(component2);
		return list;
	}

	private void EchentWeapon(GameObject go)
	{
		// Extra taps while the level-up tween is playing are ignored.
		if (this.isLevelUp)
		{
			return;
		}
		Manager.UI.Data.Weapon.items[this.weaponIdx].levelUp(this.weaponIdx, new Action(this.NextEchentWeapon));
	}

	private void NextEchentWeapon()
	{
		Manager.UI.Panel.RefrashWeapon(this.weaponIdx);
		this.SetInfo(false);
		// Every particle is stopped before it plays, so a new level-up restarts the effect from
		// the beginning.
		int i = 0;
		int count = this.effects.Count;
		while (i < count)
		{
			this.effects[i].Stop();
			i++;
		}
		int j = 0;
		int count2 = this.effects.Count;
		while (j < count2)
		{
			this.effects[j].Play();
			j++;
		}
		this.upIcon.SetActive(true);
		// The tween restarts from the beginning, so a second level-up replays the whole scale
		// animation.
		this.twLevel.ResetToBeginning();
		this.twLevel.PlayForward();
	}

	private void SetProcess()
	{
		Transform transform = this.mainPanel.transform.Find("ProcessGrp");
		UILabel component = transform.Find("Label").GetComponent<UILabel>();
		UISprite component2 = transform.Find("BgGrp").Find("Front").GetComponent<UISprite>();
		GameObject gameObject = transform.Find("UpIcon").gameObject;
		int num = 0;
		int num2 = 0;
		float num3;
		// A weapon that is not owned shows 0/1 and an empty bar.
		if (!Manager.UI.Data.Weapon.ContainsKey(this.weaponIdx))
		{
			num3 = 0f;
			component.text = 0 + "/" + 1;
			gameObject.SetActive(false);
		}
		else if (Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv())
		{
			num2 = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
			num3 = 1f;
			component.text = num2 + "/ -";
			gameObject.SetActive(false);
		}
		else
		{
			num2 = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
			num = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpItemCount();
			// For example 3 of 5 materials fill 0.6 of the bar; values above 1 are capped below.
			num3 = (float)num2 / (float)num;
			component.text = num2 + "/" + num;
			if (num2 < num)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);
			}
		}
		num3 = ((num3 <= 1f) ? num3 : 1f);
		component2.transform.localScale = new Vector3(num3, 1f, 0f);
	}

	private void SetWeaponTrans()
	{
		Transform transform = this.mainPanel.transform.Find("TransGrp");
		int transGrade = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Grade;
		// A grade of zero or less hides the whole group; a grade of 1 also shows the label.
		if (transGrade <= 0)
		{
			transform.gameObject.SetActive(false);
			return;
		}
		transform.gameObject.SetActive(true);
		UILabel component = transform.Find("TransLable").GetComponent<UILabel>();
		if (transGrade > 1)
		{
			component.gameObject.SetActive(false);
		}
		else
		{
			component.gameObject.SetActive(true);
			component.text = Manager.UI.Util.UIText("UI_TRANS_16");
		}
		List<GameObject> list = new List<GameObject>();
		list.Add(transform.Find("TransIcon1").gameObject);
		list.Add(transform.Find("TransIcon2").gameObject);
		list.Add(transform.Find("TransIcon3").gameObject);
		// The first transGrade icons are lit, and at most three icons exist, so a grade above 3
		// still lights three.
		for (int i = 0; i < list.Count; i++)
		{
			if (i < transGrade)
			{
				list[i].SetActive(true);
			}
			else
			{
				list[i].SetActive(false);
			}
		}
	}

	private void EquipWeapon(GameObject go)
	{
		Manager.UI.Data.Unit[this.charIdx].Base.SetWeapon(this.weaponIdx);
		Manager.UI.Panel.EquipWeapon(this.weaponIdx);
		this.SetInfo(false);
	}

	private void ClosePanel(GameObject go)
	{
		base.EndPanel();
	}

	private void AniTweenClear()
	{
		this.mainPanel.GetComponent<TweenScale>().onFinished.Clear();
	}

	private void OpenTweenAni(string finishFun)
	{
		this.AniTweenClear();
		if (finishFun != null)
		{
			// The finish callback is looked up by method name on this panel, so renaming that
			// method breaks the link.
			this.mainPanel.GetComponent<TweenScale>().onFinished.Add(new EventDelegate(this, finishFun));
		}
		this.mainPanel.GetComponent<TweenScale>().PlayForward();
	}

	private void CloseTweenAni()
	{
		this.AniTweenClear();
		this.mainPanel.GetComponent<TweenScale>().onFinished.Add(new EventDelegate(delegate
		{
			// The panel is hidden and then ended only once the reverse scale animation has
			// finished.
			base.transform.gameObject.SetActive(false);
			base.EndPanel();
		}));
		this.mainPanel.GetComponent<TweenScale>().PlayReverse();
	}
}
