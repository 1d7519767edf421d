/*
 * Runs a function on Android's AsyncTask worker thread, with optional callbacks on the UI thread
 * before the work starts and with its result afterwards. Create an instance and call Execute, or
 * use RunInBackground to do both in one call.
 */
using System;
using Android.OS;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class AsyncTaskWrapper<TResult> : AsyncTask<object, object, TResult>
    {
        private readonly Func<TResult> _backgroundTask;
        private readonly Action _preExecute;
        private readonly Action<TResult> _postExecute;

        /// <summary>
        /// The static helper takes its steps in the order they run: pre-execute, background work,
        /// post-execute.
        /// </summary>
        public static void RunInBackground(Action preExecute, Func<TResult> backgroundTask, Action<TResult> postExecute)
        {
            var asyncTask = new AsyncTaskWrapper<TResult>(backgroundTask, preExecute, postExecute);
            asyncTask.Execute();
        }

        /// <summary>
        /// Only backgroundTask is required; null callbacks are simply skipped.
        /// </summary>
        public AsyncTaskWrapper(Func<TResult> backgroundTask, Action preExecute = null, Action<TResult> postExecute = null)
        {
            if (backgroundTask == null)
            {
                throw new ArgumentNullException("backgroundTask");
            }
            _backgroundTask = backgroundTask;
            _preExecute = preExecute;
            _postExecute = postExecute;
        }

        protected override void OnPreExecute()
        {
            if (_preExecute != null)
            {
                _preExecute();
            }
        }

        protected override void OnPostExecute(TResult result)
        {
            if (_postExecute != null)
            {
                _postExecute(result);
            }
        }

        /// <summary>
        /// Runs on the worker thread and ignores the parameters.
        /// </summary>
        protected override TResult RunInBackground(params object[] @params)
        {
            return _backgroundTask();
        }
    }
}
