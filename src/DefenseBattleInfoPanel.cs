/*
 * Pages through a fixed list of five text keys. The panel shows the localized text for the current
 * index, and the next button advances it.
 */
using System;
using System.Collections.Generic;
using static Global;
using UnityEngine;

public class DefenseBattleInfoPanel : TSBasePanel
{
	#region Inspector
	[SerializeField]
	private UIButton						buttonClose;
	[SerializeField]
	private UIButton						buttonNext;
	[SerializeField]
	private UILabel							labelDesc;
	#endregion
	
	private int								isInit								= 0;
	/// <summary>
	/// Not reset in Init, so reopening the panel shows the page last viewed.
	/// </summary>
	private int								descOrder							= 0;
	private List<string>					descList							= new()
	{
		"UI_DefMod_025", "UI_DefMod_026", "UI_DefMod_027", "UI_DefMod_028", "UI_DefMod_029"
	};
	
	public override void Init(App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		
		if(isInit.Equals(0))
		{
			isInit									= 1;
			SetEvents();
		}
		
		labelDesc.text								= Global.Manager.UI.Util.UIText(descList[descOrder]);
	}
	
	private void SetEvents()
	{
		EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
		EventDelegate.Add(buttonNext.onClick, OnClickButtonNext);
	}
	
	private void OnClickButtonClose()
	{
		EndPanel();
	}
	
	private void OnClickButtonNext()
	{
		// Wraps from the last key back to the first: index 4 advances to 5, which equals the
		// count, so it becomes 0.
		if(++descOrder >= descList.Count)
		{
			descOrder								= 0;
		}
		
		labelDesc.text								= Global.Manager.UI.Util.UIText(descList[descOrder]);
	}
}
