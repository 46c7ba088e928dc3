/*
 * Shows a blocking message whose text comes from data[1], offering only an inquiry action or
 * quitting the application.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BlockPanel : TSBasePanel {
	private Dictionary<string, App.UI.UnityNode> nodes;

	public BlockPanel() {
	}

	public override void Init(App.Enum.UI_PANEL panel, params object[] data) {
		// Child nodes are gathered once per instance, before base.Init. Later Inits reuse them and
		// just overwrite the message and the click handlers.
		if (this.nodes == null) {
			this.nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
		}
		
		base.Init(panel, data);

		this.SetMsg((string)data[1]);
		this.SetEvent();
	}

	private void SetEvent() {
		UIEventListener.Get(this.nodes["GOConfirmBtn"].GameObject).onClick = this.ClickQuitBtn;
		UIEventListener.Get(this.nodes["GOInquiryBtn"].GameObject).onClick = this.ClickInquiryBtn;
	}

	private void SetMsg(string msg) {
		this.nodes["LBMsg"].Label.text = msg;
	}

	private void ClickInquiryBtn(GameObject go) {
		Global.Manager.UI.Util.InitInquiry();	
	}

	private void ClickQuitBtn(GameObject go) {
		Application.Quit();
	}
}
