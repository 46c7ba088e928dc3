/*
 * Shows one stage of the guild challenge reward list. Init fills in the stage number, goal and two
 * bonus amounts from a CCandyReward and remembers its Index. SetFocus toggles the highlight, and a
 * click hands that index to the open challenge panel.
 */
using App.Net;
using App.UI;
using System;
using System.Linq;
using TBL.Data;
using UnityEngine;

/// <summary>
/// 길드 재료 챌린지 - 단계 리스트 아이템
/// </summary>
public class GuildOreChallengeListItem : MonoBehaviour
{
	#region SerializeField
	[SerializeField] private GameObject focusGroup;

	[SerializeField] private UILabel labelLevel;
	[SerializeField] private UILabel labelGoal;
	[SerializeField] private UILabel labelBonusWeapon;
	[SerializeField] private UILabel labelBonusGem;
	#endregion SerializeField

	#region Variables
	//이 인스턴스의 index
	private int idx;
	#endregion Variables

	#region Accessor
	/// <summary>
	/// 이 인스턴스의 index
	/// </summary>
	public int Idx { get { return idx; } }
	#endregion Accessor

	#region Public Method
	/// <summary>
	/// 초기화
	/// </summary>
	public void Init(CCandyReward data)
	{
		// Idx is what OnClick sends back, so it must match the reward's Index for the panel to
		// select the right stage.
		idx = data.Index;
		labelLevel.text = string.Format(Global.Manager.UI.Util.UIText("UI_GUILD_191"), data.Index);
		labelGoal.text = string.Format(Global.Manager.UI.Util.UIText("UI_GUILD_190"), data.Artifact.ToString());

		labelBonusWeapon.text = GuildUtil.GetBonusRewardAmountWeapon(data).ToString();
		labelBonusGem.text = GuildUtil.GetBonusRewardAmountGem(data).ToString();

		// Every item starts unfocused; the owner picks the focused one later through SetFocus.
		focusGroup.SetActive(false);
	}

	/// <summary>
	/// 포커스 활성여부 정하기
	/// </summary>
	/// <param name="is_focus">활성여부</param>
	public void SetFocus(bool is_focus)
	{
		focusGroup.SetActive(is_focus);
	}
	#endregion Public Method

	#region Private Method
	/// <summary>
	/// 클릭 이벤트 연결
	/// </summary>
	private void OnClick()
	{
		GameObject res =  Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.GUILD_CANDY_CHALLENGE_PANEL);
		// Nothing happens when the challenge panel isn't currently enabled.
		if(null != res)
		{
			res.GetComponent<GuildCandyChallengePanel>().SetChallangeIndex(idx);
		}
	}
	#endregion Private Method
}
