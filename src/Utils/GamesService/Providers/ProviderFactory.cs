namespace Utils.GamesService.Providers
{
    public class ProviderFactory
    {
        public ProviderFactory() {}

        /// <summary>
        /// Returns a new GPGSProvider on every call on Android, a new DummyProvider elsewhere; GCProvider
        /// is never chosen here.
        /// </summary>
        public static IGamesService Instantiate ()
        {
#if UNITY_ANDROID
            return new GPGSProvider();
#else
            return new DummyProvider();
#endif
        }
    }
}
