/*
 * Network records for player units. DanceReward keeps a count that only counts on the day written
 * in its date string. Unit holds grade, level and an active skill map with an untyped tag, and
 * Character adds passive and standby skills, equipment fields and a Tag view typed as a PC.
 */
using System;
using System.Collections.Generic;
using Data = App.Data;

namespace App.Net
{
    public class Mileage
    {
        public int type;
        public string count;
    }
    
    
    public class DanceReward
    {
        /// <summary>
        /// Date string of three dash-separated numbers in year, month, day order.
        /// </summary>
        public string _d;
        public int _c;
        protected List<int> date;

        public int Count
        {
            get
            {
                // The date is parsed once and cached; Set clears the cache so the next read parses
                // the new string.
                if (date == null)
                {
                    string[] dt = _d.Split('-');
                    date = new List<int>();
                    for (int i = 0; i < dt.Length; i++)
                    {
                        date.Add(Convert.ToInt32(dt[i]));
                    }
                }

                DateTime now = Global.Utils.ToLocalTime();
                // A count stored on any day other than today's local date reads as 0.
                if (now.Year == date[0] &&
                    now.Month == date[1] &&
                    now.Day == date[2])
                {
                    return _c;
                }
                return 0;
            }
        }

        public void Set(DanceReward data)
        {
            // Cleared before the new string is copied so Count cannot compare against the old
            // date.
            date = null;
            _c = data._c;
            _d = data._d;
        }

        public void Inc(int count)
        {
            // Adds to the stored count without touching the date.
            _c += count;
        }
    }

    public class SkillMap : StringMap<Skill>
    {

    }

    public class Unit
    {
        public int idx;
        public Core.Data.CText grade;
        public Core.Data.CText level;
        public int costume;
        public SkillMap active;
        /// <summary>
        /// Holds any object; subclasses read it back through a typed Tag.
        /// </summary>
        protected object _tag;

        public Unit()
        {
            grade = new Core.Data.CText();
            level = new Core.Data.CText();
            active = new SkillMap();
        }

        public void SetTag(object val)
        {
            _tag = val;
        }
    }

    public class Character : Unit
    {
        public SkillMap passive;
        public SkillMap standby;
        public int weapon;
        public string param;
        public int petSlotUnlockCount;
        public long equipPetId;

        public Character()
        {
            passive = new SkillMap();
            standby = new SkillMap();
        }

        /// <summary>
        /// Only grade, level and the three skill maps are taken, by reference, so both objects then
        /// share those maps; idx, costume, weapon and the pet fields keep their values.
        /// </summary>
        public void Set(Character data)
        {
            grade = data.grade;
            level = data.level;
            active = data.active;
            passive = data.passive;
            standby = data.standby;

            // The tag is cleared, so Tag returns null until SetTag is called again.
            this._tag = null;
        }

        public Data.PC Tag
        {
            // The cast throws if the stored tag is not a PC.
            get { return (Data.PC)_tag; }
        }
    }
}
