// Stand-in for the Android host: Context and Intent, the parts the app calls (Android cannot be had here).
using System.Collections.Generic;
using Android.Content.PM;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        /// <summary>
        /// The device grants every permission the app asks for.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }
    }

    public partial class ContextWrapper : Context
    {
    }

    public partial class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
