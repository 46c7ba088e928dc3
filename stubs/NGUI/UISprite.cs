// Stand-in for NGUI (outside code): UISprite, a sprite picked by name from an atlas. Written from the
// callers: it keeps the atlas and the sprite name.
public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}
