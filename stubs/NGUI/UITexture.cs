// Stand-in for NGUI (outside code): UITexture, a widget showing one texture. Written from the callers:
// it keeps the texture.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}
