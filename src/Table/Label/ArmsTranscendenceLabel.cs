namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.ArmsTranscendence row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum ArmsTranscendenceLabel
	{
		Grade = 0,
	}
}
