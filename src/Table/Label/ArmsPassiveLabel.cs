namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.ArmsPassive row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum ArmsPassiveLabel
	{
		ID = 0,
		armIdx = 1,
		OpenLevel = 2,
		Type = 3,
		Target = 4,
		EquipPossess = 5,
	}
}
