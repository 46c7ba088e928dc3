namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.Candy_Sum_Reward row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum Candy_Sum_RewardLabel
	{
		ID = 0,
		Candy_ID = 1,
		Candy_Sum = 2,
	}
}
