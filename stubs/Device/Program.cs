// Stand-in for the Android device: the device program. It starts the app as Android would (the
// [Application] class's OnCreate, then the MainLauncher activity, or for a typed link the activity
// whose [IntentFilter] matches it) and lets a person use the screens by commands typed one a line
// on standard input; after each command it prints the screen. The device's data (the app's files
// folder, external storage, shared preferences) lives in the folder given on the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace DeviceProgram
{
    public static class Program
    {
        public const string EndOfScreen = "----";

        private const string Usage = "usage: Device DATA-FOLDER [--pref KEY=VALUE]... [--open URL]";

        private const string Commands = "commands: tap ID | type ID TEXT | check ID | row ID N | longtap ID [N] | swipe ID N | menu ITEM | back | up | dialog BUTTON|N | date YYYY-MM-DD | open URL | scan TEXT | broadcast ACTION EXTRA TEXT | snackbar | photo | pick FILE | bt-pair NAME MAC | bt TEXT | bt-lost | bt-off | bt-on | wait | quit";

        private static UiLoop _ui;

        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0].StartsWith("-"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var dataFolder = Path.GetFullPath(args[0]);
            var preferences = new List<string>();
            string link = null;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--pref" && i + 1 < args.Length)
                    preferences.Add(args[++i]);
                else if (args[i] == "--open" && i + 1 < args.Length)
                    link = args[++i];
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            Start(dataFolder, preferences, link);
            Print();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit")
                    break;
                Console.WriteLine("> " + line);
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
                }
                Print();
            }
            return 0;
        }

        /// <summary>
        /// Boots the device: its folders (the app's files folder is the Personal folder, which
        /// .NET finds as Documents under HOME), the UI thread, the preferences given, then the
        /// app as the launcher starts it.
        /// </summary>
        private static void Start(string dataFolder, List<string> preferences, string link)
        {
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", dataFolder);
            Device.DataFolder = dataFolder;
            _ui = new UiLoop();
            UiThread.Context = _ui;

            var app = Assembly.Load("QuaviNor.Droid");
            using (var editor = PreferenceManager.GetDefaultSharedPreferences(null).Edit())
            {
                foreach (var preference in preferences)
                {
                    var parts = preference.Split('=', 2);
                    editor.PutString(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
                }
                editor.Commit();
            }

            var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            _ui.Send(_ => Device.StartApplication(applicationType), null);
            if (link != null)
            {
                Open(link);
                return;
            }
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            _ui.Send(_ => Device.StartActivity(new Intent(Application.Context, launcher)), null);
        }

        private static void Execute(string line)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "tap":
                    OnUi(() => Tap(rest));
                    break;
                case "type":
                    var typed = rest.Split(' ', 2);
                    OnUi(() => Type(typed[0], typed.Length > 1 ? typed[1] : string.Empty));
                    break;
                case "check":
                    OnUi(() => Check(rest));
                    break;
                case "row":
                    var row = rest.Split(' ');
                    OnUi(() => Row(row[0], int.Parse(row[1]), false));
                    break;
                case "longtap":
                    var longTap = rest.Split(' ');
                    OnUi(() =>
                    {
                        if (longTap.Length > 1)
                            Row(longTap[0], int.Parse(longTap[1]), true);
                        else
                            Require(longTap[0]).LongTap();
                    });
                    break;
                case "swipe":
                    var swipe = rest.Split(' ');
                    OnUi(() => Swipe(swipe[0], int.Parse(swipe[1])));
                    break;
                case "menu":
                    if (Device.ShownDialogs.Any())
                        throw new InvalidOperationException("a dialog covers the menu");
                    OnUi(() => Device.SelectMenuItem(FindMenuItem(rest)));
                    break;
                case "back":
                    Device.Back();
                    break;
                case "up":
                    Device.Up();
                    break;
                case "dialog":
                    OnUi(() => AnswerDialog(rest));
                    break;
                case "date":
                    var date = DateTime.ParseExact(rest, "yyyy-MM-dd", null);
                    OnUi(() => LastDialog<DatePickerDialog>().UpdateDate(date.Year, date.Month - 1, date.Day));
                    break;
                case "open":
                    Open(rest);
                    break;
                case "scan":
                    if (!Device.CompleteScan(rest))
                        throw new InvalidOperationException("the scanner is not open");
                    break;
                case "broadcast":
                    var broadcast = rest.Split(' ', 3);
                    var intent = new Intent(broadcast[0]);
                    intent.PutExtra(broadcast[1], broadcast.Length > 2 ? broadcast[2] : string.Empty);
                    Device.SendBroadcast(intent);
                    break;
                case "photo":
                    if (!Device.TakePhoto())
                        throw new InvalidOperationException("no app asked for a photo");
                    break;
                case "pick":
                    if (!Device.PickFile(Path.GetFullPath(rest)))
                        throw new InvalidOperationException("no app asked for a picture");
                    break;
                case "snackbar":
                    OnUi(() => (Device.Snackbars.LastOrDefault(b => b.ActionText != null) ?? throw new InvalidOperationException("no snackbar with an action")).PerformAction());
                    break;
                case "bt-pair":
                    var pair = rest.Split(' ');
                    BluetoothAdapter.DefaultAdapter.Pair(pair[0], pair[1]);
                    break;
                case "bt":
                    if (!BluetoothComponent.BluetoothDeviceConnector.SendLine(rest))
                        throw new InvalidOperationException("no Bluetooth connection");
                    break;
                case "bt-off":
                    BluetoothAdapter.DefaultAdapter.IsEnabled = false;
                    BluetoothComponent.BluetoothDeviceConnector.DisconnectAll("Bluetooth is off");
                    break;
                case "bt-lost":
                    BluetoothComponent.BluetoothDeviceConnector.DisconnectAll("Connection lost");
                    break;
                case "bt-on":
                    BluetoothAdapter.DefaultAdapter.IsEnabled = true;
                    break;
                case "wait":
                    Settle(TimeSpan.FromSeconds(30), 50, TimeSpan.FromSeconds(30));
                    break;
                default:
                    throw new InvalidOperationException(Commands);
            }
        }

        private static void Open(string link)
        {
            var uri = new Uri(link);
            var app = Assembly.Load("QuaviNor.Droid");
            // The stub compares only the action, the scheme and the host, and compares scheme and
            // host ignoring case. The first matching type wins. Android instead matches scheme and
            // host case-sensitively and also checks the filter's categories and paths. When
            // several activities match, Android asks the person to choose.
            var target = app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(Intent.ActionView)
                && string.Equals(f.DataScheme, uri.Scheme, StringComparison.OrdinalIgnoreCase)
                && (f.DataHost == null || string.Equals(f.DataHost, uri.Host, StringComparison.OrdinalIgnoreCase))));
            if (target == null)
                throw new InvalidOperationException("no activity of the app opens " + link);
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            intent.Component = target;
            OnUi(() => Device.StartActivity(intent));
        }

        private static void Tap(string name)
        {
            var view = FindView(name);
            if (view != null)
            {
                view.Tap();
                return;
            }
            RequirePreference(name).PerformClick();
        }

        private static void Type(string name, string text)
        {
            var view = FindView(name) ?? FindActionView(name);
            if (view == null)
            {
                var preference = RequirePreference(name);
                // Setting Text here, or Value for a list just below, changes the preference
                // without asking its change listener first. On Android, a value chosen in the
                // preference's dialog goes to that listener, which can refuse it.
                if (preference is EditTextPreference editText)
                    editText.Text = text;
                else if (preference is ListPreference list)
                    list.Value = text;
                else
                    throw new InvalidOperationException(name + " takes no text");
                return;
            }
            if (view is Android.Support.V7.Widget.SearchView search)
            {
                search.SetQuery(text, true);
                return;
            }
            var field = view as TextView ?? throw new InvalidOperationException(name + " takes no text");
            field.Tap();
            field.Text = text;
            // After each typed text, the stub fires the editor action with the field's IME option,
            // as if the keyboard's action key were pressed. On a device, typing alone does not
            // fire it.
            field.OnEditorAction(field.ImeOptions);
        }

        private static void Check(string name)
        {
            var view = FindView(name);
            if (view is CompoundButton button)
            {
                button.Tap();
                return;
            }
            if (view != null)
                throw new InvalidOperationException(name + " is not a check box");
            // The stub flips the checked state directly. On Android, a click on a
            // CheckBoxPreference first asks its change listener, which can refuse the new state,
            // and also reaches the preference's click listener. This skips both.
            if (RequirePreference(name) is CheckBoxPreference twoState)
                twoState.Checked = !twoState.Checked;
            else
                throw new InvalidOperationException(name + " is not a check box");
        }

        private static void Row(string name, int position, bool longTap)
        {
            var view = Require(name);
            if (view is AbsListView list)
            {
                if (longTap)
                    list.PerformItemLongClick(position);
                else
                    list.PerformItemClick(list.GetChildAt(position), position, position);
                return;
            }
            var recycler = view as Android.Support.V7.Widget.RecyclerView ?? throw new InvalidOperationException(name + " has no rows");
            recycler.SwipeTo(position);
            Device.Layout();
            var rowView = recycler.FindViewByPosition(position) ?? throw new InvalidOperationException("no row " + position);
            if (longTap)
                rowView.LongTap();
            else
                rowView.Tap();
        }

        private static void Swipe(string name, int position)
        {
            var view = Require(name);
            if (view is Android.Support.V4.View.ViewPager pager)
                pager.SwipeTo(position);
            else if (view is Android.Support.V7.Widget.RecyclerView recycler)
                recycler.SwipeTo(position);
            else
                throw new InvalidOperationException(name + " does not scroll");
        }

        /// <summary>
        /// The action view (such as a search box) of an options menu item, expanded as a tap on
        /// the item does.
        /// </summary>
        private static View FindActionView(string name)
        {
            var item = Device.CurrentActivity?.OptionsMenu is IMenu menu ? Enumerable.Range(0, menu.Size()).Select(menu.GetItem).FirstOrDefault(i => ResourceTable.IdName(i.ItemId) == name) : null;
            if (item?.ActionView == null)
                return null;
            (item as MenuItem)?.ExpandActionView();
            return item.ActionView;
        }

        private static IMenuItem FindMenuItem(string name)
        {
            var menus = new List<IMenu>();
            if (Device.ActionMode != null)
                menus.Add(Device.ActionMode.Menu);
            if (Device.CurrentActivity != null)
                menus.Add(Device.CurrentActivity.OptionsMenu);
            foreach (var menu in menus)
            {
                for (int i = 0; i < menu.Size(); i++)
                {
                    var item = menu.GetItem(i);
                    if (item.IsVisible && (ResourceTable.IdName(item.ItemId) == name || item.ItemId.ToString() == name || string.Equals(item.TitleFormatted?.ToString(), name, StringComparison.OrdinalIgnoreCase)))
                        return item;
                }
            }
            throw new InvalidOperationException("no menu item " + name);
        }

        private static void AnswerDialog(string answer)
        {
            var dialog = LastDialog<AlertDialog>();
            if (int.TryParse(answer, out var item))
            {
                dialog.ClickItem(item);
                return;
            }
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Text, answer, StringComparison.OrdinalIgnoreCase));
            if (button == null && Enum.TryParse<DialogButtonType>(answer, true, out var which))
                button = dialog.GetButton((int)which);
            (button ?? throw new InvalidOperationException("the dialog has no button " + answer)).PerformClick();
        }

        private static T LastDialog<T>() where T : Dialog
        {
            return Device.ShownDialogs.OfType<T>().LastOrDefault() ?? throw new InvalidOperationException("no such dialog open");
        }

        private static View Require(string name)
        {
            return FindView(name) ?? throw new InvalidOperationException("no view " + name + " on the screen");
        }

        /// <summary>
        /// A shown view by its id name; ID@N is the N-th shown view with that id (from 0, in
        /// screen order) and ID/N/M... names a view without an id by the child positions below
        /// a view with one (e.g. llSearchHolder/0).
        /// </summary>
        private static View FindView(string name)
        {
            var path = name.Split('/');
            var nth = path[0].Split('@');
            var view = Device.ShownViews(nth[0]).ElementAtOrDefault(nth.Length == 1 ? 0 : int.Parse(nth[1]));
            foreach (var index in path.Skip(1))
                view = (view as ViewGroup)?.GetChildAt(int.Parse(index));
            return view;
        }

        private static Preference RequirePreference(string key)
        {
            var fragment = Device.CurrentActivity?.FragmentManager.Fragments.OfType<PreferenceFragment>().FirstOrDefault();
            var preference = fragment == null ? null : PreferenceFragment.All(fragment.PreferenceScreen).FirstOrDefault(p => p.Key == key);
            return preference ?? throw new InvalidOperationException("no view or preference " + key + " on the screen");
        }

        private static void OnUi(Action action)
        {
            _ui.Send(_ => action(), null);
        }

        /// <summary>
        /// Lets the app finish what the command started: the UI queue, the stand-in's background
        /// work, the app's HTTP calls and any progress dialog, until all have been idle for a
        /// while. A progress dialog whose button may still be tapped (a synchronisation's Cancel)
        /// is waited for only until patience runs out; then the screen shows it.
        /// </summary>
        private static void Settle(TimeSpan longest, int quietRounds, TimeSpan patience)
        {
            var start = DateTime.UtcNow;
            var quiet = 0;
            while (quiet < quietRounds && DateTime.UtcNow < start + longest)
            {
                Thread.Sleep(20);
                var progress = Device.Dialogs.OfType<ProgressDialog>().ToList();
                if (DateTime.UtcNow > start + patience && _ui.Pending == 0 && progress.Count > 0 && progress.All(d => d.Buttons.Any(b => b.Enabled)))
                    return;
                quiet = _ui.Pending == 0 && Device.BackgroundWork == 0 && progress.Count == 0 ? quiet + 1 : 0;
            }
        }

        private static void Print()
        {
            Settle(TimeSpan.FromSeconds(30), 15, TimeSpan.FromSeconds(5));
            if (_ui.Crash != null)
            {
                var crash = _ui.Crash;
                _ui.Crash = null;
                // The stub reports the crash and goes on to the next command. On Android, an
                // exception that escapes the UI thread ends the app's process.
                Android.Runtime.AndroidEnvironment.RaiseUnhandledException(crash);
                Console.WriteLine("the app crashed: " + crash);
            }
            string screen = null;
            _ui.Send(_ =>
            {
                screen = Screen.Describe();
                // Toasts are dropped as soon as one screen has shown them, whatever their length.
                // On Android, a toast stays up for its short or long duration.
                Device.ClearToasts();
            }, null);
            Console.Write(screen);
            Console.WriteLine(EndOfScreen);
        }
    }
}
