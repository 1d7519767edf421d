// Stand-in for the Android host: preferences and the preference screen, built from the app's
// xml/preferences.xml. Values live in the default shared preferences; the device acts on a
// preference with PerformClick (a plain preference or a check box) or by setting Text / Value
// (edit-text and list preferences), which stores the value as Android's dialogs do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return SharedPreferences.Open(Path.Combine(Device.DataFolder, "shared_prefs", Device.PackageName + "_preferences.xml"));
        }
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context)
        {
            Context = context;
        }

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public Context Context { get; }

        public string Key { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        public bool Enabled { get; set; } = true;

        internal string DefaultValue { get; set; }

        protected ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        /// <summary>
        /// The device's tap on the preference.
        /// </summary>
        public virtual void PerformClick()
        {
            if (Enabled)
                PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(this, true));
        }

        internal virtual void ReadAttributes(XElement element)
        {
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(Preference preference, bool handled)
            {
                Preference = preference;
                Handled = handled;
            }

            public Preference Preference { get; }
            public bool Handled { get; set; }
        }
    }

    public class PreferenceGroup : Preference
    {
        public PreferenceGroup(Context context) : base(context)
        {
        }

        public List<Preference> Preferences { get; } = new List<Preference>();
    }

    public class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context) : base(context)
        {
        }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context) : base(context)
        {
        }
    }

    public class EditTextPreference : Preference
    {
        public EditTextPreference(Context context) : base(context)
        {
        }

        /// <summary>
        /// The stored text; setting it stores it (as the preference's dialog does on OK).
        /// </summary>
        public string Text
        {
            // Reads storage on every get and falls back to the declared default without storing
            // it, as Value and Checked below also do; Android persists a declared default when the
            // preference is first set up, so Contains stays false here until a value is set.
            get => SharedPreferences.GetString(Key, DefaultValue);
            set => SharedPreferences.Edit().PutString(Key, value).Commit();
        }
    }

    public class ListPreference : Preference
    {
        public ListPreference(Context context) : base(context)
        {
        }

        public string[] Entries { get; private set; } = new string[0];

        public string[] EntryValues { get; private set; } = new string[0];

        public string Value
        {
            get => SharedPreferences.GetString(Key, DefaultValue);
            set => SharedPreferences.Edit().PutString(Key, value).Commit();
        }

        internal override void ReadAttributes(XElement element)
        {
            var entries = (string)element.Attribute(ResourceTable.AndroidNs + "entries");
            if (entries != null)
                Entries = Resources.System.GetTextArray(ResourceTable.GetIdOfReference(entries));
            var values = (string)element.Attribute(ResourceTable.AndroidNs + "entryValues");
            if (values != null)
                EntryValues = Resources.System.GetTextArray(ResourceTable.GetIdOfReference(values));
        }
    }

    public class CheckBoxPreference : Preference
    {
        public CheckBoxPreference(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => SharedPreferences.GetBoolean(Key, DefaultValue == "true");
            set => SharedPreferences.Edit().PutBoolean(Key, value).Commit();
        }

        /// <summary>
        /// A tap flips the box.
        /// </summary>
        public override void PerformClick()
        {
            if (!Enabled)
                return;
            Checked = !Checked;
            base.PerformClick();
        }
    }

    public class SwitchPreference : CheckBoxPreference
    {
        public SwitchPreference(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// A fragment showing the preferences of an XML resource (its view lists nothing; the device
    /// reads PreferenceScreen).
    /// </summary>
    public class PreferenceFragment : Android.App.Fragment
    {
        public PreferenceScreen PreferenceScreen { get; private set; }

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var root = ResourceTable.LoadXml(preferencesResId, "xml").Root;
            // Replaces any screen from an earlier call; Android adds the inflated preferences to
            // the current hierarchy instead.
            PreferenceScreen = (PreferenceScreen)Create(root) ?? new PreferenceScreen(Activity);
        }

        public Preference FindPreference(Java.Lang.ICharSequence key)
        {
            return All(PreferenceScreen).FirstOrDefault(p => p.Key == key.ToString());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return new LinearLayout(Activity) { Orientation = Orientation.Vertical };
        }

        /// <summary>
        /// Every preference of a group, depth first.
        /// </summary>
        public static IEnumerable<Preference> All(PreferenceGroup group)
        {
            if (group == null)
                yield break;
            foreach (var preference in group.Preferences)
            {
                yield return preference;
                if (preference is PreferenceGroup inner)
                {
                    foreach (var nested in All(inner))
                        yield return nested;
                }
            }
        }

        private Preference Create(XElement element)
        {
            var name = element.Name.LocalName;
            var type = typeof(Preference).Assembly.GetType("Android.Preferences." + name)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown preference element " + name);
            // Built with the context alone; Android's inflater calls the two-argument constructor
            // that also takes the XML attributes.
            var preference = (Preference)Activator.CreateInstance(type, Activity);
            var android = ResourceTable.AndroidNs;
            preference.Key = (string)element.Attribute(android + "key");
            preference.Title = Resources.Text((string)element.Attribute(android + "title"));
            preference.Summary = Resources.Text((string)element.Attribute(android + "summary"));
            preference.DefaultValue = Resources.Text((string)element.Attribute(android + "defaultValue"));
            preference.Enabled = (string)element.Attribute(android + "enabled") != "false";
            preference.ReadAttributes(element);
            if (preference is PreferenceGroup group)
                group.Preferences.AddRange(element.Elements().Select(Create));
            return preference;
        }
    }
}
