/*
 * Helper extends Character with a last diamond generation time, a count and a progress value, and
 * string-keyed maps hold helpers and characters.
 */
using System;
using App.Data;

namespace App.Net
{
    public class Helper : Character
    {
        public DateTime lastDiaGen;
        public int count;
        public int progress;

        public Helper()
        {
               count = 0;
            // Fixed start value for a helper that has never generated diamonds.
            lastDiaGen = new DateTime(2013,1,21);
        }
        /// <summary>
        /// Copies only lastDiaGen and count; progress and every inherited field come from the base
        /// constructors.
        /// </summary>
        public Helper(Helper value)
        {
            lastDiaGen = value.lastDiaGen;
            count = value.count;
        }

        /// <summary>
        /// Hides the base Tag and casts the same stored tag to App.Data.Helper.
        /// </summary>
        public new App.Data.Helper Tag
        {
            get { return (App.Data.Helper)_tag; }
        }
    }

    public class HelperMap : StringMap<Helper> { }
    public class CharacterMap : StringMap<Character> { }
}
