namespace App.Net
{
	/// <summary>
	/// Fetches contribution for a season.
	/// </summary>
	public class GuildContribution
	{
		public class Req : ReqBase
		{
			// 0 = 이번 주, 1 이면 이전 시즌, 2 는 그 이전 시즌.
			public int prevIdx;

			public Req()
			{
				api = "_guild_contribution";
			}
		}
		
		public class Ack : AckBase
		{
			// 현재 시즌의 번호
			public int season;
			// key -> 시즌 이름, value Map<유저 닉네임, 기여도>
			public StringMap<Data> data;

			/// <summary>
			/// A named StringMap&lt;int&gt; type.
			/// </summary>
			public class Data : StringMap<int> {}
		}
	}
}
