using UnityEngine;
using TBL.Data;

/// <summary>
/// Shop tab of the boxes sold for raid points; it works like the PvP tab on its own rows.
/// </summary>
public class RaidShopList : PvPShopList
{
    public RaidShopList(GameObject parent) : base(parent)
    {
    }

    protected override bool IsListed(CArmsShop row)
    {
        return (App.Enum.ASSET)row.SellType == App.Enum.ASSET.RAID_POINT;
    }
}
