/*
 * Holds small data records: user options, asset change and gain entries, stat and shop-buff
 * dictionaries with default reads, jump and offline rewards, and inbox mail. Stats and ShopBuff
 * hide the dictionary indexer so that a missing key reads as a default instead of throwing, which
 * lets callers use += on keys that were never set. AssetGainList gathers gains and hands them off
 * through ToNet, which empties the list it is called on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

using UnityEngine.SceneManagement;
using Core.Utils;
using Core.BigInt;
using static Global;
using App.UI;
using App.Net;
using App.Enum;
using Table;
using Ganerate = Table.Ganerate;
using App;

namespace App.Net
{
    /// <summary>
    /// Each setting has a getter and a Set method that stores the value as given, with no range
    /// check.
    /// </summary>
    public class Option
    {
        public string               _l                              ;   // language
        public int                  _b                              ;   // back music
        public int                  _e                              ;   // effect music
        public int                  _p                              ;   // push

        public Option()
        {
        }

        public string Languge
        {
            get { return _l; }
        }

        public void SetLanguage(string value)
        {
            _l = value;
        }

        public int BackMusic
        {
            get { return _b; }
        }

        public void SetBackMusic(int value)
        {
            _b = value;
        }

        public int EffectMusic
        {
            get { return _e; }
        }

        public void SetEffectMusic(int value)
        {
            _e = value;
        }

        public int Push
        {
            get { return _p; }
        }

        public void SetPush(int value)
        {
            _p = value;
        }

    } // class end

    public class AssetTrans
    {
        public int                  idx;                                // asset_type (CONSUME_TYPE)
        public string               cost;                               // cost
        public string               before;                             // before total
        public string               after;                              // after total

        public AssetTrans()
        {
        }

        /// <summary>
        /// Copies the four fields one by one into a new instance.
        /// </summary>
        public AssetTrans(AssetTrans item)
        {
            idx = item.idx;
            cost = item.cost;
            before = item.before;
            after = item.after;
        }        
    } // class end

    public class AssetGain
    {
        public int                  idx;                                // asset_type (CONSUME_TYPE)
        public string               value;                              // value

        public AssetGain()
        {
        }
    } // class end

    public class AssetGainList : List<AssetGain>
    {
        public AssetGainList()
        {
        }

        public void Add(int idx, string value)
        {
            AssetGain item = new AssetGain();
            item.idx = idx;
            item.value = value;
            base.Add(item);
        }

        /// <summary>
        /// Stores the value with idx 0.
        /// </summary>
        public void Add(string value)
        {
            AssetGain item = new AssetGain();
            item.idx = 0;
            item.value = value;
            base.Add(item);
        }

        /// <summary>
        /// Moves the entries into a new list and clears this one, so a second call returns an empty
        /// list. The AssetGain objects are the same instances, not copies.
        /// </summary>
        public AssetGainList ToNet()
        {
            AssetGainList list = new AssetGainList();
            for(int i = 0; i < base.Count; ++i)
            {
                list.Add(base[i]);
            }
            base.Clear();
            return list;
        }
    } // class end


    public class Stats : Dictionary<STATS, float>
    {
        public Stats() {
        }

        /// <summary>
        /// A missing key reads as 0 without being added, so _stats[t] += v first reads 0 and then
        /// stores v.
        /// </summary>
        new public float this[STATS key]
        {
            get
            {
                if (base.ContainsKey(key))
                {
                    return base[key];
                }
                return 0.0f;
            }
            set
            {
                base[key] = value;
            }
        }
    } // class end

    public class ShopBuff : Dictionary<SHOP_BUFF, double>
    {
        public ShopBuff() {
        }

        /// <summary>
        /// A missing key reads as 0, except TIME_SCALE_UP, which reads as 1 whenever its stored or
        /// default value is 0.
        /// </summary>
        new public double this[SHOP_BUFF key]
        {
            get
            {
                double v = 0;
                if (base.ContainsKey(key))
                {
                    v = base[key];
                }

                if(key == SHOP_BUFF.TIME_SCALE_UP && v == 0)
                {
                    v = 1;
                }
                
                return v;
            }
            // Skips the write when the same value is already stored.
            set
            {
                if(base.ContainsKey(key) && base[key] == value)
                {
                    return;
                }
                base[key] = value;
            }
        }
    } // class end

    public class JumpReward
    {
        public string               golds                           ;
        public int                  stage                           ;
        public StringMap<int>       box                             = new StringMap<int>();
        public StringMap<int>       candy                           = new StringMap<int>();

        public JumpReward()
        {
        }

        /// <summary>
        /// Converts the golds string to a BigInteger on every read; nothing is cached.
        /// </summary>
        public BigInteger gainGolds => new BigInteger((BigInteger)golds);
    } // class end

    public class OffRewards : JumpReward
    {
        public long offTime;
        public int doubleCost;
        public int stageNo;
        public int doubleJump;

        public OffRewards() : base()
        {
        }

        /// <summary>
        /// Resets offTime, box and candy only; golds, stage, doubleCost, stageNo and doubleJump
        /// keep their values.
        /// </summary>
        public void Clear()
        {
            offTime = 0;
            box.Clear();
            candy.Clear();
        }

    } // class end

    /// <summary>
    /// Mail entry; items stays null unless assigned.
    /// </summary>
    public class InBox
    {
        public long                 gid;
        public int                  category;
        public int                  lang;
        public string               title;
        public string               body;
        public int                  state;
        public DateTime             date;
        public long                 uid;
        public string               name;
        public RewardList           items;

        public InBox()
        {
        }
    }
} // namespace end
