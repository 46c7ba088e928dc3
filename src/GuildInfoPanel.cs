/*
 * Shows one guild's details (name, join type, emblem, member count, points and notice), a
 * scrolling list of its members, and a join button whose state depends on the player and the
 * guild. Init caches child nodes and builds the row pool once, then stores the guild and refreshes
 * the list and labels. The join button sends a request; RecvData either closes this panel (and
 * chains the join panel into the common guild panel) or redraws the button. Request errors end in
 * a popup.
 */
using UnityEngine;
using System.Collections.Generic;
using App.UI;
using App.Enum;
using App.Net;
using TBL;
using Core.Utils;
using static Global;
using Manager = Core.Utils.Singleton<Table.Manager>;


public class GuildInfoPanel : TSBasePanel {
	
	/// <summary>
	/// Child nodes of this panel keyed by object name; every setter below reads labels and sprites
	/// from it.
	/// </summary>
	Dictionary<string,UnityNode> nodes;
	GameObject grid;
	EFUIWrapContent wrap;
	List<GameObject> prefabPool;
	/// <summary>
	/// Guild being shown, taken from data[0] on each Init; SetData and the join request both read
	/// it.
	/// </summary>
	Guild item;
	List<Guild.Join> nowItems;
	public override void Init (UI_PANEL panel, params object [] data){
		// Node lookup, the row pool and the close handler are created only on the first Init;
		// later Init calls on the same instance reuse them and only refresh the guild, list and
		// labels.
		if (nodes == null) {
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
			grid = nodes["GOItemGrid"].GameObject;
			wrap = grid.GetComponent<EFUIWrapContent>();
			prefabPool = new List<GameObject>();
			nowItems = new List<Guild.Join>();
			SetEvent();
		}
		base.Init ( panel, data );
		// data[0] must be a Guild; GuildJoinListItem.OpenInfoPanel passes the summary reply's
		// guild here.
		item = (Guild)data[0];
		SetList();
		SetData();
	}
	
	void SetData() {
		SetGuildName();
		SetGuildType();
		SetEmblem();
		SetGuildCapacity();
		SetTotalStage();
		SetGuildNotice();
		SetJoinBtn();
	}
	
	void SetGuildName() {
		nodes["LBNGuildName"].Label.text = item.name;
	}
	
	void SetGuildType() {
		string str = string.Empty;
		// PUBLIC and INVITE show the join type text, "/", the level label and minLv (for example
		// type text + "/" + label + " 10"); PRIVATE shows only its type text; any other value
		// leaves the label empty.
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
		nodes["LBGuildType"].Label.text = str;
	}
	
	void SetEmblem() {
		GuildIcon icons = Manager.Inst.Reader.GuildIcon;
		// Emblem ids below 1 are raised to 1, so the icon table is always indexed from 1 up; for
		// example bg 0 reads row 1's BGColor.
		int bgid = item.emblem.bg < 1 ? 1 : item.emblem.bg;
		int colorid = item.emblem.color < 1 ? 1 : item.emblem.color;
		int iconid = item.emblem.mark < 1 ? 1 : item.emblem.mark;
		nodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(icons[bgid].BGColor);
		nodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(icons[colorid].IconColor);
		nodes["GOMark"].Sprite.spriteName = icons[iconid].Icon;
	}
	
	void SetGuildCapacity() {
		// Shows current members over the table maximum; 12 joined members gives "12/" followed by
		// the Guild_Max_Member value.
		nodes["LBCapacity"].Label.text = item.joins.Count + "/" + Manager.Inst.Reader.CONST["Guild_Max_Member"].Value;
	}
	
	void SetTotalStage() {
		nodes["LBMaxStage"].Label.text = item.points.ToString();
	}
	
	void SetJoinBtn() {
		// A player under the guild's minimum level, or one who already has guild data, gets the
		// cover shown and no click handler.
		if (Global.Data.User.PartyLv < item.minLv || Global.Data.Guild.Data != null) {
			nodes["LBGuildJoinBtn"].Label.text = Manager.Inst.Reader.UIText["UI_GUILD_063"].Text;
			nodes["GOGuildJoinBtnCover"].GameObject.SetActive(true);
			UIEventListener.Get(nodes["GOGulidJoinBtn"].GameObject).onClick = null;
		} else if (Global.Data.Guild.IsJoinReq(item.gid)) {
			nodes["LBGuildJoinBtn"].Label.text = Manager.Inst.Reader.UIText["UI_GUILD_062"].Text;
			nodes["GOGuildJoinBtnCover"].GameObject.SetActive(true);
			UIEventListener.Get(nodes["GOGulidJoinBtn"].GameObject).onClick = null;
		} else {
			nodes["LBGuildJoinBtn"].Label.text = Manager.Inst.Reader.UIText["UI_GUILD_063"].Text;
			nodes["GOGuildJoinBtnCover"].GameObject.SetActive(false);
			UIEventListener.Get(nodes["GOGulidJoinBtn"].GameObject).onClick = ClickJoinBtn;
		}
	}
	
	void SetEvent() {
		UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
	}
	
	void SetGuildNotice() {
		nodes["LBGuildDesc"].Label.text = item.notice;
	}
	
	void SetList() {
		SetListItem();
		// Rows are created only on the first build: eight are loaded, the first ones bound to
		// members and the rest hidden; later builds rely on the wrap content recycling these rows
		// through OnInitializeItem.
		if (prefabPool.Count < 1) {
			for( int i = 0; i < 8; ++i )
			{
				if( nowItems.Count > i ){
					AllcateIcon(nowItems[i]);
				}else{
					AllcateIcon(null);
				}
			}
		}
	}
	
	void SetListItem() {
		nowItems = item.joins;
		wrap.onInitializeItem = OnInitializeItem;
		SortList();
	}
	/// <summary>
	/// realIndex is used as its absolute value, so -3 and 3 both show member 3; an index at or past
	/// the member count hides the row.
	/// </summary>
	public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
		if( nowItems.Count > Mathf.Abs(realIndex) )
		{
			var item = nowItems[Mathf.Abs(realIndex)];
			GuildSummaryItem script = go.GetComponent<GuildSummaryItem>();
			script.Init(item);
			go.name = item.nick.ToString();
			go.SetActive(true);
		}else{
			go.SetActive(false);
		}
	}
	
	void AllcateIcon(Guild.Join item){
		GameObject newUI = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildSummaryItem",true);
		Global.Manager.UI.Util.SetChild(grid,newUI);		
		if( item != null ){
			GuildSummaryItem script = newUI.GetComponent<GuildSummaryItem>();
			script.Init(item);
			newUI.SetActive(true);
		}else{
			newUI.SetActive(false);
		}
		prefabPool.Add(newUI);
	}
	
	void SortList() {
		// The wrap content is bounded by the member count, then its clipping is reset and the
		// visible rows reordered so they are initialised again.
		wrap.SetMinMaxIndex(nowItems.Count);
		wrap.ResetClipping();
		wrap.SortBasedOnScrollMovement();
	}
	
	void ClickJoinBtn(GameObject go) {
		nodes["GOGulidJoinBtn"].transform.GetComponent<EFUISoundPlay>().OnApply();
		Global.Data.Guild.Join(item.gid,RecvData);
	}
	
	/// <summary>
	/// An error is rethrown so the single catch below shows the popup, using the error message as a
	/// UI text key.
	/// </summary>
	void RecvData(System.Exception error, ReqBase req) {
		try {
			if (error != null) {
				throw error;
			}
			
			if (req != null) {
				// When the join panel is open, its finish callback opens the common guild panel in
				// JOIN mode for this gid, and this panel's finish callback ends the join panel;
				// both are registered before EndPanel runs.
				if (Global.Manager.UI.Panel.IsActive(UI_PANEL.GUILD_JOIN_PANEL)) {
					GameObject guilJoinPanel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.GUILD_JOIN_PANEL);
					TSBasePanel script = guilJoinPanel.GetComponent<TSBasePanel>();
					script.AddAniTweenFinishEvent(()=>{
						Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_COMMON_PANEL,GuildCommonPanel.PANEL_TYPE.JOIN,item.gid);				
					});
					AddAniTweenFinishEvent(()=>{
						guilJoinPanel.GetComponent<TSBasePanel>().EndPanel();
					});
				}
				EndPanel();
			} else {
				// A reply with neither error nor request leaves the panel open and redraws the
				// join button state.
				SetJoinBtn();
			}
			
		} catch ( System.Exception e ) {
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
		}
	}
}
