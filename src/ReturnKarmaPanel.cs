/*
 * Shows what a unit has spent on grades and skills, the diamond price to reset it, and on
 * confirmation sends a KarmaInit request, applies the reply and closes. Init takes the unit index
 * from data[0] and builds the node lookup once. It then refreshes the description, the diamond
 * balance, the spent total, the price and the click handlers on every call. The price is kept in
 * returnDiaCost so the confirm handler can check the balance again before sending.
 */
using System.Collections.Generic;
using UnityEngine;

using App;
using App.Enum;
using App.Net;
using App.UI;

using Core;
using Core.BigInt;
using Core.Data;
using Core.Utils;

using TBL.Data;

public class ReturnKarmaPanel : TSBasePanel
{
	// Objects
	private Dictionary<string, UnityNode> nodes = null;

	// Local Variable
	private int charIdx = 0;
	private int returnDiaCost = 0;

	#region - Override Function - 
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		// data[0] must be a boxed int, or the cast throws; it indexes both the unit data and the
		// passive table.
		charIdx = (int)data[0];

		// Node lookup and the fixed title texts are set up only on the first Init; the rest is
		// refreshed on every reopen.
		if(nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
			SetContext();
		}

        string text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_KARMA_INIT_03"].Text;
        nodes["LBDesc"].Label.text = string.Format(text, Global.Manager.UI.Data.Unit[charIdx].Desc.Name);

        ResetDiaCost();
        SetReturnKarmaValue();
		SetDiaCost();
		SetClickEvent();
	}
	#endregion

	#region - Init -
	private void SetContext()
	{
		nodes["LBTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_KARMA_INIT_01"].Text;
        nodes["LBBubble"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_KARMA_INIT_04"].Text;
        nodes["LBRewardTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_KARMA_INIT_02"].Text;
        nodes["LBReturnBtnTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText["UI_KARMA_INIT_01"].Text;
	}

	private void SetDiaCost()
	{
		App.UI.Unit unit = Global.Manager.UI.Data.Unit[charIdx];

		// A grade missing from the Reborn table makes the price 0, so the balance check below
		// always passes.
		if (!Singleton<Table.Manager>.Inst.Reader.Reborn.ContainsKey(unit.Grade))
			returnDiaCost = 0;
		else
            returnDiaCost = Singleton<Table.Manager>.Inst.Reader.Reborn[unit.Grade].KarmaInitPrice;

		// The cover is shown whenever the balance is below the price; OnClickReturnKarmaBtn
		// repeats the same comparison before sending anything.
		nodes["LBReturnDiaCost"].Label.text = returnDiaCost.ToString();

        // 버튼 비활성화 체크
        if (Global.Data.User.Assets[ASSET.DIAMOND].Value < returnDiaCost)
        {
            nodes["GOReturnBtnCoverBg"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOReturnBtnCoverBg"].GameObject.SetActive(false);
        }
	}

    private void SetReturnKarmaValue()
    {
        BigInteger totalValue = GetTotalReturnKarmaValue();
        string reformatValue = totalValue.ToDisplay(false);
        nodes["LBTitleRewardCostInfo"].Label.text = reformatValue;
    }

    private void SetClickEvent()
	{
		UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
		UIEventListener.Get(nodes["GOReturnBtn"].GameObject).onClick = OnClickReturnKarmaBtn;
		UIEventListener.Get(nodes["GOPlusBtnGrp"].GameObject).onClick = OnClickDiaPlusBtn;
	}

    /// <summary>
    /// Sums grade costs for grades 1 through the unit's grade inclusive, so grade 3 adds three
    /// entries and grade 0 adds none. It then adds the level-up costs of every active and passive
    /// skill the unit has raised.
    /// </summary>
    private BigInteger GetTotalReturnKarmaValue()
    {
        // 승급 비용
        App.UI.Unit charData = Global.Manager.UI.Data.Unit[charIdx];
        var reformatAscendCost = BigInteger.Zero;
        for(int gradeIndex = 1; gradeIndex <= charData.Grade; gradeIndex++)
        {
            reformatAscendCost += Singleton<Table.Manager>.Inst.GetGradeCost(gradeIndex);
        }

        // 스킬들의 비용
        var reformatSkillUpgradeCost = BigInteger.Zero;
        
        List<TBL.Data.CPassive> passiveSkillData = Singleton<Table.Manager>.Inst.GenData.Passive[charIdx];
        foreach (var active in charData.Base.Active)
        {
            App.Data.Unit.CActive skill = active.Value;
            // Active skills at level 0 or below, or flagged IsSkill 0, add nothing.
            if (0 >= skill.Level || skill.Desc.IsSkill == 0) continue; // 레벨이 없거나 스킬이 아닌 경우는 확인하지 않음

            // Skills with OpenGrade 0 skip the level-0 cost. At level 3 such a skill adds the
            // costs for levels 1 and 2; any other skill adds those for 0, 1 and 2.
            var initialLevel = skill.Desc.OpenGrade == 0 ? 1 : 0;
            for (int skillLevel = initialLevel; skillLevel < skill.Level; skillLevel++)
            {
                BigInteger levelCost = Singleton<Table.Manager>.Inst.GetActiveUpCost(skill.Desc.ID, skillLevel);
                // Zero or negative table costs are ignored rather than subtracted.
                reformatSkillUpgradeCost += levelCost > 0 ? levelCost : 0;
            }
        }

        // Only passives listed for this unit index that the unit actually owns count; a passive at
        // level L adds the costs for levels L-1 down to 0.
        for (int passiveIndex = 0; passiveIndex < passiveSkillData.Count; passiveIndex++)
        {
            if (!charData.Base.Passive.ContainsKey(passiveSkillData[passiveIndex].ID))
                continue;

            for (int skillLevel = charData.Base.Passive[passiveSkillData[passiveIndex].ID].level; skillLevel > 0; skillLevel--)
            {
                BigInteger levelCost = Singleton<Table.Manager>.Inst.GetPassiveUpCost(passiveSkillData[passiveIndex].ID, skillLevel - 1);
                reformatSkillUpgradeCost += levelCost > 0 ? levelCost : 0;
            }
        }

        return reformatAscendCost + reformatSkillUpgradeCost;
    }
	#endregion

	#region - UI Event Func -
	/// <summary>
	/// Only a diamond change refreshes the balance label; SetDiaCost is not rerun here.
	/// </summary>
	public override void UpdateAsset(ASSET type)
	{
		base.UpdateAsset(type);
		if (type == ASSET.DIAMOND)
			ResetDiaCost();
	}

	public void ResetDiaCost()
	{
		// "n0" gives group separators and no decimals, for example 12345 as "12,345" in an English
		// culture.
		nodes["LBDiaCost"].Label.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
	}

	public void OnClickDiaPlusBtn(GameObject go)
	{
		Global.Manager.UI.Panel.CloseAllSubPanel();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 2);
	}

	public void OnClickReturnKarmaBtn(GameObject go)
	{
		if (Global.Data.User.Assets[ASSET.DIAMOND].Value < returnDiaCost)
			return;

		// The callback acts only when the result is "success"; on any other result the panel stays
		// open and no data changes.
		Singleton<ApiTrans>.Inst.Push(new KarmaInit.Req(this.charIdx), delegate (string result, string reply, ReqBase reqBase)
		{
			if (result == "success")
			{
				var req = reqBase as KarmaInit.Req;
				var ack = NJson.Decode<KarmaInit.Ack>(reply);

                // Uses the index carried by the request object rather than the current charIdx,
                // then closes the panel through the base EndPanel.
                Global.Data.User.InitKarma(req.idx, ack);
				// 초기화 완료

                base.EndPanel();
			}
		});
	}
	#endregion
}
