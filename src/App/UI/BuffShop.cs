/*
 * Wraps one shop table row and derives its price, level, cool time and TTL from the user's
 * purchase record. That record is looked up by the row's ID on every access, so results follow the
 * latest user data.
 */
using UnityEngine;
using Core.Utils;
using Table;
using TBL.Data;
using TBL;
using App;

namespace App.UI
{
	public class BuffShop
	{
		private CShop _info;
		public BuffShop(CShop item)
		{
			_info = item;
		}

		public CShop Info { get { return _info; } }

		public int GetPrice()
		{
			int lv = 0;
			if (BuffShopItem != null) lv = BuffShopItem.Level;

			if (BuffShopItem != null)
				if (BuffShopItem.Level >= _info.MaxLevel && _info.MaxLevel != 0) return -1;

			// Price grows linearly with level and is capped at MaxPrice. For example, PriceInit
			// 100, PriceInc 50 and level 3 give 250. A nonzero event price replaces the capped
			// value.
			int price = _info.PriceInit + lv * _info.PriceInc;

			price = price > _info.MaxPrice ? _info.MaxPrice : price;

			if (Global.Info.Events != null)
			{
				int eventPrice = Global.Info.Events.GetPrice(App.Enum.SHOP_EVENT.GOODS, _info.ID, price);
				if (eventPrice != 0) return eventPrice;
			}
			return price;
		}

		public float CoolTime()
		{
			if (BuffShopItem == null) return 0;
			return (float)BuffShopItem.CoolTime;
		}

		public float TTL()
		{
			if (BuffShopItem == null) return 0;
			return (float)BuffShopItem.TTL;
		}

		public int Level
		{
			get
			{
				if (BuffShopItem == null) return 0;
				return BuffShopItem.Level;
			}
		}

		public Net.Shop BuffShopItem
		{
			get
			{
				Net.Shop data = null;
				if (Global.Data.User.Shops.ContainsKey(Info.ID))
				{
					data = Global.Data.User.Shops[Info.ID];
				}
				return data;
			}
		}
	}
}
