/*
 * Draws one row of the raid result's top-damage list: the character icon and name, a rank caption,
 * the damage figure, and a slider showing that damage against the total. Init caches the node map
 * and stores every value the setters read, so it must run before them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Utils;
using Core.BigInt;
using static Global;
using App.UI;
using App.Game;
using Spine;
using Spine.Unity;
using Table;
using TBL;
using TBL.Data;
using DG.Tweening;

public class RaidResultDamageItem : MonoBehaviour
{
	private Dictionary<string, UnityNode> nodes;

	private int charIdx;

	private int rank;

	private BigInteger charDamage;

	private BigInteger totalDamage;

	private int bossLevel;

	public void Init(int charIdx, int rank, BigInteger charDamage, BigInteger totalDamage, int bossLevel = 0)
	{
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(base.transform);
		}
		this.charIdx = charIdx;
		this.rank = rank;
		this.charDamage = charDamage;
		this.totalDamage = totalDamage;
		this.bossLevel = bossLevel;
		SetCharInfo();
		SetRank();
		SetDamage();
	}

	/// <summary>
	/// CharIconItem wraps the row's party-item object and fills it from the same character index
	/// that is used to look up the name.
	/// </summary>
	private void SetCharInfo()
	{
		CharIconItem charIconItem = new CharIconItem(nodes["GORaidPartyItem"].GameObject);
		charIconItem.Init(charIdx);
		nodes["LBCharName"].Label.text = Singleton<Table.Manager>.Inst.Reader.Character[charIdx].Name;
	}

	private void SetRank()
	{
		string rankText = string.Empty;
		// Only ranks 1, 2 and 3 have captions; any other rank leaves the label empty.
		switch (rank)
		{
		case 1:
			rankText = Global.Manager.UI.Util.UIText("UI_RAID_21");
			break;
		case 2:
			rankText = Global.Manager.UI.Util.UIText("UI_RAID_22");
			break;
		case 3:
			rankText = Global.Manager.UI.Util.UIText("UI_RAID_23");
			break;
		}
		nodes["LBRank"].Label.text = rankText;
	}

	private void SetDamage()
	{
		nodes["LBDealNum"].Label.text = charDamage.ToDisplay();
		UISlider damageSlider = nodes["GOSlider"].GameObject.GetComponent<UISlider>();
		// A positive boss level switches the fill to MonsterUtil's HP-rate formula after capping
		// the character's damage at the total. With the default level of 0 the fill is the plain
		// ratio, so 250 out of 1000 gives 0.25.
		if (bossLevel > 0)
		{
			if (charDamage > totalDamage)
			{
				charDamage = totalDamage;
			}
			double monsterHPRate = MonsterUtil.GetMonsterHPRate(charDamage, totalDamage, bossLevel);
			damageSlider.value = (float)monsterHPRate;
		}
		else
		{
			// Both BigIntegers are converted to double through their string form before the
			// division.
			double charDamageValue = Convert.ToDouble(charDamage.ToString());
			double totalDamageValue = Convert.ToDouble(totalDamage.ToString());
			double value = charDamageValue / totalDamageValue;
			damageSlider.value = (float)value;
		}
	}
}
