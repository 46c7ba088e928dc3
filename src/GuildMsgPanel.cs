/*
 * Runs the panel where a guild message is written and sent. The first Init builds the node map and
 * hooks the change handlers for the content and title inputs and the close and send buttons; every
 * Init clears both inputs and shows the placeholders. Edits update the character count, hide
 * placeholders and keep SPCoverBg shown while the title or body label is empty. Send passes both
 * labels to Guild.SendInbox, then closes the panel on success or shows an error popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Table;
using App.UI;
using App.Enum;
using Core.Utils;

public class GuildMsgPanel : TSBasePanel {

	private Dictionary<string, UnityNode> nodes;

	public UIInput ContextInput;
	public UILabel CountLabel;

	public override void Init(UI_PANEL panel, params object[] data)
	{
		// Handlers are added only on the first Init, so reopening the panel does not stack
		// duplicate delegates.
		if (nodes == null) {
			nodes = Global.Manager.UI.Util.GetAllChild (this.mainPanel.transform);

			ContextInput.onChange.Add (new EventDelegate (OnChange));

			var titleInput = nodes ["GOTitleInput"].GameObject.GetComponent<UIInput> ();
			titleInput.onChange.Add (new EventDelegate (OnChangeTitle));
			SetEvent ();
		}

		// Runs on every open, before base.Init, so each open starts from empty inputs.
		SetData ();

		base.Init(panel, data);
	}

	void SetData()
	{
		SetInfoData ();
	}

	void SetEvent()
	{
		UIEventListener.Get (nodes ["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
		UIEventListener.Get (nodes ["GOSendBtn"].GameObject).onClick = ClickSendBtn;
	}

	void SetInfoData()
	{
		// 입력 내용 초기화
		nodes ["LBMsgTitle"].Label.text = string.Empty;
		nodes ["LBMsgContext"].Label.text = string.Empty;

		nodes ["LBMsgTitleDefualt"].GameObject.SetActive (true);
		nodes ["LBMsgContextDefault"].GameObject.SetActive (true);

		nodes ["LBMsgTitleDefualt"].Label.text = Singleton<Manager> .Inst.Reader.UIText["UI_GUILD_053"].Text;
		nodes ["LBMsgContextDefault"].Label.text = Singleton<Manager> .Inst.Reader.UIText["UI_GUILD_054"].Text;
		
		// 인풋 초기화
		nodes ["GOContextInput"].transform.GetComponent<UIInput> ().value = string.Empty;
		nodes ["GOTitleInput"].transform.GetComponent<UIInput> ().value = string.Empty;
		nodes ["LBMsgTitleDefualt"].GameObject.SetActive (true);
		nodes ["LBMsgContextDefault"].GameObject.SetActive (true);

		// The cover is shown again because both inputs are now empty.
		nodes ["SPCoverBg "].GameObject.SetActive (true);
	}

	void OnChange()
	{
		// Shows the content length over 200 followed by the UI_ETC_239 text, e.g. 12 characters
		// gives "12 / 200" plus that text.
		CountLabel.text = ContextInput.value.Length + " / 200" + Global.Manager.UI.Util.UIText("UI_ETC_239");

		string title = nodes["LBMsgTitle"].Label.text;
		string context = nodes["LBMsgContext"].Label.text;

		// The cover state reads the title and body labels, not the input values.
		if (string.IsNullOrEmpty (title) || string.IsNullOrEmpty (context)) {
			nodes ["SPCoverBg "].GameObject.SetActive (true);
		} else {
			nodes ["SPCoverBg "].GameObject.SetActive (false);
		}

		// Any content change hides the placeholder, even one that clears the text back to empty.
		nodes ["LBMsgContextDefault"].GameObject.SetActive (false);
	}

	void OnChangeTitle()
	{
		string title = nodes["LBMsgTitle"].Label.text;
		string context = nodes["LBMsgContext"].Label.text;

		if (string.IsNullOrEmpty (title) || string.IsNullOrEmpty (context)) {
			nodes ["SPCoverBg "].GameObject.SetActive (true);
		} else {
			nodes ["SPCoverBg "].GameObject.SetActive (false);
		}

		nodes ["LBMsgTitleDefualt"].GameObject.SetActive (false);
	}

	void ClickSendBtn(GameObject go)
	{
		string title = nodes["LBMsgTitle"].Label.text;
		string context = nodes["LBMsgContext"].Label.text;

		// Sending is ignored while either label is empty, the same condition that shows the cover.
		if (string.IsNullOrEmpty (title) || string.IsNullOrEmpty (context)) {
			return;
		}
		
		// 메일보내주자
		Global.Data.Guild.SendInbox (title, context, RecvSendMail);
	}

	void RecvSendMail(Exception ex, App.Net.ReqBase req)
	{
		if (ex != null)
		{
			// The exception message is used as the UI text key for the popup body; on success the
			// panel closes.
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
		}
		else
		{
			EndPanel ();
		}
	}
}
