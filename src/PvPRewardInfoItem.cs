/*
 * Fills one row of the PvP reward table from a CPvPReward entry: the rank range and up to four
 * reward slots. Init caches the child nodes on first use, stores the entry and refreshes both
 * parts.
 */
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;
using App.UI;
using Table;
using TBL;
using Core.Utils;

public class PvPRewardInfoItem : MonoBehaviour
{
    private Dictionary<string, UnityNode> nodes;
    private CPvPReward item;

    public void Init(CPvPReward item)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        this.item = item;

        SetData();
    }

    void SetData()
    {
        SetRank();
        SetRewardItem();
    }

    void SetRank()
    {
        string rank = item.RankMin.ToString();
        // A single rank shows as one number at font size 40. A range shows "min ~ max" at size 32,
        // so 4 and 10 give "4 ~ 10". When RankMax is 99999, only "min ~ " is shown.
        if (item.RankMin != item.RankMax)
        { 
            rank = item.RankMin + " ~ ";

            if (item.RankMax != 99999)
            {
                rank += item.RankMax;
            }
			nodes["LBRanking"].Label.fontSize = 32;
			nodes["LBRanking"].Label.color = new Color32(128, 158, 208, 255);
		}
        else
        {
			nodes["LBRanking"].Label.fontSize = 40;
			nodes["LBRanking"].Label.color = new Color32(128, 158, 208, 255);
		}

        nodes["LBRanking"].Label.text = rank;
    }

    void SetRewardItem()
    {
        // Any failure is logged by message only, and slots after the failing one keep their
        // previous contents.
        try
        {
            // Slot 1 shows PvP coin and slot 2 shows gems. Slots 3 and 4 show the boxes at
            // RewardBox indexes 0 and 1.
            for (int i = 1; i < 5; i++)
            {
                // Every slot is re-activated first, so a box slot hidden for an earlier entry
                // comes back when the row is reused.
                nodes["GOReward_" + i].GameObject.SetActive(true);  //UI 보드 안에 있는 모든 item 을 보여준다.

                switch (i)
                {
                    case 1:
                        // The "n0" format adds group separators and drops decimals, for example "X
                        // 1,500".
                        nodes["LBCost_" + i].Label.text = "X " + item.RewardPvPCoin.ToString("n0");
                        break;
                    case 2:
                        nodes["LBCost_" + i].Label.text = "X " + item.RewardGem.ToString("n0");
                        break;
                    case 3:
                    case 4:
                        int idx = item.RewardBox(i - 3);
                        // A box index of 0 hides that slot instead of looking it up in
                        // ArmsBoxDesc.
                        if (idx == 0)
                        {
                            nodes["GOReward_" + i].GameObject.SetActive(false);
                        }
                        else
                        {
                            nodes["SPIcon_" + i].Sprite.spriteName = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[idx].SmallIconSprite;
                            nodes["LBCost_" + i].Label.text = "X " + item.RewardBoxCount(i - 3).ToString();
                        }
                        break;
                }
            }
        }

        catch(System.Exception e)
        {
            AppLogger.Error(e.Message);
        }
        
    }
}
