/*
 * Builds a planet selection list, with Earth first and then one item per row of the planet table,
 * inside a grid, and keeps the fuel labels current. Init creates each item through AddItem,
 * repositions the grid, fills the fuel-dependent descriptions and starts a coroutine that
 * refreshes the fuel labels every half second. Both EndPanel overloads run Uninit, which stops
 * that coroutine under the same key, destroys the created items and hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Enum;
using Core.Utils;
using UnityEngine;

public class PlanetSelectionPanel : TopMainBasePanel
{
    [SerializeField]
    private UIGrid itemGrid;
    [SerializeField]
    private UILabel fuelLabel;
    [SerializeField]
    private UILabel fuelChargeLabel;

    // Left anchored blocks
    public GameObject leftAnchorPivotObject;
    private float originalOffset;

    static Action<PlanetSelectionItem> _OnClick;

    /// <summary>
    /// Holds every item created by AddItem, in creation order; Uninit destroys and clears them.
    /// </summary>
    private List<PlanetSelectionItem> items = new List<PlanetSelectionItem>();

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        {
            PlanetUIData item = new PlanetUIData();
            item.isEarth = true;
            item.name = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Earth"].Text;
            item.planetIcon = "bg_Star01";
            item.descText = string.Format(Singleton<Table.Manager>.Inst.Reader.UIText["UI_Earth_Prograss"].Text, Global.Manager.Battle.Now.StageNo);
            item.isLocked = false;
            item.lockDescription = string.Empty;
            // Earth gets a default table row, and OnChangeFuel skips Earth items, so this row's
            // RequiredFuel is not read for them.
            item.tableData = default(TBL.Data.CPlanet);
            SetScreenResolution();
            AddItem(item);
        }

        foreach (KeyValuePair<int, TBL.Data.CPlanet> columns in Singleton<Table.Manager>.Inst.Reader.Planet)
        {
            TBL.Data.CPlanet tbl = columns.Value;

            PlanetUIData itemData = new PlanetUIData();

            itemData.isEarth = false;
            itemData.name = tbl.Name;
            itemData.planetIcon = tbl.IconName;
            // A planet is unlocked only when it has a positive requirement and the current stage
            // is strictly above it. For example, with a requirement of 3, stage 3 stays locked and
            // stage 4 unlocks; a requirement of 0 always locks and shows the coming-soon text.
            itemData.isLocked = tbl.RequiredGachaWorldLevel <= 0 || !(PlanetUtil.CurrentCapsuleKingdomStage > tbl.RequiredGachaWorldLevel);
            itemData.lockDescription = tbl.RequiredGachaWorldLevel > 0
                ? string.Format(Singleton<Table.Manager>.Inst.Reader.UIText["UI_Planet_Open_Condition"].Text, tbl.RequiredGachaWorldLevel)
                : "Coming soon";
            itemData.tableData = tbl;
            AddItem(itemData);
        }

        // Runs once after all items are parented, so the grid lays them out together.
        itemGrid.Reposition();

        // Run after the items exist, because it writes their fuel descriptions.
        OnChangeFuel();

        // unittask/fire/and forget
        // EndPanel 에서 정지
        Global.Manager.UI.Panel.CoroutineManager.Add("PlanetSelectionPanel_FuelChargeTimer", FuelChargeTimer());
    }

    private void Uninit()
    {
        // The key must match the one used when the timer was added in Init, or the loop keeps
        // running.
        Global.Manager.UI.Panel.CoroutineManager.Del("PlanetSelectionPanel_FuelChargeTimer");

        // clear clone
        items.ForEach((item) =>
        {
            UnityEngine.Object.Destroy(item.gameObject);
        });

        items.Clear();

        gameObject.SetActive(false);
    }

    IEnumerator FuelChargeTimer()
    {
        // recharge time!!
        while (true)
        {
            // This loop has no exit of its own and stops only when Uninit removes it.
            RefreshFuel();

            yield return new WaitForSeconds(0.5f);
        }
    }

    public override void EndPanel()
    {
        base.EndPanel();

        Uninit();
    }

    public override void EndPanel(bool isActive)
    {
        // Takes the same path as the parameterless overload; isActive is not used.
        base.EndPanel();

        Uninit();
    }

    public void Update()
    {
        if (panelState != StatePanel.NONE)
        {
            return;
        }
    }

    public void RefreshFuel()
    {
        PlanetUtil.SetFuelToLabel(fuelLabel, fuelChargeLabel);
    }

    public void OnChangeFuel()
    {
        RefreshFuel();

        items.ForEach((item) =>
        {
            if (item.UIData.isEarth)
            {
                return;
            }

            // The description is the required fuel, plus the failure text in red markup when the
            // user's fuel count is below it. For example, a requirement of 5 with 3 fuel gives "5"
            // followed by the red text; with 5 fuel it gives just "5".
            string optionalText = Global.Data.User.PlanetFuel.Count < item.UIData.tableData.RequiredFuel
                ? string.Format(" ([ff0000]{0}[-])", Singleton<Table.Manager>.Inst.Reader.UIText["UI_Planet_Stance_Fail"].Text)
                : string.Empty;

            item.UIData.descText = item.UIData.tableData.RequiredFuel + optionalText;
            item.OnChangeFuel();
        });
    }

    private void AddItem(PlanetUIData itemData)
    {
        PlanetSelectionItem item = Global.Manager.Resource.LoadUiResource("UI/Planet/PlanetSelectionItem").GetComponent<PlanetSelectionItem>();

        // The flag is true for odd positions, so Earth at index 0 gets false and the first table
        // planet gets true.
        item.Init(itemData, items.Count % 2 == 1);

        // insert...
        Global.Manager.UI.Util.SetChild(itemGrid.gameObject, item.gameObject);

        items.Add(item);
    }

    public override void ClickCloseBtn(GameObject go)
    {
        EndPanel();
    }

    public void OnClickPurchaseFuelButton()
    {
        // OnChangeFuel goes to the buy panel as its panel data, so that panel can trigger a
        // refresh of this list.
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.PLANET_FUEL_BUY_PANEL, new object[] { new Action(OnChangeFuel) });
    }

    private void SetScreenResolution()
    {
        if (Global.IsIPhoneX())
        {
            var widget = leftAnchorPivotObject.GetComponent<UIWidget>();
            // On iPhone X the block is inset by the same offset from both sides.
            widget.leftAnchor.absolute = (int)Global.IPhoneXOffset;
            widget.rightAnchor.absolute = (int)(Global.IPhoneXOffset * -1f);
        }
    }
}
