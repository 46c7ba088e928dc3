/*
 * Keeps one pet mileage record per planet in the user's PetMileageMap and adds a zero-valued
 * record the first time a planet is looked up, so callers never meet a missing key. Reading
 * DataMap first makes sure a record exists for every unlocked planet. GetPetIndicesAcquirable
 * reads the planet's point table and is independent of the mileage map.
 */
using Net = App.Net; 
using System;
using App.Net;
using TBL.Data;
using Core.Utils;
using System.Linq;

namespace App.Manager
{
    public static class PetMileageManager
    {
        /// <summary>
        /// Read from the constant table entry PetPointCost and cast to int on every access.
        /// </summary>
        public static int MaxMileage => (int)Table.Manager.Inst.Reader.CONST["PetPointCost"].Value;
        public static Net.PetMileageMap DataMap
        {
            get
            {
                // Runs on every read, not only the first, but only inserts records for planets
                // that have none yet.
                BuildDataList();
                return Global.Data.User.PetMileageMap;
            }
        }
        /// <summary>
        /// Returns the stored record, or inserts and returns a new one with both counters at zero;
        /// a second call for the same planet gets that same stored object.
        /// </summary>
        public static Net.PetMileage GetData(int planetIndex)
        {
            if(Global.Data.User.PetMileageMap.ContainsKey(planetIndex))
                return Global.Data.User.PetMileageMap[planetIndex];

            var petMileage = new Net.PetMileage() { planetIndex = planetIndex, changeMileage = 0, mileage = 0 };
            Global.Data.User.PetMileageMap.Add(planetIndex, petMileage);

            return petMileage;
        }

        public static int[] GetPetIndicesAcquirable(int planetIndex)
        {
            var pointTableData = Table.Manager.Inst.Reader.PetPoint_PlanetInfo[planetIndex];
            var indices = new int[pointTableData.GainPetLength];
            // Copies the table's GainPet entries into a plain array in table order.
            for (int i = 0; i < pointTableData.GainPetLength; ++i)
            {
                indices[i] = pointTableData.GainPet(i);
            }

            return indices;
        }

        //NOTE : 최초 진입시에 DataMap를 초기화하기위한 로직.
        private static void BuildDataList()
        {
            // ToList only forces the lazy Select to run; the list is thrown away, and the useful
            // work is the insertions GetData makes.
            PlanetUtil.UnlockedPlanetTableDatas.Select(tableData => { return GetData(tableData.Index); }).ToList();
        }
    }
}
