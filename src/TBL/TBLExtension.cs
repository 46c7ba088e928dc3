using System.Collections.Generic;

/// <summary>
/// Row helpers called as extension methods (the same lists Global.Utils.ToKeyName/ToKeyTime give).
/// </summary>
public static class TBLExtension
{
	public static List<string> ToKeyName(this TBL.Data.CMimicBoxAni info)
	{
		List<string> list = new List<string>();
		for (int idx = 0; idx < info.KeyNameLength; idx++)
		{
			list.Add(info.KeyName(idx));
		}
		return list;
	}

	public static List<int> ToKeyTime(this TBL.Data.CMimicBoxAni info)
	{
		List<int> list = new List<int>();
		for (int idx = 0; idx < info.KeyTimeLength; idx++)
		{
			list.Add(info.KeyTime(idx));
		}
		return list;
	}
}
