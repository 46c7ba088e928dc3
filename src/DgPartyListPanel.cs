/*
 * Shows a dungeon party editor: a grid of party slots, a scrollable list of every table character
 * plus the helper entry, a tip label and a "current / max" capacity label. Init copies the current
 * dungeon's Joins into dungeonJoinTemp, and all edits from list items go to that copy through the
 * IsSelectItem, AddJoinList and RemoveJoinList callbacks. Only OnClickConfirmBtn writes the copy
 * back to dungeon.Joins, refreshes the party panel and respawns characters. The first Init builds
 * the UI objects; later Inits reuse them and only reset their state.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utils;
using Core;
using App.UI;
using App.Enum;
using App.Net;
using Core.BigInt;
using Table;
using TBL.Data;
using App.Manager;
using GooglePlayGames;

public class DgPartyListPanel : TSBasePanel
{
    UILabel tipLabel;
    UILabel partyCountLabel;
    UIGrid partyGrid;
    UIGrid charListGrid;
    GameObject PenguinSlot;

    public List<DgPartyItem> partyCharObjList;
    public List<DgPartyListItem> invenCharObjList;
    public DgPartyItem penguinPartyItem;

    // 컨트롤용
    Dictionary<string, UnityNode> nodesGrp;

    App.Net.Dungeon dungeon;
    CDungeonData     dungeonTable;

    public List<int> dungeonJoinTemp;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // The panel edits the dungeon picked by the user's CurrentDungeon, so that value must be
        // set before the panel opens.
        dungeon = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon];

        // This must run before SetPartyCount and SetPartyList, which both read dungeonJoinTemp.
        CreateDungeonJoinTemp();

        // nodesGrp is null only on the first Init. The slot and list objects are created once, so
        // reopening the panel resets them instead of adding duplicates.
        if (nodesGrp == null)
        {
            partyCharObjList = new List<DgPartyItem>();
            invenCharObjList = new List<DgPartyListItem>();

            SetObject();
            // SetObject must come first because SetCharList needs charListGrid from the node
            // lookup.
            SetCharList();
        }
        else
        {
            ResetCharList();
        }

        SetPartyCount();
        SetTipText();
        SetPartyList();
    }

    void SetObject()
    {
        nodesGrp = Global.Manager.UI.Util.GetAllChild(transform);

        tipLabel = nodesGrp["LBTipText"].Label;
        partyCountLabel = nodesGrp["LBPartyCapacity"].Label;
        partyGrid = nodesGrp["GOPartyItemGrid"].GameObject.GetComponent<UIGrid>();
        charListGrid = nodesGrp["GOCharGrid"].GameObject.GetComponent<UIGrid>();
        PenguinSlot = nodesGrp["GOPenguinSlot"].GameObject;

        UIButton comfirmBtn = nodesGrp["GOBtnConfirm"].GameObject.GetComponent<UIButton>();
        EventDelegate.Add(comfirmBtn.onClick, new EventDelegate.Callback(OnClickConfirmBtn));

        UIEventListener.Get(nodesGrp["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;

    }

    void SetTipText()
    {
        dungeonTable = Singleton<Manager>.Inst.Reader.DungeonData[Global.Data.User.CurrentDungeon];
        string tipString = dungeonTable.DungeonTip;

        if(tipLabel){
            tipLabel.text = Global.Manager.UI.Util.UIText(tipString);
        }
    }

    /// <summary>
    /// Rebuilds the working copy from dungeon.Joins on every Init. Any changes left unconfirmed
    /// from an earlier opening are dropped.
    /// </summary>
    void CreateDungeonJoinTemp()
    {
        if(dungeonJoinTemp == null){
            dungeonJoinTemp = new List<int>();
        }
        else{
            dungeonJoinTemp.Clear();
        }

        for(int i = 0; i < dungeon.Joins.Count; i++)
        {
            dungeonJoinTemp.Add(dungeon.Joins[i]);
        }

    }

    /// <summary>
    /// Clears every slot with id 0, then refills slots in sorted-inventory order from the back.
    /// With 3 members, partyIndex is 2, so the first inventory match goes to slot 2, the next to
    /// slot 1 and the last to slot 0. Joined ids not found in SortedCharInven leave their slots
    /// empty.
    /// </summary>
    public void ResetParty()
    {
        SetPartyCount();

        for(int i = 0; i < partyCharObjList.Count; i++)
        {
            DgPartyItem item = partyCharObjList[i];
            item.Init(0, null);
        }

        int slotIndex = 0;
        int partyIndex = dungeonJoinTemp.Count - 1;
        foreach (int item in Global.Manager.UI.Data.SortedCharInven)
        {
            // Stops as soon as every member has been placed, so slotIndex never passes partyIndex
            // and the index below stays at 0 or above.
            if (slotIndex >= dungeonJoinTemp.Count)
            {
                break;
            }

            if (dungeonJoinTemp.Contains(item) == false)
            {
                continue;
            }

            DgPartyItem slot_item = partyCharObjList[partyIndex - slotIndex];

            slot_item.Init(item, null);

            slotIndex++;
        }

        partyGrid.Reposition();

    }

    void ResetCharList()
    {
        int count = invenCharObjList.Count;
        for(int i = 0; i < count; i++)
        {
            invenCharObjList[i].ResetListItem();
        }
    }

    /// <summary>
    /// Creates one list item for each entry in the Character table. Each item is wired to this
    /// panel's callbacks, so it reads and changes dungeonJoinTemp rather than dungeon.Joins.
    /// </summary>
    void SetCharList()
    {
        invenCharObjList.Clear();

        var iter = Singleton<Manager>.Inst.Reader.Character.GetEnumerator();
        while(iter.MoveNext())
        {
            GameObject itemObject = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGPartyListItem", true);
            charListGrid.AddChild(itemObject.transform);
            itemObject.transform.localPosition = Vector3.zero;
            itemObject.transform.localRotation = Quaternion.identity;
            itemObject.transform.localScale = Vector3.one;

            DgPartyListItem listItem = itemObject.GetComponent<DgPartyListItem>();
            CCharacter table = iter.Current.Value;
            listItem.isSelectItem = IsSelectItem;
            listItem.AddPartyList = AddJoinList;
            listItem.RemovePartyList = RemoveJoinList;

            listItem.Init(table.ID, false);

            invenCharObjList.Add(listItem);
        }

        // penguin slot
        GameObject penguinSlotObject = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DGPartyListItem", true);
        Global.Manager.UI.Util.SetChild(charListGrid.gameObject, penguinSlotObject, -1);
        DgPartyListItem penguinSlotItem = penguinSlotObject.GetComponent<DgPartyListItem>();
        penguinSlotItem.Init(Global.Data.User.Helper.Idx, false);
        invenCharObjList.Add(penguinSlotItem);

        charListGrid.Reposition();
    }


    /// <summary>
    /// Slots are built only when the list is empty, which is the first Init. Later calls go through
    /// ResetParty, which does the same fill without creating objects.
    /// </summary>
    void SetPartyList()
    {
        if(partyCharObjList.Count > 0)
        {
            ResetParty();
            return;
        }

        // The number of slots comes from the CONST table entry Char_Slot_Dungeon. AddJoinList and
        // SetPartyCount use that same entry as the maximum.
        int partyCount = (int)Singleton<Manager>.Inst.Reader.CONST["Char_Slot_Dungeon"].Value;

        for(int i = 0; i < partyCount; i++)
        {
            GameObject slotObject = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgPartyItem", true);
            partyGrid.AddChild(slotObject.transform);
            slotObject.transform.localPosition = Vector3.zero;
            slotObject.transform.localRotation = Quaternion.identity;
            slotObject.transform.localScale = Vector3.one;

            // DgPartyItem is created with new rather than taken from the prefab. Init(0,
            // transform) binds it to the loaded slot object and leaves the slot empty.
            DgPartyItem partyItem = new DgPartyItem();

            partyItem.Init(0, slotObject.transform);
            partyCharObjList.Add(partyItem);
        }

        int j = 0;
        int partyIndex = dungeonJoinTemp.Count - 1;
        foreach(int item in Global.Manager.UI.Data.SortedCharInven)
        {
            if(j >= dungeonJoinTemp.Count )
            {
                break;
            }

            if (dungeonJoinTemp.Contains(item) == false)
            {
                continue;
            }

            DgPartyItem slot_item = partyCharObjList[partyIndex - j];

            slot_item.Init(item, null);

            j++;
        }

        partyGrid.Reposition();

        // The helper's party slot is created once, under PenguinSlot, and is not part of
        // partyCharObjList or the count.
        GameObject penguin = Global.Manager.Resource.LoadUiResource("UI/Dungeon/DgPartyItem", true);
        Global.Manager.UI.Util.SetChild(PenguinSlot, penguin, -1);

        penguinPartyItem = new DgPartyItem();
        penguinPartyItem.Init(Global.Data.User.Helper.Idx, penguin.transform);

    }

    void SetPartyCount()
    {
        int maxCount = (int)Singleton<Manager>.Inst.Reader.CONST["Char_Slot_Dungeon"].Value;
        int curCount = dungeonJoinTemp.Count;

        // With 2 members and a limit of 4, the label reads as the UI_ETC_146 text followed by " :
        // 2 / 4".
        string countText = curCount.ToString() + " / " + maxCount.ToString();
        string capacityText = Global.Manager.UI.Util.UIText("UI_ETC_146") + " : " + countText;

        if(partyCountLabel){
            partyCountLabel.text = capacityText;
        }
    }

	public override void ClickCloseBtn(GameObject go)
	{
        EndPanel();
	}

    /// <summary>
    /// Commits the working copy by clearing dungeon.Joins and refilling it in dungeonJoinTemp
    /// order. Then it resets the party panel, if it loads, before recreating the dungeon characters
    /// and closing.
    /// </summary>
    public void OnClickConfirmBtn()
    {
        dungeon.Joins.Clear();

        for (int i = 0; i < dungeonJoinTemp.Count; i++) {
            dungeon.Joins.Add(dungeonJoinTemp[i]);
        }

        GameObject partyPanelObject = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.DUNGEON_PARTY_PANEL);
        if( partyPanelObject ){
            DgPartyPanel dgPanel = partyPanelObject.GetComponent<DgPartyPanel>();
            dgPanel.ResetDgParty();
        }

        DungeonJoin.Inst.CreateCharacter();
        EndPanel();
    }

    bool IsSelectItem(int idx)
    {
        // List.Find returns the matching value, or 0 when there is none. The result is true only
        // when idx is in the list and is not 0.
        int count = dungeonJoinTemp.Find(x => x ==  idx);
        return (count == 0) ? false : true;
    }

    void AddJoinList(int idx)
    {
        // Ignores additions once the party holds as many members as the Char_Slot_Dungeon limit
        // allows.
        if( dungeonJoinTemp.Count >= Singleton<Manager>.Inst.Reader.CONST["Char_Slot_Dungeon"].Value )
        {
            return;
        }

        dungeonJoinTemp.Add(idx);
    }

    void RemoveJoinList(int idx)
    {
        // Keeps at least one member. When only one remains, nothing is removed, whichever idx is
        // passed.
        if( dungeonJoinTemp.Count == 1 )
        {
            return;
        }

        dungeonJoinTemp.Remove(idx);
    }

}
