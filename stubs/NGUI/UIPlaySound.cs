// Stand-in for NGUI (outside code): UIPlaySound, plays its clip. Written from the callers: it keeps the
// clip; there is no sound, so Play goes to NGUITools.PlaySound, which plays nothing.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;

	public void Play()
	{
		NGUITools.PlaySound(audioClip);
	}
}
