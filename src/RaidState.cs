/// <summary>
/// State of a guild raid boss as the server sends it in RaidBoss.raid.state.
/// </summary>
public enum RaidState
{
	NONE = 0,
	ACTIVE,
}
