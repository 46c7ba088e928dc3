/*
 * Draws one route reward slot. Init looks up the arms table row for the given index and uses the
 * node cache from the base class. SetIcon fills the grade colours, grade name, weapon icon,
 * character icon and the guild and myth effect groups. SetCount shows a count computed from the
 * current dungeon's table row and the user's level in that dungeon.
 */
using System.Collections.Generic;
using UnityEngine;

using static Global;
using App.UI;
using App.Enum;
using Core;
using Core.Utils;
using TBL;
using TBL.Data;

public class DgForkRewardItem : DgForkNextItemBase
{
	private CArms item;
	/// <summary>
	/// Kept across Init calls so a reused slot skips the pool lookup when the atlas name already
	/// matches.
	/// </summary>
	private UIAtlas atlas;

	private class GradeColor
	{
		public Color bg;
		public Color aura;
		public Color name;
		public GradeColor(Color bg, Color aura, Color name)
		{
			this.bg = bg; this.aura = aura; this.name = name;
		}
	}
	/// <summary>
	/// Grade keys are 1-7, 15 and 17; a weapon of any other grade throws when its colours are
	/// looked up.
	/// </summary>
	private Dictionary<int, GradeColor> gradeColor = new Dictionary<int, GradeColor>() { { 1, new GradeColor(new Color32(202, 215, 50, 255), new Color32(0, 0, 0, 0), new Color32(255, 255, 255, 255)) }, { 2, new GradeColor(new Color32(62, 254, 98, 255), new Color32(0, 0, 0, 0), new Color32(0, 255, 12, 255)) }, { 3, new GradeColor(new Color32(19, 116, 236, 255), new Color32(0, 0, 0, 0), new Color32(0, 252, 255, 255)) }, { 4, new GradeColor(new Color32(172, 19, 236, 255), new Color32(176, 0, 255, 255), new Color32(228, 0, 255, 255)) }, { 5, new GradeColor(new Color32(210, 60, 20, 255), new Color32(255, 84, 0, 255), new Color32(255, 54, 0, 255)) }, { 6, new GradeColor(new Color32(255, 169, 106, 255), new Color32(255, 169, 106, 255), new Color32(255, 169, 106, 255)) }, { 15, new GradeColor(new Color32(210, 60, 20, 255), new Color32(255, 84, 0, 255), new Color32(255, 54, 0, 255)) }, { 7, new GradeColor(new Color32(255, 121, 0, 255), new Color32(255, 174, 0, 255), new Color32(255, 232, 74, 255)) }, { 17, new GradeColor(new Color32(255, 121, 0, 255), new Color32(255, 174, 0, 255), new Color32(255, 232, 74, 255)) } };
	public void Init(int armIdx)
	{
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		}

		item = Singleton<Table.Manager>.Inst.Reader.Arms[armIdx];

		SetData();
	}

	private void SetData()
	{
		SetIcon();
		SetCount();
	}

	private void SetIcon()
	{
		// 첫 로딩 처리
		if(atlas == null || (atlas != null && atlas.name != item.AtlasName))
		{
			atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + item.AtlasName);
		}

		nodes["SPGradeBg"].Sprite.color = gradeColor[item.Grade].bg;

		nodes["SPIcon"].Sprite.atlas = atlas;
		nodes["SPIcon"].Sprite.spriteName = item.ArmIcon;
		// The Z scale is set to 0 here.
		nodes["SPIcon"].transform.localScale = new Vector3(item.SelectIconSize, item.SelectIconSize, 0);

		// 등급에 따른
		string key = "UI_ArmGradeName_" + item.Grade.ToString("000");

		nodes["LBGradeName"].Label.text = '[' + Singleton<Table.Manager>.Inst.Reader.UIText[key].Text + ']';
		nodes["LBGradeName"].Label.color = gradeColor[item.Grade].name;

		nodes["SPAura"].Sprite.color = gradeColor[item.Grade].aura;

		// The character table is keyed by the arm's Type plus 1000; for example, type 3 reads row
		// 1003.
		var type = item.Type + 1000;

		// ID 얻기
		var chatacterRow = Singleton<Table.Manager>.Inst.Reader.Character[type];
		nodes["SPdealerIcon"].Sprite.spriteName = Manager.UI.Util.GetCharcterIcon(chatacterRow.ID, false);

		// 길드무기 시작
		nodes["SPGuildWeaponIcon"].GameObject.SetActive(false);
		nodes["GOLegendaryWeaponEffGrp"].GameObject.SetActive(false);
		nodes["GOMythWeaponEffGrp"].GameObject.SetActive(false);
		if (item.Guild == 1)
		{
			nodes["SPGuildWeaponIcon"].GameObject.SetActive(true);
			nodes["GOLegendaryWeaponEffGrp"].GameObject.SetActive(true);
		}
		// The guild and myth checks are independent, so both effect groups can show at once.
		if (item.Grade == (int)ARM_GRADE.MYTH)
		{
			nodes["GOMythWeaponEffGrp"].GameObject.SetActive(true);
		}
		// 길드무기 끝
	}

	private void SetCount()
	{
		// For example, a computed count of 12 shows "x12".
		nodes["LBCount"].Label.text = "x" + CalcCount();
	}

	/// <summary>
	/// 몇개를 띄울지를 계산
	/// </summary>
	private int CalcCount()
	{
		App.Net.Dungeon dungeon = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon];
		CDungeonData data = Singleton<Table.Manager>.Inst.Reader.DungeonData[Global.Data.User.CurrentDungeon];

		// 보상 계산 방식이 다름
		if(item.RealGrade == (int)ARM_GRADE.MYTH || item.RealGrade == (int)ARM_GRADE.MYTH_TRY)
		{
			// FloorToInt truncates the scaled count. For example, base 10, increment 1.5 and level
			// 3 give 14.5, which shows as 14.
			return Mathf.FloorToInt(data.RewardArmGoldCount + data.RewardArmGoldCountInc * dungeon.NowLevel);
		}

		return Mathf.FloorToInt(data.RewardArmCount + data.RewardArmCountInc * dungeon.NowLevel);
	}
}
