/*
 * Drives one dungeon card in a selection list. Init stores the dungeon's table row, and SetData
 * fills the level, title, icon, reward text, open days, enter button, level-button colours and
 * event icon. The selected level starts at the user's saved level, and the up and down buttons
 * move it between 1 and the user's MaxLevel. Card clicks are bound only while the dungeon is open
 * today or an event covers it, and Update polls the event end time so the card is rebuilt once it
 * passes. Entering stores the dungeon and level, plays the button sound and loads the DungeonJoin
 * scene.
 */
using App.Enum;
using App.UI;
using System;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class DgSelecterItem : MonoBehaviour
{
    [SerializeField]
    private GameObject btnEnterBgObj;

    [SerializeField]
    private GameObject btnEnterContinueBgObj;

    private Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Table row set by Init; every Set method reads it.
    /// </summary>
    private CDungeonData item;

    private EFUISoundPlay sound;

    /// <summary>
    /// Level currently chosen on the card. It is reset to the user's saved level on every SetData,
    /// so a rebuild drops any up or down change not yet used to enter.
    /// </summary>
    private int nowLevel;

    /// <summary>
    /// End time of the active dungeon event, in the form Global.Utils.ToLocalTime takes. Zero means
    /// no end time is tracked.
    /// </summary>
    private long eventEndTime;

    public void Awake()
    {
        this.nodes = Global.Manager.UI.Util.GetAllChild(base.transform);
        // The enter button's sound component is cached once here and played by ClickEnterClick.
        this.sound = this.nodes["GOEnterBtn"].transform.GetComponent<EFUISoundPlay>();
    }

    public void Init(CDungeonData item)
    {
        this.item = item;
        this.SetData();
    }

    private void SetData()
    {
        // nowLevel is computed first because SetDungeonLevel and SetBtnColor both read it.
        this.nowLevel = this.GetNowDungeonLevel();

        this.SetDungeonLevel();
        this.SetTitle();
        this.SetIcon();
        this.SetRewardInfo();
        this.SetOpenDays();
        this.SetEnterBtnInfo();
        this.SetBtnColor();
        this.SetEventIcon();
    }

    private int GetNowDungeonLevel()
    {
        // Dungeons with no user record start at level 1.
        int dungeonLevel = 1;
        if (Global.Data.User.Dungeons.ContainsKey(this.item.DungeonID))
        {
            dungeonLevel = Global.Data.User.Dungeons[this.item.DungeonID].NowLevel;
        }

        return dungeonLevel;
    }

    private void SetDungeonLevel()
    {
        this.nodes["LBLevelInfo"].Label.text = this.nowLevel.ToString();
    }

    private void SetTitle()
    {
        this.nodes["LBTitle"].Label.text = this.item.DungeonName;
    }

    private void SetIcon()
    {
        this.nodes["SPInfoIcon"].Sprite.spriteName = this.item.DungeonThumbnail;
    }

    private void SetRewardInfo()
    {
        this.nodes["LBRewardTitle"].Label.text = this.item.DungeonRewardText;
    }

    private void SetEnterBtnInfo()
    {
        // A missing record, or any state other than 1 or 4, shows the UI_Dungeon_018 text on the
        // normal background. States 1 and 4 switch to the continue background and the
        // UI_Dungeon_019 text.
        if (!Global.Data.User.Dungeons.ContainsKey(this.item.DungeonID))
        {
            this.nodes["LBDgEnterInfo"].Label.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_Dungeon_018"].Text;
            this.btnEnterBgObj.SetActive(true);
            this.btnEnterContinueBgObj.SetActive(false);
        }
        else if (Global.Data.User.Dungeons[this.item.DungeonID].State == 1 || Global.Data.User.Dungeons[this.item.DungeonID].State == 4)
        {
            this.nodes["LBDgEnterInfo"].Label.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_Dungeon_019"].Text;
            this.btnEnterBgObj.SetActive(false);
            this.btnEnterContinueBgObj.SetActive(true);
        }
        else
        {
            this.nodes["LBDgEnterInfo"].Label.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_Dungeon_018"].Text;
            this.btnEnterBgObj.SetActive(true);
            this.btnEnterContinueBgObj.SetActive(false);
        }
    }

    private void SetOpenDays()
    {
        CEvent dungeonEvent = Global.Info.Events.GetEvent(SHOP_EVENT.DUNGEON, this.item.ID);
        CEvent allDungeonEvent = Global.Info.Events.GetEvent(SHOP_EVENT.DUNGEON, 0);
        // An event for this dungeon, or one under id 0 covering all dungeons, overrides the
        // weekday schedule. The card is then uncovered and clickable on any day.
        if (dungeonEvent.ByteBuffer != null || allDungeonEvent.ByteBuffer != null)
        {
            this.nodes["LBDgInfoOpenWeek"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_120");
            this.nodes["LBCoverOpenWeek"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_120");
            this.nodes["GOCoverGrp"].GameObject.SetActive(false);
            this.nodes["LBDgInfoOpen"].GameObject.SetActive(true);
            this.nodes["LBDgInfoOpenWeek"].GameObject.SetActive(true);
            this.SetEvent();
            return;
        }
        var openDayNames = (string) null;
        var isOpenToday = false;
        // DayOfWeek numbers Sunday as 0, so Openday(0) is the flag matched on Sundays and WeekText
        // is indexed the same way.
        var today = (int) Global.Utils.ToLocalTime().DayOfWeek;
        var openDayCount = 0;
        var dayIndex = 0;
        var openDaysLength = this.item.OpendayLength;
        while (dayIndex < openDaysLength)
        {
            var isActive = this.item.Openday(dayIndex);
            // Each flag equal to 1 appends its weekday name. With flags 0,1,0,1,0,0,0 the text is
            // two names joined by ", " and openDayCount ends at 2.
            if (isActive == 1)
            {
                if (openDayNames != null)
                {
                    openDayNames += ", ";
                }

                openDayNames += Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText[Global.Manager.UI.Data.WeekText[dayIndex]].Text;
                openDayCount++;
                if (dayIndex == today)
                {
                    isOpenToday = true;
                }
            }
            dayIndex++;
        }
        // When all seven flags are set, the name list is replaced by the single UI_ETC_081 text.
        if (openDayCount == 7)
        {
            openDayNames = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_081"].Text;
        }

        this.nodes["LBDgInfoOpenWeek"].Label.text = openDayNames;
        this.nodes["LBCoverOpenWeek"].Label.text = openDayNames;

        // A closed day shows the cover and removes the click handlers. The level, info and enter
        // buttons then do nothing until the card is rebuilt.
        if (isOpenToday == true)
        {
            this.nodes["GOCoverGrp"].GameObject.SetActive(false);
            this.nodes["LBDgInfoOpen"].GameObject.SetActive(true);
            this.nodes["LBDgInfoOpenWeek"].GameObject.SetActive(true);
            this.SetEvent();
        }
        else if (isOpenToday == false)
        {
            this.nodes["GOCoverGrp"].GameObject.SetActive(true);
            this.nodes["LBDgInfoOpen"].GameObject.SetActive(false);
            this.nodes["LBDgInfoOpenWeek"].GameObject.SetActive(false);
            this.OutEvent();
        }
    }

    private void SetEventIcon()
    {
        CEvent dungeonEvent = Global.Info.Events.GetEvent(SHOP_EVENT.DUNGEON, this.item.ID);
        CEvent allDungeonEvent = Global.Info.Events.GetEvent(SHOP_EVENT.DUNGEON, 0);
        if (dungeonEvent.ByteBuffer != null || allDungeonEvent.ByteBuffer != null)
        {
            // When both events are active, the all-dungeon end time is read second and overwrites
            // the per-dungeon one.
            if (dungeonEvent.ByteBuffer != null)
            {
                this.eventEndTime = Global.Info.Events.GetEventEndTime(SHOP_EVENT.DUNGEON, this.item.ID);
            }

            if (allDungeonEvent.ByteBuffer != null)
            {
                this.eventEndTime = Global.Info.Events.GetEventEndTime(SHOP_EVENT.DUNGEON, 0);
            }
            this.nodes["GOEventIcon"].GameObject.SetActive(true);
        }
        else
        {
            this.nodes["GOEventIcon"].GameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Polled every frame; it returns at once while eventEndTime is zero.
        this.ResetEventIcon();
    }

    private void ResetEventIcon()
    {
        // A value of 0 means no event was seen. Once the end time passes, eventEndTime is
        // cleared before the card is rebuilt.
        if (this.eventEndTime == 0L)
        {
            return;
        }

        var endTime = Global.Utils.ToLocalTime(this.eventEndTime);
        var utcNow = Global.Utils.ToLocalTime();
        // Only a strictly later current time triggers the rebuild. SetData re-runs SetEventIcon,
        // which stores an end time again if an event is still reported.
        if (DateTime.Compare(utcNow, endTime) > 0)
        {
            this.eventEndTime = 0L;
            this.SetData();
        }
    }

    private void SetEvent()
    {
        // Assigning onClick replaces any earlier delegate, so repeated SetEvent calls do not stack
        // handlers. OutEvent sets the same four delegates to null.
        UIEventListener.Get(this.nodes["SPRewardIcon"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickInfoBtn);
        UIEventListener.Get(this.nodes["GODownBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickLevelSwitch);
        UIEventListener.Get(this.nodes["GOUpBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickLevelSwitch);
        UIEventListener.Get(this.nodes["GOEnterBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickEnterClick);
    }

    private void OutEvent()
    {
        UIEventListener.Get(this.nodes["SPRewardIcon"].GameObject).onClick = null;
        UIEventListener.Get(this.nodes["GODownBtn"].GameObject).onClick = null;
        UIEventListener.Get(this.nodes["GOUpBtn"].GameObject).onClick = null;
        UIEventListener.Get(this.nodes["GOEnterBtn"].GameObject).onClick = null;
    }

    private void ClickLevelSwitch(GameObject go)
    {
        // Both level buttons share this handler and are told apart by GameObject name, so the node
        // names must stay "GODownBtn" and "GOUpBtn".
        switch (go.name)
        {
            case "GODownBtn":
                {
                    if (this.nowLevel - 1 < 1)
                    {
                        return;
                    }

                    this.nowLevel--;
                    break;
                }

            case "GOUpBtn":
                {
                    // Without a user record there is no MaxLevel, so the level cannot rise above
                    // its starting 1.
                    if (!Global.Data.User.Dungeons.ContainsKey(this.item.DungeonID))
                    {
                        return;
                    }

                    var dungeonData = Global.Data.User.Dungeons[this.item.DungeonID];
                    if (this.nowLevel + 1 > dungeonData.MaxLevel)
                    {
                        return;
                    }

                    this.nowLevel++;
                    break;
                }
        }
        // Reached only when the level changed; the early returns leave the colours and label as
        // they were.
        this.SetBtnColor();
        this.SetDungeonLevel();
    }

    private void SetBtnColor()
    {
        // The colours mirror the limits in ClickLevelSwitch. The dark colour marks a button that
        // cannot move the level further, and the lighter one a button that can.
        if (this.nowLevel <= 1)
        {
            this.nodes["GODownBtn"].transform.Find("Bg").GetComponent<UISprite>().color = new Color32(23, 35, 57, 255);
        }
        else
        {
            this.nodes["GODownBtn"].transform.Find("Bg").GetComponent<UISprite>().color = new Color32(93, 128, 187, 255);
        }

        if (!Global.Data.User.Dungeons.ContainsKey(this.item.DungeonID) || this.nowLevel >= Global.Data.User.Dungeons[this.item.DungeonID].MaxLevel)
        {
            this.nodes["GOUpBtn"].transform.Find("Bg").GetComponent<UISprite>().color = new Color32(23, 35, 57, 255);
        }
        else
        {
            this.nodes["GOUpBtn"].transform.Find("Bg").GetComponent<UISprite>().color = new Color32(93, 128, 187, 255);
        }
    }

    private void ClickInfoBtn(GameObject go)
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_REWARD_INFO_PANEL, new object[]
        {
            this.item,
            this.nowLevel
        });
    }

    private void ClickEnterClick(GameObject go)
    {
        // The dungeon id and chosen level are handed to the UI dungeon data before the sound plays
        // and the scene loads.
        Global.Manager.UI.Data.Dungeon.SetDungeon(this.item.DungeonID, this.nowLevel);
        this.sound.OnApply();
        Global.Manager.UI.Panel.LoadScene("DungeonJoin", false);
    }
}
