/*
 * Runs plain Actions through Android's AsyncTask: the optional pre action runs on the UI thread
 * first, the background action on a worker thread, and the optional post action on the UI thread
 * after the background action finishes.
 */
using System;
using Android.OS;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public class AsyncTaskWrapper : AsyncTask<object, object, object>
    {
        private readonly Action _backgroundTask;
        private readonly Action _preExecute;
        private readonly Action _postExecute;

        /// <summary>
        /// Fire-and-forget shortcut with no pre or post action.
        /// </summary>
        public static void RunInBackground(Action action)
        {
            new AsyncTaskWrapper(action).Execute();
        }

        public AsyncTaskWrapper(Action backgroundTask, Action preExecute = null, Action postExecute = null)
        {
            if (backgroundTask == null)
                throw new ArgumentNullException("backgroundTask");
            this._backgroundTask = backgroundTask;
            this._preExecute = preExecute;
            this._postExecute = postExecute;
        }

        protected override void OnPreExecute()
        {
            if (_preExecute != null)
                _preExecute();
        }

        protected override void OnPostExecute(object result)
        {
            if (_postExecute != null)
                _postExecute();
        }

        /// <summary>
        /// Returns null because the post action takes no result.
        /// </summary>
        protected override object RunInBackground(params object[] @params)
        {
            _backgroundTask();
            return null;
        }
    }
}
