// Stand-in for the game server (online service): the other apis, in the order of the jobs.
using System;
using System.Numerics;
using App.Enum;
using App.Net;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterMore()
		{
		}
	}
}
