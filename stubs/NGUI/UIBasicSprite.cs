// Stand-in for NGUI (outside code): UIBasicSprite, the base of sprites and textures. Written from the
// callers: the fill amount of filled sprites (0..1).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}
