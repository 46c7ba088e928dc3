namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.Buff row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum BuffLabel
	{
		SeqNo = 0,
		Index = 1,
		Type = 2,
		When = 3,
		Target = 4,
		Stat_Type = 5,
		Apply_Calc = 6,
		Apply_Value = 7,
		Apply_Time = 8,
		Apply_Level = 9,
		Period = 10,
		Buff_Group = 11,
		Trigger = 12,
		Trigger_Value = 13,
		Overlap = 14,
		Fill_Color = 15,
		Fill_Alpha = 16,
		Effect = 17,
		Icon = 18,
	}
}
