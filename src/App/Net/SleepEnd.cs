/*
 * Ends sleep via _sleep_end with bDouble and bTicket flags. The reply returns the sleep state,
 * rebirth and stage counts, remaining assets, ticket and IAP list.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class SleepEnd
	{
		public class Req : ReqBase
		{
			public int bDouble;
			public int bTicket;

			public Req()
			{
				api = "_sleep_end";
			}
		}

		public class Ack : AckBase
		{
      		public Sleep sleep;
			public int reborn;
			public int stageNo;
			public int totalstage;
			public Asset remain;
			public PvPTicket ticket;
			public List<IAP> iaps;

			/// <summary>
			/// These four start as empty objects, so they are non-null at construction.
			/// </summary>
			public Asset karma = new Asset();
			public Asset accum = new Asset();
			public StringMap<int> box = new StringMap<int>();
			public StringMap<int> candy = new StringMap<int>();
		}
	}
}
