/*
 * Tracks game units in three places kept in step: this controller list, the flat Units list and a
 * per-group list in Map. AddUnit and DelUnit update all three, throwing on duplicate or missing
 * units, and GetPC scans the flat list for a PC unit by descriptor ID.
 */
using App.Enum;
using App.Unit;
using System;
using System.Collections.Generic;

using UnityEngine;

namespace App.Game
{
    // 유닛 컨트롤러 목록
    public class CtrlList : List<BaseCtrl>
    {
        /// <summary>
        /// Group lists are created on first use and stay in the map, even after DelUnit empties
        /// them.
        /// </summary>
        protected UnitMap map = new UnitMap();

        protected UnitList units = new UnitList();

        public UnitMap Map
        {
            get { return map; }
        }

        public UnitList Units
        {
            get { return units; }
        }

        // 유닛을 추가
        // - 이중 등록 확인 시, 예외 발생
        public void AddUnit(GameUnit unit)
        {
            // Both duplicate checks run before any Add, so a throw adds the unit nowhere.
            if (this.units.IndexOf(unit) >= 0)
            {
                throw new Exception(string.Format("__already_existed_unit. uuid:{0}", unit.Data.UUID));
            }

            // 맵에 캐쉬가 없으면 추가한다.
            if (!this.map.ContainsKey(unit.Data.Group))
            {
                this.map[unit.Data.Group] = new UnitList();
            }

            // 같은 걸 두번 넣을 수 없다,
            UnitList targetUnits = this.map[unit.Data.Group];
            if (targetUnits.IndexOf(unit) >= 0)
            {
                throw new Exception(string.Format("__already_existed_unit_in_map. uuid:{0}", unit.Data.UUID));
            }

            targetUnits.Add(unit);

            this.units.Add(unit);

            this.Add(unit);
        }

        public void DelUnit(GameUnit unit)
        {
            if (this.units.IndexOf(unit) < 0)
            {
                throw new Exception(string.Format("__not_existed_unit. uuid:{0}", unit.Data.UUID));
            }

            UnitList targetUnits = this.map[unit.Data.Group];
            if (targetUnits.IndexOf(unit) < 0)
            {
                throw new Exception(string.Format("__not_existed_unit_in_map. uuid:{0}", unit.Data.UUID));
            }

            targetUnits.Remove(unit);

            this.units.Remove(unit);

            this.Remove(unit);
        }

        // PC 유닛을 가져온다
        // 존재하지 않으면 null 반환
		public BaseCtrl GetPC(int idx)
		{
            for (int i = 0; i < this.units.Count; i++)
            {
                // Returns the first PC unit whose Desc.ID equals idx, e.g. idx 2 matches only a PC
                // with ID 2; otherwise null.
                if (this.units[i].GENERIC != UNIT_GENERIC.PC_UNIT)
                {
                    continue;
                }

                if (this.units[i].Data.Desc.ID != idx)
                {
                    continue;
                }

                return this.units[i];
            }

            return null;
		}
	}
}
