using System.Collections.Generic;

namespace App.Net
{
	/// <summary>
	/// Fetches the sleep rewards.
	/// </summary>
	public class SleepGet
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_sleep_get";
			}
		}

		public class Ack : AckBase
		{
			// 현재 최대 스테이지 번호 및 레벨
			public int maxLv;
			// 결과.
			public List<Sleep.Rewards> rewards;
		}
	}
}
