/*
 * Base component for next-stage items. NextAutoTime caches child nodes on its first call, then
 * runs a countdown that pulses the counter each second and loads the Dungeon scene when the count
 * reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

using static Global;
using App.UI;
using Core;
using Core.Utils;
using App.Enum;
using TBL;
using TBL.Data;

public class DgForkNextItemBase : MonoBehaviour
{
	protected Dictionary<string, UnityNode> nodes;

	// Function
	//===============================================================================================
	public void NextAutoTime()
	{
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		}

		StartCoroutine(NextTime());
	}

	private System.Collections.IEnumerator NextTime()
	{
		// Each loop pass lasts one second, split into two 0.5 s halves. Starting from 5, the
		// digits 5 to 1 show and the scene loads after five seconds.
		int time = 5;
		nodes["GOCounterGrp"].GameObject.SetActive(true);

		while (true)
		{
			nodes["LBNumber"].Label.text = time.ToString();
			nodes["LBNumber"].Label.fontSize = 72;
			nodes["SPBg"].Sprite.color = new Color32(255, 255, 255, 180);

			yield return new WaitForSeconds(0.5f);

			nodes["LBNumber"].Label.text = time.ToString();
			nodes["LBNumber"].Label.fontSize = 60;
			nodes["SPBg"].Sprite.color = new Color32(255, 255, 255, 0);

			yield return new WaitForSeconds(0.5f);

			time--;

			// The check comes after the decrement, so 0 is never displayed.
			if (0 == time)
			{
				nodes["GOCounterGrp"].GameObject.SetActive(false);
				Global.Manager.UI.Panel.LoadScene("Dungeon", false);
				break;
			}
		}
	}
}
