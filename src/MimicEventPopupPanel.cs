/*
 * Shows a timed guild-season popup with a Spine mimic animation and texts chosen by the season
 * state. The first Init collects nodes, instantiates the mimic and reads its lifetime constant
 * once. Each Init then resets the countdown, switches the animation and texts for COLLECT,
 * CALCULATING or REWARD, and calls base.Init last. For any other state no text or animation key
 * changes, and OnStart replays the current animation. Update counts the lifetime down and closes
 * the panel when it runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class MimicEventPopupPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    GameObject popupMimic;
    /// <summary>
    /// Popup lifetime in seconds, read once from CONST "Event_Notify_LifeTime".
    /// </summary>
    float SystemPopupDeltaTiem;
    /// <summary>
    /// Remaining seconds; a value above zero means the countdown is running.
    /// </summary>
    float PopupShowTime;
    App.UI.UIAnimationCtrl popupMimicAni;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        // A null nodes marks the first Init, so the mimic object is created only once.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetGuildMimic();
            SystemPopupDeltaTiem = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Event_Notify_LifeTime"].Value;
        }

        // Resetting here restarts the full lifetime on every opening.
        PopupShowTime = SystemPopupDeltaTiem;

        PlayMimic();

        switch (Global.Data.Guild.GetSeasonState())
        {
            case App.Enum.GUILD_SEASON_STATE.COLLECT:
                SetMimicEvent();
                break;
            case App.Enum.GUILD_SEASON_STATE.CALCULATING:
                SetGoldenBellEvent();
                break;
            case App.Enum.GUILD_SEASON_STATE.REWARD:
                SetRewardEvent();
                break;
        }

        base.Init(panel, data);
    }

    /// <summary>
    /// The three event setters fill the same three labels and differ only in their UIText keys.
    /// </summary>
    public void SetMimicEvent()
    {
        string Title = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_128"].Text;
        string Desc = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_130"].Text;
        string Bubble = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_129"].Text;

        nodes["LBPopupTitle"].Label.text = Title;
        nodes["LBPopupDesc"].Label.text = Desc;
        nodes["LBMimicBubble"].Label.text = Bubble;
    }

    public void SetGoldenBellEvent()
    {
        string Title = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_131"].Text;
        string Desc = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_133"].Text;
        string Bubble = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_132"].Text;

        nodes["LBPopupTitle"].Label.text = Title;
        nodes["LBPopupDesc"].Label.text = Desc;
        nodes["LBMimicBubble"].Label.text = Bubble;
    }
    public void SetRewardEvent()
    {
        string Title = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_134"].Text;
        string Desc = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_136"].Text;
        string Bubble = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_135"].Text;

        nodes["LBPopupTitle"].Label.text = Title;
        nodes["LBPopupDesc"].Label.text = Desc;
        nodes["LBMimicBubble"].Label.text = Bubble;
    }

    private void Update()
    {
        // With a lifetime of 3 at 60 frames per second, EndPanel runs after about 180 frames;
        // clamping to 0 stops further countdown, so EndPanel is called once per opening.
        if (PopupShowTime > 0)
        {
            PopupShowTime -= Time.deltaTime;

            if (PopupShowTime <= 0)
            {
                PopupShowTime = 0;
                EndPanel();
            }
        }
    }

    private void SetGuildMimic()
    {
        popupMimic = Global.Manager.Resource.LoadUiResource("Effects/UI/Guild");
        Global.Manager.UI.Util.SetChild(nodes["GOMimicGrp"].GameObject, popupMimic, -1);

        popupMimic.transform.localScale = new Vector3(90, 90, 1);
        
        // Sorting order 10 draws the mimic mesh above renderers with a lower order in the same
        // sorting layer.
        popupMimic.GetComponent<MeshRenderer>().sortingOrder = 10;

        var ani = popupMimic.GetComponent<Spine.Unity.SkeletonAnimation>();

        var ta = Core.Utils.Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[2];

        // The controller starts with the key names and times of MimicBoxAni row 2; PlayMimic
        // switches them on each opening.
        popupMimicAni = new App.UI.UIAnimationCtrl(ani, ta.ToKeyName(), ta.ToKeyTime());
    }
    private void PlayMimic()
    {
        // Rows 6, 7 and 8 of MimicBoxAni match the COLLECT, CALCULATING and REWARD states.
        switch (Global.Data.Guild.GetSeasonState())
        {
            case App.Enum.GUILD_SEASON_STATE.COLLECT:
                var recruitMimic = Core.Utils.Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[6];
                popupMimicAni.OnChange(recruitMimic.ToKeyName(), recruitMimic.ToKeyTime());
                break;
            case App.Enum.GUILD_SEASON_STATE.CALCULATING:
                var escapeMimic = Core.Utils.Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[7];
                popupMimicAni.OnChange(escapeMimic.ToKeyName(), escapeMimic.ToKeyTime());
                break;
            case App.Enum.GUILD_SEASON_STATE.REWARD:
                var rewardMimic = Core.Utils.Singleton<Table.Manager>.Inst.Reader.MimicBoxAni[8];
                popupMimicAni.OnChange(rewardMimic.ToKeyName(), rewardMimic.ToKeyTime());
                break;
        }
        popupMimicAni.OnStart();
    }
}
