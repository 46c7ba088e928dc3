/// <summary>
/// Type of a Shop table row; INSTANT_TIME is the row the Goodnight alarm in MainPanel looks up.
/// </summary>
public enum StoreType
{
	INSTANT_TIME,
}
