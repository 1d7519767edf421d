// Stand-in for the Android host: the application object and the attributes Android reads from
// the app's classes (the device program reads them to start the app).
using System;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.StandIn;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application()
        {
            Device.Application = this;
        }

        /// <summary>
        /// The Java reference and ownership arguments are ignored here, so this only registers the
        /// object as the device's application, unlike Android, where this constructor wraps an
        /// existing Java object.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        public static Context Context => Device.Application;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }
}
