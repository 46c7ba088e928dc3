/*
 * Keeps the player's weapons keyed by index string and sums the stats they give for being owned.
 * Items point back to this container through SetMap, and their setters call Update to mark the
 * totals as out of date. GetHaveStats then rebuilds the totals from each item's HAVE stats plus a
 * grade bonus from the ArmsTranscendence table. Init links every item and builds its stat lists,
 * which items inserted through Add do not get on their own.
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
using App;

namespace App.Net
{
    public class WeaponInven : Dictionary<string, WeaponItem>
    {
        /// <summary>
        /// Starts true so the first GetHaveStats call computes the totals.
        /// </summary>
        protected bool                  _bModified              = true;
        protected Stats                 _stats                  = new Stats();

        public WeaponInven() {}

        new public WeaponItem this[int key]
        {
            get
            {
                string _idx = Convert.ToString(key);
                return base[_idx];
            }
            // The value is linked through SetMap before storing, which keeps an item's first
            // container.
            set
            {
                string _idx = Convert.ToString(key);
                value.SetMap(this);
                base[_idx] = value;
            }
        }

        new public bool ContainsKey(int key)
        {
            string _idx = Convert.ToString(key);
            return base.ContainsKey(_idx);
        }

        /// <summary>
        /// Merges the count into an existing entry; otherwise it inserts the item under its index
        /// string without linking it, which Init or the int indexer does later.
        /// </summary>
        public void Add(WeaponItem item)
        {
            if (ContainsKey(item.Idx) == true)
            {
                this[item.Idx].AddCount(item.Count);
            }
            else
            {
                base.Add(item.Idx.ToString(), item);
            }
        }

        public void Update()
        {
            _bModified = true;
        }

        /// <summary>
        /// Returns the single shared _stats instance, so a rebuild also changes results handed out
        /// earlier. Every weapon with Grade above 0 is counted for the grade bonus, even one whose
        /// own stats are skipped below as equipped.
        /// </summary>
        public Stats GetHaveStats(Dictionary<int, bool> equipped = null)
        {
            if (_bModified == false)
            {
                return _stats;
            }

            _stats.Clear();
            Dictionary<string, WeaponItem>.Enumerator _pairWeapon = this.GetEnumerator();

            Dictionary<int, Dictionary<int, int>> _mapGrade = new Dictionary<int, Dictionary<int, int>>();
            while (_pairWeapon.MoveNext() == true)
            {
                KeyValuePair<string, WeaponItem> _item = _pairWeapon.Current;

                if (_item.Value.Grade > 0)
                {
                    CArms _arms = Singleton<Table.Manager>.Inst.Reader.Arms[_item.Value.Idx];
                    if (_mapGrade.ContainsKey(_arms.Grade) == false)
                    {
                        _mapGrade[_arms.Grade] = new Dictionary<int, int>();
                    }

                    Dictionary<int, int> _lv = _mapGrade[_arms.Grade];
                    if (_lv.ContainsKey(_item.Value.Grade) == false)
                    {
                        _lv[_item.Value.Grade] = 0;
                    }
                    _lv[_item.Value.Grade]++;
                }

                // Without a dictionary, items flagged Equipped are skipped; with one, its keys
                // decide and the item's own flag is ignored.
                if (null == equipped && _item.Value.Equipped == true)
                {
                    continue;
                }

                if (null != equipped && equipped.ContainsKey(_item.Value.Idx) == true)
                {
                    continue;
                }

                StatsList _list = _item.Value.GetStatList(WEAPON_APPLY.HAVE);
                if (_list == null)
                {
                    continue;
                }

                foreach (App.Stats _p in _list)
                {
                    if (_p.Target == STAT_TARGET.UNIT)
                    {
                        continue;
                    }

                    _stats[_p.Type] += _p.GetValue(_item.Value.Idx, _item.Value.StatLevel, _item.Value.Grade);
                }
            }
            _pairWeapon.Dispose();

            Dictionary<int, Dictionary<int, int>>.Enumerator _pairGrade = _mapGrade.GetEnumerator();
            while (_pairGrade.MoveNext() == true)
            {
                KeyValuePair<int, Dictionary<int, int>> _pair = _pairGrade.Current;

                CArmsTranscendence _tr = Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[Convert.ToInt32(_pair.Key)];

                Dictionary<int, int>.Enumerator _pairLv = _pair.Value.GetEnumerator();
                while (_pairLv.MoveNext() == true)
                {
                    KeyValuePair<int, int> _lv = _pairLv.Current;
                    // Each grade step up to the item's grade adds its tier. For example, two
                    // weapons of table grade 3 at grade 2 add Parameter(0)*2 to Type(0) and
                    // Parameter(1)*2 to Type(1) from grade 3's row.
                    for (int i = 0; i < _lv.Key; ++i)
                    {
                        STATS _type = (STATS)_tr.Type(i);
                        _stats[_type] += _tr.Parameter(i) * _lv.Value;
                    }
                }
            }
            _pairGrade.Dispose();

            return _stats;
        }

        /// <summary>
        /// Links every item to this container, then rebuilds each item's stat lists.
        /// </summary>
        public void Init()
        {
            Dictionary<string , WeaponItem>.Enumerator _p = this.GetEnumerator();
            while(_p.MoveNext() == true)
            {
                KeyValuePair<string, WeaponItem> _item = _p.Current;
                _item.Value.SetMap(this);
                _item.Value.Init();
            }
        }
    } // class end
} // namespace end
