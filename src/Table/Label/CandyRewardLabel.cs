namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.CandyReward row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum CandyRewardLabel
	{
		Index = 0,
		Epic = 1,
		Legendry = 2,
		Artifact = 3,
	}
}
