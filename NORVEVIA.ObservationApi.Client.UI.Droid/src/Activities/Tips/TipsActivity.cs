/*
 * Shows a full-screen pager of tips with page dots, opened through CreateIntent with the id of a
 * registered context. OnCreate resolves that context, creates its tips presenter and hands itself
 * over as the view. SetTips, the view method for delivering tips, builds one fragment per tip. A
 * tap on the root layout closes the screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;
using Java.Lang;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using Android.Support.V7.App;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Tips
{
    [Activity(Label = "What's new", Theme =  "@style/ObsApi.Transparent")]
    public class TipsActivity : AppCompatActivity, ITipsView, View.IOnClickListener
    {
        ViewPager _viewPager;
        RelativeLayout _parentRelativeLayout;
        TabLayout _tabDots;
        /// <summary>
        /// Intent extra key under which CreateIntent stores the context id and ContextId reads it
        /// back.
        /// </summary>
        private const string ExtraContextId = "ExtraContextId";


        public string ContextId
        {
            get
            {
                // Null when the activity was started without the extra that CreateIntent adds.
                return Intent.GetStringExtra(ExtraContextId);
            }
        }

        public static Intent CreateIntent(Context context, string contextId)
        {
            var intent = new Intent(context, typeof(TipsActivity));
            intent.PutExtra(ExtraContextId, contextId);
            return intent;
        }
        ITipsPresenter _tipsPresenter;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window flags are set before base.OnCreate and SetContentView, so the window is
            // created full screen.
            Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TipsView);
            _parentRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.rlParent);
            // The activity itself is the listener; OnClick closes the screen for taps on this root
            // layout.
            _parentRelativeLayout.SetOnClickListener(this);
            _viewPager = FindViewById<ViewPager>(Resource.Id.vpTips);
            _tabDots = FindViewById<TabLayout>(Resource.Id.tabDots);
            // The views are looked up before the presenter's OnCreate, so SetTips can use them if
            // the presenter calls it right away.
            CreateTipsPresenter();
            _tipsPresenter.OnCreate(this);
        }
        private void CreateTipsPresenter()
        {
            var context = ObservationApiContextManager.Instance.GetContext(ContextId);
            if (context == null)
            {
                // An unknown context id stops the activity with an exception rather than showing
                // an empty pager.
                throw new System.ApplicationException(string.Format("Unable to create presenter. No context with id {0}", ContextId));
            }

            _tipsPresenter = context.CreateTipsPresenter();
        }
        public void SetTips(TipsCollection tips)
        {
            // Each call replaces any earlier adapter.
            TipsViewPagerAdapter adapter = new TipsViewPagerAdapter(SupportFragmentManager, tips);
            _viewPager.Adapter = adapter;
            // Links the dot tabs to the pager, so there is one dot per page and the dots follow
            // swipes.
            _tabDots.SetupWithViewPager(_viewPager);
        }

        public void OnClick(View v)
        {
            if (v == _parentRelativeLayout)
                Finish();
        }

        /// <summary>
        /// FragmentPagerAdapter calls GetItem only for pages it has not yet created, so each tip
        /// fragment is built once and kept by the fragment manager.
        /// </summary>
        private class TipsViewPagerAdapter : FragmentPagerAdapter
        {
            private readonly TipsCollection _tipsCollection;
            public TipsViewPagerAdapter(FragmentManager fragmentManager, TipsCollection tipsCollection) : base(fragmentManager)
            {
                _tipsCollection = tipsCollection;
            }

            public override int Count
            {
                get
                {
                    // The page count follows the tips list as it stands when asked.
                    return _tipsCollection.Tips.Count;
                }
            }

            public override Fragment GetItem(int position)
            {
                return TipFragment.NewInstance(_tipsCollection.Tips[position]);
            }
        }
    }
}
