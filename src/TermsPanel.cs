/*
 * Gates entry to the game on two agreement checkboxes. Confirm is wired and uncovered only while
 * both are ticked. Confirming sends the push key and loads the Goodnight scene or the stage scene
 * depending on Sleep.state. The info buttons open per-language links, the click handlers are wired
 * once, and the check state resets on every Init.
 */
using System.Collections.Generic;

using UnityEngine;

using App;
using App.Enum;
using App.Net;
using App.UI;

using Core;
using Core.Utils;

using TBL.Data;

public class TermsPanel : TSBasePanel
{
	#region - Variable -
	// Objects
	private Dictionary<string, UnityNode> nodes = null;

	// Local Variable
	private bool terms1 = false;
	private bool terms2 = false;
    #endregion

    #region - Override Function
    public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
			SetEvent();
		}
		
		SetData();
	}
	#endregion

	#region - Init -
	void SetData()
	{
		nodes["GOTerms1Chk"].GameObject.SetActive(false);
		nodes["GOTerms2Chk"].GameObject.SetActive(false);
		terms1 = false;
		terms2 = false;
		// Confirm has no handler until both boxes are ticked.
		UIEventListener.Get(nodes["GOConfirmBtn"].GameObject).onClick = null;
		nodes["SPConfirmCover"].GameObject.SetActive(true);
	}

	void SetEvent()
	{
		UIEventListener.Get(nodes["GOTerms1ChkBtnGrp"].GameObject).onClick = ClickTermsChk;
		UIEventListener.Get(nodes["GOTerms2ChkBtnGrp"].GameObject).onClick = ClickTermsChk;
		UIEventListener.Get(nodes["GOTerms1InfoBtnGrp"].GameObject).onClick = ClickTermsInfo;
		UIEventListener.Get(nodes["GOTerms2InfoBtnGrp"].GameObject).onClick = ClickTermsInfo;
	}
	#endregion

	#region - UI Click Func -
	void ClickTermsChk(GameObject go)
	{
		string chk = string.Empty;

		switch (go.name)
		{
			case "GOTerms1ChkBtnGrp":
				chk = "GOTerms1Chk";
				// The flags are reset in SetData together with the checkmarks, which always
				// start hidden.
				terms1 = terms1 ? false : true;
				break;

			case "GOTerms2ChkBtnGrp":
				chk = "GOTerms2Chk";
				terms2 = terms2 ? false : true;
				break;
		}

		// The checkmark toggles on its own active state, which matches the flag because both start
		// off.
		if (nodes[chk].GameObject.activeSelf)
			nodes[chk].GameObject.SetActive(false);
		else
			nodes[chk].GameObject.SetActive(true);

		// Both flags must be true for confirm to be wired and its cover removed; unticking either
		// removes them again.
		if (terms1 && terms2)
		{
			UIEventListener.Get(nodes["GOConfirmBtn"].GameObject).onClick = ClickConfirm;
			nodes["SPConfirmCover"].GameObject.SetActive(false);
		}
		else
		{
			UIEventListener.Get(nodes["GOConfirmBtn"].GameObject).onClick = null;
			nodes["SPConfirmCover"].GameObject.SetActive(true);
		}
	}

	void ClickTermsInfo(GameObject go)
	{
		// The link row is chosen by the current language setting.
		CLanguage _it = Singleton<Table.Manager>.Inst.Reader.Language[Global.Info.Language];

		switch (go.name)
		{
			case "GOTerms1InfoBtnGrp":
				Application.OpenURL(_it.Trems1);
				break;

			case "GOTerms2InfoBtnGrp":
				Application.OpenURL(_it.Trems2);
				break;
		}
	}

	void ClickConfirm(GameObject go)
	{
		// The push-key request is sent with no callback, and the scene change does not wait for
		// it.
		Singleton<ApiTrans>.Inst.Push(new PushKeySet.Req(Global.Info.PushKey), null);

		// A sleep state of 1 loads the Goodnight scene; any other value loads the stage scene.
		if (Global.Data.User.Sleep.state == 1)
		{
			Global.Manager.UI.Panel.LoadScene("Goodnight", false);
		}
		else
		{
			Global.Manager.UI.Panel.LoadStageScene(false);
		}
	}
	#endregion
}
