/*
 * Fills a detail panel for one character, chosen by nowIdx, with its stats, face, grade, name,
 * party state, grade-up or purchase buttons, karma-return button and costume mark. Init must run
 * first to set nowIdx. Each Set method then reads the UI unit data, user data and tables for that
 * ID and toggles named child nodes. Button handlers bound once in the constructor act on whichever
 * ID is current, either opening another panel with nowIdx or changing party membership and
 * re-running the affected Set methods.
 */
using App.Data;
using App.Enum;
using App.UI;
using Core.BigInt;
using Core.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using TBL;
using TBL.Data;
using UnityEngine;

public class CharInfo
{
	private Dictionary<string, UnityNode> nodes;
	private GameObject parent;
	/// <summary>
	/// Character ID shown; every Set method and click handler reads it. It is 0 until Init or
	/// SetStatsInfo(int) sets it.
	/// </summary>
	private int nowIdx;

	public CharInfo(GameObject parent)
	{
		this.parent = parent;
		this.nodes = Global.Manager.UI.Util.GetAllChild(parent.transform);
		this.SetEvent();
	}

	/// <summary>
	/// Only the grade button depends on the karma asset, so that is all this refreshes.
	/// </summary>
	public void UpdateAsset()
	{
		this.SetGradeBtn();
	}

	public void Init(int charIdx)
	{
		this.nowIdx = charIdx;
		this.SetStatsInfo();
		this.SetIcon();
		this.SetGrade();
		this.SetCharName();
		this.SetCharParty();
		this.SetGradeBtn();
		this.SetReturnKarma();
		this.SetCostumeMark();
	}

	public void DisActive()
	{
		this.parent.SetActive(false);
	}

	public void OnActive()
	{
		this.parent.SetActive(true);
	}

	public void SetStatsInfo(int charIdx)
	{
		this.nowIdx = charIdx;
		this.SetStatsInfo();
	}

	/// <summary>
	/// Labels start at level "1" and "-" for every stat. Level comes from Base when it exists. The
	/// stats are computed from the PC in the character inventory only for owned non-helper units,
	/// so helpers and unowned characters show dashes.
	/// </summary>
	public void SetStatsInfo()
	{
		string levelText = "1";
		string atkText = "-";
		string defText = "-";
		string hpText = "-";
		string critText = "-";
		string critDamageText = "-";
		string atkSpeedText = "-";
		string moveSpeedText = "-";
		string hitText = "-";
		string dodgeText = "-";
		if (Global.Manager.UI.Data.Unit[this.nowIdx].Base != null)
		{
			levelText = Global.Manager.UI.Data.Unit[this.nowIdx].Base.Level.ToString();
		}
		if (Global.Manager.UI.Data.Unit[this.nowIdx].isHave && !Global.Manager.UI.Data.Unit[this.nowIdx].isHelper)
		{
			App.Data.PC pC = Global.Data.User.CharacterInven[this.nowIdx].Tag as App.Data.PC;
			atkText = this.SetStatsString(STAT_TARGET.UNIT, STATS.ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, Global.Manager.Battle.Now.ATK(pC, 0, 0));
			defText = this.SetStatsString(STAT_TARGET.UNIT, STATS.DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, Global.Manager.Battle.Now.DEF(pC, 0, 0));
			hpText = this.SetStatsString(STAT_TARGET.UNIT, STATS.HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, Global.Manager.Battle.Now.MaxHP(pC, 0, 0));
			critText = this.SetStatsString(STAT_TARGET.UNIT, STATS.CRIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, (BigInteger)Global.Manager.Battle.Now.CRIT(pC, 1));
			critDamageText = this.SetStatsString(STAT_TARGET.UNIT, STATS.CPOW, App.UI.Data.STATS_UNIT_TYPE.CHAR, (BigInteger)Global.Manager.Battle.Now.CPOW(pC, 1, null));
			atkSpeedText = this.SetStatsString(STAT_TARGET.UNIT, STATS.ATTDELAY, App.UI.Data.STATS_UNIT_TYPE.CHAR, (BigInteger)Global.Manager.Battle.Now.ATTDELAY(pC, 1, null));
			moveSpeedText = this.SetStatsString(STAT_TARGET.UNIT, STATS.MOVSPD, App.UI.Data.STATS_UNIT_TYPE.CHAR, (BigInteger)Global.Manager.Battle.Now.MOVSPD(pC, 1));
			hitText = this.SetStatsString(STAT_TARGET.UNIT, STATS.HIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, (BigInteger)Global.Manager.Battle.Now.HIT(pC, null));
			dodgeText = this.SetStatsString(STAT_TARGET.UNIT, STATS.DOD, App.UI.Data.STATS_UNIT_TYPE.CHAR, (BigInteger)Global.Manager.Battle.Now.DOD(pC, null));
		}
		this.nodes["LBLevelInfo"].Label.text = levelText;
		this.nodes["LBAtkInfo"].Label.text = atkText;
		this.nodes["LBDefInfo"].Label.text = defText;
		this.nodes["LBHpInfo"].Label.text = hpText;
		this.nodes["LBCriInfo"].Label.text = critText;
		this.nodes["LBCriDInfo"].Label.text = critDamageText;
		this.nodes["LBAtkSpdInfo"].Label.text = atkSpeedText;
		this.nodes["LBMoveSpdInfo"].Label.text = moveSpeedText;
		this.nodes["LBHitInfo"].Label.text = hitText;
		this.nodes["LBDodgeInfo"].Label.text = dodgeText;
	}

	/// <summary>
	/// Clamps the two speed stats against the character table row before formatting. ATTDELAY at or
	/// below MaxATTDELAY, or MOVSPD at or above MaxMOVSPD, is replaced by the limit and gets the
	/// UI_ETC_067 text in brackets appended. For example, with MaxMOVSPD 5 a computed 6 is shown as
	/// the formatted 5 followed by that text. Other stats are formatted unchanged.
	/// </summary>
	private string SetStatsString(STAT_TARGET target, STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, BigInteger value)
	{
		CCharacter cCharacter = Singleton<Table.Manager>.Inst.Reader.Character[this.nowIdx];
		bool isClamped = false;
		switch (type)
		{
		case STATS.ATTDELAY:
			if (value.ToFloat() <= cCharacter.MaxATTDELAY)
			{
				value = new BigInteger(cCharacter.MaxATTDELAY);
				isClamped = true;
			}
			break;
		case STATS.MOVSPD:
			if (value.ToFloat() >= cCharacter.MaxMOVSPD)
			{
				value = new BigInteger(cCharacter.MaxMOVSPD);
				isClamped = true;
			}
			break;
		}
		StringBuilder sb = StringBuilderManager.Str(Global.Manager.UI.Data.GetStatsString(target, type, unitType, value, false));
		if (isClamped)
		{
			return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.Add(sb, "("), Global.Manager.UI.Util.UIText("UI_ETC_067")), ")"));
		}
		return StringBuilderManager.GetStr(sb);
	}

	public void SetIcon()
	{
		this.nodes["SPFaceIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(this.nowIdx, false);
	}

	public void SetGrade()
	{
		string gradeText = Global.Manager.UI.Data.Unit[this.nowIdx].Grade.ToString();
		this.nodes["LBGrade"].Label.text = gradeText;
	}

	public void SetCharName()
	{
		this.nodes["LBCharName"].Label.text = Global.Manager.UI.Data.Unit[this.nowIdx].Desc.Name;
	}

	/// <summary>
	/// Unowned characters show their dialogue line instead of the party button; owned members and
	/// the helper get the check mark with UI_Character_007.
	/// </summary>
	public void SetCharParty()
	{
		if (!Global.Manager.UI.Data.Unit[this.nowIdx].isHave)
		{
			this.nodes["GOCharScript"].GameObject.SetActive(true);
			this.nodes["GOPartyBtnGrp"].GameObject.SetActive(false);
			this.SetCharScprit();
		}
		else
		{
			this.nodes["GOCharScript"].GameObject.SetActive(false);
			this.nodes["GOPartyBtnGrp"].GameObject.SetActive(true);
			if (Global.Data.User.PC.ContainsKey(this.nowIdx) || (Global.Data.User.Helper != null && Global.Data.User.Helper.Idx == this.nowIdx))
			{
				this.nodes["LBPartyInfo"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_007"].Text;
				this.nodes["GOCheckIcon"].GameObject.SetActive(true);
			}
			else
			{
				this.nodes["GOCheckIcon"].GameObject.SetActive(false);
				// These party-full and planet-ban tests match the guards in ClickPartyBtn, so for
				// a non-member this text shows whenever pressing the button would do nothing.
				if (Global.Data.User.PC.Count >= Singleton<Table.Manager>.Inst.Reader.CONST["Char_Slot_Travel"].Value || (Global.Data.User.IsPlayingPlanet && PlanetUtil.IsBanDealerID(Global.Data.User.CurrentPlanetIndex, this.nowIdx)))
				{
					this.nodes["LBPartyInfo"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_023"].Text;
				}
				else
				{
					this.nodes["LBPartyInfo"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_008"].Text;
				}
			}
		}
	}

	private void SetCharScprit()
	{
		this.nodes["LBCharScript"].Label.text = Global.Manager.UI.Data.Unit[this.nowIdx].Desc.UI_Dialogue2;
	}

	/// <summary>
	/// All four button groups are hidden first so only the chosen one remains; an unowned character
	/// not for sale ends with none shown.
	/// </summary>
	public void SetGradeBtn()
	{
		this.nodes["GOBuyChar"].GameObject.SetActive(false);
		this.nodes["GOInactiveBtn"].GameObject.SetActive(false);
		this.nodes["GOActiveBtn"].GameObject.SetActive(false);
		this.nodes["GOBuyTrems"].GameObject.SetActive(false);
		if (!Global.Manager.UI.Data.Unit[this.nowIdx].isHave)
		{
			this.SetBuyTerms();
			return;
		}
		int grade = Global.Manager.UI.Data.Unit[this.nowIdx].Grade;
		// The cost is for the next grade; -1 means no cost is defined and is shown as "-". An
		// affordable cost enables the active button, and a higher one shows UI_Character_005. With
		// a cost of -1 and karma of 0 or more neither test passes, so the last branch shows
		// UI_ETC_065.
		BigInteger gradeCost = Singleton<Table.Manager>.Inst.GetGradeCost(grade + 1);
		string gradeCostText = (!(gradeCost == -1)) ? gradeCost.ToDisplay(false) : "-";
		this.nodes["LBGradeUpCost"].Label.text = gradeCostText;
		this.nodes["LBInactiveGradeUpCost"].Label.text = gradeCostText;
		if (gradeCost != -1 && gradeCost <= Global.Data.User.Assets[ASSET.KARMA].Value)
		{
			this.nodes["GOActiveBtn"].GameObject.SetActive(true);
		}
		else if (gradeCost > Global.Data.User.Assets[ASSET.KARMA].Value)
		{
			this.nodes["GOInactiveBtn"].GameObject.SetActive(true);
			this.nodes["LBInactiveTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_005"].Text;
		}
		else
		{
			this.nodes["GOInactiveBtn"].GameObject.SetActive(true);
			this.nodes["LBInactiveTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_065"].Text;
		}
	}

	private void SetBuyTerms()
	{
		if (Global.Manager.UI.Data.Unit[this.nowIdx].Desc.isSale < 1)
		{
			return;
		}
		this.nodes["GOBuyChar"].GameObject.SetActive(false);
		this.nodes["GOBuyTrems"].GameObject.SetActive(false);
		// Both the reborn count and the highest scenario stage must reach the unit's sale
		// conditions to show the buy button; otherwise the condition text is shown.
		if (Global.Data.User.ScenarioReborn.count >= Global.Manager.UI.Data.Unit[this.nowIdx].Desc.SaleCondition_Reborn && Global.Data.User.ScenarioMaxLv >= Global.Manager.UI.Data.Unit[this.nowIdx].Desc.SaleCondition_Stage)
		{
			this.nodes["GOBuyChar"].GameObject.SetActive(true);
		}
		else
		{
			this.nodes["GOBuyTrems"].GameObject.SetActive(true);
			this.nodes["LBBuyTermsInfo"].Label.text = Global.Manager.UI.Data.Unit[this.nowIdx].Desc.UI_SaleCondition;
		}
	}

	/// <summary>
	/// Once the party level is met, the karma-return group is shown for the helper, and for other
	/// owned characters only when they are outside the party and their grade is not 0.
	/// </summary>
	private void SetReturnKarma()
	{
		if (!Global.Manager.UI.Data.Unit[this.nowIdx].isHave)
		{
			this.nodes["GOSpiritGrp"].GameObject.SetActive(false);
			return;
		}
		int partyLv = Global.Data.User.PartyLv;
		int minPartyLv = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Karma_Init_Party_Level"].Value;
		if (partyLv < minPartyLv)
		{
			this.nodes["GOSpiritGrp"].GameObject.SetActive(false);
			return;
		}
		bool isInParty = Global.Data.User.PC.ContainsKey(this.nowIdx);
		bool isHelper = Global.Data.User.Helper != null && Global.Data.User.Helper.Idx == this.nowIdx;
		if (isHelper)
		{
			this.nodes["GOSpiritGrp"].GameObject.SetActive(true);
			return;
		}
		App.UI.Unit unit = Global.Manager.UI.Data.Unit[this.nowIdx];
		if (isInParty || unit.Grade == 0)
		{
			this.nodes["GOSpiritGrp"].GameObject.SetActive(false);
		}
		else
		{
			this.nodes["GOSpiritGrp"].GameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The costume mark needs an owned unit whose Base.Costume is nonzero.
	/// </summary>
	private void SetCostumeMark()
	{
		if (!Global.Manager.UI.Data.Unit[this.nowIdx].isHave)
		{
			this.nodes["GOCostumeAlam"].GameObject.SetActive(false);
			return;
		}
		if (Global.Manager.UI.Data.Unit[this.nowIdx].Base.Costume == 0)
		{
			this.nodes["GOCostumeAlam"].GameObject.SetActive(false);
			return;
		}
		this.nodes["GOCostumeAlam"].GameObject.SetActive(true);
	}

	/// <summary>
	/// The karma-return and face buttons are hooked only when their node has a UIButton. The
	/// buy-terms group opens the same panel as the buy button.
	/// </summary>
	private void SetEvent()
	{
		UIEventListener.Get(this.nodes["GOPartyBtnGrp"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickPartyBtn);
		UIEventListener.Get(this.nodes["GOBuyChar"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickCharBuyBtn);
		UIEventListener.Get(this.nodes["GOActiveBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.UpdateGrade);
		UIButton spiritButton = this.nodes["GOSpiritBtnGrp"].GameObject.GetComponent<UIButton>();
		if (spiritButton)
		{
			EventDelegate.Add(spiritButton.onClick, new EventDelegate.Callback(this.ClickReturnKarmaBtn));
		}
		UIButton faceIconButton = this.nodes["GOFaceIconGrp"].GameObject.GetComponent<UIButton>();
		if (faceIconButton)
		{
			EventDelegate.Add(faceIconButton.onClick, new EventDelegate.Callback(this.ClickCharInfoBtn));
		}
		UIEventListener.Get(this.nodes["GOBuyTrems"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickCharBuyBtn);
	}

	/// <summary>
	/// Guards, in order: the helper cannot be toggled, a character banned on the current planet
	/// cannot either, a non-member cannot join a full party, and the last member cannot leave. For
	/// example, with Char_Slot_Travel 3 and three members, only members can be toggled out.
	/// </summary>
	private void ClickPartyBtn(GameObject go)
	{
		bool isInParty = Global.Data.User.PC.ContainsKey(this.nowIdx);
		bool isHelper = Global.Data.User.Helper != null && Global.Data.User.Helper.Idx == this.nowIdx;
		if (isHelper)
		{
			return;
		}
		if (Global.Data.User.IsPlayingPlanet && PlanetUtil.IsBanDealerID(Global.Data.User.CurrentPlanetIndex, this.nowIdx))
		{
			return;
		}
		if (Global.Data.User.PC.Count >= Singleton<Table.Manager>.Inst.Reader.CONST["Char_Slot_Travel"].Value && !Global.Data.User.PC.ContainsKey(this.nowIdx))
		{
			return;
		}
		if (Global.Data.User.PC.Count <= 1 && Global.Data.User.PC.ContainsKey(this.nowIdx))
		{
			return;
		}
		if (isInParty || isHelper)
		{
			// Removing character 1015 while the time skill is active resets the speed skill. The
			// main panel's speed display is also refreshed if that panel is open.
			if (this.nowIdx.Equals(1015) && Global.Manager.Battle.Now.IsTimeSkill)
			{
				Global.Manager.UI.Data.GameSpeed.SpeedSkillReset();
				if (Global.Manager.UI.Panel.IsActive(UI_PANEL.MAIN_PANEL))
				{
					MainPanel mainPanel = (MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL];
					mainPanel.SetGameSpdData();
					mainPanel.ProcessGameSpdTimer();
				}
			}
			Global.Manager.UI.Data.Unit[this.nowIdx].SetOutPatry();
		}
		else
		{
			Global.Manager.UI.Data.Unit[this.nowIdx].SetInPatry();
		}
		// The party text, the icon list's party mark and the karma-return group are refreshed here
		// because each depends on membership. The cast requires the game info panel to be
		// registered.
		this.SetCharParty();
		this.nodes["GOPartyBtnGrp"].SoundPlay.OnApply();
		GameInfoPanel gameInfoPanel = (GameInfoPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GAME_INFO_PANEL];
		gameInfoPanel.charIcon.SetInParty(this.nowIdx);
		Global.Manager.UI.Panel.PartyFlags = true;
		this.SetReturnKarma();
	}

	private void ClickCharBuyBtn(GameObject go)
	{
		this.nodes["GOBuyChar"].SoundPlay.OnApply();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CHARACTER_INFO_PANEL, new object[]
		{
			this.nowIdx
		});
	}

	private void UpdateGrade(GameObject go)
	{
		this.nodes["GOActiveBtn"].SoundPlay.OnApply();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GRADE_UP_PANEL, new object[]
		{
			this.nowIdx
		});
	}

	/// <summary>
	/// Checks ownership, party level and membership again before opening the return panel with
	/// nowIdx.
	/// </summary>
	private void ClickReturnKarmaBtn()
	{
		if (!Global.Manager.UI.Data.Unit[this.nowIdx].isHave)
		{
			return;
		}
		int partyLv = Global.Data.User.PartyLv;
		int minPartyLv = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Karma_Init_Party_Level"].Value;
		if (partyLv < minPartyLv)
		{
			return;
		}
		bool isInParty = Global.Data.User.PC.ContainsKey(this.nowIdx);
		if (isInParty)
		{
			return;
		}
		this.nodes["GOSpiritBtnGrp"].SoundPlay.OnApply();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.RETURN_KARMA_PANEL, new object[]
		{
			this.nowIdx
		});
	}

	private void ClickCharInfoBtn()
	{
		this.nodes["GOSpiritBtnGrp"].SoundPlay.OnApply();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CHARACTER_INFO_PANEL, new object[]
		{
			this.nowIdx
		});
	}
}
