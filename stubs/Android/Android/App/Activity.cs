// Stand-in for the Android host: the activity. The device (Android.StandIn.Device) runs its
// lifecycle: StartActivity creates it and runs OnCreate, OnStart, OnResume; Finish pops it and
// resumes the one below, handing it the result set with SetResult.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public partial class Activity : ContextWrapper
    {
        private Window _window;
        private Menu _optionsMenu;

        public Activity()
        {
            var platformFragments = new FragmentStore(this, FindViewById);
            FragmentStores.Add(platformFragments);
            FragmentManager = new FragmentManager(platformFragments);
            Title = GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().FirstOrDefault()?.Label;
        }

        internal enum LifecycleState
        {
            Initialized,
            Created,
            Started,
            Resumed,
            Destroyed,
        }

        public Intent Intent { get; set; }

        public Application Application => Device.Application;

        public override Context ApplicationContext => Device.Application;

        public Window Window => _window ?? (_window = new Window(this));

        public bool IsFinishing { get; internal set; }

        public string Title { get; set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        public FragmentManager FragmentManager { get; }

        /// <summary>
        /// The options menu as the device shows it, made again by OnCreateOptionsMenu after
        /// InvalidateOptionsMenu.
        /// </summary>
        public IMenu OptionsMenu
        {
            get
            {
                if (_optionsMenu == null)
                {
                    var menu = new Menu();
                    _optionsMenu = menu;
                    if (!OnCreateOptionsMenu(menu))
                        menu.Clear();
                }
                return _optionsMenu;
            }
        }

        internal List<FragmentStore> FragmentStores { get; } = new List<FragmentStore>();

        internal LifecycleState State { get; private set; }

        internal Activity ResultTo { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        public void SetContentView(int layoutResID)
        {
            Window.DecorView.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, Window.DecorView, true);
        }

        public void SetContentView(View view)
        {
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        public void RunOnUiThread(Action action)
        {
            UiThread.Post(action);
        }

        public void InvalidateOptionsMenu()
        {
            _optionsMenu = null;
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return Window.RequestFeature(featureId);
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            Device.FinishActivity(this);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Device.StartActivity(intent, this, requestCode);
        }

        /// <summary>
        /// The device grants what is asked; the answer comes to OnRequestPermissionsResult.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Every permission comes back as Granted in this stub, unlike Android, which asks the
            // user and can report a permission as Denied.
            Device.Run(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal virtual void AfterResume()
        {
        }

        internal void PerformCreate()
        {
            Window.DecorView.IsAttached = true;
            MoveFragments(FragmentStore.Created);
            // Every bundle passed here is null, so OnCreate never sees saved state in this stub,
            // unlike Android, which hands a recreated activity the bundle it saved before.
            OnCreate(null);
            State = LifecycleState.Created;
            MoveFragments(FragmentStore.ActivityCreated);
        }

        internal void PerformStart(bool restart)
        {
            if (restart)
                OnRestart();
            OnStart();
            State = LifecycleState.Started;
            MoveFragments(FragmentStore.Started);
        }

        internal void PerformResume()
        {
            OnResume();
            State = LifecycleState.Resumed;
            MoveFragments(FragmentStore.Resumed);
            AfterResume();
        }

        internal void PerformPause()
        {
            MoveFragments(FragmentStore.Started);
            OnPause();
            State = LifecycleState.Started;
        }

        internal void PerformStop()
        {
            MoveFragments(FragmentStore.ActivityCreated);
            OnStop();
            State = LifecycleState.Created;
        }

        internal void PerformDestroy()
        {
            MoveFragments(FragmentStore.Initializing);
            OnDestroy();
            State = LifecycleState.Destroyed;
            Window.DecorView.IsAttached = false;
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        private void MoveFragments(int state)
        {
            foreach (var store in FragmentStores)
                store.MoveTo(state);
        }
    }
}
