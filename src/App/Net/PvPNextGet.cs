/*
 * Asks _pvp_next_get for a uid and an isUse flag.
 */
using static Global;
using UnityEngine;

namespace App.Net
{
	public class PvPNextGet
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_pvp_next_get";
			}
		}

		public class Ack : AckBase
		{
			public bool isUse;
			public long uid;
		}
	}
}
