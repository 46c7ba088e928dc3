/*
 * Tracks the dungeon the player has selected and prices dungeon tickets from row 1 of the
 * ContentPrice table. Each ticket costs Price plus PriceInc for every earlier purchase, capped at
 * PriceMax. A nonzero event price from GetPrice replaces that figure. SetDungeon must run before
 * MaxStage or RouteStartIdx are read, since only it fills them. It also points the user's
 * CurrentDungeon at the chosen index, which the dungeon property and RewardReset read.
 */
using App.Net;
using System;
using System.Collections.Generic;
using TBL.Data;
using Table;

namespace App.UI
{
    public class Dungeon
    {
        public int idx;
        public int level;

        private int maxStage;
        private Dictionary<int, int> routeStartIdx;

        public Dungeon() { }

        #region [ Property ]
        public int ticket
        {
            get { return Global.Data.User.DungeonTicket.Count; }
        }

        public int ticketCost
        {
            get
            {
                int buyCount = this.BuyCount;
                // With Price 100, PriceInc 20, PriceMax 200 and BuyCount 3, the table price is 100
                // + 20 × 3 = 160. That is under the cap, so 160 is passed to GetPrice.
                float ticketPrice = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].Price + Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceInc * buyCount;
                ticketPrice = ticketPrice < Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceMax ? ticketPrice : Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceMax;
                try
                {
                    // If GetPrice throws, the exception is logged and the capped table price is
                    // returned instead.
                    int price = Global.Info.Events.GetPrice(App.Enum.SHOP_EVENT.TICKET, 1, (int)ticketPrice);
                    if (price != 0)
                        return price;
                }
                catch (Exception e) { Core.Utils.AppLogger.OnException(e, false); }
                return (int)ticketPrice;
            }
        }
        /// <summary>
        /// Total for the next ten tickets, each priced at the running purchase count, so it gives
        /// the same result as GetMultibuyTicketCost(10).
        /// </summary>
        public int multibuyTicketCost
        {
            get
            {
                int buyCount = this.BuyCount;
                float ticketPriceTotal = 0f;
                for (int i = 0; i < 10; i++)
                {
                    float ticketPrice = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].Price + Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceInc * buyCount;
                    ticketPrice = ticketPrice < Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceMax ? ticketPrice : Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceMax;
                    try
                    {
                        int price = Global.Info.Events.GetPrice(App.Enum.SHOP_EVENT.TICKET, 1, (int)ticketPrice);
                        if (price != 0)
                            ticketPriceTotal += price;
                        else
                            ticketPriceTotal += ticketPrice;
                    }
                    catch (Exception e) { Core.Utils.AppLogger.OnException(e, false); }

                    buyCount++;
                }
                return (int)ticketPriceTotal;
            }
        }

        /// <summary>
        /// Sums n successive ticket prices and raises buyCount after each, so every ticket is
        /// priced as the next purchase. With the numbers above and n = 3, the prices are 160, 180
        /// and 200. Fractions are kept until the final truncation to int. A ticket whose GetPrice
        /// call throws adds nothing to the total. An n of zero or less returns 0.
        /// </summary>
        public int GetMultibuyTicketCost(int n)
        {            
            int buyCount = this.BuyCount;
            float ticketPriceTotal = 0f;
            for (int i = 0; i < n; i++)
            {
                float ticketPrice = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].Price + Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceInc * buyCount;
                ticketPrice = ticketPrice < Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceMax ? ticketPrice : Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[1].PriceMax;
                try
                {
                    int price = Global.Info.Events.GetPrice(App.Enum.SHOP_EVENT.TICKET, 1, (int)ticketPrice);
                    if (price != 0)
                        ticketPriceTotal += price;
                    else
                        ticketPriceTotal += ticketPrice;
                }
                catch (Exception e) { Core.Utils.AppLogger.OnException(e, false); }

                buyCount++;
            }
            return (int)ticketPriceTotal;
        }

        public int BuyCount
        {
            get { return Global.Data.User.DungeonTicket.BuyCount; }
        }

        public int MaxStage
        {
            get { return maxStage; }
        }

        public float resetRewardCost
        {
            get { return Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Dungeon_Reward_Reset_Price"].Value; }
        }

        public Net.Dungeon dungeon
        {
            get
            {
                var current = Global.Data.User.GetDungeon(Global.Data.User.CurrentDungeon);
                return current;
            }
        }

        public Dictionary<int, int> RouteStartIdx { get { return routeStartIdx; } }
        #endregion

        public void SetDungeon(int idx, int level)
        {
            if (routeStartIdx == null) routeStartIdx = new Dictionary<int, int>();

            this.idx = idx;
            this.level = level;
            routeStartIdx.Clear();
            // CurrentDungeon is set first because the dungeon property read just below looks the
            // dungeon up through it.
            Global.Data.User.CurrentDungeon = idx;

            // The table row is chosen by the stored dungeon's NowLevel, not by the level argument.
            CDungeonData d = Core.Utils.Singleton<Table.Manager>.Inst.GenData.Dungeon.Get(dungeon.Index, dungeon.NowLevel);
            var levels = Core.Utils.Singleton<Table.Manager>.Inst.GenData.Dungeon.Levels[d.DungeonID];

            maxStage = 0;
            for (int i = 0; i < levels.Count; i++)
            {
                if (levels[i].Stage > maxStage) maxStage = levels[i].Stage;
                // Maps each route to the ID of its stage-2 level. Dictionary.Add throws if the
                // table has two stage-2 levels on one route.
                if (levels[i].Stage == 2) routeStartIdx.Add(levels[i].Route, levels[i].ID);
            }
        }

        public Net.Dungeon GetDungeon()
        {
            return Global.Data.User.Dungeons[idx];
        }

        public void SetDungeonLevel()
        {
            Global.Data.User.GetDungeon(idx).SetNowLevel(level);
        }

        public void RewardReset(OnNetRecv onRecv, bool is_ads = false)
        {
            // When diamonds fall short of the reset cost, the request is sent only for an ad
            // reset. Otherwise the method returns without calling onRecv.
            if ((Core.BigInt.BigInteger)resetRewardCost > Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value)
                if (!is_ads)
                    return;

            DungeonReset.Req send = new DungeonReset.Req();
            send.idx = Global.Data.User.CurrentDungeon;
            send.useAd = is_ads;
            Core.Utils.Singleton<ApiTrans>.Inst.PushSync(send, onRecv);
        }

        public int TicketRemain()
        {
            return (int)Global.Data.User.DungeonTicket.Remain;
        }

        /// <summary>
        /// Returns the Stage of the level whose ID equals idx in the current dungeon's table, or 1
        /// when no level matches.
        /// </summary>
        public int GetIdxToStageId(int idx)
        {
            CDungeonData d = Core.Utils.Singleton<Table.Manager>.Inst.GenData.Dungeon.Get(dungeon.Index, dungeon.NowLevel);
            var levels = Core.Utils.Singleton<Table.Manager>.Inst.GenData.Dungeon.Levels[d.DungeonID];

            for (int i = 0; i < levels.Count; i++)
            {
                if (levels[i].ID == idx) return levels[i].Stage;
            }
            return 1;
        }
    }
}
