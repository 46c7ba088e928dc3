/*
 * Base lifecycle for UI panels: Init records the panel id, marks it shown, activates the object
 * and registers it with the global panel manager, while EndPanel closes it in the manager, marks
 * it hidden and, in the parameterless form, runs the onFinshed delegates. The other virtual
 * methods are empty hooks that subclasses override.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime;

using Core.Utils;
using App.UI;
using App.Enum;

public class BasePanel : MonoBehaviour {
	
	[HideInInspector] public PANEL_STATE panelState;
    [HideInInspector] public PANEL_TYPE panelType;

    public List<EventDelegate> onFinshed = new List<EventDelegate>();
    private UI_PANEL panel;

    public UI_PANEL Panel { get { return panel; } }

    public object data; //외부에서 넘어온 Data, 확인후 casting!

    public virtual void Init(UI_PANEL panel, params object[] data) {

        this.panel = panel;
        // Stores the whole params array, so a subclass first casts data to object[] and indexes it
        // before casting a single element.
        this.data = data;

        this.panelState = PANEL_STATE.SHOW;
		gameObject.SetActive(true);

        Global.Manager.UI.Panel.SetActivePanel(panel);

    }

    public virtual void Reload() {

    }

    public virtual void EndPanel()
    {
        Global.Manager.UI.Panel.ClosePanel(panel);
        panelState = PANEL_STATE.HIDE;


        if (onFinshed != null)
            EventDelegate.Execute(onFinshed);

    }

    /// <summary>
    /// Unlike EndPanel(), this overload does not run the onFinshed delegates, and it hides the
    /// object only when isActive is true.
    /// </summary>
    public virtual void EndPanel(bool isActive) {

        if(isActive)
            gameObject.SetActive(false);

        Global.Manager.UI.Panel.ClosePanel(panel);
        panelState = PANEL_STATE.HIDE;
    }

    public virtual void EndScene() {

    }

    public virtual void ClickCloseBtn(UnityEngine.GameObject go)
    {
    
    }

    public virtual void UpdateAsset(ASSET type) {

    }

    protected virtual void SetBasePrefab() {
    
    }

	public virtual void UpdateCharInfo(object charIdx, bool resetList = true){}

}
