/// <summary>
/// Progress of a dungeon run as the server keeps it in Dungeon.State; 0 means not started.
/// </summary>
public enum EDungeonState
{
	None = 0,
	Progress,
	PassedWMidBoss,
	PassedNotBoss,
	LastBossClear,
}
