namespace Utils.GamesService.Providers
{
    public class ProviderFactory
    {
        public ProviderFactory() {}

        /// <summary>
        /// Returns a new GPGSProvider on every call; the other providers are never chosen here.
        /// </summary>
        public static IGamesService Instantiate ()
        {
            return new GPGSProvider();
        }
    }
}
