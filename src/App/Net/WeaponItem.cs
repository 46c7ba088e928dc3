/*
 * Holds one owned weapon plus the small reward, rage and achievement records kept with it. In
 * Init, WeaponItem reads the Arms and ArmsPassive tables and builds stat lists grouped by
 * WEAPON_APPLY, both from reforge passives and from base passives unlocked by level. Its level,
 * grade and reforge setters rerun Init, mark the owning WeaponInven as changed and notify
 * Global.Data.User. RewardItem is pooled and resets through CleanUp, and DungeonRage carries a
 * Rage plus a backup copy.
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
    public class WeaponItem
    {
        public int               _i     ;
        public int               _c     ;
        public int               _l     ;
        /// <summary>
        /// _e is 1 when equipped, and _g is the grade that WeaponInven counts for its grade bonus.
        /// </summary>
        public int               _e     ;
        public int               _g     ;

        protected int       iType;       // CArms 테이블에서 가져오는 관련 변수더들
        /// <summary>
        /// Set once by SetMap and null until then.
        /// </summary>
        protected WeaponInven      pMap;
        public List<int>            _r                       = new List<int>(); // refogre_count 를 대신 수행하는 prive member variable

        protected Dictionary<WEAPON_APPLY, StatsList>   statsMap              = new Dictionary<WEAPON_APPLY, StatsList>();
        protected int                                   statLevel;

        /// <summary>
        /// Builds stats right away, but pMap stays null until the item is linked to a WeaponInven.
        /// </summary>
        public WeaponItem(int idx, int level, int count)
        {
            _i = idx;
            _l = level;
            _c = count;
            
            Init();
        }

        public WeaponItem() {}

        public int Idx
        {
            get { return _i; }
        }

        public int Count
        {
            get { return _c; }
        }

        /// <summary>
        /// Throws before changing the count if the result would go below 0; there is no upper
        /// limit.
        /// </summary>
        public void AddCount(int value)
        {
            if (_c + value < 0)
            {
                throw new Exception("__not_enough_item_count");
            }
            _c += value;
        }

        public void SetCount(int value)
        {
            _c = value;
        }

        public int Level
        {
            get { return _l; }
        }

        /// <summary>
        /// pMap must be set, because pMap.Update is called without a null check; the same holds for
        /// SetGrade and SetReforgePassives, while SetEquip checks for null.
        /// </summary>
        public void SetLevel(int value)
        {
            _l = value;
            Init();
            pMap.Update();
            Global.Data.User.WeaponLevelUp(this);
        }

        public int Grade
        {
            get { return _g; }
        }

        public void SetGrade(int value)
        {
            _g = value;
            Init();
            pMap.Update();
            Global.Data.User.WeaponLevelUp(this);
        }

        public int StatLevel
        {
            get { return statLevel; }
        }

        public bool Equipped
        {
            get { return (_e == 1); }
        }

        public void SetEquip(bool flag)
        {
            _e = flag == true ? 1 : 0;
            if (pMap != null) pMap.Update();
        }

        public int ReforgeCount => _r.Count;

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made through it skip Init.
        /// </summary>
        public List<int> GetReforgePassiveIndices()
        {
            return _r;
        }

        /// <summary>
        /// An index at or past the end gives 0.
        /// </summary>
        public int GetReforgePassiveIndex(int n)
        {
            if(n < _r.Count)
            {
                return _r[n];
            }
            return 0;
        }

        /// <summary>
        /// Copies the values into _r, then rebuilds stats and notifies the container and user.
        /// </summary>
        public void SetReforgePassives(List<int> temp)
        {
            _r.Clear();

            foreach (int n in temp)
                _r.Add(n);

            Init();
            pMap.Update();
            Global.Data.User.WeaponLevelUp(this);
        }

        public int Type
        {
            get { return iType; }
        }

        /// <summary>
        /// When Idx has no Arms row, this only sets iType to 0 and returns, leaving the stat lists
        /// as they were; otherwise a missing ArmsPassive entry throws before anything is cleared.
        /// </summary>
        public void Init()
        {
            if (false == Singleton<Table.Manager>.Inst.Reader.Arms.ContainsKey(Idx))
            {
                iType       = 0;
                return;
            }

            if (false == Singleton<Table.Manager>.Inst.GenData.ArmsPassive.ContainsKey(Idx))
            {
                throw new Exception(string.Format("WeaponItem. idx:{0}, ex:__not_existed_passive", Idx));
            }

            statsMap.Clear();

            // process reforge
            List<int> reforges = this.GetReforgePassiveIndices();
            for(int i = 0; i < reforges.Count; ++i)
            {
                CArmsPassive pas = Singleton<Table.Manager>.Inst.Reader.ArmsPassive[reforges[i]];
                // Only reforge rows whose ArmIdx is 999 are applied; any other row is skipped.
                if(pas.ArmIdx != 999)
                    continue;

                // statLevel is updated only when at least one passive is added, so with none it
                // keeps its previous value.
                statLevel = this.Level;
                WEAPON_APPLY type = (WEAPON_APPLY)pas.EquipPossess;
                if (false == statsMap.ContainsKey(type))
                {
                    statsMap[type] = new StatsList();
                }

                App.Stats stats = Global.Pool.Stats.GetObject();
                // Reforge stats get their 1-based slot position, while base passives below get 0.
                stats.Init(pas, i+1);
                statsMap[type].Add(stats);
            }

            Table.Ganerate.ArmsPassiveList armsPassives = Singleton<Table.Manager>.Inst.GenData.ArmsPassive[Idx];
            for (int i = 0; i < armsPassives.Count; ++i)
            {
                CArmsPassive pas = armsPassives[i];
                // A base passive applies once Level reaches its OpenLevel; OpenLevel 5 applies
                // from level 5 on.
                if (Level < pas.OpenLevel)
                {
                    continue;
                }

                statLevel = this.Level;

                WEAPON_APPLY type = (WEAPON_APPLY)pas.EquipPossess;
                if (false == statsMap.ContainsKey(type))
                {
                    statsMap[type] = new StatsList();
                }

                App.Stats stats = Global.Pool.Stats.GetObject();
                stats.Init(pas, 0);
                statsMap[type].Add(stats);
            }
            iType           = Singleton<Table.Manager>.Inst.Reader.Arms[Idx].Type;
        }

        /// <summary>
        /// Null when no passive of that type was built.
        /// </summary>
        public StatsList GetStatList(WEAPON_APPLY type)
        {
            if (false == statsMap.ContainsKey(type))
            {
                return null;
            }

            return statsMap[type];
        }

        /// <summary>
        /// The first container wins; later calls, including those from WeaponInven's indexer, are
        /// ignored.
        /// </summary>
        public void SetMap(WeaponInven container)
        {
            if (pMap != null)
            {
                return;
            }

            pMap                            = container;
            pMap.Update();
        }
    } // class end

    public class RewardItem : PooledObject, IComparable<RewardItem>
    {
        public int type;        // ITEM_TYPE
        public int count;
        public int value;
        public string _result;

        public RewardItem()
        {
            CleanUp();
        }

        /// <summary>
        /// Orders by the OpenSequence of the CArmsBox in Tag. An item with no Tag sorts before
        /// one with a Tag, and two items with no Tag compare equal.
        /// </summary>
        public int CompareTo(RewardItem obj)
        {
            if (this.Tag == null)
            {
                return obj.Tag == null ? 0 : -1;
            }
            if (obj.Tag == null)
            {
                return 1;
            }

            CArmsBox self   = (CArmsBox)this.Tag;
            CArmsBox other  = (CArmsBox)obj.Tag;
            if (self.OpenSequence > other.OpenSequence)
            {
                return 1;
            }
            else if (self.OpenSequence < other.OpenSequence)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Resets type, count and value only; _result keeps its value.
        /// </summary>
        public override void CleanUp()
        {
            this.type       = 0;
            this.count      = 0;
            this.value      = 0;
        }
    } // class end

    public class RewardList : List<RewardItem>
    {
        public RewardList()
        {
        }

        /// <summary>
        /// The finalizer only empties the list; it runs on the finalizer thread, so it leaves the
        /// RewardItem pool alone.
        /// </summary>
        ~RewardList()
        {
            base.Clear();
        }
    } // class end

    public class BoxMap : StringMap<int>
    {
        public BoxMap() { }
    } // class end

    public class Rage
    {
        public int count;
        public double last;
        public double time;

        public Rage()
        {
        }

        /// <summary>
        /// Copies count, last and time from data.
        /// </summary>
        public void Set(Rage data)
        {
            count       = data.count;
            last        = data.last;
            time        = data.time;
        }

    } // class end

    public class DungeonRage : Rage
    {
        public Rage backup;

        public DungeonRage()
        {
            backup = new Rage();
        }

        /// <summary>
        /// Hides Rage.Set. It copies the values into the existing backup instead of sharing
        /// data.backup, which must not be null.
        /// </summary>
        new public void Set(DungeonRage data)
        {
            base.Set(data);
            backup.Set(data.backup);
        }
    } // class end

    public class Achievement
    {
        public int              idx;
        public int              value;
        public int              level;

        public Achievement()
        {
        }
    } // class end

    public class AchievementMap : StringMap<Achievement>
    {
        public AchievementMap()
        {
        }
    } // class end
    
} // namespace end
