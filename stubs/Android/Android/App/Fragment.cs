// Stand-in for the Android host: the platform fragment and its manager (the preference screen is
// one); the manager runs the fragments' lifecycle along with the activity's.
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        public Activity Activity { get; private set; }

        public Context Context => Activity;

        public Resources Resources => Activity.Resources;

        public View View { get; private set; }

        public Bundle Arguments { get; set; }

        public string Tag { get; private set; }

        public int Id { get; private set; }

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

        void IHostedFragment.PerformAttach()
        {
            Activity = (Activity)((IHostedFragment)this).Store.Context;
            OnAttach(Activity);
        }

        void IHostedFragment.PerformCreate()
        {
            // The saved state is always null here, since this stub never restores state, whereas
            // Android passes the saved bundle when a fragment is recreated.
            OnCreate(null);
        }

        View IHostedFragment.PerformCreateView(ViewGroup container)
        {
            View = OnCreateView(LayoutInflater.From(Activity), container, null);
            if (View != null)
                OnViewCreated(View, null);
            return View;
        }

        void IHostedFragment.PerformActivityCreated()
        {
            OnActivityCreated(null);
        }

        void IHostedFragment.PerformStart()
        {
            OnStart();
        }

        void IHostedFragment.PerformResume()
        {
            OnResume();
        }

        void IHostedFragment.PerformPause()
        {
            OnPause();
        }

        void IHostedFragment.PerformStop()
        {
            OnStop();
        }

        void IHostedFragment.PerformDestroyView()
        {
            OnDestroyView();
            View = null;
        }

        void IHostedFragment.PerformDestroy()
        {
            OnDestroy();
            // The activity is dropped right after OnDestroy because no OnDetach is called here,
            // unlike Android, which calls onDetach before the fragment loses its activity.
            Activity = null;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentStore store)
        {
            Store = store;
        }

        internal FragmentStore Store { get; }

        public System.Collections.Generic.IEnumerable<Fragment> Fragments => System.Linq.Enumerable.OfType<Fragment>(Store.Fragments);

        public Fragment FindFragmentByTag(string tag)
        {
            return Store.FindByTag(tag) as Fragment;
        }
    }
}
