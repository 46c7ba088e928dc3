// Stand-in for the GPresto anti-cheat SDK (app protection service), GPresto.Protector.Common:
// GPUtils.GPUUID, the device id the SDK reports; here the engine's device id.
using UnityEngine;

namespace GPresto.Protector.Common
{
	public static class GPUtils
	{
		public static string GPUUID()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}
	}
}
