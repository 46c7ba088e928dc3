/*
 * Scans shop rows once: each time-scale row becomes a GameSpeedItem keyed by ShopPar as text, and
 * a good-night row's Lifetime goes into the GenerateData passed in, the last such row winning.
 */
using System;
using App.Enum;

namespace Table.Ganerate
{
	public class GameSpeed : System.Collections.Generic.Dictionary<string, GameSpeedItem>
	{
		public GameSpeed(TBL.Reader data, GenerateData gens)
		{
			foreach (var item in data.Shop) {
				SHOP_BUFF buf_type = (SHOP_BUFF)item.Value.Type;
				if (buf_type == SHOP_BUFF.TIME_SCALE_UP) {
					var newItem = new GameSpeedItem ();
					// A later row with the same ShopPar replaces the earlier item; speed becomes 2
					// or 3 only when ShopPar exactly equals that Game_Speed constant, else it
					// stays 0.
					this [item.Value.ShopPar.ToString ()] = newItem;
					newItem.realSpeed = item.Value.ShopPar;
					if (Core.Utils.Singleton<Manager>.Inst.Reader.CONST ["Game_Speed_" + 2].Value == item.Value.ShopPar) {
						newItem.speed = 2;
					}
					if (Core.Utils.Singleton<Manager>.Inst.Reader.CONST ["Game_Speed_" + 3].Value == item.Value.ShopPar) {
						newItem.speed = 3;
					}
				}
				if (buf_type == SHOP_BUFF.GOOD_NIGHT) {
					gens.GoodSleepLifeTime = item.Value.Lifetime;
				}
			}
		}
	}

	public class GameSpeedItem
	{
		public int speed;
		public float realSpeed;

		public GameSpeedItem()
		{
			speed = 0;
			realSpeed = 0;
		}
	}
}
