/*
 * Pause dialog with continue and quit. Init takes two callbacks from data, and each button runs
 * its callback when set, then closes the panel.
 */
using UnityEngine;
using System;
using TBL;
using TBL.Data;
using App.Enum;
using App.Net;

public class DefenseBattlePausePanel : TSBasePanel {
	
	#region [Variable]
	
	
	//  UI
	[SerializeField] UIButton buttonContinue = null;
	[SerializeField] UIButton buttonQuit = null;
	
	
	
	private int isInit = 0;
	
	private Action onContinue;
	private Action onQuit;
	
	#endregion
	
	
	#region [Function]
	public override void Init(UI_PANEL panel, params object[] data) {
		base.Init(panel, data);
		
		if(0 == isInit) {
			isInit = 1;
			SetEvents();
		}
		
		// data must hold at least two entries, each an Action or null, or the cast or the indexing
		// throws.
		onContinue = (Action)data[0];
		onQuit = (Action)data[1];
	}
	
	
	///<summary>이벤트 등록</summary>
	private void SetEvents() {
		EventDelegate.Add(buttonContinue.onClick, OnClickButtonContinue);
		EventDelegate.Add(buttonQuit.onClick, OnClickButtonQuit);
	}
	
	
	///<summary>계속하기</summary>
	public void OnClickButtonContinue() {
		if (onContinue != null)
			onContinue();
		
		EndPanel();
	}
	
	
	///<summary>나가기</summary>
	private void OnClickButtonQuit() {
		if (onQuit != null)
			onQuit();
		
		EndPanel();
	}
	
	#endregion
}
