namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.ArmsLvUp row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum ArmsLvUpLabel
	{
		Grade = 0,
		ValueInc_per_Lv = 1,
	}
}
