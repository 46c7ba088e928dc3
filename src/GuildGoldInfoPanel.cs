/*
 * Shows a paged guild-gold help panel, where each page pairs a title key, a description key and an
 * icon name taken from three lists at the same index. Init looks up the child nodes once, then
 * rebuilds the current page and the button handlers. The next button steps through the pages and
 * wraps around. Two of the pages fill their localized description with values read from the guild
 * gold and constant tables.
 */
using System.Collections.Generic;
using UnityEngine;
using App;
using App.UI;
using Core.Utils;
using TBL;
using TBL.Data;

public class GuildGoldInfoPanel : TSBasePanel
{
    /// <summary>
    /// Child nodes keyed by name, looked up from the panel's transform on the first Init and reused
    /// after that.
    /// </summary>
    private Dictionary<string, UnityNode> nodes = null;

    /// <summary>
    /// Not reset in Init, so reopening this same panel instance shows the page that was last
    /// viewed.
    /// </summary>
    private int descOrder = 0;

    /// <summary>
    /// The three lists are read with the same descOrder and must keep the same length; NextDesc
    /// wraps on the count of this one.
    /// </summary>
    private List<string> guildGoldDesc = new List<string>
    {
        "UI_GUILD_173", "UI_GUILD_175","UI_GUILD_177","UI_GUILD_179"
    };

    private List<string> guildGoldTitle = new List<string>
    {
        "UI_GUILD_172", "UI_GUILD_174","UI_GUILD_176","UI_GUILD_178"
    };

    private List<string> guildGoldIcon = new List<string>
    {
        "icon_guildgold_01", "icon_guildgold_01",
        "icon_go_guilddonation01","icon_go_guildshop01"
    };

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        this.SetData();
    }

    private void SetData()
    {
        this.SetGuildGoldDesc();
        this.SetClickEvent();
    }

    public void NextDesc()
    {
        // With four pages, 3 becomes 4, which is not below the count, so the page goes back to 0.
        this.descOrder += 1;
        if (this.descOrder >= this.guildGoldDesc.Count)
        {
            this.descOrder = 0;
        }

        this.SetGuildGoldDesc();
    }

    // desc, title, icon 설정
    private void SetGuildGoldDesc()
    {
        string titleString = this.guildGoldTitle[this.descOrder];
        string titleText = Global.Manager.UI.Util.UIText(titleString);
        this.nodes["LBTitle"].Label.text = titleText;

        string descString = this.guildGoldDesc[this.descOrder];
        string localString = Global.Manager.UI.Util.UIText(descString);

        // The page 1 text takes ten format arguments, {0} to {9}. They are a localized grade name
        // and a value for each of guild gold rows 3, 2 and 1, then row 4's value, row 5's option
        // and value as raw numbers, and finally the Guild_Gold_Reborn_Limit constant.
        if (this.descOrder == 1)
        {
            // For rows 1 to 3, the option is used as a key into GradeInfo, and that entry's text
            // is then localized to get the displayed name.
            string gradeInfoString = Global.Manager.UI.Data.GradeInfo[Singleton<Table.Manager>.Inst.Reader.GuildGold[3].GuildGoldOpt].text;
            string GuildGoldOpt3 = Global.Manager.UI.Util.UIText(gradeInfoString);
            gradeInfoString = Global.Manager.UI.Data.GradeInfo[Singleton<Table.Manager>.Inst.Reader.GuildGold[2].GuildGoldOpt].text;
            string GuildGoldOpt2 = Global.Manager.UI.Util.UIText(gradeInfoString);
            gradeInfoString = Global.Manager.UI.Data.GradeInfo[Singleton<Table.Manager>.Inst.Reader.GuildGold[1].GuildGoldOpt].text;
            string GuildGoldOpt1 = Global.Manager.UI.Util.UIText(gradeInfoString);

            localString = string.Format(localString,
                GuildGoldOpt3, Singleton<Table.Manager>.Inst.Reader.GuildGold[3].GuildGoldValue,
                GuildGoldOpt2, Singleton<Table.Manager>.Inst.Reader.GuildGold[2].GuildGoldValue,
                GuildGoldOpt1, Singleton<Table.Manager>.Inst.Reader.GuildGold[1].GuildGoldValue,
                Singleton<Table.Manager>.Inst.Reader.GuildGold[4].GuildGoldValue,
                Singleton<Table.Manager>.Inst.Reader.GuildGold[5].GuildGoldOpt,
                Singleton<Table.Manager>.Inst.Reader.GuildGold[5].GuildGoldValue,
                Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Gold_Reborn_Limit"].Value);
        }
        else if (this.descOrder == 2)
        {
            // Page 2 fills a single {0} placeholder with the WeaponDonation constant; pages 0 and
            // 3 are shown as localized, with no formatting.
            localString = string.Format(localString, Singleton<Table.Manager>.Inst.Reader.CONST["WeaponDonation"].Value);
        }
        this.nodes["LBDesMimic"].Label.text = localString;

        string iconString = this.guildGoldIcon[descOrder];
        this.nodes["SPIcon"].Sprite.spriteName = iconString;
    }

    private void SetClickEvent()
    {
        // Handlers are cleared before they are added, so calling Init again does not leave two
        // close or next actions on one click.
        this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        this.nodes["GONextBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GONextBtn"].GameObject.GetComponent<UIButton>().onClick, NextDesc);
    }

    private void OnClickCloseBtn()
    {
        this.EndPanel();
    }
}
