/*
 * Shows the details of one planet, taking a PlanetUIData as its first argument. Init builds the
 * party from the user's saved slots minus the banned dealers. It then draws labels, ban icons,
 * fuel and pet mileage, and starts a named coroutine that refreshes fuel every half second; both
 * EndPanel overloads delete it. Go sends PlanetIn with the party. On success the reply rewrites
 * local user data and sets a flag, and the next Update closes the selection panel and loads the
 * stage scene. Other buttons open the party select, warp, fuel buy and pet mileage panels, passing
 * data or callbacks that lead back into SetData or OnChangeFuel.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Core.BigInt;
using Table;
using static Global;
using App.Enum;
using App.Net;
using TBL;

public class PlanetInfoPanel : TSBasePanel
{

    [SerializeField]
    GameObject locked;
    [SerializeField]
    GameObject rocket;
    [SerializeField]
    GameObject goButton;
    [SerializeField]
    GameObject goDisableButton;
    [SerializeField]
    UISprite planet;
    [SerializeField]
    UISprite lockedPlanet;
    [SerializeField]
    UILabel labelName;
    [SerializeField]
    UILabel labelConceptDesc;
    [SerializeField]
    UILabel labelEffectDesc;
    [SerializeField]
    UILabel labelFuel;
    [SerializeField]
    UILabel labelFuelNeed;
    [SerializeField]
    UILabel labelFuelCharge;
    [SerializeField]
    UILabel labelLock;
    [SerializeField]
    UILabel labelBanReason;
    [SerializeField]
    UILabel labelPartyBtnTitle;
    [SerializeField]
    UILabel labelPartySetting;
    [SerializeField]
    UnityEngine.GameObject[] unabledCharacters;
    [SerializeField]
    UISprite[] unabledCharacterIcons;
    [SerializeField]
    UISlider sliderPetMileage;
    [SerializeField]
    UILabel labelPetMileagePercent;
    [SerializeField]
    GameObject buttonPlanetWarpCover;
    [SerializeField]
    UIButton buttonPlanetWarp;

    PlanetUIData uiData;

    /// <summary>
    /// The current party; Except removes banned dealers and also drops duplicate ids.
    /// </summary>
    List<int> planetDealerIDs;

    /// <summary>
    /// Set by OnPlanetInRecv and consumed by Update, so the scene change runs on the next frame
    /// rather than inside the network callback.
    /// </summary>
    bool willEnterPlanetScene = false;

    int backupMaxLv;
    /// <summary>
    /// Highest enabled level from PlanetUtil, or 0 when the user has no data for this planet;
    /// CheckWarpButton compares it with Planet_warp_limitstage.
    /// </summary>
    int enableLV;

    public GameObject leftAnchorPivotObject;
    private float originalOffset;

    void Update ()
    {
        if (willEnterPlanetScene) {
            // Cleared first so the scene load runs once.
            willEnterPlanetScene = false;

            var planetPanel = Global.Manager.UI.Panel.GetActiveBasePanel (UI_PANEL.PLANET_SELECTION_PANEL) as PlanetSelectionPanel;
            if (planetPanel != null) {
                planetPanel.EndPanel ();
            }
            Global.Manager.UI.Panel.LoadStageScene (false);
        }
    }

    #region Overrides

    public override void Init (UI_PANEL panel, params object[] arguments)
    {
        base.Init (panel, arguments);
        SetScreenResolution ();

        // Throws when arguments[0] is not a PlanetUIData.
        uiData = (PlanetUIData)arguments [0];

        // For example, slots [3, 7, 9] with banned [7] give the party [3, 9].
        planetDealerIDs = Global.Data.User.GetPlanetSlots (uiData.tableData.Index).Except (PlanetUtil.GetBanDealerIDs (uiData.tableData.Index)).ToList ();

        SetData ();

        // The key must match the one deleted in EndPanel, or the timer keeps running after the
        // panel closes.
        Global.Manager.UI.Panel.CoroutineManager.Add ("PlanetInfoPanel_FuelChargeTimer", FuelChargeTimer ());

        // nextUnusedDepth places this panel above the NGUI panels already shown.
        this.GetComponentInChildren<UIPanel> ().depth = UIPanel.nextUnusedDepth;
    }

    public override void EndPanel ()
    {
        base.EndPanel ();
        Global.Manager.UI.Panel.CoroutineManager.Del ("PlanetInfoPanel_FuelChargeTimer");
    }

    /// <summary>
    /// isActive is ignored; this overload calls the parameterless base EndPanel and stops the timer
    /// like the other overload.
    /// </summary>
    public override void EndPanel (bool isActive)
    {
        base.EndPanel ();
        Global.Manager.UI.Panel.CoroutineManager.Del ("PlanetInfoPanel_FuelChargeTimer");
    }

    void SetData ()
    {
        locked.SetActive (uiData.isLocked);

        if (Global.Data.User.GetPlanetData (uiData.tableData.Index) != null) {
            enableLV = GetMaxEnableLv ();
        } else {
            enableLV = 0;
        }

        CheckWarpButton ();

        planet.spriteName = uiData.planetIcon;
        planet.gameObject.SetActive (!uiData.isLocked);

        lockedPlanet.spriteName = uiData.planetIcon;
        labelName.text = uiData.name.ToString ();
        labelConceptDesc.text = uiData.tableData.ConceptDesc;
        labelEffectDesc.text = uiData.tableData.EffectDesc;
        labelFuelNeed.text = uiData.tableData.RequiredFuel.ToString ();
        labelLock.text = uiData.lockDescription;
        labelBanReason.text = uiData.tableData.BanReasonDesc;

        // Shown as "title : count/4"; 4 matches partySlotCount in OnClickPartySetting.
        labelPartyBtnTitle.text = string.Format ("{0} : {1}/{2}", Global.Manager.UI.Util.UIText ("UI_ETC_146"), planetDealerIDs.Count, 4);
        labelPartySetting.text = Global.Manager.UI.Util.UIText ("UI_ETC_202");

        goButton.SetActive (!uiData.isLocked);

        // All ban slots are hidden first; then slot i is shown with the icon of the i-th banned
        // dealer.
        Array.ForEach<GameObject> (unabledCharacters, characterSlot => {
            characterSlot.SetActive (false);
        });
        Array.ForEach<UISprite> (unabledCharacterIcons, icon => {
            icon.gameObject.SetActive (false);
        });
        PlanetUtil.GetBanDealerIDs (uiData.tableData.Index).ForEach ((banDealerID, index) => {
            unabledCharacters [index].SetActive (true);
            unabledCharacterIcons [index].gameObject.SetActive (true);
            unabledCharacterIcons [index].spriteName = Global.Manager.UI.Util.GetCharcterIcon (banDealerID);

        });

        OnChangeFuel ();
        RefreshPetMileage ();
    }

    /// <summary>
    /// Runs until the coroutine manager deletes it, refreshing every 0.5 seconds.
    /// </summary>
    IEnumerator FuelChargeTimer ()
    {
        while (true) {
            RefreshFuel ();
            yield return new WaitForSeconds (0.5f);
        }
    }



    public void RefreshFuel ()
    {
        PlanetUtil.SetFuelToLabel (labelFuel, labelFuelCharge);

        CheckWarpButton ();
    }

    public void CheckWarpButton ()
    {
        // Integer division gives how many entries the fuel pays for: fuel 25 with RequiredFuel 10
        // gives 2, and fuel 9 gives 0.
        int currentPlanetCount = Global.Data.User.PlanetFuel.Count / uiData.tableData.RequiredFuel;
        // Warp is enabled only for an unlocked planet whose enableLV reaches the CONST
        // Planet_warp_limitstage value and whose fuel covers at least one entry. Both branches
        // clear onClick, so the half-second refresh never stacks handlers.
        if (uiData.isLocked || (enableLV < (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST ["Planet_warp_limitstage"].Value) || currentPlanetCount < 1) {
            buttonPlanetWarp.onClick.Clear ();
            buttonPlanetWarpCover.SetActive (true);
        } else {
            buttonPlanetWarp.onClick.Clear ();
            EventDelegate.Add (buttonPlanetWarp.onClick, OnClickPlanetWarpButton);
            buttonPlanetWarpCover.SetActive (false);
        }
    }

    public void OnChangeFuel ()
    {
        RefreshFuel ();
        // The disabled overlay is shown only for an unlocked planet lacking fuel or party members.
        // A locked planet has goButton hidden instead.
        goDisableButton.SetActive (!uiData.isLocked && (Global.Data.User.PlanetFuel.Count < uiData.tableData.RequiredFuel || planetDealerIDs.Count == 0));

        // Passes the fuel change on to the planet selection panel when it is open.
        if (Global.Manager.UI.Panel.IsPanelEnabled (UI_PANEL.PLANET_SELECTION_PANEL)) {
            Global.Manager.UI.Panel.loadedPanel [UI_PANEL.PLANET_SELECTION_PANEL].GetComponent<PlanetSelectionPanel> ().OnChangeFuel ();
        }
    }

    public void RefreshPetMileage ()
    {
        // The ratio mileage / MaxMileage is clamped to 0..1 for the slider, while the label shows
        // the raw numbers; for example, 150 of 100 gives a full bar and "150/100".
        var ratio = (float)App.Manager.PetMileageManager.GetData (uiData.tableData.Index).mileage / (float)App.Manager.PetMileageManager.MaxMileage;
        sliderPetMileage.value = Mathf.Clamp01 (ratio);
        labelPetMileagePercent.text = App.Manager.PetMileageManager.GetData (uiData.tableData.Index).mileage.ToString () + "/" + App.Manager.PetMileageManager.MaxMileage.ToString ();
    }

    public void OnClickPartySetting ()
    {
        // The party picker receives the current party and the bans. onConfirm replaces
        // planetDealerIDs' contents in place and redraws the panel.
        var partyData = new PartyListPanel.UIData () {
            joinDealerIDs = planetDealerIDs,
            banDealerIDs = PlanetUtil.GetBanDealerIDs (uiData.tableData.Index).ToList (),
            partySlotCount = 4,
            tipMessage = Singleton<Table.Manager>.Inst.Reader.UIText ["UI_Party_Select"].Text,
            showHelper = true,
            onConfirm = (List<int> joinDealerIDs) => {
                planetDealerIDs.Clear ();
                planetDealerIDs.AddRange (joinDealerIDs);
                SetData ();
            }
        };

        Global.Manager.UI.Panel.ShowPanel (UI_PANEL.PARTY_SELECT_PANEL, partyData);
    }

    public void OnClickGoButton ()
    {
        // Same condition as the disabled overlay: without enough fuel or with an empty party, the
        // click does nothing.
        if (Global.Data.User.PlanetFuel.Count < uiData.tableData.RequiredFuel || planetDealerIDs.Count == 0) {
            return;
        }

        var req = new PlanetIn.Req ();
        req.planetIndex = uiData.tableData.Index;
        // The request refers to the party list itself.
        req.joins = planetDealerIDs;

        Singleton<ApiTrans>.Inst.PushSync (req, OnPlanetInRecv);
    }

    public void OnClickPetMileageDetailButton ()
    {
        Global.Manager.UI.Panel.ShowPanel (UI_PANEL.PET_MILEAGE_PANEL, uiData.tableData.Index);
    }

    public void OnClickPlanetWarpButton ()
    {
        Global.Manager.UI.Panel.ShowPanel (UI_PANEL.PLANET_WARP_PANEL, uiData, planetDealerIDs);
    }

    public void ClosePanel (GameObject go)
    {
        EndPanel ();
    }

    public void OnClickPurchaseFuelButton ()
    {
        // Wrapped as an Action because PlanetFuelBuyPanel casts data[0] to Action; after a
        // purchase it calls back into OnChangeFuel.
        Global.Manager.UI.Panel.ShowPanel (UI_PANEL.PLANET_FUEL_BUY_PANEL, new Action (OnChangeFuel));
    }

    #endregion

    private void OnPlanetInRecv (string result, string reply, ReqBase reqBase)
    {
        // A failed or undecodable reply leaves user data and the panel untouched.
        if (result != "success") {
            return;
        }

        var ack = NJson.Decode<PlanetIn.Ack> (reply);
        if (ack == null) {
            return;
        }

        // On entry, local data is set to match: planet data replaced, gold set to "0", fuel taken
        // from the reply, slots set to the party, and every character plus the current helper set
        // to level 1.
        Global.Data.User.ReplacePlanetData (ack.planet);
        Global.Data.User.Assets [ASSET.GOLD].SetCost ("0");
        Global.Data.User.PlanetFuel.Set (ack.fuel);
        Global.Data.User.Slots.Clear ();
        Global.Data.User.Slots.AddRange (planetDealerIDs.ToList ());
        Global.Data.User.CharacterInven.Values.ForEach (character => {
            character.level.SetValue (1);
        });
        Global.Data.User.HelperInven [Global.Data.User.Helper.Idx].level.SetValue (1);

        willEnterPlanetScene = true;
    }

    private void SetScreenResolution ()
    {
        // On iPhone X the left and right anchors are inset by IPhoneXOffset.
        if (Global.IsIPhoneX ()) {
            var bgWidget = leftAnchorPivotObject.GetComponent<UIWidget> ();
            bgWidget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
            bgWidget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1);
        }
    }

    public int GetMaxEnableLv ()
    {
        // Delegates to PlanetUtil using this panel's uiData.
        return PlanetUtil.GetMaxEnableLv (uiData);
    }
}
