/*
 * Fetches the inbox via _inbox_list. The reply holds a list of InBox entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
	public class InBoxList
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_inbox_list";
			}
		}
		
		public class Ack : AckBase
		{
			public List<InBox> iList;
		}
	}
}
