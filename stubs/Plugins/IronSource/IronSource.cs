// Stand-in for the ironSource ad network (rewarded video ads): it never has an ad to show.
using System;

public static class IronSource
{
	public static bool IsRewardedVideoAvailable()
	{
		return false;
	}

	// Reports whether the video was watched to the end; with no ad it never plays.
	public static void ShowRewardedVideo(string placementName, Action<bool> done)
	{
		done(false);
	}
}
