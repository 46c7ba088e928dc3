// Stand-in for NGUI (outside code): UIAtlas, the sprite sheet a UISprite names its sprites in. Written
// from the callers: they load it with Resources.Load(path, typeof(UIAtlas)) and read its name.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
