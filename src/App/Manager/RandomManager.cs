/*
 * Provides shuffle-bag random numbers. IntRandom fills itself with every value from begin to end
 * in steps, passes the list through Shuffle, hands the values out in order through Next, and
 * refills once they are all used. Random holds one such bag per critical key with values 1 to 100,
 * created on first request, plus 1 to 10000 bags for the arm box and the helper's Open and Diamond
 * draws.
 */
using System;
using System.Collections.Generic;
using Core.Data;
using Core.Utils;

namespace App.Manager
{
    public class Random
    {
        public class CHelper
        {
            public IntRandom  Open;
            public IntRandom  Diamond;
            public CHelper()
            {
                Open = new IntRandom(1,10000);
                Diamond = new IntRandom(1,10000);
            }
        }
        protected IntRandomMap criticalMap = new IntRandomMap();
        protected IntRandom armBox = new IntRandom(1, 10000);
        protected CHelper helper = new CHelper();

        public Random()
        {
        }

        /// <summary>
        /// The same bag is returned for a key on every later call, so draws for one key share a
        /// single pass.
        /// </summary>
        public IntRandom GetCritical(int key)
        {
            if (criticalMap.ContainsKey(key) == false) {
                // The key-only constructor leaves the bag empty, so the Init call after it is what
                // fills it with 1 to 100.
                criticalMap[key] = new IntRandom(key);
                criticalMap[key].Init(1,100);
            }
            var result = criticalMap[key];
            return result;
        }

        public int ArmBox { get { return armBox.Next; } }
        public CHelper Helper { get { return helper; } }
    }

    public class IntRandom : ShuffleList<int>
    {
        /// <summary>
        /// Stored by the key-only constructor; nothing shown here reads it.
        /// </summary>
        protected int key;
        protected int pos;
        protected int begin;
        protected int end;
        protected int step;

        public IntRandom(int key)
        {
            this.key = key;
        }

        public IntRandom(int begin, int end, int step = 1)
        {
            Init(begin, end, step);
        }

        public void Init(int begin, int end, int step = 1)
        {
            this.begin = begin;
            this.end = end;
            this.step = step;
            Clear();
            // The end value is included: begin 1, end 10, step 3 gives 1, 4, 7, 10.
            for (int value = begin; value <= end; value += step)
            {
                Add(value);
            }
            Shuffle();
            // Restarts the read position so Next begins at the front of the new shuffled order.
            pos = 0;
        }

        public int Pos { get { return pos; } }

        public int Next
        {
            get
            {
                // Once every value has been handed out, the bag is rebuilt, so each value comes up
                // once per pass.
                if (pos == Count)
                {
                    Init(begin, end, step);
                }
                return this[pos++];
            }
        }

        /// <summary>
        /// Reads a value by position without moving Pos.
        /// </summary>
        public int GetValue(int pos)
        {
            if (pos >= Count)
            {
                throw new Exception("__out_of_range");
            }
            return this[pos];
        }
    }

    /// <summary>
    /// Maps each critical key to its own bag.
    /// </summary>
    public class IntRandomMap : Dictionary<int, IntRandom> { }
}
