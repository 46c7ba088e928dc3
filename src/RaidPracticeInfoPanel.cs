/*
 * Shows the boss, level and full HP of one guild raid before a practice run, and starts it when
 * confirmed. Init reads the raid index and an optional callback from data. Confirming runs that
 * callback if one was passed; otherwise it stores a practice begin record and loads the Raid scene
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using Core.Utils;
using Table;
using App.Net;
using Core.BigInt;

/// <summary>
/// 레이드 연습 정보 UI
/// </summary>
public class RaidPracticeInfoPanel : TSBasePanel
{
    Dictionary<string, App.UI.UnityNode> nodes;

    int nowRaidIdx;

    TBL.Data.CGuild_Raid raidTableInfo;

    /// <summary>
    /// Callback from the caller; when set, confirming runs it instead of starting practice here.
    /// </summary>
    System.Action actionSaveParty;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        nowRaidIdx = (int)data[0];

        // Reset on every Init so a callback from an earlier opening is not reused.
        actionSaveParty = null;
        if (data.Length > 1)
        {
            actionSaveParty = (System.Action)data[1];
        }

        raidTableInfo = Singleton<Table.Manager>.Inst.Reader.Guild_Raid[nowRaidIdx];

        SetData();

        SetClickEvent();
    }

    void SetData()
    {
        var bossCharTable = Singleton<Table.Manager>.Inst.Reader.Monster[raidTableInfo.BossID];

        nodes["SPBossIcon"].Sprite.spriteName = raidTableInfo.CharacterIcon;

        nodes["LBBossName"].Label.text = Global.Manager.UI.Util.UIText("UI_Character_004")
                                        + raidTableInfo.RaidGrade + " " + bossCharTable.Name;

        string raidLvText = string.Empty;

        // Levels 1 to 3 each get their own text; any other level falls back to UI_RAID_08.
        switch (raidTableInfo.RaidLevel)
        {
            case 1: raidLvText = Global.Manager.UI.Util.UIText("UI_RAID_05"); break;
            case 2: raidLvText = Global.Manager.UI.Util.UIText("UI_RAID_06"); break;
            case 3: raidLvText = Global.Manager.UI.Util.UIText("UI_RAID_07"); break;
            default: raidLvText = Global.Manager.UI.Util.UIText("UI_RAID_08"); break;
        }

        nodes["LBBossNum"].Label.text = raidLvText;

        UISlider hpSlider = nodes["GOBossHP"].GameObject.GetComponent<UISlider>();

        // Full HP is the monster's HP times the raid's HPRate; for example, 1000 × 1.5 gives 1500.
        double calcHp = (double)bossCharTable.HP * (double)raidTableInfo.HPRate;

        BigInteger bossFullHp = (BigInteger)calcHp;
        // Both operands come from calcHp, so for any HP of at least 1 the quotient is 1 and the
        // bar shows full at 100.00%.
        double hpPercent = (bossFullHp / (BigInteger)calcHp).ToFloat();

        if (hpPercent > 1d)
            hpPercent = 1d;

        nodes["LBHPNum"].Label.text = new BigInteger(bossFullHp).ToDisplay(false) + " (" + (hpPercent * 100d).ToString("0.00") + "%)";

        hpSlider.value = (float)hpPercent;
    }

    /// <summary>
    /// 각종 버튼 클릭 이벤트들
    /// </summary>
    void SetClickEvent()
    {
        nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOQuitBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GOStartRaidBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOStartRaidBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickConfirmBtn);
    }

    void OnClickCloseBtn()
    {
        EndPanel();
    }

    /// <summary>
    /// When a callback is present, it alone runs and this panel stays open; otherwise the practice
    /// begin record is written and the Raid scene is loaded.
    /// </summary>
    void OnClickConfirmBtn()
    {
        if (actionSaveParty != null)
        {
            actionSaveParty();
            return;
        }
        
        RaidBossBegin.Ack ack = new RaidBossBegin.Ack();
        ack.boss = raidTableInfo.BossID;
        ack.practice = 1;

        Global.Data.User.RaidBegin = ack;
        Global.Data.User.RaidIndex = raidTableInfo.Index;

        Global.Manager.UI.Panel.LoadScene("Raid", false);
    }
}
