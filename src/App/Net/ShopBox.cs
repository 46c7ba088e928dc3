/*
 * Tracks daily purchase counts for arms-shop boxes and works out their rising price, plus records
 * for myth weapon points, transcendence refreshes and timed costumes. A buy count only counts
 * while its stored time falls on today's local date, so GetBuyPrice and GetBuyCount fall back to
 * zero purchases on a new day without any reset call. CostumeMap keeps a per-character cache of
 * owned costume indices beside its string-keyed entries; Set updates that cache as entries change,
 * and GetList rebuilds it.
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
    public class ShopBox
    {
        public int                  idx;
        public int                  count;
        public long                 date;

        public ShopBox()
        {
        }

        /// <summary>
        /// count applies only when date, in local time, is the same calendar day as now; on any
        /// other day this returns 0.
        /// </summary>
        public int BuyCount
        {
            get
            {
                DateTime now        = Global.Utils.ToLocalTime();
                DateTime lastDate   = Global.Utils.ToLocalTime(date);

                if (lastDate.Year == now.Year && lastDate.Month == now.Month && lastDate.Date == now.Date)
                {
                    return count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Copies count and date and keeps this entry's idx.
        /// </summary>
        public void Set(ShopBox data)
        {
            count               = data.count;
            date                = data.date;
        }
    } // class end

    public class ShopBoxMap : Dictionary<string, ShopBox>
    {
        public ShopBoxMap()
        {
        }

        /// <summary>
        /// Price is Price + max(0, BuyCount - PriceDelay + 1) * PriceInc, capped at MaxPrice.
        /// Example with Price 100, PriceDelay 2, PriceInc 50, MaxPrice 250: 0 buys today give 100,
        /// 3 buys give 100 + 2*50 = 200, and 5 buys give 300, capped to 250.
        /// </summary>
        public long GetBuyPrice(int idx)
        {
            string _idx = idx.ToString();
            CArmsShop tbl = Singleton<Table.Manager>.Inst.Reader.ArmsShop[idx];
            if (base.ContainsKey(_idx) == true)
            {
                int _count = base[_idx].BuyCount - tbl.PriceDelay + 1;
                long _price = tbl.Price + ((_count < 0 ? 0 : _count) * tbl.PriceInc);
                if (_price > tbl.MaxPrice)
                {
                    _price = tbl.MaxPrice;
                }
                return _price;
            }
            // With no entry the base price is returned directly, without the MaxPrice cap.
            return tbl.Price;
        }

        /// <summary>
        /// An existing entry is updated in place and keeps its own object; a new key stores the
        /// passed object itself.
        /// </summary>
        public void Set(ShopBox item)
        {
            string _idx = item.idx.ToString();
            if (base.ContainsKey(_idx) == true)
            {
                base[_idx].Set(item);
            }
            else
            {
                base.Add(_idx, item);
            }
        }

        public int GetBuyCount(int idx)
        {
            string _idx = idx.ToString();
            CArmsShop tbl = Singleton<Table.Manager>.Inst.Reader.ArmsShop[idx];
            if (base.ContainsKey(_idx) == true)
            {
                return base[_idx].BuyCount;
            }
            return 0;
        }
    } // class end

    public class MythWeaponPointMap : StringMap<MythWeaponPoint>
    {
        public MythWeaponPointMap() { }

        /// <summary>
        /// Int keys are converted to their string form before the base StringMap lookup.
        /// </summary>
        new public MythWeaponPoint this[int key]
        {
            get
            {
                string _idx = Convert.ToString(key);
                return base[_idx];
            }
            set
            {
                string _idx = Convert.ToString(key);
                base[_idx] = value;
            }
        }

        new public bool ContainsKey(int key)
        {
            string _idx = Convert.ToString(key);
            return base.ContainsKey(_idx);
        }

        /// <summary>
        /// A missing key gives 0 points.
        /// </summary>
        public int GetPoint(int key)
        {
            return ContainsKey(key) ? this[key].exp : 0;
        }
    } // class end

    public class MythWeaponPoint 
    {
        public long idx;
        public int exp;
    } // class end

    public class Transcendence
    {
        public long date;       // last refresh_date
        public int reset;       // reset_count
        public int refresh;     // refresh count
        public List<int> items = new List<int>();

        /// <summary>
        /// items is assigned by reference, so both objects share one list afterwards.
        /// </summary>
        public void Set(Transcendence data)
        {
            date                    = data.date;
            reset                   = data.reset;
            refresh                 = data.refresh;
            items                   = data.items;
        }
    } // class end

    public class Costume
    {
        public int idx;
        public long ttl;
        public long buyDate;
    } // class end

    public class CostumeMap : Dictionary<string, Costume>
    {
        /// <summary>
        /// Maps a character ID to its costume indices, filled by Set and GetList; an idx with no
        /// Costume table row never enters it.
        /// </summary>
        protected Dictionary<int, List<int>> units = new Dictionary<int, List<int>>();

        public CostumeMap(){}

        /// <summary>
        /// True only for an owned entry whose ttl is still ahead of Global.Utils.Secs; when now
        /// equals ttl it is already false.
        /// </summary>
        public bool IsValiate(int idx)
        {
            string _idx = idx.ToString();
            if (base.ContainsKey(_idx) == false)
            {
                return false;
            }

            Costume item = base[_idx];
            long now = Global.Utils.Secs();
            return now < item.ttl ? true : false;
        }

        /// <summary>
        /// Empty for a missing or expired entry; a remaining time of exactly 0 is still formatted.
        /// </summary>
        public string GetRemainDay(int idx)
        {
            string _idx = idx.ToString();
            if (base.ContainsKey(_idx) == false)
            {
                return string.Empty;
            }

            Costume item = base[_idx];
            long now = Global.Utils.Secs();
            long left = item.ttl - now;
            if (left < 0)
            {
                return string.Empty;
            }

            return Global.Manager.UI.Util.ConvertSecToTimeTypeString(left, 2);
        }

        /// <summary>
        /// The entry is stored or updated before the cache step. When a character appears for the
        /// first time, CreateCostumeList therefore already includes this idx, and the Contains
        /// check then avoids adding it twice.
        /// </summary>
        public void Set(Costume data)
        {
            string _idx = data.idx.ToString();
            if (base.ContainsKey(_idx) == false)
            {
                base[_idx] = data;
            }
            else
            {
                Costume item = base[_idx];
                item.ttl        = data.ttl;
                item.buyDate    = data.buyDate;
            }

            if(Singleton<Table.Manager>.Inst.Reader.Costume.ContainsKey(data.idx) == true)
            {
                CCostume tbl = Singleton<Table.Manager>.Inst.Reader.Costume[data.idx];
                if(units.ContainsKey(tbl.Character) == false)
                {
                    units.Add(tbl.Character, new List<int>());
                    CreateCostumeList(tbl.Character);
                }

                if(units[tbl.Character].Contains(data.idx) == false)
                {
                    units[tbl.Character].Add(data.idx);
                }
            }
        }

        /// <summary>
        /// Always rebuilds the character's list from the whole map, so the result also reflects
        /// entries changed outside Set; expired costumes are not filtered out.
        /// </summary>
        public List<int> GetList(int idx)
        {
            if (units.ContainsKey(idx) == false)
            {
                units[idx] = new List<int>();
            }

           List<int> list = CreateCostumeList(idx);
           return list;
        }

        /// <summary>
        /// Replaces the cached list for charIdx with a new one, so an earlier reference to the old
        /// list no longer tracks changes.
        /// </summary>
        private List<int> CreateCostumeList(int charIdx)
        {
            List<int> list = new List<int>();
            Dictionary<string, Costume>.Enumerator _p = this.GetEnumerator();
            while (_p.MoveNext() == true)
            {
                KeyValuePair<string, Costume> _pair = _p.Current;
                // Costumes missing from the Costume table are skipped.
                if(Singleton<Table.Manager>.Inst.Reader.Costume.ContainsKey(_pair.Value.idx) == false ||
                   Singleton<Table.Manager>.Inst.Reader.Costume[_pair.Value.idx].Character != charIdx)
                {
                    continue;
                }
                list.Add(_pair.Value.idx);
            }
            _p.Dispose();

            units[charIdx] = list;
            return list;
        }
    }
} // namespace end
