/*
 * Reply shapes for five top-ranking boards, with no request defined here. Each extends BaseAck and
 * holds a ranker list that starts empty, so it is non-null at construction. Each board nests its
 * own Summary row type. PvP rows carry points and win, lose and tie counts. The two candy boards
 * carry a candy map per user or per guild, and guild rows add gid and joinNum. Daily-stage rows
 * carry maxLv and dayNum. Kingdom rows carry stageNo and karma as a string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
	public class RankTopList
	{
		public class BaseAck : AckBase
		{
			/// <summary>
			/// ttl is a long shared by all five boards through inheritance.
			/// </summary>
			public long ttl;
		}

		public class PvPAck : BaseAck
		{
			/// <summary>
			/// The PvP board and both candy boards also carry mine, an int beside the list. The
			/// candy boards add a top-level candy map as well.
			/// </summary>
			public int mine;
			public List<Summary> ranker = new List<Summary>();
			
			public class Summary
			{
				public int ranking;
				public string nick;
				public int level;
				public int stageRank;
				public string guildName;
				public Guild.Emblem guildEmblem;
				public int points;
				public int win;
				public int lose;
				public int tie;
			}
		}

		public class CandyUserAck : BaseAck
		{
			public int mine;
			public StringMap<int> candy;
			public List<Summary> ranker = new List<Summary>();

			public class Summary
			{
				public int ranking;
				public string nick;
				public int level;
				public int stageRank;
				public string guildName;
				public Guild.Emblem guildEmblem;
				public StringMap<int> candy;
			}
		}

		public class CandyGuildAck : BaseAck
		{
			public int mine;
			public StringMap<int> candy;
			public List<Summary> ranker = new List<Summary>();

			public class Summary
			{
				public int ranking;
				public long gid;
				public string guildName;
				public Guild.Emblem guildEmblem;
				public int joinNum;
				public StringMap<int> candy;
			}
		}

		public class DailyStageAck : BaseAck
		{
			public List<Summary> ranker = new List<Summary>();
			
			public class Summary
			{
				public int ranking;
				public string nick;
				public int level;
				public string guildName;
				public Guild.Emblem guildEmblem;
				public int maxLv;
				public int dayNum;
			}
		}
		
		public class KingdomAck : BaseAck
		{
			public List<Summary> ranker = new List<Summary>();
			
			public class Summary
			{
				public int ranking;
				public int stageNo;
				public string nick;
				public int level;
				public string karma;
				public string guildName;
				public Guild.Emblem guildEmblem;
			}
		}
	}
}
