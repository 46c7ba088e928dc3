/*
 * Draws one reward tier row. The rank label is built from this MineRank entry and the previous
 * one, and up to items.Length reward slots are filled from the tier's reward box. Init reads the
 * table row, formats the rank text, shows one RewardInfo slot per box entry and then repositions
 * the grid.
 */
using System;
using System.Linq;
using TBL;
using TBL.Data;
using UnityEngine;
using Random = System.Random;
using App.Net;
using Core.Utils;

public class DefenseBattleRankInfoRewardGroupListItem : MonoBehaviour
{
    /// <summary>
    /// One reward slot. SetData writes nothing while the slot's object is inactive, so Init
    /// activates slots before filling them.
    /// </summary>
    [Serializable]
    public class RewardInfo
    {
        [SerializeField]
        private GameObject go;

        [SerializeField]
        private UISprite icon;

        [SerializeField]
        private UILabel label;

        public void SetActive(bool b)
        {
            go.SetActive(b);
        }

        public bool IsActive()
        {
            return go.activeSelf;
        }
        public void SetData(TBL.Data.CArmsBox box)
        {
            if (!go.activeSelf)
            {
                return;
            }
            
            int count = box.RewardCountTotal;
            int rarity = box.Rarity;
            // Rarity is used both as the reward value and as the extra argument to the icon
            // lookup.
            var rewardItem = new RewardItem()
            {
                type = box.EventType
                ,
                count = count
                ,
                value = rarity
            };
            icon.spriteName = Global.Manager.UI.Util.GetRewardIconName(rewardItem, rarity);
            // A positive total shows a fixed count such as "x3"; otherwise the box's min and max
            // form a range, so min 1 and max 5 give "x1~5".
            if (count > 0)
            {
                label.text = "x" + count.ToString();
            }
            else
            {
                label.text = string.Format("x{0}~{1}", box.RewardCountMin, box.RewardCountMax);
            }
        }
    }

    [SerializeField]
    private UILabel labelRank;

    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private RewardInfo[] items;

    /// <summary>
    /// idx must be a MineRank key. Except for the first rank, the entry at idx - 1 must also exist,
    /// because its Rank sets where this tier begins.
    /// </summary>
    public void Init(int idx)
    {
        var rankData = Singleton<Table.Manager>.Inst.Reader.MineRank[idx];
        if (rankData.RankType == 1)
        {
            if (idx == 1) // 첫번째 랭크면
            {
                labelRank.text = rankData.Rank.ToString();
            }
            else
            {
                var prevData = Singleton<Table.Manager>.Inst.Reader.MineRank[idx - 1];
                // Shows a closed range starting one past the previous rank: previous Rank 10 and
                // this Rank 50 give "11 ~ 50".
                labelRank.text = string.Format("{0} ~ {1}", (int)(prevData.Rank + 1), rankData.Rank);
            }
        }
        else
        {
            // Any RankType other than 1 shows an open range starting one past the previous rank,
            // such as "51 ~".
            var prevData = Singleton<Table.Manager>.Inst.Reader.MineRank[idx - 1];
            labelRank.text = string.Format("{0} ~", (int)(prevData.Rank + 1));
        }

        int rewardBoxId = rankData.RewardBoxID;

        var rewardItems = Singleton<Table.Manager>.Inst.GenData.ArmBox.GetBox(rewardBoxId);

        // Slots beyond the box's entry count are hidden and the rest are filled in order; the grid
        // then lays out the visible ones.
        for (int i = 0; i < items.Length; i++)
        {
            items[i].SetActive(i < rewardItems.Count);
            if (items[i].IsActive())
            {
                items[i].SetData(rewardItems[i]);
            }
        }
        grid.Reposition();
    }
}
