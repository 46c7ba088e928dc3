/*
 * Guild search panel: a name input, a search button and a recycled list of matching guilds. Init
 * builds the nodes, the row pool and the button handlers once, then loads the current results from
 * Global.Data.Guild.FindList. A search sends FindFirst; a "no rows" error is shown inline on the
 * search label, other errors as a popup, and a success reloads the list. Each row opens the
 * guild's details through GuildJoinListItem.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utils;
using App.Net;
using App.UI;
using App.Enum;
using App.Data;
using TBL;
using static Global;
using Manager = Core.Utils.Singleton<Table.Manager>;

public class GuildJoinListPanel : TSBasePanel {
	
	Dictionary<string,UnityNode> nodes;
	GameObject grid;
	EFUIWrapContent wrap;
	List<GameObject> prefabPool;
	List<GuildList.Item> nowItems;
	
	public override void Init (UI_PANEL panel, params object [] data)
	{
		base.Init ( panel, data );
		// Nodes are looked up under mainPanel after base.Init, and only on the first Init; the
		// pool, handlers and lists then persist for the life of the instance.
		if (nodes == null) {
			nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
			grid = nodes["GOItemGrid"].GameObject;
			wrap = grid.GetComponent<EFUIWrapContent>();
			prefabPool = new List<GameObject>();
			nowItems = new List<GuildList.Item>();
			SetEvent();
		}
		
		SetData();
	}
	
	void SetData() {
		SetSerachInfo();
		SetList();
	}
	
	void SetSerachInfo() {
		nodes["LBSearchName"].Label.text = Manager.Inst.Reader.UIText["UI_GUILD_032"].Text;
	}
	
	void SetEvent() {
		UIEventListener.Get(nodes["GOSearchBtn"].GameObject).onClick = ClickSearchBtn;
		UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
	}
	
	void ClickSearchBtn(GameObject go) {
		// The raw input value is sent as the search key without trimming.
		string keyCode = nodes["GOSearchInput"].transform.GetComponent<UIInput>().value;
		Global.Data.Guild.FindFirst(keyCode,RecvGuildFind);
	}
	
	void RecvGuildFind(System.Exception error, AckBase pAck = null) {
		try {
			if (error != null) {
				// The no-results error is handled in place: the search label turns yellow with
				// UI_GUILD_006 and the list keeps its previous contents.
				if (error.Message == "__guild_no_rows") {
					nodes["LBSearchName"].Label.color = new Color32(255,255,0,255);
					nodes["LBSearchName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_006");
					return;
				} else {
					throw error;
				}
			}
			// On success the rows are rebuilt from the shared FindList and the wrap content
			// re-sorted.
			SetListItem();
			SortList();
			
		} catch ( System.Exception e ) {
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
		}
	}

	/// <summary>
	/// Returns true when the name is rejected (fewer than 2 characters or containing special text)
	/// and writes the reason on the search label in yellow; false means it passed.
	/// </summary>
	bool CheckNickName(string name) {
		if (name.Length < 2) {
			nodes["LBSearchName"].Label.color = new Color32(255,255,0,255);
			nodes["LBSearchName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_066");
			return true;
		}
		if (Global.Manager.UI.Util.CheckSpecialText(name)) {
			nodes["LBSearchName"].Label.color = new Color32(255,255,0,255);
			nodes["LBSearchName"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_136");
			return true;
		}
		return false;
	}
	
	void SetList() {
		SetListItem();
		if (prefabPool.Count < 1) {
			// Nine rows are created on the first build only, with rows past the result count
			// hidden; afterwards OnInitializeItem refills them while scrolling.
			for( int i = 0; i < 9; ++i )
			{
				if( nowItems.Count > i ){
					AllcateIcon(nowItems[i]);
				}else{
					AllcateIcon(null);
				}
			}
		}
	}
	
	void AllcateIcon(GuildList.Item item){
		GameObject newUI = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildJoinListItem",true);
		Global.Manager.UI.Util.SetChild(grid,newUI);
		UIEventTrigger triggerBtn = newUI.GetComponent<UIEventTrigger>();
		if( item != null ){
			GuildJoinListItem script = newUI.GetComponent<GuildJoinListItem>();
			script.Init(item);
			newUI.SetActive(true);
		}else{
			newUI.SetActive(false);
		}
		// The click binding is added for hidden rows too, because the wrap content may later show
		// them with a new item.
		if (triggerBtn != null) {
			EventDelegate eventDele = new EventDelegate();
			eventDele.Set(newUI.GetComponent<GuildJoinListItem>(),"CallDetailInfo");
			triggerBtn.onClick.Add(eventDele);
		}
		prefabPool.Add(newUI);
	}

	void SetListItem() {
		nowItems.Clear();
		// nowItems refers to the shared FindList rather than a copy, so rows show whatever the
		// last search stored there.
		nowItems = Global.Data.Guild.FindList;
		wrap.onInitializeItem = OnInitializeItem;
		SortList();
	}
	
	/// <summary>
	/// A negative realIndex is taken as its absolute value, so -2 shows result 2; rows past the
	/// result count are hidden.
	/// </summary>
	void OnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
		if( nowItems.Count > Mathf.Abs(realIndex) )
		{
			var item = nowItems[Mathf.Abs(realIndex)];
			GuildJoinListItem script = go.GetComponent<GuildJoinListItem>();
			script.Init(item);
			go.name = item.name;
			go.SetActive(true);
		}else{
			go.SetActive(false);
		}
	}
	
	void SortList() {
		wrap.SetMinMaxIndex(nowItems.Count);
		wrap.ResetClipping();
		wrap.SortBasedOnScrollMovement();
	}
	
}
