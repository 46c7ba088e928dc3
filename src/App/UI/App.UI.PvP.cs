/*
 * Holds the PvP team being edited and computes PvP ticket prices. ClearTeam must run before
 * AddTeam or RemoveTeam, because team is null until then; it copies the stored team from
 * Global.Data.User.PvP. Ticket prices come from row 2 of ContentPrice and grow with today's
 * purchase count from BuyCount.
 */
using App.Net;
using System;
using System.Collections.Generic;
using TBL.Data;
using Core.Utils;
using Table;

namespace App.UI
{
    public class PvP
    {
        private List<int> team;

        public List<int> SaveTeam { get { return team; } }

        public PvP()
        {

        }
        
        public void ClearTeam()
        {
            // A new list, so edits leave the stored team unchanged; SaveTeam returns this same
            // list.
            team = new List<int>();
            var iter = Global.Data.User.PvP.team.GetEnumerator();

            while (iter.MoveNext())
            {
                team.Add(iter.Current);
            }
            iter.Dispose();
        }

        public bool AddTeam(int charIdx)
        {
            // The cap is the PvP_CharCount constant; duplicates are not checked.
            if (team.Count >= (int)Table.Manager.Inst.Reader.CONST["PvP_CharCount"].Value)
            {
                return false;
            }

            team.Add(charIdx);
            return true;
        }

        public bool RemoveTeam(int charIdx)
        {
            // The last member cannot be removed; otherwise true is returned whether or not charIdx
            // was present.
            if (team.Count == 1)
            {
                return false;
            }

            team.Remove(charIdx);
            return true;
        }

        #region PvP 입장권
        public int ticketCost
        {
            get
            {
                //구매 횟수
                int count = BuyCount;
                CContentPrice info = Table.Manager.Inst.Reader.ContentPrice[2];
                // With Price 10, PriceInc 5 and PriceMax 30, three purchases give 25, and five
                // give 35, which is capped to 30.
                float itemCost = info.Price + (info.PriceInc * count);
                itemCost = (itemCost < info.PriceMax) ? itemCost : info.PriceMax;
                return (int)itemCost;
            }
        }

        public int multibuyTicketCost
        {
            get
            {
                int count = BuyCount;
                float totalCost = 0;
                CContentPrice info = Table.Manager.Inst.Reader.ContentPrice[2];

                // Sums ten successive prices from the current count and truncates only the total;
                // with the values above and count 0, this is 10+15+20+25+30×6 = 250.
                for (int i = 0; i < 10; i++)
                {
                    float itemCost = info.Price + (info.PriceInc * count);
                    itemCost = (itemCost < info.PriceMax) ? itemCost : info.PriceMax;
                    totalCost += itemCost;
                    ++count;
                }

                return (int)totalCost;
            }
        }

        //마지막 구매 시간 > 서버 초기화 시간
        public int BuyCount
        {
            get
            {
                long lastGigure = Global.Data.User.PvPTicket.LastGen;
                // LastGen is added as seconds to this base time; if the result falls on a
                // different month or day than the local time now, the count is 0.
                DateTime lastGeneratedTime = new DateTime(1970, 1, 1, 9, 0, 0).AddSeconds(lastGigure);

                int month = lastGeneratedTime.Month;
                int day = lastGeneratedTime.Day;
                int currentMonth = Global.Utils.ToLocalTime().Month;
                int currentDay = Global.Utils.ToLocalTime().Day;
                if (month != currentMonth || day != currentDay)
                {
                    return 0;
                }

                return Global.Data.User.PvPTicket.BuyCount;
            }
        }

        #endregion
    }
}
