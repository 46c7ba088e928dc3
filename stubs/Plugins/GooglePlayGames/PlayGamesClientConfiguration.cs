// Stand-in for the Google Play Games plugin (sign-in and achievements service),
// GooglePlayGames.BasicApi: PlayGamesClientConfiguration and its Builder; the configuration holds
// nothing.
namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}
