/*
 * Drives the raid battle HUD: the party roster, the boss name, level and HP, the remaining time
 * and the rage gauge. Init builds the nodes and spawns the game speed button once, then reads the
 * rage segment count from CONST. It then registers the RaidTimer coroutine and looks up the table
 * row for the user's raid index. From that row it derives the boss's maximum HP and fills the
 * static info. RaidTimer refreshes the rage, timer and HP displays every 0.1 s while a battle
 * exists. SetDeadPC and SetBattleEnterPc pass character events on to every roster item.
 */
using System;
using System.Collections.Generic;
using Core.BigInt;
using App.UI;
using App.Game;
using App.Enum;
using Core.Utils;
using UnityEngine;
using Table;
using UnityEngine.Serialization;

public class RaidMainPanel : BasePanel
{
	private Dictionary<string, UnityNode> nodes;

	private List<GameObject> charItem;

	private GameObject gameSpd;

	private TBL.Data.CGuild_Raid raidTableInfo;

	/// <summary>
	/// Boss maximum HP as the monster's table HP times the raid's HPRate, for example 1000 × 2.5 =
	/// 2500.
	/// </summary>
	private double bossHpMaxValue;

	private int nowRaidIdx;
	/// <summary>
	/// Number of rage segments; SetRageInfo expects nodes SPCharingFront_1 and SPCharingIcon_1 up
	/// to this count.
	/// </summary>
	private int gageMax;

	public RaidMainPanel()
	{
	}

	public GameObject leftAnchorPivotObject;

	public override void Init(App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
			charItem = new List<GameObject>();
			SetBasePrefab();
		}

		gageMax = (int)Singleton<Manager>.Inst.Reader.CONST["Raid_Rage_Count"].Value;

		Global.Manager.UI.Panel.CoroutineManager.Add("RaidMainPanel_Timer", RaidTimer());

		nowRaidIdx = Global.Data.User.RaidIndex;
		raidTableInfo = Singleton<Manager>.Inst.Reader.Guild_Raid[nowRaidIdx];
		var monsterInfo = Singleton<Manager>.Inst.Reader.Monster[raidTableInfo.BossID];
		// Both factors are cast to double before multiplying, so a fractional HPRate is kept.
		bossHpMaxValue = (double)monsterInfo.HP * (double)raidTableInfo.HPRate;

		SetData();
		SetScreenResolution();
	}

	protected override void SetBasePrefab()
	{
		base.SetBasePrefab();

		Transform gameSpdTrm = nodes["GOGameSpdGrp"].transform;
		gameSpd = Global.Manager.Resource.LoadUiResource("UI/Button/GameSpd");
		Global.Manager.UI.Util.SetChild(gameSpdTrm.gameObject, gameSpd);
	}

	private void SetData()
	{
		SetAccountInfo();

		SetPartyPrefabItem();
		SetAccountInfo();

		UpdateGameSpdIcon();

		SetBossInfo();
	}

	private void SetAccountInfo()
	{
		nodes["SPAccountIcon"].Sprite.spriteName = Global.Manager.UI.Data.GetAccountIcon();
		nodes["SPAccountBg"].Sprite.spriteName = Global.Manager.UI.Data.GetAccountBg();

		nodes["LBPartyLv"].Label.text = Global.Data.User.PartyLv.ToString();
	}

	public void UpdateGameSpdIcon()
	{
		gameSpd.GetComponent<GameSpdBtn>().ResetGameSpeed();
	}

	private void SetBossInfo()
	{
		var monster = Singleton<Manager>.Inst.Reader.Monster[raidTableInfo.BossID];

		nodes["LBBossName"].Label.text = monster.Name;
		nodes["SPBossIcon"].Sprite.spriteName = raidTableInfo.CharacterIcon;

		string textKey = string.Empty;
		// Raid levels 1 to 3 each have their own text, and any other level falls back to
		// UI_RAID_08.
		switch (raidTableInfo.RaidLevel)
		{
			case 1:
				textKey = Global.Manager.UI.Util.UIText("UI_RAID_05");
				break;
			case 2:
				textKey = Global.Manager.UI.Util.UIText("UI_RAID_06");
				break;
			case 3:
				textKey = Global.Manager.UI.Util.UIText("UI_RAID_07");
				break;
			default:
				textKey = Global.Manager.UI.Util.UIText("UI_RAID_08");
				break;
		}
		nodes["LBBossNum"].Label.text = textKey;

		SetBossHp();
	}

	private void SetBossHp()
	{
		var raid = (App.Game.Raid)Global.Manager.Battle.Now;

		// Outside the BATTLE state the HP bar and label keep their previous values.
		if (raid.State != STAGE_STATE.BATTLE)
			return;

		BigInteger maxHpValue = new BigInteger((BigInteger)bossHpMaxValue);
		BigInteger nowHpValue = raid.GetBossHp();

		double currentValue = bossHpMaxValue;
		double nowHpDoubleValue = Convert.ToDouble(nowHpValue.ToString());
		// The current HP goes through its string form into a double and is divided by the table
		// maximum, for example 1250 / 2500 = 0.5, which shows as "50.00 %".
		double SliderValue = nowHpDoubleValue / currentValue;

		nodes["GOBossHP"].GameObject.GetComponent<UISlider>().value = (float)SliderValue;

		string sliderValue = (SliderValue * 100d).ToString("0.00");
		nodes["LBHPNum"].Label.text = nowHpValue.ToDisplay(false) + " / " + maxHpValue.ToDisplay(false) + " ( " + sliderValue + " % )";
	}

	private void SetPartyPrefabItem()
	{
		var limitCount = 10;
		// Ten roster items are added whenever the pool holds fewer than ten.
		if (charItem.Count < limitCount)
		{
			for (int i = 0; i < limitCount; i++)
			{
				GameObject go = Global.Manager.Resource.LoadUiResource("UI/Raid/RaidCharItem");
				Global.Manager.UI.Util.SetChild(nodes["GOPartyGrp"].GameObject, go);
				charItem.Add(go);
			}
		}

		// Standby characters fill the first slots; main-party characters start at the slot index
		// equal to the standby count.
		SetSubPartyItem();
		SetMainPartyItem();

		var nowSetPartyCount = Global.Data.User.RaidJoins[raidTableInfo.Index].join.Count
			+ Global.Data.User.RaidJoins[raidTableInfo.Index].standBy.Count;

		// Slots beyond the join count plus the standby count are hidden before the grid is laid
		// out again.
		for (int i = nowSetPartyCount; i < charItem.Count; i++)
		{
			charItem[i].SetActive(false);
		}
		nodes["GOPartyGrp"].Grid.Reposition();
	}

	public void SetDeadPC(int charIdx)
	{
		for (int i = 0; i < charItem.Count; i++)
		{
			RaidCharItem item = charItem[i].GetComponent<RaidCharItem>();
			if (item)
			{
				item.DeadPc(charIdx);
			}
		}
	}

	public void SetBattleEnterPc(int charIdx)
	{
		for (int i = 0; i < charItem.Count; i++)
		{
			RaidCharItem item = charItem[i].GetComponent<RaidCharItem>();
			if (item)
			{
				item.BattleEnterPC(charIdx);
			}
		}
	}

	private void SetMainPartyItem()
	{
		var idEnumerator = Global.Manager.UI.Data.SortedCharInven.GetEnumerator();
		var standBy = Global.Data.User.RaidJoins[raidTableInfo.Index].join;
		var count = Global.Data.User.RaidJoins[raidTableInfo.Index].standBy.Count;
		while (idEnumerator.MoveNext())
		{
			var idx = idEnumerator.Current;
			if (idx == 0)
				continue;

			// On an int list Find returns 0 when nothing matches, so a result of 0 means the id is
			// not in the join list and is skipped; shown ids follow SortedCharInven's order.
			var findIdx = standBy.Find(x => x == idx);
			if (findIdx == 0)
				continue;

			var item = charItem[count].GetComponent<RaidCharItem>();
			item.Init(Global.Manager.UI.Data.Unit[idx], true, -1);
			charItem[count].name = idx.ToString();
			++count;
		}
		idEnumerator.Dispose();
	}

	private void SetSubPartyItem()
	{
		var standBy = Global.Data.User.RaidJoins[raidTableInfo.Index].standBy;
		// Standby ids are read in reverse: iteration i reads standBy[Count-1-i] and passes
		// length+1 to Init. Zero ids still use up a position, and any exception is swallowed.
		var length = standBy.Count - 1;
		for (int i = 0; i < standBy.Count; i++)
		{
			var idx = standBy[length];
			try
			{
				var item = charItem[i].GetComponent<RaidCharItem>();
				if (idx == 0)
				{
					--length;
					continue;
				}

				item.Init(Global.Manager.UI.Data.Unit[idx], false, length + 1);
				charItem[length].name = idx.ToString();
				--length;
			}
			catch (Exception)
			{
			}
		}
	}

	private void SetTimer()
	{
		if (nodes == null)
			return;

		var raid = (App.Game.Raid)Global.Manager.Battle.Now;
		nodes["LBTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString((long)raid.RemainTime, 2);
	}

	private void SetRageInfo(int count, float RageGuage)
	{
		for (int i = 1; i <= this.gageMax; i++)
		{
			string keyFront = "SPCharingFront_" + i;
			string keyIcon = "SPCharingIcon_" + i;
			// Segments up to count are full and show their icon, and the next segment fills to
			// RageGuage / 100. For example, count 2 with gauge 40 gives two full segments, a third
			// at 0.4 and the rest empty.
			if (i <= count)
			{
				nodes[keyFront].Sprite.fillAmount = 1f;
				nodes[keyIcon].GameObject.SetActive(true);
			}
			else
			{
				nodes[keyIcon].GameObject.SetActive(false);
				nodes[keyFront].Sprite.fillAmount = 0f;
				if (i == count + 1)
					nodes[keyFront].Sprite.fillAmount = RageGuage / 100f;
			}
		}
	}

	private System.Collections.IEnumerator RaidTimer()
	{
		while (true)
		{
			// Displays are polled every 0.1 s for as long as the coroutine runs.
			yield return new WaitForSeconds(0.1f);
			try
			{
				if (Global.Manager.Battle.Now != null)
				{
					if (Global.Manager.Battle.Now != null)
					{
						SetRageInfo(Global.Manager.Battle.Now.RageCount, Global.Manager.Battle.Now.RageGuage);
					}

					SetTimer();
					SetBossHp();
				}
			}
			catch (System.Exception e)
			{
				// The exception is logged and the loop goes on, so one failed refresh does not
				// stop later updates.
				AppLogger.OnException(e, false);
			}
		}
	}

	private void SetScreenResolution()
	{
		// On iPhone X the left anchor is moved by Global.IPhoneXOffset.
		if (Global.IsIPhoneX())
		{
			var widget = leftAnchorPivotObject.GetComponent<UIWidget>();
			widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
		}
	}
}
