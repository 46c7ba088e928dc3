/// <summary>
/// The tab the shop panel opens on; 2 is the diamond (cash) shop, as the other callers pass it.
/// </summary>
public enum ShopMode
{
	BUY_DIAMOND = 2,
}
