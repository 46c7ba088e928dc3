/*
 * Collapsible selector that loads one of the three numbered decks without opening the save panel.
 * Init caches child nodes by name and wires the open and close buttons once, then SetData
 * collapses the selector to its open button. Opening it shows one of two close buttons and lists a
 * button for each deck stored under keys 1 to 3. Picking one applies that deck's weapons and pets
 * locally, shows a toast and collapses the list again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static Global;
using App.UI;
using System.Linq;
using App.Enum;
using App.Net;
using Core.Utils;

public class WeaponSelecterPopup : MonoBehaviour
{
    /// <summary>
    /// Child nodes of this object keyed by name; lookups index it directly and throw for names that
    /// are missing.
    /// </summary>
    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Text keys shown in turn by CRLoopDesc; the index takes tick % 2, so the list must hold at
    /// least two entries.
    /// </summary>
    private List<string> DeckDesc = new List<string> {"UI_SaveDeck_013", "UI_SaveDeck_014"}; 

    /// <summary>
    /// Unity calls Awake once when the component is loaded, so the node cache and events are set up
    /// before any click.
    /// </summary>
    public void Awake()
    {
        Init();          
    }
    
    /// <summary>
    /// Events are wired only on the first call, while nodes is null, so later calls just reset the
    /// view through SetData.
    /// </summary>
    public void Init()
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);

            SetWpSelectEvent();
        }  
          
        SetData();
    }
    
    /// <summary>
    /// Collapsed state: only the open button is visible.
    /// </summary>
    private void SetData() 
    {
        nodes["GOAbleBtn"].GameObject.SetActive(false);
        nodes["GODisableBtn"].GameObject.SetActive(false);
        nodes["GOWPSelectGrp"].GameObject.SetActive(false);
        nodes["GOWPSelectOpenBtn"].GameObject.SetActive(true);
    }
    
    /// <summary>
    /// Exactly one of the two close buttons ends up visible, GODisableBtn when slot 1 is usable and
    /// GOAbleBtn otherwise; both run the same close handler.
    /// </summary>
    private void SetActiveSelecter()
    {        
        // 무기세팅 닫기버튼 활성화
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
    
    /// <summary>
    /// Rebuilt on every open: the button for slot i (1 to 3) is shown and wired only when a deck
    /// exists under that key, and an empty name is shown as "-".
    /// </summary>
    private void SetActiveItem()
    {
        // 무기세팅 리스팅 활성화
        nodes["GOWPSelectGrp"].GameObject.SetActive(true);
        
        int deckLength = Global.Data.User.Decks.Count;
        
        for (int i = 1; i < 4; i++)
        {
            string item = "GOSelect" + i + "Btn";
            string name = "LBSelect" + i + "Name";
            
            if (Global.Data.User.Decks.ContainsKey(i))
            {
                UIEventListener.Get(nodes[item].GameObject).onClick = this.ClickWPSelectBtn;
                string value = Global.Data.User.Decks[i].name == string.Empty ? "-" : Global.Data.User.Decks[i].name;
                nodes[name].Label.text = value;
                nodes[item].GameObject.SetActive(true);
            }
            else
            {
                nodes[item].GameObject.SetActive(false);
            }

        }
    }
    
    private void SetPosition(float x, float y)
    {
    }

    private void SetWpSelectEvent()
    {
        UIEventListener.Get(nodes["GOWPSelectOpenBtn"].GameObject).onClick = this.ClickWPSelectOpen;

        UIEventListener.Get(nodes["GOAbleBtn"].GameObject).onClick = this.ClickCloseSelecterBtn;
        UIEventListener.Get(nodes["GODisableBtn"].GameObject).onClick = this.ClickCloseSelecterBtn;
    }
    
    private void ClickWPSelectOpen(GameObject go)
    {
        SetActiveSelecter();
        SetActiveItem();
    }
    
    /// <summary>
    /// The clicked object is not read, which is why LoadDeck can call this with null.
    /// </summary>
    private void ClickCloseSelecterBtn(GameObject go)
    {
        nodes["GOAbleBtn"].GameObject.SetActive(false);
        nodes["GODisableBtn"].GameObject.SetActive(false);
        nodes["GOWPSelectGrp"].GameObject.SetActive(false);
    }
    
    /// <summary>
    /// Restores a stored deck locally: it sets each unit's weapon, re-equips saved pets, and
    /// ensures a leader pet, then reports by toast and collapses the selector. Decks[idx] throws if
    /// the slot is empty, but the list only offers slots that exist.
    /// </summary>
    private void LoadDeck(int idx)
    {
        long presentEquipPetId = 0;
        int DaepyoKey = 0;

        bool isSetLeader = false;

        bool isNeedToUpdatePetList = false;

        Deck deck = Global.Data.User.Decks[idx];

        Dictionary<string, int>.Enumerator itemEnum = deck.items.GetEnumerator();

        Dictionary<string, SavedPetInfo>.Enumerator petEnum = new Dictionary<string, SavedPetInfo>().GetEnumerator();

        // A null _savedPets makes GetEnumerator throw; the catch keeps the empty enumerator and
        // leaves the flag false, so pets are skipped.
        try
        {
            petEnum = deck._savedPets.GetEnumerator();

            isNeedToUpdatePetList = true;
        }
        catch
        {}
        
        // Keys are parsed with Convert.ToInt32 to index units; each weapon is set on the unit,
        // then unselected and equipped on the panel.
        while (itemEnum.MoveNext())
        {
            int id = System.Convert.ToInt32(itemEnum.Current.Key);
            int weaponIdx = itemEnum.Current.Value;

            
            Global.Manager.UI.Data.Unit[id].Base.SetWeapon(weaponIdx);
            Global.Manager.UI.Panel.UnselectWeapon(weaponIdx);
            Global.Manager.UI.Panel.EquipWeapon(weaponIdx);
        }

        if (isNeedToUpdatePetList)
        {
            while (petEnum.MoveNext())
            {
                // For each saved pet, the unit's current leader flag is cleared first. Id 0 is
                // skipped. An unowned pet is skipped, and its unit is remembered in DaepyoKey if
                // it was saved as leader. An owned pet is equipped, and made leader when flagged.
                int id = System.Convert.ToInt32(petEnum.Current.Key);
                long petId = petEnum.Current.Value._nPetId;
                bool isLeader = petEnum.Current.Value._bLeader;

                if (Global.Manager.UI.Data.Unit[id].Base.HasLeaderPet)
                {
                    presentEquipPetId = Global.Manager.UI.Data.Unit[id].Base.EquippedPetId;
                    Global.Data.User.PetInven[presentEquipPetId].SetLeader(false);
                }

                if (petId == 0)
                {
                }
                else if (!Global.Data.User.Pets.ContainsKey(petId))
                {
                    //대표 펫으로 저장한 petId가 보유하고 있는 펫이 없으면 3001에서 직접 대표번호를 찾아 대표펫 default 셋팅 해줘야 함.
                    if (petEnum.Current.Value._bLeader)
                    {
                        DaepyoKey = id;
                    }
                    continue;
                }
                else
                {
                    bool isSetPetSlot = false;
                    // The slot flag is true only when the unit is not already wearing this pet.
                    if (Global.Manager.UI.Data.Unit[id].Base.EquippedPetId == petId)
                    {
                        isSetPetSlot = false;
                    }
                    else
                    {
                        isSetPetSlot = true;
                    }
                    Global.Manager.UI.Data.Unit[id].Base.EquipPet(petId, isSetPetSlot);

                    if (petEnum.Current.Value._bLeader)
                    {
                        Global.Data.User.PetInven[petId].SetLeader(true);
                        Global.Manager.UI.Data.Unit[id].Base.SetLeaderPet(petId, true);
                        isSetLeader = true;
                    }
                }
            }

            if (!isSetLeader)
            {
                // Falls back to the current pet of the unit whose saved leader is no longer owned;
                // if no such unit (or pet) exists, the first equipped pet, if any, becomes leader.
                if (DaepyoKey != 0 && Global.Data.User.PetInven.ContainsKey(Global.Manager.UI.Data.Unit[DaepyoKey].Base.EquippedPetId))
                {
                    // 대표펫 번호를 찾았으니 default로 셋팅

                    // 펫이 장착 변경한 경우
                    long petId = Global.Manager.UI.Data.Unit[DaepyoKey].Base.EquippedPetId;
                    Global.Data.User.PetInven[petId].SetLeader(true);
                    isSetLeader = true;
                }
                else
                {
                    // Pets에 대표 펫으로 이미 등록된 펫이 있으면 해제
                    Pet item = Global.Data.User.PetInven.Values.FirstOrDefault(p => p.leader == true);
                    // Any leftover leader is cleared first. In the line below, FirstOrDefault
                    // returns a default pair with a null Value when no equipped nonzero pet
                    // exists, and ?. then skips SetLeader.
                    if (item != null)
                    {
                        item.SetLeader(false);
                    }

                    // Global.Data.User.Pets의 첫번째 값을 대표로 설정
                    Global.Data.User.PetInven.Where(pair => pair.Value.petId != 0 && pair.Value.equip == true).FirstOrDefault().Value?.SetLeader(true);

                    AppLogger.Debug("No LeaderPet", Global.Data.User.Uid, Global.Data.User.Nick + ",WeaponSelect");
                }
            }

            // The game info panel's pet view is refreshed only while that panel is open.
            if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
            {
                Global.Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefreshPetinfo();
            }
        }
        
        string name = deck.name == string.Empty ? "-" : deck.name;

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, string.Format(Global.Manager.UI.Util.UIText("UI_SaveDeck_011"), name));

        // Collapses the selector once the deck is applied; null is accepted because the handler
        // ignores its argument.
        ClickCloseSelecterBtn(null);
   }

    /// <summary>
    /// Only the three numbered select buttons are handled; other names are ignored.
    /// </summary>
    private void ClickWPSelectBtn(GameObject go)
    {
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

    /// <summary>
    /// Alternates the description label between the two DeckDesc texts every 1.5 seconds until the
    /// coroutine is stopped: tick 0 shows the first, 1 the second, 2 the first again.
    /// </summary>
    IEnumerator CRLoopDesc()
    {
        int tick = 0;
        while (true)
        {
            nodes["LBDeckDesc"].Label.text = Global.Manager.UI.Util.UIText(DeckDesc[tick % 2]);
            tick++;
            // WaitForSeconds uses scaled time, so the alternation pauses while Time.timeScale is
            // 0.
            yield return new WaitForSeconds(1.5f);
        }
    }
}
