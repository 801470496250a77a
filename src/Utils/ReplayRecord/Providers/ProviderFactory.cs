/*
 * Selects the replay recorder implementation, returning a new Everyplay-backed provider on each
 * call.
 */
using Utils.ReplayRecord.Providers;
namespace Utils.ReplayRecord.Providers
{
    public class ProviderFactory
    {
        public ProviderFactory()
        {

        }

        public static IReplayRecorder Instantiate()
        {
            return new EveryPlayProvider();
        }
    }
}
