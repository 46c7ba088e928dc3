/*
 * Keeps per-player records for dungeons, entry tickets, shops, hot deals and in-app purchases, and
 * reads Table.Manager data for limits and level rules. Dungeon tracks a max level, a current
 * level, the levels cleared on routes still open, the routes still owed a reward and the last
 * stage. AddClear drives route completion and then picks the next stage through SetNext.
 * TicketBase works out its ticket count lazily from the last generation time and the table's
 * recovery interval, so reading Count can change the stored count and time. The Set methods copy
 * saved state from another instance or a TicketBuyResult into an existing object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

using UnityEngine.SceneManagement;
using Core.Utils;
using static Global;
using App.UI;
using App.Net;
using App.Enum;
using Table;
using TBL.Data;
using Ganerate = Table.Ganerate;
using App;

namespace App.Net
{
    /// <summary>
    /// Progress for one dungeon. _l only grows through LevelUp, while _l2 can also be set directly
    /// with SetNowLevel; Reset clears the run state but keeps _i, _l, _j and _r.
    /// </summary>
    public class Dungeon
    {
        public int                  _i                              ;           // idx
        /// <summary>
        /// AddClear also sets 3 once no route reward remains in _rr.
        /// </summary>
        public int                  _t                              ;           // state        0 : default        1 : open        2 : chance clear
        public int                  _l                              ;           // level
        public int                  _l2                             ;           // level
        public DateTime             _o                              ;           // open date
        public List<int>            _j                              = new List<int>();   // join
        public List<int>            _c                              = new List<int>();   // clear level data
        public int                  _r                              ;           // route
        /// <summary>
        /// Maps a route to a reward value; a route loses its entry when a reward level on it is
        /// cleared, and _cr then records that route.
        /// </summary>
        public StringMap<int>       _rr                             = new StringMap<int>();  // route reward
        public List<int>            _cr                             = new List<int>();   // clear route
        public int _s ;   // last_stage ( 가장 최근에 게임이 끝난 stage )
        public DungeonRage          rage                            = new DungeonRage();

        public int                  clearLv;
        public int                  continueCnt;
        public ContinueReward       continueRwd;

        public Dungeon()
        {
        }

        /// <summary>
        /// Starts at max level 1; Reset sets the current level to 1 as well, so both begin equal
        /// and LevelUp can act.
        /// </summary>
        public Dungeon(int idx)
        {
            _i = idx;
            _l = 1;
            Reset();
        }

        public int Index
        {
            get { return _i; }
        }

        public int State
        {
            get { return _t; }
        }

        public int MaxLevel
        {
            get { return _l; }
        }

        /// <summary>
        /// Raises both levels by one only while the current level equals the max: _l 3 and _l2 3
        /// become 4 and 4, but _l 3 and _l2 2 stay as they are.
        /// </summary>
        public void LevelUp()
        {
            if (_l == _l2)
            {
                _l2 = _l += 1;
            }
        }

        public int NowLevel
        {
            get { return _l2; }
        }

        public void SetNowLevel(int value)
        {
            _l2 = value;
        }
        
        public DateTime OpenDate
        {
            get { return _o; }
        }

        public List<int> Joins
        {
            get { return _j; }
        }

        public List<int> Clears
        {
            get { return _c; }
        }

        /// <summary>
        /// An idx already in _c is ignored. Only a level whose RewardArm is 1 finishes its route:
        /// the route moves from _rr to _cr, the max level may rise, _t becomes 2 and a new stage is
        /// chosen.
        /// </summary>
        public void AddClear(int idx)
        {
            if (_c.IndexOf(idx) < 0)
            {
                _c.Add(idx);

                CDungeonLevelData data = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[idx];
                if (data.RewardArm == 1)
                {
                    CDungeonData dunData    = Singleton<Table.Manager>.Inst.GenData.Dungeon.Get(Index, 0);
                    this._t = 2;    // chance clear
                    this._cr.Add(data.Route);

                    // LevelUp is tried only while the max level is below the table's max for this
                    // dungeon, and it still does nothing when the current level lags behind the
                    // max.
                    int lv = DungeonUtil.GetDungeonMaxLevel(dunData);
                    if(this.MaxLevel < lv)
                        this.LevelUp();

                    // With routes 1 and 2 in _rr, clearing route 1's reward level leaves route 2.
                    // Clearing route 2's reward level later empties _rr, sets _t to 3 and empties
                    // _cr, and returns with _c and _s unchanged.
                    this._rr.Remove(data.Route);
                    if (this._rr.Count == 0)
                    {
                        this._t = 3;
                        this.ClearRoute.Clear();
                        return;
                    }

                    Table.Ganerate.DungeonLevels levels = Singleton<Table.Manager>.Inst.GenData.Dungeon.Levels[dunData.DungeonID];
                    // _c is rebuilt to hold every level ID on the cleared routes, so levels
                    // cleared on routes still open are dropped.
                    _c.Clear();
                    for (int i = 0; i < levels.Count; ++i)
                    {
                        CDungeonLevelData item = levels[i];
                        if (_cr.IndexOf(item.Route) >= 0)
                        {
                            _c.Add(item.ID);
                        }
                    }

                    // SetNext throws if the level found here lies on a route already in _cr.
                    data                    = Singleton<Table.Manager>.Inst.GenData.Dungeon.Levels[dunData.DungeonID].Find(0, 1);
                    this.SetNext(data.ID);
                }
            }
        }

        public int Route
        {
            get { return _r; }
        }
        
        public StringMap<int> RouteReward
        {
            get { return _rr; }
        }

        public List<int> ClearRoute
        {
            get { return _cr; }
        }

        /// <summary>
        /// Adds or overwrites the entry for the route; AddClear removes it when that route's reward
        /// level is cleared.
        /// </summary>
        public void SetReward(int route, int arm)
        {
            _rr[route] = arm;
        }

        public int LastStage
        {
            get { return _s; }
        }

        /// <summary>
        /// Rejects a level on a cleared route with an exception before changing any state.
        /// Otherwise it stores the level as the last stage and copies that level's route into _r.
        /// </summary>
        public void SetNext(int value)
        {
            CDungeonLevelData data = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[value];
            if (this._cr.IndexOf(data.Route) >= 0)
            {
                throw new Exception(string.Format("Route is already Clear. ID:{0}, Route:{1}", value, data.Route));
            }

            this._s = value;
            this._r = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[this._s].Route;
        }

        /// <summary>
        /// Leaves _i, _l, _j and _r untouched. rage gets a new instance, so a reference held to the
        /// old DungeonRage no longer follows this dungeon.
        /// </summary>
        public void Reset()
        {
            _o = default(DateTime);
            _l2 = 1;
            _s = 0;    // stage
            _t = 0;
            _c.Clear();
            _rr.Clear();
            this._cr.Clear();
            rage = new DungeonRage();
        }

        /// <summary>
        /// Plain holder with no initialisers, so box and arms stay null until assigned.
        /// </summary>
        public class ContinueReward
        {
            public StringMap<int> box;
            public List<int> arms;
            public int count;

            public ContinueReward()
            {
            }
        }
    } // class end

    /// <summary>
    /// Dungeons keyed by string through StringMap.
    /// </summary>
    public class DungeonMap : StringMap<Dungeon>
    {
        public DungeonMap()
        {
        }
    } // class end

    public class DungeonTicket : TicketBase
    {
        public DungeonTicket() : base(CONTENT_PRICE_TYPE.DUNGEON)
        {
        }
    } // class end

    public class GoldDungeonTicket : TicketBase
    {
        public GoldDungeonTicket() : base(CONTENT_PRICE_TYPE.DUNGEON_GOLD)
        {
        }
    } // class end

    /// <summary>
    /// Plain data: a kingdom index, joined and reward index lists, and each character's HP ratio.
    /// </summary>
    public class Kingdom
    {
        public int idx;
        public List<int> joins = new List<int>();
        public List<int> rewards = new List<int>();
        public List<Character> characters = new List<Character>();

        public Kingdom()
        {
        }

        public class Character
        {
            public int idx;
            public float hpRatio;
            
            public Character()
            {
            }
        }

    } // class end

    /// <summary>
    /// The saved count _c and generation time _g drive lazy regeneration in Count. A recovery time
    /// of 0 turns regeneration off, so Count then returns _c as stored.
    /// </summary>
    public class TicketBase
    {
        protected int               iMax                            ;
        protected float             iRecover                        ; // realtime type

        public int                  _c                              ; // count
        public long                 _g                              ; // last genrate time
        public int                  _b                              ; // last buy count
        public DateTime             _d                              ; // last buy time
        public long                 _d2                             ;

        public TicketBase(CONTENT_PRICE_TYPE ticketType)
        {
            // Max and the recovery interval come from the ContentPrice row indexed by the ticket
            // type's int value; the Set methods later copy only the saved fields and leave these
            // two as read here.
            CContentPrice item  = Singleton<Table.Manager>.Inst.Reader.ContentPrice[(int)ticketType];
            iMax                = item.Max;
            iRecover            = item.RecoverTime;
        }

        public int Max
        {
            get { return iMax; }
        }

        public int Count
        {
            // Reading this changes state: pending regeneration is added to _c and _g moves
            // forward.
            get
            {
                if (iRecover == default(float))
                {
                    return _c;
                }

                int max         = iMax;
                long now        = Global.Utils.Secs();
                // At or above max nothing regenerates, and _g is moved to now so the interval
                // starts over once a ticket is spent.
                if (max <= _c)
                {
                    _g          = now;
                    return _c;
                }

                // Example: iRecover 600, _c 2, max 5 and _g 1500 seconds ago give gen 2, so _c
                // becomes 4 and _g moves 1200 seconds forward, keeping the 300 leftover seconds
                // toward the next ticket.
                int gen         = (int)Mathf.FloorToInt((now - LastGen) / iRecover);
                // Overshooting max caps the count and drops the leftover time by setting _g to
                // now; landing exactly on max takes the other branch and keeps the leftover.
                if (_c + gen > max)
                {
                    _c          = max;
                    _g          = now;
                }
                else
                {
                    _c          += gen;
                    _g          += (gen * (int)iRecover);
                }

                return _c;
            }
        }

        /// <summary>
        /// Adds without checking against Max; Count then returns a count at or above Max unchanged.
        /// </summary>
        public void AddTicket(int count)
        {
            _c += count;
        }

        /// <summary>
        /// Seconds until the next ticket. Count is read first so pending regeneration is applied;
        /// continuing the example above gives 600 - 300 = 300. Returns 0 when full and never goes
        /// below 0.
        /// </summary>
        public long Remain
        {
            get
            {
                int count       = Count;
                int max         = iMax;
                if (max <= count)
                {
                    return 0;
                }

                long remain     = (int)iRecover - (Global.Utils.Secs() - _g);
                return remain < 0 ? 0 : remain;
            }
        }

        public long LastGen
        {
            get { return _g; }
        }

        public void SetLastGen(long data)
        {
            _g = data;
        }

        /// <summary>
        /// Returns _b only when _d2, in local time, falls on today's date, so the count resets each
        /// day; _d is not used here.
        /// </summary>
        public int BuyCount
        {
            get
            {
                if (_b > 0)
                {
                    DateTime lastDate = Global.Utils.ToLocalTime(_d2);
                    DateTime now = Global.Utils.ToLocalTime();
                    if (lastDate.Year == now.Year && lastDate.Month == now.Month && lastDate.Date == now.Date)
                    {
                        return _b;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Copies the saved fields only; Max and the recovery interval stay as read from the table.
        /// </summary>
        public void Set(TicketBase data)
        {
            _c              = data._c;
            _g              = data._g;
            _b              = data._b;
            _d              = data._d;
            _d2             = data._d2;
        }

        public void Set(TicketBuyResult data)
        {
            _c              = data._c;
            _g              = data._g;
            _b              = data._b;
            _d              = data._d;
            _d2             = data._d2;
        }

    } // class end

    /// <summary>
    /// Carries the same five saved fields as TicketBase so Set(TicketBuyResult) can copy them
    /// across.
    /// </summary>
    public class TicketBuyResult
    {
        public int                  _c                              ;           // count
        public long                 _g                              ;           // last genrate time
        public int                  _b                              ;           // last buy count
        public DateTime             _d                              ;           // last buy time
        public long                 _d2                             ;
    } // class end

    /// <summary>
    /// Level, TTL and cool time are plain values with setters; nothing here counts TTL or cool time
    /// down.
    /// </summary>
    public class Shop
    {
        public int                  _i                              ;   // idx
        public int                  _l                              ;   // level
        public float                _t                              ;   // ttl 
        public double               _c                              ;   // cooltime
        public float                time                            ;

        public Shop()
        {
        }

        public Shop(int idx)
        {
            _i = idx;
            _l = 0;
        }

        public int Index
        {
            get { return _i; }
        }

        public int Level
        {
            get { return _l; }
        }

        public float TTL
        {
            get { return _t; }
        }

        public double CoolTime
        {
            get { return _c; }
        }

        public void SetLevel(int level)
        {
            _l = level;
        }

        public void SetTTL(float ttl)
        {
            _t = ttl;
        }

        public void SetCoolTime(double cooltime)
        {
            _c = cooltime;
        }
    } // class end

    public class ShopReward : Shop
    {
        public Asset golds;
    } // class end

    public class ShopMap : StringMap<Shop>
    {
        public ShopMap()
        {
        }
    } // class end

    /// <summary>
    /// Set stores the purchase limit in _c, read through Count, and the amount bought in _b, read
    /// through Buy; IncBuy compares the two.
    /// </summary>
    public class HotDeal
    {
        public int                  _i                              ;           // idx
        public int                  _w                              ;           // weapon
        public int                  _c                              ;           // count
        public int                  _b                              ;           // total count
        public long                 _t                              ;           // ttl

        public HotDeal()
        {
        }

        public int Idx
        {
            get { return _i; }
        }

        public int Weapon
        {
            get { return _w; }
        }

        public int Count
        {
            get { return _c; }
        }

        public int Buy
        {
            get { return _b; }
        }

        public long TTL
        {
            get { return _t; }
            set { _t = value; }
        }

        /// <summary>
        /// _t becomes an absolute expiry, now plus ttl seconds, and the bought amount restarts at
        /// 0.
        /// </summary>
        public void Set(int idx, int weapon, int total, long ttl)
        {
            _i = idx;
            _w = weapon;
            _c = total;
            _b = 0;
            _t = Global.Utils.Secs() + ttl;
        }

        /// <summary>
        /// Copies _t as stored, so an expiry already made absolute by the other overload is kept as
        /// it is.
        /// </summary>
        public void Set(HotDeal item)
        {
            _i = item.Idx;
            _w = item.Weapon;
            _c = item.Count;
            _b = item.Buy;
            _t = item.TTL;
        }

        /// <summary>
        /// Returns false once _b equals _c; with a limit of 3, three calls succeed and the fourth
        /// fails.
        /// </summary>
        public bool IncBuy()
        {
            if (_b == _c)
            {
                return false;
            }

            _b++;
            return true;
        }
    } // class end

    /// <summary>
    /// Date converts _d to local time on every read.
    /// </summary>
    public class IAP
    {
        public int                  _p                              ;   // product_id
        public DateTime             _d                              ;   // date
        public int                  _s                              ;   // state
        public string               _t                              ;   // transaction_id
        public int                  _b                              ;   // buy count

        public IAP() { }

        /// <summary>
        /// A new purchase starts with state 0 and an empty transaction ID.
        /// </summary>
        public IAP(int productId)
        {
            _p                      = productId;
            _s                      = 0;
            _t                      = string.Empty;
        }

        public int ProuctId
        {
            get { return _p; }
        }

        public DateTime Date
        {
            get { return Global.Utils.ToLocalTime(_d); }
        }

        public int State
        {
            get { return _s; }
        }

        public string Tid
        {
            get { return _t; }
        }

        public int Buy
        {
            get { return _b; }
        }

        /// <summary>
        /// Copies everything except the product ID.
        /// </summary>
        public void Set(IAP data)
        {
            _d              = data._d;
            _s              = data._s;
            _t              = data._t;
            _b              = data._b;
        }

    } // class end

    public class IAPMap : StringMap<IAP>
    {
        public IAPMap()
        {
        }

        /// <summary>
        /// Scans every entry and returns one whose Tid equals tid, or null if none does; the
        /// enumerator is disposed on both exits. With several matches, the one returned depends on
        /// dictionary order.
        /// </summary>
        public IAP FindByTid(string tid)
        {
            Dictionary<string, IAP>.Enumerator _p = this.GetEnumerator();
            while (_p.MoveNext() == true)
            {
                KeyValuePair<string, IAP> _pair = _p.Current;
                if (_pair.Value.Tid == tid)
                {
                    _p.Dispose();
                    return _pair.Value;
                }
            }
            _p.Dispose();

            return null;
        }
    } // class end
} // namespace end
