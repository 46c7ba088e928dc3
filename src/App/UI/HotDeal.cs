/*
 * Reads the user's current hot deal from global state and prices it from the hot deal table. It
 * also sends a buy request through the API wait queue and builds the deal weapon's passive stat
 * lists for display. GetWeaponStats caches those lists under nowIdx and rebuilds them only when
 * the deal's weapon changes. BuyGoods returns status codes: -1 for a weapon mismatch, 0 when sold
 * out, 1 when diamonds are short. Otherwise it returns the weapon index after queuing the request.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Net = App.Net;
using Core.Utils;
using App.UI;
using App.Enum;
using Core.BigInt;
using TBL.Data;
using Table;

namespace App.UI
{
	public class HotDeal
	{
		public class StatsList : List<Stats>
		{
			public StatsList()
			{}

			/// <summary>
			/// Removes the first element once per original count. This empties the list while
			/// keeping the same instance.
			/// </summary>
			public void ListClear()
			{
				for (int i = 0, iend = Count; i < iend; i++)
				{
					RemoveAt(0);
				}
			}
		}

		public class Stats
		{
			public Enum.STATS type;
			public Enum.STAT_TARGET target;
			public List<float> parameter;

			public Stats()
			{
			}
			public void Init(CArmsPassive data)
			{
				type = (Enum.STATS)data.Type;
				target = (Enum.STAT_TARGET)data.Target;
				parameter = new List<float>();

				for (int i = 0; i < data.BaseValueLength; i++)
				{
					parameter.Add(data.BaseValue(i));
				}
			}

			/// <summary>
			/// Only the first base value is returned. A row with no base values makes this index
			/// fail.
			/// </summary>
			public float GetValue() { return parameter[0]; }
		}
		
		#region 
		/// <summary>
		/// Weapon index the cached statsList was built for. It starts at 0.
		/// </summary>
		private int nowIdx;
		private Dictionary<Enum.WEAPON_APPLY, StatsList> statsList;
		#endregion

		public HotDeal()
		{
		}

		/// <summary>
		/// Scans the hot deal table for the row whose ID equals the user's deal index, and returns
		/// 0 when none matches.
		/// </summary>
		public int GetPrice()
		{
			int hotDealIdx = Global.Data.User.HotDeal.Idx;
			Dictionary<int, CHotDeal> tbl = Core.Utils.Singleton<Table.Manager>.Inst.Reader.HotDeal;
			foreach (KeyValuePair<int, CHotDeal> pair in tbl)
			{
				if (pair.Value.ID == hotDealIdx) return pair.Value.PricePerCount;
			}
			return 0;
		}

		public bool isCanBuy()
		{
			int cost = GetPrice();
			BigInteger diamond = Global.Data.User.Assets[Enum.ASSET.DIAMOND].Value;
			if (diamond < cost) return false;
			else return true;
		}

		public int BuyGoods(int weaponIdx, Net.OnNetRecv onRecv)
		{
			Net.HotDeal hotdeal = Global.Data.User.HotDeal;
			if (weaponIdx != hotdeal.Weapon) return -1;
			if (hotdeal.Buy >= hotdeal.Count) return 0;

			int cost = GetPrice();
			BigInteger diamond = Global.Data.User.Assets[Enum.ASSET.DIAMOND].Value;
			if (diamond < cost) return 1;

			Net.HotDealBuy.Req reqData = new Net.HotDealBuy.Req();
			reqData.weapon = hotdeal.Weapon;
			Core.Utils.Singleton<Net.ApiTrans>.Inst.AddWaitQueue(reqData, onRecv);
			return hotdeal.Weapon;
		}


		public StatsList GetWeaponStats(Enum.WEAPON_APPLY type)
		{
			if (nowIdx == Global.Data.User.HotDeal.Weapon)
				return statsList[type];

			if (statsList == null) statsList = new Dictionary<Enum.WEAPON_APPLY, StatsList>();
			else
			{
				// The lists are cleared in place rather than replaced, so both the EQUIP and HAVE
				// keys are expected to exist from the previous build.
				statsList[Enum.WEAPON_APPLY.EQUIP].ListClear();
				statsList[Enum.WEAPON_APPLY.HAVE].ListClear();
			}
			

			nowIdx = Global.Data.User.HotDeal.Weapon;

			Table.Ganerate.ArmsPassiveList data = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsPassive[nowIdx];
			for (int i = 0; i < data.Count; i++)
			{
				CArmsPassive tbl = (CArmsPassive)data[i];
				// EquipPossess on each passive row decides which list the row joins. A list is
				// created the first time its kind appears.
				Enum.WEAPON_APPLY t_type = (Enum.WEAPON_APPLY)tbl.EquipPossess;
				if (!statsList.ContainsKey(t_type)) statsList[t_type] = new StatsList();
				Stats stats = new Stats();
				stats.Init(tbl);

				statsList[t_type].Add(stats);
			}

			return statsList[type];
		}
	}
}
