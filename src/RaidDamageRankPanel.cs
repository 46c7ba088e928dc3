/*
 * Shows the raid participants who are also members of the user's guild, ranked by damage, in a
 * wrapping scroll list. Init builds the node lookup, item pool and wrap component once, then
 * rebinds the close button and rebuilds the list on every call. SetRankList hides the pooled items
 * and filters raid joins through MakeRankList. It then sorts them with CompareDamage, creates five
 * item prefabs on first use and gives the wrap component the row count. The wrap component then
 * calls OnInitializeItem to bind rows from the shared guildRanks list as they scroll into view.
 */
using System.Collections.Generic;
using static App.Net.Guild;
using static App.Net.RaidBoss;
using App.UI;
using Core.Utils;
using UnityEngine;
using Table;
using UnityEngine.Serialization;

public class RaidDamageRankPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    private List<GameObject> prefabPool;

    private EFUIWrapContent wrap;

    /// <summary>
    /// Raid join entries whose uuid matches a guild member, held in descending damage order after
    /// SetRankList.
    /// </summary>
    private List<App.Net.RaidBoss.Join> guildRanks; 

    public RaidDamageRankPanel()
    {
    }


    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Setup runs only on the first Init; later calls reuse the same lookup, pool and wrap
        // component.
        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(transform);
            this.prefabPool = new List<GameObject>();
            this.wrap = this.nodes["GORankGrid"].GameObject.GetComponent<EFUIWrapContent>();
            SetLabel();
            this.guildRanks = new List<App.Net.RaidBoss.Join>();
        }

        SetClickEvent();
        SetRankList();
    }

    private void SetLabel()
    {
        if (Global.Data.User.RaidInfo == null || Global.Data.User.RaidInfo.raid == null)
            return;
        this.nodes["LBTitle"].Label.text = string.Format(Global.Manager.UI.Util.UIText("UI_RAID_14"), Global.Data.User.RaidInfo.raid.grade);
    }

    private void SetRankList()
    {
        for (var i = 0; i < this.prefabPool.Count; i++)
        {
            this.prefabPool[i].SetActive(false);
        }
        // The list is cleared before the raid-info check, so missing raid data leaves an empty
        // list and every pooled item hidden.
        this.guildRanks.Clear();

        if (Global.Data.User.RaidInfo == null || Global.Data.User.RaidInfo.raid == null)
            return;

        MakeRankList();
        this.guildRanks.Sort(CompareDamage);

        // Pooled items are created only while the pool is empty: five of them, where positions
        // past the ranked count get a null join and rank -1.
        if (this.prefabPool.Count < 1)
        {
            for (var i = 0; i < 5; i++)
            {
                if (this.guildRanks.Count <= i)
                {
                    AllcateIcon(null, -1);
                }
                else
                {
                    AllcateIcon(this.guildRanks[i], i + 1);
                }
            }
        }

        // The callback is assigned on every rebuild so that later scrolling binds rows from the
        // current guildRanks.
        wrap.onInitializeItem = OnInitializeItem;

        SortList();
    }

    private void MakeRankList()
    {
        var join = Global.Data.Guild.Data.joins;
        for (int i = 0; i < Global.Data.User.RaidInfo.raid.joins.Count; i++)
        {
            var rankInfoItem = Global.Data.User.RaidInfo.raid.joins[i];
            // A raid join is kept only if some guild member has the same uuid.
            if (join.Find(x => x.uuid.Equals(rankInfoItem.uuid)) != null)
            {
                guildRanks.Add(rankInfoItem);
            }
        }
    }

    public int CompareDamage(App.Net.RaidBoss.Join x, App.Net.RaidBoss.Join y)
    {
        var xValue = Global.Manager.UI.Util.ConvertStringToBigInteger(x.damage);
        var yValue = Global.Manager.UI.Util.ConvertStringToBigInteger(y.damage);

        // Larger parsed damage sorts first, for example "500" against "300" returns -1 and puts
        // the first entry ahead; equal values return 1.
        return (xValue <= yValue) ? 1 : -1;
    }

    private void SortList()
    {
        if (this.guildRanks == null)
            return;
        
        // The row count given to the wrap component bounds how far the list can scroll.
        wrap.SetMinMaxIndex(this.guildRanks.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    private void AllcateIcon(App.Net.RaidBoss.Join join, int rank)
    {
        var go = Global.Manager.Resource.LoadUiResource("UI/Raid/RaidDamageRankItem");
        
        Global.Manager.UI.Util.SetChild(this.wrap.gameObject, go);
        RaidDamageRankItem item = go.GetComponent<RaidDamageRankItem>();
        item.Init(join, rank);
        this.prefabPool.Add(go);
    }

    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (this.guildRanks == null)
            return;

        // The absolute value of realIndex is used as the list position and is also passed to the
        // item as its rank; rows past the end are hidden.
        if (this.guildRanks.Count > Mathf.Abs(realIndex))
        {
            var join = this.guildRanks[Mathf.Abs(realIndex)];
            var item = go.GetComponent<RaidDamageRankItem>();
            item.Init(join, Mathf.Abs(realIndex));
            go.name = join.uuid+"";
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    private void SetClickEvent()
    {
        // Clearing before adding keeps repeated Init calls from stacking duplicate handlers.
        this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
    }

    private void OnClickCloseBtn()
    {
        EndPanel();
    }
}
