// Stand-in for the Android host: the support library's context helpers (colours, file provider,
// local broadcasts) and the drawer layout.
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id)
        {
            return context.Resources.GetColor(id).ToArgb();
        }
    }

    public static class FileProvider
    {
        /// <summary>
        /// A content URI for an app file; its Path is the file's path, where the camera writes.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.ForContent(authority, file.AbsolutePath);
        }
    }

    /// <summary>
    /// Broadcasts inside the app: a sent intent reaches the receivers registered here for its
    /// action.
    /// </summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        private static readonly LocalBroadcastManager Instance = new LocalBroadcastManager();

        public static LocalBroadcastManager GetInstance(Context context)
        {
            return Instance;
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.RegisterReceiver(Device.Application, receiver, filter, true);
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Device.UnregisterReceiver(receiver);
        }

        public bool SendBroadcast(Intent intent)
        {
            Device.SendBroadcast(intent, true);
            return true;
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>
    /// A layout with drawers; the device opens and closes them as the person would swipe.
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public bool IsOpen { get; private set; }

        public void OpenDrawer(int gravity)
        {
            IsOpen = true;
        }

        public void CloseDrawers()
        {
            IsOpen = false;
        }
    }
}
