/*
 * Confirms leaving a dungeon run. It shows the dungeon's name, level and current stage, and loads
 * the DungeonJoin scene when quit is pressed; close uses the base panel's handler.
 */
using UnityEngine;
using App.Manager;
using Core.Utils;
using App.UI;
using System.Collections.Generic;
using Table;

public class DgQuitPanel : TSBasePanel {

    Dictionary<string, UnityNode> nodes;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if( nodes == null )
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent();
        }

        SetTitle();
    }

    void SetTitle()
    {
        int dungeon_id = Global.Data.User.CurrentDungeon;
        App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(dungeon_id);
        string dungeonString = Singleton<Table.Manager>.Inst.Reader.DungeonData[dungeon_id].DungeonName;
        // The stage number is found by looking up the dungeon's LastStage key in DungeonLevelData,
        // not by reading LastStage itself.
        int stage = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[dungeon.LastStage].Stage;

        // \n 을 기준으로 잘라서 ' ' 공백으로 붙여 준다
        dungeonString = string.Join(" ", dungeonString.Split('\n'));

        nodes["LBDungeonInfo"].Label.text = dungeonString + " " + Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_002"].Text + " " + dungeon.NowLevel;
        nodes["LBStageInfo"].Label.text = "STAGE " + stage;
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOQuitBtnGrp"].GameObject).onClick = ClickQuitBtn;
        UIEventListener.Get(nodes["GOCloseBtnGrp"].GameObject).onClick = ClickCloseBtn;
    }

    void ClickQuitBtn(GameObject go)
    {
        nodes["GOQuitBtnGrp"].SoundPlay.OnApply();
        // Leaving is done by loading the DungeonJoin scene.
        Global.Manager.UI.Panel.LoadScene("DungeonJoin", false);    
    }

}
