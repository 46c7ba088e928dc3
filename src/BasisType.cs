/// <summary>
/// Contents kinds an event applies to (the SubTypeID of a SHOP_EVENT.CONTENTS event).
/// </summary>
public enum BasisType
{
	RAID = 1,
}
