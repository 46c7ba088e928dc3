/*
 * Implements a small popup that loads one of up to three saved weapon decks onto the player's
 * units. Init closes the panel at once when the user has no deck under key 1001. Otherwise it
 * caches the child nodes, wires the open and close buttons once, collapses the popup and places it
 * at the coordinates passed in. Opening the popup shows a close button and one select button per
 * saved deck. A click reaches LoadDeck, which applies the deck's weapons and pets, settles which
 * pet leads, shows a short message and collapses the popup again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Enum;
using App.Net;
using UnityEngine;

public class WeaponSetSelecter : BasePanel
{

    /// <summary>
    /// Root object that SetPanelEnabled shows or hides as a whole.
    /// </summary>
    [SerializeField] GameObject container;

    /// <summary>
    /// Child nodes keyed by object name, filled on the first Init and reused on later calls.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, App.UI.UnityNode> nodes;

    public Transform wpSelectGrp;

    /// <summary>
    /// UI text keys that CRLoopDesc shows in turn.
    /// </summary>
    private List<string> DeckDesc = new List<string>() { "UI_SaveDeck_013", "UI_SaveDeck_014" };

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Without a deck under key 1001, the panel ends and none of the setup below runs.
        if (!Global.Data.User.Decks.ContainsKey(1001))
        {
            EndPanel();
            return;
        }

        // The lookup and the event wiring happen only once, so a panel that is initialised again
        // keeps its handlers.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            SetWpSelectEvent();
        }
        SetData();
        // data[0] and data[1] must be boxed floats, because unboxing any other numeric type throws
        // InvalidCastException.
        SetPosition((float)data[0], (float)data[1]);
    }

    /// <summary>
    /// Starts the popup collapsed: both close buttons and the deck list are hidden.
    /// </summary>
    private void SetData()
    {
        nodes["GOAbleBtn"].GameObject.SetActive(false);
        nodes["GODisableBtn"].GameObject.SetActive(false);
        nodes["GOWPSelectGrp"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Shows exactly one of the two close buttons, chosen by IsAbleUseDeck(1). Both buttons lead to
    /// ClickCloseSelecterBtn.
    /// </summary>
    private void SetActiveSelecter()
    {
        nodes["GOAbleBtn"].GameObject.SetActive(false);
        nodes["GODisableBtn"].GameObject.SetActive(false);

        if (Global.Data.User.IsAbleUseDeck(1))
        {
            nodes["GODisableBtn"].GameObject.SetActive(true);
        }
        else
        {
            nodes["GOAbleBtn"].GameObject.SetActive(true);
        }
    }

    private void SetActiveItem()
    {
        nodes["GOWPSelectGrp"].GameObject.SetActive(true);

        var decks = Global.Data.User.Decks;

        // Slot i uses deck key i and the nodes GOSelect{i}Btn and LBSelect{i}Name. For example,
        // decks with keys 1 and 3 show buttons 1 and 3 and hide button 2.
        for (var i = 1; i < 4; ++i)
        {
            var butNode = $"GOSelect{i}Btn";
            var lableNode = $"LBSelect{i}Name";
            if (decks.ContainsKey(i))
            {
                // Assigning onClick replaces the earlier delegate, so opening the popup again does
                // not stack handlers.
                UIEventListener.Get(nodes[butNode].GameObject).onClick = ClickWPSelectBtn;
                var name = decks[i].name == string.Empty ? "-" : decks[i].name;
                nodes[lableNode].Label.text = name;
                nodes[butNode].GameObject.SetActive(true);
            }
            else
            {
                nodes[butNode].GameObject.SetActive(false);
            }
        }
    }

    private void SetPosition(float x, float y)
    {
        // On iPhone X the x position is shifted by a fixed offset before it is applied.
        if (Global.IsIPhoneX()) x += Global.IPhoneXOffset;
        wpSelectGrp.transform.localPosition = new Vector3(x, y, 0);
    }

    private void SetWpSelectEvent()
    {
        UIEventListener.Get(nodes["GOWPSelectOpenBtn"].GameObject).onClick = ClickWPSelectOpen;
        UIEventListener.Get(nodes["GOAbleBtn"].GameObject).onClick = ClickCloseSelecterBtn;
        UIEventListener.Get(nodes["GODisableBtn"].GameObject).onClick = ClickCloseSelecterBtn;
    }

    private void ClickWPSelectOpen(GameObject go)
    {
        SetActiveSelecter();
        SetActiveItem();
    }

    private void ClickCloseSelecterBtn(GameObject go)
    {
        nodes["GOAbleBtn"].GameObject.SetActive(false);
        nodes["GODisableBtn"].GameObject.SetActive(false);
        nodes["GOWPSelectGrp"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Applies the saved deck at idx. The deck must exist under that key, or the indexer throws.
    /// </summary>
    private void LoadDeck(int idx)
    {
        long equippedPetId = 0;
        int leaderPos = 0;
        bool existLeaderPet = false;

        var deck = Global.Data.User.Decks[idx];
        foreach (var item in deck.items)
        {
            // Item keys are unit positions stored as strings, and values are weapon slot numbers.
            // Each slot is set on the unit first, then unselected and equipped in the panel.
            int pos = System.Convert.ToInt32(item.Key);
            int slotnum = item.Value;

            Global.Manager.UI.Data.Unit[pos].Base.SetWeapon(slotnum);
            Global.Manager.UI.Panel.UnselectWeapon(slotnum);
            Global.Manager.UI.Panel.EquipWeapon(slotnum);
        }

        if (deck._savedPets != null)
        {
            foreach (KeyValuePair<string, SavedPetInfo> item in deck._savedPets)
            {
                int pos = System.Convert.ToInt32(item.Key);
                long petid = item.Value._nPetId;

                // The pet that currently leads on this unit loses its leader flag before the saved
                // pet is applied.
                if (Global.Manager.UI.Data.Unit[pos].Base.HasLeaderPet)
                {
                    equippedPetId = Global.Manager.UI.Data.Unit[pos].Base.EquippedPetId;
                    Global.Data.User.PetInven[equippedPetId].SetLeader(false);
                }

                // A pet id of 0 marks an empty saved slot, and that unit's pet is left unchanged.
                if (petid == 0)
                {
                }
                else if (Global.Data.User.Pets.ContainsKey(petid) == false)
                {
                    // A saved leader pet the user no longer owns only records its position;
                    // leadership falls back to whatever pet that unit now has, if any.
                    if (item.Value._bLeader)
                    {
                        leaderPos = pos;
                    }
                }
                else
                {
                    // changed tells EquipPet whether the saved pet differs from the one the unit
                    // already has.
                    bool changed = Global.Manager.UI.Data.Unit[pos].Base.EquippedPetId != petid;
                    Global.Manager.UI.Data.Unit[pos].Base.EquipPet(petid, changed);
                    if (item.Value._bLeader)
                    {
                        Global.Data.User.PetInven[petid].SetLeader(true);
                        Global.Manager.UI.Data.Unit[pos].Base.SetLeaderPet(petid, true);
                        existLeaderPet = true;
                    }
                }
            }

            // Fallback order: pet on the remembered leader position (when that unit has one), else
            // the first equipped pet in the inventory.
            if (existLeaderPet == false)
            {
                // A leaderPos of 0 counts as no recorded position. The pet that unit now has must
                // still be in the inventory.
                if (leaderPos != 0 && Global.Data.User.PetInven.ContainsKey(Global.Manager.UI.Data.Unit[leaderPos].Base.EquippedPetId))
                {
                    long leaderpetid = Global.Manager.UI.Data.Unit[leaderPos].Base.EquippedPetId;
                    Global.Data.User.PetInven[leaderpetid].SetLeader(true);
                    existLeaderPet = true;
                }
                else
                {
                    // Any current leader is cleared first, so at most one pet leads after the
                    // fallback.
                    Pet petLeader = Global.Data.User.PetInven.Values.FirstOrDefault(p => p.leader);
                    if (petLeader != null) petLeader.SetLeader(false);
                    // FirstOrDefault on an empty match yields a default pair whose Value is null,
                    // so no pet becomes leader when none is equipped.
                    Global.Data.User.PetInven.Where(item => item.Value.petId != 0 && item.Value.equip == true).FirstOrDefault().Value?.SetLeader(true);
                    Core.Utils.AppLogger.Debug("No LeaderPet", Global.Data.User.Uid, Global.Data.User.Nick + ",WeaponSelect");
                }
            }

            // The pet info is refreshed only while the game info panel is open.
            if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
            {
                Global.Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefreshPetinfo();
            }
        }

        string deckName = deck.name == string.Empty ? "-" : deck.name;
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, string.Format(Global.Manager.UI.Util.UIText("UI_SaveDeck_011"), deckName));
        // Passing null is harmless because the close handler ignores its argument.
        ClickCloseSelecterBtn(null);
    }

    private void ClickWPSelectBtn(GameObject go)
    {
        // Maps the clicked button's name to a deck key. Any other name does nothing.
        switch (go.name)
        {
            case "GOSelect1Btn":
                LoadDeck(1);
                break;
            case "GOSelect2Btn":
                LoadDeck(2);
                break;
            case "GOSelect3Btn":
                LoadDeck(3);
                break;
        }
    }

    private IEnumerator CRLoopDesc()
    {
        int i = 0;
        while (true)
        {
            // i++ % Count alternates indices 0, 1, 0 and so on, so the text switches every 1.5
            // seconds until the coroutine is stopped.
            nodes["LBDeckDesc"].Label.text = Global.Manager.UI.Util.UIText(DeckDesc[i++ % DeckDesc.Count]);
            yield return new WaitForSeconds(1.5f);
        }
    }

    public void SetPanelEnabled(bool b)
    {
        container.SetActive(b);
    }
}
