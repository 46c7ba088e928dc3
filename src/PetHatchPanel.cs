/*
 * Runs batch egg hatching: the user picks egg box ids and an auto-release grade, and these
 * settings are saved in player prefs when the panel closes. The hatch button leads to
 * StartMultipleHatch, which fills a pending list of box ids and counts. A loop of server requests
 * then works through it: each hatching request sends up to Num_Hatch_Multi eggs, and the reply
 * lowers the pending counts and records results. When auto release is on, pets at or below the
 * chosen grade are released before the next hatching request. The loop ends when the pending list
 * is empty, a reply brings nothing, or a request fails, and OnCompleteHatch then opens a result
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Data;
using App.Enum;
using App.Net;
using Core.Utils;
using UnityEngine;


/// <summary>
/// Saved and loaded as one object under settingDataKey; selectedGrade 0 means no grade is chosen,
/// and DoPetReleaseMulti then releases nothing.
/// </summary>
[Serializable]
public class PetHatchSettingData {
    public int selectedGrade;
    public List<int> selectEggList = new List<int>();

    public bool autoRelease = false;
    public bool autoReleasePopup = false;

}

public class PetHatchPanel : TSBasePanel
{
    /// <summary>
    /// One hatched egg: a kept pet has its id and released null, while a pet released by the server
    /// has petId -1 and its table and dealer ids in released.
    /// </summary>
    public class HatchResult
    {
        public long petId;
        public EggOpenReleasedPetInfo released;
        public bool isUpgraded;
    }

    const string settingDataKey = "PetHatchSettingData";
    PetHatchSettingData settingData;

    [SerializeField] UIButton buttonClose;
    [SerializeField] UIButton buttonHatch;

    [SerializeField] UIButton buttonCheck;
    [SerializeField] UIButton buttonDec;
    [SerializeField] UIButton buttonInc;

    [SerializeField] UILabel labelTitle;
    [SerializeField] UILabel labelDesc;
    [SerializeField] UILabel labelAutoReleaseTitle;
    [SerializeField] UILabel labelAutoReleaseDesc;
    [SerializeField] UILabel labelButton;

    [SerializeField] GameObject objEggItemSource;
    [SerializeField] UIGrid gridEggItems;
    [SerializeField] UIGrid gridGradeItems;
    [SerializeField] GameObject objAutoReleaseCheckMark;

    RewardInventoryPanel inventory;

    /// <summary>
    /// Pending box ids and counts; RecvEggHatchingMulti lowers the counts by one per returned pet
    /// and drops entries that reach zero, and the loop stops when this list is empty.
    /// </summary>
    private List<EggHatchingMulti.Req.EggBoxInfo> eggHatchingMultiList = new List<EggHatchingMulti.Req.EggBoxInfo>();
    /// <summary>
    /// Results collected over the whole loop; pets released later by RecvPetReleaseMulti are taken
    /// out again, so only their grades show in the final panel.
    /// </summary>
    private List<HatchResult> hatchResults = new List<HatchResult>();
    /// <summary>
    /// Grades of pets sent for auto release, filled by MakePetReleaseMultiList and passed to
    /// whichever result panel opens.
    /// </summary>
    private List<int> releasedPetGradeList = new List<int>();

    List<PetHatchPanelEggItem> eggItems = new List<PetHatchPanelEggItem>();

    /// <summary>
    /// The first box id seen in a hatching reply, passed to the result panel; it is reset to 0 at
    /// each start.
    /// </summary>
    int representBoxId;
    /// <summary>
    /// Guards SetEvents so that the close and hatch handlers are added only on the first Init of
    /// this panel.
    /// </summary>
    int isInit = 0;
    /// <summary>
    /// Overwritten in Init from the CONST table entry Hatch_Multi_Max; it caps how many eggs one
    /// batch run takes on.
    /// </summary>
    int hatchMultiMax = 99;             // 일괄 부화 최대 99

    public override void Init (UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (isInit.Equals(0)) {
            // 초기 1회 호출
            isInit = 1;
            SetEvents();
        }

        // The reward inventory panel must already be in loadedPanel, since the dictionary indexer
        // throws when the key is missing.
        inventory = Global.Manager.UI.Panel.loadedPanel[UI_PANEL.REWARD_INVENTORY_PANEL].GetComponent<RewardInventoryPanel>();
        inventory.SetBoxList();

        GetPetHatchSettingData();

        hatchMultiMax = Convert.ToInt32(Table.Manager.Inst.Reader.CONST["Hatch_Multi_Max"].Value);

        labelTitle.text = Global.Manager.UI.Util.UIText("UI_All_Hatch");
        labelDesc.text = string.Format(Global.Manager.UI.Util.UIText("UI_ALL_HATCH_DESC"), hatchMultiMax);
        labelAutoReleaseTitle.text = Global.Manager.UI.Util.UIText("UI_AUTO_RELEASE");
        SetTextAutoReleaseDesc();
        labelButton.text = Global.Manager.UI.Util.UIText("UI_All_Hatch");        
        SetEggItemList();
        SetGradeItemList();
    }

    void SetEggItemList()
    {
        // Cells from an earlier build go back to the pool before the list is rebuilt, so calling
        // this again after each reply does not stack items.
        eggItems.ForEach(i => SimplePool.Despawn(i.gameObject));
        eggItems.Clear();

        // numEggs is read with a running index across every box id of every table row, so it has
        // to hold amounts in that same order with at least that many entries.
        var numEggs = inventory.GetNumEggByCat();
        var i = 0;

        foreach (var row in Table.Manager.Inst.Reader.Pet_EggUpgrade)
        {
            // row.Value는 한세트임.

            for(int j=0; j<row.Value.BoxIDLength; j++)
            {
                int boxId = row.Value.BoxID(j);

                PetHatchPanelEggItem eggItem = CreatePetHatchPanelEggItem();
                // A cell starts focused when its box id is already in the saved selection, which
                // keeps its highlight in step with selectEggList.
                bool isFocused = settingData.selectEggList.Contains(boxId);
                eggItem.SetData(row.Value.BoxID(j), numEggs[i], isFocused);
                eggItem.onClickAction = OnClickToggleEggButton;
                eggItems.Add(eggItem);

                ++i;
            }
        }

        gridEggItems.Reposition ();
    }            


    void SetGradeItemList()
    {
        // The check mark object is shown while auto release is off, and the same inverted rule is
        // used wherever the flag changes.
        objAutoReleaseCheckMark.SetActive(!settingData.autoRelease);
        EventDelegate.Add(buttonCheck.onClick, OnClickCheckButton);
        EventDelegate.Add(buttonDec.onClick, OnClickGradeDecrease);
        EventDelegate.Add(buttonInc.onClick, OnClickGradeIncrease);

        
        // Grade S has no button and is skipped; each other grade needs a child named "Button" plus
        // the enum name under the grid.
        foreach (PET_GRADE grade in Enum.GetValues(typeof(PET_GRADE)))
        {
            if (PET_GRADE.S == grade)
            {
                continue;
            }

            Transform buttonTr = gridGradeItems.transform.Find("Button" + grade);
            Transform onGrade = buttonTr.Find("Background/BGOn");
            if( null != onGrade )
            {
                // BGOn is lit for every grade at or below the selected one; for example, selecting
                // grade value 2 lights the buttons whose values are 1 and 2.
                onGrade.gameObject.SetActive(settingData.selectedGrade >= (int)grade);
            }

            var buttonObj = buttonTr.gameObject;
            var uiButton = buttonObj.GetComponent<UIButton>();
            EventDelegate.Add(uiButton.onClick, () => OnClickSelectGradeButton(grade));
        }
    }
       

    

    PetHatchPanelEggItem CreatePetHatchPanelEggItem ()
    {
        // The cell is parented without keeping world position and put last, so the grid orders
        // cells by creation when Reposition runs.
        GameObject go = SimplePool.Spawn(objEggItemSource, Vector3.zero, Quaternion.identity);
        Transform tr = go.transform;

        tr.SetParent(gridEggItems.transform, false);
        tr.SetAsLastSibling();
        go.SetActive(true);

        return go.GetComponent<PetHatchPanelEggItem>();
    }

    void StartMultipleHatch()
    {
        if(null == inventory)
        {
            return;
        }

        if (settingData.selectEggList.Count <= 0)
        {
            return;
        }

        // From here, every path ends in EndConnectingPanel, either directly on an empty batch or
        // through OnCompleteHatch.
        Global.Manager.UI.Panel.ShowConnectingPanel ();

        eggHatchingMultiList.Clear();
        hatchResults.Clear();
        releasedPetGradeList.Clear();
        representBoxId = 0;

        // Only inventory entries that are eggs and whose box id is selected are counted, and
        // eggs.Count counts those entries rather than their amounts.
        var eggs = inventory.InventoryEggs.Where(e => e.isEgg() && settingData.selectEggList.Contains(e.idx)).ToList();
        var totalEggs = MakeEggHatchingMultiList(eggs, eggs.Count);

        if (totalEggs <= 0)
        {
            Global.Manager.UI.Panel.EndConnectingPanel();
            return;
        }

        ReqEggHatchingMulti();
    }

    int MakeEggHatchingMultiList (List<RewardInventoryPanel.InventoryItem> eggs, int totalEggs)
    {
        // The batch is capped at hatchMultiMax; for example, 150 with a maximum of 99 gives 99.
        int numTotalHatch = totalEggs < hatchMultiMax ? totalEggs : hatchMultiMax;
        int numTryHatch = 0;

        for (int i=0; i<eggs.Count; i++)
        {
			if( numTryHatch >= numTotalHatch ) break;

            RewardInventoryPanel.InventoryItem item = eggs[i];
            bool isExists = false;

            // An entry already in the pending list for this box id grows by the item's amount; a
            // new box id starts with count 1.
            for (int j=0; j<eggHatchingMultiList.Count; j++)
            {
				if( eggHatchingMultiList[j].boxID == item.idx )
                {
					eggHatchingMultiList[j].count += item.amount;
                    numTryHatch += item.amount;
                    isExists = true;
                    break;
                }
            }

            if( false == isExists )
            {
                EggHatchingMulti.Req.EggBoxInfo eggBoxInfo = new EggHatchingMulti.Req.EggBoxInfo()
                {
                    boxID = item.idx,
                    count = 1
                };

                eggHatchingMultiList.Add(eggBoxInfo);
                numTryHatch++;
            }            
        }

        return numTryHatch;
    }

    void ReqEggHatchingMulti()
    {
        // An empty pending list ends the loop; RecvEggHatchingMulti and RecvPetReleaseMulti both
        // come back here.
        if (eggHatchingMultiList.Count <= 0)
        {
            OnCompleteHatch();
            return;
        }

        EggHatchingMulti.Req req = new EggHatchingMulti.Req();
        req.eggList = new List<EggHatchingMulti.Req.EggBoxInfo>();

        // Each request carries at most Num_Hatch_Multi eggs in total; the pending counts are not
        // lowered here but later, per result returned.
        int maxHatch = Convert.ToInt32(Table.Manager.Inst.Reader.CONST["Num_Hatch_Multi"].Value);
        int numOfTry = 0;

        for (int i=0; i<eggHatchingMultiList.Count; i++)
        {
            if (numOfTry >= maxHatch) break;
            // Worked example: with a maximum of 10 and pending [A:6, B:7], A is sent with 6, B
            // with the remaining 4, and the loop then stops.
            int remains = maxHatch - numOfTry;

            EggHatchingMulti.Req.EggBoxInfo eggBoxInfo = new EggHatchingMulti.Req.EggBoxInfo()
            {
                boxID = eggHatchingMultiList[i].boxID,
                count = eggHatchingMultiList[i].count > remains ? remains : eggHatchingMultiList[i].count
            };

            req.eggList.Add(eggBoxInfo);
            numOfTry += eggBoxInfo.count;
        }

        ApiTrans.Inst.Push(req, RecvEggHatchingMulti);
    }

    void RecvEggHatchingMulti(string result, string reply, ReqBase reqBase)
    {


        // Any result other than "success" ends the run with the results gathered so far.
        if (result != "success")
        {
            OnCompleteHatch();
            return;
        }

        EggHatchingMulti.Ack ack = NJson.Decode<EggHatchingMulti.Ack>(reply);

        // The mileage map from the reply replaces the stored one.
        Global.Data.User.PetMileageMap = ack.petMileages;
        List<int> refreshBoxIdList = new List<int>();

        foreach (var row in ack.resultMap)
        {
            int eggId = Convert.ToInt32(row.Key);
            EggHatchingMulti.Ack.EggHatchingResult hatchingResult = row.Value;

            // Only the first box id of the first non-empty run is kept as the representative for
            // the result panel.
            if (0 == representBoxId)
            {
                representBoxId = eggId;
            }
            
            for (int j=0; j<hatchingResult.petList.Count; j++)
            {
                // Each kept pet and each released pet counts as one egg: its box id is listed for
                // the inventory refresh and one is taken off that box's pending count.
                refreshBoxIdList.Add(eggId);

                HatchResult hatchResult = new HatchResult()
                {
                    isUpgraded = !PetUtil.IsNormalEgg(eggId),
                    petId = hatchingResult.petList[j].petId,
                    released = null,
                };

                hatchResults.Add(hatchResult);
                Global.Box.Arms.ApplyReward(hatchingResult.petList[j]);
                RemoveEggHatchingMultiList(eggId);
            }

            for (int j = 0; j < hatchingResult.releasedPetInfoList.Count; j++)
            {
                refreshBoxIdList.Add(eggId);

                HatchResult hatchResult = new HatchResult()
                {
                    isUpgraded = !PetUtil.IsNormalEgg(eggId),
                    petId = -1,
                    released = new EggOpenReleasedPetInfo
                    {
                        tableId = hatchingResult.releasedPetInfoList[j].tablePetId,
                        dealerId = hatchingResult.releasedPetInfoList[j].preferredDealerId
                    },
                };

                hatchResults.Add(hatchResult);
                RemoveEggHatchingMultiList(eggId);
            }

            if (null != hatchingResult.releasedRewardList)
            {
                Global.Box.Arms.ApplyRewardList(hatchingResult.releasedRewardList);
            }

            // Entries at zero are gathered first and removed afterwards, so the list is not
            // changed while it is being walked.
            List<EggHatchingMulti.Req.EggBoxInfo> removeEggHatchingMultiList = new List<EggHatchingMulti.Req.EggBoxInfo>();
            
            for (int i=0; i<eggHatchingMultiList.Count; i++)
            {
                if (eggHatchingMultiList[i].count <= 0)
                {
                    removeEggHatchingMultiList.Add(eggHatchingMultiList[i]);
                }
            }

            for (int i=0; i<removeEggHatchingMultiList.Count; i++)
            {
                if (eggHatchingMultiList.Contains(removeEggHatchingMultiList[i]))
                {
                    eggHatchingMultiList.Remove(removeEggHatchingMultiList[i]);
                }
            }
        }

        // A reply that returns no pets ends the run here; otherwise the pending counts would not
        // shrink and the same request would be sent again.
        if (refreshBoxIdList.Count <= 0)
        {
            OnCompleteHatch();
            return;
        }

        // 보유량 갱신
        inventory.OnRecvEggHatchingMulti(refreshBoxIdList);

        // 펫 일괄 방생
        DoPetReleaseMulti();

        // UI 갱신.
        inventory.SetBoxList();
        // The cells are rebuilt so the amounts shown reflect the eggs just used.
        SetEggItemList();
    }

    /// <summary>
    /// Lowers only the first entry for this box id that is still above zero, by one.
    /// </summary>
    void RemoveEggHatchingMultiList (int eggId)
    {
        for (int i=0; i<eggHatchingMultiList.Count; i++)
        {
            if (eggHatchingMultiList[i].boxID == eggId 
                && eggHatchingMultiList[i].count > 0)
            {
                eggHatchingMultiList[i].count --;
                break;
            }
        }
    }

    void DoPetReleaseMulti ()
    {
        // With auto release off or no grade chosen, the loop goes straight to the next hatching
        // request.
        if (false == settingData.autoRelease || settingData.selectedGrade <= 0)
        {
            ReqEggHatchingMulti();
            return;
        }

        int releaseGrade = settingData.selectedGrade;
        List<long> releasePetList = MakePetReleaseMultiList(releaseGrade);

        if (releasePetList.Count > 0)
        {
            List<int> releaseGradeList = new List<int>();
            // The grade list sent to the server runs from 1 up to the chosen grade; for example,
            // grade 3 gives [1, 2, 3].
            for (int i = 0; i < releaseGrade; i++)
            {
                releaseGradeList.Add(i + 1);
            }

            ReqPetReleaseMulti(releasePetList, releaseGradeList);
        }
        else
        {
            ReqEggHatchingMulti();
        }
    }

    /// <summary>
    /// Collects every kept pet, across all batches so far, whose grade is at or below the given
    /// grade; entries with petId -1 were already released by the server and are skipped.
    /// </summary>
    List<long> MakePetReleaseMultiList(int grade)
    {
        List<long> releasePetIdList = new List<long>();

        for (int i = 0; i < hatchResults.Count; i++)
        {
            if (hatchResults[i].petId <= 0)
            {
                continue;
            }

            App.Data.Pet petData = Global.Data.User.GetPet(hatchResults[i].petId);

            if (petData.Grade <= grade)
            {
                releasePetIdList.Add(hatchResults[i].petId);
                releasedPetGradeList.Add(petData.Grade);
            }
        }

        return releasePetIdList;
    }

    void ReqPetReleaseMulti(List<long> releasePetList, List<int> selectGradeList)
    {
        // The reply comes back to RecvPetReleaseMulti, which then continues the hatching loop.
        ApiTrans.Inst.Push(new PetReleaseMulti.Req(releasePetList, selectGradeList, TSC_PagingUI.PetOrder.NEW_ONE), RecvPetReleaseMulti);
    }

    void RecvPetReleaseMulti(string result, string reply, ReqBase reqBase)
    {
        // The "__equipped_pet" result shows a failure popup and ends the run without further
        // requests.
        if (result == "__equipped_pet")
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"),
                                              Table.Manager.Inst.Reader.UIText["UI_Release_Fail"].Text);
            OnCompleteHatch();
            return;
        }

        if (result != "success")
        {
            OnCompleteHatch();
            return;
        }

        PetReleaseMulti.Ack ack = NJson.Decode<PetReleaseMulti.Ack>(reply);
        if(null == ack)
        {
            OnCompleteHatch();
            return;
        }

        // Pets reported as released or not found are removed from the user data, while an equipped
        // pet is kept; every listed pet is taken out of hatchResults either way.
        for (int i = 0; i < ack.releasedPetIdList.Count; i++)
        {
            if (ack.releasedPetIdList[i].resultCode == PetReleaseMulti.ResultCode.SUCCESS)
            {
                Global.Data.User.RemovePet(ack.releasedPetIdList[i].petId);
            }
            else if(ack.releasedPetIdList[i].resultCode == PetReleaseMulti.ResultCode.NOT_FIND_PET)
            {
                Global.Data.User.RemovePet(ack.releasedPetIdList[i].petId);
            }
            else if(ack.releasedPetIdList[i].resultCode == PetReleaseMulti.ResultCode.FAIL_EQUIPED_PET)
            {
            }

            RemoveHatchResult(ack.releasedPetIdList[i].petId);
        }

        Global.Data.User.PetMileageMap = ack.petMileages;
        Global.Box.Arms.ApplyRewardList(ack.rewardList);

        //돌아가자..
        ReqEggHatchingMulti();
    }

    /// <summary>
    /// Removes only the first result with this pet id.
    /// </summary>
    void RemoveHatchResult(long petId)
    {
        for (int i = 0; i < hatchResults.Count; i++)
        {
            if (hatchResults[i].petId == petId)
            {
                hatchResults.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// 일괄 부화 완료      일괄 방생 결과창 창 출력
    /// </summary>
    void OnCompleteHatch()
    {
        // Closes the waiting panel opened in StartMultipleHatch before any result panel is shown.
        Global.Manager.UI.Panel.EndConnectingPanel();

        if (hatchResults.Count > 0)
        {
            List<long> egg_petList = new List<long>();
            List<long> upgraded_petList = new List<long>();
            List<EggOpenReleasedPetInfo> egg_releasedInfoList = new List<EggOpenReleasedPetInfo>();
            List<EggOpenReleasedPetInfo> upgraded_releasedInfoList = new List<EggOpenReleasedPetInfo>();
            for (int i=0; i<hatchResults.Count; i++)
            {
                HatchResult result = hatchResults[i];
                // Results are split four ways by whether the pet was kept or released by the
                // server and whether its egg is a normal one.
                if (null == result.released)
                {
                    if (false == result.isUpgraded)
                        egg_petList.Add(result.petId);
                    else
                        upgraded_petList.Add(result.petId);
                    
                }
                else
                {
                    if (false == result.isUpgraded)
                        egg_releasedInfoList.Add(result.released);
                    else
                        upgraded_releasedInfoList.Add(result.released);
                }
            }            
            // The representative box id is sent with the four lists and the grades of the
            // auto-released pets.
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.EGG_OPEN_PANEL,
                                              representBoxId,
                                              egg_petList,
                                              egg_releasedInfoList,
                                              upgraded_petList,
                                              upgraded_releasedInfoList,
                                              releasedPetGradeList);
        }
        //전체 방생만 한 결과창
        else if(releasedPetGradeList.Count>0)
        {
            // Used when auto release removed every hatched pet, so only the released grades are
            // left to show.
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PET_AUTO_RELEASE_RESULT_PANEL, releasedPetGradeList);
        }
    }

#region ButtonEvent

    void SetEvents () 
    {
        EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
        EventDelegate.Add(buttonHatch.onClick, OnClickButtonHatch);
    }

    void OnClickButtonClose () 
    {
        // Settings are written to player prefs only here, so changes take effect for later runs
        // only when the panel closes through this path.
        Global.playerPrefsManager.UID_SaveClassData(settingDataKey, settingData);
        EndPanel();
    }

    /// <summary>
    /// Adds the box id if missing and removes it if present; the cell flips its own highlight
    /// before calling this.
    /// </summary>
    void OnClickToggleEggButton (int boxId)
    {
        if (settingData.selectEggList.Contains(boxId))
        {
            settingData.selectEggList.Remove(boxId);
        }
        else
        {
            settingData.selectEggList.Add(boxId);
        }
    }

    /// <summary>
    /// 등급 선택 버튼. grade부터 Normal까지 선택됨.
    /// </summary>
    /// <param name="grade">선택된 등급</param>
    void OnClickSelectGradeButton(PET_GRADE grade)
    {
        settingData.selectedGrade = (int)grade;
        UpdateGradeUI();
    }

    void OnClickGradeDecrease()
    {
        int n = settingData.selectedGrade;
        // Decreasing stops at Normal and increasing stops at Epic.
        n = Math.Max((int)PET_GRADE.Normal, n-1);
        settingData.selectedGrade = n;
        UpdateGradeUI();
    }

    void OnClickGradeIncrease()
    {
        int n = settingData.selectedGrade;
        n = Math.Min(n+1, (int)PET_GRADE.Epic);
        settingData.selectedGrade = n;
        UpdateGradeUI();
    }

    void UpdateGradeUI()
    {
        // Uses the same lit-at-or-below rule as SetGradeItemList and refreshes the description to
        // match the new grade.
        foreach (PET_GRADE grade in Enum.GetValues(typeof(PET_GRADE)))
        {
            if (PET_GRADE.S == grade)
            {
                continue;
            }

            Transform buttonTr = gridGradeItems.transform.Find("Button" + grade);
            Transform onGrade = buttonTr.Find("Background/BGOn");
            if (null != onGrade)
            {
                onGrade.gameObject.SetActive(settingData.selectedGrade >= (int)grade);
            }
        }

        SetTextAutoReleaseDesc();
    }

    void OnClickCheckButton()
    {
        // The first time auto release is turned on, a confirmation popup is shown and both flags
        // are set only when it is confirmed; after that, the check button toggles the flag
        // directly.
        if (false == settingData.autoReleasePopup)
        {
            Action action = () =>           // 버튼 이벤트
            {
                settingData.autoReleasePopup = true;
                settingData.autoRelease = true;
                objAutoReleaseCheckMark.SetActive(!settingData.autoRelease);

                Global.Manager.UI.Panel.loadedPanel[UI_PANEL.POPUP_PANEL].GetComponent<PopupPanel>().EndPanel();
            };

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_AUTO_RELEASE"), Global.Manager.UI.Util.UIText("UI_AUTO_RELEASE_DESC_02"), action);
            return;
        }

        settingData.autoRelease = !settingData.autoRelease;
        objAutoReleaseCheckMark.SetActive(!settingData.autoRelease);
    }

    void OnClickButtonHatch() 
    {
        // A positive value is the index of a character whose pet slots are full; the confirm
        // action closes this panel, saving the settings, and opens that character's pet info.
        int fullCharIdx = PetUtil.HasFullPetSlot();
        if ( fullCharIdx > 0 ) 
        {
            Action onClick = () => {
                OnClickButtonClose();
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GAME_INFO_PANEL, CHAR_INFO_PANEL_TYPE.PET, fullCharIdx);
            }; 

            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.CONFRIM_PANEL, "UI_ETC_140", "UI_Hatch_Fail", onClick, null, true);
            return;
        }

        StartMultipleHatch();
    }
    
#endregion ButtonEvent

    void SetTextAutoReleaseDesc()
    {
        // Grade 0 or below shows the text for no grade chosen; otherwise the grade enum name is
        // put into the format text.
        if( settingData.selectedGrade <= 0) 
        {
            labelAutoReleaseDesc.text = Global.Manager.UI.Util.UIText("UI_AUTO_RELEASE_DESC_03");
        }
        else
        {
            labelAutoReleaseDesc.text = string.Format(Global.Manager.UI.Util.UIText("UI_AUTO_RELEASE_DESC_01"), (PET_GRADE)(settingData.selectedGrade));
        }
    }   

    /// <summary>
    /// playerprefs에 설정값이 저장되어 있으면 가져오기.
    /// 없으면 기본 세팅임.
    /// </summary>
    void GetPetHatchSettingData()
    {
        // With nothing stored, a default object is created with no grade chosen, auto release off
        // and the first-time popup still pending.
        settingData = Global.playerPrefsManager.UID_GetClassData<PetHatchSettingData>(settingDataKey);

        if(null == settingData)
        {
            settingData = new PetHatchSettingData();
            settingData.selectedGrade = 0;
            settingData.autoRelease = false;
            settingData.autoReleasePopup = false;
        }
    }
}
