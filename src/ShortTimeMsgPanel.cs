/*
 * Shows the string passed as data[0] and closes the panel itself 1.5 seconds later through a
 * coroutine; each Init starts another timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using App;
using App.Enum;
using App.UI;
using App.Net;

public class ShortTimeMsgPanel : TSBasePanel
{
	// Objects
	private Dictionary<string, UnityNode> nodes = null;

	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		if (null == nodes)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		}

		nodes["LBMsg"].Label.text = (string)data[0];

		StartCoroutine(CREndPanel());
	}

	IEnumerator CREndPanel()
	{
		yield return new WaitForSeconds(1.5f);
		EndPanel();
	}
}
