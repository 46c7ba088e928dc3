/*
 * Lists the collection stats of one character, given by data[0], as rows in a grid alongside the
 * character's icon and name. Rows are pooled item prefabs kept in statList. Each Init first blanks
 * all rows and keeps the first minStatItemNum visible. SetCollection then writes one row per stat,
 * adding prefabs when there are more stats than rows. The grid is repositioned after each pass so
 * hidden and added rows are laid out again.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Net;
using App.Enum;
using App.UI;

/// <summary>
/// ColletionPanel 클래스
/// 유닛 수집품 관련 패널
/// </summary>
public class ColletionPanel : TSBasePanel {
	
	private int charIdx;	
	private Dictionary<string, App.UI.UnityNode> nodes;

	private List<GameObject> statList;
	/// <summary>
	/// The number of rows created up front and kept visible even when blank, so the grid keeps a
	/// fixed minimum size.
	/// </summary>
	public int minStatItemNum = 22;

	public ColletionPanel()
	{
	}

    public override void Init(UI_PANEL panel, params object[] data)
    {
        // nodes and statList are created together on the first Init only. ClearCollectionInfo and
        // SetCollection both depend on statList existing.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            statList = new List<GameObject>();
        }

        charIdx = (int)data[0];
        SetBtn();

        ClearCollectionInfo();
        SetCollection();
        SetCharIcon();

        base.Init(panel, data);
    }

    private void ClearCollectionInfo()
    {

        // Rows are created only when the pool is empty, which happens on first use.
        if (statList.Count <= 0)
        {
            for (int i = 0; i < minStatItemNum; i++)
            {
                GameObject itemObj = Global.Manager.Resource.LoadUiResource("UI/Common/ColletionItem", true);
                Global.Manager.UI.Util.SetChild(nodes["GOItemGrid"].GameObject, itemObj, -1);

                statList.Add(itemObj);

            }
        }

      
        for (int i = 0; i < statList.Count; i++)
        {
            UILabel info = GetStatsLabel(statList[i].transform, string.Empty, true);
            info.text = string.Empty;

            // Rows beyond the minimum were added for an earlier character with more stats, so they
            // are hidden. For example, a pool of 25 rows keeps rows 0 to 21 visible and hides 22
            // to 24.
            if (i >= minStatItemNum)
            {
                statList[i].SetActive(false);
            }
            else
            {
                statList[i].SetActive(true);
            }
        }

        UIGrid grid = nodes["GOItemGrid"].GameObject.GetComponent<UIGrid>();

        if (grid)
        {
            grid.Reposition();
        }
    }

    private void SetCollection()
    {
        var data = Global.Manager.UI.Data.GetColletionStats(charIdx);
        var loop = data.GetEnumerator();
        int count = 0;

        while (loop.MoveNext())
        {
            var stats = loop.Current.Value;
            var key = loop.Current.Key;
            var enu = System.Enum.GetValues(typeof(STATS));

            // Within each collection entry, stats are walked in STATS enum order, skipping NONE
            // and any stat that entry lacks. count runs across all entries, so rows fill
            // consecutively; with 5 stats, rows 0 to 4 are filled and rows 5 to 21 stay visible
            // but blank.
            foreach (STATS sta in enu)
            {
                if (sta == STATS.NONE)
                {
                    continue;
                }

                if (!stats.ContainsKey(sta))
                {
                    continue;
                }

                if (count >= statList.Count)
                {
                    GameObject itemObj = Global.Manager.Resource.LoadUiResource("UI/Common/ColletionItem", true);
                    Global.Manager.UI.Util.SetChild(nodes["GOItemGrid"].GameObject, itemObj, -1);

                    statList.Add(itemObj);
                }

                statList[count].SetActive(true);

                // The title key depends on both the collection key and the stat, and GetStatsLabel
                // localizes it.
                string nameKey = Global.Manager.UI.Data.StatsName[loop.Current.Key][sta];
                UILabel info = GetStatsLabel(statList[count].transform, nameKey);

                
                Core.BigInt.BigInteger value = new Core.BigInt.BigInteger(stats[sta]);
                
                info.text = Global.Manager.UI.Data.GetStatsString(key, sta, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value, false);


                count++;
            }
        }

        UIGrid grid = nodes["GOItemGrid"].GameObject.GetComponent<UIGrid>();

        if (grid)
        {        
            grid.Reposition();
        }
    }

    private UILabel GetStatsLabel(UnityEngine.Transform go, string text, bool clear = false)
    {
        // Each row must have Title/Label and Info/Label children. The info label is reset to "-"
        // before the caller writes it, and clear blanks the title instead of localizing the text.
        Transform title = go.Find("Title").Find("Label");

        if (clear)
        {
            title.GetComponent<UILabel>().text = string.Empty;
        }
        else
        {
            title.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText(text);
        }
        

        
        UILabel info = go.Find("Info").Find("Label").GetComponent<UILabel>();
        info.text = "-";

       
        return info;
    }

    private void SetCharIcon() {
        nodes["SPIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(charIdx, false);
        nodes["LBFICharName"].Label.text = Global.Manager.UI.Data.Unit[charIdx].Desc.Name;
    }

    private void SetBtn() {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

}
