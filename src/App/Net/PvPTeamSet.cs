/*
 * Sends the PvP team as a list of ints to _pvp_team_set. The reply is empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
	public class PvPTeamSet
	{
		public class Req : ReqBase
		{
			//파티 순서를 서버에 보낸다.
			public List<int> team;
			public Req()
			{
				api = "_pvp_team_set";
			}
		}
		
		public class Ack : AckBase
		{
			
		}
	}
}
