using System;
using System.Collections.Generic;
using Core.Utils;
using Table;
using UnityEngine;
using DG.Tweening;

/// 팻 전체방출 설정 데이터 UniqueKey를 가진 PlayerPrefs 저장 위해
[System.Serializable]
public class PetReleaseSettingData
{
	/// <summary>
	/// Upper level of pets to release, inclusive.
	/// </summary>
	public int selectLv;
	/// <summary>
	/// Selected grades, stored 1-based; toggle index i maps to grade i + 1.
	/// </summary>
	public List<int> selectGradeList = new List<int>();
}
