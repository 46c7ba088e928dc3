/*
 * Runs the panel for releasing many pets at once. The user picks grades with toggles and a maximum
 * level with a slider or step buttons, and the panel collects every matching pet that is neither
 * locked nor equipped. The choices live in a PetReleaseSettingData that is loaded from per-user
 * prefs in Init and saved when the panel finishes. Every change goes through PetListInfoRefresh,
 * which rebuilds the release list, the count text and the button state. The release button passes
 * the IDs, grades and level on to a result panel.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using Table;
using UnityEngine;
using DG.Tweening;

public class PetAllReleasePanel : TSBasePanel
{
    [SerializeField]
    private UILabel m_selectLvText;
    [SerializeField]
    private UILabel m_totalPetCountText;

    [SerializeField]
	private ToggleHandler toggleHandler;
    [SerializeField]
    private GameObject[] toggleButtonObjectList;
    [SerializeField]
    private GameObject[] toggleButtonCheckObjectList;

    [SerializeField]
    private UISlider m_lvSlider;
    [SerializeField]
    private GameObject m_lvSliderButtonObject;
    [SerializeField]
    private UIButton m_allReleaseButton;
    [SerializeField]
    private GameObject m_allReleaseButtonDisabledObject;

    private const int minLv = 1;
    /// <summary>
    /// Read from the PetReleaseMaxLevel constant on the first Init and kept after that.
    /// </summary>
    private int maxLv = 0;

    private List<long> releasePetList;

    private PetReleaseSettingData settingData;
    /// <summary>
    /// Set by the level buttons so that SliderOnValueChange skips the change event raised when
    /// their refresh moves the slider.
    /// </summary>
    private bool buttonSelectLvOn = false;
    
    private const string settingDataKey = "PetReleaseSettingData";
    private const string lv_Text = "Lv.{0}";


    private string selectPetCountText = string.Empty;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        if (m_lvSliderButtonObject != null)
            m_lvSliderButtonObject.SetActive(false);

        GetReleaseSettingData();

        if (releasePetList == null)
            releasePetList = new List<long>();

        maxLv = maxLv > 0 ? maxLv : (int)Singleton<Table.Manager>.Inst.Reader.CONST["PetReleaseMaxLevel"].Value;
        if (string.IsNullOrEmpty(selectPetCountText))
            selectPetCountText = Global.Manager.UI.Util.UIText("UI_AllRelease_4");

        // The toggle handler keeps its setup across opens, so the buttons are registered once.
        // Toggle index i stands for grade i + 1.
        if (!toggleHandler.InitBool)
        {
            List<ToggleButtonData> toggleDataList = new List<ToggleButtonData>();
            for(int i = 0; i < toggleButtonObjectList.Length; ++i)
            {
                ToggleButtonData toggleData = new ToggleButtonData();
                toggleData.buttonScript = toggleButtonObjectList[i].GetComponent<UIButton>();
                toggleData.onObject = toggleButtonCheckObjectList[i];
                toggleData.onClickCallBack = GradeToggleButtonOnClick;

                toggleDataList.Add(toggleData);
            }
            toggleHandler.ToggleHandlerInit(toggleDataList, ToggleHandlerType.NOGROUP_ON_TYPE);
        }

        // The check marks follow the saved grades. Example: saved grades [1, 3] light toggles 0
        // and 2.
        for (int i = 0; i < toggleButtonCheckObjectList.Length; ++i)
        {
            toggleButtonCheckObjectList[i].SetActive(settingData.selectGradeList.Contains(i + 1));
        }

        base.Init(panel, data);

        PetListInfoRefresh();        

		// The matching removal of this listener, and the save of the settings, run in the
		// onFinshed delegate added below.
		Singleton<GameEventManager>.Inst.AddEventListener(CALL_EVENT_TYPE.PET_ALLRELEASE_PANEL_CLOSE, ClseEvent);

		onFinshed.Add(new EventDelegate(() =>
        {
			Singleton<GameEventManager>.Inst.DelEventListener(CALL_EVENT_TYPE.PET_ALLRELEASE_PANEL_CLOSE, ClseEvent);
			Global.playerPrefsManager.UID_SaveClassData(settingDataKey, settingData);
			
        }));
    }

    public override void OpenAniEndEvent()
    {
        base.OpenAniEndEvent();
        PetListInfoRefresh();

        // After the open animation the slider is refreshed and redrawn. The slider's thumb object
        // stays hidden until this point.
        m_lvSlider.ForceUpdate();

        if (m_lvSliderButtonObject != null)
            m_lvSliderButtonObject.SetActive(true);
    }

    public void LvDownButtonOnclik()
    {
        if (settingData.selectLv <= minLv)
            return;

        buttonSelectLvOn = true;
        --settingData.selectLv;

        PetListInfoRefresh();
    }

    public void LvUpButtonOnClick()
    {
        if (settingData.selectLv >= maxLv)
            return;

        buttonSelectLvOn = true;
        ++settingData.selectLv;

        PetListInfoRefresh();
    }

    public void AllReleaseButtonOnClick()
    {
        if (releasePetList.Count > 0)
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.PET_ALL_RELEASE_RESULT_PANEL, new object[] { releasePetList, settingData.selectGradeList, settingData.selectLv });
        }
    }

    public void CloseButtonOnClick()
    {
        EndPanel();
    }

    public void SliderOnValueChange()
    {
        if (buttonSelectLvOn)
        {
            buttonSelectLvOn = false;
            return;
        }

        // Turns the slider fraction into a level. With maxLv 30, a value of 0.5 gives 15, and 0.02
        // gives 0, which is raised to minLv 1. Passing false keeps the refresh from writing back
        // to the slider while the user drags it.
        settingData.selectLv = (int)(m_lvSlider.value * maxLv);
        settingData.selectLv = settingData.selectLv > minLv ? settingData.selectLv : minLv;
        PetListInfoRefresh(false);
    }

    private void GradeToggleButtonOnClick(int gradeIndex)
    {
        // An active check object adds the grade and an inactive one removes it.
        if (toggleButtonCheckObjectList[gradeIndex].activeSelf)
        {
            settingData.selectGradeList.Add(gradeIndex + 1);
        }
        else
        {
            settingData.selectGradeList.Remove(gradeIndex + 1);
        }
        PetListInfoRefresh();
    }

    private void PetListInfoRefresh(bool sliderValue = true)
    {
        if (sliderValue)
            m_lvSlider.Set((float)settingData.selectLv / (float)maxLv, true);

        m_selectLvText.text = string.Format(lv_Text, settingData.selectLv);

        releasePetList.Clear();

        foreach (var pet in Global.Data.User.PetInven)
        {
            // A pet is collected only when its grade is selected, its level is at or below the
            // chosen level, and it is neither locked nor equipped.
            if (settingData.selectGradeList.Contains(pet.Value.grade.ToInt()) && pet.Value.level.ToInt() <= settingData.selectLv &&
                !pet.Value.isLock && !pet.Value.equip)
            {
                releasePetList.Add(pet.Value.petId);
            }
        }

        m_totalPetCountText.text = string.Format(selectPetCountText, releasePetList.Count);

        // When no pet matches, the disabled overlay shows and the release button is switched off.
        m_allReleaseButtonDisabledObject.SetActive(releasePetList.Count <= 0);
        m_allReleaseButton.enabled = releasePetList.Count > 0;
    }

    private void ClseEvent(BaseEvent<CALL_EVENT_TYPE> evt)
	{
        CloseButtonOnClick();
	}

    private void GetReleaseSettingData()
    {
        settingData = Global.playerPrefsManager.UID_GetClassData<PetReleaseSettingData>(settingDataKey);

        // With no saved data the level starts at 1 and no grade is selected, so nothing matches
        // until a grade is toggled on.
        if(settingData == null )
        {
            settingData = new PetReleaseSettingData();
            settingData.selectLv = minLv;
        }
    }
}
