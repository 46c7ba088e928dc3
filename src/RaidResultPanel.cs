/*
 * Shows the guild raid result screen after a boss fight and then leaves it. Init takes the
 * end-of-raid ack from data[0] and the raid index from user data, then fills four sections in
 * order: boss HP left, per-character damage with a top-three list, rewards, and the boss's closing
 * speech. Boss HP and damage are read from the current battle, which is cast to Raid. A
 * five-second coroutine and the quit button both call one close handler, which flags the guild
 * contribution list for refresh and loads the stage scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
using App;
using App.Enum;
using App.Net;

public class RaidResultPanel : TSBasePanel
{
	private Dictionary<string, UnityNode> nodes;

	private RaidBossEnd.Ack resultData;

	private int raidIdx;

	private List<GameObject> damageRankItems;

	private Dictionary<int, BigInteger> damageMap;

	private BigInteger totalDamage;

	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		// The node map, row list and click handler are set up only the first time, so a reused
		// panel keeps its pooled rows.
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(base.transform);
			damageRankItems = new List<GameObject>();
			SetClickEvent();
		}
		resultData = (RaidBossEnd.Ack)data[0];
		raidIdx = Global.Data.User.RaidIndex;
		SetData();
		// Each Init starts its own five-second timer, which closes the panel even if the quit
		// button is never pressed.
		StartCoroutine(CRQuit());
	}

	private void SetData()
	{
		SetBossInfo();
		SetDamageInfo();
		SetRewardInfo();
		SetBubbleInfo();
	}

	private void SetBossInfo()
	{
		CGuild_Raid cGuild_Raid = Singleton<Table.Manager>.Inst.Reader.Guild_Raid[raidIdx];
		nodes["SPCharacterIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(cGuild_Raid.CharacterBigIconPath);
		nodes["SPCharacterIcon"].Sprite.spriteName = cGuild_Raid.CharacterBigIcon;
		CMonster cMonster = Singleton<Table.Manager>.Inst.Reader.Monster[cGuild_Raid.BossID];
		nodes["LBBossNameTitle"].Label.text = cMonster.Name + "\n" + Global.Manager.UI.Util.UIText("UI_RAID_19");
		string raidLevelText = string.Empty;
		switch (cGuild_Raid.RaidLevel)
		{
		case 1:
			raidLevelText = Global.Manager.UI.Util.UIText("UI_RAID_05");
			break;
		case 2:
			raidLevelText = Global.Manager.UI.Util.UIText("UI_RAID_06");
			break;
		case 3:
			raidLevelText = Global.Manager.UI.Util.UIText("UI_RAID_07");
			break;
		default:
			raidLevelText = Global.Manager.UI.Util.UIText("UI_RAID_08");
			break;
		}
		nodes["LBBossNum"].Label.text = raidLevelText;
		nodes["LBRaidLV"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_RAID_29"), cGuild_Raid.RaidGrade.ToString());
		App.Game.Raid raid = (App.Game.Raid)Global.Manager.Battle.Now;
		BigInteger bossHp = raid.GetBossHp();
		// Max HP is the monster's table HP scaled by the raid's HPRate. With 3000 HP left out of
		// 12000, the label shows 25.00% and the slider is a quarter full.
		double maxHp = (double)cMonster.HP * (double)cGuild_Raid.HPRate;
		double remainingHp = Convert.ToDouble(bossHp.ToString());
		double hpRatio = remainingHp / maxHp;
		UISlider hpSlider = nodes["GOSliderHp"].GameObject.GetComponent<UISlider>();
		nodes["LBHPNum"].Label.text = bossHp.ToDisplay() + " (" + (hpRatio * 100.0).ToString("0.00") + "%)";
		hpSlider.value = (float)hpRatio;
	}

	private void SetDamageInfo()
	{
		totalDamage = new BigInteger();
		damageMap = new Dictionary<int, BigInteger>();
		App.Game.Raid raid = (App.Game.Raid)Global.Manager.Battle.Now;
		// Damage comes from the battle as a string map; keys are parsed as int character indexes
		// and values are cast to BigInteger.
		Dictionary<string, string>.Enumerator enumerator = raid.GetDamage().GetEnumerator();
		while (enumerator.MoveNext())
		{
			KeyValuePair<string, string> current = enumerator.Current;
			int key = Convert.ToInt32(current.Key);
			// A key that parses to an index already added is skipped, so only the first value for
			// it counts toward the total.
			if (damageMap.ContainsKey(key))
			{
				continue;
			}
			BigInteger damage = new BigInteger((BigInteger)current.Value);
			damageMap.Add(key, damage);
			totalDamage += damage;
		}
		nodes["LBDamageNum"].Label.text = totalDamage.ToDisplay();
		SetDamageRankList(totalDamage);
	}

	private void SetDamageRankList(BigInteger totalDamage)
	{
		List<KeyValuePair<int, BigInteger>> rankList = new List<KeyValuePair<int, BigInteger>>(damageMap);
		// Sorted so that larger damage comes first.
		rankList.Sort((KeyValuePair<int, BigInteger> first, KeyValuePair<int, BigInteger> next) => CompareDamage(first.Value, next.Value));
		// Every existing row is hidden first, so rows beyond the new entry count stay hidden.
		for (int i = 0; i < damageRankItems.Count; i++)
		{
			damageRankItems[i].gameObject.SetActive(false);
		}
		List<KeyValuePair<int, BigInteger>>.Enumerator enumerator = rankList.GetEnumerator();
		int rankIndex = 0;
		// At most three rows are filled. Rows not yet in the pool are loaded and parented to the
		// grid, and existing rows are reactivated and reinitialised.
		while (enumerator.MoveNext() && rankIndex < 3)
		{
			if (rankIndex >= damageRankItems.Count)
			{
				GameObject newRow = Global.Manager.Resource.LoadUiResource("UI/Raid/RaidResultDamageItem");
				Global.Manager.UI.Util.SetChild(nodes["GODamageRankGrid"].GameObject, newRow);
				damageRankItems.Add(newRow);
				RaidResultDamageItem newItem = newRow.GetComponent<RaidResultDamageItem>();
				// No boss level is passed, so each row's slider shows its plain share of the total
				// damage.
				newItem.Init(enumerator.Current.Key, rankIndex + 1, enumerator.Current.Value, totalDamage);
			}
			else
			{
				GameObject rowObject = damageRankItems[rankIndex];
				rowObject.SetActive(true);
				RaidResultDamageItem rowItem = rowObject.GetComponent<RaidResultDamageItem>();
				rowItem.Init(enumerator.Current.Key, rankIndex + 1, enumerator.Current.Value, totalDamage);
			}
			rankIndex++;
		}
		enumerator.Dispose();
		// The grid is repositioned after rows are shown, hidden or added, so its layout matches
		// the visible rows.
		nodes["GODamageRankGrid"].GameObject.GetComponent<UIGrid>().Reposition();
	}

	public int CompareDamage(BigInteger x, BigInteger y)
	{
		// Returns 1 when x is not greater than y and -1 otherwise, which places larger values
		// earlier.
		if (x <= y)
		{
			return 1;
		}
		return -1;
	}

	private void SetRewardInfo()
	{
		// A practice value of 1 shows the description label in place of the reward grid and leaves
		// every reward field untouched.
		if (Global.Data.User.RaidBegin.practice == 1)
		{
			nodes["LBDes"].GameObject.SetActive(true);
			nodes["GOItemGrid"].GameObject.SetActive(false);
			return;
		}
		nodes["LBDes"].GameObject.SetActive(false);
		nodes["GOItemGrid"].GameObject.SetActive(true);
		CGuild_Raid cGuild_Raid = Singleton<Table.Manager>.Inst.Reader.Guild_Raid[raidIdx];
		nodes["LBPointCnt"].Label.text = resultData.point.cost;
		nodes["LBpointIconCnt"].Label.text = "+" + resultData.point.cost;
		nodes["LBDiaCnt"].Label.text = "+" + resultData.diamond.cost;
		nodes["LBSpeedCnt"].Label.text = "+" + cGuild_Raid.BattleRewardSpeedx3 + Global.Manager.UI.Util.UIText("UI_Character_024");
		CArmsBoxDesc cArmsBoxDesc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[cGuild_Raid.BattleRewardBox];
		nodes["GOBoxIcon"].Sprite.spriteName = cArmsBoxDesc.SmallIconSprite;
		// Three box sprites place the reward group at y 11; every other sprite uses y 9.
		switch (cArmsBoxDesc.SmallIconSprite)
		{
		case "icon_sbox_a01":
		case "icon_sbox_a02":
		case "icon_sbox_a03":
			nodes["GOBoxRewardGrp"].transform.localPosition = new Vector3(8f, 11f, 0f);
			break;
		default:
			nodes["GOBoxRewardGrp"].transform.localPosition = new Vector3(8f, 9f, 0f);
			break;
		}
		nodes["LBBoxName"].Label.text = cArmsBoxDesc.Name;
		nodes["LBBoxCnt"].Label.text = "+1";
	}

	private void SetBubbleInfo()
	{
		nodes["GOBubbleGrp"].GameObject.SetActive(true);
		CGuild_Raid cGuild_Raid = Singleton<Table.Manager>.Inst.Reader.Guild_Raid[raidIdx];
		// A killed value of 0 selects EndSpeech1, and any other value selects EndSpeech2.
		if (resultData.killed == 0)
		{
			nodes["LBBossBubble"].Label.text = cGuild_Raid.EndSpeech1;
		}
		else
		{
			nodes["LBBossBubble"].Label.text = cGuild_Raid.EndSpeech2;
		}
	}

	private void SetClickEvent()
	{
		nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
	}

	private void OnClickCloseBtn()
	{
		// The refresh flag is raised before the stage scene is loaded, whether the close comes
		// from the button or from the timer.
		Global.Data.Guild.GuildContributionListRefresh = true;
		Global.Manager.UI.Panel.LoadStageScene(false);
	}

	private IEnumerator CRQuit()
	{
		yield return new WaitForSeconds(5f);
		OnClickCloseBtn();
	}
}
