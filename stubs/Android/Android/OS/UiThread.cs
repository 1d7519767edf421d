// Stand-in for the Android host: the one UI thread. The device program owns it and installs its
// SynchronizationContext; without one, posted work runs at once on the caller's thread.
using System;
using System.Threading;

namespace Android.OS
{
    public static class UiThread
    {
        public static SynchronizationContext Context { get; set; }

        public static void Post(Action action)
        {
            var context = Context;
            if (context == null || SynchronizationContext.Current == context)
                action();
            else
                context.Post(_ => action(), null);
        }
    }
}
