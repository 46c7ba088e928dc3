/*
 * Drives one main-menu entry button. Init fills the icon, the name and the hint text for a
 * MENU_ORDER value, then uses user progress and table constants to decide whether a disabled cover
 * sits over the button. The click is routed by that cover. While the cover is shown, a speech
 * bubble with the hint appears for two seconds, after any other bubbles on the main panel are
 * closed. Otherwise the callback passed to Init runs. Init must run before the button is used,
 * since it stores the callback and also wires the click handler.
 */
using System.Collections;
using Core.Utils;
using Table;
using UnityEngine;

public class MainPanelMenuButton : MonoBehaviour 
{
	[SerializeField] 
	private GameObject disabledCover; 

	[SerializeField] 
	private GameObject speechBubble;
	
	[SerializeField] 
	private UILabel speechBubbleLabel;
	
	[SerializeField] 
	private UISprite menuIcon;
	
	[SerializeField] 
	private UILabel menuNameLabel;

	[SerializeField] 
	private UIButton button;

	private System.Action callback;
	
	/// <summary>
	/// Init can be called again on the same button, so the bubble and the cover are reset first and
	/// no earlier state carries over. callback may stay null, and then a click on an unlocked
	/// button does nothing.
	/// </summary>
	public void Init(MainPanel.MENU_ORDER menu, System.Action callback = null)
	{
		if (null != speechBubble)
		{
			speechBubble.SetActive(false);
		}

		if (null != disabledCover)
		{
			disabledCover.SetActive(false);
		}
		
		this.callback = callback;

		switch (menu)
		{
		case MainPanel.MENU_ORDER.Pet:
			// 팻
			menuIcon.spriteName = "icon_go_pet01";
			menuNameLabel.text = Global.Manager.UI.Util.UIText("UI_Pet");
			break;
		case MainPanel.MENU_ORDER.Dungeon:
			// 던전
			menuIcon.spriteName = "icon_go_dugeon01";
			menuNameLabel.text = Global.Manager.UI.Util.UIText("UI_Menu_3");
			speechBubbleLabel.text =  Global.Manager.UI.Util.UIText("UI_TEXT_TUTO_2");
			break;
		case MainPanel.MENU_ORDER.PvP:
			// 콜로세움
			menuIcon.spriteName = "icon_go_pvp01";
			menuNameLabel.text = Global.Manager.UI.Util.UIText("UI_Menu_1");
			speechBubbleLabel.text = Global.Manager.UI.Util.UIText("UI_TEXT_TUTO_1");
			break;
		case MainPanel.MENU_ORDER.CapsuleKingdom:
			// 캡슐캉
			menuIcon.spriteName = "icon_go_capsule01";
			menuNameLabel.text = Global.Manager.UI.Util.UIText("UI_Menu_2");
			speechBubbleLabel.text = Global.Manager.UI.Util.UIText("UI_TEXT_TUTO_4");
			break;
		case MainPanel.MENU_ORDER.Planet:
			// 행성 모험
			menuIcon.spriteName = "icon_planet";
			menuNameLabel.text = Global.Manager.UI.Util.UIText("UI_Planet");
			speechBubbleLabel.text =  Global.Manager.UI.Util.UIText("UI_TEXT_TUTO_3"); 
			break;
		// This case leaves menuIcon.spriteName untouched, so the icon set on the prefab stays.
		case MainPanel.MENU_ORDER.DefenseBattle:
			// 데미지 디펜스
			menuNameLabel.text = Global.Manager.UI.Util.UIText("UI_DefMod_001");
			// The hint shows the required party level from the same CONST entry that SetDisabled
			// compares against, so the text and the lock agree.
			speechBubbleLabel.text = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_002"), (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_EnterForReqLv"].Value);
			break;
		}
		
		SetDisabled(menu);
		
		// EventDelegate.Set replaces the onClick list instead of appending to it, so repeated Init
		// calls still leave one handler.
		EventDelegate.Set(button.onClick, OnClickButton);
	}

	private void OnDisable()
	{
		StopCoroutine(WaitAndHideSpeechBubble());
	}

	/// <summary>
	/// Each case shows the cover while that menu is locked. Pet has no case, so its cover stays
	/// hidden as Init left it, and a button without a cover object is never locked.
	/// </summary>
	private void SetDisabled(MainPanel.MENU_ORDER menu)
	{
		if (null == disabledCover)
		{
			return;
		}
		
		switch (menu)
		{
		case MainPanel.MENU_ORDER.Dungeon:
			// 던전
			disabledCover.SetActive(0 < Global.Data.User.ScenarioReborn.count ? false : true);
			break;
		case MainPanel.MENU_ORDER.PvP:
			// 콜로세움
			disabledCover.SetActive(true);
			if (null != Global.Data.User.PvP && Global.Data.User.PvP.league != 0)
			{
				disabledCover.SetActive(false);
			}
			break;
		case MainPanel.MENU_ORDER.CapsuleKingdom:
			// 캡슐왕국
			disabledCover.SetActive(true);
			// Example: with KingdomOpenLevel 20, party level 20 unlocks the menu and party level
			// 19 keeps it locked.
			if (Global.Data.User.PartyLv >= Singleton<Table.Manager>.Inst.Reader.CONST["KingdomOpenLevel"].Value)
			{
				disabledCover.SetActive(false);
			}
			break;
		case MainPanel.MENU_ORDER.Planet:
			// 행성 모험
			disabledCover.SetActive(true);
			// Unlocks only when the content is unlocked and no planet run is in progress.
			if (PlanetUtil.IsContentsUnlocked() && !Global.Data.User.IsPlayingPlanet)
			{
				disabledCover.SetActive(false);
			}
			break; 
		case MainPanel.MENU_ORDER.DefenseBattle:
			// 데미지 디펜스 
			disabledCover.SetActive(Global.Data.User.PartyLv < (int)Singleton<Table.Manager>.Inst.Reader.CONST["Mine_EnterForReqLv"].Value);
			break;
		}
	}

	/// <summary>
	/// The cover's active flag is the lock state. Without a cover object a click does nothing, and
	/// the callback does not run either.
	/// </summary>
	private void OnClickButton()
	{
		if (null == disabledCover)
		{
			return;
		}
		
		if (disabledCover.activeSelf)
		{
			ShowGuideText();
		}
		else
		{
			if (null != callback)
			{
				callback();
			}
		}
	}
	
	private void ShowGuideText()
	{
		if (null == speechBubble)
		{
			return;
		}
		
		// Other buttons' bubbles are closed only when IsActivePanel returns something other than
		// the enum's default value for the main panel.
		if (default(App.Enum.UI_PANEL) != Global.Manager.UI.Panel.IsActivePanel(App.Enum.UI_PANEL.MAIN_PANEL))
		{
			MainPanel mainPanel = Global.Manager.UI.Panel.loadedPanel[App.Enum.UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>();
			if (mainPanel)
			{
				mainPanel.CloseMenuGuideTextSpeechBubbles();
			}
		}
		
		speechBubble.SetActive(true);
		StartCoroutine(WaitAndHideSpeechBubble());
	}
	
	/// <summary>
	/// Hides the bubble two seconds after ShowGuideText started this coroutine.
	/// </summary>
	private IEnumerator WaitAndHideSpeechBubble()
	{
		yield return new WaitForSeconds(2f);
		speechBubble.SetActive(false);
	}

	/// <summary>
	/// Public so that other code can hide the bubble at once. A missing bubble object makes this a
	/// no-op.
	/// </summary>
	public void HideGuideText()
	{
		if (null == speechBubble)
		{
			return;
		}
		
		StopCoroutine(WaitAndHideSpeechBubble());
		speechBubble.SetActive(false);
	}
}
