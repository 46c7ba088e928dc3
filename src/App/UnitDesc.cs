/*
 * Holds the descriptive stats of one unit, filled from a table row by one of four Init overloads:
 * characters, monsters, helpers and pets. The character and monster overloads also build skill
 * data by scanning the Active table for rows whose CharIdx matches the unit ID. They record each
 * row's open grade, then pair the ordered skill sequence with those grades in SkillSeq2. The
 * object is pooled, and CleanUp drops only the two derived skill collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Core.Utils;
using Core.BigInt;
using TBL;
using TBL.Data;

namespace App
{
	/// <summary>
	/// Every field is written only by an Init overload, and all properties are read-only, so a
	/// description changes only when Init is called again.
	/// </summary>
	public class UnitDesc : PooledObject
	{
		/// <summary> ID </summary>
		protected int _ID;
		/// <summary> 이름 </summary>
		protected string _Name;

		/// <summary> 캐릭터 아이콘 </summary>
		protected string _CharacterIcon;
		/// <summary> 무기 이름 </summary>
		protected string _Weapon;

		/// <summary> 크기 </summary>
		protected float _Height;
		/// <summary>
		/// Holds half of the table width; every Init overload divides by two, so a table width of
		/// 1.2 is stored as 0.6.
		/// </summary>
		protected float _Width;
		protected App.Enum.UNIT_TYPE_AIRGROUND _AirGround;

		/// <summary> 특징 </summary>
		protected int _Type;
		/// <summary> 공격 타입 </summary>
		protected App.Enum.UNIT_TYPE_ATK _Type1;
		/// <summary> 몹 크기 </summary>
		protected App.Enum.UNIT_TYPE_SIZE _Type2;

		/// <summary> 포지션 </summary>
		protected int _Pos;
		/// <summary> HP </summary>
		protected float _HP;
		/// <summary> ATK </summary>
		protected float _ATK;
		/// <summary> DEF </summary>
		protected float _DEF;

		/// <summary> 크리티컬 확률 </summary>
		protected float _CRIT;
		/// <summary> 크리티컬 공격력 </summary>
		protected float _CPOW;
		/// <summary> 명중률 </summary>
		protected float _HIT;
		/// <summary> 회피율 </summary>
		protected float _DOD;

		/// <summary> 공격 속도 </summary>
		protected float _ATTDELAY;
		/// <summary> 이동 속도 </summary>
		protected float _MOVSPD;

		/// <summary> 체력 배율 </summary>
		protected float _HP_inc;
		/// <summary> 공격려 배율 </summary>
		protected float _ATT_inc;
		/// <summary> 방어력 배율 </summary>
		protected float _DEF_inc;

		/// <summary> 최대 공격속도 </summary>
		protected float _Max_ATTDELAY;
		/// <summary> 최대 이동속도 </summary>
		protected float _Max_MOVSPD;

		/// <summary> 스킬 정보 </summary>
		protected List<int> _SkillSeq;

		/// <summary> 룬모드 스킬 </summary>
		protected int _RageSkill;
		/// <summary> 자원 직접 획득 스킬 </summary>
		protected int _MineSkill;

		/// <summary>
		/// Maps a skill sequence number to the grade at which it opens, built from Active rows for
		/// this unit ID; it is empty when no rows match.
		/// </summary>
		protected Dictionary<int, int> _SkillOpen;
		/// <summary>
		/// Ordered skill list paired with open grades, cut at the first zero sequence entry.
		/// </summary>
		protected List<CSeqNo> _SkillSeq2;

		/// <summary>
		/// Assigned only by the monster Init, which derives it from the size type or forces the air
		/// category.
		/// </summary>
		protected App.Enum.ACHIEVE_KILL_MON _AchieveType;

		/// <summary> 이동후 사운드 </summary>
		protected string _RunSound;

		/// <summary> 스킨 </summary>
		protected string _Skin;

		/// <summary>
		/// 레벨에 따라 명중률, 회피율이 증가하는 관련 컬럼.
		/// </summary>
		public int HIT_inc_start_Lv;
		/// <summary>
		/// Set only by the monster Init; other overloads do not write these level-scaling values.
		/// </summary>
		public float HIT_inc;
		public float DOD_inc;

		public int ID
		{
			get { return _ID; }
		}
		public string Name
		{
			get { return _Name; }
		}
		public string CharacterIcon
		{
			get { return _CharacterIcon; }
		}
		public string Weapon
		{
			get { return _Weapon; }
		}
		public float Height
		{
			get { return _Height; }
		}
		public float Width
		{
			get { return _Width; }
		}
		public App.Enum.UNIT_TYPE_AIRGROUND AirGround
		{
			get { return _AirGround; }
		}
		public int Type
		{
			get { return _Type; }
		}
		public App.Enum.UNIT_TYPE_ATK Type1
		{
			get { return _Type1; }
		}
		public App.Enum.UNIT_TYPE_SIZE Type2
		{
			get { return _Type2; }
		}
		public int Pos
		{
			get { return _Pos; }
		}
		public float HP
		{
			get { return _HP; }
		}
		public float ATK
		{
			get { return _ATK; }
		}
		public float DEF
		{
			get { return _DEF; }
		}
		public float CRIT
		{
			get { return _CRIT; }
		}
		public float CPOW
		{
			get { return _CPOW; }
		}
		public float HIT
		{
			get { return _HIT; }
		}
		public float DOD
		{
			get { return _DOD; }
		}
		public float ATTDELAY
		{
			get { return _ATTDELAY; }
		}
		public float MOVSPD
		{
			get { return _MOVSPD; }
		}
		public float HP_inc
		{
			get { return _HP_inc; }
		}
		public float ATT_inc
		{
			get { return _ATT_inc; }
		}
		public float DEF_inc
		{
			get { return _DEF_inc; }
		}
		public float Max_ATTDELAY
		{
			get { return _Max_ATTDELAY; }
		}
		public float Max_MOVSPD
		{
			get { return _Max_MOVSPD; }
		}
		public List<int> SkillSeq
		{
			get { return _SkillSeq; }
		}
		public int RageSkill
		{
			get { return _RageSkill; }
		}
		public int MineSkill
		{
			get { return _MineSkill; }
		}
		public Dictionary<int, int> SkillOpen
		{
			get { return _SkillOpen; }
		}
		public List<CSeqNo> SkillSeq2
		{
			get { return _SkillSeq2; }
		}
		public App.Enum.ACHIEVE_KILL_MON AchieveType
		{
			get { return _AchieveType; }
		}
		public string RunSound
		{
			get { return _RunSound; }
		}

		public string Skin { get { return _Skin; } }
		public void Init(CCharacter data)
		{
			_ID = data.ID;
			_Name = data.Name;
			_CharacterIcon = data.CharacterIcon;
			_Weapon = data.Weapon;
			_Height = data.Height;
			_Width = data.Width / 2;
			_AirGround = (Enum.UNIT_TYPE_AIRGROUND)data.AirGround;
			// Stores the numeric sum of the two type codes, so Type1 2 and Type2 3 give 5, while
			// Type1 and Type2 keep the separate values as enums.
			_Type = data.Type1 + data.Type2;
			_Type1 = (Enum.UNIT_TYPE_ATK)data.Type1;
			_Type2 = (Enum.UNIT_TYPE_SIZE)data.Type2;
			_Pos = data.Pos;
			_HP = data.HP;
			_ATK = data.ATK;
			_DEF = data.DEF;
			_CRIT = data.CRIT;
			_CPOW = data.CPOW;
			_HIT = data.HIT;
			_DOD = data.DOD;
			_ATTDELAY = data.ATTDELAY;
			_MOVSPD = data.MOVSPD;
			_HP_inc = data.HPinc;
			_ATT_inc = data.ATTinc;
			_DEF_inc = data.DEFinc;
			_RageSkill = data.RageSkill;
			_MineSkill = data.MineSkill;

			_SkillSeq = new List<int>();
			for (int i = 0; i < data.SkillSeqLength; i++)
				_SkillSeq.Add(data.SkillSeq(i));

			_SkillOpen = new Dictionary<int, int>();

			_RunSound = data.RunSound;

			_Max_ATTDELAY = data.MaxATTDELAY;
			_Max_MOVSPD = data.MaxMOVSPD;
			_Skin = data.Skin;
			// Walks the whole Active table once per Init; if several rows share a SeqNo for this
			// ID, the last one enumerated sets the grade.
			using (Dictionary<int, TBL.Data.CActive>.Enumerator iter = Singleton<Table.Manager>.Inst.Reader.Active.GetEnumerator())
			{
				while (iter.MoveNext())
				{
					TBL.Data.CActive data2 = iter.Current.Value;
					if (data2.CharIdx != _ID) continue;
					_SkillOpen[data2.SeqNo] = data2.OpenGrade;
				}
			}

			_SkillSeq2 = new List<CSeqNo>();
			for (int i = 0; i < _SkillSeq.Count; i++)
			{
				int idx = _SkillSeq[i];
				// A zero entry ends the list, so entries after the first zero are ignored. Every
				// nonzero entry before it needs an Active row for this ID, or the dictionary
				// indexer on the next line throws.
				if (idx == 0) break;
				_SkillSeq2.Add(new CSeqNo(idx, _SkillOpen[idx]));
			}
		}

		public void Init(CMonster data)
		{
			_ID = data.ID;
			_Name = data.Name;
			_Height = data.Height;
			_Width = data.Width / 2;
			_AirGround = (Enum.UNIT_TYPE_AIRGROUND)data.AirGround;
			_Type = data.Type1 + data.Type2;
			_Type1 = (Enum.UNIT_TYPE_ATK)data.Type1;
			_Type2 = (Enum.UNIT_TYPE_SIZE)data.Type2;
			// Monsters get -1 here, while characters, helpers and pets take Pos from their table
			// row.
			_Pos = -1;
			_HP = data.HP;
			_ATK = data.ATK;
			_DEF = data.DEF;
			_CRIT = data.CRIT;
			_CPOW = data.CPOW;
			_HIT = data.HIT;
			_DOD = data.DOD;
			_ATTDELAY = data.ATTDELAY;
			_MOVSPD = data.MOVSPD;
			_HP_inc = data.HPinc;
			_ATT_inc = data.ATTinc;
			_DEF_inc = data.DEFinc;
			_RageSkill = 0;
			_MineSkill = 0;

			_SkillSeq = new List<int>();
			for (int i = 0; i < data.SkillSeqLength; i++)
				_SkillSeq.Add(data.SkillSeq(i));

			_SkillOpen = new Dictionary<int, int>();

			_RunSound = string.Empty;

			// 레벨에 따라 명중률, 회피율이 증가하는 수치.
			HIT_inc_start_Lv = data.HITincstartLv;
			HIT_inc = data.HITinc;
			DOD_inc = data.DODinc;

			// Monsters get fixed speed caps instead of table values; helpers and pets use the same
			// two constants.
			_Max_ATTDELAY = 0.01f;
			_Max_MOVSPD = 14;
			// An empty or null table skin falls back to "default", unlike the character overload,
			// which copies Skin unchanged.
			_Skin = data.Skin == string.Empty || data.Skin == null ? "default" : data.Skin;
			using (Dictionary<int, TBL.Data.CActive>.Enumerator iter = Singleton<Table.Manager>.Inst.Reader.Active.GetEnumerator())
			{
				while (iter.MoveNext())
				{
					TBL.Data.CActive data2 = iter.Current.Value;
					if (data2.CharIdx != _ID) continue;
					_SkillOpen[data2.SeqNo] = data2.OpenGrade;
				}
			}

			_SkillSeq2 = new List<CSeqNo>();
			for (int i = 0; i < _SkillSeq.Count; i++)
			{
				int idx = _SkillSeq[i];
				if (idx == 0) break;
				_SkillSeq2.Add(new CSeqNo(idx, _SkillOpen[idx]));
			}

			// The size enum value is cast directly to the kill-achievement category, so the two
			// enums must share numbering. An air unit overrides this with the air category
			// whatever its size.
			_AchieveType = (App.Enum.ACHIEVE_KILL_MON)_Type2;
			if (_AirGround == Enum.UNIT_TYPE_AIRGROUND.AIR)
			{
				_AchieveType = App.Enum.ACHIEVE_KILL_MON.AIR;
			}
		}

		/// <summary>
		/// Writes only identity, size, position, move speed, caps and skin; stats, skills and sound
		/// keep whatever values the object already held.
		/// </summary>
		public void Init(CHelper data)
		{
			_ID = data.ID;
			_Name = data.Name;
			_CharacterIcon = data.CharacterIcon;
			_Height = data.Height;
			_Width = data.Width / 2;
			_Type = 0;
			_Type1 = App.Enum.UNIT_TYPE_ATK.NONE;
			_Type2 = App.Enum.UNIT_TYPE_SIZE.NONE;
			_Pos = data.Pos;
		
			_MOVSPD = data.MOVSPD;
			_Max_ATTDELAY = 0.01f;
			_Max_MOVSPD = 14;
			_Skin = data.Skin;
		}

		/// <summary>
		/// Like the helper overload, but it also leaves the icon and skin unchanged.
		/// </summary>
		public void Init(CPets data)
		{
			_ID = data.ID;
			_Name = data.Name;
			_Height = data.Height;
			_Width = data.Width / 2;
			_Type = 0;
			_Type1 = App.Enum.UNIT_TYPE_ATK.NONE;
			_Type2 = App.Enum.UNIT_TYPE_SIZE.NONE;
			_Pos = data.Pos;

			_MOVSPD = data.MOVSPD;
			_Max_ATTDELAY = 0.01f;
			_Max_MOVSPD = 14;
		}

		/// <summary> 유닛 파괴시 정리 작업 </summary>
		public override void CleanUp()
		{
			// Only the two derived skill collections are released; the other fields stay until the
			// next Init overwrites them.
			_SkillOpen = null;
			_SkillSeq2 = null;
		}

		/// <summary>
		/// Pairs a skill sequence number with the grade at which it opens.
		/// </summary>
		public class CSeqNo
		{
			public int idx, grade;
			public CSeqNo(int idx, int grade)
			{
				this.idx = idx; this.grade = grade;
			}
		}
	}
}
