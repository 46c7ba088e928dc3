/*
 * Renders one selectable option group in the weapon reforge list. Init labels it with an
 * equip-or-possess tag and the stat name, and shows the value range the group covers for the given
 * weapon. Clicks report the group ID to the caller's callback. SetSelected toggles the highlight
 * and the effect set that matches the apply type read in Init.
 */
using System.Collections.Generic;
using UnityEngine;

using App.UI;
using Core.Utils;
using TBL;
using TBL.Data;

using STAT_TARGET				= App.Enum.STAT_TARGET;
using STATS						= App.Enum.STATS;
using WEAPON_APPLY				= App.Enum.WEAPON_APPLY;
using Table;

public class WeaponReforgeOptionListItem : MonoBehaviour
{
		[SerializeField]
		private UIButton		button										= null;
		[SerializeField]
		private GameObject		selectedObj									= null;
		[SerializeField]
		private GameObject		selectedEquipEffectSet						= null;
		[SerializeField]
		private GameObject		selectedCollectionEffectSet					= null;

		[SerializeField]
		private UILabel			labelTitle									= null;
		[SerializeField]
		private UILabel			labelStatValue								= null;

		/// <summary>
		/// Picks the title tag and the effect set SetSelected lights. Apply types other than EQUIP
		/// and HAVE leave the title text and the effects unchanged.
		/// </summary>
		private WEAPON_APPLY	applyType									= WEAPON_APPLY.HAVE;

		/// <summary>
		/// The same item can be initialised again, so this flag keeps the click listener from being
		/// added twice.
		/// </summary>
		private int				isInit										= 0;
		private int				groupId										= 0;
		private int				passiveId									= 0;
		private bool			isSelected									= false;
		private System.Action<int> onClick = null;

		
		public int				GroupId										{ get { return this.groupId; } }
		public int				PassiveId									{ get { return this.passiveId; } }
		public bool				IsSelected									{ get { return this.isSelected; } }

		public void Init (int weaponIdx, int groupId, int passiveId, System.Action<int> oc)
		{
				if (this.isInit.Equals (0))
				{
						this.isInit 											= 1;
						EventDelegate.Add (this.button.onClick, this.OnClickButton);
				}
				
				this.groupId													= groupId;
				this.passiveId													= passiveId;
				this.onClick													= oc;

				this.SetSelected (false);

				int weaponLevel = Global.Manager.UI.Data.Weapon.items [weaponIdx].Base.Level;
				int weaponGrade = Global.Manager.UI.Data.Weapon.items [weaponIdx].Base.Grade;
				int weaponReforgeCount = Global.Manager.UI.Data.Weapon.items [weaponIdx].Base.ReforgeCount;

				CArmsPassive passiveData		= Table.Manager.Inst.Reader.ArmsPassive [this.passiveId];
				string statName					= Global.Manager.UI.Data.StatsName [( STAT_TARGET )passiveData.Target][( STATS )passiveData.Type];

				this.applyType					= ( WEAPON_APPLY )passiveData.EquipPossess;

				switch (this.applyType)
				{
						case WEAPON_APPLY.EQUIP:
								this.labelTitle.text = string.Format ("[{0}] {1} ", Global.Manager.UI.Util.UIText ("UI_Arm_03"), Global.Manager.UI.Util.UIText (statName));
								break;

						case WEAPON_APPLY.HAVE:
								this.labelTitle.text = string.Format ("[{0}] {1} ", Global.Manager.UI.Util.UIText ("UI_Arm_04"), Global.Manager.UI.Util.UIText (statName));
								break;
				}

				bool isHolyWeapon				= Table.Manager.Inst.Reader.Arms [weaponIdx].Grade == 6;
				// Grade-6 weapons use a separate CONST for how many option levels the range spans.
				int	maxLevelOptCount			= isHolyWeapon ? ( int )Table.Manager.Inst.Reader.CONST ["Craft_HighLv_Holy_Num"].Value
																: ( int )Table.Manager.Inst.Reader.CONST ["Craft_HighLv_Num"].Value;

				List<CReforgeOptRate> result	= new List<CReforgeOptRate> ();
				foreach (var pair in Table.Manager.Inst.Reader.ReforgeOptRate)
				{
						if (pair.Value.OptGroup.Equals (groupId))
						{
								result.Add (pair.Value);
						}
				}

				// Sorted by OptLv, highest first, so result[0] is the top level; the group must
				// have at least one rate row.
				result.Sort
				(
						delegate (CReforgeOptRate x, CReforgeOptRate y)
						{
								return y.OptLv.CompareTo(x.OptLv);
						}
				);

				int minOption = result[0].ArmsPassiveID;

				// The other end is the entry at position maxLevelOptCount − 1, or the last entry
				// when the group is shorter. For example, OptLv 5, 4, 3, 2, 1 with a CONST of 3
				// picks OptLv 3.
				int maxOption = ((result.Count >= maxLevelOptCount) ?
						result[maxLevelOptCount - 1].ArmsPassiveID :
						result[result.Count - 1].ArmsPassiveID);

				var maxOptionData				= Table.Manager.Inst.Reader.ArmsPassive[maxOption];
				var minOptionData				= Table.Manager.Inst.Reader.ArmsPassive[minOption];

				App.Stats applyMinStats = new App.Stats ();
				applyMinStats.Init (minOptionData, 0);
				App.Stats applyMaxStats = new App.Stats ();
				applyMaxStats.Init (maxOptionData, 0);

				// The label's left value comes from the passive at the cut-off position and its
				// right value from the highest-OptLv passive. Both use the weapon's current level,
				// grade and reforge count.
				float minValue			= applyMaxStats.GetValue (weaponIdx, weaponLevel, weaponGrade, weaponReforgeCount);
				float maxValue			= applyMinStats.GetValue (weaponIdx, weaponLevel, weaponGrade, weaponReforgeCount);

				this.labelStatValue.text	=  string.Format ("{0}~{1}", GetStatValueString (applyMaxStats, minValue), GetStatValueString (applyMinStats, maxValue));
		}

		/// <summary>
		/// BUSTER_SEC is formatted as a float; every other stat is converted to BigInteger first.
		/// </summary>
		private string GetStatValueString (App.Stats stat, float val)
		{
				if (stat.Type == STATS.BUSTER_SEC)
				{
						return Global.Manager.UI.Data.GetStatsStringFloat (stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, val);
				}

				return Global.Manager.UI.Data.GetStatsString 
					(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (Core.BigInt.BigInteger)val);
		}

		public void SetSelected (bool b)
		{
				this.isSelected			= b;
				this.selectedObj.SetActive (this.isSelected);
				
				// EQUIP lights the equip effect and HAVE lights the collection effect, and the
				// other set is hidden in either case.
				switch (this.applyType)
				{
						case WEAPON_APPLY.EQUIP:
								this.selectedEquipEffectSet.SetActive (this.isSelected);
								this.selectedCollectionEffectSet.SetActive (false);
								break;
						
						case WEAPON_APPLY.HAVE:
								this.selectedEquipEffectSet.SetActive (false);
								this.selectedCollectionEffectSet.SetActive (this.isSelected);
								break;
						
						default:
								break;
				}
		}

		/// <summary>
		/// Reports the group ID, not the passive ID, to the callback.
		/// </summary>
		private void OnClickButton ()
		{
				this.onClick (this.groupId);
		}
}
