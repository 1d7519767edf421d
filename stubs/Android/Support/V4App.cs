// Stand-in for the Android host: the support library's fragments, dialog fragments, fragment
// activity and pager adapters. The fragment managers run the fragments' lifecycle along with
// their activity (see FragmentStore); a dialog fragment's dialog shows from OnStart until it is
// dismissed, which removes the fragment.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        private FragmentManager _childFragmentManager;

        public FragmentActivity Activity { get; private set; }

        public Context Context => Activity;

        public Resources Resources => Activity.Resources;

        public View View { get; private set; }

        public Bundle Arguments { get; set; }

        public string Tag { get; private set; }

        public int Id { get; private set; }

        /// <summary>
        /// Each call gives a new manager over the same store, unlike Android, which returns the
        /// same instance every time.
        /// </summary>
        public FragmentManager FragmentManager => ((IHostedFragment)this).Store == null ? null : new FragmentManager(((IHostedFragment)this).Store);

        /// <summary>
        /// The manager of the fragments inside this one; they follow this fragment's lifecycle.
        /// </summary>
        public FragmentManager ChildFragmentManager
        {
            get
            {
                if (_childFragmentManager == null)
                {
                    _childFragmentManager = new FragmentManager(new FragmentStore(Activity, id => View?.FindViewById(id)));
                    _childFragmentManager.Store.MoveTo(((IHostedFragment)this).State);
                }
                return _childFragmentManager;
            }
        }

        int IHostedFragment.State { get; set; }
        int IHostedFragment.ContainerId { get => Id; set => Id = value; }
        string IHostedFragment.Tag { get => Tag; set => Tag = value; }
        bool IHostedFragment.Detached { get; set; }
        ViewGroup IHostedFragment.Container { get; set; }
        FragmentStore IHostedFragment.Store { get; set; }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        internal virtual View CreateView()
        {
            View = OnCreateView(LayoutInflater.From(Activity), ((IHostedFragment)this).Container, null);
            if (View != null)
                OnViewCreated(View, null);
            return View;
        }

        internal virtual void DestroyView()
        {
            OnDestroyView();
            View = null;
        }

        private void MoveChildren(int state)
        {
            _childFragmentManager?.Store.MoveTo(state);
        }

        void IHostedFragment.PerformAttach()
        {
            Activity = (FragmentActivity)((IHostedFragment)this).Store.Context;
            OnAttach(Activity);
        }

        void IHostedFragment.PerformCreate()
        {
            // Every lifecycle call in this stub passes null as savedInstanceState, unlike Android,
            // which passes the saved state when it recreates a fragment.
            OnCreate(null);
            MoveChildren(FragmentStore.Created);
        }

        View IHostedFragment.PerformCreateView(ViewGroup container)
        {
            return CreateView();
        }

        void IHostedFragment.PerformActivityCreated()
        {
            OnActivityCreated(null);
            MoveChildren(FragmentStore.ActivityCreated);
        }

        void IHostedFragment.PerformStart()
        {
            OnStart();
            MoveChildren(FragmentStore.Started);
        }

        void IHostedFragment.PerformResume()
        {
            OnResume();
            MoveChildren(FragmentStore.Resumed);
        }

        void IHostedFragment.PerformPause()
        {
            MoveChildren(FragmentStore.Started);
            OnPause();
        }

        void IHostedFragment.PerformStop()
        {
            MoveChildren(FragmentStore.ActivityCreated);
            OnStop();
        }

        void IHostedFragment.PerformDestroyView()
        {
            MoveChildren(FragmentStore.Created);
            DestroyView();
        }

        void IHostedFragment.PerformDestroy()
        {
            MoveChildren(FragmentStore.Initializing);
            OnDestroy();
            OnDetach();
            Activity = null;
        }
    }

    public class DialogFragment : Fragment
    {
        public const int StyleNoTitle = 1;

        private bool _dismissed;

        public Dialog Dialog { get; private set; }

        public int Theme { get; private set; }

        public int Style { get; private set; }

        /// <summary>
        /// Setting this only takes effect when CreateView makes the dialog, unlike Android's
        /// DialogFragment, which also applies it to a dialog that already exists.
        /// </summary>
        public bool Cancelable { get; set; } = true;

        public void SetStyle(int style, int theme)
        {
            Style = style;
            Theme = theme;
        }

        public void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.Store.Add(this, 0, tag);
        }

        public void Dismiss()
        {
            if (_dismissed)
                return;
            _dismissed = true;
            if (Dialog != null && Dialog.IsShowing)
                Dialog.Dismiss();
            else
                RemoveSelf();
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The Theme stored by SetStyle is not passed on here, unlike Android, whose default
            // dialog is made with the fragment's theme.
            return new Dialog(Activity);
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            _dismissed = true;
            RemoveSelf();
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public override void OnStart()
        {
            Dialog?.Show();
        }

        internal override View CreateView()
        {
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.Dismissed += OnDialogDismissed;
            Dialog.Canceled += d => OnCancel(d);
            var view = OnCreateView(LayoutInflater.From(Activity), null, null);
            if (view != null)
            {
                Dialog.SetContentView(view);
                OnViewCreated(view, null);
            }
            return null;
        }

        internal override void DestroyView()
        {
            var dialog = Dialog;
            base.DestroyView();
            if (dialog != null)
            {
                dialog.Dismissed -= OnDialogDismissed;
                dialog.Dismiss();
            }
            Dialog = null;
        }

        private void OnDialogDismissed(Dialog dialog)
        {
            OnDismiss(dialog);
        }

        private void RemoveSelf()
        {
            ((IHostedFragment)this).Store?.Remove(this);
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            var store = new FragmentStore(this, FindViewById);
            FragmentStores.Add(store);
            SupportFragmentManager = new FragmentManager(store);
        }

        public FragmentManager SupportFragmentManager { get; }

        protected virtual void OnResumeFragments()
        {
        }

        internal override void AfterResume()
        {
            OnResumeFragments();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentStore store)
        {
            Store = store;
        }

        internal FragmentStore Store { get; }

        public IList<Fragment> Fragments => Store.Fragments.OfType<Fragment>().ToList();

        public Fragment FindFragmentByTag(string tag)
        {
            return Store.FindByTag(tag) as Fragment;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(Store);
        }
    }

    /// <summary>
    /// Collects fragment operations and runs them on Commit (at once; Android runs them on its
    /// next pass of the UI thread).
    /// </summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentStore _store;
        private readonly List<System.Action> _operations = new List<System.Action>();

        internal FragmentTransaction(FragmentStore store)
        {
            _store = store;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Replace(containerViewId, fragment, null);
        }

        /// <summary>
        /// Removes the fragments in the container and adds the given one there.
        /// </summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _operations.Add(() =>
            {
                foreach (var existing in _store.Fragments.Where(f => f.ContainerId == containerViewId).ToList())
                    _store.Remove(existing);
                _store.Add(fragment, containerViewId, tag);
            });
            return this;
        }

        public int Commit()
        {
            foreach (var operation in _operations)
                operation();
            _operations.Clear();
            // Always 0 in this stub, unlike Android, which returns the back stack entry id, or a
            // negative number when the transaction was not added to the back stack.
            return 0;
        }
    }

    /// <summary>
    /// Keeps every page's fragment in the manager (tagged by pager id and position); a page that
    /// leaves only loses its view.
    /// </summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // The tag uses the position itself, unlike Android's adapter, which uses
            // GetItemId(position); that defaults to the position but can be overridden.
            var tag = "android:switcher:" + container.Id + ":" + position;
            var fragment = _fragmentManager.FindFragmentByTag(tag);
            if (fragment != null)
            {
                _fragmentManager.Store.Attach(fragment);
                return fragment;
            }
            fragment = GetItem(position);
            _fragmentManager.Store.Add(fragment, container.Id, tag, container);
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            _fragmentManager.Store.Detach((Fragment)@object);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return ((Fragment)@object).View == view;
        }
    }

    /// <summary>
    /// Keeps the fragments of the pages the pager holds; a page that leaves is removed.
    /// </summary>
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;
        private readonly Dictionary<int, Fragment> _fragments = new Dictionary<int, Fragment>();

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (_fragments.TryGetValue(position, out var existing))
                return existing;
            var fragment = GetItem(position);
            _fragments[position] = fragment;
            _fragmentManager.Store.Add(fragment, container.Id, null, container);
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (_fragments.TryGetValue(position, out var fragment) && fragment == @object)
                _fragments.Remove(position);
            // The fragment is removed without saving its state, unlike Android's state pager
            // adapter, which saves it and restores it when the page comes back.
            _fragmentManager.Store.Remove((Fragment)@object);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return ((Fragment)@object).View == view;
        }
    }
}
