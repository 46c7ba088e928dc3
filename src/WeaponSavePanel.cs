/*
 * Drives the deck-saving panel, which has three numbered slots and two fixed slots keyed 1001 and
 * 2001. Each slot can store every character's current weapon and pet and later load them back.
 * Init caches the panel's child nodes by name once, then SetData wires the buttons, toggles the
 * cover overlays and fills slot labels from Global.Data.User.Decks. Saving and renaming both send
 * a DeckSave request through ApiTrans; only on a "success" reply is the deck written to user data
 * with AddDeck, and SetData then runs again to refresh the panel. Loading uses local deck data
 * only.
 */
using UnityEngine;
using App.Enum;
using static Global;
using App.UI;
using System.Linq;
using App.Net;
using Core.Utils;
using System.Collections.Generic;

public class WeaponSavePanel : TSBasePanel
{
    /// <summary>
    /// Child nodes of mainPanel keyed by object name; every lookup below indexes it directly, so a
    /// name absent from the prefab throws KeyNotFoundException.
    /// </summary>
    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Number of numbered slots (1 to isSlotCnt) walked by the loops in SetActiveBtn, SetDeckName
    /// and SetEvent; the 1001 and 2001 slots are handled outside those loops.
    /// </summary>
    int isSlotCnt = 3;

    public WeaponSavePanel() : base()
    {
        // do nothing
    }

    /// <summary>
    /// The node map is filled only while it is null, so a reused panel keeps its cached lookups,
    /// while SetData runs on every Init.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        // Runs before the node lookup, which reads mainPanel.
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
        }

        SetData();
    }

    /// <summary>
    /// Also called after every successful save, so each step must be repeatable; the onClick
    /// handlers are assigned rather than added, so repeated calls do not stack them.
    /// </summary>
    private void SetData()
    {
        SetEvent();

        SetActiveBtn();

        SetDeckName();
    }

    /// <summary>
    /// Every cover is hidden first and then re-shown from current data, so a second call starts
    /// from the same state as the first.
    /// </summary>
    private void SetActiveBtn()
    {
        nodes["GOSlot2Cover"].GameObject.SetActive(false);
        nodes["GOSlot3Cover"].GameObject.SetActive(false);

        nodes["GOSlot1LoadCover"].GameObject.SetActive(false);
        nodes["GOSlot2LoadCover"].GameObject.SetActive(false);
        nodes["GOSlot3LoadCover"].GameObject.SetActive(false);
        nodes["GOSlot" + 2001 + "LoadCover"].GameObject.SetActive(false);
        nodes["GOSlot" + 1001 + "LoadCover"].GameObject.SetActive(false);
        // For slot idx, the load cover shows when IsAbleUseDeck(idx) is false, and the lock cover
        // shows when the previous slot (key i) is not usable; for example, i = 2 checks slot 2 to
        // decide slot 3's cover, and slot 1 never gets a lock cover.
        for (int i = 0; i < isSlotCnt; i++)
        {
            int idx = i + 1;
            string cover = "GOSlot" + idx + "Cover";
            nodes[cover].GameObject.SetActive(false);

            if (!Global.Data.User.IsAbleUseDeck(idx))
            {
                string loadCover = "GOSlot" + idx + "LoadCover";
                nodes[loadCover].GameObject.SetActive(true);
            }

            if (i > 0 && !Global.Data.User.IsAbleUseDeck(i)) // 잠금상태 구슬처리
            {
                nodes[cover].GameObject.SetActive(true);
            }
        }

        // A fixed slot's load cover stays up until a deck has been stored under its key, which
        // happens only after its first successful save.
        if (!Global.Data.User.Decks.ContainsKey(1001L))
        {
            nodes["GOSlot" + 1001 + "LoadCover"].GameObject.SetActive(true); 
        }

        if (!Global.Data.User.Decks.ContainsKey(2001L))
        {
            nodes["GOSlot" + 2001 + "LoadCover"].GameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Fills each numbered slot's label with the stored deck name, or with the UI_SaveDeck_003 text
    /// when the slot has no deck or its name is empty.
    /// </summary>
    private void SetDeckName()
    {
        for (int i = 0; i < isSlotCnt; i++)
        {
            int idx = i + 1;

            string name = "LBSlot" + idx + "Name";

            // At i = 2 (slot 3) this tests key 1; if that key is absent the method returns and
            // slot 3's label keeps whatever text it already had.
            if (i > 1 && !Global.Data.User.Decks.ContainsKey(i - 1)) // 잠금상태면 다음 슬롯 이름표기는 스톱
            {
                return;
            }

            if (Global.Data.User.Decks.ContainsKey(idx))
            {
                nodes[name].Label.text = Global.Data.User.Decks[idx].name == string.Empty ? Global.Manager.UI.Util.UIText("UI_SaveDeck_003") : Global.Data.User.Decks[idx].name;
            }
            else
            {
                nodes[name].Label.text = Global.Manager.UI.Util.UIText("UI_SaveDeck_003");
            }

        }
    }
    
    /// <summary>
    /// Reads slot 1's name input, ignores empty text, and clears the field before sending, so the
    /// field is empty whatever the server replies.
    /// </summary>
    public void SaveDeck1Enter()
    {
        string idStr = nodes["GOSlot1NameInput"].transform.GetComponent<UIInput>().value;
        if (idStr.Length < 1)
        {
            return;
        }
        nodes["GOSlot1NameInput"].transform.GetComponent<UIInput>().value = string.Empty;
        SaveDeakName(idStr, 1);
    }

    /// <summary>
    /// Same as SaveDeck1Enter for slot 2's input.
    /// </summary>
    public void SaveDeck2Enter()
    {
        string idStr = nodes["GOSlot2NameInput"].transform.GetComponent<UIInput>().value;
        if (idStr.Length < 1)
        {
            return;
        }
        nodes["GOSlot2NameInput"].transform.GetComponent<UIInput>().value = string.Empty;
        SaveDeakName(idStr, 2);
    }

    /// <summary>
    /// Same as SaveDeck1Enter for slot 3's input.
    /// </summary>
    public void SaveDeck3Enter()
    {
        string idStr = nodes["GOSlot3NameInput"].transform.GetComponent<UIInput>().value;
        if (idStr.Length < 1)
        {
            return;
        }
        nodes["GOSlot3NameInput"].transform.GetComponent<UIInput>().value = string.Empty;
        SaveDeakName(idStr, 3);
    }

    /// <summary>
    /// Sends a rename request that reuses the slot's stored items, or a new Deck's items when the
    /// slot has none, so renaming does not change the saved weapons; no pets are placed on this
    /// request.
    /// </summary>
    private void SaveDeakName(string name, int idx)
    {
        DeckSave.Req req = new DeckSave.Req();
        req.idx = idx;
        req.name = name;
        if (Global.Data.User.Decks.ContainsKey(idx))
        {
            req.items = Global.Data.User.Decks[idx].items;
        }
        else
        {
            req.items = new Deck().items;
        }

        // PushSync passes this same request object back to SaveNameOnReq as reqBase.
        ApiTrans.Inst.PushSync(req, this.SaveNameOnReq);
    }

    /// <summary>
    /// On any result other than "success", shows a popup that uses the result string as a text key
    /// and leaves local data untouched. On success it builds a fresh Deck from only the request's
    /// name and items and stores it under the request's idx.
    /// </summary>
    private void SaveNameOnReq(string result, string reply, ReqBase reqBase)
    {
        if ("success" != result)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            return;
        }

        // 저장 성공
        // 현재 무기 셋에 대한 정보를 갱신
        DeckSave.Req saveDeckReq = (DeckSave.Req)reqBase;
        Deck deck = new Deck();

        deck.name = saveDeckReq.name;
        deck.items = saveDeckReq.items;

        Global.Data.User.AddDeck(saveDeckReq.idx, deck);

        SetData();
    }

    /// <summary>
    /// Snapshots every character in CharacterInven into a new deck: its weapon under character.idx,
    /// plus its equipped pet with a leader flag. A helper entry is then added. The slot's existing
    /// name is kept, or an empty string is used when the slot has no deck yet.
    /// </summary>
    private void SaveDecks(int idx)
    {
        Dictionary<string, Character>.Enumerator charEnum = Global.Data.User.CharacterInven.GetEnumerator();
        string name = string.Empty;
        Deck deck = new Deck();

        if (Global.Data.User.Decks.ContainsKey(idx))
        {
            name = Global.Data.User.Decks[idx].name;
        }

        while (charEnum.MoveNext())
        {
            Character character = charEnum.Current.Value;

            deck.items.Add(character.idx, character.weapon);

            // The leader lookup is made only for a nonzero pet id; id 0 is stored as a no-pet
            // entry with a false flag.
            long petId = character.equipPetId;
            if (petId != 0)
                deck._savedPets.Add(character.idx, new SavedPetInfo(petId, PetUtil.isLeader(petId)));
            else
                deck._savedPets.Add(character.idx, new SavedPetInfo(petId, false));
        }

        // If reading Helper throws, the defaults are restored, so the deck still gets a helper
        // entry under key 3001 with pet id 0.
        int idxHelper = 3001;
        long equipHelper = 0;
        try
        {
            idxHelper = Global.Data.User.Helper.Idx;
            equipHelper = Global.Data.User.Helper.EquippedPetId;
        }
        catch (System.Exception e)
        {
            idxHelper = 3001;
            equipHelper = 0;
        }

        // A nonzero helper pet takes its leader flag from PetUtil.isLeader; otherwise an empty
        // entry is saved under the helper's key.
        if (equipHelper != 0)
        {
            deck._savedPets.Add(idxHelper, new SavedPetInfo(Global.Data.User.Helper.EquippedPetId, PetUtil.isLeader(equipHelper)));
        }
        else
        {
            deck._savedPets.Add(idxHelper, new SavedPetInfo(equipHelper, false));
        }

        DeckSave.Req req = new DeckSave.Req();

        req.idx = idx;
        req.items = deck.items;
        req.pets = deck._savedPets;
        req.name = name;

        ApiTrans.Inst.PushSync(req, this.SaveDeckOnReq);
    } 

    /// <summary>
    /// Failure shows the same popup as SaveNameOnReq. On success the deck, including its pets, is
    /// stored locally and a toast names it: "-" for an empty name, and a fixed text for 1001 or
    /// 2001 whatever the stored name. SetData then refreshes this panel.
    /// </summary>
    private void SaveDeckOnReq(string result, string reply, ReqBase reqBase)
    {
        if ("success" != result)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            return;
        }

        // 저장 성공
        // 현재 무기 셋에 대한 정보를 갱신
        DeckSave.Req saveDeckReq = (DeckSave.Req)reqBase;
        Deck deck = new Deck();

        deck.name = saveDeckReq.name;
        deck.items = saveDeckReq.items;
        deck._savedPets = saveDeckReq.pets;

        string name = deck.name == string.Empty ? "-" : deck.name;

        if (saveDeckReq.idx == 1001)
        {
            name = Global.Manager.UI.Util.UIText("UI_SaveDeck_009");
        }
        if (saveDeckReq.idx == 2001)
        {
            name = Global.Manager.UI.Util.UIText("UI_SaveDeck_013");
        }
        Global.Data.User.AddDeck(saveDeckReq.idx, deck);

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, string.Format(Global.Manager.UI.Util.UIText("UI_SaveDeck_007"), name));

        // Game Panel 무기 정보 풀세팅
        SetData();
        // IsActivePanel returns UI_PANEL.NONE when the game info panel is not open; only an open
        // one has its weapon and pet views refreshed.
        if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
        {
            Global.Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefreshWeaponCurrent();
            Global.Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefreshPetinfo();
        }

    }

    /// <summary>
    /// Restores a stored deck without any server call. Decks[idx] throws if the slot is empty.
    /// Weapons are applied first, then the saved pets, and finally a leader pet is ensured through
    /// fallbacks.
    /// </summary>
    private void LoadDeck(int idx)
    {
        long presentEquipPetId = 0;
        int DaepyoKey = 0;

        bool isSetLeader = false;

        bool isNeedToUpdatePetList = false;

        // 펫 슬롯도 null 예외처리해서 마지막에 Global.Data.User.PetInven 의 첫번째 펫을 대표로 설정

        Deck deck = Global.Data.User.Decks[idx];

        Dictionary<string, int>.Enumerator itemEnum = deck.items.GetEnumerator();

        Dictionary<string, SavedPetInfo>.Enumerator petEnum = new Dictionary<string, SavedPetInfo>().GetEnumerator();

        // If _savedPets is null, GetEnumerator throws, the catch keeps the empty enumerator, and
        // the flag stays false, so the whole pet step is skipped.
        try
        {
            petEnum = deck._savedPets.GetEnumerator();

            isNeedToUpdatePetList = true;
        }
        catch
        {}

        // Each key is parsed with Convert.ToInt32 to index the unit; the weapon is set on the
        // unit, then unselected and equipped on the panel, in that order.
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
            // For each saved pet, any leader flag on the unit's current pet is cleared first. Id 0
            // is then skipped. A pet no longer owned is skipped, and its unit is remembered in
            // DaepyoKey if it was saved as leader. An owned pet is equipped, and made leader when
            // its flag is set.
            while (petEnum.MoveNext())
            {
                int id = System.Convert.ToInt32(petEnum.Current.Key);
                long petId = petEnum.Current.Value._nPetId;
                bool isLeader = petEnum.Current.Value._bLeader;

                if (Global.Manager.UI.Data.Unit[id].Base != null && Global.Manager.UI.Data.Unit[id].Base.HasLeaderPet)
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
                    // isSetPetSlot is true only when the unit does not already have this pet
                    // equipped.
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
                        isSetLeader = true;
                        Global.Manager.UI.Data.Unit[id].Base.SetLeaderPet(petId, true);                        
                    }
                }
            }

            // 장착한 무기조합 중 대표 펫인 무기가 없는 경우
            if (!isSetLeader)
            {
                // No owned saved pet was made leader. The fallback goes first to the pet of the unit
                // remembered above (when it has one), and otherwise to the first equipped pet in the
                // inventory.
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
                    // Before the first equipped pet is chosen, any pet still marked leader is
                    // cleared. On the next line, FirstOrDefault yields a default pair with a null
                    // Value when no pet qualifies, and ?. then skips SetLeader.
                    if (item != null)
                    {
                        item.SetLeader(false);
                    }

                    // Global.Data.User.Pets의 첫번째 값을 대표로 설정
                    Global.Data.User.PetInven.Where(pair => pair.Value.petId != 0 && pair.Value.equip == true).FirstOrDefault().Value?.SetLeader(true);

                    AppLogger.Debug("No LeaderPet", Global.Data.User.Uid, Global.Data.User.Nick + ",WeaponSelect");
                }
            }

            // This refresh sits inside the pet branch, so it runs only when the deck had saved pet
            // data.
            if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.GAME_INFO_PANEL) != UI_PANEL.NONE)
            {
                Global.Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().RefreshPetinfo();
            }
        }
        
        // The toast name follows the same rule as SaveDeckOnReq: "-" for an empty name, and fixed
        // texts for 1001 and 2001.
        string name = deck.name == string.Empty ? "-" : deck.name;

        if (idx == 1001)
        {
            name = Global.Manager.UI.Util.UIText("UI_SaveDeck_009");
        }
        if (idx == 2001)
        {
            name = Global.Manager.UI.Util.UIText("UI_SaveDeck_013");
        }

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, string.Format(Global.Manager.UI.Util.UIText("UI_SaveDeck_011"), name)); 
    }

    /// <summary>
    /// Each numbered slot reached gets a save handler and an enabled name-input collider, and a
    /// load handler while IsAbleUseDeck(idx) holds. The first unusable slot breaks the loop. For
    /// example, if slot 2 is unusable, slot 1 is fully wired, slot 2 gets save and input but no
    /// load, and slot 3 gets nothing.
    /// </summary>
    private void SetEvent()
    {
        for (int i = 0; i < isSlotCnt; i++)
        {
            int idx = i + 1;

            string saveBtn = "GOSlot" + idx + "SaveBtn"; 
            string input = "GOSlot" + idx + "NameInput";
            UIEventListener.Get(nodes[saveBtn].GameObject).onClick = this.ClickSaveBtn;
            nodes[input].transform.GetComponent<BoxCollider>().enabled = true;

            if (Global.Data.User.IsAbleUseDeck(idx))
            {
                string loadBtn = "GOSlot" + idx + "LoadBtn";
                UIEventListener.Get(nodes[loadBtn].GameObject).onClick = this.ClickLoadBtn;
            }
            else
            {
                break;
            }
        }

        // 무기조합 불러오기 열려있는 경우에만 호출
        if (Global.Data.User.Decks.ContainsKey(1001L))
        {
            // Fixed-slot load handlers are attached only when a deck exists under that key, which
            // keeps LoadDeck away from a missing key.
            UIEventListener.Get(nodes["GOSlot" + 1001 + "LoadBtn"].GameObject).onClick = this.ClickLoadBtn;
        }

        if (Global.Data.User.Decks.ContainsKey(2001L))
        {
            UIEventListener.Get(nodes["GOSlot" + 2001 + "LoadBtn"].GameObject).onClick = this.ClickLoadBtn;
        }

        // 융합무기 저장버튼을 활성화 하는 부분
        UIEventListener.Get(nodes["GOSlot" + 1001 + "SaveBtn"].GameObject).onClick = this.ClickSaveBtn;
        UIEventListener.Get(nodes["GOSlot" + 2001 + "SaveBtn"].GameObject).onClick = this.ClickSaveBtn;

        // Close and info buttons are wired on every call.
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = this.ClickCloseBtn;
        UIEventListener.Get(nodes["GOInfoBtn"].GameObject).onClick = this.ClickInfoBtn;
    }

    /// <summary>
    /// Maps the clicked button's object name to a slot key; names not listed are ignored.
    /// </summary>
    private void ClickSaveBtn(GameObject go)
    {
        switch (go.name)
        {
            case "GOSlot1SaveBtn":
                SaveDecks(1);
                break;                    
            case "GOSlot2SaveBtn":
                SaveDecks(2);
                break;                    
            case "GOSlot3SaveBtn":
                SaveDecks(3);
                break;            
            case "GOSlot1001SaveBtn":
                SaveDecks(1001);
                break;
            case "GOSlot2001SaveBtn":
                SaveDecks(2001);
                break;
        }
    }

    /// <summary>
    /// Maps the clicked load button's object name to a slot key; names not listed are ignored.
    /// </summary>
    private void ClickLoadBtn(GameObject go)
    {
        switch (go.name)
        {
            case "GOSlot1LoadBtn":
                LoadDeck(1);
                break;
            case "GOSlot2LoadBtn":
                LoadDeck(2);
                break;
            case "GOSlot3LoadBtn":
                LoadDeck(3);
                break;
            case "GOSlot1001LoadBtn":
                LoadDeck(1001);
                break;
            case "GOSlot2001LoadBtn":
                LoadDeck(2001);
                break;
        }
    }
    /// <summary>
    /// Opens the information popup; the clicked object is not used.
    /// </summary>
    private void ClickInfoBtn(GameObject go)
    {
        // 무기세팅 안내 팝업
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SAVE_INFO_PANEL);
    }
}
