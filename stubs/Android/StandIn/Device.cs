// Stand-in for the Android host: the device. It holds what Android would (the activity stack,
// open dialogs, toasts, snackbars, the action mode, requests to other apps, the device's folders
// and settings) and runs the activity lifecycle. The device program reads this registry to print
// the screen and calls its methods to act as the person and the system would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using SkiaSharp;

namespace Android.StandIn
{
    public static class Device
    {
        private static readonly object Gate = new object();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<Dialog> OpenDialogs = new List<Dialog>();
        private static readonly List<Toast> ShownToasts = new List<Toast>();
        private static readonly List<Android.Support.Design.Widget.Snackbar> ShownSnackbars = new List<Android.Support.Design.Widget.Snackbar>();
        private static readonly List<ExternalRequest> Requests = new List<ExternalRequest>();
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter, bool Local)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter, bool)>();
        private static readonly Queue<Action> Transitions = new Queue<Action>();
        private static readonly Android.Views.InputMethods.InputMethodManager InputMethods = new Android.Views.InputMethods.InputMethodManager();
        private static bool _running;
        private static int _backgroundWork;
        private static Application _application;
        private static string _packageName;

        /// <summary>
        /// The device's data folder: shared preferences, external storage (sdcard/) and whatever
        /// the device program puts there. Set before the app starts.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "android-stand-in");

        public static string ExternalStorageFolder => Path.Combine(DataFolder, "sdcard");

        public static float Density { get; set; } = 1f;

        public static int ScreenWidth { get; set; } = 1280;

        public static int ScreenHeight { get; set; } = 800;

        /// <summary>
        /// How many rows a recycler view shows from its first visible position.
        /// </summary>
        public static int VisibleRows { get; set; } = 20;

        public static bool Online { get; set; } = true;

        public static string AndroidId { get; set; } = "a0b1c2d3e4f50617";

        public static bool KeyboardShown { get; set; }

        /// <summary>
        /// The app's package name: the manifest's package attribute, unless set.
        /// </summary>
        public static string PackageName
        {
            get => _packageName ?? (string)ResourceTable.LoadXml("AndroidManifest.xml")?.Root.Attribute("package") ?? "app.stand.in";
            set => _packageName = value;
        }

        public static string VersionName => (string)ResourceTable.LoadXml("AndroidManifest.xml")?.Root.Attribute(ResourceTable.AndroidNs + "versionName") ?? "1.0";

        public static Application Application
        {
            get
            {
                lock (Gate)
                    return _application ?? (_application = new Application());
            }
            internal set
            {
                lock (Gate)
                    _application = value;
            }
        }

        public static ClipboardManager Clipboard { get; } = new ClipboardManager();

        /// <summary>
        /// The activities, bottom first; the last one shows.
        /// </summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Gate)
                    return Stack.ToList();
            }
        }

        public static Activity CurrentActivity
        {
            get
            {
                lock (Gate)
                    return Stack.LastOrDefault();
            }
        }

        /// <summary>
        /// The open dialogs, oldest first.
        /// </summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (Gate)
                    return OpenDialogs.ToList();
            }
        }

        public static IReadOnlyList<Toast> Toasts
        {
            get
            {
                lock (Gate)
                    return ShownToasts.ToList();
            }
        }

        public static IReadOnlyList<Android.Support.Design.Widget.Snackbar> Snackbars
        {
            get
            {
                lock (Gate)
                    return ShownSnackbars.ToList();
            }
        }

        public static ActionMode ActionMode { get; internal set; }

        /// <summary>
        /// Intents the app sent to other apps (camera, gallery, enabling Bluetooth), waiting for
        /// the device's answer.
        /// </summary>
        public static IReadOnlyList<ExternalRequest> ExternalRequests
        {
            get
            {
                lock (Gate)
                    return Requests.ToList();
            }
        }

        /// <summary>
        /// The barcode scanner's open scan, waiting for CompleteScan; null when none.
        /// </summary>
        public static TaskCompletionSource<ZXing.Result> PendingScan { get; internal set; }

        /// <summary>
        /// Work the stand-in runs off the UI thread (async tasks, list filters) still going.
        /// </summary>
        public static int BackgroundWork => Volatile.Read(ref _backgroundWork);

        /// <summary>
        /// Creates the app's Application class and runs its OnCreate.
        /// </summary>
        public static Application StartApplication(Type applicationType)
        {
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            return application;
        }

        /// <summary>
        /// Starts an activity as the launcher (or a link) does.
        /// </summary>
        public static void StartActivity(Intent intent)
        {
            StartActivity(intent, null, -1);
        }

        /// <summary>
        /// Takes toasts off the screen (they have been read).
        /// </summary>
        public static void ClearToasts()
        {
            lock (Gate)
                ShownToasts.Clear();
        }

        /// <summary>
        /// The Back key: it closes the keyboard (after the focused view's OnKeyPreIme), then
        /// cancels a cancelable dialog, ends the action mode, answers a pending request or scan
        /// with "cancelled", or goes to the top activity's OnBackPressed.
        /// </summary>
        public static void Back()
        {
            Run(() =>
            {
                var dialog = ShownDialogs.LastOrDefault();
                var window = dialog?.Window ?? CurrentActivity?.Window;
                var focused = window?.CurrentFocus;
                if (KeyboardShown && focused != null)
                {
                    if (!focused.OnKeyPreIme(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back))
                        && !focused.OnKeyPreIme(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back)))
                        KeyboardShown = false;
                    return;
                }
                if (PendingScan != null)
                {
                    CompleteScan(null);
                    return;
                }
                var request = ExternalRequests.LastOrDefault();
                if (request != null)
                {
                    request.Complete(Result.Canceled, null);
                    return;
                }
                if (dialog != null)
                {
                    if (dialog.Cancelable)
                        dialog.Cancel();
                    return;
                }
                if (ActionMode != null)
                {
                    ActionMode.Finish();
                    return;
                }
                CurrentActivity?.OnBackPressed();
            });
        }

        /// <summary>
        /// The action bar's Up (home) button of the top activity.
        /// </summary>
        public static void Up()
        {
            Run(() => CurrentActivity?.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, 0, "Up")));
        }

        /// <summary>
        /// Selects an item of the top activity's options menu or of the action mode's menu.
        /// </summary>
        public static void SelectMenuItem(IMenuItem item)
        {
            Run(() =>
            {
                if (!item.IsEnabled)
                    return;
                if (item is MenuItem menuItem)
                {
                    if (menuItem.ClickListener != null && menuItem.ClickListener.OnMenuItemClick(item))
                        return;
                    menuItem.ExpandActionView();
                }
                var mode = ActionMode;
                if (mode != null && Enumerable.Range(0, mode.Menu.Size()).Any(i => mode.Menu.GetItem(i) == item))
                    mode.Listener.OnActionItemClicked(mode, item);
                else
                    CurrentActivity?.OnOptionsItemSelected(item);
            });
        }

        /// <summary>
        /// Delivers a broadcast (e.g. a built-in scanner's barcode) to the receivers the app
        /// registered for its action.
        /// </summary>
        public static void SendBroadcast(Intent intent)
        {
            SendBroadcast(intent, false);
        }

        /// <summary>
        /// The camera answers the newest capture request: it writes a JPEG (the given file, or a
        /// picture it makes) to the request's output URI.
        /// </summary>
        public static bool TakePhoto(string sourceJpeg = null)
        {
            var request = ExternalRequests.LastOrDefault(r => r.Intent.Action == Android.Provider.MediaStore.ActionImageCapture);
            if (request == null)
                return false;
            var output = (Android.Net.Uri)request.Intent.Extras[Android.Provider.MediaStore.ExtraOutput];
            Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
            if (sourceJpeg != null)
            {
                File.Copy(sourceJpeg, output.Path, true);
            }
            else
            {
                using (var bitmap = new SKBitmap(640, 480))
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(new SKColor(90, 140, 90));
                    using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                    using (var stream = File.Create(output.Path))
                        data.SaveTo(stream);
                }
            }
            request.Complete(Result.Ok, null);
            return true;
        }

        /// <summary>
        /// The gallery answers the newest pick request with the given file.
        /// </summary>
        public static bool PickFile(string path)
        {
            var request = ExternalRequests.LastOrDefault(r => r.Intent.Action == Intent.ActionPick || r.Intent.Action == Intent.ActionChooser);
            if (request == null)
                return false;
            request.Complete(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
            return true;
        }

        /// <summary>
        /// The barcode scanner reads a text (null: the person cancelled the scan).
        /// </summary>
        public static bool CompleteScan(string text)
        {
            var scan = PendingScan;
            if (scan == null)
                return false;
            PendingScan = null;
            scan.TrySetResult(text == null ? null : new ZXing.Result(text));
            return true;
        }

        /// <summary>
        /// Fills in lists and pagers and tells global-layout listeners, for the top activity and
        /// the open dialogs, until nothing changes (the device calls it before reading the
        /// screen; it also runs after each activity transition).
        /// </summary>
        public static void Layout()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var roots = new List<View>();
                var top = CurrentActivity;
                if (top != null)
                    roots.Add(top.Window.DecorView);
                roots.AddRange(Dialogs.Select(d => d.Window.DecorView));
                var changed = false;
                foreach (var view in roots.SelectMany(Descendants))
                    changed |= view.Populate();
                foreach (var root in roots)
                    changed |= root.ObserverIfAny?.DispatchOnGlobalLayout() ?? false;
                if (!changed)
                    return;
            }
        }

        /// <summary>
        /// The open dialogs of the top activity; those of an activity below it are covered.
        /// </summary>
        public static IEnumerable<Dialog> ShownDialogs => Dialogs.Where(d => d.Context == CurrentActivity);

        /// <summary>
        /// The shown views with this id name in the window on top: the newest dialog, which
        /// covers the screen below it, or else the top activity; in tree order.
        /// </summary>
        public static IEnumerable<View> ShownViews(string idName)
        {
            var id = ResourceTable.GetId("id", idName);
            var root = ShownDialogs.LastOrDefault()?.Window.DecorView ?? CurrentActivity?.Window.DecorView;
            return root == null ? Enumerable.Empty<View>() : Descendants(root).Where(v => v.Id == id && v.IsShown);
        }

        /// <summary>
        /// A view and all views below it, in tree order.
        /// </summary>
        public static IEnumerable<View> Descendants(View view)
        {
            yield return view;
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Descendants(group.GetChildAt(i)))
                        yield return child;
                }
            }
        }

        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            Run(() =>
            {
                var top = CurrentActivity;
                if (intent.Component == null)
                {
                    if (caller == null)
                        throw new InvalidOperationException("No activity found to handle " + intent);
                    lock (Gate)
                        Requests.Add(new ExternalRequest(intent, caller, requestCode));
                    if (caller == top)
                        Hide(caller);
                    return;
                }
                var launchMode = intent.Component.GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().FirstOrDefault()?.LaunchMode ?? LaunchMode.Multiple;
                var existing = Activities.LastOrDefault(a => a.GetType() == intent.Component && !a.IsFinishing);
                var clearTop = intent.Flags.HasFlag(ActivityFlags.ClearTop) || launchMode == LaunchMode.SingleTask;
                if (existing != null && (clearTop || launchMode == LaunchMode.SingleTop && existing == top))
                {
                    foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                        Destroy(above);
                    if (launchMode != LaunchMode.Multiple || intent.Flags.HasFlag(ActivityFlags.SingleTop))
                    {
                        existing.PerformNewIntent(intent);
                        Show(existing);
                        return;
                    }
                    Destroy(existing);
                    top = CurrentActivity;
                }
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                if (requestCode >= 0)
                {
                    activity.ResultTo = caller;
                    activity.RequestCode = requestCode;
                }
                if (top != null && top.State == Activity.LifecycleState.Resumed)
                    top.PerformPause();
                lock (Gate)
                    Stack.Add(activity);
                activity.PerformCreate();
                if (activity.IsFinishing)
                    return;
                activity.PerformStart(false);
                activity.PerformResume();
                if (top != null && Stack.Contains(top) && top.State == Activity.LifecycleState.Started)
                    top.PerformStop();
            });
        }

        internal static void FinishActivity(Activity activity)
        {
            Run(() =>
            {
                if (!Activities.Contains(activity))
                    return;
                var wasTop = CurrentActivity == activity;
                Destroy(activity);
                var target = activity.ResultTo;
                if (target != null && Activities.Contains(target))
                    target.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                if (wasTop && CurrentActivity != null)
                    Show(CurrentActivity);
            });
        }

        internal static void CompleteRequest(ExternalRequest request, Result result, Intent data)
        {
            Run(() =>
            {
                lock (Gate)
                {
                    if (!Requests.Remove(request))
                        return;
                }
                if (!Activities.Contains(request.Caller))
                    return;
                request.Caller.PerformActivityResult(request.RequestCode, result, data);
                if (request.Caller == CurrentActivity)
                    Show(request.Caller);
            });
        }

        /// <summary>
        /// Runs lifecycle work one piece after another: work asked for while other work runs
        /// waits for it, as Android's transitions wait for the running callback to return. Then
        /// the screen is laid out.
        /// </summary>
        internal static void Run(Action action)
        {
            UiThread.Post(() =>
            {
                Transitions.Enqueue(action);
                if (_running)
                    return;
                _running = true;
                try
                {
                    while (Transitions.Count > 0)
                        Transitions.Dequeue()();
                }
                finally
                {
                    _running = false;
                }
                Layout();
            });
        }

        internal static void ShowToast(Toast toast)
        {
            lock (Gate)
                ShownToasts.Add(toast);
        }

        internal static void AddDialog(Dialog dialog)
        {
            KeyboardShown = false;
            lock (Gate)
                OpenDialogs.Add(dialog);
        }

        internal static void RemoveDialog(Dialog dialog)
        {
            lock (Gate)
                OpenDialogs.Remove(dialog);
        }

        internal static void AddSnackbar(Android.Support.Design.Widget.Snackbar snackbar)
        {
            lock (Gate)
                ShownSnackbars.Add(snackbar);
        }

        internal static void RemoveSnackbar(Android.Support.Design.Widget.Snackbar snackbar)
        {
            lock (Gate)
                ShownSnackbars.Remove(snackbar);
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter, bool local = false)
        {
            lock (Gate)
                Receivers.Add((context, receiver, filter, local));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Gate)
                Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        internal static void SendBroadcast(Intent intent, bool local)
        {
            Run(() =>
            {
                List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter, bool Local)> matching;
                lock (Gate)
                    matching = Receivers.Where(r => r.Local == local && r.Filter.Action == intent.Action).ToList();
                foreach (var registration in matching)
                    registration.Receiver.OnReceive(registration.Context, intent);
            });
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                case Context.InputMethodService:
                    return InputMethods;
                case Context.ClipboardService:
                    return Clipboard;
                default:
                    return null;
            }
        }

        internal static void BackgroundWorkStarted()
        {
            Interlocked.Increment(ref _backgroundWork);
        }

        internal static void BackgroundWorkEnded()
        {
            Interlocked.Decrement(ref _backgroundWork);
        }

        /// <summary>
        /// Runs work on a thread of the pool, counted as background work. An exception in it
        /// crashes the app on Android: it goes to the UI thread, where the device sees it.
        /// </summary>
        internal static void RunInBackground(Action work)
        {
            BackgroundWorkStarted();
            Task.Run(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    var captured = ExceptionDispatchInfo.Capture(e);
                    UiThread.Post(captured.Throw);
                }
                finally
                {
                    BackgroundWorkEnded();
                }
            });
        }

        private static void Hide(Activity activity)
        {
            KeyboardShown = false;
            if (activity.State == Activity.LifecycleState.Resumed)
                activity.PerformPause();
            if (activity.State == Activity.LifecycleState.Started)
                activity.PerformStop();
        }

        private static void Show(Activity activity)
        {
            if (activity.State == Activity.LifecycleState.Created)
                activity.PerformStart(true);
            if (activity.State == Activity.LifecycleState.Started)
                activity.PerformResume();
        }

        private static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            lock (Gate)
                Stack.Remove(activity);
            Hide(activity);
            activity.PerformDestroy();
            foreach (var dialog in Dialogs.Where(d => d.Context == activity))
                RemoveDialog(dialog);
            lock (Gate)
                Requests.RemoveAll(r => r.Caller == activity);
        }
    }

    /// <summary>
    /// An intent sent to another app (camera, gallery, Bluetooth settings); Complete answers it
    /// to the activity that sent it.
    /// </summary>
    public class ExternalRequest
    {
        internal ExternalRequest(Intent intent, Activity caller, int requestCode)
        {
            Intent = intent;
            Caller = caller;
            RequestCode = requestCode;
        }

        public Intent Intent { get; }
        public Activity Caller { get; }
        public int RequestCode { get; }

        public void Complete(Result result, Intent data)
        {
            Device.CompleteRequest(this, result, data);
        }
    }
}
