/// <summary>
/// Lists every golden bell table entry as a row in a grid, and cycles a hint text every five
/// seconds. The first Init builds the node lookup, grid reference and close handler. Every Init
/// then calls SetData, which restarts the hint coroutine and either creates one row per table entry
/// on the first call, or re-runs SetData on the rows already created. Closing stops the hint
/// coroutine before ending the panel.
/// </summary>
public class GoldenBellPanel : TSBasePanel
{
    private System.Collections.Generic.Dictionary<string, App.UI.UnityNode> nodes;
    private System.Collections.Generic.List<UnityEngine.GameObject> prefabs;
    private UnityEngine.GameObject grid;
    private System.Collections.IEnumerator descLoop;
    public bool holdBuy;
    /// <summary>
    /// Text keys shown in turn by InfoTextLoop, in list order.
    /// </summary>
    private System.Collections.Generic.List<string> goldenBellDesc;
    
    public GoldenBellPanel()
    {
        System.Collections.Generic.List<System.String> descKeys = new System.Collections.Generic.List<System.String>();
        descKeys.Add("UI_GUILD_102");
        descKeys.Add("UI_GUILD_103");
        descKeys.Add("UI_GUILD_104");
        descKeys.Add("UI_GUILD_106");
        this.goldenBellDesc = descKeys;
        return;
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        // One-time setup, guarded by the node lookup still being null.
        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
            this.grid = this.nodes["GOGoodsGrid"].GameObject;
            this.prefabs = new System.Collections.Generic.List<UnityEngine.GameObject>();
            this.SetEvent();
        }
        base.Init(panel, data);
        this.SetData();
        return;
    }

    private void SetEvent()
    {
        UIEventListener.Get(this.nodes["GOCloseBtn"].GameObject).onClick = new UIEventListener.VoidDelegate(this.ClickEndBtn);
        return;
    }

    public void SetData()
    {
        // The enumerator is kept so ClickEndBtn stops exactly the loop that was started.
        this.descLoop = this.InfoTextLoop();
        this.StartCoroutine(this.descLoop);
        this.SetItem();
        return;
    }

    private void ClickEndBtn(UnityEngine.GameObject go)
    {
        this.StopCoroutine(this.descLoop);
        this.EndPanel();
        return;
    }

    private void SetItem()
    {
        // Rows are created only while the list is empty; later opens reuse them and just refresh
        // their state.
        if (this.prefabs.Count < 1)
        {
            System.Collections.Generic.Dictionary<int, TBL.Data.CGoldenbell>.Enumerator enumerator = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Goldenbell.GetEnumerator();
            while (enumerator.MoveNext())
            {
                UnityEngine.GameObject itemObject = Global.Manager.Resource.LoadUiResource("UI/Guild/GoldenBellItem", true);
                Global.Manager.UI.Util.SetChild(this.grid, itemObject, -1);
                this.prefabs.Add(itemObject);
                GoldenBellItem bellItem = itemObject.GetComponent<GoldenBellItem>();
                bellItem.Init(enumerator.Current.Value, null);
            }
        }
        else
        {
            for (int index = 0, count = this.prefabs.Count; index < count; index++)
            {
                UnityEngine.GameObject prefab = this.prefabs[index];
                GoldenBellItem bellItem = prefab.GetComponent<GoldenBellItem>();
                bellItem.SetData();
            }
        }
        return;
    }

    private void SetInfoDesc(int descIndex)
    {
        this.nodes["LBInfo"].Label.text = Global.Manager.UI.Util.UIText(this.goldenBellDesc[descIndex]);
        return;
    }

    private System.Collections.IEnumerator InfoTextLoop()
    {
        int index = 0;
        this.SetInfoDesc(index);
        // Key 0 is shown at once, then the index advances every 5 s and wraps; with the four keys
        // above, the order is 0, 1, 2, 3, 0, 1 and so on.
        while (true)
        {
            yield return new UnityEngine.WaitForSeconds(5f);
            index++;
            if (index >= this.goldenBellDesc.Count)
            {
                index = 0;
            }
            this.SetInfoDesc(index);
        }
    }
}
