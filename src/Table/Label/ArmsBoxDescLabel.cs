namespace Table.Label
{
	/// <summary>
	/// Column positions of a Table.Sheet.ArmsBoxDesc row: the columns in the order the sheet reads them,
	/// leaving out the ones it reads by number.
	/// </summary>
	public enum ArmsBoxDescLabel
	{
		idx = 0,
		BoxID = 1,
		BoxLv = 2,
		BoxLvBonus = 3,
		Name = 4,
		DisplaySequence = 5,
		OpenDisplayType = 6,
		DisplayType = 7,
		Total = 8,
		ItemAtlas = 9,
		Icon_Sprite = 13,
		Open_Icon_Sprite = 14,
		Small_Icon_Sprite = 15,
		Small_Open_Icon_Sprite = 16,
		Icon_Sprite_position = 17,
		IconBackBgColor = 18,
		IconInBgColor = 19,
		FocusEffectColor = 20,
		CircleEffectColor = 21,
		InfoColor = 22,
	}
}
