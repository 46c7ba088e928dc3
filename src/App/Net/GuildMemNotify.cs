/*
 * Reply-only shape carrying a guild id and a grade.
 */
using UnityEngine;

namespace App.Net
{
	public class GuildMemNotify
	{
		public class Ack : AckBase
		{
			public long gid;
			public int grade;
		}
	}
}
