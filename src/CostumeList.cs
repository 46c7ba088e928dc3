using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using App.UI;
using TBL.Data;

/// <summary>
/// Costume view of the hero screen: the costumes the character can see (App.UI.Data's
/// GetCharCostumeList), each marked owned, worn or with its price. A tap opens the costume's info
/// panel, where it is bought and worn. It is a plain class that drives the GameObject passed to the
/// constructor; the rows sit in the grid that is its first child.
/// </summary>
public class CostumeList
{
    private GameObject parent;
    private UIGrid grid;
    private List<GameObject> prefabPool = new List<GameObject>();
    private List<int> nowList = new List<int>();
    private int charIdx;

    public CostumeList(GameObject parent)
    {
        this.parent = parent;
        grid = parent.transform.GetChild(0).GetComponent<UIGrid>();
    }

    public void Init(int charIdx)
    {
        this.charIdx = charIdx;
        RefreshList();
    }

    public void OnActive()
    {
        parent.SetActive(true);
    }

    public void DisActive()
    {
        parent.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the rows; ownership or the worn costume may have changed.
    /// </summary>
    public void RefreshList()
    {
        nowList = Global.Manager.UI.Data.GetCharCostumeList(charIdx);

        for (int i = prefabPool.Count; i < nowList.Count; i++)
        {
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Character/CostumeItem");
            Global.Manager.UI.Util.SetChild(grid.gameObject, go);
            UIEventListener.Get(go).onClick = ClickCostume;
            prefabPool.Add(go);
        }

        for (int i = 0; i < prefabPool.Count; i++)
        {
            prefabPool[i].SetActive(i < nowList.Count);
            if (i < nowList.Count)
            {
                SetItem(prefabPool[i], nowList[i]);
            }
        }

        grid.Reposition();
    }

    /// <summary>
    /// Prices turn red or white as the diamonds and PvP coins change.
    /// </summary>
    public void UpdateAsset()
    {
        for (int i = 0; i < nowList.Count; i++)
        {
            SetItem(prefabPool[i], nowList[i]);
        }
    }

    private void SetItem(GameObject go, int costumeIdx)
    {
        Dictionary<string, UnityNode> nodes = Global.Manager.UI.Util.GetAllChild(go.transform);
        CCostume costume = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[costumeIdx];
        bool isHave = Global.Data.User.CostumeMap.IsValiate(costumeIdx);

        go.name = costumeIdx.ToString();
        nodes["LBName"].Label.text = costume.Name;
        nodes["SPCostumeImg"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(costume.SaleImgPath);
        nodes["SPCostumeImg"].Sprite.spriteName = costume.SaleImg;
        nodes["GOWearing"].GameObject.SetActive(isHave && Global.Manager.UI.Data.Unit[charIdx].Base.Costume == costumeIdx);
        nodes["GOHave"].GameObject.SetActive(isHave);
        nodes["GOPriceGrp"].GameObject.SetActive(!isHave);

        if (!isHave)
        {
            nodes["LBPrice"].Label.text = costume.Price.ToString("n0");
            nodes["LBPrice"].Label.color = Global.Data.User.Assets[(ASSET)costume.PriceType].Value >= costume.Price ? Color.white : Color.red;
        }
    }

    /// <summary>
    /// The info panel takes the costume index and the colour of the row's background.
    /// </summary>
    private void ClickCostume(GameObject go)
    {
        int costumeIdx = int.Parse(go.name);
        Color bgColor = Global.Manager.UI.Util.GetAllChild(go.transform)["SPBg"].Sprite.color;

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.COSUTME_INFO_PANEL, costumeIdx, bgColor);
    }
}
