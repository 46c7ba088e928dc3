/*
 * Looks up a user by nick via _user_summary and returns nick, rebirths, assets, last access and
 * stats.
 */
using UnityEngine;

namespace App.Net
{
	public class UserSummary
	{
		public class Req : ReqBase
		{
			public string nick;
			public Req()
			{
				api = "_user_summary";
			}
		}
		
		public class Ack : AckBase
		{
			// 닉네임
			public string nick;
			// 탄생 횟수
			public int reborn;
			// 자산
			public StringMap<string> assets;
			// 접속
			public long lastAccess;
			// 스탯
			public StringMap<float> stats;

			/// <summary>
			/// partyLv and maxLv start at 1 rather than 0, so an Ack built without them reads as
			/// level 1.
			/// </summary>
			public int partyLv = 1;

			public int maxLv = 1;
		}
	}
}
