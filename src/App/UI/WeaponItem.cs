/*
 * Wraps a weapon table row and reads the user's owned copy of it by ID on each access. Level-up
 * costs and level caps come from the arms level-up tables, keyed by grade and reforge count.
 * levelUp checks stones and copy count, stores the follow-up action and pushes a sync request.
 * OnWeaponLvUp applies the server's level, count and stone total, runs the stored action once and
 * logs an analytics event. Most members read Base, so they expect the weapon to be in the user's
 * inventory.
 */
using System;
using System.Linq;
using Core.Utils;
using Table;
using Net = App.Net;
using Firebase.Analytics;

namespace App.UI
{
	public class WeaponItem
	{
		public TBL.Data.CArms Desc;
		private Action nextLvlUp;

		public WeaponItem(Net.WeaponItem item)
		{
			Desc = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[item.Idx];
		}

		public Net.WeaponItem Base
		{
			get
			{
				if (Global.Data.User.WeaponInven.ContainsKey(Desc.ID)) return Global.Data.User.WeaponInven[Desc.ID];
				return null;
			}
		}

		public bool levelUp(int idx, Action nextLvlUpAction)
		{
			int cost = GetLevelUpCost();
			int req = GetLevelUpItemCount();
			// A cost or count of 0 means no level-up is available, as does having too few stones
			// or copies.
			if (Global.Data.User.Assets[Enum.ASSET.STONE].Value < cost || cost == 0) return false;
			if (Base.Count < req || req == 0) return false;

			// Only one follow-up is kept, so a later call replaces it before the earlier reply
			// arrives.
			nextLvlUp = nextLvlUpAction;

			Core.Utils.Singleton<Net.ApiTrans>.Inst.PushSync(new Net.WeaponLevelUp.Req(idx, Base.Level, cost.ToString(), req), OnWeaponLvUp);
			return true;
		}

		protected void OnWeaponLvUp(string result, string reply, Net.ReqBase reqBase)
		{
			try
			{
				// A non-success result or a decode failure is passed to the logger instead of
				// being thrown to the caller.
				if (result != "success") throw new Exception(result);

				Net.WeaponLevelUp.Ack response = Core.Utils.NJson.Decode<Net.WeaponLevelUp.Ack>(reply);
				Base.SetLevel(response.weapon.Level);
				Base.SetCount(response.weapon.Count);
				Global.Data.User.Assets[Enum.ASSET.STONE].SetCost(response.stone.value);
				if (nextLvlUp != null)
				{
					nextLvlUp();
					nextLvlUp = null;
				}

				FirebaseAnalytics.LogEvent("Weapon_Levelup_Event", "Weapon_" + Desc.ID.ToString(), response.weapon.Level);
			}
			catch (Exception e)
			{
				AppLogger.OnException(e, false);
			}
		}

		public int GetLevelUpCost()
		{
			int grade = GetGrade();
			int reforge = Base.ReforgeCount;
			// Costs are indexed by current level - 1, so level 1 reads the first entry.
			return ((TBL.Data.CArmsLvUp)Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsLvUp[grade][reforge]).StoneCost(Base.Level - 1);
		}

		public int GetGrade()
		{
			return Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[Base.Idx].Grade;
		}

		public int GetLevelUpItemCount()
		{
			try
			{
				int grade = GetGrade();
				int reforge = Base.ReforgeCount;
				TBL.Data.CArmsLvUp tbl = (TBL.Data.CArmsLvUp)Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsLvUp[grade][reforge];
				return tbl.ArmsCost(Base.Level - 1);
			}
			catch (Exception)
			{
				// Any lookup failure yields 0, which levelUp treats as not upgradable.
				return 0;
			}

		}

		public bool IsMaxLv()
		{
			return IsMaxLv(Base.Level);
		}
		public bool IsMaxLv(int level)
		{
			int grade = GetGrade();
			int transGrade = Base.Grade;
			int reforgeLv = Base.ReforgeCount;

			int maxLevel = GetMaxLevelInTransGrade(grade, transGrade, reforgeLv);
			// A cap of 0 or less means no cap, so the weapon is never at max. Otherwise it is at
			// max once the level reaches the cap.
			if (maxLevel <= 0 || maxLevel > level) return false;
			else return true;
		}

		public bool IsMaxTransGrade()
		{
			int grade = GetGrade();
			int transGrade = Base.Grade;

			// The weapon is at max once its transcendence grade reaches the number of types listed
			// for its grade.
			if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[grade].TypeLength <= transGrade)
				return true;
			return false;
		}

		public int GetMaxLevelInTransGrade(int grade, int transGrade, int reforegeLv)
		{
			// Takes the first level-up row matching the grade and reforge count, then reads its
			// cap for the transcendence grade. First throws if no row matches.
			return Core.Utils.Singleton<Table.Manager>.Inst.Reader.ArmsLvUp.Where(pair => pair.Value.Grade == grade && pair.Value.ReforgeCount == reforegeLv).First().Value.LvCap(transGrade);
		}
	}
}
