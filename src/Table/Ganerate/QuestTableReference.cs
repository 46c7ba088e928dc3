/*
 * Keys quest rows by JumpLvl; when rows share a JumpLvl, the one enumerated last is kept.
 */
using System.Collections.Generic;

namespace Table.Ganerate
{
    public class QuestTableReference : System.Collections.Generic.Dictionary<int, TBL.Data.CQuest>
    {
        public QuestTableReference(TBL.Reader data)
        {
            foreach (var item in data.Quest)
            {
                this[item.Value.JumpLvl] = item.Value;
            }
        }

    }
}
