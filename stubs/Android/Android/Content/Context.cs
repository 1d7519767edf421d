// Stand-in for the Android host: Context and its relatives (Android cannot be had here). The
// device's folders, services and installed "apps" (camera, gallery) are the device program's.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext => Device.Application;

        public Resources Resources => Resources.System;

        public PackageManager PackageManager => PackageManager.Instance;

        public string PackageName => Device.PackageName;

        public ContentResolver ContentResolver => ContentResolver.Instance;

        /// <summary>
        /// The device grants every permission the app asks for.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Device.ExternalStorageFolder, "Android", "data", PackageName, "files");
            if (type != null)
                path = Path.Combine(path, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            return Device.GetSystemService(name);
        }

        public virtual void StartActivity(Intent intent)
        {
            Device.StartActivity(intent, this as Android.App.Activity, -1);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.RegisterReceiver(this, receiver, filter);
            // Always null here; Android returns the current sticky broadcast matching the filter,
            // if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Device.UnregisterReceiver(receiver);
        }

        /// <summary>
        /// Both URI permission calls do nothing here, while Android grants or revokes the package's
        /// access to the URI.
        /// </summary>
        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        public void RevokeUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }
    }

    public partial class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x4000000,
    }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            // The context is ignored; the component is kept as the activity's type rather than as
            // a package and class name.
            Component = type;
        }

        public string Action { get; set; }

        /// <summary>
        /// The activity class the intent starts; null for an implicit intent (camera, gallery...).
        /// </summary>
        public Type Component { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public ActivityFlags Flags { get; private set; }

        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public static Intent CreateChooser(Intent target, string title)
        {
            var intent = new Intent(ActionChooser);
            intent.Extras[ExtraIntent] = target;
            intent.Extras["android.intent.extra.TITLE"] = title;
            return intent;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Android.Net.Uri value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return Extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public override string ToString()
        {
            return $"Intent {{ act={Action} cmp={Component?.FullName} dat={Data} }}";
        }

        public Intent PutExtra(string name, bool value)
        {
            Extras[name] = value;
            return this;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return Extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; }
        public string Text { get; }

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(label, text);
        }
    }

    /// <summary>
    /// The device's clipboard: what the app copies stays here for the device to read.
    /// </summary>
    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
    }

    /// <summary>
    /// Opens content the app is handed (a picked gallery file) from the device's files.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            // Opens the URI's path as a local file whatever the scheme, unlike Android, which
            // resolves content URIs through their provider.
            return File.OpenRead(uri.Path);
        }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    /// <summary>
    /// The app's own package (name and version from the manifest the app ships) and the device's
    /// camera app.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are ignored, so any name gives the app's version, whereas
            // Android throws NameNotFoundException for a package that is not installed.
            return new PackageInfo { PackageName = packageName, VersionName = Device.VersionName };
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var result = new List<ResolveInfo>();
            // Only the image-capture action finds an activity (one camera package); any other
            // intent gives an empty list, unlike Android, which matches every installed activity
            // whose filter fits.
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
                result.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = "com.android.camera" } });
            return result;
        }
    }
}
