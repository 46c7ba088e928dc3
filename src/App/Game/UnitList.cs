/*
 * Game unit list, serving as CtrlList's flat list and per-group lists.
 */
using App.Unit;
using System.Collections.Generic;

using UnityEngine;

namespace App.Game
{
    public class UnitList : List<GameUnit>
    {
        public int EnableCount = 0;
    }
}
