namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.Billing row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum BillingLabel
	{
		ProductID = 0,
		Product_Name = 1,
		ProductCode = 2,
		Google = 3,
		Apple = 4,
		OneStore = 5,
		Google_adjust = 6,
		Apple_adjust = 7,
		OneStore_adjust = 8,
		Description = 9,
		GoodsType = 10,
		ArmsBoxID = 12,
		Product_Price = 13,
		SeriesID = 14,
		Series_Sequence = 15,
		Series_Condition = 16,
		Tab = 17,
		Sorting = 18,
		Sale_Type = 19,
		Sale_period = 20,
		Sale_Start = 21,
		Sale_End = 22,
		Sale_Condition = 23,
		Condition_Par = 24,
		Condition_Reborn = 25,
		Condition_Stage = 26,
		Condition_AccLv_Min = 27,
		Condition_AccLv_Max = 28,
	}
}
