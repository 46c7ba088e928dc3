using System.Collections.Generic;

namespace MythWeapon
{
	/// <summary>
	/// 신화 무기 재료 및 포인트 관리 클래스
	/// </summary>
    public static class MythWeaponPoint
    {
        public class Material
        {
            public int SlotIndex;
            public int WeaponIndex;
            public int Count;
        }
        private static int weaponIndex;
        public static readonly List<Material> Materials = new List<Material>();

        /// <summary>
        /// 재료 목록 초기화
        /// </summary>
        /// <param name="mythWeaponIndex"> 신화 무기 인덱스 </param>
        public static void Init(int mythWeaponIndex)
        {
            weaponIndex = mythWeaponIndex;
            Materials.Clear();
        }
		
		/// <summary>
		/// [순수 재료 상태]에서 나타나는 경험치 수치를 구하는 함수.
		/// 재료 삽입 상태 변화에 따른 수치 변화는 별개로 처리해야함.
		/// </summary>
		/// <param name="excludeWeaponIndex">어떤 재료를 뺄껀지</param>
		/// <returns>제외된 조건을 적용했을 때 나타나는 수치</returns>
        public static int GainExp(params int[] excludeWeaponIndex)
        {
            int sumPoint = 0;
            foreach (var material in Materials)
            {
                if (System.Array.Exists(excludeWeaponIndex, (i) => { return i == material.WeaponIndex; }) == false)
                {
                    sumPoint += material.Count * WeaponUtil.GetMaterialExp(material.WeaponIndex);
                }
            }
            return sumPoint;
        }
        /// <summary>
        /// 획득 경험치.
        /// </summary>
        /// <returns></returns>
        public static int GainExp()
        {
            int sumPoint = 0;
            foreach(var material in Materials)
            {
                sumPoint += material.Count * WeaponUtil.GetMaterialExp(material.WeaponIndex);
            }
            return sumPoint;
        }
        /// <summary>
        /// 현재 경험치
        /// </summary>
        public static int CurrentExp { get { return Global.Data.User.MythWeaponPoint.GetPoint(weaponIndex); } }
        /// <summary>
        /// 총 경험치
        /// </summary>
        public static int TotalExp { get { return GainExp() + CurrentExp; } }

        /// <summary>
        /// 무기 인덱스를 통해 획득하는 재료의 수를 가져오는 함수.
        /// </summary>
        /// <param name="weaponIndex">무기 인덱스</param>
        /// <returns>무기 인덱스의 수량</returns>
        public static int GetGainCountByWeapon(int weaponIndex)
        {
            int count = 0;
            foreach(var material in Materials)
            {
                if(material.WeaponIndex == weaponIndex)
                {
                    count += material.Count;
                }
            }
            return count;
        }
    }
}
