/*
 * Shared INotifyDisposed whose NotifyDisposed does nothing; the private constructor makes Instance
 * the only object.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public class NullNotifyDisposed : INotifyDisposed
    {
        public static INotifyDisposed Instance = new NullNotifyDisposed();

        private NullNotifyDisposed()
        {
        }

        public void NotifyDisposed()
        {
        }
    }
}
