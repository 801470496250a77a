namespace Utils.GamesService
{
	// Indexes Options' games service logos, in this order.
	public enum GamesServicePlatform
	{
		Dummy,
		GooglePlayGames,
		GameCenter
	}
}
