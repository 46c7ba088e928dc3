/*
 * Lists every Shop table row of Type 11 as a GameSpdSaleItem under a grid. Init finds nodes and
 * hooks the close button on the first call only, then SetData reuses existing item objects by
 * position and loads new ones only when rows outnumber them.
 */
using App.Enum;
using Core.Utils;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class GameSpdSalePanel : TSBasePanel
{
    Dictionary<string, App.UI.UnityNode> nodes;
    List<GameObject> prefabs;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            prefabs = new List<GameObject>();
            SetEvent();
        }

        SetData();
    }

    public void SetData()
    {
        int cnt = 0;
        foreach (var pair in Singleton<Table.Manager>.Inst.Reader.Shop)
        {
            TBL.Data.CShop cShop = pair.Value;

            if (cShop.Type == 11)
            {
                GameObject prefab;
                // The cnt-th matching row reuses prefab cnt when one exists. For example, the
                // third row with two prefabs allocates a new object.
                if (cnt + 1 > prefabs.Count)
                {
                    prefab = AllcateIcon(cShop);
                }
                else
                {
                    prefab = prefabs[cnt];
                }

                GameSpdSaleItem item = prefab.GetComponent<GameSpdSaleItem>();
                item.Init(cShop);

                cnt++;
            }
        }

        // The grid is repositioned after all items are set so newly added children are laid out.
        nodes["GOGoodsGrp"].transform.GetComponent<UIGrid>().Reposition();
    }

    private GameObject AllcateIcon(CShop item)
    {
        GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/GameSpdSaleItem");
        Global.Manager.UI.Util.SetChild(nodes["GOGoodsGrp"].GameObject, go);
        prefabs.Add(go);

        return go;
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtnGrp"].GameObject).onClick = ClickCloseBtn;
    }
}
