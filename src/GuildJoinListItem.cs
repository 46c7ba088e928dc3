/*
 * Fills one row of the guild search list from a GuildList.Item: emblem, name, join type, member
 * count and points. Clicking the row requests the guild summary and opens GuildInfoPanel with the
 * returned guild, or shows an error popup.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utils;
using App.UI;
using App.Enum;
using App.Data;
using App.Net;
using TBL;
using static Global;
using Manager = Core.Utils.Singleton<Table.Manager>;

public class GuildJoinListItem : MonoBehaviour {
	
	Dictionary<string,UnityNode> nodes;
	GuildList.Item item;
	
	/// <summary>
	/// Called for a new row and again each time the wrap content recycles it, so the node lookup is
	/// done once and every label is rewritten from the new item.
	/// </summary>
	public void Init(GuildList.Item item) {
		
		if (nodes == null) {
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		}
		
		this.item = item;
		
		SetData();
	}
	
	void SetData() {
		SetEmblem();
		SetGuildName();
		SetGuildType();
		SetGuildCapacity();
		SetTotalStage();
	}
	
	void SetEmblem() {
		GuildIcon icons = Manager.Inst.Reader.GuildIcon;
		// Ids below 1 are raised to 1, as in GuildInfoPanel.SetEmblem.
		int bgid = item.emblem.bg < 1 ? 1 : item.emblem.bg;
		int colorid = item.emblem.color < 1 ? 1 : item.emblem.color;
		int iconid = item.emblem.mark < 1 ? 1 : item.emblem.mark;
		nodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(icons[bgid].BGColor);
		nodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(icons[colorid].IconColor);
		nodes["GOMark"].Sprite.spriteName = icons[iconid].Icon;
	}
	
	void SetGuildName() {
		nodes["LBGulidName"].Label.text = item.name;
	}
	
	void SetGuildType() {
		string str = string.Empty;
		switch ((GUILD_JOIN_TYPE)item.joinType) {
		case GUILD_JOIN_TYPE.PUBLIC : 
			str += Manager.Inst.Reader.UIText["UI_GUILD_008"].Text;
			str += "/";
			str += Manager.Inst.Reader.UIText["UI_Character_004"].Text + " ";
			str += item.minLv;
			break;
		case GUILD_JOIN_TYPE.INVITE :
			str += Manager.Inst.Reader.UIText["UI_GUILD_009"].Text;
			str += "/";
			str += Manager.Inst.Reader.UIText["UI_Character_004"].Text + " ";
			str += item.minLv;
			break;
		case GUILD_JOIN_TYPE.PRIVATE : 
			str += Manager.Inst.Reader.UIText["UI_GUILD_010"].Text;
			break;
		}
		nodes["LBType"].Label.text = str;
	}
	
	void SetGuildCapacity() {
		// The count comes from the list entry's joinNum, not from a member list, since search
		// results carry no members.
		nodes["LBCapacity"].Label.text = item.joinNum + "/" + Manager.Inst.Reader.CONST["Guild_Max_Member"].Value;
	}
	
	void SetTotalStage() {
		nodes["LBTotalStage"].Label.text = item.points.ToString();
	}
	
	/// <summary>
	/// GuildJoinListPanel.AllcateIcon binds this method by its name string through an
	/// EventDelegate, so renaming it silently breaks the row click.
	/// </summary>
	void CallDetailInfo() {
		Global.Data.Guild.SummaryReq(item.gid, OpenInfoPanel);
	}
	
	void OpenInfoPanel(System.Exception error, ReqBase reqBase) {
		try {
			if (error != null) {
				throw error;
			}
			
			// The reply must be a GuildSummary.Ack; its guild becomes data[0] for
			// GuildInfoPanel.Init.
			GuildSummary.Ack req = (GuildSummary.Ack)reqBase;
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_INFO_PANEL,req.guild);
		} catch ( System.Exception e ) {
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
		}
	}
}
