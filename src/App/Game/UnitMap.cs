using App.Enum;
using App.Unit;
using System.Collections.Generic;

using UnityEngine;

namespace App.Game
{
    // 유닛 타입별 캐쉬테이블
    public class UnitMap : Dictionary<UNIT_GROUP, UnitList>
	{
	}
}
