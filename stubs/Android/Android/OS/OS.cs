// Stand-in for the Android host: bundles, the external storage folder, window tokens and the UI
// thread's handler (Android cannot be had here).
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value as string : null;
        }

        public void PutInt(string key, int value)
        {
            _values[key] = value;
        }

        public int GetInt(string key)
        {
            return _values.TryGetValue(key, out var value) && value is int number ? number : 0;
        }

        public void PutBoolean(string key, bool value)
        {
            _values[key] = value;
        }

        public bool GetBoolean(string key)
        {
            return _values.TryGetValue(key, out var value) && value is bool b && b;
        }

        public void PutStringArray(string key, string[] value)
        {
            _values[key] = value;
        }

        public string[] GetStringArray(string key)
        {
            return _values.TryGetValue(key, out var value) ? value as string[] : null;
        }
    }

    public static class Environment
    {
        /// <summary>
        /// The device's external storage: a folder under its data folder.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.ExternalStorageFolder);
    }

    public interface IBinder
    {
    }

    /// <summary>
    /// Posts work to the UI thread, as a Handler made on the main looper does.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        public bool Post(Action action)
        {
            UiThread.Post(action);
            return true;
        }
    }
}
