/// <summary>
/// UIText keys read through their names.
/// </summary>
public enum UI_Type
{
	UI_ETC_067,
	UI_ETC_074,
}
