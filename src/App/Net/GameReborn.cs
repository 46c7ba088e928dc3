/*
 * Requests a rebirth via _game_reborn with reward, count, price, and bDouble and bTicket flags
 * that default to 0. The reply carries the updated assets, stage, stage rewards, guild season,
 * level, PvP data and rebirth record.
 */
using UnityEngine;

namespace App.Net
{
	public class GameReborn
	{
		public class Req : ReqBase
		{
			public string reward;
			public int reborn;
			public int bDouble = 0;
            public int bTicket = 0;
            public string price;

			public Req()
			{
				api = "_game_reborn";
			}
		}
		
		public class Ack : AckBase
		{
			public Asset remain;
			public Asset karma;
			public Asset accum;
			public Asset ticket;
			public int stageNo;
			public StringMap<StageReward> stageReward;
			public Guild.Season season;
			public int level;
			public PvP pvp;
			public Account.Reborn reborn;

			public Asset karma10xBuffItem;
        }
	}
}
