// Stand-in for the Unity engine (host program): Time, advanced by Engine.Step by a fixed step per frame.
// realtimeSinceStartup is the loop's own clock too (the sum of the unscaled frame steps), so timings the
// game measures with it agree with the frames whether the host runs in real time or as fast as it can.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale = 1f;
	}
}
