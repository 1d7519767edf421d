// Stand-in for the Android host: AsyncTask runs its background part on the thread pool and its
// pre and post parts on the UI thread (Android cannot be had here).
using System;
using Android.StandIn;

namespace Android.OS
{
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        public bool IsCancelled { get; private set; }

        public bool Cancel(bool mayInterruptIfRunning)
        {
            IsCancelled = true;
            return true;
        }

        protected virtual void OnPreExecute()
        {
        }

        protected virtual void OnPostExecute(TResult result)
        {
        }

        protected abstract TResult RunInBackground(params TParams[] @params);

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            OnPreExecute();
            Device.RunInBackground(() =>
            {
                var result = RunInBackground(@params);
                if (!IsCancelled)
                    UiThread.Post(() => OnPostExecute(result));
            });
            return this;
        }
    }
}
