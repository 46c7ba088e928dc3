namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.ArmsShop row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum ArmsShopLabel
	{
		Index = 0,
		Name = 1,
		Desc = 2,
		Desc_Icon = 3,
		ShopType = 4,
		Sort = 5,
		Type = 6,
		TypeOption = 7,
		BoxID = 8,
		SellType = 9,
		Price = 10,
		Char_Condition = 11,
	}
}
