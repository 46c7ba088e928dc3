// Stand-in for the Unity engine (host program): UnityEngine.Events.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}
