using UnityEngine;

namespace App.Net
{
	/// <summary>
	/// Fetches the player's own ranking data.
	/// </summary>
	public class RankDataGet
	{
		public class Req : ReqBase
		{
			public int rankType;

			/// <summary>
			/// The other boards are passed as plain numbers (2 user candy, 3 guild candy, 5 capsule
			/// kingdom).
			/// </summary>
			public enum RankType
			{
				PvP = 1,
			}
			/// <summary>
			/// The rankType defaults to 0.
			/// </summary>
			public Req(int param = 0)
			{
				api = "_rank_data_get";
				rankType = param;
			}
		}
		
		/// <summary>
		/// The ranking field is common to every reply variant.
		/// </summary>
		public class BaseAck : AckBase
		{
			public int ranking;
		}

		public class PvPAck : BaseAck
		{
			public int league;
			public int group;
		}

		public class CandyAck : BaseAck
		{
			public StringMap<int> candy;
		}

		public class KingdomAck : BaseAck
		{
			// 스테이지 번호
			public int stageNo;
			// 레벨
			public int level;
		}

	}
}
