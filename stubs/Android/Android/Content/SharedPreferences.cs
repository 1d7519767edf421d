// Stand-in for the Android host: shared preferences, persisted as Android does, as an XML file in
// the device's data folder (shared_prefs/<package>_preferences.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.OS;

namespace Android.Content
{
    public interface ISharedPreferences : IDisposable
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        void Apply();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Files = new Dictionary<string, SharedPreferences>();
        private readonly string _path;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Listeners stay strongly referenced here until unregistered, while Android keeps only
        /// weak references to them, so a listener nothing else holds can stop being called there.
        /// </summary>
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        private SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                var name = (string)element.Attribute("name");
                // Only boolean and string elements are understood; any other element Android
                // writes, such as int or long, is loaded as the element's text, which Android
                // leaves empty for those types.
                if (element.Name.LocalName == "boolean")
                    _values[name] = (bool)element.Attribute("value");
                else
                    _values[name] = element.Value;
            }
        }

        internal static SharedPreferences Open(string path)
        {
            lock (Files)
            {
                if (!Files.TryGetValue(path, out var preferences))
                    Files[path] = preferences = new SharedPreferences(path);
                return preferences;
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
                return _values.ContainsKey(key);
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var value) ? (bool)value : defValue;
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var value) ? (string)value : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(listener))
                    _listeners.Add(listener);
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_listeners)
                _listeners.Remove(listener);
        }

        private void Write(Dictionary<string, object> changes)
        {
            var changed = new List<string>();
            lock (_values)
            {
                foreach (var change in changes)
                {
                    _values.TryGetValue(change.Key, out var old);
                    if (change.Value == null)
                        _values.Remove(change.Key);
                    else
                        _values[change.Key] = change.Value;
                    if (!Equals(old, change.Value))
                        changed.Add(change.Key);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                var root = new XElement("map", _values.OrderBy(v => v.Key).Select(v => v.Value is bool b
                    ? new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", b ? "true" : "false"))
                    : new XElement("string", new XAttribute("name", v.Key), (string)v.Value)));
                new XDocument(root).Save(_path);
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] listeners;
            lock (_listeners)
                listeners = _listeners.ToArray();
            if (listeners.Length == 0 || changed.Count == 0)
                return;
            // Android tells the listeners on the UI thread.
            UiThread.Post(() =>
            {
                foreach (var key in changed)
                    foreach (var listener in listeners)
                        listener.OnSharedPreferenceChanged(this, key);
            });
        }

        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes[key] = null;
                return this;
            }

            public bool Commit()
            {
                _owner.Write(_changes);
                _changes.Clear();
                // Always true, and the save runs synchronously; on Android a failed write makes
                // Commit return false, whereas here an exception from saving propagates out of
                // Write.
                return true;
            }

            public void Apply()
            {
                // Writes the file at once on the calling thread, while Android's Apply updates
                // memory and then writes to disk in the background.
                Commit();
            }
        }
    }
}
