/*
 * Wraps a network helper record and keeps a per-day counter capped by the table constant
 * STAGE_BOX_CASH_LIMIT. CheckDayLimit resets the counter when the stored date is not today, and
 * AddDayLimit calls it before adding. Progress reads and writes the record directly.
 */
using System;
using Table;
using UnityEngine;

namespace App
{
    namespace Data
    {
        public class Helper : PC
        {
            protected Net.Helper pBase;
            public Helper(Net.Helper iBase) : base(iBase)
            {
                pBase  = iBase;
                unitType = 2;
            }

            public bool CheckDayLimit()
            {
                DateTime tm = DateTime.Now;
                // Year, month and day are compared separately, so the time of day never matters;
                // an earlier or later stored date both count as a new day.
                if (pBase.lastDiaGen.Year == tm.Year && 
                    pBase.lastDiaGen.Month == tm.Month && 
                    pBase.lastDiaGen.Day == tm.Day)
                {
                    // The limit is reached once count equals the cap. With a cap of 5, a count of
                    // 4 returns true and a count of 5 returns false.
                    return pBase.count < Table.Manager.Inst.Reader.CONST["STAGE_BOX_CASH_LIMIT"].Value;
                }
                
                // On a new day the date is stamped and the counter reset, so the first check of
                // each day always passes.
                pBase.lastDiaGen = tm;
                pBase.count = 0;
                
                return true;
            }
            
            public bool AddDayLimit(int count)
            {
                if (!CheckDayLimit())
                {
                    return false;
                }
                int overlap = (int)Table.Manager.Inst.Reader.CONST["STAGE_BOX_CASH_LIMIT"].Value;

                // The addition is clamped so the total never passes the cap. With a cap of 5, a
                // count of 3 and an add of 4, the sum of 7 is over, so only 2 is added, and the
                // call still returns true.
                if (overlap < pBase.count + count)
                {
                    count = overlap - pBase.count;
                }
            
                pBase.count += count;
                
                return true;
            }

            public int Progress
            {
                get { return pBase.progress; }
                set { pBase.progress = value; }
            }

        }//class
    }//Data
}//App
